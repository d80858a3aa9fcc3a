/*
 * Supplies the split button's data-facing properties and the geometry for its push part. The
 * geometry reserves a strip of SplitDropDownButtonThickness + 5 along the flow axis for the arrow.
 * A clone, one with a non-null OriginalButton, reads Text, Icon and DefaultButton from its
 * original, and DefaultButton changes are pushed back to it. GetIconSize, GetFontSize and
 * GetTextAreaSize produce the measured inputs that TextArea and IconArea turn into rectangles.
 * Both of those re-centre a push-button rectangle from MeasurePushButtonSize inside Width and
 * Height, so they give matching results for measure, arrange and render.
 */
using System;
using System.ComponentModel;
using Microsoft.Windows.Design;
using System.Windows;
using System.Windows.Media;

namespace TallaTor
{
    public partial class FlexToolBarSplitButton :BaseDropDownButton
    {
        /// <summary>
        /// Raised by the DefaultButton setter only when the stored default actually changes, with a
        /// null sender; clones subscribe to it on their original in Initialize.
        /// </summary>
        internal event DefaultButtonChangedEventHandler DefaultButtonChangedEvent;

        [System.ComponentModel.Category("Name")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public override string Text
        {
            get
            {
                // In the designer the locally stored value is shown as is, skipping both the
                // original button and the fallback.
                if (DesignMode)
                {
                    return (string)GetValue(FlexToolBarBaseButton.TextProperty);
                }

                // A clone always shows its original's text, whatever was set on it locally.
                if (null != OriginalButton)
                {
                    return OriginalButton.Text;
                }

                string text = (string)GetValue(FlexToolBarBaseButton.TextProperty);
                // With no value stored, the getter falls back to the literal "SplitButton" rather
                // than returning null.
                if (null == text)
                {
                    return "SplitButton";
                }

                return text;
            }
            set
            {
                // The value is always stored locally, even on a clone, where the getter will keep
                // returning the original's text at runtime.
                SetValue(FlexToolBarBaseButton.TextProperty, value);
            }
        }

        [Browsable(false)]
        internal override bool Hit
        {
            get
            {
                // While a submenu is visible the button reports itself as hit, so its highlight
                // stays on regardless of m_bHit.
                if (null != VisibleSubMenu)
                {
                    return true;
                }

                return m_bHit;
            }
            set
            {
                // Returning on an unchanged value avoids a redundant border update and hover
                // animation on every mouse event.
                if (m_bHit == value)
                {
                    return;
                }

                m_bHit = value;
                UpdateBorder();
                AnimateHitItem();
            }
        }

        [Browsable(false)]
        internal bool AlignVertical
        {
            get
            {
                // The designer always lays the button out horizontally.
                if (DesignMode)
                {
                    return false;
                }

                bool bVertical = false;
                if (Parent is FlexToolBar)
                {
                    FlexToolBar toolbar = Parent as FlexToolBar;
                    // Vertical only when the parent toolbar is docked LEFT or RIGHT; any other
                    // parent type, or a TOP or BOTTOM dock, gives horizontal.
                    bVertical = (false == DesignMode && (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT || toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT));
                }

                return bVertical;
            }
        }

        [Browsable(true)]
        public override bool MouseHoverShowDropDownMenu
        {
            get
            {
                return base.MouseHoverShowDropDownMenu;
            }
            set
            {
                // The incoming value is ignored and false is always written, so hover never opens
                // the menu of a split button; Initialize writes false as well.
                base.MouseHoverShowDropDownMenu = false;
            }
        }

        [Browsable(true)]
        public bool UseDefaultButtonIcon
        {
            get
            {
                return m_bUseDefaultButtonIcon;
            }
            set
            {
                m_bUseDefaultButtonIcon = value;
            }
        }

        protected System.Windows.UIElement DefaultButton
        {
            get
            {
                // A clone has no default of its own and recurses into the original's getter.
                if ( null != OriginalButton && OriginalButton is FlexToolBarSplitButton )
                {
                    FlexToolBarSplitButton splitbtn = OriginalButton as FlexToolBarSplitButton;
                    return splitbtn.DefaultButton;
                }

                // At runtime with nothing stored, the fallback is the first entry of Items, or
                // else the first item ID from the drop-down settings for this ID, resolved through
                // TorsaVoToolItemManager. Neither fallback is written back to m_DefaultButton, so
                // each read repeats the lookup.
                if (false == DesignMode && null == m_DefaultButton)
                {
                    if (Items.Count() > 0)
                    {
                        return Items[0];
                    }

                    DropDownMenuSettings s = null;
                    if (TallaTorDockingManager.MDIParent.Settings != null && 
                        TallaTorDockingManager.MDIParent.Settings.GetDropDownMenuSettingsByID(ID, ref s) &&
                        s != null && s.ItemIDs != null  && s.ItemIDs.Length > 0)
                    {
                        FlexToolBarBaseButton btn = null;
                        if (TorsaVoToolItemManager.GetToolItem(s.ItemIDs[0], out btn))
                        {
                            return btn;
                        }
                    }
                }

                // Either the stored value or null once every fallback has failed.
                return m_DefaultButton;
            }
            set
            {
                // The new value is forwarded to the original first; the local field is then
                // updated as well.
                FlexToolBarSplitButton splitbtn = OriginalButton as FlexToolBarSplitButton;
                if (null != splitbtn)
                {
                    splitbtn.DefaultButton = value;
                }

                if (m_DefaultButton == value)
                {
                    return;
                }

                m_DefaultButton = value;

                // The default can drive the icon, so the size of the parent container is
                // recomputed.
                ReCalculateSize();

                if (null != DefaultButtonChangedEvent)
                {
                    ItemChangedEventArgs e = new ItemChangedEventArgs();
                    // OldSelectedItem receives the original split button, which is null when this
                    // instance is not a clone.
                    e.OldSelectedItem = splitbtn;
                    e.NewSelectedItem = m_DefaultButton;

                    DefaultButtonChangedEvent(null, e);
                }
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Category("Image")]
        public override ImageSource Icon
        {
            get
            {
                // Checked in order: a clone's original, then the default button's icon when
                // UseDefaultButtonIcon is on, then the button's own icon.
                if (null != OriginalButton)
                {
                    return OriginalButton.Icon;
                }

                if (UseDefaultButtonIcon && null != DefaultButton)
                {
                    // Only a FlexToolBarBaseButton default with a non-null icon is used; any other
                    // default falls through to base.Icon.
                    FlexToolBarBaseButton btn = DefaultButton as FlexToolBarBaseButton;
                    if (null != btn && null != btn.Icon)
                    {
                        return btn.Icon;
                    }
                }

                return base.Icon;
            }
            set
            {
                base.Icon = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public DropDownButton DropDownButton
        {
            get
            {
                return m_DropDown;
            }
        }

        protected System.Windows.Rect PushButtonArea
        {
            get
            {
                // Equal to the border rectangle, which includes the arrow strip;
                // OnMouseLeftButtonUp excludes the arrow separately.
                Rect border = GetBorder();
                if (border.IsEmpty)
                {
                    return Rect.Empty;
                }

                return border;
            }
        }

        protected double GetIconSize()
        {
            // Text-only buttons have no icon, so the size is 0.
            double icon_size = (Appearence != ToolBarItemDisplayStyle.Text) ? IconSize : 0;

            // Shrinks the icon to 80% while the left button is held on the push part, not on the
            // arrow, to show a pressed look; IconSize 32 gives 25.6.
            if (LeftDown && false == m_DropDown.Hit)
            {
                icon_size *= 0.8;
            }

            return icon_size;
        }

        protected double GetFontSize()
        {
            double font_size = FontSize;

            if (AlignVertical)
            {
                // Vertical text is scaled by the frame's XYRatio, matching the scale
                // MeasurePushButtonSize applies when the parent is docked LEFT or RIGHT.
                font_size *= TallaTorDockingManager.MDIParent.XYRatio;
            }

            // Same pressed shrink as the icon; font size 12 becomes 9.6.
            if (LeftDown && false == m_DropDown.Hit)
            {
                font_size *= 0.8;
            }

            return font_size;
        }

        /// <summary>
        /// Gives the laid-out text size after ampersands are removed, or 0 by 0 when Text is null.
        /// </summary>
        protected System.Windows.Size GetTextAreaSize()
        {
            double textw = 0;
            double texth = 0;

            if (Text != null)
            {
                string t = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref t);

                double font_size = GetFontSize();

                Typeface ft1 = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
                Typeface ft2 = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);

                FormattedText formattext = new FormattedText(
                      t,
                      System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                      FlowDirection.LeftToRight,
                      (Hit && IsEnabled && false == m_DropDown.Hit) ? ft1 : ft2,
                      font_size,
                      FontBrush
                      );

                formattext.TextAlignment = TextAlignment.Left;
                formattext.Trimming = TextTrimming.WordEllipsis;

                if (AlignVertical)
                {
                    // Vertical text is drawn rotated by 90 degrees, so width and height swap.
                    textw = formattext.Height;
                    texth = formattext.Width;
                }
                else
                {
                    textw = formattext.Width;
                    texth = formattext.Height;
                }
            }

            return new Size(textw, texth);
        }

        internal virtual System.Windows.Rect TextArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            bool bDesignMode = DesignMode;

            // At runtime an unparented button has no layout.
            if (false == bDesignMode)
            {
                if (null == Parent)
                {
                    return Rect.Empty;
                }
            }

            if (null == Text)
            {
                return Rect.Empty;
            }

            double icon_width = dIconSize;
            double icon_height = dIconSize;

            // The arrow strip is added to the icon block along the flow axis, so centring treats
            // icon plus arrow as one unit.
            if (Appearence != ToolBarItemDisplayStyle.Text)
            {
                if ( AlignVertical )
                {
                    icon_height += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
                else
                {
                    icon_width += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
            }
            
            Size s = MeasurePushButtonSize(ParentDockStyle);
            if( s.IsEmpty )
            {
                return Rect.Empty;
            }

            // ============ push button ============
            bool bAlignVertical = AlignVertical;
            bool bAlignLeft = (HorizontalTextAlignment == HorizontalAlignment.Left);

            // Left alignment pins the push part 5 from the left; otherwise it is centred. Width 60
            // with a push width of 50 gives left 5 either way.
            Rect PushButton = new Rect(bAlignLeft ? 5 : (Width - s.Width) / 2, (Height - s.Height) / 2, s.Width, s.Height);

            // ============ text area ============
            Rect rectTextArea = System.Windows.Rect.Empty;

            if ( Appearence == ToolBarItemDisplayStyle.Text)
            {
                if( bAlignVertical )
                {
                    rectTextArea = new Rect(PushButton.Left + ( bAlignLeft ? 0 : (PushButton.Width - dTextAreaWidth) / 2),
                                            PushButton.Top + (PushButton.Height - dTextAreaHeight - SystemManager.FlexParameters.SplitDropDownButtonThickness - 5) / 2,
                                            dTextAreaWidth, dTextAreaHeight);
                }
                else
                {
                    // Text-only centring subtracts the arrow strip so the text sits centred in
                    // what remains. Push width 80, text 40 and thickness 12 give an offset of (80
                    // - 40 - 17) / 2 = 11.5.
                    rectTextArea = new Rect(PushButton.Left + ( bAlignLeft ? 0 : (PushButton.Width - dTextAreaWidth - SystemManager.FlexParameters.SplitDropDownButtonThickness - 5) / 2),
                                            PushButton.Top + (PushButton.Height - dTextAreaHeight) / 2,
                                            dTextAreaWidth, dTextAreaHeight);
                }
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        rectTextArea = Rect.Empty;
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        rectTextArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : (PushButton.Width - dTextAreaWidth) / 2),
                                                PushButton.Top + (PushButton.Height - dTextAreaHeight) / 2,
                                                dTextAreaWidth, dTextAreaHeight);
                        break;
                    // Image-only buttons have no text rectangle.
                    case ToolBarItemDisplayStyle.Image:
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                rectTextArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : (PushButton.Width - dTextAreaWidth) / 2),
                                                        PushButton.Top + (PushButton.Height - dTextAreaHeight) / 2,
                                                        dTextAreaWidth, 
                                                        dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageAboveText:
                                // Icon block and text are stacked with a 5 gap and centred as one
                                // column; the text starts dIconSize + 5 below the block top.
                                rectTextArea = new Rect(PushButton.Left + (PushButton.Width - dTextAreaWidth) / 2,
                                                        PushButton.Top + (PushButton.Height - icon_height - dTextAreaHeight - 5) / 2 + dIconSize + 5,
                                                        dTextAreaWidth, 
                                                        dTextAreaHeight);
                                break;
                            case TextImageRelation.TextAboveImage:
                                rectTextArea = new Rect(PushButton.Left + (PushButton.Width - dTextAreaWidth) / 2,
                                                        PushButton.Top + (PushButton.Height - icon_height - dTextAreaHeight - 5) / 2,
                                                        dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageBeforeText:
                                // The text follows the icon by dIconSize + 5; the centring uses
                                // icon_width, which includes the arrow strip.
                                rectTextArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : ((PushButton.Width - dTextAreaWidth - icon_width - 5) / 2)) + dIconSize + 5,
                                                        PushButton.Top + (PushButton.Height - dTextAreaHeight) / 2,
                                                        dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.TextBeforeImage:
                                rectTextArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : ((PushButton.Width - dTextAreaWidth - icon_width - 5) / 2)),
                                                        PushButton.Top + (PushButton.Height - dTextAreaHeight) / 2,
                                                        dTextAreaWidth, dTextAreaHeight);
                                break;
                        }
                        break;
                }
            }

            return rectTextArea;
        }

        internal virtual System.Windows.Rect IconArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            // Text-only buttons draw no icon, so the rectangle is empty.
            if (Appearence == ToolBarItemDisplayStyle.Text)
            {
                return Rect.Empty;
            }

            Size s = MeasurePushButtonSize(ParentDockStyle);
            if (s.IsEmpty)
            {
                return Rect.Empty;
            }

            double icon_width = dIconSize;
            double icon_height = dIconSize;

            if (Appearence != ToolBarItemDisplayStyle.Text)
            {
                if (AlignVertical)
                {
                    icon_height += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
                else
                {
                    icon_width += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
            }
            else
            {
                if (AlignVertical)
                {
                    dTextAreaHeight += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
                else
                {
                    dTextAreaWidth += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
            }

            // ============ push button ============
            bool bAlignLeft = (HorizontalTextAlignment == HorizontalAlignment.Left);
            Rect PushButton = new Rect(bAlignLeft ? 5 : (Width - s.Width) / 2, (Height - s.Height) / 2, s.Width, s.Height);

            // ============ icon ============
            Rect rectIconArea = System.Windows.Rect.Empty;
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    rectIconArea = Rect.Empty;
                    break;
                case ToolBarItemDisplayStyle.Text:
                    return Rect.Empty;
                case ToolBarItemDisplayStyle.Image:
                    // Centred with icon_width or icon_height, which include the arrow strip, so
                    // the icon sits before the arrow while keeping its dIconSize square.
                    rectIconArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : (PushButton.Width - icon_width) / 2),
                                            PushButton.Top + (PushButton.Height - icon_height) / 2, dIconSize, dIconSize);
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            rectIconArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : (PushButton.Width - icon_width) / 2),
                                                    PushButton.Top + (PushButton.Height - icon_height) / 2, dIconSize, dIconSize);
                            break;
                        case TextImageRelation.ImageAboveText:
                            rectIconArea = new Rect(PushButton.Left + (PushButton.Width - icon_width) / 2,
                                                    PushButton.Top + (PushButton.Height - icon_height - dTextAreaHeight - 5) / 2, dIconSize, dIconSize);
                            break;
                        case TextImageRelation.TextAboveImage:
                            // The icon is placed after the text height plus a 5 gap within the
                            // stacked column.
                            rectIconArea = new Rect(PushButton.Left + (PushButton.Width - icon_width) / 2,
                                                    PushButton.Top + (PushButton.Height - icon_height - dTextAreaHeight - 5) / 2 + dTextAreaHeight + 5, dIconSize, dIconSize);
                            break;
                        case TextImageRelation.ImageBeforeText:
                            rectIconArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : ((PushButton.Width - icon_width - dTextAreaWidth - 5) / 2)),
                                                    PushButton.Top + (PushButton.Height - icon_height) / 2, dIconSize, dIconSize);
                            break;
                        case TextImageRelation.TextBeforeImage:
                            // The icon follows the text by dTextAreaWidth + 5.
                            rectIconArea = new Rect(PushButton.Left + (bAlignLeft ? 0 : ((PushButton.Width - icon_width - dTextAreaWidth - 5) / 2)) + dTextAreaWidth + 5,
                                                    PushButton.Top + (PushButton.Height - icon_height) / 2, dIconSize, dIconSize);
                            break;
                    }
                    break;
            }

            return rectIconArea;
        }
    }
}
