namespace TallaTor
{
        using System;
        using System.Collections.Generic;
        using System.Windows;
        using System.Windows.Controls;
        using Microsoft.Windows.Design;
        using Microsoft.Windows.Design.Interaction;
        using Microsoft.Windows.Design.Model;
        using Microsoft.Windows.Design.Services;

        /// <summary>
        /// This class contains methods using design time interfaces.
        /// </summary>
        /// <remarks>
        /// Microsoft.Windows.Design.Extensibility must be added to the Reference list
        /// on CSTallaTor.
        /// <para>Note: These methods are not thread safe.</para>
        /// </remarks>
        public class DesignerUtility
        {
                /// <summary>
                /// Selects the root item on design time.
                /// </summary>
                /// <param name="item">An item within the designer view.</param>
                public static void SelectItem(DependencyObject item)
                {
                        DesignerView designerView = DesignerView.GetDesignerView(item);
                        if(designerView == null || designerView.Context == null ||
                                designerView.Context.Services == null)
                        {
                                return;
                        }

                        ModelService modelService = designerView.Context.Services.GetService<ModelService>();
                        if(modelService == null || modelService.Root == null) { return; }

                        // The selection change is wrapped in an editing scope on the root.
                        // CompleteAndDispose runs inside the using block, so Complete comes before
                        // the Dispose at the end of the block.
                        using (ModelEditingScope edt = BeginEdit(modelService.Root))
                        {
                                Selection selection = new Selection(new ModelItem[] { modelService.Root });
                                designerView.Context.Items.SetValue(selection);
                                // This must stay inside the using block. Moving it after the block
                                // would dispose the scope before Complete.
                                CompleteAndDispose(edt);
                        }
                }

                /// <summary>
                /// Selects one item on design time.
                /// </summary>
                /// <param name="designerView"></param>
                /// <param name="item">Control that will become selected.</param>
                public static void SelectItem(DesignerView designerView, ModelItem item)
                {
                        if(designerView == null || item == null) { return; }

                        // designerView.Context is not null-checked here, so callers must pass a
                        // view whose Context is set.
                        ModelEditingScope edt = BeginEdit(item);
                        Selection selection = new Selection(new ModelItem[] { item });
                        designerView.Context.Items.SetValue(selection);
                        CompleteAndDispose(edt);
                }

                /// <summary>
                /// Starts acquiring a ModelEditingScope on <paramref name="item"/>.
                /// </summary>
                /// <param name="item">The item to be modified.</param>
                /// <returns>An instance of ModelEditingScope.</returns>
                public static ModelEditingScope BeginEdit(ModelItem item)
                {
                        // A null item yields a null scope. CompleteAndDispose and the callers
                        // accept null, so the result can be passed on without a check.
                        if (item == null) { return null; }
                        ModelEditingScope edt = item.BeginEdit();
                        return edt;
                }

                /// <summary>
                /// Completes a ModelEditingScope in order to apply the modifications made.
                /// After completing, it disposes <paramref name="batchedChange"/>.
                /// </summary>
                /// <param name="batchedChange">ModelEditingScope instance.</param>
                public static void CompleteAndDispose(ModelEditingScope batchedChange)
                {
                        if (batchedChange == null) { return; }

                        // If CanComplete is true and batchedChange is disposed before calling Complete,
                        // it throws an InvalidOperationException: 'Complete' was not called before the object was disposed 
                        batchedChange.Complete();
                        // Dispose runs only after Complete, matching the order the comment above
                        // requires.
                        batchedChange.Dispose();
                        // This clears only the local parameter. The caller's variable still refers
                        // to the disposed scope.
                        batchedChange = null;
                }

