/*
 * Keeps the docking manager's shared static panel lists and the layout settings under `MDIParent`
 * in step. The lists are every panel, the normally docked panels, and the hidden panels, tab
 * sheets and virtual sheets. It moves the drop insert index while a panel is dragged onto a main
 * docking symbol, and builds, extends or merges tab sheets from two panels. It also drops hidden
 * entries along with their stored settings. Full-view translation and animation passes each pick
 * panels or auto-hide bars by matching their IDs against a caller's list. The persisted historical
 * docked order is rebuilt from the current panel order, and a set of lookup helpers at the end
 * serves the rest of the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        internal static void RotateInsertIndexForPanel()
        {
            // A negative `InsertIndex` means no insert position is pending, so there is nothing to
            // move.
            if (InsertIndex < 0)
            {
                return;
            }

            // By default the search range ends one past the last normally docked panel. A panel
            // under the cursor narrows the end to that panel's own index.
            int nStopInsertIndex = GetNormalDockedPanelsCount();
            int nStartInsertIndex = 0;
            FLEX_DOCKING_ALIGN nDockingAlign = FLEX_DOCKING_ALIGN.UNDEFINED;
            // Only the four main-edge symbols give an alignment. Any other symbol leaves
            // `InsertIndex` unchanged.
            switch (DockingID)
            {
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                    nDockingAlign = FLEX_DOCKING_ALIGN.LEFT;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                    nDockingAlign = FLEX_DOCKING_ALIGN.RIGHT;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                    nDockingAlign = FLEX_DOCKING_ALIGN.TOP;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                    nDockingAlign = FLEX_DOCKING_ALIGN.BOTTOM;
                    break;
                default:
                    return;
            }

            FlexPanel panel = MDIParent.GetNormalDockedHitPanel();
            FlexPanel neighborPanel = null;
            // With no docked panel under the cursor, the search starts just after the edge panel
            // that matches the symbol. That panel is `LeftPanel`, `RightPanel`, `TopPanel` or
            // `BottomPanel`, and the range starts at 0 when it is null.
            if (panel == null)
            {
                switch (DockingID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                        neighborPanel = LeftPanel;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                        neighborPanel = RightPanel;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                        neighborPanel = TopPanel;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                        neighborPanel = BottomPanel;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                nStopInsertIndex = GetNormalDockedPanelIndex(panel);
                neighborPanel = GetSameDockingStyleNeighborPanel(panel);
            }
            if (neighborPanel != null)
            {
                // The range starts right after the neighbour, so the insert index never moves to
                // or before the neighbouring panel.
                nStartInsertIndex = GetNormalDockedPanelIndex(neighborPanel) + 1;
            }

            //find best insert index
            int nDockedPanelsCount = GetNormalDockedPanelsCount();
            // The first candidate is one step back from the current index. From the start of the
            // range it wraps to the end. Example: start 2, stop 5 and `InsertIndex` 2 give a
            // candidate of 5. If 5 equals the docked count, the loop is skipped and `InsertIndex`
            // becomes 5.
            int nIndex = InsertIndex == nStartInsertIndex ? nStopInsertIndex : InsertIndex - 1;
            // The walk goes backwards from the candidate and stops at the first panel whose side
            // suits the drop alignment. It also stops when it wraps below the start, or when it
            // comes back round to the original `InsertIndex`.
            for (; nIndex != nDockedPanelsCount; )
            {
                FlexPanel foundPanel = m_lsNormalDockedPanels[nIndex];
                bool bEqualDockStyle = false;
                // A panel suits the drop when it is docked on the same side as the drop or on
                // either side across it. A LEFT or RIGHT drop accepts TOP and BOTTOM panels, and a
                // TOP or BOTTOM drop accepts LEFT and RIGHT panels.
                switch (nDockingAlign)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        if (foundPanel.FlexDock == FLEX_DOCKING_ALIGN.TOP || foundPanel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM ||
                            foundPanel.FlexDock == FLEX_DOCKING_ALIGN.LEFT)
                        {
                            bEqualDockStyle = true;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        if (foundPanel.FlexDock == FLEX_DOCKING_ALIGN.TOP || foundPanel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM ||
                            foundPanel.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                        {
                            bEqualDockStyle = true;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        if (foundPanel.FlexDock == FLEX_DOCKING_ALIGN.LEFT || foundPanel.FlexDock == FLEX_DOCKING_ALIGN.RIGHT ||
                            foundPanel.FlexDock == FLEX_DOCKING_ALIGN.TOP)
                        {
                            bEqualDockStyle = true;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        if (foundPanel.FlexDock == FLEX_DOCKING_ALIGN.LEFT || foundPanel.FlexDock == FLEX_DOCKING_ALIGN.RIGHT ||
                            foundPanel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
                        {
                            bEqualDockStyle = true;
                        }
                        break;
                }
                if (bEqualDockStyle)
                {
                    break;
                }
                // Example for a LEFT drop with start 2 and `InsertIndex` 4: candidate 3 is
                // RIGHT-docked, so the walk steps to 2. If panel 2 is TOP-docked it is accepted,
                // and `InsertIndex` becomes 2.
                nIndex--;

                // Stepping below the start wraps the result to the end of the range instead of
                // checking any more panels.
                if (nIndex < nStartInsertIndex)
                {
                    nIndex = nStopInsertIndex;
                    break;
                }
                // Coming back to the original index means no other position fits, so the index
                // stays where it was.
                if (nIndex == InsertIndex)
                {
                    break;
                }
            }
            InsertIndex = nIndex;
        }

        /// <summary>
        /// Adds a panel as a page of the tab sheet on its side, reusing an existing sheet when
        /// `GetPanelTabSheetByDockingStyle` finds one. Otherwise a new sheet is wrapped around the
        /// last panel with the same docking style. The result is null, and nothing is added, when
        /// there is no such panel to host the sheet.
        /// </summary>
        internal static FlexPanelTabSheet AddPanelTab(FlexPanel panel)
        {
            FLEX_DOCKING_ALIGN nDockingAlign = panel.FlexDock;
            FlexPanelTabSheet foundTabSheet;
            foundTabSheet = GetPanelTabSheetByDockingStyle(nDockingAlign);
            if (foundTabSheet == null)
            {
                FlexPanel foundPanel;
                foundPanel = GetLastSameDockingStylePanel(panel);
                if (foundPanel == null)
                {
                    return null;
                }
                foundTabSheet = new FlexPanelTabSheet(foundPanel);
            }
            // The new page is added first and the sheet is shown afterwards, so the sheet appears
            // with the page already in it.
            foundTabSheet.AddPage(panel, true, true, true);

            foundTabSheet.ShowPanel(true);

            return foundTabSheet;
        }

        /// <summary>
        /// Combines two panels into one tab sheet, choosing a path by which of the two are already
        /// sheets. Two plain panels get a new sheet, a sheet and a plain panel get the panel added
        /// as a page, and two sheets are merged into the first. Each change runs with `NoAnimate`
        /// set and then cleared.
        /// </summary>
        internal static FlexPanelTabSheet AddPanelTab(FlexPanel panel1, FlexPanel panel2)
        {
            FlexPanelTabSheet pTabSheet = null;
            if (!(panel1 is FlexPanelTabSheet) && !(panel2 is FlexPanelTabSheet))
            {
                pTabSheet = new FlexPanelTabSheet(panel1, panel2);
            }
            else if (panel1 is FlexPanelTabSheet && !(panel2 is FlexPanelTabSheet))
            {
                pTabSheet = panel1 as FlexPanelTabSheet;
                pTabSheet.NoAnimate = true;
                pTabSheet.AddPage(panel2, true, true, true);
                pTabSheet.NoAnimate = false;
            }
            else if (!(panel1 is FlexPanelTabSheet) && panel2 is FlexPanelTabSheet)
            {
                // When the second panel is the sheet, the sheet first takes over the first panel's
                // information. The first panel is then inserted at page 0, so it keeps its place
                // ahead of the existing pages.
                pTabSheet = panel2 as FlexPanelTabSheet;
                pTabSheet.CopyInformationFromPanel(panel1);
                pTabSheet.NoAnimate = true;
                pTabSheet.InsertPage(0, panel1, true, true, true);
                pTabSheet.NoAnimate = false;
            }
            else if ((panel1 is FlexPanelTabSheet) && (panel2 is FlexPanelTabSheet))
            {
                pTabSheet = panel1 as FlexPanelTabSheet;
                pTabSheet.NoAnimate = true;
                pTabSheet.MergeTabSheet(panel2 as FlexPanelTabSheet);
                pTabSheet.NoAnimate = false;
            }

            // A sheet that is already in the middle of `ShowPanel` is not shown again. Otherwise
            // it is shown without animation, and its side panels are updated and refreshed.
            if (pTabSheet != null && !pTabSheet.DuringShowPanel)
            {
                pTabSheet.NoAnimate = true;
                pTabSheet.ShowPanel(true);
                pTabSheet.NoAnimate = false;
                pTabSheet.UpdateAllSidePanels();
                pTabSheet.Refresh();
            }

            return pTabSheet;
        }

        /// <summary>
        /// Panels that have no parent tab sheet are ignored. The settings flag is passed on
        /// unchanged to `RemovePage`.
        /// </summary>
        internal static void RemovePanelTab(FlexPanel panel, bool bUpdateSettings)
        {
            FlexPanelTabSheet pTabSheet = GetParentPanelTabSheet(panel);
            if (pTabSheet == null)
            {
                return;
            }
            pTabSheet.RemovePage(panel, bUpdateSettings);
        }

        /// <summary>
        /// Removes a panel's hidden-list entry and then its three stored records: its panel
        /// settings, its historical docked position and its order-list entry. Nothing is removed
        /// when `Settings` is null.
        /// </summary>
        internal static void RemovePanelSettingByID(long nID)
        {
            if (Settings == null)
            {
                return;
            }

            int nInvisiblePanelsCount = m_lsHidenPanels.Count;
            // Only the first hidden panel with a matching ID is removed, and the loop stops
            // straight after `RemoveAt`. Because of that stop, the count cached before the loop is
            // never used against a shorter list.
            for (int nIndex = 0; nIndex < nInvisiblePanelsCount; nIndex++)
            {
                if (nID == m_lsHidenPanels[nIndex].ID)
                {
                    m_lsHidenPanels.RemoveAt(nIndex);
                    break;
                }
            }

            MDIParent.Settings.RemovePanelSettingByID(nID);
            MDIParent.Settings.RemoveHistoricalDockedPanelID(nID);
            MDIParent.Settings.RemovePanelIDFromOrderList(nID);
        }

        /// <summary>
        /// Does the same as the panel version for hidden tab sheets, but with no null check on
        /// `Settings`. The three settings records are removed even when no hidden sheet matches.
        /// </summary>
        internal static void RemovePanelTabSheetSettingsByID(long nID)
        {
            int nInvisiblePanelTabSheetsCount = m_lsHidenPanelTabSheets.Count;
            for (int nIndex = 0; nIndex < nInvisiblePanelTabSheetsCount; nIndex++)
            {
                if (nID == m_lsHidenPanelTabSheets[nIndex].ID)
                {
                    m_lsHidenPanelTabSheets.RemoveAt(nIndex);
                    break;
                }
            }

            MDIParent.Settings.RemovePanelSettingByID(nID);
            MDIParent.Settings.RemoveHistoricalDockedPanelID(nID);
            MDIParent.Settings.RemovePanelIDFromOrderList(nID);
        }

        /// <summary>
        /// Moves a virtual sheet into the hidden list, first taking it out of the live panels
        /// through `RemovePanel` without updating settings. After the call the list holds this
        /// instance, plus any others that share its ID.
        /// </summary>
        internal static void AddInvisibleVirtualPanelSheet(VirtualPanelSheet sheet)
        {
            if (sheet == null)
            {
                return;
            }

            RemovePanel(sheet, false);
            // Hiding a sheet that is already hidden is a no-op, since this check compares
            // references.
            if (m_lsHidenVirtualPanelSheets.Find((VirtualPanelSheet FoundSheet) => { return FoundSheet == sheet; }) != null)
            {
                return;
            }

            VirtualPanelSheet foundSheet = m_lsHidenVirtualPanelSheets.Find((VirtualPanelSheet FoundSheet) => { return FoundSheet.ID == sheet.ID; });
            // A different object with the same ID is an old hidden copy. It is removed from the
            // list and destroyed before the new sheet is added, so only the newest one is kept.
            if (foundSheet != null && sheet != foundSheet)
            {
                m_lsHidenVirtualPanelSheets.Remove(foundSheet);
                foundSheet.Destroy();
                foundSheet = null;
            }
            m_lsHidenVirtualPanelSheets.Add(sheet);
        }

        /// <summary>
        /// Only takes the hidden sheet out of the list. It is not destroyed and its settings are
        /// kept, unlike `RemoveVirtualPanelSheetSettings`.
        /// </summary>
        internal static void RemoveInvisibleVirtualPanelSheetByID(long nID)
        {
            VirtualPanelSheet foundSheet = m_lsHidenVirtualPanelSheets.Find((VirtualPanelSheet FoundSheet) => { return FoundSheet.ID == nID; });
            if (foundSheet == null)
            {
                return;
            }
            m_lsHidenVirtualPanelSheets.Remove(foundSheet);
        }

        /// <summary>
        /// Drops the first hidden virtual sheet with this ID and then clears its three settings
        /// records. The records are cleared whether or not a hidden sheet matched.
        /// </summary>
        internal static void RemoveVirtualPanelSheetSettings(long nID)
        {
            int nInvisiblePanelSheetsCount = m_lsHidenVirtualPanelSheets.Count;
            for (int nIndex = 0; nIndex < nInvisiblePanelSheetsCount; nIndex++)
            {
                if (nID == m_lsHidenVirtualPanelSheets[nIndex].ID)
                {
                    m_lsHidenVirtualPanelSheets.RemoveAt(nIndex);
                    break;
                }
            }

            MDIParent.Settings.RemovePanelSettingByID(nID);
            MDIParent.Settings.RemoveHistoricalDockedPanelID(nID);
            MDIParent.Settings.RemovePanelIDFromOrderList(nID);
        }

        /// <summary>
        /// Each call must be paired with `ResumeLayoutPanel`. Nested pairs are counted, so layout
        /// stays held until the outermost resume.
        /// </summary>
        internal static void SuspendLayoutPanel()
        {
            SuspendPanelLayout++;
        }

        internal static void ResumeLayoutPanel(bool bPerformLayout)
        {
            // The counter is clamped at zero, so an extra resume cannot leave it negative and hold
            // later layouts. Example: two suspends followed by two `ResumeLayoutPanel(true)` calls
            // lay out only on the second call, when the count reaches 0.
            SuspendPanelLayout--;
            if (SuspendPanelLayout < 0)
            {
                SuspendPanelLayout = 0;
            }

            if (bPerformLayout && SuspendPanelLayout == 0)
            {
                // Passing `UNDEFINED` lays out every panel rather than one side.
                LayoutAllPanels(FLEX_DOCKING_ALIGN.UNDEFINED);
            }
        }

        /// <summary>
        /// In full view only, moves each normally docked panel whose ID is in the list by
        /// `dTranslation`. Panels that are closing or not docked are left alone.
        /// </summary>
        internal static void TranslatePanels(List<long> lsTranslatedPanelIDs, double dTranslation, bool bExpand)
        {
            if (!Settings.FullView || lsTranslatedPanelIDs == null)
            {
                return;
            }

            int nDockedPanelsCount = GetNormalDockedPanelsCount();
            for (int nIndex = 0; nIndex < nDockedPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsNormalDockedPanels[nIndex];
                // `List<long>.Find` returns 0, the default for `long`, when no element matches. A
                // result other than 0 therefore means the panel's ID is in the list.
                if (lsTranslatedPanelIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                {
                    if (childPanel.IsDocked() && !childPanel.Closing)
                    {
                        // A panel already animating has its animation start point shifted instead.
                        // A direct move would be overwritten by the next animation step.
                        if (childPanel.IsAnimating)
                        {
                            childPanel.AnimatePanel.ShiftStartInformaion(dTranslation);
                        }
                        else
                        {
                            childPanel.TranslatePanel(dTranslation, bExpand);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the panel passes, this walks the caller's ID list and looks each panel up. IDs
        /// with no panel, panels without an auto-hide bar, and closing panels are skipped.
        /// </summary>
        internal static void TranslateAutoHidenBars(List<long> lsTranslatedAutoHidenBarIDs, double dTranslation, bool bExpand)
        {
            if (!Settings.FullView || lsTranslatedAutoHidenBarIDs == null)
            {
                return;
            }

            foreach (long lID in lsTranslatedAutoHidenBarIDs)
            {
                FlexPanel childPanel = GetPanelByID(lID);
                if (childPanel != null && childPanel.AutoHidenBar != null)
                {
                    if (!childPanel.Closing)
                    {
                        childPanel.AutoHidenBar.TranslateAutoHidenBar(dTranslation, bExpand);
                    }
                }
            }
        }
        /// <summary>
        /// Matches the same panels as `TranslatePanels` and treats animating panels the same way,
        /// but calls `ShiftPanel` instead of `TranslatePanel` on the others.
        /// </summary>
        internal static void ShiftPanels(List<long> lsTranslatedPanelIDs, double dTranslation, bool bExpand)
        {
            if (!Settings.FullView || lsTranslatedPanelIDs == null)
            {
                return;
            }

            int nDockedPanelsCount = GetNormalDockedPanelsCount();
            for (int nIndex = 0; nIndex < nDockedPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsNormalDockedPanels[nIndex];
                if (lsTranslatedPanelIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                {
                    if (childPanel.IsDocked() && !childPanel.Closing)
                    {
                        if (childPanel.IsAnimating)
                        {
                            childPanel.AnimatePanel.ShiftStartInformaion(dTranslation);
                        }
                        else
                        {
                            childPanel.ShiftPanel(dTranslation, bExpand);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Animates the normally docked panels whose IDs are in the list. A virtual sheet whose own
        /// ID is missing is replaced by the first of its pages that is in the list and exists as a
        /// panel.
        /// </summary>
        internal static void AnimatedPanels(List<long> lsTranslatedPanelIDs, bool bReverse)
        {
            if (!Settings.FullView || lsTranslatedPanelIDs == null)
            {
                return;
            }

            int nDockedPanelsCount = GetNormalDockedPanelsCount();
            for (int nIndex = 0; nIndex < nDockedPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsNormalDockedPanels[nIndex];
                // In this pass the 0 result of `Find` marks a panel whose ID is not in the list.
                // Such panels are skipped unless the virtual sheet check below finds one of their
                // pages.
                if (lsTranslatedPanelIDs.Find((long lID) => { return lID == childPanel.ID; }) == 0/*No one*/)
                {
                    bool bCanContinue = true;
                    if (childPanel is VirtualPanelSheet)
                    {
                        VirtualPanelSheet pVirtualSheet = childPanel as VirtualPanelSheet;
                        List<long> lsAllPagesID = pVirtualSheet.GetAllPages();
                        foreach (long lPageID in lsAllPagesID)
                        {
                            if (lsTranslatedPanelIDs.Find((long lID) => { return lID == lPageID; }) != 0)
                            {
                                // From here on `childPanel` is the page panel, not the sheet. The
                                // dock, layout and style checks below therefore apply to that
                                // page.
                                childPanel = GetPanelByID(lPageID);
                                if (childPanel != null)
                                {
                                    bCanContinue = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (bCanContinue)
                    {
                        continue;
                    }
                }
                // Panels that are not docked, have not had their first layout yet, or are tab
                // pages are not animated.
                if (childPanel.IsDocked() && childPanel.FirstLayoutDone
                    && childPanel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    childPanel.AnimatedPanel(bReverse);
                }
            }
        }

        /// <summary>
        /// Walks all panels rather than only the normally docked ones. Each panel whose ID is in
        /// the list starts a translation capped at `nMaxAnimationSteps`.
        /// </summary>
        internal static void BeginTranslation(List<long> lsTranslatedPanelIDs, int nMaxAnimationSteps)
        {
            if (!Settings.FullView || lsTranslatedPanelIDs == null)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                if (lsTranslatedPanelIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                {
                    childPanel.BeginTranslation(nMaxAnimationSteps);
                }
            }
        }

        /// <summary>
        /// Starts translation only for panels that have an auto-hide bar and whose own panel ID is
        /// in the list. The bar is matched by its owner's ID.
        /// </summary>
        internal static void BeginAuotHidenBarsTranslation(List<long> lsTranslatedAutoHidenBarIDs, int nMaxAnimationSteps)
        {
            if (!Settings.FullView || lsTranslatedAutoHidenBarIDs == null)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                if (childPanel.AutoHidenBar != null)
                {
                    if (lsTranslatedAutoHidenBarIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                    {
                        childPanel.AutoHidenBar.BeginTranslation(nMaxAnimationSteps);
                    }
                }
            }
        }

        /// <summary>
        /// Stops animation on every panel, docked or not, whose ID is in the list.
        /// </summary>
        internal static void StopAnimatedPanels(List<long> lsTranslatedPanelIDs)
        {
            if (!Settings.FullView || lsTranslatedPanelIDs == null)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                if (lsTranslatedPanelIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                {
                    childPanel.StopAnimatedPanel();
                }
            }
        }

        /// <summary>
        /// In full view, passes the ID swap to every panel and every toolbar. Each then replaces
        /// `nBeReplacedID` with `nID` in its own translation data.
        /// </summary>
        internal static void ReplaceTranslationID(long nBeReplacedID, long nID)
        {
            if (!Settings.FullView)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                childPanel.ReplaceTranslationID(nBeReplacedID, nID);
            }

            int nToolBarsCount = m_lsToolBars.Count;
            for (int nIndex = 0; nIndex < nToolBarsCount; nIndex++)
            {
                FlexToolBar childToolBar = m_lsToolBars[nIndex];
                childToolBar.ReplaceTranslationID(nBeReplacedID, nID);
            }
        }

        /// <summary>
        /// Animates, in the given direction, the auto-hide bars of panels whose IDs are in the
        /// list. It walks all panels, as the other bar passes do.
        /// </summary>
        internal static void AnimatedAutoHidenBars(List<long> lsTranslatedAutoHidenBarIDs, bool bReverse)
        {
            if (!Settings.FullView || lsTranslatedAutoHidenBarIDs == null)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                if (childPanel.AutoHidenBar != null)
                {
                    if (lsTranslatedAutoHidenBarIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                    {
                        childPanel.AutoHidenBar.Animated(bReverse);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the auto-hide bar animation for each listed panel that owns a bar.
        /// </summary>
        internal static void StopAnimatedAutoHidenBars(List<long> lsTranslatedAutoHidenBarIDs)
        {
            if (!Settings.FullView || lsTranslatedAutoHidenBarIDs == null)
            {
                return;
            }

            int nPanelsCount = m_lsPanels.Count;
            for (int nIndex = 0; nIndex < nPanelsCount; nIndex++)
            {
                FlexPanel childPanel = m_lsPanels[nIndex];
                if (childPanel.AutoHidenBar != null)
                {
                    if (lsTranslatedAutoHidenBarIDs.Find((long lID) => { return lID == childPanel.ID; }) != 0/*No one*/)
                    {
                        childPanel.AutoHidenBar.StopAnimated();
                    }
                }
            }
        }

        /// <summary>
        /// Clears a page from the history of every virtual sheet except the excluded one. The page
        /// is removed only from sheets docked on a different side, and a sheet left with one page
        /// or none has its settings deleted.
        /// </summary>
        internal static void RemoveHistoricalVirtualPageID(long nExcludedVirtualID, long nPageID,
            FLEX_DOCKING_ALIGN nDock)
        {
            List<VPSSettings> lsAllVirtualSheetSettings = MDIParent.Settings.GetAllVirtualPanelSheetsSettings();
            foreach (VPSSettings pVirtualSheetSettings in lsAllVirtualSheetSettings)
            {
                if (pVirtualSheetSettings.ID != nExcludedVirtualID &&
                    pVirtualSheetSettings.HistoricalPagesID.Contains(nPageID))
                {
                    List<long> lsHistoricalPagesID = pVirtualSheetSettings.HistoricalPagesID.ToList();
                    // On the same side the page stays in the history, so the count check below
                    // sees the full list. Example: a sheet with history [a, b] on the same side
                    // keeps both. On another side it drops to [b], and its settings are deleted.
                    if (pVirtualSheetSettings.Dock != nDock)
                    {
                        lsHistoricalPagesID.Remove(nPageID);
                    }
                    if (lsHistoricalPagesID.Count <= 1)
                    {
                        MDIParent.Settings.RemovePanelSettingByID(pVirtualSheetSettings.ID);
                        MDIParent.Settings.RemoveHistoricalDockedPanelID(pVirtualSheetSettings.ID);
                        MDIParent.Settings.RemovePanelIDFromOrderList(pVirtualSheetSettings.ID);
                    }
                    else
                    {
                        // `HistoricalPagesID` is replaced with a new array rather than edited in
                        // place.
                        long[] lsPageIDs = new long[lsHistoricalPagesID.Count];
                        lsHistoricalPagesID.CopyTo(lsPageIDs);
                        pVirtualSheetSettings.HistoricalPagesID = lsPageIDs;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the page from every virtual sheet's history, whatever its side. A sheet left
        /// with one page or none loses its settings records, but its trimmed array is still written
        /// back.
        /// </summary>
        internal static void RemoveHistoricalVirtualPageID(long nPageID)
        {
            List<VPSSettings> lsAllVirtualSheetSettings = MDIParent.Settings.GetAllVirtualPanelSheetsSettings();
            foreach (VPSSettings pVirtualSheetSettings in lsAllVirtualSheetSettings)
            {
                if (pVirtualSheetSettings.HistoricalPagesID.Contains(nPageID))
                {
                    List<long> lsHistoricalPagesID = pVirtualSheetSettings.HistoricalPagesID.ToList();
                    lsHistoricalPagesID.Remove(nPageID);
                    if (lsHistoricalPagesID.Count <= 1)
                    {
                        MDIParent.Settings.RemovePanelSettingByID(pVirtualSheetSettings.ID);
                        MDIParent.Settings.RemoveHistoricalDockedPanelID(pVirtualSheetSettings.ID);
                        MDIParent.Settings.RemovePanelIDFromOrderList(pVirtualSheetSettings.ID);
                    }
                    long[] lsPageIDs = new long[lsHistoricalPagesID.Count];
                    lsHistoricalPagesID.CopyTo(lsPageIDs);
                    pVirtualSheetSettings.HistoricalPagesID = lsPageIDs;
                }
            }
        }

        /// <summary>
        /// Removes a page from the history of every tab sheet except the excluded one. A sheet left
        /// with one page or none has its settings removed. When exactly one page remains, that page
        /// takes the sheet's place in the historical docked order.
        /// </summary>
        internal static void RemoveHistoricalPanelSheetPageID(long nExcludedSheetID, long nPageID)
        {
            List<PSSettings> lsAllPanelSheetSettings = MDIParent.Settings.GetAllPanelSheetsSettings();
            foreach (PSSettings pPanelSheetSettings in lsAllPanelSheetSettings)
            {
                if (pPanelSheetSettings.ID != nExcludedSheetID && pPanelSheetSettings.HistoricalPagesID.Contains(nPageID))
                {
                    List<long> lsHistoricalPagesID = pPanelSheetSettings.HistoricalPagesID.ToList();
                    lsHistoricalPagesID.Remove(nPageID);
                    if (lsHistoricalPagesID.Count <= 1)
                    {
                        MDIParent.Settings.RemovePanelSettingByID(pPanelSheetSettings.ID);
                        if (lsHistoricalPagesID.Count == 1)//Move history control to above of this removed tab page
                        {
                            List<long> lstHistoricalDockedPanelOrderByIDs =
                                MDIParent.Settings.HistoricalDockedPanelOrderByIDs.ToList();
                            // Example: order [A, S, B, C] with sheet S keeping only page B. Here S
                            // is at 1 and B is at 2, so B is removed and reinserted at 1, giving
                            // [A, B, S, C].
                            int nIndexTabSheet = lstHistoricalDockedPanelOrderByIDs.IndexOf(pPanelSheetSettings.ID);
                            if (nIndexTabSheet != -1)
                            {
                                long lChildID = lsHistoricalPagesID[0];
                                int nIndexChild = lstHistoricalDockedPanelOrderByIDs.IndexOf(lChildID);
                                if (nIndexChild != -1)
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Remove(lChildID);
                                    // When the child was before the sheet, removing it shifts the
                                    // sheet down one place. Example: [B, A, S] becomes [A, S] with
                                    // S now at 1, and B is inserted at 1, giving [A, B, S].
                                    if (nIndexChild < nIndexTabSheet)
                                    {
                                        nIndexTabSheet--;
                                    }
                                }

                                lstHistoricalDockedPanelOrderByIDs.Insert(nIndexTabSheet, lChildID);
                                long[] lsNewOrderListIDs = new long[lstHistoricalDockedPanelOrderByIDs.Count];
                                lstHistoricalDockedPanelOrderByIDs.CopyTo(lsNewOrderListIDs);
                                MDIParent.Settings.HistoricalDockedPanelOrderByIDs = lsNewOrderListIDs;
                            }
                        }

                        MDIParent.Settings.RemoveHistoricalDockedPanelID(pPanelSheetSettings.ID);
                        MDIParent.Settings.RemovePanelIDFromOrderList(pPanelSheetSettings.ID);
                    }
                    long[] lsHistoricalPageIDs = new long[lsHistoricalPagesID.Count];
                    lsHistoricalPagesID.CopyTo(lsHistoricalPageIDs);
                    pPanelSheetSettings.HistoricalPagesID = lsHistoricalPageIDs;
                }
            }
        }

        /// <summary>
        /// Rebuilds the persisted historical docked order so that it follows the order of
        /// `m_lsPanels`, counting only panels that are docked, laid out and not animating. After
        /// each sheet, its child IDs are placed straight after the sheet's ID.
        /// </summary>
        internal static void UpdateHistoricalDockedPanelOrderByIDs()
        {
            if (m_lsPanels.Count == 0)
            {
                return;
            }

            // `nLastInsertedPanelIndex` is where the previous panel landed in the history, and the
            // search for the next panel starts there. `nLastChildTreeIndex` starts at
            // `int.MinValue`, so the first panel is never shifted.
            int nLastInsertedPanelIndex = 0;
            int nLastChildTreeIndex = int.MinValue;
            List<long> lstHistoricalDockedPanelOrderByIDs =
                MDIParent.Settings.HistoricalDockedPanelOrderByIDs.ToList();
            int nTabPanelPanelsCount = 0;
            int nPanelsCount = m_lsPanels.Count;
            for (nTabPanelPanelsCount = 0; nTabPanelPanelsCount < nPanelsCount; nTabPanelPanelsCount++)
            {
                FlexPanel pPanel = m_lsPanels[nTabPanelPanelsCount];
                long lPageID = pPanel.ID;
                if (pPanel.IsDocked() && pPanel.FirstLayoutDone && !pPanel.IsAnimating)
                {
                    int nHistoricalDockedPanelTreeSize = lstHistoricalDockedPanelOrderByIDs.Count;
                    bool bFoundID = false;
                    int nIndex;
                    // The search starts at the previous panel's position, so only IDs at or after
                    // that point count as already in order.
                    for (nIndex = nLastInsertedPanelIndex; nIndex < nHistoricalDockedPanelTreeSize; nIndex++)
                    {
                        long lID = lstHistoricalDockedPanelOrderByIDs[nIndex];
                        if (lPageID == lID)
                        {
                            nLastInsertedPanelIndex = nIndex;
                            bFoundID = true;
                            break;
                        }
                    }
                    if (bFoundID)
                    {
                        // A found ID that sits before the previous panel's slot is moved to just
                        // after that slot, which keeps the history in panel order.
                        if (nLastInsertedPanelIndex < nLastChildTreeIndex)//Shift
                        {
                            lstHistoricalDockedPanelOrderByIDs.Remove(lPageID);
                            lstHistoricalDockedPanelOrderByIDs.Insert(nLastChildTreeIndex + 1, lPageID);
                            nLastInsertedPanelIndex = nLastChildTreeIndex + 1;
                        }
                        if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                        {
                            FlexPanelTabSheet pPagesSheet = pPanel as FlexPanelTabSheet;
                            if (pPagesSheet != null && pPagesSheet.PanelSettings is PSSettings)
                            {
                                PSSettings sheetSettings = pPagesSheet.PanelSettings as PSSettings;
                                // The sheet's children are removed first and then reinserted right
                                // after the sheet. Each insert goes in at sheet index + 1, so the
                                // list of child IDs ends up in reverse: children [p, q] give [S,
                                // q, p].
                                foreach (long lChildID in sheetSettings.CIDs)//Remove all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Remove(lChildID);
                                }
                                // The sheet's index is looked up again because removing its
                                // children may have shifted it.
                                nLastInsertedPanelIndex =
                                    lstHistoricalDockedPanelOrderByIDs.IndexOf(lPageID);//Reorder for childs insert
                                foreach (long lChildID in sheetSettings.CIDs)//Insert all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Insert(nLastInsertedPanelIndex + 1, lChildID);
                                }
                            }
                        }
                        else if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                        {
                            VirtualPanelSheet pVirtualSheet = pPanel as VirtualPanelSheet;
                            if (pVirtualSheet != null && pVirtualSheet.PanelSettings is VPSSettings)
                            {
                                VPSSettings virtualSheetSettings = pVirtualSheet.PanelSettings as VPSSettings;
                                foreach (long lChildID in virtualSheetSettings.CIDs)//Remove all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Remove(lChildID);
                                }
                                nLastInsertedPanelIndex =
                                    lstHistoricalDockedPanelOrderByIDs.IndexOf(lPageID);//Reorder for childs insert
                                foreach (long lChildID in virtualSheetSettings.CIDs)//Insert all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Insert(nLastInsertedPanelIndex + 1, lChildID);
                                }
                            }
                        }
                        // Later panels are placed relative to the sheet's own index, not its last
                        // child.
                        nLastChildTreeIndex = nLastInsertedPanelIndex;
                    }
                    else//New panel
                    {
                        // When the ID was not found at or after the current position, any copy of
                        // it lies earlier in the list. Removing that copy shifts the current
                        // position down by one, which the decrement makes up for.
                        if (lstHistoricalDockedPanelOrderByIDs.Contains(lPageID))
                        {
                            lstHistoricalDockedPanelOrderByIDs.Remove(lPageID);
                            nLastInsertedPanelIndex--;
                        }
                        // A new panel goes straight after the previous panel's slot, or is
                        // appended when that slot is the end of the list. Example: with [A, B] and
                        // the previous slot at 0, a new C gives [A, C, B].
                        nLastInsertedPanelIndex++;
                        if (nLastInsertedPanelIndex >= lstHistoricalDockedPanelOrderByIDs.Count)
                        {
                            lstHistoricalDockedPanelOrderByIDs.Add(lPageID);
                        }
                        else
                        {
                            lstHistoricalDockedPanelOrderByIDs.Insert(nLastInsertedPanelIndex, lPageID);
                        }
                        //TabPanel childs
                        if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                        {
                            FlexPanelTabSheet pPagesSheet = pPanel as FlexPanelTabSheet;
                            if (pPagesSheet != null && pPagesSheet.PanelSettings is PSSettings)
                            {
                                PSSettings sheetSettings = pPagesSheet.PanelSettings as PSSettings;
                                foreach (long lChildID in sheetSettings.CIDs)//Remove all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Remove(lChildID);
                                }
                                nLastInsertedPanelIndex =
                                    lstHistoricalDockedPanelOrderByIDs.IndexOf(lPageID);//Reorder for childs insert
                                foreach (long lChildID in sheetSettings.CIDs)//Insert all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Insert(nLastInsertedPanelIndex + 1, lChildID);
                                }
                            }
                        }
                        //Virtual childs
                        else if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                        {
                            VirtualPanelSheet pVirtualSheet = pPanel as VirtualPanelSheet;
                            if (pVirtualSheet != null && pVirtualSheet.PanelSettings is VPSSettings)
                            {
                                VPSSettings virtualSheetSettings = pVirtualSheet.PanelSettings as VPSSettings;
                                foreach (long lChildID in virtualSheetSettings.CIDs)//Remove all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Remove(lChildID);
                                }
                                nLastInsertedPanelIndex =
                                    lstHistoricalDockedPanelOrderByIDs.IndexOf(lPageID);//Reorder for childs insert
                                foreach (long lChildID in virtualSheetSettings.CIDs)//Insert all childs
                                {
                                    lstHistoricalDockedPanelOrderByIDs.Insert(nLastInsertedPanelIndex + 1, lChildID);
                                }
                            }
                        }
                        nLastChildTreeIndex = nLastInsertedPanelIndex;
                    }
                }
            }

            // The rebuilt list is written back as a new array rather than edited in place.
            long[] lsNewOrderListIDs = new long[lstHistoricalDockedPanelOrderByIDs.Count];
            lstHistoricalDockedPanelOrderByIDs.CopyTo(lsNewOrderListIDs);
            MDIParent.Settings.HistoricalDockedPanelOrderByIDs = lsNewOrderListIDs;
        }

        internal static void RemoveHistoricalDockedPanelOrderByIDs(long nID)
        {
            MDIParent.Settings.RemoveHistoricalDockedPanelID(nID);
        }
        #region Panels utilities
        /// <summary>
        /// Linear search of all panels. It returns the first panel with the ID, or null when none
        /// has it.
        /// </summary>
        internal static FlexPanel GetPanelByID(long nID)
        {
            foreach (FlexPanel panel in m_lsPanels)
            {
                if (panel.ID == nID)
                {
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// An ID of -1 is treated as no parent and returns null. Otherwise the result is the first
        /// panel, other than a tab page or `excludedPanel`, whose historical tab sheet parent is
        /// `nID`.
        /// </summary>
        internal static FlexPanel GetPanelByPreviousParentTabSheetID(long nID, FlexPanel excludedPanel)
        {
            if (nID == -1)
            {
                return null;
            }

            foreach (FlexPanel childPanel in m_lsPanels)
            {
                long lHistParentID = GetHistoricalPanelSheetParentID(childPanel);
                if ((lHistParentID == nID) && childPanel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE &&
                    excludedPanel != childPanel)
                {
                    return childPanel;
                }
            }
            return null;
        }

        /// <summary>
        /// Like the tab sheet lookup, but the parent's settings must exist and its dock must match
        /// the panel's side. Missing settings give null.
        /// </summary>
        internal static FlexPanel GetPanelByPreviousParentVirtualSheetID(long nID, FlexPanel excludedPanel)
        {
            if (nID == -1)
            {
                return null;
            }

            PSettings pParentVirtualSheetSettings = null;
            if (!MDIParent.Settings.GetPanelSettingsByID(nID, ref pParentVirtualSheetSettings))
            {
                return null;
            }

            foreach (FlexPanel childPanel in m_lsPanels)
            {
                long lHistParentID = GetHistoricalVirtualParentID(childPanel);
                if ((lHistParentID == nID) && (pParentVirtualSheetSettings.Dock == childPanel.FlexDock) &&
                    childPanel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE && excludedPanel != childPanel)
                {
                    return childPanel;
                }
            }

            return null;
        }

        internal static int GetNormalDockedPanelsCount()
        {
            return m_lsNormalDockedPanels.Count;
        }

        /// <summary>
        /// Returns the live list itself, so any change a caller makes to it changes the manager's
        /// docked-panel state.
        /// </summary>
        internal static List<FlexPanel> GetNormalDockedPanels()
        {
            return m_lsNormalDockedPanels;
        }

        /// <summary>
        /// Returns a new list of the normally docked panels on one side, in docking order. Changing
        /// it does not affect the manager.
        /// </summary>
        internal static List<FlexPanel> GetNormalDockedPanels(FLEX_DOCKING_ALIGN nDock)
        {
            List<FlexPanel> lsResult = new List<FlexPanel>();
            foreach (FlexPanel childPanel in m_lsNormalDockedPanels)
            {
                if (childPanel.FlexDock == nDock)
                {
                    lsResult.Add(childPanel);
                }
            }
            return lsResult;
        }

        /// <summary>
        /// Matches only the auto-hide panels on the given side.
        /// </summary>
        internal static List<FlexPanel> GetAutoHidenPanels(FLEX_DOCKING_ALIGN nDock)
        {
            // Searches every panel, not only the normally docked ones.
            List<FlexPanel> lsResult = new List<FlexPanel>();
            foreach (FlexPanel childPanel in m_lsPanels)
            {
                if (childPanel.FlexDock == nDock && childPanel.AutoHide)
                {
                    lsResult.Add(childPanel);
                }
            }
            return lsResult;
        }

        /// <summary>
        /// Despite its name, this exposes the list of all panels, `m_lsPanels`, not the normally
        /// docked list, and returns the list itself.
        /// </summary>
        internal static List<FlexPanel> NormalPanels => m_lsPanels;

        internal static FlexPanel GetPanel(int nIndex)
        {
            // An index at or past the end returns null instead of throwing.
            if (nIndex >= m_lsPanels.Count)
            {
                return null;
            }
            return m_lsPanels[nIndex];
        }

        /// <summary>
        /// Matches by reference and returns -1 when the panel is not in the list.
        /// </summary>
        internal static int GetPanelIndex(FlexPanel panel)
        {
            int nCount = GetPanelsCount();
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (m_lsPanels[nIndex] == panel)
                {
                    return nIndex;
                }
            }
            return -1;
        }

        internal static int GetPanelIndexByID(long nID)
        {
            int nCount = GetPanelsCount();
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (m_lsPanels[nIndex].ID == nID)
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds the panel's ID in a historical order array and returns -1 when it is absent.
        /// </summary>
        internal static int GetHistoricalDockedPanelIndex(long[] lsHistoricalDockedPanelOrderByIDs, FlexPanel panel)
        {
            int nCount = lsHistoricalDockedPanelOrderByIDs.Length;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (panel.ID == lsHistoricalDockedPanelOrderByIDs[nIndex])
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gives the position in `m_lsPanels` just after the nearest earlier entry in the history
        /// that is currently docked, or 0 when none is. A panel that is missing from the history
        /// gives -1.
        /// </summary>
        internal static int GetPreviousDockedPanelIndex(long[] lsHistoricalDockedPanelOrderByIDs, FlexPanel panel)
        {
            int nHistoricalIndex = GetHistoricalDockedPanelIndex(lsHistoricalDockedPanelOrderByIDs, panel);
            if (nHistoricalIndex == -1)
            {
                return -1;
            }
            // Example: with history [A, B, C] and panel C, B is skipped when it is not docked. A
            // docked A at index 3 in `m_lsPanels` then gives 4.
            for (int nIndex = nHistoricalIndex - 1; nIndex >= 0; nIndex--)
            {
                long lHistPageID = lsHistoricalDockedPanelOrderByIDs[nIndex];
                int nFoundIndex = m_lsPanels.FindLastIndex((FlexPanel foundPanel) =>
                { return foundPanel.ID == lHistPageID && foundPanel.IsDocked(); });
                if (nFoundIndex != -1)
                {
                    return nFoundIndex + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// An index at or past the end of the hidden list returns null.
        /// </summary>
        internal static FlexPanel GetInvisiblePanel(int nIndex)
        {
            if (nIndex >= m_lsHidenPanels.Count)
            {
                return null;
            }
            return m_lsHidenPanels[nIndex];
        }

        /// <summary>
        /// Returns the first hidden panel with the ID, or null when none has it.
        /// </summary>
        public static FlexPanel GetInvisiblePanelByID(long nID)
        {
            return m_lsHidenPanels.Find((FlexPanel foundPanel) => { return foundPanel.ID == nID; });
        }

        internal static FlexPanel[] GetInvisiblePanels()
        {
            // Returns a new array, so later changes to the hidden list do not show in it. The
            // panel objects in it are the same instances.
            FlexPanel[] lsInvisiblePanels = new FlexPanel[m_lsHidenPanels.Count];
            m_lsHidenPanels.CopyTo(lsInvisiblePanels);
            return lsInvisiblePanels;
        }
        #endregion
    }
}
