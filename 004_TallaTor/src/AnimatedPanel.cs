/*
 * Animates a semi-transparent overlay that shows a bitmap snapshot of a FlexPanel's content as it
 * moves from a source rectangle to a target rectangle in MDI frame coordinates. Animated starts a
 * forward run and ReverseAnimate turns a run around; each fixes the rectangles and the step count.
 * A System.Threading.Timer ticking every 10 ms posts one step at a time to the Dispatcher, where
 * the AnimationStep setter interpolates the bounds through UpdateBounds and moves the translated
 * panels, auto-hide bars and related virtual pages by the same step. When the step reaches 0 or
 * MaxAnimationSteps, DestroyAnimationTimer stops the timer, signals the shared ManualResetEvent,
 * clears the manager's DoingAnimation flag and lays out the docking sides again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using TallaTor.SystemManager;

namespace TallaTor
{
    #region AnimatedPanel
    /// <summary>
    /// Hidden from design-time tools. The overlay is added to the MDI parent when a run starts, and
    /// is detached in some of the end cases handled in the AnimationStep setter.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class AnimatedPanel : Panel
    {
        /// <summary>
        /// Starts at 30% opacity over a goldenrod background, so the moving snapshot shows as a
        /// ghost of the panel. The subscription to the static ThemeChanged event keeps
        /// MaxAnimationSteps equal to FlexParameters.MaxAnimationSteps after a theme change.
        /// </summary>
        public AnimatedPanel(FlexPanel parentPanel)
        {
            this.Focusable = true;
            this.IsEnabled = true;
            this.Opacity = 0.3;

            Background = new SolidColorBrush(Colors.Goldenrod);
            m_AssociatedPanel = parentPanel;
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }
        /// <summary>
        /// Adds change callbacks to Width and Height for this type only. Each change sets
        /// m_bSizeChanged, so SetBounds arranges again even when the bounds rectangle itself is
        /// unchanged.
        /// </summary>
        static AnimatedPanel()
        {
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(AnimatedPanel), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(AnimatedPanel), new FrameworkPropertyMetadata(HeightChangedEvent));            
        }      
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode { get { return DesignerProperties.GetIsInDesignMode(this); } }
        
        /// <summary>
        /// Resets the step count to the configured maximum. A run already in progress then ends at
        /// the new count, because the end check and the forward interpolation both read
        /// MaxAnimationSteps.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            this.MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
        }
        internal bool IsAnimating
        {
            get { return m_bIsAnimating; }
            set { m_bIsAnimating = value; }
        }
        internal bool Reverse
        {
            get { return m_bReverse; }
            set { m_bReverse = value; }
        }
        /// <summary>
        /// Does nothing if a timer already exists, so a second start reuses the running timer.
        /// ResetAllShaderPanels here is paired with RestoreAllShaderPanels in
        /// DestroyAnimationTimer.
        /// </summary>
        void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;
            TallaTorDockingManager.ResetAllShaderPanels();
            TimerCallback tcb = AnimationTimer_Elapsed;
            // The single-argument constructor creates the timer stopped; Change then starts it
            // with a 10 ms first delay and a 10 ms period.
            m_AnimationTimer = new System.Threading.Timer(tcb);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }
        /// <summary>
        /// Ends a run: it stops and disposes the timer, clears the animating flags, signals waiters
        /// through ReleaseEvent and then lays out the panels again. It returns early when no timer
        /// exists, so both the final step and HideImmediately can call it.
        /// </summary>
        void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;
            this.AnimationTimer.Change(-1, -1);
            this.AnimationTimer.Dispose();            
            m_AnimationTimer = null;
            this.IsAnimating = false;
            this.ReleaseEvent();
            TallaTorDockingManager.DoingAnimation = false;
            TallaTorDockingManager.RestoreAllShaderPanels();
            // A new layout is needed only when something moved: the associated panel is visible,
            // other panels were translated with it, or it has related panels.
            if (!TallaTorUtil.IsPanelHiden(this.AssociatedPanel) ||
                (this.m_lsTranslatedPanelIDs != null && this.m_lsTranslatedPanelIDs.Count > 0) ||
                (this.AssociatedPanel != null && this.AssociatedPanel.RelatedPanels.Count > 0))
            {
                if(this.AssociatedPanel != null)
                    this.AssociatedPanel.StopAnimateRelatedPanels();
                // In full view the translated panels and auto-hide bars are stopped and their ID
                // lists dropped, and the floating panel on this overlay's dock side is flagged for
                // layout. For an auto-hidden panel, the side panel on that side is updated too.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    TallaTorDockingManager.StopAnimatedPanels(m_lsTranslatedPanelIDs);
                    TallaTorDockingManager.StopAnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs);
                    m_lsTranslatedPanelIDs = null;
                    m_lsTranslatedAutoHidenBarIDs = null;
                    switch (this.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.TOP:
                            TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout = true;
                            if (m_AssociatedPanel != null) 
                                if(m_AssociatedPanel.AutoHide)
                                    TallaTorDockingManager.MDIParent.CaptionPanel.Update();
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            TallaTorDockingManager.MDIParent.FloatingBottomPanel.NeedRelayout = true;
                            if (m_AssociatedPanel != null) 
                                if (m_AssociatedPanel.AutoHide)
                                    TallaTorDockingManager.MDIParent.BottomPanel.Update();
                            break;
                        case FLEX_DOCKING_ALIGN.LEFT:
                            TallaTorDockingManager.MDIParent.FloatingLeftPanel.NeedRelayout = true;
                            if (m_AssociatedPanel != null)
                                if (m_AssociatedPanel.AutoHide)
                                    TallaTorDockingManager.MDIParent.LeftPanel.Update();
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            TallaTorDockingManager.MDIParent.FloatingRightPanel.NeedRelayout = true;
                            if (m_AssociatedPanel != null)
                                if (m_AssociatedPanel.AutoHide)
                                    TallaTorDockingManager.MDIParent.RightPanel.Update();
                            break;
                    }
                    // Every side whose floating panel carries NeedRelayout is laid out, including
                    // sides flagged before this call, not only the overlay's own side.
                    if(TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout)
                        TallaTorDockingManager.LayoutAllPanels(FLEX_DOCKING_ALIGN.TOP);
                    if (TallaTorDockingManager.MDIParent.FloatingBottomPanel.NeedRelayout)
                        TallaTorDockingManager.LayoutAllPanels(FLEX_DOCKING_ALIGN.BOTTOM);
                    if (TallaTorDockingManager.MDIParent.FloatingLeftPanel.NeedRelayout)
                        TallaTorDockingManager.LayoutAllPanels(FLEX_DOCKING_ALIGN.LEFT);
                    if (TallaTorDockingManager.MDIParent.FloatingRightPanel.NeedRelayout)
                        TallaTorDockingManager.LayoutAllPanels(FLEX_DOCKING_ALIGN.RIGHT);                   
                }
                else
                {
                    // As in full view, the side panel of an auto-hidden panel's dock edge is
                    // updated before the layout, so it takes the tab strip's width.
                    if (m_AssociatedPanel != null && m_AssociatedPanel.AutoHide)
                        TallaTorUtil.GetSidePanel(TallaTorDockingManager.MDIParent.MDIFrame, m_AssociatedPanel.FlexDock).Update();
                    // Outside full view only the overlay's own dock side is laid out.
                    TallaTorDockingManager.LayoutAllPanels(this.FlexDock);
                }
            }
            if (this.AssociatedPanel != null && !this.AssociatedPanel.IsTranslating)
                this.AssociatedPanel.Refresh();
        }
        internal System.Threading.Timer AnimationTimer { get { return m_AnimationTimer; } }
        /// <summary>
        /// Setting a step is what advances a run. UpdateBounds moves the overlay and its
        /// companions, and the run ends once the step leaves the range 1 to MaxAnimationSteps-1.
        /// Forward runs end at MaxAnimationSteps, reverse runs at 0.
        /// </summary>
        internal int AnimationStep
        {
            get { return m_nAnimationStep; }
            set
            {
                m_nAnimationStep = value;
                this.UpdateBounds();
                if (m_nAnimationStep >= this.MaxAnimationSteps || m_nAnimationStep <= 0)
                {
                    this.DestroyAnimationTimer();
                    // After the end, the overlay is detached only if the associated panel is
                    // visible and is closing, being disposed, auto-hidden or a tab page. In every
                    // other case this code leaves it attached.
                    if (this.m_AssociatedPanel != null)
                    {
                        if (!TallaTorUtil.IsPanelHiden(this.m_AssociatedPanel))
                        {
                            if (this.m_AssociatedPanel.Closing ||
                                this.m_AssociatedPanel.FlexDisposing ||
                                this.m_AssociatedPanel.AutoHide ||
                                this.m_AssociatedPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                            {
                                TallaTorUtil.DisConnectFromParent(this);
                            }
                        }
                    }
                }
                // Reopens the gate checked by AnimationTimer_Elapsed, so the timer posts the next
                // step only after this one has run on the UI thread.
                m_bAnimationCycleExecuted = true;
            }
        }
        protected void AnimationTimer_Elapsed(Object sender)
        {
            if (AnimationTimer == null)
                return;
            // A step is still queued or running on the Dispatcher, so this tick is dropped instead
            // of queuing a second step.
            if (!m_bAnimationCycleExecuted)
                return;
            m_bAnimationCycleExecuted = false;

            // One step before the end (step MaxAnimationSteps-1 forward, step 1 in reverse) the
            // overlay signals its own event. It then blocks this timer thread until the associated
            // panel's Event and AddInsertPageEvent are both signaled, so the final step waits for
            // that panel. Ticks that fire meanwhile are dropped by the gate above.
            if ((!this.Reverse && this.AnimationStep == (this.MaxAnimationSteps - 1)) ||
                (this.Reverse && this.AnimationStep == 1))
            {              
                m_Event.Set();
                WaitHandle.WaitAll(new ManualResetEvent[] { m_AssociatedPanel.Event, m_AssociatedPanel.AddInsertPageEvent});
            }
            
            // Posts the step to the UI thread, which owns this element's size and layout
            // properties.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                  new Action(()
                  =>
                  {
                      AnimatedPanel.DoAnimation(this);
                  }
                  ));
        }
        /// <summary>
        /// Moves one step in the current direction; the AnimationStep setter does the rest.
        /// </summary>
        internal static void DoAnimation(AnimatedPanel animatedPanel)
        {
            if (animatedPanel.Reverse)
                animatedPanel.AnimationStep--;
            else
                animatedPanel.AnimationStep++;
        }
        /// <summary>
        /// Ends the run at once and detaches the overlay. The cleanup and layout are the same as at
        /// a normal end.
        /// </summary>
        internal void HideImmediately()
        {
            this.DestroyAnimationTimer();
            TallaTorUtil.DisConnectFromParent(this);
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        /// <summary>
        /// Width and Height stay NaN until SetBounds sets them, so nothing is drawn before the
        /// first positioning. The snapshot is stretched to the current size, so it scales as the
        /// bounds are interpolated.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return;
            base.OnRender(drawingContext);
            if (m_ContentImageSource != null)
                drawingContext.DrawImage(this.m_ContentImageSource, new Rect(0.0, 0.0, this.Width, this.Height));          
        }
        /// <summary>
        /// Hides the base Arrange so that SetBounds records the arranged rectangle and clears
        /// m_bSizeChanged. A call through a base-typed reference reaches Panel.Arrange and skips
        /// both.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            this.m_bSizeChanged = false;
            this.m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }
        /// <summary>
        /// In design mode with a parent that is not a TallaTor type, this returns the last
        /// rectangle passed to Arrange. Otherwise TallaTorUtil.GetBounds computes it.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
                    return this.m_rectBounds;
                else
                    return TallaTorUtil.GetBounds(this);
            }
        }
        internal FlexPanel AssociatedPanel
        {
            get { return this.m_AssociatedPanel; }
            set { this.m_AssociatedPanel = value; }
        }
        /// <summary>
        /// Interpolates linearly between source and target, using AnimationStep divided by the
        /// run's maximum. Example: source (0,0,100,50), target (200,0,100,150), maximum 10 and step
        /// 5 give proportion 0.5, so left 100, top 0, width 100, height 100.
        /// </summary>
        void UpdateBounds()
        {
            if (this.Parent != null)
            {
                // Reverse runs divide by the step at which ReverseAnimate was called. At that step
                // the proportion is 1, which is the target rectangle, and step 0 lands on the
                // source.
                int max = this.Reverse ? this.m_nMaxReverseAnimationSteps : this.MaxAnimationSteps;
                double proportion = (double)this.AnimationStep / (double)max;

                double width = m_rectSourceBoundsAtMDIFrame.Width + (m_rectTargetBoundsAtMDIFrame.Width - m_rectSourceBoundsAtMDIFrame.Width) * proportion;
                double height = m_rectSourceBoundsAtMDIFrame.Height + (m_rectTargetBoundsAtMDIFrame.Height - m_rectSourceBoundsAtMDIFrame.Height) * proportion;

                double left = m_rectSourceBoundsAtMDIFrame.Left + (m_rectTargetBoundsAtMDIFrame.Left - m_rectSourceBoundsAtMDIFrame.Left) * proportion;
                double top = m_rectSourceBoundsAtMDIFrame.Top + (m_rectTargetBoundsAtMDIFrame.Top - m_rectSourceBoundsAtMDIFrame.Top) * proportion;

                // A step that would give a negative size leaves the overlay where it is.
                if (width >= 0 && height >= 0)
                {
                    Point point = new Point(left, top);
                    Rect bounds = new Rect(point, new Size(width, height));                
                    this.SetBounds(bounds);
                }
            }
          
            // Companion elements advance once per step in the same direction, so they stay in step
            // with the overlay. They advance even when the overlay has no parent.
            if (this.m_lsTranslatedPanelIDs != null)
                TallaTorDockingManager.AnimatedPanels(m_lsTranslatedPanelIDs, this.Reverse);
            if (this.m_lsTranslatedAutoHidenBarIDs != null)
                TallaTorDockingManager.AnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs, this.Reverse);
            if (this.AssociatedPanel != null)
                this.m_AssociatedPanel.AnimatedRelatedVirtualPages(Reverse);
        }
        internal ManualResetEvent Event { get { return this.m_Event; } }
        /// <summary>
        /// Applies a rectangle in the parent's coordinates. It ignores empty or NaN rectangles,
        /// elements without a visual parent, and elements not yet ready for arrange.
        /// </summary>
        public new void SetBounds(Rect rectBounds)
        {
            if (rectBounds.IsEmpty)
                return;
            if (this.VisualParent == null || !(this.VisualParent is Visual))
                return;
            if ((rectBounds.IsEmpty) || (!TallaTorUtil.IsReadyForArrange(this)) ||
                (double.IsNaN(rectBounds.Left)) || (double.IsNaN(rectBounds.Top)) || (double.IsNaN(rectBounds.Width)) || (double.IsNaN(rectBounds.Height)))
                return;
            // Skips the work when the bounds already match, no size change is pending, the initial
            // measure has passed and the arrange is valid.
            if (this.Bounds == rectBounds && this.m_bSizeChanged == false && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid == true)
                return;
            // Setting Width and Height fires the change callbacks that set m_bSizeChanged. The
            // Arrange call clears it again, and the clip is rebuilt for the new size.
            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;
            this.Arrange(rectBounds);
            this.UpdateClipRegion();
        }
        /// <summary>
        /// Converts the top-left corner from MDI frame coordinates to the parent's coordinates by
        /// way of screen coordinates, and keeps the size. In design mode the point is taken as
        /// already being in screen coordinates.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (this.Parent == null)
                return;
            Visual parentPanel = this.Parent as Visual;
            Point startPointAtFrame = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!this.DesignMode)
                startPointAtFrame = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

            Point startPointAtOwner = TallaTorUtil.ConvertPointFromScreenCoord(parentPanel, startPointAtFrame);

            this.SetBounds(new Rect(startPointAtOwner, rectNewBoundsAtMDIFrameCoord.Size));
        }
        /// <summary>
        /// Rebuilds the snapshot from the associated panel's current content, or clears it when
        /// there is none.
        /// </summary>
        internal void SetContent()
        {
            System.Windows.UIElement content = this.m_AssociatedPanel.GetContent();
            if (content == null)
            {
                m_ContentImageSource = null;
                return;
            }
            this.CreateContentImageSource(content);
        }
        /// <summary>
        /// Turns a run around without creating a timer, so the steps that follow are decrements of
        /// the running timer. The new rectangle becomes the source and the old one the target, and
        /// the current step becomes the reverse maximum. Example: reversing at step 8 puts step 4
        /// halfway between the rectangles, and step 0 ends the run. Reverse is set even when a
        /// rectangle is empty.
        /// </summary>
        internal void ReverseAnimate(Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, bool bSetContent)
        {
            this.Reverse = true;
            this.m_rectSourceBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;
            this.m_rectTargetBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;
            this.m_nMaxReverseAnimationSteps = this.m_nAnimationStep;
            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty && !m_rectTargetBoundsAtMDIFrame.IsEmpty)
            {
                if (bSetContent)
                {
                    System.Windows.UIElement content = this.m_AssociatedPanel.GetContent();
                    // With no content, waiters are released and the overlay is not added, but the
                    // direction change stays.
                    if (content == null)
                    {
                        m_ContentImageSource = null;
                        this.ReleaseEvent();
                        return;
                    }
                    this.CreateContentImageSource(content);
                }
                TallaTorDockingManager.MDIParent.AddChild(this);
                this.SetBounds(rectOldBoundsAtMDIFrame);
                TallaTorUtil.BringToFront(this);               
            }
        }
        /// <summary>
        /// Starts a forward run from the old rectangle to the new one. The listed panel and
        /// auto-hide bar IDs are moved along with the overlay.
        /// </summary>
        internal void Animated(List<long> lsTranslatedPanelIDs, List<long> lsTranslatedAutoHidenBarIDs, Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, bool bSetContent)
        {
            // A run already in progress, or a panel marked NoAnimate, makes this call do nothing.
            if (this.IsAnimating)
                return;
            if (this.m_AssociatedPanel != null)
                if (this.m_AssociatedPanel.NoAnimate)
                    return;
            this.IsAnimating = true;
            this.Reverse = false;
            TallaTorDockingManager.DoingAnimation = true;
            // Reset so that anything waiting on Event blocks until this run reaches its last step
            // or is released.
            m_Event.Reset();
            this.m_AssociatedPanel.RemoveAllDividers();
            m_lsTranslatedPanelIDs = lsTranslatedPanelIDs;
            m_lsTranslatedAutoHidenBarIDs = lsTranslatedAutoHidenBarIDs;
            m_rectSourceBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;
            m_rectTargetBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;

            // The overlay is shown only when both rectangles are non-empty. If either is empty,
            // the companions still move over the configured maximum step count.
            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty && !m_rectTargetBoundsAtMDIFrame.IsEmpty)
            {
                // For a docked panel whose frame has a numeric ScreenSplitPos, the target is moved
                // down by that amount. An undocked panel (FlexDock NONE) or a NaN value uses 0.
                double dHeightAdjustedPos = (this.m_AssociatedPanel.FlexDock == FLEX_DOCKING_ALIGN.NONE) ? 0 : double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
                m_rectTargetBoundsAtMDIFrame.Y += dHeightAdjustedPos;

                //For set max animation steps'
                double dis = Math.Sqrt((rectOldBoundsAtMDIFrame.Left - rectNewBoundsAtMDIFrame.Left) * (rectOldBoundsAtMDIFrame.Left - rectNewBoundsAtMDIFrame.Left) + (rectOldBoundsAtMDIFrame.Top - rectNewBoundsAtMDIFrame.Top) * (rectOldBoundsAtMDIFrame.Top - rectNewBoundsAtMDIFrame.Top));
                // The step count is the larger of the top-left and bottom-right corner distances
                // divided by 5, at least 5 and capped at FlexParameters.MaxAnimationSteps. Each
                // step therefore moves the farther corner about 5 units. Example: corner distances
                // 12 and 30 give 2 and 6, so 6 steps unless the cap is lower. The write to
                // m_nMaxAnimationSteps updates the same field the property uses.
                this.MaxAnimationSteps = (int)(dis / 5);
                this.m_nMaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);
                this.MaxAnimationSteps = Math.Max(MaxAnimationSteps, 5);

                dis = Math.Sqrt((rectOldBoundsAtMDIFrame.Right - rectNewBoundsAtMDIFrame.Right) * (rectOldBoundsAtMDIFrame.Right - rectNewBoundsAtMDIFrame.Right) + (rectOldBoundsAtMDIFrame.Bottom - rectNewBoundsAtMDIFrame.Bottom) * (rectOldBoundsAtMDIFrame.Bottom - rectNewBoundsAtMDIFrame.Bottom));
                this.MaxAnimationSteps = Math.Max((int)(dis / 5), MaxAnimationSteps);
                this.MaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);
                //For set max animation steps'

                if (bSetContent)
                {
                    System.Windows.UIElement content = this.m_AssociatedPanel.GetContent();
                    // With no content the animation does not start: the event is released and the
                    // animation flags are cleared before the method returns.
                    if (content == null)
                    {
                        m_ContentImageSource = null;
                        this.IsAnimating = false;
                        TallaTorDockingManager.DoingAnimation = false;
                        this.ReleaseEvent();
                        return;
                    }
                    this.CreateContentImageSource(content);
                }                
                // The overlay is added to the MDI parent at the old rectangle and raised above the
                // other children before the timer starts.
                TallaTorDockingManager.MDIParent.AddChild(this);
                this.SetBounds(rectOldBoundsAtMDIFrame);
                TallaTorUtil.BringToFront(this);               
            }
            else
            {
                this.MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
            }
            // The companions receive the same step count, so they finish moving together with the
            // overlay.
            TallaTorDockingManager.BeginTranslation(lsTranslatedPanelIDs, this.MaxAnimationSteps);
            TallaTorDockingManager.BeginAuotHidenBarsTranslation(lsTranslatedAutoHidenBarIDs, this.MaxAnimationSteps);
            if (this.AssociatedPanel != null)
                this.m_AssociatedPanel.BeginRelatedVirualPagesTranslation(this.MaxAnimationSteps);
            // The run starts at step 0, and the first timer step moves it to 1.
            m_nAnimationStep = 0;
            CreateAnimationTimer();
        }
        internal int MaxAnimationSteps
        {
            get { return this.m_nMaxAnimationSteps; }
            set { this.m_nMaxAnimationSteps = value; }
        }
        /// <summary>
        /// Takes a snapshot of the content as a bitmap. The size is the element's explicit Width
        /// and Height, which are NaN when unset, or DesiredSize for a non-FrameworkElement. If
        /// either is NaN or at most 1, no snapshot is kept.
        /// </summary>
        internal void CreateContentImageSource(System.Windows.UIElement content)
        {
            if (content == null)
            {
                this.m_ContentImageSource = null;
                return;
            }          
            double width = double.NaN, height = double.NaN;
            if (content is System.Windows.FrameworkElement)
            {
                System.Windows.FrameworkElement element = content as System.Windows.FrameworkElement;
                width = element.Width;
                height = element.Height;
            }
            else
            {
                width = content.DesiredSize.Width;
                height = content.DesiredSize.Height;
            }
            if (double.IsNaN(width) || width <= 1 || double.IsNaN(height) || height <= 1)
            {
                this.m_ContentImageSource = null;
                return;
            }
            // The drawing area is limited to where the content's descendants draw. That area is
            // then filled with a VisualBrush of the content inside a rectangle with 8-unit rounded
            // corners.
            Rect rectSource = new Rect(0, 0, width, height);
            Rect rectContent = VisualTreeHelper.GetDescendantBounds(content);
            rectSource = Rect.Intersect(rectSource, rectContent);
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            VisualBrush brush = new VisualBrush(content);
            brush.Stretch = Stretch.Fill;
            brush.AlignmentX = AlignmentX.Left;
            brush.AlignmentY = AlignmentY.Top;
            RectangleGeometry rectangleGeom = new RectangleGeometry(rectSource, 8, 8);
            context.DrawGeometry(brush, null, rectangleGeom);
            context.Close();           
            // The bitmap uses the truncated element size at 96 DPI, one pixel per
            // device-independent unit. Areas outside the geometry stay transparent.
            this.m_ContentImageSource = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            this.m_ContentImageSource.Render(visual);
        }
        /// <summary>
        /// Signals Event, then updates the side panel that holds the associated panel's auto-hide
        /// bar, and refreshes it when Update returns false.
        /// </summary>
        void ReleaseEvent()
        {
            m_Event.Set();
            if (this.m_AssociatedPanel == null || this.m_AssociatedPanel.AutoHidenBar == null)
                return;
            if (this.m_AssociatedPanel.AutoHidenBar.Parent != null && this.m_AssociatedPanel.AutoHidenBar.Parent is SidePanel)
            {
                SidePanel parentPanel = this.m_AssociatedPanel.AutoHidenBar.Parent as SidePanel;
                if (!parentPanel.Update())
                    parentPanel.Refresh();
            }
        }
        /// <summary>
        /// The docking side of the run. It chooses the side laid out in DestroyAnimationTimer, the
        /// clipped edge in UpdateClipRegion and the shift direction in ShiftStartInformaion.
        /// </summary>
        internal FLEX_DOCKING_ALIGN FlexDock
        {
            get { return this.m_nFlexDock; }
            set { this.m_nFlexDock = value; }
        }
        /// <summary>
        /// Moves the target rectangle, not the source, by dOffset: right for LEFT, left for RIGHT,
        /// down for TOP and up for BOTTOM. NONE and empty targets are left unchanged.
        /// </summary>
        internal void ShiftStartInformaion(double dOffset)
        {
            switch (this.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (!this.m_rectTargetBoundsAtMDIFrame.IsEmpty)
                        this.m_rectTargetBoundsAtMDIFrame.X += dOffset;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (!this.m_rectTargetBoundsAtMDIFrame.IsEmpty)
                        this.m_rectTargetBoundsAtMDIFrame.X -= dOffset;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (!this.m_rectTargetBoundsAtMDIFrame.IsEmpty)
                        this.m_rectTargetBoundsAtMDIFrame.Y += dOffset;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (!this.m_rectTargetBoundsAtMDIFrame.IsEmpty)
                        this.m_rectTargetBoundsAtMDIFrame.Y -= dOffset;
                    break;
            }
        }
        /// <summary>
        /// Works only in full view. Example: in [3,7,9], replacing 7 with 8 first inserts to give
        /// [3,8,7,9], then Remove drops the first 7, leaving [3,8,9]. An ID not in the list is
        /// ignored.
        /// </summary>
        internal void ReplaceTranslationID(long nBeReplacedID, long nID)
        {
            if (!TallaTorDockingManager.Settings.FullView || this.m_lsTranslatedPanelIDs == null)
                return;
            int nIndex = this.m_lsTranslatedPanelIDs.IndexOf(nBeReplacedID);
            if (nIndex == -1)
                return;
            this.m_lsTranslatedPanelIDs.Insert(nIndex, nID);
            this.m_lsTranslatedPanelIDs.Remove(nBeReplacedID);
        }
        /// <summary>
        /// Clips to the full size with 8-unit rounded corners, matching the rounded geometry of the
        /// snapshot.
        /// </summary>
        protected void ResetClipRegion()
        {
            Rect rectRegion = new Rect(0, 0, this.Width, this.Height);
            m_Geometry = new RectangleGeometry(rectRegion, 8, 8);
            this.ClipToBounds = true;
            this.Clip = m_Geometry;
            this.VisualClip = m_Geometry;             
        }
        internal void UpdateClipRegion() // Avoid full view catpion(top) and sidepane(left, right) to occlude the panel been animated.
        {
            // The full rounded clip is used for undocked, auto-hidden or closing panels, panels
            // not yet laid out, and outside full view. The switch below also falls back to it when
            // the bar on this side is absent or has empty bounds.
            if (this.FlexDock == FLEX_DOCKING_ALIGN.NONE || this.AssociatedPanel.AutoHide ||
                this.AssociatedPanel.Closing || !this.AssociatedPanel.FirstLayoutDone || !TallaTorDockingManager.Settings.FullView)
            {
                ResetClipRegion();
                return;
            }
       
            double dCaptionAreaBottomPosAtFrame = 0, dBottomBarTopPosAtFrame = 0, dRightBarLeftPosAtFrame = 0, dLeftBarRightPosAtFrame = 0;
            if (TallaTorDockingManager.Settings.FullView)
            {
                switch (this.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent == null)
                        {
                            ResetClipRegion();
                            return;
                        }
                        dCaptionAreaBottomPosAtFrame = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame.Bottom;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        if (TallaTorDockingManager.MDIParent.LeftPanel.Parent == null || TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.IsEmpty)
                        {
                            ResetClipRegion();
                            return;
                        }
                        dLeftBarRightPosAtFrame = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        if (TallaTorDockingManager.MDIParent.RightPanel.Parent == null || TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame.IsEmpty)
                        {
                            ResetClipRegion();
                            return;
                        }
                        dRightBarLeftPosAtFrame = TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame.Left;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        if (TallaTorDockingManager.MDIParent.BottomPanel.Parent == null || TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame.IsEmpty)
                        {
                            ResetClipRegion();
                            return;
                        }
                        dBottomBarTopPosAtFrame = TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame.Top;
                        break;
                }
            }
            // The panel's bounds are compared directly with the bar edge. The clip keeps the part
            // beyond the bar, measured from the panel's own origin, and has square corners.
            Rect rect = this.Bounds;
            switch(this.FlexDock)
            {
                // Example: panel left 20, width 200, bar right edge 50 gives a clip starting at x
                // 30 with width min(170, 200) = 170. A bar edge left of the panel means no
                // overlap.
                case FLEX_DOCKING_ALIGN.LEFT:               
                    if (dLeftBarRightPosAtFrame < rect.Left)
                    {
                        ResetClipRegion();
                        return;
                    }
                    double dWidth = Math.Min(rect.Right - dLeftBarRightPosAtFrame, rect.Width);
                    m_Geometry = new RectangleGeometry(new Rect(dLeftBarRightPosAtFrame - rect.Left, 0, Math.Max(0, dWidth), rect.Height));
                    break;
                // Keeps the part from the panel's left up to the bar's left edge. A bar edge past
                // the panel's right means no overlap.
                case FLEX_DOCKING_ALIGN.RIGHT:
                   if (dRightBarLeftPosAtFrame > rect.Right)
                    {
                        ResetClipRegion();
                        return;
                    }
                    double dClipWidth = Math.Min((dRightBarLeftPosAtFrame - rect.Left), rect.Width);
                    m_Geometry = new RectangleGeometry(new Rect(0, 0, Math.Max(0, dClipWidth), rect.Height));
                    break;
                // Keeps the part below the caption area's bottom edge. A caption bottom above the
                // panel's top means no overlap.
                case FLEX_DOCKING_ALIGN.TOP:
                    if (dCaptionAreaBottomPosAtFrame < rect.Top)
                    {
                        ResetClipRegion();
                        return;
                    }
                    double dheight = Math.Min(rect.Bottom - dCaptionAreaBottomPosAtFrame, rect.Height);
                    m_Geometry = new RectangleGeometry(new Rect(0, dCaptionAreaBottomPosAtFrame - rect.Top, rect.Width, Math.Max(0, dheight)));
                    break;
                // Keeps the part from the panel's top down to the bottom bar's top edge. A bar top
                // below the panel means no overlap.
                case FLEX_DOCKING_ALIGN.BOTTOM:
                     if (dBottomBarTopPosAtFrame > rect.Bottom)
                    {
                        ResetClipRegion();
                        return;
                    }
                    double dClipheight = Math.Min(rect.Height, dBottomBarTopPosAtFrame - rect.Top);
                    m_Geometry = new RectangleGeometry(new Rect(0, 0, rect.Width, Math.Max(0, dClipheight)));
                    break;
            }
            this.ClipToBounds = true;
            this.Clip = m_Geometry;
            this.VisualClip = m_Geometry;
        }
        /// <summary>
        /// Metadata callback. It forwards to the virtual instance method, so derived types can
        /// extend the handling.
        /// </summary>
        static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is AnimatedPanel))
                return;
            AnimatedPanel panel = sender as AnimatedPanel;
            panel.WidthChangedEvent();
        }
        static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is AnimatedPanel))
                return;
            AnimatedPanel panel = sender as AnimatedPanel;
            panel.HeightChangedEvent();
        }
        /// <summary>
        /// Setting m_bSizeChanged here is what makes the next SetBounds arrange again after a size
        /// change.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            this.m_bSizeChanged = true;
        }
        protected virtual void HeightChangedEvent()
        {
            this.m_bSizeChanged = true;
        }
        /// <summary>
        /// The snapshot drawn by OnRender; when it is null, only the background shows.
        /// </summary>
        private RenderTargetBitmap m_ContentImageSource = null;
        private FlexPanel m_AssociatedPanel = null;
        private FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
        private RectangleGeometry m_Geometry = null;
        private Timer m_AnimationTimer = null;
        /// <summary>
        /// The current step and the forward run's step count; a forward run goes from 0 up to this
        /// count.
        /// </summary>
        private int m_nAnimationStep = 0, m_nMaxAnimationSteps = FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// The divisor for reverse runs, set by ReverseAnimate to the step at which the run turned.
        /// </summary>
        private int m_nMaxReverseAnimationSteps = Int32.MaxValue;
        /// <summary>
        /// The timer's first delay and period, in milliseconds.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// m_bAnimationCycleExecuted is true when no step is waiting on the Dispatcher. It starts
        /// true so the first tick can post a step.
        /// </summary>
        private bool m_bIsAnimating = false, m_bReverse = false, m_bSizeChanged = false, m_bAnimationCycleExecuted = true;
        /// <summary>
        /// Starts signaled, so nothing waits before the first run. Animated resets it; it is set
        /// one step before the end and by ReleaseEvent.
        /// </summary>
        private ManualResetEvent m_Event = new ManualResetEvent(true);
        /// <summary>
        /// Both are in MDI frame coordinates and are interpolated by UpdateBounds.
        /// </summary>
        private Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty, m_rectTargetBoundsAtMDIFrame = Rect.Empty;
        /// <summary>
        /// IDs of the panels moved with this run. Null when there are none, and set to null at the
        /// end of a full-view run.
        /// </summary>
        private List<long> m_lsTranslatedPanelIDs = null;
        private List<long> m_lsTranslatedAutoHidenBarIDs = null;
        /// <summary>
        /// The last rectangle passed to Arrange; Bounds returns it in design mode.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
    }
    #endregion //AnimatedPanel
}
