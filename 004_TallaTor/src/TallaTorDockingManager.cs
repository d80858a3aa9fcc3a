/*
 * Keeps the docking manager's shared lists of context menus and documents, and places docked
 * documents inside the MDI documents area. Context menus sit in an active list and a hibernant
 * list, and lookups by ID or class name search the active list first. AddDocument registers a
 * document. A document already held under the same ID is replaced in its old slot, and the
 * normal-docked list that layout walks is then rebuilt. LayoutAllDocuments first shrinks docked
 * sizes so they fit, then repositions floating documents. It then cuts left, right, top and bottom
 * strips off the free area in list order and gives what is left to center documents. Splitters
 * between neighbours are linked through the LeftDocument, RightDocument, TopDocument and
 * BottomDocument statics as placement goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        private static Point m_ptLeftButtonDownMDIDocumentAreaPosAtMDIFrame = new Point();
        private static Size m_szLeftButtonDownMDIDocumentAreaSize = new Size();

        /// <summary>
        /// Counts only the active list; hibernant menus are not included.
        /// </summary>
        internal static int GetContextMenusCount()
        {
            return m_lsContextMenus.Count;
        }

        /// <summary>
        /// Matches by reference and returns the first position found, or -1 when the menu is not in
        /// the active list (a hibernant menu also gives -1).
        /// </summary>
        internal static int GetContextMenuIndex(ContextMenuDropDown menu)
        {
            int nMax = GetContextMenusCount();
            for (int nIndex = 0; nIndex < nMax; nIndex++)
            {
                ContextMenuDropDown contextMenu = m_lsContextMenus[nIndex];
                if (contextMenu == menu)
                    return nIndex;
            }

            return -1;
        }

        /// <summary>
        /// Searches the active list before the hibernant one, so if both hold a menu with this ID
        /// the active one is returned; null when neither has it.
        /// </summary>
        public static ContextMenuDropDown GetContextMenuFromAllPlacesByID(long nID)
        {
            int nMax = GetContextMenusCount();
            for (int nIndex = 0; nIndex < nMax; nIndex++)
            {
                ContextMenuDropDown contextMenu = m_lsContextMenus[nIndex];
                if (contextMenu.ID == nID)
                    return contextMenu;
            }

            // Reached only when no active menu carries the ID.
            nMax = m_lsHibernantContextMenus.Count;
            for (int nIndex = 0; nIndex < nMax; nIndex++)
            {
                ContextMenuDropDown contextMenu = m_lsHibernantContextMenus[nIndex];
                if (contextMenu.ID == nID)
                    return contextMenu;
            }

            return null;
        }

        /// <summary>
        /// Compares the runtime type's full name exactly (case-sensitive, namespace included)
        /// against the argument, in both lists.
        /// </summary>
        public static bool FindContextMenuFromAllPlacesByClassName(string strContextMenuFullClassName)
        {
            ContextMenuDropDown contextMenu = m_lsContextMenus.Find(x => x.GetType().FullName == strContextMenuFullClassName);
            if (contextMenu != null)
                return true;
            contextMenu = m_lsHibernantContextMenus.Find(x => x.GetType().FullName == strContextMenuFullClassName);
            if (contextMenu != null)
                return true;

            return false;
        }

        /// <summary>
        /// Appends into the caller's list rather than building a new one; a menu is skipped when
        /// any entry already in lsMenus, including ones the caller put there, has the same ID.
        /// lsMenus must not be null.
        /// </summary>
        public static void GetAllContextMenus(ref List<ContextMenuDropDown> lsMenus)
        {
            foreach (ContextMenuDropDown menu in m_lsContextMenus)
            {
                if (lsMenus.Find((foundMenu) => foundMenu.ID == menu.ID) == null)
                    lsMenus.Add(menu);
            }

            // Hibernant menus come after active ones, so an ID present in both keeps the active
            // instance.
            foreach (ContextMenuDropDown menu in m_lsHibernantContextMenus)
            {
                if (lsMenus.Find((foundMenu) => foundMenu.ID == menu.ID) == null)
                    lsMenus.Add(menu);
            }
        }

        /// <summary>
        /// An index at or past the end returns null instead of throwing; a negative index goes to
        /// the List indexer, which throws ArgumentOutOfRangeException.
        /// </summary>
        internal static ContextMenuDropDown GetContextMenu(int nIndex)
        {
            if (nIndex >= m_lsContextMenus.Count)
                return null;

            return m_lsContextMenus[nIndex];
        }

        /// <summary>
        /// Adding a menu that is already registered first removes it, so re-adding moves it to the
        /// end of the active list instead of duplicating it; the result is always true.
        /// </summary>
        internal static bool AddContextMenu(ContextMenuDropDown menu)
        {
            if (m_lsContextMenus.Contains(menu))
                RemoveContextMenu(menu);

            m_lsContextMenus.Add(menu);

            return true;
        }

        /// <summary>
        /// Null is ignored and a menu already in the hibernant list (same reference) is not added
        /// twice; unlike AddContextMenu its position is left unchanged.
        /// </summary>
        internal static void AddHibernantContextMenu(ContextMenuDropDown menu)
        {
            if (menu == null)
                return;
            if (m_lsHibernantContextMenus.Find((FoundMenu) => FoundMenu == menu) != null)
                return;
            m_lsHibernantContextMenus.Add(menu);
        }

        /// <summary>
        /// Removes only the first hibernant menu with this ID; an unknown ID does nothing.
        /// </summary>
        internal static void RemoveHibernantContextMenuByID(long nID)
        {
            ContextMenuDropDown menu = m_lsHibernantContextMenus.Find((FoundMenu) => FoundMenu.ID == nID);
            if (menu == null)
                return;

            m_lsHibernantContextMenus.Remove(menu);
        }

        /// <summary>
        /// Removes the first occurrence by reference; a menu not in the active list leaves it
        /// unchanged.
        /// </summary>
        internal static void RemoveContextMenu(ContextMenuDropDown menu)
        {
            m_lsContextMenus.Remove(menu);
        }

        /// <summary>
        /// Sets AllowDrop the same way on every menu in both lists, so hibernant menus match the
        /// active ones once they return.
        /// </summary>
        internal static void EnableDropAttributesForContextMenus(bool bEnableDrop)
        {
            int nCount = m_lsContextMenus.Count;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                ContextMenuDropDown menu = m_lsContextMenus[nIndex];
                menu.AllowDrop = bEnableDrop;
            }

            nCount = m_lsHibernantContextMenus.Count;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                ContextMenuDropDown menu = m_lsHibernantContextMenus[nIndex];
                menu.AllowDrop = bEnableDrop;
            }
        }

        /// <summary>
        /// The same instance is removed (with the same settings flag) and then re-added, so it ends
        /// up at the end of the list. A different instance with a matching ID takes over the old
        /// one's slot, data and tab pages, and the old one is destroyed.
        /// </summary>
        internal static bool AddDocument(FlexDocument doc, bool bUpdateSettings)
        {
            if (m_lsDocuments.Contains(doc))
                RemoveDocument(doc, bUpdateSettings);

            // After the removal above, any match here is another object standing for the same
            // document ID, and it is replaced by doc.
            FlexDocument foundDoc = m_lsDocuments.Find(found => found.ID == doc.ID);
            if (foundDoc != null)//recovery the existed document
            {
                int nIndex = m_lsDocuments.IndexOf(foundDoc);
                doc.CopyInformationFromDocument(foundDoc);
                // Only when both are tab sheets are the old sheet's pages merged into the new one;
                // the old sheet is marked Temporary before the merge.
                if (foundDoc is FlexDocumentTabSheet && doc is FlexDocumentTabSheet)
                {
                    foundDoc.Temporary = true;
                    FlexDocumentTabSheet ts1 = foundDoc as FlexDocumentTabSheet;
                    // The selected page index is read before the merge so the same page can be
                    // selected on the new sheet afterwards.
                    int nTabPageIndex = ts1.SelectedIndex;
                    FlexDocumentTabSheet ts2 = doc as FlexDocumentTabSheet;
                    ts2.MergeTabSheet(ts1);
                    // A sheet that has finished its first layout takes the index at once.
                    // Otherwise the index is stored in its DocTSSettings for later, and -1 is not
                    // stored.
                    if (ts2.FirstLayoutDone)
                        ts2.SelectedIndex = nTabPageIndex;
                    else if (nTabPageIndex != -1)
                    {
                        DocTSSettings settings = ts2.DocumentSettings as DocTSSettings;
                        settings.SIndex = nTabPageIndex;
                    }
                }

                // Both flags are set before Destroy, so the old document is torn down while
                // carrying them.
                foundDoc.Discarded = true;
                foundDoc.NoAnimate = true;
                foundDoc.Destroy();
                m_lsDocuments.Remove(foundDoc);
                foundDoc = null;
                if (nIndex != -1)
                {
                    // The new document takes the old one's slot, keeping the stacking order used
                    // by layout; e.g. with [A, B, old, C] the old document sits at index 2 and doc
                    // is inserted at 2.
                    InsertDocument(nIndex, doc, bUpdateSettings);
                    return true;
                }
            }
            // When no earlier document had this ID, doc is appended. With bUpdateSettings its ID
            // is also recorded in the settings order list.
            if (!m_lsDocuments.Contains(doc))
            {
                m_lsDocuments.Add(doc);
                if (bUpdateSettings)
                    MDIParent.Settings.AddDocIDIntoOrderList(doc.ID);
            }

            // Null means no document is let in without loaded settings.
            UpdateNormalDockedDocumentsList(null);

            return true;
        }

        /// <summary>
        /// Returns early while animating or switching screens (noting through the flag that a
        /// layout was skipped), while the suspend counter is above zero, before the MDI parent's
        /// first layout, when it is minimized, or when the documents area has no size. FullView
        /// mode goes to the side-by-side layout instead.
        /// </summary>
        internal static void LayoutAllDocuments()
        {
            if (DoingAnimation || DuringSwitchScreen)
            {
                m_bSuspendDocumentLayoutDuringAnimation = true;
                return;
            }

            if (SuspendDocumentLayout > 0)
                return;

            if (MDIParent == null || !m_MdiParent.FirstLayoutDone)
                return;

            if (m_MdiParent.WindowState == WindowState.Minimized)
                return;

            if (Settings.FullView)
            {
                LayoutAllDocuments_TableStyleMode();
                return;
            }

            // The documents area in MDI-frame coordinates; docked documents below are placed in
            // these coordinates.
            Rect rcMDIDocument = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
            if (m_MdiParent == null || rcMDIDocument.IsEmpty || rcMDIDocument.Width == 0 || rcMDIDocument.Height == 0)
                return;

            RemoveInvalidHistoricalDocPageInfo();
            InitializeMDIClientLayout();
            FlexDocument docMaxed = GetMaximizedDocument();
            // The maximized document gets the whole area with origin (0,0) through SetBounds, the
            // call that floating documents use with their documents-area location.
            if (docMaxed != null)
                docMaxed.SetBounds(new Rect(new Point(0, 0), new Size(rcMDIDocument.Width, rcMDIDocument.Height)));
            // Counts only layouts that got past every guard above.
            m_nDocumentLayoutCount++;

            DuringLayoutAllControls = true;

            // These four edges bound the region still free; each docked document placed below
            // moves the edge on its side inward.
            double dLeft = rcMDIDocument.Left;
            double dRight = dLeft + rcMDIDocument.Width; ;
            double dTop = rcMDIDocument.Top;
            double dBottom = dTop + rcMDIDocument.Height;

            // Sizes are truncated to int here, e.g. a 800.6-wide area is fitted against 800.
            // Widths and heights are shrunk before any placement, so the strips below use the
            // scaled DockedWidth and DockedHeight.
            ScaleAllDockedDocumentsToFitInHorizontally((int)rcMDIDocument.Width);
            ScaleAllDockedDocumentsToFitInVertically((int)rcMDIDocument.Height);

            int nIndex = 0;
            int nMax = m_lsDocuments.Count();
            for (nIndex = 0; nIndex < nMax; nIndex++)
            {
                FlexDocument doc = m_lsDocuments[nIndex];
                // A floating document qualifies only when it is not being dragged, is in Normal
                // state, is not a tab page and has done its first layout.
                if (!doc.IsDocked() && !doc.DuringMoving
                    && (doc.DocumentState == WindowState.Normal)
                    && (doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                    && doc.FirstLayoutDone) //floating document
                {
                    // Its current size is stored as the undocked size first, so reapplying bounds
                    // keeps the size and only restores the stored location; EnsureVisible then
                    // runs on it.
                    doc.UndockedWidth = doc.Width;
                    doc.UndockedHeight = doc.Height;
                    doc.SetBounds(new Rect(doc.DocumentLocation_UnDockedAtMDIDocumentAreaCoord, new Size(doc.UndockedWidth, doc.UndockedHeight)));
                    doc.EnsureVisible();
                }
            }

            /*窗口必须紧密相连,如果对齐方式相同的窗口不在一起,后面的窗口在更新(UpdateHistoricalDockedDocOrderByIDs)已停靠窗口的历史布局时
             多个在一起的同样方位的窗口会被重复的分割而导致界面上可见窗口大小和期望的奇怪不一样
                解决这个问题最简单的方法是各方位停靠的窗口分离,能先找到的先分配,否则,就分配上一个完成该方位布局的窗口
            */
            nMax = GetNormalDockedDocumentsCount();
            nIndex = 0;             // left align
            // List order decides stacking. E.g. with the area from x=0 to 1000, a first LEFT
            // document of width 200 takes x=0..200 and a second LEFT document starts at 200 plus
            // the splitter width.
            for (nIndex = 0; nIndex < nMax; nIndex++)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[nIndex];
                // Tab sheets are placed even before their first layout; other docked documents
                // wait until theirs is done.
                if (doc.DocumentState != WindowState.Minimized && doc.IsDocked())
                { 
                    // all attributes(docking,size,position) were set already.
                    // Note: If the document was docked but not dock into DocumentsArea then these attributions are not be made effect.
                    if (doc.FirstLayoutDone || doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                    { 
                        // Each edge static is set after CreateDividers, so the splitters built for
                        // this document link it to the previous document on that side.
                        switch (doc.FlexDock)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                                {
                                    // A left strip spans whatever height is still free, so top or
                                    // bottom documents placed earlier in the list shorten it.
                                    double dHeight = dBottom - dTop;
                                    doc.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, doc.DockedWidth, dHeight));
                                    CreateDividers(doc, FLEX_DOCKING_ALIGN.LEFT);
                                    LeftDocument = doc;//是停最左的窗口
                                    // The free region's left edge moves past this document and one
                                    // splitter gap.
                                    dLeft += doc.DockedWidth + FlexConstants.m_nSplitterWidth;//3 is the divider width
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                {
                                    double dHeight = dBottom - dTop;
                                    // E.g. with dRight at 1000 and DockedWidth 250 the document
                                    // sits at x=750, and dRight becomes 750 minus the splitter
                                    // width.
                                    doc.SetBoundsAtMDIFrameCoord(new Rect(dRight - doc.DockedWidth, dTop, doc.DockedWidth, dHeight));
                                    CreateDividers(doc, FLEX_DOCKING_ALIGN.RIGHT);
                                    RightDocument = doc;//是停最右的窗口
                                    dRight -= doc.DockedWidth + FlexConstants.m_nSplitterWidth;//3 is the divider width
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.TOP:
                                {
                                    double dWidth = dRight - dLeft;
                                    // A top strip spans only the width still free, so left or
                                    // right documents placed earlier in the list narrow it.
                                    doc.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, doc.DockedHeight));
                                    CreateDividers(doc, FLEX_DOCKING_ALIGN.TOP);
                                    TopDocument = doc;//是停最上的窗口
                                    dTop += doc.DockedHeight + FlexConstants.m_nSplitterWidth;//3 is the divider width 
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.BOTTOM:
                                {
                                    double dWidth = dRight - dLeft;
                                    // The document's top is the current bottom edge minus its
                                    // height, e.g. 600 - 150 = 450.
                                    doc.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dBottom - doc.DockedHeight, dWidth, doc.DockedHeight));
                                    CreateDividers(doc, FLEX_DOCKING_ALIGN.BOTTOM);
                                    BottomDocument = doc;//是停最底的窗口
                                    dBottom -= doc.DockedHeight + FlexConstants.m_nSplitterWidth;//3 is the divider width 
                                }
                                break;
                        }
                    }
                }
            }

            // Center documents take the region left after every edge strip. Each one gets the same
            // rectangle, and when the leftover width or height is not positive their bounds stay
            // unchanged, though dividers are still built.
            for (nIndex = 0; nIndex < nMax; nIndex++)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[nIndex];
                if ((doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState != WindowState.Minimized) && doc.FirstLayoutDone)
                {
                    double dWidth = dRight - dLeft;
                    double dHeight = dBottom - dTop;

                    if (dWidth > 0 && dHeight > 0)
                        doc.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, dHeight));
                    CreateDividers(doc, FLEX_DOCKING_ALIGN.CENTER);
                }
            }

            // The flag is cleared before the historical docked order is refreshed from the
            // finished layout.
            DuringLayoutAllControls = false;
            UpdateHistoricalDockedDocOrderByIDs();
        }

        /// <summary>
        /// FullView layout places every docked, laid-out, non-minimized document left to right at
        /// its DockedWidth and full height, ignoring FlexDock. No scaling is done and nothing is
        /// treated as maximized.
        /// </summary>
        private static void LayoutAllDocuments_TableStyleMode()
        {
            if (DoingAnimation || DuringSwitchScreen)
            {
                m_bSuspendDocumentLayoutDuringAnimation = true;
                return;
            }

            if (SuspendDocumentLayout > 0)
                return;

            if (MDIParent == null || !m_MdiParent.FirstLayoutDone)
                return;

            if (m_MdiParent.WindowState == WindowState.Minimized)
                return;

            // Also reachable only in FullView, even when called directly.
            if (!Settings.FullView)
                return;

            Rect rcMDIDocument = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
            if (m_MdiParent == null || rcMDIDocument.IsEmpty || rcMDIDocument.Width == 0 || rcMDIDocument.Height == 0)
                return;

            RemoveInvalidHistoricalDocPageInfo();
            InitializeMDIClientLayout();
            m_nDocumentLayoutCount++;

            DuringLayoutAllControls = true;

            double dLeft = rcMDIDocument.Left;
            double dTop = rcMDIDocument.Top;
            double dBottom = dTop + rcMDIDocument.Height;

            int nIndex = 0;
            int nMax = GetNormalDockedDocumentsCount();
            nIndex = 0;             // left align
            // Every document is treated as left-aligned, e.g. widths 300 and 200 from x=0 give x=0
            // and x=300 plus the splitter width.
            for (nIndex = 0; nIndex < nMax; nIndex++)
            {
                FlexDocument doc = m_lsNormalDockedDocuments[nIndex];
                if (doc.DocumentState != WindowState.Minimized && doc.IsDocked() && doc.FirstLayoutDone)
                {
                    double dHeight = dBottom - dTop;
                    doc.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, doc.DockedWidth, dHeight));
                    CreateDividers(doc, FLEX_DOCKING_ALIGN.LEFT);
                    LeftDocument = doc;
                    dLeft += doc.DockedWidth + FlexConstants.m_nSplitterWidth;//3 is the divider width
                }
            }

            nMax = m_lsDocuments.Count();
            nIndex = 0;
            for (nIndex = 0; nIndex < nMax; nIndex++)
            {
                FlexDocument doc = m_lsDocuments[nIndex];
                // Unlike the normal layout, this does not require Normal state, so floating
                // minimized or maximized documents are repositioned too.
                if (!doc.IsDocked() && !doc.DuringMoving
                    && (doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                    && doc.FirstLayoutDone) //floating document
                {
                    doc.UndockedWidth = doc.Width;
                    doc.UndockedHeight = doc.Height;
                    doc.SetBounds(new Rect(doc.DocumentLocation_UnDockedAtMDIDocumentAreaCoord, new Size(doc.UndockedWidth, doc.UndockedHeight)));
                    doc.EnsureVisible();
                }
            }

            // LeftDocument now holds the last document placed above. It gets a closing splitter on
            // its right side with no right-hand neighbour.
            if (LeftDocument != null)
            {
                FlexSplitter newDividerControl = CreateDivider(LeftDocument, FLEX_POSITION.FLEX_POSITION_RIGHT);
                newDividerControl.RightCtrl = null;
                newDividerControl.LeftCtrl = LeftDocument;
                LeftDocument.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, newDividerControl);
            }

            DuringLayoutAllControls = false;
            UpdateHistoricalDockedDocOrderByIDs();
        }

        // and make all divider's position settled up as long as these neighbour documents were docked by pre-sets
        private static void CreateDividers(FlexDocument doc, FLEX_DOCKING_ALIGN nType)
        {
            // Each document gets splitters on the sides facing documents already placed. A LEFT
            // document gets no right splitter of its own; its right side is filled later, when the
            // next document's CreateLeftDivider adds the shared splitter to LeftDocument's right.
            // CENTER gets all four sides.
            FLEX_DOCKING_ALIGN dockingStyle = nType;
            switch (dockingStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    //push all the other documents rightwards
                    CreateLeftDivider(doc);
                    CreateTopDivider(doc);
                    CreateBottomDivider(doc);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    //push all the other documents leftwards
                    CreateRightDivider(doc);
                    CreateTopDivider(doc);
                    CreateBottomDivider(doc);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    //push all the other documents downwards
                    CreateLeftDivider(doc);
                    CreateRightDivider(doc);
                    CreateTopDivider(doc);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    //push all the other documents upwards
                    CreateLeftDivider(doc);
                    CreateRightDivider(doc);
                    CreateBottomDivider(doc);
                    break;
                case FLEX_DOCKING_ALIGN.CENTER:
                    CreateLeftDivider(doc);
                    CreateRightDivider(doc);
                    CreateTopDivider(doc);
                    CreateBottomDivider(doc);
                    break;
            }
        }

        /// <summary>
        /// With a left neighbour, one splitter is placed at doc's left edge and registered on both
        /// documents: on the neighbour's right and on doc's left. Without one, a zero-length border
        /// splitter still fills doc's left slot. Callers ignore the return value.
        /// </summary>
        private static FlexSplitter CreateLeftDivider(FlexDocument doc)
        {
            FlexSplitter divider = null;

            if (LeftDocument != null)
            {
                divider = CreateDivider(doc, FLEX_POSITION.FLEX_POSITION_LEFT);
                divider.LeftCtrl = LeftDocument;
                divider.RightCtrl = doc;
                LeftDocument.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
            }
            else//we should keep a divider for animation
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            doc.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);

            return divider;
        }

        /// <summary>
        /// Mirror of CreateLeftDivider: the splitter at doc's right edge is shared with
        /// RightDocument's left side, and a zero-length border splitter is used when there is no
        /// right neighbour.
        /// </summary>
        private static FlexSplitter CreateRightDivider(FlexDocument doc)
        {
            FlexSplitter divider = null;

            if (RightDocument != null)
            {
                divider = CreateDivider(doc, FLEX_POSITION.FLEX_POSITION_RIGHT);
                divider.RightCtrl = RightDocument;
                divider.LeftCtrl = doc;
                RightDocument.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
            }
            else//we should keep a divider for animation
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            doc.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);

            return divider;
        }

        /// <summary>
        /// The splitter at doc's top edge is shared with TopDocument's bottom side; a zero-length
        /// border splitter is used when nothing is docked above.
        /// </summary>
        private static FlexSplitter CreateTopDivider(FlexDocument doc)
        {
            FlexSplitter divider = null;

            if (TopDocument != null)
            {
                divider = CreateDivider(doc, FLEX_POSITION.FLEX_POSITION_TOP);
                divider.TopCtrl = TopDocument;
                divider.BottomCtrl = doc;
                TopDocument.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
            }
            else//we should keep a divider for animation
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            doc.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);

            return divider;
        }

        /// <summary>
        /// The splitter at doc's bottom edge is shared with BottomDocument's top side; a
        /// zero-length border splitter is used when nothing is docked below.
        /// </summary>
        private static FlexSplitter CreateBottomDivider(FlexDocument doc)
        {
            FlexSplitter divider = null;

            if (BottomDocument != null)
            {
                divider = CreateDivider(doc, FLEX_POSITION.FLEX_POSITION_BOTTOM);
                divider.BottomCtrl = BottomDocument;
                divider.TopCtrl = doc;
                BottomDocument.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
            }
            else//we should keep a divider for animation
                divider = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER, 0);
            doc.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);

            return divider;
        }

        /// <summary>
        /// Splitters sit in the gap outside the document and are as long as that side. E.g. a
        /// document at (200,0) sized 300x600 gets a left splitter at (200 minus splitter width, 0)
        /// and a right one at (500,0), both 600 long. Sizes are truncated to int.
        /// </summary>
        private static FlexSplitter CreateDivider(FlexDocument doc, FLEX_POSITION nPositionType)
        {
            Point pt = doc.Location;
            FlexSplitter newDividerControl = null;
            int nParentWidth = (int)doc.Width;
            int nParentHeight = (int)doc.Height;

            switch (nPositionType)
            {
                case FLEX_POSITION.FLEX_POSITION_LEFT:
                    newDividerControl = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL, nParentHeight);
                    newDividerControl.MoveTo(pt.X - FlexConstants.m_nSplitterWidth, pt.Y);
                    break;
                case FLEX_POSITION.FLEX_POSITION_RIGHT:
                    newDividerControl = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL, nParentHeight);
                    newDividerControl.MoveTo(pt.X + doc.Width, pt.Y);
                    break;
                case FLEX_POSITION.FLEX_POSITION_TOP:
                    newDividerControl = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL, nParentWidth);
                    newDividerControl.MoveTo(pt.X, pt.Y - FlexConstants.m_nSplitterWidth);
                    break;
                case FLEX_POSITION.FLEX_POSITION_BOTTOM:
                    newDividerControl = new FlexSplitter(FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW, FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL, nParentWidth);
                    newDividerControl.MoveTo(pt.X, pt.Y + doc.Height);
                    break;
                default:
                    return null;
            }            
            return newDividerControl;
        }

        #region divider management

        /// <summary>
        /// Registers the splitter both in the list and as a child of the MDI parent, so
        /// DeleteAllDocumentDividers can undo both.
        /// </summary>
        internal static void AddDocumentDivider(FlexSplitter divider)
        {
            m_lsDocumentDividers.Add(divider);
            m_MdiParent.AddChild(divider);
        }

        /// <summary>
        /// Document links to splitters are cleared first, then each registered splitter is taken
        /// off the MDI parent. The loop walks backwards so removing entries does not shift the ones
        /// still to visit.
        /// </summary>
        internal static void DeleteAllDocumentDividers()
        {
            int nCount = m_lsDocuments.Count();
            for (int i = 0; i < nCount; i++)
            {
                FlexDocument doc = m_lsDocuments[i];
                doc.RemoveAllDividers();
            }

            nCount = m_lsDocumentDividers.Count();
            for (int i = nCount - 1; i >= 0; i--)
            {
                FlexSplitter divider = m_lsDocumentDividers[i];
                m_lsDocumentDividers.Remove(divider);
                m_MdiParent.RemoveChild(divider);
                divider = null;
            }
            m_lsDocumentDividers.Clear();
            // Rebuilt with no exception, so only documents with loaded settings stay in the layout
            // list.
            UpdateNormalDockedDocumentsList(null);
        }
        #endregion

        /// <summary>
        /// Rebuilt from scratch in m_lsDocuments order, which is the order layout stacks edge
        /// strips in. Only docked, non-closing, Normal documents are taken, and only those with
        /// loaded settings or the one passed in, which lets a caller include a document before its
        /// settings load.
        /// </summary>
        internal static void UpdateNormalDockedDocumentsList(FlexDocument docExcepted)
        {
            m_lsNormalDockedDocuments.Clear();
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (doc.IsDocked() && !doc.Closing && (doc.DocumentState == WindowState.Normal))
                {
                    if (doc.SettingsLoaded || docExcepted == doc) // was loaded from settings
                        m_lsNormalDockedDocuments.Add(doc);
                }
            }
        }

        #region scale

        /// <summary>
        /// Adds MinimumDocumentWidth plus 3 for every laid-out Normal docked LEFT or RIGHT document
        /// that is not a tab page, plus one minimum for the center. E.g. two side documents with a
        /// minimum of 100 give 200 + 100 + 6 = 306.
        /// </summary>
        private static double CaculateMinimumDocumentAreaWidth()
        {
            double dValue = 0;
            double dLeftAlignedX = 0;
            int nDocCount = GetDocumentsCount();
            int k = 0;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.DocumentState == WindowState.Normal && doc.IsDocked() && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    switch (doc.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            //push all the other documents leftwards
                            dLeftAlignedX = dLeftAlignedX + 3;
                            dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                            break;
                    }
                }
            }
            // Only the first qualifying center document counts, and a minimum is reserved for the
            // center whether or not one exists.
            bool bHasCenter = false;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState == WindowState.Normal && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                    bHasCenter = true;
                    break;
                }
            }

            if (!bHasCenter)
                dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;

            dValue = dValue + dLeftAlignedX;
            return dValue;
        }

        // This optimization must be based on MinimumDocumentWidth/MinimumDocumentHeight
        //        so... the total size of all dovkced document must be larger than MinimumDocumentWidth/ MinimumDocumentHeight

        internal static void ScaleAllDockedDocumentsToFitInHorizontally(double dParentWidth)
        {
            // Widths at or below the minimum count as fixed, so their minimum is taken off the
            // available width. Wider LEFT, RIGHT and first CENTER widths are summed, and 3 per
            // side document is also taken off. E.g. a 1000 area, minimum 100, side widths 400 and
            // 300 and center 500 gives a total of 1200 against 994.
            double dScale = 1;
            double dTotal = 0;
            double dLeftAlignedX = 0;
            int nDocCount = GetDocumentsCount();
            int k = 0;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.DocumentState == WindowState.Normal && doc.IsDocked() && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    switch (doc.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            //push all the other documents leftwards
                            dLeftAlignedX = dLeftAlignedX + 3;
                            if (doc.DockedWidth <= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                                dParentWidth = dParentWidth - TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                            else
                                dTotal = dTotal + doc.DockedWidth;
                            break;
                    }
                }
            }

            bool bFindCenter = false;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState == WindowState.Normal && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    if (doc.DockedWidth <= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        dParentWidth = dParentWidth - TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                    else
                        dTotal = dTotal + doc.DockedWidth;
                    bFindCenter = true;
                    break;
                }
            }

            // Space for a center region is reserved even when no center document exists.
            if (!bFindCenter)
                dParentWidth = dParentWidth - TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;

            dParentWidth = dParentWidth - dLeftAlignedX;
            // Nothing wider than the minimum means there is nothing to shrink.
            if (dTotal <= FlexConstants.m_dTolerance)
                return;

            // A ratio above 1 means the resizable widths overflow. A non-positive available width
            // gives infinity, and 1/infinity = 0 then pushes every scaled width to the minimum.
            dScale = dParentWidth > 0 ? dTotal / dParentWidth : double.PositiveInfinity;
            dScale = Math.Max(1, dScale);
            if (dScale > 1)
            {
                // Rounded up to three decimals so the factor shrinks at least enough, e.g.
                // 1200/994 = 1.2072 becomes 1.208, so 400, 300 and 500 become 331, 248 and 413
                // after truncation.
                dScale = Math.Ceiling(dScale * 1000) / 1000;
                ScaleAllDockedDocumentsHorizontally(1 / dScale, false);
            }
        }

        /// <summary>
        /// Height counterpart of CaculateMinimumDocumentAreaWidth: MinimumDocumentHeight plus 3 for
        /// each qualifying TOP or BOTTOM document, plus one minimum for the center.
        /// </summary>
        private static double CaculateMinimumDocumentAreaHeight()
        {
            double dValue = 0;
            double dTopAlignedY = 0;
            int nDocCount = GetDocumentsCount();
            int k = 0;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.DocumentState == WindowState.Normal && doc.IsDocked() && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    switch (doc.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.TOP:
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            //push all the other documents downwards
                            dTopAlignedY = dTopAlignedY + 3;
                            dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                            break;
                    }
                }
            }

            bool bHasCenter = false;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState == WindowState.Normal && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                    bHasCenter = true;
                    break;
                }
            }

            if (!bHasCenter)
                dValue = dValue + TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;

            dValue = dValue + dTopAlignedY;
            return dValue;
        }
        /// <summary>
        /// Height counterpart of the horizontal fit: TOP, BOTTOM and the first CENTER heights above
        /// the minimum are summed against the available height. When they overflow, all heights are
        /// scaled by the inverse ratio, rounded up to three decimals.
        /// </summary>
        internal static void ScaleAllDockedDocumentsToFitInVertically(double dParentHeight)
        {
            double dScale = 1;
            double dTotal = 0;
            double dTopAlignedY = 0;
            int nDocCount = GetDocumentsCount();
            int k = 0;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.DocumentState == WindowState.Normal && doc.IsDocked() && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    switch (doc.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.TOP:
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            //push all the other documents downwards
                            dTopAlignedY = dTopAlignedY + 3;
                            if (doc.DockedHeight <= TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                                dParentHeight = dParentHeight - TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                            else
                                dTotal = dTotal + doc.DockedHeight;
                            break;
                    }
                }
            }

            bool bFindCenter = false;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER && doc.DocumentState == WindowState.Normal && doc.FirstLayoutDone && doc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    if (doc.DockedHeight <= TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        dParentHeight = dParentHeight - TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                    else
                        dTotal = dTotal + doc.DockedHeight;
                    bFindCenter = true;
                    break;
                }
            }

            if (!bFindCenter)
                dParentHeight = dParentHeight - TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;

            dParentHeight = dParentHeight - dTopAlignedY;
            if (dTotal <= FlexConstants.m_dTolerance)
                return;

            // E.g. heights totalling 900 against 750 available give 1.2, so every scaled height is
            // multiplied by about 0.833.
            dScale = dParentHeight > 0 ? dTotal / dParentHeight : double.PositiveInfinity;
            dScale = Math.Max(1, dScale);
            if (dScale > 1)
            {
                dScale = Math.Ceiling(dScale * 1000) / 1000;
                ScaleAllDockedDocumentsVertically(1 / dScale, false);
            }
        }

        /// <summary>
        /// Unlike the fit check, this scales every tab page and every LEFT, RIGHT or CENTER
        /// document regardless of state, docking or first layout, truncating each result to int.
        /// </summary>
        internal static void ScaleAllDockedDocumentsHorizontally(double dXScale, bool bDoNotRecursive)
        {
            int nDocCount = GetDocumentsCount();
            int k = 0;
            bool bFound = true;
            for (k = 0; k < nDocCount; k++)
            {
                FlexDocument doc = m_lsDocuments[k];
                if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                    doc.DockedWidth = (int)(doc.DockedWidth * dXScale);
                else
                    if (doc.FlexDock == FLEX_DOCKING_ALIGN.LEFT || doc.FlexDock == FLEX_DOCKING_ALIGN.RIGHT || doc.FlexDock == FLEX_DOCKING_ALIGN.CENTER)
                    {
                        doc.DockedWidth = (int)(doc.DockedWidth * dXScale);
                        // Results within 1 of the minimum snap to it, e.g. 101 becomes 100. Any
                        // document left above the minimum clears bFound.
                        if (doc.DockedWidth <= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth + 1)
                            doc.DockedWidth = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        else
                            bFound = false;
                    }
            }

            // Truncation and snapping can still leave an overflow, so the fit check runs again
            // against the area width. This stops once every scaled document sits at the minimum or
            // the ratio is no longer above 1.
            if (!bFound && !bDoNotRecursive)
                ScaleAllDockedDocumentsToFitInHorizontally((int)(MDIParent.MDIDocumentsAreaBounds.Width));
        }

        #endregion
    }
}
