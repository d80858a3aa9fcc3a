/*
 * Panel that draws one task button as a cell of a TaskListBox. The top holds a rounded square of
 * side Width - 4, filled with a gold gradient while hovered or selected and with the tool-strip
 * gradient otherwise; the button's first child is painted into it as a picture, and the button
 * text is drawn on one line in the strip below. The item has no layout of its own: the owning list
 * box sizes and places it, and Hit and selection changes call Refresh to redraw. ImageListSorter
 * orders items by text for the list box.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Windows.Design;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using TallaTor;

namespace Customization
{
    [ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public class TaskListItem : Panel
    {
        #region Constructors

        /// <summary>
        /// The button is used right away to subscribe to its ownership changes, so it must not be
        /// null.
        /// </summary>
        public TaskListItem(TaskButton button)
        {
            this.Focusable = true;

            this.IsEnabled = true;

            m_TaskButton = button;

            m_TaskButton.OwnershipChangedEvent += new OwnershipButtonChangedEventHandler(TaskButton_OwnershipChangedEvent);

            SetDefaultBackground();
        }

        /// <summary>
        /// Only a change away from an existing owner redraws the cell; gaining a first owner does
        /// not.
        /// </summary>
        protected void TaskButton_OwnershipChangedEvent(object sender, ValueChangedEventArgs<object> e)
        {
            if(e.OldValue != null)
            {
                this.Refresh();
            }
        }

        #endregion


        #region Helper Members

        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }        

        #endregion


        #region Properties

        protected TaskButton m_TaskButton = null;

        public TaskButton TaskButton
        {
            get
            {
                return m_TaskButton;
            }
        }

        /// <summary>
        /// ID and Text are read through to the button on each call, so they follow the button's
        /// current values.
        /// </summary>
        public long ID
        {
            get
            {
                return m_TaskButton.ID;
            }
        }

        public virtual string Text
        {
            get
            {
                return m_TaskButton.Text; 
            }
        }
        public void Arrange(Rect finalRect)
        {
            base.Arrange(finalRect);
        }
       

        public virtual Rect Bounds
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
        /// Unlike the list box, design mode allows sizing without a parent. Empty, NaN or unchanged
        /// bounds are ignored.
        /// </summary>
        internal virtual void SetBounds(Rect rectBounds)
        {
            if (this.Parent == null && !DesignMode)
            {
                return;
            }

            if (rectBounds.IsEmpty || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
            {
                return;
            }

            if(this.Bounds == rectBounds)
            {
                return;
            }

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            Arrange(rectBounds);
        }        

        #endregion


        #region Overrides

        /// <summary>
        /// Reports the given size and arranges no children; all content is drawn in OnRender.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            return finalSize;            
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if(m_TaskButton == null || m_TaskButton.Owner != null || m_TaskButton.Children.Count == 0)
            {
                return availableSize;
            }

            return availableSize;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            this.Hit = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.Hit = false;
        }
               

        /// <summary>
        /// Draws nothing at zero size, or outside the designer unless the parent is a TaskListBox.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if(this.Width == 0.0 || this.Height == 0.0)
            {
                return;
            }

            if(!DesignMode)
            {
                if(this.Parent == null || !(this.Parent is TaskListBox))
                {
                    return;
                }
            }

            double iconWidth = 1;

            // The icon area uses Width for both sides, inset 2 pixels with 5-pixel corners.
            // Example: a 40 by 62 item gets the square (2, 2, 36, 36).
            Rect r = new Rect(2, 2, Math.Max(0, (this.Width - 4)), Math.Max(0, (this.Width - 4)));


            GeometryGroup gg = new GeometryGroup();

            RectangleGeometry rg = new RectangleGeometry(r, 5, 5);

            gg.Children.Add(rg);

            if(this.Hit || this.IsSelected)
            {                
                Color startColor = Colors.Gold;
                Color endColor = Colors.Goldenrod;
                Color middleColor = Colors.LightGoldenrodYellow;

                LinearGradientBrush gradientBrush = new LinearGradientBrush();

                gradientBrush.StartPoint = new Point(0.5, 0);
                gradientBrush.EndPoint = new Point(0.5, 1);


                gradientBrush.GradientStops.Add(new GradientStop(startColor, 0));
                gradientBrush.GradientStops.Add(new GradientStop(middleColor, 0.5));
                gradientBrush.GradientStops.Add(new GradientStop(endColor, 1));

                drawingContext.DrawGeometry(gradientBrush, null, gg);
            }
            else
            {
                
                drawingContext.DrawGeometry(this.Background, null, gg);
            }

            
            // The button's first child is painted through a VisualBrush whose Viewbox is that
            // child's bounds, stretched over the top Width by Width square. Children after the
            // first are not drawn.
            if (m_TaskButton != null && m_TaskButton.Children.Count > 0)
            {                
                Visual v = m_TaskButton.Children[0];

                Rect rectBounds = TallaTorUtil.GetBounds((FrameworkElement)v);

                if (!rectBounds.IsEmpty)
                {
                    Rect rectViewport = new Rect(0, 0, this.Width, this.Width);

                    VisualBrush drawingBrush = null;
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext dc = drawingVisual.RenderOpen();

                    drawingBrush = new VisualBrush(v);

                    drawingBrush.Stretch = Stretch.Fill;

                    drawingBrush.AlignmentX = System.Windows.Media.AlignmentX.Center;
                    drawingBrush.AlignmentY = System.Windows.Media.AlignmentY.Center;

                    drawingBrush.AutoLayoutContent = false;

                    drawingBrush.Viewbox = rectBounds;
                    drawingBrush.ViewboxUnits = BrushMappingMode.Absolute;

                    drawingBrush.Viewport = rectViewport;
                    drawingBrush.ViewportUnits = BrushMappingMode.Absolute;


                    dc.DrawRectangle(drawingBrush, null, rectBounds);

                    dc.Close();

                    drawingContext.DrawRectangle(drawingBrush, null, rectViewport);
                }
            }           


            if (this.Text != null)
            {
                string text = this.Text;

                // Ampersands and line breaks are removed from the local copy only; the button's
                // text is unchanged.
                TallaTorUtil.RemoveAmpersand(ref text);
                TallaTorUtil.RemoveNewLine(ref text);

                iconWidth += 5;

                if((this.Width - iconWidth) > 0)
                {
                    // The strip lies below the square, from y = Width with height Height - Width,
                    // starting 6 pixels in. Example: a 40 by 62 item gives the strip (6, 40, 34,
                    // 22) and the text point (23, 46), the strip centre moved up 5.
                    Rect rectTextBounds = new Rect(iconWidth, this.Width, (this.Width - iconWidth), (this.Height - this.Width));

                    double size = TaskListBox.FontSize;

                    Typeface typeFace = new Typeface(TaskListBox.Font, TaskListBox.FontStyle, FontWeights.Normal, FontStretches.Normal);

                    // Uses the list box's fixed font and size and a fixed en-us culture, with a
                    // gray brush when disabled; MaxLineCount 1 keeps the label to one line.
                    FormattedText formatedText = new FormattedText(text,
                                                        System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                        FlowDirection.LeftToRight,
                                                        typeFace,
                                                        size,
                                                        this.IsEnabled ? SystemColors.InfoTextBrush : SystemColors.GrayTextBrush);

                    formatedText.TextAlignment = TextAlignment.Center;
                    formatedText.MaxLineCount = 1;

                    double x = (rectTextBounds.Left + rectTextBounds.Right) / 2;
                    double y = (rectTextBounds.Top + rectTextBounds.Bottom) / 2 - 5;

                    Point ptText = new Point(x, y);

                    drawingContext.DrawText(formatedText, ptText);
                }
            }
        }

        #endregion


        #region Indications

        protected bool m_bHit = false;

        /// <summary>
        /// A change calls Refresh, which redraws the gold highlight on or off.
        /// </summary>
        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                if(m_bHit == value)
                {
                    return;
                }

                m_bHit = value;

                this.Refresh();
            }
        }
                
        #endregion


        #region Methods

        /// <summary>
        /// Tests the mouse in local coordinates against the item's own rectangle; a detached or
        /// hidden item never hits.
        /// </summary>
        public virtual bool HitTest()
        {
            if (this.VisualParent == null || !this.IsVisible)
            {
                return false;
            }

            Point ptHit = Mouse.GetPosition(this);

            Rect rect = new Rect(0, 0, this.Width, this.Height);

            return rect.Contains(ptHit);
        }
               

        #endregion

        #region Utilities

        /// <summary>
        /// Follows the same pattern as TaskListBox.Refresh. It returns while the MDI parent is
        /// closing outside the designer, or when the bounds are empty. Otherwise it invalidates
        /// measure and visual, arranges at the current bounds with an explicit size, and puts NaN
        /// back on each dimension that had no set size.
        /// </summary>
        internal void Refresh()
        {
            if(!DesignMode)
            {
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                {
                    return;
                }
            }

            Rect rectBounds = this.Bounds;

            if (rectBounds.IsEmpty)
            {
                return;
            }
            bool bHasNaNWidth = double.IsNaN(this.Width);
            bool bHasNaNHeight = double.IsNaN(this.Height);

            this.InvalidateMeasure();

            this.InvalidateVisual();

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            this.Arrange(rectBounds);

            if (bHasNaNWidth)
            {
                this.Width = double.NaN;
            }

            if (bHasNaNHeight)
            {
                this.Height = double.NaN;
            }
        }

        
        /// <summary>
        /// Returns 0 for null, empty or whitespace text. Otherwise it measures one line of a fixed
        /// sample string in the list font and adds 6, so the height depends on the font, not on the
        /// length of this item's text.
        /// </summary>
        internal double CaculateTextAreaHeight()
        {
            if(this.Text == null || string.IsNullOrEmpty(this.Text) || string.IsNullOrWhiteSpace(this.Text))
            {
                return 0;
            }

            Typeface typeFace = new Typeface(TaskListBox.Font, TaskListBox.FontStyle, FontWeights.Normal, FontStretches.Normal);

            FormattedText fText = new FormattedText("TaskListBox",
                                                    System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                    FlowDirection.LeftToRight,
                                                    typeFace,
                                                    TaskListBox.FontSize,
                                                    SystemColors.InfoTextBrush)
            {
                TextAlignment = TextAlignment.Left,
                Trimming = TextTrimming.WordEllipsis,
                MaxLineCount = 1
            };

            return fText.Height + 6;
        }        

        /// <summary>
        /// The default fill is a vertical three-stop gradient built from the shared tool-strip
        /// colours; OnRender uses it when the item is neither hovered nor selected.
        /// </summary>
        private void SetDefaultBackground()
        {
            LinearGradientBrush gradientBrush = new LinearGradientBrush();

            gradientBrush.StartPoint = new Point(0.5, 0);
            gradientBrush.EndPoint = new Point(0.5, 1);

            gradientBrush.GradientStops.Add(new GradientStop(TallaTor.SystemManager.FlexColors.ToolStripGradientBegin, 0));
            gradientBrush.GradientStops.Add(new GradientStop(TallaTor.SystemManager.FlexColors.ToolStripGradientMiddle, 0.5));
            gradientBrush.GradientStops.Add(new GradientStop(TallaTor.SystemManager.FlexColors.ToolStripGradientEnd, 1));

            gradientBrush.Opacity = 1;

            this.Background = gradientBrush;
        }

        /// <summary>
        /// True only when the parent is a TaskListBox whose SelectedItem is this item.
        /// </summary>
        private bool IsSelected
        {
            get
            {
                if (this.Parent == null || !(this.Parent is TaskListBox))
                {
                    return false;
                }

                TaskListBox taskListBox = this.Parent as TaskListBox;

                return taskListBox.SelectedItem == this;
            }
        }

        #endregion
    }

    /// <summary>
    /// Compares Text ignoring case. ASCENDING keeps the result, DESCENDING negates it, and NONE,
    /// the default, reports every pair as equal. Example: "alpha" against "Beta" is negative
    /// ascending and positive descending.
    /// </summary>
    internal class ImageListSorter : IComparer<TaskListItem>
    {
        private SortType m_nSortType = SortType.NONE;

        public ImageListSorter()
        {
        }

        public ImageListSorter(SortType nSortType)
        {
            m_nSortType = nSortType;
        }

        public int Compare(TaskListItem item1, TaskListItem item2)
        {
            int nCompareResult = string.Compare(item1.Text, item2.Text, true);

            switch (m_nSortType)
            {
                case SortType.ASCENDING:
                    {
                        return nCompareResult;                        
                    }

                case SortType.DESCENDING:
                    {
                        return -nCompareResult;                        
                    }                

                default:
                    {
                        return 0;
                    }
            }
        }
    }
}
