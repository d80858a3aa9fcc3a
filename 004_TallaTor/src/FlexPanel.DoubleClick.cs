/*
 * Handles a docking panel's response to visual-tree changes, caption double-clicks and left-button
 * presses. A double-click on the caption or top edge reads the panel's recorded history (previous
 * tab sheet, virtual sheet, page indexes and dock side) and works out where the panel should go
 * back to. It then starts an animation toward that rectangle. A worker thread waits for the
 * animation, then posts DoubleClickWindow to the MDI parent's dispatcher, which re-inserts the
 * panel, lays out that dock side and signals the panel's Event. Tree-change handlers keep Content
 * in step with the added or removed child and queue a refresh of the frame's border panels.
 */
namespace TallaTor
{
    using TallaTor.MathUtil;
    using TallaTor.SystemManager;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class FlexPanel : Panel
    {
        #region Instance Methods
        /// <summary>
        /// Keeps Content pointing at the child element reported as external, and in design mode
        /// puts the panel's own chrome elements back into Children whenever they have no parent.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null && visualAdded is FrameworkElement)
            {
                FrameworkElement xAddedChild;
                xAddedChild = visualAdded as FrameworkElement;

                // In design mode with a Designer present, an added external child becomes Content
                // only if no Content is set yet. In every other case the newest external child
                // replaces Content.
                if (this.IsExternalChild(xAddedChild) == true)
                {
                    if (DesignMode == true)
                    {
                        if (Designer != null)
                        {
                            if (Content == null)
                            {
                                this.Content = xAddedChild;
                            }
                        }
                        else
                        {
                            this.Content = xAddedChild;
                        }
                    }
                    else
                    {
                        this.Content = xAddedChild;
                    }
                }
            }

            if (visualRemoved != null)
            {
                // Clearing Content when its element leaves the tree stops Content from referring
                // to a detached element.
                if (visualRemoved == this.Content)
                {
                    this.Content = null;
                }
            }

            // Children.Add raises OnVisualChildrenChanged again for each element it adds. The
            // Parent == null checks stop that nested call from adding the same element a second
            // time.
            if (DesignMode == true)
            {
                if (m_Border.Parent == null)
                {
                    this.Children.Add(m_Border);
                }

                if (m_CaptionPanel != null)
                {
                    if (m_CaptionPanel.Parent == null)
                    {
                        this.Children.Add(m_CaptionPanel);
                    }
                }

                if (m_ClientAreaBorder.Parent == null)
                {
                    this.Children.Add(m_ClientAreaBorder);
                }
            }
        }

        /// <summary>
        /// Nothing here runs in design mode. At run time, each parent change clears the
        /// initial-measure flag, the animation step and Expanding, and marks the size as changed so
        /// the next layout recomputes it.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            if (DesignMode == true)
            {
                return;
            }

            TallaTorUtil.SetPassInitialMeasure(this, false);

            m_nAnimationStep = 0;

            this.Expanding = false;
            m_bSizeChanged = true;

