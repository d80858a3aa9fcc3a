using TallaTor;
using System.Windows;
using Customization.ViewModels;
using Customization.Models;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class ApplyChangedCommandInfoCommand : TorsaVoCommand
    {
        public ApplyChangedCommandInfoCommand(long nCommandID,
                                object data,
                      bool bCreatedByTallaTorSuite)
             : base(nCommandID, data, bCreatedByTallaTorSuite)
        {
        }

        public override void Execute(object parameter)
        {
            base.Execute(parameter);

            if (this.Data != null)
            {
                if (!(this.Data is CommandPanelViewModel))
                    return;
            }

            CommandPanelViewModel model = this.Data as CommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return;

            model.SelectedCommandModel.Apply();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is CommandPanelViewModel))
                return false;

            CommandPanelViewModel model = this.Data as CommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return false;

            // The dirty flag belongs to the selected command model, not the panel. Execute does
            // not recheck it and applies whenever a model is selected.
            return model.SelectedCommandModel.IsDirty;
        }
    }
}
