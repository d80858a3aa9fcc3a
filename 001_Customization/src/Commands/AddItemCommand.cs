/*
 * Command bound to a CompositeCommandPanelViewModel that adds the panel's selected tool item
 * through AddSelectedToolItem. CanExecute enables it only when Data is that view model and a tool
 * item is selected. Execute repeats the type and selection checks, returning without acting when
 * Data is another type or nothing is selected.
 */
using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class AddItemCommand : TorsaVoCommand
    {
        public AddItemCommand(long nCommandID,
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

            // A null selection means there is nothing to add, which matches the CanExecute rule.
            if (model.SelectedToolItem == null)
                return;
         
            model.AddSelectedToolItem();
        }

        public override bool CanExecute(object parameter)
        {
            if (this.Data == null)
                return false;

            if (!(this.Data is CompositeCommandPanelViewModel))
                return false;

            CompositeCommandPanelViewModel model = this.Data as CompositeCommandPanelViewModel;

            if (model.SelectedToolItem == null)
                return false;

            return true;
        }
    }
}
