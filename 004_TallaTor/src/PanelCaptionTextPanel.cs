/*
 * Draws the caption strip inside a PanelCaptionPanel: a vertical gold or gray gradient background,
 * then the parent's icon and a one-line title. Colours, font weight and the text brush follow the
 * parent's IsFocused, and design mode always counts as focused for the title. Style, icon, title,
 * focus and caption buttons all come from the parent, so drawing and the parent-derived properties
 * do nothing, or return defaults, when the panel is not hosted by a PanelCaptionPanel. Outside
 * design mode the panel takes no WPF hit tests. Bounds come from TallaTorUtil, except in design
 * mode under a foreign parent, where the rectangle recorded by Arrange is used and kept in step
 * with Width and Height changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Implements the CaptionTextPanel panel that's inside the FlexPanel's CaptionPanel
    /// </summary>
    class PanelCaptionTextPanel : Panel
    {
        /// <summary>
        /// Only kept up to date in design mode, where Bounds returns it when the parent is not a
        /// TallaTor type; Rect.Empty means no Arrange has run yet.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public PanelCaptionTextPanel()
        {
            Focusable = true;
            IsEnabled = true;
            Background = new SolidColorBrush(Colors.Transparent);
        }

        static PanelCaptionTextPanel()
        {
            // The Width and Height overrides attach change callbacks, so that in design mode an
            // explicit size set on the panel is copied into the rectangle that Bounds returns.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelCaptionTextPanel), new FrameworkPropertyMetadata(typeof(PanelCaptionTextPanel)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(PanelCaptionTextPanel), new UIPropertyMetadata(true));
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(PanelCaptionTextPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(PanelCaptionTextPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }

        /// <summary>
        /// Gets a value indicating whether the object is in design mode.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary> 
        /// Called to indicate whether input from the user is allowed to this element. 
        /// Do not uses this method for design-time.
        /// </summary> 
        /// <param name="hitTestParameters">Describes the hit test to perform.</param> 
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            // Returning null means geometry hit tests never report this panel, in any mode.
            return null;
        }

        /// <summary>
        /// Called to indicate whether input from the user is allowed to this element. 
        /// Do not uses this method for design-time.
        /// </summary>
        /// <param name="hitTestParameters">Describes the hit test to perform.</param>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Outside design mode this returns null, so WPF point hit testing passes over the
            // panel; mouse hits are instead found through HitTest and HitTestCaptionTextPanel,
            // which compare positions against Bounds.
            if (DesignMode)
            {
                // The test uses the explicit Width and Height, not the actual size.
                Rect bounds = new Rect(0.0, 0.0, this.Width, this.Height);
                if (bounds.Contains(hitTestParameters.HitPoint))
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return null;
        }

        /// <summary>
        /// Called to draw
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent == null)
                return;

            // Only a PanelCaptionPanel parent supplies the focus state, icon and title used below;
            // under any other parent nothing is drawn.
            if (!(this.Parent is PanelCaptionPanel))
                return;

            PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
            bool isFocused = captionPanel.IsFocused;

            Rect bounds = new Rect(0.0, 0.0, this.ActualWidth, this.ActualHeight);
            // The gradient runs from top (0) to bottom (1): gold, then light goldenrod yellow at
            // the middle, then goldenrod when focused; unfocused, the two ends are dark gray
            // around the same light middle. The 0.8 opacity lets whatever is behind show through a
            // little.
            Color beginColor = (isFocused ? Colors.Gold : Colors.DarkGray);
            Color middleColor = Colors.LightGoldenrodYellow;
            Color endColor = (isFocused ? Colors.Goldenrod : Colors.DarkGray);
            LinearGradientBrush linearBrush = new LinearGradientBrush();
            linearBrush.StartPoint = new Point(0.5, 0);
            linearBrush.EndPoint = new Point(0.5, 1);
            linearBrush.GradientStops.Add(new GradientStop(beginColor, 0));
            linearBrush.GradientStops.Add(new GradientStop(middleColor, 0.5));
            linearBrush.GradientStops.Add(new GradientStop(endColor, 1));
            linearBrush.Opacity = 0.8;
            drawingContext.DrawRectangle(linearBrush, null, bounds);

            // The icon and title are drawn after the background so they sit on top of it.
            DrawIcon(drawingContext);
            DrawTitle(drawingContext);
        }

        /// <summary>
        /// Icon area
        /// </summary>
        protected Rect GetIconArea()
        {
            // The icon area is 3 px from the left and centred vertically. For example, with
            // ActualHeight 24 and a button height of 16, Top is (24 - 16) / 2 = 4.
            Rect iconArea = new Rect(3, (this.ActualHeight - SystemInformation.SmallCaptionButtonSize.Height) / 2, SystemInformation.SmallCaptionButtonSize.Width, SystemInformation.SmallCaptionButtonSize.Height);
            return iconArea;
        }

        /// <summary>
        /// Draws the icon
        /// </summary>
        /// <param name="drawingContext"></param>
        protected virtual void DrawIcon(DrawingContext drawingContext)
        {
            // Tab-page styled panels show neither the icon nor the title.
            if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                return;

            if (this.Parent == null)
                return;

            if (!(this.Parent is PanelCaptionPanel))
                return;

            PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;

            Rect iconArea = GetIconArea();
            drawingContext.DrawImage(captionPanel.Icon, iconArea);
        }

        /// <summary>
        /// Draws the title
        /// </summary>
        /// <param name="drawingContext"></param>
        protected virtual void DrawTitle(DrawingContext drawingContext)
        {
            if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                return;

            if (this.Parent == null)
                return;

            if (!(this.Parent is PanelCaptionPanel))
                return;

            PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
            if (captionPanel == null || captionPanel.Title == null)
                return;

            // In design mode there is no real focus, so the title is always drawn as focused:
            // SemiBold text in the control text brush.
            bool isFocused = (this.DesignMode ? true : captionPanel.IsFocused);

            // These design-mode defaults leave room for the icon on the left and for three medium
            // caption buttons, one pixel apart, on the right.
            double tileLeft = 3 + SystemInformation.SmallCaptionButtonSize.Width;
            double tileRight = this.ActualWidth - (SystemInformation.MediumCaptionButtonSize.Width + 1) * 3;
            // At run time the right limit is the left edge of the help button when it is attached,
            // otherwise the close button's left edge. If the chosen button has no bounds yet, the
            // title is skipped for this render.
            if (!DesignMode)
            {
                MDICaptionButton pButton = captionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.HELP_BUTTON);
                if (pButton != null && pButton.Parent != null)
                {
                    Rect helpBounds = pButton.Bounds;
                    if (helpBounds.IsEmpty)
                        return;

                    tileRight = helpBounds.Left;
                }
                else
                {
                    MDICaptionButton pButtonClose = captionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
                    if (pButtonClose != null)
                    {
                        Rect closeBounds = pButtonClose.Bounds;
                        if (closeBounds.IsEmpty)
                            return;

                        tileRight = closeBounds.Left;
                    }
                }

                Rect iconBounds = GetIconArea();
                // The left edge of the icon area is 3 + SmallCaptionButtonSize.Width, the same
                // value as the design-mode default.
                tileLeft = iconBounds.Right;
            }
            double titleWidth = tileRight - tileLeft;
            // A caption too narrow to leave any room between the icon and the buttons draws no
            // title.
            if (titleWidth <= 0)
                return;

            Typeface typeface = new Typeface(SystemFonts.CaptionFontFamily,
                                             FontStyles.Normal,
                                             FontWeights.SemiBold,
                                             FontStretches.Normal);

            Typeface typeface2 = new Typeface(SystemFonts.CaptionFontFamily,
                                              FontStyles.Normal,
                                              FontWeights.Regular,
                                              FontStretches.Normal);

            FormattedText text = new FormattedText(captionPanel.Title,
                                                   System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                   FlowDirection.LeftToRight,
                                                   (isFocused ? typeface : typeface2),
                                                   14.0,
                                                   (isFocused ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush));
            text.TextAlignment = TextAlignment.Left;
            // MaxTextWidth and MaxLineCount 1 keep the title on one line inside the free space,
            // cutting it at a word and adding an ellipsis when it is too long.
            text.Trimming = TextTrimming.WordEllipsis;
            text.MaxTextWidth = titleWidth;
            text.MaxLineCount = 1;

            // The title is centred between the two limits. For example, with limits 19 and 219 and
            // a text width of 80, the midpoint is 119 and the text starts at 79.
            double titleLeft = ((tileLeft + tileRight) / 2) - (text.Width / 2);
            double titleTop = (this.ActualHeight - text.Height) / 2;
            drawingContext.DrawText(text, new Point(titleLeft, titleTop));
        }

        /// <summary>
        /// Returns true if we hit ourself.
        /// </summary>
        public virtual bool HitTest(System.Windows.Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect bounds = BoundsAtMDIFrame;
            if (bounds.IsEmpty)
                return false;

            return bounds.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Compares the mouse position, taken relative to this panel, against Bounds; false when
        /// there is no parent or no bounds.
        /// </summary>
        internal bool HitTestCaptionTextPanel(MouseEventArgs e)
        {
            if (this.Parent == null)
                return false;

            Rect bounds = Bounds;
            if (bounds.IsEmpty)
                return false;

            Point pt = e.GetPosition(this);
            return bounds.Contains(pt);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FLEX_PANELSTYLE PanelStyle
        {
            // Without a PanelCaptionPanel parent the style falls back to FLEX_PANEL_REGULAR, so
            // the icon and title are not blocked by the tab-page check.
            get
            {
                if (this.Parent == null)
                    return FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;

                if (!(this.Parent is PanelCaptionPanel))
                    return FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;

                PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
                return captionPanel.PanelStyle;
            }
        }

        internal FlexPanel ParentPanel
        {
            get
            {
                if (this.Parent == null)
                    return null;

                if (!(this.Parent is PanelCaptionPanel))
                    return null;

                PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
                return captionPanel.ParentPanel;
            }
        }

        /// <summary>
        /// Null unless the caption's owning panel is a FlexPanelTabSheet.
        /// </summary>
        internal FlexPanelTabSheet ParentSheet
        {
            get
            {
                if (this.Parent == null)
                    return null;

                if (!(this.Parent is PanelCaptionPanel))
                    return null;

                PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
                if (captionPanel.ParentPanel is FlexPanelTabSheet)
                    return ((FlexPanelTabSheet)captionPanel.ParentPanel);
                return null;
            }
        }

        /// <summary>
        /// Arranges the content of a element.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }

        public Rect Bounds
        {
            get
            {
                // Design mode under a parent that is not a TallaTor type falls back to the last
                // arranged rectangle, which is Rect.Empty until Arrange has run.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                    return m_rectBounds;

                return TallaTorUtil.GetBounds(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }

        internal void Refresh()
        {
            // Refreshing is skipped while the MDI parent is closing, except in design mode.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            // FIRST: Ensure we have a valid parent
            if (this.Parent is FrameworkElement)
            {
                FrameworkElement parentControl = this.Parent as FrameworkElement;
                if (parentControl.Parent == null)
                    return;
            }

            // Get the bounds
            Rect bounds = Bounds;
            if (bounds.IsEmpty)
                return;

            // Width and Height are set explicitly so that the arrange uses the computed bounds,
            // then put back to NaN if they were NaN, so automatic sizing resumes. For example,
            // with Width NaN and bounds 200 × 20, Width becomes 200 for the Arrange and is then
            // reset to NaN.
            bool widthIsNaN = Double.IsNaN(this.Width);
            bool heightIsNaN = Double.IsNaN(this.Height);

            InvalidateMeasure();
            InvalidateVisual();

            Width = bounds.Width;
            Height = bounds.Height;

            Arrange(bounds);
            if (widthIsNaN)
                Width = Double.NaN;
            if (heightIsNaN)
                Height = Double.NaN;
        }

        /// <summary>
        /// The width changed event
        /// </summary>
        static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered for this type only, but it still checks the sender's type
            // before forwarding to the instance method, which subclasses may override.
            if (!(sender is PanelCaptionTextPanel))
                return;

            PanelCaptionTextPanel panel = sender as PanelCaptionTextPanel;
            panel.WidthChangedEvent();
        }

        /// <summary>
        /// The width changed event
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            // Only in design mode, and only after Arrange has recorded a rectangle, does a new
            // explicit width resize it; NaN (automatic) widths leave it unchanged.
            if (!this.DesignMode || m_rectBounds.IsEmpty)
                return;

            if (!Double.IsNaN(Width))
                m_rectBounds.Width = Width;
        }

        /// <summary>
        /// The height changed event
        /// </summary>
        static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is PanelCaptionTextPanel))
                return;

            PanelCaptionTextPanel panel = sender as PanelCaptionTextPanel;
            panel.HeightChangedEvent();
        }

        /// <summary>
        /// The height changed event
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            // Works like the width handler, applied to the height of the recorded rectangle.
            if (!this.DesignMode || m_rectBounds.IsEmpty)
                return;

            if (!Double.IsNaN(Height))
                m_rectBounds.Height = Height;
        }
    }
}
