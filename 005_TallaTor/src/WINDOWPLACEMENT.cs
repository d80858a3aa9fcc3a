using System.Runtime.InteropServices;

namespace TallaTor
{
    /// <summary>
    /// The Win32 WINDOWPLACEMENT; length must hold the size of the structure before it is passed
    /// to GetWindowPlacement or SetWindowPlacement.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public uint length;
        public uint flags;
        public uint showCmd;
        public POINT ptMinPosition;
        public POINT ptMaxPosition;
        /// <summary>
        /// The bounds of the window in the normal (restored) state, in workspace coordinates.
        /// </summary>
        public RECT rcNormalPosition;
    }
}
