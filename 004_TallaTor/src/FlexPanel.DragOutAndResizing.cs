/*
 * Handles a docking panel while it is being dragged out of a tab or virtual sheet, dropped onto
 * another panel, resized by an edge or corner, or animated in and out of auto-hide, and keeps its
 * saved settings in step with each change. Drag and resize begin with mouse capture and a stored
 * HitResult, run through ResizingPanel on each move, and end in FinishMoving or
 * FinishResizingPanel, which clear the shared TallaTorDockingManager flags. Animation uses a
 * thread-pool timer whose ticks are sent to the UI thread one at a time; CreateAnimationTimer and
 * DestroyAnimationTimer set and clear DoingAnimation and the shader panels as a pair. Toolbars are
 * routed by their dock side into the panel's edge or caption containers.
 */
namespace TallaTor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Summary description for FlexPanel.
    /// </summary>
    public partial class FlexPanel : Panel
    {
        #region 05102015

        #region 12142014

        /// <summary>
        /// Copies the docking alignment, the docked and undocked sizes and ratios, the pending
        /// location and size, and virtual-sheet membership from another panel onto this one. The
        /// source panel's saved PSettings are found by its ID and copied into this panel's own
        /// settings object, but only when this panel already has one.
        /// </summary>
        internal virtual void CopyInformationFromPanel(FlexPanel panel)
        {
            // Filled by reference from the saved settings; it stays null when the source ID has no
            // entry.
            PSettings psettings = null;
            TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref psettings);
            if (m_PanelSettings != null)
            {
                m_PanelSettings.CopyInformationFromPanel(psettings);
            }
            m_nFlexDock = panel.m_nFlexDock;

            m_dDockedWidth_FullView         = panel.m_dDockedWidth_FullView;
            m_dDockedWidthRatio             = panel.m_dDockedWidthRatio;
            m_dDockedHeight_FullView        = panel.m_dDockedHeight_FullView;
            m_dDockedHeightRatio            = panel.m_dDockedHeightRatio;
            m_ptPendingLocation             = panel.m_ptPendingLocation;
            m_szPendingSize                 = panel.m_szPendingSize;
            m_dUndockedWidthRatio           = panel.m_dUndockedWidthRatio;
            m_dUndockedHeightRatio          = panel.m_dUndockedHeightRatio;
            m_dUndockedWidth_FullView       = panel.m_dUndockedWidth_FullView;
            m_dUndockedHeight_FullView      = panel.m_dUndockedHeight_FullView;
            m_dInitialDockedWidthRatio      = panel.m_dInitialDockedWidthRatio;
            m_dInitialDockedHeightRatio     = panel.m_dInitialDockedHeightRatio;
            m_ptPanelLocation_UnDockedAtMDIFrameRatio = panel.m_ptPanelLocation_UnDockedAtMDIFrameRatio;
            m_bPageOfVirtualSheet = panel.m_bPageOfVirtualSheet;
            ParentVirtualSheetID = panel.ParentVirtualSheetID;
            // A virtual sheet's auto-hide flag is not copied; every other panel style carries its
            // AutoHide state across.
            if (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
            {
                m_bAutoHide = panel.m_bAutoHide;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal void AddChildren(System.Collections.Generic.List<UIElement> lsExternalChildren)
        {
            // Children already present are skipped, so passing the same list twice adds no
            // duplicates.
            foreach (UIElement child in lsExternalChildren)
            {
                if (!this.Children.Contains(child))
                {
                    Children.Add(child);
                }
            }

            // Measure and arrange are run only once the panel is ready for layout; before that the
            // added children wait for the normal layout pass.
            if (TallaTorUtil.IsReadyForArrange(this))
            {
                MeasureContents();
                ArrangeContents();
            }
        }

        /// <summary>
        /// Removes every child except the caption panel, so the caption and its toolbars survive
        /// while hosted content is taken out.
        /// </summary>
        internal virtual void RemoveExternalChildren()
        {
            int nCount = Children.Count;

            // Walks backwards so that removing index i does not shift the children still to be
            // visited; with 3 children and the caption at index 0, indexes 2 and 1 are removed and
            // index 0 is kept.
            for (int i = nCount - 1; i >= 0; i--)
            {
                UIElement child = Children[i];
                if (child != null)
                {
                    if (child != (UIElement)m_CaptionPanel)
                    {
                        Children.Remove(child);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches this panel from the virtual sheet named by ParentVirtualSheetID; if no panel
        /// has that ID, or it is not a VirtualPanelSheet, nothing happens.
        /// </summary>
        internal void RemoveFromParentVirtualSheet()
        {
            FlexPanel panel = TallaTorDockingManager.GetPanelByID(ParentVirtualSheetID);
            {
                if (panel == null || !(panel is VirtualPanelSheet))
                {
                    return;
                }
                VirtualPanelSheet psheet = panel as VirtualPanelSheet;
                psheet.RemovePage(this, true);
            }
        }

        internal void CloseAllToolStrips()
        {
        }

        /// <summary>
        /// Turns a page into a free-floating regular panel that the user is already dragging.
        /// Setting HitResult to HTCAPTION makes the following mouse moves count as a caption drag,
        /// and the previous dock side is saved before the dock is cleared.
        /// </summary>
        internal void DragOutFromSheet()
        {
            DraggingOutSheet = true;
            HitResult = HitTestValues.HTCAPTION;
            m_nPreviousFlexDock = m_nFlexDock;
            m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;
            if (PanelSettings != null)
            {
                // The saved settings are given the same dock and style, so a layout written now
                // records the panel as floating.
                PanelSettings.Dock = m_nFlexDock;
                PanelSettings.Style = PanelStyle;
            }

            // The panel is re-hosted by the MDI parent so that it can be placed anywhere in the
            // frame while it floats.
            TallaTorDockingManager.MDIParent.AddChild(this);
            if (this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }

            // Capturing the mouse keeps move and button-up events coming to this panel even when
            // the cursor runs ahead of it.
            if (!this.IsMouseCaptured)
            {
                this.CaptureMouse();
            }
        }

        /// <summary>
        /// Takes this page out of its parent virtual sheet and updates the saved settings of the
        /// pages and the sheet. It does nothing unless the panel is marked as a page of a virtual
        /// sheet.
        /// </summary>
        internal void DragOutFromVirtualPanel()
        {
            if (!PageOfVirtualSheet)
            {
                return;
            }

            VirtualPanelSheet psheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
            if (psheet != null)
            {
                // DoingAnimation is raised only while pages are removed from the live sheet and is
                // lowered again before the saved settings are edited.
                TallaTorDockingManager.DoingAnimation = true;

                PSettings psettings = null;
                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(psheet.ID, ref psettings);
                if (psettings != null && psettings is VPSSettings)
                {
                    VPSSettings vpsSettings = psettings as VPSSettings;
                    // With exactly two child IDs, removing this page would leave a sheet with a
                    // single page, so the other page is released as well: its parent ID and PVID
                    // become -1 and its ID leaves the sheet's child list.
                    if (vpsSettings.CIDs.Length == 2)
                    {
                        for (int i = 0; i < psheet.PagesCount; i++)
                        {
                            FlexPanel page = psheet.GetPage(i);
                            if (page != this)
                            {
                                page.ParentVirtualSheetID = -1;
                                page.PageOfVirtualSheet = false;
                                if (page.PanelSettings != null)
                                {
                                    page.PanelSettings.PVID = -1;
                                }
                                if (psheet.PanelSettings != null)
                                {
                                    psheet.PanelSettings.RemoveChildPageID(page.ID);
                                }
                            }
                        }
                    }
                }

                // Passing true removes this page from the live sheet; its ID is then also dropped
                // from the sheet's own settings.
                psheet.RemovePage(this, true);
                if (psheet.PanelSettings != null)
                {
                    psheet.PanelSettings.RemoveChildPageID(ID);
                }

                TallaTorDockingManager.DoingAnimation = false;
            }

            PSettings parentSettings = null;
            // A second pass works on the settings found through ParentVirtualSheetID, which still
            // holds the old sheet ID here because it is not reset in this method.
            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentVirtualSheetID, ref parentSettings))
            {
                parentSettings.RemoveChildPageID(ID);
                // Once at most one page ID remains, the sheet's page list is cleared; unless its
                // layout is marked persistent, the sheet ID is also removed from the panel order
                // list, so it is not restored next time.
                if (parentSettings.GetPagesCount() <= 1)
                {
                    parentSettings.RemoveAllChildPageIDs();
                    if (!ResourcesManager.IsObjectLayoutPersistent(ParentVirtualSheetID))
                    {
                        TallaTorDockingManager.MDIParent.Settings.RemovePanelIDFromOrderList(ParentVirtualSheetID);
                    }
                }
            }

            PageOfVirtualSheet = false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Clears all hover and hit state when the pointer leaves, so no caption button stays
        /// highlighted and the next mouse-down starts with no stale hit area.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            DestroyMouseHoverTimer();

            if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
            {
                LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            }

            HitResult = HitTestValues.HTNOWHERE;  /* reset */

            // Only an auto-hide panel that is not closing and is not a tab sheet passes the leave
            // on to its auto-hide bar, which decides whether to slide the panel away.
            if (!Closing && AutoHide && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
            {
                if (AutoHidenBar != null)
                {
                    AutoHidenBar.AutoHidenBar_MouseLeave(this, e);
                }
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// 
        /// </summary>
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                TallaTorDockingManager.DoingAnimation = true;
                TallaTorDockingManager.ResetAllShaderPanels();

                System.Threading.TimerCallback timerDelegate =
                    new System.Threading.TimerCallback(AnimationTimer_Elapsed);
                // Create the timer first, then start it to fire after one interval
                // and every interval after that.
                m_AnimationTimer = new System.Threading.Timer(timerDelegate);
                // Passing the same value as due time and period makes the first tick come after
                // one interval and then repeat at that interval.
                m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
            }
        }

        /// <summary>
        /// Ends the animation at once and places the step at its final value: m_nMaxAnimationSteps
        /// when expanding, 0 when collapsing, so the panel shows fully open or fully closed.
        /// </summary>
        internal void StopAnimation()
        {
            DestroyAnimationTimer();

            // Marking the cycle as executed reopens the gate in AnimationTimer_Elapsed for any
            // later timer.
            m_bAnimationCycleExecuted = true;

            if (Expanding)
            {
                m_nAnimationStep = m_nMaxAnimationSteps;
            }
            else
            {
                m_nAnimationStep = 0;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected void DestroyAnimationTimer()
        {
            if (m_AnimationTimer != null)
            {
                // Change(-1, -1) turns off both the due time and the period before Dispose, so no
                // new ticks are started.
                AnimationTimer.Change(-1, -1);
                AnimationTimer.Dispose();
                m_AnimationTimer = null;
                // NaN marks the auto-hide translation values as unset, so the next animation has
                // to compute them afresh.
                m_dTranslationAutoHide = double.NaN;
                m_dTranslationStartAutoHideAtMDIFrame = double.NaN;

                TallaTorDockingManager.RestoreAllShaderPanels();
                this.Opacity = 1.0;
                TallaTorDockingManager.DoingAnimation = false;

                /// Related to the moving acticity on Full View mode
                if (TallaTorDockingManager.Settings.FullView)
                {
                    // In full view a panel that ends hidden is taken out of its visual parent. If
                    // it is the selected page of a tab sheet with no content of its own, its
                    // content is moved into that sheet so it stays on screen.
                    if (TallaTorUtil.IsPanelHiden(this))
                    {
                        TallaTorUtil.DisConnectFromParent(this);

                        if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                        {
                            FlexPanelTabSheet tab = TallaTorDockingManager.GetParentPanelTabSheet(this);
                            if (tab != null && tab.SelectedTab == this)
                            {
                                if (Content != null && tab.Content == null)
                                {
                                    UIElement element = Content;
                                    TallaTorUtil.DisConnectFromParent((FrameworkElement)Content);

                                    tab.Children.Add(element);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A visible tab page is only disconnected and the method returns; other
                        // visible panels are added back to the MDI parent.
                        if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                        {
                            TallaTorUtil.DisConnectFromParent(this);
                            return;
                        }
                        TallaTorDockingManager.MDIParent.AddChild(this);
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected void AnimationTimer_Elapsed(Object sender)
        {
            if (AnimationTimer == null)
            {
                return;
            }

            if (!m_bAnimationCycleExecuted)
            {
                return;
            }

            // The gate is closed before dispatching; until the flag is set back to true, as
            // StopAnimation does, further ticks are ignored.
            m_bAnimationCycleExecuted = false;

            // The step is sent to the UI thread at Send priority, because the panel's properties
            // may only be changed on the thread that owns it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)(() => { DoAnimation(this); }));
        }

        /// <summary>
        /// Moves the animation one step: up while expanding, down while collapsing. The
        /// AnimationStep property receives each new value.
        /// </summary>
        internal static void DoAnimation(FlexPanel panel)
        {
            if (panel.Expanding)
            {
                panel.AnimationStep += 1;
            }
            else
            {
                panel.AnimationStep -= 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual void DestroyAutoHidenBar()
        {
            if (m_AutoHidenBar != null)
            {
                m_AutoHidenBar.Destroy();
                m_AutoHidenBar = null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        internal virtual void CreateAutoHidenBar()
        {
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
            {
                return;
            }

            if (m_AutoHidenBar != null)
            {
                DestroyAutoHidenBar();
            }

            m_AutoHidenBar = new AutoHidenBar(this);
        }

        /// <summary>
        /// 
        /// </summary>
        internal void Refresh()
        {
            if (Closing || DuringMoving || IsAnimating || IsTranslating
                || IsAnimatingVirtualPage || PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                return;
            }

            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            Rect rect = Bounds;
            if (rect.IsEmpty)
            {
                return;
            }

            // Records which dimensions were automatic (NaN) before they are fixed; a NaN Width
            // with bounds 300 wide is set to 300 for the arrange and then set back to NaN.
            bool bWidthChanged  = double.IsNaN(Width);
            bool bHeightChanged = double.IsNaN(Height);
            InvalidateMeasure();

            Width  = rect.Width;
            Height = rect.Height;
            Arrange(rect);

            if (bWidthChanged)
            {
                Width = double.NaN;
            }
            if (bHeightChanged)
            {
                Height = double.NaN;
            }
        }

        /// <summary>
        /// Places a toolbar in the edge container that matches its dock side. Before the first
        /// layout has finished, toolbars whose saved settings show they are loaded elsewhere are
        /// ignored.
        /// </summary>
        internal void AddToolBar(FlexToolBar bar)
        {
            if (!FirstLayoutDone)
            {
                VTSSettings vtsSettings = null;
                // A saved virtual toolstrip that is already loaded and belongs to another panel ID
                // is left to that panel.
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(bar.ID, ref vtsSettings))
                {
                    if (vtsSettings.Loaded && vtsSettings.PID != this.ID)
                    {
                        return;
                    }
                }
                // With no virtual toolstrip entry, a loaded regular toolbar entry also stops the
                // add.
                if (vtsSettings == null)
                {
                    TSSettings tsSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(bar.ID, ref tsSettings))
                    {
                        if (tsSettings.Loaded)   /// A regular toolbar, not a virtual toolstrip
                        {
                            return;
                        }
                    }
                }
            }

            // LEFT, RIGHT and BOTTOM go to the matching side container; every other value, TOP and
            // NONE included, goes to the caption panel.
            switch (bar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    m_LeftPanel.AddToolBar(bar, false);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_RightPanel.AddToolBar(bar, false);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_BottomPanel.AddToolBar(bar, false);
                    break;
                default:
                    m_CaptionPanel.AddToolBar(bar, false);
                    break;
            }

            // When this is the selected page of a tab sheet, the sheet copies this page's
            // accessories so the new toolbar shows on the sheet.
            if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                FlexPanelTabSheet tab = TallaTorDockingManager.GetParentPanelTabSheet(this);
                if (tab != null)
                {
                    if (tab.SelectedTab == this)
                    {
                        tab.AddAccessoriesFrom(this);
                    }
                }
            }
            UpdateHistoricalVirtualToolStripsID();
            // Only a docked toolbar changes the panel's layout, so only then is Refresh called.
            if (bar.IsDocked())
            {
                Refresh();
            }
        }

        /// <summary>
        /// Inserts a toolbar at a given band and position with -1 as the virtual ID.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, int nBand, int nBandIndex)
        {
            InsertToolBar(toolbar, -1, nBand, nBandIndex);
        }

        /// <summary>
        /// Does the same as AddToolBar, with the same pre-layout filter and routing by dock side,
        /// but places the toolbar at band nBand and index nBandIndex, passes the virtual ID on, and
        /// does not call Refresh.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, long lVirtualID, int nBand, int nBandIndex)
        {
            if (!FirstLayoutDone)
            {
                VTSSettings vtsSettings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtsSettings))
                {
                    if (vtsSettings.Loaded && vtsSettings.PID != this.ID)
                    {
                        return;
                    }
                }
                if (vtsSettings == null)
                {
                    TSSettings tsSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref tsSettings))
                    {
                        if (tsSettings.Loaded)   /// A regular toolbar, not a virtual toolstrip
                        {
                            return;     // Not a VTS from external.
                        }
                    }
                }
            }


            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    m_LeftPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_RightPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_BottomPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                    break;
                default:
                    m_CaptionPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                    break;
            }

            if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                FlexPanelTabSheet tab = TallaTorDockingManager.GetParentPanelTabSheet(this);
                if (tab != null)
                {
                    if (tab.SelectedTab == this)
                    {
                        tab.AddAccessoriesFrom(this);
                    }
                }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        #endregion

        #region 12132014

        /// <summary>
        /// Ends a drag by carrying out the drop that was chosen during the move, then clears all
        /// drag state in the manager and in the panel. The three drop modes are checked in order:
        /// insert into a tab sheet, stack onto a panel, or split into a virtual sheet; with none of
        /// them the panel just leaves any virtual sheet.
        /// </summary>
        internal void FinishMoving()
        {
            if (InsertIntoSheet)
            {
                ParentVirtualSheetID = -1;

                int page = -1;
                {
                    // Insertion happens only when the drop target is a tab sheet and this panel is
                    // a regular panel; the page goes at the index of the tab under the cursor, and
                    // nothing is inserted when that tab is not found (-1).
                    if (m_DragHitPanel != null && m_DragHitPanel is FlexPanelTabSheet)
                    {
                        if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
                        {
                            BaseDockingSiteControl symbolControl = TallaTorDockingManager.GetDockingSymbolControl(
                                FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK);
                            FlexPanelTabSheet tab = m_DragHitPanel as FlexPanelTabSheet;
                            page = tab.GetPageIndex(TallaTorDockingManager.HitPanelTab);
                            if (page != -1)
                            {
                                tab.InsertPage(page, this, true, false, true);
                            }
                        }
                    }
                }

                InsertIntoSheet = false;
                TallaTorDockingManager.HitPanelTab = null;
            }
            else
            {
                if (m_bDragOnStack)
                {
                    ParentVirtualSheetID = -1;

                    if (m_DragHitPanel != null)
                    {
                        // AddPanelTab combines the target and this panel into a tab sheet; the new
                        // page is then selected, focused and brought to the front.
                        FlexPanelTabSheet tab = TallaTorDockingManager.AddPanelTab(m_DragHitPanel, this);
                        if (tab != null)
                        {
                            int nPage = tab.GetPageIndex(ID);
                            tab.SelectedIndex = nPage;
                            TallaTorUtil.SetFocus(tab);
                            TallaTorUtil.BringToFront(tab);
                        }
                    }
                }
                else if (m_bDragOnVirtual)
                {
                    // The docking symbol under the cursor chooses where this panel goes beside the
                    // target in a virtual sheet. If the target is in no sheet, a new sheet is
                    // built around it; any other symbol value inserts nothing.
                    switch (TallaTorDockingManager.DockingID)
                    {
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                            {
                                VirtualPanelSheet psheet = TallaTorDockingManager.GetParentVirtualPanelSheet(m_DragHitPanel);
                                if (psheet == null)
                                {
                                    psheet = new VirtualPanelSheet(m_DragHitPanel, m_DragHitPanel.FlexDock, true);
                                }
                                // LEFT inserts at the target's index, which puts this panel before
                                // it; with the target at page 2, this panel becomes page 2 and the
                                // target moves to 3.
                                int nPage = psheet.GetPageIndex(m_DragHitPanel);
                                // NoAnimate is set during the insert and show and cleared
                                // afterwards, so the split appears at once without a slide.
                                psheet.NoAnimate = true;
                                psheet.InsertPage(nPage, this, true, false, true);
                                psheet.ShowPanel(true);
                                psheet.NoAnimate = false;
                            }
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                            {
                                VirtualPanelSheet psheet = TallaTorDockingManager.GetParentVirtualPanelSheet(m_DragHitPanel);
                                if (psheet == null)
                                {
                                    psheet = new VirtualPanelSheet(m_DragHitPanel, m_DragHitPanel.FlexDock, true);
                                }
                                // RIGHT inserts at the target's index + 1, after it; with the
                                // target at page 2, this panel becomes page 3.
                                int nPage = psheet.GetPageIndex(m_DragHitPanel);
                                psheet.NoAnimate = true;
                                psheet.InsertPage(nPage + 1, this, true, true, true);
                                psheet.ShowPanel(true);
                                psheet.NoAnimate = false;
                            }
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                            {
                                VirtualPanelSheet psheet = TallaTorDockingManager.GetParentVirtualPanelSheet(m_DragHitPanel);
                                if (psheet == null)
                                {
                                    psheet = new VirtualPanelSheet(m_DragHitPanel, m_DragHitPanel.FlexDock, true);
                                }
                                // TOP inserts at the target's index, before it, like LEFT but with
                                // true as the fourth argument.
                                int nPage = psheet.GetPageIndex(m_DragHitPanel);
                                psheet.NoAnimate = true;
                                psheet.InsertPage(nPage, this, true, true, true);
                                psheet.ShowPanel(true);
                                psheet.NoAnimate = false;
                            }
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                            {
                                VirtualPanelSheet psheet = TallaTorDockingManager.GetParentVirtualPanelSheet(m_DragHitPanel);
                                if (psheet == null)
                                {
                                    psheet = new VirtualPanelSheet(m_DragHitPanel, m_DragHitPanel.FlexDock, true);
                                }
                                // BOTTOM inserts at the target's index + 1, after it, like RIGHT.
                                int nPage = psheet.GetPageIndex(m_DragHitPanel);
                                psheet.NoAnimate = true;
                                psheet.InsertPage(nPage + 1, this, true, true, true);
                                psheet.ShowPanel(true);
                                psheet.NoAnimate = false;
                            }
                            break;
                    }
                }
                else
                {
                    ParentVirtualSheetID = -1;
                }
                // All panels on this panel's dock side are laid out again, including when a
                // virtual drop inserted nothing.
                TallaTorDockingManager.LayoutAllPanels(FlexDock);
            }
            UpdateClipRegion();

            /// Finish to move the panel.
            TallaTorDockingManager.HideDockingSymbolControls();
            // Resets the manager's shared drag state so that the next move starts with no docking
            // symbol, alignment, moving flag or forced active control.
            TallaTorDockingManager.DockingID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
            TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.ForcedActiveControl = null;

            DuringMoving = false;
            m_bDragOnStack = false;
            m_bDragOnVirtual = false;
            m_DragHitPanel = null;

            // Event is set only after all drag flags are cleared, so code released by it sees the
            // panel as no longer moving.
            Event.Set();

            // A panel that ends the drop hidden starts its hide animation straight away.
            if (TallaTorUtil.IsPanelHiden(this))
            {
                StartHidePanelAnimation();
            }
        }

        /// <summary>
        /// Sets the drag offset so the cursor sits at the horizontal centre of the undocked width;
        /// with the cursor at x = 250 in a panel 300 wide undocked, XOffset is 100, and YOffset is
        /// 0.
        /// </summary>
        internal void AdjustStartOffset()
        {
            Point pt = Mouse.GetPosition(this);
            XOffset = (int)(pt.X - UndockedWidth / 2);
            YOffset = 0;
        }

        internal void ResetStartOffset()
        {
            XOffset = 0;
            YOffset = 0;
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void ResizingPanel(MouseEventArgs e)
        {
            if (!ResizeMode || AutoHide)
            {
                return;
            }

            // ResizingControl is raised before the unchanged-cursor check, so it stays set while
            // the mouse pauses; FinishResizingPanel clears it.
            TallaTorDockingManager.ResizingControl = true;

            Rect rcBounds           = Bounds;
            Point ptCursorCoord     = TallaTorUtil.GetMousePosAtMDIFrame();

            if (ptCursorCoord == PreCursorPosAtMDIFrame)
            {
                return;
            }

            double x        = 0.0;
            double y        = 0.0;
            double w        = 0.0;
            double h        = 0.0;
            int    bottom;

            switch (HitResult)
            {
                // Dragging the left edge moves x and changes width by the opposite amount. With x
                // 100, width 300 and the cursor from 100 to 150, x becomes 150 and width 250, so
                // the right edge stays at 400.
                case HitTestValues.HTLEFT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        y = LeftButtonDownPanelPosAtMDIFrame.Y;
                        w = LeftButtonDownPanelSize.Width + (LeftButtonDownCursorPosAtMDIFrame.X - ptCursorCoord.X);
                        h = LeftButtonDownPanelSize.Height;

                        // When the width falls below the minimum, x is pulled back by the
                        // shortfall, keeping the right edge fixed; with the cursor at 250 and a
                        // minimum of 200, width 150 becomes 200 and x 250 becomes 200.
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            x -= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth - w;
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }

                        // A docked panel stores the width as its docked and initial docked width;
                        // a floating panel stores it as its undocked width.
                        if (IsDocked())
                        {
                            InitialDockedWidth = DockedWidth
                                = w;
                        }
                        else
                        {
                            UndockedWidth = w;
                        }
                    }
                    break;
                case HitTestValues.HTRIGHT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X;
                        y = LeftButtonDownPanelPosAtMDIFrame.Y;
                        // The right edge only changes the width, so a width below the minimum is
                        // raised to it without moving x.
                        w = LeftButtonDownPanelSize.Width + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        h = LeftButtonDownPanelSize.Height;
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }

                        if (IsDocked())
                        {
                            InitialDockedWidth = DockedWidth
                                = w;
                        }
                        else
                        {
                            UndockedWidth = w;
                        }
                    }
                    break;
                case HitTestValues.HTTOP:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X;
                        y = LeftButtonDownPanelPosAtMDIFrame.Y + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        w = LeftButtonDownPanelSize.Width;
                        // The top edge moves y and changes height by the opposite amount; when
                        // clamped, y is pulled back so the bottom edge stays fixed.
                        h = LeftButtonDownPanelSize.Height - (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            y -= TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight - h;
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }

                        if (IsDocked())
                        {
                            InitialDockedHeight = DockedHeight
                                = h;
                        }
                        else
                        {
                            UndockedHeight = h;
                        }
                    }
                    break;
                case HitTestValues.HTBOTTOM:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X;
                        y = LeftButtonDownPanelPosAtMDIFrame.Y;
                        w = LeftButtonDownPanelSize.Width;
                        // The bottom edge only changes the height, clamped to the minimum without
                        // moving y.
                        h = LeftButtonDownPanelSize.Height + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }

                        if (IsDocked())
                        {
                            InitialDockedHeight = DockedHeight
                                = h;
                        }
                        else
                        {
                            UndockedHeight = h;
                        }
                    }
                    break;
                // The corner cases combine the matching edge rules on both axes and write only the
                // undocked width and height, whether or not the panel is docked.
                case HitTestValues.HTTOPLEFT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        y = LeftButtonDownPanelPosAtMDIFrame.Y + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        w = LeftButtonDownPanelSize.Width + (LeftButtonDownCursorPosAtMDIFrame.X - ptCursorCoord.X);
                        h = LeftButtonDownPanelSize.Height - (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            x -= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth - w;
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }
                        UndockedWidth = w;

                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            y -= TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight - h;
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }
                        UndockedHeight = h;
                    }
                    break;
                case HitTestValues.HTTOPRIGHT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X;
                        y = LeftButtonDownPanelPosAtMDIFrame.Y + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        w = LeftButtonDownPanelSize.Width + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        h = LeftButtonDownPanelSize.Height - (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }
                        UndockedWidth = w;

                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            y -= TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight - h;
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }
                        UndockedHeight = h;
                    }
                    break;
                case HitTestValues.HTBOTTOMLEFT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        y = LeftButtonDownPanelPosAtMDIFrame.Y;
                        w = LeftButtonDownPanelSize.Width + (LeftButtonDownCursorPosAtMDIFrame.X - ptCursorCoord.X);
                        h = LeftButtonDownPanelSize.Height + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            x -= TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth - w;
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }
                        UndockedWidth = w;

                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }
                        UndockedHeight = h;
                    }
                    break;
                case HitTestValues.HTBOTTOMRIGHT:
                    {
                        x = LeftButtonDownPanelPosAtMDIFrame.X;
                        y = LeftButtonDownPanelPosAtMDIFrame.Y;
                        w = LeftButtonDownPanelSize.Width + (ptCursorCoord.X - LeftButtonDownCursorPosAtMDIFrame.X);
                        h = LeftButtonDownPanelSize.Height + (ptCursorCoord.Y - LeftButtonDownCursorPosAtMDIFrame.Y);
                        if (w < TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            w = TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth;
                        }
                        UndockedWidth = w;

                        if (h < TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            h = TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight;
                        }
                        UndockedHeight = h;
                    }
                    break;
            }

            // The bottom edge is fixed before y is clamped, so clamping y changes the height
            // rather than moving the whole panel.
            bottom = (int)(y + h);

            Rect rcMDIClientArea    = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            Rect rcMDIClientAreaIn  = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            // In full view the limits come from the MDI frame bounds without margins, not from the
            // MDI client area.
            if (TallaTorDockingManager.Settings.FullView)
            {
                rcMDIClientArea     = rcMDIClientAreaIn = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }

            // y is kept between the area's top and 18 below its bottom, so the top edge stays
            // reachable; with the top at 0, y = -20 and height 300, the bottom is 280, y becomes 0
            // and height 280.
            y = Math.Max(rcMDIClientArea.Top, y);
            // Resize the panel from invisible to visible
            y = Math.Min(rcMDIClientAreaIn.Bottom - 18, y);

            h = bottom - y;
            SetBoundsAtMDIFrameCoord(new Rect(x, y, w, h));
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual void FinishResizingPanel()
        {
            TallaTorDockingManager.ResizingControl = false;
            this.ReleaseMouseCapture();
            HitResult = HitTestValues.HTNOWHERE;
            if (!IsDocked())
            {
                PanelLocation_UnDockedAtMDIFrame = BoundsAtMDIFrame.TopLeft;
            }
        }

        #endregion

        #endregion
    }
}
