/*
 * Command that runs the export through ExportWorkspaceViewModel.Ok and enables itself only while
 * that view model is ready. Data of another type makes Execute do nothing and CanExecute return
 * false.
 */
namespace TallaTor.Dialogs.ExportWorkspace
{
    class OkCommand : TorsaVoCommand
    {
        public OkCommand( long nCommandID, object data, bool bCreatedByTallaTorSuite )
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
            viewModel.Ok();
        }
        public override bool CanExecute(object parameter)
        {
            if (Data != null && Data is ExportWorkspaceViewModel == false)
            {
                return false;
            }

            ExportWorkspaceViewModel viewModel = Data as ExportWorkspaceViewModel;
            // Reflects IsReady, so the OK control enables once either file path holds a
            // non-whitespace character; WPF re-queries this on RequerySuggested, to which the base
            // class routes CanExecuteChanged.
            return viewModel.IsReady;
        }
    }
}
