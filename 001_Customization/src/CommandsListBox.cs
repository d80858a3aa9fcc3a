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
    [DesignTimeVisible(true)]
    [ToolboxBrowsableAttribute(true)]
    [ToolboxItem(true)]
    public class CommandsListBox : FlexListBox
    {
        /// <summary>
        /// This holds the invalid marker after a drag starts, which makes AllowDrag refuse until
        /// the next press records a fresh position.
        /// </summary>
        Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
        }
      

        public CommandsListBox()
        {         
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The position comes from the same MDI-frame helper that AllowDrag uses later, so both
            // points share one coordinate space.
            LeftButtonDownCursorPosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            base.OnMouseLeftButtonDown(e);                   
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (TorsaVoToolItemManager.DuringDragging == true)
            {
                return;
            }

            if (AllowDrag(e) == true)
            {
                TorsaVoToolItemManager.DuringDragging = true;

                ReleaseMouseCapture();
                // Invalidating the press point means this same press cannot trigger a second drag
                // after the first one ends.
                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);

                object draggedItem = GetDraggedItem();

                // If the hit item has nothing to drag, the drag flag is cleared here because the
                // cleanup after DoDragDrop is never reached.
                if (draggedItem == null)
                {
                    TorsaVoToolItemManager.DuringDragging = false;

                    return;
                }

                DraggedData draggedData = new DraggedData();
                draggedData.Source = this;
                draggedData.DraggedItem = draggedItem;
                // DoDragDrop returns only when the drag finishes or is cancelled, so the cleanup
                // below runs after the drop.
                System.Windows.DragDrop.DoDragDrop(this, draggedData, DragDropEffects.Copy);

                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
                TorsaVoToolItemManager.DuringDragging = false;   
            }            
        }

        /// <summary>
        /// The hit item's tool item, selected for customization, or null when it has none.
        /// </summary>
        protected virtual object GetDraggedItem()
        {
            FlexToolBarBaseButton toolItemWillBeDragged = null;

            if (TorsaVoToolItemManager.GetToolItem(HitItem.ID, out toolItemWillBeDragged) == false)
            {
                return null;
            }
                   
            BaseDropDownButton dropDownButton;
           
            // The dragged item becomes the customization selection as soon as the drag starts,
            // before any drop.
            TorsaVoToolItemManager.SelectedItemDuringCustomization = toolItemWillBeDragged;

            UIElement toolItemDragged = toolItemWillBeDragged;

            if(toolItemWillBeDragged is BaseDropDownButton)
            {
                dropDownButton = toolItemWillBeDragged as BaseDropDownButton;
                // An open drop-down submenu is closed before its button is dragged.
                dropDownButton.CloseSubMenu(true);
            }

            return toolItemDragged;
        }

        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode == false)
                return false;


            if (e.LeftButton != MouseButtonState.Pressed)
                return false;

            if (HitItem == null)
                return false;

            Point ptLeftButtonDown = LeftButtonDownCursorPosAtMDIFrameCoord;

            bool bPointInvalid = MyUtil.IsPointInvalid(ptLeftButtonDown);

            if (bPointInvalid == true)
            {
                return false;
            }

            Point ptCurPosition = TallaTorUtil.GetMousePosAtMDIFrame();

            double dDistX = Math.Abs(ptCurPosition.X - ptLeftButtonDown.X);
            double dDistY = Math.Abs(ptCurPosition.Y - ptLeftButtonDown.Y);

            // Movement of 5 or more on either axis starts a drag. For example, a press at (100,
            // 100) and a cursor at (103, 105) gives distances 3 and 5, which is enough, while
            // (104, 104) is not.
            if (dDistX >= 5 || dDistY >= 5)
            {
                return true;
            }

            return false;
        }
    }

}
