using System.Drawing;
using Xunit;

namespace TallaTor.Tests
{
    // RecalculateNcSize and OnNcPaint need a window DC (user32) and DrawWindowCaptionButton needs
    // visual styles, none of which Mono has; the frame buffers they share are filled directly here.
    public class DrawFormUtilTests
    {
        [Fact]
        public void DrawFrameFillsEachBorderBufferWithTheFocusColourAndDestroyFreesThem()
        {
            using (Bitmap window = new Bitmap(300, 200))
            using (Graphics g = Graphics.FromImage(window))
            {
                DrawFormUtil.m_rectLeftBorder = new Rectangle(0, 30, 4, 166);
                DrawFormUtil.m_rectTopBorder = new Rectangle(0, 0, 300, 30);
                DrawFormUtil.m_rectRightBorder = new Rectangle(296, 30, 4, 166);   // a strip with no buffer is skipped
                DrawFormUtil.m_rectBottomBorder = Rectangle.Empty;
                DrawFormUtil.m_LeftBorderBufferGraphics = DrawFormUtil.m_BufferGraphicContext.Allocate(g, DrawFormUtil.m_rectLeftBorder);
                DrawFormUtil.m_TopBorderBufferGraphics = DrawFormUtil.m_BufferGraphicContext.Allocate(g, DrawFormUtil.m_rectTopBorder);

                DrawFormUtil.DrawFrame(true);
                DrawFormUtil.m_LeftBorderBufferGraphics.Render(g);
                DrawFormUtil.DrawFrame(false);
                DrawFormUtil.m_TopBorderBufferGraphics.Render(g);

                Assert.Equal(Color.FromArgb(255, 123, 164, 224).ToArgb(), window.GetPixel(2, 100).ToArgb());
                Assert.Equal(Color.FromArgb(255, 227, 239, 255).ToArgb(), window.GetPixel(150, 10).ToArgb());

                DrawFormUtil.DestroyAllNcBufferGraphics();
                DrawFormUtil.DestroyAllNcBufferGraphics();
                Assert.Null(DrawFormUtil.m_LeftBorderBufferGraphics);
                Assert.Null(DrawFormUtil.m_TopBorderBufferGraphics);
                DrawFormUtil.DrawFrame(true);   // nothing left to fill
            }
        }
    }
}
