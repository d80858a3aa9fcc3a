/*
 * Task group list box for customization mode. Resorting keeps the group whose ID is
 * CustomizationManager.NewTaskGroupID at the top after sorting by the current sort type. A
 * left-button press followed by a move of at least 5 pixels starts a move drag of the hit group.
 * The press position is kept in MDI frame coordinates and reset to an invalid point when a drag
 * starts, so one press starts at most one drag, and the shared DuringDragging flag blocks nested
 * drags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Windows.Design;
using System.Resources;
using TallaTor;
using System.Windows.Input;
using TallaTor.MathUtil;
using System.Windows.Ink;
using System.Windows.Shell;

namespace Customization
{
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]
    [ToolboxBrowsable(true)]
    public class TaskGroupListBox : FlexListBox
    {     

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
           
         }
               
        /// <summary>
        /// An empty list returns before DuringResorting is set.
        /// </summary>
        protected override void ResortItems()
        {
            if(this.Items.Count() == 0)
            {
                return;
            }

            base.DuringResorting = true;

            // The new group is found before the sort and moved to index 0 after it; if it is
            // absent, the plain sorted order stays.
            FlexListItem resultItem = this.Items.Find(x => x.ID == CustomizationManager.NewTaskGroupID);

            this.Items.Sort(new ListBoxListSorter(this.SortType));

            if(resultItem != null)
            {
                this.Items.Remove(resultItem);

                this.Items.Insert(0, resultItem);
            }

            this.RelayoutAllItems();

            // The selected item is marked selected again after the reorder and scrolled into view.
            if (this.SelectedItem != null)
            {
                this.SelectedItem.Selected = true;

                base.EnsureVisible(this.SelectedItem);

            }

            base.DuringResorting = false;

        }

        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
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
            }
        }

        /// <summary>
        /// The press position is captured before the base handler runs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.LeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            base.OnMouseLeftButtonDown(e);

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (TorsaVoToolItemManager.DuringDragging)
            {
                return;
            }

            if (AllowDrag(e))
            {
                TorsaVoToolItemManager.DuringDragging = true;

                this.ReleaseMouseCapture();

                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);

                TaskGroup item = null;

                // If the hit item has no entry in TaskGroups, the dragging flag is reset and no
                // drag starts.
                if (!TorsaVoToolItemManager.TaskGroups.TryGetValue(this.HitItem.ID, out item))
                {
                    TorsaVoToolItemManager.DuringDragging = false;

                    return;
                }

                TorsaVoToolItemManager.SelectedItemDuringCustomization = item;

                DraggedData data = new DraggedData();

                data.Source = this;
                data.DraggedItem = item;

                // DoDragDrop returns only when the drag ends, so the symbol cleanup and the flag
                // reset below run after the drop.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

                TorsaVoToolItemManager.DuringDragging = false;
            }
        }

        /// <summary>
        /// Example: a press at (100, 100) with the cursor at (103, 104) gives deltas 3 and 4, so no
        /// drag starts. At (105, 100) the X delta of 5 allows the drag.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (!TorsaVoToolItemManager.CustomizationMode)
            {
                return false;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return false;
            }

            if (this.HitItem == null)
            {
                return false;
            }

            Point leftButtonDownCursorPosAtMDIFrameCoord = this.LeftButtonDownCursorPosAtMDIFrameCoord;

            bool bInvalid = MyUtil.IsPointInvalid(leftButtonDownCursorPosAtMDIFrameCoord);

            if (bInvalid)
            {
                return false;
            }

            Point ptCurrPos = TallaTorUtil.GetMousePosAtMDIFrame();

            double deltaX = Math.Abs(ptCurrPos.X - leftButtonDownCursorPosAtMDIFrameCoord.X);
            double deltaY = Math.Abs(ptCurrPos.Y - leftButtonDownCursorPosAtMDIFrameCoord.Y);            

            if ((deltaX >= 5) || (deltaY >= 5))
            {
                return true;
            }

            return false;
        }
    }
}
