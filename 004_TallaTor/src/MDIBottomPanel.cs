/*
 * Runs the bottom docking strip of the MDI frame. It stacks a wrapping band of auto-hidden tab
 * bars on top of a column of virtual tool strips. Measuring, arranging and placement queries all
 * walk the bars with the same row rule: each bar moves the x offset by its width minus 20, so
 * neighbours overlap, and a new row starts once the next bar would reach the panel width. Update
 * asks the MDI frame for the panel height and then attaches or detaches the panel, using the
 * floating bottom panel in full-view mode and the MDI frame otherwise. The remaining methods
 * answer toolbar drag-and-drop and placement questions in MDI frame coordinates, and save tool
 * strip IDs into the settings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Children holds the AutoHidenBar elements. The virtual tool strips in m_lsVirtualToolStrips
    /// are positioned by setting their Bounds, not by calling Arrange on them.
    /// </summary>
    internal class MDIBottomPanel : SidePanel
    {
        public MDIBottomPanel()
        {
            // Marks this panel's docking side as bottom for the shared side-panel logic.
            FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
        }
        static MDIBottomPanel()
        {
            // Points WPF's default style lookup at a style keyed by this type instead of the
            // SidePanel one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MDIBottomPanel),
                    new FrameworkPropertyMetadata(typeof(MDIBottomPanel)));
        }
        #region override
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Draws nothing in design mode or before an MDI parent exists. Otherwise it fills the
            // full Width x Height with Background and no border, since the pen is null.
            if (DesignMode || TallaTorDockingManager.MDIParent == null)
                return;
            Rect rect = new Rect(0, 0, Width, Height);
            drawingContext.DrawRectangle(Background, null, rect);
        }
        #endregion
        /// <summary>
        /// Skips bars that are already children, so this method never adds the same bar twice.
        /// </summary>
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            if (Children.Contains(bar))
                return;
            Children.Add(bar);
        }
        /// <summary>
        /// Returns false when the bar is not a child, so callers can tell whether anything was
        /// removed.
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!Children.Contains(bar))
                return false;
            Children.Remove(bar);
            return true;
        }
        /// <summary>
        /// Returns the height needed at width dWidth: the rows of auto-hidden bars plus the summed
        /// tool strip heights. For example, 2 rows of item height h and strips of 30 and 25 give 2h
        /// + 55.
        /// </summary>
        internal double MeasureSize(double dWidth)
        {
            double dHeight = MeasureAutoHidenAreaHeight(dWidth);
            double dToolHeight = MeasureToolBarAreaHeight();
            double fSumHeight = dToolHeight + dHeight;
            return fSumHeight;
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            // Gives each tool strip the panel width and its own measured height before the base
            // class measures the children.
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                double dHei = virtualToolStrip.MeasureHeight();
                virtualToolStrip.Width = Width;
                virtualToolStrip.Height = dHei;
            }
            return base.MeasureOverride(availableSize);
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Without an explicit Width and Height (NaN), nothing is arranged and the offered size
            // is returned unchanged.
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return arrangeSize;

            TallaTorUtil.SetPassInitialMeasure(this, true);

            double dAutoHideLeft = 0.0;
            double dAutoHideTop = 0.0;
            bool bNewLine = false;
            bool bLayouted = false;
            foreach (UIElement child in Children)
            {
                if (child is AutoHidenBar)
                {
                    AutoHidenBar bar = child as AutoHidenBar;
                    // Bars that are animating, or whose panel has not finished its first layout,
                    // take no space and are not arranged.
                    if (!bar.IsAnimating && bar.AssociatedPanel.FirstLayoutDone)
                    {
                        bLayouted = true;
                        // The wrap flag set after a bar is placed only takes effect before the
                        // next bar. A bar that crosses the right edge therefore stays on the
                        // current row.
                        if (bNewLine)
                        {
                            dAutoHideLeft = 0.0;
                            dAutoHideTop += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                            bNewLine = false;
                        }
                        if (bar.IsTranslating)
                        {
                            bar.Animated();
                        }
                        else
                        {
                            bar.Arrange(new Rect(dAutoHideLeft, dAutoHideTop, bar.Width, bar.Height));
                        }

                        // Worked example with bars of width 100 and a Width of 250. Bar 1 goes at
                        // x 0 and left becomes 80; 80 + 100 < 250. Bar 2 goes at x 80 and left
                        // becomes 160; 160 + 100 >= 250, so bar 3 goes at x 0 on the next row.
                        dAutoHideLeft += (bar.Width - 20);
                        if (dAutoHideLeft + bar.Width >= Width)
                            bNewLine = true;
                    }
                }
            }
            // Adds the height of the current, unfinished row only if at least one bar was placed.
            // Tool strips then start below the last bar row, or at 0 when there are no bars.
            if (bLayouted)
                dAutoHideTop += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;

            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            // Strips are placed from last to first, each directly below the one before, so the
            // last strip in the list sits topmost.
            for (int i = nVirtualToolStripCount - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                // A strip that is translating runs its animation instead of being placed, but it
                // still takes up its height in the stack.
                if (virtualToolStrip.IsTranslating)
                    virtualToolStrip.AnimatedVirtualToolStrip();
                else
                {
                    Rect rc = new Rect(0, dAutoHideTop, virtualToolStrip.Width, virtualToolStrip.Height);
                    virtualToolStrip.Bounds = rc;
                }
                dAutoHideTop += virtualToolStrip.Height;
            }

            return arrangeSize;
        }
        #region tool function
        protected double MeasureAutoHidenAreaHeight(double dAvailableWidth)
        {
            double dLeft = 0.0;
            double dTop = 0.0;
            // Starting with the wrap flag set makes the first counted bar add the first row. The
            // result is rows times the item height, and 0 when no bar counts.
            bool bNewLine = true;
            foreach (UIElement uiElement in Children)
            {
                if (uiElement == null || !(uiElement is AutoHidenBar))
                    continue;
                AutoHidenBar bar = uiElement as AutoHidenBar;
                if (bar.IsAnimating)
                    continue;
                // Bars whose panel has not done its first layout are counted only while the MDI
                // parent is doing its first-layout initialization.
                if (!bar.AssociatedPanel.FirstLayoutDone && !TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit)
                    continue;
                // A tab-page panel's bar is left out while its parent tab sheet's AnimatePanel is
                // animating.
                if (bar.AssociatedPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(bar.AssociatedPanel.ParentTabSheetID);
                    if (tabSheet != null && tabSheet.AnimatePanel.IsAnimating)
                        continue;
                }
                if (bNewLine)
                {
                    dLeft = 0.0;
                    dTop += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bNewLine = false;
                }
                dLeft += bar.Width - 20;
                if (dLeft + bar.Width >= dAvailableWidth)
                    bNewLine = true;
            }
            return dTop;
        }
        protected double MeasureToolBarAreaHeight()
        {
            double dSumHeight = 0.0;
            double dHeight;
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                // A strip whose only toolbar is animating adds no height.
                if (virtualToolStrip.GetToolBarsCount() == 1 && virtualToolStrip.GetToolBar(0).IsAnimating)
                    continue;
                dHeight = virtualToolStrip.MeasureHeight();
                dSumHeight += dHeight;
            }
            return dSumHeight;
        }
        /// <summary>
        /// Returns the Y, in MDI frame coordinates, for the top of a docked toolbar. It uses the
        /// top of the strip under the mouse if there is one. Otherwise, in full view, it uses the
        /// top of the visible bottom panel minus the toolbar height, or the frame height minus the
        /// status bar height and the toolbar height. Outside full view it uses the client area
        /// bottom minus the toolbar height.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point pt = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVXSCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nVXSCount; i++)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                if (virtualToolStrip.HitTest(pt))
                {
                    Rect rc = virtualToolStrip.BoundsAtMDIFrame;
                    Point ptTL = rc.TopLeft;
                    return ptTL.Y;
                }
            }
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (!TallaTorUtil.IsSidePanelHiden(this))
                {
                    Rect rcBottomPanel = this.BoundsAtMDIFrame;
                    if (!rcBottomPanel.IsEmpty && rcBottomPanel.Width > 0 && rcBottomPanel.Height > 0)
                        return rcBottomPanel.Top - toolbar.GetHeight();
                }
                return (TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.StatusBar.Height - toolbar.GetHeight());
            }

            return TallaTorDockingManager.MDIParent.MDIClientAreaBounds.Bottom - toolbar.GetHeight();
        }

        /// <summary>
        /// Reports the strip index and toolbar index for an insert at the mouse position. Returns
        /// false when there are no strips or when no strip is hit.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
        {
            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            if (nVirtualToolStripCount == 0)
            {
                return false;
            }
            Point pt = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int j = 0; j < nVirtualToolStripCount; j++)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[j];
                if (virtualToolStrip.GetToolBarInsertPosition(pt, ref nHitToolBarIndex))
                {
                    nHitVirtualToolStripIndex = j;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the overload above, but it also picks the insert mode. If the mouse is in the lower
        /// third of the hit strip, the mode is INSERT_FRONT with index 0. For example, with a strip
        /// top of 100 and height 30, y 125 gives INSERT_FRONT, while y 110 gives INSERT and keeps
        /// the strip's index.
        /// </summary>
        internal bool GetToolBarInsertPosition(
                ref ToolBarInsertPos nInsertPos,
                ref VirtualToolStrip hitVirtualToolStrip,
                ref int nHitToolBarIndex)
        {
            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            if (nVirtualToolStripCount == 0)
            {
                return false;
            }

            Point pt = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int i = 0; i < nVirtualToolStripCount; i++)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                if (virtualToolStrip.GetToolBarInsertPosition(pt, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = virtualToolStrip;
                    Rect rect = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double dTop = rect.Top;
                    double dHeight = rect.Height;
                    if (pt.Y > dTop + 2 * dHeight / 3)
                    {
                        nHitToolBarIndex = 0;
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                    }
                    else
                        nInsertPos = ToolBarInsertPos.INSERT;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each strip saves its own settings, and its ID is recorded under the bottom side only
        /// when MDIWindowSettings exists.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                virtualToolStrip.SaveSettings();
                if (TallaTorDockingManager.MDIParent.MDIWindowSettings != null)
                    TallaTorDockingManager.MDIParent.MDIWindowSettings.AddVirtualToolStripID(FLEX_DOCKING_ALIGN.BOTTOM, virtualToolStrip.ID);
            }
        }

        /// <summary>
        /// Returns the expected bounds of a toolbar, in MDI frame coordinates, for the given strip
        /// index. When that strip has bounds, the toolbar is aligned to the strip's bottom. When
        /// the strip's bounds are empty, a neighbour is used. In every other case the panel or
        /// frame is used as the fallback.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size size = toolbar.MeasureSize(true, nDock);
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect rc = virtualToolStrip.BoundsAtMDIFrame;
                if (rc.IsEmpty)
                {
                    // A previous strip is consulted for indexes above 0; the next strip is
                    // consulted only for index 0. If that neighbour is also empty, control falls
                    // through to the fallbacks below.
                    if (nVirtualToolStripIndex > 0)
                    {
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rc = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rc.IsEmpty)
                            return new Rect(rc.Left, rc.Top + size.Height, size.Width, size.Height);
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rc = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rc.IsEmpty)
                            return new Rect(rc.Left, rc.Bottom + size.Height, size.Width, size.Height);
                    }

                }
                else
                    return new Rect(rc.Left, rc.Bottom - size.Height, size.Width, size.Height);
            }
            Rect rcMargin = Rect.Empty;
            // A toolbar that is already a child and has bounds keeps its current bounds.
            if (Children.Contains(toolbar))
            {//float tool bar

                rcMargin = toolbar.BoundsAtMDIFrame;
                if (!rcMargin.IsEmpty)
                    return rcMargin;
            }

            Rect rcFrame;
            // When the panel is hidden, the toolbar is centred at the bottom of the frame area
            // that excludes margins. For example, an 800x600 frame and a 200x30 toolbar give (300,
            // 570, 200, 30).
            if (TallaTorUtil.IsSidePanelHiden(this))
            {
                rcFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                if (rcFrame.IsEmpty)
                    return Rect.Empty;

                rcMargin = new Rect((rcFrame.Width - size.Width) / 2, rcFrame.Height - size.Height, size.Width, size.Height);
                return rcMargin;
            }

            if (this.Parent != null)
                rcMargin = BoundsAtMDIFrame;

            // With no usable panel bounds, the anchor is a zero-size rect at the frame height
            // minus the status bar height. A missing status bar, or one with a NaN height, counts
            // as 0.
            if (rcMargin.IsEmpty)
            {
                rcFrame = TallaTorDockingManager.MDIParent.MDIFrameBounds;
                double dStatusBarHeight = TallaTorDockingManager.MDIParent.StatusPanel.StatusBar == null || double.IsNaN(TallaTorDockingManager.MDIParent.StatusPanel.StatusBar.Height) ? 0.0 : TallaTorDockingManager.MDIParent.StatusPanel.StatusBar.Height;
                if (rcFrame.IsEmpty)
                    return Rect.Empty;
                rcMargin = new Rect(0, rcFrame.Height - dStatusBarHeight, 0, 0);
            }
            double dHeight = MeasureAutoHidenAreaHeight(Width);

            // Places the toolbar's bottom at the anchor top, moved down by the current auto-hidden
            // area height.
            Rect rectSWT = new Rect(rcMargin.Left, rcMargin.Top - size.Height + dHeight, size.Width, size.Height);

            return rectSWT;
        }
        #endregion
        #region Adjust panel size
        /// <summary>
        /// Returns false without changing anything when the computed height is NaN or negative. It
        /// also returns false when the height is within 1 of the current Height and ForceUpdate is
        /// not set; for example, a Height of 120 and a computed 120.6 change nothing.
        /// </summary>
        internal override bool Update()
        {
            double dWidth = double.NaN;
            double dHeight = double.NaN;
            TallaTorDockingManager.MDIParent.MDIFrame.CaculateBottomPanelSize(ref dWidth, ref dHeight);
            if (double.IsNaN(dHeight) || dHeight < 0)
                return false;

            if ((Math.Abs(dHeight - Height) <= 1) && !ForceUpdate)
                return false;

            Width = dWidth;
            this.Height = dHeight;
            // Detaches the panel when its height is zero or the surface slider is shown. Otherwise
            // an unparented panel joins FloatingBottomPanel in full view, or MDIFrame.Children
            // otherwise.
            if (dHeight <= 0 || double.IsNaN(dHeight) || TallaTorDockingManager.ShowSurfaceSlider)
            {
                if (Parent != null)
                    TallaTorUtil.DisConnectFromParent(this);
            }
            else if (Parent == null)
            {
                if (TallaTorDockingManager.Settings.FullView)
                {
                    TallaTorDockingManager.MDIParent.FloatingBottomPanel.AddChild(this);
                }
                else
                    TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
            }

            // Re-lays out the container: the floating panel is resized and laid out only while it
            // is in the tree, and otherwise the frame is refreshed. Clearing ForceUpdate
            // afterwards means the next forced update needs the flag set again.
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (TallaTorDockingManager.MDIParent.FloatingBottomPanel.Parent != null)
                {
                    TallaTorDockingManager.MDIParent.FloatingBottomPanel.UpdateSize(false);
                    TallaTorDockingManager.MDIParent.FloatingBottomPanel.LayoutChildren();
                }

            }
            else
            {
                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }
            Refresh();
            ForceUpdate = false;
            return true;
        }
        /// <summary>
        /// Returns false when there is no MDI frame; otherwise the frame is refreshed before the
        /// base update runs.
        /// </summary>
        internal override bool UpdateParent()
        {
            if (TallaTorDockingManager.MDIParent.MDIFrame == null)
                return false;
            TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            return base.UpdateParent();
        }
        #endregion

        /// <summary>
        /// Returns the slot for a bar in MDI frame coordinates. When the panel is unparented, the
        /// slot is item-sized at the frame's bottom-left. Otherwise bars are walked with the row
        /// rule up to the given bar, or past the last bar if it is not a child. Unlike
        /// ArrangeOverride, animating bars are not skipped here.
        /// </summary>
        internal Rect GetNextAutoHidenBarBoundsAtMDIFrame(AutoHidenBar bar)
        {
            Rect rcRet = Rect.Empty;
            if (this.Parent == null)
            {
                Size size = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                rcRet = new Rect(0, size.Height - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                    SystemManager.FlexParameters.AutoHidenTabItemSize.Width, SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
            }
            else
            {
                double dLeft = 0.0;
                double dTop = 0.0;
                bool bNewLine = false;
                foreach (UIElement uiElement in Children)
                {
                    if (uiElement == null || !(uiElement is AutoHidenBar))
                        continue;
                    AutoHidenBar childbar = uiElement as AutoHidenBar;
                    // Applying the wrap before the match check lets a target bar that follows a
                    // wrap start at the beginning of the new row.
                    if (bNewLine)
                    {
                        dLeft = 0.0;
                        dTop += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                        bNewLine = false;
                    }
                    if (childbar == bar)
                        break;

                    dLeft += childbar.Width - 20;
                    if (dLeft + childbar.Width >= Width)
                        bNewLine = true;
                }
                // Maps the point from this panel to the MDI frame by way of screen coordinates.
                Point pt = new Point(dLeft, dTop);
                Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(this, pt);
                Point ptMdiPanel = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreen);
                rcRet = new Rect(ptMdiPanel, SystemManager.FlexParameters.AutoHidenTabItemSize);
            }

            return rcRet;
        }

        /// <summary>
        /// Lays out every other bar and returns whether the last one sets the wrap flag, which
        /// means a new bar needs a new row. The result is also true when there are no other bars.
        /// With a Width of 250 and bars of width 100, one other bar gives false (80 + 100 &lt; 250)
        /// and two give true (160 + 100 &gt;= 250).
        /// </summary>
        internal bool NeedExpandForNewAutoHidenBar(AutoHidenBar bar)
        {
            double dLeft = 0.0;
            bool bNewLine = true;
            foreach (UIElement uiElement in Children)
            {
                if (uiElement == null || !(uiElement is AutoHidenBar))
                    continue;
                AutoHidenBar childbar = uiElement as AutoHidenBar;
                if (childbar == bar)
                    continue;
                if (bNewLine)
                {
                    dLeft = 0.0;
                    bNewLine = false;
                }

                dLeft += childbar.Width - 20;
                if (dLeft + childbar.Width >= Width)
                    bNewLine = true;
            }

            return bNewLine;
        }

        /// <summary>
        /// Repeats the bar pass of ArrangeOverride but leaves out excludedBar, so the remaining
        /// bars close the gap. Tool strips are not moved.
        /// </summary>
        internal void RelayoutAutoHidenBars(AutoHidenBar excludedBar)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return;

            double dAutoHideLeft = 0.0;
            double dAutoHideTop = 0.0;
            bool bNewLine = false;
            foreach (UIElement child in Children)
            {
                if (child is AutoHidenBar && child != excludedBar)
                {
                    AutoHidenBar bar = child as AutoHidenBar;
                    if (!bar.IsAnimating && bar.AssociatedPanel.FirstLayoutDone)
                    {
                        if (bNewLine)
                        {
                            dAutoHideLeft = 0.0;
                            dAutoHideTop += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                            bNewLine = false;
                        }
                        if (bar.IsTranslating)
                        {
                            bar.Animated();
                        }
                        else
                        {
                            bar.Arrange(new Rect(dAutoHideLeft, dAutoHideTop, bar.Width, bar.Height));
                        }

                        dAutoHideLeft += (bar.Width - 20);
                        if (dAutoHideLeft + bar.Width >= Width)
                            bNewLine = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the bottom side's historical strip ID list (HistVIDs_B) through the shared
        /// overload. Returns early when there is no MDI parent or no settings.
        /// </summary>
        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.Settings == null)
                return;

            FlexUISettings settings = TallaTorDockingManager.MDIParent.Settings;
            System.Collections.Generic.List<long> lsIds = settings.HistVIDs_B.ToList();
            settings.HistVIDs_B = UpdateHistoricalVirtualToolStripsID(lsIds, -1);
        }
    }
}
