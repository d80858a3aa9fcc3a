/*
 * Command that, when executed with an ExportWorkspaceViewModel as its Data, asks that view model
 * to cancel, which raises its close event. Data of any other type makes Execute return after the
 * base call, and CanExecute is unconditionally true.
 */
namespace TallaTor.Dialogs.ExportWorkspace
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

            if (Data != null && Data is ExportWorkspaceViewModel == false)
            {
                return;
            }

            ExportWorkspaceViewModel viewModel = Data as ExportWorkspaceViewModel;
            viewModel.Cancel();
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
