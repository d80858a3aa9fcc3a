/*
 * Implements a toolbar split button made of a push part and a separate DropDownButton arrow strip
 * hosted as a child. Initialize wires the handlers, Loaded inserts the arrow, and Initialized
 * moves FlexSubMenu children into Items and sizes the button. Measure and arrange size the arrow
 * and place it after the icon or text rectangles computed by TextArea and IconArea. A release on
 * the push part runs ClickAtItem on the default item, and a click on the arrow toggles the
 * submenu. Choosing an item in the submenu makes it the new default. Mouse, key and focus events
 * are also forwarded to TallaTorUtil.ExecuteCommand under CommandID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Windows.Design;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;


namespace TallaTor
{
	[ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public partial class FlexToolBarSplitButton : BaseDropDownButton
    {
        /// <summary>
        /// Holds the default item set through DefaultButton, usually the last item clicked in the
        /// submenu; null lets the getter fall back to Items or to the settings.
        /// </summary>
        private UIElement m_DefaultButton;
        private bool m_bUseDefaultButtonIcon = true;
        /// <summary>
        /// Created per instance but added to Children only in MenuItem_Loaded; layout and render
        /// check its Parent before using it.
        /// </summary>
        private DropDownButton m_DropDown = new DropDownButton();

        internal FlexToolBarSplitButton( FlexToolBarBaseButton originalButton, bool bPreview )
            : base( originalButton, bPreview )
        {
            // On a clone the Text getter still returns the original's text; this only sets the
            // local value.
            this.Text = "SplitButton";
        }

        internal FlexToolBarSplitButton( FlexToolBarBaseButton originalButton )
            : base( originalButton )
        {
            this.Text = "SplitButton";
        }

        public FlexToolBarSplitButton( )
        {
            Text = "SplitButton";
        }

        static FlexToolBarSplitButton( )
        {
            // Tells WPF to use the theme style keyed to this type and makes the button focusable,
            // so OnKeyDown can receive Return.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( FlexToolBarSplitButton ), new FrameworkPropertyMetadata( typeof( FlexToolBarSplitButton ) ) );
            FocusableProperty.OverrideMetadata( typeof( FlexToolBarSplitButton ), new UIPropertyMetadata( true ) );
        }

        protected override void Initialize()
        {
            // Base setup runs before m_Border and m_DropDown are configured here.
            base.Initialize();

            Opacity = 1.0;
            MouseHoverShowDropDownMenu = false;

            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(2.0);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

            // The arrow's click, enter and leave drive submenu toggling and redraws; Destroy
            // removes the same handlers.
            m_DropDown.Click += new ClickEventhandler(DropDown_Click);
            m_DropDown.MouseLeave += new MouseEventHandler(DropDown_MouseLeave);
            m_DropDown.MouseEnter += new MouseEventHandler(DropDown_MouseEnter);

            SizeChanged += new SizeChangedEventHandler(MenuItem_SizeChanged);
            Initialized += new EventHandler(MenuItem_Initialized);
            Loaded += new RoutedEventHandler(MenuItem_Loaded);

            // A clone follows default changes on its original; the subscription must be removed in
            // Destroy, or the original keeps this clone referenced.
            if (null != m_OriginalButton && m_OriginalButton is FlexToolBarSplitButton)
            {
                FlexToolBarSplitButton item = m_OriginalButton as FlexToolBarSplitButton;
                item.DefaultButtonChangedEvent += new DefaultButtonChangedEventHandler(OriginalButton_ChangedEvent);
            }
        }

        public override void Destroy(bool bForced)
        {
            // Ordinary non-clone, non-custom items are kept alive unless bForced is set, and their
            // handlers stay attached.
            if (IsClonedItem == false && TallaTorUtil.IsCustomDefined(this) == false && bForced == false)
            {
                return;
            }

            if (null != m_OriginalButton && m_OriginalButton is FlexToolBarSplitButton)
            {
                FlexToolBarSplitButton item = m_OriginalButton as FlexToolBarSplitButton;
                // Removing a newly created delegate works because delegate equality compares the
                // target and the method.
                item.DefaultButtonChangedEvent -= new DefaultButtonChangedEventHandler(OriginalButton_ChangedEvent);
            }

            base.Destroy(bForced);

            if (m_DropDown != null)
            {
                m_DropDown.Click -= new ClickEventhandler(DropDown_Click);
                m_DropDown.MouseLeave -= new MouseEventHandler(DropDown_MouseLeave);
                m_DropDown.MouseEnter -= new MouseEventHandler(DropDown_MouseEnter);
            }

            SizeChanged -= new SizeChangedEventHandler(MenuItem_SizeChanged);
            Initialized -= new EventHandler(MenuItem_Initialized);
            Loaded -= new RoutedEventHandler(MenuItem_Loaded);
        }

        protected void MenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            // The Parent check keeps repeated Loaded events from adding the arrow twice; its
            // enabled state is copied from the button at that point.
            if (null == m_DropDown.Parent)
            {
                Children.Add(m_DropDown);
                m_DropDown.IsEnabled = IsEnabled;
                Refresh();
            }
        }

        protected void DropDown_MouseEnter(object sender, MouseEventArgs e)
        {
            Refresh();
        }

        protected void DropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            Refresh();
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );

            ClipToBounds = false;
            m_DropDown.ClipToBounds = false;

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }

        protected void DropDown_Click(object sender, EventArgs e)
        {
            // Calls the base implementation directly, bypassing this type's override with its
            // mouse-position check.
            base.ProcessLeftButtonDown();
        }

        protected void MenuItem_Initialized(object sender, EventArgs e)
        {
            // The flag makes this one-time: submenu flattening and initial sizing run once per
            // instance.
            if (DoneFlexInitialization)
            {
                return;
            }

            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }

            int num = Children.Count;
            if (0 < num)
            {
                if (false == DesignMode)
                {
                    int count_item = Children.Count;
                    // Walks children from last to first so RemoveAt never shifts an index not yet
                    // visited. With [A, Sub, B], indexes 2, 1, 0 are visited, and removing 1
                    // leaves 0 valid.
                    for (int i = 0; i < count_item; i++)
                    {
                        int index = count_item - 1 - i;

                        UIElement item = Children[index];
                        if (item is FlexSubMenu)
                        {
                            IsSubMenu = true;

                            FlexSubMenu submenu = item as FlexSubMenu;
                            int count = submenu.Items.Count();
                            UIElement[] items = new UIElement[count];
                            submenu.Items.CopyTo(items, 0);
                            // Each submenu's items are appended to this button's Items; because of
                            // the reverse walk, a later submenu's items come before an earlier
                            // one's.
                            Items.AddRange(items);

                            submenu.Children.Clear();
                            Children.RemoveAt(index);
                        }
                    }
                }
            }

            DoneFlexInitialization = true;

            bool inDropDownMenu = (this.Parent is FlexDropDownMenu);
            Size size = MeasureSize(inDropDownMenu, ParentDockStyle);
            // Empty means no parent at runtime, and the size is then left untouched.
            if (size.IsEmpty) return;

            Width = size.Width;
            Height = size.Height;
        }

        protected void MenuItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRegion();
        }

        protected override Size MeasureOverride( Size availableSize )
        {
            bool bDesignMode = DesignMode;

            bool bAlignVertical = AlignVertical;

            double icon_size = GetIconSize();

            Size textsize = GetTextAreaSize();

            Rect icon_area = IconArea(textsize.Width, textsize.Height, icon_size);
            Rect text_area = TextArea(textsize.Width, textsize.Height, icon_size);

            if (m_DropDown.Parent != null)
            {
                // Sizes the arrow strip across the content: in vertical mode it is as wide as the
                // icon or text plus 10 and one thickness tall; in horizontal mode it is one
                // thickness wide and as tall as the icon or text plus 10.
                m_DropDown.InvalidateMeasure();

                if (bAlignVertical)
                {
                    if (icon_area.IsEmpty == false)
                    {
                        m_DropDown.Width = icon_area.Width + 10;
                    }
                    else
                    {
                        m_DropDown.Width = text_area.Width + 10;
                    }

                    m_DropDown.Height = SystemManager.FlexParameters.SplitDropDownButtonThickness;
                }
                else
                {
                    m_DropDown.Width = SystemManager.FlexParameters.SplitDropDownButtonThickness;

                    if (icon_area.IsEmpty == false)
                    {
                        m_DropDown.Height = icon_area.Height + 10;
                    }
                    else
                    {
                        m_DropDown.Height = text_area.Height + 10;
                    }
                }
            }

            if (m_Border.Parent != null)
            {
                Rect border = GetBorder();
                if (border.IsEmpty == false)
                {
                    m_Border.InvalidateMeasure();
                    m_Border.Width = border.Width;
                    m_Border.Height = border.Height;
                    m_Border.Margin = new Thickness(0);
                }
            }

            if (bDesignMode)
            {
                foreach (FrameworkElement f in Children)
                {
                    if (f is FlexSubMenu)
                    {
                        FlexSubMenu submenu = f as FlexSubMenu;
                        Size size = submenu.MeasureSize();
                        if (size.IsEmpty == false)
                        {
                            submenu.InvalidateMeasure();
                            submenu.Width = size.Width;
                            submenu.Height = size.Height;
                        }
                    }
                }
            }

            // Returns the available size unchanged; the button's real size comes from Width and
            // Height set through MeasureSize.
            return availableSize;
        }

        protected override Size ArrangeOverride( Size finalSize )
        {
            // Marks this element as having finished its first layout pass, which TallaTorUtil can
            // check before acting on it.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            double icon_size = GetIconSize();

            Size textsize = GetTextAreaSize();

            Rect icon_area = IconArea(textsize.Width, textsize.Height, icon_size);
            Rect text_area = TextArea(textsize.Width, textsize.Height, icon_size);

            // The arrow is arranged 5 past the last content rectangle along the flow axis and
            // shifted 5 back on the cross axis to line up with the padding.
            if (AlignVertical)
            {
                if (icon_area.IsEmpty == false)
                {
                    double bottom = icon_area.Bottom;
                    if (Relation == TextImageRelation.ImageAboveText)
                    {
                        // With the image above the text, the text is the lower rectangle, so the
                        // arrow goes under it.
                        bottom = text_area.Bottom;
                    }

                    if (m_DropDown.Parent != null)
                    {
                        m_DropDown.Arrange(new Rect(icon_area.Left - 5, bottom + 5, m_DropDown.Width, m_DropDown.Height));
                    }
                }
                else if (m_DropDown.Parent != null)
                {
                    m_DropDown.Arrange(new Rect(text_area.Left - 5, text_area.Bottom + 5, m_DropDown.Width, m_DropDown.Height));
                }
            }
            else
            {
                if (icon_area.IsEmpty == false)
                {
                    double right = icon_area.Right;
                    if (Relation == TextImageRelation.ImageBeforeText)
                    {
                        // With the image before the text, the text is the rightmost rectangle; a
                        // text right of 70 puts the arrow at x 75.
                        right = text_area.Right;
                    }

                    if (m_DropDown.Parent != null)
                    {
                        m_DropDown.Arrange(new Rect(right + 5, icon_area.Top - 5, m_DropDown.Width, m_DropDown.Height));
                    }
                }
                else if (m_DropDown.Parent != null)
                {
                    m_DropDown.Arrange(new Rect(text_area.Right + 5, text_area.Top - 5, m_DropDown.Width, m_DropDown.Height));
                }
            }

            if (m_Border.Parent != null)
            {
                Rect border = GetBorder();
                if (border.IsEmpty == false)
                {
                    m_Border.Arrange(border);
                }
            }

            if (DesignMode)
            {
                foreach (FrameworkElement f in Children)
                {
                    if (f is FlexSubMenu)
                    {
                        // In the designer, submenu children are laid out directly below the
                        // button.
                        f.Arrange(new Rect(0, Height, f.Width, f.Height));
                    }
                }
            }

            return finalSize;
        }

        protected override void OnMouseEnter( MouseEventArgs e )
        {
            // Set before the base call so the border and animation update before base hover
            // handling runs.
            Hit = true;

            base.OnMouseEnter( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);
        }

        protected override void OnMouseLeave( MouseEventArgs e )
        {
            Hit = false;

            base.OnMouseLeave( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

        protected override void OnMouseMove( MouseEventArgs e )
        {
            base.OnMouseMove( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }

        protected override void OnMouseDown( MouseButtonEventArgs e )
        {
            base.OnMouseDown( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

        protected override void OnMouseUp( MouseButtonEventArgs e )
        {
            base.OnMouseUp( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

        protected override void OnMouseWheel( MouseWheelEventArgs e )
        {
            base.OnMouseWheel( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }

        protected override void OnGotKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            base.OnGotKeyboardFocus( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyUp( KeyEventArgs e )
        {
            base.OnKeyUp( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);
        }

        protected override void OnLostFocus( RoutedEventArgs e )
        {
            base.OnLostFocus( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e);
        }

        protected override void OnGotFocus( RoutedEventArgs e )
        {
            base.OnGotFocus( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e);
        }

        protected override void OnLostKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            base.OnLostKeyboardFocus( e );

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            // Return fires the click and redraws before the command hook and base handling run.
            if (e.Key == Key.Return)
            {
                RaiseClickEvent(null);
                Refresh();
            }

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);

            base.OnKeyDown( e );
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Redraws at once so the pressed shrink of icon and text is undone.
            Refresh();

            Rect dropdown_bound = m_DropDown.Bounds;
            // A release over the arrow is ignored because the arrow's own Click already toggled
            // the submenu.
            if (dropdown_bound.IsEmpty == false && dropdown_bound.Contains(Mouse.GetPosition(this)))
            {
                return;
            }

            Rect push_button_area = PushButtonArea;

            // Fires only when the press began on this item and the release lands inside the push
            // area, so dragging off cancels the click.
            if (HitWhenLeftButtonDown && push_button_area.IsEmpty == false && push_button_area.Contains(e.GetPosition(this)))
            {
                ClickAtItem();
            }
        }

        internal override void ProcessLeftButtonDown()
        {
            Rect dropdown_bound = m_DropDown.Bounds;
            // Only presses inside the arrow bounds toggle the submenu; presses anywhere else do
            // nothing here.
            if (dropdown_bound.IsEmpty)
            {
                return;
            }

            if (dropdown_bound.Contains(Mouse.GetPosition(this)) == false)
            {
                return;
            }

            // Opens the submenu when it does not exist or is detached; otherwise closes it.
            if (null == SubMenu || null == SubMenu.Parent)
            {
                ShowSubMenu();
            }
            else
            {
                CloseSubMenu(false);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn at zero size or when the button is unparented at runtime.
            if (Width == 0 || Height == 0)
            {
                return;
            }

            bool bDesignMode = DesignMode;

            if (false == bDesignMode)
            {
                if (null == Parent)
                {
                    return;
                }
            }

            if (IsEnabled)
            {
                // Checked buttons, or designer buttons with an open submenu, get a vertical gold
                // gradient over the whole border, with the arrow rectangle cut out.
                if (Checked || (bDesignMode && null != VisibleSubMenu))
                {
                    LinearGradientBrush lgb = new LinearGradientBrush();
                    Color stop1 = Colors.Gold;
                    Color stop2 = Colors.Goldenrod;
                    Color stop3 = Colors.LightGoldenrodYellow;

                    lgb.StartPoint = new System.Windows.Point(.5, 0);
                    lgb.EndPoint = new System.Windows.Point(.5, 1);
                    lgb.GradientStops.Add(new GradientStop(stop1, 0));
                    lgb.GradientStops.Add(new GradientStop(stop3, .5));
                    lgb.GradientStops.Add(new GradientStop(stop2, 1));

                    Rect border = GetBorder();

                    RectangleGeometry button = new RectangleGeometry(border, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                    Rect dropdown = m_DropDown.Bounds;
                    RectangleGeometry dropdown_rect = new RectangleGeometry(dropdown, 0, 0);
                    PathGeometry path = Geometry.Combine(button, dropdown_rect, GeometryCombineMode.Exclude, null);

                    drawingContext.DrawGeometry(lgb, null, path);
                }
                else if (Hit && false == m_DropDown.Hit )
                {
                    // Hovering the push part but not the arrow fills the push area with
                    // Background, again excluding the arrow.
                    Rect push_button_area = PushButtonArea;
                    if (push_button_area.IsEmpty == false)
                    {
                        RectangleGeometry button = new RectangleGeometry(push_button_area, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                        Rect dropdown = m_DropDown.Bounds;
                        RectangleGeometry dropdown_rect = new RectangleGeometry(dropdown, 0, 0);
                        PathGeometry path = Geometry.Combine(button, dropdown_rect, GeometryCombineMode.Exclude, null);
                        drawingContext.DrawGeometry(Background, null, path);
                    }
                }
            }

            // Sizes are recomputed per render so pressed and hovered states are reflected.
            double font_size = GetFontSize();
            double icon_size = GetIconSize();
            Size textsize = GetTextAreaSize();
            DrawText(drawingContext, textsize.Width, textsize.Height, font_size, icon_size);
            DrawIcon(drawingContext, textsize.Width, textsize.Height, font_size, icon_size);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Adding or removing a submenu changes the layout, so the button is refreshed.
            if (visualAdded != null && visualAdded is FlexSubMenu)
            {
                Refresh();
            }

            if (visualRemoved != null && visualRemoved is FlexSubMenu)
            {
                Refresh();
            }
        }

        protected void DrawText(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            bool bDesignMode = DesignMode;

            if (false == bDesignMode)
            {
                if (null == Parent)
                {
                    return;
                }
            }

            Rect TextArea = this.TextArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (TextArea.IsEmpty)
            {
                return;
            }

            bool bAlignVertical = AlignVertical;
            double rotateangle = (bAlignVertical ? 90 : 0);

            string t = Text.ToString();
            TallaTorUtil.RemoveAmpersand(ref t);

            Typeface ft1 = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
            Typeface ft2 = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);

            FormattedText formattext = new FormattedText(
                  t,
                  System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                  FlowDirection.LeftToRight,
                  (Hit && IsEnabled && false == m_DropDown.Hit) ? ft1 : ft2,
                  dFontSize,
                  FontBrush
                  );

            // Only horizontal left-aligned text keeps Left alignment; every other case draws
            // centred on the origin.
            formattext.TextAlignment = ((HorizontalTextAlignment == HorizontalAlignment.Left && !bAlignVertical) ? TextAlignment.Left : TextAlignment.Center);
            formattext.Trimming = TextTrimming.WordEllipsis;

            double centerx = 0;
            double centery = 0;

            if (HorizontalTextAlignment == HorizontalAlignment.Left && !bAlignVertical)
            {
                drawingContext.DrawText(formattext, TextArea.TopLeft);
            }
            else if (bAlignVertical)
            {
                // Vertical text is rotated by 90 degrees around the centre of TextArea.
                // TextArea.Width holds the line height because GetTextAreaSize swaps the axes, so
                // the origin is offset by half of it.
                centerx = (TextArea.Right + TextArea.Left) / 2;
                centery = (TextArea.Top + TextArea.Bottom) / 2;

                drawingContext.PushTransform(new RotateTransform(rotateangle, centerx, centery));

                drawingContext.DrawText(formattext, new Point(centerx, centery - TextArea.Width / 2));

                drawingContext.Pop();
            }
            else
            {
                centerx = (TextArea.Right + TextArea.Left) / 2;
                // Horizontal centred text uses the mid-x as origin and the rectangle top as y;
                // TextArea (10, 5, 40, 16) gives (30, 5).
                centery = (TextArea.Top + TextArea.Bottom) / 2 - TextArea.Height / 2;

                drawingContext.DrawText(formattext, new Point(centerx, centery));
            }
        }

        protected void DrawIcon(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            Rect IconArea = this.IconArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (IconArea.IsEmpty)
            {
                return;
            }

            bool bEnable = IsEnabled;

            // initial argument to draw disable icon
            if (false == bEnable)
            {
                // Disabled icons draw at half opacity; the pushed opacity is popped below, so the
                // push and the pop must stay paired.
                drawingContext.PushOpacity(0.5);
            }


            if (false == DesignMode)
            {
                drawingContext.DrawImage(Icon, IconArea);
            }
            else
            {
                drawingContext.DrawImage(Icon, IconArea);
            }

            // pop drawingContext for disable icon
            if (false == bEnable)
            {
                drawingContext.Pop();
            }
        }

        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            Size result = MeasurePushButtonSize(nDock);
            if (result.IsEmpty)
            {
                return Size.Empty;
            }

            double width = result.Width;
            double height = result.Height;
            // Rounded up to whole pixels; 57.3 by 22.1 becomes 58 by 23.
            return new Size(Math.Ceiling(width), Math.Ceiling(height));
        }

        internal Size MeasurePushButtonSize(FLEX_DOCKING_ALIGN nDock)
        {
            bool bDesignMode = DesignMode;
            if (false == bDesignMode)
            {
                if (null == Parent)
                {
                    return Size.Empty;
                }
            }

            // Uses the given dock rather than the current parent, so callers can measure for
            // another orientation; the designer is always horizontal.
            bool bIsVertical = (false == bDesignMode && (nDock == FLEX_DOCKING_ALIGN.LEFT || nDock == FLEX_DOCKING_ALIGN.RIGHT));

            double font_size = FontSize;

            if (bIsVertical)
            {
                font_size *= TallaTorDockingManager.MDIParent.XYRatio;
            }

            // Always measured SemiBold, the hovered weight, so the size does not change when the
            // hover style kicks in.
            Typeface ft = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
            double textw = 0;
            double texth = 0;

            if (Text != null)
            {
                string t = Text.ToString();
                TallaTorUtil.RemoveAmpersand(ref t);

                FormattedText formattext = new FormattedText(t,
                      System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                      FlowDirection.LeftToRight,
                      ft,
                      font_size,
                      FontBrush);

                formattext.TextAlignment = TextAlignment.Left;
                formattext.Trimming = TextTrimming.WordEllipsis;

                textw = bIsVertical ? formattext.Height : formattext.Width;
                texth = bIsVertical ? formattext.Width : formattext.Height;

                // Text-only buttons reserve the arrow strip on the text; other modes reserve it on
                // the icon below.
                if (Appearence == ToolBarItemDisplayStyle.Text)
                {
                    if (bIsVertical)
                    {
                        texth += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                    }
                    else
                    {
                        textw += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                    }
                }
            }

            double iconw = 0;
            double iconh = 0;

            if (Appearence != ToolBarItemDisplayStyle.Text)
            {
                iconw = IconSize;
                iconh = IconSize;

                if (bIsVertical)
                {
                    iconh += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
                else
                {
                    iconw += SystemManager.FlexParameters.SplitDropDownButtonThickness + 5;
                }
            }

            double w, h;
            w = h = 0;

            // Adds 10 of padding around the content and a 5 gap between icon and text. For
            // horizontal ImageBeforeText with text 40, IconSize 16 and thickness 12: iconw = 33
            // and w = 40 + 33 + 15 = 88.
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    // Style None decides from which of Text and Icon are set, and falls back to
                    // the default toolbar button size when neither is.
                    if (null == Text && null != Icon) // icon only
                    {
                        w = iconw + 10;
                        h = iconh + 10;
                    }
                    else if (null != Text && null == Icon) // text string only
                    {
                        w = textw + 10;
                        h = texth + 10;
                    }
                    else if (null != Text && null != Icon) // both string and icon
                    {
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                w = System.Math.Max(textw, iconw) + 10;
                                h = System.Math.Max(texth, iconh) + 10;
                                break;
                            case TextImageRelation.ImageAboveText:
                            case TextImageRelation.TextAboveImage:
                                w = System.Math.Max(textw, iconw) + 10;
                                h = texth + iconh + 10 + 5;
                                break;
                            case TextImageRelation.ImageBeforeText:
                            case TextImageRelation.TextBeforeImage:
                                w = textw + iconw + 10 + 5;
                                h = System.Math.Max(texth, iconh) + 10;
                                break;
                        }
                    }
                    else
                    {
                        Size s = SystemManager.FlexParameters.DefaultToolBarButtonSize;
                        w = s.Width;
                        h = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    break;
                case ToolBarItemDisplayStyle.Text:
                    w = textw + 10;
                    h = texth + 10;
                    break;
                case ToolBarItemDisplayStyle.Image:
                    w = iconw + 10;
                    h = iconh + 10;
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            w = System.Math.Max(textw, iconw) + 10;
                            h = System.Math.Max(texth, iconh) + 10;
                            break;
                        case TextImageRelation.ImageAboveText:
                        case TextImageRelation.TextAboveImage:
                            w = System.Math.Max(textw, iconw) + 10;
                            h = texth + iconh + 10 + 5;
                            break;
                        case TextImageRelation.ImageBeforeText:
                        case TextImageRelation.TextBeforeImage:
                            w = textw + iconw + 10 + 5;
                            h = System.Math.Max(texth, iconh) + 10;
                            break;
                    }
                    break;
            }

            return new Size(w, h);
        }

        protected override void ReCalculateSize()
        {
            // While layout is suspended, the work is deferred by flagging m_bNeedRelayout.
            if (true == SuspendLayout)
            {
                m_bNeedRelayout = true;
                return;
            }

            double currw = Width;
            double currh = Height;

            if (this.Parent != null && this.Parent is FlexToolBar)
            {
                FlexToolBar toolbar = this.Parent as FlexToolBar;

                // Resizes the parent toolbar only when its measured size differs from its current
                // size.
                Size toolbarsize = toolbar.MeasureSize(false, toolbar.FlexDock);
                if (toolbarsize.IsEmpty == false && (toolbar.Width != toolbarsize.Width || toolbar.Height != toolbarsize.Height))
                {
                    toolbar.Width = toolbarsize.Width;
                    toolbar.Height = toolbarsize.Height;
                    toolbar.Refresh();
                }
            }
            else if (this.Parent is FlexRibbonStrip)
            {
                FlexRibbonStrip ribbonstrip = this.Parent as FlexRibbonStrip;
                FlexRibbonPanel ribbonpanel = ribbonstrip.RibbonPanel;
                if (ribbonpanel != null)
                {
                    Size ribbonpanelsize = ribbonpanel.MeasureSize();
                    if (DesignMode == false && ribbonpanel.Parent != null && ribbonpanel.Parent is Panel)
                    {
                        Panel panel = ribbonpanel.Parent as Panel;
                        // The ribbon panel is clamped to its host panel's width at runtime.
                        ribbonpanelsize.Width = Math.Min(panel.Width, ribbonpanelsize.Width);
                    }

                    if (ribbonpanelsize.IsEmpty == false)
                    {
                        if (ribbonpanel.Width != ribbonpanelsize.Width || ribbonpanel.Height != ribbonpanelsize.Height)
                        {
                            ribbonpanel.Width = ribbonpanelsize.Width;
                            ribbonpanel.Height = ribbonpanelsize.Height;
                            ribbonpanel.Refresh();
                        }
                    }
                }
            }

            // If this button's size did not change, no SizeChanged will follow, so a redraw is
            // forced here.
            if (currw == Width && currh == Height)
            {
                Refresh();
            }
        }

        internal override void UpdateClipRegion()
        {
            // The designer never clips, so submenu children placed below the button stay visible.
            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
                return;
            }

            if (null == VisibleSubMenu)
            {
                Rect rect = VisibleArea;

                if (rect.IsEmpty)
                {
                    ClipToBounds = false;
                    Clip = null;
                    VisualClip = null;
                    return;
                }

                ClipToBounds = true;

                // With no submenu open, the clip is the 5-radius rounded bounds intersected with
                // VisibleArea.
                RectangleGeometry rect1 = new RectangleGeometry(new Rect(new Size(Width, Height)), 5, 5);
                RectangleGeometry rect2 = new RectangleGeometry(VisibleArea);
                PathGeometry pathgeometry = Geometry.Combine(rect1, rect2, GeometryCombineMode.Intersect, null);

                Clip = pathgeometry;
                VisualClip = pathgeometry;
            }
            else
            {
                if (VisibleArea.IsEmpty)
                {
                    ClipToBounds = false;
                    Clip = null;
                    VisualClip = null;
                    return;
                }

                ClipToBounds = true;

                // With a submenu open, the clip is VisibleArea alone, without rounded corners.
                RectangleGeometry rect = new RectangleGeometry(VisibleArea);
                Clip = rect;
                VisualClip = rect;
            }
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (DesignMode)
            {
                // In the designer the whole bounds are hit-testable.
                Rect rect = new Rect(0, 0, Width, Height);
                if (rect.Contains(hitTestParameters.HitPoint))
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
                else
                {
                    // mouse cursor is not within control area
                    return null;
                }
            }

            // in runtime mode, special hit handling is needed
            // because the menu will be shown in a seperated window
            PointHitTestResult rs = null;

            Rect visiblearea = VisibleArea;

            // An empty VisibleArea means no restriction, and every tested point reports a hit.
            if (visiblearea.IsEmpty)
            {
                rs = new PointHitTestResult(this, hitTestParameters.HitPoint);
                return rs;
            }

            rs = null;

            if (VisibleArea.Contains(hitTestParameters.HitPoint))
            {
                rs = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            return rs;
        }

        internal override bool HitTest()
        {
            if (null == VisualParent)
            {
                return false;
            }

            Point pt = Mouse.GetPosition(this);

            Rect rect = Rect.Empty;
            // Falls back to the full bounds when VisibleArea is empty.
            if ((VisibleArea).IsEmpty)
            {
                rect = new Rect(0, 0, Width, Height);
            }
            else
            {
                rect = VisibleArea;
            }

            return rect.Contains(pt);
        }

        protected override void SubMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            base.SubMenu_DescendantItemClicked(sender, e);

            // Clicking the current default changes nothing.
            if (DefaultButton == e.ClickedItem)
            {
                return;
            }

            if (DefaultButton != null)
            {
                // The previous default menu item is unchecked but left checkable.
                FlexMenuItem item = DefaultButton as FlexMenuItem;
                if (null != item)
                {
                    item.IsCheckable = true;
                    item.Checked = false;
                }
            }

            // Going through the property notifies clones and recalculates the size.
            DefaultButton = e.ClickedItem;
        }

        internal override void ClickAtItem()
        {
            // Any open submenu is closed before the action runs.
            if (VisibleSubMenu != null)
            {
                VisibleSubMenu.Close(true);
            }

            // A clone delegates the click to its original; otherwise the click event of a
            // FlexMenuItem default is raised, and any other default type is ignored.
            if (OriginalButton != null)
            {
                OriginalButton.ClickAtItem();
            }
            else if (DefaultButton != null)
            {
                FlexMenuItem item = DefaultButton as FlexMenuItem;
                if (null != item)
                {
                    item.RaiseClickEvent(null);
                }
            }
        }

        internal override void ShowSubMenu()
        {
            DestroyShowDelayTimer();

            if (null != SubMenu && null != SubMenu.Parent)
            {
                return;
            }

            // Disabled buttons open only in customization mode.
            if (IsEnabled == false && TorsaVoToolItemManager.CustomizationMode == false)
            {
                return;
            }

            if (null == Parent)
            {
                return;
            }

            // Asks the parent container to close its other open submenus; a drop-down parent also
            // becomes the active drop-down menu.
            if (Parent is FlexDropDownMenu)
            {
                FlexDropDownMenu parent = Parent as FlexDropDownMenu;
                parent.CloseSubMenu(this);
                TallaTorDockingManager.ActiveDropDownMenu = parent;
            }
            else if (Parent is FlexMenu)
            {
                FlexMenu parent = Parent as FlexMenu;
                parent.CloseSubMenu(this);
            }
            else if (Parent is FlexToolBar)
            {
                FlexToolBar parent = Parent as FlexToolBar;
                parent.CloseSubMenu(this);
            }
            else if (Parent is FlexRibbonStrip)
            {
                FlexRibbonStrip parent = Parent as FlexRibbonStrip;
                parent.RibbonPanel.CloseSubMenu(this);
            }

            // The opening command runs before the submenu is built, so handlers can still change
            // Items.
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROPDOWN_OPENING, new EventArgs());

            if (null == SubMenu)
            {
                SubMenu = new FlexSubMenu();
            }

            // The default item is shown checked so the current choice is visible in the menu.
            if (DefaultButton != null)
            {
                FlexMenuItem item = DefaultButton as FlexMenuItem;
                if (null != item)
                {
                    item.IsCheckable = true;
                    item.Checked = true;
                }
            }

            SubMenu.AssociatedElement = this;
            // DuringReloadItems brackets the Items assignment; its effect lies inside FlexSubMenu.
            SubMenu.DuringReloadItems = true;
            SubMenu.IsCheckable = true;
            SubMenu.Items = Items;
            SubMenu.DuringReloadItems = false;

            if (Parent is FlexDropDownMenu)
            {
                // Inside a drop-down menu, the submenu opens to the right at Width - 5, converted
                // from screen coordinates into MDI frame coordinates.
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(Width - 5, 0));
                Point pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                SubMenu.Location = pt1;
                SubMenu.Show();
            }
            else if (Parent is FlexToolBar)
            {
                Rect rc = BoundsAtMDIFrame;

                if (DesignMode)
                {
                    SubMenu.Location = rc.BottomLeft;
                }
                else
                {
                    FlexToolBar toolbar = Parent as FlexToolBar;
                    Point locationpt = rc.BottomLeft;
                    Size menusize = SubMenu.MeasureSize();

                    // The submenu opens on the side away from the dock edge. Bottom and right
                    // docks subtract the measured menu height or width so the menu ends at the
                    // button, and PosToOwner records that side.
                    if (toolbar.FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
                    {
                        locationpt = rc.TopLeft;
                        locationpt.Y -= menusize.Height;
                        SubMenu.PosToOwner = Position.TOP;
                    }
                    else if (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT)
                    {
                        locationpt = rc.TopRight;
                        SubMenu.PosToOwner = Position.RIGHT;
                    }
                    else if (toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                    {
                        locationpt = rc.TopLeft;
                        locationpt.X -= menusize.Width;
                        SubMenu.PosToOwner = Position.LEFT;
                    }
                    else
                    {
                        SubMenu.PosToOwner = Position.BOTTOM;
                    }

                    // The decorator is shown only outside the designer.
                    m_Decorator.AssociatedElement = this;
                    m_Decorator.Show();
                    SubMenu.Location = locationpt;
                }

                SubMenu.Show();
            }
            else
            {
                Rect rc = BoundsAtMDIFrame;

                if (DesignMode)
                {
                    SubMenu.Location = rc.BottomLeft;
                }
                else
                {
                    m_Decorator.AssociatedElement = this;
                    m_Decorator.Show();
                    SubMenu.Location = rc.BottomLeft;
                }

                SubMenu.Show();
            }

            // The submenu takes focus so keyboard navigation goes to it.
            TallaTorUtil.SetFocus(SubMenu);
        }

        internal override void UpdateBorder()
        {
            if (DesignMode)
            {
                return;
            }

            // In customization mode the selected item gets a thick square border.
            if (TorsaVoToolItemManager.CustomizationMode == true && false == DesignMode && TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
            {
                if (null == m_Border.Parent)
                {
                    Children.Add(m_Border);
                }

                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
                
            }
            else
            {
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

                // Outside customization the border shows only when hit, checked or
                // AlwaysShowBorder; the hit brush wins over the checked brush, and otherwise the
                // border is removed from Children.
                if (Hit || Checked || AlwaysShowBorder)
                {
                    if (null == m_Border.Parent)
                    {
                        Children.Add(m_Border);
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
                    Children.Remove(m_Border);
                }
            }

            base.UpdateBorder();
        }
    }
}
