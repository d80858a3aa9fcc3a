/*
 * Implements a hand-drawn WPF menu entry that can sit in a top-level menu bar (a FlexMenu or
 * SearchResultItem parent) or in a drop-down or context menu, and renders differently in each.
 * When the element is first initialized, the entries of a leading FlexSubMenu child are moved into
 * Items, and the item sizes itself from MeasureSize. MeasureSize adds text, icon, shortcut text
 * and fixed padding into one box. TextArea and IconArea centre that box in the item to place the
 * text and the icon. Mouse, keyboard and focus overrides forward the event to
 * TallaTorUtil.ExecuteCommand with CommandID. The Hit state drives the border and its animation,
 * and clipping and hit testing are limited to VisibleArea when that area is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;

using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;


using System.Windows.Interop;


using TallaTor;

namespace TallaTor
{
    /// <summary>
    /// Members used here but not declared here, such as m_Border, Items, m_bHit, VisibleArea,
    /// VisibleSubMenu, Refresh and GetBorder, come from the BaseDropDownButton chain. The border,
    /// the layout and the hit logic below all depend on their behaviour.
    /// </summary>
    [DesignTimeVisible(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public class FlexMenuItem : BaseDropDownButton
    {
        /// <summary>
        /// Hands the wrapped button to the base constructor. While OriginalButton is set, the
        /// Appearence getter returns that button's style instead of working one out from Text and
        /// Icon. The caption starts as "MenuItem" until a caller replaces it.
        /// </summary>
        public FlexMenuItem(FlexToolBarBaseButton originalButton)
            : base(originalButton)
        {
            Text = "MenuItem";
        }

        /// <summary>
        /// Parameterless form, so the element can be created from markup. It gives the same default
        /// caption as the wrapping constructor.
        /// </summary>
        public FlexMenuItem()
        {
            Text = "MenuItem";
        }

        /// <summary>
        /// Runs once per type. It makes every FlexMenuItem focusable by default, which OnKeyDown
        /// needs in order to see the Enter key. It also points the default style key at this type,
        /// so theme lookup uses a FlexMenuItem style rather than the base button's style.
        /// </summary>
        static FlexMenuItem()
        {
            FocusableProperty.OverrideMetadata(typeof(FlexMenuItem), new UIPropertyMetadata(true));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexMenuItem),
                new FrameworkPropertyMetadata(typeof(FlexMenuItem)));

        }

        /// <summary>
        /// The base setup runs first, and the border look is then set on top of it. Background is
        /// transparent, the outline is 2 units wide with rounded corners, and the brush is the hit
        /// brush. UpdateBorder later changes the thickness, the corners and the brush, and it adds
        /// or removes the border from Children.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.Opacity = 1.0;

            //Set border brush
            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(2);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

            // The clip geometry is built from Width, Height and VisibleArea, so every size change
            // rebuilds it through UpdateClipRegion.
            this.SizeChanged += new SizeChangedEventHandler(MenuItem_SizeChanged);

            //If it has sub menu
            this.Initialized += new EventHandler(MenuItem_Initialized);
        }

        /// <summary>
        /// Does one-time setup after WPF reports the element as initialized. At run time, a
        /// FlexSubMenu in Children[0] gives up its entries to Items, and all children are then
        /// discarded. In design mode the children stay in place, so that MeasureOverride and
        /// ArrangeOverride can size them and lay them out on the design surface. The item then
        /// fixes its Width and Height from MeasureSize.
        /// </summary>
        protected void MenuItem_Initialized(object sender, EventArgs e)
        {
            // The flag is set further down, before the measuring step, so a repeated Initialized
            // event skips both the child transfer and the resize.
            if (DoneFlexInitialization)
                return;

            // Clipping is turned off in design mode so that FlexSubMenu children arranged beside
            // or below the item (see ArrangeOverride) are not cut off at its bounds.
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
            }

            int childCount = this.Children.Count;

            if (childCount > 0)
            {
                // Only run time moves the children. Design mode keeps them so they can be edited
                // where they are declared.
                if (!DesignMode)
                {
                    // If have sub menu, sub menu is child 0.
                    UIElement child0 = this.Children[0];

                    if (child0 is FlexSubMenu)
                    {
                        IsSubMenu = true;
                        FlexSubMenu subMenu = child0 as FlexSubMenu;
                        // The entries are copied into an array before subMenu.Children is cleared,
                        // so clearing the FlexSubMenu does not empty the list that is handed to
                        // Items.
                        int count = subMenu.Items.Count();
                        UIElement[] items = new UIElement[count];
                        subMenu.Items.CopyTo(items, 0);
                        Items.AddRange(items);
                        subMenu.Children.Clear();
                    }
                    // Every child is removed at run time, including any child other than a leading
                    // FlexSubMenu. After this, Children holds only what UpdateBorder adds later.
                    this.Children.Clear();
                }
            }
            else if (Items.Count() > 0)
                IsSubMenu = true;

            // The else branch above also sets IsSubMenu when there were no children but Items
            // already held entries. IsSubMenu decides in OnMouseLeftButtonUp whether a click runs
            // the secondary composite commands.
            DoneFlexInitialization = true;

            // Inside a FlexDropDownMenu the item is measured as a one-line row. The row has room
            // for shortcut text and the submenu arrow. The docking argument is not read by this
            // class's MeasureSize.
            bool bDropDown = this.Parent is FlexDropDownMenu;

            Size size = MeasureSize(bDropDown, FLEX_DOCKING_ALIGN.NONE);

            if (size.IsEmpty)
                return;

            // Explicit Width and Height are required here, because ArrangeOverride arranges
            // nothing while either value is NaN.
            Width = size.Width;
            Height = size.Height;
        }

        protected void MenuItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the clip in step with the new size, because UpdateClipRegion builds its
            // rounded rectangle from Width and Height.
            UpdateClipRegion();
        }
        /// <summary>
        /// Does no arranging until Width and Height are set explicitly, and it returns finalSize
        /// unchanged on every path. The border is placed at the GetBorder rectangle. In design mode
        /// each sized FlexSubMenu child is placed next to the item. For a FlexMenu parent, an item
        /// 80 by 24 puts its submenu at (0, 24), directly below. For a FlexSubMenu or
        /// ContextMenuDropDown parent, the submenu goes at (77, 0), to the right with a 3-unit
        /// overlap.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Double.IsNaN(Width) || Double.IsNaN(Height))
                return (finalSize);

            // This marks the element as having passed its first measure once it has real
            // dimensions.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            //Arrange border
            if (m_Border.Parent != null)
            {
                // The same GetBorder rectangle is used by MeasureOverride and as the fill area in
                // DrawNormalMenuItem, so the outline and the background line up.
                Rect brect = GetBorder();
                if (!brect.IsEmpty)
                {
                    m_Border.Arrange(brect);
                }
            }

            if (DesignMode)
            {
                foreach (FrameworkElement subMenu in this.Children)
                {
                    if (subMenu == null)
                        continue;

                    // Children without an explicit size are skipped. In design mode
                    // MeasureOverride gives each FlexSubMenu a size, so those children are
                    // normally placed on a later pass.
                    if (Double.IsNaN(subMenu.Width) || Double.IsNaN(subMenu.Height))
                        continue;

                    // Only FlexSubMenu children get a position. Any other child stays unarranged.
                    if (!(subMenu is FlexSubMenu))
                        continue;

                    if (this.Parent is FlexMenu)
                    {
                        subMenu.Arrange(new Rect(0, Height, subMenu.Width, subMenu.Height));
                    }
                    else if (this.Parent is FlexSubMenu)
                    {
                        subMenu.Arrange(new Rect(Width - 3, 0, subMenu.Width, subMenu.Height));
                    }
                    else if (this.Parent is ContextMenuDropDown)
                    {
                        subMenu.Arrange(new Rect(Width - 3, 0, subMenu.Width, subMenu.Height));
                    }
                }
            }
            return (finalSize);
        }

        /// <summary>
        /// Sizes the border to the GetBorder rectangle with a zero margin, so the rectangle that
        /// ArrangeOverride later passes fits it exactly. In design mode each FlexSubMenu child gets
        /// its own measured Width and Height, which is what lets ArrangeOverride place it. The
        /// desired size itself is left to the base class.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            //Measure Border if need
            if (m_Border.Parent != null)
            {
                Rect brect = GetBorder();
                if (!brect.IsEmpty)
                {
                    m_Border.InvalidateMeasure();
                    m_Border.Width = brect.Width;
                    m_Border.Height = brect.Height;
                    m_Border.Margin = new Thickness(0);
                }
            }
            if (DesignMode)
            {
                foreach (FrameworkElement child in this.Children)
                {
                    if (child is FlexSubMenu)
                    {
                        FlexSubMenu subMenu = child as FlexSubMenu;
                        // The FlexSubMenu's own MeasureSize decides its size, and a non-empty
                        // result is written straight into Width and Height.
                        Size size = subMenu.MeasureSize();

                        if (!size.IsEmpty)
                        {
                            subMenu.InvalidateMeasure();
                            subMenu.Width = size.Width;
                            subMenu.Height = size.Height;
                            subMenu.Margin = new Thickness(0);
                        }
                    }
                }
            }
            return base.MeasureOverride(availableSize);
        }

        #region Events
        /// <summary>
        /// WPF raises the Initialized event from base.OnInitialized, so MenuItem_Initialized, if
        /// already hooked by Initialize, runs before the INITIALIZE command is dispatched.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.INITIALIZE, e);
        }

        /// <summary>
        /// Hit is set before the base handler and the command. The Hit setter updates the border
        /// and starts the hover animation, and the MOUSE_ENTER handler then sees Hit already true.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Hit = true;
            base.OnMouseEnter(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_ENTER, e);
        }
        /// <summary>
        /// Clears the stored hover flag. While a submenu is visible, the Hit getter still reports
        /// true, so the item stays highlighted after the pointer leaves it.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;
            base.OnMouseLeave(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_LEAVE, e);
        }

     
        /// <summary>
        /// Each input and focus override from here through OnLostKeyboardFocus calls the base
        /// handler first. It then dispatches the matching COMMAND_EVENT with this item's CommandID
        /// and the original arguments.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_MOVE, e);
        }

        /// <summary>
        /// A redraw is requested first so that the pressed-state shrink (LeftDown) is drawn again.
        /// Only items that are not submenu holders run their secondary composite commands on
        /// release. The general MOUSE_UP dispatch happens in OnMouseUp instead.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Refresh();
            base.OnMouseLeftButtonUp(e);

            if( IsSubMenu == false)
                ExecuteSecondaryCompositeCommands();
           
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_DOWN, e);
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_UP, e);
        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.MOUSE_WHEEL, e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.KEY_UP, e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.LOST_FOCUS, e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.GOT_FOCUS, e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter acts like a click, raising the click with null arguments and redrawing. Unlike
            // the other handlers, the KEY_DOWN command here is dispatched before the base handler
            // runs.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                RaiseClickEvent(null);
                Refresh();

            }
            TallaTor.TallaTorUtil.ExecuteCommand(this, CommandID, TallaTor.COMMAND_EVENT.KEY_DOWN, e);
            base.OnKeyDown(e);
        }

        #endregion

        #region Protected Methods (Calculation)
        /// <summary>
        /// Chooses the layout by parent type. Under a FlexMenu or SearchResultItem the item is
        /// drawn as a bar button, with text and icon centred according to Relation. Any other
        /// parent, including none, gets the drop-down row layout.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent is FlexMenu || this.Parent is SearchResultItem)
                DrawNormalMenuItem(drawingContext);
            else
                DrawDropDownMenuItem(drawingContext);
        }
        /// <summary>
        /// Draws the bar-style button. At run time it draws only under a bar parent. When enabled,
        /// it fills the GetBorder rectangle with rounded corners, using a gold gradient for a
        /// checked item, or for an item whose submenu is open in design mode, and Background
        /// otherwise. A disabled item gets no fill. It then measures the caption and passes the
        /// measured size to DrawText and DrawIcon for placement.
        /// </summary>
        protected void DrawNormalMenuItem(DrawingContext drawingContext)
        {
            if (Width == 0 || Height == 0)
                return;

            if (!DesignMode && (this.Parent == null || !(
                    this.Parent is FlexMenu || this.Parent is SearchResultItem
                    )))
                return;

            //Draw frame
            if (this.IsEnabled)
            {
                //Fill Color With Gradient
                if (Checked || (DesignMode && VisibleSubMenu != null))
                {
                    // Top-to-bottom gradient with three stops at 0, 0.5 and 1, so the lighter
                    // middle colour falls on the vertical centre of the button.
                    LinearGradientBrush fillColor = new LinearGradientBrush();

                    Color startColor = Colors.Gold;
                    Color middleColor = Colors.LightGoldenrodYellow;
                    Color endColor = Colors.Goldenrod;

                    fillColor.StartPoint = new Point(0.5, 0);
                    fillColor.EndPoint = new Point(0.5, 1);

                    fillColor.GradientStops.Add(new GradientStop(startColor, 0.0));
                    fillColor.GradientStops.Add(new GradientStop(middleColor, 0.5));
                    fillColor.GradientStops.Add(new GradientStop(endColor, 1.0));

                    Rect realRect = GetBorder();

                    RectangleGeometry roundRect = new RectangleGeometry(
                        realRect,
                        SystemInformation.ButtonCornerRadius,
                        SystemInformation.ButtonCornerRadius
                        );
                    drawingContext.DrawGeometry(fillColor, null, roundRect);

                }
                else
                {
                    Rect realRect =  GetBorder();
                    RectangleGeometry roundRect = new RectangleGeometry(
                        realRect,
                        SystemInformation.ButtonCornerRadius,
                        SystemInformation.ButtonCornerRadius);

                    drawingContext.DrawGeometry(Background, null, roundRect);

                }
            }

            double fontSize = FontSize;
            // A missing icon counts as zero size, so the centring maths in TextArea and IconArea
            // leaves no room for it.
            double iconSize = Icon != null ? IconSize : 0;

            // While pressed, text and icon shrink to 80%. For example, a 12 font and a 16 icon
            // become 9.6 and 12.8. TextArea and IconArea keep them centred, because their outer
            // box still comes from the unscaled MeasureSize.
            if (LeftDown)
            {
                fontSize *= 0.8;
                iconSize *= 0.8;
            }

            double textAreaWidth = 0;
            double textAreaHeight = 0;
            if (Text != null)
            {
                string text = Text.ToString();
                // The ampersand is stripped from a local copy taken by ref, so the Text property
                // itself is not changed.
                TallaTorUtil.RemoveAmpersand(ref text);

                Typeface typeface = new Typeface(
                                this.Font,
                                this.FontStyle,
                                this.FontWeight, // Bold 
                                FontStretches.Normal);

                // The culture and flow direction are fixed, so measurement does not depend on the
                // current UI culture.
                FormattedText ft = new FormattedText(
                                    text,
                                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                    FlowDirection.LeftToRight,
                                    typeface,
                                    fontSize,
                                    this.FontBrush
                                    );

                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;

                // Only the measured width and height leave this block. DrawText builds its own
                // FormattedText again with hover and enabled styling.
                textAreaWidth = ft.Width;
                textAreaHeight = ft.Height;
            }

            // Text is drawn before the icon, so with the Overlay relation the icon is painted on
            // top of the text.
            DrawText(drawingContext, textAreaWidth, textAreaHeight, fontSize, iconSize);

            DrawIcon(drawingContext, textAreaWidth, textAreaHeight, fontSize, iconSize);
        }

        /// <summary>
        /// Draw Text
        /// </summary>
        protected void DrawText(DrawingContext drawingContext, 
            double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            // Gets its rectangle from TextArea. An empty rectangle means nothing is drawn, for
            // example with the Image style or when there is no parent at run time. The caption is
            // drawn SemiBold while hovered and enabled. It uses gray text when disabled, except in
            // customization mode, where the normal brush is kept.
            bool bDesignMode = DesignMode;
            if (!bDesignMode && this.Parent == null)
                return;

            Rect rectText = TextArea(dTextAreaWidth, dTextAreaHeight, dIconSize);

            if(rectText.IsEmpty)
                return ;

            string text = Text.ToString();

            TallaTorUtil.RemoveAmpersand(ref text);

            Typeface typefaceBold = new Typeface(
                                    this.Font,
                                    this.FontStyle,
                                    FontWeights.SemiBold,
                                    FontStretches.Normal);

            Typeface typefaceNormal = new Typeface(
                    this.Font,
                    this.FontStyle,
                    this.FontWeight,
                    FontStretches.Normal);

            FormattedText ft = new FormattedText(
                                 text,
                                 System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                 FlowDirection.LeftToRight,
                                 (Hit && this.IsEnabled) ? typefaceBold : typefaceNormal,
                                 dFontSize,
                                 (this.IsEnabled || TorsaVoToolItemManager.CustomizationMode) ? this.FontBrush : SystemColors.GrayTextBrush
                                 );

            // With Left alignment the text starts at the rectangle's top-left corner. Otherwise
            // centred FormattedText is laid out around its origin x, so the origin is the midpoint
            // of the rectangle.
            ft.TextAlignment = HorizontalTextAlignment == HorizontalAlignment.Left ? TextAlignment.Left : TextAlignment.Center;
            ft.Trimming = TextTrimming.WordEllipsis;


            double xPos = 0;
            double yPos = 0;
            if (HorizontalTextAlignment == HorizontalAlignment.Left)
            {
                xPos = rectText.Left;
                yPos = rectText.Top;
            }
            else
            {
                xPos = (rectText.Right + rectText.Left) / 2;
                // This works out to rectText.Top. For example, with Top 10 and Height 16, (10 +
                // 26) / 2 - 8 = 10. So both branches share the same vertical position.
                yPos = (rectText.Top + rectText.Bottom) / 2 - rectText.Height / 2;
            }

            drawingContext.DrawText(ft, new Point(xPos, yPos));
        }

        /// <summary>
        /// Draw Icon
        /// </summary>
        protected void DrawIcon(DrawingContext drawingContext,
            double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            // IconArea returns an empty rectangle when there is no icon or the style hides it, and
            // in that case nothing is drawn.
            Rect iconLocation = IconArea(dTextAreaWidth, dTextAreaHeight, dIconSize);

            if(iconLocation.IsEmpty)
                return;

            // A disabled icon is drawn at half opacity. The push is undone by the matching Pop
            // below, so the opacity does not leak into later drawing calls.
            if (!this.IsEnabled)
                drawingContext.PushOpacity(0.5);

            drawingContext.DrawImage(Icon, iconLocation);

            if (!this.IsEnabled)
                drawingContext.Pop();
        }

        /// <summary>
        /// Get the  desired size of MenuItem
        /// </summary>
        /// <returns></returns>
        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            // Returns the item's desired size in whole units. Text is measured SemiBold, the
            // weight DrawText uses while hovered, so a hovered caption does not need more room.
            // Each axis gets 10 units of padding, and a side-by-side or stacked text and icon get
            // a further 5-unit gap. Drop-down rows are measured as one line and get extra width
            // for the shortcut text and the arrow. For example, text 50 by 16 with a 16 icon and
            // ImageBeforeText measures 81 by 26 in a bar.
            Typeface typeface = new Typeface(
                                               this.Font,
                                               this.FontStyle,
                                               FontWeights.SemiBold,
                                               FontStretches.Normal);

            double textWidth = 0;
            double textHeight = 0;
            if (Text != null)
            {
                string text = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref text);

                // Drop-down rows are drawn on a single line by DrawMenuItem, so line breaks are
                // removed and the measure is limited to one line to match.
                if (bDropDown)
                    TallaTorUtil.RemoveNewLine(ref text);

                FormattedText ft = new FormattedText(
                                       text,
                                       System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                       FlowDirection.LeftToRight,
                                       typeface,
                                       FontSize,
                                       FontBrush
                                       );

                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;
                if (bDropDown)
                    ft.MaxLineCount = 1;

                textWidth = ft.Width;
                textHeight = ft.Height;
            }

            double iconWidth = 0, iconHeight = 0;
            if (Icon != null)
            {
                iconWidth = IconSize;
                iconHeight = IconSize;
            }

            double width = 0;
            double height = 0;

            // Size depends on the display style. When OriginalButton is null, Appearence returns a
            // stored value only if both Text and Icon are set, so the single-content branches of
            // None are reached through an original button.
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    if (Text == null && Icon != null)
                    {
                        width = iconWidth + 10;
                        height = iconHeight + 10;
                    }
                    else if (Text != null && Icon == null)
                    {
                        width = textWidth + 10;
                        height = textHeight + 10;
                    }
                    else if (Text != null && Icon != null)
                    {
                        if (bDropDown)
                        {
                            width = textWidth + iconWidth + 15;
                            height = Math.Max(textHeight, iconHeight) + 10;

                        }
                        else
                        {
                            switch (Relation)
                            {
                                case TextImageRelation.Overlay:
                                    width = Math.Max(textWidth, iconWidth) + 10;
                                    height = Math.Max(textHeight, iconHeight) + 10;
                                    break;
                                case TextImageRelation.ImageAboveText:
                                case TextImageRelation.TextAboveImage:
                                    width = Math.Max(textWidth, iconWidth) + 10;
                                    height = textHeight + iconHeight + 15;
                                    break;
                                case TextImageRelation.ImageBeforeText:
                                case TextImageRelation.TextBeforeImage:
                                    width = textWidth + iconWidth + 15;
                                    height = Math.Max(textHeight, iconHeight) + 10;
                                    break;
                            } //switch
                        } //else
                    } //else if
                    else
                    {
                        // With neither text nor an icon, the item takes the default toolbar button
                        // size instead of bare padding.
                        width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                        height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    break;
                case ToolBarItemDisplayStyle.Text:
                    width = textWidth + 10;
                    height = textHeight + 10;
                    break;
                case ToolBarItemDisplayStyle.Image:
                    // Drop-down rows show their caption even in Image style, so the text width is
                    // kept here.
                    if (bDropDown)
                    {
                        width = textWidth + iconWidth + 15;
                        height = Math.Max(textHeight, iconHeight) + 10;
                    }
                    else
                    {
                        width = iconWidth + 10;
                        height = iconHeight + 10;
                    }
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    if (bDropDown)
                    {
                        width = textWidth + iconWidth + 15;
                        height = Math.Max(textHeight, iconHeight) + 10;
                    }
                    else
                    {
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                width = Math.Max(textWidth, iconWidth) + 10;
                                height = Math.Max(textHeight, iconHeight) + 10;
                                break;
                            case TextImageRelation.ImageAboveText:
                            case TextImageRelation.TextAboveImage:
                                width = Math.Max(textWidth, iconWidth) + 10;
                                height = textHeight + iconHeight + 15;
                                break;
                            case TextImageRelation.ImageBeforeText:
                            case TextImageRelation.TextBeforeImage:
                                width = textWidth + iconWidth + 15;
                                height = Math.Max(textHeight, iconHeight) + 10;
                                break;
                        }

                    }
                    break;
            } //switch

            // A CommandID of -1 skips the command lookup. In a drop-down row with a key gesture,
            // the shortcut text is measured with the same SemiBold face, and its width plus a
            // 10-unit gap is added.
            if (CommandID != -1)
            {
                TorsaVoCommand command;
                if (bDropDown && TorsaVoCommandManager.TryGetCommand(CommandID, out command) &&
                    command.InputKeyGesture != null)
                {
                    string text = TorsaVoCommandManager.CompositeKeyForKeyGesture(
                        command.InputKeyGesture.Key, command.InputKeyGesture.Modifiers);

                    FormattedText formattedText = new FormattedText(
                                           text,
                                           System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                           FlowDirection.LeftToRight,
                                           typeface,
                                           FontSize,
                                           FontBrush
                                           );
                    formattedText.TextAlignment = TextAlignment.Left;
                    formattedText.Trimming = TextTrimming.WordEllipsis;
                    formattedText.MaxLineCount = 1;
                    width += formattedText.Width + 10;
                }
            }

            // The extra 25 units keep the right edge clear for the submenu arrow. DrawMenuItem
            // draws that arrow 6 units wide, 5 units from the edge, with the shortcut text just
            // left of it.
            if (bDropDown)
                width += 25;

            // Rounding up keeps Width and Height whole. For example, 80.4 by 25.2 becomes 81 by
            // 26.
            return
                new Size(Math.Ceiling(width), Math.Ceiling(height));
        }

        /// <summary>
        /// Size changed, arrange sub menus again
        /// </summary>
        protected override void ReCalculateSize()
        {
            // While layout is suspended, the method only records that a relayout is owed and
            // returns. Otherwise it asks the parent FlexMenu or FlexDropDownMenu to remeasure. The
            // parent is resized and refreshed only when its measured width or height differs from
            // its current one.
            if (SuspendLayout)
            {
                m_bNeedRelayout = true;
                return;
            }

            // The size is captured so that, after the parent step, an item whose own dimensions
            // did not change is still redrawn through Refresh.
            double oldWidth = Width, oldHeight = Height;

            //If in menu
            if (this.Parent != null & this.Parent is FlexMenu)
            {
                FlexMenu menu = this.Parent as FlexMenu;
                Size topMenuSize = menu.MeasureSize();
                // An empty measurement or an unchanged size leaves the menu alone, so no Refresh
                // is triggered when nothing moved.
                if (!topMenuSize.IsEmpty &&
                    (menu.Width != topMenuSize.Width || menu.Height != topMenuSize.Height))
                {
                    menu.Width = topMenuSize.Width;
                    menu.Height = topMenuSize.Height;
                    menu.Refresh();
                }
            }
            else  // For drop down menu
            {
                // Drop-down parents follow the same rule as the top-level bar.
                if (this.Parent != null & this.Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu menu = this.Parent as FlexDropDownMenu;
                    Size topMenuSize = menu.MeasureSize();
                    if (!topMenuSize.IsEmpty)
                    {
                        {
                            if (menu.Width != topMenuSize.Width || menu.Height != topMenuSize.Height)
                            {
                                menu.Width = topMenuSize.Width;
                                menu.Height = topMenuSize.Height;
                                menu.Refresh();
                            }
                        }
                    }
                }
            }

            // This branch redraws the item when its own size is unchanged after the parent step.
            if (oldWidth == Width && oldHeight == Height)
            {
                Refresh();
            }
        }
        #endregion

        #region Internal Methods 

        /// <summary>
        /// Builds the clip so that only VisibleArea is drawn. In design mode, or when VisibleArea
        /// is empty, there is no clip at all. With no submenu shown, the clip is the item's full
        /// rectangle with 5-unit corners, intersected with VisibleArea. For example, a 100 by 24
        /// item with VisibleArea (0, 0, 60, 24) shows its left 60 units with only the left corners
        /// rounded. With a submenu shown, the clip is the plain VisibleArea rectangle.
        /// </summary>
        internal override void UpdateClipRegion()
        {
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
                return;
            }

            if (VisibleSubMenu == null)
            {
                Rect visible = VisibleArea;

                if (visible.IsEmpty)
                {
                    this.ClipToBounds = false;
                    this.Clip = null;
                    this.VisualClip = null;
                }
                else
                {
                    this.ClipToBounds = true;
                    RectangleGeometry normalGeometry = new RectangleGeometry(
                        new Rect(new Size(Width, Height)),
                        5, 5);

                    RectangleGeometry visibleGeometry = new RectangleGeometry(VisibleArea);

                    // The intersection keeps the rounded corners wherever they fall inside the
                    // visible part.
                    PathGeometry finalGeometry = Geometry.Combine(normalGeometry, visibleGeometry, GeometryCombineMode.Intersect, null);
                    this.Clip = finalGeometry;
                    this.VisualClip = finalGeometry;
                    
                }
            }
            else
            {
                if (VisibleArea.IsEmpty)
                {
                    this.ClipToBounds = false;
                    this.Clip = null;
                    this.VisualClip = null;
                }
                else
                {
                    // With a submenu open, the item is cut to the bare visible rectangle without
                    // rounding.
                    this.ClipToBounds = true;
                    RectangleGeometry visibleGeometry = new RectangleGeometry(VisibleArea);
                    this.Clip = visibleGeometry;
                    this.VisualClip = visibleGeometry;
                }
            }
        }

        /// <summary>
        /// Setting the flag redraws the outline immediately through UpdateBorder instead of waiting
        /// for the next hover change.
        /// </summary>
        internal override bool AlwaysShowBorder
        {
            get
            {
                return base.AlwaysShowBorder;
            }
            set
            {
                base.AlwaysShowBorder = value;
                UpdateBorder();
            }
        }
        /// <summary>
        /// Sets the border's presence and look. In design mode it does nothing, not even the base
        /// step. The item selected during customization gets a 4-unit square outline with the hit
        /// brush. Otherwise the outline is 2 units wide and rounded. It is shown only when
        /// AlwaysShowBorder is set, or while hovered in customization mode, so plain hovering
        /// outside customization adds no outline. The hit brush is used while hovered and the
        /// checked brush otherwise.
        /// </summary>
        internal override void UpdateBorder()
        {
            if (DesignMode)
            {
                return;
            }
                

            if (TorsaVoToolItemManager.CustomizationMode &&
                TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
            {
                // The border is added only when it has no parent, because WPF does not allow an
                // element that already has a parent to be added again.
                if (m_Border.Parent == null)
                {
                    this.Children.Add(m_Border);
                }
                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

                if (AlwaysShowBorder || (Hit && TorsaVoToolItemManager.CustomizationMode))
                {
                    if (m_Border.Parent == null)
                    {
                        this.Children.Add(m_Border);
                    }

                    if (Hit)
                    {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    }
                    else
                    {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                    }
                }
                else
                {
                    // Hiding the border means taking it out of Children. MeasureOverride and
                    // ArrangeOverride skip it while its Parent is null.
                    this.Children.Remove(m_Border);
                }
            }


            base.UpdateBorder();
           
        }

        /// <summary>
        /// Places the caption for bar-style drawing. The outer box is the unscaled
        /// MeasureSize(false) result centred in Width and Height, and the text goes inside it
        /// according to style and Relation, with a 5-unit gap to the icon. For example, text 40 by
        /// 15 with a 16 icon and ImageAboveText measures 50 by 46. The icon's top is then (46 - 16
        /// - 15 - 5) / 2 = 5, and the text sits at (5, 26), 5 units below the icon.
        /// </summary>
        internal virtual Rect TextArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            bool bDesignMode = DesignMode;
            // At run time an item with no parent has no text area, which matches the parent check
            // in DrawText.
            if (!bDesignMode && this.Parent == null)
                return Rect.Empty;

            if (Text == null)
                return Rect.Empty;

            Size s = MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            if(s.IsEmpty)
                return Rect.Empty ;
            Rect rect = new Rect(
                                (Width - s.Width) / 2,
                                (Height - s.Height) / 2,
                                s.Width,
                                s.Height
                                );

            Rect rectText = Rect.Empty;
            // Without an icon, the text is centred whatever the style.
            if (Icon == null)
            {
                rectText = new Rect(
                    rect.Left + (rect.Width - dTextAreaWidth) / 2,
                    rect.Top + (rect.Height - dTextAreaHeight) / 2,
                                dTextAreaWidth, dTextAreaHeight);

                return rectText;

            }
            else //Has icon
            {
                switch (Appearence)
                {
                    // With an icon, the None style draws no text here, and Image returns at once.
                    case ToolBarItemDisplayStyle.None: //Default
                        rectText = Rect.Empty;
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        rectText = new Rect(
                            rect.Left + (rect.Width - dTextAreaWidth) / 2,
                            rect.Top + (rect.Height - dTextAreaHeight) / 2,
                            dTextAreaWidth, dTextAreaHeight);
                        break;
                    case ToolBarItemDisplayStyle.Image:
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                rectText = new Rect(
                                     rect.Left + (rect.Width - dTextAreaWidth) / 2,
                                     rect.Top + (rect.Height - dTextAreaHeight) / 2,
                                    dTextAreaWidth,
                                    dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageAboveText:
                                rectText = new Rect(
                                            rect.Left + (rect.Width - dTextAreaWidth) / 2,
                                             rect.Top + (rect.Height - dIconSize - dTextAreaHeight - 5) / 2 + dIconSize + 5,
                                            dTextAreaWidth,
                                            dTextAreaHeight);
                                break;
                            case TextImageRelation.TextAboveImage:
                                rectText = new Rect(
                                        rect.Left + (rect.Width - dTextAreaWidth) / 2,
                                         rect.Top + (rect.Height - dIconSize - dTextAreaHeight - 5) / 2,
                                        dTextAreaWidth,
                                        dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageBeforeText:
                                rectText = new Rect(
                                        rect.Left + (rect.Width - dTextAreaWidth - dIconSize - 5) / 2 + dIconSize + 5,
                                         rect.Top + (rect.Height - dTextAreaHeight) / 2,
                                        dTextAreaWidth,
                                        dTextAreaHeight);
                                break;
                            case TextImageRelation.TextBeforeImage:
                                rectText = new Rect(
                                        rect.Left + (rect.Width - dTextAreaWidth - dIconSize - 5) / 2,
                                        rect.Top + (rect.Height - dTextAreaHeight) / 2,
                                        dTextAreaWidth,
                                        dTextAreaHeight);
                                break;
                        }
                        break;

                }

            }
            return rectText;
        }

        /// <summary>
        /// Places the icon, mirroring TextArea. When there is no caption, the icon is centred
        /// whatever the style. The None and Text styles hide the icon, Image centres it, and
        /// ImageAndText arranges it against the text by Relation. Continuing the ImageAboveText
        /// example, a 50 by 46 item puts the 16 icon at (17, 5).
        /// </summary>
        internal virtual Rect IconArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            if (Icon == null)
                return Rect.Empty;

            Size s = MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            if(s.IsEmpty)
                return Rect.Empty;

            Rect rect = new Rect(
                                (Width - s.Width) / 2,
                                (Height - s.Height) / 2,
                                s.Width,
                                s.Height
                                );

            Rect rectIcon = Rect.Empty;
            if (Text == null)
            {
                rectIcon = new Rect(
                    rect.Left + (rect.Width - dIconSize) / 2,
                    rect.Top + (rect.Height - dIconSize) / 2,
                                dIconSize,
                               dIconSize);
                return rectIcon;

            }
            // These cases apply only when there is a caption. Text and None return or keep an
            // empty rectangle, so DrawIcon draws nothing.
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    rectIcon = Rect.Empty;
                    break;
                case ToolBarItemDisplayStyle.Text:
                    return Rect.Empty;
                case ToolBarItemDisplayStyle.Image:
                    rectIcon = new Rect(
                                rect.Left + (rect.Width - dIconSize) / 2,
                                rect.Top + (rect.Height - dIconSize) / 2,
                                dIconSize,
                               dIconSize);
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            rectIcon = new Rect(
                                        rect.Left + (rect.Width - dIconSize) / 2,
                                        rect.Top + (rect.Height - dIconSize) / 2,
                                        dIconSize,
                                        dIconSize);
                            break;
                        case TextImageRelation.ImageAboveText:
                            rectIcon = new Rect(
                                        rect.Left + (rect.Width - dIconSize) / 2,
                                        rect.Top + (rect.Height - dIconSize - dTextAreaHeight - 5) / 2,
                                        dIconSize,
                                        dIconSize);
                            break;
                        case TextImageRelation.TextAboveImage:
                            rectIcon = new Rect(
                                    rect.Left + (rect.Width - dIconSize) / 2,
                                    rect.Top + (rect.Height - dIconSize - dTextAreaHeight - 5) / 2 + dTextAreaHeight + 5,
                                    dIconSize,
                                    dIconSize);
                            break;
                        case TextImageRelation.ImageBeforeText:
                            rectIcon = new Rect(
                                    rect.Left + (rect.Width - dIconSize - dTextAreaWidth - 5) / 2,
                                    rect.Top + (rect.Height - dIconSize) / 2,
                                    dIconSize,
                                    dIconSize);
                            break;
                        case TextImageRelation.TextBeforeImage:
                            rectIcon = new Rect(
                                    rect.Left + (rect.Width - dIconSize - dTextAreaWidth - 5) / 2 + dTextAreaWidth + 5,
                                    rect.Top + (rect.Height - dIconSize) / 2,
                                    dIconSize,
                                    dIconSize);
                            break;
                    }
                    break;

            }
            return rectIcon;
        }
        #endregion //Internal Methods

        #region Egregious Internals
        /// <summary>
        /// Hover state with a submenu override. An open submenu keeps the item reported as hit,
        /// whatever the stored flag says. The setter ignores a value that has not changed, so the
        /// border update and the hover animation run only on real changes.
        /// </summary>
        [Browsable(false)]
        internal override bool Hit
        {
            get
            {
                if (VisibleSubMenu != null)
                    return true;

                return m_bHit;
            }

            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;

                UpdateBorder();
                AnimateHitItem();
            }
        }
        #endregion 
 
        #region Dependency Properties
        /// <summary>
        /// Relation of text and icon to display 
        /// </summary>
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Layout")]
        [Browsable(true)]
        public override ToolBarItemDisplayStyle Appearence
        {
            // Returns the wrapped button's style whenever OriginalButton is set. Otherwise the
            // style follows from the content: text only gives Text, icon only gives ImageAndText,
            // and neither gives Text. The stored property value is returned only when both a
            // caption and an icon are present.
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.Appearence;

                if (Icon == null && Text != null)  //Text only
                    return ToolBarItemDisplayStyle.Text;
                else if (Text == null && Icon != null) //Text and Image
                    return ToolBarItemDisplayStyle.ImageAndText;
                else if (Text == null && Icon == null)//Text only
                    return ToolBarItemDisplayStyle.Text;

                
                return (ToolBarItemDisplayStyle)GetValue(AppearenceProperty);
            }

            set
            {
                // The setter always stores the value, but the getter reads it back only in the
                // both-present case with no OriginalButton.
                SetValue(AppearenceProperty, value);
            }
        }
        #endregion //Dependency Properties

        #region Drop Down Menu and Context Menu
        protected void DrawDropDownMenuItem(DrawingContext drawingContext)
        {
            // A zero-sized item draws nothing, which keeps the row layout below from working with
            // negative rectangles.
            if (Width == 0 || Height == 0)
                return;

            DrawMenuItem(drawingContext);
        }

        #region Menu Item
        /// <summary>
        /// Draws a drop-down row from left to right. There is a check-mark column, an icon column,
        /// the caption 3 units after those, the shortcut text to the left of the arrow area, and
        /// the submenu arrow at the right edge. The column width is the parent FlexDropDownMenu's
        /// IconSize when there is one, so columns line up across sibling rows.
        /// </summary>
        protected void DrawMenuItem(DrawingContext drawingContext)
        {
            FlexDropDownMenu dropDownMenu = this.Parent as FlexDropDownMenu;
            double iconSize = dropDownMenu == null ? IconSize : (Parent as FlexDropDownMenu).IconSize;
            double left = 0;

            //Draw Frame
            if (DesignMode && VisibleSubMenu != null)
            {
                //Fill Color With Gradient
                LinearGradientBrush fillColor = new LinearGradientBrush();

                Color startColor = Colors.Gold;
                Color middleColor = Colors.LightGoldenrodYellow;
                Color endColor = Colors.Goldenrod;

                fillColor.StartPoint = new Point(0.5, 0);
                fillColor.EndPoint = new Point(0.5, 1);

                fillColor.GradientStops.Add(new GradientStop(startColor, 0.0));
                fillColor.GradientStops.Add(new GradientStop(middleColor, 0.5));
                fillColor.GradientStops.Add(new GradientStop(endColor, 1.0));

                // The fill is inset 2 units on each side with 5-unit corners. For example, a 200
                // by 24 row fills (2, 2, 196, 20). While pressed, the Inflate below shrinks it to
                // (4, 4, 192, 16).
                Rect realRect = new Rect(2, 2, Width - 4, Height - 4);

                GeometryGroup geometry = new GeometryGroup();
                RectangleGeometry roundRect = new RectangleGeometry(
                    realRect,
                     5,
                     5);
                geometry.Children.Add(roundRect);

                drawingContext.DrawGeometry(fillColor, null, geometry);

            }
            else
            {
                Rect realRect = new Rect(2, 2, Width - 4, Height - 4);
                if (LeftDown)
                {
                    realRect.Inflate(-2, -2);
                }
                GeometryGroup geometry = new GeometryGroup();
                RectangleGeometry roundRect = new RectangleGeometry(
                    realRect,
                    5,
                    5);
                geometry.Children.Add(roundRect);
                drawingContext.DrawGeometry(Background, null, geometry);
            }

            //Draw Check Box
            double extraIconWidth = (iconSize - IconSize) / 2;
            double extraIconHeight = (Height - IconSize) / 2;

            // A checkable row always uses one column for the check mark, even when it is
            // unchecked.
            if (IsCheckable)
            {
                if (Checked)
                {
                    Rect iconArea = new Rect(left + extraIconWidth, extraIconHeight, IconSize, IconSize);
                    Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00)), 2);
                    if (LeftDown)
                    {
                        double extraWidth = iconArea.Width * 0.2;
                        double extraHeight = iconArea.Height * 0.2;
                        // Shrinking by 20% on each side leaves 60% of the original size while
                        // pressed. For example, 16 becomes 9.6.
                        iconArea.Inflate(-extraWidth, -extraHeight);
                    }
                    // Three points form a tick, and two lines join them. In a 16-unit area at (4,
                    // 4) the points are (8, 12), (12, 16) and (16, 7.2).
                    Point p1 = new Point(iconArea.Left + iconArea.Width / 4, iconArea.Top + iconArea.Height / 2);
                    Point p2 = new Point(iconArea.Left + iconArea.Width / 2, iconArea.Bottom - iconArea.Height / 4);
                    Point p3 = new Point(iconArea.Right - iconArea.Width / 4, iconArea.Top + iconArea.Height / 5);

                    drawingContext.DrawLine(pen, p1, p2);
                    drawingContext.DrawLine(pen, p2, p3);
                }
                left += iconSize;
            }

            //Draw icon
            if (HasIcon)
            {
                if (Icon != null)
                {
                    Rect iconArea = new Rect(left + extraIconWidth, extraIconHeight, IconSize, IconSize);
                    if (LeftDown)
                    {
                        double extraWidth = IconSize * 0.2;
                        iconArea.Inflate(-extraWidth, -extraWidth);
                    }
                    if (!this.IsEnabled)
                        drawingContext.PushOpacity(0.5);

                    drawingContext.DrawImage(Icon, iconArea);

                    if (!this.IsEnabled)
                        drawingContext.Pop();
                }
                // The icon column is used whenever HasIcon is set, even with a null Icon. A row
                // that is neither HasIcon nor checkable still gets one column, so every caption
                // starts at least one column in.
                left += iconSize;
            }
            else
                if (!IsCheckable)
                    left += iconSize;


            //Draw Text
            if (Text != null)
            {
                string text = Text;
                TallaTorUtil.RemoveAmpersand(ref text);

                // Rows are single-line, matching the drop-down measure in MeasureSize.
                TallaTorUtil.RemoveNewLine(ref text);

                left += 3;
                Rect textArea = new Rect(
                                                            left, 0,
                                                            Width - left, Height);

                double fontSize = FontSize;
                if (LeftDown)
                {
                    fontSize = fontSize * 0.8;
                }

                Typeface typefaceBold = new Typeface(
                                                                  this.Font,
                                                                  this.FontStyle,
                                                                  FontWeights.SemiBold,
                                                                  FontStretches.Normal);

                Typeface typefaceNormal = new Typeface(
                        this.Font,
                        this.FontStyle,
                        this.FontWeight,
                        FontStretches.Normal);

                FormattedText ft = new FormattedText(
                                                text,
                                                System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                                                (Hit && this.IsEnabled) ? typefaceBold : typefaceNormal,
                                                fontSize,
                                                (this.IsEnabled || TorsaVoToolItemManager.CustomizationMode) ? this.FontBrush : SystemColors.GrayTextBrush
                                                );

                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;
                ft.MaxLineCount = 1;

                // The caption is centred vertically in the row. For example, a 24-unit row and
                // 16-unit text give y = 4.
                drawingContext.DrawText(ft, new Point(textArea.Left, (textArea.Height - ft.Height) / 2));
            }


            //Draw Composite key
            TorsaVoCommand command;
            // The shortcut text is right-aligned 5 units left of the arrow rectangle, whether or
            // not an arrow is drawn. For example, in a 200-wide row with a 40-wide shortcut, the
            // shortcut starts at 200 - 11 - 5 - 40 = 144.
            if (CommandID != -1 && TorsaVoCommandManager.TryGetCommand(CommandID, out command) &&
                command.InputKeyGesture != null)
            {
                string text = TorsaVoCommandManager.CompositeKeyForKeyGesture(
                    command.InputKeyGesture.Key, command.InputKeyGesture.Modifiers);

                double fontSize = FontSize;
                if (LeftDown)
                {
                    fontSize = fontSize * 0.8;
                }
                Typeface typefaceBold = new Typeface(
                                this.Font,
                                this.FontStyle,
                                FontWeights.SemiBold,
                                FontStretches.Normal);

                Typeface typefaceNormal = new Typeface(
                        this.Font,
                        this.FontStyle,
                        this.FontWeight,
                        FontStretches.Normal);

                FormattedText ft = new FormattedText(
                                                 text,
                                                 System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                 FlowDirection.LeftToRight,
                                                 (Hit && this.IsEnabled) ? typefaceBold : typefaceNormal,
                                                 fontSize,
                                                 (this.IsEnabled || TorsaVoToolItemManager.CustomizationMode) ? this.FontBrush : SystemColors.GrayTextBrush
                                                 );
                ft.TextAlignment = TextAlignment.Left;
                ft.Trimming = TextTrimming.WordEllipsis;
                ft.MaxLineCount = 1;

                Rect arearect = GetSubMenuArrorRect();
                Rect textArea = new Rect(
                    arearect.Left - ft.Width - 5, 0,
                    ft.Width, Height);



                drawingContext.DrawText(ft, new Point(textArea.Left, (textArea.Height - ft.Height) / 2));
            }



            //Draw sub menu icon
            if (Items.Count() > 0 || (SubMenu != null && SubMenu.Items.Count() > 0))
            {
                DrawSubMenuArror(drawingContext, true);
            }
            else if (Tag != null && Tag is MenuItemInfo)
            {
                MenuItemInfo info = Tag as MenuItemInfo;
                if (info.HasSubMenu)
                {
                    DrawSubMenuArror(drawingContext, false);
                }

            }
            else
            {
                FlexToolBarBaseButton btn = TorsaVoToolItemManager.GetOriginalButton(this);
                if (TallaTorUtil.IsCustomDefined(btn) && btn.CompositeChildrenIds == null)
                {
                    DrawSubMenuArror(drawingContext, true);
                }
            }
        }

        /// <summary>
        /// In design mode the full bounds count as hits. At run time a point hits the item when
        /// VisibleArea is empty or contains the point. Returning null means the point is not on
        /// this element, so a press on the clipped-away part reaches what lies beneath.
        /// </summary>
        protected override System.Windows.Media.HitTestResult HitTestCore(System.Windows.Media.PointHitTestParameters hitTestParameters)
        {
            if (DesignMode)
            {
                Rect boundsRect = new Rect(0, 0, Width, Height);

                // Perform the hit test against a target rectangle object (ActualWidth and ActualHeight) 
                // if the point is within the given boundaries
                if (boundsRect.Contains(hitTestParameters.HitPoint))
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
                else // return null if the point is NOT within the boundaries
                    return null;
            }

            PointHitTestResult result = null;
            Rect v = VisibleArea;

            if (v.IsEmpty || VisibleArea.Contains(hitTestParameters.HitPoint))
            {
                result = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            return result;

        }
        #endregion //Menu Item

        #region Sub Menu Arror
        /// <summary>
        /// The arrow sits in a 6 by 8 box, 5 units from the right edge and centred vertically. For
        /// example, a 200 by 24 row gives the box (189, 8) to (195, 16).
        /// </summary>
        private Rect GetSubMenuArrorRect()
        {
            Size arrorSize = new Size(6, 8);

            Point p1 = new Point(
                    Width - arrorSize.Width - 5,
                    (Height - arrorSize.Height) / 2);

            Point p2 = new Point(Width - 5, (Height + arrorSize.Height) / 2);
            return
                new Rect(p1, p2);
        }

        private void DrawSubMenuArror(DrawingContext drawingContext, bool bEnabled)
        {
            Rect arearect = GetSubMenuArrorRect();


            Point p1 = arearect.TopLeft;
            Point p2 = arearect.BottomLeft;
            // Joining the top-left corner, the middle of the right edge and the bottom-left corner
            // gives a right-pointing triangle, such as (189, 8), (195, 12) and (189, 16) in the
            // 200 by 24 example.
            Point p3 = new Point(arearect.Right, (arearect.Top + arearect.Height / 2));

            Point[] points = new Point[]
            {
               p1,
               p3,
               p2

            };

            PathGeometry arrorFrame = TallaTorUtil.GetPolygonGeometry(points);


            // The coloured gradient is used only when the caller asks for an enabled arrow and the
            // item itself is enabled. Every other case gets a solid dark gray fill. No pen is
            // used, so the triangle has no outline.
            if (bEnabled && this.IsEnabled)
            {
                //Fill Color With Gradient
                Color startColor = Colors.Green;
                Color nextColor = Colors.Green;
                Color middleColor = Colors.DarkGreen;

                LinearGradientBrush fillColor = new LinearGradientBrush();
                fillColor.StartPoint = new Point(0.5, 0);
                fillColor.EndPoint = new Point(0.5, 1);
                fillColor.GradientStops.Add(new GradientStop(startColor, 0.0));
                fillColor.GradientStops.Add(new GradientStop(middleColor, 0.5));
                fillColor.GradientStops.Add(new GradientStop(nextColor, 1.0));

                drawingContext.DrawGeometry(fillColor, null, arrorFrame);
            }
            else
            {
                SolidColorBrush fillColor = new SolidColorBrush(Colors.DarkGray);

                drawingContext.DrawGeometry(fillColor, null, arrorFrame);

            }
        }
        #endregion //Sub Menu Arror


        /// <summary>
        /// Checks the current mouse position against the same region as HitTestCore uses at run
        /// time. That region is the full Width by Height when VisibleArea is empty, and VisibleArea
        /// otherwise. An item that is not in a visual tree is never hit.
        /// </summary>
        internal override bool HitTest()
        {
            if (VisualParent == null)
                return false;

            // The position is taken relative to this element, so it can be compared with the
            // element-local rectangles below.
            Point mousePosition = Mouse.GetPosition(this);
            Rect rect = Rect.Empty;

            if (VisibleArea.IsEmpty)
            {
                rect = new Rect(0, 0, Width, Height);
            }
            else
            {
                rect = VisibleArea;
            }

            return rect.Contains(mousePosition);
        }

        #endregion //Drop Down Menu and Context Menu
    }
}
