/*
 * Ends toolbar drags, closes and pops up toolbars, edits the toolbar's item list during
 * customization, records default item IDs, and restores state from saved settings. Docked moves
 * and animated closes share one pattern. The method resets Event, starts a worker thread recorded
 * in m_lsThreads, and lets m_AnimateToolBar play. The worker waits on the animator's event,
 * removes itself from m_lsThreads under m_LockRemoveThread, and posts the final step to the MDI
 * parent's dispatcher. That final step calls Event.Set. In full-view layouts on the MDI frame,
 * neighbouring toolbars go into m_lsRelatedToolBars with start and end bounds, or neighbouring
 * panels, auto-hide bars and strips are translated by the toolbar's thickness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Threading;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Interaction;
using TallaTor.SystemManager;

namespace TallaTor 
{
    public partial class FlexToolBar: System.Windows.Controls.Panel {

        /// <summary>
        /// Ends a drag by clearing the hit-test state, removing the drag outline and releasing
        /// mouse capture. A docked toolbar gets a target rectangle from its prospective container
        /// and is animated there from its current bounds, and a worker thread running
        /// FinishMovingThreadProc completes the move. A floating toolbar only stores its location
        /// and clears the manager's moving flags. The parent container is then refreshed.
        /// </summary>
        protected virtual void FinishMovingToolBar()
        {
            HitResult = HitTestValues.HTNOWHERE;
            // The outline is detached only when it is currently attached to a parent.
            if (m_VirtualShape.Parent != null)
            { 
                TallaTorUtil.DisConnectFromParent(m_VirtualShape);
            }
            VirtualID = -1;
            Opacity = 1;
            m_bDoneFirstPanelMove = false;
            ReleaseMouseCapture();

            FrameworkElement element = Parent as FrameworkElement;
            if (IsDocked())
            {
                
                // Captured before the toolbar is detached below, because this is where the
                // animation starts.
                Rect rcSrcAtMDIFrame = BoundsAtMDIFrame;

                Rect rcScreen = new Rect();
                m_DragHitObject = null;
                // The comparison is exact, so Shift alone targets a panel and Control alone
                // targets a document. Any other combination, including Shift+Control, leaves
                // m_DragHitObject null and docks to the MDI frame.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    m_DragHitObject = TallaTorDockingManager.GetToolBarProspectiveDockedPanel(this);
                }
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    m_DragHitObject = TallaTorDockingManager.GetToolBarProspectiveDockedDocument(this);
                }
                if (m_DragHitObject != null)
                {
                    // For a panel and for a document alike, the insert position, target virtual
                    // strip and strip index are reset and filled by ref from the container. The
                    // same three values then produce the destination rectangle.
                    if (m_DragHitObject is FlexPanel)
                    {
                        FlexPanel panel = (FlexPanel)m_DragHitObject;
                        m_DragHitVirtualToolStrip = null;
                        m_nDragHitToolStripIndex = -1;
                        panel.GetToolBarInsertPosition(FlexDock, ref m_nInsertPos, ref m_DragHitVirtualToolStrip, ref m_nDragHitToolStripIndex);
                        rcScreen = panel.GetChildToolBarBoundsAtMDIFrame(this, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex, false);
                    }
                    else if (m_DragHitObject is FlexDocument)
                    {
                        FlexDocument document = (FlexDocument)m_DragHitObject;
                        m_DragHitVirtualToolStrip = null;
                        m_nDragHitToolStripIndex = -1;
                        document.GetToolBarInsertPosition(FlexDock, ref m_nInsertPos, ref m_DragHitVirtualToolStrip, ref m_nDragHitToolStripIndex);
                        rcScreen = document.GetChildToolBarBoundsAtMDIFrame(this, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex, false);
                    }
                }
                else
                { //dock to screen.
                    // With no panel or document under the drag, the MDI parent frame itself
                    // supplies the insert position and destination.
                    m_DragHitVirtualToolStrip = null;
                    m_nDragHitToolStripIndex = -1;
                    TallaTorDockingManager.MDIParent.GetToolBarInsertPosition(FlexDock, ref m_nInsertPos, ref m_DragHitVirtualToolStrip, ref m_nDragHitToolStripIndex);
                    rcScreen = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex, false);
                }

                // Full-view path: the toolbar belongs to the MDI frame, no panel or document was
                // targeted, and the toolbar is not hidden on its side. The surrounding content is
                // moved to make room for it.
                if (TallaTorDockingManager.Settings.FullView
                    && (ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME)
                    && m_DragHitObject == null
                    && !TallaTorUtil.IsToolBarHiden(this, FlexDock))
                {
                    if (IsDocked())
                    {
                        List<long> vstripids = new List<long>();
                        if (m_DragHitVirtualToolStrip != null)
                        {
                            // vstripids holds the strips after the target strip. With m_nInsertPos
                            // 0 the target strip's own ID is added as well. Otherwise every other
                            // toolbar in that strip is collected with its current and post-insert
                            // bounds, so those toolbars can be animated individually.
                            vstripids = TallaTorUtil.GetVirtualToolStripIDsRightAfter(m_DragHitVirtualToolStrip.ID, FlexDock);
                            if (m_nInsertPos == 0)
                            {
                                vstripids.Add(m_DragHitVirtualToolStrip.ID);
                            }
                            else
                            {

                                int nCount = m_DragHitVirtualToolStrip.GetToolBarsCount();
                                for (int i = 0; i < nCount; ++i)
                                {//insert into the middle.
                                    FlexToolBar toolTemp = m_DragHitVirtualToolStrip.GetToolBar(i);
                                    if (toolTemp == this) continue;
                                    m_lsRelatedToolBars.Add(toolTemp);
                                    toolTemp.StartAnimationBoundsAtMDIFrame = m_DragHitVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolTemp);
                                    toolTemp.EndAnimationBoundsAtMDIFrame = m_DragHitVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolTemp, toolTemp.FlexDock, this, m_nDragHitToolStripIndex);
                                }
                            }
                        }

                        List<long> panelids = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FlexDock);
                        List<long> barids = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FlexDock);


                        // An animation starts when there is no target strip, when the insert
                        // position is 0, or when related toolbars were collected. A nonzero insert
                        // into a strip that holds only this toolbar starts none here.
                        if (m_DragHitVirtualToolStrip == null
                            || m_nInsertPos == 0
                            || m_lsRelatedToolBars.Count > 0)
                        {
                            double ShiftedPixels = 0;
                             
                            
                            if (m_DragHitVirtualToolStrip != null)
                            {
                                if (!m_DragHitVirtualToolStrip.BoundsAtMDIFrame.IsEmpty)
                                {
                                    // The strip adjusts rcScreen by ref so the area lies inside
                                    // the strip and returns the pixels it moved. A nonzero amount
                                    // is applied to the related toolbars so they stay aligned with
                                    // the adjusted rectangle.
                                    ShiftedPixels = m_DragHitVirtualToolStrip.ShiftAreaToMakeSureVisibleInsideVirtualToolStrip(ref rcScreen);
                                    if (ShiftedPixels != 0)
                                    {
                                        ShiftRelatedToolBars(FlexDock, ShiftedPixels);
                                    }
                                }

                            }
                            // When related toolbars exist, the animator gets no ID lists because
                            // those toolbars carry their own start and end bounds. Otherwise the
                            // panels, strips and auto-hide bars are passed to move along with the
                            // toolbar.
                            if (m_lsRelatedToolBars.Count > 0)
                            {
                                m_AnimateToolBar.Animated(null, null, null, rcSrcAtMDIFrame, rcScreen, 0, true, true);
                            }
                            else
                            {
                                m_AnimateToolBar.Animated(panelids, vstripids, barids, rcSrcAtMDIFrame, rcScreen, 0, true, true);
                            }
                            m_AnimateToolBar.FlexDock = FlexDock;

                            if (m_lsRelatedToolBars.Count == 0)
                            {
                                // The shift is the negative toolbar thickness: width for LEFT and
                                // RIGHT, height otherwise. A top-docked toolbar 26 pixels tall
                                // translates the listed panels, bars and strips by -26, the
                                // opposite sign to the shift Close applies. The NaN start value is
                                // always overwritten because the switch has a default branch.
                                Rect boundsAtmainFrame = BoundsAtMDIFrame;
                                double dbShiftPixels = double.NaN;
                                switch (FlexDock)
                                {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        dbShiftPixels = -boundsAtmainFrame.Width;
                                        break;

                                    default:
                                        dbShiftPixels = -boundsAtmainFrame.Height;
                                        break;
                                }
                               
                                TallaTorDockingManager.TranslatePanels(panelids, dbShiftPixels , false);
                                TallaTorDockingManager.TranslateAutoHidenBars(barids, dbShiftPixels, false);
                                TallaTorDockingManager.TranslateVirtualToolStrips(vstripids, dbShiftPixels , false);                     
                            }
                        }
                        // Uses the parent captured before any detaching, since Parent no longer
                        // refers to it after DisConnectFromParent.
                        UpdateParentFloatingPanel(element);
                    }
                    // In this branch the toolbar is detached only after its own bounds were read
                    // for the shift above.
                    TallaTorUtil.DisConnectFromParent(this);
                }
                else
                {
                    // Outside full view the toolbar is detached first and animated from the bounds
                    // captured before detaching.
                    TallaTorUtil.DisConnectFromParent(this);

                    if (m_DragHitVirtualToolStrip != null)
                    {
                        if (!m_DragHitVirtualToolStrip.BoundsAtMDIFrame.IsEmpty)
                        {
                            m_DragHitVirtualToolStrip.ShiftAreaToMakeSureVisibleInsideVirtualToolStrip(ref rcScreen);
                        }
                    }

                    m_AnimateToolBar.Animated(null, null, null, rcSrcAtMDIFrame, rcScreen, 0, true, true);

                    m_AnimateToolBar.FlexDock = FlexDock;

                }


                // The toolbar stays invisible while the animator plays. Event is reset so anything
                // waiting on it blocks until the move completes. The thread is recorded in
                // m_lsThreads so it can be tracked until it removes itself.
                MakeInvisible();

                Event.Reset();

                Thread closeThread = new Thread(new ThreadStart(FinishMovingThreadProc));
                m_lsThreads.Add(closeThread);
                closeThread.Start();
            }
            else
            {
                // A floating drag only records the undocked position and clears the manager's
                // record of a control being moved.
                ToolBarLocation_UnDocked = new Point(Location.X, Location.Y);
                DuringMoving = false;

                TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
                TallaTorDockingManager.ForcedActiveControl = null;
                TallaTorDockingManager.MovingControl = false;
            }

            // After the worker is started, the container named by ParentType is refreshed, or the
            // whole layout is recalculated for the MDI frame.
            if (IsDocked())
            {
                switch (ParentType)
                {
                    case TOOLBAR_PARENT_TYPE.PANEL:
                        FlexPanel panel = ParentContainer as FlexPanel;
                        panel.Refresh();
                        break;

                    case TOOLBAR_PARENT_TYPE.DOCUMENT:
                        FlexDocument document = ParentContainer as FlexDocument;
                        document.Refresh();
                        break;

                    case TOOLBAR_PARENT_TYPE.MDIFRAME:
                        if (IsDocked())
                        {
                            TallaTorDockingManager.RecalculateAndRelayoutAll();
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Does nothing in design mode. Otherwise it drops the tooltip reference and clears Items.
        /// CloseToolBar calls it when the layout is not persistent or the toolbar is destroyed.
        /// </summary>
        protected virtual void CleanUp()
        {
            if (DesignMode)
            {
                return;
            }
            if (ToolTipControl != null)
            {
                ToolTipControl = null;
            }
            Items.Clear();
        }
        /// <summary>
        /// Closing makes repeated calls return at once, and design mode never closes. The animation
        /// runs from dest, the toolbar's present or expected bounds, to start, a button-sized
        /// rectangle at the MDI system button, so the toolbar appears to shrink into that button.
        /// CloseThreadProc then finishes the close on a worker thread.
        /// </summary>
        public virtual void Close()
        {
            if (Closing
                || DesignMode)
            {
                return;
            }

            TallaTorDockingManager.CloseToolBar(ID);
            Closing = true;
            if (!DesignMode
                && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                // While the MDI frame itself is closing, outstanding worker threads are released
                // before this close proceeds.
                ReleaseAllThreads();
            }

            // Without animation the close runs synchronously and no worker thread is started.
            if (NoAnimate)
            {
                CloseToolBar(false);
                return;
            }

            // dest is resolved in order. A hidden panel gives its hidden bounds, an auto-hide
            // panel or a minimized document gives the toolbar's bounds inside it, and a toolbar
            // hidden on its side gives its hidden bounds. A toolbar that still has a parent gives
            // its current bounds, and a rebuild from saved layout below is the last resort.
            Rect dest = Rect.Empty;
            FrameworkElement element = Parent as FrameworkElement;
            object container = ParentContainer;
            if (container != null)
            {
                if (container is FlexPanel)
                {
                    FlexPanel panel = container as FlexPanel;
                    if (TallaTorUtil.IsPanelHiden(panel))
                    {
                        dest = GetHidenBoundsAtMDIFrame(panel.FlexDock, FlexDock);
                    
                    }
                    else if (panel.AutoHide)
                    {
                        dest = panel.GetChildToolBarBoundsAtMDIFrame(this, FLEX_DOCKING_ALIGN.UNDEFINED, -1, -1, false);
                    }
                }
                else if (container is FlexDocument)
                {
                    FlexDocument doc = container as FlexDocument;
                    if (doc.DocumentState == WindowState.Minimized)
                    {
                        dest = doc.GetChildToolBarBoundsAtMDIFrame(this, FLEX_DOCKING_ALIGN.UNDEFINED, -1, -1, true);
                    }
                }
            }
            if (dest.IsEmpty)
            {
                if (TallaTorUtil.IsToolBarHiden(this, FlexDock))
                {
                    dest = GetHidenBoundsAtMDIFrame(FlexDock, FlexDock);
                }
                else if (Parent != null)
                {
                    dest = BoundsAtMDIFrame;
                }
            }
            if (dest.IsEmpty)
            {
                // Rebuilds the position from the saved strip settings. A parent ID of -1 means the
                // MDI frame. Otherwise the ID is tried as a panel and then as a document, and dest
                // stays empty if neither exists.
                VTSSettings  vss = null;
                long nPID = -1;
                int nPVTSIndex = -1;
                int nTIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref vss))
                {
                    nPID = vss.PID;
                    nPVTSIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(VirtualID);
                }
                if (nPID == -1)
                {
                    dest = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, FlexDock, nPVTSIndex, nTIndex, true);
                }
                else
                {
                    FlexPanel fp = TallaTorDockingManager.GetPanelByID(nPID);
                    if (fp != null)
                    {
                        dest = fp.GetChildToolBarBoundsAtMDIFrame(this, FlexDock, nPVTSIndex, nTIndex, false);
                    }
                    else
                    {
                        FlexDocument fd = TallaTorDockingManager.GetDocumentByID(nPID);
                        if (fd != null)
                        {
                            dest = fd.GetChildToolBarBoundsAtMDIFrame(this, FlexDock, nPVTSIndex, nTIndex, false);
                        }
                    }
                }
            }
            // The top-left is clamped to at least 0, or is 0,0 when the system button has no
            // bounds. A button at (-3, 4) gives a start rectangle at (0, 4) with the default
            // toolbar button size.
            MDICaptionButton button = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rcStartButton = button.BoundsAtMDIFrame;
            Rect start = new Rect(rcStartButton.IsEmpty ? 0: Math.Max(0, rcStartButton.Left),
                rcStartButton.IsEmpty ? 0 : Math.Max(0, rcStartButton.Top),
                            SystemManager.FlexParameters.DefaultToolBarButtonSize.Width,
            SystemManager.FlexParameters.DefaultToolBarButtonSize.Height);

            // No animation is started unless the animator exists and the MDI window's source is
            // initialized. CloseThreadProc waits on the animator only when the animator has a
            // parent.
            if (m_AnimateToolBar != null
                && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                TOOLBAR_PARENT_TYPE type = ParentType;
                if (TallaTorDockingManager.Settings.FullView
                    && type == TOOLBAR_PARENT_TYPE.MDIFRAME
                    && FlexDock != FLEX_DOCKING_ALIGN.NONE
                    && !TallaTorUtil.IsToolBarHiden(this, FlexDock))
                {
                    // As in FinishMovingToolBar, the other toolbars in this strip record their
                    // bounds with and without this toolbar so they can close the gap it leaves.
                    VirtualToolStrip virtualStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                    if (virtualStrip != null)
                    {
                        int nCount = virtualStrip.GetToolBarsCount();
                        for (int i = 0; i < nCount; ++i)
                        {//insert into the middle.
                            FlexToolBar toolTemp = virtualStrip.GetToolBar(i);
                            if (toolTemp == this) continue;
                            m_lsRelatedToolBars.Add(toolTemp);
                            toolTemp.StartAnimationBoundsAtMDIFrame = virtualStrip.GetChildToolBarBoundsAtMDIFrame(toolTemp);
                            toolTemp.EndAnimationBoundsAtMDIFrame = virtualStrip.GetChildToolBarBoundsAtMDIFrame(toolTemp, toolTemp.FlexDock, this);
                        }
                    }
                    List<long> vstripids = TallaTorUtil.GetVirtualToolStripIDsRightAfter(VirtualID, FlexDock);
                    List<long> panelids = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FlexDock);
                    List<long> barids = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FlexDock);

                    // If this is the only toolbar in its strip, the neighbouring panels, bars and
                    // later strips are passed to the animator and shifted. If other toolbars
                    // remain, only those toolbars are animated and the ID lists are replaced by
                    // null.
                    if (virtualStrip != null
                        && !dest.IsEmpty 
                        && !start.IsEmpty)
                    {
                        if (virtualStrip.GetToolBarsCount() == 1 
                            || m_lsRelatedToolBars.Count > 0)
                        {

                            
                            m_AnimateToolBar.Animated(m_lsRelatedToolBars.Count > 0 ? null : panelids, 
                                m_lsRelatedToolBars.Count > 0 ? null : vstripids, 
                                m_lsRelatedToolBars.Count > 0? null: barids, 
                                dest, start, 0, true, false);

                            m_AnimateToolBar.FlexDock = FlexDock;
                            if (m_lsRelatedToolBars.Count == 0)
                            {
                                // The shift is the positive thickness, the reverse of
                                // FinishMovingToolBar. A left-docked toolbar 30 pixels wide moves
                                // the listed items by +30.
                                Rect boundsAtmainFrame = BoundsAtMDIFrame;
                                double dbShiftPixels = double.NaN;
                                switch (FlexDock)
                                {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        dbShiftPixels = boundsAtmainFrame.Width;
                                        break;

                                    default:
                                        dbShiftPixels = boundsAtmainFrame.Height;
                                        break;
                                }

                                TallaTorDockingManager.TranslatePanels(panelids, dbShiftPixels, false);
                                TallaTorDockingManager.TranslateAutoHidenBars(barids, dbShiftPixels, false);
                                TallaTorDockingManager.TranslateVirtualToolStrips(vstripids, dbShiftPixels, false);
                                
                            }
                        }
                    }
                    // Detaching and updating the floating parent happen even when no animation was
                    // started because dest or start was empty.
                    TallaTorUtil.DisConnectFromParent(this);
                    UpdateParentFloatingPanel(element);
                }
                else
                {
                    TallaTorUtil.DisConnectFromParent(this);
                    m_AnimateToolBar.Animated(null, null, null, dest, start, 0, true, false);
                    m_AnimateToolBar.FlexDock = FlexDock;
                }
            }
            // The same reset-then-thread sequence as a docked move. The worker ends by dispatching
            // CloseToolBar, which sets Event.
            Event.Reset();
            Thread closeThread = new Thread(new ThreadStart(CloseThreadProc));
            m_lsThreads.Add(closeThread);
            closeThread.Start();
        }
        /// <summary>
        /// Runs on the worker thread. It blocks until the animator signals its event, removes
        /// itself from m_lsThreads under m_LockRemoveThread, and posts the final close to the MDI
        /// parent's dispatcher at Input priority so UI objects are touched only on their own
        /// thread. The critical region tells the runtime host that aborting this thread here could
        /// affect other work.
        /// </summary>
        internal void CloseThreadProc()
        {
            Thread.BeginCriticalRegion();
            if (m_AnimateToolBar != null 
                && m_AnimateToolBar.Parent != null)
            {
                // WaitAll on a single handle waits like WaitOne on it, with no timeout.
                WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateToolBar.Event });
            }

            Thread thCurrent = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thCurrent))
                {
                    m_lsThreads.Remove(thCurrent);
                }
            }

            // BeginInvoke only queues the call, so this thread ends without waiting for the close
            // to run.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                           System.Windows.Threading.DispatcherPriority.Input, new System.Action(delegate { FlexToolBar.CloseToolBar(this); })); 

            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static entry point used by the dispatched delegate. It always passes false, so a
        /// dispatched close never counts as a destroy.
        /// </summary>
        static internal void CloseToolBar(FlexToolBar toolbar)
        {
            toolbar.CloseToolBar(false);
        }
        /// <summary>
        /// Removes the toolbar from its virtual strip and refreshes the strip. A persistent layout
        /// that is not being destroyed is hidden and dropped from the manager but keeps its
        /// settings. Otherwise the settings and historical ID are removed and the items are
        /// cleared. The last step signals Event for anything waiting on this close.
        /// </summary>
        internal virtual void CloseToolBar(bool bDestroyed)
        {
            ReleaseAllThreads();

            VirtualToolStrip vitrual = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (vitrual != null)
            {
                vitrual.Remove(this, false);
                vitrual.Refresh();
            }
            if (ResourcesManager.IsObjectLayoutPersistent(ID) &&
                !bDestroyed)
            {
                HideToolBar();
                TallaTorDockingManager.RemoveToolBar(this);
            }
            else
            {
                TallaTorDockingManager.RemoveToolBar(this);
                TallaTorDockingManager.RemoveToolBarSettings(ref m_ToolBarSettings);
                TallaTorDockingManager.RemoveHistoricalToolBarID(-1, ID);
                CleanUp();
            }
            TallaTorUtil.DisConnectFromParent(this);

            //after closing toolBar we must set the firstlayoutdone false
            FirstLayoutDone = false;

            Event.Set();
        }

        /// <summary>
        /// nIndex is a slot in the list as it was before the move, from 0 to Count, so Count places
        /// the button last. Unknown buttons and out-of-range slots are ignored.
        /// </summary>
        private void MoveItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (!Items.Contains(button)) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;
            int nCurIndex = Items.IndexOf(button);
            // Moving backward (or onto its own slot) needs no adjustment because removal does not
            // disturb positions before the current index.
            if (nCurIndex >= nIndex)
            {
                Items.Remove(button);
                Items.Insert(nIndex, button);
            }
            else
            {
                // Moving forward: removing the button shifts the later items left by one, so the
                // target slot drops by one. In [A,B,C,D], moving A to 3 removes A to give [B,C,D]
                // and inserts at 2, which gives [B,C,A,D], just before D.
                Items.Remove(button);
                Items.Insert(nIndex - 1, button);
            }

        }
        /// <summary>
        /// Inserts an item built from the button's original. A null button, a button already in
        /// Items, or an out-of-range index is ignored. A clone is inserted when the original is
        /// owned elsewhere, the argument is not the original itself, and the original sits outside
        /// this toolbar. Otherwise the generated item is inserted and this toolbar's Items becomes
        /// the original's owner.
        /// </summary>
        protected void InsertItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null) return;
            if (Items.Contains(button)) return;
            if (nIndex < 0 || nIndex > Items.Count()) return;
            FlexToolBarBaseButton original = TorsaVoToolItemManager.GetOriginalButton(button);

            FlexToolBarBaseButton obj = GenerateItem(original);
            FlexToolBarBaseButton ret = null;
            if (original.Owner != null 
                && button != original
                && original.Parent != this)
            {
                ret = TorsaVoToolItemManager.CloneItem(obj, false);
            }
            else
            {
                ret = obj;
                original.Owner = Items;             
            }
            ret.Visibility = Visibility.Visible;
            Items.Insert(nIndex, ret);

        }
        /// <summary>
        /// Differs from InsertItem by skipping the Contains check and the test that the argument is
        /// not the original. An original that is owned and parented elsewhere is cloned even when
        /// it is passed in directly.
        /// </summary>
        internal void CopyItem(int nIndex, FlexToolBarBaseButton button)
        {
            if (button == null) return;
        
            if (nIndex < 0 || nIndex > Items.Count()) return;
            FlexToolBarBaseButton original = TorsaVoToolItemManager.GetOriginalButton(button);

            FlexToolBarBaseButton obj = GenerateItem(original);
            FlexToolBarBaseButton ret = null;
            if (original.Owner != null 
                && original.Parent != this)
            {
                ret = TorsaVoToolItemManager.CloneItem(obj, false);
            }
            else
            {
                ret = obj;
                original.Owner = Items;                
            }
            ret.Visibility = Visibility.Visible;
            Items.Insert(nIndex, ret);

        }
        /// <summary>
        /// Only a boxed TOOLCONTAINER_TYPEID of DROPDOWNBUTTON, SPLITBUTTON or SUBMENU is accepted,
        /// and the type is checked before the index. SUBMENU is created as a drop-down button. The
        /// new container becomes the customization selection, and its submenu opens straight away
        /// when it is a drop-down.
        /// </summary>
        internal void CreateItem(int nIndex, object obj)
        {
            if (!(obj is TOOLCONTAINER_TYPEID)) return;
            TOOLCONTAINER_TYPEID type = (TOOLCONTAINER_TYPEID)obj;
            switch (type)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    break;

                default:
                    return;
            }

            if (nIndex < 0 || nIndex > Items.Count()) return;
            if (type == TOOLCONTAINER_TYPEID.SUBMENU)
            {
                type = TOOLCONTAINER_TYPEID.DROPDOWNBUTTON;
            }
            FlexBaseToolItem ret = TorsaVoToolItemManager.CreateCustomizationContainer(type);
            ret.Visibility = Visibility.Visible;
            Items.Insert(nIndex, ret);
            TorsaVoToolItemManager.SelectedItemDuringCustomization = ret;
            if (ret is BaseDropDownButton)
            {
                BaseDropDownButton menu = ret as BaseDropDownButton;
                menu.ShowSubMenu();
            }

        }
        /// <summary>
        /// An open submenu is closed before the item leaves Items. Cloned buttons are unregistered
        /// and destroyed. An original keeps its Owner when it is moving to another container or is
        /// owned by another list, and loses it only when this list owned it and it is not moving.
        /// The toolbar is then re-measured.
        /// </summary>
        internal void DeleteItem(UIElement element, bool bMoveToOtherContainer)
        {

            if (!Items.Contains(element)) return;

            if (element is BaseDropDownButton)
            {
                BaseDropDownButton menu = element as BaseDropDownButton;
                menu.CloseSubMenu(true);
            }
            Items.Remove(element);

            if (element is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton button = (element as FlexToolBarBaseButton);
                if (button.IsClonedItem)
                {
                    TorsaVoToolItemManager.RemoveToolItem(button);
                    button.Destroy(false);
                    button = null;
                }
                else if (!bMoveToOtherContainer
                        && button.Owner == Items)
                {
                    button.Owner = null;
                }
            }

            // The size is measured for the current dock side. An empty result leaves Width and
            // Height unchanged and skips the refresh.
            Size before = MeasureSize(false, FlexDock);
            if (!before.IsEmpty)
            {
                Width = before.Width;
                Height = before.Height;
                Refresh();
            }
        }
        /// <summary>
        /// Clears Items directly, with none of the per-item owner reset or clone destruction that
        /// DeleteItem performs.
        /// </summary>
        internal void RemoveAllItemBeforeClosePermanently()
        {
            Items.Clear();
        }
        /// <summary>
        /// Shows a hidden toolbar as a floating popup at a point in MDI-frame coordinates, outside
        /// design mode only. It is registered as hibernant, given FlexDock NONE, parented to the
        /// MDI frame and brought to the front. Its first layout runs if it has not been done.
        /// </summary>
        internal void Popup(Point ptLocationAtMDIFrameCoord)
        {

            if (DesignMode) return;
            if (!m_bHidden) return;

            TallaTorDockingManager.AddHibernantToolBar(this);

            FlexDock = FLEX_DOCKING_ALIGN.NONE;
            Location = ptLocationAtMDIFrameCoord;

            // Settings are created when none are found or they were never loaded. Otherwise the
            // saved title is applied.
            if (!TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings)
                || !ToolBarSettings.Loaded
                || ToolBarSettings == null)
            {
                CreateSettings();

            }
            else
            {
                Text = ToolBarSettings.Title;
            }
            TallaTorDockingManager.MDIParent.AddChild(this);
            TallaTorUtil.BringToFront(this);
            Visibility = Visibility.Visible;
            m_bHidden = false;
            Hibernant = true;
            SettingsLoaded = true;
            
            if (!FirstLayoutDone)
            {
                DoFirstLayoutInit(null, null, null);
            }
        }
        /// <summary>
        /// Counterpart of Popup that acts only while Hibernant. It animates the toolbar from its
        /// current bounds down to an empty-container-sized rectangle centred on them.
        /// ClosePopupThreadProc then hides it on the dispatcher.
        /// </summary>
        internal virtual void ClosePopup()
        {

            if (!Hibernant) return;

            TallaTorDockingManager.CloseToolBar(ID);
            Closing = true;
            if (!DesignMode
                && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                ReleaseAllThreads();
            }

            if (NoAnimate)
            {
                    ClosePopupToolBar();
                    return;
            }

            Rect start = BoundsAtMDIFrame;
            Rect dest = Rect.Empty;
            if (FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
                FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
            {
                //vertical
                double dbLeft = (start.Left + start.Right - SystemManager.FlexParameters.EmptyToolItemContainerSize.Height) / 2;
                // A vertical toolbar swaps the container's width and height. Horizontal example:
                // bounds (100,50,200,26) with a 24x22 empty size give left (100+300-24)/2=188 and
                // top (50+76-22)/2=52, so dest is (188,52,24,22).
                double dbTop = (start.Top + start.Bottom - SystemManager.FlexParameters.EmptyToolItemContainerSize.Width) / 2;
                dest = new Rect(dbLeft, dbTop, SystemManager.FlexParameters.EmptyToolItemContainerSize.Height, SystemManager.FlexParameters.EmptyToolItemContainerSize.Width);  
            }
            else
            {
                //horizontal
                double dbLeft = (start.Left + start.Right - SystemManager.FlexParameters.EmptyToolItemContainerSize.Width) / 2;
                double dbTop = (start.Top + start.Bottom - SystemManager.FlexParameters.EmptyToolItemContainerSize.Height) / 2;
                dest = new Rect(dbLeft, dbTop, SystemManager.FlexParameters.EmptyToolItemContainerSize.Width, SystemManager.FlexParameters.EmptyToolItemContainerSize.Height);            
            }
            if (m_AnimateToolBar != null
                && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                // Detaching happens only on the animated path. When no animation starts, the
                // toolbar stays in place until ClosePopupToolBar detaches it.
                TallaTorUtil.DisConnectFromParent(this);
                m_AnimateToolBar.Animated(null,null, null, start, dest, 0, true, false);
                m_AnimateToolBar.FlexDock = FlexDock;
            }

            Event.Reset();
            Thread thread = new Thread(new ThreadStart(ClosePopupThreadProc));
            m_lsThreads.Add(thread);
            thread.Start();
        }
        /// <summary>
        /// The same wait, self-removal and dispatch sequence as CloseThreadProc, finishing with
        /// ClosePopupToolBar instead of CloseToolBar.
        /// </summary>
        internal void ClosePopupThreadProc()
        {
            Thread.BeginCriticalRegion();
            if (m_AnimateToolBar != null
                && m_AnimateToolBar.Parent != null)
            {
                WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateToolBar.Event });
            }

            Thread thCurrent = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thCurrent))
                {
                    m_lsThreads.Remove(thCurrent);
                }
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Input,new System.Action(delegate { FlexToolBar.ClosePopupToolBar(this); }));

            Thread.EndCriticalRegion();
        }
        static internal void ClosePopupToolBar(FlexToolBar toolbar)
        {
            toolbar.ClosePopupToolBar();
        }
        /// <summary>
        /// Hides the toolbar rather than removing it. Setting m_bHidden lets Popup show it again.
        /// Settings take the current ID and title only when the toolbar is not Hibernant, and
        /// Hibernant is not changed here. Event.Set releases anything waiting on the close.
        /// </summary>
        protected virtual void ClosePopupToolBar()
        {
            ReleaseAllThreads();
            TallaTorUtil.DisConnectFromParent(this);
            m_bHidden = true;
            Visibility = Visibility.Hidden;
            if (ToolBarSettings != null && !Hibernant)
            {
                ToolBarSettings.ID = ID;
                ToolBarSettings.Title = Text;
                ToolBarSettings.Loaded = true;
            }

            //after closing toolBar we must set the firstlayoutdone false
            FirstLayoutDone = false;

            Event.Set();
        }
        /// <summary>
        /// The lookup fills m_ToolBarSettings by ref. New settings with this ID are created and
        /// registered only when the lookup fails and no settings object exists yet.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if (!TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings)
                && ToolBarSettings == null)
            {
                ToolBarSettings = new TSSettings();
                ToolBarSettings.ID = ID;            
                TallaTorDockingManager.MDIParent.Settings.AddToolBarSetting(ref m_ToolBarSettings);
            }
        }
        /// <summary>
        /// Records the default layout once. It returns when the arrays already exist, in design
        /// mode, or when Items is empty. Example: button 5, a non-button element, and a visible
        /// clone with ID 12 of original 9 give {5,-1,9} for all items and {5,9} for visible
        /// buttons. A clone always maps to its original's ID.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        { 
            if(DesignMode || m_lsDefaultItemIDs != null)
                return;

            int nCount = Items.Count();
            if (nCount == 0) return;
            
            List<long> lsIDs = new List<long>();
            foreach (UIElement element in Items)
            {
                if (element != null)
                {
                    if (element is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                        long lID = button .ID;
                        if (button.IsClonedItem)
                        {
                            lID = button.OriginalButton.ID;
                        }
                        lsIDs.Add(lID);                    
                    }
                    else
                    {
                        lsIDs.Add(-1);
                    }

                }
            }
            if (lsIDs.Count > 0)
            {
                m_lsDefaultItemIDs = new long[lsIDs.Count];
                lsIDs.CopyTo(m_lsDefaultItemIDs);
            }
            // Visible buttons are counted first so the second array can be sized exactly.
            int nVisibleToolItemCount = 0;
            foreach (UIElement element in Items)
            {
                if(element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    if (button.Visibility == Visibility.Visible) {
                        ++nVisibleToolItemCount;
                    } 
                }           
            }
            // With no visible buttons the visible-ID array is left as it was.
            if (nVisibleToolItemCount == 0) return;
            m_lsDefaultVisibleItemIDs = new long[nVisibleToolItemCount];
            int nIndex = 0;
            foreach (UIElement element in Items)
            {
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    if (button.Visibility == Visibility.Visible)
                    {
                        long lID = button.ID;
                        if (button.IsClonedItem)
                        {
                            lID = button.OriginalButton.ID;
                        }
                        m_lsDefaultVisibleItemIDs[nIndex] = lID;
                        ++nIndex;
                    }
                }
            }

        }
        /// <summary>
        /// Returns true when the toolbar should be shown: floating, or docked and loaded into its
        /// parent. Returns false when it is hidden or a panel or document load fails, and in both
        /// cases it joins the manager's invisible toolbars. False is also returned when no settings
        /// exist.
        /// </summary>
        protected bool UpdateFromSettings(bool bShowImmediately)
        {
            if (ToolBarSettings == null) return false;
            
            CreatedByTallaTorSuite = ToolBarSettings.CreatedByTallaTorSuite;
            VirtualID = ToolBarSettings.VID;

            //integrity
            VTSSettings vitual = null;
            // A virtual strip ID with no matching strip settings is reset to -1 on both the
            // toolbar and its settings, which also sends docking to the current ParentType below.
            if (VirtualID != -1)
            {
                if (!TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref vitual))
                {
                    VirtualID = -1;
                    ToolBarSettings.VID = -1;
                }
            }
            ToolBarLocation_UnDocked = ToolBarSettings.UDLoc;
            FlexDock = ToolBarSettings.Dock;
            Text = ToolBarSettings.Title;
            // A hibernant toolbar is always shown, whatever Hidden flag was saved.
            if (Hibernant)
            {
                Hidden = false;
            }
            else
            {
                Hidden = ToolBarSettings.Hidden;
            }
            if (Hidden)
            {
                TallaTorDockingManager.AddInvisibleToolBar(this);
                return false;
            }


            if (!IsDocked())
            {
                // After the first layout, a floating toolbar is moved under the MDI frame's
                // children. Before it, only the location is set.
                if (FirstLayoutDone)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                    TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                }
                Location = ToolBarLocation_UnDocked;
                return true;
            }
           
            // vitual is non-null only when the strip ID survived the integrity check. The strip's
            // previous parent type then decides where the toolbar is loaded.
            TOOLBAR_PARENT_TYPE pt = vitual == null ? ParentType : TallaTorDockingManager.GetPreviousParentTypeByVirtualToolStripID(vitual.ID);
            switch (pt)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    if (!LoadSettingsAsPanelToolBar(bShowImmediately))
                    {
                        HideToolBar();
                        TallaTorDockingManager.AddInvisibleToolBar(this);
                        return false;
                    }
                    break;

                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                    if (!LoadSettingsAsDocumentToolBar(bShowImmediately))
                    {
                        HideToolBar();
                        TallaTorDockingManager.AddInvisibleToolBar(this);
                        return false;
                    }
                    break;

                default:
                    // The MDI-frame loader has no failure result here, so this path always returns
                    // true.
                    LoadSettingsAsMDIWindowToolStrip(bShowImmediately);
                    break;
            }
            return true;
        }
    }
}
