using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using Customization.Models.Editor;

namespace Customization.Commands.ContainerEditor
{
    class PropertiesSelectHelpFileCommand : TorsaVoCommand
    {
        public PropertiesSelectHelpFileCommand(long nCommandID,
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
                if (!(this.Data is ContainerEditorViewModel))
                    return;
            }

            ContainerEditorViewModel model = this.Data as ContainerEditorViewModel;

            if (model.SelectedContainerPropertiesEditorModel == null)
                return;

            // Only ButtonContainerPropertiesEditorModel has a HelpFile, so any other editor model
            // type ends the command here.
            if (!(model.SelectedContainerPropertiesEditorModel is ButtonContainerPropertiesEditorModel))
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

			// ShowDialog returns a nullable bool whose Value is true only when a file was
			// confirmed, so a cancelled dialog changes nothing.
			if (openFileDialog.ShowDialog().Value)
			{
                // SafeFileName is the chosen name without its folder. For example, picking
                // guide.rtf from anywhere targets guide.rtf inside DefaultHelpFilesPath.
                string destFile = System.IO.Path.Combine(FlexUISettings.DefaultHelpFilesPath, openFileDialog.SafeFileName);

                // An existing file of that name is kept, so a different file sharing the name is
                // not copied, while HelpFile still names the folder's copy.
                if (!File.Exists(destFile))
                {
                    File.Copy(openFileDialog.FileName, destFile, true);
                }

                ButtonContainerPropertiesEditorModel model2 = model.SelectedContainerPropertiesEditorModel as ButtonContainerPropertiesEditorModel;

                model2.HelpFile = openFileDialog.SafeFileName;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Using as turns both a null Data and a mismatched Data into the single null check
            // below.
            ContainerEditorViewModel model = this.Data as ContainerEditorViewModel;

            if (model == null)
                return false;

            if (model.SelectedContainerPropertiesEditorModel == null)
                return false;

            if (!(model.SelectedContainerPropertiesEditorModel is ButtonContainerPropertiesEditorModel))
                return false;

            return true;
        }
    }
}
