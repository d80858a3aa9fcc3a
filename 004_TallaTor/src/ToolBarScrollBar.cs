/*
 * Scroll button that a VirtualToolStrip shows at both ends of a strip whose toolbars overflow;
 * each click moves the strip's scroll offset by a fixed step. Its direction is fixed at
 * construction. The strip compares it with the dock orientation and recreates both buttons when
 * they no longer match. It draws a filled triangle centred on the button, pointing in that
 * direction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Scroll button of toolbars, menus, drop-down menus and ribbon panels. It behaves like the
    /// arrow of a drop-down button (hover fade, Click on press) and draws an arrow that points
    /// toward its TOOLBARSCROLLBAR_TYPE side.
    /// </summary>
    [ToolboxItem(false)]
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ToolBarScrollBar : DropDownButton
    {
        /// <summary>
        /// UNKNOWN falls to the default case in DrawSymbol, so no arrow is drawn.
        /// </summary>
        private TOOLBARSCROLLBAR_TYPE m_nType = TOOLBARSCROLLBAR_TYPE.UNKNOWN;

        public ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE nType)
            : base()
        {
            m_nType = nType;
        }

        internal TOOLBARSCROLLBAR_TYPE Type
        {
            get
            {
                return m_nType;
            }
        }

        /// <summary>
        /// Draws a triangle whose tip points up, down, left or right, as the type says.
        /// </summary>
        protected override void DrawSymbol(DrawingContext drawingContext, Rect rectBorder)
        {
            // Half the triangle's size; while pressed (LeftDown) it drops to 2, so the arrow
            // shrinks. Example: a 16x12 border with UP gives tip (8,3) and base corners (5,9) and
            // (11,9).
            double nSymbolOffset = 3;

            if (LeftDown)
                nSymbolOffset -= 1;

            // The same brush fills and outlines the triangle, shading from Thistle at the
            // bottom-right to Black at the top-left of its bounding box.
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(1, 1);
            brush.EndPoint = new Point(0, 0);
            brush.GradientStops.Add(new GradientStop(Colors.Thistle, 0.0));
            brush.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

            Pen pen = new Pen(brush, 1);

            // The centre comes from the border's size only, not from its Left or Top.
            double dX = rectBorder.Width / 2;
            double dY = rectBorder.Height / 2;

            Point[] ptVertexes = new Point[3];
            switch (m_nType)
            {
                case TOOLBARSCROLLBAR_TYPE.UP:
                    ptVertexes[0] = new Point(dX, dY - nSymbolOffset);
                    ptVertexes[1] = new Point(dX - nSymbolOffset, dY + nSymbolOffset);
                    ptVertexes[2] = new Point(dX + nSymbolOffset, dY + nSymbolOffset);
                    break;
                case TOOLBARSCROLLBAR_TYPE.DOWN:
                    ptVertexes[0] = new Point(dX, dY + nSymbolOffset);
                    ptVertexes[1] = new Point(dX - nSymbolOffset, dY - nSymbolOffset);
                    ptVertexes[2] = new Point(dX + nSymbolOffset, dY - nSymbolOffset);
                    break;
                case TOOLBARSCROLLBAR_TYPE.LEFT:
                    ptVertexes[0] = new Point(dX - nSymbolOffset, dY);
                    ptVertexes[1] = new Point(dX + nSymbolOffset, dY - nSymbolOffset);
                    ptVertexes[2] = new Point(dX + nSymbolOffset, dY + nSymbolOffset);
                    break;
                case TOOLBARSCROLLBAR_TYPE.RIGHT:
                    ptVertexes[0] = new Point(dX + nSymbolOffset, dY);
                    ptVertexes[1] = new Point(dX - nSymbolOffset, dY - nSymbolOffset);
                    ptVertexes[2] = new Point(dX - nSymbolOffset, dY + nSymbolOffset);
                    break;
                default:
                    return;
            }

            drawingContext.DrawGeometry(brush, pen, TallaTorUtil.GetPolygonGeometry(ptVertexes));
        }
    }
}
