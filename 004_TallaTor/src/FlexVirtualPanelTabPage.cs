/*
 * Builds a half-transparent placeholder shape that previews where a panel tab page would land. It
 * is placed in MDI-frame coordinates and drawn as a goldenrod rectangle with a rounded tab outline
 * along its bottom-left edge. The constructor stores the target bounds, and OnInitialized applies
 * them. OnRender fills the whole area and then fills the outline returned by GetTabGeometry, both
 * under one pushed opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class FlexVirtualPanelTabPage : FlexShape
    {
        /// <summary>
        /// Keeps the bounds in the inherited target field because they are applied later, when the
        /// element initializes, not here.
        /// </summary>
        public FlexVirtualPanelTabPage(Rect rectBoundsAtMDIFrame)
            : base()
        {
            this.m_rectTargetBoundsAtMDIFrame = rectBoundsAtMDIFrame;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The stored bounds are applied before base.OnInitialized runs, which raises the
            // Initialized event, so handlers of that event already see the element placed.
            this.SetBoundsAtMDIFrameCoord(this.m_rectTargetBoundsAtMDIFrame);

            base.OnInitialized(e);
        }

        /// <summary>
        /// Builds a tab outline whose top edge sits cy above the bottom of the shape. Its four
        /// corners are rounded with radius dB, and its body is inset by dB on the left and right.
        /// For example, with a 100x24 tab item and Height 200, dTop is 176. The top edge then runs
        /// from x 0 to 100 at y 176, the sides sit at x 6 and 94, and the bottom edge at y 200
        /// spans x 12 to 88.
        /// </summary>
        public PathGeometry GetTabGeometry()
        {
            double cx = SystemManager.FlexParameters.PanelTabItemSize.Width;
            double cy = SystemManager.FlexParameters.PanelTabItemSize.Height;
            double dTop = this.Height - cy;
            // dB is both the corner radius and the inset of the tab body from the top edge's ends.
            double dB = 6;
            Point pt1 = new Point(dB, dTop + dB);
            Point pt2 = new Point(0, dTop);
            Point pt3 = new Point(cx, dTop);
            Point pt4 = new Point(cx - dB, dTop + dB);
            Point pt5 = new Point(cx - dB, dTop + cy - dB);
            Point pt6 = new Point(cx - dB * 2, dTop + cy);
            Point pt7 = new Point(dB * 2, dTop + cy);
            Point pt8 = new Point(dB, dTop + cy - dB);

            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = pt1;
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            // The arc size equals dB in both axes, so each arc is circular and RotationAngle has
            // no visible effect. The two top arcs sweep counterclockwise and the two bottom arcs
            // clockwise, which decides the way each corner bows.
            ArcSegment pathSegment = new ArcSegment();
            pathSegment.IsLargeArc = false;
            pathSegment.SweepDirection = SweepDirection.Counterclockwise;
            pathSegment.Point = pt2;
            pathSegment.Size = new Size(dB, dB);
            pathSegment.RotationAngle = 90;
            pathSegmentCollection.Add(pathSegment);

            LineSegment lineSegmentM3 = new LineSegment();
            lineSegmentM3.Point = pt3;
            pathSegmentCollection.Add(lineSegmentM3);

            pathSegment = new ArcSegment();
            pathSegment.IsLargeArc = false;
            pathSegment.SweepDirection = SweepDirection.Counterclockwise;
            pathSegment.Point = pt4;
            pathSegment.Size = new Size(dB, dB);
            pathSegment.RotationAngle = 90;
            pathSegmentCollection.Add(pathSegment);

            LineSegment lineSegmentM5 = new LineSegment();
            lineSegmentM5.Point = pt5;
            pathSegmentCollection.Add(lineSegmentM5);

            pathSegment = new ArcSegment();
            pathSegment.IsLargeArc = false;
            pathSegment.SweepDirection = SweepDirection.Clockwise;
            pathSegment.Point = pt6;
            pathSegment.Size = new Size(dB, dB);
            pathSegment.RotationAngle = 90;
            pathSegmentCollection.Add(pathSegment);

            LineSegment lineSegmentM7 = new LineSegment();
            lineSegmentM7.Point = pt7;
            pathSegmentCollection.Add(lineSegmentM7);

            pathSegment = new ArcSegment();
            pathSegment.IsLargeArc = false;
            pathSegment.SweepDirection = SweepDirection.Clockwise;
            pathSegment.Point = pt8;
            pathSegment.Size = new Size(dB, dB);
            pathSegment.RotationAngle = 90;
            pathSegmentCollection.Add(pathSegment);

            // The figure is left open; filling still closes it with a straight edge from pt8 back
            // to pt1, and no pen is used, so the missing edge is never stroked.
            pathFigure.Segments = pathSegmentCollection;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = pathFigureCollection;
            return pathGeometry;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Both fills draw at half opacity until the matching Pop at the end.
            drawingContext.PushOpacity(0.5);

            Rect rect1 = new Rect(0, 0, this.Width, this.Height);
            SolidColorBrush brushFill = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawRectangle(brushFill, null, rect1);

            brushFill = null;

            PathGeometry pathGeometry = this.GetTabGeometry();
            drawingContext.DrawGeometry(SystemManager.FlexBrushes.PanelTabBackgroundBrush, null, pathGeometry);

            drawingContext.Pop();
        }
    }
}
