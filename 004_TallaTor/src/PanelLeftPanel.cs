/*
 * Hosts a FlexPanel's left-docked strip of virtual tool strips (rows of docked toolbars), stacked
 * side by side across the panel's width. Measuring gives each strip its own measured thickness as
 * its width and the panel's height, and arranging places the strips from the right edge leftward,
 * walking the list from last to first. Update computes the panel width as the sum of the strip
 * thicknesses and its height from the owning FlexPanel minus the caption, the bottom panel and the
 * borders, and refreshes the owner when the size changes. The drag-and-drop helpers work in MDI
 * frame coordinates to find the strip under the mouse, where to insert a toolbar, and where a
 * toolbar would land. ParentPanel, the owning FlexPanel, supplies the IDs that decide which strips
 * belong to this panel when they are saved or restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Implements the Left Panel of a FlexPanel
    /// </summary>
    internal class PanelLeftPanel : SidePanel
    {
        /// <summary>
        /// The owning FlexPanel, which may differ from the visual Parent. Update, ParentID and
        /// settings all read it, so it must be set before they are used.
        /// </summary>
        FlexPanel m_ParentPanel;

        /// <summary>
        /// Constructor
        /// </summary>
        public PanelLeftPanel()
            : base()
        {
            this.FlexDock = FLEX_DOCKING_ALIGN.LEFT;
        }

        static PanelLeftPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelLeftPanel), new FrameworkPropertyMetadata(typeof(PanelLeftPanel)));
        }

        /// <summary>
        /// Called to draw
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent == null)
                return;

            if (!(this.Parent is FlexPanel))
                return;

            // Fills only the explicit Width × Height with Background, and only while the visual
            // parent is a FlexPanel.
            Rect bounds = new Rect(0.0, 0.0, this.Width, this.Height);
            drawingContext.DrawRectangle(this.Background, null, bounds);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // The owner is refreshed only when ParentPanel has been set; a change of visual parent
            // alone does not require it.
            if (ParentPanel != null)
            {
                FlexPanel parentPanel = ParentPanel;
                parentPanel.Refresh();       // Needs to synchronize the position of the splitter with this autohiden bar
            }
        }

        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            // Adding a bar that is already a child does nothing, so calling this again for the
            // same bar is harmless.
            if (Children.Contains(bar))
                return;

            Children.Add(bar);
        }

        /// <summary>
        /// Returns false when the bar is not a child, so callers can tell whether anything was
        /// removed.
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!Children.Contains(bar))
                return false;

            Children.Remove(bar);
            return true;
        }

        internal double MeasureSize()
        {
            return MeasureToolBarAreaWidth();
        }

        protected double MeasureToolBarAreaWidth()
        {
            double usedWidth = 0;
            // The strips are stacked across the width, so each strip's MeasureHeight (its
            // thickness) counts toward this panel's width.
            foreach (VirtualToolStrip pVirtualToolStrip in m_lsVirtualToolStrips)
            {
                // A strip whose only toolbar is animating is left out, so a toolbar in flight does
                // not widen the panel. For example, strips with thicknesses 24 and 26 give 50; if
                // the second one is animating alone, the result is 24.
                if (pVirtualToolStrip.GetToolBarsCount() == 1 && pVirtualToolStrip.GetToolBar(0).IsAnimating)
                    continue;

                double width = pVirtualToolStrip.MeasureHeight();
                usedWidth += width;
            }
            return usedWidth;
        }

        protected override System.Windows.Size MeasureOverride(Size availableSize)
        {
            double width;
            foreach (VirtualToolStrip pVirtualToolStrip in m_lsVirtualToolStrips)
            {
                // Only strips whose visual parent is this panel are sized; strips listed here but
                // hosted elsewhere keep their size.
                if (pVirtualToolStrip != null && pVirtualToolStrip.Parent == this)
                {
                    // Calculate this by caption's height
                    width = pVirtualToolStrip.MeasureHeight();
                    pVirtualToolStrip.Width = width;
                    pVirtualToolStrip.Height = this.Height;
                }
            }

            return base.MeasureOverride(availableSize);
        }

        protected override System.Windows.Size ArrangeOverride(Size arrangeSize)
        {
            // IMPORTANT: This prevent to get extra margin at left and bottom
            if ((Double.IsNaN(this.Width) || Double.IsNaN(this.Height)))    // The point is: we need a non NaN value to calculate First/Last VirtualToolStrip of this autohiden bar
                return arrangeSize;

            // NOTE: Pass Initial Measure must be on always to ensure correct position when there's many call to RefreshChildToolBars
            TallaTorUtil.SetPassInitialMeasure(this, true);       // DOCUMENT: We need to call arrange with the correct size in pixels, so we prepare them
            // Strips are placed from the right edge inward, in reverse list order. For example,
            // with Width 50 and strips [A width 24, B width 26], B goes to 24..50 and A to 0..24,
            // so the first strip in the list ends up leftmost.
            double posOfThisBar = this.Width;
            int lenToolStrips = m_lsVirtualToolStrips.Count;
            for (int i = lenToolStrips - 1; i >= 0; i--)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                if (pVirtualToolStrip != null && pVirtualToolStrip.Parent == this)
                {
                    // A strip that is moving runs its animation step instead of being given fixed
                    // bounds, but its width is still taken off the running position, so the strips
                    // to its left keep their places.
                    if (pVirtualToolStrip.IsTranslating)
                    {
                        pVirtualToolStrip.AnimatedVirtualToolStrip();
                    }
                    else
                    {
                        Rect rectBar = new Rect(posOfThisBar - pVirtualToolStrip.Width, 0, pVirtualToolStrip.Width, pVirtualToolStrip.Height);
                        pVirtualToolStrip.Bounds = rectBar;
                    }
                    posOfThisBar -= pVirtualToolStrip.Width;
                }
            }

            return arrangeSize;
        }

        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            int virtualToolStripsCount = this.m_lsVirtualToolStrips.Count;
            for (int i = 0; i < virtualToolStripsCount; i++)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                // Returns the left X, in MDI frame coordinates, of the first strip under the
                // mouse; if no strip is hit, the left edge of the owning FlexPanel's area without
                // its margins is used.
                if (pVirtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                {
                    Point ptAnchor = pVirtualToolStrip.BoundsAtMDIFrame.TopLeft;
                    return ptAnchor.X;
                }
            }

            // The fallback reads the visual parent, not ParentPanel.
            FlexPanel parent = this.Parent as FlexPanel;
            Rect parentBoundsAtMDIFrame = parent.BoundsExcludeAllMarginsAtMDIFrame;
            return parentBoundsAtMDIFrame.Left;
        }

        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            int virtualToolStripsCount = this.m_lsVirtualToolStrips.Count;
            // An empty strip list can never give an insert position, so the mouse is not read at
            // all.
            if (virtualToolStripsCount == 0)
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int i = 0; i < virtualToolStripsCount; i++)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                // The strip's own test fills nHitToolBarIndex; this panel then decides between
                // inserting at the front and inserting at that index.
                if (pVirtualToolStrip.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = pVirtualToolStrip;
                    Rect bounds = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double left = bounds.Left;
                    double width = bounds.Width;
                    // The left third of the strip's width means insert at the front. For example,
                    // with left 100 and width 30 the limit is 110, so X = 105 gives INSERT_FRONT
                    // with index 0, and X = 115 gives INSERT with the strip's index.
                    if (ptMousePosAtMDIFrame.X < left + width / 3)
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
            get { return m_ParentPanel; }
            set
            {
                // The owner is copied into Tag as well, so code that only has the element can
                // reach its owning panel.
                m_ParentPanel = value;
                this.Tag = m_ParentPanel;      // For wrapping toolbars from original parent into autohiden bars from sheets
            }
        }

        protected override long ParentID
        {
            // Reads m_ParentPanel directly, so ParentPanel must be set before this is used.
            get { return m_ParentPanel.ID; }
        }

        internal void RestoreSelectedPageOwnedAccessories(FlexPanel selectedPage)
        {
            // IMPORTANT: When clicking on the icon in the autohiden bar, the panel gets restored to its original location
            //            and then we need to go back and hide toolbars back if the selected panel is not the owner of them
            // This needs to happen before passing a message to switch panels to do the job right, as determinig the ownership later would prove unreliable at best
            if (this.ParentPanel == null)
                return;

            FlexPanel thisPage = this.ParentPanel;
            long uThisID = thisPage.ID;
            int lenToolStrips = m_lsVirtualToolStrips.Count;
            // The list is walked backward so that removing a strip does not shift the items still
            // to be visited.
            for (int i = lenToolStrips - 1; i >= 0; i--)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                if (pVirtualToolStrip.OriginalParentID != uThisID)
                {
                    m_lsVirtualToolStrips.Remove(pVirtualToolStrip);
                    // Each strip owned by another panel is taken out of this list and its toolbars
                    // are returned to that owner.
                    pVirtualToolStrip.RestoreAllToolBars();
                }
            }
        }

        /// <summary>
        /// Appends this panel's strips to the caller's list in reverse order (last strip first);
        /// the list is not cleared first.
        /// </summary>
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int lenToolStrips = m_lsVirtualToolStrips.Count;
            for (int i = lenToolStrips - 1; i >= 0; i--)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                lsVirtualToolStrips.Add(pVirtualToolStrip);
            }
        }

        internal void SaveToolBarsSettings()
        {
            // With no owner the ID stays -1, so only strips whose OriginalParentID is -1 are
            // saved.
            long parentID = -1;
            if (this.ParentPanel != null)
            {
                FlexPanel parentPanel = this.ParentPanel;
                parentID = parentPanel.ID;
            }

            foreach (VirtualToolStrip pVirtualToolStrip in m_lsVirtualToolStrips)
            {
                // Only strips that originally belong to this panel save their settings; strips
                // wrapped in from other panels are skipped.
                if (pVirtualToolStrip.OriginalParentID == parentID)
                    pVirtualToolStrip.SaveSettings();
            }
        }

        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            // The returned rectangle always has the toolbar's measured size for this dock; only
            // its position is worked out below.
            Size size = toolbar.MeasureSize(true, nDock);
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect virtualToolStripBounds = pVirtualToolStrip.BoundsAtMDIFrame;
                // A strip with no bounds yet is placed next to a neighbour: at the right edge of
                // the previous strip, or for index 0 at the left of the next strip. If the
                // neighbour has no bounds either, the lookup falls through to the fallbacks below.
                if (virtualToolStripBounds.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        pVirtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        virtualToolStripBounds = pVirtualToolStrip.BoundsAtMDIFrame;
                        if (!virtualToolStripBounds.IsEmpty)
                            return new Rect(virtualToolStripBounds.Right, virtualToolStripBounds.Top, size.Width, size.Height);
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        pVirtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        virtualToolStripBounds = pVirtualToolStrip.BoundsAtMDIFrame;
                        if (!virtualToolStripBounds.IsEmpty)
                            return new Rect(virtualToolStripBounds.Left, virtualToolStripBounds.Top, size.Width, size.Height);
                    }
                }
                else
                {
                    return new Rect(virtualToolStripBounds.Left, virtualToolStripBounds.Top, size.Width, size.Height);
                }
            }

            // Fallbacks, in order: the toolbar's own bounds if it is already a child here;
            // otherwise the right edge of this panel; otherwise, when this panel has no bounds,
            // the top-left of the owner's client area, using a zero-size rectangle so that its
            // Right equals its Left.
            Rect rect = Rect.Empty;
            if (Children.Contains(toolbar))
            {
                rect = toolbar.BoundsAtMDIFrame;
                if (!rect.IsEmpty)
                    return rect;
            }

            rect = this.BoundsAtMDIFrame;
            if (rect.IsEmpty)
            {
                Rect parentBounds = ParentPanel.ClientRectangleAtMDIFrame;
                // Rect.Empty is returned only when neither this panel nor its owner has bounds.
                if (parentBounds.IsEmpty)
                    return Rect.Empty;

                rect = new Rect(parentBounds.Left, parentBounds.Top, 0, 0);
            }
            return new Rect(rect.Right, rect.Top, size.Width, size.Height);
        }

        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement pElement in this.Children)
            {
                if (pElement != null && (pElement is FlexToolBar))
                {
                    FlexToolBar pToolBar = pElement as FlexToolBar;
                    // Each toolbar child is tested through the strip registered under its
                    // VirtualID; a toolbar with no registered strip never counts as a hit.
                    VirtualToolStrip pVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(pToolBar.VirtualID);

                    if (pVirtualToolStrip != null && pVirtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                        return true;
                }
            }

            return false;
        }

        internal void StopAllButtonAnimation()
        {
            if (this.Children.Count == 0)
                return;

            // The loop works on a snapshot of Children, so it continues even if the list changes
            // while animations are stopped.
            UIElement[] elements = new UIElement[this.Children.Count];
            this.Children.CopyTo(elements, 0);

            foreach (UIElement pElement in elements)
            {
                // Only toolbars, menus and ribbon menus have animations to stop; other children
                // are skipped.
                if (pElement is FlexToolBar)
                {
                    FlexToolBar pToolBar = pElement as FlexToolBar;
                    pToolBar.StopAllButtonAnimation();
                }
                else if (pElement is FlexMenu)
                {
                    FlexMenu pMenu = pElement as FlexMenu;
                    pMenu.StopAllButtonAnimation();
                }
                else if (pElement is FlexRibbonMenu)
                {
                    FlexRibbonMenu pMenu = pElement as FlexRibbonMenu;
                    pMenu.StopAllButtonAnimation();
                }
            }

            elements = null;
        }

        internal override bool Update()
        {
            if (m_ParentPanel == null)
                return false;

            // The owner updates its left panel before this panel measures itself; without an
            // owner, or without a visual parent afterwards, the update reports failure.
            this.m_ParentPanel.UpdateLeftPanel();

            if (this.Parent == null)
                return false;

            double captionPanelHeight, bottomPanelHeight, height, width;
            Rect bounds = m_ParentPanel.CaptionPanel.Bounds;
            // The caption and bottom panels take up height only when they have bounds. For
            // example, with an owner height of 300, a caption of 24, no bottom bounds and a border
            // of 1, the height is 300 - 24 - 0 - 2 = 274.
            captionPanelHeight = (bounds.IsEmpty ? 0 : m_ParentPanel.CaptionPanel.Height);
            bottomPanelHeight = (m_ParentPanel.BottomPanel.Bounds.IsEmpty ? 0 : m_ParentPanel.BottomPanel.Height);
            height = m_ParentPanel.Height - captionPanelHeight - bottomPanelHeight - m_ParentPanel.BorderThickness * 2; // IMPORTANT: Needs to subtract the borders to avoid overflow
            width = this.MeasureSize();
            // A negative or NaN strip width means the update fails, and ForceUpdate is left
            // unchanged.
            if (width < 0 || double.IsNaN(width))
                return false;

            // The size is only applied, and the owner only refreshed, when it changes by at least
            // one pixel or is still NaN, so sub-pixel differences do not set off another layout of
            // the owner.
            if ((Math.Abs(width - this.Width) >= 1) || (Math.Abs(height - this.Height) >= 1) || (double.IsNaN(this.Width) || double.IsNaN(this.Height)))
            {
                this.Width = width;
                this.Height = height;				// Consider the client bounds not the panel!
                m_ParentPanel.Refresh();
            }
            Refresh();

            // ForceUpdate is cleared only after a successful update.
            ForceUpdate = false;
            return true;
        }

        internal override bool UpdateParent()
        {
            if (m_ParentPanel == null)
                return false;

            // The owner is refreshed before the base update runs.
            m_ParentPanel.Refresh();
            return base.UpdateParent();
        }

        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get { return TOOLBAR_PARENT_TYPE.PANEL; }
        }

        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_ParentPanel == null)
                return;

            if (m_ParentPanel.PanelSettings == null)
                return;

            // The stored history is copied into a list, updated by the base class for this owner's
            // ID, and written back. Nothing happens without an owner or its settings.
            List<long> lsHistVIDs_L = m_ParentPanel.PanelSettings.HistVIDs_L.ToList();
            m_ParentPanel.PanelSettings.HistVIDs_L = base.UpdateHistoricalVirtualToolStripsID(lsHistVIDs_L, m_ParentPanel.ID);
        }

        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                // FlexPanelTabSheets do not have its own settings
                if (m_ParentPanel == null)
                    return base.FlexDockOfParent;
                else
                    return m_ParentPanel.FlexDock;
            }
        }
    }
}
