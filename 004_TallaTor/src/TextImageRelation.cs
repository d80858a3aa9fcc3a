/*
 * Relative placement of image and text: Overlay is zero and the others are the powers of two 1, 2,
 * 4 and 8.
 */
using System.Windows.Controls;
using System.Windows;

namespace TallaTor
{
    /// <summary>
    /// ImageText：在有文字和影像的情況下，影像和文字的相對位置。
    /// </summary>
    public enum TextImageRelation
    {
        Overlay = 0,
        ImageAboveText = 1,
        TextAboveImage = 2,
        ImageBeforeText = 4,
        TextBeforeImage = 8
    }
}
