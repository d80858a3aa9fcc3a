/*
 * Grid-based control that lays task items out in wrapping rows of equal cells inside a border and
 * scrolls them vertically with its own scroll bar. The user selects an item by clicking it, and in
 * customization mode drags an item to copy its task button. Items are kept sorted by text. A
 * collection change resorts them, recomputes the content height, adds or removes the scroll bar
 * and lays the visible items out again. RelayoutAllItems adds visible items as children and drops
 * hidden ones, while ReArrange, run from ArrangeOverride, only positions and clips them. Width and
 * Height fall back to the actual size. Measure, arrange, Refresh and UpdateScrollBar return early
 * while layout is suspended.
 */
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

using TallaTor;
using System.Windows.Input;
using System.Windows.Media;
using Customization;
using TallaTor.MathUtil;
using System.Collections.Generic;
using System;
using System.Collections.Specialized;
using System.Collections;
using System.Windows.Controls.Primitives;
using Microsoft.Windows.Design;

namespace Customization
{
    [ToolboxItem(true)]
    [ToolboxBrowsable(true)]
    public class TaskListBox : Grid
    {
        public delegate void SelectedItemChangedEventHandler(object sender, ItemChangedEventArgs e);
	    private SelectedItemChangedEventHandler m_SelectedItemChangedHandler;
        /// <summary>
        /// Handlers are kept in m_SelectedItemChangedHandler through Delegate.Combine and
        /// Delegate.Remove; SelectedItemChangedEvent invokes it with the old and new selection.
        /// </summary>
        public event SelectedItemChangedEventHandler SelectedItemChanged
	    {
		    add 
		    {
                m_SelectedItemChangedHandler = (SelectedItemChangedEventHandler)Delegate.Combine(this.m_SelectedItemChangedHandler, value);
		    }
		    remove 
		    {
                m_SelectedItemChangedHandler = (SelectedItemChangedEventHandler)Delegate.Remove(this.m_SelectedItemChangedHandler, value);
		    }
	    }


        /// <summary>
        /// Items is a read-only dependency property, replaced only through this key, as the
        /// constructor and ItemsSourceChangedEvent do.
        /// </summary>
        protected static readonly DependencyPropertyKey ItemsPropertyKey;
        protected static readonly DependencyProperty ItemsProperty;

        protected static readonly DependencyProperty ItemsSourceProperty;
        protected static readonly DependencyProperty SelectedItemProperty;

        /// <summary>
        /// Cell width: each item is a square icon area this wide plus a text strip, and
        /// m_dItemHeight adds the tallest strip to it.
        /// </summary>
        protected double m_dItemWidth = TallaTor.SystemManager.FlexParameters.SmallTaskButtonWidth;
        /// <summary>
        /// Width of the drawn border; layout insets use BorderThickness, which is 2.
        /// </summary>
        private double m_dBorderThickness = 1.0;

        /// <summary>
        /// Used as the clip when the parent is a SyronixMDIFrame; OnInitialized creates it as a
        /// zero-size rectangle.
        /// </summary>
        private System.Windows.Media.Geometry m_Geometry = null;

        internal FlexBorder m_Border = new FlexBorder();

        /// <summary>
        /// Mouse-over flag; the Hit setter recolours the border through UpdateBorder.
        /// </summary>
        private bool m_bHit = false;
        /// <summary>
        /// Set by SuspendLayout and cleared by ResumeLayout or PerformLayout.
        /// </summary>
        private bool m_bSuspendLayout = false;

        /// <summary>
        /// Zero until CaculateItemHeight runs from UpdateScrollBar.
        /// </summary>
        protected double m_dItemHeight = 0;

        /// <summary>
        /// Pixels scrolled from the top. The value is stored unclamped, so callers clamp it against
        /// the scroll bar range.
        /// </summary>
        private double m_dVerticalOffset = 0;

        /// <summary>
        /// Added as a child only while the content is taller than the inner height. Code checks its
        /// Parent to know whether it is shown and whether its width narrows the rows.
        /// </summary>
        private ScrollBar m_VerticalScrollBar = new ScrollBar();

        /// <summary>
        /// Press position in MDI frame coordinates; AllowDrag treats an invalid point as no pending
        /// press.
        /// </summary>
        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord = new Point();


        protected SolidColorBrush m_brsBorderBackgroundHighLightted = null;
        protected SolidColorBrush m_brsBorderBackgroundNormal = null;
        protected SolidColorBrush m_brsBorderBackgroundDisabled = null;
        /// <summary>
        /// Item hovered just before the current press; OnMouseLeftButtonUp compares against it to
        /// decide selection.
        /// </summary>
        private TaskListItem m_HitItemWhenLeftButtonDown = null;

        /// <summary>
        /// Item under the cursor; the HitItem setter keeps each item's Hit flag in step with it.
        /// </summary>
        private TaskListItem m_HitItem = null;

