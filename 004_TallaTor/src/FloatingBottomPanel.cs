/*
 * Lays out the bottom docking region of the MDI frame. It holds the shared MDIParent.BottomPanel
 * at its lower edge and stacks bottom-docked FlexPanels upward above it, each strip DockedHeight
 * tall with a 3-unit gap. CaculateHeight sums those same strips so UpdateSize can resize the
 * region. LayoutChildren then places the panels, records the topmost one in
 * TallaTorDockingManager.BottomPanel and, after a full relayout, gives it a splitter on its top
 * edge. UpdateAnimation slides the region in from the frame's bottom edge while fading it, and the
 * two geometry helpers replay the same upward stacking in MDI-frame coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace TallaTor
{
    class FloatingBottomPanel : FloatingPanel					// class FloatingBottomPanel
    {
        public FloatingBottomPanel()
        {
            // Marks this region as the bottom dock, so LayoutChildren's auto-hide pass only picks
            // up panels whose FlexDock matches it.
            FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
        }

        protected override void FloatingPanel_Loaded()
        {
            // 1) 先把BottomPanel显示出来
            double newWidth = double.NaN;
            double newHeight = double.NaN;
            // The computed size gates attaching BottomPanel: if either dimension comes back NaN or
            // not positive, the comparisons below fail and the region starts without it.
            TallaTorDockingManager.MDIParent.MDIFrame.CaculateBottomPanelSize(ref newWidth, ref newHeight);

            if (TallaTorDockingManager.MDIParent.BottomPanel.Parent != this && newHeight > 0 && newWidth > 0)
            {
                AddChild(TallaTorDockingManager.MDIParent.BottomPanel);
            }

            base.FloatingPanel_Loaded();
        }

        protected override void FloatingPanel_Unloaded()
        {
            // Clears the manager's record of the topmost bottom panel, since that panel was placed
            // inside this region; LayoutChildren sets it again on its next pass.
            TallaTorDockingManager.BottomPanel = null;
            // BottomPanel is detached only while this region still owns it, so a panel that has
            // already moved elsewhere is left alone.
            if (TallaTorDockingManager.MDIParent.BottomPanel.Parent == this)
            {
                TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.BottomPanel);
            }

            base.FloatingPanel_Unloaded();
        }

        /// <summary>
        /// Returns the height the region needs: BottomPanel's measured height at the MDI parent's
        /// width, plus DockedHeight + 3 for each bottom-docked panel that is laid out, docked, not
        /// auto-hidden, not closing and not moving or animating. For example, a 24-high BottomPanel
        /// with panels of 100 and 150 gives 24 + 103 + 153 = 280. Returns NaN only when BottomPanel
        /// is null.
        /// </summary>
        internal double CaculateHeight()
        {
            if (TallaTorDockingManager.MDIParent.BottomPanel == null)
                return double.NaN;

            double extendHeight = TallaTorDockingManager.MDIParent.BottomPanel.MeasureSize(TallaTorDockingManager.MDIParent.Width);
            // An unmeasurable BottomPanel counts as 0 rather than turning the whole height into
            // NaN, so the docked panels alone can still size the region.
            if (double.IsNaN(extendHeight) || double.IsInfinity(extendHeight))
                extendHeight = 0;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();
            int count = visibleDocks.Count;
            for (int pos = 0; pos < count; pos++)
            {
                FlexPanel panel = visibleDocks[pos];
                if (panel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM &&
                    panel.FirstLayoutDone &&
                    panel.IsDocked() &&
                    !panel.AutoHide &&
                    panel.AutoHidenBar == null &&
                    !panel.Closing &&
                    !double.IsNaN(panel.DockedHeight) &&
                    !panel.IsAnimating &&
                    !panel.DuringMoving)
                {
                    // A page that its parent sheet still lists is skipped, because the sheet is
                    // counted as one strip of its own.
                    if (panel.PageOfVirtualSheet)
                    {
                        VirtualPanelSheet sheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID) as VirtualPanelSheet;
                        if (sheet != null && sheet.GetPageIndex(panel.ID) != -1)
                            continue;
                    }
                    // A sheet counts only while at least one of its pages passes the same checks.
                    // bFound starts true, so a null list, an empty list or a list where every page
                    // fails adds nothing.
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
                    // The extra 3 matches the gap LayoutChildren leaves between stacked strips.
                    extendHeight += panel.DockedHeight + 3;
                }
            }

            return extendHeight;

        }

        /// <summary>
        /// Re-measures BottomPanel at the size CaculateBottomPanelSize reports and fixes its Width
        /// and Height to that size, so ArrangeOverride and LayoutChildren can read them back; this
        /// is skipped while an animation timer is running.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            //measure the docked panel
            if (TallaTorDockingManager.MDIParent.BottomPanel.Parent == this && AnimationTimer == null)
            {
                TallaTorDockingManager.MDIParent.BottomPanel.InvalidateMeasure();

                double newWidth = double.NaN;
                double newHeight = double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateBottomPanelSize(ref newWidth, ref newHeight);

                TallaTorDockingManager.MDIParent.BottomPanel.Width = newWidth;
                TallaTorDockingManager.MDIParent.BottomPanel.Height = newHeight;


                TallaTorDockingManager.MDIParent.BottomPanel.Measure(new Size(newWidth, newHeight));
            }


            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            //arrange the docked panel
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // Pins BottomPanel to the region's bottom edge: with Height 280 and a 24-high panel it
            // is arranged at y = 256. The base arrange is not called, and finalSize is returned
            // unchanged.
            if (TallaTorDockingManager.MDIParent.BottomPanel.Parent == this && AnimationTimer == null)
            {
                Rect rect = new Rect(0, this.Height - TallaTorDockingManager.MDIParent.BottomPanel.Height, TallaTorDockingManager.MDIParent.BottomPanel.Width, TallaTorDockingManager.MDIParent.BottomPanel.Height);

                TallaTorDockingManager.MDIParent.BottomPanel.Arrange(rect);
            }

            return finalSize;
        }

        /// <summary>
        /// Places everything in local coordinates from the bottom up. It returns early while a pass
        /// is already running, before the region is ready to arrange, while an animation timer
        /// runs, or while Width or Height is NaN. DuringLayout blocks nested calls and is cleared
        /// at the end together with NeedRelayout.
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

            // Snapshot of the manager's resize flag. While a control is being resized, existing
            // dividers are only repositioned, not rebuilt.
            bool bResizingControl = TallaTorDockingManager.ResizingControl;

            // A full relayout drops every divider here; step 3 recreates them per panel and step 4
            // adds the top splitter.
            if (!bResizingControl && NeedRelayout)
                RemoveAllDividers();

            // Reset so that after step 3 it holds the last panel placed, which is the highest in
            // the stack, or stays null if none qualified.
            TallaTorDockingManager.BottomPanel = null;

            // 1. arrange the BottomPanel
            double middleVirtualBottom = Height;
            // BottomPanel is arranged first and its height is taken off the available space, so
            // docked panels start above it. With Height 300 and a 24-high BottomPanel they start
            // at 276.
            if (TallaTorDockingManager.MDIParent.BottomPanel.Parent == this && !double.IsNaN(TallaTorDockingManager.MDIParent.BottomPanel.Width) && !double.IsNaN(TallaTorDockingManager.MDIParent.BottomPanel.Height))
            {
                TallaTorDockingManager.MDIParent.BottomPanel.InvalidateMeasure();

                double newWidth = double.NaN;
                double newHeight = double.NaN;
                TallaTorDockingManager.MDIParent.MDIFrame.CaculateBottomPanelSize(ref newWidth, ref newHeight);

                TallaTorDockingManager.MDIParent.BottomPanel.Width = newWidth;
                TallaTorDockingManager.MDIParent.BottomPanel.Height = newHeight;

                TallaTorDockingManager.MDIParent.BottomPanel.Arrange(new Rect(0, Height - TallaTorDockingManager.MDIParent.BottomPanel.Height, TallaTorDockingManager.MDIParent.BottomPanel.Width, TallaTorDockingManager.MDIParent.BottomPanel.Height));
                middleVirtualBottom -= TallaTorDockingManager.MDIParent.BottomPanel.Height;
            }

            // 2. Hidden AutoHidden Panels first
            int count = TallaTorDockingManager.GetPanelsCount();
            for (int n = 0; n < count; n++)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanel(n);
                // Auto-hide panels on this same side are refreshed rather than stacked: a panel
                // mid-animation advances its animation, otherwise only its hidden position is
                // updated.
                if (!panel.AutoHide ||
                    panel.FlexDock != FlexDock ||
                    !panel.FirstLayoutDone || panel.AnimationTimer != null)
                    continue;
                if (panel.IsAnimating)
                {
                    panel.Update();
                }
                else
                {
                    panel.UpdateAutoHidePosition();
                }

            }

            // 3. arrange the docked panels one-by-one
            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();
            // Each qualifying panel becomes a full-width strip whose bottom sits at
            // middleVirtualBottom. Continuing the example, panels of 100 and 150 get tops 176 and
            // 23, since each step also subtracts the 3-unit gap.
            int count2 = visibleDocks.Count;
            for (int pos = 0; pos < count2; pos++)
            {
                FlexPanel panel = visibleDocks[pos];
                if (panel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM &&
                    panel.FirstLayoutDone &&
                    panel.IsDocked() &&
                    !panel.AutoHide &&
                    panel.AutoHidenBar == null &&
                    !panel.Closing &&
                    !panel.IsAnimating && !panel.DuringMoving && !panel.DuringPin && !panel.DuringUnpin)
                {
                    // Only panels hosted directly here, or sheets, are placed. Pages still owned
                    // by a sheet, and sheets with no usable page, are filtered much as in
                    // CaculateHeight.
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
                        // A translating panel drives its own position through AnimatedPanel, but
                        // it still becomes the current topmost panel and uses up its strip height.
                        if (panel.IsTranslating)
                        {
                            panel.AnimatedPanel();
                        }
                        else
                        {
                            Rect newBounds = new Rect(0, middleVirtualBottom - panel.DockedHeight, Width, panel.DockedHeight);
                            panel.SetBounds(newBounds);
                            // Dividers are rebuilt, and a sheet's own children laid out, only on a
                            // full relayout outside a resize; otherwise the existing dividers just
                            // follow the new bounds.
                            if (bResizingControl || !NeedRelayout)
                                panel.UpdateAllDividersPosition();
                            else
                            {
                                TallaTorDockingManager.CreateDividers(panel, FLEX_DOCKING_ALIGN.BOTTOM);
                                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                                    ((VirtualPanelSheet)panel).LayoutChildren();
                            }
                        }
                        TallaTorDockingManager.BottomPanel = panel;
                        middleVirtualBottom -= panel.DockedHeight + 3;
                    }
                }
            }


            // 4. Create an Vertial Splitter if Necessary
            if (!bResizingControl)
            {
                // After a full relayout, the topmost panel gets one extra splitter along its top
                // edge, attached below to that panel and to nothing above.
                if (NeedRelayout)
                {
                    if (TallaTorDockingManager.BottomPanel != null)
                    {
                        bool bCreateSplitter = true;
                        if (TallaTorDockingManager.BottomPanel is VirtualPanelSheet)
                        {
                            VirtualPanelSheet sheet = TallaTorDockingManager.BottomPanel as VirtualPanelSheet;
                            List<FlexPanel> ret = sheet.GetVisiblePages(null);
                            // No splitter is added for a sheet whose single visible page is still
                            // animating.
                            if (ret.Count == 1 && ret[0].IsAnimating)
                                bCreateSplitter = false;
                        }
                        if (bCreateSplitter)
                        {
                            FlexSplitter splitter = TallaTorDockingManager.CreateDivider(TallaTorDockingManager.BottomPanel, FLEX_POSITION.FLEX_POSITION_TOP);
                            splitter.TopCtrl = null;
                            splitter.BottomCtrl = TallaTorDockingManager.BottomPanel;
                            TallaTorDockingManager.BottomPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, splitter);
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


            // fRatio runs from 1 at step 0 to 0 at MaxAnimationSteps. Expanding squares it,
            // collapsing takes its square root, and opacity is 1 - fRatio. The top is Bottom -
            // Height × (1 - fRatio), clamped between Bottom - Height (fully shown) and Bottom
            // (hidden below the frame). For example, Height 200, 10 steps, step 5, expanding:
            // fRatio 0.25, opacity 0.75, top = Bottom - 150.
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
            mdiRectLocation.Y = mdiRect.Bottom;

            double destLeft = mdiRectLocation.X;
            double destTop = mdiRectLocation.Y;
            double destWidth = this.Width;
            double destHeight = this.Height;

            destTop = mdiRectLocation.Y - ((this.Height - this.Height * fRatio));

            if (destTop >= mdiRect.Bottom)
            {
                destTop = mdiRect.Bottom;
            }
            else if (destTop <= mdiRect.Bottom - this.Height)
            {
                destTop = mdiRect.Bottom - this.Height;
            }


            destWidth = mdiRect.Width;


            if (destWidth < 0 || destHeight < 0)
                return;

            SetBoundsAtMDIFrameCoord(new Rect(destLeft, destTop, destWidth, destHeight));
        }

        /// <summary>
        /// Finds where panel sits in MDI-frame coordinates by replaying the bottom-up stacking over
        /// the docked list. The stacking starts at BottomPanel's top when it is attached and at the
        /// frame's bottom otherwise. The walk has side effects: bottom-docked sheets passed on the
        /// way are moved to their computed slot, and other bottom panels get the current width.
        /// Returns Rect.Empty when panel is never reached.
        /// </summary>
        internal Rect GetDockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
        {
            Rect result = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            // With no parent, panel gets a strip at the bottom of the frame's size, measured from
            // Height rather than Bottom; an empty frame rectangle falls through to the walk below.
            if (Parent == null)
            {
                if (!result.IsEmpty)
                    return new Rect(result.X, result.Height - panel.DockedHeight, result.Width, panel.DockedHeight);
            }

            // get the panel's width
            double dLeft = result.X;
            double dRight = result.Right;

            double dBottom = TallaTorDockingManager.MDIParent.BottomPanel.Parent == null ? result.Bottom : TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame.Top;
            // get bottom position
            double dvb = dBottom;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();

            int count = visibleDocks.Count;
            for (int pos = 0; pos < count; ++pos)
            {
                FlexPanel pPanel = visibleDocks[pos];
                if (!pPanel.IsDocked() || pPanel.AutoHide)
                    continue;

                double dWidth = dRight - dLeft;

                if (pPanel.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
                {
                    if (pPanel == panel)
                    {
                        return new Rect(dLeft, dvb - pPanel.DockedHeight, dWidth, pPanel.DockedHeight);
                    }

                    if (pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        Rect sheetRect = new Rect(dLeft, dvb - pPanel.DockedHeight, dWidth, pPanel.DockedHeight);
                        // A sheet whose bounds already match is left untouched. An unsized sheet
                        // gets its full bounds; a sized one is only moved.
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

                    dvb -= pPanel.DockedHeight + 3;
                }

                // With bIndividual false, a page of a sheet is located through that sheet. A sheet
                // with no usable size falls back to its own slot: once a bottom-docked sheet has
                // taken dvb down by DockedHeight + 3, dvb + 3 is that sheet's top.
                if (!bIndividual && pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                {
                    VirtualPanelSheet sheet = pPanel as VirtualPanelSheet;
                    if (sheet.GetPageIndex(panel) != -1)
                    {
                        if (sheet.Width == 0 || sheet.Height == 0 || double.IsNaN(sheet.Width) || double.IsNaN(sheet.Height))
                        {
                            return new Rect(dLeft, dvb + 3, dWidth, pPanel.DockedHeight); // for multiple-spilitter-level-situation
                        }
                        return sheet.GetChildPanelBoundsAtMDIFrame(panel, animatedPanel);
                    }
                }
            }

            return Rect.Empty;
        }


        /// <summary>
        /// Returns the free area between the frame's top and the top of the stack formed by the
        /// bottom-docked panels among the first InsertIndex entries of the docked list, with width
        /// and height clamped to 0. InsertIndex must not exceed the list's count, or the indexer
        /// throws. With no parent, the whole frame rectangle is returned.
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
            double dTop = result.Top;

            // get bottom position
            double dvb = TallaTorDockingManager.MDIParent.BottomPanel.Parent == null ? result.Bottom : TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame.Top;
            int i = 0;

            List<FlexPanel> visibleDocks = TallaTorDockingManager.GetNormalDockedPanels();

            for (i = 0; i < TallaTorDockingManager.InsertIndex; ++i)
            {
                FlexPanel pPanel = visibleDocks[i];
                if (!pPanel.IsDocked() || pPanel.AutoHide || pPanel.FlexDock != FLEX_DOCKING_ALIGN.BOTTOM)
                    continue;
                dvb -= pPanel.DockedHeight + 3;
            }

            Rect rtRect = new Rect(dLeft, dTop, Math.Max(0, dRight - dLeft), Math.Max(0, dvb - dTop));
            return rtRect;
        }

        /// <summary>
        /// Resizes only when the recomputed height is usable and differs by at least 1: 280 to
        /// 281.2 changes Height, 280 to 280.6 does not. A NaN result never changes Height, because
        /// the difference test is false for NaN. bForceCallBase still reaches the base when nothing
        /// changed.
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

        protected override void UpdateExtendedPanel()
        {
            TallaTorDockingManager.MDIParent.BottomExtendedPanel.UpdateExpander();
        }
    }

}
