/*
 * Supplies shared colours in two kinds. Four settable static colours read as all-zero, fully
 * transparent values until assigned. Three read-only toolstrip gradient stops are taken from the
 * WinForms professional colour table and converted to WPF colours on every read, with nothing
 * cached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor.SystemManager
{
    static internal class FlexColors
    {
        /// <summary>
        /// The setter accepts any colour and raises no change event, so controls only see a new
        /// value the next time they read it.
        /// </summary>
        static public Color PanelActiveColor
        {
            get;
            set;
        }

        static public Color PanelInactiveColor
        {
            get;
            set;
        }

        static public Color DropdownButtonDecoratorColor
        {
            get;
            set;
        }

        static public Color ListItemPopupToolTipBackgroundColor
        {
            get;
            set;
        }

        /// <summary>
        /// The three stops, top, middle and bottom, of the toolstrip gradient of the Windows colour
        /// scheme (the WinForms ProfessionalColors of the same names). The theme does not set them.
        /// </summary>
        static public Color ToolStripGradientBegin
        {
            get
            {
                System.Drawing.Color color = System.Windows.Forms.ProfessionalColors.ToolStripGradientBegin;
                // System.Drawing.Color and System.Windows.Media.Color are separate types with no
                // conversion between them, so the four channels are copied one by one, alpha
                // included.
                return Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        static public Color ToolStripGradientMiddle
        {
            get
            {
                System.Drawing.Color color = System.Windows.Forms.ProfessionalColors.ToolStripGradientMiddle;
                return Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        static public Color ToolStripGradientEnd
        {
            get
            {
                System.Drawing.Color color = System.Windows.Forms.ProfessionalColors.ToolStripGradientEnd;
                return Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }
    }
}
