/*
 * Implements the left-edge side panel of the MDI frame. Auto-hide bars are stacked into vertical
 * columns from the panel's right edge leftward, and virtual tool strips are placed to the left of
 * those columns. Update sizes the panel from the frame's computed left-panel size, then attaches
 * it to the MDI frame, attaches it to the floating left panel in full view, or detaches it. The
 * same column walk appears in the measuring, arranging and relayout methods and in the two
 * bar-position queries: each bar advances by its height minus 20, and a column closes once the
 * next bar would reach the panel height. Changing that overlap or the wrap rule means changing
 * every copy together.
 */
using TallaTor.SystemManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    internal class MDILeftPanel : SidePanel
    {

        /// <summary>
        /// Docks as LEFT so the shared SidePanel logic treats this panel as the left edge.
        /// </summary>
        public MDILeftPanel()
            : base()
        {
            FlexDock = FLEX_DOCKING_ALIGN.LEFT;
        }


        static MDILeftPanel()
        {
            // Points the default style key at this type, so a style keyed by MDILeftPanel applies
            // instead of the base panel's.
            FrameworkElement.DefaultStyleKeyProperty
                .OverrideMetadata(typeof(MDILeftPanel), new FrameworkPropertyMetadata(typeof(MDILeftPanel)));
        }


        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is painted in design mode or before an MDI parent exists; otherwise the
            // panel is filled with Background over its own Width by Height.
            if (DesignMode || TallaTorDockingManager.MDIParent == null)
            {
                return;
            }

            Rect rect = new Rect(0, 0, Width, Height);
            drawingContext.DrawRectangle(Background, null, rect);
        }

        #region Auto-hide buttons and AutoHidenBars

        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            // Adding a bar that is already a child does nothing, so repeated calls do not
            // duplicate it.
            if (Children.Contains(bar))
            {
                return;
            }

            Children.Add(bar);
        }

        /// <summary>
        /// Returns true only when the bar was a child and has been removed.
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (Children.Contains(bar))
            {
                Children.Remove(bar);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Total width the panel needs, which is the auto-hide column width plus the tool strip
        /// width; dHeight is the height that bar columns wrap against.
        /// </summary>
        internal double MeasureSize(double dHeight)
        {
            double dToolStripWidth = MeasureAutoHidenAreaWidth(dHeight);
            double dToolBarWidth = MeasureToolBarAreaWidth();
            double dTotalWidth = dToolBarWidth + dToolStripWidth;
            return dTotalWidth;
        }

        /// <summary>
        /// Counts bar columns and returns columns times AutoHidenTabItemSize.Height. Example with
        /// item height 24, dHeight 300 and three bars of height 120: bar one opens a column (24)
        /// and moves to offset 100; bar two moves to 200, and 200+120 reaches 300, so it closes the
        /// column; bar three opens a second column, giving 48.
        /// </summary>
        private double MeasureAutoHidenAreaWidth(double dHeight)
        {
            double dToolStripWidth = 0.0;
            double dLeft = 0.0;
            bool bFirstFlag = true;
            foreach (UIElement element in Children)
            {
                if (element != null && element is AutoHidenBar)
                {
                    AutoHidenBar bar = element as AutoHidenBar;
                    // Bars still animating take no space here.
                    if (bar.IsAnimating)
                    {
                        continue;
                    }

                    // Bars whose panel has not finished its first layout are skipped, except
                    // during the manager's first-layout init phase, when they are counted.
                    if (!bar.AssociatedPanel.FirstLayoutDone && !TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit)
                    {
                        continue;
                    }

                    // A bar for a tab-page panel is also skipped while its parent tab sheet's
                    // panel is animating.
                    if (bar.AssociatedPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    {
                        FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(bar.AssociatedPanel.ParentTabSheetID);
                        if (tabSheet != null && tabSheet.AnimatePanel.IsAnimating)
                        {
                            continue;
                        }
                    }

                    if (bFirstFlag)
                    {
                        dLeft = 0;
                        dToolStripWidth += SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                        bFirstFlag = false;
                    }

                    // Consecutive bars overlap by 20 units. The wrap test adds the current bar's
                    // height to the already advanced offset.
                    dLeft += bar.Height - 20.0;
                    if (dLeft + bar.Height >= dHeight)
                    {
                        bFirstFlag = true;
                    }
                }
            }

            return dToolStripWidth;
        }

        /// <summary>
        /// Sums each strip's MeasureHeight, which for this vertical edge serves as the strip's
        /// width (MeasureOverride assigns it to Width). A strip holding just one toolbar that is
        /// animating is left out.
        /// </summary>
        protected double MeasureToolBarAreaWidth()
        {
            double dToolBarAreaWidth = 0.0;
            double dWidth = 0.0;
            foreach (VirtualToolStrip strip in m_lsVirtualToolStrips)
            {
                if (strip.GetToolBarsCount() == 1 && strip.GetToolBar(0).IsAnimating)
                {
                    continue;
                }

                dWidth = strip.MeasureHeight();
                dToolBarAreaWidth += dWidth;
            }

            return dToolBarAreaWidth;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Before the base measure runs, each strip's Width is set from MeasureHeight and its
        /// Height is set to the panel's Height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (VirtualToolStrip strip in m_lsVirtualToolStrips)
            {
                double fToolBarWidth = strip.MeasureHeight();

                strip.Width = fToolBarWidth;
                strip.Height = Height;
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Width or Height is NaN until Update has sized the panel, so no children are arranged
            // before then.
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return arrangeSize;
            }

            TallaTorUtil.SetPassInitialMeasure(this, true);

            // dLeft is the left x of the current bar column; each new column moves it one tab item
            // height further left of the right edge.
            double dLeft = Width;

            double dTop = 0.0;
            bool bFirstFlag = true;
            foreach (UIElement element in Children)
            {
                if (element == null || !(element is AutoHidenBar))
                {
                    continue;
                }

                AutoHidenBar bar = element as AutoHidenBar;
                if (bar.IsAnimating)
                {
                    continue;
                }

                // Unlike the width measurement, this pass has no exception for the first-layout
                // init phase and no tab-sheet animation check.
                if (!bar.AssociatedPanel.FirstLayoutDone)
                {
                    continue;
                }

                if (bFirstFlag)
                {
                    dTop = 0;
                    dLeft -= SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bFirstFlag = false;
                }

                // A translating bar is moved by its own animation step instead of being arranged
                // at the computed slot, but it still uses up its slot.
                if (bar.IsTranslating)
                {
                    bar.Animated();
                }
                else
                {
                    bar.Arrange(new Rect(dLeft, dTop, bar.Width, bar.Height));
                }
                dTop += bar.Height - 20.0;
                if (dTop + bar.Height >= Height)
                {
                    bFirstFlag = true;
                }
            }

            // Strips are placed right to left starting at the left edge of the last bar column, so
            // the last strip in the list sits next to the bars and the first is furthest left.
            // Translating strips are animated but still shift dLeft by their width.
            int nIndex = m_lsVirtualToolStrips.Count;
            for (int i = nIndex - 1; i >= 0; i--)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.IsTranslating)
                {
                    strip.AnimatedVirtualToolStrip();
                }
                else
                {
                    Rect rect = new Rect(dLeft - strip.Width, 0.0, strip.Width, strip.Height);
                    strip.Bounds = rect;
                }
                dLeft -= strip.Width;
            }

            return arrangeSize;
        }

        #endregion

        #region Get Geometry info.

        /// <summary>
        /// Returns the x where a docked toolbar anchors. It is the left edge of the first strip
        /// under the mouse; otherwise the panel's right edge when it has real bounds; otherwise 0
        /// in full view, or else the left of the MDI client area.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            int nCount = m_lsVirtualToolStrips.Count;

            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.HitTest(ptMousePos))
                {
                    Point pt = strip.BoundsAtMDIFrame.TopLeft;
                    return pt.X;
                }
            }

            Rect rect = BoundsAtMDIFrame;
            if (!rect.IsEmpty && rect.Width > 0 && rect.Height > 0)
            {
                return rect.Right;
            }
            else
            {
                if (TallaTorDockingManager.Settings.FullView) //Full view.
                {
                    return 0;
                }

                rect = TallaTorDockingManager.MDIParent.MDIClientAreaBounds;
                return rect.Left;
            }
        }

        /// <summary>
        /// Returns true and sets nHitVirtualToolStripIndex for the first strip that reports an
        /// insert position at the mouse. With no strips it returns false at once.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            if (nCount == 0)
            {
                return false;
            }

            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.GetToolBarInsertPosition(ptMousePos, ref nHitToolBarIndex))
                {
                    nHitVirtualToolStripIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Like the index overload, but it also picks an insert mode. If the mouse is in the left
        /// third of the hit strip, the mode is INSERT_FRONT and the toolbar index is reset to 0.
        /// Example: with a strip at left 100 and width 30, a mouse x below 110 inserts in front.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            if (nCount == 0)
            {
                return false;
            }

            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                if (strip.GetToolBarInsertPosition(ptMousePos, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = strip;

                    Rect rect = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double left = rect.Left;
                    double fWidth = rect.Width;
                    if (ptMousePos.X < left + fWidth / 3)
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
        #endregion

        #region Update

        /// <summary>
        /// Saves each strip's settings and, when window settings exist, records each strip's ID
        /// under the LEFT dock.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            foreach (VirtualToolStrip strip in m_lsVirtualToolStrips)
            {
                strip.SaveSettings();
                if (TallaTorDockingManager.MDIParent.MDIWindowSettings != null)
                {
                    TallaTorDockingManager.MDIParent.MDIWindowSettings.AddVirtualToolStripID(FLEX_DOCKING_ALIGN.LEFT, strip.ID);
                }
            }
        }


        /// <summary>
        /// Computes the frame-relative bounds a toolbar would take, sized by its measure for nDock.
        /// A valid strip index wins first. Next come the toolbar's own bounds if it is a child,
        /// then the hidden-panel placement, and last a spot just left of the bar columns.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size size = toolbar.MeasureSize(true, nDock);
            if ((nVirtualToolStripIndex >= 0) && (nVirtualToolStripIndex < m_lsVirtualToolStrips.Count))
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect rectVirtualTollStrip = strip.BoundsAtMDIFrame;
                if (rectVirtualTollStrip.IsEmpty)
                {
                    // The target strip has no bounds yet, so the toolbar goes at the right of the
                    // previous strip. For index 0 it goes at the left of the next strip instead.
                    // If the neighbour is empty too, the later fallbacks decide.
                    if (nVirtualToolStripIndex > 0)
                    {
                        strip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rectVirtualTollStrip = strip.BoundsAtMDIFrame;
                        if (!rectVirtualTollStrip.IsEmpty)
                        {
                            return new Rect(rectVirtualTollStrip.Right, rectVirtualTollStrip.Top, size.Width, size.Height);
                        }
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        strip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rectVirtualTollStrip = strip.BoundsAtMDIFrame;
                        if (!rectVirtualTollStrip.IsEmpty)
                        {
                            return new Rect(rectVirtualTollStrip.Left, rectVirtualTollStrip.Top, size.Width, size.Height);
                        }
                    }
                }
                else
                {
                    return new Rect(rectVirtualTollStrip.Left, rectVirtualTollStrip.Top, size.Width, size.Height);
                }
            }

            Rect rect = Rect.Empty;
            if (Children.Contains(toolbar))
            {
                rect = toolbar.BoundsAtMDIFrame;
                if (!rect.IsEmpty)
                {
                    return rect;
                }
            }

            // When the panel is hidden, the toolbar is placed at the frame's left edge and centred
            // vertically. Example: a frame height of 600 and a toolbar height of 200 give top 200.
            if (TallaTorUtil.IsSidePanelHiden(this))
            {
                Rect rectMDICtrlContainerBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                if (rectMDICtrlContainerBounds.IsEmpty)
                {
                    return Rect.Empty;
                }
                rect = new Rect(rectMDICtrlContainerBounds.Left, (rectMDICtrlContainerBounds.Height - size.Height) / 2, size.Width, size.Height);
                return rect;
            }

            if (Parent != null)
            {
                rect = BoundsAtMDIFrame;
            }
            // Without panel bounds, a zero-size rect at the client area's top-left is used, taken
            // from the whole frame in full view, so Right equals Left below.
            if (rect.IsEmpty)
            {
                Rect rectMDIClientArea = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
                if (TallaTorDockingManager.Settings.FullView) //Full view.
                {
                    rectMDIClientArea = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                }
                if (rectMDIClientArea.IsEmpty)
                {
                    return Rect.Empty;
                }
                rect = new Rect(rectMDIClientArea.Left, rectMDIClientArea.Top, 0, 0);
            }

            // The result starts at the panel's right edge minus the bar column width, that is,
            // just left of the auto-hide columns.
            double fToolStripWidth = MeasureAutoHidenAreaWidth(Height);

            return new Rect(rect.Right - fToolStripWidth, rect.Top, size.Width, size.Height);
        }

        internal override bool Update()
        {
            double fLeftPanelWidth = double.NaN;
            double fLeftPanelHeight = double.NaN;
            TallaTorDockingManager.MDIParent.MDIFrame.CaculateLeftPanelSize(ref fLeftPanelWidth, ref fLeftPanelHeight);
            // A negative or NaN width from the frame leaves the panel unchanged and reports no
            // update.
            if (fLeftPanelWidth < 0 || double.IsNaN(fLeftPanelWidth))
            {
                return false;
            }

            // Changes of 1 unit or less are ignored unless ForceUpdate is set. For example, going
            // from 120 to 120.6 returns false.
            if (Math.Abs(fLeftPanelWidth - Width) <= 1 && !ForceUpdate)
            {
                return false;
            }

            Width = fLeftPanelWidth;
            Height = fLeftPanelHeight;

            // A zero width or a visible surface slider detaches the panel. Otherwise a detached
            // panel is attached to the floating left panel in full view, or else to the frame's
            // children.
            if (fLeftPanelWidth <= 0 || double.IsNaN(fLeftPanelWidth) || TallaTorDockingManager.ShowSurfaceSlider)
            {
                if (Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                }
            }
            else
            {
                if (Parent == null)
                {
                    if (TallaTorDockingManager.Settings.FullView) //Full view.
                    {
                        TallaTorDockingManager.MDIParent.FloatingLeftPanel.AddChild(this);
                    }
                    else
                    {
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                    }
                }
            }

            // The container that holds the panel is resized or refreshed before the panel
            // refreshes itself.
            if (TallaTorDockingManager.Settings.FullView) //Full view.
            {
                if (TallaTorDockingManager.MDIParent.FloatingLeftPanel.Parent != null)
                {
                    TallaTorDockingManager.MDIParent.FloatingLeftPanel.UpdateSize(false);
                    TallaTorDockingManager.MDIParent.FloatingLeftPanel.LayoutChildren();
                }
            }
            else
            {
                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }

            Refresh();

            // ForceUpdate is cleared only on this successful path; true tells the caller the size
            // changed.
            ForceUpdate = false;
            return true;
        }

        /// <summary>
        /// Returns false when there is no MDI frame; otherwise the frame is refreshed before the
        /// base update runs.
        /// </summary>
        internal override bool UpdateParent()
        {
            if (TallaTorDockingManager.MDIParent.MDIFrame == null)
            {
                return false;
            }

            TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            return base.UpdateParent();
        }

        /// <summary>
        /// Predicts the frame-relative rect for a bar. When detached, it is a rect at the origin
        /// whose width is the tab item height and whose height is the tab item width, the item size
        /// turned for a vertical edge.
        /// </summary>
        internal Rect GetNextAutoHidenBarBoundsAtMDIFrame(AutoHidenBar bar)
        {
            Rect rect = Rect.Empty;
            if (Parent == null)
            {
                rect = new Rect(0.0, 0.0, SystemManager.FlexParameters.AutoHidenTabItemSize.Height, SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
            }
            else
            {
                // This walk starts at the tool strip area width with bFirstFlag false, and each
                // wrap moves further left. It stops at the given bar; if the bar is not a child,
                // the position after the last bar is returned.
                double dLeft = MeasureToolBarAreaWidth();
                double dTop = 0.0;
                bool bFirstFlag = false;
                foreach (UIElement element in Children)
                {
                    if (element == null)
                    {
                        continue;
                    }

                    if (!(element is AutoHidenBar))
                    {
                        continue;
                    }

                    AutoHidenBar barItem = element as AutoHidenBar;
                    if (bFirstFlag)
                    {
                        dTop = 0.0;
                        dLeft -= SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                        bFirstFlag = false;
                    }

                    if (barItem == bar)
                    {
                        break;
                    }

                    dTop += barItem.Height - 20.0;
                    if (dTop + barItem.Height >= Height)
                    {
                        bFirstFlag = true;
                    }
                }

                Point ptInParent = new Point(dLeft, dTop);
                // The panel-local point is converted through screen coordinates into MDI frame
                // coordinates.
                Point ptInScreen = TallaTorUtil.ConvertPointToScreenCoord(this, ptInParent);
                Point ptInMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptInScreen);
                rect = new Rect(ptInMDIFrame, new Size(SystemManager.FlexParameters.AutoHidenTabItemSize.Height, SystemManager.FlexParameters.AutoHidenTabItemSize.Width));
            }

            return rect;
        }


        /// <summary>
        /// Returns true when the bars other than the given one leave no open column, either because
        /// there are none or because the last one closed a column. The new bar then needs a fresh
        /// column. Animating or not-yet-laid-out bars are counted here.
        /// </summary>
        internal bool NeedExpandForNewAutoHidenBar(AutoHidenBar bar)
        {
            double dTop = 0.0;
            bool bFirstFlag = true;
            foreach (UIElement element in Children)
            {
                if (element == null)
                {
                    continue;
                }

                if (!(element is AutoHidenBar))
                {
                    continue;
                }

                AutoHidenBar barItem = element as AutoHidenBar;
                if (barItem == bar)
                {
                    continue;
                }

                if (bFirstFlag)
                {
                    dTop = 0.0;
                    bFirstFlag = false;
                }

                dTop += barItem.Height - 20.0;
                if (dTop + barItem.Height >= Height)
                {
                    bFirstFlag = true;
                }
            }

            return bFirstFlag;
        }

        /// <summary>
        /// Repeats the bar pass of ArrangeOverride, leaving out excludedBar so the other bars close
        /// the gap; tool strips are not touched.
        /// </summary>
        internal void RelayoutAutoHidenBars(AutoHidenBar excludedBar)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return;
            }

            double dLeft = Width;
            double dTop = 0.0;
            bool bFirstFlag = true;
            foreach (UIElement element in Children)
            {
                if (element == null || !(element is AutoHidenBar) || element == excludedBar)
                {
                    continue;
                }

                AutoHidenBar bar = element as AutoHidenBar;
                if (bar.IsAnimating)
                {
                    continue;
                }

                if (!bar.AssociatedPanel.FirstLayoutDone)
                {
                    continue;
                }

                if (bFirstFlag)
                {
                    dTop = 0;
                    dLeft -= SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bFirstFlag = false;
                }

                if (bar.IsTranslating)
                {
                    bar.Animated();
                }
                else
                {
                    bar.Arrange(new Rect(dLeft, dTop, bar.Width, bar.Height));
                }
                dTop += bar.Height - 20.0;
                if (dTop + bar.Height >= Height)
                {
                    bFirstFlag = true;
                }
            }
        }

        /// <summary>
        /// Copies the left-edge history IDs into a list, passes them to the base helper with -1,
        /// and stores the returned list back in the settings.
        /// </summary>
        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.Settings == null)
            {
                return;
            }

            FlexUISettings flags = TallaTorDockingManager.MDIParent.Settings;
            IEnumerable<long> tagNames = (from commandName in flags.HistVIDs_L select commandName);
            List<long> lsHistVIDsLeft = tagNames.ToList();
            flags.HistVIDs_L = UpdateHistoricalVirtualToolStripsID(lsHistVIDsLeft, -1);
        }

        #endregion
    }
}
