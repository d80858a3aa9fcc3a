/*
 * Holds the brushes shared across the controls as static auto-properties with no initializers, so
 * each one reads null until other code assigns it, and a reader that paints with it before then
 * gets a null brush. Storage is per process: one assignment changes what every later reader sees,
 * while a control that already copied the reference keeps the old brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor.SystemManager
{
    static internal class FlexBrushes
    {
        static internal Brush ToolItemBackgroundAnimatedBrush
        {
            get;
            set;
        }

        static internal Brush DockingIndicatorSelectedBrush
        {
            get;
            set;
        }

        static internal Brush DockingIndicatorBrush
        {
            get;
            set;
        }

        static internal Brush ToolItemBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush DropdownIconAreaBackgroundBrush
        {
            get;
            set;
        }

        /// <summary>
        /// The dropdown menu's background brush
        /// </summary>
        static internal Brush DropdownMenuBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush DropdownCheckAreaBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush PanelTabBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush DocumentTabBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush MinimizedDocumentTabBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush AutoHidenBarBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush ExtendedPanelBackgroundBrush
        {
            get;
            set;
        }

        static internal Brush TaskgroupHeaderBackgroundBrush
        {
            get;
            set;
        }

        /// <summary>
        /// These last three are declared public, yet the class itself is internal, so like the rest
        /// they can only be reached from within this assembly.
        /// </summary>
        static public Brush HitBorderBrush
        {
            get;
            set;
        }

        static public Brush CheckedBorderBrush
        {
            get;
            set;
        }

        static public Brush ListItemHighLightedBrush
        {
            get;
            set;
        }
    }
}
