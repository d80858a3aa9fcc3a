/*
 * Hosts the MDI parent's right-hand panel and the right-docked panels that pass its filters,
 * stacking them from its right edge toward the left. On load it pulls MDIParent.RightPanel into
 * itself if that panel has a positive size, and on unload it releases it again. CaculateWidth adds
 * the right panel's measured width to each counted docked panel's DockedWidth plus a 3-unit gap,
 * and UpdateSize turns that total into Width. LayoutChildren walks the same docked-panel list and
 * places each panel just left of the previous one, leaving the leftmost in
 * TallaTorDockingManager.RightPanel. UpdateAnimation slides the whole panel in from the MDI
 * frame's right side while fading it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TallaTor
{
    /// <summary>
    /// 右侧面板的浮动面板
    /// </summary>
    internal class FloatingRightPanel : FloatingPanel
    {
        public FloatingRightPanel()
        {
            // Fixes the dock side to RIGHT; the auto-hide loop in LayoutChildren compares other
            // panels against this value.
            FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
        }

        #region 附加事件
        protected override void FloatingPanel_Loaded()
        {
            double dWidth = Double.NaN;
            double dHeight = Double.NaN;

            // 更新RightPanel的大小，确保RightPanel的宽度大于0，且处于浮动面板中以后才允许显示。
            TallaTorDockingManager.MDIParent.MDIFrame.CaculateRightPanelSize(ref dHeight, ref dWidth);
            // The right panel moves here only if it is not already a child and the computed size
            // is positive in both directions; otherwise it stays where it is. It is detached first
            // because a WPF element can have only one logical parent.
            if (TallaTorDockingManager.MDIParent.RightPanel.Parent != this && dWidth > 0 && dHeight > 0)
            {
                TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.RightPanel);
                this.AddChild(TallaTorDockingManager.MDIParent.RightPanel);
            }

            base.FloatingPanel_Loaded();
        }

        protected override void FloatingPanel_Unloaded()
        {
            // Clears the manager's record of the leftmost right-docked panel, which LayoutChildren
            // sets; the right panel is detached only while this panel still holds it, so a right
            // panel hosted elsewhere is left alone.
            TallaTorDockingManager.RightPanel = null;
            if (TallaTorDockingManager.MDIParent.RightPanel.Parent == this)
            {
                TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.RightPanel);
            }
            base.FloatingPanel_Unloaded();
        }
        #endregion

        /// <summary>
        /// Returns NaN when there is no right panel. Otherwise it adds DockedWidth + 3 for each
        /// right-docked panel that is laid out, docked, not auto-hidden, closing, animating or
        /// moving and has a known DockedWidth to the right panel's width measured against the MDI
        /// parent's height (NaN or infinity count as 0). Example: a 200-wide right panel and docked
        /// panels of 150 and 100 give 200 + 153 + 103 = 456.
        /// </summary>
        internal double CaculateWidth()
        {
            if (TallaTorDockingManager.MDIParent.RightPanel == null)
            {
                return Double.NaN;
            }

            double dWidth = TallaTorDockingManager.MDIParent.RightPanel.MeasureSize(TallaTorDockingManager.MDIParent.Height);
            if (Double.IsNaN(dWidth) || Double.IsInfinity(dWidth))
            {
                dWidth = 0.0;
            }

            List<FlexPanel> listPanel = TallaTorDockingManager.GetNormalDockedPanels();
            for (int i = 0, j = listPanel.Count; i < j; i++)
            {
                FlexPanel panel = listPanel[i];
                if (panel.FlexDock != FLEX_DOCKING_ALIGN.RIGHT || !panel.FirstLayoutDone || !panel.IsDocked() || panel.AutoHide ||
                    panel.AutoHidenBar != null || panel.Closing || Double.IsNaN(panel.DockedWidth) || panel.IsAnimating || panel.DuringMoving)
                {
                    continue;
                }

                // A page that its virtual sheet still lists is skipped, so for that page only the
                // sheet's own DockedWidth is added.
                if (panel.PageOfVirtualSheet)
                {
                    VirtualPanelSheet virtualSheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID) as VirtualPanelSheet;
                    if (virtualSheet != null && virtualSheet.GetPageIndex(panel.ID) != -1)
                    {
                        continue;
                    }
                }

                // A virtual sheet counts only if at least one of its visible pages passes the same
                // checks; a null page list skips it too.
                if (panel is VirtualPanelSheet)
                {
                    VirtualPanelSheet virtualSheet = panel as VirtualPanelSheet;
                    List<FlexPanel> listPages = virtualSheet.GetVisiblePages(null);
                    if (listPages == null)
                    {
                        continue;
                    }

                    bool bNeedSkip = true;
                    foreach (FlexPanel panelPage in listPages)
                    {
                        if (panelPage.FirstLayoutDone && panelPage.IsDocked() && !panelPage.AutoHide &&
                            panelPage.AutoHidenBar == null && !panelPage.Closing && !Double.IsNaN(panelPage.DockedWidth)
                            && !panelPage.IsAnimating && !panelPage.DuringMoving)
                        {
                            bNeedSkip = false;
                        }
                    }

                    if (bNeedSkip)
                    {
                        continue;
                    }
                }

                dWidth += panel.DockedWidth + 3;
            }

            return dWidth;
        }

        #region 布局回调函数
        /// <summary>
        /// While this panel hosts the right panel and no animation runs, the right panel's size is
        /// recomputed from the MDI frame and set as explicit Width and Height before measuring, so
        /// its content cannot change that size; during an animation it keeps its last size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (TallaTorDockingManager.MDIParent.RightPanel.Parent == this && AnimationTimer == null)
            {
                TallaTorDockingManager.MDIParent.RightPanel.InvalidateMeasure();

                double dWidth = Double.NaN;
                double dHeight = Double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateRightPanelSize(ref dWidth, ref dHeight);
                TallaTorDockingManager.MDIParent.RightPanel.Width = dWidth;
                TallaTorDockingManager.MDIParent.RightPanel.Height = dHeight;
                TallaTorDockingManager.MDIParent.RightPanel.Measure(new Size(dWidth, dHeight));
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Records that a layout pass reached arrange, which GetPassInitialMeasure later reports.
        /// The right panel is pinned to the right edge at x = Width minus its width.
        /// base.ArrangeOverride is not called, so the docked panels get their positions from
        /// SetBounds in LayoutChildren.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            if (TallaTorDockingManager.MDIParent.RightPanel.Parent == this && AnimationTimer == null)
            {
                Rect rectRightPanel = new Rect(this.Width - TallaTorDockingManager.MDIParent.RightPanel.Width, 0, TallaTorDockingManager.MDIParent.RightPanel.Width, TallaTorDockingManager.MDIParent.RightPanel.Height);
                TallaTorDockingManager.MDIParent.RightPanel.Arrange(rectRightPanel);
            }
            return finalSize;
        }

        /// <summary>
        /// 在该函数调用之前，DuringLayout必须为false。
        /// </summary>
        internal override void LayoutChildren()
        {
            // Returns early while a layout is already running, before the panel is ready to
            // arrange, during its own animation, or while its size is NaN; DuringLayout is set
            // only after these checks, so none of these exits leaves it true.
            if (DuringLayout || !TallaTorUtil.IsReadyForArrange(this)){
                return;
            }
            
            if (AnimationTimer != null)
            {
                return;
            }

            if (Double.IsNaN(Width) || Double.IsNaN(Height))
            {
                return;
            }

            DuringLayout = true;
            bool bResizingControl = TallaTorDockingManager.ResizingControl;
            // Dividers are removed and rebuilt only on a full relayout; while the user is
            // resizing, the existing ones are kept and just repositioned further down.
            if (!bResizingControl && NeedRelayout)
            {
                RemoveAllDividers();
            }

            // Reassigned to each panel placed below, so after the loop it holds the leftmost
            // laid-out panel, or null if none was placed.
            TallaTorDockingManager.RightPanel = null;

            // dWidth is the right edge of the next free slot and shrinks as panels are placed from
            // right to left.
            double dWidth = this.Width;
            // Example: with Width 500 and a 200-wide right panel, the right panel lands at x = 300
            // and dWidth becomes 300.
            if (TallaTorDockingManager.MDIParent.RightPanel.Parent == this && !Double.IsNaN(TallaTorDockingManager.MDIParent.RightPanel.Width) && !Double.IsNaN(TallaTorDockingManager.MDIParent.RightPanel.Height))
            {
                TallaTorDockingManager.MDIParent.RightPanel.InvalidateMeasure();

                double dRightPanelWidth = Double.NaN;
                double dRightPanelHeight = Double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateRightPanelSize(ref dRightPanelWidth, ref dRightPanelHeight);
                TallaTorDockingManager.MDIParent.RightPanel.Width = dRightPanelWidth;
                TallaTorDockingManager.MDIParent.RightPanel.Height = dRightPanelHeight;
             
                Rect rectRightPanel = new Rect(this.Width - TallaTorDockingManager.MDIParent.RightPanel.Width, 0, TallaTorDockingManager.MDIParent.RightPanel.Width, TallaTorDockingManager.MDIParent.RightPanel.Height);
                TallaTorDockingManager.MDIParent.RightPanel.Arrange(rectRightPanel);
                dWidth -= TallaTorDockingManager.MDIParent.RightPanel.Width;
            }

            #region Update AutoHide Panels
            // Auto-hidden panels on this side are refreshed before the docked panels are placed;
            // those driven by their own AnimationTimer are left to it.
            int iCount = TallaTorDockingManager.GetPanelsCount();
            for (int i = 0; i < iCount; i++)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanel(i);
                if (!panel.AutoHide || panel.FlexDock != FlexDock || !panel.FirstLayoutDone || panel.AnimationTimer != null)
                {
                    continue;
                }

                if (panel.IsAnimating)
                {
                    // panel正在自动隐藏或自动折叠的过程当中
                    panel.Update();
                }
                else
                {
                    // panel已经处于隐藏状态
                    panel.UpdateAutoHidePosition();
                }
            }
            #endregion

            // Uses the same filters as CaculateWidth plus the pin and unpin states, so the widths
            // laid out here match the width computed there.
            List<FlexPanel> listPanel = TallaTorDockingManager.GetNormalDockedPanels();
            for (int i = 0, j = listPanel.Count; i < j; i++)
            {
                FlexPanel panel = listPanel[i];
                if (panel.FlexDock != FLEX_DOCKING_ALIGN.RIGHT || !panel.FirstLayoutDone || !panel.IsDocked() || panel.Closing || panel.AutoHide ||
                    panel.AutoHidenBar != null || panel.IsAnimating || panel.DuringMoving || panel.DuringPin || panel.DuringUnpin)
                {
                    continue;
                }

                // Only panels hosted in this panel are placed; virtual sheets are exempt from this
                // parent check.
                if (panel.Parent != this && !(panel is VirtualPanelSheet))
                {
                    continue;
                }

                if (panel.PageOfVirtualSheet)
                {
                    VirtualPanelSheet virtualSheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID) as VirtualPanelSheet;
                    if (virtualSheet != null && virtualSheet.GetPageIndex(panel.ID) != -1)
                    {
                        continue;
                    }
                }

                if (panel is VirtualPanelSheet)
                {
                    VirtualPanelSheet virtualSheet = panel as VirtualPanelSheet;
                    List<FlexPanel> listPages = virtualSheet.GetVisiblePages(null);
                    if (listPages == null){
                        continue;
                    }

                    bool bNeedSkip = true;
                    foreach (FlexPanel panelPage in listPages)
                    {
                        if (panelPage.FirstLayoutDone && panelPage.IsDocked() && !panelPage.AutoHide &&
                            panelPage.AutoHidenBar == null && !panelPage.Closing && !panelPage.IsAnimating && !panelPage.DuringMoving)
                        {
                            bNeedSkip = false;
                        }
                    }

                    if (bNeedSkip)
                    {
                        continue;
                    }
                }

                // A panel in a translate animation is advanced by AnimatedPanel instead of being
                // placed; either way its slot is consumed below.
                if (panel.IsTranslating)
                {
                    panel.AnimatedPanel();
                }
                else
                {
                    // Continuing the example, a 150-wide panel goes to x = 150 and dWidth drops to
                    // 147; a following 100-wide panel goes to x = 47.
                    Rect rect = new Rect(dWidth - panel.DockedWidth, 0, panel.DockedWidth, Height);
                    panel.SetBounds(rect);

                    // On a full relayout the panel gets new dividers, since they were removed
                    // above, and a virtual sheet lays out its pages; otherwise the existing
                    // dividers are only moved.
                    if (bResizingControl || !NeedRelayout)
                    {
                        panel.UpdateAllDividersPosition();
                    }
                    else
                    {
                        TallaTorDockingManager.CreateDividers(panel, FLEX_DOCKING_ALIGN.RIGHT);
                        if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                        {
                            ((VirtualPanelSheet)panel).LayoutChildren();
                        }
                    }
                }

                TallaTorDockingManager.RightPanel = panel;
                dWidth -= panel.DockedWidth + 3;
            }

            // After a full relayout the leftmost panel also gets a left-edge divider with nothing
            // on its left. It is skipped when that panel is a virtual sheet whose only visible
            // page is animating.
            if (!bResizingControl && NeedRelayout && TallaTorDockingManager.RightPanel != null)
            {
                bool bCreateCtrl = true;
                if (TallaTorDockingManager.RightPanel is VirtualPanelSheet)
                {
                    VirtualPanelSheet virtualSheet = TallaTorDockingManager.RightPanel as VirtualPanelSheet;
                    List<FlexPanel> listPages = virtualSheet.GetVisiblePages(null);
                    if (listPages.Count == 1 && listPages[0].IsAnimating)
                    {
                        bCreateCtrl = false;
                    }
                }

                if (bCreateCtrl)
                {
                    FlexSplitter splitter = TallaTorDockingManager.CreateDivider(TallaTorDockingManager.RightPanel, FLEX_POSITION.FLEX_POSITION_LEFT);
                    splitter.LeftCtrl = null;
                    splitter.RightCtrl = TallaTorDockingManager.RightPanel;
                    TallaTorDockingManager.RightPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, splitter);
                }
            }
            // Cleared so later calls, such as during a resize, move the existing dividers instead
            // of recreating them.
            NeedRelayout = false;

            DuringLayout = false;
        }
        #endregion

        #region Animation Updating
        /// <summary>
        /// dRate falls from 1 when AnimationStep is 0 to 0 when it equals MaxAnimationSteps. It is
        /// eased by squaring when expanding and by square root when collapsing, and the opacity is
        /// its complement. Example: MaxAnimationSteps 10, step 5, expanding, Width 200 give dRate
        /// 0.25, Opacity 0.75 and dLeft = frame width - 150.
        /// </summary>
        protected override void UpdateAnimation()
        {
            if (DesignMode)
            {
                return;
            }

            double dRate = (MaxAnimationSteps - AnimationStep) / (double)MaxAnimationSteps;
            if (Expanding)
            {
                dRate = Math.Pow(dRate, 2);
            }
            else
            {
                dRate = Math.Pow(dRate, 0.5);
            }

            Opacity = 1 - dRate;
            Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            Point pointTopLeftMDIFrame = new Point(rectMDIFrame.Width, rectMDIFrame.Top);
            double dX = pointTopLeftMDIFrame.X;
            double dY = pointTopLeftMDIFrame.Y;
            double dW = Width;
            double dH = Height;

            // width动画
            double dLeft = dX - (dW - dW * dRate);

            // Keeps the left edge between fully shown (frame width minus Width) and fully off at
            // the frame width.
            if (dLeft > rectMDIFrame.Width)
            {
                dLeft = rectMDIFrame.Width;
            }
            else if (dLeft < rectMDIFrame.Width - dW)
            {
                dLeft = rectMDIFrame.Width - dW;
            }

            // height动画
            dH = rectMDIFrame.Height;

            if (dW < 0 || dH < 0)
            {
                return;
            }

            SetBoundsAtMDIFrameCoord(new Rect(dLeft, dY, dW, dH));
        }
        #endregion

        /// <summary>
        /// Finds where panel sits in MDI-frame coordinates by walking the docked list in order,
        /// starting at the right panel's left edge (or the frame's right edge if the right panel is
        /// detached) and moving left. On the way, earlier right-docked panels are brought into
        /// line: virtual sheets are moved or sized to their slot, and other panels get the full
        /// height. Returns Rect.Empty when panel is not reached.
        /// </summary>
        internal Rect GetDockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
        {
            Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            // Before this panel is in the tree, the target is simply placed flush with the frame's
            // right edge at full height.
            if (Parent == null && !rectMDIFrame.IsEmpty)
            {
                return new Rect(rectMDIFrame.Width - panel.DockedWidth, rectMDIFrame.Top, panel.DockedWidth, rectMDIFrame.Height);
            }

            double dRightPanelLeft = TallaTorDockingManager.MDIParent.RightPanel.Parent == null ? rectMDIFrame.Right : TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame.Left;
            double dRight = dRightPanelLeft;
            double dTop = rectMDIFrame.Y;
            double dBottom = rectMDIFrame.Bottom;

            List<FlexPanel> listPanel = TallaTorDockingManager.GetNormalDockedPanels();
            int iCount = listPanel.Count;
            int i = 0;
            for (i = 0; i < iCount; i++)
            {
                FlexPanel panelInList = listPanel[i];
                if (!panelInList.IsDocked() || panelInList.AutoHide)
                {
                    continue;
                }

                double dHeight = dBottom - dTop;
                if (panelInList.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                {
                    // 当前Panel是本Panel的第一个子Panel
                    if (panelInList == panel)
                    {
                        return new Rect(dRight - panelInList.DockedWidth, dTop, panelInList.DockedWidth, dHeight);
                    }

                    if (panelInList.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        Rect rect = new Rect(dRight - panelInList.DockedWidth, dTop, panelInList.DockedWidth, dHeight);

                        if (!TallaTorUtil.IsRectEqual(panelInList.BoundsAtMDIFrame, rect))
                        {
                            if (Double.IsNaN(panelInList.Width) || Double.IsNaN(panelInList.Height))
                            {
                                panelInList.SetBoundsAtMDIFrameCoord(rect);
                            }
                            else
                            {
                                panelInList.LocationAtMDIFrame = rect.TopLeft;
                            }
                        }
                    }
                    else
                    {
                        panelInList.Height = dHeight;
                    }

                    dRight -= panelInList.DockedWidth + 3;
                }

                // Unless bIndividual is set, a panel that is a page of a sheet gets its bounds
                // from the sheet. If the sheet has no usable size yet, the sheet's slot is
                // returned: for a right-docked sheet dRight was already lowered by DockedWidth +
                // 3, so dRight + 3 is the sheet's left edge.
                if (!bIndividual && panelInList.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                {
                    VirtualPanelSheet virtualSheet = panelInList as VirtualPanelSheet;
                    if (virtualSheet.GetPageIndex(panel) != -1)
                    {
                        if (virtualSheet.Width == 0 || virtualSheet.Height == 0 || Double.IsNaN(virtualSheet.Width) || Double.IsNaN(virtualSheet.Height))
                        {
                            return new Rect(dRight + 3, dTop, panelInList.DockedWidth, dHeight);
                        }
                        return virtualSheet.GetChildPanelBoundsAtMDIFrame(panel, animatedPanel);
                    }
                }
            }

            return Rect.Empty;
        }

        /// <summary>
        /// 获取插入的Panel的虚拟长方形
        /// </summary>
        /// <returns>返回主Panel扣除子Panel长度后剩余区域的长方形。</returns>
        internal Rect GetVirtualRectangleForInsertedPanel()
        {
            Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            // Before this panel is parented, the whole frame area is available.
            if (Parent == null)
            {
                return rectMDIFrame;
            }

            double dLeft = rectMDIFrame.X;
            double dRight = TallaTorDockingManager.MDIParent.RightPanel.Parent == null ? rectMDIFrame.Right : TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame.Left;
            double dTop = rectMDIFrame.Top;
            double dBottom = rectMDIFrame.Bottom;

            #region Caculate the Area
            // The first InsertIndex entries of the docked list count as lying right of the
            // insertion point, and each right-docked one takes DockedWidth + 3 off the right edge.
            List<FlexPanel> listPanel = TallaTorDockingManager.GetNormalDockedPanels();
            for (int i = 0; i < TallaTorDockingManager.InsertIndex; i++)
            {
                FlexPanel panel = listPanel[i];
                if (!panel.IsDocked() || panel.AutoHide || panel.FlexDock != FLEX_DOCKING_ALIGN.RIGHT)
                {
                    continue;
                }

                dRight -= panel.DockedWidth + 3;
            }
            #endregion

            // Width and height are clamped at 0, so a crowded frame yields a zero-sized rect
            // rather than a negative one. Example: frame left 0, right panel left at 800 and one
            // 150-wide panel before the index give width 647.
            Rect rect = new Rect(dLeft, dTop, Math.Max(0, dRight - dLeft), Math.Max(0, dBottom - dTop));
            return rect;
        }

        #region 布局更新函数
        /// <summary>
        /// Width is replaced and base.UpdateSize runs when Width is NaN and the new width is known,
        /// or when the two differ by at least 1; a NaN on either side otherwise makes the
        /// difference test false. Example: 455.4 against 456 changes nothing unless bForceCallBase
        /// is true.
        /// </summary>
        internal override void UpdateSize(bool bForceCallBase)
        {
            double dWidth = CaculateWidth();
            if ((Double.IsNaN(Width) && !Double.IsNaN(dWidth)) || Math.Abs(Width - dWidth) >= 1)
            {
                Width = dWidth;
                base.UpdateSize(bForceCallBase);
            }
            else if (bForceCallBase)
            {
                base.UpdateSize(bForceCallBase);
            }
        }
        #endregion
    }
}
