/*
 * Implements a slider that sits docked in a panel, usually a FlexToolBarSlider, and on focus lifts
 * itself into the MDI frame at a larger size, animating the change with a clip. Expand and
 * Collapse derive a step count from the size difference, move the control between its container
 * and the MDI frame, and start a thread-pool timer. Each tick posts DoAnimation to the dispatcher,
 * which moves AnimationStep up or down until the setter ends the cycle and, after a collapse,
 * returns the slider to its container. UpdateClipRegion turns the current step into a centred clip
 * rectangle. Sizes, orientation, expandability and the place to return to are all read from
 * Container, which also receives most input, focus and value events after the base Slider has
 * handled them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;

namespace TallaTor
{
    /// <summary>
    /// The same instance moves between its container and the MDI frame; m_bExpanding,
    /// m_nAnimationStep and m_AnimationTimer together form the animation state shared by the UI
    /// thread and the timer callback.
    /// </summary>
    internal class FlexBaseSlider : Slider
    {
        //animstion related
        private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Panel the slider is docked in and returns to after a collapse or StopAnimation; when it
        /// is a FlexToolBarSlider it supplies sizes and expandability and receives forwarded
        /// events.
        /// </summary>
        private Panel m_Container;
        /// <summary>
        /// Non-null exactly while an animation runs, which is what IsAnimating reports.
        /// </summary>
        private Timer m_AnimationTimer;
        /// <summary>
        /// Due time and period of the timer, in milliseconds.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// Current step, from 0 (base size shown) to m_nMaxAnimationSteps (full size shown).
        /// </summary>
        private int m_nAnimationStep;
        /// <summary>
        /// Direction of the animation: true moves toward the expanded size, false toward the base
        /// size.
        /// </summary>
        private bool m_bExpanding;
        /// <summary>
        /// False while a DoAnimation call is queued on the dispatcher and has not yet run, so ticks
        /// that arrive meanwhile are dropped instead of piling up.
        /// </summary>
        private bool m_bAnimationCycleExecuted = true;

        /// <summary>
        /// Explicit design-mode flag, combined with the WPF designer check in DesignMode.
        /// </summary>
        protected bool m_bDesignMode;
        /// <summary>
        /// Set on every Width or Height change and cleared by Arrange; lets
        /// SetBoundsAtMDIFrameCoord arrange again even when the target rectangle equals the current
        /// bounds.
        /// </summary>
        private bool m_bSizeChanged;
        /// <summary>
        /// Last rectangle passed to Arrange; Bounds returns it in design mode when the parent is
        /// not a TallaTor type.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FlexBaseSlider()
        {
            // Content outside the layout slot stays visible until UpdateClipRegion sets an
            // animation clip.
            this.ClipToBounds = false;
            this.Background = new SolidColorBrush(Colors.Transparent);

            // Focus gained expands the slider and focus lost collapses it, when the container
            // allows expanding.
            this.GotFocus += new RoutedEventHandler(Slider_GotFocus);
            this.LostFocus += new RoutedEventHandler(Slider_LostFocus);

            // The event is reached through the type, so this subscription keeps the instance
            // referenced until Destroy removes it.
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(
                Resource_ThemeChanged);
        }

        /// <summary>
        /// Override the property metadata and
        /// add PropertyChangedCallback function
        /// </summary>
        static FlexBaseSlider()
        {
            // Overriding the metadata only for this type routes each change of Width and Height to
            // the instance handlers that track m_bSizeChanged and the design-mode bounds.
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(FlexBaseSlider),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(FlexBaseSlider),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }

        /// <summary>
        /// Called when control is being unloaded
        /// </summary>
        public virtual void Destroy()
        {
            // Stopping first puts the slider back into its container at base size before the
            // handlers are removed.
            StopAnimation();

            // Removing a freshly created delegate works because delegate equality compares target
            // and method.
            this.GotFocus -= new RoutedEventHandler(Slider_GotFocus);
            this.LostFocus -= new RoutedEventHandler(Slider_LostFocus);

            ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(
                Resource_ThemeChanged);
        }

        /// <summary>
        /// Called when theme has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Resets the cap from the current parameters; the next Expand or Collapse still
            // recomputes the count from the size difference and clamps it to this value.
            m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        }

        /// <summary>
        /// Called when control lost focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            // A disabled slider neither expands nor collapses on focus changes.
            if (!IsEnabled)
            {
                return;
            }

            if (!IsExpandable)
            {
                return;
            }

            Collapse();
        }

        /// <summary>
        /// Called when control got focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEnabled)
            {
                return;
            }

            if (!IsExpandable)
            {
                return;
            }

            Expand();
        }

        /// <summary>
        /// Create background brush based on location
        /// </summary>
        protected void CreateBackgroundBrush()
        {
            // In the designer the transparent brush from the constructor is kept.
            if (DesignMode)
            {
                return;
            }

            // Docked in its container the slider lets the container show through; only when it
            // floats elsewhere, such as in the MDI frame, does it get the gradient.
            if (this.Parent == Container)
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }

            System.Windows.Media.Color c1 = System.Windows.Media.Colors.White;
            System.Windows.Media.Color c2 = System.Windows.Media.Color.FromArgb(255, 255, 164, 140);
            System.Windows.Media.Color c3 = System.Windows.Media.Color.FromArgb(255, 255, 98, 60);

            LinearGradientBrush lgb = new LinearGradientBrush();
            // The gradient runs across the slider's thickness: left to right for a vertical
            // slider, top to bottom for a horizontal one.
            if (AlignVertical)
            {
                lgb.StartPoint = new Point(0, 0.33);
                lgb.EndPoint = new Point(1, 0.33);
            }
            else
            {
                lgb.StartPoint = new Point(0.33, 0);
                lgb.EndPoint = new Point(0.33, 1);
            }

            // Three stops: white at the start edge, the darker colour at one third, the lighter
            // colour at the far edge.
            lgb.GradientStops.Add(new GradientStop(c1, 0));
            lgb.GradientStops.Add(new GradientStop(c3, 0.33));
            lgb.GradientStops.Add(new GradientStop(c2, 1));

            this.Background = lgb;
        }

        /// <summary>
        /// Start collapse animation 
        /// </summary>
        internal void Collapse()
        {
            if (!IsExpandable)
            {
                return;
            }

            // Collapse only proceeds while an expand is in effect, so repeated calls do nothing.
            if (!Expanding || DesignMode)
            {
                return;
            }
            Expanding = false;

            // Still docked means nothing floats, so only the direction flag changes.
            if (this.Parent == Container)
            {
                return;
            }

            // Step count is the distance between current and base length divided by 10, clamped to
            // 1..MaxAnimationSteps; e.g. height 200 and base height 40 give 160 / 10 = 16 steps
            // when the cap allows 16.
            double length = 5;
            Size baseSliderSize = GetBaseSliderDesiredSize();
            if (AlignVertical)
            {
                length = Math.Abs(this.Height - baseSliderSize.Height);
            }
            else
            {
                length = Math.Abs(this.Width - baseSliderSize.Width);
            }

            m_nMaxAnimationSteps = (int)((length) / 10);
            m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
            m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

            // Starting at the top step makes DoAnimation count down. If an expand timer is still
            // running, CreateAnimationTimer keeps it, and that same timer now shrinks the slider
            // from full size.
            m_nAnimationStep = m_nMaxAnimationSteps;
            CreateAnimationTimer();
        }

        /// <summary>
        /// Start expanding animation 
        /// </summary>
        internal void Expand()
        {
            if (!IsExpandable)
            {
                return;
            }

            // Expanding is set before the parent check, so a call made while a collapse still has
            // the slider in the MDI frame just reverses direction and the running timer grows it
            // back.
            if (Expanding || DesignMode)
            {
                return;
            }
            Expanding = true;

            if (this.Parent == TallaTorDockingManager.MDIParent.MDIFrame)
            {
               // already expanded
                return;
            }

            // Current slider bounds and the frame's own bounds, both in MDI frame coordinates.
            Rect boundsAtMDIFrame = BoundsAtMDIFrame;
            Rect boundsAtMDIFrameCoord = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;

            Size expandedSize = GetExpandedSize();
            if (expandedSize.IsEmpty)
            {
                Expanding = false;
                return;
            }
            // The expanded rectangle is centred on the centre of the current slider.
            double midX = boundsAtMDIFrame.Left + boundsAtMDIFrame.Width / 2;
            double midY = boundsAtMDIFrame.Top + boundsAtMDIFrame.Height / 2;
            boundsAtMDIFrame = new Rect(midX - expandedSize.Width / 2, midY - expandedSize.Height / 2,
                expandedSize.Width, expandedSize.Height);

            // Each axis is then pushed back inside the frame; e.g. frame 0..800 and a 200-wide
            // rectangle at 650..850 starts at 800 - 200 = 600, while one starting at -30 starts at
            // 0.
            double expandStartLeft = boundsAtMDIFrame.Left;
            double expandStartTop = boundsAtMDIFrame.Top;
            if (boundsAtMDIFrame.Left < boundsAtMDIFrameCoord.Left)
            {
                expandStartLeft = boundsAtMDIFrameCoord.Left;
            }
            else if (boundsAtMDIFrame.Right > boundsAtMDIFrameCoord.Right)
            {
                expandStartLeft = boundsAtMDIFrameCoord.Right - boundsAtMDIFrame.Width;
            }

            if (boundsAtMDIFrame.Top < boundsAtMDIFrameCoord.Top)
            {
                expandStartTop = boundsAtMDIFrameCoord.Top;
            }
            else if (boundsAtMDIFrame.Bottom > boundsAtMDIFrameCoord.Bottom)
            {
                expandStartTop = boundsAtMDIFrameCoord.Bottom - boundsAtMDIFrame.Height;
            }


            Rect expandRect = new Rect(
                expandStartLeft, expandStartTop,
                boundsAtMDIFrame.Width,
                boundsAtMDIFrame.Height);

            // Step count uses the same rule as Collapse, from the distance between the current and
            // the expanded length.
            double length = 1;
            if (AlignVertical)
            {
                length = Math.Abs(this.Height - expandedSize.Height);
            }
            else
            {
                length = Math.Abs(this.Width - expandedSize.Width);
            }

            m_nMaxAnimationSteps = (int)((length) / 10);
            m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
            m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

            // The control is moved, not copied: it leaves its container, joins the frame's
            // children, is laid out at the target rectangle and brought above its siblings before
            // the timer starts.
            TallaTorUtil.DisConnectFromParent(this);
            TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
            SetBoundsAtMDIFrameCoord(expandRect);
            TallaTorUtil.BringToFront(this);
            CreateAnimationTimer();

            // The clip matches the current step, which is 0 after a completed collapse, so only a
            // base-size area centred in the new rectangle is visible at first.
            UpdateClipRegion();
        }

        /// <summary>
        /// Create timer 
        /// </summary>
        private void CreateAnimationTimer()
        {
            // An existing timer is kept, so a direction change mid-animation keeps one timer
            // ticking.
            if (m_AnimationTimer != null)
            {
                return;
            }

            TimerCallback timerCallback = new TimerCallback(AnimationTimer_Elapsed);

            m_AnimationTimer = new Timer(timerCallback);
            // First tick after 10 ms, then every 10 ms, each on a thread-pool thread.
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// Destory timer
        /// </summary>
        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            // Change(-1, -1) stops further ticks before Dispose; the null then marks the animation
            // as finished for IsAnimating and the callback.
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        /// <summary>
        /// Called when timer is elapsed
        /// </summary>
        /// <param name="sender"></param>
        protected void AnimationTimer_Elapsed(object sender)
        {
            // The callback runs on a thread-pool thread and can still arrive once after the timer
            // is destroyed, so a null field ends it.
            if (m_AnimationTimer == null)
            {
                return;
            }

            // At most one DoAnimation is queued at a time; the AnimationStep setter sets the flag
            // back to true after the queued step has run.
            if (!m_bAnimationCycleExecuted)
            {
                return;
            }

            m_bAnimationCycleExecuted = false;
            // The step change touches layout and visuals, so it runs on the UI thread at Input
            // priority.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                DispatcherPriority.Input, new System.Action(delegate
            {
                DoAnimation(this);
            }));
        }

        /// <summary>
        /// Do animation 
        /// </summary>
        /// <param name="textbox"></param>
        internal static void DoAnimation(FlexBaseSlider textbox)
        {
            // Each call moves one step in the current direction; the setter does the range check,
            // clipping and end-of-cycle work.
            if (textbox.Expanding)
            {
                ++textbox.AnimationStep;
                return;
            }

            --textbox.AnimationStep;
        }

        /// <summary>
        /// Gets/sets the animation step
        /// </summary>
        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                // A step outside 0..m_nMaxAnimationSteps ends the animation: the timer is
                // destroyed, the step is clamped, and the slider settles in its final state.
                m_nAnimationStep = value;
                if (m_nAnimationStep > m_nMaxAnimationSteps
                    || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                    {
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    }
                    if (m_nAnimationStep < 0)
                    {
                        m_nAnimationStep = 0;
                    }

                    // A finished collapse restores the base size and moves the slider from the MDI
                    // frame back into its container; a finished expand leaves it floating with the
                    // clip from its last in-range step, which showed the full size.
                    if (!Expanding)
                    {
                        Size baseSLiderSize = GetBaseSliderDesiredSize();
                        this.Width = baseSLiderSize.Width;
                        this.Height = baseSLiderSize.Height;

                        TallaTorUtil.DisConnectFromParent(this);
                        m_Container.Children.Add(this);

                        UpdateClipRegion();
                    }
                    // The container stores a fresh hit test of the mouse in Hit and refreshes
                    // itself, since the slider has just changed place or size.
                    if (m_Container is FlexToolBarSlider)
                    {
                        FlexToolBarSlider toolbarslider = m_Container as FlexToolBarSlider;

                        toolbarslider.Hit = toolbarslider.HitTest();
                        toolbarslider.Refresh();
                    }
                    // Re-arming only here, after the work is done, lets the next timer tick queue
                    // another step.
                    m_bAnimationCycleExecuted = true;

                    return;
                }

                // Still in range: only the clip follows the new step.
                UpdateClipRegion();
                m_bAnimationCycleExecuted = true;
            }
        }

        /// <summary>
        /// Gets/sets flag that indicates whether 
        /// the slider is expanding
        /// </summary>
        internal bool Expanding
        {
            get
            {
                return m_bExpanding;
            }
            set
            {
                m_bExpanding = value;
            }
        }

        /// <summary>
        /// Update clip region according to 
        /// current animation step
        /// </summary>
        internal void UpdateClipRegion()
        {
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;

                return;
            }

            // With no running animation the clip is removed, so a docked or fully expanded slider
            // draws unclipped.
            if (!IsAnimating)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;

                return;
            }

            Size baseSliderSize = GetBaseSliderDesiredSize();
            double widthRemain = this.Width - baseSliderSize.Width;
            double heightRemain = this.Height - baseSliderSize.Height;

            // Fraction of the way from base size to current size; e.g. Width 200, base width 40,
            // step 8 of 16 gives 0.5 * 160 + 40 = 120 wide, left at (200 - 120) / 2 = 40, so the
            // visible area grows from the centre.
            double step = (double)AnimationStep / (double)m_nMaxAnimationSteps;
            double clipWidth = Math.Max(0, step * widthRemain + baseSliderSize.Width);
            double clipHeight = Math.Max(0, step * heightRemain + baseSliderSize.Height);

            Rect clipRect = new Rect(
                (this.Width - clipWidth) / 2,
                (this.Height - clipHeight) / 2,
                clipWidth,
                clipHeight);
            RectangleGeometry rectangleGeo = new RectangleGeometry(clipRect);

            // Clip and VisualClip both get the same geometry.
            this.ClipToBounds = true;
            this.Clip = rectangleGeo;
            this.VisualClip = rectangleGeo;
        }

        /// <summary>
        /// Returns the expanded size
        /// </summary>
        /// <returns></returns>
        internal Size GetExpandedSize()
        {
            // Outside a FlexToolBarSlider the current size counts as expanded, which gives Expand
            // a zero length and a single step.
            if (!(Container is FlexToolBarSlider))
            {
                return new Size(this.Width, this.Height);
            }

            FlexToolBarSlider slider = Container as FlexToolBarSlider;

            double expandedLength = slider.ExpandedLength;
            // A NaN ExpandedLength gives Size.Empty. Expand then leaves the slider where it is.
            if (double.IsNaN(expandedLength))
            {
                return Size.Empty;
            }

            Size expandSize = Size.Empty;
            if (AlignVertical)
            {
                // Measures against the container's height across and ExpandedLength along; only
                // the cross size comes from DesiredSize, while the length is forced to
                // ExpandedLength.
                Measure(new Size(slider.Height, expandedLength));
                Size measuredSize = this.DesiredSize;
                expandSize = new Size(measuredSize.Width, expandedLength);
            }
            else
            {
                Measure(new Size(expandedLength, slider.Height));
                expandSize = new Size(expandedLength, this.DesiredSize.Height);
            }

            return expandSize;
        }

        /// <summary>
        /// Returns the size of based sldier
        /// </summary>
        /// <returns></returns>
        internal Size GetBaseSliderDesiredSize()
        {
            // Outside a FlexToolBarSlider the current size is the base size, so a collapse has
            // nothing to shrink.
            if (!(Container is FlexToolBarSlider))
            {
                return new Size(this.Width, this.Height);
            }

            FlexToolBarSlider slider = Container as FlexToolBarSlider;
            return slider.GetBaseSliderDesiredSize();
        }

        /// <summary>
        /// Refresh the bounds 
        /// </summary>
        internal void Refresh()
        {
            // Nothing is laid out while the MDI parent is closing, except in design mode.
            if (!DesignMode &&  TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            // A parent that has no parent of its own is not in a live tree, so layout is skipped.
            if ( this.Parent is FrameworkElement)
            {
                FrameworkElement elem = this.Parent as FrameworkElement;

                if (elem.Parent == null)
                {
                    return;
                }
            }

            Rect bounds = Bounds;
            if (bounds.IsEmpty)
            {
                return;
            }

            // Width and Height are set to the bounds only for the Arrange call; NaN values are put
            // back afterwards so auto-sizing still applies, and putting one back marks
            // m_bSizeChanged again.
            bool bWidthOriginalNaN = double.IsNaN(this.Width);
            bool bHeightOriginalNaN = double.IsNaN(this.Height);

            InvalidateMeasure();
            InvalidateVisual();

            this.Width = bounds.Width;
            this.Height = bounds.Height;
            Arrange(bounds);

            if (bWidthOriginalNaN)
            {
                this.Width = double.NaN;
            }

            if (bHeightOriginalNaN)
            {
                this.Height = double.NaN;
            }
        }
        #region Override


        #region Override - Properties

        /// <summary>
        /// Sets/gets flag that indicates if it is in designer mode
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public bool DesignMode
        {
            get
            {
                // True when either the WPF designer reports design mode or the flag has been set.
                return DesignerProperties.GetIsInDesignMode(this) || m_bDesignMode;
            }
            set
            {
                m_bDesignMode = value;
            }
        }

        /// <summary>
        /// Arrange the bounds
        /// </summary>
        /// <param name="finalRect"></param>
        public new void Arrange(Rect finalRect)
        {
            // Hides the base method, so only calls made through a FlexBaseSlider reference record
            // the rectangle and clear m_bSizeChanged.
            m_bSizeChanged = false;
            m_rectBounds = finalRect;

            base.Arrange(finalRect);
        }

        /// <summary>
        /// Gets the bounds
        /// </summary>
        internal virtual Rect Bounds
        {
            get
            {
                // In design mode outside a TallaTor parent the last arranged rectangle is used
                // instead of the utility's computed bounds.
                if (DesignMode &&
                    !(TallaTorUtil.IsTallaTorClassType(this.Parent)))
                {
                    return m_rectBounds;
                }

                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Gets the bounds at the coordinate of MDIFrame 
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Gets flag that indicates whether the vertical direction
        /// </summary>
        public bool AlignVertical
        {
            get
            {
                if (DesignMode)
                {
                    return false;
                }

                // Vertical only when the container sits in a FlexToolBar docked left or right;
                // design mode and a missing container give horizontal.
                bool bAlignVertical = false;

                if (Container != null && Container.Parent is FlexToolBar)
                {
                    FlexToolBar toolbar = Container.Parent as FlexToolBar;

                    bAlignVertical = !DesignMode &&
                        (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
                        toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT);

                }

                return bAlignVertical;
            }
        }

        /// <summary>
        /// Gets the container
        /// </summary>
        internal Panel Container
        {
            get
            {
                return m_Container;
            }
            set
            {
                m_Container = value;
            }
        }

        /// <summary>
        /// Returns flag that indicates if the base slider is expandable
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                // Only a FlexToolBarSlider container can allow expanding; any other panel, or
                // none, gives false.
                if (!(Container is FlexToolBarSlider))
                {
                    return false;
                }

                FlexToolBarSlider slider = Container as FlexToolBarSlider;
                return slider.IsExpandable;
            }
        }


        #endregion Override - Properties

        #region Override - Methods

        /// <summary>
        /// Set the bounds at MDIFrame coorsinate
        /// </summary>
        /// <param name="rectNewBoundsAtMDIFrameCoord"></param>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (DesignMode)
            {
                return;
            }

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
            {
                return;
            }

            if (this.Parent == null ||
                !(this.Parent is System.Windows.Media.Visual))
            {
                return;
            }

            // Layout must be ready and all four values defined before arranging.
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty ||
                !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            // Skips work when already at the target, no size changed since the last Arrange, the
            // first measure has passed and the arrange is still valid.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord &&
                !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) &&
                this.IsArrangeValid)
            {
                return;
            }

            // The top-left goes from MDI frame coordinates to screen coordinates and then into the
            // parent's coordinates, because Arrange works in the parent's space.
            Point ptMDIFrame = rectNewBoundsAtMDIFrameCoord.TopLeft;

            if (!DesignMode)
            {
                ptMDIFrame = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                    rectNewBoundsAtMDIFrameCoord.TopLeft);
            }

            Visual visualParent = this.Parent as Visual;
            Point pt = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, ptMDIFrame);

            this.Width = rectNewBoundsAtMDIFrameCoord.Width;
            this.Height = rectNewBoundsAtMDIFrameCoord.Height;

            Arrange(new Rect(pt, rectNewBoundsAtMDIFrameCoord.Size));
        }

        /// <summary>
        /// Hit test 
        /// </summary>
        /// <param name="ptMousePosAtMDIFrame"></param>
        /// <returns></returns>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            // A detached slider or empty bounds never count as a hit.
            if (this.Parent == null)
            {
                return false;
            }

            Rect rectAtMDIFrame = BoundsAtMDIFrame;
            if (rectAtMDIFrame.IsEmpty)
            {
                return false;
            }

            return rectAtMDIFrame.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Hit test 
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            // Uses the current mouse position in MDI frame coordinates.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Called when maxmized 
        /// </summary>
        protected override void OnMaximizeValue()
        {
            base.OnMaximizeValue();
        }

        /// <summary>
        /// Called when thumb has been dragged
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Base handling first, then the container gets the same event so it can react to drags
            // on the slider, docked or floating.
            base.OnThumbDragDelta(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnThumbDragDelta(e);
        }

        /// <summary>
        /// Called when thumb has been dragged
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnThumbDragStarted(e);
        }

        /// <summary>
        /// Called when thumb is not being dragged anymore
        /// </summary>
        /// <param name="e"></param>
        protected override void OnThumbDragCompleted(System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnThumbDragCompleted(e);
        }

        /// <summary>
        /// Called when the control got focus
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);

            // Each override below follows the same pattern: the base Slider handles the event,
            // then a FlexToolBarSlider container gets it.
            if (m_Container is FlexToolBarSlider)
            {
                FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
                slider.OnGotKeyboardFocus(e);
            }
        }

        /// <summary>
        /// Called when the user pressed a key down
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnKeyDown(e);
        }

        /// <summary>
        /// Called when the user released a key
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnKeyUp(e);
        }
        
        /// <summary>
        /// Called when the user turned the mouse wheel
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnMouseWheelOnBaseSlider(e);
        }

        /// <summary>
        /// Called when the user pressed the mouse button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnMouseDownOnBaseSlider(e);
        }

        /// <summary>
        /// Called when the user releases the mouse button
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }
            
            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnMouseUpOnBaseSlider(e);
        }

        /// <summary>
        /// Called when mouse left
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            // Collapses only when the pointer is outside both this slider and its container, so
            // moving from one to the other keeps the slider expanded.
            if (HitTest())
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;

            if (!slider.HitTest())
            {
                Collapse();
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnLostFocus(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnGotFocus(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            slider.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Called when visual parent changed 
        /// </summary>
        /// <param name="oldParent"></param>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // The parent changes on every expand and collapse, so the background is chosen again
            // each time.
            CreateBackgroundBrush();

            // The drop shadow appears only while floating in the MDI frame and never in design
            // mode.
            if (this.Parent is SyronixMDIFrame)
            {
                this.Effect = DesignMode ? null :  TallaTorUtil.DefaultDropShadowEffect();
            }
            else
            {
                this.Effect = null;
            }
        }

        /// <summary>
        /// Called when the value has been changed
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            if (!(m_Container is FlexToolBarSlider))
            {
                return;
            }

            FlexToolBarSlider slider = m_Container as FlexToolBarSlider;
            // The container takes over the new value before it is told of the change.
            slider.Value = newValue;
            slider.OnValueChanged(oldValue, newValue);
        }

       
        #endregion Override - Methods

        #endregion Override

        /// <summary>
        /// True exactly while the timer exists, i.e. between CreateAnimationTimer and
        /// DestroyAnimationTimer.
        /// </summary>
        internal bool IsAnimating
        {
            get
            {
                return (m_AnimationTimer != null);
            }
        }

        /// <summary>
        /// Ends any animation at once without stepping: resets direction and step, stops the timer
        /// and puts the slider back in its container at base size.
        /// </summary>
        internal void StopAnimation()
        {
            if (!Expanding && !IsAnimating)
            {
                return;
            }

            Expanding = false;
            // Writes the field directly, bypassing the setter's end-of-cycle logic, which is done
            // inline below.
            m_nAnimationStep = 0;

            DestroyAnimationTimer();

            Size baseSLiderSize = GetBaseSliderDesiredSize();
            this.Width = baseSLiderSize.Width;
            this.Height = baseSLiderSize.Height;

            TallaTorUtil.DisConnectFromParent(this);
            m_Container.Children.Add(this);

            UpdateClipRegion();

            if (m_Container is FlexToolBarSlider)
            {
                FlexToolBarSlider toolbarslider = m_Container as FlexToolBarSlider;

                toolbarslider.Hit = toolbarslider.HitTest();
                toolbarslider.Refresh();
            }
        }

        /// <summary>
        /// Hides the base property; a detached slider reports false.
        /// </summary>
        public virtual bool IsFocused
        {
            get
            {
                if (this.Parent == null)
                {
                    return false;
                }

                return base.IsFocused;
            }
        }

        /// <summary>
        /// Static metadata callback that hands the change to the instance method.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexBaseSlider))
            {
                return;
            }

            FlexBaseSlider base_Slider = sender as FlexBaseSlider;
            base_Slider.WidthChangedEvent();
        }

        /// <summary>
        /// Besides marking a size change, in design mode the recorded Arrange rectangle follows an
        /// explicit width, so Bounds reports it without another Arrange.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;

            if ((!DesignMode) || m_rectBounds.IsEmpty || double.IsNaN(this.Width))
            {
                return;
            }

            m_rectBounds.Width = this.Width;
        }

        private static void HeightChangedEvent(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexBaseSlider))
            {
                return;
            }

            FlexBaseSlider base_Slider = sender as FlexBaseSlider;
            base_Slider.HeightChangedEvent();
        }

        /// <summary>
        /// Same as WidthChangedEvent, for the height of the recorded rectangle.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;

            if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(this.Height))
            {
                return;
            }

            m_rectBounds.Height = this.Height;
        }
    }
}
