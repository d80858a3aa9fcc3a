/*
 * Plays a move, resize and rotate animation of a tool bar between two rectangles given in
 * MDI-frame coordinates, drawing a snapshot bitmap of the tool bar over a goldenrod fill at 0.3
 * opacity. Animated stores the source and target rectangles, derives a step count from how far the
 * corners move, starts the panel translations and starts a thread-pool timer. Each tick posts
 * DoAnimation to the MDI parent's dispatcher, which moves AnimationStep one step; its setter
 * repositions the element through UpdateBounds and tears everything down through
 * DestroyAnimationTimer once the step reaches the maximum or zero. ReverseAnimate flips the
 * direction mid-run, and m_Event is reset at the start and set near the end so the associated tool
 * bar can wait for it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using TallaTor.SystemManager;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TallaTor
{
    /// <summary>
    /// An AnimatedToolBar showed when the associated FlexToolBar is animating.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class AnimatedToolBar : Panel
    {
        /// <summary>
        /// Starts at the configured maximum; Animated recomputes it on every run from the distance
        /// travelled.
        /// </summary>
        private int m_nMaxAnimationSteps = FlexParameters.MaxAnimationSteps;//max steps of animation
        /// <summary>
        /// Set by ReverseAnimate to the step reached when the reverse began, so a reverse run
        /// interpolates over exactly that many steps.
        /// </summary>
        private int m_nMaxReverseAnimationSteps = int.MaxValue; //max steps of reverse animation
        /// <summary>
        /// Used as both due time and period in Timer.Change, so it is in milliseconds.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10; //max animation time interval
        /// <summary>
        /// Snapshot drawn by OnRender over the fill; null leaves only the goldenrod rectangle.
        /// </summary>
        private RenderTargetBitmap m_ContentImageSource; //image source of the content within form
        private FlexToolBar m_AssociatedToolBar; //associated flex tool bar
        private FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.NONE; //flex docking property
        private Timer m_AnimationTimer; //animation timer
        private int m_nAnimationStep = 0; //animation step
        private Rect m_rectSourceBoundsAtMDIFrame; //source bounds
        private Rect m_rectTargetBoundsAtMDIFrame; //target bounds
        private double m_dRotation = 0; //rotation angle
        /// <summary>
        /// Created signaled, reset when Animated starts and set again one tick before the end or
        /// when the timer is destroyed.
        /// </summary>
        private ManualResetEvent m_Event = new ManualResetEvent(true); //associated event
        private Rect m_rectBounds = Rect.Empty; //bounds
        /// <summary>
        /// When true, UpdateBounds keeps the source width and height and only moves the center.
        /// </summary>
        private bool m_bNoSizeChanged; //true indicate that the width and the height is not changed
        private bool m_bIsAnimating = false; //true indicate that it's animating
        /// <summary>
        /// Gate between the timer thread and the dispatcher: a tick returns at once until the
        /// previously posted step has run, so steps never pile up on the UI queue. It starts true
        /// so the first tick goes through.
        /// </summary>
        private bool m_bAnimationCycleExecuted = true; //true indicate that animation cycle executed
        private bool m_bReverse = false; //true indicate that it's an reverse animation
        /// <summary>
        /// Set by the Width and Height change callbacks and cleared by Arrange; SetBounds uses it
        /// to force a re-arrange even when the rectangle is unchanged.
        /// </summary>
        private bool m_bSizeChanged; //true indicate that the size is changed
        //
        private List<long> m_lsTranslatedPanelIDs; //translated panel ids;
        /// <summary>
        /// These lists come from the Animated caller and are passed back to the docking manager on
        /// every step; in full-view mode DestroyAnimationTimer nulls them.
        /// </summary>
        private List<long> m_lsTranslatedAutoHidenBarIDs; //translated auto hiden bar ids;
        private List<long> m_lsTranslatedVirtualToolStripIDs; //translated virtual tool strip ids;
        /// <summary>
        /// Initialize a new instance of the AnimatedToolBar class.
        /// </summary>
        public AnimatedToolBar(FlexToolBar parentToolBar)
        {
            this.Focusable = true;
            this.IsEnabled = true;
            // Semi-transparent, so the layout beneath stays visible while the snapshot moves.
            this.Opacity = 0.3;
            m_AssociatedToolBar = parentToolBar;
            // Theme changes reset the step count to the configured maximum.
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }
        /// <summary>
        /// Class constructor.
        /// </summary>
        static AnimatedToolBar()
        {
            // Width and Height callbacks are hooked here for every instance; they route to the
            // instance handlers that set m_bSizeChanged.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedToolBar), new FrameworkPropertyMetadata(typeof(AnimatedToolBar)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(AnimatedToolBar), new UIPropertyMetadata(true));
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(AnimatedToolBar), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(AnimatedToolBar), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }
        /// <summary>
        /// True indicate that current element is in design mode.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        /// <summary>
        /// This method handles the ThemeChanged event.
        /// </summary>
        /// <param name="sender">Request object.</param>
        /// <param name="e">Event object.</param>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Only affects the next run if Animated does not recompute it, which happens when
            // either rectangle is empty.
            MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
        }
        /// <summary>
        /// To get or set a bool value indicate that it's animating.
        /// </summary>
        internal bool IsAnimating
        {
            get { return m_bIsAnimating; }
            set { m_bIsAnimating = value; }
        }
        /// <summary>
        /// Button animations are stopped on every call, but only one timer is ever created; it
        /// first fires after the interval and then repeats on thread-pool threads.
        /// </summary>
        private void CreateAnimationTimer()
        {
            m_AssociatedToolBar.StopAllButtonAnimation();
            if (m_AnimationTimer != null) return;
            //
            var MethodDelegate = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(MethodDelegate);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
            //
        }
        /// <summary>
        /// Ends a run: stops and disposes the timer, clears the animating flags, signals m_Event
        /// and then restores layout around the tool bar. Related bar animations and the strip
        /// relayout only happen when the associated tool bar has no timer of its own running.
        /// </summary>
        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null) return;
            //
            m_AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
            IsAnimating = false;
            m_Event.Set();
            TallaTorDockingManager.DoingAnimation = false;
            //
            if (m_AssociatedToolBar != null && m_AssociatedToolBar.AnimationTimer == null)
                m_AssociatedToolBar.StopAnimateRelatedToolBars();
            //
            long nVirtaulParentID = m_AssociatedToolBar.IsDocked() ? m_AssociatedToolBar.VirtualID : TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(m_AssociatedToolBar.ID);
            VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(nVirtaulParentID);
            if (TallaTorDockingManager.Settings.FullView)
            {
                // Ends the translations begun by the Begin...Translation calls in Animated; the
                // lists are then dropped so later UpdateBounds calls skip them.
                TallaTorDockingManager.StopAnimatedVirtualToolStrips(m_lsTranslatedVirtualToolStripIDs);
                TallaTorDockingManager.StopAnimatedPanels(m_lsTranslatedPanelIDs);
                TallaTorDockingManager.StopAnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs);
                //
                m_lsTranslatedPanelIDs = null;
                m_lsTranslatedAutoHidenBarIDs = null;
                m_lsTranslatedVirtualToolStripIDs = null;
                //
                if (virtualToolStrip != null)
                {
                    Panel panelParent = null;
                    // The side panel is looked up on the strip's own container: a panel, a
                    // document, or by default the MDI frame. The as-casts give null when the
                    // container is of another type.
                    switch (virtualToolStrip.ParentType)
                    {
                        case TOOLBAR_PARENT_TYPE.PANEL:
                            panelParent = virtualToolStrip.ParentContainer as FlexPanel;
                            break;
                        case TOOLBAR_PARENT_TYPE.DOCUMENT:
                            panelParent = virtualToolStrip.ParentContainer as FlexDocument;
                            break;
                        default:
                            panelParent = TallaTorDockingManager.MDIParent.MDIFrame;
                            break;
                    }
                    SidePanel sidePanel = TallaTorUtil.GetSidePanel(panelParent, FlexDock);
                    if (sidePanel != null)
                        sidePanel.Update();
                }
                //
                if (m_AssociatedToolBar.ParentType == TOOLBAR_PARENT_TYPE.PANEL)
                {
                    //just for the Mac desktop manager mode
                    switch (FlexDock)
                    {
                        // Marks the floating panel on the docking side for relayout; NONE matches
                        // no case, and LayoutAllPanels runs regardless.
                        case FLEX_DOCKING_ALIGN.TOP: TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout = true; break;
                        case FLEX_DOCKING_ALIGN.BOTTOM: TallaTorDockingManager.MDIParent.FloatingBottomPanel.NeedRelayout = true; break;
                        case FLEX_DOCKING_ALIGN.LEFT: TallaTorDockingManager.MDIParent.FloatingLeftPanel.NeedRelayout = true; break;
                        case FLEX_DOCKING_ALIGN.RIGHT: TallaTorDockingManager.MDIParent.FloatingRightPanel.NeedRelayout = true; break;
                    }
                    //
                    TallaTorDockingManager.LayoutAllPanels(FlexDock);
                }
            }
            else
            {
                // Same side-panel refresh as the full-view branch, without stopping any
                // translations.
                if (virtualToolStrip != null)
                {
                    Panel panelParent = null;
                    switch (virtualToolStrip.ParentType)
                    {
                        case TOOLBAR_PARENT_TYPE.PANEL:
                            panelParent = virtualToolStrip.ParentContainer as FlexPanel;
                            break;
                        case TOOLBAR_PARENT_TYPE.DOCUMENT:
                            panelParent = virtualToolStrip.ParentContainer as FlexDocument;
                            break;
                        default:
                            panelParent = TallaTorDockingManager.MDIParent.MDIFrame;
                            break;
                    }
                    SidePanel sidePanel = TallaTorUtil.GetSidePanel(panelParent, FlexDock);
                    if (sidePanel != null)
                        sidePanel.Update();
                }
                //
                if (m_AssociatedToolBar.ParentType == TOOLBAR_PARENT_TYPE.PANEL && virtualToolStrip == null)
                    TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }
            //
            if (m_AssociatedToolBar != null && m_AssociatedToolBar.AnimationTimer == null && virtualToolStrip != null)
            {
                // Relayout only when a strip was found and the tool bar's own timer is not still
                // running.
                virtualToolStrip.ReLayoutToolBars(true);
                virtualToolStrip.RefreshChildren();
            }
            //
            TallaTorDockingManager.RestoreAllShaderPanels();
            //
            if (m_AssociatedToolBar != null)
            {
                m_AssociatedToolBar.UpdateClipRegion();
                m_AssociatedToolBar.UpdateShaderPanel();
            }
            //
        }
        /// <summary>
        /// To get the animation timer.
        /// </summary>
        internal Timer AnimationTimer { get { return m_AnimationTimer; } }
        /// <summary>
        /// Current animation step.
        /// </summary>
        internal int AnimationStep
        {
            get { return m_nAnimationStep; }
            set
            {
                // The field is stored before UpdateBounds so the interpolation uses the new step.
                m_nAnimationStep = value;
                UpdateBounds();

                // Forward runs count up from 0 and end at the maximum; reverse runs count down and
                // end at 0. For example, with 20 steps the twentieth increment destroys the timer
                // and detaches the element. A maximum of 0 ends the run on the first tick, because
                // step 1 is already >= 0.
                if (m_nAnimationStep >= m_nMaxAnimationSteps ||
                    m_nAnimationStep <= 0)
                {
                    DestroyAnimationTimer();
                    TallaTorUtil.DisConnectFromParent(this);
                }
                //
                m_bAnimationCycleExecuted = true;
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so it touches no WPF state directly and hands the step
        /// change to the dispatcher.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (AnimationTimer == null) return;
            //
            if (!m_bAnimationCycleExecuted) return;
            //
            m_bAnimationCycleExecuted = false;
            //
            if ((Reverse && AnimationStep == 1) || (!Reverse && AnimationStep == m_nMaxAnimationSteps - 1))
            {
                m_Event.Set();
                WaitHandle.WaitAll(new ManualResetEvent[] { m_AssociatedToolBar.Event });
            }
            //
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate { DoAnimation(this); }));
        }
        /// <summary>
        /// Static so the posted delegate captures only the instance; the AnimationStep setter does
        /// all the work.
        /// </summary>
        internal static void DoAnimation(AnimatedToolBar animatedToolBar)
        {
            if (animatedToolBar.Reverse) animatedToolBar.AnimationStep--;
            else animatedToolBar.AnimationStep++;
        }
        /// <summary>
        /// Ends the run without reaching the final step, with the same teardown as a normal finish.
        /// </summary>
        internal void HideImmediately()
        {
            DestroyAnimationTimer();
            TallaTorUtil.DisConnectFromParent(this);
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // NaN means SetBounds has never given the element an explicit size, so there is
            // nothing to draw yet.
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height)) return;
            //
            var background = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawRectangle(background, null, new Rect(0, 0, this.Width, this.Height));
            // The snapshot is stretched to the current size, so it scales with the interpolated
            // bounds.
            if (m_ContentImageSource != null)
                drawingContext.DrawImage(m_ContentImageSource, new Rect(0, 0, this.Width, this.Height));
        }
        /// <summary>
        /// Records the rectangle for the design-mode Bounds path and clears m_bSizeChanged before
        /// handing off to the base arrange.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }
        /// <summary>
        /// To get the element's bounds.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                // In design mode under a parent that is not one of the library's types, the
                // rectangle last passed to Arrange is used instead of querying the tree.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
                    return m_rectBounds;
                //
                return TallaTorUtil.GetBounds(this);
            }
        }
        internal FlexToolBar AssociatedToolBar
        {
            get { return m_AssociatedToolBar; }
            set { m_AssociatedToolBar = value; }
        }
        /// <summary>
        /// Interpolates bounds and rotation from the step fraction. For example, going forward with
        /// 20 steps at step 5 gives 0.25. With a source of (0,0,100x40), a target of
        /// (200,100,40x100) and a rotation of 90, the swapped target size keeps 100x40, the center
        /// moves from (50,20) to 92.5,52.5 and the angle is 22.5.
        /// </summary>
        private void UpdateBounds()
        {
            if (this.Parent != null)
            {
                int nMaxAnimationSteps = Reverse ? m_nMaxReverseAnimationSteps : m_nMaxAnimationSteps;
                double nProportion = (double)AnimationStep / (double)nMaxAnimationSteps;
                // In reverse the maximum is the step where the reverse began, so 1 - step/max
                // starts at 0 (the new source) and reaches 1 (the new target) as the step falls to
                // 0.
                if (Reverse) nProportion = 1 - nProportion;
                //
                double nTargetWidth = m_dRotation == 0 ? m_rectTargetBoundsAtMDIFrame.Width : m_rectTargetBoundsAtMDIFrame.Height;
                double nTargetHeight = m_dRotation == 0 ? m_rectTargetBoundsAtMDIFrame.Height : m_rectTargetBoundsAtMDIFrame.Width;
                double width = m_bNoSizeChanged ? m_rectSourceBoundsAtMDIFrame.Width : m_rectSourceBoundsAtMDIFrame.Width + (nTargetWidth - m_rectSourceBoundsAtMDIFrame.Width) * nProportion;
                double height = m_bNoSizeChanged ? m_rectSourceBoundsAtMDIFrame.Height : m_rectSourceBoundsAtMDIFrame.Height + (nTargetHeight - m_rectSourceBoundsAtMDIFrame.Height) * nProportion;
                // A negative interpolated size is skipped for this step and the element keeps its
                // previous bounds.
                if (width < 0 || height < 0) return;
                //
                double nSourceCenterMDIFrameX = m_rectSourceBoundsAtMDIFrame.Left + m_rectSourceBoundsAtMDIFrame.Width / 2;
                double nSourceCenterMDIFrameY = m_rectSourceBoundsAtMDIFrame.Top + m_rectSourceBoundsAtMDIFrame.Height / 2;
                //
                double nTargetCenterMDIFrameX = m_rectTargetBoundsAtMDIFrame.Left + m_rectTargetBoundsAtMDIFrame.Width / 2;
                double nTargetCenterMDIFrameY = m_rectTargetBoundsAtMDIFrame.Top + m_rectTargetBoundsAtMDIFrame.Height / 2;
                //
                double currentCenterMDIFrameX = nSourceCenterMDIFrameX + (nTargetCenterMDIFrameX - nSourceCenterMDIFrameX) * nProportion;
                double currentCenterMDIFrameY = nSourceCenterMDIFrameY + (nTargetCenterMDIFrameY - nSourceCenterMDIFrameY) * nProportion;
                //
                double left = currentCenterMDIFrameX - width / 2;
                double top = currentCenterMDIFrameY - height / 2;
                Point boundsPoint = new Point(left, top);
                //
                double angle = m_dRotation * nProportion;
                // Rotates about the element's own center so the rotation does not shift the
                // interpolated position.
                var rotateTransform = new RotateTransform(angle, width / 2, height / 2);
                this.RenderTransform = rotateTransform;
                //
                Rect boundsRect = new Rect(boundsPoint, new Size(width, height));
                //
                SetBounds(boundsRect);
                //
            }
            //
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (m_lsTranslatedPanelIDs != null)
                    TallaTorDockingManager.AnimatedPanels(m_lsTranslatedPanelIDs, Reverse);
                //
                if (m_lsTranslatedAutoHidenBarIDs != null)
                    TallaTorDockingManager.AnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs, Reverse);
                //
                if (m_lsTranslatedVirtualToolStripIDs != null)
                    TallaTorDockingManager.AnimatedVirtualToolStrips(m_lsTranslatedVirtualToolStripIDs, Reverse);
                //
                if (m_AssociatedToolBar != null)
                    m_AssociatedToolBar.AnimatedRelatedBars(Reverse);
            }
            //
        }
        /// <summary>
        /// To get the synchronization manual reset event.
        /// </summary>
        internal ManualResetEvent Event
        {
            get { return m_Event; }
        }
        /// <summary>
        /// To set element's Bounds.
        /// </summary>
        /// <param name="rectBounds">Can be located anywhere.</param>
        public void SetBounds(Rect rectBounds)
        {
            // Does nothing without a visual parent, when arrange is not ready, or for empty or NaN
            // rectangles.
            if (rectBounds.IsEmpty) return;
            //
            if (this.VisualParent == null || !(this.VisualParent is Visual)) return;
            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this)
                || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height)) return;
            //
            if (Bounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return;
            //


            this.Width = rectBounds.Width;
            // Setting Width and Height fires the change callbacks and sets m_bSizeChanged, which
            // the Arrange call below clears again.
            this.Height = rectBounds.Height;
            this.ClipToBounds = false;
            this.Clip = null;
            // All clipping is removed so the rotated render transform can draw outside the layout
            // slot.
            this.VisualClip = null;
            //
            Arrange(rectBounds);
            //

        }
        /// <summary>
        /// To set element's Bounds in the coordinate of MDIFram.
        /// </summary>
        /// <param name="rectNewBoundsAtMDIFrameCoord">Must be located at MDI frame client area.</param>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            // Converts from MDI-frame coordinates to screen coordinates and then into the parent's
            // coordinates; in design mode the input point is treated as already in screen
            // coordinates.
            if (this.Parent == null) return;
            //
            Visual parentElement = this.Parent as Visual;
            Point ptNewLocationAtScreenCoord = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
                ptNewLocationAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            //
            Point ptNewLocation = TallaTorUtil.ConvertPointFromScreenCoord(parentElement, ptNewLocationAtScreenCoord);
            //
            SetBounds(new Rect(ptNewLocation, rectNewBoundsAtMDIFrameCoord.Size));
        }
        /// <summary>
        /// To create content image source for animating.
        /// </summary>
        internal void SetContent()
        {
            // Snapshots the associated tool bar's current appearance for OnRender.
            CreateContentImageSource(m_AssociatedToolBar);
        }
        /// <summary>
        /// To call animated.
        /// </summary>
        internal void Animated(List<long> lsTranslatedPanelIDs, List<long> lsTranslatedVirtualToolStripIDs, List<long> lsTranslatedAutoHidenBarIDs, Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, double dRotation, bool bSetContent, bool bNoSizeChanged)
        {
            //must return if it's animating now;
            if (IsAnimating) return;
            //
            Reverse = false;
            //
            IsAnimating = true;
            // Waiters on Event block from here until one step before the end or until the timer is
            // destroyed.
            m_Event.Reset();
            m_AssociatedToolBar.ShaderPanel.Effect = null;
            TallaTorDockingManager.DoingAnimation = true;
            // Shader panels are reset for the run and restored in DestroyAnimationTimer.
            TallaTorDockingManager.ResetAllShaderPanels();
            RenderTransform = null;
            //
            m_bNoSizeChanged = bNoSizeChanged;
            m_dRotation = dRotation;
            m_lsTranslatedPanelIDs = lsTranslatedPanelIDs;
            m_lsTranslatedAutoHidenBarIDs = lsTranslatedAutoHidenBarIDs;
            m_lsTranslatedVirtualToolStripIDs = lsTranslatedVirtualToolStripIDs;
            //
            m_rectSourceBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;
            m_rectTargetBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;
            // With both rectangles given, the docked target is shifted down by the screen split
            // position and the step count is half the larger corner movement. For example, a
            // top-left move of (30,40) is 50 px, giving 25 steps, and a bottom-right move of 80 px
            // gives 40; the larger, 40, is used, capped at the configured maximum. The distances
            // use the unshifted new rectangle.
            if (!rectOldBoundsAtMDIFrame.IsEmpty && !rectNewBoundsAtMDIFrame.IsEmpty)
            {
                double nOffset = m_AssociatedToolBar.FlexDock == FLEX_DOCKING_ALIGN.NONE ? 0 : double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
                m_rectTargetBoundsAtMDIFrame.Y += nOffset;
                //
                double nDistance = Math.Sqrt((rectOldBoundsAtMDIFrame.Left - rectNewBoundsAtMDIFrame.Left) * (rectOldBoundsAtMDIFrame.Left - rectNewBoundsAtMDIFrame.Left) + (rectOldBoundsAtMDIFrame.Top - rectNewBoundsAtMDIFrame.Top) * (rectOldBoundsAtMDIFrame.Top - rectNewBoundsAtMDIFrame.Top));//nDistance = sqrt((x1-x2)*(x1-x2)+(y1-y2)*(y1-y2))
                MaxAnimationSteps = (int)(nDistance / 2);// set the animation step speed
                MaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);
                nDistance = Math.Sqrt((rectOldBoundsAtMDIFrame.Right - rectNewBoundsAtMDIFrame.Right) * (rectOldBoundsAtMDIFrame.Right - rectNewBoundsAtMDIFrame.Right) + (rectOldBoundsAtMDIFrame.Bottom - rectNewBoundsAtMDIFrame.Bottom) * (rectOldBoundsAtMDIFrame.Bottom - rectNewBoundsAtMDIFrame.Bottom));//nDistance = sqrt((x1-x2)*(x1-x2)+(y1-y2)*(y1-y2))
                MaxAnimationSteps = Math.Max((int)(nDistance / 2), MaxAnimationSteps);// set the animation step speed

                MaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);// set the animation step speed
                //
                if (bSetContent)
                    CreateContentImageSource(m_AssociatedToolBar);

                // Added to the MDI parent before SetBounds because SetBounds needs a visual
                // parent; the old rectangle is applied in MDI-frame coordinates as it stands.
                TallaTorDockingManager.MDIParent.AddChild(this);
                SetBounds(rectOldBoundsAtMDIFrame);
            }
            else
            {
                // With an empty rectangle nothing is added to the tree, so Parent stays null and
                // steps only drive the related translations.
                MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
            }

            // Every related translation is started with the same step count so all of them finish
            // on the same tick.
            TallaTorDockingManager.BeginTranslation(lsTranslatedPanelIDs, MaxAnimationSteps);
            TallaTorDockingManager.BeginAuotHidenBarsTranslation(lsTranslatedAutoHidenBarIDs, MaxAnimationSteps);
            TallaTorDockingManager.BeginVirtualToolStripTranslation(lsTranslatedVirtualToolStripIDs, MaxAnimationSteps);
            if (m_AssociatedToolBar != null)
                m_AssociatedToolBar.BeginRelatedToolBarsTranslation(MaxAnimationSteps);
            //
            m_nAnimationStep = 0;
            // The step is reset through the field at 0, bypassing the setter, which would
            // otherwise treat 0 as finished; the timer then begins ticking.
            CreateAnimationTimer();
        }
        internal int MaxAnimationSteps
        {
            get { return m_nMaxAnimationSteps; }
            set { m_nMaxAnimationSteps = value; }
        }
        /// <summary>
        /// Create the image source for animating.
        /// </summary>
        /// <param name="content">Element will be animated.</param>
        internal void CreateContentImageSource(FrameworkElement content)
        {
            // A null content or a non-positive size leaves no snapshot, and OnRender then draws
            // only the fill.
            if (content == null || content.Width <= 0 || content.Height <= 0)
            {
                m_ContentImageSource = null;
                return;
            }
            //
            var rect = new Rect(0, 0, content.Width, content.Height);
            // The captured area is limited to the content's drawn extent within its own width and
            // height.
            Rect descendant = VisualTreeHelper.GetDescendantBounds(content);
            if (!descendant.IsEmpty)
                rect = Rect.Intersect(rect, descendant);
            //
            var drawingContext = new DrawingVisual();
            var dc = drawingContext.RenderOpen();
            var brush = new VisualBrush(content);
            brush.Stretch = System.Windows.Media.Stretch.Fill;
            brush.AlignmentX = AlignmentX.Left;
            brush.AlignmentY = AlignmentY.Top;
            // The snapshot is clipped to a rectangle with 8-pixel rounded corners.
            var geometry = new RectangleGeometry(rect, 8, 8);
            dc.DrawGeometry(brush, null, geometry);
            dc.Close();
            // Rendered at 96 dpi, so one bitmap pixel matches one device-independent unit of the
            // content size.
            m_ContentImageSource = new RenderTargetBitmap((int)content.Width, (int)content.Height, 96d, 96d, PixelFormats.Pbgra32);
            m_ContentImageSource.Render(drawingContext);
            //
        }
        /// <summary>
        /// To get or set the flex docking property.
        /// </summary>
        internal FLEX_DOCKING_ALIGN FlexDock
        {
            get { return m_nFlexDock; }
            set { m_nFlexDock = value; }
        }
        /// <summary>
        /// To get or set the reverse proeprty.
        /// </summary>
        internal bool Reverse
        {
            get { return m_bReverse; }
            set { m_bReverse = value; }
        }
        /// <summary>
        /// Reverses a running animation without creating a new timer or touching IsAnimating or
        /// m_Event, so it only has an effect while the timer from Animated is still ticking.
        /// </summary>
        internal void ReverseAnimate(Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, double dRotation, bool bSetContent, bool bNoSizeChanged)
        {
            Reverse = true;
            //
            RenderTransform = null;
            //
            m_dRotation = dRotation;
            m_bNoSizeChanged = bNoSizeChanged;
            m_rectSourceBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;
            m_rectTargetBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;
            // The current step becomes the reverse maximum, so the countdown takes as many steps
            // as the forward run had covered.
            m_nMaxReverseAnimationSteps = m_nAnimationStep;
            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty && !m_rectTargetBoundsAtMDIFrame.IsEmpty)
            {
                if (bSetContent)
                    CreateContentImageSource(m_AssociatedToolBar);
                //
                TallaTorDockingManager.MDIParent.AddChild(this);
                SetBounds(rectOldBoundsAtMDIFrame);
                // Brought to the front so the reversed snapshot draws above siblings added since
                // the forward run.
                TallaTorUtil.BringToFront(this);
            }
        }
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatedToolBar animateToolBar = sender as AnimatedToolBar;
            if (animateToolBar == null) return;
            //
            animateToolBar.WidthChangedEvent();
        }
        /// <summary>
        /// Any width change marks the size as changed; in design mode the cached Arrange rectangle
        /// also follows the new width.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
            if (!DesignMode || m_rectBounds.IsEmpty) return;
            m_rectBounds.Width = Width;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AnimatedToolBar animateToolBar = sender as AnimatedToolBar;
            if (animateToolBar == null) return;
            //
            animateToolBar.HeightChangedEvent();
        }
        /// <summary>
        /// Mirror of the width handler for height.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
            //
            if (!DesignMode || m_rectBounds.IsEmpty) return;
            m_rectBounds.Height = Height;

        }
        /// <summary>
        /// Only panel IDs are replaced, and only in full-view mode. The new ID is inserted at the
        /// old one's index before the old one is removed; for example, [5,7,9] replacing 7 with 8
        /// gives [5,8,7,9] and then [5,8,9]. Only the first occurrence is replaced.
        /// </summary>
        internal void ReplaceTranslationID(long nBeReplacedID, long nID)
        {
            if (!TallaTorDockingManager.Settings.FullView || m_lsTranslatedPanelIDs == null) return;
            //
            int nIndex = m_lsTranslatedPanelIDs.IndexOf(nBeReplacedID);
            if (nIndex == -1) return;
            //
            m_lsTranslatedPanelIDs.Insert(nIndex, nID);
            m_lsTranslatedPanelIDs.Remove(nBeReplacedID);
        }
    }
}
