using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands.TaskGroups
{
    class TaskGroupPropertiesApplyCommand : TorsaVoCommand
    {
        public TaskGroupPropertiesApplyCommand(long nCommandID,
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
                if (!(this.Data is TaskGroupPanelViewModel))
                    return;
            }

            TaskGroupPanelViewModel model = this.Data as TaskGroupPanelViewModel;

            // No selection is checked, and IsDirty is consulted only by CanExecute, not before
            // this call.
            model.Apply();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is TaskGroupPanelViewModel))
                return false;

            TaskGroupPanelViewModel model = this.Data as TaskGroupPanelViewModel;

            return model.IsDirty;
        }
    }
}
