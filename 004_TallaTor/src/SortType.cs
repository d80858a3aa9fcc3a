/*
 * Sort direction, with NONE set to -1 so that ASCENDING is zero and DESCENDING is one.
 */
namespace TallaTor
{
    public enum SortType
    {
        NONE = -1,
        ASCENDING,       // 升冪排序
        DESCENDING,      // 降冪排序
    }
}