                /// <summary>
                /// Gets true if it's possible to complete the ModelEditingScope <paramref name="batchedChange"/>
                /// in order to apply the modifications made by another ModelEdityngScope.
                /// </summary>
                /// <param name="batchedChange">ModelEditingScope instance.</param>
                /// <returns>Flag to indicate whether it's possible to
                /// complete a ModelEditingScope.</returns>
                public static bool CanComplete(ModelEditingScope batchedChange)
                {
                        if(batchedChange == null) { return false; }
                        
                        // The completion state is read from the non-public field "_completed" of
                        // the designer library's ModelEditingScope. If no field has that name, the
                        // method returns false.
                        Type ttableName = typeof(ModelEditingScope);
                        System.Reflection.FieldInfo[] fi = ttableName.GetFields (System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Public |
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.Static |
                            System.Reflection.BindingFlags.DeclaredOnly);
                        foreach(var f in fi)
                        {
                                // The field name is matched case-insensitively.
                                if(String.Compare(f.Name, "_completed", true) == 0)
                                {
                                        object value = f.GetValue(batchedChange);
                                        // A scope that is not yet completed counts as one that can
                                        // be completed.
                                        return !(bool)value;
                                }
                        }

                        return false;
                }

                /// <summary>
                /// Gets the value of the ModelItem selected.
                /// </summary>
                /// <param name="item">
                /// An item within the designer view.
                /// </param>
                /// <returns>The value of the ModelItem selected.</returns>
                public static object GetSelectedItem(DependencyObject item)
                {
                        DesignerView designerView = DesignerView.GetDesignerView(item);
                        if(designerView == null || designerView.Context == null ||
                                designerView.Context.Items == null)
                        {
                                return null;
                        }

                        // Only the first Selection context item is considered. If its primary
                        // selection is null, the method returns null rather than looking further.
                        foreach (ContextItem contextItem in designerView.Context.Items)
                        {
                                if (contextItem is Selection)
                                {
                                        Selection selection = contextItem as Selection;
                                        if (selection == null || selection.PrimarySelection == null) { return null; }
                                        // This returns the live instance behind the ModelItem, not
                                        // the ModelItem itself.
                                        return selection.PrimarySelection.GetCurrentValue();
                                }
                        } // end foreach

                        return null;
                }

                /// <summary>
                /// Gets the ModelItem of a control <paramref name="item"/>.
                /// </summary>
                /// <param name="item">
                /// An item within the designer view.
                /// </param>
                /// <returns>The ModelItem of a control.</returns>
                public static ModelItem GetModelItem(DependencyObject item)
                {
                        if(item == null) { return null; }

                        DesignerView designerView = DesignerView.GetDesignerView(item);
                        if(designerView == null || designerView.Context == null) { return null; }

                        // Unlike SelectItem, Context.Services is not null-checked before use.
                        ModelService modelService = designerView.Context.Services.GetService<ModelService>();
                        if(modelService == null || modelService.Root == null) { return null; }

                        // This is a reference comparison between the root's instance and the given
                        // object.
                        if (modelService.Root.GetCurrentValue() == item)
                        {
                                return modelService.Root;
                        }

                        // The root's Children property is used, or, if it has none, the
                        // Children of the item held in the root's content property.
                        ModelProperty childrenProperty = modelService.Root.Properties.Find("Children");
                        if (childrenProperty == null && modelService.Root.Content != null &&
                                modelService.Root.Content.Value != null)
                        {
                                ModelItem contentItem = modelService.Root.Content.Value;
                                if (contentItem.GetCurrentValue() == item) { return contentItem; }
                                childrenProperty = contentItem.Properties.Find("Children");
                        }
                        if (childrenProperty == null || childrenProperty.Collection == null) { return null; }
                        ModelItemCollection modelItemCollection = childrenProperty.Collection;

                        // Direct children of the root are checked first, so a top-level control is
                        // found without recursion.
                        foreach (ModelItem modelItem in modelItemCollection)
                        {
                                if (modelItem.GetCurrentValue() == item)
                                {
                                        return modelItem;
                                }
                        } // end foreach
                        // Deeper levels are searched depth-first, starting again from the root's
                        // children.
                        return GetModelItem(item, modelItemCollection);
                }

                /// <summary>
                /// Gets the ModelItem of a control <paramref name="item"/> within a specific
                /// collection <paramref name="collection"/>.
                /// </summary>
                /// <param name="item">
                /// An item within the designer view.
                /// </param>
                /// <param name="collection">
                /// Collection in which the control is contained.
                /// </param>
                /// <returns>The ModelItem of a control.</returns>
                public static ModelItem GetModelItem(DependencyObject item,
                        ModelItemCollection collection)
                {
                        if(collection == null || item == null) { return null; }

                        foreach (ModelItem modelItem in collection)
                        {
                                if (modelItem.GetCurrentValue() == item)
                                {
                                        return modelItem;
                                }

                                // Items without a Children property are treated as leaves and are
                                // not descended into.
                                if(modelItem.Properties.Find("Children") != null)
                                {
                                        ModelItemCollection ch = modelItem.Properties["Children"].Collection;
                                        ModelItem mi = GetModelItem(item, ch);
                                        if(mi != null) { return mi; }
                                }
                        } // end foreach
                        return null;
                }

