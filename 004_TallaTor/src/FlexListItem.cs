/*
 * A WPF panel that draws one row of a FlexListBox by hand in OnRender: a selection highlight or
 * hover gradient, then an optional check icon, an optional image and one line of text, placed left
 * to right along an x cursor. Its properties are dependency properties whose change callbacks pass
 * through static handlers into virtual instance methods, each of which calls Refresh. The Text,
 * Selected and Checked handlers also raise events. Refresh re-arranges the item into its Bounds
 * and invalidates it, and the Hit and LeftDown mouse flags call Refresh too. Rendering stores the
 * check box and text rectangles, which mouse-up and TextAreaAtMDIFrame read later.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using Microsoft.Windows.Design;

namespace TallaTor
{
    /// <summary>
    /// These attributes make the item available in the designer toolbox.
    /// </summary>
    [ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public class FlexListItem : Panel
    {
        #region declarations
        /// <summary>
        /// The dependency property fields are assigned in the static constructor, next to the Width
        /// and Height metadata overrides, rather than inline.
        /// </summary>
        protected static readonly DependencyProperty IdentityProperty;
        protected static readonly DependencyProperty ImageIndexProperty;
        protected static readonly DependencyProperty ImageProperty;
        protected static readonly DependencyProperty TextProperty;
        protected static readonly DependencyProperty SelectedProperty;
        protected static readonly DependencyProperty CheckedProperty;

        /// <summary>
        /// SelectedEvent is raised from SelectedChangedEvent after the refresh, and its argument
        /// carries the new Selected value.
        /// </summary>
        public delegate void SelectedEventhandler(object sender, SelectedEventArgs e);
        public event SelectedEventhandler SelectedEvent;

        /// <summary>
        /// CheckedEvent is raised from CheckedChangedEvent after the refresh, and its argument
        /// carries the new Checked value, including toggles made by clicking the check box.
        /// </summary>
        public delegate void CheckedEventhandler(object sender, CheckedEventArgs e);
        public event CheckedEventhandler CheckedEvent;

        /// <summary>
        /// NameChanged is raised on every Text change, passing the old and new text in the
        /// OldSelectedItem and NewSelectedItem fields of ItemChangedEventArgs.
        /// </summary>
        internal event NameChangedEventHandler NameChanged;

        /// <summary>
        /// Written during OnRender and empty when no clickable check box was drawn, so
        /// HitTestCheckBox always reflects the last render.
        /// </summary>
        private Rect m_rectCheckBoxArea = Rect.Empty;
        /// <summary>
        /// Local rectangle of the drawn text, already shifted left by the list's horizontal offset;
        /// set only by OnRender.
        /// </summary>
        private Rect m_rectTextArea = Rect.Empty;

        protected bool m_bHit = false;
        protected bool m_bLeftDown = false;
        private bool m_bOverFlow = false;

        /// <summary>
        /// Last rectangle passed to this class's Arrange. Bounds returns it in design mode when the
        /// parent is not a TallaTor type, and the width and height handlers keep its size in step
        /// in design mode.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
        #endregion

        #region ctor
        /// <summary>
        /// Text is set through its dependency property, so TextChangedEvent and Refresh run at
        /// once; Refresh returns early while Bounds is still empty.
        /// </summary>
        public FlexListItem(string csText)
        {
            this.Focusable = true;
            this.IsEnabled = true;
            this.Text = csText;
            // Base Panel rendering paints this Background only when the row is neither selected
            // nor hovered, so a transparent brush leaves such rows unpainted.
            if (this.Background == null)
            {
                Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        public FlexListItem()
        {
            this.Focusable = true;
            this.IsEnabled = true;
            if (this.Background == null)
            {
                Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Overriding the Width and Height metadata hooks change callbacks onto these inherited
        /// properties. The registrations give defaults of -1 for ID and ImageIndex, null for Text
        /// and Image, and false for Selected and Checked. IdentityProperty is registered under the
        /// name "ID".
        /// </summary>
        static FlexListItem()
        {
            WidthProperty.OverrideMetadata(typeof(FlexListItem), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            HeightProperty.OverrideMetadata(typeof(FlexListItem), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
            IdentityProperty = DependencyProperty.Register("ID", typeof(long), typeof(FlexListItem), new PropertyMetadata((long)-1, new PropertyChangedCallback(IdentityChangedEvent)));
            ImageIndexProperty = DependencyProperty.Register("ImageIndex", typeof(int), typeof(FlexListItem), new PropertyMetadata(-1, new PropertyChangedCallback(ImageIndexChangedEvent)));
            ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(FlexListItem), new PropertyMetadata(null, new PropertyChangedCallback(ImageChangedEvent)));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FlexListItem), new PropertyMetadata(null, new PropertyChangedCallback(TextChangedEvent)));
            SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(FlexListItem), new PropertyMetadata(false, new PropertyChangedCallback(SelectedChangedEvent)));
            CheckedProperty = DependencyProperty.Register("Checked", typeof(bool), typeof(FlexListItem), new PropertyMetadata(false, new PropertyChangedCallback(CheckedChangedEvent)));
        }
        #endregion

        #region public methods & property
        /// <summary>
        /// Copies ID, Image, Tag, Text and ImageIndex into an item built with the parameterless
        /// constructor. Selected, Checked, mouse state and bounds start at their defaults on the
        /// copy.
        /// </summary>
        public FlexListItem Clone()
        {
            FlexListItem clone = new FlexListItem();
            clone.ID = this.ID;
            clone.Image = this.Image;
            clone.Tag = this.Tag;
            clone.Text = this.Text;
            clone.ImageIndex = this.ImageIndex;
            return clone;
        }

        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        public long ID
        {
            get { return (long)GetValue(IdentityProperty); }
            set { SetValue(IdentityProperty, value); }
        }

        public virtual string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Private, so in this class only Clone and the change callback, which refreshes, touch it.
        /// </summary>
        private int ImageIndex
        {
            get { return (int)GetValue(ImageIndexProperty); }
            set { SetValue(ImageIndexProperty, value); }
        }

        public virtual ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        /// <summary>
        /// Returns Text as it is, which can be null.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }

        public virtual bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public virtual bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        /// <summary>
        /// Records finalRect before arranging. Because this method is declared on this class rather
        /// than overriding, only calls made through a FlexListItem-typed reference take this path.
        /// Arrange calls that go through UIElement do not update m_rectBounds.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }

        public virtual Rect Bounds
        {
            get
            {
                // In design mode under a parent that is not a TallaTor type, the last recorded
                // arrange rectangle is used instead of the helper's computation.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
                {
                    return m_rectBounds;
                }
                return TallaTorUtil.GetBounds(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Sizes and arranges the item into rectBounds. It does nothing when the item is detached
        /// outside design mode, when the rectangle is empty or has any NaN component, or when the
        /// item is not ready for arrange.
        /// </summary>
        internal virtual void SetBounds(Rect rectBounds)
        {
            if (Parent == null && !(DesignMode))
            {
                return;
            }
            if (rectBounds.IsEmpty || TallaTorUtil.IsReadyForArrange(this) == false ||
                Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) || Double.IsNaN(rectBounds.Width)
                || Double.IsNaN(rectBounds.Height))
                return;

            // Skips the work when Bounds already equals the target, the initial measure has passed
            // and the arrange is still valid, which avoids needless layout passes.
            if (Bounds == rectBounds && TallaTorUtil.GetPassInitialMeasure(this) &&
                this.IsArrangeValid == true)
                return;

            // Width and Height are set first so that the explicit size matches the rectangle being
            // arranged.
            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;
            Arrange(rectBounds);
        }
        #endregion

        #region property event handle.
        /// <summary>
        /// Each static callback below follows the same pattern: it ignores senders that are not
        /// FlexListItem and forwards to the virtual instance method of the same name, which
        /// subclasses can override.
        /// </summary>
        private static void IdentityChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.IdentityChangedEvent();
        }

        protected virtual void IdentityChangedEvent()
        {
        }

        private static void TextChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.TextChangedEvent(e);
        }

        /// <summary>
        /// Refreshes first so the new text is laid out, then reports the old and new values to any
        /// NameChanged listener.
        /// </summary>
        protected virtual void TextChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            Refresh();
            if (NameChanged != null)
            {
                ItemChangedEventArgs args = new ItemChangedEventArgs();
                args.OldSelectedItem = e.OldValue;
                args.NewSelectedItem = e.NewValue;
                NameChanged(this, args);
            }
        }

        private static void ImageIndexChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.ImageIndexChangedEvent();
        }

        /// <summary>
        /// Only a refresh is needed because OnRender reads the current values directly.
        /// </summary>
        protected virtual void ImageIndexChangedEvent()
        {
            Refresh();
        }

        private static void ImageChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.ImageChangedEvent();
        }

        protected virtual void ImageChangedEvent()
        {
            Refresh();
        }

        private static void SelectedChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.SelectedChangedEvent();
        }

        /// <summary>
        /// The event reads Selected again, which at this point already holds the new value.
        /// </summary>
        protected virtual void SelectedChangedEvent()
        {
            Refresh();
            if (SelectedEvent != null)
            {
                SelectedEventArgs args = new SelectedEventArgs();
                args.Selected = Selected;
                SelectedEvent(this, args);
            }
        }

        private static void CheckedChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.CheckedChangedEvent();
        }

        protected virtual void CheckedChangedEvent()
        {
            Refresh();
            if (CheckedEvent != null)
            {
                CheckedEventArgs args = new CheckedEventArgs();
                args.Checked = Checked;
                CheckedEvent(this, args);
            }
        }
        #endregion

        #region Mouse Event
        /// <summary>
        /// Marks the item as pressed; through its setter this triggers a refresh, so OnRender draws
        /// the shrunken pressed look.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LeftDown = true;
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Checked toggles only when the press began on this item and the pointer is inside the
        /// check box area from the last render. LeftDown reads false for a disabled item, so
        /// disabled items never toggle. The press flag is cleared in every case.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (LeftDown == true)
            {
                if (HitTestCheckBox() == true)
                {
                    Checked = !Checked;
                }
            }
            LeftDown = false;
        }

        /// <summary>
        /// Compares the current mouse position, in local coordinates, with the check box rectangle
        /// stored by the last OnRender, and returns false whenever that rectangle is empty.
        /// </summary>
        public bool HitTestCheckBox()
        {
            Point mousePt = Mouse.GetPosition(this);
            return m_rectCheckBoxArea.IsEmpty == false && m_rectCheckBoxArea.Contains(mousePt) == true;
        }
        #endregion

        #region render & draw.
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Fills a rounded rectangle inset by 3 on every side and then outlines it grown by 1 in a
        /// fixed opaque colour. For a 100 by 20 item the fill is (3,3,94,14) and the outline is
        /// (2,2,96,16). When the inset size reaches zero the fill is skipped, but the outline is
        /// still drawn.
        /// </summary>
        protected virtual void DrawHighlightRectangle(DrawingContext drawingContext)
        {
            Rect rect = new Rect(3, 3, Math.Max(0, Width - 6), Math.Max(0, Height - 6));
            if (rect.Width > 0 && rect.Height > 0)
            {
                GeometryGroup geometryGroup = new GeometryGroup();
                RectangleGeometry rectangleGeometry = new RectangleGeometry(rect, 3, 3);
                geometryGroup.Children.Add(rectangleGeometry);
                drawingContext.DrawGeometry(SystemManager.FlexBrushes.ListItemHighLightedBrush, null, geometryGroup);
            }

            rect.Inflate(1, 1);
            Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 204, 1)), 1);
            drawingContext.DrawRectangle(null, pen, rect);
        }

        /// <summary>
        /// Treats the whole Width by Height rectangle as hittable, whatever pixels were actually
        /// painted, so transparent parts of the row still receive the mouse.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            Rect bounds = new Rect(0, 0, Width, Height);
            if (bounds.Contains(hitTestParameters.HitPoint))
            {
                return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Draws only when the parent is a FlexListBox, in design mode as well, because the cast
        /// below returns early otherwise. Each column advances x so that the next part starts to
        /// its right.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Width == 0 || Height == 0)
            {
                return;
            }
            if (DesignMode == false)
            {
                if (Parent == null || !(Parent is FlexListBox))
                    return;
            }

            FlexListBox flexList = Parent as FlexListBox;
            if (flexList == null)
            {
                return;
            }
            // x is the left edge of the next column, starting one unit in from the border.
            double x = 1;

            // The selection highlight takes precedence over hover, and the base Background is
            // painted only when neither applies.
            if (this.Selected == true)
            {
                DrawHighlightRectangle(drawingContext);
            }
            else if (this.Hit == true)
            {
                // The hover fill is inset by 2, and by 4 while pressed. For a 100 by 20 item that
                // gives (2,2,96,16), or (4,4,92,12) when pressed.
                Rect rect = new Rect(2, 2, Math.Max(0, Width - 4), Math.Max(0, Height - 4));
                if (LeftDown == true)
                {
                    rect.Inflate(-2, -2);
                }
                GeometryGroup geometryGroup = new GeometryGroup();
                RectangleGeometry rectangleGeometry = new RectangleGeometry(rect, 5, 5);
                geometryGroup.Children.Add(rectangleGeometry);

                // A vertical gradient runs from the top edge through the middle to the bottom
                // edge.
                Color startColor = Colors.Gold;
                Color endColor = Colors.Goldenrod;
                Color middleColor = Colors.LightGoldenrodYellow;
                LinearGradientBrush gradientBrush = new LinearGradientBrush();
                gradientBrush.StartPoint = new Point(0.5, 0);
                gradientBrush.EndPoint = new Point(0.5, 1);
                gradientBrush.GradientStops.Add(new GradientStop(startColor, 0));
                gradientBrush.GradientStops.Add(new GradientStop(middleColor, 0.5));
                gradientBrush.GradientStops.Add(new GradientStop(endColor, 1));
                drawingContext.DrawGeometry(gradientBrush, null, geometryGroup);
            }
            else
                base.OnRender(drawingContext);

            // Reset on every render so that a hidden check box cannot still be clicked.
            m_rectCheckBoxArea = Rect.Empty;
            if (flexList.ShowCheckedStatus == true)
            {
                // The icon is drawn when unchecked states are shown or the item is checked. It
                // becomes clickable only when unchecked states are shown, so with
                // DoNotDrawUncheckedStatus set, clicks never toggle Checked.
                if (flexList.DoNotDrawUncheckedStatus == false || this.Checked == true)
                {
                    // A square whose side is Height-6, for example 14 by 14 at (1,3) for a row 20
                    // high.
                    Rect rcCheck = new Rect(x, 3, Height - 6, Height - 6);
                    if (flexList.DoNotDrawUncheckedStatus == false)
                    {
                        m_rectCheckBoxArea = rcCheck;
                    }
                    // While pressed, each side shrinks by 20%: a 14-wide box loses 2.8 at each
                    // edge and becomes 8.4 wide, still centred.
                    if (LeftDown == true)
                    {
                        double dInflateX = rcCheck.Width * 0.2;
                        double dInflateY = rcCheck.Height * 0.2;
                        rcCheck.Inflate(-dInflateX, -dInflateY);
                    }
                    Uri uri = this.Checked ? TallaTorUtil.GetCheckIcon() : TallaTorUtil.GetUncheckIcon();
                    ImageSource image = BitmapFrame.Create(uri);
                    drawingContext.DrawImage(image, rcCheck);
                }
                // x advances by the check column width even when no icon was drawn, so text lines
                // up across checked and unchecked rows.
                x += Height - 6;
            }

            if (flexList.ShowImage == true)
            {
                if (Image != null)
                {
                    // Centres the image vertically and horizontally in a square column Height
                    // wide. With Height 20, ImageSize 16 and x 15, the offset is 2 and the
                    // rectangle is (17,2,16,16).
                    double dOffset = (Height - flexList.ImageSize) / 2;
                    Rect rcImage = new Rect(x + dOffset, dOffset, flexList.ImageSize, flexList.ImageSize);
                    if (LeftDown == true)
                    {
                        double dInflateX = rcImage.Width * 0.2;
                        double dInflateY = rcImage.Height * 0.2;
                        rcImage.Inflate(-dInflateX, -dInflateY);
                    }
                    // Disabled items draw their image at half opacity, and the matching Pop undoes
                    // the opacity push.
                    if (this.IsEnabled == false)
                        drawingContext.PushOpacity(0.5);
                    drawingContext.DrawImage(Image, rcImage);
                    if (this.IsEnabled == false)
                        drawingContext.Pop();
                }
                // The image column is reserved even when Image is null, keeping the text aligned.
                x += Height;
            }

            if (Text != null)
            {
                string csText = Text;
                // The two helpers clean the text before it is measured, so the drawn string,
                // TextArea and OverFlow all describe the cleaned text.
                TallaTorUtil.RemoveAmpersand(ref csText); 
                TallaTorUtil.RemoveNewLine(ref csText);
                x += 5;
                // Text is skipped when the columns to its left already take up the whole width.
                if (Width - x > 0)
                {
                    Rect rect = new Rect(x, 0, Width - x, Height);
                    double fontSize = flexList.FontSize;
                    // While pressed the font shrinks by 20%, so a size of 12 becomes 9.6.
                    if (LeftDown == true)
                    {
                        double dHeightInflate = flexList.FontSize * 0.2;
                        fontSize -= dHeightInflate;
                    }
                    // Uses the list's font and style with normal weight and stretch, a fixed en-us
                    // culture, and the info text brush when enabled or the gray text brush when
                    // disabled.
                    Typeface typeface = new Typeface(flexList.Font, flexList.FontStyle, FontWeights.Normal, FontStretches.Normal);
                    FormattedText formattedText = new FormattedText(csText, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                        FlowDirection.LeftToRight, typeface, fontSize, this.IsEnabled == true ? SystemColors.InfoTextBrush : SystemColors.GrayTextBrush);
                    formattedText.TextAlignment = TextAlignment.Left;
                    formattedText.MaxLineCount = 1;
                    // The text is shifted left by the list's horizontal scroll and centred
                    // vertically: with a row 20 high and text 16 high, y is 2.
                    Point pt = new Point(rect.Left - flexList.HorizontalOffset, (rect.Height - formattedText.Height) / 2);
                    TextArea = new Rect(pt, new Size(formattedText.Width, formattedText.Height));
                    // For example, Width 100 and a text start of 46 leave 54 units, so text 60
                    // wide sets OverFlow.
                    OverFlow = formattedText.Width > this.Width - rect.Left;
                    // When scrolled or overflowing, the text is clipped to its own column so it
                    // cannot paint over the icon columns or past the right edge.
                    bool bClip = (flexList.HorizontalOffset > 0 || OverFlow == true);
                    if (bClip == true)
                    {
                        Geometry clipG = new RectangleGeometry(new Rect(rect.Left, 0, Width - rect.Left, Height));
                        drawingContext.PushClip(clipG);
                    }
                    drawingContext.DrawText(formattedText, pt);
                    if (bClip == true)
                    {
                        drawingContext.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Hover flag; clearing it also clears the pressed state, and any actual change triggers a
        /// refresh.
        /// </summary>
        internal bool Hit
        {
            get { return m_bHit; }
            set
            {
                if (m_bHit == value)
                {
                    return;
                }
                m_bHit = value;
                if (m_bHit == false)
                {
                    LeftDown = false;
                }
                Refresh();
            }
        }

        /// <summary>
        /// Reads false while the item is disabled, even if the stored flag is set; the setter
        /// refreshes only on an actual change.
        /// </summary>
        internal virtual bool LeftDown
        {
            get
            {
                return (m_bLeftDown == true && this.IsEnabled == true);
            }
            set
            {
                if (m_bLeftDown == value)
                {
                    return;
                }
                m_bLeftDown = value;
                Refresh();
            }
        }

        /// <summary>
        /// Written only by OnRender, so it describes the last drawn text.
        /// </summary>
        internal bool OverFlow
        {
            get
            {
                return m_bOverFlow;
            }
            set
            {
                m_bOverFlow = value;
            }
        }

        internal Rect TextArea
        {
            get
            {
                return m_rectTextArea;
            }
            set
            {
                m_rectTextArea = value;
            }
        }

        /// <summary>
        /// Maps the stored text rectangle into MDI frame coordinates by going through screen
        /// coordinates and keeping its size. It returns Rect.Empty when bounds are invalid, when no
        /// text has been rendered, or when the size is NaN.
        /// </summary>
        internal Rect TextAreaAtMDIFrame
        {
            get
            {
                if (TallaTorUtil.IsBoundsValid(this) == false || m_rectTextArea.IsEmpty)
                    return Rect.Empty;

                Point point = TallaTorUtil.ConvertPointToScreenCoord(this, m_rectTextArea.TopLeft);
                Point mdiFramePoint = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, point);
                Rect rect = new Rect(mdiFramePoint, new Size(m_rectTextArea.Width, m_rectTextArea.Height));
                if (Double.IsNaN(rect.Width) == true || Double.IsNaN(rect.Height) == true)
                    return Rect.Empty;
                return rect;
            }
        }

        /// <summary>
        /// True when the mouse lies within the item's Width by Height rectangle, and false when the
        /// item has no visual parent or is not visible.
        /// </summary>
        public virtual bool HitTest()
        {
            if (VisualParent == null || this.IsVisible == false)
            {
                return false;
            }
            Point mousePt = Mouse.GetPosition(this);
            Rect rect = new Rect(0, 0, Width, Height);
            return rect.Contains(mousePt);
        }

        /// <summary>
        /// Returns early while the MDI parent is closing, outside design mode, and when Bounds is
        /// empty.
        /// </summary>
        internal void Refresh()
        {
            if (DesignMode == false && TallaTorDockingManager.MDIParent.MDIClosing == true)
            {
                return;
            }
            Rect bounds = this.Bounds;
            if (bounds.IsEmpty)
            {
                return;
            }
            // Whether Width and Height were auto (NaN) is remembered, because the steps below set
            // them explicitly.
            bool bWidthNaN = Double.IsNaN(Width);
            bool bHeightNaN = Double.IsNaN(Height);
            // The visual is invalidated, then the item is pinned to the bounds size and arranged,
            // and auto sizing is restored afterwards. The NaN restore does not reach m_rectBounds,
            // because the size callbacks ignore NaN.
            InvalidateMeasure();
            InvalidateVisual();
            Width = bounds.Width;
            Height = bounds.Height;
            Arrange(bounds);
            if (bWidthNaN == true)
            {
                Width = Double.NaN;
            }
            if (bHeightNaN == true)
            {
                Height = Double.NaN;
            }
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.WidthChangedEvent();
        }

        /// <summary>
        /// Only in design mode, and only once m_rectBounds has been recorded, does a new non-NaN
        /// width update the stored bounds so that Bounds follows the designer's edits.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            if (DesignMode == false || m_rectBounds.IsEmpty || Double.IsNaN(Width))
            {
                return;
            }
            m_rectBounds.Width = Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexListItem) == null)
            {
                return;
            }
            FlexListItem flexListItem = sender as FlexListItem;
            flexListItem.HeightChangedEvent();
        }

        /// <summary>
        /// Same rule as the width handler: in design mode, with recorded bounds, a non-NaN height
        /// is copied into the stored bounds.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            if (DesignMode == false || m_rectBounds.IsEmpty || Double.IsNaN(Height))
            {
                return;
            }
            m_rectBounds.Height = Height;
        }
        #endregion
    }
}
