using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace Customization.Commands.TaskGroups
{
    class TaskGroupPropertiesCreateCommand : TorsaVoCommand
    {
        public TaskGroupPropertiesCreateCommand(long nCommandID,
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

            // Execute does not recheck IsDirty.
            model.Create();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is TaskGroupPanelViewModel))
                return false;

            TaskGroupPanelViewModel model = this.Data as TaskGroupPanelViewModel;

            // TaskGroupPropertiesApplyCommand uses this same gate, so both are enabled together
            // for a given view model.
            return model.IsDirty;
        }
    }
}