        public TaskListBox()
        {
            // Each instance gets its own collection instead of the metadata default. Setting it
            // runs ItemsChangedEvent, which hooks the collection, resets the offset and resorts.
            this.SetValue(ItemsPropertyKey, new FlexCollection<TaskListItem>());

            this.Focusable = true;

            this.IsEnabled = true;

            this.m_VerticalScrollBar.Orientation = Orientation.Vertical;

            m_brsBorderBackgroundHighLightted = new SolidColorBrush(Colors.Gray);
            m_brsBorderBackgroundNormal = new SolidColorBrush(Colors.LightGray);
            m_brsBorderBackgroundDisabled = new SolidColorBrush(Colors.DarkGray);

            m_VerticalScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler(VerticalScrollBar_Scroll);
            this.SizeChanged += new SizeChangedEventHandler(TaskListBox_SizeChanged);

            // events
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(TaskListBox_IsEnabledChanged);

            // register item changed event
            Items.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        /// <summary>
        /// Detaches the handlers added in the constructor and empties Children. Removing newly
        /// built delegates works because delegates compare equal by target and method.
        /// </summary>
        public virtual void Destroy()
        {
            if (this.m_VerticalScrollBar != null)
                this.m_VerticalScrollBar.Scroll -= new System.Windows.Controls.Primitives.ScrollEventHandler(VerticalScrollBar_Scroll);

            this.SizeChanged -= new SizeChangedEventHandler(TaskListBox_SizeChanged);

            // events
            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(TaskListBox_IsEnabledChanged);

            // unregister item changed event
            Items.CollectionChanged -= new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            Children.Clear();

        }

        /// <summary>
        /// A small step is one item height, a large step is Height minus both insets, and Last
        /// jumps to Items.Count() * ItemHeight. Each result is then clamped to the scroll bar
        /// range, copied into its Value and the items are laid out again. Example: with Height 200,
        /// LargeIncrement from offset 150 gives 346, which a Maximum of 250 clamps to 250.
        /// </summary>
        protected void VerticalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            switch (e.ScrollEventType)
            {
                case System.Windows.Controls.Primitives.ScrollEventType.SmallDecrement:
                    VerticalOffset -= ItemHeight;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement:
                    VerticalOffset += ItemHeight;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack:
                    VerticalOffset = e.NewValue;

                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.First:
                    VerticalOffset = 0;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.Last:
                    // This can pass the range; the clamp below brings it back to Maximum.
                    VerticalOffset = Items.Count() * ItemHeight;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.LargeDecrement:
                    VerticalOffset -= this.Height - BorderThickness * 2;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.LargeIncrement:
                    VerticalOffset += this.Height - BorderThickness * 2;
                    break;
            }

            VerticalOffset = Math.Max(m_VerticalScrollBar.Minimum, VerticalOffset);
            VerticalOffset = Math.Min(VerticalOffset, m_VerticalScrollBar.Maximum);

            m_VerticalScrollBar.Value = VerticalOffset;

            RelayoutAllItems();
        }