                /// <summary>
                /// Gets whether the control contained in <paramref name="parent"/> is the
                /// ancestor of a control selected in design time.
                /// </summary>
                /// <param name="parent">Control.</param>
                /// <returns>Whether the control contained in <paramref name="parent"/>
                /// is the ancestor of a control selected in design time.
                /// </returns>
                public static bool IsSelectedItemMyDescendant(DependencyObject parent)
                {
                        if(parent == null) { return false; }

                        ModelItem parentModelItem = GetModelItem(parent);
                        if(parentModelItem == null) { return false; }

                        DesignerView designerView = DesignerView.GetDesignerView(parent);
                        if (designerView == null || designerView.Context == null ||
                                designerView.Context.Items == null)
                        {
                                return false;
                        }

                        ModelItem selectedModelItem = null;
                        foreach (ContextItem contextItem in designerView.Context.Items)
                        {
                                if (contextItem is Selection)
                                {
                                        Selection selection = contextItem as Selection;
                                        // The search stops at the first Selection. A null primary
                                        // selection means false.
                                        if (selection == null || selection.PrimarySelection == null) { return false; }
                                        selectedModelItem = selection.PrimarySelection;
                                        break;
                                }
                        } // end foreach

                        if(selectedModelItem == null) { return false; }

                        bool isDescendant = IsDescendant(parentModelItem, selectedModelItem);

                        return isDescendant;
                }

                /// <summary>
                /// Gets whether <paramref name="childModelItem"/> is a descendant of
                /// a ModelItem <paramref name="parentModelItem"/>.
                /// </summary>
                /// <param name="parentModelItem">ModelItem.</param>
                /// <param name="childModelItem">ModelItem.</param>
                /// <returns>
                /// Whether <paramref name="childModelItem"/> is a descendant of
                /// a ModelItem <paramref name="parentModelItem"/>.
                /// </returns>
                public static bool IsDescendant(ModelItem parentModelItem,
                        ModelItem childModelItem)
                {
                        if(parentModelItem == null || childModelItem == null) { return false; }

                        // The search is depth-first through Children only. An item is not reported
                        // as its own descendant.
                        if(parentModelItem.Properties.Find("Children") != null)
                        {
                                ModelItemCollection collection =
                                        parentModelItem.Properties["Children"].Collection;
                                foreach (ModelItem modelItem in collection)
                                {
                                        if(modelItem == childModelItem) { return true; }
                                        if(IsDescendant(modelItem, childModelItem)) { return true; }
                                } // end foreach
                        }
                        return false;
                }

                /// <summary>
                /// Gets the parent ModelItem of a ModelItem <paramref name="item"/>.
                /// </summary>
                /// <param name="item">ModelItem.</param>
                /// <returns>The parent ModelItem of a ModelItem <paramref name="item"/>.
                /// </returns>
                public static ModelItem GetParentModelItem(ModelItem item)
                {
                        if(item == null) { return null; }

                        DesignerView designerView = DesignerView.GetDesignerView
                                (item.GetCurrentValue() as DependencyObject);
                        if(designerView == null || designerView.Context == null)
                        {
                                return null;
                        }

                        ModelService modelService = designerView.Context.Services.GetService<ModelService>();
                        if(modelService == null || modelService.Root == null) { return null; }

                        // The root has no parent, so null is returned for it.
                        if(modelService.Root == item) { return null; }

                        return GetParentModelItem(modelService.Root, item);
                }

