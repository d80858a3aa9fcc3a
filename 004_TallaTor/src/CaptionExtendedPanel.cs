/*
 * Draws and drives a caption-style panel docked to the top of the MDI frame. GetGeometry builds
 * its outline from Height alone, and ArrangeOverride centres the expander button near the bottom
 * edge. Dragging runs through MovingPanel, which captures the mouse and moves the panel only
 * horizontally. FinishMovingPanel clears the shared docking-manager flags and releases that
 * capture, so each drag should end with it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;

namespace TallaTor
{
    internal class CaptionExtendedPanel : ExtendedPanel //en:titlebar panel
    {
        public CaptionExtendedPanel()
        {
            m_nDockStyle = FLEX_DOCKING_ALIGN.TOP;
            Background = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush;
        }

        /// <summary>
        /// The outline starts at the top-right corner and ends at the top-left corner, which leaves
        /// the top edge open. Every corner uses the same radius, one third of Height. For Height 30
        /// the radius is 10, and the points are (W,0), (W-10,10), (W-10,20), (W-20,30), (20,30),
        /// (10,20), (10,10) and (0,0).
        /// </summary>
        protected override PathGeometry GetGeometry()
        {
            double  dRadius = 0;
            dRadius = Height/3d;

            // The rectangle's height equals the panel Height, so the bottom arcs end exactly on
            // the panel's lower edge.
            double slopeWidth = Height;

            Rect rect = new Rect(0, 0, Width, slopeWidth);
            Point[] points = new Point[8];
            points[0] = new Point(rect.Right, rect.Top);
            points[1] = new Point(rect.Right - dRadius, rect.Top + dRadius);
            points[2] = new Point(rect.Right - dRadius, rect.Bottom - dRadius);
            points[3] = new Point(rect.Right - dRadius * 2, rect.Bottom);
            points[4] = new Point(rect.Left + dRadius * 2, rect.Bottom);
            points[5] = new Point(rect.Left + dRadius, rect.Bottom - dRadius);
            points[6] = new Point(rect.Left + dRadius, rect.Top + dRadius);
            points[7] = new Point(rect.Left, rect.Top);
            PathFigure pf = new PathFigure();
            pf.StartPoint = points[0];
            PathSegmentCollection psc = new PathSegmentCollection();

            // Outer corners turn counterclockwise and inner corners turn clockwise, so the side
            // strips curve outward at the top before the body rounds off at the bottom.
            ArcSegment arc1 = new ArcSegment();
            arc1.IsLargeArc = false;
            arc1.SweepDirection = SweepDirection.Counterclockwise;
            arc1.Point = points[1];
            arc1.Size = new Size(dRadius, dRadius);
            arc1.RotationAngle = 90;
            psc.Add(arc1);

            LineSegment line2 = new LineSegment();
            line2.Point = points[2];
            psc.Add(line2);

            ArcSegment arc3 = new ArcSegment();
            arc3.IsLargeArc = false;
            arc3.SweepDirection = SweepDirection.Clockwise;
            arc3.Point = points[3];
            arc3.Size = new Size(dRadius, dRadius);
            arc3.RotationAngle = 90;
            psc.Add(arc3);

            LineSegment line4 = new LineSegment();
            line4.Point = points[4];
            psc.Add(line4);

            ArcSegment arc5 = new ArcSegment();
            arc5.IsLargeArc = false;
            arc5.SweepDirection = SweepDirection.Clockwise;
            arc5.Point = points[5];
            arc5.Size = new Size(dRadius, dRadius);
            arc5.RotationAngle = 90;
            psc.Add(arc5);

            LineSegment line6 = new LineSegment();
            line6.Point = points[6];
            psc.Add(line6);

            ArcSegment arc7 = new ArcSegment();
            arc7.IsLargeArc = false;
            arc7.SweepDirection = SweepDirection.Counterclockwise;
            arc7.Point = points[7];
            arc7.Size = new Size(dRadius, dRadius);
            arc7.RotationAngle = 90;
            psc.Add(arc7);

            pf.Segments = psc;
            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);
            PathGeometry myPathGeometry = new PathGeometry();
            myPathGeometry.Figures = pfc;
            return myPathGeometry;
        }

        /// <summary>
        /// Moves the panel only while the cursor is inside the MDI frame bounds; a cursor outside
        /// the frame leaves the panel where it is.
        /// </summary>
        protected override void MovingPanel(MouseEventArgs e)
        {
            if (Parent == null)
            {
                return;
            }

            Point curCusorPos = TallaTorUtil.GetMousePosAtMDIFrame();//鼠标当前位置
            Rect rect = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            if (!(rect.Contains(curCusorPos)))
            {
                return;
            }

            // Capture is taken once, on the first move, and is held until FinishMovingPanel
            // releases it.
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }

            TallaTorUtil.SetFocus(this);
            TallaTorDockingManager.ForcedActiveControl = this;

            Point ptLocationAtMDIFrame = LocationAtMDIFrame;
            // The new X is the panel's position at button-down plus the cursor's horizontal travel
            // since then. It is clamped so at least MinExtendedPanelVisibleWidth stays inside the
            // frame. With Width 200, a minimum of 20 and a frame 1000 wide, X ranges from -180 to
            // 980.
            ptLocationAtMDIFrame.X = LeftButtonDownPanelPosAtMDIFrame.X + (curCusorPos.X - LeftButtonDownCursorPosAtMDIFrame.X);
            ptLocationAtMDIFrame.X = Math.Max(
                ptLocationAtMDIFrame.X,
                SystemManager.FlexParameters.MinExtendedPanelVisibleWidth - Width);
            ptLocationAtMDIFrame.X = Math.Min(
                ptLocationAtMDIFrame.X,
                TallaTorDockingManager.MDIParent.MDIFrame.Width - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth);
            // Y is pinned to 0, so the panel stays docked on the top edge while it is dragged
            // sideways.
            ptLocationAtMDIFrame.Y = 0;

            InvalidateArrange();

           
            SetBoundsAtMDIFrameCoord(new Rect(ptLocationAtMDIFrame, new Size(Width, Height)));

            TallaTorDockingManager.MovingControl = true;
        }

        protected override void FinishMovingPanel()
        {
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.ForcedActiveControl = null;
            ReleaseMouseCapture();
        }

        protected override Size MeasureOverride(Size availableSize)
        { 
            // The expander is sized to the large caption button size before the base measure runs,
            // so the base pass sees the final size.
            Size szCaptionBtn = SystemInformation.LargeCaptionButtonSize;
            m_Expander.InvalidateMeasure();
            m_Expander.Width = szCaptionBtn.Width;
            m_Expander.Height = szCaptionBtn.Height;

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Expander.Parent != null)
            {
                // Places the expander 3 units above the panel's bottom and centres it
                // horizontally. For Height 30, Width 200 and an 18×18 expander, it lands at (91,
                // 9).
                double toppanelpos = Height - 3 - m_Expander.Height;
                double toppanelpos_ = (Width - m_Expander.Width) / 2.0;
                Rect renderRect = new Rect(toppanelpos_, toppanelpos, m_Expander.Width, m_Expander.Height);
                m_Expander.Arrange(renderRect);
            }
            return finalSize;
        }

        /// <summary>
        /// Returns the configured panel width from the parameters, not the current Width.
        /// </summary>
        internal double CaculateWidth()
        {
            return SystemManager.FlexParameters.ExtendedPanelSize.Width;
        }
    }
}