        /// <summary>
        /// Registers Items as read-only with ItemsChangedEvent, ItemsSource with
        /// ItemsSourceChangedEvent and SelectedItem with SelectedItemChangedEvent. Each static
        /// callback forwards to the instance method of the same name.
        /// </summary>
        static TaskListBox()
        {
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items", typeof(FlexCollection<TaskListItem>), typeof(TaskListBox), new PropertyMetadata(new FlexCollection<TaskListItem>(), new PropertyChangedCallback(ItemsChangedEvent)));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;

            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(TaskListBox), new PropertyMetadata(null, new PropertyChangedCallback(ItemsSourceChangedEvent)));
            SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(TaskListItem), typeof(TaskListBox), new PropertyMetadata(null, new PropertyChangedCallback(SelectedItemChangedEvent)));

          
        }

        /// <summary>
        /// Recolours the border when the enabled state flips; skipped in the designer.
        /// </summary>
        protected void TaskListBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignMode)
            {
                return;
            }

            UpdateBorder(Width, Height);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        /// <summary>
        /// Fixed text settings that TaskListItem reads for both drawing and measuring labels. Being
        /// static, they are the same for every list box.
        /// </summary>
        [Category("Name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Bindable(true)]
        public static double FontSize
        {
            get
            {
                return 12.0;
            }
        }
        

        [Category("Name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public static FontStyle FontStyle
        {
            get
            {
                return FontStyles.Normal;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Name")]
        [Browsable(true)]
        public static FontFamily Font
        {
            get
            {
                return TallaTor.SystemManager.FlexParameters.ToolItemFont;
            }
        }

        /// <summary>
        /// Inset in pixels used by the layout and scroll calculations. It stays 2 even though the
        /// drawn border is 1 pixel wide.
        /// </summary>
        internal double BorderThickness
        {
            get
            {
                return 2;
            }
        }

        public void Arrange(Rect finalRect)
        {
            base.Arrange(finalRect);
        }

        public Rect Bounds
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
        /// The border colour is the disabled colour first, then the highlight while hovered outside
        /// the designer, then the normal colour. Size and arrangement change only when the border
        /// is in the tree and both sizes are numbers.
        /// </summary>
        protected void UpdateBorder(double dWidth, double dHeight)
        {
            if (this.IsEnabled == false)
            {
                m_Border.BorderBrush = m_brsBorderBackgroundDisabled;
            }
            else if (DesignMode == false && Hit)
            {
                m_Border.BorderBrush = m_brsBorderBackgroundHighLightted;
            }
            else
            {
                m_Border.BorderBrush = m_brsBorderBackgroundNormal;
            }

            if (m_Border.Parent != null
                &&
                Double.IsNaN(dWidth) == false
                && Double.IsNaN(dHeight) == false)
            {
                m_Border.InvalidateMeasure();

                m_Border.Width = dWidth;
                m_Border.Height = dHeight;

                m_Border.Arrange(new Rect(0, 0,
                    m_Border.Width,
                    m_Border.Height));

                m_Border.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// The border is added as a child before it is styled, so the UpdateBorder call can size
        /// it. Clipping is turned off in the designer and set to m_Geometry under a
        /// SyronixMDIFrame; any other parent keeps the default clipping.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            CreateInternalChildren();

            m_Border.Background = Brushes.Transparent;
            m_Border.BorderThickness = new Thickness(m_dBorderThickness);
            m_Border.CornerRadius = new System.Windows.CornerRadius(0);

            UpdateBorder(Width, Height);

            m_Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0), 0, 0);

            if (DesignMode)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
            }
            else if (this.Parent is SyronixMDIFrame)
            {
                this.ClipToBounds = true;
                this.Clip = m_Geometry;
                this.VisualClip = m_Geometry;
            }

           
        }

        private void CreateInternalChildren()
        {
            // The Parent check keeps the border from being added a second time.
            if (m_Border.Parent == null)
            {
                this.Children.Add(m_Border);
            }
        }

        /// <summary>
        /// Sizes the border from the event's new size and, outside the designer, decides again
        /// whether the scroll bar is needed, which also lays the items out again.
        /// </summary>
        protected void TaskListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBorder(e.NewSize.Width, e.NewSize.Height);

            if (DesignMode == false)
            {
                UpdateScrollBar();
            }

            return;
        }

        /// <summary>
        /// Ignores the call when there is no parent, the rectangle is empty or NaN, or the bounds
        /// already match. Otherwise it sets an explicit size, arranges at the rectangle and updates
        /// the scroll bar.
        /// </summary>
        public virtual void SetBounds(Rect rectBounds)
        {
            if (Parent == null)
            {
                return;
            }

            if (rectBounds.IsEmpty
                || Double.IsNaN(rectBounds.Left)
                || Double.IsNaN(rectBounds.Top)
                || Double.IsNaN(rectBounds.Width)
                || Double.IsNaN(rectBounds.Height))
            {
                return;
            }

            if (Bounds == rectBounds)
            {
                return;
            }

            Width = rectBounds.Width;
            Height = rectBounds.Height;

            Arrange(rectBounds);

            UpdateScrollBar();

            return;
        }

        /// <summary>
        /// Tests the mouse, in this control's coordinates, against the scroll bar's rectangle at
        /// the right edge inside the border. With no scroll bar shown it returns false.
        /// </summary>
        private bool HitTestScrollBars()
        {
            Point ptCursorPos = Mouse.GetPosition(this);

            if (m_VerticalScrollBar.Parent != null)
            {
                Rect rectSBVerticalBounds = new Rect(Width - this.BorderThickness - m_VerticalScrollBar.Width,
                    BorderThickness,
                    m_VerticalScrollBar.Width,
                    m_VerticalScrollBar.Height);
                if (rectSBVerticalBounds.Contains(ptCursorPos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Both indices must be valid positions or the result is false. Their order does not matter
        /// and both ends are included. Example: with the item at index 3, (5, 2) returns true and
        /// (0, 2) returns false.
        /// </summary>
        public bool IsItemWithinRange(TaskListItem item, int nIndex1, int nIndex2)
        {
            if (nIndex1 < 0 || nIndex1 >= Items.Count())
            {
                return false;
            }

            if (nIndex2 < 0 || nIndex2 >= Items.Count())
            {
                return false;
            }

            int nMin = Math.Min(nIndex1, nIndex2);
            int nMax = Math.Max(nIndex1, nIndex2);
            for (int i = nMin; i <= nMax; i++)
            {
                if (Items[i] == item)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // HitItem is read before it is refreshed below, so this holds the item OnMouseMove
            // last marked as hovered.
            m_HitItemWhenLeftButtonDown = HitItem;

            LeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            HitItem = GetHitItem();

            return;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Selection changes only when the button goes up over the same item that was hovered
            // at the press. Releasing over empty space or over another item leaves SelectedItem as
            // it is.
            if (HitItem == null
                || (HitItem != m_HitItemWhenLeftButtonDown && m_HitItemWhenLeftButtonDown != null))
            {
                return;
            }

            TaskListItem item = HitItem;

            if (item == null)
            {
                SelectedItem = null;
            }
            else if (item == m_HitItemWhenLeftButtonDown)
            {
                SelectedItem = HitItem;
            }
            
            return;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            Hit = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Leaving the control also clears HitItem, which resets the last hovered item's Hit
            // flag.
            Hit = false;
            HitItem = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // DuringDragging is shared through TorsaVoToolItemManager, so hover tracking and drag
            // start both stop while any drag runs.
            if (TorsaVoToolItemManager.DuringDragging == false)
            {
                HitItem = GetHitItem();

                if (AllowDrag(e))
                {
                    TorsaVoToolItemManager.DuringDragging = true;
                    this.ReleaseMouseCapture();

                    // Invalidating the press point stops later moves from starting another drag
                    // until the next press records a new point.
                    TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);

                    DraggedData dragData = new DraggedData();

                    dragData.Source = this;
                    // The payload is the item's TaskButton, offered as a copy, not the list item
                    // itself.
                    dragData.DraggedItem = HitItem.TaskButton;

                    // DoDragDrop returns only when the drag ends, so the symbol cleanup and the
                    // flag reset run once the drop is over.
                    DragDrop.DoDragDrop(this, dragData, System.Windows.DragDropEffects.Copy);

                    TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

                    TorsaVoToolItemManager.DuringDragging = false;
                }
            }

            return;
        }

        /// <summary>
        /// A drag needs customization mode, the left button held, an item under the cursor and a
        /// valid press point. It starts once the cursor is at least 5 pixels from the press on
        /// either axis in MDI frame coordinates. Example: a press at (10, 10) with the cursor at
        /// (14, 13) gives 4 and 3, so no drag starts; at (10, 15) the Y distance of 5 allows it.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode == false)
            {
                return false;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return false;
            }

            if (HitItem == null)
            {
                return false;
            }

            Point ptLeftButtonDownCursorPosAtMDIFrameCoord = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bPointInvalid = TallaTor.MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDownCursorPosAtMDIFrameCoord);
            if (bPointInvalid == true)
            {
                return false;
            }

            Point ptCursor = TallaTorUtil.GetMousePosAtMDIFrame();
            double dX = Math.Abs(ptCursor.X - ptLeftButtonDownCursorPosAtMDIFrameCoord.X);
            double dY = Math.Abs(ptCursor.Y - ptLeftButtonDownCursorPosAtMDIFrameCoord.Y);

            if (dX >= 5
                ||
                dY >= 5)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// DuringResorting is true while ResortItems sorts and lays out, so notifications raised
        /// then are ignored instead of starting another resort. Any other change resorts the items
        /// and recomputes the scroll bar and layout.
        /// </summary>
        protected virtual void Items_CollectionChanged(
           Object sender,
           NotifyCollectionChangedEventArgs e)
        {
            if (DuringResorting)
            {
                return;
            }

            ResortItems();

            UpdateScrollBar();

            return;
        }

        /// <summary>
        /// Returns the constraint, with infinite sides turned into 0, rather than a size taken from
        /// the children. Measuring only pushes sizes down: the border gets the full size, the
        /// scroll bar gets the configured thickness and the inner height, and each item gets the
        /// shared cell size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // constraint can be infinite
            constraint.Width = Double.IsInfinity(constraint.Width) ? 0 : constraint.Width;
            constraint.Height = Double.IsInfinity(constraint.Height) ? 0 : constraint.Height;

            if (Double.IsNaN(Width) || Double.IsNaN(Height))
            {
                return constraint;
            }

            if (m_bSuspendLayout)
            {
                return constraint;
            }

            if (m_Border.Parent != null)
            {
                m_Border.InvalidateMeasure();

                m_Border.Width = Width;
                m_Border.Height = Height;

                m_Border.Margin = new Thickness(0);
            }

            double dItemMaxWidth = this.Width - BorderThickness * 2;
            if (m_VerticalScrollBar.Parent != null)
            {
                m_VerticalScrollBar.InvalidateMeasure();

                m_VerticalScrollBar.Width = TallaTor.SystemManager.FlexParameters.ScrollBarThickness;
                m_VerticalScrollBar.Height = Math.Max(0, Height - BorderThickness * 2);

                m_VerticalScrollBar.Margin = new Thickness(0);

                dItemMaxWidth -= m_VerticalScrollBar.Width;
            }

            dItemMaxWidth = Math.Max(0, dItemMaxWidth);

            int nItemCount = Items.Count();
            for (int i = 0; i < nItemCount; i++)
            {
                UIElement elem = Items[i];
                if (elem is TaskListItem)
                {
                    TaskListItem item = elem as TaskListItem;
                    item.InvalidateMeasure();
                    item.Width = m_dItemWidth;
                    item.Height = m_dItemHeight;
                    item.Margin = new Thickness(0);
                }
            }


            return constraint;
        }


        /// <summary>
        /// Arranges the border over the whole control and the scroll bar against the right edge
        /// inside the border. ReArrange then positions and clips the items for the current offset.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (Double.IsNaN(Width) || double.IsNaN(Height))
            {
                return arrangeBounds;
            }

            if (m_bSuspendLayout)
            {
                return arrangeBounds;
            }

            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Border.Parent != null)
            {
                if (Double.IsNaN(m_Border.Width) == false
                    && Double.IsNaN(m_Border.Height) == false)
                {
                    m_Border.Arrange(new Rect(0, 0, m_Border.Width, m_Border.Height));
                }
            }

            if (DesignMode == false)
            {
                if (m_VerticalScrollBar.Parent != null)
                {
                    m_VerticalScrollBar.Arrange(new Rect(Width - BorderThickness - m_VerticalScrollBar.Width,
                        BorderThickness,
                        m_VerticalScrollBar.Width,
                        m_VerticalScrollBar.Height));
                }
            }

            // re-Arrange
            ReArrange();

            return arrangeBounds;
        }

        /// <summary>
        /// Walks Items in order, placing cells left to right from BorderThickness + 5 with 5-pixel
        /// gaps, and starts a new row when the next cell would pass the usable width. Rows start at
        /// -VerticalOffset + BorderThickness. Items wholly above the top still advance the position
        /// but are detached; items crossing an edge are clipped to the inner area; the first item
        /// starting below the bottom ends the walk. Visible items are added as children, and any
        /// TaskListItem child not placed in this pass is removed afterwards.
        /// </summary>
        protected void RelayoutAllItems()
        {
            if (DesignMode)
            {
                return;
            }

            if (Double.IsNaN(Width) || Double.IsNaN(Height) || Width <= 0 || Height <= 0.0f)
            {
                return;
            }

            int nItemCount = Items.Count();
            int nChildCount = Children.Count;

            // A copy of Children is iterated because the loop removes from Children.
            UIElement[] rgChildren = new UIElement[nChildCount];
            Children.CopyTo(rgChildren, 0);

            if (nItemCount == 0)
            {
                for (int i = nChildCount - 1; i >= 0; i--)
                {
                    UIElement elem = rgChildren[i];

                    if (elem != null && elem is TaskListItem)
                    {
                        Children.Remove(elem);
                    }
                }

                return;
            }

            // Example: with VerticalOffset 40 and BorderThickness 2, the first row starts at y =
            // -38, above the visible area.
            double dY = -VerticalOffset + BorderThickness;
            double dX = BorderThickness + 5;

            double dVBarWidth = (m_VerticalScrollBar.Parent == null) ? 0 : m_VerticalScrollBar.Width;

            // The usable width excludes both insets and, when shown, the scroll bar, and is never
            // negative.
            double dItemMaxWidth = Math.Max(0.0f, Width - BorderThickness * 2 - dVBarWidth);

            List<TaskListItem> rgArrangedItems = new List<TaskListItem>();

            for (int i = 0; i < nItemCount; i++)
            {
                TaskListItem item = Items[i];

                bool bClipped = false;
                double dClipX = 0;
                double dClipY = 0;
                double dClipWidth = 0;
                double dClipHeight = 0;

                // Items that were never measured get the cell size here, so their Width and Height
                // can be used in the position math.
                if (Double.IsNaN(item.Width) || Double.IsNaN(item.Height))
                {
                    item.InvalidateMeasure();
                    item.Width = m_dItemWidth;
                    item.Height = m_dItemHeight;
                    item.Margin = new Thickness(0);
                }

                item.ClipToBounds = false;
                // The item lies wholly above the top inset: it is not shown, but its cell still
                // moves the position on.
                if (dY + item.Height <= BorderThickness)
                {
                    if (item.Parent != null)
                    {
                        Children.Remove(item);

                        item.ClipToBounds = false;
                    }
                    
                    dX += item.Width + 5;
                    // The row breaks when the next cell's right edge plus the inset would pass
                    // dItemMaxWidth. Example: Width 200 with no scroll bar gives 196. With 40-wide
                    // cells, dX goes 7, 52, 97, 142, 187, and 187 + 2 + 40 = 229 > 196, so four
                    // items fit in each row.
                    if (dX + BorderThickness + m_dItemWidth > dItemMaxWidth)
                    {
                        dX = BorderThickness + 5;
                        dY += item.Height + 5;
                    }
                }
                else
                {
                    // The item starts at or above the top inset, so it is clipped to show only the
                    // part below it. Example: dY = -10 gives dClipY 12 and, for a 60-high item, a
                    // visible band 48 high.
                    if (dY <= BorderThickness)
                    {
                        bClipped = true;
                        dClipY = BorderThickness - dY;
                        dClipWidth = item.Width;
                        dClipHeight = item.Height - dClipY;
                    }
                    else if (dY > Height - BorderThickness)
                    {
                        if (item.Parent == null)
                        {
                            break;
                        }
                        else
                        {
                            item.ClipToBounds = false;
                            Children.Remove(item);
                            break;
                        }
                    }
                    else if (dY + item.Height >= (Height - BorderThickness))
                    {
                        bClipped = true;
                        dClipWidth = item.Width;
                        dClipHeight = item.Height - (dY + item.Height - Height + BorderThickness);
                    }

                    if (item.Parent == null)
                    {
                        Children.Add(item);
                    }
                    else if (item.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(item);
                        Children.Add(item);
                    }

                    if (bClipped)
                    {                        
                        item.ClipToBounds = true;
                        item.Clip = new System.Windows.Media.RectangleGeometry(new Rect(dClipX, dClipY, dClipWidth, dClipHeight));
                    }
                    else
                    {
                        item.ClipToBounds = false;
                        item.Clip = null;
                    }

                    item.Arrange(new Rect(dX, dY, item.Width, item.Height));

                    rgArrangedItems.Add(item);

                    dX += item.Width + 5;
                    if (dX + BorderThickness + m_dItemWidth > dItemMaxWidth)
                    {
                        dX = BorderThickness + 5;
                        dY += item.Height + 5;
                    }
                }
            } // end of for

            nChildCount = Children.Count;
            rgChildren = new UIElement[nChildCount];
            Children.CopyTo(rgChildren, 0);

            // Removes TaskListItem children not placed in this pass, such as items scrolled out of
            // view or no longer in Items. The border and the scroll bar are kept.
            for (int i = nChildCount - 1; i >= 0; i--)
            {
                UIElement elem = rgChildren[i];

                if (elem != null && elem is TaskListItem
                    &&
                    rgArrangedItems.IndexOf(elem as TaskListItem) == -1)
                {
                    Children.Remove(elem);
                }
            }

            rgArrangedItems.Clear();
        }


        /// <summary>
        /// Runs the same placement and clipping walk as RelayoutAllItems, called from
        /// ArrangeOverride, but adds no children and sizes no unmeasured items. Its top and bottom
        /// edge tests are strict where RelayoutAllItems uses inclusive ones, and it ends by
        /// restoring the z-order.
        /// </summary>
        private void ReArrange()
        {
            if (DesignMode)
            {
                return;
            }

            double dY = -VerticalOffset + BorderThickness;
            double dX = BorderThickness + 5;

            double dVBarWidth = (m_VerticalScrollBar.Parent == null) ? 0 : m_VerticalScrollBar.Width;

            double dItemMaxWidth = Width - BorderThickness * 2 - dVBarWidth;

            List<TaskListItem> rgArrangedItems = new List<TaskListItem>();

            int nItemCount = Items.Count();
            for (int i = 0; i < nItemCount; i++)
            {
                TaskListItem item = Items[i];

                bool bClipped = false;
                double dClipX = 0;
                double dClipY = 0;
                double dClipWidth = 0;
                double dClipHeight = 0;

                if (dY + item.Height <= BorderThickness)
                {
                    dX += item.Width + 5;
                    if (dX + BorderThickness + m_dItemWidth > dItemMaxWidth)
                    {
                        dX = BorderThickness + 5;
                        dY += item.Height + 5;
                    }
                }
                else
                {
                    if (dY < BorderThickness)
                    {
                        bClipped = true;
                        dClipY = BorderThickness - dY;
                        dClipWidth = item.Width;
                        dClipHeight = item.Height - dClipY;
                    }
                    else if (dY > Height - BorderThickness)
                    {
                        // The loop stops without detaching this item; the sweep below removes any
                        // later child that was not placed.
                        break;
                    }
                    else if (dY + item.Height > (Height - BorderThickness))
                    {
                        bClipped = true;
                        dClipWidth = item.Width;
                        dClipHeight = item.Height - (dY + item.Height - Height + BorderThickness);
                    }

                    if (bClipped)
                    {
                        item.ClipToBounds = true;
                        item.Clip = new System.Windows.Media.RectangleGeometry(new Rect(dClipX, dClipY, dClipWidth, dClipHeight));
                    }
                    else
                    {
                        item.ClipToBounds = false;
                        item.Clip = null;
                    }

                    item.Arrange(new Rect(dX, dY, item.Width, item.Height));

                    rgArrangedItems.Add(item);

                    dX += item.Width + 5;
                    if (dX + BorderThickness + m_dItemWidth > dItemMaxWidth)
                    {
                        dX = BorderThickness + 5;
                        dY += item.Height + 5;
                    }
                }
            } // end of for

            int nChildCount = Children.Count;
            // Walking backwards keeps the remaining indexes valid as children are removed.
            for (int i = nChildCount - 1; i >= 0; i--)
            {
                UIElement elem = Children[i];

                if (elem != null && elem is TaskListItem
                    &&
                    rgArrangedItems.IndexOf(elem as TaskListItem) == -1)
                {
                    Children.Remove(elem);
                }
            }

            rgArrangedItems.Clear();

            ReorderZIndex();
        } // end of ReArrange

        /// <summary>
        /// Fills the whole control with WhiteSmoke; does nothing in the designer or when the size
        /// is unknown or not positive.
        /// </summary>
        internal void RenderBackground(DrawingContext drawingContext)
        {
            if (DesignMode)
            {
                return;
            }
            
            if (Double.IsNaN(Width) || Double.IsNaN(Height) || Width <= 0 || Height <= 0.0f)
            {
                return; 
            }

            drawingContext.DrawRectangle(new SolidColorBrush(Colors.WhiteSmoke), null, new Rect(0, 0, Width, Height));

            return;
        }


        /// <summary>
        /// The point must be in MDI frame coordinates. A control with no parent or with empty frame
        /// bounds never hits.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
            {
                return false;
            }

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty == true)
            {
                return false;
            }

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Tests the current mouse position in MDI frame coordinates, but only after
        /// TallaTorUtil.IsBoundsValid accepts this control.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (TallaTorUtil.IsBoundsValid(this) == false)
            {
                return false;
            }

            Point ptCursorPos = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptCursorPos);
        }

        public int GetItemIndex(TaskListItem item)
        {
            return this.Items.IndexOf(item);
        }

        /// <summary>
        /// An index out of range returns null instead of throwing.
        /// </summary>
        public TaskListItem GetItem(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Items.Count())
            {
                return null;
            }

            TaskListItem item = Items[nIndex];

            return item;
        }

        internal double ItemHeight
        {
            get
            {
                return this.m_dItemHeight;
            }
        }

        internal double ItemWidth
        {
            get
            {
                return this.m_dItemWidth;
            }
        }

        /// <summary>
        /// Forces a new measure and arranges at the current bounds by setting an explicit size for
        /// the call, then puts NaN back on each dimension that had no set size, so the control
        /// keeps following its container. Skipped while suspended, while the MDI parent is closing
        /// outside the designer, or when the bounds are empty.
        /// </summary>
        internal void Refresh()
        {
            if (m_bSuspendLayout)
            {
                return;
            }

            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            Rect rect = Bounds;

            if (rect.IsEmpty)
            {
                return;
            }

            // base.Width is read because this class's Width returns the actual width whenever the
            // set width is NaN.
            bool bNoWidth = double.IsNaN(base.Width);
            bool bNoHeight = double.IsNaN(base.Height);

            this.InvalidateMeasure();

            Width = rect.Width;
            Height = rect.Height;
            
            Arrange(rect);

            if (bNoWidth== true )
            {
                base.Width = double.NaN;
            }
            if (bNoHeight== true)
            {
                base.Height = double.NaN;
            }

            return;
        }

        [Category("Data")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FlexCollection<TaskListItem> Items
        {
            get
            {
                return (FlexCollection<TaskListItem>)GetValue(ItemsProperty);
            }
        }

        [Bindable(true)]
        public object ItemsSource
        {
            get
            {
                return GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Sets the z-order to the border lowest, then item children in child order, then any other
        /// child, such as the scroll bar, on top. Example: children [border, A, scroll bar, B] get
        /// border 0, A 1, B 2, scroll bar 3.
        /// </summary>
        private void ReorderZIndex()
        {
            int nZIndex = 0;

            List<UIElement> rgChildren = new List<UIElement>();
            foreach (UIElement elem in Children)
            {
                rgChildren.Add(elem);
            }

            // border first
            if (m_Border.Parent != null)
            {
                TallaTorUtil.SetChildZIndex(m_Border, nZIndex);
                nZIndex++;
                rgChildren.Remove(m_Border);
            }

            // then items
            for (int i = 0; i < rgChildren.Count; i++)
            {
                UIElement elem = rgChildren[i];
                if (elem is TaskListItem)
                {
                    TallaTorUtil.SetChildZIndex(elem, nZIndex);
                    nZIndex++;
                    rgChildren.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the loop on the element that moved into
                    // slot i.
                    i--;
                }
            }

            // then the rest
            foreach (UIElement elem in rgChildren)
            {
                TallaTorUtil.SetChildZIndex(elem, nZIndex);
                nZIndex++;
            }

            rgChildren.Clear();
        }

        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                if (m_bHit == value)
                {
                    return;
                }

                m_bHit = value;

                UpdateBorder(Width, Height);
            }
        }

        public int Count
        {
            get
            {
                return Items.Count();
            }
        }
        
        /// <summary>
        /// A null item or one not in Items returns false. Otherwise the item leaves both Items and
        /// Children, so it vanishes without waiting for a relayout.
        /// </summary>
        public bool RemoveItem(TaskListItem item)
        {
            if (item == null || Items.Contains(item) == false)
            {
                return false;
            }

            Items.Remove(item);

            this.Children.Remove(item);

            return true;
        }

        /// <summary>
        /// An invalid index returns false before the item overload is called.
        /// </summary>
        public bool RemoveItem(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Items.Count())
            {
                return false;
            }

            TaskListItem item = Items[nIndex];

            RemoveItem(item);

            return true;
        }

        public void RemoveAllItems()
        {
            // Setting ItemsSource to null is ignored by ItemsSourceChangedEvent because null is
            // not a FlexCollection<TaskListItem>, so this call leaves Items unchanged.
            this.ItemsSource = null;
            return;
        }

        /// <summary>
        /// A null or duplicate item returns -1. Count - 1 is the index right after the append;
        /// ResortItems orders Items by text, so that need not stay the item's index.
        /// </summary>
        public int AddItem(TaskListItem item)
        {
            if (item == null || Items.Contains(item) == true)
            {
                return -1;
            }

            Items.Add(item);

            return Items.Count() - 1;
        }

        /// <summary>
        /// A null or duplicate item returns false; nIndex goes straight to Items.Insert with no
        /// range check here.
        /// </summary>
        public bool InsertItem(int nIndex, TaskListItem item)
        {
            if (item == null || Items.Contains(item) == true)
            {
                return false;
            }

            Items.Insert(nIndex, item);

            return true;
        }

        public void SuspendLayout()
        {
            m_bSuspendLayout = true;

            return;
        }

        /// <summary>
        /// Clearing the flag alone changes nothing on screen; pass true to recompute the scroll bar
        /// and refresh. PerformLayout does the same as ResumeLayout(true).
        /// </summary>
        public void ResumeLayout(bool bPerformLayout)
        {
            m_bSuspendLayout = false;

            if (bPerformLayout)
            {
                UpdateScrollBar();
                Refresh();
            }

            return;
        }

       
        public void PerformLayout()
        {
            m_bSuspendLayout = false;

            UpdateScrollBar();
            Refresh();
        }

        /// <summary>
        /// Shows the scroll bar only when the total content height is more than the inner height,
        /// Height minus both insets. Its range is set to 0 through total minus viewport, the offset
        /// is pulled back into range, then the control refreshes and lays the items out again. The
        /// total uses the scroll bar width as it stands before this call adds or removes the bar.
        /// Example: Height 200 gives an inner height of 196; a total of 300 shows the bar with
        /// Maximum 104, and an offset of 150 drops to 104.
        /// </summary>
        protected void UpdateScrollBar()
        {
            if (m_bSuspendLayout)
            {
                return;
            }

            double dItemHeightSum = CaculateTotalHeight();

            double dBorderThickness = BorderThickness;

            double dH = Height - 2.0f * dBorderThickness;

            if (dH < dItemHeightSum)
            {
                if (m_VerticalScrollBar.Parent == null)
                {
                    Children.Add(m_VerticalScrollBar);
                }
            }
            else
            {
                if (m_VerticalScrollBar.Parent != null)
                {
                    Children.Remove(m_VerticalScrollBar);
                }
            }

            if (m_VerticalScrollBar.Parent != null)
            {
                m_VerticalScrollBar.ViewportSize = Math.Max(0, dH);
                m_VerticalScrollBar.Minimum = 0;
                m_VerticalScrollBar.Maximum = dItemHeightSum - m_VerticalScrollBar.ViewportSize;

                // Only the upper bound is applied here; the scroll handler also clamps the lower
                // bound.
                VerticalOffset = Math.Min(VerticalOffset, m_VerticalScrollBar.Maximum);
                m_VerticalScrollBar.Value = VerticalOffset;
            }

            Refresh();
            RelayoutAllItems();
        }

        public TaskListItem SelectedItem
        {
            get 
            {
                return (TaskListItem)GetValue(SelectedItemProperty);
            }
            set 
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Clears Hit on the previous item and sets it on the new one; each change redraws that
        /// item through TaskListItem.Hit.
        /// </summary>
        internal TaskListItem HitItem
        {
            get
            {
                return m_HitItem;
            }
            set
            {
                if (m_HitItem == value)
                {
                    return;
                }

                if (m_HitItem != null)
                {
                    HitItem.Hit = false;
                }

                m_HitItem = value;

                if (m_HitItem != null)
                {
                    HitItem.Hit = true;
                }

                return;
            }
        }

        /// <summary>
        /// No clamping or relayout happens here; callers clamp the value and then lay out.
        /// </summary>
        internal double VerticalOffset
        {
            get
            {
                return this.m_dVerticalOffset;
            }
            set
            {
                this.m_dVerticalOffset = value;

                return;
            }
        }
      
        /// <summary>
        /// The static callback ignores senders that are not a TaskListBox and forwards the change
        /// to the instance.
        /// </summary>
        private static void ItemsChangedEvent(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if ((sender is TaskListBox) == false)
            {
                return;
            }

            TaskListBox ctl = sender as TaskListBox;
            ctl.ItemsChangedEvent(e);

            return;
        }


        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, scrolls
        /// back to the top, resorts and recomputes the scroll bar.
        /// </summary>
        protected virtual void ItemsChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null
                && e.OldValue is FlexCollection<TaskListItem>)
            {
                FlexCollection<TaskListItem> taskItems = e.OldValue as FlexCollection<TaskListItem>;
                taskItems.CollectionChanged -= new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            }

            if (Items == null)
            {
                return;
            }

            Items.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            VerticalOffset = 0;

            ResortItems();

            // update scroll bar
            UpdateScrollBar();

            return;
        }

        private static void ItemsSourceChangedEvent(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if ((sender is TaskListBox) == false)
            {
                return;
            }

            TaskListBox ctl = sender as TaskListBox;
            ctl.ItemsSourceChangedEvent();

            return;
        }

        protected virtual void ItemsSourceChangedEvent()
        {
            // Adopts ItemsSource as the Items collection only when it is a different object and is
            // a FlexCollection<TaskListItem>, the type of Items; any other value, including null
            // or a plain list of TaskListItem, leaves Items unchanged.
            if (ItemsSource == Items
                || (ItemsSource is FlexCollection<TaskListItem>) == false)
            {
                return;
            }

            SetValue(ItemsPropertyKey, ItemsSource);

            return;
        }

        /// <summary>
        /// Sorts Items ascending by text, ignoring case, and lays them out again. An empty list
        /// returns before DuringResorting is set.
        /// </summary>
        protected virtual void ResortItems()
        {
            if (Items.Count() == 0)
            {
                return;
            }

            DuringResorting = true;

            Items.Sort(new ImageListSorter(SortType.ASCENDING));

            RelayoutAllItems();

            DuringResorting = false;

            return;
        }

        /// <summary>
        /// Returns ActualWidth when no width is set, so the layout math in this class works with
        /// the rendered size. Setting writes the real Width, and NaN restores auto sizing.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new double Width
        {
            get
            {
                if (double.IsNaN(base.Width))
                {
                    return this.ActualWidth;
                }

                return base.Width;
            }
            set
            {
                base.Width = value;

                return;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new double Height
        {
            get
            {
                if (double.IsNaN(base.Height))
                {
                    return this.ActualHeight;
                }

                return base.Height;
            }
            set
            {
                base.Height = value;

                return;
            }
        }

        /// <summary>
        /// True only while ResortItems runs; Items_CollectionChanged checks it.
        /// </summary>
        protected bool DuringResorting
        {
            get;
            set;
        }

        /// <summary>
        /// The cell height is the cell width plus the tallest text strip among the items, so every
        /// cell shares one height. Example: width 40 and a tallest strip of 22 give 62; if no item
        /// has text, the cells are square.
        /// </summary>
        private void CaculateItemHeight()
        {
            double dMaxTextAreaHeight = 0.0f;
            foreach (TaskListItem item in Items)
            {
                dMaxTextAreaHeight = Math.Max(dMaxTextAreaHeight, item.CaculateTextAreaHeight());
            }

            m_dItemHeight = m_dItemWidth + dMaxTextAreaHeight;
        }

        /// <summary>
        /// Repeats RelayoutAllItems' row-break rule with the shared cell height. The total starts
        /// at the top inset plus one row and gains a row and a 5-pixel gap at each break, including
        /// a break right after the last item. Example: with four 40-wide cells per row and cell
        /// height 62, three items give 2 + 62 = 64 and four items give 64 + 67 = 131.
        /// </summary>
        private double CaculateTotalHeight()
        {
            CaculateItemHeight();

            double dY = BorderThickness;
            double dX = BorderThickness + 5;

            double dVBarWidth = (m_VerticalScrollBar.Parent == null) ? 0 : m_VerticalScrollBar.Width;

            double dItemMaxWidth = Width - BorderThickness * 2 - dVBarWidth;

            double dTotalHeight = BorderThickness + m_dItemHeight;     // not 0

            int nItemCount = Items.Count();
            for (int i = 0; i < nItemCount; i++)
            {
                TaskListItem item = Items[i];

                dX += item.Width + 5;
                if (dX + BorderThickness + m_dItemWidth > dItemMaxWidth)
                {
                    dX = BorderThickness + 5;
                    dY += m_dItemHeight + 5;

                    dTotalHeight += m_dItemHeight + 5;
                }
            }

            return dTotalHeight;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get
            {
                return m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
            }
            set
            {
                m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;

                return;
            }
        }

        /// <summary>
        /// Returns the first item, in Items order, whose own hit test passes, or null.
        /// </summary>
        internal TaskListItem GetHitItem()
        {
            foreach (TaskListItem item in Items)
            {
                bool bHit = item.HitTest();
                if (bHit)
                {
                    return item;
                }
            }

            return null;
        }

        private static void SelectedItemChangedEvent(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if ((sender is TaskListBox) == false)
            {
                return;
            }

            TaskListBox ctl = sender as TaskListBox;
            ctl.SelectedItemChangedEvent(e);

            return;
        }

        /// <summary>
        /// A dependency property calls this only when the value really changes. The old and new
        /// items are both refreshed so their selected look is redrawn, then SelectedItemChanged is
        /// raised with the old and new values.
        /// </summary>
        protected virtual void SelectedItemChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null && e.OldValue is TaskListItem)
            {
                TaskListItem item = e.OldValue as TaskListItem;
                item.Refresh();
            }

            if (e.NewValue != null && e.NewValue is TaskListItem)
            {
                TaskListItem item = e.NewValue as TaskListItem;
                item.Refresh();
            }

            if (m_SelectedItemChangedHandler != null)
            {
                ItemChangedEventArgs arg = new ItemChangedEventArgs();

                arg.OldSelectedItem = e.OldValue;
                arg.NewSelectedItem = e.NewValue;

                m_SelectedItemChangedHandler(this, arg);
            }

            return;
        }
    }
}
