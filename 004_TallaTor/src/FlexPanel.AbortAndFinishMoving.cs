/*
 * Ends a drag of a docking panel in one of two ways: it cancels the drag and puts the panel back
 * where it was, or it completes the drop that the docking symbols chose. Each way has two phases.
 * The first phase runs on the UI thread: it works out start and end bounds, starts an animation on
 * m_AnimatePanel and may shift the panels behind with TranslateBehindPanels. It then resets Event
 * and starts a worker thread, tracked in m_lsThreads, which waits for the animate panel's Event
 * and posts the second phase back to the MDI parent's dispatcher at Input priority. The docking
 * manager's static drag state (MovingCtrlDockingAlign, MovingControl, DockingID, the historical
 * parent records) is shared by both phases, so the values that cancelling needs are captured
 * before the hand-off.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Linq;
using TallaTor.MathUtil;
using Microsoft.Windows.Design;

namespace TallaTor
{
    public partial class FlexPanel : Panel
    {
        /// <summary>
        /// Cancels a drag. It looks for a target in a fixed order: the panel's historical tab sheet
        /// first, then its historical virtual sheet, then its old dock side or floating spot. It
        /// animates toward that target and hands the captured parent IDs and page indices to
        /// AbortMovingThreadProc, which replays them through AbortMoving once the animation ends.
        /// </summary>
        internal virtual void AbortMovingPanel()
        {
            // Restores full opacity and clears the hit-test result and the forced active control,
            // so nothing treats this panel as the drag source any more.
            this.Opacity = 1;

            HitResult = HitTestValues.HTNOWHERE;
            TallaTorDockingManager.ForcedActiveControl = null;

			// Both remembered cursor positions get the same marker written by
			// MyUtil.SetPointToInvalid, together with a cleared first-move flag, so no cursor
			// history from this drag is left behind.
			Point temp = default(Point);
			MyUtil.SetPointToInvalid(ref temp);

            LeftButtonDownCursorPosAtMDIFrame = temp;
            PreCursorPosAtMDIFrame = temp;
            m_bDoneFirstPanelMove = false;

            this.ReleaseMouseCapture();
            ResetStartOffset();

            // A panel whose drag began while floating (alignment NONE) gets -1 for its virtual
            // sheet ID and page index, so it is never restored into a virtual sheet; throughout
            // this code -1 means "no parent".
            long startVirtualSheetID = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetHistoricalVirtualParentID(this);
            long startTabSheetID = TallaTorDockingManager.GetHistoricalPanelSheetParentID(this);
            int nStartVirtualPageSheetIndex = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetPreviousVirtualPageIndex(this);
            int nStartPageSheetIndex = TallaTorDockingManager.GetPreviousPanelSheetPageIndex(this);
	
			// ToArray takes a copy, so later inserts into the settings list cannot change the
			// order that is handed to the worker thread and used by AbortMoving.
			long[] lsHistDockedPanelOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs.ToArray();

            TallaTorDockingManager.HideDockingSymbolControls();

            // Read before the panel is hidden or moved; it is passed to UpdateParentFloatingPanel
            // once the animation path is taken.
            FrameworkElement parentPanel = this.Parent as FrameworkElement;

            // startBounds is where the panel sits at the moment of cancelling. endBounds stays a
            // zero rect unless a target is found, and bCaclulated records whether one was.
            Rect startBounds = BoundsAtMDIFrame;
            Rect endBounds = new Rect(0, 0, 0, 0);
            bool bCaclulated = false;

            long lHistFlapSheetID = TallaTorDockingManager.GetHistoricalPanelSheetParentID(this);

            // A tab sheet is never restored into another tab sheet. For any other panel with a
            // historical tab-sheet parent, the first choice is that sheet's current bounds when
            // the sheet still exists.
            if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET && lHistFlapSheetID != -1)
            {
                FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(lHistFlapSheetID);
                if (tabSheet != null)
                {
                    endBounds = tabSheet.BoundsAtMDIFrame;
                    bCaclulated = true;
                }
                else
                {
                    // When the tab sheet no longer exists, a former sibling that still remembers
                    // the same sheet ID stands in for it. The page index is recomputed relative to
                    // that sibling, so that AbortMoving inserts at the matching position after it
                    // rebuilds the sheet.
                    FlexPanel theOldParentPanel = TallaTorDockingManager.GetPanelByPreviousParentTabSheetID(lHistFlapSheetID, this);
                    nStartPageSheetIndex = TallaTorDockingManager.GetComparedPreviousPanelSheetPageIndex(this, theOldParentPanel);

                    if (theOldParentPanel != null)
                    {
                        endBounds = theOldParentPanel.BoundsAtMDIFrame;
                        bCaclulated = true;
                    }
                }
            }

            // The second choice is the historical virtual sheet. It is tried only when no
            // tab-sheet target was found and the drag did not start from floating.
            if (!bCaclulated && startVirtualSheetID != -1)
            {
                VirtualPanelSheet sheetHost = (VirtualPanelSheet)TallaTorDockingManager.GetPanelByID(startVirtualSheetID);

                if (sheetHost != null)
                {
                    // Asks the living sheet for the bounds this panel would take if it were put
                    // back at its previous page index.
                    endBounds = sheetHost.GetChildPanelBoundsAtMDIFrame(this, this, this, TallaTorDockingManager.GetPreviousVirtualPageIndex(this));
                    bCaclulated = true;
                }
                else
                {
                    // When the virtual sheet is gone, the end bounds are worked out by hand: the
                    // sibling's parent area is split between the sibling and this panel along the
                    // sibling's dock axis.
                    FlexPanel theOldParentPanel = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(startVirtualSheetID, this);

                    if (theOldParentPanel != null)
                    {
                        nStartVirtualPageSheetIndex = TallaTorDockingManager.GetComparedPreviousVirtualPageIndex(this, theOldParentPanel);

                        var parentBounds = TallaTorUtil.GetBoundsAtMDIFrame(theOldParentPanel.Parent as Panel, false);

                        if (!parentBounds.IsEmpty)
                        {
                            var bounds = theOldParentPanel.BoundsAtMDIFrame;

                            // Only the four edge alignments are handled here; any other Dock value
                            // leaves bCaclulated false, and control falls through to the dock-side
                            // fallback.
                            switch (theOldParentPanel.Dock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        // The scale shrinks both docked heights to fit the parent,
                                        // and it is capped at 1 so they are never enlarged.
                                        // Example: parent height 600 and both DockedHeight 400
                                        // give a scale of 0.75. If this panel came after the
                                        // sibling, it ends at parent top + 300 with height 300;
                                        // otherwise it ends at parent top with height 300.
                                        var scale = parentBounds.Height / (theOldParentPanel.DockedHeight + this.DockedHeight);
                                        scale = Math.Min(1, scale);

                                        if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) > TallaTorDockingManager.GetHistoricalVirtualPageIndex(theOldParentPanel))
                                            endBounds = new Rect(bounds.Left, parentBounds.Top + theOldParentPanel.DockedHeight * scale, bounds.Width, parentBounds.Height - theOldParentPanel.DockedHeight * scale);
                                        else
                                            endBounds = new Rect(bounds.Left, parentBounds.Top, bounds.Width, this.DockedHeight * scale);
                                        bCaclulated = true;
                                        break;
                                    }
                                case FLEX_DOCKING_ALIGN.TOP:
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    {
                                        // Same split along the width for top and bottom docking.
                                        // Example: parent width 1000, sibling 300 and this panel
                                        // 400 give a scale of 1.43, capped to 1. After the
                                        // sibling, this panel starts at left + 300 and is 700
                                        // wide; before it, the panel is 400 wide.
                                        var scale = parentBounds.Width / (theOldParentPanel.DockedWidth + this.DockedWidth);
                                        scale = Math.Min(1, scale);

                                        if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) > TallaTorDockingManager.GetHistoricalVirtualPageIndex(theOldParentPanel))
                                            endBounds = new Rect(parentBounds.Left + theOldParentPanel.DockedWidth * scale, bounds.Top, parentBounds.Width - theOldParentPanel.DockedWidth * scale, bounds.Height);
                                        else
                                            endBounds = new Rect(parentBounds.Left, bounds.Top, this.DockedWidth * scale, bounds.Height);
                                        bCaclulated = true;
                                        break;
                                    }
                            }
                        }
                    }
                }
            }

            // Fallback: go back to the alignment the drag started with. Floating means the saved
            // undocked location and size. Docked means the panel is put back into the docked list
            // by its historical order, and the manager is asked for the docked bounds.
            if (!bCaclulated)
            {
                FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;

                if (FlexDock == FLEX_DOCKING_ALIGN.NONE)
                {
                    endBounds = new Rect(PanelLocation_UnDockedAtMDIFrame, new Size(UndockedWidth, UndockedHeight));
                }
                else
                {
                    this.InsertIntoListBasedonLastRunOrder(lsHistDockedPanelOrderByIDs, true);

                    endBounds = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, true);
                }
            }                                       


            // Animation runs only with an animate panel and an initialized MDI source window;
            // otherwise the method goes straight to starting the worker thread.
            if (m_AnimatePanel != null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                //hide the visual document first.
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }

                // The parent captured earlier is updated, and this panel is hidden while
                // m_AnimatePanel draws the movement.
                this.UpdateParentFloatingPanel(parentPanel);
                this.MakeInvisible();

                // If an animation is still running, it is reversed between the current and target
                // bounds rather than a second one being started.
                if (m_AnimatePanel.IsAnimating)
                {
                    m_AnimatePanel.ReverseAnimate(startBounds, endBounds, true);
                }
                else
                {
                    // Reads the historical virtual parent again here. Unlike startVirtualSheetID,
                    // this value is not forced to -1 for drags that began while floating.
                    long historivalStartVirtualSheetID = TallaTorDockingManager.GetHistoricalVirtualParentID(this);

                    if (historivalStartVirtualSheetID != -1)
                    {
                        // When the panel cannot go back as a tab page, each non-auto-hidden
                        // sibling of its old virtual sheet becomes a related panel. Each one saves
                        // its start state and is given the bounds it will have once this panel is
                        // reinserted at its previous index.
                        if (!this.CanRestoreToBeTabPage())
                        {
                            VirtualPanelSheet sheetHost = (VirtualPanelSheet)TallaTorDockingManager.GetPanelByID(historivalStartVirtualSheetID);

                            if (sheetHost != null)
                            {
                                for (int i = 0, length = sheetHost.PagesCount; i < length; i++)
                                {
                                    FlexPanel panel = sheetHost.GetPage(i);

                                    if (panel != this && panel.AutoHide == false)
                                    {
                                        m_lsRelatedPanels.Add(panel);
                                        panel.SaveStartVirtualPageInfo();
                                        panel.EndVirtualPageBoundsAtMDIFrame = sheetHost.GetChildPanelBoundsAtMDIFrame(panel, this, this, TallaTorDockingManager.GetPreviousVirtualPageIndex(this));
                                    }
                                }
                            }
                            else
                            {
                                // When the sheet is dissolved, the one remembering sibling is the
                                // related panel. Its end bounds are the share it keeps after the
                                // split; this switch follows the drag's starting alignment, not
                                // the sibling's Dock.
                                FlexPanel theOldParentPanel = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(historivalStartVirtualSheetID, this);

                                if (theOldParentPanel != null && theOldParentPanel.AutoHide == false)
                                {
                                    m_lsRelatedPanels.Add(theOldParentPanel);
                                    theOldParentPanel.SaveStartVirtualPageInfo();

                                    Rect exactBounds = Rect.Empty;
                                    var parentBounds = TallaTorUtil.GetBoundsAtMDIFrame(theOldParentPanel.Parent as Panel, false);
                                    if (!parentBounds.IsEmpty)
                                    {
                                        var bounds = theOldParentPanel.BoundsAtMDIFrame;

                                        switch (TallaTorDockingManager.MovingCtrlDockingAlign)
                                        {
                                            case FLEX_DOCKING_ALIGN.LEFT:
                                            case FLEX_DOCKING_ALIGN.RIGHT:
                                                {
                                                    // Mirror of the earlier split, seen from the
                                                    // sibling. Example: parent height 600 and both
                                                    // DockedHeight 400 give a scale of 0.75. If this
                                                    // panel's historical index is lower, the sibling
                                                    // moves to top + 300 with height 300; otherwise it
                                                    // stays at the top with height 300.
                                                    var scale = parentBounds.Height / (theOldParentPanel.DockedHeight + this.DockedHeight);
                                                    scale = Math.Min(1, scale);

                                                    if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) < TallaTorDockingManager.GetHistoricalVirtualPageIndex(theOldParentPanel))
                                                        exactBounds = new Rect(bounds.Left, parentBounds.Top + this.DockedHeight * scale, bounds.Width, parentBounds.Height - this.DockedHeight * scale);
                                                    else
                                                        exactBounds = new Rect(bounds.Left, parentBounds.Top, bounds.Width, theOldParentPanel.DockedHeight * scale);

                                                    break;
                                                }
                                            case FLEX_DOCKING_ALIGN.TOP:
                                            case FLEX_DOCKING_ALIGN.BOTTOM:
                                                {
                                                    var scale = parentBounds.Width / (theOldParentPanel.DockedWidth + this.DockedWidth);
                                                    scale = Math.Min(1, scale);

                                                    if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) < TallaTorDockingManager.GetHistoricalVirtualPageIndex(theOldParentPanel))
                                                        exactBounds = new Rect(parentBounds.Left + this.DockedWidth * scale, bounds.Top, parentBounds.Width - this.DockedWidth * scale, bounds.Height);
                                                    else
                                                        exactBounds = new Rect(parentBounds.Left, bounds.Top, theOldParentPanel.DockedWidth * scale, bounds.Height);

                                                    break;
                                                }
                                        }

                                        // When the alignment matched neither case, the sibling's
                                        // end bounds are left as Rect.Empty.
                                        theOldParentPanel.EndVirtualPageBoundsAtMDIFrame = exactBounds;
                                    }
                                }
                            }
                        }

                        // Lists the IDs after this one on the same side, in the snapshot order.
                        // They go to Animated only when no sheet siblings were collected; with
                        // siblings, null is passed and the siblings' own end bounds describe the
                        // change.
                        var lsIDs = TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MovingCtrlDockingAlign, lsHistDockedPanelOrderByIDs);

                        m_AnimatePanel.Animated(m_lsRelatedPanels.Count == 0 ? lsIDs : null, null, startBounds, endBounds, true);
                        m_AnimatePanel.FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;

                        // With no sibling panels involved, the panels behind are shifted by the
                        // end width for left or right docking, and by the end height for any other
                        // alignment.
                        if (m_lsRelatedPanels.Count == 0)
                        {
                            double hostDimensionAfterScale = double.NaN;

                            switch (m_AnimatePanel.FlexDock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        hostDimensionAfterScale = endBounds.Width;
                                        break;
                                    }
                                default:
                                    {
                                        hostDimensionAfterScale = endBounds.Height;
                                        break;
                                    }
                            }

                            TranslateBehindPanels(lsIDs, hostDimensionAfterScale, true);
                        }
                    }
                    else
                    {
                        // No historical virtual parent: the IDs behind always go to the animation,
                        // but they are shifted only when no restore target was found and the
                        // FullView setting is on.
                        var lsIDs = TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MovingCtrlDockingAlign, lsHistDockedPanelOrderByIDs);
                        m_AnimatePanel.Animated(lsIDs, null, startBounds, endBounds, true);

                        if (bCaclulated == false && TallaTorDockingManager.Settings.FullView)
                        {
                            m_AnimatePanel.FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;

                            double hostDimensionAfterScale = double.NaN;

                            switch (TallaTorDockingManager.MovingCtrlDockingAlign)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        hostDimensionAfterScale = endBounds.Width;
                                        break;
                                    }
                                default:
                                    {
                                        hostDimensionAfterScale = endBounds.Height;
                                        break;
                                    }
                            }

                            TranslateBehindPanels(lsIDs, hostDimensionAfterScale, true);
                        }               
                    }
                }
            }

            // Event stays reset until AbortMoving sets it again, so anything waiting on this
            // panel's Event blocks until the restore is done. The thread is added to m_lsThreads
            // before it starts, and it removes itself when finished.
            Event.Reset();
            Thread threadAbortMovingOp = new Thread(new ParameterizedThreadStart(AbortMovingThreadProc));

            m_lsThreads.Add(threadAbortMovingOp);

            // The state carries the values captured at the top of this method, including any page
            // indices recomputed against a former sibling, so the later phase does not read
            // records that may have changed meanwhile.
            PanelInfo state = new PanelInfo();
            state.PreviousParentVirtualSheetID = startVirtualSheetID;
            state.PreviousParentTabSheetID = startTabSheetID;
            state.PreviousVirtualPageIndex = nStartVirtualPageSheetIndex;
            state.PreviousSheetPageIndex = nStartPageSheetIndex;
            state.HistDockedObjectOrderByIDs = lsHistDockedPanelOrderByIDs;
                    
            threadAbortMovingOp.Start(state);
        }

        /// <summary>
        /// Worker for a cancelled drag. It blocks until the animate panel's Event is signalled,
        /// removes itself from m_lsThreads under the lock, then queues AbortMoving on the UI
        /// dispatcher, because the panel tree must be changed on that thread.
        /// </summary>
        internal void AbortMovingThreadProc(object data)
        {
            PanelInfo info = data as PanelInfo;

            long lPreviousParentVirtualSheetID = info.PreviousParentVirtualSheetID;
            long lPreviousParentTabSheetID = info.PreviousParentTabSheetID;
            int nPreviousVirtualPageIndex = info.PreviousVirtualPageIndex;
            int nPreviousSheetPageIndex = info.PreviousSheetPageIndex;
            long[] lsHistDockedPanelOrderByIDs = info.HistDockedObjectOrderByIDs;

            // The critical region tells the runtime host that aborting this thread here could
            // affect the whole application domain; EndCriticalRegion closes it after the post.
            Thread.BeginCriticalRegion();

            // The field is copied to a local, so the null check and the wait both see the same
            // object; WaitAll on a single handle simply waits for that one event.
            var animatePanel = m_AnimatePanel;
            if (animatePanel != null)
                WaitHandle.WaitAll(new ManualResetEvent[] { animatePanel.Event });

            Thread t = Thread.CurrentThread;

            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(t))
                {
                    m_lsThreads.Remove(t);
                }
            }

            // BeginInvoke only queues the call, so the worker ends without waiting for AbortMoving
            // to run.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate() 
            {
                AbortMoving(this, lPreviousParentVirtualSheetID, lPreviousParentTabSheetID, nPreviousVirtualPageIndex, nPreviousSheetPageIndex, lsHistDockedPanelOrderByIDs);
            });

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static forwarder, so that the dispatcher delegate can call the instance overload for the
        /// given panel.
        /// </summary>
        internal static void AbortMoving(FlexPanel panel, long lPreviousParentVirtualSheetID, long PreviousParentTabSheetID, int nPreviousVirtualPageIndex, int nPreviousSheetPageIndex, long[] lsHistDockedPanelOrderByIDs)
        {
            panel.AbortMoving(lPreviousParentVirtualSheetID, PreviousParentTabSheetID, nPreviousVirtualPageIndex, nPreviousSheetPageIndex, lsHistDockedPanelOrderByIDs);
        }

        /// <summary>
        /// Second phase of a cancel, on the UI thread. It puts the panel back into its old tab
        /// sheet, or else its old virtual sheet, or else its floating or docked place. It then
        /// clears the manager's drag state, lays out and sets Event.
        /// </summary>
        internal void AbortMoving(long lPreviousParentVirtualSheetID, long lPreviousParentTabSheetID, int nPreviousVirtualPageIndex, int nPreviousSheetPageIndex, long[] lsHistDockedPanelOrderByIDs)
        {
            bool bInserted = false;

            if (lPreviousParentTabSheetID != -1)
            {
                FlexPanelTabSheet tabSheetHost = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(lPreviousParentTabSheetID);
                if (tabSheetHost != null)
                {
                    // NoAnimate is turned on around the insert so the sheet does not animate a
                    // movement the proxy has already shown; it is turned off again right after.
                    tabSheetHost.NoAnimate = true;
                    tabSheetHost.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                    tabSheetHost.NoAnimate = false;
                    bInserted = true;
                }
                else
                {
                    // The tab sheet is gone, but a sibling remembers its ID: a new sheet is built
                    // with that same ID. The sibling is added first, then this panel is inserted
                    // at the saved index, which was computed relative to that sibling.
                    FlexPanel theOldParentPanel = TallaTorDockingManager.GetPanelByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                    if (theOldParentPanel != null)
                    {
                        tabSheetHost = new FlexPanelTabSheet();
                        tabSheetHost.ID = lPreviousParentTabSheetID;
                        tabSheetHost.NoAnimate = true;
                        tabSheetHost.AddPage(theOldParentPanel, true, true, true);
                        tabSheetHost.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                        tabSheetHost.ShowPanel(true);
                        tabSheetHost.NoAnimate = false;
                        bInserted = true;
                    }
                }
            }

            if (!bInserted && lPreviousParentVirtualSheetID != -1)
            {
                VirtualPanelSheet virtualSheetHost = (VirtualPanelSheet)TallaTorDockingManager.GetPanelByID(lPreviousParentVirtualSheetID);
                if (virtualSheetHost != null)
                {
                    virtualSheetHost.NoAnimate = true;
                    virtualSheetHost.InsertPage(nPreviousVirtualPageIndex, this, true, false, true);
                    virtualSheetHost.NoAnimate = false;
                    bInserted = true;
                }
                else
                {
                    FlexPanel theOldParentPanel = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(lPreviousParentVirtualSheetID, this);
                    // A virtual sheet is rebuilt only if the sibling still docks on the side the
                    // drag started from; the new sheet takes that dock side in its constructor.
                    if (theOldParentPanel != null && theOldParentPanel.FlexDock == TallaTorDockingManager.MovingCtrlDockingAlign)
                    {
                        virtualSheetHost = new VirtualPanelSheet(theOldParentPanel.FlexDock);
                        virtualSheetHost.ID = lPreviousParentVirtualSheetID;
                        virtualSheetHost.NoAnimate = true;
                        virtualSheetHost.AddPage(theOldParentPanel, true, true, true);
                        virtualSheetHost.InsertPage(nPreviousVirtualPageIndex, this, true, false, true);
                        virtualSheetHost.ShowPanel(true);
                        virtualSheetHost.NoAnimate = false;
                        bInserted = true;
                    }
                }
            }

            // No sheet took the panel. A floating panel gets back its saved undocked rectangle; a
            // docked one is put back into the docked list by historical order, and its previous
            // dock is cleared.
            if (!bInserted)
            {   
                if (!IsDocked())
                {
                    SetBoundsAtMDIFrameCoord(new Rect(PanelLocation_UnDockedAtMDIFrame.X, PanelLocation_UnDockedAtMDIFrame.Y, UndockedWidth, UndockedHeight));
                }
                else
                {
                    this.InsertIntoListBasedonLastRunOrder(lsHistDockedPanelOrderByIDs, true);
                    PreviousFlexDock = FLEX_DOCKING_ALIGN.NONE;
                }
            }

            // The manager's drag flags are cleared before LayoutAllPanels, so layout runs with no
            // control marked as moving.
            this.ReleaseMouseCapture();
            DuringMoving = false;
			TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.LayoutAllPanels(FlexDock);
           
            // Set only after layout, which releases anything waiting for this panel's drag to end.
            Event.Set();

            // A panel that is in the hidden state after the restore starts its hide animation
            // again.
            if (TallaTorUtil.IsPanelHiden(this))
            {
                StartHidePanelAnimation();
            }
        }

        /// <summary>
        /// Completes a drop. Unless InsertIntoSheet is set, DockingID decides the target: a
        /// main-edge symbol docks to that edge, the stack symbol tabs the panel into the hit panel,
        /// a side symbol splits the hit panel, and anything else makes it float where it was
        /// dropped.
        /// </summary>
        protected virtual void FinishMovingPanel()
        {
            //--adjust all the related panels for layouting without any deviation.
            this.Opacity = 1;
            HitResult = HitTestValues.HTNOWHERE;
            m_bDoneFirstPanelMove = false;

            this.ReleaseMouseCapture();
            ResetStartOffset();

            // The animate panel takes the panel's content before the end bounds are worked out.
            if (m_AnimatePanel != null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                m_AnimatePanel.SetContent();
            }

            // fromBounds is the drop position, and hasCalculated marks the stack and split cases,
            // whose placement is handled by the hit panel.
            Rect fromBounds = BoundsAtMDIFrame;
            bool hasCalculated = false;

            TallaTorDockingManager.DestroyDockingSiteSymbolAnimationTimer();
            
            // Remembered for the later phase of the drop.
            m_DragHitPanel = TallaTorDockingManager.MDIParent.GetHitPanel();
            if (!InsertIntoSheet)
            {                
                switch (TallaTorDockingManager.DockingID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                        FlexDock = FLEX_DOCKING_ALIGN.LEFT;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                        FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                        FlexDock = FLEX_DOCKING_ALIGN.TOP;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                        FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
                        m_bDragOnStack = true;
                        hasCalculated = true;
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                        m_bDragOnVirtual = true;
                        hasCalculated = true;
                        break;
                    default:
                        // Floating drop: the current top-left becomes the remembered undocked
                        // location.
                        PanelLocation_UnDockedAtMDIFrame = BoundsAtMDIFrame.TopLeft;
                        FlexDock = FLEX_DOCKING_ALIGN.NONE;
                        break;
                }
            }

            // PreviousFlexDock records where a panel came from only when it is now floating and
            // not split. Example: dragged from a LEFT dock to open space gives FlexDock NONE and a
            // start alignment LEFT, so PreviousFlexDock becomes LEFT. Dragged from LEFT onto the
            // main TOP symbol gives NONE.
            if (FlexDock != TallaTorDockingManager.MovingCtrlDockingAlign || m_bDragOnVirtual)
            {
                PreviousFlexDock = !m_bDragOnVirtual && FlexDock == FLEX_DOCKING_ALIGN.NONE ? TallaTorDockingManager.MovingCtrlDockingAlign : FLEX_DOCKING_ALIGN.NONE;
            }

            // For a plain edge dock the panel is inserted into the manager's docked list here,
            // before the docked end bounds are requested below.
            if (IsDocked() && !m_bDragOnVirtual && !m_bDragOnStack && !InsertIntoSheet)
            {

                TallaTorDockingManager.InsertPanel(this, true);
            }

            // Docked, stack, split or sheet drops animate and finish through the worker thread; a
            // plain floating drop skips both and resets all drag state in the else branch.
            if (IsDocked() || hasCalculated || InsertIntoSheet)
            {
                if (m_AnimatePanel != null && TallaTorDockingManager.MDIParent.SourceInitialized)
                {
                    this.MakeInvisible();

                    Rect endBounds = new Rect(0, 0, 0, 0);

                    // Stack and sheet drops animate into the hit panel's client area, or into a
                    // zero rect when nothing was hit.
                    if (m_bDragOnStack || InsertIntoSheet)
                    {
                        FlexPanel destPanel = TallaTorDockingManager.MDIParent.GetHitPanel();
                        if (destPanel == null)
                        {
                            endBounds = new Rect(0, 0, 0, 0);
                        }
                        else
                        {
                            endBounds = destPanel.ClientRectangleAtMDIFrame;
                        }
                    }
                    else
                    {
                        if (m_bDragOnVirtual)
                        {
                            FlexPanel destPanel = TallaTorDockingManager.MDIParent.GetHitPanel();

                            switch (TallaTorDockingManager.DockingID)
                            {
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                                    {
                                        // The panel and the destination each get half of the
                                        // larger of the destination's Width and DockedWidth, less
                                        // 3. Example: 403 wide gives 200 each. Outside a sheet,
                                        // this panel takes the left half of the destination;
                                        // inside one, it takes the bounds at the destination's own
                                        // index.
                                        var parentWidth = destPanel.Width < destPanel.DockedWidth ? destPanel.DockedWidth : destPanel.Width;
                                        var halfWidth = (parentWidth - 3) / 2;

                                        DockedWidth = InitialDockedWidth = halfWidth;
                                        destPanel.DockedWidth = destPanel.InitialDockedWidth = halfWidth;

                                        var parentSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(destPanel);

                                        if (parentSheet == null)
                                        {
                                            var bounds = destPanel.BoundsAtMDIFrame;
                                            endBounds = new Rect(bounds.Left, bounds.Top, bounds.Width / 2, bounds.Height);
                                        }
                                        else
                                        {
                                            var index = parentSheet.GetPageIndex(destPanel);

                                            endBounds = parentSheet.GetChildPanelBoundsAtMDIFrame(this, this, this, index);
                                        }
                                    }
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                                    {
                                        // Same halving as the left case, but this panel goes to
                                        // the right half, or to the index after the destination
                                        // inside a sheet.
                                        var parentWidth = destPanel.Width < destPanel.DockedWidth ? destPanel.DockedWidth : destPanel.Width;
                                        var halfWidth = (parentWidth - 3) / 2;

                                        DockedWidth = InitialDockedWidth = halfWidth;
                                        destPanel.DockedWidth = destPanel.InitialDockedWidth = halfWidth;

                                        var parentSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(destPanel);

                                        if (parentSheet == null)
                                        {
                                            var bounds = destPanel.BoundsAtMDIFrame;
                                            endBounds = new Rect(bounds.Left + bounds.Width / 2, bounds.Top, bounds.Width / 2, bounds.Height);
                                        }
                                        else
                                        {
                                            var index = parentSheet.GetPageIndex(destPanel);
                                            endBounds = parentSheet.GetChildPanelBoundsAtMDIFrame(this, this, this, index + 1);
                                        }
                                    }
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                                    {
                                        // Vertical version: both heights become half of the larger
                                        // of Height and DockedHeight, less 3, and this panel takes
                                        // the top half or the destination's index.
                                        var parentHeight = destPanel.Height < destPanel.DockedHeight ? destPanel.DockedHeight : destPanel.Height;
                                        var halfHeight = (parentHeight - 3) / 2;

                                        DockedHeight = InitialDockedHeight = halfHeight;
                                        destPanel.DockedHeight = destPanel.InitialDockedHeight = halfHeight;

                                        var parentSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(destPanel);

                                        if (parentSheet == null)
                                        {
                                            var bounds = destPanel.BoundsAtMDIFrame;
                                            endBounds = new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height / 2);
                                        }
                                        else
                                        {
                                            var index = parentSheet.GetPageIndex(destPanel);
                                            endBounds = parentSheet.GetChildPanelBoundsAtMDIFrame(this, this, this, index);
                                        }
                                    }
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                                    {
                                        // Bottom half, or the index after the destination when
                                        // inside a sheet.
                                        var parentHeight = destPanel.Height < destPanel.DockedHeight ? destPanel.DockedHeight : destPanel.Height;
                                        var halfHeight = (parentHeight - 3) / 2;

                                        DockedHeight = InitialDockedHeight = halfHeight;
                                        destPanel.DockedHeight = destPanel.InitialDockedHeight = halfHeight;

                                        var parentSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(destPanel);

                                        if (parentSheet == null)
                                        {
                                            var bounds = destPanel.BoundsAtMDIFrame;
                                            endBounds = new Rect(bounds.Left, bounds.Top + bounds.Height / 2, bounds.Width, bounds.Height / 2);
                                        }
                                        else
                                        {
                                            var index = parentSheet.GetPageIndex(destPanel);

                                            endBounds = parentSheet.GetChildPanelBoundsAtMDIFrame(this, this, this, index + 1);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // A plain edge dock asks the manager for this panel's docked bounds.
                            endBounds = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, false);
                        }
                    }

                    // The IDs behind come from the current order in the settings, not from a
                    // snapshot, on the panel's new side.
                    var lsIDs = TallaTorUtil.GetAllIDsRightAfter(ID, FlexDock, TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs);

                    double hostDimensionAfterScale = double.NaN;

                    // With FullView on, the animate panel takes the new side, or the destination's
                    // side for stack and split drops.
                    if (TallaTorDockingManager.Settings.FullView)
                    {
                        m_AnimatePanel.FlexDock = FlexDock;

                        var destPanel = TallaTorDockingManager.HitPanel;
                        if (m_bDragOnStack || m_bDragOnVirtual)
                        {
                            if (destPanel != null)
                            {
                                m_AnimatePanel.FlexDock = destPanel.FlexDock;
                            }
                        }

                        // For a split, the destination becomes a related panel and animates to the
                        // half it keeps. Example: a LEFT split of a destination 400 wide at x =
                        // 100 moves it to x = 300 with width 200; this half ignores the 3
                        // subtracted above.
                        if (m_bDragOnVirtual)
                        {
                            m_lsRelatedPanels.Add(destPanel);
                            destPanel.SaveStartVirtualPageInfo();

                            var bounds = destPanel.BoundsAtMDIFrame;
                            Rect exactBounds = Rect.Empty;

                            switch (TallaTorDockingManager.DockingID)
                            {
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                                    exactBounds = new Rect(bounds.Left + bounds.Width / 2, bounds.Top, bounds.Width / 2, bounds.Height);
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                                    exactBounds = new Rect(bounds.Left, bounds.Top, bounds.Width / 2, bounds.Height);
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                                    exactBounds = new Rect(bounds.Left, bounds.Top + bounds.Height / 2, bounds.Width, bounds.Height / 2);
                                    break;
                                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                                    exactBounds = new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height / 2);
                                    break;
                            }

                            destPanel.EndVirtualPageBoundsAtMDIFrame = exactBounds;
                        }
                        else if (!m_bDragOnStack)
                        {
                            switch (m_AnimatePanel.FlexDock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        hostDimensionAfterScale = endBounds.Width;
                                        break;
                                    }
                                default:
                                    {
                                        hostDimensionAfterScale = endBounds.Height;
                                        break;
                                    }
                            }

                            TranslateBehindPanels(lsIDs, hostDimensionAfterScale, true);
                        }
                    }

                    m_AnimatePanel.Animated(lsIDs, null, fromBounds, endBounds, true);
                }

                TallaTorDockingManager.HideDockingSymbolControls();

                // Reset here and set again by the later phase, so waiters on this panel's Event
                // block until the drop is fully applied.
                Event.Reset();

                Thread threadMoveFinishedOp = new Thread(new ThreadStart(FinishMovingThreadProc));
            
                m_lsThreads.Add(threadMoveFinishedOp);

                threadMoveFinishedOp.Start();
            }
            else
            {
                // Floating drop: no later phase runs, so the sheet parents, drag flags, hit panel
                // and the manager's docking symbol and moving state are all cleared here.
                ParentVirtualSheetID = -1;
                ParentTabSheetID = -1;
                DuringMoving = false;
                m_bDragOnStack = false;
                m_bDragOnVirtual = false;
                m_DragHitPanel = null;
                TallaTorDockingManager.HideDockingSymbolControls();
                TallaTorDockingManager.DockingID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
                TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
                TallaTorDockingManager.MovingControl = false;
                TallaTorDockingManager.ForcedActiveControl = null;
            }

            // After the first layout, a panel that ends docked on a real side or in a sheet drops
            // its stored historical virtual-page entry (unless it is itself a virtual sheet) and
            // its historical tab-sheet entry.
            if (FirstLayoutDone)
            {
                if ((m_nFlexDock != FLEX_DOCKING_ALIGN.NONE && m_nFlexDock != FLEX_DOCKING_ALIGN.UNDEFINED) || m_bDragOnVirtual || m_bDragOnStack || InsertIntoSheet)
                {
                    if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        TallaTorDockingManager.RemoveHistoricalVirtualPageID(ID);
                    }
                    TallaTorDockingManager.RemoveHistoricalPanelSheetPageID(-1, ID);
                }
            }
        }

        /// <summary>
        /// Worker for a completed drop; it follows the same steps as AbortMovingThreadProc (wait,
        /// remove itself, post to the dispatcher) but carries no state, because FinishMoving reads
        /// the panel's own fields.
        /// </summary>
        internal void FinishMovingThreadProc()
        {
            Thread.BeginCriticalRegion();

            var animatePanel = m_AnimatePanel;
            if (animatePanel != null)
                WaitHandle.WaitAll(new ManualResetEvent[] { animatePanel.Event });

            Thread t = Thread.CurrentThread;

            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(t))
                {
                    m_lsThreads.Remove(t);
                }
            }
      
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate() 
            {
                FinishMoving(this);
            });

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static forwarder for the dispatcher delegate, calling the instance FinishMoving on the
        /// given panel.
        /// </summary>
        internal static void FinishMoving(FlexPanel panel)
        {
            panel.FinishMoving();
        }
    }
}
