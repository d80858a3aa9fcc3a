using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTor;
using System.ComponentModel;
using Microsoft.Windows.Design;
using TallaTor.MathUtil;



namespace Customization
{
    /// <summary>
    /// The list of sub-containers on the tool container page. Its item IDs are TOOLCONTAINER_TYPEID
    /// values, and a drag hands the hit item's type ID to the drop target, which creates the
    /// container. Targets recognise this source by its type name.
    /// </summary>
    [DesignTimeVisible(true)]
    [ToolboxBrowsableAttribute(true)]
    [ToolboxItem(true)]
    public class SubContainerListBox : FlexListBox
    {
        Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
        }


        public SubContainerListBox()
        {
        }

        /// <summary>
        /// Record where the press happened in frame coordinates so a later move can measure how far
        /// the cursor has travelled before a drag starts.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A drag is already under way; DoDragDrop runs its own loop, so a second one must not
            // start from moves delivered during it.
            if (TorsaVoToolItemManager.DuringDragging == true)
            {
                return;
            }

            if (AllowDrag(e) == true)
            {
                TorsaVoToolItemManager.DuringDragging = true;

                // Releasing capture lets the drag-and-drop loop track the mouse, and clearing the
                // press point stops the same press from starting a second drag.
                ReleaseMouseCapture();
                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);

                DraggedData draggedData = new DraggedData();
                draggedData.Source = this;
                draggedData.DraggedItem = (TOOLCONTAINER_TYPEID)HitItem.ID;
                // Blocks until the drop ends or is cancelled; the insert marker cleanup and flag
                // reset below run only after that.
                System.Windows.DragDrop.DoDragDrop(this, draggedData, DragDropEffects.Copy);

                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
                TorsaVoToolItemManager.DuringDragging = false;
            }
        }

        /// <summary>
        /// A drag starts only in customization mode, with the left button held over an item, and
        /// once the cursor has moved at least 5 units on either axis from the press point.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode == false)
                return false;

            if (e.LeftButton != MouseButtonState.Pressed)
                return false;

            if (HitItem == null)
                return false;

            Point ptLeftButtonDown = LeftButtonDownCursorPosAtMDIFrameCoord;

            // An invalid press point means no press was recorded or the last press already started
            // a drag.
            if (MyUtil.IsPointInvalid(ptLeftButtonDown) == true)
            {
                return false;
            }

            Point ptCurPosition = TallaTorUtil.GetMousePosAtMDIFrame();

            double dDistX = Math.Abs(ptCurPosition.X - ptLeftButtonDown.X);
            double dDistY = Math.Abs(ptCurPosition.Y - ptLeftButtonDown.Y);

            if (dDistX >= 5 || dDistY >= 5)
            {
                return true;
            }

            return false;
        }
    }

}
