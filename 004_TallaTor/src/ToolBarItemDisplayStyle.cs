/*
 * ImageAndText equals 3, which is the bitwise OR of Text (1) and Image (2).
 */
namespace TallaTor
{
    /// <summary>
    /// 影像和文字的呈現方式
    /// </summary>
    public enum ToolBarItemDisplayStyle
    {
        None = 0,
        Text = 1,
        Image = 2,
        ImageAndText = 3
    }
}
