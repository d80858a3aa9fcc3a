/*
 * A vertical side panel on the right of a FlexPanel that holds virtual tool strips and auto-hidden
 * bars, lays the strips out side by side, and answers drag-and-drop position queries in MDI-frame
 * coordinates. Its width comes from MeasureSize, which adds up strip widths, and Update copies
 * that width and the parent's available height onto the panel, refreshing the parent when either
 * changes by a pixel or more. MeasureOverride sizes each owned strip before ArrangeOverride places
 * them from the last list entry to the first. The owner link in m_ParentPanel drives Update,
 * UpdateParent, ParentID and the settings methods, and several of them stop early when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;


namespace TallaTor
{
    /// <summary>
    /// "PanelRightPanel"是"FlexPanel"的垂直侧边栏。
    /// 它的作用是容纳"VirtualToolStrip"，用来放置虚拟工具栏。
    /// 
    /// 它的父元素可能是"FlexPanel",也可能是FlexDockingManager(在自动隐藏时候）
    /// 
    /// "UpdateParent"负责更新FlexPanel的属性，以反应PanelRightPanel的状态
    /// "Update"负责更新所有VirtualToolStrip的张大和隐藏状态
    /// 
    /// "PanelRightPanel"不设置Dock属性，它总是Right
    /// </summary>
    class PanelRightPanel : SidePanel
    {
        /// <summary>
        /// Owning panel, also mirrored into Tag by the ParentPanel setter; it can be null before
        /// the panel is attached, which the update methods check.
        /// </summary>
        FlexPanel m_ParentPanel;

        public PanelRightPanel()
        {
            // The dock side is fixed here, and nothing in this class changes it later.
            this.FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
        }

        static PanelRightPanel()
        {
            // Points the default style key at this type, so WPF looks up a theme style keyed by
            // PanelRightPanel rather than by the base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelRightPanel), new FrameworkPropertyMetadata(typeof(PanelRightPanel)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing happens only when the logical parent is a FlexPanel; under any other parent,
            // or none, not even the background is painted.
            if (this.Parent == null)
                return;

            FlexPanel panel = this.Parent as FlexPanel;
            if (panel == null)
                return;

            // Uses the explicit Width and Height, which Update assigns, rather than the laid-out
            // actual size.
            Rect effectiveArea = new Rect(0, 0, this.Width, this.Height);
            drawingContext.DrawRectangle(this.Background, null, effectiveArea);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // The explicitly assigned owner is refreshed, not the new visual parent, so the
            // FlexPanel can relayout when this panel enters or leaves the tree.
            if (this.ParentPanel != null)
            {
                FlexPanel parentPalens = this.ParentPanel;

                parentPalens.Refresh();
            }
        }

        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            // Adding the same bar twice is a no-op, so callers may add repeatedly without creating
            // duplicate children.
            if (this.Children.Contains(bar))
            {
                return;
            }

            this.Children.Add(bar);
        }

        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            // Returns false when the bar was not a child, letting callers tell whether anything
            // was removed.
            if (!this.Children.Contains(bar))
            {
                return false;
            }

            this.Children.Remove(bar);
            return true;
        }

        internal double MeasureSize()
        {
            // The panel's width is the total width of its strips; Update uses this value.
            return MeasureToolBarAreaWidth();
        }

        protected double MeasureToolBarAreaWidth()
        {
            double totalWidthOfVTS = 0;
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                // A strip holding exactly one toolbar that is animating is skipped, so a single
                // bar sliding in or out does not widen the panel; strips measuring 24, 24 and an
                // animating single-bar 30 give 48.
                if (virtualToolStrip.GetToolBarsCount() == 1
                    && virtualToolStrip.GetToolBar(0).IsAnimating)
                {
                    continue;
                }
                // On this vertical side the strip's MeasureHeight result is taken as its width.
                double width = virtualToolStrip.MeasureHeight();
                totalWidthOfVTS += width;
            }

            return totalWidthOfVTS;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Only strips whose parent is this panel are sized: each gets its measured width and
            // the panel's full height, then the base measure runs with those explicit sizes.
            // Unlike MeasureToolBarAreaWidth, animating strips are not skipped here.
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip == null)
                    continue;
                if (virtualToolStrip.Parent != this)
                    continue;
                double width = virtualToolStrip.MeasureHeight();
                virtualToolStrip.Width = width;
                virtualToolStrip.Height = this.Height;
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Until Update has assigned explicit Width and Height, arrangement is skipped and the
            // offered size is returned unchanged.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
            {
                return arrangeSize;
            }

            //Arrange every virtualToolStrip, catch TallaTorUtil.m_bPassInitialMeasure and skip for recursion
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // Running X offset. Walking the list backwards puts the last strip at X 0; with widths
            // 20, 30, 25 at indexes 0, 1, 2, strip 2 lands at 0, strip 1 at 25 and strip 0 at 55.
            double nPos = 0.0;
            int nToolStripCnt = m_lsVirtualToolStrips.Count;

            //Should from right to left( or should be bottom to top in terms composition in left side )
            for (int i = nToolStripCnt - 1; i >= 0; i--)
            {


                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                if (virtualToolStrip == null)
                    continue;
                if (virtualToolStrip.Parent != this)
                    continue;

                // A translating strip positions itself through its animation instead of receiving
                // Bounds, but its Width still advances nPos so the following strips keep their
                // slots.
                if (virtualToolStrip.IsTranslating)
                {
                    virtualToolStrip.AnimatedVirtualToolStrip();
                }
                else
                {
                    Rect bounds = new Rect(nPos, 0,
                        virtualToolStrip.Width, virtualToolStrip.Height);

                    virtualToolStrip.Bounds = bounds;

                }
                nPos += virtualToolStrip.Width;



            }

            return arrangeSize;
        }

        /// <summary>
        /// Returns an X position in MDI-frame coordinates at which a docked toolbar should be
        /// anchored, based on where the mouse currently is.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            //鼠标位置
            Point ptAnchorArrange = TallaTorUtil.GetMousePosAtMDIFrame();

            //在现有VS里面找鼠标所在的，就插在它前面
            int nCnt = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCnt; i++)
            {
                VirtualToolStrip vts=m_lsVirtualToolStrips[i];
                // The first strip under the mouse in list order wins, and its left edge becomes
                // the anchor.
                if( vts.HitTest( ptAnchorArrange ) )
                {
                    Point pos = vts.BoundsAtMDIFrame.TopLeft;
                    return pos.X;
                }
            }

            //如果没有找到，那么就放右下角
            FlexPanel panel = this.Parent as FlexPanel;
            Rect boundsAtMDIFrame = panel.BoundsExcludeAllMarginsAtMDIFrame;
            // With no strip hit, the anchor is the parent's right inner edge minus the toolbar's
            // GetHeight value.
            return boundsAtMDIFrame.Right - toolbar.GetHeight();
        }


        /// <summary>
        /// The ref arguments are written only when a strip claims the mouse point; the result is
        /// false for an empty list or when no strip claims it.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            int nCnt = m_lsVirtualToolStrips.Count;
            if (nCnt == 0)
            {
                return false;
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int i = 0; i < nCnt; i++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                // The strip itself fills nHitToolBarIndex when it claims the point.
                if (vts.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = vts;

                    //需要判断，是否要插入到VirtualToolStrip的前面
                    double VirtualTSLeftPos = hitVirtualToolStrip.BoundsAtMDIFrame.Left;
                    double VirtualTSWidth = hitVirtualToolStrip.BoundsAtMDIFrame.Width;
                    // The right third of a hit strip means inserting in front; with left 100 and
                    // width 30 the threshold is 120, so X 125 gives INSERT_FRONT with the index
                    // reset to 0, while X 110 gives INSERT and keeps the strip's index.
                    if (ptMousePosAtMDIFrame.X > VirtualTSLeftPos + 2.0 * VirtualTSWidth / 3.0)
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0;
                    }
                    else
                    {
                        nInsertPos = ToolBarInsertPos.INSERT;
                    }

                    return true;
                }
            }

            return false;
        }


        internal FlexPanel ParentPanel
        {
            get
            {
                return m_ParentPanel;
            }
            set
            {
                m_ParentPanel = value;

                // Tag always follows the owner, so code holding only the element can reach the
                // FlexPanel.
                this.Tag = m_ParentPanel;
            }
        }

        protected override long ParentID
        {
            get
            {
                // This side panel reports its owner's ID as its parent ID.
                return m_ParentPanel.ID;
            }
        }

        internal void RestoreSelectedPageOwnedAccessories(FlexPanel selectedPage)
        {
            if (this.ParentPanel == null)
            {
                return;
            }

            FlexPanel panel = this.ParentPanel;
            long nID = panel.ID;

            //Restore other pages' virtual toolstrips
            int nToolStripCnt = m_lsVirtualToolStrips.Count;
            // Strips whose OriginalParentID differs from the current owner's ID are removed and
            // their toolbars handed back through RestoreAllToolBars; the backward loop keeps
            // Remove from shifting entries not yet visited.
            for (int i = nToolStripCnt - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                if (virtualToolStrip.OriginalParentID != nID)
                {
                    //Remove this virtual strip
                    m_lsVirtualToolStrips.Remove(virtualToolStrip);

                    //Restore toolbar to its original parent
                    virtualToolStrip.RestoreAllToolBars();
                }
            }
        }

        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int nToolStripCnt = m_lsVirtualToolStrips.Count;
            // Appends to the caller's list without clearing it, last strip first, which matches
            // the order ArrangeOverride places them.
            for (int i = nToolStripCnt - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];

                lsVirtualToolStrips.Add(virtualToolStrip);
            }
        }

        internal void SaveToolBarsSettings()
        {
            // Stays -1 with no owner, in which case only strips whose OriginalParentID is -1 save
            // their settings.
            long nOriginalParentID = -1;
            if (this.ParentPanel != null)
            {
                FlexPanel panelSelected = this.ParentPanel;
                nOriginalParentID = panelSelected.ID;
            }

            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip.OriginalParentID != nOriginalParentID)
                    continue;
                virtualToolStrip.SaveSettings();
            }

        }

        /// <summary>
        /// Falls through a cascade: the target strip, then its previous or next neighbour when its
        /// bounds are empty, then the toolbar's own bounds if it is a child, then this panel's
        /// bounds, then the owner's client rectangle, and finally Rect.Empty.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {

            // The toolbar is measured for the requested dock side, and that size is used by every
            // branch below.
            Size toolbarSize = toolbar.MeasureSize(true, nDock);

            {
                //Find a position
                VirtualToolStrip virtualToolStrip;
                Rect targetRect;
                if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
                {

                    // try to insert at the target virtualToolStrip
                    virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                    targetRect = virtualToolStrip.BoundsAtMDIFrame;
                    if (targetRect.IsEmpty)
                    {
                        if (nVirtualToolStripIndex > 0)
                        {
                            //if failed, use the previous toolstrip
                            virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                            targetRect = virtualToolStrip.BoundsAtMDIFrame;
                            if (!targetRect.IsEmpty)
                            {
                                // The previous strip lies to the right in the arrangement, so the
                                // toolbar is placed flush against its left edge.
                                return new Rect(targetRect.Left - toolbarSize.Width, targetRect.Top, toolbarSize.Width, toolbarSize.Height);
                            }
                        }
                        else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                        {
                            //if failed, use the next toolstrip (right/bottom)
                            virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                            targetRect = virtualToolStrip.BoundsAtMDIFrame;
                            if (!targetRect.IsEmpty)
                            {
                                return new Rect(targetRect.Right, targetRect.Top, toolbarSize.Width, toolbarSize.Height);
                            }
                        }
                    }
                    else
                    {
                        // Right-aligned inside the target strip; with a target right edge of 500
                        // and toolbar width 24, the left is 476.
                        return new Rect(targetRect.Right - toolbarSize.Width, targetRect.Top, toolbarSize.Width, toolbarSize.Height);
                    }
                }
            }

            Rect rect = Rect.Empty;
            // Reached when the index is out of range or neither neighbour had usable bounds.
            if (this.Children.Contains(toolbar))
            {
                rect = toolbar.BoundsAtMDIFrame;
                if (!rect.IsEmpty)
                {
                    //Use its current position
                    return rect;
                }
            }

            //If this flexToolBar doesn't have current position,  use its parent's clientRect

            rect = this.BoundsAtMDIFrame;
            if (rect.IsEmpty)
            {
                //若它还没有显示，那么用其父元素，不考虑layoutsettings的因素
                Rect rectParentAtMDIFrame = this.ParentPanel.ClientRectangleAtMDIFrame;
                if (rectParentAtMDIFrame.IsEmpty)
                {
                    return Rect.Empty;
                }

                // A zero-size anchor at the owner's top-right corner, so the toolbar ends up just
                // inside the owner's right client edge.
                rect = new Rect(rectParentAtMDIFrame.Right, rectParentAtMDIFrame.Top, 0, 0);
            }

            return new Rect(rect.Left - toolbarSize.Width, rect.Top, toolbarSize.Width, toolbarSize.Height);
        }

        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement childElem in this.Children)
            {
                if (childElem == null)
                    continue;
                if (!(childElem is FlexToolBar))
                    continue;

                FlexToolBar childToolBar = childElem as FlexToolBar;
                // Hit-testing uses the whole virtual strip found by the toolbar's VirtualID, so a
                // point anywhere on the strip counts; only FlexToolBar children take part.
                VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(childToolBar.VirtualID);
                if (virtualToolStrip == null)
                    continue;

                if (virtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                {

                    return true;
                }
            }

            return false;
        }

        internal void StopAllButtonAnimation()
        {
            if (this.Children.Count == 0)
                return;

            // Children are copied first so the loop walks an array rather than the live
            // collection, even if a stop call changes the children.
            UIElement[] lsToolbars = new UIElement[this.Children.Count];
            this.Children.CopyTo(lsToolbars, 0);

            foreach (UIElement arrangedElem in lsToolbars)
            {
                if (arrangedElem is FlexToolBar)
                {
                    FlexToolBar toolBar = arrangedElem as FlexToolBar;
                    toolBar.StopAllButtonAnimation();
                }
                else if (arrangedElem is FlexMenu)
                {
                    FlexMenu menu = arrangedElem as FlexMenu;
                    menu.StopAllButtonAnimation();
                }
                else if (arrangedElem is FlexRibbonMenu)
                {
                    FlexRibbonMenu ribbonMenu = arrangedElem as FlexRibbonMenu;
                    ribbonMenu.StopAllButtonAnimation();
                }
            }
        }

        internal override bool Update()
        {
            if (m_ParentPanel == null)
                return false;

            // The owner updates its right-panel state before this panel reads its size.
            m_ParentPanel.UpdateRightPanel();

            //If hasn't been added to the visual root node yet
            if (this.Parent == null)
                return false;

            double captionHeight, bottomHeight, nAvailHeight, nCaptionWidth;

            captionHeight = m_ParentPanel.CaptionPanel.Bounds.IsEmpty ? 0 : m_ParentPanel.CaptionPanel.Height;
            bottomHeight = m_ParentPanel.BottomPanel.Bounds.IsEmpty ? 0 : m_ParentPanel.BottomPanel.Height;

            // Height left between the caption and bottom panels inside the border; parent height
            // 400, caption 24, no bottom panel and border 2 give 372.
            nAvailHeight = m_ParentPanel.Height - captionHeight - bottomHeight - m_ParentPanel.BorderThickness * 2;

            nCaptionWidth = MeasureSize();

            // A negative or NaN width makes Update report failure without touching the size.
            if (nCaptionWidth < 0 || Double.IsNaN(nCaptionWidth))
                return false;

            // The one-pixel tolerance avoids refreshing the owner for sub-pixel changes, and NaN
            // forces the first assignment. The owner is refreshed only when the size changes,
            // while this panel is always refreshed and ForceUpdate cleared.
            if (Math.Abs(nCaptionWidth - this.Width) >= 1.0 || Math.Abs(nAvailHeight - this.Height) >= 1.0 || Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
            {
                this.Width = nCaptionWidth;
                this.Height = nAvailHeight;
                m_ParentPanel.Refresh();
            }

            this.Refresh();
            this.ForceUpdate = false;
            return true;
        }

        internal override bool UpdateParent()
        {
            if (m_ParentPanel == null)
                return false;

            // The owner is refreshed before the base class updates its own parent state.
            m_ParentPanel.Refresh();

            return base.UpdateParent();
        }

        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get { return TOOLBAR_PARENT_TYPE.PANEL; }
        }

        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_ParentPanel == null || m_ParentPanel.PanelSettings == null)
                return;

            // The right-side history IDs are copied to a list, updated against the owner's ID by
            // the base helper, and the result is stored back into the settings.
            List<long> histVirtualToolStripIDs = m_ParentPanel.PanelSettings.HistVIDs_R.ToList();

            m_ParentPanel.PanelSettings.HistVIDs_R = UpdateHistoricalVirtualToolStripsID(histVirtualToolStripIDs, m_ParentPanel.ID);
        }

        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                // Without an owner the base class decides the dock side; otherwise the owner's own
                // dock side is reported.
                if (m_ParentPanel == null)
                {
                    return base.FlexDockOfParent;
                }

                return m_ParentPanel.FlexDock;
            }

        }
    }
}
