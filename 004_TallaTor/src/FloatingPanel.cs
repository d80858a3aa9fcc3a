/*
 * Hosts the docked and auto-hide FlexPanel children for one docking side (m_nFlexDock) of the MDI
 * frame, and handles their z-order, which of them is under the mouse, and a stepped slide
 * animation. Changes to the visual parent or to the children start short-lived threads that only
 * post work back to the MDI parent's dispatcher, so loading, sizing and detaching run later on the
 * UI thread. The animation runs as StartAnimation, then a background wait on the children's
 * ContentLoadedEvent, then DoStartAnimation sizes the step count and starts a timer. Each tick
 * posts DoAnimation, which moves AnimationStep up while Expanding and down otherwise, and the
 * AnimationStep setter destroys the timer at either end. m_bSizeChanged is raised by Width/Height
 * changes and parent changes and cleared by Arrange, which lets SetBoundsAtMDIFrameCoord skip
 * redundant arranges. LayoutChildren, UpdateAnimation and UpdateExtendedPanel are empty virtual
 * hooks for subclasses.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading;
using System.Linq;
using System.Windows.Threading;

namespace TallaTor
{
    /// <summary>
    /// FLEX_DOCKING_ALIGN FlexDock must be initiate within the constructor after 'InitializeComponent()'
    /// </summary>
    class FloatingPanel : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Non-null only between CreateAnimationTimer and DestroyAnimationTimer. Its callbacks run
        /// on pool threads, so they only post work to the dispatcher.
        /// </summary>
        private Timer                           m_AnimationTimer = null;

        /// <summary>
        /// Non-null while StartAnimationProc is still waiting, so StartAnimation can refuse a
        /// second start. It is cleared before DoStartAnimation is posted.
        /// </summary>
        private Thread                          m_ThreadStartAnimation = null;

        /// <summary>
        /// Current animation position, kept within 0..MaxAnimationSteps by the AnimationStep
        /// setter.
        /// </summary>
        private int                             m_nAnimationStep = 0;
        /// <summary>
        /// Read once at construction. Resource_ThemeChanged and DoStartAnimation overwrite it
        /// later.
        /// </summary>
        private int                             m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Timer due time and period in milliseconds; both are set to the same value in
        /// CreateAnimationTimer.
        /// </summary>
        private int                             m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// True when no animation step is queued. AnimationTimer_Elapsed clears it before posting
        /// DoAnimation, and the AnimationStep setter sets it again, so a tick that arrives while a
        /// step is still queued is dropped instead of piling up.
        /// </summary>
        private bool                            m_bAnimationCycleExecuted = true;

        /// <summary>
        /// Direction of the animation: true moves AnimationStep up by one per tick, false moves it
        /// down.
        /// </summary>
        private bool                            m_bExpanding = false;
        private bool                            m_bDuringLayout = false;
        /// <summary>
        /// True only inside LoadPanels, so OnVisualChildrenChanged does not post an UpdateSize for
        /// every panel that LoadPanels adds.
        /// </summary>
        private bool                            m_bDuringLoadingPanels = false;
        /// <summary>
        /// Raised by child changes, auto-hide changes and size changes. UpdateSize and
        /// DestroyAnimationTimer call LayoutChildren when it is set.
        /// </summary>
        private bool                            m_bNeedRelayout = false;
        private bool                            m_bIsAnimating = false;


        /// <summary>
        /// Set by the Width/Height callbacks and by OnVisualParentChanged, and cleared by Arrange.
        /// While it is true, SetBoundsAtMDIFrameCoord cannot take its early return.
        /// </summary>
        protected bool							m_bSizeChanged = false;

        /// <summary>
        /// Chooses which panels LoadPanels pulls in, which expander UpdateParentShip collapses,
        /// which side panel StopAllAnimation stops, and which axis DoStartAnimation measures.
        /// </summary>
        private FLEX_DOCKING_ALIGN              m_nFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
        #region CONSTRUCTOR
        /// <summary>
        /// The panel is made focusable and given a transparent background. It then subscribes to
        /// its own size changes and to theme changes.
        /// </summary>
        public FloatingPanel()
        {
            Focusable = true;
            IsEnabled = true;

            // A Transparent brush, unlike a null background, makes the empty area hit-testable, so
            // clicks there still reach OnPreviewMouseDown.
            Background = new SolidColorBrush( System.Windows.Media.Colors.Transparent );

            // Every size change reports the new bounds to the MDI frame and forces a relayout
            // through FloatingPanel_SizeChanged.
            SizeChanged                                 += new SizeChangedEventHandler(FloatingPanel_SizeChanged);

            // we put some special codes to handle this event,so don't comment it

            ResourcesManager.ThemeChanged               += new ResourcesManager.ThemeChangedEventHandler( Resource_ThemeChanged );
        }

        /// <summary>
        /// The metadata override applies to this type and its subclasses. Any change of Width or
        /// Height then goes to the virtual WidthChangedEvent/HeightChangedEvent, which mark
        /// m_bSizeChanged.
        /// </summary>
        static FloatingPanel()
        {
            // so, we are able to monitor the change of those dependency properties,
            // and call our own handlers when they are changed
            FrameworkElement.WidthProperty.OverrideMetadata(   typeof(FloatingPanel),
                                                                  new FrameworkPropertyMetadata( new PropertyChangedCallback(WidthChangedEvent) )
                                                               );
            FrameworkElement.HeightProperty.OverrideMetadata(   typeof(FloatingPanel), 
                                                                   new FrameworkPropertyMetadata( new PropertyChangedCallback(HeightChangedEvent) )
                                                                );
        }

        #endregion

        #region Protected Property
        /// <summary>
        /// 是否是设置状态
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            // Refresh and BoundsAtMDIFrame pass this on, so designer hosting bypasses the
            // MDI-closing check and is used when computing frame bounds.
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Runs on the thread started by OnVisualParentChanged and touches no UI itself. It only
        /// posts UpdateChildShip at Send priority, the highest dispatcher priority, so the work
        /// runs ahead of queued input and layout items. The critical-region calls tell the host
        /// that aborting this thread here could affect other threads.
        /// </summary>
        internal virtual void UpdateChildShipThreadProc()
        {
            System.Threading.Thread.BeginCriticalRegion();

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( 
                DispatcherPriority.Send, 
                new System.Action( ()=>
                    {
                        FloatingPanel.UpdateChildShip( this );
                    }
                )
                );
            
            System.Threading.Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static trampoline used by the posted lambda; it forwards to the instance method.
        /// </summary>
        static internal void UpdateChildShip( FloatingPanel panel )
        {
            panel.UpdateChildShip();
        }

        /// <summary>
        /// Reads Parent when the dispatcher runs the work, not when the parent changed. If the
        /// panel is attached, it loads the matching panels, lays them out and raises itself to the
        /// top. If it is detached, it stops the animation, resets Expanding and empties its
        /// children. Both paths end with Refresh.
        /// </summary>
        protected void UpdateChildShip()
        {
            if( this.Parent != null )
            {
                FloatingPanel_Loaded();

                TallaTorUtil.BringToFront(this);
            }
            else
            {
                FloatingPanel_Unloaded();
            }

            Refresh();
        }

        /// <summary>
        /// refresh
        /// </summary>
        internal void Refresh()
        {
            // While the MDI parent is closing, nothing is refreshed, except in design mode.
            if( !DesignMode &&
                 TallaTorDockingManager.MDIParent.MDIClosing
                )
                    return;

            // Refresh forces a new measure and arrange at the current bounds by pinning
            // Width/Height to them. Any dimension that was NaN before is put back to NaN
            // afterwards so the panel stays auto-sized. For example, with Width NaN and bounds
            // 200x300, Width becomes 200 for the Arrange call and then NaN again.
            Rect	bounds = Bounds;

            if(	bounds.IsEmpty )
                return;

            bool	bNaNWidth = double.IsNaN( Width );
            bool	bNaNHeight = double.IsNaN( Height );
            
            InvalidateMeasure();
            InvalidateVisual();

            // Each of these assignments goes through WidthChangedEvent/HeightChangedEvent and sets
            // m_bSizeChanged.
            Width = bounds.Width;
            Height = bounds.Height;

            // This calls the hiding Arrange below, which clears m_bSizeChanged. Restoring NaN
            // afterwards sets it again.
            Arrange( bounds );

            if( bNaNWidth )
                Width = double.NaN;
            if( bNaNHeight )
                Height = double.NaN;
        }

 
        protected override void OnVisualParentChanged( System.Windows.DependencyObject oldParent )
        {
            base.OnVisualParentChanged( oldParent );

            // Clearing this flag stops the early return in SetBoundsAtMDIFrameCoord, so the next
            // bounds request after a reparent always arranges.
            TallaTorUtil.SetPassInitialMeasure( this, false );

            m_bSizeChanged = true;

            // a special case when a panel is closed in an MDIChildForm, we must offset the MDIClient 
            // MDIForm起先没有Floating Panel, 之后才可能产生floating panel
            Thread	SomeThread = new Thread( new ThreadStart(UpdateChildShipThreadProc) );
            // A thread is started for both attach and detach. UpdateChildShip decides which case
            // applies from Parent at the time it runs.
            SomeThread.Start();
        }

        /// <summary>
        /// The children's z-order is renumbered and relayout is flagged on every change. After
        /// that, only pure FlexPanel additions or removals get event wiring and a posted size
        /// update.
        /// </summary>
        protected override void OnVisualChildrenChanged( System.Windows.DependencyObject visualAdded, System.Windows.DependencyObject visualRemoved )
        {
            ReorderZIndex( null );

            base.OnVisualChildrenChanged( visualAdded, visualRemoved );

            NeedRelayout = true;

            // The count check here is loose. UpdateParentShip checks again for exactly zero
            // children when it runs, so removing the last panel while one SidePanel remains (count
            // 1) posts work that then does nothing.
            if( visualRemoved != null && Children.Count <= 1 )
            {
                // a special case when a panel is closed in an MDIChildForm, we must offset the MDIClient
                Thread	SomeThread = new Thread( new ThreadStart(UpdateParentShipThreadProc) );
                SomeThread.Start();
            }

            // If either the added or the removed visual is not a FlexPanel, the method returns
            // here. Splitters and side panels therefore never get handlers or a posted UpdateSize.
            if( visualAdded != null )
            {
                if( !( visualAdded is FlexPanel ) )
                    return;
            }

            if( visualRemoved != null )
            {
                if( !( visualRemoved is FlexPanel ) )
                    return;
            }
             
            if( visualAdded != null &&
                 visualAdded is FlexPanel
                 )
            {
            	FlexPanel panelUI = visualAdded as FlexPanel;
                // Every added panel's size change calls UpdateSize(false) directly on the UI
                // thread, and every auto-hide toggle flags a relayout.
                panelUI.AutoHideChangedEvent += new AutoHideChangedEventHandler( Panel_AutoHideChangedEvent );
                panelUI.SizeChanged += Panel_SizeChanged;
            }

            if( visualRemoved != null &&
                visualRemoved is FlexPanel
                )
            {
            	FlexPanel panelUI = visualRemoved as FlexPanel;
                // Removing with a new delegate works because delegates compare equal by target and
                // method.
                panelUI.AutoHideChangedEvent -= new AutoHideChangedEventHandler( Panel_AutoHideChangedEvent );
                panelUI.SizeChanged -= Panel_SizeChanged;
            }

            // LoadPanels and layout passes add many children in a row, so the per-child size
            // update is skipped while either is running.
            if( m_bDuringLoadingPanels ||
                 DuringLayout )
                return;

            // The update runs on a separate thread that only queues UpdateSize(true) on the
            // dispatcher.
            Thread	Thread = new Thread( new ThreadStart(UpdateSizeThreadProc) );
            Thread.Start();
        }
        #endregion


        #region PUBLIC INTERFACE
        /// <summary>
        /// Posts at Input priority, lower than the Send priority used for UpdateChildShip. A
        /// child-ship update can therefore run before a size update that was posted earlier.
        /// </summary>
        internal virtual void UpdateSizeThreadProc()
        {
            System.Threading.Thread.BeginCriticalRegion();

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( 
                DispatcherPriority.Input, 
                new System.Action( ()=>
                    {
                        FloatingPanel.UpdateSize( this );
                    }
                )
                );
            
            System.Threading.Thread.EndCriticalRegion();
        }

        static internal void UpdateSize( FloatingPanel panel )
        {
            panel.UpdateSize( true );
        }

        /// <summary>
        /// Raised on the UI thread, so it calls UpdateSize directly without a dispatcher hop.
        /// </summary>
        protected void Panel_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            this.UpdateSize( false );
        }

        /// <summary>
        /// Started from OnVisualChildrenChanged after a removal. Like the other thread procs, it
        /// only queues work on the MDI parent's dispatcher.
        /// </summary>
        internal virtual void UpdateParentShipThreadProc()
        {
            System.Threading.Thread.BeginCriticalRegion();

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( 
                DispatcherPriority.Input, 
                new System.Action( ()=>
                    {
                        FloatingPanel.UpdateParentShip( this );
                    }
                )
                );
            
            System.Threading.Thread.EndCriticalRegion();            
        }

        static internal void UpdateParentShip( FloatingPanel panel )
        {
            panel.UpdateParentShip();
        }

        /// <summary>
        /// Acts only when no children at all remain. It detaches this panel and collapses the
        /// expander of its side. TOP has no expander action, and UNDEFINED only detaches.
        /// </summary>
        protected void UpdateParentShip()
        {
            if( Children.Count == 0 )
            {
                // we should offset the MDIClient to make the client entire resident in the MDIFrame
                TallaTorUtil.DisConnectFromParent( this );

                switch( m_nFlexDock )
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        TallaTorDockingManager.MDIParent.BottomExtendedPanel.Expander.Expanded = false;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        TallaTorDockingManager.MDIParent.LeftExtendedPanel.Expander.Expanded = false;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        TallaTorDockingManager.MDIParent.RightExtendedPanel.Expander.Expanded = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Only flags the relayout. LayoutChildren runs on the next UpdateSize or
        /// DestroyAnimationTimer.
        /// </summary>
        protected void Panel_AutoHideChangedEvent( object sender, AutoHideChangedEventArgs e )
        {
            NeedRelayout = true;
        }

        /// <summary>
        /// A detached panel returns without calling base, so it does no preview handling. An
        /// attached panel is raised before base handling runs.
        /// </summary>
        protected override void OnPreviewMouseDown( MouseButtonEventArgs e )
        {
            if( this.Parent == null )
                return;

            TallaTorUtil.BringToFront( this );

            base.OnPreviewMouseDown( e );
        }
 
        /// <summary>
        /// arrange the control, this method will be called by parent control after it has measured this child control
        /// </summary>
        public new void Arrange( System.Windows.Rect finalRect )
        {
            // The `new` modifier hides UIElement.Arrange. Only calls made through a FloatingPanel
            // reference clear m_bSizeChanged; a layout pass calling Arrange through UIElement goes
            // straight to the base method.
            m_bSizeChanged = false;

            base.Arrange( finalRect );
        }

        /// <summary>
        /// mouse double click
        /// </summary>
        internal void OnMouseDoubleClick( MouseButtonEventArgs e )
        {
            // let us float a panel
            Point	ptMouseDownPos = TallaTorUtil.GetMousePosAtMDIFrame();

            // The children are sorted with ListSorter and tested from the end of the array. The
            // first FlexPanel that contains the mouse point gets the double click, and the search
            // stops there.
            UIElement []arrZOrderArray = new UIElement[ Children.Count ];
            Children.CopyTo( arrZOrderArray, 0 );

            Array.Sort( arrZOrderArray, new ListSorter() );

            for( int k = Children.Count - 1; k >= 0; k-- )
            {
                UIElement uiChild = arrZOrderArray[k];
                if( !(uiChild is FlexPanel) )
                    continue;

                FlexPanel panelUI = uiChild as FlexPanel;
                if( panelUI.HitTest( ptMouseDownPos ) )
                {
                    panelUI.OnMouseDoubleClick( e );
                    return;
                }
            }
        }

        /// <summary>
        /// update floating panel
        /// <para>we must draw dividers, attach splitters for our concerns</para>
        /// </summary>
        internal virtual void UpdateSize( bool bForceCallBase )
        {
            // Animation and layout run only while the panel is attached and both Width and Height
            // are explicit numbers. NaN values skip this block.
            if( Parent != null &&
                 // when panel is closed
                 !double.IsNaN( Width ) && !double.IsNaN( Height )
                 )
            {
                UpdateAnimation();

                // layout children
                if( NeedRelayout )
                {
                    LayoutChildren();
                }
            }

            // This pass runs even when the block above was skipped. It works on a snapshot so that
            // Update calls cannot disturb the loop. Each auto-hide FlexPanel that is not animating
            // and is not a tab page is updated.
            int nCount = Children.Count;
            UIElement[]	arrChildren = new UIElement[nCount];
            Children.CopyTo( arrChildren, 0 );
            int k = 0;

            // we must check every child that are animating
            for( k = 0; k < nCount; k++ )
            {
                UIElement	child = arrChildren[k];
                if( child != null &&
                     child is FlexPanel
                     )
                {
                    FlexPanel	panel = child as FlexPanel;
                    if( panel.AutoHide &&
                        !panel.IsAnimating &&
                         panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE
                         )
                    {
                        panel.Update();
                    }
                }
            }
        }
        
        /// <summary>
        /// Duplicates are ignored. The add is also refused while the panel is animating, or while a
        /// tab sheet with at most one tab has a page that is animating or not yet laid out.
        /// </summary>
        internal void AddChild( FrameworkElement child )
        {
            if( Children.Contains( child ) )
                return;

            // Records whether the panel was empty, so that UpdateExtendedPanel runs only on the
            // change from no children to some.
            bool bAddChildShip = Children.Count == 0;

            if( child is FlexPanel )
            {
                FlexPanel	panel = child as FlexPanel;
                if( panel.IsAnimating )
                    return;

                if( panel is FlexPanelTabSheet )
                {
                    FlexPanelTabSheet	tabsheet = panel as FlexPanelTabSheet;
                    if( tabsheet.TabCount <= 1 )
                    {
                        foreach( FlexPanel	subpanel in tabsheet.TabPages )			
                        {
                            if( !subpanel.FirstLayoutDone ||
                                 subpanel.IsAnimating )
                                return;
                        }
                    }
                }
            }

            // A VirtualPanelSheet is never added itself. With more than one page, each page that
            // is not already here is reparented in its place. With zero or one page, nothing is
            // added and UpdateExtendedPanel is not called.
            if( child is VirtualPanelSheet )
            {
                VirtualPanelSheet	tabsheet = child as VirtualPanelSheet;
                if( tabsheet.PagesCount > 1 )
                {
                    foreach( FlexPanel	subpanel in tabsheet.Pages )
                    {
                        if( subpanel.Parent != this )
                        {
                            TallaTorUtil.DisConnectFromParent( subpanel );
                            Children.Add( subpanel );
                        }
                    }
                }
                else
                    return;
            }
            else
            {
                // The child is detached from its current parent first, because a UIElement can
                // have only one parent.
                if( child.Parent != this )
                {
                    TallaTorUtil.DisConnectFromParent( child );
                    Children.Add( child );
                }
            }

            if( bAddChildShip )
            {
                UpdateExtendedPanel();
            }
        }

        /// <summary>
        /// Mirrors AddChild. A VirtualPanelSheet removes its pages that live here, and any other
        /// element is removed only if this panel is its parent. Null is ignored, and dividers are
        /// left alone.
        /// </summary>
        internal void RemoveChild( FrameworkElement child )
        {
            if( child == null )
                return;

            if( child is VirtualPanelSheet )
            {
                VirtualPanelSheet	tabsheet = child as VirtualPanelSheet;

                foreach( FlexPanel	subpanel in tabsheet.Pages )
                {
                    if( subpanel.Parent == this )
                    {
                        Children.Remove( subpanel );
                    }
                }
            }
            else
            {
                if( child.Parent == this )
                {
                    Children.Remove( child );
                }
            }
        }
        #endregion

        /// <summary>
        /// UpdateNormalDockedPanelsList is called first because LoadPanels reads
        /// GetNormalDockedPanels.
        /// </summary>
        protected virtual void FloatingPanel_Loaded()
        {
            TallaTorDockingManager.UpdateNormalDockedPanelsList( null );

            LoadPanels();

            LayoutChildren();
        }

        /// <summary>
        /// The timer is destroyed first, then the direction and step are reset. Setting Expanding
        /// from true to false also stops the side's animations and reorders the MDI frame.
        /// </summary>
        protected virtual void FloatingPanel_Unloaded()
        {
            DestroyAnimationTimer();

            Expanding = false;
            m_nAnimationStep = 0;

            Children.Clear();
        }

        /// <summary>
        /// Works on a snapshot. FlexPanel children whose side no longer matches m_nFlexDock are
        /// dropped and lose their dividers, and then the panels for the current side are loaded.
        /// </summary>
        internal void ReloadPanels()
        {
            int	nCount = Children.Count;
            UIElement[]	arrChildren = new UIElement[nCount];

            Children.CopyTo( arrChildren, 0 );

            foreach( UIElement	child in arrChildren )
            {
                if( child is FlexPanel )
                {
                    FlexPanel	panel = child as FlexPanel;
                    if( panel.FlexDock != m_nFlexDock )
                    {
                        Children.Remove( panel );
                        panel.RemoveAllDividers();
                    }
                }
            }

            LoadPanels();
        }

        /// <summary>
        /// Adds in two passes: first the normal-docked panels that have finished their first
        /// layout, then every auto-hide panel that is not closing. Both passes take only panels for
        /// this side that are not already children. AddChild can still refuse a panel.
        /// </summary>
        protected void LoadPanels()
        {
            // Set for the whole load so that OnVisualChildrenChanged does not queue an UpdateSize
            // for each add.
            m_bDuringLoadingPanels = true;

            // 加入 所有的 正常的Panel

            // reorder, we need to sort for some concerns
            List<FlexPanel>	panels = TallaTorDockingManager.GetNormalDockedPanels();

            // 正常状态下的panel
            int	i, nCount = panels.Count;
            for( i = 0; i < nCount; i++ )
            {
                FlexPanel	panel = panels[i];

                if( panel.FirstLayoutDone            &&
                     panel.FlexDock == m_nFlexDock    &&
                     panel.Parent != this
                     )
                {
                    TallaTorUtil.DisConnectFromParent( panel );
                    AddChild( panel );
                }
            }

            // AutoHide状态下的panel
            nCount = TallaTorDockingManager.GetPanelsCount();
            for( i = 0; i < nCount; i++ )
            {
                FlexPanel	panel = TallaTorDockingManager.GetPanel( i );
                if( panel.AutoHide &&
                     panel.FlexDock == m_nFlexDock &&
                     panel.Parent != this &&
                     !panel.Closing 
                     )
                {
                    TallaTorUtil.DisConnectFromParent( panel );
                    AddChild( panel );
                }
            }

            m_bDuringLoadingPanels = false;
        }

        /// <summary>
        /// Goes back to the configured step count. The next DoStartAnimation recomputes it from the
        /// panel size.
        /// </summary>
        protected virtual void Resource_ThemeChanged( object sender, ThemeChangedEventArgs e )
        {
        
            MaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The MDI frame learns the new animated bounds before
        /// the relayout.
        /// </summary>
        protected void FloatingPanel_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            TallaTorDockingManager.MDIParent.MDIFrame.UpdateAnimatedBoundsInfo( this );

            NeedRelayout = true;
            this.UpdateSize( true );
        }

        /// <summary>
        /// Empty hook. NeedRelayout only has an effect through a subclass override.
        /// </summary>
        internal virtual void LayoutChildren()
        {
        }


        /// <summary>
        /// Gives the children consecutive z-indexes from 0 in fixed bands. Within each band,
        /// ListSorter order is kept. The bands are: non-FlexPanel, non-SidePanel children; docked
        /// panels that are not auto-hide; collapsed auto-hide panels; expanding auto-hide panels;
        /// elementTop; and last, everything else, such as SidePanels and undocked panels. For
        /// example, with a sorted splitter S, docked D, expanding auto-hide E and side panel P and
        /// no elementTop, the indexes are S=0, D=1, E=2, P=3.
        /// </summary>
        public void ReorderZIndex( FrameworkElement elementTop )
        {
            // An elementTop that is not a child leaves every z-index unchanged.
            if( elementTop != null && 
                 !Children.Contains( elementTop )
                 )
                return;
            
            int	nCount = Children.Count;
            UIElement[]	arrChildren = new UIElement[nCount];

            Children.CopyTo( arrChildren, 0 );

            Array.Sort( arrChildren, new ListSorter() );

            List<UIElement>	arrZOrder = new List<UIElement>();

            int	i, zIndex = 0;

            for( i = 0; i < nCount; i++ )
            {
                UIElement	child = arrChildren[i];
                if( child != null )
                {
                    arrZOrder.Add( child );
                }
            }

            int	nTotal = arrZOrder.Count;
            for( i = 0; i < nTotal; i++ )
            {
                UIElement	elChild = arrZOrder[i];
                // elementTop is excluded here even when it is not a FlexPanel, so it gets its own
                // slot further down.
                if( !(elChild is FlexPanel) &&
                     elChild != elementTop &&
                     !( elChild is SidePanel )
                     ) // unchanged
                {
                    TallaTorUtil.SetChildZIndex( elChild, zIndex++ );

                    // Removing the current item and stepping i back keeps the loop on the element
                    // that moved into this slot. nTotal tracks the shrinking list.
                    nTotal--; i--;
                    arrZOrder.Remove( elChild );
                }
            }

            // docked panels will be stored into front
            for( i = 0; i < nTotal; i++ )
            {
                UIElement	elChild = arrZOrder[i];
                if( elChild is FlexPanel )
                {
                    FlexPanel	panelChild = elChild as FlexPanel;
                    // Band 2: docked panels that are not auto-hide.
                    if( panelChild.IsDocked() &&
                         !panelChild.AutoHide &&
                         elementTop != panelChild
                         )
                    {
                        TallaTorUtil.SetChildZIndex( elChild, zIndex++ );

                        nTotal--; i--;
                        arrZOrder.Remove( elChild );
                    }
                }
            }

            for( i = 0; i < nTotal; i++ )
            {
                UIElement	elChild = arrZOrder[i];
                if( elChild is FlexPanel )
                {
                    FlexPanel	panelChild = elChild as FlexPanel;
                    // Band 3: collapsed auto-hide panels, placed above the plain docked ones.
                    if( panelChild.IsDocked() &&
                         panelChild.AutoHide &&
                         !panelChild.Expanding &&
                         panelChild != elementTop
                         )
                    {
                        TallaTorUtil.SetChildZIndex( elChild, zIndex++ );

                        nTotal--; i--;
                        arrZOrder.Remove( elChild );
                    }
                }
            }

            for( i = 0; i < nTotal; i++ )
            {
                UIElement	elChild = arrZOrder[i];
                if( elChild is FlexPanel )
                {
                    FlexPanel	panelChild = elChild as FlexPanel;
                    // Band 4: expanding auto-hide panels, placed above the collapsed ones.
                    if( panelChild.IsDocked() &&
                         panelChild.AutoHide &&
                         panelChild.Expanding &&
                         panelChild != elementTop
                         )
                    {
                        TallaTorUtil.SetChildZIndex( elChild, zIndex++ );

                        nTotal--; i--;
                        arrZOrder.Remove( elChild );
                    }
                }
            }

            // the very top panel, it must be a floating panel
            if( elementTop != null )
            {
                // elementTop sits above every docked band.
                TallaTorUtil.SetChildZIndex( elementTop, zIndex++ );

                nTotal--;
                arrZOrder.Remove( elementTop );
            }

            // Every iteration removes the item, so i stays at 0 while nTotal counts down. Each
            // remaining element is numbered in order.
            for( i = 0; i < nTotal; i++ )
            {
                UIElement	elChild = arrZOrder[i];

                TallaTorUtil.SetChildZIndex( elChild, zIndex++ );

                nTotal--; i--;
                arrZOrder.Remove( elChild );
            }
        }

        /// <summary>
        /// 取得HitTest的Panel
        /// </summary>
        public FlexPanel GetHitPanel()
        {
            // The result is written into TallaTorDockingManager.HitPanel, which is reset to null
            // first, and is also returned. A detached panel returns null without touching
            // HitPanel.
            if( Parent == null )
                return null;

            Point	ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            // 取得未遮挡部分
            List<FlexPanel>	arrVisiblePanels = new List<FlexPanel>();

            int	nIndex = 0;
            int nCount = Children.Count;

            TallaTorDockingManager.HitPanel = null;

            for( nIndex = 0; nIndex < nCount; nIndex++ )
            {
                UIElement	child = Children[nIndex];
                if( child == null ||
                     child.Visibility != Visibility.Visible )
                    continue;

                if( child is FlexPanel )
                {
                    FlexPanel	panel = child as FlexPanel;
                    if( !panel.AllowDocked )
                        continue;

                    if( panel is FlexPanelTabSheet )
                    {
                        FlexPanelTabSheet	tabsheet = panel as FlexPanelTabSheet;
                        if( !tabsheet.AllowChangeChild )
                            continue;
                    }

                    // If the forced active control is a tab sheet that does not allow child
                    // changes, every panel is skipped and the result is null.
                    if( TallaTorDockingManager.ForcedActiveControl is FlexPanelTabSheet )
                    {
                        FlexPanelTabSheet	activeTabSheetForced = TallaTorDockingManager.ForcedActiveControl as FlexPanelTabSheet;
                        if( !activeTabSheetForced.AllowChangeChild )
                            continue;
                    }

                    // The forced active control itself and VirtualPanelSheets never count as hit
                    // candidates.
                    if( panel != TallaTorDockingManager.ForcedActiveControl 
                        && !(panel is VirtualPanelSheet ))
                        arrVisiblePanels.Add( panel );
                }
            }

            int	nPanelsCount = arrVisiblePanels.Count;
            if( nPanelsCount > 0 )
            {
                FlexPanel	[]arrPanels = new FlexPanel[nPanelsCount];
                arrVisiblePanels.CopyTo( arrPanels, 0 );

                // After sorting, the candidates are tested from the end, so the one ListSorter
                // puts last wins when several contain the mouse.
                Array.Sort( arrPanels, new ListSorter() );

                // set 'HitPanel', which is topmost panel under mouse cursor at any time
                for( nIndex = nPanelsCount - 1; nIndex >= 0; nIndex-- )
                {
                    FlexPanel	testPanel = arrPanels[nIndex];

                    if( testPanel.HitTest( ptMousePosAtMDIFrame ) )
                    {
                        TallaTorDockingManager.HitPanel = testPanel;
                        break;
                    }
                }
            }

            return TallaTorDockingManager.HitPanel;
        }

        /// <summary>
        /// get the HitTest panel of sidepanel's child FlexPanel
        /// </summary>
        public FlexPanel GetNormalDockedHitPanel()
        {
            // Unlike GetHitPanel, this does not sort and leaves HitPanel alone. It returns the
            // first docked FlexPanel in Children order whose bounds contain the mouse.
            if( Parent == null )
                return null;

            Point	ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            int	nIndex = 0;
            int nCount = Children.Count;
            for( nIndex = 0; nIndex < nCount; nIndex++ )
            {
                UIElement	child = Children[nIndex];
                if( child != null &&
                    child is FlexPanel )
                {
                    FlexPanel	panel = child as FlexPanel;
                    if( !panel.IsDocked() )
                        continue;

                    if( panel.HitTest( ptMousePosAtMDIFrame ) )
                        return panel;
                }
            }

            return null;
        }

        /// <summary>
        /// is mouse cursor falls on us?
        /// </summary>
        public virtual bool HitTest( Point ptMousePosAtMDIFrame )
        {
            // The test is done in MDI frame coordinates. A detached panel or empty bounds never
            // hits.
            if( Parent == null )
                return false;

            Rect	bounds = BoundsAtMDIFrame;
            if(	bounds.IsEmpty )
                return false;

            // Rect.Contains includes the edges, so a point on the border counts as a hit.
            if(	bounds.Contains( ptMousePosAtMDIFrame ) )
                return true;

            return false;
        }

        /// <summary>
        /// is mouse cursor falls on us?
        /// </summary>
        internal virtual bool HitTest()
        {
            // Checks that the bounds are valid before reading the live mouse position.
            if( !TallaTorUtil.IsBoundsValid( this ) ) // when IsReadyForArrange is false
                return false;

            Point	ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest( ptMousePosAtMDIFrame );
        }

        /// <summary>
        /// Get Bounds With Respect To its Parent
        /// </summary>
        internal virtual System.Windows.Rect Bounds
        {
            get
            {
                // Bounds relative to the parent. Refresh arranges at these bounds.
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Get The Bounds at MDIFrame
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                // DesignMode is passed along so the conversion can account for designer hosting.
                return TallaTorUtil.GetBoundsAtMDIFrame( this, DesignMode );
            }
        }

        #region Animation
        internal Timer AnimationTimer
        {
            get
            {
                return m_AnimationTimer;
            }
        }

        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                m_nAnimationStep = value;
                // Overshooting either end stops the animation instead of drawing. For example,
                // with MaxAnimationSteps 20 and Expanding true, step 20 is still drawn, the next
                // tick gives 21, the timer is destroyed and the step is clamped back to 20.
                if( m_nAnimationStep > MaxAnimationSteps )
                {
                    DestroyAnimationTimer();

                    m_nAnimationStep = MaxAnimationSteps;
                    m_bAnimationCycleExecuted = true;
                    return;
                }

                // Going below zero while collapsing does the same at the low end and leaves the
                // step at 0.
                if( m_nAnimationStep < 0 )
                {
                    DestroyAnimationTimer();

                    m_nAnimationStep = 0;
                    m_bAnimationCycleExecuted = true;
                    return;
                }

                // Only in-range steps reach the UpdateAnimation hook.
                UpdateAnimation();

                // Re-opens the gate so the next timer tick can post another step.
                m_bAnimationCycleExecuted = true;
            }
        }

        /// <summary>
        /// Empty hook, called for each in-range step and from UpdateSize.
        /// </summary>
        protected virtual void UpdateAnimation()
        {
        }


        internal virtual void SetBoundsAtMDIFrameCoord( Rect rectNewBoundsAtMDIFrameCoord )
        {
            // The target top-left is converted from MDI frame coordinates to screen coordinates
            // here, and to parent coordinates further down.
            Point	ptNewPosAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord( TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft );
            if(	rectNewBoundsAtMDIFrameCoord.IsEmpty ||
                 !TallaTorUtil.IsReadyForArrange( this ) ||
                 double.IsNaN( rectNewBoundsAtMDIFrameCoord.Left ) ||
                 double.IsNaN( rectNewBoundsAtMDIFrameCoord.Top ) ||
                 double.IsNaN( rectNewBoundsAtMDIFrameCoord.Width ) ||
                 double.IsNaN( rectNewBoundsAtMDIFrameCoord.Height )
                 )
                return;

            // Skips the arrange only when the bounds already match, no size change is pending, the
            // initial measure has passed and the arrange is still valid.
            if( BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord &&
                !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure( this ) &&
                IsArrangeValid
                )
            {
                return;
            }

            Visual	parent = this.Parent as Visual;
            Point	ptNewPosAt = TallaTorUtil.ConvertPointFromScreenCoord( parent, ptNewPosAtScreenCoord );

            // Setting Width/Height explicitly replaces any NaN auto-size. It also raises
            // m_bSizeChanged, which the Arrange call below clears.
            Width	= rectNewBoundsAtMDIFrameCoord.Width;
            Height	= rectNewBoundsAtMDIFrameCoord.Height;

            Arrange( new System.Windows.Rect(ptNewPosAt, rectNewBoundsAtMDIFrameCoord.Size) );
        }
        internal void StartAnimation()
        {
            // At most one start can wait at a time. Further calls return until StartAnimationProc
            // clears the thread field.
            if( m_ThreadStartAnimation != null )
                return;

            // Set before the thread starts, so IsAnimating is already true during the wait.
            IsAnimating = true;
            m_ThreadStartAnimation = new Thread( new ThreadStart(StartAnimationProc) );
            m_ThreadStartAnimation.Start();
        }

        internal void StartAnimationProc()
        {
            // Blocks this background thread, not the UI thread, until the children's content is
            // loaded.
            WaitForAllEvents();

            m_ThreadStartAnimation = null;

            // Posts to the panel's own Dispatcher, while the other procs post through the MDI
            // parent.
            Dispatcher.BeginInvoke( 
                DispatcherPriority.Input, 
                new System.Action( ()=>
                    {
                        FloatingPanel.DoStartAnimation( this );
                    }
                )
                );
        }

        static internal void DoStartAnimation( FloatingPanel panel )
        {
            panel.DoStartAnimation();
        }

        internal void DoStartAnimation()
        {
            // The extent along the slide axis is used: Height for TOP/BOTTOM and Width for
            // LEFT/RIGHT.
            double	fMaxWidth = double.NaN;
            switch( FlexDock )
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    fMaxWidth = Height;
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    fMaxWidth = Width;
                    break;
                default:
                    break;
            }

            // One step per 10 units of extent, clamped to the configured maximum and then to at
            // least 10. For example, Width 250 with a configured maximum of 20 gives 25, then 20.
            // Width 60 gives 6, then 10. A configured maximum of 8 still ends at 10, because the
            // lower bound is applied last.
            MaxAnimationSteps = (int)(fMaxWidth / 10);
            MaxAnimationSteps = Math.Min( MaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps );
            MaxAnimationSteps = Math.Max( MaxAnimationSteps, 10 );

            // start animation
            CreateAnimationTimer();
        }
    
        protected void WaitForAllEvents()
        {
            // Only children of this panel that are normal-docked and have finished their first
            // layout are waited on.
            List<FlexPanel>	arrNewPanels = new List<FlexPanel>();

            List<FlexPanel>	arrNormalDockedPanels = TallaTorDockingManager.GetNormalDockedPanels();
            int	nTotal = arrNormalDockedPanels.Count;
            int	i = 0;

            for( i = 0; i < nTotal; i++ )
            {
                FlexPanel	panel = arrNormalDockedPanels[i];
                if( panel.FirstLayoutDone &&
                     panel.Parent == this
                     )
                {
                    arrNewPanels.Add( panel );
                }
            }

            // With no such children, the animation starts without waiting.
            if( arrNewPanels.Count == 0 )
                return;

            // WaitHandle
            ManualResetEvent[]	arrEvents = new ManualResetEvent[arrNewPanels.Count];

            i = 0;
            foreach( FlexPanel panel in arrNewPanels )
            {
                arrEvents[i++] = panel.ContentLoadedEvent;
            }

            // Waits until every collected ContentLoadedEvent is signalled.
            TallaTorUtil.WaitAll( arrEvents );
        }



        /// <summary>
        /// create new animation timer
        /// <para>we use the system timer to counting,so we always get an callbacked thread,</para>
        /// <para>not too critical when we need to update user ui, whereas we have to rely on 'auto thread sync' in .NET 2003/2005</para>
        /// <para>如果已经存在，也无关紧要，因为限制之前必须释放</para>
        /// </summary>
        private void CreateAnimationTimer()
        {
            // A second call while a timer exists does nothing, so the shader reset and timer
            // creation happen once per animation.
            if( m_AnimationTimer != null )
                return;

            // ResetAllShaderPanels is called here, and DestroyAnimationTimer calls
            // RestoreAllShaderPanels at the end.
            TallaTorDockingManager.ResetAllShaderPanels();

            TimerCallback cb = new TimerCallback( AnimationTimer_Elapsed );
            // A Timer built with only a callback does not fire until Change gives it a due time.
            m_AnimationTimer = new System.Threading.Timer( cb );

            // First tick after 10 ms, then every 10 ms.
            m_AnimationTimer.Change( m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval );
        }
    
        /// <summary>
        /// destroy animation timer
        /// </summary>
        protected void DestroyAnimationTimer()
        {
            // Safe to call repeatedly: after the first call the field is null and it returns
            // immediately.
            if( m_AnimationTimer == null )
                return;

            AnimationTimer.Change( -1, -1 );   // 取消scheduled timer任务执行
            AnimationTimer.Dispose();          // destroy animation timer
            // Clearing the field makes any tick that was already scheduled return at its first
            // check.
            m_AnimationTimer = null;

            // After this the animation is over: the IsAnimating flag is cleared, shaders are
            // restored and full opacity is set.
            IsAnimating = false;

            TallaTorDockingManager.RestoreAllShaderPanels();
            Opacity = 1;

            // 一定要删除掉floating panel，方便下一次的判断: 此footing的parent 为 null
            if( !Expanding &&
                 this.Parent != null )
            {
                // Detaching raises OnVisualParentChanged, which queues UpdateChildShip. Because
                // the parent is then null, that runs FloatingPanel_Unloaded and clears the
                // children.
                TallaTorUtil.DisConnectFromParent( this );
            }

            // A relayout requested during the animation is carried out now that it has finished.
            if( NeedRelayout)
            {
                LayoutChildren();
            }
        }
    
        /// <summary>
        /// timer callback
        /// </summary>
        protected void AnimationTimer_Elapsed( Object sender )
        {
            // Runs on a pool thread. A tick after destruction, or while a step is still queued, is
            // dropped.
            if( AnimationTimer == null )
                return;

            if( !m_bAnimationCycleExecuted )
                return;

            m_bAnimationCycleExecuted = false;

            // Send priority puts the step ahead of input and layout work on the MDI parent's
            // dispatcher.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( 
                DispatcherPriority.Send, 
                new System.Action( ()=>
                    {
                        FloatingPanel.DoAnimation( this );
                    }
                )
                );
        }
 
        internal static void DoAnimation( FloatingPanel panel )
        {
            // Moves one step in the current direction. The AnimationStep setter draws the step or
            // stops the animation.
            if( panel.Expanding )
            {
                panel.AnimationStep += 1;
            }
            else
            {
                panel.AnimationStep -= 1;
            }
        }
        #endregion

        #region Protected Members
        internal bool Expanding
        {
            get
            {
                return m_bExpanding;
            }
            set
            {
                // Assigning the same value does nothing, so the stop and reorder run only on a
                // real change of direction.
                if( m_bExpanding == value )
                    return;

                m_bExpanding = value;

                // we must go with the wind
                StopAllAnimation();

                // reorder
                TallaTorDockingManager.MDIParent.MDIFrame.ReorderZIndex( null );
            }
        }

        /// <summary>
        /// stop all animation
        /// </summary>
        protected virtual void StopAllAnimation()
        {
            // Stops the side panel for this side (TOP maps to CaptionPanel) and every
            // normal-docked panel on this side that has finished its first layout. An UNDEFINED
            // side stops no side panel.
            SidePanel	sidePanel = null;

            switch( m_nFlexDock )
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    sidePanel = TallaTorDockingManager.MDIParent.CaptionPanel;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    sidePanel = TallaTorDockingManager.MDIParent.BottomPanel;
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                    sidePanel = TallaTorDockingManager.MDIParent.LeftPanel;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    sidePanel = TallaTorDockingManager.MDIParent.RightPanel;
                    break;
                default:
                    break;
            }

            if( sidePanel != null )
            {
                sidePanel.StopAnimation();
            }

            List<FlexPanel>	arrNormalDockedPanels = TallaTorDockingManager.GetNormalDockedPanels();
            int	nNormalDockedCount = arrNormalDockedPanels.Count;
            for( int nIndex = 0; nIndex < nNormalDockedCount; nIndex++ )
            {
                FlexPanel	tabpage = arrNormalDockedPanels[nIndex];
                if( tabpage.FirstLayoutDone &&
                     tabpage.FlexDock == m_nFlexDock
                     )
                {
                    tabpage.StopAnimation();
                }
            }
        }

        internal void UpdateFullView( bool bFullView )
        {
            // When entering full view, the panel detaches only if the surface slider is shown.
            // When leaving full view, any attached panel detaches.
            if( bFullView )
            {
                if( this.Parent != null &&
                     TallaTorDockingManager.ShowSurfaceSlider
                     )
                {
                    TallaTorUtil.DisConnectFromParent( this );
                }
                
                return;
            }

            if( this.Parent != null )
                TallaTorUtil.DisConnectFromParent( this );
        }

        /// <summary>
        /// While true, OnVisualChildrenChanged does not queue UpdateSize.
        /// </summary>
        protected bool DuringLayout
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

        protected FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                return m_nFlexDock;
            }
            set
            {
                m_nFlexDock = value;
            }
        }

        internal bool NeedRelayout
        {
            get
            {
                return m_bNeedRelayout;
            }
            set
            {
                // Assigning the same value does nothing.
                if( m_bNeedRelayout == value )
                    return;

                m_bNeedRelayout = value;
            }
        }

        protected void RemoveAllDividers()
        {
            // Nothing is removed while the docking manager is resizing a control.
            if (TallaTorDockingManager.ResizingControl)
                return;

            int nCount = Children.Count;
            int i;

            // Walks backwards so that removing a splitter does not shift the children not yet
            // visited. Each removed splitter is also unregistered with the docking manager.
            for( i = nCount - 1; i >= 0; i-- )
            {
                UIElement	child = Children[i];
                if( child != null && 
                     child is FlexSplitter )
                {
                    Children.Remove( child );
                    TallaTorDockingManager.RemovePanelDivider( (child as FlexSplitter) );
                }
            }

            // Then every normal-docked panel on this side removes its own dividers, whether or not
            // it is a child here.
            List<FlexPanel>	arrNormalDockedPanels = TallaTorDockingManager.GetNormalDockedPanels();
            int nNormalDockedCount = arrNormalDockedPanels.Count;
            for( i = 0; i < nNormalDockedCount; i++ )
            {
                FlexPanel	panel = arrNormalDockedPanels[i];
                if( panel.FlexDock == m_nFlexDock )
                    panel.RemoveAllDividers();
            }
        }

        internal SidePanel SidePanel
        {
            get
            {
                // Returns the first SidePanel in Children order, or null if there is none.
                foreach( UIElement	child in Children )
                {
                    if( child is SidePanel )
                        return (SidePanel)child;
                }

                return null;
            }
        }

        internal bool IsAnimating
        {
            get
            {
                return m_bIsAnimating;
            }
            set
            {
                m_bIsAnimating = value;
            }
        }

        // we must update position when layout changed
        private static void WidthChangedEvent( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            // Static callbacks registered through the metadata override, which forward to the
            // virtual instance handler so subclasses can extend it.
            if( !(sender is FloatingPanel) )
                return;
            FloatingPanel	panel = sender as FloatingPanel;

            panel.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            // Blocks the early return in SetBoundsAtMDIFrameCoord until the next Arrange.
            m_bSizeChanged = true;
        }
    
        // we must update position when layout changed
        private static void HeightChangedEvent( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            if( !(sender is FloatingPanel) )
                return;
            FloatingPanel	panel = sender as FloatingPanel;

            panel.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
        }

        /// <summary>
        /// Empty hook that AddChild calls when the panel goes from no children to one.
        /// </summary>
        protected virtual void UpdateExtendedPanel()
        {
        }

        protected int MaxAnimationSteps
        {
            get
            {
                return m_nMaxAnimationSteps;
            }
            set
            {
                // Upper bound for AnimationStep; changing it has no effect on a step already
                // taken.
                m_nMaxAnimationSteps = value;
            }
        }

        #endregion
    }
}
