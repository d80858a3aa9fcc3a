using TallaTor;
using System.Windows;
using Customization.ViewModels;
using Customization.Models;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class ApplyChangedCompositeCommandInfoCommand : TorsaVoCommand
    {
        public ApplyChangedCompositeCommandInfoCommand(long nCommandID,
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

            // Only the type and a non-null selection are verified here. IsDirty is consulted
            // solely by CanExecute.
            model.SelectedCommandModel.Apply();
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

            // A command with no unsaved changes leaves the apply action disabled, even while it is
            // selected.
            return model.SelectedCommandModel.IsDirty;
        }
    }
}
