using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class DeleteCommand : TorsaVoCommand
    {
        public DeleteCommand(long nCommandID,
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
                if (!(this.Data is CommandPanelViewModel))
                    return;
            }

            CommandPanelViewModel model = this.Data as CommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return;

            // Delete is called on the panel view model, not the selected model. The selection
            // check only ensures there is a selected model.
            model.Delete();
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

            // Permission comes from the selected command model itself, so it can differ from one
            // selection to the next.
            return model.SelectedCommandModel.AllowToBeDeleted;
        }
    }
}
