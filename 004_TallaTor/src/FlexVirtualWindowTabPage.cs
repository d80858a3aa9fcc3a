/*
 * Draws a half-transparent preview of a document tab page, placed in MDI-frame coordinates, as a
 * goldenrod rectangle with a tab shape along its top. As in the panel variant, the constructor
 * stores the target bounds and OnInitialized applies them before base initialization. OnRender
 * then fills a six-point polygon sized from the document tab item size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class FlexVirtualWindowTabPage : FlexShape
    {
        public FlexVirtualWindowTabPage(Rect rectBoundsAtMDIFrame)
            : base()
        {
            this.m_rectTargetBoundsAtMDIFrame = rectBoundsAtMDIFrame;
        }

        protected override void OnInitialized(EventArgs e)
        {
            this.SetBoundsAtMDIFrameCoord(this.m_rectTargetBoundsAtMDIFrame);

            base.OnInitialized(e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.PushOpacity(0.5);

            Rect rect1 = new Rect(0, 0, this.Width, this.Height);
            SolidColorBrush brushFill = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawRectangle(brushFill, null, rect1);

            brushFill = null;

            // The polygon has a slanted left edge and small 3-unit corner cuts, and it is shifted
            // 15 units right. With an 80x20 tab item, the points are (20,6), (23,3), (92,3),
            // (95,6), (95,20) and (0,20).
            Point pt1 = new Point(20, 6);
            Point pt2 = new Point(23, 3);
            Point pt3 = new Point(SystemManager.FlexParameters.DocumentTabItemSize.Width - 3 + 15, 3);
            Point pt4 = new Point(SystemManager.FlexParameters.DocumentTabItemSize.Width + 15, 6);
            Point pt5 = new Point(SystemManager.FlexParameters.DocumentTabItemSize.Width + 15, SystemManager.FlexParameters.DocumentTabItemSize.Height);
            Point pt6 = new Point(0, SystemManager.FlexParameters.DocumentTabItemSize.Height);

            Point[] polyPoints = new Point[] { pt1, pt2, pt3, pt4, pt5, pt6 };

            // The polygon is closed by the geometry helper and filled with the document tab brush,
            // without a pen.
            PathGeometry pG = TallaTorUtil.GetPolygonGeometry(polyPoints);

            drawingContext.DrawGeometry(SystemManager.FlexBrushes.DocumentTabBackgroundBrush, null, pG);

            drawingContext.Pop();
        }
    }
}
