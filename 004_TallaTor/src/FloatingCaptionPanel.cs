/*
 * Lays out the top docking region of the MDI frame. It holds MDIParent.CaptionPanel at its upper
 * edge and stacks top-docked FlexPanels downward beneath it, each DockedHeight tall with a 3-unit
 * gap. CaculateHeight totals the caption and those strips for UpdateSize. LayoutChildren places
 * them, remembers the lowest one in TallaTorDockingManager.TopPanel and, on a full relayout, adds
 * a splitter along its bottom edge. UpdateAnimation slides the region down from above the frame's
 * top while fading it in, and the two geometry helpers repeat the downward stacking in MDI-frame
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace TallaTor
{
    class FloatingCaptionPanel : FloatingPanel					// class FloatingCaptionPanel
    {
        public FloatingCaptionPanel()
        {
            // Marks this region as the top dock; LayoutChildren's auto-hide pass matches panels
            // against this value.
            FlexDock = FLEX_DOCKING_ALIGN.TOP;
        }

        protected override void FloatingPanel_Loaded()
        {
            // 1) 先把CaptionPanel显示出来
            if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent != this)
            {
                // No size check gates this step: whenever this region does not already hold the
                // caption, the caption is detached from any current parent and added here.
                TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.CaptionPanel);
                AddChild(TallaTorDockingManager.MDIParent.CaptionPanel);
            }

            base.FloatingPanel_Loaded();
        }

        protected override void FloatingPanel_Unloaded()
        {
            // The lowest top panel recorded by the last layout was placed in this region, so the
            // record is cleared; the next LayoutChildren pass sets it again.
            TallaTorDockingManager.TopPanel = null;

            // The caption is detached only while this region still owns it.
            if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent == this)
            {
                TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.CaptionPanel);
            }
            base.FloatingPanel_Unloaded();
        }

        /// <summary>
        /// Totals the caption's measured height at the MDI parent's width plus DockedHeight + 3 for
        /// each top-docked panel that is laid out, docked, not auto-hidden, not closing and not
        /// moving or animating. For example, a 30-high caption with panels of 80 and 120 gives 30 +
        /// 83 + 123 = 236.
        /// </summary>
        internal double CaculateHeight()
        {
            if (TallaTorDockingManager.MDIParent.CaptionPanel == null)
                return double.NaN;

            double extendHeight = TallaTorDockingManager.MDIParent.CaptionPanel.MeasureSize(TallaTorDockingManager.MDIParent.Width);
            // An unmeasurable caption makes the whole result NaN, which UpdateSize treats as no
            // change.
            if (double.IsNaN(extendHeight) || double.IsInfinity(extendHeight))
                return double.NaN;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();
            int count = visibleDocks.Count;
            for (int pos = 0; pos < count; pos++)
            {
                FlexPanel panel = visibleDocks[pos];
                if (panel.FlexDock == FLEX_DOCKING_ALIGN.TOP &&
                    panel.FirstLayoutDone &&
                    panel.IsDocked() &&
                    !panel.AutoHide &&
                    panel.AutoHidenBar == null &&
                    !panel.Closing &&
                    !double.IsNaN(panel.DockedHeight) &&
                    !panel.IsAnimating &&
                    !panel.DuringMoving)
                {
                    // Pages still listed by their sheet are skipped because the sheet is counted
                    // itself. A sheet counts only if some page in a non-null list passes the
                    // checks.
                    if (panel.PageOfVirtualSheet)
                    {
                        VirtualPanelSheet sheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID) as VirtualPanelSheet;
                        if (sheet != null && sheet.GetPageIndex(panel.ID) != -1)
                            continue;
                    }
                    if (panel is VirtualPanelSheet)
                    {
                        VirtualPanelSheet sheet = panel as VirtualPanelSheet;
                        List<FlexPanel> ret = sheet.GetVisiblePages(null);
                        if (ret == null)
                            continue;
                        bool bFound = true;
                        foreach (FlexPanel page in ret)
                        {
                            if (page.FirstLayoutDone &&
                                page.IsDocked() &&
                                !page.AutoHide &&
                                page.AutoHidenBar == null &&
                                !page.Closing &&
                                !double.IsNaN(page.DockedHeight) &&
                                !page.IsAnimating &&
                                !page.DuringMoving)
                            {
                                bFound = false;
                            }
                        }
                        if (bFound)
                            continue;
                    }
                    extendHeight += panel.DockedHeight + 3;
                }
            }

            return extendHeight;
        }

        /// <summary>
        /// Fixes the caption to the size CaculateCaptionPanelSize reports and measures it there,
        /// unless an animation timer is running.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            //measure the docked panel
            if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent == this && AnimationTimer == null)
            {
                TallaTorDockingManager.MDIParent.CaptionPanel.InvalidateMeasure();

                double newWidth = double.NaN;
                double newHeight = double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateCaptionPanelSize(ref newWidth, ref newHeight);

                TallaTorDockingManager.MDIParent.CaptionPanel.Width = newWidth;
                TallaTorDockingManager.MDIParent.CaptionPanel.Height = newHeight;

                TallaTorDockingManager.MDIParent.CaptionPanel.Measure(new Size(newWidth, newHeight));
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            //arrange the docked panel
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // When the caption is attached and no animation timer runs, it is arranged at the
            // region's origin. The base arrange is not called, and finalSize is returned as is.
            if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent == this && AnimationTimer == null)
            {
                Rect rect = new Rect(0, 0, TallaTorDockingManager.MDIParent.CaptionPanel.Width, TallaTorDockingManager.MDIParent.CaptionPanel.Height);
                TallaTorDockingManager.MDIParent.CaptionPanel.Arrange(rect);
            }

            return finalSize;
        }

        /// <summary>
        /// Places the caption and the top-docked panels downward from y = 0. The guards match the
        /// bottom region: no nested pass, region ready to arrange, no animation timer, and Width
        /// and Height set. DuringLayout and NeedRelayout are cleared at the end.
        /// </summary>
        internal override void LayoutChildren()
        {
            if (DuringLayout || !TallaTorUtil.IsReadyForArrange(this))
                return;

            if (AnimationTimer != null)
                return;

            if (double.IsNaN(Width) || double.IsNaN(Height))
                return;

            DuringLayout = true;

            // While a control is being resized, the dividers are kept and only moved; otherwise a
            // pending relayout removes them all here so they can be recreated below.
            bool bResizingControl = TallaTorDockingManager.ResizingControl;
            if (!bResizingControl && NeedRelayout)
                RemoveAllDividers();

            // Reset so that it ends as the last panel placed, which is the lowest, or stays null
            // if none qualified.
            TallaTorDockingManager.TopPanel = null;

            // 1. arrange the Toolbar
            double virtualTopInTop = 0;
            // The caption is sized and placed at the origin through SetBounds. Its Height then
            // sets where the first docked panel begins, for example 30.
            if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent == this)
            {
                TallaTorDockingManager.MDIParent.CaptionPanel.InvalidateMeasure();

                // Find the measuseSize
                double newWidth = double.NaN;
                double newHeight = double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateCaptionPanelSize(ref newWidth, ref newHeight);

                TallaTorDockingManager.MDIParent.CaptionPanel.SetBounds(new Rect(0, 0, newWidth, newHeight));

                virtualTopInTop += TallaTorDockingManager.MDIParent.CaptionPanel.Height;
            }

            // 2. Hidden AutoHidden Panels first
            int count = TallaTorDockingManager.GetPanelsCount();
            // Auto-hide panels on this side only have their hidden position refreshed; there is no
            // separate path for a panel mid-animation.
            for (int n = 0; n < count; n++)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanel(n);
                if (!panel.AutoHide ||
                    panel.FlexDock != FlexDock ||
                    !panel.FirstLayoutDone || panel.AnimationTimer != null)
                    continue;

                panel.UpdateAutoHidePosition();
            }

            // 3. arrange the docked panels one-by-one
            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();
            // Strips are laid top-down from virtualTopInTop. After a 30-high caption, panels of 80
            // and 120 get tops 30 and 113, each step adding DockedHeight + 3.
            int count2 = visibleDocks.Count;
            for (int pos = 0; pos < count2; pos++)
            {
                FlexPanel panel = visibleDocks[pos];
                if (panel.FlexDock == FLEX_DOCKING_ALIGN.TOP &&
                    panel.FirstLayoutDone &&
                    panel.IsDocked() &&
                    !panel.AutoHide &&
                    panel.AutoHidenBar == null &&
                    !panel.Closing &&
                    !panel.IsAnimating && !panel.DuringMoving && !panel.DuringPin && !panel.DuringUnpin)
                {
                    // Only panels hosted here, or sheets, are placed. Pages still owned by a
                    // sheet, and sheets with no usable page, are skipped.
                    if (panel.Parent == this || panel is VirtualPanelSheet)
                    {
                        if (panel.PageOfVirtualSheet)
                        {
                            VirtualPanelSheet sheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID) as VirtualPanelSheet;
                            if (sheet != null && sheet.GetPageIndex(panel.ID) != -1)
                                continue;
                        }
                        if (panel is VirtualPanelSheet)
                        {
                            VirtualPanelSheet sheet = panel as VirtualPanelSheet;
                            List<FlexPanel> ret = sheet.GetVisiblePages(null);
                            if (ret == null)
                                continue;
                            bool bFound = true;
                            foreach (FlexPanel page in ret)
                            {
                                if (page.FirstLayoutDone &&
                                    page.IsDocked() &&
                                    !page.AutoHide &&
                                    page.AutoHidenBar == null &&
                                    !page.Closing &&
                                    !page.IsAnimating && !page.DuringMoving)
                                {
                                    bFound = false;
                                }
                            }
                            if (bFound)
                                continue;
                        }
                        // A translating panel animates itself instead of taking new bounds, but it
                        // still counts as the current lowest panel and uses up its height.
                        if (panel.IsTranslating)
                        {
                            panel.AnimatedPanel();
                        }
                        else
                        {
                            Rect newBounds = new Rect(0, virtualTopInTop, Width, panel.DockedHeight);
                            panel.SetBounds(newBounds);
                            // Dividers are rebuilt, and a sheet's children laid out, only on a
                            // full relayout outside a resize; otherwise the existing dividers
                            // follow the new bounds.
                            if (bResizingControl || !NeedRelayout)
                                panel.UpdateAllDividersPosition();
                            else
                            {
                                TallaTorDockingManager.CreateDividers(panel, FLEX_DOCKING_ALIGN.TOP);
                                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    ((VirtualPanelSheet)panel).LayoutChildren();
                            }
                        }
                        TallaTorDockingManager.TopPanel = panel;
                        virtualTopInTop += panel.DockedHeight + 3;
                    }
                }
            }

            // 4. Create an Vertial Splitter if Necessary
            if (!bResizingControl)
            {
                // On a full relayout, the lowest panel gets one more splitter along its bottom
                // edge, attached above to that panel and to nothing below. A sheet whose single
                // visible page is animating gets none.
                if (NeedRelayout)
                {
                    if (TallaTorDockingManager.TopPanel != null)
                    {
                        bool bCreateSplitter = true;
                        if (TallaTorDockingManager.TopPanel is VirtualPanelSheet)
                        {
                            VirtualPanelSheet sheet = TallaTorDockingManager.TopPanel as VirtualPanelSheet;
                            List<FlexPanel> ret = sheet.GetVisiblePages(null);
                            if (ret.Count == 1 && ret[0].IsAnimating)
                                bCreateSplitter = false;
                        }
                        if (bCreateSplitter)
                        {
                            FlexSplitter splitter = TallaTorDockingManager.CreateDivider(TallaTorDockingManager.TopPanel, FLEX_POSITION.FLEX_POSITION_BOTTOM);
                            splitter.TopCtrl = TallaTorDockingManager.TopPanel;
                            splitter.BottomCtrl = null;
                            TallaTorDockingManager.TopPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, splitter);
                        }
                    }
                }
            }

            NeedRelayout = false;

            DuringLayout = false;
        }


        protected override void UpdateAnimation()
        {
            if (DesignMode)
                return;


            // fRatio falls from 1 to 0 over the steps; it is squared when expanding and
            // square-rooted when collapsing, and opacity is 1 - fRatio. The top is Top - Height ×
            // fRatio, clamped between Top - Height (above the frame) and Top (fully shown). With
            // Height 100, 10 steps, step 5, collapsing: fRatio ≈ 0.707, opacity ≈ 0.29, top ≈ Top
            // - 71.
            double fRatio = ((double)MaxAnimationSteps - (double)AnimationStep) / (double)MaxAnimationSteps;
            if (this.Expanding)
            {
                fRatio = System.Math.Pow(fRatio, 2); // Square
            }
            else
            {
                fRatio = System.Math.Pow(fRatio, 0.5);	// Reverse Square
            }
            this.Opacity = 1 - fRatio;

            Point mdiRectLocation = new Point();
            Rect mdiRect = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            mdiRectLocation.X = mdiRect.Left;
            mdiRectLocation.Y = mdiRect.Top;

            double destLeft = mdiRectLocation.X;
            double destTop = mdiRectLocation.Y;
            double destWidth = this.Width;
            double destHeight = this.Height;

            destTop = mdiRectLocation.Y - this.Height * fRatio;

            if (destTop >= mdiRect.Top)
            {
                destTop = mdiRect.Top;
            }
            else if (destTop <= mdiRect.Top - this.Height)
            {
                destTop = mdiRect.Top - this.Height;
            }


            destWidth = mdiRect.Width;

            if (destWidth < 0 || destHeight < 0)
                return;

            SetBoundsAtMDIFrameCoord(new Rect(destLeft, destTop, destWidth, destHeight));
        }

        /// <summary>
        /// Stops the caption's button animations before the base stops the region's own.
        /// </summary>
        protected override void StopAllAnimation()
        {
            TallaTorDockingManager.MDIParent.CaptionPanel.StopAllButtonAnimation();
            base.StopAllAnimation();
        }
        /// <summary>
        /// Replays the downward stacking in MDI-frame coordinates to find panel's strip. The
        /// stacking starts below the caption when it is attached and at the frame's top otherwise.
        /// Top-docked sheets passed on the way are moved to their slot, and other top panels get
        /// the current width. Returns Rect.Empty if panel is never reached.
        /// </summary>
        internal Rect GetDockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
        {
            Rect result = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            // With no parent, panel gets a strip at the frame's top; an empty frame rectangle
            // falls through to the walk.
            if (Parent == null)
            {
                if (!result.IsEmpty)
                    return new Rect(result.X, result.Y, result.Width, panel.DockedHeight);
            }

            // get the panel's width
            double dLeft = result.X;
            double dRight = result.Right;

            double dTop = TallaTorDockingManager.MDIParent.CaptionPanel.Parent == null ? result.Top : TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame.Bottom;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();

            int count = visibleDocks.Count;
            for (int pos = 0; pos < count; ++pos)
            {
                FlexPanel pPanel = visibleDocks[pos];
                if (!pPanel.IsDocked() || pPanel.AutoHide)
                    continue;

                double dWidth = dRight - dLeft;

                if (pPanel.FlexDock == FLEX_DOCKING_ALIGN.TOP)
                {
                    if (pPanel == panel)
                    {
                        return new Rect(dLeft, dTop, dWidth, pPanel.DockedHeight);
                    }

                    if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        Rect sheetRect = new Rect(dLeft, dTop, dWidth, pPanel.DockedHeight);
                        if (!TallaTorUtil.IsRectEqual(pPanel.BoundsAtMDIFrame, sheetRect))
                        {
                            if (double.IsNaN(pPanel.Width) || double.IsNaN(pPanel.Height))
                                pPanel.SetBoundsAtMDIFrameCoord(sheetRect);
                            else
                                pPanel.LocationAtMDIFrame = sheetRect.TopLeft;
                        }
                    }
                    else
                    {
                        pPanel.Width = dWidth;
                    }

                    dTop += pPanel.DockedHeight + 3;
                }

                // With bIndividual false, the sheet that holds panel as a page resolves its
                // bounds. An unsized sheet falls back to its own slot: for a top-docked sheet,
                // dTop - DockedHeight - 3 undoes the advance just made.
                if (!bIndividual && pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                {
                    VirtualPanelSheet sheet = pPanel as VirtualPanelSheet;
                    if (sheet.GetPageIndex(panel) != -1)
                    {
                        if (sheet.Width == 0 || sheet.Height == 0 || double.IsNaN(sheet.Width) || double.IsNaN(sheet.Height))
                        {
                            return new Rect(dLeft, dTop - pPanel.DockedHeight - 3, dWidth, pPanel.DockedHeight); // for multiple-spilitter-level-situation
                        }
                        return sheet.GetChildPanelBoundsAtMDIFrame(panel, animatedPanel);
                    }
                }
            }

            return Rect.Empty;
        }

        /// <summary>
        /// Returns the area from below the caption and the top-docked panels among the first
        /// InsertIndex docked entries down to the frame's bottom, clamped to non-negative size.
        /// InsertIndex must be within the list's count. With no parent, the whole frame rectangle
        /// is returned.
        /// </summary>
        internal Rect GetVirtualRectangleForInsertedPanel()
        {
            Rect result = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            if (Parent == null)
            {
                return result;
            }

            // get the panel's width
            double dLeft = result.Left;
            double dRight = result.Right;

            double dTop = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame.Bottom;
            // get bottom position
            double dvb = result.Bottom;
            int i = 0;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();

            for (i = 0; i < TallaTorDockingManager.InsertIndex; ++i)
            {
                FlexPanel pPanel = visibleDocks[i];
                if (!pPanel.IsDocked() || pPanel.AutoHide || pPanel.FlexDock != FLEX_DOCKING_ALIGN.TOP)
                    continue;
                dTop += pPanel.DockedHeight + 3;
            }
            Rect rtRect = new Rect(dLeft, dTop, Math.Max(0, dRight - dLeft), Math.Max(0, dvb - dTop));
            return rtRect;
        }

        /// <summary>
        /// Height changes only for a usable result at least 1 away from the current value, so 236
        /// to 240 changes it but 236 to 236.5 does not. Otherwise the base runs only when
        /// bForceCallBase is set.
        /// </summary>
        internal override void UpdateSize(bool bForceCallBase)
        {
            double size = CaculateHeight();
            if ((double.IsNaN(Height) && !double.IsNaN(size)) || Math.Abs(Height - size) >= 1)
            {
                Height = size;
                base.UpdateSize(bForceCallBase);
            }
            else
            {
                if (bForceCallBase)
                    base.UpdateSize(bForceCallBase);
            }
        }
    }
}
