/*
 * Command whose execution opens the layout save-file picker through the ExportWorkspaceViewModel
 * held in Data, which stores the chosen path. Data of another type makes Execute return after the
 * base call, and CanExecute is unconditionally true.
 */
namespace TallaTor.Dialogs.ExportWorkspace
{
    class SelectLayoutFileCommand : TorsaVoCommand
    {
        public SelectLayoutFileCommand( long nCommandID, object data, bool bCreatedByTallaTorSuite )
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
            viewModel.SelectLayoutFile();
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
