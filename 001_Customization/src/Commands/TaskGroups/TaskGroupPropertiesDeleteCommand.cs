using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands.TaskGroups
{
    class TaskGroupPropertiesDeleteCommand : TorsaVoCommand
    {
        public TaskGroupPropertiesDeleteCommand(long nCommandID,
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

            // Execute calls Delete without rechecking AllowToBeDeleted.
            model.Delete();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is TaskGroupPanelViewModel))
                return false;

            TaskGroupPanelViewModel model = this.Data as TaskGroupPanelViewModel;

            // Deletion does not depend on IsDirty, so an unedited task group can be deleted
            // whenever the view model allows it.
            return model.AllowToBeDeleted;
        }
    }
}
