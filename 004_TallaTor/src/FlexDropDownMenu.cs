/*
 * Implements a popup drop-down menu panel that is hosted on the MDI frame. It keeps a logical item
 * list (Items) and mirrors the visible part of it into its visual Children, sizing itself from the
 * items and clamping its position inside the frame. ReloadItems and ReLayoutMenuItems keep
 * Children in step with Items, and ReLayoutMenuItems adds up and down scroll bars when the
 * measured height exceeds the allowed height, with ScrollOffset choosing which items stay attached
 * and how edge buttons are clipped. Show attaches the menu to the MDI parent and starts a timer
 * that steps AnimationStep to widen the clip and raise the opacity. Close detaches the menu, saves
 * its item-ID settings and restores the owning button. In customization mode the menu also handles
 * drag-and-drop to reorder, copy and create items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace TallaTor
{
    /// <summary>
    /// Hidden from the designer toolbox. The menu is created and owned by buttons or context-menu
    /// code rather than dropped directly onto a surface.
    /// </summary>
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    [ToolboxItem(false)]
    public class FlexDropDownMenu : Panel
    {
        /// <summary>
        /// Raised at the very end of Close, after the menu has been hidden and detached and its
        /// owner's decorator has been closed.
        /// </summary>
        public delegate void      CloseEventhandler(object sender, EventArgs e);
        public event CloseEventhandler Closed;

        /// <summary>
        /// Raised only through InvokeDescendantClickEvent, which wraps the clicked element in
        /// DescendantItemClickedEventArgs.
        /// </summary>
        public delegate void      DescendantItemClickedEventhandler(object sender, DescendantItemClickedEventArgs e);
        public event DescendantItemClickedEventhandler DescendantItemClicked;

        /// <summary>
        /// Persisted layout for this menu, looked up by the ID from GetIDAndTitle in the MDI
        /// parent's settings store. It stays null until LoadSettings or CreateSettings finds or
        /// registers an entry, and SaveSettings does nothing while it is null.
        /// </summary>
        protected   DropDownMenuSettings  m_Settings;

        /// <summary>
        /// The item currently under the pointer, as set by OnMouseMove from HitTestItem. It is
        /// cleared on mouse leave and read by AllowDrag and the customization selection logic.
        /// </summary>
        private     UIElement             m_HitItem;
       
        /// <summary>
        /// Single geometry shared by Clip and VisualClip. UpdateClipRegion replaces it on every
        /// animation step; null means no clipping.
        /// </summary>
        private     Geometry              m_Geometry;

        /// <summary>
        /// Both scroll bars and the shadow panel are built with the menu and are only attached to
        /// or detached from Children by ReLayoutMenuItems. Their Click and MouseEnter handlers are
        /// hooked and unhooked in OnVisualChildrenChanged as they come and go.
        /// </summary>
        private     ToolBarScrollBar      m_UpScrollBar    = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.UP);
        private     ToolBarScrollBar      m_DownScrollBar  = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.DOWN);
        private     ShaderPanel           m_ShaderPanel    = new ShaderPanel();

        /// <summary>
        /// Logical item order. Children can hold fewer items (scrolled-out or hidden ones are
        /// detached) plus the scroll bars, the shadow panel and the drag insertion symbol.
        /// </summary>
        private     FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();
        /// <summary>
        /// The side of its owner the menu opened on. UpdateClipRegion uses it to choose the edge
        /// from which the clip grows, CalculateLocation sets TOP or BOTTOM when it flips around a
        /// caption button, and RenderBackground joins the border to the owner only for BOTTOM.
        /// </summary>
        private     Position              m_nPosToOwner              = Position.BOTTOM;
        /// <summary>
        /// Requested top-left corner in MDI frame coordinates. NaN marks the menu as not placed,
        /// and in that state SetBounds collapses it to 0x0 instead of arranging it.
        /// </summary>
        protected   Point                 m_ptLocation     = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Pointer position at the last left-button press, in MDI frame coordinates. AllowDrag
        /// measures the drag threshold from it, and OnMouseMove invalidates it once a drag starts
        /// so that one press cannot start two drags.
        /// </summary>
        private     Point                 m_ptLeftButtonDownCursorPosAtMDIFrameCoord;

        private     bool                  m_bShowToolTip   = true;

        protected   bool                  m_bHasIcon;
        protected   bool                  m_bIsCheckable;

        private     bool                  m_bDesignMode;
        private     bool                  m_bLocationShifted;
        private     bool                  m_bDuringChildrenChanged;
        private     bool                  m_bDuringReloadItems;
        private     bool                  m_bDuringLayout;

        /// <summary>
        /// Gate between the timer thread and the UI thread. AnimationTimer_Elapsed clears it before
        /// queuing DoAnimation and the AnimationStep setter sets it again, so at most one animation
        /// step waits in the dispatcher. It starts true so the first tick can proceed.
        /// </summary>
        private     bool                  m_bAnimationCycleExecuted = true;
        protected   bool                  m_bIsFocused;
        /// <summary>
        /// Last sampled pointer position relative to the menu. It starts at NaN so the first move
        /// never equals it. DetectMouseHover treats an unchanged position between two samples as a
        /// hover.
        /// </summary>
        protected   Point                 m_ptPreviousMousePos      = new Point(double.NaN, double.NaN);
        private     bool                  m_bClickAtScrollBar;

        private     FrameworkElement      m_AssociatedElement;

        /// <summary>
        /// A System.Threading timer. Its callback runs on a pool thread, so AnimationTimer_Elapsed
        /// marshals the actual work to the MDI parent's dispatcher.
        /// </summary>
        private     Timer                 m_AnimationTimer;
        private     int                   m_nAnimationStep;
        /// <summary>
        /// Hover delay in milliseconds before a tooltip pops up. OnMouseMove divides it by 20,
        /// giving 25 ms, when the tooltip is already shown, so moving between items updates the
        /// tooltip quickly.
        /// </summary>
        private     int                   m_nHoverTimerInterval    = 500;
        /// <summary>
        /// Animation tick period in milliseconds, used as both the due time and the repeat period.
        /// </summary>
        private     int                   m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// Number of steps from closed to fully open. Resource_ThemeChanged reloads it from the
        /// system parameters.
        /// </summary>
        private     int                   m_nMaxAnimationSteps     = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Pixels scrolled per click on either scroll bar.
        /// </summary>
        private     double                m_dOffSetStep            = 25.0;
        /// <summary>
        /// Raw scroll position in pixels. The setters do not bound it; ArrangeOverride and
        /// ReLayoutMenuItems clamp the value they use to the range from 0 to the measured height
        /// minus the actual height.
        /// </summary>
        protected   double                m_dScrollOffset;

        /// <summary>
        /// Filled by MeasureSize as the tallest visible button plus 6, and read through LineHeight
        /// by layout, rendering and EnsureVisible.
        /// </summary>
        protected   double                m_dLineHeight;
        /// <summary>
        /// Filled by MeasureSize as the largest button icon size plus 6. It is the width of the
        /// check and icon columns drawn by RenderBackground.
        /// </summary>
        protected   double                m_dIconSize;

        private     Timer                 m_MouseHoverTimer;
        private     FlexToolTip           m_ToolTip;

        /// <summary>
        /// One-time snapshot of item IDs taken by SaveDefaultSettings, with -1 for each non-button
        /// item. RestoreDefaultSettings reloads from it, and UpdateItemsInfoForSettings stores it
        /// when customization is unavailable.
        /// </summary>
        private     long[]                m_lsDefaultVisibleItemIDs;
        /// <summary>
        /// Rectangle from the last call to this class's Arrange. Bounds returns it in design mode
        /// outside a TallaTor container, and the width and height callbacks keep its size in step
        /// in design mode.
        /// </summary>
        private     Rect                  m_rectBounds = Rect.Empty;

        /// <summary>
        /// Wires the size, enablement, item-list and theme handlers. Destroy removes each of them
        /// again.
        /// </summary>
        public FlexDropDownMenu()
        {
        	MathUtil.MyUtil.SetPointToInvalid(ref m_ptLocation);

            Focusable                                 = true;
            IsEnabled                                 = true;
            Background                                = new SolidColorBrush(Colors.Transparent);
            // Outside the designer a menu stays hidden until Show makes it visible.
            Visibility                                = DesignMode ? Visibility.Visible : Visibility.Hidden;

            IsEnabledChanged  += new DependencyPropertyChangedEventHandler(FlexDropDownMenu_IsEnabledChanged);
            SizeChanged       += new SizeChangedEventHandler(FlexDropDownMenu_SizeChanged);
            Items.CollectionChanged  += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            // ThemeChanged is reached through the type, so this subscription keeps the menu
            // referenced until Destroy removes the handler.
            ResourcesManager.ThemeChanged  += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }

        /// <summary>
        /// Overrides shared metadata once for the type. Width and Height changes and coercion are
        /// routed to virtual instance hooks, and MaxWidth and MaxHeight default to Double.MaxValue,
        /// so inherited limits do not cap the menu.
        /// </summary>
        static FlexDropDownMenu()
        {        	
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new FrameworkPropertyMetadata(typeof(FlexDropDownMenu)));
            FocusableProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new UIPropertyMetadata(true));
            WidthProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent), new CoerceValueCallback(CoerceWidth)));
            HeightProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent), new CoerceValueCallback(CoerceHeight)));
            ClipToBoundsProperty.OverrideMetadata(typeof(FlexDropDownMenu),                                 
                                 new FrameworkPropertyMetadata(false));
            MaxWidthProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
            MaxHeightProperty.OverrideMetadata(typeof(FlexDropDownMenu), 
                                 new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
        }
                       
        /// <summary>
        /// Tears the menu down: stops child animations and both timers, removes every handler added
        /// in the constructor and for the scroll bars, then empties Items and Children. It does
        /// nothing in design mode.
        /// </summary>
        internal virtual void Destroy()
        {
            if (DesignMode) return;

            StopAllButtonAnimation();
            DestroyAnimationTimer();
            DestroyMouseHoverTimer();

            IsEnabledChanged        -= new DependencyPropertyChangedEventHandler(FlexDropDownMenu_IsEnabledChanged);
            SizeChanged             -= new SizeChangedEventHandler(FlexDropDownMenu_SizeChanged);
            // The item-list handler is removed before Items.Clear below, so clearing the list does
            // not trigger UpdateItemsInfoForSettings and ReloadItems.
            Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            ResourcesManager.ThemeChanged  -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
            
            if (m_UpScrollBar != null)
            {
                m_UpScrollBar.Click      -= new ClickEventhandler(UpScrollBar_Click);
                m_UpScrollBar.MouseEnter -= new MouseEventHandler(UpScrollBar_MouseEnter);
            }
            if (m_DownScrollBar != null)
            {
                m_DownScrollBar.Click      -= new ClickEventhandler(DownScrollBar_Click);
                m_DownScrollBar.MouseEnter -= new MouseEventHandler(DownScrollBar_MouseEnter);
            }

            Items.Clear();
            Children.Clear();
        }

        /// <summary>
        /// A change of IsEnabled re-arranges the menu at its current bounds through Refresh.
        /// </summary>
        protected void FlexDropDownMenu_IsEnabledChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
        	Refresh();
        }

        /// <summary>
        /// True when the WPF designer reports design mode for this element, or when a caller forced
        /// it through the setter.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected bool DesignMode
        {
            set { m_bDesignMode = value; }

            get { return (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) || m_bDesignMode); }
        }

        /// <summary>
        /// Buttons and separators act as their own containers; anything else would need a wrapper.
        /// </summary>
        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {            
            return (item is BaseDropDownButton || item is FlexSeparator);
        }

        /// <summary>
        /// The element that opened this menu, such as a drop-down button, caption button or
        /// add/remove button. Close, rendering, the location logic and settings lookup all branch
        /// on its concrete type.
        /// </summary>
        internal FrameworkElement AssociatedElement
        {
            set 
            {
                // Assigning the same element again returns early, so the previous owner is not
                // refreshed for nothing.
                if (m_AssociatedElement == value) return;

                // The outgoing caption button is refreshed before the reference is replaced, so it
                // can redraw without this menu attached.
                if (AssociatedElement != null && AssociatedElement is MDICaptionButton)
                {
                    MDICaptionButton button = AssociatedElement as MDICaptionButton;                    
                    button.Refresh();
                }
                m_AssociatedElement = value;
            }
            get { return m_AssociatedElement; }
        }

        /// <summary>
        /// Fixed 2-pixel inset. Items are arranged starting at this offset, and MeasureSize adds it
        /// twice to both width and height.
        /// </summary>
        internal double BorderThickness 
        {
            get { return 2.0; }
        }

        public virtual Rect Bounds
        {
            get
            {
            	// In design mode, outside a TallaTor container, the rectangle recorded by the last
            	// Arrange is used.
            	if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
            	{
            		return m_rectBounds;
            	}
            	
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Bounds in MDI frame coordinates, which all pointer hit tests in this menu compare
        /// against.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get 
            {
				return TallaTorUtil.GetBoundsAtMDIFrame(this,DesignMode);
        	}
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        internal Point Location
        {
            // Setting a location repositions and resizes the menu immediately through SetBounds. A
            // NaN point collapses it to 0x0.
            set
            {
                m_ptLocation = value;
                
                SetBounds();
            }
            get { return m_ptLocation; }
        }

        /// <summary>
        /// Creates the custom tooltip at runtime and, if Items is still empty, seeds it from
        /// children declared in markup. It then sets the initial clip: none in the designer, and an
        /// empty rectangle at runtime so the menu stays invisible until the open animation widens
        /// it.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (!DesignMode)
            {
                if (ToolTipControl == null)
                {
                    ToolTipControl = new FlexToolTip();
                    ToolTipControl.Arrow = true;
                }
            }
        	
            // When Items already has content, the declared children are not appended again, which
            // would duplicate them.
            if (Items.Count()>0) return;
            
            int nCount = Children.Count;
            UIElement[] items = new UIElement[nCount];
            
            //不能用foreach来做，因为Collection改变了就会抛异常
            Children.CopyTo(items,0);
            Items.AddRange(items);

			// A zero-size clip at runtime; UpdateClipRegion replaces it as AnimationStep advances.
			m_Geometry = new RectangleGeometry(new Rect(0,0,0,0),0,0);
            if (DesignMode)
            {
                ClipToBounds   = false;
				VisualClip     = null;
                Clip           = null;
                
                // In the designer the menu is sized to its content right away, since it is never
                // shown through Show there.
                Size sz = MeasureSize();
                if (!sz.IsEmpty)
                {
	                Width          = sz.Width;
	                Height         = sz.Height;
                }
            }
            else
            {
				ClipToBounds   = true;
                Clip           = m_Geometry;
				VisualClip     = m_Geometry;
            }
        }

        /// <summary>
        /// Returning null in design mode disables layout clipping so the designer shows the whole
        /// menu, including the add-item strip.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {            
            if (!DesignMode) return base.GetLayoutClip(layoutSlotSize);

            return null;
        }
        
        /// <summary>
        /// Only the step count follows the theme; an animation already running uses the new count
        /// from its next step.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender,ThemeChangedEventArgs e)
        {        	
            m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        }
        
        /// <summary>
        /// Any size change reruns scroll-bar placement and item attachment, then recomputes the
        /// clip for the current animation step.
        /// </summary>
        protected void FlexDropDownMenu_SizeChanged(object sender,SizeChangedEventArgs e)
        {
            ReLayoutMenuItems();
            UpdateClipRegion();
        }

        /// <summary>
        /// Reacts to Children changes made outside this class's own reload. At runtime it gives new
        /// elements a default size and zero margin and hooks scroll bar events. Once initialized,
        /// it resizes the menu: to its content in the designer or previewer, or through SetBounds
        /// otherwise. It returns early during ReloadItems or layout, whose Children edits are
        /// intentional.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded,DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded,visualRemoved);
            
            if (DuringReloadItems) return;

            if (!DesignMode)
            {
	            if (visualAdded != null && visualAdded is FrameworkElement)
	            {
	                FrameworkElement elementAdded = visualAdded as FrameworkElement;
	                if (double.IsNaN(elementAdded.Width))  elementAdded.Width  = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
	                if (double.IsNaN(elementAdded.Height)) elementAdded.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;           
	                elementAdded.Margin = new Thickness(0);
	                
	                // Scroll bar handlers are attached when the bar joins Children and detached
	                // when it leaves, so repeated attach and detach by ReLayoutMenuItems never
	                // stacks duplicate handlers.
	                if (visualAdded == m_UpScrollBar)
	                {
	                	m_UpScrollBar.Click      += new ClickEventhandler(UpScrollBar_Click);
	                	m_UpScrollBar.MouseEnter += new MouseEventHandler(UpScrollBar_MouseEnter);
	                }
	                if (visualAdded == m_DownScrollBar)
	                {
	                	m_DownScrollBar.Click      += new ClickEventhandler(DownScrollBar_Click);
	                	m_DownScrollBar.MouseEnter += new MouseEventHandler(DownScrollBar_MouseEnter); 
	                }
	            }
	
	            if (visualRemoved != null && visualRemoved is FrameworkElement)
	            {
	                if (visualRemoved == m_UpScrollBar)
	                {
	                	m_UpScrollBar.Click      -= new ClickEventhandler(UpScrollBar_Click);
	                	m_UpScrollBar.MouseEnter -= new MouseEventHandler(UpScrollBar_MouseEnter);
	                }
	                if (visualRemoved == m_DownScrollBar)
	                {
	                	m_DownScrollBar.Click      -= new ClickEventhandler(DownScrollBar_Click);
	                	m_DownScrollBar.MouseEnter -= new MouseEventHandler(DownScrollBar_MouseEnter); 
	                }
	            }
            }
            
            // Before initialization only the re-entry flag is cleared; OnInitialized does the
            // first sizing.
            if (!IsInitialized)
            {
                DuringChildrenChanged = false;
                return;
            }
            
            if (DuringReloadItems || DuringLayout) return;

            if (!DesignMode)
            {
	            // A submenu whose owning button has not finished its own initialization ignores
	            // child changes, and is sized later once the button is ready.
	            if (Parent is BaseDropDownButton)
	            {
	            	BaseDropDownButton button = Parent as BaseDropDownButton;
	            	if (!button.DoneFlexInitialization) return;
	            }
            }
			
            // While this flag is set, Items_CollectionChanged ignores the Items rewrite below, so
            // ReloadItems is not triggered from inside a Children change.
            DuringChildrenChanged = true;

            if (DesignMode)
            {
                // Children is copied into an array first because Items is rebuilt from it in the
                // loop that follows.
                int nCount = Children.Count;
                UIElement[] children = new UIElement[nCount];            
                Children.CopyTo(children,0);
            
                Items.Clear();
                foreach (UIElement element in children)
                {
                    if (TallaTorUtil.IsElementToolItem(element))
                    {
                        Items.Add(element);
                    }
                }
            }
       
            // The designer and the container previewer size the menu to its content in place; a
            // live menu goes through SetBounds, which also clamps it to the MDI frame.
            if (DesignMode || InsideContainerPreviewer)
            {
            	Size size = MeasureSize();
            	if (!size.IsEmpty)
            	{
            		Width  = size.Width;
            		Height = size.Height;
            	}
            }
            else	
        	{
				SetBounds();
			}
        	
            DuringChildrenChanged = false;
        }

        /// <summary>
        /// Entering either scroll bar clears the Hit flag on every item, so HitButton and keyboard
        /// navigation stop treating an item as hovered while the pointer is on the bar.
        /// </summary>
        private void DownScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items)
            {
                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem baseItem = item as FlexBaseToolItem;
                    baseItem.Hit = false;
                }
            }
        }

        private void UpScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (UIElement item in Items)
            {
                if (item is FlexBaseToolItem)
                {
                    FlexBaseToolItem baseItem = item as FlexBaseToolItem;
                    baseItem.Hit = false;
                }
            }
        }

        /// <summary>
        /// Closes any open submenu first, because its anchor item is about to move. The offset then
        /// drops by 25 and is floored at 0; for example 10 becomes -15 and then 0, before the items
        /// are relaid.
        /// </summary>
        internal void UpScrollBar_Click(object sender, EventArgs e)
        {
			CloseSubMenu(null);
        	
            ScrollOffset -= m_dOffSetStep;
            ScrollOffset = Math.Max(0,ScrollOffset);
            ReLayoutMenuItems();
        }

        /// <summary>
        /// No upper bound is applied here. ReLayoutMenuItems uses the smaller of ScrollOffset and
        /// the measured height minus the height. For example, with measured 400, height 300 and
        /// offset 90, a click stores 115 but the layout scrolls by 100.
        /// </summary>
        internal void DownScrollBar_Click(object sender, EventArgs e)
        {
			CloseSubMenu(null);
        	
            ScrollOffset += m_dOffSetStep;
            ReLayoutMenuItems();
        }

        /// <summary>
        /// Runs when the menu is attached to or detached from a host. The first-arrange marker is
        /// cleared and the items' animations are stopped before the placement logic below.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (DesignMode) return;
            
            TallaTorUtil.SetPassInitialMeasure(this,false);
            StopAllButtonAnimation();
            // When the menu gets a new parent it is repositioned and asks for keyboard focus, which
            // a menu still hidden does not get; its opener gives it focus after Show. Otherwise
            // its animation and direction are reset.
            if (Parent != oldParent)            
            {
                // Accepting drops follows the manager's customization mode at the moment of
                // reattachment.
                AllowDrop = TorsaVoToolItemManager.CustomizationMode;
                
                SetBounds();
                    
                Keyboard.Focus(this);
            }
            else
            {
                // Returning to the same parent restarts the open animation from a fully clipped
                // state and resets the opening side to BOTTOM.
                AnimationStep = 0;
                PosToOwner = Position.BOTTOM;
            }
        }

        /// <summary>
        /// Keyboard navigation is turned off in customization mode, where items are dragged
        /// instead.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (!TorsaVoToolItemManager.CustomizationMode) ProcessKeyDown(e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Maps navigation keys onto the menu. Up and Back or Down and Tab move the hit button,
        /// Return clicks a hit drop-down button, and Escape asks the menu to close. Left and Right
        /// hand off to the owning toolbar button, or open the hit button's submenu. Keys that act
        /// are marked handled; every other key returns without setting Handled.
        /// </summary>
        internal void ProcessKeyDown(KeyEventArgs e)
        {
            FlexToolBarBaseButton button = HitButton;

            switch (e.Key)
            {
                case System.Windows.Input.Key.Left:
                    {
                        // Left only acts when this menu's owner is a toolbar button that can move
                        // its own selection.
                        if (AssociatedElement == null || !(AssociatedElement is FlexToolBarBaseButton)) break;

                        FlexToolBarBaseButton baseButton = AssociatedElement as FlexToolBarBaseButton;
                        baseButton.MoveSelectedLeft();
                        break;
                    }
                case System.Windows.Input.Key.Back:                
                case System.Windows.Input.Key.Up:
                    {
                        MoveSelectedUp();
                        break;
                    }
                case System.Windows.Input.Key.Right:
                    {
                        // Right first opens the submenu of a hit submenu button. Otherwise the
                        // selection moves right on the toolbar button that owns the root menu of
                        // this chain.
                        UIElement item = button;
                        if (item != null  && item is BaseDropDownButton)
                        {
                            BaseDropDownButton menuButton = item as BaseDropDownButton;
                            if (menuButton.IsSubMenu)
                            {
                                menuButton.ClickAtItem();
                                break;
                            }
                        }

                        FlexDropDownMenu dropDownMenu = RootDropDownMenu();
                        if (dropDownMenu.AssociatedElement == null || !(dropDownMenu.AssociatedElement is FlexToolBarBaseButton)) break;

                        FlexToolBarBaseButton menuBaseButton = dropDownMenu.AssociatedElement as FlexToolBarBaseButton;
                        menuBaseButton.MoveSelectedRight();

                        break;
                    }
                case System.Windows.Input.Key.Tab:
                case System.Windows.Input.Key.Down :
                    {
                        MoveSelectedDown();
                        break;
                    }
                case System.Windows.Input.Key.Return:
                    {
                        if (button == null || !(button is BaseDropDownButton)) break;

                        BaseDropDownButton menuButton = button as BaseDropDownButton;
                        menuButton.ClickAtItem();
                        break;
                    }
                case System.Windows.Input.Key.Escape:
                    {                      
                       	// Close(false) returns without closing while the pointer is still over the
                       	// menu, because it checks HitTest first.
                       	Close(false);

                        break;
                    }
                case System.Windows.Input.Key.LineFeed:
                case System.Windows.Input.Key.Clear :
                default: return;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Moves the hover selection to the previous enabled, visible button, wrapping from the top
        /// to the bottom. HitButton supplies the current position, the chosen button is scrolled
        /// into view, and the pointer is moved onto it, so the normal hover logic then highlights
        /// it.
        /// </summary>
        protected void MoveSelectedUp()
        {
            int nCount = Items.Count();
            if (nCount == 0) return;
            
            FlexToolBarBaseButton button = HitButton;
            FlexToolBarBaseButton nextVisible = null;
            // With nothing hit, -1 makes the first pass start at the last item.
            int nNextVisibleItemIndex = (button == null ? -1 : GetItemIndex(button));
            
            bool bJustLooped = false;
            
            // The outer loop runs at most twice, guarded by bJustLooped. The first pass scans
            // upward from the item above the current one. If it runs out at index 0, the second
            // pass wraps to the last index and scans upward again. For example, with five items,
            // the current one at 1 and a separator at 0, the first pass stops at the separator and
            // the second pass starts at item 4.
            while (nextVisible == null || (!nextVisible.IsEnabled || nextVisible.Visibility != Visibility.Visible))
            {
                if (nNextVisibleItemIndex  == -1)
                {
                    nNextVisibleItemIndex = nCount - 1;
                }
                else
                {
                    if (nNextVisibleItemIndex > 0)
                    {
                        nNextVisibleItemIndex--;
                    }
                    else
                    {
                        nNextVisibleItemIndex = nCount - 1;
                    }
                }
                
                nextVisible = Items[nNextVisibleItemIndex] as FlexToolBarBaseButton;

                // Inner scan: skips separators, disabled items and hidden items, moving toward
                // index 0 and stopping there without wrapping.
                while(nextVisible == null || !nextVisible.IsEnabled || nextVisible.Visibility != Visibility.Visible)
                {
                	if (nNextVisibleItemIndex > 0)
                	{
                		nNextVisibleItemIndex--;
                	}
                	else
                	{
                		break;
                	}
                	nextVisible = Items[nNextVisibleItemIndex] as FlexToolBarBaseButton;
                }
                if (bJustLooped) break;
                bJustLooped = true;
            }
            
            EnsureVisible(nextVisible);

            TallaTorUtil.MoveCursorToTheCenter(nextVisible);
        }

        /// <summary>
        /// Mirror of MoveSelectedUp: it selects the next enabled, visible button, wrapping from the
        /// last item to the first within at most two passes, then scrolls it into view and moves
        /// the pointer onto it.
        /// </summary>
        protected void MoveSelectedDown()
        {
            int nCount = Items.Count();
            if (nCount == 0)
            {
            	return;
            }
            
            FlexToolBarBaseButton button = HitButton;
            FlexToolBarBaseButton nextVisible = null;
            int nNextVisibleItemIndex = button == null ? -1 : GetItemIndex(button);
            
            bool bJustLooped = false;
          
            while (nextVisible == null || !nextVisible.IsEnabled || nextVisible.Visibility != Visibility.Visible)
            {
            	if (nNextVisibleItemIndex == -1)
            	{
            		// With nothing hit, the scan starts at the first item.
            		nNextVisibleItemIndex = 0;
            	}
            	else
            	{
            		if (nNextVisibleItemIndex == nCount - 1)
            		{
            			nNextVisibleItemIndex = 0;
            		}
            		else
            			nNextVisibleItemIndex++;
            	}
                nextVisible = Items[nNextVisibleItemIndex] as FlexToolBarBaseButton;
                
				// Inner scan toward the end of the list, stopping at the last index without
				// wrapping; the outer pass handles the wrap.
				while( nextVisible == null || !nextVisible.IsEnabled || nextVisible.Visibility != Visibility.Visible)
				{
					if (nNextVisibleItemIndex < nCount - 1)
					{
						nNextVisibleItemIndex++;
					}
					else
					{
						break;
					}
					nextVisible = Items[nNextVisibleItemIndex] as FlexToolBarBaseButton;
				}
				
                if (bJustLooped) break;
                bJustLooped = true;
            }

            EnsureVisible(nextVisible);

            TallaTorUtil.MoveCursorToTheCenter(nextVisible);
        }

        /// <summary>
        /// Sizes the menu to its content and places it inside the MDI frame. Detached or unplaced
        /// menus are collapsed to 0x0 and refreshed instead. A context menu inside the container
        /// previewer keeps its current size and place.
        /// </summary>
        protected void SetBounds()
        {
            if (this is ContextMenuDropDown)
            {
                ContextMenuDropDown dropdown = this as ContextMenuDropDown;
                if (dropdown.InsideContainerPreviewer) return;
            }

            if (VisualParent == null)
            {
            	Width  = 0;
            	Height = 0;
            	
                Refresh();
                return;
            }

            // NaN coordinates mean Location was never set, so there is no anchor to place the menu
            // from.
            if (MathUtil.MyUtil.IsPointInvalid(m_ptLocation))
            {            
                Width  = 0;
                Height = 0;
	            
                Refresh();
                return;
            }

            Size sizeToFit = MeasureSize();
            if (sizeToFit.IsEmpty) return;
            
            // CalculateLocation may shrink sizeToFit.Height and move the point so the menu fits in
            // the frame; it returns the point in the parent's coordinates.
            Point ptPosition = CalculateLocation(ref sizeToFit);

            // The Height setter caps the value again, to the maximum drop-down height and the
            // frame height, so Arrange below uses the capped size.
            Width    = sizeToFit.Width;
            Height   = sizeToFit.Height;

            Arrange(new Rect(ptPosition, new Size(Width, Height)));
        }

        
        /// <summary>
        /// Leaving the menu during a drag removes the insertion marker and restores the clip that
        /// its presence changed.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
            UpdateClipRegion();
        }

        
        /// <summary>
        /// Validates a drag of an existing tool item over this menu and sets the drag effect. It
        /// returns the item under the pointer, or null. A null result with Effects set to None
        /// means rejected; a null result with Copy or Move means the empty menu accepts the drop.
        /// </summary>
        private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData)
        {
            FlexBaseToolItem movedItem = draggedData.DraggedItem as FlexBaseToolItem;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            FlexBaseToolItem hitItem = null;
            
            // Children is searched, not Items, so only attached, on-screen items can be targets,
            // and the dragged item itself is skipped.
            foreach (UIElement item in Children)
            {
                if (item == movedItem) continue;
                if (!(item is FlexBaseToolItem)) continue;

                FlexBaseToolItem baseToolItem = item as FlexBaseToolItem;
                if (baseToolItem.HitTest(ptMousePosAtMDIFrame))
                {                	
                    hitItem = baseToolItem;
                    break;
                }
            }

            // A non-empty menu needs a target item to insert next to; an empty menu accepts the
            // drop anywhere.
            if (hitItem == null && Items.Count() > 0)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }
            
            if (hitItem != null)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;
            }

            
            if (!CanItemBeDropped(movedItem))
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
                return null;
            }
            
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);

            // Items coming from a list box, and Ctrl-drags of items owned by another parent, are
            // copies; everything else moves. Drop_Regular repeats the same rule.
            if (draggedData.Source is FlexListBox || ((Keyboard.Modifiers == ModifierKeys.Control) && (movedItem.Parent != this)))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.Move;
            }
            
            return hitItem;
        }

        /// <summary>
        /// Validation for a new container type dragged from the sub-container list box. Only the
        /// three container types accepted by CreateItem pass, and the effect is always Copy because
        /// a new item is built on drop.
        /// </summary>
        private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null);

            if (hitItem == null && Items.Count() > 0)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }
            
            if (hitItem != null)
            {
                TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;
            }
            
            if (!CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem))
            {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = System.Windows.DragDropEffects.Copy;
            
            return hitItem;
        }

        /// <summary>
        /// Routes a drag over the menu to one of the two validators according to its source, then
        /// positions the insertion marker and restacks it above the items. Only the first data
        /// format is read, and it must hold a DraggedData payload.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            string[] formats = e.Data.GetFormats();
            if (formats == null || formats.Length == 0) return;

            object data = e.Data.GetData(formats[0]);
            if (data == null || !(data is DraggedData)) return;

            DraggedData draggedData = data as DraggedData;
			UIElement hitItem = null;
			
            // Sub-container list box drags are only accepted while the menu is shown inside the
            // container previewer.
            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                if (!InsideContainerPreviewer)
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                    return;
                }

                hitItem = DragOver_FromSubContainerListBox(e,draggedData);
                // The validators signal rejection with a null hit and Effects set to None; in that
                // case the event has already been marked handled.
                if (hitItem == null && e.Effects == System.Windows.DragDropEffects.None) return;
            }
            else
            {
                hitItem = DragOver_Regular(e,draggedData);
                if (hitItem == null && e.Effects == System.Windows.DragDropEffects.None) return;
            }
            
            
            e.Handled = true;

            UpdateInsertedItemSymbol(hitItem,
                                     e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame));

            // Restacking keeps the insertion marker above the items and below the scroll bars.
            ReorderZIndex();
            UpdateClipRegion();
        }

        /// <summary>
        /// Completes a drop of an existing item. It works out the insertion index from the pointer,
        /// then moves the item within this menu, inserts an item moved from elsewhere, or inserts a
        /// copy.
        /// </summary>
        private void Drop_Regular(DragEventArgs e, DraggedData draggedData)
        {
        	FlexBaseToolItem button = draggedData.DraggedItem as FlexBaseToolItem;

            if (draggedData.Source is FlexListBox || ((Keyboard.Modifiers == ModifierKeys.Control) && (button.Parent != this)))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
            }
            e.Handled = true;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            // The dragged button is excluded from the hit test, so dropping it onto its own slot
            // finds no target and, unless the menu is empty, changes nothing.
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, button);

            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);
            // An empty menu has no target, so the drop goes to the first slot.
            if (nInsertIndex == -1 && Items.Count() == 0)
                nInsertIndex = 0;

            if (nInsertIndex != -1)
            {
                if (e.Effects == System.Windows.DragDropEffects.Move)
                {
                    if (button.Parent == this)
                    {
                        // After a move inside this menu the effect is reset to None. The drag
                        // source in OnMouseMove deletes the item only when the result is Move, so
                        // this keeps the just-moved item from being deleted.
                        MoveItem(nInsertIndex, button);
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }
                    else
                    {
                        InsertItem(nInsertIndex, button);
                    }
                }
                else if (e.Effects == System.Windows.DragDropEffects.Copy)
                {
                    CopyItem(nInsertIndex, button);
                }
            }
        }

        /// <summary>
        /// Completes a drop from the sub-container list box by creating a new container at the slot
        /// under the pointer.
        /// </summary>
        private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
        {
            e.Effects = System.Windows.DragDropEffects.Copy;
            e.Handled = true;

            Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(ptMousePosAtMDIFrame, null);

            int nInsertIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);
            if (nInsertIndex == -1 && Items.Count() == 0)
                nInsertIndex = 0;

            if (nInsertIndex != -1)
            {
                CreateItem(nInsertIndex, draggedData.DraggedItem);
            }
        }

        /// <summary>
        /// Routes a drop by payload source, using the same first-format DraggedData check as
        /// OnDragOver.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data == null) return;

            string[] formats = e.Data.GetFormats();
            if (formats == null || formats.Length == 0) return;

            object data = e.Data.GetData(formats[0]);
            if (data == null || !(data is DraggedData)) return;

            DraggedData draggedData = data as DraggedData;
            if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
            {
                if (!InsideContainerPreviewer) return;
                Drop_FromSubContainerListBox(e, draggedData);
            }
            else
            {
                Drop_Regular(e, draggedData);
            }
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A detached menu ignores presses.
            if (Parent == null) return;
        	
            // A press cancels any pending hover tooltip, marks the menu focused (which refreshes
            // it) and raises it above sibling windows before the base class routes the event.
            DestroyMouseHoverTimer();
            IsFocused = true;
			
            TallaTorUtil.BringToFront(this);
            
            base.OnPreviewMouseDown(e);
        } 

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {              
            // Records whether the press landed on an attached scroll bar. The flag is cleared
            // again on button release.
            if (m_UpScrollBar.Parent != null)
            {
                ClickAtScrollBar = m_UpScrollBar.Hit;
            }

            if (!ClickAtScrollBar && m_DownScrollBar.Parent != null)
            {
                ClickAtScrollBar = m_DownScrollBar.Hit;
            }
            
			// The press position is the origin for the 5-pixel drag threshold in AllowDrag.
			LeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();
				
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // In customization mode the item under the pointer at release becomes the selected
            // item.
            if (TorsaVoToolItemManager.CustomizationMode) TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
            
            if (ClickAtScrollBar) ClickAtScrollBar = false;
        }
		
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Leaving the menu drops the hover item, cancels the hover timer and hides the tooltip. In
        /// customization mode every item's Hit flag is cleared too.
        /// </summary>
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
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem baseItem = item as FlexBaseToolItem;
                        baseItem.Hit = false;
                    }
                }
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Drives both hover and customization dragging. Once the pointer passes the drag threshold
        /// in customization mode, it runs a blocking drag-and-drop of the hit item. Otherwise, with
        /// no button held, it makes the item under the pointer the only hit item, closes the other
        /// submenus and restarts the hover timer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {        
            base.OnMouseMove(e);

            if (DesignMode) return;
            // Moves outside the menu are ignored, as are moves with the left button held outside
            // customization, which belong to item clicks.
            if (!HitTest() || (!TorsaVoToolItemManager.CustomizationMode && Mouse.LeftButton == MouseButtonState.Pressed)) return;
            
            Point ptMousePos = e.GetPosition(this);
            if (m_ptPreviousMousePos == ptMousePos) return;
            
            m_ptPreviousMousePos = ptMousePos; //only after this test, we need to create mouse hover timer and do something else.
            
            // A drag is already running; DoDragDrop below blocks, so moves raised during it must
            // not start another drag.
            if (TorsaVoToolItemManager.DuringDragging) return;

            // Setting DuringDragging before DoDragDrop makes moves raised during the drag return
            // above. Mouse capture is released so drag-and-drop can take over the pointer.
            if (AllowDrag(e))
            {
          		TorsaVoToolItemManager.DuringDragging = true;
            	this.ReleaseMouseCapture();
            	
            	MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
				TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
				
                UIElement button = HitItem;

                // A drop-down button being dragged has its submenu closed first, so the open
                // submenu does not remain while its owner moves.
                if (HitItem is BaseDropDownButton)
                {
                	BaseDropDownButton dropDown = HitItem as BaseDropDownButton;
                	dropDown.CloseSubMenu(true);
                }
                
                DraggedData draggedData = new DraggedData();
                draggedData.Source = this;
                draggedData.DraggedItem = button;
                
                // Blocks until the drop completes. A Move result means another target took the
                // item, so it is removed here with bMoveToOtherContainer set, which keeps its
                // owner when it is not a clone.
                DragDropEffects effect = DragDrop.DoDragDrop(this,
                                         draggedData,
                                         DragDropEffects.Copy | DragDropEffects.Move);
                
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
                if (effect == DragDropEffects.Move)
                {
                    DeleteItem(button,true);                    
                }
                
                TorsaVoToolItemManager.DuringDragging = false;
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                // Hover path. HitTestItem also sets Hit on the item it finds; an unchanged hit
                // item returns early, so submenus are not closed again on every move.
                Cursor = Cursors.Arrow;
                UIElement button = HitTestItem();
                if (HitItem == button) return;

                // Every other item loses its Hit flag, and their submenus close, so only the item
                // under the pointer stays highlighted or open.
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem baseItem = item as FlexBaseToolItem;
                        if (baseItem != button)
                        {
                            baseItem.Hit = false;
                            if (baseItem is BaseDropDownButton)
                            {
                                BaseDropDownButton dropDown = baseItem as BaseDropDownButton;
                                dropDown.CloseSubMenu(false);
                            }
                        }
                    }
                }
                HitItem = button;

                if (!TorsaVoToolItemManager.CustomizationMode)
                {
                    // A tooltip that is already attached switches to the 25 ms delay, so moving
                    // between items swaps the tooltip almost at once.
                    if(ToolTipControl.Parent != null)
                        CreateMouseHoverTimer(m_nHoverTimerInterval/20);
                    else
                        CreateMouseHoverTimer(m_nHoverTimerInterval);
                }
            }
        }

        /// <summary>
        /// Any outside change to Items records the new ID order into the settings and
        /// resynchronizes Children. Changes made by this class during ReloadItems, LoadItems or
        /// OnVisualChildrenChanged are skipped by the two flags.
        /// </summary>
        protected virtual void Items_CollectionChanged(object sender,NotifyCollectionChangedEventArgs e)
        {        	
            if (DuringChildrenChanged || DuringReloadItems) return;
            
            UpdateItemsInfoForSettings(ref m_Settings);
            
        	ReloadItems();
        }

        /// <summary>
        /// Makes Children follow Items in three passes: remove orphaned buttons and separators,
        /// insert missing items in Items order, and resize if anything changed. The
        /// DuringReloadItems flag keeps OnVisualChildrenChanged and Items_CollectionChanged from
        /// reacting to these edits.
        /// </summary>
        internal void ReloadItems()
        {
            DuringReloadItems = true;
            bool bElementsChanged = false;

            int nCount = 0;
            int i,j;
            UIElement element;
            
            // remove all unused elements
            nCount = Children.Count;
            // The loop runs backward so removing a child does not shift the indexes still to be
            // visited. Only buttons and separators are candidates, so scroll bars and the shadow
            // panel stay.
            for (i = nCount - 1; i >= 0; i--)
            {
                element = Children[i];
                if (element != null)
                {
                    if (element is FlexToolBarBaseButton || element is FlexSeparator)
                    {
                        if (!Items.Contains(element))
                        {
                            Children.Remove(element);
                            bElementsChanged = true;
                        }
                    }
                }
            }

            // build a new in-order list of elements, and add any new elements
            j = 0;
            foreach (FrameworkElement element2 in Items)
            {            	
                if (element2 is BaseDropDownButton)
                {
                    BaseDropDownButton dropDown = element2 as BaseDropDownButton;
                    // At runtime a hidden drop-down button is detached and not counted in j, so
                    // later items take its slot in Children.
                    if (!DesignMode && dropDown.Visibility != Visibility.Visible)
                    {
                        if (dropDown.Parent != null)
                        {
                            TallaTorUtil.DisConnectFromParent(dropDown);
                            bElementsChanged = true;
                        }
                        continue;
                    }
                    // Items already parented here keep their current slot. Others are taken from
                    // their old parent and inserted at j, which counts the items placed so far, so
                    // the Children order matches Items.
                    if (dropDown.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(dropDown);
                        Children.Insert(j, dropDown);
                        bElementsChanged = true;
                    }
                    j++;
                }
                else
                {
                    if (element2.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(element2);
                        Children.Insert(j, element2);
                        bElementsChanged = true;
                    }
                    j++;
                }
            }

            // Resizing only when Children changed avoids a re-measure and refresh on every no-op
            // reload.
            if (bElementsChanged)
            {            	
                Size sizeTemp = MeasureSize();
                if (!sizeTemp.IsEmpty)
                {
	                Width  = sizeTemp.Width;
	                Height = sizeTemp.Height;
	                Refresh();
                }
            }
            
            DuringReloadItems = false;
        }

        /// <summary>
        /// Computes the content size from the visible items. The width is the widest button plus
        /// one line-height column for icons, one for check marks, or one when there are neither,
        /// plus 16 and both borders. The height is line height times the button count, plus 3 per
        /// separator and both borders. For example, three 80x16 buttons with icons and one
        /// separator give a line height of 22, a height of 22*3+3+4 = 73 and a width of 80+22+16+4
        /// = 122.
        /// </summary>
        public virtual Size MeasureSize()
        {        	
            int nItemCount = 0;
            foreach (UIElement element2 in Items)
            {
                if (TallaTorUtil.IsElementToolItem(element2))
                {
                    if (DesignMode)
                        nItemCount++;
                    else if (element2.Visibility == Visibility.Visible)
                        nItemCount++;
                }
            }

            // With no countable item, a fixed empty-container size is returned and the line and
            // icon metrics are left unchanged.
            if (nItemCount == 0) return SystemManager.FlexParameters.EmptyToolItemContainerSize;

            // Find icon size and line height, It's important to provide a default vlaue
            m_dIconSize   = 0.0;
            m_dLineHeight = 0.0;

            double dMaxItemWidth = 0.0;
            double dTotalItemHeight = 0.0;
            int nButtonCount    = 0;
            int nSeparatorCount = 0;
            foreach (UIElement element in Items)
            {
                // In the designer, hidden items are measured too, so they stay editable.
                if (!DesignMode && element.Visibility != Visibility.Visible) continue;

                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    if (button.Icon != null) 
                    {
                        // HasIcon and IsCheckable are set to true here and are not cleared by this
                        // method.
                        HasIcon = true;
                    }
                    if (button.IsCheckable) 
                    {
                        IsCheckable = true;
                    }

                    Size size = button.MeasureSize(true, FLEX_DOCKING_ALIGN.NONE);
                    dMaxItemWidth    = Math.Max(dMaxItemWidth, size.Width);
                    m_dLineHeight    = Math.Max(m_dLineHeight, size.Height);
                    m_dIconSize      = Math.Max(IconSize, button.IconSize);
                    
                    nButtonCount++;
                }
                else if (element is FlexSeparator)
                {
                    nSeparatorCount++;
                }
            }

            // The 6 pixels of padding are added once after the maximums are found, so they apply
            // to the row height and the icon column alike.
            m_dLineHeight += 6;
            m_dIconSize    = IconSize + 6;
            
            dTotalItemHeight = LineHeight * nButtonCount
                + 3 * nSeparatorCount
                + BorderThickness * 2;
               
            if (HasIcon) dMaxItemWidth += LineHeight;
            if (IsCheckable) dMaxItemWidth += LineHeight;
            // A menu with neither icons nor check marks still reserves one line-height column,
            // which RenderBackground fills as an icon area.
            if (!HasIcon && !IsCheckable) dMaxItemWidth += LineHeight;
            // The extra line in the designer is the add-item strip drawn by
            // DrawAddItemButtonAreaDuringDesignMode.
            if (DesignMode) dTotalItemHeight += LineHeight;
			dMaxItemWidth += 16 + BorderThickness*2;
            return new Size(Math.Ceiling(dMaxItemWidth), Math.Ceiling(dTotalItemHeight));
        }

        /// <summary>
        /// Clamps the requested location so the menu fits in the MDI frame with a 3-pixel margin,
        /// and may shrink szSize.Height. It records in LocationShifted whether anything moved.
        /// Horizontally, for example, a frame 800 wide with X 700 and width 150 gives 700+150+3 =
        /// 853 &gt; 800, so X becomes 800-150-3 = 647. The point is converted to the parent's
        /// coordinates through screen coordinates.
        /// </summary>
        protected Point CalculateLocation(ref Size szSize)
        {
            if (Parent == null || DesignMode)
            {
                return Location;
            }

            // LocationShifted starts false for this calculation; its setter notifies the owner's
            // decorator only when the value actually changes.
            LocationShifted = false;
            Panel parent = Parent as Panel;
            Point ptLocation = m_ptLocation;
            
            Rect rectToolBar = TallaTorDockingManager.MDIParent.MDIFrameBounds;

            if (ptLocation.X + szSize.Width + 3 > rectToolBar.Width)
            {
                ptLocation.X   = rectToolBar.Width - szSize.Width - 3;
                LocationShifted = true;
            }

            if (ptLocation.X < 3)
            {
                ptLocation.X = 3;
                LocationShifted = true;
            }

            // For bottom overflow, the overflow is the part below the frame. When the overflow is
            // less than the height minus 200, the menu is shortened by the overflow. For example,
            // with frame height 600, Y 100 and height 600, the overflow is 103 < 400, so the
            // height becomes 497.
            if (ptLocation.Y + szSize.Height + 3 > rectToolBar.Height)
            {
                double dMaxHeight = ptLocation.Y + szSize.Height + 3 - rectToolBar.Height;
                if (dMaxHeight < szSize.Height - 200)
                {
                    szSize.Height = szSize.Height - dMaxHeight;
                }
                else
                {                   
                    // When shrinking would remove too much, the menu flips above a caption-button
                    // owner. Failing that, it is capped at 200 pixels and pinned to the bottom:
                    // with frame height 600, Y 400 and height 500, the overflow is 303, which is
                    // not less than 300, so the height becomes 200 and Y becomes 397.
                    bool bFound = false;
                    if (AssociatedElement != null && AssociatedElement is MDICaptionButton)
                    {
                        MDICaptionButton captionButton = AssociatedElement as MDICaptionButton;
                        Rect rect = captionButton.BoundsAtMDIFrame;
                        if (!rect.IsEmpty)
                        {
                            ptLocation.Y = rect.Top - szSize.Height;
                            m_nPosToOwner = Position.TOP;
                            bFound = true;
                        }
                    }

	                if (!bFound)
	                {
		                szSize.Height = Math.Min(200,szSize.Height);
		                ptLocation.Y  = (rectToolBar.Height - szSize.Height - 3);
	                }
                }
                
                LocationShifted = true;
            }

            // A top above the margin moves below a caption-button owner and opens downward;
            // failing that, it is pinned at 3.
            if (ptLocation.Y < 3)
            {
                bool bFound = false;
                if (AssociatedElement != null && AssociatedElement is MDICaptionButton)
                {
                    MDICaptionButton captionButton = AssociatedElement as MDICaptionButton;
                    Rect rect = captionButton.BoundsAtMDIFrame;
                    if (!rect.IsEmpty)
                    {
                        ptLocation.Y  = rect.Bottom;
                        m_nPosToOwner = Position.BOTTOM;
                        bFound        = true;
                    }
                }
                
                if (!bFound)
                {
                    ptLocation.Y  = 3;
                }
                LocationShifted = true;
            }
            
            Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptLocation);
			Point ptAtParent = TallaTorUtil.ConvertPointFromScreenCoord(parent, ptScreen);

            return ptAtParent;
        }
        
        /// <summary>
        /// Gives each item its runtime size before the base measure: buttons get the interior
        /// width, LineHeight and zero margin, and separators get the interior width and a height of
        /// 3. The shadow panel matches the whole menu. In the designer, an unbounded or NaN
        /// constraint skips this and measures with the base logic only.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (DesignMode)
            {
                if (Double.IsInfinity(constraint.Width) || Double.IsInfinity(constraint.Height)
                    || Double.IsNaN(constraint.Width) || Double.IsNaN(constraint.Height)) return base.MeasureOverride(constraint);
            }
            
            // The interior width excludes both 2-pixel borders.
            double dWidth   = Width - BorderThickness*2;
                       
            int i;
            UIElement element;
            int nCount = Children.Count;
            
            for (i = 0; i < nCount; i++)
            {
                element = Children[i];
                if (element is FlexSeparator)
                {
                    FlexSeparator separator = element as FlexSeparator;

                    separator.Width  = dWidth;
                    separator.Height = 3;
                }
                else if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    button.InvalidateMeasure();
                    button.Width  = dWidth;
                    button.Height = LineHeight;
                    button.Margin = new Thickness(0);
                }
            }            
            
            if (!DesignMode && m_ShaderPanel.Parent != null)
            {
                m_ShaderPanel.InvalidateMeasure();
                m_ShaderPanel.Width  = Width;
                m_ShaderPanel.Height = Height;
            }

            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Hides UIElement.Arrange with a non-virtual method so this menu can record the rectangle
        /// it was given. Calls made through a UIElement reference reach the base method and do not
        /// record it.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
        	m_rectBounds = finalRect;
        	base.Arrange(finalRect);
        }
        
        /// <summary>
        /// Stacks the visible items from the top border down, shifted up by the clamped scroll
        /// offset. The up bar goes 1 pixel below the top and the down bar 1 pixel above the bottom.
        /// For example, with measured 400, height 300 and ScrollOffset 150, the offset is clamped
        /// to 100 and the first item lands at y = -98.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Marks the first arrange pass as done for TallaTorUtil before the positions are
            // computed.
            TallaTorUtil.SetPassInitialMeasure(this,true);

			bool bDesignMode = DesignMode;
            double dHeight = Height;
            double dMeasureHeight = MeasureSize().Height;
            // The clamp keeps the scroll within 0 and the measured height minus the height; the
            // designer never scrolls.
            double dScrollOffset  = bDesignMode ? 0 : Math.Max(0, Math.Min(ScrollOffset, dMeasureHeight - dHeight));
            double dVertOffset    = -dScrollOffset + BorderThickness;

            if (!bDesignMode && m_UpScrollBar.Parent != null)
            {
                m_UpScrollBar.Arrange(new Rect(BorderThickness, 1, m_UpScrollBar.Width, m_UpScrollBar.Height));
            }

            int nParentItemCount = Items.Count();
            for (int i = 0; i < nParentItemCount; i++)
            {
                UIElement element = Items[i];
                if (!bDesignMode && element.Visibility != Visibility.Visible) continue;
                if (element is FrameworkElement)
                {
                    FrameworkElement frameworkElement = element as FrameworkElement;
                    // Items without an explicit size are skipped and do not advance the stacking
                    // offset.
                    if (double.IsNaN(frameworkElement.Width) || double.IsNaN(frameworkElement.Height)) continue;

                    // Items detached by ReLayoutMenuItems are scrolled out, so they still take up
                    // their height to keep the later items in place.
                    if (frameworkElement.Parent == null)
                    {
                        dVertOffset += frameworkElement.Height;
                        continue;
                    }

                    frameworkElement.Arrange(new Rect(BorderThickness, dVertOffset, frameworkElement.Width, frameworkElement.Height));
                    dVertOffset += frameworkElement.Height;
                }
            }


			if (!bDesignMode && m_DownScrollBar.Parent != null)
			{
				m_DownScrollBar.Arrange(new Rect(BorderThickness, Height - m_DownScrollBar.Height - 1,
									  m_DownScrollBar.Width, m_DownScrollBar.Height));
			}

            if (!bDesignMode && m_ShaderPanel.Parent != null)
            {
                m_ShaderPanel.Arrange(new Rect(0, 0, m_ShaderPanel.Width, m_ShaderPanel.Height));
            }
            
            // Restacks after every arrange so the shadow panel stays at the bottom and the scroll
            // bars stay on top.
            ReorderZIndex();

            return arrangeBounds;
        }

        internal bool IsCheckable
        {
            set { m_bIsCheckable = value; }
            get { return (m_bIsCheckable); }
        }

        internal bool HasIcon
        {
            set { m_bHasIcon = value; }
            get { return (m_bHasIcon); }
        }

        /// <summary>
        /// Pointer test against the menu's rectangle in MDI frame coordinates. A detached menu or
        /// one with empty bounds never hits.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null) return false;

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty) return false;

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Tests the current pointer position, and first refuses a menu whose bounds TallaTorUtil
        /// does not consider valid.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this)) return false;

            Point ptCursorPosInScreenCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptCursorPosInScreenCoord);
        }

        /// <summary>
        /// True when the pointer is over this menu, over the popup parts of a text box, slider or
        /// combo box item, or anywhere down the chain of open submenus.
        /// </summary>
        internal bool HitTestChildren()
        {
            if (HitTest())
                return true;

            foreach (UIElement element in Children)
            {
                if (element is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBox = element as FlexToolBarTextBox;
                    if (!textBox.HitTestChildren()) continue;

                    return true;
                }
                else if (element is FlexToolBarSlider)
                {
                    FlexToolBarSlider slider = element as FlexToolBarSlider;
                    if (!slider.HitTestChildren()) continue;

                    return true;
                }
                else if (element is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBox = element as FlexToolBarComboBox;
                    if (!comboBox.HitTestChildren()) continue;

                    return true;
                }
                else if (element is BaseDropDownButton)
                {
                    BaseDropDownButton button           = element as BaseDropDownButton;
                    FlexDropDownMenu subMenu            = button.VisibleSubMenu;
                    if (subMenu != null && subMenu.Parent != null )
                    {
                        if (subMenu.HitTestChildren()) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Borders and scroll bars are frame decoration, not menu items.
        /// </summary>
        internal bool IsValidItem(UIElement element)
        {
            if (element == null) return false;
            if (element is Border) return false;
            if (element is ToolBarScrollBar) return false;

            return true;
        }

        /// <summary>
        /// Scans Children in visual order, so scrolled-out items detached from Children are never
        /// returned.
        /// </summary>
        internal UIElement GetFirstVisibleItem()
        {
            foreach (UIElement element in Children)
            {
                if (IsValidItem(element)) return element;
            }
            return null;
        }

        internal int GetItemIndex(UIElement item)
        {
            int i;
            int nCount = Items.Count();
            for (i=0;i<nCount;i++)
            {
                if (Items[i] == item) return i;
            }
            return -1;
        }

        /// <summary>
        /// Opens the menu. Any active menu tree that does not own this menu's associated element is
        /// closed first; an empty menu is not shown, except a submenu in customization mode.
        /// Otherwise it starts the open animation, attaches the menu to the MDI parent, lays out
        /// the items, and makes the menu visible and active.
        /// </summary>
        internal void Show()
        {
            if (DesignMode)
            {
                Visibility = Visibility.Visible;
                return;
            }
            
            if (TallaTorDockingManager.ActiveDropDownMenu != null && TallaTorDockingManager.ActiveDropDownMenu != this) 
            {            	
                FlexDropDownMenu rootMenu = TallaTorDockingManager.ActiveDropDownMenu.RootDropDownMenu();

                // A submenu's owner belongs to the active tree, so opening a submenu leaves its
                // parent menus open; opening an unrelated menu closes them.
                if (rootMenu != null&&!rootMenu.Contains(m_AssociatedElement))
                {
            		rootMenu.Close(false);
                }
            }
            
            // Settings are applied before the emptiness check, because the saved layout can fill
            // or empty Items.
            LoadSettings();
            
            if (AssociatedElement != null && AssociatedElement is BaseDropDownButton)
            {
            	BaseDropDownButton button = AssociatedElement as BaseDropDownButton;
                // An empty submenu is still shown in customization mode, so items can be dropped
                // into it.
                if (!button.IsSubMenu || !TorsaVoToolItemManager.CustomizationMode)
                {            
	                if (Items.Count() == 0)
	                	return;
                }
            }
            else //context menu
            {
	            if (Items.Count() == 0)
	                return;
            }
	            

            // The timer is started before the menu is attached; each tick advances AnimationStep
            // on the UI thread.
            CreateAnimationTimer();

            // Attaching the menu to the MDI parent triggers OnVisualParentChanged, which places it
            // through SetBounds and asks for keyboard focus.
            TallaTorDockingManager.MDIParent.AddChild(this);

            ReLayoutMenuItems();
            Visibility = Visibility.Visible;
            TallaTorDockingManager.ActiveDropDownMenu = this;

            TallaTorUtil.BringToFront(this);
        }

        /// <summary>
        /// Hides and detaches the menu and returns focus to its owner. A non-forced close is
        /// ignored while the pointer is over the menu. The order matters: open submenus are
        /// force-closed, and settings are saved, before Children is cleared. Items are kept, so the
        /// next Show rebuilds Children through ReLayoutMenuItems.
        /// </summary>
        internal void Close(bool bForced)
        {
            if (bForced == false)
            {
                if (HitTest())
                    return;
            }
            
            // A context menu inside the container previewer stays open.
            if (this is ContextMenuDropDown)
            {
                ContextMenuDropDown dropdown = this as ContextMenuDropDown;
                if (dropdown.InsideContainerPreviewer) return;
            }
            
            // StopAllButtonAnimation force-closes any open submenu, so CloseSubMenu below usually
            // finds nothing left to close.
            StopAllButtonAnimation();
            SaveSettings();
            CloseSubMenu(null);
            this.ReleaseMouseCapture();

            Visibility = Visibility.Hidden;
            if (TallaTorDockingManager.ActiveDropDownMenu == this)
            {
                TallaTorDockingManager.ActiveDropDownMenu = null;
            }
            

            TallaTorUtil.DisConnectFromParent(this);

            // Only the visual children are dropped; the item list and settings remain for the next
            // Show.
            Children.Clear();

            // The owner's decorator is closed and its hit animation replayed, so the button no
            // longer appears pressed. A split button also refreshes its drop-down half.
            if (AssociatedElement != null)
            {
                if (AssociatedElement is MDICaptionButton)
                {
	                MDICaptionButton mdiButton = AssociatedElement as MDICaptionButton;
	                mdiButton.Decorator.Close();		                
	                mdiButton.AnimateHitItem();
                }
                else if (AssociatedElement is AddRemoveButton)
                {
	                AddRemoveButton addremoveButton = AssociatedElement as AddRemoveButton;
	                addremoveButton.Decorator.Close();		                
	                addremoveButton.AnimateHitItem();
                }
                else if (AssociatedElement is BaseDropDownButton)
                {
                    BaseDropDownButton button = AssociatedElement as BaseDropDownButton;
                    
                    button.Decorator.Close();                    
                    button.AnimateHitItem();
                    
                    if (AssociatedElement is FlexToolBarSplitButton)
                    {
                        FlexToolBarSplitButton splitButton = AssociatedElement as FlexToolBarSplitButton;
                        splitButton.DropDownButton.Refresh();
                    }
                    
                    // When a submenu closes, the menu that holds its owning button becomes the
                    // active menu again, so its keyboard and close handling resume.
                    if (button.Parent is FlexDropDownMenu)
                    {
                        TallaTorDockingManager.ActiveDropDownMenu = (button.Parent as FlexDropDownMenu);
                    }
                }
            }
            
            if (Closed != null)
            {
                EventArgs e = new EventArgs();
                Closed(this, e);
            }
        }

        /// <summary>
        /// Returns the first open submenu found among the drop-down buttons in Children.
        /// </summary>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                int nCount = Children.Count;
                int i;
                UIElement element;
                for (i = 0; i < nCount; i ++)
                {
                    element = Children[i];
                    if (element != null && element is BaseDropDownButton)
                    {
                        BaseDropDownButton button = element as BaseDropDownButton;
                        FlexDropDownMenu subMenu = button.VisibleSubMenu;
                        if (subMenu != null) return subMenu;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Closes the open submenu unless it belongs to excludedItem; passing null closes it
        /// unconditionally. Only the first open submenu found by VisibleSubMenu is considered, and
        /// a non-forced Close leaves it open while the pointer is over it.
        /// </summary>
        internal void CloseSubMenu(UIElement excludedItem)
        {
            FlexDropDownMenu dropDownMenuToBeKept = null;
            if (excludedItem != null && excludedItem is BaseDropDownButton)
            {
                BaseDropDownButton dropDownButton = excludedItem as BaseDropDownButton;
                dropDownMenuToBeKept = dropDownButton.VisibleSubMenu;
            }

            FlexDropDownMenu visibleSubMenu = VisibleSubMenu;
            if (visibleSubMenu != null && dropDownMenuToBeKept != visibleSubMenu)
            {
                visibleSubMenu.Close(false);
            }
        }

        /// <summary>
        /// Falls back to the empty-container height when Items is empty. Otherwise it is the value
        /// from the last MeasureSize, which is 0 until the first measure.
        /// </summary>
        public double LineHeight
        {
            get
            {
                if (Items.Count() == 0)
                {
                    return SystemManager.FlexParameters.EmptyToolItemContainerSize.Height;
                }
                else
                {
                    return m_dLineHeight;
                }
            }
        }

        internal double IconSize
        {
            get
            {
                if (Items.Count() == 0)
                {
                    return SystemManager.FlexParameters.ToolItemIconSize;
                }
                else
                {
                    return m_dIconSize;
                }
            }
        }

        /// <summary>
        /// Follows the owning drop-down buttons upward until reaching a menu whose owner is not a
        /// drop-down button, such as a toolbar menu or a context menu.
        /// </summary>
        internal FlexDropDownMenu RootDropDownMenu()
        {
            if (AssociatedElement == null || !(AssociatedElement is BaseDropDownButton))
            {
                return this;
            }

            BaseDropDownButton ddButton = AssociatedElement as BaseDropDownButton;
            return ddButton.RootDropDownMenu();
        }

        /// <summary>
        /// Tells whether an element belongs to this menu tree: the menu itself, its owner or the
        /// owner's descendants, its scroll bars, the drag insertion marker, its items and their
        /// popup parts, or recursively the open submenu. Show uses it to decide whether the active
        /// menu tree must close.
        /// </summary>
        internal bool Contains(DependencyObject element)
        {
            if (element == this) return true;
            
            if (AssociatedElement != null)
            {
                if (AssociatedElement == element || AssociatedElement.IsAncestorOf(element)) return true;                
            }
            
            if (element == m_UpScrollBar || element == m_DownScrollBar || element == TorsaVoToolItemManager.InsertedItemSymbol) return true;

            foreach (UIElement child in Items)
            {
            	if (element == child || child.IsAncestorOf(element)) return true;

                if (child is FlexToolBarSlider)
                {
                    FlexToolBarSlider slider = child as FlexToolBarSlider;
                    if (slider.BaseSlider.IsAncestorOf(element)) return true;
                }

                if (child is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBox = child as FlexToolBarTextBox;
                    if (textBox.IsChild(element)) return true;
                }

                if (child is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBox = child as FlexToolBarComboBox;
                    if (comboBox.IsChild(element)) return true;
                }
            }

            FlexDropDownMenu menu = VisibleSubMenu;
            if (menu == null) return false;
            
            return (menu.Contains(element));            
        }

        internal bool DuringAnimation
        {
            get { return (m_AnimationTimer != null); }
        }

        /// <summary>
        /// Idempotent: a second call while animating keeps the existing timer. The first tick is
        /// due after the 10 ms period.
        /// </summary>
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null) return;
            TimerCallback callback = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(callback);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// A period of -1 (Timeout.Infinite) stops further callbacks before the timer is disposed,
        /// and clearing the field makes DuringAnimation false.
        /// </summary>
        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null) return;
            
            AnimationTimer.Change(-1, -1);
            AnimationTimer.Dispose();            
            m_AnimationTimer = null;
        }

        internal Timer AnimationTimer
        {
            get { return m_AnimationTimer; }
        }

        /// <summary>
        /// Advances the open animation and redraws its clip. An out-of-range value stops the timer
        /// and clamps the step without redrawing. For example, with 10 steps, setting 11 stores 10
        /// and ends the animation; the earlier setting of 10 had already drawn the fully open
        /// state. Both paths reopen the gate that AnimationTimer_Elapsed closes.
        /// </summary>
        internal int AnimationStep
        {
            set
            {
                m_nAnimationStep = value;

                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep <= 0)
                    {
                        m_nAnimationStep = 0;
                    }
                    else
                    {
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    }
                    m_bAnimationCycleExecuted = true;
                    return;
                }

                UpdateClipRegion();
                m_bAnimationCycleExecuted = true;
            }

            get { return m_nAnimationStep; }
        }

        /// <summary>
        /// Runs on a pool thread. Closing the gate before queuing means a slow UI thread receives
        /// at most one pending step instead of a backlog, and the work runs on the MDI parent's
        /// dispatcher at Send priority.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (AnimationTimer == null) return;
            if (!m_bAnimationCycleExecuted) return;
            
            m_bAnimationCycleExecuted = false;
            
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new Action(delegate()
                {
                    DoAnimation(this);
                }));
        }

        /// <summary>
        /// Static dispatch target for the queued animation step; the setter does the clamping and
        /// the clip update.
        /// </summary>
        internal static void DoAnimation(FlexDropDownMenu dropdownmenu){
            dropdownmenu.AnimationStep += 1;
        }

        /// <summary>
        /// Applies the clip and opacity for the current AnimationStep. Step 0 is fully clipped and
        /// transparent, and the final step removes the clip. In between, the fraction p = step/max
        /// gives an opacity of sqrt(p), and the clip is scaled by the same factor. For example,
        /// with 16 steps, step 4 gives p = 0.25 and a 50% opacity, width and height. The designer
        /// and customization mode show the menu unclipped and opaque.
        /// </summary>
        internal void UpdateClipRegion()
        {
            if (DesignMode || TorsaVoToolItemManager.CustomizationMode)
            {
                ClipToBounds   = false;
                Clip           = null;
                VisualClip     = null;
                Opacity        = 1;
                return;
            }

            double dHeight = Height;
            double dWidth  = Width;

            if (AnimationStep == 0)
            {
                m_Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0));
                Opacity    = 0;                
            }
            else if (AnimationStep >= m_nMaxAnimationSteps)
            {
                if (TorsaVoToolItemManager.CustomizationMode
                    && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                {
                    m_Geometry = new RectangleGeometry(new Rect(0, 0, Width, Height));
                }
                else
                {
                    m_Geometry = null;
                }

                Opacity    = 1;
            }
            else
            {
                double dOpacity = (double)AnimationStep / (double)m_nMaxAnimationSteps;
                dOpacity        = Math.Pow(dOpacity, 0.5);
                Opacity         = dOpacity;
                dHeight         = dOpacity * Height;
                dWidth          = dOpacity * Width;

                // The clip grows away from the owner: TOP anchors at the bottom edge, LEFT at the
                // right edge, and BOTTOM, RIGHT and RIGHTTOP from the top-left corner.
                switch(m_nPosToOwner)
                {
                    case Position.TOP :
                        {
                            m_Geometry = new RectangleGeometry(new Rect(0, Height - dHeight, dWidth, dHeight));
                            break;
                        }
                    case Position.RIGHT :
                        {
                            m_Geometry = new RectangleGeometry(new Rect(0, 0, dWidth, dHeight));
                            break;
                        }
                    case Position.LEFT :
                        {
                            m_Geometry = new RectangleGeometry(new Rect(Width - dWidth, 0, dWidth, dHeight));
                            break;
                        }
                    case Position.RIGHTTOP :
                    default :
                        {
                            m_Geometry = new RectangleGeometry(new Rect( 0, 0, dWidth, dHeight));
                            break;
                        }
                }
            }
            // A null geometry also turns off ClipToBounds, so the fully open menu draws unclipped.
            ClipToBounds   = (m_Geometry == null) ? false : true;
            Clip           = m_Geometry;
            VisualClip     = m_Geometry;
        }

        /// <summary>
        /// Re-arranges the menu at its current bounds so size-dependent rendering updates. It does
        /// nothing while the MDI frame is closing or when the bounds are empty.
        /// </summary>
        public void Refresh()
        {
        	if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) return;
        	
            Rect rect = Bounds;
           
            if (rect.IsEmpty) return; //the menus with null width and null height don't show at all
            
            {
                // Width and Height are set to the bounds only for the arrange; values that were
                // NaN before are restored afterward, so the auto-sizing state is kept.
                bool bWidthNan  = double.IsNaN(base.Width);
                bool bHeightNan = double.IsNaN(base.Height);
                
                InvalidateMeasure();
                Width  = rect.Width;
                Height = rect.Height;
                Arrange(rect);
                
                if (bWidthNan) base.Width   = double.NaN;
                if (bHeightNan) base.Height = double.NaN;
            }
        }
        
        /// <summary>
        /// Forwards a click to the MenuItemInfo stored in the owning drop-down button's Tag, when
        /// there is one.
        /// </summary>
        internal void ItemClicked(object item)
        {
            if (AssociatedElement is BaseDropDownButton)
            {
                BaseDropDownButton dropdown = AssociatedElement as BaseDropDownButton;
                if (dropdown != null && dropdown != null && dropdown.Tag !=null && dropdown.Tag is MenuItemInfo)
                {
                    MenuItemInfo info = dropdown.Tag as MenuItemInfo;
                    info.ItemClicked(item);
                }
            }
        }

        [Browsable(false)]
        [Bindable(true)]
        public FlexCollection<UIElement> Items
        {
            set
            {
                // Replacing the collection moves the CollectionChanged subscription to the new
                // list, so changes to the old list no longer reload this menu.
                if (m_lsItems == value) return;

                if (m_lsItems != null)
                {
                    m_lsItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
                m_lsItems = value;

                if (m_lsItems != null)
                {
                    m_lsItems.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
            }
            get { return m_lsItems; }
        }

        /// <summary>
        /// Records whether CalculateLocation had to move the menu away from its anchor. Each change
        /// is pushed to the owner's decorator, and RenderBackground uses the flag to decide whether
        /// to leave the border open toward the owner.
        /// </summary>
        internal bool LocationShifted
        {
            set
            {
                if (m_bLocationShifted == value) return;
                m_bLocationShifted = value;
                if (AssociatedElement != null)
                {
                    if (AssociatedElement is MDICaptionButton)
                    {
                        MDICaptionButton mdiButton  = AssociatedElement as MDICaptionButton;
                        mdiButton.Decorator.DropdownLocationShifted = m_bLocationShifted;
                    }
                    else if (AssociatedElement is AddRemoveButton)
                    {
                        AddRemoveButton addremoveButton  = AssociatedElement as AddRemoveButton;
                        addremoveButton.Decorator.DropdownLocationShifted = m_bLocationShifted;
                    }
                    else if (AssociatedElement is BaseDropDownButton)
                    {
                        BaseDropDownButton dropdownButton = AssociatedElement as BaseDropDownButton;
                        dropdownButton.Decorator.DropdownLocationShifted = m_bLocationShifted;
                    }
                }
            }
            get { return m_bLocationShifted; }
        }

        internal bool DuringChildrenChanged
        {
            set { m_bDuringChildrenChanged = value; }
            get { return (m_bDuringChildrenChanged); }
        }

        internal bool DuringReloadItems
        {
            set { m_bDuringReloadItems = value; }
            get { return m_bDuringReloadItems; }
        }

        /// <summary>
        /// A detached menu reports false and ignores assignments; a real change triggers Refresh.
        /// </summary>
        internal virtual bool IsFocused
        {
            set
            {
                if (Parent == null) return;
            	if (IsFocused == value) return;
                
                m_bIsFocused = value;
                Refresh();
            }
            get
            {
                if (Parent == null) return false;
                return m_bIsFocused;
            }
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal double ScrollOffset
        {
            set
            {
                // Stores the raw value; layout applies the clamping.
                if (m_dScrollOffset == value) return;
                m_dScrollOffset = value;
            }
            get { return m_dScrollOffset; }
        }

        /// <summary>
        /// Attaches the items that fit and clips the ones at the edges, using the clamped scroll
        /// offset and the up and down bars. It returns false when already laying out or when the
        /// size is NaN or not above 1 pixel.
        /// </summary>
        internal bool ReLayoutMenuItems()
        {
            if (DuringLayout) return false;
            if (double.IsNaN(Width) || double.IsNaN(Height) || Width <= 1 || Height <= 1) return false;
            
            DuringLayout     = true;

            double dScrollBarHeight = 0;
            double dHeight = Height;
            double dMeasureHeight = MeasureSize().Height;
            double dScrollOffset  = DesignMode ? 0 : Math.Max(0, Math.Min(ScrollOffset, dMeasureHeight - dHeight));                                  
            double dVertOffset    = -dScrollOffset + BorderThickness;
            
            // Scroll bars exist only at runtime when the content is taller than the menu. The up
            // bar appears once scrolled past 0, and the down bar while content remains below.
            if (dHeight < dMeasureHeight && !DesignMode)
            {                
                if (dScrollOffset > 0) 
                {                					
                	if(m_UpScrollBar.Parent != this)
                	{
                		TallaTorUtil.DisConnectFromParent(m_UpScrollBar);
                		Children.Add(m_UpScrollBar);
                	}
                	
                	m_UpScrollBar.SetBounds(new Rect(BorderThickness, 1,
                		Width - BorderThickness*2 + 1, SystemInformation.ToolBarScrolBarThickness));
                	
                    // The up bar takes its thickness off the usable height and adds it to the
                    // offset that the down-bar test compares with the measured height.
                    // dScrollBarHeight marks how far down the top edge is covered.
                    dHeight         = dHeight - SystemInformation.ToolBarScrolBarThickness;
                    dScrollOffset   = dScrollOffset + SystemInformation.ToolBarScrolBarThickness;
                    dScrollBarHeight= SystemInformation.ToolBarScrolBarThickness;
                }
                else
                {
                    if (m_UpScrollBar.Parent != null)
                    {                    	
                        TallaTorUtil.DisConnectFromParent(m_UpScrollBar);
                    }
                }

                // For example, with height 100, measured 200, offset 30 and a bar thickness of 12,
                // the up bar leaves 88 and the offset becomes 42. Since 88+42 = 130 < 200, the
                // down bar is added too, leaving 76 pixels for items.
                if (dHeight + dScrollOffset < dMeasureHeight)
                {                
                	if(m_DownScrollBar.Parent != this)
                	{
                		TallaTorUtil.DisConnectFromParent(m_DownScrollBar);
                		Children.Add(m_DownScrollBar);
                	}
                	m_DownScrollBar.SetBounds(new Rect(BorderThickness, Height-SystemInformation.ToolBarScrolBarThickness-1,
                		Width - BorderThickness*2 + 1, SystemInformation.ToolBarScrolBarThickness));

                    dHeight  = dHeight - SystemInformation.ToolBarScrolBarThickness;
                }
                else
                {
                    if (m_DownScrollBar.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(m_DownScrollBar);
                    }
                }
            }
            else
            {
                if (m_UpScrollBar.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_UpScrollBar);
                }
                if (m_DownScrollBar.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_DownScrollBar);
                }
                // With no scrolling needed, the clamped offset is 0, so the first item starts at
                // the border inset.
                dVertOffset     = dVertOffset + dScrollOffset;
            }

            int nParentItemCount = Items.Count();

            int i;
            double dWidth       = Width - BorderThickness*2;
            double dRemainHeight = dHeight;
            double dCurrOffset   = dVertOffset;
            FrameworkElement element2;
            
            for (i = 0; i < nParentItemCount; i++)
            {
                element2 = Items[i] as FrameworkElement;
                
                if (element2 == null) continue;
                if (!DesignMode && element2.Visibility != Visibility.Visible) continue;
                // Once the usable height is used up, every later visible item is detached.
                if (dRemainHeight <= 0)
                {
                    TallaTorUtil.DisConnectFromParent(element2);
                    continue;
                }
                
                // Newly attached items get their runtime size here, because MeasureOverride only
                // sized items that were already children.
                if (element2.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(element2);
                    Children.Add(element2);

                    if (element2 is FlexSeparator)
                    {
                        element2.Width  = dWidth;
                        element2.Height = 3;
                    }
                    else if (element2 is FlexToolBarBaseButton)
                    {
                        element2.Width  = dWidth;
                        element2.Height = LineHeight;
                        element2.Margin = new Thickness(0);
                    }
                }

                double dElementHeight = element2.Height;
                double dTempOffset = dCurrOffset == -1 ? 0 : dCurrOffset;
                    
                // A negative top covered entirely by the up bar is detached and skipped. In the
                // example above, with 22-pixel lines, the first item starts at -28, and 28+12 = 40
                // >= 22.
                if (dTempOffset < dScrollBarHeight 
                    && Math.Abs(dTempOffset) + dScrollBarHeight >= dElementHeight)
                {
                    TallaTorUtil.DisConnectFromParent(element2);
                    dCurrOffset += dElementHeight;
                    continue;
                }

                if (element2 is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton toolBarButton = element2 as FlexToolBarBaseButton;
                    // Buttons cut by the up bar, by the remaining height, or by both get a
                    // VisibleArea window in their own coordinates. Continuing the example, the
                    // second item starts at -6, so its window begins at 12-(-6) = 18, leaving 4 of
                    // its 22 pixels visible. A fully visible button gets an empty VisibleArea and
                    // no clipping.
                    if (dRemainHeight < dElementHeight && dTempOffset < dScrollBarHeight)
                    {
                        toolBarButton.ClipToBounds  = true;
                        toolBarButton.VisibleArea   = new Rect(0,
                                                        dScrollBarHeight - dTempOffset,
                                                        dWidth,
                                                        dRemainHeight);
                    }
                    else if (dRemainHeight < dElementHeight)
                    {
                        toolBarButton.ClipToBounds  = true;
                        toolBarButton.VisibleArea   = new Rect(0,
                                                        0,
                                                        dWidth,
                                                        dRemainHeight);
                    }
                    else if (dTempOffset < dScrollBarHeight)
                    {
                        toolBarButton.ClipToBounds  = true;
                        toolBarButton.VisibleArea   = new Rect(0,
                                                        dScrollBarHeight - dTempOffset,
                                                        dWidth,
                                                        dElementHeight);
                    }
                    else
                    {
                        toolBarButton.ClipToBounds = false;
                        toolBarButton.VisibleArea  = Rect.Empty;
                    }

                    Rect visableArea = toolBarButton.VisibleArea;
                    // A clip window with zero height means nothing of the button is visible, so it
                    // is detached.
                    if (!visableArea.IsEmpty && toolBarButton.VisibleArea.Height == 0)
                    {
                        TallaTorUtil.DisConnectFromParent(element2);
                    }
                    else if (element2.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(element2);
                        Children.Add(element2);
                    }                                                           
                }

                // An item under the up bar uses only its uncovered part of the budget. In the
                // example, 76 - (22-6-12) = 72 remain after the second item.
                if (dTempOffset < dScrollBarHeight)
                {
                    dRemainHeight -= dElementHeight + dTempOffset - dScrollBarHeight;
                }
                else
                {
                    dRemainHeight -= dElementHeight;
                }

                dCurrOffset += dElementHeight;                
            }

            // The shadow panel is added once, with its effect set, and stays until Close clears
            // Children.
            if (!DesignMode && m_ShaderPanel.Parent == null)
            {
                UpdateShaderPanel();
                Children.Add(m_ShaderPanel);
            }

            DuringLayout = false;
            // Flags are reset before Refresh so the re-arrange can run layout again.
            Refresh();
            
            return true;
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new double Height
        {
            // Hides FrameworkElement.Height, so the cap applies only to assignments made through
            // this type. In the designer the value is stored unchanged.
            get { return base.Height; }
            set 
            {
                if (base.Height == value) return;
                if (DesignMode)
                {
                    base.Height = value;
                    return;
                }
                
                // At runtime the height is capped to the system maximum drop-down height and the
                // MDI frame height. For example, a value of 900 in a frame 600 high stores at most
                // 600. The assignment is not stored while there is no MDI frame.
                if (TallaTorDockingManager.MDIParent.MDIFrame != null)
                {
                    double dHeight = Math.Min(value, SystemInformation.MaximumDropDownHeight);
                    dHeight = Math.Min(dHeight, TallaTorDockingManager.MDIParent.MDIFrame.Height);

                    base.Height = dHeight;
                }
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public new double Width
        {
            // Passes straight through, so the width carries no cap; CalculateLocation shifts the
            // menu horizontally instead.
            set { base.Width = value;}
            get { return base.Width; }
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal bool DuringLayout
        {
            set { m_bDuringLayout = value; }
            get { return m_bDuringLayout; }
        }

        /// <summary>
        /// Assigns Z indexes in layers: shadow panel, tool items in Children order, drag insertion
        /// marker, then scroll bars. The counter runs on across layers, so each layer sits above
        /// the one before it.
        /// </summary>
        private void ReorderZIndex()
        {
            int i;
            UIElement element;
            int nCount;
            int z;

            // ShaderPanel at bottom
            nCount = Children.Count;
            z = 0;
            for (i = 0; i < nCount; i++)
            {
                element = Children[i];
                if (element == null) continue;
                if (element is ShaderPanel)
                {
                    SetZIndex(element,z);
                    z++;
                }
            }

            // toolItems
            nCount = Children.Count;
            for (i = 0; i < nCount; i++)
            {
                element = Children[i];
                if (element == null) continue;
                if (!(element is ShaderPanel) && !(element is ToolBarScrollBar) && element != TorsaVoToolItemManager.InsertedItemSymbol)
                {
                    SetZIndex(element, z);
                    z++;
                }
            }

            // InsertedShape
            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol,z++);

            // Scrollbar on top
            nCount = Children.Count;
            for (i = 0; i < nCount; i ++)
            {
                element = Children[i];
                if (element == null) continue;
                if (element is ToolBarScrollBar)
                {
                    SetZIndex(element, z);
                    z++;
                }
            }
        }
        
        /// <summary>
        /// Set on a left press that lands on an attached scroll bar, and cleared on release.
        /// </summary>
        internal bool ClickAtScrollBar
        {
            set { m_bClickAtScrollBar = value; }
            get { return m_bClickAtScrollBar; }
        }
        
        /// <summary>
        /// When false, PopupToolTip finds no description and hides the tooltip instead of showing
        /// it.
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("ToolTip")]
        public bool ShowToolTip
        {
            set { m_bShowToolTip = value; }
            get { return m_bShowToolTip; }
        }
        
        [Browsable(false)]
        private FlexToolTip ToolTipControl
        {
            set 
            {
                m_ToolTip = value;
            }
            get { return m_ToolTip; }
        }

        /// <summary>
        /// Starts or restarts hover detection with nPeriod as both delay and repeat period. The
        /// current pointer position becomes the baseline that DetectMouseHover compares with.
        /// </summary>
        internal void CreateMouseHoverTimer(int nPeriod)
        {
            m_ptPreviousMousePos = Mouse.GetPosition(this);
            if (m_MouseHoverTimer != null)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }
            
            TimerCallback callback = new TimerCallback(MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new Timer(callback);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }

        internal void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null) return;

            // Stops callbacks before disposing, as DestroyAnimationTimer does, so a disposed timer
            // does not fire.
            m_MouseHoverTimer.Change(-1, -1);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }

        /// <summary>
        /// Pool-thread callback. A timer already destroyed is ignored, and the check itself is
        /// queued to the UI thread because it reads the pointer position.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (m_MouseHoverTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new Action(delegate()
                {
                    DetectMouseHover(this);
                }));
        }

        internal static void DetectMouseHover(FlexDropDownMenu menu)
        {
            menu.DetectMouseHover();
        }
        
        /// <summary>
        /// A hover is detected when the pointer is in the same place on two consecutive ticks. With
        /// the 500 ms delay, a pointer still for one full period triggers MouseHover; any movement
        /// just moves the baseline and waits another tick.
        /// </summary>
        internal void DetectMouseHover()
        {            
            Point ptCursorPosition = Mouse.GetPosition(this);

            if (m_ptPreviousMousePos == ptCursorPosition)
            {
                MouseHover();
            }

            m_ptPreviousMousePos = ptCursorPosition;
        }

        /// <summary>
        /// One-shot: the timer is destroyed before the tooltip is shown, and nothing pops up while
        /// the left button is held or when the menu is detached.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();
            if (Parent == null) return;
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                PopupToolTip();
            }
        }

        /// <summary>
        /// Returns the first tool item in Items order that is under the pointer. It also sets Hit
        /// on that item, so it changes the highlighting as well as testing.
        /// </summary>
        internal UIElement HitTestItem()
        {
            foreach (UIElement element in Items)
            {
                if (!(element is FlexBaseToolItem)) continue;
                FlexBaseToolItem baseItem = element as FlexBaseToolItem;
                if (baseItem.HitTest())
                {
                    baseItem.Hit = true;
                    return baseItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests a given point against the attached children only, skipping excludedButton, and
        /// leaves the Hit flags unchanged, so drag handling can probe without changing the
        /// highlighting.
        /// </summary>
        private UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedButton)
        {
            foreach (UIElement element in Children)
            {
                if (element == excludedButton) continue;
                if (!(element is FlexBaseToolItem)) continue;

                FlexBaseToolItem baseItem = element as FlexBaseToolItem;
                if (baseItem.HitTest(ptMousePosAtMDIFrame))
                {
                    return baseItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Shows the custom tooltip for the button under the pointer. When no button with a
        /// description is hit, the tooltip is hidden. When the same content is already showing, it
        /// only stops the pending hide, so the tooltip does not flicker.
        /// </summary>
        protected void PopupToolTip()
        {
            string strTitle     = null;
            string strDesc      = null;
            string strContext   = null;
            string strHelpFile  = null;
            long lID            = -1;
            ImageSource icon    = null;
                        
            if (ShowToolTip)
            {
                UIElement element = HitTestItem();

                if (element != null && element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton baseButton = element as FlexToolBarBaseButton;

                    icon        = baseButton.Icon;
                    lID         = baseButton.ID;
                    strTitle    = baseButton.Text;
                    strDesc     = baseButton.ToolTipText;
                    strContext  = baseButton.HelpContext;
                    strHelpFile = baseButton.HelpFile;
                }
            }

            if (strDesc == null)
            {
                ToolTipControl.Hide();                
                return;
            }

            // Title, text, help file, item ID and attachment are compared; the icon and help
            // context are not, so a change in only those keeps the current tooltip.
            if (ToolTipControl.ToolTipText  != strDesc
                || ToolTipControl.ToolTipTitle != strTitle
                || ToolTipControl.HelpFile != strHelpFile
                || ToolTipControl.ItemID != lID
                || ToolTipControl.Parent == null)
            {
                Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

                ToolTipControl.ToolTipTitle = strTitle;
                ToolTipControl.Icon         = icon;
                ToolTipControl.ItemID       = lID;
                ToolTipControl.HelpContext  = strContext;
                ToolTipControl.HelpFile     = strHelpFile;
                ToolTipControl.Show(strDesc, ptMousePosAtMDIFrame);                
            }
            else
            {
                ToolTipControl.StopHiding();
            }
        }               

        /// <summary>
        /// Stops the animations of text box, slider and combo box items and recurses into open
        /// submenus, force-closing each one after stopping its own items.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            foreach (UIElement element in Items)
            {
                if (element is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBox = element as FlexToolBarTextBox;
                    textBox.StopAnimation();
                }
                else if (element is FlexToolBarSlider)
                {
                    FlexToolBarSlider slider = element as FlexToolBarSlider;
                    slider.StopAnimation();
                }
                else if (element is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBox = element as FlexToolBarComboBox;
                    comboBox.StopAnimation();
                }
                else if (element is BaseDropDownButton)
                {
                    BaseDropDownButton button = element as BaseDropDownButton;
                    if (button.VisibleSubMenu != null)
                    {
                        button.VisibleSubMenu.StopAllButtonAnimation();
                        button.VisibleSubMenu.Close(true);
                    }
                }
            }
        }
        
        protected UIElement HitItem
        {
            set { m_HitItem = value; }
            get { return (m_HitItem); }
        }
        
        /// <summary>
        /// Hides the standard WPF ToolTip property: assignments are discarded and reads return
        /// null, so only FlexToolTip ever shows.
        /// </summary>
        [Browsable(false)]
        [Localizability(LocalizationCategory.ToolTip)]
        public new object ToolTip
        {
            set 
            {
                base.ToolTip = null;
            }
            get { return null; }
        }

        internal Position PosToOwner
        {
            set { m_nPosToOwner = value; }
            get { return m_nPosToOwner; }
        }

        internal void InvokeDescendantClickEvent(UIElement clickedItem)
        {
            if (DescendantItemClicked != null)
            {
                DescendantItemClickedEventArgs e = new DescendantItemClickedEventArgs();
                e.ClickedItem = clickedItem;
                DescendantItemClicked(this, e);
            }
        }

        /// <summary>
        /// Scrolls so the given button is fully visible. An attached button with an empty
        /// VisibleArea is already unclipped, so it returns at once. Moving down, the heights of the
        /// items after the last fully visible button up to the target are added to the offset;
        /// moving up, the heights from the target to the item before the first visible one are
        /// subtracted. Separators count 3 pixels each, and the layout is redone afterward.
        /// </summary>
        public void EnsureVisible(FlexToolBarBaseButton visibleButton)
        {
            if (visibleButton == null) return;
            
            if (visibleButton.Parent != null && visibleButton.VisibleArea.IsEmpty) return;
            
            int nItemIndex = Items.IndexOf(visibleButton);
            if (nItemIndex == -1) return;

            int nFirstVisibleIndex = FirstVisibleButtonIndex;
            // With no fully visible button there is no reference point, so nothing scrolls.
            if (nFirstVisibleIndex == -1) return;

            if (nItemIndex > nFirstVisibleIndex)
            {
                // The last item scrolls straight to the bottom, to the measured height minus the
                // height.
                if (nItemIndex == Items.Count() - 1)
                {
                    double dHeight = MeasureSize().Height;
                    ScrollOffset = DesignMode ? 0 : dHeight - Height;
                }
                else
                {
                    int nLastVisibleItemIndex = LastVisibleButtonIndex;
                    double dMoveBy = 0;
                    int k;
                    
                    for (k = nLastVisibleItemIndex + 1; k <= nItemIndex; k++)
                    {                        
                        UIElement element = Items[k];
                        if (element is FlexSeparator)
                        {
                            dMoveBy += 3;
                        }
                        else if (element is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = Items[k] as FlexToolBarBaseButton;
                            Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
                            dMoveBy += size.Height;
                        }
                    }

                    ScrollOffset = ScrollOffset + dMoveBy;
                }

                ReLayoutMenuItems();
                return;
            }

            if (nItemIndex < nFirstVisibleIndex)
            {
                // The first item scrolls straight to the top.
                if (nItemIndex == 0)
                {
                    ScrollOffset = 0;
                }
                else
                {
                    double dMoveBy = 0;
                    int k;
                    
                    for (k = nFirstVisibleIndex - 1; k >= nItemIndex; k--)
                    {
                        UIElement element = Items[k];
                        if (element is FlexSeparator)
                        {
                            dMoveBy += 3;
                        }
                        else if (element is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = Items[k] as FlexToolBarBaseButton;
                            Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
                            dMoveBy += size.Height;
                        }
                    }

                    ScrollOffset = ScrollOffset - dMoveBy;
                }
                ReLayoutMenuItems();
            }
        }

        /// <summary>
        /// Index in Items of the first button that is attached and unclipped, or -1; partly visible
        /// buttons at the edges do not count.
        /// </summary>
        internal int FirstVisibleButtonIndex
        {
            get
            {
                int nCount  = Items.Count();
                int i;
                for (i = 0; i < nCount; i++)
                {
                    UIElement element = Items[i];
                    if (element is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton baseButton = element as FlexToolBarBaseButton;
                        if (baseButton.Parent != null && baseButton.VisibleArea.IsEmpty) 
                            return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Index in Items of the last button that is attached and unclipped, or -1.
        /// </summary>
        internal int LastVisibleButtonIndex
        {
            get
            {
                int nCount = Items.Count();
                int i;
                for (i = nCount - 1; i >= 0; i--)
                {
                    UIElement element = Items[i];
                    if (element is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton baseButton = element as FlexToolBarBaseButton;
                        if (baseButton.Parent != null && baseButton.VisibleArea.IsEmpty) return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// In the designer the menu paints its own background and add-item strip. At runtime the
        /// base rendering is used, with the transparent background set in the constructor.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (DesignMode)
            {
                RenderBackground(dc);
                return;
            }
            base.OnRender(dc);
        }

        /// <summary>
        /// Paints the menu chrome: background, border, check column and icon column, plus the
        /// add-item strip in the designer. The columns match the widths MeasureSize reserved: one
        /// IconSize column each for check marks and icons, or a single icon-style column when there
        /// are neither.
        /// </summary>
        internal void RenderBackground(DrawingContext drawingContext)
        {        	
            if (Parent == null) return;
            
            drawingContext.DrawRectangle(SystemManager.FlexBrushes.DropdownMenuBackgroundBrush,
                                         null, 
                                         new Rect(0, 0, Width, Height));
            

            Pen pen1 = new Pen(SystemColors.ActiveBorderBrush, BorderThickness);
            
            bool bDrawedBorder = false;
            
            // When the menu opened below its owner without shifting and the owner's decorator is
            // attached, the top edge is drawn only from the owner's width to the right, so the
            // menu's outline joins the decorator's open bottom edge.
            if (!DesignMode && PosToOwner == Position.BOTTOM)
            {
                if (AssociatedElement != null && !LocationShifted)
                {
	                if (AssociatedElement is BaseDropDownButton)
	                {
	                    BaseDropDownButton button = AssociatedElement as BaseDropDownButton;
	                    if (button.Decorator != null && button.Decorator.Parent != null)	                        
	                    {
	                        Rect borderBounds = new Rect(0, 0, Width, Height);
	
	                        drawingContext.DrawLine(pen1, borderBounds.TopLeft, borderBounds.BottomLeft);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomLeft, borderBounds.BottomRight);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomRight, borderBounds.TopRight);
	                        drawingContext.DrawLine(pen1, borderBounds.TopRight, new Point(button.Width, borderBounds.Top));
	                        
	                        bDrawedBorder = true;
	                    }
	                }
	                else if (AssociatedElement is MDICaptionButton)
	                {
	                    MDICaptionButton button = AssociatedElement as MDICaptionButton;
	                    if (button.Decorator != null && button.Decorator.Parent != null)
	                    {
	                        Rect borderBounds = new Rect(0, 0, Width, Height);

	                        drawingContext.DrawLine(pen1, borderBounds.TopLeft, borderBounds.BottomLeft);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomLeft, borderBounds.BottomRight);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomRight, borderBounds.TopRight);
	                        drawingContext.DrawLine(pen1, borderBounds.TopRight, new Point(button.Width, borderBounds.Top));
	                        
	                        bDrawedBorder = true;
	                    }
	                }
	                else if(AssociatedElement is AddRemoveButton)
	                {
	                    AddRemoveButton button = AssociatedElement as AddRemoveButton;
	                    if (button.Decorator != null && button.Decorator.Parent != null)
	                    {
	                        Rect borderBounds = new Rect(0, 0, Width, Height);

	                        drawingContext.DrawLine(pen1, borderBounds.TopLeft, borderBounds.BottomLeft);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomLeft, borderBounds.BottomRight);
	                        drawingContext.DrawLine(pen1, borderBounds.BottomRight, borderBounds.TopRight);
	                        drawingContext.DrawLine(pen1, borderBounds.TopRight, new Point(button.Width, borderBounds.Top));
	                        
	                        bDrawedBorder = true;
	                    }
	                }                	                
                }
            }
            
            // Every other case gets a closed rectangle border.
            if (!bDrawedBorder)
            {
                drawingContext.DrawRectangle(null,
                                             pen1,
                                             new Rect(0, 0, Width, Height));
            }

            double dLeft = BorderThickness;

            if (IsCheckable)
            {
                drawingContext.DrawRectangle(SystemManager.FlexBrushes.DropdownCheckAreaBackgroundBrush,
                                             null,
                                             new Rect(dLeft, 0, IconSize, Height));
                dLeft = dLeft + IconSize;
            }


            double dWidth;

            Brush brush;
            LinearGradientBrush gradientBrush;

            if (!IsCheckable && !HasIcon)
            {            
                dWidth = IconSize;                
                // The shared brush is cloned before the change, so the copy in FlexBrushes keeps
                // its original orientation.
                brush = SystemManager.FlexBrushes.DropdownIconAreaBackgroundBrush.Clone();
                if (brush is LinearGradientBrush)
                {
                    gradientBrush = brush as LinearGradientBrush;
                    // Swapping X and Y of the start and end points transposes the gradient axis.
                    // For example, a top-to-bottom gradient from (0,0) to (0,1) becomes a
                    // left-to-right one from (0,0) to (1,0), so a horizontal band runs across the
                    // narrow column.
                    gradientBrush.StartPoint = new Point(gradientBrush.StartPoint.Y, gradientBrush.StartPoint.X);
                    gradientBrush.EndPoint   = new Point(gradientBrush.EndPoint.Y, gradientBrush.EndPoint.X);
                }

                drawingContext.DrawRectangle(brush,
                                             null,
                                             new Rect(dLeft, 1, dWidth, Height - BorderThickness));
            }

            if (HasIcon)
            {
                dWidth = IconSize;
                brush = SystemManager.FlexBrushes.DropdownIconAreaBackgroundBrush.Clone();
                if (brush is LinearGradientBrush)
                {
                    gradientBrush = brush as LinearGradientBrush;
                    gradientBrush.StartPoint = new Point(gradientBrush.StartPoint.Y, gradientBrush.StartPoint.X);
                    gradientBrush.EndPoint   = new Point(gradientBrush.EndPoint.Y, gradientBrush.EndPoint.X);
                }

                drawingContext.DrawRectangle(brush,
                                             null,
                                             new Rect(dLeft, 1, dWidth, Height - BorderThickness));
            }
            // Draw "AddItemButton" for Designer-mode/RibbonBarDesigner
            DrawAddItemButtonAreaDuringDesignMode(drawingContext);
        }
        
        /// <summary>
        /// Draws the extra line-height strip that MeasureSize adds at the bottom in design mode. It
        /// does nothing at runtime.
        /// </summary>
        private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
        {        	
            if (!DesignMode) return;
            
            Pen pen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.LightGray),4);
            Rect rectButton = new Rect(0, Height - LineHeight, Width, LineHeight);
            
            drawingContext.DrawRectangle(SystemColors.MenuBrush, pen, rectButton);
        }

        /// <summary>
        /// The first attached button flagged Hit. OnMouseMove sets that flag through HitTestItem,
        /// so keyboard navigation starts from the item under the pointer.
        /// </summary>
        [Browsable(false)]
        protected FlexToolBarBaseButton HitButton
        {
            get 
            {
                foreach (UIElement element in Children)
                {
                    if (!(element is FlexToolBarBaseButton)) continue;

                    FlexToolBarBaseButton baseButton = element as FlexToolBarBaseButton;
                    if (baseButton.Hit) return baseButton;
                }
                return null;
            }
        }

        internal void UpdateShaderPanel()
        {
            // While the docking manager is running its own animation, the shadow is only stored as
            // OriginalEffect instead of being applied directly.
            if (TallaTorDockingManager.DoingAnimation)
            {
                m_ShaderPanel.OriginalEffect          = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
                return;
            }
            m_ShaderPanel.Effect = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
        }
        
        /// <summary>
        /// Static metadata callback that forwards to the virtual instance hook, so derived menus
        /// can react to width changes.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexDropDownMenu)) return;
            
            FlexDropDownMenu control = sender as FlexDropDownMenu;
            control.WidthChangedEvent();              
        }
        
        protected virtual void WidthChangedEvent()
        {
        	// In the designer, once an Arrange has recorded bounds, the stored rectangle takes the
        	// new width, so Bounds reflects edits made in the designer.
        	if (!DesignMode || m_rectBounds.IsEmpty) return;
        	
            m_rectBounds.Width    = base.Width;
        }
        
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexDropDownMenu)) return;
            
            FlexDropDownMenu control = sender as FlexDropDownMenu;
            control.HeightChangedEvent();    
        }
        
        protected virtual void HeightChangedEvent()
        {
        	if (!DesignMode || m_rectBounds.IsEmpty) return;
        	
            m_rectBounds.Height     = base.Height;
        }        

        /// <summary>
        /// Static coercion that delegates to the virtual OnCoerceWidth; the base hook returns the
        /// value unchanged.
        /// </summary>
        private static object CoerceWidth(DependencyObject sender, object value)
        {
            if (!(sender is FlexDropDownMenu)) return value;

            FlexDropDownMenu control = sender as FlexDropDownMenu;
            return control.OnCoerceWidth(sender,value);        
        }
        
        protected virtual object OnCoerceWidth(DependencyObject sender, object value)
        {
            return value;
        }

        private static object CoerceHeight(DependencyObject sender, object value)
        {
            if (!(sender is FlexDropDownMenu)) return value;
            
            FlexDropDownMenu control = sender as FlexDropDownMenu;
            return control.OnCoerceHeight(sender, value);
        }

        protected virtual object OnCoerceHeight(DependencyObject sender, object value)
        {
            return value;
        }

        /// <summary>
        /// A drag starts only in customization mode, with the left button down, an item hit and a
        /// recorded press point, once the pointer has moved at least 5 pixels on either axis. For
        /// example, a press at (100,50) and a pointer at (103,56) gives dy = 6, so a drag starts.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (!TorsaVoToolItemManager.CustomizationMode) return false;
            if (e.LeftButton != MouseButtonState.Pressed) return false;
            if (HitItem == null) return false;

            Point ptMousePosAtMDIFrameBeforeDragging = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bInvalid = MathUtil.MyUtil.IsPointInvalid(ptMousePosAtMDIFrameBeforeDragging);
            
            if (bInvalid)
            	return false;

            Point ptCurMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            double dXDiff = Math.Abs(ptCurMousePosAtMDIFrame.X - ptMousePosAtMDIFrameBeforeDragging.X);
            double dYDiff = Math.Abs(ptCurMousePosAtMDIFrame.Y - ptMousePosAtMDIFrameBeforeDragging.Y);

            if (dXDiff >= 5.0 || dYDiff >= 5.0) return true;
            return false;
        }

        /// <summary>
        /// Positions the drag insertion marker, rotated by 90 and as wide as its target. With no
        /// hit item it is centered on the whole menu. Otherwise it is centered horizontally on the
        /// hit item and placed on its top edge when the pointer is in the upper half, or its bottom
        /// edge otherwise, matching GetInsertIndex.
        /// </summary>
        private void UpdateInsertedItemSymbol(UIElement hitItem,Point ptMousePosAtMDIFrame)
        {
            double dCenterX = double.NaN;
            double dCenterY = double.NaN;

            if (hitItem == null)
            {
                Rect newRect = BoundsAtMDIFrame;

                TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = newRect.Width;                                  
                dCenterX = newRect.Left + newRect.Width / 2;
                dCenterY = newRect.Top + newRect.Height / 2;
            }
            else
            {
                Point ptMousePosInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
                Point ptMousePosInElementCoord = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosInScreenCoord);
                Rect elementRect = TallaTorUtil.GetBoundsAtMDIFrame(hitItem as FrameworkElement,DesignMode);
                if (elementRect.IsEmpty) return;
                
                TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = elementRect.Width;

                dCenterX = elementRect.Left + elementRect.Width / 2;
                if (ptMousePosInElementCoord.Y <= elementRect.Height / 2)
                {
                    dCenterY = elementRect.Top;               
                }
                else
                {
                    dCenterY = elementRect.Bottom;
                }
            }

            TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle           = 90;
            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType              = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(dCenterX, dCenterY);
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
        }

        /// <summary>
        /// Converts the pointer position to an index in Items: the hit item's own index for its
        /// upper half, or the next index for its lower half. For example, with the hit item at
        /// index 2 and 22 pixels tall, a pointer at y = 15 is past 11, so the result is 3. It
        /// returns -1 when there is no hit, the item is not in Items, or its bounds are empty.
        /// </summary>
        private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            if (hitItem == null) return -1;
            Point ptMousePosInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
            Point ptMousePosInElementCoord = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosInScreenCoord);

            int nHitIndex = Items.IndexOf(hitItem);
            if (nHitIndex == -1) return -1;

            Rect elementRect = TallaTorUtil.GetBoundsAtMDIFrame(hitItem as FrameworkElement,DesignMode);
            if (elementRect.IsEmpty) return -1;
            
            if (ptMousePosInElementCoord.Y > elementRect.Height / 2)
                nHitIndex++;

            return nHitIndex;
        }

        /// <summary>
        /// Moves an item already in Items to an insertion index counted in the list before removal.
        /// Moving downward, the removal shifts the later slots up by one, so the item is inserted
        /// at nIndex-1. For example, moving A from index 0 to slot 3 in A,B,C,D first removes it
        /// (B,C,D) and then inserts it at 2, giving B,C,A,D.
        /// </summary>
        private void MoveItem(int nIndex, UIElement button)
        {
            if (!(Items.Contains(button))) return;
            // nIndex may equal the count, which means appending at the end.
            if (nIndex < 0 || nIndex > Items.Count()) return;

            int nMoveItemIndex = Items.IndexOf(button);
            if (nMoveItemIndex >= nIndex)
            {
                Items.Remove(button);
                Items.Insert(nIndex, button);
            }
            else
            {
                Items.Remove(button);
                Items.Insert(nIndex - 1, button);
            }
        }

        /// <summary>
        /// Inserts an item taken from another container. A toolbar button is first converted with
        /// GenerateItem, which wraps toolbar buttons into menu items. If its original still belongs
        /// to another container, a clone is inserted; otherwise the generated item is inserted and
        /// the original is adopted by this list.
        /// </summary>
        internal void InsertItem(int nIndex, UIElement button)
        {
            if (button == null) return;
            if (Items.Contains(button)) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;

            UIElement elementToInsert = button;
            if (button is FlexToolBarBaseButton)
            {            	
                FlexToolBarBaseButton buttonOrg = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)button);
                FlexToolBarBaseButton buttonGenerated = GenerateItem(buttonOrg);
                if (buttonOrg.Owner != null && button != buttonOrg && buttonOrg.Parent != this)
                {
                    elementToInsert = TorsaVoToolItemManager.CloneItem(buttonGenerated, false);                    
                }
                else
                {
                    elementToInsert             = buttonGenerated;
                    buttonOrg.Owner   = Items; //when customize,need to change the owner here
                }
            }
            Items.Insert(nIndex, elementToInsert);
        }

        /// <summary>
        /// Inserts a copy of an item: a new separator for a separator, or a generated or cloned
        /// menu item for a button. A button already in this menu is rejected.
        /// </summary>
        internal void CopyItem(int nIndex, FlexBaseToolItem item)
        {
            if (item == null) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;

            FlexBaseToolItem newItem = null;
            if (item is FlexSeparator)
            {
                newItem = new FlexSeparator();
            }
            else if (item is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                if (Items.Contains(button)) return;
                
                FlexToolBarBaseButton buttonOrg = TorsaVoToolItemManager.GetOriginalButton(button);
                FlexToolBarBaseButton buttonGenerated = GenerateItem(buttonOrg);
                if (buttonOrg.Owner != null && buttonOrg.Parent != this)
                {                                        
                    newItem =  TorsaVoToolItemManager.CloneItem(buttonGenerated, false);                    
                }
                else
                {
                    newItem             = buttonGenerated;
                    buttonOrg.Owner   = Items; //when customize,need to change the owner here
                }
            }
            Items.Insert(nIndex, newItem);
        }

        /// <summary>
        /// Creates a new container item at nIndex. Only drop-down, split and submenu types are
        /// accepted, and the first two are turned into submenus because a menu hosts them as
        /// cascading items.
        /// </summary>
        internal void CreateItem(int nIndex, object obj)
        {
            if (!(obj is TOOLCONTAINER_TYPEID)) return;
            
            TOOLCONTAINER_TYPEID eTypeID = (TOOLCONTAINER_TYPEID)obj;
            switch (eTypeID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    break;
                default:
                    return;
            }
            if (nIndex < 0 || nIndex > Items.Count()) return;

            if (eTypeID == TOOLCONTAINER_TYPEID.DROPDOWNBUTTON
                || eTypeID == TOOLCONTAINER_TYPEID.SPLITBUTTON)
            {
                eTypeID = TOOLCONTAINER_TYPEID.SUBMENU;
            }

            FlexBaseToolItem newItem = TorsaVoToolItemManager.CreateCustomizationContainer(eTypeID);            
            newItem.Visibility = Visibility.Visible;
            
            Items.Insert(nIndex, newItem);
            
            // The new item becomes the selection, and a drop-down item opens its submenu at once,
            // so items can be dropped into it right away.
            TorsaVoToolItemManager.SelectedItemDuringCustomization = newItem;

            if (newItem is BaseDropDownButton)
            {
            	BaseDropDownButton button = newItem as BaseDropDownButton;
            	button.ShowSubMenu();
            }
        }

        /// <summary>
        /// Removes an item from this menu and resizes. An open submenu is closed first. A cloned
        /// button is unregistered and destroyed. A non-cloned button owned by this list is
        /// released, unless it is moving to another container, which keeps ownership for the
        /// receiver.
        /// </summary>
        internal void DeleteItem(UIElement element,bool bMoveToOtherContainer)
        {
            if (!(Items.Contains(element))) return;
            
            if (element is BaseDropDownButton)
            {
                BaseDropDownButton item = element as BaseDropDownButton;
                item.CloseSubMenu(true);
            }
			
            Items.Remove(element);
            if (element is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;                
                
                if (item.IsClonedItem)
                {
                    TorsaVoToolItemManager.RemoveToolItem(item);                    
                    item.Destroy(false);
                   	item = null;
                }
                else if (!bMoveToOtherContainer && item.Owner == Items)
                {
                    item.Owner = null;
                }
            }
            Size sz = MeasureSize();
            if (!sz.IsEmpty)
            {
	            Width  = sz.Width;
	            Height = sz.Height;
	            Refresh();
            }
		}

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        internal DropDownMenuSettings Settings
        {
            set { m_Settings = value; }
            get { return m_Settings; }
        }

        /// <summary>
        /// Finds or registers the settings entry for this menu's ID. An ID of -1 has no persistent
        /// identity, and an existing entry found by ID is kept as it is.
        /// </summary>
        internal virtual void CreateSettings()
        {
            long lID = -1;
            string strTitle = null;
            GetIDAndTitle(ref lID, ref strTitle);
            if (lID == -1) return;
            
            if (TallaTorDockingManager.MDIParent.Settings.GetDropDownMenuSettingsByID(lID, ref m_Settings))
            	return;
            
            if (m_Settings == null)
            {
                m_Settings = new DropDownMenuSettings();
                m_Settings.ID = lID;
                m_Settings.Title = strTitle;
                TallaTorDockingManager.MDIParent.Settings.AddDropDownMenuSetting(ref m_Settings);
            }
        }

        /// <summary>
        /// Applies the saved item layout before the menu is shown. The current items are recorded
        /// as defaults first, so they can be restored later. Without saved settings a new entry is
        /// created and the current items stay. With saved settings, Items is rebuilt from the
        /// stored IDs and Children follows through ReloadItems.
        /// </summary>
        internal virtual bool LoadSettings()
        {
            if (DesignMode) return true;
            
            SaveDefaultSettings();

            long lID = -1;
            string strTitle = null;
            GetIDAndTitle(ref lID, ref strTitle);

            if (!TallaTorDockingManager.MDIParent.Settings.GetDropDownMenuSettingsByID(lID, ref m_Settings))
            {
                CreateSettings();
                
                return true;
            }
             
            // LoadItems suppresses the reload itself, so ReloadItems is called explicitly
            // afterward.
            LoadItems();
            ReloadItems();

            if (this is ContextMenuDropDown)
            {
                ContextMenuDropDown menu = this as ContextMenuDropDown;
                menu.Text = m_Settings.Title;
            }            

            return true;
        }

        /// <summary>
        /// Writes this menu's ID, title and current item-ID order into its settings and recurses
        /// into every submenu. Menus without a persistent ID, or whose ID is not marked as
        /// layout-persistent, are skipped.
        /// </summary>
        internal virtual void SaveSettings()
        {
            if (DesignMode || Settings == null) return;

            long lID = -1;
            string strTitle = null;
            GetIDAndTitle(ref lID, ref strTitle);
            if (lID == -1) return; //This means that this is an subMenu of MenuItem, we don't need to save it

            if (!ResourcesManager.IsObjectLayoutPersistent(lID))
                return;

            Settings.ID = lID;
            Settings.Title = strTitle;

            Settings.CreatedByTallaTorSuite = IsCreatedByTallaTorSuite();
                            
            // Loaded marks the entry as saved, so LoadItems(), with its guard, applies the stored
            // list even when it is null.
            Settings.Loaded = true;
            UpdateItemsInfoForSettings(ref m_Settings);

            foreach (UIElement element in Items)
            {
                if (element is BaseDropDownButton)
                {
                    BaseDropDownButton button = element as BaseDropDownButton;
                    if (button.SubMenu != null)
                    {
                        button.SubMenu.SaveSettings();
                    }
                }
            }
        }

        /// <summary>
        /// Takes a one-time snapshot of the current item IDs; a cloned button records its
        /// original's ID, and every non-button records -1. For example, a menu of buttons with IDs
        /// 101 and 102 around a separator gives {101,-1,102}. Later calls return early once the
        /// snapshot exists.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        {
            if (DesignMode || m_lsDefaultVisibleItemIDs != null) return;

            int nCount = Items.Count();
            if (nCount == 0) return;

            List<long> lsIds = new List<long>();

            foreach (UIElement element in Items)
            {
                if (element == null) continue;
                long lID;

                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    lID = button.ID;
                    if (button.IsClonedItem)
                    {
                        lID = button.OriginalButton.ID;
                    }
                    
                    lsIds.Add(lID);
                }
                else
                {
                    lsIds.Add(-1);
                }
            }

           
            if (lsIds.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[lsIds.Count];
                lsIds.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }

        /// <summary>
        /// Rebuilds the items from the default snapshot, resynchronizes Children, does the same for
        /// every submenu, and then sizes the menu to its content.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs == null) return;

            LoadItems(m_lsDefaultVisibleItemIDs);
            ReloadItems();

            foreach (UIElement element in Items)
            {
                if (element is BaseDropDownButton)
                {
                    BaseDropDownButton button = element as BaseDropDownButton;
                    if (button.SubMenu != null)
                    {
                        button.SubMenu.RestoreDefaultSettings();
                    }
                }
            }
            
            Size size = MeasureSize();
            if (!size.IsEmpty)
            {
            	Width  = size.Width;
            	Height = size.Height;
            }
        }

        /// <summary>
        /// Works out the persistent identity. A submenu uses its owning button's original ID and
        /// has no title, and a context menu uses its own ID and text. Any other menu keeps -1,
        /// which means it is not persisted.
        /// </summary>
        protected void GetIDAndTitle(ref long lID, ref string szTitle)
        {
            lID        = -1;
            szTitle    = null;
            
            if (AssociatedElement != null && AssociatedElement is BaseDropDownButton)
            {
                BaseDropDownButton button = AssociatedElement as BaseDropDownButton;
                FlexToolBarBaseButton baseButton = TorsaVoToolItemManager.GetOriginalButton(button);
                lID = baseButton.ID;

                return;
            }

            if (this is ContextMenuDropDown)
            {
                ContextMenuDropDown menu = this as ContextMenuDropDown;
                lID = menu.ID;
                szTitle = menu.Text;
            }
        }

        private bool IsCreatedByTallaTorSuite()
        {
            if (this is ContextMenuDropDown)
            {
            	ContextMenuDropDown menu = this as ContextMenuDropDown;
            	return menu.CreatedByTallaTorSuite;
            }            
            
            return false;
        }

        /// <summary>
        /// Writes the item-ID list into settings. When customization is not available, the stored
        /// list is a copy of the default snapshot, so the layout the user sees cannot drift.
        /// Otherwise it is the current order, using original IDs for clones and -1 for non-buttons,
        /// and null for an empty menu.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref DropDownMenuSettings settings)
        {
            if (settings == null) return;

            if (!TorsaVoToolItemManager.Customizationable)
            {
                long[] lsDefaultID = m_lsDefaultVisibleItemIDs;
                if (lsDefaultID != null && lsDefaultID.Length > 0)
                {
                    settings.ItemIDs = new long[lsDefaultID.Length];
                    lsDefaultID.CopyTo(settings.ItemIDs, 0);
                }
                else
                {
                    settings.ItemIDs = null;
                }

                return;
            }
            
            int nCount = Items.Count();
            if (nCount == 0)
            {
                settings.ItemIDs = null;
                return;
            }

            List<long> lsIds = new List<long>();

            foreach (UIElement element in Items)
            {
                if (element == null) continue;
                long lID;

                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    lID = button.ID;
                    if (button.IsClonedItem)
                    {
                        lID = button.OriginalButton.ID;
                    }

                    lsIds.Add(lID);
                }
                else
                {
                    lsIds.Add(-1);
                }
            }

            if (lsIds.Count > 0)
            {
                settings.ItemIDs = new long[lsIds.Count];
                lsIds.CopyTo(settings.ItemIDs);
            }
            else
            {
                settings.ItemIDs = null;
            }
        }

        /// <summary>
        /// Rebuilds Items in the order of lsItemIDs. Each ID takes the first matching existing
        /// item, which is then removed from Items, so repeated IDs and separators match successive
        /// items. For example, [A(1), separator, B(2)] loaded with {2,-1,1} becomes [B, separator,
        /// A]. A -1 with no separator left creates one, and an unknown ID is looked up in the tool
        /// item registry. Cloned items left over are destroyed.
        /// </summary>
        protected void LoadItems(long[] lsItemIDs)
        {
            // The flag keeps Items_CollectionChanged from saving and reloading on every Insert and
            // Remove; callers run ReloadItems once at the end.
            DuringReloadItems = true;
            FlexCollection<UIElement> newItems = new FlexCollection<UIElement>();
            if (lsItemIDs != null)
            {
                foreach (long lID in lsItemIDs)
                {
                    int nItemIndex = FindItemByID(lID);
                    if (nItemIndex == -1)
                    {
                        if (lID == -1)
                        {
                            newItems.Add(new FlexSeparator());
                        }
                        else
                        {
                            FlexToolBarBaseButton toolItem;
                            if (TorsaVoToolItemManager.GetToolItem(lID, out toolItem))
                            {
                                FlexToolBarBaseButton baseButton = GenerateItem(toolItem);
                                // A registered item that already belongs to another container is
                                // cloned, so the two containers do not share one element.
                                if (baseButton.Owner != null && baseButton.Parent != this)
                                {
                                    baseButton = TorsaVoToolItemManager.CloneItem(baseButton, true);
                                }
                                
                                baseButton.Owner = Items;                                
                                newItems.Add(baseButton);
                            }
                        }
                    }
                    else
                    {
                        newItems.Add(Items[nItemIndex]);
                        Items.RemoveAt(nItemIndex);
                    }
                }
            }

            int i;

            // remove cloned toolItems in toolBar button association list
            for (i = Items.Count() - 1; i >= 0; i--)
            {
                FlexToolBarBaseButton toolBarButton = Items[i] as FlexToolBarBaseButton;
                if (toolBarButton != null && toolBarButton.IsClonedItem)
                {
                    toolBarButton.Destroy(true);
                    toolBarButton = null;
                }
            }            
            Items.Clear();


            Items.AddRange(newItems);
            newItems.Clear();
            DuringReloadItems = false;
        }
        
        protected virtual void LoadItems()
        {
            // Nothing is loaded when there are no settings, or when the settings were never saved
            // and hold no IDs.
            if (Settings == null || (Settings.ItemIDs == null && Settings.Loaded == false)) return;
            LoadItems(Settings.ItemIDs);
        }

        /// <summary>
        /// Accepts only the drop-down, split and submenu container types, the same set that
        /// CreateItem builds.
        /// </summary>
        private bool CanItemBeDropped_FromSubContainerListBox(object obj)
        {
            if (obj == null) return false;

            if (!(obj is TOOLCONTAINER_TYPEID)) return false;
            TOOLCONTAINER_TYPEID eTypeID = (TOOLCONTAINER_TYPEID)obj;
            switch (eTypeID)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    break;
                default:
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// The allowed set of item types for drag-drop into a menu. Any other tool item type is
        /// refused, and the drag shows no effect.
        /// </summary>
        private bool CanItemBeDropped(FlexBaseToolItem item)
        {
            if (item == null) return false;
            if (item is FlexMenuItem ||
                item is FlexToolBarButton ||
                item is FlexToolBarComboBox ||
                item is FlexToolBarSlider ||
                item is FlexToolBarTextBox ||
                item is FlexSeparator ||
                item is FlexToolBarDropDownButton ||
                item is FlexToolBarSplitButton)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Turns a toolbar split, drop-down or plain button, or the original behind a clone, into a
        /// new FlexMenuItem built from that original. Any other type is returned as the original
        /// itself.
        /// </summary>
        private FlexToolBarBaseButton GenerateItem(FlexToolBarBaseButton button)
        {
            FlexToolBarBaseButton originalButton = (button.OriginalButton != null ?
                                                    button.OriginalButton : button);

            if (originalButton is FlexToolBarSplitButton
                || originalButton is FlexToolBarDropDownButton
                || originalButton is FlexToolBarButton)
            {
                FlexMenuItem newButton = new FlexMenuItem(originalButton);
                return newButton;
            }
            return originalButton;
        }

        internal virtual bool InsideContainerPreviewer
        {
            // Assignments are ignored; the value always comes from the owning toolbar button, and
            // is false for any other owner.
            set { }
            get 
            {
                if (AssociatedElement is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = AssociatedElement as FlexToolBarBaseButton;
                    return button.InsideContainerPreviewer;
                }
                return false;
            }
        }

        /// <summary>
        /// Linear search for an item by persistent ID. A -1 matches the first separator, and
        /// buttons are compared by their original button's ID, so clones match the ID they were
        /// made from.
        /// </summary>
        protected int FindItemByID(long nID)
        {
            int nCount = Items.Count();
            int i;
            for (i=0;i<nCount;i++)
            {
                UIElement element = Items[i];
                if (nID == -1 && element is FlexSeparator) return i;

                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    FlexToolBarBaseButton buttonOrg = TorsaVoToolItemManager.GetOriginalButton(button);
                    if (buttonOrg.ID == nID) return i;
                }
            }

            return -1;
        }
    }
}
