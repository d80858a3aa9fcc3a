using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TallaTor.MathUtil;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using TallaTor.ToolContainerCustomizationSettings;
using System.Threading;
using System.Windows.Threading;


namespace TallaTor
{
    /// <summary>
    /// Panel that lays FlexMenu items out left to right in one row, scrolls them with left and
    /// right scroll bars when the row is wider than the menu, and keeps the item order in
    /// MSSettings so the layout can be saved and restored.
    /// </summary>
    [ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    public class FlexMenu : Panel
    {
        /// <summary>
        /// Gets or sets the Designer.
        /// </summary>
        /// <value>The Designer.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TallaTorDesigner Designer
        {
            get {return m_Designer;}
            set {m_Designer = value;}
        }
        private TallaTorDesigner m_Designer = null;


        /// <summary>
        /// Gets or sets the init menu top left_ at design time.
        /// </summary>
        /// <value>The init menu top left_ at design time.</value>
        [Browsable(false)]
        public Point InitMenuTopLeft_AtDesignTime
        {
            get {return m_ptInitMenuTopLeft_AtDesignTime;}
            set {m_ptInitMenuTopLeft_AtDesignTime = value;}
        }
        private Point m_ptInitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);

        
        protected string m_csTitle = "FlexMenu";
        protected bool m_bHidden = true;
        private bool m_bShowToolTip = true;
        private long m_nID = -1;
        private long m_nParentID = -1;
        private double m_dOffSetStep = 25;

        private List<UIElement> m_lsOriginalItems = new List<UIElement>();
        private FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();
        private int m_nHoverTimerInterval = 500;
        private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
        private Rect m_rectBounds = Rect.Empty;


        /**************************************************************************************
         * Summary:	Occurs when visual children changed.
         **************************************************************************************/
        public event NotifyCollectionChangedEventHandler VisualChildrenChanged;



        /***********************************************************************************
        * Summary: constructor
        ***********************************************************************************/
        public FlexMenu()
        {
            Initialize();
        }


        /***********************************************************************************
        * Summary: static constructor
        ***********************************************************************************/
        static FlexMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                    typeof(FlexMenu), new FrameworkPropertyMetadata(typeof(FlexMenu)));
            FocusableProperty.OverrideMetadata(typeof(FlexMenu),
                          new UIPropertyMetadata(true));

            // Width and Height callbacks keep the design-time bounds rectangle in sync with the
            // size properties.
            WidthProperty.OverrideMetadata(typeof(FlexMenu), new FrameworkPropertyMetadata(WidthChangedEvent));
            HeightProperty.OverrideMetadata(typeof(FlexMenu), new FrameworkPropertyMetadata(HeightChangedEvent));

            ClipToBoundsProperty.OverrideMetadata(typeof(FlexMenu), new FrameworkPropertyMetadata(false));

