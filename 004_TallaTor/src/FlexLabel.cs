/*
 * Toolbar label item that paints its own text and optional icon, using one layout model for both
 * sizing and drawing. MeasureSize works out the content size from Appearence, Relation, Text and
 * Icon. ReCalculateSize passes size changes up to a parent FlexToolBar, or to the ribbon panel
 * behind a FlexRibbonStrip. OnRender measures the text once, then DrawText and DrawIcon get
 * rectangles from TextArea and IconArea inside a box of MeasureSize's size. UpdateBorder adds or
 * removes the m_Border child as hover (Hit), Checked and customization state change, and
 * MeasureOverride and ArrangeOverride size and place it through GetBorder.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Windows.Design;


namespace TallaTor
{
    /// <summary>
    /// Every constructor gives a new label the toolbar's default button size and the caption
    /// "Label". The static constructor makes labels focusable by default.
    /// </summary>
    [ToolboxBrowsable(true)]
    [ToolboxItemAttribute(true)]
    public class FlexLabel : FlexToolBarBaseButton
    {
        #region Initialize

        // For Design
        internal FlexLabel(FlexToolBarBaseButton originalButton, bool bPreview) : base(originalButton, bPreview)
        {
            // Whatever the base constructor takes from originalButton, width, height and text are
            // set to label defaults afterward.
            Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
            Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
            Text = "Label";
        }

        // Really contruct a button according to an existing button
        internal FlexLabel(FlexToolBarBaseButton originalButton) : base(originalButton)
        {
            Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
            Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
            Text = "Label";
        }

        // Original contructor
        public FlexLabel()
        {
            Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
            Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
            Text = "Label";
        }

        static FlexLabel()
        {
            // Points default style lookup at a FlexLabel style rather than the base class's, and
            // overrides Focusable to true for this type.
            FlexLabel.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexLabel), new FrameworkPropertyMetadata(typeof(FlexLabel)));
            FlexLabel.FocusableProperty.OverrideMetadata(typeof(FlexLabel), new UIPropertyMetadata(true));
        }         

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The border starts transparent, with a 2 px inactive outline and rounded corners.
            // UpdateBorder later changes brush, thickness and corners depending on customization,
            // hover and checked state.
            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemColors.InactiveBorderBrush;
            m_Border.BorderThickness = new Thickness(2);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
        }

        #endregion Initialize

        #region Render

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn for a zero-sized label. Outside design mode nothing is drawn
            // without a parent either, because MeasureSize and TextArea return empty in that case.
            if (Width == 0 || Height == 0) return;
            if (!DesignMode && Parent == null) return;

            // Get the basic parameters
            bool bAlignVertically = false;
            // Vertical layout applies only outside design mode, on a toolbar docked LEFT or RIGHT.
            // There the text is rotated, so the formatted height becomes the area width and the
            // width becomes its height.
            if (Parent is FlexToolBar)
            {
                FlexToolBar toolbar = Parent as FlexToolBar;
                bAlignVertically = !DesignMode && (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
                    toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT);
            }
            
            double dFontSize = FontSize;
            // In vertical mode the font is scaled by the MDI parent's XYRatio. MeasureSize applies
            // the same scale, so drawn and measured text agree.
            if (bAlignVertically) dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;

            double dIconSize = Icon != null ? IconSize : 0;
            // While the left button is down, text and icon shrink to 80% inside the same measured
            // bounds. For example, a 12 pt font and a 16 px icon draw at 9.6 and 12.8.
            if (LeftDown)
            {
                dFontSize *= 0.8;
                dIconSize *= 0.8;
            }

            double dTextAreaWidth = 0;
            double dTextAreaHeight = 0;
            // Calculate the text width
            if (Text != null)
            {
                string strText = Text.ToString();
                // Ampersands are removed so the measured string matches the one DrawText paints.
                TallaTorUtil.RemoveAmpersand(ref strText);
                Typeface typeFace = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
                FormattedText ft = new FormattedText(strText,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, typeFace, dFontSize, this.FontBrush);
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;

                if (bAlignVertically)
                {
                    dTextAreaWidth = ft.Height;
                    dTextAreaHeight = ft.Width;
                }
                else
                {
                    dTextAreaWidth = ft.Width;
                    dTextAreaHeight = ft.Height;
                }

            }

            // Text and icon are placed separately from the same measured box, so their positions
            // relative to each other depend on TextArea and IconArea handling Appearence and
            // Relation the same way.
            DrawText(drawingContext, bAlignVertically, dTextAreaWidth, dTextAreaHeight,
                dFontSize, dIconSize);
            DrawIcon(drawingContext, bAlignVertically, dTextAreaWidth, dTextAreaHeight,
                dFontSize, dIconSize);
        }

        protected void DrawText(DrawingContext drawingContext, bool bAlignVertically,
            double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            if (!DesignMode && Parent == null) return;

            // TextArea returns empty when Text is null, so Text.ToString below only runs with a
            // non-null Text.
            Rect rcText = TextArea(bAlignVertically, dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (rcText.IsEmpty) return;

            // Vertical text is always centered and rotated; left-aligned horizontal text is
            // drawn at the rectangle's top-left.
            double angle = bAlignVertically ? 90 : 0;
            string textStr = Text.ToString();
            TallaTorUtil.RemoveAmpersand(ref textStr);
            Typeface typeFace = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            // A disabled label draws in GrayTextBrush, except during toolbar customization, when
            // the normal font brush is kept.
            FormattedText text = new FormattedText(textStr, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight, typeFace, dFontSize, IsEnabled || TorsaVoToolItemManager.CustomizationMode ? FontBrush :
                SystemColors.GrayTextBrush);
            // Only horizontal left-aligned text stays left-aligned. Every other case uses centered
            // alignment, where the x of the drawing point is the center of the line.
            text.TextAlignment = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left && !bAlignVertically ?
                TextAlignment.Left : TextAlignment.Center;
            text.Trimming = TextTrimming.WordEllipsis;
            double textX = 0;
            double textY = 0;
            if (HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left && !bAlignVertically)
            {
                drawingContext.DrawText(text, rcText.TopLeft);
            }
            else
            {
                if (bAlignVertically)
                {
                    textX = (rcText.Right + rcText.Left) / 2;
                    textY = (rcText.Top + rcText.Bottom) / 2;
                    // The text is drawn centered at the rectangle's midpoint, with its top raised
                    // by half of rcText.Width, which in vertical mode equals the line height.
                    // Rotating 90 degrees about that midpoint therefore keeps the text centered in
                    // the rectangle.
                    drawingContext.PushTransform(new RotateTransform(angle, textX, textY));
                    drawingContext.DrawText(text, new Point(textX, textY - rcText.Width / 2));
                    drawingContext.Pop();
                }
                else
                {
                    textX = (rcText.Right + rcText.Left) / 2;
                    // This y reduces to rcText.Top. With centered alignment, the x is the
                    // rectangle's horizontal midpoint.
                    textY = (rcText.Top + rcText.Bottom) / 2 - rcText.Height / 2;
                    drawingContext.DrawText(text, new Point(textX, textY));
                }
            }
        }

        protected void DrawIcon(DrawingContext drawingContext, bool bAlignVertically,
            double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            Rect rcIcon = IconArea(bAlignVertically, dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (rcIcon.IsEmpty) return;

            // Disabled icons are drawn at half opacity. PushOpacity and Pop are paired on the same
            // IsEnabled test.
            if (!IsEnabled) drawingContext.PushOpacity(0.5);
            drawingContext.DrawImage(Icon, rcIcon);
            if (!IsEnabled) drawingContext.Pop();
        }

        /// <summary>
        /// Returns the text's place inside a content box of MeasureSize's size. The box is centered
        /// in the label, or starts 5 px from the left when HorizontalTextAlignment is Left, and is
        /// always centered vertically. Returns Rect.Empty when no text should be shown.
        /// </summary>
        internal virtual Rect TextArea(bool bAlignVertically, double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            if (!DesignMode && Parent == null) return Rect.Empty;
            if (Text == null) return Rect.Empty;

            Size szArea = MeasureSize(false, ParentDockStyle);
            if (szArea.IsEmpty) return Rect.Empty;
            bool bLeft = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left;
            // Example: Width 80, Height 30 and a measured 60 by 24 give a centered box at (10, 3),
            // or at (5, 3) when left-aligned.
            Rect rcArea = new Rect(bLeft ? 5 : (Width - szArea.Width) / 2, (Height - szArea.Height) / 2, szArea.Width, szArea.Height);
            Rect rcText = Rect.Empty;

            // Without an icon, the text is placed in the box the same way whatever Appearence
            // says.
            if (Icon == null)
            {
                rcText = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dTextAreaWidth) / 2),
                    rcArea.Top + (rcArea.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        rcText = Rect.Empty;
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        rcText = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dTextAreaWidth) / 2),
                            rcArea.Top + (rcArea.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                        break;
                    case ToolBarItemDisplayStyle.Image:
                        // Image-only style hides the text.
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                rcText = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dTextAreaWidth) / 2), rcArea.Top +
                                    (rcArea.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageAboveText:
                                // Icon, a 5 px gap and the text are stacked and centered
                                // vertically as one block. Example: box height 40, icon 16 and
                                // text 14 give (40 - 16 - 14 - 5) / 2 + 16 + 5 = 23.5 below the
                                // box top. Stacked cases always center horizontally, ignoring left
                                // alignment.
                                rcText = new Rect(rcArea.Left + (rcArea.Width - dTextAreaWidth) / 2, rcArea.Top +
                                    (rcArea.Height - dIconSize - dTextAreaHeight - 5) / 2 + dIconSize + 5, dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.TextAboveImage:
                                rcText = new Rect(rcArea.Left + (rcArea.Width - dTextAreaWidth) / 2, rcArea.Top +
                                    (rcArea.Height - dIconSize - dTextAreaHeight - 5) / 2, dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageBeforeText:
                                // The row of icon, 5 px gap and text is centered, or starts at the
                                // box's left edge when left-aligned. The text is then shifted
                                // right past the icon and the gap.
                                rcText = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dTextAreaWidth - dIconSize - 5) / 2) +
                                    dIconSize + 5, rcArea.Top + (rcArea.Height - dTextAreaHeight) / 2,
                                    dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.TextBeforeImage:
                                rcText = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dTextAreaWidth - dIconSize - 5) / 2),
                                    rcArea.Top + (rcArea.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                break;
                        }
                        break;
                }
            }

            return rcText;
        }

        /// <summary>
        /// Mirror of TextArea: same box, same cases, placing the icon in the space TextArea leaves
        /// for it. The two methods must be changed together.
        /// </summary>
        internal virtual Rect IconArea(bool bAlignVertically, double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            if (Icon == null) return Rect.Empty;
            Size szArea = MeasureSize(false, ParentDockStyle);
            if (szArea.IsEmpty) return Rect.Empty;
            bool bLeft = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left;
            Rect rcArea = new Rect(bLeft ? 5 : (Width - szArea.Width) / 2, (Height - szArea.Height) / 2, szArea.Width, szArea.Height);
            Rect rcIcon = Rect.Empty;

            // With no text, the icon is placed in the box the same way whatever Appearence says.
            if (Text == null)
            {
                rcIcon = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dIconSize) / 2), rcArea.Top + (rcArea.Height - dIconSize) / 2,
                    dIconSize, dIconSize);
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        rcIcon = Rect.Empty;
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        // Text-only style hides the icon.
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.Image:
                        rcIcon = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dIconSize) / 2), rcArea.Top + (rcArea.Height - dIconSize) / 2,
                                dIconSize, dIconSize);
                        break;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                rcIcon = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dIconSize) / 2), rcArea.Top +
                                    (rcArea.Height - dIconSize) / 2, dIconSize, dIconSize);
                                break;
                            case TextImageRelation.ImageAboveText:
                                // The icon sits at the top of the stacked block that TextArea
                                // continues below it after the 5 px gap.
                                rcIcon = new Rect(rcArea.Left + (rcArea.Width - dIconSize) / 2, rcArea.Top +
                                    (rcArea.Height - dIconSize - dTextAreaHeight - 5) / 2, dIconSize, dIconSize);
                                break;
                            case TextImageRelation.TextAboveImage:
                                rcIcon = new Rect(rcArea.Left + (rcArea.Width - dIconSize) / 2, rcArea.Top +
                                    (rcArea.Height - dIconSize - dTextAreaHeight - 5) / 2 + dTextAreaHeight + 5, dIconSize, dIconSize);
                                break;
                            case TextImageRelation.ImageBeforeText:
                                rcIcon = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dIconSize - dTextAreaWidth - 5) / 2),
                                    rcArea.Top + (rcArea.Height - dIconSize) / 2, dIconSize, dIconSize);
                                break;
                            case TextImageRelation.TextBeforeImage:
                                // The icon follows the text and a 5 px gap. For example, a row
                                // start of 10 and a text width of 40 put the icon's left edge at
                                // 55.
                                rcIcon = new Rect(rcArea.Left + (bLeft ? 0 : (rcArea.Width - dIconSize - dTextAreaWidth - 5) / 2) + dTextAreaWidth + 5,
                                    rcArea.Top + (rcArea.Height - dIconSize) / 2, dIconSize, dIconSize);
                                break;
                        }
                        break;
                }
            }

            return rcIcon;
        }


        #endregion Render

        #region Layout

        protected override void ReCalculateSize()
        {
            // While layout is suspended, the request is only recorded in m_bNeedRelayout, and no
            // size is recalculated.
            if (SuspendLayout)
            {
                m_bNeedRelayout = true;
                return;
            }

            // Own size is captured so that, at the end, the label repaints itself only if resizing
            // the parent left its Width and Height unchanged.
            double dWidth = Width;
            double dHeight = Height;

            if (this.Parent != null)
            {
                if (this.Parent is FlexToolBar)
                {
                    // First, Get the parent toolbar
                    FlexToolBar parentToolBar = this.Parent as FlexToolBar;

                    // Recalc the toolbar size
                    Size sz = parentToolBar.MeasureSize(false, parentToolBar.FlexDock);
                    // The toolbar is resized and refreshed only when its measurement is non-empty
                    // and differs from its current size.
                    if (!sz.IsEmpty && (parentToolBar.Width != sz.Width || parentToolBar.Height != sz.Height))
                    {
                        // Set the new width and height
                        parentToolBar.Width = sz.Width;
                        parentToolBar.Height = sz.Height;

                        // Refresh the toolbar
                        parentToolBar.Refresh();
                    }
                }
                else if (this.Parent is FlexRibbonStrip)
                {
                    // First, Get the parent ribbon panel
                    FlexRibbonStrip parentRibbonStrip = this.Parent as FlexRibbonStrip;
                    // A label on a ribbon strip resizes the strip's ribbon panel instead. A strip
                    // without a panel is left alone.
                    FlexRibbonPanel parentRibbonPanel = parentRibbonStrip.RibbonPanel;

                    // Recalc the ribbon panel size
                    if (parentRibbonPanel != null)
                    {
                        Size sz = parentRibbonPanel.MeasureSize();
                        // Outside design mode, the panel width is capped at the width of a
                        // containing Panel. For example, a measured 500 inside a 420-wide Panel
                        // becomes 420.
                        if (!DesignMode && parentRibbonPanel.Parent != null && parentRibbonPanel.Parent is Panel)
                        {
                            Panel parentPanel = parentRibbonPanel.Parent as Panel;
                            sz.Width = Math.Min(parentPanel.Width, sz.Width);
                        }

                        if (!sz.IsEmpty)
                        {
                            if (parentRibbonPanel.Width != sz.Width || parentRibbonPanel.Height != sz.Height)
                            {
                                // Set the new width and height
                                parentRibbonPanel.Width = sz.Width;
                                parentRibbonPanel.Height = sz.Height;

                                // Refresh the ribbon panel
                                parentRibbonPanel.Refresh();
                            }
                        }
                    }
                }
            }
            if (dWidth == Width && dHeight == Height) Refresh();
        }

        /// <summary>
        /// Returns the content size rounded up to whole pixels. A single element gets 10 px of
        /// padding. Text and icon side by side or stacked get 15 px along that axis: 10 of padding
        /// plus the 5 px gap TextArea and IconArea leave.
        /// </summary>
        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            // Outside design mode, a label with no parent measures as empty. TextArea, IconArea
            // and ReCalculateSize's callers then treat it as having no content area.
            if (!DesignMode && Parent == null) return Size.Empty;

            // Vertical layout follows the nDock argument here, not the parent toolbar, so callers
            // pass the dock they want measured.
            bool bAlignVertically = !DesignMode && (nDock == FLEX_DOCKING_ALIGN.LEFT || nDock == FLEX_DOCKING_ALIGN.RIGHT);

            double dTextDisplayWidth = 0;
            double dTextDisplayHeight = 0;
            double dFontSize = FontSize;
            if (bAlignVertically) dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;

            // Text is measured with SemiBold weight whatever FontWeight is, while OnRender and
            // DrawText use FontWeight.
            Typeface typeFace = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
            string strText = null;
            if (Text != null)
            {
                strText = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref strText);
                FormattedText ft = new FormattedText(strText,
                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, typeFace, dFontSize, this.FontBrush);
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;

                dTextDisplayWidth = bAlignVertically ? ft.Height : ft.Width;
                dTextDisplayHeight = bAlignVertically ? ft.Width : ft.Height;
            }

            // An icon counts as a square of IconSize. With no icon, both dimensions stay 0.
            double dIconSize = 0;
            double dIconWidth = 0;
            if (Icon != null)
            {
                dIconSize = IconSize;
                dIconWidth = IconSize;
            }

            double retWidth = 0;
            double retHeight = 0;

            switch (Appearence)
            {
                // Style None still sizes to whatever content exists: icon only like Image, text
                // only like Text, both like ImageAndText. With neither, it falls back to the
                // default toolbar button size.
                case ToolBarItemDisplayStyle.None:
                    if (Text == null && Icon != null)
                    {
                        retWidth = dIconSize + 10;
                        retHeight = dIconWidth + 10;
                    }
                    else if (Text != null && Icon == null)
                    {
                        retWidth = dTextDisplayWidth + 10;
                        retHeight = dTextDisplayHeight + 10;
                    }
                    else if (Text != null && Icon != null)
                    {
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                retWidth = Math.Max(dTextDisplayWidth, dIconWidth) + 10;
                                retHeight = Math.Max(dTextDisplayHeight, dIconSize) + 10;
                                break;
                            case TextImageRelation.ImageAboveText:
                            case TextImageRelation.TextAboveImage:
                                retWidth = Math.Max(dTextDisplayWidth, dIconWidth) + 10;
                                // Stacked example: text 14 high and icon 16 give 14 + 16 + 15 =
                                // 45.
                                retHeight = dTextDisplayHeight + dIconSize + 15;
                                break;
                            case TextImageRelation.ImageBeforeText:
                            case TextImageRelation.TextBeforeImage:
                                // Side-by-side example: text 40 wide and icon 16 give 40 + 16 + 15
                                // = 71.
                                retWidth = dTextDisplayWidth + dIconWidth + 15;
                                retHeight = Math.Max(dTextDisplayHeight, dIconSize) + 10;
                                break;
                        }
                    }
                    else
                    {
                        Size sz = SystemManager.FlexParameters.DefaultToolBarButtonSize;
                        retWidth = sz.Width;
                        retHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    break;
                case ToolBarItemDisplayStyle.Text:
                    // Text style measures text only, even when an icon is set. With a null Text
                    // this comes to 10 by 10.
                    retWidth = dTextDisplayWidth + 10;
                    retHeight = dTextDisplayHeight + 10;
                    break;
                case ToolBarItemDisplayStyle.Image:
                    // Image style measures the icon only. With a null Icon this comes to 10 by 10.
                    retWidth = dIconSize + 10;
                    retHeight = dIconWidth + 10;
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            retWidth = Math.Max(dTextDisplayWidth, dIconWidth) + 10;
                            retHeight = Math.Max(dTextDisplayHeight, dIconSize) + 10;
                            break;
                        case TextImageRelation.ImageAboveText:
                        case TextImageRelation.TextAboveImage:
                            retWidth = Math.Max(dTextDisplayWidth, dIconWidth) + 10;
                            retHeight = dTextDisplayHeight + dIconSize + 15;
                            break;
                        case TextImageRelation.ImageBeforeText:
                        case TextImageRelation.TextBeforeImage:
                            retWidth = dTextDisplayWidth + dIconWidth + 15;
                            retHeight = Math.Max(dTextDisplayHeight, dIconSize) + 10;
                            break;
                    }
                    break;
            }

            // Rounding up keeps fractional text metrics from shrinking the label; for example,
            // 70.3 becomes 71.
            return new Size(Math.Ceiling(retWidth), Math.Ceiling(retHeight));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The border's size comes from GetBorder before base measuring runs. When GetBorder is
            // empty, the border keeps its previous size and margin.
            Rect rcBorder = GetBorder();
            if (!rcBorder.IsEmpty)
            {
                m_Border.InvalidateMeasure();
                m_Border.Width = rcBorder.Width;
                m_Border.Height = rcBorder.Height;
                m_Border.Margin = new Thickness(0);
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {   
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // Arrange the border
            if (m_Border.Parent != null)
            {
                // The border is arranged only while it is a child, which happens after
                // UpdateBorder has added it, and only when GetBorder gives a non-empty rectangle.
                Rect rcBorder = GetBorder();
                if (!rcBorder.IsEmpty)
                {
                    m_Border.Arrange(rcBorder);
                }
            }
            
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Returns the full label rectangle while hovered. When only Checked, it shrinks by 3 px on
        /// both sides of the thin axis: top and bottom when horizontal, left and right when
        /// vertical. Otherwise it returns empty. Example: checked, horizontal, 80 by 30 gives (0,
        /// 3, 80, 24).
        /// </summary>
        protected Rect GetBorder()
        {
            bool bAlignVertically = false;
            if (Parent is FlexToolBar)
            {
                FlexToolBar toolbar = Parent as FlexToolBar;
                bAlignVertically = !DesignMode && (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
                    toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT);
            }

            double dDeflateWidth = bAlignVertically ? 3 : 0;
            double dDeflateHeight = bAlignVertically ? 0 : 3;
            Rect rcBorder = new Rect(0, 0, Width, Height);
            if (!Hit)
            {
                if (Checked)
                    rcBorder.Inflate(-dDeflateWidth, -dDeflateHeight);
                else
                    rcBorder = Rect.Empty;
            }

            return rcBorder;
        }
        #endregion Layout

        #region Behaviors

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Hover is tracked through Hit, whose setter updates the border and repaints.
            Hit = true;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            Hit = false;
            base.OnMouseLeave(e);
        }

        [System.ComponentModel.Browsable(false)]
        internal override bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                // Assigning the value Hit already holds returns early, so repeated mouse events
                // cause no extra border updates or refreshes.
                if (m_bHit == value) return;
                m_bHit = value;
                UpdateBorder();
                Refresh();
            }
        }

        internal override void UpdateBorder()
        {
            // During customization, the item selected for customization gets a square 4 px border
            // in the hit brush, whatever its hover or checked state.
            if (TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
            {
                // The border is added only if it has no parent, since adding an element that
                // already has a parent throws.
                if (m_Border.Parent == null) this.Children.Add(m_Border);
                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                // Outside that case, the border shows as a 2 px rounded outline only while hovered
                // or checked. Hover wins when choosing the brush.
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
                if (Hit || Checked)
                {
                    if (m_Border.Parent == null) this.Children.Add(m_Border);
                    if (Hit)
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    else
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                }
                else
                {
                    // With neither hover nor checked, the border is taken out of Children, so
                    // ArrangeOverride skips it.
                    this.Children.Remove(m_Border);
                }
            }
            base.UpdateBorder();
        }
        #endregion Behaviors
    }
}
