/*
 * Draws and animates a translucent drop-position marker while an item is dragged: two arrows
 * pointing at a thin bar, plus a thick frame in replace mode. Setting the symbol's height, width,
 * rotation, center or type makes UpdateBounds rebuild the arrow and bar shapes. The first
 * placement jumps straight to the target; later moves go through a thread-pool timer whose ticks
 * are marshalled to the dispatcher and step the bounds from the current rectangle to the target.
 * All positions are kept in MDI-frame coordinates and converted through screen coordinates into
 * the parent panel's coordinates before Arrange. The DragOverButton property separately opens and
 * closes the drop-down menus or ribbon panels under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace TallaTor
{
    /// <summary>
    /// Shows the insertion position symbol while dragging an item.
    /// </summary>
    internal class InsertedItemSymbolControl : Panel
    {
        private Timer m_AnimationTimer;                    // Timer based symbol animation
        private int m_nAnimationStep;                        // The current animation step
        /// <summary>
        /// Read once here and again in Resource_ThemeChanged; UpdateAnimationBounds divides the
        /// current step by it.
        /// </summary>
        private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;       // Max number of steps in the symbol animation
        /// <summary>
        /// Milliseconds, used as both the due time and the period of the timer.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;    // Max time interval between animation updates

        private Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty;      // The start bounds for the symbol animation
        private Rect m_rectTargetBoundsAtMDIFrame = Rect.Empty;      // The end bounds for the symbol animation

        /// <summary>
        /// Shapes are in the control's own coordinates; UpdateBounds rebuilds them and OnRender
        /// draws them.
        /// </summary>
        private Rect m_MiddleLine = Rect.Empty;
        private GeometryGroup m_LeftArrow;
        private GeometryGroup m_RightArrow;

        /// <summary>
        /// NaN until a caller sets it, and UpdateBounds does nothing while it is NaN, so nothing is
        /// placed before a height is known.
        /// </summary>
        private double m_dSymbolHeight = double.NaN;
        private double m_dSymbolWidth = SystemManager.FlexParameters.DefaultInsertedItemSymbolWidth;
        private double m_dArrowWidth = 18;
        /// <summary>
        /// Only exactly 90 selects the vertical layout; every other value, including 180 or 270,
        /// uses the horizontal layout.
        /// </summary>
        private double m_dRotationAngle = 0;

        /// <summary>
        /// Starts as an invalid point, which also keeps UpdateBounds from running until a center is
        /// assigned.
        /// </summary>
        private Point m_ptCenterPositionAtMDIFrame = new Point(double.NaN, double.NaN);
        private UIElement m_DragOverButton = null;

        private SymbolType m_nSymbolType = SymbolType.INSERT;

        public InsertedItemSymbolControl()
        {
            this.ClipToBounds = true;

            // Keeps the marker out of hit testing, so drag-over hit tests reach the buttons
            // beneath it.
            this.IsHitTestVisible = false;

            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }

        static InsertedItemSymbolControl()
        {
            // Points the default style lookup at this type rather than at Panel.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InsertedItemSymbolControl), new FrameworkPropertyMetadata(typeof(InsertedItemSymbolControl)));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode => DesignerProperties.GetIsInDesignMode(this);

        internal void CleanUp()
        {
            // Detaching also fires OnVisualParentChanged, which clears the animation rectangles
            // and stops any running timer.
            SetParent(null);

            // Runs the DragOverButton setter, so any menu the previous button opened is handled
            // before the reference is dropped.
            DragOverButton = null;
        }

        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Takes the step count from the new theme before redrawing; a running animation uses
            // it from its next tick on.
            MaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;

            Refresh();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Rebuilds the clip at every measure so it follows the Width and Height last set by
            // SetBoundsAtMDIFrameCoord or Refresh.
            Clip = new RectangleGeometry(new Rect(new Size(Width, Height)));
            this.VisualClip = new RectangleGeometry(new Rect(new Size(Width, Height)));

            return base.MeasureOverride(constraint);
        }

        void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            // With no parent there is no coordinate space to convert into, so the call is ignored.
            if (Parent == null)
                return;

            // Empty or NaN rectangles, or a control not yet ready for arrange, are skipped and
            // leave the previous placement on screen.
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty ||
                !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            Visual visParent = Parent as Visual;

            Point ptNewTopLeftAtScreenCoord = rectNewBoundsAtMDIFrameCoord.TopLeft;
            // In design mode there is no MDI frame, so the frame coordinates are used as if they
            // were screen coordinates.
            if (!DesignMode)
                ptNewTopLeftAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

            // Screen coordinates are converted into the parent's space because Arrange takes its
            // position relative to the parent.
            Point ptNewTopLeftAtParentCoord = TallaTorUtil.ConvertPointFromScreenCoord(visParent, ptNewTopLeftAtScreenCoord);

            // Width and Height are set explicitly so MeasureOverride clips to the new size.
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            Arrange(new Rect(ptNewTopLeftAtParentCoord, rectNewBoundsAtMDIFrameCoord.Size));
        }

        internal void SetParent(Panel parent)
        {
            if (parent != null)
            {
                // Adding to the same panel twice is a no-op.
                if (parent.Children.Contains(this))
                    return;

                // Detaches from any current parent first, since a visual can have only one parent.
                TallaTorUtil.DisConnectFromParent(this);

                parent.Children.Add(this);
            }
            else
            {
                // With null, the control is removed only from a Panel parent that actually lists
                // it; other parent types are left alone.
                if (Parent != null && Parent is Panel)
                {
                    Panel panelParent = Parent as Panel;

                    if (!panelParent.Children.Contains(this))
                        return;

                    panelParent.Children.Remove(this);
                }
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Leaving a parent clears both animation rectangles, so the next placement under a new
            // parent jumps straight to its target instead of animating from stale bounds.
            if (oldParent != null)
            {
                SourceBoundsAtMDIFrame = Rect.Empty;
                TargetBoundsAtMDIFrame = Rect.Empty;

                DestroyAnimationTimer();
            }
            else
            {
                // On first attach, any center, size and rotation already set are applied right
                // away.
                UpdateBounds();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Everything drawn below is 67% opaque; the matching Pop closes the opacity layer.
            drawingContext.PushOpacity(0.67);

            SolidColorBrush brushFill = new SolidColorBrush(Colors.Goldenrod);
            Pen penBorder = new Pen(Brushes.WhiteSmoke, 1);

            if (m_LeftArrow != null)
                drawingContext.DrawGeometry(brushFill, penBorder, m_LeftArrow);

            if (m_RightArrow != null)
                drawingContext.DrawGeometry(brushFill, penBorder, m_RightArrow);

            // Empty until UpdateBounds first runs, so nothing of the bar is drawn before then.
            if (!m_MiddleLine.IsEmpty)
                drawingContext.DrawRectangle(brushFill, penBorder, m_MiddleLine);

            switch (SymbolType)
            {
                // Replace mode adds a 5-unit frame around the whole control, drawn with the same
                // goldenrod brush as the arrows.
                case SymbolType.REPLACE:
                    Pen penRed = new Pen(brushFill, 5);
                    drawingContext.DrawRectangle(null, penRed, new Rect(0, 0, Width, Height));

                    break;
            }
            drawingContext.Pop();
        }

        internal double SymbolHeight
        {
            get { return m_dSymbolHeight; }
            set
            {
                // Equal values return early, so reassigning the same value does not restart
                // placement or animation.
                if (TallaTorUtil.IsDoubleEqual(m_dSymbolHeight, value))
                    return;

                m_dSymbolHeight = value;

                UpdateBounds();
            }
        }

        internal double SymbolWidth
        {
            get { return m_dSymbolWidth; }
            set
            {
                if (TallaTorUtil.IsDoubleEqual(m_dSymbolWidth, value))
                    return;

                m_dSymbolWidth = value;

                UpdateBounds();
            }
        }

        

        internal double RotationAngle
        {
            get { return m_dRotationAngle; }
            set
            {
                if (TallaTorUtil.IsDoubleEqual(m_dRotationAngle, value))
                    return;

                m_dRotationAngle = value;

                UpdateBounds();
            }
        }

        internal Point CenterPositionAtMDIFrame
        {
            get { return m_ptCenterPositionAtMDIFrame; }
            set
            {
                if (TallaTorUtil.IsPointEqual(m_ptCenterPositionAtMDIFrame, value))
                    return;

                m_ptCenterPositionAtMDIFrame = value;

                UpdateBounds();
            }
        }

        private void UpdateBounds()
        {
            if (Parent == null)
                return;

            if (double.IsNaN(RotationAngle) ||
                double.IsNaN(SymbolHeight) ||
                !TallaTorUtil.IsPointValid(CenterPositionAtMDIFrame))
            {
                return;
            }

            Rect rectTargetBoundsAtMDIFrame = Rect.Empty;
            // Vertical layout, e.g. with the center at (100,50), SymbolWidth 20 and SymbolHeight
            // 40 the bounds are (80,40,40,20): the stored width and height are swapped, arrows sit
            // above and below, and the bar runs horizontally.
            if (RotationAngle == 90)
            {
                rectTargetBoundsAtMDIFrame = new Rect(CenterPositionAtMDIFrame.X - SymbolHeight / 2, CenterPositionAtMDIFrame.Y - SymbolWidth / 2, SymbolHeight, SymbolWidth);

                // Both arrow rectangles stop 3 units short of the middle, leaving a 6-unit gap
                // where the 4-unit bar sits.
                Rect rect1 = new Rect(rectTargetBoundsAtMDIFrame.Width / 2 - m_dArrowWidth / 2, 0, m_dArrowWidth, rectTargetBoundsAtMDIFrame.Height / 2 - 3);
                CreateTopArrow(rect1);

                Rect rect2 = new Rect(rectTargetBoundsAtMDIFrame.Width / 2 - m_dArrowWidth / 2, rectTargetBoundsAtMDIFrame.Height / 2 + 3, m_dArrowWidth, rectTargetBoundsAtMDIFrame.Height / 2 - 3);
                CreateBottomArrow(rect2);

                m_MiddleLine = new Rect(0, rectTargetBoundsAtMDIFrame.Height / 2 - 2, rectTargetBoundsAtMDIFrame.Width, 4);
            }
            else
            {
                // Horizontal layout, e.g. center (100,50), SymbolWidth 20, SymbolHeight 40 gives
                // bounds (90,30,20,40) and a bar at (8,0,4,40) in local coordinates.
                rectTargetBoundsAtMDIFrame = new Rect(CenterPositionAtMDIFrame.X - SymbolWidth / 2, CenterPositionAtMDIFrame.Y - SymbolHeight / 2, SymbolWidth, SymbolHeight);

                // The arrow lengths come from the default symbol width, not SymbolWidth; with a
                // default of 20 the left arrow rectangle is (0,11,7,18) and the right one
                // (13,11,7,18), each 18 units thick and centered vertically.
                Rect rect1 = new Rect(rectTargetBoundsAtMDIFrame.Width / 2 - SystemManager.FlexParameters.DefaultInsertedItemSymbolWidth / 2, rectTargetBoundsAtMDIFrame.Height / 2 - m_dArrowWidth / 2, SystemManager.FlexParameters.DefaultInsertedItemSymbolWidth / 2 - 3, m_dArrowWidth);
                CreateLeftArrow(rect1);

                Rect rect2 = new Rect(rectTargetBoundsAtMDIFrame.Width / 2 + 3, rectTargetBoundsAtMDIFrame.Height / 2 - m_dArrowWidth / 2, SystemManager.FlexParameters.DefaultInsertedItemSymbolWidth / 2 - 3, m_dArrowWidth);
                CreateRightArrow(rect2);

                m_MiddleLine = new Rect(rectTargetBoundsAtMDIFrame.Width / 2 - 2, 0, 4, rectTargetBoundsAtMDIFrame.Height);
            }

            Rect rectBoundsAtMDIFrame_Source = SourceBoundsAtMDIFrame;
            // With no source or target recorded (first placement or just reparented), the control
            // is placed at the target at once and both rectangles are set to it.
            if (rectBoundsAtMDIFrame_Source.IsEmpty ||
                TargetBoundsAtMDIFrame.IsEmpty)
            {
                SetBoundsAtMDIFrameCoord(rectTargetBoundsAtMDIFrame);

                SourceBoundsAtMDIFrame = TargetBoundsAtMDIFrame = rectTargetBoundsAtMDIFrame;
            }
            else
            {
                // Otherwise the animation starts from where the control is drawn now, which may be
                // part way through an earlier animation.
                SourceBoundsAtMDIFrame = BoundsAtMDIFrame;
                // Start symbol animation
                StartAnimation(rectTargetBoundsAtMDIFrame);
            }
        }

        private void StartAnimation(Rect rectBoundsAtMDIFrame_Target)
        {
            // A request for the target already being animated to is ignored, so repeated drag-over
            // events do not restart the motion.
            if (TallaTorUtil.IsRectEqual(rectBoundsAtMDIFrame_Target, TargetBoundsAtMDIFrame))
                return;

            TargetBoundsAtMDIFrame = rectBoundsAtMDIFrame_Target;

            // If a timer is already running it keeps going; the step counter is not reset, so the
            // new target is reached within the steps left.
            CreateAnimationTimer();
        }

        private void CreateAnimationTimer()
        {
            // Only one timer exists at a time; DestroyAnimationTimer must run before a new one can
            // be created.
            if (m_AnimationTimer != null)
                return;

            // Called once per new timer, not on each tick.
            TallaTorDockingManager.ResetAllShaderPanels();

            TimerCallback AnimationTick = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(AnimationTick);
            // Ticks every 10 ms from 10 ms after creation until DestroyAnimationTimer stops it.
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            // Resetting the step here lets the next animation start again from step 0.
            m_nAnimationStep = 0;
            // Stops further callbacks before disposing; callbacks already queued find the field
            // null and return.
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        // Fires on a seperate thread
        protected void AnimationTimer_Elapsed(object sender)
        {
            // The callback runs on a thread-pool thread, so it only posts work to the control's
            // dispatcher, which owns the control.
            if (m_AnimationTimer == null)
                return;

            // Send is the highest dispatcher priority, so each step runs ahead of other queued UI
            // work.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(delegate()
            {
                // See the DoAnimation method:
                DoAnimation(this);
            }
            ));
        }

        internal static void DoAnimation(InsertedItemSymbolControl symbolControl)
        {
            // Each tick advances one step; the setter either draws that frame or ends the
            // animation.
            symbolControl.AnimationStep++;
        }

        internal int MaxAnimationSteps
        {
            get { return m_nMaxAnimationSteps; }
            set { m_nMaxAnimationSteps = value; }
        }

        internal int AnimationStep
        {
            get { return m_nAnimationStep; }
            set
            {
                // With MaxAnimationSteps 10, steps 1 to 10 are drawn and step 10 lands exactly on
                // the target; step 11 ends the animation.
                m_nAnimationStep = value;
                if (m_nAnimationStep > MaxAnimationSteps || m_nAnimationStep < 0)
                {
                    // Making the source equal the target marks the animation as finished, so the
                    // next UpdateBounds animates from the current bounds again.
                    SourceBoundsAtMDIFrame = TargetBoundsAtMDIFrame;

                    DestroyAnimationTimer();
                }
                else
                {
                    // Calculate and set the new size
                    UpdateAnimationBounds();
                }
            }
        }

        private void UpdateAnimationBounds()
        {
            int nMaxAnimationSteps = MaxAnimationSteps;
            // Fraction of the way from source to target, e.g. step 5 of 10 gives 0.5.
            double dProgressBack = (double)AnimationStep / (double)nMaxAnimationSteps;

            // Despite the local names, these hold the target size, and the new size is
            // interpolated from the source size toward it.
            double dWidth_Source = m_rectTargetBoundsAtMDIFrame.Width;
            double dHeight_Source = m_rectTargetBoundsAtMDIFrame.Height;

            double dWidth_New = m_rectSourceBoundsAtMDIFrame.Width + (dWidth_Source - m_rectSourceBoundsAtMDIFrame.Width) * dProgressBack;
            double dHeight_New = m_rectSourceBoundsAtMDIFrame.Height + (dHeight_Source - m_rectSourceBoundsAtMDIFrame.Height) * dProgressBack;

            // A negative size from interpolation skips this frame instead of arranging an invalid
            // rectangle.
            if (dWidth_New < 0 || dHeight_New < 0)
                return;

            // The centers are interpolated, not the corners, so the symbol grows or shrinks around
            // its moving center.
            double dX_Source = m_rectSourceBoundsAtMDIFrame.Left + m_rectSourceBoundsAtMDIFrame.Width / 2;
            double dY_Source = m_rectSourceBoundsAtMDIFrame.Top + m_rectSourceBoundsAtMDIFrame.Height / 2;

            double dX_Target = m_rectTargetBoundsAtMDIFrame.Left + m_rectTargetBoundsAtMDIFrame.Width / 2;
            double dY_Target = m_rectTargetBoundsAtMDIFrame.Top + m_rectTargetBoundsAtMDIFrame.Height / 2;

            // E.g. source (0,0,20,40) and target (100,0,20,40) at progress 0.5 give center x 60,
            // so the new left edge is 50.
            double dX_New = dX_Source + (dX_Target - dX_Source) * dProgressBack;
            double dY_New = dY_Source + (dY_Target - dY_Source) * dProgressBack;

            double dLeft_New = dX_New - dWidth_New / 2;
            double dTop_New = dY_New - dHeight_New / 2;

            Point ptNewTopLeft = new Point(dLeft_New, dTop_New);

            Rect rectNewBoundsAtMDIFrameCoord = new Rect(ptNewTopLeft, new Size(dWidth_New, dHeight_New));
            SetBoundsAtMDIFrameCoord(rectNewBoundsAtMDIFrameCoord);
        }

        protected void CreateRightArrow(Rect rect)
        {
            // The geometry group is reused and only its children replaced, so OnRender always
            // draws the newest shape.
            if (m_RightArrow == null)
                m_RightArrow = new GeometryGroup();
            else
                m_RightArrow.Children.Clear();

            Point[] ptsRightArrow = null;

            // The tip is at the left edge's midpoint: this arrow sits right of the bar and points
            // left at it; the head takes the left third and the shaft is the middle third of the
            // height.
            Point pt0 = new Point(rect.Left, rect.Top + rect.Height / 2);
            Point pt1 = new Point(rect.Left + rect.Width / 3, rect.Top);
            Point pt2 = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
            Point pt3 = new Point(rect.Right, rect.Top + rect.Height / 3);
            Point pt4 = new Point(rect.Right, rect.Bottom - rect.Height / 3);
            Point pt5 = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
            Point pt6 = new Point(rect.Left + rect.Width / 3, rect.Bottom);

            ptsRightArrow = new Point[]
            {
                pt0, pt1, pt2, pt3, pt4, pt5, pt6, pt0
            };

            // The first point is repeated at the end so the polygon closes where it began.
            PathGeometry rightArrowSmallPathGeometry = TallaTorUtil.GetPolygonGeometry(ptsRightArrow);
            m_RightArrow.Children.Add(rightArrowSmallPathGeometry);
        }

        protected void CreateLeftArrow(Rect rect)
        {
            if (m_LeftArrow == null)
                m_LeftArrow = new GeometryGroup();
            else
                m_LeftArrow.Children.Clear();

            Point[] ptsLeftArrow = null;

            // The tip is at the right edge's midpoint, so the arrow left of the bar points right
            // at it.
            Point pt0 = new Point(rect.Right, rect.Top + rect.Height / 2);
            Point pt1 = new Point(rect.Right - rect.Width / 3, rect.Bottom);
            Point pt2 = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
            Point pt3 = new Point(rect.Left, rect.Bottom - rect.Height / 3);
            Point pt4 = new Point(rect.Left, rect.Top + rect.Height / 3);
            Point pt5 = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
            Point pt6 = new Point(rect.Right - rect.Width / 3, rect.Top);

            ptsLeftArrow = new Point[]
            {
                pt0, pt1, pt2, pt3, pt4, pt5, pt6, pt0
            };

            PathGeometry leftArrowSmallPathGeometry = TallaTorUtil.GetPolygonGeometry(ptsLeftArrow);
            m_LeftArrow.Children.Add(leftArrowSmallPathGeometry);
        }

        protected void CreateTopArrow(Rect rect)
        {
            // The top arrow is kept in m_LeftArrow, so OnRender draws it through the left-arrow
            // field in the vertical layout.
            if (m_LeftArrow == null)
                m_LeftArrow = new GeometryGroup();
            else
                m_LeftArrow.Children.Clear();

            Point[] ptsLeftArrow = null;

            // The tip is at the bottom center, so the arrow above the bar points down at it; the
            // head takes the lower third of the height.
            Point pt0 = new Point(rect.Left + rect.Width / 2, rect.Bottom);
            Point pt1 = new Point(rect.Left, rect.Bottom - rect.Height / 3);
            Point pt2 = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
            Point pt3 = new Point(rect.Left + rect.Width / 3, rect.Top);
            Point pt4 = new Point(rect.Right - rect.Width / 3, rect.Top);
            Point pt5 = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
            Point pt6 = new Point(rect.Right, rect.Bottom - rect.Height / 3);

            ptsLeftArrow = new Point[]
            {
                pt0, pt1, pt2, pt3, pt4, pt5, pt6, pt0
            };

            PathGeometry leftArrowSmallPathGeometry = TallaTorUtil.GetPolygonGeometry(ptsLeftArrow);
            m_LeftArrow.Children.Add(leftArrowSmallPathGeometry);
        }

        protected void CreateBottomArrow(Rect rect)
        {
            // The bottom arrow is kept in m_RightArrow, which the vertical layout shares with the
            // right arrow.
            if (m_RightArrow == null)
                m_RightArrow = new GeometryGroup();
            else
                m_RightArrow.Children.Clear();

            Point[] ptsRightArrow = null;

            // The tip is at the top center, so the arrow below the bar points up at it.
            Point pt0 = new Point(rect.Left + rect.Width / 2, rect.Top);
            Point pt1 = new Point(rect.Right, rect.Top + rect.Height / 3);
            Point pt2 = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
            Point pt3 = new Point(rect.Right - rect.Width / 3, rect.Bottom);
            Point pt4 = new Point(rect.Left + rect.Width / 3, rect.Bottom);
            Point pt5 = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
            Point pt6 = new Point(rect.Left, rect.Top + rect.Height / 3);

            ptsRightArrow = new Point[]
            {
                pt0, pt1, pt2, pt3, pt4, pt5, pt6, pt0
            };

            PathGeometry rightArrowSmallPathGeometry = TallaTorUtil.GetPolygonGeometry(ptsRightArrow);
            m_RightArrow.Children.Add(rightArrowSmallPathGeometry);
        }

        internal void Refresh()
        {
            // While the MDI frame is closing no layout is done, since the frame may already be
            // partly torn down.
            if (!DesignMode &&
                TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            if (Parent is FrameworkElement)
            {
                FrameworkElement elementParent = Parent as FrameworkElement;
                // A parent that is itself detached has no usable layout space, so the refresh is
                // skipped.
                if (elementParent.Parent == null)
                    return;
            }

            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty)
                return;

            // Records whether Width and Height were automatic, so they can be put back to NaN
            // after the forced arrange.
            bool bNoWidth = double.IsNaN(Width);
            bool bNoHeight = double.IsNaN(Height);

            // Width and Height are pinned to the current bounds just for this Arrange call.
            InvalidateMeasure();
            Width = rectBounds.Width;
            Height = rectBounds.Height;
            Arrange(rectBounds);

            if (bNoWidth)
                Width = double.NaN;

            if (bNoHeight)
                Height = double.NaN;
        }

        public virtual Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }

        Rect SourceBoundsAtMDIFrame
        {
            get { return m_rectSourceBoundsAtMDIFrame; }
            set { m_rectSourceBoundsAtMDIFrame = value; }
        }

        Rect TargetBoundsAtMDIFrame
        {
            get { return m_rectTargetBoundsAtMDIFrame; }
            set { m_rectTargetBoundsAtMDIFrame = value; }
        }

        internal UIElement DragOverButton
        {
            get { return m_DragOverButton; }
            set
            {
                // Reassigning the same button only tidies nested menus: for a drop-down, each
                // child drop-down's submenu is closed; for a ribbon tab, its open submenu is
                // closed. The button's own menu stays open.
                if (m_DragOverButton == value)
                {
                    if (m_DragOverButton != null)
                    {
                        if (m_DragOverButton is BaseDropDownButton)
                        {
                            BaseDropDownButton dropdownButton = m_DragOverButton as BaseDropDownButton;
                            foreach (UIElement element in dropdownButton.Items)
                            {
                                if (element is BaseDropDownButton)
                                {
                                    BaseDropDownButton subDropDownButton = element as BaseDropDownButton;
                                    subDropDownButton.CloseSubMenu(false);
                                }
                            }
                        }
                        else if (m_DragOverButton is FlexRibbonMenuTab)
                        {
                            FlexRibbonMenuTab menuTab = m_DragOverButton as FlexRibbonMenuTab;
                            if (menuTab.RibbonPanel != null)
                            {
                                FlexDropDownMenu ddmSubMenu = menuTab.RibbonPanel.VisibleSubMenu;
                                if (ddmSubMenu != null)
                                    ddmSubMenu.Close(true);
                            }
                        }
                    }

                    return;
                }

                bool bInTheSameButton = false;

                if (m_DragOverButton != null)
                {
                    // The branches below run only when the old button is also a
                    // FlexToolBarBaseButton; any other old element is replaced without closing
                    // anything.
                    if (m_DragOverButton is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton myButton = m_DragOverButton as FlexToolBarBaseButton;

                        // Moving onto an element inside the old button keeps the old button as
                        // DragOverButton and closes the submenu the new element belongs to,
                        // through the menu or ribbon strip holding it.
                        if (myButton.IsChild(value))
                        {
                            bInTheSameButton = true;

                            if (value is FrameworkElement)
                            {
                                FrameworkElement myElement = value as FrameworkElement;
                                
                                if (myElement.Parent is FlexDropDownMenu)
                                {
                                    FlexDropDownMenu flexMenu = myElement.Parent as FlexDropDownMenu;
                                    flexMenu.CloseSubMenu(myElement);
                                }
                                else if (myElement.Parent is FlexRibbonStrip)
                                {
                                    FlexRibbonStrip flexRibbon = myElement.Parent as FlexRibbonStrip;
                                    flexRibbon.RibbonPanel.CloseSubMenu(myElement);
                                }
                            }
                        }
                        else if (m_DragOverButton is BaseDropDownButton)
                        {
                            BaseDropDownButton dropdownButton = m_DragOverButton as BaseDropDownButton;
                            dropdownButton.CloseSubMenu(false);
                        }
                        else if (m_DragOverButton is FlexRibbonMenuTab)
                        {
                            FlexRibbonMenuTab menuTab = m_DragOverButton as FlexRibbonMenuTab;
                            // A pinned ribbon menu stays open when the pointer leaves its tab.
                            if (!menuTab.RibbonMenu.Pinned)
                            {
                                menuTab.CloseRibbonPanel(true, false);
                            }
                        }
                    }
                }

                // For an element inside the old button the stored button is left unchanged, yet
                // the code below still opens that element's own submenu or panel.
                if (!bInTheSameButton)
                    m_DragOverButton = value;

                // A new drop-down button opens its submenu and a new ribbon tab shows its panel;
                // other elements open nothing.
                if (value != null)
                {
                    if (value is BaseDropDownButton)
                    {
                        BaseDropDownButton newDropdownButton = value as BaseDropDownButton;
                        newDropdownButton.ShowSubMenu();
                    }
                    else if (value is FlexRibbonMenuTab)
                    {
                        FlexRibbonMenuTab menuTab = value as FlexRibbonMenuTab;
                        menuTab.ShowRibbonPanel(true);
                    }
                }
            }
        }

        internal SymbolType SymbolType
        {
            get { return m_nSymbolType; }
            set
            {
                // Only a change of type reaches the code below; OnRender reads the type on each
                // draw to decide whether to add the replace frame.
                if (m_nSymbolType == value)
                    return;

                m_nSymbolType = value;
                // Returning to INSERT restores the default width. Other types keep whatever width
                // the caller set. Bounds are recomputed even when the width is unchanged.
                if (m_nSymbolType == SymbolType.INSERT)
                    SymbolWidth = SystemManager.FlexParameters.DefaultInsertedItemSymbolWidth;

                UpdateBounds();
            }
        }
    }
}
