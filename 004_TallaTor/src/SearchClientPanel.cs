/*
 * Shows a scrollable list of search results under a one-line summary title, keeping as WPF
 * children only the results that currently fall inside the visible area. Results are kept in order
 * in a private list. MeasureSize works out the total content height, and UpdateScrollBar uses that
 * height to add or remove the vertical scroll bar and set its range. RelayoutAllItems then places
 * the title and each visible result at its offset from the scroll position, removes results that
 * are out of view and clips the one cut by the bottom edge. SuspendLayout stops the measure,
 * arrange, scroll-bar and refresh work until ResumeLayout or PerformLayout runs it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class SearchClientPanel : Panel
    {
        /// <summary>
        /// Every result, in display order. Children holds only the results visible at the moment,
        /// plus the title and, when needed, the scroll bar.
        /// </summary>
        private List<SearchResultItem> m_lsResults = new List<SearchResultItem>();

        private TextBlock m_Title = new TextBlock();
        private ScrollBar m_VerticalScrollBar = new ScrollBar();
        /// <summary>
        /// Pixels the content is scrolled up. The scroll handler keeps it between the scroll bar's
        /// Minimum and Maximum, and it goes back to 0 in RemoveAll and whenever the content fits
        /// without scrolling.
        /// </summary>
        private double m_dVerticalOffset = 0.0d;
        private double m_dVerticalStep = 12.0d;
        /// <summary>
        /// Total content height, written as a side effect of MeasureSize: each item height plus one
        /// gap, plus the title height plus one gap.
        /// </summary>
        private double m_dMaxHeight = 0.0d;
        private double m_dItemGap = 16.0d;
        /// <summary>
        /// While true, MeasureOverride, ArrangeOverride, UpdateScrollBar and Refresh return at
        /// once. RelayoutAllItems does not check it.
        /// </summary>
        private bool m_bSuspendLayout = false;

        private string m_csSearchContent = null;

                 
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchClientPanel()
        {
            this.Background = new SolidColorBrush(Colors.Transparent);

            this.m_VerticalScrollBar.Orientation = System.Windows.Controls.Orientation.Vertical;
            // Scrolling only changes the offset and then lays the items out again by hand. No
            // ScrollViewer is involved.
            this.m_VerticalScrollBar.Scroll += VerticalScrollBar_Scroll;

            // Each size change recomputes the scroll bar range and the set of visible items.
            this.SizeChanged += SearchClientPanel_SizeChanged;
        }

       [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        
        private void SearchClientPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollBar();

            this.ClipToBounds = true;

            // Results above the top are arranged at negative Y, so this clip to the panel's own
            // area hides whatever extends past its edges.
            this.Clip = new RectangleGeometry(new Rect(0.0d, 0.0d, e.NewSize.Width, e.NewSize.Height));
        }
                
        protected void VerticalScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            // Moves the offset according to the kind of scroll. Kinds not listed here leave it
            // unchanged but still pass through the clamp and the relayout below.
            switch (e.ScrollEventType)
            {
                case ScrollEventType.SmallDecrement:
                    {
                        m_dVerticalOffset -= m_dVerticalStep;
                        break;
                    }

                case ScrollEventType.SmallIncrement:
                    {
                        m_dVerticalOffset += m_dVerticalStep;
                        break;
                    }

                case ScrollEventType.ThumbTrack:
                    {
                        m_dVerticalOffset = e.NewValue;
                        break;
                    }

                case ScrollEventType.First:
                    {
                        m_dVerticalOffset = 0.0d;
                        break;
                    }

                case ScrollEventType.Last:
                    {
                        // m_dMaxHeight is larger than the scroll bar's Maximum whenever the bar is
                        // shown, so the clamp below brings this back to Maximum.
                        m_dVerticalOffset = m_dMaxHeight;
                        break;
                    }

                case ScrollEventType.LargeDecrement:
                    {
                        m_dVerticalOffset -= this.Height;
                        break;
                    }

                case ScrollEventType.LargeIncrement:
                    {
                        m_dVerticalOffset += this.Height;
                        break;
                    }
            }

            // Clamp to the scroll bar's range. For example, an offset of 5 after a SmallDecrement
            // of 12 becomes -7, which is raised to 0.
            m_dVerticalOffset = Math.Max(m_VerticalScrollBar.Minimum, m_dVerticalOffset);
            m_dVerticalOffset = Math.Min(m_dVerticalOffset, m_VerticalScrollBar.Maximum);

            m_VerticalScrollBar.Value = m_dVerticalOffset;

            RelayoutAllItems();
        }

        /// <summary>
        /// Override this property is to ensure the template can always be applied
        /// to every instance of this class.
        /// </summary>
        static SearchClientPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchClientPanel), new FrameworkPropertyMetadata(typeof(SearchClientPanel)));
        }

        /// <summary>
        /// The panel never reports geometry hits for itself.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return null;
        }

        protected override System.Windows.Media.HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // The panel's own area takes a point hit only in design mode, and only inside its
            // explicit Width and Height. Otherwise it returns null; WPF hit-tests child elements
            // on their own.
            if (this.DesignMode == true)
            {
                Rect bounds = new Rect(0.0d, 0.0d, this.Width, this.Height);

                if (bounds.Contains(hitTestParameters.HitPoint) == true)
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
            }
            
            return null;
        }

        internal void Add(SearchResultItem item)
        {
            // Adding the same item instance twice is ignored, so an item is never in the list or
            // in Children twice.
            if (this.m_lsResults.Contains(item) == true)
            {
                return;
            }

            this.m_lsResults.Add(item);
            this.Children.Add(item);
        }

        internal void RemoveAll()
        {
            m_lsResults.Clear();
            // This also removes the title and the scroll bar from Children. RelayoutAllItems adds
            // the title back, and UpdateScrollBar adds the bar back when it is needed.
            this.Children.Clear();

            m_dVerticalOffset = 0.0d;
        }
        
        /// <summary>
        /// Gives each item an explicit Width and Height from its own MeasureSize and returns the
        /// panel width together with the total content height. Both values are rounded up.
        /// </summary>
        protected Size MeasureSize(Size availableSize)
        {
            m_dMaxHeight = 0.0d;
            Size szAvailable = availableSize; 
            foreach (SearchResultItem item in m_lsResults)
            {
                Size szResult = item.MeasureSize(szAvailable);
                m_dMaxHeight += (szResult.Height + m_dItemGap);

                item.InvalidateMeasure();
                item.Width = this.Width;
                item.Height = szResult.Height;
            }

            // If the content is at least as tall as the panel, a scroll bar will take width, and
            // narrower items may wrap to more lines. So every item is measured again at the
            // reduced width and the total is summed again. For example, three items of height 40
            // give 3 × (40 + 16) = 168 before the title is added.
            if (m_dMaxHeight >= this.Height)
            {
                m_dMaxHeight = 0.0d;
                szAvailable = new Size(Math.Max(0.0d, availableSize.Width - SystemManager.FlexParameters.ScrollBarThickness), availableSize.Height);

                foreach (SearchResultItem item in m_lsResults)
                {
                    Size szResult = item.MeasureSize(szAvailable);
                    m_dMaxHeight += (szResult.Height + m_dItemGap);

                    item.InvalidateMeasure();
                    item.Width = szAvailable.Width;
                    item.Height = szResult.Height;
                }
            }

            // The title goes on top of the items. A 16-pixel title makes the 168 in the example
            // above 200.
            Size szTitle = DrawTitle(szAvailable, null);
            m_dMaxHeight += (szTitle.Height + m_dItemGap);
                
            return new Size(Math.Ceiling(availableSize.Width), Math.Ceiling(m_dMaxHeight)); 
        }


        protected override System.Windows.Size MeasureOverride(Size availableSize)
        {
            // While suspended, only the base measure runs, and no explicit item sizes are set.
            if (m_bSuspendLayout == true)
            {
                return base.MeasureOverride(availableSize);
            }

            Size szAvailable = availableSize;
            
            // When the scroll bar is shown, it is sized to the standard thickness by the full
            // panel height, and the items get that much less width.
            if (m_VerticalScrollBar.Parent != null)
            {
                double dHorizontalBarHeight = 0.0d;
                m_VerticalScrollBar.InvalidateMeasure();
                m_VerticalScrollBar.Width = SystemManager.FlexParameters.ScrollBarThickness;
                m_VerticalScrollBar.Height = Math.Max(0.0d, this.Height - dHorizontalBarHeight);
                m_VerticalScrollBar.Margin = new Thickness(0.0d);

                szAvailable = new Size(Math.Max(0.0d, availableSize.Width - SystemManager.FlexParameters.ScrollBarThickness), availableSize.Height);
            }

            Size szTitle = DrawTitle(szAvailable, null);
            this.m_Title.InvalidateMeasure();
            this.m_Title.Width = szAvailable.Width;
            this.m_Title.Height = szTitle.Height;

            // Only results that are currently children are sized here. Results out of view keep
            // the sizes they got from MeasureSize.
            foreach (UIElement element in Children)
            {
                if (element is SearchResultItem)
                {
                    SearchResultItem item = element as SearchResultItem;

                    Size szResult = item.MeasureSize(szAvailable);
                    // An empty size from the item leaves that item's explicit Width and Height as
                    // they were.
                    if (szResult.IsEmpty == false)
                    {
                        item.InvalidateMeasure();
                        item.Width = szAvailable.Width;
                        item.Height = szResult.Height;
                    }
                }
            }
            
            return base.MeasureOverride(availableSize);
        }


        protected override System.Windows.Size ArrangeOverride(Size finalSize)
        {
            if (m_bSuspendLayout == true)
            {
                return finalSize;
            }

            TallaTorUtil.SetPassInitialMeasure(this, true);

            Size szAvailable = Size.Empty;
            // The scroll bar's width is taken off the available width only while the bar is a
            // child of this panel.
            if (m_VerticalScrollBar.Parent == null)
            {
                szAvailable = new Size(this.Width, this.Height);
            }
            else
            {
                szAvailable = new Size(this.Width - m_VerticalScrollBar.Width, this.Height);
            }
            
            Size szTitle = DrawTitle(szAvailable, null);
            m_Title.Arrange(new Rect(0.0d, -m_dVerticalOffset, m_Title.Width, m_Title.Height));
                
                 int count = m_lsResults.Count;
            // The first item starts one gap below the title, and everything is shifted up by the
            // scroll offset.
            double dCurrentY = -m_dVerticalOffset + szTitle.Height + m_dItemGap;

            for (int i = 0; i < count; i++)
            {
                SearchResultItem item = m_lsResults[i];

                // Items whose size has not yet been set explicitly are not arranged, and they take
                // no space in the running Y.
                if (Double.IsNaN(item.Width) == true || Double.IsNaN(item.Height) == true)
                {
                    continue;
                }

                // Items whose bottom edge is at or above the title height plus the gap are
                // skipped. For example, with offset 100, title 16 and items 40 tall, Y starts at
                // -68. The first two items end at -28 and 28, both at or above 32, so they are
                // skipped. The third item is arranged at 44.
                if ((dCurrentY + item.Height) <= (szTitle.Height + m_dItemGap))
                {
                    dCurrentY += (item.Height + m_dItemGap);
                    continue;
                }

                item.Arrange(new Rect(0, dCurrentY, item.Width, item.Height));

                dCurrentY += (item.Height + m_dItemGap);

                // Once Y passes the panel's height, later items would be out of view, so arranging
                // stops.
                if (dCurrentY > this.Height)
                {
                    break;
                }
            }
            
            if (m_VerticalScrollBar.Parent != null)
            {
                m_VerticalScrollBar.InvalidateArrange();
                m_VerticalScrollBar.Arrange(new Rect(this.Width - m_VerticalScrollBar.Width, 0, m_VerticalScrollBar.Width, m_VerticalScrollBar.Height));
            }

            return base.ArrangeOverride(finalSize);
        }

        internal void UpdateScrollBar()
        {
            if (m_bSuspendLayout == true)
            {
                return;
            }

            // The panel needs an explicit size. Refresh sets Width and Height for a moment so that
            // this method can run.
            if (Double.IsNaN(this.Width) == true || Double.IsNaN(this.Height) == true)
            {
                return;
            }

            // Run for its side effect: this refreshes m_dMaxHeight.
            this.MeasureSize(new Size(this.Width, this.Height));

            double dWidth = this.Width;
            double dHeight = this.Height;

            double dReservedHorizontalWidth = 0.0d;
            // The scroll bar is shown only when the content is taller than the panel. When it is
            // hidden, the offset goes back to 0 so that nothing stays scrolled out of view.
            if (dHeight < m_dMaxHeight)
            {
                if (this.m_VerticalScrollBar.Parent == null)
                {
                    this.Children.Add(this.m_VerticalScrollBar);
                }

                dReservedHorizontalWidth = SystemManager.FlexParameters.ScrollBarThickness;
            }
            else
            {
                if (this.m_VerticalScrollBar.Parent != null)
                {
                    this.Children.Remove(this.m_VerticalScrollBar);
                }

                m_dVerticalOffset = 0.0d;
            }

            double dReservedVerticalHeight = 0.0d;
            if (dWidth < dReservedHorizontalWidth)
            {
                dReservedVerticalHeight = SystemManager.FlexParameters.ScrollBarThickness;
                if (this.m_VerticalScrollBar.Parent == null)
                {
                    if (dHeight < (m_dMaxHeight + dReservedVerticalHeight))
                    {
                        this.Children.Add(this.m_VerticalScrollBar);
                    }
                }
            }

            if (this.m_VerticalScrollBar.Parent != null)
            {
                // The range lets the offset go from 0 up to the amount that does not fit. For
                // example, a 300-pixel panel with 500 pixels of content gets a viewport of 300 and
                // a Maximum of 200.
                this.m_VerticalScrollBar.ViewportSize = Math.Max(0.0d, dHeight - dReservedVerticalHeight);
                this.m_VerticalScrollBar.Minimum = 0.0d;
                this.m_VerticalScrollBar.Maximum = m_dMaxHeight - m_VerticalScrollBar.ViewportSize;
                this.m_VerticalScrollBar.Value = m_dVerticalOffset;
            }

            // Refresh lays the panel out again within its bounds. RelayoutAllItems then places the
            // items for the current offset.
            Refresh();
            RelayoutAllItems();
        }
        
        internal void Refresh()
        {
            if (m_bSuspendLayout == true)
            {
                return;
            }

            // Nothing is refreshed while the docking manager's MDI parent reports that it is
            // closing.
            if (TallaTorDockingManager.MDIParent.MDIClosing == true)
            {
                return;
            }

            Rect bounds = this.Bounds;
            if (bounds.IsEmpty == true)
            {
                return;
            }

            bool bWidthNaN = Double.IsNaN(this.Width);
            bool bHeightNaN = Double.IsNaN(this.Height);

            // Width and Height are set to the current bounds for the arrange pass, and the checks
            // below then put back NaN where it was. This keeps an automatically sized panel
            // automatic.
            this.InvalidateMeasure();
            this.InvalidateVisual();

            this.Width = bounds.Width;
            this.Height = bounds.Height;
            this.Arrange(bounds);

            if (bWidthNaN == true)
            {
                this.Width = Double.NaN;
            }

            if (bHeightNaN == true)
            {
                this.Height = Double.NaN;
            }
        }

        public Rect Bounds
        {
            get
            {
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Suspends the layout logic for the System.Windows.SearchClientPanel.
        /// </summary>
        public void SuspendLayout()
        {
            // Calls to Add while suspended do not cause a layout for each item, because the layout
            // methods return early.
            m_bSuspendLayout = true;
        }

        /// <summary>
        /// Resumes usual layout logic.
        /// </summary>
        /// <param name="bPerformLayout">True to perform the layout immediately.</param>
        public void ResumeLayout(bool bPerformLayout)
        {
            m_bSuspendLayout = false;

            if (bPerformLayout == true)
            {
                // UpdateScrollBar already ends with a Refresh, so this Refresh runs a second time.
                UpdateScrollBar();
                Refresh();
            }
        }

        public void PerformLayout()
        {
            // Unlike ResumeLayout, this always clears the flag and lays the panel out.
            m_bSuspendLayout = false;

            UpdateScrollBar();
            Refresh();
        }
        
        /// <summary>
        /// Keeps Children in step with the visible window: results fully above the top or below the
        /// bottom are removed, visible ones are added and arranged, and the one cut by the bottom
        /// edge is clipped. Results are moved at arrange time rather than through a layout pass, so
        /// this also runs on every scroll.
        /// </summary>
        internal void RelayoutAllItems()
        {
            int count = m_lsResults.Count;

            // Runs over the current children before any of them are removed or moved in this pass.
            StopAllButtonAnimation();

            // Adds the title back if RemoveAll cleared it.
            if (m_Title.Parent == null)
            {
                Children.Add(m_Title);
            }

            Size szAvailable = Size.Empty;
            if (m_VerticalScrollBar.Parent == null)
            {
                szAvailable = new Size(this.Width, this.Height);
            }
            else
            {
                szAvailable = new Size(this.Width - m_VerticalScrollBar.Width, this.Height);
            }
            
            Size szTitle = DrawTitle(szAvailable, null);
            m_Title.Arrange(new Rect(0.0d, -m_dVerticalOffset, m_Title.Width, m_Title.Height));
            
            // The title moves up by the offset, and its clip hides the part above the panel's top.
            // For example, with a 16-pixel title and offset 10, the clip starts at 10 in the
            // title's own coordinates and is 6 high. At an offset of 16 or more, the height
            // becomes 0.
            double dTitleHeight = Math.Max(0.0d, m_Title.Height - m_dVerticalOffset);
            m_Title.ClipToBounds = true;
            m_Title.Clip = new RectangleGeometry(new Rect(0.0d, m_dVerticalOffset, m_Title.Width, dTitleHeight));

            double dCurrentY = szTitle.Height + m_dItemGap;

            double dHeight = this.Height;

            // dNextY is each item's top edge in panel coordinates, after scrolling.
            double dNextY = -m_dVerticalOffset + dCurrentY;
            List<SearchResultItem> arrangedList = new List<SearchResultItem>();

            for (int i = 0; i<count; i++)
            {
                SearchResultItem item = m_lsResults[i];

                bool bIsClip = false;
                double dClipX = 0.0d;
                double dClipY = 0.0d;
                double dClipWidth = 0.0d;
                double dClipHeight = 0.0d;

                // Items without an explicit size take no space, the same as in ArrangeOverride.
                if (Double.IsNaN(item.Width) == true || Double.IsNaN(item.Height) == true)
                {
                    continue;
                }

                item.ClipToBounds = false;

                // The whole item is above the top, so it is taken out of Children, but its height
                // still moves the position forward.
                if ((dNextY + item.Height) <= 0.0d)
                {
                    if (item.Parent != null)
                    {
                        this.Children.Remove(item);

                        item.ClipToBounds = false;
                    }
                    
                    dNextY += item.Height + this.m_dItemGap;
                    
                    continue;
                }

                if (dNextY > 0.0d)
                {
                    // The item starts below the visible area. All later items do too, so the loop
                    // ends here. The sweep after the loop removes any later items that are still
                    // children.
                    if (dNextY > dHeight)
                    {
                        if (item.Parent == null)
                        {
                            break;
                        }

                        item.ClipToBounds = false;
                        this.Children.Remove(item);

                        break;
                    }
                    else
                    {
                        // The item crosses the bottom edge, so only its visible part is kept. For
                        // example, panel height 300, top at 280 and item height 40 give a clip
                        // height of 40 − (320 − 300) = 20.
                        if (dNextY + item.Height >= dHeight)
                        {
                            bIsClip = true;

                            dClipY = 0.0d;
                            dClipWidth = item.Width;
                            dClipHeight = item.Height - (dNextY + item.Height - dHeight);
                        }
                    }
                }

                if (item.Parent == null)
                {
                    Children.Add(item);
                }
                else if (item.Parent != this)
                {
                    // An element can have only one visual parent, so it is detached from any other
                    // panel before it is added here.
                    TallaTorUtil.DisConnectFromParent(item);
                    Children.Add(item);
                }
                
                if (bIsClip == true)
                {
                    item.ClipToBounds = true;

                    item.Clip = new RectangleGeometry(new Rect(dClipX, dClipY, dClipWidth, dClipHeight));
                }
                else
                {
                    item.ClipToBounds = false;
                    item.Clip = null;
                }

                item.InvalidateMeasure();
                item.Arrange(new Rect(0, dNextY, item.Width, item.Height));

                arrangedList.Add(item);

                dNextY += item.Height + this.m_dItemGap;
            }
            
            {
                int nChildrenCount = Children.Count;
                // Walks backwards so that a removal does not shift the indexes still to be
                // visited. This removes every result child that was not arranged in this pass.
                for (int i = nChildrenCount - 1; i >= 0; i--)
                {
                    UIElement element = Children[i];
                    if (element == null)
                    {
                        continue;
                    }

                    if (element is SearchResultItem && arrangedList.IndexOf((SearchResultItem)element) == -1)
                    {
                        Children.Remove(element);
                    }
                }

                arrangedList.Clear();
            }
        }

        private void StopAllButtonAnimation()
        {
            foreach (UIElement element in this.Children)
            {
                if (element is SearchResultItem)
                {
                    SearchResultItem item = element as SearchResultItem;
                    item.StopAnimation();
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The Parent check makes the setup and the add happen once.
            if (m_Title.Parent == null)
            {
                m_Title.TextAlignment = TextAlignment.Center;
                m_Title.TextWrapping = TextWrapping.Wrap;
                m_Title.TextTrimming = TextTrimming.CharacterEllipsis;
                // These font settings match the Typeface and size that DrawTitle measures with, so
                // the measured height follows the TextBlock.
                m_Title.FontFamily = System.Windows.SystemFonts.MenuFontFamily;
                m_Title.FontSize = 12.0d;
                m_Title.FontStyle = FontStyles.Normal;
                m_Title.FontWeight = FontWeights.Regular;
                m_Title.FontStretch = FontStretches.Normal;
                m_Title.Background = new SolidColorBrush(Colors.Transparent);

                this.Children.Add(m_Title);
            }
        }
        /// <summary>
        /// Sets the title text from the current result count and returns the size of that text when
        /// it wraps at the available width.
        /// </summary>
        internal Size DrawTitle(Size szAvailable, DrawingContext dc)
        {
            int count = this.m_lsResults.Count;

            string csTitle = null;
            // For example, 5 results give "Search is complete. There are 5 results found."
            if (count == 0)
            {
                csTitle = "Search is complete. There are no results found.";
            }
            else if (count == 1)
            {
                csTitle = "Search is complete. There is one result found.";
            }
            else
            {
                csTitle = "Search is complete. There are " + count.ToString() + " results found.";
            }

            this.m_Title.Text = csTitle;

            Typeface typeFace = new Typeface(System.Windows.SystemFonts.MenuFontFamily, FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);
            FormattedText text = new FormattedText(csTitle,
                                                                              System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                                              System.Windows.FlowDirection.LeftToRight,
                                                                              typeFace,
                                                                              12.0d,
                                                                              SystemColors.InfoTextBrush);

            text.TextAlignment = TextAlignment.Left;
            text.Trimming = TextTrimming.CharacterEllipsis;
            // Limiting the width makes FormattedText wrap, so a narrow panel gives a taller title.
            text.MaxTextWidth = szAvailable.Width;

            return new Size(text.Width, text.Height);
        }
        /// <summary>
        /// Holds the uppercased query that SearchPanel sets before each search.
        /// </summary>
        internal string SearchContent
        {
            get
            {
                return m_csSearchContent;
            }
            set
            {
                m_csSearchContent = value;
            }
        }
    }
}
