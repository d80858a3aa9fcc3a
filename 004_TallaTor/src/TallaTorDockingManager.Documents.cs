/*
 * Keeps the manager's document lists in step: the full list m_lsDocuments, the normal docked
 * subset m_lsNormalDockedDocuments, the minimized list and the tab sheet group IDs, along with the
 * persisted document ID order in MDIParent.Settings. Insertions and removals go through
 * InsertDocument and RemoveDocument, and both end by calling UpdateNormalDockedDocumentsList(null)
 * to refresh the docked subset. InsertIndex counts positions in the normal docked list.
 * RotateInsertIndexForDocument adjusts it, and GetOverAllDocumentInsertIndex maps it to a position
 * in m_lsDocuments before the index-less InsertDocument inserts there. Most other methods loop
 * over one list to pass scaling, focus, tab selection, translation or animation steps to each
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        #region Internal Methods
        /// <summary>
        /// Multiplies DockedHeight by dYScale for tab pages and for TOP, BOTTOM and CENTER docked
        /// documents; tab pages are scaled without a lower bound. The int cast truncates, so a
        /// height of 101 scaled by 0.5 becomes 50.
        /// </summary>
        internal static void ScaleAllDockedDocumentsVertically(double dYScale,
                                                               bool bDoNotRecursive)
        {
            int nTotalDocCount = GetDocumentsCount();
            int nNewInsertIndex = 0;
            // Stays true unless at least one TOP, BOTTOM or CENTER document is left above the
            // minimum after scaling; with no such documents it also stays true, and no fit pass
            // follows.
            bool bTooSmall = true;
            for (nNewInsertIndex = 0;
                 nNewInsertIndex < nTotalDocCount;
                 nNewInsertIndex++)
            {
                FlexDocument srcDoc = m_lsDocuments[nNewInsertIndex];
                if (srcDoc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                    srcDoc.DockedHeight = (int)(srcDoc.DockedHeight * dYScale);
                else if ((srcDoc.FlexDock == FLEX_DOCKING_ALIGN.TOP) ||
                    (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM) ||
                    (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.CENTER))
                {
                    srcDoc.DockedHeight = (int)(srcDoc.DockedHeight * dYScale);
                    // Anything at or below the minimum plus one is snapped to the minimum. With a
                    // minimum of 50, a height of 90 scaled by 0.5 gives 45 and is set to 50, while
                    // 200 gives 100 and clears bTooSmall.
                    if (srcDoc.DockedHeight <=
                        TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight + 1.0)
                    {
                        srcDoc.DockedHeight = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    else
                        bTooSmall = false;
                }
            }
            // The fit pass runs only when some document still has room to shrink. bDoNotRecursive
            // lets a caller that is itself fitting documents to the area skip this second pass.
            if (!bTooSmall && !bDoNotRecursive)
            {
                ScaleAllDockedDocumentsToFitInVertically((int)
                                                        MDIParent.MDIDocumentsAreaBounds.Height);
            }
        }

        /// <summary>
        /// Moves InsertIndex backwards to the nearest normal-state docked document whose alignment
        /// suits the dock side being targeted. If none is found before nStartIndex, it falls back
        /// to nTotalDocCount.
        /// </summary>
        internal static void RotateInsertIndexForDocument()
        {
            int nTotalDocCount = GetNormalDockedDocumentsCount();
            int nStartIndex = 0;
            FLEX_DOCKING_ALIGN nAlign = FLEX_DOCKING_ALIGN.UNDEFINED;
            // Only the four main docking symbols map to an alignment; any other DockingID leaves
            // InsertIndex unchanged.
            switch (DockingID)
            {
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                    nAlign = FLEX_DOCKING_ALIGN.LEFT;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                    nAlign = FLEX_DOCKING_ALIGN.RIGHT;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                    nAlign = FLEX_DOCKING_ALIGN.TOP;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                    nAlign = FLEX_DOCKING_ALIGN.BOTTOM;
                    break;
                default:
                    return;
            }
            FlexDocument doc = GetNormalDockedHitDocument();
            FlexDocument dockingNeighborDoc = null;
            // With no hit document, the search floor comes from the current side document for that
            // symbol, and the fallback stays at the end of the normal docked list. With a hit
            // document, the fallback becomes the hit document's own index, and the floor comes
            // from its neighbour of the same docking style.
            if (doc == null)
            {
                switch (DockingID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                        dockingNeighborDoc = LeftDocument;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                        dockingNeighborDoc = RightDocument;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                        dockingNeighborDoc = TopDocument;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                        dockingNeighborDoc = BottomDocument;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                nTotalDocCount = GetNormalDockedDocumentIndex(doc);
                dockingNeighborDoc = GetSameDockingStyleNeighborDocument(doc);
            }
            // The search floor sits just after the neighbour, so the scan never moves the index in
            // front of it; with no neighbour the floor is 0.
            if (dockingNeighborDoc != null)
            {
                nStartIndex = GetNormalDockedDocumentIndex(dockingNeighborDoc)
                            + 1;
            }            
            #region Adjust its position to meet the priority of the dock alignment.
            int cnt = GetNormalDockedDocumentsCount();
            // If InsertIndex already sits at the floor, the scan starts at the fallback position;
            // otherwise it starts one slot before InsertIndex.
            int nAdjusted = (InsertIndex == nStartIndex)
                            ? nTotalDocCount : InsertIndex - 1;
            do
            {
                // Reaching the end of the normal docked list ends the scan with nAdjusted equal to
                // the count, which means insertion at the end.
                if (nAdjusted == cnt) break;
                FlexDocument srcDoc
                    = m_lsNormalDockedDocuments[nAdjusted];
                if (srcDoc.DocumentState == WindowState.Normal)
                {
                    bool bFound = false;
                    // A document matches when its alignment runs across the target side or equals
                    // it. For LEFT or RIGHT that means TOP, BOTTOM or the same side; for TOP or
                    // BOTTOM it means LEFT, RIGHT or the same side. Minimized documents never
                    // match.
                    switch (nAlign)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                            if ((srcDoc.FlexDock == FLEX_DOCKING_ALIGN.TOP) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.LEFT))
                                bFound = true;
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            if ((srcDoc.FlexDock == FLEX_DOCKING_ALIGN.TOP) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.RIGHT))
                                bFound = true;
                            break;
                        case FLEX_DOCKING_ALIGN.TOP:
                            if ((srcDoc.FlexDock == FLEX_DOCKING_ALIGN.LEFT) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.RIGHT) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.TOP))
                                bFound = true;
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            if ((srcDoc.FlexDock == FLEX_DOCKING_ALIGN.LEFT) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.RIGHT) ||
                                (srcDoc.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM))
                                bFound = true;
                            break;
                    }
                    if (bFound)
                        break;
                }
                nAdjusted--;
                // Example: InsertIndex 3, floor 1, no hit document and 5 normal docked documents.
                // The scan checks index 2, then index 1, and if neither matches it drops to 0,
                // below the floor, so InsertIndex becomes 5.
                if (nAdjusted < nStartIndex)
                {
                    nAdjusted = nTotalDocCount;
                    break;
                }
            }
            while (nAdjusted != InsertIndex);
            InsertIndex = nAdjusted;
            #endregion
        }

        /// <summary>
        /// Inserts at the position derived from InsertIndex and, when bUpdateSettings is set,
        /// records the new ID in the persisted order directly after the ID of the document that now
        /// precedes it.
        /// </summary>
        internal static void InsertDocument(FlexDocument doc, bool bUpdateSettings)
        {
            // A document that is already in the list is removed first, so it is never stored
            // twice. When bUpdateSettings is set, its old ID is also dropped from the order list.
            if (m_lsDocuments.Contains(doc))
            {
                RemoveDocument(doc, bUpdateSettings);
            }
            int nInsertIndex = GetOverAllDocumentInsertIndex();
            // An out-of-range position leaves the document out of the list. If it was removed just
            // above, it stays removed.
            if (nInsertIndex > GetDocumentsCount())
            {
                UpdateNormalDockedDocumentsList(null);
                return;
            }
            m_lsDocuments.Insert(nInsertIndex, doc);
            if (bUpdateSettings)
            {
                long lNewChildID = doc.ID;
                // At position 0 the ID goes to the front of the order list. Otherwise it follows
                // the preceding document's ID, or is appended if that ID is not in the order list.
                if (nInsertIndex == 0)
                    MDIParent.Settings.InsertDocIDIntoOrderList(0, lNewChildID);
                else
                {
                    long lPreviousDocID
                        = m_lsDocuments[nInsertIndex - 1].ID;
                    int nIndex = MDIParent.Settings.GetDocIndexByID
                               (lPreviousDocID);
                    if (nIndex == -1)
                        MDIParent.Settings.AddDocIDIntoOrderList(lNewChildID);
                    else
                        MDIParent.Settings.InsertDocIDIntoOrderList(
                            nIndex + 1, lNewChildID);
                }
            }
            UpdateNormalDockedDocumentsList(null);
        }

        /// <summary>
        /// Same as the index-less overload, except that the caller supplies the position in
        /// m_lsDocuments. Positions from 0 to the current count are accepted; anything else only
        /// refreshes the docked list.
        /// </summary>
        internal static void InsertDocument(int nIndex, FlexDocument doc, 
            bool bUpdateSettings)
        {
            if (m_lsDocuments.Contains(doc))
            {
                RemoveDocument(doc, bUpdateSettings);
            }
            if ((nIndex < 0) || (nIndex > GetDocumentsCount()))
            {
                UpdateNormalDockedDocumentsList(null);
                return;
            }
            m_lsDocuments.Insert(nIndex, doc);
            if (bUpdateSettings)
            {
                long lNewChildID = doc.ID;
                if (nIndex == 0)
                    MDIParent.Settings.InsertDocIDIntoOrderList(0, lNewChildID);
                else
                {
                    long lPreviousDocID
                        = m_lsDocuments[nIndex - 1].ID;
                    int nIDIndex = MDIParent.Settings.GetDocIndexByID(
                        lPreviousDocID);
                    if (nIDIndex == -1)
                        MDIParent.Settings.AddDocIDIntoOrderList(lNewChildID);
                    else
                        MDIParent.Settings.InsertDocIDIntoOrderList(
                            nIDIndex + 1, lNewChildID);
                }
            }
            UpdateNormalDockedDocumentsList(null);
        }
        /// <summary>
        /// Detaches the document from both lists and, when asked, from the persisted order. It also
        /// clears every manager reference that pointed at it, so no hit, side or forced-active
        /// reference outlives the removal.
        /// </summary>
        internal static void RemoveDocument(FlexDocument doc, bool bUpdateSettings)
        {
            m_lsDocuments.Remove(doc);
            m_lsNormalDockedDocuments.Remove(doc);
            if (bUpdateSettings)
            {
                MDIParent.Settings.RemoveDocIDFromOrderList(doc.ID);
            }
            if (HitDocument == doc) HitDocument = null;
            if (LeftDocument == doc) LeftDocument = null;
            if (RightDocument == doc) RightDocument = null;
            if (TopDocument == doc) TopDocument = null;
            if (BottomDocument == doc) BottomDocument = null;
            if (ForcedActiveControl == doc) ForcedActiveControl = null;
            UpdateNormalDockedDocumentsList(null);
        }
        /// <summary>
        /// Get index based on m_lsDocuments for InsertIndex which is index for 
        /// normal docked 
        /// documents exclusively
        /// </summary>
        internal static int GetOverAllDocumentInsertIndex()
        {
            // Example: if the normal docked list is [A, B, C] and InsertIndex is 1, the result is
            // B's position in m_lsDocuments, so the new document lands just before B.
            if (InsertIndex <= 0) // if it is the first one, leave it.
                return 0;
            // An index at or past the end of the docked subset maps to the end of the full list.
            if (InsertIndex >= m_lsNormalDockedDocuments.Count)
                return GetDocumentsCount();
            FlexDocument nextDocument = m_lsNormalDockedDocuments[InsertIndex];
            int cnt = GetDocumentsCount();
            // scan all documents and find the movingInDoc and return the index
            for (int i = 0; i < cnt; ++i)
            {
                if (m_lsDocuments[i] == nextDocument)
                {
                    return i;
                }
            }
            // -1 means the document at InsertIndex was not found in the full list.
            return -1; // error
        }
        /// <summary>
        /// Combine two documents into one document tab sheet.
        /// </summary>
        internal static FlexDocumentTabSheet AddDocumentTab(FlexDocument doc1,
                                                            FlexDocument doc2)
        {
            // Handles each combination of plain documents and tab sheets. Two plain documents make
            // a new sheet. Otherwise the existing sheet absorbs the other document, and two sheets
            // are merged into doc1.
            FlexDocumentTabSheet tabSheet = null;
            if (!(doc1 is FlexDocumentTabSheet) &&
                !(doc2 is FlexDocumentTabSheet))
            {
                tabSheet = new FlexDocumentTabSheet(doc1, doc2);
            }
            else if ((doc1 is FlexDocumentTabSheet) &&
                     !(doc2 is FlexDocumentTabSheet))
            {
                tabSheet = doc1 as FlexDocumentTabSheet;
                // NoAnimate is raised around each page operation and cleared afterwards.
                tabSheet.NoAnimate = true;
                tabSheet.AddPage(doc2, true, true, true);
                tabSheet.NoAnimate = false;
            }
            else if (!(doc1 is FlexDocumentTabSheet) &&
                     (doc2 is FlexDocumentTabSheet))
            {
                tabSheet = doc2 as FlexDocumentTabSheet;
                // doc1 is inserted at page 0 so that it stays ahead of doc2's pages. The sheet
                // first takes on information from doc1.
                tabSheet.CopyInformationFromDocument(doc1);
                tabSheet.NoAnimate = true;
                tabSheet.InsertPage(0, doc1, true, true, true);
                tabSheet.NoAnimate = false;
            }
            else if ((doc1 is FlexDocumentTabSheet) &&
                     (doc2 is FlexDocumentTabSheet))
            {
                tabSheet = doc1 as FlexDocumentTabSheet;
                tabSheet.NoAnimate = true;
                tabSheet.MergeTabSheet(doc2 as FlexDocumentTabSheet);
                tabSheet.NoAnimate = false;
            }
            // The resulting sheet is shown without animation, then its side panels and visuals are
            // refreshed.
            if (tabSheet != null)
            {
                tabSheet.NoAnimate = true;
                tabSheet.ShowDocument();
                tabSheet.NoAnimate = false;
                tabSheet.UpdateAllSidePanels();
                tabSheet.Refresh();
            }
            return tabSheet;
        }
        /// <summary>
        /// Find the parent tab sheet and remove the document from it.
        /// </summary>
        internal static void RemoveDocumentTab(FlexDocument doc)
        {
            // Documents without a parent tab sheet are left untouched.
            FlexDocumentTabSheet tabSheet = GetParentDocumentTabSheet(doc);
            if (tabSheet == null) return;
            tabSheet.RemovePage(doc);
        }
        internal static void UpdateDocumentTabSheetsCaptionButtons()
        {
            int nTotalDocCount = GetDocumentsCount();
            for (int i = 0; i < nTotalDocCount; ++i)
            {
                FlexDocument srcDoc = m_lsDocuments[i];
                if (srcDoc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet sheet = srcDoc as FlexDocumentTabSheet;
                    sheet.UpdateCaptionButton();
                }
            }
        }
        /// <summary>
        /// Deletes the document's stored setting, its historical docking entry and its place in the
        /// order list. Nothing happens while Settings is null.
        /// </summary>
        internal static void RemoveDocumentSettingsByID(long nID)
        {
            if (Settings == null) return;
            MDIParent.Settings.RemoveDocSettingByID(nID);
            MDIParent.Settings.RemoveHistoricalDockedDocID(nID);
            MDIParent.Settings.RemoveDocIDFromOrderList(nID);
        }
        /// <summary>
        /// reorder the total document list for the main document list 
        /// </summary>
        internal static void UpdateAllDocumentsOrder()
        {
            // Builds a new list in which each tab sheet is followed directly by its child pages,
            // in the order given by the sheet's settings. Other documents keep their relative
            // order, and a document that is already added is skipped.
            FlexCollection<FlexDocument>
    lsDocumentsList = new FlexCollection<FlexDocument>();
            int cnt = m_lsDocuments.Count();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                if (doc is FlexDocumentTabSheet)
                {
                    if (lsDocumentsList.Find(delegate(FlexDocument nFoundDoc)
                                                    { return (nFoundDoc == doc); })
                                                    == null)
                    {
                        lsDocumentsList.Add(doc);
                        var sheet = doc as FlexDocumentTabSheet;
                        if (sheet.DocumentSettings != null)
                        {
                            long[] children = sheet.DocumentSettings
                                                   .GetChildPageIDs();
                            foreach (long nID in children)
                            {
                                FlexDocument childDoc
                                    = GetDocumentByID(nID);
                                if (childDoc != null)
                                {
                                    // Remove followed by Add moves a child that was added earlier
                                    // to the end of the list, right behind its sheet. Example: [A,
                                    // P1, S] with S owning P1 becomes [A, S, P1].
                                    lsDocumentsList.Remove(childDoc);
                                    lsDocumentsList.Add(childDoc);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (lsDocumentsList.Find(delegate (FlexDocument nFoundDoc) 
                                                    { return (nFoundDoc == doc); })
                                                      == null)
                        lsDocumentsList.Add(doc);
                }
            }
            // The rebuilt list replaces the old one, and then the settings order is recomputed.
            m_lsDocuments.Clear();
            m_lsDocuments = lsDocumentsList;
            MDIParent.Settings.UpdateAllDocsOrder();
        }

        /// <summary>
        /// Merges the current document order into the persisted ID order. IDs that are not open
        /// keep their places, and the open IDs are rearranged so that each follows its predecessor
        /// in m_lsDocuments.
        /// </summary>
        internal static void SaveAllDocumentsOrder()
        {
            int cnt = m_lsDocuments.Count();
            long[] Ids = new long[cnt];
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument srcDoc = m_lsDocuments[i];
                Ids[i] = srcDoc.ID;
            }
            // The Ids array is built before this check. An empty document list leaves the
            // persisted order unchanged.
            if (cnt == 0) return;
            List<long> lsDocIDList
                       = new List<long>(MDIParent.Settings.DocOrderInIDs);
            long nPreID = Ids[0];
            int nFoundId = lsDocIDList.FindIndex(
                        delegate(long nFoundID)
                        { return (nFoundID == nPreID); });
            // A first ID that is not yet persisted is placed at the position of the first
            // persisted ID that is currently open, or at 0 if none is.
            if (nFoundId == -1)
            {
                int nInsert = 0;
                for (int j = 0; j < lsDocIDList.Count; ++j)
                {
                    if (Array.IndexOf(Ids, lsDocIDList[j]) != -1)
                    {
                        nInsert = j;
                        break;
                    }
                }
                lsDocIDList.Insert(nInsert, nPreID);
            }
            for (int i = 1; i < cnt; ++i)
            {
                long nCurID = Ids[i];
                nFoundId  = lsDocIDList.FindIndex(
                            delegate(long nFoundID)
                            { return (nFoundID == nPreID); });
                // nFoundId is looked up again on each pass because earlier inserts and removals
                // move the previous ID.
                int nAppearedIndex = lsDocIDList.FindIndex(
                                     delegate(long nFoundID)
                                     { return nFoundID == nCurID; });
                if (nAppearedIndex == -1)
                    lsDocIDList.Insert(nFoundId + 1, nCurID);
                else if (nAppearedIndex < nFoundId)
                {
                    lsDocIDList.Remove(nCurID);
                    lsDocIDList.Insert(nFoundId, nCurID);
                }
                else
                {
                    // When the current ID already comes later, the open IDs between the two are
                    // removed so that it directly follows its predecessor. IDs that are not open
                    // stay in between.
                    for (int j = nAppearedIndex - 1;
                             j > nFoundId;
                             j--)
                    {
                        long nDocID = lsDocIDList[j];
                        if (Array.IndexOf(Ids, nDocID) != -1)
                            lsDocIDList.Remove(nDocID);
                    }
                }
                nPreID = nCurID;
            }
            // The merged list is copied into a fresh array and stored as the new persisted order.
            Ids = new long[lsDocIDList.Count];
            lsDocIDList.CopyTo(Ids); 
            MDIParent.Settings.DocOrderInIDs = Ids;
        }



        /// <summary>
        /// Do necessary initialization works after the initial layout finished.
        /// </summary>
        internal static void DoFirstLayoutInitForAllDocuments()
        {
            int nDocumentCount = GetDocumentsCount();
            // The loops run over a snapshot, so any change to m_lsDocuments during
            // DoFirstLayoutInit does not affect the iteration.
            FlexDocument[] srcCopy = new FlexDocument[nDocumentCount];
            m_lsDocuments.CopyTo(srcCopy, 0);
            // Docked documents are initialized before undocked ones. Each one gets its minimized
            // state back from its saved settings; other saved states are not applied here.
            for (int i = 0; i < nDocumentCount; ++i)
            {
                FlexDocument srcDoc = srcCopy[i];
                if (srcDoc.IsDocked())
                {
                    srcDoc.DoFirstLayoutInit();
                    if (srcDoc.DocumentSettings != null)
                    {
                        if (srcDoc.DocumentSettings.DocumentState == WindowState.Minimized)
                            srcDoc.DocumentState = WindowState.Minimized;
                    }
                }
            }
            for (int i = 0; i < nDocumentCount; ++i)
            {
                FlexDocument srcDoc = srcCopy[i];
                if (srcDoc.IsDocked() == false)
                {
                    srcDoc.DoFirstLayoutInit();
                    if (srcDoc.DocumentSettings != null)
                    {
                        if (srcDoc.DocumentSettings.DocumentState == WindowState.Minimized)
                            srcDoc.DocumentState = WindowState.Minimized;
                    }
                }
            }
            srcCopy = null;
        }

        internal static void UpdateDocumentTabSheetGroupButton()
        {
            int nTotalDocCount = GetDocumentsCount();
            for (int i = 0; i < nTotalDocCount; ++i)
            {
                FlexDocument srcDoc = m_lsDocuments[i];
                if (srcDoc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet sheet = srcDoc as FlexDocumentTabSheet;
                    sheet.UpdateCaptionButton();
                }
            }
        }
        /// <summary>
        /// Add two tab sheets to the tab sheet group.
        /// </summary>
        /// <param name="nTargetSheetID">
        /// ID of the target sheet.
        /// </param>
        /// <param name="nSelectedSheetID">
        /// ID of the selected sheet.
        /// </param>
        internal static void AddDocumentTabSheetToGroup(long nTargetSheetID,
                                                        long nSelectedSheetID)
        {
            // Each ID is added at most once, then the caption buttons of every tab sheet are
            // refreshed.
            if (m_lsGroup.IndexOf(nTargetSheetID) == -1)
                m_lsGroup.Add(nTargetSheetID);
            if (m_lsGroup.IndexOf(nSelectedSheetID) == -1)
                m_lsGroup.Add(nSelectedSheetID);
            long[] lIDs = new long[m_lsGroup.Count];
            m_lsGroup.CopyTo(lIDs);
            UpdateDocumentTabSheetGroupButton();
        }
        /// <summary>
        /// Remove the sheet from the tab sheet group.
        /// </summary>
        /// <param name="nSelectedSheetID">
        /// ID of the sheet to remove.
        /// </param>
        internal static void RemoveDocumentTabSheetFromGroup(long nSelectedSheetID)
        {
            long[] lIDs = new long[m_lsGroup.Count];
            m_lsGroup.CopyTo(lIDs);
            if (m_lsGroup.IndexOf(nSelectedSheetID) != -1)
                m_lsGroup.Remove(nSelectedSheetID);
            // A group with only one remaining sheet is dissolved completely.
            if (m_lsGroup.Count == 1)
                m_lsGroup.Clear();
            UpdateDocumentTabSheetGroupButton();
        }
        /// <summary>
        /// Document for all tabsheets switching.
        /// </summary>
        internal static void DocumentTabSheetAnimation(long nStartID, int nNewSelectedTabIndex)
        {
            // The flag is set for the whole propagation loop and cleared afterwards.
            DoingDocumentTabSheetAnimation = true;
            int nTotalDocCount = GetDocumentsCount();
            for (int i = 0; i < nTotalDocCount; ++i)
            {
                FlexDocument srcDoc = m_lsDocuments[i];
                if (srcDoc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet  sheet
                        = srcDoc as FlexDocumentTabSheet;
                    if ((sheet.ID != nStartID) &&
                        IsDocumentTabSheetInGroup(sheet.ID))
                    {
                        sheet.SelectedIndex = nNewSelectedTabIndex;
                    }
                }
            }
            DoingDocumentTabSheetAnimation = false;
        }
        /// <summary>
        /// Clears IsFocused on every document except focusedDoc; focusedDoc itself is not modified
        /// here.
        /// </summary>
        internal static void DeFocusOtherDocuments(FlexDocument focusedDoc)
        {
            int nTotalCount = GetDocumentsCount();
            for (int i = 0; i < nTotalCount; ++i)
            {
                FlexDocument srcDoc = m_lsDocuments[i];
                if (srcDoc != focusedDoc)
                    srcDoc.IsFocused = false;
            }
        }
        /// <summary>
        /// Tracks a minimized document so it gets a minimized bar. Tab pages and documents that are
        /// not minimized are ignored.
        /// </summary>
        internal static void AddMinimizedDocument(FlexDocument doc)
        {
            if (doc == null)
                return;
            if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                return; //just ignore it.
            if (doc.DocumentState != WindowState.Minimized)
                return;
            // For a sheet that is already listed, only its pages are pruned from the minimized
            // list, because the sheet itself stands in for them.
            if (m_lsMinimizedDocuments.Contains(doc))
            {
                if (doc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet tabSheet
                        = (doc as FlexDocumentTabSheet);
                    foreach (FlexDocument page in tabSheet.TabPages)
                    {
                        if (m_lsMinimizedDocuments.FindLastIndex(
                            delegate(FlexDocument foundDocument)
                            {
                                return (foundDocument == page);
                            }) != -1)
                        {
                            RemoveMinimizedDocument(page);
                        }
                    }
                }
                return;
            }
            {
                // nMinIndex keeps only the result for the last page. Example: list [X, P2] with
                // pages P1 and P2; P1 is not found, P2 is found at 1 and removed, and the sheet is
                // inserted at 1, giving [X, S]. If the last page is not listed, the sheet is
                // appended.
                int nMinIndex = -1;
                if (doc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet tabSheet
                        = (doc as FlexDocumentTabSheet);
                    foreach (FlexDocument page in tabSheet.TabPages)
                    {
                        nMinIndex = m_lsMinimizedDocuments.FindLastIndex(
                                    delegate(FlexDocument foundDocument)
                                    {
                                        return (foundDocument == page);
                                    });
                        if (nMinIndex != -1)
                        {
                            RemoveMinimizedDocument(page);
                        }
                    }
                    // The sheet's minimized bar is set to show the sheet's currently selected tab.
                    tabSheet.MinimizedBar.SheetSelectedIndex = tabSheet.SelectedIndex;
                }
                if (nMinIndex == -1)
                    m_lsMinimizedDocuments.Add(doc);
                else // try to avoid this occurs.
                    m_lsMinimizedDocuments.Insert(nMinIndex, doc);
            }
        }

        /// <summary>
        /// Drops the document, detaches its minimized bar from its visual parent and refreshes the
        /// status panel. The minimized bar area is hidden once no minimized documents remain.
        /// </summary>
        internal static void RemoveMinimizedDocument(FlexDocument doc)
        {
            if (m_lsMinimizedDocuments.Contains(doc) == false) return;
            m_lsMinimizedDocuments.Remove(doc);
            TallaTorUtil.DisConnectFromParent(doc.MinimizedBar);
            MDIParent.StatusPanel.UpData();
            if (m_lsMinimizedDocuments.Count == 0)
                MDIParent.StatusPanel.ShowingMinimizedBars = false;
        }

        internal static void SuspendLayoutDocument()
        {
            // Suspensions nest as a counter, and each call needs a matching ResumeLayoutDocument.
            SuspendDocumentLayout++;
        }
        internal static void ResumeLayoutDocument(bool bPerformLayout)
        {
            SuspendDocumentLayout--;
            // The counter never goes below zero. Layout runs only when the outermost suspension
            // ends and bPerformLayout is set; after two suspends, the first resume does nothing
            // and the second lays out.
            if (SuspendDocumentLayout < 0) SuspendDocumentLayout = 0;
            if (bPerformLayout && (SuspendDocumentLayout == 0))
            {
                LayoutAllDocuments();
            }
        }
        /// <summary>
        /// Re-points virtual tool strips from lOldParentID to lNewParentID. Strips whose ParentType
        /// converts to 0 keep their old ID.
        /// </summary>
        internal static void ChangeDocParentID(long lOldParentID,
                                               long lNewParentID)
        {
            int cnt = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < cnt; ++i)
            {
                if ((m_lsVirtualToolStrips[i].OriginalParentID == lOldParentID) &&
                    ((int)m_lsVirtualToolStrips[i].ParentType != 0))
                {
                    m_lsVirtualToolStrips[i].OriginalParentID = lNewParentID;
                }
            }
        }
        internal static void ShiftAnimatingDocumentsStartInformaion(double dOffset)
        {
            // Only undocked documents that are animating get their animation start point moved by
            // dOffset.
            int nTotalCount1 = m_lsDocuments.Count();
            for (int i = 0; i < nTotalCount1; ++i)
            {
                FlexDocument childDoc = m_lsDocuments[i];
                if (childDoc.IsAnimating &&
                    (!childDoc.IsDocked()))
                    childDoc.AnimateDoc.ShiftStartInformaion(dOffset);
            }
        }
        internal static void ShiftStartInformaion(double dOffset)
        {
            // Nothing moves while the surface slider is showing, or when the offset is within the
            // tolerance of zero.
            if (ShowSurfaceSlider) return;
            if (Math.Abs(dOffset) < FlexConstants.m_dTolerance)
                return;
            int nTotalCount0 = m_lsNormalDockedDocuments.Count;
            for (int i = 0; i < nTotalCount0; ++i)
            {
                FlexDocument childDoc = m_lsNormalDockedDocuments[i];
                childDoc.ShiftStartInformaion(dOffset);
            }
            // Dividers shift by the same offset as the docked documents, so their relative
            // positions stay the same.
            foreach (FlexSplitter divider in m_lsDocumentDividers)
            {
                divider.ShiftStartInformaion(dOffset);
            }
        }

        /// <summary>
        /// In full view, passes dTranslation to each listed document that is normal docked, docked,
        /// not minimized and past its first layout.
        /// </summary>
        internal static void TranslateDocumentsToLeft(List<long> lsTranslatedDocIDs,
                                                      double dTranslation)
        {
            if (Settings.FullView == false) return;
            if (lsTranslatedDocIDs == null) return;
            if (lsTranslatedDocIDs.Count == 0) return;
            int cnt = GetNormalDockedDocumentsCount();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsNormalDockedDocuments[i];
                // List<long>.Find returns the matching ID, or 0 when no ID matches, so the test
                // passes for a document whose nonzero ID is in the list.
                if (lsTranslatedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    if ((childDoc.DocumentState != WindowState.Minimized) &&
                        (childDoc.IsDocked()) &&
                        (childDoc.FirstLayoutDone))
                        childDoc.TranslateDocumentToLeft(dTranslation);
                }
            }
        }

        /// <summary>
        /// Uses the same full-view, membership and state filters as TranslateDocumentsToLeft, but
        /// passes an offset adjustment instead.
        /// </summary>
        internal static void AdjustTranslation(List<long> lsTranslatedDocIDs,
                                               double dOffset)
        {
            if (Settings.FullView == false) return;
            if (lsTranslatedDocIDs == null) return;
            if (lsTranslatedDocIDs.Count == 0) return;
            int cnt = GetNormalDockedDocumentsCount();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsNormalDockedDocuments[i];
                if (lsTranslatedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    if ((childDoc.DocumentState != WindowState.Minimized) &&
                        (childDoc.IsDocked()) &&
                        (childDoc.FirstLayoutDone))
                        childDoc.AdjustTranslation(dOffset);
                }
            }
        }
        /// <summary>
        /// Uses the same filters, passing the current and maximum animation step to each document's
        /// reset.
        /// </summary>
        internal static void ResetAdjustTranslation(List<long> lsTranslatedDocIDs,
                                                    int nAnimationStep,
                                                    int nMaxAnimationSteps)
        {
            if (Settings.FullView == false) return;
            if (lsTranslatedDocIDs == null) return;
            if (lsTranslatedDocIDs.Count == 0) return;
            int cnt = GetNormalDockedDocumentsCount();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsNormalDockedDocuments[i];
                if (lsTranslatedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    if ((childDoc.DocumentState != WindowState.Minimized) &&
                        (childDoc.IsDocked()) &&
                        (childDoc.FirstLayoutDone))
                        childDoc.ResetAdjustTranslation(nAnimationStep, 
                                                        nMaxAnimationSteps);
                }
            }
        }
        /// <summary>
        /// Advances each listed docked document by one animation step. Unlike the translation
        /// methods, it also skips tab pages.
        /// </summary>
        internal static void AnimatedDocuments(List<long> lsTranslatedDocIDs,
                                               int nCurrentStep, int nMaxSteps)
        {
            if (Settings.FullView == false) return;
            if (lsTranslatedDocIDs == null) return;
            if (lsTranslatedDocIDs.Count == 0) return;
            int cnt = GetNormalDockedDocumentsCount();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsNormalDockedDocuments[i];
                if (lsTranslatedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    if ((childDoc.DocumentState != WindowState.Minimized) &&
                        (childDoc.IsDocked()) &&
                        (childDoc.FirstLayoutDone) &&
                        (childDoc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE))
                        childDoc.AnimatedDocument(nCurrentStep, nMaxSteps);
                }
            }

        }

        /// <summary>
        /// Scans the full list instead of the docked subset. Each listed undocked, laid-out
        /// document that is not a tab page and not being moved is kept visible.
        /// </summary>
        internal static void AnimatedUndockedDocuments(List<long> lsTranslatedUndockedDocIDs, 
                                                       int nCurrentStep, int nMaxSteps)
        {
            if (Settings.FullView == false) return;
            if (lsTranslatedUndockedDocIDs == null) return;
            if (lsTranslatedUndockedDocIDs.Count == 0) return;
            int cnt = m_lsDocuments.Count();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsDocuments[i];
                if (lsTranslatedUndockedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    if ((childDoc.IsDocked() == false) &&
                         childDoc.FirstLayoutDone &&
                        (childDoc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE) &&
                        (childDoc.DuringMoving == false))
                        childDoc.EnsureVisible();
                }
            }

        }

        internal static void StopAnimatedDocuments(List<long> lsTranslatedDocIDs)
        {
            // The client area's translation is stopped before the checks, so it stops even outside
            // full view or when the list is empty.
            MDIParent.MDIClientArea.StopAnimatedTranslation ();
            if (Settings.FullView == false) return;
            if (lsTranslatedDocIDs == null) return;
            if (lsTranslatedDocIDs.Count == 0) return;
            // Every listed document is stopped regardless of its docked, minimized or layout
            // state.
            int cnt = m_lsDocuments.Count();
            for (int i = 0; i < cnt; i++)
            {
                FlexDocument childDoc = m_lsDocuments[i];
                if (lsTranslatedDocIDs.Find(
                    delegate(long lID) { return (lID == childDoc.ID); })
                    != 0)
                {
                    childDoc.StopAnimatedDocuments();
                }
            }
        }
        #endregion
    }
}
