/*
 * Tab visibility as an enum; TAB_VISIBLE is zero and therefore the default value.
 */
namespace TallaTor
{
    public enum TABATTRIBUTE
    {
        TAB_VISIBLE,
        TAB_INVISIBLE
    }
}
