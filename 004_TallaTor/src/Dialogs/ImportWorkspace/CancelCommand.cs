/*
 * Command that forwards execution to Cancel on an ImportWorkspaceViewModel held in Data, after the
 * base Execute runs. Data of another type makes it return without action, and CanExecute returns
 * true, so the bound control stays enabled.
 */
namespace TallaTor.Dialogs.ImportWorkspace
{
    class CancelCommand : TorsaVoCommand
    {
        public CancelCommand( long nCommandID, object data, bool bCreatedByTallaTorSuite )
            :
            base( nCommandID, data, bCreatedByTallaTorSuite )
        {

        }
        public override void Execute(object parameter)
        {
            base.Execute(parameter);

            if (Data != null && Data is ImportWorkspaceViewModel == false)
            {
                return;
            }

            ImportWorkspaceViewModel viewModel = Data as ImportWorkspaceViewModel;
            viewModel.Cancel();
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
