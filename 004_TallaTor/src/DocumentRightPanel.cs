/*
 * Right-hand side panel of a FlexDocument that hosts virtual tool strips and auto-hidden bars.
 * Update derives the panel size from the owning document: the width is the sum of the strips'
 * measured sizes, and the height is what the caption, bottom panel and borders leave.
 * MeasureOverride and ArrangeOverride then lay the strips out from left to right, going through
 * the strip list backwards. The drag helpers work in MDI-frame coordinates to find anchor points,
 * insert positions and toolbar bounds. The save and restore members act only on strips whose
 * OriginalParentID matches the owning document's ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    internal class DocumentRightPanel : SidePanel
    {
        /// <summary>
        /// Owning document, set through ParentDocument; Update, UpdateParent and the history update
        /// return early while it is null, but ParentID reads it directly.
        /// </summary>
        private FlexDocument mDocument;

        #region Constructor
        /// <summary>
        /// Fixes this panel's docking side as RIGHT for everything it inherits from SidePanel.
        /// </summary>
        public DocumentRightPanel()
        {
            FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
        }

        /// <summary>
        /// Overrides the default style key so WPF looks up a style keyed by this type instead of
        /// the base panel's.
        /// </summary>
        static DocumentRightPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentRightPanel),
                    new FrameworkPropertyMetadata(typeof(DocumentRightPanel)));

        }
        #endregion Constructor

        #region WPF related

        #region Layout

        /// <summary>
        /// Re-parenting clears the pass-initial-measure flag, which ArrangeOverride sets again on
        /// the next arrange, and refreshes the document so it lays out again with the panel in its
        /// new place.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            TallaTorUtil.SetPassInitialMeasure(this, false);

            if (ParentDocument != null)
            {
                FlexDocument doc = ParentDocument;
                doc.Refresh();
            }
        }

        /// <summary>
        /// Paints the background only when the panel sits directly inside a FlexDocument; in any
        /// other parent nothing is drawn.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Parent == null)
                return;
            if (!(Parent is FlexDocument))
                return;

            Rect rect = new Rect(0, 0, Width, Height);
            drawingContext.DrawRectangle(Background, null, rect);
        }
        #endregion Layout

        #endregion WPF related

        #region All Auto-Hiden Bars

        /// <summary>
        /// Adding a bar that is already a child is ignored, so no duplicate child is created.
        /// </summary>
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            if (Children.Contains(bar))
                return;

            Children.Add(bar);
        }

        /// <summary>
        /// Remove auto-hiden bar from the right panel
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!(Children.Contains(bar)))
                return false;

            Children.Remove(bar);
            return true;
        }
        #endregion All Auto-Hiden Bars

        #region AutoSize

        internal double MeasureSize()
        {
            return MeasureToolBarAreaWidth();
        }

        /// <summary>
        /// Strips stand vertically on this side, so each strip's MeasureHeight is its horizontal
        /// extent. A strip whose only toolbar is animating adds nothing. For example, strips
        /// measuring 24 and 30 with the second one animating give 24.
        /// </summary>
        protected double MeasureToolBarAreaWidth()
        {
            double dWidth = 0;
            double dToolbarWidth;
            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                if (vts.GetToolBarsCount() == 1)
                {
                    if (vts.GetToolBar(0).IsAnimating)
                        continue;
                }

                dToolbarWidth = vts.MeasureHeight();
                dWidth += dToolbarWidth;
            }

            return dWidth;
        }
        #endregion AutoSize

        #region Layout
        /// <summary>
        /// Sizes each strip hosted here: its width becomes its measured extent, and its height
        /// becomes the panel height. Null strips and strips now parented elsewhere are skipped.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double dToolbarWidth;
            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                if (vts == null)
                    continue;

                if (vts.Parent != this)
                    continue;

                dToolbarWidth = vts.MeasureHeight();
                vts.Width = dToolbarWidth;
                vts.Height = Height;
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Width and Height stay NaN until Update has sized the panel, so arranging is skipped
            // until then.
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return arrangeSize;

            TallaTorUtil.SetPassInitialMeasure(this, true);

            double dx = 0;

            int nCount = m_lsVirtualToolStrips.Count;
            // Walks the list backwards, so the last strip lands at x = 0 and the first one sits at
            // the outer edge. For example, list [A(20), B(30)] places B at 0 to 30 and A at 30 to
            // 50. A translating strip animates instead of getting bounds, but dx still advances by
            // its width.
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                if (vts == null)
                    continue;

                if (vts.Parent != this)
                    continue;

                if (vts.IsTranslating)
                    vts.AnimatedVirtualToolStrip();
                else
                {
                    Rect rect = new Rect(dx, 0, vts.Width, vts.Height);
                    vts.Bounds = rect;
                }

                dx += vts.Width;
            }

            return arrangeSize;
        }
        #endregion Layout

        #region Docking Toolbar

        /// <summary>
        /// Gives the left X of the strip under the mouse. Otherwise it gives the document's inner
        /// right edge minus the toolbar's height, which is the toolbar's width on this side. The
        /// Parent must be a FlexDocument when no strip is hit.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point ptPos = TallaTorUtil.GetMousePosAtMDIFrame();

            int nCount = m_lsVirtualToolStrips.Count;
            int i;
            for (i = 0; i < nCount; i++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                if (vts.HitTest(ptPos))
                {
                    Point ptTopLeft = vts.BoundsAtMDIFrame.TopLeft;
                    return ptTopLeft.X;
                }
            }

            FlexDocument document = Parent as FlexDocument;
            Rect rtBound = document.BoundsExcludeAllMarginsAtMDIFrame;

            return rtBound.Right - toolbar.GetHeight();
        }

        /// <summary>
        /// Takes the first strip that accepts the mouse position. A point in the outer third of
        /// that strip's width means INSERT_FRONT at index 0; anywhere else means INSERT at the
        /// index the strip reported. Example: left 100 and width 30 give a threshold of 120, so X =
        /// 125 gives INSERT_FRONT. With no strips or no hit it returns false and leaves nInsertPos
        /// and hitVirtualToolStrip unchanged.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            int nVirtualToolStrips = m_lsVirtualToolStrips.Count;
            if (nVirtualToolStrips == 0)
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            int i = 0;
            for (i = 0; i < nVirtualToolStrips; i++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                if (vts.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = vts;
                    Rect bound = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double dLeft = bound.Left;
                    double dWidth = bound.Width;
                    if (ptMousePosAtMDIFrame.X > dLeft + 2.0 * dWidth / 3.0)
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
        #endregion Docking Toolbar

        #region Parent

        /// <summary>
        /// Setting the document also stores it in Tag, so code holding only the element can reach
        /// the document.
        /// </summary>
        internal FlexDocument ParentDocument
        {
            get { return mDocument; }
            set
            {
                mDocument = value;
                Tag = mDocument;
            }
        }


        /// <summary>
        /// Requires ParentDocument to be set, because mDocument is read without a null check.
        /// </summary>
        protected override long ParentID
        {
            get { return mDocument.ID; }
        }
        #endregion Parent

        #region Save and Load

        /// <summary>
        /// Goes backwards because it removes from the list it walks. Strips owned by another page
        /// are dropped from this panel and told to restore all their toolbars.
        /// </summary>
        internal void RestoreSelectedPageOwnedAccessories(FlexDocument selectedPage)
        {
            if (ParentDocument == null)
                return;

            FlexDocument clientPage = ParentDocument;
            long nPageID = clientPage.ID;
            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                if (vts.OriginalParentID != nPageID)
                {
                    m_lsVirtualToolStrips.Remove(vts);
                    vts.RestoreAllToolBars();
                }
            }
        }

        /// <summary>
        /// Appends the strips in reverse list order, which is the same left-to-right order
        /// ArrangeOverride uses.
        /// </summary>
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[i];
                lsVirtualToolStrips.Add(vts);
            }
        }

        /// <summary>
        /// Without a parent document nParentID stays -1, so only strips whose OriginalParentID is
        /// -1 are saved.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            long nParentID = -1;
            if (ParentDocument != null)
            {
                FlexDocument fd = ParentDocument;
                nParentID = fd.ID;
            }

            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                if (vts.OriginalParentID != nParentID)
                    continue;

                vts.SaveSettings();
            }
        }
        #endregion Save and Load

        #region VirtualToolStrip Related

        #region Auto-Drag
        /// <summary>
        /// Estimates where a toolbar of the measured size would sit. With a valid index it goes
        /// flush against that strip's right edge. If that strip has no bounds yet, it goes left of
        /// the previous strip, or right of the next one when the index is 0. For example, a strip
        /// right edge of 500 and a width of 24 give Left 476.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar,
                FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size size = toolbar.MeasureSize(true, nDock);
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect vRect = vts.BoundsAtMDIFrame;
                if (vRect.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        vts = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        vRect = vts.BoundsAtMDIFrame;
                        if (!vRect.IsEmpty)
                            return new Rect(vRect.Left - size.Width, vRect.Top, size.Width, size.Height);
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        vts = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        vRect = vts.BoundsAtMDIFrame;
                        if (!vRect.IsEmpty)
                            return new Rect(vRect.Right, vRect.Top, size.Width, size.Height);
                    }
                }
                else
                {
                    return new Rect(vRect.Right - size.Width, vRect.Top, size.Width, size.Height);
                }
            }

            // Fallbacks, in order: the toolbar's own bounds if it is already a child, then just
            // left of the panel, then the document's client right edge when the panel has no
            // bounds either. It returns Rect.Empty only when the client rectangle is also empty.
            Rect rect = Rect.Empty;
            if (Children.Contains(toolbar))
            {
                rect = toolbar.BoundsAtMDIFrame;
                if (!rect.IsEmpty)
                    return rect;
            }

            rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
            {
                Rect boundingClient = ParentDocument.ClientRectangleAtMDIFrame;
                if (boundingClient.IsEmpty)
                    return Rect.Empty;

                rect = new Rect(boundingClient.Right, boundingClient.Top, 0, 0);
            }

            return new Rect(rect.Left - size.Width, rect.Top, size.Width, size.Height);
        }

        /// <summary>
        /// Hit-tests through the strip each FlexToolBar child belongs to, found by its VirtualID,
        /// so the whole strip area counts as a hit, not just the toolbar.
        /// </summary>
        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement item in Children)
            {
                if (item == null)
                    continue;

                if (!(item is FlexToolBar))
                    continue;

                FlexToolBar ffvToolBar = item as FlexToolBar;
                VirtualToolStrip vts = TallaTorDockingManager.GetVirtualToolStripByID(ffvToolBar.VirtualID);
                if (vts != null)
                {
                    if (vts.HitTest(ptMousePosAtMDIFrame))
                        return true;
                }
            }

            return false;
        }
        #endregion Auto-Drag

        #region Stop Animation on demand

        internal void StopAllButtonAnimation()
        {
            if (Children.Count == 0)
                return;

            // Iterates over a copy of Children, so any change to Children while a control stops
            // its animations does not disturb the loop. Children that are not toolbars or menus
            // are ignored.
            UIElement[] elements = new UIElement[Children.Count];
            Children.CopyTo(elements, 0);
            foreach (UIElement element in elements)
            {
                if (element is FlexToolBar)
                {
                    FlexToolBar toolbar = element as FlexToolBar;
                    toolbar.StopAllButtonAnimation();
                }
                else if (element is FlexMenu)
                {
                    FlexMenu fmenu = element as FlexMenu;
                    fmenu.StopAllButtonAnimation();
                }
                else if (element is FlexRibbonMenu)
                {
                    FlexRibbonMenu ffvRibbonMenu = element as FlexRibbonMenu;
                    ffvRibbonMenu.StopAllButtonAnimation();
                }
            }

            elements = null;
        }
        #endregion Stop Animation on demand

        #endregion VirtualToolStrip Related

        #region Refresh
        /// <summary>
        /// The document's UpdateRightPanel runs first, and the panel only sizes itself while it has
        /// a visual parent. Its height is the document height minus the caption and bottom panels
        /// (each counted only when its bounds are non-empty) and two borders, e.g. 600 − 24 − 30 −
        /// 2×2 = 542.
        /// </summary>
        internal override bool Update()
        {
            if (mDocument == null)
                return false;

            mDocument.UpdateRightPanel();

            if (Parent == null)
                return false;

            Rect rectCaption = mDocument.CaptionPanel.Bounds;
            double dCaption = (rectCaption.IsEmpty) ? 0 : mDocument.CaptionPanel.Height;
            double dBottom = (mDocument.BottomPanel.Bounds.IsEmpty) ? 0 : mDocument.BottomPanel.Height;
            double dHeight = mDocument.Height - dCaption - dBottom - mDocument.BorderThickness * 2.0;

            double dWidth = MeasureSize();
            // A negative or NaN width leaves the panel unchanged and reports failure.
            if (dWidth < 0 || double.IsNaN(dWidth))
                return false;

            // Resizing, and the document refresh that comes with it, happens only for a change of
            // at least one unit or while a size is still NaN. The panel's own Refresh runs either
            // way.
            if (Math.Abs(dWidth - Width) >= 1 || Math.Abs(dHeight - Height) >= 1 || double.IsNaN(Width) || double.IsNaN(Height))
            {
                Width = dWidth;
                Height = dHeight;
                mDocument.Refresh();
            }

            Refresh();
            ForceUpdate = false;
            return true;
        }

        /// <summary>
        /// Refreshes the document first, then the base behaviour runs.
        /// </summary>
        internal override bool UpdateParent()
        {
            if (mDocument == null)
                return false;

            mDocument.Refresh();

            return base.UpdateParent();
        }
        #endregion Refresh

        #region Internal Properties
        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get { return TOOLBAR_PARENT_TYPE.DOCUMENT; }
        }

        /// <summary>
        /// Only the right-side history list belongs to this panel, so only HistVIDs_R is read,
        /// passed through the inherited update with the document ID, and written back.
        /// </summary>
        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (mDocument == null || mDocument.DocumentSettings == null)
                return;

            List<long> lsHistIDs_R = new List<long>(mDocument.DocumentSettings.HistVIDs_R);
            mDocument.DocumentSettings.HistVIDs_R = UpdateHistoricalVirtualToolStripsID(lsHistIDs_R, mDocument.ID);
        }
        #endregion Internal Properties

        #region Overridable Properties
        /// <summary>
        /// Reports the owning document's dock, and falls back to the base answer while the panel is
        /// detached.
        /// </summary>
        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                if (mDocument == null)
                    return base.FlexDockOfParent;
                else
                    return mDocument.FlexDock;
            }
        }
        #endregion Overridable Properties
    }
}
