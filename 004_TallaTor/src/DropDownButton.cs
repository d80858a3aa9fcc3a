/*
 * Implements a small WPF panel drawn as an arrow button that shows hover and pressed states and
 * raises Click when the left button is pressed. Setting Hit starts a System.Threading.Timer whose
 * ticks are sent to the MDI parent's dispatcher; each tick moves AnimationStep up while hovered
 * and down otherwise. Each accepted step rebuilds a gradient brush whose alpha follows the step,
 * and then Refresh re-arranges and redraws. Bounds can be set in parent coordinates with
 * SetBounds, or in MDI-frame coordinates with SetBoundsAtMDIFrameCoord, which converts through
 * screen coordinates. Width and Height change callbacks set m_bSizeChanged, and Arrange clears it;
 * while it is set, SetBounds calls arrange even when the rectangle is unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;

namespace TallaTor
{
    /// <summary>
    /// Kept out of designer toolboxes.
    /// </summary>
    [ToolboxItem(false)]
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
	public class DropDownButton : Panel
	{
        /// <summary>
        /// Raised from OnMouseLeftButtonDown, so handlers run on press rather than on release.
        /// </summary>
        public event ClickEventhandler Click;
		/// <summary>
		/// Backing value for Hit; the getter can still report true while this is false, when a
		/// parent split button has a visible submenu.
		/// </summary>
		private bool m_bHit;
        private bool m_bLeftDown;
		/// <summary>
		/// Set by the Width/Height change callbacks and cleared by Arrange; while true, SetBounds
		/// and SetBoundsAtMDIFrameCoord do not take their early return.
		/// </summary>
		private bool m_bSizeChanged = false;
        /// <summary>
        /// The hover colors last passed to AnimateHitItem; CreateBackgroundForAnimatedItem keeps
        /// their RGB and replaces the alpha with the current step's opacity.
        /// </summary>
        private System.Windows.Media.Color m_clrHitItemBegin = System.Windows.Media.Colors.Transparent;
        private System.Windows.Media.Color m_clrHitItemEnd = System.Windows.Media.Colors.Transparent;
        private System.Windows.Media.Color m_clrHitItemMiddle = System.Windows.Media.Colors.Transparent;
        /// <summary>
        /// Gradient axis for the animated brush, NaN until AnimateHitItem stores one.
        /// </summary>
        private System.Windows.Point m_ptStartPoint = new System.Windows.Point(double.NaN, double.NaN);
        private System.Windows.Point m_ptEndPoint = new System.Windows.Point(double.NaN, double.NaN);
        /// <summary>
        /// Null whenever no animation is running; CreateAnimationTimer starts a timer only when
        /// this is null.
        /// </summary>
        private System.Threading.Timer m_AnimationTimer = null;
        /// <summary>
        /// The AnimationStep setter clamps this to the range 0 to m_nMaxAnimationSteps.
        /// </summary>
        private int m_nAnimationStep = 0;
        /// <summary>
        /// At this step the animated brush reaches full alpha (255).
        /// </summary>
        private int m_nMaxAnimationSteps = 30;

        /// <summary>
        /// Last rectangle passed to Arrange; Empty until the first arrange.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
        /// <summary>
        /// Null at step 0, and OnRender then draws nothing for the hover state.
        /// </summary>
        private Brush m_brsAnimatedBrush = null;

		public DropDownButton()
		{
			Focusable = true;
			IsEnabled = true;
			Opacity = 1;
            // A transparent background, unlike a null one, makes the whole panel hit-testable, so
            // mouse enter, leave and click events arrive over empty areas too.
            this.Background = new SolidColorBrush(Colors.Transparent);
		}

        static DropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));

            // The change callback marks the size as changed so the next bounds update re-arranges.
            WidthProperty.OverrideMetadata(typeof(DropDownButton), 
                new FrameworkPropertyMetadata(WidthChangedEvent));

            HeightProperty.OverrideMetadata(typeof(DropDownButton), 
                new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Expects a point in MDI-frame coordinates and returns false when there is no parent or
        /// the frame bounds are empty.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null)
                return false;

            Rect rectBounds = this.BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
                return false;

            return rectBounds.Contains(ptMousePosAtMDIFrame);
        }

        public virtual bool HitTest()
        {
            if (TallaTorUtil.IsBoundsValid(this) == false)
                return false;

            // In design mode the frame coordinates are not used; the mouse is tested against the
            // local rectangle from Width and Height.
            if (this.DesignMode)
            {
                Point ptMousePosAtDockableButton = Mouse.GetPosition(this);
                Rect rectBoundsAtMDIFrame = new Rect(0, 0, this.Width, this.Height);

                return rectBoundsAtMDIFrame.Contains(ptMousePosAtDockableButton);
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return this.HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Converts the local origin to screen coordinates and then into the MDI frame; returns a
        /// NaN point when the bounds are not valid.
        /// </summary>
        public Point LocationAtMDIFrame
        {
            get
            {
                if (TallaTorUtil.IsBoundsValid(this) == false)
                    return new Point(double.NaN, double.NaN);

                Point ptLocationAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));

                Point ptLocationAtMDIFrame =
                    TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptLocationAtScreen);

                return ptLocationAtMDIFrame;
            }

            set
            {
                if (Parent == null || !(Parent is Visual))
                    return;

                // NaN never compares equal, so a NaN current location never takes this early
                // return.
                if (LocationAtMDIFrame == value)
                    return;

                Point ptLocationAtMDIFrame = value;

                // Moves the button only; its current Width and Height are kept.
                this.SetBoundsAtMDIFrameCoord(new Rect(ptLocationAtMDIFrame, new Size(this.Width, this.Height)));
            }
        }

		/// <summary>
		/// This hides UIElement.Arrange rather than overriding it, so it runs only when called
		/// through a DropDownButton reference. Clearing m_bSizeChanged marks a pending size change
		/// as applied.
		/// </summary>
		public void Arrange(Rect finalRect)
		{
			m_bSizeChanged = false;

			// The last arranged rectangle is kept because Bounds returns it in design mode when
			// the parent is not a TallaTor type.
			m_rectBounds = finalRect;
			base.Arrange(finalRect);
		}

        public Rect Bounds
        {
            get
            {
                // A designer host parent is not a TallaTor type, so the stored rectangle stands in
                // for the utility's bounds lookup.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                    return m_rectBounds;

                return TallaTorUtil.GetBounds(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }

        /// <summary>
        /// Takes a rectangle in parent coordinates. It returns without effect for empty or NaN
        /// input, for a parent that is missing or not a Visual, and when the element is not ready
        /// for arrange.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (rectBounds.IsEmpty)
                return;

            if (Parent == null || !(Parent is Visual))
                return;

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) ||
                double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;

            // Skips the work only when nothing would change: same rectangle, no pending size
            // change, initial measure passed and arrange still valid.
            if ((this.Bounds == rectBounds) && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return;

            // Width and Height are set before Arrange so the explicit size matches the arranged
            // rectangle.
            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            this.Arrange(rectBounds);
        }

        #region 바운딩
        /// <summary>
        /// Moves the button from MDI-frame coordinates to parent coordinates through the screen
        /// (frame to screen to parent), keeping the requested size.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
                return;

            if (Parent == null || !(Parent is Visual))
                return;

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
                return;

            if (this.BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return;

            Point topLeftAtScreen = rectNewBoundsAtMDIFrameCoord.TopLeft;

            // In design mode there is no MDI frame to convert from, so the given top-left is used
            // as a screen point directly.
            if (!DesignMode)
            {
                topLeftAtScreen = TallaTorUtil.ConvertPointToScreenCoord(
					TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }

            Visual visualParent = this.Parent as Visual;
            Point newTopLeft = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, topLeftAtScreen);

            this.Width = rectNewBoundsAtMDIFrameCoord.Width;
            this.Height = rectNewBoundsAtMDIFrameCoord.Height;

            // Only the top-left is translated; the size is the requested one.
            this.Arrange(new Rect(newTopLeft, rectNewBoundsAtMDIFrameCoord.Size));
        }
        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
			// Nothing is drawn while Width or Height is NaN, that is, while no explicit size is
			// set.
			if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return;

            base.OnRender(drawingContext);

            Rect rectBorder = new Rect(0, 0, this.Width, this.Height);

            // Background priority: disabled gray, then the pressed gradient, then the animated
            // hover brush, then the hover brush while a combo box parent is hovered or focused.
            // The arrow symbol is drawn over every case.
            if (!IsEnabled)
            {
                drawingContext.DrawRectangle(
                    new SolidColorBrush(Colors.DarkGray),
                    null,
                    rectBorder);
            }
            else if (this.LeftDown)
            {
                LinearGradientBrush brush = new LinearGradientBrush();
                Color clrBeginItem = Colors.Gold;
                Color clrEndItem = Colors.Goldenrod;
                Color clrMiddleItem = Colors.LightGoldenrodYellow;

                brush.StartPoint = new Point(0.5, 0);
                brush.EndPoint = new Point(0.5, 1);
                brush.GradientStops.Add(new GradientStop(clrBeginItem, 0.0));
                brush.GradientStops.Add(new GradientStop(clrMiddleItem, 0.5));
                brush.GradientStops.Add(new GradientStop(clrEndItem, 1.0));

                Rect rectBackground = rectBorder;
                // Leaves a 1-pixel margin; a 16x16 button fills (1,1,14,14).
                rectBackground.Inflate(-1, -1);

                // Then draw rectangle.
                drawingContext.DrawRectangle(
                    brush,
                    null,
                    rectBackground);
            }
			else if (Hit)
                drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rectBorder);
            else if (this.Parent != null && this.Parent is ComboBoxTextBox)
            {
                ComboBoxTextBox ctxt = this.Parent as ComboBoxTextBox;
                if (ctxt.Hit || ctxt.IsFocused)
                    drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rectBorder);
            }

            DrawSymbol(drawingContext, rectBorder);
        }

        /// <summary>
        /// Draws a filled triangle centred in the border with a half-size of 3, shrunk to 2 while
        /// pressed. For a 16x16 horizontal button the vertices are (8,11), (5,5) and (11,5),
        /// pointing down. The vertical one uses (11,11), (11,5) and (5,8), pointing left.
        /// </summary>
        protected virtual void DrawSymbol(DrawingContext drawingContext, Rect rectBorder)
        {
            double nSymbolOffset = 3;

            if (LeftDown)
                nSymbolOffset -= 1;

            LinearGradientBrush brush = new LinearGradientBrush();
			Color clrStart = Colors.Thistle;
			Color clrEnd = Colors.Black;
            // The gradient runs from Thistle at the bottom-right to Black at the top-left and
            // serves as both fill and 1-pixel outline.
            brush.StartPoint = new Point(1, 1);
            brush.EndPoint = new Point(0, 0);
            brush.GradientStops.Add(new GradientStop(clrStart, 0.0));
            brush.GradientStops.Add(new GradientStop(clrEnd, 1.0));

            Pen pen = new Pen(brush, 1);

            Point[] ptVertexes = new Point[3];

            if (AlignVertical)
            {
                Point a1 = new Point(rectBorder.Width / 2 + nSymbolOffset, rectBorder.Height / 2 + nSymbolOffset);
                Point a2 = new Point(rectBorder.Width / 2 + nSymbolOffset, rectBorder.Height / 2 - nSymbolOffset);
                Point a3 = new Point(rectBorder.Width / 2 - nSymbolOffset, rectBorder.Height / 2);

                ptVertexes[0] = a1;
                ptVertexes[1] = a2;
                ptVertexes[2] = a3;
            }
            else
            {
                Point a1 = new Point(rectBorder.Width / 2, rectBorder.Height / 2 + nSymbolOffset);
                Point a2 = new Point(rectBorder.Width / 2 - nSymbolOffset, rectBorder.Height / 2 - nSymbolOffset);
                Point a3 = new Point(rectBorder.Width / 2 + nSymbolOffset, rectBorder.Height / 2 - nSymbolOffset);

                ptVertexes[0] = a1;
                ptVertexes[1] = a2;
                ptVertexes[2] = a3;
            }

            PathGeometry pathGeometry = TallaTorUtil.GetPolygonGeometry(ptVertexes);

            Geometry geometry = pathGeometry;
            drawingContext.DrawGeometry(brush, pen, geometry);
        }

        public bool Hit
        {
            get
            {
                // An open submenu on the parent split button keeps the hover look on, whatever the
                // mouse does.
                if (this.Parent is FlexToolBarSplitButton)
                {
                    FlexToolBarSplitButton splitButton = this.Parent as FlexToolBarSplitButton;
                    if (splitButton.VisibleSubMenu != null)
                        return true;
                }
            
                return m_bHit;
            }

            set
            {
                // Repeated assignments of the same value do not restart the animation or refresh
                // the parent.
                if (m_bHit == value)
                    return;

                m_bHit = value;

                if (this.Parent is FlexToolBarSplitButton)
                {
                    FlexToolBarSplitButton splitButton = this.Parent as FlexToolBarSplitButton;
                    splitButton.Refresh();
                }

				// AnimateHitItem only makes sure a timer is running; each tick reads Hit to decide
				// whether the brush fades in or out.
				if (!DesignMode)
					AnimateHitItem();
            }
        }

        internal bool LeftDown
        {
            get
            {
                // While the combo box parent's drop-down list is open, the button is drawn pressed
                // regardless of the mouse.
                if (Parent != null && Parent is ComboBoxTextBox)
                {
                    ComboBoxTextBox ctxt = Parent as ComboBoxTextBox;
                    if (ctxt.IsDropDownListVisible)
                        return true;
                }

                return m_bLeftDown;
            }

            set { m_bLeftDown = value; }
        }

		#region Event handler
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Resets state on reparenting so no hover or pressed look is carried over. Setting Hit
            // from true to false also starts the fade-out outside design mode.
            this.Hit = false;
            this.LeftDown = false;
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            ReleaseMouseCapture();

            // Setting Hit starts the fade-in timer; the redraw below is skipped while the left
            // button is held.
            Hit = true;

            if (Mouse.LeftButton == MouseButtonState.Released)
                Refresh();

			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			ReleaseMouseCapture();

            // Both flags are cleared here, so the pressed look ends when the pointer leaves, even
            // before the button is released.
            LeftDown = false;
			Hit = false;

			Refresh();

			base.OnMouseLeave(e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
            // Capture routes the matching button-up to this element; it is released in the up and
            // leave handlers.
            CaptureMouse();

            LeftDown = true;

            Refresh();

			// Click is raised after the pressed look has been refreshed.
			if (LeftDown)
                HookupEvent();

			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
            ReleaseMouseCapture();

			LeftDown = false;

			Refresh();

			base.OnMouseLeftButtonUp(e);
		}
		#endregion

        /// <summary>
        /// Forces re-measure, redraw and arrange at the current Bounds. It returns early while the
        /// MDI parent is closing (outside design mode), when the parent itself has no parent, or
        /// when Bounds is empty.
        /// </summary>
        internal void Refresh()
        {
            if (!DesignMode)
            {
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                    return;
            }

            if (this.Parent is FrameworkElement)
            {
                FrameworkElement parent = this.Parent as FrameworkElement;
                if (parent.Parent == null)
                    return;
            }

            Rect rectBoundsAtMDIFrame = this.Bounds;
            if (rectBoundsAtMDIFrame.IsEmpty) return;

            bool bWidthUnset = double.IsNaN(this.Width);
            bool bHeightUnset = double.IsNaN(this.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();
            // Width and Height are set to the bounds' size so Arrange gets a concrete size; a NaN
            // value is restored afterwards. Restoring NaN fires the change callback again, which
            // leaves m_bSizeChanged set after the arrange.
            this.Width = rectBoundsAtMDIFrame.Width;
            this.Height = rectBoundsAtMDIFrame.Height;

            this.Arrange(rectBoundsAtMDIFrame);

            if (bWidthUnset)
                this.Width = double.NaN;

            if (bHeightUnset)
                this.Height = double.NaN;
        }

        private void HookupEvent()
        {
            // With no subscribers nothing is raised; handlers receive a fresh, empty EventArgs.
            if (this.Click != null)
            {
                EventArgs e = new EventArgs();
                this.Click(this, e);
            }
        }

		[Browsable(false)]
		public bool AlignVertical
		{
            get
            {
                // Always horizontal in design mode; otherwise vertical only when the parent is a
                // split button that is aligned vertically.
                if (DesignMode)
                    return false;

                bool bVertical = false;

                if (Parent is FlexToolBarSplitButton)
                {
                    FlexToolBarSplitButton splitButton = Parent as FlexToolBarSplitButton;
					bVertical = !DesignMode && splitButton.AlignVertical;
                }

                return bVertical;
            }
		}

        /// <summary>
        /// Uses the same gold colors and top-to-bottom axis as the pressed look.
        /// </summary>
        internal virtual void AnimateHitItem()
        {
            Point ptBegin = new Point(0.5, 0);
            Point ptEnd = new Point(0.5, 1);

            AnimateHitItem(
                Colors.Gold,
                Colors.LightGoldenrodYellow,
                Colors.Goldenrod,
                ptBegin,
                ptEnd
            );
        }

        /// <summary>
        /// Does nothing when disabled. If a timer is already running, only the stored colors and
        /// axis change, and the running animation continues from its current step.
        /// </summary>
        internal void AnimateHitItem(Color clrBegin, Color clrMiddle, Color clrEnd, Point ptStart, Point ptEnd)
        {
            if (!IsEnabled)
                return;

            m_clrHitItemBegin = clrBegin;
            m_clrHitItemMiddle = clrMiddle;
            m_clrHitItemEnd = clrEnd;
            m_ptStartPoint = ptStart;
            m_ptEndPoint = ptEnd;

            CreateAnimationTimer();
        }

        /// <summary>
        /// Creates a periodic timer whose first tick comes one interval after creation, using the
        /// interval from SystemManager.FlexParameters.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            System.Threading.TimerCallback delegateTimerCallback
                = new System.Threading.TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(delegateTimerCallback);
            m_AnimationTimer.Change(SystemManager.FlexParameters.RefreshingAnimationInterval,
                SystemManager.FlexParameters.RefreshingAnimationInterval);
        }

        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            // The timer is stopped before disposal; clearing the field lets CreateAnimationTimer
            // start a new one.
            m_AnimationTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the step change is posted to the MDI parent's
        /// dispatcher at Background priority, where the element and its brushes can be touched.
        /// </summary>
        internal void AnimationTimer_Elapsed(Object sender)
        {
            if (m_AnimationTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => DoAnimation(this)));
        }

        /// <summary>
        /// Steps toward full color while hovered and toward none otherwise; a tick that moves past
        /// either end stops the timer.
        /// </summary>
        internal static void DoAnimation(DropDownButton button)
        {
            if (button.Hit)
                button.AnimationStep++;
            else
                button.AnimationStep--;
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

                // Leaving the range stops the timer and clamps the step without rebuilding the
                // brush. At step 30 while hovered, the next tick tries 31, stops the timer and
                // keeps step 30. When fading out, step 0 gives a null brush, and the tick that
                // tries -1 clamps the step to 0 and stops.
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();

                    if (m_nAnimationStep > m_nMaxAnimationSteps) m_nAnimationStep = m_nMaxAnimationSteps;
                    if (m_nAnimationStep < 0) m_nAnimationStep = 0;

                    return;
                }

                CreateBackgroundForAnimatedItem();
            }
        }

        internal void CreateBackgroundForAnimatedItem()
        {
            // Integer division maps the step to alpha. Step 1 gives 8, step 15 gives 127 and step
            // 30 gives 255; step 0 gives 0, which clears the brush.
            int nOpacity = (m_nAnimationStep * 255) / m_nMaxAnimationSteps;
            if (nOpacity <= 0)
                m_brsAnimatedBrush = null;
            else
            {
                LinearGradientBrush brush = new LinearGradientBrush();

                Color clrBeginItem = Color.FromArgb((byte)nOpacity, m_clrHitItemBegin.R, m_clrHitItemBegin.G, m_clrHitItemBegin.B);
                Color clrEndItem = Color.FromArgb((byte)nOpacity, m_clrHitItemEnd.R, m_clrHitItemEnd.G, m_clrHitItemEnd.B);
                Color clrMiddleItem = Color.FromArgb((byte)nOpacity, m_clrHitItemMiddle.R, m_clrHitItemMiddle.G, m_clrHitItemMiddle.B);

                brush.StartPoint = m_ptStartPoint;
                brush.EndPoint = m_ptEndPoint;
                brush.GradientStops.Add(new GradientStop(clrBeginItem, 0.0));
                brush.GradientStops.Add(new GradientStop(clrMiddleItem, 0.5));
                brush.GradientStops.Add(new GradientStop(clrEndItem, 1.0));

                m_brsAnimatedBrush = brush;
            }

            Refresh();
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Forwards the static metadata callback to the instance's overridable handler.
            if (!(sender is DropDownButton)) return;

            DropDownButton caption = sender as DropDownButton;
            caption.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            // In design mode the stored rectangle's width follows the new Width, so Bounds reports
            // the changed size before the next Arrange.
            m_bSizeChanged = true;
            
            if (DesignMode && !m_rectBounds.IsEmpty && !double.IsNaN(this.Width))
                m_rectBounds.Width = this.Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DropDownButton)) return;

            DropDownButton caption = sender as DropDownButton;
            caption.HeightChangedEvent();
        }

        /// <summary>
        /// Same as the width handler, applied to Height and the stored rectangle's height.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
            
            if (DesignMode && !m_rectBounds.IsEmpty && !double.IsNaN(this.Height))
                m_rectBounds.Height = this.Height;
        }
	}
}
