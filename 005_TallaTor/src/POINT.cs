using System.Runtime.InteropServices;

namespace TallaTor
{
    /// <summary>
    /// The Win32 POINT, in pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }
}
