using System;
using TallaTor;
using System.Windows;
using Customization.Panels;
using System.Windows.Interop;

namespace Customization.Commands
{
    class CustomizationCommand : TorsaVoCommand
    {
        public CustomizationCommand(long nCommandID,
                                     object data,
                           bool bCreatedByTallaTorSuite)
             : base(nCommandID, data, bCreatedByTallaTorSuite)
        {
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);

            // While customization mode is active, the command returns at once, so repeated
            // invocations neither reload data nor reshow the sheet.
            if (TorsaVoToolItemManager.CustomizationMode == true)
                return;

            ResourcesManager.Load();

            CustomizationManager.LoadInfo();

            CustomizationSheet panel = null;

            FlexPanel panelExisted = TallaTorDockingManager.GetPanelFromAllPlacesByID(
                                                              (FlexPanel)null,
                                                              2L);

            // A panel under that ID that is not a CustomizationSheet is left alone, and a fresh
            // sheet is created instead.
            if (panelExisted != null)
            {
                if (panelExisted is CustomizationSheet)
                {
                    panel = panelExisted as CustomizationSheet;
                }
                else
                {
                    panel = new CustomizationSheet();
                }
            }
            else
            {
                panel = new CustomizationSheet();
            }

            // Location and size are set on every run, so a reused sheet is moved back to (100,
            // 100) at 650 by 500 each time it opens.
            panel.Location = new Point(100, 100);
            panel.Width = 650;
            panel.Height = 500;
            panel.ShowPanel(true);
        }

        [TallaTor.CommandEventAttribute(TallaTor.COMMAND_EVENT.HELPBUTTON_CLICK)]
		protected void HelpClick(object sender, EventArgs e)
		{

		}


		/// <summary>
		/// The command is always enabled, and the customization-mode guard is applied inside
		/// Execute instead.
		/// </summary>
		public override bool CanExecute(object parameter)
		{
			return true;
		}
    }
}
