namespace TallaTor
{
    /// <summary>
    /// 工具列ScrollBar按鈕位置
    /// </summary>
    public enum TOOLBARSCROLLBAR_TYPE
    {
        /// <summary>
        /// UNKNOWN is -1, so UP is 0 and is also the value of an unset field, not UNKNOWN.
        /// </summary>
        UNKNOWN = -1,    // 尚未設定位置
        UP,                       // 上方
        DOWN,                   // 下方
        LEFT,                     // 左側
        RIGHT,                    // 右側
    }
}
