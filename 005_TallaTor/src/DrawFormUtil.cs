/*
 * Draws window chrome in two independent ways. One method maps a caption-button id, the window
 * state and the button state to a visual style element and paints it into a 32-bit premultiplied
 * ARGB pixel buffer the caller owns. The other methods manage four static off-screen buffers, one
 * per non-client border: RecalculateNcSize computes the border rectangles and allocates the
 * buffers, DrawFrame fills them with a colour that depends on focus, and OnNcPaint copies them
 * onto the window. The buffers start null, so DrawFrame and OnNcPaint do nothing until
 * RecalculateNcSize has run. All of this state is static, so every caller shares a single set of
 * border buffers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TallaTor
{
    public static class DrawFormUtil
    {
        /// <summary>
        /// The border rectangles are measured from the window's outer top-left corner. They start
        /// empty, so DrawFrame's positive-size checks skip every border until RecalculateNcSize
        /// assigns them.
        /// </summary>
        internal static Rectangle m_rectLeftBorder = new Rectangle(0, 0, 0, 0);
        internal static Rectangle m_rectRightBorder = new Rectangle(0, 0, 0, 0);
        internal static Rectangle m_rectTopBorder = new Rectangle(0, 0, 0, 0);
        internal static Rectangle m_rectBottomBorder = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Each buffer owns an off-screen surface for one border. Null means the buffer is not
        /// allocated, either because nothing has been sized yet or because that border has no area.
        /// DestroyAllNcBufferGraphics disposes the buffers and resets these fields to null.
        /// </summary>
        internal static BufferedGraphics m_LeftBorderBufferGraphics = null;
        internal static BufferedGraphics m_RightBorderBufferGraphics = null;
        internal static BufferedGraphics m_TopBorderBufferGraphics = null;
        internal static BufferedGraphics m_BottomBorderBufferGraphics = null;
        /// <summary>
        /// This is the shared context from BufferedGraphicsManager.Current. RecalculateNcSize
        /// raises its MaximumBuffer to the window size so that allocations for strips up to the
        /// full window fit within the context's reusable buffer.
        /// </summary>
        internal static BufferedGraphicsContext m_BufferGraphicContext = BufferedGraphicsManager.Current;

        /// <summary>
        /// Chooses an element from the button id, the window state and the button state, then
        /// paints it over the whole nWidth by nHeight area of buffer. The buffer is read as 32bpp
        /// premultiplied ARGB with nBackBufferStride bytes per row. For example, a 28 by 18 button
        /// with no row padding needs a stride of 28 * 4 = 112 and 112 * 18 = 2016 bytes. Ids
        /// without a drawing branch return before the buffer is touched.
        /// </summary>
        public static void DrawWindowCaptionButton(CAPTION_BUTTONS_ID nID, WIN32_WINDOWSTATE windowstate, WIN32_BUTTONSTATE buttonstate,
                                                   BUTTON_ADDITIONAL_INFO buttoninfo, int nWidth,
                                                   int nHeight, int nBackBufferStride, IntPtr buffer)
        {
            // The renderer starts on the normal close-button element, and SetParameters later
            // switches it to the element the switch picks. VisualStyleRenderer's constructor
            // throws when visual styles are unavailable, so this method depends on them being
            // enabled.
            System.Windows.Forms.VisualStyles.VisualStyleRenderer renderer = new System.Windows.Forms.VisualStyles.VisualStyleRenderer(System.Windows.Forms.VisualStyles.VisualStyleElement.Window.CloseButton.Normal);
            System.Windows.Forms.VisualStyles.VisualStyleElement element = null;

            switch (nID)
            {
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE:    // close button
                    // Any button state other than HOT, PRESSED or DISABLED falls to the Normal
                    // part. The same fallback applies in every switch below.
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.CloseButton.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.CloseButton.Pressed;
                            break;

                        case WIN32_BUTTONSTATE.DISABLED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.CloseButton.Disabled;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.CloseButton.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE:   // maximize button
                    // For a maximized window the maximize slot draws the restore glyph in the
                    // matching state instead of the maximize glyph.
                    if (windowstate == WIN32_WINDOWSTATE.MAXIMIZE)
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Pressed;
                                break;

                            case WIN32_BUTTONSTATE.DISABLED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Disabled;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Normal;
                                break;
                        }
                    }
                    else
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MaxButton.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MaxButton.Pressed;
                                break;

                            case WIN32_BUTTONSTATE.DISABLED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MaxButton.Disabled;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MaxButton.Normal;
                                break;
                        }
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE:    // minimize button
                    // Likewise, for a minimized window the minimize slot draws the restore glyph.
                    if (windowstate == WIN32_WINDOWSTATE.MINIMIZE)
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Pressed;
                                break;

                            case WIN32_BUTTONSTATE.DISABLED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Disabled;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.RestoreButton.Normal;
                                break;
                        }
                    }
                    else
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MinButton.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MinButton.Pressed;
                                break;

                            case WIN32_BUTTONSTATE.DISABLED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MinButton.Disabled;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MinButton.Normal;
                                break;
                        }
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP:    // group button
                    if (windowstate == WIN32_WINDOWSTATE.MINIMIZE)
                    {
                        return;
                    }
                    // The ExplorerBar switches have no DISABLED branch, so a disabled group,
                    // expander or dropdown button draws its Normal part.
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Pressed;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Normal;
                            break;
                    }
                    break;

                // Nothing is drawn for a minimized window; EXPANDER_BUTTON_SHOW_FEWER (collapsed)
                // picks the collapse glyph and any other info value picks the expand glyph.
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_EXPANDER:    // expander button
                    if (windowstate == WIN32_WINDOWSTATE.MINIMIZE)
                    {
                        return;
                    }
                    if (buttoninfo == BUTTON_ADDITIONAL_INFO.EXPANDER_BUTTON_SHOW_FEWER)
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupCollapse.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupCollapse.Pressed;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupCollapse.Normal;
                                break;
                        }
                    }
                    else
                    {
                        switch (buttonstate)
                        {
                            case WIN32_BUTTONSTATE.HOT:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Hot;
                                break;

                            case WIN32_BUTTONSTATE.PRESSED:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Pressed;
                                break;

                            default:
                                element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.NormalGroupExpand.Normal;
                                break;
                        }
                    }
                    break;

                // The dropdown button is drawn with the IEBarMenu part rather than a Window part.
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN:    // dropdown button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.IEBarMenu.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.IEBarMenu.Pressed;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.IEBarMenu.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE:    // MDI close button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiCloseButton.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiCloseButton.Pressed;
                            break;

                        case WIN32_BUTTONSTATE.DISABLED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiCloseButton.Disabled;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiCloseButton.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE:    // MDI restore button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiRestoreButton.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiRestoreButton.Pressed;
                            break;

                        case WIN32_BUTTONSTATE.DISABLED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiRestoreButton.Disabled;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiRestoreButton.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE:   // MDI minimize button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiMinButton.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiMinButton.Pressed;
                            break;

                        case WIN32_BUTTONSTATE.DISABLED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiMinButton.Disabled;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.MdiMinButton.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN:   // pin button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            // buttoninfo is compared as a raw integer. A value of 0 selects the
                            // Selected variants of HeaderPin and any other value selects the plain
                            // ones. For example, buttoninfo 0 with HOT gives SelectedHot, while 1
                            // with HOT gives Hot.
                            element = ((int)buttoninfo == 0) ? System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.SelectedHot : System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = ((int)buttoninfo == 0) ? System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.SelectedPressed : System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.Pressed;
                            break;

                        default:
                            element = ((int)buttoninfo == 0) ? System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.SelectedNormal : System.Windows.Forms.VisualStyles.VisualStyleElement.ExplorerBar.HeaderPin.Normal;
                            break;
                    }
                    break;

                case CAPTION_BUTTONS_ID.HELP_BUTTON:    // help button
                    switch (buttonstate)
                    {
                        case WIN32_BUTTONSTATE.HOT:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.HelpButton.Hot;
                            break;

                        case WIN32_BUTTONSTATE.PRESSED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.HelpButton.Pressed;
                            break;

                        case WIN32_BUTTONSTATE.DISABLED:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.HelpButton.Disabled;
                            break;

                        default:
                            element = System.Windows.Forms.VisualStyles.VisualStyleElement.Window.HelpButton.Normal;
                            break;
                    }
                    break;

                // These ids, and any id not listed, return without creating a bitmap, so the
                // caller's buffer keeps whatever it already held.
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM:
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD:
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD:
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE:
                    return;

                case CAPTION_BUTTONS_ID.CAPTION_EXTENDED_SCROLLBAR:
                    return;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_FITINTOSCREEN:
                    return;

                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_PAGESCOUNTINVIEW:
                    return;

                default:
                    return;
            }

            // Every path that reaches this line has assigned element, because each branch that
            // does not assign one returns early.
            renderer.SetParameters(element);
            Rectangle rect = new Rectangle(0, 0, nWidth, nHeight);
            // The Bitmap wraps the caller's memory directly, so the drawing lands in buffer
            // itself. The buffer must therefore stay valid and unmoved for the lifetime of the
            // Bitmap.
            Bitmap drawing_surface = new Bitmap(nWidth, nHeight, nBackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, buffer);
            Graphics form_graphics = Graphics.FromImage(drawing_surface);
            renderer.DrawBackground(form_graphics, rect);

            // The Graphics is disposed before the Bitmap it draws on. Neither one frees buffer,
            // which remains owned by the caller.
            form_graphics.Dispose();
            drawing_surface.Dispose();
        }

        /// <summary>
        /// Disposes each allocated border buffer and sets its field to null, so DrawFrame and
        /// OnNcPaint skip it. Calling this again is harmless because null fields are skipped. The
        /// border rectangles are not reset.
        /// </summary>
        public static void DestroyAllNcBufferGraphics()
        {
            if (null != m_LeftBorderBufferGraphics)
            {
                m_LeftBorderBufferGraphics.Dispose();
                m_LeftBorderBufferGraphics = null;
            }

            if (null != m_RightBorderBufferGraphics)
            {
                m_RightBorderBufferGraphics.Dispose();
                m_RightBorderBufferGraphics = null;
            }

            if (null != m_TopBorderBufferGraphics)
            {
                m_TopBorderBufferGraphics.Dispose();
                m_TopBorderBufferGraphics = null;
            }

            if (null != m_BottomBorderBufferGraphics)
            {
                m_BottomBorderBufferGraphics.Dispose();
                m_BottomBorderBufferGraphics = null;
            }
        }

        /// <summary>
        /// Rebuilds the four border buffers for a window of nWidth by nHeight with the given border
        /// thicknesses. The top and bottom strips span the full width; the left and right strips
        /// fill the height between them. Example: 800x600 with left 4, top 30, right 4 and bottom 4
        /// gives left (0,30,4,566), right (796,30,4,566), top (0,0,800,30) and bottom
        /// (0,596,800,4).
        /// </summary>
        public static void RecalculateNcSize(IntPtr hWnd, int nWidth, int nHeight, int nLeftBorderWidth, int nTopBorderWidth, int nRightBorderWidth, int nBottomBorderWidth)
        {
            IntPtr hDC = Win32Functions.GetWindowDC(hWnd);
            // A zero handle skips all sizing, so the previous rectangles and buffers stay in
            // place. ReleaseDC is still called afterwards with that zero handle.
            if (IntPtr.Zero != hDC)
            {
                Graphics g;
                g = Graphics.FromHdc(hDC);

                // The maximum is one pixel larger than the window in each direction, so even the
                // full-width top and bottom strips stay within the context's limit.
                m_BufferGraphicContext.MaximumBuffer = new Size(nWidth + 1, nHeight + 1);

                // The old buffers are disposed before reallocating, so no buffer sized for the
                // previous window survives alongside the new ones.
                DestroyAllNcBufferGraphics();

                m_rectLeftBorder = new Rectangle(0, nTopBorderWidth, nLeftBorderWidth, nHeight - nTopBorderWidth - nBottomBorderWidth);
                // A border whose width or height comes out zero or negative gets no buffer, and
                // its field stays null after the destroy call. This happens, for example, when
                // nHeight is less than the top and bottom borders combined.
                if ((0 < m_rectLeftBorder.Width) && (0 < m_rectLeftBorder.Height))
                {
                    m_LeftBorderBufferGraphics = m_BufferGraphicContext.Allocate(g, m_rectLeftBorder);
                }

                m_rectRightBorder = new Rectangle(nWidth - nRightBorderWidth, nTopBorderWidth, nRightBorderWidth, nHeight - nTopBorderWidth - nBottomBorderWidth);
                if ((0 < m_rectRightBorder.Width) && (0 < m_rectRightBorder.Height))
                {
                    m_RightBorderBufferGraphics = m_BufferGraphicContext.Allocate(g, m_rectRightBorder);
                }

                m_rectTopBorder = new Rectangle(0, 0, nWidth, nTopBorderWidth);
                if ((0 < m_rectTopBorder.Width) && (0 < m_rectTopBorder.Height))
                {
                    m_TopBorderBufferGraphics = m_BufferGraphicContext.Allocate(g, m_rectTopBorder);
                }

                m_rectBottomBorder = new Rectangle(0, nHeight - nBottomBorderWidth, nWidth, nBottomBorderWidth);
                if ((0 < m_rectBottomBorder.Width) && (0 < m_rectBottomBorder.Height))
                {
                    m_BottomBorderBufferGraphics = m_BufferGraphicContext.Allocate(g, m_rectBottomBorder);
                }

                // g only serves as the target for Allocate. Once g is disposed, the buffers must
                // be rendered to an explicitly supplied Graphics, as OnNcPaint does, rather than
                // to their original target.
                g.Dispose();
                g = null;
            }
            Win32Functions.ReleaseDC(hWnd, hDC);
        }

        /// <summary>
        /// Copies each allocated border buffer onto a new Graphics for the window DC. Each buffer
        /// draws at the rectangle it was allocated for, so only the border strips are painted. Null
        /// buffers are skipped, so before any sizing nothing is drawn.
        /// </summary>
        public static void OnNcPaint(IntPtr hWnd)
        {
            IntPtr hDC = Win32Functions.GetWindowDC(hWnd);
            if (IntPtr.Zero != hDC)
            {
                Graphics g;
                g = Graphics.FromHdc(hDC);

                if (null != m_LeftBorderBufferGraphics)
                {
                    m_LeftBorderBufferGraphics.Render(g);
                }
                if (null != m_RightBorderBufferGraphics)
                {
                    m_RightBorderBufferGraphics.Render(g);
                }
                if (null != m_TopBorderBufferGraphics)
                {
                    m_TopBorderBufferGraphics.Render(g);
                }
                if (null != m_BottomBorderBufferGraphics)
                {
                    m_BottomBorderBufferGraphics.Render(g);
                }

                g.Dispose();
                g = null;
            }

            // ReleaseDC runs whether or not a handle was obtained, which pairs it with the
            // GetWindowDC call above.
            Win32Functions.ReleaseDC(hWnd, hDC);
        }

        /// <summary>
        /// Fills every allocated border buffer with one opaque colour: (123,164,224) when focused
        /// and (227,239,255) otherwise. Only the off-screen buffers change; nothing reaches the
        /// screen until OnNcPaint renders them.
        /// </summary>
        public static void DrawFrame(bool bFocused)
        {
            SolidBrush solidBrush;
            solidBrush = new SolidBrush((true == bFocused) ? Color.FromArgb(255, 123, 164, 224) : Color.FromArgb(255, 227, 239, 255));

            if ((0 < m_rectLeftBorder.Width) && (0 < m_rectLeftBorder.Height) && (null != m_LeftBorderBufferGraphics))
            {
                // FillRectangle uses the same window-coordinate rectangle the buffer was allocated
                // with, which is what places the colour inside that buffer's surface.
                m_LeftBorderBufferGraphics.Graphics.FillRectangle(solidBrush, m_rectLeftBorder);
            }
            if ((0 < m_rectRightBorder.Width) && (0 < m_rectRightBorder.Height) && (null != m_RightBorderBufferGraphics))
            {
                m_RightBorderBufferGraphics.Graphics.FillRectangle(solidBrush, m_rectRightBorder);
            }
            if ((0 < m_rectTopBorder.Width) && (0 < m_rectTopBorder.Height) && (null != m_TopBorderBufferGraphics))
            {
                m_TopBorderBufferGraphics.Graphics.FillRectangle(solidBrush, m_rectTopBorder);
            }
            if ((0 < m_rectBottomBorder.Width) && (0 < m_rectBottomBorder.Height) && (null != m_BottomBorderBufferGraphics))
            {
                m_BottomBorderBufferGraphics.Graphics.FillRectangle(solidBrush, m_rectBottomBorder);
            }

            // The brush is created once per call, shared by all four fills and disposed
            // afterwards.
            solidBrush.Dispose();
            solidBrush = null;
        }
    }
}
