/*
 * A caption button that tells the MDI parent to go to its next window when clicked. It registers
 * itself with TorsaVoToolItemManager when it first gets a visual parent and unregisters on any
 * later parent change. UpdateUICommand keeps it disabled while the surface slider shows, and
 * otherwise enables it only when a next docked document is in view and the MDI parent fits the
 * screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class ForwardButton : MDICaptionButton
    {
        public ForwardButton(FrameworkElement owner, CAPTION_BUTTONS_ID nButtonID)
           : base(owner, nButtonID)
        {
           // The base receives the caller's ID, but this field is then overwritten, so after
           // construction it holds the forward ID whatever was passed.
           m_nButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD;
           ClickEvent += new ClickEventhandler(ForwardButton_ClickEvent);
        }

        protected void ForwardButton_ClickEvent(object sender, System.EventArgs e)
        {
            TallaTorDockingManager.MDIParent.GoToNextWindow();
        }

        static ForwardButton()
        {
           DefaultStyleKeyProperty.OverrideMetadata(typeof(ForwardButton), new FrameworkPropertyMetadata(typeof(ForwardButton)));
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // A null old parent means the button has just been attached, so it is registered; any
            // other parent change, including a move between parents, removes it.
            if (oldParent == null)
                TorsaVoToolItemManager.AddButton(this);
            else
                TorsaVoToolItemManager.RemoveButton(this);
        }

        internal override void UpdateUICommand()
        {
            if (TallaTorDockingManager.ShowSurfaceSlider)
                this.IsEnabled = false;
            else
                this.IsEnabled = ((TallaTorDockingManager.GetNextNormalDockedDocumentInViewArea() != null) && TallaTorDockingManager.MDIParent.FitIntoScreen);
        }
  }
}
