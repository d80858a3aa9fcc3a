namespace TallaTor
{
    /// <summary>
    /// Extra state that picks the glyph of a pin or expander caption button.
    /// </summary>
    public enum BUTTON_ADDITIONAL_INFO
    {
        /// <summary>
        /// No extra state: the owner has none or is not known.
        /// </summary>
        BAI_ERROR = -1,
        /// <summary>
        /// Draws the selected (pinned) pin glyph; DrawFormUtil tests this value as 0.
        /// </summary>
        PINNED = 0,
        UNPINNED = 1,
        /// <summary>
        /// Expander of a collapsed area: draws the collapse glyph.
        /// </summary>
        EXPANDER_BUTTON_SHOW_FEWER = 2,
        /// <summary>
        /// Expander of an expanded area: draws the expand glyph.
        /// </summary>
        EXPANDER_BUTTON_SHOW_MORE = 3
    }
}
