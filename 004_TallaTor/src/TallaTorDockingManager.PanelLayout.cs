/*
 * Lays out the docked panels, orders them, persists that order, and scales their sizes to fit the
 * client area. It also builds the splitters between neighbouring panels and places the
 * drag-and-drop docking symbols. LayoutAllPanels is the entry point: in FullView it relays the
 * four floating side containers, otherwise it lays out the panels with the MDI client. Layout
 * first rebuilds the shared m_lsPanels order so that tab pages follow their sheet, then derives
 * m_lsNormalDockedPanels from it. The fit and scale methods work on that derived list. Every
 * layout request made while an animation or screen switch runs is queued in
 * m_bSuspendPanelLayoutDuringAnimation and m_lsSuspendPanelLayoutSides rather than run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        /// <summary>
        /// Relays the floating side containers of the FullView (table-style) layout, either one
        /// side or every side flagged as needing it, using the panel order and docked list rebuilt
        /// just before.
        /// </summary>
        static void LayoutAllPanels_TableStyleMode(FLEX_DOCKING_ALIGN nFlexDock)
        {
            // This check repeats the one in LayoutAllPanels because this method can also be called
            // directly. It records a pending relayout and the side so the layout can be replayed
            // after the animation; the side is appended on every call, so the list may hold
            // repeats.
            if (DoingAnimation || DuringSwitchScreen)
            {
                m_bSuspendPanelLayoutDuringAnimation = true;
                if (Settings.FullView)
                    m_lsSuspendPanelLayoutSides.Add(nFlexDock);
                return;
            }
            // The remaining guards skip the layout entirely, with nothing queued, while layout is
            // suspended, outside FullView, with no MDI parent, before the parent's first layout,
            // or while it is closing.
            if (SuspendPanelLayout > 0)
                return;
            if (!Settings.FullView)
                return;
            if (m_MdiParent == null)
                return;
            if (!MDIParent.FirstLayoutDone || MDIParent.MDIClosing)
                return;

            // Raised for the length of the relayout and lowered at the end; an early return above
            // leaves it untouched.
            DuringLayoutAllControls = true;

            
            // The order matters: the panel order is rebuilt first because
            // UpdateNormalDockedPanelsList copies panels in m_lsPanels order. Passing null means
            // no panel is forced into the docked list.
            UpdateAllPanelsOrder();
            UpdateNormalDockedPanelsList(null);

            // A container is only reloaded, resized and laid out while it is attached to a visual
            // parent. Each one runs the same sequence: reload its panels, update its size, then
            // lay out its children.
            switch (nFlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (MDIParent.FloatingLeftPanel.Parent != null)
                    {
                        MDIParent.FloatingLeftPanel.ReloadPanels();
                        MDIParent.FloatingLeftPanel.UpdateSize(false);
                        MDIParent.FloatingLeftPanel.LayoutChildren();
                    }
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (MDIParent.FloatingRightPanel.Parent != null)
                    {
                        MDIParent.FloatingRightPanel.ReloadPanels();
                        MDIParent.FloatingRightPanel.UpdateSize(false);
                        MDIParent.FloatingRightPanel.LayoutChildren();
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (MDIParent.FloatingCaptionPanel.Parent != null)
                    {
                        MDIParent.FloatingCaptionPanel.ReloadPanels();
                        MDIParent.FloatingCaptionPanel.UpdateSize(false);
                        MDIParent.FloatingCaptionPanel.LayoutChildren();
                    }
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (MDIParent.FloatingBottomPanel.Parent != null)
                    {
                        MDIParent.FloatingBottomPanel.ReloadPanels();
                        MDIParent.FloatingBottomPanel.UpdateSize(false);
                        MDIParent.FloatingBottomPanel.LayoutChildren();
                    }
                    break;
                // Any other side value, such as CENTER, relays only the containers whose
                // NeedRelayout flag is set, and each of those is still checked for a parent.
                default:
                    if (MDIParent.FloatingLeftPanel.NeedRelayout)
                        if (MDIParent.FloatingLeftPanel.Parent != null)
                        {
                            MDIParent.FloatingLeftPanel.ReloadPanels();
                            MDIParent.FloatingLeftPanel.UpdateSize(false);
                            MDIParent.FloatingLeftPanel.LayoutChildren();
                        }
                    if (MDIParent.FloatingRightPanel.NeedRelayout)
                        if (MDIParent.FloatingRightPanel.Parent != null)
                        {
                            MDIParent.FloatingRightPanel.ReloadPanels();
                            MDIParent.FloatingRightPanel.UpdateSize(false);
                            MDIParent.FloatingRightPanel.LayoutChildren();
                        }
                    if (MDIParent.FloatingCaptionPanel.NeedRelayout)
                        if (MDIParent.FloatingCaptionPanel.Parent != null)
                        {
                            MDIParent.FloatingCaptionPanel.ReloadPanels();
                            MDIParent.FloatingCaptionPanel.UpdateSize(false);
                            MDIParent.FloatingCaptionPanel.LayoutChildren();
                        }
                    if (MDIParent.FloatingBottomPanel.NeedRelayout)
                        if (MDIParent.FloatingBottomPanel.Parent != null)
                        {
                            MDIParent.FloatingBottomPanel.ReloadPanels();
                            MDIParent.FloatingBottomPanel.UpdateSize(false);
                            MDIParent.FloatingBottomPanel.LayoutChildren();
                        }
                    break;
            }

            DuringLayoutAllControls = false;
        }
        /// <summary>
        /// Main layout entry point, called with the side that changed. It defers while an animation
        /// or screen switch runs, then picks the FullView or normal layout.
        /// </summary>
        internal static void LayoutAllPanels(FLEX_DOCKING_ALIGN nFlexDock)
        {
            if (DoingAnimation || DuringSwitchScreen)
            {
                m_bSuspendPanelLayoutDuringAnimation = true;
                if (Settings.FullView) 
                    m_lsSuspendPanelLayoutSides.Add(nFlexDock);
                return;
            }

            // The historical order update below runs after either branch, not only in the else
            // case.
            if (Settings.FullView)
                LayoutAllPanels_TableStyleMode(nFlexDock);
            else
                LayoutAllPanelsAndMDIClient();

                UpdateHistoricalDockedPanelOrderByIDs();
        }
        /// <summary>
        /// Keeps the shared divider list and the MDI parent's visual children in step.
        /// RemovePanelDivider undoes both steps in the same way.
        /// </summary>
        internal static void AddPanelDivider(FlexSplitter divider)
        {
            m_lsPanelDividers.Add(divider);
            m_MdiParent.AddChild(divider);
        }
        internal static void RemovePanelDivider(FlexSplitter divider)
        {
            m_lsPanelDividers.Remove(divider);
            m_MdiParent.RemoveChild(divider);
        }
        /// <summary>
        /// Clears every divider in two stages: first each panel drops its own divider references,
        /// then each shared divider is taken off the list and off the MDI parent.
        /// </summary>
        internal static void DeleteAllPanelDividers()
        {
            int count = GetPanelsCount();
            int nPanel = 0;
            for (nPanel = 0; nPanel < count; nPanel++)
            {
                FlexPanel panel = m_lsPanels[nPanel];
                panel.RemoveAllDividers();
            }
            count = m_lsPanelDividers.Count();
            // Walks from the last index down, so removing an entry never shifts an entry that is
            // still to be visited. The final Clear empties the list even if an entry was not
            // removed.
            for (nPanel = count - 1; nPanel >= 0; nPanel--)
            {
                FlexSplitter divider = m_lsPanelDividers[nPanel];
                m_lsPanelDividers.Remove(divider);
                m_MdiParent.RemoveChild(divider);
                divider = null;
            }
            m_lsPanelDividers.Clear();
        }
        /// <summary>
        /// Rebuilds m_lsPanels so that each sheet is directly followed by its child pages, and
        /// nested tab sheets by theirs. Other panels keep their relative order. Example: [C1, S,
        /// B], where S is a VirtualPanelSheet with child C1, becomes [S, C1, B].
        /// </summary>
        internal static void UpdateAllPanelsOrder()
        {
            List<FlexPanel> lsNewPanels = new List<FlexPanel>();
            int count = m_lsPanels.Count;
            for (int i = 0; i < count; i++)
            {
                FlexPanel panel = m_lsPanels[i];
                // A panel already in the new list was placed there as a child of an earlier sheet.
                // The Find checks skip it so that no panel is added twice.
                if (panel is VirtualPanelSheet)
                {
                    if (lsNewPanels.Find(delegate(FlexPanel nFoundPanel)
                                        {
                                            return nFoundPanel == panel;
                                        }) == null)
                    {
                        lsNewPanels.Add(panel);
                        VirtualPanelSheet sheet = panel as VirtualPanelSheet;
                        if (sheet.PanelSettings == null)
                            continue;

                        // Each child found is removed and then appended, which moves it to just
                        // after the sheet and any siblings already placed, even if it came earlier
                        // in m_lsPanels. IDs with no matching panel are skipped.
                        long[] ids = sheet.PanelSettings.GetChildPageIDs();
                        foreach (long id in ids)
                        {
                            FlexPanel childPanel = GetPanelByID(id);
                            if (childPanel != null)
                            {
                                lsNewPanels.Remove(childPanel);
                                lsNewPanels.Add(childPanel);
                                // A child that is itself a tab sheet has its own pages moved after
                                // it. Its settings are looked up through MDIParent.Settings by its
                                // ID and read as PSSettings.
                                if (childPanel is FlexPanelTabSheet)
                                {
                                    FlexPanelTabSheet childTabSheet = childPanel as FlexPanelTabSheet;
                                    PSettings childPanelSettings = null;
                                    if (MDIParent.Settings.GetPanelSettingsByID(childTabSheet.ID, ref childPanelSettings))
                                    {
                                        PSSettings childSheetSettings = childPanelSettings as PSSettings;
                                        long[] childPageIDs = childSheetSettings.GetChildPageIDs();
                                        foreach (long nChildPageID in childPageIDs)
                                        {
                                            FlexPanel childFlexPanel = GetPanelByID(nChildPageID);
                                            if (childFlexPanel != null)
                                            {
                                                lsNewPanels.Remove(childFlexPanel);
                                                lsNewPanels.Add(childFlexPanel);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A VirtualPanelSheet handled above also reaches this test or the else branch.
                // There, Find sees it is already added, so it is not added again.
                if (panel is FlexPanelTabSheet)
                {
                    if (lsNewPanels.Find(delegate(FlexPanel nFoundPanel)
                                        {
                                            return nFoundPanel == panel;
                                        }) == null)
                    {
                        lsNewPanels.Add(panel);
                        FlexPanelTabSheet tabSheet = panel as FlexPanelTabSheet;
                        // A tab sheet reorders its pages only after its first layout and once it
                        // has panel settings. Otherwise its pages keep their original position
                        // relative to it.
                        if (tabSheet.FirstLayoutDone)
                            if (tabSheet.PanelSettings != null)
                            {
                                PSettings panelSettings = null;
                                if (MDIParent.Settings.GetPanelSettingsByID(tabSheet.ID, ref panelSettings))
                                {
                                    PSSettings sheetSettings = panelSettings as PSSettings;
                                    long[] childPageIDs = sheetSettings.GetChildPageIDs();
                                    foreach (long id in childPageIDs)
                                    {
                                        FlexPanel childPanel = GetPanelByID(id);
                                        if (childPanel != null)
                                        {
                                            lsNewPanels.Remove(childPanel);
                                            lsNewPanels.Add(childPanel);
                                        }
                                    }
                                }
                            }
                    }
                }
                else
                {
                    if (lsNewPanels.Find(delegate(FlexPanel nFoundPanel)
                                        {
                                            return nFoundPanel == panel;
                                        }) == null)
                    {
                        lsNewPanels.Add(panel);
                    }
                }
            }

            // The old list object is emptied and replaced by the new one, then the settings are
            // asked to update their own order.
            m_lsPanels.Clear();
            m_lsPanels = lsNewPanels;

            MDIParent.Settings.UpdateAllPanelsOrder();
        }
        /// <summary>
        /// Merges the current panel order into the persisted MDIParent.Settings.PanelOrderInIDs.
        /// IDs of panels that are not present now keep their place, and current panels are
        /// rearranged around them. Example: persisted [5, 9, 2, 7] with current [2, 5, 7] gives [9,
        /// 2, 5, 7].
        /// </summary>
        internal static void SaveAllPanelsOrder()
        {
            int nCount = m_lsPanels.Count;
            long[] ids = new long[nCount];
            int nPanel = 0;
            for (nPanel = 0; nPanel < nCount; nPanel++)
            {
                FlexPanel panel = m_lsPanels[nPanel];
                ids[nPanel] = panel.ID;
            }
            // With no panels there is nothing to merge, and the persisted order is left unchanged.
            if (nCount == 0)
                return;

            List<long> lsPanelOrderInIDs = new List<long>(MDIParent.Settings.PanelOrderInIDs);
            long nPreID = ids[0];
            int nPreIDIndex = lsPanelOrderInIDs.FindIndex(delegate(long nFoundID)
                                                    {
                                                        return nFoundID == nPreID;
                                                    });
            // When the first current ID is not yet persisted, it is inserted where the first
            // persisted ID of a current panel sits, or at 0 if there is none. Example: persisted
            // [9, 4, 3] with current [1, 3] inserts 1 at index 2, giving [9, 4, 1, 3].
            if (nPreIDIndex == -1)
            {
                int nIndex = 0;
                for (nPanel = 0; nPanel < lsPanelOrderInIDs.Count; nPanel++)
                {
                    if (Array.IndexOf(ids, lsPanelOrderInIDs[nPanel]) != -1)
                    {
                        nIndex = nPanel;
                        break;
                    }
                }
                lsPanelOrderInIDs.Insert(nIndex, nPreID);
            }

            // Works through each adjacent pair (previous, current) of the current order and makes
            // the current ID follow the previous one. Both indices are found again every time
            // because earlier inserts and removals shift them.
            for (nPanel = 1; nPanel < nCount; nPanel++)
            {
                long nCurID = ids[nPanel];
                nPreIDIndex = lsPanelOrderInIDs.FindIndex(delegate (long nFoundID)
                                                  {
                                                      return nFoundID == nPreID;
                                                  });

                int nCurIDIndex = lsPanelOrderInIDs.FindIndex(delegate (long nFoundID)
                                                  {
                                                      return nFoundID == nCurID;
                                                  });
                // An ID not yet persisted is inserted directly after its predecessor.
                if (nCurIDIndex == -1)
                {
                    lsPanelOrderInIDs.Insert(nPreIDIndex + 1, nCurID);
                }
                else if (nCurIDIndex < nPreIDIndex)
                {
                    // Removing the current ID from before the predecessor shifts the predecessor
                    // left by one, so inserting at the old predecessor index puts the current ID
                    // right after it.
                    lsPanelOrderInIDs.Remove(nCurID);
                    lsPanelOrderInIDs.Insert(nPreIDIndex, nCurID);
                }
                else
                {
                    // When the current ID already follows its predecessor, the IDs of other
                    // current panels lying between them are removed. Each will be inserted again
                    // after its own predecessor when its turn comes, while IDs of absent panels
                    // stay where they are.
                    int nIDIndex = -1;

                    for (nIDIndex = nCurIDIndex - 1; nIDIndex > nPreIDIndex; nIDIndex--)
                    {
                        long nFoundID = lsPanelOrderInIDs[nIDIndex];
                        if (Array.IndexOf(ids, nFoundID) != -1)
                        {
                            lsPanelOrderInIDs.Remove(nFoundID);
                        }
                    }
                }

                nPreID = nCurID;
            }

            // The merged list is copied back into a new array and stored as the persisted order.
            ids = new long[lsPanelOrderInIDs.Count];
            lsPanelOrderInIDs.CopyTo(ids);

            MDIParent.Settings.PanelOrderInIDs = ids;

        }
        /// <summary>
        /// Shrinks the left and right docked panels proportionally when their total width exceeds
        /// what the client width leaves. Only docked panels with first layout done that are not tab
        /// pages are counted.
        /// </summary>
        internal static void ScaleAllDockedPanelsToFitInHorizontally(double dParentWidth)
        {
            double dScale = 1.0f;

            double dTotalWidth = 0.0f;
            double dTotalLeftRightWidth = 0.0f;
            int nCount = m_lsNormalDockedPanels.Count;
            int nPanel = 0;
            for (nPanel = 0; nPanel < nCount; nPanel++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[nPanel];
                if ((panel.IsDocked()) && (panel.FirstLayoutDone) && 
                    (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE))
                {
                    switch (panel.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            break;
                        default:
                            continue;
                    }
                    // Each counted panel reserves 3 units. A panel already at or below
                    // MinimumDocumentWidth is treated as fixed: it takes MinimumDocumentWidth off
                    // the available width instead of adding to the scalable total.
                    dTotalLeftRightWidth += (3.0f);
                    if (panel.DockedWidth <= SystemManager.FlexParameters.MinimumDocumentWidth)
                        dParentWidth -= SystemManager.FlexParameters.MinimumDocumentWidth;
                    else
                        dTotalWidth += panel.DockedWidth;
                }
            }

            // One more MinimumDocumentWidth is kept back for the document area. Example: width
            // 1000, minimum 100, two panels of 600 and 500 leave 1000 − 100 − 6 = 894 for a total
            // of 1100.
            dParentWidth -= SystemManager.FlexParameters.MinimumDocumentWidth;
            dParentWidth -= dTotalLeftRightWidth;
            // When there is no scalable width at all, there is nothing to shrink.
            if (dTotalWidth <= FlexConstants.m_dTolerance)
                return;
            // If the available width is zero or negative, dScale is set to infinity, so every
            // panel is shrunk down to the minimum width. An empty client area gives an infinite
            // width, which scales nothing.
            dScale = dParentWidth > 0 || double.IsInfinity(dParentWidth) ? dTotalWidth / dParentWidth : double.PositiveInfinity;
            // The factor is never below 1, so panels are only ever shrunk here, never enlarged.
            dScale = Math.Max(1.0f, dScale);

            if (dScale > 1.0f)
            {
                // Rounding up to three decimals makes the shrink slightly larger rather than
                // smaller. Example: 1100 / 894 ≈ 1.2304 becomes 1.231, so the panels are
                // multiplied by about 0.8123, and 600 and 500 become 487 and 406, which is 893 and
                // fits in 894.
                dScale = Math.Ceiling(dScale * 1000) / 1000;
                ScaleAllDockedPanelsHorizontally(1.0f / dScale, false);
            }
        }
        /// <summary>
        /// The vertical counterpart of the horizontal fit: it works on top and bottom docked panels
        /// using DockedHeight and MinimumDocumentHeight, with the same 3-unit allowance, rounding
        /// and rules.
        /// </summary>
        internal static void ScaleAllDockedPanelsToFitInVertically(double dParentHeight)
        {
            double dScale = 1.0f;

            double dTotalHeight = 0.0f;
            double dTotalTopBottomHeight = 0.0f;
            int nCount = m_lsNormalDockedPanels.Count;
            int nPanel = 0;
            for (nPanel = 0; nPanel < nCount; nPanel++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[nPanel];
                if ((panel.IsDocked()) && (panel.FirstLayoutDone) &&
                    (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE))
                {
                    switch (panel.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.TOP:
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            break;
                        default:
                            continue;
                    }
                    dTotalTopBottomHeight += (3.0f);
                    if (panel.DockedHeight <= SystemManager.FlexParameters.MinimumDocumentHeight)
                        dParentHeight -= SystemManager.FlexParameters.MinimumDocumentHeight;
                    else
                        dTotalHeight += panel.DockedHeight;
                }
            }

            dParentHeight -= SystemManager.FlexParameters.MinimumDocumentHeight;
            dParentHeight -= dTotalTopBottomHeight;
            if (dTotalHeight <= FlexConstants.m_dTolerance)
                return;
            dScale = dParentHeight > 0 || double.IsInfinity(dParentHeight) ? dTotalHeight / dParentHeight : double.PositiveInfinity;
            dScale = Math.Max(1.0f, dScale);

            if (dScale > 1.0f)
            {
                dScale = Math.Ceiling(dScale * 1000) / 1000;
                ScaleAllDockedPanelsVertically(1.0f / dScale, false);
            }
        }
        /// <summary>
        /// Multiplies the DockedHeight of top and bottom panels by dYScale, truncated to int. Tab
        /// pages are scaled on any side, with no minimum clamp. A top or bottom panel that falls to
        /// the minimum is set exactly to the minimum.
        /// </summary>
        internal static void ScaleAllDockedPanelsVertically(double dYScale, bool bDoNotRecursive)
        {
            int nCount = m_lsNormalDockedPanels.Count;
            int nPanel = 0;
            bool bShouldScaleOtherPanels = true;
            for (nPanel = 0; nPanel < nCount; nPanel++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[nPanel];
                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    panel.DockedHeight = 
                            (int)(panel.DockedHeight * dYScale);
                }
                else if (panel.FlexDock == FLEX_DOCKING_ALIGN.TOP || panel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
                {
                    panel.DockedHeight = (int)(panel.DockedHeight * dYScale);
                    // The flag turns false as soon as one top or bottom panel stays above the
                    // minimum height.
                    if (panel.DockedHeight <= SystemManager.FlexParameters.MinimumDocumentHeight)
                        panel.DockedHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    else
                        bShouldScaleOtherPanels = false;
                }
            }

            // In that case, unless the caller passed bDoNotRecursive, the fit runs again with the
            // truncated client height. Panels now clamped at the minimum count as fixed there, so
            // any width still too large is taken from the others.
            if (!bShouldScaleOtherPanels)
                if (!bDoNotRecursive)
                    ScaleAllDockedPanelsToFitInVertically((int)m_MdiParent.MDIClientAreaBounds.Height);
        }
        /// <summary>
        /// The horizontal counterpart of the vertical scale: it scales DockedWidth of left and
        /// right panels and tab pages, clamps to MinimumDocumentWidth, and can re-run the
        /// horizontal fit in the same way.
        /// </summary>
        internal static void ScaleAllDockedPanelsHorizontally(double dXScale, bool bDoNotRecursive)
        {
            int nCount = m_lsNormalDockedPanels.Count;
            int nPanel = 0;
            bool bShouldScaleOtherPanels = true;
            for (nPanel = 0; nPanel < nCount; nPanel++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[nPanel];
                
                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    panel.DockedWidth =
                            (int)(panel.DockedWidth * dXScale);
                }
                else if (panel.FlexDock == FLEX_DOCKING_ALIGN.LEFT || panel.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                {
                    panel.DockedWidth = (int)(panel.DockedWidth * dXScale);
                    if (panel.DockedWidth <= SystemManager.FlexParameters.MinimumDocumentWidth)
                        panel.DockedWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    else
                        bShouldScaleOtherPanels = false;
                }
            }

            if (!bShouldScaleOtherPanels)
            if (!bDoNotRecursive)
                ScaleAllDockedPanelsToFitInHorizontally((int)m_MdiParent.MDIClientAreaBounds.Width);
        }
        /// <summary>
        /// Rebuilds m_lsNormalDockedPanels from m_lsPanels, keeping its order. Closing panels are
        /// always skipped.
        /// </summary>
        internal static void UpdateNormalDockedPanelsList(FlexPanel panelExcepted)
        {
            m_lsNormalDockedPanels.Clear();
            foreach (FlexPanel panel in m_lsPanels)
            {
                if (panel.Closing)
                    continue;
                // Panels whose settings are not loaded are left out, except a VirtualPanelSheet or
                // the excepted panel.
                if (!panel.SettingsLoaded && panelExcepted != panel && !(panel is VirtualPanelSheet))
                    continue;
                // The excepted panel is added whatever its docking state. When null is passed,
                // only panels that are normally docked are added.
                if (panel.IsNormalDocked() || panelExcepted == panel)
                    m_lsNormalDockedPanels.Add(panel);
            }
        }
        /// <summary>
        /// Creates the dividers for a panel on the given side. In FullView a left or right panel
        /// gets only its outer divider, and a top or bottom panel only the top or bottom one. In
        /// normal view the crossing dividers are added too. CENTER always gets all four, and other
        /// values get none.
        /// </summary>
        internal static void CreateDividers(FlexPanel pane, FLEX_DOCKING_ALIGN nType)
        {
            switch (nType)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    CreateLeftDivider(pane);
                    if (Settings.FullView)
                        return;
                    CreateTopDivider(pane);
                    CreateBottomDivider(pane);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    CreateRightDivider(pane);
                    if (Settings.FullView)
                        return;
                    CreateTopDivider(pane);
                    CreateBottomDivider(pane);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (!Settings.FullView)
                    {
                        CreateLeftDivider(pane);
                        CreateRightDivider(pane);
                    }
                    CreateTopDivider(pane);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (!Settings.FullView)
                    {
                        CreateLeftDivider(pane);
                        CreateRightDivider(pane);
                    }
                    CreateBottomDivider(pane);
                    break;
                case FLEX_DOCKING_ALIGN.CENTER:
                    CreateLeftDivider(pane);
                    CreateRightDivider(pane);
                    CreateTopDivider(pane);
                    CreateBottomDivider(pane);
                    break;
            }
        }
        /// <summary>
        /// When a left neighbour exists, creates a vertical divider linked to LeftPanel on its left
        /// and this panel on its right, and registers it on both panels. Otherwise the panel gets
        /// an unlinked border divider of length 0. Neither kind is added to m_lsPanelDividers here.
        /// </summary>
        static FlexSplitter CreateLeftDivider(FlexPanel panel)
        {
            FlexSplitter divider = null;
            if (LeftPanel != null)
            {
                divider = CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_LEFT);
                divider.LeftCtrl = LeftPanel;
                divider.RightCtrl = panel;
                LeftPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
            }
            else
            {
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                    FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            }
            panel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
            return divider;
        }
        /// <summary>
        /// Mirrors CreateLeftDivider for the right side: RightPanel sits on the divider's right and
        /// gets it on its left edge, or a border divider is used when there is no right neighbour.
        /// </summary>
        static FlexSplitter CreateRightDivider(FlexPanel panel)
        {
            FlexSplitter divider = null;
            if (RightPanel != null)
            {
                divider = CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_RIGHT);
                divider.RightCtrl = RightPanel;
                divider.LeftCtrl = panel;
                RightPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
            }
            else
            {
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                    FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            }
            panel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
            return divider;
        }
        /// <summary>
        /// The top counterpart: TopPanel sits above the divider and gets it on its bottom edge, or
        /// a border divider is used when there is none.
        /// </summary>
        static FlexSplitter CreateTopDivider(FlexPanel panel)
        {
            FlexSplitter divider = null;
            if (TopPanel != null)
            {
                divider = CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_TOP);
                divider.TopCtrl = TopPanel;
                divider.BottomCtrl = panel;
                TopPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
            }
            else
            {
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                    FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            }
            panel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
            return divider;
        }
        /// <summary>
        /// The bottom counterpart: BottomPanel sits below the divider and gets it on its top edge,
        /// or a border divider is used when there is none.
        /// </summary>
        static FlexSplitter CreateBottomDivider(FlexPanel panel)
        {
            FlexSplitter divider = null;
            if (BottomPanel != null)
            {
                divider = CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_BOTTOM);
                divider.BottomCtrl = BottomPanel;
                divider.TopCtrl = panel;
                BottomPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
            }
            else
            {
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                    FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            }
            panel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
            return divider;
        }
        /// <summary>
        /// Builds a panel divider. Left and right ones are vertical and as long as the panel's
        /// height; top and bottom ones are horizontal and as long as its width. Any other position
        /// returns null with nothing created.
        /// </summary>
        internal static FlexSplitter CreateDivider(FlexPanel panel, FLEX_POSITION nPositionType)
        {
            FlexSplitter divider = null;
            switch (nPositionType)
            {
                case FLEX_POSITION.FLEX_POSITION_LEFT:
                    divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                        FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL, panel.Height);
                    break;
                case FLEX_POSITION.FLEX_POSITION_RIGHT:
                    divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                        FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL, panel.Height);
                    break;
                case FLEX_POSITION.FLEX_POSITION_TOP:
                    divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                        FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL, panel.Width);
                    break;
                case FLEX_POSITION.FLEX_POSITION_BOTTOM:
                    divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL,
                        FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL, panel.Width);
                    break;
                default:
                    return null;
            }

            // In FullView the divider becomes a child of the floating container for the panel's
            // dock side, and is never added twice. A panel on another side, such as CENTER, leaves
            // it without a container parent.
            if (Settings.FullView)
            {
                Panel parent = null;
                switch (panel.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP: // top 
                        parent = MDIParent.FloatingCaptionPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        parent = MDIParent.FloatingLeftPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        parent = MDIParent.FloatingRightPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        parent = MDIParent.FloatingBottomPanel;
                        break;
                }

                if (parent != null && !parent.Children.Contains(divider))
                    parent.Children.Add(divider);
            }

            // Positioning comes last, after the divider has its length and, in FullView, its
            // container.
            divider.UpdateLocation(panel, nPositionType);

            return divider;
        }
        /// <summary>
        /// Returns the first divider in m_lsPanelDividers whose hit test contains the mouse
        /// position in MDI frame coordinates, or null if none does. Border dividers that were never
        /// added to the list are not tested.
        /// </summary>
        internal static FlexSplitter GetHitPaneSplitter()
        {
            int count = m_lsPanelDividers.Count;
            int nPanel = 0;
            for (nPanel = 0; nPanel < count; nPanel++)
            {
                FlexSplitter divider = m_lsPanelDividers[nPanel];
                Point point = TallaTorUtil.GetMousePosAtMDIFrame();
                if (divider.HitTest(point))
                    return divider;
            }
            return null;
        }
        /// <summary>
        /// Runs DoFirstLayoutInit on every panel, docked panels first and then the rest. The panels
        /// are copied into an array first, so both passes go over the same fixed set even if
        /// m_lsPanels changes meanwhile.
        /// </summary>
        internal static void DoFirstLayoutInitForAllPanels()
        {
            int count = GetPanelsCount();
            FlexPanel[] arrTabedPanels = new FlexPanel[count];
            m_lsPanels.CopyTo(arrTabedPanels, 0);
            for (int nPanel = 0; nPanel < count; nPanel++)
            {
                FlexPanel panel = arrTabedPanels[nPanel];
                if (panel.IsDocked())
                    panel.DoFirstLayoutInit();
            }
            for (int nPanel = 0; nPanel < count; nPanel++)
            {
                FlexPanel panel = arrTabedPanels[nPanel];
                if (!panel.IsDocked())
                    panel.DoFirstLayoutInit();
            }
        }
        /// <summary>
        /// Places and shows the four main docking symbols while a panel is dragged, and shows or
        /// hides the inserted symbol for the panel under the mouse.
        /// </summary>
        internal static void LayoutAndShowDockingSymbolControlsForPanel(FlexPanel draggedPanel)
        {
            if (m_MdiParent == null)
                return;
            UIElement controlParent = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT);
            FlexSplitter hitPaneSplitter = TallaTorDockingManager.GetHitPaneSplitter();
            // It returns early, without placing any symbol, when the mouse is over a splitter and
            // the MDI parent is a descendant of the main-left symbol control.
            if (hitPaneSplitter != null && m_MdiParent.IsDescendantOf(controlParent))
            {
                return;
            }
            // The edges start at the next free panel positions. A panel under the mouse replaces
            // only the edge of its own dock side, so the symbol for that side sits on the outer
            // edge of that panel.
            double left = NextLeftPanelPosAtMDIFrame;
            double right = NextRightPanelPosAtMDIFrame;
            double top = NextTopPanelPosAtMDIFrame;
            double bottom = NextBottomPanelPosAtMDIFrame;
            FlexPanel hitPanel = m_MdiParent.GetHitPanel();
            if (hitPanel != null)
            {
                switch (hitPanel.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        left = hitPanel.BoundsAtMDIFrame.Left;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        right = hitPanel.BoundsAtMDIFrame.Right;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        top = hitPanel.BoundsAtMDIFrame.Top;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        bottom = hitPanel.BoundsAtMDIFrame.Bottom;
                        break;
                }
            }
            // bTooLow is true when the height between top and bottom is under twice the main-top
            // symbol's height. In that case the top symbol moves one symbol width left of centre
            // and the bottom one a width right, so they sit side by side instead of on top of each
            // other.
            ShowInsertedDockingSymbolControls();
            double dAvailableHeight = bottom - top;
            bool bTooLow = dAvailableHeight < (2.0 * TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP).Height);
            // Goes through the enum values from MAIN_LEFT to MAIN_BOTTOM. An ID in that range
            // whose control reports another SymBolID is skipped, with nothing shown.
            for (FLEX_DOCKING_SYMBOL_CONTROL_ID nSymbolID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT; nSymbolID <= FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM; nSymbolID++)
            {
                Point point = new Point();
                BaseDockingSiteControl dockingSymbolControl = TallaTorDockingManager.GetDockingSymbolControl(nSymbolID);
                switch (dockingSymbolControl.SymBolID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                        // The left and right symbols are centred vertically between the next top
                        // and bottom positions, not the adjusted edges. Example: with top 100,
                        // bottom 500 and height 40, y = (600 − 40) / 2 = 280.
                        point = new Point(left, ((TallaTorDockingManager.NextTopPanelPosAtMDIFrame + TallaTorDockingManager.NextBottomPanelPosAtMDIFrame) - dockingSymbolControl.Height) / 2.0);
                        break;

                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                        point = new Point(right - dockingSymbolControl.Width, ((TallaTorDockingManager.NextTopPanelPosAtMDIFrame + TallaTorDockingManager.NextBottomPanelPosAtMDIFrame) - dockingSymbolControl.Height) / 2.0);
                        break;

                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                        if (bTooLow)
                        {
                            point = new Point(((TallaTorDockingManager.NextLeftPanelPosAtMDIFrame + TallaTorDockingManager.NextRightPanelPosAtMDIFrame) - dockingSymbolControl.Width) / 2.0 - dockingSymbolControl.Width, top);
                        }
                        else
                        {
                            point = new Point(((TallaTorDockingManager.NextLeftPanelPosAtMDIFrame + TallaTorDockingManager.NextRightPanelPosAtMDIFrame) - dockingSymbolControl.Width) / 2.0, top);
                        }
                        break;

                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                        if (bTooLow)
                        {
                            point = new Point(((TallaTorDockingManager.NextLeftPanelPosAtMDIFrame + TallaTorDockingManager.NextRightPanelPosAtMDIFrame) - dockingSymbolControl.Width) / 2.0 + dockingSymbolControl.Width, bottom - dockingSymbolControl.Height);
                        }
                        else
                        {
                            point = new Point(((TallaTorDockingManager.NextLeftPanelPosAtMDIFrame + TallaTorDockingManager.NextRightPanelPosAtMDIFrame) - dockingSymbolControl.Width) / 2.0, bottom - dockingSymbolControl.Height);
                        }
                        break;

                    default:
                        continue;
                }
                TallaTorDockingManager.ShowDockingSymbolControl(dockingSymbolControl);
                // The location is only set when it differs from the current top-left, so an
                // unchanged symbol is not moved again.
                if (!TallaTorUtil.IsPointEqual(dockingSymbolControl.BoundsAtMDIFrame.TopLeft, point))
                {
                    dockingSymbolControl.LocationAtMDIFrame = new Point(point.X, point.Y);
                }
            }
        }
        /// <summary>
        /// When a panel is under the mouse, the inserted composite symbol is bound to that panel
        /// and shown; otherwise it is hidden.
        /// </summary>
        internal static void ShowInsertedDockingSymbolControls()
        {
            BaseDockingSiteControl dockingSymbolControl = GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED);
            FlexPanel hitPanel = MDIParent.GetHitPanel();
            if (hitPanel != null)
            {
                (dockingSymbolControl as InsertedCompositeDockingSiteControl).SetPanel(hitPanel);
               ShowDockingSymbolControl(dockingSymbolControl);
            }
            else
            {
                HideDockingSymbolControl(dockingSymbolControl);
            }
        }
    }
}
