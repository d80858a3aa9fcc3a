/*
 * A right-docked ExtendedPanel whose background gradient, expander button and outline are turned
 * to run vertically. GetGeometry builds the outline path. MeasureOverride and ArrangeOverride size
 * the rotated expander and center it vertically. MovingPanel moves the panel only up and down
 * within the MDI frame, capturing the mouse and setting the docking manager's moving and
 * forced-active state, and FinishMovingPanel clears that state again.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace TallaTor
{
    internal class RightExtendedPanel : ExtendedPanel
    {
        #region Construction
        public RightExtendedPanel()
        {
            m_nDockStyle = FLEX_DOCKING_ALIGN.RIGHT;

            // The brush is cloned so it can be changed without touching the shared FlexBrushes
            // instance. Swapping X and Y turns a horizontal gradient into a vertical one: a start
            // of (0, 0.5) and an end of (1, 0.5) become (0.5, 0) and (0.5, 1).
            Brush brush = SystemManager.FlexBrushes.ExtendedPanelBackgroundBrush.Clone();
            if (brush is LinearGradientBrush)
            {
                LinearGradientBrush lbrush = brush as LinearGradientBrush;
                lbrush.StartPoint = new Point(lbrush.StartPoint.Y, lbrush.StartPoint.X);
                lbrush.EndPoint = new Point(lbrush.EndPoint.Y, lbrush.EndPoint.X);
            }
            Background = brush;
        }
        #endregion

        #region Methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Rotates the expander by 90 after base initialization has run.
            m_Expander.Rotation = 90;
        }
        protected override PathGeometry GetGeometry()
        {
            // dRadius is the corner radius and inset: one third of the width. For example, a width
            // of 30 gives dRadius = 10, with corners curving 10 in from the edges.
            double dRadius = Width / 3;
            // With Width 30 and Height 100 (dRadius 10), the points below are (30,100), (20,90),
            // (10,90), (0,80), (0,20), (10,10), (20,10) and (30,0). This traces an outline that
            // leaves the right edge at the bottom, runs along the left edge and returns to the
            // right edge at the top.
            double dWidth = Width;

            Rect rcClient = new Rect(0, 0, dWidth, Height);

            Point[] points = new Point[8];

            points[0] = new Point(rcClient.Right, rcClient.Bottom);//起点
            points[1] = new Point(rcClient.Right - dRadius, rcClient.Bottom - dRadius);
            points[2] = new Point(rcClient.Left + dRadius, rcClient.Bottom - dRadius);
            points[3] = new Point(rcClient.Left, rcClient.Bottom - dRadius * 2);

            points[4] = new Point(rcClient.Left, rcClient.Top + dRadius * 2);
            points[5] = new Point(rcClient.Left + dRadius, rcClient.Top + dRadius);
            points[6] = new Point(rcClient.Right - dRadius, rcClient.Top + dRadius);
            points[7] = new Point(rcClient.Right, rcClient.Top);

            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = points[0];

            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();

            // Four arcs of radius dRadius join the points, alternating with straight lines. The
            // first and last arcs sweep counterclockwise and the middle two clockwise. The figure
            // is not marked closed, so no stroke is drawn along the right edge.
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            arcSegment.Point = points[1];
            arcSegment.Size = new Size(dRadius, dRadius);
            arcSegment.RotationAngle = 90;

            pathSegmentCollection.Add(arcSegment);

            LineSegment lineSegment = new LineSegment();
            lineSegment.Point = points[2];
            pathSegmentCollection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = points[3];
            arcSegment.Size = new Size(dRadius, dRadius);
            arcSegment.RotationAngle = 90;

            pathSegmentCollection.Add(arcSegment);

            lineSegment = new LineSegment();
            lineSegment.Point = points[4];
            pathSegmentCollection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = points[5];
            arcSegment.Size = new Size(dRadius, dRadius);
            arcSegment.RotationAngle = 90;

            pathSegmentCollection.Add(arcSegment);

            lineSegment = new LineSegment();
            lineSegment.Point = points[6];
            pathSegmentCollection.Add(lineSegment);

            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            arcSegment.Point = points[7];
            arcSegment.Size = new Size(dRadius, dRadius);
            arcSegment.RotationAngle = 90;

            pathSegmentCollection.Add(arcSegment);

            pathFigure.Segments = pathSegmentCollection;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();

            pathFigureCollection.Add(pathFigure);


            PathGeometry pathGeometry = new PathGeometry()
            {
                Figures = pathFigureCollection
            };

            return pathGeometry;
        }
        protected override void MovingPanel(MouseEventArgs e)
        {
            if (Parent == null)
                return;

            // The panel moves only while the cursor is inside the MDI frame's bounds. Otherwise
            // its position is left as it was.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            
            Rect rcMDIClient_Frame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            if (!rcMDIClient_Frame.Contains(ptMousePosAtMDIFrame))
                return;
            
            // The mouse is captured so move events keep arriving after the cursor leaves the
            // panel. FinishMovingPanel releases the capture.
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }
            TallaTorUtil.SetFocus(this);
            TallaTorDockingManager.ForcedActiveControl = this;

            Point ptForcedLocation = LocationAtMDIFrame;
            Point ptLeftButtonDownPanelPosAtMDIFrame = LeftButtonDownPanelPosAtMDIFrame;
            // The new top equals the panel's top at button-down plus the cursor's vertical travel.
            // For example, a panel at 100 with the cursor moved from 50 to 80 goes to 130.
            ptForcedLocation.Y = ptLeftButtonDownPanelPosAtMDIFrame.Y + (ptMousePosAtMDIFrame.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
            // The clamps keep at least MinExtendedPanelVisibleWidth of the panel visible. With
            // Height 200 and a minimum of 20, the top can go no higher than -180. At the bottom,
            // the same amount stays above the status bar.
            ptForcedLocation.Y = Math.Max(ptForcedLocation.Y, SystemManager.FlexParameters.MinExtendedPanelVisibleWidth - Height);
            ptForcedLocation.Y = Math.Min(ptForcedLocation.Y, TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.StatusBar.Height - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth);

            // The horizontal position stays fixed, so the panel slides only along the right edge.
            ptForcedLocation.X = LocationAtMDIFrame.X;
            InvalidateArrange();

            SetBoundsAtMDIFrameCoord(new Rect(ptForcedLocation, new Size(Width, Height)));

            TallaTorDockingManager.MovingControl = true;
        }
        protected override void FinishMovingPanel()
        {
            // Clears the moving and forced-active state that MovingPanel set, then releases the
            // capture.
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.ForcedActiveControl = null;
            ReleaseMouseCapture();
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            // The caption size's width and height are swapped for the expander because it is
            // rotated by 90.
            Size sizeCaption = SystemInformation.LargeCaptionButtonSize;

            m_Expander.InvalidateMeasure();
            m_Expander.Width = sizeCaption.Height;
            m_Expander.Height = sizeCaption.Width;

            return base.MeasureOverride(availableSize);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Expander.Parent != null)
            {
                // The expander is centered vertically, 3 units from the left. With Height 100 and
                // an expander 30 high, its top is at 35.
                double dTop = (Height - m_Expander.Height) / 2;
                double dLeft = 3;
                Rect rcBtn = new Rect(dLeft, dTop, m_Expander.Width, m_Expander.Height);
                m_Expander.Arrange(rcBtn);
            }

            return finalSize;
        }
        internal double CaculateHeight()
        {
            // Returns the Width of the configured ExtendedPanelSize, matching the way this
            // vertical panel swaps axes elsewhere.
            return SystemManager.FlexParameters.ExtendedPanelSize.Width;
        }
        #endregion
    }
}
