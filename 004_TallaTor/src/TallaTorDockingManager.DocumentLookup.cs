/*
 * Looks up, orders and hit-tests the documents the docking manager holds in m_lsDocuments and
 * m_lsNormalDockedDocuments. It also keeps the saved docked-document ID order and the saved
 * tab-sheet page histories in MDIParent.Settings in step with the live documents. Docked bounds
 * come from walking the normal docked list: each edge-docked document takes a strip from the
 * documents area, and a centre document gets whatever is left. Hit-testing sorts candidates with
 * ListSorter, tests from the far end first and caches the winner in HitDocument. Several lookups
 * read m_lsNormalDockedDocuments directly, so they depend on that list having been refreshed by
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        /// <summary>
        /// Merges the live docked documents into the saved ID order. Every docked, laid-out,
        /// non-animating document ends up in the same relative order as in m_lsDocuments, and saved
        /// IDs of other documents keep their slots. nStartIndex is a cursor that only moves forward
        /// through the working list. Example: saved [5,7,9] and live docs 9 then 5. 9 is found at
        /// 2, so the cursor moves to 2. 5 is not found from index 2 onward, so it is removed
        /// (giving [7,9], cursor 1), the cursor is bumped to 2, and 5 is appended, giving [7,9,5].
        /// </summary>
        static internal void UpdateHistoricalDockedDocOrderByIDs()
        {
            // With no documents the saved order is left exactly as it was, because the setting is
            // only written at the end.
            if (m_lsDocuments.Count() == 0)
                return;

            int nStartIndex = 0, nPrevDocSheetIndex = int.MinValue;
            // Works on a copy; the settings array is replaced only once all documents have been
            // merged.
            List<long> lsSortedIDs = new List<long>(MDIParent.Settings.HistoricalDockedDocOrderByIDs);
            int nCount = 0, nDocCount = m_lsDocuments.Count();
            for (nCount = 0; nCount < nDocCount; nCount++)
            {
                FlexDocument doc = m_lsDocuments[nCount];
                long nID = doc.ID;
                // Skipped documents contribute nothing, so their IDs, if saved, stay where they
                // already are.
                if (doc.IsDocked() && doc.FirstLayoutDone && !doc.IsAnimating)
                {
                    int nSize = lsSortedIDs.Count;
                    bool bFound = false;
                    int i = 0;
                    // The search starts at the cursor, so an ID sitting earlier than the
                    // previously placed document counts as not found and is moved forward in the
                    // else branch.
                    for (i = nStartIndex; i < nSize; i++)
                    {
                        long nIDFound = lsSortedIDs[i];
                        if (nID == nIDFound)
                        {
                            nStartIndex = i;
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound)
                    {
                        // Keeps the document after the one placed before it by moving its ID to
                        // just past nPrevDocSheetIndex.
                        if (nStartIndex < nPrevDocSheetIndex)
                        {
                            lsSortedIDs.Remove(nID);
                            lsSortedIDs.Insert(nPrevDocSheetIndex + 1, nID);
                            nStartIndex = nPrevDocSheetIndex + 1;
                        }
                        // A tab sheet pulls its CIDs out of the list and reinserts them right
                        // after its own ID. Each insert goes to nStartIndex + 1, so the pages land
                        // in reverse: CIDs [a,b] become S, b, a.
                        if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                        {
                            FlexDocumentTabSheet tsSheet = doc as FlexDocumentTabSheet;
                            if (tsSheet != null && tsSheet.DocumentSettings is DocTSSettings)
                            {
                                DocTSSettings tsSettings = tsSheet.DocumentSettings as DocTSSettings;
                                foreach (long nNewPageID in tsSettings.CIDs)
                                {
                                    lsSortedIDs.Remove(nNewPageID);
                                }
                                // Removing the page IDs can shift the sheet's position left, so
                                // its index is looked up again before inserting.
                                nStartIndex = lsSortedIDs.IndexOf(nID);
                                foreach (long nNewPageID in tsSettings.CIDs)
                                {
                                    lsSortedIDs.Insert(nStartIndex + 1, nNewPageID);
                                }
                            }
                        }
                        // Remembers where this document was placed so the next document can be
                        // kept after it.
                        nPrevDocSheetIndex = nStartIndex;
                    }
                    else
                    {
                        // Here the ID is either absent or lies before the cursor. Removing an
                        // earlier entry shifts the cursor's element left by one, and the decrement
                        // keeps the cursor on that same element.
                        if (lsSortedIDs.Contains(nID))
                        {
                            lsSortedIDs.Remove(nID);
                            nStartIndex--;
                        }

                        // The document goes right after the cursor's element. For a brand-new ID
                        // with the cursor at 0, it goes to index 1, or it is appended if the list
                        // has at most one entry.
                        nStartIndex++;
                        if (nStartIndex >= lsSortedIDs.Count)
                            lsSortedIDs.Add(nID);
                        else
                            lsSortedIDs.Insert(nStartIndex, nID);

                        // Same page regrouping as in the found branch: the sheet's pages are moved
                        // to directly follow it, in reversed CIDs order.
                        if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                        {
                            FlexDocumentTabSheet tsSheet = doc as FlexDocumentTabSheet;
                            if (tsSheet != null && tsSheet.DocumentSettings is DocTSSettings)
                            {
                                DocTSSettings tsSettings = tsSheet.DocumentSettings as DocTSSettings;
                                foreach (long nNewPageID in tsSettings.CIDs)
                                {
                                    lsSortedIDs.Remove(nNewPageID);
                                }
                                nStartIndex = lsSortedIDs.IndexOf(nID);
                                foreach (long nNewPageID in tsSettings.CIDs)
                                {
                                    lsSortedIDs.Insert(nStartIndex + 1, nNewPageID);
                                }
                            }
                        }
                        nPrevDocSheetIndex = nStartIndex;
                    }
                }
            }
            // The merged list replaces the saved array as a whole.
            long[] nNewSortedIDs = new long[lsSortedIDs.Count]; lsSortedIDs.CopyTo(nNewSortedIDs);
            MDIParent.Settings.HistoricalDockedDocOrderByIDs = nNewSortedIDs;
        }
        static internal void RemoveHistoricalDockedDocOrderByIDs(long nID)
        {
            MDIParent.Settings.RemoveHistoricalDockedDocID(nID);
        }
        /// <summary>
        /// Drops nPageID from the saved page history of every sheet except nExcludedSheetID. If a
        /// sheet is left with one page or none, its settings entry and its ID in both order lists
        /// are removed, e.g. history [3,8] minus 8 leaves [3]. Even then, the trimmed array is
        /// still written to the settings object held in the loop.
        /// </summary>
        static internal void RemoveHistoricalDocSheetPageID(long nExcludedSheetID, long nPageID)
        {
            List<DocTSSettings> lsDocSheetSettings = MDIParent.Settings.GetAllDocSheetsSettings();
            foreach(DocTSSettings tsSheetSettings in lsDocSheetSettings)
            {
                if (tsSheetSettings.ID != nExcludedSheetID && 
                    tsSheetSettings.HistoricalPagesID.Contains<long>(nPageID))
                {
                    List<long> lsOldPageIDs = new List<long>(tsSheetSettings.HistoricalPagesID);
                    lsOldPageIDs.Remove(nPageID);
                    if (lsOldPageIDs.Count <= 1)
                    {
                        MDIParent.Settings.RemoveDocSettingByID(tsSheetSettings.ID);
                        MDIParent.Settings.RemoveHistoricalDockedDocID(tsSheetSettings.ID);
                        MDIParent.Settings.RemoveDocIDFromOrderList(tsSheetSettings.ID);
                    }
                    long[] lsNewPageIDs = new long[lsOldPageIDs.Count]; lsOldPageIDs.CopyTo(lsNewPageIDs);
                    tsSheetSettings.HistoricalPagesID = lsNewPageIDs;
                }
            }
        }
        /// <summary>
        /// For each laid-out docked document, keeps its page ID only in the history of its current
        /// ParentTabSheetID, clearing it from every other sheet.
        /// </summary>
        static internal void RemoveInvalidHistoricalDocPageInfo()
        {
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (doc.FirstLayoutDone && doc.IsDocked())
                {
                    RemoveHistoricalDocSheetPageID(doc.ParentTabSheetID, doc.ID);
                }
            }
        }
        /// <summary>
        /// Only floating documents in the Normal state get EnsureVisible. Tab pages, and minimized
        /// or maximized floating documents, are left alone.
        /// </summary>
        static internal void EnsureUndockedDocumentsVisible()
        {
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (!doc.IsDocked())
                {
                    if (doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE &&
                        doc.DocumentState == WindowState.Normal)
                    {
                        doc.EnsureVisible();
                    }
                }
            }
        }
        /// <summary>
        /// Exactly one document ends up focused when focusedDoc is in the list. Passing null, or a
        /// document not in the list, clears the flag on all of them.
        /// </summary>
        static internal void SetFocusedDocument(FlexDocument focusedDoc)
        {
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (focusedDoc == doc)
                    doc.IsFocused = true;
                else
                    doc.IsFocused = false;
            }
        }
        /// <summary>
        /// Only maximized documents that still have a visual Parent count. Returns null when there
        /// are none; otherwise it returns the entry that sorts last under ListSorter.
        /// </summary>
        public static FlexDocument GetMaximizedDocument()
        {
            List<UIElement> list = new List<UIElement>();
            int nSize = m_lsDocuments.Count();
            int i = 0;
            for (i = 0; i < nSize; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                if (doc.DocumentState == WindowState.Maximized && doc.Parent != null)
                {
                    list.Add(doc);
                }
            }
            if (list.Count == 0)
                return null;
            UIElement[] objs = new UIElement[list.Count];
            list.CopyTo(objs, 0);
            Array.Sort(objs, new ListSorter());    // Sort list in z-order.
            Array.Reverse(objs);    // biggest z-order object to be front
            return (FlexDocument)objs[0];
        }
        /// <summary>
        /// LeftDocument, RightDocument, TopDocument and BottomDocument are plain stored references
        /// with no side effects. The Next…PosAtMDIFrame properties below read them.
        /// </summary>
        static internal FlexDocument LeftDocument
        {
            set 
            {
                m_LeftDocument = value;
            }
            get
            {
                return m_LeftDocument;
            }
        }
        static internal FlexDocument RightDocument
        {
            set
            {
                m_RightDocument = value;
            }
            get
            {
                return m_RightDocument;
            }
        }
        static internal FlexDocument TopDocument
        {
            set
            {
                m_TopDocument = value;
            }
            get
            {
                return m_TopDocument;
            }
        }
        static internal FlexDocument BottomDocument
        {
            set
            {
                m_BottomDocument = value;
            }
            get
            {
                return m_BottomDocument;
            }
        }
        /// <summary>
        /// Without a LeftDocument, this is the left edge of the documents area. Otherwise it is
        /// that document's right edge, computed as Left + Width: a document at 10 with width 200
        /// gives 210.
        /// </summary>
        static internal double NextLeftDocumentPosAtMDIFrame
        {
            get
            {
                double nPos;
                Rect bounds = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame; 
                nPos = bounds.Left;
                if (LeftDocument != null)
                    nPos = LeftDocument.BoundsAtMDIFrame.Left + LeftDocument.Width;
                return nPos;
            }
        }
        /// <summary>
        /// The right side is measured inward, so the result is the left edge of RightDocument,
        /// which is where a new right-docked document would end.
        /// </summary>
        static internal double NextRightDocumentPosAtMDIFrame
        {
            get
            {
                double nPos;
                Rect bounds = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
                nPos = bounds.Right;
                if (RightDocument != null)
                    nPos = RightDocument.BoundsAtMDIFrame.Left;
                return nPos;
            }
        }
        /// <summary>
        /// Top and bottom mirror left and right: below TopDocument's bottom edge, or above
        /// BottomDocument's top edge, falling back to the documents-area edge.
        /// </summary>
        static internal double NextTopDocumentPosAtMDIFrame
        {
            get
            {
                double nPos;
                Rect bounds = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
                nPos = bounds.Top;
                if (TopDocument != null)
                    nPos = TopDocument.BoundsAtMDIFrame.Bottom;
                return nPos;
            }
        }
        static internal double NextBottomDocumentPosAtMDIFrame
        {
            get
            {
                double nPos;
                Rect bounds = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
                nPos = bounds.Bottom;
                if (BottomDocument != null)
                    nPos = BottomDocument.BoundsAtMDIFrame.Top;
                return nPos;
            }
        }

        /// <summary>
        /// Returns the manager's own list rather than a copy, so any change a caller makes to it
        /// alters the manager's state.
        /// </summary>
        static internal List<FlexDocument> GetNormalDockedDocuments()
        {
            return m_lsNormalDockedDocuments;
        }

        /// <summary>
        /// Returns the first document, in list order, whose left edge lies within half of
        /// FullViewWidth of zero on either side. With a width of 1000, a left edge of -400
        /// qualifies and -600 does not.
        /// </summary>
        static internal FlexDocument GetFirstNormalDockedDocumentInViewArea()
        {
            double vw = TallaTorDockingManager.FullViewWidth;
            int nSize = m_lsNormalDockedDocuments.Count;
            int i = 0;
            for (i = 0; i < nSize; i++)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[i];
                if ( Math.Abs(doc.BoundsAtMDIFrame.Left) < vw/2 )
                {
                    if (i >= nSize) 
                        return null;
                    return m_lsNormalDockedDocuments[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first document whose right edge extends more than one unit past the MDI
        /// frame width, i.e. one clipped on the right. The one-unit slack absorbs rounding.
        /// </summary>
        static internal FlexDocument GetNextNormalDockedDocumentInViewArea()
        {
            double vw = MDIParent.MDIFrame.Width;
            int nSize = m_lsNormalDockedDocuments.Count;
            int i = 0;
            for (i = 0; i < nSize; i++)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[i];
                if (doc.BoundsAtMDIFrame.Right > vw+1)
                {
                    return doc;
                }
            }
            return null;
        }
        /// <summary>
        /// Scans from the end and returns the last document whose left edge is more than one unit
        /// left of zero, i.e. the nearest one clipped on the left.
        /// </summary>
        static internal FlexDocument GetPreviousNormalDockedDocumentInViewArea()
        {
            int nSize = m_lsNormalDockedDocuments.Count;
            int i = 0;
            for (i = nSize - 1; i >= 0; i--)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[i];
                if (doc.BoundsAtMDIFrame.Left < -1)
                {
                    return doc;
                }
            }
            return null;
        }

        static internal int GetNormalDockedDocumentsCount()
        {
            return m_lsNormalDockedDocuments.Count;
        }

        /// <summary>
        /// Matches by reference, not by ID; returns -1 when doc is not in the normal docked list.
        /// </summary>
        static internal int GetNormalDockedDocumentIndex(FlexDocument doc)
        {
            int nSize = m_lsNormalDockedDocuments.Count;
            int i = 0;
            for (i = 0; i < nSize; i++)
            {
                if (m_lsNormalDockedDocuments[i] == doc)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Any index outside the list returns null instead of throwing.
        /// </summary>
        static internal FlexDocument GetNormalDockedDocument(int nIndex)
        {
            int nSize = m_lsNormalDockedDocuments.Count;
            if ( nIndex < 0 || nIndex >= nSize)
                return null;
            return m_lsNormalDockedDocuments[nIndex];
        }

        /// <summary>
        /// Walks m_lsDocuments in list order, not z-order, and returns the first docked,
        /// non-centre, non-minimized document under the mouse.
        /// </summary>
        static internal FlexDocument GetNormalDockedHitDocument()
        {
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            int nDocCount = GetDocumentsCount();
            int i = 0;
            for (i = 0; i < nDocCount; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                if (doc.IsDocked() && doc.FlexDock != FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState != WindowState.Minimized)
                {
                    if (doc.HitTest(mousePoint))
                        return doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an index at or past the end of m_lsDocuments.
        /// </summary>
        static internal FlexDocument GetDocument(int nIndex)
        {
            if (nIndex >= m_lsDocuments.Count())
                return null;
            return m_lsDocuments[nIndex];
        }
        /// <summary>
        /// Returns the index of the first document with the ID, or -1.
        /// </summary>
        static internal int GetDocumentIndexByID(long nID)
        {
            int nDocCount = GetDocumentsCount();
            int i = 0;
            for (i = 0; i < nDocCount; i++)
            {
                if (m_lsDocuments[i].ID == nID)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Passing null as the excluded document excludes nothing, so this returns the first
        /// document with the ID.
        /// </summary>
        static public FlexDocument GetDocumentFromAllPlacesByID(long nID)
        {
            return GetDocumentFromAllPlacesByID(null, nID);
        }
        /// <summary>
        /// The exclusion lets a caller find a different document that shares nID with docExcluded.
        /// </summary>
        static internal FlexDocument GetDocumentFromAllPlacesByID(FlexDocument docExcluded, long nID)
        {
            int nCount = m_lsDocuments.Count();
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                if (doc.ID == nID && doc != docExcluded)
                    return doc;
            }
            return null;
        }
        static public FlexDocument GetDocumentByID(long nID)
        {
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (doc.ID == nID)
                    return doc;
            }
            return null;
        }
        /// <summary>
        /// -1 stands for no parent sheet and returns null at once. Tab pages and excludedDoc are
        /// skipped, so only a document that has left the sheet, or another non-page, can match.
        /// </summary>
        static internal FlexDocument GetDocumentByPreviousParentTabSheetID(long nID, FlexDocument excludedDoc)
        {
            if (nID == -1)
                return null;

            foreach (FlexDocument doc in m_lsDocuments)
            {
                long nParentSheetID = GetHistoricalDocSheetParentID(doc);
                if (nParentSheetID == nID && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE && excludedDoc != doc)
                    return doc;
            }
            return null;
        }
        
        static internal int GetDocumentsCount()
        {
            return m_lsDocuments.Count();
        }
        /// <summary>
        /// Matches by reference; returns -1 when absent.
        /// </summary>
        static internal int GetDocumentIndex(FlexDocument doc)
        {
            int nCount = GetDocumentsCount();
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                FlexDocument curDoc = m_lsDocuments[i];
                if (curDoc == doc)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// Builds the area still free for a document inserted at InsertIndex. Each normal, docked
        /// document before that index trims its edge by its docked size plus a 3-unit gap; centre
        /// documents trim nothing. Example: area left 0 and width 1000 with two left docs of width
        /// 200 gives left 406 and width 594. InsertIndex must not exceed the count of
        /// m_lsNormalDockedDocuments.
        /// </summary>
        static internal Rect GetVirtualRectangleForInsertedWindow()
        {
            double left, right, top, bottom;
            Rect dar = MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
            left = dar.Left;
            right = left + MDIParent.MDIDocumentsAreaBoundsAtMDIFrame.Width;
            {
                Rect dar2 = MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
                top = dar2.Top;
                bottom = top + MDIParent.MDIDocumentsAreaBoundsAtMDIFrame.Height;

                int i = 0;
                for (i = 0; i < InsertIndex; i++)
                {
                    FlexDocument doc = m_lsNormalDockedDocuments[i];
                    if (doc.DocumentState == WindowState.Normal && doc.IsDocked())
                    {
                        FLEX_DOCKING_ALIGN align = doc.FlexDock;
                        switch (align)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                                left += doc.DockedWidth + 3;
                                break;
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                right -= doc.DockedWidth + 3;
                                break;
                            case FLEX_DOCKING_ALIGN.TOP:
                                top += doc.DockedHeight + 3;
                                break;
                            case FLEX_DOCKING_ALIGN.BOTTOM:
                                bottom -= doc.DockedHeight + 3;
                                break;
                        }
                    }
                }

                // Max(0, …) keeps the width and height non-negative when the docked strips overrun
                // the area.
                Rect rc = new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
                return rc;
            }
        }
        /// <summary>
        /// Returns the first divider whose HitTest reports the current mouse position, or null.
        /// </summary>
        static internal FlexSplitter GetHitDocumentSplitter()
        {
            int nCount = m_lsDocumentDividers.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                FlexSplitter divider = m_lsDocumentDividers[i];
                Point point = TallaTorUtil.GetMousePosAtMDIFrame();
                if (divider.HitTest(point))
                {
                    return divider;
                }
            }
            return null;
        }
        /// <summary>
        /// Clears HitDocument first, so a stale hit is never returned. The cache is set only when a
        /// document is actually hit.
        /// </summary>
        static internal FlexDocument GetHitDocument()
        {
            HitDocument = null;
            List<FlexDocument> list = new List<FlexDocument>();
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            int nDocCount = GetDocumentsCount();
            int i = 0;
            for (i = 0; i < nDocCount; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                // Candidates are visible, non-minimized, non-tab-page documents other than
                // ForcedActiveControl.
                if (doc.DocumentState != WindowState.Minimized &&
                    doc.Visibility == Visibility.Visible &&
                    doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE &&
                    doc != ForcedActiveControl)
                {
                    list.Add(doc);
                }
            }
            nDocCount = list.Count;
            if (nDocCount > 0)
            {
                FlexDocument[] docs = new FlexDocument[nDocCount];
                list.CopyTo(docs, 0);
                Array.Sort(docs, new ListSorter());     // Sort list in z-order.
                // Tests from the end of the sorted array, so the entry ListSorter places last wins
                // where documents overlap.
                for (i = nDocCount - 1; i >= 0; i--)
                {
                    FlexDocument doc = docs[i];
                    if (doc.HitTest(mousePoint))
                    {
                        HitDocument = doc;
                        return doc;
                    }
                }
            }

            // GetMaximizedDocument applies none of the filters above, so a maximized document is
            // still tested here even if it was skipped as a candidate.
            FlexDocument maximizedDoc = GetMaximizedDocument();
            if (maximizedDoc != null)
            {
                if (maximizedDoc.HitTest(mousePoint))
                {
                    HitDocument = maximizedDoc;
                    return HitDocument;
                }
            }
            if (HitDocument != ForcedActiveControl && HitDocument != null && HitDocument.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE && HitDocument.HitTest(mousePoint))
                return HitDocument;
            return HitDocument;
        }

        /// <summary>
        /// Walks backward from doc's position in the normal docked list to the nearest earlier
        /// document docked to the same edge in the Normal state. If doc is not in the list, the
        /// index is -1, the loop never runs and the result is null.
        /// </summary>
        static internal FlexDocument GetSameDockingStyleNeighborDocument(FlexDocument doc)
        {
            FLEX_DOCKING_ALIGN align = doc.FlexDock;

            int nIndex =  GetNormalDockedDocumentIndex(doc);
            int i = 0;
            for (i = nIndex - 1; i >= 0; i--)
            {
                FlexDocument curDoc = m_lsNormalDockedDocuments[i];
                if (curDoc.IsDocked() && align == curDoc.FlexDock && curDoc.DocumentState == WindowState.Normal)
                {
                    return curDoc;
                }
            }

            return null;
        }
        /// <summary>
        /// Holds the last result of GetHitDocument, including null after a miss.
        /// </summary>
        static internal FlexDocument HitDocument
        {
            get
            {
                return m_HitDocument;
            }
            set
            {
                m_HitDocument = value;
            }
        }
        /// <summary>
        /// Setting a minimized document clears the active document to null and skips the title
        /// refresh. Any other value, null included, is stored and then the title is updated.
        /// </summary>
        static internal FlexDocument ActiveDocument
        {
            get
            {
                return m_ActiveDocument;
            }
            set 
            {
                FlexDocument doc = value;
                if (doc != null && doc.DocumentState == WindowState.Minimized )
                {
                    m_ActiveDocument = null;
                    return;
                }
                m_ActiveDocument = value; 
                MDIParent.UpdateTitle();
            }
        }

        /// <summary>
        /// Returns null both for a null doc and for a tab sheet itself. Otherwise it returns the
        /// first sheet, scanning from the end of m_lsDocuments, whose Contains reports doc.
        /// </summary>
        public static FlexDocumentTabSheet GetParentDocumentTabSheet(FlexDocument doc)
        {
            if (doc == null)
                return null;
            if (doc is FlexDocumentTabSheet)
                return null;
            int nCount = m_lsDocuments.Count();
            int i = 0;
            for (i = nCount-1; i >= 0; i--) 
            {
                FlexDocument curDoc = m_lsDocuments[i];
                if (curDoc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet fts = (FlexDocumentTabSheet)curDoc;
                    if (fts.Contains(doc))
                        return fts;
                }
            }
            return null;
        }
        static internal int GetDocumentTabSheetCount()
        {
            int nRet = 0;
            int nCount = m_lsDocuments.Count();
            int i = 0;
            for (i = nCount-1; i >= 0; i--)
            {
                FlexDocument curDoc = m_lsDocuments[i];
                if (curDoc is FlexDocumentTabSheet)
                {
                    nRet++;
                }
            }
            return nRet;
        }
        /// <summary>
        /// The sheets come out in reverse m_lsDocuments order, since the loop runs from the end.
        /// </summary>
        static internal List<FlexDocumentTabSheet> GetDocumentTabSheetsList()
        {
            List<FlexDocumentTabSheet> list = new List<FlexDocumentTabSheet>();
            int nCount = m_lsDocuments.Count();
            int i = 0;
            for (i = nCount-1; i >= 0; i--)
            {
                FlexDocument curDoc = m_lsDocuments[i];
                if (curDoc is FlexDocumentTabSheet)
                {
                    list.Add((FlexDocumentTabSheet)curDoc);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the first tab sheet with the ID, or null; non-sheet documents with that ID are
        /// ignored.
        /// </summary>
        static internal FlexDocumentTabSheet GetDocumentTabSheetByID(long nSheetID)
        {
            int nCount = GetDocumentsCount(), i = 0;
            for (i = 0; i < nCount; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                if (doc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet fts = doc as FlexDocumentTabSheet;
                    if (fts.ID == nSheetID)
                        return fts;
                }
            }
            return null;
        }

        /// <summary>
        /// True when nID is present in m_lsGroup.
        /// </summary>
        static internal bool IsDocumentTabSheetInGroup(long nID)
        {
            return (m_lsGroup.IndexOf(nID) == -1) ? false : true;
        }
        static internal bool DoingDocumentTabSheetAnimation { 
            get
            {
                return m_bDoingDocumentTabSheetAnimation; 
            }
            set
            {
                m_bDoingDocumentTabSheetAnimation = value;
            }
        }
        static internal bool DuringLayoutAllControls
        {
            get
            {
                return m_bDuringLayoutAllControls;
            }
            set
            {
                m_bDuringLayoutAllControls = value;
            }
        }

        static internal List<FlexDocument> MinimizedDocuments
        {
            get
            {
                return m_lsMinimizedDocuments;
            }
        }

        static internal VisualDocument VisualDocument
        {
            get
            {
                return m_VisualDocument;
            }
        }

        /// <summary>
        /// Creates the VisualDocument once on first use; later calls only point it at another
        /// document, or at null.
        /// </summary>
        static internal void SetVisualDocument(FlexDocument doc)
        {
            if (m_VisualDocument == null)
            {
                m_VisualDocument = new VisualDocument();
            }
            m_VisualDocument.AssociatedDoc = doc;
        }

        /// <summary>
        /// A plain counter with no clamping; callers are responsible for pairing increments and
        /// decrements.
        /// </summary>
        static internal int SuspendDocumentLayout
        {
            get
            {
                return m_nSuspendDocumentLayout;
            }
            set
            {
                m_nSuspendDocumentLayout = value;

            }
        }

        /// <summary>
        /// Returns Rect.Empty until the parent has completed its first layout and source
        /// initialization, while it is closing or minimized, or while the documents area has zero
        /// size. DockedDocumentBoundsAtMDIFrame reads m_lsNormalDockedDocuments, so the order is
        /// updated and the list refreshed with doc before the computation, then refreshed again
        /// with null after it.
        /// </summary>
        static internal Rect GetDockedDocumentBoundsAtMDIFrame(FlexDocument doc)
        {
            if (MDIParent == null || !MDIParent.FirstLayoutDone || !MDIParent.SourceInitialized || MDIParent.MDIClosing)
                return Rect.Empty;
            if (m_MdiParent.WindowState == WindowState.Minimized)
                return Rect.Empty;
            Rect rBarea = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
            if (m_MdiParent == null || rBarea.Width == 0 || rBarea.Height == 0)
                return Rect.Empty;

            UpdateAllDocumentsOrder();
            UpdateNormalDockedDocumentsList(doc);
            Rect rcBounds = DockedDocumentBoundsAtMDIFrame(doc);
            UpdateNormalDockedDocumentsList(null);
            return rcBounds;
        }

        /// <summary>
        /// A maximized document makes every docked document fill the whole area. Otherwise edge
        /// documents take strips in list order, each spanning the space still free on the other
        /// axis, with a 3-unit gap after each. Example: area (0,0,1000,600) with the list [left
        /// w200, top h100, centre]. Left gives (0,0,200,600). Top gives (203,0,797,100). Centre
        /// gives (203,103,797,497). So list order decides which strip owns each corner.
        /// </summary>
        static Rect DockedDocumentBoundsAtMDIFrame(FlexDocument doc)
        {
            Rect rBarea = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
            if (rBarea.IsEmpty)
            {
                return Rect.Empty;
            }
            FlexDocument maximizedDoc = TallaTorDockingManager.GetMaximizedDocument();
            if (maximizedDoc != null)
            {
                return rBarea;
            }

            double left, right, top, bottom;
            {
                Rect rDar = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
                left = rDar.Left;
                right = left + rBarea.Width;
                top = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame.Top;
                bottom = top + rBarea.Height;
            }

            int nCount = GetNormalDockedDocumentsCount();
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                FlexDocument curDoc = m_lsNormalDockedDocuments[i];
                // Minimized and undocked documents take no space, and the documents after them
                // close up the gap.
                if (curDoc.DocumentState == WindowState.Minimized || !curDoc.IsDocked())
                    continue;
                switch (curDoc.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        {
                            double height = bottom - top;
                            if (curDoc == doc)
                            {
                                return new Rect(left, top, curDoc.DockedWidth, height);
                            }
                            left += curDoc.DockedWidth + 3;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            double height = bottom - top;

                            if (curDoc == doc)
                            {
                                return new Rect(right - curDoc.DockedWidth, top, curDoc.DockedWidth, height);
                            }
                            right -= curDoc.DockedWidth + 3;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        {
                            double width = right - left;
                            if (curDoc == doc)
                            {
                                return new Rect(left, top, width, curDoc.DockedHeight);
                            }
                            top += curDoc.DockedHeight + 3;
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            double width = right - left;
                            if (curDoc == doc)
                            {
                                return new Rect(left, bottom - curDoc.DockedHeight, width, curDoc.DockedHeight);
                            }
                            bottom -= curDoc.DockedHeight + 3;
                        }
                        break;
                    default:
                        break;
                }
            }

            // The centre pass runs only after every edge strip has been subtracted, so the centre
            // gets the true remainder. It gets Rect.Empty if that remainder has no positive area.
            for (i = 0; i < nCount; i++)
            {
                FlexDocument curDoc = m_lsNormalDockedDocuments[i];
                if (curDoc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && curDoc.DocumentState != WindowState.Minimized)
                {
                    double width = right - left;
                    double height = bottom - top;
                    if (width > 0 && height > 0)
                    {
                        if (curDoc == doc)
                        {
                            return new Rect(left, top, width, height);
                        }
                    }
                }
            }
            // Also reached when doc is not in the list, or is minimized or undocked.
            return Rect.Empty;
        }

        /// <summary>
        /// Does nothing when the tab is unchanged. The old tab's Hit is recomputed from its own
        /// HitTest rather than forced false, so it stays highlighted if the mouse is still over it,
        /// and its caption panel reorders tab z-indexes. The new tab is marked hit, refreshed and
        /// brought to front.
        /// </summary>
        static internal DocumentTab HitDocTab
        {
            get
            {
                return m_HitDocTab;
            }
            set
            {
                if (m_HitDocTab == value)
                    return;
                if (m_HitDocTab != null)
                {
                    m_HitDocTab.Hit = m_HitDocTab.HitTest();
                    m_HitDocTab.Refresh();
                    DocumentCaptionTextPanel pDcptPanel = m_HitDocTab.Parent as DocumentCaptionTextPanel;
                    if (pDcptPanel != null)
                        pDcptPanel.UpdateTabsZIndex();
                }
                m_HitDocTab = value;
                if (m_HitDocTab != null)
                {
                    m_HitDocTab.Hit = true;
                    m_HitDocTab.Refresh();
                    TallaTorUtil.BringToFront(m_HitDocTab);
                }
            }
        }
        /// <summary>
        /// Returns the document a dragged toolbar would dock into, or null. The edge band is the
        /// toolbar height, plus 18 when it is docked without a title, minus 5. Example: height 30,
        /// docked with no title, gives 48, so with the frame left at 0, x &lt; 43 counts as the
        /// frame's edge. The modifier checks use equality, so only Control alone can return a
        /// document; Shift alone or Control+Shift always ends with null.
        /// </summary>
        static internal FlexDocument GetToolBarProspectiveDockedDocument(FlexToolBar toolbar)
        {
            bool bDock = false;
            Rect rc = MDIParent.MDIClientAreaBounds;
            // In full view the frame bounds without margins replace the client-area bounds.
            if (Settings.FullView)
                rc = MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            double nSize = toolbar.GetHeight();
            if (toolbar.IsDocked() && !toolbar.ShowTitle)
                nSize += 18;

            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            if (Keyboard.Modifiers != ModifierKeys.Control &&
                Keyboard.Modifiers != ModifierKeys.Shift
                )
            {
                if (mousePoint.X < rc.Left + nSize - 5)
                {
                    bDock = true;
                }
                else if (mousePoint.X > rc.Right - nSize + 5)
                {
                    bDock = true;
                }
                else if (mousePoint.Y < rc.Top + nSize - 5)
                {
                    bDock = true;
                }
                else if (mousePoint.Y > rc.Bottom - nSize + 5)
                {
                    bDock = true;
                }
            }

            // Near a frame edge the toolbar docks to the frame, not to a document.
            if (bDock)
                return null;

            // Holding Control targets the hit document, using the same band measured against that
            // document's edges.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                FlexDocument doc = GetHitDocument();
                if (doc != null)
                {
                    rc = doc.BoundsExcludeAllMarginsAtMDIFrame;
                    if (mousePoint.X < rc.Left + nSize - 5)
                    {
                        return doc;
                    }
                    else if (mousePoint.X > rc.Right - nSize + 5)
                    {
                        return doc;
                    }
                    else if (mousePoint.Y < rc.Top + nSize - 5)
                    {
                        return doc;
                    }
                    else if (mousePoint.Y > rc.Bottom - nSize + 5)
                    {
                        return doc;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Clears the caller's list, then adds one document per ID, keeping the first in
        /// m_lsDocuments order.
        /// </summary>
        static public void GetAllDocuments(ref List<FlexDocument> lsDocs)
        {
            lsDocs.Clear();
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (lsDocs.Find(foundDoc => foundDoc.ID == doc.ID) == null)
                    lsDocs.Add(doc);
            }
        }
        /// <summary>
        /// Returns -1 when the page has no saved parent sheet, the sheet has no settings, or either
        /// page is missing from its history. Otherwise it returns 1 when page sits at or after
        /// comparedToPage in the history and 0 when before. Example: history [4,9,2] gives 1 for
        /// page 2 against 9. Equal IDs also give 1, because the compared index stays -1.
        /// </summary>
        static internal int GetComparedPreviousDocSheetPageIndex(FlexDocument page, FlexDocument comparedToPage)
        {
            long lParentSheetID = GetHistoricalDocSheetParentID(page);
            if ( lParentSheetID == -1 )
                return -1;
            DocSettings docSettings = null;
            if ( !MDIParent.Settings.GetDocSettingsByID(lParentSheetID, ref docSettings) )
                return -1;
            if ( !docSettings.HistoricalPagesID.Contains<long>(page.ID) || 
                 !docSettings.HistoricalPagesID.Contains<long>(comparedToPage.ID) )
                 return -1;
            int length = docSettings.HistoricalPagesID.Length;
            int nPageIndexToCheck = -1, nComparedPageIndex = -1;
            for (int i = 0; i < length; i++)
            {
                if (page.ID == docSettings.HistoricalPagesID[i])
                    nPageIndexToCheck = i;
                else if (comparedToPage.ID == docSettings.HistoricalPagesID[i])
                    nComparedPageIndex = i;
            }
            if (nPageIndexToCheck >= nComparedPageIndex)
                return 1;
            return 0;
        }
        /// <summary>
        /// Turns a saved page position into an insertion index in the live sheet: the nearest
        /// earlier history entry that is still open decides it. Example: history [4,9,2,7] for page
        /// 7 with live pages [9,4]; 2 is absent and 9 is at 0, so the result is 1. If no earlier
        /// page is open the result is 0, and if the sheet is not open the saved index itself is
        /// returned.
        /// </summary>
        static internal int GetPreviousDocSheetPageIndex(FlexDocument page)
        {
            int nSettingsPageIndex = GetHistoricalDocSheetPageIndex(page);
            if (nSettingsPageIndex == -1)
                return -1;

            long lParentSheetID = GetHistoricalDocSheetParentID(page);
            FlexDocument parentSheetDoc = GetDocumentByID(lParentSheetID);
            if (parentSheetDoc == null || !(parentSheetDoc is FlexDocumentTabSheet) )
                return nSettingsPageIndex;
            FlexDocumentTabSheet parentSheet = parentSheetDoc as FlexDocumentTabSheet;
            List<long> lsPageIDs = parentSheet.GetAllPages();

            DocSettings sheetSettings = null;
            // The return value can go unchecked because GetHistoricalDocSheetPageIndex has already
            // found settings for this same sheet ID.
            MDIParent.Settings.GetDocSettingsByID(lParentSheetID, ref sheetSettings);
            int i;
            for ( i = nSettingsPageIndex - 1; i >= 0; i-- )
            {
                long lHistPageID = sheetSettings.HistoricalPagesID[i];
                int nFoundIndex = lsPageIDs.FindLastIndex(nFoundID => nFoundID == lHistPageID);
                if (nFoundIndex != -1)
                    return nFoundIndex + 1;
            }
            return 0;
        }
        /// <summary>
        /// Returns doc's position in its saved parent sheet's page history, or -1 when there is no
        /// parent, no settings or no entry.
        /// </summary>
        static internal int GetHistoricalDocSheetPageIndex(FlexDocument doc)
        {
            long lParentSheetID = GetHistoricalDocSheetParentID(doc);
            if (lParentSheetID == -1)
                return -1;
            DocSettings docSettings = null;
            if ( !MDIParent.Settings.GetDocSettingsByID(lParentSheetID, ref docSettings) )
                return -1;
            int nLength = docSettings.HistoricalPagesID.Length;
            int i = 0;
            for (i = 0; i < nLength; i++)
            {
                if (doc.ID == docSettings.HistoricalPagesID[i])
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// A null doc yields -1, the value every caller in this class treats as having no parent
        /// sheet.
        /// </summary>
        static internal long GetHistoricalDocSheetParentID(FlexDocument doc)
        {
            if (doc == null)
                return -1;
            return MDIParent.Settings.GetHistoricalDocSheetParentID(doc.ID);
        }
    }
}
