using System;
using System.Linq;
using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Customization.Commands
{
    class RemoveItemCommand : TorsaVoCommand
    {
        public RemoveItemCommand(long nCommandID,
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

            if (model.SelectedCommandModel == null)
                return;

            // Execute only checks that the children sequence exists, and leaves the emptiness test
            // to CanExecute.
            if (model.SelectedCompositeChildren == null)
                return;
          

            model.RemoveSelectedToolItem();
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

            if (model.SelectedCompositeChildren == null)
                return false;
            
            // Count() is the LINQ extension applied to the sequence. A count of 0, meaning no
            // children selected, disables the command, since there is nothing to remove.
            if (model.SelectedCompositeChildren.Count() <= 0)
                return false;

            return true;
        }
    }
}
