/*
 * Docks a panel to one edge of an MDI frame, slides it in and out of view, fades it between two
 * opacities, and shows tooltips for its caption buttons. Slide and fade each keep a step counter
 * advanced by its own System.Threading.Timer; the timer callbacks queue DoAnimation or
 * DoOpacityAnimation on the MDI parent's dispatcher, and each step setter clamps its value, stops
 * its timer at either end and redraws. Mouse handlers keep the shared flags Hit,
 * m_bLeftDownHitButton and MouseMouseInsideShape, which steer the direction of both animations. A
 * left press away from any button records a drag origin that CanMove checks before the virtual
 * MovingPanel hook runs. Hovering a button sets LastHitButtonID, which starts a hover timer that
 * pops the tooltip once the mouse stops moving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace TallaTor
{
    /// <summary>
    /// Derived from Panel.
    /// Docks to a border of the MDI frame and slides in and out with an animation effect.
    /// Fades out when the mouse leaves it and shows tool tips for its caption buttons.
    /// </summary>
    
    #region ExtendedPanel
    internal class ExtendedPanel : Panel
    {
        /// <summary>
        /// The expander is added to m_lsMDICaptionButtons so that cursor choice, drag blocking and
        /// tooltips treat it like every other caption button. The theme handler is attached to a
        /// static event, so the panel stays subscribed for as long as that event holds it.
        /// </summary>
        public ExtendedPanel()
        {
            this.Focusable = true;
            this.IsEnabled = true;

            m_Expander = new FlexExpanderButton();
            m_Expander.ClickEvent += new ClickEventhandler(Expander_Click);

            this.SizeChanged += new SizeChangedEventHandler(ExtendedPanel_SizeChanged);
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);

            m_lsMDICaptionButtons.Add((MDICaptionButton)m_Expander);
        }
        /// <summary>
        /// Overriding the Width and Height metadata routes every change of either property to the
        /// virtual size hooks. Those hooks raise m_bSizeChanged, which stops
        /// SetBoundsAtMDIFrameCoord from skipping an arrange after a resize.
        /// </summary>
        static ExtendedPanel()
        {
            WidthProperty.OverrideMetadata(typeof(ExtendedPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            HeightProperty.OverrideMetadata(typeof(ExtendedPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));

        }
        ///////////////////
        virtual protected void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Left and right docked panels get a clone of the theme brush with the X and Y of its
            // gradient points swapped. For example, StartPoint (0,0) and EndPoint (0,1) become
            // (0,0) and (1,0), so the gradient turns by 90 degrees to match the side edge. The
            // clone keeps the shared theme brush unchanged. Top and bottom panels use the shared
            // brush as it is. An UNDEFINED dock style leaves Background untouched.
            switch (m_nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    Brush myNouse = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush.Clone();
                    if (myNouse is LinearGradientBrush)
                    {
                        LinearGradientBrush myBr = myNouse as LinearGradientBrush;
                        myBr.StartPoint = new Point(myBr.StartPoint.Y, myBr.StartPoint.X);
                        myBr.EndPoint = new Point(myBr.EndPoint.Y, myBr.EndPoint.X);
                    }

                    this.Background = myNouse;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    this.Background = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush;
                    break;
            }
            // Reloading the step count lets a new theme change the slide speed. Refresh then
            // forces layout with the new background.
            this.MaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
            this.Refresh();
            this.InvalidateVisual();

        }
        protected void ExtendedPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip is rebuilt on every resize so that a subclass's GetGeometry shape keeps
            // matching the new size.
            UpdateClipRegion();
        }
        #region Design Mode
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        #endregion // Design Mode
        #region Init
        /// <summary>
        /// The panel starts faded to the minimum opacity with no drag origin. The expander is
        /// attached before the clip is computed. The tooltip control is created only outside the
        /// designer and only if one was not assigned already.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Point ptInvalid = new Point();
            TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref ptInvalid);
            this.m_ptLocationAtMDIFrame = ptInvalid;
            this.m_ptPreviousMousePos = ptInvalid;

            this.Reset();

            this.Opacity = m_dMinOpacity;

            this.CreateExpander();

            this.UpdateClipRegion();

            if ((this.DesignMode == false) && (this.ToolTipControl == null))
            {
                this.ToolTipControl = new FlexToolTip();
                this.ToolTipControl.Arrow = true;
            }
        }
        /// <summary>
        /// This hides Panel.Arrange instead of overriding it, so only calls made through an
        /// ExtendedPanel reference reach it; Refresh and SetBoundsAtMDIFrameCoord make such calls.
        /// Clearing m_bSizeChanged here marks the current Width and Height as arranged.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }
        /// <summary>
        /// Marks all three drag points invalid. Because CanMove returns false while the press point
        /// is invalid, no drag can begin until the next left button down records a new origin.
        /// </summary>
        protected void Reset()
        {
            Point invalidP = new Point();
            TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref invalidP);
            this.LeftButtonDownCursorPosAtMDIFrame = invalidP;
            this.LeftButtonDownPanelPosAtMDIFrame = invalidP;
            this.PreCursorPosAtMDIFrame = invalidP;
        }
        /// <summary>
        /// Returns when the expander already has any parent. Adding an element that already has a
        /// parent to Children makes WPF throw.
        /// </summary>
        virtual protected void CreateExpander()
        {
            if (this.m_Expander.Parent != null)
                return;

            this.Children.Add(m_Expander);
        }
        #endregion // Init
        #region Methods

        /// <summary>
        /// Passes the docked side and the expander's new state to the MDI frame, which performs the
        /// actual expand or collapse.
        /// </summary>
        protected void Expander_Click(object sender, EventArgs e)
        {
            TallaTorDockingManager.MDIParent.MDIFrame.Expand(m_nDockStyle, this.m_Expander.Expanded);
        }

        /// <summary>
        /// With MouseMouseInsideShape cleared, each opacity tick steps down, so the panel fades
        /// toward m_dMinOpacity.
        /// </summary>
        protected void Hide()
        {
            MouseMouseInsideShape = false;
            this.Hit = false;

            CreateOpacityAnimationTimer();
        }
        #endregion // Methods
        #region Event handlers
        /// <summary>
        /// Ctrl or Shift switches the cursor to SizeAll, so the cursor is refreshed on key changes
        /// and not only on mouse moves.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            this.SetCursor();

        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            SetCursor();
        }
        /// <summary>
        /// An entry with the left button held is ignored, so dragging something across the panel
        /// does not light it up.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (e.LeftButton == MouseButtonState.Pressed)
                return;

            this.Hit = true;
            MouseMouseInsideShape = true;

            m_bLeftDownHitButton = false;
            // Writing the field directly skips the setter, so Opacity is not changed now. The next
            // tick sets the step to 1 and recomputes the opacity from there.
            if (this.m_nOpacityAnimationStep >= m_nOpacityMaxAnimationSteps)
            {
                m_nOpacityAnimationStep = 0;  //Partially prevent playing opacity animation repeatedly
            }

            CreateOpacityAnimationTimer();
        }

        /// <summary>
        /// Any press cancels a pending hover, so a tooltip does not pop up right after a click.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (this.Parent == null)
                return;

            DestroyMouseHoverTimer();
        }
        /// <summary>
        /// The tooltip is hidden on every leave. The panel stays visible when the button is held
        /// for a drag that did not start on a caption button, or when DoNotHide is set; in every
        /// other case Hide starts the fade out.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            DestroyMouseHoverTimer();

            ToolTipControl.Hide();

            base.OnMouseLeave(e);

            if ((e.LeftButton == MouseButtonState.Pressed) && (this.m_bLeftDownHitButton == false))
                return;

            if (this.DoNotHide == true)
                return;

            Hide();
        }
        /// <summary>
        /// First decides whether the press landed on the MDI system button or on any caption
        /// button. The flag set here stays set until LeftButtonUp or the next OnMouseEnter clears
        /// it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (this.Parent == null)
                return;

            if (TallaTorDockingManager.MDIParent.SystemButton.HitTest())
            {
                m_bLeftDownHitButton = true;
            }
            else
            {
                foreach (MDICaptionButton button in m_lsMDICaptionButtons)
                {
                    if (button.HitTest() == true)
                    {
                        m_bLeftDownHitButton = true;
                        break;
                    }
                }
            }

            if (m_bLeftDownHitButton == false)
            {
                // The modifier test matches Ctrl alone or Shift alone; Ctrl+Shift matches neither.
                // Either single key hands the press to the MDI parent as the start of a window
                // move, which OnMouseMove then continues.
                if ((Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift))
                {
                    TallaTorDockingManager.MDIParent.SaveStartInformation();
                    return;
                }
                else
                {
                    // Capturing the mouse keeps move and up events coming to this panel while the
                    // cursor leaves it during a drag.
                    CaptureMouse();

                    // Converting local (0,0) to screen coordinates and then into MDI frame
                    // coordinates gives the panel's top-left corner in the frame. The previous and
                    // the press cursor positions start out equal.
                    Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                    LeftButtonDownPanelPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                    PreCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
                    LeftButtonDownCursorPosAtMDIFrame = PreCursorPosAtMDIFrame;
                }
            }

        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            LeftButtonUp();
        }

        /// <summary>
        /// The capture is released first. If the docking manager reports a move in progress, the
        /// subclass finishes it. Reset then clears the drag origin so that later moves without a
        /// fresh press cannot start a drag.
        /// </summary>
        protected void LeftButtonUp()
        {
            ReleaseMouseCapture();

            if (TallaTorDockingManager.MovingControl == true)
            {
                this.FinishMovingPanel();
            }

            m_bLeftDownHitButton = false;
            Reset();

        }

        /// <summary>
        /// With Ctrl or Shift alone, the mouse acts on the whole MDI window. The hit result is
        /// reported as the caption area and, if the window can move, panel hit testing and panel
        /// dragging are skipped for this event.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetCursor();

            if ((Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift))
            {
                TallaTorDockingManager.MDIParent.HitResult = HitTestValues.HTCAPTION;

                if (TallaTorDockingManager.MDIParent.CanMove(e))
                {
                    TallaTorDockingManager.MDIParent.MovingWindow(e);
                    return;
                }
            }

            // HitTest updates LastHitButtonID, which drives button highlighting and tooltips. A
            // panel drag starts only after CanMove sees enough movement.
            HitTest(e);

            if (this.CanMove(e) == true)
            {
                MovingPanel(e);
            }
        }
        /// <summary>
        /// Clearing the initial-measure flag makes the next SetBoundsAtMDIFrameCoord arrange the
        /// panel instead of treating the bounds as unchanged. When oldParent is null the panel has
        /// just been attached, so the slide, expansion and hit state are reset to collapsed at step
        /// 0.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            TallaTorUtil.SetPassInitialMeasure(this, false);
            if (oldParent == null)
            {
                DestroyAnimationTimer();
                m_bExpanded = false;
                m_nAnimationStep = 0;
                m_bLeftDownHitButton = false;
                m_bHit = false;
            }
        }
        #endregion // Event handlers
        #region Mouse operation
        /// <summary>
        /// Empty here. OnMouseMove calls it on each move once CanMove returns true.
        /// </summary>
        virtual protected void MovingPanel(MouseEventArgs e)
        {

        }
        /// <summary>
        /// Empty here. LeftButtonUp calls it when the docking manager reports that a control is
        /// being moved.
        /// </summary>
        virtual protected void FinishMovingPanel()
        {

        }

        /// <summary>
        /// The checks run in order. A press that started on a button, or a running slide animation,
        /// blocks any move. The panel already chosen for a move continues without a threshold. No
        /// recorded press point, or a cursor over a caption button, also blocks. Otherwise the
        /// cursor must have moved at least 5 units on either axis with the button held. For
        /// example, a press at (100,40) with the cursor now at (103,45) gives dY 5 and returns
        /// true, while (104,44) returns false.
        /// </summary>
        public bool CanMove(MouseEventArgs e)
        {
            if ((m_bLeftDownHitButton == true) || (this.m_AnimationTimer != null))
                return false;

            if ((TallaTorDockingManager.MovingControl == true) && (TallaTorDockingManager.ForcedActiveControl == this))
                return true;

            Point ptStart = this.LeftButtonDownCursorPosAtMDIFrame;
            bool bIsPointInValid = TallaTor.MathUtil.MyUtil.IsPointInvalid(ptStart);

            if (bIsPointInValid == true)
                return false;

            Point pt;
            double dX;
            double dY;

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.HitTest() == true)
                {
                    return false;
                }
            }

            pt = TallaTorUtil.GetMousePosAtMDIFrame();
            dX = Math.Abs(pt.X - ptStart.X);
            dY = Math.Abs(pt.Y - ptStart.Y);

            if ((e.LeftButton == MouseButtonState.Pressed) && (bIsPointInValid == false))
            {
                if ((dX >= 5) || (dY >= 5))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// The checks run in priority order. A press on a button or a cursor away from the panel
        /// gives an arrow. The panel being moved gives a hand. A hovered caption button gives an
        /// arrow. Ctrl or Shift alone gives SizeAll to signal a window move. Any other case gives a
        /// hand, meaning the panel can be dragged.
        /// </summary>
        virtual public void SetCursor()      //Also modified the cursor when moving
        {
            if ((m_bLeftDownHitButton == true) || (Hit == false))
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            if ((TallaTorDockingManager.MovingControl == true) && (TallaTorDockingManager.ForcedActiveControl == this))
            {
                this.Cursor = Cursors.Hand;
                return;
            }

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.HitTest() == true)
                {
                    this.Cursor = Cursors.Arrow;
                    return;
                }
            }

            if ((Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift))
            {
                this.Cursor = Cursors.SizeAll;
                return;
            }

            this.Cursor = Cursors.Hand;
        }
        #endregion // Mouse operation

        /// <summary>
        /// Holds the last result of GetGeometry, which is applied as both Clip and VisualClip.
        /// </summary>
        protected Geometry m_Geometry = null;

        protected FlexExpanderButton m_Expander;
        private FlexToolTip m_ToolTip = null;
        /// <summary>
        /// Runs on a thread-pool thread. Its callback only queues work on the MDI parent's
        /// dispatcher.
        /// </summary>
        private Timer m_MouseHoverTimer = null;


        /// <summary>
        /// These start as NaN. OnInitialized and Reset then overwrite them through
        /// MyUtil.SetPointToInvalid, and CanMove treats an invalid press point as no drag.
        /// </summary>
        protected Point m_ptLeftButtonDownCursorPosAtMDIFrame = new Point(Double.NaN, Double.NaN);
        protected Point m_ptLeftButtonDownPanelPosAtMDIFrame = new Point(Double.NaN, Double.NaN);
        protected Point m_ptPreCursorPosAtMDIFrame = new Point(Double.NaN, Double.NaN);
        protected Point m_ptLocationAtMDIFrame = new Point(Double.NaN, Double.NaN);

        internal Point LeftButtonDownCursorPosAtMDIFrame { get { return m_ptLeftButtonDownCursorPosAtMDIFrame; } set { m_ptLeftButtonDownCursorPosAtMDIFrame = value; } }
        internal Point LeftButtonDownPanelPosAtMDIFrame { get { return m_ptLeftButtonDownPanelPosAtMDIFrame; } set { m_ptLeftButtonDownPanelPosAtMDIFrame = value; } }
        internal Point PreCursorPosAtMDIFrame { get { return m_ptPreCursorPosAtMDIFrame; } set { m_ptPreCursorPosAtMDIFrame = value; } }

        /// <summary>
        /// The top-left corner in MDI frame coordinates, written by SetBoundsAtMDIFrameCoord.
        /// Update keeps only the coordinate along the docked edge: Y for left and right, X for top
        /// and bottom.
        /// </summary>
        virtual public Point LocationAtMDIFrame
        {
            get
            {
                return this.m_ptLocationAtMDIFrame;
            }
            set
            {
                this.m_ptLocationAtMDIFrame = value;
            }
        }

        #region Hit Test
        /// <summary>
        /// The first caption button marked as hit decides the result. Only minimize, maximize, close
        /// and help report true. Any other hit button ends the search with false.
        /// </summary>
        internal virtual bool HitTestCaptionButtons(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            // The id is reset first, and it is written only just before returning true, so every
            // false result leaves it as CAPTION_BUTTON_NONE.
            nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.Hit == true)
                {
                    switch (button.ButtonID)
                    {
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE:
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE:
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE:
                        case CAPTION_BUTTONS_ID.HELP_BUTTON:
                            nHitButtonID = button.ButtonID;
                            return true;
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// A detached panel, or one with empty frame bounds, never reports a hit. Otherwise the
        /// point is tested against BoundsAtMDIFrame.
        /// </summary>
        virtual public bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect rect = this.BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return false;

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Checks the bounds before reading the live mouse position, then uses the same
        /// frame-coordinate test as the overload.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            Point mousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return this.HitTest(mousePosAtMDIFrame);
        }
        #endregion
        #region Geometry

        /// <summary>
        /// The base class returns null, which leaves the panel unclipped. Subclasses return their
        /// outline to clip to.
        /// </summary>
        protected virtual PathGeometry GetGeometry()
        {
            return null;
        }

        protected void UpdateClipRegion()
        {
            m_Geometry = this.GetGeometry();
            this.Clip = m_Geometry;
            this.VisualClip = m_Geometry;
        }
        #endregion
        /// <summary>
        /// In full view the panel is detached only when ShowSurfaceSlider is on. Leaving full view
        /// always collapses the expander and detaches the panel if it is attached.
        /// </summary>
        internal virtual void UpdateFullView(bool bFullView)
        {
            if (bFullView == true)
            {
                if ((this.Parent != null) && TallaTorDockingManager.ShowSurfaceSlider == true)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                }
            }
            else
            {
                if (this.Expander != null)
                    this.Expander.Expanded = false;

                if (this.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                }
            }
        }
       

        #region Animation
        public Rect Bounds
        {
            get
            {
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// HitTest uses this value, and SetBoundsAtMDIFrameCoord compares against it to skip
        /// arranges where nothing changed.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, this.DesignMode);
            }
        }


        /// <summary>
        /// Only one slide timer exists at a time. It first fires after m_nMaxAnimationTimeInterval
        /// (20 ms) and then repeats at that period.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TimerCallback tcbAnimationTimer = this.AnimationTimer_Elapsed;
            m_AnimationTimer = new Timer(tcbAnimationTimer);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// Stops and disposes the timer. At step 0 the panel is fully slid out, so it is detached,
        /// its hovered button is cleared and its tooltip is hidden. A panel that is still expanded
        /// with the mouse away starts the wait timer, which begins the fade after 500 ms.
        /// </summary>
        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            this.AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.AnimationTimer.Dispose();
            m_AnimationTimer = null;

            if (this.AnimationStep <= 0)
            {
                TallaTorUtil.DisConnectFromParent(this);
                this.LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;


                if (this.ToolTipControl != null)
                    this.ToolTipControl.Hide();
            }

            if (this.Expanded == true && this.Hit == false)
                CreateWaitTimer();
        }
        internal Timer AnimationTimer { get { return m_AnimationTimer; } }
        /// <summary>
        /// A new value is clamped to the range 0 to MaxAnimationSteps, and reaching either end
        /// stops the slide timer. Update then moves the panel, and raising
        /// m_bAnimationCycleExecuted lets the next timer tick queue another step. Setting the
        /// current value returns early without any of this.
        /// </summary>
        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                if (m_nAnimationStep == value)
                    return;

                m_nAnimationStep = value;
                if (m_nAnimationStep >= MaxAnimationSteps || m_nAnimationStep <= 0)
                {
                    if (m_nAnimationStep > MaxAnimationSteps)
                        m_nAnimationStep = MaxAnimationSteps;

                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;

                    DestroyAnimationTimer();
                }

                this.Update();
                m_bAnimationCycleExecuted = true;
            }
        }

        /// <summary>
        /// The callback runs on a thread-pool thread. The flag is cleared here and raised again
        /// only at the end of the AnimationStep setter, so at most one DoAnimation is queued at a
        /// time. Ticks that arrive while the UI thread is busy are dropped instead of piling up.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (this.AnimationTimer == null)
                return;

            if (m_bAnimationCycleExecuted == false)
            {
                return;
            }

            m_bAnimationCycleExecuted = false;
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                        new Action(delegate ()
                                        {
                                            DoAnimation(this);
                                        }));
        }

        /// <summary>
        /// While this is true, DoAnimation keeps stepping toward MaxAnimationSteps, which is the
        /// fully shown position.
        /// </summary>
        internal virtual bool Expanded
        {
            get
            {
                return m_bExpanded;
            }
            set
            {
                m_bExpanded = value;
            }
        }

        /// <summary>
        /// True while the mouse is over the panel. It is set by mouse entry and hit tests and
        /// cleared by Hide.
        /// </summary>
        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Hit is refreshed from the mouse position only while the left
        /// button is up, so during a drag the last value holds. Expansion, hover or DoNotHide moves
        /// both counters one step toward shown and opaque; otherwise both step back toward hidden
        /// and faded.
        /// </summary>
        internal static void DoAnimation(ExtendedPanel panel)
        {
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                panel.Hit = panel.HitTest();
            }

            if (panel.Expanded == true || panel.Hit == true || panel.DoNotHide == true)
            {            
                panel.OpacityAnimationStep = panel.OpacityAnimationStep + 1;
                panel.AnimationStep = panel.AnimationStep + 1;
            }
            else
            {
                panel.OpacityAnimationStep = panel.OpacityAnimationStep - 1;
                panel.AnimationStep = panel.AnimationStep - 1;
            }

        }

        /// <summary>
        /// Set from SystemManager at construction and again on each theme change. Update divides by
        /// the backing field directly.
        /// </summary>
        internal int MaxAnimationSteps
        {
            get
            {
                return m_nMaxAnimationSteps;
            }
            set
            {
                m_nMaxAnimationSteps = value;
            }
        }

        /// <summary>
        /// Returns the first button with the given id, or null when none matches.
        /// GetButtonToolTipText and the LastHitButtonID setter check for null.
        /// </summary>
        internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            MDICaptionButton button = this.m_lsMDICaptionButtons.Find(delegate (MDICaptionButton foundButton)
                                                               {
                                                                   return foundButton.ButtonID == nButtonID;
                                                               });
            return button;
        }
        /// <summary>
        /// Places the panel according to the slide step. For a left dock with Width 200, 10 steps
        /// and step 4, dRealWidth is 200/10*(10-4) = 120 and dLeft is -120, so 80 units show. Step
        /// 10 gives dLeft 0 (fully shown) and step 0 gives -200 (fully hidden). A right dock in a
        /// 1000-wide frame gives 1000-(200-120) = 920. Top and bottom work the same way with
        /// Height.
        /// </summary>
        internal void Update()
        {
            if (this.DesignMode)
                return;

            double dMDIFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            double dMDIFrameHeight = TallaTorDockingManager.MDIParent.MDIFrame.Height;

            // An MDI frame without an explicit Width or Height has NaN here, and in that case the
            // panel is not moved.
            if (double.IsNaN(dMDIFrameWidth) || double.IsNaN(dMDIFrameHeight))
                return;

            double dWidth = this.Width;
            double dHeight = this.Height;
            double dRealWidth = dWidth / (double)m_nMaxAnimationSteps * (double)(m_nMaxAnimationSteps - m_nAnimationStep);
            double dRealHeight = dHeight / (double)m_nMaxAnimationSteps * (double)(m_nMaxAnimationSteps - m_nAnimationStep);
            
            Point pt = new Point();
            
            switch (m_nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    pt.X = 0;
                    Point tmp = this.LocationAtMDIFrame;
                    pt.Y = tmp.Y;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    pt.X = dMDIFrameWidth;
                    Point tmp2 = this.LocationAtMDIFrame;
                    pt.Y = tmp2.Y;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    Point tmp3 = this.LocationAtMDIFrame;
                    pt.X = tmp3.X;
                    pt.Y = 0;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    pt.X = LocationAtMDIFrame.X;
                    pt.Y = dMDIFrameHeight;
                    break;
                // An UNDEFINED dock style has no edge to slide from, so the panel is left where it
                // is.
                default:
                    return;
            }

            double dLeft = pt.X;
            double dTop = pt.Y;

            switch (m_nDockStyle)
            {
                // Each clamp keeps the panel between fully hidden beyond its edge and fully shown
                // against it.
                case FLEX_DOCKING_ALIGN.LEFT:
                    dLeft = pt.X - dRealWidth;
                    if (dLeft > 0)
                    {
                        dLeft = 0;
                    }
                    else if (dLeft < -1 * this.Width)
                    {
                        dLeft = -1 * this.Width;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    dLeft = pt.X - (this.Width - dRealWidth);
                    if (dLeft < dMDIFrameWidth - this.Width)
                    {
                        dLeft = dMDIFrameWidth - this.Width;
                    }
                    else if (dLeft > dMDIFrameWidth)
                    {
                        dLeft = dMDIFrameWidth;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    dTop = pt.Y - dRealHeight;
                    if (dTop > 0)
                    {
                        dTop = 0;
                    }
                    else if (dTop < -1 * this.Height)
                    {
                        dTop = -1 * this.Height;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    dTop = pt.Y - (this.Height - dRealHeight);
                    if (dTop < dMDIFrameHeight - this.Height)
                    {
                        dTop = dMDIFrameHeight - this.Height;
                    }
                    else if (dTop > dMDIFrameHeight - 0)
                    {
                        dTop = dMDIFrameHeight - 0;       //Making the bottom pane be shown.
                    }
                    break;
            }

            //If not checked, exception will occur as "Width attribute is invalid" or
            //"Height attribute is invalid".
            if (dWidth < 0 || dHeight < 0) 
            {
                return; 
            }

            SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, dHeight));
        }

        /// <summary>
        /// The target top-left is converted to screen coordinates before the guards. Empty
        /// rectangles, NaN parts and a panel not ready for arrange are rejected.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            Point pt = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || 
                !TallaTorUtil.IsReadyForArrange(this))
            {
                return;
            }

            if (double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) ||
                 double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                 double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) ||
                 double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            // BoundsAtMDIFrame is the comparation source of the current location instead of LocationAtMDIFrame
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && 
                m_bSizeChanged == false &&
                TallaTorUtil.GetPassInitialMeasure(this) && 
                IsArrangeValid == true)
            {
                return;
            }

            // The frame location is stored before arranging, so that Update reads the new position
            // along the edge on its next step.
            LocationAtMDIFrame = new Point(rectNewBoundsAtMDIFrameCoord.TopLeft.X, rectNewBoundsAtMDIFrameCoord.TopLeft.Y);


            Visual parent = this.Parent as Visual;
            // Arrange works in the parent's coordinate space, so the screen point is converted
            // into the parent's coordinates.
            Point pt3 = TallaTorUtil.ConvertPointFromScreenCoord(parent, pt);

            // Here sets Width and Height property of ExtendedPanel just to utilize Arrange function
            this.Width = rectNewBoundsAtMDIFrameCoord.Width;
            // When Width and Height change, the size hooks raise m_bSizeChanged. The hiding
            // Arrange that follows clears it again, so a later call with the same rectangle is
            // skipped.
            this.Height = rectNewBoundsAtMDIFrameCoord.Height;
            this.Arrange(new Rect(pt3, rectNewBoundsAtMDIFrameCoord.Size));

        }
        #endregion
        internal FlexExpanderButton Expander
        {
            get { return this.m_Expander; }
        }

        /// <summary>
        /// The metadata override applies only to this type, but the sender is still checked before
        /// it is cast to ExtendedPanel.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if(!(sender is ExtendedPanel))
            {
                return;
            }
            ExtendedPanel extentedPanel = sender as ExtendedPanel;


            extentedPanel.WidthChangedEvent();
        }
        /// <summary>
        /// An override that does not call the base method leaves m_bSizeChanged false, so
        /// SetBoundsAtMDIFrameCoord can skip arranging after a width change.
        /// </summary>
        virtual protected void WidthChangedEvent()        //Define extended methods in subclass rather than overriding
        {
            m_bSizeChanged = true;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ExtendedPanel))
            {
                return;
            }

            ExtendedPanel extentedPanel = sender as ExtendedPanel;
            extentedPanel.HeightChangedEvent();
            
        }
        /// <summary>
        /// Same rule as the width hook: an override should call the base method or keep
        /// m_bSizeChanged raised.
        /// </summary>
        virtual protected void HeightChangedEvent()        //Define extended methods in subclass rather than overriding
        {
            m_bSizeChanged = true;

        }


        /// <summary>
        /// Forces a layout pass at the current bounds. Width and Height are pinned to those bounds
        /// for the Arrange and set back to NaN afterwards if they were unset. Setting them back
        /// raises m_bSizeChanged again after the Arrange has cleared it. Nothing happens while the
        /// MDI parent is closing outside the designer, or when the bounds are empty.
        /// </summary>
        internal void Refresh()
        {
            if ((DesignMode == false) && (TallaTorDockingManager.MDIParent.MDIClosing == true))
            {
                return;
            }

            Rect rect = Bounds;
            if (rect.IsEmpty)
            {
                return;
            }

            bool bWidthNaN = Double.IsNaN(this.Width);
            bool bHeightNaN = Double.IsNaN(this.Height);

            //forcing control layout.
            this.InvalidateMeasure();
            this.InvalidateArrange();

            this.Width = rect.Width;
            this.Height = rect.Height;

            Arrange(rect);

            if (bWidthNaN == true)
                this.Width = double.NaN;

            if (bHeightNaN == true)
                this.Height = double.NaN;
        }
        /// <summary>
        /// Empty here, for subclasses to override.
        /// </summary>
        virtual internal void UpdateExpander()
        {
        }
        virtual protected void HitTest(MouseEventArgs e)
        {
            // While the MDI parent is closing, a control is being moved or resized, or the left
            // button is held, LastHitButtonID keeps its last value, so highlights and tooltips
            // stay steady during drags.
            if (TallaTorDockingManager.MDIParent.MDIClosing || TallaTorDockingManager.MovingControl || TallaTorDockingManager.ResizingControl || this.LeftButtonDown)
            {
                return;
            }

            Point pt = e.GetPosition(this);
            CAPTION_BUTTONS_ID nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            // Minimize, maximize, close and help are skipped here, so they never get a hover
            // tooltip from this panel. If several buttons match, the last one in the list wins.
            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.HitTest(ptMousePosAtMDIFrame) == true)
                {
                    switch (button.ButtonID)
                    {
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE:
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE:
                        case CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE:
                        case CAPTION_BUTTONS_ID.HELP_BUTTON:
                            continue;
                    }
                    nHitButtonID = button.ButtonID;
                }
            }

            // Setting the property refreshes the affected buttons and either starts the hover
            // timer or hides the tooltip.
            LastHitButtonID = nHitButtonID;
        }
        /// <summary>
        /// Expander text depends on the docked side and the expander state; for example, a
        /// collapsed top panel gives "Show caption pane". An expander with an UNDEFINED dock falls
        /// through to the button's own text. A null result tells PopupToolTip to hide the tooltip.
        /// </summary>
        virtual public string GetButtonToolTipText(CAPTION_BUTTONS_ID nCaptionButtonID)
        {
            if (nCaptionButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_EXPANDER)
            {
                switch (m_nDockStyle)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        return (this.m_Expander.Expanded == false) ? "Show caption pane" : "Hide caption pane";
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        return (this.m_Expander.Expanded == false) ? "Show bottom pane" : "Hide bottom pane";
                    case FLEX_DOCKING_ALIGN.LEFT:
                        return (this.m_Expander.Expanded == false) ? "Show left pane" : "Hide left pane";
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        return (this.m_Expander.Expanded == false) ? "Show right pane" : "Hide right pane";
                }
            }
            MDICaptionButton button = GetCaptionButton(nCaptionButtonID);
            if (button != null)
            {
                return button.GetToolTipText();
            }
            return null;
        }
        #region Timer function
        /// <summary>
        /// The current position becomes the baseline that DetectMouseHover compares against. An
        /// existing timer is rescheduled instead of recreated, so each new hovered button restarts
        /// the countdown.
        /// </summary>
        private void CreateMouseHoverTimer(Int32 nPeriod)
        {
            this.m_ptPreviousMousePos = Mouse.GetPosition(this);


            if (this.m_MouseHoverTimer != null)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
            }
            else
            {

                TimerCallback tcbHover = this.MouseHoverTimer_Elapsed;
                m_MouseHoverTimer = new Timer(tcbHover);
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
            }

        }

        private void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null)
                return;

            this.m_MouseHoverTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;

        }
        /// <summary>
        /// Send is the highest dispatcher priority, so the hover check runs ahead of other queued
        /// UI work.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (this.m_MouseHoverTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                        new Action(delegate ()
                                        {
                                            DetectMouseHover(this);
                                        }));
        }
        internal static void DetectMouseHover(ExtendedPanel panel)
        {

            panel.DetectMouseHover();
        }
        /// <summary>
        /// A hover means the mouse did not move relative to the panel between two ticks. With a 500
        /// ms period, a baseline of (10,5) and a tick at (10,5) counts as a hover. A tick at (12,5)
        /// becomes the new baseline and the check waits another period.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point ptCur = Mouse.GetPosition(this);
            if (m_ptPreviousMousePos == ptCur)
            {
                MouseHover();
            }
            m_ptPreviousMousePos = ptCur;
        }

        /// <summary>
        /// Stopping the timer first makes each hover pop the tooltip at most once. A detached
        /// panel, no hovered button or a held left button shows nothing.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();

            if (Parent == null)
            {
                return;
            }
            if ((LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)  && (Mouse.LeftButton != MouseButtonState.Pressed))
            {
                PopupToolTip();
            }
        }
        #endregion
        #region ToolTip

        /// <summary>
        /// Shows the tooltip at the mouse position when the text changed or the tooltip has no
        /// parent. If the same text is already shown, it only cancels any pending hide so the
        /// tooltip stays open.
        /// </summary>
        protected void PopupToolTip()
        {
            string strText = GetButtonToolTipText(LastHitButtonID);
            if (strText == null)
            {
                ToolTipControl.Hide();
                return;
            }
            

            if ((ToolTipControl.ToolTipText != strText) || (ToolTipControl.Parent == null))
            {
                Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

                ToolTipControl.Show(strText, ptMousePosAtMDIFrame);
            }
            else
            {
                ToolTipControl.StopHiding();
            }

        }
        #endregion 
        /// <summary>
        /// On change, both the old and the new button are refreshed so their hover appearance
        /// updates. A new button starts the hover timer: 50 ms if a tooltip is already attached,
        /// for quick switching between buttons, and 500 ms otherwise. Clearing to
        /// CAPTION_BUTTON_NONE hides the tooltip.
        /// </summary>
        internal CAPTION_BUTTONS_ID LastHitButtonID
        {
            get
            {
                return this.m_nLastHitButtonID;
            }
            set
            {
                if (this.m_nLastHitButtonID == value)
                    return;

                // Read before assignment, so this still holds the old id.
                CAPTION_BUTTONS_ID nOldLastHitButtonID = LastHitButtonID;
                m_nLastHitButtonID = value;

                if (nOldLastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                {
                    MDICaptionButton button = GetCaptionButton(nOldLastHitButtonID);
                    if (button != null)
                        button.Refresh();
                }

                if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                {
                    MDICaptionButton button = GetCaptionButton(LastHitButtonID);
                    if (button != null)
                        button.Refresh();

                    if (this.ToolTipControl.Parent != null)
                    {
                        CreateMouseHoverTimer(this.m_nChangeToolTipTimerInterval);
                    }
                    else
                    {
                        CreateMouseHoverTimer(this.m_nHoverTimerInterval);
                    }
                }
                else
                {
                    this.ToolTipControl.Hide();
                }
            }
        }

        /// <summary>
        /// Null in the designer, because OnInitialized creates it only outside design mode.
        /// </summary>
        [Browsable(false)]
        protected FlexToolTip ToolTipControl
        {
            get
            {
                return this.m_ToolTip;
            }
            set
            {
                m_ToolTip = value;
            }
        }
        /// <summary>
        /// Reads the live mouse state, not the state carried by an event.
        /// </summary>
        internal bool LeftButtonDown
        {
            get
            {
                return Mouse.LeftButton == MouseButtonState.Pressed;
            }
        }
        #region Opacity animation
        /// <summary>
        /// Uses the same 20 ms period as the slide timer. Only one fade timer exists at a time.
        /// </summary>
        internal void CreateOpacityAnimationTimer()
        {
            if (m_OpacityAnimationTimer != null)
                return;

            TimerCallback tcbOpacity = this.OpacityAnimationTimer_Elapsed;
            m_OpacityAnimationTimer = new Timer(tcbOpacity);
            m_OpacityAnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        internal void DestroyOpacityAnimationTimer()
        {
            if (m_OpacityAnimationTimer == null)
                return;

            this.OpacityAnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.OpacityAnimationTimer.Dispose();
            m_OpacityAnimationTimer = null;
        }

        internal Timer OpacityAnimationTimer { get { return m_OpacityAnimationTimer; } }

        /// <summary>
        /// Both values are in milliseconds: a first hover waits 500 ms, and switching between
        /// buttons while a tooltip is open waits 50 ms.
        /// </summary>
        private Int32 m_nHoverTimerInterval = 500;
        private Int32 m_nChangeToolTipTimerInterval = 50;

        /// <summary>
        /// A new value is clamped to the range 0 to m_nOpacityMaxAnimationSteps, and either end
        /// stops the fade timer. Every real change recomputes Opacity. Unlike the slide step, no
        /// flag limits how many fade ticks can be queued.
        /// </summary>
        internal int OpacityAnimationStep
        {
            get
            {
                return m_nOpacityAnimationStep;
            }
            set
            {
                if (m_nOpacityAnimationStep == value)
                    return;

                m_nOpacityAnimationStep = value;

                if (m_nOpacityAnimationStep >= m_nOpacityMaxAnimationSteps ||
                    m_nOpacityAnimationStep <= 0)
                {
                    if (m_nOpacityAnimationStep > m_nOpacityMaxAnimationSteps)
                        m_nOpacityAnimationStep = m_nOpacityMaxAnimationSteps;

                    if (m_nOpacityAnimationStep < 0)
                        this.m_nOpacityAnimationStep = 0;

                    DestroyOpacityAnimationTimer();
                }
                UpdateOpacity();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and queues the step at Input priority on the MDI parent's
        /// dispatcher.
        /// </summary>
        protected void OpacityAnimationTimer_Elapsed(object sender)
        {
            if (this.OpacityAnimationTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                                        new Action(delegate ()
                                        {
                                            DoOpacityAnimation(this);
                                        }));
        }

        /// <summary>
        /// Sets the fade direction: true brightens, false dims. Mouse entry sets it and Hide clears
        /// it.
        /// </summary>
        protected bool MouseMouseInsideShape
        {
            get
            {
                return m_bMouseInsideShape;
            }
            set
            {
                m_bMouseInsideShape = value;
            }
        }

        internal static void DoOpacityAnimation(ExtendedPanel panel)
        {
            if (panel.MouseMouseInsideShape == true)
            {
                panel.OpacityAnimationStep = panel.OpacityAnimationStep + 1;
            }
            else
            {
                panel.OpacityAnimationStep = panel.OpacityAnimationStep - 1;
            }
        }

        internal int MaxOpacityAnimationSteps
        {
            get
            {
                return m_nOpacityMaxAnimationSteps;
            }
            set
            {
                m_nOpacityMaxAnimationSteps = value;
            }
        }

        /// <summary>
        /// Maps the step linearly onto the opacity range. With 10 steps, step 0 gives 0.33, step 5
        /// gives 0.33+0.5*0.67 = 0.665, and step 10 gives 1.
        /// </summary>
        private void UpdateOpacity()
        {
            if (DesignMode)
                return;

            double dRatio = (double)this.OpacityAnimationStep / (double)this.MaxOpacityAnimationSteps;

            this.Opacity = m_dMinOpacity + dRatio * (m_dMaxOpacity - m_dMinOpacity);
        }

        /// <summary>
        /// While set, leaving the panel does not hide it, and DoAnimation keeps stepping toward
        /// shown.
        /// </summary>
        internal bool DoNotHide { get; set; }
        #endregion
        /////////////////////////////////
        internal void CreateWaitTimer()
        {
            // The timer is created once and first fires after 500 ms. Its callback disposes it on
            // that first tick, so it acts as a single delay before the fade starts.
            if (m_WaitTimer != null)
                return;

            TimerCallback tcbWait = this.WaitTimer_Elapsed;
            m_WaitTimer = new Timer(tcbWait);
            m_WaitTimer.Change(500, 500);
        }

        protected void WaitTimer_Elapsed(object sender)
        {
            if (this.m_WaitTimer == null)
                return;

            this.m_WaitTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.m_WaitTimer.Dispose();
            m_WaitTimer = null;

            // The fade direction comes from MouseMouseInsideShape. After DestroyAnimationTimer,
            // the mouse is away, so the panel dims.
            CreateOpacityAnimationTimer();
        }

        /// <summary>
        /// The constructor adds the expander here. Cursor choice, drag blocking, hit testing and
        /// tooltip lookup all walk this list.
        /// </summary>
        protected List<MDICaptionButton> m_lsMDICaptionButtons = new List<MDICaptionButton>();
        protected CAPTION_BUTTONS_ID m_nLastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;


        //Animation SubSystem
        private Timer m_AnimationTimer = null;
        /// <summary>
        /// Read once at construction and reloaded by the theme handler.
        /// </summary>
        private Int32 m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// The period in milliseconds for both the slide and the fade timers. For example, a full
        /// fade of 10 steps takes at least 200 ms.
        /// </summary>
        private Int32 m_nMaxAnimationTimeInterval = 20;
        private int m_nAnimationStep = 0;

        /// <summary>
        /// Remains UNDEFINED until a subclass sets it. With UNDEFINED, Update does not move the
        /// panel and the theme handler leaves Background unchanged.
        /// </summary>
        protected FLEX_DOCKING_ALIGN m_nDockStyle = FLEX_DOCKING_ALIGN.UNDEFINED;
        /// <summary>
        /// Starts true so the first slide tick can queue a step.
        /// </summary>
        private Boolean m_bAnimationCycleExecuted = true;

        //Opacity Animation subsystem
        private Int32 m_nOpacityMaxAnimationSteps = 10;

        /// <summary>
        /// The fade runs between these two opacities. The panel starts at the minimum in
        /// OnInitialized.
        /// </summary>
        private Double m_dMaxOpacity = 1;
        private Double m_dMinOpacity = 0.33;

        /// <summary>
        /// The baseline for hover detection, replaced each time the hover timer is created and on
        /// each hover check.
        /// </summary>
        private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);

        /// <summary>
        /// True when the current press started on a caption button or the system button. It blocks
        /// dragging and forces the arrow cursor.
        /// </summary>
        protected bool m_bLeftDownHitButton = false;
        protected bool m_bExpanded = false;
        protected bool m_bHit = false;

        /// <summary>
        /// Raised by the size hooks and cleared by Arrange. While raised, SetBoundsAtMDIFrameCoord
        /// always arranges.
        /// </summary>
        private bool m_bSizeChanged = false;
        private Timer m_OpacityAnimationTimer = null;
        private int m_nOpacityAnimationStep = 0;
        private bool m_bMouseInsideShape = false;

        /// <summary>
        /// Created by DestroyAnimationTimer and disposed by its own first tick.
        /// </summary>
        private Timer m_WaitTimer = null;
    }

    #endregion
}
