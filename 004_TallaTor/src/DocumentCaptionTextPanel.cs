/*
 * Draws a document caption bar and lays out its DocumentTab children as a row of overlapping tabs
 * along the bottom edge. Most queries and commands, such as selection, titles, icons, the maximum
 * tab width and tab rotation, are forwarded to the parent DocumentCaptionPanel, with defaults when
 * the parent is something else. Whenever children change, a worker thread posts MeasureTabs then
 * LayoutTabs to the MDI parent's dispatcher. Refresh re-arranges the panel into its computed
 * bounds, and in design mode m_rectBounds stands in for those bounds and is kept in step with
 * Width and Height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System.Threading;

namespace TallaTor
{
    class DocumentCaptionTextPanel : Panel
    {
        /// <summary>
        /// Last rectangle passed to this type's own Arrange; Bounds returns it in design mode when
        /// the parent is not a TallaTor type, and the Width and Height callbacks keep its size
        /// current there.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        public DocumentCaptionTextPanel()
        {
            Focusable = true;
            IsEnabled = true;
            ClipToBounds = true;
            // A transparent brush rather than no brush lets the whole area be painted and take
            // input.
            Background = new SolidColorBrush(Colors.Transparent);
        }

        static DocumentCaptionTextPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DocumentCaptionTextPanel), new FrameworkPropertyMetadata(typeof(DocumentCaptionTextPanel)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(DocumentCaptionTextPanel), new UIPropertyMetadata(true));

            // These metadata overrides attach the static change callbacks that copy new Width and
            // Height values into m_rectBounds.
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(DocumentCaptionTextPanel), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(DocumentCaptionTextPanel), new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
        }

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            // No part of this element responds to hit tests.
            return null;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Outside design mode the element gives no point hits at all, so clicks pass through
            // to what lies beneath; in the designer the Width by Height area is hit-testable so
            // the panel can be selected.
            if (DesignMode)
            {
                Rect r = new Rect(0, 0, Width, Height);
                if (r.Contains(hitTestParameters.HitPoint))
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Tab rotates the parent's selected tab to the right and Backspace rotates it to the
            // left; both are marked handled, but the base handler still runs afterwards.
            if (e.Key == Key.Tab)
            {
                RightRotateSelectedTab();
                e.Handled = true;
            }
            if (e.Key == Key.Back)
            {
                LeftRotateSelectedTab();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Layout is not done inline: a new thread posts the work back to the UI dispatcher at
            // Input priority, so UpdateTabs runs only after the current child change has
            // completed.
            Thread thread = new Thread(new ThreadStart(this.UpdateTabsThreadProc));
            thread.Start();
        }

        internal virtual void UpdateTabsThreadProc()
        {
            Thread.BeginCriticalRegion();
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                    new System.Action(delegate
                    {
                        UpdateTabs(this);
                    }));
            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// MeasureTabs sets each tab's size before LayoutTabs places it, because the placement
        /// reads tab.Width and tab.Height.
        /// </summary>
        internal static void UpdateTabs(DocumentCaptionTextPanel panel)
        {
            panel.MeasureTabs();
            panel.LayoutTabs();
        }

        internal void LayoutTabs()
        {
            // A detached panel has no Height worth aligning to, so nothing is placed.
            if (this.Parent == null) return;

            double x = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child != null && child is DocumentTab)
                {
                    DocumentTab tab = child as DocumentTab;
                    // Each tab is bottom-aligned to the panel's Height and advances x by its width
                    // minus 20, so neighbours overlap by 20; with 120-wide tabs they start at 0,
                    // 100 and 200. UpdateTabsZIndex lifts the selected tab above these overlaps.
                    tab.Arrange(new Rect(
                        x,
                        Height - tab.Height,
                        tab.Width,
                        tab.Height));
                    x += (tab.Width - 20);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            if (captionPanel == null) return;

            // Focus of the parent caption panel, not of this element, picks the gradient colours.
            bool bIsFocused = captionPanel.IsFocused;
            // Background Gradient
            Rect rectClient = new Rect(0, 0, ActualWidth, ActualHeight);
            Color color1 = bIsFocused ? Colors.Gold : Colors.DarkGray;
            Color color2 = bIsFocused ? Colors.Goldenrod : Colors.DarkGray;
            Color color3 = Colors.LightGoldenrodYellow;

            // A vertical gradient runs from color1 at the top through light goldenrod yellow at
            // the middle to color2 at the bottom: gold shades when focused, dark gray at both ends
            // otherwise, all at 80% opacity.
            LinearGradientBrush captionBrush = new LinearGradientBrush();
            captionBrush.StartPoint = new Point(0.5, 0);
            captionBrush.EndPoint = new Point(0.5, 1);
            captionBrush.GradientStops.Add(new GradientStop(color1, 0.0));
            captionBrush.GradientStops.Add(new GradientStop(color3, 0.5));
            captionBrush.GradientStops.Add(new GradientStop(color2, 1.0));
            captionBrush.Opacity = 0.8;

            drawingContext.DrawRectangle(captionBrush, null, rectClient);

            DrawIcon(drawingContext);
            DrawTitle(drawingContext);
        }

        /// <summary>
        /// A small-caption-button-sized square 3 units in from the left and centred vertically;
        /// DrawTitle starts the title at its right edge.
        /// </summary>
        protected Rect GetIconArea()
        {
            // Icon
            Rect rectIcon = new Rect(3,
                (ActualHeight - SystemInformation.SmallCaptionButtonSize.Height) / 2,
                SystemInformation.SmallCaptionButtonSize.Width,
                SystemInformation.SmallCaptionButtonSize.Height);

            return rectIcon;

        }

        protected virtual void DrawIcon(DrawingContext drawingContext)
        {
            // Only the regular document style shows an icon and title; the other styles leave the
            // gradient bare.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR) // DevComponents and MDI has no icon
                return;

            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;

            Rect rectIcon = GetIconArea();

            // Draw Icon
            drawingContext.DrawImage(captionPanel.Icon, rectIcon);
        }

        protected virtual void DrawTitle(DrawingContext drawingContext)
        {
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR) // DevComponents and MDI has no icon
                return;

            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            // Title
            double titleLeft = 3 + SystemInformation.SmallCaptionButtonSize.Width;
            // These starting values are replaced below by the icon's right edge and the close
            // button's left edge, which bound the title.
            double titleRight = ActualWidth - (SystemInformation.MediumCaptionButtonSize.Width + 1) * 3;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            if (captionPanel == null || captionPanel.Title == null) return;

            MDICaptionButton btnClose = captionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            // Without a laid-out close button there is no right edge for the title, so nothing is
            // drawn.
            if (btnClose == null) return;

            Rect rcBtnClose = btnClose.Bounds;
            if (rcBtnClose.IsEmpty) return;

            // The designer always shows the focused look.
            bool bIsFocused = DesignMode || captionPanel.IsFocused;

            // Icon
            Rect rectIcon = GetIconArea();
            titleLeft = rectIcon.Right;
            titleRight = rcBtnClose.Left;

            double titleWidth = titleRight - titleLeft;
            // No room between the icon and the close button means no title.
            if (titleWidth <= 0) return;

            // Title
            Typeface tfSemiBold = new Typeface(SystemFonts.CaptionFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
            Typeface tfNormal = new Typeface(SystemFonts.CaptionFontFamily, FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

            // Focused titles use semibold text in the control text colour, unfocused ones regular
            // weight in gray; the culture is fixed at en-us and the size at 14.
            FormattedText text = new FormattedText(
                captionPanel.Title,
                CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                bIsFocused ? tfSemiBold : tfNormal,
                14,
                bIsFocused ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush
                );
            // One line trimmed at a word with an ellipsis, so a long title never runs into the
            // close button.
            text.TextAlignment = TextAlignment.Left;
            text.Trimming = TextTrimming.WordEllipsis;
            text.MaxTextWidth = titleWidth;
            text.MaxLineCount = 1;

            // Centred between icon and close button: with titleLeft 19, titleRight 200 and a text
            // width of 81, left = 109.5 − 40.5 = 69; top centres the text vertically.
            double left = (titleLeft + titleRight) / 2 - text.Width / 2;
            double top = (ActualHeight - text.Height) / 2;

            drawingContext.DrawText(text, new Point(left, top));
        }

        #region "Callable Methods"
        /// <summary>
        /// The point must be in MDI-frame coordinates, the same space as BoundsAtMDIFrame; a
        /// detached panel or empty bounds never counts as a hit.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect r = BoundsAtMDIFrame;
            if (r.IsEmpty) return false;

            return r.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Uses the current mouse position, and returns false early when TallaTorUtil reports the
        /// panel's bounds as invalid.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return this.HitTest(ptMousePosAtMDIFrame);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FLEX_DOCUMENTSTYLE DocumentStyle
        {
            get
            {
                // Falls back to the regular style, which is the one that draws icon and title.
                if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                    return FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;

                DocumentCaptionPanel panel = this.Parent as DocumentCaptionPanel;
                return panel.DocumentStyle;
            }
        }

        /// <summary>
        /// Adding a tab that is already a child does nothing; otherwise the tab is detached from
        /// its old parent first, because a WPF element can have only one visual parent.
        /// </summary>
        internal void InsertTab(int nIndex, DocumentTab tab)
        {
            if (InternalChildren.Contains(tab))
                return;

            TallaTorUtil.DisConnectFromParent(tab);
            // Clamps only the upper end: index 10 with 3 children appends at position 3.
            nIndex = Math.Min(nIndex, InternalChildren.Count);
            InternalChildren.Insert(nIndex, tab);
            Refresh();
        }

        internal void RemoveTab(DocumentTab tab)
        {
            if (!InternalChildren.Contains(tab))
                return;

            InternalChildren.Remove(tab);
            Refresh();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            MeasureTabs();
            return base.MeasureOverride(availableSize);
        }

        internal void MeasureTabs()
        {
            // A negative maximum from the parent means no usable width, so tab sizes are left as
            // they are.
            double nAvailableMaxWidth = GetMaxTabWidth();
            if (nAvailableMaxWidth < 0) return;
            
            foreach (UIElement child in InternalChildren)
            {
                if (child != null && child is DocumentTab)
                {
                    DocumentTab tab = child as DocumentTab;
                    tab.InvalidateMeasure();
                    // Each tab gets the configured item width capped by the available maximum: 150
                    // configured and 90 available gives 90. Height is always the configured item
                    // height.
                    tab.Width = Math.Min(nAvailableMaxWidth, SystemManager.FlexParameters.DocumentTabItemSize.Width);
                    tab.Height = SystemManager.FlexParameters.DocumentTabItemSize.Height;
                }
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Tabs are placed directly by LayoutTabs rather than from finalSize, which is returned
            // unchanged; the initial-measure flag is set only when a valid maximum width exists.
            double nAvailableMaxWidth = GetMaxTabWidth();
            if (nAvailableMaxWidth < 0) return finalSize;

            TallaTorUtil.SetPassInitialMeasure(this, true);
            LayoutTabs();
            return finalSize;
        }

        internal void SelectTab(DocumentTab tab)
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            captionPanel.SelectTab(tab);
        }

        internal bool IsSelected(DocumentTab tab)
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return false;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            return captionPanel.IsSelected(tab);
        }

        internal string Title(DocumentTab tab)
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return null;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            return captionPanel.GetTabTitle(tab);
        }

        internal FlexDocument ParentDocument
        {
            get
            {
                if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                    return null;

                DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
                return captionPanel.ParentDocument;
            }
        }

        internal FlexDocumentTabSheet ParentSheet
        {
            get
            {
                if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                    return null;

                DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
                if (captionPanel.ParentDocument is FlexDocumentTabSheet)
                    return (FlexDocumentTabSheet)captionPanel.ParentDocument;
                return null;
            }
        }

        internal ImageSource Icon(DocumentTab tab)
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return null;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            return captionPanel.GetTabIcon(tab);
        }

        /// <summary>
        /// Detached panels fall back to the configured tab item width, so MeasureTabs then leaves
        /// widths at their full configured size.
        /// </summary>
        internal double GetMaxTabWidth()
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return TallaTor.SystemManager.FlexParameters.DocumentTabItemSize.Width;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            return captionPanel.GetMaxTabWidth();
        }

        /// <summary>
        /// True when any DocumentTab child reports Hit; the decision rests entirely on each tab's
        /// own Hit state.
        /// </summary>
        internal bool HitOnTab(System.Windows.Input.MouseEventArgs e)
        {
            foreach (UIElement child in InternalChildren)
            {
                if (child != null && child is DocumentTab)
                {
                    DocumentTab tab = child as DocumentTab;
                    if (tab.Hit)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Non-selected children get z-indices 0, 1, 2… in child order, skipping the selected tab,
        /// which gets the next value so it draws over its overlapping neighbours: for A, B
        /// (selected), C this gives A 0, C 1, B 2. Each tab is also refreshed on the way.
        /// </summary>
        internal void UpdateTabsZIndex()
        {
            DocumentTab SelectedTab = null;
            int i = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null) continue;

                if (child is DocumentTab)
                {
                    DocumentTab tab = child as DocumentTab;
                    tab.Refresh();
                    if (IsSelected(tab))
                    {
                        SelectedTab = tab;
                        continue;
                    }
                }
                Panel.SetZIndex(child, i);
                i++;
            }
            if (SelectedTab != null)
            {
                Panel.SetZIndex(SelectedTab, i);
            }
        }

        internal void RightRotateSelectedTab()
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            captionPanel.RightRotateSelectedTab();
        }

        internal void LeftRotateSelectedTab()
        {
            if (this.Parent == null || (!(this.Parent is DocumentCaptionPanel)))
                return;

            DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
            captionPanel.LeftRotateSelectedTab();
        }

        /// <summary>
        /// Swaps the two tabs' positions with paired remove and insert calls. For [A,B,C] with tab1
        /// C and tab2 A: remove C gives [A,B], insert C at 0 gives [C,A,B], remove A gives [C,B],
        /// insert A at 2 gives [C,B,A].
        /// </summary>
        internal void SwitchTabs(DocumentTab tab1, DocumentTab tab2)
        {
            int index1 = InternalChildren.IndexOf(tab1);
            int index2 = InternalChildren.IndexOf(tab2);
            if (index1 > index2)
            {
                InternalChildren.Remove(tab1);
                InternalChildren.Insert(index2, tab1);
                InternalChildren.Remove(tab2);
                InternalChildren.Insert(index1, tab2);
            }
            else
            {
                InternalChildren.Remove(tab2);
                InternalChildren.Insert(index1, tab2);
                InternalChildren.Remove(tab1);
                InternalChildren.Insert(index2, tab1);
            }
            Refresh();
        }

        #endregion

        #region "Implement IFlexDocking"

        /// <summary>
        /// Calls made through a DocumentCaptionTextPanel reference, such as the one in Refresh,
        /// arrive here and record the rectangle; calls made through a UIElement reference go
        /// straight to the base Arrange.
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
                // In the designer under a non-TallaTor parent the recorded arrange rectangle is
                // used; everywhere else the bounds are computed by TallaTorUtil.
                if (DesignMode && (!TallaTorUtil.IsTallaTorClassType(this.Parent)))
                    return m_rectBounds;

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

        #endregion //"Implement IFlexDocking"

        #region "Refresh, since Caption cannot Refresh itself"
        /// <summary>
        /// Re-runs layout and rendering on the panel directly from the computed Bounds, for callers
        /// that change tabs.
        /// </summary>
        internal void Refresh()
        {
            // Prevent from Unloading Document, Rendering
            if ((!DesignMode) && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            if (this.Parent != null && this.Parent is FrameworkElement)
            {
                FrameworkElement pnlSelf = this.Parent as FrameworkElement;
                // If the parent caption panel is itself detached, the computed bounds would not be
                // meaningful.
                if (pnlSelf.Parent == null)
                    return;
            }
            Rect rectBounds = this.Bounds;
            if (rectBounds.IsEmpty)
                return;

            // Width and Height are pinned to the bounds only for this arrange; any value that was
            // auto (NaN) before is put back afterwards, so the panel keeps sizing automatically.
            bool bSetDefaultWidth = Double.IsNaN(this.Width);
            bool bSetDefaultHeight = Double.IsNaN(this.Height);
            this.InvalidateMeasure();
            this.InvalidateVisual();
            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;
            this.Arrange(rectBounds);

            if (bSetDefaultWidth)
                this.Width = Double.NaN;
            if (bSetDefaultHeight)
                this.Height = Double.NaN;
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DocumentCaptionTextPanel))
                return;

            DocumentCaptionTextPanel pSender = sender as DocumentCaptionTextPanel;
            pSender.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            // Only in design mode and only once a rectangle has been recorded; a NaN Width carries
            // no size to copy.
            if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(this.Width))
                return;
            m_rectBounds.Width = this.Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DocumentCaptionTextPanel))
                return;

            DocumentCaptionTextPanel pSender = sender as DocumentCaptionTextPanel;
            pSender.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            // Mirrors the Width callback for Height.
            if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(this.Height))
                return;
            m_rectBounds.Height = this.Height;
        }
        #endregion
    }
}
