/*
 * Cancels a toolbar drag and returns the toolbar to where it was before the drag began, or to its
 * saved floating position. AbortMovingToolBar clears the drag state and reads the toolbar's
 * earlier strip, parent and indexes from TallaTorDockingManager. If it can animate, it starts the
 * return animation, hides the real toolbar, resets Event and starts a worker thread. That thread
 * waits for the animation to finish and then runs AbortMoving on the dispatcher to reinsert the
 * toolbar and set Event. The same class also shows tooltips through a polling hover timer, moves
 * the selection between buttons with wrap-around, scrolls a button into view, searches buttons and
 * runs a timer-driven slide animation for hidden toolbars.
 */
namespace TallaTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using TallaTor.MathUtil;
    using Microsoft.Windows.Design;

    // ******************************************************
    #region FlexToolBar

    public partial class FlexToolBar : Panel
    {
        /// <summary>
        /// Runs in two stages. This method resets the drag state at once, then works out the
        /// toolbar's current bounds and its target bounds. The target comes from the historical
        /// strip, the MDI frame, a panel, a document, or the undocked location. If an animation can
        /// run, AbortMoving is deferred until it ends. Otherwise the shared moving flags are
        /// cleared here and Event is set right away, without calling AbortMoving.
        /// MovingCtrlDockingAlign must still hold the pre-drag alignment when this runs, because
        /// every lookup below depends on it.
        /// </summary>
        virtual internal void AbortMovingToolBar()
        {
            // Releasing the capture first stops later mouse messages from reaching this toolbar's
            // drag handlers while it is being put back.
            ReleaseMouseCapture();
            Opacity = 1.0;
            DuringMoving = false;
            // The drag outline is detached only when it is still attached to a parent.
            if (m_VirtualShape.Parent != null)
            {
                TallaTorUtil.DisConnectFromParent(m_VirtualShape);
            }

            // Resets the first-move flag so the next drag starts its panel-move handling again.
            m_bDoneFirstPanelMove = false;

            HitResult = HitTestValues.HTNOWHERE;

            TallaTorDockingManager.ForcedActiveControl = null;
            TallaTorDockingManager.MovingControl = false;

            // All three drag reference points get the same invalid marker, so nothing can mistake
            // a stale drag origin for a real position.
            Point ptInvalid = new Point();
            MyUtil.SetPointToInvalid(ref ptInvalid);
            LeftButtonDownToolBarPosAtMDIFrameCoord = ptInvalid;
            LeftButtonDownCursorPosAtMDIFrameCoord = ptInvalid;
            PreCursorPosAtMDIFrameCoord = ptInvalid;

            m_DragHitVirtualToolStrip = null;
            m_nDragHitToolStripIndex = -1;
            m_DragHitObject = null;

            FrameworkElement parent = Parent as FrameworkElement;
            // An undocked start (alignment NONE) makes both the historical strip ID and the strip
            // index -1. The historical-strip branch below is then skipped, and the undocked
            // fallback applies instead.
            long historicalParentVirtualToolStripID = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(ID);
            long previousParentID = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(historicalParentVirtualToolStripID);
            int previousVirtualToolStripIndex = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetPreviousVirtualToolStripIndex(historicalParentVirtualToolStripID);
            int previousToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
            FLEX_DOCKING_ALIGN preMovingFlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;
            bool isParentHiden = false;
            // previousBounds is where the toolbar sits now, after being dragged, and is where the
            // animation starts. newBounds is where it will end, and it stays Empty if no branch
            // below can work it out.
            Rect previousBounds = BoundsAtMDIFrame;
            Rect newBounds = Rect.Empty;
            TOOLBAR_PARENT_TYPE previousParentType = TOOLBAR_PARENT_TYPE.MDIFRAME;
            // Lookup order: the historical strip, if it still exists, reports the slot. If the
            // strip is gone and the old parent ID is -1, the MDI frame computes the slot.
            // Otherwise a panel is tried, and then a document.
            if (historicalParentVirtualToolStripID != -1 && previousToolBarIndex != -1)
            {
                VirtualToolStrip preHistoricalParentVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(historicalParentVirtualToolStripID);
                if (preHistoricalParentVirtualToolStrip != null)
                {
                    // The last argument is true only when the strip's owner is not the MDI frame
                    // itself.
                    newBounds = preHistoricalParentVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(this, preMovingFlexDock, previousToolBarIndex, preHistoricalParentVirtualToolStrip.ParentType != TOOLBAR_PARENT_TYPE.MDIFRAME ? true : false);
                }
                else if (previousParentID == -1)
                {
                    newBounds = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, preMovingFlexDock, previousVirtualToolStripIndex, previousToolBarIndex, true);
                }
                else
                {
                    FlexPanel parentPanel = TallaTorDockingManager.GetPanelByID(previousParentID);
                    if (parentPanel != null)
                    {
                        // A parent that is auto-hidden (or, for a document, minimized) sends the
                        // code to the plain animation branch with no rotation angle.
                        isParentHiden = parentPanel.AutoHide;
                        newBounds = parentPanel.GetChildToolBarBoundsAtMDIFrame(this, preMovingFlexDock, previousVirtualToolStripIndex, previousToolBarIndex, false);
                        previousParentType = TOOLBAR_PARENT_TYPE.PANEL;
                    }
                    else
                    {
                        FlexDocument parentDocument = TallaTorDockingManager.GetDocumentByID(previousParentID);
                        if (parentDocument != null)
                        {
                            isParentHiden = parentDocument.DocumentState == WindowState.Minimized;
                            newBounds = parentDocument.GetChildToolBarBoundsAtMDIFrame(this, preMovingFlexDock, previousVirtualToolStripIndex, previousToolBarIndex, false);
                            previousParentType = TOOLBAR_PARENT_TYPE.DOCUMENT;
                        }
                    }
                }
            }
            else if (TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE)
            {
                Point location = ToolBarLocation_UnDocked;
                Size size = MeasureSize(true, FLEX_DOCKING_ALIGN.NONE);
                newBounds = new Rect(location, size);
            }

            // The animation needs an animator, an initialized MDI window and both rectangles
            // known. If any is missing, the else branch ends the abort at once, without
            // reinserting the toolbar.
            if (m_AnimateToolBar != null && TallaTorDockingManager.MDIParent.SourceInitialized && newBounds.IsEmpty == false && previousBounds.IsEmpty == false)
            {
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    // Hides the docking preview document straight away so it does not stay on
                    // screen during the return animation.
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }

                // The angle rotates the animated image when its orientation changes between the
                // current FlexDock and the target alignment. For example, a toolbar now vertical
                // (LEFT or RIGHT) returning to TOP, BOTTOM or NONE gets -90. A horizontal one
                // returning to LEFT or RIGHT gets 90. Any other pair, same orientation included,
                // keeps 0.
                double angle = 0;
                if (isParentHiden == false)
                {
                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            switch (TallaTorDockingManager.MovingCtrlDockingAlign)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                    angle = 0;
                                    break;
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    angle = 0;
                                    break;
                                case FLEX_DOCKING_ALIGN.TOP:
                                    angle = -90;
                                    break;
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    angle = -90;
                                    break;
                                case FLEX_DOCKING_ALIGN.NONE:
                                    angle = -90;
                                    break;
                            }
                            break;
                        default:
                            switch (TallaTorDockingManager.MovingCtrlDockingAlign)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                    angle = 90;
                                    break;
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    angle = 90;
                                    break;
                            }
                            break;
                    }

                    // Neighbouring strips and panels are moved only in FullView, and only when the
                    // toolbar returns to a visible strip on the MDI frame. Every other case
                    // animates just this toolbar.
                    if (TallaTorDockingManager.Settings.FullView)
                    {
                        if (previousParentType == TOOLBAR_PARENT_TYPE.MDIFRAME && TallaTorUtil.IsToolBarHiden(this, preMovingFlexDock) == false)
                        {
                            // If the animator is still running, it is reversed instead of
                            // restarted, so the image turns around from its current state.
                            if (m_AnimateToolBar.IsAnimating == true)
                            {
                                m_AnimateToolBar.ReverseAnimate(previousBounds, newBounds, angle, true, false);
                            }
                            else
                            {
                                List<long> lsTargetToolStrips;
                                VirtualToolStrip preParentVirtualToolStrip;
                                int nToolBars;
                                int i;
                                FlexToolBar child;
                                List<long> lsTargetFloatingPanels, lsTargetFloatingAutoHidenBars;
                                double nDistanceToMove;
                                Size newSize;
                                double nDistanceToRestore;

                                // Collects the strips at and after the toolbar's old strip index.
                                // They have to shift if that strip has to reappear.
                                lsTargetToolStrips = TallaTorUtil.GetVirtualToolStripIDsRightAfterIndex(previousVirtualToolStripIndex - 1, preMovingFlexDock);
                                preParentVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(historicalParentVirtualToolStripID);
                                if (preParentVirtualToolStrip != null)
                                {
                                    // Each sibling on the old strip is queued in
                                    // m_lsRelatedToolBars. Its start bounds are its present slot,
                                    // and its end bounds are the slot it takes once this toolbar
                                    // is back at previousToolBarIndex. StopAnimateRelatedToolBars
                                    // later stops them and empties the list.
                                    for (nToolBars = preParentVirtualToolStrip.GetToolBarsCount(), i = 0; i < nToolBars; i++)
                                    {
                                        child = preParentVirtualToolStrip.GetToolBar(i);
                                        if (child != this)
                                        {
                                            m_lsRelatedToolBars.Add(child);
                                            child.StartAnimationBoundsAtMDIFrame = preParentVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(child);
                                            child.EndAnimationBoundsAtMDIFrame = preParentVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(child, child.FlexDock, this, previousToolBarIndex);
                                        }
                                    }
                                }

                                lsTargetFloatingPanels = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(preMovingFlexDock);
                                lsTargetFloatingAutoHidenBars = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(preMovingFlexDock);

                                // The cases reaching here are: the strip no longer exists, the
                                // strip holds a single toolbar, or some siblings were queued
                                // above. In any other case only the detach and the floating-panel
                                // update below happen.
                                if (preParentVirtualToolStrip == null ||
                                    (preParentVirtualToolStrip != null && preParentVirtualToolStrip.GetToolBarsCount() == 1) ||
                                    m_lsRelatedToolBars.Count > 0)
                                {
                                    nDistanceToMove = 0;
                                    if (preParentVirtualToolStrip != null)
                                    {
                                        if (preParentVirtualToolStrip.BoundsAtMDIFrame.IsEmpty == false)
                                        {
                                            // The target rectangle is passed by ref and may be
                                            // shifted so that it lies within the strip's visible
                                            // part. The queued siblings are moved by the same
                                            // distance to stay lined up with it.
                                            nDistanceToMove = preParentVirtualToolStrip.ShiftAreaToMakeSureVisibleInsideVirtualToolStrip(ref newBounds);
                                            if (nDistanceToMove != 0)
                                            {
                                                ShiftRelatedToolBars(preMovingFlexDock, nDistanceToMove);
                                            }
                                        }
                                    }

                                    // With siblings present the strip keeps its size, so no outer
                                    // content is handed to the animator. Without siblings the
                                    // floating panels, auto-hide bars and later strips are passed
                                    // so they move aside as the toolbar comes back.
                                    m_AnimateToolBar.Animated(m_lsRelatedToolBars.Count > 0 ? null : lsTargetFloatingPanels,
                                                              m_lsRelatedToolBars.Count > 0 ? null : lsTargetToolStrips,
                                                              m_lsRelatedToolBars.Count > 0 ? null : lsTargetFloatingAutoHidenBars,
                                                              previousBounds, newBounds, angle, true, false);
                                    m_AnimateToolBar.FlexDock = preMovingFlexDock;

                                    // With no siblings the strip must regain the toolbar's
                                    // thickness. That is the measured width for LEFT or RIGHT, the
                                    // height otherwise. For example, a top toolbar measuring 400
                                    // by 26 moves the listed panels, auto-hide bars and strips by
                                    // 26.
                                    if (m_lsRelatedToolBars.Count == 0)
                                    {
                                        newSize = MeasureSize(true, preMovingFlexDock);
                                        nDistanceToRestore = double.NaN;
                                        switch (preMovingFlexDock)
                                        {
                                            case FLEX_DOCKING_ALIGN.LEFT:
                                            case FLEX_DOCKING_ALIGN.RIGHT:
                                                nDistanceToRestore = newSize.Width;
                                                break;
                                            default:
                                                nDistanceToRestore = newSize.Height;
                                                break;
                                        }
                                        TallaTorDockingManager.TranslatePanels(lsTargetFloatingPanels, nDistanceToRestore, true);
                                        TallaTorDockingManager.TranslateAutoHidenBars(lsTargetFloatingAutoHidenBars, nDistanceToRestore, true);
                                        TallaTorDockingManager.TranslateVirtualToolStrips(lsTargetToolStrips, nDistanceToRestore, true);
                                    }
                                }
                            }

                            // The toolbar is detached after the animation has been set up. The
                            // parent captured before detaching is passed on, so its floating panel
                            // can still be resized now that Parent is null.
                            TallaTorUtil.DisConnectFromParent(this);
                            UpdateParentFloatingPanel(parent);
                        }
                        else
                        {
                            TallaTorUtil.DisConnectFromParent(this);
                            m_AnimateToolBar.Animated(null, null, null, previousBounds, newBounds, angle, true, false);
                            m_AnimateToolBar.FlexDock = preMovingFlexDock;
                        }
                    }
                    else
                    {
                        TallaTorUtil.DisConnectFromParent(this);
                        m_AnimateToolBar.Animated(null, null, null, previousBounds, newBounds, angle, true, false);
                        m_AnimateToolBar.FlexDock = preMovingFlexDock;
                    }
                }
                else
                {
                    TallaTorUtil.DisConnectFromParent(this);
                    m_AnimateToolBar.Animated(null, null, null, previousBounds, newBounds, angle, true, false);
                    m_AnimateToolBar.FlexDock = preMovingFlexDock;
                }

                // A zero-size clip hides the real toolbar while the animator draws its image.
                // Event stays reset until AbortMoving sets it. The worker thread is tracked in
                // m_lsThreads and removes itself once the animation's event fires.
                MakeInvisible();
                Event.Reset();
                Thread tAbortMovingToolBar = new Thread(new ThreadStart(AbortMovingThreadProc));
                m_lsThreads.Add(tAbortMovingToolBar);
                tAbortMovingToolBar.Start();
            }
            else
            {
                // When nothing is animated, the shared moving flags are cleared and Event is set
                // right here, and no worker thread is started.
                m_DragHitVirtualToolStrip = null;
                m_nDragHitToolStripIndex = -1;
                m_DragHitObject = null;
                DuringMoving = false;
                TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
                TallaTorDockingManager.ForcedActiveControl = null;
                TallaTorDockingManager.MovingControl = false;
                ReleaseMouseCapture();
                Event.Set();
            }
        }
        /// <summary>
        /// Runs on the worker thread started by AbortMovingToolBar. It blocks until the animator
        /// signals its event, then drops itself from m_lsThreads under m_LockRemoveThread, because
        /// other threads may edit the list too. Finally it queues AbortMoving on the dispatcher at
        /// Input priority, since the visual tree may only be touched on the UI thread.
        /// </summary>
        internal void AbortMovingThreadProc()
        {
            Thread.BeginCriticalRegion();
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateToolBar.Event });
            Thread currentThread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(currentThread) == true)
                {
                    m_lsThreads.Remove(currentThread);
                }
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                                                                            new Action(delegate ()
                                                                            { AbortMoving(this); }
                                                                            ));
            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static entry point used by the dispatcher delegate, so the queued action only needs the
        /// toolbar instance.
        /// </summary>
        internal static void AbortMoving(FlexToolBar toolbar)
        {
            toolbar.AbortMoving();
        }
        /// <summary>
        /// Reinserts the toolbar once the return animation has finished. It repeats the same
        /// lookups as AbortMovingToolBar, so it must run before MovingCtrlDockingAlign is set back
        /// to NONE further down. Its last step clears that value and the other moving flags and
        /// sets Event, so anything waiting on Event resumes only after the toolbar is back in
        /// place.
        /// </summary>
        internal void AbortMoving()
        {
            long historicalParentVirtualToolStripID = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(ID);
            long previousParentID = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(historicalParentVirtualToolStripID);
            int previousVirtualToolStripIndex = TallaTorDockingManager.MovingCtrlDockingAlign == FLEX_DOCKING_ALIGN.NONE ? -1 : TallaTorDockingManager.GetPreviousVirtualToolStripIndex(historicalParentVirtualToolStripID);
            int previousToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
            FLEX_DOCKING_ALIGN preMovingFlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;
            if (historicalParentVirtualToolStripID != -1 && previousToolBarIndex != -1)
            {
                VirtualToolStrip preHistoricalParentVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(historicalParentVirtualToolStripID);

                // FlexDock and VirtualID are written before detaching. FlexDock is written again
                // afterwards, so the insert calls below see the pre-drag alignment.
                FlexDock = preMovingFlexDock;
                VirtualID = historicalParentVirtualToolStripID;
                TallaTorUtil.DisConnectFromParent(this);

                FlexDock = preMovingFlexDock;

                if (previousParentID == -1)
                {
                    // A parent ID of -1 means the strip belonged to the MDI frame. The frame is
                    // refreshed so the strip layout is redone around the reinserted toolbar.
                    TallaTorDockingManager.MDIParent.InsertToolBar(this, VirtualID, previousVirtualToolStripIndex, previousToolBarIndex);
                    TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
                }
                else
                {
                    FlexPanel parentPanel = TallaTorDockingManager.GetPanelByID(previousParentID);
                    if (parentPanel != null)
                    {
                        parentPanel.InsertToolBar(this, VirtualID, previousVirtualToolStripIndex, previousToolBarIndex);
                        parentPanel.Refresh();
                    }
                    else
                    {
                        // The document lookup runs only when no panel has that ID. If neither is
                        // found, the toolbar stays detached.
                        FlexDocument parentDocument = TallaTorDockingManager.GetDocumentByID(previousParentID);
                        if (parentDocument != null)
                        {
                            parentDocument.InsertToolBar(this, VirtualID, previousVirtualToolStripIndex, previousToolBarIndex);
                            parentDocument.Refresh();
                        }
                    }
                }
            }
            else
            {
                // No recorded strip slot: the toolbar goes back onto the MDI frame as a floating
                // toolbar, at its saved undocked location and with its undocked measured size.
                FlexDock = FLEX_DOCKING_ALIGN.NONE;
                TallaTorDockingManager.MDIParent.AddToolBar(this, false);
                Size ToolBarSize = MeasureSize(true, FLEX_DOCKING_ALIGN.NONE);
                SetBounds(new Rect(ToolBarLocation_UnDocked, ToolBarSize));
            }

            m_DragHitVirtualToolStrip = null;
            m_nDragHitToolStripIndex = -1;
            m_DragHitObject = null;
            DuringMoving = false;
            TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.ForcedActiveControl = null;
            TallaTorDockingManager.MovingControl = false;
            ReleaseMouseCapture();
            Event.Set();

            // If the restored slot is a hidden one, the slide-out animation starts so the toolbar
            // does not stay drawn on top.
            if (TallaTorUtil.IsToolBarHiden(this, FlexDock))
            {
                StartHideToolBarAnimation();
            }
        }
        /// <summary>
        /// Hover is detected by polling. Hover is the mouse lying at the same point on two
        /// successive ticks of a System.Threading.Timer. The first tick compares against the
        /// position stored here. For example, with nPeriod 500 and a still mouse, the tooltip comes
        /// on the first tick after 500 ms. An existing timer is reused and its schedule restarted.
        /// </summary>
        private void CreateMouseHoverTimer(int nPeriod)
        {
            m_ptPreviousMousePos = Mouse.GetPosition(this);
            if (m_MouseHoverTimer != null)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
            }
            else
            {
                TimerCallback tcb = new TimerCallback(MouseHoverTimer_Elapsed);
                m_MouseHoverTimer = new Timer(tcb);
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
            }
        }
        /// <summary>
        /// Change(-1, -1) stops further callbacks before disposal. Clearing the field makes any
        /// tick already in flight return at once.
        /// </summary>
        private void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }
            m_MouseHoverTimer.Change(-1, -1);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the check is done here and the real work is sent to the
        /// UI thread at Send, the highest dispatcher priority.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(Object sender)
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                                                                            new Action(delegate ()
                                                                            { DetectMouseHover(this); }
                                                                            ));
        }
        internal static void DetectMouseHover(FlexToolBar toolbar)
        {
            toolbar.DetectMouseHover();
        }
        /// <summary>
        /// Compares the position with the one seen on the previous tick. Any movement just updates
        /// the stored point and waits for the next tick.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point curPos = Mouse.GetPosition(this);
            if (m_ptPreviousMousePos == curPos)
            {
                MouseHover();
            }
            m_ptPreviousMousePos = curPos;
        }
        /// <summary>
        /// The timer is destroyed first, so one hover opens at most one tooltip until
        /// CreateMouseHoverTimer runs again. Detached toolbars and a held left button, as during a
        /// drag, show nothing.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();

            if (Parent == null)
            {
                return;
            }

            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                PopupToolTip();
            }
        }
        /// <summary>
        /// Picks the tooltip text: the add/remove button comes first, then the close button, then,
        /// if ShowToolTip is set, the button under the mouse. With no text the tooltip is hidden.
        /// It is shown again only when the text, title, help file or item ID changed, or it is
        /// detached. Otherwise StopHiding keeps the present tooltip open. Icon and help context are
        /// not part of that comparison.
        /// </summary>
        protected void PopupToolTip()
        {
            String toolTipTitle = null;
            String toolTipText = null;
            String helpContext = null;
            String helpFile = null;
            long itemID = -1;
            ImageSource icon = null;

            if (m_AddRemoveButton.Hit)
            {
                toolTipText = "Add or Remove Buttons";
            }
            else if (m_CloseButton.Hit)
            {
                toolTipText = "Close";
            }
            else if (ShowToolTip)
            {
                UIElement hitItem = HitTestItem();
                // The is test already rejects null, so the null check adds no extra case.
                if (hitItem != null && hitItem is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton baseButton = hitItem as FlexToolBarBaseButton;
                    icon = baseButton.Icon;
                    itemID = baseButton.ID;
                    toolTipTitle = baseButton.Text;
                    toolTipText = baseButton.ToolTipText;
                    helpContext = baseButton.HelpContext;
                    helpFile = baseButton.HelpFile;
                }
            }

            if (toolTipText == null)
            {
                ToolTipControl.Hide();
            }
            else
            {
                if ((ToolTipControl.ToolTipText != toolTipText ||
                        ToolTipControl.ToolTipTitle != toolTipTitle ||
                        ToolTipControl.HelpFile != helpFile ||
                        ToolTipControl.ItemID != itemID ||
                        ToolTipControl.Parent == null))
                {
                    Point ptPos = TallaTorUtil.GetMousePosAtMDIFrame();
                    ToolTipControl.ToolTipTitle = toolTipTitle;
                    ToolTipControl.Icon = icon;
                    ToolTipControl.ItemID = itemID;
                    ToolTipControl.HelpContext = helpContext;
                    ToolTipControl.HelpFile = helpFile;
                    ToolTipControl.Show(toolTipText, ptPos);
                }
                else
                {
                    ToolTipControl.StopHiding();
                }
            }
        }
        /// <summary>
        /// Closes the toolbar's open submenu unless that submenu belongs to excludedItem. This lets
        /// a drop-down button that is opening its own menu keep it while any other menu closes.
        /// </summary>
        internal void CloseSubMenu(BaseDropDownButton excludedItem)
        {
            FlexDropDownMenu lastSubMenu = VisibleSubMenu;
            if (lastSubMenu != null)
            {
                if (excludedItem == null || excludedItem.VisibleSubMenu != lastSubMenu)
                {
                    lastSubMenu.Close(true);
                }
            }
        }
        /// <summary>
        /// A null band gives -1 and a null band index falls back to the toolbar's remembered index.
        /// If the strip has stored settings, its parent ID and remembered strip index replace the
        /// band value. For example, nBand 2 with settings present uses the settings' index instead.
        /// Parent -1 inserts into the MDI frame, otherwise into the matching panel or document.
        /// </summary>
        private void InsertToolBarIntoItsParent(long lVirtualID, int? nBand, int? nBandIndex)
        {
            VTSSettings settings = null;
            long parentID = -1;
            int dockIndex = !nBand.HasValue ? -1 : nBand.Value;
            int toolbarIndex = !nBandIndex.HasValue ? TallaTorDockingManager.GetPreviousToolBarIndex(ID) : nBandIndex.Value;

            if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(lVirtualID, ref settings) == true)
            {
                parentID = settings.PID;
                dockIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(lVirtualID);
            }

            if (parentID == -1)
            {
                TallaTorDockingManager.MDIParent.InsertToolBar(this, lVirtualID, dockIndex, toolbarIndex);
            }
            else
            {
                FlexPanel parentPanel = TallaTorDockingManager.GetPanelByID(parentID);
                if (parentPanel != null)
                {
                    parentPanel.InsertToolBar(this, lVirtualID, dockIndex, toolbarIndex);
                }
                else
                {
                    FlexDocument parentDocument = TallaTorDockingManager.GetDocumentByID(parentID);
                    if (parentDocument != null)
                    {
                        parentDocument.InsertToolBar(this, lVirtualID, dockIndex, toolbarIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Keyboard move to the previous usable button: visible, enabled and of button type. It
        /// scans back from the selected button, then wraps around from the end down to just past
        /// it. Example: items A (selected), B (disabled), C. The backward scan ends at -1, and the
        /// wrap scan finds C at index 2. If no other button is usable, the wrap scan stops at the
        /// selected index and the method returns.
        /// </summary>
        internal void MoveSelectedLeft(FlexToolBarBaseButton hitButton)
        {
            if (hitButton == null)
            {
                return;
            }

            int nTargetIndex = -1;
            int nCount = Items.Count();
            int nIndex;
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = Items[nIndex];
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    if (button == hitButton)
                    {
                        int i;
                        for (i = nIndex - 1; i >= 0; i--)
                        {
                            UIElement preElement = Items[i];
                            if (preElement is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton preButton = preElement as FlexToolBarBaseButton;
                                if (preButton.Visibility == Visibility.Visible && preButton.IsEnabled)
                                {
                                    break;
                                }
                            }
                        }
                        if (i == -1)
                        {
                            for (i = nCount - 1; i > nIndex; i--)
                            {
                                UIElement tailElement = Items[i];
                                if (tailElement is FlexToolBarBaseButton)
                                {
                                    FlexToolBarBaseButton tailButton = tailElement as FlexToolBarBaseButton;
                                    if (tailButton.Visibility == Visibility.Visible && tailButton.IsEnabled)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        nTargetIndex = i;
                        break;
                    }
                }
            }

            // -1 here means hitButton was not found in Items.
            if (nTargetIndex < 0 || nTargetIndex >= nCount)
            {
                return;
            }

            FlexToolBarBaseButton targetButton = Items[nTargetIndex] as FlexToolBarBaseButton;
            if (targetButton == hitButton)
            {
                return;
            }
            // The old button's submenu is closed before the selection moves. The new target is
            // scrolled into view, gets the cursor, the Hit state and the focus, and opens its own
            // submenu if it has one.
            if (hitButton is BaseDropDownButton)
            {
                BaseDropDownButton dropButton = hitButton as BaseDropDownButton;
                dropButton.CloseSubMenu(false);
            }
            hitButton.Hit = false;
            EnsureVisible(targetButton);
            TallaTorUtil.MoveCursorToTheCenter(targetButton);
            targetButton.Hit = true;
            TallaTorUtil.SetFocus(targetButton);
            if (targetButton is BaseDropDownButton)
            {
                BaseDropDownButton hitTestObject = targetButton as BaseDropDownButton;
                hitTestObject.ShowSubMenu();
            }
        }
        /// <summary>
        /// Mirror of MoveSelectedLeft: it scans forward, then wraps from index 0 up to just before
        /// the selected button. Example: items A, B (selected), C (hidden). The forward scan
        /// reaches nCount (3), and the wrap scan finds A at 0. If no other button is usable, the
        /// target is the selected button itself and nothing changes.
        /// </summary>
        internal void MoveSelectedRight(FlexToolBarBaseButton hitButton)
        {
            if (hitButton == null)
            {
                return;
            }

            int nTargetIndex = -1;
            int nCount = Items.Count();
            int nIndex;
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = Items[nIndex];
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                    if (button == hitButton)
                    {
                        int i;
                        for (i = nIndex + 1; i < nCount; i++)
                        {
                            UIElement nextElement = Items[i];
                            if (nextElement is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton nextButton = nextElement as FlexToolBarBaseButton;
                                if (nextButton.Visibility == Visibility.Visible && nextButton.IsEnabled)
                                {
                                    break;
                                }
                            }
                        }
                        if (i == nCount)
                        {
                            for (i = 0; i < nIndex; i++)
                            {
                                UIElement headElement = Items[i];
                                if (headElement is FlexToolBarBaseButton)
                                {
                                    FlexToolBarBaseButton headButton = headElement as FlexToolBarBaseButton;
                                    if (headButton.Visibility == Visibility.Visible && headButton.IsEnabled)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        nTargetIndex = i;
                        break;
                    }
                }
            }

            // -1 here means hitButton was not in Items.
            if (nTargetIndex >= nCount || nTargetIndex < 0)
            {
                return;
            }

            FlexToolBarBaseButton targetButton = Items[nTargetIndex] as FlexToolBarBaseButton;
            if (targetButton == hitButton)
            {
                return;
            }
            // Same hand-over as in MoveSelectedLeft: close the old submenu, clear its Hit, then
            // scroll to, point at, mark, focus and open the target.
            if (hitButton is BaseDropDownButton)
            {
                BaseDropDownButton dropButton = hitButton as BaseDropDownButton;
                dropButton.CloseSubMenu(false);
            }
            hitButton.Hit = false;
            EnsureVisible(targetButton);
            TallaTorUtil.MoveCursorToTheCenter(targetButton);
            targetButton.Hit = true;
            TallaTorUtil.SetFocus(targetButton);
            if (targetButton is BaseDropDownButton)
            {
                BaseDropDownButton hitTestObject = targetButton as BaseDropDownButton;
                hitTestObject.ShowSubMenu();
            }
        }
        /// <summary>
        /// Scrolls the owning strip so the button's bounds fall inside VisibleArea. Horizontal
        /// docks compare Left and Right, vertical docks Top and Bottom. Any other FlexDock leaves
        /// things as they are. Example: docked TOP, VisibleArea.Left 100, button Left 80, so
        /// ScrollOffset drops by 20 and the strip lays out again.
        /// </summary>
        public void EnsureVisible(FlexToolBarBaseButton visibleButton)
        {
            if (visibleButton == null)
            {
                return;
            }
            // An attached toolbar with an empty visible area is skipped, as there is nothing to
            // scroll within.
            if (Parent != null)
            {
                Rect visibleArea = VisibleArea;
                if (visibleArea.IsEmpty)
                {
                    return;
                }
            }
            int nIndex = Items.IndexOf(visibleButton);
            if (nIndex == -1)
            {
                return;
            }
            VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (virtualToolStrip == null)
            {
                return;
            }
            Rect buttonBounds = visibleButton.Bounds;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (buttonBounds.Left < VisibleArea.Left)
                    {
                        double value = VisibleArea.Left - buttonBounds.Left;
                        virtualToolStrip.ScrollOffset -= value;
                        virtualToolStrip.ReLayoutToolBars(true);
                    }
                    else if (buttonBounds.Right > VisibleArea.Right)
                    {
                        double value = buttonBounds.Right - VisibleArea.Right;
                        virtualToolStrip.ScrollOffset += value;
                        virtualToolStrip.ReLayoutToolBars(true);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (buttonBounds.Top < VisibleArea.Top)
                    {
                        double value = VisibleArea.Top - buttonBounds.Top;
                        virtualToolStrip.ScrollOffset -= value;
                        virtualToolStrip.ReLayoutToolBars(true);
                    }
                    else if (buttonBounds.Bottom > VisibleArea.Bottom)
                    {
                        double value = buttonBounds.Bottom - VisibleArea.Bottom;
                        virtualToolStrip.ScrollOffset += value;
                        virtualToolStrip.ReLayoutToolBars(true);
                    }
                    break;
            }
        }
        /// <summary>
        /// Each button adds its matches to the shared list. After that, the toolbar path is
        /// inserted at position 0 of every entry in lsFoundResults, including entries that were
        /// there before this call.
        /// </summary>
        internal void Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            foreach (UIElement element in m_lsItems)
            {
                if (element is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton flexToolBarBaseButton = element as FlexToolBarBaseButton;
                    flexToolBarBaseButton.Search(csSearchContent, ref lsFoundResults);
                }
            }
            string csPath = "ToolBar ( " + Text + " )";
            foreach (SearchItemInfo item in lsFoundResults)
            {
                item.Insert(0, csPath);
            }
        }
        /// <summary>
        /// Slides a hidden toolbar out of sight unless NoAnimate is set. The slide direction is
        /// FlexDock, or the dock of the FlexPanel holding it, found via ParentContainer or the
        /// strip's container. A toolbar not already on the MDI frame is moved there and brought to
        /// front so it can draw over other content. The step starts at the maximum, so Update
        /// places it at its unshifted start.
        /// </summary>
        protected void StartHideToolBarAnimation()
        {
            if (NoAnimate)
            {
                return;
            }
            MakeInvisible();
            m_nAnimationFlexDock = FlexDock;
            if (TallaTorDockingManager.MDIParent.MDIFrame.Children.Contains(this) == false)
            {
                object parentContainer = ParentContainer;
                if (parentContainer == null)
                {
                    VirtualToolStrip nextVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                    if (nextVirtualToolStrip != null && nextVirtualToolStrip.ParentContainer != null && nextVirtualToolStrip.ParentContainer is FlexPanel)
                    {
                        parentContainer = nextVirtualToolStrip.ParentContainer as FlexPanel;
                    }
                }
                if (parentContainer != null && parentContainer is FlexPanel)
                {
                    FlexPanel parentPanel = parentContainer as FlexPanel;
                    m_nAnimationFlexDock = parentPanel.FlexDock;
                }
                TallaTorUtil.DisConnectFromParent(this);
                TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                TallaTorUtil.BringToFront(this);
            }
            VisibleArea = Rect.Empty;
            m_nAnimationStep = m_nMaxAnimationSteps;
            Update();
            CreateAnimationTimer();
        }
        /// <summary>
        /// Clips to a zero-size rectangle, which hides everything the toolbar draws while keeping
        /// it in the visual tree.
        /// </summary>
        internal void MakeInvisible()
        {
            this.ClipToBounds = true;
            RectangleGeometry geometry = new RectangleGeometry(new Rect(new Size()), 0.0, 0.0);
            this.Clip = geometry;
            this.VisualClip = geometry;
        }
        /// <summary>
        /// Only one animation timer exists at a time, so a second call while animating does
        /// nothing. DoingAnimation is a manager-wide flag and stays set until DestroyAnimationTimer
        /// clears it.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
            {
                return;
            }
            TallaTorDockingManager.DoingAnimation = true;

            TimerCallback tcb = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(tcb);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }
        /// <summary>
        /// Stops and disposes the timer and clears DoingAnimation. In FullView it also resets the
        /// animation dock to UNDEFINED. It moves the toolbar back into its strip's SidePanel if the
        /// slide had moved it elsewhere, then refreshes the panel and the strip's children.
        /// </summary>
        protected void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                return;
            }
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
            TallaTorDockingManager.DoingAnimation = false;

            if (TallaTorDockingManager.Settings.FullView)
            {
                m_nAnimationFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
                VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (virtualToolStrip != null)
                {
                    if (virtualToolStrip.Parent is SidePanel)
                    {
                        SidePanel sidePanel = virtualToolStrip.Parent;
                        if (sidePanel.Children.Contains(this) == false)
                        {
                            TallaTorUtil.DisConnectFromParent(this);
                            sidePanel.Children.Add(this);
                        }
                        sidePanel.Refresh();
                    }
                    virtualToolStrip.RefreshChildren();
                }
            }
        }
        /// <summary>
        /// Ticks arrive on a pool thread. When m_bAnimationCycleExecuted is false the tick is
        /// dropped. The flag is cleared before queuing, so no second step is queued until the flag
        /// is set true again.
        /// </summary>
        protected void AnimationTimer_Elapsed(Object sender)
        {
            if (m_AnimationTimer == null)
            {
                return;
            }
            if (m_bAnimationCycleExecuted == false)
            {
                return;
            }
            m_bAnimationCycleExecuted = false;
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                                                                            new Action(delegate ()
                                                                            { DoAnimation(this); }
                                                                            ));
        }
        /// <summary>
        /// Advances the slide on the UI thread by lowering AnimationStep by one.
        /// </summary>
        internal static void DoAnimation(FlexToolBar toolbar)
        {
            toolbar.AnimationStep--;
        }
        /// <summary>
        /// Places the toolbar along its slide path. The offset is its size divided by
        /// m_nMaxAnimationSteps, times the steps already taken, and is capped at one full width or
        /// height. Example: width 200, 10 steps max, step 7 gives 200 / 10 * 3 = 60, so a LEFT
        /// toolbar sits at X - 60. Alignments other than the four sides leave it where it is.
        /// </summary>
        internal void Update()
        {
            if (DesignMode)
            {
                return;
            }

            Rect previousBounds = GetOriginalAnimationBounds(this, m_nAnimationFlexDock, FlexDock);

            if (previousBounds.IsEmpty)
            {
                return;
            }

            double xLocation = previousBounds.X;
            double yLocation = previousBounds.Y;
            double newWidth = Width;
            double newHeight = Height;
            double nStepWidth = ((newWidth / m_nMaxAnimationSteps) * (m_nMaxAnimationSteps - m_nAnimationStep));
            double nStepHeight = ((newHeight / m_nMaxAnimationSteps) * (m_nMaxAnimationSteps - m_nAnimationStep));
            switch (m_nAnimationFlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    xLocation = previousBounds.X - nStepWidth;
                    if (xLocation <= previousBounds.X - Width)
                    {
                        xLocation = previousBounds.X - Width;
                    }
                    yLocation = previousBounds.Y;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    xLocation = previousBounds.X + nStepWidth;
                    if (xLocation >= previousBounds.Right + Width)
                    {
                        xLocation = previousBounds.Right + Width;
                    }
                    yLocation = previousBounds.Y;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    yLocation = previousBounds.Y - nStepHeight;
                    if (yLocation <= previousBounds.Y - Height)
                    {
                        yLocation = previousBounds.Y - Height;
                    }
                    xLocation = previousBounds.X;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    yLocation = previousBounds.Y + nStepHeight;
                    if (yLocation >= previousBounds.Bottom + Height)
                    {
                        yLocation = previousBounds.Bottom + Height;
                    }
                    xLocation = previousBounds.Left;
                    break;
                default:
                    return;
            }

            // A negative width or height leaves the bounds unchanged.
            if (newWidth < 0 || newHeight < 0)
            {
                return;
            }

            SetBounds(new Rect(xLocation, yLocation, newWidth, newHeight));
        }
        /// <summary>
        /// The drop shadow is used only for floating toolbars outside design mode. While
        /// DoingAnimation is set, the value goes to OriginalEffect instead of Effect.
        /// </summary>
        internal void UpdateShaderPanel()
        {
            if (TallaTorDockingManager.DoingAnimation)
            {
                m_ShaderPanel.OriginalEffect = IsDocked() || DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
            }
            else
            {
                m_ShaderPanel.Effect = IsDocked() || DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
            }
        }
        /// <summary>
        /// The current Parent is preferred. The passed parent is used only once the toolbar has
        /// already been detached. Only a SidePanel hosted in a FloatingPanel counts: the
        /// docked-panel list is rebuilt and the floating panel resized.
        /// </summary>
        protected void UpdateParentFloatingPanel(FrameworkElement parent)
        {
            if (Parent != null)
            {
                parent = Parent as FrameworkElement;
            }
            if (parent is SidePanel)
            {
                SidePanel panel = parent as SidePanel;
                if (panel.Parent is FloatingPanel)
                {
                    TallaTorDockingManager.UpdateNormalDockedPanelsList(null);
                    FloatingPanel floatingPanel = panel.Parent as FloatingPanel;
                    floatingPanel.UpdateSize(false);
                }
            }
        }
        /// <summary>
        /// Stops each sibling queued by AbortMovingToolBar and then lays out their strip again. The
        /// first sibling's VirtualID names that strip, since all of them were taken from one strip.
        /// The list is then emptied, and an empty list returns at once.
        /// </summary>
        internal void StopAnimateRelatedToolBars()
        {
            if (m_lsRelatedToolBars.Count == 0)
            {
                return;
            }
            foreach (FlexToolBar toolbar in m_lsRelatedToolBars)
            {
                toolbar.StopAnimatedToolBar();
            }
            VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(m_lsRelatedToolBars[0].VirtualID);
            if (virtualToolStrip != null)
            {
                virtualToolStrip.ReLayoutToolBars(false);
            }

            m_lsRelatedToolBars.Clear();
        }
    }
    #endregion
}
