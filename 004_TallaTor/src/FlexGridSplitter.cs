/*
 * A GridSplitter that resizes its two neighbouring Grid siblings by arranging them directly during
 * a left-button drag inside a Panel. On button down it records the pointer position and the layout
 * slot of every FrameworkElement child of the panel. On each move with the button held,
 * ResizeDirection selects the column or row path, which measures the pointer's distance from the
 * recorded position, arranges both neighbours, the splitter and the other recorded children, and
 * then re-arranges the panel. The snapshot is shared by the button-down, move and button-up
 * handlers and is cleared on button up. Losing mouse capture cancels the drag, and every layout
 * pass calls TallaTorUtil.RefreshAscendants.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    [DesignTimeVisible(true)]
    public class FlexGridSplitter : GridSplitter
    {
        public FlexGridSplitter()
        {
            // Lets the splitter take keyboard focus, so it can receive keyboard input as well as
            // mouse drags.
            this.Focusable = true;
        }

        static FlexGridSplitter()
        {
            // A class handler is registered once for the type in the static constructor, so it
            // runs for every instance without any per-instance subscription.
            EventManager.RegisterClassHandler(typeof(FlexGridSplitter), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
        }

        public virtual Rect Bounds
        {
            // The slot the parent gave this element in its last arrange pass, in the parent's
            // coordinates; the move handlers only use it to stop when it is Empty.
            get { return LayoutInformation.GetLayoutSlot(this); }
        }

        /// <summary>
        /// Starts as NaN and is set on each left-button press while the parent is a Panel, in panel
        /// coordinates; the move handlers subtract it from the current pointer position to get the
        /// total drag distance.
        /// </summary>
        private Point m_ptMousePosWhenMousePressed = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Keyed by element reference, and it includes the splitter itself because the splitter is
        /// also a child of the panel; it stays empty when the parent is not a Panel.
        /// </summary>
        private Dictionary<object, Rect> m_lsGridsBounds = new Dictionary<object, Rect>();                     // 鼠标按下时各个 grid 的 bounds

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            FlexGridSplitter splitter = (FlexGridSplitter)sender;
            // Cancels only when capture has moved away from this splitter, either released or
            // taken by another element.
            if (ReferenceEquals(Mouse.Captured, splitter) == false)
            {
                splitter.CancelDrag();
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // A null old parent means the splitter has just been attached, so the handler is
            // added; any other parent change removes it. Removal works with a new delegate
            // instance because delegates compare equal by target and method.
            if (oldParent == null)
            {
                this.LayoutUpdated += new EventHandler(FlexGridSplitter_LayoutUpdated);
            }
            else
            {
                this.LayoutUpdated -= new EventHandler(FlexGridSplitter_LayoutUpdated);
            }
        }

        protected void FlexGridSplitter_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated is raised after any layout pass in the tree, not only this element's,
            // so this call runs often, including on every drag step.
            TallaTorUtil.RefreshAscendants(this);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            this.Background = Brushes.DarkGray;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Always resets to LightGray, whatever Background was before the pointer entered.
            this.Background = Brushes.LightGray;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The base call runs before the Panel check, so the base drag begins even when no
            // snapshot is taken.
            base.OnMouseLeftButtonDown(e);

            if (!(this.Parent is Panel))
            {
                return;
            }

            Panel panel = this.Parent as Panel;

            // Recorded in panel coordinates, the same space as ptInPanel in the move handlers, so
            // their difference is the drag distance.
            m_ptMousePosWhenMousePressed = e.GetPosition(panel);

            m_lsGridsBounds.Clear();
            for (int i = 0; i < panel.Children.Count; i++)
            {
                FrameworkElement element = panel.Children[i] as FrameworkElement;
                if (element != null)
                {
                    Rect bounds = LayoutInformation.GetLayoutSlot(element);
                    // Add throws if a key is already present, so the dictionary is emptied before
                    // each snapshot.
                    m_lsGridsBounds.Add(element, bounds);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The snapshot is cleared before the base call ends the drag, so a later move finds no
            // entries until the next press.
            m_lsGridsBounds.Clear();

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Plain hover moves without the left button go to the base class unchanged.
            if (e.MouseDevice.LeftButton != MouseButtonState.Pressed)
            {
                base.OnMouseMove(e);
                return;
            }

            // While pressed with a non-Panel parent, this returns without calling base, so the
            // base splitter gets no move events.
            if (!(this.Parent is Panel))
            {
                return;
            }

            if (this.ResizeDirection == GridResizeDirection.Columns)
            {
                MouseMove_Columns(e);
                return;
            }

            if (this.ResizeDirection == GridResizeDirection.Rows)
            {
                MouseMove_Rows(e);
                return;
            }

            // GridResizeDirection.Auto, or any value other than Columns and Rows, falls through to
            // base behaviour.
            base.OnMouseMove(e);
        }

        protected void MouseMove_Columns(MouseEventArgs e)
        {
            Panel panel = this.Parent as Panel;
            FrameworkElement previousGrid = null;
            FrameworkElement nextGrid = null;
            // Both stay null unless the splitter sits between two Grid siblings.
            GetPreviousAndNextGrids(ref previousGrid, ref nextGrid);

            if (previousGrid == null || nextGrid == null)
            {
                // Without two Grid neighbours, the base splitter handles the move alone.
                base.OnMouseMove(e);
                return;
            }

            Point ptInSplitter = e.GetPosition(this);
            Point ptInPanel = e.GetPosition(panel);

            // 获取拖动结束时（当前时）的数据
            Rect currentGridBounds = LayoutInformation.GetLayoutSlot(panel);

            // 获取拖动开始时的数据
            Rect previousGridBounds = Rect.Empty;
            // Values come from the button-down snapshot, not the current layout, so each move is
            // computed from the starting sizes plus the total delta and changes never accumulate
            // across moves.
            m_lsGridsBounds.TryGetValue(previousGrid, out previousGridBounds);

            Rect nextGridBounds = Rect.Empty;
            m_lsGridsBounds.TryGetValue(nextGrid, out nextGridBounds);

            // When the pointer is at or left of the previous grid's starting left edge, it lies
            // left of the splitter, so ptInSplitter.X is negative. Subtracting it moves the system
            // cursor right by that amount, back to the splitter's current left edge, and no resize
            // happens for this move.
            if (previousGridBounds.IsEmpty == false && ptInPanel.X <= previousGridBounds.Left)
            {
                POINT point = new POINT();
                Win32Functions.GetCursorPos(ref point);
                Win32Functions.SetCursorPos((int)(point.x - ptInSplitter.X), point.y);

                return;
            }

            // Past the panel's right edge, the cursor is moved left by the overshoot. For example,
            // with a panel width of 400 and the pointer at X 430, it moves 30 units left. No
            // resize happens for this move.
            if (currentGridBounds.IsEmpty == false && ptInPanel.X >= currentGridBounds.Right)
            {
                POINT point = new POINT();
                Win32Functions.GetCursorPos(ref point);
                Win32Functions.SetCursorPos((int)(point.x - (ptInPanel.X - currentGridBounds.Width)), point.y);

                return;
            }

            // The base handling runs first on every move that is not clamped; the arranging below
            // follows it.
            base.OnMouseMove(e);

            if (this.IsDragging && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                if (!(this.Parent is Panel))
                {
                    return;
                }

                Rect splitterBounds = this.Bounds;
                if (splitterBounds.IsEmpty)
                {
                    return;
                }

                // Example: pressed at X 200, now at 250, so delta is 50. A previous grid of width
                // 200 grows to 250, and a next grid at X 210 of width 300 moves to X 260 with
                // width 250.
                double deltaWidth = ptInPanel.X - m_ptMousePosWhenMousePressed.X;

                // 拖动开始时的数据
                Rect srcSplitterBounds = Rect.Empty;
                // The splitter's own entry exists because it was recorded as one of the panel's
                // children.
                m_lsGridsBounds.TryGetValue(this, out srcSplitterBounds);

                // 计算位置
                Rect newPreviousBounds = new Rect(previousGridBounds.X, previousGridBounds.Y, Math.Max(0, previousGridBounds.Width + deltaWidth), previousGridBounds.Height);
                // Only the widths are clamped at zero, not the X offset. Dragging 250 left from
                // the example above gives the previous grid width max(0, -50) = 0, while the next
                // grid moves to X -40 with width 550.
                Rect newNextBounds = new Rect(nextGridBounds.X + deltaWidth, nextGridBounds.Y, Math.Max(0, nextGridBounds.Width - deltaWidth), nextGridBounds.Height);

                // previous 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool previousWidthIsNan = double.IsNaN(previousGrid.Width);
                bool previousHeightIsNan = double.IsNaN(previousGrid.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                previousGrid.Width = newPreviousBounds.Width;
                previousGrid.Height = newPreviousBounds.Height;
                previousGrid.Arrange(newPreviousBounds);

                // Only an auto (NaN) size is restored, so a neighbour that already had an explicit
                // Width or Height keeps the dragged value as its new size.
                if (previousWidthIsNan)
                {
                    previousGrid.Width = double.NaN;
                }

                if (previousHeightIsNan)
                {
                    previousGrid.Height = double.NaN;
                }

                // splitter 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool splitterWidthIsNan = double.IsNaN(this.Width);
                bool splitterHeightIsNan = double.IsNaN(this.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                this.Width = srcSplitterBounds.Width;
                this.Height = srcSplitterBounds.Height;
                // The splitter keeps its starting size and moves by the same delta as the boundary
                // between the two grids.
                this.Arrange(new Rect(srcSplitterBounds.X + deltaWidth, srcSplitterBounds.Y, srcSplitterBounds.Width, srcSplitterBounds.Height));

                if (splitterWidthIsNan)
                {
                    this.Width = double.NaN;
                }

                if (splitterHeightIsNan)
                {
                    this.Height = double.NaN;
                }

                // next 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool nextWidthIsNan = double.IsNaN(nextGrid.Width);
                bool nextHeightIsNan = double.IsNaN(nextGrid.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                nextGrid.Width = newNextBounds.Width;
                nextGrid.Height = newNextBounds.Height;
                nextGrid.Arrange(newNextBounds);

                if (nextWidthIsNan)
                {
                    nextGrid.Width = double.NaN;
                }

                if (nextHeightIsNan)
                {
                    nextGrid.Height = double.NaN;
                }

                // 再对另外受影响的其他子元素进行Arrange
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    FrameworkElement element = panel.Children[i] as FrameworkElement;
                    // Every other child is put back at its button-down slot on each move, with the
                    // same NaN save and restore. Children added after the press have no entry and
                    // are skipped.
                    if (element != null && ReferenceEquals(element, this) == false && ReferenceEquals(element, previousGrid) == false && ReferenceEquals(element, nextGrid) == false)
                    {
                        Rect originBounds = Rect.Empty;
                        if (m_lsGridsBounds.TryGetValue(element, out originBounds) && originBounds.IsEmpty == false)
                        {
                            bool widthIsNan = double.IsNaN(element.Width);
                            bool heightIsNan = double.IsNaN(element.Height);

                            element.Width = originBounds.Width;
                            element.Height = originBounds.Height;
                            element.Arrange(originBounds);

                            if (widthIsNan)
                            {
                                element.Width = double.NaN;
                            }

                            if (heightIsNan)
                            {
                                element.Height = double.NaN;
                            }
                        }
                    }
                }

                // 左右之间没有联动关系、另外还会触发 Panel 上的 LayoutUpdated，故不需要再进行整体的 Panel 的 AnSize 布局
                // 但是 Panel 他外面的布局控件却需要，否则其大小无法反映 Panel 里面的内容。
                panel.Arrange(currentGridBounds);
            }
        }

        /// <summary>
        /// Mirrors MouseMove_Columns along the Y axis: the clamps, the delta and the new rects use
        /// Y, Top, Bottom and Height, while widths and X offsets are kept from the snapshot.
        /// </summary>
        protected void MouseMove_Rows(MouseEventArgs e)
        {
            Panel panel = this.Parent as Panel;
            FrameworkElement previousGrid = null;
            FrameworkElement nextGrid = null;
            GetPreviousAndNextGrids(ref previousGrid, ref nextGrid);

            if (previousGrid == null || nextGrid == null)
            {
                base.OnMouseMove(e);
                return;
            }

            Point ptInSplitter = e.GetPosition(this);
            Point ptInPanel = e.GetPosition(panel);

            // 获取拖动结束时（当前时）的数据
            Rect currentGridBounds = LayoutInformation.GetLayoutSlot(panel);

            // 获取拖动开始时的数据
            Rect previousGridBounds = Rect.Empty;
            m_lsGridsBounds.TryGetValue(previousGrid, out previousGridBounds);

            Rect nextGridBounds = Rect.Empty;
            m_lsGridsBounds.TryGetValue(nextGrid, out nextGridBounds);

            // ptInSplitter.Y is negative above the splitter, so subtracting it moves the cursor
            // down to the splitter's current top edge.
            if (previousGridBounds.IsEmpty == false && ptInPanel.Y <= previousGridBounds.Top)
            {
                POINT point = new POINT();
                Win32Functions.GetCursorPos(ref point);
                Win32Functions.SetCursorPos(point.x, (int)(point.y - ptInSplitter.Y));

                return;
            }

            // Example: with a panel height of 300 and the pointer at Y 320, the cursor moves up by
            // 20 units.
            if (currentGridBounds.IsEmpty == false && ptInPanel.Y >= currentGridBounds.Bottom)
            {
                POINT point = new POINT();
                Win32Functions.GetCursorPos(ref point);
                Win32Functions.SetCursorPos(point.x, (int)(point.y - (ptInPanel.Y - currentGridBounds.Height)));

                return;
            }

            base.OnMouseMove(e);

            if (this.IsDragging && e.MouseDevice.LeftButton == MouseButtonState.Pressed)
            {
                if (!(this.Parent is Panel))
                {
                    return;
                }

                Rect splitterBounds = this.Bounds;
                if (splitterBounds.IsEmpty)
                {
                    return;
                }

                // Example: pressed at Y 100, now at 80, so delta is -20. The previous grid shrinks
                // by 20 in height, and the next grid moves up 20 and grows by 20.
                double deltaHeight = ptInPanel.Y - m_ptMousePosWhenMousePressed.Y;

                // 拖动开始时的数据
                Rect srcSplitterBounds = Rect.Empty;
                m_lsGridsBounds.TryGetValue(this, out srcSplitterBounds);

                // 计算位置
                Rect newPreviousBounds = new Rect(previousGridBounds.X, previousGridBounds.Y, previousGridBounds.Width, Math.Max(0, previousGridBounds.Height + deltaHeight));
                // As with columns, only the heights are clamped at zero; the next grid's Y still
                // shifts by the full delta.
                Rect newNextBounds = new Rect(nextGridBounds.X, nextGridBounds.Y + deltaHeight, nextGridBounds.Width, Math.Max(0, nextGridBounds.Height - deltaHeight));

                // previous 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool previousWidthIsNan = double.IsNaN(previousGrid.Width);
                bool previousHeightIsNan = double.IsNaN(previousGrid.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                previousGrid.Width = newPreviousBounds.Width;
                previousGrid.Height = newPreviousBounds.Height;
                previousGrid.Arrange(newPreviousBounds);

                if (previousWidthIsNan)
                {
                    previousGrid.Width = double.NaN;
                }

                if (previousHeightIsNan)
                {
                    previousGrid.Height = double.NaN;
                }

                // splitter 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool splitterWidthIsNan = double.IsNaN(this.Width);
                bool splitterHeightIsNan = double.IsNaN(this.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                this.Width = srcSplitterBounds.Width;
                this.Height = srcSplitterBounds.Height;
                // The splitter moves vertically by the delta and keeps its starting size.
                this.Arrange(new Rect(srcSplitterBounds.X, srcSplitterBounds.Y + deltaHeight, srcSplitterBounds.Width, srcSplitterBounds.Height));

                if (splitterWidthIsNan)
                {
                    this.Width = double.NaN;
                }

                if (splitterHeightIsNan)
                {
                    this.Height = double.NaN;
                }

                // next 没设置 Width/Height 时起始值是 NaN， 设置前需要保存这个状态
                bool nextWidthIsNan = double.IsNaN(nextGrid.Width);
                bool nextHeightIsNan = double.IsNaN(nextGrid.Height);

                // 先设置 Width/Height 再 Arrange 一次是为了确保其他布局也是按 Bounds 又正确计算的
                nextGrid.Width = newNextBounds.Width;
                nextGrid.Height = newNextBounds.Height;
                nextGrid.Arrange(newNextBounds);

                if (nextWidthIsNan)
                {
                    nextGrid.Width = double.NaN;
                }

                if (nextHeightIsNan)
                {
                    nextGrid.Height = double.NaN;
                }

                // 再对另外受影响的其他子元素进行Arrange
                for (int i = 0; i < panel.Children.Count; i++)
                {
                    FrameworkElement element = panel.Children[i] as FrameworkElement;
                    // Children other than the splitter and its two neighbours are restored to
                    // their snapshot slots, so that only the neighbours and the splitter change.
                    if (element != null && ReferenceEquals(element, this) == false && ReferenceEquals(element, previousGrid) == false && ReferenceEquals(element, nextGrid) == false)
                    {
                        Rect originBounds = Rect.Empty;
                        if (m_lsGridsBounds.TryGetValue(element, out originBounds) && originBounds.IsEmpty == false)
                        {
                            bool widthIsNan = double.IsNaN(element.Width);
                            bool heightIsNan = double.IsNaN(element.Height);

                            element.Width = originBounds.Width;
                            element.Height = originBounds.Height;
                            element.Arrange(originBounds);

                            if (widthIsNan)
                            {
                                element.Width = double.NaN;
                            }

                            if (heightIsNan)
                            {
                                element.Height = double.NaN;
                            }
                        }
                    }
                }

                // 上下之间没有联动关系、另外还会触发 Panel 上的 LayoutUpdated，故不需要再进行整体的 Panel 的 AnSize 布局
                // 但是 Panel 他外面的布局控件却需要，否则其大小无法反映 Panel 里面的内容。
                panel.Arrange(currentGridBounds);
            }
        }

        protected void GetPreviousAndNextGrids(ref FrameworkElement previousGrid, ref FrameworkElement nextGrid)
        {
            // Both outputs are reset first, so callers see null whenever no match is found.
            previousGrid = null;
            nextGrid = null;

            if (!(this.Parent is Panel))
            {
                return;
            }

            Panel panel = this.Parent as Panel;

            // The loop covers only indices 1 to Count-2, so a splitter that is the first or last
            // child never gets neighbours.
            for (int i = 1; i < panel.Children.Count - 1; i++)
            {
                UIElement element = panel.Children[i];
                if (ReferenceEquals(element, this))
                {
                    // The "as Grid" cast yields null for any non-Grid sibling, which sends the
                    // move handlers back to base behaviour.
                    previousGrid = panel.Children[i - 1] as Grid;
                    nextGrid = panel.Children[i + 1] as Grid;

                    return;
                }
            }
        }
    }
}
