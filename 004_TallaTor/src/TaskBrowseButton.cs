/*
 * Caption button that toggles the surface slider. Each click flips
 * TallaTorDockingManager.ShowSurfaceSlider and scrolls the MDI frame's extended scroll bar by the
 * negated position of whichever area is now to be shown. UpdateUICommand mirrors the flag in
 * Checked. The button registers with TorsaVoToolItemManager when first given a visual parent and
 * unregisters when that parent changes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class TaskBrowseButton : MDICaptionButton
    {
        #region constructor
        static TaskBrowseButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskBrowseButton),
                new FrameworkPropertyMetadata(typeof(TaskBrowseButton)));
        }
     
        public TaskBrowseButton(FrameworkElement owner, CAPTION_BUTTONS_ID nButtonID)
            : base(owner, nButtonID)
        {
            // Overrides whatever ID the base constructor received, so every instance reports the
            // task-browse ID.
            m_nButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE;

            ClickEvent += new ClickEventhandler(TaskBrowseButton_ClickEvent); 
        }

        protected void TaskBrowseButton_ClickEvent(object sender,EventArgs e)
        {
            TallaTorDockingManager.ShowSurfaceSlider = !TallaTorDockingManager.ShowSurfaceSlider;

            if (TallaTorDockingManager.ShowSurfaceSlider == true)
            {
                TallaTorDockingManager.MDIParent.MDIFrame.ScrollExtendedScrollBar(-TallaTorDockingManager.TaskBrowserPanelPos);
            }
            else
            {
                TallaTorDockingManager.MDIParent.MDIFrame.ScrollExtendedScrollBar(-TallaTorDockingManager.MDIClientAreaPos);
            }
        }

        #endregion

        #region protected methods
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Only the first attach registers. Any later change, including a move straight to
            // another parent, counts as removal and unregisters.
            if (oldParent == null)
            {
                TorsaVoToolItemManager.AddButton(this);
            }
            else
            {
                TorsaVoToolItemManager.RemoveButton(this);
            }   
        }
         #endregion

        #region internal methods
        internal override void UpdateUICommand()
        {            
            Checked = TallaTorDockingManager.ShowSurfaceSlider;
        }
        #endregion
    }
}
