/*
 * A bottom-docked panel of a FlexDocument that holds toolbars and stacks virtual toolstrips
 * vertically, and answers drag-and-drop placement queries for toolbars. Update sets the panel's
 * size: the width comes from the document and the height is the sum of the strips' measured
 * heights. Layout then runs in two steps: MeasureOverride gives each strip the full panel width
 * and its own height, and ArrangeOverride places the strips one below another. The drop helpers
 * read the mouse position in MDI frame coordinates and compare it with the strips' bounds in that
 * same frame. ParentDocument must be assigned before Update, ParentID or the settings methods can
 * do useful work.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;

namespace TallaTor
{
    /*******************************************************/
    /*                      DocumentBottomPanel            */
    /*******************************************************/
    internal class DocumentBottomPanel : SidePanel
    {
        /// <summary>
        /// Set through ParentDocument, which also copies it into Tag; Update, UpdateParent and
        /// FlexDockOfParent read this field directly.
        /// </summary>
        private FlexDocument m_Document;	// the document which the panel belongs to.

        /// <summary>
        /// Only fixes the docking alignment; the owning document is attached later through
        /// ParentDocument.
        /// </summary>
        public DocumentBottomPanel()
        {
            FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
        }

        /// <summary>
        /// Makes WPF look up a style keyed to DocumentBottomPanel itself rather than reusing the
        /// base panel's style.
        /// </summary>
        static DocumentBottomPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentBottomPanel),
                new FrameworkPropertyMetadata(typeof(DocumentBottomPanel)));
        }

        /// <summary>
        /// Draws the background only when the logical parent is a FlexDocument; under any other
        /// parent, or none, nothing is painted.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent == null)
            {
                return;
            }
            if (!(this.Parent is FlexDocument))
            {
                return;
            }

            // Uses the explicit Width and Height that Update assigns, so nothing visible is drawn
            // while they are still unset (NaN).
            Rect rect = new Rect(0, 0, Width, Height);
            drawingContext.DrawRectangle(Background, null, rect);
        }

        /// <summary>
        /// Adding a bar that is already a child does nothing, so a bar never appears twice in
        /// Children.
        /// </summary>
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            if (Children.Contains(bar))
            {
                return;
            }
            Children.Add(bar);
        }

        /// <summary>
        /// Returns false when the bar was not a child, so callers can tell whether anything was
        /// removed.
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!Children.Contains(bar))
            {
                return false;
            }
            Children.Remove(bar);
            return true;
        }

        /// <summary>
        /// The panel's height is the total height of its virtual toolstrips; Update uses this as
        /// the new Height.
        /// </summary>
        internal double MeasureSize()
        {
            return MeasureToolBarAreaHeight();
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Clears the initial-measure flag after re-parenting; ArrangeOverride sets it again
            // once it arranges with a valid size.
            TallaTorUtil.SetPassInitialMeasure(this, false);
            // Asks the owning document to relayout so that it takes the moved panel into account.
            if (ParentDocument != null)
            {
                FlexDocument fdoc = ParentDocument;
                fdoc.Refresh();
            }
        }

        /// <summary>
        /// Measures the child elements of a System.Windows.Controls.Panel in anticipation
        /// of arranging them during the System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size)
        /// pass.
        /// </summary>
        /// <param name="availableSize">
        /// The available size that parent elements can give to child elements. A child
        /// element can request a larger space than what is available; the provided size
        /// is only a suggestion and child elements can request more space than is available.
        /// </param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its
        /// calculations of the allocated sizes for child elements.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Only strips whose Parent is this panel are sized; each one gets the panel width and
            // its own measured height before the base measure runs.
            foreach (VirtualToolStrip cs in m_lsVirtualToolStrips)
            {
                if (cs == null)
                {
                    continue;
                }

                if (cs.Parent == this)
                {
                    double nHeigth = cs.MeasureHeight();
                    cs.Width = Width;
                    cs.Height = nHeigth;
                }
            }

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// When implemented in a derived class, positions child elements and determines
        /// a size for a System.Windows.FrameworkElement derived class.
        /// </summary>
        /// <param name="arrangeSize">
        /// The final area within the parent that this object should use to arrange itself
        /// and its children.
        /// </param>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Until Update has given the panel an explicit size, arranging places no strips and
            // the initial-measure flag stays false.
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return arrangeSize;
            }

            TallaTorUtil.SetPassInitialMeasure(this, true);

            double nTop = 0;
            int nCount = m_lsVirtualToolStrips.Count;
            // Walks the list backwards, so the last strip sits at the top. For example, strips 0,
            // 1 and 2 with heights 24, 30 and 24 are placed with strip 2 at y=0, strip 1 at y=24
            // and strip 0 at y=54.
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip cs = m_lsVirtualToolStrips[i];
                if (cs == null)
                {
                    continue;
                }

                if (cs.Parent == this)
                {
                    // A strip that is translating animates itself instead of taking fixed bounds,
                    // but it still uses up its height in the stack.
                    if (cs.IsTranslating)
                    {
                        cs.AnimatedVirtualToolStrip();
                    }
                    else
                    {
                        Rect bounds = new Rect(0, nTop, cs.Width, cs.Height);
                        cs.Bounds = bounds;
                    }

                    nTop += (cs.Height);
                }
            }

            return arrangeSize;
        }

        /// <summary>
        /// Measure the height of all virtual toolstrips
        /// </summary>
        protected double MeasureToolBarAreaHeight()
        {
            // Despite its name, this variable adds up heights, not widths.
            double nColumnWidth = 0;
            foreach (VirtualToolStrip cs in m_lsVirtualToolStrips)
            {
                // A strip whose only toolbar is animating adds nothing, so the panel height leaves
                // out a toolbar that is in motion.
                if (cs.GetToolBarsCount() == 1 && cs.GetToolBar(0).IsAnimating)
                {
                    continue;
                }
                double nVirtualToolStripHeight = cs.MeasureHeight();
                nColumnWidth += nVirtualToolStripHeight;
            }
            return nColumnWidth;
        }

        /// <summary>
        /// Get the returned toolbar anchor position (top) at MDI frame due to the left button up
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            // Returns the top of the first strip under the mouse, testing the strips in list
            // order.
            Point ptMousePosAtScreen = TallaTorUtil.GetMousePosAtMDIFrame();
            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip cs = m_lsVirtualToolStrips[i];
                if (cs.HitTest(ptMousePosAtScreen))
                {
                    Point anchorPos = cs.BoundsAtMDIFrame.TopLeft;
                    return anchorPos.Y;
                }
            }

            // When no strip is hit, the toolbar's bottom is placed at the document's client
            // bottom; for example, a client bottom of 600 and a toolbar height of 26 give 574.
            FlexDocument fdoc = Parent as FlexDocument;
            Rect rcClient = fdoc.BoundsExcludeAllMarginsAtMDIFrame;
            return rcClient.Bottom - toolbar.GetHeight();  // At bottom
        }

        /// <summary>
        /// Get the returned toolbar insert position due to the left button up at nDock,
        ///  if a virtual toolstrip is hit, return true; otherwise false
        /// </summary>
        internal bool GetToolBarInsertPosition(
            ref ToolBarInsertPos nInsertPos,
            ref VirtualToolStrip hitVirtualToolStrip,
            ref int nHitToolBarIndex)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            // With no strips the result is false and the ref arguments are left untouched.
            if (nCount == 0)
            {
                return false;
            }

            Point ptMousePosAtScreen = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip cs = m_lsVirtualToolStrips[i];
                // The strip's own test fills in nHitToolBarIndex when the mouse lies inside it.
                if (cs.GetToolBarInsertPosition(ptMousePosAtScreen, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = cs;
                    Rect rect = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double nTop = rect.Top, nHeight = rect.Height;
                    // Drops in the lower third of the strip insert at the front with index 0,
                    // which overrides the strip's index. For example, with top 100 and height 30
                    // the threshold is 120: y=125 gives INSERT_FRONT, while y=110 keeps INSERT and
                    // the strip's index.
                    if (ptMousePosAtScreen.Y > (nTop + (double)2 * nHeight / 3))
                    {
                        nHitToolBarIndex = 0;
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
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

        /// <summary>
        /// Setting this also stores the document in Tag.
        /// </summary>
        internal FlexDocument ParentDocument
        {
            get 
            { 
                return m_Document; 
            }
            set
            {
                m_Document = value;
                this.Tag = m_Document;
            }
        }

        /// <summary>
        /// Reads the ID of the attached document.
        /// </summary>
        protected override long ParentID
        {
            get
            {
                return m_Document.ID;
            }
        }

        internal void RestoreSelectedPageOwnedAccessories(FlexDocument selectedPage)
        {
            if (ParentDocument == null)
            {
                return;
            }
            FlexDocument fdoc = ParentDocument;
            long nTabParantID = fdoc.ID;
            int nCount = m_lsVirtualToolStrips.Count;
            // Iterates backwards because strips are removed from the list during the loop. Strips
            // whose OriginalParentID differs from this document's ID are dropped here and their
            // toolbars restored.
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip cs = m_lsVirtualToolStrips[i];
                if (cs.OriginalParentID != nTabParantID)
                {
                    m_lsVirtualToolStrips.Remove(cs);
                    cs.RestoreAllToolBars();
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, in reverse list order, which is the
        /// top-to-bottom order used by ArrangeOverride.
        /// </summary>
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip cs = m_lsVirtualToolStrips[i];
                lsVirtualToolStrips.Add(cs);
            }
        }

        internal void SaveToolBarsSettings()
        {
            // Without a document, -1 is the ID that strips are compared against.
            long nTabParantID = -1;
            if (ParentDocument != null)
            {
                FlexDocument fdoc = ParentDocument;
                nTabParantID = fdoc.ID;
            }
            foreach (VirtualToolStrip cs in m_lsVirtualToolStrips)
            {
                // Saves only the strips that originated in this document.
                if (cs.OriginalParentID == nTabParantID)
                {
                    cs.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Return the returned toolbar bounds due to the left button up at nDock
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(
            FlexToolBar toolbar,
            FLEX_DOCKING_ALIGN nDock,
            int nVirtualToolStripIndex)
        {
            // The toolbar is measured for the requested dock, and its size sets the width and
            // height of every rectangle returned below.
            Size sz = toolbar.MeasureSize(true, nDock);

            // For a valid index the result is anchored on that strip, with the toolbar's bottom
            // aligned to the strip's bottom; for example, a strip bottom of 500 and a toolbar
            // height of 26 give a top of 474.
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip vtool = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect rcAnchor = vtool.BoundsAtMDIFrame;
                if (rcAnchor.IsEmpty)
                {
                    // When the strip has no bounds yet, a neighbour is used: the previous strip
                    // when the index is positive, otherwise the next strip, each offset by one
                    // toolbar height.
                    if (nVirtualToolStripIndex > 0)
                    {
                        vtool = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rcAnchor = vtool.BoundsAtMDIFrame;
                        if (!rcAnchor.IsEmpty)
                        {
                            return new Rect(rcAnchor.Left, rcAnchor.Top + sz.Height, sz.Width, sz.Height);
                        }
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        vtool = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rcAnchor = vtool.BoundsAtMDIFrame;
                        if (!rcAnchor.IsEmpty)
                        {
                            return new Rect(
                                rcAnchor.Left, rcAnchor.Bottom + sz.Height, sz.Width, sz.Height);
                        }
                    }
                }
                else
                {
                    return new Rect(rcAnchor.Left, rcAnchor.Bottom - sz.Height, sz.Width, sz.Height);
                }
            }

            Rect rcReturn = Rect.Empty;
            // Otherwise, a toolbar that already belongs to this panel keeps its current bounds
            // when they are known.
            if (Children.Contains(toolbar))
            {
                rcReturn = toolbar.BoundsAtMDIFrame;
                if (!rcReturn.IsEmpty)
                {
                    return rcReturn;
                }
            }

            // As a last resort the toolbar is placed just above the panel's top edge.
            rcReturn = BoundsAtMDIFrame;

            if (rcReturn.IsEmpty)
            {
                // If the panel itself has no bounds, the document's left edge and client bottom
                // form a zero-size anchor; empty document bounds give Rect.Empty.
                Rect rcParantDocWnd = ParentDocument.BoundsAtMDIFrame;
                Rect rcClient = ParentDocument.ClientRectangleAtMDIFrame;
                if (rcParantDocWnd.IsEmpty || rcClient.IsEmpty)
                {
                    return Rect.Empty;
                }
                rcReturn = new Rect(rcParantDocWnd.Left, rcClient.Bottom,
                                    0, 0);
            }

            return new Rect(rcReturn.Left, rcReturn.Top - sz.Height, sz.Width, sz.Height);
        }

        /// <summary>
        ///  Check if the mouse is within a toolbar while moving FlexToolBar
        /// </summary>
        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            // Only FlexToolBar children are checked, and the hit test runs against the strip that
            // the docking manager finds by the toolbar's VirtualID, not against the toolbar
            // itself.
            foreach(UIElement uiE in Children)
            {
                if (uiE != null && uiE is FlexToolBar)
                {
                    FlexToolBar tb = uiE as FlexToolBar;
                    VirtualToolStrip vstrip = TallaTorDockingManager.GetVirtualToolStripByID(tb.VirtualID);
                    if (vstrip != null && vstrip.HitTest(ptMousePosAtMDIFrame))
                    {
                        return true;
                    }
                } 
            }
            return false;
        }

        internal void StopAllButtonAnimation()
        {
            if (Children.Count == 0)
            {
                return;
            }
            // Copies the children to an array first, so the loop does not walk Children directly
            // while animations are being stopped.
            UIElement[] Childs = new UIElement[Children.Count];
            Children.CopyTo(Childs, 0);
            foreach (UIElement u in Childs)
            {
                // Only toolbars, menus and ribbon menus have their animations stopped; other
                // children are skipped.
                if (u is FlexToolBar)
                {
                    FlexToolBar tb = u as FlexToolBar;
                    tb.StopAllButtonAnimation();
                }
                else if (u is FlexMenu)
                {
                    FlexMenu menu = u as FlexMenu;
                    menu.StopAllButtonAnimation();
                }
                else if (u is FlexRibbonMenu)
                {
                    FlexRibbonMenu rm = u as FlexRibbonMenu;
                    rm.StopAllButtonAnimation();
                }
            }
        }

        /// <summary>
        /// Update it
        /// </summary>
        internal override bool Update()
        {
            if (m_Document == null)
            {
                return false;
            }

            // The document updates its bottom panel first; the method then stops early if the
            // panel is not in the tree.
            m_Document.UpdateBottomPanel();

            if (Parent == null)
            {
                return false;
            }

            // The width is the document width minus a border on each side; for example, 800 with a
            // border of 2 gives 796.
            double nWidth = m_Document.Width - m_Document.BorderThickness * 2;
            double nHeight = MeasureSize();
            if (double.IsNaN(nHeight) || nHeight < 0)
            {
                return false;
            }

            // The size changes only when it differs by at least one unit or is still unset, which
            // avoids refreshing the document for sub-pixel changes.
            if (Math.Abs(nWidth - Width) >= 1 || Math.Abs(nHeight - Height) >= 1 ||
                double.IsNaN(Width) || double.IsNaN(Height))
            {
                Width = nWidth;
                Height = nHeight;
                m_Document.Refresh();
            }

            // The panel itself is always refreshed and ForceUpdate cleared once a valid height has
            // been measured.
            Refresh();
            ForceUpdate = false;
            return true;
        }

        internal override bool UpdateParent()
        {
            if (m_Document == null)
            {
                return false;
            }
            // Refreshes the owning document before the base class updates the parent.
            m_Document.Refresh();

            return base.UpdateParent();
        }

        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get
            {
                return TOOLBAR_PARENT_TYPE.DOCUMENT;
            }
        }

        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_Document == null || m_Document.DocumentSettings == null)
            {
                return;
            }

            // Works on a copy of the document's bottom history IDs and stores the list returned by
            // the base overload back into the settings.
            List<long> lsIDs = m_Document.DocumentSettings.HistVIDs_B.ToList();

            m_Document.DocumentSettings.HistVIDs_B =
                UpdateHistoricalVirtualToolStripsID(lsIDs, m_Document.ID);
        }

        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                // Reports the document's docking alignment, or the base value when no document is
                // attached.
                if (m_Document == null)
                {
                    return base.FlexDockOfParent;
                }
                else
                {
                    return m_Document.FlexDock;
                } 
            }
        }
    }
}
