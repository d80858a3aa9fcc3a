/*
 * Drives a toolbar's first appearance, its teardown and its own layout. DoFirstLayoutInit saves
 * the requested container and band in ToolbarStartInfo, measures the toolbar and then either shows
 * it at once or works out a start rectangle from its current or remembered slot. It then starts an
 * animation and a worker thread that waits on the animator's event and queues DoFirstShow back
 * onto the frame's dispatcher. DoFirstShow reads and clears ToolbarStartInfo, inserts the toolbar
 * into a panel, a document or the MDI frame, and sets Event. Destroy unhooks handlers and removes
 * the toolbar from its container, while the measure and arrange overrides stack items along the
 * dock axis and keep a floating toolbar inside the frame.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Collections.Specialized;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;

namespace TallaTor
{
    public partial class FlexToolBar : Panel
    {

        #region Initial Methods

        /// <summary>
        /// Entry point for the first layout. parent may be a FlexPanel, a FlexDocument or another
        /// container, and a null nBand or nBandIndex means no explicit slot was requested. The
        /// start info is replaced before any early return, so whichever path later reaches
        /// DoFirstShow reads the container and band from this call.
        /// </summary>
        internal void DoFirstLayoutInit(DependencyObject parent, int? nBand, int? nBandIndex)
        {
            ToolbarStartInfo = new ToolbarStartInfo();
            ToolbarStartInfo.Container = parent;
            ToolbarStartInfo.Band = nBand;
            ToolbarStartInfo.BandIndex = nBandIndex;
            // Captured now, before the toolbar is inserted anywhere. DoFirstShow uses it to decide
            // whether an auto-hidden toolbar should start its hide animation.
            ToolbarStartInfo.ContainerFirstLayoutDone = TallaTorUtil.IsContainerFirstLayoutDone(parent);

            // FirstLayoutDone is set only by DoFirstShow, so a toolbar that has already been shown
            // does nothing more here.
            if (FirstLayoutDone)
            {
                return;
            }

            // These returns leave FirstLayoutDone false, so a later call is not blocked by the
            // check above and can still lay the toolbar out.
            if (!SettingsLoaded)
            {
                return;
            }

            if (TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
            {
                return;
            }

            // A discarded toolbar is torn down instead of being shown.
            if (Discarded)
            {
                Destroy();
                return;
            }

            // Width and Height must be valid before the animation rectangles are built, because
            // the floating start rectangle and the panel shift distance below are both taken from
            // them.
            SetDefaultLocation();


            LoadVisibleItems();


            Size szToolBar = MeasureSize(false, FlexDock);
            SetBounds(new Rect(0, 0, szToolBar.Width, szToolBar.Height));

            // The toolbar is detached from where it currently sits: from its visual parent when
            // settings were loaded, otherwise from its virtual tool strip. DoFirstShow puts it
            // back into its final container.
            if (ToolBarSettings.Loaded)
            {
                TallaTorUtil.DisConnectFromParent(this);
            }
            else
            {
                RemoveFromParentVirtualToolStrip();
            }

            // Skips animation when NoAnimate is set, or when a docked toolbar without saved
            // settings is going into a container that has not finished its own first layout, since
            // slot positions there are not yet usable. The toolbar is placed straight away through
            // DoFirstShow.
            if (NoAnimate || (IsDocked() && !ToolBarSettings.Loaded && (parent != null) && !TallaTorUtil.IsContainerFirstLayoutDone(parent)))
            {
                MakeInvisible();
                DoFirstShow();
                return;
            }
            // Looks up where this toolbar lived before: its previous strip, that strip's index,
            // the toolbar's index within it and the dock side it had. The checks below treat -1 as
            // no history.
            long lPreviousParentID = TallaTorDockingManager.GetHistoricalParentVirtualToolStripID(ID);
            long lPreviousParentPanelID = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(lPreviousParentID);
            int nPreivousVirtualToolStripIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(lPreviousParentID);
            int nPreviousToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
            FLEX_DOCKING_ALIGN histDock = TallaTorDockingManager.GetHistoricalFlexDockByToolBarID(ID);

            // Stays true during the animation; DoFirstShow clears it.
            Hidden = true;
            Rect rectFrom = Rect.Empty;
            Rect rectTo = Rect.Empty;
            // The toolbar already belongs to a strip and has a remembered index, so the start
            // rectangle is its old slot. The order is: a hidden parent panel gives the original
            // animation bounds; otherwise the strip computes the slot; if that is still empty, the
            // strip's saved parent ID picks the frame, a panel or a document.
            if ((VirtualID != -1) && (nPreviousToolBarIndex != -1))
            {
                VirtualToolStrip vts = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (vts != null)
                {
                    if ((vts.ParentContainer != null) && (vts.ParentContainer is FlexPanel))
                    {
                        FlexPanel panel = vts.ParentContainer as FlexPanel;
                        if (TallaTorUtil.IsPanelHiden(panel))
                        {
                            rectFrom = GetOriginalAnimationBounds(this, panel.FlexDock, FlexDock);
                        }
                    }
                    if (rectFrom.IsEmpty)
                    {
                        // The last argument is false only for a strip whose parent is the MDI
                        // frame, which matches the calls below: false for the frame, true for
                        // panels and documents.
                        rectFrom = vts.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                    nPreviousToolBarIndex,
                                                                    vts.ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME ? false : true);
                    }
                }
                
                // Fallback when the strip object was not found or returned an empty rectangle. The
                // saved strip settings supply the ID of its parent container.
                if (rectFrom.IsEmpty)
                {
                    VTSSettings vtsS = null;
                    long lParentPanelID = -1;
                    if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref vtsS))
                    {
                        lParentPanelID = vtsS.PID;
                    }

                    // A parent ID of -1 sends the lookup to the MDI frame. When the toolbar is
                    // auto-hidden on its historical dock side, the original animation bounds for
                    // that side are used instead.
                    if (lParentPanelID == -1)
                    {
                        if (TallaTorUtil.IsToolBarHiden(this, histDock))
                        {
                            rectFrom = GetOriginalAnimationBounds(this, histDock, histDock);
                        }
                        else
                        {
                            rectFrom = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                            nPreivousVirtualToolStripIndex,
                                                                                            nPreviousToolBarIndex,
                                                                                            false);
                        }
                    }
                    else
                    {
                        // The saved parent ID is tried as a panel first and then as a document; if
                        // it matches neither, rectFrom stays empty.
                        FlexPanel panelParent = TallaTorDockingManager.GetPanelByID(lParentPanelID);
                        if (panelParent != null)
                        {
                            if (TallaTorUtil.IsPanelHiden(panelParent))
                            {
                                rectFrom = GetOriginalAnimationBounds(this, panelParent.FlexDock, FlexDock);
                            }
                            else
                            {
                                rectFrom = panelParent.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                                nPreivousVirtualToolStripIndex,
                                                                                                nPreviousToolBarIndex,
                                                                                                true);
                            }
                        }
                        else
                        {
                            FlexDocument document = TallaTorDockingManager.GetDocumentByID(lParentPanelID);
                            if (document != null)
                            {
                                rectFrom = document.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                                nPreivousVirtualToolStripIndex,
                                                                                                nPreviousToolBarIndex,
                                                                                                true);
                            }
                        }
                    }
                }
            }
            else
            {
                // No remembered slot. A docked toolbar starts from the slot it is about to take,
                // and a floating toolbar starts from its undocked location.
                if (IsDocked())
                {
                    // The container is already laid out, so the slot is computed from the
                    // requested band and index, using -1 for a missing value. This covers a
                    // toolbar inserted into a panel by hand, as the existing comment notes.
                    if (TallaTorUtil.IsContainerFirstLayoutDone(parent))
                    {
                        if (parent is FlexPanel)
                        {
                            // user manually insert toolbar to the panel
                            FlexPanel panel = parent as FlexPanel;
                            if (TallaTorUtil.IsPanelHiden(panel))
                            {
                                rectFrom = GetOriginalAnimationBounds(this, panel.FlexDock, FlexDock);
                            }
                            else
                            {
                                rectFrom = panel.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                nBand.HasValue ? nBand.Value : -1,
                                                                                nBandIndex.HasValue ? nBandIndex.Value : -1,
                                                                                true);
                            }
                        }
                        else if (parent is FlexDocument)
                        {
                            FlexDocument document = parent as FlexDocument;
                            if (document != null)
                            {
                                rectFrom = document.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                nBand.HasValue ? nBand.Value : -1,
                                                                                nBandIndex.HasValue ? nBandIndex.Value : -1,
                                                                                true);
                            }
                        }
                        else
                        {
                            rectFrom = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                            nBand.HasValue ? nBand.Value : -1,
                                                                                            nBandIndex.HasValue ? nBandIndex.Value : -1, false);
                        }
                    }
                    else
                    {
                        // The container is not laid out yet, so the frame computes the slot from
                        // the historical indices, unless the toolbar is auto-hidden on its dock
                        // side.
                        if (TallaTorUtil.IsToolBarHiden(this, FlexDock))
                        {
                            rectFrom = GetOriginalAnimationBounds(this, FlexDock, FlexDock);
                        }
                        else
                        {
                            rectFrom = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, FlexDock,
                                                                                                nPreivousVirtualToolStripIndex,
                                                                                                nPreviousToolBarIndex, false);
                        }
                    }
                }
                else
                {
                    // Floating: the start rectangle is the undocked location at the size measured
                    // above.
                    Point ptLocation = ToolBarLocation_UnDocked;
                    rectFrom = new Rect(ptLocation, new Size(Width, Height));
                }
            }
            

            // No usable start rectangle: the toolbar is shown without animation.
            if (rectFrom.IsEmpty)
            {
                DoFirstShow();
                return;
            }
            // The end rectangle is one default button in size, placed at the system button's
            // top-left with negative coordinates clamped to 0, or at the origin when that button
            // has no bounds. For example, a system button at (-3, 4) gives a rectangle at (0, 4).
            MDICaptionButton btnSystem = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rectSysButton = btnSystem.BoundsAtMDIFrame;
            rectTo = new Rect(rectSysButton.IsEmpty ? 0 : Math.Max(0, rectSysButton.Left),
                rectSysButton.IsEmpty ? 0 : Math.Max(0, rectSysButton.Top),
                    SystemManager.FlexParameters.DefaultToolBarButtonSize.Width,
                    SystemManager.FlexParameters.DefaultToolBarButtonSize.Height);

            // The animation runs only when an animator exists and the frame's window source is
            // initialized. If this fails, no thread is started and DoFirstShow is not reached from
            // this call.
            if ((m_AnimateToolBar != null) && TallaTorDockingManager.MDIParent.SourceInitialized &&
                !rectFrom.IsEmpty && !rectTo.IsEmpty)
            {
                // The visual document is hidden before the animation starts.
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }
                double dTransparent = 0;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dTransparent = 0;
                        rectFrom = new Rect(
                                            rectFrom.Left,
                                            rectFrom.Top,
                                            rectFrom.Width,
                                            rectFrom.Height
                                            );
                        break;
                    default:
                        dTransparent = 0;
                        break;
                }

                #region test full view

               TOOLBAR_PARENT_TYPE nParentType = this.ParentType;

                // In full-view mode, a toolbar docked on the MDI frame and not auto-hidden
                // animates together with its neighbours. The other toolbars in its strip, and the
                // panels, bars and strips beyond it, move to make room.
                if (TallaTorDockingManager.Settings.FullView && (nParentType == TOOLBAR_PARENT_TYPE.MDIFRAME) && (FlexDock != FLEX_DOCKING_ALIGN.NONE) && !TallaTorUtil.IsToolBarHiden(this, FlexDock))
                {
                    UpdateParentFloatingPanel(this.Parent as FrameworkElement);
                    // Uses the toolbar's own strip ID if it has one, otherwise the ID derived from
                    // the parent, band and dock side. The index is the requested one, or the
                    // historical index when none was given.
                    long lVTSID = VirtualID != -1 ? VirtualID : TallaTorUtil.GetVirtualID(parent, nBand, FlexDock);
                    int nToolBarIndex = nBandIndex == null ? nPreviousToolBarIndex : nBandIndex.Value;

                    VirtualToolStrip vts = TallaTorDockingManager.GetVirtualToolStripByID(lVTSID);
                    if (vts != null)
                    {
                        // Each other toolbar in the strip gets a start rectangle (its current
                        // slot) and an end rectangle (its slot once this toolbar is placed at
                        // nToolBarIndex). It is also added to m_lsRelatedToolBars, which later
                        // decides whether the animator or this method moves the surrounding
                        // elements.
                        int nToolBarCount = vts.GetToolBarsCount();
                        for (int i = 0; i < nToolBarCount; i++)
                        {
                            FlexToolBar toolbar = vts.GetToolBar(i);
                            if (toolbar != this)
                            {
                                m_lsRelatedToolBars.Add(toolbar);
                                toolbar.StartAnimationBoundsAtMDIFrame = vts.GetChildToolBarBoundsAtMDIFrame(toolbar);
                                toolbar.EndAnimationBoundsAtMDIFrame = vts.GetChildToolBarBoundsAtMDIFrame(toolbar, 
                                                                                                            toolbar.FlexDock,
                                                                                                            this,
                                                                                                            nToolBarIndex);
                            }
                        }

                    }

                    // The following strips, panels and auto-hide bars on this dock side are
                    // collected here. They go to the animator and are moved below only when the
                    // strip has no other toolbars.
                    List<long> lsVTSActiveAtFrontIDFrame = TallaTorUtil.GetVirtualToolStripIDsRightAfter(lVTSID, FlexDock);
                    List<long> lsPanelIDs = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FlexDock);

                    List<long> lsAutoHidenBarIDs = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FlexDock);

                    if(vts != null)
                    {
                        // Animates only when this toolbar is alone in the strip or has neighbours
                        // to move with it.
                        if (vts.GetToolBarsCount() == 1 || m_lsRelatedToolBars.Count > 0)
                        {
                            double dShift = 0;
                            if (vts != null)
                            {
                                Rect rcVts = vts.BoundsAtMDIFrame;
                                if (!rcVts.IsEmpty)
                                {
                                    switch (FlexDock)
                                    {
                                        case FLEX_DOCKING_ALIGN.TOP:
                                        case FLEX_DOCKING_ALIGN.BOTTOM:
                                            // Pulls the start rectangle back inside the strip
                                            // along its long axis. For example, with a strip right
                                            // edge of 500 and rectFrom.Right of 540, dShift is
                                            // -40, so X moves left by 40, the neighbours move by
                                            // the same amount and ScrollOffset grows by 40.
                                            if (rectFrom.Right > vts.BoundsAtMDIFrame.Right)
                                            {
                                                dShift = vts.BoundsAtMDIFrame.Right - rectFrom.Right;
                                            }
                                            else if (rectFrom.Left < vts.BoundsAtMDIFrame.Left)
                                            {
                                                dShift = vts.BoundsAtMDIFrame.Left - rectFrom.Left;
                                            }
                                            rectFrom.X = rectFrom.X + dShift;
                                            break;
                                        case FLEX_DOCKING_ALIGN.LEFT:
                                        case FLEX_DOCKING_ALIGN.RIGHT:
                                            if (rectFrom.Bottom > vts.BoundsAtMDIFrame.Bottom)
                                            {
                                                dShift = vts.BoundsAtMDIFrame.Bottom - rectFrom.Bottom;
                                            }
                                            else if (rectFrom.Top < vts.BoundsAtMDIFrame.Top)
                                            {
                                                dShift = vts.BoundsAtMDIFrame.Top - rectFrom.Top;
                                            }
                                            rectFrom.Y = rectFrom.Y + dShift;
                                            break;
                                    }


                                    if (dShift != 0)
                                    {
                                        ShiftRelatedToolBars(FlexDock, dShift);
                                        vts.ScrollOffset -= dShift;
                                    }
                                }
                            }

                            // With neighbours the three ID lists are passed as null, and only the
                            // toolbar's own rectangles go to the animator; a toolbar alone in its
                            // strip passes the lists. Note that rectTo is passed before rectFrom.
                            m_AnimateToolBar.Animated(m_lsRelatedToolBars.Count>0 ? null : lsPanelIDs, 
                                                    m_lsRelatedToolBars.Count>0 ? null : lsVTSActiveAtFrontIDFrame, 
                                                    m_lsRelatedToolBars.Count>0? null : lsAutoHidenBarIDs, 
                                                    rectTo, rectFrom, dTransparent, true, false);
                            m_AnimateToolBar.FlexDock = FlexDock;

                            // A toolbar alone in its strip pushes the collected panels, auto-hide
                            // bars and strips by its thickness across the dock side: its Width for
                            // LEFT or RIGHT, its Height otherwise. For example, a 26-high top
                            // toolbar moves each of them by 26.
                            if (m_lsRelatedToolBars.Count == 0)
                            {
                                Rect fromRect = BoundsAtMDIFrame;

                                double dChanged = double.NaN;
                                switch (FlexDock)
                                {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        dChanged = this.Width;
                                        break;
                                    default:
                                        dChanged = this.Height;
                                        break;
                                }

                                TallaTorDockingManager.TranslatePanels(lsPanelIDs, dChanged, true);
                                TallaTorDockingManager.TranslateAutoHidenBars(lsAutoHidenBarIDs, dChanged, true);
                                TallaTorDockingManager.TranslateVirtualToolStrips(lsVTSActiveAtFrontIDFrame, dChanged, true);
                            }
                        }
                    }
                    Visibility = System.Windows.Visibility.Visible; 
                }
                else
                {
                    // Outside full view the toolbar animates alone, with no surrounding elements
                    // moved.
                    Visibility = System.Windows.Visibility.Visible;
                    m_AnimateToolBar.Animated(null, null, null, rectTo, rectFrom, dTransparent, true, false);
                    m_AnimateToolBar.FlexDock = FlexDock;
                }
                #endregion

                // Event is reset before the worker starts and set again at the end of DoFirstShow,
                // so anything waiting on it blocks until the toolbar has been placed. The worker
                // removes itself from m_lsThreads when it finishes.
                Event.Reset();
                Thread threadAnimate = new Thread(DoFirstShowThreadProc);
                m_lsThreads.Add(threadAnimate);
                threadAnimate.Start();
            }
        }

        /// <summary>
        /// Runs on the worker thread and blocks until the animator signals its event. It then
        /// removes itself from m_lsThreads under m_LockRemoveThread. DoFirstShow is queued on the
        /// frame's dispatcher at Input priority because it touches WPF elements, which must be
        /// changed on their owning thread.
        /// </summary>
        internal virtual void DoFirstShowThreadProc()
        {
            Thread.BeginCriticalRegion();
            ManualResetEvent[] events = new ManualResetEvent[] 
                                    { 
                                        m_AnimateToolBar.Event
                                    };
            WaitHandle.WaitAll(events);

            Thread thisThread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thisThread))
                {
                    m_lsThreads.Remove(thisThread);
                }
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(
                                            delegate
                                            {
                                                DoFirstShow(this);
                                            }));
            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static wrapper called from the dispatcher delegate.
        /// </summary>
        internal static void DoFirstShow(FlexToolBar toolbar)
        {
            toolbar.DoFirstShow();
        }

        /// <summary>
        /// Finishes the first layout. Without start info, it falls back to the MDI frame with no
        /// band and treats the container as already laid out. The info is cleared, so a second call
        /// uses these defaults.
        /// </summary>
        internal void DoFirstShow()
        {
            DependencyObject parent = ToolbarStartInfo == null ? TallaTorDockingManager.MDIParent.MDIFrame : ToolbarStartInfo.Container;
            int? nBand = ToolbarStartInfo == null ? null : ToolbarStartInfo.Band;
            int? nBandIndex = ToolbarStartInfo == null ? null : ToolbarStartInfo.BandIndex;

            bool bContainerFirstLayoutDone = ToolbarStartInfo == null ? true : ToolbarStartInfo.ContainerFirstLayoutDone;

            Hidden = false;
            // From now on DoFirstLayoutInit returns at its first check.
            FirstLayoutDone = true;

            ToolbarStartInfo = null;

            if (!Hidden)
            {
                Visibility = System.Windows.Visibility.Visible;
            }

            // Uses the toolbar's own strip ID, or the ID derived from the container, band and dock
            // side when it has none; -1 means no strip.
            long lCurrentVirtualID = VirtualID != -1 ? VirtualID : TallaTorUtil.GetVirtualID(parent, nBand, FlexDock);


            int nPreivousVirtualToolStripIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(lCurrentVirtualID);

            // Placement rules. A floating toolbar is added to the frame and moved back to its
            // undocked location. A docked toolbar without saved settings goes into the requested
            // panel, document or frame, at the band and index when both are given and appended
            // otherwise. A docked toolbar with settings and a known strip index is re-inserted
            // into its parent and the strip is refreshed. With no strip ID it is added to the
            // frame. A known strip with no index history falls through without being inserted
            // here.
            if (!IsDocked())
            {
                TallaTorDockingManager.MDIParent.AddToolBar(this, false);
                Location = ToolBarLocation_UnDocked;
            }
            else if (!ToolBarSettings.Loaded)
            {
                if ((parent != null) && (parent is FlexPanel))
                {
                    FlexPanel panel = parent as FlexPanel;
                    if (nBand.HasValue && nBandIndex.HasValue)
                    {
                        panel.InsertToolBar(this, nBand.Value, nBandIndex.Value);
                    }
                    else
                    {
                        panel.AddToolBar(this);
                    }
                }
                else if ((parent != null) && (parent is FlexDocument))
                {
                    FlexDocument document = parent as FlexDocument;
                    if (nBand.HasValue && nBandIndex.HasValue)
                    {
                        document.InsertToolBar(this, nBand.Value, nBandIndex.Value);
                    }
                    else
                    {
                        document.AddToolBar(this);
                    }
                }
                else if (nBand.HasValue && nBandIndex.HasValue)
                {
                    TallaTorDockingManager.MDIParent.InsertToolBar(this, nBand.Value, nBandIndex.Value);
                }
                else
                {
                    TallaTorDockingManager.MDIParent.AddToolBar(this, false);
                }
            }
            else if ((lCurrentVirtualID != -1) && (nPreivousVirtualToolStripIndex != -1))
            {
                InsertToolBarIntoItsParent(lCurrentVirtualID, nBand, nBandIndex);

                VirtualToolStrip vts = TallaTorDockingManager.GetVirtualToolStripByID(lCurrentVirtualID);
                if (vts != null)
                {
                    vts.Refresh();
                }
            }
            else if (lCurrentVirtualID == -1)
            {
                TallaTorDockingManager.MDIParent.AddToolBar(this, false);
            }

            // Releases anyone waiting on Event. A hide animation is started only for an
            // auto-hidden toolbar whose container was already laid out when DoFirstLayoutInit ran.
            Event.Set();
            if (bContainerFirstLayoutDone && TallaTorUtil.IsToolBarHiden(this, FlexDock))
            {
                StartHideToolBarAnimation();
            }
        }

        /// <summary>
        /// Does nothing in design mode. Otherwise it marks the toolbar discarded, stops its
        /// animations and timers, detaches the event handlers shown below and unregisters the
        /// toolbar from the docking manager.
        /// </summary>
        internal virtual void Destroy()
        {
            if (DesignMode)
            {
                return;
            }
            Discarded = true;
            StopAllButtonAnimation();
            StopAnimatedToolBar();
            StopAnimateRelatedToolBars();
            DestroyMouseHoverTimer();
            DestroyAnimationTimer();

            m_AddRemoveButton.Click -= this.AddRemoveButton_Click;
            m_CloseButton.Click -= this.CloseButton_Click;
            m_DropDownItemsListMenu.DescendantItemClicked -= this.DropDownItemsListMenu_DescendantItemClicked;
            m_DropDownItemsListMenu.Closed -= this.DropDownItemsListMenu_Closed;
            this.SizeChanged -= this.FlexToolBar_SizeChanged;
            this.GotFocus -= this.FlexToolBar_GotFocus;
            this.LostFocus -= this.FlexToolBar_LostFocus;
            this.Initialized -= this.FlexToolBar_Initialized;
            this.IsEnabledChanged -= this.FlexToolBar_IsEnabledChanged;
            this.Loaded -= this.FlexToolBar_Loaded;
            Items.CollectionChanged -= this.Items_CollectionChanged;
            ResourcesManager.ThemeChanged -= Resource_ThemeChanged;
            // Detaches the handlers that OnVisualChildrenChanged and item setup attached to each
            // button; elements that are not FlexToolBarBaseButton are skipped.
            foreach (UIElement item in Items)
            {
                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                    button.VisibilityChangedEvent -= this.Item_VisibilityChanged;
                    button.ItemDeletedEvent -= this.Button_ItemDeletedEvent;
                    button.SizeChanged -= this.Button_SizeChanged;
                    button.LostFocus -= this.FlexToolBar_LostFocus;
                    button.GotFocus -= this.FlexToolBar_GotFocus;
                    // ItemReplacedEvent is detached only from buttons that are not clones.
                    if (!button.IsClonedItem)
                    {
                        button.ItemReplacedEvent -= this.Button_ItemReplacedEvent;
                    }
                }
            }

            CleanUp();
            TallaTorDockingManager.RemoveToolBar(this);

            // Without settings, or while Hibernant, the toolbar is left inside its container and
            // its settings are kept.
            if(ToolBarSettings == null)
            {
                return;
            }
            if (Hibernant)
            {
                return;
            }
            #region Remove Toolbar From Its Parent Container


            // The container is chosen by ParentType. For any other parent type nothing is removed,
            // but CloseToolBar still runs.
            switch (ParentType)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    FlexPanel panel = ParentContainer as FlexPanel;
                    if (panel != null)
                    {
                        panel.RemoveToolBar(this);
                    }
                    break;
                case TOOLBAR_PARENT_TYPE.DOCUMENT:

                    FlexDocument document = ParentContainer as FlexDocument;
                    if (document != null)
                    {
                        document.RemoveToolBar(this);
                    }
                    break;
                case TOOLBAR_PARENT_TYPE.MDIFRAME:
                    TallaTorDockingManager.MDIParent.RemoveToolBar(this);
                    break;
            }

            // destroy corresponding settings
            CloseToolBar(true);
            #endregion
        }
        
        #endregion

        #region Measure And Arrange Methods
        protected override Size MeasureOverride(Size constraint)
        {
            // In design mode an infinite or NaN constraint goes straight to the base measure,
            // skipping the toolbar's own sizing.
            if (DesignMode)
            {
                if (Double.IsInfinity(constraint.Width) ||
                    Double.IsInfinity(constraint.Height) ||
                    double.IsNaN(constraint.Width) ||
                    double.IsNaN(constraint.Height))
                {
                    return (base.MeasureOverride(constraint));
                }
            }

            // The shader panel, when attached, is kept at the toolbar's size. ArrangeOverride
            // later arranges it at the origin using these values.
            if (!DesignMode && m_ShaderPanel.Parent != null)
            {
                m_ShaderPanel.InvalidateMeasure();
                m_ShaderPanel.Width = Width;
                m_ShaderPanel.Height = Height;
            }

            GetWidth();
            if (Clip != null)
            {
                #region Ensure clip rect has the right height or width
                RectangleGeometry rgClip = Clip as RectangleGeometry;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        double dHeight = rgClip.Rect.Height;
                        break;
                    default:
                        double dWidth = rgClip.Rect.Width;
                        break;
                }
                #endregion
            }

            // The toolbar's size is recalculated before the base measure runs.
            ReCalculateSize();

            return (base.MeasureOverride(constraint));
        }

        /// <summary>
        /// Lays out the items in Items order. For LEFT and RIGHT (bHorizontalLayout is true for
        /// these) items stack down the Y axis; for other sides they run along X. Each item is
        /// centred across the toolbar, and the caption size is subtracted when captions are shown.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            bool bDesignMode = DesignMode;

            bool bHorizontalLayout = !bDesignMode && ((FlexDock == FLEX_DOCKING_ALIGN.LEFT)
                                     || (FlexDock == FLEX_DOCKING_ALIGN.RIGHT));
            // Item captions are shown when the toolbar is floating or ShowTitle is set.
            bool bShowItemCaption = !IsDocked() || ShowTitle;
            

            if ((m_Border.Parent != null))
            {
                m_Border.Arrange(new Rect(0, 0, Width, Height));
            }

            
            double dX = 0, dY = 0;
            double dGripSize = GetGripSize();
            double dCaptionSize = ShowTitle ? CaculateCaptionHeight() : 0;
            // Without captions, the first item starts after the grip on the stacking axis: Y for
            // LEFT and RIGHT, X otherwise. With captions it starts at 0.
            if (!bShowItemCaption)
            {
                if (bHorizontalLayout)
                {
                    dY += dGripSize;
                }
                else
                {
                    dX = dGripSize;
                }
            }

            foreach (UIElement element in Items)
            {
                // Skips the insertion symbol, any element that is not a current child, the
                // toolbar's own chrome (add/remove button, close button, border, shader panel) and
                // non-FrameworkElements.
                if (element != null && element != TorsaVoToolItemManager.InsertedItemSymbol &&
                    Children.Contains(element) && element != m_AddRemoveButton &&
                    element != m_CloseButton && element != m_Border && 
                    element != m_ShaderPanel && 
                    (element as FrameworkElement) != null)
                {
                    FrameworkElement fe = element as FrameworkElement;
                    // Design mode: items run left to right, aligned to the bottom edge.
                    if (bDesignMode)
                    {
                        fe.Arrange(new Rect(dX, Height - fe.Height, fe.Width, fe.Height));
                        dX += fe.Width;
                    }
                    else if (bShowItemCaption)
                    {
                        switch (FlexDock)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                                {
                                    // Centres the item in the width left after the caption. For
                                    // example, Width 40, item 22 and caption 10 give a margin of
                                    // 4, so the item sits at X = 4.
                                    double dMarginWidth = (Width - fe.Width - dCaptionSize) / 2;
                                    fe.Arrange(new Rect(dMarginWidth, dY, fe.Width, fe.Height));
                                    dY += fe.Height;
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                {
                                    double dMarginWidth = (Width - fe.Width - dCaptionSize) / 2;
                                    // Mirror of LEFT: the same margin is measured from the right
                                    // edge. With the numbers above the item sits at X = 40 - 22 -
                                    // 4 = 14.
                                    fe.Arrange(new Rect(Width - fe.Width - dMarginWidth, dY, fe.Width, fe.Height));
                                    dY += fe.Height;
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.TOP:
                                {
                                    double dMarginHeight = (Height - fe.Height - dCaptionSize) / 2;
                                    fe.Arrange(new Rect(dX, dMarginHeight, fe.Width, fe.Height));
                                    dX += fe.Width;
                                }
                                break;
                            default:

                                {
                                    // Bottom and any other side: the margin is measured up from
                                    // the bottom edge. Height 26, item 22 and no caption give a
                                    // margin of 2 and Y = 2.
                                    double dMarginHeight = (Height - fe.Height - dCaptionSize) / 2;
                                    fe.Arrange(new Rect(dX, Height - fe.Height - dMarginHeight, fe.Width, fe.Height));
                                    dX += fe.Width;
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (FlexDock)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                                {
                                    // Same centring without a caption. Width 30 and item 22 give a
                                    // margin of 4.
                                    double dMarginWidth = (Width - fe.Width) / 2;
                                    fe.Arrange(new Rect(dMarginWidth, dY, fe.Width, fe.Height));
                                    dY += fe.Height;
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                {
                                    double dMarginWidth = (Width - fe.Width) / 2;
                                    fe.Arrange(new Rect(Width - fe.Width - dMarginWidth, dY, fe.Width, fe.Height));
                                    dY += fe.Height;
                                }
                                break;
                            case FLEX_DOCKING_ALIGN.TOP:
                                {
                                    double dMarginHeight = (Height - fe.Height) / 2;
                                    fe.Arrange(new Rect(dX, dMarginHeight, fe.Width, fe.Height));
                                    dX += fe.Width;
                                }
                                break;
                            default:

                                {
                                    double dMarginHeight = (Height - fe.Height) / 2;
                                    fe.Arrange(new Rect(dX, Height - fe.Height - dMarginHeight, fe.Width, fe.Height));
                                    dX += fe.Width;
                                }
                                break;
                        }
                    }
                }
            }


            {
                // The close button and the add/remove button are placed only when their areas are
                // non-empty and the buttons are attached to a parent.
                Rect rect = GetCloseButtonArea();
                if (!rect.IsEmpty && m_CloseButton.Parent != null)
                {
                    m_CloseButton.Arrange(rect);
                }
            }

            {
                Rect rect = GetAddRemoveButtonArea();
                if (!rect.IsEmpty && m_AddRemoveButton.Parent != null)
                {
                    m_AddRemoveButton.Arrange(rect);
                }
            }

            // Uses the sizes copied in MeasureOverride and skips the panel if either size is still
            // NaN.
            if (!DesignMode && m_ShaderPanel.Parent != null && 
                !double.IsNaN(m_ShaderPanel.Width) &&
                !double.IsNaN(m_ShaderPanel.Height))
            {
                m_ShaderPanel.Arrange(new Rect(0,0,m_ShaderPanel.Width,m_ShaderPanel.Height));
            }

            // The z-order is fixed after every child has been arranged.
            ReorderZIndex();
                

            return (arrangeSize);
        }

        /// <summary>
        /// Hides UIElement.Arrange with new, so it runs only when the call is made through a
        /// FlexToolBar reference; layout that calls through a base-type reference reaches the base
        /// method directly. The requested bounds are stored even when they contain NaN, in which
        /// case nothing is arranged.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;

            if (double.IsNaN(finalRect.Width) ||
                double.IsNaN(finalRect.Height) ||
                double.IsNaN(finalRect.X) ||
                double.IsNaN(finalRect.Y)
                )
            {
                return;
            }
            // Without a parent, in design mode, or before the frame's first layout, the rectangle
            // is passed through unchanged.
            if (this.Parent == null || DesignMode)
            {
                base.Arrange(finalRect);
                return;
            }

            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                base.Arrange(finalRect);
                return;
            }

            m_bSizeChanged = false;
            System.Windows.Point ptTopLeft = finalRect.TopLeft;
            // Clamps the position only when no animation timer is running and the toolbar has no
            // strip. For example, X = -200 with width 150 puts the right edge at -50, so X becomes
            // 0. An X at or past the frame width becomes frame width minus toolbar width, a
            // negative Y becomes 0, and a Y at or past the frame height becomes that height.
            if (m_AnimationTimer == null && VirtualID == -1)
            {
                System.Windows.Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrameBounds;
                if (ptTopLeft.X + finalRect.Width <= 0)
                {
                    ptTopLeft.X = 0;
                }
                if (ptTopLeft.X >= rectMDIFrame.Width)
                {
                    ptTopLeft.X = rectMDIFrame.Width - finalRect.Width;
                }
                if (ptTopLeft.Y <= 0)
                {
                    ptTopLeft.Y = 0;
                }
                if (ptTopLeft.Y >= rectMDIFrame.Height)
                {
                    ptTopLeft.Y = rectMDIFrame.Height;
                }
            }
            base.Arrange(new Rect(ptTopLeft,new Size(finalRect.Width, finalRect.Height)));
        }
       

        #endregion

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Changes made during SetBounds and those involving the insertion symbol are ignored
            // completely.
            if (DuringSetBounds)
            {
                return;
            }

            if (visualAdded == TorsaVoToolItemManager.InsertedItemSymbol ||
                visualRemoved == TorsaVoToolItemManager.InsertedItemSymbol)
            {
                return;
            }
            if (!DesignMode)
            {
                // A newly added element that is not part of the toolbar's chrome gets the default
                // button size for any NaN dimension and a zero margin. Buttons also get the size
                // and focus handlers that Destroy and the removal branch detach. A HotKeyLabel
                // returns from the whole method, so no VisualChildrenChanged event is raised for
                // it.
                if (visualAdded != null && visualAdded != m_AddRemoveButton &&
                                   visualAdded != m_CloseButton && visualAdded != m_Border &&
                                   visualAdded != m_ShaderPanel && visualAdded is FrameworkElement)
                {
                    if (visualAdded is HotKeyLabel)
                    {
                        return;
                    }
                    FrameworkElement element = visualAdded as FrameworkElement;
                    if (double.IsNaN(element.Width))
                    {
                        element.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    }
                    if (double.IsNaN(element.Height))
                    {
                        element.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    element.Margin = new Thickness(0);
                    if (element is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                        button.SizeChanged += this.Button_SizeChanged;
                        button.LostFocus += this.FlexToolBar_LostFocus;
                        button.GotFocus += this.FlexToolBar_GotFocus;
                    }
                }
                // A removed button loses the same three handlers, so a button moved to another
                // toolbar does not keep refreshing this one.
                if (visualRemoved != null && visualRemoved != m_AddRemoveButton &&
                                    visualRemoved != m_CloseButton && visualRemoved != m_Border &&
                                    visualRemoved != m_ShaderPanel && visualRemoved is FlexToolBarBaseButton)
                {
                    if (visualRemoved is HotKeyLabel)
                    {
                        return;
                    }
                    if (visualRemoved is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = visualRemoved as FlexToolBarBaseButton;
                        button.SizeChanged -= this.Button_SizeChanged;
                        button.LostFocus -= this.FlexToolBar_LostFocus;
                        button.GotFocus -= this.FlexToolBar_GotFocus;
                    }
                }
            }

            if (!IsInitialized)
            {
                // XAML parser uses Add, and that is cool, 
                // but we want to use our own logic to add child.
                return;
            }

            // Items are being reloaded, so the change is not reported.
            if (DuringReloadItems)
            {
                return;
            }
            DuringChildrenChanged = true;

            // In design mode Items is rebuilt from Children, keeping only tool items that are not
            // scroll bars.
            if (DesignMode)
            {
                this.Items.Clear();
                foreach (UIElement element in Children)
                {
                    if ((element != null) && !(element is ToolBarScrollBar) && TallaTorUtil.IsElementToolItem(element))
                    {
                        this.Items.Add(element);
                    }
                }
            }

            // Raised with Add when an element was added and with Remove otherwise. If the base
            // reports both an added and a removed element in one call, only the addition is
            // announced.
            if (VisualChildrenChanged != null)
            {
                NotifyCollectionChangedEventArgs ncea;
                if (visualAdded != null)
                {
                    ncea = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, visualAdded);
                }
                else
                {
                    ncea = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, visualRemoved);
                }
                VisualChildrenChanged(this, ncea);
            }
            DuringChildrenChanged = false;
            // In design mode the toolbar takes the size it measures for itself, unless that size
            // is empty, and then refreshes.
            if (DesignMode)
            {
                Size ret = MeasureSize(true, FlexDock);
                if (!ret.IsEmpty)
                {
                    Width = ret.Width;
                    Height = ret.Height;
                }
                Refresh();
            }
        }

        /// <summary>
        /// Attached to each button in OnVisualChildrenChanged; any change in a button's size
        /// refreshes the whole toolbar.
        /// </summary>
        protected void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Refresh();
        }
    }
}