                /// <summary>
                /// Gets the parent ModelItem of a ModelItem <paramref name="item"/> within
                /// a specific collection <paramref name="ascendantItem"/>.
                /// </summary>
                /// <param name="ascendantItem">ModelItem.</param>
                /// <param name="item">ModelItem.</param>
                /// <returns>
                /// The parent ModelItem of a ModelItem <paramref name="item"/> within
                /// a specific collection <paramref name="ascendantItem"/>.
                /// </returns>
                public static ModelItem GetParentModelItem(ModelItem ascendantItem,
                        ModelItem item)
                {
                        if(ascendantItem == null || item == null) { return null; }

                        if(ascendantItem.Properties.Find("Children") != null)
                        {
                                ModelItemCollection collection =
                                        ascendantItem.Properties["Children"].Collection;

                                foreach(ModelItem mitem in collection)
                                {
                                        // The immediate container is returned, not a higher
                                        // ancestor.
                                        if(mitem == item) { return ascendantItem; }
                                        ModelItem ret = GetParentModelItem(mitem, item);
                                        if(ret != null) { return ret; }
                                } // end foreach
                        }

                        return null;
                }

                /// <summary>
                /// Gets the next ModelItem whose parent is <paramref name="ascendantItem"/>.
                /// </summary>
                /// <param name="ascendantItem">ModelItem.</param>
                /// <param name="item">ModelItem.</param>
                /// <returns>
                /// The next ModelItem whose parent is <paramref name="ascendantItem"/>.
                /// </returns>
                public static ModelItem GetNextModelItem(ModelItem ascendantItem,
                        ModelItem item)
                {
                        if (ascendantItem == null || item == null) { return null; }

                        if(ascendantItem.Properties.Find("Children") != null)
                        {
                                ModelItemCollection collection = ascendantItem.Properties["Children"].Collection;
                                int i = 0;
                                int length = collection.Count;
                                for(i = 0; i < length; ++i)
                                {
                                        ModelItem mItem = collection[i];
                                        if(mItem == item)
                                        {
                                                // The last child has no next sibling, so null is
                                                // returned. There is no wrap-around to the first
                                                // child.
                                                if(i < length - 1)
                                                        { return collection[++i]; }
                                                else { return null; }
                                        }
                                }
                        }
                        return null;
                }

                /// <summary>
                /// Gets the previous ModelItem whose parent is <paramref name="ascendantItem"/>.
                /// </summary>
                /// <param name="ascendantItem">ModelItem.</param>
                /// <param name="item">ModelItem.</param>
                /// <returns>
                /// The previous ModelItem whose parent is <paramref name="ascendantItem"/>.
                /// </returns>
                public static ModelItem GetPreviousModelItem(ModelItem ascendantItem,
                        ModelItem item)
                {
                        if (ascendantItem == null || item == null) { return null; }

                        if(ascendantItem.Properties.Find("Children") != null)
                        {
                                ModelItemCollection collection =
                                        ascendantItem.Properties["Children"].Collection;
                                int length = collection.Count;
                                for(int i = length - 1; i >= 0; i--)
                                {
                                        ModelItem mItem = collection[i];
                                        if(mItem == item)
                                        {
                                                // The first child has no previous sibling, so null
                                                // is returned.
                                                if(i > 0) { return collection[--i]; }
                                                else { return null; }
                                        }
                                } // end outer for
                        }
                        return null;
                }

                /// <summary>
                /// Gets the next ModelItem selected.
                /// </summary>
                /// <param name="currentActivatedItem"></param>
                /// <returns>
                /// The ModelItem next to <paramref name="currentActivatedItem"/>.
                /// </returns>
                public static ModelItem GetNextSelectedItem(
                        ModelItem currentActivatedItem)
                {
                        if(currentActivatedItem == null) { return null; }
                        ModelItem nextSelectedItem = null;

                        // Ascend in the tree.
                        ModelItem parentItem = currentActivatedItem.Parent;
                        // Fallback order is the next sibling, then the previous sibling, then the
                        // parent. For children A, B, C: B gives C, C gives B, and a sole child
                        // gives its parent. An item without Parent gives null.
                        if (parentItem != null)
                        {
                                nextSelectedItem = GetNextModelItem(parentItem,
                                        currentActivatedItem);
                                if (nextSelectedItem == null)
                                {
                                        nextSelectedItem = GetPreviousModelItem
                                                (parentItem, currentActivatedItem);
                                }
                                if (nextSelectedItem == null) { nextSelectedItem = parentItem; }
                        }
                        return nextSelectedItem;
                }

