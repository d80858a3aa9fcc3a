using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands.ContainerEditor
{
    class PropertiesApplyCommand : TorsaVoCommand
    {
        public PropertiesApplyCommand(long nCommandID,
                                         object data,
                               bool bCreatedByTallaTorSuite)
             : base(nCommandID, data,  bCreatedByTallaTorSuite)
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

            // Apply is invoked on the view model itself, not on
            // SelectedContainerPropertiesEditorModel. The selection check only guards that one is
            // present.
            model.Apply();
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

            // ContainerCreateCommand also requires this flag and a selection, so both are enabled
            // together for the same view model.
            return model.IsDirty;
        }
    }
}
