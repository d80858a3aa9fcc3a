/*
 * Draws and drives one tab of a FlexPanel inside a PanelTabsPanel. Selection, title and icon are
 * read back from that parent panel; the tab keeps only its own hover, press and fade state. Mouse
 * enter and leave flip Hit, which shows or removes the close button and starts a crossfade: a 10
 * ms threading timer posts steps to the dispatcher, and OnRender blends the previous background
 * brush into the new one. A separate 50 ms timer samples the mouse position and pops up the
 * sheet's tooltip once the pointer has not moved between two samples. Refresh forces layout by
 * sizing and arranging the tab to bounds from TallaTorUtil, and MeasureOverride then rebuilds the
 * rounded outline used both to paint and to clip. The pressed flag m_bLeftDown shrinks the
 * outline, icon, close button and font, so the press and release handlers refresh after changing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using System.Management;
using Microsoft.Win32;
using Microsoft.Windows.Design.Interaction;

using TallaTor.SystemManager;
using System.Windows.Documents.Serialization;


namespace TallaTor
{
    /// <summary>
    /// The only child this class adds is the close button; the background, title and icon are drawn
    /// in OnRender.
    /// </summary>
    internal class PanelTab : Panel
    {
        /// <summary>
        /// Tab outline built by GetGeometry in MeasureOverride. It serves as fill shape, stroke
        /// path and clip, so it reflects the state at the last measure pass.
        /// </summary>
        Geometry m_Geometry = null;
        bool m_bHit = false;
        /// <summary>
        /// True while the left button is held on the tab body but not on the close button; it gives
        /// the tab its pressed look.
        /// </summary>
        bool m_bLeftDown = false;
        TabCloseButton m_CloseButton = null;
        FlexPanel m_AssociatedPanel = null;
        /// <summary>
        /// Hover sampling period in milliseconds. The tooltip appears once the mouse has stayed
        /// still for one period.
        /// </summary>
        int m_nHoverTimerInterval = 50;
        System.Threading.Timer m_MouseHoverTimer = null;
        /// <summary>
        /// Last sampled mouse position relative to the tab. It starts as NaN, which never compares
        /// equal, and is overwritten whenever the hover timer starts.
        /// </summary>
        Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Selected and hit states the current brushes were built for. OnRender compares against
        /// them to notice a change.
        /// </summary>
        bool m_bPreHitState = false;
        bool m_bPreSelectedState = false;

        /// <summary>
        /// Fires every 10 ms while a crossfade runs; null when no fade is running.
        /// </summary>
        System.Threading.Timer m_AnimationTimer = null;
        int m_nAnimationStep = 0;
        /// <summary>
        /// Number of steps in a fade. Alpha is the step divided by this, so 30 steps of 10 ms take
        /// about 300 ms at best.
        /// </summary>
        int m_nMaxAnimationSteps = 30;
        /// <summary>
        /// Opacity of the new brush; the brush fading out is drawn at 1 minus this.
        /// </summary>
        double m_dAlpha = 1;
        /// <summary>
        /// Brush being faded out; null once a fade completes.
        /// </summary>
        Brush m_brsPreAnimatedBrush = null;
        Brush m_brsNewAnimatedBrush = null;

        /// <summary>
        /// Keeps the FlexPanel whose title the hover tooltip shows. The tab is not placed in any
        /// parent here; SetParent does that.
        /// </summary>
        public PanelTab(FlexPanel panel)
        {
            this.Focusable = true;
            this.IsEnabled = true;
            
            m_AssociatedPanel = panel;
        }

        /// <summary>
        /// Makes the type its own default style key so a style keyed by PanelTab applies, and makes
        /// tabs focusable by default so they receive key events.
        /// </summary>
        static PanelTab()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelTab), new FrameworkPropertyMetadata(typeof(PanelTab)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(PanelTab), new UIPropertyMetadata(true));
        }

        /// <summary>
        /// True under a XAML designer; Refresh and BoundsAtMDIFrame consult it. Hidden from
        /// designer serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get 
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        /// <summary>
        /// Runs once, because an existing close button marks initialization as done. It builds the
        /// first brush so OnRender has one to draw. The close button is added now only if a parent
        /// sheet exists and is not on the tasks screen; otherwise UpdateCloseButton adds it later,
        /// when the tab is hit.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (m_CloseButton != null)
                return;

            UpdateBackground();

            m_CloseButton = new TabCloseButton();
            m_CloseButton.Click += new ClickEventhandler(CloseButton_Click);

            if (ParentSheet != null && !ParentSheet.VisibleOnTasksScreen)
                this.Children.Add(m_CloseButton);

            base.OnInitialized(e);
        }

        /// <summary>
        /// Raised by the close button. Closing is left to the parent sheet, and nothing happens if
        /// the tab is no longer in a PanelTabsPanel.
        /// </summary>
        protected void CloseButton_Click(object sender, EventArgs e)
        {
            FlexPanelTabSheet sheet = ParentSheet;
            if (sheet == null)
                return;

            sheet.ClosePage(this);
        }

        /// <summary>
        /// Whether the mouse is over the tab. A change updates the close button and starts a
        /// background fade. Setting the same value again does nothing, so repeated enter events
        /// don't restart the fade.
        /// </summary>
        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;

                UpdateCloseButton();

                AnimateHitItem();
            }
        }

        /// <summary>
        /// A null argument removes the tab from its current Panel parent if that panel holds it. A
        /// panel that already contains the tab is left alone, so the tab is never added twice.
        /// </summary>
        internal void SetParent(Panel parent)
        {
            if (parent == null)
            {
                if (this.Parent != null && this.Parent is Panel)
                {
                    Panel panel = (Panel)this.Parent;
                    if (!panel.Children.Contains(this))
                        return;

                    panel.Children.Remove(this);
                }
            }
            else
            {
                if (parent.Children.Contains(this))
                    return;

                parent.Children.Add(this);
            }
        }

        /// <summary>
        /// Tab rotates the selection right and Backspace rotates it left through the parent's tabs.
        /// Marking the event handled stops it from reaching ancestors' ordinary handlers.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    tabs_panel.RightRotateSelectedTab();
                    e.Handled = true;
                }
            }

            if (e.Key == Key.Back)
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    tabs_panel.LeftRotateSelectedTab();
                    e.Handled = true;
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Ignored when the tab is not in a sheet. If the sheet's tooltip is attached but not
        /// showing, it pops up at once; otherwise the hover timer waits for the mouse to rest.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (ParentSheet == null)
                return;

            Hit = true;

            FlexToolTip tool_tip = ParentSheet.GetToolTip();
            if (tool_tip.Parent != null && !tool_tip.Showing)
                PopupToolTip();
            else
                CreateMouseHoverTimer(m_nHoverTimerInterval);

            // Brings the tab to the front so its hovered outline draws over its neighbours.
            // OnMouseLeave asks the panel to restore the order through UpdateTabsZIndex.
            TallaTorUtil.BringToFront(this);
            Refresh();

            if(this.Parent != null && this.Parent is PanelTabsPanel)
            {
                PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                FlexPanel panel = tabs_panel.ParentSheet;
                // Resets the owning sheet's hit-test result while the pointer is over a tab.
                panel.HitResult = HitTestValues.HTNOWHERE;
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Undoes hover. It drops the pressed look, clears Hit (which removes the close button and
        /// fades back), stops hover sampling, restores the tabs' z-order and hides the tooltip.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            m_bLeftDown = false;
            Hit = false;

            DestroyMouseHoverTimer();

            if (this.Parent != null && this.Parent is PanelTabsPanel)
            {
                PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                tabs_panel.UpdateTabsZIndex();
            }

            if (m_CloseButton != null)
                m_CloseButton.Refresh();

            if (m_AssociatedPanel != null && ParentSheet != null)
            {
                FlexToolTip tool_tip = ParentSheet.GetToolTip();
                tool_tip.Hide();
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Called on the dispatcher when two hover samples matched. No tooltip is shown while the
        /// left button is held.
        /// </summary>
        protected void MouseHover()
        {
            if (this.Parent == null)
                return;

            if (m_AssociatedPanel != null)
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed && ParentSheet != null)
                    PopupToolTip();
            }
        }

        /// <summary>
        /// The text is the panel title, prefixed with "Close " while the pointer is over the close
        /// button. If the tooltip already shows that exact text, it is only kept from hiding, so
        /// repeated hover samples don't move it. A different text is shown at the mouse position in
        /// MDI frame coordinates.
        /// </summary>
        protected void PopupToolTip()
        {
            if (ParentSheet == null)
                return;

            FlexToolTip tool_tip = ParentSheet.GetToolTip();

            string szTip = m_AssociatedPanel.Title;
            if (m_CloseButton != null && m_CloseButton.HitTest())
                szTip = "Close " + szTip;

            if (tool_tip.ToolTipText == szTip)
            {
                tool_tip.StopHiding();
                return;
            }

            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            tool_tip.Show(szTip, ptMousePos);
        }

        /// <summary>
        /// Every move restarts the 50 ms countdown and records a new sample, so hover fires only
        /// after the mouse stops.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            CreateMouseHoverTimer(m_nHoverTimerInterval);
            base.OnMouseMove(e);
        }

        /// <summary>
        /// A press on the close button leaves m_bLeftDown false, so the tab doesn't take the
        /// pressed look. The hover timer stops so no tooltip appears during the press.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (m_CloseButton == null || !m_CloseButton.Hit)
                m_bLeftDown = true;

            DestroyMouseHoverTimer();

            TallaTorUtil.SetFocus(this);
            Refresh();

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Release clears the pressed look. The tab is then selected unless the pointer is over the
        /// close button, whose own click closes the page.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            m_bLeftDown = false;
            Refresh();

            if (m_CloseButton != null)
                m_CloseButton.Refresh();

            if(!m_CloseButton.HitTest())
                Select();

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Subscribes to the static theme event on first attach, when there is no old parent, and
        /// unsubscribes on any later visual-parent change. Until unsubscribed, the static event
        /// holds a reference to the tab. Removing with a new delegate works because delegates
        /// compare by target and method.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            if (oldParent == null)
                ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
            else
                ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }

        /// <summary>
        /// Paints the background crossfade, then the title, then the icon. It relies on
        /// OnInitialized having run UpdateBackground, because the new brush is used without a null
        /// check.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            bool selected = IsSelected;
            bool hit = Hit;

            // If the selected or hit state changed since the brushes were built, the current brush
            // becomes the one fading out. A hit change has already set alpha to 0 through
            // AnimateHitItem, so the fade starts with the old brush fully visible.
            if (m_bPreSelectedState != selected || m_bPreHitState != hit)
            {
                UpdateBackground();
            }

            // Only the selected tab gets a 4 px outline.
            Pen pen = selected ? new Pen(Brushes.BurlyWood, 4) : null;

            if (m_brsPreAnimatedBrush != null)
            {
                // Opacity is set on cloned brushes, so the shared theme brushes are not changed.
                m_brsPreAnimatedBrush.Opacity = 1.0 - m_dAlpha;
                drawingContext.DrawGeometry(m_brsPreAnimatedBrush, pen, m_Geometry);
            }

            m_brsNewAnimatedBrush.Opacity = m_dAlpha;

            drawingContext.DrawGeometry(m_brsNewAnimatedBrush, pen, m_Geometry);


            // GetTitleArea measures the same text with the same font rules to centre it
            // vertically, so the two must stay in step. Pressed tabs use 9.6 instead of 12, and
            // hovered tabs use semibold.
            string szTitle = Title;
            if (szTitle != null)
            {
                double lfHeight = 12;
                if (m_bLeftDown)
                    lfHeight *= 0.8;

                Rect rectText = GetTitleArea();

                Typeface boldFeaceFont = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal,
                    FontWeights.SemiBold, FontStretches.Normal);
                Typeface normalFeaceFont = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal,
                    FontWeights.Regular, FontStretches.Normal);

                FormattedText formattedTitle = new FormattedText(szTitle, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, hit ? boldFeaceFont : normalFeaceFont, lfHeight, SystemColors.InfoTextBrush);

                formattedTitle.TextAlignment = System.Windows.TextAlignment.Left;
                // A long title is cut to one line with an ellipsis, within the title area's width.
                formattedTitle.Trimming = TextTrimming.CharacterEllipsis;
                formattedTitle.MaxTextWidth = rectText.Width;

                formattedTitle.MaxLineCount = 1;

                drawingContext.DrawText(formattedTitle, rectText.TopLeft);
            }

            // The icon is drawn into GetIconArea: 12 px square, or 6 px while pressed.
            ImageSource icon = Icon;
            if (icon != null)
            {
                Rect rectIcon = GetIconArea();
                if (rectIcon.Width > 0)
                {
                    drawingContext.DrawImage(icon, rectIcon);
                }
            }

        }

        /// <summary>
        /// A focus change asks the owning tabs panel to refresh.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if(this.Parent != null && this.Parent is PanelTabsPanel)
            {
                PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                tabs_panel.Refresh();
            }

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            if (this.Parent != null && this.Parent is PanelTabsPanel)
            {
                PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                tabs_panel.Refresh();
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// Selection lives in the PanelTabsPanel. A tab that is already selected, or that is
        /// outside such a panel, does nothing.
        /// </summary>
        protected void Select()
        {
            if (IsSelected)
                return;

            if (this.Parent != null && this.Parent is PanelTabsPanel)
            {
                PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                tabs_panel.SelectTab(this);
            }
        }

        /// <summary>
        /// IsSelected, Title, ParentSheet and Icon all read from the parent PanelTabsPanel. They
        /// return false or null when the tab is not in one.
        /// </summary>
        protected bool IsSelected
        {
            get
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    return tabs_panel.IsSelected(this);
                }

                return false;
            }
        }

        protected string Title
        {
            get
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    return tabs_panel.Title(this);
                }

                return null;
            }
        }

        FlexPanelTabSheet ParentSheet
        {
            get
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    return tabs_panel.ParentSheet;
                }

                return null;
            }
        }

        protected ImageSource Icon
        {
            get
            {
                if (this.Parent != null && this.Parent is PanelTabsPanel)
                {
                    PanelTabsPanel tabs_panel = this.Parent as PanelTabsPanel;
                    return tabs_panel.Icon(this);
                }

                return null;
            }
        }
        
        /// <summary>
        /// The title box starts 3 px right of the icon and is centred vertically; when the tab is
        /// selected or hit, it leaves room for the close button. Example with Width 120 and a
        /// caption button width of 16: a selected tab's icon ends at 21, giving 120-21-16-6 = 77.
        /// An idle tab's icon ends at 27, giving 120-27-6 = 87. Neither width goes below the
        /// caption button width.
        /// </summary>
        public virtual Rect GetTitleArea()
        {
            bool selected = IsSelected || Hit;

            Rect rectIcon = GetIconArea();

            double lfHeight = 12;
            if (m_bLeftDown)
                lfHeight *= 0.8;
            
            Typeface boldFeaceFont = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal,
                FontWeights.SemiBold, FontStretches.Normal);
            Typeface normalFeaceFont = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal,
                FontWeights.Regular, FontStretches.Normal);
            FormattedText formattedTitle = new FormattedText(Title, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight, Hit ? boldFeaceFont : normalFeaceFont, lfHeight, SystemColors.InfoTextBrush);

            formattedTitle.TextAlignment = System.Windows.TextAlignment.Left;
            formattedTitle.Trimming = TextTrimming.CharacterEllipsis;
            formattedTitle.MaxTextWidth = this.Width;

            formattedTitle.MaxLineCount = 1;

            // Splits the spare height evenly; for example, Height 24 and a 16 px line give y = 4.
            double y = (this.Height - formattedTitle.Height) / 2;
            Rect rectText = new Rect(rectIcon.Right + 3, y, 
                selected ? Math.Max((this.Width - rectIcon.Right - SystemInformation.SmallCaptionButtonSize.Width - 6), SystemInformation.SmallCaptionButtonSize.Width) : Math.Max((this.Width - rectIcon.Right - 6), SystemInformation.SmallCaptionButtonSize.Width), 
                formattedTitle.Height);

            return rectText;
        }
        
        /// <summary>
        /// A 12 px icon sits at x 9 when selected and x 15 otherwise, at y 6, with zero width when
        /// there is no icon. Pressing shrinks it by 3 on each side, so (9,6,12,12) becomes
        /// (12,9,6,6).
        /// </summary>
        public virtual Rect GetIconArea()
        {
            bool selected = IsSelected;

            double width = (Icon != null) ? 12 : 0;
            Rect rectIcon = new Rect(selected ? 9 : 15, 6, width, width);

            if (m_bLeftDown && width > 0)
                rectIcon.Inflate(-3, -3);
            
            return rectIcon;
        }

        /// <summary>
        /// A 12 px square at y 6, placed a caption button width plus 3 px in from the right edge.
        /// Pressing moves that edge in by 3. With Width 120 and a caption width of 16, x is 101, or
        /// 98 while pressed.
        /// </summary>
        public virtual Rect GetCloseButtonArea()
        {
            Rect rectClose = new Rect(0, 0, this.Width, this.Height);

            double width = 12;

            if (m_bLeftDown)
                rectClose.Inflate(-3, -3);

            Rect rectCloseButton = new Rect(rectClose.Right
                - SystemInformation.SmallCaptionButtonSize.Width
                - 3, 6, width, width);

            return rectCloseButton;
        }

        /// <summary>
        /// When the tab is selected or hit, sizes the close button to its area. It then rebuilds
        /// the outline and applies it as the clip. A change of Hit, selection or m_bLeftDown
        /// therefore reshapes the tab only after a new measure pass, which Refresh requests.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (m_CloseButton != null)
            {
                bool selected = IsSelected || Hit; ;
                if (selected)
                {
                    Rect rectCloseButton = GetCloseButtonArea();
                    
                    m_CloseButton.InvalidateMeasure();

                    m_CloseButton.Width = rectCloseButton.Width;
                    m_CloseButton.Height = rectCloseButton.Height;
                    m_CloseButton.Margin = new Thickness(0);
                }
            }

            m_Geometry = GetGeometry();

            this.ClipToBounds = true;
            this.Clip = m_Geometry;
            this.VisualClip = m_Geometry;

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Position is set by Refresh from TallaTorUtil bounds rather than by the base panel, so
            // children other than the close button are not arranged here.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            // Only the close button is arranged, and only while it is a child and the tab is
            // selected or hit. finalSize is returned unchanged.
            if (m_CloseButton != null && m_CloseButton.Parent != null)
            {
                bool selected = IsSelected || Hit;
                if (selected)
                {
                    Rect rectCloseButton = GetCloseButtonArea();

                    m_CloseButton.Arrange(rectCloseButton);
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Traces the outline from the top-right corner. A counterclockwise arc curves inward, a
        /// line runs down the right side, clockwise arcs round the bottom corners, a line runs up
        /// the left side, and a counterclockwise arc curves out to the top-left. Filling treats the
        /// open figure as closed along the top. With Width 100, Height 24 and r 6, the points run
        /// (100,0), (94,6), (94,18), (88,24), (12,24), (6,18), (6,6), (0,0).
        /// </summary>
        public PathGeometry GetGeometry()
        {
            bool selected = IsSelected || Hit;

            // An idle tab gets r 0. Every arc then ends where it starts, leaving a plain rectangle
            // 3 px shorter than the tab.
            double r = selected ? 6 : 0;
            double height = this.Height - (selected ? 0 : 3);
            Rect rectSheet = new Rect(0, 0, this.Width, height);

            // Pressing insets the whole outline by 3 px on every side.
            if (m_bLeftDown)
                rectSheet.Inflate(-3, -3);

            PathFigure ptfShowFigure = new PathFigure();

            Point p0 = new Point(rectSheet.Right, rectSheet.Top);
            Point c0 = new Point(rectSheet.Right - r, rectSheet.Top + r);
            Point p1 = new Point(rectSheet.Right - r, rectSheet.Bottom - r);
            Point c1 = new Point(rectSheet.Right - r * 2, rectSheet.Bottom);
            Point p2 = new Point(rectSheet.Left + r * 2, rectSheet.Bottom);
            Point c2 = new Point(rectSheet.Left + r, rectSheet.Bottom - r);
            Point p3 = new Point(rectSheet.Left + r, rectSheet.Top + r);
            Point c3 = new Point(rectSheet.Left, rectSheet.Top);

            ptfShowFigure.StartPoint = p0;
            PathSegmentCollection pscShowSegments = new PathSegmentCollection();

            ArcSegment arcLine = new ArcSegment();
            arcLine.IsLargeArc = false;
            arcLine.SweepDirection = SweepDirection.Counterclockwise;
            arcLine.Point = c0;
            arcLine.Size = new System.Windows.Size(r, r);
            arcLine.RotationAngle = 90;
            pscShowSegments.Add(arcLine);

            LineSegment bezLine = new LineSegment();
            bezLine.Point = p1;
            pscShowSegments.Add(bezLine);

            arcLine = new ArcSegment();
            arcLine.IsLargeArc = false;
            arcLine.SweepDirection = SweepDirection.Clockwise;
            arcLine.Point = c1;
            arcLine.Size = new System.Windows.Size(r, r);
            arcLine.RotationAngle = 90;
            pscShowSegments.Add(arcLine);

            bezLine = new LineSegment();
            bezLine.Point = p2;
            pscShowSegments.Add(bezLine);

            arcLine = new ArcSegment();
            arcLine.IsLargeArc = false;
            arcLine.SweepDirection = SweepDirection.Clockwise;
            arcLine.Point = c2;
            arcLine.Size = new System.Windows.Size(r, r);
            arcLine.RotationAngle = 90;
            pscShowSegments.Add(arcLine);

            bezLine = new LineSegment();
            bezLine.Point = p3;
            pscShowSegments.Add(bezLine);

            arcLine = new ArcSegment();
            arcLine.IsLargeArc = false;
            arcLine.SweepDirection = SweepDirection.Counterclockwise;
            arcLine.Point = c3;
            arcLine.Size = new System.Windows.Size(r, r);
            arcLine.RotationAngle = 90;
            pscShowSegments.Add(arcLine);

            ptfShowFigure.Segments = pscShowSegments;

            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(ptfShowFigure);
            PathGeometry ptgGeometry = new PathGeometry();
            ptgGeometry.Figures = pfc;

            return ptgGeometry;
        }

        /// <summary>
        /// Tests a point in MDI frame coordinates against the tab's bounds in the same space.
        /// Returns false when the tab is detached or its bounds are empty.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return false;

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Uses the current mouse position, once TallaTorUtil reports the tab's bounds as valid.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Refresh sizes and arranges the tab to these bounds. BoundsAtMDIFrame is in the same
        /// space as GetMousePosAtMDIFrame, which the hit tests need.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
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
        /// Explicitly sets size and arranges to the bounds from TallaTorUtil, then restores NaN so
        /// an auto size stays auto after the forced layout.
        /// </summary>
        internal void Refresh()
        {
            // Skips the work while the MDI parent is closing (outside the designer), and while the
            // tab's parent has no parent of its own.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            if (this.Parent is FrameworkElement)
            {
                FrameworkElement element = this.Parent as FrameworkElement;
                if (element.Parent == null)
                    return;
            }

            // Empty bounds leave the tab as it is.
            Rect rect = Bounds;
            if (rect.IsEmpty)
                return;

            bool widthNaB = Double.IsNaN(this.Width);
            bool heightNaN = Double.IsNaN(this.Height);

            // Invalidating measure makes the next layout pass rebuild the outline and clip.
            // Invalidating the visual repaints with the current fade alpha.
            InvalidateMeasure();

            InvalidateVisual();

            this.Width = rect.Width;
            this.Height = rect.Height;

            this.Arrange(rect);

            if (widthNaB)
                this.Width = Double.NaN;

            if (heightNaN)
                this.Height = Double.NaN;
        }

        /// <summary>
        /// Records the starting sample and starts a periodic timer. An existing timer is
        /// rescheduled rather than replaced, which restarts its countdown.
        /// </summary>
        void CreateMouseHoverTimer(int nPeriod)
        {
            m_ptPreviousMousePos = Mouse.GetPosition(this);

            if (m_MouseHoverTimer != null)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }

            TimerCallback cb = new TimerCallback(MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new System.Threading.Timer(cb);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }

        /// <summary>
        /// Stops and releases the hover timer; does nothing when none exists.
        /// </summary>
        void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null)
                return;

            m_MouseHoverTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the check is posted to the MDI parent's dispatcher at
        /// Send priority before touching the mouse or tooltip. A tick that arrives after the timer
        /// was destroyed returns early.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (this.m_MouseHoverTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                 (Action)(() => { PanelTab.DetectMouseHover(this); }));
        }

        static internal void DetectMouseHover(PanelTab tab)
        {
            tab.DetectMouseHover();
        }
        
        /// <summary>
        /// Equal consecutive samples count as a hover. The timer keeps running, so a resting mouse
        /// calls MouseHover every period, and PopupToolTip absorbs the repeats when the text is
        /// unchanged.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point newMousePos = Mouse.GetPosition(this);
            if (m_ptPreviousMousePos == newMousePos)
                MouseHover();

            m_ptPreviousMousePos = newMousePos;
        }

        /// <summary>
        /// Restarts the fade from step 0 with alpha 0. A disabled tab switches brushes without
        /// starting a fade.
        /// </summary>
        internal void AnimateHitItem()
        {
            if (!IsEnabled)
                return;

            m_nAnimationStep = 0;
            m_dAlpha = 0.0;

            CreateAnimationTimer();
        }

        /// <summary>
        /// A running timer is kept, so a hit change mid-fade just restarts the step count on that
        /// timer.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TimerCallback cb = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(cb);
            m_AnimationTimer.Change(10, 10);
        }

        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            m_AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        /// <summary>
        /// Posts each step at Background priority, so fading yields to input and layout. A tick
        /// after the timer was destroyed is ignored.
        /// </summary>
        internal void AnimationTimer_Elapsed(object sender)
        {
            if (this.m_AnimationTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() => { PanelTab.DoAnimation(this); }));
        }

        /// <summary>
        /// The increment goes through AnimationStep, which either advances or ends the fade.
        /// </summary>
        internal static void DoAnimation(PanelTab tab)
        {
            tab.AnimationStep++;
        }

        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            // An out-of-range step stops the timer and is clamped into 0..30. Step 31, the tick
            // after the fade reached alpha 1, is what stops it. In-range steps recompute alpha and
            // refresh.
            set
            {
                m_nAnimationStep = value;
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();
                    
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;

                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;

                    return;
                }

                CreateBackgroundForAnimatedItem();
            }
        }

        /// <summary>
        /// Alpha is the step fraction; for example, step 15 of 30 gives 0.5, and both brushes draw
        /// at half opacity. At 1 the old brush is dropped, so only the new one is painted.
        /// </summary>
        internal void CreateBackgroundForAnimatedItem()
        {
            m_dAlpha = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;
            if (m_dAlpha >= 1)
            {
                m_brsPreAnimatedBrush = null;
                m_dAlpha = 1;
            }

            Refresh();
        }

        /// <summary>
        /// Records the state the brushes now represent and keeps the current brush as the one to
        /// fade out. It then clones the highlighted or plain theme brush, so OnRender can change
        /// the clone's opacity without altering the shared brush.
        /// </summary>
        internal void UpdateBackground()
        {
            bool selected = IsSelected;
            bool hit = Hit;
            m_bPreSelectedState = selected;
            m_bPreHitState = hit;

            m_brsPreAnimatedBrush = m_brsNewAnimatedBrush;
            m_brsNewAnimatedBrush = (selected || hit) ? FlexBrushes.ToolItemBackgroundAnimatedBrush.Clone()
                : FlexBrushes.PanelTabBackgroundBrush.Clone();
        }

        /// <summary>
        /// A theme change rebuilds the brush from the new theme and repaints.
        /// </summary>
        virtual protected void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            UpdateBackground();
            Refresh();
        }

        /// <summary>
        /// Shows the close button, sized to GetCloseButtonArea with no margin, while the tab is
        /// selected or hit and its sheet is not on the tasks screen; otherwise removes it. Does
        /// nothing before the button exists or when the tab is outside a sheet.
        /// </summary>
        internal void UpdateCloseButton()
        {
            if (m_CloseButton == null || ParentSheet == null)
                return;

            bool selected = IsSelected || Hit;
            if (selected && !ParentSheet.VisibleOnTasksScreen)
            {
                if (!this.Children.Contains(m_CloseButton))
                    this.Children.Add(m_CloseButton);

                Rect rectCloseButton = GetCloseButtonArea();
                m_CloseButton.InvalidateMeasure();

                m_CloseButton.Width = rectCloseButton.Width;
                m_CloseButton.Height = rectCloseButton.Height;
                m_CloseButton.Margin = new Thickness(0);
            }
            else
            {
                if (this.Children.Contains(m_CloseButton))
                    this.Children.Remove(m_CloseButton);
            }
        }
    }
}
