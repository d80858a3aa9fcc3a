/*
 * Saves and restores a FlexDocument's layout through its DocSettings record, which lives in the
 * MDI parent's settings, and routes toolbars and virtual tool strips to the caption, bottom, left
 * or right panel. Load calls LoadSettings first, which registers the document with
 * TallaTorDockingManager and copies the stored ratios and dock state. It then rebuilds the virtual
 * tool strips, places the document in the manager's list by the historical docked order, and
 * finally puts it back into its tab sheet or restores its floating bounds. SaveSettings writes the
 * same fields back after each panel saves its toolbars and menus. A threading timer polls the
 * mouse so that caption-button tool tips appear on hover, with the work posted back to the UI
 * dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Microsoft.Windows.Design;
using System.Windows.Interop;
using System.Threading;
 
namespace TallaTor
{      
 	/// <summary>
	/// Represents a floating and dockable document within the MDI container. 
	/// </summary>
	public partial class FlexDocument : Panel
    {
        /// <summary>
        /// Copies the dock state, the docked, undocked and initial size ratios, the full-view sizes
        /// and location, and the style, title and state into DocumentSettings. bForced lets a
        /// caller save before the first layout is done, as CreateSettings does to fill a new
        /// record.
        /// </summary>
        internal virtual void SaveSettings( bool bForced )
        {
            // In the designer nothing is written to the settings store.
            if (DesignMode)
                return;

            // Unless forced, nothing is written until the first layout has completed.
            if (false == FirstLayoutDone && false == bForced)
                return;

            // A document whose ID ResourcesManager does not mark as layout-persistent is never
            // written, even when forced.
            if (false == ResourcesManager.IsObjectLayoutPersistent(ID))
                return;

            // Without a record there is nowhere to write. The toolbar, ribbon and menu saves below
            // therefore only run once a record exists.
            if (null == DocumentSettings)
                return;

            // The panels save their own toolbar, ribbon and menu state first. After that the
            // document-level fields are copied.
            SaveToolBarsSettings();
            SaveRibbonMenuSettings();
            SaveMenuSettings();

            DocumentSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;

            // PID carries ParentTabSheetID. LoadSettings reads it back and Load uses it to decide
            // whether the document rejoins a tab sheet (-1 means none).
            DocumentSettings.PID = ParentTabSheetID;
            DocumentSettings.ID = ID;
            DocumentSettings.Dock = FlexDock;
            DocumentSettings.PreviousFlexDock = PreviousFlexDock;
            DocumentSettings.DWidthRatio = m_dDockedWidthRatio;
            DocumentSettings.DHeightRatio = m_dDockedHeightRatio;
            DocumentSettings.IDWidthRatio = m_dInitialDockedWidthRatio;
            DocumentSettings.IDHeightRatio = m_dInitialDockedHeightRatio;
            DocumentSettings.UDWidthRatio = m_dUndockedWidthRatio;
            DocumentSettings.UDHeightRatio = m_dUndockedHeightRatio;
            DocumentSettings.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
            DocumentSettings.UDLoc_FullView = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
            DocumentSettings.DWidth_FullView = m_dDockedWidth_FullView;
            DocumentSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
            DocumentSettings.UDHeight_FullView = m_dUndockedHeight_FullView;

            DocumentSettings.Style = DocumentStyle;
            DocumentSettings.Title = Title;
            DocumentSettings.DocumentState = DocumentState;

            // Loaded becomes true after every save. CreateSettings sets it back to false right
            // after its forced save, so a newly seeded record still reads as not loaded.
            DocumentSettings.Loaded = true;
        }

        /// <summary>
        /// Registers the document with the docking manager if it is not listed yet, then fetches
        /// the stored record by ID and copies its fields into the document. Returns false in design
        /// mode, when registration fails, or when no record exists. In the last case, if bCreated
        /// is true, a fresh record is created first.
        /// </summary>
        internal virtual bool LoadSettings(bool bCreated)
        {
            if (DesignMode)
                return false;

            if (-1 == TallaTorDockingManager.GetDocumentIndex(this))
            {
                // bSetOrigTS is true only when the settings hold no record for this ID. It is
                // passed straight on to AddDocument.
                bool bSetOrigTS = (-1 == TallaTorDockingManager.MDIParent.Settings.GetDocIndexByID(ID));
                if (!TallaTorDockingManager.AddDocument(this, bSetOrigTS))
                    return false;
            }

            // GetDocSettingsByID fills m_DocumentSettings by reference. Every DocumentSettings
            // read below depends on this call having succeeded.
            if (false == TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref m_DocumentSettings))
            {
                if (bCreated)
                    CreateSettings();
                return false;
            }

            CreatedByTallaTorSuite = DocumentSettings.CreatedByTallaTorSuite;

            ParentTabSheetID = DocumentSettings.PID;

            m_dDockedWidthRatio = DocumentSettings.DWidthRatio;
            m_dDockedHeightRatio = DocumentSettings.DHeightRatio;
            m_dInitialDockedWidthRatio = DocumentSettings.IDWidthRatio;
            m_dInitialDockedHeightRatio = DocumentSettings.IDHeightRatio;
            m_dUndockedWidthRatio = DocumentSettings.UDWidthRatio;
            m_dUndockedHeightRatio = DocumentSettings.UDHeightRatio;
            m_dDockedWidth_FullView = DocumentSettings.DWidth_FullView;
            m_dUndockedWidth_FullView = DocumentSettings.UDWidth_FullView;
            m_dUndockedHeight_FullView = DocumentSettings.UDHeight_FullView;

            DocumentStyle = DocumentSettings.Style;
            DocumentState = DocumentSettings.DocumentState;

            m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio = DocumentSettings.UDLocRatio;

            m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = DocumentSettings.UDLoc_FullView;             

            FlexDock = DocumentSettings.Dock;
            // Only an undocked document (Dock NONE) keeps its stored previous dock. For a docked
            // one, PreviousFlexDock is reset to NONE. Example: stored Dock LEFT gives
            // PreviousFlexDock NONE, while stored Dock NONE with previous RIGHT restores RIGHT.
            PreviousFlexDock = (FLEX_DOCKING_ALIGN.NONE != FlexDock ? FLEX_DOCKING_ALIGN.NONE : DocumentSettings.PreviousFlexDock);

            return true;
        }

        /// <summary>
        /// Returns true even when no stored record was found, so a document without settings still
        /// counts as loaded. Only the restoration steps below are skipped.
        /// </summary>
        internal virtual bool Load(bool bCreated)
        {
            if (false == LoadSettings(bCreated))
                return true;

            // Runs only after LoadSettings succeeded, so DocumentSettings is available for the
            // historical strip ID lists.
            LoadVirtualToolStrips();

            // The historical order mixes docked documents and tab pages by ID.
            // InsertIntoListBasedonLastRunOrder uses it to position this document in the manager's
            // list without updating settings.
            long[] lsHistoricalDockedDocOrderInIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs;
            InsertIntoListBasedonLastRunOrder(lsHistoricalDockedDocOrderInIDs, false);

            bool bDone = false;
            // A ParentTabSheetID of -1 means the document was not a page. Otherwise it tries to
            // rejoin its sheet, and bDone stays false if that fails.
            if (ParentTabSheetID != -1)
                bDone = LoadSettingsAsTabPage();

            // The regular layout is applied only when tab restore did not happen and the style is
            // regular. LoadSettingsAsTabPage switches the style to regular when its sheet ends up
            // empty, which lets this branch run.
            if (!bDone && FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR == DocumentStyle )
                LoadSettingsAsRegularDocument();           

            return true;
        }  
        
        /// <summary>
        /// Detaches the document from any parent tab sheet. If it is undocked, it also restores the
        /// floating rectangle from the undocked location and the undocked width and height.
        /// </summary>
        protected void LoadSettingsAsRegularDocument()
        {
            FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
            if (null != parentSheet)
                parentSheet.RemovePage(this);

            if (!IsDocked())
            {
                SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X,
                                    DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                                    UndockedWidth, UndockedHeight));
            }              
        }
        /// <summary>
        /// Rebuilds the parent tab sheet from the stored DocTSSettings child list and inserts this
        /// document where it stood among its siblings. Returns false in these cases: the parent
        /// record is missing or is not a tab-sheet record, the record lists no children, the sheet
        /// ends up empty, or this ID is absent from the list and no earlier sibling is in the
        /// sheet.
        /// </summary>
        protected bool LoadSettingsAsTabPage()
        {
            DocSettings docSettings = null;

            if (false == TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref docSettings))
                return false;

            // A parent record of any other settings type cannot describe a sheet's children, so
            // tab restore is abandoned.
            if (!(docSettings is DocTSSettings))
                return false;

            DocTSSettings parentTSDocSettings = docSettings as DocTSSettings;

            long[] childrenIDs = parentTSDocSettings.CIDs;

            if (null != childrenIDs)
            {
                FlexDocumentTabSheet tabSheetDoc = null;

                FlexDocument parentDoc = TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                // When no live tab sheet with the stored ID exists, a temporary
                // FlexDocumentTabSheet carrying that ID is created so the siblings have somewhere
                // to go.
                if (null == parentDoc || !(parentDoc is FlexDocumentTabSheet))
                {
                    tabSheetDoc = new FlexDocumentTabSheet();
                    tabSheetDoc.Temporary = true; // 06/18/2011. Set Temporary to true. So when LoadSettings on end is called, the sheet will be removed from framework
                    tabSheetDoc.ID = ParentTabSheetID;
                }
                else
                {
                    if (!(parentDoc is FlexDocumentTabSheet))
                        return false;

                    tabSheetDoc = (FlexDocumentTabSheet)parentDoc;
                }

                /*
                 * Add Page by following the saved order of history in docking manager
                 */
                // Add those which are window closed or docked but not showed in UI
                FlexDocument childDoc;
                // First pass: in stored order, add each listed sibling that exists in the manager
                // and is not already in a sheet. This document is skipped here and placed by
                // position further down.
                foreach (long childID in childrenIDs)
                {
                    childDoc = TallaTorDockingManager.GetDocumentByID(childID);
                    if (null == TallaTorDockingManager.GetParentDocumentTabSheet(childDoc) &&
                        childDoc != this && null != childDoc) // 06/12/2011. Rearrangement Bug: Check If Child Doc is self. To avoid it being added earlier than expeted before tabSheetDoc is created
                        tabSheetDoc.AddPage(childDoc, true, true, false);
                }

                // Add those which are showed in UI. Most of time these docked or opened pages are already in order. 
                // Do this in last run just in case new open page is not added to the framework as part of order list 
                int nDocs = TallaTorDockingManager.GetDocumentsCount();
                // Second pass: sweep every managed document and add those whose ParentTabSheetID
                // matches, leaving out this document and any tab sheet.
                for (int n = 0; n < nDocs; ++n)
                {
                    parentDoc = TallaTorDockingManager.GetDocument(n);
                    if (parentDoc.ParentTabSheetID == ParentTabSheetID && parentDoc.ID != ID &&
                        parentDoc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET) // 06/12/2011. Rearrangement Bug: Check If Child Doc is self. To avoid it being added earlier than expeted before tabSheetDoc is created
                        tabSheetDoc.AddPage(parentDoc, true, true, false);
                }

                // An empty sheet means no sibling could be restored. This document becomes
                // regular, and the sheet is either closed without animation (if temporary) or
                // flagged Discarded.
                if (0 == tabSheetDoc.TabCount)
                {
                    DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;
                    
                    if (tabSheetDoc.Temporary)
                    {
                        tabSheetDoc.NoAnimate = true;
                        tabSheetDoc.Close(false);
                        tabSheetDoc.NoAnimate = false;
                        tabSheetDoc = null;
                    }
                    else
                    {
                        tabSheetDoc.Discarded = true;
                    }

                    return false;
                }

                int nCHsCount = childrenIDs.Length;

                // nThis is this document's position in the stored child order, or -1 if its ID is
                // not listed.
                int nThis = -1;
                for (int n = 0; n < nCHsCount; ++n)
                {
                    if (ID == childrenIDs[n])
                    {
                        nThis = n;
                        break;
                    }
                }

                int nTabInserted = -1;
                // Walks back from the preceding sibling to the nearest one already in the sheet
                // and inserts right after it. Example: children [5, 8, 12] with this ID 12. If 8
                // sits at overall index 1, this goes to index 2. If 8 is absent but 5 is at 0, it
                // goes to 1.
                for (int i = nThis - 1; i >= 0; --i)
                {
                    long ID = childrenIDs[i];
                    nTabInserted = tabSheetDoc.GetOverAllPageIndex(ID);

                    if (-1 != nTabInserted)
                    {
                        tabSheetDoc.InsertPage(nTabInserted + 1, this, true, true, false);
                        break;
                    }
                }
                // No earlier sibling is in the sheet, so the document goes to the front. This
                // happens only when its own ID was found in the list.
                if (-1 == nTabInserted)
                {
                    if (nThis == -1)
                        return false;

                    tabSheetDoc.InsertPage(0, this, true, true, false);   // 05/02/2011. Earlier it is 1 and I don't know why
                }

                // 03/14/2011. When the document is created at LoadWindowSettings_2ndPhase stage, the whole frame work has not been laid out yet
                // automatically show the page
                tabSheetDoc.NoAnimate = true;
                // The sheet is shown with NoAnimate set and cleared right after, so later shows
                // animate again.
                tabSheetDoc.ShowDocument();
                tabSheetDoc.NoAnimate = false;
        
                // Set the historic AT in case overshoot 
                DocTSSettings pSettings = (DocTSSettings)tabSheetDoc.DocumentSettings;
                if (
                    null != pSettings &&
                    -1 != pSettings.SIndex && 
                    -1 == tabSheetDoc.SelectedIndex)
                    tabSheetDoc.SetSelectedIndex(pSettings.SIndex, false);

                return true;
            }// if(childrenIDs)

            // Reached when the stored tab-sheet record lists no children.
            return false;
        }

        /*
         *  lsDocOrderInIDs contains IDs for both page and docked document. So when add it, first check if its page in a tabSheet is showed up in
            UI. If showed up, its preceeding item will be use as anchor ( if no preceeding, use the parent tab sheet as anchor). So this page will be inserted
            after anchor by using Docking Manager's InserDocument.
            If not found in UI, the tablist will be check to find the the tab sheet which contains this page. The preceeding item of this one in tablist will be
            used as anchor. In case tab sheet doesn't have a parent in UI too, we call AddDocument (m_lsdocs._Add using delegate in docking manager) to append 
            this frame to m_lsdocs. 
            For case nAnchorAT == -1 but bFound is true, we call InserDocument( 0 ...) to insert it to m_lsdocs. This is for case parent tab page is found but it 
            doesn't found anchor (because this page is the first child and its parent doesn't have a parent in UI ). 
         * */
        protected void InsertIntoListBasedonLastRunOrder(long[] lsDocOrderInIDs, bool bUpdateSettings)
        {
            // The document is taken out of the manager's list first, so the insert below places it
            // once, at its historical position.
            TallaTorDockingManager.RemoveDocument(this, bUpdateSettings);

            bool bFound = false;
            if (null != lsDocOrderInIDs)
            {
                int nDocsCount = lsDocOrderInIDs.Length;

                int nThis = -1;
                // Finds this document's slot in the historical order. bFound records that it was
                // listed.
                for (int n = 0; n < nDocsCount; ++n)
                {
                    if (ID == lsDocOrderInIDs[n])
                    {
                        nThis = n;
                        bFound = true;
                        break;
                    }
                }

                /* 05/06/2011 This is a design flaw. If nThis is -1, this document is a child of an existing document tab sheet but is 
                 * not opened. However, its sibling documents, either page or tab sheet, may exist in the tab sheet, which in turn
                 * are in DocumentManager's m_lsDocs. If these sibling documents indices are > document tab sheet's index, thie child document 
                 * will be inserted after sibling documents. This results it to be after document tab sheet instead of in it.
                 * Therefore, we have to look through its sibling documents.              
                 */
                if(-1==nThis && FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET == DocumentStyle)
                {
                    DocTSSettings docSettings = (DocTSSettings)DocumentSettings;
                    if (null != docSettings)
                    {
                        bUpdateSettings = true; // 05/10/2011

                        // Children are checked in their stored order, and the first child found in
                        // the order list decides the slot.
                        foreach (long childID in docSettings.CIDs)
                        {
                            for (int n = 0; n < nDocsCount; ++n)
                            {
                                if (childID == lsDocOrderInIDs[n])
                                {
                                    nThis = n;
                                    bFound = true;
                                    break;
                                }
                            }
                            if (-1 != nThis) // 05/02/2011. nThis may == -1 when 0 == ID (means it is at its initial state when a page is dragged out of the tabsheet )
                                break;
                        }
                    }
                }

                int anchorTabIndex = -1;

                // Walks back from the matched slot to the nearest earlier entry that is a live,
                // non-page document in the manager's list, and inserts right after it. Example:
                // order [3, 7, 9] with this at 9. If 7 is a tab page and 3 is regular at manager
                // index 4, the document goes to index 5.
                for (int n = nThis - 1; n >= 0; --n)
                {
                    long ID = lsDocOrderInIDs[n];
                    FlexDocument  doc = TallaTorDockingManager.GetDocumentByID(ID);
                    if( null != doc &&
                        FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE != doc.DocumentStyle)
                    {
                        anchorTabIndex = TallaTorDockingManager.GetDocumentIndexByID(ID);
                        if (-1 != anchorTabIndex)
                        {
                            TallaTorDockingManager.InsertDocument(anchorTabIndex + 1, this, bUpdateSettings);
                            break;
                        }
                    }
                }

                // No anchor was found. A document (or child) that was listed goes to the front of
                // the manager's list; an unlisted one is appended.
                if (anchorTabIndex == -1)
                {
                    if (bFound) // 05/02/2011. This is the case when the list contains this document but we can't find the anchor tabs.
                    {
                        TallaTorDockingManager.InsertDocument(0, this, bUpdateSettings);
                        return;
                    }                       

                    TallaTorDockingManager.AddDocument(this, bUpdateSettings);
                }
            }
        }
        /// <summary>
        /// Adds each element that is not already a child, so duplicates in the list are ignored.
        /// When the panel is ready for arrange, it then measures and arranges its contents at once.
        /// </summary>
        internal void AddChildren(List<UIElement> lsExternalChildren)
        {
            foreach (UIElement child in lsExternalChildren)
            {
                if (false == Children.Contains(child))
                    Children.Add(child);
            }

            // Manually trigger a layout update.
            if(TallaTorUtil.IsReadyForArrange(this))
            {
                MeasureContents();
                ArrangeContents();
            }
        }
        /// <summary>
        /// Removes every child except the caption panel. Iterating from the end keeps the indices
        /// still to be visited valid as elements are removed.
        /// </summary>
        internal virtual void RemoveExternalChildren()
        {
            int nCount = Children.Count;

            for (int n = nCount - 1; n >= 0; --n)
            {
                UIElement child = Children[n];
                if (null != child &&
                    child != m_CaptionPanel) // 03/05/2011: ShaderPanel is no longer a child of FlexDocument, it is child of FlexDockPanel
                    Children.Remove(child);
            }
        }
        /// <summary>
        /// Creates a record only when the settings store has none for this ID and none is attached.
        /// The new record is registered, filled by a forced SaveSettings, and then flagged as not
        /// loaded.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if (DesignMode)
                return;

            if (false == TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref m_DocumentSettings) &&
                null == DocumentSettings)
            {
                DocumentSettings = new DocSettings();
                TallaTorDockingManager.MDIParent.Settings.AddDocSetting(ref m_DocumentSettings);
                SaveSettings(true);
                DocumentSettings.Loaded = false;

                // Gives the new record the IDs of the virtual tool strips this document currently
                // holds.
                UpdateHistoricalVirtualToolStripsID();
            }
        }

        /// <summary>
        /// Turns a tab page into a floating regular document at the start of a drag. The previous
        /// dock is kept, the dock is cleared and the state set to Normal, and the same values are
        /// mirrored into the record. The document is then reparented to the MDI parent, made
        /// visible, and given mouse capture.
        /// </summary>
        internal void DragOutFromSheet()
        {
            DraggingOutSheet = true;

            // HitResult is set to the caption hit-test value.
            HitResult = HitTestValues.HTCAPTION;

            // The backing fields are written directly, not through the FlexDock and DocumentState
            // properties.
            m_nPreviousFlexDock = m_nFlexDock;

            m_nFlexDock = FLEX_DOCKING_ALIGN.NONE; 
            m_nDocumentState = WindowState.Normal;
            DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;
            if (null != m_DocumentSettings)
            {
                m_DocumentSettings.Dock = m_nFlexDock;
                m_DocumentSettings.DocumentState = m_nDocumentState;
                m_DocumentSettings.Style = DocumentStyle;
            }

            TallaTorDockingManager.MDIParent.AddChild(this);

            if (Visibility != Visibility.Visible)
                Visibility = Visibility.Visible;

            // Mouse capture is taken only if the document does not already hold it.
            if (!IsMouseCaptured)
                CaptureMouse();
        }

        protected bool TryInsertIntoSheet(FlexDocumentTabSheet hitSheet)
        {
            // Asks the sheet which tab index a drop would land on. A hit records that page's tab
            // in HitDocTab; a miss clears HitDocTab.
            int j = hitSheet.HitTestInsertedTabIndex();
            if (-1 != j)
            {
                FlexDocument pDocument = hitSheet.GetPage(j);
                TallaTorDockingManager.HitDocTab = pDocument.Tab;
                return true; // 10/25/2010. Stop it here to tell WindowPosChanged don't change Z-order 
            }
            TallaTorDockingManager.HitDocTab = null;
            return false;

        }

        protected void RefreshCaptionButtons()
        {
            if (null == m_CaptionPanel)
                return;

            m_CaptionPanel.RefreshCaptionButtons();
        }

        // ReorderZIndex is to reorder Z-index of children in FlexDocument so that its external children, 
        // ShaferPanel and Content won't obscure on top of caption panel
        private void ReorderZIndex()
        {
            // Assigns z-indices in three passes over Children. Example with two external children:
            // the first pass gives them 0 and 1; the shader panel, border and client-area border
            // get 2, 3 and 4; the second pass numbers every other non-caption child from 5 in
            // Children order; the caption panel gets the last index.
            int nCount =Children.Count;

            int nZIndex = 0;

            for (int n = 0; n < nCount; ++n)
            {
                UIElement child = Children[n];
                if (null != child &&
                    child != Content &&// Content is the first child, always set z-index to 0 and other children to 1
                    IsExternalChild(child))
                {
                    SetZIndex(child, nZIndex);
                    ++nZIndex;
                }
            }

            /* Outer Added children: first layer */
            SetZIndex(m_ShaderPanel, nZIndex++);
            // The shader panel, border and client-area border always take the next three indices,
            // in that order, between the two passes.
            SetZIndex(m_Border, nZIndex++);
            SetZIndex(m_ClientAreaBorder, nZIndex++);

            /* Inner Added children: second layer */
            for (int n = 0; n < nCount; ++n)
            {
                UIElement child = Children[n];
                if (null != child &&
                    child != m_Border && // DocumentFrame's child: client area's border 
                    child != m_ShaderPanel && // DocumentFrame's child: MDIDocumentArea's client area's shader
                    child != m_ClientAreaBorder &&
                    child != CaptionPanel ) // Caption Panel is the last one
                {
                    // include child window 
                    SetZIndex(child, nZIndex);
                    ++nZIndex;
                }
            }

            /* Caption Panel: last layer */           
            for (int n = 0; n < nCount; ++n)
            {
                UIElement child = Children[n];
                if (null != child &&
                    child == CaptionPanel)
                {
                    SetZIndex(child, nZIndex);
                    ++nZIndex;
                }
            }
        }

        /// <summary>
        /// Before the first layout, a bar is skipped in two cases: its virtual strip settings are
        /// loaded and owned by another document (PID differs), or it has no strip settings and its
        /// own toolbar settings are already loaded. After the first layout every bar is placed.
        /// </summary>
        internal void AddToolBar(FlexToolBar bar)
        {
            if (!FirstLayoutDone)
            {
                VTSSettings settings_toolstrip = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(bar.ID, ref settings_toolstrip) &&
                    settings_toolstrip.Loaded &&
                    settings_toolstrip.PID != ID)
                {
                    return;
                }
                else if (null == settings_toolstrip)
                {
                    TSSettings settings_toolbar = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(bar.ID, ref settings_toolbar) &&
                        settings_toolbar.Loaded)
                    {
                        return;
                    }
                }
            }

            // Routes by the bar's dock side. TOP and any value other than LEFT, RIGHT or BOTTOM go
            // to the caption panel.
            switch (bar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT: m_LeftPanel.AddToolBar(bar, false); break;
                case FLEX_DOCKING_ALIGN.RIGHT: m_RightPanel.AddToolBar(bar, false); break;
                case FLEX_DOCKING_ALIGN.BOTTOM: m_BottomPanel.AddToolBar(bar, false); break;
                default: /* m_pCaptionPanel */m_CaptionPanel.AddToolBar(bar, false); break;
            }

            // When this document is the selected page of a tab sheet, the sheet takes its
            // accessories again so the change shows in the sheet.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.AddAccessoriesFrom(this);
                }
            }

            // Refreshes the recorded virtual tool strip IDs after the bar was placed.
            UpdateHistoricalVirtualToolStripsID();

            // Only a docked bar triggers a Refresh of the document.
            if (bar.IsDocked())
                Refresh();
        }
        internal void InsertToolBar(FlexToolBar toolbar, int nBand, int nBandIndex)
        {
            // Passes -1 as the virtual strip ID, then follows the same skip rule and routing as
            // the longer overload.
            InsertToolBar(toolbar,-1, nBand, nBandIndex);
        }
        /// <summary>
        /// Same rule as AddToolBar for skipping bars before the first layout. The bar is then
        /// inserted at the given band and band index in the panel matching its dock side, without a
        /// Refresh.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, long lVirtualID, int nBand, int nBandIndex)
        {
            if (!FirstLayoutDone)
            {
                VTSSettings settings_toolstrip = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref settings_toolstrip) &&
                    settings_toolstrip.Loaded &&
                    settings_toolstrip.PID != ID)
                {
                    return;
                }
                else if (null == settings_toolstrip)
                {
                    TSSettings settings_toolbar = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref settings_toolbar) &&
                        settings_toolbar.Loaded)
                    {
                        return;
                    }
                }
            }

            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT: m_LeftPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex); break;
                case FLEX_DOCKING_ALIGN.RIGHT: m_RightPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex); break;
                case FLEX_DOCKING_ALIGN.BOTTOM: m_BottomPanel.InsertToolBar(toolbar,lVirtualID, nBand, nBandIndex); break;
                default: /* m_pCaptionPanel */ m_CaptionPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex); break;
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.AddAccessoriesFrom(this);
                }
            }

            UpdateHistoricalVirtualToolStripsID();
        }
        /// <summary>
        /// Same skip rule, but the bar is placed relative to the given virtual strip at the
        /// position nInsertPos names, not by band.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, ToolBarInsertPos nInsertPos, VirtualToolStrip virtualToolStrip, int nBandIndex)
        {
            if (!FirstLayoutDone)
            {
                VTSSettings settings_toolstrip = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref settings_toolstrip) &&
                    settings_toolstrip.Loaded &&
                    settings_toolstrip.PID != ID)
                {
                    return;
                }
                else if (null == settings_toolstrip)
                {
                    TSSettings settings_toolbar = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref settings_toolbar) &&
                        settings_toolbar.Loaded)
                    {
                        return;
                    }
                }
            }

            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT: m_LeftPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex); break;
                case FLEX_DOCKING_ALIGN.RIGHT: m_RightPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex); break;
                case FLEX_DOCKING_ALIGN.BOTTOM: m_BottomPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex); break;
                default: /* m_pCaptionPanel */ m_CaptionPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex); break;
            }

            if(DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if(null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.AddAccessoriesFrom(this);
                }
            }

            UpdateHistoricalVirtualToolStripsID();
        }
        /// <summary>
        /// Each of the four panels is asked to remove the bar, so the caller need not know which
        /// panel holds it. The document is then refreshed.
        /// </summary>
        public virtual void RemoveToolBar(FlexToolBar bar)
        {
            m_LeftPanel.RemoveToolBar(bar);
            m_RightPanel.RemoveToolBar(bar);
            m_CaptionPanel.RemoveToolBar(bar);
            m_BottomPanel.RemoveToolBar(bar);

            Refresh();
        }
        /// <summary>
        /// Clears the toolbars from all four panels without a Refresh.
        /// </summary>
        internal void RemoveAllToolBar()
        {
            m_LeftPanel.RemoveAllToolBars();
            m_RightPanel.RemoveAllToolBars();
            m_CaptionPanel.RemoveAllToolBars();
            m_BottomPanel.RemoveAllToolBars();
        }
        /// <summary>
        /// Adds the strip to the panel for its dock side. A dock value outside the four sides adds
        /// it to no panel, but the tab-sheet mirror below still runs.
        /// </summary>
        internal void AddVirtualToolStrip(VirtualToolStrip virtualToolStrip)
        {
            if (null == virtualToolStrip)
                return;

            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    m_CaptionPanel.AddVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_BottomPanel.AddVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                    m_LeftPanel.AddVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_RightPanel.AddVirtualToolStrip(virtualToolStrip);
                    break;
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.AddVirtualToolStrip(virtualToolStrip);
                }
            }            
        }
        /// <summary>
        /// Same routing as AddVirtualToolStrip, but the strip is inserted at nIndex in its panel.
        /// </summary>
        internal void InsertVirtualToolStrip(int nIndex, VirtualToolStrip virtualToolStrip)
        {
            if (null == virtualToolStrip)
                return;

            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    m_CaptionPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_BottomPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                    m_LeftPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_RightPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                    break;
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.AddVirtualToolStrip(virtualToolStrip);
                }
            }
        }
        /// <summary>
        /// Removes the strip from the panel for its dock side and, when this is the selected page
        /// of a tab sheet, from the sheet too.
        /// </summary>
        internal void RemoveVirtualToolStrip(VirtualToolStrip virtualToolStrip)
        {
            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    m_LeftPanel.RemoveVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_RightPanel.RemoveVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    m_CaptionPanel.RemoveVirtualToolStrip(virtualToolStrip);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_BottomPanel.RemoveVirtualToolStrip(virtualToolStrip);
                    break;
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet parentSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (null != parentSheet &&
                    parentSheet.SelectedTab == this)
                {
                    parentSheet.RemoveVirtualToolStrip(virtualToolStrip);
                }
            }
        }

        /// <summary>
        /// Points the strip's parent at the panel for its current dock side. It does not add the
        /// strip to that panel's list.
        /// </summary>
        internal void UpdateVirtualToolStrip(VirtualToolStrip virtualToolStrip)
        {
            if (null == virtualToolStrip)
                return;

            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    virtualToolStrip.SetParent(m_CaptionPanel,virtualToolStrip.Dock);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    virtualToolStrip.SetParent(m_BottomPanel, virtualToolStrip.Dock);
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                    virtualToolStrip.SetParent(m_LeftPanel, virtualToolStrip.Dock);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    virtualToolStrip.SetParent(m_RightPanel, virtualToolStrip.Dock);
                    break;
            }
        }


        /// <summary>
        /// Menu and ribbon state live in the caption panel, so these saves run only when it exists.
        /// </summary>
        internal void SaveMenuSettings()
        {
            if (null != m_CaptionPanel)
                m_CaptionPanel.SaveMenuSettings();
        }
        internal void SaveRibbonMenuSettings()
        {
            if (null != m_CaptionPanel)
                m_CaptionPanel.SaveRibbonMenuSettings();
        }
        /// <summary>
        /// Each existing panel saves its own toolbars, and only once a settings record is present.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            if (null == DocumentSettings)
                return;

            if (null != m_LeftPanel)
                m_LeftPanel.SaveToolBarsSettings();
            if (null != m_RightPanel)
                m_RightPanel.SaveToolBarsSettings();
            if (null != m_CaptionPanel)
                m_CaptionPanel.SaveToolBarsSettings();
            if (null != m_BottomPanel)
                m_BottomPanel.SaveToolBarsSettings();
        }

        /// <summary>
        /// For each side's historical ID list, reuses the manager's strip with that ID (re-parented
        /// to this document's panel) or creates a new one. It then inserts the strip at the index
        /// GetPreviousVirtualToolStripIndex reports. Load calls this only after LoadSettings
        /// succeeded, so DocumentSettings is set.
        /// </summary>
        protected void LoadVirtualToolStrips()
        {
            VirtualToolStrip tempToolStrip;
            int historicalIndex;

            // Caption
            foreach (long temp_ID in DocumentSettings.HistVIDs_T)
            {
                tempToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(temp_ID);
                if (null == tempToolStrip)
                {
                    tempToolStrip = new VirtualToolStrip(CaptionPanel, FLEX_DOCKING_ALIGN.TOP);
                    tempToolStrip.ID = temp_ID;
                }
                else
                {
                    tempToolStrip.SetParent(CaptionPanel, FLEX_DOCKING_ALIGN.TOP);
                }
                // The historical index comes from the docking manager by strip ID, so each strip
                // returns to its earlier slot in the panel.
                historicalIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(temp_ID);
                InsertVirtualToolStrip(historicalIndex, tempToolStrip);

            }
            // Bottom
            foreach (long temp_ID in DocumentSettings.HistVIDs_B)
            {
                tempToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(temp_ID);
                if (null == tempToolStrip)
                {
                    tempToolStrip = new VirtualToolStrip(BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM);
                    tempToolStrip.ID = temp_ID;
                }
                else
                {
                    tempToolStrip.SetParent(BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM);
                }

                historicalIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(temp_ID);
                InsertVirtualToolStrip(historicalIndex, tempToolStrip);
            }

            // Left
            foreach (long temp_ID in DocumentSettings.HistVIDs_L)
            {
                tempToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(temp_ID);
                if (null == tempToolStrip)
                {
                    tempToolStrip = new VirtualToolStrip(LeftPanel, FLEX_DOCKING_ALIGN.LEFT);
                    tempToolStrip.ID = temp_ID;
                }
                else
                {
                    tempToolStrip.SetParent(LeftPanel, FLEX_DOCKING_ALIGN.LEFT);
                }

                historicalIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(temp_ID);
                InsertVirtualToolStrip(historicalIndex, tempToolStrip);
            }

            // Right
            foreach (long temp_ID in DocumentSettings.HistVIDs_R)
            {
                tempToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(temp_ID);
                if (null == tempToolStrip)
                {
                    tempToolStrip = new VirtualToolStrip(RightPanel, FLEX_DOCKING_ALIGN.RIGHT);
                    tempToolStrip.ID = temp_ID;
                }
                else
                {
                    tempToolStrip.SetParent(RightPanel, FLEX_DOCKING_ALIGN.RIGHT);
                }

                historicalIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(temp_ID);
                InsertVirtualToolStrip(historicalIndex, tempToolStrip);
            }
        }


        /// <summary>
        /// Records the current mouse position as the baseline, then starts a System.Threading.Timer
        /// that fires every nPeriod milliseconds, first after nPeriod. An existing timer is
        /// rescheduled instead of replaced.
        /// </summary>
        private void CreateMouseHoverTimer(int nPeriod)
        {
            m_ptPreviousMousePos = Mouse.GetPosition(this);

            if (null != m_MouseHoverTimer)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }

            System.Threading.TimerCallback callBack = new TimerCallback(this.MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new System.Threading.Timer(callBack);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }
        /// <summary>
        /// Change(-1, -1) is Timeout.Infinite for both due time and period, which stops further
        /// ticks before Dispose. Clearing the field lets a pending tick see that the timer is gone.
        /// </summary>
        private void DestroyMouseHoverTimer()
        {
            if (null == m_MouseHoverTimer)
                return;

            m_MouseHoverTimer.Change(-1, -1);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the hover check is posted to the MDI parent's
        /// dispatcher at Send priority. A tick arriving after DestroyMouseHoverTimer finds the
        /// field null and does nothing.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (null == m_MouseHoverTimer)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(
                    () =>
                    {
                        DetectMouseHover(this);
                    }
                ));
        }
        static internal void DetectMouseHover(FlexDocument doc)
        {
            doc.DetectMouseHover();
        }
        /// <summary>
        /// Hover means the mouse did not move between two consecutive ticks. Example with a 500 ms
        /// period: equal positions at 1000 ms and 1500 ms count as hover. The baseline is updated
        /// on every tick.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point ptMousePos = Mouse.GetPosition(this);
            if (m_ptPreviousMousePos == ptMousePos)
            {
                MouseHover();
            }
            m_ptPreviousMousePos = ptMousePos;
        }        
        /// <summary>
        /// The timer is destroyed first, so one hover yields at most one tool tip. No tool tip
        /// shows when the document has no parent, no caption button was hit, or the left button is
        /// held.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();

            if (null == Parent)
                return;

            if (CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE != LastHitButtonID &&
                Mouse.LeftButton != MouseButtonState.Pressed)
            {
                PopupToolTip();
            }
        }

        /// <summary>
        /// A null text hides the tool tip. It is shown again at the mouse position in MDI-frame
        /// coordinates when the text changed or the tool tip is detached. Otherwise StopHiding
        /// keeps the current one visible.
        /// </summary>
        protected void PopupToolTip()
        {
            string tooltip = GetButtonToolTipText(LastHitButtonID);
            if (null == tooltip)
            {
                ToolTipControl.Hide();
                return;
            }   

            if (ToolTipControl.ToolTipText != tooltip ||
                null == ToolTipControl.Parent)
            {
                Point ptPosAtToolTip = TallaTorUtil.GetMousePosAtMDIFrame();
                ToolTipControl.Show(tooltip, ptPosAtToolTip);
            }
            else
            {
                ToolTipControl.StopHiding();
            }

        }

        /// <summary>
        /// Stops the button animations of each panel that exists and is attached to a parent.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            if (null != CaptionPanel &&
                 null != CaptionPanel.Parent)
                CaptionPanel.StopAllButtonAnimation();
            if (null != LeftPanel &&
                null != LeftPanel.Parent)
                LeftPanel.StopAllButtonAnimation();
            if (null != RightPanel&&
                null != RightPanel.Parent)
                RightPanel.StopAllButtonAnimation();
            if (null != BottomPanel && 
                null != BottomPanel.Parent)
                BottomPanel.StopAllButtonAnimation();
        }

        /// <summary>
        /// A static coerce callback cannot reach instance state, so it forwards to the document's
        /// OnCoerceContent. For other sender types the value passes through unchanged.
        /// </summary>
        private static object CoerceContent(DependencyObject sender, object value)
        {
            if (!(sender is FlexDocument))
                return value;

            FlexDocument doc = sender as FlexDocument;
            return doc.OnCoerceContent(sender, value);
        }
    }
}
