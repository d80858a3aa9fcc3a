using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor.SystemManager
{
    /// <summary>
    /// Shared colours with no defaults here; each one is the default Color value until set.
    /// </summary>
    static internal class FlexColors
    {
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
    }
}
