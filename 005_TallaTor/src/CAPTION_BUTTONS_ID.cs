namespace TallaTor
{
    /// <summary>
    /// Identifies a caption button of a window, document, panel or extended panel. A caption
    /// panel finds its buttons by this ID, so each panel holds at most one button of each kind.
    /// </summary>
    public enum CAPTION_BUTTONS_ID
    {
        /// <summary>
        /// No button, e.g. no button under the mouse.
        /// </summary>
        CAPTION_BUTTON_NONE = -1,
        CAPTION_BUTTON_CLOSE,
        CAPTION_BUTTON_MINIMIZE,
        /// <summary>
        /// Maximize, drawn as restore while the window is maximized.
        /// </summary>
        CAPTION_BUTTON_MAXIMIZE,
        /// <summary>
        /// The small close, minimize and restore buttons of an MDI document.
        /// </summary>
        CAPTION_BUTTON_MDICLOSE,
        CAPTION_BUTTON_MDIMINIMIZE,
        CAPTION_BUTTON_MDIRESTORE,
        /// <summary>
        /// The auto-hide pin of a panel and the pin of the ribbon menu.
        /// </summary>
        CAPTION_BUTTON_PIN,
        CAPTION_BUTTON_SYSTEM,
        CAPTION_BUTTON_DROPDOWN,
        CAPTION_BUTTON_GROUP,
        CAPTION_BUTTON_EXPANDER,
        CAPTION_BUTTON_BACKWARD,
        CAPTION_BUTTON_FORWARD,
        CAPTION_BUTTON_FITINTOSCREEN,
        CAPTION_BUTTON_PAGESCOUNTINVIEW,
        CAPTION_BUTTON_TASKBROWSE,
        /// <summary>
        /// The scroll bar of the bottom extended panel, reported as a button when hit.
        /// </summary>
        CAPTION_EXTENDED_SCROLLBAR,
        HELP_BUTTON,
        CAPTION_BUTTON_SYNCHRONIZE,
        CAPTION_BUTTON_ACTIVATE
    }
}
