/*
 * Keeps the docking manager's shared static state and the lookups over it: the shown panel list,
 * the normal-docked order, the hidden panel, tab sheet and virtual sheet lists, hit, focus and
 * active-control references, and the pointer-down snapshots used while moving or resizing. ID
 * lookups search the shown list before the hidden lists and return the first match or null. A
 * docked panel's bounds are found by walking the normal-docked list in order, each side panel
 * taking its docked size plus a 3.0 gap off the remaining client rectangle;
 * GetDockedPanelBoundsAtMDIFrame rebuilds that list before and after the walk. The page-order
 * helpers compare a page's slot in a parent's saved HistoricalPagesID array with the pages the
 * live sheet holds now.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Linq;
using Point = System.Windows.Point;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        /// <summary>
        /// Searches only the hidden lists, in the order hidden panels, hidden tab sheets, hidden
        /// virtual sheets, and returns the first item whose ID matches. Shown panels are never
        /// considered, and null comes back when nothing matches.
        /// </summary>
        internal static FlexPanel GetInvisiblePanelOrSheetByID(long nID)
        {
            foreach (FlexPanel panel in m_lsHidenPanels)
                if (panel.ID == nID)
                    return panel;

            foreach (FlexPanelTabSheet tabSheet in m_lsHidenPanelTabSheets)
                if (tabSheet.ID == nID)
                    return tabSheet;

            foreach (VirtualPanelSheet tabSheet in m_lsHidenVirtualPanelSheets)
                if (tabSheet.ID == nID)
                    return tabSheet;

            return null;
        }

        /// <summary>
        /// 鼠标捕获
        /// </summary>
        internal static FlexPanel HitPanel
        {
            get { return m_HitPanel; }
            set { m_HitPanel = value; }
        }

        /// <summary>
        /// LeftPanel, RightPanel, TopPanel and BottomPanel are read by the Next*PanelPosAtMDIFrame
        /// properties outside full view; a non-null value moves the next position to that panel's
        /// inner edge.
        /// </summary>
        internal static FlexPanel LeftPanel
        {
            get { return m_LeftPanel; }
            set { m_LeftPanel = value; }
        }

        internal static FlexPanel RightPanel
        {
            get { return m_RightPanel; }
            set { m_RightPanel = value; }
        }

        internal static FlexPanel TopPanel
        {
            get { return m_TopPanel; }
            set { m_TopPanel = value; }
        }

        internal static FlexPanel BottomPanel
        {
            get { return m_BottomPanel; }
            set { m_BottomPanel = value; }
        }

        /// <summary>
        /// Translates InsertIndex, a slot in the normal-docked list, into a slot in the full panel
        /// list. At or below zero gives 0, and at or past the normal-docked count gives the full
        /// count, which appends at the end. Example: InsertIndex 2 with normal-docked [A,B,C] and
        /// full list [X,A,Y,B,C] picks C and returns 4.
        /// </summary>
        internal static int GetOverAllPanelInsertIndex()
        {
            if (InsertIndex <= 0)
                return 0;

            if (InsertIndex >= m_lsNormalDockedPanels.Count)
                return GetPanelsCount();

            FlexPanel panel = m_lsNormalDockedPanels[InsertIndex];

            int nPanelsCount = GetPanelsCount();

            for (int i = 0; i < nPanelsCount; i++)
            {
                if (m_lsPanels[i] == panel)
                    return i;
            }

            // Reached only when the normal-docked panel at InsertIndex is not in the full list.
            return -1;
        }

        internal static int GetPanelsCount()
        {
            return m_lsPanels.Count;
        }

        internal static int GetInvisiblePanelsCount()
        {
            return m_lsHidenPanels.Count;
        }

        /// <summary>
        /// Every shown panel has IsFocused rewritten, so at most one ends up focused; passing null
        /// or a panel outside the shown list clears focus on all of them.
        /// </summary>
        internal static void SetFocusedPanel(FlexPanel focusedPanel)
        {
            foreach (FlexPanel panel in m_lsPanels)
            {
                if (focusedPanel == panel)
                    panel.IsFocused = true;
                else
                    panel.IsFocused = false;
            }
        }

        /// <summary>
        /// Returns the slot holding the panel itself, or the slot of a virtual sheet that has the
        /// panel as a page, so a page resolves to its sheet's position. The first match in list
        /// order wins; -1 when neither holds.
        /// </summary>
        internal static int GetNormalDockedPanelIndex(FlexPanel panel)
        {
            int nCount = m_lsNormalDockedPanels.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexPanel panelTemp = m_lsNormalDockedPanels[i];
                if (panelTemp == panel)
                    return i;

                if (panelTemp is VirtualPanelSheet)
                {
                    VirtualPanelSheet sheet = panelTemp as VirtualPanelSheet;
                    if (sheet.GetPageIndex(panel) != -1)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 得到待插入FlexPanel在MDIClientArea中虚框，坐标系与MDIFrame相同
        /// </summary>
        internal static System.Windows.Rect GetVirtualRectangleForInsertedPanel()
        {
            // Starts from the client area bounds; the caption, left, right and bottom panels that
            // have a parent then pull the top, left, right and bottom edges in to their own inner
            // edges.
            System.Windows.Rect rtResult = MDIParent.MDIClientAreaBounds;

            // Full view swaps in the frame bounds without margins as the starting rectangle,
            // before the same narrowing is applied.
            if (Settings.FullView)
            {
                rtResult = MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }

            double left = rtResult.Left;
            double right = rtResult.Right;
            double top = rtResult.Top;
            double bottom = rtResult.Bottom;

            if (MDIParent.CaptionPanel.Parent != null)
            {
                Rect rect = MDIParent.CaptionPanel.BoundsAtMDIFrame;
                top = rect.Bottom;
            }

            if (MDIParent.LeftPanel.Parent != null)
            {
                Rect rect = MDIParent.LeftPanel.BoundsAtMDIFrame;
                left = rect.Right;
            }

            if (MDIParent.RightPanel.Parent != null)
            {
                Rect rect = MDIParent.RightPanel.BoundsAtMDIFrame;
                right = rect.Left;
            }

            if (MDIParent.BottomPanel.Parent != null)
            {
                bottom = MDIParent.BottomPanel.BoundsAtMDIFrame.Top;
            }

            int nIndex;
            // Only panels ahead of InsertIndex that are docked and not auto-hidden take space,
            // each its docked width or height plus a 3.0 gap from its side. Example: left 100 with
            // LEFT panels of width 200 and 150 ahead gives 100 + 203 + 153 = 456. Every index
            // below InsertIndex is read, so InsertIndex must not exceed the list count.
            for (nIndex = 0; nIndex < InsertIndex; nIndex++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[nIndex];
                if (panel.IsDocked() && !panel.AutoHide)
                {
                    switch (panel.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                            left += panel.DockedWidth + 3.0;
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            right -= panel.DockedWidth + 3.0;
                            break;
                        case FLEX_DOCKING_ALIGN.TOP:
                            top += panel.DockedHeight + 3.0;
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            bottom -= panel.DockedHeight + 3.0;
                            break;
                    }
                }
            }

            System.Windows.Rect rtVirtual = new System.Windows.Rect(left, top, right - left, bottom - top);
            return rtVirtual;
        }

        /// <summary>
        /// X at which the next left-docked panel would start. In full view it is the right edge of
        /// the floating left panel when attached, else 0.0; otherwise the client area's left edge,
        /// or LeftPanel's right edge when set. Every branch assigns, so the NaN start value is
        /// never returned.
        /// </summary>
        internal static double NextLeftPanelPosAtMDIFrame
        {
            get
            {
                double nPos = double.NaN;
                if (Settings.FullView)
                {
                    if (MDIParent.FloatingLeftPanel.Parent != null)
                    {
                        System.Windows.Rect rt = MDIParent.FloatingLeftPanel.BoundsAtMDIFrame;
                        nPos = rt.Right;
                    }
                    else
                    {
                        nPos = 0.0;
                    }
                }
                else
                {
                    System.Windows.Rect rt = m_MdiParent.MDIClientAreaBounds;
                    nPos = rt.Left;
                    if (LeftPanel != null)
                        nPos = LeftPanel.BoundsAtMDIFrame.Right;
                }

                return nPos;
            }
        }

        /// <summary>
        /// Mirror of the left position: the floating right panel's left edge in full view, falling
        /// back to the frame width, otherwise the client area's right edge or RightPanel's left
        /// edge.
        /// </summary>
        internal static double NextRightPanelPosAtMDIFrame
        {
            get
            {
                double nPos = double.NaN;
                if (Settings.FullView)
                {
                    if (MDIParent.FloatingRightPanel.Parent != null)
                    {
                        System.Windows.Rect rt = MDIParent.FloatingRightPanel.BoundsAtMDIFrame;
                        nPos = rt.Left;
                    }
                    else                    
                        nPos = m_MdiParent.MDIFrame.Width;
                    
                }
                else
                {
                    System.Windows.Rect rt = m_MdiParent.MDIClientAreaBounds;
                    nPos = rt.Right;
                    if (RightPanel != null)
                        nPos = RightPanel.BoundsAtMDIFrame.Left;
                }

                return nPos;
            }
        }

        /// <summary>
        /// The floating caption panel's bottom in full view, or 0.0 when it is detached; otherwise
        /// the client area's top or TopPanel's bottom edge.
        /// </summary>
        internal static double NextTopPanelPosAtMDIFrame
        {
            get
            {
                double nPos = double.NaN;
                if (Settings.FullView)
                {
                    if (MDIParent.FloatingCaptionPanel.Parent != null)
                    {
                        System.Windows.Rect rt = MDIParent.FloatingCaptionPanel.BoundsAtMDIFrame;
                        nPos = rt.Bottom;
                    }
                    else
                        nPos = 0.0;
                }
                else
                {
                    System.Windows.Rect rt = m_MdiParent.MDIClientAreaBounds;
                    nPos = rt.Top;
                    if (TopPanel != null)
                        nPos = TopPanel.BoundsAtMDIFrame.Bottom;
                }

                return nPos;
            }
        }

        /// <summary>
        /// In full view the fallback is the frame height minus the status bar height, so the status
        /// bar strip is never covered; otherwise the client area's bottom or BottomPanel's top
        /// edge.
        /// </summary>
        internal static double NextBottomPanelPosAtMDIFrame
        {
            get
            {
                double nPos = double.NaN;
                if (Settings.FullView)
                {
                    if (MDIParent.FloatingBottomPanel.Parent != null)
                    {
                        System.Windows.Rect rt = MDIParent.FloatingBottomPanel.BoundsAtMDIFrame;
                        nPos = rt.Top;
                    }
                    else
                        nPos = m_MdiParent.MDIFrame.Height - m_MdiParent.StatusBar.Height;
                }
                else
                {
                    System.Windows.Rect rt = m_MdiParent.MDIClientAreaBounds;
                    nPos = rt.Bottom;
                    if (BottomPanel != null)
                        nPos = BottomPanel.BoundsAtMDIFrame.Top;
                }

                return nPos;
            }
        }

        /// <summary>
        /// Walks backwards from the panel's normal-docked slot and returns the nearest earlier
        /// docked panel on the same side, or null. When the panel is not in the list its index is
        /// -1, the loop starts at -2 and nothing is found.
        /// </summary>
        internal static FlexPanel GetSameDockingStyleNeighborPanel(FlexPanel panel)
        {
            FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
            int nIndex = GetNormalDockedPanelIndex(panel);

            for (int i = nIndex - 1; i >= 0; i--)
            {
                FlexPanel nextPanel = m_lsNormalDockedPanels[i];
                if (nextPanel.IsDocked() && nDocking == nextPanel.FlexDock)
                    return nextPanel;
            }

            return null;
        }

        /// <summary>
        /// 如果panel是一个PanelSheet页面（page)的话，则可以通过此方法得到其所属的PanelSheet，
        /// 如果不是的话则返回NULL
        /// </summary>
        [Description("如果panel是一个PanelSheet页面（page)的话，则可以通过此方法得到其所属的PanelSheet，如果不是的话则返回NULL")]
        public static FlexPanelTabSheet GetParentPanelTabSheet(FlexPanel panel)
        {
            // Scans the shown list from the end, so when several tab sheets contain the panel the
            // one latest in the list wins.
            int nPanelsCount = m_lsPanels.Count;
            for (int i = nPanelsCount - 1; i >= 0; i--)
            {
                FlexPanel panelTemp = m_lsPanels[i];
                if (panelTemp is FlexPanelTabSheet)
                {
                    FlexPanelTabSheet sheet = (FlexPanelTabSheet)panelTemp;
                    if (sheet.Contains(panel))
                        return sheet;
                }
            }

            return null;
        }

        /// <summary>
        /// 由PanelTab触发此属性的改变，FlexPanel则不必关心此属性是怎样改变的
        /// </summary>
        internal static FlexPanel SelecetdAutoHidenPanel
        {
            get { return m_SelecetdAutoHidenPanel; }
            // Setting the value already in force does nothing.
            set
            {
                if (m_SelecetdAutoHidenPanel == value)
                    return;

                m_SelecetdAutoHidenPanel = value;
            }
        }

        [Description("通过panel的ID属性从整个TallaTor中得到一个panel，如果找不到则返回NULL,这里要使得panel的ID不可重复")]
        public static FlexPanel GetPanelFromAllPlacesByID(long nID)
        {
            // Passing null as the excluded panel lets every panel match.
            return GetPanelFromAllPlacesByID(null, nID);
        }

        /// <summary>
        /// 通过panel的ID属性从整个TallaTor中得到一个panel，如果找不到则返回NULL,这里要使得panel的ID不可重复
        /// </summary>
        internal static FlexPanel GetPanelFromAllPlacesByID(FlexPanel panelExcluded, long nID)
        {
            // Searches shown panels, then hidden panels, hidden tab sheets and hidden virtual
            // sheets, returning the first panel with the ID that is not panelExcluded. Skipping
            // panelExcluded lets a second panel carrying the same ID still be found.
            int nCount = m_lsPanels.Count;
            int i;
            for (i = 0; i < nCount; i++)
            {
                FlexPanel panel = m_lsPanels[i];
                if (panel.ID == nID && panel != panelExcluded)
                    return panel;
            }

            nCount = m_lsHidenPanels.Count;
            for (i = 0; i < nCount; i++)
            {
                FlexPanel panel = m_lsHidenPanels[i];
                if (panel.ID == nID && panel != panelExcluded)
                    return panel;
            }

            nCount = m_lsHidenPanelTabSheets.Count;
            for (i = 0; i < nCount; i++)
            {
                FlexPanel panel = m_lsHidenPanelTabSheets[i];
                if (panel.ID == nID && panel != panelExcluded)
                    return panel;
            }

            nCount = m_lsHidenVirtualPanelSheets.Count;
            for (i = 0; i < nCount; i++)
            {
                FlexPanel panel = m_lsHidenVirtualPanelSheets[i];
                if (panel.ID == nID && panel != panelExcluded)
                    return panel;
            }

            return null;
        }

        /// <summary>
        /// Scans from the end of the shown list and returns the last tab sheet docked on the given
        /// side, or null.
        /// </summary>
        internal static FlexPanelTabSheet GetPanelTabSheetByDockingStyle(FLEX_DOCKING_ALIGN nDockStyle)
        {
            int nPanelsCount = m_lsPanels.Count;

            for (int i = nPanelsCount - 1; i >= 0; i--)
            {
                FlexPanel panel = m_lsPanels[i];
                if (panel.FlexDock == nDockStyle && panel is FlexPanelTabSheet)
                    return (FlexPanelTabSheet)panel;
            }

            return null;
        }

        /// <summary>
        /// Returns the last shown panel, scanning from the end, whose dock side equals the given
        /// panel's, other than that panel itself. Any panel type counts, and docked or auto-hide
        /// state is not checked.
        /// </summary>
        internal static FlexPanel GetLastSameDockingStylePanel(FlexPanel panel)
        {
            FLEX_DOCKING_ALIGN flexDock = panel.FlexDock;

            int nPanelsCount = m_lsPanels.Count;

            for (int i = nPanelsCount - 1; i >= 0; i--)
            {
                FlexPanel panelTemp = m_lsPanels[i];
                if (panelTemp.FlexDock == flexDock && panelTemp != panel)
                    return panelTemp;
            }

            return null;
        }

        /// <summary>
        /// A virtual sheet counts as its own parent; otherwise the shown list is scanned from the
        /// end for a virtual sheet that contains the panel.
        /// </summary>
        public static VirtualPanelSheet GetParentVirtualPanelSheet(FlexPanel panel)
        {
            if (panel is VirtualPanelSheet)
                return (VirtualPanelSheet)panel;

            int nPanelsCount = m_lsPanels.Count;
            for (int i = nPanelsCount - 1; i >= 0; i--)
            {
                FlexPanel panelTemp = m_lsPanels[i];
                if (panelTemp is VirtualPanelSheet)
                {
                    VirtualPanelSheet sheet = (VirtualPanelSheet)panelTemp;
                    if (sheet.Contains(panel))
                        return sheet;
                }
            }

            return null;
        }

        internal static int SuspendPanelLayout
        {
            get { return m_nSuspendPanelLayout; }
            set { m_nSuspendPanelLayout = value; }
        }

        /// <summary>
        /// 得到插入FlexPanel的正确的虚框坐标和大小，坐标系与MDIFrame相同
        /// </summary>
        internal static System.Windows.Rect GetDockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
        {
            // Gives Rect.Empty until the parent window exists, has finished its first layout and
            // source initialization, and is not closing, and also while it is minimized.
            if (MDIParent == null || !MDIParent.FirstLayoutDone || !MDIParent.SourceInitialized || MDIParent.MDIClosing)
                return System.Windows.Rect.Empty;

            if (m_MdiParent.WindowState == System.Windows.WindowState.Minimized)
                return System.Windows.Rect.Empty;

            if (m_MdiParent == null)
                return System.Windows.Rect.Empty;

            // The panel order is refreshed and the normal-docked list is rebuilt with this panel
            // before the walk, then rebuilt again with null, so only the walk below sees the list
            // in the form prepared for this panel.
            UpdateAllPanelsOrder();
            UpdateNormalDockedPanelsList(panel);

            System.Windows.Rect rt = DockedPanelBoundsAtMDIFrame(panel, animatedPanel, bIndividual);

            UpdateNormalDockedPanelsList(null);

            return rt;
        }

        /// <summary>
        /// In full view the request goes to the floating panel for the dock side, and an unknown
        /// side gives Rect.Empty. Otherwise the normal-docked panels are placed in list order
        /// inside the client area, each at the current edge, and the area then shrinks by its size
        /// plus 3.0 until the requested panel is reached.
        /// </summary>
        private static System.Windows.Rect DockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
        {
            if (Settings.FullView)
            {
                FLEX_DOCKING_ALIGN nDockingStyle = panel.FlexDock;

                switch (nDockingStyle)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        return MDIParent.FloatingCaptionPanel.GetDockedPanelBoundsAtMDIFrame(panel, animatedPanel, bIndividual);
                    case FLEX_DOCKING_ALIGN.LEFT:
                        return MDIParent.FloatingLeftPanel.GetDockedPanelBoundsAtMDIFrame(panel, animatedPanel, bIndividual);
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        return MDIParent.FloatingRightPanel.GetDockedPanelBoundsAtMDIFrame(panel, animatedPanel, bIndividual);
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        return MDIParent.FloatingBottomPanel.GetDockedPanelBoundsAtMDIFrame(panel, animatedPanel, bIndividual);
                    default:
                        return System.Windows.Rect.Empty;
                }
            }

            System.Windows.Rect rect1 = m_MdiParent.MDIClientAreaBoundsAtMDIFrame;
            double nLeft = rect1.X;
            double nRight = rect1.Right;
            double nTop = rect1.Y;
            double nBottom = rect1.Bottom;

            // 对停靠面板进行缩放以适应客户区的宽度和高度
            ScaleAllDockedPanelsToFitInHorizontally(nRight - nLeft);
            ScaleAllDockedPanelsToFitInVertically(nBottom - nTop);
            int nCount = GetNormalDockedPanelsCount();

            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                FlexPanel panelTemp = m_lsNormalDockedPanels[nIndex];
                if (panelTemp.IsDocked() && !panelTemp.AutoHide)
                {
                    FLEX_DOCKING_ALIGN panelDock = panelTemp.FlexDock;
                    switch (panelDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                            {
                                // Side panels span the remaining height (named nWidth here), so
                                // TOP or BOTTOM panels earlier in the list shorten the LEFT and
                                // RIGHT panels after them.
                                double nWidth = nBottom - nTop;
                                // Reaching the target returns at once, so panels after it in the
                                // list are left untouched by this call.
                                if (panelTemp == panel)
                                    return new System.Windows.Rect(nLeft, nTop, panelTemp.DockedWidth, nWidth);

                                // Panels passed on the way are laid out as a side effect: virtual
                                // sheets get full bounds, other panels only their cross size.
                                if (panelTemp.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    panelTemp.SetBoundsAtMDIFrameCoord(new System.Windows.Rect(nLeft, nTop, panelTemp.DockedWidth, nWidth));
                                else
                                    panelTemp.Height = nWidth;
                                nLeft += panelTemp.DockedWidth + 3.0;
                            }
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            {
                                double nWidth = nBottom - nTop;
                                if (panelTemp == panel)
                                    return new System.Windows.Rect(nRight - panelTemp.DockedWidth, nTop, panelTemp.DockedWidth, nWidth);

                                if (panelTemp.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    panelTemp.SetBoundsAtMDIFrameCoord(new System.Windows.Rect(nRight - panelTemp.DockedWidth, nTop, panelTemp.DockedWidth, nWidth));
                                else
                                    panelTemp.Height = nWidth;
                                nRight -= panelTemp.DockedWidth + 3.0;
                            }
                            break;
                        case FLEX_DOCKING_ALIGN.TOP:
                            {
                                // Top and bottom panels span the remaining width (named nHeight
                                // here), already narrowed by earlier LEFT and RIGHT panels.
                                double nHeight = nRight - nLeft;
                                if (panelTemp == panel)
                                    return new System.Windows.Rect(nLeft, nTop, nHeight, panelTemp.DockedHeight);

                                if (panelTemp.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    panelTemp.SetBoundsAtMDIFrameCoord(new System.Windows.Rect(nLeft, nTop, nHeight, panelTemp.DockedHeight));
                                else
                                    panelTemp.Width = nHeight;
                                nTop += panelTemp.DockedHeight + 3.0;
                            }
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            {
                                double nHeight = nRight - nLeft;
                                if (panelTemp == panel)
                                    return new System.Windows.Rect(nLeft, nBottom - panelTemp.DockedHeight, nHeight, panelTemp.DockedHeight);

                                if (panelTemp.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    panelTemp.SetBoundsAtMDIFrameCoord(new System.Windows.Rect(nLeft, nBottom - panelTemp.DockedHeight, nHeight, panelTemp.DockedHeight));
                                else
                                    panelTemp.Width = nHeight;
                                nBottom -= panelTemp.DockedHeight + 3.0;
                            }
                            break;
                    }

                    // Unless bIndividual is set, a target that is a page of a virtual sheet gets
                    // its bounds from that sheet, after the sheet itself has been placed above;
                    // with bIndividual set the walk goes on past the sheet.
                    if (!bIndividual && panelTemp.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        VirtualPanelSheet sheet = panelTemp as VirtualPanelSheet;
                        if (sheet.GetPageIndex(panel) != -1)
                            return sheet.GetChildPanelBoundsAtMDIFrame(panel, animatedPanel);
                    }
                }
            }

            // Reached when the panel is neither a docked, non-auto-hidden entry nor a page of one
            // in the list.
            return System.Windows.Rect.Empty;
        }

        internal static PanelTab HitPanelTab
        {
            get { return m_HitPanelTab; }
            // Assigning the same tab does nothing. The old tab's Hit is recomputed from a fresh
            // hit test, not simply cleared, then it is redrawn and its tabs panel reorders
            // z-index; the new tab is marked hit, redrawn and brought to front.
            set
            {
                if (m_HitPanelTab == value)
                    return;

                if (m_HitPanelTab != null)
                {
                    m_HitPanelTab.Hit = m_HitPanelTab.HitTest();
                    m_HitPanelTab.Refresh();

                    PanelTabsPanel panel = m_HitPanelTab.Parent as PanelTabsPanel;
                    if (panel != null)
                        panel.UpdateTabsZIndex();
                }

                m_HitPanelTab = value;

                if (m_HitPanelTab != null)
                {
                    m_HitPanelTab.Hit = true;
                    m_HitPanelTab.Refresh();

                    TallaTorUtil.BringToFront(m_HitPanelTab);
                }
            }
        }

        [Description(@"<para>不包括MDIFrame</para>")]
        public static void GetAllPanels(ref List<FlexPanel> lsPanels)
        {
            // Clears the caller's list, then adds shown panels, hidden panels and hidden tab
            // sheets in that order, skipping any whose ID is already present, so the first panel
            // seen with a given ID is the one kept.
            lsPanels.Clear();

            foreach (FlexPanel panel1 in m_lsPanels)
            {
                if (lsPanels.Find(foundPanel => foundPanel.ID == panel1.ID) == null)
                    lsPanels.Add(panel1);
            }

            foreach (FlexPanel panel1 in m_lsHidenPanels)
            {
                if (lsPanels.Find(foundPanel => foundPanel.ID == panel1.ID) == null)
                    lsPanels.Add(panel1);
            }

            foreach (FlexPanel panel1 in m_lsHidenPanelTabSheets)
            {
                if (lsPanels.Find(foundPanel => foundPanel.ID == panel1.ID) == null)
                    lsPanels.Add(panel1);
            }
        }

        internal static bool DuringMovingPanel
        {
            // True while any shown panel reports DuringMoving; hidden panels are not checked.
            get
            {
                foreach (FlexPanel panel in m_lsPanels)
                    if (panel.DuringMoving)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Looks up the panel's historical virtual parent, reads that parent's saved settings and
        /// returns the panel's slot in HistoricalPagesID; -1 when there is no parent, no settings
        /// or no entry.
        /// </summary>
        internal static int GetHistoricalVirtualPageIndex(FlexPanel panel)
        {
            long parentID = GetHistoricalVirtualParentID(panel);
            if (parentID == -1)
                return -1;

            PSettings s = null;
            if (!MDIParent.Settings.GetPanelSettingsByID(parentID, ref s))
                return -1;

            long[] ids = s.HistoricalPagesID;
            int nLength = ids.Length;
            for (int i = 0; i < nLength; i++)
            {
                if (panel.ID == ids[i])
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Finds where to put a page back in its historical virtual sheet: walking the saved
        /// history backwards from the page's own slot, it takes the nearest earlier page still in
        /// the sheet and returns the slot after it. Example: history [A,B,C], live pages [A,C]; for
        /// C (history 2) B is absent and A is at 0, so 1 is returned. With none present it returns
        /// 0; with no live virtual parent, the historical index.
        /// </summary>
        internal static int GetPreviousVirtualPageIndex(FlexPanel page)
        {
            int nHistPageIndex = GetHistoricalVirtualPageIndex(page);
            if (nHistPageIndex == -1)
                return -1;

            long nisParentID = GetHistoricalVirtualParentID(page);

            FlexPanel parentPanel = GetPanelByID(nisParentID);
            if (parentPanel == null || !(parentPanel is VirtualPanelSheet))
                return nHistPageIndex;

            VirtualPanelSheet parentSheet = parentPanel as VirtualPanelSheet;

            List<long> lsPagesIDs = parentSheet.GetAllPages();
            PSettings s = null;
            MDIParent.Settings.GetPanelSettingsByID(nisParentID, ref s);

            for (int i = nHistPageIndex - 1; i >= 0; i--)
            {
                long lHistPageID = s.HistoricalPagesID[i];
                // FindLastIndex means that when an ID appears more than once among the live pages,
                // the later occurrence decides the slot.
                int nPrePageIndex = lsPagesIDs.FindLastIndex(
                        delegate(long nFoundID)
                        {
                            return nFoundID == lHistPageID;
                        }
                    );

                if (nPrePageIndex != -1)
                    return nPrePageIndex + 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns 1 when the page comes at or after comparedToPage in the historical virtual
        /// parent's saved history and 0 when it comes before; -1 when there is no parent, no
        /// settings, or either ID is missing from the history.
        /// </summary>
        internal static int GetComparedPreviousVirtualPageIndex(FlexPanel page, FlexPanel comparedToPage)
        {
            long nParentID = GetHistoricalVirtualParentID(page);
            if (nParentID == -1)
                return -1;

            PSettings s = null;
            if (!MDIParent.Settings.GetPanelSettingsByID(nParentID, ref s))
                return -1;

            if (!s.HistoricalPagesID.Contains<long>(page.ID) ||
                !s.HistoricalPagesID.Contains<long>(comparedToPage.ID))
                return -1;

            int nLength = s.HistoricalPagesID.Length;
            int nSrc = -1, nDest = -1;

            // The else-if means that when both pages share an ID only nSrc is set, nDest stays -1,
            // and the result is 1.
            for (int i = 0; i < nLength; i++)
            {
                if (page.ID == s.HistoricalPagesID[i])
                    nSrc = i;
                else if (comparedToPage.ID == s.HistoricalPagesID[i])
                    nDest = i;
            }

            if (nSrc >= nDest)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Same ordering test as GetComparedPreviousVirtualPageIndex, but against the page's
        /// historical tab-sheet parent.
        /// </summary>
        internal static int GetComparedPreviousPanelSheetPageIndex(FlexPanel page, FlexPanel comparedToPage)
        {
            long nParentID = GetHistoricalPanelSheetParentID(page);
            if (nParentID == -1)
                return -1;

            PSettings s = null;
            if (!MDIParent.Settings.GetPanelSettingsByID(nParentID, ref s))
                return -1;

            if (!s.HistoricalPagesID.Contains<long>(page.ID) ||
                !s.HistoricalPagesID.Contains<long>(comparedToPage.ID))
                return -1;

            int nLength = s.HistoricalPagesID.Length;
            int nSrc = -1, nDest = -1;

            for (int i = 0; i < nLength; i++)
            {
                if (page.ID == s.HistoricalPagesID[i])
                    nSrc = i;
                else if (comparedToPage.ID == s.HistoricalPagesID[i])
                    nDest = i;
            }

            if (nSrc >= nDest)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Tab-sheet counterpart of GetPreviousVirtualPageIndex: the same backward search over
        /// history, with the live parent required to be a FlexPanelTabSheet, else the historical
        /// index is returned.
        /// </summary>
        internal static int GetPreviousPanelSheetPageIndex(FlexPanel page)
        {
            int nHistPageIndex = GetHistoricalPanelSheetPageIndex(page);
            if (nHistPageIndex == -1)
                return -1;

            long nisParentID = GetHistoricalPanelSheetParentID(page);

            FlexPanel parentPanel = GetPanelByID(nisParentID);
            if (parentPanel == null || !(parentPanel is FlexPanelTabSheet))
                return nHistPageIndex;

            FlexPanelTabSheet parentSheet = parentPanel as FlexPanelTabSheet;

            List<long> lsPagesIDs = parentSheet.GetAllPages();
            PSettings s = null;
            MDIParent.Settings.GetPanelSettingsByID(nisParentID, ref s);

            for (int i = nHistPageIndex - 1; i >= 0; i--)
            {
                long lHistPageID = s.HistoricalPagesID[i];
                int nPrePageIndex = lsPagesIDs.FindLastIndex(
                        delegate(long nFoundID)
                        {
                            return nFoundID == lHistPageID;
                        }
                    );

                if (nPrePageIndex != -1)
                    return nPrePageIndex + 1;
            }

            return 0;
        }

        /// <summary>
        /// Panel's slot in its historical tab-sheet parent's saved page IDs, or -1 when the parent,
        /// its settings or the entry is missing.
        /// </summary>
        internal static int GetHistoricalPanelSheetPageIndex(FlexPanel panel)
        {
            long parentID = GetHistoricalPanelSheetParentID(panel);
            if (parentID == -1)
                return -1;

            PSettings s = null;
            if (!MDIParent.Settings.GetPanelSettingsByID(parentID, ref s))
                return -1;

            long[] ids = s.HistoricalPagesID;
            int nLength = ids.Length;
            for (int i = 0; i < nLength; i++)
            {
                if (panel.ID == ids[i])
                    return i;
            }

            return -1;
        }

        internal static long GetHistoricalVirtualParentID(FlexPanel panel)
        {
            // A null panel gives -1, the same value the callers above treat as having no
            // historical parent.
            if (panel == null)
                return -1;

            return MDIParent.Settings.GetHistoricalVirtualParentID(panel.ID);
        }

        internal static long GetHistoricalPanelSheetParentID(FlexPanel panel)
        {
            if (panel == null)
                return -1;

            return MDIParent.Settings.GetHistoricalPanelSheetParentID(panel.ID);
        }

        internal static double MDIClientAreaPos
        {
            set { m_dMDIClientAreaPos = value; }
            get { return m_dMDIClientAreaPos; }
        }
        internal static double TaskBrowserPanelPos
        {
            set { m_dTaskBrowserPanelPos = value; }
            get { return m_dTaskBrowserPanelPos; }
        }

        /// <summary>
        /// The Next*PanelPosAtMDIFrame properties and the page-history helpers read this window
        /// without a null check, so it has to be set before they run.
        /// </summary>
        internal static void SetMdiParent(SyronixMDIWindow parent)
        {
            m_MdiParent = parent;
        }

        public static SyronixMDIWindow MDIParent
        {
            get { return m_MdiParent; }
        }

        internal static bool ResizingControl
        {
            set { m_bResizingControl = value; }
            get { return m_bResizingControl; }
        }

        internal static bool MovingControl
        {
            set { m_bMovingControl = value; }
            get { return m_bMovingControl; }
        }

        internal static Point LeftButtonDownMDIDocumentAreaPosAtMDIFrame
        {
            set { m_ptLeftButtonDownMDIDocumentAreaPosAtMDIFrame = value; }
            get { return m_ptLeftButtonDownMDIDocumentAreaPosAtMDIFrame; }
        }

        internal static Size LeftButtonDownMDIDocumentAreaSize
        {
            set { m_szLeftButtonDownMDIDocumentAreaSize = value; }
            get { return m_szLeftButtonDownMDIDocumentAreaSize; }
        }

        /// <summary>
        /// Picks the pointer-down size saved for the kind of control: documents and panels keep
        /// their own, the documents area uses the manager's shared value, and any other control
        /// gives Size.Empty.
        /// </summary>
        internal static Size GetLeftButtonDownControlSize(UIElement ctrl)
        {
            if (ctrl is FlexDocument)
                return ((FlexDocument)ctrl).LeftButtonDownDocumentSize;
            else if (ctrl is FlexPanel)
                return ((FlexPanel)ctrl).LeftButtonDownPanelSize;
            else if (ctrl is MDIDocumentsArea)
                return LeftButtonDownMDIDocumentAreaSize;
            else
                return Size.Empty;
        }

        /// <summary>
        /// Any other control gives (NaN, NaN), which compares unequal to every real position.
        /// </summary>
        internal static Point GetLeftButtonDownControlPosAtMDIFrame(UIElement ctrl)
        {
            if (ctrl is FlexDocument)
                return ((FlexDocument)ctrl).LeftButtonDownDocumentPosAtMDIFrame;
            else if (ctrl is FlexPanel)
                return ((FlexPanel)ctrl).LeftButtonDownPanelPosAtMDIFrame;
            else if (ctrl is MDIDocumentsArea)
                return LeftButtonDownMDIDocumentAreaPosAtMDIFrame;
            else
                return new Point(double.NaN, double.NaN);
        }

        internal static FLEX_DOCKING_ALIGN MovingCtrlDockingAlign
        {
            set { m_nMovingCtrlDockingAlign = value; }
            get { return m_nMovingCtrlDockingAlign; }
        }

        /// <summary>
        /// Fills the docking symbol controls through Initialize on first use, when the dictionary
        /// is empty, then returns the control registered for the ID or null.
        /// </summary>
        internal static BaseDockingSiteControl GetDockingSymbolControl(
            FLEX_DOCKING_SYMBOL_CONTROL_ID nID
        )
        {
            if (m_lsDockingSymbolControls.Count == 0)
                Initialize();

            BaseDockingSiteControl ctrl = null;
            if (m_lsDockingSymbolControls.TryGetValue(nID, out ctrl))
            {
                return ctrl;
            }

            return null;
        }

        internal static FLEX_DOCKING_SYMBOL_CONTROL_ID DockingID
        {
            set { m_nDockingID = value; }
            get { return m_nDockingID; }
        }

        internal static System.Windows.UIElement ForcedActiveControl
        {
            get { return m_ForcedActiveControl; }
            // A new value is ignored while the current panel, document or toolbar is being moved,
            // so the forced-active control stays fixed for the whole drag; any other current
            // value, null included, never blocks the change.
            set
            {
                if (m_ForcedActiveControl is FlexPanel)
                {
                    FlexPanel panel = m_ForcedActiveControl as FlexPanel;
                    if (panel.DuringMoving)
                        return;
                }
                else if (m_ForcedActiveControl is FlexDocument)
                {
                    FlexDocument doc = m_ForcedActiveControl as FlexDocument;
                    if (doc.DuringMoving)
                        return;
                }
                else if (m_ForcedActiveControl is FlexToolBar)
                {
                    FlexToolBar tb = m_ForcedActiveControl as FlexToolBar;
                    if (tb.DuringMoving)
                        return;
                }

                m_ForcedActiveControl = value;
            }
        }

        /// <summary>
        /// Slot in the normal-docked list where a panel is being inserted;
        /// GetOverAllPanelInsertIndex and GetVirtualRectangleForInsertedPanel read it.
        /// </summary>
        internal static int InsertIndex
        {
            get { return m_nInsertIndex; }
            set { m_nInsertIndex = value; }
        }

        /// <summary>
        /// 唯一应该有激活可能的FlexDropDownMenu将被放在这里
        /// </summary>
        internal static FlexDropDownMenu ActiveDropDownMenu
        {
            get { return m_ActiveDropDownMenu; }
            set { m_ActiveDropDownMenu = value; }
        }

        /// <summary>
        /// 唯一应该有激活可能的FlexToolBarComboBox将被放在这里
        /// </summary>
        internal static FlexToolBarComboBox ActiveComboBox
        {
            get { return m_ActiveComboBox; }
            set { m_ActiveComboBox = value; }
        }

        internal static FlexListBox ActiveListBox
        {
            get { return m_ActiveListBox; }
            set { m_ActiveListBox = value; }
        }

        internal static FlexBaseTextBox ActiveTextBox
        {
            get { return m_ActiveTextBox; }
            set { m_ActiveTextBox = value; }
        }

        internal static FlexToolTip ActiveToolTip
        {
            get { return m_ActiveToolTip; }
            // Switching to a different tooltip hides the old one at once, so only one stays shown;
            // assigning null hides the current one, and assigning the same one does nothing.
            set
            {
                if (m_ActiveToolTip == value)
                    return;
                if (m_ActiveToolTip != null)
                    m_ActiveToolTip.HideImmediately();
                m_ActiveToolTip = value;
            }
        }
    }
}
