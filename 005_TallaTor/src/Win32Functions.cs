using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TallaTor
{
    /// <summary>
    /// The Win32 functions and message constants used by the custom window frame and the dialogs.
    /// Each constant matches the Windows SDK value of the same name, so they must not be
    /// renumbered.
    /// </summary>
    public static class Win32Functions
    {
        public const int WM_SETTEXT = 0x000C;
        public const int WM_ACTIVATEAPP = 0x001C;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_STYLECHANGING = 0x007C;
        public const int WM_STYLECHANGED = 0x007D;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_NCPAINT = 0x0085;
        public const int WM_NCACTIVATE = 0x0086;

        /// <summary>
        /// Bits of WINDOWPOS.flags.
        /// </summary>
        public const uint SWP_SHOWWINDOW = 0x0040;
        public const uint SWP_HIDEWINDOW = 0x0080;

        /// <summary>
        /// GetDeviceCaps indexes for the logical pixels per inch of the screen.
        /// </summary>
        public const int LOGPIXELSX = DEVICECAPS_PARAMETER.LOGPIXELSX;
        public const int LOGPIXELSY = DEVICECAPS_PARAMETER.LOGPIXELSY;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref POINT lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetCursorPos(int nX, int nY);

        /// <summary>
        /// The length field of lpwndpl must be set to the size of WINDOWPLACEMENT before the call.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// The DC covers the whole window, frame included; each one must be given back with
        /// ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        /// <summary>
        /// Returns the number of characters copied into lpReturnedString, without the
        /// terminating null; a file name without a path is looked for in the Windows folder.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
                                                         StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int nMsg, int wParam, int lParam);

        /// <summary>
        /// The low 16 bits of a message parameter, sign-extended, so a screen x-coordinate left of
        /// the primary monitor comes back negative.
        /// </summary>
        public static int LoWord(int nValue)
        {
            return (short)(nValue & 0xFFFF);
        }

        /// <summary>
        /// The high 16 bits of a message parameter, sign-extended like LoWord.
        /// </summary>
        public static int HiWord(int nValue)
        {
            return (short)((nValue >> 16) & 0xFFFF);
        }
    }
}
