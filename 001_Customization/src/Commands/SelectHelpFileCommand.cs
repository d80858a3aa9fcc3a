using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace Customization.Commands
{
    class SelectHelpFileCommand : TorsaVoCommand
    {
        public SelectHelpFileCommand(long nCommandID,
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
                // Any view model of type BaseCommandViewModel or a subclass is accepted.
                if (!(this.Data is BaseCommandViewModel))
                    return;
            }

            BaseCommandViewModel model = this.Data as BaseCommandViewModel;

            if (model.SelectedCommandModel == null)
                return;
         

            if (!Directory.Exists(FlexUISettings.DefaultHelpFilesPath))
            {
                if (Directory.CreateDirectory(FlexUISettings.DefaultHelpFilesPath) == null)
                    return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.AddExtension = true;
            openFileDialog.Filter = "Help Files|*.txt;*.rtf|All Files|*.*";
            openFileDialog.DefaultExt = "txt";
            openFileDialog.InitialDirectory = FlexUISettings.DefaultHelpFilesPath;

			// Value is true only when the user confirmed a file, so cancelling leaves HelpFile
			// untouched.
			if (openFileDialog.ShowDialog().Value)
			{
                string destFile = Path.Combine(FlexUISettings.DefaultHelpFilesPath, openFileDialog.SafeFileName);

                // An existing file of that name is not replaced. For example, choosing notes.txt
                // when notes.txt is already in the folder keeps the folder's copy and only sets
                // HelpFile to notes.txt.
                if (!File.Exists(destFile))
                {
                    File.Copy(openFileDialog.FileName, destFile, true);
                }

                // The stored value is the file name only, not the path it was picked from.
                model.SelectedCommandModel.HelpFile = openFileDialog.SafeFileName;
            }
        }

        public override bool CanExecute(object parameter)
        {
            BaseCommandViewModel model = this.Data as BaseCommandViewModel;

            if (model == null)
                return false;

            if (model.SelectedCommandModel == null)
                return false;
          
            return true;
        }
    }
}
