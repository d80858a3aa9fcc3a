using System;
using System.Runtime.InteropServices;

namespace TallaTor
{
    /// <summary>
    /// The Win32 WINDOWPOS that lParam points to in WM_WINDOWPOSCHANGING and WM_WINDOWPOSCHANGED;
    /// flags holds the SWP_* bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public uint flags;
    }
}
