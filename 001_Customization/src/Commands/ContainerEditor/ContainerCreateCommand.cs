using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace Customization.Commands.ContainerEditor
{
    class ContainerCreateCommand : TorsaVoCommand
    {
        public ContainerCreateCommand(long nCommandID,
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
                if (!(this.Data is ContainerEditorViewModel))
                    return;
            }

            ContainerEditorViewModel model = this.Data as ContainerEditorViewModel;

            if (model.SelectedContainerPropertiesEditorModel == null)
                return;
         
            // Execute checks only the type and the selection. The IsDirty condition from
            // CanExecute is not repeated before Create runs.
            model.Create();

            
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

            // This is the same view-model-level IsDirty flag that enables PropertiesApplyCommand,
            // not a flag on the selected editor model.
            return model.IsDirty;
        }
    }
}
