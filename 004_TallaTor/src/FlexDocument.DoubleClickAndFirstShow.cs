/*
 * Handles two document transitions for the docking panel. The first is a caption double-click,
 * which sends a document back to where it was before: its former tab sheet, its former dock side,
 * or its former floating spot. The second is the first layout and show of a newly loaded document.
 * Both follow the same pattern: on the UI thread they compute a target rectangle in MDI-frame
 * coordinates, hide the document, start m_AnimateDoc from a start rectangle to that target, and in
 * full-view mode pan the MDI client area. They then reset Event and start a worker thread, which
 * waits on m_AnimateDoc.Event, removes itself from m_lsThreads under m_LockRemoveThread, and posts
 * the final step (DoubleClickDocument or DoFirstShow) to the dispatcher; that step commits the
 * layout and sets Event. Mouse-up, mouse-leave and Destroy handle button release, hover reset and
 * teardown of persisted settings and registrations.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Linq;

using TallaTor.MathUtil;
using Microsoft.Windows.Design;

namespace TallaTor
{
    public partial class FlexDocument : Panel
    {
        /// <summary>
        /// Returns true when the double-click is consumed, either by a side toolbar panel or by
        /// starting an animated restore. Returns false when there is nothing to restore, when the
        /// click was not on the caption, or when the restore was done at once because the target
        /// bounds came out empty.
        /// </summary>
        internal Boolean OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The mouse position is read once so that all four toolbar hit tests use the same
            // point.
            Point mousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            // A panel must both exist and be attached (Parent not null) before it is hit-tested.
            // Panels are tried in the order bottom, caption, left, right, and the first one hit
            // handles the click and ends the search.
            if (BottomPanel != null &&
                BottomPanel.Parent != null &&
                BottomPanel.HitTestToolBar(mousePosAtMDIFrame))
            {
                BottomPanel.OnMouseDoubleClick(e);
                return true;
            }
            if (CaptionPanel != null &&
                CaptionPanel.Parent != null &&
                CaptionPanel.HitTestToolBar(mousePosAtMDIFrame))
            {
                CaptionPanel.OnMouseDoubleClick(e);
                return true;
            }
            if (LeftPanel != null &&
                LeftPanel.Parent != null &&
                LeftPanel.HitTestToolBar(mousePosAtMDIFrame))
            {
                LeftPanel.OnMouseDoubleClick(e);
                return true;
            }
            if (RightPanel != null &&
                RightPanel.Parent != null &&
                RightPanel.HitTestToolBar(mousePosAtMDIFrame))
            {
                RightPanel.OnMouseDoubleClick(e);
                return true;
            }

            // Both history values come from the docking manager. A parent ID of -1 means no former
            // tab sheet is recorded.
            long lPreviousParentTabSheetID = TallaTorDockingManager.GetHistoricalDocSheetParentID(this);
            int nPreviousSheetPageIndex = TallaTorDockingManager.GetPreviousDocSheetPageIndex(this);
            // With neither a previous dock side nor a previous tab sheet there is nowhere to go
            // back to, so the click is left unhandled.
            if (PreviousFlexDock == FLEX_DOCKING_ALIGN.UNDEFINED &&
                lPreviousParentTabSheetID == -1)
                return false;

            // Only a double-click on the caption or a caption button (HitResult set by earlier hit
            // testing) restores. OnMouseLeave resets HitResult to HTNOWHERE, so a click after
            // leaving fails here.
            if (HitResult != HitTestValues.HTCAPTION &&
                HitResult != HitTestValues.HTCAPTIONBUTTON)
                return false;
            
            // ToArray takes a snapshot of the historical docked order. The same array is used for
            // the insertion below, for the animation lists and for the worker thread, so all of
            // them agree on one order even if the settings change meanwhile.
            long[] lsHistDockedDocOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs.
                Select(x => x).ToArray();

            // Caption button animations are stopped before the document itself starts moving.
            StopAllButtonAnimation();            

            // oBounds is the animation start. A zero-size Rect is not Rect.Empty, and every branch
            // below assigns oFinalBounds, so only a computed Rect.Empty reaches the synchronous
            // path further down.
            Rect oBounds = BoundsAtMDIFrame;
            Rect oFinalBounds = new Rect(0, 0, 0, 0);
            // Records whether a tab sheet destination was found; this later selects which
            // full-view panning branch runs.
            Boolean bDestinationExist = false;
            // A tab sheet is never put back into another tab sheet; only other documents with a
            // recorded parent ID look for a destination.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET &&
                lPreviousParentTabSheetID != -1)
            {
                FlexDocument oDestination = null;
                // First a live tab sheet with the old ID is tried. Failing that, another document
                // still carrying that previous parent ID is used, and DoubleClickDocument later
                // builds a new sheet around the two.
                FlexDocumentTabSheet oParentTabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(lPreviousParentTabSheetID);
                if (oParentTabSheet != null)
                {
                    oDestination = oParentTabSheet;
                }
                else
                {
                    FlexDocument oPrevParentTabSheet = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                    if (oPrevParentTabSheet != null)
                    {
                        oDestination = oPrevParentTabSheet;
                    }
                }
                if (oDestination != null)
                {
                    // A minimized destination means the target is a minimized bar: left from the
                    // next bar slot, top at the frame bottom, size from MinimizedDocumentBarSize.
                    // For example, slot left 120, frame bottom 600 and a bar of 160x24 give
                    // Rect(120, 600, 160, 24).
                    if (oDestination.DocumentState == WindowState.Minimized)
                    {
                        Rect oMinBarParentBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
                        Rect oMinBarStripBounds = TallaTorDockingManager.MDIParent.MDIFrame.GetNextMinimizedBarBoundsAtMDIFrame(oDestination.MinimizedBar);
                        oFinalBounds = new Rect(oMinBarStripBounds.Left, oMinBarParentBounds.Bottom,
                            SystemManager.FlexParameters.MinimizedDocumentBarSize.Width,
                            SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
                    }
                    else
                    {
                        // Otherwise the document animates onto the destination's current bounds.
                        oFinalBounds = oDestination.BoundsAtMDIFrame;
                    }
                    bDestinationExist = true;
                }
            }
            if (!bDestinationExist)
            {
                // The dock side is restored and the document is reinserted into the docked order
                // before the docked bounds are asked for, so the bounds reflect its restored side
                // and position.
                if (PreviousFlexDock != FLEX_DOCKING_ALIGN.UNDEFINED)
                {
                    FlexDock = PreviousFlexDock;

                    InsertIntoListBasedonLastRunOrder(lsHistDockedDocOrderByIDs, true);

                    oFinalBounds = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
                }
                else //undocked;
                {
                    // PreviousFlexDock is UNDEFINED here, so this assignment leaves the document
                    // undocked.
                    FlexDock = PreviousFlexDock;
                    // The snap origin takes both coordinates from the saved undocked location, so
                    // it equals that location.
                    Point ptDocLocInMDIDocArea = DocumentLocation_UnDockedAtMDIDocumentAreaCoord;
                    Point ptDocLocInMDIDocArea_SnapOrigin = new Point(ptDocLocInMDIDocArea.X,
                        DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y);
                    // The saved location is in document-area coordinates; it is carried through
                    // screen coordinates into MDI-frame coordinates so it matches oBounds.
                    Point ptDocLocInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                        ptDocLocInMDIDocArea_SnapOrigin);
                    Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                        ptDocLocInScreenCoord);
                    oFinalBounds = new Rect(ptDocLocInMDIFrame,
                        new Size(UndockedWidth, UndockedHeight));
                }
            }
            // With no usable target rectangle there is nothing to animate, so the restore is
            // committed at once and the method reports the click as unhandled.
            if (oFinalBounds.IsEmpty)
            {
                //Similiar code to that in ThreadProc;
                DoubleClickDocument(lPreviousParentTabSheetID,
                    nPreviousSheetPageIndex,
                    lsHistDockedDocOrderByIDs);
                
                return false;
            }

            // The visual part runs only with an animator and an initialized window source;
            // otherwise the method goes straight to starting the worker thread.
            if (m_AnimateDoc != null &&
                TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                // The shared VisualDocument is hidden at once, and the document itself is made
                // invisible so that only the animation is seen while it moves.
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }

                MakeInvisible();


                // These two lists tell the animation which other documents must shift: IDs after
                // this one in the snapshot order, and undocked documents to the right of a left
                // edge. That edge is the target left when the document is docked, otherwise the
                // start left.
                List<long> lsAllFollowupDocTobeArranged = TallaTorUtil.GetAllIDsRightAfter(ID, lsHistDockedDocOrderByIDs);

                List<long> lsAllLeftOverDocTobeArranged = IsDocked() ?
                    TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(oFinalBounds.Left) :
                    TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(oBounds.Left);  //Need to be rearranged;
                m_AnimateDoc.Animated(lsAllFollowupDocTobeArranged, lsAllLeftOverDocTobeArranged, oBounds, oFinalBounds, true);
                // In full view the client area is panned so the restored document ends up in
                // sight.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    //for existing ones;
                    if (bDestinationExist)
                    {
                        // The destination is looked up again the same way as above.
                        FlexDocument oDestination = null;
                        FlexDocumentTabSheet oParentTabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(lPreviousParentTabSheetID);
                        if (oParentTabSheet != null)
                        {
                            oDestination = oParentTabSheet;
                        }
                        else
                        {
                            FlexDocument oPrevParentTabSheet = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                            if (oPrevParentTabSheet != null)
                            {
                                oDestination = oPrevParentTabSheet;
                            }
                        }
                        // The client area is shifted so the target's right edge meets the frame's
                        // right edge. For example, frame width 1000 and target right 1300 give
                        // -300, a shift of 300 to the left.
                        if (oDestination.IsDocked())
                        {
                            Double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                            Double dTranslate = dWidth - oFinalBounds.Right;
                            TranslateMDIClientArea(dTranslate);
                        }
                    }
                    //for undocked doc;
                    else if (IsDocked())
                    {
                        // Same right-edge alignment for a document that was re-docked above. The
                        // document area width is then refreshed, and the following documents move
                        // left by the target width.
                        Double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                        Double dTranslate = dWidth - oFinalBounds.Right;
                        TranslateMDIClientArea(dTranslate);
                        TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();

                        TranslateBehindDocumentsToLeft(lsAllFollowupDocTobeArranged, -oFinalBounds.Width);
                    }
                    else
                    {
                        //for undocked doc;
                        //Try to adjust client area to maximum;
                        Double dMDIClientAreaOffset = -TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos;
                        Double dMDIClientAreaExtensionWidth = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();
                        Double dMDIFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                        Double dAdjustWidth = 0;
                        // The client area offset is clamped to the full-view extension minus the
                        // frame width. For example, MDIClientAreaPos -800 gives offset 800; with
                        // extension 1500 and frame 1000 the limit is 500, so it pans back by 300.
                        if (dMDIClientAreaOffset > dMDIClientAreaExtensionWidth - dMDIFrameWidth)
                        {
                            dAdjustWidth = dMDIClientAreaOffset - (dMDIClientAreaExtensionWidth - dMDIFrameWidth);
                            TallaTorDockingManager.MDIParent.MDIClientArea.Translate(-dAdjustWidth);
                        }
                        // The document width plus 3 is compared with the remaining scroll extent.
                        // If it does not fit, the shortfall is pushed into the animation source
                        // and the followers. For example, remaining 100 with width 200 gives -103,
                        // so the source shifts by 103 and the followers are adjusted by -103.
                        Double dDocWidth = oBounds.Width + 3;
                        Double dTranslate = TallaTorDockingManager.MDIParent.RemainingScrollExtent - dDocWidth;
                        if (dTranslate < 0)
                        {
                            m_AnimateDoc.ShiftSourceBounds(-dTranslate);
                            TallaTorDockingManager.AdjustTranslation(lsAllFollowupDocTobeArranged, dTranslate);

                        }
                        // The following documents then move by the document width, and the
                        // document area width is refreshed.
                        TranslateBehindDocumentsToLeft(lsAllFollowupDocTobeArranged, dDocWidth);
                        TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
                    }
                }

            }

            // Event is reset before the worker starts, so anything waiting on it blocks until
            // DoubleClickDocument sets it. The thread is added to m_lsThreads before Start so that
            // its own removal finds it. The values travel in PanelInfo because a parameterized
            // thread takes one object.
            Event.Reset();
            Thread thread = new Thread(new ParameterizedThreadStart(DoubleClickThreadProc));
            m_lsThreads.Add(thread);
            PanelInfo data = new PanelInfo();
            data.PreviousParentTabSheetID = lPreviousParentTabSheetID;
            data.PreviousSheetPageIndex = nPreviousSheetPageIndex;
            data.HistDockedObjectOrderByIDs = lsHistDockedDocOrderByIDs;
            thread.Start(data);

            return true;
        }
        /// <summary>
        /// Runs on the worker thread and does no UI work itself. It blocks until the animator's
        /// event is signaled, removes itself from m_lsThreads, then queues the restore on the
        /// dispatcher at Input priority.
        /// </summary>
        internal void DoubleClickThreadProc(Object data)
        {
            
            //Waiting for other document's previous animations to finish!!!
            PanelInfo pInfo = data as PanelInfo;
            long lPreviousParentTabSheetID = pInfo.PreviousParentTabSheetID;
            int nPreviousSheetPageIndex = pInfo.PreviousSheetPageIndex;
            long[] lsHistDockedDocOrderByIDs = pInfo.HistDockedObjectOrderByIDs;

            
            // The wait and the hand-off are marked as a critical region for the runtime host.
            Thread.BeginCriticalRegion();
            System.Threading.WaitHandle[] waitHandles = {
                                                            m_AnimateDoc.Event
                                                        };
            // With one handle, WaitAll simply waits until the animator's event is signaled.
            WaitHandle.WaitAll(waitHandles);
            Thread thread = Thread.CurrentThread;
            Boolean bLock = false;
            try
            {
                // The ref flag makes sure Monitor.Exit runs only if the lock was really taken,
                // even if an exception interrupts acquisition. m_lsThreads is shared with the UI
                // thread, which adds threads to it.
                Monitor.Enter(m_LockRemoveThread, ref bLock);
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }
            finally
            {
                if (bLock)
                {
                    Monitor.Exit(m_LockRemoveThread);
                }
            }

            // BeginInvoke returns at once; the restore runs later on the dispatcher thread, which
            // owns the UI elements it changes.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                DoubleClickDocument(this, lPreviousParentTabSheetID, nPreviousSheetPageIndex, lsHistDockedDocOrderByIDs);
            }));
            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static forwarder to the instance method, used from the dispatcher callback.
        /// </summary>
        internal static void DoubleClickDocument(FlexDocument doc, long lPreviousParentTabSheetID,
            int nPreviousSheetPageIndex, long[] lsHistDockedDocOrderByIDs)
        {
            doc.DoubleClickDocument(lPreviousParentTabSheetID, nPreviousSheetPageIndex, lsHistDockedDocOrderByIDs);
        }
        /// <summary>
        /// Commits a restore, after the animation or directly when the target was empty. It puts
        /// the document back into its old tab sheet or into a rebuilt one; otherwise it falls back
        /// to saved undocked bounds or the docked order. It finishes with a full layout and sets
        /// Event.
        /// </summary>
        internal void DoubleClickDocument(long lPreviousParentTabSheetID,
            int nPreviousSheetPageIndex, long[] lsHistDockedDocOrderByIDs)
        {
            Boolean bOldParentUsed = false;
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET &&
                lPreviousParentTabSheetID != -1)
            {
                FlexDocumentTabSheet oParentTabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(lPreviousParentTabSheetID);
                if (oParentTabSheet != null)
                {
                    // NoAnimate is raised only around the insert so that the sheet does not start
                    // a second animation; bOldParentUsed skips the fallback below.
                    oParentTabSheet.NoAnimate = true;
                    oParentTabSheet.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                    oParentTabSheet.NoAnimate = false;
                    bOldParentUsed = true;
                }
                else
                {
                    //Refresh Historical settings for it; used by multiple tabsheets;
                    FlexDocument oPrevParentTabSheet = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                    if (oPrevParentTabSheet != null)
                    {
                        // The rebuilt sheet reuses the old ID and loads its saved settings, takes
                        // the partner document as a page and saves. Only then is this document
                        // inserted at its old index, so both end up in one sheet under the old ID.
                        oParentTabSheet = new FlexDocumentTabSheet();
                        oParentTabSheet.NoAnimate = true;
                        oParentTabSheet.ID = lPreviousParentTabSheetID;
                        oParentTabSheet.LoadSettings(true);
                        oParentTabSheet.AddPage(oPrevParentTabSheet, true, true, true);
                        oParentTabSheet.SaveSettings(true);

                        //than;
                        oParentTabSheet.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                        oParentTabSheet.ShowDocument();
                        oParentTabSheet.NoAnimate = false;
                        bOldParentUsed = true;
                    }
                }
            }
            // Fallback: an undocked document gets its saved location and undocked size; a docked
            // one is reinserted using the snapshot order.
            if (!bOldParentUsed)
            {
                if (!IsDocked())
                {
                    SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X,
                        DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                        UndockedWidth,
                        UndockedHeight));
                }
                else
                {
                    InsertIntoListBasedonLastRunOrder(lsHistDockedDocOrderByIDs, true);                    
                }
            }

            // Mouse capture from the double-click is released, and all documents are laid out.
            // Event is set last so that waiters only continue once the final layout is done.
            this.ReleaseMouseCapture();
            TallaTorDockingManager.LayoutAllDocuments();          
            
            Event.Set();
        }
        /// <summary>
        /// Repaints the last-hit caption button if the button was held, leaves resize mode and
        /// marks both press positions invalid so a later move has no stale drag origin. It then
        /// ends a move or a resize; only when neither is active does the base handler run.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {            
            if (LeftButtonDown &&
                LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
            {
                m_CaptionPanel.InvalidateCaptionButton(LastHitButtonID);
            }
            ResizeMode = false;

            // default(Point) is turned into the invalid marker, and the chained assignment stores
            // the same point in both properties.
            Point ptInvalid = default(Point);
            MyUtil.SetPointToInvalid(ref ptInvalid);
            LeftButtonDownCursorPosAtMDIFrame =
                LeftButtonDownDocumentPosAtMDIFrame = ptInvalid;
            if (TallaTorDockingManager.MovingControl)
            {
                FinishMovingDocument();
                return;
            }
            if (TallaTorDockingManager.ResizingControl)
            {
                FinishResizingDocument();
                return;
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Stops the hover timer and clears the last hit button and hit result, so a later
        /// double-click is not taken as a caption hit.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            DestroyMouseHoverTimer();

            if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
            {
                LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            }
            HitResult = HitTestValues.HTNOWHERE;

            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Does nothing in design mode. Otherwise it marks the document as disposing, cleans up,
        /// and removes persisted data only when bRemove holds; registrations in the manager, the
        /// minimized list and the MDI parent are always removed.
        /// </summary>
        internal virtual void Destroy()
        {
            if (DesignMode)
            {
                return;
            }
            FlexDisposing = true;

            CleanUp();

            //Keep the layout for next launch!
            Boolean bRemove = !Temporary || !ResourcesManager.IsObjectLayoutPersistent(ID);
            //For TabSheet, don't remove its settings. May need for its childs;
            if (bRemove &&
                DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                // bRemove is false only for a temporary document whose layout the resources
                // manager keeps. For example, Temporary true with a persistent layout keeps
                // everything, while any non-temporary document is removed. Tab sheets keep their
                // settings either way, while other documents also drop their virtual toolstrip
                // settings.
                TallaTorDockingManager.RemoveDocumentSettingsByID(ID);

                List<VirtualToolStrip> ltToolStrips = new List<VirtualToolStrip>();
                GetVirtualToolStrips(ltToolStrips);
                foreach (VirtualToolStrip strip in ltToolStrips)
                {
                    TallaTorDockingManager.Settings.RemoveVirtualToolStripSettingByID(strip.ID);
                }
            }
            // A tab page drops its historical sheet-page record and its ID from the parent's child
            // list only when bRemove holds, but it always leaves its parent sheet.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                if (bRemove)
                {
                    TallaTorDockingManager.RemoveHistoricalDocSheetPageID(-1, ID);
                }
                FlexDocumentTabSheet oParentTabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (oParentTabSheet != null)
                {
                    if (bRemove)
                    {
                        DocTSSettings docSettings = oParentTabSheet.DocumentSettings as DocTSSettings;
                        docSettings.RemoveChildPageID(ID);
                    }
                    oParentTabSheet.RemovePage(this);
                }

               

            }
            if (bRemove)
            {
                // The docked-order history entry is removed only with bRemove; the manager
                // receives the same flag.
                TallaTorDockingManager.RemoveHistoricalDockedDocOrderByIDs(ID);
            }
            TallaTorDockingManager.RemoveDocument(this, bRemove);

            TallaTorDockingManager.RemoveMinimizedDocument(this);

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            // Settings are saved last, after the document has left every list.
            SaveSettings(false);
        }

        /// <summary>
        /// Runs the first layout once, and only after settings are loaded and the MDI parent is
        /// visible. A later call after the first layout only signals both events so waiters are not
        /// held. A call made too early returns without signaling, so another call is needed later.
        /// </summary>
        internal virtual void DoFirstLayoutInit()
        {
            if (FirstLayoutDone ||
                !SettingsLoaded ||
                TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
            {
                if (FirstLayoutDone)
                {
                    FirstLayoutDoneEvent.Set();
                    Event.Set();
                }
                return;
            }
            // The flag is set before the Discarded check, so a discarded document is destroyed
            // once and never laid out.
            FirstLayoutDone = true;
            if (Discarded)
            {
                Destroy();
                return;
            }

            SetDefaultLocationAndSize();

            // A tab page whose parent sheet is not live yet is shown without animation, as is any
            // document with NoAnimate. That path runs DoFirstShow synchronously with no worker
            // thread.
            Boolean bNoAnimate = NoAnimate;
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet oParent = (FlexDocumentTabSheet)(TallaTorDockingManager.GetDocumentByID(ParentTabSheetID));
                if (oParent == null)
                {
                    bNoAnimate = true;
                }
            }
            if (bNoAnimate)
            {
                MakeInvisible();
                DoFirstShow();
                return;
            }            

            // Pending location and size are used only when settings were not loaded. With both
            // valid, the size is applied and becomes the target; with only a location, the current
            // Width and Height are used; with only a size, the size is applied but no target is
            // set.
            Rect oFinalBounds = Rect.Empty;
            Rect oInitialBounds = Rect.Empty;
            if (DocumentSettings != null &&
                DocumentSettings.Loaded == false)
            {
                Boolean bLocationValid = true;
                if (MyUtil.IsPointInvalid(PendingLocation))
                {
                    bLocationValid = false;
                }
                Boolean bSizeValid = true;
                if (MyUtil.IsSizeInvalid(PendingSize))
                {
                    bSizeValid = false;
                }
                if (bLocationValid &&
                    bSizeValid)
                {
                    Width = PendingSize.Width;
                    Height = PendingSize.Height;
                    Point ptLocationInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                        PendingLocation);
                    Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                        ptLocationInScreenCoord);
                    oFinalBounds = new Rect(ptDocLocInMDIFrame, PendingSize);
                }
                else if (bLocationValid)
                {
                    Point ptLocationInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                        PendingLocation);
                    Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                        ptLocationInScreenCoord);
                    oFinalBounds = new Rect(ptDocLocInMDIFrame, new Size(Width, Height));
                }
                else if (bSizeValid)
                {
                    Width = PendingSize.Width;
                    Height = PendingSize.Height; ;
                }

            }

            Rect oMDIFrameBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            Rect oMDIDocAreaBounds = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;

            // The reference document supplies the dock state and location. A tab page uses its
            // parent sheet; a loaded tab sheet uses its first child that is attached to the visual
            // tree.
            FlexDocument oRefDocument = this;
            //Reference to Parent tab or other hot windows;
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet oParent = (FlexDocumentTabSheet)(TallaTorDockingManager.GetDocumentByID(ParentTabSheetID));
                if (oParent != null)
                {
                    oRefDocument = oParent;
                }
            }
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                DocTSSettings tabSheetSettings = (DocTSSettings)DocumentSettings;
                if (tabSheetSettings.Loaded)
                {
                    foreach (long lID in tabSheetSettings.CIDs)
                    {
                        FlexDocument child = TallaTorDockingManager.GetDocumentByID(lID);
                        if (child != null &&
                            child.Parent != null)
                        {
                            oRefDocument = child;
                            break;
                        }
                    }
                }

            }
            //Swither states;
            WindowState nDocumentState = m_DocumentSettings.Loaded ? m_DocumentSettings.DocumentState : DocumentState;
            // The state comes from the loaded settings, otherwise from the current DocumentState.
            switch (nDocumentState)
            {
                case WindowState.Minimized:
                    {
                        // The first bar slot in the status panel is used; if none is given, the
                        // bar sits at the frame's left edge just below its bottom.
                        oFinalBounds = TallaTorDockingManager.MDIParent.MDIFrame.StatusPanel.GetNextMinimizedBarBoundsAtMDIFrame(MinimizedBar);
                        if (oFinalBounds.IsEmpty)
                        {
                            oFinalBounds = new Rect(oMDIFrameBounds.Left, oMDIFrameBounds.Bottom,
                            SystemManager.FlexParameters.MinimizedDocumentBarSize.Width,
                            SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
                        }
                        break;
                    }
                case WindowState.Maximized:
                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Top, oMDIDocAreaBounds.Width, oMDIDocAreaBounds.Height);
                    break;
                case WindowState.Normal:
                    {
                        //Make sure its parent dock has been adjusted before calculated at the following;
                        if (oRefDocument.IsDocked())
                        {
                            Rect oDockedBoundsAtMDIFrame = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(oRefDocument);
                            if (!oDockedBoundsAtMDIFrame.IsEmpty)
                            {
                                oFinalBounds = oDockedBoundsAtMDIFrame;
                            }

                        }
                        else //undocked;
                        {
                            Point ptDocLocInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                                oRefDocument.DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                            Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                                ptDocLocInScreenCoord);
                            oFinalBounds = new Rect(ptDocLocInMDIFrame,
                                new Size(oRefDocument.UndockedWidth, oRefDocument.UndockedHeight));
                        }
                        break;
                    }

            }


            // The animation starts from the system button with left and top clamped at zero and
            // the minimum document size. For example, a button at (-4, 6) gives a start at (0, 6).
            if (oInitialBounds.IsEmpty)
            {
                MDICaptionButton oSysButton = TallaTorDockingManager.MDIParent.SystemButton;
                Rect oSysButtonBounds = oSysButton.BoundsAtMDIFrame;
                oInitialBounds = new Rect(oSysButtonBounds.IsEmpty ? 0 : Math.Max(0, oSysButtonBounds.Left),
                    oSysButtonBounds.IsEmpty ? 0 : Math.Max(0, oSysButtonBounds.Top),
                    SystemManager.FlexParameters.MinimumDocumentWidth,
                    SystemManager.FlexParameters.MinimumDocumentHeight);
            }

            // The final bounds are applied before the animation; documents that are not tab pages
            // are also hidden, so only the animation shows.
            SetBoundsAtMDIFrameCoord(oFinalBounds);

            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                Visibility = Visibility.Hidden;
            }
            
            
            MakeInvisible();

            //Animate after side panels already arranged!;
            List<long> lsAllFollowupDocTobeArranged = IsDocked() ?
                TallaTorUtil.GetAllIDsRightAfter(ID,
                TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs) : null;
            // Both rearrange lists are built only for docked documents; an undocked one passes
            // null.
            List<long> lsAllLeftOverDocTobeArranged = IsDocked() ?
                TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(oFinalBounds.Left) : null;
            m_AnimateDoc.Animated(lsAllFollowupDocTobeArranged, lsAllLeftOverDocTobeArranged, oInitialBounds, oFinalBounds, true);
            if (TallaTorDockingManager.Settings.FullView)
            {
                // In full view, a docked document in normal state is centered: the pan is half the
                // frame width minus the target's midpoint. For example, frame 1000 and a target
                // from 1200 to 1600 give 500 - 1400 = -900.
                if (FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED &&
                    nDocumentState == WindowState.Normal)
                {
                    Double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                    Double dDestLeft = (oFinalBounds.Left + oFinalBounds.Right) / 2;
                    Double dDestTranslate = dWidth / 2 - dDestLeft;
                    TranslateMDIClientArea(dDestTranslate);
                    TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();

                    TranslateBehindDocumentsToLeft(lsAllFollowupDocTobeArranged, -oFinalBounds.Width);
                }

            }

            // Same hand-off as the double-click: Event is reset, the thread is registered before
            // it starts, and it finishes through DoFirstShow.
            Event.Reset();
            Thread thread = new Thread(new ThreadStart(DoFirstShowThreadProc));
            m_lsThreads.Add(thread);
            thread.Start();
        }
        /// <summary>
        /// Waits for the animator's event, removes itself from m_lsThreads under the lock, then
        /// queues DoFirstShow on the dispatcher at Send priority.
        /// </summary>
        internal void DoFirstShowThreadProc()
        {
            //Waiting for other document's previous animations to finish!!!
            Thread.BeginCriticalRegion();
            System.Threading.WaitHandle[] waitHandles = {
                                                            m_AnimateDoc.Event
                                                        };
            WaitHandle.WaitAll(waitHandles);
            Thread thread = Thread.CurrentThread;
            Boolean bLock = false;
            try
            {
                Monitor.Enter(m_LockRemoveThread, ref bLock);
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }
            finally
            {
                if (bLock)
                {
                    Monitor.Exit(m_LockRemoveThread);
                }
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {

                DoFirstShow(this);
            }));
            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static forwarder used from the dispatcher callback.
        /// </summary>
        internal static void DoFirstShow(FlexDocument doc)
        {
            doc.DoFirstShow();
        }
        /// <summary>
        /// Recomputes the target, applies it, and puts the document into its initial state. It is
        /// reached after the first-show animation or directly when no animation is used. It finally
        /// sets Event and FirstLayoutDoneEvent.
        /// </summary>
        internal void DoFirstShow()
        {
            Rect oFinalBounds = Rect.Empty;
            if (DocumentSettings != null &&
                DocumentSettings.Loaded == false)
            {
                Boolean bLocationValid = true;
                if (MyUtil.IsPointInvalid(PendingLocation))
                {
                    bLocationValid = false;
                }
                Boolean bSizeValid = true;
                if (MyUtil.IsSizeInvalid(PendingSize))
                {
                    bSizeValid = false;
                }
                if (bLocationValid &&
                    bSizeValid)
                {
                    Width = PendingSize.Width;
                    Height = PendingSize.Height;
                    Point ptLocationInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                        PendingLocation);
                    Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                        ptLocationInScreenCoord);
                    oFinalBounds = new Rect(ptDocLocInMDIFrame, PendingSize);

                }
                else if (bLocationValid)
                {
                    Point ptLocationInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                        PendingLocation);
                    Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                        ptLocationInScreenCoord);
                    oFinalBounds = new Rect(ptDocLocInMDIFrame, new Size(Width, Height));


                }
                else if (bSizeValid)
                {
                    Width = PendingSize.Width;
                    Height = PendingSize.Height; ;
                }

            }

            // Unlike DoFirstLayoutInit, this reads the state with a null check on the settings.
            WindowState nDocumentState = m_DocumentSettings != null &&
                m_DocumentSettings.Loaded ? m_DocumentSettings.DocumentState :
                DocumentState;

            //TabSheet right now doesn't have own window state, any adjustment to it's child
            //would make it to be none-empty and will be kept the same in its tab sheets next time;

            Rect oMDIFrameBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
            Rect oMDIDocAreaBounds = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;

            FlexDocument oRefDocument = this;
            //Reference to Parent tab or other hot windows;
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet oParent = (FlexDocumentTabSheet)(TallaTorDockingManager.GetDocumentByID(ParentTabSheetID));
                if (oParent != null)
                {
                    oRefDocument = oParent;
                }
            }
            // A sheet takes as reference the first child that is neither animating nor waiting for
            // its first layout. A detached child with empty bounds is skipped.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                DocTSSettings tabSheetSettings = (DocTSSettings)DocumentSettings;

                foreach (Int64 lID in tabSheetSettings.CIDs)
                {
                    FlexDocument child = TallaTorDockingManager.GetDocumentByID(lID);
                    if (child != null)
                    {
                        if (child.Parent == null)
                        {
                            if (child.Bounds.IsEmpty)
                            {
                                //Job not done immediately on Silverlight;
                                continue;
                            }
                        }
                        if (!child.IsAnimating &&
                            child.FirstLayoutDone)
                        {
                            oRefDocument = child;
                            break;
                        }
                    }
                }
            }
            switch (nDocumentState)
            {
                case WindowState.Minimized:
                    {
                        // For a minimized state the target is the reference's docked strip or
                        // undocked rectangle rather than a bar; MinimizedDocument is applied
                        // further down.
                        if (oRefDocument.IsDocked())
                        {
                            // With an empty document area there is nothing to measure against, so
                            // the bounds stay unset.
                            if (oMDIDocAreaBounds.IsEmpty)
                            {
                                break;
                            }
                            switch (oRefDocument.Dock)
                            {
                                case FLEX_DOCKING_ALIGN.TOP:
                                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Top,
                                        oMDIDocAreaBounds.Width, oRefDocument.DockedHeight);
                                    break;
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    // The bottom strip starts its docked height above the area
                                    // bottom. For example, bottom 630 and height 200 give a top of
                                    // 430.
                                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Bottom - oRefDocument.DockedHeight,
                                        oMDIDocAreaBounds.Width, oRefDocument.DockedHeight);

                                    break;
                                case FLEX_DOCKING_ALIGN.LEFT:
                                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Top,
                                        oRefDocument.DockedWidth, oMDIDocAreaBounds.Height);
                                    break;
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    // The right strip starts its docked width left of the area's
                                    // right edge.
                                    oFinalBounds = new Rect(oMDIDocAreaBounds.Right - oRefDocument.DockedWidth, oMDIDocAreaBounds.Top,
                                        oRefDocument.DockedWidth, oMDIDocAreaBounds.Height);
                                    break;
                                case FLEX_DOCKING_ALIGN.CENTER:
                                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Top,
                                        oMDIDocAreaBounds.Width, oMDIDocAreaBounds.Height);
                                    break;
                            }
                        }
                        else
                        {
                            Point ptDocLocInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                                    oRefDocument.DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                            Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                                ptDocLocInScreenCoord);
                            oFinalBounds = new Rect(ptDocLocInMDIFrame,
                                new Size(oRefDocument.UndockedWidth, oRefDocument.UndockedHeight));

                        }
                        break;
                    }
                case WindowState.Maximized:
                    oFinalBounds = new Rect(oMDIDocAreaBounds.Left, oMDIDocAreaBounds.Top, oMDIDocAreaBounds.Width, oMDIDocAreaBounds.Height);
                    break;
                case WindowState.Normal:
                    {
                        // Only real side docking uses docked bounds; UNDEFINED and CENTER are
                        // placed at the undocked location and size.
                        if (oRefDocument.FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED &&
                            oRefDocument.FlexDock != FLEX_DOCKING_ALIGN.CENTER)
                        {
                            Rect oDockedBoundsAtMDIFrame = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(oRefDocument);
                            if (!oDockedBoundsAtMDIFrame.IsEmpty)
                            {
                                oFinalBounds = oDockedBoundsAtMDIFrame;
                            }
                        }
                        else //undocked;
                        {
                            Point ptDocLocInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                                oRefDocument.DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                            Point ptDocLocInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                                ptDocLocInScreenCoord);
                            oFinalBounds = new Rect(ptDocLocInMDIFrame,
                                new Size(oRefDocument.UndockedWidth, oRefDocument.UndockedHeight));


                        }
                        break;
                    }

            }

            // The side panels are updated before the bounds are applied, and only when a target
            // exists.
            if (!oFinalBounds.IsEmpty)
            {
                UpdateAllSidePanels();

                SetBoundsAtMDIFrameCoord(oFinalBounds);
            }

            // Marks the size as changed for the next layout pass.
            m_bSizeChanged = true;

            // Tab pages are left to their sheet. Other documents become visible, take focus and
            // record their initial state before the state method runs.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                if (Visibility != Visibility.Visible)
                {
                    Visibility = Visibility.Visible;
                }
                TallaTorUtil.SetFocus(this);

                //important making sure initial state of the document;
                //because doc may change it's state later;
                //!!! doc may rearrange its children (tabsheets) layouts!
                m_nDocumentState = nDocumentState;
                switch (nDocumentState)
                {
                    case WindowState.Minimized:
                        {
                            this.MinimizedDocument();

                            break;
                        }
                    case WindowState.Maximized:
                        {
                            this.MaximizedDocument();
                            break;
                        }
                    case WindowState.Normal:
                        {
                            this.RestoreDocument();
                            break;
                        }

                }
            }
            // Setting both events releases anything waiting on this document's first show.
            Event.Set();

            FirstLayoutDoneEvent.Set();

            // A tab page is disconnected from its parent once its first show is complete.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                TallaTorUtil.DisConnectFromParent(this);
            }

        }


    }

}
