using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class ApplyGeneralCommand : TorsaVoCommand
    {
        public ApplyGeneralCommand(long nCommandID,
                                     object data,
                           bool bCreatedByTallaTorSuite)
             : base(nCommandID,  data, bCreatedByTallaTorSuite)
        {
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);

            if (this.Data != null)
            {
                if (!(this.Data is GeneralPanelViewModel))
                    return;
            }

            GeneralPanelViewModel model = this.Data as GeneralPanelViewModel;


            // No selection is involved, so the whole general panel is applied. Execute does not
            // recheck IsDirty and leaves that gate to CanExecute.
            model.Apply();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is GeneralPanelViewModel))
                return false;

            GeneralPanelViewModel model = this.Data as GeneralPanelViewModel;

            return model.IsDirty;
        }
    }
}