                /// <summary>
                /// Sets the width and height values on a ModelItem <paramref name="moldeItem"/>.
                /// </summary>
                /// <param name="moldeItem">ModelItem</param>
                /// <param name="dWidth">New width value.</param>
                /// <param name="dHeight">New height value.</param>
                public static void SetWidthAndHeight(ModelItem moldeItem,
                        double dWidth, double dHeight)
                {
                        if(moldeItem == null || Double.IsNaN(dWidth) ||
                                Double.IsNaN(dHeight))
                        {
                                return;
                        }

                        using (ModelEditingScope edt = BeginEdit(moldeItem))
                        {
                                // BeginEdit returns null only for a null item, and that case was
                                // already excluded above.
                                if(edt != null)
                                {
                                        string sName =
                                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                                        // The first pass clears matching width and height
                                        // properties that are attached by a type from another
                                        // assembly. Non-attached properties and those owned by
                                        // this assembly are kept.
                                        foreach(ModelProperty mProp1 in moldeItem.Properties)
                                        {
                                                if(mProp1.Name == "DesignProperties.DesignWidth" ||
                                                        mProp1.Name == "Width")
                                                {
                                                        if(mProp1.AttachedOwnerType != null &&
                                                                mProp1.AttachedOwnerType.Assembly.GetName().Name != sName)
                                                        {
                                                                mProp1.ClearValue();
                                                        }
                                                }
                                                if(mProp1.Name == "DesignProperties.DesignHeight" ||
                                                        mProp1.Name == "Height")
                                                {
                                                        if(mProp1.AttachedOwnerType != null &&
                                                                mProp1.AttachedOwnerType.Assembly.GetName().Name != sName)
                                                        {
                                                                mProp1.ClearValue();
                                                        }
                                                }
                                        }

                                        // The second pass sets every property whose name matches,
                                        // so both Width and DesignProperties.DesignWidth receive
                                        // the new value if present.
                                        foreach(ModelProperty mProp1 in moldeItem.Properties)
                                        {
                                                if(mProp1.Name == "DesignProperties.DesignWidth" ||
                                                        mProp1.Name == "Width")
                                                {
                                                        double dVal = (double)mProp1.ComputedValue;
                                                        mProp1.SetValue(dWidth);
                                                }
                                                if(mProp1.Name == "DesignProperties.DesignHeight" ||
                                                        mProp1.Name == "Height")
                                                {
                                                        double dVal = (double)mProp1.ComputedValue;
                                                        mProp1.SetValue(dHeight);
                                                }
                                        } // end foreach
                                        // Complete must run before the using block disposes the
                                        // scope.
                                        CompleteAndDispose(edt);
                                }
                        } // end outer using
                }

                /// <summary>
                /// Gets design size values on a ModelItem <paramref name="modelItem"/>.
                /// </summary>
                /// <param name="modelItem">ModelItem</param>
                /// <returns>
                /// The size values defined in design time on a ModelItem
                /// <paramref name="modelItem"/>.
                /// </returns>
                public static Size GetDesignSize(ModelItem modelItem)
                {
                        // Size.Empty has negative-infinity dimensions, which differs from the NaN
                        // result returned when no property matches.
                        if(modelItem == null) { return Size.Empty; }
                        string sName =
                                System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

                        // A dimension stays NaN when no accepted width or height property exists.
                        double width = double.NaN;
                        double height = double.NaN;
                        foreach(ModelProperty mProp in modelItem.Properties)
                        {
                                if(mProp.Name == "DesignProperties.DesignWidth" ||
                                        mProp.Name == "Width")
                                {
                                        // This is the reverse filter of SetWidthAndHeight: only
                                        // non-attached properties or ones owned by this assembly
                                        // are read. If several match, the last one enumerated
                                        // wins.
                                        if(mProp.AttachedOwnerType == null ||
                                                mProp.AttachedOwnerType.Assembly.GetName().Name == sName)
                                        {
                                                // A locally set value is preferred over
                                                // ComputedValue. Both are cast to double.
                                                width = mProp.Value == null ||
                                                        mProp.Value.GetCurrentValue() == null ?
                                                        (double)mProp.ComputedValue :
                                                        (double)mProp.Value.GetCurrentValue();
                                        }
                                }
                                if(mProp.Name == "DesignProperties.DesignHeight" ||
                                        mProp.Name == "Height")
                                {
                                        if(mProp.AttachedOwnerType == null ||
                                                mProp.AttachedOwnerType.Assembly.GetName().Name == sName)
                                        {
                                                height = mProp.Value == null ||
                                                        mProp.Value.GetCurrentValue() == null ?
                                                        (double)mProp.ComputedValue :
                                                        (double)mProp.Value.GetCurrentValue();
                                        }
                                }
                        }
                        return new Size(width, height);
                }

