/*
 * Task button sizes, each tagged with Description text; UNKNOWN is -1, so SMALL is zero and the
 * default.
 */
using System.ComponentModel;

namespace TallaTor
{
    public enum TaskButtonType
    {
        [Description("None")]
        UNKNOWN = -1, 
        [Description("Small")]
        SMALL, 
        [Description("Vertical")]
        VERTICAL_MEDIUM,  
        [Description("Horizontal")]
        HORIZONTAL_MEDIUM, 
        [Description("Large")]
        LARGE
    }
}