            /***********************************************************************************
             * 1. Handle window maximize
             ***********************************************************************************/
            FrameworkElement.MaxWidthProperty.OverrideMetadata(typeof(FlexMenu),
                      new FrameworkPropertyMetadata(System.Double.MaxValue, 
                                                    FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
            FrameworkElement.MaxHeightProperty.OverrideMetadata(typeof(FlexMenu),
                      new FrameworkPropertyMetadata(System.Double.MaxValue, 
                                                    FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
        }


        /***********************************************************************************
         * Summary: Initializes various properties of a Mneu
         ***********************************************************************************/
        protected virtual void Initialize()
        {
            /***********************************************************************************
             * Initialize Menu ID
             ***********************************************************************************/
            if (!DesignMode)
            {
                // Each run-time menu gets the next free ID, and it starts hidden until ShowMenu
                // places it.
                ID = SystemManager.FlexParameters.GetNextFlexMenuID();
                Visibility = System.Windows.Visibility.Hidden;
            }

            /***********************************************************************************
             * Initialize Menu
             ***********************************************************************************/
            Background = new SolidColorBrush(Colors.Transparent);
            Focusable = true;
            IsEnabled = true;
            this.Opacity = 1.0;

            /***********************************************************************************
             * Initialize ToolTipControl
             ***********************************************************************************/
            if (!DesignMode && (ToolTipControl == null))
            {
                ToolTipControl = new FlexToolTip();
                ToolTipControl.Arrow = true;
            }

            /***********************************************************************************
             * 1. Initialize Left Scroll Bar
             * 2. Initialize Right Scroll Bar
             ***********************************************************************************/
            if (m_LeftScrollBar == null)
            {
                m_LeftScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.LEFT);
            }

            if (m_RightScrollBar == null)
            {
                m_RightScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.RIGHT);
            }
  
            /***********************************************************************************
             * Handle some events
             ***********************************************************************************/
            SizeChanged += new SizeChangedEventHandler(Menu_SizeChanged);
            Initialized += new EventHandler(Menu_Initialized);
            Loaded += new RoutedEventHandler(Menu_Loaded);
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(Menu_IsEnabledChanged);
            Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;

        }


        /**************************************************************************************
         * Summary: Handle Menu Loaded event
         **************************************************************************************/
        protected void Menu_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignMode && DesignerUtility.IsDotNet45Version())
            {
                DesignerUtility.SelectItem(this);
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Reinitialize everything
         **************************************************************************************/
        internal virtual void Reinitialize()
        {
            Focusable = true;
            IsEnabled = true;
            this.Opacity = 1.0;

            Point ptInvalid = new Point();
            MyUtil.SetPointToInvalid(ref ptInvalid);
            LeftButtonDownCursorPosAtMDIFrameCoord = ptInvalid;
            m_nParentID = -1;
            m_bHidden = true;

            m_bFirstLayoutDone = false;
        }

  
        /**************************************************************************************
         * Summary: Handle Menu IsEnabledChanged event
         **************************************************************************************/
        protected void Menu_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
            foreach (UIElement UICtrl in Children)
            {
            }
        }


        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            Refresh();    
            InvalidateVisual();
        }


        /**************************************************************************************
         * Summary: Handle left scroll button click event
         **************************************************************************************/
        internal void LeftScrollBar_Click(object sender, EventArgs e)
        {
            ScrollOffset -= m_dOffSetStep;
            // The left limit is clamped here. The right limit is clamped when the layout reads the
            // offset.
            ScrollOffset = Math.Max(0, ScrollOffset);
            ReLayoutMenuItems();
        }


        /**************************************************************************************
         * Summary: Handle right scroll button click event
         **************************************************************************************/
        internal void RightScrollBar_Click(object sender, EventArgs e)
        {
            ScrollOffset += m_dOffSetStep;
            ReLayoutMenuItems();
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Handle Menu SizeChanged event
         **************************************************************************************/
        protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReLayoutMenuItems();
            UpdateClipRegion();   
        }

        

        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Handle Items CollectionChanged event
         **************************************************************************************/
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            /***********************************************************************************
             * Cleanup old items
             ***********************************************************************************/
            if (e.OldItems != null)
            {
                int nCount = e.OldItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    Object obj = e.OldItems[i];
                    // Only FlexToolBarBaseButton items are hooked up. Clones get no replace
                    // handler and do not take ownership.
                    if (obj is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton item = obj as FlexToolBarBaseButton;
                    item.VisibilityChangedEvent -= Item_VisibilityChanged;

                    item.ItemDeletedEvent -= Button_ItemDeletedEvent;
                    if (item.IsClonedItem == false)
                    {
                        item.ItemReplacedEvent -= Button_ItemReplacedEvent;

                        // Ownership is cleared only if this Items collection still owns the item.
                        if (item.Owner == Items)
                        {
                            item.Owner = null;
                        }
                    }
                }
            }

            /***********************************************************************************
             * set new owner
             ***********************************************************************************/
            if (e.NewItems != null)
            {
                int nCount = e.NewItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    Object obj = e.NewItems[i];
                    if (obj is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton item = obj as FlexToolBarBaseButton;
                    item.VisibilityChangedEvent += Item_VisibilityChanged;

                    item.ItemDeletedEvent += Button_ItemDeletedEvent;
                    if (item.IsClonedItem == false)
                    {
                        item.ItemReplacedEvent += Button_ItemReplacedEvent;
                        item.Owner = Items;
                    }
                }
            }

            /***********************************************************************************
            * Here we will check fall conditions:
            * 
            * 1. If we are doing reloading items, then we shall skip this procedure.
            * 
            * 2. If we are doing children changed operations, then we shall skip this procedure.
            * 
            * 3. If some Button item is replaced with another Button item, then we shall skip
            *    this procedure, because some code is in other part of program to handle this
            *    situation. 
            ***********************************************************************************/
            if (DuringChildrenChanged || DuringReloadItems || m_bDuringReplaceItem)
            {
                return;
            }

            /***********************************************************************************
             * Update Items information for settings when user adds a new item or removes an 
             * old item.
             * 
             * Note: Items will be changed after EncloseMenu be called. When we add, or remove,
             *       an item for Enclose bar, we must call this function.
             ***********************************************************************************/
            UpdateItemsInfoForSettings(ref m_MenuSettings);

            ReloadItems();
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Handle Menu Initialized event
         **************************************************************************************/
        protected void Menu_Initialized(object sender, EventArgs e)
        {
            /***********************************************************************************
             * 1. If we have items, then we are done with this function call, because every 
             *    menu item was added into items collection.
             ***********************************************************************************/
            if (Items.Count() > 0) return;
            
            // The DuringChildrenChanged flag keeps Items_CollectionChanged from reloading on every
            // Add in the loop below.
            DuringChildrenChanged = true;
            foreach (UIElement UICtrl in Children)
            {
                if (UICtrl == null)
                {
                    continue;
                }

                if ((UICtrl is ToolBarScrollBar) || !TallaTorUtil.IsElementToolItem(UICtrl))
                {
                    continue;
                }

                Items.Add(UICtrl);
            }    /* foreach (UIElement UICtrl in Children) */

            DuringChildrenChanged = false;

            /***********************************************************************************
            * Calculate the max item width and passed it to each button's width property
            ***********************************************************************************/
            Size buttonSize = MeasureSize();
            if (buttonSize.IsEmpty)
            {
                return;
            }

            Width = buttonSize.Width;
            Height = buttonSize.Height;
        }


        /**************************************************************************************
         * Summary: Called when the parent of the visual object is changed
         **************************************************************************************/
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            TallaTorUtil.SetPassInitialMeasure(this, false);

            /***********************************************************************************
             * 1. We shall set "AllowDrop" to equal to "TorsaVoToolItemManager.CustomizationMode"
             *    only once during initialization time. Because we donot want the behavior of
             *    "FlexMenu" to be shared among different places in the program.
             ***********************************************************************************/
            if (oldParent == null)
            {
                AllowDrop = TorsaVoToolItemManager.CustomizationMode;
            }
        }


        /**************************************************************************************
         * Summary: Called when the Visual Child List has changed.
         **************************************************************************************/
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            /***********************************************************************************
             * 1. Handle some buttons in Panel.
             ***********************************************************************************/
            if (DesignMode == false)
            {
                if ((visualAdded != null) && (visualAdded is FrameworkElement))
                {
                    FrameworkElement item = visualAdded as FrameworkElement;
                    if (double.IsNaN(item.Width))
                    {
                        item.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    }

                    if (double.IsNaN(item.Height))
                    {
                        item.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }

                    /***********************************************************************************
                     * Zero margin will help us to parse item's index in children collection
                     ***********************************************************************************/
                    item.Margin = new Thickness(0);

                    /***********************************************************************************
                     * 1. Handle Left ScrollBar
                     * 2. Handle Right ScrollBar
                     ***********************************************************************************/
                    if (visualAdded == m_LeftScrollBar)
                    {
                        // Scroll bar handlers are attached when the bar enters the tree and
                        // removed when it leaves, so repeated show and hide never doubles them.
                        m_LeftScrollBar.Click += new ClickEventhandler(LeftScrollBar_Click);
                        m_LeftScrollBar.MouseEnter += new MouseEventHandler(LeftScrollBar_MouseEnter);
                    }

                    if (visualAdded == m_RightScrollBar)
                    {
                        m_RightScrollBar.Click += new ClickEventhandler(RightScrollBar_Click);
                        m_RightScrollBar.MouseEnter += new MouseEventHandler(RightScrollBar_MouseEnter);
                    }
                }

                if ((visualRemoved != null) && (visualRemoved is FrameworkElement))
                {
                    /***********************************************************************************
                     * 1. Handle Left ScrollBar
                     * 2. Handle Right ScrollBar
                     ***********************************************************************************/
                    if (visualRemoved == m_LeftScrollBar)
                    {
                        m_LeftScrollBar.Click -= new ClickEventhandler(LeftScrollBar_Click);
                        m_LeftScrollBar.MouseEnter -= new MouseEventHandler(LeftScrollBar_MouseEnter);
                    }

                    if (visualRemoved == m_RightScrollBar)
                    {
                        m_RightScrollBar.Click -= new ClickEventhandler(RightScrollBar_Click);
                        m_RightScrollBar.MouseEnter -= new MouseEventHandler(RightScrollBar_MouseEnter);
                    }
                }
            }

            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. The FlexMenu should be already initialized.
             * 
             * 2. If we are doing reloading items, then we shall skip this procedure.
             * 
             * 3. If we are doing re-layout items, then we shall skip this procedure.
             * 
             * NOTE: "OnVisualChildrenChanged" will be called recursively when "Items" or 
             *       "Children" get changed. Therefore, we have to prevent different part
             *       of this function to modify "Items" or "Children" at the same time.
             ***********************************************************************************/
            if (IsInitialized == false) return;
            // Changes made by ReloadItems or ReLayoutMenuItems must not feed back into Items.
            if (DuringReloadItems || DuringLayout)
            {
                return;
            }

            /***********************************************************************************
             * Here we need to regenerate items collection, because there is event which is 
             * associated with items collection changed. We need to record it in visutal tree.
             * 
             * Note: "DuringChildrenChanged" shall also prevent "Items_CollectionChanged" to be
             *       executed.
             ***********************************************************************************/
            DuringChildrenChanged = true;

            // Only in design mode is Items rebuilt from Children. At run time Items is the source
            // and Children follows it.
            if (DesignMode)
            {
                Items.Clear();

                foreach (UIElement UICtrl in Children)
                {
                    if (TallaTorUtil.IsElementToolItem(UICtrl))
                    {
                        Items.Add(UICtrl);
                    }
                }    /* foreach (UIElement UICtrl in Children) */
            }

            /***********************************************************************************
             * 1. Fire an event indicating that "Children" collection has been changed,
             *    so this event can also pass to "Items" collection.  
             ***********************************************************************************/
            if (VisualChildrenChanged != null)
            {
                // A remove is reported only when visualAdded is null, otherwise an add.
                NotifyCollectionChangedEventArgs newArgs = new NotifyCollectionChangedEventArgs(
                    (visualAdded == null) ? NotifyCollectionChangedAction.Remove : NotifyCollectionChangedAction.Add,
                    (visualAdded != null) ? visualAdded : visualRemoved);

                VisualChildrenChanged(this, newArgs);
            }

            DuringChildrenChanged = false;

            /***********************************************************************************
            * 1. Calculate the max item width and passed it to each button's width property
             ***********************************************************************************/
            if (DesignMode)
            {
                Size buttonSize = MeasureSize();
                if (!buttonSize.IsEmpty)
                {
                    Width = buttonSize.Width;
                    Height = buttonSize.Height;
                }

                Refresh();
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Handle Right ScrollBar MouseEnter event
         **************************************************************************************/
        protected void RightScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem tool = item as FlexBaseToolItem;
                    tool.Hit = false;
                }
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Handle Left ScrollBar MouseEnter event
         **************************************************************************************/
        protected void LeftScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem tool = item as FlexBaseToolItem;
                    tool.Hit = false;
                }
            }
        }

        
        /***********************************************************************************
         * Summary: Called when the framework element is rendered.
         ***********************************************************************************/
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Double.IsNaN(Width) || Double.IsNaN(Height))
            {
                return;
            }

            Rect rect = new Rect(0, 0, Width, Height);
            drawingContext.DrawRectangle(SystemManager.FlexBrushes.ToolItemBackgroundBrush, null, rect);

            DrawAddItemButtonAreaDuringDesignMode(drawingContext);
        }


        private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
        {
            if (DesignMode == false)
            {
                return;
            }

            Pen pen = new Pen(new SolidColorBrush(Colors.LightGray), 4.0);

            Rect rect = new Rect(
                Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width,
                0,
                SystemManager.FlexParameters.DefaultToolBarButtonSize.Width,
                Height
                );

            drawingContext.DrawRectangle(SystemColors.MenuBrush, pen, rect);
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.MouseLeave event
         *          occurs.
         ***********************************************************************************/
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            HitItem = null;
            DestroyMouseHoverTimer();

            if (ToolTipControl != null)
            {
                ToolTipControl.Hide();
            }

            if (TorsaVoToolItemManager.CustomizationMode)
            {
                foreach (UIElement item in Items as IEnumerable<UIElement>)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem tool = item as FlexBaseToolItem;
                        tool.Hit = false;
                    }
                }
            }

            base.OnMouseLeave(e);
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.MouseMove event
         *          occurs.
         ***********************************************************************************/
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (TorsaVoToolItemManager.DuringDragging)
            {
                return;
            }

            /***********************************************************************************
              * 1. If left button is pressed, and item is not none, and CustomizationMode is on,
              *    then we want to initiate drag.
              ***********************************************************************************/
            if (AllowDrag(e))
            {
                // DuringDragging is set before DoDragDrop, which runs a nested message loop. Mouse
                // moves during the drag would otherwise start a second drag.
                TorsaVoToolItemManager.DuringDragging = true;
                ReleaseMouseCapture();

                // The press point is made invalid, so AllowDrag cannot start a new drag until the
                // next button-down.
                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

                UIElement item = HitItem;
                if (HitItem is BaseDropDownButton)
                {
                    BaseDropDownButton menuItem = HitItem as BaseDropDownButton;
                    menuItem.CloseSubMenu(true);
                }

                DraggedData data = new DraggedData();
                data.Source = this;
                data.DraggedItem = item;

                // These Effects are used to manage the drag icon when dragging.
                DragDropEffects de = DragDrop.DoDragDrop(
                    this,
                    data,
                    DragDropEffects.Copy | DragDropEffects.Move
                    );

                /***********************************************************************************
                 * Release the reference to the "InsertedItemSymbol" to prevent memory leaks.
                 ***********************************************************************************/
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

                /***********************************************************************************
                 * 1. If we are doing container level, then we will delete this item which in container
                 *    of origin, because the item has been moved to a new position, and it no longer 
                 *    in the old channel. 
                 ***********************************************************************************/
                if (de == DragDropEffects.Move)
                {
                    DeleteItem(item, true);
                }

                TorsaVoToolItemManager.DuringDragging = false;
            }
            else
            {
                /***********************************************************************************
                 * 1. If no mouse button is pressed, we need to check if "HitItem" was changed: 
                 * 
                 *    a. If "HitItem" isn't changed, we do nothing.
                 *    
                 *    b. If "HitItem" is changed, we need to backup the original "HitItem", and uncheck 
                 *       all buttons, then assign the new "HitItem" to the previous "HitItem", and check
                 *       when mouse is hovering on it.
                 * 
                 * Note: "m_HitItem" is still the old one, and "dc" is the new one.
                 ***********************************************************************************/
                if (e.LeftButton == MouseButtonState.Pressed) return;
                // HitTestItem sets Hit on the item it finds. Other items are cleared below, so at
                // most one item shows as hot.
                UIElement dc = HitTestItem();
                if ((HitItem == dc)) return;
                foreach (UIElement item in Items as IEnumerable<UIElement>)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem tool = item as FlexBaseToolItem;
                        if (tool == dc)
                        {
                            continue;
                        }

                        /***********************************************************************************
                         * 1. Reset the state of the hit item to false
                         ***********************************************************************************/
                        tool.Hit = false;

                        if (tool is BaseDropDownButton)
                        {
                            BaseDropDownButton menuItem = tool as BaseDropDownButton;
                            menuItem.CloseSubMenu(false);
                        }
                    }    /* if (item is FlexBaseToolItem) */
                }

                HitItem = dc;

                /***********************************************************************************
                 * Show tooltip
                 ***********************************************************************************/
                if (!TorsaVoToolItemManager.CustomizationMode)
                {
                    if (ToolTipControl.Parent != null)
                    {
                        // If the tooltip is already showing, the next check runs 20 times sooner
                        // (25 ms against 500 ms), so moving to another item updates the tip
                        // quickly.
                        CreateMouseHoverTimer(m_nHoverTimerInterval / 20);
                    }
                    else
                    {
                        CreateMouseHoverTimer(m_nHoverTimerInterval);
                    }
                }
            }
        }


        /***********************************************************************************
         * Summary: Handle Mouse Left Button Down event. 
         ***********************************************************************************/
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            /****************************************************************************************
             * Record current cursor position at MDI frame coordinate, then quality drag checking can 
             * be carried out.
             * 
             * Note: We have to track mouse left button down event anylway, because the "HitItem" isn't
             *       determined yet at this time.
             ****************************************************************************************/
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            LeftButtonDownCursorPosAtMDIFrameCoord = ptMousePosAtMDIFrame;           
        }


        /***********************************************************************************
         * Summary: Handle Mouse Left Button Up event. 
         ***********************************************************************************/
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If "CustomizationMode", property is true.
             ***********************************************************************************/
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
            }

            base.OnMouseLeftButtonUp(e);
        }


        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {            
            // Don't make the toolbar focused if it has no parent.  This occurs when the toolbar is parented
            // under a currently closed SyronixPopupMenu.
            if ((Parent == null) || DesignMode)
            {
                return;
            }

            DestroyMouseHoverTimer();
            IsFocused = true;
            base.OnPreviewMouseDown(e);
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.DragLeave event occurs.
         ***********************************************************************************/
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
            UpdateClipRegion();
        }


        private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexBaseToolItem item = draggedData.DraggedItem as FlexBaseToolItem;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, item);

            /***********************************************************************************
             * One situation will be equivalent to dropping item is not allowed:
             * 
             * 1. If we are currently hovering an empty place, and there is already some items 
             *    in the container. 
             *    
             *    NOTE: Sometimes the container may become empty temporarily when we dragging
             *          an item. It will corrected by another DragOver event.
             *          
             ***********************************************************************************/
            if ((hitItem == null) && (Items.Count() > 0)) 
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            /***********************************************************************************
             * 1. Assign the "DragOverButton" to the hit item, so we can draw symbol based on
             *    "DragOverButton". If "DragOverButton" is null, we shall draw symbol based on
             *    the bounding rectangle of the container.
             ***********************************************************************************/
            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            /***********************************************************************************
             * If item is not allowed to be dropped into toolbar, then switch "Effects" to 
             * "DragDropEffects.None".
             ***********************************************************************************/
            if (CanItemBeDropped(item) == false)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            /***********************************************************************************
             * Set or unset "InsertedItemSymbol" parent if the container, which is under the 
             * mouse cursor, has support for "InsertedItemSymbol".
             *
             * Note: "InsertedItemSymbol" can be visible when the container is visible, no 
             *       matter the container is in the "CustomizationMode" or not.
             *       
             * I.    If target container's parent (so container is visible):  set "InsertedItemSymbol" 
             *       parent to be the target container.
             *       
             * II.   If target container's no parent (container is invisible):  unset "InsertedItemSymbol" 
             *       parent.
             *       
             ***********************************************************************************/
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);

            /***********************************************************************************
            * 1. Control key toggles between 'copy' &  'move' drag-n-drop effects.
             ***********************************************************************************/
            if ((draggedData.Source as FlexListBox) != null || ((Keyboard.Modifiers == ModifierKeys.Control) 
                && (item.Parent != this)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }

            return hitItem;
        }


        private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null);

            /***********************************************************************************
             * One situation will be equivalent to dropping item is not allowed:
             * 
             * 1. If we are currently hovering an empty place, and there is already some items 
             *    in the container. 
             *    
             *    NOTE: Sometimes the container may become empty temporarily when we dragging
             *          an item. It will corrected by another DragOver event.
             *          
             ***********************************************************************************/
            if ((hitItem == null) && (Items.Count() > 0))
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            /***********************************************************************************
             * 1. Assign the "DragOverButton" to the hit item, so we can draw symbol based on
             *    "DragOverButton". If "DragOverButton" is null, we shall draw symbol based on
             *    the bounding rectangle of the container.
             ***********************************************************************************/
            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            /***********************************************************************************
             * If item is not allowed to be dropped into toolbar, then switch "Effects" to 
             * "DragDropEffects.None".
             ***********************************************************************************/
            if (CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem) == false)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            /***********************************************************************************
             * Set or unset "InsertedItemSymbol" parent if the container, which is under the 
             * mouse cursor, has support for "InsertedItemSymbol".
             *
             * Note: "InsertedItemSymbol" can be visible when the container is visible, no 
             *       matter the container is in the "CustomizationMode" or not.
             *       
             * I.    If target container's parent (so container is visible):  set "InsertedItemSymbol" 
             *       parent to be the target container.
             *       
             * II.   If target container's no parent (container is invisible):  unset "InsertedItemSymbol" 
             *       parent.
             *       
             ***********************************************************************************/
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = DragDropEffects.Copy;

            return hitItem;
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.DragOver event occurs.
         ***********************************************************************************/
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            /**********************************************************************************
             * First get the format which is associated with the data
             **********************************************************************************/
            String[] strFormats = e.Data.GetFormats();

            // Only the first data format is read. Payloads that are not DraggedData are ignored or
            // refused.
            if ((strFormats == null) || (strFormats.Length <= 0)) return;

            /**********************************************************************************
            * Get the data object and check if it is null
            **********************************************************************************/
            Object objData = e.Data.GetData(strFormats[0]);
            if (objData == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            /**********************************************************************************
             * 1. If we are dropping item from some IToolItemContainer, we need to do some other 
             *    checks.
             **********************************************************************************/
            if (!(objData is DraggedData))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            /***********************************************************************************
            * 1. Check drag source if it is from SubContainerListBox
             ***********************************************************************************/
            DraggedData draggedData = objData as DraggedData;
            UIElement hitItem = null;
            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                // Drops from the sub-container list box are accepted only while the menu is shown
                // in the container previewer.
                if (InsideContainerPreviewer == false)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                /***********************************************************************************
                * 1. Handle regular item.
                 ***********************************************************************************/
                hitItem = DragOver_FromSubContainerListBox(e, draggedData);

                /***********************************************************************************
                 * Condition of breath out:
                 * 
                 * 1. If "hitItem" is null and "e.Effects" is "DragDropEffects.None", that means
                 *    container is empty, but drop of this item was prevented.
                 ***********************************************************************************/
                if ((hitItem == null) && (e.Effects == DragDropEffects.None))
                {
                    return;
                }
            }
            else
            {
                /***********************************************************************************
                 * 1. Handle regular item.
                 ***********************************************************************************/
                hitItem = DragOver_Regular(e, draggedData);

                /***********************************************************************************
                 * Condition of breath out:
                 * 
                 * 1. If "hitItem" is null and "e.Effects" is "DragDropEffects.None", that means
                 *    container is empty, but drop of this item was prevented.
                 ***********************************************************************************/
                if ((hitItem == null) && (e.Effects == DragDropEffects.None))
                {
                    return;
                }
            }

            /***********************************************************************************
            * Set to Handled so DragLeave is not triggered.
             ***********************************************************************************/
            e.Handled = true;

            /***********************************************************************************
             * Update "InsertedItemSymbol", and other things.
             ***********************************************************************************/
            Point ptCursorPosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            UpdateInsertedItemSymbol(hitItem, ptCursorPosAtMDIFrame);
            ReorderZIndex();
            UpdateClipRegion();
        }


        private void Drop_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexToolBarBaseButton button = draggedData.DraggedItem as FlexToolBarBaseButton;

            /************************************************************************************
            * 1. Control key toggles between 'copy' &  'move' drag-n-drop effects.
             ************************************************************************************/
            if ((draggedData.Source as FlexListBox) != null || ((Keyboard.Modifiers == ModifierKeys.Control) 
                && (button.Parent != this)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }
            e.Handled = true;

            /************************************************************************************
            * This works by seeing if the item being dropped onto has a "SortOrder" attribute. It then
            * looks at its parent and uses the IndexOf method to determine the position to insert 
            * a new item in the parents Children collection
             ************************************************************************************/
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, button);
            int nIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);

            // An empty menu has no item to hit, so the drop goes at index 0.
            if ((nIndex == -1) && (Items.Count() == 0))
            {
                nIndex = 0;
            }

            if (nIndex != -1)
            {
                if (e.Effects == DragDropEffects.Move)
                {
                    if (button.Parent == this)
                    {
                        /***********************************************************************************
                         * 1. Move item
                         ***********************************************************************************/
                        MoveItem(nIndex, button);

                        /***********************************************************************************
                         * 1. Here we will give "DragDropEffects.None" value, so our "DoDragDrop" function 
                         *    will receive "DragDropEffects.None" value.
                         ***********************************************************************************/
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }
                    else
                    {
                        /***********************************************************************************
                         * 1. Insert item
                         ***********************************************************************************/
                        InsertItem(nIndex, button);
                    }
                }
                else if (e.Effects == DragDropEffects.Copy)
                {
                    /***********************************************************************************
                     * 1. Copy item
                     ***********************************************************************************/
                    CopyItem(nIndex, button);
                }
            }
        }


        private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;

            /************************************************************************************
             * To know where to insert the new item, we need to do some hit test. This works by seeing 
             * if the item being dropped onto has a "SortOrder" attribute. It then looks at its parent 
             * and uses the IndexOf method to determine the position to insert a new item in the 
             * parents Children collection.
             ************************************************************************************/
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null);
            int nIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);

            if ((nIndex == -1) && (Items.Count() == 0))
            {
                nIndex = 0;
            }

            if (nIndex != -1)
            {
                /***********************************************************************************
                  * 1. Create new item
                  ***********************************************************************************/
                CreateItem(nIndex, draggedData.DraggedItem);               
            }
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.Drop event occurs.
         ***********************************************************************************/
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            if (e.Data == null)
            {
                return;
            }

            String[] strFormats = e.Data.GetFormats();
            if ((strFormats == null) || (strFormats.Length <= 0))
            {
                return;
            }

            Object objData = e.Data.GetData(strFormats[0]);
            if (objData == null)
            {
                return;
            }

            if (!(objData is DraggedData))
            {
                return;
            }
  
            /***********************************************************************************
            * 1. Check drag source if it is from SubContainerListBox
             ***********************************************************************************/
            DraggedData draggedData = objData as DraggedData;

            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                if (InsideContainerPreviewer == false)
                {
                    return;
                }

                /***********************************************************************************
                * 1. Drop "regular" item.
                 ***********************************************************************************/
                Drop_FromSubContainerListBox(e, draggedData);
                return;
            }

            /***********************************************************************************
            * 1. Drop "regular" item.
             ***********************************************************************************/
            Drop_Regular(e, draggedData);
        }


        /***********************************************************************************
         * Summary: Measures child element of StackPanel to get the size it would like.
         ***********************************************************************************/
        protected override Size MeasureOverride(Size constraint)
        {
            /***********************************************************************************
             * Avoide dead loop when using Dockit
             ***********************************************************************************/
            if (DesignMode)
            {
                // In design mode an unbounded or NaN constraint skips the item sizing, to stop a
                // measure loop in the designer.
                if (double.IsInfinity(constraint.Width) || double.IsInfinity(constraint.Height) 
                    || double.IsNaN(constraint.Width) || double.IsNaN(constraint.Height))
                {
                    return base.MeasureOverride(constraint);
                }
            }

            // ReCalculateSize sets the child sizes before the base measure, so every item is
            // measured at the shared row height.
            ReCalculateSize();

            return base.MeasureOverride(constraint);
        }


        /***********************************************************************************
         * Summary: Defines how child elements of StackPanel.
         ***********************************************************************************/
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            // Marks the first measure pass as done, which is cleared again each time the visual
            // parent changes.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            bool bDesignMode = DesignMode;

            double dWidth = Width;

            /***********************************************************************************
             * 1. Calculate menu width
             ***********************************************************************************/
            double dMenuSize = MeasureSize().Width;

            /***********************************************************************************
             * 1. Filter offset, so it will be range from 0 to "dMenuSize - dWidth".
             * 
             * 2. 0 <= offset <= "dMenuSize - dWidth" 
             * 
             *    When window maximized, toolbar will also change its width correspondingly, so
             *    if offset is "0", then we won't have any white space on the right; if offset
             *    is "dMenuSize - dWidth", then we won't have any white space on the left.
             *    
             *    When window is not maximized, we shall also make toolbar occupying all its
             *    parent, so there won't be any empty space.
             ***********************************************************************************/
            double dOffset = Math.Max(0, Math.Min(ScrollOffset, (dMenuSize - dWidth) ));
            double startX = (bDesignMode == true) ? 0 : (0 - dOffset);

            /***********************************************************************************
             * 1. Arrange left scroll bar
             * 
             * 2. If "m_LeftScrollBar.Parent" didn't equal to "null", then we shall arrange it.
             *    We shall make it add to the container when the toolbar is increaing the length
             *    of it, otherwise it will be "Disconnected" from the container.
             ***********************************************************************************/
            if (!bDesignMode && (m_LeftScrollBar.Parent != null))
            {
                m_LeftScrollBar.Arrange(new Rect(0, 0, m_LeftScrollBar.Width, m_LeftScrollBar.Height));
            }

            /***********************************************************************************
            * 1. Arrange regular items.
             ***********************************************************************************/
            FrameworkElement element = null;
            foreach (UIElement UICtrl in Items as IEnumerable<UIElement>)
            {
                if (!bDesignMode)
                {
                    // The Visibility enum is compared through a byte cast. Only items that are
                    // fully Visible are laid out at run time.
                    if ((Byte)UICtrl.Visibility != (Byte)System.Windows.Visibility.Visible) continue;
                }

                if (UICtrl is FrameworkElement == false)
                {
                    continue;
                }

                element = UICtrl as FrameworkElement;

                if (bDesignMode)
                {
                    element.Arrange(new Rect(startX, 0, element.Width, element.Height));
                    startX += element.Width;
                    continue;
                }
            
                // Items that ReLayoutMenuItems took out of the tree are not arranged, but they
                // still move startX. This keeps later items at their scrolled position.
                if (element.Parent == null) 
                {
                    startX += element.Width;
                    continue;
                }

                element.Arrange(new Rect(startX, 0, element.Width, element.Height));
                startX += element.Width;
            }

            /***********************************************************************************
            * 1. Arrange right scroll bar
            ***********************************************************************************/
            if (!bDesignMode && m_RightScrollBar.Parent != null)
            {
                m_RightScrollBar.Arrange(new Rect(Width - m_RightScrollBar.Width, 0,
                    m_RightScrollBar.Width, m_RightScrollBar.Height));
            }

            ReorderZIndex();

            // Return the arranged size
            return (arrangeSize);
        }


        /***********************************************************************************
         * Summary: Recalculate the size of the items
         ***********************************************************************************/
        protected void ReCalculateSize()
        {
            /***********************************************************************************
             * Here we want to find out the max button width which all buttons inside this container
             * will be extend so all of them will have the same width.
             ***********************************************************************************/
            double dMaxButtonHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

            foreach (UIElement UICtrl in Items as IEnumerable<UIElement>)
            {
                FrameworkElement item = UICtrl as FrameworkElement;
                if (!DesignMode)
                {
                    if ((Byte)UICtrl.Visibility != (Byte)System.Windows.Visibility.Visible)
                    {
                        continue;
                    }
                }

                double height = 0;

                if (UICtrl is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = UICtrl as FlexToolBarBaseButton;
                    Size measurement = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);

                    if (measurement.IsEmpty)
                    {
                        continue;
                    }

                    // Width and Height are written only when the measured size differs, which
                    // avoids needless layout passes.
                    if ((button.Width != measurement.Width) || (button.Height != measurement.Height))
                    {
                        button.InvalidateMeasure();
                        button.Width = measurement.Width;
                        button.Height = measurement.Height;
                    }
                    button.Margin = new Thickness(0);

                    double dHeigth = button.Height;
                    height = dHeigth;
                }
                else if (UICtrl is FrameworkElement)
                {
                    item.InvalidateMeasure();

                    if (double.IsNaN(item.Width))
                    {
                        item.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    }
                    if (double.IsNaN(item.Height))
                    {
                        item.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }   
                    item.Margin = new Thickness(0);

                    double dHeigth = item.Height;
                    height = dHeigth;
                }

                // The row height is the tallest visible item, and never less than the default
                // button height. Example: items 22 and 30 high with a default of 24 give 30.
                dMaxButtonHeight = Math.Max(dMaxButtonHeight, height);
            }    /* foreach (UIElement UICtrl in Children) */

            foreach (UIElement UICtrl in Items as IEnumerable<UIElement>)
            {
                if (UICtrl is FrameworkElement)
                {
                    FrameworkElement item = UICtrl as FrameworkElement;
                    // Every item gets the shared height, hidden ones too, so items that are shown
                    // later already line up.
                    item.Height = dMaxButtonHeight;
                }
            }    /* foreach (UIElement UICtrl in Children) */
        }


        /***********************************************************************************
         * Summary: Refresh
         ***********************************************************************************/
        internal void Refresh()
        {
            /***********************************************************************************
             * 1. Here we will check fall conditions:
             * 
             *    a. If we are doing design time rendering, then we shall just call "InvalidateVisual"
             *       and wait for "ArrangeOverride" be called. Otherwise "Arrange" may not be
             *       triggered.
             *       
             * NOTE: We may receive "Refresh" call during closing window, this will results in 
             *       exception.
             ***********************************************************************************/
            if (DesignMode)
            {
                InvalidateVisual();
                return;
            }

            // Refresh may be called while the MDI frame is closing, and that is skipped.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            // An empty Bounds means the menu has not been placed yet, so there is nothing to
            // arrange.
            Rect rect = this.Bounds;
            if (rect.IsEmpty)
            {
                return;
            }

            /***********************************************************************************
             * 1. Invalidate the measure state for an element.
             ***********************************************************************************/
            bool bXAuto = double.IsNaN(Width);
            bool bYAuto = double.IsNaN(Height);            
            InvalidateMeasure();
            
            /***********************************************************************************
            * In case of loss the information about the bounds and position of this object, we
            * need to set the width and height first, then call our "Arrange" function," which
            * will decide what the "Bounds" and "ActualWidth" properties are set to.
            ***********************************************************************************/
            Width = rect.Width;
            Height = rect.Height;
            Arrange(rect);

            if (bXAuto) Width = double.NaN;
            if (bYAuto) Height = double.NaN;
        }


        protected virtual void CleanUp()
        {

            if (DesignMode)
            {
                return;
            }

            if (ToolTipControl != null)
            {
                ToolTipControl = null;
            }

            // Clearing Items also fires Items_CollectionChanged only if that handler is still
            // attached, and Destroy removes it before calling here.
            Items.Clear();
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Destroy the toolbar
         **************************************************************************************/
        internal virtual void Destroy()
        {
            /***********************************************************************************
             * 1. Operations in design mode are prohibited.
             ***********************************************************************************/
            if (DesignMode)
            {
                return;
            }

            // Discarded is set first, so replace events that arrive during teardown are ignored.
            Discarded = true;
            StopAllButtonAnimation();
            DestroyMouseHoverTimer();

            if (m_LeftScrollBar != null)
            {
                m_LeftScrollBar.Click -= new ClickEventhandler(LeftScrollBar_Click);
                m_LeftScrollBar.MouseEnter -= new MouseEventHandler(LeftScrollBar_MouseEnter);
            }

            if (m_RightScrollBar != null)
            {
                m_RightScrollBar.Click -= new ClickEventhandler(RightScrollBar_Click);
                m_RightScrollBar.MouseEnter -= new MouseEventHandler(RightScrollBar_MouseEnter);
            }

            SizeChanged -= new SizeChangedEventHandler(Menu_SizeChanged);
            Initialized -= new EventHandler(Menu_Initialized);
            Loaded -= new RoutedEventHandler(Menu_Loaded);
            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(Menu_IsEnabledChanged);
            Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            ResourcesManager.ThemeChanged -= Resource_ThemeChanged;

            /***********************************************************************************
             * Cleanup old items
             ***********************************************************************************/
            foreach (UIElement item in Items)
            {
                if (item is FlexToolBarBaseButton == false)
                {
                    continue;
                }

                FlexToolBarBaseButton button = item as FlexToolBarBaseButton;

                // Translate Button Changed event
                button.VisibilityChangedEvent -= Item_VisibilityChanged;

                button.ItemDeletedEvent -= Button_ItemDeletedEvent;

                if (button.IsClonedItem == false)
                {
                    // Translate Button Changed event
                    button.ItemReplacedEvent -= Button_ItemReplacedEvent;
                }
            }

            /***********************************************************************************
             * 1. Uncache item from the Menu
             ***********************************************************************************/
            CleanUp();

            /***********************************************************************************
             * Remove item from parent
             ***********************************************************************************/
            TallaTorDockingManager.RemoveMenu(this);

            // Hibernating menus keep their host's MainMenu link, and only live menus clear it.
            if ((MenuSettings == null) || (Hibernant == true))
            {
                return;
            }

            // A PID of -1 means the menu belongs to the MDI window itself and not to a panel or
            // document.
            if (MenuSettings.PID == -1)
            {
                TallaTorDockingManager.MDIParent.MainMenu = null;
                return;
            }

            /***********************************************************************************
             * 1. Try to remove menu from panel
             ***********************************************************************************/
            FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
            if (panel != null)
            {
                panel.MainMenu = null;
                return;
            }

            /***********************************************************************************
             * 1. Try to remove menu from document
             ***********************************************************************************/
            FlexDocument document = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
            if (document != null)
            {
                document.MainMenu = null;
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: handle some things after first layout be executed
         **************************************************************************************/
        internal void DoFirstLayoutInit()
        {
            if (FirstLayoutDone || !SettingsLoaded)
            {
                return;
            }

            // The flag is set first, so a Destroy below that reaches HideMenu or SaveSettings sees
            // the layout as done.
            FirstLayoutDone = true;

            // A menu discarded for a duplicate ID is torn down here, once it reaches its first
            // layout.
            if (Discarded)
            {
                Destroy();
                return;
            }

            if (!Hidden)
            {
                Visibility = System.Windows.Visibility.Visible;
            }

            if (MenuSettings == null)
            {
                return;
            }

            if (MenuSettings.PID == -1)
            {
                return;
            }

            FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
            if (panel != null)
            {
                panel.MainMenu = this;
                return;
            }

            FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
            if (doc != null)
            {
                doc.MainMenu = this;
            }
        }


        private void UpdateClipRegion()
        {
            /***********************************************************************************
             * 1. If we are in design mode, then we shall not clip region.
             ***********************************************************************************/
            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
                return;
            }

            /***********************************************************************************
             * 1. If the toolbar is in customization mode and "InsertedItemSymbol" parent isn't 
             *    "null", then we shall set "VisualClip" property, so we can intentionally override 
             *    the clipping region - to make it be the "Size" of the current container.
             *    
             * NOTE:  When the "DragDropEffects" is "DragDropEffects.None", that means user did 
             *        not hit a customizable container.
             ***********************************************************************************/
            if (TorsaVoToolItemManager.CustomizationMode && (TorsaVoToolItemManager.InsertedItemSymbol.Parent == this))
            {
                ClipToBounds = true;
                RectangleGeometry clipping = new RectangleGeometry(
                    new Rect(new Size(Width, Height)), 0, 0
                    );
                Clip = clipping;
                VisualClip = clipping;
                return;
            }

            /***********************************************************************************
             * 1. Don't clip region
             ***********************************************************************************/
            ClipToBounds = false;
            Clip = null;
            VisualClip = null;
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Measure the size of the toolbar.
         **************************************************************************************/
        public virtual Size MeasureSize()
        {
            /***********************************************************************************
            * 1. Get the how many button can be displayed on MenuF
             ***********************************************************************************/
            int nMenuItemCount = 0;
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (TallaTorUtil.IsElementToolItem(item) == false)
                {
                    continue;
                }

                if (DesignMode)
                {
                    nMenuItemCount ++;
                }
                else if ((Byte)item.Visibility == (Byte)System.Windows.Visibility.Visible)
                {
                    nMenuItemCount ++;
                }
            }

            if (nMenuItemCount == 0)
            {
                // When there are no tool items the fixed empty-container size is returned, so a
                // menu with no items keeps a drop target.
                return SystemManager.FlexParameters.EmptyToolItemContainerSize;
            }

            /***********************************************************************************
            * Sum up the size for each button
             ***********************************************************************************/           
            bool bDesignMode = DesignMode;
            double dTotalWidth = 0;

            /***********************************************************************************
             * Here we want to find out the max button width which all buttons inside this container
             * will be extend so all of them will have the same width.
             ***********************************************************************************/
            double dMaxButtonHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                double dMaxWidth = 0;
                double dMaxHeight = 0;

                if (!bDesignMode)
                {
                    if ((Byte)item.Visibility != (Byte)System.Windows.Visibility.Visible) continue;
                }

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);

                    if (!size.IsEmpty)
                    {
                        dMaxWidth = size.Width;
                        dMaxHeight = size.Height;
                    }
                }
                else if (item is FrameworkElement)
                {
                    // Separators and other items are laid out at their own width, which
                    // ReCalculateSize sets to the default button width when none is given.
                    double dWidth = (item as FrameworkElement).Width;
                    dMaxWidth = double.IsNaN(dWidth) ? SystemManager.FlexParameters.DefaultToolBarButtonSize.Width : dWidth;
                }

                dTotalWidth += dMaxWidth;
                dMaxButtonHeight = Math.Max(dMaxButtonHeight, dMaxHeight);
            }

            /***********************************************************************************
             * Give all buttons the same height
             ***********************************************************************************/
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item is FlexToolBarBaseButton)
                {
                    FrameworkElement element = item as FrameworkElement;
                    element.Height = dMaxButtonHeight;
                }
            }

            if (bDesignMode)
            {
                /***********************************************************************************
                 * For design mode, we need to reserve some area for adding new item
                 ***********************************************************************************/
                dTotalWidth += SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;

                // The width and height are rounded up to whole units.
                return new Size(Math.Ceiling(dTotalWidth), Math.Ceiling(dMaxButtonHeight));
            }

            // At run time the menu is never narrower than one default button, even when the
            // visible items measure smaller.
            dTotalWidth = Math.Max(SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, dTotalWidth);
            return new Size(Math.Ceiling(dTotalWidth), Math.Ceiling(dMaxButtonHeight));
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: 
         * 
         * To reload items means to arrange items according to new layout, or visibility,
         * and etc. All these changes is to guarantee that items inside the container is
         * ordered correctly after some situations:
         * 
         * 1. Draggin item in the toolbar for re-ordering, or to another toolbar.
         * 
         * 2. Load up a layout.
         * 
         * 3. Change the visibility of an item.
         **************************************************************************************/
        internal void ReloadItems()
        {
            /***********************************************************************************
             * 1. If "DuringReloadItems" is true, and "LoadItems()" function is calling
             *    this function, then let "LoadItems()" function do "ReloadItems".
             *    
             * 2. Encoding loading in "LoadItems()" function, so we can apply "ReloadItems" until
             *    that we finish loading all the layouts.
             ***********************************************************************************/
            DuringReloadItems = true;

            /***********************************************************************************
             * Step1: Clean up redundant buttons, like buttons created by user, or 
             *        "FlexSeparator". But we also keep a list of created button item, this will
             *        help use to re-organize items.
             ***********************************************************************************/
            bool bNeedRefresh = false;
            int i = 0;

            // This walks backwards so that removing from Children does not skip the next element.
            for (i = (Children.Count - 1); i >= 0; i--)
            {
                UIElement item = Children[i];
                if (item == null)
                {
                    continue;
                }

                if ((item is FlexToolBarBaseButton) || (item is FlexSeparator))
                {
                    // Buttons and separators in Children that are no longer in Items are dropped.
                    // Scroll bars and other elements stay.
                    if (Items.Contains(item) == false)
                    {
                        Children.Remove(item);

                        bNeedRefresh = true;
                    }
                }
            }

            /***********************************************************************************
             * Step2: Add item to "Children" based on the order in "Items".
             ***********************************************************************************/
            i = 0;
            foreach (UIElement element in Items as IEnumerable<UIElement>)
            {
                // Items holds separators as well as buttons, so each entry is taken as a
                // FrameworkElement.
                FrameworkElement item = element as FrameworkElement;

                /***********************************************************************************
                 * 1. If this item is visible then we need to add it, or if isn't  visible, we need 
                 *    to remove it.
                 *    
                 *    NOTE: "Visibility" property is controlled by the user, we shall filter it out.
                 *    
                 *    NOTE: In design mode, we have to keep all the items be hooked up, because
                 *    we need all item's mouse hover message.
                 ***********************************************************************************/
                if (DesignMode == false)
                {
                    if ((Byte)item.Visibility != (Byte)System.Windows.Visibility.Visible)
                    {
                        if (item.Parent != null)
                        {
                            TallaTorUtil.DisConnectFromParent(item);
                            bNeedRefresh = true;
                        }
                        continue;
                    }
                }

                /***********************************************************************************
                * 1. Add item to the container
                 ***********************************************************************************/
                if (item.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(item);
                    // i counts only the visible items placed so far, so Children keeps the order
                    // of Items for the visible entries.
                    Children.Insert(i, item);

                    bNeedRefresh = true;
                }

                /***********************************************************************************
                 * 1. Update "i" value
                 ***********************************************************************************/
                i++;
            }

            /***********************************************************************************
             * 1. Re-measure menu
             ***********************************************************************************/
            if (bNeedRefresh)
            {
                Size size = MeasureSize();
                if (!size.IsEmpty)
                {
                    Width = size.Width;
                    Height = size.Height;

                    Refresh();
                }
            }

            // Setting the flag back to false lets later collection and visual-child changes be
            // handled again.
            DuringReloadItems = false;
        }


        /**************************************************************************************
         * Summary: Hide Menu
         **************************************************************************************/
        internal virtual void HideMenu()
        {
            if (Hidden)
            {
                return;
            }

            /***********************************************************************************
             * 1. Update the value of "Visibility" property first, because we need to load
             *    all information for this hidden menu before call "ShowMenu()" function.
             *    
             * 2. "Visibility" should be "Hidden" rather than "Collapsed", because when we 
             *    re-layout MDI frame, this property will be used to determine if we shall
             *    include the occupied area of the hidden menu.
             ***********************************************************************************/
            Visibility = Visibility.Hidden;       

            /***********************************************************************************
             * 1. Set "Hidden" to "true"
             ***********************************************************************************/
            Hidden = true;

            /***********************************************************************************
             * 1. Set "SetingsLoaded" to "false", so when we show this menu, we shall reload LayoutSettings.
             ***********************************************************************************/
            SettingsLoaded = false;

            /***********************************************************************************
             * Condition of Hibernation:
             * 
             * 1. If menu is created by TallaTorSuite, then we need to hibernate this menu.
             ***********************************************************************************/
            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                /***********************************************************************************
                 * 1. If menu has been loaded, then we need to update its layout settings.
                 ***********************************************************************************/
                if (FirstLayoutDone)
                {
                    // The layout is saved before the menu is parked, and only if it was ever laid
                    // out.
                    SaveSettings();
                }

                /***********************************************************************************
                 * 1. Add menu to "InvisibleFlexMenus"
                 ***********************************************************************************/
                TallaTorDockingManager.AddInvisibleMenu(this);
            }

            /***********************************************************************************
             * Update "FirstLayoutDone" value to "false", so if we need to reveal this hidden
             * menu, we need to set up new layout.
             ***********************************************************************************/
            FirstLayoutDone = false;
        }


        internal void RestoreFromContainerPreviewer()
        {
            InsideContainerPreviewer = false;
            TallaTorUtil.DisConnectFromParent(this);

            /***********************************************************************************
             * Update the value of Items
             ***********************************************************************************/
            UpdateItemsInfoForSettings(ref m_MenuSettings);

            if (Hidden)
            {
                Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                UpdateFromSettings(false);
            }
        }


        internal void ShowInContainerPreviewer(Grid containerPreviewer)
        {
            if (Hidden)
            {
                Visibility = System.Windows.Visibility.Visible;

                if (TallaTorDockingManager.MDIParent.Settings.GetMenuSettingsByID(ID, ref m_MenuSettings) == false)
                {
                    CreateSettings();
                }

                ReloadItems();
            }
            else
            {
                /***********************************************************************************
                 * 1. Save settings when menu is revealed after this method is called at the last
                 *    time.
                 ***********************************************************************************/
                SaveSettings();
            }

            InsideContainerPreviewer = true;
            TallaTorUtil.DisConnectFromParent(this);

            /***********************************************************************************
             * Calculate the max item width and passed it to each button's width property
             ***********************************************************************************/
            Size adequateSizeOfContainer = MeasureSize();
            if (!adequateSizeOfContainer.IsEmpty)
            {
                Width = adequateSizeOfContainer.Width;
                Height = adequateSizeOfContainer.Height;
                Refresh();
            }

            containerPreviewer.Children.Add(this);
        }


        public virtual bool ShowMenu()
        {
            return ShowMenu(false);
        }


        /**************************************************************************************
         * Summary: Show Menu
         **************************************************************************************/
        internal virtual bool ShowMenu(bool bShowImmediately)
        {
            /***********************************************************************************
             * 1. If this method is called under design mode, then we need to jump out.
             ***********************************************************************************/
            if (DesignMode)
            {
                return false;
            }

            /***********************************************************************************
            * 1. If menu with the same ID is alreay in the system, then we need to close this
            *    one to avoide conflict.
            *    
            *    a. If the existing one is in hibernate state, then we need to destroy it.
            *    
            *    b. If the existing one is not in hibernate sate, then we need to jump out.
             ***********************************************************************************/
            FlexMenu menu = TallaTorDockingManager.GetMenuFromAllPlacesByID(ID);
            if ((menu != null) && (menu != this))
            {
                if (menu.Hibernant)
                {
                    menu.Destroy();
                    TallaTorDockingManager.RemoveHibernantMenuByID(ID);
                    menu = null;
                    System.GC.Collect();
                }
                else
                {
                    /***********************************************************************************
                     * Set "Discarded" to be "true", so when "FirstLayoutDone" function is called,
                     * we can do a clear up.
                     ***********************************************************************************/
                    Discarded = true;
                    return false;
                }
            }

            if (!Hidden)
            {
                return true;
            }

            /***********************************************************************************
             * 1. Remove "ID" from "m_lsUnCreatedToolBarItemLayouts"
             ***********************************************************************************/
            ResourcesManager.RemoveUnCreatedToolBarInfo(ID);

            /***********************************************************************************
             * 1. Update menu visibility. We have to set "Visibilyt" to "true" here, otherwise
             *    "UpdateFromSettings" will return "false", cause the menu won't be put into
             *    the container.
             ***********************************************************************************/
            Hidden = false;

            /***********************************************************************************
             * 1. Update "Hidden" value for related "MSSettings"
             ***********************************************************************************/
            if (bShowImmediately)
            {
                if (TallaTorDockingManager.MDIParent.Settings.GetMenuSettingsByID(ID, ref m_MenuSettings))
                {
                    m_MenuSettings.Hidden = false;
                }
            }

            /***********************************************************************************
             * 1. Load Settings
             *
             * NOTE: The menu no longer be hibernated after calling "LoadSettings" function. 
             ***********************************************************************************/
            if (LoadSettings(bShowImmediately) == false)
            {
                return false;
            }

            /***********************************************************************************
             * 1. Set "Closing" to "false", so "SyronixMDIFrame" is able to select a new openning
             *    menu as the active one. 
             ***********************************************************************************/
            Closing = false;

            /***********************************************************************************
             * 1. If the menu is able to stay in hibernate state, then we remove it from
             *    "m_lsInvisibleMenus".
             *    
             * NOTE: 
             * 
             * a. This "if" condition help us to detect situation when hibernate state has been 
             *    cancelled by user.
             * 
             * b. It is impossible for us to shut down a menu which can not stay in hibernate
             *    state.
             ***********************************************************************************/
            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                /***********************************************************************************
                * 1. Remove the menu from "InvisibleFlexMenus", and "HibernantFlexMenus"
                 ***********************************************************************************/
                TallaTorDockingManager.RemoveInvisibleMenuByID(ID);
                TallaTorDockingManager.RemoveHibernantMenuByID(ID);
            }

            // DoFirstLayoutInit requires SettingsLoaded, so this must come before the call below.
            SettingsLoaded = true;

            /***********************************************************************************
            * 1. Call "ReloadItems" to refresh items for the menu, so it will create a correct
            *    visible menu.
             ***********************************************************************************/
            ReloadItems();

            /***********************************************************************************
             * 1. When settings were loaded, do some clean up in "DoFirstLayoutInit" function.
             ***********************************************************************************/
            if (FirstLayoutDone == false)
            {
                DoFirstLayoutInit();
            }

            return true;
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Create menu layout settings.
         **************************************************************************************/
        internal virtual void CreateSettings()
        {
            if ((TallaTorDockingManager.MDIParent.Settings.GetMenuSettingsByID(ID, ref m_MenuSettings) == false)
                && (MenuSettings == null))
            {
                MenuSettings = new MSSettings();
                MenuSettings.ID = ID;

                TallaTorDockingManager.MDIParent.Settings.AddMenuSetting(ref m_MenuSettings);
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Save menu layout settings.
         **************************************************************************************/
        internal virtual void SaveSettings()
        {
            /***********************************************************************************
             * 1. Ignore in design mode
             ***********************************************************************************/
            if (DesignMode)
            {
                return;
            }

            /***********************************************************************************
             * 1. Ignore if menu is never loaded.
             ***********************************************************************************/
            if (FirstLayoutDone == false)
            {
                return;
            }

            /***********************************************************************************
             * Condition of saving settings:
             * 
             * 1. If this menu is able to be hibernated, and "MenuSettings" isn't "null".
             ***********************************************************************************/
            if ((ResourcesManager.IsObjectLayoutPersistent(ID) == false) || (MenuSettings == null))
            {
                return;
            }

            /***********************************************************************************
             * Save this menu
             ***********************************************************************************/
            UpdateItemsInfoForSettings(ref m_MenuSettings);

            MenuSettings.ID = ID;
            MenuSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
            MenuSettings.PID = ParentID;
            MenuSettings.Title = Text;
            MenuSettings.Hidden = Hidden;
            if (Hibernant == false)
            {
                MenuSettings.Loaded = true;
            }

            /***********************************************************************************
             * Save sub-menu
             ***********************************************************************************/
            foreach (UIElement element in Items as IEnumerable<UIElement>)
            {
                if (element is BaseDropDownButton)
                {
                    BaseDropDownButton menuItem = element as BaseDropDownButton;
                    if (menuItem.SubMenu != null)
                    {
                        menuItem.SubMenu.SaveSettings();
                    }
                }
            }
        }


        internal void RestoreDefaultSettings()
        {
            /***********************************************************************************
             * 1. Get second parameter for "LoadItems" function
             ***********************************************************************************/
            if (m_lsDefaultVisibleItemIDs == null)
            {
                return;
            }

            LoadItems(m_lsDefaultVisibleItemIDs);
            ReloadItems();

            /***********************************************************************************
             * 1. Restore default items settings of sub-menu
             ***********************************************************************************/
            foreach (UIElement element in Items as IEnumerable<UIElement>)
            {
                /***********************************************************************************
                 * 1. Get BaseDropButton
                 ***********************************************************************************/
                if (element is BaseDropDownButton == false)
                {
                    continue;
                }

                BaseDropDownButton menuItem = element as BaseDropDownButton;
                if (menuItem.SubMenu == null)
                {
                    continue;
                }

                /***********************************************************************************
                 * 1. Restore Items collection for sub-menu.
                 ***********************************************************************************/
                menuItem.SubMenu.RestoreDefaultSettings();
            }    /* foreach (UIElement element in Items as IEnumerable<UIElement>) */

            /***********************************************************************************
             * 1. Calculate the max item width and passed it to each button's width property
             ***********************************************************************************/
            Size buttonSize = MeasureSize();
            if (buttonSize.IsEmpty == false)
            {
                Width = buttonSize.Width;
                Height = buttonSize.Height;
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Save default items settings
         **************************************************************************************/
        internal virtual void SaveDefaultSettings()
        {
            /***********************************************************************************
             * 1. Default items settings shall not be saved in design mode, and if they are already
             *    saved.
             ***********************************************************************************/
            if (DesignMode || (m_lsDefaultVisibleItemIDs != null))
            {
                return;
            }

            /***********************************************************************************
             * 1. Get total item count
             ***********************************************************************************/
            int nItemCount = Items.Count();
            if (nItemCount == 0)
            {
                return;
            }

            /***********************************************************************************
             * Step1: Record the current visibility states of buttons in the Items property to 
             *        be the default settings.
             ***********************************************************************************/
            /***********************************************************************************
             * 1. Get all layouts in the "Items" property and record them into a list
             ***********************************************************************************/
            List<long> lsVisibleItems = new List<long>();
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item == null)
                {
                    continue;
                }

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    long nItemID = button.ID;

                    // Clones are stored by their original's ID, the same as in
                    // UpdateItemsInfoForSettings, so the default list and the saved list can be
                    // compared.
                    if (button.IsClonedItem)
                    {
                        nItemID = button.OriginalButton.ID;
                    }

                    lsVisibleItems.Add(nItemID);
                }
                else
                {
                    lsVisibleItems.Add(-1);
                }
            }

            /***********************************************************************************
             * 1. Put item into "LayoutInformation" structure
             ***********************************************************************************/
            if (lsVisibleItems.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[lsVisibleItems.Count];
                lsVisibleItems.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }


        protected bool UpdateFromSettings(bool bShowImmediately)
        {
            /***********************************************************************************
             * 1. Get the MenuSetting, we should not update the information of a Menu if no
             *    settings can be queried.
             ***********************************************************************************/
            if (MenuSettings == null)
            {
                return false;
            }

            CreatedByTallaTorSuite = MenuSettings.CreatedByTallaTorSuite;
            Text = MenuSettings.Title;

            /***********************************************************************************
             * 1. Update MenuVisiblity value.
             ***********************************************************************************/
            if (Hibernant == true)
            {
                // A hibernating menu being brought back is always shown, whatever Hidden value was
                // saved.
                Hidden = false;
            }
            else
            {
                Hidden = MenuSettings.Hidden;

                /***********************************************************************************
                 * 1. If a Menu is hidden, we need to remove it, and add it to the invisible item 
                 * pool.
                 ***********************************************************************************/
                if (Hidden)
                {
                    TallaTorDockingManager.RemoveMenu(this);
                    TallaTorDockingManager.AddInvisibleMenu(this);
                    return false;
                }
            }

            // The PID is looked up first as a panel and then as a document. If neither is found,
            // the menu stays unattached but true is still returned.
            if (MenuSettings.PID == -1)
            {
                TallaTorDockingManager.MDIParent.MainMenu = this;
            }
            else
            {
                /***********************************************************************************
                 * 1. Try to put menu into panel
                 ***********************************************************************************/
                FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
                if (panel != null)
                {
                    panel.MainMenu = this;
                }
                else
                {
                    /***********************************************************************************
                     * 1. Try to put menu into document
                     ***********************************************************************************/
                    FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
                    if (doc != null)
                    {
                        doc.MainMenu = this;
                    }
                }
            }

            return true;
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: Load menu layout settings.
         **************************************************************************************/
        internal virtual bool LoadSettings(bool bShowImmediately)
        {
            /***********************************************************************************
             * 1. In design mode, we shall not receive this all.
             ***********************************************************************************/
            if (DesignMode)
            {
                return true;
            }

            /***********************************************************************************
             * 1. If we can not find this menu in the "Menus", then we need to register it.
             ***********************************************************************************/
            if (TallaTorDockingManager.GetMenuIndex(this) == -1)
            {
                TallaTorDockingManager.AddMenu(this);
            }

            /***********************************************************************************
             * Condition of 'Load Settings':
             ***********************************************************************************/
            if (ResourcesManager.IsObjectLayoutPersistent(ID) == false)
            {
                return true;
            }

            /***********************************************************************************
             * 1. Record default items settings
             ***********************************************************************************/
            SaveDefaultSettings();

            /***********************************************************************************
             * Condition of 'Create Settings': this menu can not receive any information
             ***********************************************************************************/
            if (TallaTorDockingManager.MDIParent.Settings.GetMenuSettingsByID(ID, ref m_MenuSettings) == false)
            {
                /***********************************************************************************
                 * 1. Create a new Menu setting record
                 ***********************************************************************************/
                CreateSettings();
                return true;
            }

            /***********************************************************************************
             * Update items according to "MenuSettings.VIDs" for this menu
             ***********************************************************************************/
            LoadItems();

            /***********************************************************************************
             * 1. Update Title.
             ***********************************************************************************/
            Text = MenuSettings.Title;

            /***********************************************************************************
             * Condition of breath out:
             *
             * 1. This menu has been setup layout before.
             ***********************************************************************************/
            if ((MenuSettings.Loaded == false) || (MenuSettings == null))
            {
                return true;
            }

            return UpdateFromSettings(bShowImmediately);
        }


        protected bool LoadSettingsAsPanelMenu(bool bShowImmediately)
        {
            return true;
        }


        protected bool LoadSettingsAsDocumentMenu(bool bShowImmediately)
        {
            return true;
        }


        protected void LoadSettingsAsMDIWindowMenu()
        {
        }


        private void ReorderZIndex()
        {
            int i = 0;
            int nZIndexValue = 0;

            for (i = 0; i < Children.Count; i ++)
            {
                UIElement item = Children[i];

                if (item == null)
                {
                    continue;
                }

                // Z order from bottom to top: borders, then regular items, then the insert symbol,
                // then the scroll bars on top.
                if (item is Border)
                {
                    Panel.SetZIndex(item, nZIndexValue);
                    nZIndexValue ++;
                }
            }

            for (i = 0; i < Children.Count; i ++)
            {
                UIElement item = Children[i];

                if (item == null)
                {
                    continue;
                }

                if ((item is Border) || (item is ToolBarScrollBar) || (item == TorsaVoToolItemManager.InsertedItemSymbol))
                {
                    continue;
                }

                Panel.SetZIndex(item, nZIndexValue);
                nZIndexValue ++;
            }

            /***********************************************************************************
              * 1. Let symbol stay over other items, but these items which are in MaximizedBorder.
              ***********************************************************************************/
            if (DesignMode == false)
            {
                // The insert symbol is raised only while this menu hosts it.
                if (TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                {
                    Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nZIndexValue++);
                }
            }

            /***********************************************************************************
             * 1. Handle Scroll Bar
             ***********************************************************************************/
            for (i = 0; i < Children.Count; i++)
            {
                UIElement item = Children[i];

                if (item == null)
                {
                    continue;
                }

                if (item is ToolBarScrollBar)
                {
                    Panel.SetZIndex(item, nZIndexValue);
                    nZIndexValue ++;
                }
            }
        }


        /// <summary>
        /// Hit test.
        /// </summary>
        /// <param name="ptMousePosAtMDIFrame">点击测试的位置(该位置是基于MDIFrame的位置)</param>
        /// <returns>指示该容器的工具栏是否受到点击.</returns>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null)
            {
                return false;
            }

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
            {
                return false;
            }

            return rect.Contains(ptMousePosAtMDIFrame);
        }


        internal virtual bool HitTest()
        {
            if (TallaTorUtil.IsBoundsValid(this) == false)
            {
                return false;
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }


        internal void CloseSubMenu(BaseDropDownButton excludedItem)
        {
            FlexDropDownMenu subMenu = VisibleSubMenu;
            if (subMenu != null)
            {
                if ((excludedItem == null) || (excludedItem.VisibleSubMenu != subMenu))
                {
                    subMenu.Close(true);
                }
            }
        }


        internal bool ReLayoutMenuItems()
        {
            // The DuringLayout flag blocks re-entry. Refresh and Children.Add below can raise
            // layout and SizeChanged again while this method runs.
            if (DuringLayout)
            {
                /***********************************************************************************
                 * 1. If menu is during layout, then we need to stop, and set flag to indicate
                 *    that we need to layout after this phase.
                 ***********************************************************************************/
                return false;
            }

            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return false;
            }

            // This flag must be cleared at the end. Otherwise OnVisualChildrenChanged would go on
            // skipping its work, and later relayout calls would return at once.
            DuringLayout = true;

            double dItemGap = 0;

            /***********************************************************************************
             * Usable width
             ***********************************************************************************/
            double dAvailableWidth = Width + 2;
            double dMenuSize = MeasureSize().Width;

            /***********************************************************************************
            * 1. Filter offset, so it will be range from 0 to "dMenuSize - dAvailableWidth".
            * 
            * 2. 0 <= offset <= "dMenuSize - dAvailableWidth" 
            ***********************************************************************************/
            double dOffset = Math.Max(0, Math.Min(ScrollOffset, (dMenuSize - dAvailableWidth)));
            double dPosOffset = 0 - dOffset;

            /***********************************************************************************
            * 1. Check if "m_LeftScrollBar.Parent" is null, if so add it to this container.
            * 
            * 2. We need to show ScrollBar in container when container make itself smaller.
             ***********************************************************************************/
            if (dAvailableWidth < dMenuSize)
            {
                if (dOffset > 0)
                {
                    if (m_LeftScrollBar.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
                        Children.Add(m_LeftScrollBar);
                    }

                    m_LeftScrollBar.SetBounds(new Rect(0, 0, SystemInformation.ToolBarScrolBarThickness, Height));
                    dAvailableWidth -= SystemInformation.ToolBarScrolBarThickness;

                    // With the left scroll bar shown, the offset is shifted by the bar thickness
                    // so that the right-bar test below counts the space the left bar takes.
                    dOffset += SystemInformation.ToolBarScrolBarThickness;
                    dItemGap = SystemInformation.ToolBarScrolBarThickness;
                }
                else
                {
                    if (m_LeftScrollBar.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
                    }
                }

                if ((dAvailableWidth + dOffset) < dMenuSize)
                {
                    if (m_RightScrollBar.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
                        Children.Add(m_RightScrollBar);
                    }

                    m_RightScrollBar.SetBounds(new Rect(Width - SystemInformation.ToolBarScrolBarThickness, 0, 
                        SystemInformation.ToolBarScrolBarThickness, Height));
                    dAvailableWidth -= SystemInformation.ToolBarScrolBarThickness;
                }
                else
                {
                    if (m_RightScrollBar.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
                    }
                }
            }
            else
            {
                if (m_LeftScrollBar.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
                }

                if (m_RightScrollBar.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
                }
            
                /***********************************************************************************
                 * 1. When ScrollBar Hide, we shall return ItemSize
                 ***********************************************************************************/
                dPosOffset += dOffset;
            }

            /***********************************************************************************
             * 1.  Arrange the children
             ***********************************************************************************/
            int nMenuItemCount = Items.Count();
            int nMenuItemIndex = 0;

            double dMenuContainerWidthLeft = dAvailableWidth;
            double dMenuItemOffset = dPosOffset;

            for (nMenuItemIndex = 0; nMenuItemIndex < nMenuItemCount; nMenuItemIndex++)
            {
                FrameworkElement element = Items[nMenuItemIndex] as FrameworkElement;
                if (element == null)
                {
                    continue;
                }

                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;

                /***********************************************************************************
                 * 1. Skip items which should not be displayed.
                 ***********************************************************************************/
                if ((DesignMode == false) && (element.Visibility != Visibility.Visible))
                {
                    continue;
                }

                if (dMenuContainerWidthLeft <= 0)
                {   
                    TallaTorUtil.DisConnectFromParent(element);
                    continue;
                }

                if (element.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(element);
                    Children.Add(element);
                }

                double dItemWidth = element.Width;
                double dClipOffset = (dMenuItemOffset == -1) ? 0 : dMenuItemOffset;

                // The item lies wholly to the left of the visible start, past the left scroll bar
                // gap, so it is taken out of the tree. Example: gap 16, offset -40 and width 20
                // give 40+16 >= 20, so the item is dropped.
                if ((dClipOffset < dItemGap) && (Math.Abs(dClipOffset) + dItemGap >= dItemWidth))
                {
                    /***********************************************************************************
                    * 1. Dismiss items at started position and exceed the region of the container, 
                    *    but only when we are working at regular mode.
                     ***********************************************************************************/
                    TallaTorUtil.DisConnectFromParent(element);
                }
                else
                {
                    /***********************************************************************************
                     * 1. If menu item need to clip
                     * 
                     * NOTE: !!!  ---   Add already done what "ArrangeOverride" function supposed to
                     *                  do first, it will arrange its children by "Width" and "Height"
                     *                  properties. So if those properties are wrong, then the arrange
                     *                  can not do things correctly.
                     *                  
                     * Use "AvailableOfficeButtonArea", "ItemGap(ScrollBarWith)", and "Clip ratio" to 
                     * calculate the position.
                     ***********************************************************************************/
                    if (item != null)
                    {
                        if ((dMenuContainerWidthLeft < dItemWidth) && (dClipOffset < dItemGap))
                        {
                            item.ClipToBounds = true;
                            // The item is cut on both sides. The visible strip starts where the
                            // gap ends inside the item and is as wide as the room that is left.
                            item.VisibleArea = new Rect(dItemGap - dClipOffset, 0, dMenuContainerWidthLeft, item.Height);
                        }
                        else if (dMenuContainerWidthLeft < dItemWidth)
                        {
                            item.ClipToBounds = true;
                            item.VisibleArea = new Rect(0, 0, dMenuContainerWidthLeft, item.Height);
                        }
                        else if (dClipOffset < dItemGap)
                        {
                            item.ClipToBounds = true;
                            item.VisibleArea = new Rect(dItemGap - dClipOffset, 0, dItemWidth, item.Height);
                        }
                        else
                        {
                            item.ClipToBounds = false;
                            item.VisibleArea = Rect.Empty;
                        }

                        if ((item.VisibleArea.IsEmpty == false) && (item.VisibleArea.Width == 0))
                        {
                            TallaTorUtil.DisConnectFromParent(element);
                        }
                        else if (element.Parent != this)
                        {
                            TallaTorUtil.DisConnectFromParent(element);
                            Children.Add(element);
                        }
                    }

                    /***********************************************************************************
                     * 1. Update values
                     ***********************************************************************************/
                    if (dClipOffset < dItemGap)
                    {
                        // For an item cut on the left only its visible part uses up room. Example:
                        // gap 16, offset 4 and width 30 take away 30 + (4-16) = 18.
                        dMenuContainerWidthLeft -= (dItemWidth + (dClipOffset - dItemGap));
                    }
                    else
                    {
                        dMenuContainerWidthLeft -= dItemWidth;
                    }
                }

                dMenuItemOffset += dItemWidth;
            }    /* for (nMenuItemIndex = 0; nMenuItemIndex < nMenuItemCount; nMenuItemIndex ++) */

            DuringLayout = false;

            /***********************************************************************************
             * Re-arrange Menu
             ***********************************************************************************/
            Refresh();

            return true;
        }


        internal void CreateMouseHoverTimer(int nPeriod)
        {
            m_ptPreviousMousePos = Mouse.GetPosition(this);
                
            if (m_MouseHoverTimer != null)
            {
                // An existing timer is rescheduled and not replaced, so only one hover timer runs
                // at a time.
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }

            /***********************************************************************************
             * Periodic timer
             ***********************************************************************************/
            TimerCallback timerCallback = new TimerCallback(MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new Timer(timerCallback);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }


        internal void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }

            m_MouseHoverTimer.Change(-1, -1);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }


        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }

            // The timer fires on a thread-pool thread. The hover check is sent to the UI
            // dispatcher because it reads the mouse and the visual tree.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Action(() => DetectMouseHover(this))
                );
        }


        static internal void DetectMouseHover(FlexMenu menu)
        {
            menu.DetectMouseHover();
        }


        internal void DetectMouseHover()
        {
            Point ptAfterUpdateMousePos = Mouse.GetPosition(this);
            // A hover is counted only if the pointer has not moved since the last tick.
            if (m_ptPreviousMousePos == ptAfterUpdateMousePos)
            {
                MouseHover();
            }
            m_ptPreviousMousePos = ptAfterUpdateMousePos;
        }


        protected void MouseHover()
        {
            // The timer is stopped on the first hover, so each pointer rest shows the tooltip
            // once.
            DestroyMouseHoverTimer();

            if (Parent == null)
            {
                return;
            }

            // The tooltip is not shown while the left button is held down.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                PopupToolTip();
            }
        }


        /*******************************************************************************************
        * Summary:  popup tool tip if mouse is hovering on a button
        *******************************************************************************************/
        protected void PopupToolTip()
        {
            string szToolTipTitle = null;
            string szToolTipText = null;
            string szHelpContext = null;
            string szHelpFile = null;

            long nItemID = -1;
            ImageSource Icon = null;

            /***********************************************************************************
             * 1. Get parameters of tool tip 
             ***********************************************************************************/
            if (ShowToolTip)
            {
                UIElement item = HitTestItem();

                if ((item != null) && (item is FlexToolBarBaseButton))
                {
                    FlexToolBarBaseButton barButton = item as FlexToolBarBaseButton;
                    Icon = barButton.Icon;
                    szToolTipTitle = barButton.Text;
                    nItemID = barButton.ID;
                    szToolTipText = barButton.ToolTipText;
                    szHelpContext = barButton.HelpContext;
                    szHelpFile = barButton.HelpFile;
                }
            }

            // Items without tooltip text hide any tip that is showing.
            if (szToolTipText == null)
            {
                ToolTipControl.Hide();
                return;
            }

            /***********************************************************************************
             * 1. Prepare to pop up tool tip
             ***********************************************************************************/
            if ((ToolTipControl.ToolTipText != szToolTipText)
                || (ToolTipControl.ToolTipTitle != szToolTipTitle)
                || (ToolTipControl.HelpFile != szHelpFile)
                || (ToolTipControl.ItemID != nItemID)
                || (ToolTipControl.Parent == null))
            {
                Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

                ToolTipControl.ToolTipTitle = szToolTipTitle;
                ToolTipControl.HelpContext = szHelpContext;
                ToolTipControl.HelpFile = szHelpFile;
                ToolTipControl.Icon = Icon;
                ToolTipControl.ItemID = nItemID;
                ToolTipControl.Show(szToolTipText, ptMousePosAtMDIFrame);
            }
            else
            {
                ToolTipControl.StopHiding();
            }
        }


        internal void StopAllButtonAnimation()
        {
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBox = item as FlexToolBarTextBox;
                    textBox.StopAnimation();
                }
                else if (item is FlexToolBarSlider)
                {
                    FlexToolBarSlider textBox = item as FlexToolBarSlider;
                    textBox.StopAnimation();
                }
                else if (item is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBox = item as FlexToolBarComboBox;
                    comboBox.StopAnimation();
                }
                else if (item is FlexMenuItem)
                {
                    FlexMenuItem menuItem = item as FlexMenuItem;
                    if (menuItem.VisibleSubMenu != null)
                    {
                        menuItem.VisibleSubMenu.StopAllButtonAnimation();
                        menuItem.VisibleSubMenu.Close(true);
                    }
                }
            }
        }


        internal void ProcessKeyDown(KeyEventArgs e)
        {
            if (TallaTorDockingManager.ActiveDropDownMenu != null)
            {
                return;
            }

            if (TallaTorDockingManager.ActiveComboBox != null)
            {
                return;
            }

            if (TallaTorDockingManager.ActiveListBox != null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    // HitButton may be null when no item is hot, and the move methods then return
                    // without doing anything.
                    MoveSelectedLeft(HitButton);
                    break;

                case Key.Right:
                    MoveSelectedRight(HitButton);
                    break;

                case Key.Up:
                    return;

                case Key.Down:
                    return;

                default:
                    return;
            }

            e.Handled = true;
        }


        /***********************************************************************************
         * Summary: Called before the System.Windows.UIElement.KeyDown event occurs.
         ***********************************************************************************/
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode == false)
            {
                ProcessKeyDown(e);
            }

            base.OnKeyDown(e); 
        }


        internal void MoveSelectedLeft(FlexToolBarBaseButton hitButton)
        {
            if (hitButton == null)
            {
                return;
            }

            /***********************************************************************************
             * 1. Get the item count of this menu
             ***********************************************************************************/
            int nIndex = -1;
            int nCount = Items.Count();
            int i = 0;

            /***********************************************************************************
            * 1. Find the item index of the hit button
             ***********************************************************************************/
            for (i = 0; i < nCount; i ++)
            {
                UIElement element = Items[i];
                if (element is FlexToolBarBaseButton == false)
                {
                    continue;
                }

                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                if (item != hitButton)
                {
                    continue;
                }

                /***********************************************************************************
                * 1. Backward search first available item.
                 ***********************************************************************************/
                int nItemIndex = i - 1;
                // The search goes backward for the nearest visible, enabled button. If there is
                // none, it wraps to the far end, stopping before the current index.
                for (; nItemIndex >= 0; nItemIndex--)
                {
                    UIElement ctrl = Items[nItemIndex];
                    if (ctrl is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton btn = ctrl as FlexToolBarBaseButton;
                    if (btn.Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    if (btn.IsEnabled == false)
                    {
                        continue;
                    }

                    break;
                }

                /***********************************************************************************
                 * 1. Backward search  last available item.
                 ***********************************************************************************/
                if (nItemIndex == -1)
                {
                    // nItemIndex ends at i when no other button qualifies. The nextItem ==
                    // hitButton check below then stops the move.
                    nItemIndex = nCount - 1;
                    for (; nItemIndex > i; nItemIndex--)
                    {
                        UIElement ctrl = Items[nItemIndex];
                        if (ctrl is FlexToolBarBaseButton == false)
                        {
                            continue;
                        }

                        FlexToolBarBaseButton btn = ctrl as FlexToolBarBaseButton;
                        if (btn.Visibility != Visibility.Visible)
                        {
                            continue;
                        }

                        if (btn.IsEnabled == false)
                        {
                            continue;
                        }

                        break;
                    }
                }

                nIndex = nItemIndex;
                break;
            }    /* for (i = 0; i < nCount; i ++) */

            /***********************************************************************************
            * 1. If a valid item doesn't exist, then we need to jump out.
             ***********************************************************************************/
            if ((nIndex < 0) || (nIndex >= nCount))
            {
                return;
            }

            FlexToolBarBaseButton nextItem = Items[nIndex] as FlexToolBarBaseButton;

            /***********************************************************************************
            * 1. If no other item can receive attention, then we need to jump out.
             ***********************************************************************************/
            if (nextItem == hitButton)
            {
                return;
            }

            /***********************************************************************************
             * 1. Close sub-menu of hit item if it is a drop-down button.
             ***********************************************************************************/
            if (hitButton is BaseDropDownButton)
            {
                BaseDropDownButton hitDDButton = hitButton as BaseDropDownButton;
                hitDDButton.CloseSubMenu(false);
            }

            /***********************************************************************************
            * 1. Ensuere visible
             ***********************************************************************************/
            EnsureVisible(nextItem);

            /***********************************************************************************
             * 1. Move Mouse Cursor
             ***********************************************************************************/
            TallaTorUtil.MoveCursorToTheCenter(nextItem);

            hitButton.Hit = false;
            nextItem.Hit = true;

            TallaTorUtil.SetFocus(nextItem);

            if (nextItem is BaseDropDownButton)
            {
                BaseDropDownButton DDButton = nextItem as BaseDropDownButton;
                // Opening the next drop-down keeps a menu open while the arrow keys move across
                // top-level items.
                DDButton.ShowSubMenu();
            }
        }


        internal void MoveSelectedRight(FlexToolBarBaseButton hitButton)
        {
            if (hitButton == null)
            {
                return;
            }

            /***********************************************************************************
             * 1. Get the item count of this menu
             ***********************************************************************************/
            int nIndex = -1;
            int nCount = Items.Count();
            int i = 0;

            /***********************************************************************************
            * 1. Find the item index of the hit button
             ***********************************************************************************/
            for (i = 0; i < nCount; i ++)
            {
                UIElement element = Items[i];
                if (element is FlexToolBarBaseButton == false)
                {
                    continue;
                }

                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                if (item != hitButton)
                {
                    continue;
                }

                /***********************************************************************************
                 * 1. Forward search  first available item.
                 ***********************************************************************************/
                int nItemIndex = i + 1;
                for (; nItemIndex < nCount; nItemIndex ++)
                {
                    UIElement ctrl = Items[nItemIndex];
                    if (ctrl is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton btn = ctrl as FlexToolBarBaseButton;
                    if (btn.Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    if (btn.IsEnabled == false)
                    {
                        continue;
                    }

                    break;
                }

                /***********************************************************************************
                * 1. Forward search from the beginning to the item.
                 ***********************************************************************************/
                if (nItemIndex == nCount)
                {
                    // This wraps forward from index 0. If nothing qualifies it stops at i, which
                    // leads to the same early return below.
                    nItemIndex = 0;
                    for (; nItemIndex < i; nItemIndex ++)
                    {
                        UIElement ctrl = Items[nItemIndex];
                        if (ctrl is FlexToolBarBaseButton == false)
                        {
                            continue;
                        }

                        FlexToolBarBaseButton btn = ctrl as FlexToolBarBaseButton;
                        if (btn.Visibility != Visibility.Visible)
                        {
                            continue;
                        }

                        if (btn.IsEnabled == false)
                        {
                            continue;
                        }

                        break;
                    }
                }

                nIndex = nItemIndex;
                break;
            }    /* for (i = 0; i < nCount; i ++) */

            /***********************************************************************************
            * 1. If a valid item doesn't exist, then we need to jump out.
             ***********************************************************************************/
            if ((nIndex >= nCount) || (nIndex < 0))
            {
                return;
            }

            FlexToolBarBaseButton nextItem = Items[nIndex] as FlexToolBarBaseButton;

            /***********************************************************************************
            * 1. If no other item can receive attention, then we need to jump out.
             ***********************************************************************************/
            if (nextItem == hitButton)
            {
                return;
            }

            /***********************************************************************************
             * 1. Close sub-menu of hit item if it is a drop-down button.
             ***********************************************************************************/
            if (hitButton is BaseDropDownButton)
            {
                BaseDropDownButton hitDDButton = hitButton as BaseDropDownButton;
                hitDDButton.CloseSubMenu(false);
            }

            /***********************************************************************************
            * 1. Ensuere visible
             ***********************************************************************************/
            EnsureVisible(nextItem);

            /***********************************************************************************
             * 1. Move Mouse Cursor
             ***********************************************************************************/
            TallaTorUtil.MoveCursorToTheCenter(nextItem);

            hitButton.Hit = false;
            nextItem.Hit = true;

            TallaTorUtil.SetFocus(nextItem);

            if (nextItem is BaseDropDownButton)
            {
                BaseDropDownButton DDButton = nextItem as BaseDropDownButton;
                DDButton.ShowSubMenu();
            }
        }


        /**************************************************************************************
         * Summary:  Scroll the menu so the given button becomes visible
         **************************************************************************************/
        public void EnsureVisible(FlexToolBarBaseButton visibleButton)
        {
            if (visibleButton == null)
            {
                return;
            }

            /***********************************************************************************
             * 1. If toolButton has no parent, then we thought it is a room climber. So we need
             *    to jump out here.
             ***********************************************************************************/
            if (visibleButton.Parent != null)
            {
                // A button in the tree with an empty VisibleArea is not clipped, so it is already
                // fully visible.
                if (visibleButton.VisibleArea.IsEmpty)
                {
                    return;
                }
            }

            /***********************************************************************************
             * 1. Get the index of "visibleButton" in "Items" collection.
             ***********************************************************************************/
            int nIndex = Items.IndexOf(visibleButton);
            if (nIndex == -1)
            {
                return;
            }

            /***********************************************************************************
             * 1. Get the index of the first visible button in "Items" collection.
             ***********************************************************************************/
            int nIndexOfFirstVisibleButton = FirstVisibleButtonIndex;
            if (nIndexOfFirstVisibleButton == -1)
            {
                return;
            }

            /***********************************************************************************
             * Cases:
             *
             * 1. If the index of "visibleButton" is larger than the index of first visible
             *    button in container, then we need to increase the value of "ScrollOffset".
             ***********************************************************************************/
            if (nIndex > nIndexOfFirstVisibleButton)
            {
                /***********************************************************************************
                 * 1. Get the value of current "ScrollOffset", but adjust the value to be with
                 *    in valid range.
                 ***********************************************************************************/           
                int nLastVisibleItemIndex = LastVisibleButtonIndex;
                double dOffsetX = 0;

                // This scrolls right by the widths of the items from just after the last fully
                // visible one up to the target, so the target ends at the right edge.
                for (int i = nLastVisibleItemIndex + 1; i <= nIndex; i++)
                {
                    FlexToolBarBaseButton theButton = Items[i] as FlexToolBarBaseButton;
                    if (theButton == null)
                    {
                        // A separator or other item moves the row by its own width, as in
                        // ReLayoutMenuItems, which skips it while hidden.
                        FrameworkElement element = Items[i] as FrameworkElement;
                        dOffsetX += (element.Visibility == Visibility.Visible) ? element.Width : 0;
                        continue;
                    }
                    Size size = theButton.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
                    dOffsetX += size.Width;
                }

                /***********************************************************************************
                 * 1. Update value
                 ***********************************************************************************/
                ScrollOffset += dOffsetX;
                ReLayoutMenuItems();
                return;
            }

            /***********************************************************************************
             * Cases:
             *
             * 1. If the index of "visibleButton" is smaller than the index of first visible
             *    button in container(here it can only be zero), then we need to decrease the 
             *    value of "ScrollOffset".
             ***********************************************************************************/
            if (nIndex < nIndexOfFirstVisibleButton)
            {
                /***********************************************************************************
                 * 1. Get the value of current "ScrollOffset", but adjust the value to be with
                 *    in valid range.
                 ***********************************************************************************/           
                double dOffsetX = 0;

                // This scrolls left by the widths of the items before the first fully visible one,
                // down to the target.
                for (int i = nIndexOfFirstVisibleButton - 1; i >= nIndex; i--)
                {
                    FlexToolBarBaseButton theButton = Items[i] as FlexToolBarBaseButton;
                    if (theButton == null)
                    {
                        // A separator or other item moves the row by its own width, as in
                        // ReLayoutMenuItems, which skips it while hidden.
                        FrameworkElement element = Items[i] as FrameworkElement;
                        dOffsetX += (element.Visibility == Visibility.Visible) ? element.Width : 0;
                        continue;
                    }
                    Size size = theButton.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
                    dOffsetX += size.Width;
                }

                /***********************************************************************************
                 * 1. Update value
                 ***********************************************************************************/
                ScrollOffset -= dOffsetX;
                ReLayoutMenuItems();
            }
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: 
         * 
         * 1. Need to load items before we can search them.
         *
         * 2. If the toolbar was load from "RegLayout", then it won't be created by designer.
         **************************************************************************************/
        internal void Search(String csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            /***********************************************************************************
             * 1. Search in buttons
             ***********************************************************************************/
            foreach (UIElement element in m_lsItems as IEnumerable<UIElement>)
            {
                /***********************************************************************************
                 * 1. Across all UIElement, we are interested in "FlexToolBarBaseButton"
                 ***********************************************************************************/
                if (element is FlexToolBarBaseButton == false)
                {
                    continue;
                }

                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                button.Search(csSearchContent, ref lsFoundResults);
            }    /* foreach (UIElement UIItem in Items) */

            /***********************************************************************************
             * 1. Add route guidance for the founded items
             ***********************************************************************************/
            String csRoute = "Menu ( " + Text + " )";
            foreach (SearchItemInfo info in lsFoundResults)
            {
                /***********************************************************************************
                 * 1. Account position for route "Route".
                 ***********************************************************************************/
                info.Insert(0, csRoute);
            }    /* foreach (String res in lsFoundResults) */
        }


        /***********************************************************************************
        * Summary: Width Changed Event
        ***********************************************************************************/
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexMenu)) return;
            FlexMenu FlexMenu = sender as FlexMenu;
            FlexMenu.WidthChangedEvent();
        }
        protected virtual void WidthChangedEvent()
        {
            if (!DesignMode) return;
            if (m_rectBounds.IsEmpty || double.IsNaN(Width)) return;
            m_rectBounds.Width = Width;
        }

        /***********************************************************************************
        * Summary: Height Changed Event
        ***********************************************************************************/
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexMenu)) return;
            FlexMenu FlexMenu = sender as FlexMenu;
            FlexMenu.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            if (!DesignMode) return;
            if (m_rectBounds.IsEmpty || double.IsNaN(Height)) return;
            m_rectBounds.Height = Height;
        }

        
        /***********************************************************************************
        * Summary: Item Visibility Changed event
        ***********************************************************************************/
        protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (!IsInitialized) return;
            if (DuringReloadItems) return;

            ReloadItems();

            /***********************************************************************************
             * Refresh MDI frame, because some objects may float above it.
             ***********************************************************************************/
            if (ParentContainer == null)
            {
                return;
            }

            if (ParentContainer is SyronixMDIFrame)
            {
                SyronixMDIFrame mdiFrame = ParentContainer as SyronixMDIFrame;
                mdiFrame.Refresh();
            }
            else if (ParentContainer is FloatingPanel)
            {
                FloatingPanel floatingPanel = ParentContainer as FloatingPanel;
                floatingPanel.Refresh();
            }
            else if (ParentContainer is FlexPanel)
            {
                FlexPanel flexPanel = ParentContainer as FlexPanel;
                flexPanel.Refresh();
            }
            else if (ParentContainer is FlexDocument)
            {
                FlexDocument flexDocument = ParentContainer as FlexDocument;
                flexDocument.Refresh();
            }

            ReLayoutMenuItems();
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: 
         * 
         * We shall try to be as accurate as possible, only allow dragging an item from the 
         * container when user is trying to drag it out.
         * 
         * There is a "Bug" here:  Menu container can be dragged, but it is not right thing. 
         * We are not supposed to drag menu container, because we wanted to drag an item.
         **************************************************************************************/
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If "CustomizationMode", property is true.
             * 
             * 2. If left button is pressed.
             * 
             * 3. If some container has been hit.
             ***********************************************************************************/
            if (TorsaVoToolItemManager.CustomizationMode == false
                || e.LeftButton != MouseButtonState.Pressed 
                || (HitItem == null))
            {
                return false;
            }

            /***********************************************************************************
            * Here we will check fall conditions:
            * 
            * 1. If no valid mouse position at MDI frame cooridinate was recorded, we shall
            *    jump out.
             ***********************************************************************************/
            Point ptMousePosAtMDIFrame = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bInvalidPos = MyUtil.IsPointInvalid(ptMousePosAtMDIFrame);
            if (bInvalidPos)
            {
                return false;
            }

            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If cursor is moved enough distance from "LeftButtonDownCursorPosition", then 
             *    that means drag can be started.
             ***********************************************************************************/
            Point ptCurrMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            double dxDiff = Math.Abs(ptCurrMousePos.X - ptMousePosAtMDIFrame.X);
            double dyDiff = Math.Abs(ptCurrMousePos.Y - ptMousePosAtMDIFrame.Y);

            /***********************************************************************************
             * 1. Check drag gesture
             ***********************************************************************************/
            if (dxDiff >= 5 || dyDiff >= 5)
            {
                return true;
            }

            return false;
        }


        /***********************************************************************************
         * Summary: Update the position of the inserted item symbol
         ***********************************************************************************/
        private void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            double nCenterOfSymbolX = double.NaN;
            double nCenterOfSymbolY = double.NaN;

            /***********************************************************************************
             * 1. If "hitItem" is null, that means we haven't hit any items, then we shall hit 
             *    the parent and will draw a vertical line at the left side (start position) 
             *    of the parent.
             ***********************************************************************************/
            if (hitItem == null)
            {
                Rect boundsOfContainer = BoundsAtMDIFrame;
                TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = boundsOfContainer.Width;

                nCenterOfSymbolX = boundsOfContainer.Left + boundsOfContainer.Width / 2;
                nCenterOfSymbolY = boundsOfContainer.Top + (boundsOfContainer.Height / 2);
            }
            else
            {
                Point ptMousePoint = TallaTorUtil.ConvertPointToScreenCoord(
                    TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame
                    );
                Point ptMousePos = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePoint);

                Rect rcBoundsAtMDIFrame = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
                if (rcBoundsAtMDIFrame.IsEmpty)
                {
                    return;
                }

                TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rcBoundsAtMDIFrame.Height;
                TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

                nCenterOfSymbolY = rcBoundsAtMDIFrame.Top + (rcBoundsAtMDIFrame.Height / 2);

                // The symbol sits on the hit item's left or right edge, whichever half the pointer
                // is in, the same rule as GetInsertIndex.
                if (ptMousePos.X <= (rcBoundsAtMDIFrame.Width / 2))
                {
                    nCenterOfSymbolX = rcBoundsAtMDIFrame.Left;
                }
                else
                {
                    nCenterOfSymbolX = rcBoundsAtMDIFrame.Right;
                }
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = 
                new Point(nCenterOfSymbolX, nCenterOfSymbolY);
        }


        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: 
         * 
         * Update "MenuSettings.VIDs" value based on buttons in "Items", or "lsDefaultMenuIDs"
         * value when "TorsaVoToolItemManager.Customizationable" is "false".
         * 
         * 1. If container is not marked as customizationable, then we need to update the related 
         *    layout settings for "MenuSettings.VIDs" by using default items settings which 
         *    are recorded in "SaveDefaultSettings" function.
         * 
         * 2. Otherwise, we need to update the related layout settings for "MenuSettings.VIDs"
         *    by using buttons in "Items" property.
         **************************************************************************************/
        internal void UpdateItemsInfoForSettings(ref MSSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            /***********************************************************************************
             * 1. If this menu is not able to be customized, then we will return default menu 
             *    items recorded in the beginning when the menu is loaded.
             ***********************************************************************************/
            if (TorsaVoToolItemManager.Customizationable == false)
            {
                // If customizing is not allowed, the saved list is always the defaults recorded at
                // load, whatever Items holds now.
                if ((m_lsDefaultVisibleItemIDs != null) && (m_lsDefaultVisibleItemIDs.Length > 0)) 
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

            /***********************************************************************************
             * 1. Get total item count, and if no item exists, we need to jump out.
             ***********************************************************************************/
            int itemCount = Items.Count();
            if (itemCount == 0)
            {
                settings.VIDs = null;
                return;
            }

            List<long> lsVisibleItems = new List<long>();
            foreach (UIElement item in Items as IEnumerable<UIElement>)
            {
                if (item == null)
                {
                    continue;
                }

                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    long nItemID = button.ID;

                    // A clone is saved under its original's ID, so the layout can be rebuilt from
                    // the original tool items.
                    if (button.IsClonedItem)
                    {
                        nItemID = button.OriginalButton.ID;
                    }

                    lsVisibleItems.Add(nItemID);
                }
                else
                {
                    lsVisibleItems.Add(-1);
                }
            }

            /***********************************************************************************
             * Put item into "LayoutInformation" structure
             ***********************************************************************************/
            if (lsVisibleItems.Count > 0)
            {
                settings.VIDs = new long[lsVisibleItems.Count];
                lsVisibleItems.CopyTo(settings.VIDs);
            }
            else
            {
                settings.VIDs = null;
            }
        }


        private FlexToolBarBaseButton GenerateItem(FlexToolBarBaseButton button)
        {
            FlexToolBarBaseButton oriButton = (button.OriginalButton == null) ? button : button.OriginalButton;

            // Plain, split and drop-down toolbar buttons are wrapped in a FlexMenuItem built from
            // the original. Other kinds are used as they are.
            if ((oriButton is FlexToolBarSplitButton) || (oriButton is FlexToolBarDropDownButton)
                || (oriButton is FlexToolBarButton))
            {
                FlexMenuItem item = new FlexMenuItem(oriButton);
                return item;
            }

            return oriButton;            
        }


        private void MoveItem(int nIndex, FlexToolBarBaseButton button)
        {
            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If "button" isn't in Menu's item collection, we shall skip.
             * 
             * 2. If "nIndex" is not in valid range, we shall skip.
             ***********************************************************************************/
            if (Items.Contains(button) == false)
            {
                return;
            }

            // nIndex may equal Count, which means append at the end.
            if ((nIndex < 0) || (nIndex > Items.Count()))
            {
                return;
            }

            int nCurrentlyIndex = Items.IndexOf(button);
            // When the item moves toward the front, the target index is still right after the
            // remove.
            if (nCurrentlyIndex >= nIndex)
            {
                Items.Remove(button);
                Items.Insert(nIndex, button);
                return;
            }

            Items.Remove(button);
            // When the item moves toward the back, removing it first shifts later items down by
            // one. Example: moving from 1 to insert index 4 puts it at 3.
            Items.Insert(nIndex - 1, button);
        }


        internal void InsertItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null)
            {
                return;
            }

            /***********************************************************************************
             * 1. If Items contain item already, then we need to jump out
             ***********************************************************************************/
            if (Items.Contains(button))
            {
                return;
            }

            /***********************************************************************************
             * 1. Check range
             ***********************************************************************************/
            if ((nIndex < 0) || (nIndex > Items.Count()))
            {
                return;
            }

            FlexToolBarBaseButton item = TorsaVoToolItemManager.GetOriginalButton(button);
            FlexToolBarBaseButton genItem = GenerateItem(item); 

            FlexToolBarBaseButton newItem = null;
            // An original button that another container already owns, and that is not here, is
            // cloned. Otherwise this menu takes ownership of it.
            if ((item.Owner != null) && (button != item) && (item.Parent != this))
            {
                newItem = TorsaVoToolItemManager.CloneItem(genItem, false);
            }
            else
            {
                newItem = genItem;
                item.Owner = Items;
            }

            Items.Insert(nIndex, newItem);
        }


        internal void CopyItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null)
            {
                return;
            }

            if ((nIndex < 0) || (nIndex > Items.Count()))
            {
                return;
            }

            FlexToolBarBaseButton item = TorsaVoToolItemManager.GetOriginalButton(button);
            FlexToolBarBaseButton genItem = GenerateItem(item);

            FlexToolBarBaseButton newItem = null;
            // A copy clones whenever the original already has an owner elsewhere. An unowned
            // original is taken as is.
            if ((item.Owner != null) && (item.Parent != this))
            {
                newItem = TorsaVoToolItemManager.CloneItem(genItem, false);
            }
            else
            {
                newItem = genItem;
                item.Owner = Items;
            }
            
            Items.Insert(nIndex, newItem);    
        }


        internal void CreateItem(int nIndex, Object obj)
        {
            if (!(obj is TOOLCONTAINER_TYPEID))
            {
                return;
            }

            TOOLCONTAINER_TYPEID nID = (TOOLCONTAINER_TYPEID)obj;
            switch (nID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    break;

                default:
                    return;
            }

            /***********************************************************************************
             * Check range
             ***********************************************************************************/
            if ((nIndex < 0) || (nIndex > Items.Count()))
            {
                return;
            }

            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If user want us to create split or drop available ToolItem, we need to take
             *    the SubMenu type which is available in container, replaced with old types.
             ***********************************************************************************/
            if (nID == TOOLCONTAINER_TYPEID.DROPDOWNBUTTON || nID == TOOLCONTAINER_TYPEID. SPLITBUTTON)
            {
                // Drop-down and split containers are created as the SUBMENU type here.
                nID = TOOLCONTAINER_TYPEID.SUBMENU;
            }

            FlexBaseToolItem item = TorsaVoToolItemManager.CreateCustomizationContainer(nID);
            item.Visibility = Visibility.Visible;
            Items.Insert(nIndex, item);

            TorsaVoToolItemManager.SelectedItemDuringCustomization = item;
            if (item is BaseDropDownButton)
            {
                BaseDropDownButton dropButton = item as BaseDropDownButton;
                dropButton.ShowSubMenu();
            }
        }


        internal void DeleteItem(UIElement element, bool bMoveToOtherContainer)
        {
            if (Items.Contains(element) == false)
            {
                return;
            }

            if (element is BaseDropDownButton)
            {
                BaseDropDownButton menuItem = element as BaseDropDownButton;
                menuItem.CloseSubMenu(true);
            }

            Items.Remove(element);

            /***********************************************************************************
             * Here we will check fall conditions:
             * 
             * 1. If the user didn't specify that he or she is about to move this item to other
             *    container, then we shall dispose this item.
             ***********************************************************************************/
            if (element is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;

                // A clone belongs only to this menu, so it is unregistered and destroyed. An
                // original only loses its owner, and only if the item is not going to another
                // container.
                if (button.IsClonedItem)
                {
                    /***********************************************************************************
                    * 1. uncache item from the PubTool list
                     ***********************************************************************************/
                    TorsaVoToolItemManager.RemoveToolItem(button);

                    button.Destroy(false);
                    button = null;
                }
                else if (bMoveToOtherContainer == false)
                {
                    if (button.Owner == Items)
                    {
                        button.Owner = null;
                    }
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


        protected void LoadItems(Int64[] lsItemIDs)
        {
            DuringReloadItems = true;

            FlexCollection<UIElement> lsItems = new FlexCollection<UIElement>();       

            if (lsItemIDs != null)
            {
                /***********************************************************************************
                 * Add save button into sequence
                 ***********************************************************************************/
                foreach (Int64 layout in lsItemIDs)
                {
                    // Each saved ID is matched to an existing item first. The match is taken out
                    // of Items, so whatever is left afterwards is what the layout no longer lists.
                    int nItemIndex = FindItemByID(layout);

                    /***********************************************************************************
                     * If we can find item in "Items", we need to use it. Otherwise, we need to check
                     * if item is "FlexSeparator", or "Pub" item, otherwise we will skip it.
                     ***********************************************************************************/
                    if (nItemIndex == -1)
                    {
                        // An ID of -1 stands for a separator, the same value
                        // UpdateItemsInfoForSettings writes for items that are not buttons.
                        if (layout == -1)
                        {
                            FlexSeparator sep = new FlexSeparator();
                            lsItems.Add(sep);
                            continue;
                        }

                        FlexToolBarBaseButton pubTool;
                        if (TorsaVoToolItemManager.GetToolItem(layout, out pubTool))
                        {
                            FlexToolBarBaseButton genItem = GenerateItem(pubTool);
                            // A tool item that already sits in another container is cloned, so one
                            // element never has two visual parents.
                            if ((genItem.Owner != null) && (genItem.Parent != this))
                            {
                                genItem = TorsaVoToolItemManager.CloneItem(genItem, true);                             
                            }
                            genItem.Owner = Items;

                            lsItems.Add(genItem);
                        }
                    }
                    else
                    {
                        lsItems.Add(Items[nItemIndex]);
                        Items.RemoveAt(nItemIndex);
                    }
                }
            }

            /***********************************************************************************
             * 1. If "lsItems" doesn't contain a cloned button, then we need to destroy that
             *    cloned button.
             ***********************************************************************************/
            int nIndex = 0;
            // Clones left in Items are not named in the layout and are destroyed. Originals left
            // over are simply dropped by the Clear below.
            for (nIndex = (Items.Count() - 1); nIndex >= 0; nIndex--)
            {
                FlexToolBarBaseButton item = Items[nIndex] as FlexToolBarBaseButton;
                if (item != null)
                {
                    if (item.IsClonedItem == true)
                    {
                        item.Destroy(true);
                        item = null;
                    }
                }
            }

            /***********************************************************************************
             * 1. Clear items then copy them back 
             ***********************************************************************************/
            Items.Clear();
            Items.AddRange(lsItems);
            lsItems.Clear();

            DuringReloadItems = false;
        }

        /**************************************************************************************
         * Summary: 
         * 
         * Parameters:
         * 
         * Return: 
         * 
         * Remark: 
         * 
         * Load up layout in "MenuSettings.VIDs" for the container.
         **************************************************************************************/
        protected virtual void LoadItems()
        {
            /***********************************************************************************
            * 1. Hit conditions
             ***********************************************************************************/
            if (MenuSettings == null)
            {
                return;
            }

            // Nothing is loaded when there is no saved list and the settings were never loaded. If
            // Loaded is true with a null list, the menu ends up empty.
            if (MenuSettings.VIDs == null && (MenuSettings.Loaded == false))
            {
                return;
            }

            LoadItems(MenuSettings.VIDs);
        }


        /***********************************************************************************
        * Summary: Button Changed Event
        ***********************************************************************************/
        protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            /***********************************************************************************
             * If Container has been discarded, then we need to jump out
             ***********************************************************************************/
            if (Discarded)
            {
                return;
            }

            /***********************************************************************************
            * 1. start "BeingReplaced" operation, because we shall not do some operations when
             *    "OldItem", or "NewItem" are removed from, or add to, the container.
             ***********************************************************************************/
            m_bDuringReplaceItem = true;
            int nIndex = -1;
            bool bOriginalItemHasParent = false;

            /***********************************************************************************
            * 1. If item is used by container, then we shall remove it.
             ***********************************************************************************/
            if ((e.OldItem != null) && (e.OldItem is FlexToolBarBaseButton))
            {
                FlexToolBarBaseButton oldItem = e.OldItem as FlexToolBarBaseButton;

                /***********************************************************************************
                * 1. Backup index value
                 ***********************************************************************************/
                nIndex = Items.IndexOf(oldItem);

                /***********************************************************************************
                 * 1. If container be disconnected from parent
                 ***********************************************************************************/
                bOriginalItemHasParent = (oldItem.Parent != null);
                // The position and tree link of the old item are noted, so the new item takes the
                // same slot and, if the old one was shown, is shown at once.
                if (bOriginalItemHasParent)
                {
                    TallaTorUtil.DisConnectFromParent(oldItem);
                }

                /***********************************************************************************
                * 1. remove button from container
                 ***********************************************************************************/
                Items.Remove(e.OldItem); 
            }

            /***********************************************************************************
            * 1. If item is command holder, then we need to take care of it and make container to
            *    refresh visual object.
             ***********************************************************************************/
            if ((e.NewItem != null) && (e.NewItem is FlexToolBarBaseButton))
            {
                FlexToolBarBaseButton newItem = e.NewItem as FlexToolBarBaseButton;

                /***********************************************************************************
                * 1. add the item to the old place
                 ***********************************************************************************/
                if (nIndex != -1)
                {
                    Items.Insert(nIndex, newItem);
                }

                /***********************************************************************************
                 * 1. Connect new item to parent if old item has parent
                 ***********************************************************************************/
                if (bOriginalItemHasParent)
                {
                    if (newItem.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(newItem);
                    }

                    if (newItem.Parent == null)
                    {
                        Children.Add(newItem);
                    }
                }
            }

            /***********************************************************************************
            * 1. end the operation
             ***********************************************************************************/
            m_bDuringReplaceItem = false;
        }


        /***********************************************************************************
        * Summary: Button Deleted Event
        ***********************************************************************************/
        protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            /***********************************************************************************
            * 1. If container from, refresh container.
             ***********************************************************************************/
            if ((e.ItemDeleted != null) && (e.ItemDeleted is FlexToolBarBaseButton))
            {
                FlexToolBarBaseButton itemDeleted = e.ItemDeleted as FlexToolBarBaseButton;
                Items.Remove(itemDeleted);
            }
        }


        internal void RefreshChildren()
        {
            foreach (UIElement element in Items as IEnumerable<UIElement>)
            {
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                    if (item.Parent != null)
                    {
                        item.Refresh();
                    }
                }
            }

            Refresh();
        }


        /***********************************************************************************
         * Define class properties.
         ***********************************************************************************/
        /// <summary>
        /// Gets a value indicating the design mode.
        /// </summary>
        /// <value>design mode</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }


        /// <summary>
        /// Gets or sets value specify the items.
        /// </summary>
        /// <value>the items.</value>
        [Bindable(true)]
        [Browsable(false)]
        public FlexCollection<UIElement> Items
        {
            get {return m_lsItems;}
            set {m_lsItems = value;}
        }


        /// <summary>
        /// Overrides the System.Windows.UIElement.Arrange(System.Windows.Rect)'
        /// method of a System.Windows.UIElement to make sure the bounds
        /// are also correct.
        /// </summary>
        /// <param name="finalRect">The final area within the parent that this object
        /// should use to arrange itself and its children.</param>
        public new void Arrange(Rect finalRect)
        {
            // The last arranged rectangle is stored because Bounds returns it in design mode.
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }


        /// <summary>
        /// Gets the bounds of this control in the owner window.
        /// </summary>
        public virtual Rect Bounds
        {
            get
            {
                /***********************************************************************************
                 * 1. In the design mode, TallaTor classes are not fully loaded. Therefore,
                 *    "VisualTreeHelper.GetOffset" function can not work correctly. In order to
                 *    return correct value, we need to return the Bounds information which is
                 *    calculated in "Arrange" function.
                 ***********************************************************************************/
                if (DesignMode && (TallaTorUtil.IsTallaTorClassType(Parent) == false))
                {
                    // In design mode, outside a TallaTor parent, the visual offset is not reliable,
                    // so the rectangle recorded by Arrange is used.
                    return m_rectBounds;
                }

                return TallaTorUtil.GetBounds(this);
            }
        }


        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }


        [Browsable(true)]
        [Category("Name")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Text
        {
            get
            {
                FlexMenuCustomizationSettings settings = null;
                String csText = null;

                // A title from the customization settings takes priority over m_csTitle.
                if (TorsaVoToolItemManager.GetFlexMenuCustomizationSettingByID(ID, ref settings) == true)
                {
                    csText = settings.Text;

                    if (csText != null)
                        return csText;
                }

                return m_csTitle;
            }
            set
            {
                if (m_csTitle == value)
                {
                    return;
                }
                m_csTitle = value;

                /***********************************************************************************
                 * 1. Update text value for settings
                 ***********************************************************************************/
                if (MenuSettings != null && FirstLayoutDone)
                {
                    MenuSettings.Title = value;
                }

                Refresh();
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal MSSettings MenuSettings
        {
            get { return m_MenuSettings; }
            set
            {
                m_MenuSettings = value;
                if (m_MenuSettings != null)
                {
                    m_MenuSettings.ID = ID;
                }
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Identity")]
        [Bindable(true)]
        [Browsable(true)]
        public virtual long ID
        {
            get { return m_nID; }
            set
            {
                /***********************************************************************************
                 * 1. If another menu already has the ID which is assigned to this menu, then 
                 *    current menu will be discarded.
                 * 
                 * A. If designer call this function, it needs to get correct "ID" value, otherwise
                 *    designer will not work correctly.
                 * 
                 * B. If during runtime system call this function, we shall set "Discarded" to
                 *    true, so the menu will be disposed. Current change will not affect anything
                 *    else.
                 ***********************************************************************************/
                FlexMenu menuHit = TallaTorDockingManager.GetMenuFromAllPlacesByID(value);
                // On an ID clash, a hibernating holder of the ID is destroyed. A live holder
                // stays, and this menu is marked discarded.
                if (menuHit != null && menuHit != this)
                {
                    if (menuHit.Hibernant)
                    {
                        menuHit.Destroy();
                        TallaTorDockingManager.RemoveHibernantMenuByID(value);
                        menuHit = null;
                        GC.Collect();
                    }
                    else
                    {
                        /***********************************************************************************
                         * Set "Discarded" to be "true", so when "FirstLayoutDone" function is called,
                         * we can do a clear up.
                         ***********************************************************************************/
                        Discarded = true;
                    }
                }

                m_nID = value;

                if (DesignMode)
                {
                    return;
                }

                /***********************************************************************************
                 * Here we need to check two things:
                 * 
                 * 1. If "m_ID" is an persistent value, then we can drag "FlexMenu" into it.
                 ***********************************************************************************/
                bool bHibernatable = ResourcesManager.IsObjectLayoutPersistent(ID);
                AllowDrop = bHibernatable;

                /***********************************************************************************
                 * 1. Update ID for related "MSSettings"
                 ***********************************************************************************/
                if (MenuSettings != null && FirstLayoutDone)
                {
                    MenuSettings.ID = value;
                }

                if (!DesignMode)
                {
                    /***********************************************************************************
                    * 1. update "m_FlexMenusCount"
                     ***********************************************************************************/
                    if (m_nID >= SystemManager.FlexParameters.NextFlexMenuID)
                    {
                        /***********************************************************************************
                        * 1. set the next available id for menu
                         ***********************************************************************************/
                        SystemManager.FlexParameters.SetNextFlexMenuID(m_nID + 1);
                    }
                    else 
                    {
                        /***********************************************************************************
                         * If user setup a wrong id for menu, then we raise system exception
                         ***********************************************************************************/
                        if (CreatedByTallaTorSuite == false)
                        {
                            // IDs below 1001 are reserved and rejected for user menus, but only
                            // when the ID is not above the next free ID.
                            if (ID < FlexConstants.m_nUserDefinedControlStartID)
                            {
                                String csException = "The assigned menu ID " + ID.ToString() + " is within the system reserved range ( 0 to "
                                                      + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\n" + "Please select other number as a menu ID!";
                                MessageBox.Show(csException, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                                
                                throw new System.Exception(csException);
                            }  
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the ID of the Panel in which a Menu is located.
        /// </summary>
        /// <value>The panel ID.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal Int64 ParentID
        {
            get { return m_nParentID; }
            set
            {
                m_nParentID = value;

                /***********************************************************************************
                 * 1. Update "ParentID" value for "MenuSettings"
                 ***********************************************************************************/
                if (MenuSettings != null && FirstLayoutDone)
                {
                    MenuSettings.PID = value;
                }
            }
        }


        [Browsable(false)]
        protected bool Discarded
        {
            get { return m_bDiscarded; }
            set { m_bDiscarded = value; }
        }


        /// <summary>
        /// This property shows if the layout of a FlexMenu has benn loaded.
        /// </summary>
        [Browsable(false)]
        internal bool FirstLayoutDone
        {
            get { return m_bFirstLayoutDone; }
            set { m_bFirstLayoutDone = value; }
        }


        /// <summary>
        /// Gets or sets the hibernant.
        /// </summary>
        /// <value>The hibernant.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal bool Hibernant
        {
            get { return m_bHibernant; }
            set 
            {
                m_bHibernant = value;

                /***********************************************************************************
                 * 1. If menu is no longer hibernant, register it as a regular menu
                 ***********************************************************************************/
                if (!m_bHibernant)
                {
                    TallaTorDockingManager.RemoveHibernantMenuByID(ID);
                    TallaTorDockingManager.AddMenu(this);
                }
            }
        }


        /// <summary>
        /// Get or set whether the Menu Bar is visible or not (hidden).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool Hidden
        {
            get { return m_bHidden; }
            set
            {
                m_bHidden = value;

                /***********************************************************************************
                 * 1. Update "Hidden" value for "MenuSettings"
                 ***********************************************************************************/
                if (MenuSettings != null && FirstLayoutDone)
                {
                    MenuSettings.Hidden = value;
                }
            }
        }

        
        /// <summary>
        /// Gets the menu settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <returns></returns>
        internal virtual bool GetSettings(ref MSSettings settings)
        {
            settings = MenuSettings;
            return MenuSettings != null;
        }


        /// <summary>
        /// Gets a Menu's Parent type.
        /// </summary>
        internal TOOLBAR_PARENT_TYPE ParentType
        {
            get
            {
                /***********************************************************************************
                 * When parent or parent's parent is null, we assume it is in MDIFrame.
                 ***********************************************************************************/
                if ((Parent == null) || !(Parent is Panel))
                {
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                }

                if (Parent is SyronixMDIFrame)
                {
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                }

                Panel parent = (Parent as Panel);
                if (parent.Parent == null)
                {
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                }

                if (parent.Parent is FlexPanel)
                {
                    return TOOLBAR_PARENT_TYPE.PANEL;
                }

                if (parent.Parent is FlexDocument)
                {
                    return TOOLBAR_PARENT_TYPE.DOCUMENT;
                }

                return TOOLBAR_PARENT_TYPE.MDIFRAME;
            }
        }


        /// <summary>
        /// Gets the parent container.
        /// </summary>
        /// <value>The parent container.</value>
        internal object ParentContainer
        {
            get
            {
                if ((Parent == null) || !(Parent is Panel))
                {
                    return null;
                }

                if (Parent is SyronixMDIFrame)
                {
                    return Parent;
                }

                Panel parent = (Parent as Panel);
                return parent.Parent;
            }
        }


        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>The container.</value>
        internal object Container
        {
            get
            {
                if ((Parent == null) || !(Parent is Panel))
                {
                    return Parent;
                }

                if (Parent is SyronixMDIFrame)
                {
                    return TallaTorDockingManager.MDIParent.MDIFrame;
                }

                Panel parent = (Parent as Panel);
                if (parent.Parent == null)
                {
                    return TallaTorDockingManager.MDIParent.MDIFrame;
                }

                return parent.Parent;
            }
        }
        

        /// <summary>
        /// When this property is true, it indicates that this menus is the focused menu.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal virtual bool IsFocused
        {
            get 
            {
                if (Parent == null)
                {
                    return false;
                }

                return m_bIsFocused; 
            }
            set 
            {
                if (Parent == null)
                {
                    return;
                }

                // Only a change to true defocuses the other menus. Setting the same value does
                // nothing.
                if (IsFocused == value)
                {
                    return;
                }
                
                m_bIsFocused = value;
                
                /***********************************************************************************
                 * 1. De-focus other menus
                 ***********************************************************************************/
                if (m_bIsFocused)
                {
                    TallaTorDockingManager.DeFocusOtherMenus(this);                  
                }

                Refresh();
            }
        }


        internal Size GetTitleArea()
        {
            Brush blackBrush = new SolidColorBrush(Colors.Black);
            Typeface typeface = new Typeface(SystemFonts.MenuFontFamily, FontStyles.Normal, 
                FontWeights.Regular, FontStretches.Normal);

            FormattedText formatedText = new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), 
                FlowDirection.LeftToRight, typeface, 14, blackBrush);

            formatedText.TextAlignment = TextAlignment.Left;
            formatedText.Trimming = TextTrimming.WordEllipsis;
            formatedText.MaxLineCount = 1;

            return new Size(formatedText.Width + 10, formatedText.Height + 10);            
        }


        /// <summary>
        /// Marks whether the layout of a FlexMenu been merged from a layout file.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool SettingsLoaded
        {
            get { return m_bSettingsLoaded; }
            set { m_bSettingsLoaded = value; }
        }
        protected bool m_bSettingsLoaded = false;


        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FlexMenu"/> is closing.
        /// </summary>
        /// <value><c>true</c> if closing; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        internal bool Closing
        {
            get { return m_bClosing; }
            set { m_bClosing = value; }
        }


        /// <summary>
        /// Gets the sub menu.
        /// </summary>
        /// <value>The sub menu.</value>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                /***********************************************************************************
                 * 1. Seek popup in children
                 ***********************************************************************************/
                int nCount = Children.Count;
                int i = 0;

                for (i = 0; i < nCount; i ++)
                {
                    UIElement element = Children[i];
                    if (element == null)
                    {
                        continue;
                    }

                    /***********************************************************************************
                    * 1. SubMenu belongs to FlexMenuItem
                     ***********************************************************************************/
                    if (element is FlexMenuItem)
                    {
                        FlexMenuItem item = element as FlexMenuItem;
                        FlexDropDownMenu subMenu = item.VisibleSubMenu;

                        if (subMenu != null)
                        {
                            return subMenu;
                        }
                    }
                }


                return null;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [during children changed].
        /// </summary>
        /// <value><c>true</c> if [during children changed]; otherwise, <c>false</c>.</value>
        internal bool DuringChildrenChanged
        {
            get { return m_bDuringChildrenChanged; }
            set { m_bDuringChildrenChanged = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [during reload items].
        /// </summary>
        /// <value><c>true</c> if [during reload items]; otherwise, <c>false</c>.</value>
        internal bool DuringReloadItems
        {
            get { return m_bDuringReloadItems; }
            set { m_bDuringReloadItems = value; }
        }


        /// <summary>
        /// Gets or sets the scroll offset.
        /// </summary>
        /// <value>The scroll offset.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal double ScrollOffset
        {
            get { return m_dScrollOffset; }
            set 
            {
                if (m_dScrollOffset == value)
                {
                    return;
                }
                m_dScrollOffset = value; 
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [during layout].
        /// </summary>
        /// <value><c>true</c> if [during layout]; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool DuringLayout
        {
            get { return m_bDuringLayout; }
            set { m_bDuringLayout = value; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [show tool tip].
        /// </summary>
        /// <value><c>true</c> if [show tool tip]; otherwise, <c>false</c>.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("ToolTip")]
        [Browsable(true)]
        public bool ShowToolTip
        {
            get { return m_bShowToolTip; }
            set { m_bShowToolTip = value; }
        }


        /// <summary>
        /// Gets or sets the tool tip control.
        /// </summary>
        /// <value>The tool tip control.</value>
        [Browsable(false)]
        private FlexToolTip ToolTipControl
        {
            get { return m_ToolTip; }
            set
            {
                m_ToolTip = value;
            }
        }


        /// <summary>
        /// Gets or sets text that appears as a ToolTip for this element. This is a
        /// dependency property.
        /// </summary>
        /// <value></value>
        /// <returns>The object to display as a ToolTip.</returns>
        [Localizability(LocalizationCategory.ToolTip)]
        [Browsable(false)]
        public object ToolTip
        {
            get
            {
                return null;
            }
            set
            {
                base.ToolTip = null;
            }
        }


        private UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedButton)
        {           
            foreach (UIElement UICtrl in Children)
            {
                if (UICtrl == excludedButton)
                {
                    continue;
                }

                if (UICtrl is FlexBaseToolItem)
                {
                    FlexBaseToolItem tool = UICtrl as FlexBaseToolItem;
                    if (tool.HitTest(ptMousePosAtMDIFrame))
                    {
                        return tool;
                    }
                }    /* if (UICtrl is FlexBaseToolItem) */
            }

            return null;
        }


        /// <summary>
        /// Test if a FlexMenu has currently been hit by the mouse.
        /// </summary>
        /// <returns></returns>
        internal UIElement HitTestItem()
        {
            /***********************************************************************************
             * Here we shall find out if sub-menu is still visible, if so, we shall skip
             * the hit test operation.
             ***********************************************************************************/
            if ((m_HitItem != null) && (m_HitItem is BaseDropDownButton))
            {
                BaseDropDownButton dropItem = m_HitItem as BaseDropDownButton;
                if (dropItem.HitTestDescendants())
                {
                    return m_HitItem;
                }
            }

            foreach (UIElement UICtrl in Items as IEnumerable<UIElement>)
            {
                if (UICtrl is FlexBaseToolItem)
                {
                    FlexBaseToolItem tool = UICtrl as FlexBaseToolItem;
                    if (tool.HitTest())
                    {
                        tool.Hit = true;
                        return tool;
                    }
                }    /* if (UICtrl is FlexBaseToolItem) */
            }


            return null;
        }


        protected UIElement HitItem
        {
            get { return m_HitItem; }
            set { m_HitItem = value; }
        }
        private UIElement m_HitItem = null;


        [Browsable(false)]
        public new System.Windows.Media.Geometry Clip
        {
            get { return base.Clip; }
            set { base.Clip = value; }
        }


        [Browsable(false)]
        public new bool Focusable
        {
            get { return base.Focusable; }
            set { base.Focusable = value; }
        }


        internal bool IsChild(System.Windows.DependencyObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            /***********************************************************************************
             * Here we will check visual children of menu button and child window of menu button
             * to see if obj is a CHILD of the popup
             ***********************************************************************************/
            foreach (UIElement element in Children)
            {
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                    if (item.IsChild(obj))
                    {
                        return true;
                    }
                }
            }

            return this.IsAncestorOf(obj);
        }


        [Browsable(false)]
        protected FlexToolBarBaseButton HitButton
        {
            get
            {
                /***********************************************************************************
                 * 1. Here we need to findout if there is any button in hit state or with submenu
                 *    visible.
                 ***********************************************************************************/
                foreach (UIElement element in Children)
                {
                    if (element is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton item = element as FlexToolBarBaseButton;

                        if (item.Hit)
                        {
                            return item;
                        }

                        /***********************************************************************************
                         * 1. If this item has visible submenu, then we think it has hit the item.
                         ***********************************************************************************/
                        if (item is BaseDropDownButton)
                        {
                            BaseDropDownButton dropItem = item as BaseDropDownButton;
                            if (dropItem.VisibleSubMenu != null)
                            {
                                return item;
                            }
                        }
                    }
                }

                return null;
            }
        }


        /// <summary>
        /// Gets the first visible menu item.
        /// </summary>
        /// <value>The first visible menu item.</value>
        internal int FirstVisibleButtonIndex
        {
            get
            {
                /***********************************************************************************
                 * 1. Get the item count of this menu
                 ***********************************************************************************/
                int nMenuItemCount = Items.Count();

                for (int nMenuItemIndex = 0; nMenuItemIndex < nMenuItemCount; nMenuItemIndex++)
                {
                    UIElement element = Items[nMenuItemIndex];
                    if (element is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                    
                    /***********************************************************************************
                     * 1. Button is visible if is not collcaped and has its parent.
                     ***********************************************************************************/
                    if (item.Parent != null)
                    {
                        // An empty VisibleArea means the item is not clipped. So this returns the
                        // first item that is fully shown, not one that is only partly shown.
                        if (item.VisibleArea.IsEmpty)
                        {
                            return nMenuItemIndex;
                        }
                    }
                }

                return -1;
            }
        }


        /// <summary>
        /// Gets the last visible menu item.
        /// </summary>
        /// <value>The last visible menu item.</value>
        internal int LastVisibleButtonIndex
        {
            get
            {
                /***********************************************************************************
                 * 1. Get the item count of this menu
                 ***********************************************************************************/
                int nMenuItemCount = Items.Count();

                for (int nMenuItemIndex = (nMenuItemCount - 1); nMenuItemIndex >= 0; nMenuItemIndex--)
                {
                    UIElement element = Items[nMenuItemIndex];
                    if (element is FlexToolBarBaseButton == false)
                    {
                        continue;
                    }

                    FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                    
                    /***********************************************************************************
                     * 1. Button is visible if is not collcaped and has its parent.
                     ***********************************************************************************/
                    if (item.Parent != null)
                    {
                        if (item.VisibleArea.IsEmpty)
                        {
                            return nMenuItemIndex;
                        }
                    }
                }

                return -1;
            }
        }


        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [Category("Layout")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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


        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        [Category("Layout")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
        /// Gets or sets a value indicating whether [created by TallaTor suite].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [created by TallaTor suite]; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool CreatedByTallaTorSuite
        {
            get { return m_bCreatedByTallaTorSuite; }
            set { m_bCreatedByTallaTorSuite = value; }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
        }


        /***********************************************************************************
         * Summary: Get the index at which a dropped item shall be inserted
         ***********************************************************************************/
        private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            if (hitItem == null)
            {
                return -1;
            }

            Point ptMousePoint = TallaTorUtil.ConvertPointToScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame
                );
            Point ptMousePos = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePoint);

            int nIndex = Items.IndexOf(hitItem);
            if (nIndex == -1)
            {
                return -1;
            }

            Rect rcBounds = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
            if (rcBounds.IsEmpty)
            {
                return -1;
            }

            /***********************************************************************************
            * insert index
             ***********************************************************************************/
            if (ptMousePos.X > (rcBounds.Width / 2))
            {
                nIndex ++;
            }

            return nIndex;
        }


        /***********************************************************************************
         * Summary: Check if the item can be dropped into the menu
         ***********************************************************************************/
        private bool CanItemBeDropped(FlexBaseToolItem item)
        {
            if (item == null)
            {
                return false;
            }

            /***********************************************************************************
             * NOTE: We have to assure every "ToolItem" can be added into a toolbar,
             *       otherwise when something is "DragOver" a toolbar, the toolbar
             *       can not 'switch' its effect, and also the 'dragging item' can not
             *       be 'replaced' by inserted symbol when it is moving over the toolbar.
             ***********************************************************************************/
            if ((item is FlexMenuItem) || (item is FlexToolBarButton)
                || (item is FlexToolBarComboBox) || (item is FlexToolBarSlider)
                || (item is FlexToolBarTextBox) || (item is FlexToolBarDropDownButton)
                || (item is FlexToolBarSplitButton))
            {
                return true;
            }

            return false;
        }


        /***********************************************************************************
         * Summary: Check if the item from the sub-container list box can be dropped
         ***********************************************************************************/
        private bool CanItemBeDropped_FromSubContainerListBox(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            /***********************************************************************************
             * 1. If "obj" is invalid, then return false.
             ***********************************************************************************/
            if (!(obj is TOOLCONTAINER_TYPEID))
            {
                return false;
            }

            /***********************************************************************************
             * 1. Know if item:  "TOOLCONTAINER_TYPEID" is a valid type.
             ***********************************************************************************/
            TOOLCONTAINER_TYPEID nID = (TOOLCONTAINER_TYPEID)obj;
            switch (nID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Gets or sets a value indicating whether [inside container previewer].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [inside container previewer]; otherwise, <c>false</c>.
        /// </value>
        internal bool InsideContainerPreviewer
        {
            get { return m_bInsideContainerPreviewer; }
            set { m_bInsideContainerPreviewer = value; }
        }


        protected int FindItemByID(long nID)
        {
            int nCount = Items.Count();

            for (int i = 0; i < nCount; i++)
            {
                UIElement element = Items[i];

                // A -1 ID matches the first separator, so saved separators reuse existing ones one
                // at a time.
                if ((nID == -1) && (element is FlexSeparator))
                {
                    return i;
                }

                if (element is FlexToolBarBaseButton == false)
                {
                    continue;
                }

                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                FlexToolBarBaseButton oriButton = TorsaVoToolItemManager.GetOriginalButton(item);

                if (oriButton.ID == nID)
                {
                    return i;
                }
            }
                        
            return -1;
        }


        private ToolBarScrollBar m_LeftScrollBar = null;
        private ToolBarScrollBar m_RightScrollBar = null;   
        private bool m_bDiscarded = false;
        private bool m_bFirstLayoutDone = false;
        private bool m_bHibernant = false;
        protected bool m_bIsFocused = false;
        private bool m_bClosing = false;
        private bool m_bDuringChildrenChanged = false;
        private bool m_bDuringReloadItems = false;
        private bool m_bDuringLayout = false;
        private bool m_bCreatedByTallaTorSuite = false;
        private bool m_bDuringReplaceItem = false;
        /// <summary>
        /// If item is in container previewer, then we shall not respond to some events.
        /// </summary>
        private bool m_bInsideContainerPreviewer = false;
        protected double m_dScrollOffset = 0;
        protected MSSettings m_MenuSettings = null;
        private FlexToolTip m_ToolTip = null;
        private System.Threading.Timer m_MouseHoverTimer = null;
        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord = new Point();
        private long[] m_lsDefaultVisibleItemIDs = null;
    }
}
