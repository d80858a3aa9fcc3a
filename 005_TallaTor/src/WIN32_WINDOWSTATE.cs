namespace TallaTor
{
    /// <summary>
    /// State of the window that owns a caption button; it decides, for example, whether the
    /// maximize button shows the restore glyph.
    /// </summary>
    public enum WIN32_WINDOWSTATE
    {
        /// <summary>
        /// Not yet known; differs from every real state so the first real one forces a redraw.
        /// </summary>
        ERROR = -1,
        NORMAL = 0,
        MINIMIZE = 1,
        MAXIMIZE = 2
    }
}
