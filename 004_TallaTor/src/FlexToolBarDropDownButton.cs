/*
 * Implements a toolbar drop-down button that measures, paints and hit-tests its own text, icon and
 * arrow. On initialization it moves the items of a FlexSubMenu given as its first child into
 * Items, then sizes itself with MeasureSize. GetTextAreaSize, MeasureSize, TextArea and IconArea
 * use the same 5 and 10 unit gaps and the same symbol size, so the measured size and the drawn
 * layout agree. OnRender goes through DrawNormalMenuItem to DrawText, DrawIcon and DrawSymbol.
 * Most input and focus overrides call the base handler and then pass the event with CommandID to
 * TallaTorUtil.ExecuteCommand, while the Hit property drives the border and the hit animation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Windows.Design;
namespace TallaTor
{
    /// <summary>
    /// The attributes make the control visible in the designer toolbox. Many members branch on
    /// DesignMode: in the designer, clipping and visible-area checks are turned off, and submenus
    /// are measured and arranged by hand.
    /// </summary>
    [ToolboxBrowsable(true)]
    [DesignTimeVisible(true)]
    [System.ComponentModel.ToolboxItem(true)]
    public class FlexToolBarDropDownButton : BaseDropDownButton 
	{
		/// <summary>
        /// SystemManager로 게부터 복사된 원본 MenuItem을 복제-설정하는 생성자
        /// </summary>
        /// <param name="originalButton"></param>
        internal FlexToolBarDropDownButton(
            FlexToolBarBaseButton originalButton,
            bool bPreview)
            : base(originalButton, bPreview)
        {
            // Stores the default caption. While OriginalButton is set, the Text getter returns the
            // original's text instead, so this stored value is returned only when there is no
            // OriginalButton or the designer is running.
            Text = "DropDownButton";
        }

        /// <summary>
        /// SystemManager로부터 Customization에 사용되기 위해 원본 MenuItem을 복제-설정하는 생성자
        /// </summary>
        /// <param name="originalButton"></param>
        internal FlexToolBarDropDownButton(FlexToolBarBaseButton originalButton)
            : base(originalButton)
        {
            // Same default caption as the other constructors. It only shows if this copy loses its
            // OriginalButton or runs in the designer.
            Text = "DropDownButton";
        }

        public FlexToolBarDropDownButton()
        {
            Text = "DropDownButton";          
        }

	    static FlexToolBarDropDownButton()
        {
            // Points WPF at a style keyed by this type rather than the base type's style. This
            // runs once, before the first instance is made.
            FlexToolBarDropDownButton.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(FlexToolBarDropDownButton),
                new FrameworkPropertyMetadata(typeof(FlexToolBarDropDownButton)));
            // Makes the button focusable by default so it can receive keyboard focus, which
            // OnKeyDown's Enter handling relies on.
            UIElement.FocusableProperty.OverrideMetadata(
                typeof(FlexToolBarDropDownButton),
                new UIPropertyMetadata(true));
        }

        protected override void Initialize()
        {
            // Calls the base first, so that anything the base sets up, such as m_Border, exists
            // before the lines below change it.
            base.Initialize();

            this.Opacity = 1;
            
            /// Hit, Checked, Unchecked 상태에서 사용되는 외곽선 border 설정
            m_Border.Background = Brushes.Transparent;
            // The border starts with the hit look: a transparent fill so the background painted in
            // OnRender shows through, the hit brush, a 2-unit edge and the system corner radius.
            // UpdateBorder later changes the brush, thickness and radius, and adds or removes the
            // border from Children.
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(2);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
                       
            /// 크기가 변경될 때 SubMenu의 Geometry도 다시 계산되도록 함
            this.SizeChanged += new SizeChangedEventHandler(MenuItem_SizeChanged);
            // Each call to Initialize subscribes these handlers again. MenuItem_Initialized
            // protects itself with DoneFlexInitialization, but MenuItem_SizeChanged has no such
            // guard.
            this.Initialized += new EventHandler(MenuItem_Initialized);
        }

        protected void MenuItem_Initialized(object sender, EventArgs e)
        {
            // The flag makes the submenu transfer and the first sizing happen only once, even if
            // the Initialized event is raised again.
            if (DoneFlexInitialization)
                return;

            // In the designer, any clip is removed so that submenus drawn outside the button's
            // bounds stay visible.
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;                
            }

            /// 만들어져 있는 SubMenu 연결
            int nCount = this.Children.Count;
            // Only the first child is checked. If it is a FlexSubMenu, its items are copied into
            // this button's Items, and the submenu and all children are then cleared. A first
            // child of any other type is simply discarded. In the designer, the children are left
            // in place so that MeasureOverride and ArrangeOverride can lay them out.
            if ((nCount > 0) && (!DesignMode))
            {
                UIElement originalChild = this.Children[0];
                if (originalChild is FlexSubMenu)
                {
                    this.IsSubMenu = true;                    
                    FlexSubMenu subMenu = originalChild as FlexSubMenu;
                    int nSubMenus = subMenu.Items.Count();
                    UIElement[] children = new UIElement[nSubMenus];
                    // CopyTo fills the array sized from Items.Count(). AddRange then adds every
                    // copied element in its original order.
                    subMenu.Items.CopyTo(children, 0);
                    this.Items.AddRange(children);
                    // The submenu's children are cleared before the submenu itself is removed, so
                    // the moved elements are no longer listed under their old visual parent.
                    subMenu.Children.Clear();
                }
                this.Children.Clear();
            }
            // The flag is set before measuring, so an early return on an empty size still counts
            // as done.
            DoneFlexInitialization = true;                        
            bool bInDropDownMenu = (this.Parent is FlexDropDownMenu);
            // The first argument tells whether the parent is a FlexDropDownMenu. The size is
            // applied as an explicit Width and Height, which WPF layout then treats as fixed.
            Size size = MeasureSize(bInDropDownMenu, ParentDockStyle);                        
            if (size.IsEmpty)
                return;
            this.Width = size.Width;
            this.Height = size.Height;            
        }

        protected void MenuItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRegion();
        }

        /// <summary>
        /// Returns availableSize unchanged. Because Width and Height are set explicitly, WPF still
        /// limits the desired size to them. When the border is attached, it is resized to
        /// GetBorder() with zero margin, so ArrangeOverride can place it exactly on that rectangle.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.m_Border.Parent != null)
            {
                Rect rectBorder = GetBorder();
                if (!rectBorder.IsEmpty)
                {
                    m_Border.InvalidateMeasure();
                    m_Border.Width = rectBorder.Width;
                    m_Border.Height = rectBorder.Height;
                    m_Border.Margin = new Thickness(0);
                }
            }
            // In the designer, each FlexSubMenu child gets its own MeasureSize result as a fixed
            // size, because no running menu system sizes it there.
            if (DesignMode)
            {
                /// SubMenu가 WPF에 의해 실행되면 각 MenuItem별로 MeasureSize()로 미리 Resize할 필요가 없으나
                /// WPF Designer로 별도 실행되는 경우(Design Mode) SubMenu Layout을 강제로 실행하여 SubMenu가 WPF에 의해 실행될 때 적용할 필요가 있음
                foreach (FrameworkElement fe in this.Children)
                {
                    if (fe is FlexSubMenu)
                    {
                        FlexSubMenu subMenu = fe as FlexSubMenu;
                        Size subMenuSize = subMenu.MeasureSize();
                        if (!subMenuSize.IsEmpty)
                        {
                            subMenu.InvalidateMeasure();
                            subMenu.Width = subMenuSize.Width;
                            subMenu.Height = subMenuSize.Height;
                        }
                    }
                }
            }
            // The whole available size is reported. Rendering and hit testing work from Width,
            // Height and VisibleArea, not from this value.
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            /// ToolTip를 FlexToolBar를 나가서도 적용하게 함
            TallaTorUtil.SetPassInitialMeasure(this, true);
            // Arranges the border at the same GetBorder() rectangle used for its size in
            // MeasureOverride. An empty rectangle leaves it unarranged.
            if (this.m_Border.Parent != null)
            {
                Rect rectBorder = GetBorder();
                if (!rectBorder.IsEmpty)
                {
                    m_Border.Arrange(rectBorder);
                }
            }
            if (DesignMode)
            {
                /// SubMenu가 WPF에 의해 실행되면 각 MenuItem별로 Arrange()로 미리 Arrange할 필요가 없으나
                /// WPF Designer로 별도 실행되는 경우(Design Mode) SubMenu Layout을 강제로 실행하여 SubMenu가 WPF에 의해 실행될 때 적용할 필요가 있음
                foreach (FrameworkElement fe in this.Children)
                {
                    if (fe is FlexSubMenu)
                    {
                        // In the designer, each submenu is placed directly below the button, at y
                        // equal to the button's Height, using the submenu's own Width and Height.
                        fe.Arrange(new Rect(0, this.Height, fe.Width, fe.Height));
                    }
                }
            }
            return (finalSize);
        }

        protected override void OnInitialized(EventArgs e)
        {
            // FrameworkElement.OnInitialized raises the Initialized event. So
            // MenuItem_Initialized, once subscribed, runs inside this base call, before the
            // INITIALIZE command sees the button.
            base.OnInitialized(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hit is set before the base call and the command. Its setter updates the border and
            // starts the hit animation only when the value actually changes.
            this.Hit = true;
            base.OnMouseEnter(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);            
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // While a submenu is visible, the Hit getter still returns true, so the hover look
            // stays even though m_bHit is cleared here.
            this.Hit = false;
            base.OnMouseLeave(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {            
            base.OnMouseDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The base raises the click (through ClickAtItem) when the press also started on this
            // button, so it is not raised here a second time.
            base.OnMouseLeftButtonUp(e);  
        }

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
		}

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter acts as a click: the click is raised with no argument and the button repaints.
            // Unlike most handlers in this class, this one sends the KEY_DOWN command before the
            // base handler runs, not after.
            if (e.Key == System.Windows.Input.Key.Enter)
			{
                this.RaiseClickEvent(null);
                Refresh();
            }
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
            base.OnKeyDown(e);
        }
                
        protected override void OnRender(DrawingContext drawingContext)
        {
            // base.OnRender is not called, so the button's own pixels come only from
            // DrawNormalMenuItem. Child elements such as m_Border render separately.
            DrawNormalMenuItem(drawingContext);        
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Adding or removing a FlexSubMenu child triggers a repaint. Other kinds of child do
            // not.
            if (visualAdded != null)
            {
                if (visualAdded is FlexSubMenu)
                {
                    this.Refresh();
                }
            }
            if (visualRemoved != null)
            {
                if (visualRemoved is FlexSubMenu)
                {
                    this.Refresh();
                }
            }
        }

        protected void DrawNormalMenuItem(DrawingContext drawingContext)
        {
            // A zero Width or Height skips all painting, including text and icon.
            if ((Width == 0) || (Height == 0))
                return;

            bool bDesignMode = DesignMode;
            // Outside the designer, a button with no logical parent is not painted. DrawSymbol,
            // DrawText and TextArea make the same check.
            if (!bDesignMode)
            {
                if (this.Parent == null)
                    return;
            }

                LinearGradientBrush brushBorder = new LinearGradientBrush();
                // A disabled button gets no background fill, only text and a half-transparent
                // icon.
                if (this.IsEnabled)
                {
                    // When checked, or in the designer while a submenu is visible, the background
                    // is a vertical gold gradient (top, lighter middle, bottom) filled into the
                    // rounded GetBorder() rectangle.
                    if (Checked || (DesignMode && (VisibleSubMenu != null )))
                    {
                        Color colorStart = Colors.Gold;
                        Color colorEnd = Colors.Goldenrod;
                        Color colorCenter = Colors.LightGoldenrodYellow;
                        brushBorder.StartPoint = new Point(0.5, 0.0);
                        brushBorder.EndPoint = new Point(0.5, 1.0);
                        brushBorder.GradientStops.Add(new GradientStop(colorStart, 0));
                        brushBorder.GradientStops.Add(new GradientStop(colorCenter, 0.5));
                        brushBorder.GradientStops.Add(new GradientStop(colorEnd, 1));
                        Rect rt = GetBorder();
                        RectangleGeometry rectM = new RectangleGeometry(rt, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                        drawingContext.DrawGeometry(brushBorder, null, rectM);
                    }
                    else
                    {
                        // Otherwise, the control's Background brush fills the same rounded
                        // rectangle.
                        Rect rect = GetBorder();
                        RectangleGeometry rectM = new RectangleGeometry(rect, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                        drawingContext.DrawGeometry(Background, null, rectM);
                    }
                }
            bool bAlignVertical = AlignVertical;
            double dFontSize = FontSize;
            double dIconSize = (Icon != null) ? IconSize : 0;
            // For vertical layout, the font size is scaled by the docking manager's XYRatio, the
            // same factor GetTextAreaSize applies to the left and right docks.
            if (bAlignVertical)
            {
                dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;
            }
            // While the left button is held, font and icon shrink to 80 percent; for example, a
            // 12-unit font is drawn at 9.6. GetTextAreaSize(false, ...) applies the same factor to
            // the font, so the text area matches the smaller text.
            if (LeftDown)
            {
                dFontSize = dFontSize * 0.8;
                dIconSize = dIconSize * 0.8;
            }            
            // A non-empty measured size gives the text area; otherwise both sides are 0, and
            // TextArea and IconArea then centre zero-size boxes.
            Size size = GetTextAreaSize(false, this.ParentDockStyle);
            double dTextAreaWidth = 0;
            double dTextAreaHeight = 0;
            if (!size.IsEmpty)
            {
                dTextAreaWidth = size.Width;
                dTextAreaHeight = size.Height;
            }
            // The text is drawn before the icon, so in the Overlay arrangement the icon is painted
            // on top of the text.
            DrawText(drawingContext, dTextAreaWidth, dTextAreaHeight, dFontSize, dIconSize);
            DrawIcon(drawingContext, dTextAreaWidth, dTextAreaHeight, dFontSize, dIconSize);
        }
        protected virtual void DrawSymbol(DrawingContext drawingContext, Rect rectSymbol)
        {
            bool bDesignMode = DesignMode;
            if (!bDesignMode)
            {
                if (this.Parent == null)
                    return;
            }
            // An empty rectangle draws nothing.
            if (rectSymbol.IsEmpty)
                return;

            // The same gradient, gray at the bottom-right to black at the top-left, fills the
            // triangle and draws its 1-unit outline.
            LinearGradientBrush brushBorder = new LinearGradientBrush();
            Color colorStart = Colors.Gray;
            Color colorEnd = Colors.Black;
            brushBorder.StartPoint = new Point(1.0, 1.0);
            brushBorder.EndPoint = new Point(0.0, 0.0);
            brushBorder.GradientStops.Add(new GradientStop(colorStart, 0));
            brushBorder.GradientStops.Add(new GradientStop(colorEnd, 1));

            Point[] ptVertex = new Point[3];
            // In vertical layout, unless only the image is shown, the triangle points left: its
            // base is the right edge and its tip is 1 unit in from the left at mid-height. For a
            // rectangle (10,4,7,7), that gives (17,4), (17,11) and (11,7.5).
            if (AlignVertical && (Appearence != ToolBarItemDisplayStyle.Image))
            {
                Point ptPoint1 = new Point(rectSymbol.Right, rectSymbol.Top);
                Point ptPoint2 = new Point(rectSymbol.Right, rectSymbol.Bottom);
                Point ptPoint3 = new Point(rectSymbol.Left + 1, rectSymbol.Top + rectSymbol.Height / 2);
                ptVertex[0] = ptPoint1;
                ptVertex[1] = ptPoint2;
                ptVertex[2] = ptPoint3;
            }
            else
            {
                // Otherwise the triangle points down: its base is the top edge and its tip is 1
                // unit above the bottom at mid-width. For (10,4,7,7), that gives (10,4), (17,4)
                // and (13.5,10).
                Point ptPoint1 = new Point(rectSymbol.Left, rectSymbol.Top);
                Point ptPoint2 = new Point(rectSymbol.Right, rectSymbol.Top);
                Point ptPoint3 = new Point(rectSymbol.Left + rectSymbol.Width / 2, rectSymbol.Bottom - 1);
                ptVertex[0] = ptPoint1;
                ptVertex[1] = ptPoint2;
                ptVertex[2] = ptPoint3;
            }
            Pen pen = new Pen(brushBorder, 1.0);
            PathGeometry path = TallaTorUtil.GetPolygonGeometry(ptVertex);
            PathGeometry geometry = path;
            drawingContext.DrawGeometry(brushBorder, pen, geometry);
            ptVertex = null;
            pen = null;
            path = null;
        }

        protected void DrawText(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            bool bDesignMode = DesignMode;
            if (!bDesignMode)
            {
                if (this.Parent == null)
                    return;
            }

            // TextArea returns an empty rectangle when there is no text or the display style
            // leaves no text area, so nothing is drawn.
            Rect rectText = TextArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (rectText.IsEmpty)
                return;

            bool bAlignVertical = AlignVertical;
            // Vertical text is rotated 90 degrees clockwise around each line's own anchor point.
            double dAngle = (AlignVertical) ? 90 : 0;
            // The semibold face is used only when the button is hit and enabled, so hovering makes
            // the text heavier. Measurement uses the semibold face all the time, so the heavier
            // text still fits.
            Typeface typeFace = new Typeface(Font, FontStyle, System.Windows.FontWeights.SemiBold, FontStretches.Normal);
            Typeface typeFaceWhenNotHit = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            string strText = Text.ToString();
			// Ampersands are removed before splitting into lines, so the text is drawn without
			// them.
			TallaTorUtil.RemoveAmpersand(ref strText);
            string[] strTexts = TallaTorUtil.SplitStringIntoSingleLines(strText);
            int nCount = strTexts.Length;
            // Horizontal lines start at the top of the text area and move down. Vertical lines
            // start at the right edge and move left by each line's thickness, so the first line
            // ends up rightmost.
            double dX = (bAlignVertical) ? rectText.Right : rectText.Left;
            double dY = rectText.Top;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                string str = strTexts[nIndex];                
                FormattedText formattedText = new FormattedText(str, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, (Hit && this.IsEnabled) ? typeFace : typeFaceWhenNotHit, dFontSize, FontBrush);
                // Only the first horizontal line follows left alignment. Every other line is drawn centred.
                formattedText.TextAlignment = (nIndex == 0 && !bAlignVertical && (HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left)) ? TextAlignment.Left : TextAlignment.Center;
                formattedText.Trimming = TextTrimming.WordEllipsis;
                formattedText.MaxLineCount = 1;
                // Each line's extent across the lines (dXX) and along them (dYY) is swapped for
                // vertical text, because the rotation turns the line's height into a horizontal
                // width.
                double dXX = (bAlignVertical) ? formattedText.Height : formattedText.Width;
                double dYY = (bAlignVertical) ? formattedText.Width : formattedText.Height;
                double dXXX = 0;
                double dYYY = 0;
                                
                // A left-aligned first horizontal line is drawn at the left edge of the text area.
                // If it is also the only line, the arrow follows 5 units after the text and is
                // centred on the line, plus 2 units down.
                if ((HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left) && (nIndex == 0) && !bAlignVertical)
                {
                    drawingContext.DrawText(formattedText, new Point(dX, dY));
                    if (nIndex == (nCount - 1))
                    {
                        double dArrowXX = dX + dXX + 5;
                        double dArrowYY = dY + (dYY - SystemManager.FlexParameters.DropDownButtonSymbolSize) / 2 + 2;
                        Rect rectSymbol = new Rect(dArrowXX, dArrowYY, SystemManager.FlexParameters.DropDownButtonSymbolSize,
                            SystemManager.FlexParameters.DropDownButtonSymbolSize);
                        DrawSymbol(drawingContext, rectSymbol);
                    }
                    dY += dYY;                    
                }
                else if (bAlignVertical)
                {
                    if (nIndex == (nCount - 1))
                    {
                        // The last vertical line is centred along the height, but capped so the
                        // text, a 5-unit gap and the arrow all end at the bottom of the text area.
                        double dArrowYY = rectText.Top + (rectText.Height - dYY) / 2;
                        dArrowYY = Math.Min(dArrowYY, (rectText.Bottom - dYY - SystemManager.FlexParameters.DropDownButtonSymbolSize - 5));
                        
                        dXXX = dX - dXX / 2;
                        dYYY = dArrowYY + dYY / 2;
                        // The rotation pivots around (dXXX, dYYY), and the text is drawn half its
                        // thickness above that point, so after rotating it sits centred on the
                        // line's column.
                        drawingContext.PushTransform(new RotateTransform(dAngle, dXXX, dYYY));
                        drawingContext.DrawText(formattedText, new Point(dXXX, dYYY - dXX / 2));
                        drawingContext.Pop();

                        // The arrow is centred in the line's column and shifted left by one symbol
                        // width and 2 more units, and it sits 5 units after the end of the rotated
                        // text.
                        double dArrowXX = dX - (dXX - SystemManager.FlexParameters.DropDownButtonSymbolSize) / 2 - SystemManager.FlexParameters.DropDownButtonSymbolSize - 2;
                        double dArrowYY2 = dArrowYY + dYY + 5;
                        Rect rectSymbol = new Rect(dArrowXX, dArrowYY2, SystemManager.FlexParameters.DropDownButtonSymbolSize,
                            SystemManager.FlexParameters.DropDownButtonSymbolSize);
                        DrawSymbol(drawingContext, rectSymbol);
                    }
                    else
                    {
                        dXXX = dX - dXX / 2;
                        dYYY = (rectText.Top + rectText.Bottom) / 2;
                        drawingContext.PushTransform(new RotateTransform(dAngle, dXXX, dYYY));
                        drawingContext.DrawText(formattedText, new Point(dXXX, dYYY - dXX / 2));
                        drawingContext.Pop();
                    }
                    dX -= dXX;                    
                }
                else
                {
                    if (nIndex == (nCount - 1))
                    {
                        // The last horizontal line is centred, but capped so the text, a 5-unit
                        // gap and the arrow fit. For example, with a text area 60 wide, text 40
                        // wide and a symbol of 7, centring gives an offset of 10 but the cap gives
                        // 8, so the text starts at left+8 and the arrow spans left+53 to left+60.
                        double dArrowXX = rectText.Left + (rectText.Width - dXX) / 2;
                        dArrowXX = Math.Min(dArrowXX, (rectText.Right - dXX - SystemManager.FlexParameters.DropDownButtonSymbolSize - 5));
                        
                        // With centre alignment and no maximum width, FormattedText is centred on
                        // the x passed to DrawText, so the draw point is the middle of the text.
                        dXXX = dArrowXX + dXX / 2;
                        dYYY = dY;
                        drawingContext.DrawText(formattedText, new Point(dXXX, dYYY));
                        
                        double dArrowXX2 = dArrowXX + dXX + 5;
                        double dArrowYY2 = dY + (dYY - SystemManager.FlexParameters.DropDownButtonSymbolSize) / 2 + 2;
                        Rect rectSymbol = new Rect(dArrowXX2, dArrowYY2, SystemManager.FlexParameters.DropDownButtonSymbolSize, SystemManager.FlexParameters.DropDownButtonSymbolSize);
                        DrawSymbol(drawingContext, rectSymbol);
                    }
                    else
                    {
                        // Lines that are not last have no arrow, so they are centred across the
                        // whole text area.
                        dXXX = (rectText.Right + rectText.Left) / 2;
                        dYYY = dY;
                        drawingContext.DrawText(formattedText, new Point(dXXX, dYYY));
                    }
                    dY += dYY;                    
                }
            }
        }

        protected void DrawIcon(DrawingContext drawingContext, double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
        {
            Rect rectIcon = IconArea(dTextAreaWidth, dTextAreaHeight, dIconSize);
            if (rectIcon.IsEmpty)
                return;
            // A disabled icon is drawn at half opacity. The pushed opacity is popped right after
            // drawing, so the arrow below is not affected.
            if (!IsEnabled)
                drawingContext.PushOpacity(0.5);

            drawingContext.DrawImage(this.Icon, rectIcon);

            if (!IsEnabled)
                drawingContext.Pop();

            // In image-only display, the arrow sits 5 units to the right of the icon, centred on
            // the icon's height. MeasureSize and IconArea reserve that symbol width plus the
            // 5-unit gap.
            if (Appearence == ToolBarItemDisplayStyle.Image)
            {
                double dArrowXX = rectIcon.Right + 5;
                double dArrowYY = rectIcon.Top + (rectIcon.Height - SystemManager.FlexParameters.DropDownButtonSymbolSize) / 2;
                Rect rectSymbol = new Rect(dArrowXX, dArrowYY, SystemManager.FlexParameters.DropDownButtonSymbolSize, SystemManager.FlexParameters.DropDownButtonSymbolSize);
                DrawSymbol(drawingContext, rectSymbol);
            }
        }

        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            // Measures with bForCalculation true: the semibold face and no press shrink. The size
            // therefore does not change when the button is hovered or pressed.
            Size size = GetTextAreaSize(true, nDock);            
            double dTextAreaWidth = 0;
            double dTextAreaHeight = 0;
            if (!size.IsEmpty)
            {
                dTextAreaWidth = size.Width;
                dTextAreaHeight = size.Height;
            }
            double dIconWidth = 0, dIconHeight = 0;
            if (Icon != null)
            {
                dIconWidth = IconSize;
                dIconHeight = IconSize;
                // In image-only display, the icon width includes the arrow and its gap. For
                // example, a 16-unit icon with a 7-unit symbol measures 28 wide.
                if (Appearence == ToolBarItemDisplayStyle.Image)
                {
                    dIconWidth += SystemManager.FlexParameters.DropDownButtonSymbolSize + 5;
                }
            }
            double dWidth = 0, dHeight = 0;
            // Every layout adds 10 units of padding; stacked or side-by-side layouts add 15, for
            // the extra 5-unit gap between text and icon. Example for ImageAndText with
            // ImageBeforeText, a text area of 40×16 and a 16-unit icon: width 40+16+15 = 71,
            // height max(16,16)+10 = 26.
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    // Outside the designer, the Text getter falls back to a default caption
                    // instead of null, so there the text-only and text-plus-icon branches are the
                    // ones normally reached. With neither text nor icon, the toolbar's default
                    // button size is used.
                    if ((Text == null) && (Icon != null))
                    {
                        dWidth = dIconWidth + 10;
                        dHeight = dIconHeight + 10;
                    }
                    else if ((Text != null) && (Icon == null))
                    {
                        dWidth = dTextAreaWidth + 10;
                        dHeight = dTextAreaHeight + 10;
                    }
                    else if ((Text != null) && (Icon != null))
                    {
                        TextImageRelation nRelation = Relation;                        
                        switch (nRelation)
                        {
                            case TextImageRelation.Overlay:
                                dWidth = Math.Max(dTextAreaWidth, dIconWidth) + 10;
                                dHeight = Math.Max(dTextAreaHeight, dIconHeight) + 10;
                                break;
                            case TextImageRelation.ImageAboveText:
                            case TextImageRelation.TextAboveImage:
                                dWidth = Math.Max(dTextAreaWidth, dIconWidth) + 10;
                                dHeight = (dTextAreaHeight + dIconHeight) + 15;
                                break;
                            case TextImageRelation.ImageBeforeText:
                            case TextImageRelation.TextBeforeImage:
                                dWidth = dTextAreaWidth + dIconWidth + 15;
                                dHeight = Math.Max(dTextAreaHeight, dIconHeight) + 10;
                                break;
                            // An unhandled relation leaves both sides 0, so the method returns
                            // Size(0,0), which is not Size.Empty.
                            default:
                                break;
                        }
                    }
                    else
                    {
                        dWidth = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                        dHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                    }
                    break;
                case ToolBarItemDisplayStyle.Text:
                    dWidth = dTextAreaWidth + 10;
                    dHeight = dTextAreaHeight + 10;
                    break;
                case ToolBarItemDisplayStyle.Image:
                    dWidth = dIconWidth + 10;
                    dHeight = dIconHeight + 10;
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:                    
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            dWidth = Math.Max(dTextAreaWidth, dIconWidth) + 10;
                            dHeight = Math.Max(dTextAreaHeight, dIconHeight) + 10;
                            break;
                        case TextImageRelation.ImageAboveText:
                        case TextImageRelation.TextAboveImage:
                            dWidth = Math.Max(dTextAreaWidth, dIconWidth) + 10;
                            dHeight = (dTextAreaHeight + dIconHeight) + 15;
                            break;
                        case TextImageRelation.ImageBeforeText:
                        case TextImageRelation.TextBeforeImage:
                            dWidth = dTextAreaWidth + dIconWidth + 15;
                            dHeight = Math.Max(dTextAreaHeight, dIconHeight) + 10;
                            break;
                        default:
                            break;
                    }
                    break;
            }
            // Both sides are rounded up to whole units; for example, 70.3 × 25.6 becomes 71 × 26.
            return new Size(Math.Ceiling(dWidth), Math.Ceiling(dHeight));
        }
        
        protected override void ReCalculateSize()
        {
            // While layout is suspended, only the need for a relayout is recorded and nothing is
            // measured.
            if (SuspendLayout)
            {
                m_bNeedRelayout = true;
                return;
            }
            double dOldWidth = this.Width;
            double dOldHeight = this.Height;
            // Inside a FlexToolBar, the whole toolbar is measured again for its current dock, and
            // it is resized and refreshed only when its size actually changes.
            if ((this.Parent != null) && (this.Parent is FlexToolBar))
            {
                FlexToolBar toolBar = (this.Parent as FlexToolBar);
                Size newSize = toolBar.MeasureSize(false, toolBar.FlexDock);
                if (!newSize.IsEmpty)
                {
                    if ((toolBar.Width != newSize.Width) || (toolBar.Height != newSize.Height))
                    {
                        toolBar.Width = newSize.Width;
                        toolBar.Height = newSize.Height;
                        toolBar.Refresh();
                    }
                }
            }
            else if (this.Parent is FlexRibbonStrip)
            {
                FlexRibbonStrip ribbonStrip = (this.Parent as FlexRibbonStrip);
                FlexRibbonPanel ribbonPanel = ribbonStrip.RibbonPanel;
                if (ribbonPanel != null)
                {
                    Size newSize = ribbonPanel.MeasureSize();
                    // Outside the designer, the ribbon panel's new width is capped at the width of
                    // its Panel parent. The height is not capped.
                    if ((!DesignMode) && (ribbonPanel.Parent != null) && (ribbonPanel.Parent is System.Windows.Controls.Panel))
                    {
                        System.Windows.Controls.Panel panelParent = (ribbonPanel.Parent as System.Windows.Controls.Panel);
                        newSize.Width = Math.Min(panelParent.Width, newSize.Width);
                    }
                    if (!newSize.IsEmpty)
                    {
                        if ((ribbonPanel.Width != newSize.Width) || (ribbonPanel.Height != newSize.Height))
                        {
                            ribbonPanel.Width = newSize.Width;
                            ribbonPanel.Height = newSize.Height;
                            ribbonPanel.Refresh();
                        }
                    }
                }
            }
            // If this button's own Width and Height are unchanged, it repaints itself here.
            if ((dOldWidth == Width) && (dOldHeight == Height))
            {
                Refresh();
            }
        }

        internal override void UpdateClipRegion()
        {
            // In the designer, clipping is turned off completely so that drawing outside the
            // bounds stays visible.
            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
                return;
            }
			
			// An empty VisibleArea means no clipping at all.
			if (VisibleSubMenu == null)
			{
				Rect visibleArea = VisibleArea;
				if (visibleArea.IsEmpty)
				{
					this.ClipToBounds = false;
					this.Clip = null;
					this.VisualClip = null;
					return;
				}
				
				this.ClipToBounds = true;
				// With no submenu showing, the clip is the intersection of the bounds, rounded
				// with a radius of 5, and VisibleArea. The same geometry is set as Clip and
				// VisualClip.
				RectangleGeometry rectGeometry = new RectangleGeometry(new Rect(new System.Windows.Size(Width, Height)), 5.0, 5.0);
				RectangleGeometry visibleRectGeometry = new RectangleGeometry(VisibleArea);
			 	PathGeometry geometry = Geometry.Combine(rectGeometry, visibleRectGeometry, GeometryCombineMode.Intersect, null);

				this.Clip = geometry;
				this.VisualClip = geometry;
			}
			else
			{
				if (VisibleArea.IsEmpty)
				{
					this.ClipToBounds = false;
					this.Clip = null;
					this.VisualClip = null;
					return;
				} 
				
				// With a submenu showing, the clip is VisibleArea alone, without the rounded
				// bounds, so content outside the button's own rectangle can still show.
				this.ClipToBounds = true;
				RectangleGeometry visibleRectGeometry = new RectangleGeometry(VisibleArea);
				this.Clip = visibleRectGeometry;
				this.VisualClip = visibleRectGeometry;
			}
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // In the designer, any point inside Width × Height hits the button, whatever
            // VisibleArea says.
            if (DesignMode)
            {
                Rect rectBounds = new Rect(0, 0, Width, Height);
                if (rectBounds.Contains(hitTestParameters.HitPoint))
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                return null;
            }
            PointHitTestResult pointResult = null;
            Rect visibleArea = VisibleArea;
            // When VisibleArea is empty, every point tested counts as a hit; otherwise only points
            // inside VisibleArea do. A null result means the point misses this element.
            if (visibleArea.IsEmpty || VisibleArea.Contains(hitTestParameters.HitPoint))
            {
                pointResult = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return pointResult;
        }

        internal override bool HitTest()
        {
            // A button with no visual parent is never hit, since the mouse position relative to it
            // would have no meaning.
            if (this.VisualParent == null)
                return false;
            Point ptMouse = Mouse.GetPosition(this);
            Rect rectHittable = Rect.Empty;
            Rect visibleArea = VisibleArea;
            // This is checked against the current mouse position rather than a given point. An
            // empty VisibleArea falls back to the full Width × Height bounds.
            if (visibleArea.IsEmpty)
            {
                rectHittable = new Rect(0, 0, Width, Height);
            }
            else
            {
                rectHittable = VisibleArea;
            }
            return rectHittable.Contains(ptMouse);
        }

        internal override void UpdateBorder()
        {
            // In the designer, the border is left as it is.
            if (DesignMode)
                return;
            // The item selected during customization gets a thick, square-cornered border in the
            // hit brush, whatever its hit or checked state.
            if (TorsaVoToolItemManager.CustomizationMode && (TorsaVoToolItemManager.SelectedItemDuringCustomization == this))
            {
                if (m_Border.Parent == null)
                    this.Children.Add(m_Border);
                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                // Otherwise the 2-unit rounded border is shown only while the button is hit,
                // checked or set to always show its border, and removed from Children at other
                // times.
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
                if (Hit || Checked || AlwaysShowBorder)
                {
                    if (m_Border.Parent == null)
                        this.Children.Add(m_Border);
                    // Hit takes priority over Checked for the brush, and Hit stays true while a
                    // submenu is visible.
                    if (Hit)
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    else
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                }
                else
                    this.Children.Remove(m_Border);
            }
            // The base update runs last, after the border is added or removed and styled here.
            base.UpdateBorder();
        }

		internal virtual Rect TextArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {
            bool bDesignMode = DesignMode;
            if (!bDesignMode)
            {
                if (this.Parent == null)
                    return Rect.Empty;
            }
            // Outside the designer, Text falls back to a default caption, so this early return
            // normally happens only in the designer.
            if (Text == null)
                return Rect.Empty;
            // Measures with the parent's dock, as IconArea does, so the two bounds agree.
            Size sizeBound = MeasureSize(false, ParentDockStyle);
            if (sizeBound.IsEmpty)
                return Rect.Empty;

            // With left alignment, the measured box starts 5 units in from the left edge;
            // otherwise it is centred. For example, a button 100 wide with a measured box 71 wide
            // puts the box at x = 14.5. The box is always centred vertically.
            bool bAlignLeft = (HorizontalTextAlignment == HorizontalAlignment.Left);
            Rect rectBound = new Rect(bAlignLeft ? 5 : (Width - sizeBound.Width) / 2, (Height - sizeBound.Height) / 2,
                sizeBound.Width, sizeBound.Height);
            Rect rectText = Rect.Empty;
            // With no icon, the text area is centred in the box, or flush with the box's left edge
            // when left-aligned, whatever the display style.
            if (Icon == null)
            {
                rectText = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dTextAreaWidth) / 2),
                    rectBound.Top + (rectBound.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
            }
            else
            {
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.None:
                        // With an icon and display style None, no text rectangle is produced, so
                        // DrawText draws nothing.
                        rectText = Rect.Empty;
                        break;
                    case ToolBarItemDisplayStyle.Text:
                        rectText = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dTextAreaWidth) / 2),
                            rectBound.Top + (rectBound.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                        break;
                    case ToolBarItemDisplayStyle.Image:
                        return Rect.Empty;
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.Overlay:
                                rectText = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dTextAreaWidth) / 2),
                                    rectBound.Top + (rectBound.Height - dTextAreaHeight) / 2, dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageAboveText:
                                // The icon, a 5-unit gap and the text are stacked and centred as a
                                // group, with the text placed below the icon. Stacked layouts
                                // always centre horizontally and ignore left alignment.
                                rectText = new Rect(rectBound.Left + (rectBound.Width - dTextAreaWidth) / 2,
                                    rectBound.Top + (rectBound.Height - dIconSize - dTextAreaHeight - 5) / 2 + dIconSize + 5,
                                    dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.TextAboveImage:
                                rectText = new Rect(rectBound.Left + (rectBound.Width - dTextAreaWidth) / 2,
                                    rectBound.Top + (rectBound.Height - dIconSize - dTextAreaHeight - 5) / 2,
                                    dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.ImageBeforeText:
                                // The icon, a 5-unit gap and the text sit side by side, centred as
                                // a group or starting at the box's left edge. Here the text is
                                // shifted right by the icon size plus the gap.
                                rectText = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dTextAreaWidth - dIconSize - 5) / 2) + dIconSize + 5,
                                    rectBound.Top + (rectBound.Height - dTextAreaHeight) / 2,
                                    dTextAreaWidth, dTextAreaHeight);
                                break;
                            case TextImageRelation.TextBeforeImage:
                                rectText = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dTextAreaWidth - dIconSize - 5) / 2),
                                    rectBound.Top + (rectBound.Height - dTextAreaHeight) / 2,
                                    dTextAreaWidth, dTextAreaHeight);
                                break;
                            default:
                                break;
                        }
                        break;
                }
            }
            return rectText;
        }

        internal virtual Rect IconArea(double dTextAreaWidth, double dTextAreaHeight, double dIconSize)
        {            
            // With no icon there is no icon area, so DrawIcon draws nothing.
            if (Icon == null)
                return Rect.Empty;
            Size sizeBound = MeasureSize(false, ParentDockStyle);
            if (sizeBound.IsEmpty)
                return Rect.Empty;
            bool bAlignLeft = (HorizontalTextAlignment == HorizontalAlignment.Left);
            Rect rectBound = new Rect(bAlignLeft ? 5 : (Width - sizeBound.Width) / 2, (Height - sizeBound.Height) / 2,
                sizeBound.Width, sizeBound.Height);
            Rect rectIcon = Rect.Empty;
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.None:
                    rectIcon = Rect.Empty;
                    break;
                case ToolBarItemDisplayStyle.Text:
                    return Rect.Empty;
                case ToolBarItemDisplayStyle.Image:                
                    // The icon and the arrow with its 5-unit gap are centred as a group, or flush
                    // left. This matches where DrawIcon puts the arrow, 5 units right of the icon.
                    rectIcon = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dIconSize - SystemManager.FlexParameters.DropDownButtonSymbolSize - 5) / 2),
                        rectBound.Top + (rectBound.Height - dIconSize) / 2, dIconSize, dIconSize);
                    break;
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:                            
                            rectIcon = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dIconSize) / 2),
                                rectBound.Top + (rectBound.Height - dIconSize) / 2, dIconSize, dIconSize);
                            break;
                        case TextImageRelation.ImageAboveText:
                            // The same stacked group as in TextArea: the icon takes the top slot
                            // and the text starts 5 units below it.
                            rectIcon = new Rect(rectBound.Left + (rectBound.Width - dIconSize) / 2,
                                rectBound.Top + (rectBound.Height - dIconSize - dTextAreaHeight - 5) / 2,
                                dIconSize, dIconSize);
                            break;
                        case TextImageRelation.TextAboveImage:
                            rectIcon = new Rect(rectBound.Left + (rectBound.Width - dIconSize) / 2,
                                rectBound.Top + (rectBound.Height - dIconSize - dTextAreaHeight - 5) / 2 + dTextAreaHeight + 5,
                                dIconSize, dIconSize);
                            break;
                        case TextImageRelation.ImageBeforeText:
                            rectIcon = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dIconSize - dTextAreaWidth - 5) / 2),
                                rectBound.Top + (rectBound.Height - dIconSize) / 2,
                                dIconSize, dIconSize);
                            break;
                        case TextImageRelation.TextBeforeImage:
                            // The icon follows the text and its 5-unit gap, mirroring the position
                            // of the text in TextArea's TextBeforeImage case.
                            rectIcon = new Rect(rectBound.Left + (bAlignLeft ? 0 : (rectBound.Width - dIconSize - dTextAreaWidth - 5) / 2) + dTextAreaWidth + 5,
                                rectBound.Top + (rectBound.Height - dIconSize) / 2,
                                dIconSize, dIconSize);
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return rectIcon;
        }

        #region Properties
        /// <summary>
        /// 문자열 중 "&amp;" 를 포함한 문자가 있으면 밑줄, 배경 및 전경색 교체(해당 문자가 접근키로 동작함)
        /// </summary>
        [Category("Name")]
        [Browsable(true), Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get
			{
				// In the designer, the stored value is returned as is, even if it is null.
				if (DesignMode)
					return (string)GetValue(FlexToolBarBaseButton.TextProperty);
				// A button made from an original always shows the original's current text,
				// whatever was stored on this instance.
				if (OriginalButton != null)
				{
					return OriginalButton.Text;
				}
				string strText = (string)GetValue(FlexToolBarBaseButton.TextProperty);
				// Outside the designer, a missing value falls back to the default caption, so
				// callers never get null from this path.
				if (strText == null)
					return "DropDownButton";
				return strText;
			}
			set
			{
				SetValue(FlexToolBarBaseButton.TextProperty, value);
			}
		}
      
        [Browsable(false)]
        internal override bool Hit
        {
            get
            {
                // A visible submenu keeps the button in the hit state, so it stays highlighted
                // while its menu is open.
                if (VisibleSubMenu != null)
                    return true;
                return m_bHit;
            }
            set
            {
				// Setting the same value again returns early, so UpdateBorder and AnimateHitItem
				// run only on real changes.
				if (m_bHit == value)
					return;
				m_bHit = value;

				UpdateBorder();
				AnimateHitItem();
			}
        }

        internal Size GetTextAreaSize(bool bForCalculation, FLEX_DOCKING_ALIGN nDock)
        {
            // Returns Size.Empty only when there is no text; otherwise it returns a measured size,
            // which may be zero.
            if (Text == null)
                return Size.Empty;
            double dWidth = 0;
            double dHeight = 0;
            bool bDesignMode = DesignMode;
            // Vertical layout here depends on the dock passed in, not on the parent toolbar, so a
            // caller can measure for a dock the button is not in yet. The designer never measures
            // vertically.
            bool bAlignVertical = (!bDesignMode && ((nDock == FLEX_DOCKING_ALIGN.LEFT) || (nDock == FLEX_DOCKING_ALIGN.RIGHT)));
            double dFontSize = FontSize;
            if (bAlignVertical)
            {
                dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;
            }
            // The 80 percent press shrink applies only when measuring for drawing, matching
            // DrawNormalMenuItem. Layout measurement ignores it, so the button does not resize on
            // press.
            if (LeftDown && !bForCalculation)
            {
                dFontSize = dFontSize * 0.8;
            }
            Typeface typeFace = new Typeface(Font, FontStyle, System.Windows.FontWeights.SemiBold, FontStretches.Normal);
            Typeface typeFaceWhenNotHit = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
            string strText = Text.ToString();
			TallaTorUtil.RemoveAmpersand(ref strText);
            string[] strTexts = TallaTorUtil.SplitStringIntoSingleLines(strText);
            int nCount = strTexts.Length;
            double dXX = 0;
            double dYY = 0;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                string str = strTexts[nIndex];                
                FormattedText formattedText = new FormattedText(str, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, ((Hit && this.IsEnabled) || bForCalculation) ? typeFace : typeFaceWhenNotHit, dFontSize, FontBrush);
                formattedText.TextAlignment = TextAlignment.Left;
                formattedText.Trimming = TextTrimming.WordEllipsis;
                formattedText.MaxLineCount = 1;
                dXX = (bAlignVertical) ? formattedText.Height : formattedText.Width;
                dYY = (bAlignVertical) ? formattedText.Width : formattedText.Height;
                
                // Vertical lines are laid side by side, so their thicknesses add up in width, and
                // the length is the longest line. The last line also needs room for the arrow plus
                // 5 units.
                if (bAlignVertical)
                {
                    dWidth += dXX;
                    if (nIndex == (nCount - 1))
                    {
                        dHeight = Math.Max(dHeight, (dYY + SystemManager.FlexParameters.DropDownButtonSymbolSize + 5));
                    }
                    else
                    {
                        dHeight = Math.Max(dHeight, dYY);
                    }
                }
                else
                {
                    dHeight += dYY;
                    if (nIndex == (nCount - 1))
                    {
                        dWidth = Math.Max(dWidth, (dXX + SystemManager.FlexParameters.DropDownButtonSymbolSize + 5));
                    }
                    else
                    {
                        dWidth = Math.Max(dWidth, dXX);
                    }
                }
            }
            strTexts = null;
            return new Size(dWidth, dHeight);
        }

        [Browsable(false)]
        internal bool AlignVertical
        {
            get
            {
                bool bDesignMode = DesignMode;
                // The designer always lays the button out horizontally.
                if (bDesignMode)
                    return false;
                bool bAlignVertical = false;
                // Only a FlexToolBar parent docked left or right gives a vertical layout; any
                // other parent gives a horizontal one.
                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar flexToolBar = (this.Parent as FlexToolBar);
                    bAlignVertical = (!bDesignMode) && ((flexToolBar.FlexDock == FLEX_DOCKING_ALIGN.LEFT) || (flexToolBar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT));
                }
                return bAlignVertical;
            }
        }
	#endregion
    }
}
