namespace TallaTor
{
    /// <summary>
    /// The values of HitResult on the MDI window, documents, panels and toolbars: which part of
    /// the control the mouse is over. The window returns them from WM_NCHITTEST, so the values up
    /// to HTBOTTOMRIGHT are the Win32 HT* codes of the same name and must not be renumbered.
    /// </summary>
    public static class HitTestValues
    {
        public const int HTNOWHERE = 0;
        public const int HTCLIENT = 1;
        /// <summary>
        /// The caption or drag area: a drag here moves the control.
        /// </summary>
        public const int HTCAPTION = 2;
        /// <summary>
        /// The borders and corners: a drag here resizes the control.
        /// </summary>
        public const int HTLEFT = 10;
        public const int HTRIGHT = 11;
        public const int HTTOP = 12;
        public const int HTTOPLEFT = 13;
        public const int HTTOPRIGHT = 14;
        public const int HTBOTTOM = 15;
        public const int HTBOTTOMLEFT = 16;
        public const int HTBOTTOMRIGHT = 17;
        /// <summary>
        /// A caption button of a document and the pin area of a toolbar. These have no Win32
        /// code and are never returned from WM_NCHITTEST, so they lie above the Win32 range.
        /// </summary>
        public const int HTCAPTIONBUTTON = 100;
        public const int HTPINAREA = 101;
    }
}