            // The rest runs only when the panel had no parent before this change, that is, when it
            // is being attached rather than moved between parents.
            if (oldParent == null)
            {
                // The animate panel is detached from wherever it sits so it can be parented again
                // later for a double-click animation.
                TallaTorUtil.DisConnectFromParent(m_AnimatePanel);

                if (m_ShaderPanel.Parent == null)
                {
                    // The shader panel is updated before it is added to Children, so it enters the
                    // tree already updated.
                    UpdateShaderPanel();
                    this.Children.Add(m_ShaderPanel);
                }

                // The selected ribbon tab's panel and decorator are detached, shown again, and the
                // tab is refreshed. A null menu, tab, panel or decorator just skips that step.
                FlexRibbonMenu xFlexRibbonMenu = this.MainRibbonMenu;

                if (xFlexRibbonMenu != null)
                {
                    FlexRibbonMenuTab xRibbonMenuTab;
                    xRibbonMenuTab = xFlexRibbonMenu.SelectedTab;

                    if (xRibbonMenuTab != null)
                    {
                        if (xRibbonMenuTab.RibbonPanel != null)
                        {
                            TallaTorUtil.DisConnectFromParent(xRibbonMenuTab.RibbonPanel);
                            xRibbonMenuTab.RibbonPanel.Show(false);
                        }

                        if (xRibbonMenuTab.Decorator != null)
                        {
                            TallaTorUtil.DisConnectFromParent(xRibbonMenuTab.Decorator);
                            xRibbonMenuTab.Decorator.Show();
                        }

                        xRibbonMenuTab.Refresh();
                    }
                }

                UpdateBorder();

                if (m_CaptionPanel != null)
                {
                    m_CaptionPanel.UpdatePinButton();
                }

                // Only regular-style panels queue a parent refresh. The worker thread returns at
                // once after posting to the dispatcher, so this handler does not wait for the
                // refresh.
                if (DesignMode == false
                    && this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
                {
                    Thread xThread;
                    xThread = new Thread(UpdateParentThreadProc);
                    xThread.Start();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread started from OnVisualParentChanged. It does no UI work itself
        /// and only posts UpdateParent(this) to the MDI parent's dispatcher.
        /// </summary>
        internal virtual void UpdateParentThreadProc()
        {
            Thread.BeginCriticalRegion();

            // BeginInvoke queues the call without blocking. At Input priority it runs after work
            // already queued at higher priorities such as Loaded and Render, so the panels refresh
            // after pending layout.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                new Action(() =>
                {
                    UpdateParent(this);
                }));

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static entry point used by the dispatcher callback; it forwards to the instance method.
        /// </summary>
        internal static void UpdateParent(FlexPanel panel)
        {
            panel.UpdateParent();
        }

        /// <summary>
        /// Refreshes each of the four edge panels (bottom, caption, left, right) that exists and is
        /// currently in the visual tree. Panels without a parent are skipped.
        /// </summary>
        internal virtual bool UpdateParent()
        {
            if (m_BottomPanel != null)
            {
                if (m_BottomPanel.Parent != null)
                {
                    m_BottomPanel.Refresh();
                }
            }

            if (m_CaptionPanel != null)
            {
                if (m_CaptionPanel.Parent != null)
                {
                    m_CaptionPanel.Refresh();
                }
            }

            if (m_LeftPanel != null)
            {
                if (m_LeftPanel.Parent != null)
                {
                    m_LeftPanel.Refresh();
                }
            }

            if (m_RightPanel != null)
            {
                if (m_RightPanel.Parent != null)
                {
                    m_RightPanel.Refresh();
                }
            }

            // The result is always true; callers cannot use it to detect a failed refresh.
            return true;
        }
        #endregion Instance Methods
    }

    public partial class FlexPanel : Panel
    {
        #region Double Click Methods

        /// <summary>
        /// Restore the panel state which is stored in each panel itself.
        /// </summary>
        /// <param name="e">MouseButtonEventArgs</param>
        /// <returns>true if start to expand the panel, else return false</returns>
        internal bool OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            long lPreviousParentVirtualSheetID;
            int nPreviousVirtualPageIndex;
            int nPreviousSheetPageIndex;

            // A double-click that arrives while any animation or translation is running is ignored
            // and reports false, so two restores cannot overlap.
            if (this.IsAnimating == true
                || this.IsAnimatingVirtualPage == true
                || this.IsTranslating == true)
            {
                return false;
            }

            // The mouse position is taken in MDI frame coordinates because the hit tests and
            // bounds below all use that space.
            Point xMousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            // Toolbar hits are checked in a fixed order: bottom, caption, left, right. The first
            // edge panel that is parented and whose toolbar is under the cursor handles the
            // double-click, and the method returns true without restoring anything.
            if (this.BottomPanel != null && this.BottomPanel.Parent != null && this.BottomPanel.HitTestToolBar(xMousePos) == true)
            {
                this.BottomPanel.OnMouseDoubleClick(e);

                return true;
            }

            if (this.CaptionPanel != null && this.CaptionPanel.Parent != null && this.CaptionPanel.HitTestToolBar(xMousePos) == true)
            {
                this.CaptionPanel.OnMouseDoubleClick(e);

                return true;
            }

            if (this.LeftPanel != null && this.LeftPanel.Parent != null && this.LeftPanel.HitTestToolBar(xMousePos) == true)
            {
                this.LeftPanel.OnMouseDoubleClick(e);

                return true;
            }

            if (this.RightPanel != null && this.RightPanel.Parent != null && this.RightPanel.HitTestToolBar(xMousePos) == true)
            {
                this.RightPanel.OnMouseDoubleClick(e);

                return true;
            }

            // A docked panel gets -1 for the previous virtual sheet, so only a floating panel can
            // return to a virtual sheet. The tab sheet ID and both page indexes come from the
            // docking manager's history for this panel.
            lPreviousParentVirtualSheetID = this.IsDocked() == true ? -1 : TallaTorDockingManager.GetHistoricalVirtualParentID(this);
            long lPreviousParentTabSheetID2 = TallaTorDockingManager.GetHistoricalPanelSheetParentID(this);
            nPreviousVirtualPageIndex = TallaTorDockingManager.GetPreviousVirtualPageIndex(this);
            nPreviousSheetPageIndex = TallaTorDockingManager.GetPreviousPanelSheetPageIndex(this);
            // With no recorded dock side, no previous tab sheet and no previous virtual sheet,
            // there is nowhere to return to, so the method reports false.
            if (m_nPreviousFlexDock == FLEX_DOCKING_ALIGN.UNDEFINED
                && lPreviousParentTabSheetID2 == -1 && lPreviousParentVirtualSheetID == -1)
            {
                return false;
            }

            // Only a double-click on the caption or the top edge restores the panel; any other hit
            // area returns false.
            if (this.HitResult != HitTestValues.HTCAPTION
                && this.HitResult != HitTestValues.HTTOP)
            {
                return false;
            }

            this.StopAllButtonAnimation();

            // ToArray copies the historical dock order now, before the FlexDock and
            // InsertIntoListBasedonLastRunOrder calls below change the panel's state. The
            // animation and the worker thread both use this snapshot.
            long[] lsHistDockedPanelOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs.ToArray();
            // Records whether the panel was floating before the restore; the translation offsets
            // below depend on it.
            bool bOriginalFloating = this.IsDocked() == false;

            FrameworkElement xParent = this.Parent as FrameworkElement;

            // The start rectangle of the animation is the panel's current place in the frame.
            Rect xOriginalAnimationBoundsAtMDIFrame = this.BoundsAtMDIFrame;
            // A zero-sized rect is not Rect.Empty in WPF, so if no branch sets a destination this
            // value does not trigger the IsEmpty path below.
            Rect xDestBoundsAtMDIFrame = new Rect(0, 0, 0, 0);

            bool bPageOfVirtualSheet = false;
            List<FlexPanel> xActualVirtualPanels = null;

            // When the panel is a page of a virtual sheet and the frame is in full view, every
            // sibling page that is not auto-hidden is collected. Each saves its start state and
            // gets the end bounds the sheet computes for it, so the siblings can animate together
            // with this panel.
            if (this.PageOfVirtualSheet == true)
            {
                bPageOfVirtualSheet = true;
                xActualVirtualPanels = new List<FlexPanel>();

                if (TallaTorDockingManager.Settings.FullView == true)
                {
                    VirtualPanelSheet xVirtualPanelSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);

                    if (xVirtualPanelSheet != null)
                    {
                        for (int i = 0, nCount = xVirtualPanelSheet.PagesCount; i < nCount; i++)
                        {
                            FlexPanel xChildPanel = xVirtualPanelSheet.GetPage(i);

                            if (xChildPanel != this && xChildPanel.AutoHide == false)
                            {
                                xActualVirtualPanels.Add(xChildPanel);
                                xChildPanel.SaveStartVirtualPageInfo();

                                xChildPanel.EndVirtualPageBoundsAtMDIFrame = xVirtualPanelSheet.GetChildPanelBoundsAtMDIFrame(xChildPanel, this, this);
                            }
                        }
                    }
                }

                // The panel leaves its virtual sheet only after the siblings' end bounds are taken
                // from the sheet.
                this.DragOutFromVirtualPanel();
            }

            bool bGotDestBounds = false;

            FlexPanel xDestParent = null;
            // The tab sheet route applies only to panels that are not tab sheets themselves and
            // that have a recorded tab sheet.
            if (this.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET
                && lPreviousParentTabSheetID2 != -1)
            {
                FlexPanelTabSheet xPanelTabSheet;

                xPanelTabSheet = TallaTorDockingManager.GetPanelByID(lPreviousParentTabSheetID2) as FlexPanelTabSheet;

                if (xPanelTabSheet != null)
                {
                    xDestParent = xPanelTabSheet;
                }
                else
                {
                    FlexPanel xFlexPanel;
                    // If the old tab sheet no longer exists, a panel that shared it is used as the
                    // target instead. The sheet page index is recomputed against that partner,
                    // because DoubleClickWindow rebuilds the sheet around it.
                    xFlexPanel = TallaTorDockingManager.GetPanelByPreviousParentTabSheetID(lPreviousParentTabSheetID2, this);

                    if (xFlexPanel != null)
                    {
                        nPreviousSheetPageIndex = TallaTorDockingManager.GetComparedPreviousPanelSheetPageIndex(this, xFlexPanel);

                        xDestParent = xFlexPanel;
                    }
                }

                // Neither the sheet nor a partner was found. Setting the ID to -1 makes
                // DoubleClickWindow and the animation branches skip the tab sheet route as well.
                if (xDestParent == null)
                {
                    lPreviousParentTabSheetID2 = -1;
                }
                else
                {
                    bool bIsPanelHiden;
                    bIsPanelHiden = TallaTorUtil.IsPanelHiden(xDestParent);

                    // A hidden target gives final animated bounds for its dock side. A visible,
                    // non-auto-hidden target gives its own bounds, so the panel animates onto the
                    // sheet.
                    if (bIsPanelHiden == true)
                    {
                        xDestBoundsAtMDIFrame = TallaTorUtil.GetFinalAnimatedBoundsAtMDIFrame(xDestParent.Dock,
                                                                                               this);
                    }
                    else
                    {
                        if (xDestParent.AutoHide == false)
                        {
                            xDestBoundsAtMDIFrame = xDestParent.BoundsAtMDIFrame;

                            bGotDestBounds = true;
                        }
                        else
                        {
                            // For an auto-hidden target, the destination is a tab-item-sized
                            // rectangle just inside the frame edge on the target's side. For
                            // example, with an item size of 100 by 24 and a bottom panel whose top
                            // is 600, the BOTTOM case gives a rect at y 576, 100 wide and 24 high.
                            switch (xDestParent.Dock)
                            {
                                case FLEX_DOCKING_ALIGN.TOP:
                                    {
                                        Rect xTopPanelBounds = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame;
                                        xDestBoundsAtMDIFrame = new Rect(xTopPanelBounds.Left, xTopPanelBounds.Bottom, SystemManager.FlexParameters.AutoHidenTabItemSize.Width, SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                                    }
                                    break;
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    {
                                        Rect xBottomPanelBounds;
                                        xBottomPanelBounds = TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame;

                                        xDestBoundsAtMDIFrame = new Rect(xBottomPanelBounds.Left, xBottomPanelBounds.Top - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                                             SystemManager.FlexParameters.AutoHidenTabItemSize.Width, SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                                    }
                                    break;
                                // On the left and right edges the item size is turned on its side:
                                // width takes AutoHidenTabItemSize.Height and height takes its
                                // Width, so a 100-by-24 item becomes 24 wide and 100 high.
                                case FLEX_DOCKING_ALIGN.LEFT:
                                    {
                                        Rect xLeftPanelBounds;
                                        xLeftPanelBounds = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame;

                                        xDestBoundsAtMDIFrame = new Rect(xLeftPanelBounds.Right, xLeftPanelBounds.Top, SystemManager.FlexParameters.AutoHidenTabItemSize.Height, SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                                    }
                                    break;
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        Rect xRightPanelBounds;
                                        xRightPanelBounds = TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame;

                                        xDestBoundsAtMDIFrame = new Rect(xRightPanelBounds.Left - SystemManager.FlexParameters.AutoHidenTabItemSize.Height, xRightPanelBounds.Top, SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                                             SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                                    }
                                    break;
                            }
                        }
                    }

                    // Every found target counts as having a destination here, even when the switch
                    // matched no dock side and the rect stays zero-sized.
                    bGotDestBounds = true;
                }
            }

            // The virtual sheet route runs only when no tab sheet target was found and the
            // recorded virtual sheet differs from the one the panel is in now.
            if (bGotDestBounds == false 
                && lPreviousParentVirtualSheetID != -1
                && lPreviousParentVirtualSheetID != this.ParentVirtualSheetID)//for panel in virtual sheet, when the sheet is dropped, maybe need re-translate the panel.
            {
                VirtualPanelSheet xParentVirtualPanelSheet;
                xParentVirtualPanelSheet = TallaTorDockingManager.GetPanelByID(lPreviousParentVirtualSheetID) as VirtualPanelSheet;

                if (xParentVirtualPanelSheet != null)
                {
                    bool bIsPanelHiden;
                    bIsPanelHiden = TallaTorUtil.IsPanelHiden(xParentVirtualPanelSheet);

                    // A hidden sheet gives final animated bounds for its side. Otherwise the sheet
                    // computes this panel's child bounds at the previous virtual page index.
                    if (bIsPanelHiden == true)
                    {
                        xDestBoundsAtMDIFrame = TallaTorUtil.GetFinalAnimatedBoundsAtMDIFrame(xParentVirtualPanelSheet.Dock,
                                                                                               this);
                    }
                    else
                    {
                        xDestBoundsAtMDIFrame = xParentVirtualPanelSheet.GetChildPanelBoundsAtMDIFrame(this, this, this, TallaTorDockingManager.GetPreviousVirtualPageIndex(this));
                    }

                    bGotDestBounds = true;
                }
                else
                {
                    // When the sheet is gone, a panel that shared it is looked up. If none exists,
                    // the ID becomes -1 so later steps fall back to plain docking or floating.
                    xDestParent = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(lPreviousParentVirtualSheetID, this);

                    if (xDestParent == null)
                    {
                        lPreviousParentVirtualSheetID = -1;
                    }
                    else
                    {
                        // The virtual page index is recomputed relative to the partner, since the
                        // sheet is rebuilt with the partner already in it.
                        nPreviousVirtualPageIndex = TallaTorDockingManager.GetComparedPreviousVirtualPageIndex(this, xDestParent);

                        bool bIsPanelHiden;
                        bIsPanelHiden = TallaTorUtil.IsPanelHiden(xDestParent);

                        if (bIsPanelHiden == true)
                        {
                            xDestBoundsAtMDIFrame = TallaTorUtil.GetFinalAnimatedBoundsAtMDIFrame(xDestParent.Dock,
                                                                                                   this);
                            bGotDestBounds = true;
                        }
                        else if (xDestParent.AutoHide == true)
                        {
                            this.FlexDock = PreviousFlexDock;
                            InsertIntoListBasedonLastRunOrder(lsHistDockedPanelOrderByIDs, true);

                            xDestBoundsAtMDIFrame = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, true);
                            bGotDestBounds = true;
                        }
                        else
                        {
                            // A visible partner's area is divided between it and this panel. A
                            // dock side other than the four cases leaves bGotDestBounds false,
                            // which sends control to the fallback below.
                            switch (xDestParent.Dock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    {
                                        double dRatio;
                                        // The ratio shrinks both docked heights when together they
                                        // exceed the partner's current height, and is capped at 1.
                                        // Example: a height of 300 with docked heights 400 and 200
                                        // gives 0.5. If this panel was later in the page order,
                                        // its rect starts 200 below the partner's top and is 100
                                        // high. Otherwise it takes the top 100.
                                        dRatio = xDestParent.Height / (xDestParent.DockedHeight + this.DockedHeight);
                                        dRatio = Math.Min(1, dRatio);

                                        if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) > TallaTorDockingManager.GetHistoricalVirtualPageIndex(xDestParent))
                                        {
                                            xDestBoundsAtMDIFrame = new Rect(xDestParent.BoundsAtMDIFrame.Left, xDestParent.BoundsAtMDIFrame.Top + xDestParent.DockedHeight * dRatio, xDestParent.BoundsAtMDIFrame.Width, xDestParent.Height - xDestParent.DockedHeight * dRatio);
                                        }
                                        else
                                        {
                                            xDestBoundsAtMDIFrame = new Rect(xDestParent.BoundsAtMDIFrame.Left, xDestParent.BoundsAtMDIFrame.Top, xDestParent.BoundsAtMDIFrame.Width, this.DockedHeight * dRatio);
                                        }

                                        bGotDestBounds = true;
                                    }
                                    break;
                                case FLEX_DOCKING_ALIGN.TOP:
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    {
                                        double dRatio;
                                        // Same split as the vertical case, along the width: the
                                        // partner keeps DockedWidth times the ratio, and this
                                        // panel takes either the remaining right part or a left
                                        // part of its own DockedWidth times the ratio.
                                        dRatio = xDestParent.Width / (xDestParent.DockedWidth + this.DockedWidth);
                                        dRatio = Math.Min(1, dRatio);

                                        if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) > TallaTorDockingManager.GetHistoricalVirtualPageIndex(xDestParent))
                                        {
                                            xDestBoundsAtMDIFrame = new Rect(xDestParent.BoundsAtMDIFrame.Left + xDestParent.DockedWidth * dRatio, xDestParent.BoundsAtMDIFrame.Top, xDestParent.Width - xDestParent.DockedWidth * dRatio, xDestParent.BoundsAtMDIFrame.Height);
                                        }
                                        else
                                        {
                                            xDestBoundsAtMDIFrame = new Rect(xDestParent.BoundsAtMDIFrame.Left, xDestParent.BoundsAtMDIFrame.Top, this.DockedWidth * dRatio, xDestParent.BoundsAtMDIFrame.Height);
                                        }

                                        bGotDestBounds = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // Fallback when no sheet target was found. An UNDEFINED previous dock restores the
            // floating location and undocked size. Otherwise the panel is docked again on its
            // previous side at its historical place in the order.
            if (bGotDestBounds == false)
            {
                if (PreviousFlexDock == FLEX_DOCKING_ALIGN.UNDEFINED)
                {
                    this.FlexDock = PreviousFlexDock;

                    xDestBoundsAtMDIFrame = new Rect(this.PanelLocation_UnDockedAtMDIFrame, new Size(this.UndockedWidth, this.UndockedHeight));
                }
                else
                {
                    this.FlexDock = PreviousFlexDock;
                    InsertIntoListBasedonLastRunOrder(lsHistDockedPanelOrderByIDs, true);

                    xDestBoundsAtMDIFrame = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, true);
                }
            }

            // Rect.Empty here means none of the paths produced a usable rectangle. The panel is
            // then restored at once without animation, and false is returned because no animation
            // is running.
            if (xDestBoundsAtMDIFrame.IsEmpty == true)
            {
                DoubleClickWindow(lPreviousParentVirtualSheetID, lPreviousParentTabSheetID2, nPreviousVirtualPageIndex,
                                  nPreviousSheetPageIndex, lsHistDockedPanelOrderByIDs);

                return false;
            }

            // The animation runs only when there is an animate panel and the MDI parent's source
            // is initialized. Without them the worker thread below still performs the restore.
            if (m_AnimatePanel != null && TallaTorDockingManager.MDIParent.SourceInitialized == true)
            {
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }


                // The real panel is hidden while the animate panel draws the move, so only one
                // copy is visible.
                this.MakeInvisible();

                if (TallaTorDockingManager.Settings.FullView == true)
                {
                    this.UpdateParentFloatingPanel(xParent);

                   // Tab sheet targets and former virtual sheet pages animate without the
                   // after-panel ID list. For a virtual sheet page, the siblings collected earlier
                   // become the related panels that animate with it.
                   if (bGotDestBounds == true
                        && lPreviousParentTabSheetID2 != -1)
                    {
                        m_AnimatePanel.Animated(null, null, xOriginalAnimationBoundsAtMDIFrame, xDestBoundsAtMDIFrame, true);
                        m_AnimatePanel.FlexDock = this.IsDocked() == true ? this.FlexDock : this.PreviousFlexDock;
                    }
                   else if (bPageOfVirtualSheet == true)
                   {
                       m_lsRelatedPanels.Clear();
                       m_lsRelatedPanels.AddRange(xActualVirtualPanels);

                       m_AnimatePanel.Animated(null, null, xOriginalAnimationBoundsAtMDIFrame, xDestBoundsAtMDIFrame, true);
                       m_AnimatePanel.FlexDock = this.IsDocked() == true ? this.FlexDock : this.PreviousFlexDock;
                   }
                    else if (lPreviousParentVirtualSheetID != -1)
                    {
                        VirtualPanelSheet xRelatedVirtualPanelSheet;
                        xRelatedVirtualPanelSheet = TallaTorDockingManager.GetPanelByID(lPreviousParentVirtualSheetID) as VirtualPanelSheet;

                        if (xRelatedVirtualPanelSheet != null)
                        {
                            for (int i = 0, nCount = xRelatedVirtualPanelSheet.PagesCount; i < nCount; i++)
                            {
                                FlexPanel xChildPanel = xRelatedVirtualPanelSheet.GetPage(i);

                                if (xChildPanel != this && xChildPanel.AutoHide == false)
                                {
                                    m_lsRelatedPanels.Add(xChildPanel);
                                    xChildPanel.SaveStartVirtualPageInfo();

                                    xChildPanel.EndVirtualPageBoundsAtMDIFrame = xRelatedVirtualPanelSheet.GetChildPanelBoundsAtMDIFrame(xChildPanel, this, this, TallaTorDockingManager.GetPreviousVirtualPageIndex(this));
                                }
                            }
                        }
                        else
                        {
                            FlexPanel xFlexPanel;
                            xFlexPanel = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(lPreviousParentVirtualSheetID, this);

                            if (xFlexPanel != null && xFlexPanel.AutoHide == false && TallaTorUtil.IsPanelHiden(xFlexPanel) == false)
                            {
                                m_lsRelatedPanels.Add(xFlexPanel);
                                xFlexPanel.SaveStartVirtualPageInfo();

                                Rect xRect = Rect.Empty;
                                switch (xFlexPanel.Dock)
                                {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        {
                                            double dRatio;
                                            dRatio = xFlexPanel.Height / (xFlexPanel.DockedHeight + this.DockedHeight);
                                            dRatio = Math.Min(1, dRatio);

                                            // The partner gives up this panel's share,
                                            // DockedHeight times the ratio. If this panel came
                                            // first in the historical order, the partner's top
                                            // moves down by that share; otherwise the partner
                                            // keeps its top and loses the share at the bottom.
                                            if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) < TallaTorDockingManager.GetHistoricalVirtualPageIndex(xFlexPanel))
                                            {
                                                xRect = new Rect(xFlexPanel.BoundsAtMDIFrame.Left, xFlexPanel.BoundsAtMDIFrame.Top + this.DockedHeight * dRatio,
                                                    xFlexPanel.BoundsAtMDIFrame.Width, xFlexPanel.Height - this.DockedHeight * dRatio);
                                            }
                                            else
                                            {
                                                xRect = new Rect(xFlexPanel.BoundsAtMDIFrame.Left, xFlexPanel.BoundsAtMDIFrame.Top,
                                                    xFlexPanel.BoundsAtMDIFrame.Width, xFlexPanel.Height - this.DockedHeight * dRatio);
                                            }
                                        }
                                        break;
                                    case FLEX_DOCKING_ALIGN.TOP:
                                    case FLEX_DOCKING_ALIGN.BOTTOM:
                                        {
                                            double dRatio;
                                            dRatio = xFlexPanel.Width / (xFlexPanel.DockedWidth + this.DockedWidth);
                                            dRatio = Math.Min(1, dRatio);

                                            if (TallaTorDockingManager.GetHistoricalVirtualPageIndex(this) < TallaTorDockingManager.GetHistoricalVirtualPageIndex(xFlexPanel))
                                            {
                                                xRect = new Rect(xFlexPanel.BoundsAtMDIFrame.Left + this.DockedWidth * dRatio, xFlexPanel.BoundsAtMDIFrame.Top,
                                                    xFlexPanel.Width - this.DockedWidth * dRatio, xFlexPanel.BoundsAtMDIFrame.Height);
                                            }
                                            else
                                            {
                                                xRect = new Rect(xFlexPanel.BoundsAtMDIFrame.Left, xFlexPanel.BoundsAtMDIFrame.Top,
                                                    xFlexPanel.Width - this.DockedWidth * dRatio, xFlexPanel.BoundsAtMDIFrame.Height);
                                            }
                                        }
                                        break;
                                }

                                xFlexPanel.EndVirtualPageBoundsAtMDIFrame = xRect;
                            }
                        }

                        // The IDs of panels placed right after this one on the animated dock side
                        // are read from the snapshot.
                        List<long> lsObjeIDsPositionedAfter = TallaTorUtil.GetAllIDsRightAfter(this.ID, m_AnimatePanel.FlexDock,
                                                                                                 lsHistDockedPanelOrderByIDs);

                        // With no related panels, the panels behind this one are moved instead.
                        // They are passed to the animation and shifted by the panel's extent along
                        // the dock axis: the width for left or right, the height otherwise.
                        m_AnimatePanel.Animated(m_lsRelatedPanels.Count == 0 ? lsObjeIDsPositionedAfter : null, null, xOriginalAnimationBoundsAtMDIFrame,
                                                xDestBoundsAtMDIFrame, true);
                        m_AnimatePanel.FlexDock = this.IsDocked() == true ? this.FlexDock : this.PreviousFlexDock;

                        if (m_lsRelatedPanels.Count == 0)
                        {
                            double dOffset = double.NaN;
                            switch (m_AnimatePanel.FlexDock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    // Example: a floating panel returning to a left dock with a
                                    // destination 250 wide shifts the panels behind it by 250. A
                                    // panel that was already docked uses its original width.
                                    dOffset = bOriginalFloating == true ? xDestBoundsAtMDIFrame.Width : xOriginalAnimationBoundsAtMDIFrame.Width;
                                    break;

                                default:
                                    dOffset = bOriginalFloating == true ? xDestBoundsAtMDIFrame.Height : xOriginalAnimationBoundsAtMDIFrame.Height;
                                    break;
                            }

                            TranslateBehindPanels(lsObjeIDsPositionedAfter, dOffset,
                                                  bOriginalFloating);
                        }
                    }
                    else
                    {
                        // FlexDock is set before the ID lookup here, because GetAllIDsRightAfter
                        // reads it from the animate panel.
                        m_AnimatePanel.FlexDock = this.IsDocked() == true ? this.FlexDock : this.PreviousFlexDock;

                        List<long> lsObjeIDsPositionedAfter = TallaTorUtil.GetAllIDsRightAfter(ID, m_AnimatePanel.FlexDock,
                                                                                                 lsHistDockedPanelOrderByIDs);
                        m_AnimatePanel.Animated(lsObjeIDsPositionedAfter, null, xOriginalAnimationBoundsAtMDIFrame, xDestBoundsAtMDIFrame, true);

                        // The panels behind are translated only when the destination came from the
                        // plain docking fallback. A sheet target fits inside space that is already
                        // laid out.
                        if (bGotDestBounds == false)
                        {
                            double dOffset = double.NaN;
                            switch (m_AnimatePanel.FlexDock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    dOffset = bOriginalFloating == true ? xDestBoundsAtMDIFrame.Width : xOriginalAnimationBoundsAtMDIFrame.Width;
                                    break;

                                default:
                                    dOffset = bOriginalFloating == true ? xDestBoundsAtMDIFrame.Height : xOriginalAnimationBoundsAtMDIFrame.Height;
                                    break;
                            }

                            TranslateBehindPanels(lsObjeIDsPositionedAfter, dOffset,
                                                  bOriginalFloating);
                        }
                    }
                }
                else
                {
                    // Outside full view the animate panel moves alone from the start to the
                    // destination rectangle.
                    m_AnimatePanel.Animated(null, null, xOriginalAnimationBoundsAtMDIFrame, xDestBoundsAtMDIFrame, true);
                }
            }

            // The panel's Event stays unsignalled from here until DoubleClickWindow finishes,
            // which marks the restore as pending.
            Event.Reset();

            // The thread is recorded in m_lsThreads before it starts. The thread removes itself
            // under m_LockRemoveThread once its wait is over.
            Thread xThread = new Thread(this.DoubleClickThreadProc);
            m_lsThreads.Add(xThread);

            // PanelInfo carries the history values, possibly updated above, and the order snapshot
            // to the worker thread, so the restore uses exactly what the animation was computed
            // from.
            PanelInfo xPanelInfo = new PanelInfo();
            xPanelInfo.PreviousParentVirtualSheetID = lPreviousParentVirtualSheetID;
            xPanelInfo.PreviousParentTabSheetID = lPreviousParentTabSheetID2;
            xPanelInfo.PreviousVirtualPageIndex = nPreviousVirtualPageIndex;
            xPanelInfo.PreviousSheetPageIndex = nPreviousSheetPageIndex;
            xPanelInfo.HistDockedObjectOrderByIDs = lsHistDockedPanelOrderByIDs;

            xThread.Start(xPanelInfo);

            return true;
        }
        #endregion Double Click Methods
    }

    public partial class FlexPanel : Panel
    {
        #region Double Click Thread
        /// <summary>
        /// Worker-thread body for a double-click. It waits for the animate panel, removes itself
        /// from the tracked threads, and posts the actual re-insertion to the UI dispatcher.
        /// </summary>
        internal void DoubleClickThreadProc(object data)
        {
            PanelInfo xPanelInfo;
            xPanelInfo = data as PanelInfo;

            long lPreviousParentVirtualSheetID = xPanelInfo.PreviousParentVirtualSheetID;
            long lPreviousParentTabSheetID = xPanelInfo.PreviousParentTabSheetID;
            int nPreviousVirtualPageIndex = xPanelInfo.PreviousVirtualPageIndex;
            int nPreviousSheetPageIndex = xPanelInfo.PreviousSheetPageIndex;
            long[] lsHistDockedPanelOrderByIDs = xPanelInfo.HistDockedObjectOrderByIDs;

            Thread.BeginCriticalRegion();

            // m_AnimatePanel is read once into a local, so the null check and the wait use the
            // same instance. The thread blocks until that panel's Event is signalled.
            var animatePanel = m_AnimatePanel;
            if (animatePanel != null)
                WaitHandle.WaitAll(new ManualResetEvent[] { animatePanel.Event });

            Thread xThread = Thread.CurrentThread;

            // The lock on m_LockRemoveThread guards m_lsThreads while the thread removes itself.
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(xThread) == true)
                {
                    m_lsThreads.Remove(xThread);
                }
            }

            // DoubleClickWindow changes the visual tree, so it is posted to the MDI parent's
            // dispatcher at Input priority instead of running on this thread.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                               new Action(() =>
                               {
                                   DoubleClickWindow(this, lPreviousParentVirtualSheetID, lPreviousParentTabSheetID, nPreviousVirtualPageIndex, nPreviousSheetPageIndex, lsHistDockedPanelOrderByIDs);
                               }));

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static form of DoubleClickWindow, passed to the dispatcher with the panel as an
        /// argument.
        /// </summary>
        internal static void DoubleClickWindow(FlexPanel panel, long lPreviousParentVirtualSheetID,
                long PreviousParentTabSheetID, int nPreviousVirtualPageIndex, int nPreviousSheetPageIndex,
                long[] lsHistDockedPanelOrderByIDs)
        {
            panel.DoubleClickWindow(lPreviousParentVirtualSheetID, PreviousParentTabSheetID,
                nPreviousVirtualPageIndex, nPreviousSheetPageIndex, lsHistDockedPanelOrderByIDs);
        }

        /// <summary>
        /// Places the panel back into its recorded container, trying the tab sheet first, then the
        /// virtual sheet, then plain docking or floating. It then finishes the mouse interaction,
        /// lays out the panels and signals Event. It runs both after an animation and directly when
        /// no destination was found.
        /// </summary>
        internal void DoubleClickWindow(long lPreviousParentVirtualSheetID, long lPreviousParentTabSheetID,
                     int nPreviousVirtualPageIndex, int nPreviousSheetPageIndex, long[] lsHistDockedPanelOrderByIDs)
        {
            bool bAddFinished = false;

            // NoAnimate is set only around the sheet changes below, so the insertion itself does
            // not start another animation.
            if (this.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET
                && lPreviousParentTabSheetID != -1)
            {
                FlexPanelTabSheet xPanelTabSheet;

                xPanelTabSheet = TallaTorDockingManager.GetPanelByID(lPreviousParentTabSheetID) as FlexPanelTabSheet;

                if (xPanelTabSheet != null)
                {
                    xPanelTabSheet.NoAnimate = true;
                    xPanelTabSheet.InsertPage(nPreviousSheetPageIndex, this,
                                              true, false, true);
                    xPanelTabSheet.NoAnimate = false;

                    bAddFinished = true;
                }
                else
                {
                    FlexPanel xFlexPanel;
                    xFlexPanel = TallaTorDockingManager.GetPanelByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);

                    if (xFlexPanel != null)
                    {
                        // The old tab sheet is rebuilt under its previous ID. Its saved settings
                        // are loaded, the partner is added as the first page, settings are saved,
                        // and then this panel is inserted at its previous page index and the sheet
                        // is shown.
                        xPanelTabSheet = new FlexPanelTabSheet();
                        xPanelTabSheet.ID = lPreviousParentTabSheetID;
                        xPanelTabSheet.LoadSettings(true);

                        xPanelTabSheet.NoAnimate = true;

                        xPanelTabSheet.AddPage(xFlexPanel, true, true, true);

                        xPanelTabSheet.SaveSettings(true);

                        xPanelTabSheet.InsertPage(nPreviousSheetPageIndex, this, true, false, true);

                        xPanelTabSheet.ShowPanel(true);

                        xPanelTabSheet.NoAnimate = false;

                        bAddFinished = true;
                    }
                }
            }

            // The virtual sheet is tried only when no tab sheet took the panel.
            if (bAddFinished == false)
            {
                if (lPreviousParentVirtualSheetID != -1)
                {
                    VirtualPanelSheet xPanelSheet;
                    xPanelSheet = TallaTorDockingManager.GetPanelByID(lPreviousParentVirtualSheetID) as VirtualPanelSheet;

                    if (xPanelSheet != null)
                    {
                        xPanelSheet.NoAnimate = true;
                        xPanelSheet.InsertPage(nPreviousVirtualPageIndex, this, true, false, true);
                        xPanelSheet.NoAnimate = false;

                        bAddFinished = true;
                    }
                    else
                    {
                        FlexPanel xFlexPanel;

                        xFlexPanel = TallaTorDockingManager.GetPanelByPreviousParentVirtualSheetID(lPreviousParentVirtualSheetID, this);

                        // The sheet is rebuilt around the partner only if the partner is docked on
                        // the side this panel last used. A sheet still known under the ID is
                        // reused; otherwise a new one is created on the partner's side.
                        if (xFlexPanel != null
                            && xFlexPanel.IsDocked() == true
                            && xFlexPanel.FlexDock == this.PreviousFlexDock)
                        {
                            xPanelSheet = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lPreviousParentVirtualSheetID) as VirtualPanelSheet;

                            if (xPanelSheet == null)
                            {
                                xPanelSheet = new VirtualPanelSheet(xFlexPanel.FlexDock);
                            }
                            xPanelSheet.ID = lPreviousParentVirtualSheetID;

                            xPanelSheet.NoAnimate = true;

                            // The partner is added before this panel is inserted, so the previous
                            // page index is counted against a sheet that already holds the
                            // partner.
                            xPanelSheet.AddPage(xFlexPanel, true, true, true);

                            xPanelSheet.InsertPage(nPreviousVirtualPageIndex, this, true, false, true);
                            xPanelSheet.ShowPanel(true);

                            xPanelSheet.NoAnimate = false;

                            bAddFinished = true;
                        }
                    }
                }
                else
                {
                    // Without a recorded virtual sheet, the panel is marked as belonging to none.
                    this.ParentVirtualSheetID = -1;
                }
            }

            // When no container took the panel, a floating panel gets its stored undocked location
            // and size, and a docked one is placed at its historical position in the dock order.
            if (bAddFinished == false)
            {
                if (this.IsDocked() == false)
                {
                    this.SetBoundsAtMDIFrameCoord(new Rect(this.PanelLocation_UnDockedAtMDIFrame.X,
                                                                 this.PanelLocation_UnDockedAtMDIFrame.Y,
                                                                 this.UndockedWidth, this.UndockedHeight));
                }
                else
                {
                    this.InsertIntoListBasedonLastRunOrder(lsHistDockedPanelOrderByIDs, true);
                }
            }

            // Mouse capture and the moving flag are cleared here, whichever route placed the
            // panel.
            this.ReleaseMouseCapture();
            this.DuringMoving = false;

            // A hidden panel starts its hide animation. Otherwise every panel on its dock side, or
            // on its previous side if it is floating, is laid out again and the clip region is
            // updated.
            if (TallaTorUtil.IsPanelHiden(this) == true)
            {
                this.StartHidePanelAnimation();
            }
            else
            {
                TallaTorDockingManager.LayoutAllPanels(this.FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED
                    ? this.FlexDock : this.PreviousFlexDock);
                this.UpdateClipRegion();
            }

            // Signalling Event ends the pending state that OnMouseDoubleClick began with
            // Event.Reset.
            this.Event.Set();
        }
        #endregion Double Click Thread
    }

    public partial class FlexPanel : Panel
    {
        #region Mouse Event Method
        /// <summary>
        /// Presses are ignored while the panel has no parent or any animation or translation is
        /// running.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.Parent == null
                || this.IsAnimating == true
                || this.IsAnimatingVirtualPage == true
                || this.IsTranslating == true)
            {
                return;
            }

            // A caption button under the cursor is invalidated only when no move or resize is
            // already in progress.
            if (TallaTorDockingManager.MovingControl == false
                && TallaTorDockingManager.ResizingControl == false
                && this.LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
            {
                m_CaptionPanel.InvalidateCaptionButton(this.LastHitButtonID);
            }
            // The button under the cursor at press time is kept until the button is released.
            HitButtonIDWhenLeftButtonPressed = this.LastHitButtonID;

            SaveStartInformation();

            // The mouse is captured and the panel focused only when a resize is allowed from this
            // press, so move events keep arriving while the cursor is outside the panel.
            ResizeMode = DoesAllowResize();

            if (ResizeMode == true)
            {
                this.CaptureMouse();
                TallaTorUtil.SetFocus(this);
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The press position is set to the invalid-point marker, so later moves do not treat
            // an old press position as current.
            Point xInvalidPoint = default(Point);
            MyUtil.SetPointToInvalid(ref xInvalidPoint);
            LeftButtonDownCursorPosAtMDIFrame = xInvalidPoint;

            HitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            ResizeMode = false;

            // A move and a resize that are in progress are each finished here. Both checks run, so
            // if both flags are set, both finish routines run.
            if (TallaTorDockingManager.MovingControl == true)
            {
                FinishMovingPanel();
            }

            if (TallaTorDockingManager.ResizingControl == true)
            {
                this.FinishResizingPanel();
            }

            base.OnMouseLeftButtonUp(e);
        }
        #endregion Mouse Event Method
    }

 }