                /// <summary>
                /// Checks whether the version of the .NET Framework is the
                /// .NET Framework 4.5.
                /// </summary>
                /// <returns>
                /// Indicates whether the version of the .NET Framework is the
                /// .NET Framework 4.5.
                /// </returns>
                public static bool IsDotNet45Version()
                {
                        // This inspects the target framework of the assembly containing
                        // TallaTorUtil, not the runtime that is executing.
                        System.Reflection.Assembly currentAssembly =
                                typeof(TallaTorUtil).Assembly;
                        object[] customAttributes =
                                currentAssembly.GetCustomAttributes(false);

                        foreach(object attr in customAttributes)
                        {
                                // The attribute is matched by its short type name, and the first
                                // match decides. The comparison is case-insensitive but needs the
                                // exact display name, so any other 4.x name gives false.
                                if(attr.GetType().Name == "TargetFrameworkAttribute")
                                {
                                        System.Runtime.Versioning.TargetFrameworkAttribute tfa =
                                                attr as System.Runtime.Versioning.TargetFrameworkAttribute;
                                        return String.Compare(tfa.FrameworkDisplayName, ".NET Framework 4.5", true) == 0;
                                }
                        } // end foreach

                        return false;
                }

                /// <summary>
                /// Removes the selection borders of a design view in the form's completion.
                /// </summary>
                /// <param name="designerView">DesignerView control.</param>
                public static void RemoveDecoratorBounds(DesignerView designerView)
                {
                        if(designerView == null)
                        {
                                return;
                        }

                        if(designerView.Adorners.Count == 0) { return; }
                        // The adorners are copied to an array so that removing from Adorners does
                        // not disturb the loop.
                        UIElement[] arr = new UIElement[designerView.Adorners.Count];
                        designerView.Adorners.CopyTo(arr, 0);
                        foreach(UIElement elem in arr)
                        {
                                if(elem is AdornerPanel)
                                {
                                        AdornerPanel pnl = elem as AdornerPanel;
                                        // A whole panel is removed when any of its children has a
                                        // matching type name. Matching is by short type name only.
                                        foreach(UIElement uie in pnl.Children)
                                        {
                                                string name = uie.GetType().Name.ToString();
                                                if(name.CompareTo("BorderAdorner") == 0 ||
                                                        name.CompareTo("MoveHandleAdorner") == 0 ||
                                                        name.CompareTo("GridUnselectedAdornerPanel") == 0)
                                                {
                                                        designerView.Adorners.Remove(elem);
                                                }
                                        }
                                }
                                else
                                {
                                        string name = elem.GetType().Name.ToString();
                                        if(name.CompareTo("BorderAdorner") == 0 ||
                                                name.CompareTo("MoveHandleAdorner") == 0 ||
                                                name.CompareTo("GridUnselectedAdornerPanel") == 0)
                                        {
                                                designerView.Adorners.Remove(elem);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Removes the adorners that indicate the margins of a control
                /// in the design view in the form's completion.
                /// </summary>
                /// <param name="designerView">DesignerView control.</param>
                public static void RemoveDecoratorMargins(DesignerView designerView)
                {
                        if(designerView == null)
                        {
                                return;
                        }

                        if(designerView.Adorners.Count == 0) { return; }
                        UIElement[] arr = new UIElement[designerView.Adorners.Count];
                        designerView.Adorners.CopyTo(arr, 0);
                        foreach(UIElement elem in arr)
                        {
                                // Matching is by short type name only, with no namespace check.
                                string name = elem.GetType().Name.ToString();
                                if(name.CompareTo("ChildMarginAdornerPanel") == 0 ||
                                        name.CompareTo("GrabHandleAdornerPanel") == 0)
                                {
                                        designerView.Adorners.Remove(elem);
                                }
                        }
                }
        }
}
