using TallaTor;
using System.Windows;
using Customization.ViewModels;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace Customization.Commands
{
    class SelectImageCommand : TorsaVoCommand
    {
        public SelectImageCommand(long nCommandID,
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
                if (!(this.Data is BaseCommandViewModel))
                    return;
            }

            BaseCommandViewModel model = this.Data as BaseCommandViewModel;

            if (model.SelectedCommandModel == null)
                return;
            

            if (!Directory.Exists(FlexUISettings.DefaultImagesPath))
            {
                if (Directory.CreateDirectory(FlexUISettings.DefaultImagesPath) == null)
                    return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.AddExtension = true;
            openFileDialog.Filter = "Image Files|*.png;*.jpg;*.ico;*.bmp|All Files|*.*";
            // With AddExtension set, a typed name lacking an extension receives .ico.
            openFileDialog.DefaultExt = "ico";
            openFileDialog.InitialDirectory = FlexUISettings.DefaultImagesPath;

			// Only a confirmed selection proceeds, so a cancelled dialog changes nothing.
			if (openFileDialog.ShowDialog().Value)
			{
                string destFile = Path.Combine(FlexUISettings.DefaultImagesPath, openFileDialog.SafeFileName);

                // A same-named file already in the images folder is kept. For example, picking
                // save.ico from elsewhere when save.ico exists copies nothing but still sets
                // IconFileName to save.ico.
                if(!File.Exists(destFile))
                {                
                    File.Copy(openFileDialog.FileName, destFile, true);
                }

                model.SelectedCommandModel.IconFileName = openFileDialog.SafeFileName;
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Null or mismatched Data both yield null here and disable the command.
            BaseCommandViewModel model = this.Data as BaseCommandViewModel;

            if (model == null)
                return false;

            if (model.SelectedCommandModel == null)
                return false;

            return true;
        }
    }
}
