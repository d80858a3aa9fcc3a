/*
 * Hosts a bottom-docked panel with caption buttons and a horizontal scroll bar that scrolls wide
 * content sideways. When the surface slider is shown, that content is the slider's tasks panel;
 * otherwise it is the MDI client area. UpdateScrollBar sets the bar's range from the content width
 * and the frame width, and it runs again whenever those sizes change. Moving the thumb stores the
 * new position in TallaTorDockingManager. The content then either jumps there at once, during
 * docking animation or resizing, or slides there in eased steps. Those steps are driven by a
 * thread-pool timer whose ticks are marshalled to the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Collections.Generic;

namespace TallaTor
{
    /// <summary>
    /// Docks to the bottom of the MDI frame. Arranges its task-browse, backward, forward, system
    /// and expander buttons from the left, and its close, minimize and maximize buttons from the
    /// right. Centres the scroll bar in the gap between the two groups.
    /// </summary>
    class BottomExtendedPanel : ExtendedPanel
    {
        #region Private Members
        /// <summary>
        /// The scroll bar's Value is a positive scroll distance, and the scrolled content's left
        /// edge is placed at -Value. For example, Value 300 puts the client area at x = -300.
        /// </summary>
        private ScrollBar m_ScrollBar;

        //Document information
        FlexDocument m_FirstDocInViewArea;

        // Animation - ScrollContent
        Timer m_AnimationTimer_ScrollContent;
        /// <summary>
        /// This is only the starting value. StartAnimation_ScrollContent overwrites it for each
        /// animation from the scroll length, and the theme handler resets it to the parameter
        /// value.
        /// </summary>
        int m_nMaxAnimationSteps_ScrollContent = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Used as both the due time and the period of the timer, so a tick is requested every 10
        /// ms.
        /// </summary>
        int m_nMaxAnimationTimeInterval_ScrollContent = 10; // Millisecond
        /// <summary>
        /// Reset to 0 when an animation starts or is retargeted, and incremented once per tick.
        /// Going above MaxAnimationSteps_ScrollContent ends the animation.
        /// </summary>
        int m_nAnimationStep_ScrollContent;
        /// <summary>
        /// True while the timer exists. A second scroll during an animation then only retargets the
        /// start and end positions and the step count, rather than creating a second timer.
        /// </summary>
        bool m_bIsAnimating_ScrollContent;
        // Animatable property
        double m_dStartAnimationPos = Double.NaN;
        /// <summary>
        /// Both this and m_dStartAnimationPos are assigned in ScrollBar_ValueChanged just before
        /// StartAnimation_ScrollContent reads them. Both are then read on every tick by
        /// UpdateScrollContentPos.
        /// </summary>
        double m_dEndAnimationPos = Double.NaN;
        #endregion

        #region Constructor
        /// <summary>
        /// Subscribes to events of the MDI parent and its frame, so
        /// TallaTorDockingManager.MDIParent must already exist when this panel is constructed. The
        /// scroll bar is only created here; OnInitialized adds it to Children.
        /// </summary>
        public BottomExtendedPanel()
        {
            // Docking style is used by the base panel.
            m_nDockStyle = FLEX_DOCKING_ALIGN.BOTTOM;
            Background = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush;

            // The range of this bar is left at its defaults until UpdateScrollBar runs on the
            // first size change.
            m_ScrollBar = new ScrollBar();
            m_ScrollBar.Orientation = System.Windows.Controls.Orientation.Horizontal;
            m_ScrollBar.Value = 0;

            // Every change to Value, from the user or from ScrollTo or UpdateScrollBar, goes
            // through ScrollBar_ValueChanged and moves the content.
            m_ScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ScrollBar_ValueChanged);

            // Subscribed so that the override below can reset the animation step limit.
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);

            // A change in client area size changes its full-view width, so the scroll range must
            // be recomputed.
            TallaTorDockingManager.MDIParent.MDIClientArea.SizeChanged += MDIClientArea_SizeChanged;
            // The surface slider and its tasks panel may not exist yet. When present, both size
            // changes feed the same handler, because either width can change the slider-mode
            // range.
            if (TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider != null)
            {
                // Same handler as for the tasks panel below, because either width feeds the
                // slider-mode range.
                TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.SizeChanged += new SizeChangedEventHandler(TaskBrowserPanel_SizeChanged);
                if (TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel != null)
                    TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.SizeChanged += new SizeChangedEventHandler(TaskBrowserPanel_SizeChanged);
            }
        }
        #endregion

        #region Override - theme changed
        /// <summary>
        /// Restores the step limit from the current parameters before the base class applies the
        /// theme. An animation started later still recomputes its own step count.
        /// </summary>
        protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            MaxAnimationSteps_ScrollContent = SystemManager.FlexParameters.MaxAnimationSteps;
            base.Resource_ThemeChanged(sender, e);
        }
        #endregion

        #region Override - public members
        /// <summary>
        /// Checks run in priority order. A pressed caption button or a miss gives the arrow.
        /// Dragging this very panel gives the hand. A pointer over the scroll bar keeps the arrow,
        /// so the base class never shows its own cursor there. Only then does the base class
        /// choose.
        /// </summary>
        public override void SetCursor()
        {
            if (m_bLeftDownHitButton || !Hit)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            if (TallaTorDockingManager.MovingControl && TallaTorDockingManager.ForcedActiveControl == this)
            {
                Cursor = Cursors.Hand;
                return;
            }

            // Both the mouse and the scroll bar bounds are taken in MDI frame coordinates so they
            // can be compared directly.
            Point thisMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            if (TallaTorUtil.GetBoundsAtMDIFrame(m_ScrollBar, DesignMode).Contains(thisMousePos))
            {
                Cursor = Cursors.Arrow;
                return;
            }

            base.SetCursor();
        }
        #endregion

        #region Event Reponse
        /// <summary>
        /// Ignored while the panel is detached from any parent. Otherwise it only recomputes the
        /// scroll range.
        /// </summary>
        protected void TaskBrowserPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Parent == null)
                return;

            UpdateScrollBar();
        }

        /// <summary>
        /// Chooses how the content follows the thumb. During a docking animation, or while the
        /// window or a control is resized without the surface slider, the client area jumps to the
        /// new position at once, with no animation. Otherwise the tasks panel (slider mode) or the
        /// client area slides from its current left edge to -NewValue. In every branch the stored
        /// position is written first, so a later UpdateScrollBar reads the new target even if the
        /// move is skipped.
        /// </summary>
        protected void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (TallaTorDockingManager.DoingAnimation || 
                TallaTorDockingManager.ResizingWindow && !TallaTorDockingManager.ShowSurfaceSlider ||
                TallaTorDockingManager.ResizingControl && !TallaTorDockingManager.ShowSurfaceSlider)
            {
                // Stored before the bounds check, so an empty client area still records the target
                // position.
                TallaTorDockingManager.MDIClientAreaPos = -e.NewValue;

                Rect thisMDIClientAreaBounds = TallaTorDockingManager.MDIParent.MDIClientArea.BoundsAtMDIFrame;
                if (thisMDIClientAreaBounds.IsEmpty)
                    return;

                // Only the left edge changes; top, width and height are kept from the current
                // bounds.
                TallaTorDockingManager.MDIParent.MDIClientArea.SetBounds(new Rect(-e.NewValue, thisMDIClientAreaBounds.Top, thisMDIClientAreaBounds.Width, thisMDIClientAreaBounds.Height));

                // Passes the change in scroll value, for example 300 - 0 = 300 when scrolling from
                // 0 to 300, so documents in mid-animation keep their start points relative to the
                // moved area.
                TallaTorDockingManager.ShiftAnimatingDocumentsStartInformaion(e.NewValue - e.OldValue);

                // This branch is also reached through DoingAnimation while the slider is shown. In
                // that case the first visible document is left unchanged.
                if (!TallaTorDockingManager.ShowSurfaceSlider)
                    FirstDocInViewArea = TallaTorDockingManager.GetFirstNormalDockedDocumentInViewArea();
            }
            else if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                // Written before the null checks so the stored slider position always matches the
                // bar, even when there is no tasks panel to move.
                TallaTorDockingManager.TaskBrowserPanelPos = -e.NewValue;
                if (TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider == null || TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel == null)
                    return;

                // Starting from the panel's current left edge, rather than from the old value,
                // means a scroll that arrives mid-animation continues from wherever the panel has
                // reached.
                Rect rect = TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.Bounds;
                m_dStartAnimationPos = rect.Left;
                m_dEndAnimationPos = -e.NewValue;

                StartAnimation_ScrollContent();
            }
            else
            {
                TallaTorDockingManager.MDIClientAreaPos = -e.NewValue;

                Rect thisMDIClientAreaBounds = TallaTorDockingManager.MDIParent.MDIClientArea.BoundsAtMDIFrame;
                if (thisMDIClientAreaBounds.IsEmpty)
                    return;

                // The client area's current position is the animation start, so retargeting during
                // an animation does not jump.
                m_dStartAnimationPos = thisMDIClientAreaBounds.Left;
                m_dEndAnimationPos = -e.NewValue;

                StartAnimation_ScrollContent();
            }
        }

        /// <summary>
        /// Same rule as the slider handler: a detached panel does not update its range.
        /// </summary>
        protected void MDIClientArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Parent == null)
                return;

            UpdateScrollBar();
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Maximum is clamped at 0 when the content fits the viewport, so a positive Maximum means
        /// there is hidden content to scroll to.
        /// </summary>
        internal bool IsScrollable()
        {
            return m_ScrollBar.Maximum > 0;
        }

        /// <summary>
        /// For example, with Maximum 1800 and Value 1500, 300 pixels remain before the right end.
        /// </summary>
        internal double RemainingScrollExtent
        {
            get { return m_ScrollBar.Maximum - m_ScrollBar.Value; }
        }

        /// <summary>
        /// NaN requests are ignored. Other values are clamped to [0, Maximum]; for example, with
        /// Maximum 500, 650 becomes 500 and -20 becomes 0. The docking manager is told the delta
        /// before Value is set, because setting Value raises ValueChanged, which moves the content.
        /// </summary>
        internal void ScrollTo(double dNewValue)
        {
            if (Double.IsNaN(dNewValue))
                return;

            dNewValue = Math.Min(dNewValue, m_ScrollBar.Maximum);
            dNewValue = Math.Max(dNewValue, 0);

            // The delta is measured from the current Value, so it is zero when the clamped request
            // equals the present position.
            TallaTorDockingManager.ShiftStartInformaion(dNewValue - m_ScrollBar.Value);

            m_ScrollBar.Value = dNewValue;
        }

        /// <summary>
        /// The two modes scroll different content and take their widths from different sources, so
        /// the range is computed separately for each.
        /// </summary>
        internal void UpdateScrollBar()
        {
            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                UpdateScrollBar_ShowSurfaceSlider();
            }
            else
            {
                UpdateScrollBar_ShowViews();
            }
        }

        /// <summary>
        /// Expects MainSurfaceSlider to exist. The content width is the tasks panel's Width, or the
        /// slider's Width when there is no tasks panel or its Width is NaN (not explicitly set).
        /// </summary>
        private void UpdateScrollBar_ShowSurfaceSlider()
        {
            double panelWidth = TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel == null || Double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.Width) ? TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.Width : TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.Width;
            // Despite its name, this holds the current scroll distance: the negated stored
            // tasks-panel position.
            double taskBrowserWidth = -TallaTorDockingManager.TaskBrowserPanelPos;

            m_ScrollBar.ViewportSize = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            m_ScrollBar.Minimum = 0;
            // For example, a 3000-wide panel in a 1200-wide frame gives Maximum 1800, SmallChange
            // 300 and LargeChange 1200. Content narrower than the frame gives Maximum 0.
            m_ScrollBar.Maximum = Math.Max(0, panelWidth - m_ScrollBar.ViewportSize);
            m_ScrollBar.SmallChange = m_ScrollBar.ViewportSize / 4;
            m_ScrollBar.LargeChange = m_ScrollBar.ViewportSize;
            // The old position is clamped to the new range; for example, 2000 becomes 1800 after
            // the content shrinks. If Value changes, ValueChanged animates the panel to the
            // clamped position.
            m_ScrollBar.Value = Math.Min(taskBrowserWidth, m_ScrollBar.Maximum);

            // Written back so the stored position matches the possibly clamped Value.
            TallaTorDockingManager.TaskBrowserPanelPos = -m_ScrollBar.Value;
        }

        /// <summary>
        /// Expects the client area to report its full-view width. NaN leaves the bar's range and
        /// value untouched. Outside a control resize this only clamps the old position into the new
        /// range. During a resize it also scrolls when the pointer presses against either frame
        /// edge.
        /// </summary>
        private void UpdateScrollBar_ShowViews()
        {
            double fullViewWidth = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();
            if (Double.IsNaN(fullViewWidth))
                return;

            // Current scroll distance, taken from the stored client-area position.
            double startAreaPos = -TallaTorDockingManager.MDIClientAreaPos;
            double shiftedDistance = 0;

            m_ScrollBar.ViewportSize = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            m_ScrollBar.Minimum = 0;
            m_ScrollBar.Maximum = Math.Max(0, fullViewWidth - m_ScrollBar.ViewportSize);
            m_ScrollBar.SmallChange = m_ScrollBar.ViewportSize / 4;
            m_ScrollBar.LargeChange = m_ScrollBar.ViewportSize;

            // Outside a control resize the old position is only clamped to the new range and
            // stored, and the panel is redrawn.
            if (!TallaTorDockingManager.ResizingControl)
            {
                m_ScrollBar.Value = Math.Min(startAreaPos, m_ScrollBar.Maximum);
                TallaTorDockingManager.MDIClientAreaPos = -m_ScrollBar.Value;

                Refresh();
                return;
            }

            // During a resize, a pointer within TableStyleRightEdgeMargin of either frame edge
            // scrolls the view by the overshoot and moves the system cursor back by the same
            // amount. The resized edge can then keep extending. For example, with frame width
            // 1000, margin 20 and the mouse at 990, posTest is 980 and the shift is 10: the cursor
            // moves 10 left and the scroll position grows by 10.
            Point thisMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            double posTest = TallaTorDockingManager.MDIParent.MDIFrame.Width - SystemManager.FlexParameters.TableStyleRightEdgeMargin;
            if (thisMousePos.X > posTest)
            {
                shiftedDistance = thisMousePos.X - posTest;

                POINT pt = new POINT();
                Win32Functions.GetCursorPos(ref pt);
                Win32Functions.SetCursorPos((int)(pt.x - shiftedDistance), pt.y);

                // Start information shifts by the same distance the view scrolls, so the resize
                // keeps its reference point.
                TallaTorDockingManager.ShiftStartInformaion(shiftedDistance);
            }
            // At the left edge the shift is negative. For example, with margin 20 and the mouse at
            // 5, the shift is -15: the cursor moves 15 right and the scroll position drops by 15.
            if (thisMousePos.X < SystemManager.FlexParameters.TableStyleRightEdgeMargin)
            {
                shiftedDistance = thisMousePos.X - SystemManager.FlexParameters.TableStyleRightEdgeMargin;

                POINT pt = new POINT();
                Win32Functions.GetCursorPos(ref pt);
                Win32Functions.SetCursorPos((int)(pt.x - shiftedDistance), pt.y);

                TallaTorDockingManager.ShiftStartInformaion(shiftedDistance);
            }

            // Applies whichever edge shift was found, or 0 if the pointer is away from both edges.
            startAreaPos = startAreaPos + shiftedDistance;

            // If the shifted position passes the end of the range, the overshoot is undone.
            // shiftedDistance becomes negative, so the cursor is moved right by that amount and
            // the start information is shifted back.
            if (startAreaPos > m_ScrollBar.Maximum)
            {
                shiftedDistance = m_ScrollBar.Maximum - startAreaPos;

                POINT pt = new POINT();
                Win32Functions.GetCursorPos(ref pt);
                Win32Functions.SetCursorPos((int)(pt.x - shiftedDistance), pt.y);

                TallaTorDockingManager.ShiftStartInformaion(shiftedDistance);
            }

            // A negative position, from a left-edge shift larger than the current scroll, is
            // coerced up to Minimum 0 by the ScrollBar.
            m_ScrollBar.Value = Math.Min(startAreaPos, m_ScrollBar.Maximum);
            // Stored as the negated bar value so the client area position and the bar stay in
            // step.
            TallaTorDockingManager.MDIClientAreaPos = -m_ScrollBar.Value;
        }
        #endregion

        #region MDI Routines

        /// <summary>
        /// Runs once when the element finishes initializing. The expander is rotated 180 degrees,
        /// the scroll bar is added only if not already present, and all caption buttons are
        /// created.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Flips the expander glyph for this bottom-docked panel.
            m_Expander.Rotation = 180.0;

            //Scrollbar
            if (!Children.Contains(m_ScrollBar))
                Children.Add(m_ScrollBar);

            // Caption buttons
            CreateCaptionButtons();
        }

        /// <summary>
        /// Clears the pass-initial-measure flag that ArrangeOverride sets to true, so it reads
        /// false again after a reparent. Then brings the expander and buttons in line with the
        /// current mode.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Cleared here; ArrangeOverride sets it again on the next arrange.
            TallaTorUtil.SetPassInitialMeasure(this, false);
            UpdateExpander();
            UpdateButtons();
        }

        /// <summary>
        /// The system button belongs to the MDI parent and moves between containers. Its checked
        /// event drives this panel only while this panel hosts it. Removing with a new delegate
        /// works because delegates with the same target and method compare equal.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Subscribes only when the shared system button is the child just added.
            if (visualAdded != null && visualAdded == TallaTorDockingManager.MDIParent.SystemButton)
                TallaTorDockingManager.MDIParent.SystemButton.CheckedEvent += new MDICaptionButton.CheckedEventhandler(SystemButton_CheckedEvent);

            // Unsubscribes when the system button leaves, so its checked state no longer drives
            // this panel.
            if (visualRemoved != null && visualRemoved == TallaTorDockingManager.MDIParent.SystemButton)
                TallaTorDockingManager.MDIParent.SystemButton.CheckedEvent -= new MDICaptionButton.CheckedEventhandler(SystemButton_CheckedEvent);
        }

        /// <summary>
        /// Each button is created only when GetCaptionButton returns null, so repeated calls do not
        /// duplicate them. Each new button is registered in m_lsMDICaptionButtons even when it is
        /// not added to Children. Backward and forward are left out of Children while the surface
        /// slider is shown, and UpdateButtons adds or removes them later.
        /// </summary>
        protected void CreateCaptionButtons()
        {
            MDICaptionButton captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (captionButton == null)
            {
                // Close, minimize and maximize are plain MDICaptionButton instances and are always
                // added to Children.
                captionButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
                m_lsMDICaptionButtons.Add(captionButton);

                Children.Add(captionButton);
            }

            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (captionButton == null)
            {
                captionButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
                m_lsMDICaptionButtons.Add(captionButton);

                Children.Add(captionButton);
            }

            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (captionButton == null)
            {
                captionButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
                m_lsMDICaptionButtons.Add(captionButton);

                Children.Add(captionButton);
            }

            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
            if (captionButton == null)
            {
                // Registered even in slider mode so that UpdateButtons can later find it and add
                // it to Children.
                captionButton = new BackwardButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
                m_lsMDICaptionButtons.Add(captionButton);

                if (!TallaTorDockingManager.ShowSurfaceSlider)
                    Children.Add(captionButton);
            }

            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
            if (captionButton == null)
            {
                // Registered even in slider mode so that UpdateButtons can later find it and add
                // it to Children.
                captionButton = new ForwardButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
                m_lsMDICaptionButtons.Add(captionButton);

                if (!TallaTorDockingManager.ShowSurfaceSlider)
                    Children.Add(captionButton);
            }

            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE);
            if (captionButton == null)
            {
                // Task browse is added in every mode, and UpdateButtons never removes it.
                captionButton = new TaskBrowseButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE);
                m_lsMDICaptionButtons.Add(captionButton);

                Children.Add(captionButton);
            }

            // Put the system button above, so the menu showed on top and restore button also can be seen
            captionButton = TallaTorDockingManager.MDIParent.SystemButton;
            // Added here in every mode. UpdateButtons, run from OnVisualParentChanged, removes it
            // again when full view is off.
            Children.Add(captionButton);
        }

        /// <summary>
        /// While the system button is checked, the panel is kept from hiding. Once it is unchecked,
        /// the panel hides unless the pointer is over it.
        /// </summary>
        protected void SystemButton_CheckedEvent(object sender, CheckedEventArgs e)
        {
            DoNotHide = e.Checked;
            if (!DoNotHide && !HitTest())
                Hide();
        }

        #endregion

        #region Draw

        /// <summary>
        /// Builds the outline as one figure: a flat top with rounded shoulders that flares out to
        /// the full width at the bottom. The chamfer is a third of the height. For example, Height
        /// 30 and Width 600 give chamfer 10 and the path (0,30) arc (10,20) line (10,10) arc (20,0)
        /// line (580,0) arc (590,10) line (590,20) arc (600,30).
        /// </summary>
        protected override PathGeometry GetGeometry()
        {
            // ArrangeOverride uses the same Height / 3 as the first button offset, so the buttons
            // start just inside the sloped edge.
            double chamfer = Height / 3;
            double pathHeight = Height;

            Rect rc = new Rect(0, 0, Width, pathHeight);
            Point[] pts = new Point[8];
            pts[0] = new Point(rc.Left, rc.Bottom);
            pts[1] = new Point(rc.Left + chamfer, rc.Bottom - chamfer);
            pts[2] = new Point(rc.Left + chamfer, rc.Top + chamfer);
            pts[3] = new Point(rc.Left + chamfer * 2, rc.Top);
            pts[4] = new Point(rc.Right - chamfer * 2, rc.Top);
            pts[5] = new Point(rc.Right - chamfer, rc.Top + chamfer);
            pts[6] = new Point(rc.Right - chamfer, rc.Bottom - chamfer);
            pts[7] = new Point(rc.Right, rc.Bottom);

            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = pts[0];

            PathSegmentCollection collection = new PathSegmentCollection();
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            // The outer bottom arcs sweep counterclockwise to flare outward, and the two top arcs
            // sweep clockwise to round the shoulders.
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            arcSegment.Point = pts[1];
            arcSegment.Size = new Size(chamfer, chamfer);
            arcSegment.RotationAngle = 90;
            collection.Add(arcSegment);

            LineSegment lineSegment = new LineSegment();
            lineSegment.Point = pts[2];
            collection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = pts[3];
            arcSegment.Size = new Size(chamfer, chamfer);
            arcSegment.RotationAngle = 90;
            collection.Add(arcSegment);

            lineSegment = new LineSegment();
            lineSegment.Point = pts[4];
            collection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = pts[5];
            arcSegment.Size = new Size(chamfer, chamfer);
            arcSegment.RotationAngle = 90;
            collection.Add(arcSegment);

            lineSegment = new LineSegment();
            lineSegment.Point = pts[6];
            collection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            arcSegment.Point = pts[7];
            arcSegment.Size = new Size(chamfer, chamfer);
            arcSegment.RotationAngle = 90;
            collection.Add(arcSegment);

            pathFigure.Segments = collection;
            PathFigureCollection figures = new PathFigureCollection();
            figures.Add(pathFigure);

            PathGeometry geometry = new PathGeometry();
            geometry.Figures = figures;

            return geometry;
        }

        /// <summary>
        /// Drags the panel horizontally only. Moves that start with the pointer outside the frame
        /// are ignored. The mouse is captured, and this panel becomes the forced active control so
        /// SetCursor shows the hand. The new X is the X at button-down plus the pointer's movement
        /// since then.
        /// </summary>
        protected override void MovingPanel(MouseEventArgs e)
        {
            if (Parent == null)
                return;

            // Pointer and frame bounds are both in MDI frame coordinates.
            Point thisMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            Rect containerRect = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            if (!containerRect.Contains(thisMousePos))
                return;

            if (!IsMouseCaptured)
                CaptureMouse();

            TallaTorUtil.SetFocus(this);
            TallaTorDockingManager.ForcedActiveControl = this;

            Point newPnLocation = LocationAtMDIFrame;
            Point oldPnLocation = LeftButtonDownPanelPosAtMDIFrame;
            newPnLocation.X = oldPnLocation.X + (thisMousePos.X - LeftButtonDownCursorPosAtMDIFrame.X);

            // Clamped so that at least MinExtendedPanelVisibleWidth stays on screen at both sides.
            // For example, with Width 600, a minimum of 50 and frame width 1200, X stays in [-550,
            // 1150].
            newPnLocation.X = Math.Max(newPnLocation.X, SystemManager.FlexParameters.MinExtendedPanelVisibleWidth - Width);
            newPnLocation.X = Math.Min(newPnLocation.X, TallaTorDockingManager.MDIParent.MDIFrame.Width - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth);

            // Y is always recomputed so the panel stays flush with the frame's bottom edge.
            newPnLocation.Y = TallaTorDockingManager.MDIParent.MDIFrame.Height - Height;

            InvalidateArrange();
            SetBoundsAtMDIFrameCoord(new Rect(newPnLocation, new Size(Width, Height)));

            // Set after the move; SetCursor combines this with ForcedActiveControl to choose the
            // hand cursor.
            TallaTorDockingManager.MovingControl = true;
        }

        /// <summary>
        /// Undoes the state set by MovingPanel: clears the move flag, then the forced active
        /// control, and releases capture.
        /// </summary>
        protected override void FinishMovingPanel()
        {
            TallaTorDockingManager.MovingControl = false;

            TallaTorDockingManager.ForcedActiveControl = null;
            ReleaseMouseCapture();
        }
        #endregion

        #region Layout
        /// <summary>
        /// Gives each child an explicit size before the base measure. Left-group buttons and the
        /// expander use the large caption button size. The close, minimize and maximize buttons are
        /// 3 pixels shorter, and close is 1.6 times as wide; for example, 30x30 gives 30x27 and a
        /// 48x27 close button.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size buttonSize = SystemInformation.LargeCaptionButtonSize;

            // The expander is sized only while it is a child; UpdateExpander may have removed it.
            if (m_Expander.Parent != null)
            {
                m_Expander.InvalidateMeasure();
                m_Expander.Width = buttonSize.Width;
                m_Expander.Height = buttonSize.Height;
            }

            // Backward button
            MDICaptionButton captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // Forward button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // System button
            captionButton = TallaTorDockingManager.MDIParent.SystemButton;
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // Browse button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            buttonSize = SystemInformation.LargeCaptionButtonSize;
            buttonSize.Height -= 3;
            // Close button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width * 1.6;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // Minimize button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // Maximize button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (captionButton != null)
            {
                captionButton.InvalidateMeasure();
                captionButton.Width = buttonSize.Width;
                captionButton.Height = buttonSize.Height;
                captionButton.Margin = new Thickness(0);
            }

            // Scrollbar
            m_ScrollBar.InvalidateMeasure();
            // The scroll bar length comes from parameters rather than from the available space.
            // ArrangeOverride centres it in whatever gap remains.
            m_ScrollBar.Width = SystemManager.FlexParameters.ViewScrollBarLength;
            m_ScrollBar.Height = Height - 15;

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Lays out the left group from x = Height / 3 at y = 3, left to right with 3-pixel gaps,
        /// in this order: task browse, backward, forward, system, expander. Buttons without a
        /// parent are skipped, so removed ones leave no gap. The right group is placed leftward
        /// from Width - Height / 3, with close rightmost. The scroll bar is then centred between
        /// the two groups.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Marks that an arrange pass has run; OnVisualParentChanged clears it again.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            MDICaptionButton lastCaptionButton = null;
            double captionButtonOffset = Height / 3;

            // TaskBrowse button
            MDICaptionButton captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE);
            if (captionButton != null && captionButton.Parent != null)
            {
                Rect rect = new Rect(captionButtonOffset, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
                captionButtonOffset += captionButton.Width + 3;

                lastCaptionButton = captionButton;
            }

            // Backward button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
            if (captionButton != null && captionButton.Parent != null)
            {
                Rect rect = new Rect(captionButtonOffset, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
                captionButtonOffset += captionButton.Width + 3;

                lastCaptionButton = captionButton;
            }

            // Forward button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
            if (captionButton != null && captionButton.Parent != null)
            {
                Rect rect = new Rect(captionButtonOffset, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
                captionButtonOffset += captionButton.Width + 3;

                lastCaptionButton = captionButton;
            }

            // System button
            captionButton = TallaTorDockingManager.MDIParent.SystemButton;
            // The system button is checked against this panel specifically, because it may be
            // hosted by another container.
            if (captionButton != null && captionButton.Parent == this)
            {
                Rect rect = new Rect(captionButtonOffset, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
                captionButtonOffset += captionButton.Width + 3;

                lastCaptionButton = captionButton;
            }

            // Expander
            if (m_Expander.Parent != null)
            {
                Rect rect = new Rect(captionButtonOffset, 3, m_Expander.Width, m_Expander.Height);
                m_Expander.Arrange(rect);
                captionButtonOffset += m_Expander.Width + 3;

                lastCaptionButton = m_Expander;
            }

            Size buttonSize = SystemInformation.LargeCaptionButtonSize;
            buttonSize.Height -= 3;
            // Right edge of the right group, inset by the same third of the height as the left
            // offset.
            double startPos = Width - Height / 3;
            // Close button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (captionButton != null && captionButton.Parent != null)
            {
                // Each right-group button is placed immediately left of the previous one, with no
                // gap.
                startPos = startPos - captionButton.Width;

                Rect rect = new Rect(startPos, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
            }

            // Minimize button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (captionButton != null && captionButton.Parent != null)
            {
                startPos = startPos - captionButton.Width;

                Rect rect = new Rect(startPos, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
            }

            // Maximize button
            captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (captionButton != null && captionButton.Parent != null)
            {
                startPos = startPos - captionButton.Width;

                Rect rect = new Rect(startPos, 3, captionButton.Width, captionButton.Height);
                captionButton.Arrange(rect);
            }

            // Scrollbar
            if (m_ScrollBar.Parent != null)
            {
                // Centres the bar in the gap. For example, with the last left element ending at
                // 150, startPos 900 and bar width 400, the offset is (900 - 150 - 400) / 2 = 175
                // and the bar's left is 325. This requires at least one left-group element to have
                // been arranged.
                double scrollbarLeft = (startPos - lastCaptionButton.Bounds.Right - m_ScrollBar.Width) / 2;
                Rect rect = new Rect(scrollbarLeft + lastCaptionButton.Bounds.Right, 3, m_ScrollBar.Width, m_ScrollBar.Height);

                m_ScrollBar.Arrange(rect);
            }

            return finalSize;
        }

        /// <summary>
        /// Only the maximize and minimize buttons are refreshed. Missing ones are skipped by
        /// InvalidateCaptionButton.
        /// </summary>
        internal void RefreshCaptionButtons()
        {
            InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
        }

        /// <summary>
        /// Unknown or unregistered IDs are ignored.
        /// </summary>
        internal void InvalidateCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            MDICaptionButton captionButton = GetCaptionButton(nButtonID);
            if (captionButton == null)
                return;

            captionButton.Refresh();
        }
        #endregion

        #region Documents Operation
        /// <summary>
        /// Panel width = ExtendedPanelSize.Width + scroll bar length + (3 + n) caption button
        /// widths. n is 2 in slider mode. Otherwise n is 5 when the floating bottom panel has
        /// height, else 4, and 2 less without FitIntoScreen. For example, 200 + 400 + (3 + 5) * 30
        /// = 840.
        /// </summary>
        internal double CaculateWidth()
        {
            double floatingBottomPanelHeight = TallaTorDockingManager.MDIParent.FloatingBottomPanel.CaculateHeight();

            int nButtonNumber;
            if (TallaTorDockingManager.ShowSurfaceSlider)
                nButtonNumber = 2;
            else
            {
                // The height test matches the one UpdateExpander uses to decide whether the
                // expander is shown.
                nButtonNumber = floatingBottomPanelHeight > 0 ? 5 : 4;
                if (!TallaTorDockingManager.MDIParent.FitIntoScreen)
                    nButtonNumber = nButtonNumber - 2;
            }

            double nWidth = SystemManager.FlexParameters.ExtendedPanelSize.Width
                            + SystemManager.FlexParameters.ViewScrollBarLength
                            + 3 * SystemInformation.LargeCaptionButtonSize.Width
                            + nButtonNumber * SystemInformation.LargeCaptionButtonSize.Width;

            return nWidth;
        }

        /// <summary>
        /// Handles only presses where exactly Control or exactly Shift is held; equality means
        /// Ctrl+Shift together does not match. It focuses the panel, runs its key handling, and
        /// marks the event handled so it goes no further.
        /// </summary>
        internal void ProcessKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                TallaTorUtil.SetFocus(this);
                OnKeyDown(e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The scroll bar is tested first and reported as CAPTION_EXTENDED_SCROLLBAR, so the base
        /// class never treats a scroll bar click as a click on the panel or its buttons.
        /// </summary>
        internal override bool HitTestCaptionButtons(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            if (TallaTorUtil.GetBoundsAtMDIFrame(m_ScrollBar, DesignMode).Contains(ptMousePosAtMDIFrame))
            {
                nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_EXTENDED_SCROLLBAR;
                return true;
            }

            return base.HitTestCaptionButtons(ptMousePosAtMDIFrame, ref nHitButtonID);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Setting the same value does nothing. Only a change to expanded runs UpdateExpander;
        /// collapsing just stores the flag.
        /// </summary>
        internal override bool Expanded
        {
            get
            {
                return m_bExpanded;
            }
            set
            {
                if (m_bExpanded == value)
                    return;

                m_bExpanded = value;

                if (m_bExpanded)
                {
                    UpdateExpander();
                }
            }
        }

        /// <summary>
        /// Does nothing before initialization. The system button is hosted only in full view, and
        /// it is detached from its other parent before being added, because an element can have
        /// only one visual parent. Slider mode removes backward and forward regardless of
        /// FitIntoScreen. Otherwise they are present exactly when FitIntoScreen is true. Expects
        /// the backward and forward buttons to have been created.
        /// </summary>
        internal void UpdateButtons()
        {
            if (!IsInitialized)
                return;

            if (TallaTorDockingManager.Settings.FullView)
            {
                if (!Children.Contains(TallaTorDockingManager.MDIParent.SystemButton))
                {
                    // Detached first because the shared button may still be a child of another
                    // container.
                    TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.SystemButton);
                    Children.Add(TallaTorDockingManager.MDIParent.SystemButton);
                }
            }
            else
            {
                if (Children.Contains(TallaTorDockingManager.MDIParent.SystemButton))
                    Children.Remove(TallaTorDockingManager.MDIParent.SystemButton);
            }

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                // Hide backward and forward button
                MDICaptionButton captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
                if (captionButton.Parent != null)
                    Children.Remove(captionButton);

                captionButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
                if (captionButton.Parent != null)
                    Children.Remove(captionButton);

                // Returns early so the FitIntoScreen rule below cannot add the buttons back in
                // slider mode.
                return;
            }

            if (TallaTorDockingManager.MDIParent.FitIntoScreen)
            {
                MDICaptionButton backwardButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
                if (backwardButton.Parent == null)
                {
                    Children.Add(backwardButton);
                }
                MDICaptionButton forwardButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
                if (forwardButton.Parent == null)
                {
                    Children.Add(forwardButton);
                }
            }
            else
            {
                MDICaptionButton backwardButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD);
                if (backwardButton.Parent != null)
                {
                    Children.Remove(backwardButton);
                }
                MDICaptionButton forwardButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD);
                if (forwardButton.Parent != null)
                {
                    Children.Remove(forwardButton);
                }
            }
        }

        /// <summary>
        /// The expander is never shown in slider mode. Otherwise it is present only while the
        /// floating bottom panel reports a positive height. This is the same condition
        /// CaculateWidth uses when counting buttons.
        /// </summary>
        internal override void UpdateExpander()
        {
            if (m_Expander == null ||!IsInitialized)
                return;

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                // remove collection button
                if (m_Expander.Parent != null)
                    Children.Remove(m_Expander);
            }
            else
            {
                double floatingBottomPanelHeight = TallaTorDockingManager.MDIParent.FloatingBottomPanel.CaculateHeight();
                if (floatingBottomPanelHeight > 0)
                {
                    // add collection button
                    if (m_Expander.Parent == null)
                        Children.Add(m_Expander);
                }
                else
                {
                    // remove collection button
                    if (m_Expander.Parent != null)
                        Children.Remove(m_Expander);
                }
            }
        }

        /// <summary>
        /// Refreshed after each immediate scroll and each animation step when the slider is hidden.
        /// </summary>
        internal FlexDocument FirstDocInViewArea
        {
            get { return m_FirstDocInViewArea; }
            set { m_FirstDocInViewArea = value; }
        }
        #endregion

        #region Override Functions
        /// <summary>
        /// Adds the expander only when it has no parent and the surface slider is hidden.
        /// </summary>
        protected override void CreateExpander()
        {
            if (m_Expander.Parent != null || TallaTorDockingManager.ShowSurfaceSlider)
                return;

            Children.Add(m_Expander);
        }

        /// <summary>
        /// Entering full view changes nothing here. Leaving it collapses the expander and detaches
        /// this panel from its container.
        /// </summary>
        internal override void UpdateFullView(bool bFullView)
        {
            if (bFullView)
                return;

            if (Expander != null)
                Expander.Expanded = false;

            if (Parent != null)
                TallaTorUtil.DisConnectFromParent(this);
        }

        /// <summary>
        /// Width is recomputed before the children change, so that arrange uses the new width.
        /// </summary>
        internal void UpdateScreen()
        {
            Width = CaculateWidth();
            UpdateExpander();
            UpdateButtons();

            Refresh();
        }
        #endregion

        #region Animation

        #region Property
        /// <summary>
        /// Set by StartAnimation_ScrollContent and cleared only when the timer is destroyed.
        /// </summary>
        internal bool IsAnimating_ScrollContent
        {
            get { return m_bIsAnimating_ScrollContent; }
            set { m_bIsAnimating_ScrollContent = value; }
        }

        /// <summary>
        /// Used as the divisor in UpdateScrollContentPos and as the upper bound in the
        /// AnimationStep_ScrollContent setter.
        /// </summary>
        internal int MaxAnimationSteps_ScrollContent
        {
            get
            {
                return m_nMaxAnimationSteps_ScrollContent;
            }
            set
            {
                m_nMaxAnimationSteps_ScrollContent = value;
            }
        }
        #endregion

        /// <summary>
        /// A zero-length move returns without animating. Steps are one per 10 pixels, capped at
        /// MaxAnimationSteps and then raised to at least 5, so the floor wins if the cap is below
        /// 5. For example, 300 pixels give 30 steps and 20 pixels give 5. Resetting the step to 0
        /// before the running check lets a new scroll retarget an animation already under way.
        /// </summary>
        protected void StartAnimation_ScrollContent()
        {
            double dAnimationLength = Math.Abs(m_dStartAnimationPos - m_dEndAnimationPos);
            if (dAnimationLength <= 0)
                return;

            int nSteps = (int)(dAnimationLength / 10.0);
            nSteps = Math.Min(nSteps, SystemManager.FlexParameters.MaxAnimationSteps);
            nSteps = Math.Max(nSteps, 5);
            MaxAnimationSteps_ScrollContent = nSteps;
            m_nAnimationStep_ScrollContent = 0;

            if (IsAnimating_ScrollContent)
                return;

            IsAnimating_ScrollContent = true;

            CreateAnimationTimer_ScrollContent();
        }

        /// <summary>
        /// A second call while a timer exists does nothing. Shader panels are reset before the
        /// first tick. The timer is created without a schedule, and Change then starts it with a 10
        /// ms due time and period.
        /// </summary>
        private void CreateAnimationTimer_ScrollContent()
        {
            if (m_AnimationTimer_ScrollContent != null)
                return;

            TallaTorDockingManager.ResetAllShaderPanels();

            TimerCallback timerCallback = new TimerCallback(AnimationTimer_ScrollContent_Elapsed);
            m_AnimationTimer_ScrollContent = new Timer(timerCallback);
            m_AnimationTimer_ScrollContent.Change(m_nMaxAnimationTimeInterval_ScrollContent, m_nMaxAnimationTimeInterval_ScrollContent);
        }

        /// <summary>
        /// Change(-1, -1) stops further ticks before disposal. Clearing the field and the flag lets
        /// the next scroll create a fresh timer.
        /// </summary>
        private void DestroyAnimationTimer_ScrollContent()
        {
            if (m_AnimationTimer_ScrollContent == null)
                return;

            // -1 is Timeout.Infinite, which disables both the due time and the period.
            AnimationTimer_ScrollContent.Change(-1, -1);
            AnimationTimer_ScrollContent.Dispose();
            m_AnimationTimer_ScrollContent = null;
            IsAnimating_ScrollContent = false;
        }

        internal Timer AnimationTimer_ScrollContent
        {
            get { return m_AnimationTimer_ScrollContent; }
        }

        /// <summary>
        /// Valid steps are 0 through MaxAnimationSteps_ScrollContent; any value outside that range
        /// ends the animation without moving the content. The last drawn step equals the maximum,
        /// which puts the content exactly at the end position.
        /// </summary>
        internal int AnimationStep_ScrollContent
        {
            get
            {
                return m_nAnimationStep_ScrollContent;
            }
            set
            {
                m_nAnimationStep_ScrollContent = value;
                if (m_nAnimationStep_ScrollContent > MaxAnimationSteps_ScrollContent ||
                    m_nAnimationStep_ScrollContent < 0)
                {
                    DestroyAnimationTimer_ScrollContent();
                    return;
                }

                // In-range steps move the content to the eased position for this step.
                UpdateScrollContentPos();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the step is marshalled to the dispatcher at Send
        /// priority. A tick queued before the timer was destroyed only increments past the maximum
        /// again. Destroy then returns at once because the field is already null.
        /// </summary>
        protected void AnimationTimer_ScrollContent_Elapsed(object sender)
        {
            if (AnimationTimer_ScrollContent == null)
                return;

            // Send is the highest dispatcher priority, so each step is processed ahead of other
            // queued dispatcher work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                    new Action(() =>
                                    {
                                        DoAnimation_ScrollContent(this);
                                    }
                                    )
                                );
        }

        /// <summary>
        /// Increments through the property so that range checking and repositioning happen in its
        /// setter.
        /// </summary>
        internal static void DoAnimation_ScrollContent(BottomExtendedPanel animatedPanel)
        {
            animatedPanel.AnimationStep_ScrollContent++;
        }

        /// <summary>
        /// Eases with (step / max) ^ 0.67, which moves quickly at first and slows near the end. For
        /// example, start 0, end -300, max 30 and step 15 give 0.5 ^ 0.67 ≈ 0.628, so the new left
        /// is about -188.5. The mode is read on every tick, not fixed at the start.
        /// </summary>
        private void UpdateScrollContentPos()
        {
            double dMakeup = (double)AnimationStep_ScrollContent / (double)MaxAnimationSteps_ScrollContent;
            dMakeup = Math.Pow(dMakeup, 0.67);
            double dMoveStep = (m_dEndAnimationPos - m_dStartAnimationPos) * dMakeup;
            double dNewStart = m_dStartAnimationPos + dMoveStep;

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                // Slider mode moves the tasks panel and expects both the slider and its tasks
                // panel to exist.
                Rect rect = TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.Bounds;
                TallaTorDockingManager.MDIParent.MDIFrame.MainSurfaceSlider.TasksPanel.SetBounds(new Rect(dNewStart, rect.Top, rect.Width, rect.Height));
            }
            else
            {
                Rect rect = TallaTorDockingManager.MDIParent.MDIClientArea.BoundsAtMDIFrame;
                TallaTorDockingManager.MDIParent.MDIClientArea.SetBounds(new Rect(dNewStart, rect.Top, rect.Width, rect.Height));

                // Animating documents are shifted by the delta the area moved on this tick, in
                // scroll-value terms, as the scroll handler does.
                TallaTorDockingManager.ShiftAnimatingDocumentsStartInformaion(rect.Left - dNewStart);

                // Keeps the first visible document current on every step, as the immediate scroll
                // branch does.
                if (!TallaTorDockingManager.ShowSurfaceSlider)
                    FirstDocInViewArea = TallaTorDockingManager.GetFirstNormalDockedDocumentInViewArea();
            }
        }
        #endregion
    }
}
