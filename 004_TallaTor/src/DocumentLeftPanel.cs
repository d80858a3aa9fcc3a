/*
 * Holds a document's left-side strip of docked toolbars, kept as a list of virtual tool strips
 * that may be shared with other panels. Measuring sums the strips' sizes, and arranging packs the
 * strips whose Parent is this panel against the right edge, walking the list from the last strip
 * back to the first. Drag-and-drop helpers map the mouse position in MDI-frame coordinates to an
 * anchor, an insert position or a strip. Update derives the panel height from the owning document,
 * minus its caption and bottom panels and borders, and refreshes the document whenever the size
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    class DocumentLeftPanel : SidePanel
    {
        /// <summary>
        /// Owning document; ParentID, Update and the bounds fallback all read it, so it must be set
        /// before those run.
        /// </summary>
        private FlexDocument m_Document;

        public DocumentLeftPanel()
        {
            this.FlexDock = FLEX_DOCKING_ALIGN.LEFT;
        }

        static DocumentLeftPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentLeftPanel), new FrameworkPropertyMetadata(typeof(DocumentLeftPanel)));
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // A new visual parent invalidates any earlier layout, so the initial-measure flag is
            // cleared and the owning document is refreshed to lay the panel out again.
            TallaTorUtil.SetPassInitialMeasure(this, false);
            if (this.ParentDocument != null)
            {
                FlexDocument doc = this.ParentDocument;
                doc.Refresh();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent == null) 
                return; 
            // Background is painted only when the panel sits directly inside a FlexDocument.
            if(!(this.Parent is FlexDocument))
                return;

            Rect rect = new Rect(0, 0, this.Width, this.Height);
            drawingContext.DrawRectangle(this.Background, null, rect);
        }

        #region "Callable Methods"
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            if (this.InternalChildren.Contains(bar))
                return;
            this.InternalChildren.Add(bar);
        }

        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!this.InternalChildren.Contains(bar))
                return false;

            this.InternalChildren.Remove(bar);
            return true;
        }

        internal double MeasureSize()
        {
            return MeasureToolBarAreaWidth();
        }

        protected double MeasureToolBarAreaWidth()
        {
            double nTotalWidth = 0.0;
            foreach (VirtualToolStrip strip in m_lsVirtualToolStrips)
            {
                // A strip holding a single toolbar that is animating adds nothing to the total, so
                // the panel does not grow while that toolbar moves.
                if (strip.GetToolBarsCount() == 1 && strip.GetToolBar(0).IsAnimating) // Exceptional case for animating toolbar
                    continue;

                double nWidth = strip.MeasureHeight();
                nTotalWidth += nWidth;
            }
            return nTotalWidth;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Strips whose Parent is another element are skipped here, because that parent sizes
            // them; owned strips take their MeasureHeight value as Width and fill the panel's
            // Height.
            foreach(VirtualToolStrip strip in m_lsVirtualToolStrips) // Multi toolbars may share same virtual toolstrip
            {
                if (strip != null && strip.Parent == this)
                {
                    double nWidth = strip.MeasureHeight();
                    strip.Width = nWidth;
                    strip.Height = this.Height;
                }
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Without a fixed Width there is no right edge to pack from.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
                return arrangeSize;

            TallaTorUtil.SetPassInitialMeasure(this, true);

            double nX = this.Width;
            int num = m_lsVirtualToolStrips.Count;
            // Walking backwards from the right edge keeps the list order left to right: with Width
            // 60 and strips 20 and 25 wide, strip 1 spans 35–60 and strip 0 spans 15–35. A strip
            // that is translating animates itself instead of taking fixed bounds, but still uses
            // up its width.
            for (int i = num - 1; i >= 0; i--) // Multi toolbars may share same virtual toolstrip
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip != null && strip.Parent == this)
                {
                    if (strip.IsTranslating)
                    {
                        strip.AnimatedVirtualToolStrip();
                    }
                    else
                    {
                        Rect rectBounds = new Rect(nX - strip.Width, 0, strip.Width, strip.Height);
                        strip.Bounds = rectBounds;
                    }
                    nX -= strip.Width;
                }
            }
            return arrangeSize;
        }

        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            // Anchor X is the left edge of the first strip under the mouse, or the document's left
            // edge inside all margins when none is hit.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            int num = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < num; i++)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.HitTest(ptMousePosAtMDIFrame))
                {
                    Point ptAtMDIFrame = strip.BoundsAtMDIFrame.TopLeft;
                    return ptAtMDIFrame.X;
                }
            }
            FlexDocument doc = this.Parent as FlexDocument;
            Rect rect = doc.BoundsExcludeAllMarginsAtMDIFrame;
            return rect.Left;
        }

        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            int num = m_lsVirtualToolStrips.Count;
            if (num == 0)
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            for (int i = 0; i < num; i++)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = strip;
                    Rect rect = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double start = rect.Left;
                    double width = rect.Width;

                    // A hit in the left third of a strip means inserting in front at toolbar index
                    // 0: a strip at 100 that is 30 wide gives front for x below 110. Elsewhere the
                    // index from the strip's own test is kept.
                    if (ptMousePosAtMDIFrame.X < start + width / 3)
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0;
                    }
                    else
                        nInsertPos = ToolBarInsertPos.INSERT;

                    return true;
                }
            }
            return false;
        }
        
        internal FlexDocument ParentDocument 
        {
            get { return m_Document; }
            set 
            {
                m_Document = value;
                // The document is also stored in Tag, so code that holds only the panel can reach
                // it.
                this.Tag = m_Document;
            }
        }

        protected override long ParentID
        {
            get { return m_Document.ID; }
        }

        internal void RestoreSelectedPageOwnedAccessories(FlexDocument selectedPage)
        {
            if (this.ParentDocument == null)
                return;

            // Remove accessories which are not owned by the selected page
            FlexDocument doc = this.ParentDocument;
            long id = doc.ID;
            int num = m_lsVirtualToolStrips.Count;

            // Iterating backwards lets strips be removed from the list without skipping any; each
            // strip not originally owned by this document is dropped and its toolbars are
            // restored.
            for (int i = num - 1; i >= 0; i--)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.OriginalParentID != id)
                {
                    m_lsVirtualToolStrips.Remove(strip);
                    strip.RestoreAllToolBars();
                }
            }
        }

        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int num = m_lsVirtualToolStrips.Count;
            // Appends in reverse list order, so the last strip comes first in the caller's list.
            for (int i = num - 1; i >= 0; i--)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                lsVirtualToolStrips.Add(strip);
            }
        }

        internal void SaveToolBarsSettings()
        {
            // With no document the ID is −1, and only strips whose OriginalParentID matches that
            // value save their settings.
            long nParentDocID = -1;
            if (this.ParentDocument != null)
            {
                FlexDocument parent = this.ParentDocument;
                nParentDocID = parent.ID;
            }
            foreach (VirtualToolStrip strip in m_lsVirtualToolStrips)
            {
                if (strip.OriginalParentID == nParentDocID)
                    strip.SaveSettings();
            }
        }
        #endregion

        #region "Implement IFlexDocking"
        /// <summary>
        /// Places a toolbar of its measured size at the first available position: at the indexed
        /// strip's top-left; if that strip has no bounds, then right of the previous strip, or for
        /// index 0 at the next strip's left; then the toolbar's own bounds if it is a child; and
        /// finally just right of this panel, or at the document's client top-left when the panel
        /// has no bounds.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size size = toolbar.MeasureSize(true, nDock);

            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect rect = strip.BoundsAtMDIFrame;

                if (rect.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        strip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rect = strip.BoundsAtMDIFrame;
                        if (!rect.IsEmpty)
                        {
                            return new Rect(rect.Right, rect.Top, size.Width, size.Height);
                        }
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        strip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rect = strip.BoundsAtMDIFrame;
                        if (!rect.IsEmpty)
                        {
                            return new Rect(rect.Left, rect.Top, size.Width, size.Height);
                        }
                    }
                }
                else
                {
                    return new Rect(rect.Left, rect.Top, size.Width, size.Height);
                }
            }

            Rect rectBounds = Rect.Empty;
            if (this.InternalChildren.Contains(toolbar))
            {
                rectBounds = toolbar.BoundsAtMDIFrame;
                if (!rectBounds.IsEmpty)
                {
                    return rectBounds;
                }
            }

            rectBounds = this.BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
            {
                Rect rectClient = this.ParentDocument.ClientRectangleAtMDIFrame;
                if (rectClient.IsEmpty)
                    return Rect.Empty;
                rectBounds = new Rect(rectClient.Left, rectClient.Top, 0, 0);
            }
            return new Rect(rectBounds.Right, rectBounds.Top, size.Width, size.Height);
        }

        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement child in this.InternalChildren)
            {
                if (child != null && child is FlexToolBar)
                {
                    FlexToolBar toolBar = child as FlexToolBar;
                    // A toolbar counts as hit when the virtual strip found by its VirtualID
                    // contains the point, not the toolbar's own area.
                    VirtualToolStrip strip = TallaTorDockingManager.GetVirtualToolStripByID(toolBar.VirtualID);
                    if (strip != null && strip.HitTest(ptMousePosAtMDIFrame))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal void StopAllButtonAnimation()
        {
            if (this.InternalChildren.Count == 0)
                return;
            
            // The loop runs over a snapshot of the children, so it stays valid even if stopping an
            // animation changes InternalChildren.
            UIElement[] array = new UIElement[this.InternalChildren.Count];
            this.InternalChildren.CopyTo(array, 0);

            foreach (UIElement child in array)
            {
                if (child is FlexToolBar)
                {
                    FlexToolBar toolBar = child as FlexToolBar;
                    toolBar.StopAllButtonAnimation();
                }
                else if (child is FlexMenu)
                {
                    FlexMenu flexMenu = child as FlexMenu;
                    flexMenu.StopAllButtonAnimation();
                }
                else if (child is FlexRibbonMenu)
                {
                    FlexRibbonMenu flexRibbonMenu = child as FlexRibbonMenu;
                    flexRibbonMenu.StopAllButtonAnimation();
                }
            }
            array = null;
        }

        internal override bool Update()
        {
            if (this.m_Document == null)
                return false;

            m_Document.UpdateLeftPanel();
            if (this.Parent == null)
                return false;

            double nCaptionHeight = 0, nBottomHeight = 0;
            Rect rectBarsPanelBounds = m_Document.CaptionPanel.Bounds;
            // Caption and bottom panels only take up height once they have bounds: document 400,
            // caption 24, bottom 20 and border 1 give 400 − 24 − 20 − 2 = 354.
            nCaptionHeight = rectBarsPanelBounds.IsEmpty ? 0 : m_Document.CaptionPanel.Height;
            nBottomHeight = m_Document.BottomPanel.Bounds.IsEmpty ? 0 : m_Document.BottomPanel.Height;
            double height = (m_Document.Height - nCaptionHeight - nBottomHeight) - m_Document.BorderThickness * 2;
            double width = MeasureSize();
            if (width < 0 || Double.IsNaN(width))
                return false;

            // A change under one unit is ignored to avoid refresh loops from rounding; a resize or
            // an auto (NaN) size triggers a document refresh before the panel refreshes itself.
            if (Math.Abs(width - this.Width) >= 1.0 || Math.Abs(height - this.Height) >= 1.0 || Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
            {
                this.Width = width;
                this.Height = height;
                m_Document.Refresh();
            }

            Refresh();
            ForceUpdate = false;
            return true;
        }

        internal override bool UpdateParent()
        {
            if (this.m_Document == null)
                return false;

            m_Document.Refresh();
            return base.UpdateParent();
        }

        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get { return TOOLBAR_PARENT_TYPE.DOCUMENT; }
        }


        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_Document == null || m_Document.DocumentSettings == null)
                return;

            // The document's historical virtual strip IDs are copied to a list, reworked by the
            // base overload with this document's ID, and stored back.
            List<long> arrHistVIDs = m_Document.DocumentSettings.HistVIDs_L.ToList<long>();
            m_Document.DocumentSettings.HistVIDs_L = UpdateHistoricalVirtualToolStripsID(arrHistVIDs, m_Document.ID);
        }

        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                // Without a document the base class's dock is reported; otherwise the document's
                // own dock.
                if (m_Document == null)
                    return base.FlexDockOfParent;
                return m_Document.FlexDock;
            }
        }
        #endregion
    }
}
