/*
 * Adds a caption button that makes the MDI parent go to its previous window when clicked, joins or
 * leaves the tool item manager as its visual parent changes, and enables itself only when the
 * surface slider is hidden, an earlier normally docked document is in the view area and the MDI
 * parent fits into the screen.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Windows.Design;

namespace TallaTor
{
	[DesignTimeVisible(false)]
	class BackwardButton : MDICaptionButton
	{
		public BackwardButton(FrameworkElement owner, CAPTION_BUTTONS_ID nButtonID)
			: base(owner, nButtonID)
		{
			// The ID is always set to the backward button, whatever nButtonID was passed in.
			m_nButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD;

			ClickEvent += new ClickEventhandler(this.BackwardButton_ClickEvent);
		}

		protected void BackwardButton_ClickEvent(object sender, EventArgs e)
		{
			TallaTorDockingManager.MDIParent.GoToPreviousWindow();
		}

		static BackwardButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BackwardButton), new FrameworkPropertyMetadata(typeof(BackwardButton)));
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);

			// A null old parent means the button has just been attached; any other change,
			// including a move to a new parent, removes it.
			if (oldParent == null)
				TorsaVoToolItemManager.AddButton(this);
			else
				TorsaVoToolItemManager.RemoveButton(this);
		}

		internal override void UpdateUICommand()
		{
			if (TallaTorDockingManager.ShowSurfaceSlider)
				IsEnabled = false;
			else
				IsEnabled = TallaTorDockingManager.GetPreviousNormalDockedDocumentInViewArea() != null && TallaTorDockingManager.MDIParent.FitIntoScreen;
		}
	}
}
