/*
 * Restores a toolbar to where it was last attached when its caption or pin area is double-clicked,
 * and handles its mouse, keyboard and drag-and-drop input. On a double-click, OnMouseDoubleClick
 * reads the remembered strip, parent, indexes and dock side, computes a target rectangle in MDI
 * frame coordinates, starts the animator, hides the toolbar and starts a worker thread. When the
 * animator's event is signalled, the thread posts DoubleClickToolBar to the MDI parent's
 * dispatcher, which reinserts or floats the toolbar and clears the move state shared through
 * TallaTorDockingManager. Mouse-down records start positions for a later move, key handlers either
 * re-run the move on modifier changes or shift the selected button, and DragOver and Drop share
 * one hit test that decides the insert marker, the effect and the insert index.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System;
using System.Linq;
using System.Windows.Interop;
using Microsoft.Windows.Design.Interaction;
using TallaTor.MathUtil;
namespace TallaTor
{
    /// <summary>
    /// FlexToolBar control, this control can accept most standard wpf controls
    /// or UserControls, works similar to the toolstrip in WinForms
    /// </summary>
    public partial class FlexToolBar : Panel
    {
        /// <summary>
        /// double click a toolbar, it will perform action which is similar to single
        /// click on a pin in Visual Studio IDE, it unpins the parent window from its
        /// carrier and restore its initial size before it's moved
        /// </summary>
        internal Boolean OnMouseDoubleClick(MouseButtonEventArgs e) {
            // Returns false while an animation or translation is already running, so the caller
            // handles the double-click. The return value reports whether a restore animation was
            // started.
            if (IsAnimating || IsTranslating)
                return false;
            // only when the mouse pointer is inside the toolbar itself
            // other places should just pass the double-click action to its base
            int _durResult = HitResult;
            // HitResult holds the hit-test value stored by earlier mouse handling. Only the
            // caption and the pin area start a restore; any other area returns false at the end.
            if (_durResult == HitTestValues.HTCAPTION ||
                _durResult == HitTestValues.HTPINAREA) {
                // Button animations and the mouse capture are dropped first, so the toolbar stops
                // following the drag that the first click of the double-click may have started.
                StopAllButtonAnimation();
                this.ReleaseMouseCapture();

                // reset some "OnMouseMove" releated variables
                m_bDoneFirstPanelMove = false;
                // The shared move flags and the saved drag points are reset so a following mouse
                // move does not continue a drag. The points are marked invalid through
                // MyUtil.SetPointToInvalid instead of being left at (0,0).
                HitResult = HitTestValues.HTNOWHERE;
                TallaTorDockingManager.ForcedActiveControl = null;
                TallaTorDockingManager.MovingControl = false;
                Point emptyPoint = new Point();
                MyUtil.SetPointToInvalid(ref emptyPoint);
                LeftButtonDownToolBarPosAtMDIFrameCoord = emptyPoint;
                LeftButtonDownCursorPosAtMDIFrameCoord = emptyPoint;
                PreCursorPosAtMDIFrameCoord = emptyPoint;
                m_DragHitVirtualToolStrip = null;
                m_nDragHitToolStripIndex = -1;
                m_DragHitObject = null;

                // The parent is kept before the toolbar is disconnected, so the floating panel
                // that held it can be readjusted after the detach.
                FrameworkElement _Parent = this.Parent as FrameworkElement;
                // History is consulted only when the toolbar is on no strip (VirtualID == -1).
                // Otherwise the strip id is -1, which sends control to the undocked branch below,
                // because that branch needs both this id and the toolbar index.
                Int64 _HistoricalParentVtsID = (VirtualID == -1) ?
                    TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(ID) : -1;
                Int64 _HistoricalParentID = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(_HistoricalParentVtsID);
                Int32 _HistoricalVirtualToolStripIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(_HistoricalParentVtsID);
                Int32 _HistoricalToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
                // A docked toolbar gets NONE as its target side. An undocked one gets the side it
                // was last docked on, which later chooses both the rotation and the layout used
                // for the target bounds.
                FLEX_DOCKING_ALIGN _HistoricalFlexDock = (IsDocked()) ?
                    FLEX_DOCKING_ALIGN.NONE :
                    TallaTorDockingManager.GetHistoricalFlexDockByToolBarID(ID);
                // Set when the target parent is a minimised document or an auto-hide panel. It
                // keeps the rotation angle at 0.
                Boolean _ParentAutoHide = false;

                // The start and end rectangles of the animation, both in MDI frame coordinates. An
                // end rectangle that is still empty after the lookups below skips the animation,
                // and the method returns false.
                Rect _DurToolBarBounds = BoundsAtMDIFrame;
                Rect _NewAnimationBounds = Rect.Empty;
                // this toolbar has recording and
                // there is exactly the same VirtualToolStrip that it once belongs to
                if (_HistoricalParentVtsID != -1 && _HistoricalToolBarIndex != -1) {
                    // When the remembered strip still exists, a hidden parent panel yields
                    // GetOriginalAnimationBounds, and a minimised parent document only sets
                    // _ParentAutoHide. Otherwise the strip computes the slot at the remembered
                    // toolbar index, passing true as its last argument for any parent type other
                    // than PANEL.
                    VirtualToolStrip vts = TallaTorDockingManager.GetVirtualToolStripByID(_HistoricalParentVtsID);
                    if (vts != null) {
                        if (vts.ParentContainer != null) {
                            if (vts.ParentContainer is FlexPanel) {
                                FlexPanel parentPanel = vts.ParentContainer as FlexPanel;
                                if (TallaTorUtil.IsPanelHiden(parentPanel))
                                    _NewAnimationBounds = GetOriginalAnimationBounds(this, parentPanel.FlexDock, _HistoricalFlexDock);
                            }
                            else if (vts.ParentContainer is FlexDocument) {
                                FlexDocument parentDocument = vts.ParentContainer as FlexDocument;
                                _ParentAutoHide |= (parentDocument.DocumentState == WindowState.Minimized);
                            }
                        }

                        if (_NewAnimationBounds.IsEmpty)
                            _NewAnimationBounds = vts.GetChildToolBarBoundsAtMDIFrame(
                                this, _HistoricalFlexDock,
                                _HistoricalToolBarIndex, 
                                (vts.ParentType == TOOLBAR_PARENT_TYPE.PANEL) ? false : true);
                    }
                    // try to obtain historical parent
                    if (_NewAnimationBounds.IsEmpty) {
                        // Reached when the strip is gone or gave an empty rectangle. A parent id
                        // of -1 means the strip sat directly on the MDI frame. If the toolbar
                        // would be hidden on that side, the original bounds are used; otherwise
                        // the frame computes the slot from the remembered strip and toolbar
                        // indexes.
                        if (_HistoricalParentID == -1) {
                            // 先判断自己是否需要显示，如果自己都需要隐藏，则不用关联工具了
                            if (TallaTorUtil.IsToolBarHiden(this, _HistoricalFlexDock)) {
                                _NewAnimationBounds = GetOriginalAnimationBounds(this, _HistoricalFlexDock, _HistoricalFlexDock);
                            } else {
                                // if not found, then just append it on to the MDIFrame
                                _NewAnimationBounds = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(
                                    this,
                                _HistoricalFlexDock,
                                _HistoricalVirtualToolStripIndex,
                                _HistoricalToolBarIndex,
                                false);
                            }
                        }
                        else {
                            // The id is tried as a panel first and then as a document. If neither
                            // exists, the end rectangle stays empty and no animation starts.
                            FlexPanel parentPanel = TallaTorDockingManager.GetPanelByID(_HistoricalParentID);
                            if (parentPanel != null) {
                                if (TallaTorUtil.IsPanelHiden(parentPanel))
                                    _NewAnimationBounds = GetOriginalAnimationBounds(this, parentPanel.FlexDock, _HistoricalFlexDock);
                                else {
                                    _ParentAutoHide = parentPanel.AutoHide;
                                    _NewAnimationBounds = parentPanel.GetChildToolBarBoundsAtMDIFrame(
                                 this, _HistoricalFlexDock, _HistoricalVirtualToolStripIndex,
                                 _HistoricalToolBarIndex, false);
                                }
                            }
                            else {
                                FlexDocument parentDocument = TallaTorDockingManager.GetDocumentByID(_HistoricalParentID);
                                if (parentDocument != null) {
                                    _ParentAutoHide = (parentDocument.DocumentState == WindowState.Minimized);
                                    _NewAnimationBounds = parentDocument.GetChildToolBarBoundsAtMDIFrame(
                                        this, _HistoricalFlexDock, _HistoricalVirtualToolStripIndex, 
                                        _HistoricalToolBarIndex, false);
                                }
                            }
                        }
                    }
                }
                else {
                    // Without a record, the target is the stored undocked location at the size
                    // measured for NONE, which is the floating layout.
                    Point location_Undocked = ToolBarLocation_UnDocked;
                    Size size_Undocked = MeasureSize(true, FLEX_DOCKING_ALIGN.NONE);
                    _NewAnimationBounds = new Rect(location_Undocked, size_Undocked);
                }

                // An animation needs the animator, an initialised source on the MDI parent, and
                // non-empty start and end rectangles. If any is missing, only the state reset
                // above has happened, and false is returned.
                if (m_AnimateToolBar != null && TallaTorDockingManager.MDIParent.SourceInitialized &&
                   !_NewAnimationBounds.IsEmpty && !_DurToolBarBounds.IsEmpty) {
                    // make sure we can see the dragging
                    if (TallaTorDockingManager.VisualDocument != null) {
                        TallaTorDockingManager.VisualDocument.HideImmediately();
                    }
                    // Rotation of the animated image. From a LEFT or RIGHT dock every target gives
                    // -90. From any other dock a LEFT or RIGHT target gives 90, and the rest give
                    // 0. For example, a toolbar docked at TOP and restoring to LEFT turns by 90
                    // degrees.
                    Double _angle = 0.0;

                    if (!_ParentAutoHide) {
                        switch (FlexDock) {
                            case FLEX_DOCKING_ALIGN.LEFT:
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                switch (_HistoricalFlexDock) {
                                    case FLEX_DOCKING_ALIGN.TOP:
                                        _angle = -90;
                                        break;
                                    case FLEX_DOCKING_ALIGN.BOTTOM:
                                        _angle = -90;
                                        break;
                                    default:
                                        _angle = -90.0;
                                        break;
                                }
                                break;
                            default:
                                switch (_HistoricalFlexDock) {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                        _angle = 90;
                                        break;
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        _angle = 90.0;
                                        break;
                                    default:
                                        _angle = 0.0;
                                        break;
                                }
                                break;
                        }
                    }
                    VisibleArea = Rect.Empty;

                    // The side the toolbar leaves from: its current side if docked, otherwise the
                    // remembered side. This side selects which strips, panels and auto-hidden bars
                    // move with it.
                    bool _docked = IsDocked();
                    // Neighbouring strips, panels and bars are shifted only when FullView is on,
                    // the toolbar sits on the MDI frame, the remembered parent is the frame, and
                    // the toolbar is not hidden on that side. Otherwise the toolbar is detached
                    // and animated alone.
                    FLEX_DOCKING_ALIGN _previousDockState = _docked ? FlexDock : _HistoricalFlexDock;

                    // animation effect settings is turned on
                    if (TallaTorDockingManager.Settings.FullView && 
                        this.ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME &&
                        _HistoricalParentID == -1 && 
                        !TallaTorUtil.IsToolBarHiden(this, _previousDockState)) {
                        // here comes the complex animation thing
                        // for toolbars that right on the VirtualToolStrip, we want to move
                        // it away and show it for user to see it's dislocation
                        List<Int64> RTToolBarIds_DummyPanels = new List<Int64>();
                        // RTToolBarIds_DummyPanels holds the strips after the toolbar's strip,
                        // which are the ones translated. LTToolBarIds_DummyPanels holds the strips
                        // before it. lsToolBarIds is the union passed to the animator.
                        List<Int64> LTToolBarIds_DummyPanels = new List<Int64>();
                        List<Int64> lsToolBarIds = new List<Int64>();
                        // A docked toolbar collects the strips right after and right before its
                        // own strip. Only the earlier strips have their current info saved through
                        // SaveVirtualToolStripsCurrentInfo.
                        if (_docked) {
                            // find all virtual toolbars before and after this toolbar
                            RTToolBarIds_DummyPanels = TallaTorUtil.GetVirtualToolStripIDsRightAfter(VirtualID, _previousDockState);
                            LTToolBarIds_DummyPanels = TallaTorUtil.GetVirtualToolStripIDsRightBefore(VirtualID, _previousDockState);
                            TallaTorDockingManager.SaveVirtualToolStripsCurrentInfo(LTToolBarIds_DummyPanels);
                        } else {
                            // An undocked toolbar has no strip of its own. It takes the strips
                            // after the position one below the remembered strip index, and the
                            // list of earlier strips stays empty.
                            RTToolBarIds_DummyPanels = TallaTorUtil.GetVirtualToolStripIDsRightAfterIndex(_HistoricalVirtualToolStripIndex - 1, _previousDockState);
                        }
                        lsToolBarIds.AddRange(RTToolBarIds_DummyPanels);
                        lsToolBarIds.AddRange(LTToolBarIds_DummyPanels);
                        // relocate other virtual toolbars
                        VirtualToolStrip _durVts = TallaTorDockingManager.GetVirtualToolStripByID(_docked ? VirtualID : _HistoricalParentVtsID);
                        // prepare the informations for the animation
                        if (_durVts != null) {
                            // The strip is the one being left (docked) or the remembered one
                            // (undocked). Every other toolbar on it is collected into
                            // m_lsRelatedToolBars with two values: its current slot as the
                            // animation start, and as the end the slot the strip computes when
                            // this toolbar is passed in.
                            for (int i = 0, _cnt = _durVts.GetToolBarsCount(); i < _cnt; i++) {
                                FlexToolBar relatedToolBar = _durVts.GetToolBar(i);
                                // The cast to object forces a reference comparison, so only this
                                // exact instance is skipped.
                                if ((object)relatedToolBar == (object)this)
                                    continue;
                                m_lsRelatedToolBars.Add(relatedToolBar);
                                relatedToolBar.StartAnimationBoundsAtMDIFrame = _durVts.GetChildToolBarBoundsAtMDIFrame(relatedToolBar);
                                if (_docked) {
                                    relatedToolBar.EndAnimationBoundsAtMDIFrame = _durVts.GetChildToolBarBoundsAtMDIFrame(relatedToolBar, relatedToolBar.FlexDock, this);
                                } else {
                                    // This branch runs only when _docked is false, so the index
                                    // passed is always _HistoricalToolBarIndex.
                                    relatedToolBar.EndAnimationBoundsAtMDIFrame = _durVts.GetChildToolBarBoundsAtMDIFrame(relatedToolBar, relatedToolBar.FlexDock, this, (_docked) ? _HistoricalVirtualToolStripIndex : _HistoricalToolBarIndex);
                                }
                            }
                        }
                        // Panels and auto-hidden bars on the floating panel for the leaving side.
                        // If none of the four lists has entries, the else branch detaches the
                        // toolbar and animates it alone.
                        List<Int64> _lsPanelIds = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(_previousDockState);
                        List<Int64> _lsAutoHiden = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(_previousDockState);
                        if (_lsPanelIds.Count > 0 || lsToolBarIds.Count > 0 ||
                            _lsAutoHiden.Count > 0 || m_lsRelatedToolBars.Count > 0) {
                            // The condition fails only when a strip exists that does not hold
                            // exactly one toolbar and no related toolbars were collected. In that
                            // case no animator call is made here, and only the detach and the
                            // floating-panel update below run.
                            if (_durVts == null ||
                                (_durVts != null && _durVts.GetToolBarsCount() == 1) ||
                                /* related toolbars occur */
                                (m_lsRelatedToolBars.Count > 0)) {

                                // When the strip has bounds, it may shift the target rectangle so
                                // the rectangle stays visible inside the strip. A non-zero shift
                                // is applied to the related toolbars before the animator reads
                                // their bounds.
                                Double _xShift = 0.0;
                                if (_durVts != null) {
                                    if (!_durVts.BoundsAtMDIFrame.IsEmpty) {
                                        _xShift = _durVts.ShiftAreaToMakeSureVisibleInsideVirtualToolStrip(ref _NewAnimationBounds);
                                        if (_xShift != 0.0)
                                            // related toolbars occur, MUST shift firstly
                                            ShiftRelatedToolBars(_previousDockState, _xShift);
                                    }
                                }
                                // prepare animation information
                                m_AnimateToolBar.Animated(
                                    m_lsRelatedToolBars.Count > 0 ? null : _lsPanelIds,
                                    m_lsRelatedToolBars.Count > 0 ? null : lsToolBarIds,
                                    m_lsRelatedToolBars.Count > 0 ? null : _lsAutoHiden, _DurToolBarBounds, _NewAnimationBounds, _angle, true, false);
                                // When related toolbars exist, the panel, strip and auto-hide
                                // lists are passed as null, so those elements are neither given to
                                // the animator nor translated below.
                                m_AnimateToolBar.FlexDock = _previousDockState;

                                // Without related toolbars, panels, auto-hidden bars and the
                                // following strips are translated by the toolbar's thickness
                                // across its side: width for LEFT/RIGHT, height otherwise. For
                                // example, a TOP toolbar measured 26 high moves them by 26. The
                                // last argument is true only for an undocked toolbar.
                                if (m_lsRelatedToolBars.Count == 0) {
                                    Size barSize = MeasureSize(true, _previousDockState);
                                    Double moveDistance = Double.NaN;
                                    switch (_previousDockState) {
                                        case FLEX_DOCKING_ALIGN.LEFT:
                                        case FLEX_DOCKING_ALIGN.RIGHT:
                                            moveDistance = barSize.Width;
                                            break;
                                        default:
                                            moveDistance = barSize.Height;
                                            break;
                                    }
                                    TallaTorDockingManager.TranslatePanels(_lsPanelIds, moveDistance, (_docked) ? false : true);
                                    TallaTorDockingManager.TranslateAutoHidenBars(_lsAutoHiden, moveDistance, (_docked) ? false : true);
                                    TallaTorDockingManager.TranslateVirtualToolStrips(RTToolBarIds_DummyPanels, moveDistance, (_docked) ? false : true);
                                }
                            }
                            // Detached only after all bounds above were computed from the current
                            // layout. Then the floating panel that held the toolbar is readjusted.
                            TallaTorUtil.DisConnectFromParent(this);
                            // readjust floating panel's position
                            UpdateParentFloatingPanel(_Parent);
                        }
                        else {
                            // Nothing else on the leaving side is affected, so the toolbar is
                            // detached and animated alone from its current bounds to the target.
                            TallaTorUtil.DisConnectFromParent(this);
                            m_AnimateToolBar.Animated(null, null, null, _DurToolBarBounds, _NewAnimationBounds, _angle, true, false);
                            m_AnimateToolBar.FlexDock = _previousDockState;
                        }
                    }
                    else {
                        // One of the FullView conditions failed, so no neighbouring layout is
                        // shifted; only the toolbar itself animates.
                        TallaTorUtil.DisConnectFromParent(this);
                        m_AnimateToolBar.Animated(null, null, null, _DurToolBarBounds, _NewAnimationBounds, _angle, true, false);
                        m_AnimateToolBar.FlexDock = _previousDockState;
                    }
                    // make this FlexToolBar invisible
                    MakeInvisible();
                    // The toolbar's Event stays reset until DoubleClickToolBar finishes the
                    // restore and sets it again.
                    Event.Reset();
                    // create a new thread to control the timming of animation
                    Thread thread = new Thread(DoubleClickThreadProc);
                    // The thread is kept in m_lsThreads and removes itself when done. It waits on
                    // the animator, not on the UI thread, so input keeps flowing during the
                    // animation. Returning true marks the double-click as handled.
                    m_lsThreads.Add(thread);
                    thread.Start();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// thread control procedure
        /// </summary>
        internal void DoubleClickThreadProc() {
            // Runs on the worker thread. It blocks until the animator's event is signalled,
            // removes itself from m_lsThreads, then posts DoubleClickToolBar to the MDI parent's
            // dispatcher at Input priority, because WPF elements may be changed only on the thread
            // that owns them.
            Thread.BeginCriticalRegion();
            // animation
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateToolBar.Event });
            // remove thread handle
            Thread thread = Thread.CurrentThread;
            // m_lsThreads is shared with the UI thread that added this thread, so removal happens
            // under m_LockRemoveThread.
            lock (m_LockRemoveThread) {
                if (m_lsThreads.Contains(thread))
                    m_lsThreads.Remove(thread);
            }
            // do the final work
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Action(delegate() {
                    DoubleClickToolBar(this);
                }));
            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// re-insert animated toolbar into original <see cref="VirtualToolStrip"/>
        /// so called "DoubleClickToolBar" does not necessarily mean the
        /// gesture is double click. It refers to the operation restore a
        /// toolbar to its attached <see cref="VirtualToolStrip"/> from
        /// being pined up.
        /// </summary>
        internal static void DoubleClickToolBar(FlexToolBar toolbar) {
            // Static entry used by the delegate posted from DoubleClickThreadProc. It forwards to
            // the instance method on the given toolbar.
            toolbar.DoubleClickToolBar();
        }
        /// <summary>
        /// re-insert animated toolbar into original <see cref="VirtualToolStrip"/>
        /// so called "DoubleClickToolBar" does not necessarily mean the
        /// gesture is double click. It refers to the operation restore a
        /// toolbar to its attached <see cref="VirtualToolStrip"/> from
        /// being pined up.
        /// </summary>
        internal void DoubleClickToolBar() {
            // Reads the history again, with the same rules as OnMouseDoubleClick, on the UI thread
            // after the animation has ended.
            Int64 _HistoricalParentVtsId = (VirtualID == -1) ?
                TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(ID) : -1;
            Int64 _HistoricalParentId = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(_HistoricalParentVtsId);
            Int32 _HistoricalVtsIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(_HistoricalParentVtsId);
            Int32 _HistoricalToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
            FLEX_DOCKING_ALIGN _HistoricalFlexDock = (IsDocked()) ?
                FLEX_DOCKING_ALIGN.NONE :
                TallaTorDockingManager.GetHistoricalFlexDockByToolBarID(ID);
            // adjust the position, update display
            if (_HistoricalParentVtsId != -1 && _HistoricalToolBarIndex != -1) {
                // With a record, the toolbar takes the remembered dock side and strip id, is
                // detached, and is inserted at the remembered strip and toolbar indexes into the
                // frame, a panel or a document. A parent id that matches no panel or document
                // leaves it detached.
                VirtualToolStrip _HistoricalParentVts = TallaTorDockingManager.GetVirtualToolStripByID(_HistoricalParentVtsId);
                FlexDock = _HistoricalFlexDock;
                VirtualID = _HistoricalParentVtsId;
                TallaTorUtil.DisConnectFromParent(this);

                // A parent id of -1 means the frame itself. The frame is refreshed so its layout
                // includes the reinserted toolbar.
                if (_HistoricalParentId == -1) {
                    TallaTorDockingManager.MDIParent.InsertToolBar(this, VirtualID, _HistoricalVtsIndex, _HistoricalToolBarIndex);
                    TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
                }
                else {
                    FlexPanel parentPanel = TallaTorDockingManager.GetPanelByID(_HistoricalParentId);
                    // is the toolbar's parent a FlexPanel?
                    if (parentPanel != null) {
                        // put it back to its original position
                        parentPanel.InsertToolBar(this, VirtualID, _HistoricalVtsIndex, _HistoricalToolBarIndex);
                        // refresh display
                        parentPanel.Refresh();
                    }
                    else {
                        FlexDocument parentDocument = TallaTorDockingManager.GetDocumentByID(_HistoricalParentId);
                        // is the toolbar's parent a FlexDocument?
                        if (parentDocument != null) {
                            // put it back to its original position
                            parentDocument.InsertToolBar(this, VirtualID, _HistoricalVtsIndex, _HistoricalToolBarIndex);
                            // refresh display
                            parentDocument.Refresh();
                        }
                    }
                }
            }
            else {
                // no record
                VirtualToolStrip vt = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                // Without a record, the toolbar is first taken off any strip that still lists it,
                // and that strip is refreshed.
                if (vt != null && vt.FindToolBar(this)) {
                    // here we do not want to consider "Owner!=this" because of animation residue
                    vt.Remove(this, true);
                    vt.Refresh();
                }
                TOOLBAR_PARENT_TYPE _ParentType = ParentType;
                FrameworkElement _Parent = Parent as FrameworkElement;
                // Only a parent other than the MDI frame is detached here. AddChild below puts the
                // toolbar on the frame in either case.
                if (_Parent != (FrameworkElement)TallaTorDockingManager.MDIParent.MDIFrame) {
                    TallaTorUtil.DisConnectFromParent(this);
                    if (IsDocked()) {
                        // The parent type and parent are read before the detach. For PANEL and
                        // DOCUMENT, the owning FlexPanel or FlexDocument is the parent's parent,
                        // which is refreshed so it lays out without the toolbar.
                        switch (_ParentType) {
                            case TOOLBAR_PARENT_TYPE.PANEL:
                                if (_Parent != null && _Parent.Parent != null) {
                                    FlexPanel panel = _Parent.Parent as FlexPanel;
                                    panel.Refresh();
                                }
                                break;
                            case TOOLBAR_PARENT_TYPE.DOCUMENT:
                                if (_Parent != null && _Parent.Parent != null) {
                                    FlexDocument document = _Parent.Parent as FlexDocument;
                                    document.Refresh();
                                }
                                break;
                            default:
                                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
                                break;
                        }
                    }
                    TallaTorUtil.BringToFront(this);
                }
                // VirtualID -1 and NONE mark the toolbar as floating. It is then placed at its
                // stored undocked location with the size measured for NONE.
                VirtualID = -1;
                FlexDock = FLEX_DOCKING_ALIGN.NONE;
                TallaTorDockingManager.MDIParent.AddChild(this);
                Point location_Undocked = ToolBarLocation_UnDocked;
                Size size_Undocked = MeasureSize(true, FLEX_DOCKING_ALIGN.NONE);
                Rect r = new Rect(location_Undocked, size_Undocked);
                SetBoundsAtMDIFrameCoord(r);
            }
            // Drag-hit fields and the shared move flags are cleared on both paths, so the next
            // mouse press starts without leftover drag state.
            m_DragHitVirtualToolStrip = null;
            m_nDragHitToolStripIndex = -1;
            m_DragHitObject = null;
            DuringMoving = false;
            TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.ForcedActiveControl = null;
            // reset the state
            TallaTorDockingManager.MovingControl = false;
            // Signals that the restore has finished; OnMouseDoubleClick reset this event before
            // starting the thread.
            Event.Set();
            // If the toolbar is hidden on its side after the restore, its hide animation starts
            // right away.
            if (TallaTorUtil.IsToolBarHiden(this, FlexDock)) {
                StartHideToolBarAnimation();
            }
        }

        /// <summary>
        /// A preview event reaches the toolbar before its child controls, so the hover tooltip
        /// timer is dropped even when a button takes the click.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            // remove ToolTip
            DestroyMouseHoverTimer();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            // With no parent, or while animating or translating, the press goes to the base
            // without recording a move start.
            if (Parent == null || IsAnimating || IsTranslating) {
                base.OnMouseLeftButtonDown(e);
                return;
            }
            // remove ToolTip
            DestroyMouseHoverTimer();

            // save information
            SaveStartInformation();
            // SaveStartInformation records the cursor and toolbar positions first. The mouse is
            // captured only for the caption, so a drag keeps receiving mouse moves once the
            // pointer leaves the toolbar.
            if (HitResult == HitTestValues.HTCAPTION) {
                // let the captionarea always get the mouse messages continuely
                CaptureMouse();
            }

            // Brought to front before the base handler runs, so the pressed toolbar draws above
            // overlapping ones.
            TallaTorUtil.BringToFront(this);
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            // Finishes a move that mouse moves started. Otherwise, in customization mode, the
            // click selects the item under the mouse.
            if (TallaTorDockingManager.MovingControl)
                FinishMovingToolBar();
            else if (TorsaVoToolItemManager.CustomizationMode) {
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
            }
            // Capture is released in every case, including when none was taken.
            ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// process key down event, Left/Right keys move the
        /// selected button
        /// </summary>
        /// <param name="e"></param>
        internal void ProcessKeyDown(KeyEventArgs e) {
            // Keys are ignored while a drop-down menu, combo box or list box is active, so those
            // controls keep them.
            if (TallaTorDockingManager.ActiveDropDownMenu != null) {
                return;
            }
            if (TallaTorDockingManager.ActiveComboBox != null) {
                return;
            }
            if (TallaTorDockingManager.ActiveListBox != null) {
                return;
            }

            // if ctrl is pressed and the toolbar is under moving state
            // switch the content alignment
            if (DuringMoving &&
                    TallaTorDockingManager.MovingControl &&
                    TallaTorDockingManager.ForcedActiveControl == this) {
                // During this toolbar's own move, a Ctrl or Shift press re-runs MovingToolBar, so
                // the move reacts to the modifier change without a mouse move. Other keys do
                // nothing then.
                if (e.Key == Key.RightCtrl ||
                        e.Key == Key.LeftCtrl ||
                        e.Key == Key.LeftShift ||
                        e.Key == Key.RightShift) {
                    MovingToolBar();
                }
            }
            else {
                // Outside a move, Left and Right shift HitButton. Only these two keys mark the
                // event handled; any other key returns without setting Handled.
                switch (e.Key) {
                    case Key.Left:
                        MoveSelectedLeft(HitButton);
                        break;
                    case Key.Right:
                        MoveSelectedRight(HitButton);
                        break;
                    default:
                        return;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// process key up event
        /// </summary>
        /// <param name="e"></param>
        internal void ProcessKeyUp(KeyEventArgs e) {
            // Same guards as ProcessKeyDown. Releasing Ctrl or Shift during the move also re-runs
            // MovingToolBar, so the move reacts to both the press and the release.
            if (TallaTorDockingManager.ActiveDropDownMenu != null)
                return;
            if (TallaTorDockingManager.ActiveComboBox != null) {
                return;
            }
            if (TallaTorDockingManager.ActiveListBox != null) {
                return;
            }

            // if ctrl is pressed and the toolbar is under moving state
            // switch the content alignment
            if (DuringMoving &&
                    TallaTorDockingManager.MovingControl &&
                    TallaTorDockingManager.ForcedActiveControl == this) {
                if (e.Key == Key.RightCtrl ||
                        e.Key == Key.LeftCtrl ||
                        e.Key == Key.LeftShift ||
                        e.Key == Key.RightShift) {
                    MovingToolBar();
                }
            }
        }

        /// <summary>
        /// update the position of the "insert symbol"
        /// </summary>
        /// <param name="hitItem"></param>
        /// <param name="ptMousePosAtMDIFrame"></param>
        private void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame) {
            // caculate the angle of PointSymbol
            Double centerX = Double.NaN;
            // Places the insert marker in MDI frame coordinates. With no hit item, the marker is
            // centred on the item area, converted from toolbar coordinates to the frame through
            // screen coordinates. LEFT/RIGHT toolbars rotate it 90 degrees and size it by width
            // instead of height.
            Double centerY = Double.NaN;
            if (hitItem == null) {
                // move to the end of all items
                Rect itemArea = GetToolItemArea();
                Point ptTopLeftAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, itemArea.TopLeft);
                Point ptTopLeftAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptTopLeftAtScreen);
                Rect areaBounds = new Rect(ptTopLeftAtMDIFrame, new Size(itemArea.Width, itemArea.Height));
                switch (FlexDock) {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = areaBounds.Width;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;
                        centerX = areaBounds.Left + areaBounds.Width / 2;
                        centerY = areaBounds.Top + areaBounds.Height / 2;
                        break;
                    default:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = areaBounds.Height;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;
                        centerY = areaBounds.Top + areaBounds.Height / 2;
                        centerX = areaBounds.Left + areaBounds.Width / 2;
                        break;
                }
            } else {
                // With a hit item, the marker goes to its nearer edge. For a horizontal toolbar,
                // an item 24 wide with the mouse at x=10 gives x <= 12, so the marker sits on its
                // left edge; x=15 gives the right edge. Vertical toolbars compare y with half the
                // height. Empty bounds leave the marker as it was.
                Point ptMouseAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
                Point ptMouseAtHitItem = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMouseAtScreen);
                Rect hitBounds = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
                if (hitBounds.IsEmpty)
                    return;
                switch (FlexDock) {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = hitBounds.Width;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 90;
                        centerX = hitBounds.Left + hitBounds.Width / 2;
                        if (ptMouseAtHitItem.Y <= hitBounds.Height / 2)
                            centerY = hitBounds.Top;
                        else
                            centerY = hitBounds.Bottom;
                        break;
                    default:
                        TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = hitBounds.Height;
                        TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;
                        centerY = hitBounds.Top + hitBounds.Height / 2;
                        if (ptMouseAtHitItem.X <= hitBounds.Width / 2)
                            centerX = hitBounds.Left;
                        else
                            centerX = hitBounds.Right;
                        break;
                }
            }
            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(centerX, centerY);
        }

        protected override void OnDragLeave(DragEventArgs e) {
            base.OnDragLeave(e);
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
            UpdateClipRegion();
        }

        /// <summary>
        /// Returns the item under the mouse, or null. Null together with Effects None means the
        /// drop is refused, and OnDragOver then stops. On an empty toolbar a null hit is accepted,
        /// and the marker spans the item area.
        /// </summary>
        private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData) {
            FlexBaseToolItem _DraggedItem = draggedData.DraggedItem as FlexBaseToolItem;
            Point mousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(mousePosAtMDIFrame, _DraggedItem);

            // has items in container, but cannot find the insertion point
            if (hitItem == null && Items.Count() > 0) {
                // The toolbar has items but none is under the mouse, so no insertion point exists
                // and the drop is refused.
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            if (!CanItemBeDropped(_DraggedItem)) {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }
            else {
                // The copy rule matches Drop_Regular: a copy when the drag comes from a
                // FlexListBox, or when exactly Ctrl is held and the item belongs to another
                // parent. Everything else is a move. Ctrl+Shift is therefore a move, because
                // Modifiers must equal Control.
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
                // 是否新建一个按钮
                if (draggedData.Source is FlexListBox ||
                    (Keyboard.Modifiers == ModifierKeys.Control && _DraggedItem.Parent != this)) {
                    e.Effects = DragDropEffects.Copy;
                } else {
                    e.Effects = DragDropEffects.Move;
                }
            }
            return hitItem;
        }

        /// <summary>
        /// Items from a sub-container list box are hit-tested with no item passed in, use their own
        /// drop check, and are always copied.
        /// </summary>
        private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData) {
            Point mousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(mousePosAtMDIFrame, null);

            // has items in container, but cannot find the insertion point
            if (hitItem == null && Items.Count() > 0) {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

            // maybe there is an appropriate position to put this toolbar,
            // eg. the end of items in this container
            if (!CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem)) {
                TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return null;
            }
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
            e.Effects = DragDropEffects.Copy;
            return hitItem;
        }

        /// <summary>
        /// Only the first data format is read. Its object must be DraggedData, otherwise the drop
        /// is refused; with no formats at all, neither Effects nor Handled is set.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e) {
            base.OnDragOver(e);
            string[] fmts = e.Data.GetFormats();
            if (fmts != null && fmts.Length > 0) {
                Object dt = e.Data.GetData(fmts[0]);
                if (dt != null && dt is DraggedData) {
                    DraggedData ddt = dt as DraggedData;
                    UIElement hitItem = null;
                    // Sub-container drags are refused unless InsideContainerPreviewer is set. When
                    // a helper refuses, it has already set Effects and Handled, so the method
                    // returns without moving the marker.
                    if (TallaTorUtil.IsSubContainerListBox(ddt.Source)) {
                        if (!InsideContainerPreviewer) {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                        hitItem = DragOver_FromSubContainerListBox(e, ddt);
                        if (hitItem == null && e.Effects == DragDropEffects.None)
                            return;
                    }
                    else {
                        hitItem = DragOver_Regular(e, ddt);
                        if (hitItem == null && e.Effects == DragDropEffects.None) {
                            return;
                        }
                    }
                    e.Handled = true;
                    Point _mousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

                    // After an accepted drag-over, the marker is placed, then the z-order and clip
                    // region are updated so the marker is drawn on top.
                    UpdateInsertedItemSymbol(hitItem, _mousePosAtMDIFrame);
                    ReorderZIndex();
                    UpdateClipRegion();
                    return;
                }
                else {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }

        private void Drop_Regular(DragEventArgs e, DraggedData draggedData) {
            // whether is a new button
            FlexToolBarBaseButton _DraggedItem = draggedData.DraggedItem as FlexToolBarBaseButton;
            // Only FlexToolBarBaseButton items can be dropped here; any other dragged object is
            // refused.
            if (_DraggedItem == null) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            if (draggedData.Source is FlexListBox ||
                (Keyboard.Modifiers == ModifierKeys.Control && _DraggedItem.Parent != this)) {
                e.Effects = DragDropEffects.Copy;
            } else {
                e.Effects = DragDropEffects.Move;
            }

            e.Handled = true;

            // indicates which button is hit at that moment
            Point mousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(mousePosAtMDIFrame, _DraggedItem);

            // get the index to insert
            Int32 nIndex = GetInsertIndex(hitItem, mousePosAtMDIFrame);
            // GetInsertIndex returns -1 when no position is found. An empty toolbar turns that
            // into index 0, and any other -1 drops nothing.
            if (nIndex == -1 && Items.Count() == 0)
                nIndex = 0;
            if (nIndex != -1) {
                // A move inside the same toolbar reorders with MoveItem and reports None back to
                // the drag source, so the source has no move to complete. A button from elsewhere
                // is inserted at the index.
                if (e.Effects == DragDropEffects.Move) {
                    // whether this button belongs to this FlexToolBar currently
                    if (_DraggedItem.Parent == this) {
                        MoveItem(nIndex, _DraggedItem);
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    } else {
                        InsertItem(nIndex, _DraggedItem);
                    }
                } else if (e.Effects == DragDropEffects.Copy) {
                    // A copy leaves the dragged button where it is and adds a copy at the index.
                    CopyItem(nIndex, _DraggedItem);
                }
            }
        }

        private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData) {
            // Always a copy. CreateItem builds a new item at the index from the dragged data,
            // using the same empty-toolbar rule for index 0.
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
            // indicates which button is hit at that moment
            Point mousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            UIElement hitItem = HitTestItem(mousePosAtMDIFrame, null);
            // get the index to insert
            Int32 nIndex = GetInsertIndex(hitItem, mousePosAtMDIFrame);
            if (nIndex == -1 && Items.Count() == 0)
                nIndex = 0;
            if (nIndex != -1)
                CreateItem(nIndex, draggedData.DraggedItem);
        }

        /// <summary>
        /// handle a button-to-be-inserted's Drop event
        /// </summary>
        protected override void OnDrop(DragEventArgs e) {
            // Dispatches like OnDragOver, on the first data format only. A sub-container drop
            // outside the previewer returns without setting Effects.
            base.OnDrop(e);
            if (e.Data != null) {
                string[] fmts = e.Data.GetFormats();
                if (fmts != null && fmts.Length > 0) {
                    Object dt = e.Data.GetData(fmts[0]);
                    if (dt != null) {
                        if (dt is DraggedData) {
                            DraggedData ddt = dt as DraggedData;
                            if (TallaTorUtil.IsSubContainerListBox(ddt.Source)) {
                                if (!InsideContainerPreviewer) {
                                    return;
                                }
                                Drop_FromSubContainerListBox(e, ddt);
                            }
                            else {
                                Drop_Regular(e, ddt);
                            }
                        }
                    }
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            // In customization mode the toolbar's own key handling is skipped, and the base
            // handler always runs.
            if (!TorsaVoToolItemManager.CustomizationMode)
                ProcessKeyDown(e);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e) {
            if (!TorsaVoToolItemManager.CustomizationMode)
                ProcessKeyUp(e);
            base.OnKeyUp(e);
        }

        // don't want to fight against WPF internal style,
        // bypass some initialization here
        protected override void OnInitialized(EventArgs e) {
            // The shader panel is added as a child once, guarded by its Parent being null, and
            // never in design mode.
            base.OnInitialized(e);
            // initialize ShaderPanel
            if (!DesignMode && m_ShaderPanel.Parent == null) {
                UpdateShaderPanel();
                Children.Add(m_ShaderPanel);
            }
        }
        /// <summary>
        /// save informations of the moment before toolbar starts begin moving
        /// </summary>
        internal virtual void SaveStartInformation() {
            // do not allow a toolbar to move outside its parent container
            if (Parent == null) {
                return;
            }
            // The cursor position at press time becomes both the drag origin and the previous
            // position for the first move delta.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            LeftButtonDownCursorPosAtMDIFrameCoord = ptMousePosAtMDIFrame;
            PreCursorPosAtMDIFrameCoord = ptMousePosAtMDIFrame;
            // whether this toolbar is docked or not
            if (IsDocked()) {
                // For a docked toolbar, the stored origin is the cursor minus half its length and
                // half the caption height, if shown. For example, docked TOP with Width 200,
                // caption 20 and cursor (500,30) gives (400,20). LEFT/RIGHT use Height as the
                // length, and NONE gives deltaX 0. Undocked toolbars store LocationAtMDIFrame.
                double deltaX = 0.0;
                double deltaY = ShowTitle ? this.CaculateCaptionHeight() / 2 : 0;
                switch (FlexDock) {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        deltaX = Height / 2;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        deltaX = Width / 2;
                        break;
                }
                LeftButtonDownToolBarPosAtMDIFrameCoord = new Point(PreCursorPosAtMDIFrameCoord.X - deltaX, PreCursorPosAtMDIFrameCoord.Y - deltaY);
            }
            else {
                LeftButtonDownToolBarPosAtMDIFrameCoord = LocationAtMDIFrame;
            }
        }

        /// <summary>
        /// paint default background while in design view state
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc) {
            // in case UI quit too earlier because of exceptions occur
            if (Width == 0 || Height == 0)
                return;

            // Returns early when Width or Height is 0. Otherwise a transparent rectangle covers
            // the full size, which WPF treats as hit-testable content, unlike a null brush. Design
            // mode also paints the default background.
            dc.DrawRectangle(new SolidColorBrush(Colors.Transparent), null, new Rect(0, 0  /* no margin*/, Width, Height));
            if (DesignMode) {
                RenderBackground(dc);
            }
        }
    }
}
