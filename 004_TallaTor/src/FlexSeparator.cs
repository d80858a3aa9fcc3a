/*
 * Draws a separator as one dark gray horizontal line at half its height, shifted right when its
 * parent is a FlexDropDownMenu. In customization mode the line thickens to mark the selected item
 * or a hit. Hit testing succeeds only in that mode, comparing a mouse position in MDI frame
 * coordinates with the item's bounds. The parameterless HitTest reads the current mouse position
 * and hands it to the point overload.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor
{
    [ToolboxBrowsableAttribute(true)]
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    public class FlexSeparator : FlexBaseToolItem
    {
        public FlexSeparator()
        {
        }

        static FlexSeparator()
        {
            // Makes WPF look up a default style keyed by FlexSeparator's own type rather than the
            // base item's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexSeparator),
                           new FrameworkPropertyMetadata(typeof(FlexSeparator)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (DesignMode)
            {
                base.OnRender(drawingContext);
            }

            double lt = LeftContextPos();

            SolidColorBrush brush = new SolidColorBrush(Colors.DarkGray);
            double thickness = 1.0;
            // Thickness is 5 for the item selected during customization, 3 when Hit is true, and 1
            // otherwise or outside customization mode.
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                if (TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
                {
                    thickness = 5.0;
                }
                else if (Hit)
                {
                    thickness = 3.0;
                }
            }
            Pen pen = new Pen(brush, thickness);

            double h = Height / 2.0;
            Point pt1 = new Point(lt + 3.0, h);
            // Example: Width 100 and LeftContextPos 16 give a line from x=19 to x=94.
            Point pt2 = new Point(Width - 6.0, h);
            drawingContext.DrawLine(pen, pt1, pt2);
        }

        /// <summary>
        /// Returns NaN unless the parent is a FlexDropDownMenu. Otherwise it adds IconSize for a
        /// check column and again for an icon column, and reserves one IconSize when neither
        /// exists, so IconSize 16 gives 16 or 32.
        /// </summary>
        internal double LeftContextPos()
        {
            if (Parent == null)
            {
                return Double.NaN;
            }

            if (!(Parent is FlexDropDownMenu))
            {
                return Double.NaN;
            }

            FlexDropDownMenu dropDownMenu = Parent as FlexDropDownMenu;
            double left = 0;
            if (dropDownMenu.IsCheckable)
            {
                left += dropDownMenu.IconSize;
            }

            if (dropDownMenu.HasIcon)
            {
                left += dropDownMenu.IconSize;
            }

            if (!dropDownMenu.HasIcon && !dropDownMenu.IsCheckable)
            {
                left += dropDownMenu.IconSize;
            }

            return left;
        }

        public override bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (!TorsaVoToolItemManager.CustomizationMode)
            {
                return false;
            }

            if (Parent == null)
            {
                return false;
            }

            // Empty bounds count as a miss.
            Rect r = BoundsAtMDIFrame;
            if (r.IsEmpty)
            {
                return false;
            }

            return r.Contains(ptMousePosAtMDIFrame);
        }

        internal override bool HitTest()
        {
            if (!TorsaVoToolItemManager.CustomizationMode)
            {
                return false;
            }

            // Bounds are checked before the mouse position is read.
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            // get current mouse position
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptMousePosAtMDIFrame);
        }
    }
}
