/*
 * A Grid that holds task buttons out of sight. Its zero-size clip means nothing inside is drawn,
 * and its hit tests return null, so it never takes the mouse. LoadInventory moves unowned
 * user-defined task buttons from TorsaVoToolItemManager into its children. Measure asks each
 * button to update its size and claims the whole available size.
 */
using System.Collections.Generic;



using System.Windows;

using System.Windows.Media;

using System.Windows.Controls;

namespace TallaTor
{
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    [System.ComponentModel.DesignTimeVisible(false)]
    [System.ComponentModel.ToolboxItem(false)]
    public class TaskButtonsInventory : Grid
    {

        public TaskButtonsInventory()
        {
            this.ClipToBounds = true;
            // A clip of empty size means none of the children are visible.
            RectangleGeometry rgBounds = new RectangleGeometry(new Rect(new Size(0, 0)));
            this.Clip = this.VisualClip = rgBounds;

        }
        protected override Size MeasureOverride(Size availableSize)
        {
            // The foreach casts each child to TaskButton, so any other child type throws
            // InvalidCastException during measure.
            foreach (TaskButton taskButton in this.Children)
            {
                taskButton.UpdateSize();
            }
            return availableSize;
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            foreach (TaskButton taskButton in this.Children)
            {
                taskButton.Arrange(new Rect(0, 0, taskButton.Height, taskButton.Width));
            }
            return arrangeSize;
        }
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return null; ;
        }
        /// <summary>
        /// Returning null makes this panel and its children invisible to mouse hit testing.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }
        internal void LoadInventory()
        {
            List<KeyValuePair<long, FlexToolBarBaseButton>> ToolItems = TorsaVoToolItemManager.ToolItems;

            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in ToolItems)
            {
                // A button is taken only when it has no OriginalButton and no Owner, is a
                // TaskButton, and has an ID within the inclusive range between the two
                // FlexConstants bounds.
                if (pair.Value.OriginalButton == null &&
                   pair.Value as TaskButton != null &&
                   pair.Value.Owner == null &&
                   (pair.Value.ID >= FlexConstants.m_nUserDefinedControlStartID && pair.Value.ID <= FlexConstants.m_nCustomDefinedControlEndID))
                {

                    // A WPF element can have only one parent, so it is detached first; otherwise
                    // Children.Add would throw.
                    TallaTorUtil.DisConnectFromParent(pair.Value);

                    this.Children.Add(pair.Value);
                }
            }
        }
    }
}
