/*
 * Holds a row or column of ribbon toolbar items inside a ribbon category. The ordered Items list
 * is the source of truth, and its visible entries are mirrored into Children. Changes to Items
 * wire button events and, unless a guard flag is set, store the item order in the strip settings
 * and call ReloadItems, which syncs Children and resizes through MeasureSize and Refresh. The
 * flags DuringChildrenChanged, DuringReloadItems, DuringLayout and m_bDuringReplaceItem keep these
 * handlers from re-entering each other. In customization mode, OnMouseMove starts a drag,
 * OnDragOver places the shared insert symbol, and OnDrop moves, copies or creates an item.
 */
using TallaTor.MathUtil;
using TallaTor.SystemManager;
using TallaTor.ToolContainerCustomizationSettings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// A ribbon strip that lines up its items along one axis, chosen by Alignment. MeasureSize
    /// gives the size the strip needs, and ReCalculateSize stretches its buttons to fill the size
    /// it has. LoadSettings and SaveSettings move the item order to and from the settings store as
    /// arrays of IDs.
    /// </summary>
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [DesignTimeVisible(true)]
    public class FlexRibbonStrip : FlexBaseToolItem
    {
        /// <summary>
        /// Signature for AlignmentChanged handlers. The arguments carry the previous and the new
        /// stored alignment.
        /// </summary>
        public delegate void AlignmentChangedEventHandler(object sender, AlignmentChangedEventArgs e);
        /// <summary>
        /// Raised from the Alignment setter only when the stored field actually changes. It fires
        /// before Relayout runs, so handlers still see the old size.
        /// </summary>
        public event AlignmentChangedEventHandler AlignmentChanged;

        // Protected members.
        protected FlexRibbonStripSettings m_StripSettings = null;

        // Private members
        private List<UIElement> m_lsOriginalItems = new List<UIElement>();
        /// <summary>
        /// Ordered logical list of every item, including hidden ones. Outside design mode, Children
        /// holds only the visible entries, in the same relative order. Arrangement, hit testing by
        /// item and the saved ID arrays all follow this order.
        /// </summary>
        private FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();
        /// <summary>
        /// Margin added on every side when the owning menu is shown inside the container previewer.
        /// For example, buttons that measure 120 by 40 make MeasureSize return 140 by 60.
        /// ArrangeOverride starts the first item at (10, 10), and ReCalculateSize removes 20 from
        /// each dimension before spreading space.
        /// </summary>
        private double m_dMarginWhenInsideContainerPreviewer = 10;

        // Private members (Set accessors).
        private ALIGNMENT m_nAlignment;
        /// <summary>
        /// Cursor position in MDI frame coordinates, recorded on left button down. AllowDrag
        /// measures the drag distance from it. It is set to the invalid point once a drag starts,
        /// so the same press cannot start a second drag.
        /// </summary>
        private System.Windows.Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;

        // Private members for operation.
        private bool m_bDuringChildrenChanged = false;
        /// <summary>
        /// True while ReloadItems or LoadItems rebuilds the list. Items_CollectionChanged and
        /// OnVisualChildrenChanged return early during that time, which stops Children updates from
        /// feeding back into another reload.
        /// </summary>
        private bool m_bDuringReloadItems = false;
        /// <summary>
        /// True inside MeasureOverride and ArrangeOverride. Refresh and OnVisualChildrenChanged do
        /// nothing while it is set, so size changes made during layout do not trigger nested
        /// arranges.
        /// </summary>
        private bool m_bDuringLayout = false;
        /// <summary>
        /// Item ID order captured once by SaveDefaultSettings. Non-button entries are stored as -1.
        /// RestoreDefaultSettings reloads from it, and UpdateItemsInfoForSettings copies it into
        /// the settings when customization is not allowed.
        /// </summary>
        private long[] m_lsDefaultVisibleItemIDs = null;
        /// <summary>
        /// Set by Destroy. Button_ItemReplacedEvent ignores replacements that arrive after the
        /// strip has been torn down.
        /// </summary>
        private bool m_bDiscarded = false;
        /// <summary>
        /// True between the Remove and Insert of a replacement. Items_CollectionChanged then skips
        /// its save and reload, so only one reload runs, at the end of Button_ItemReplacedEvent.
        /// </summary>
        private bool m_bDuringReplaceItem = false;

        /// <summary>
        /// Registration with the item manager and all event wiring happen in Initialize.
        /// </summary>
        public FlexRibbonStrip()
            : base()
        {
            // Initialize is virtual, so an override in a derived class runs here, before that
            // class's own constructor body.
            Initialize();
        }

        /// <summary>
        /// Points the default style key at this type so its theme style applies. It also makes the
        /// strip focusable by default.
        /// </summary>
        static FlexRibbonStrip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexRibbonStrip), new FrameworkPropertyMetadata(typeof(FlexRibbonStrip)));
            FocusableProperty.OverrideMetadata(typeof(FlexRibbonStrip), new UIPropertyMetadata(true));
        }

        #region Items
        /// <summary>
        /// The logical item list. Items_CollectionChanged, attached in Initialize, reacts to edits
        /// made to it.
        /// </summary>
        [Browsable(false)]
        [Bindable(true)]
        public FlexCollection<UIElement> Items
        {
            get { return m_lsItems; }
            set { m_lsItems = value; }
        }
        #endregion

        #region Design-Time Functions

        /// <summary>
        /// Runs when the ID changes. It re-registers the strip under the new ID and keeps the
        /// global next-ID counter ahead of the IDs in use. For example, if the counter is 500 and
        /// the strip takes ID 520, the counter becomes 521. An ID that falls between the
        /// user-defined start and the counter is accepted without change.
        /// </summary>
        protected override void IdentityChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            // In design mode the registry and the counter are left untouched.
            if (DesignMode) return;
            if (this == null) return;

            FlexRibbonStrip ribbonStrip = this;
            // The old ID is the key under which the strip was registered, so it is removed before
            // the strip is added again under the current ID.
            Int64 nOriginalId = (Int64)e.OldValue;
            TorsaVoToolItemManager.RemoveRibbonStrip(nOriginalId);
            TorsaVoToolItemManager.AddRibbonStrip(ribbonStrip);

            if (ID >= SystemManager.FlexParameters.NextRibbonMenuStripID)
            {
                SystemManager.FlexParameters.SetNextRibbonMenuStripID(ID + 1);
            }
            else if (ID < FlexConstants.m_nUserDefinedControlStartID)
            {
                // A reserved ID is reported to the user, and then an exception is thrown so the
                // code that set the ID sees the failure.
                string s = "The assigned ribbon strip ID " + ID + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID + " ).\n\n" +
                    "Please select other number as a ribbon strip ID!";

                MessageBox.Show(s, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                throw new Exception(s);
            }
        }

        /// <summary>
        /// Registers the strip with the manager, sets the visual defaults and subscribes the
        /// handlers. Destroy removes each of these subscriptions.
        /// </summary>
        protected virtual void Initialize()
        {
            TorsaVoToolItemManager.AddRibbonStrip(this);

            Focusable = true;
            IsEnabled = true;

            Opacity = 1;
            // A transparent brush, unlike a null background, takes part in WPF hit testing. The
            // empty areas of the strip therefore still receive mouse and drag events.
            Background = new SolidColorBrush(Colors.Transparent);

            SizeChanged += RibbonStrip_SizeChanged;
            Initialized += RibbonStrip_Initialized;
            IsEnabledChanged += FlexRibbonStrip_IsEnabledChanged;
            // This handler wires button events and keeps Children in sync with Items.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Tears the strip down. It unregisters first and sets Discarded so late replace events are
        /// ignored. It stops animations and closes submenus while Items is still filled, then
        /// unhooks the strip handlers and clears Children.
        /// </summary>
        public virtual void Destroy()
        {
            TorsaVoToolItemManager.RemoveRibbonStrip(this);
            Discarded = true;
            StopAllButtonAnimation();

            SizeChanged -= RibbonStrip_SizeChanged;
            Initialized -= RibbonStrip_Initialized;
            IsEnabledChanged -= FlexRibbonStrip_IsEnabledChanged;

            // CollectionChanged is unhooked before the list is cleared, so Items_CollectionChanged
            // will not unwire the buttons. The loop below removes their event handlers by hand
            // instead.
            Items.CollectionChanged -= Items_CollectionChanged;
            Children.Clear();
            
            FlexToolBarBaseButton btn;
            foreach (UIElement obj in Items)
            {
                if (obj is FlexToolBarBaseButton)
                {
                    btn = obj as FlexToolBarBaseButton;
                    btn.VisibilityChangedEvent -= Item_VisibilityChanged;
                    btn.ItemDeletedEvent -= Button_ItemDeletedEvent;

                    // Cloned items are never subscribed to ItemReplacedEvent, as
                    // Items_CollectionChanged shows, so only originals are unsubscribed here.
                    if (!btn.IsClonedItem)
                    {
                        btn.ItemReplacedEvent -= Button_ItemReplacedEvent;
                    }
                }
            }
            m_lsItems.Clear();

            // Drops the customization records stored for this strip ID.
            RemoveCustomDefinedData(ID);
        }

        /// <summary>
        /// Removes the customization container, strip customization and ribbon strip setting
        /// records for the given ID. This happens only when a customization container setting of
        /// the RIBBONMENUCATEGORYSTRIP type exists for that ID. Otherwise nothing is removed.
        /// </summary>
        internal static void RemoveCustomDefinedData(long lID)
        {
            CustomizationContainerSettings settings = null;
            if (TorsaVoToolItemManager.GetCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP, ref settings))
            {
                TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP);
                TorsaVoToolItemManager.RemoveStripCustomizationSettingByID(lID);
                TorsaVoToolItemManager.RemoveRibbonStripSettingByID(lID);
            }
        }

        /// <summary>
        /// Any change to IsEnabled re-arranges the strip through Refresh, which also invalidates
        /// its visual.
        /// </summary>
        protected void FlexRibbonStrip_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();

            foreach (UIElement child in Children)
            {
                // do nothing
            }

            return;
        }
 	    #endregion

        #region Initialize/Destroy
        /// <summary>
        /// First initialization: children declared in XAML are copied into Items, the children are
        /// rebuilt from Items, and the strip is sized. It is skipped when Items already has content
        /// or a reload is running, for example when settings have already loaded the items.
        /// </summary>
        protected void RibbonStrip_Initialized(object sender, EventArgs e)
        {
            if (Items.Count() > 0 || DuringReloadItems) return;

            // The flag lets Items_CollectionChanged wire each added button while skipping its
            // per-item save and reload. The single ReloadItems call below then does that work
            // once.
            DuringChildrenChanged = true;

            // Copy the existing children created in XAML to Items list.
            foreach (UIElement child in this.Children)
            {
                // Hot-key labels and the shared insert symbol are overlays and never become items.
                if (child != null && !(child is HotKeyLabel) && child != TorsaVoToolItemManager.InsertedItemSymbol)
                    Items.Add(child);
            }

            DuringChildrenChanged = false;

            // Create children based items list.
            ReloadItems();

            // Calculate the all children size
            Size calculatedSize = MeasureSize();

            // The strip keeps its current Width and Height when MeasureSize reports Size.Empty.
            if (calculatedSize.IsEmpty) 
                return;
            
            // Layout children
            Width = calculatedSize.Width;
            Height = calculatedSize.Height;
        }

        /// <summary>
        /// A size change of the strip can change the size of the parent panel, and the clip
        /// rectangle depends on Width and Height.
        /// </summary>
        protected void RibbonStrip_SizeChanged(object sender, SizeChangedEventArgs e)
        {            
            UpdateParentPanel();
            UpdateClipRegion();
        }

        /// <summary>
        /// Resizes and re-lays out the owning ribbon panel. Nothing happens when the strip is not
        /// inside a ribbon category.
        /// </summary>
        void UpdateParentPanel()
        {
            FlexRibbonPanel parentPanel = RibbonPanel;
            if (parentPanel == null)
                return;

            Size calculatedSize = parentPanel.MeasureSize();

            // When the menu is pinned into a SidePanel, the panel takes the side panel's width:
            // its explicit Width, or its ActualWidth when Width is NaN. The height still comes
            // from the panel's own measurement.
            if (!DesignMode && RibbonMenu != null && RibbonMenu.Pinned && parentPanel.Parent != null && parentPanel.Parent is SidePanel)
            {
                SidePanel panel = parentPanel.Parent as SidePanel;
                calculatedSize.Width = double.IsNaN(panel.Width) ? panel.ActualWidth : panel.Width;
            }

            if (calculatedSize.IsEmpty) return;
            parentPanel.Width = calculatedSize.Width;
            parentPanel.Height = calculatedSize.Height;
            parentPanel.ReLayoutMenuItems();
            parentPanel.Refresh();
        }

        /// <summary>
        /// Keeps button wiring in step with list edits. Removed buttons lose their handlers, and
        /// new buttons gain them. Only non-cloned buttons get the replace handler and have their
        /// Owner set. Unless a guard flag is set, the new order is then saved and Children are
        /// synced. For example, Items.Insert(2, btn) wires btn, rewrites the settings IDs and
        /// inserts btn into Children.
        /// </summary>
        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                // Remove all old items (buttons).
                int nCount = e.OldItems.Count;
                object obj;
                for (int i = 0; i < nCount; ++i)
                {
                    obj = e.OldItems[i];

                    if (obj is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = obj as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent -= Item_VisibilityChanged;
                        button.ItemDeletedEvent -= Button_ItemDeletedEvent;

                        if (!button.IsClonedItem)
                        {
                            button.ItemReplacedEvent -= Button_ItemReplacedEvent;
                            // Owner is cleared only while it still points at this list, so a
                            // button already taken over by another strip keeps its new owner.
                            if (button.Owner == Items) button.Owner = null;
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                // Add new items (buttons).
                int nCount = e.NewItems.Count;
                object obj;
                for (int i = 0; i < nCount; ++i)
                {
                    obj = e.NewItems[i];

                    if (obj is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = obj as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent += Item_VisibilityChanged;
                        button.ItemDeletedEvent += Button_ItemDeletedEvent;

                        if (!button.IsClonedItem)
                        {
                            button.ItemReplacedEvent += Button_ItemReplacedEvent;
                            button.Owner = Items;
                        }
                    }
                }
            }

            // During bulk edits, reloads and replace pairs, the caller runs the save and reload
            // itself once it is finished.
            if (DuringChildrenChanged || DuringReloadItems || m_bDuringReplaceItem)
                return;

            UpdateItemsInfoForSettings(ref m_StripSettings);
            ReloadItems();
        }

        /// <summary>
        /// A hidden or shown button has to leave or join Children, so the strip reloads and is
        /// resized, and then the parent panel is resized. It is ignored before initialization and
        /// while a reload is already running.
        /// </summary>
        protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            // Ignore if not initialized.
            if (!this.IsInitialized || DuringReloadItems) return;

            ReloadItems();
            Relayout();
            UpdateParentPanel();
        }
        #endregion

        #region OnRender
        /// <summary>
        /// Draws the design-time area for adding an item. An empty strip is outlined over its full
        /// size. Otherwise a slot one default button long is drawn at the end of the axis. For
        /// example, a horizontal strip 200 wide with 24-wide default buttons gets the rectangle
        /// (176, 0, 24, Height).
        /// </summary>
        private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
        {
            if (!DesignMode) return;

            Pen penBorder = new Pen(new SolidColorBrush(Colors.LightGray), SystemManager.FlexParameters.BorderBrushThickness);
            Rect rcAddItemButtonArea = Rect.Empty;

            if (Items.Count() == 0)
            {
                // Draw its boundary...
                rcAddItemButtonArea = new Rect(0, 0, Width, Height);
            }
            else
            {                
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        {
                            double dLeft = Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                            double dTop = 0;
                            double dWidth = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                            double dHeight = Height;

                            rcAddItemButtonArea = new Rect(dLeft, dTop, dWidth, dHeight);
                        }
                        break;
                    case ALIGNMENT.VERTICAL:
                        {
                            double dLeft = 0;
                            double dTop = Height - SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                            double dWidth = Width;
                            double dHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

                            rcAddItemButtonArea = new Rect(dLeft, dTop, dWidth, dHeight);
                        }
                        break;
                }
            }

            drawingContext.DrawRectangle(System.Windows.SystemColors.MenuBrush, penBorder, rcAddItemButtonArea);
        }
        #endregion

        #region OnDrop and OnDragOver
        /// <summary>
        /// Detaches the shared insert symbol when the drag leaves. The clip is then recomputed,
        /// because clipping applies only while the symbol belongs to this strip.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                UpdateClipRegion();
            }
        }

        /// <summary>
        /// Drag-over handling for ordinary items. It hit-tests the visible children at the pointer,
        /// skipping the dragged item so it can never be its own target. A non-empty strip accepts
        /// the drag only over a child. An empty strip accepts it anywhere and returns null.
        /// </summary>
        private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexBaseToolItem sourceItem = draggedData.DraggedItem as FlexBaseToolItem;
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            // Try to hit the tool button.
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, sourceItem, true);

            // If the strip already has buttons, but the inserted position of new item is not on them, we do nothing.
            if (hitItem == null && Items.Count() > 0)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);

                // The effect is None and the event is marked handled, so OnDragOver stops without
                // placing the symbol.
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            // Set the drag over button.
            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            // We check whether the button that is dragged can be dropped here.
            if (CanItemBeDropped(sourceItem) == false)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);

                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);

            // The drop is a copy when the item comes from a list box, or when Ctrl is held and the
            // item comes from another parent. Otherwise it is a move, and the drag source deletes
            // its own copy once the drop succeeds.
            if (draggedData.Source is FlexListBox ||
                (Keyboard.Modifiers == ModifierKeys.Control && sourceItem.Parent != this))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }

            return hitItem;
        }

        // From sub-container list box.
        private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            // Try to hit the tool button.
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null, true);

            // If the strip already has buttons, but the inserted position of new item is not on them, we do nothing.
            if (hitItem == null && Items.Count() > 0)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);

                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            // Set the drag over button.
            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            // We check whether the dragged item can be dropped here.
            if (!CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem))
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);

                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = DragDropEffects.Copy;

            return hitItem;
        }

        /// <summary>
        /// Examines only the data stored under the first reported format, and only DraggedData is
        /// accepted. Dragged strips and categories return without setting Handled, so the event
        /// keeps routing to other elements.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            string[] formats = e.Data.GetFormats();

            if (formats != null && formats.Length > 0)
            {
                object dataObj = e.Data.GetData(formats[0]);

                if (dataObj != null && dataObj is DraggedData)
                {
                    DraggedData data = dataObj as DraggedData;

                    // Check if the dragged data is strip or category,
                    // if yes we just don't allow drag over in any time.
                    if (IsDraggedItemStripOrCategory(data.DraggedItem))
                        return;

                    UIElement hitItem = null;

                    // If the dragging source is list box...
                    if (TallaTorUtil.IsSubContainerListBox(data.Source))
                    {
                        // Sub-container only allow on RibbonPanel.
                        if (!InsideContainerPreviewer)
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }

                        hitItem = DragOver_FromSubContainerListBox(e, data);

                        // A null hit item with an effect other than None means an empty strip. The
                        // code goes on, and the symbol is centred on the strip.
                        if (hitItem == null && e.Effects == DragDropEffects.None) return;
                    }
                    else
                    {
                        hitItem = DragOver_Regular(e, data);

                        if (hitItem == null && e.Effects == DragDropEffects.None) return;
                    }

                    e.Handled = true;
                    Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

                    // Update position of insert symbol.
                    UpdateInsertedItemSymbol(hitItem, ptMousePosAtMDIFrame);

                    {
                        ReorderZIndex();
                        UpdateClipRegion();
                    }
                }
                else
                {
                    // Data of any other type is refused here.
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Applies an ordinary drop, using the same Copy or Move rule as drag-over. The insert
        /// index comes from the hit item and the half of it under the pointer, and an empty strip
        /// uses index 0. A move within this strip reorders the item, while a move from elsewhere
        /// inserts it.
        /// </summary>
        private void Drop_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexToolBarBaseButton draggedButton = draggedData.DraggedItem as FlexToolBarBaseButton;

            if (draggedData.Source is FlexListBox ||
                (Keyboard.Modifiers == ModifierKeys.Control && draggedButton.Parent != this))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }

            e.Handled = true;
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, draggedButton, true);
            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);

            if (nInsertIndex == -1 && Items.Count() == 0)
                nInsertIndex = 0;

            if (nInsertIndex != -1)
            {
                if (e.Effects == DragDropEffects.Move)
                {
                    if (draggedButton.Parent == this)
                    {
                        MoveItem(nInsertIndex, draggedButton);
                        // The effect is reset to None so that DoDragDrop in OnMouseMove does not
                        // report Move. If it did, DeleteItem would remove the item that was just
                        // reordered.
                        e.Effects = DragDropEffects.None;
                    }
                    else
                    {
                        // The effect stays Move, so the source strip deletes its own entry after
                        // DoDragDrop returns.
                        InsertItem(nInsertIndex, draggedButton);
                    }
                }
                else if (e.Effects == DragDropEffects.Copy)
                {
                    CopyItem(nInsertIndex, draggedButton);
                }
            }
        }

        /// <summary>
        /// Creates a new container item at the insert index computed for the pointer. Index 0 is
        /// used when the strip is empty.
        /// </summary>
        private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            // Try to hit the item
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null, true);
            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);

            if (nInsertIndex == -1 && Items.Count() == 0) nInsertIndex = 0;

            // Create new item inside.
            if (nInsertIndex != -1)
            {
                CreateItem(nInsertIndex, draggedData.DraggedItem);
            }
        }

        /// <summary>
        /// For move, copy and create button.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            // Uses the same data filter as OnDragOver. Rejected drops return without setting an
            // effect.
            if (e.Data != null)
            {
                string[] formats = e.Data.GetFormats();

                if (formats != null && formats.Length > 0)
                {
                    object dataObj = e.Data.GetData(formats[0]);

                    if (dataObj != null && dataObj is DraggedData)
                    {
                        DraggedData data = dataObj as DraggedData;

                        // Check if the dragged data is strip or category,
                        // if yes we just don't allow drop in any time.
                        if (IsDraggedItemStripOrCategory(data.DraggedItem))
                            return;

                        // If the dragging source is list box...
                        if (TallaTorUtil.IsSubContainerListBox(data.Source))
                        {
                            // Sub-container only allow on RibbonPanel.
                            if (!InsideContainerPreviewer)
                                return;

                            Drop_FromSubContainerListBox(e, data);
                        }
                        else
                        {
                            Drop_Regular(e, data);
                        }
                    }
                }
            }
        }
        #endregion

        #region Mouse events
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hit drives the hover border that OnRender draws in customization mode.
            Hit = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Records the press point for the 5-pixel drag threshold in AllowDrag.
            m_ptLeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // In customization mode, the item under the pointer in the ribbon panel becomes the
            // selected item.
            if (TorsaVoToolItemManager.CustomizationMode == true) TorsaVoToolItemManager.SelectedItemDuringCustomization = RibbonPanel.HitItem;

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Starts at most one drag at a time, guarded by the manager-wide DuringDragging flag.
        /// DragDrop.DoDragDrop blocks until the drop ends. After it returns, the insert symbol is
        /// cleaned up, and a Move result removes the item from this strip.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (TorsaVoToolItemManager.DuringDragging) return;

            if (AllowDrag(e))
            {
                TorsaVoToolItemManager.DuringDragging = true;

                ReleaseMouseCapture();

                // Invalidating the stored press point makes AllowDrag return false until the next
                // left-button press records a new one.
                TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
                TorsaVoToolItemManager.SelectedItemDuringCustomization = RibbonPanel.HitItem;

                UIElement dragObj = RibbonPanel.HitItem;

                // Forcely close the sub menu when start dragging the caller.
                if (dragObj is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = dragObj as BaseDropDownButton;
                    itemDD.CloseSubMenu(true);
                }

                DraggedData data = new DraggedData();
                data.Source = this;
                data.DraggedItem = dragObj;

                DragDropEffects effect = DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);

                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

                if (effect == DragDropEffects.Move)
                {
                    // Passing true keeps the Owner of a non-cloned button. InsertItem on the
                    // target strip may already have set it to the target list.
                    DeleteItem(dragObj, true);
                }

                TorsaVoToolItemManager.DuringDragging = false;
            }
        }
        #endregion

        #region OnRender / Layout / MeasureOverride / ArrangeOverride
        /// <summary>
        /// Besides the base rendering, it draws a customization border while the strip is hovered
        /// or selected. The selected strip gets a 5-pixel border and a merely hovered one gets 2
        /// pixels. The design-time add-item area is drawn last, on top.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (DesignMode == true)
            {
                int nItemCount = 0;
                foreach (UIElement item in Items)
                {
                    if (item == null)
                        continue;

                    nItemCount++;
                }

                if (nItemCount == 0)
                {
                    base.OnRender(drawingContext);
                }
            }

            // Draw border when during customization mode, when drawing...
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                if (Hit || TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
                {
                    // Draw the border...
                    SolidColorBrush brhDarkerGray = new SolidColorBrush(Colors.DarkGray);
                    double dBrushThickness = (TorsaVoToolItemManager.SelectedItemDuringCustomization == this) ? 5 : 2;
                    Pen penBorder = new Pen(brhDarkerGray, dBrushThickness);
                    drawingContext.DrawRectangle(null, penBorder, new Rect(0, 0, this.Width, this.Height));
                }
            }

            // Draw add button item button... only in design time.
            //
            DrawAddItemButtonAreaDuringDesignMode(drawingContext);
        }

        /// <summary>
        /// In design mode there is no layout clip, so content past the layout slot, such as the
        /// add-item area, stays visible.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (DesignMode)
                return null;

            return base.GetLayoutClip(layoutSlotSize);
        }

        /// <summary>
        /// Moving the strip to a new parent clears the pass-initial-measure mark, which
        /// ArrangeOverride sets again. When the strip is first attached, AllowDrop follows the
        /// current customization mode.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            TallaTorUtil.SetPassInitialMeasure(this, false);

            if (oldParent == null)
            {
                AllowDrop = TorsaVoToolItemManager.CustomizationMode;
            }
        }

        /// <summary>
        /// Outside design mode, an element added as a child gets the default button size for any
        /// NaN dimension and a zero margin. Overlays such as hot-key labels and the insert symbol
        /// are ignored. In design mode the designer edits Children directly, so Items is rebuilt
        /// from Children before Relayout.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Ignore if during reload items.
            if (DuringReloadItems) return;

            if (!DesignMode)
            {
                if (visualAdded is HotKeyLabel || visualAdded == TorsaVoToolItemManager.InsertedItemSymbol)
                    return;

                if (visualAdded != null && visualAdded is FrameworkElement)
                {
                    FrameworkElement child = visualAdded as FrameworkElement;

                    if (double.IsNaN(child.Width))
                        child.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;

                    if (double.IsNaN(child.Height))
                        child.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

                    child.Margin = new Thickness(0);
                }

                if (visualRemoved != null)
                {
                    if (visualRemoved is HotKeyLabel || visualRemoved == TorsaVoToolItemManager.InsertedItemSymbol) return;
                }
            }

            // Ignore if not yet initialized.
            if (!this.IsInitialized)
            {
                // Before initialization, RibbonStrip_Initialized takes care of copying the
                // children, so only the flag is reset here.
                DuringChildrenChanged = false;
                return;
            }

            // Ignore if during reload items or re-layout items.
            if (DuringReloadItems || DuringLayout) return;

            // The flag keeps the Clear and Add calls below from each triggering a save and reload
            // in Items_CollectionChanged.
            DuringChildrenChanged = true;

            if (DesignMode)
            {
                Items.Clear();

                // Copy the existing children created in XAML to Items list.
                foreach (UIElement child in this.Children)
                {
                    if (child != null && !(child is HotKeyLabel))
                        Items.Add(child);
                }
            }

            Relayout();

            DuringChildrenChanged = false;
        }

        /// <summary>
        /// Resize this toolStrip based on the current items size.
        /// </summary>
        private void Relayout()
        {
            // An initialized strip in design mode resizes its parent ribbon panel from the panel's
            // measurement. Otherwise the strip takes its own measured size and is re-arranged
            // through Refresh.
            if (DesignMode && IsInitialized)
            {
                // Calculate the all children size
                Size calculatedSize = MeasureSize();
                FlexRibbonPanel tbParent = RibbonPanel;

                if (tbParent != null)
                {
                    calculatedSize = tbParent.MeasureSize();

                    if (!DesignMode && tbParent.Parent != null && tbParent.Parent is Panel)
                    {
                        Panel panel = tbParent.Parent as Panel;
                        calculatedSize.Width = panel.Width;
                    }

                    if (calculatedSize.IsEmpty) return;

                    // Layout children of current RibbonPanel
                    tbParent.Width = calculatedSize.Width;
                    tbParent.Height = calculatedSize.Height;
                    tbParent.Refresh();
                }
            }
            else
            {
                Size calculatedSize = MeasureSize();

                if (calculatedSize.IsEmpty)
                    return;

                this.InvalidateMeasure();
                base.Width = calculatedSize.Width;
                base.Height = calculatedSize.Height;
                Refresh();
            }
        }

        /// <summary>
        /// Calculate the size of buttons in this strip.
        /// </summary>
        /// <returns>calculated tool strip size.</returns>
        public Size MeasureSize()
        {
            // If no item in the strip, we just return the empty strip size.
            int nItemCount = 0;
            // Only non-null entries are counted. When there are none, the fixed empty container
            // size is returned.
            foreach (UIElement item in Items)
            {
                if (item == null)
                    continue;

                nItemCount++;
            }

            if (nItemCount == 0)
            {
                return SystemManager.FlexParameters.EmptyToolItemContainerSize;
            }

            // In horizontal strips, widths add up and the height is the tallest item. Vertical
            // strips swap the two. Only FlexToolBarBaseButton items are measured, and hidden items
            // are skipped except in design mode. For example, buttons of 30 by 22 and 45.5 by 24
            // give 76 by 24 after rounding up, or 96 by 44 inside the previewer.
            double dSumWidth = 0;
            double dSumHeight = 0;

            // Calculate the total button size in the strip.
            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                double dButtonItemWidth = 0;
                double dButtonItemHeight = 0;

                // Button...
                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemButton = item as FlexToolBarBaseButton;
                    Size calculatedSize = itemButton.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);

                    if (calculatedSize.IsEmpty)
                        continue;

                    dButtonItemWidth = calculatedSize.Width;
                    dButtonItemHeight = calculatedSize.Height;

                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            dSumWidth += dButtonItemWidth;
                            dSumHeight = Math.Max(dSumHeight, dButtonItemHeight);
                            break;
                        case ALIGNMENT.VERTICAL:
                            dSumWidth = Math.Max(dSumWidth, dButtonItemWidth);
                            dSumHeight += dButtonItemHeight;
                            break;
                    }

                    continue;
                }
            }

            // Design mode reserves room for the add-item slot plus one border thickness along the
            // axis.
            if (DesignMode)
            {
                // Append the insert item symbol width and height for arrange...
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        dSumWidth += SystemManager.FlexParameters.BorderBrushThickness + SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                        break;

                    case ALIGNMENT.VERTICAL:
                        dSumHeight += SystemManager.FlexParameters.BorderBrushThickness + SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                        break;
                }
            }
            
            FlexRibbonMenu flexRibbonMenu = RibbonMenu;

            if (!DesignMode && flexRibbonMenu != null && flexRibbonMenu.InsideContainerPreviewer)
            {
                dSumWidth += m_dMarginWhenInsideContainerPreviewer * 2;
                dSumHeight += m_dMarginWhenInsideContainerPreviewer * 2;
            }

            // Prepare the calculated size.
            Size size = new Size(Math.Ceiling(dSumWidth), Math.Ceiling(dSumHeight));
            return size;
        }

        /// <summary>
        /// Re-arrange the strip within its current bounds.
        /// </summary>
        public override void Refresh()
        {
            // Re-arranges the strip at its current Bounds. It returns early during layout, without
            // an MDI parent at runtime, while the MDI frame is closing, when the parent has no
            // parent of its own, or when Bounds is empty.
            if (DuringLayout) return;

            if (TallaTorDockingManager.MDIParent == null && !DesignMode)
                return;
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            if (Parent is FrameworkElement)
            {
                FrameworkElement fxElementParent = Parent as FrameworkElement;

                if (fxElementParent.Parent == null)
                    return;
            }

            Rect bounds = Bounds;

            if (bounds.IsEmpty)
                return;

            // Auto (NaN) sizes are remembered so the explicit Width and Height used for Arrange
            // can be undone afterwards, leaving the strip auto-sized.
            bool bIsWidthNAN = double.IsNaN(Width);
            bool bIsHeightNAN = double.IsNaN(Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();

            Width = bounds.Width;
            Height = bounds.Height;
            // Goes through the hiding Arrange below, so the rectangle is recorded in m_rectBounds.
            Arrange(bounds);

            if (bIsWidthNAN)
                Width = double.NaN;
            if (bIsHeightNAN)
                Height = double.NaN;
        }

        /// <summary>
        /// Synchronize the strip children with the items list.
        /// </summary>
        protected void ReloadItems()
        {
            // Syncs Children to Items in three steps. It drops tool items that are no longer
            // listed, places the visible items, and resizes only if something changed. The flag is
            // held for the whole method so the Children changes do not re-enter.
            DuringReloadItems = true;
            bool bReload = false;

            // Remove the items in LogicalChildren, which are not in the list.
            
            int nCount = 0;
            int nItem = 0;
            nCount = this.Children.Count;

            // Walking backwards keeps the indices still to be visited valid while children are
            // removed. Children that are not tool items, such as overlays, are kept.
            for( nItem = nCount - 1 ; nItem >= 0; nItem-- )
            {
                UIElement flexItem = this.Children[ nItem ];

                if( flexItem is FlexBaseToolItem && !Items.Contains( flexItem ) )
                {
                    this.Children.Remove(flexItem);

                    bReload = true;
                }
            }

            // Add the new items in the main list.
            nItem = 0;
            int nVisibleItem = 0;
            FlexBaseToolItem itemButton;
            
            // Each visible item goes in at the position given by the number of visible items
            // before it, so Children follow the order of Items. For example, with Items [A shown,
            // B hidden, C shown] and Children [A], C is inserted at index 1. An item already
            // parented here keeps its index. MoveItem reaches the new slot because its remove and
            // re-insert each trigger a reload.
            foreach( UIElement item in Items )
            {
                itemButton = item as FlexBaseToolItem;

                // Items are handled as tool items, so separators are placed alongside the buttons.
                if( !DesignMode && itemButton.Visibility != Visibility.Visible )
                {
                    // A hidden item is detached from whatever parent holds it, so it takes up no
                    // space and receives no hits.
                    if( itemButton.Parent != null )
                    {
                        TallaTorUtil.DisConnectFromParent( itemButton );
                        bReload = true;
                    }

                    continue;
                }

                if( itemButton.Parent != this )
                {
                    // An element can have only one parent, so it is detached from its previous one
                    // before being inserted here.
                    TallaTorUtil.DisConnectFromParent( itemButton );
                    this.Children.Insert( nVisibleItem, itemButton );
                    bReload = true;
                }

                nVisibleItem++;
            }

            // Recalculate the size.
            if (bReload)
            {
                Size sizeCalculated = MeasureSize();

                if (!sizeCalculated.IsEmpty)
                {
                    Width = sizeCalculated.Width;
                    Height = sizeCalculated.Height;
                    Refresh();
                }
            }

            DuringReloadItems = false;
        }

        /// <summary>
        /// Records the rectangle in m_rectBounds before arranging. This method hides the base
        /// Arrange, so it runs only for calls made through a FlexRibbonStrip reference, such as the
        /// one in Refresh. The layout system's own arrange pass goes to the base method.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;

            base.Arrange(finalRect);
        }

        /// <summary>
        /// The effective alignment. A saved strip customization setting for this ID takes priority
        /// when it holds a value. Otherwise the locally stored field is used.
        /// </summary>
        [Category("Layout")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public ALIGNMENT Alignment
        {
            get
            {
                // Get the alignment from settings if previously defined.
                ToolContainerCustomizationSettings.StripCustomizationSettings settings = null;

                if (TorsaVoToolItemManager.GetStripCustomizationSettingByID(ID, ref settings))
                {
                    if (settings.Alignment != null)
                        return settings.Alignment.Value;
                }

                // Otherwise i.e. no settings for this ribbon strip.
                return m_nAlignment;
            }
            set
            {
                // The comparison uses the stored field rather than the effective value, so the
                // event and Relayout happen only when the field changes.
                if (m_nAlignment == value)
                    return;

                ALIGNMENT oldAlignment = m_nAlignment;
                m_nAlignment = value;

                if (AlignmentChanged != null)
                {
                    AlignmentChangedEventArgs arg = new AlignmentChangedEventArgs();
                    arg.NewValue = m_nAlignment;
                    arg.OldValue = oldAlignment;
                    AlignmentChanged(this, arg);
                }

                Relayout();
            }
        }

        /// <summary>
        /// Set while Items is filled from Children. Items_CollectionChanged checks it to skip
        /// per-item saving and reloading.
        /// </summary>
        internal bool DuringChildrenChanged
        {
            get { return m_bDuringChildrenChanged; }
            set { m_bDuringChildrenChanged = value; }
        }

        /// <summary>
        /// Set for the whole of ReloadItems and LoadItems. Several handlers check it to avoid
        /// re-entering a reload.
        /// </summary>
        internal bool DuringReloadItems
        {
            get { return m_bDuringReloadItems; }
            set { m_bDuringReloadItems = value; }
        }

        /// <summary>
        /// Set while MeasureOverride or ArrangeOverride runs, which makes Refresh and
        /// OnVisualChildrenChanged return early.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool DuringLayout
        {
            get { return m_bDuringLayout; }
            set { m_bDuringLayout = value; }
        }

        /// <summary>
        /// Button sizes are adjusted to the strip's current size before the base measure runs. The
        /// flag keeps layout changes made by ReCalculateSize from starting a nested Refresh.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            DuringLayout = true;
            ReCalculateSize();
            DuringLayout = false;

            // Use base to calculate the layout size.
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Places the items one after another, in Items order, using each item's own Width and
        /// Height. Placement starts at the previewer margin when the strip is inside the previewer.
        /// For example, widths 30 and 40 in the previewer give x = 10 and x = 40 at y = 10. The
        /// arrangeSize passed in is returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Marks the strip as having passed its initial measure. OnVisualParentChanged clears
            // the mark again.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            DuringLayout = true;

            bool bIsDesignMode = DesignMode;

            // If the strip is inside the tool panel, we do not start from (0,0).
            double dLeft = 0;
            double dTop = 0;

            FlexRibbonMenu flexRibbonMenu = RibbonMenu;

            if (flexRibbonMenu != null && flexRibbonMenu.InsideContainerPreviewer)
            {
                dLeft = m_dMarginWhenInsideContainerPreviewer;
                dTop = m_dMarginWhenInsideContainerPreviewer;
            }

            // Arranges the children. Children must be arranged in the order that they appear in the
            // Children collection because elements can overlap as a result of negative margins.
            foreach (UIElement item in Items)
            {
                if (item is FrameworkElement)
                {
                    FrameworkElement container = item as FrameworkElement;

                    if (bIsDesignMode || container.Visibility == Visibility.Visible)
                    {
                        if (bIsDesignMode)
                        {
                            switch (Alignment)
                            {
                                case ALIGNMENT.HORIZONTAL:
                                    container.Arrange(new Rect(dLeft, 0, container.Width, container.Height));
                                    dLeft += container.Width;
                                    break;
                                case ALIGNMENT.VERTICAL:
                                    container.Arrange(new Rect(0, dTop, container.Width, container.Height));
                                    dTop += container.Height;
                                    break;
                            }
                        }
                        else
                        {
                            switch (Alignment)
                            {
                                case ALIGNMENT.HORIZONTAL:
                                    // At runtime, a visible item without a parent is not arranged,
                                    // but its length still moves the next position on, so its slot
                                    // stays empty.
                                    if (container.Parent == null)
                                        dLeft += container.Width;
                                    else
                                    {
                                        container.Arrange(new Rect(dLeft, dTop, container.Width, container.Height));
                                        dLeft += container.Width;
                                    }
                                    break;
                                case ALIGNMENT.VERTICAL:
                                    if (container.Parent == null)
                                        dTop += container.Height;
                                    else
                                    {
                                        container.Arrange(new Rect(dLeft, dTop, container.Width, container.Height));
                                        dTop += container.Height;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            DuringLayout = false;
            return arrangeSize;
        }

        /// <summary>
        /// Re-calculate the size from current strip's width and height.
        /// </summary>
        protected void ReCalculateSize()
        {
            if (Items.Count() == 0) return;

            double dWidth = Width;
            double dHeight = Height;

            // The available length excludes the design-time add slot, or the previewer margins at
            // runtime, so that buttons fill only the usable area.
            if (DesignMode)
            {
                // Excluded the Add item button area...
                switch (Alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        dWidth -= SystemManager.FlexParameters.DefaultToolBarButtonSize.Width + SystemManager.FlexParameters.BorderBrushThickness;
                        break;
                    case ALIGNMENT.VERTICAL:
                        dHeight -= SystemManager.FlexParameters.DefaultToolBarButtonSize.Height + SystemManager.FlexParameters.BorderBrushThickness;
                        break;
                }
            }

            FlexRibbonMenu flexRibbonMenu = RibbonMenu;

            if (!DesignMode && flexRibbonMenu != null && flexRibbonMenu.InsideContainerPreviewer)
            {
                dWidth -= m_dMarginWhenInsideContainerPreviewer * 2;
                dHeight -= m_dMarginWhenInsideContainerPreviewer * 2;
            }

            // Check if any button item has "text above image" or "image above text".
            int nItemCount = Items.Count();
            bool bSingleLine = true;
            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemButton = item as FlexToolBarBaseButton;

                    if (itemButton.Relation == TextImageRelation.ImageAboveText || 
                        itemButton.Relation == TextImageRelation.TextAboveImage)
                    {
                        bSingleLine = false;
                    }
                }
            }

            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemButton = item as FlexToolBarBaseButton;

                    // Text is left-aligned only when no visible button puts image and text above
                    // one another and there is more than one item. A lone button, or any stacked
                    // layout, centres the text.
                    if (bSingleLine && nItemCount > 1)
                        itemButton.HorizontalTextAlignment = HorizontalAlignment.Left;
                    else
                        itemButton.HorizontalTextAlignment = HorizontalAlignment.Center;
                }
            }

            double dSumWidthUsed = 0;
            double dSumHeightUsed = 0;

            // Calculate the total button size in the strip.
            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemButton = item as FlexToolBarBaseButton;
                    Size sizeCalculated = itemButton.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE); // Calculate the button size...

                    if (sizeCalculated.IsEmpty)
                        continue;

                    // Fix the width and height for the first calculating step.
                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            {
                                // Fix the width to current size if width smaller...
                                if (itemButton.Width != sizeCalculated.Width || itemButton.Height != dHeight)
                                {
                                    itemButton.InvalidateMeasure();
                                    itemButton.Width = sizeCalculated.Width;
                                    itemButton.Height = dHeight;
                                }

                                itemButton.Margin = new Thickness(0);

                                dSumWidthUsed += itemButton.Width;
                            }
                            break;
                        case ALIGNMENT.VERTICAL:
                            {
                                // Fix the height to current size if height smaller...
                                if (itemButton.Width != dWidth || itemButton.Height != sizeCalculated.Height)
                                {
                                    itemButton.InvalidateMeasure();
                                    itemButton.Width = dWidth;
                                    itemButton.Height = sizeCalculated.Height;
                                }

                                itemButton.Margin = new Thickness(0);

                                dSumHeightUsed += itemButton.Height;
                            }
                            break;
                    }
                }
            }

            // Calculate the rest size that need to be distributed to the key item.
            double dItemRestedSize = 0;

            switch (Alignment)
            {
                case ALIGNMENT.HORIZONTAL:
                    // For example, width 200 with natural widths 40, 50 and 60 leaves 50 to share.
                    // That is 16.67 each, giving 56.67, 66.67 and 76.67, which add up to 200.
                    dItemRestedSize = (dWidth - dSumWidthUsed) / (double)nItemCount;
                    break;

                case ALIGNMENT.VERTICAL:
                    dItemRestedSize = (dHeight - dSumHeightUsed) / (double)nItemCount;
                    break;
            }

            // If no rest size, no more calculations.
            if (dItemRestedSize <= 0)
                return;

            // Expand the key button item size to merge with rest size.
            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemButton = item as FlexToolBarBaseButton;

                    switch (Alignment)
                    {
                        case ALIGNMENT.HORIZONTAL:
                            itemButton.Width += dItemRestedSize;
                            break;

                        case ALIGNMENT.VERTICAL:
                            itemButton.Height += dItemRestedSize;
                            break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The menu reached through the owning ribbon panel, or null when there is no panel.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FlexRibbonMenu RibbonMenu
        {
            get
            {
                if (RibbonPanel != null)
                    return RibbonPanel.RibbonMenu;
                else
                    return null;
            }
        }

        /// <summary>
        /// Resolved only when the logical parent is a FlexRibbonCategory. Anywhere else it is null,
        /// and the parent-panel resize and the previewer offsets are skipped.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FlexRibbonPanel RibbonPanel
        {
            get
            {
                if (Parent != null && 
                    Parent is FlexRibbonCategory)
                {
                    FlexRibbonCategory ribbCategory = Parent as FlexRibbonCategory;
                    return ribbCategory.RibbonPanel;
                }
                else
                {
                    return null;
                }
            }
        }

        #region Mouse functions
        /// <summary>
        /// Hit test at the current mouse position. Once the strip itself is hit, the first visible
        /// tool item in Items order that reports a hit wins and gets its Hit flag set. If no item
        /// is hit, the strip itself is returned when bToolBarBaseButtonOnly is false, and null
        /// otherwise.
        /// </summary>
        internal UIElement HitTestItem(bool bToolBarBaseButtonOnly)
        {
            if (!HitTest())
                return null;

            UIElement uiReturn = null;

            foreach (UIElement item in Items)
            {
                FrameworkElement itemSource = item as FrameworkElement;

                if (!DesignMode && itemSource.Visibility != Visibility.Visible)
                    continue;

                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem itemBase = item as FlexBaseToolItem;

                    if (!itemBase.HitTest())
                        continue;

                    itemBase.Hit = true;
                    uiReturn = itemBase;
                    break;
                }
            }

            if (uiReturn == null && !bToolBarBaseButtonOnly)
                return this;

            return uiReturn;
        }

        /// <summary>
        /// Hit test at a given MDI frame point, over the placed Children only. The excluded item,
        /// normally the one being dragged, is skipped. Unlike the overload above, it leaves Hit
        /// flags unchanged.
        /// </summary>
        internal UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem, bool bToolBarBaseButtonOnly)
        {
            if (!HitTest(ptMousePosAtMDIFrame))
                return null;

            UIElement uiReturn = null;

            // Re-hit test the toolbar items (children).
            foreach (UIElement child in Children)
            {
                if (child == excludedItem)
                    continue;

                if (child is FlexBaseToolItem)
                {
                    FlexBaseToolItem itemBase = child as FlexBaseToolItem;
                    bool bDragOver = itemBase.HitTest(ptMousePosAtMDIFrame);

                    if (bDragOver == false)
                        continue;

                    uiReturn = itemBase;
                    break;
                }
            }

            if (uiReturn == null && !bToolBarBaseButtonOnly)
                return this;

            return uiReturn;
        }

        /// <summary>
        /// Clears Hit on every tool child except hitButton, and closes the submenu of every other
        /// drop-down. Only the hovered button can keep a submenu open.
        /// </summary>
        internal void CloseSubMenu(UIElement hitButton)
        {
            foreach (UIElement child in Children)
            {
                if (child is FlexBaseToolItem)
                {
                    FlexBaseToolItem itemChild = child as FlexBaseToolItem;

                    if (itemChild != hitButton)
                    {
                        itemChild.Hit = false;

                        if (itemChild is BaseDropDownButton)
                        {
                            BaseDropDownButton itemBDD = itemChild as BaseDropDownButton;
                            itemBDD.CloseSubMenu(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outside customization mode the Hit flags are left as they are.
        /// </summary>
        internal void ResetAllButtons()
        {
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                foreach (UIElement child in Children)
                {
                    if (child is FlexBaseToolItem)
                    {
                        FlexBaseToolItem itemChild = child as FlexBaseToolItem;
                        itemChild.Hit = false;
                    }
                }
            }
        }

        /// <summary>
        /// Covers every entry of Items, hidden ones included. For a drop-down with an open submenu,
        /// the submenu's own buttons are stopped first, and then the submenu is closed.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            foreach (UIElement child in Items)
            {
                if (child is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox itemTextBox = child as FlexToolBarTextBox;
                    itemTextBox.StopAnimation();
                }
                else if (child is FlexToolBarSlider)
                {
                    FlexToolBarSlider itemSlider = child as FlexToolBarSlider;
                    itemSlider.StopAnimation();
                }
                else if (child is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox itemCB = child as FlexToolBarComboBox;
                    itemCB.StopAnimation();
                }
                else if (child is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = child as BaseDropDownButton;

                    if (itemDD.VisibleSubMenu != null)
                    {
                        itemDD.VisibleSubMenu.StopAllButtonAnimation();
                        itemDD.VisibleSubMenu.Close(true);
                    }
                }
            }
        }

        /// <summary>
        /// True when the pointer is over any item, or over an open popup that belongs to one. The
        /// type branches are tested in order, and the first matching type decides. A tool item that
        /// is not hit still counts when it is a drop-down whose attached submenu reports a hit.
        /// </summary>
        internal bool HitTestChildren()
        {
            foreach (UIElement item in m_lsItems)
            {
                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem itemBase = item as FlexBaseToolItem;

                    if (!itemBase.HitTest())
                    {
                        BaseDropDownButton itemDDHit = item as BaseDropDownButton;
                        if (itemDDHit == null || itemDDHit.VisibleSubMenu == null ||
                            itemDDHit.VisibleSubMenu.Parent == null || !itemDDHit.VisibleSubMenu.HitTestChildren())
                            continue;
                    }

                    return true;
                }
                else if (item is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox itemTextBox = item as FlexToolBarTextBox;

                    if (!itemTextBox.HitTestChildren())
                        continue;

                    return true;
                }
                else if (item is FlexToolBarSlider)
                {
                    FlexToolBarSlider itemSlider = item as FlexToolBarSlider;

                    if (!itemSlider.HitTestChildren())
                        continue;

                    return true;
                }
                else if (item is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox itemComboBox = item as FlexToolBarComboBox;

                    if (!itemComboBox.HitTestChildren())
                        continue;

                    return true;
                }
                else if (item is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = item as BaseDropDownButton;

                    if (itemDD.VisibleSubMenu != null &&
                        itemDD.VisibleSubMenu.Parent != null && itemDD.VisibleSubMenu.HitTestChildren())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any item has open popup content: an expanded text box or slider, a combo box
        /// list attached to a parent, or an attached drop-down submenu.
        /// </summary>
        internal bool IsSubMenuOpen()
        {
            foreach (UIElement child in m_lsItems)
            {
                if (child is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox itemTB = child as FlexToolBarTextBox;

                    if (itemTB.BaseTextBox.Expanding)
                        return true;
                }
                else if (child is FlexToolBarSlider)
                {
                    FlexToolBarSlider itemSlider = child as FlexToolBarSlider;

                    if (itemSlider.BaseSlider.Expanding)
                        return true;
                }
                else if (child is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox itemCB = child as FlexToolBarComboBox;

                    if (itemCB.ListBox.Parent != null)
                        return true;
                }
                else if (child is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = child as BaseDropDownButton;

                    if (itemDD.VisibleSubMenu != null && itemDD.VisibleSubMenu.Parent != null)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Re-declared so the property is hidden from the designer's property grid. Both accessors
        /// pass straight through to the base.
        /// </summary>
        [Browsable(false)]
        new public Geometry Clip
        {
            set
            {
                base.Clip = value;
            }
            get
            {
                return base.Clip;
            }
        }

        /// <summary>
        /// Re-declared only to change designer browsability. It passes straight through to the base
        /// IsEnabled.
        /// </summary>
        [Browsable(true)]
        new public bool IsEnabled
        {
            set
            {
                base.IsEnabled = value;
            }
            get
            {
                return base.IsEnabled;
            }
        }

        [Browsable(false)]
        new public bool Focusable
        {
            set
            {
                base.Focusable = value;
            }
            get { return base.Focusable; }
        }

        /// <summary>
        /// Tooltips are suppressed on the strip itself. The setter clears the base tooltip whatever
        /// value is given, and the getter returns null.
        /// </summary>
        [Localizability(LocalizationCategory.ToolTip)]
        [Browsable(false)]
        new public object ToolTip
        {
            set
            {
                base.ToolTip = null;
            }

            get
            {
                return null;
            }
        }

        /// <summary>
        /// Width and Height are hidden from the designer and from serialization, because the strip
        /// sizes itself through MeasureSize and Refresh.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public double Width
        { 
            set { base.Width = value; } 
            get { return base.Width; } 
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public double Height 
        {
            set { base.Height = value; } 
            get { return base.Height; } 
        }

        /// <summary>
        /// The first open submenu among the drop-down children, in Children order, or null when
        /// none is shown.
        /// </summary>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                int nChildrenCt = this.Children.Count;
                int i;

                for (i = 0; i < nChildrenCt; i++)
                {
                    UIElement test = this.Children[i];

                    if (test == null || !(test is BaseDropDownButton))
                        continue;

                    BaseDropDownButton itemBDD = test as BaseDropDownButton;
                    FlexDropDownMenu contextMenu = itemBDD.VisibleSubMenu;

                    if (contextMenu != null)
                        return contextMenu;
                }

                // Did not find any currently displayed submenu.
                return null;
            }
        }

        /// <summary>
        /// True when obj lies in this strip's visual subtree. Otherwise each toolbar button child
        /// is asked through its own IsChild. A null obj is never a child.
        /// </summary>
        internal bool IsChild(DependencyObject obj)
        {
            if (obj == null) return false;

            if (IsAncestorOf(obj))
                return true;

            foreach (UIElement child in Children)
            {
                if (child is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemTBBtn = child as FlexToolBarBaseButton;

                    if (itemTBBtn.IsChild(obj))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each toolbar button in Items appends its own matches to the shared result list. The
        /// return value is true in every case.
        /// </summary>
        internal bool Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            foreach (UIElement child in m_lsItems)
            {
                if (child is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemTBBtn = child as FlexToolBarBaseButton;
                    itemTBBtn.Search(csSearchContent, ref lsFoundResults);
                }
            }
            
            return true;
        }
        #endregion

        #region ToolbarDND related functions
        /// <summary>
        /// Positions the shared insert symbol in MDI frame coordinates. Its length matches the
        /// strip's or item's size across the axis, and it is rotated 90 degrees for vertical
        /// strips. An empty strip gets the symbol at its centre. Over an item it sits on the nearer
        /// edge. For example, a button spanning x 100 to 140 with the pointer 25 units in puts the
        /// symbol at x 140.
        /// </summary>
        private void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            double dCenterX = double.NaN;
            double dCenterY = double.NaN;

            if (hitItem == null)
            {
                Rect rcBounds = BoundsAtMDIFrame;

                if (Alignment == ALIGNMENT.VERTICAL)
                {
                    TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rcBounds.Width;
                    TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;

                    dCenterX = rcBounds.Left + rcBounds.Width / 2;
                    dCenterY = rcBounds.Top + rcBounds.Height / 2;
                }
                else
                {
                    TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rcBounds.Height;
                    TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

                    dCenterY = rcBounds.Top + rcBounds.Height / 2;
                    dCenterX = rcBounds.Left + rcBounds.Width / 2;
                }
            }
            else
            {
                // Get the relative mouse position to hit item.
                Point ptMousePosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
                Point ptMousePosAtHitObject = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosAtScreen);

                // Get bounds of hit item.
                Rect rcHitItemAtMDIFrame = TallaTorUtil.GetBoundsAtMDIFrame(hitItem as FrameworkElement, DesignMode);

                // When the hit item has no bounds, the symbol keeps its previous position.
                if (rcHitItemAtMDIFrame.IsEmpty)
                    return;

                if (Alignment == ALIGNMENT.VERTICAL)
                {
                    TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rcHitItemAtMDIFrame.Width;
                    TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;

                    dCenterX = rcHitItemAtMDIFrame.Left + rcHitItemAtMDIFrame.Width / 2;
                    // It uses the same half-item rule as GetInsertIndex, so the symbol marks
                    // exactly where the drop will insert.
                    if( ptMousePosAtHitObject.Y <= rcHitItemAtMDIFrame.Height / 2 )
                        dCenterY = rcHitItemAtMDIFrame.Top;
                    else
                        dCenterY = rcHitItemAtMDIFrame.Bottom;
                }
                else
                {
                    TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rcHitItemAtMDIFrame.Height;
                    TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

                    dCenterY = rcHitItemAtMDIFrame.Top + rcHitItemAtMDIFrame.Height / 2;
                    if (ptMousePosAtHitObject.X <= rcHitItemAtMDIFrame.Width / 2)
                        dCenterX = rcHitItemAtMDIFrame.Left;
                    else
                        dCenterX = rcHitItemAtMDIFrame.Right;
                }
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(dCenterX, dCenterY);
        }
        #endregion

        /// <summary>
        /// Clips to the strip's Width by Height rectangle only in customization mode while the
        /// insert symbol belongs to this strip. In design mode and in every other state, clipping
        /// is turned off.
        /// </summary>
        private void UpdateClipRegion()
        {
            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }
            else if (TorsaVoToolItemManager.CustomizationMode && 
                TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
            {
                ClipToBounds = true;
                RectangleGeometry clip = new RectangleGeometry(new Rect(new Size(Width, Height)));
                Clip = clip;
                VisualClip = clip;
            }
            else
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }
        }

        /// <summary>
        /// Override this function for what determines a drag is taking place.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            // A drag starts only in customization mode, with the left button held, while the
            // panel's hit item is a toolbar button, and after the pointer has moved at least 5
            // units on either axis from the recorded press point. For example, a press at (100,
            // 50) followed by a move to (103, 55) starts a drag.
            if (TorsaVoToolItemManager.CustomizationMode == false ||
                e.LeftButton != MouseButtonState.Pressed ||
                RibbonPanel.HitItem == null || !(RibbonPanel.HitItem is FlexToolBarBaseButton))
            {
                return false;
            }

            // Get the left button down point in mdi frame coordinates.
            Point ptLeftButtonDownCursorPos = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bPointInvalid = TallaTor.MathUtil.MyUtil.IsPointInvalid( ptLeftButtonDownCursorPos );  // Check if the point is invalid.

            // If left button is not down, return false.
            if( bPointInvalid )
                return false;

            // Get current mouse position.
            Point ptMouseCursorPos = TallaTorUtil.GetMousePosAtMDIFrame();

            // Get the distance between the current position and the hit position.
            double dDistanceX = Math.Abs( ptMouseCursorPos.X - ptLeftButtonDownCursorPos.X );
            double dDistanceY = Math.Abs( ptMouseCursorPos.Y - ptLeftButtonDownCursorPos.Y );
            
            if (dDistanceX >= 5 || dDistanceY >= 5)
                return true;
            
            return false;
        }

        #region Additional Functions
        /// <summary>
        /// Gives the children z-indices 0, 1, 2 and so on in Children order, skipping the symbol.
        /// The symbol then takes the next value, so it is drawn above every button. For example,
        /// three buttons get 0 to 2 and the symbol gets 3.
        /// </summary>
        void ReorderZIndex()
        {
            int i;
            int nCount = 0;

            for (i = 0; i < Children.Count; ++i)
            {
                UIElement child = Children[i];

                if (child == null) continue;

                if (child == TorsaVoToolItemManager.InsertedItemSymbol) continue;

                Panel.SetZIndex(child, nCount);
                nCount++;
            }

            // Always make the inserted item (Symbol) on top of the rest, when dragged over the strip.
            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
            {
                Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nCount++);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
        }

        /// <summary>
        /// Makes sure this strip has a registered settings object. The lookup receives
        /// m_StripSettings by reference. A new object is created only when the lookup fails and no
        /// settings are held. An ID of -1 is then replaced with the next value from the global
        /// counter before the new object is added to the store.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonStripSettingsByID(ID, ref m_StripSettings) && StripSettings == null)
            {
                StripSettings = new FlexRibbonStripSettings();
                if (ID == -1)   // Then we suppose it is runtime...
                    ID = SystemManager.FlexParameters.GetNextRibbonMenuStripID();

                StripSettings.ID = ID;
                TallaTorDockingManager.MDIParent.Settings.AddRibbonStripSetting(ref m_StripSettings);
            }
        }

        internal virtual bool LoadSettings()
        {
            // In design mode no settings are read. Like every other path, this one returns true.
            if (DesignMode) return true;

            // Save default settings.
            SaveDefaultSettings();

            // Load the settings from main setting component.
            if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonStripSettingsByID(ID, ref m_StripSettings))
            {
                // With no stored settings, the strip keeps its declared items and only registers a
                // new settings object.
                CreateSettings();
                return true;    // Do load the default settings.
            }

            // Load items by ToolItemIDs.
            LoadItems();
            // LoadItems rebuilds Items while reloads are suppressed, so Children are synced here
            // explicitly.
            ReloadItems();

            // Restore alignment.
            Alignment = StripSettings.Alignment;

            return true;
        }

        /// <summary>
        ///  Save the strip settings and the settings of its drop down sub menus.
        /// </summary>
        internal virtual void SaveSettings()
        {
            // Writes the current item order, ID and alignment into the settings, creating them
            // first if needed. Loaded is set only when the owning menu is not hibernant. The
            // submenus of drop-down items save their own settings too.
            if (DesignMode) return;

            if (StripSettings == null)
            {
                CreateSettings();
            }

            UpdateItemsInfoForSettings(ref m_StripSettings);
            StripSettings.ID = ID;
            StripSettings.Alignment = Alignment;

            if (RibbonPanel != null && RibbonPanel.RibbonMenu != null && !RibbonPanel.RibbonMenu.Hibernant)
            {
                m_StripSettings.Loaded = true;
            }

            foreach (UIElement item in Items)
            {
                if (item is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = item as BaseDropDownButton;

                    if (itemDD.SubMenu != null)
                        itemDD.SubMenu.SaveSettings();
                }
            }
        }

        internal void RestoreDefaultSettings()
        {
            // Does nothing until SaveDefaultSettings has captured a default order.
            if (m_lsDefaultVisibleItemIDs == null)
                return;

            LoadItems(m_lsDefaultVisibleItemIDs);
            ReloadItems();

            foreach (UIElement item in Items)
            {
                if (item is BaseDropDownButton)
                {
                    BaseDropDownButton itemDD = item as BaseDropDownButton;

                    if (itemDD.SubMenu != null)
                        itemDD.SubMenu.RestoreDefaultSettings();
                }
            }

            // Recalculate the size.
            Size sizeCalculated = MeasureSize();

            // The strip is resized to the restored content without an explicit Refresh.
            if (!sizeCalculated.IsEmpty)
            {
                Width = sizeCalculated.Width;
                Height = sizeCalculated.Height;
            }
        }

        /// <summary>
        /// Captures the default item order once, the first time Items is not empty. An empty list
        /// leaves the field null, so a later call can still capture it. A clone is recorded under
        /// its original's ID, and a non-button entry as -1. For example, [button 1001, separator,
        /// clone of 1002] becomes {1001, -1, 1002}.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs != null)
                return;

            int nItemCount = Items.Count();

            if (nItemCount == 0)
                return;

            List<long> lsItemIDs = new List<long>();
            foreach (UIElement item in Items)
            {
                if (item != null)
                {
                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton itemTBBase = item as FlexToolBarBaseButton;
                        long lID = itemTBBase.ID;

                        if (itemTBBase.IsClonedItem)
                            lID = itemTBBase.OriginalButton.ID;

                        lsItemIDs.Add(lID);
                    }
                    else
                    {
                        lsItemIDs.Add(-1);
                    }
                }
            }

            // Save into default visible item IDs
            if (lsItemIDs.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[lsItemIDs.Count];
                lsItemIDs.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FlexRibbonStripSettings StripSettings
        {
            get { return m_StripSettings; }
            set { m_StripSettings = value; }
        }

        /// <summary>
        /// Rebuilds Items in the order of the given IDs. A matching existing item is moved across,
        /// so repeated IDs use up distinct entries. -1 makes a new separator. Other IDs come from
        /// the manager's tool items, and unknown IDs are skipped. Leftover clones are destroyed
        /// before the list is replaced. For example, Items [A(10), B(11)] with IDs {11, -1, 12}
        /// become [B, separator, item 12].
        /// </summary>
        protected void LoadItems(long[] lsItemIDs)
        {
            DuringReloadItems = true;

            // Clear items content...
            FlexCollection<UIElement> tempContent = new FlexCollection<UIElement>(); 

            // Load the items by specific order from tool providers.
            if (lsItemIDs != null)
            {
                int nFoundPos = -1;
                foreach (long lID in lsItemIDs)
                {
                    nFoundPos = FindItemByID(lID);

                    if (nFoundPos != -1)
                    {
                        // Found already used item, add it into tempContent.
                        tempContent.Add(Items[nFoundPos]);
                        Items.RemoveAt(nFoundPos);
                    }
                    else
                    {
                        // Find from avaliable tool button items.
                        if (lID == -1)  // -1 for a separator.
                        {
                            tempContent.Add(new FlexSeparator());
                        }
                        else
                        {
                            FlexToolBarBaseButton aToolItem;

                            if (TorsaVoToolItemManager.GetToolItem(lID, out aToolItem))
                            {
                                FlexToolBarBaseButton item = GenerateItem(aToolItem);

                                // A generated item that is already owned elsewhere and is not a
                                // child of this strip is cloned, so one instance never sits in two
                                // strips.
                                if (item.Owner != null && item.Parent != this)
                                    item = TorsaVoToolItemManager.CloneItem(item, true);

                                item.Owner = Items;
                                tempContent.Add(item);
                            }
                        }
                    }
                }
            }

            // Clear rest buttons...
            {
                // Clear rest buttons on temp removed items.
                for (int i = Items.Count()-1; i >= 0; --i)
                {
                    FlexToolBarBaseButton item = Items[i] as FlexToolBarBaseButton;

                    if (item != null && item.IsClonedItem)
                    {
                        item.Destroy(true);
                        item = null;
                    }
                }
                Items.Clear();

                Items.AddRange(tempContent);

                // Clean up...
                tempContent.Clear();
                // The caller runs ReloadItems afterwards, because reloads were suppressed while
                // the list changed.
                DuringReloadItems = false;
            }
        }

        protected virtual void LoadItems()
        {
            // Nothing is loaded when there are no settings, or when the settings hold no IDs and
            // were never marked Loaded. A Loaded setting with null IDs empties the strip.
            if (StripSettings == null || (StripSettings.VIDs == null && !StripSettings.Loaded))
                return;

            LoadItems(StripSettings.VIDs);
        }

        /// <summary>
        /// Puts the new button at the old button's index. The new button is added only when the old
        /// one was found in Items. The replace flag keeps the Remove and Insert from each
        /// triggering a reload, and one save and reload follow at the end.
        /// </summary>
        protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (Discarded) return;

            m_bDuringReplaceItem = true;

            // Replace the item in the main list (NOT self)...
            int nIndexTemp = -1;

            if (e.OldItem != null && e.OldItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton itemTBBOld = e.OldItem as FlexToolBarBaseButton;
                nIndexTemp = Items.IndexOf(itemTBBOld);

                Items.Remove(e.OldItem);
            }

            if (e.NewItem != null && e.NewItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton itemTBBNew = e.NewItem as FlexToolBarBaseButton;

                if (nIndexTemp != -1)
                {
                    Items.Insert(nIndexTemp, itemTBBNew);
                }
            }

            m_bDuringReplaceItem = false;

            UpdateItemsInfoForSettings(ref m_StripSettings);
            ReloadItems();
        }

        /// <summary>
        /// Removing the button makes Items_CollectionChanged unwire it and update Children.
        /// </summary>
        protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            if (e.ItemDeleted != null && e.ItemDeleted is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton itemTBB = e.ItemDeleted as FlexToolBarBaseButton;
                Items.Remove(itemTBB);
            }
        }

        /// <summary>
        /// Re-adds every entry of Items to Children in order, with no visibility filter, after
        /// removing all tool children. The strip is resized but not refreshed.
        /// </summary>
        protected void LoadVisibleItems()
        {
            // Clear previous button items...
            int nChildrenCount = this.Children.Count;
            for (int i = nChildrenCount - 1; i >= 0; --i)
            {
                UIElement itemButton = this.Children[i];

                if (itemButton is FlexBaseToolItem)
                    this.Children.Remove(itemButton);
            }
            
            foreach (UIElement rsItem in Items)
            {
                if (!this.Children.Contains(rsItem))
                {
                    FlexBaseToolItem sItem = rsItem as FlexBaseToolItem;
                    TallaTorUtil.DisConnectFromParent(sItem);
                    this.Children.Add(sItem);
                }
            }

            Size sizeCalculated = MeasureSize();
            
            if (!sizeCalculated.IsEmpty)
            {
                Width = sizeCalculated.Width;
                Height = sizeCalculated.Height;
            }
        }

        /// <summary>
        /// Writes the item IDs into the given settings. When customization is not allowed, a copy
        /// of the default order is stored instead, so runtime changes are not persisted. Otherwise
        /// the current order is stored, with clones as their original's ID and non-buttons as -1.
        /// An empty list stores null.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref FlexRibbonStripSettings settings)
        {
            if (settings == null)
                return;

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

            int nItemCount = Items.Count();

            if (nItemCount == 0)
            {
                settings.VIDs = null;
                return;
            }

            List<long> lsItemIDs = new List<long>();
            foreach (UIElement item in Items)
            {
                if (item != null)
                {
                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton itemTBBase = item as FlexToolBarBaseButton;
                        long lID = itemTBBase.ID;

                        if (itemTBBase.IsClonedItem)
                            lID = itemTBBase.OriginalButton.ID;

                        lsItemIDs.Add(lID);
                    }
                    else
                    {
                        lsItemIDs.Add(-1);
                    }
                }
            }

            // Save into visible item IDs
            if (lsItemIDs.Count > 0)
            {
                settings.VIDs = new long[lsItemIDs.Count];
                lsItemIDs.CopyTo(settings.VIDs);
            }
            else
            {
                settings.VIDs = null;
            }
        }
        #endregion Custimization functions

        #region customization related functions
        /// <summary>
        /// Gives the index in Items at which a drop inserts. It is the hit item's index, plus one
        /// when the pointer is past the item's midpoint. For example, in [A, B, C] the right half
        /// of B gives 2. The result is -1 when there is no hit item, the item is not listed, or its
        /// bounds are empty.
        /// </summary>
        private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            if (hitItem == null)
                return -1;

            Point ptMousePosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
            Point ptMousePosAtObject = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosAtScreen);

            int nIndex = -1;
            nIndex = Items.IndexOf(hitItem);

            if (nIndex == -1)
                return -1;

            Rect rcBounds = TallaTorUtil.GetBoundsAtMDIFrame(hitItem as FrameworkElement, DesignMode);

            if (rcBounds.IsEmpty)
                return -1;

            if (Alignment == ALIGNMENT.VERTICAL)
            {
                // For vertical strip alignment.
                if (ptMousePosAtObject.Y > rcBounds.Height / 2)
                {
                    nIndex = nIndex + 1;
                }
            }
            else
            {
                // For horizontal strip alignment.
                if (ptMousePosAtObject.X > rcBounds.Width / 2)
                {
                    nIndex = nIndex + 1;
                }
            }

            return nIndex;
        }

        /// <summary>
        /// Works from the original button when given a clone. A menu item becomes a new toolbar
        /// drop-down button if it has a submenu, or a new toolbar button otherwise. Any other
        /// button is returned as the same instance.
        /// </summary>
        private FlexToolBarBaseButton GenerateItem(FlexToolBarBaseButton sourceButton)
        {
            FlexToolBarBaseButton srcBtn = (sourceButton.OriginalButton == null) ? sourceButton : sourceButton.OriginalButton;
            
            if (srcBtn is FlexMenuItem)
            {
                FlexMenuItem menuItem = srcBtn as FlexMenuItem;

                // This menu item is an Dropdown, make it as FlexToolBarDropDownButton intead.
                if (menuItem.IsSubMenu)
                {
                    FlexToolBarDropDownButton btnDD = new FlexToolBarDropDownButton(srcBtn);
                    return btnDD;
                }

                FlexToolBarButton btnTBButton = new FlexToolBarButton(menuItem as FlexToolBarBaseButton);
                return btnTBButton;
            }

            return srcBtn;
        }

        /// <summary>
        /// Reorders an item already in Items. nIndex equal to Count is allowed. Removing the item
        /// shifts the later indices down, so a target after the original position uses nIndex - 1.
        /// For example, moving A in [A, B, C, D] to index 3 gives [B, C, A, D].
        /// </summary>
        private void MoveItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (!Items.Contains(button))
                return;

            if (nIndex < 0 || nIndex > Items.Count())
                return;

            // Get the original position in items.
            int nOriginalPos = Items.IndexOf(button);

            // Move the item to target position, which before source.
            if (nOriginalPos >= nIndex)
            {
                Items.Remove(button);
                Items.Insert(nIndex, button);
            }
            else    // Move the item to target position, which after source.
            {
                Items.Remove(button);
                Items.Insert(nIndex - 1, button);
            }
        }

        /// <summary>
        /// Inserts a button coming from another container. Null, an item already listed, or an
        /// out-of-range index are ignored, and nIndex equal to Count appends. A clone is inserted
        /// when the original is owned, is not the dragged button itself, and is not a child here.
        /// Otherwise the generated item is used, and the original's Owner becomes this list.
        /// </summary>
        internal void InsertItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null)
                return;

            if (Items.Contains(button))
                return;

            if (nIndex < 0 || nIndex > Items.Count())
                return;

            FlexToolBarBaseButton oriBtn = TorsaVoToolItemManager.GetOriginalButton(button);

            // Generate item (different item may be generated, e.g button/dropdownbutton/menuitem).
            FlexToolBarBaseButton newBtn = GenerateItem(oriBtn);

            // Clone the button if the button is in other strip already before inserting.
            FlexToolBarBaseButton clonedBtn = null;

            if (oriBtn.Owner != null && button != oriBtn && oriBtn.Parent != this)
                clonedBtn = TorsaVoToolItemManager.CloneItem(newBtn, false);
            else
            {
                clonedBtn = newBtn;
                oriBtn.Owner = Items;
            }

            Items.Insert(nIndex, clonedBtn);
        }

        /// <summary>
        /// Like InsertItem, but the dragged button may be listed already. A clone is also made when
        /// the dragged button is itself an owned original elsewhere.
        /// </summary>
        internal void CopyItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null)
                return;

            if (nIndex < 0 || nIndex > Items.Count())
                return;

            FlexToolBarBaseButton oriBtn = TorsaVoToolItemManager.GetOriginalButton(button);

            // Generate item (different item may be generated, e.g button/dropdownbutton/menuitem).
            FlexToolBarBaseButton newBtn = GenerateItem(oriBtn);

            // Clone the button if the button is in other strip already before inserting.
            FlexToolBarBaseButton clonedBtn = null;

            if (oriBtn.Owner != null && oriBtn.Parent != this)
                clonedBtn = TorsaVoToolItemManager.CloneItem(newBtn, false);
            else
            {
                clonedBtn = newBtn;
                oriBtn.Owner = Items;
            }

            Items.Insert(nIndex, clonedBtn);
        }

        /// <summary>
        /// Creates a new container item from a list-box type ID. Only drop-down, split and submenu
        /// types are accepted, and a submenu becomes a drop-down button. The new item is inserted
        /// visible and selected, and a drop-down's submenu is opened so it can be edited at once.
        /// </summary>
        internal void CreateItem(int nIndex, object obj)
        {
            if (!(obj is TOOLCONTAINER_TYPEID))
                return;

            if (nIndex < 0 || nIndex > Items.Count())
                return;

            TOOLCONTAINER_TYPEID nID = (TOOLCONTAINER_TYPEID)obj;

            switch (nID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                    break;
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    nID = TOOLCONTAINER_TYPEID.DROPDOWNBUTTON;
                    break;
                default:
                    return;
            }

            FlexBaseToolItem newItem = TorsaVoToolItemManager.CreateCustomizationContainer(nID);
            newItem.Visibility = System.Windows.Visibility.Visible;
            
            Items.Insert(nIndex, newItem);
            TorsaVoToolItemManager.SelectedItemDuringCustomization = newItem;

            // If the item is a dropdown, we also auto open the submenu for easier edit.
            if (newItem is BaseDropDownButton)
            {
                BaseDropDownButton ddBtn = newItem as BaseDropDownButton;
                ddBtn.ShowSubMenu();
            }
        }

        /// <summary>
        /// Removes an item listed in Items, closing a drop-down's submenu first. A clone is
        /// unregistered and destroyed. For an original, Owner is cleared unless it is moving to
        /// another container. The strip is then resized and refreshed.
        /// </summary>
        internal void DeleteItem(UIElement element, bool bMoveToOtherContainer)
        {
            if (Items.Contains(element) == false)
                return;

            // If the item is a sub-menu in one drop down's, close it.
            if (element is BaseDropDownButton)
            {
                BaseDropDownButton ddBase = element as BaseDropDownButton;
                ddBase.CloseSubMenu(true);
            }

            Items.Remove(element);

            if (element is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton itemTBBase = element as FlexToolBarBaseButton;

                if (itemTBBase.IsClonedItem)
                {
                    TorsaVoToolItemManager.RemoveToolItem(itemTBBase);
                    itemTBBase.Destroy(false);
                    itemTBBase = null;
                }
                else if (!bMoveToOtherContainer && itemTBBase.Owner == Items)
                {
                    itemTBBase.Owner = null;
                }
            }

            Size sizeCalcutated = MeasureSize();

            if (!sizeCalcutated.IsEmpty)
            {
                Width = sizeCalcutated.Width;
                Height = sizeCalcutated.Height;
                Refresh();
            }
        }

        /// <summary>
        /// Only the eight listed item types can be dragged onto a strip. Anything else, including
        /// null, is refused.
        /// </summary>
        private bool CanItemBeDropped(FlexBaseToolItem item)
        {
            if (item == null)
                return false;

            if (item is FlexToolBarButton ||
                item is FlexToolBarComboBox ||
                item is FlexToolBarSlider ||
                item is FlexToolBarTextBox ||
                item is FlexLabel ||
                item is FlexMenuItem || 
                item is FlexToolBarDropDownButton || 
                item is FlexToolBarSplitButton)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only drop-down, split and submenu container type IDs are accepted from the sub-container
        /// list box.
        /// </summary>
        private bool CanItemBeDropped_FromSubContainerListBox(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is TOOLCONTAINER_TYPEID))
                return false;

            TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;

            switch (typeID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the dragged data is strip, category.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool IsDraggedItemStripOrCategory(object obj)
        {
            // True for a strip or category, whether it arrives as a type ID or as an actual
            // instance. Both drag-over and drop reject these.
            if (obj == null)
                return false;

            if (obj is TOOLCONTAINER_TYPEID)
            {
                TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;

                switch (typeID)
                {
                    case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP:
                    case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY:
                        return true;
                }
            }
            else if (obj is FlexRibbonCategory ||
                obj is FlexRibbonStrip)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Set by Destroy. Checked by Button_ItemReplacedEvent.
        /// </summary>
        [Browsable(false)]
        protected bool Discarded { get { return m_bDiscarded; } set { m_bDiscarded = value; } }

        /// <summary>
        /// Refreshes only the buttons that are currently parented, since hidden ones are detached,
        /// and then the strip itself.
        /// </summary>
        internal void RefreshChildren()
        {
            foreach (UIElement item in Items)
            {
                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemBase = item as FlexToolBarBaseButton;

                    if (itemBase.Parent != null)
                        itemBase.Refresh();
                }
            }

            Refresh();
        }

        /// <summary>
        /// True only when the parent category reports that it is inside the container previewer.
        /// Without such a parent the value is false.
        /// </summary>
        internal virtual bool InsideContainerPreviewer
        {
            get
            {
                if (Parent == null)
                    return false;

                if (Parent is FlexRibbonCategory)
                {
                    FlexRibbonCategory ribbonCategory = Parent as FlexRibbonCategory;
                    return ribbonCategory.InsideContainerPreviewer;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gives the first index whose item matches the ID. For -1 that is the first separator.
        /// Buttons are compared through their original button's ID, so a clone matches its source's
        /// ID. The result is -1 when nothing matches.
        /// </summary>
        protected int FindItemByID(Int64 nID)
        {
            int nCount = Items.Count();

            for (int i = 0; i < nCount; i++)
            {
                UIElement item = Items[i];

                if (nID == -1 && item is FlexSeparator)
                {
                    return i;
                }
                else if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton itemTBBtn = item as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalBtn = TorsaVoToolItemManager.GetOriginalButton(itemTBBtn);

                    if (originalBtn.ID == nID)
                        return i;
                }
            }

            return -1;
        }
    }
}
