using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace Customization.Commands
{
    class CreateCompositeCommand : TorsaVoCommand
    {
        public CreateCompositeCommand(long nCommandID,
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
                if (!(this.Data is CompositeCommandPanelViewModel))
                    return;
            }

            CompositeCommandPanelViewModel model = this.Data as CompositeCommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return;

            // Execute checks the selection but not CanCreateCompositeCommand, which is enforced
            // only through CanExecute.
            model.Create();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is CompositeCommandPanelViewModel))
                return false;

            CompositeCommandPanelViewModel model = this.Data as CompositeCommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return false;

            // Permission is decided by the panel view model rather than by the selected command
            // model.
            return model.CanCreateCompositeCommand;
        }
    }
}
