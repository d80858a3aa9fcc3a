namespace TallaTor
{
    /// <summary>
    /// Mouse state of a caption button, picking the theme element it is drawn with. NORMAL to
    /// DISABLED match the Win32 CBS_* theme states.
    /// </summary>
    public enum WIN32_BUTTONSTATE
    {
        /// <summary>
        /// Not yet known; differs from every real state so the first real one forces a redraw.
        /// </summary>
        ERROR = -1,
        NORMAL = 1,
        HOT = 2,
        PRESSED = 3,
        DISABLED = 4
    }
}
