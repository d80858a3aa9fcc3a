/*
 * Stacks docked panels in one dock slot: top to bottom for a left or right dock, left to right for
 * top or bottom, with a FlexSplitter in each PANELDIVIDER_LENGTH gap. AddPage and InsertPage
 * either commit a page at once or queue an AddPageInfo, animate the page, and let a worker thread
 * post the commit to the dispatcher after the animation and first layout end. Every layout pass
 * scales each page's docked length by free space over total docked length, and the last page takes
 * the remainder. Page order is mirrored into stored settings. RestoreToPanels dissolves the sheet
 * when only one placed page would remain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Linq;
using TallaTor;
using TallaTor.MathUtil;

namespace TallaTor
{
    /// <summary>
    /// Initialize sets the sheet element itself to Hidden, so what shows are its pages, whose
    /// bounds are derived from the sheet's Location, Width and Height fields.
    /// </summary>
    public class VirtualPanelSheet : FlexPanel
    {
        /// <summary>
        /// Builds an empty sheet for the given dock. PanelStyle is set before Initialize, which
        /// takes a new ID from GetNextPresentationContainerID, so the sheet keeps that ID until
        /// LoadSettings or the ID setter replaces it.
        /// </summary>
        public VirtualPanelSheet(FLEX_DOCKING_ALIGN nDock)
        {
            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET;
            Initialize(nDock);
        }

        /// <summary>
        /// Builds a sheet around its first page. CopyInformationFromPanel runs before Initialize,
        /// so the sizes it copies are kept but the dock it sets is overwritten by nDock. If AddPage
        /// accepts the page and the page is docked, it sees an empty sheet and sets the dock back
        /// to the page's own. Because PagesCount is zero, the page is committed at once with no
        /// animation. bUsingFirstChildInfo is false because the copy has already been done.
        /// </summary>
        internal VirtualPanelSheet(FlexPanel firstChildPage, FLEX_DOCKING_ALIGN nDock, bool bForced)
        {
            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET;
            CopyInformationFromPanel(firstChildPage);
            Initialize(nDock);
            AddPage(firstChildPage, bForced, false, true);
        }

        /// <summary>
        /// Points WPF's default style lookup at a style keyed by the VirtualPanelSheet type and
        /// makes sheets focusable by default. Both settings apply to every instance, which is why
        /// they are set in the static constructor.
        /// </summary>
        static VirtualPanelSheet()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VirtualPanelSheet), new FrameworkPropertyMetadata(typeof(VirtualPanelSheet)));
            FocusableProperty.OverrideMetadata(typeof(VirtualPanelSheet), new UIPropertyMetadata(true));
        }

        #region private and internal methods

        /// <summary>
        /// Tears the sheet down. CleanUp first removes its dividers and empties the page lists.
        /// Stored settings are then marked for removal only when the sheet is not both Temporary
        /// and layout-persistent and the manager finds no panel under this ID. Even then, the
        /// settings entry and the historical order are removed only when HistoricalPagesID holds
        /// fewer than two IDs. SaveSettings(false) at the end writes nothing unless first layout
        /// has run and settings exist.
        /// </summary>
        internal override void Destroy()
        {
            FlexDisposing = true;
            CleanUp();

            bool bFindInMainPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, this.ID) != null;

            // Example: a Temporary sheet whose layout is persistent gives (false || false), so
            // bRemoveSettings is false. A non-temporary sheet that the manager cannot find
            // elsewhere gives true.
            bool bRemoveSettings = (!Temporary || !ResourcesManager.IsObjectLayoutPersistent(this.ID)) && !bFindInMainPanel;
            if (bRemoveSettings && this.m_PanelSettings.HistoricalPagesID.Length < 2)
            {
                TallaTorDockingManager.RemovePanelSettingByID(this.m_PanelSettings.ID);
                TallaTorDockingManager.RemoveHistoricalDockedPanelOrderByIDs(this.ID);
            }

            TallaTorDockingManager.RemovePanel(this, bRemoveSettings);
            SaveSettings(false);
        }

        /// <summary>
        /// Assigns a new ID, stores the dock through the FlexDock setter (which also pushes it to
        /// any pages) and hides the sheet element itself.
        /// </summary>
        protected override void Initialize(FLEX_DOCKING_ALIGN nDock)
        {
            ID = SystemManager.FlexParameters.GetNextPresentationContainerID();
            FlexDock = nDock;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pushes the sheet's cross-axis size to every page, including auto-hide pages and pages
        /// not yet laid out, then lays out the pages and repositions the dividers. m_bSizeChanged
        /// is cleared first so that the next SetBounds with an unchanged rectangle can take its
        /// early return.
        /// </summary>
        protected void VirtualPanelSheet_SizeChanged()
        {
            m_bSizeChanged = false;
            int nPageCount = m_lsPages.Count;
            for (int i = 0; i < nPageCount; i++)
            {
                FlexPanel panel = m_lsPages[i];
                // Left and right docks share width across pages; top and bottom docks share
                // height. Any other FlexDock value leaves the pages' docked sizes untouched.
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        panel.DockedWidth = this.DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        panel.DockedHeight = this.DockedHeight;
                        break;
                }
            }

            LayoutChildren();
            UpdateDividers();
        }

        /// <summary>
        /// Only empties the page and divider lists before the base reinitializes. It does not go
        /// through DeleteAllPanelDividers the way CleanUp does.
        /// </summary>
        internal override void Reinitialize()
        {
            m_lsPages.Clear();
            m_lsPanelDividers.Clear();
            base.Reinitialize();
        }

        #endregion

        #region override properties

        /// <summary>
        /// In design mode the getter always reports TOP and the setter only stores the value. At
        /// run time a repeated value is ignored. The old dock is kept in m_nPreviousFlexDock only
        /// while the sheet is docked, and the new dock is copied to every committed page so the
        /// pages follow the sheet's axis.
        /// </summary>
        [Browsable(true)]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        internal override FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                if (DesignMode)
                    return FLEX_DOCKING_ALIGN.TOP;

                return base.FlexDock;
            }
            set
            {
                if (DesignMode)
                {
                    base.FlexDock = value;
                    return;
                }

                if (m_nFlexDock == value)
                    return;

                // Read before base.FlexDock changes, so the remembered value is the dock being
                // left. For example, moving from LEFT to TOP stores LEFT.
                if (IsDocked())
                    m_nPreviousFlexDock = FlexDock;

                base.FlexDock = value;

                // Change for all child pages.
                int nPageCount = PagesCount;
                for (int i = 0; i < nPageCount; i++)
                {
                    FlexPanel panel = GetPage(i);
                    // m_nFlexDock is read after the base setter has run, and each page's own
                    // FlexDock setter then runs in turn.
                    panel.FlexDock = m_nFlexDock;
                }
            }
        }

        /// <summary>
        /// Keeps every committed page's ParentVirtualSheetID in step with the sheet's ID. Pending
        /// pages in m_lsAddingPages are not touched here, and assigning the same ID does nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override long ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                if (base.ID == value)
                    return;

                base.ID = value;

                int nPageCount = m_lsPages.Count;
                for (int i = 0; i < nPageCount; i++)
                {
                    FlexPanel page = m_lsPages[i];
                    page.ParentVirtualSheetID = value;                    
                }
            }
        }

        #endregion

        #region override methods

        /// <summary>
        /// Takes layout data from a page, usually the first one. A docked page imposes its dock on
        /// the sheet, which through the FlexDock setter also reaches existing pages; an undocked
        /// page is given the sheet's dock instead. Full-view length and ratio are copied on the
        /// cross axis: width for LEFT/RIGHT, height for every other value. The pending location and
        /// size are copied too.
        /// </summary>
        internal override void CopyInformationFromPanel(FlexPanel panel)
        {
            if (panel.IsDocked())
                FlexDock = panel.FlexDock;
            else
                panel.FlexDock = this.FlexDock;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    this.DockedWidth_FullView = panel.DockedWidth_FullView;
                    this.DockedWidthRatio = panel.DockedWidthRatio;
                    break;
                default:
                    this.DockedHeight_FullView = panel.DockedHeight_FullView;
                    this.DockedHeightRatio = panel.DockedHeightRatio;
                    break;
            }

            PendingLocation = panel.PendingLocation;
            PendingSize = panel.PendingSize;

            // A page that was never placed has a NaN location, so only the sheet's cross-axis size
            // is filled from its own docked size and no bounds are set. For example, a LEFT sheet
            // with DockedWidth 250 just gets Width 250.
            if (double.IsNaN(panel.Location.X) || double.IsNaN(panel.Location.Y))
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        Width = DockedWidth;
                        break;
                    default:
                        Height = DockedHeight;
                        break;
                }

                return;
            }

            // With a real location the sheet moves to the page's position and takes the page's
            // cross-axis size, keeping its own length along the stacking axis. A LEFT sheet gets
            // the page's Width and keeps its current Height.
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    SetBounds(new Rect(panel.Location.X, panel.Location.Y, panel.Width, this.Height));
                    break;
                default:
                    SetBounds(new Rect(panel.Location.X, panel.Location.Y, this.Width, panel.Height));
                    break;
            }
        }

        /// <summary>
        /// Each page first drops its own divider references. Then every tracked splitter is taken
        /// out of m_lsPanelDividers, unregistered from the manager and detached from its visual
        /// parent. LayoutChildren and ResizeAllPages call this before creating a fresh set between
        /// neighbouring pages.
        /// </summary>
        protected void DeleteAllPanelDividers()
        {
            int nPageCount = m_lsPages.Count;
            for (int i = 0; i < nPageCount; i++)
            {
                FlexPanel panel = m_lsPages[i];
                panel.RemoveAllDividers();
            }

            nPageCount = m_lsPanelDividers.Count;
            // Walks from the end so that removing the current item never shifts an index that is
            // still to be visited.
            for (int j = nPageCount - 1; j >= 0; j--)
            {
                FlexSplitter divider = m_lsPanelDividers[j];
                m_lsPanelDividers.Remove(divider);
                TallaTorDockingManager.RemovePanelDivider(divider);
                TallaTorUtil.DisConnectFromParent(divider);
                divider = null;
            }

            m_lsPanelDividers.Clear();
        }

        internal override bool IsTranslating
        {
            get
            {
                return base.IsTranslating;
            }
        }

        /// <summary>
        /// Places every visible page inside the sheet. Each page gets its docked length along the
        /// stacking axis, scaled by the shared ratio; the last page fills what is left, and a
        /// FlexSplitter is created between each placed pair. Nothing happens while
        /// SuspendLayoutChildren is set or before the sheet has a real width and height.
        /// VirtualPanelSheet_SizeChanged calls this after every accepted SetBounds.
        /// </summary>
        internal void LayoutChildren()
        {
            if (SuspendLayoutChildren)
                return;

            if (double.IsNaN(Width) || double.IsNaN(Height))
                return;

            // Read once at the start. During a resize the existing splitters are kept and only
            // moved through UpdateAllDividersPosition; otherwise they are all deleted here and
            // rebuilt in the loop below.
            bool bDoingResize = TallaTorDockingManager.ResizingControl;
            // Held on this sheet for the whole pass and cleared at the end. The two early returns
            // above happen before it is set.
            TallaTorDockingManager.ForcedActiveControl = this;

            // If we are currently resizing, we don't need to delete and recreate all the dividers.
            if (!bDoingResize)
                DeleteAllPanelDividers();

            // Calculate the total width of the all child pages if we fit them into the current height.
            double dAllowedTotalPanelWidth = GetSpaceForAllPagesToFitInto(null);

            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(null);

            // Get all the visible pages will be children...
            List<FlexPanel> lsVisiblePages = GetVisiblePages(null);

            // If we fit any page into the height, how much space will remain?
            double dAvailableTotalWidth = double.NaN;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    // For LEFT/RIGHT the pages stack vertically, so the variables named for width
                    // actually hold heights. Example: Bounds.Height 400 with three visible pages
                    // leaves 400 - 2 * 3 = 394 for the pages themselves.
                    dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
            }

            // The ratio of the available width and the width that the child pages need.
            double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;
            // Capped at 1 so pages shrink together when space is short but never grow past their
            // docked length; only the last page absorbs spare space. Example: docked heights 200,
            // 150 and 100 sum to 450, so the ratio is 394 / 450 ≈ 0.876. If the docked lengths sum
            // to zero while space is positive, the division gives infinity and the cap turns it
            // into 1.
            if (dRatio > 1.0)
                dRatio = 1.0;

            int nCurrPanelIndex = 0;
            FlexPanel prevPanel = null;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        double dY = Location.Y;
                        nCurrPanelIndex = 0;
                        // Walks only the list from GetVisiblePages. The indexes and the last-page
                        // test therefore refer to that filtered list, not to m_lsPages.
                        for (; nCurrPanelIndex < nVisiblePageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = lsVisiblePages[nCurrPanelIndex];
                            // Regular and tab-sheet pages that have not finished their first
                            // layout are skipped outright. They get no bounds and no splitter, and
                            // neither dY nor prevPanel moves, so the next placed page joins
                            // directly onto the previous one.
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR || 
                                 panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                            if (panel.AutoHide)
                            {
                                panel.Width = this.Width;
                                panel.Height = this.Height;
                                continue;
                            }

                            double dCurrPanelHeight = dRatio * panel.DockedHeight;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nVisiblePageCount; nNextPanelIndex++)
                            {
                                if (!lsVisiblePages[nNextPanelIndex].AutoHide)
                                    break;

                                nextPanel = lsVisiblePages[nNextPanelIndex];
                            }

                            // The last page, or a page followed only by auto-hide pages, takes the
                            // rest of the sheet instead of its scaled length. Continuing the
                            // example: 175.1 at Y 0, then 131.3 at Y 178.1, and the third page
                            // gets Bottom 400 minus 312.4 = 87.6, so the three pages and two gaps
                            // fill exactly 400. A lone page gets the full Height.
                            if (nCurrPanelIndex == nVisiblePageCount - 1 || (nextPanel != null && nNextPanelIndex == nVisiblePageCount))
                            {
                                if (prevPanel != null)
                                    dCurrPanelHeight = this.Bounds.Bottom - dY;
                                else
                                    dCurrPanelHeight = this.Height;
                            }

                            // The remainder can go negative when earlier pages overran the sheet,
                            // so it is clamped at zero.
                            dCurrPanelHeight = Math.Max(0, dCurrPanelHeight);

                            // A page in the middle of its own virtual-page animation is driven by
                            // AnimatedVirtualPage instead of getting bounds. dY still advances by
                            // the computed length, so later pages are placed as if this page had
                            // that size.
                            if (panel.IsAnimatingVirtualPage)
                                panel.AnimatedVirtualPage();
                            else
                                panel.SetBounds(new Rect(Location.X, dY, this.Width, dCurrPanelHeight));

                            if (bDoingResize)
                                panel.UpdateAllDividersPosition();
                            else
                            {
                                if (prevPanel != null)
                                {
                                    // Each splitter belongs to the lower page's top edge and is
                                    // linked both ways: the previous page holds it as its bottom
                                    // divider and this page holds it as its top divider. The list
                                    // entry lets DeleteAllPanelDividers find it again.
                                    FlexSplitter divider = TallaTorDockingManager.CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_TOP);
                                    divider.TopCtrl = prevPanel;
                                    prevPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
                                    divider.BottomCtrl = panel;
                                    panel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
                                    m_lsPanelDividers.Add(divider);
                                }
                            }

                            // Advances past this page and one divider gap, using the computed
                            // length even when the page's own size differs.
                            dY += dCurrPanelHeight + PANELDIVIDER_LENGTH;
                            prevPanel = panel;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        // Mirrors the branch above along X: pages sit left to right, each at the
                        // sheet's full height, and each splitter sits on the right-hand page's
                        // left edge.
                        double dX = Location.X;
                        nCurrPanelIndex = 0;
                        for (; nCurrPanelIndex < nVisiblePageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = lsVisiblePages[nCurrPanelIndex];
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                                panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                            if (panel.AutoHide)
                            {
                                panel.Width = this.Width;
                                panel.Height = this.Height;
                                continue;
                            }

                            double dCurrPanelWidth = dRatio * panel.DockedWidth;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nVisiblePageCount; nNextPanelIndex++)
                            {
                                if (!lsVisiblePages[nNextPanelIndex].AutoHide)
                                    break;
                                nextPanel = lsVisiblePages[nNextPanelIndex];
                            }

                            if (nCurrPanelIndex == nVisiblePageCount - 1 || (nextPanel != null && nNextPanelIndex == nVisiblePageCount))
                            {
                                // Here the remainder is measured to the sheet's Right edge. For
                                // example, Bounds.Right 600 with dX 412 leaves 188 for the last
                                // page.
                                if (prevPanel != null)
                                    dCurrPanelWidth = this.Bounds.Right - dX;
                                else
                                    dCurrPanelWidth = this.Width;
                            }

                            dCurrPanelWidth = Math.Max(0, dCurrPanelWidth);

                            if (panel.IsAnimatingVirtualPage)
                                panel.AnimatedVirtualPage();
                            else
                                panel.SetBounds(new Rect(dX, Location.Y, dCurrPanelWidth, this.Height));

                            if (bDoingResize)
                                panel.UpdateAllDividersPosition();
                            else
                            {
                                if (prevPanel != null)
                                {
                                    FlexSplitter divider = TallaTorDockingManager.CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_LEFT);
                                    divider.LeftCtrl = prevPanel;
                                    prevPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
                                    divider.RightCtrl = panel;
                                    panel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
                                    m_lsPanelDividers.Add(divider);
                                }
                            }

                            dX += dCurrPanelWidth + PANELDIVIDER_LENGTH;

                            prevPanel = panel;
                        }
                    }
                    break;
            }

            TallaTorDockingManager.ForcedActiveControl = null;
        }

        /// <summary>
        /// Runs the same sizing as LayoutChildren but only assigns each visible page's Width and
        /// Height. It sets no positions, creates no splitters, does not set ForcedActiveControl and
        /// has no NaN guard on the sheet's size. As an internal parameterless method it does not
        /// override WPF's FrameworkElement.MeasureOverride and runs only when called explicitly.
        /// ArrangeOverride then places pages using the sizes set here.
        /// </summary>
        internal void MeasureOverride()
        {
            double dAllowedTotalPanelWidth = GetSpaceForAllPagesToFitInto(null);
            int nVisiblePageCount = GetVisiblePagesCount(null);
            List<FlexPanel> lsVisiblePages = GetVisiblePages(null);
            double dAvailableTotalWidth = double.NaN;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
            }

            double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;
            if (dRatio > 1.0)
                dRatio = 1.0;

            int nCurrPanelIndex = 0;
            FlexPanel prevPanel = null;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        double dY = this.Location.Y;
                        nCurrPanelIndex = 0;
                        for (; nCurrPanelIndex < nVisiblePageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = lsVisiblePages[nCurrPanelIndex];
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                                panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                            if (panel.AutoHide)
                            {
                                panel.Width = this.Width;
                                panel.Height = this.Height;
                                continue;
                            }

                            double dCurrPanelHeight = dRatio * panel.DockedHeight;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nVisiblePageCount; nNextPanelIndex++)
                            {
                                if (!lsVisiblePages[nNextPanelIndex].AutoHide)
                                    break;
                                nextPanel = lsVisiblePages[nNextPanelIndex];
                            }

                            if (nCurrPanelIndex == nVisiblePageCount - 1 || (nextPanel != null && nNextPanelIndex == nVisiblePageCount))
                            {
                                if (prevPanel != null)
                                    dCurrPanelHeight = this.Bounds.Bottom - dY;
                                else
                                    dCurrPanelHeight = this.Height;
                            }

                            dCurrPanelHeight = Math.Max(0, dCurrPanelHeight);

                            // Pages in the middle of a virtual-page animation keep whatever size
                            // the animation gives them, but dY still advances by the computed
                            // length.
                            if (!panel.IsAnimatingVirtualPage)
                            {
                                panel.Width = this.Width;
                                panel.Height = dCurrPanelHeight;
                            }

                            dY += dCurrPanelHeight + PANELDIVIDER_LENGTH;
                            prevPanel = panel;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        double dX = this.Location.X;
                        nCurrPanelIndex = 0;
                        for (; nCurrPanelIndex < nVisiblePageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = lsVisiblePages[nCurrPanelIndex];
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                                panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                            if (panel.AutoHide)
                            {
                                panel.Width = this.Width;
                                panel.Height = this.Height;
                                continue;
                            }

                            double dCurrPanelWidth = dRatio * panel.DockedWidth;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nVisiblePageCount; nNextPanelIndex++)
                            {
                                if (!lsVisiblePages[nNextPanelIndex].AutoHide)
                                    break;
                                nextPanel = lsVisiblePages[nNextPanelIndex];
                            }

                            if (nCurrPanelIndex == nVisiblePageCount - 1 || (nextPanel != null && nNextPanelIndex == nVisiblePageCount))
                            {
                                if (prevPanel != null)
                                    dCurrPanelWidth = this.Bounds.Right - dX;
                                else
                                    dCurrPanelWidth = this.Width;
                            }

                            dCurrPanelWidth = Math.Max(0, dCurrPanelWidth);
                            if (!panel.IsAnimatingVirtualPage)
                            {
                                panel.Width = dCurrPanelWidth;
                                panel.Height = this.Height;
                            }

                            dX += dCurrPanelWidth + PANELDIVIDER_LENGTH;
                            prevPanel = panel;
                        }
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Positions visible pages one after another using each page's current Width and Height, so
        /// it relies on MeasureOverride or LayoutChildren having sized them first. Like
        /// MeasureOverride, it is internal and parameterless and is not WPF's ArrangeOverride. An
        /// animating page is not arranged but still moves the offset by its height or width plus a
        /// divider gap.
        /// </summary>
        internal void ArrangeOverride()
        {
            int nVisiblePageCount = GetVisiblePagesCount(null);
            List<FlexPanel> lsVisiblePages = GetVisiblePages(null);

            int i = 0;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        double dY = Location.Y;
                        for (i = 0; i < nVisiblePageCount; i++)
                        {
                            FlexPanel panel = lsVisiblePages[i];
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                                panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            if (!panel.AutoHide)
                            {
                                if (!panel.IsAnimatingVirtualPage)
                                    panel.Arrange(new Rect(Location.X, dY, panel.Width, panel.Height));
                                dY += panel.Height + PANELDIVIDER_LENGTH;
                            }
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        double dX = Location.X;
                        for (i = 0; i < nVisiblePageCount; i++)
                        {
                            FlexPanel panel = lsVisiblePages[i];
                            if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                                panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                                continue;

                            if (!panel.AutoHide)
                            {
                                if (!panel.IsAnimatingVirtualPage)
                                    panel.Arrange(new Rect(dX, Location.Y, panel.Width, panel.Height));

                                dX += panel.Width + PANELDIVIDER_LENGTH;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts committed pages whose AutoHide flag is clear, reading only the live flag.
        /// NonAutoHidenPanesCount also consults the stored settings.
        /// </summary>
        protected int GetNonAutoHidenPanelsCount()
        {
            int nCount = 0;
            int nCount1 = m_lsPages.Count;

            for (int i = 0; i < nCount1; i++)
            {
                FlexPanel page = m_lsPages[i];
                if (!page.AutoHide)
                    nCount++;
            }

            return nCount;
        }

        /// <summary>
        /// Dividers are deleted while m_lsPages still holds the pages, because
        /// DeleteAllPanelDividers asks each page to drop its own divider references. Clearing the
        /// pages first would leave those references in place.
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();
            DeleteAllPanelDividers();
            m_lsPages.Clear();
            m_lsPanelDividers.Clear();
        }
        #endregion // private and internal methods

        #region public methods - Add/Insert/Remove/Get pages for the virtual panel sheet

        /// <summary>
        /// Compares by reference and searches only committed pages, so a page still waiting in
        /// m_lsAddingPages reports -1.
        /// </summary>
        public int GetPageIndex(FlexPanel panel)
        {
            int nCount = m_lsPages.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (panel == m_lsPages[i])
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the first committed page with this ID, or -1. Pending pages are not
        /// searched.
        /// </summary>
        public int GetPageIndex(long nPageID)
        {
            int nIndex = -1;

            int nCount = m_lsPages.Count;
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (nPageID == m_lsPages[nIndex].ID)
                    return nIndex;
            }

            return -1;
        }

        /// <summary>
        /// Gets the page at the specified index
        /// </summary>
        /// <param name="nIndex">The index in the virtual sheet. </param>
        /// <returns> Page at the specified index. </returns>
        public FlexPanel GetPage(int nIndex)
        {
            // Out-of-range indexes give null instead of throwing. DoInsertPage and Replace rely on
            // this to detect that nothing follows an inserted page.
            if (nIndex >= m_lsPages.Count || nIndex < 0)
                return null;

            FlexPanel panel = m_lsPages[nIndex];
            return panel;
        }

        /// <summary>
        /// Add the panel at the end of the virtual panel sheet.
        /// </summary>
        /// <param name="panel">The panel to be added into the virtual panel sheet. </param>
        /// <param name="bUsingFirstChildInfo">Figure out whether will save the information of the first page of current virtual panel.</param>
        public virtual void AddPage(FlexPanel panel, bool bUsingFirstChildInfo)
        {
            // Public entry point: never forced past the settings checks, and always updates stored
            // settings.
            AddPage(panel, false, bUsingFirstChildInfo, true);          
        }

        /// <summary>
        /// Queues or commits a page. Unless bForced, the stored settings can veto it. A page that
        /// passes the checks is marked as belonging to this sheet straight away. It is then
        /// committed either at once or after an animation and a worker thread; the commit appends
        /// it or uses the slot FindInsertIndex derives from stored order.
        /// </summary>
        internal virtual void AddPage(FlexPanel panel, bool bForced, bool bUsingFirstChildInfo, bool bUpdateSettings)
        {
            if (panel.Discarded)
                return;

            if (!bForced)
            {
                // First check whether the settings has indicated that this page should not be added to this virtual sheet.
                PSettings panelSettings = null;

                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref panelSettings);

                // panel's parent virtual sheet are the same...
                VirtualPanelSheet parentVirtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(panel);
                // A page that the manager already places under a sheet with this ID is not added a
                // second time.
                if (parentVirtualSheet != null && parentVirtualSheet.ID == this.ID)
                    return;

                // Check whether the panel is available to add into the virtual panel sheet.
                if ((panelSettings != null && panelSettings.Loaded && (panelSettings.Hidden || 
                    panelSettings.PVID != this.ID || panelSettings.PVS == false || panelSettings.Style == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE))
                    || (panelSettings == null && (panel.Closing || panel.Hidden)))
                {
                    return;
                }
            }

            // If the panel already exist in the virtual panel sheet, just skip.
            if (m_lsPages.Find(delegate(FlexPanel FoundPane) { return FoundPane == panel; }) != null ||
                m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo) { return FoundInfo.m_Page == panel; }) != null)
            {
                return;
            }

            long[] FindOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(FindOrder, bUpdateSettings);

            // Structure the information for adding the page onto the virtual panel sheet...
            AddPageInfo newPageInfo = new AddPageInfo();
            // Reset here and set again at the start of DoAddPage, so anything waiting on
            // AddInsertPageEvent blocks until the add is committed.
            panel.AddInsertPageEvent.Reset();
            // -1 marks an append. GetAllPages treats a negative index as the front of its list.
            newPageInfo.m_nInsertIndex = -1;
            newPageInfo.m_Page = panel;
            newPageInfo.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            newPageInfo.m_bUpdateSettings = bUpdateSettings;
            newPageInfo.m_Thread = null;

            // The first page of an empty sheet decides the sheet's dock when that page is docked.
            // Later pages are made to follow the sheet in DoAddPage.
            if (m_lsPages.Count == 0 && panel.IsDocked())
                FlexDock = panel.FlexDock;

            // It's now a page of virtual panel sheet...
            panel.PageOfVirtualSheet = true;
            // Both flags are set before the commit, so during the animation the page already
            // reports this sheet as its parent.
            panel.ParentVirtualSheetID = this.ID;

            // Falls back to an immediate commit when the window has no source yet, animation is
            // off, the page has no AnimatePanel, the page has not been laid out, or the sheet is
            // empty.
            if (!TallaTorDockingManager.MDIParent.SourceInitialized || m_bNoAnimate || panel.AnimatePanel == null
                || !panel.FirstLayoutDone || PagesCount == 0)
            {
                DoAddPage(newPageInfo);
                return;
            }

            // Asks where the page would sit if appended at index PagesCount. The page is not yet
            // committed, so this overload lays out a copy of the page list with the page inserted.
            // With fewer than two committed pages it returns Rect.Empty.
            Rect childRect = GetChildPanelBoundsAtMDIFrame(panel, panel, panel, PagesCount);
           
            // For a docked sheet, an invalid or empty target falls back to the manager's docked
            // bounds for the page. If that is empty too, the page is committed without animation.
            if (MyUtil.IsRectInvalid(childRect) || childRect.IsEmpty)
            {
                if (this.IsDocked())
                {
                    childRect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(panel, panel, false);
                }
            }

            if (childRect.IsEmpty)
            {
                DoAddPage(newPageInfo);
                return;
            }

            // Queued under the lock before the worker starts, so the worker's snapshot of
            // m_lsAddingPages includes this page.
            lock (m_lsAddingPages)
                m_lsAddingPages.Add(newPageInfo);
            Thread thread = new Thread(new ThreadStart(AddPageThreadProc));
            // m_Thread is filled in before Start, so when the worker later searches
            // m_lsAddingPages for its own thread it finds this entry.
            newPageInfo.m_Thread = thread;
            m_lsThreads.Add(thread);
            thread.Start();
            
            // Now start animating panel...
            double dX = (childRect.Left + childRect.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
            // The animation starts from a MinimizedDocumentBarSize rectangle centred on the
            // target. Example: target (100, 50)-(300, 250) with a 40 x 20 bar gives dX (100 + 300
            // - 40) / 2 = 180 and dY (50 + 250 - 20) / 2 = 140. The small rectangle's centre,
            // (200, 150), then matches the target's centre.
            double dY = (childRect.Top + childRect.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
            Rect startRect = new Rect(dX, dY, SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            // The worker thread waits on AnimatePanel.Event, together with the page's
            // FirstLayoutDoneEvent, before it posts DoAddPage.
            panel.AnimatePanel.Animated(null, null, startRect, childRect, true);
        }

        /// <summary>
        /// Runs on a worker thread. It waits until every queued page has finished both its
        /// animation and its first layout, then hands the add back to the dispatcher. It reads
        /// m_lsAddingPages under a lock, because the UI thread may change it.
        /// </summary>
        internal    void    AddPageThreadProc()
        {
            // BeginCriticalRegion and EndCriticalRegion tell a hosting runtime that an abort or
            // unhandled exception inside this span may affect more than this thread.
            Thread.BeginCriticalRegion();

            {
                ManualResetEvent[] events;
                lock (m_lsAddingPages)
                {
                    int nUnanimatedPanelGroupSize = m_lsAddingPages.Count;
                    // Two handles per queued page: even slots hold the animation event and odd
                    // slots the first-layout event, so three pending pages give six handles. The
                    // snapshot is taken once, so a page queued after this point is not part of
                    // this worker's wait.
                    events = new ManualResetEvent[nUnanimatedPanelGroupSize * 2];
                    if (nUnanimatedPanelGroupSize > 0)
                    {
                        for (int i = 0; i < nUnanimatedPanelGroupSize; i++)
                        {
                            AddPageInfo info = m_lsAddingPages[i];
                            FlexPanel panel = info.m_Page as FlexPanel;

                            events[i * 2] = panel.AnimatePanel.Event;
                            events[i * 2 + 1] = panel.FirstLayoutDoneEvent;
                        }
                    }
                }

                // Blocks until every handle is signalled.
                TallaTorUtil.WaitAll(events);
                // Once the wait ends, the worker removes itself from m_lsThreads under
                // m_LockRemoveThread, then finds its own AddPageInfo by matching m_Thread.
                // List.Find returns null if no entry matches.
                Thread thisThread = System.Threading.Thread.CurrentThread;
                lock (m_LockRemoveThread)
                {
                    if (m_lsThreads.Contains(thisThread))
                        m_lsThreads.Remove(thisThread);
                }

                AddPageInfo info1;
                lock (m_lsAddingPages)
                {
                    info1 = m_lsAddingPages.Find(delegate(AddPageInfo foundInfo)
                    {
                        return foundInfo.m_Thread == thisThread;
                    });
                }
                // The commit is posted at Input priority with BeginInvoke, so DoAddPage runs on
                // the main window's dispatcher thread while this worker finishes without waiting
                // for it.
                TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                    (Action)delegate()
                    {
                        DoAddPage(this, info1);
                    });
            }

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static form of DoAddPage that takes the sheet explicitly; the worker's posted delegate
        /// calls it.
        /// </summary>
        internal    static  void    DoAddPage(VirtualPanelSheet sheet, AddPageInfo info)
        {
            sheet.DoAddPage(info);
        }

        /// <summary>
        /// Commits a page on the UI thread, whether called directly or posted by the worker.
        /// AddInsertPageEvent is set and the entry is removed from m_lsAddingPages before Discarded
        /// is checked, so a page discarded during its animation still leaves the queue. The first
        /// page is handed to InsertPanelAtFrontOf together with this sheet. Later pages go to the
        /// slot FindInsertIndex picks, or to the end.
        /// </summary>
        internal    void    DoAddPage(AddPageInfo info)
        {
            Closing = false;
            this.Event.Set();

            FlexPanel panel = (FlexPanel)info.m_Page;
            panel.AddInsertPageEvent.Set();
            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove( info);
            if (panel.Discarded)
                return;

            // Settings are loaded, and created if absent, before PanelSettings is used below for
            // AddChildPageID.
            if (PanelSettings == null)
                LoadSettings(true);

            // ForcedActiveControl points at the page while it is inserted and is cleared after
            // ReplaceTranslation.
            TallaTorDockingManager.ForcedActiveControl = panel;
            if (m_lsPages.Count == 0)
            {
                // Add the page into the main panel container, figure out which container this this panel should be added into.
                TallaTorDockingManager.InsertPanelAtFrontOf(panel, this, info.m_bUpdateSettings);

                // With bUsingFirstChildInfo, the sheet takes the first page's dock, sizes and
                // position through CopyInformationFromPanel.
                if (bUsingFirstChildInfo)
                    CopyInformationFromPanel(panel);
            }

            VPSSettings settings = (VPSSettings)PanelSettings;
            // A found index means the stored child order already places the page before a
            // committed page, so the list insert leaves the stored IDs unchanged. -1 appends the
            // page and records its ID at the end. See FindInsertIndex for a worked example.
            int nInsertIndex = settings != null ? FindInsertIndex(panel) : -1;

            if (nInsertIndex == -1)
            {
                m_lsPages.Add(panel);
                PanelSettings.AddChildPageID(panel.ID);
            }
            else
                m_lsPages.Insert(nInsertIndex, panel);

            // CopyInfoToPanel gives the page the sheet's stored or current full-view size and
            // ratio on the cross axis.
            if (m_lsPages.Count > 0)
                CopyInfoToPanel(panel);

            panel.PageOfVirtualSheet = true;
            panel.ParentVirtualSheetID = this.ID;
            // The page's dock is forced to the sheet's. HistoricalPagesID is then refreshed, and
            // ReplaceTranslation runs for the page.
            panel.FlexDock = FlexDock;
            UpdateHistoricalPagesID();
            ReplaceTranslation(panel);
            TallaTorDockingManager.ForcedActiveControl = null;

            // A full layout of the dock happens only once the window has a source and the sheet
            // itself has been laid out. ResizeAllPages has its own guards and may also return
            // without doing anything.
            if(TallaTorDockingManager.MDIParent.SourceInitialized && FirstLayoutDone)
            {
                TallaTorDockingManager.LayoutAllPanels(FlexDock);
            }

            ResizeAllPages();
        }

        /// <summary>
        /// Insert the panel at the specified index in the virtual panel sheet.
        /// </summary>
        /// <param name="nIndex">The index where the panel will be</param>
        /// <param name="panel">The panel to be inserted into the virtual panel sheet. </param>
        /// <param name="bUsingFirstChildInfo">Figure out whether will save the information of the first page of current virtual panel</param>
        public virtual void InsertPage(int nIndex, FlexPanel panel, bool bUsingFirstChildInfo)
        {
            // Public entry point: not forced, and always updates stored settings.
            InsertPage(nIndex, panel, false, bUsingFirstChildInfo, true);
        }

        /// <summary>
        /// Insert the panel at the specified index in the virtual panel sheet.
        /// </summary>
        /// <param name="nIndex">The index where the panel will be inserted.</param>
        /// <param name="panel">The panel to be inserted into the virtual panel sheet. </param>
        /// <param name="bForced">Figure out whether the panel is forced to be inserted into the virtual sheet/</param>
        /// <param name="bUsingFirstChildInfo">Figure out whether will save the information of the first page of current virtual panel</param>
        internal virtual void InsertPage(int nIndex, FlexPanel panel, bool bForced, bool bUsingFirstChildInfo, bool bUpdateSettings)
        {
            // Same flow as the internal AddPage, but with a requested index. A negative index is
            // rejected outright. An index past the end is clamped later: here for the animation
            // target, and in DoInsertPage for the commit.
            if (nIndex < 0)
                return;

            if (panel.Discarded)
                return;

            if (!bForced)
            {
                // First check whether the settings has indicated that this page should not be added to this virtual sheet.
                PSettings panelSettings = null;

                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref panelSettings);

                // panel's parent virtual sheet are the same...
                VirtualPanelSheet parentVirtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(panel);
                if (parentVirtualSheet != null && parentVirtualSheet.ID == this.ID)
                    return;

                // Check whether the panel is available to insert into the virtual panel sheet.
                if ((panelSettings != null && panelSettings.Loaded 
                    && (panelSettings.Hidden || panelSettings.PVID != this.ID 
                    || panelSettings.PVS == false || panelSettings.Style == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE))
                    || (panelSettings == null && (panel.Closing || panel.Hidden)))
                {
                    return;
                }
            }

            // If the panel already exist in the virtual panel sheet, just skip.
            if (m_lsPages.Find(delegate(FlexPanel FoundPanel) { return FoundPanel == panel; }) != null ||
                m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo) { return FoundInfo.m_Page == panel; }) != null)
            {
                return;
            }

            long[] FindOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(FindOrder, bUpdateSettings);

            // Structure the information for inserting the page onto the virtual panel sheet...
            AddPageInfo newPageInfo = new AddPageInfo();
            panel.AddInsertPageEvent.Reset();
            // The requested index is carried to DoInsertPage. GetAllPages also uses it to place
            // the pending ID.
            newPageInfo.m_nInsertIndex = nIndex;
            newPageInfo.m_Page = panel;
            newPageInfo.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            newPageInfo.m_bUpdateSettings = bUpdateSettings;
            newPageInfo.m_Thread = null;

            if (m_lsPages.Count == 0 && panel.IsDocked())
                FlexDock = panel.FlexDock;

            // It's now a page of virtual panel sheet...
            panel.PageOfVirtualSheet = true;
            panel.ParentVirtualSheetID = this.ID;

            if (!TallaTorDockingManager.MDIParent.SourceInitialized || m_bNoAnimate || panel.AnimatePanel == null
                || !panel.FirstLayoutDone || PagesCount == 0)
            {
                DoInsertPage(newPageInfo);
                return;
            }

            // Math.Min keeps the index within the copied list, since List.Insert throws for an
            // index beyond its count. For example, nIndex 7 with three pages asks for slot 3.
            Rect childRect = GetChildPanelBoundsAtMDIFrame(panel, panel, panel, Math.Min(nIndex, PagesCount));

            if (MyUtil.IsRectInvalid(childRect) || childRect.IsEmpty)
            {
                if (this.IsDocked())
                {
                    childRect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(panel, panel, false);
                }
            }

            if (childRect.IsEmpty)
            {
                DoInsertPage(newPageInfo);
                return;
            }
            lock (m_lsAddingPages)
                m_lsAddingPages.Add(newPageInfo);
            Thread thread = new Thread(new ThreadStart(InsertPageThreadProc));
            newPageInfo.m_Thread = thread;
            m_lsThreads.Add(thread);
            thread.Start();  

            // Now start animating panel...
            double dX = (childRect.Left + childRect.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
            // Same centred start rectangle as in AddPage.
            double dY = (childRect.Top + childRect.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
            Rect startRect = new Rect(dX, dY, SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            panel.AnimatePanel.Animated(null, null, startRect, childRect, true);
        }

        /// <summary>
        /// Worker body for InsertPage. It matches AddPageThreadProc except that it waits with
        /// WaitHandle.WaitAll directly and posts DoInsertPage.
        /// </summary>
        internal    void    InsertPageThreadProc()
        {
            Thread.BeginCriticalRegion();

            {
                ManualResetEvent[] events;
                lock (m_lsAddingPages)
                {
                    int nUnanimatedPanelGroupSize = m_lsAddingPages.Count;
                    events = new ManualResetEvent[nUnanimatedPanelGroupSize * 2];
                    if (nUnanimatedPanelGroupSize > 0)
                    {
                        for (int i = 0; i < nUnanimatedPanelGroupSize; i++)
                        {
                            AddPageInfo info = m_lsAddingPages[i];
                            FlexPanel panel = info.m_Page as FlexPanel;

                            events[i * 2] = panel.AnimatePanel.Event;
                            events[i * 2 + 1] = panel.FirstLayoutDoneEvent;
                        }
                    }
                }

                WaitHandle.WaitAll(events);
                Thread thisThread = System.Threading.Thread.CurrentThread;
                lock (m_LockRemoveThread)
                {
                    if (m_lsThreads.Contains(thisThread))
                        m_lsThreads.Remove(thisThread);
                }

                AddPageInfo info1;
                lock (m_lsAddingPages)
                {
                    info1 = m_lsAddingPages.Find(delegate(AddPageInfo foundInfo)
                    {
                        return foundInfo.m_Thread == thisThread;
                    });
                }
                TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                    (Action)delegate()
                    {
                        DoInsertPage(this, info1);
                    });
            }

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static form used by the delegate that InsertPageThreadProc posts.
        /// </summary>
        internal static void DoInsertPage(VirtualPanelSheet sheet, AddPageInfo info)
        {
            sheet.DoInsertPage(info);
        }

        /// <summary>
        /// Commits an insert; indexes below zero or past PagesCount become an append. Unlike
        /// DoAddPage, CopyInfoToPanel runs first and only when pages already exist. A slot found by
        /// FindInsertIndex wins over the requested index. The stored child IDs are then updated
        /// from the page that ends up right after the requested slot.
        /// </summary>
        internal    void    DoInsertPage(AddPageInfo info)
        {
            Closing = false;
            this.Event.Set();

            int nInsertIndex = info.m_nInsertIndex;
            // Example: nInsertIndex 5 with three committed pages becomes 3.
            if (nInsertIndex < 0 || nInsertIndex > PagesCount)
                nInsertIndex = PagesCount;

            FlexPanel panel = (FlexPanel)info.m_Page;
            panel.AddInsertPageEvent.Set();
            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove( info);
            if (panel.Discarded)
                return;

            if (PanelSettings == null)
                LoadSettings(true);

            if (m_lsPages.Count > 0)
                CopyInfoToPanel(panel);

            TallaTorDockingManager.ForcedActiveControl = panel;
            if (m_lsPages.Count == 0)
            {
                // Add the page into the main panel container, figure out which container this this panel should be added into.
                TallaTorDockingManager.InsertPanelAtFrontOf(panel, this, info.m_bUpdateSettings);

                if (bUsingFirstChildInfo)
                    CopyInformationFromPanel(panel);
            }

            VPSSettings settings = (VPSSettings)PanelSettings;
            int nInsertIndex1 = settings != null ? FindInsertIndex(panel) : -1;

            if (nInsertIndex1 == -1)
                m_lsPages.Insert(nInsertIndex, panel);
            else
                m_lsPages.Insert(nInsertIndex1, panel);

            // Looks at the page now at the requested index + 1. Example: inserting P at 1 into [A,
            // B, C] gives [A, P, B, C], so B is found and P's ID is placed beside B's in the
            // stored list, if B is recorded there. At the end of the list nothing follows, and P's
            // ID is appended.
            FlexPanel nextPanel = GetPage(nInsertIndex + 1);
            if (nextPanel == null)
                PanelSettings.AddChildPageID(panel.ID);
            else
            {
                if (PanelSettings.FindPageIndex(nextPanel.ID) != -1)
                    PanelSettings.InsertChildPageID(nextPanel.ID, panel.ID);
            }

            panel.PageOfVirtualSheet = true;
            panel.ParentVirtualSheetID = this.ID;
            panel.FlexDock = FlexDock;
            UpdateHistoricalPagesID();
            ReplaceTranslation(panel);
            TallaTorDockingManager.ForcedActiveControl = null;

            if (TallaTorDockingManager.MDIParent.SourceInitialized && FirstLayoutDone)
            {
                TallaTorDockingManager.LayoutAllPanels(FlexDock);
            }

            ResizeAllPages();
        }

        /// <summary>
        /// Swaps one page for another in place. If the old page is still pending, its AddPageInfo
        /// is simply pointed at the new panel, so the pending commit adds that panel instead.
        /// Otherwise the new panel is inserted at the old page's index and given the sheet's dock,
        /// the cross-axis size and the old page's exact bounds. The old page is then removed from
        /// the list and from the stored child IDs.
        /// </summary>
        internal void Replace(FlexPanel replacedPanel, FlexPanel replacingPanel)
        {
            if (replacingPanel.Discarded)
                return;

            int nCount = m_lsAddingPages.Count;
            for (int i = 0; i < nCount; i++)
            {
                AddPageInfo info = m_lsAddingPages[i];
                if (info.m_Page == replacedPanel)
                {
                    info.m_Page = replacingPanel;
                    return;
                }
            }

            int nIndex = GetPageIndex(replacedPanel);
            if (nIndex < 0)
                return;

            // If the panel already exist in the virtual panel sheet, just skip.
            if (m_lsPages.Find(delegate(FlexPanel FoundPanel) { return FoundPanel == replacingPanel; }) != null)
            {
                return;
            }

            // When the old page was already laid out, the newcomer is tracked in
            // m_lsReplacingPanels until its own first layout, so GetVisiblePages and
            // GetVisiblePagesCount count it in the meantime. The callback subscribed here ends the
            // tracking.
            if (replacedPanel.FirstLayoutDone)
            {
                if (m_lsReplacingPanels.Find(delegate(FlexPanel panel)
                {
                    return panel == replacingPanel;
                }) == null)
                {
                    m_lsReplacingPanels.Add(replacingPanel);
                    replacingPanel.FirstLayoutDoneEventCallback += ReplacingPanel_FirstLayoutDoneEventCallback;
                }
            }

            TallaTorDockingManager.ForcedActiveControl = replacingPanel;
            if (PanelSettings == null)
                CreateSettings();

            m_lsPages.Insert(nIndex, replacingPanel);
            // Inserting at nIndex pushes the old page to nIndex + 1, so nextPanel is the replaced
            // page itself and the new ID lands at that page's position in the stored list.
            FlexPanel nextPanel = GetPage(nIndex + 1);
            if (nextPanel == null)
                PanelSettings.AddChildPageID(replacingPanel.ID);
            else
            {
                int nFind = PanelSettings.FindPageIndex(nextPanel.ID);
                if (nFind != -1)
                    PanelSettings.InsertChildPageIDAt(nFind, replacingPanel.ID);
            }

            replacingPanel.PageOfVirtualSheet = true;
            replacingPanel.ParentVirtualSheetID = this.ID;
            replacingPanel.FlexDock = FlexDock;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    replacingPanel.DockedWidth = this.DockedWidth;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    replacingPanel.DockedHeight = this.DockedHeight;
                    break;
            }
            replacingPanel.SetBounds(new Rect(replacedPanel.Location, new Size(replacedPanel.Width, replacedPanel.Height)));
            // The swap leaves the page count unchanged, so this removal does not dissolve a sheet
            // that had two or more committed pages.
            RemovePage(replacedPanel, true);
            PanelSettings.RemoveChildPageID(replacedPanel.ID);
            UpdateHistoricalPagesID();
        }

        /// <summary>
        /// Ends the tracking started in Replace. Once the new panel has done its first layout it is
        /// removed from m_lsReplacingPanels and the handler unsubscribes, so it runs at most once
        /// per subscription. Senders that are not FlexPanels are ignored.
        /// </summary>
        protected   void    ReplacingPanel_FirstLayoutDoneEventCallback(object sender, EventArgs e)
        {
            FlexPanel panel = sender as FlexPanel;
            if (panel == null)
                return;

            if (m_lsReplacingPanels.Find(delegate(FlexPanel x)
            {
                return x == panel;
            }) != null)
            {
                m_lsReplacingPanels.Remove(panel);
                panel.FirstLayoutDoneEventCallback -= ReplacingPanel_FirstLayoutDoneEventCallback;            
            }
        }

        /// <summary>
        /// Removes pages from the end and rereads the count each time, because a removal can
        /// dissolve the sheet. Example with three pages and none pending: removing the third leaves
        /// two; removing the second leaves one, so RestoreToPanels also takes out the first and the
        /// count drops to zero.
        /// </summary>
        internal void RemoveAllPages()
        {
            int nCount = m_lsPages.Count;
            while (nCount > 0)
            {
                FlexPanel panel = m_lsPages[nCount - 1];
                RemovePage(panel, true);
                nCount = m_lsPages.Count;
            }
        }

        /// <summary>
        /// Remove the panel from the virtual panel sheet.
        /// </summary>
        /// <param name="panel">The panel to be removed from the virtual panel sheet. </param>
        public void RemovePage(FlexPanel panel)
        {
            // Unlike the internal overload, this one also clears the page's PageOfVirtualSheet
            // flag afterwards.
            RemovePage(panel, true);
            panel.PageOfVirtualSheet = false;
        }

        /// <summary>
        /// Once only one page, counting pending pages, would be left and it is a placed page, the
        /// sheet dissolves. The page that remains goes back into the container as a plain panel
        /// and the sheet is removed.
        /// </summary>
        internal    void    RemovePage(FlexPanel panel, bool bUpdateSettings)
        {
            // If the panel does not exist in the virtual panel sheet, just skip.
            if (m_lsPages.Find(delegate(FlexPanel FoundPanel) { return FoundPanel == panel; }) == null)
            {
                return;
            }

            TallaTorDockingManager.ForcedActiveControl = panel;
            m_lsPages.Remove(panel);
            // Example: with two committed pages and none pending, removing one gives a sum of 1,
            // so the sheet dissolves. With one more page still pending the sum is 2 and the sheet
            // stays. Removing the last committed page leaves Count at 0, which never dissolves.
            if (m_lsPages.Count > 0 && m_lsPages.Count + m_lsAddingPages.Count == 1)
            {
                RestoreToPanels(bUpdateSettings);
                TallaTorDockingManager.ForcedActiveControl = null;
                return;
            }

            // Otherwise the remaining pages are resized to share the freed space.
            ResizeAllPages();
            TallaTorDockingManager.ForcedActiveControl = null;
        }

        /// <summary>
        /// Dissolves the sheet around its single remaining page. The page inherits the sheet's
        /// mouse-down position, and InsertPanelAtFrontOf is given the sheet and the page. The page
        /// then leaves m_lsPages, and the sheet is closed and unregistered from the manager.
        /// m_lsPages must not be empty, since element 0 is read without a check.
        /// </summary>
        internal    void    RestoreToPanels(bool bUpdateSettings)
        {
            SaveStartInformation();

            // This is the last page in virtual panel sheet, restore it to the last position in the panels.
            FlexPanel childPage = m_lsPages[0];
            childPage.LeftButtonDownPanelPosAtMDIFrame = LeftButtonDownPanelPosAtMDIFrame;
            TallaTorDockingManager.ForcedActiveControl = childPage;
            TallaTorDockingManager.InsertPanelAtFrontOf(this, childPage, bUpdateSettings);
            // This call finds m_lsPages empty after the removal, so it returns without re-entering
            // RestoreToPanels.
            RemovePage(childPage, bUpdateSettings);               

            VPSSettings settings = (VPSSettings)PanelSettings;

            TallaTorDockingManager.ForcedActiveControl = null;            
            Close();
            TallaTorDockingManager.RemovePanel(this, bUpdateSettings);
        }

        /// <summary>
        /// Counts committed pages that are neither marked AH in their stored settings nor AutoHide
        /// right now. ResizeAllPages uses a result of 1 to trigger a full dock layout.
        /// </summary>
        internal int NonAutoHidenPanesCount()
        {
            int nCount = 0;
            int nCount1 = m_lsPages.Count;

            for (int i = 0; i < nCount1; i++)
            {
                FlexPanel page = m_lsPages[i];

                // Figure out whether the page is auto hide page.
                PSettings panelSettings = null;
                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(page.ID, ref panelSettings);
                if (panelSettings != null && panelSettings.AH)
                    continue;

                if (!page.AutoHide)
                    nCount++;
            }

            return nCount;
        }

        #endregion // public methods

        #region properties

        /// <summary>
        /// Gets the page count in the virtual panel sheet.
        /// </summary>
        public int PagesCount
        {
            // Counts committed pages only; pending ones are in AddingPages.
            get
            {
                return m_lsPages.Count;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it alter the sheet's pages
        /// directly.
        /// </summary>
        internal List<FlexPanel> Pages
        {
            get 
            { 
                return m_lsPages;
            }
        }

        /// <summary>
        /// Builds a new list of committed page IDs, in display order, on every call.
        /// </summary>
        internal List<long> PagesID
        {
            get
            {
                List<long> pagesID = new List<long>();
                foreach (FlexPanel panel in m_lsPages)
                {
                    pagesID.Add(panel.ID);
                }

                return pagesID;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets all the pages in the virtual panel sheet.
        /// </summary>
        /// <returns>All the page array</returns>
        public FlexPanel[] GetPages()
        {
            // Returns a copy of the committed pages, so callers can keep it after the sheet's list
            // changes. Load relies on this before destroying another sheet.
            FlexPanel[] pages = new FlexPanel[m_lsPages.Count];
            m_lsPages.CopyTo(pages);
            return pages;
        }
        #endregion

        #region override methods

        /// <summary>
        /// Looks up stored settings under this ID and creates and registers a new VPSSettings only
        /// when none exist. The new entry is filled by SaveSettings(true) and then marked not
        /// Loaded, so CopyInfoToPanel keeps using the sheet's own sizes until a later SaveSettings
        /// sets Loaded again.
        /// </summary>
        internal    override    void    CreateSettings()
        {
            if (PanelSettings != null)
                return;

            if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings))
            {
                PanelSettings = new VPSSettings();
                VPSSettings settings = (VPSSettings)PanelSettings;
                TallaTorDockingManager.MDIParent.Settings.AddPanelSetting(ref m_PanelSettings);
                SaveSettings(true);
                PanelSettings.Loaded = false;
            }
        }

        /// <summary>
        /// Writes the sheet's identity, dock, ratios, full-view sizes and flags into its
        /// VPSSettings and marks them Loaded. Skipped in design mode, when there are no settings,
        /// and before first layout unless bForced, which is how CreateSettings fills a new entry.
        /// </summary>
        internal    override    void    SaveSettings(bool bForced)
        {
            if (DesignMode)
                return;

            if (!FirstLayoutDone && !bForced)
                return;

            if (PanelSettings == null)
                return;

            VPSSettings settings = (VPSSettings)PanelSettings;
            settings.ID = ID;
            settings.PID = ParentTabSheetID;
            settings.PVID = ParentVirtualSheetID;
            settings.AH = AutoHide;
            settings.Dock = FlexDock;
            settings.DWidthRatio = m_dDockedWidthRatio;
            settings.DHeightRatio = m_dDockedHeightRatio;
            settings.IDWidthRatio = m_dInitialDockedWidthRatio;
            settings.IDHeightRatio = m_dInitialDockedHeightRatio;
            settings.DWidth_FullView = m_dDockedWidth_FullView;
            settings.DHeight_FullView = m_dDockedHeight_FullView;
            settings.UDWidth_FullView = m_dUndockedWidth_FullView;
            settings.UDHeight_FullView = m_dUndockedHeight_FullView;
            settings.PVS = PageOfVirtualSheet;
            settings.Style = PanelStyle;
            settings.Hidden = Hidden;
            PanelSettings.Loaded = true; 
        }

        /// <summary>
        /// Makes sure the manager lists the sheet, appending it when stored settings have no index
        /// for this ID, then reads back every field SaveSettings writes. Returns false when no
        /// stored settings exist, creating them first if bCreated. ID and FlexDock are assigned
        /// through their setters, so the pages pick up the stored ID and dock.
        /// </summary>
        internal    override    bool    LoadSettings(bool bCreated)
        {
            if (DesignMode)
                return false;

            if (TallaTorDockingManager.GetPanelIndex(this) == -1)
            {
                bool bAppend = TallaTorDockingManager.MDIParent.Settings.GetPanelIndexByID(ID) == -1;
                TallaTorDockingManager.AddPanel(this, bAppend);
            }

            VPSSettings DockPanelSetting = null;
            if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings))
            {
                if (bCreated)
                    CreateSettings();
                return false;
            }

            DockPanelSetting = (VPSSettings)PanelSettings;
            if (DockPanelSetting == null) return false;

            ID = DockPanelSetting.ID;
            ParentTabSheetID = DockPanelSetting.PID;
            ParentVirtualSheetID = DockPanelSetting.PVID;
            FlexDock = DockPanelSetting.Dock;
            m_dDockedWidthRatio = DockPanelSetting.DWidthRatio;
            m_dDockedHeightRatio = DockPanelSetting.DHeightRatio;
            m_dInitialDockedWidthRatio = DockPanelSetting.IDWidthRatio;
            m_dInitialDockedHeightRatio = DockPanelSetting.IDHeightRatio;
            m_dDockedWidth_FullView = PanelSettings.DWidth_FullView;
            m_dDockedHeight_FullView = PanelSettings.DHeight_FullView;
            m_dUndockedWidth_FullView = PanelSettings.UDWidth_FullView;
            m_dUndockedHeight_FullView = PanelSettings.UDHeight_FullView;
            PageOfVirtualSheet = DockPanelSetting.PVS;
            PanelStyle = DockPanelSetting.Style;
            Hidden = DockPanelSetting.Hidden;
            return true;
        }

        /// <summary>
        /// Loads settings and decides whether the sheet should show. A sheet with fewer than two
        /// pages, counting pending ones, is hidden and parked as invisible, unless the manager
        /// holds a same-ID sheet that has at least two. A visible sheet then drops committed pages
        /// that neither the stored child IDs nor their ParentVirtualSheetID tie to it. When no
        /// settings are found, the method returns true, so ShowPanel carries on.
        /// </summary>
        internal    override    bool    Load(bool bCreated)
        {
            if (!LoadSettings(bCreated))
                return true;

            VPSSettings panelSettings = (VPSSettings)PanelSettings;

            // Virtual panel sheet should contain at least 2 pages...
            bool bHidden = PagesCount + m_lsAddingPages.Count < 2;
            // Example: one committed page plus one pending page counts as two, so the sheet stays
            // visible.
            if (bHidden)
            {
                FlexPanel RealPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, this.ID);
                if (RealPanel is VirtualPanelSheet)
                {
                    VirtualPanelSheet ExistPanel = RealPanel as VirtualPanelSheet;
                    if (ExistPanel.PagesCount + ExistPanel.AddingPages.Count >= 2)
                        bHidden = false;
                }
            }

            Hidden = bHidden;
            if (Hidden)
            {
                TallaTorDockingManager.AddInvisibleVirtualPanelSheet(this);
                return false;
            }

            // Check and add pages to the child page array.
            long[] dockedPanelOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(dockedPanelOrderByIDs, false);

            int nChildPageCount = m_lsPages.Count;
            // Walks backwards because RemovePage can shrink the list, and stops if a dissolve has
            // emptied it.
            for (int i = nChildPageCount - 1; i >= 0; i--)
            {
                if(m_lsPages.Count == 0)
                    break;

                FlexPanel panel = m_lsPages[i];
                if(panel != null)
                {
                    if (panelSettings.FindPageIndex(panel.ID) == -1 && panel.ParentVirtualSheetID != this.ID)
                        RemovePage(panel, false);
                }
            }

            FlexPanel realPanel1 = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, this.ID);
            // If the manager holds a different sheet object with this ID, that object is
            // destroyed. This sheet's pages, copied first with GetPages, are then passed to
            // AddPage forced, taking first-child info and leaving stored settings unchanged.
            if (realPanel1 is VirtualPanelSheet && realPanel1 != this && realPanel1.ID == this.ID)
            {
                VirtualPanelSheet realSheet = realPanel1 as VirtualPanelSheet;               
                FlexPanel[] pages = GetPages();
                realSheet.Destroy();
                realSheet = null;
                int nCount = pages.Length;
                for(int i = 0; i < nCount; i++)
                {
                    AddPage(pages[i], true, true ,false);
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing once FirstLayoutDone is set, before settings are loaded, or while the main
        /// window is not visible. FirstLayoutDone is set before the Discarded check, so a discarded
        /// sheet is marked done and destroyed rather than retried. While adds are pending, layout
        /// is left to the DoAddPage or DoInsertPage calls that will follow.
        /// </summary>
        internal    override    bool    DoFirstLayoutInit()
        {
            if (FirstLayoutDone || !SettingsLoaded)
                return false;

            // If the main form is not visible, just return false.
            if (TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
                return false;

            FirstLayoutDone = true;
            if (Discarded)
            {
                Destroy();
                return false;
            }

            SetDefaultLocationAndSize();

            if (this.AddingPages.Count == 0)
            {
                TallaTorDockingManager.LayoutAllPanels(FlexDock);
                ResizeAllPages();
            }

            return true;
        }

        public override bool ShowPanel()
        {
            return ShowPanel(false);
        }

        /// <summary>
        /// Refuses an empty sheet, returns false for a sheet already shown with loaded settings,
        /// and returns true to a nested call made while a show is in progress. With
        /// bShowImmediately, the stored Hidden flag is cleared first. SettingsLoaded is set before
        /// DoFirstLayoutInit because that method returns early without it.
        /// </summary>
        public  override    bool    ShowPanel(bool bShowImmediately)
        {
            if (m_lsPages.Count == 0)
                return false;

            if (!Hidden && SettingsLoaded)
                return false;

            if (DuringShowPanel)
                return true;

            Hidden = false;
            DuringShowPanel = true;

            PSettings panelSettings = null;
            if (bShowImmediately && TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref panelSettings))
                panelSettings.Hidden = false;

            if (!Load(true))
            {
                DuringShowPanel = false;
                return false;
            }

            if (ResourcesManager.IsObjectLayoutPersistent(ID))
                TallaTorDockingManager.RemoveInvisibleVirtualPanelSheetByID(ID);

            SettingsLoaded = true;
            DoFirstLayoutInit();
            DuringShowPanel = false;
            return true;
        }

        /// <summary>
        /// Stops animations and worker threads and detaches the sheet from the MDI parent. A sheet
        /// whose layout is persistent, or whose stored CIDs list two or more pages, is hidden,
        /// unregistered and taken out of any parent tab sheet or virtual sheet; any other sheet is
        /// destroyed. Either way, the dock is laid out again and Event is set.
        /// </summary>
        protected override void ClosePanel(bool bUpdateSettings)
        {
            this.AnimationStep = 0;

            StopAllButtonAnimation();

            ReleaseAllThreads();

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            VPSSettings panelSettings = (VPSSettings)PanelSettings;
            if (ResourcesManager.IsObjectLayoutPersistent(ID) || panelSettings.CIDs.Length >= 2)
            {
                HidePanel();
                TallaTorDockingManager.RemovePanel(this, bUpdateSettings);
                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet parent = TallaTorDockingManager.GetParentPanelTabSheet(this);
                    if (parent != null)
                        parent.RemovePage(this, bUpdateSettings);
                }
                else if (PageOfVirtualSheet)
                {
                    VirtualPanelSheet parent = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                    if (parent != null)
                        parent.RemovePage(this, bUpdateSettings);
                }
            }
            else
                this.Destroy();

            TallaTorDockingManager.LayoutAllPanels(FlexDock);
            this.Event.Set();
        }

        /// <summary>
        /// Hiding twice does nothing. SettingsLoaded is cleared so a later ShowPanel reloads. The
        /// sheet is saved and parked as invisible only under the same persistence test that
        /// ClosePanel uses.
        /// </summary>
        internal    override    void    HidePanel()
        {
            if (Hidden)
                return;

            Hidden = true;
            SettingsLoaded = false;

            VPSSettings panelSettings = (VPSSettings)PanelSettings;
            if (ResourcesManager.IsObjectLayoutPersistent(ID) || panelSettings.CIDs.Length >= 2)
            {
                SaveSettings(false);
                TallaTorDockingManager.AddInvisibleVirtualPanelSheet(this);
            }
        }

        #endregion

        /// <summary>
        /// Sums the docked lengths along the stacking axis of pages that are laid out, or are
        /// animatedPanel, and are not auto-hide. Divider gaps are not included. Example: a TOP
        /// sheet with laid-out pages of docked width 300 and 200 plus an auto-hide page returns
        /// 500. A null animatedPanel counts laid-out pages only.
        /// </summary>
        internal double GetSpaceForAllPagesToFitInto(FlexPanel animatedPanel)
        {
            double dWidth = 0;

            int nCount = m_lsPages.Count;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nCount; i++)
                    {
                        FlexPanel childPanel = m_lsPages[i];
                        if (!childPanel.FirstLayoutDone && animatedPanel != childPanel)
                            continue;

                        if (!childPanel.AutoHide)
                            dWidth += childPanel.DockedHeight;
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nCount; i++)
                    {
                        FlexPanel childPanel = m_lsPages[i];
                        if (!childPanel.FirstLayoutDone && animatedPanel != childPanel)
                            continue;

                        if (!childPanel.AutoHide)
                            dWidth += childPanel.DockedWidth;
                    }
                    break;
            }

            return dWidth;
        }

        /// <summary>
        /// A page counts when it is tracked in m_lsReplacingPanels, has done its first layout, is
        /// animatedPanel, or has a style other than regular or tab sheet, and it is not auto-hide.
        /// Both dock branches apply the same test; any other FlexDock value yields 0.
        /// </summary>
        internal int GetVisiblePagesCount(FlexPanel animatedPanel)
        {
            int nPageCount = m_lsPages.Count;

            int nVisiblePageCount = 0;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (m_lsReplacingPanels.Find(delegate(FlexPanel x)
                        {
                            return x == panel;
                        }) != null || panel.FirstLayoutDone || animatedPanel == panel || (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_REGULAR &&
                        panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                        {
                            if (!panel.AutoHide)
                                nVisiblePageCount++;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (m_lsReplacingPanels.Find(delegate(FlexPanel x)
                        {
                            return x == panel;
                        }) != null || panel.FirstLayoutDone || animatedPanel == panel || (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_REGULAR &&
                        panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                        {
                            if (!panel.AutoHide)
                                nVisiblePageCount++;
                        }
                    }
                    break;
            }

            return nVisiblePageCount;
        }

        /// <summary>
        /// Applies the same test as GetVisiblePagesCount and returns the matching pages in
        /// committed order. The layout loops index this list using the count from that method.
        /// </summary>
        internal List<FlexPanel> GetVisiblePages(FlexPanel animatedPanel)
        {
            List<FlexPanel> lsPanels = new List<FlexPanel>();

            int nPageCount = m_lsPages.Count;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (m_lsReplacingPanels.Find(delegate(FlexPanel x)
                        {
                            return x == panel;
                        }) != null || panel.FirstLayoutDone || animatedPanel == panel || (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_REGULAR &&
                        panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                        {
                            if (!panel.AutoHide)
                                lsPanels.Add(panel);
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (m_lsReplacingPanels.Find(delegate(FlexPanel x)
                        {
                            return x == panel;
                        }) != null || panel.FirstLayoutDone || animatedPanel == panel || (panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_REGULAR &&
                        panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                        {
                            if (!panel.AutoHide)
                                lsPanels.Add(panel);
                        }
                    }
                    break;
            }

            return lsPanels;
        }

        /// <summary>
        /// Walks laid-out, non-auto-hide pages, adding their docked lengths plus one gap after the
        /// first. It returns false as soon as the space left before a page is at least twice
        /// dMinPanelHeight for LEFT/RIGHT, or dMinPanelHeight for TOP/BOTTOM. It returns true if
        /// every such page found less, or if there were none. Example: a LEFT sheet 400 high
        /// returns false at its first page, since 400 - 0 &gt;= 42.
        /// </summary>
        internal bool CanAllPagesFitInto()
        {
            double dMinPanelHeight = 21;
            double dTotalWidth = 0;

            int nPageCount = m_lsPages.Count;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (panel.FirstLayoutDone && !panel.AutoHide)
                        {
                            if (Bounds.Height - dTotalWidth >= 2 * dMinPanelHeight)
                                return false;

                            if (dTotalWidth == 0)
                                dTotalWidth += panel.DockedHeight;
                            else
                                dTotalWidth += panel.DockedHeight + PANELDIVIDER_LENGTH;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel panel = m_lsPages[i];

                        if (panel.FirstLayoutDone && !panel.AutoHide)
                        {
                            if (this.Bounds.Width - dTotalWidth >= dMinPanelHeight)
                                return false;

                            if (dTotalWidth == 0)
                                dTotalWidth += panel.DockedWidth;
                            else
                                dTotalWidth += panel.DockedWidth + PANELDIVIDER_LENGTH;
                        }
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Re-places every laid-out, non-auto-hide page and rebuilds the splitters. Runs only when
        /// the sheet and all its pages have done their first layout, no animation is running, the
        /// MDI parent is not closing and the sheet has a size. It stops before rebuilding when
        /// CanAllPagesFitInto returns true. Unlike LayoutChildren, it walks m_lsPages directly,
        /// does not cap the ratio at 1 and has no animation branch.
        /// </summary>
        internal void ResizeAllPages()
        {
            if (!FirstLayoutDone || TallaTorDockingManager.DoingAnimation || TallaTorDockingManager.MDIParent.MDIClosing
                || double.IsNaN(Width) || double.IsNaN(Height))
                return;

            bool bAllChildFirstLayoutDone = true;
            foreach (FlexPanel panel in m_lsPages)
            {
                if (!panel.FirstLayoutDone)
                {
                    bAllChildFirstLayoutDone = false;
                    break;
                }
            }

            if (!bAllChildFirstLayoutDone)
                return;

            // With a single non-auto-hide page, the whole dock is laid out again first, and the
            // method then continues.
            if (NonAutoHidenPanesCount() == 1)
                TallaTorDockingManager.LayoutAllPanels(FlexDock);

            if (CanAllPagesFitInto())
                return;

            TallaTorDockingManager.ForcedActiveControl = this;

            // Delete all the panel dividers.
            DeleteAllPanelDividers();

            int nNonAutoHidenPanelCount = GetNonAutoHidenPanelsCount();

            // Calculate the total width of the all child pages if we fit them into the current height.
            double dAllowedTotalPanelWidth = GetSpaceForAllPagesToFitInto(null);

            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(null);

            // Get all the visible pages will be children...
            GetVisiblePages(null);

            // If we fit any page into the height, how much space will remain?
            double dAvailableTotalWidth = double.NaN;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                    break;
            }

            // The ratio of the available width and the width that the child pages need.
            double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;

            // The ratio here is not capped, so when there is spare room pages grow beyond their
            // docked length. Example: 500 available over 400 docked gives 1.25, turning docked
            // heights 240 and 160 into 300 and 200 before the last-page rule applies.
            int nPageCount = m_lsPages.Count;

            int nCurrPanelIndex = 0;
            FlexPanel prevPanel = null;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        double dY = Location.Y;

                        nCurrPanelIndex = 0;
                        for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = m_lsPages[nCurrPanelIndex];
                            if (!panel.FirstLayoutDone)
                                continue;

                            if (panel.AutoHide)
                                continue;

                            double dCurrPanelHeight = dRatio * panel.DockedHeight;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                            {
                                if (!m_lsPages[nNextPanelIndex].AutoHide)
                                    break;

                                nextPanel = m_lsPages[nNextPanelIndex];
                            }


                            if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                            {
                                // The last page is measured from the previous page's actual bottom
                                // edge plus one gap. Example: sheet Bottom 500 and a previous page
                                // ending at 303 give 500 - 303 - 3 = 194.
                                if (prevPanel != null)
                                    dCurrPanelHeight = this.Bounds.Bottom - prevPanel.Bounds.Bottom - PANELDIVIDER_LENGTH;
                                else
                                    dCurrPanelHeight = this.Height;
                            }

                            panel.SetBounds(new Rect(Location.X, dY, this.Width, dCurrPanelHeight));

                            if (prevPanel != null)
                            {
                                FlexSplitter divider = TallaTorDockingManager.CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_TOP);
                                divider.TopCtrl = prevPanel;
                                prevPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
                                divider.BottomCtrl = panel;
                                panel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
                                m_lsPanelDividers.Add(divider);
                            }

                            // Advances by the height the page holds after SetBounds, not by the
                            // computed value.
                            dY += panel.Height + PANELDIVIDER_LENGTH;
                            prevPanel = panel;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        double dX = Location.X;

                        nCurrPanelIndex = 0;
                        for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                        {
                            FlexPanel panel = m_lsPages[nCurrPanelIndex];
                            if (!panel.FirstLayoutDone)
                                continue;

                            if (panel.AutoHide)
                                continue;

                            double dCurrPanelWidth = dRatio * panel.DockedWidth;

                            // Check whether only auto hide pages follow.
                            int nNextPanelIndex = nCurrPanelIndex + 1;
                            FlexPanel nextPanel = null;
                            for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                            {
                                if (!m_lsPages[nNextPanelIndex].AutoHide)
                                    break;
                                nextPanel = m_lsPages[nNextPanelIndex];
                            }

                            if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                            {
                                // Same remainder rule along X, measured from the previous page's
                                // right edge.
                                if (prevPanel != null)
                                    dCurrPanelWidth = this.Bounds.Right - prevPanel.Bounds.Right - PANELDIVIDER_LENGTH;
                                else
                                    dCurrPanelWidth = this.Width;
                            }

                            panel.SetBounds(new Rect(dX, Location.Y, dCurrPanelWidth, this.Height));

                            if (prevPanel != null)
                            {
                                FlexSplitter divider = TallaTorDockingManager.CreateDivider(panel, FLEX_POSITION.FLEX_POSITION_LEFT);
                                divider.LeftCtrl = prevPanel;
                                prevPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
                                divider.RightCtrl = panel;
                                panel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
                                m_lsPanelDividers.Add(divider);
                            }

                            dX += panel.Width + PANELDIVIDER_LENGTH;

                            prevPanel = panel;
                        }
                    }
                    break;
            }

            TallaTorDockingManager.ForcedActiveControl = null;
        }

        /// <summary>
        /// True for a page that is committed or still pending, unlike GetPageIndex, which sees
        /// committed pages only.
        /// </summary>
        internal bool Contains(FlexPanel panel)
        {
            return m_lsPages.Find(delegate(FlexPanel FoundPanel) { return FoundPanel == panel; }) != null ||
                m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo) { return FoundInfo.m_Page == panel; }) != null;
        }

        #region members

        /// <summary>
        /// Gap between neighbouring pages along the stacking axis, where a splitter sits. Every
        /// layout and bounds calculation adds or subtracts it once per gap.
        /// </summary>
        private const int PANELDIVIDER_LENGTH = 3;

        /// <summary>
        /// Set by the Width and Height setters and cleared by VirtualPanelSheet_SizeChanged. While
        /// it is set, SetBounds cannot take its early return.
        /// </summary>
        private bool m_bSizeChanged;
        /// <summary>
        /// Backs SuspendLayoutChildren; while true, LayoutChildren returns immediately.
        /// </summary>
        private bool m_bSuspendLayoutChildren;

        /// <summary>
        /// Panels added by Replace that have not yet done their first layout; they count as visible
        /// in the meantime.
        /// </summary>
        private List<FlexPanel> m_lsReplacingPanels = new List<FlexPanel>();
        /// <summary>
        /// Committed pages in display order, top to bottom or left to right.
        /// </summary>
        private List<FlexPanel> m_lsPages = new List<FlexPanel>();       
        /// <summary>
        /// Splitters created between neighbouring pages, kept so that DeleteAllPanelDividers can
        /// remove them.
        /// </summary>
        private List<FlexSplitter> m_lsPanelDividers = new List<FlexSplitter>();
        /// <summary>
        /// Pages waiting on animation or first layout before their commit. Worker threads read this
        /// list, so changes to it take a lock on the list itself.
        /// </summary>
        private List<AddPageInfo> m_lsAddingPages = new List<AddPageInfo>();
        /// <summary>
        /// Sheet position relative to the panel GetParent returns. It is NaN until first set, as
        /// are the width and height below; the layout methods' NaN guards test for this.
        /// </summary>
        private Point m_ptLocationAtParentCoord = new Point(double.NaN, double.NaN);
        private double m_dWidth = double.NaN;
        private double m_dHeight = double.NaN;
        #endregion

        #region Properties

        /// <summary>
        /// Stores and returns the parent-relative point as given, without conversion.
        /// </summary>
        internal override Point Location
        {
            get
            {
                return m_ptLocationAtParentCoord;
            }
            set
            {
                m_ptLocationAtParentCoord = value;
            }
        }

        /// <summary>
        /// Converts between the parent panel's coordinates and MDIFrame coordinates by way of
        /// screen coordinates. With no parent panel, the getter returns a NaN point and the setter
        /// does nothing.
        /// </summary>
        internal override Point LocationAtMDIFrame
        {
            get
            {
                Panel parentPanel = GetParent();
                if (parentPanel == null)
                    return new Point(double.NaN, double.NaN);

                Point ptAtScreen = TallaTorUtil.ConvertPointToScreenCoord(parentPanel, m_ptLocationAtParentCoord);

                Point ptPanelCoord = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptAtScreen);
                return ptPanelCoord;
            }
            set
            {
                Panel parentPanel = GetParent();
                if (parentPanel == null)
                    return;

                Point ptPanelCoord = value;
                Point ptAcceptorScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptPanelCoord);

                this.Location = TallaTorUtil.ConvertPointFromScreenCoord(parentPanel, ptAcceptorScreenCoord);
            }
        }

        #endregion

        #region override methods

        /// <summary>
        /// Invalid rectangles are ignored. An unchanged rectangle is also ignored, but only when no
        /// size change is pending and every laid-out visible page has passed its initial measure.
        /// Otherwise the new size and position are stored and the pages are laid out again.
        /// </summary>
        internal override void SetBounds(Rect rectBounds)
        {
            if (!TallaTorUtil.IsRectValid(rectBounds))
                return;

            if (!m_bSizeChanged && TallaTorUtil.IsRectEqual(Bounds, rectBounds) && GetPassInitialMeasure())
                return;

            Width = rectBounds.Width;
            Height = rectBounds.Height;
            // Only Width and Height set m_bSizeChanged, but VirtualPanelSheet_SizeChanged runs
            // after a move as well.
            Location = rectBounds.Location;

            VirtualPanelSheet_SizeChanged();
        }

        /// <summary>
        /// Takes a rectangle in MDIFrame coordinates, converts it through screen coordinates into
        /// the parent's coordinates, and stores it. In design mode the top-left point is used as
        /// the screen point without conversion. The early return also requires IsArrangeValid, and
        /// nothing happens without a parent panel.
        /// </summary>
        internal override void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (!TallaTorUtil.IsRectValid(rectNewBoundsAtMDIFrameCoord))
                return;

            Point newLocation = rectNewBoundsAtMDIFrameCoord.TopLeft;

            if (!DesignMode)
                newLocation = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            Panel curParent = GetParent();
            if (curParent == null)
                return;

            if (!m_bSizeChanged && TallaTorUtil.IsRectEqual(BoundsAtMDIFrame, rectNewBoundsAtMDIFrameCoord) && GetPassInitialMeasure()
                && this.IsArrangeValid)
                return;

            Location = TallaTorUtil.ConvertPointFromScreenCoord(curParent, newLocation);
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            VirtualPanelSheet_SizeChanged();
        }

        /// <summary>
        /// Flags m_bSizeChanged only on a real change. Since NaN never equals NaN in C#, assigning
        /// NaN always counts as a change.
        /// </summary>
        public override double Width
        {
            get
            {
                return m_dWidth;
            }
            set
            {
                if (m_dWidth == value)
                    return;

                m_dWidth = value;
                m_bSizeChanged = true;
            }
        }

        /// <summary>
        /// Same change rule as Width, applied to the height field.
        /// </summary>
        public override double Height
        {
            get
            {
                return m_dHeight;
            }
            set
            {
                if (m_dHeight == value)
                    return;

                m_dHeight = value;
                m_bSizeChanged = true;
            }
        }

        public override Rect Bounds
        {
            get
            {
                Rect rect = new Rect(m_ptLocationAtParentCoord, new Size(m_dWidth, m_dHeight));
                return rect;
            }
        }

        /// <summary>
        /// Same conversion as LocationAtMDIFrame. Returns Rect.Empty when there is no parent or the
        /// size is still NaN.
        /// </summary>
        public override Rect BoundsAtMDIFrame
        {
            get
            {
                Panel parentPanel = GetParent();
                if (parentPanel == null)
                    return Rect.Empty;

                Point ptAtScreen = TallaTorUtil.ConvertPointToScreenCoord(parentPanel, m_ptLocationAtParentCoord);

                Point ptPanelCoord = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptAtScreen);
                Rect rect = new Rect(ptPanelCoord, new Size(m_dWidth, m_dHeight));
                if (double.IsNaN(rect.Width) || double.IsNaN(rect.Height))
                    return Rect.Empty;

                return rect;
            }
        }

        /// <summary>
        /// Predicts where childPage lies in MDIFrame coordinates with the current page set, using
        /// the shared ratio capped at 1, and returns Rect.Empty if the page is not found. It walks
        /// all committed pages, not just the visible subset. Along the way it sets each auto-hide
        /// page's Width and Height to the sheet's.
        /// </summary>
        internal Rect GetChildPanelBoundsAtMDIFrame(FlexPanel childPage, FlexPanel animatedPanel)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return Rect.Empty;

            TallaTorDockingManager.ForcedActiveControl = this;
            // Calculate the total width of the all child pages if we fit them into the current dimension.
            double dAllowedTotalPanelWidth = GetSpaceForAllPagesToFitInto(animatedPanel);

            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(animatedPanel);
            
            {
                // If we fit any page into the height, how much space will remain?
                double dAvailableTotalWidth = double.NaN;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                }

                // The ratio of the available width and the width that the child pages need.
                double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;
                dRatio = Math.Min(1.0, dRatio);

                int nPageCount = m_lsPages.Count;

                int nCurrPanelIndex = 0;
                FlexPanel prevPanel = null;

                Rect parentRect = this.BoundsAtMDIFrame;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            double dY = parentRect.Top;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = m_lsPages[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }

                                double dCurrPanelHeight = dRatio * panel.DockedHeight;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!m_lsPages[nNextPanelIndex].AutoHide)
                                        break;

                                    nextPanel = m_lsPages[nNextPanelIndex];
                                }

                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    // Here the last page keeps at least MinimumDocumentHeight.
                                    // Example: parent bottom 500, dY 420 and a gap of 3 give 77,
                                    // which is raised to the minimum if the minimum is larger.
                                    if (prevPanel != null)
                                        dCurrPanelHeight = Math.Max(
                                        SystemManager.FlexParameters.MinimumDocumentHeight,
                                        parentRect.Bottom - dY - PANELDIVIDER_LENGTH);

                                    else
                                        dCurrPanelHeight = Height;
                                }

                                // Returns as soon as the requested page is reached; pages after it
                                // do not affect its rectangle.
                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(parentRect.Left, dY);
                                    return new Rect(childRectLoc, new Size(Width, dCurrPanelHeight));
                                }

                                dY += dCurrPanelHeight + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            double dX = parentRect.Left;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = m_lsPages[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }

                                double dCurrPanelWidth = dRatio * panel.DockedWidth;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!m_lsPages[nNextPanelIndex].AutoHide)
                                        break;

                                    nextPanel = m_lsPages[nNextPanelIndex];
                                }

                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    if (prevPanel != null)
                                        dCurrPanelWidth = Math.Max(SystemManager.FlexParameters.MinimumDocumentWidth, parentRect.Right - dX - PANELDIVIDER_LENGTH);
                                    else
                                        dCurrPanelWidth = Width;
                                }

                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(dX, parentRect.Top);
                                    return new Rect(childRectLoc, new Size(dCurrPanelWidth, Height));
                                }

                                dX += dCurrPanelWidth + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                }

                TallaTorDockingManager.ForcedActiveControl = null;
                return Rect.Empty;
            }
        }

        /// <summary>
        /// Predicts childPage's rectangle as if insertedPage were added at nInsertIndex. With fewer
        /// than two committed pages it returns Rect.Empty. If insertedPage is already committed, it
        /// defers to the two-argument overload. Otherwise it lays out a copy of the list with the
        /// page inserted, so nInsertIndex must lie between 0 and PagesCount or List.Insert throws.
        /// </summary>
        internal Rect GetChildPanelBoundsAtMDIFrame(FlexPanel childPage, FlexPanel insertedPage, FlexPanel animatedPanel, int nInsertIndex)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return Rect.Empty;

            if (this.PagesCount < 2)
                return Rect.Empty;

            if (GetPageIndex(insertedPage) != -1)
                return GetChildPanelBoundsAtMDIFrame(childPage, animatedPanel);

            List<FlexPanel> lsPanels = new List<FlexPanel>();

            foreach(FlexPanel panel in m_lsPages)
            {
                lsPanels.Add(panel);
            }

            lsPanels.Insert(nInsertIndex, insertedPage);

            TallaTorDockingManager.ForcedActiveControl = this;

            // This total counts a gap after each page but the first, unlike
            // GetSpaceForAllPagesToFitInto. Example: docked heights 200 and 150 with 100 inserted
            // give 200 + 153 + 103 = 456.
            double dAllowedTotalPanelWidth = 0;
            int nPageCount = lsPanels.Count;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel child = lsPanels[i];
                        if (!child.AutoHide)
                        {
                            if (dAllowedTotalPanelWidth == 0)
                                dAllowedTotalPanelWidth += child.DockedHeight;
                            else
                                dAllowedTotalPanelWidth += child.DockedHeight + PANELDIVIDER_LENGTH;
                        }    
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel child = lsPanels[i];
                        if (!child.AutoHide)
                        {
                            if (dAllowedTotalPanelWidth == 0)
                                dAllowedTotalPanelWidth += child.DockedWidth;
                            else
                                dAllowedTotalPanelWidth += child.DockedWidth + PANELDIVIDER_LENGTH;
                        }
                    }
                    break;
            }


            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(animatedPanel) + 1;

            {
                // If we fit any page into the height, how much space will remain?
                double dAvailableTotalWidth = double.NaN;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                }

                // The ratio of the available width and the width that the child pages need.
                double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;
                // The visible count was raised by one for the inserted page, so one more gap was
                // subtracted from the available length before this ratio was taken.
                dRatio = Math.Min(1.0, dRatio);

                int nCurrPanelIndex = 0;
                FlexPanel prevPanel = null;

                Rect parentRect = this.BoundsAtMDIFrame;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            double dY = parentRect.Top;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = lsPanels[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }

                                double dCurrPanelHeight = dRatio * panel.DockedHeight;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!lsPanels[nNextPanelIndex].AutoHide)
                                        break;

                                    nextPanel = lsPanels[nNextPanelIndex];
                                }

                                // Unlike the two-argument overload, this remainder has no minimum.
                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    if (prevPanel != null)
                                        dCurrPanelHeight = parentRect.Bottom - dY - PANELDIVIDER_LENGTH;
                                    else
                                        dCurrPanelHeight = Height;
                                }

                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(parentRect.Left, dY);
                                    // Only the copy is cleared before returning; the committed
                                    // page order is not changed by this method.
                                    lsPanels.Clear();
                                    return new Rect(childRectLoc, new Size(Width, dCurrPanelHeight));
                                }

                                dY += dCurrPanelHeight + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            double dX = parentRect.Left;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = lsPanels[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }
                                double dCurrPanelWidth = dRatio * panel.DockedWidth;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!lsPanels[nNextPanelIndex].AutoHide)
                                        break;
                                    nextPanel = lsPanels[nNextPanelIndex];
                                }

                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    if (prevPanel != null)
                                        dCurrPanelWidth = parentRect.Right - dX - PANELDIVIDER_LENGTH;
                                    else
                                        dCurrPanelWidth = Width;
                                }

                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(dX, parentRect.Top);
                                    lsPanels.Clear();
                                    return new Rect(childRectLoc, new Size(dCurrPanelWidth, Height));
                                }

                                dX += dCurrPanelWidth + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                }

                TallaTorDockingManager.ForcedActiveControl = null;

                lsPanels.Clear();
                return Rect.Empty;
            }
        }

        /// <summary>
        /// Predicts childPage's rectangle as if removedPage had left the sheet. If removedPage is
        /// not committed, it defers to the two-argument overload. Otherwise it lays out a copy
        /// without that page, using a plain sum of docked lengths and one fewer visible page.
        /// </summary>
        internal Rect GetChildPanelBoundsAtMDIFrame(FlexPanel childPage, FlexPanel removedPage, FlexPanel animatedPanel)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
                return Rect.Empty;

            if (this.PagesCount < 2)
                return Rect.Empty;

            if (GetPageIndex(removedPage) == -1)
                return GetChildPanelBoundsAtMDIFrame(childPage, animatedPanel);

            List<FlexPanel> lsPanels = new List<FlexPanel>();

            foreach (FlexPanel panel in m_lsPages)
            {
                lsPanels.Add(panel);
            }

            lsPanels.Remove(removedPage);            

            TallaTorDockingManager.ForcedActiveControl = this;

            double dAllowedTotalPanelWidth = 0;
            int nPageCount = lsPanels.Count;
                    
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel child = lsPanels[i];
                        if (!child.AutoHide)
                        {
                            dAllowedTotalPanelWidth += child.DockedHeight;
                        }
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    for (int i = 0; i < nPageCount; i++)
                    {
                        FlexPanel child = lsPanels[i];
                        if (!child.AutoHide)
                        {
                            dAllowedTotalPanelWidth += child.DockedWidth;
                        }
                    }
                    break;
            }

            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(animatedPanel) - 1;

            {
                // If we fit any page into the height, how much space will remain?
                double dAvailableTotalWidth = double.NaN;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dAvailableTotalWidth = this.Bounds.Height - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dAvailableTotalWidth = this.Bounds.Width - (nVisiblePageCount - 1) * PANELDIVIDER_LENGTH;
                        break;
                }

                // The ratio of the available width and the width that the child pages need.
                double dRatio = dAvailableTotalWidth / dAllowedTotalPanelWidth;
                // The visible count was lowered by one first, so one fewer gap is subtracted.
                // Example: a LEFT sheet 400 high going from three visible pages to two has 400 - 3
                // = 397 to share.
                dRatio = Math.Min(1.0, dRatio);

                int nCurrPanelIndex = 0;
                FlexPanel prevPanel = null;

                Rect parentRect = this.BoundsAtMDIFrame;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            double dY = parentRect.Top;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = lsPanels[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }

                                double dCurrPanelHeight = dRatio * panel.DockedHeight;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!lsPanels[nNextPanelIndex].AutoHide)
                                        break;

                                    nextPanel = lsPanels[nNextPanelIndex];
                                }

                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    if (prevPanel != null)
                                        dCurrPanelHeight = parentRect.Bottom - dY - PANELDIVIDER_LENGTH;
                                    else
                                        dCurrPanelHeight = Height;
                                }

                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(parentRect.Left, dY);
                                    lsPanels.Clear();
                                    return new Rect(childRectLoc, new Size(Width, dCurrPanelHeight));
                                }

                                dY += dCurrPanelHeight + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            double dX = parentRect.Left;

                            nCurrPanelIndex = 0;
                            for (; nCurrPanelIndex < nPageCount; nCurrPanelIndex++)
                            {
                                FlexPanel panel = lsPanels[nCurrPanelIndex];

                                // If this is a auto hide panel, just give it the full size of the whole virtual panel sheet.
                                if (panel.AutoHide)
                                {
                                    panel.Width = Width;
                                    panel.Height = Height;
                                    continue;
                                }
                                double dCurrPanelWidth = dRatio * panel.DockedWidth;

                                // Check whether only auto hide pages follow.
                                int nNextPanelIndex = nCurrPanelIndex + 1;
                                FlexPanel nextPanel = null;
                                for (nNextPanelIndex = nCurrPanelIndex + 1; nNextPanelIndex < nPageCount; nNextPanelIndex++)
                                {
                                    if (!lsPanels[nNextPanelIndex].AutoHide)
                                        break;
                                    nextPanel = lsPanels[nNextPanelIndex];
                                }

                                if (nCurrPanelIndex == nPageCount - 1 || (nextPanel != null && nNextPanelIndex == nPageCount))
                                {
                                    if (prevPanel != null)
                                        dCurrPanelWidth = parentRect.Right - dX - PANELDIVIDER_LENGTH;
                                    else
                                        dCurrPanelWidth = Width;
                                }

                                if (panel == childPage)
                                {
                                    Point childRectLoc = new Point(dX, parentRect.Top);
                                    lsPanels.Clear();
                                    return new Rect(childRectLoc, new Size(dCurrPanelWidth, Height));
                                }

                                dX += dCurrPanelWidth + PANELDIVIDER_LENGTH;
                                prevPanel = panel;
                            }
                        }
                        break;
                }

                TallaTorDockingManager.ForcedActiveControl = null;

                lsPanels.Clear();
                return Rect.Empty;
            }
        }

        /// <summary>
        /// The getter always reports true, whatever value the setter passes on to the base.
        /// </summary>
        public override bool NoAnimate
        {
            get
            {
                // Virtual panel sheet will not be animated.
                return true;
            }
            set
            {
                base.NoAnimate = value;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Live list of pending adds; the sheet's own code locks on this list when it adds or
        /// removes entries.
        /// </summary>
        internal List<AddPageInfo> AddingPages
        {
            get
            {
                return m_lsAddingPages;
            }
        }

        #endregion

        /// <summary>
        /// In full view, each of the four docks has its own floating panel on the MDI parent, and
        /// any other FlexDock value gives null. Otherwise the parent is MDIClientArea. Location and
        /// bounds conversions go through this panel.
        /// </summary>
        internal Panel GetParent()
        {
            Panel parentPanel = null;
            if (TallaTorDockingManager.Settings.FullView)
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        parentPanel = TallaTorDockingManager.MDIParent.FloatingCaptionPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        parentPanel = TallaTorDockingManager.MDIParent.FloatingLeftPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        parentPanel = TallaTorDockingManager.MDIParent.FloatingRightPanel;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        parentPanel = TallaTorDockingManager.MDIParent.FloatingBottomPanel;
                        break;
                }
            }
            else
                parentPanel = TallaTorDockingManager.MDIParent.MDIClientArea;

            return parentPanel;
        }

        /// <summary>
        /// Moves the sheet one step along its translation. For TOP/BOTTOM the Y position is
        /// interpolated and shifted by dOffset; for LEFT/RIGHT the X position is interpolated. Each
        /// page is moved with NaN for the coordinate it keeps. Example: start 0, end 200, step 3 of
        /// 10 gives 60. The sheet's own bounds follow through SetBoundsAtMDIFrameCoord.
        /// </summary>
        internal    override    void    AnimatedPanel()
        {
            // Get current Bounds at MDI frame coord system.
            Rect curBoundsAtMDIFrame = this.BoundsAtMDIFrame;
            double dX = curBoundsAtMDIFrame.Left;
            double dY = curBoundsAtMDIFrame.Top;

            // dOffset is the MDIFrame height minus ScreenSplitPos, or 0 when no split position is
            // set. For example, height 800 with a split at 600 adds 200.
            double dOffset = double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 :
                TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    dY = TranslateStartAtMDIFrame + (TranslateEndAtMDIFrame - TranslateStartAtMDIFrame) * CurrentTranslateStep / MaxTranslateSteps + dOffset;
                    foreach (FlexPanel page in m_lsPages)
                    {
                        page.UpdateVirtualPageBounds(double.NaN, dY);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    dX = TranslateStartAtMDIFrame + (TranslateEndAtMDIFrame - TranslateStartAtMDIFrame) * CurrentTranslateStep / MaxTranslateSteps;
                    foreach (FlexPanel page in m_lsPages)
                    {
                        page.UpdateVirtualPageBounds(dX, double.NaN);
                    }
                    break;
            }

            
            SetBoundsAtMDIFrameCoord(new Rect(dX, dY, this.Width, this.Height));
        }

        /// <summary>
        /// Shifts the recorded animation start of every animating page, committed or pending, by
        /// dTranslation.
        /// </summary>
        protected override void TranslateAnimatingPages(double dTranslation)
        {
            foreach (FlexPanel page in m_lsPages)
            {
                if(page.IsAnimating)
                    page.AnimatePanel.ShiftStartInformaion(dTranslation);
            }

            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexPanel panel = info.m_Page as FlexPanel;
                if(panel.IsAnimating)
                    panel.AnimatePanel.ShiftStartInformaion(dTranslation);
            }
        }

        /// <summary>
        /// Without loaded settings, the page simply copies the sheet's full-view size and ratio on
        /// the cross axis. With loaded settings, the stored values win, and the sheet's current
        /// values fill in for any stored NaN.
        /// </summary>
        private void CopyInfoToPanel(FlexPanel panel)
        {
            if (PanelSettings == null || !PanelSettings.Loaded)
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        panel.DockedWidth_FullView = DockedWidth_FullView;
                        panel.DockedWidthRatio = this.DockedWidthRatio;
                        break;
                    default:
                        panel.DockedHeight_FullView = DockedHeight_FullView;
                        panel.DockedHeightRatio = this.DockedHeightRatio;
                        break;
                }

                return;
            }

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (double.IsNaN(PanelSettings.DHeight_FullView))
                        panel.DockedHeight_FullView = DockedHeight_FullView;
                    else
                        panel.DockedHeight_FullView = PanelSettings.DHeight_FullView;

                    if (double.IsNaN(PanelSettings.DHeightRatio))
                        panel.DockedHeightRatio = DockedHeightRatio;
                    else
                        panel.DockedHeightRatio = PanelSettings.DHeightRatio;

                    break;
                default:
                    if (double.IsNaN(PanelSettings.DWidth_FullView))
                        panel.DockedWidth_FullView = DockedWidth_FullView;
                    else
                        panel.DockedWidth_FullView = PanelSettings.DWidth_FullView;

                    if (double.IsNaN(PanelSettings.DWidthRatio))
                        panel.DockedWidthRatio = DockedWidthRatio;
                    else
                        panel.DockedWidthRatio = PanelSettings.DWidthRatio;
                    break;
            }
        }

        /// <summary>
        /// Merges the current page order into HistoricalPagesID while keeping the IDs of pages no
        /// longer present. A cursor moves through the history: a page found at or after the cursor
        /// moves the cursor there, and a page not found is taken out of any earlier position and
        /// reinserted right after the cursor. Skipped while adds are pending, before first layout,
        /// or when there are no pages or settings.
        /// </summary>
        protected override void UpdateHistoricalPagesID()
        {
            if (m_lsPages.Count == 0 || PanelSettings == null || !FirstLayoutDone || m_lsAddingPages.Count > 0)
                return;

            List<long> historialInfo = PanelSettings.HistoricalPagesID.ToList();
            int cur = 0;
            foreach (FlexPanel currentPanel in m_lsPages)
            {
                long Info1 = currentPanel.ID;
                int nCount = historialInfo.Count;
                bool bFind = false;
                int k;
                long Info2;
                for (k = cur; k < nCount; k++)
                {
                    Info2 = historialInfo[k];
                    if (Info1 == Info2)
                    {
                        cur = k;
                        bFind = true;
                        break;
                    }
                }

                // Example: history [1, 5, 2, 3] and pages [2, 1, 3]. Page 2 is found at index 2.
                // Page 1 is not found from there, so it is removed (history [5, 2, 3], cursor 1)
                // and inserted at 2, giving [5, 2, 1, 3]. Page 3 is then found at index 3, and ID
                // 5 keeps its place.
                if (!bFind)
                {
                    if (historialInfo.Contains(Info1))
                    {
                        historialInfo.Remove(Info1);
                        cur--;
                    }

                    cur++;
                    if (cur >= historialInfo.Count)
                        historialInfo.Add(Info1);
                    else
                        historialInfo.Insert(cur, Info1);
                }
            }

            long[] newHistoricalPageID = new long[historialInfo.Count];
            historialInfo.CopyTo(newHistoricalPageID);
            PanelSettings.HistoricalPagesID = newHistoricalPageID;
        }

        /// <summary>
        /// Lists committed page IDs, then merges pending ones by their requested index after
        /// sorting them with AddPageInfoListSorter. A negative index, which AddPage uses, goes to
        /// the front; an index past the end appends. Example: committed [A, B] with a pending
        /// insert of P at 1 gives [A, P, B].
        /// </summary>
        internal List<long> GetAllPages()
        {
            List<long> pages = new List<long>();
            foreach (FlexPanel panel in m_lsPages)
            {
                pages.Add(panel.ID);
            }

            if (m_lsAddingPages.Count == 0)
                return pages;

            lock (m_lsAddingPages)
                m_lsAddingPages.Sort(new AddPageInfoListSorter());
            foreach (AddPageInfo pageInfo in m_lsAddingPages)
            {
                FlexPanel panel = pageInfo.m_Page as FlexPanel;
                if (pageInfo.m_nInsertIndex < 0)
                    pages.Insert(0, panel.ID);
                else if (pageInfo.m_nInsertIndex >= pages.Count)
                    pages.Add(panel.ID);
                else
                    pages.Insert(pageInfo.m_nInsertIndex, panel.ID);
            }

            return pages;
        }

        /// <summary>
        /// Adopts the current size as the docked size. In full view it then marks the dock's
        /// floating panel for relayout and lays out that dock only; otherwise the panels and the
        /// MDI client area are laid out together.
        /// </summary>
        public override void UpdateSize()
        {
            DockedWidth = Width;
            DockedHeight = Height;
            if (TallaTorDockingManager.Settings.FullView)
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout = true;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        TallaTorDockingManager.MDIParent.FloatingBottomPanel.NeedRelayout = true;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        TallaTorDockingManager.MDIParent.FloatingLeftPanel.NeedRelayout = true;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        TallaTorDockingManager.MDIParent.FloatingRightPanel.NeedRelayout = true;
                        break;
                }

                TallaTorDockingManager.LayoutAllPanels(FlexDock);
                return;
            }

            TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
        }

        /// <summary>
        /// Finds where a committing page belongs from the stored child order. It locates the page's
        /// ID, or failing that its ParentTabSheetID, and returns the committed index of the first
        /// later stored ID that is already a page, so the new page goes before it. Example: stored
        /// [A, P, B, C] with pages [A, C] skips B and returns C's index, 1, giving [A, P, C]. -1
        /// means append.
        /// </summary>
        private int FindInsertIndex(FlexPanel panel)
        {
            if (panel == null || m_lsPages.Count()==0)
                return -1;
            
            VPSSettings curSettings = (VPSSettings)PanelSettings;
            if (curSettings == null)
                return -1;

            int nFind = curSettings.FindPageIndex(panel.ID);
            if (nFind == -1)
            {
                nFind = curSettings.FindPageIndex(panel.ParentTabSheetID);
                if (nFind == -1)
                    return -1;
            }

            int nRes = -1;
            long[] childPageIDs = curSettings.GetChildPageIDs();
            for (int index = nFind + 1; index < childPageIDs.Length; index++)
            {
                long nPageID = childPageIDs[index];
                nRes = m_lsPages.FindIndex(page => page.ID == nPageID);
                if (nRes != -1)
                {
                    return nRes;
                }
            }
            return nRes;
        }

        /// <summary>
        /// True when every laid-out visible page passes TallaTorUtil.GetPassInitialMeasure; an
        /// empty list also gives true. SetBounds and SetBoundsAtMDIFrameCoord require it before
        /// taking their early return.
        /// </summary>
        private bool GetPassInitialMeasure()
        {
            // Get how many visible pages will be children...
            int nVisiblePageCount = GetVisiblePagesCount(null);
            List<FlexPanel> lsVisiblePanels = GetVisiblePages(null);

            for (int nCurrPanelIndex = 0; nCurrPanelIndex < nVisiblePageCount; nCurrPanelIndex++)
            {
                FlexPanel panel = lsVisiblePanels[nCurrPanelIndex];
                if (!panel.FirstLayoutDone && (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR ||
                    panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                    continue;

                if (!TallaTorUtil.GetPassInitialMeasure(panel))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// While true, LayoutChildren returns at once; the other layout methods do not read it.
        /// </summary>
        internal bool SuspendLayoutChildren
        {
            get
            {
                return m_bSuspendLayoutChildren;
            }
            set
            {
                m_bSuspendLayoutChildren = value;
            }
        }

        /// <summary>
        /// True only when every non-auto-hide page is itself unpinning and at least one page is. A
        /// sheet of only auto-hide pages depends on whether any of them reports DuringUnpin, and an
        /// empty sheet gives false. The setter ignores the value.
        /// </summary>
        internal    override    bool    DuringUnpin
        {
            get
            {
                for (int i = 0; i < m_lsPages.Count; i++)
                {
                    FlexPanel childPage = m_lsPages[i];
                    if (childPage.AutoHide)
                        continue;
                    if (childPage.DuringUnpin)
                        continue;

                    return false;
                }

                for (int i = 0; i < m_lsPages.Count; i++)
                {
                    FlexPanel childPage = m_lsPages[i];
                    if (childPage.DuringUnpin)
                        return true;
                }

                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Mirror of DuringUnpin for pinning: every auto-hide page must report DuringPin and at
        /// least one page must. The setter ignores the value.
        /// </summary>
        internal  override  bool    DuringPin
        {
            get
            {
                for (int i = 0; i < m_lsPages.Count; i++)
                {
                    FlexPanel childPage = m_lsPages[i];
                    if (!childPage.AutoHide)
                        continue;
                    if (childPage.DuringPin)
                        continue;

                    return false;
                }

                for (int i = 0; i < m_lsPages.Count; i++)
                {
                    FlexPanel childPage = m_lsPages[i];
                    if (childPage.DuringPin)
                        return true;
                }

                return false;
            }
            set
            {
            }
        }
    }
}
