using System.Runtime.InteropServices;

namespace TallaTor
{
    /// <summary>
    /// The Win32 RECT: right and bottom are exclusive, so the width is nRight - nLeft.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int nLeft;
        public int nTop;
        public int nRight;
        public int nBottom;
    }
}
