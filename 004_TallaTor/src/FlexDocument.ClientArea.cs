/*
 * Works out where the document's client area and its docked toolbars sit, both in the document's
 * own coordinates and in the MDI frame's coordinates. It converts between the two by going through
 * screen coordinates. Each of the four side panels (caption/top, bottom, left, right) counts only
 * while it has a Parent; most methods hand work to the panel for the requested dock side and fall
 * back to border-based arithmetic when that panel is detached. A document styled as a tab page
 * defers to its parent tab sheet, which it looks up by ParentTabSheetID. The remaining members are
 * menu accessors that keep the tab sheet in step, plus state flags read by the moving and layout
 * code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Threading;

using System.Linq;

namespace TallaTor
{
    public partial class FlexDocument : Panel
    {

        /// <summary>
        /// Takes the MDI-frame client rectangle and moves its top-left corner into this document's
        /// coordinates, keeping the size as it is. It returns Rect.Empty when this panel's bounds
        /// are invalid or when the MDI-frame rectangle is itself empty.
        /// </summary>
        internal virtual Rect ClientRectangle
        {
            get
            {
                if (false == TallaTorUtil.IsBoundsValid(this))
                    return Rect.Empty;

                Rect r = ClientRectangleAtMDIFrame;
                if (r.IsEmpty)
                    return Rect.Empty;
                // The MDI frame and this document are separate visuals, so screen coordinates act
                // as the common space for the round trip.
                Point pt1 = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, r.TopLeft);
                pt1 = TallaTorUtil.ConvertPointFromScreenCoord(this, pt1);
                r = new Rect(pt1, r.Size);
                return r;
            }
        }
        // 得到在文档内部的客户区矩形区(MDI布局坐标系)
        internal virtual Rect ClientRectangleAtMDIFrame
        {
            get
            {
                if (false == TallaTorUtil.IsBoundsValid(this))
                    return Rect.Empty;
                // All tabs of a sheet share the sheet's client area, but only the selected tab
                // gets it. Any other tab, or a tab whose sheet is not found, gets Rect.Empty.
                if(DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    FlexDocumentTabSheet tabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                    if (tabSheet != null && tabSheet.SelectedTab == this)
                        return tabSheet.ClientRectangleAtMDIFrame;
                    else 
                        return Rect.Empty;
                }
                if (false == TallaTorUtil.IsBoundsValid(this))
                    return Rect.Empty;
                // A maximized document has no border margin, so the client area reaches the edges
                // unless a side panel occupies them.
                bool bMaximized = (this.DocumentState == WindowState.Maximized) ? true : false;
                double dMargin = (bMaximized == true) ? 0 : BorderThickness;
                // Each edge is the inner edge of an attached side panel that has non-empty bounds;
                // otherwise it is the border margin. For example, with Width 400, a border of 4
                // and no left or right panel, dLeft is 4, dRight is 396, and the width is 392. The
                // top edge falls back to 0 rather than to the margin.
                double dLeft = (m_LeftPanel.Parent != null && m_LeftPanel.Bounds.IsEmpty == false) ? m_LeftPanel.Bounds.Right : dMargin;
                double dRight = (m_RightPanel.Parent != null && m_RightPanel.Bounds.IsEmpty == false) ? m_RightPanel.Bounds.Left : this.Width - dMargin;
                double dTop = (m_CaptionPanel.Parent != null && m_CaptionPanel.Bounds.IsEmpty == false) ? m_CaptionPanel.Bounds.Bottom : 0;
                double dBottom = (m_BottomPanel.Parent != null && m_BottomPanel.Bounds.IsEmpty == false) ? m_BottomPanel.Bounds.Top : this.Height - dMargin;

                double dWidth = dRight - dLeft;
                double dHeight = dBottom - dTop;
                // The side panels can meet or overlap when the document is very small. A zero or
                // negative extent then yields an empty rectangle rather than a Rect with a
                // negative size.
                if (dHeight <= 0 || dWidth <= 0)
                    return Rect.Empty;

                Point ptTL = new Point(dLeft, dTop);
                // Only the top-left corner is mapped into MDI-frame coordinates; width and height
                // are carried over unchanged.
                Point ptTopLeftScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(this, ptTL);

                Point ptMDITopLeft = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptTopLeftScreenCoord);
                Rect rRet = new Rect(ptMDITopLeft, new Size(dWidth, dHeight));
                return rRet;
            }
        }

        internal AnimatedDocument AnimateDoc 
        {
            get 
            {
                return this.m_AnimateDoc;
            }
        } 

        internal  bool Closing
        {
            get
            {
                return m_bClosing;
            }

            set
            {
                m_bClosing = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal virtual bool FlexDisposing
        {
            get
            {
                return m_bDisposing;
            }

            set
            {
                m_bDisposing = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected bool InsertIntoSheet 
        {
            get
            {
                return m_bInsertIntoSheet;
            }

            set
            {
                m_bInsertIntoSheet = value;
            }
        }

        /// <summary>
        /// Fixed at 1 whatever the document's state, unlike BorderThickness, which changes with the
        /// state.
        /// </summary>
        internal double ClientBorderThickness 
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Minimized and maximized documents have no border. Otherwise a docked document uses the
        /// small system border and a floating one uses the large one. This value feeds every margin
        /// and every fallback toolbar position in this file.
        /// </summary>
        internal double BorderThickness
        {
            get
            {
                if (this.DocumentState == WindowState.Minimized || this.DocumentState == WindowState.Maximized)
                    return 0;

                if (IsDocked())
                    return SystemInformation.SmallBorderThickness;
                else
                    return SystemInformation.LargeBorderThickness;
            }
        }

        /// <summary>
        /// Only a floating document in its normal state gets rounded corners; minimized, docked and
        /// maximized documents return 0.
        /// </summary>
        protected double Corner
        {
            get
            {
                if (DocumentState == WindowState.Minimized)
                    return 0;

                if (IsDocked() || this.DocumentState == WindowState.Maximized)
                    return 0;
                return SystemInformation.WindowCornerRadius;
            }
        }

        /// <summary>
        /// Gives the coordinate along the docking axis where a toolbar docked on the given side is
        /// anchored. An attached panel computes it itself. A detached one uses the matching edge of
        /// BoundsExcludeAllMarginsAtMDIFrame. Dock values other than the four sides return NaN, so
        /// callers must test for NaN.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (this.m_LeftPanel.Parent == null)
                    {
                        Rect r1 = this.BoundsExcludeAllMarginsAtMDIFrame;
                        return r1.Left;
                    }
                    else
                        return m_LeftPanel.GetDockedToolBarAnchorPos(toolbar);

                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (this.m_RightPanel.Parent == null)
                    {
                        Rect r1 = this.BoundsExcludeAllMarginsAtMDIFrame;
                        // GetHeight is the toolbar's thickness on every side, so it is subtracted
                        // for the right side too. For example, Right 500 and height 24 give 476.
                        return r1.Right - toolbar.GetHeight();
                    }
                    else
                        return m_RightPanel.GetDockedToolBarAnchorPos(toolbar);

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (this.m_BottomPanel.Parent == null)
                    {
                        Rect r1 = this.BoundsExcludeAllMarginsAtMDIFrame;
                        return r1.Bottom - toolbar.GetHeight();
                    }
                    else
                        return m_BottomPanel.GetDockedToolBarAnchorPos(toolbar);

                case FLEX_DOCKING_ALIGN.TOP:
                    // For the top side the anchor is the inner top edge itself, because a top
                    // toolbar grows downward and needs no thickness subtracted.
                    if (this.m_CaptionPanel.Parent == null)
                        return this.BoundsExcludeAllMarginsAtMDIFrame.Top;
                    else
                        return m_CaptionPanel.GetDockedToolBarAnchorPos(toolbar);
            }

            return double.NaN;
        }

        /// <summary>
        /// Forwards to the panel for the dock side without checking whether that panel is attached.
        /// The panel fills in the insert position, the hit virtual tool strip and the toolbar index
        /// through the ref parameters. Unknown dock values return false and leave the ref values
        /// untouched.
        /// </summary>
        internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle,
                                                     ref ToolBarInsertPos nInsertPos,ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    return m_LeftPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                case FLEX_DOCKING_ALIGN.RIGHT:
                    return m_RightPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                case FLEX_DOCKING_ALIGN.TOP:
                    return m_CaptionPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    return m_BottomPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
            }

            return false;
        }

        //得到虚拟ToolStrip集合
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            // Appends to the caller's list in a fixed order: caption, bottom, left, then right.
            // Nothing is cleared first.
            m_CaptionPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_BottomPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_LeftPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_RightPanel.GetVirtualToolStrips(lsVirtualToolStrips);

            //修补虚化的BUG
            Int32 nCount = lsVirtualToolStrips.Count;
            
            // Walks backwards so that removing an entry does not shift the indices still to be
            // visited. Every entry whose OriginalParentID differs from this document's ID is
            // dropped, including entries the caller put in the list before the call.
            for(int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip vts = lsVirtualToolStrips[i];
                if(vts.OriginalParentID != this.ID)
                {
                    lsVirtualToolStrips.Remove(vts);
                }
            }

        }

        /// <summary>
        /// The rectangle left inside the border and every attached side panel, with its top-left
        /// mapped into the MDI frame. For example, with Width 300, a border of 4, an attached left
        /// panel 30 wide and no right panel, the left margin is 34, the right margin is 4, and the
        /// width is 262. Both extents are clamped at 0.
        /// </summary>
        internal Rect BoundsExcludeAllMarginsAtMDIFrame
        {
            get
            {
                if (false == TallaTorUtil.IsBoundsValid(this))
                    return Rect.Empty;
                Point ptTopLeftScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(this.LeftMargin, this.TopMargin));
                Point pTopLeftMDI = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptTopLeftScreenCoord);
                double dWidth = Math.Max(0, this.Width - this.LeftMargin - this.RightMargin);
                double dHeight = Math.Max(0, this.Height - this.TopMargin - this.BottomMargin);
                Rect rRet = new Rect(pTopLeftMDI, new Size(dWidth, dHeight));
                return rRet;
            }
        }

        /// <summary>
        /// The border plus the panel's width, counted only when the panel exists and is attached.
        /// The same rule applies to the other three margins, using height for the top and bottom
        /// panels.
        /// </summary>
        internal double LeftMargin
        {
            get
            {
                double dLeftMargin = BorderThickness;
                if (m_LeftPanel != null && m_LeftPanel.Parent != null)
                    dLeftMargin += m_LeftPanel.Width;

                return dLeftMargin;
            }
        }

        internal double RightMargin
        {
            get
            {
                double dRightMargin = BorderThickness;
                if (m_RightPanel != null && m_RightPanel.Parent != null)
                    dRightMargin += m_RightPanel.Width;

                return dRightMargin;
            }
        }

        internal double TopMargin
        {
            get
            {
                double dTopMargin = BorderThickness;
                if (m_CaptionPanel != null && m_CaptionPanel.Parent != null)
                    dTopMargin += m_CaptionPanel.Height;

                return dTopMargin;
            }
        }
        internal double BottomMargin
        {
            get
            {
                double dBottomMargin = BorderThickness;
                if (m_BottomPanel != null && m_BottomPanel.Parent != null)
                    dBottomMargin += m_BottomPanel.Height;

                return dBottomMargin;
            }
        }

        internal DocumentCaptionPanel CaptionPanel { get { return this.m_CaptionPanel; } }

        internal DocumentLeftPanel LeftPanel { get { return this.m_LeftPanel; } }
  
        internal DocumentRightPanel RightPanel { get { return this.m_RightPanel; } }

        internal DocumentBottomPanel BottomPanel { get { return this.m_BottomPanel; } }

        /// <summary>
        /// A hit virtual tool strip takes priority and decides the bounds. Otherwise an attached
        /// side panel answers. With no attached panel, the toolbar is placed just inside the border
        /// and below the caption panel's height. Its size has width and height swapped for the left
        /// and right sides, so a vertical bar is GetHeight wide. The top side always asks the
        /// caption panel, attached or not.
        /// </summary>
        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, VirtualToolStrip hitVirtualToolStrip, int nHitToolBarIndex, bool bClipInvisibleArea)
        {
            if (hitVirtualToolStrip != null) return hitVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, nHitToolBarIndex, bClipInvisibleArea);
            double bt = this.BorderThickness;
            switch(toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (m_LeftPanel.Parent != null)  return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    else
                    {
                        // Uses m_CaptionPanel.Height even when the caption panel is detached, so
                        // the fallback position still leaves room for its height.
                        Point p1 = new Point(bt, m_CaptionPanel.Height + bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, new Size(toolbar.GetHeight(), toolbar.GetWidth()));
                        return rRet;
                    }
                case FLEX_DOCKING_ALIGN.RIGHT:
                     if (m_RightPanel.Parent != null) return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                     else
                     {
                        // Right-aligned inside the border. For example, Width 400, toolbar height
                        // 24 and border 4 give x = 372.
                        Point p1 = new Point(Width - toolbar.GetHeight() - bt, m_CaptionPanel.Height + bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, new Size(toolbar.GetHeight(), toolbar.GetWidth()));
                        return rRet;
                     }
                case FLEX_DOCKING_ALIGN.TOP:
                    return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (m_BottomPanel.Parent != null) return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    else
                    {
                        Point p1 = new Point(bt, Height - toolbar.GetHeight() - bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, new Size(toolbar.GetWidth(), toolbar.GetHeight()));
                        return rRet;
                    }
                default:
                    return Rect.Empty;
            }
        }

        /// <summary>
        /// Overload taking a band and band index. A tab page asks its sheet; if the sheet is not
        /// found it continues below like an ordinary document. Fallback sizes here come from
        /// MeasureSize for the dock side rather than from GetHeight and GetWidth.
        /// </summary>
        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nBand, int nBandIndex, bool bClipInvisibleArea)
        {
            if(this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet tabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                if(tabSheet != null)
                    return tabSheet.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
            }
            // A minimized document has no visible client area, so the toolbar is placed where the
            // next minimized bar would go in the status panel. Its unmeasured Width and Height are
            // used.
            if (this.DocumentState == WindowState.Minimized)
            {
                // Both branches below overwrite this NaN starting value.
                Point p1 = new Point(double.NaN, double.NaN);
                Rect rRet1 = TallaTorDockingManager.MDIParent.StatusPanel.GetNextMinimizedBarBoundsAtMDIFrame(this.MinimizedBar);
                if (false == rRet1.IsEmpty)
                    p1 = rRet1.TopLeft;
                else
                {
                    Rect r1 = TallaTorDockingManager.MDIParent.MDIFrameBounds;
                    // When the status panel gives no slot, the bar goes at the frame's bottom-left
                    // corner, one minimized-bar height up. For example, a frame bottom of 800 and
                    // a bar height of 24 give y = 776.
                    p1 = new Point(r1.Left, r1.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
                }

                Rect rRet = new Rect(p1, new Size(toolbar.Width, toolbar.Height));
                return rRet;
            }

            double bt = this.BorderThickness;
            // The measured size depends on the dock side, so it already carries the vertical or
            // horizontal orientation and needs no swapping.
            Size ms = toolbar.MeasureSize(true, nDock);
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (m_LeftPanel.Parent != null) return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    else
                    {
                        Point p1 = new Point(bt, m_CaptionPanel.Height + bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, ms);
                        return rRet;
                    }
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (m_RightPanel.Parent != null) return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    else
                    {
                        // For example, Width 400, a measured width of 24 and border 4 place the
                        // toolbar at x = 372.
                        Point p1 = new Point(Width - ms.Width - bt, m_CaptionPanel.Height + bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, ms);
                        return rRet;
                    }
                case FLEX_DOCKING_ALIGN.TOP:
                    return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (m_BottomPanel.Parent != null) return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    else
                    {
                        Point p1 = new Point(bt, Height - ms.Height - bt);
                        Point p2 = TallaTorUtil.ConvertPointToScreenCoord(this, p1);
                        Point p3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, p2);
                        Rect rRet = new Rect(p3, ms);
                        return rRet;
                    }
                default:
                    return Rect.Empty;
            }
        }

        /// <summary>
        /// Read by GetMovingLocationAtMDIFrame. While this is false, that method returns a NaN
        /// point.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal bool DuringMoving
        {
            get
            {
                return m_bDuringMoving;
            }
            set
            {
                m_bDuringMoving = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FlexMenu MainMenu
        { 
            // The menu is stored on the caption panel, so when there is no caption panel the set
            // is ignored and the getter returns null. The menu's ParentID is tagged with this
            // document's ID. If this document is the selected tab of a sheet, the sheet then takes
            // the menu over.
            set 
            {
                if (this.CaptionPanel == null) return;
                CaptionPanel.MainMenu = value;
                if (this.CaptionPanel.MainMenu != null) 
                    this.CaptionPanel.MainMenu.ParentID = this.ID;
                if (this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    FlexDocumentTabSheet tabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                    if (tabSheet != null && tabSheet.SelectedTab == this)
                        tabSheet.AddMenuFrom(this);
                }
            }
            get
            {
                if (this.CaptionPanel == null) return null;
                return this.CaptionPanel.MainMenu;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FlexRibbonMenu MainRibbonMenu
        {
            // Same flow as MainMenu, but for the ribbon menu and the sheet's AddRibbonMenuFrom.
            set
            {
                if (this.CaptionPanel == null) return;
                CaptionPanel.MainRibbonMenu = value;
                if (this.CaptionPanel.MainRibbonMenu != null) this.CaptionPanel.MainRibbonMenu.ParentID = this.ID;

                if (this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    FlexDocumentTabSheet tabSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                    if (tabSheet != null && tabSheet.SelectedTab == this)
                        tabSheet.AddRibbonMenuFrom(this);
                }
            }
            get
            {
                if (this.CaptionPanel == null) return null;
                return this.CaptionPanel.MainRibbonMenu;
            }
        }

        /// <summary>
        /// Appends the main menu's items to the caller's list without clearing it; does nothing
        /// when there is no main menu.
        /// </summary>
        internal void GetMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            if (this.MainMenu == null) return;
            
            foreach (FlexToolBarBaseButton btn in this.MainMenu.Items)
            {
                lsMenuItems.Add(btn);
            }
        }

        /// <summary>
        /// Like GetMenuItems, but for the ribbon menu's tab items.
        /// </summary>
        internal void GetRibbonMenuTabs(List<FlexToolBarBaseButton> lsRibbonMenuTabs)
        {
            if (this.MainRibbonMenu == null)
                return;

            foreach (FlexToolBarBaseButton tabItem in this.MainRibbonMenu.Items)
            {
                lsRibbonMenuTabs.Add(tabItem);
            }
        }

        /// <summary>
        /// An object counts as part of this document if either menu claims it or it is a visual
        /// descendant of this panel. A menu is asked only while it has a parent and is not inside
        /// the container previewer. Null is never a child.
        /// </summary>
        protected bool IsChild(DependencyObject obj)
        {
            if (obj == null) return false;
            if(this.MainMenu != null && this.MainMenu.Parent != null && this.MainMenu.InsideContainerPreviewer == false)
            {
                if (this.MainMenu.IsChild(obj)) return true;
            }
            if (this.MainRibbonMenu != null && this.MainRibbonMenu.Parent != null && this.MainRibbonMenu.InsideContainerPreviewer == false)
            {
                if (this.MainRibbonMenu.IsChild(obj)) return true;
            }

            return this.IsAncestorOf(obj);
        }

        /// <summary>
        /// Backed by ContentProperty, so it takes part in data binding and property change
        /// notification.
        /// </summary>
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Plain stored values with no logic of their own; this class assigns them no meaning
        /// beyond storage.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected double TranslateStartAtMDIFrame
        {
            get
            {
                return m_dTranslateStartAtMDIFrame;
            }
            set
            {
                m_dTranslateStartAtMDIFrame = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected double TranslateEndAtMDIFrame
        {
            get
            {
                return m_dTranslateEndAtMDIFrame;
            }
            set
            {
                m_dTranslateEndAtMDIFrame = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
         protected double TranslateAdjustOffset
            {
                get
                {
                    return m_dTranslateAdjustOffset;
                }
                set
                {
                    m_dTranslateAdjustOffset = value;
                }
            }

         internal bool DraggingOutSheet
         {
             get { return m_bDraggingOutSheet; }
             set { m_bDraggingOutSheet = value; }
         }

         /// <summary>
         /// Checks the document settings' historical ID lists in the order top, bottom, left,
         /// right, and the first list holding the ID wins. It returns null when there are no
         /// settings or no list holds the ID.
         /// </summary>
         internal SidePanel GetSidePanelByHistoricalVirtualToolStripID(long nHistoricalVirtualToolStripID)
         {
             if (this.DocumentSettings == null) return null;
             if (this.DocumentSettings.HistVIDs_T.Contains(nHistoricalVirtualToolStripID)) return this.CaptionPanel;
             if (this.DocumentSettings.HistVIDs_B.Contains(nHistoricalVirtualToolStripID)) return this.BottomPanel;
             if (this.DocumentSettings.HistVIDs_L.Contains(nHistoricalVirtualToolStripID)) return this.LeftPanel;
             if (this.DocumentSettings.HistVIDs_R.Contains(nHistoricalVirtualToolStripID)) return this.RightPanel;

             return null;
         }

         /// <summary>
         /// Returns where the document would be during a drag: its position at button-down, plus
         /// the cursor's travel since then, plus XOffset and YOffset. It returns a NaN point when
         /// no move is in progress.
         /// </summary>
         internal Point GetMovingLocationAtMDIFrame()
         {
             if (this.DuringMoving == false)
                 return new Point(double.NaN, double.NaN);

             Point ptMouseDragTo = TallaTorUtil.GetMousePosAtMDIFrame();
             Rect rMDIDocumentsArea = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;

             Point ptLeftButtonDown = this.LeftButtonDownDocumentPosAtMDIFrame;

             // Except during an animation, the cursor's X is clamped to between the documents
             // area's left edge and 5 units short of its right edge. For example, a cursor at 1000
             // with a right edge of 800 counts as 795.
             if (!TallaTorDockingManager.DoingAnimation)
             {
                 if (ptMouseDragTo.X < rMDIDocumentsArea.Left) ptMouseDragTo.X = rMDIDocumentsArea.X;
                 if (ptMouseDragTo.X > rMDIDocumentsArea.Right - 5) ptMouseDragTo.X = rMDIDocumentsArea.Right - 5; 
             }

             double dHorizDocOffest = ptLeftButtonDown.X + (ptMouseDragTo.X - this.LeftButtonDownCursorPosAtMDIFrame.X) + XOffset;
             double dVertDocCoord = ptLeftButtonDown.Y + (ptMouseDragTo.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y) + YOffset;
             // Clamps the resulting Y, not the cursor, so that at least a caption height stays
             // above the area's bottom. For example, a bottom of 600 and a caption height of 22
             // cap Y at 578.
             dVertDocCoord = Math.Max(rMDIDocumentsArea.Top, dVertDocCoord);
             dVertDocCoord = Math.Min(rMDIDocumentsArea.Bottom - SystemInformation.CaptionHeight, dVertDocCoord);

             return new Point(dHorizDocOffest, dVertDocCoord);
         }

        /// <summary>
        /// A docked document or a tab page has its position set by its host, so the request is
        /// ignored for both.
        /// </summary>
        public void SetLocation(Point ptLoc)
        {
            if (this.IsDocked() || this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                return;

            Location = ptLoc;
        }

        /// <summary>
        /// Same guard as SetLocation, but the point is given in MDI-frame coordinates.
        /// </summary>
        public void SetLocationAtMDIFrame(Point ptLocAtMDIFrame)
        {
            if (this.IsDocked() || this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                return;
            LocationAtMDIFrame = ptLocAtMDIFrame;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TallaTorDesigner Designer
        {
            get 
            {
                return this.m_Designer;
            }
            set 
            {
                this.m_Designer = value;
            }
        }

        [Browsable(false)]
        public Point InitMenuTopLeft_AtDesignTime
        {
            get 
            {
                return this.m_ptInitMenuTopLeft_AtDesignTime;
            }
            set 
            {
                m_ptInitMenuTopLeft_AtDesignTime = value;
            }
        }

        /// <summary>
        /// Built from stored width and height fields, not recomputed from ClientRectangle.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size ClientSize
        {
            get 
            {
                Size s = new Size(this.m_dClientWidth , this.m_dClientHeight);
                return s;
            }
        }

        /// <summary>
        /// Exposes the document's ManualResetEvent so other code can wait on it or signal it.
        /// </summary>
        internal ManualResetEvent ContentLoadedEvent
        {
            get
            {
                return this.m_ContentLoadedEvent;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal  bool CreatedByTallaTorSuite 
        {
            get 
            {
                return this.m_bCreatedByTallaTorSuite;
            }
            set 
            {
                m_bCreatedByTallaTorSuite = value;
            }
        }

        /// <summary>
        /// Asks the panel for the dock side, passing the band on as it is, null included. Dock
        /// values other than the four sides return -1.
        /// </summary>
        internal long GetVirtualToolStripID(Int32? nBand, FLEX_DOCKING_ALIGN nDock)
        {
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    return this.m_CaptionPanel.GetVirtualToolStripID(nBand);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    return m_BottomPanel.GetVirtualToolStripID(nBand);
                case FLEX_DOCKING_ALIGN.LEFT:
                    return m_LeftPanel.GetVirtualToolStripID(nBand);
                case FLEX_DOCKING_ALIGN.RIGHT:
                    return m_RightPanel.GetVirtualToolStripID(nBand);
            }

            return -1;
        }

        /// <summary>
        /// A plain flag with no logic here; its meaning is set by the code that assigns it.
        /// </summary>
        internal bool DuringShowDocument
        {
            get { return m_bDuringShowDocument; }
            set { m_bDuringShowDocument = value; }
        }
    }

}
