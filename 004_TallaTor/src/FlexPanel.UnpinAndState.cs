/*
 * Finishes unpin animations, steps the translation of virtual pages, takes over another panel's
 * translation, attaches or detaches the caption, side, bottom and border child elements, coerces
 * Width and Height, and holds the panel's ID and mouse hit state. DoUnpinProc and
 * StartAnimationProc run on worker threads. They block on wait handles, then post the real work to
 * the MDI parent's dispatcher at Input priority, so layout and child changes happen on the UI
 * thread. Translation state (CurrentTranslateStep, MaxTranslateSteps and the start and end
 * rectangles) is shared by AnimatedVirtualPage, ReplaceTranslation and the panels in
 * m_lsRelatedPanels. Many paths act only when Settings.FullView is on.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Threading;
using System.ComponentModel;
using TallaTor.MathUtil;
using TallaTor;


namespace TallaTor
{
    public partial class FlexPanel : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Worker-thread body for unpinning. It blocks until the animate panel's Event is
        /// signalled, drops the current thread from m_lsThreads, and queues DoUnpin on the UI
        /// thread. Begin/EndCriticalRegion mark the span to the host as one where an abort or
        /// unhandled exception could affect other work in the application domain.
        /// </summary>
        internal virtual void DoUnpinProc()
        {
            System.Threading.Thread.BeginCriticalRegion();
            // WaitAll with a single handle blocks until m_AnimatePanel.Event is set; if it is
            // never set, this thread stays blocked and DoUnpin is never queued.
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimatePanel.Event });

            Thread currentThread = Thread.CurrentThread;

            // m_LockRemoveThread serializes this removal. The Contains check makes a second call
            // from the same thread harmless.
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(currentThread))
                    m_lsThreads.Remove(currentThread);
            }

            // BeginInvoke returns at once, so DoUnpin runs later on the dispatcher thread, after
            // this worker has left its critical region.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() => { DoUnpin(this); }));
            System.Threading.Thread.EndCriticalRegion();

        }
        /// <summary>
        /// Static forwarder used by the dispatched lambda in DoUnpinProc.
        /// </summary>
        internal static void DoUnpin(FlexPanel panel)
        {
            panel.DoUnpin();
        }
        /// <summary>
        /// UI-thread end of an unpin. It restores full opacity and jumps the animation to its last
        /// step, re-sizes the pages of the parent virtual sheet, signals Event, clears the unpin
        /// and auto-hide translation state, and re-lays out every panel on this panel's dock side.
        /// </summary>
        internal void DoUnpin()
        {
            Opacity = 1.0;

            // In FullView the field is written directly and the AnimationStep property setter is
            // bypassed; otherwise the setter runs.
            if (TallaTorDockingManager.Settings.FullView)
                m_nAnimationStep = m_nMaxAnimationSteps;
            else
                AnimationStep = m_nMaxAnimationSteps;

            if (PageOfVirtualSheet)
            {
                VirtualPanelSheet vSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);

                if (vSheet != null)
                    vSheet.ResizeAllPages();
            }

            // Releases any thread waiting on this panel's Event. This happens before DuringUnpin
            // is cleared and before the layout pass below.
            Event.Set();

            DuringUnpin = false;
            // NaN marks the auto-hide translation values as unset.
            m_dTranslationStartAutoHideAtMDIFrame = Double.NaN;
            m_dTranslationAutoHide = Double.NaN;

            TallaTorDockingManager.LayoutAllPanels(FlexDock);
        }
        /// <summary>
        /// Advances or reverses every related panel by one translation step; does nothing outside
        /// FullView.
        /// </summary>
        internal void AnimatedRelatedVirtualPages(bool bReverse)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            foreach (FlexPanel panel in m_lsRelatedPanels)
                panel.AnimatedVirtualPage(bReverse);
        }
        /// <summary>
        /// Moves CurrentTranslateStep one step in the given direction and then recomputes the
        /// bounds. Both guards return before the step changes, so the counter never moves without a
        /// defined start and end rectangle.
        /// </summary>
        internal void AnimatedVirtualPage(bool bReverse)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_rectStartVirtualPageBoundsAtMDIFrame.IsEmpty ||
                m_rectEndVirtualPageBoundsAtMDIFrame.IsEmpty)
                return;

            if (bReverse)
                CurrentTranslateStep--;
            else CurrentTranslateStep++;

            AnimatedVirtualPage();
        }
        /// <summary>
        /// Places the panel by linear interpolation between the start and end virtual-page
        /// rectangles at CurrentTranslateStep / MaxTranslateSteps. For example, TOP docking with a
        /// start of X=0, Width=100, an end of X=50, Width=200, at step 2 of 4 gives X = 0 + 50*2/4
        /// = 25 and Width = 100 + 100*2/4 = 150, while Y and Height stay at their start values.
        /// </summary>
        internal void AnimatedVirtualPage()
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_rectStartVirtualPageBoundsAtMDIFrame.IsEmpty ||
                m_rectEndVirtualPageBoundsAtMDIFrame.IsEmpty)
                return;

            double dX = 0;
            double dY = 0;
            double dWidth = 0;
            double dHeight = 0;

            double dStartY = m_rectStartVirtualPageBoundsAtMDIFrame.Y;

            // TOP and BOTTOM interpolate X and Width along the horizontal edge. LEFT and RIGHT
            // interpolate Y and Height along the vertical edge. Any other dock value leaves every
            // value at 0.
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:

                    // The difference is multiplied by the step before dividing, and the left
                    // operand is a double, so the division is floating point even when the step
                    // counts are integers.
                    dX = m_rectStartVirtualPageBoundsAtMDIFrame.X +
                          (m_rectEndVirtualPageBoundsAtMDIFrame.X -
                           m_rectStartVirtualPageBoundsAtMDIFrame.X) *
                          CurrentTranslateStep / MaxTranslateSteps;

                    dY = dStartY;
                    dWidth = m_rectStartVirtualPageBoundsAtMDIFrame.Width +
                        (m_rectEndVirtualPageBoundsAtMDIFrame.Width -
                            m_rectStartVirtualPageBoundsAtMDIFrame.Width) *
                        CurrentTranslateStep / MaxTranslateSteps;
                    dHeight = m_rectStartVirtualPageBoundsAtMDIFrame.Height;

                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:

                    dX = m_rectStartVirtualPageBoundsAtMDIFrame.Left;

                    dY = dStartY + (m_rectEndVirtualPageBoundsAtMDIFrame.Y - dStartY) * CurrentTranslateStep /
                        MaxTranslateSteps;
                        
                    dWidth = m_rectStartVirtualPageBoundsAtMDIFrame.Width;

                    dHeight = m_rectStartVirtualPageBoundsAtMDIFrame.Height +
                        (m_rectEndVirtualPageBoundsAtMDIFrame.Height -
                            m_rectStartVirtualPageBoundsAtMDIFrame.Height) *
                        CurrentTranslateStep / MaxTranslateSteps;

                    break;

            }

            // Catches the unmatched dock values above, which leave the size at 0, and any
            // non-positive interpolated size; the panel is then left where it is.
            if (dWidth <= 0 || dHeight <= 0)
                return;

            // Offsets Y by the part of the MDI frame above the split position. With Height 800 and
            // ScreenSplitPos 600, 200 is added. A NaN split position adds nothing.
            double dMDIClientTop = Double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ?
                0 : TallaTorDockingManager.MDIParent.MDIFrame.Height -
                    TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;

            SetBoundsAtMDIFrameCoord( new Rect( dX, dY + dMDIClientTop, dWidth, dHeight ) );
        }
        /// <summary>
        /// Starts a translation of nMaxTranslateSteps steps on every related panel, to be driven
        /// afterwards by AnimatedRelatedVirtualPages.
        /// </summary>
        internal void BeginRelatedVirualPagesTranslation(int nMaxTranslateSteps)
        {
            foreach (FlexPanel panel in m_lsRelatedPanels)
                panel.BeginTranslation(nMaxTranslateSteps);
        }
        /// <summary>
        /// Stops every related panel's animation and asks the virtual sheet that holds the first of
        /// them to lay out its children, then empties the list. The early return keeps
        /// m_lsRelatedPanels[0] from being read on an empty list.
        /// </summary>
        internal void StopAnimateRelatedPanels()
        {
            if (m_lsRelatedPanels.Count == 0)
                return;

            foreach (FlexPanel panel in m_lsRelatedPanels)
                panel.StopAnimatedPanel();

            VirtualPanelSheet vSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(m_lsRelatedPanels[0]);
            
            if( vSheet != null)
                vSheet.LayoutChildren();

            m_lsRelatedPanels.Clear();
        }
        /// <summary>
        /// Takes over a translation that is running on another panel. It copies that panel's
        /// translate parameters and step position, sizes itself at the other panel's top-left,
        /// stops the other panel, and moves the animation bookkeeping from the other panel's ID to
        /// this one. It does nothing unless the other panel is translating, has both start and end
        /// set, and sits in a Panel.
        /// </summary>
        protected void ReplaceTranslation(FlexPanel panel)
        {
            if (panel == null || !panel.IsTranslating)
                return;

            if (Double.IsNaN(panel.TranslateStartAtMDIFrame) ||
                Double.IsNaN(panel.TranslateEndAtMDIFrame))
                return;

            Panel parentPanel = panel.Parent as Panel;

            if (parentPanel == null)
                return;

            Translate = panel.Translate;
            MaxTranslateSteps = panel.MaxTranslateSteps;
            CurrentTranslateStep = panel.CurrentTranslateStep;
            TranslateStartAtMDIFrame = panel.TranslateStartAtMDIFrame;
            TranslateEndAtMDIFrame = panel.TranslateEndAtMDIFrame;

            Rect rBounds = Rect.Empty;

            Rect rPanelBounds = panel.BoundsAtMDIFrame;

            // LEFT and RIGHT keep the other panel's width and take the parent's height. Every
            // other dock value keeps its height and takes the parent's width.
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:

                    rBounds = new Rect(rPanelBounds.TopLeft, new Size(rPanelBounds.Width, parentPanel.Height));
 
                    break;
                default:
                    rBounds = new Rect(rPanelBounds.TopLeft, new Size(parentPanel.Width, rPanelBounds.Height));
                    break;
            }

            SetBoundsAtMDIFrameCoord(rBounds);
            // The other panel is stopped only after its state has been copied and the new bounds
            // set. Otherwise the values read from it would come from a stopped translation.
            panel.StopAnimatedPanel();

            TallaTorDockingManager.ReplaceTranslationID(panel.ID, ID);
        }
        /// <summary>
        /// Forwards the ID change to the animate panel; this happens only in FullView and only when
        /// an animate panel exists.
        /// </summary>
        internal void ReplaceTranslationID(long nBeReplacedID, long nID)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_AnimatePanel == null)
                return;

            m_AnimatePanel.ReplaceTranslationID(nBeReplacedID, nID);
        }
        /// <summary>
        /// Attaches the caption panel as a child when it measures a positive height and the panel
        /// is taller than both borders together, and detaches it otherwise. Virtual-sheet panels
        /// are skipped.
        /// </summary>
        internal void UpdateCaptionPanel()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                return;

            double dBorderThickness = BorderThickness;

            double dWidth = Width;

            // A null caption panel measures as 0, so it is never allowed.
            double dCaptionHeight = m_CaptionPanel != null ? m_CaptionPanel.MeasureSize() : 0;
            bool bAlloCaptionPanel = true;

            // The caption is refused when there is no room for it inside the borders. With
            // BorderThickness 2 and Height 4, 4 <= 4 refuses it.
            if (dCaptionHeight <= 0 || Height <= dBorderThickness * 2)
                bAlloCaptionPanel = false;

            if (m_CaptionPanel != null)
            {
                if (bAlloCaptionPanel)
                {
                    // It is added only while this panel is itself parented and the caption panel
                    // has no parent, so Add is never called on an element that is already attached
                    // elsewhere, which WPF rejects.
                    if (Parent != null && m_CaptionPanel.Parent == null)
                        Children.Add(m_CaptionPanel);
                }
                else
                {
                    // Detaches through TallaTorUtil.DisConnectFromParent from whatever parent
                    // holds it, rather than through Children.Remove.
                    if (m_CaptionPanel.Parent != null)
                        TallaTorUtil.DisConnectFromParent(m_CaptionPanel);
                }
            }
        }
        /// <summary>
        /// Attaches the bottom panel when MeasureSize returns a positive size and removes it
        /// otherwise. NaN must be tested separately because NaN &lt;= 0 is false.
        /// </summary>
        internal void UpdateBottomPanel()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET || m_BottomPanel == null)
                return;

            double dWidth = Width;

            double dHeight = m_BottomPanel.MeasureSize();
                
            if (dHeight <= 0 || Double.IsNaN(dHeight))
            {
                if (Children.Contains(m_BottomPanel))
                    Children.Remove(m_BottomPanel);
            }
            else
            {
                if (!Children.Contains(m_BottomPanel))
                    Children.Add(m_BottomPanel);
            }
        }
        /// <summary>
        /// Same rule as UpdateBottomPanel, applied to the left panel's measured width.
        /// </summary>
        internal void UpdateLeftPanel()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET || m_LeftPanel == null)
                return;

            double dWidth = m_LeftPanel.MeasureSize();

            if (dWidth <= 0 || Double.IsNaN(dWidth))
            {
                if (Children.Contains(m_LeftPanel))
                    Children.Remove(m_LeftPanel);
            }
            else
            {
                if (!Children.Contains(m_LeftPanel))
                    Children.Add(m_LeftPanel);
            }
        }
        /// <summary>
        /// Same attach or detach rule, applied to the right panel's measured width.
        /// </summary>
        internal void UpdateRightPanel()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET || m_RightPanel == null)
                return;

            // An empty Bounds means the caption or bottom panel is not laid out, so its height
            // counts as 0. A missing caption or bottom panel also counts as 0.
            double dCaptionHeight = m_CaptionPanel == null || m_CaptionPanel.Bounds.IsEmpty ? 0 : m_CaptionPanel.Height;
            double dBottomHeight = m_BottomPanel == null || m_BottomPanel.Bounds.IsEmpty ? 0 : m_BottomPanel.Height;
            double dHeight = Height;

            double dWidth = m_RightPanel.MeasureSize();

            if( dWidth <= 0 || Double.IsNaN( dWidth ) )
            {
                if( Children.Contains( m_RightPanel ) )
                    Children.Remove( m_RightPanel );
            }
            else
            {
                if( !Children.Contains( m_RightPanel ) )
                    Children.Add( m_RightPanel );
            }
        }
        /// <summary>
        /// Adds the border once, for REGULAR and TABSHEET styles only, and only when this panel is
        /// parented and the border is not. It never removes the border.
        /// </summary>
        protected void UpdateBorder()
        {
            if (Parent != null && m_Border.Parent == null)
                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                    PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                {
                    Children.Add(m_Border);
                }
        }
        /// <summary>
        /// Floating panels outside design mode get the default drop shadow, and docked panels get
        /// none. While DoingAnimation is true the result goes to OriginalEffect instead, so the
        /// Effect currently shown is left untouched.
        /// </summary>
        internal void UpdateShaderPanel()
        {
            if (TallaTorDockingManager.DoingAnimation)
                m_ShaderPanel.OriginalEffect = IsDocked() || DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
            else
            {
                m_ShaderPanel.Effect = IsDocked() || DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
            }
        }
        #region Dependence property
        /// <summary>
        /// Width property-changed callback. Senders that are not FlexPanel are ignored; the others
        /// go to the virtual instance handler.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexPanel) == null)
                return;

            FlexPanel panel = sender as FlexPanel;

            panel.WidthChangedEvent();
        }
        /// <summary>
        /// Always flags the size as changed. Only in design mode, with non-empty stored bounds and
        /// a numeric Width, is the new Width copied into m_rectBounds.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;

            if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(Width))
                return;

            m_rectBounds.Width = Width;
        }
        /// <summary>
        /// Height property-changed callback, forwarding like WidthChangedEvent.
        /// </summary>
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexPanel) == null)
                return;

            FlexPanel panel = sender as FlexPanel;

            panel.HeightChangedEvent();
        }
        /// <summary>
        /// Height counterpart of WidthChangedEvent: it always sets the flag and copies into
        /// m_rectBounds only in design mode.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;

            if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(Height))
                return;

            m_rectBounds.Height = Height;
        }
        /// <summary>
        /// Coerce callback for Width; values for senders that are not FlexPanel pass through
        /// unchanged.
        /// </summary>
        private static object CoerceWidth(DependencyObject sender, object value)
        {
            if ((sender as FlexPanel) == null)
                return value;

            FlexPanel panel = sender as FlexPanel;

            return panel.OnCoerceWidth(sender, value);
        }
        /// <summary>
        /// Clamps Width to MinimumDocumentWidth and remembers the result. With a minimum of 50, a
        /// value of 30 becomes 50, and 0 or NaN returns the last coerced width. Design-mode values
        /// and non-double values pass unchanged.
        /// </summary>
        protected virtual object OnCoerceWidth(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            PSettings pSettings = null;

            // panel settings loading by code
            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref pSettings)
                && m_PanelSettings == null)
            {
                return Math.Max(Width, TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth);
            }

            if (!(value is double))
                return value;

            double dValue = (double)value;

            if (Double.IsNaN(dValue) || dValue <= 0)
                return m_dCocercedWidth;

            m_dCocercedWidth = Math.Max(dValue, TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth);

            return m_dCocercedWidth;
        }
        private static object CoerceHeight(DependencyObject sender, object value)
        {
            if ((sender as FlexPanel) == null)
                return value;

            FlexPanel panel = sender as FlexPanel;

            return panel.OnCoerceHeight(sender, value);
        }
        /// <summary>
        /// Height counterpart of OnCoerceWidth, using MinimumDocumentHeight and m_dCocercedHeight.
        /// </summary>
        protected virtual object OnCoerceHeight(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            PSettings pSettings = null;

            // panel settings loading by code
            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref pSettings)
                && m_PanelSettings == null)
            {
                return Math.Max(Height, TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight);
            }

            if (!(value is double))
                return value;

            double dValue = (double)value;

            if (Double.IsNaN(dValue) || dValue <= 0)
                return m_dCocercedHeight;

            m_dCocercedHeight = Math.Max(dValue, TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight);

            return m_dCocercedHeight;
        }
        #endregion
        /// <summary>
        /// Starts the worker that waits before the animation timer is created. While one such
        /// thread is still pending (field non-null), further calls do nothing.
        /// </summary>
        internal void StartAnimation()
        {
            if (m_ThreadStartAnimation != null)
                return;

            m_ThreadStartAnimation = new Thread(new ThreadStart(StartAnimationProc));
            m_ThreadStartAnimation.Start();
        }
        /// <summary>
        /// Blocks in WaitForAllEvents, clears m_ThreadStartAnimation so that a later StartAnimation
        /// can start a new thread, then queues timer creation on the UI thread.
        /// </summary>
        internal void StartAnimationProc()
        {
            System.Threading.Thread.BeginCriticalRegion();
            WaitForAllEvents();

            m_ThreadStartAnimation = null;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() => { DoStartAnimation(this); }));

            System.Threading.Thread.EndCriticalRegion();
        }
        internal static void DoStartAnimation(FlexPanel panel)
        {
            panel.DoStartAnimation();
        }
        /// <summary>
        /// Runs on the dispatcher thread, so the timer is created there.
        /// </summary>
        internal void DoStartAnimation()
        {
            CreateAnimationTimer();
        }

        /// <summary>
        /// Re-evaluates each side panel's attach or detach state in turn; none of the four calls
        /// depends on another's result.
        /// </summary>
        internal void UpdateAllSidePanels()
        {
            UpdateBottomPanel();
            UpdateCaptionPanel();
            UpdateLeftPanel();
            UpdateRightPanel();
        }
        /// <summary>
        /// Empty base hook; subclasses override it.
        /// </summary>
        protected virtual void UpdateHistoricalPagesID()
        {

        }
        /// <summary>
        /// Forwards to each side panel that exists.
        /// </summary>
        protected void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_CaptionPanel != null)
                m_CaptionPanel.UpdateHistoricalVirtualToolStripsID();

            if (m_BottomPanel != null)
                m_BottomPanel.UpdateHistoricalVirtualToolStripsID();

            if (m_LeftPanel != null)
                m_LeftPanel.UpdateHistoricalVirtualToolStripsID();

            if (m_RightPanel != null)
                m_RightPanel.UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Stores the current size into the docked or undocked size slots according to state, then
        /// requests layout. Tab pages go the other way: their docked size is applied to Width and
        /// Height, and no layout is requested.
        /// </summary>
        public virtual void UpdateSize()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                Width = DockedWidth;
                Height = DockedHeight;

                return;
            }

            // A floating panel stores its undocked size and only refreshes itself; no global
            // layout runs.
            if (FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                UndockedWidth = Width;
                UndockedHeight = Height;

                Refresh();

                return;
            }
            else
            {
                // A virtual-sheet page keeps its size along the dock edge from the current value
                // and forces the other dimension back to the stored docked value. TOP docking
                // saves Width but resets Height to DockedHeight.
                if (PageOfVirtualSheet)
                {
                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.TOP:
                        case FLEX_DOCKING_ALIGN.BOTTOM:

                            DockedWidth = Width;
                            Height = DockedHeight;

                            break;
                        case FLEX_DOCKING_ALIGN.LEFT:
                        case FLEX_DOCKING_ALIGN.RIGHT:

                            DockedHeight = Height;
                            Width = DockedWidth;

                            break;
                    }
                }
                else
                {
                    DockedWidth = Width;
                    DockedHeight = Height;
                }
            }
        
            // In FullView only the floating panel on this dock side is flagged for relayout, and
            // only that side is laid out. Otherwise all panels and the MDI client are laid out.
            if( TallaTorDockingManager.Settings.FullView )
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout = true;

                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        TallaTorDockingManager.MDIParent.FloatingBottomPanel.NeedRelayout = true;

                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        TallaTorDockingManager.MDIParent.FloatingLeftPanel.NeedRelayout = true;

                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        TallaTorDockingManager.MDIParent.FloatingRightPanel.NeedRelayout = true;

                        break;
                }

                TallaTorDockingManager.LayoutAllPanels(FlexDock);
            }
            else
            {
                TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
            }
        }
        public virtual void Activate()
        {
        }
        public virtual void Deactivate()
        {
        }

        #region EventHanders
        // Events
        public event ContentChangedEventhandler ContentChanged;
        public event FirstLayoutDoneEventhandler FirstLayoutDoneEventCallback;
        public event AutoHideChangedEventHandler AutoHideChangedEvent;
        #endregion
        #region Properties
        /// <summary>
        /// Reads the WPF designer flag for this element and is hidden from designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
        }

        #region public properties
        /// <summary>
        /// Setting an ID resolves clashes, renames the ID in stored settings, and keeps
        /// NextPresentationContainerID above every assigned ID. The new value is stored before any
        /// check, so the throw below leaves the new ID and the renamed settings in place.
        /// </summary>
        [Category("Data"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual long ID 
        { 
            get { return m_nID; }
            set 
            {
                if (m_nID == value)
                    return;

                long nOldID = m_nID;
                m_nID = value;

                if (DesignMode)
                    return;

                // If a visible panel already holds this ID, whichever of the two is temporary is
                // discarded, and this one is discarded when the other is not temporary.
                FlexPanel panel = TallaTorDockingManager.GetPanelByID(value);

                if (panel != null && panel != this)
                {
                    if (panel.Temporary)
                        panel.Discarded = true;
                    else
                        Discarded = true;
                }

                // With no visible match, an invisible panel holding the ID is discarded only if it
                // is temporary.
                if (panel == null)
                {
                    panel = TallaTorDockingManager.GetInvisiblePanelByID(value);

                    if (panel != null && panel != this && panel.Temporary)
                    {
                        panel.Discarded = true;
                        panel.Temporary = true;
                    }
                }

                // An old ID of -1 is not renamed in the settings lists.
                if (nOldID != -1)
                {
                    TallaTorDockingManager.MDIParent.Settings.ChangePanelIDFromOrderList(nOldID, value);
                    TallaTorDockingManager.MDIParent.Settings.ChangePanelIDFromAllPanelSettings(nOldID, value);
                }

                TallaTorDockingManager.ChangePanelParentID(nOldID, value);

                if (PanelSettings != null && FirstLayoutDone)
                    PanelSettings.ID = value;

                if (!DesignMode)
                {
                    // An ID at or above the next free container ID moves it past this one. With a
                    // next ID of 1005, setting 1010 makes it 1011.
                    if (m_nID >= TallaTor.SystemManager.FlexParameters.NextPresentationContainerID)
                    {
                        TallaTor.SystemManager.FlexParameters.SetNextPresentationContainerID(m_nID + 1);
                    }
                    else if (!CreatedByTallaTorSuite && ID < FlexConstants.m_nUserDefinedControlStartID)
                    {
                        PSettings pSettings = null;

                        // pSettings is read only after a successful lookup, because the || stops
                        // on a failed lookup first.
                        if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref pSettings) ||
                            !pSettings.CreatedByTallaTorSuite)
                        {
                            // The range in this text is fixed; the check itself uses
                            // FlexConstants.m_nUserDefinedControlStartID.
                            string csWarning = "The assigned panel ID " + ID.ToString() +
                                " is within the system reserved range ( 0 to 1000 ).\n\nPlease select other number as a panel ID!";

                            System.Windows.MessageBox.Show(csWarning, "Error!",
                                MessageBoxButton.OK, MessageBoxImage.Hand);

                            throw (new Exception(csWarning));
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Tracks the caption button under the mouse. Changes are ignored without a caption panel.
        /// Both the old and the new button are repainted. A hit starts the hover timer, using
        /// m_nHoverTimerInterval while the tooltip is not shown and m_nChangeToolTipTimerInterval
        /// while it is. Returning to NONE hides the tooltip.
        /// </summary>
        internal CAPTION_BUTTONS_ID LastHitButtonID
        {
            get { return m_nLastHitButtonID; }
            set 
            {
                if (m_nLastHitButtonID == value || m_CaptionPanel == null)
                    return;

                CAPTION_BUTTONS_ID nOldButtonID = LastHitButtonID;
                m_nLastHitButtonID = value;

                if (nOldButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                    m_CaptionPanel.InvalidateCaptionButton(nOldButtonID);

                if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                {
                    m_CaptionPanel.InvalidateCaptionButton(LastHitButtonID);
                    CreateMouseHoverTimer(ToolTipControl.Parent == null ? m_nHoverTimerInterval :
                        m_nChangeToolTipTimerInterval);
                }
                else ToolTipControl.Hide();
            }
        }
        internal CAPTION_BUTTONS_ID HitButtonIDWhenLeftButtonPressed
        {
            get { return m_nHitButtonIDWhenLeftButtonPressed; }
            set { m_nHitButtonIDWhenLeftButtonPressed = value; }
        }
        internal Point LeftButtonDownCursorPosAtMDIFrame
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrame; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrame = value; }
        }
        internal Point LeftButtonDownPanelPosAtMDIFrame
        {
            get { return m_ptLeftButtonDownPanelPosAtMDIFrame; }
            set { m_ptLeftButtonDownPanelPosAtMDIFrame = value; }
        }
        internal Point PreCursorPosAtMDIFrame
        {
            get { return m_ptPreCursorPosAtMDIFrame; }
            set { m_ptPreCursorPosAtMDIFrame = value; }
        }
        internal Size LeftButtonDownPanelSize
        {
            get { return m_szLeftButtonDownPanelSize; }
            set { m_szLeftButtonDownPanelSize = value; }
        }
        /// <summary>
        /// Returns false for null and for the panel's own frame elements (caption, side, bottom,
        /// border, client border, shader), and true for any other child.
        /// </summary>
        internal virtual bool IsExternalChild(UIElement child)
        {
            if (child == null)
                return false;

            if (child == m_CaptionPanel || child == m_LeftPanel ||
                 child == m_RightPanel || child == m_BottomPanel ||
                 child == m_Border || child == m_ClientAreaBorder ||
                 child == m_ShaderPanel)
                return false;

            return true;
        }
        /// <summary>
        /// Setting true hides the animate panel at once; setting false only stores the flag.
        /// </summary>
        internal bool Discarded
        {
            get { return m_bDiscarded; }
            set
            {
                m_bDiscarded = value;

                if (m_bDiscarded && m_AnimatePanel != null)
                    m_AnimatePanel.HideImmediately();
            }
        }
        /// <summary>
        /// An unparented panel always reports false and ignores sets. Gaining focus defocuses the
        /// other panels, and either change updates the background.
        /// </summary>
        internal virtual bool IsFocused
        {
            get 
            {
                if (Parent == null)
                    return false;

                return m_bIsFocused; 
            }
            set 
            {
                if (Parent == null)
                    return;

                if (IsFocused == value)
                    return;

                m_bIsFocused = value;

                if (m_bIsFocused)
                    TallaTorDockingManager.DeFocusOtherPanels(this);

                UpdateBackground();
            }
        }
        public virtual string Title
        {
            get { return m_csTitle; }
            set 
            { 
                if (m_csTitle == value)
                    return;

                m_csTitle = value;

                if (m_CaptionPanel != null)
                    m_CaptionPanel.InvalidateCaptionArea();
            }
        }
        /// <summary>
        /// When no icon has been set, each get builds a new BitmapFrame from the default icon URI
        /// and leaves the field null.
        /// </summary>
        public virtual ImageSource Icon
        {
            get
            {
                if (m_Icon == null)
                {
                    Uri uri = TallaTorUtil.GetDefaultIcon();

                    return BitmapFrame.Create(uri);
                }

                return m_Icon;
            }
            set { m_Icon = value; }
        }
        internal int HitResult
        {
            get { return m_nHitResult; }
            set { m_nHitResult = value; }
        }
        /// <summary>
        /// Reads the live mouse state, not the state recorded at the last event.
        /// </summary>
        internal bool LeftButtonDown
        {
            get { return Mouse.LeftButton == MouseButtonState.Pressed; }
        }
        /// <summary>
        /// Decides whether a drag should start, checking in order. An ongoing move allows it.
        /// Auto-hide refuses. A manager-driven move of this control allows it. A hovered caption
        /// button or a running animation refuses. Finally it needs a valid press point, the left
        /// button held on the caption, and a move of at least 5 units on either axis: a press at
        /// (100,100) and a cursor at (103,106) gives dY 6, so true.
        /// </summary>
        internal virtual bool CanMove(MouseEventArgs e)
        {
            if (DuringMoving)
                return true;

            if (AutoHide)
                return false;

            if( TallaTorDockingManager.MovingControl && TallaTorDockingManager.ForcedActiveControl == this )
                return true;

            if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                return false;

            if (m_AnimatePanel != null && m_AnimatePanel.IsAnimating)
                return false;

            Point ptMouseDown = LeftButtonDownCursorPosAtMDIFrame;

            bool bMouseDownInvalid = MyUtil.IsPointInvalid(ptMouseDown);

            if (bMouseDownInvalid || LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                return false;

            Point ptCur = TallaTorUtil.GetMousePosAtMDIFrame();

            double dXDiff = Math.Abs(ptCur.X - ptMouseDown.X);
            double dYDiff = Math.Abs(ptCur.Y - ptMouseDown.Y);

            if (e.LeftButton == MouseButtonState.Pressed &&
                HitResult == HitTestValues.HTCAPTION &&
                !bMouseDownInvalid)
            {
                if (dXDiff >= 5 || dYDiff >= 5)
                    return true;
            }

            return false;
        }

        internal bool ResizeMode
        {
            get { return m_bResizeMode; }
            set { m_bResizeMode = value; }
        }
        /// <summary>
        /// Only border hits can resize, and virtual-sheet pages never can. Floating panels resize
        /// from any edge. Docked panels resize only from the edge facing away from their dock side,
        /// and not where the cursor lies within a divider's span on that edge: LEFT docking with a
        /// right divider covering Y 0 to 200 and the cursor at Y 150 returns false.
        /// </summary>
        internal virtual bool DoesAllowResize()
        {
            if (HitResult != HitTestValues.HTLEFT &&
                HitResult != HitTestValues.HTRIGHT &&
                HitResult != HitTestValues.HTTOP &&
                HitResult != HitTestValues.HTBOTTOM &&
                HitResult != HitTestValues.HTBOTTOMLEFT &&
                HitResult != HitTestValues.HTBOTTOMRIGHT &&
                HitResult != HitTestValues.HTTOPLEFT &&
                HitResult != HitTestValues.HTTOPRIGHT
                )
                return false;

            if (PageOfVirtualSheet)
                return false;

            if (!IsDocked())
                return true;

            Point ptCur = TallaTorUtil.GetMousePosAtMDIFrame();

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (HitResult == HitTestValues.HTRIGHT)
                    {
                        foreach (FlexSplitter divider in m_lsRightDividers)
                        {
                            Rect rDividerBounds = divider.BoundsAtMDIFrame;

                            if (rDividerBounds.Top <= ptCur.Y && rDividerBounds.Bottom >= ptCur.Y)
                                return false;
                        }

                        return true;
                    }

                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (HitResult == HitTestValues.HTLEFT)
                    {
                        foreach (FlexSplitter divider in m_lsLeftDividers)
                        {
                            Rect rDividerBounds = divider.BoundsAtMDIFrame;

                            if (rDividerBounds.Top <= ptCur.Y && rDividerBounds.Bottom >= ptCur.Y)
                                return false;
                        }

                        return true;
                    }

                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (HitResult == HitTestValues.HTBOTTOM)
                    {
                        foreach (FlexSplitter divider in m_lsBottomDividers)
                        {
                            Rect rDividerBounds = divider.BoundsAtMDIFrame;

                            if (rDividerBounds.Left <= ptCur.X && rDividerBounds.Right >= ptCur.X)
                                return false;
                        }

                        return true;
                    }

                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (HitResult == HitTestValues.HTTOP)
                    {
                        foreach (FlexSplitter divider in m_lsTopDividers)
                        {
                            Rect rDividerBounds = divider.BoundsAtMDIFrame;

                            if (rDividerBounds.Left <= ptCur.X && rDividerBounds.Right >= ptCur.X)
                                return false;
                        }

                        return true;
                    }

                    break;
            }

            // TOP/BOTTOM hits on a LEFT/RIGHT dock, the reverse, corners, and unmatched dock
            // values all end here.
            return false;
        }
        #endregion
    }
}
