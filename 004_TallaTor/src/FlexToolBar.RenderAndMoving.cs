/*
 * Draws a dockable toolbar panel and drives its drag-and-dock behaviour. RenderBackground paints
 * the body with the caption strip on the edge opposite the docked side, then adds the grip dots,
 * the title and a design-time add-item box. Refresh, UpdateClipRegion and StopAllButtonAnimation
 * keep layout, clipping and child animations in step with the toolbar's state. During a drag,
 * MovingToolBar detaches the toolbar into the MDI frame on its first call, asks TryDockToSide
 * which edge and container the cursor targets, then places the toolbar and animates the
 * m_VirtualShape preview of where it would land.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace TallaTor
{
    public partial class FlexToolBar:Panel
    {
        /// <summary>
        /// Paints the background, leaving a caption strip uncovered when ShowTitle is set, then
        /// draws grip, title and design-mode box in that order so each lands on top of the
        /// background.
        /// </summary>
        internal void RenderBackground(DrawingContext dc)
        {
            // A zero-sized toolbar has nothing to paint, so all of the drawing, including grip and
            // title, is skipped.
            if (Width == 0 || Height == 0) return;
            if (ShowTitle)
            {
                // The caption strip sits on the edge away from the docked side, and the background
                // rectangle is shrunk by its thickness on that edge.
                double caption_height = ShowTitle ? CaculateCaptionHeight() : 0;
                Rect rect = Rect.Empty;
                switch (FlexDock)
                {
                    // Docked left: the background starts at x = 0 and stops caption_height short
                    // of the right edge, so the strip is on the right.
                    case FLEX_DOCKING_ALIGN.LEFT://Left
                        rect = new Rect(0, 0, Width - caption_height, Height);
                        break;
                    // Docked right: the background is shifted right by caption_height, so the
                    // strip is on the left.
                    case FLEX_DOCKING_ALIGN.RIGHT://Right
                        rect = new Rect(caption_height, 0, Width - caption_height, Height);
                        break;
                    // Docked top: the background is shortened from below, so the strip is at the
                    // bottom, which is where DrawTitle places the text for TOP.
                    case FLEX_DOCKING_ALIGN.TOP://Top
                        rect = new Rect(0, 0, Width, Height - caption_height);
                        break;
                    // Docked bottom: the background is pushed down, so the strip is at the top.
                    case FLEX_DOCKING_ALIGN.BOTTOM://Bottom:
                        rect = new Rect(0, caption_height, Width, Height - caption_height);
                        break;
                    // Any other dock value, floating included, lays out like BOTTOM, with the
                    // caption strip along the top.
                    default:
                        rect = new Rect(0, caption_height, Width, Height - caption_height);
                        break;
                }
                dc.DrawRectangle(m_backgroundGradientBrush, null, rect);
            }
            else
            {
                // Without a title the background fills the full Width by Height.
                Rect rect = new Rect(0, 0, Width, Height);
                dc.DrawRectangle(m_backgroundGradientBrush, null, rect);
            }

            DrawGripArea(dc);
            DrawTitle(dc);
            DrawAddItemButtonAreaDuringDesignMode(dc);
        }
        /// <summary>
        /// Only in design mode, outlines a column one default button wide at the right edge, below
        /// the caption, as the area for adding items.
        /// </summary>
        void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
        {
            if (!DesignMode) return;
            Pen pen = new Pen(new SolidColorBrush(Colors.LightGray), 4);
            // Example: Width 200, default button width 24, caption 18 and Height 40 give a box
            // from x 176, y 18, sized 24 by 22.
            Rect addItemRect = new Rect(Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, CaculateCaptionHeight(), SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, Height - CaculateCaptionHeight());
            drawingContext.DrawRectangle(SystemColors.MenuBrush, pen, addItemRect);
        }
        /// <summary>
        /// Fills the caption area, grey when unfocused and a gold gradient when focused, then
        /// writes Text centred in the title area, turned 90 degrees for side docking.
        /// </summary>
        protected void DrawTitle(DrawingContext dc)
        {
            bool designModel = DesignMode;
            // A docked toolbar with its title hidden has no caption to draw, unless in design
            // mode, where the caption is always drawn.
            if (!designModel && IsDocked() && !ShowTitle) return;
            Rect caption_rect = GetCaptionArea();
            // An empty caption rectangle ends drawing before any brush or text is made.
            if (caption_rect.IsEmpty) return;
            bool focused = IsFocused;
            if (!focused)
            {
                SolidColorBrush _Brush = new SolidColorBrush(Colors.DarkGray);
                dc.DrawRectangle(_Brush, null, caption_rect);//单色//文字背景
            }
            else
            {
                Color StartCaptionColor = Colors.Gold;
                Color EndCaptionColor = Colors.Goldenrod;
                Color MiddleCaptionColor = Colors.LightGoldenrodYellow;
                LinearGradientBrush _CaptionBrush = new LinearGradientBrush();
                // For left or right docking the gradient runs across the width, otherwise down the
                // height, so the colours run across the strip's thickness.
                if (FlexDock == FLEX_DOCKING_ALIGN.LEFT || FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                {
                    _CaptionBrush.StartPoint = new Point(0, 0.5);
                    _CaptionBrush.EndPoint = new Point(1, 0.5);
                }
                else
                {
                    _CaptionBrush.StartPoint = new Point(0.5, 0);
                    _CaptionBrush.EndPoint = new Point(0.5, 1);
                }
                _CaptionBrush.GradientStops.Add(new GradientStop(StartCaptionColor, 0.0));
                _CaptionBrush.GradientStops.Add(new GradientStop(MiddleCaptionColor, 0.5));
                _CaptionBrush.GradientStops.Add(new GradientStop(EndCaptionColor, 1.0));
                dc.DrawRectangle(_CaptionBrush, null, caption_rect);//文字背景
            }



            // The text uses a fixed en-us culture and left-to-right flow, whatever the current UI
            // culture is.
            Typeface typeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            FormattedText formattedText
                = new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, FontSize, FontBrush);
            formattedText.TextAlignment = TextAlignment.Left;
            formattedText.Trimming = TextTrimming.WordEllipsis;
            formattedText.MaxLineCount = 1;

            // The title area can differ from the caption area, and if it is empty the caption fill
            // stays but no text is drawn.
            Rect text_area = GetTitleArea();
            if (text_area.IsEmpty) return;

            double angle = 0;
            double x = 0;
            double y = 0;


            // In design mode the text is always horizontal, centred across the title area and one
            // pixel from the top, whatever the dock side.
            if (designModel)
            {
                x = (text_area.Right + text_area.Left) / 2 - formattedText.Width / 2;
                y = 1;


            }
            else
            {
                switch (FlexDock)
                {
                    // RotateTransform turns 90 degrees clockwise about (x, y), so the text runs
                    // downwards and its height extends to the left of x. Adding half the height to
                    // x and taking half the width from y centres it. Example: title area x 0–20, y
                    // 0–100, text 60 wide and 14 high gives x 17, y 19, so the text covers x 3–17
                    // and y 19–79.
                    case FLEX_DOCKING_ALIGN.LEFT://Left
                        angle = 90;
                        x = (text_area.Right + text_area.Left) / 2 + formattedText.Height / 2;
                        y = (text_area.Top + text_area.Bottom) / 2 - formattedText.Width / 2 - 1;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT://Right
                        angle = 90;
                        x = (text_area.Right + text_area.Left) / 2 + formattedText.Height / 2;
                        y = (text_area.Top + text_area.Bottom) / 2 - formattedText.Width / 2 - 1;
                        break;
                    // Docked top: the text sits at the bottom of the whole toolbar, two pixels
                    // above its lower edge, matching the caption strip placed there by
                    // RenderBackground.
                    case FLEX_DOCKING_ALIGN.TOP://Top
                        x = (text_area.Right + text_area.Left) / 2 - formattedText.Width / 2;
                        y = Height - formattedText.Height - 1 - 1;
                        break;
                    // Bottom and floating: the text sits two pixels below the top edge, where the
                    // caption strip is.
                    default://Bottom:
                        x = (text_area.Right + text_area.Left) / 2 - formattedText.Width / 2;
                        y = 2;
                        break;
                }
            }
            // The rotation is pushed even when the angle is 0, so the one Pop below always matches
            // it.
            dc.PushTransform(new RotateTransform(angle, x, y));
            dc.DrawText(formattedText, new Point(x, y));
            dc.Pop();
        }

        /// <summary>
        /// Draws a row of black dots of radius 1 spaced 4 apart, starting at 7, along the grip
        /// strip.
        /// </summary>
        protected void DrawGripArea(DrawingContext dc)
        {
            // A grip size of 0 means no grip, so nothing is drawn. grip_height is an int, so
            // grip_height / 2 drops the half: for 9 the dots are centred at 4.
            int grip_height = GetGripSize();
            if (grip_height == 0) return;
            double large_rect_size = 1;
            double y;
            // Side-docked toolbars get the dots running across the Width at the grip's mid-height;
            // others get them running down the Height at the grip's mid-width. Example: Width 20
            // gives dots at 7, 11 and 15, and stops at 19 because 19 + 4 is not below 20.
            if (FlexDock == FLEX_DOCKING_ALIGN.LEFT || FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
            {
                y = 6 + large_rect_size;
                for (; y + 4 < Width; )
                {
                    dc.DrawEllipse(Brushes.Black, null,
                       new Point(y, grip_height / 2),
                       large_rect_size, large_rect_size);
                    y += 4 * large_rect_size;
                }
            }
            else
            {
                // Same dot loop as above, with x running down the Height.
                double x = 6 + large_rect_size;
                for (; x + 4 < Height; )
                {
                    dc.DrawEllipse(Brushes.Black, null,
                        new Point(grip_height / 2, x),
                        large_rect_size, large_rect_size);
                    x += 4 * large_rect_size;
                }
            }
        }

        /// <summary>
        /// Re-lays the toolbar to its Bounds, keeping auto sizing if it was set. In design mode it
        /// only invalidates the visual.
        /// </summary>
        internal void Refresh()
        {
            if (DesignMode) { this.InvalidateVisual(); return; }
            // No layout while closing, animating, translating or while the MDI parent is closing,
            // so a moving or closing toolbar is not snapped back to stale Bounds.
            if (Closing || IsAnimating || IsTranslating) return;
            if ((!DesignMode) && TallaTorDockingManager.MDIParent.MDIClosing) return;
            // If the direct parent is itself detached from a tree there is nothing to lay out
            // against.
            if (this.Parent is FrameworkElement)
            {
                FrameworkElement _ParentElement = this.Parent as FrameworkElement;
                if (_ParentElement.Parent == null) return;
            }


            Rect bounds = this.Bounds;
            if (bounds.IsEmpty) return;


            // Records whether width and height were NaN (auto) before explicit values are forced
            // for Arrange.
            bool is_width_nan = double.IsNaN(base.Width);
            bool is_height_nan = double.IsNaN(base.Height);

            // Width and Height are set from the bounds so Arrange works with that exact size.
            // Example: bounds 120 by 28 set Width 120 and Height 28 before Arrange.
            this.InvalidateMeasure();
            Width = bounds.Width;
            Height = bounds.Height;
            Arrange(bounds);

            // Auto sizing is restored after Arrange, so the explicit size does not stay stuck
            // after this layout pass.
            if (is_width_nan) base.Width = System.Double.NaN;
            if (is_height_nan) base.Height = System.Double.NaN;
        }
        /// <summary>
        /// Sets Clip, VisualClip and ClipToBounds together from the toolbar's state, so the three
        /// always agree.
        /// </summary>
        internal void UpdateClipRegion()
        {
            // Design mode removes all clipping, so the whole toolbar and its add-item box stay
            // visible.
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
                return;
            }

            // While the animated copy is animating the clip is left as it is, and the shader panel
            // is not updated either.
            if (m_AnimateToolBar is AnimatedToolBar && m_AnimateToolBar.IsAnimating) return;
            UpdateShaderPanel();
            // A docked toolbar without a title gets a rounded clip of corner radius 5: the visible
            // area if there is one, else the full size.
            if (this.IsDocked() && (!ShowTitle))
            {
                this.ClipToBounds = true;
                RectangleGeometry clip_geometry1 = new RectangleGeometry(new Rect(new Size(Width, Height)), 5, 5);
                Rect bounds = this.VisibleArea;
                if (bounds.IsEmpty)
                {
                    Clip = clip_geometry1;
                    this.VisualClip = clip_geometry1;
                }
                else
                {
                    RectangleGeometry clip_geometry2 = new RectangleGeometry(VisibleArea, 5, 5);
                    Clip = clip_geometry2;
                    this.VisualClip = clip_geometry2;
                }
            }
            else
            {
                // Otherwise, with no visible area the toolbar is not clipped, except when
                // customization mode has placed the inserted-item symbol in this toolbar. Then the
                // clip is the full square bounds.
                if (VisibleArea.IsEmpty)
                {
                    if (TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                    {
                        this.ClipToBounds = true;
                        RectangleGeometry clip_geometry1 = new RectangleGeometry(new Rect(new Size(Width, Height)), 0, 0);
                        Clip = clip_geometry1;
                        this.VisualClip = clip_geometry1;
                    }
                    else
                    {
                        this.ClipToBounds = false;
                        this.Clip = null;
                        this.VisualClip = null;
                    }
                }
                else
                {
                    // A non-empty visible area becomes a square-cornered clip, hiding whatever
                    // lies outside it.
                    this.ClipToBounds = true;
                    RectangleGeometry clip_geometry = new RectangleGeometry(VisibleArea);
                    Clip = clip_geometry;
                    this.VisualClip = clip_geometry;
                }
            }
        }

        /// <summary>
        /// Stops the animations of the direct text box, slider and combo box children and closes
        /// any open drop-down submenu. Other child types are left unchanged.
        /// </summary>
        internal void StopAllButtonAnimation()
        {

            foreach (UIElement childElement in this.Children)
            {
                if (childElement is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox _ItemTextboxTool = childElement as FlexToolBarTextBox;
                    _ItemTextboxTool.StopAnimation();
                }
                else if (childElement is FlexToolBarSlider)
                {
                    FlexToolBarSlider _ItemSliderTool = childElement as FlexToolBarSlider;
                    _ItemSliderTool.StopAnimation();
                }
                else if (childElement is FlexToolBarComboBox
                    )
                {
                    FlexToolBarComboBox _ItemComboBoxTool = childElement as FlexToolBarComboBox;
                    _ItemComboBoxTool.StopAnimation();
                }
                else if (childElement is BaseDropDownButton)
                {
                    // A drop-down's open submenu first has its own children's animations stopped,
                    // then is closed, so the menu's animations end before it closes.
                    BaseDropDownButton _ItemMenuTool = childElement as BaseDropDownButton;
                    if (_ItemMenuTool.VisibleSubMenu != null)
                    {
                        _ItemMenuTool.VisibleSubMenu.StopAllButtonAnimation();
                        _ItemMenuTool.VisibleSubMenu.Close(true);
                    }
                }
            }
        }
        /// <summary>
        /// Handles one step of dragging the toolbar. The first step detaches it into the MDI frame
        /// and shifts or animates neighbours. Every step then picks a dock target, moves the
        /// toolbar with the cursor and updates the landing preview.
        /// </summary>
        protected virtual void MovingToolBar()
        {
            // While the animated copy is in a visual tree the drag step is skipped entirely.
            if (m_AnimateToolBar is AnimatedToolBar && m_AnimateToolBar.Parent != null)
                return;
            StopAllButtonAnimation();
            // Capturing the mouse keeps move events coming to this toolbar even when the cursor
            // leaves it.
            if (this.IsMouseCaptured == false)
                this.CaptureMouse();
            DuringMoving = true;
            this.Cursor = Cursors.SizeAll;
            TallaTorDockingManager.ForcedActiveControl = this;
            Point mousePosAtMdiFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            FrameworkElement ParentElement = this.Parent as FrameworkElement;
            // The detaching work runs only while m_bDoneFirstPanelMove is false, and the flag is
            // set at once, so it does not repeat on later steps until the flag is cleared again.
            if (m_bDoneFirstPanelMove == false)
            {
                // Clearing VisibleArea ends the partial-visibility clip while the toolbar floats.
                // MovingCtrlDockingAlign keeps the side the toolbar started from.
                this.VisibleArea = Rect.Empty;
                m_bDoneFirstPanelMove = true;
                VirtualToolStrip virtualToolBar = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                TallaTorDockingManager.MovingCtrlDockingAlign = this.FlexDock;
                // A VID of -1 marks the settings as no longer tied to a virtual strip.
                if (ToolBarSettings is TSSettings)
                    ToolBarSettings.VID = -1;
                TOOLBAR_PARENT_TYPE _ParentType = ParentType;
                // _ParentType and ParentElement were read before detaching, so the code below
                // still sees the original container.
                if (ParentElement != TallaTorDockingManager.MDIParent.MDIFrame)
                {
                    // In full view, a visible toolbar docked directly in the MDI frame takes this
                    // path. Its neighbours may have to close the gap it leaves.
                    if (TallaTorDockingManager.Settings.FullView
                    && _ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME
                    && TallaTorUtil.IsToolBarHiden(this, FlexDock) == false)
                    {

                        if (TallaTorDockingManager.MovingCtrlDockingAlign != FLEX_DOCKING_ALIGN.NONE)
                        {
                            bool shouldDo = false;
                            // Each sibling in the same virtual strip records its bounds now and
                            // its bounds once this toolbar is gone, for the animation.
                            if (virtualToolBar is VirtualToolStrip)
                            {
                                int VCount = virtualToolBar.GetToolBarsCount();
                                for (int i = 0; i < VCount; i++)
                                {
                                    FlexToolBar _ChildToolBar = virtualToolBar.GetToolBar(i);
                                    if (_ChildToolBar != this)
                                    {
                                        m_lsRelatedToolBars.Add(_ChildToolBar);
                                        _ChildToolBar.StartAnimationBoundsAtMDIFrame = (virtualToolBar).GetChildToolBarBoundsAtMDIFrame(_ChildToolBar);
                                        _ChildToolBar.EndAnimationBoundsAtMDIFrame = virtualToolBar.GetChildToolBarBoundsAtMDIFrame(_ChildToolBar, _ChildToolBar.FlexDock, this);
                                    }
                                }

                            }
                            // Siblings whose start and end bounds are equal do not move and are
                            // dropped. The loop runs backwards so removals keep the remaining
                            // indexes valid.
                            if (m_lsRelatedToolBars.Count > 0)
                            {
                                int count = m_lsRelatedToolBars.Count;
                                for (int i = count - 1; i >= 0; i--)
                                {
                                    FlexToolBar _ChildToolBar = m_lsRelatedToolBars[i];
                                    if (TallaTorUtil.IsRectEqual(_ChildToolBar.StartAnimationBoundsAtMDIFrame, _ChildToolBar.EndAnimationBoundsAtMDIFrame))
                                        m_lsRelatedToolBars.Remove(_ChildToolBar);
                                }
                                // shouldDo is true only when there were siblings and none of them
                                // moves. That case skips all animation and translation.
                                shouldDo = m_lsRelatedToolBars.Count == 0;
                            }

                            List<long> parentVList = TallaTorUtil.GetVirtualToolStripIDsRightAfter(VirtualID, TallaTorDockingManager.MovingCtrlDockingAlign);
                            List<long> floatingPanelVList = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(TallaTorDockingManager.MovingCtrlDockingAlign);
                            List<long> autoHidenToolBarsVList = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(TallaTorDockingManager.MovingCtrlDockingAlign);
                            if (!shouldDo)
                            {
                                if (floatingPanelVList.Count > 0 || parentVList.Count > 0 || autoHidenToolBarsVList.Count > 0 || m_lsRelatedToolBars.Count > 0)
                                {
                                    if (virtualToolBar is VirtualToolStrip)
                                    {
                                        // Runs when this toolbar was alone in its strip, or when
                                        // some sibling moves. With moving siblings the panel,
                                        // strip and auto-hidden lists are passed as null, so only
                                        // the siblings are animated.
                                        if ((virtualToolBar).GetToolBarsCount() == 1 || m_lsRelatedToolBars.Count > 0)
                                        {
                                            m_AnimateToolBar.Animated(m_lsRelatedToolBars.Count > 0 ? null : floatingPanelVList, m_lsRelatedToolBars.Count > 0 ? null : parentVList, m_lsRelatedToolBars.Count > 0 ? null : autoHidenToolBarsVList, Rect.Empty, Rect.Empty, 0, false, true);
                                            m_AnimateToolBar.FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;
                                            if (m_lsRelatedToolBars.Count == 0)
                                            {
                                                // When only outside items must shift, they move by
                                                // the toolbar's thickness across its docked side.
                                                // Example: a top-docked toolbar 28 high shifts the
                                                // floating panels, auto-hidden bars and following
                                                // strips by 28.
                                                Rect rect = this.BoundsAtMDIFrame;
                                                double move = double.NaN;
                                                switch (TallaTorDockingManager.MovingCtrlDockingAlign)
                                                {
                                                    case FLEX_DOCKING_ALIGN.LEFT:
                                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                                        move = rect.Width;
                                                        break;
                                                    default:
                                                        move = rect.Height;
                                                        break;
                                                }

                                                TallaTorDockingManager.TranslatePanels(floatingPanelVList, move, false);
                                                TallaTorDockingManager.TranslateAutoHidenBars(autoHidenToolBarsVList, move, false);
                                                TallaTorDockingManager.TranslateVirtualToolStrips(parentVList, move, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Only after the animation is set up is the toolbar removed from its strip
                        // and parent and added to the MDI frame. The old parent's floating panel
                        // is updated first.
                        this.RemoveFromParentVirtualToolStrip();
                        TallaTorUtil.DisConnectFromParent(this);


                        UpdateParentFloatingPanel(ParentElement);

                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                        TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
                    }
                    else
                    {
                        // In other cases the toolbar is simply moved into the MDI frame. If
                        // docked, its former panel, document or the frame is refreshed so the gap
                        // closes. A missing grandparent skips the panel or document refresh.
                        this.RemoveFromParentVirtualToolStrip();
                        TallaTorUtil.DisConnectFromParent(this);
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                        if (this.IsDocked())
                        {
                            switch (_ParentType)
                            {
                                case TOOLBAR_PARENT_TYPE.PANEL:
                                    if (ParentElement.Parent == null) break;
                                    FlexPanel _ParentPanel = ParentElement.Parent as FlexPanel;
                                    _ParentPanel.Refresh();
                                    break;
                                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                                    if (ParentElement.Parent == null) break;
                                    FlexDocument _ParentDoc = ParentElement.Parent as FlexDocument;
                                    _ParentDoc.Refresh();
                                    break;
                                default:
                                    TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
                                    break;

                            }

                        }
                    }

                    // Bringing the toolbar to the front keeps it above other frame children while
                    // it is dragged.
                    TallaTorUtil.BringToFront(this);
                }
            }


            // TryDockToSide may change FlexDock. It returns the panel or document picked with
            // Shift or Ctrl, otherwise null, and null means the MDI frame itself.
            object targetObject = TryDockToSide();
            double anchorPos = double.NaN;
            // The default anchor area is the MDI client area, or the whole frame minus margins in
            // full view. A target container replaces it with its own bounds.
            Rect bounds = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            if (TallaTorDockingManager.Settings.FullView) bounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            Rect virtualShapeBounds = Rect.Empty;

            VirtualToolStrip dstVirtualToolbar = null;
            ToolBarInsertPos toolbarInsertPos = ToolBarInsertPos.UNKNOWN;
            int position = -1;
            // Each target gives an anchor position, which is NaN when the toolbar would not dock,
            // and an insert slot, from which the preview bounds are built.
            if (targetObject is FlexPanel)
            {
                FlexPanel panel = targetObject as FlexPanel;
                bounds = panel.BoundsExcludeAllMarginsAtMDIFrame;
                anchorPos = panel.GetDockedToolBarAnchorPos(this);
                panel.GetToolBarInsertPosition(FlexDock, ref toolbarInsertPos, ref dstVirtualToolbar, ref position);
                virtualShapeBounds = panel.GetChildToolBarBoundsAtMDIFrame(this, dstVirtualToolbar, position, true);

            }
            else if (targetObject is FlexDocument)
            {
                FlexDocument flexDoc = targetObject as FlexDocument;
                bounds = flexDoc.BoundsExcludeAllMarginsAtMDIFrame;
                anchorPos = flexDoc.GetDockedToolBarAnchorPos(this);
                flexDoc.GetToolBarInsertPosition(FlexDock, ref toolbarInsertPos, ref dstVirtualToolbar, ref position);
                virtualShapeBounds = flexDoc.GetChildToolBarBoundsAtMDIFrame(this, dstVirtualToolbar, position, true);
            }
            else
            {
                anchorPos = TallaTorDockingManager.MDIParent.GetDockedToolBarAnchorPos(this);
                TallaTorDockingManager.MDIParent.GetToolBarInsertPosition(FlexDock, ref toolbarInsertPos, ref dstVirtualToolbar, ref position);
                // Inserting into an existing MDI strip puts the preview at that strip's top-left,
                // sized to the toolbar's measured size for the current dock.
                if (toolbarInsertPos == ToolBarInsertPos.INSERT && dstVirtualToolbar is VirtualToolStrip)
                {
                    Size size = this.MeasureSize(true, FlexDock);
                    virtualShapeBounds = new Rect(dstVirtualToolbar.BoundsAtMDIFrame.TopLeft, size);
                }
                else
                {
                    virtualShapeBounds = TallaTorDockingManager.MDIParent.GetChildToolBarBoundsAtMDIFrame(this, dstVirtualToolbar, position, true);
                }
            }

            // An insert preview is moved inside the destination strip, so the preview does not
            // fall outside it.
            if (dstVirtualToolbar != null && toolbarInsertPos == ToolBarInsertPos.INSERT)
                virtualShapeBounds = dstVirtualToolbar.MakeSureAreaVisibleInsideVirtualToolStrip(virtualShapeBounds);

            // A NaN anchor means floating: the dock is cleared and the toolbar drawn opaque. A
            // dockable position shows it half transparent as a hint.
            if (Double.IsNaN(anchorPos))
            {
                FlexDock = FLEX_DOCKING_ALIGN.NONE;
                Opacity = 1.0;
            }
            else
                Opacity = 0.5;

            double _Height = GetHeight();
            Point pointAtMDIFrame = new Point(Double.NaN, Double.NaN);
            switch (FlexDock)
            {
                // The docked axis snaps to the anchor, and the other axis follows the cursor's
                // movement since the button press, kept at or below bounds.Top. Example: toolbar Y
                // 100 at press, cursor Y 110 then 150, gives Y 140.
                case FLEX_DOCKING_ALIGN.LEFT://Left
                    pointAtMDIFrame.X = Double.IsNaN(anchorPos) ? bounds.Left : anchorPos;
                    pointAtMDIFrame.Y = Math.Max(bounds.Top, LeftButtonDownToolBarPosAtMDIFrameCoord.Y + (mousePosAtMdiFrame.Y - LeftButtonDownCursorPosAtMDIFrameCoord.Y));
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT://Right
                    // For a right dock with no anchor, X is one toolbar thickness in from the
                    // right edge.
                    pointAtMDIFrame.X = Double.IsNaN(anchorPos) ? bounds.Right - _Height : anchorPos;
                    pointAtMDIFrame.Y = Math.Max(bounds.Top, LeftButtonDownToolBarPosAtMDIFrameCoord.Y + (mousePosAtMdiFrame.Y - LeftButtonDownCursorPosAtMDIFrameCoord.Y));
                    break;
                case FLEX_DOCKING_ALIGN.TOP://Top
                    // Top and bottom docks take X from the cursor movement, not below 0, and Y
                    // from the anchor or the area's edge.
                    pointAtMDIFrame.X = Math.Max(0, LeftButtonDownToolBarPosAtMDIFrameCoord.X + (mousePosAtMdiFrame.X - LeftButtonDownCursorPosAtMDIFrameCoord.X));
                    pointAtMDIFrame.Y = Double.IsNaN(anchorPos) ? bounds.Top : anchorPos;
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM://Bottom:
                    pointAtMDIFrame.X = Math.Max(0, LeftButtonDownToolBarPosAtMDIFrameCoord.X + (mousePosAtMdiFrame.X - LeftButtonDownCursorPosAtMDIFrameCoord.X));
                    pointAtMDIFrame.Y = Double.IsNaN(anchorPos) ? bounds.Bottom - _Height : anchorPos;
                    break;
                // Floating: X follows the cursor freely, and only Y is kept at 0 or more, so the
                // toolbar cannot go above the frame.
                default:
                    pointAtMDIFrame.X = LeftButtonDownToolBarPosAtMDIFrameCoord.X + (mousePosAtMdiFrame.X - LeftButtonDownCursorPosAtMDIFrameCoord.X);
                    pointAtMDIFrame.Y = Math.Max(0, LeftButtonDownToolBarPosAtMDIFrameCoord.Y + (mousePosAtMdiFrame.Y - LeftButtonDownCursorPosAtMDIFrameCoord.Y));
                    break;
            }
            // Only the position changes. Width and Height stay as they are.
            this.SetBoundsAtMDIFrameCoord(new Rect(pointAtMDIFrame.X, pointAtMDIFrame.Y, Width, Height));

            // With no landing preview the shape is removed. Otherwise it animates from the
            // toolbar, when first shown, or from where it now is, to the new target.
            if (virtualShapeBounds.IsEmpty)
            {
                if (m_VirtualShape.Parent != null) TallaTorUtil.DisConnectFromParent(m_VirtualShape);
            }
            else
            {
                if (m_VirtualShape.Parent == null)
                    m_VirtualShape.Animated(BoundsAtMDIFrame, virtualShapeBounds);
                else
                    m_VirtualShape.Animated(m_VirtualShape.BoundsAtMDIFrame, virtualShapeBounds);
                TallaTorUtil.BringToFront(this.m_VirtualShape);
            }
            // Marks that a control is being moved, for the docking manager.
            TallaTorDockingManager.MovingControl = true;

        }
        /// <summary>
        /// Picks the dock side from the cursor position against the edges of the anchor area, sets
        /// FlexDock, and returns the container chosen with Shift or Ctrl.
        /// </summary>
        protected object TryDockToSide()
        {
            Rect anchorArea = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            double top = anchorArea.Top;
            double bottom = anchorArea.Bottom;
            // In full view the horizontal range is the whole frame width rather than the client
            // area.
            double left = TallaTorDockingManager.Settings.FullView ? 0 : anchorArea.Left;
            double right = TallaTorDockingManager.Settings.FullView ? TallaTorDockingManager.MDIParent.MDIFrame.Width : anchorArea.Right;
            // Modifiers are compared exactly, so Shift together with Ctrl counts as neither key,
            // and the side-panel checks still run.
            if (TallaTorDockingManager.Settings.FullView && Keyboard.Modifiers != ModifierKeys.Shift && Keyboard.Modifiers != ModifierKeys.Control)
            {
                if ((TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.CaptionPanel) == false) && TallaTorDockingManager.MDIParent.CaptionPanel.Parent != null)
                {
                    // A visible side panel under the cursor forces docking to that side and
                    // returns null at once. The checks go caption, left, right, then bottom, so
                    // the first hit wins.
                    if (TallaTorDockingManager.MDIParent.CaptionPanel.HitTest())
                    {
                        FlexDock = FLEX_DOCKING_ALIGN.TOP;
                        return null;
                    }
                    // A panel not under the cursor shrinks the anchor area to its inner edge, so
                    // docking is measured against the space between side panels.
                    Rect _BoundsAtMDIFrame = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame;
                    top = _BoundsAtMDIFrame.Bottom;
                }
                if ((TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.LeftPanel) == false) && TallaTorDockingManager.MDIParent.LeftPanel.Parent != null)
                {
                    if (TallaTorDockingManager.MDIParent.LeftPanel.HitTest())
                    {
                        FlexDock = FLEX_DOCKING_ALIGN.LEFT;
                        return null;
                    }
                    Rect _BoundsAtMDIFrame = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame;
                    left = _BoundsAtMDIFrame.Right;
                }
                if ((TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.RightPanel) == false) && TallaTorDockingManager.MDIParent.RightPanel.Parent != null)
                {
                    if (TallaTorDockingManager.MDIParent.RightPanel.HitTest())
                    {
                        FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
                        return null;
                    }
                    Rect _BoundsAtMDIFrame = TallaTorDockingManager.MDIParent.RightPanel.BoundsAtMDIFrame;
                    right = _BoundsAtMDIFrame.Left;
                }
                if ((TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.BottomPanel) == false) && TallaTorDockingManager.MDIParent.BottomPanel.Parent != null)
                {
                    if (TallaTorDockingManager.MDIParent.BottomPanel.HitTest())
                    {
                        FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
                        return null;
                    }
                    bottom = TallaTorDockingManager.MDIParent.BottomPanel.BoundsAtMDIFrame.Top;
                }
            }
            // Negative sizes become 0, so overlapping panels give an empty-sized area, not an
            // error.
            anchorArea = new Rect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
            Point _MousePosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();


            object _DockedContainer = null;
            // Shift alone targets the prospective panel and Ctrl alone the prospective document.
            // Their bounds replace the anchor area.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                _DockedContainer = TallaTorDockingManager.GetToolBarProspectiveDockedPanel(this);
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                _DockedContainer = TallaTorDockingManager.GetToolBarProspectiveDockedDocument(this);
            }


            if (_DockedContainer != null)
            {
                if (_DockedContainer is FlexPanel)
                {
                    FlexPanel _flexPanel = _DockedContainer as FlexPanel;
                    anchorArea = _flexPanel.BoundsExcludeAllMarginsAtMDIFrame;
                }
                else if (_DockedContainer is FlexDocument)
                {
                    FlexDocument _flexDoc = _DockedContainer as FlexDocument;
                    anchorArea = _flexDoc.BoundsExcludeAllMarginsAtMDIFrame;
                }
            }


            // The snap band is one toolbar thickness, plus the caption height when the toolbar is
            // docked without a title.
            double propHeight = GetHeight();
            if (IsDocked() && (!ShowTitle)) propHeight += CaculateCaptionHeight();
            // The first four checks keep the current side while the cursor stays in that side's
            // band, so a cursor in a corner does not flip between two sides. Example: area left 0
            // and thickness 30 give a left band of X below 25.
            if (_MousePosAtMDIFrameCoord.X < anchorArea.Left + propHeight - 5 && FlexDock == FLEX_DOCKING_ALIGN.LEFT)
            {
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.X > anchorArea.Right - propHeight + 5 && FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
            {
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.Y < anchorArea.Top + propHeight - 5 && FlexDock == FLEX_DOCKING_ALIGN.TOP)
            {
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.Y > anchorArea.Bottom - propHeight + 5 && FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
            {
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.X < anchorArea.Left + propHeight - 5)
            {
                FlexDock = FLEX_DOCKING_ALIGN.LEFT;//Left
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.X > anchorArea.Right - propHeight + 5)
            {
                FlexDock = FLEX_DOCKING_ALIGN.RIGHT;//Right
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.Y < anchorArea.Top + propHeight - 5)
            {
                FlexDock = FLEX_DOCKING_ALIGN.TOP;//Top
                return _DockedContainer;
            }
            else if (_MousePosAtMDIFrameCoord.Y > anchorArea.Bottom - propHeight + 5)
            {
                FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;//Bottom
                return _DockedContainer;
            }
            else if (this.FlexDock != FLEX_DOCKING_ALIGN.NONE &&
                _MousePosAtMDIFrameCoord.X > anchorArea.Left + propHeight &&
                _MousePosAtMDIFrameCoord.X < anchorArea.Right - propHeight &&
                _MousePosAtMDIFrameCoord.Y > anchorArea.Top + propHeight &&
                _MousePosAtMDIFrameCoord.Y < anchorArea.Bottom - propHeight)
            {
                FlexDock = FLEX_DOCKING_ALIGN.NONE;//None
                return _DockedContainer;
            }
            // The returned container does not depend on the dock chosen, and it is null unless
            // Shift or Ctrl found one.
            return _DockedContainer;
        }
    }
}
