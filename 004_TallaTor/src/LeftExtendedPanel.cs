/*
 * Draws and drags a panel docked on the left edge of the frame. The constructor turns the shared
 * background gradient sideways, and OnInitialized turns the expander by -90 degrees, which
 * MeasureOverride and ArrangeOverride then allow for. MovingPanel and FinishMovingPanel bracket a
 * drag that changes only the vertical position, holding mouse capture and the docking manager's
 * moving flags in between.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    internal class LeftExtendedPanel : ExtendedPanel
    {
        public LeftExtendedPanel()
        {
            m_nDockStyle = FLEX_DOCKING_ALIGN.LEFT;

            // 左侧面板的渐变方向与默认方向互换
            Brush brBackground = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush.Clone();
            // A clone leaves the shared brush untouched; swapping X and Y turns a gradient running
            // from (0,0) to (0,1) into one running from (0,0) to (1,0). A brush that is not linear
            // is used as it is.
            LinearGradientBrush brGradient = brBackground as LinearGradientBrush;
            if (brGradient != null)
            {
                brGradient.StartPoint = new Point(brGradient.StartPoint.Y, brGradient.StartPoint.X);
                brGradient.EndPoint = new Point(brGradient.EndPoint.Y, brGradient.EndPoint.X);
            }
            Background = brBackground;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            m_Expander.Rotation = -90;
        }

        /// <summary>
        /// Builds a quarter-circle arc ending at ptEnd; both radii are equal, so the 90 degree
        /// rotation does not change its shape.
        /// </summary>
        static private ArcSegment CreateCornerArc(Point ptEnd, double dRadius, SweepDirection nDirection)
        {
            ArcSegment arc = new ArcSegment();
            arc.IsLargeArc = false;
            arc.SweepDirection = nDirection;
            arc.Point = ptEnd;
            arc.Size = new Size(dRadius, dRadius);
            arc.RotationAngle = 90;
            return arc;
        }

        /// <summary>
        /// Every corner radius is a third of the width. With Width 30 and Height 200 the radius is
        /// 10 and the path runs (0,0), (10,10), (20,10), (30,30), (30,170), (20,190), (10,190),
        /// (0,200). The right-edge line runs downward only while Height is at least four radii.
        /// </summary>
        protected override PathGeometry GetGeometry()
        {
            double dRadius = this.Width / 3;
            Rect rcPanel = new Rect(0, 0, this.Width, this.Height);

            PathFigure figure = new PathFigure();
            figure.StartPoint = new Point(rcPanel.Left, rcPanel.Top);

            PathSegmentCollection segments = new PathSegmentCollection();
            segments.Add(CreateCornerArc(new Point(rcPanel.Left + dRadius, rcPanel.Top + dRadius), dRadius, SweepDirection.Counterclockwise));
            segments.Add(new LineSegment() { Point = new Point(rcPanel.Right - dRadius, rcPanel.Top + dRadius) });
            segments.Add(CreateCornerArc(new Point(rcPanel.Right, rcPanel.Top + dRadius * 2), dRadius, SweepDirection.Clockwise));
            segments.Add(new LineSegment() { Point = new Point(rcPanel.Right, rcPanel.Bottom - dRadius * 2) });
            segments.Add(CreateCornerArc(new Point(rcPanel.Right - dRadius, rcPanel.Bottom - dRadius), dRadius, SweepDirection.Clockwise));
            segments.Add(new LineSegment() { Point = new Point(rcPanel.Left + dRadius, rcPanel.Bottom - dRadius) });
            segments.Add(CreateCornerArc(new Point(rcPanel.Left, rcPanel.Bottom), dRadius, SweepDirection.Counterclockwise));
            figure.Segments = segments;

            PathFigureCollection figures = new PathFigureCollection();
            figures.Add(figure);
            return new PathGeometry() { Figures = figures };
        }

        /// <summary>
        /// Does nothing without a parent or with the cursor outside the frame, both measured in
        /// frame coordinates; capture keeps move events coming when the cursor leaves the panel.
        /// </summary>
        protected override void MovingPanel(MouseEventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }

            Point ptCursor = TallaTorUtil.GetMousePosAtMDIFrame();
            Rect rcFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            if (!rcFrame.Contains(ptCursor))
            {
                return;
            }

            if (!this.IsMouseCaptured)
            {
                this.CaptureMouse();
            }
            TallaTorUtil.SetFocus(this);
            TallaTorDockingManager.ForcedActiveControl = this;

            // 只能沿竖直方向移动
            Point ptLocation = LocationAtMDIFrame;
            Point ptPanelStart = LeftButtonDownPanelPosAtMDIFrame;
            // The new top is the top at button-down plus the cursor's vertical travel since then:
            // a start of 100 and a 40 pixel upward move give 60.
            ptLocation.Y = ptPanelStart.Y + (ptCursor.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
            // The clamps keep MinExtendedPanelVisibleWidth pixels visible: with Height 200 and a
            // minimum of 20 the top stops at -180, and with a frame 800 high and a status bar 25
            // high it stops at 755.
            ptLocation.Y = Math.Max(ptLocation.Y, SystemManager.FlexParameters.MinExtendedPanelVisibleWidth - this.Height);
            ptLocation.Y = Math.Min(ptLocation.Y, TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.StatusBar.Height - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth);
            ptLocation.X = 0;

            this.InvalidateArrange();
            SetBoundsAtMDIFrameCoord(new Rect(ptLocation, new Size(this.Width, this.Height)));
            TallaTorDockingManager.MovingControl = true;
        }

        /// <summary>
        /// Ends the drag by clearing the flags MovingPanel set and releasing its mouse capture.
        /// </summary>
        protected override void FinishMovingPanel()
        {
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.ForcedActiveControl = null;
            this.ReleaseMouseCapture();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // 按钮旋转了90度，宽高互换
            Size szButton = SystemInformation.LargeCaptionButtonSize;
            // The expander is turned by -90 degrees, so a caption button 40 wide and 20 high gives
            // it Width 20 and Height 40.
            m_Expander.InvalidateMeasure();
            m_Expander.Width = szButton.Height;
            m_Expander.Height = szButton.Width;
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // Base arrangement is not called; only the expander is placed, centred vertically and
            // 3 pixels in from the right. Height 200, Width 30 and a 20 by 40 expander give top 80
            // and left 7.
            if (m_Expander.Parent != null)
            {
                double dTop = (this.Height - m_Expander.Height) / 2;
                double dLeft = this.Width - 3 - m_Expander.Width;
                m_Expander.Arrange(new Rect(dLeft, dTop, m_Expander.Width, m_Expander.Height));
            }

            return finalSize;
        }

        /// <summary>
        /// The panel lies on its side, so the configured size's width serves as its height.
        /// </summary>
        internal double CaculateHeight()
        {
            return SystemManager.FlexParameters.ExtendedPanelSize.Width;
        }
    }
}
