using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands.ContainerEditor
{
    class ContainerDeleteCommand : TorsaVoCommand
    {
        public ContainerDeleteCommand(long nCommandID,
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
                if (!(this.Data is ContainerEditorViewModel))
                    return;
            }

            ContainerEditorViewModel model = this.Data as ContainerEditorViewModel;

            if (model.SelectedContainerPropertiesEditorModel == null)
                return;

            // Only the type and a non-null selection are verified here. AllowToBeDeleted is not
            // rechecked.
            model.Delete();


        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is ContainerEditorViewModel))
                return false;

            ContainerEditorViewModel model = this.Data as ContainerEditorViewModel;

            if (model.SelectedContainerPropertiesEditorModel == null)
                return false;

            // Deletion is gated by the view model's AllowToBeDeleted rather than IsDirty, unlike
            // the create and apply commands. An unedited selection can therefore still be deleted
            // if the view model permits it.
            return model.AllowToBeDeleted;
        }
    }
}
