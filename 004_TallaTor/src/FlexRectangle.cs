using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Translucent rectangle that previews where a dragged panel, document or toolbar will be
    /// docked.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class FlexRectangle : FlexShape
    {
        /// <summary>
        /// The bounds are in MDI frame coordinates and are only stored here; they are applied in
        /// OnInitialized or by Animated.
        /// </summary>
        public FlexRectangle(Rect rectBoundsAtMDIFrame)
            : base()
        {
            this.m_rectTargetBoundsAtMDIFrame = rectBoundsAtMDIFrame;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Bounds must be set before base initialization so OnRender sees the final size.
            this.SetBoundsAtMDIFrameCoord(this.m_rectTargetBoundsAtMDIFrame);

            base.OnInitialized(e);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Everything until Pop is drawn at half opacity.
            drawingContext.PushOpacity(0.5);

            Rect rect = new Rect(0, 0, this.Width, this.Height);
            SolidColorBrush brushFill = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawRectangle(brushFill, null, rect);

            drawingContext.Pop();
        }
    }
}
