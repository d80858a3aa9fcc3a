/*
 * Shows a selected FlexSeparator inside the designer by reopening the menus that hold it. When the
 * separator is selected, Activate finds the nearest enclosing menu, ribbon menu, toolbar or
 * context-menu root and takes that root's Designer. It registers itself as that Designer's active
 * adorner provider. It then refreshes the designer's visible submenu list for the separator's
 * drop-down parent and reopens each hidden FlexSubMenu around it, outermost first. A LayoutUpdated
 * handler on the designer view strips decorator margins and bounds after each layout pass;
 * Activate attaches it and Deactivate removes it, so the two must stay paired.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor.Design
{
    class FlexSeparatorAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private FlexSeparator m_Separator;

        public FlexSeparatorAdornerProvider()
        {
        }

        /// <summary>
        /// The LayoutUpdated handler is attached before any early return, so it is in place even
        /// when no supported root or separator is found; Deactivate detaches it in every case.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            m_AdornedControlModel = item;
            DesignerView designerView = GetDesignerView();
            designerView.LayoutUpdated += DesignView_LayoutUpdated;
            object root = GetRootParent(item);
            if (root == null)
            {
                return;
            }

            // An unsupported root ends activation here, leaving Designer as it was and the
            // separator unregistered.
            if (root is ContextMenuDropDown)
            {
                Designer = (root as ContextMenuDropDown).Designer;
            }
            else if (root is FlexMenu)
            {
                Designer = (root as FlexMenu).Designer;
            }
            else if (root is FlexRibbonMenu)
            {
                Designer = (root as FlexRibbonMenu).Designer;
            }
            else if (root is FlexToolBar)
            {
                Designer = (root as FlexToolBar).Designer;
            }
            else
            {
                return;
            }

            if (Designer != null)
            {
                Designer.ActiveAdornerProvider = this;
            }

            // Nothing further happens when the selected model value is not a FlexSeparator.
            m_Separator = item.GetCurrentValue() as FlexSeparator;
            if (m_Separator == null)
            {
                return;
            }

            // This runs before ShowParentSubMenu so that the membership checks there use the list
            // the designer has just rebuilt for this drop-down.
            UpdateVisibleSubMenuList();
            ShowParentSubMenu();
            m_Separator.Refresh();
        }

        /// <summary>
        /// Builds the chain of FlexSubMenu ancestors by stepping two model levels at a time:
        /// submenu, its drop-down button, then the next submenu. Example: a separator in submenu B,
        /// under button Y, under submenu A, under button X in a FlexMenu gives the list [A, B]. The
        /// walk stops at the first grandparent that is not a FlexSubMenu.
        /// </summary>
        protected void ShowParentSubMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item == null)
            {
                return;
            }

            List<ModelItem> modelItemList = new List<ModelItem>();
            while (item != null)
            {
                // Inserting at index 0 keeps the list outermost-first, so a parent submenu is
                // attached and made visible before its children.
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;
                item = modelItem.GetCurrentValue() as FlexSubMenu;
            }

            int countIndex = modelItemList.Count;
            if (countIndex == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();
            for (int index = 0; index < countIndex; index += 1)
            {
                modelItem = modelItemList[index];
                item = modelItem.GetCurrentValue() as FlexSubMenu;
                bool isPrestentInList = false;

                if (Designer != null)
                {
                    if (Designer.VisibleSubMenus.IndexOf(item) != -1)
                    {
                        isPrestentInList = true;
                    }
                }

                // Only submenus not yet in VisibleSubMenus are re-attached to their drop-down
                // button, refreshed and queued; submenus already visible are left untouched.
                if (!isPrestentInList)
                {
                    BaseDropDownButton baseDropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (baseDropDownButton != null &&
                            !baseDropDownButton.Children.Contains(item))
                    {
                        baseDropDownButton.Children.Add(item);
                    }

                    subMenuList.Add(item);

                    FlexToolBarBaseButton flexButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (flexButton != null)
                    {
                        flexButton.Refresh();
                    }

                    if (item != null)
                    {
                        item.Refresh();
                        foreach (UIElement element in item.Children)
                        {
                            if (element is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                                button.Refresh();
                            }
                        }
                    }
                }
            }


            // Queued submenus are appended only after the loop, so the membership checks above all
            // see the list as it was before this call. They are appended outermost-first and any
            // entry already present is skipped.
            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu flexSubMenu in subMenuList)
                {
                    if (Designer != null)
                    {
                        if (Designer.VisibleSubMenus.IndexOf(flexSubMenu) == -1)
                        {
                            Designer.VisibleSubMenus.Add(flexSubMenu);
                        }
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        protected override void Deactivate()
        {
            DesignerView designerView = GetDesignerView();
            if (designerView != null)
            {
                designerView.LayoutUpdated -= DesignView_LayoutUpdated;
            }

            base.Deactivate();
        }

        /// <summary>
        /// Returns the first model item, starting with the item itself and moving up through
        /// parents, whose value is a FlexRibbonMenu, FlexMenu, FlexToolBar or ContextMenuDropDown.
        /// Returns null if the parent chain runs out without one.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem item = modelitem;
            while (item != null)
            {
                object currentModel = item.GetCurrentValue();
                if (currentModel is FlexRibbonMenu)
                {
                    return currentModel;
                }
                else if (currentModel is FlexMenu)
                {
                    return currentModel;
                }
                else if (currentModel is FlexToolBar)
                {
                    return currentModel;
                }
                else if (currentModel is ContextMenuDropDown)
                {
                    return currentModel;
                }

                item = item.Parent;
            }

            return null;
        }

        /// <summary>
        /// Passes the separator's parent to the designer and to RefreshParentMenuPos when that
        /// parent is a FlexDropDownMenu; otherwise it passes null to both.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu dropDownMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null &&
                    m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                dropDownMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(dropDownMenu);
            }

            DesignerUtil.RefreshParentMenuPos(dropDownMenu);
        }

        /// <summary>
        /// Runs on every layout pass of the designer view while the adorner is active.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }
    }
}
