using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using Customization.Models.Editor;

namespace Customization.Commands.ContainerEditor
{
    class PropertiesSelectImageCommand : TorsaVoCommand
    {
        public PropertiesSelectImageCommand(long nCommandID,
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

            // Only ButtonContainerPropertiesEditorModel carries an IconFileName, so other editor
            // model types end the command.
            if (!(model.SelectedContainerPropertiesEditorModel is ButtonContainerPropertiesEditorModel))
                return;

            if (!Directory.Exists(FlexUISettings.DefaultImagesPath))
            {
                if (Directory.CreateDirectory(FlexUISettings.DefaultImagesPath) == null)
                    return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.AddExtension = true;
            openFileDialog.Filter = "Image Files|*.png;*.jpg;*.ico;*.bmp|All Files|*.*";
            // With AddExtension on, a name typed without an extension gets .ico appended by the
            // dialog.
            openFileDialog.DefaultExt = "ico";
            openFileDialog.InitialDirectory = FlexUISettings.DefaultImagesPath;

			// Value is true only for a confirmed selection, so cancelling leaves the icon
			// unchanged.
			if (openFileDialog.ShowDialog().Value)
			{
                // For example, choosing logo.png from another folder targets logo.png directly
                // inside DefaultImagesPath.
                string destFile = System.IO.Path.Combine(FlexUISettings.DefaultImagesPath, openFileDialog.SafeFileName);

                // If logo.png already exists there, the folder's copy is kept and not overwritten,
                // yet IconFileName is still set to logo.png.
                if (!File.Exists(destFile))
                {
                    File.Copy(openFileDialog.FileName, destFile, true);      
                }

                ButtonContainerPropertiesEditorModel model2 = model.SelectedContainerPropertiesEditorModel as ButtonContainerPropertiesEditorModel;

                model2.IconFileName = openFileDialog.SafeFileName;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // A null or non-ContainerEditorViewModel Data both become null here and disable the
            // command.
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
