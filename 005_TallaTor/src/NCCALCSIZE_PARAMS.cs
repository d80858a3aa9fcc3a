using System;
using System.Runtime.InteropServices;

namespace TallaTor
{
    /// <summary>
    /// The Win32 NCCALCSIZE_PARAMS that lParam points to in WM_NCCALCSIZE when wParam is non-zero.
    /// On entry m_arrRect1 holds the new window rectangle; on return it must hold the new client
    /// rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NCCALCSIZE_PARAMS
    {
        public RECT m_arrRect1;
        public RECT m_arrRect2;
        public RECT m_arrRect3;
        public IntPtr m_lpWindowPos;
    }
}
