using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands.ContainerEditor
{
    class TaskButtonPropertiesApplyCommand : TorsaVoCommand
    {
        public TaskButtonPropertiesApplyCommand(long nCommandID,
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
                if (!(this.Data is TaskPanelViewModel))
                    return;
            }

            TaskPanelViewModel model = this.Data as TaskPanelViewModel;

            // The whole task panel is applied with no selection check. The dirty gate exists only
            // in CanExecute, so Execute does not repeat it.
            model.Apply();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is TaskPanelViewModel))
                return false;

            TaskPanelViewModel model = this.Data as TaskPanelViewModel;

            return model.IsDirty;
        }
    }
}
