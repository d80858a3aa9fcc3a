/*
 * Implements one tab in a ribbon menu: a checkable header that opens and closes a drop-down
 * FlexRibbonPanel and draws its own caption, icon and highlight. Mouse, keyboard and hover-timer
 * input all funnel into ShowRibbonPanel and CloseRibbonPanel, which coordinate with the parent
 * FlexRibbonMenu so that only one sub panel is open at a time and a pinned menu stays open. The
 * panel is held in m_Panel rather than as a visual child: on load, or when first needed, any panel
 * found in Children is taken over and Children is cleared. Size comes from MeasureSize, and
 * OnRender, TextArea and IconArea reuse that measured box to centre text and icon. Most overridden
 * input and lifecycle hooks also forward a COMMAND_EVENT through TallaTorUtil.ExecuteCommand so
 * that outside command handlers can react.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Resources;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Timers;
using System.Windows.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Windows.Design.Interaction;
using TallaTor;

using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using Binding = System.Windows.Data.Binding;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Cursors = System.Windows.Input.Cursors;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;


namespace TallaTor
{
    /// <summary>
    /// Tab header of a ribbon menu, shown in the designer toolbox, whose drop-down content is a
    /// FlexRibbonPanel reached through RibbonPanel and whose visual tree normally holds only the
    /// header (plus m_Border while it is selected during customization).
    /// </summary>
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable( true )]
    public class FlexRibbonMenuTab : FlexToolBarBaseButton
    {

        /// <summary>
        /// Builds a tab tied to another button through the base constructor; the Text getter later
        /// returns OriginalButton.Text for such a tab outside design mode, so the "Tab" set here
        /// only shows through in design mode.
        /// </summary>
        public FlexRibbonMenuTab( FlexToolBarBaseButton originalButton )
            : base( originalButton )
        {
            Text = "Tab";
        }


        /// <summary>
        /// Default caption "Tab" so a new tab is visible and measurable before the user names it.
        /// </summary>
        public FlexRibbonMenuTab()
        {
            Text = "Tab";
        }


        /// <summary>
        /// Runs once per type, before any instance exists, so every tab picks up its own default
        /// style and starts out focusable.
        /// </summary>
        static FlexRibbonMenuTab()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexRibbonMenuTab), new FrameworkPropertyMetadata(typeof(FlexRibbonMenuTab)));
            // Focusable must be true for the keyboard overrides below (ProcessKeyDown with Left,
            // Right and Enter) to receive input at all.
            FocusableProperty.OverrideMetadata(typeof(FlexRibbonMenuTab), new UIPropertyMetadata(true));  
        }


        /// <summary>
        /// Design-time only: when the designer drops a FlexRibbonPanel into the tab, the panel is
        /// adopted as this tab's RibbonPanel.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // IsInitialized keeps this from running while XAML is still building the tree; during
            // loading, RibbonMenuTab_Loaded does the adoption instead.
            if( DesignMode && IsInitialized && visualAdded != null && visualAdded is FlexRibbonPanel )
            {
                RibbonPanel = visualAdded as FlexRibbonPanel;
                RibbonPanel.AssociatedElement = this;

                // If the designer's current selection is neither this tab nor something inside it,
                // the panel is detached from the tab again, so only the tab being edited shows its
                // panel on the design surface.
                object selected = DesignerUtility.GetSelectedItem(this);
                if( selected != (object)this && DesignerUtility.IsSelectedItemMyDescendant(this) == false )
                {
                    TallaTorUtil.DisConnectFromParent(visualAdded as FrameworkElement);
                    return;
                }

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Draws the hover/open decoration around the tab; it is configured only at runtime in
        /// Initialize, shown by ShowRibbonPanel and closed by CloseRibbonPanel, OnMouseLeave (when
        /// there is no panel) and Destroy.
        /// </summary>
        BaseButtonDecorator m_Decorator = new BaseButtonDecorator( );
        /// <summary>
        /// Sets up checkable behaviour and attaches the four lifecycle handlers; Destroy detaches
        /// exactly these handlers, so any handler added here also has to be removed there.
        /// </summary>
        protected override void Initialize( )
        {
            base.Initialize();

            if( DesignMode == false )
            {
                m_Decorator.AssociatedElement = this;
                m_Decorator.Background = Brushes.Transparent;
                m_Decorator.BorderBrush = SystemColors.ActiveBorderBrush;
                m_Decorator.BorderThickness = 2;
            }

            // A tab is checkable because Checked marks it as the open tab: ShowRibbonPanel sets
            // it, CloseRibbonPanel clears it, and OnRender and GetBorder change the look from it.
            IsCheckable = true;
            Opacity = 1;

            SizeChanged += new SizeChangedEventHandler(RibbonMenuTab_SizeChanged);
            Initialized += new EventHandler(RibbonMenuTab_Initialized);
            IsEnabledChanged +=new DependencyPropertyChangedEventHandler(RibbonMenuTab_IsEnabledChanged);
            Loaded += new RoutedEventHandler(RibbonMenuTab_Loaded);   
        }


        /// <summary>
        /// Tears the tab down; an unforced call does nothing unless the tab is a clone or custom
        /// defined, so built-in tabs survive ordinary cleanup and go away only with bForced.
        /// </summary>
        public override void Destroy(bool bForced)
        {
            if( IsClonedItem == false && TallaTorUtil.IsCustomDefined( this ) == false && bForced == false )
            {
                return;
            }


            // Animations and the hover timer are stopped before base.Destroy, so no pending timer
            // tick can marshal ShowRibbonPanel onto a tab that is being destroyed.
            StopAllButtonAnimation( );   
            DestroyShowDelayTimer();
            base.Destroy(bForced);


            // Unhooks the panel's Loaded and Unloaded handlers that the RibbonPanel setter
            // attached; m_Panel itself is left assigned.
            if( m_Panel != null )
            {
                m_Panel.Unloaded -= new RoutedEventHandler(Panel_Unloaded);
                m_Panel.Loaded -= new RoutedEventHandler(Panel_Loaded);   
            }

            SizeChanged -= new SizeChangedEventHandler(RibbonMenuTab_SizeChanged);
            Initialized -= new EventHandler(RibbonMenuTab_Initialized);
            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(RibbonMenuTab_IsEnabledChanged);
            Loaded -= new RoutedEventHandler(RibbonMenuTab_Loaded);

            // Without a live panel, the stored custom settings are removed by ID through the
            // static helper; with one, the panel's own Destroy is called instead.
            if( RibbonPanel == null )
            {
                RemoveCustomDefinedData( ID );
            }
            else
            {
                RibbonPanel.Destroy( );
            }


            m_Decorator.Close( );
        }


        /// <summary>
        /// Deletes the persisted data for a tab's panel: it looks up the panel settings stored
        /// under lID and removes each category listed in VIDs before removing the panel entry
        /// itself under the same ID, which works because the RibbonPanel setter gives the panel the
        /// tab's ID.
        /// </summary>
        internal static void RemoveCustomDefinedData( long lID )
        {
            FlexRibbonPanelSettings rps = null;
            if (TallaTorDockingManager.MDIParent.Settings.GetRibbonPanelSettingsByID( lID, ref rps ) )
            {
                // VIDs may be null in stored settings, in which case no category data is removed
                // and only the panel entry goes.
                if( rps.VIDs != null)
                {
                    foreach (long id in rps.VIDs)
                    {
                        FlexRibbonCategory.RemoveCustomDefinedData( id );
                    } 
                }
            }

            FlexRibbonPanel.RemoveCustomDefinedData(lID );
        }


        /// <summary>
        /// Refresh redraws the tab, since OnRender, DrawText and DrawIcon all choose different
        /// brushes, weights and opacity depending on IsEnabled.
        /// </summary>
        protected void RibbonMenuTab_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh( );
            foreach( UIElement obj in Children )
            {

            }
        }


        /// <summary>
        /// On load, a FlexRibbonPanel declared as the first child in markup is moved out of the
        /// visual tree into RibbonPanel; Children is then cleared, so any other declared children
        /// are dropped as well.
        /// </summary>
        protected void RibbonMenuTab_Loaded(object sender, RoutedEventArgs e)
        {
            int nCount = Children.Count;
            if( nCount > 0 )
            {
                UIElement ui = Children[0];  
                if( ui is FlexRibbonPanel )
                {
                    RibbonPanel = ui as FlexRibbonPanel;
                    RibbonPanel.AssociatedElement = this;   
                }

                Children.Clear( );  
            }
            

            // The tab sizes itself from its text and icon; if MeasureSize yields Size.Empty, the
            // current Width and Height are kept.
            Size s = MeasureSize( false, ParentDockStyle );
            if (s.IsEmpty == true)
            {
                return;
            }
            Width = s.Width;
            Height = s.Height;
        }


        /// <summary>
        /// In design mode clipping is switched off entirely, matching the design branch of
        /// UpdateClipRegion, so the tab and its adopted panel can draw outside the tab's bounds on
        /// the design surface.
        /// </summary>
        protected void RibbonMenuTab_Initialized(object sender, EventArgs e)
        {
            if (DesignMode == true)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }   
        }
         

        /// <summary>
        /// The clip geometry built in UpdateClipRegion depends on Width and Height, so it has to be
        /// rebuilt on every size change.
        /// </summary>
        protected void RibbonMenuTab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRegion();
        }


        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }



        #region Show / Close panel operation

        #region Show delay operation


        /// <summary>
        /// Starts the hover delay that opens the panel after the mouse rests on the tab; it does
        /// nothing when the tab is disabled, when hover opening is off
        /// (m_bMouseHoverShowDropDownMenu defaults to false), or when a timer is already running,
        /// so repeated MouseEnter events never stack timers.
        /// </summary>
        private void CreateShowDelayTimer()
        {
            if (IsEnabled == false)
            {
                return;
            }

            if (MouseHoverShowDropDownMenu == false)
            {
                return;
            }

            if( m_ShowDelayTimer != null )
            {
                return;
            }

            m_ShowDelayTimer = new System.Timers.Timer();
            m_ShowDelayTimer.Elapsed += new ElapsedEventHandler(ShowDelayTimer_Elapsed);
            // System.Timers.Timer counts Interval in milliseconds, so the panel opens after one
            // second of hovering; the timer is not one-shot, but ShowRibbonPanel destroys it on
            // its first tick.
            m_ShowDelayTimer.Interval = 1000;
            m_ShowDelayTimer.Start();
        }


        /// <summary>
        /// Stops and disposes the hover timer and clears the field; safe to call repeatedly, since
        /// a null field returns at once. ShowRibbonPanel, OnMouseLeave and Destroy all call it.
        /// </summary>
        private void DestroyShowDelayTimer()
        {
            if( m_ShowDelayTimer == null )
            {
                return;
            }

            m_ShowDelayTimer.Elapsed -= new ElapsedEventHandler(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer.Stop( );
            m_ShowDelayTimer.Dispose( );
            m_ShowDelayTimer = null;

        }


        /// <summary>
        /// Elapsed arrives on a thread-pool thread, so the panel is opened by posting to the MDI
        /// parent's dispatcher; the null check drops a tick that fires after the timer was
        /// destroyed.
        /// </summary>
        protected void ShowDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if( m_ShowDelayTimer == null )
            {
                return;
            }

            // DispatcherPriority.Send places the call ahead of other pending dispatcher work, so
            // the panel opens as soon as the UI thread is free.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate()
                                                {
                                                    ShowRibbonPanel(this);
                                                }));
        }


        /// <summary>
        /// Static entry point used by the dispatcher callback; it always opens with animation.
        /// </summary>
        static internal void ShowRibbonPanel(FlexRibbonMenuTab tab)
        {
            tab.ShowRibbonPanel(true);
        }

        #endregion





        /// <summary>
        /// Closes this tab's panel; unless bForceClosed is set, it leaves a pinned menu open and
        /// also leaves the panel open while the mouse is over the tab (Hit), so moving back onto
        /// the tab does not close it.
        /// </summary>
        public void CloseRibbonPanel( bool bAnimated, bool bForceClosed )
        {
            if (RibbonMenu.Pinned == true && bForceClosed == false)
            {
                return;
            }

            // A panel with no Parent is already closed, so this returns without firing
            // DROPDOWN_CLOSED a second time.
            if (RibbonPanel == null || RibbonPanel.Parent == null || (bForceClosed == false && Hit == true))
            {
                return;
            }   

            RibbonPanel.Close(bAnimated);
            m_Decorator.Close( );
            // Clearing Checked goes through CheckedChangedCallback, which resets the panel's
            // Expanding flag and updates the hover animation.
            Checked = false;

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROPDOWN_CLOSED, new EventArgs());
            
        }




        /// <summary>
        /// Opens this tab's panel under the parent menu; the menu is first told to close any other
        /// open sub panel, so at most one tab's panel is shown at a time.
        /// </summary>
        public void ShowRibbonPanel(bool bAnimated)
        {
            DestroyShowDelayTimer();

            // Disabled tabs can still be opened in customization mode so their contents can be
            // edited.
            if (IsEnabled == false && TorsaVoToolItemManager.CustomizationMode == false)
            {
                return;
            }

            // A tab not hosted directly in a FlexRibbonMenu, such as a detached or cloned copy,
            // never opens a panel.
            if ((Parent is FlexRibbonMenu) == false)
            {
                return;
            }

            FlexRibbonMenu menu = Parent as FlexRibbonMenu;

            menu.CloseSubPanel(this, bAnimated);

            // Already the selected tab, with its panel parented at the same place as the menu: the
            // panel counts as open and nothing more is done.
            if (menu.SelectedTab == this &&
                RibbonPanel != null && RibbonPanel.Parent != null && RibbonPanel.Parent == menu.Parent)
            {
                return;
            }

            if( TorsaVoToolItemManager.CustomizationMode == true )
            {
                Refresh( );
            } 

            m_Decorator.Show( );
            

            // The panel is created before Checked is set, because the RibbonPanel setter itself
            // calls ShowRibbonPanel when Checked is already true; setting Checked first would open
            // the panel through that path as well.
            CreateRibbonPanel();
            Checked = true;
            RibbonPanel.Show(bAnimated);
            TallaTorUtil.SetFocus(this);

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROPDOWN_OPENING, new EventArgs());

        }




        /// <summary>
        /// Makes sure RibbonPanel exists, reusing a FlexRibbonPanel found as the first visual child
        /// (and clearing Children) or else creating an empty one; an existing panel is kept
        /// unchanged.
        /// </summary>
        private void CreateRibbonPanel( )
        {
            if( RibbonPanel != null )
            {
                return;
            }

            if (Children.Count > 0 && Children[0] is FlexRibbonPanel )
            {
                RibbonPanel = Children[0] as FlexRibbonPanel;
                Children.Clear();
            }
            else
            {
                RibbonPanel = new FlexRibbonPanel();
            }
            
            // Links the panel back to this tab; the RibbonPanel setter has already copied the
            // tab's ID onto it.
            RibbonPanel.AssociatedElement = this; 
        }


        #endregion







        /// <summary>
        /// Keeps the border element the same size as the current border rectangle, and in design
        /// mode sizes each child FlexRibbonPanel from its own MeasureSize, since the designer shows
        /// the panel as a child of the tab.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Rect bdr;
            bdr = GetBorder();
            if (bdr.IsEmpty == false)
            {
                m_Border.Width = bdr.Width;
                m_Border.Height = bdr.Height;
            }

            if( DesignMode )
            {
                foreach( FrameworkElement f in Children )
                {
                    // Only panels of a tab that sits directly in a FlexRibbonMenu are resized,
                    // matching the condition in ArrangeOverride.
                    if( f is FlexRibbonPanel && Parent != null && Parent is FlexRibbonMenu )
                    {
                        FlexRibbonPanel p = f as FlexRibbonPanel;
                        Size s = p.MeasureSize( );
                        p.InvalidateMeasure( );

                        p.Width = s.Width;
                        p.Height = s.Height; 
                    }
                }
            }

            return base.MeasureOverride(availableSize);
        }


        /// <summary>
        /// Arranges the border and, in design mode, places a child panel directly below the tab,
        /// starting at the menu's left edge rather than the tab's.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Marks the tab as having been through layout once, through
            // TallaTorUtil.SetPassInitialMeasure.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Border.Parent != null)
            {
                Rect bdr;
                bdr = GetBorder();
                if (bdr.IsEmpty == false)
                {
                    m_Border.Arrange(bdr);
                }
            }

            if( DesignMode )
            {
                foreach( FrameworkElement f in Children )
                {
                    if( f is FlexRibbonPanel && Parent != null && Parent is FlexRibbonMenu )
                    {
                        FlexRibbonMenu menu = Parent as FlexRibbonMenu;
                        FlexRibbonPanel p = f as FlexRibbonPanel;
                        // Converts the menu's origin to screen coordinates and back into the tab's
                        // coordinates; for a tab 120 pixels right of the menu's left edge p2.X is
                        // -120, so the panel is placed at x = -120, y = Height and lines up with
                        // the menu.
                        Point p1 = TallaTorUtil.ConvertPointToScreenCoord(menu, new Point(0, 0));
                        Point p2 = TallaTorUtil.ConvertPointFromScreenCoord(this, p1);
                        p.SetBounds(new Rect(p2.X, Height, f.Width, f.Height));
                    }
                }
            }

            // The full size offered is accepted unchanged.
            return finalSize;
        }


        /// <summary>
        /// After normal initialization, INITIALIZE is sent so a bound command can set the tab up.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }


        /// <summary>
        /// The following overrides each call the base handler first and then forward the event as
        /// the matching COMMAND_EVENT, so commands see the state after the base class has reacted.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }


        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }


        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }


        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }


        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }


        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);    
        }


        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e); 
        }


        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e); 
        }


        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }


        /// <summary>
        /// Keyboard navigation along the ribbon: Left and Right move the selection to a
        /// neighbouring tab, Enter clicks this one. Input is ignored while a drop-down menu, combo
        /// box or list box is active, so those controls keep their own arrow and Enter keys.
        /// </summary>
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

            if( TallaTorDockingManager.ActiveListBox != null )
            {
                return;
            }


            switch( e.Key )
            {
                case Key.Left:
                    MoveSelectedLeft( );
                    break;
                case Key.Right:
                    MoveSelectedRight( );
                    break;
                case Key.Enter:
                    {
                        RaiseClickEvent( );
                        Refresh( );    
                    }
                    break;
                // Other keys return before Handled is set, so they keep routing to other handlers.
                default:
                    return;
            }

            e.Handled = true;

        }



        /// <summary>
        /// Navigation runs first, then the KEY_DOWN command, then the base handler, so the base and
        /// command handlers can see whether navigation marked the event handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {     
            ProcessKeyDown( e );
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
            base.OnKeyDown(e);
        }


        /// <summary>
        /// Hover handling: it sets Hit and decides whether to switch panels at once or start the
        /// delay timer; a drag with the left button held, or an entry outside VisibleArea, only
        /// runs the base handler.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if( Mouse.LeftButton == MouseButtonState.Pressed )
            {
                base.OnMouseEnter( e );
                return;
            }


            // VisibleArea limits hovering to the visible part of a tab that is partly covered; an
            // empty VisibleArea means the whole tab counts.
            Rect r = VisibleArea;
            if (r.IsEmpty == false)
            {
                if (VisibleArea.Contains(e.GetPosition(this)) == false)
                {
                    base.OnMouseEnter(e);
                    return;
                }
            }


            Hit = true;
            base.OnMouseEnter(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);  


            // With an unpinned menu, if another tab's sub panel is already showing, this tab's
            // panel replaces it at once; otherwise hovering over a tab other than the selected one
            // only starts the one-second delay timer.
            FlexRibbonMenu menu = RibbonMenu;
            if (RibbonMenu != null)
            {
                if (RibbonMenu.Pinned == false)
                {

                    if (menu.VisibleSubPanel != null)
                    {
                        ShowRibbonPanel(true);
                    }
                    else if (menu != null)
                    {
                        if (menu.Pinned == false && menu.SelectedTab != this)
                        {
                            CreateShowDelayTimer();
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Leaving the tab clears Hit and cancels any pending hover-open; the decorator is closed
        /// here only when there is no panel, otherwise CloseRibbonPanel owns closing it.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;

            base.OnMouseLeave(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);  
            DestroyShowDelayTimer();

            if( RibbonPanel == null )
            {
                m_Decorator.Close( );   
            }
        }

        /// <summary>
        /// Refresh is called before the toggle so the pressed look (LeftDown shrinks the border,
        /// font and icon) is drawn.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Refresh();
            ProcessLeftButtonDown();
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// A click is raised on release only if the press also started over the tab, so pressing
        /// elsewhere and releasing here does not fire it.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Refresh();
            if (HitWhenLeftButtonDown == true)
            {
                RaiseClickEvent();
            }

            base.OnMouseLeftButtonUp(e);
        }



        /// <summary>
        /// Toggles the panel: it opens when the tab is not checked or its panel is still animating,
        /// so a click during the opening animation keeps it open; otherwise it closes, subject to
        /// the pinned and hover rules of CloseRibbonPanel.
        /// </summary>
        internal virtual void ProcessLeftButtonDown()
        {
            if (Checked == false || RibbonPanel != null && RibbonPanel.IsAnimating == true)
            {
                ShowRibbonPanel(true);
            }
            else
            {
                CloseRibbonPanel(true, false);
            }
        } 


        /// <summary>
        /// Draws the background, caption and icon; a tab with zero width or height, or one without
        /// a parent at runtime, draws nothing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if( Width == 0 || Height == 0 )
            {
                return;
            }

            if( DesignMode == false && Parent == null )
            {
                return;
            }
       
            if (IsEnabled == true)
            {
                // An open tab (or, in the designer, one whose panel is attached) is filled with a
                // vertical gold gradient: Gold at the top, LightGoldenrodYellow in the middle and
                // Goldenrod at the bottom, inside GetBorder's rectangle.
                if ( (Checked == true) || (RibbonPanel != null && RibbonPanel.Parent != null && DesignMode == true) )
                {    
                    LinearGradientBrush lgb = new LinearGradientBrush();
                    Color c1 = Colors.Gold;
                    Color c2 = Colors.Goldenrod;
                    Color c3 = Colors.LightGoldenrodYellow;
                    lgb.StartPoint = new Point(0.5, 0);
                    lgb.EndPoint = new Point(0.5, 1);
                    lgb.GradientStops.Add(new GradientStop(c1, 0));
                    lgb.GradientStops.Add(new GradientStop(c3, 0.5));
                    lgb.GradientStops.Add(new GradientStop(c2, 1)); 

                    Rect r = GetBorder();
                    RectangleGeometry g = new RectangleGeometry(r, 0, 0);
                    drawingContext.DrawGeometry(lgb, null, g); 
                }
                else
                {
                    Rect r = GetBorder();
                    RectangleGeometry g = new RectangleGeometry(r, 0, 0);
                    drawingContext.DrawGeometry(Background, null, g);
                }
            }
            else
            {
                // Disabled tabs get only a 2-pixel outline, inset by 2 pixels, and only while
                // hovered in customization mode with no panel showing, so they can still be picked
                // for editing.
                if (Hit == true)
                {
                    if( TorsaVoToolItemManager.CustomizationMode == true )
                    {
                        if( RibbonPanel == null || RibbonPanel.Parent == null )
                        {
                            Rect r = GetBorder( );
                            r.Inflate( -2, -2 );
                            RectangleGeometry g = new RectangleGeometry(r, 0, 0);
                            Pen p = new Pen(SystemColors.ActiveBorderBrush, 2);    
                            drawingContext.DrawGeometry(null, p, g);
                        }  
                    }

                }   
            }
            


            double fontSize = FontSize;
            double iconSize = Icon != null ? IconSize : 0;

            // While the button is pressed, text and icon shrink to 80 percent, for example a
            // 12-point font to 9.6 and a 32-pixel icon to 25.6, to give a pressed effect.
            if (LeftDown == true)
            {
                fontSize *= 0.8;
                iconSize *= 0.8;
            }


            double dTextAreaWidth = 0;
            double dTextAreaHeight = 0;


            // Measures the caption at the current weight and the possibly scaled font size;
            // DrawText and DrawIcon use these extents to place text and icon inside the box from
            // MeasureSize.
            if (Text != null )
            {
                string s = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref s);
                Typeface tf = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
                // A fixed en-us culture and left-to-right flow keep text measurement the same on
                // every machine.
                FormattedText ft = new FormattedText(s, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, tf, fontSize, FontBrush);
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = System.Windows.TextTrimming.WordEllipsis;

                dTextAreaWidth = ft.Width;
                dTextAreaHeight = ft.Height;    
            }


            DrawText(drawingContext, dTextAreaWidth, dTextAreaHeight, fontSize, iconSize);
            DrawIcon(drawingContext, dTextAreaWidth, dTextAreaHeight, fontSize, iconSize);
        }





        /// <summary>
        /// Draws the caption in the rectangle from TextArea; it draws nothing when TextArea returns
        /// Rect.Empty, for instance for an Image-only tab that has an icon.
        /// </summary>
        protected void DrawText(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            bool bDesignMode = DesignMode;
            if (bDesignMode == false && Parent == null)
            {
                return;
            }

            Rect r = TextArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (r.IsEmpty == true)
            {
                return;
            }

            string s = Text.ToString();
            TallaTorUtil.RemoveAmpersand(ref s);
            Typeface tfa = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
            Typeface tfb = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);

            // SemiBold is used while the tab is hovered or its panel is mid-animation (and the tab
            // is enabled); otherwise the tab's own FontWeight is used.
            FormattedText ft = new FormattedText( s, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                                                        (Hit || ( RibbonPanel != null && RibbonPanel.AnimationStep > 0) ) && IsEnabled ? tfa : tfb, dFontSize, FontBrush );


            ft.TextAlignment = HorizontalTextAlignment == HorizontalAlignment.Left ? TextAlignment.Left : TextAlignment.Center;
            ft.Trimming = System.Windows.TextTrimming.WordEllipsis;  

            double x = 0;
            double y = 0;

            if (HorizontalTextAlignment == HorizontalAlignment.Left)
            {
                drawingContext.DrawText(ft, r.TopLeft);
            }
            else
            {
                // With centre alignment, FormattedText treats the x origin as the centre of the
                // line, so x is the middle of r, and y works out to r.Top. Example: r = (10, 5,
                // 40, 16) gives x = 30 and y = 13 - 8 = 5.
                x = (r.Right + r.Left) / 2;
                y = (r.Top + r.Bottom) / 2 - r.Height / 2;
                drawingContext.DrawText(ft, new Point(x, y));
            }
        }




        /// <summary>
        /// Draws the icon in the rectangle from IconArea, at half opacity when the tab is disabled;
        /// the PushOpacity and Pop calls are paired under the same condition so the drawing context
        /// stays balanced.
        /// </summary>
        protected void DrawIcon(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            Rect r = IconArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (r.IsEmpty == true)
            {
                return;
            }


            if (this.IsEnabled == false)
            {
                drawingContext.PushOpacity(0.5);
            }

            drawingContext.DrawImage(Icon, r);

            if (this.IsEnabled == false)
            {
                drawingContext.Pop();
            }
        }


        /// <summary>
        /// Computes the tab's preferred size from the SemiBold caption at full font size plus the
        /// icon, with a 10-pixel margin; bDropDown and nDock do not affect the result. Example: a
        /// 40x16 caption with no icon gives 50x26.
        /// </summary>
        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
             Typeface tfa = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);


            double x = 0;
            double y = 0;

            if (Text != null)
            {
                string s = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref s);

                FormattedText ft = new FormattedText(s, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, tfa, FontSize, FontBrush);
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = System.Windows.TextTrimming.WordEllipsis;

                x = ft.Width;
                y = ft.Height;
            }


            double dIconWidth = 0;
            double dIconHeight = 0;

            if (Icon != null)
            {
                dIconWidth = IconSize;
                dIconHeight = IconSize;
            }

            
            // Margin added to each measured dimension; stacked and side-by-side layouts add a
            // further 5 pixels for the gap between text and icon.
            const int space = 10;

            double nWidth = 0;
            double nHeight = 0;
            switch (Appearence)
            {
                // Display style None still sizes for whatever content exists; with neither text
                // nor icon it falls back to the default toolbar button size.
                case ToolBarItemDisplayStyle.None:
                    {
                        if (Text == null && Icon != null)
                        {
                            nWidth = dIconWidth + space;
                            nHeight = dIconHeight + space;
                        }
                        else if (Text != null && Icon == null)
                        {
                            nWidth = x + space;
                            nHeight = y + space;
                        }
                        else if (Text != null && Icon != null)
                        {
                            switch (Relation)
                            {
                                case TextImageRelation.Overlay:
                                    nWidth = Math.Max(x, dIconWidth) + space;
                                    nHeight = Math.Max(y, dIconHeight) + space;
                                    break;
                                // Stacked layouts: width is the wider of text and icon, and height
                                // is both plus 15 (the 10 margin and a 5 gap). A 40x16 caption
                                // over a 32-pixel icon gives 50x63.
                                case TextImageRelation.TextAboveImage:
                                case TextImageRelation.ImageAboveText:
                                    nWidth = Math.Max(x, dIconWidth) + space;
                                    nHeight = y + dIconHeight + 15;
                                    break;
                                // Side-by-side layouts: width is text plus icon plus 15, height
                                // the taller of the two plus 10; 40x16 text beside a 32-pixel icon
                                // gives 87x42.
                                case TextImageRelation.ImageBeforeText:
                                case TextImageRelation.TextBeforeImage:
                                    nWidth = x + dIconWidth + space + 5;
                                    nHeight = Math.Max(y, dIconHeight) + space;
                                    break;
                            }
                        }
                        else
                        {
                            nWidth = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                            nHeight = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                        }
                    }
                    break;
                case ToolBarItemDisplayStyle.Text:
                    { 
                        nWidth = x + space;
                        nHeight = y + space; 
                    }
                    break;
                case ToolBarItemDisplayStyle.Image:
                    {
                        nWidth = dIconWidth + space;
                        nHeight = dIconHeight + space; 
                    }
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    {
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                nWidth = Math.Max(x, dIconWidth) + space;
                                nHeight = Math.Max(y, dIconHeight) + space;
                                break;
                            case TextImageRelation.TextAboveImage:
                            case TextImageRelation.ImageAboveText:
                                {
                                    nWidth = Math.Max(x, dIconWidth) + space;
                                    nHeight = y + dIconHeight + 15;
                                }
                                break;
                            case TextImageRelation.TextBeforeImage:
                            case TextImageRelation.ImageBeforeText:
                                {
                                    nWidth = x + dIconWidth + space + 5;
                                    nHeight = Math.Max(y, dIconHeight) + space;
                                }
                                break;
                        }
                    }
                    break;
            }


            // Results are rounded up to whole pixels so the text is not clipped by a fraction.
            return new Size(Math.Ceiling(nWidth), Math.Ceiling(nHeight));
        }


        /// <summary>
        /// Reacts to a change in content size by resizing the parent ribbon menu to its new
        /// measured size; while layout is suspended it only sets m_bNeedRelayout so the work can be
        /// done later.
        /// </summary>
        protected override void ReCalculateSize()
        {
            if (SuspendLayout == true)
            {
                m_bNeedRelayout = true;
                return;
            }

            double dOldWidth = Width;
            double dOldHeight = Height;

            if (Parent is FlexRibbonMenu)
            {
                FlexRibbonMenu menu = Parent as FlexRibbonMenu;

                // The menu is resized and refreshed only when its measured size actually differs,
                // so repeated calls with the same content do not start another layout pass.
                Size s = menu.MeasureSize();
                if (s.IsEmpty == false)
                {
                    if (menu.Width != s.Width || menu.Height != s.Height)
                    {
                        menu.Width = s.Width;
                        menu.Height = s.Height;
                        menu.Refresh();
                    }
                }
            }


            // actually we don't change size
            if (dOldWidth == Width && dOldHeight == Height )
            {
                Refresh();
            }
        }




        /// <summary>
        /// Limits drawing to the visible part of the tab; in design mode clipping is removed so the
        /// designer shows everything.
        /// </summary>
        internal override void UpdateClipRegion()
        {
            if (DesignMode == true)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;

                return;
            }


            // When hovered, the clip is the visible area intersected with the tab's full bounds,
            // so nothing outside the tab is drawn; when not hovered, VisibleArea alone is used as
            // the clip. An empty VisibleArea means no clipping in both cases.
            if( Hit == true )
            {
                Rect r = VisibleArea;
                if( r.IsEmpty == true )
                {
                    ClipToBounds = false;
                    Clip = null;
                    VisualClip = null;
                }
                else
                {
                    // Visible area
                    ClipToBounds = true;

                    // outer area
                    RectangleGeometry r1 = new RectangleGeometry(new Rect(new Size(Width, Height)), 0, 0);

                    RectangleGeometry r2 = new RectangleGeometry(VisibleArea);
                    PathGeometry r3 = Geometry.Combine(r1, r2, GeometryCombineMode.Intersect, null);
                    Clip = r3;
                    VisualClip = r3;
                }
            }
            else
            {
                if (VisibleArea.IsEmpty == true)
                {
                    ClipToBounds = false;
                    Clip = null;
                    VisualClip = null;
                }
                else
                {
                    // Visible area
                    ClipToBounds = true;

                    RectangleGeometry r2 = new RectangleGeometry(VisibleArea);
                    Clip = r2;
                    VisualClip = r2;
                }  
            } 
        }




        #region Event


        /// <summary>
        /// Invokes the ClickEvent subscribers first and then sends EXECUTE to the tab's command, so
        /// both kinds of listener run for Enter and for mouse clicks.
        /// </summary>
        internal void RaiseClickEvent()
        {
            if (m_ClickEvent != null)
            {
                EventArgs e = new EventArgs();
                m_ClickEvent(this, e);
            }

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.EXECUTE, new EventArgs());
        }



        /// <summary>
        /// Explicit accessors keep the handlers in the private m_ClickEvent, which RaiseClickEvent
        /// invokes.
        /// </summary>
        public event ClickEventhandler ClickEvent
        {
            add
            {
                m_ClickEvent += value;
            }
            remove
            {
                m_ClickEvent -= value;
            }
        }




        ClickEventhandler m_ClickEvent;

        #endregion



        /// <summary>
        /// Reports whether the mouse is over the tab, using the pointer position in MDI frame
        /// coordinates; a tab whose bounds TallaTorUtil does not consider valid never reports a
        /// hit.
        /// </summary>
        internal override bool HitTest( )
        {   
            if( TallaTorUtil.IsBoundsValid( this ) == false )
            {
                return false;
            }

            Point ptMouse;
           
            ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest( ptMouse );
        }
       
            
        /// <summary>
        /// Button animations are stopped only when the panel is actually attached; a closed panel
        /// is left alone.
        /// </summary>
        internal void StopAllButtonAnimation( )
        {
            if( RibbonPanel != null && RibbonPanel.Parent != null )
            {
                RibbonPanel.StopAllButtonAnimation( );
            }
        }



        /// <summary>
        /// Adds a named category to this tab's panel, creating the panel first if needed; a null
        /// name is ignored and does not create a panel.
        /// </summary>
        internal void AddCategory( string csCategory )
        {
            if( csCategory == null )
            {
                return;
            }

            CreateRibbonPanel( );
            RibbonPanel.AddCategory( csCategory );
        }



        /// <summary>
        /// Moving the selection closes this tab's panel first (not forced, so a pinned menu or a
        /// hovered tab keeps it open); a tab without a parent ignores the request.
        /// </summary>
        internal override void MoveSelectedLeft( )
        {
            if( Parent == null )
            {
                return;
            }

            CloseRibbonPanel( true, false );
            base.MoveSelectedLeft( ); 
        }


        internal override void MoveSelectedRight( )
        {
            if( Parent == null )
            {
                return;
            }

            CloseRibbonPanel( true, false );
            base.MoveSelectedRight( ); 
        }


        /// <summary>
        /// Collects search hits from this tab's panel into lsFoundResults; every hit gets the tab
        /// caption plus " ( Tab )" inserted at the front of its path. The return value is false on
        /// every path, so results are passed back only through the list.
        /// </summary>
        internal override Boolean Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {

            if( RibbonPanel != null )
            {
                // Results go into a separate list first so the tab prefix is added only to this
                // panel's hits and not to results already in lsFoundResults.
                List<SearchItemInfo> c = new List<SearchItemInfo>();
                RibbonPanel.Search(csSearchContent, ref c);

                if (c.Count > 0)
                {
                    string s = Text + " ( Tab )";

                    if (s != null)
                    {
                        TallaTorUtil.RemoveAmpersand(ref s);
                        TallaTorUtil.RemoveNewLine(ref s);

                        foreach( SearchItemInfo info in c )
                        {
                            info.Insert( 0, s );
                        }

                        lsFoundResults.AddRange(c);  
                    }

                    
                }
            }

            return false; 
        }


        /// <summary>
        /// Unchecking clears the panel's Expanding flag, and the hover animation is updated to
        /// match the new checked state before the base callback runs.
        /// </summary>
        protected override void CheckedChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if ( Checked == false && RibbonPanel != null )
            {
                RibbonPanel.Expanding = false;
            }

            AnimateHitItem( ); 
            base.CheckedChangedCallback(e);
        }


        /// <summary>
        /// During customization the selected tab shows m_Border as a 4-pixel hit-coloured frame
        /// with square corners, added as a visual child only once; any other tab removes it from
        /// Children.
        /// </summary>
        internal override void UpdateBorder( )
        {
            if( TorsaVoToolItemManager.CustomizationMode == true && TorsaVoToolItemManager.SelectedItemDuringCustomization == this )
            {
                if( m_Border.Parent == null )
                {
                    Children.Add( m_Border );
                }

                m_Border.Background = Brushes.Transparent;
                m_Border.BorderBrush = TallaTor.SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                Children.Remove(m_Border);   
            }

            base.UpdateBorder( );
        }



        /// <summary>
        /// Runs when the tab's ID changes at runtime: the tab is re-registered under the new ID,
        /// the global next-ID counter is kept above it, and IDs in the reserved range are rejected.
        /// Clones (OriginalButton set) and design mode are skipped.
        /// </summary>
        protected override void IdentityChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if( DesignMode == true )
            {
                return;
            }

            if (OriginalButton != null)
            {
                return;
            }

            long lOldID = (long)e.OldValue;

            TorsaVoToolItemManager.RemoveToolItem(lOldID);
            TorsaVoToolItemManager.AddToolItem(this);

            // The tab is registered as visible again only when it has a parent, so an unparented
            // tab is dropped from the visible list.
            TorsaVoToolItemManager.RemoveVisibleToolItem(lOldID);
            if (Parent != null)
            {
                TorsaVoToolItemManager.AddVisibleToolItem(this);
            }



            // update next ID field of windows settings
            if (ID >= TallaTor.SystemManager.FlexParameters.NextToolItemID)
            {
                // Example: with NextToolItemID at 1200, an ID of 1500 moves the counter to 1501 so
                // newly created items cannot reuse it.
                TallaTor.SystemManager.FlexParameters.SetNextToolItemID(ID + 1);   
            }
            else
            {
                // user can not design below builtined prefedfined IDs ( 0 to 1000 )
                if (CreatedByTallaTorSuite == false && ID < FlexConstants.m_nUserDefinedControlStartID)
                {
                    string s = "The assigned tool item ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\n";
                    s += "Please select other number as a tool item ID!";

                    MessageBox.Show(s, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The message box is shown before the throw, so the user sees the error even
                    // if the exception is caught further up.
                    throw new Exception(s);
                }    
            } 
            

            // The panel follows the tab's new ID, keeping the ID-keyed settings lookups in
            // RemoveCustomDefinedData consistent.
            if( m_Panel != null )
            {
                m_Panel.ID = (long)e.NewValue;  
            }
        }






        /// <summary>
        /// Returns the rectangle used for the background fill and border. A pressed, hovered or
        /// open tab shrinks it by 5 on each side; a checked tab that is neither hovered nor showing
        /// a panel shrinks it by 3 vertically. Example: an 80x30 checked tab gives (0, 3, 80, 24),
        /// or (5, 8, 70, 14) while pressed.
        /// </summary>
        protected Rect GetBorder()
        {
            double off = 0;
            double adjust = 3;
            
            Rect r = new Rect(0, 0, Width, Height);

            if (Hit == true || ( RibbonPanel != null && RibbonPanel.Parent != null ) )
            {
                if (LeftDown == true)
                {
                    r.Inflate(-5, -5);
                }
            }
            else if (Checked == true)
            {
                r.Inflate(-off, -adjust );

                if (LeftDown == true)
                {
                    r.Inflate(-5, -5);
                }  
            }

            return r;
        }



        /// <summary>
        /// Places the caption inside the MeasureSize box, itself centred in the tab. Returns
        /// Rect.Empty when there is no text, at runtime without a parent, or when the style leaves
        /// no room for text. Example for ImageAboveText with a 63-pixel box, 32-pixel icon and
        /// 16-pixel text: top = (63 - 32 - 16 - 5) / 2 + 37 = 42.
        /// </summary>
        internal virtual Rect TextArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            bool bDesignMode = DesignMode;
            if (bDesignMode == false && Parent == null)
            {
                return Rect.Empty;
            }


            if (Text == null)
            {
                return Rect.Empty;
            }


            Size measureColorBox = MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            if( measureColorBox.IsEmpty == true )
            {
                return Rect.Empty;
            }

            Rect r = new Rect((Width - measureColorBox.Width) / 2, (Height - measureColorBox.Height) / 2, measureColorBox.Width, measureColorBox.Height);
            Rect ret = Rect.Empty;

            // Without an icon, the text is centred in the box whatever the display style is.
            if (Icon == null)
            {
                ret = new Rect(r.Left + (r.Width - dTextAreaWidth) / 2, r.Top + (r.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        {
                            ret = Rect.Empty;
                        }
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        {
                            ret = new Rect(r.Left + (r.Width - dTextAreaWidth) / 2, r.Top + (r.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                        }
                        break;
                    case ToolBarItemDisplayStyle.Image:
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        {
                            switch (Relation)
                            {
                                case TextImageRelation.Overlay:
                                    ret = new Rect(r.Left + (r.Width - dTextAreaWidth) / 2, r.Top + (r.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                    break;
                                case TextImageRelation.ImageAboveText:
                                    ret = new Rect(r.Left + (r.Width - dTextAreaWidth) / 2, r.Top + (r.Height - dIconSize - dTextAreaHeight - 5) / 2 + dIconSize + 5, dTextAreaWidth, dTextAreaHeight);
                                    break;
                                case TextImageRelation.TextAboveImage:
                                    ret = new Rect(r.Left + (r.Width - dTextAreaWidth) / 2, r.Top + (r.Height - dIconSize - dTextAreaHeight - 5) / 2, dTextAreaWidth, dTextAreaHeight);
                                    break;
                                case TextImageRelation.ImageBeforeText:
                                    ret = new Rect(r.Left + (r.Width - dTextAreaWidth - dIconSize - 5) / 2 + dIconSize + 5, r.Top + (r.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                    break;
                                case TextImageRelation.TextBeforeImage:
                                    ret = new Rect(r.Left + (r.Width - dTextAreaWidth - dIconSize - 5) / 2, r.Top + (r.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                    break;
                            }
                        }
                        break; 
                }
            }

            return ret;
        }


        /// <summary>
        /// Mirror of TextArea for the icon, using the same box and 5-pixel gap so the two never
        /// overlap. In the ImageAboveText example the icon top is (63 - 32 - 16 - 5) / 2 = 5, so
        /// the icon spans 5 to 37 and the text starts at 42.
        /// </summary>
        internal virtual Rect IconArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            if (Icon == null)
            {
                return Rect.Empty;
            }


            Size measureColorBox = MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            if (measureColorBox.IsEmpty == true)
            {
                return Rect.Empty;
            }


            Rect r = new Rect((Width - measureColorBox.Width) / 2, (Height - measureColorBox.Height) / 2, measureColorBox.Width, measureColorBox.Height);
            Rect ret = Rect.Empty;


            // Without text, the icon is centred in the box whatever the display style is.
            if (Text == null)
            {
                ret = new Rect(r.Left + (r.Width - dIconSize) / 2, r.Top + (r.Height - dIconSize) / 2, dIconSize, dIconSize);
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        {
                            ret = Rect.Empty;
                        }
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.Image:
                        {
                            ret = new Rect(r.Left + (r.Width - dIconSize) / 2, r.Top + (r.Height - dIconSize) / 2, dIconSize, dIconSize);
                        }
                        break;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        {
                            switch (Relation)
                            {
                                case TextImageRelation.Overlay:
                                    ret = new Rect(r.Left + (r.Width - dIconSize) / 2, r.Top + (r.Height - dIconSize) / 2, dIconSize, dIconSize);
                                    break;
                                case TextImageRelation.ImageAboveText:
                                    ret = new Rect(r.Left + (r.Width - dIconSize) / 2, r.Top + (r.Height - dIconSize - dTextAreaHeight - 5) / 2, dIconSize, dIconSize);
                                    break;
                                case TextImageRelation.TextAboveImage:
                                    ret = new Rect(r.Left + (r.Width - dIconSize) / 2, r.Top + (r.Height - dIconSize - dTextAreaHeight - 5) / 2 + dTextAreaHeight + 5, dIconSize, dIconSize);
                                    break;
                                case TextImageRelation.ImageBeforeText:
                                    ret = new Rect(r.Left + (r.Width - dIconSize - dTextAreaWidth - 5) / 2, r.Top + (r.Height - dIconSize) / 2, dIconSize, dIconSize);
                                    break;
                                case TextImageRelation.TextBeforeImage:
                                    ret = new Rect(r.Left + (r.Width - dIconSize - dTextAreaWidth - 5) / 2 + dTextAreaWidth + 5, r.Top + (r.Height - dIconSize) / 2, dIconSize, dIconSize);
                                    break;
                            }
                        }
                        break; 
                }
            }

            return ret;
        }


        #region Properties  


        internal BaseButtonDecorator Decorator
        {
            get
            {
                return m_Decorator;
            }
        }


        /// <summary>
        /// Setting a new panel moves the Loaded and Unloaded handlers from the old panel to the new
        /// one, copies the tab's ID onto it and, if the tab is already checked, shows it at once
        /// without animation. Assigning the same panel again does nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FlexRibbonPanel RibbonPanel
        {
            set
            {
                if (m_Panel == value)
                {
                    return;
                }

                if (m_Panel != null)
                {
                    m_Panel.Unloaded -= new RoutedEventHandler(Panel_Unloaded);
                    m_Panel.Loaded -= new RoutedEventHandler(Panel_Loaded);  
                }

                m_Panel = value;

                if( m_Panel != null )
                {
                    m_Panel.ID = ID;
                    m_Panel.Unloaded += new RoutedEventHandler(Panel_Unloaded);
                    m_Panel.Loaded += new RoutedEventHandler(Panel_Loaded);
                    if (Checked == true )
                    {
                        ShowRibbonPanel(false);
                    }  
                }
            }

            get
            {
                return m_Panel;
            }
        }

        /// <summary>
        /// In the designer the tab is redrawn when its panel attaches or detaches, because OnRender
        /// paints the gold highlight only while the panel has a parent.
        /// </summary>
        protected void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignMode == true)
            {
                Refresh();
            }
        }


        protected void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignMode == true)
            {
                Refresh();
            }
        }


        /// <summary>
        /// Looks up the owning ribbon menu through the docking manager on every access instead of
        /// relying on Parent, so it may be null and callers must check.
        /// </summary>
        public FlexRibbonMenu RibbonMenu
        {
            get
            {
                FlexRibbonMenu menu = TallaTorDockingManager.GetParentRibbonMenu( this );
                return menu;
            }
        }


        /// <summary>
        /// Changing Hit redraws immediately in customization mode and runs the hover animation
        /// otherwise; setting the same value again does nothing.
        /// </summary>
        [Browsable(false)]
        internal override bool Hit
        {
            set
            {
                if (m_bHit == value)
                {
                    return;
                }

                m_bHit = value;

                if( TorsaVoToolItemManager.CustomizationMode == true )
                {
                    Refresh( );
                    return;
                }
 
                AnimateHitItem( ); 
            }
            get
            {
                return base.Hit;
            }
        }


        [Bindable(true)]
        [Browsable(true)]
        [Category("Name"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            set
            {
                SetValue(TextProperty, value);
            }
            // In the designer the stored value is returned unchanged; at runtime a clone shows its
            // original's text, and a tab with neither text nor icon reports "Tab" so it stays
            // measurable.
            get
            {
                if (DesignMode == true)
                {
                    return (string)GetValue(TextProperty);    
                }

                if (OriginalButton != null)
                {
                    return OriginalButton.Text;
                }


                string s = (string)GetValue(TextProperty);
                if( s == null && Icon == null )
                {
                    return "Tab";    
                }

                
                return s;
                
                
            }
        }


        /// <summary>
        /// Tooltips are suppressed on tabs: the setter discards the value and clears the base
        /// tooltip, and the getter returns null.
        /// </summary>
        [Localizability(LocalizationCategory.ToolTip)]
        [Browsable(false)]
        public new object ToolTip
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
        /// Passes through to the panel's items: setting creates the panel on demand, while reading
        /// returns null when no panel exists yet.
        /// </summary>
        [Browsable(false)]
        [Bindable(true)]
        public FlexCollection<UIElement> Items
        {
            set
            {
                if (RibbonPanel == null)
                {
                    CreateRibbonPanel();
                }

                RibbonPanel.Items = value;   
            }
            get
            {
                if (RibbonPanel == null)
                {
                    return null;
                }

                return RibbonPanel.Items;
            }
        }

        /// <summary>
        /// Treats the panel and everything inside it as part of the tab even though the panel is
        /// not in the tab's visual tree, so checks such as focus or hit ownership include the open
        /// drop-down.
        /// </summary>
        internal override bool IsChild(DependencyObject obj)
        {

            if (obj == null)
            {
                return false;
            }

            if (IsAncestorOf(obj) == true)
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            if (RibbonPanel == obj)
            {
                return true;
            }

            if (RibbonPanel != null && RibbonPanel.IsChild(obj) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables opening on hover through CreateShowDelayTimer; it starts out false, so only
        /// clicks and keys open the panel until it is set.
        /// </summary>
        [Browsable(true)]
        internal virtual bool MouseHoverShowDropDownMenu
        {
            get
            {
                return m_bMouseHoverShowDropDownMenu;
            }
            set
            {
                m_bMouseHoverShowDropDownMenu = value;
            }
        }

        /// <summary>
        /// Forwards drop enabling to the panel; with no panel yet, the request is ignored and not
        /// remembered.
        /// </summary>
        internal void EnableDrop(bool bEnableDrop)
        {
            if (RibbonPanel == null)
            {
                return;
            }

            RibbonPanel.EnableDrop(bEnableDrop);
        }

        #endregion


        /// <summary>
        /// The drop-down panel, kept outside the visual tree; it is set only through the
        /// RibbonPanel setter so its event hookup and ID stay in step.
        /// </summary>
        private FlexRibbonPanel m_Panel;
        
        /// <summary>
        /// Pending hover-open timer, or null when none is running; created and cleared only by
        /// CreateShowDelayTimer and DestroyShowDelayTimer.
        /// </summary>
        System.Timers.Timer m_ShowDelayTimer;
        bool m_bMouseHoverShowDropDownMenu;
    } 
}
