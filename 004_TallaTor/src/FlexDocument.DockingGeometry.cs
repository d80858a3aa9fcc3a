/*
 * Holds the geometry and docking state of a FlexDocument panel. It decides whether a border drag
 * may resize the document, reports and sets its position and size in three coordinate spaces (the
 * parent documents area, the MDI frame and the screen), and keeps its dock side and docked
 * dimensions. Until the document sits under an MDIDocumentsArea, or before its first layout,
 * requested location and size go to pending values, and the size getters fall back to pending or
 * saved settings values. Docked sizes are kept as ratios of the documents area size, while
 * full-view mode uses absolute widths. The setters for dock side, previous dock and docked sizes
 * write through to the document's settings entry and, after first layout, to the owning tab sheet
 * and to each child listed in its CIDs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Win32;
using System.Management;


namespace TallaTor
{
    public partial class FlexDocument : Panel
    {
        /// <summary>
        /// Returns true only when three things hold: the hit-test result is one of the eight border
        /// or corner codes, the document is in Normal state, and it is either floating or docked
        /// with the dragged edge facing free space. A docked document in fit-into-screen mode never
        /// resizes. For a docked document only its inner edge counts (HTRIGHT for LEFT, HTLEFT for
        /// RIGHT, HTBOTTOM for TOP, HTTOP for BOTTOM); corners, outer edges, CENTER and unknown
        /// sides fall through to false.
        /// </summary>
        internal virtual bool                                   DoesAllowResize()
        {
            if (TallaTorDockingManager.MDIParent.FitIntoScreen && IsDocked())
                return false;

            if (DocumentState != WindowState.Normal)
                return false;

            // A hit on the caption, the client area or anything else that is not a border or
            // corner means no resize.
            if (HitResult != HitTestValues.HTLEFT &&
                HitResult != HitTestValues.HTBOTTOM &&
                HitResult != HitTestValues.HTRIGHT &&
                HitResult != HitTestValues.HTTOP &&
                HitResult != HitTestValues.HTTOPLEFT &&
                HitResult != HitTestValues.HTBOTTOMRIGHT &&
                HitResult != HitTestValues.HTTOPRIGHT &&
                HitResult != HitTestValues.HTBOTTOMLEFT)
                return false;


            // A floating document may resize from any of the eight edges and corners.
            if (IsDocked() == false)
                return true;  
            // The mouse position is taken in MDI frame coordinates because the splitters'
            // BoundsAtMDIFrame below are in the same space.
            Point location = TallaTorUtil.GetMousePosAtMDIFrame();
            switch(FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    switch(HitResult)
                    {
                        case HitTestValues.HTRIGHT:
                            // The right edge is blocked wherever a right-side divider spans the
                            // mouse's Y. For example, a splitter with Top 100 and Bottom 300
                            // blocks the drag at Y 150; at Y 350 the loop moves on, and the method
                            // returns true if no other divider covers that Y.
                            foreach(FlexSplitter splitter in m_lsRightDividers)
                            {
                                Rect rectBoundaryed = splitter.BoundsAtMDIFrame;
                                if (rectBoundaryed.Top <= location.Y && rectBoundaryed.Bottom >= location.Y)
                                {
                                    return false;
                                }
                            }
                            return true;
                    }
                    // Other hits on a left-docked document, corners included, reach the final
                    // false.
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    switch(HitResult)
                    {
                        case HitTestValues.HTLEFT:
                            // Mirror of the LEFT case: the left edge of a right-docked document is
                            // checked against the left-side dividers by Y.
                            foreach(FlexSplitter splitter in m_lsLeftDividers)
                            {
                            Rect rectBoundaryed = splitter.BoundsAtMDIFrame;
                                if (rectBoundaryed.Top <= location.Y && rectBoundaryed.Bottom >= location.Y)
                                {
                                    return false;
                                }
                            }
                            return true;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    switch(HitResult)
                    {
                        case HitTestValues.HTBOTTOM:
                            // For a top-docked document the bottom edge is checked against the
                            // bottom dividers by X, so each divider blocks only the horizontal
                            // span it covers.
                            foreach(FlexSplitter splitter in m_lsBottomDividers)
                            {
                            Rect rectBoundaryed = splitter.BoundsAtMDIFrame;
                                if (rectBoundaryed.Left <= location.X && rectBoundaryed.Right >= location.X)
                                {
                                    return false;
                                }
                            }
                            return true;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    switch(HitResult)
                    {
                        case HitTestValues.HTTOP:
                            // Mirror of the TOP case: the top edge is checked against the top
                            // dividers by X.
                            foreach(FlexSplitter splitter in m_lsTopDividers)
                            {
                            Rect rectBoundaryed = splitter.BoundsAtMDIFrame;
                                if (rectBoundaryed.Left <= location.X && rectBoundaryed.Right >= location.X)
                                {
                                    return false;
                                }
                            }
                            return true;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.CENTER:
                    // A center-docked document never resizes from its border.
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Uses the stored m_rectBounds in design mode when the parent is not a TallaTor class; in
        /// every other case it asks the utility for the live bounds.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                if (DesignMode && TallaTorUtil.IsTallaTorClassType(Parent) == false)
                {
                    return                              m_rectBounds;
                }
                return                                  TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// SetBoundsAtMDIFrameCoord compares against these frame-space bounds to skip a redundant
        /// arrange.
        /// </summary>
        public Rect BoundsAtMDIFrame
        {
            get
            {
                return									TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point Location
        {   // My document is positioned based on MDIDocumentsArea.
            // Maps the top-left corner to the screen and back into the parent, so the result is
            // relative to MDIDocumentsArea. It yields a NaN point while bounds are not valid, so
            // callers must test with double.IsNaN before using it.
            get
            {
                if (TallaTorUtil.IsBoundsValid(this) == false)
                {
                    return new Point(double.NaN, double.NaN);
                }
                MDIDocumentsArea mda = Parent as MDIDocumentsArea;
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                pt = TallaTorUtil.ConvertPointFromScreenCoord(mda, pt);
                return pt;
            }
            // Without an MDIDocumentsArea parent, the point is kept as PendingLocation. Otherwise
            // the document is arranged there directly, using the Width and Height getters, which
            // may come from the pending size or from settings. This path skips the readiness and
            // NaN checks that SetBounds makes.
            set
            {
                if (Parent == null || Parent as MDIDocumentsArea == null)
                {
                    PendingLocation = value;
                    return;
                }
                Point ptScreen = value;
                this.Arrange(new Rect(ptScreen, new Size(Width, Height)));
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LocationAtMDIFrame
        {
            // Same two-step conversion as Location, but into the MDI frame's space; it also
            // returns NaN while bounds are invalid.
            get
            {
                if (TallaTorUtil.IsBoundsValid(this) == false)
                {
                    return new Point(double.NaN, double.NaN);
                }
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Point mdifPt = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                return mdifPt;
            }
            // The frame point is first mapped to the screen. With no Visual parent, it is stored
            // as PendingLocation in documents-area coordinates, the space Location uses. Otherwise
            // it is mapped into the parent's space and handed to SetBounds, which again stores it
            // as pending if the parent is not an MDIDocumentsArea.
            set
            {
                Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, value);
                if (Parent == null || (Parent as Visual) == null)
                {
                    PendingLocation = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea, ptScreen);
                    return;
                }

                Visual compareTo = Parent as Visual;
                Point pt = TallaTorUtil.ConvertPointFromScreenCoord(compareTo, ptScreen);
                this.SetBounds(new Rect(pt, new Size(Width, Height)));
            }
        }

        /// <summary>
        /// Hides Panel.Width. When the base width is NaN (auto), the getter rebuilds it from loaded
        /// settings: a docked document uses the full-view width or the docked ratio times the area
        /// width, and a floating one uses the undocked equivalents. If that still yields NaN, it
        /// falls back to the pending width. For example, docked outside full view, with DWidthRatio
        /// 0.25 and an area 1200 wide, the result is 300.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new double Width
        {
            get
            {
                if (DesignMode)
                    return                              base.Width;
                if (Double.IsNaN(base.Width) )
                {
                    if (DocumentSettings != null && DocumentSettings.Loaded)
                    {   // try to get the correct width through recovering from "settings" file.
                        Size sz = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                        double dDocWidth = double.NaN;
                        if (IsDocked())
                            dDocWidth = TallaTorDockingManager.Settings.FullView ?
                            DocumentSettings.DWidth_FullView : DocumentSettings.DWidthRatio * sz.Width;
                        else
                            dDocWidth = TallaTorDockingManager.Settings.FullView ?
                                DocumentSettings.UDWidth_FullView : DocumentSettings.UDWidthRatio * sz.Width;
                        if (double.IsNaN(dDocWidth) == false)
                            return dDocWidth;
                    }
                    return                              m_szPendingSize.Width;
                }
                return                                  base.Width;
            }
            // Before first layout only the pending width changes and base.Width is left alone.
            // After first layout a NaN value is ignored, so this property cannot reset the width
            // to auto.
            set
            {
                if (DesignMode)
                {
                    base.Width =                        value;
                    return;
                }
                if (FirstLayoutDone == false)
                {
                    PendingSize = new Size(value, PendingSize.Height);
                    return;
                }
                if (Double.IsNaN(value))
                    return;
                base.Width = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        [Browsable(false)]
        public new double Height
        {
            // Mirrors Width. The one difference is that a docked document in full view gets the
            // whole area height rather than a stored value. For example, floating outside full
            // view, with UDHeightRatio 0.5 and an area 800 high, the result is 400.
            get
            {
                if (DesignMode)
                    return                              base.Height;
                if (Double.IsNaN(base.Height))
                {
                    if (DocumentSettings != null && DocumentSettings.Loaded)
                    {   // retrieve correct rectangle from "settings"
                        Size sz = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                        double dDocHeight = double.NaN;
                        if (IsDocked())
                            dDocHeight = TallaTorDockingManager.Settings.FullView ?
                        sz.Height : DocumentSettings.DHeightRatio * sz.Height;
                        else
                            dDocHeight = TallaTorDockingManager.Settings.FullView ?
                                DocumentSettings.UDHeight_FullView : DocumentSettings.UDHeightRatio * sz.Height;
                        if (double.IsNaN(dDocHeight) == false)
                            return dDocHeight; 
                    }
                    return                              m_szPendingSize.Height;
                }
                return                                  base.Height;
            }
            // Same rule as the Width setter: before first layout only the pending height changes,
            // and after it a NaN value is ignored.
            set
            {
                if (DesignMode)
                {
                    base.Height                         = value;
                    return;
                }
                if (FirstLayoutDone == false)
                {
                    PendingSize = new Size(PendingSize.Width, value);
                    return;
                }
                if (Double.IsNaN(value))
                    return;
                base.Height                             = value;
            }
        }

        /// <summary>
        /// Takes a rectangle in parent (documents area) coordinates. Without such a parent, both
        /// the corner and the size are stored as pending. Empty or NaN rectangles are dropped, as
        /// are calls made before the utility reports the document ready for arrange. An identical
        /// rectangle is skipped only while no size change is flagged, the initial measure has
        /// passed and arrange is still valid, so a real size change always rearranges.
        /// </summary>
        internal void SetBounds(Rect rectBounds)
        {
            if (Parent == null || (Parent as MDIDocumentsArea) == null)
            {
                PendingLocation = rectBounds.TopLeft;
                PendingSize = rectBounds.Size;
                return;
            }

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) ||
                Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
            {
                return;
            }
            if (TallaTorUtil.IsRectEqual(Bounds, rectBounds) && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid == true)
            {
                return;
            }
            
            // These go through the hiding properties, so before first layout they only update
            // PendingSize. If base.Width or base.Height is still NaN after them, the arrange below
            // is skipped.
            Width = rectBounds.Width;
            Height = rectBounds.Height;

            if (Double.IsNaN(base.Width) || Double.IsNaN(base.Height))
                return;
            Arrange(rectBounds);
        }

        /// <summary>
        /// Same flow as SetBounds, but the rectangle is in MDI frame coordinates. Outside design
        /// mode the corner is mapped to the screen; in design mode it is used unchanged. The
        /// pending location is stored in documents-area coordinates, and the equality test uses
        /// BoundsAtMDIFrame.
        /// </summary>
        internal void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            Point ptMDIParentResized = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
            {
                ptMDIParentResized = TallaTorUtil.ConvertPointToScreenCoord(
                    TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }
            if (Parent == null || (Parent as MDIDocumentsArea) == null)
            {
                PendingLocation = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea, ptMDIParentResized);
                PendingSize = rectNewBoundsAtMDIFrameCoord.Size;
                return;
            }

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            if (TallaTorUtil.IsRectEqual(BoundsAtMDIFrame, rectNewBoundsAtMDIFrameCoord) && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid == true)
            {
                return;
            }

            // Only the corner is converted into the parent's space; the size from the frame
            // rectangle is used unchanged for both Width/Height and the arrange.
            MDIDocumentsArea mda = Parent as MDIDocumentsArea;
            Point ptForArrange = TallaTorUtil.ConvertPointFromScreenCoord(mda, ptMDIParentResized);
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            if (Double.IsNaN(base.Width) || Double.IsNaN(base.Height))
                return;
            Arrange(new Rect(ptForArrange, rectNewBoundsAtMDIFrameCoord.Size));
        }

        /// <summary>
        /// Reports NONE in design mode, while the setter always forwards to FlexDock, which in
        /// design mode stores the raw value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Layout")]
        public virtual FLEX_DOCKING_ALIGN Dock
        {
            get
            {
                if (DesignMode)
                    return                              FLEX_DOCKING_ALIGN.NONE;
                return                                  FlexDock;
            }
            set
            {
                FlexDock =                              value;
            }
        }

        /// <summary>
        /// A tab page reports its tab sheet's side, so a page follows its container. In full view
        /// any stored value other than NONE, UNDEFINED and CENTER included, reads as LEFT, while
        /// m_nFlexDock keeps the real side.
        /// </summary>
        internal virtual FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                if (DesignMode)
                    return m_nFlexDock;
                if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    FlexDocumentTabSheet ft = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                    if (ft != null)
                    {
                        return ft.FlexDock;
                    }
                }
                if (TallaTorDockingManager.Settings.FullView)
                {
                    if (m_nFlexDock != FLEX_DOCKING_ALIGN.NONE)
                    {
                        return FLEX_DOCKING_ALIGN.LEFT;
                    }
                    else
                        return                              m_nFlexDock;
                }
                return                                  m_nFlexDock;
            }
            // Outside design mode, assigning the current raw value does nothing. That early return
            // also stops the recursion when children propagate the value back through this setter.
            set
            {
                if (DesignMode)
                {
                    m_nFlexDock = value;
                    return;
                }
                if (m_nFlexDock == value)
                    return;

                if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    // Only for standalone documents that are not being moved and have finished
                    // first layout. For example, going from LEFT to NONE stores LEFT as the
                    // previous dock, and going from NONE to TOP stores NONE.
                    if (!DuringMoving && FirstLayoutDone)
                        PreviousFlexDock =              (value == FLEX_DOCKING_ALIGN.NONE)? m_nFlexDock : FLEX_DOCKING_ALIGN.NONE;
                }
                            m_nFlexDock                = value;
                           ///  At this time, FlexDock variable value has been changed.
                            TallaTorDockingManager.UpdateNormalDockedDocumentsList(null);
                // When the document holds no settings object, one is looked up by ID in the frame
                // settings for this call only; the document's own DocumentSettings is not set by
                // this.
                DocSettings dsSettings = DocumentSettings;
                if (dsSettings == null)
                {   // After Import ID attributes of MDIFrame
                    TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref dsSettings);
                }
                // Settings are written only after first layout, so assignments made while loading
                // do not overwrite the saved dock.
                if (dsSettings != null && FirstLayoutDone)
                {
                    dsSettings.Dock = value;
                }
                // The tab sheet is found either through ParentTabSheetID or by asking the frame
                // settings for the sheet that lists this ID. The sheet itself gets SetFlexDock, a
                // raw write with no side effects. Each child gets the full setter, and the child
                // whose value already matches, this document included, returns at once.
                if (FirstLayoutDone && DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    DocTSSettings tsSettings = null;
                    if (ParentTabSheetID != -1)
                    {   // This document was docked position before it has been changed into UD state
                        DocSettings containedTSSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref containedTSSettings))
                        {
                            tsSettings = (DocTSSettings)containedTSSettings;
                        }
                    }
                    else
                        tsSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                    if (tsSettings != null)
                    {
                        FlexDocument flexTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, tsSettings.ID);
                        if (flexTabSheet != null)
                            flexTabSheet.SetFlexDock(value);
                        tsSettings.Dock = value;
                        // An empty CIDs array just skips the loop, leaving only the sheet updated.
                        int nCount = tsSettings.CIDs.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            long id = tsSettings.CIDs[i];
                            FlexDocument child = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, id);
                            if (child != null)
                                child.FlexDock = value;
                            DocSettings childSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(id, ref childSettings))
                            {
                                childSettings.Dock = value;
                            }
                        }
                    }
                }

                // The side panels are refreshed after the new side is stored, since they read the
                // docked state.
                this.UpdateCaptionPanel();
                this.UpdateBottomPanel();
                this.UpdateLeftPanel();
                this.UpdateRightPanel();

                // BringToFront is passed null when the document is docked and the document itself
                // when it floats.
                if (Parent != null && (Parent as MDIDocumentsArea) != null)
                {
                    MDIDocumentsArea mda = Parent as MDIDocumentsArea;
                    mda.BringToFront(IsDocked()? null : this);
                }
                if (m_ShaderPanel != null && m_ShaderPanel.Parent != null)
                    m_ShaderPanel.Refresh();

                // A floating document drops its splitter dividers; DoesAllowResize consults them
                // only when docked.
                if(IsDocked() == false)
                    this.RemoveAllDividers();
            }

        }

        /// <summary>
        /// Raw write with none of the FlexDock setter's settings updates, propagation or refreshes;
        /// the FlexDock setter uses it on the owning tab sheet.
        /// </summary>
        protected void SetFlexDock(FLEX_DOCKING_ALIGN nDock)
        {
            m_nFlexDock = nDock;
        }

        /// <summary>
        /// Assignments made during workspace import are dropped before anything else. After that it
        /// follows the FlexDock setter's pattern: an equality guard, a settings write after first
        /// layout, a raw write to the tab sheet, and the full setter on each child.
        /// </summary>
        internal virtual FLEX_DOCKING_ALIGN PreviousFlexDock
        {
            get
            {
                return m_nPreviousFlexDock;
            }
            set
            {
                if (TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                    return;
                if (DesignMode)
                {
                    m_nPreviousFlexDock                 = value;
                    return;
                }
                if (m_nPreviousFlexDock == value)
                    return;
                m_nPreviousFlexDock = value;
                if (DocumentSettings != null && FirstLayoutDone)
                {
                    DocumentSettings.PreviousFlexDock   = value;
                }
                if (FirstLayoutDone)
                {
                    DocTSSettings tsSettings = null;
                    if (ParentTabSheetID != -1)
                    {
                        DocSettings containedTSSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref containedTSSettings))
                        {
                            tsSettings = (DocTSSettings)containedTSSettings;
                        }
                    }
                    else
                        tsSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                    if (tsSettings != null)
                    {
                        FlexDocument flexTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, tsSettings.ID);
                        if (flexTabSheet != null)
                            flexTabSheet.SetPreviousFlexDock(value);
                        tsSettings.PreviousFlexDock     = value;
                        int nCount = tsSettings.CIDs.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            long id = tsSettings.CIDs[i];
                            FlexDocument child = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, id);
                            if (child != null)
                                child.PreviousFlexDock = value;
                            DocSettings childSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(id, ref childSettings))
                            {
                                childSettings.PreviousFlexDock = value;
                            }
                        }

                    }

                }
            }
        }
        
        /// <summary>
        /// Raw write used on the tab sheet, so PreviousFlexDock propagation does not recurse
        /// through the sheet.
        /// </summary>
        protected void SetPreviousFlexDock(FLEX_DOCKING_ALIGN nDock)
        {
            m_nPreviousFlexDock = nDock;
        }

        /// <summary>
        /// The setter rebuilds the docked list because IsDocked depends on the style. A tab page
        /// style creates its DocumentTab only if none exists; any other style detaches and drops
        /// the tab. Clip bounds, border and caption are refreshed afterwards.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FLEX_DOCUMENTSTYLE DocumentStyle
        {
            get
            {
                return                                  m_nDocumentStyle;
            }
            internal set
            {
                if (m_nDocumentStyle == value)
                    return;
                m_nDocumentStyle = value;
                TallaTorDockingManager.UpdateNormalDockedDocumentsList(null);
                if (DocumentSettings != null && FirstLayoutDone)
                {
                    DocumentSettings.Style              = value;
                }
                switch(m_nDocumentStyle)
                {
                    case FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE:
                        {
                            if (m_Tab == null)
                                m_Tab = new DocumentTab(this);
                        }
                        break;
                    default:// FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_STANDALONE
                        {
                            if (m_Tab != null)
                            {
                                m_Tab.SetParent(null);
                                m_Tab = null;
                            }
                        }
                        break;
                }
                UpdateClipBounds();
                UpdateBorder();
                if (m_CaptionPanel != null)
                {
                    if (m_CaptionPanel.TextPanel != null)
                        m_CaptionPanel.TextPanel.Refresh();
                    RefreshCaptionButtons();
                }
            }
        }

        /// <summary>
        /// False when no animator has been created.
        /// </summary>
        internal bool                        IsAnimating
        {
            get
            {
                return                                  (m_AnimateDoc != null)? m_AnimateDoc.IsAnimating : false;
            }
        }

        /// <summary>
        /// The last term parses as (DocumentStyle == TABPAGE) == false, so a tab page counts as
        /// undocked even though its FlexDock reports the sheet's side. Only a real side, neither
        /// NONE nor UNDEFINED, counts as docked.
        /// </summary>
        public virtual bool                 IsDocked()
        {
            return (FlexDock != FLEX_DOCKING_ALIGN.NONE && FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED
                && DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE == false);
        }

        /// <summary>
        /// Stored as a ratio of the documents area width after clamping to the minimum document
        /// width. For example, 150 with a minimum of 200 on a 1000-wide area stores 0.2 and reads
        /// back as 200; if the area later grows to 1500 wide, it reads 300. It is saved as
        /// IDWidthRatio only after first layout.
        /// </summary>
        internal double                     InitialDockedWidth  
        {
            get
            {
                Size szDesktop                          = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                return (m_dInitialDockedWidthRatio)*szDesktop.Width;
            }
            set
            {
                if (Double.IsNaN(value))
                    return;
                Size szDesktop                  = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;

                m_dInitialDockedWidthRatio      = Math.Max(value,
                    SystemManager.FlexParameters.MinimumDocumentWidth) / szDesktop.Width;
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.IDWidthRatio       = m_dInitialDockedWidthRatio;
            }
        }

        /// <summary>
        /// Same ratio scheme as InitialDockedWidth, using the area height and the minimum document
        /// height, and saved as IDHeightRatio.
        /// </summary>
        internal double                     InitialDockedHeight
        {
            get
            {
                Size szDesktop                          = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                return (m_dInitialDockedHeightRatio)*szDesktop.Height;
            }
            set
            {
                if (Double.IsNaN(value))
                    return;

                Size szDesktop = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;

                m_dInitialDockedHeightRatio             = Math.Max(value, 
                    (double)SystemManager.FlexParameters.MinimumDocumentHeight) / szDesktop.Height;
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.IDHeightRatio      = m_dInitialDockedHeightRatio;
            }
        }

        /// <summary>
        /// In full view it returns the absolute full-view width. Otherwise it returns the stored
        /// ratio times the area width. With no ratio yet, it tries the loaded DWidthRatio, then the
        /// pending width, then the base width.
        /// </summary>
        internal virtual double             DockedWidth
        {
            get
            {
                if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView)
                    return DockedWidth_FullView;

                Size szDesktop = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                if (Double.IsNaN(m_dDockedWidthRatio))
                {
                    if (DocumentSettings != null && DocumentSettings.Loaded)
                    {
                        double dDockedWidthRatio = DocumentSettings.DWidthRatio;
                        if (double.IsNaN(dDockedWidthRatio) == false)
                        {
                            return dDockedWidthRatio * szDesktop.Width;
                        }
                    }
                    if (double.IsNaN(m_szPendingSize.Width))
                        return base.Width;
                    return                              m_szPendingSize.Width;
                }
                return                                  m_dDockedWidthRatio * szDesktop.Width;
            }
            // A NaN value is ignored. In full view, or while no full-view width has been recorded,
            // the value becomes the full-view width. The setter stops there unless the ratio is
            // still NaN, so the first assignment seeds both values; when a ratio exists but the
            // full-view width was unset, only the full-view width changes.
            set
            {
                if (Double.IsNaN(value))
                    return;

                if (TallaTorDockingManager.Settings.FullView ||double.IsNaN(m_dDockedWidth_FullView))
                {
                    DockedWidth_FullView = value;
                    if(!double.IsNaN(m_dDockedWidthRatio))
                    return;
                }

                Size szDesktop = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;

                // Clamped to the minimum and divided by the area width. For example, 240 on a
                // 1200-wide area with a minimum of 100 gives 0.2. An unchanged ratio returns
                // early, which ends the recursion between the sheet and its children.
                double                              dNewDockedWidthRatio = Math.Max(value,
                    (double)SystemManager.FlexParameters.MinimumDocumentWidth) / szDesktop.Width;
                if (m_dDockedWidthRatio == dNewDockedWidthRatio)
                    return;
                m_dDockedWidthRatio = dNewDockedWidthRatio;
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.DWidthRatio        = m_dDockedWidthRatio;

                if (FirstLayoutDone)
                {
                    DocTSSettings tsSettings = null;
                    if (ParentTabSheetID != -1)
                    {
                        DocSettings containedTSSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref containedTSSettings))
                        {
                            tsSettings = (DocTSSettings)containedTSSettings;
                        }
                    }
                    else
                        tsSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                    if (tsSettings != null)
                    {
                        FlexDocument flexTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, tsSettings.ID);
                        // The sheet and its children receive the pixel value through their own
                        // DockedWidth setter, and each recomputes the same ratio. Their settings
                        // entries get the ratio directly.
                        if (flexTabSheet != null)
                            flexTabSheet.DockedWidth = value;
                        tsSettings.DWidthRatio = m_dDockedWidthRatio;
                        int nCount = tsSettings.CIDs.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            long id = tsSettings.CIDs[i];
                            FlexDocument child = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, id);
                            if (child != null)
                                child.DockedWidth = value;
                            DocSettings childSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(id, ref childSettings))
                            {
                                childSettings.DWidthRatio = m_dDockedWidthRatio;
                            }
                        }

                    }

                }   
            }
        }
        /// <summary>
        /// In full view it returns the whole area height, matching the Height getter. Otherwise it
        /// uses the same ratio and fallback chain as DockedWidth: stored ratio, then loaded
        /// DHeightRatio, then pending height, then base height.
        /// </summary>
        internal virtual double             DockedHeight
        {
            get
            {
                Size szDesktop = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                if (TallaTorDockingManager.Settings.FullView)
                    return                              szDesktop.Height;
                if (Double.IsNaN(m_dDockedHeightRatio))
                {
                    if (DocumentSettings != null && DocumentSettings.Loaded)
                    {
                        double dDockedHeightRatio = DocumentSettings.DHeightRatio;
                        if (double.IsNaN(dDockedHeightRatio) == false)
                        {
                            return dDockedHeightRatio * szDesktop.Height;
                        }
                    }
                    if (double.IsNaN(m_szPendingSize.Height))
                        return base.Height;
                    return                              m_szPendingSize.Height;
                }
                return                                  m_dDockedHeightRatio * szDesktop.Height;
            }
            // Ignored entirely in full view, since full view keeps no docked height of its own.
            // Otherwise it clamps to the minimum height, stores a ratio of the area height, and
            // propagates like DockedWidth.
            set
            {
                if (TallaTorDockingManager.Settings.FullView)
                    return;
                if (Double.IsNaN(value))
                    return;
                Size szDesktop = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;

                double                              dNewDockedHeightRatio = Math.Max(value,
                    (double)SystemManager.FlexParameters.MinimumDocumentHeight) / szDesktop.Height;
                if (m_dDockedHeightRatio == dNewDockedHeightRatio)
                    return;
                m_dDockedHeightRatio = dNewDockedHeightRatio;
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.DHeightRatio       = m_dDockedHeightRatio;

                if (FirstLayoutDone)
                {
                    DocTSSettings tsSettings = null;
                    if (ParentTabSheetID != -1)
                    {
                        DocSettings containedTSSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref containedTSSettings))
                        {
                            tsSettings = (DocTSSettings)containedTSSettings;
                        }
                    }
                    else
                        tsSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                    if (tsSettings != null)
                    {
                        FlexDocument flexTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, tsSettings.ID);
                        if (flexTabSheet != null)
                            flexTabSheet.DockedHeight = value;
                        tsSettings.DHeightRatio = m_dDockedHeightRatio;
                        int nCount = tsSettings.CIDs.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            long id = tsSettings.CIDs[i];
                            FlexDocument child 
                                = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, id);
                            if(child != null)
                                child.DockedHeight = value;
                            DocSettings childSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(id, ref childSettings))
                            {
                                childSettings.DHeightRatio = m_dDockedHeightRatio;
                            }
                        }

                    }
                }
            }
        }   

        /// <summary>
        /// In fit-into-screen mode it always returns the manager's FullViewWidth. Otherwise it
        /// returns the stored absolute width; if that is unset, it tries the saved DWidth_FullView,
        /// then the pending width, then the base width. This is a pixel value, not a ratio, so it
        /// does not scale with the area.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        virtual protected double                DockedWidth_FullView
        {
            get 
            {
                if (TallaTorDockingManager.MDIParent.FitIntoScreen)
                    return TallaTorDockingManager.FullViewWidth;
                if (Double.IsNaN(m_dDockedWidth_FullView))
                {
                    if (DocumentSettings != null && DocumentSettings.Loaded)
                    {
                        double dDockedWidth_FullView = DocumentSettings.DWidth_FullView;
                        if (double.IsNaN(dDockedWidth_FullView) == false)
                            return dDockedWidth_FullView;
                    }
                    if (Double.IsNaN(m_szPendingSize.Width))
                        return base.Width;
                    return                              m_szPendingSize.Width;
                }
                return                                  m_dDockedWidth_FullView;
            }
            // The sheet and its children are updated through DockedWidth, not this property. Under
            // that setter's rules each one either takes the value as its full-view width or,
            // outside full view with both values set, only recomputes its docked ratio from it.
            // Their settings entries get DWidth_FullView directly.
            set
            {
                if (Double.IsNaN(value))
                    return;
                if (m_dDockedWidth_FullView == value)
                    return;
                m_dDockedWidth_FullView = value;
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.DWidth_FullView        = m_dDockedWidth_FullView;
                if (FirstLayoutDone)
                {
                    DocTSSettings tsSettings = null;
                    if (ParentTabSheetID != -1)
                    {   // This document was docked position before it has been changed into UD state
                        DocSettings containedTSSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref containedTSSettings))
                        {
                            tsSettings = (DocTSSettings)containedTSSettings;
                        }
                    }
                    else
                        tsSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                    if (tsSettings != null)
                    {
                        FlexDocument flexTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, tsSettings.ID);
                        if (flexTabSheet != null)
                            flexTabSheet.DockedWidth = m_dDockedWidth_FullView;
                        tsSettings.DWidth_FullView = m_dDockedWidth_FullView;
                        int nCount = tsSettings.CIDs.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            long id = tsSettings.CIDs[i];
                            FlexDocument child = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, id);
                            if (child != null)
                                child.DockedWidth = m_dDockedWidth_FullView;
                            DocSettings childSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(id, ref childSettings))
                            {
                                childSettings.DWidth_FullView = m_dDockedWidth_FullView;
                            }
                        }

                    }

                }
            }
        }
    }
}
