#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.ObjectModel;
#endregion

namespace TallaTor
{
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    public class FlexRibbonCategory : FlexBaseToolItem
    {
        /// <summary>
        /// Signature for AlignmentChanged. The Alignment setter raises it with the old and new
        /// values, and only when the stored field actually changes.
        /// </summary>
        public delegate void AlignmentChangedEventHandler(object sender, AlignmentChangedEventArgs e);

        /// <summary>
        /// Alignment changed event
        /// </summary>
        public event AlignmentChangedEventHandler AlignmentChanged;

        /// <summary>
        /// Caption drawn in the text band below the strips. The Text getter prefers a customization
        /// override to this field, and SaveSettings and LoadSettings copy it to and from
        /// CategorySettings.Title.
        /// </summary>
        protected string m_csTitle = "FlexRibbonCategory";
        /// <summary>
        /// Display-order list of hosted elements and the master copy for layout: ReloadItems makes
        /// Children match it, and its CollectionChanged event updates settings and reloads unless
        /// one of the guard flags is set.
        /// </summary>
        private FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();

        /// <summary>
        /// Separator owned by this category but placed in the parent Panel, not in Children.
        /// OnVisualParentChanged adds it to, or removes it from, the panel as the category attaches
        /// or detaches.
        /// </summary>
        private FlexRibbonCategorySeparator m_Separator = new FlexRibbonCategorySeparator();

        /// <summary>
        /// Empty means no clipping. HitTest then tests the full Width by Height, and
        /// UpdateClipRegion switches clipping off.
        /// </summary>
        private Rect m_rectVisibleArea = Rect.Empty;
        /// <summary>
        /// Starts as NaN so that the first OnMouseMove never compares equal to it (NaN never equals
        /// NaN) and always goes on to process the move.
        /// </summary>
        private Point m_ptPreviousMousePosAtMDIFrame = new Point(Double.NaN, Double.NaN);
        /// <summary>
        /// Strip currently under the mouse, kept up to date by OnMouseMove and used as the drag
        /// source and the customization selection.
        /// </summary>
        private UIElement m_HitItem = null;
        protected FlexRibbonCategorySettings m_CategorySettings = null;
        /// <summary>
        /// Re-entrancy guards. DuringChildrenChanged and DuringReloadItems make
        /// Items_CollectionChanged ignore changes that this class makes to Items itself.
        /// DuringLayout makes Refresh and OnVisualChildrenChanged skip their work while
        /// MeasureOverride or ArrangeOverride are resizing strips.
        /// </summary>
        private bool m_bDuringChildrenChanged = false;
        private bool m_bDuringReloadItems = false;
        private bool m_bDuringLayout = false;
        private bool m_bDiscarded = false;
        /// <summary>
        /// Stored alignment. The Alignment getter returns a customization override when one exists,
        /// so reading Alignment can differ from this field.
        /// </summary>
        private ALIGNMENT m_nAlignment;
        /// <summary>
        /// Where the left button went down, in MDI frame coordinates. AllowDrag measures the drag
        /// distance from this point. The point is set invalid once a drag starts, so the same press
        /// cannot start a second drag.
        /// </summary>
        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
        /// <summary>
        /// Snapshot of the item IDs in Items, taken once by SaveDefaultSettings. It is null until
        /// then and is never overwritten, and non-strip items are recorded as -1.
        /// RestoreDefaultSettings rebuilds Items from it, and UpdateItemsInfoForSettings copies it
        /// when customization is not allowed.
        /// </summary>
        private long[] m_lsDefaultVisibleItemIDs = null;

        #region Font Properties
        /// <summary>
        /// Registered in the static constructor with defaults from SystemManager.FlexParameters.
        /// The CLR properties below return these values only when neither a per-category nor a
        /// global customization value applies.
        /// </summary>
        protected static readonly DependencyProperty FontSizeProperty;
        protected static readonly DependencyProperty FontStyleProperty;
        protected static readonly DependencyProperty FontProperty;
        protected static readonly DependencyProperty FontWeightProperty;
        protected static readonly DependencyProperty FontColorProperty;
        /// <summary>
        /// Last-resort brush for the caption text. It is rebuilt from FontColor in Initialize and
        /// in FontColorChangedCallback, so it can lag behind a FontColor override that changes
        /// without a property callback.
        /// </summary>
        private Brush m_brsFontBrush = null;
        #endregion
        #region Constructors
        public FlexRibbonCategory()
        {
            // Initialize is virtual, so an override in a derived type runs here, before the
            // derived constructor body has run.
            Initialize();
        }
        static FlexRibbonCategory()
        {
            // Points the default style lookup at this type and makes every instance focusable
            // unless a style or local value says otherwise.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexRibbonCategory), new FrameworkPropertyMetadata(typeof(FlexRibbonCategory)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(FlexRibbonCategory), new UIPropertyMetadata(true));
            // Defaults are read from SystemManager.FlexParameters once, when the type is first
            // used. Later theme changes reach existing instances because Resource_ThemeChanged
            // assigns the properties explicitly.
            FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(FlexRibbonCategory), new PropertyMetadata(SystemManager.FlexParameters.RibbonCategoryFontSize, FontSizeChangedCallback));
            FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(FlexRibbonCategory), new PropertyMetadata(SystemManager.FlexParameters.RibbonCategoryFontStyle, FontStyleChangedCallback));
            FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(FlexRibbonCategory), new PropertyMetadata(SystemManager.FlexParameters.RibbonCategoryFontWeight, FontWeightChangedCallback));
            FontColorProperty = DependencyProperty.Register("FontColor", typeof(System.Windows.Media.Color), typeof(FlexRibbonCategory), new PropertyMetadata(SystemManager.FlexParameters.RibbonCategoryFontColor, FontColorChangedCallback));
            FontProperty = DependencyProperty.Register("Font", typeof(System.Windows.Media.FontFamily), typeof(FlexRibbonCategory), new PropertyMetadata(SystemManager.FlexParameters.RibbonCategoryFont, FontChangedCallback));
        }
        protected virtual void Initialize()
        {
            // Registers this instance with TorsaVoToolItemManager. Destroy removes the
            // registration again.
            TorsaVoToolItemManager.AddRibbonCategory(this);
            
            Margin = new Thickness(0);
            Focusable = true;
            IsEnabled = true;
            Opacity = 1.0;
            // FontColor is read through the customization lookup, so the initial brush can already
            // reflect an override.
            FontBrush = new System.Windows.Media.SolidColorBrush(FontColor);

            // Each handler subscribed here is removed again in Destroy. Removing with a fresh
            // delegate instance works because delegates compare equal when their target and method
            // match.
            SizeChanged += new SizeChangedEventHandler(Menu_SizeChanged);
            Initialized += new EventHandler(Menu_Initialized);

            IsEnabledChanged += new DependencyPropertyChangedEventHandler(FlexRibbonCategory_IsEnabledChanged);
            Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }
        public virtual void Destroy()
        {
            // Teardown order: the category unregisters first, then setting Discarded destroys each
            // strip in Items. Event handlers are detached next, so the Items changes that follow
            // no longer trigger ReloadItems or settings updates.
            TorsaVoToolItemManager.RemoveRibbonCategory(this);
            Discarded = true;

            SizeChanged -= new SizeChangedEventHandler(Menu_SizeChanged);
            Initialized -= new EventHandler(Menu_Initialized);

            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(FlexRibbonCategory_IsEnabledChanged);
            Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);

            // Children are cleared before the strips are destroyed, so every strip is already
            // detached from this category when its Destroy runs in the loop below.
            Children.Clear();

            foreach (UIElement item in Items)
            {
                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;
                    strip.Destroy();
                }
            }
            // Items_CollectionChanged was unsubscribed above, so clearing Items here does not
            // rewrite VIDs in the settings.
            m_lsItems.Clear();

            // Deleting by ID also removes the saved data of every strip listed in this category's
            // stored settings.
            RemoveCustomDefinedData(ID);
        }
        /// <summary>
        /// Deletes the saved data for the category with the given ID. First it removes each strip
        /// listed in the stored VIDs through FlexRibbonStrip.RemoveCustomDefinedData. Then, only
        /// when a RIBBONMENUCATEGORY customization container entry exists for the ID, it removes
        /// that entry together with the category customization and ribbon category settings for the
        /// same ID.
        /// </summary>
        static internal void RemoveCustomDefinedData(long lID)
        {
            FlexRibbonCategorySettings settings = null;

            // Reads through TallaTorDockingManager.MDIParent.Settings, so the MDI parent must
            // exist when this static method is called.
            if (TallaTorDockingManager.MDIParent.Settings.GetRibbonCategorySettingsByID(lID, ref settings))
            {
                if (settings.VIDs != null)
                {
                    foreach (long id in settings.VIDs)
                    {
                        FlexRibbonStrip.RemoveCustomDefinedData(id);
                    }
                }
            }

            CustomizationContainerSettings containerSetting = null;

            if (TorsaVoToolItemManager.GetCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY, ref containerSetting))
            {
                TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY);
                TorsaVoToolItemManager.RemoveCategoryCustomizationSettingByID(lID);
                TorsaVoToolItemManager.RemoveRibbonCategorySettingByID(lID);
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Responds to Items changes made from outside this class: it records the new order in the
        /// category settings first and then syncs Children. It is skipped while this class fills
        /// Items itself and in design mode, where OnVisualChildrenChanged rebuilds Items from
        /// Children instead.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DuringChildrenChanged || DuringReloadItems || DesignMode) return;

            UpdateItemsInfoForSettings(ref m_CategorySettings);

            ReloadItems();
        }
        protected void FlexRibbonCategory_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Redraws so the new enabled state is shown. Refresh does nothing during layout or
            // without an MDI parent.
            Refresh();
        }
        /// <summary>
        /// Assigns every font property from the theme's current defaults. Each assignment that
        /// changes a value fires its callback, which recalculates sizes and refreshes. The final
        /// Refresh also covers the case where no value changed.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            FontSize = SystemManager.FlexParameters.RibbonCategoryFontSize;
            // Changing FontColor also rebuilds FontBrush through FontColorChangedCallback.
            FontColor = SystemManager.FlexParameters.RibbonCategoryFontColor;
            FontWeight = SystemManager.FlexParameters.RibbonCategoryFontWeight;
            FontStyle = SystemManager.FlexParameters.RibbonCategoryFontStyle;
            Font = SystemManager.FlexParameters.RibbonCategoryFont;

            Refresh();
        }
        protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change of the category changes the layout of its panel, so the parent
            // FlexRibbonPanel is refreshed. Nothing happens when the parent is another type.
            FlexRibbonPanel panel = RibbonPanel;
            if (panel != null) panel.Refresh();
        }
        protected void Menu_Initialized(object sender, EventArgs e)
        {
            // Handles categories that receive their children before initialization, such as from
            // markup. If Items already has content it was filled elsewhere and is left alone, and
            // nothing is done while a reload is in progress.
            if (Items.Count() > 0) return;
            if (DuringReloadItems) return;
            
            // The flag makes Items_CollectionChanged ignore each Add below, so the children are
            // copied without a settings update or reload per item; a single ReloadItems follows
            // instead.
            DuringChildrenChanged = true;

            foreach (UIElement item in Children)
            {
                if (item == null) continue;
                // Scroll bars are visual helpers, not strips, so they stay out of Items.
                if (item is ToolBarScrollBar) continue;
                
                Items.Add(item);
            }

            DuringChildrenChanged = false;

            ReloadItems();

            // Takes the size the strips and caption need. An empty size leaves the current Width
            // and Height unchanged.
            Size size = MeasureSize();
            if (size.IsEmpty) return;

            Width = size.Width;
            Height = size.Height;
        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            // Detaching the shared insert marker hides it when the drag leaves this category.
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);

            UpdateClipRegion();
        }
        /// <summary>
        /// Only a RIBBONMENUCATEGORYSTRIP type ID from the sub-container list box may be dropped on
        /// a category. Null, other objects and other type IDs are refused.
        /// </summary>
        private bool CanItemBeDropped_FromSubContainerListBox(object obj)
        {
            if (obj == null) return false;
            if (!(obj is TOOLCONTAINER_TYPEID)) return false;

            TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;

            if (typeID == TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP)
                return true;

            return false;
        }
        /// <summary>
        /// Checks a drag coming from the sub-container list box and finds the strip under the
        /// mouse. To refuse, it returns null with Effects None. For an empty category it returns
        /// null with Effects Copy, and otherwise it returns the hit strip with Effects Copy.
        /// OnDragOver tells the two null results apart by Effects.
        /// </summary>
        private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            if (!CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem))
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                return null;
            }

            // Strip HitTest works in MDI frame coordinates, so the mouse position is taken
            // relative to the MDI frame.
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            FlexRibbonStrip hitStrip = null;

            foreach (UIElement item in Children)
            {
                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;
                    if (strip.HitTest(ptMousePosAtMDIFrame))
                    {
                        hitStrip = strip;
                        break;
                    }
                }
            }

            // A non-empty category accepts a drop only over one of its strips. An empty category
            // accepts a drop anywhere.
            if (hitStrip == null && Items.Count() > 0)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = DragDropEffects.Copy;
            return hitStrip;
        }
        /// <summary>
        /// Does the same as the list box path for strips dragged out of a ribbon container, but
        /// with the Move effect. The dragged strip is skipped during hit testing so it can never be
        /// its own target, and a dragged object that is not a FlexRibbonStrip is refused.
        /// </summary>
        private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexRibbonStrip draggedStrip = draggedData.DraggedItem as FlexRibbonStrip;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            FlexRibbonStrip hitStrip = null;

            foreach (UIElement item in Children)
            {
                if (item != draggedStrip && item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;

                    if (strip.HitTest(ptMousePosAtMDIFrame))
                    {
                        hitStrip = strip;
                        break;
                    }
                }
            }
            
            // A refused drag is marked handled here, so containers further up do not act on it.
            if ((hitStrip == null && Items.Count() > 0) || draggedStrip == null)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = DragDropEffects.Move;

            return hitStrip;
        }

        /// <summary>
        /// Accepts only DraggedData found under the first data format. Accepted drags are marked
        /// handled, the insert marker is placed before or after the strip under the mouse and
        /// brought to the top of the Z order, and the clip is applied again.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            string[] formats = e.Data.GetFormats();
            if (formats == null || formats.Length <= 0) return;

            object o = e.Data.GetData(formats[0]);
            if (o == null || !(o is DraggedData))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            DraggedData draggedData = o as DraggedData;
            // Category drags return without setting Handled, so the event keeps routing to parent
            // containers.
            if (IsDraggedItemCategory(draggedData.DraggedItem)) return;

            UIElement hitStrip = null;

            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                // Creating strips from the list box is allowed only while the category is shown
                // inside a container previewer.
                if (!InsideContainerPreviewer)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                hitStrip = DragOver_FromSubContainerListBox(e, draggedData);

                // Null with Effects None means the drag was refused. Null with Copy or Move means
                // an empty category, and processing continues with the insert marker centred.
                if (hitStrip == null && e.Effects == DragDropEffects.None)
                    return;
            }
            else
            {
                hitStrip = DragOver_Regular(e, draggedData);

                if (hitStrip == null && e.Effects == DragDropEffects.None)
                    return;
            }

            // Marking the event handled keeps outer containers from overriding the effect and the
            // marker set here.
            e.Handled = true;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            UpdateInsertedItemSymbol(hitStrip, ptMousePosAtMDIFrame);

            ReorderZIndex();

            UpdateClipRegion();
        }
        /// <summary>
        /// Creates a new strip at the position under the mouse. GetInsertIndex gives the hit
        /// strip's index, or the index after it when the mouse is past its midpoint, and an empty
        /// category inserts at 0. Over the background of a non-empty category the index stays -1
        /// and nothing is created.
        /// </summary>
        private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestStrip(ptMousePosAtMDIFrame, null);
            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);

            if (nInsertIndex == -1 && Items.Count() == 0)
                nInsertIndex = 0;

            if (nInsertIndex != -1)
            {
                // CreateItem inserts into Items, which fires Items_CollectionChanged and so
                // updates the settings and adds the strip to Children.
                CreateItem(nInsertIndex, draggedData.DraggedItem);
            }
        }

        /// <summary>
        /// Drops a dragged strip. The dragged strip is excluded from hit testing so the index is
        /// computed against the other strips.
        /// </summary>
        private void Drop_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexRibbonStrip draggedItem = draggedData.DraggedItem as FlexRibbonStrip;

            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            UIElement hitItem = HitTestStrip(ptMousePosAtMDIFrame, draggedItem);
            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);
            if (nInsertIndex == -1 && Items.Count() == 0)
                nInsertIndex = 0;

            if (nInsertIndex != -1 && e.Effects == DragDropEffects.Move)
            {
                // A strip that is already a child here is reordered and Effects is set to None, so
                // OnMouseMove in the source does not delete it after DoDragDrop returns. A strip
                // from another container is inserted and Effects stays Move, so the source removes
                // it from its own Items.
                if (draggedItem.Parent == this)
                {
                    MoveItem(nInsertIndex, draggedItem);
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }
                InsertItem(nInsertIndex, draggedItem);
            }
        }
        /// <summary>
        /// Applies the same payload checks as OnDragOver and then hands the drop to the list box
        /// path or the regular path.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (e.Data == null) return;

            string[] formats = e.Data.GetFormats();
            if (formats == null || formats.Length <= 0) return;

            object o = e.Data.GetData(formats[0]);
            if (o == null || !(o is DraggedData)) return;

            DraggedData draggedData = o as DraggedData;
            if (IsDraggedItemCategory(draggedData.DraggedItem)) return;

            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                // Drops from the list box are ignored unless the category is inside a container
                // previewer, matching the check in OnDragOver.
                if (!InsideContainerPreviewer) return;

                Drop_FromSubContainerListBox(e, draggedData);
            }
            else
            {
                Drop_Regular(e, draggedData);
            }
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            // AllowDrag compares later mouse positions with this point to decide when a press
            // becomes a drag.
            LeftButtonDownCursorPosAtMDIFrameCoord = ptMousePosAtMDIFrame;
        }
        
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                // A click in customization mode selects the strip under the mouse. HitItem is null
                // over the background, so the selection is cleared there.
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
            }

            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // OnRender reads Hit to choose between the hover border and the normal border.
            Hit = true;

            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;
            // Clearing HitItem on leave means a later press outside any strip cannot start a drag.
            HitItem = null;

            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Skips moves where the position in the MDI frame has not changed, and all moves while a
        /// drag is running. In customization mode, a press over a strip followed by a move of at
        /// least 5 units starts a drag. With the button released, the handler tracks the item under
        /// the mouse and closes sub menus of the other strips.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            if (PreviousMousePosAtMDIFrame == ptMousePosAtMDIFrame) return;

            PreviousMousePosAtMDIFrame = ptMousePosAtMDIFrame;

            if (TorsaVoToolItemManager.DuringDragging) return;

            if (AllowDrag(e))
            {
                // The global flag makes every container ignore mouse moves during the blocking
                // DoDragDrop call. It is reset after the call returns.
                TorsaVoToolItemManager.DuringDragging = true;
                ReleaseMouseCapture();
                // Invalidating the press point makes AllowDrag return false until the next button
                // press.
                MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

                UIElement draggedItem = HitItem;

                DraggedData draggedData = new DraggedData();
                draggedData.Source = this;
                draggedData.DraggedItem = draggedItem;

                // DoDragDrop blocks until the drop ends. The target reports Move only when it took
                // the strip out of another container (Drop_Regular), and in that case the strip is
                // removed here with bMoveToOtherContainer true, so it is not destroyed.
                DragDropEffects effects = DragDrop.DoDragDrop(this, draggedData, DragDropEffects.Move);
                // The insert marker is shared across containers, so it is cleaned up whatever the
                // outcome.
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
                
                if (effects == DragDropEffects.Move)
                {
                    DeleteItem(draggedItem, true);
                }
                TorsaVoToolItemManager.DuringDragging = false;
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // HitTestItem can return a nested element, this category or null. The HitItem
                // setter keeps only strips, so the comparison below can treat a repeated non-strip
                // hit as a change.
                UIElement item = HitTestItem();

                if (HitItem == item) return;

                HitItem = item;

                foreach (UIElement element in Items)
                {
                    if (element is FlexRibbonStrip)
                    {
                        FlexRibbonStrip strip = element as FlexRibbonStrip;
                        // Each strip receives the element under the mouse and decides for itself
                        // which of its sub menus to close.
                        strip.CloseSubMenu(item);
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Forwards to every strip in Items, including hidden ones.
        /// </summary>
        internal void CloseSubMenu(UIElement hitButton)
        {
            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.CloseSubMenu(hitButton);
                }
            }
        }
        /// <summary>
        /// Resets the buttons of every strip, but only in customization mode.
        /// </summary>
        internal void ResetAllButtons()
        {
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                foreach (UIElement element in Items)
                {
                    if (element is FlexRibbonStrip)
                    {
                        FlexRibbonStrip strip = element as FlexRibbonStrip;
                        strip.ResetAllButtons();
                    }
                }
            }
        }
        #endregion

        #region Rendering Logics
        /// <summary>
        /// Draws two bands. The upper band, Height minus the caption height, gets a background
        /// rectangle: inset 2 with a 2-wide goldenrod pen when Hit, otherwise inset 3 with a 1-wide
        /// gray pen. The lower band is a light gray caption strip with the title. Nothing is drawn
        /// when Height is smaller than the caption height.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            System.Windows.Media.Pen penBorderPen = null;

            double dblTextAreaHeight = GetTextAreaHeight();

            if (Height - dblTextAreaHeight < 0) return;

            Rect rectBG = new Rect(0, 0, Width, Height - dblTextAreaHeight);
            
            if (Hit)
            {
                penBorderPen = new Pen(new SolidColorBrush(Colors.Goldenrod), 2);
                rectBG.Inflate(-2, -2);
            }
            else
            {
                penBorderPen = new Pen(new SolidColorBrush(Colors.Gray), 1);
                rectBG.Inflate(-3, -3);
            }
            drawingContext.DrawRectangle(SystemManager.FlexBrushes.ToolItemBackgroundBrush, penBorderPen, rectBG);

            Rect rectText = new Rect(0,  Height - dblTextAreaHeight, Width, dblTextAreaHeight);

            SolidColorBrush textAreaBrush = new SolidColorBrush(Colors.LightGray);

            drawingContext.DrawRectangle(textAreaBrush, null, rectText);

            // Ampersands are removed so they are not shown in the caption. MeasureSize does the
            // same, so the measured and drawn widths match.
            string strText = Text.ToString();
            TallaTorUtil.RemoveAmpersand(ref strText);
            
            Typeface typeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            // Text is shaped with the en-us culture and clipped to one line with a word ellipsis.
            FormattedText formattedText = new FormattedText(strText, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, FontSize, FontBrush);
            formattedText.TextAlignment = TextAlignment.Center;
            formattedText.Trimming = TextTrimming.WordEllipsis;
            formattedText.MaxLineCount = 1;
            
            // With TextAlignment.Center the text is centred on the origin's X, so X = Width / 2
            // centres it. For example, Width 120 gives 60. Y puts the bottom of the text 3 units
            // above the control's bottom edge.
            double dblX = Width / 2;
            double dblY = Height - formattedText.Height - 3;

            drawingContext.DrawText(formattedText, new Point(dblX, dblY));
            // In customization mode the category gets an outer frame: 5 wide when it is the
            // selected item, 2 wide when it is only hovered.
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                if (Hit || TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
                {
                    SolidColorBrush penColor = new SolidColorBrush(Colors.DarkGray);
                    double dblBorderThickness = TorsaVoToolItemManager.SelectedItemDuringCustomization == this ? 5 : 2;

                    Pen penBorder = new Pen(penColor, dblBorderThickness);

                    drawingContext.DrawRectangle(null, penBorder, new Rect(0, 0, Width, Height));
                }
            }

            DrawAddItemButtonAreaDuringDesignMode(drawingContext);
        }
        /// <summary>
        /// Draws the design-time drop area. For an empty category it fills the whole upper band.
        /// Otherwise it draws a default-button-sized area at the right end (horizontal) or the
        /// bottom (vertical) of the upper band, which is the same space that MeasureSize and
        /// ReCalculateSize reserve in design mode.
        /// </summary>
        private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
        {
            if (!DesignMode) return;

            double dblTextAreaHeight = GetTextAreaHeight();

            Pen penBorder = new Pen(new SolidColorBrush(Colors.LightGray), 4);
            Rect rect = Rect.Empty;
            if (Items.Count() == 0)
            {
                rect = new Rect(0, 0, Width, Height - dblTextAreaHeight);
            }
            else
            {
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        rect = new Rect(Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, 0, SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, Height - dblTextAreaHeight);
                        break;
                    case ALIGNMENT.VERTICAL:
                        rect = new Rect(0, Height - SystemManager.FlexParameters.DefaultToolBarButtonSize.Height - dblTextAreaHeight, Width, SystemManager.FlexParameters.DefaultToolBarButtonSize.Height);
                        break;
                }
            }

            drawingContext.DrawRectangle(SystemColors.MenuBrush, penBorder, rect);
        }
        /// <summary>
        /// In design mode no layout clip is applied, so the design-time overlays drawn outside the
        /// slot stay visible.
        /// </summary>
        protected override System.Windows.Media.Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (DesignMode) return null;
            return base.GetLayoutClip(layoutSlotSize);
        }
        /// <summary>
        /// Clears the pass-initial-measure marker, which ArrangeOverride sets again. The separator
        /// follows the category: it is removed from a Panel that was the old parent, and it is
        /// added to a new Panel parent only when attaching from no parent while the separator
        /// itself has no parent.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            TallaTorUtil.SetPassInitialMeasure(this, false);

            if (oldParent != null && oldParent is Panel)
            {
                Panel oldRibbonPanel = oldParent as Panel;
                if (oldRibbonPanel.Children.Contains(m_Separator))
                {
                    oldRibbonPanel.Children.Remove(m_Separator);
                }
            }
            else if (oldParent == null && Parent != null && Parent is Panel)
            {
                Panel newRibbonPanel = Parent as Panel;
                if (m_Separator.Parent == null)
                {
                    newRibbonPanel.Children.Add(m_Separator);
                }
            }
        }
        /// <summary>
        /// Every added FrameworkElement has its margin set to 0, and in design mode an unsized one
        /// gets the default toolbar button size. After initialization, and when not inside a reload
        /// or a layout pass, the category resizes to MeasureSize and lays out again, with
        /// DuringChildrenChanged set so that the Items changes made here do not re-enter.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null && visualAdded is FrameworkElement)
            {
                FrameworkElement fe = visualAdded as FrameworkElement;
                if (DesignMode)
                {
                    if (Double.IsNaN(fe.Width)) fe.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    if (Double.IsNaN(fe.Height)) fe.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                }
                fe.Margin = new Thickness(0);
            }

            if (!IsInitialized) return;

            if (DuringReloadItems || DuringLayout) return;

            DuringChildrenChanged = true;

            // In design mode the visual children are the master list, so Items is rebuilt from
            // them, leaving out nulls and scroll bars.
            if (DesignMode)
            {
                Items.Clear();

                foreach (UIElement item in Children)
                {
                    if (item == null) continue;
                    if (item is ToolBarScrollBar) continue;
                    
                    Items.Add(item);
                }
            }

            Size size = MeasureSize();
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }

            Relayout();

            DuringChildrenChanged = false;

            // In design mode the owning FlexRibbonMenuTab, found through the panel, is refreshed
            // so the designer shows the new size.
            if (DesignMode)
            {
                FlexRibbonPanel panel = RibbonPanel;

                if (panel != null && panel.Parent != null && panel.Parent is FlexRibbonMenuTab)
                {
                    FlexRibbonMenuTab tab = panel.Parent as FlexRibbonMenuTab;
                    tab.Refresh();
                }
            }
        }
        /// <summary>
        /// Makes Children match Items. It first walks Children backwards, so removals do not shift
        /// indices not yet visited, and removes strips that are no longer in Items. It then walks
        /// Items in order and inserts each visible element at its running index if it is not
        /// already a child. Non-strip children are left in place. The control is resized only when
        /// something changed.
        /// </summary>
        protected void ReloadItems()
        {
            bool bDirtyFlag = false;

            int nIndex = 0;
            int nChildrenCount = Children.Count;
            nIndex = nChildrenCount - 1;
            UIElement element = null;

            // Example: Items [A, B (hidden), C] and Children [A, X], where X is a strip not in
            // Items. X is removed. A stays at index 0, so nIndex becomes 1. B is detached and
            // skipped, and C is inserted at 1, giving Children [A, C].
            for (; nIndex >= 0; nIndex--)
            {
                element = Children[nIndex];
                if (element == null) continue;
                if (!(element is FlexRibbonStrip)) continue;
                if (Items.Contains(element)) continue;

                Children.Remove(element);
                bDirtyFlag = true;
            }

            nIndex = 0;

            FrameworkElement fe = null;

            foreach (UIElement item in Items)
            {
                fe = item as FrameworkElement;
                if (fe == null) continue;

                // Outside design mode hidden items are detached and do not advance nIndex, so
                // visible items stay packed at the front.
                if (!DesignMode && fe.Visibility != System.Windows.Visibility.Visible)
                {
                    if (fe.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(fe);
                        bDirtyFlag = true;
                    }
                    continue;
                }

                // A WPF element can have only one parent, so the item is detached from any other
                // container before it is inserted here.
                if (fe.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(fe);
                    Children.Insert(nIndex, fe);
                    bDirtyFlag = true;
                }
                nIndex++;
            }
            
            if (bDirtyFlag)
            {
                Size minSize = MeasureSize();
                
                if (!minSize.IsEmpty)
                {
                    InvalidateMeasure();

                    Width = minSize.Width;
                    Height = minSize.Height;
                }
            }
        }
        /// <summary>
        /// In design mode after initialization with a FlexRibbonPanel parent, sizes the panel to
        /// its measured size, refreshes it and updates the clip of the owning tab. In design mode
        /// without such a panel it does nothing. Otherwise it resizes this category to MeasureSize
        /// and refreshes.
        /// </summary>
        private void Relayout()
        {
            if (DesignMode && IsInitialized)
            {
                FlexRibbonPanel panel = RibbonPanel;
                if (panel != null)
                {
                    Size panelMinSize = panel.MeasureSize();

                    if (!DesignMode && panel.Parent != null && panel.Parent is Panel)
                    {
                        Panel parent = panel.Parent as Panel;
                        panelMinSize.Width = parent.Width;
                    }

                    if (!panelMinSize.IsEmpty)
                    {
                        panel.Width = panelMinSize.Width;
                        panel.Height = panelMinSize.Height;
                        panel.Refresh();
                    }

                    if (panel.Parent != null && panel.Parent is FlexRibbonMenuTab)
                    {
                        FlexRibbonMenuTab tab = panel.Parent as FlexRibbonMenuTab;
                        tab.UpdateClipRegion();
                    }
                    return;
                }
            }
            else
            {
                Size minSize = MeasureSize();
                if (!minSize.IsEmpty)
                {
                    Width = minSize.Width;
                    Height = minSize.Height;

                    Refresh();
                }
            }
        }
        /// <summary>
        /// Clears Hit on every FlexRibbonMenuTab in Items that is visible, or on all of them in
        /// design mode. The left scroll bar handler below does the same.
        /// </summary>
        private void RightScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;

                if (item is FlexRibbonMenuTab)
                {
                    FlexRibbonMenuTab tab = item as FlexRibbonMenuTab;
                    tab.Hit = false;
                }
            }
        }
        private void LeftScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;

                if (item is FlexRibbonMenuTab)
                {
                    FlexRibbonMenuTab tab = item as FlexRibbonMenuTab;
                    tab.Hit = false;
                }
            }
        }
        /// <summary>
        /// Sizes the strips through ReCalculateSize with DuringLayout set, so the Width and Height
        /// changes it makes do not start a Refresh or child-changed work from inside measure. Base
        /// measurement then runs as usual.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            DuringLayout = true;
            
            ReCalculateSize();

            DuringLayout = false;

            return base.MeasureOverride(constraint);
        }
        #endregion

        #region Measure/Layout Logics
        /// <summary>
        /// Stacks the visible FrameworkElements in Items starting at (3, 3): left to right for
        /// HORIZONTAL, top to bottom for VERTICAL, each at its own Width and Height. Outside design
        /// mode an item without a parent is not arranged but still moves the offset on, so its slot
        /// stays empty. Example: horizontal strips 40 and 60 wide are placed at x 3 and x 43. The
        /// offered size is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Records that a measure and arrange pass has happened. OnVisualParentChanged clears
            // this marker again.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            DuringLayout = true;
            
            bool bDesignMode = DesignMode;

            double dblMinWidth = MeasureSize().Width;

            double dblMargin = 3;
            double dblXOffset = dblMargin;
            double dblYOffset = dblMargin;

            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;
                if (!(item is FrameworkElement)) continue;

                FrameworkElement fe = item as FrameworkElement;

                if (bDesignMode)
                {
                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            fe.Arrange(new Rect(dblXOffset, dblMargin, fe.Width, fe.Height));
                            dblXOffset += fe.Width;
                            break;
                        case ALIGNMENT.VERTICAL:
                            fe.Arrange(new Rect(dblMargin, dblYOffset, fe.Width, fe.Height));
                            dblYOffset += fe.Height;
                            break;
                    }
                }
                else
                {
                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            if (fe.Parent == null)
                            {
                                dblXOffset += fe.Width;
                            }
                            else
                            {
                                fe.Arrange(new Rect(dblXOffset, dblMargin, fe.Width, fe.Height));
                                dblXOffset += fe.Width;
                            }
                            break;
                        case ALIGNMENT.VERTICAL:
                            if (fe.Parent == null)
                            {
                                dblYOffset += fe.Height;
                            }
                            else
                            {
                                fe.Arrange(new Rect(dblMargin, dblYOffset, fe.Width, fe.Height));
                                dblYOffset += fe.Height;
                            }
                            break;
                    }
                }
            }

            DuringLayout = false;

            return arrangeSize;
        }
        /// <summary>
        /// Fits the strips to the category. The available space is the size minus 3 per side and
        /// the caption height, minus the design-time add area in design mode. Horizontal strips
        /// keep their measured width and get the full available height; vertical strips get the
        /// full width and their measured height. Space left over along the stacking axis is split
        /// by Items.Count() and added to each visible element.
        /// </summary>
        protected void ReCalculateSize()
        {
            if (Items.Count() == 0) return;

            double dblTextAreaHeight = GetTextAreaHeight();

            double dblMaxWidth = Width - 6;
            double dblMaxHeight = Height - dblTextAreaHeight - 6;

            if (DesignMode)
            {
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        dblMaxWidth -= SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                        break;
                    case ALIGNMENT.VERTICAL:
                        dblMaxHeight -= SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                        break;
                }
            }
            // Stops when the caption and margins use up all the height, so strips never get a zero
            // or negative height.
            if (dblMaxHeight <= 0) return;

            double dblTotalWidth = 0;
            double dblTotalHeight = 0;

            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;

                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;

                    Size size = strip.MeasureSize();

                    if (!size.IsEmpty)
                    {
                        switch (Alignment)
                        {
                            case ALIGNMENT.HORIZONTAL:
                                // InvalidateMeasure is called only when a strip's size really
                                // changes, which keeps repeated layout passes from invalidating
                                // each other.
                                if (strip.Width != size.Width || strip.Height != dblMaxHeight)
                                {
                                    strip.InvalidateMeasure();
                                    strip.Width = size.Width;
                                    strip.Height = dblMaxHeight;
                                }

                                strip.Margin = new Thickness(0);

                                dblTotalWidth += strip.Width;
                            
                                break;
                            case ALIGNMENT.VERTICAL:
                                if (strip.Width != dblMaxWidth || strip.Height != size.Height)
                                {
                                    strip.InvalidateMeasure();
                                    strip.Width = dblMaxWidth;
                                    strip.Height = size.Height;
                                }

                                strip.Margin = new Thickness(0);

                                dblTotalHeight += strip.Height;
                            
                                break;
                        }
                    }
                }
            }
            // Example: horizontal, Width 206, two strips measuring 50 and 80 wide. The available
            // width is 200, the leftover is 70, and each strip grows by 35, to 85 and 115. The
            // next pass resets them to 50 and 80 before adding the leftover again.
            double dblRestValue = 0;

            switch (Alignment)
            {
                case ALIGNMENT.HORIZONTAL:
                    dblRestValue = dblMaxWidth - dblTotalWidth;
                    dblRestValue = dblRestValue / Items.Count();
                    break;
                case ALIGNMENT.VERTICAL:
                    dblRestValue = dblMaxHeight - dblTotalHeight;
                    dblRestValue = dblRestValue / Items.Count();
                    break;
            }
            // When the strips already fill or overflow the space, nothing is grown.
            if (dblRestValue <= 0) return;

            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;

                if (item is FrameworkElement)
                {
                    FrameworkElement fe = item as FrameworkElement;

                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            fe.Width += dblRestValue;
                            break;
                        case ALIGNMENT.VERTICAL:
                            fe.Height += dblRestValue;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Forces a new measure and arrange at the current Bounds. It is skipped during layout,
        /// without an MDI parent outside design mode, while the MDI parent is closing, when the
        /// parent FrameworkElement has no parent itself, or when Bounds is empty.
        /// </summary>
        public override void Refresh()
        {
            if (DuringLayout) return;
            if (TallaTorDockingManager.MDIParent == null && !DesignMode) return;
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) return;
            if (Parent is FrameworkElement)
            {
                FrameworkElement parent = Parent as FrameworkElement;
                if (parent.Parent == null) return;
            }

            Rect bounds = Bounds;

            if (bounds.IsEmpty) return;
            if (DesignMode) InvalidateVisual();

            // Width and Height are fixed to the bounds for the Arrange call and set back to NaN
            // afterwards when they were auto, so auto sizing survives a refresh.
            bool bWidthIsNaN = Double.IsNaN(Width);
            bool bHeightIsNaN = Double.IsNaN(Height);

            InvalidateMeasure();
            InvalidateVisual();

            Width = bounds.Width;
            Height = bounds.Height;

            Arrange(bounds);

            if (bWidthIsNaN) Width = Double.NaN;
            if (bHeightIsNaN) Height = Double.NaN;
        }
        /// <summary>
        /// Empties Items outside design mode. Items_CollectionChanged still runs, so settings VIDs
        /// become null and Children lose their strips.
        /// </summary>
        protected virtual void CleanUp()
        {
            if (DesignMode) return;
            Items.Clear();
        }
        /// <summary>
        /// Computes the desired size from strip measurements. Horizontal sums the widths and takes
        /// the largest height; vertical takes the largest width and sums the heights. The caption
        /// height is added, the width is at least the title width plus 10, design mode adds one
        /// default button along the stacking axis, and 3 per side is added before rounding up.
        /// </summary>
        public virtual Size MeasureSize()
        {
            int nCount = 0;
            
            foreach (UIElement item in Items)
            {
                if (item == null) continue;
                nCount++;
            }
            // Only null entries make Items count as empty. A category whose strips are all hidden
            // is measured as a non-empty category with no strip sizes.
            if (nCount == 0) return new Size(Math.Ceiling(SystemManager.FlexParameters.EmptyToolItemContainerSize.Width), Math.Ceiling(SystemManager.FlexParameters.EmptyToolItemContainerSize.Height + GetTextAreaHeight() + 6));
            
            double dblMaxWidth = 0;
            double dblTotalHeight = 0;

            foreach (UIElement item in Items)
            {
                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible) continue;

                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;
                    
                    Size minSize = strip.MeasureSize();
                    double dblWidth = minSize.Width;
                    double dblHeight = minSize.Height;

                    // Example: horizontal, strips of 40x60 and 50x70, caption height 20, title
                    // width 30. Width is max(90, 40) + 6 = 96 and height is 70 + 20 + 6 = 96.
                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            dblMaxWidth += dblWidth;
                            dblTotalHeight = Math.Max(dblTotalHeight, dblHeight);
                            break;
                        case ALIGNMENT.VERTICAL:
                            dblMaxWidth = Math.Max(dblMaxWidth, dblWidth);
                            dblTotalHeight += dblHeight;
                            break;
                    }
                }
            } 
            dblTotalHeight += GetTextAreaHeight();

            #region text size
            if (Text != null)
            {
                string strText = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref strText);
            
                Typeface typeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
                FormattedText formattedText = new FormattedText(strText, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, FontSize, FontBrush);
                formattedText.TextAlignment = TextAlignment.Left;
                formattedText.Trimming = TextTrimming.WordEllipsis;
                formattedText.MaxLineCount = 1;

                // Makes sure the one-line caption fits, with 5 units of room on each side.
                dblMaxWidth = Math.Max(dblMaxWidth, formattedText.Width + 10);
            }
            #endregion
            if (DesignMode)
            {
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        dblMaxWidth += SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                        break;
                    case ALIGNMENT.VERTICAL:
                        dblTotalHeight += SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                        break;
                }
            }
            
            return new Size(Math.Ceiling(dblMaxWidth + 6), Math.Ceiling(dblTotalHeight + 6));
        }
        #endregion
        #region Search Logics
        /// <summary>
        /// True when obj is in this category's visual subtree, or when any strip among Children
        /// reports it as one of its children through FlexRibbonStrip.IsChild.
        /// </summary>
        internal bool IsChild(DependencyObject obj)
        {
            if (obj == null) return false;
            if (IsAncestorOf(obj)) return true;

            foreach (UIElement item in Children)
            {
                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;
                    if (strip.IsChild(obj)) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Collects matches from every strip into a local list. If there are any, each result is
        /// prefixed with the category title plus " ( Category )", with ampersands and line breaks
        /// removed, appended to the caller's list, and true is returned. The caller's list is only
        /// appended to, never cleared.
        /// </summary>
        internal bool Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            List<SearchItemInfo> lsFoundResultsForThisCategory = new List<SearchItemInfo>();

            foreach (UIElement item in m_lsItems)
            {
                if (item is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = item as FlexRibbonStrip;

                    strip.Search(csSearchContent, ref lsFoundResultsForThisCategory);
                }
            }
            if (lsFoundResultsForThisCategory.Count > 0)
            {
                string strTitleName = Text + " ( Category )";

                if (strTitleName != null)
                {
                    TallaTorUtil.RemoveAmpersand(ref strTitleName);
                    TallaTorUtil.RemoveNewLine(ref strTitleName);

                    foreach (SearchItemInfo info in lsFoundResultsForThisCategory)
                    {
                        info.Insert(0, strTitleName);
                    }

                    lsFoundResults.AddRange(lsFoundResultsForThisCategory);
                }
                return true;
            }
            return false;
        }
        #endregion
        #region Custom Properties and Methods
        /// <summary>
        /// Collection of UIElement(s)
        /// </summary>
        [Bindable(true)]
        [Browsable(false)]
        public FlexCollection<UIElement> Items
        {
            get
            {
                return m_lsItems;
            }
            set
            {
                m_lsItems = value;
            }
        }
        /// <summary>
        /// Title Text
        /// </summary>
        [Category("Name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Browsable(true)]
        public string Text
        {
            // A non-null title from the category customization settings for this ID takes
            // precedence over the field.
            get
            {
                ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                if(TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                {
                    string csTitle = settings.Text;
                    if(csTitle != null) return csTitle;
                }
                return m_csTitle;
            }
            // The setter compares with the field, not with the getter, so a customization override
            // does not block setting the underlying title.
            set
            {
                if (m_csTitle == value)
                    return;

                m_csTitle = value;
                Refresh();
            }
        }
        /// <summary>
        /// During layout
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool DuringLayout
        {
            get
            {
                return m_bDuringLayout;
            }
            set
            {
                m_bDuringLayout = value;
            }
        }

        internal bool DuringChildrenChanged
        {
            get
            {
                return m_bDuringChildrenChanged;
            }
            set
            {
                m_bDuringChildrenChanged = value;
            }
        }
        internal bool DuringReloadItems
        {
            get
            {
                return m_bDuringReloadItems;
            }
            set
            {
                m_bDuringReloadItems = value;
            }
        }
        /// <summary>
        /// Alignment [Ribbon bar]
        /// </summary>
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ALIGNMENT Alignment
        {
            // A customization alignment for this ID, when present, takes precedence over the
            // stored field.
            get
            {
                ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                {
                    if (settings.Alignment != null)
                        return (ALIGNMENT)settings.Alignment;
                }
                return m_nAlignment;
            }
            // Raises AlignmentChanged and then lays out again. Relayout recomputes the size from
            // strip measurements along the new stacking axis.
            set
            {
                if (m_nAlignment == value)
                    return;

                ALIGNMENT oldValue = m_nAlignment;
                m_nAlignment = value;

                if (AlignmentChanged != null)
                {
                    AlignmentChangedEventArgs args = new AlignmentChangedEventArgs();
                    args.NewValue = m_nAlignment;
                    args.OldValue = oldValue;
                    AlignmentChanged(this, args);
                }
                Relayout();
            }
        }
        internal FlexRibbonCategorySeparator Separator
        {
            get
            {
                return m_Separator;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal FlexRibbonPanel RibbonPanel
        {
            // Null whenever the parent is not a FlexRibbonPanel, so the callers that refresh the
            // panel do nothing in other hosts.
            get
            {
                if (Parent != null && Parent is FlexRibbonPanel)
                {
                    FlexRibbonPanel panel = Parent as FlexRibbonPanel;
                    return panel;
                }
                return null;
            }
        }

        /// <summary>
        /// Clip, IsEnabled, Focusable and ToolTip are redeclared only to change designer browsing.
        /// They pass through to the base members, and calls through a base-typed reference go
        /// straight to those members.
        /// </summary>
        [Browsable(false)]
        public Geometry Clip
        {
            get
            {
                return base.Clip;
            }
            set
            {
                base.Clip = value;
            }
        }
        [Browsable(true)]
        public bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;
            }
        }
        [Browsable(false)]
        public bool Focusable
        {
            get
            {
                return base.Focusable;
            }
            set
            {
                base.Focusable = value;
            }
        }
        [Browsable(false)]
        [Localizability(LocalizationCategory.ToolTip)]
        public object ToolTip
        {
            // Always reads null, and the setter clears the base ToolTip whatever value is
            // assigned.
            get
            {
                return null;
            }
            set
            {
                base.ToolTip = null;
            }
        }
        
        /// <summary>
        /// Width and Height are hidden from serialization and the property grid. Size is computed
        /// by MeasureSize, not stored.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new double Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new double Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        /// <summary>
        /// Returns the visible sub menu of the first strip among Children that has one, or null.
        /// </summary>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                int nCount = Children.Count;
                int i = 0;

                for (i = 0; i < nCount; i++)
                {
                    UIElement child = Children[i];
                    if (child == null) continue;
                    if (!(child is FlexRibbonStrip)) continue;

                    FlexRibbonStrip strip = child as FlexRibbonStrip;

                    FlexDropDownMenu submenu = strip.VisibleSubMenu;

                    if (submenu != null) return submenu;
                }
                return null;
            }
        }

        /// <summary>
        /// Get the height of this control
        /// </summary>
        /// <returns>Height of this control</returns>
        public double GetTextAreaHeight()
        {
            Typeface typeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            FormattedText formattedText = new FormattedText("FlexRibbonCategory", System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, FontSize, FontBrush);
            formattedText.TextAlignment = TextAlignment.Left;
            formattedText.Trimming = TextTrimming.WordEllipsis;
            formattedText.MaxLineCount = 1;
            
            double dblHeight = formattedText.Height;
            return dblHeight + 6;
        }
        /// <summary>
        /// In design mode clipping is always off. Otherwise the control is clipped to VisibleArea
        /// when one is set, and unclipped when it is empty.
        /// </summary>
        private void UpdateClipRegion()
        {
            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
                return;
            }

            if (VisibleArea.IsEmpty)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }
            else
            {
                ClipToBounds = true;
                RectangleGeometry clip = new RectangleGeometry(VisibleArea);
                Clip = clip;
                VisualClip = clip;
            }
        }
        /// <summary>
        /// Setting a different rectangle applies the clip again and refreshes; setting the same
        /// rectangle does nothing.
        /// </summary>
        internal Rect VisibleArea
        {
            get
            {
                return m_rectVisibleArea;
            }
            set
            {
                if (m_rectVisibleArea == value) return;
                m_rectVisibleArea = value;

                UpdateClipRegion();

                Refresh();
            }
        }

        /// <summary>
        /// Tests the current mouse position against VisibleArea, or the full size when VisibleArea
        /// is empty. A control with no visual parent is never hit.
        /// </summary>
        internal override bool HitTest()
        {
            if (VisualParent == null) return false;

            Point ptMousePosAtThis = Mouse.GetPosition(this);
            Rect rectArea = Rect.Empty;

            if (VisibleArea.IsEmpty)
            {
                rectArea = new Rect(0, 0, Width, Height);
            }
            else
            {
                rectArea = VisibleArea;
            }

            return rectArea.Contains(ptMousePosAtThis);
        }

        /// <summary>
        /// Returns the innermost item a visible strip reports under the point, this category when
        /// the point is on the category but on no strip item, and null when it is outside.
        /// excludedItem is skipped as a strip here and also passed down so strips skip it.
        /// </summary>
        internal UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem)
        {
            if (!HitTest(ptMousePosAtMDIFrame)) return null;
            
            foreach (UIElement element in Items)
            {
                if (element == excludedItem) continue;
                if (!DesignMode && element.Visibility != System.Windows.Visibility.Visible) continue;

                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    UIElement hitItem = strip.HitTestItem(ptMousePosAtMDIFrame, excludedItem, false);
                    if (hitItem != null) return hitItem;
                }
            }
            
            return this;
        }
        /// <summary>
        /// Works like the overload above, but uses the current mouse position and has no excluded
        /// item.
        /// </summary>
        internal UIElement HitTestItem()
        {
            if (!HitTest()) return null;

            foreach (UIElement element in Items)
            {
                if (!DesignMode && element.Visibility != System.Windows.Visibility.Visible) continue;

                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    UIElement hitItem = strip.HitTestItem(false);
                    if (hitItem != null) return hitItem;
                }
            }
            
            return this;
        }
        /// <summary>
        /// Returns the visible strip under the point, skipping excludedItem. Returns null over the
        /// background or outside the category, which the drop handlers turn into an insert index of
        /// -1.
        /// </summary>
        internal FlexRibbonStrip HitTestStrip(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem)
        {
            if (!HitTest(ptMousePosAtMDIFrame)) return null;

            foreach (UIElement element in Items)
            {
                if (element == excludedItem) continue;
                if (!DesignMode && element.Visibility != System.Windows.Visibility.Visible) continue;

                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    if (strip.HitTest(ptMousePosAtMDIFrame)) return strip;
                }
            }
            return null;
        }
        internal FlexRibbonStrip HitTestStrip()
        {
            if (!HitTest()) return null;

            foreach (UIElement element in Items)
            {
                if (!DesignMode && element.Visibility != System.Windows.Visibility.Visible) continue;

                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    if (strip.HitTest()) return strip;
                }
            }
            return null;
        }

        /// <summary>
        /// Forwards to every strip in Items, hidden ones included.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.StopAllButtonAnimation();
                }
            }
        }
        internal bool IsSubMenuOpen()
        {
            foreach (UIElement element in m_lsItems)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    if (strip.IsSubMenuOpen()) return true;
                }
            }
            return false;
        }
        #endregion

        #region Customizing Logic Section
        /// <summary>
        /// Sets AllowDrop on the strips only. The category's own AllowDrop is not changed.
        /// </summary>
        internal void EnableDrop(bool bEnableDrop)
        {
            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.AllowDrop = bEnableDrop;
                }
            }
        }

        /// <summary>
        /// Looks up stored settings by ID into m_CategorySettings. When that fails and no settings
        /// are held, it creates new settings, takes a fresh ID from GetNextRibbonMenuCategoryID
        /// when ID is -1, and registers them with the MDI parent's settings. Each strip then
        /// creates its own.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonCategorySettingsByID(ID, ref m_CategorySettings) &&
                CategorySettings == null)
            {
                CategorySettings = new FlexRibbonCategorySettings();

                if (ID == -1) ID = SystemManager.FlexParameters.GetNextRibbonMenuCategoryID();
                CategorySettings.ID = ID;
                CategorySettings.Title = m_csTitle;

                TallaTorDockingManager.MDIParent.Settings.AddRibbonCategorySetting(ref m_CategorySettings);
            }
            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    
                    strip.CreateSettings();
                }
            }
        }
        /// <summary>
        /// Takes the default snapshot first so RestoreDefaultSettings can later return to the
        /// layout as designed. Without stored settings it creates them from the current state.
        /// Otherwise it rebuilds Items from the stored VIDs, syncs Children, and applies the stored
        /// alignment and title. It always returns true.
        /// </summary>
        internal virtual bool LoadSettings()
        {
            if (DesignMode || TallaTorDockingManager.MDIParent.Settings == null) return true;

            SaveDefaultSettings();

            if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonCategorySettingsByID(ID, ref m_CategorySettings))
            {
                CreateSettings();
                return true;
            }
            LoadItems();
            ReloadItems();

            // The Alignment setter raises AlignmentChanged and runs Relayout only when the value
            // differs.
            Alignment = CategorySettings.Alignment;
            
            // The title is assigned to the field directly, so the Refresh in the Text setter does
            // not run here.
            m_csTitle = CategorySettings.Title;

            return true;
        }
        /// <summary>
        /// Does nothing until SaveDefaultSettings has taken a snapshot. Items is rebuilt from the
        /// snapshot IDs with DuringReloadItems set, so Items_CollectionChanged ignores each Add and
        /// the settings VIDs are not rewritten here. IDs that GetRibbonStrip cannot resolve are
        /// skipped. After one reload, every strip restores its own defaults and the category
        /// resizes.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs == null) return;

            DuringReloadItems = true;
            Items.Clear();

            if (m_lsDefaultVisibleItemIDs != null)
            {
                foreach (long lItemID in m_lsDefaultVisibleItemIDs)
                {
                    FlexRibbonStrip strip;
                    if (!TorsaVoToolItemManager.GetRibbonStrip(lItemID, out strip)) continue;
                    Items.Add(strip);
                    strip.LoadSettings();
                }
            }
            DuringReloadItems = false;

            ReloadItems();

            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    strip.RestoreDefaultSettings();
                }
            }
            Size size = MeasureSize();
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }
        }
        /// <summary>
        /// Runs only once. It does nothing when a snapshot exists or Items is empty. Otherwise it
        /// records each non-null item's ID in order, -1 for non-strips, and asks each strip to take
        /// its own snapshot.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs != null) return;

            int nItemsCount = Items.Count();
            
            if (nItemsCount == 0) return;

            List<long> lsChildrenItemIDs = new List<long>();

            foreach (UIElement item in Items)
            {
                if (item != null)
                {
                    if (item is FlexRibbonStrip)
                    {
                        FlexRibbonStrip strip = item as FlexRibbonStrip;

                        strip.SaveDefaultSettings();

                        lsChildrenItemIDs.Add(strip.ID);
                    }
                    else
                    {
                        lsChildrenItemIDs.Add(-1);
                    }
                }
            }

            if (lsChildrenItemIDs.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[lsChildrenItemIDs.Count];

                lsChildrenItemIDs.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }
        /// <summary>
        /// Writes ID, title and alignment to the settings, marks them Loaded when the ribbon menu
        /// is not Hibernant, stores the current item order, and then saves each strip. Nothing is
        /// saved in design mode.
        /// </summary>
        internal virtual void SaveSettings()
        {
            if (DesignMode) return;

            if (CategorySettings == null) CreateSettings();
        
            CategorySettings.ID = ID;
            CategorySettings.Title = m_csTitle;
            // The Alignment getter returns a customization override when there is one, so the
            // override value can end up stored here.
            CategorySettings.Alignment = Alignment;

            if (RibbonPanel != null && RibbonPanel.RibbonMenu != null && !RibbonPanel.RibbonMenu.Hibernant)
            {
                // Loaded is set to true here and never set back to false in this method. LoadItems
                // treats a Loaded category with null VIDs as intentionally empty.
                CategorySettings.Loaded = true;
            }
            
            UpdateItemsInfoForSettings(ref m_CategorySettings);

            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;

                    strip.SaveSettings();

                    continue;
                }
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FlexRibbonCategorySettings CategorySettings
        {
            get { return m_CategorySettings; }
            set { m_CategorySettings = value; }
        }
        /// <summary>
        /// Leaves Items untouched when there are no settings, or when VIDs is null and the settings
        /// were never Loaded. When they were Loaded but VIDs is null, Items is cleared, so a
        /// category saved empty stays empty. Each resolvable strip is added and loads its own
        /// settings, with DuringReloadItems keeping Items_CollectionChanged from rewriting VIDs
        /// during the load.
        /// </summary>
        protected virtual void LoadItems()
        {
            if (CategorySettings == null || 
               (CategorySettings.VIDs == null && !CategorySettings.Loaded )) return;

            DuringReloadItems = true;
            Items.Clear();

            if (CategorySettings.VIDs != null)
            {
                foreach (long lItemID in CategorySettings.VIDs)
                {
                    FlexRibbonStrip strip;
                    if (!TorsaVoToolItemManager.GetRibbonStrip(lItemID, out strip)) continue;
                    Items.Add(strip);
                    strip.LoadSettings();
                }
            }
            DuringReloadItems = false;
        }
        /// <summary>
        /// Removes every strip from Children, then appends each item in Items that is not already a
        /// child, whatever its visibility, and resizes to MeasureSize.
        /// </summary>
        protected void LoadVisibleItems()
        {
            int nChildrenCount = Children.Count;
            int i = 0;

            for (i = nChildrenCount - 1; i >= 0; i--)
            {
                UIElement child = Children[i];
                if (child is FlexRibbonStrip) Children.Remove(child);
            }

            foreach (UIElement element in Items)
            {
                if (!Children.Contains(element))
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    TallaTorUtil.DisConnectFromParent(strip);

                    Children.Add(strip);
                }
            }

            Size size = MeasureSize();
            if(!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }
        }
        /// <summary>
        /// When customization is not allowed, VIDs is always reset to a copy of the default
        /// snapshot, or null without one, so the saved layout matches the design. Otherwise VIDs
        /// follows the current Items order: strip IDs, -1 for other elements, and null when Items
        /// is empty. Example: [strip 101, Border, strip 205] gives {101, -1, 205}.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref FlexRibbonCategorySettings settings)
        {
            if (settings == null) return;

            if (!TorsaVoToolItemManager.Customizationable)
            {
                if (m_lsDefaultVisibleItemIDs != null && m_lsDefaultVisibleItemIDs.Length > 0)
                {
                    settings.VIDs = new long[m_lsDefaultVisibleItemIDs.Length];

                    m_lsDefaultVisibleItemIDs.CopyTo(settings.VIDs, 0);
                }
                else
                {
                    settings.VIDs = null;
                }
                return;
            }
            int nItemsCount = Items.Count();
            if (nItemsCount == 0)
            {
                settings.VIDs = null;
                return;
            }

            List<long> lsChildrenItemIDs = new List<long>();

            foreach (UIElement item in Items)
            {
                if (item != null)
                {
                    if (item is FlexRibbonStrip)
                    {
                        FlexRibbonStrip strip = item as FlexRibbonStrip;
                        lsChildrenItemIDs.Add(strip.ID);
                    }
                    else
                    {
                        lsChildrenItemIDs.Add(-1);
                    }
                }
            }

            if (lsChildrenItemIDs.Count > 0)
            {
                settings.VIDs = new long[lsChildrenItemIDs.Count];

                lsChildrenItemIDs.CopyTo(settings.VIDs);
            }
            else
            {
                settings.VIDs = null;
            }
        }

        /// <summary>
        /// Every assignment, true or false, calls Destroy on each strip in Items.
        /// </summary>
        [Browsable(false)]
        protected bool Discarded
        {
            get
            {
                return m_bDiscarded;
            }
            set
            {
                m_bDiscarded = value;
                
                foreach (UIElement element in Items)
                {
                    if (element is FlexRibbonStrip)
                    {
                        FlexRibbonStrip strip = element as FlexRibbonStrip;

                        strip.Destroy();
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes the strips first so that the category's own Refresh works with their updated
        /// state.
        /// </summary>
        internal void RefreshChildren()
        {
            foreach (UIElement element in Items)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.RefreshChildren();
                }
            }
            Refresh();
        }
        #endregion
        #region Font Properties
        /// <summary>
        /// Font size
        /// </summary>
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double FontSize
        {
            // Resolution order: the per-category size from the customization settings, unless the
            // RIBBONMENU container has ApplyToAll set; then the global category font size for
            // ribbon menus; then the dependency property value. With ApplyToAll set, per-category
            // values are ignored even when present.
            get
            {
                ToolItemContainersSettings contSettings = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                {
                    bApplyToAll = contSettings.ApplyToAll;
                }

                ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;

                if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                {
                    if (settings.FontSize != null)
                    {
                        if (!bApplyToAll)
                            return (double)settings.FontSize;
                    }
                }

                double? dblVal = TorsaVoToolItemManager.GetGlobalCategoryFontSize(ContainerType.RIBBONMENU);
                if (dblVal != null)
                {
                    return (double)dblVal;
                }

                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }
        /// <summary>
        /// Font weight
        /// </summary>
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontWeight FontWeight
        {
            // Uses the same precedence as FontSize. The per-category weight is stored as text and
            // converted by TallaTorUtil.GetFontWeight.
            get
            {
                {
                    ToolItemContainersSettings contSettings = null;
                    bool bApplyToAll = false;

                    if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                    {
                        bApplyToAll = contSettings.ApplyToAll;
                    }

                    ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                    if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                    {
                        FontWeight weight = TallaTorUtil.GetFontWeight(settings.FontWeight);
                        if (weight != null)
                        {
                            if (!bApplyToAll)
                                return weight;
                        }
                    }

                    FontWeight? weightVal = TorsaVoToolItemManager.GetGlobalCategoryFontWeight(ContainerType.RIBBONMENU);
                    if (weightVal != null)
                    {
                        return (FontWeight)weightVal;
                    }
                }

                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }
        /// <summary>
        /// Font color
        /// </summary>
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Windows.Media.Color FontColor
        {
            // Uses the same precedence as FontSize. The per-category colour is stored by name and
            // converted by TallaTorUtil.GetColorByName.
            get
            {
                {
                    ToolItemContainersSettings contSettings = null;
                    bool bApplyToAll = false;

                    if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                    {
                        bApplyToAll = contSettings.ApplyToAll;
                    }

                    ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                    if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                    {
                        System.Windows.Media.Color colorVal = TallaTorUtil.GetColorByName(settings.FontColor);

                        if (colorVal != null)
                        {
                            if (!bApplyToAll)
                                return colorVal;
                        }
                    }

                    System.Windows.Media.Color? colorVal2 = TorsaVoToolItemManager.GetGlobalCategoryFontColor(ContainerType.RIBBONMENU);
                    if (colorVal2 != null)
                    {
                        return (System.Windows.Media.Color)colorVal2;
                    }
                }

                return (System.Windows.Media.Color)GetValue(FontColorProperty);
            }
            set
            {
                SetValue(FontColorProperty, value);
            }
        }
        [Browsable(false)]
        protected Brush FontBrush
        {
            // Uses the same precedence as FontSize, with m_brsFontBrush as the last fallback. That
            // fallback is rebuilt from FontColor only when the FontColor property changes.
            get
            {
                {
                    ToolItemContainersSettings contSettings = null;
                    bool bApplyToAll = false;

                    if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                    {
                        bApplyToAll = contSettings.ApplyToAll;
                    }

                    ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                    if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                    {
                        Brush brsFontBrush = settings.FontBrush;

                        if (brsFontBrush != null)
                        {
                            if (!bApplyToAll)
                                return brsFontBrush;
                        }
                    }

                    Brush brsFontBrush2 = TorsaVoToolItemManager.GetGlobalCategoryFontBrush(ContainerType.RIBBONMENU);
                    if (brsFontBrush2 != null)
                    {
                        return brsFontBrush2;
                    }
                }

                return m_brsFontBrush;
            }
            set
            {
                m_brsFontBrush = value;
            }
        }
        /// <summary>
        /// Font style
        /// </summary>
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FontStyle FontStyle
        {
            // Uses the same precedence as FontSize. The per-category style is converted by
            // TallaTorUtil.GetFontStyle.
            get
            {
                {
                    ToolItemContainersSettings contSettings = null;
                    bool bApplyToAll = false;

                    if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                    {
                        bApplyToAll = contSettings.ApplyToAll;
                    }

                    ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                    if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                    {
                        FontStyle style = TallaTorUtil.GetFontStyle(settings.FontStyle);
                        if (style != null)
                        {
                            if (!bApplyToAll)
                                return style;
                        }
                    }

                    FontStyle? style2 = TorsaVoToolItemManager.GetGlobalCategoryFontStyle(ContainerType.RIBBONMENU);
                    if (style2 != null)
                    {
                        return (FontStyle)style2;
                    }
                }

                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }
        /// <summary>
        /// Font
        /// </summary>
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Windows.Media.FontFamily Font
        {
            // Uses the same precedence as FontSize. The per-category family is converted by
            // TallaTorUtil.GetFont.
            get
            {
                {
                    ToolItemContainersSettings contSettings = null;
                    bool bApplyToAll = false;

                    if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.RIBBONMENU, ref contSettings))
                    {
                        bApplyToAll = contSettings.ApplyToAll;
                    }

                    ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = null;
                    if (TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(ID, ref settings))
                    {
                        FontFamily fontFamily = TallaTorUtil.GetFont(settings.Font);
                        if (fontFamily != null)
                        {
                            if (!bApplyToAll)
                                return fontFamily;
                        }
                    }

                    FontFamily fontFamily2 = TorsaVoToolItemManager.GetGlobalCategoryFont(ContainerType.RIBBONMENU);
                    if (fontFamily2 != null)
                    {
                        return fontFamily2;
                    }
                }

                return (FontFamily)GetValue(FontProperty);
            }
            set
            {
                SetValue(FontProperty, value);
            }
        }
        #endregion
        #region Font Callback
        /// <summary>
        /// The static callback registered in metadata forwards to the virtual instance method, so
        /// derived types can react to font changes. The other font callbacks follow the same
        /// pattern.
        /// </summary>
        private static void FontSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexRibbonCategory)) return;

            FlexRibbonCategory renderControl = sender as FlexRibbonCategory;

            renderControl.FontSizeChangedCallback(e);
        }
        /// <summary>
        /// Before initialization only the stored value changes. Afterwards the strips are resized
        /// and the control is refreshed, because the caption height depends on the font.
        /// </summary>
        protected virtual void FontSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }
        private static void FontStyleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexRibbonCategory)) return;

            FlexRibbonCategory renderControl = sender as FlexRibbonCategory;

            renderControl.FontStyleChangedCallback(e);
        }
        protected virtual void FontStyleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }
        private static void FontChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexRibbonCategory)) return;

            FlexRibbonCategory renderControl = sender as FlexRibbonCategory;

            renderControl.FontChangedCallback(e);
        }
        protected virtual void FontChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }
        private static void FontWeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexRibbonCategory)) return;

            FlexRibbonCategory renderControl = sender as FlexRibbonCategory;

            renderControl.FontWeightChangedCallback(e);
        }
        protected virtual void FontWeightChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }
        private static void FontColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexRibbonCategory)) return;

            FlexRibbonCategory renderControl = sender as FlexRibbonCategory;

            renderControl.FontColorChangedCallback(e);
        }
        protected virtual void FontColorChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // The brush is rebuilt even before initialization, so the first render uses the
            // current colour.
            FontBrush = new System.Windows.Media.SolidColorBrush(FontColor);
           
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }
        #endregion
        #region For Animation
        /// <summary>
        /// True only when the parent is a FlexRibbonPanel that reports being inside a container
        /// previewer. List box drops depend on this.
        /// </summary>
        internal virtual bool InsideContainerPreviewer
        {
            get
            {
                if (Parent == null) return false;
                if (Parent is FlexRibbonPanel)
                {
                    FlexRibbonPanel panel = Parent as FlexRibbonPanel;

                    return panel.InsideContainerPreviewer;
                }
                return false;
            }
        }
        /// <summary>
        /// Positions the shared insert marker in MDI frame coordinates. Over empty area it is
        /// centred in the upper band. Over a strip it goes on the strip edge nearest the mouse:
        /// left or right half when horizontal, top or bottom half when vertical, rotated 90 degrees
        /// and as tall as the strip width. This matches the index GetInsertIndex computes on drop.
        /// </summary>
        private void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            double dblX = Double.NaN;
            double dblY = Double.NaN;
            
            if (hitItem == null) // dragover at the empty area of the container
            {
                Rect rect = BoundsAtMDIFrame;

                double dblTextAreaHeight = GetTextAreaHeight();

                switch (Alignment)
                {
                    case ALIGNMENT.VERTICAL:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rect.Width;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;

                        dblX = rect.Left + rect.Width / 2;
                        dblY = rect.Top + (rect.Height - dblTextAreaHeight) / 2;
                        break;
                    default:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rect.Height - dblTextAreaHeight;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

                        dblY = rect.Top + (rect.Height - dblTextAreaHeight) / 2;
                        dblX = rect.Left + rect.Width / 2;
                        break;
                }
            }
            else
            {
                Point ptMousePosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
                Point ptMousePosAtHitItem = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosAtScreen);

                Rect rect = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
                // Empty bounds leave the marker where it was.
                if (rect.IsEmpty) return;
                switch (Alignment)
                {
                    case ALIGNMENT.VERTICAL:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rect.Width;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;

                        dblX = rect.Left + rect.Width / 2;

                        // Example: a vertical strip with top 100 and height 40, and the mouse 25
                        // below its top. Since 25 is more than 20, the marker sits at the bottom
                        // edge, y 140.
                        if (ptMousePosAtHitItem.Y <= rect.Height / 2) dblY = rect.Top;
                        else dblY = rect.Bottom;

                        break;
                    default:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rect.Height;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

                        dblY = rect.Top + rect.Height / 2;

                        if (ptMousePosAtHitItem.X <= rect.Width / 2) dblX = rect.Left;
                        else dblX = rect.Right;

                        break;
                }
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(dblX, dblY);
        }
        /// <summary>
        /// Gives Borders the lowest Z indices in child order, FlexToolBarBaseButton children the
        /// next ones, and the insert marker the top one when it is a child here outside design
        /// mode. Example: children [Border, Button, Border] get 0, 2 and 1.
        /// </summary>
        private void ReorderZIndex()
        {
            int nCount = Children.Count;

            int i = 0;
            int nMaxZIndex = 0;

            for (i = 0; i < nCount; i++)
            {
                UIElement item = Children[i];

                if (item == null) continue;

                if (item == TorsaVoToolItemManager.InsertedItemSymbol) continue;
                if (!(item is Border)) continue;

                Panel.SetZIndex(item, nMaxZIndex);
                nMaxZIndex++;
            }

            for (i = 0; i < nCount; i++)
            {
                UIElement item = Children[i];

                if (item == null) continue;

                if (item == TorsaVoToolItemManager.InsertedItemSymbol) continue;
                if (!(item is FlexToolBarBaseButton)) continue;

                Panel.SetZIndex(item, nMaxZIndex);
                nMaxZIndex++;
            }

            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this) Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nMaxZIndex++);
        }
        /// <summary>
        /// Returns the index of hitItem in Items, plus one when the mouse is past the item's
        /// midpoint along the stacking axis. Returns -1 when there is no hit item, it is not in
        /// Items, or its bounds are empty. Example: Items [A, B, C], horizontal, mouse right of B's
        /// centre gives 2, which inserts between B and C.
        /// </summary>
        private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            if (hitItem == null) return -1;

            Point ptMousePosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
            Point ptMousePosAtHitItem = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosAtScreen);

            int nIndex = Items.IndexOf(hitItem);
            if (nIndex == -1) return -1;

            Rect rect = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);

            if (rect.IsEmpty) return -1;

            switch (Alignment)
            {
                case ALIGNMENT.VERTICAL:
                    if (ptMousePosAtHitItem.Y > rect.Height / 2)
                    {
                        nIndex++;
                    }
                    break;
                default:
                    if (ptMousePosAtHitItem.X > rect.Width / 2)
                    {
                        nIndex++;
                    }
                    break;
            }

            return nIndex;
        }
        #endregion

        #region Customization Logic
        private void MoveItem(int nIndex, FlexRibbonStrip strip)
        {
            // nIndex may equal Items.Count, which appends. Remove and Insert each fire
            // Items_CollectionChanged, so the settings and Children are synced after each step.
            if (!Items.Contains(strip)) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;

            int oldIndex = Items.IndexOf(strip);

            // When moving toward the front (or onto its own slot) the target index is still valid
            // after removal; when moving toward the back, removing the strip shifts every later
            // item down by one, so the insert index is reduced by one. Example: items A,B,C, moving
            // A to index 3 (after C) removes A, leaving B,C, and inserts at 2, giving B,C,A.
            if (oldIndex >= nIndex)
            {
                Items.Remove(strip);
                Items.Insert(nIndex, strip);
            }
            else
            {
                Items.Remove(strip);
                Items.Insert(nIndex - 1, strip);
            }
        }
        /// <summary>
        /// Ignores a strip that is already present and any index outside 0 to Items.Count. The
        /// Insert fires Items_CollectionChanged, which adds the strip to Children.
        /// </summary>
        internal void InsertItem(int nIndex, FlexRibbonStrip strip)
        {
            if (Items.Contains(strip)) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;

            Items.Insert(nIndex, strip);
        }

        /// <summary>
        /// Creates a new strip through TorsaVoToolItemManager.CreateCustomizationContainer, but
        /// only for the RIBBONMENUCATEGORYSTRIP type and a valid index. The strip is made visible
        /// so ReloadItems adds it to Children, then inserted and selected for customization.
        /// </summary>
        internal void CreateItem(int nIndex, object obj)
        {
            if (!(obj is TOOLCONTAINER_TYPEID)) return;
            TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;

            if (typeID != TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;

            FlexRibbonStrip item = TorsaVoToolItemManager.CreateCustomizationContainer(typeID) as FlexRibbonStrip;
            item.Visibility = System.Windows.Visibility.Visible;

            Items.Insert(nIndex, item);
            TorsaVoToolItemManager.SelectedItemDuringCustomization = item;
        }

        /// <summary>
        /// Holds only strips or null. Assigning any other element clears the value instead of
        /// keeping the previous one.
        /// </summary>
        internal UIElement HitItem
        {
            get
            {
                return m_HitItem;
            }
            set
            {
                if (value != null && !(value is FlexRibbonStrip)) //RibbonStrip can contain only RibbonMenuButton
                {
                    m_HitItem = null;
                    return;
                }
                if (m_HitItem == value) return;

                m_HitItem = value;
            }
        }
        /// <summary>
        /// True only in customization mode with the left button pressed over a strip, a valid press
        /// point, and a move of at least 5 units on either axis since the press. Example: a move
        /// from (10, 10) to (13, 15) qualifies because the Y change is 5.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (!TorsaVoToolItemManager.CustomizationMode) return false;
            if (e.LeftButton != MouseButtonState.Pressed) return false;
            if (HitItem == null) return false;
            if (!(HitItem is FlexRibbonStrip)) return false;

            Point ptLeftButtonDownCursorPos = LeftButtonDownCursorPosAtMDIFrameCoord;

            bool bInvalidPoint = MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDownCursorPos);
            if (bInvalidPoint)
            {
                return false;
            }
            Point ptCurrentCursorPos = TallaTorUtil.GetMousePosAtMDIFrame();

            double dblDeltaX = Math.Abs(ptCurrentCursorPos.X - ptLeftButtonDownCursorPos.X);
            double dblDeltaY = Math.Abs(ptCurrentCursorPos.Y - ptLeftButtonDownCursorPos.Y);

            if (dblDeltaX >= 5 || dblDeltaY >= 5) return true;

            return false;
        }
        /// <summary>
        /// With bMoveToOtherContainer true the strip stays alive, because it now belongs to another
        /// container; with false it is destroyed. The removal fires Items_CollectionChanged, which
        /// takes the strip out of Children, and the category then resizes and refreshes.
        /// </summary>
        internal void DeleteItem(UIElement element, bool bMoveToOtherContainer)
        {
            if (!Items.Contains(element)) return;

            Items.Remove(element);

            if (!bMoveToOtherContainer)
            {
                if (element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.Destroy();
                    strip = null;
                }
            }

            Size size = MeasureSize();
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;

                Refresh();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get
            {
                return m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
            }
            set
            {
                m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;
            }
        }
        /// <summary>
        /// OnMouseMove compares each move with this point to skip repeated events at the same
        /// position.
        /// </summary>
        protected Point PreviousMousePosAtMDIFrame
        {
            get
            {
                return m_ptPreviousMousePosAtMDIFrame;
            }
            set
            {
                m_ptPreviousMousePosAtMDIFrame = value;
            }
        }
        /// <summary>
        /// Categories, given as an instance or as the RIBBONMENUCATEGORY type ID, cannot be dropped
        /// into a category. The drag handlers return without setting Handled so an outer container
        /// can take them.
        /// </summary>
        private bool IsDraggedItemCategory(object obj)
        {
            if (obj == null) return false;

            if (obj is TOOLCONTAINER_TYPEID)
            {
                TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;
                return typeID == TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY;
            }

            return obj is FlexRibbonCategory;
        }
        /// <summary>
        /// When ID changes outside design mode, the category is registered again under the new ID
        /// and the next-ID counter is moved past it, so generated IDs do not collide. Example: with
        /// the counter at 1000, assigning 1005 sets it to 1006. An ID below the user-defined start
        /// raises a message box and an exception after the new registration.
        /// </summary>
        protected override void IdentityChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (DesignMode) return;

            FlexRibbonCategory renderControl = this;

            long oldValue = (long)e.OldValue;

            TorsaVoToolItemManager.RemoveRibbonCategory(oldValue);
            TorsaVoToolItemManager.AddRibbonCategory(renderControl);

            if (ID >= SystemManager.FlexParameters.NextRibbonMenuCategoryID)
            {
                SystemManager.FlexParameters.SetNextRibbonMenuCategoryID(ID + 1);
            }
            else if (ID < FlexConstants.m_nUserDefinedControlStartID)
            {
                string csMsg = "The assigned ribbon category ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a ribbon category ID!";
                System.Windows.MessageBox.Show(csMsg, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                throw new Exception(csMsg);
            }
        }
        #endregion
    }
}
