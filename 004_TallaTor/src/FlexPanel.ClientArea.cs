/*
 * Drives how a FlexPanel looks and where its docked toolbars go. Update moves an auto-hidden panel
 * one animation step, easing its position and opacity from the bounds it had when the animation
 * began. UpdateClipRegion cuts the panel to the part that has slid into its parent and stores that
 * shape in Geometry. Margins are the border thickness plus whichever caption, left, right and
 * bottom panels are attached. The toolbar anchor and bounds queries either defer to those side
 * panels or build a rect from the margins, converting through screen coordinates into the MDI
 * frame. The menu properties route through the caption panel and, for a selected tab page, into
 * its tab sheet.
 */
namespace TallaTor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Base panel class.
    /// </summary>
    public partial class FlexPanel : Panel
    {
        #region common features property
        /// <summary>
        /// Updates the panel animation.
        /// </summary>
        internal void Update()
        {
            // Nothing moves in design mode or while the panel is closing.
            if (DesignMode || Closing)
            {
                return;
            }

            // Every position below is measured from the bounds the panel had before the animation
            // began. Without them there is nothing to slide from, so the step is skipped.
            Rect rectOriginalBounds = GetOriginalAnimationBounds();
            if (rectOriginalBounds.IsEmpty)
            {
                return;
            }

            double xPos = rectOriginalBounds.X;
            double yPos = rectOriginalBounds.Y;
            double dWidth = DockedWidth;
            double dHeight = DockedHeight;

            // NaN means no start offset is set, and the slide begins at the original X or Y.
            // Otherwise the offset along the docking axis, given in MDI frame coordinates, is
            // carried through screen coordinates into the parent panel's space, and the slide
            // starts there instead.
            double dStartAtMDIFrame = Double.NaN;
            if (!Double.IsNaN(m_dTranslationStartAutoHideAtMDIFrame))
            {
                Point FromMDIFrame = new Point();
                // Only the component on the docking axis carries the offset. Any other dock value
                // abandons the update.
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        FromMDIFrame = new Point(m_dTranslationStartAutoHideAtMDIFrame, 0);
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        FromMDIFrame = new Point(0, m_dTranslationStartAutoHideAtMDIFrame);
                        break;
                    default:
                        return;
                }

                Point p = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, FromMDIFrame);
                Point r = TallaTorUtil.ConvertPointFromScreenCoord((Panel)Parent, p);
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dStartAtMDIFrame = r.X;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dStartAtMDIFrame = r.Y;
                        break;
                    default:
                        return;
                }
            }

            // A NaN translation distance means the panel slides by its own docked width
            // (left/right) or docked height (top/bottom).
            double dTranslationAutoHide = Double.IsNaN(m_dTranslationAutoHide) ? dWidth : m_dTranslationAutoHide;
            double dTranslationAutoHideVert = Double.IsNaN(m_dTranslationAutoHide) ? dHeight : m_dTranslationAutoHide;
            double dAnimationOriginalPosX = Double.IsNaN(dStartAtMDIFrame) ? rectOriginalBounds.X : dStartAtMDIFrame;
            double dAnimationOriginalPosY = Double.IsNaN(dStartAtMDIFrame) ? rectOriginalBounds.Y : dStartAtMDIFrame;

            // x is the fraction of the animation still to run: 1 at step 0 and 0 at the last step.
            // Expanding eases it with the power 1.5 and collapsing with 0.66. For example, with 10
            // steps at step 5 x is 0.5, which becomes about 0.354 when expanding and about 0.633
            // when collapsing.
            double x = (m_nMaxAnimationSteps - m_nAnimationStep) / (double)m_nMaxAnimationSteps;
            if (Expanding)
            {
                x = Math.Pow(x, 1.5);
            }
            else
            {
                x = Math.Pow(x, 0.66);
            }

            // Opacity rises as x falls, so the panel is transparent at step 0 and opaque at the
            // last step. The same x scales the slide distance: 0.354 of a 200 wide left panel puts
            // it about 70.7 left of its start.
            Opacity = 1.0 - x;
            double animationDistance = dTranslationAutoHide * x;
            double verticalDistance = dTranslationAutoHideVert * x;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    // While its auto-hide bar is hit, the panel may not pass its original left
                    // edge. Otherwise it is kept from going further than about one width beyond
                    // that edge.
                    xPos = dAnimationOriginalPosX - animationDistance;
                    if (SelectedAutoHide && xPos >= rectOriginalBounds.X)
                    {
                        xPos = rectOriginalBounds.X;
                    }
                    else if (!SelectedAutoHide && ((xPos <= rectOriginalBounds.X - Width)))
                    {
                        xPos = rectOriginalBounds.X - dWidth;
                    }

                    yPos = rectOriginalBounds.Y;
                    dHeight = rectOriginalBounds.Height;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    // This mirrors the left case. The panel moves right and is held at Right minus
                    // the docked width while selected, and at one docked width past Right
                    // otherwise.
                    xPos = dAnimationOriginalPosX + animationDistance;
                    if (SelectedAutoHide && xPos <= rectOriginalBounds.Right - dWidth)
                    {
                        xPos = rectOriginalBounds.Right - dWidth;
                    }
                    else if (!SelectedAutoHide && ((xPos >= rectOriginalBounds.Right + dWidth)))
                    {
                        xPos = rectOriginalBounds.Right + dWidth;
                    }

                    yPos = rectOriginalBounds.Y;
                    dHeight = rectOriginalBounds.Height;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    // Vertical slides use the docked height. The panel keeps its original X and
                    // width, and only Y changes.
                    yPos = dAnimationOriginalPosY - verticalDistance;
                    if (SelectedAutoHide && yPos >= rectOriginalBounds.Y)
                    {
                        yPos = rectOriginalBounds.Y;
                    }
                    else if (!SelectedAutoHide && ((yPos <= rectOriginalBounds.Y - dHeight)))
                    {
                        yPos = rectOriginalBounds.Y - dHeight;
                    }

                    xPos = rectOriginalBounds.X;
                    dWidth = rectOriginalBounds.Width;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    // This mirrors the top case. Y is held at Bottom minus the docked height while
                    // selected, and at one docked height below Bottom otherwise.
                    yPos = dAnimationOriginalPosY + verticalDistance;
                    if (SelectedAutoHide && yPos <= rectOriginalBounds.Bottom - dHeight)
                    {
                        yPos = rectOriginalBounds.Bottom - dHeight;
                    }
                    else if (!SelectedAutoHide && ((yPos >= rectOriginalBounds.Bottom + dHeight)))
                    {
                        yPos = rectOriginalBounds.Bottom + dHeight;
                    }

                    xPos = rectOriginalBounds.Left;
                    dWidth = rectOriginalBounds.Width;
                    break;
                default:
                    return;
            }

            // A WPF Rect throws on a negative width or height, so such a step leaves the bounds as
            // they were.
            if (dWidth < 0 || dHeight < 0)
            {
                return;
            }

            SetBounds(new Rect(xPos, yPos, dWidth, dHeight));
        }

        /// <summary>
        /// Updates the panel clip region.
        /// </summary>
        internal void UpdateClipRegion()
        {
            // Clipping is not recomputed while the animation panel is animating without a timer.
            // It is also skipped while Width or Height is NaN (unset) or infinite, because every
            // rectangle below is built from them.
            if ((m_AnimatePanel != null && m_AnimatePanel.IsAnimating && m_AnimationTimer == null) || double.IsNaN(Width) || double.IsNaN(Height) || Double.IsInfinity(Width) || Double.IsInfinity(Height))
            {
                return;
            }

            double dTopMenu = 0;
            double dLeftMenu = 0;
            
            // In full view the veil offsets take the caption panel's bottom and the left panel's
            // right edge in MDI frame coordinates. Otherwise both stay 0.
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (TallaTorDockingManager.MDIParent.CaptionPanel.Parent != null)
                {
                    Rect rect = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame;
                    dTopMenu = rect.Bottom;
                }

                if (TallaTorDockingManager.MDIParent.LeftPanel.Parent != null)
                {
                    Rect rect = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame;
                    if (!rect.IsEmpty)
                    {
                        dLeftMenu = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
                    }
                }

                if (TallaTorDockingManager.MDIParent.RightPanel.Parent != null)
                {
                    double dRight = TallaTorDockingManager.MDIParent.RightPanel.Width;
                }

                if (TallaTorDockingManager.MDIParent.BottomPanel.Parent != null)
                {
                    double dBottom = TallaTorDockingManager.MDIParent.BottomPanel.Height;
                }
            }

            // The border gets the docked or floating thickness and corner radius and is arranged
            // at the full panel size before the shader panel is updated.
            m_Border.BorderThickness = new Thickness(BorderThickness);
            m_Border.CornerRadius = new CornerRadius(Corner);
            m_Border.Arrange(new Rect(0.0D, 0.0D, Width, Height));
            UpdateShaderPanel();

            // The default outline matches the border: it is rounded by Corner, which is 0 when
            // docked.
            Geometry = new RectangleGeometry(new Rect(new Size(Width, Height)), Corner, Corner);

            // A panel that is not auto-hidden draws unclipped. Its outline is square when docked
            // and rounded when floating, and the animation panel is detached from its parent
            // before returning.
            if (!AutoHide)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;

                if (IsDocked())
                {
                    Geometry = new RectangleGeometry(new Rect(new Size(Width, Height)), 0.0D, 0.0D);
                }
                else
                {
                    Geometry = new RectangleGeometry(new Rect(new Size(Width, Height)), Corner, Corner);
                }

                TallaTorUtil.DisConnectFromParent(m_AnimatePanel);
                return;
            }

            // From here on the panel is auto-hidden, and its visible part is cut to a veil that
            // depends on the animation step.
            ClipToBounds = true;

            RectangleGeometry rgnNew = null;
            // Step 0 clips everything away, and any step at or past the maximum shows the whole
            // panel. Only the steps in between need the panel's current bounds.
            if (AnimationStep == 0 || AnimationStep >= m_nMaxAnimationSteps)
            {
                if (AnimationStep == 0)
                {
                    rgnNew = new RectangleGeometry(new Rect(0, 0, 0, 0));
                }
                else if (AnimationStep >= m_nMaxAnimationSteps)
                {
                    rgnNew = new RectangleGeometry(new Rect(0, 0, Width, Height));
                }
            }
            else
            {
                Rect rect = Bounds;
                if (rect.IsEmpty)
                {
                    rgnNew = new RectangleGeometry(new Rect(0, 0, 0, 0));
                }
                else
                {
                    Panel pnl = Parent as Panel;
                    double dParentWidth = pnl.Width;
                    double dParentHeight = pnl.Height;
                    // The veil is the part of the panel inside the parent. On the left its width
                    // is Bounds.Right: with Width 200 and Left at -120 that is 80, so the clip
                    // starts at x 120 (plus the left menu offset in full view). On the right, a
                    // parent width of 1000 with Left at 900 shows 100 from the panel's left edge.
                    // Top and bottom work the same way vertically, and negative extents are held
                    // at 0.
                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT:
                            double dVeilWidth = Math.Max(0, rect.Right);
                            rgnNew = new RectangleGeometry(new Rect(Width - dVeilWidth + dLeftMenu, 0, dVeilWidth, dParentHeight));
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            double dVeilWidth2 = Math.Max(0, dParentWidth - rect.Left);
                            rgnNew = new RectangleGeometry(new Rect(0, 0, dVeilWidth2, dParentHeight));
                            break;
                        case FLEX_DOCKING_ALIGN.TOP:
                            double dVeilHeight = Math.Max(0, rect.Bottom);
                            rgnNew = new RectangleGeometry(new Rect(0, Height - dVeilHeight + dTopMenu, dParentWidth, dVeilHeight));
                            break;
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            double dVeilHeight2 = Math.Max(0, dParentHeight - rect.Top);
                            rgnNew = new RectangleGeometry(new Rect(0, 0, dParentWidth, dVeilHeight2));
                            break;
                    }
                }
            }

            // The same veil feeds Clip, VisualClip and the stored Geometry. For a dock value
            // outside the four sides it stays null, which removes clipping.
            Clip = rgnNew;
            VisualClip = rgnNew;

            Geometry = rgnNew;
        }

        protected bool SelectedAutoHide
        {
            get
            {
                // This is true only while the auto-hide bar exists, is attached to a parent and
                // reports a hit. Update uses it to choose which limit clamps the slide.
                if (m_AutoHidenBar == null || m_AutoHidenBar.Parent == null)
                {
                    return false;
                }

                return m_AutoHidenBar.Hit;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether panel is expanding.
        /// </summary>
        internal bool Expanding
        {
            get
            {
                return m_bExpanding;
            }

            set
            {
                // Setting the same value does nothing, so the button-animation stop and the
                // z-order refresh run only on a real change.
                if (m_bExpanding == value)
                {
                    return;
                }

                m_bExpanding = value;

                // Collapsing stops all button animations on the panel.
                if (!m_bExpanding)
                {
                    StopAllButtonAnimation();
                }

                // Either host type re-sorts its children's z-order after the change. A panel with
                // any other parent is left as it is.
                if (Parent is MDIClientArea)
                {
                    MDIClientArea parent = Parent as MDIClientArea;
                    parent.ReorderZIndex(null);
                }
                else if (Parent is FloatingPanel)
                {
                    FloatingPanel parent = Parent as FloatingPanel;
                    parent.ReorderZIndex(null);
                }
            }
        }

        /// <summary>
        /// Gets the animation panel.
        /// </summary>
        internal AnimatedPanel AnimatePanel
        {
            get
            {
                return m_AnimatePanel;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to insert this panel into parent panel(tab sheet).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
        /// Gets the border thickness of client.
        /// </summary>
        internal double ClientBorderThickness
        {
            get
            {
                // This is fixed at 1 whether docked or floating, unlike BorderThickness.
                return 1.0D;
            }
        }

        /// <summary>
        /// Gets the border thickness.
        /// </summary>
        internal double BorderThickness
        {
            get
            {
                // Docked panels use the small system border thickness and floating ones the large.
                // Every margin below starts from this value.
                if (IsDocked())
                {
                    return SystemInformation.SmallBorderThickness;
                }
                else
                {
                    return SystemInformation.LargeBorderThickness;
                }
            }
        }

        /// <summary>
        /// Gets the corner value.
        /// </summary>
        protected double Corner
        {
            get
            {
                // Docked panels have square corners; only floating ones take the window corner
                // radius. The radius feeds both the border and the outline geometry.
                if (IsDocked())
                {
                    return 0;
                }

                return SystemInformation.WindowCornerRadius;
            }
        }

        /// <summary>
        /// Gets the anchor position of dock toolbar.
        /// </summary>
        /// <param name="toolbar">The docked tool bar.</param>
        /// <returns>The toolbar anchor position</returns>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            // Each side defers to its own side panel when that panel is attached. Otherwise the
            // anchor comes from the margin-free area in MDI frame coordinates: its left or top
            // edge, or its right or bottom edge less the toolbar's height. Any other dock value
            // yields NaN.
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (m_LeftPanel.Parent == null)
                    {
                        Rect rect = BoundsExcludeAllMarginsAtMDIFrame;
                        return rect.Left;
                    }

                    return m_LeftPanel.GetDockedToolBarAnchorPos(toolbar);
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (m_RightPanel.Parent == null)
                    {
                        Rect rect = BoundsExcludeAllMarginsAtMDIFrame;
                        return rect.Right - toolbar.GetHeight();
                    }

                    return m_RightPanel.GetDockedToolBarAnchorPos(toolbar);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (m_BottomPanel.Parent == null)
                    {
                        Rect rect = BoundsExcludeAllMarginsAtMDIFrame;
                        return rect.Bottom - toolbar.GetHeight();
                    }

                    return m_BottomPanel.GetDockedToolBarAnchorPos(toolbar);
                case FLEX_DOCKING_ALIGN.TOP:
                    if (m_CaptionPanel.Parent == null)
                    {
                        return BoundsExcludeAllMarginsAtMDIFrame.Top;
                    }

                    return m_CaptionPanel.GetDockedToolBarAnchorPos(toolbar);
            }

            return Double.NaN;
        }

        /// <summary>
        /// Gets the left margin.
        /// </summary>
        internal double LeftMargin
        {
            get
            {
                // The border thickness plus the left panel's width when that panel is attached.
                // For example, a border of 4 and a 30 wide left panel give 34.
                double ret = BorderThickness;

                if (m_LeftPanel != null && m_LeftPanel.Parent != null)
                {
                    ret += m_LeftPanel.Width;
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the right margin.
        /// </summary>
        internal double RightMargin
        {
            get
            {
                // The border thickness plus the right panel's width when that panel is attached.
                double ret = BorderThickness;

                if (m_RightPanel != null && m_RightPanel.Parent != null)
                {
                    ret += m_RightPanel.Width;
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the top margin.
        /// </summary>
        internal double TopMargin
        {
            get
            {
                // The border thickness plus the caption panel's height when that panel is
                // attached.
                double ret = BorderThickness;

                if (m_CaptionPanel != null && m_CaptionPanel.Parent != null)
                {
                    ret += m_CaptionPanel.Height;
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the bottom margin.
        /// </summary>
        internal virtual double BottomMargin
        {
            get
            {
                // The border thickness plus the attached bottom panel's height. It is virtual, so
                // derived panels may change it.
                double ret = BorderThickness;

                if (m_BottomPanel != null && m_BottomPanel.Parent != null)
                {
                    ret += m_BottomPanel.Height;
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets the bounds of the panel in the MDI frame coordinater.
        /// </summary>
        internal Rect BoundsExcludeAllMarginsAtMDIFrame
        {
            get
            {
                // The result is Rect.Empty when the panel's own bounds are not valid, so callers
                // check IsEmpty.
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    return Rect.Empty;
                }

                // The inner corner, past the left and top margins, goes to screen coordinates and
                // back into the MDI frame's coordinates. The size is what remains after both
                // margins on each axis: Width 400 with margins 34 and 4 leaves 362.
                Point origin = new Point(LeftMargin, TopMargin);
                Point ptWindow = TallaTorUtil.ConvertPointToScreenCoord(this, origin);
                Point ptRet = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWindow);

                // Margins larger than the panel would make the result negative, and a WPF Rect
                // throws on a negative size, so each extent is held at zero.
                double dWidth = Math.Max(0, Width - LeftMargin - RightMargin);
                double dHeight = Math.Max(0, Height - TopMargin - BottomMargin);

                return new Rect(ptRet, new Size(dWidth, dHeight));
            }
        }

        /// <summary>
        /// Gets the tool bar insert position.
        /// </summary>
        /// <param name="nDockStyle">Dock direction.</param>
        /// <param name="nInsertPos">The insert position.</param>
        /// <param name="hitVirtualToolStrip">Hit virtual toolstrip.</param>
        /// <param name="nHitToolBarIndex">The hit tool bar index.</param>
        /// <returns>true if hit a tool bar; false otherwise.</returns>
        internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle, ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            // Delegates to the side panel for the given dock. Any other value returns false and
            // leaves the ref arguments untouched.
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

        /// <summary>
        /// Gets virtual toolstrips.
        /// </summary>
        /// <param name="lsVirtualToolStrips">List of virtual toolstrips</param>
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            // Strips are gathered from the caption, bottom, left and right panels in that order
            // and appended to the caller's list.
            m_CaptionPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_BottomPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_LeftPanel.GetVirtualToolStrips(lsVirtualToolStrips);
            m_RightPanel.GetVirtualToolStrips(lsVirtualToolStrips);

            // The whole list is filtered, including entries it held before the call, and only
            // strips whose OriginalParentID equals this panel's ID remain. The loop runs from the
            // end so that removals do not shift entries still to be checked.
            int cnt = lsVirtualToolStrips.Count;
            for (int i = cnt - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip = lsVirtualToolStrips[i];
                if (virtualToolStrip.OriginalParentID != ID)
                {
                    lsVirtualToolStrips.Remove(virtualToolStrip);
                }
            }
        }

        /// <summary>
        /// Gets menu items.
        /// </summary>
        /// <param name="lsMenuItems">List of menu items.</param>
        internal void GetMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            // With no main menu the list is left unchanged. Otherwise the items are appended in
            // menu order.
            if (this.MainMenu == null)
            {
                return;
            }

            foreach (FlexToolBarBaseButton item in this.MainMenu.Items)
            {
                lsMenuItems.Add(item);
            }
        }

        /// <summary>
        /// Gets caption panel.
        /// </summary>
        internal PanelCaptionPanel CaptionPanel
        {   
            get
            {
                return m_CaptionPanel;
            }
        }

        /// <summary>
        /// Gets left panel. 
        /// </summary>
        internal PanelLeftPanel LeftPanel
        {
            get
            {
                return m_LeftPanel;
            }
        }

        /// <summary>
        /// Gets right panel.
        /// </summary>
        internal PanelRightPanel RightPanel
        {
            get
            {
                return m_RightPanel;
            }
        }

        /// <summary>
        /// Gets bottom panel.
        /// </summary>
        internal PanelBottomPanel BottomPanel
        {
            get
            {
                return m_BottomPanel;
            }
        }

        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, VirtualToolStrip hitVirtualToolStrip, int nHitToolBarIndex, bool bClipInvisibleArea)
        {
            // A hit virtual strip answers for itself. Otherwise each side defers to its attached
            // side panel with index -1. Without one, the rect is built at the panel's inner corner
            // below the caption panel and converted through screen coordinates into the MDI frame.
            if (hitVirtualToolStrip != null)
            {
                return hitVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, nHitToolBarIndex, bClipInvisibleArea);
            }
            else
            {
                // A tab sheet reserves 25 units at its bottom, which only the bottom placement
                // subtracts.
                double dTabHeight = PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET ? 25 : 0;
                double dBorderThickness = BorderThickness;
                switch (toolbar.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        if (m_LeftPanel.Parent != null)
                        {
                            return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                        }

                        Point ptParent1 = new Point(dBorderThickness, m_CaptionPanel.Height + dBorderThickness);
                        Point ptWin1 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent1);
                        Point ptFrame1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin1);
                        // Left and right toolbars stand on end, so the size swaps GetHeight and
                        // GetWidth.
                        Rect rect1 = new Rect(ptFrame1, new Size(toolbar.GetHeight(), toolbar.GetWidth()));
                        return rect1;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        if (m_RightPanel.Parent != null)
                        {
                            return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                        }

                        // X is Width less the toolbar's thickness and the border, which puts the
                        // toolbar against the right inner edge.
                        Point ptParent2 = new Point(Width - toolbar.GetHeight() - dBorderThickness, m_CaptionPanel.Height + dBorderThickness);
                        Point ptWin2 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent2);
                        Point ptFrame2 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin2);
                        Rect rect2 = new Rect(ptFrame2, new Size(toolbar.GetHeight(), toolbar.GetWidth()));
                        return rect2;
                    case FLEX_DOCKING_ALIGN.TOP:
                        // Top always goes to the caption panel, without checking whether it is
                        // attached.
                        return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        if (m_BottomPanel.Parent != null)
                        {
                            return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                        }

                        // The toolbar sits above the bottom border and, on a tab sheet, above the
                        // 25 unit tab strip. For example, Height 300, toolbar height 24 and border
                        // 4 give Y 272, or 247 on a tab sheet.
                        Point ptParent3 = new Point(dBorderThickness, Height - toolbar.GetHeight() - dBorderThickness - dTabHeight);
                        Point ptWin3 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent3);
                        Point ptFrame3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin3);
                        Rect rect3 = new Rect(ptFrame3, new Size(toolbar.GetWidth(), toolbar.GetHeight()));
                        return rect3;
                }
            }

            return Rect.Empty;
        }

        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nBand, int nBandIndex, bool bClipInvisibleArea)
        {
            // A tab page does not place toolbars itself: the owning tab sheet, looked up by
            // ParentTabSheetID, answers instead. If no sheet is found, the page falls through to
            // its own rules.
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                if (tabSheet != null)
                {
                    return tabSheet.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                }
            }

            // An auto-hidden panel reports the toolbar's hidden bounds while it is hidden.
            // Otherwise it reports a rect taken from its auto-hide bar, or from the selected tab's
            // bar for a tab sheet. An empty bar rect gives Rect.Empty.
            if (AutoHide)
            {
                Rect rectRet = Rect.Empty;
                Rect rect = Rect.Empty;

                if (TallaTorUtil.IsPanelHiden(this))
                {
                    return toolbar.GetHidenBoundsAtMDIFrame(FlexDock, toolbar.FlexDock);
                }

                if (this is FlexPanelTabSheet)
                {
                    FlexPanelTabSheet sht = this as FlexPanelTabSheet;
                    FlexPanel selected = sht.SelectedTab;
                    rect = selected.AutoHidenBar.BoundsAtMDIFrame;
                }
                else
                {
                    rect = m_AutoHidenBar.BoundsAtMDIFrame;
                }

                if (rect.IsEmpty)
                {
                    return Rect.Empty;
                }

                // On the left and right the bar is upright, so its rect is turned a quarter around
                // its centre by swapping width and height. For example, (0,100,20,80) has centre
                // (10,140) and becomes (-30,130,80,20).
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        double halfWidth = rect.Left + rect.Width / 2;
                        double halfHeight = rect.Top + rect.Height / 2;
                        rectRet = new Rect(halfWidth - rect.Height / 2, halfHeight - rect.Width / 2, rect.Height, rect.Width);
                        break;
                    default:
                        rectRet = rect;
                        break;
                }

                return rectRet;
            }

            // The layout matches the overload above, except that the rect takes the toolbar's
            // measured size for nDock as it is, and the band arguments pass through to the side
            // panels.
            double dTabHeight = PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET ? 25 : 0;
            double dBorderThickness = BorderThickness;

            Size szToolBar = toolbar.MeasureSize(true, nDock);
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (m_LeftPanel.Parent != null)
                    {
                        return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                    Point ptParent1 = new Point(dBorderThickness, m_CaptionPanel.Height + dBorderThickness);
                    Point ptWin1 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent1);
                    Point ptFrame1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin1);
                    Rect rect1 = new Rect(ptFrame1, szToolBar);

                    return rect1;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (m_RightPanel.Parent != null)
                    {
                        return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                    // X keeps the measured width plus the border clear of the right edge.
                    Point ptParent2 = new Point(Width - szToolBar.Width - dBorderThickness, m_CaptionPanel.Height + dBorderThickness);
                    Point ptWin2 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent2);
                    Point ptFrame2 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin2);
                    Rect rect2 = new Rect(ptFrame2, szToolBar);
                    return rect2;
                case FLEX_DOCKING_ALIGN.TOP:
                    return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (m_BottomPanel.Parent != null)
                    {
                        return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                    // Y leaves room for the measured height, the border and, on a tab sheet, the
                    // 25 unit tab strip.
                    Point ptParent3 = new Point(dBorderThickness, Height - szToolBar.Height - dBorderThickness - dTabHeight);
                    Point ptWin3 = TallaTorUtil.ConvertPointToScreenCoord(this, ptParent3);
                    Point ptFrame3 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptWin3);
                    Rect rect3 = new Rect(ptFrame3, szToolBar);
                    return rect3;
            }

            return Rect.Empty;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panel is during moving.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

        /// <summary>
        /// Gets the main menu.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FlexMenu MainMenu
        {
            get
            {
                // The main menu lives on the caption panel, so without one there is no menu to get
                // or set.
                if (CaptionPanel == null)
                {
                    return null;
                }

                return CaptionPanel.MainMenu;
            }

            set
            {
                if (CaptionPanel == null)
                {
                    return;
                }

                // The menu is given this panel's ID as its parent. If this panel is a tab page and
                // the selected tab of its sheet, the sheet also picks the menu up through
                // AddMenuFrom; unselected pages are not merged here.
                CaptionPanel.MainMenu = value;

                if (CaptionPanel.MainMenu != null)
                {
                    CaptionPanel.MainMenu.ParentID = ID;
                }

                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                    if (tabSheet != null)
                    {
                        if (tabSheet.SelectedTab == this)
                        {
                            tabSheet.AddMenuFrom(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the ribbon main menu.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FlexRibbonMenu MainRibbonMenu
        {
            get
            {
                if (CaptionPanel == null)
                {
                    return null;
                }

                return CaptionPanel.MainRibbonMenu;
            }

            set
            {
                if (CaptionPanel == null)
                {
                    return;
                }

                // This follows the same path as MainMenu, for the ribbon menu and
                // AddRibbonMenuFrom.
                CaptionPanel.MainRibbonMenu = value;

                if (CaptionPanel.MainRibbonMenu != null)
                {
                    CaptionPanel.MainRibbonMenu.ParentID = ID;
                }

                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                    if (tabSheet != null)
                    {
                        if (tabSheet.SelectedTab == this)
                        {
                            tabSheet.AddRibbonMenuFrom(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets ribbon menu tabs.
        /// </summary>
        /// <param name="lsRibbonMenuTabs">List of ribbon menu tabs.</param>
        internal void GetRibbonMenuTabs(List<FlexToolBarBaseButton> lsRibbonMenuTabs)
        {
            // Appends the ribbon's tabs in order. Nothing is added when there is no ribbon menu.
            if (this.MainRibbonMenu == null)
            {
                return;
            }

            foreach (FlexToolBarBaseButton tab in this.MainRibbonMenu.Items)
            {
                lsRibbonMenuTabs.Add(tab);
            }
        }

        /// <summary>
        /// Gets or sets the geometry.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected Geometry Geometry
        {
            get
            {
                // Holds the outline last chosen by UpdateClipRegion: the rounded or square panel
                // shape, or the auto-hide veil.
                return m_Geometry;
            }

            set
            {
                m_Geometry = value;
            }
        }

        protected bool IsChild(DependencyObject obj)
        {
            // Null is never a child. Besides the panel's own visual descendants, an element counts
            // when it is inside an attached main menu or ribbon that is not in a container
            // previewer, or inside any of the four side panels.
            if (obj == null)
            {
                return false;
            }

            if (IsAncestorOf(obj))
            {
                return true;
            }

            if (MainMenu != null && MainMenu.Parent != null && !MainMenu.InsideContainerPreviewer)
            {
                if (MainMenu.IsChild(obj))
                {
                    return true;
                }
            }
            
            if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                if (MainRibbonMenu.IsChild(obj))
                {
                    return true;
                }
            }

            if (CaptionPanel != null)
            {
                if (CaptionPanel.IsChild(obj)) { return true; }
            }

            if (LeftPanel != null)
            {
                if (LeftPanel.IsChild(obj)) { return true; }
            }

            if (RightPanel != null)
            {
                if (RightPanel.IsChild(obj)) { return true; }
            }

            if (BottomPanel != null)
            {
                if (BottomPanel.IsChild(obj)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// A CLR wrapper over ContentProperty; the value lives in the dependency property store, so
        /// it takes part in binding.
        /// </summary>
        [Bindable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public UIElement Content
        {
            get
            {
                return (UIElement)GetValue(ContentProperty);
            }

            set
            {
                SetValue(ContentProperty, value);
            }
        }
        #endregion
    }
}
