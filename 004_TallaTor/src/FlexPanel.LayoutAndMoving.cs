/*
 * Lays out and drags a docking panel built from a frame border, a caption strip, left, right and
 * bottom side panels, a client-area border, a shader panel and one hosted content element.
 * OnInitialized adds these parts as children and hooks the caption's close and pin buttons.
 * MeasureOverride calls MeasureContents, which gives each part an explicit Width, Height and Clip
 * derived from the panel's own Width and Height and stores the client size in m_dClientWidth and
 * m_dClientHeight. ArrangeOverride then calls ArrangeContents, which places the parts from those
 * stored sizes, so measuring must happen before arranging. The public Arrange keeps floating
 * panels inside the MDI client area, and MovingPanel sends mouse drags to MovingUnDockablePanel or
 * MovingDockablePanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace TallaTor {
    public partial class FlexPanel : Panel {
        /// <summary>
        /// Frame borders take their thickness from BorderThickness and ClientBorderThickness, and
        /// each part is added only when not already present, so running this again does not add a
        /// child twice.
        /// </summary>
        protected override void OnInitialized (EventArgs e) {
            m_Border.Background = Brushes.Transparent;
            m_Border.BorderThickness = new Thickness (BorderThickness);
            m_ClientAreaBorder.Background = Brushes.Transparent;
            m_ClientAreaBorder.BorderThickness = new Thickness (ClientBorderThickness);
            // Only a regular panel gets a default Grid as content; other styles may stay
            // without content, and the measure and arrange passes then stop after laying out the
            // frame.
            if (Content == null && PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR) {
                Content = new Grid ();
            }
            if (Content != null && !Children.Contains (Content)) {
                Children.Add (Content);
            }
            // An element can belong to only one parent, so the frame parts are added only while
            // they have none.
            if (m_Border.Parent == null) {
                Children.Add (m_Border);
            }
            if (m_ClientAreaBorder.Parent == null) {
                Children.Add (m_ClientAreaBorder);
            }
            if (m_CaptionPanel.Parent == null) {
                Children.Add (m_CaptionPanel);
            }

            // The caption panel may lack a close or pin button, and the lookup then returns null;
            // only the buttons it has get a handler.
            MDICaptionButton btnClose = m_CaptionPanel.GetCaptionButton (CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (btnClose != null) {
                btnClose.ClickEvent += CloseButton_Click;
            }
            MDICaptionButton btnPin = m_CaptionPanel.GetCaptionButton (CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);
            if (btnPin != null) {
                btnPin.ClickEvent += PinButton_Click;
            }
            UpdateBackground ();
            base.OnInitialized (e);
        }
        /// <summary>
        /// Raised by the caption's close button, wired in OnInitialized.
        /// </summary>
        internal void CloseButton_Click (object sender, EventArgs e) {
            Close ();
        }

        /// <summary>
        /// Each pin click flips AutoHide, so two clicks restore the original state.
        /// </summary>
        internal void PinButton_Click ( object sender, EventArgs e) {
            AutoHide = !AutoHide;
        }

        /////////////////////////////////////////////////////////////////////////////////
        /// 测量主要内容控件：标题栏、左右及底部边面板、客户区边框、阴影面板
        /// 以及客户区内容控件
        internal virtual void MeasureContents () {
            // Sizes come from the explicit Width and Height, not from a measure constraint; while
            // either is NaN (Auto) or zero, no part is sized and earlier sizes remain.
            if (double.IsNaN (Width) || double.IsNaN(Height) || Width == 0 || Height == 0) {
                return;
            }
            ///1. 设计当前描画区域的范围
            m_Border.Width = Width;
            m_Border.Height = Height;

            // dWidth is the width inside the frame border on both sides, for example Width 300 and
            // BorderThickness 2 give 296, which the caption and bottom panel span.
            double dBorder = BorderThickness;
            double dWidth = Width - dBorder * 2;
            double dCaptionHeight = m_CaptionPanel.MeasureSize ();
            bool bExistCaption = true;
            // No caption is laid out when it measures zero or less, or when the panel is no taller
            // than its two borders; its old size is then left unchanged and still read below.
            if (dCaptionHeight <= 0 || Height<=dBorder*2) {
                bExistCaption = false;
            }
            if (m_CaptionPanel != null) {
                if (bExistCaption) {
                    // Size and margin are reset only when they differ, so an unchanged caption is
                    // not invalidated on each measure pass.
                    if (m_CaptionPanel.Width != dWidth || m_CaptionPanel.Height != dCaptionHeight) {
                        m_CaptionPanel.InvalidateMeasure ();
                        m_CaptionPanel.Width = dWidth;
                        m_CaptionPanel.Height = dCaptionHeight;
                        m_CaptionPanel.Margin = new System.Windows.Thickness (0);
                    }
                    // A caption taller than the inner height is cut from its top, for example
                    // Height 20, border 2 and caption 24 leave a visible strip 16 high.
                    if (m_CaptionPanel.Height > Height - dBorder * 2) {
                        m_CaptionPanel.Clip = new RectangleGeometry (new Rect (0, 0, dWidth, Height - dBorder * 2));
                    } else {
                        m_CaptionPanel.Clip = null;
                    }
                }
            }
            ////////////////////////////////////////
            double dWidthBottomPanel = Width - dBorder * 2;
            // The bottom panel spans the inner width, and its height is whatever it measures; NaN
            // or negative values skip it and keep its previous size.
            double dHeightBottomPanel = m_BottomPanel.MeasureSize ();
            if (dHeightBottomPanel >= 0 && !double.IsNaN (dHeightBottomPanel) && dWidthBottomPanel >= 0 && !double.IsNaN (dWidthBottomPanel)) {
                m_BottomPanel.InvalidateMeasure ();
                m_BottomPanel.Width = dWidthBottomPanel;
                m_BottomPanel.Height = dHeightBottomPanel;

                m_BottomPanel.Margin = new System.Windows.Thickness (0);
                // When the bottom panel is taller than the inner height, the clip keeps its lower
                // part, because it is arranged against the bottom edge: height 50 and inner height
                // 30 show the strip from 20 to 50.
                if (m_BottomPanel.Height > Height - dBorder * 2) {
                    m_BottomPanel.Clip = new RectangleGeometry (new Rect (0, m_BottomPanel.Height - (Height - dBorder * 2), dWidthBottomPanel, Height - dBorder * 2));
                } else {
                    m_BottomPanel.Clip = null;
                }
            }

            // dTop is the height left between caption and bottom panel, for example Height 300,
            // caption 24, bottom 40 and border 2 give 232; it becomes the left panel's height.
            double dTop = Height - m_CaptionPanel.Height - dHeightBottomPanel - dBorder * 2;
            double dWidthLeftPanel = m_LeftPanel.MeasureSize ();
            if (dWidthLeftPanel>= 0 && !double.IsNaN (dWidthLeftPanel) && dTop >= 0 && !double.IsNaN (dTop)) {
                m_LeftPanel.InvalidateMeasure ();
                m_LeftPanel.Width = dWidthLeftPanel;
                m_LeftPanel.Height = dTop;

                m_LeftPanel.Margin = new System.Windows.Thickness (0);

                // A left panel wider than the inner width keeps its left-hand part, matching its
                // arrangement at the left border.
                if (m_LeftPanel.Width > Width - dBorder * 2) {
                    m_LeftPanel.Clip = new RectangleGeometry (new Rect (0, 0, Width - dBorder * 2, dTop));
                } else {
                    m_LeftPanel.Clip = null;
                }
            }

            // The right panel gets the same height as the left one.
            double dHeightRightPanel = Height - m_CaptionPanel.Height - dHeightBottomPanel - dBorder * 2;
            double dWidthRightPanel = m_RightPanel.MeasureSize ();
            if (dWidthRightPanel >= 0 && !double.IsNaN (dWidthRightPanel) && dHeightRightPanel >= 0 && !double.IsNaN (dHeightRightPanel)) {
                m_RightPanel.InvalidateMeasure ();
                m_RightPanel.Width = dWidthRightPanel;
                m_RightPanel.Height = dHeightRightPanel;
                m_RightPanel.Margin = new System.Windows.Thickness (0);

                // A too-wide right panel keeps its right-hand part, since it is arranged flush
                // with the right border; width 120 and inner width 100 show x from 20 to 120.
                if (m_RightPanel.Width > Width - dBorder * 2) {
                    m_RightPanel.Clip = new RectangleGeometry (new Rect (m_RightPanel.Width - (Width - dBorder * 2), 0, Width - dBorder * 2, dHeightRightPanel));
                } else {
                    m_RightPanel.Clip = null;
                }
            }

            if (m_ClientAreaBorder != null) {
                // The client-area border fills what the side panels, caption and bottom panel
                // leave; Math.Max clamps at zero, so the size test below holds for any non-NaN
                // result.
                double dClientAreaBorderWidth = Math.Max (0, Width - dWidthLeftPanel - dWidthRightPanel - dBorder * 2);
                double dClientAreaBorderHeight = Math.Max (0, Height - dCaptionHeight - dHeightBottomPanel - dBorder * 2);
                if (dClientAreaBorderWidth >= 0 && dClientAreaBorderHeight >= 0) {
                    m_ClientAreaBorder.InvalidateMeasure ();
                    m_ClientAreaBorder.Width = dClientAreaBorderWidth;
                    m_ClientAreaBorder.Height = dClientAreaBorderHeight;
                    m_ClientAreaBorder.Margin = new System.Windows.Thickness (0);
                }
            }

            // The shader panel covers the whole panel, but only while it is attached to a parent.
            if (m_ShaderPanel.Parent != null) {
                m_ShaderPanel.InvalidateMeasure ();
                m_ShaderPanel.Width = Width;
                m_ShaderPanel.Height = Height;
            }


            /////////////////////////////////////////////////////////////////////
            if (Content == null) {
                return;
            }

            // The content sits inside the client-area border, so its thickness is removed on both
            // sides as well: Width 300, left 20, right 0, border 2 and client border 1 give
            // 300-20-0-4-2 = 274. ArrangeContents reuses these two fields.
            m_dClientWidth = Math.Max (0, Width - dWidthLeftPanel - dWidthRightPanel - dBorder * 2 - ClientBorderThickness * 2);
            m_dClientHeight = Math.Max (0, Height - dCaptionHeight - dHeightBottomPanel - dBorder * 2 - ClientBorderThickness * 2);
            // Only content whose parent is this panel is sized; the cast to FrameworkElement runs
            // before the type check below.
            if (m_dClientWidth >= 0 && m_dClientHeight>=0 && ((FrameworkElement)Content).Parent == this) {
                Size size                         = new Size (m_dClientWidth, m_dClientHeight);
                // The clip rectangle starts at the content's own origin, so anything it draws
                // beyond the client size is cut off.
                RectangleGeometry rectClip        = new RectangleGeometry (new Rect (new Point (0, 0), size));
                // A FrameworkElement gets explicit Width and Height so its own layout uses them;
                // any other UIElement is measured directly with the client size.
                if (Content is FrameworkElement) {
                    FrameworkElement element      = Content as FrameworkElement;
                    element.InvalidateMeasure ();
                    element.Width                 = m_dClientWidth;
                    element.Height                = m_dClientHeight;
                    element.Margin                = new System.Windows.Thickness (0);
                    element.ClipToBounds          = true;
                    element.Clip                  = rectClip;
                } else {
                    Content.InvalidateMeasure ();
                    Content.Measure (size);
                    Content.ClipToBounds          = true;
                    Content.Clip                  = rectClip;
                }
            }
        }

        /// <summary>
        /// Places each part from the sizes set by MeasureContents; a part is arranged only when it
        /// has a parent and its stored size is not NaN, so parts that were never measured are
        /// skipped.
        /// </summary>
        internal virtual void ArrangeContents () {
            if (double.IsNaN (Width) || double.IsNaN (Height) || Width == 0 || Height == 0) {
                return;
            }
            ///1. 设计当前描画区域的范围
            if (m_Border.Parent != null) {
                m_Border.Arrange (new Rect (0, 0, Width, Height));
            }

            // The caption height defaults to the system caption height and is replaced by the
            // caption panel's real height once that panel is arranged; the client area and content
            // use this value for their top.
            double dCaptionHeight = SystemInformation.CaptionHeight;
            double dBorder = BorderThickness;
            if(m_BottomPanel.Parent != null && !double.IsNaN (m_BottomPanel.Width) && !double.IsNaN (m_BottomPanel.Height)) {
                // The bottom panel is placed flush with the lower inner border: Height 300, bottom
                // 40 and border 2 give a top of 258.
                m_BottomPanel.Arrange (new Rect (dBorder, Height - m_BottomPanel.Height - dBorder, m_BottomPanel.Width, m_BottomPanel.Height));
            }

            if (m_CaptionPanel != null && m_CaptionPanel.Parent!=null && !double.IsNaN(m_CaptionPanel.Width) && !double.IsNaN(m_CaptionPanel.Height)) {
                m_CaptionPanel.Arrange (new Rect (dBorder, dBorder, m_CaptionPanel.Width, m_CaptionPanel.Height));
                dCaptionHeight = m_CaptionPanel.Height;
            }
            double dLeftPanelWidth = 0;
           if(m_LeftPanel.Parent != null && !double.IsNaN (m_LeftPanel.Width) && !double.IsNaN (m_LeftPanel.Height)) {
                // Side panels start right below the caption, read from the caption panel's own
                // height rather than the local value.
                m_LeftPanel.Arrange (new Rect (dBorder, m_CaptionPanel.Height + dBorder, m_LeftPanel.Width, m_LeftPanel.Height));
                dLeftPanelWidth = m_LeftPanel.Width;
            }

            if (m_RightPanel.Parent != null && !double.IsNaN (m_RightPanel.Width) && !double.IsNaN (m_RightPanel.Height)) {
                // The right panel's left edge is Width minus its width minus the border, for
                // example 300 - 60 - 2 = 238.
                m_RightPanel.Arrange (new Rect (Width - m_RightPanel.Width- dBorder, m_CaptionPanel.Height + dBorder, m_RightPanel.Width, m_RightPanel.Height));
            }

            if (m_ClientAreaBorder.Parent != null ) {
                // The client-area border starts right of the left panel and below the caption:
                // border 2, left panel 20 and caption 24 give (22, 26).
                Rect rect = new Rect (dBorder + dLeftPanelWidth, dCaptionHeight + dBorder, m_ClientAreaBorder.Width, m_ClientAreaBorder.Height);
                if (!rect.IsEmpty) {
                    m_ClientAreaBorder.Arrange (rect);
                   
                }
            }

            // The shader panel is placed at the panel's origin with the size MeasureContents gave
            // it.
            if (m_ShaderPanel.Parent != null) {
                m_ShaderPanel.Arrange (new Rect (0, 0, m_ShaderPanel.Width, m_ShaderPanel.Height));
            }
            if (Content == null) {
                return;
            }

            // Content is shifted one client-border thickness further into the client-area border:
            // with border 2, left 20, caption 24 and client border 1 it lands at (23, 27) with the
            // size stored by MeasureContents.
            if (m_dClientWidth >= 0 && m_dClientHeight >= 0 && ((FrameworkElement)Content).Parent == this) {
                Rect rect                         = new Rect (ClientBorderThickness + dBorder + dLeftPanelWidth, dCaptionHeight+dBorder+ClientBorderThickness,m_dClientWidth,m_dClientHeight);
                Content.Arrange (rect);
            }

        }

        /// <summary>
        /// Stores the requested rectangle in m_rectBounds before any check, then returns at once if
        /// any coordinate is NaN. Without a parent, in design mode, or before the MDI parent's
        /// first layout, the rectangle is used unchanged.
        /// </summary>
        public void Arrange (Rect finalRect) {
            m_rectBounds = finalRect;
            if (double.IsNaN (finalRect.Width) || double.IsNaN(finalRect.Height) || double.IsNaN(finalRect.X) || double.IsNaN(finalRect.Y))
            {
                return;
            }
            if (Parent == null || DesignMode) {
                base.Arrange (finalRect);
                return;
            }
            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone) {
                base.Arrange (finalRect);
                return;
            }

            /////////////////////////////////////////////////////////////////////////
            /// 首先确保finalRect只能在客户区内
            m_bSizeChanged = false;
            Point ptTopLeft = finalRect.TopLeft;
            // A floating panel keeps a visible strip: if its right edge is at 24 or less it moves
            // so the right edge sits at 24; if its left edge is at client width minus 24 or more
            // it moves back to that line. With width 200 and X -190, the right edge 10 becomes 24
            // and X becomes -176. Y is clamped between 0 and client height minus 24.
            if (!IsDocked ()) {
                Size size = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                if (ptTopLeft.X + finalRect.Width <= 24) {
                    ptTopLeft.X = 24 - finalRect.Width;
                }
              if(ptTopLeft.X >= size.Width - 24) {
                    ptTopLeft.X = size.Width - 24;
                }
              if (ptTopLeft.Y <= 0) {
                    ptTopLeft.Y = 0;
                }
              if(ptTopLeft.Y >= size.Height - 24) {
                    ptTopLeft.Y = size.Height - 24;
                }
            }
            Rect rect = new Rect (ptTopLeft, finalRect.Size);
            base.Arrange (rect);

            // Clip region and dividers are refreshed only on this clamped path, not on the
            // early-return paths above.
            UpdateClipRegion ();
            UpdateDividers ();
        }

        /// <summary>
        /// Flags this panel through TallaTorUtil.SetPassInitialMeasure, arranges the parts, then
        /// restacks them; the full arrangeSize is returned whatever the parts use.
        /// </summary>
        protected override Size ArrangeOverride (Size arrangeSize) {
            TallaTorUtil.SetPassInitialMeasure (this, true);
            ArrangeContents ();
            ReorderZIndex ();
            return arrangeSize;
        }

        /// <summary>
        /// Stacking runs bottom to top: shader 0, frame border 1, client-area border 2, then every
        /// other child in Children order, and the caption last so it draws above the rest. With
        /// children Content, border, client border and caption, Content gets 3 and the caption 4.
        /// </summary>
        private void ReorderZIndex () {
            int i = 0;
            int iZIndex = 0;
            Panel.SetZIndex (m_ShaderPanel, iZIndex++);
            Panel.SetZIndex (m_Border, iZIndex++);
            Panel.SetZIndex (m_ClientAreaBorder, iZIndex++);
            for (i = 0; i < Children.Count; i++) {
                UIElement uiElem = Children [i];
                if (uiElem != null && uiElem != m_Border && uiElem != m_ShaderPanel && uiElem != m_ClientAreaBorder && uiElem != CaptionPanel) {
                    Panel.SetZIndex (uiElem, iZIndex);
                    ++iZIndex;
                }
            }
            for (i = 0; i < Children.Count; i++) {
                UIElement uiElem = Children [i];
                if (uiElem != null && uiElem == CaptionPanel) {
                    Panel.SetZIndex (uiElem, iZIndex);
                    ++iZIndex;
                }
            }
        }
        /// <summary>
        /// In design mode an infinite or NaN constraint skips MeasureContents; otherwise the parts
        /// are resized from Width and Height on each measure pass before the base call.
        /// </summary>
        protected override Size MeasureOverride (Size constraint) {
            if (DesignMode) {                
                if (double.IsInfinity (constraint.Width) || double.IsInfinity (constraint.Height) ||
                        double.IsNaN (constraint.Width) || double.IsNaN (constraint.Height)) {
                    return base.MeasureOverride (constraint);
                }
            }
            
            MeasureContents ();
             return base.MeasureOverride (constraint);
        }

        /// <summary>
        /// A drag is ignored without a parent or when the mouse is outside the MDI area, which in
        /// FullView is the frame's bounds excluding margins. Otherwise button animations stop, the
        /// mouse is captured so moves keep arriving outside the panel, focus and a SizeAll cursor
        /// are set, the panel becomes the forced active control, and AllowDocked chooses the move
        /// routine.
        /// </summary>
        protected virtual void MovingPanel (MouseEventArgs e) {
            if (Parent == null) {
                return;
            }
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            Rect rectMDIArea = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            if (TallaTorDockingManager.Settings.FullView) {
                rectMDIArea = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }

            if (!rectMDIArea.Contains (ptMouse)) {
                return;
            }
            StopAllButtonAnimation ();

            // Capture is taken once per drag; later moves find it already held.
            if (!IsMouseCaptured) {
                CaptureMouse ();
            }
            TallaTorUtil.SetFocus (this);
            Cursor = System.Windows.Input.Cursors.SizeAll;

            TallaTorDockingManager.ForcedActiveControl = this;
            if (AllowDocked) {
                MovingDockablePanel  (  );
            } else {
                MovingUnDockablePanel  ();
            }
        }
        /////////////////////////////////////////////////////////////////////////
        /// 移动一个非Dockable的panel
        internal void MovingUnDockablePanel () {
            // The new top-left is the panel's position at button-down plus the mouse's travel
            // since then plus XOffset and YOffset: panel (100,50), cursor at down (120,60), cursor
            // now (150,90) and zero offsets give (130,80). Only Y is clamped, between the area's
            // top and 18 above its bottom; size is truncated to whole units.
            Point pt = LocationAtMDIFrame;
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            int iWidth = (int)Width;
            int iHeight = (int)Height;
            pt.X = LeftButtonDownPanelPosAtMDIFrame.X + (ptMouse.X - LeftButtonDownCursorPosAtMDIFrame.X) + XOffset;
            pt.Y = LeftButtonDownPanelPosAtMDIFrame.Y + (ptMouse.Y - LeftButtonDownCursorPosAtMDIFrame.Y) + YOffset;
            Rect rectMDIArea = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            if (TallaTorDockingManager.Settings.FullView) {
                rectMDIArea = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }
            pt.Y = Math.Max (rectMDIArea.Top, pt.Y);
            pt.Y = Math.Min (rectMDIArea.Bottom - 18, pt.Y);
             SetBoundsAtMDIFrameCoord (new Rect (pt.X, pt.Y, iWidth, iHeight));
            TallaTorDockingManager.MovingControl = true;
        }

        /// <summary>
        /// Nothing moves while the animation panel is attached to a parent. The first call after
        /// button-down detaches the panel from its docking place; later calls only show and
        /// hit-test the docking symbols. Both then move the panel and check for tab-sheet
        /// insertion.
        /// </summary>
        internal void MovingDockablePanel () {
            if (m_AnimatePanel != null && m_AnimatePanel.Parent != null) {
                return;
            }
            InsertIntoSheet                             = false;
            DuringMoving                                = true;
            FrameworkElement parent                     = Parent as FrameworkElement;
            Point pt                                    = LocationAtMDIFrame;
            Point ptMouse                               = TallaTorUtil.GetMousePosAtMDIFrame();
            double dWidth                               = Width;
            double dHeight                              = Height;
            bool bSetupFlexDock                         = false;


            // The historical order is copied before this panel's ID is removed from it below, so
            // GetAllIDsRightAfter still sees where the panel stood.
            long[] dularrPanelInHistoricalOrder         = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs.ToArray ();
            if(!m_bDoneFirstPanelMove) {
                if (IsDocked ()) {
                    AdjustStartOffset ();
                }
                //////////////////////////////////////////////////////
                long ultoBeRemovedPanelID = ID;
                // If the panel's parent tab sheet ID no longer resolves to a panel, that sheet ID
                // is removed from the order instead of the panel's own ID.
                if (ParentTabSheetID != -1) {
                    FlexPanel panelSheet = TallaTorDockingManager.GetPanelByID (ParentTabSheetID);
                    if (panelSheet == null) {
                        ultoBeRemovedPanelID = ParentTabSheetID;
                    }
                }
                TallaTorDockingManager.MDIParent.Settings.RemovePanelIDFromOrderList (ultoBeRemovedPanelID);
                TallaTorUtil.BringToFront (this);
                m_bDoneFirstPanelMove = true;

                bool bPageOfVirtualSheet = false;
                List<FlexPanel> lsOtherPanels = null;
                // For a page of a virtual sheet in FullView, every other page that is not
                // auto-hidden is gathered, its start state saved and its end bounds computed
                // before the page is dragged out.
                if(PageOfVirtualSheet) {
                    bPageOfVirtualSheet = true;
                    if (TallaTorDockingManager.Settings.FullView) {
                        lsOtherPanels = new List<FlexPanel> ();
                        VirtualPanelSheet vSheet = TallaTorDockingManager.GetParentVirtualPanelSheet (this);
                        if (vSheet != null) {
                            int iPagesCount = vSheet.PagesCount;
                            for (int i = 0; i < iPagesCount; ++i) {
                                FlexPanel uPage = vSheet.GetPage (i);
                                if (uPage != this && !uPage.AutoHide) {
                                    lsOtherPanels.Add (uPage);
                                    uPage.SaveStartVirtualPageInfo ();
                                    uPage.EndVirtualPageBoundsAtMDIFrame= vSheet.GetChildPanelBoundsAtMDIFrame (uPage, this, this);
                                }
                            }
                        }
                    }
                    DragOutFromVirtualPanel ();
                }

                TallaTorDockingManager.CreateDockingSiteSymbolAnimationTimer  ();
                // The old docking side is recorded here because FlexDock is reset to NONE just
                // below, and later steps read the recorded side.
                TallaTorDockingManager.MovingCtrlDockingAlign = FlexDock;
                /// if this is a docked panel, it should become floating
                if (IsDocked ()) {
                    // Only in FullView and when not dragging out of a sheet are the remaining
                    // docked panels shifted to close the gap.
                    FlexDock                                = FLEX_DOCKING_ALIGN.NONE;
                    bSetupFlexDock = true;
                    if(TallaTorDockingManager.Settings.FullView && !DraggingOutSheet) {
                        UpdateParentFloatingPanel (parent);
                        bool bAllPanelsOfAlign = false;
                        bool bShiftAll = false;
                        // A virtual-sheet page shifts its sibling pages and moves all panels of
                        // its side only when it has none; any other panel moves all panels after
                        // it on its side. Both branches set bShiftAll to true.
                        if (bPageOfVirtualSheet) {
                            m_lsRelatedPanels.Clear ();
                            m_lsRelatedPanels.AddRange (lsOtherPanels);
                            bShiftAll = true;
                            bAllPanelsOfAlign = m_lsRelatedPanels.Count == 0;
                        } else {
                            bShiftAll = true;
                            bAllPanelsOfAlign = true;
                        }
                        List<long> lsAllIDsOrientedAlign = TallaTorUtil.GetAllIDsRightAfter (ID, TallaTorDockingManager.MovingCtrlDockingAlign, dularrPanelInHistoricalOrder);
                        // The animation and shift run only when there are panels after this one on
                        // its side or related pages to move.
                        if ((lsAllIDsOrientedAlign != null && lsAllIDsOrientedAlign.Count > 0) || m_lsRelatedPanels.Count > 0) {
                            if (bShiftAll) {
                                m_AnimatePanel.Animated (bAllPanelsOfAlign? lsAllIDsOrientedAlign:null, null, Rect.Empty, Rect.Empty,false);
                                m_AnimatePanel.FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;
                            }
                            if (bAllPanelsOfAlign) {
                                Rect rect = BoundsAtMDIFrame;
                                double dEffectedLength = double.NaN;
                                // Neighbours move by the panel's width when it was docked left or
                                // right and by its height otherwise; a left-docked panel 250 wide
                                // shifts them by 250.
                                switch (TallaTorDockingManager.MovingCtrlDockingAlign) {
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        dEffectedLength = rect.Width;
                                        break;
                                    default:
                                        dEffectedLength = rect.Height;
                                        break;
                                }
                                TallaTorDockingManager.TranslatePanels (lsAllIDsOrientedAlign, dEffectedLength, false);
                            }
                        }
                    }

                }
                /// remove and re-add order. after this, this panel will be the first panel to be layout
                TallaTorDockingManager.RemovePanel (this, true);
                // Removing and re-adding puts this panel first in layout order, and its size then
                // switches to the undocked width and height.
                TallaTorDockingManager.AddPanel (this, true);

                dWidth                                  = UndockedWidth;
                dHeight                                 = UndockedHeight;
                
            } else {
                // On later moves the docking symbols are laid out and hit-tested at the current
                // mouse position.
                TallaTorDockingManager.LayoutAndShowDockingSymbolControls (this);
                TallaTorDockingManager.HitTestDockingControl (ptMouse);
            }

            // Same position rule as MovingUnDockablePanel, including the clamp of Y between the
            // area's top and 18 above its bottom.
            pt.X                                        = LeftButtonDownPanelPosAtMDIFrame.X + (ptMouse.X - LeftButtonDownCursorPosAtMDIFrame.X)+XOffset;
            pt.Y                                        = LeftButtonDownPanelPosAtMDIFrame.Y + (ptMouse.Y - LeftButtonDownCursorPosAtMDIFrame.Y) + YOffset;
            Rect rectMDIArea                            = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
           if(TallaTorDockingManager.Settings.FullView) {
                rectMDIArea                             = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }
            pt.Y                                        = Math.Max (rectMDIArea.Top, pt.Y);
            pt.Y                                        = Math.Min (rectMDIArea.Bottom-18 , pt.Y); 
            SetBoundsAtMDIFrameCoord                    (new Rect (pt.X, pt.Y, dWidth, dHeight));
            TallaTorDockingManager.MovingControl       = true;
            // DraggingOutSheet is consumed once and cleared after the first move.
            DraggingOutSheet                            = false;
            // The other panels are laid out again for the old docking side only on the move that
            // undocked this panel.
            if (bSetupFlexDock) {
                TallaTorDockingManager.LayoutAllPanels (TallaTorDockingManager.MovingCtrlDockingAlign);
            }

            // Tab insertion is only tried when no docking symbol is hit, and only for regular
            // panels over a tab sheet. Half opacity signals a pending insert; a hit symbol resets
            // opacity and clears the target tab.
            if (TallaTorDockingManager.DockingID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN) {
                FlexPanel uHitPanel = TallaTorDockingManager.MDIParent.GetHitPanel ();
                if (uHitPanel != null && uHitPanel is FlexPanelTabSheet && PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR) {
                    FlexPanelTabSheet hitSheet = uHitPanel as FlexPanelTabSheet;
                    
                    if (TryInsertIntoSheet (hitSheet)) {
                        Opacity                    = 0.5;
                        InsertIntoSheet            = true;
                    }else {
                        Opacity                    = 1;
                    }
                }
            } else {
                Opacity                            = 1;
                TallaTorDockingManager.HitPanelTab         = null;
            }

        }

        /// <summary>
        /// The sheet reports the tab index at the insertion point, -1 when there is none. On a hit,
        /// the tab of the page at that index becomes HitPanelTab and true is returned; otherwise
        /// HitPanelTab is cleared.
        /// </summary>
        protected bool TryInsertIntoSheet  ( FlexPanelTabSheet hitSheet ) {     
            int index = hitSheet.HitTestInsertedTabIndex ();
            if(index != -1) {
                FlexPanel page          = hitSheet.GetPage (index);
                TallaTorDockingManager.HitPanelTab     = page.Tab;
                return true;
            }
            TallaTorDockingManager.HitPanelTab         = null;
            return false;
        }
    }
}
