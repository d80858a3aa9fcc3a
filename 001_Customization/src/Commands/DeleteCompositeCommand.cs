using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class DeleteCompositeCommand : TorsaVoCommand
    {
        public DeleteCompositeCommand(long nCommandID,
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
                if (!(this.Data is CompositeCommandPanelViewModel))
                    return;
            }

            CompositeCommandPanelViewModel model = this.Data as CompositeCommandPanelViewModel;

            if (model.SelectedCommandModel == null)
                return;

            // Execute does not recheck CanDeleteCompositeCommand, which is applied only in
            // CanExecute.
            model.Delete();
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
           
            // Unlike DeleteCommand, permission is read from the panel view model rather than from
            // the selected model's AllowToBeDeleted.
            return model.CanDeleteCompositeCommand;
        }
    }
}
