namespace TallaTor
{
    /// <summary>
    /// 定義矩形的八個位置
    /// <para>PositionOffset.GetOffset 可以計算指定頂點位置與矩形間的向量</para>
    /// </summary>
    public enum Position
    {
        /// <summary>
        /// Values run clockwise from the top-left corner, 0 to 7: corners get even numbers and edge
        /// midpoints get odd ones.
        /// </summary>
        LEFTTOP,                        // 左上頂點
        TOP,                               // 上邊中點
        RIGHTTOP,                       // 右上頂點
        RIGHT,                            // 右邊中點
        RIGHTBOTTOM,                // 右下頂點
        BOTTOM,                        // 下邊中點
        LEFTBOTTOM,                 // 左下頂點
        LEFT,                              // 左邊中點
    }
}
