/*
 * View model for the export workspace dialog. It holds the layout and customization settings paths
 * chosen through save-file pickers, exposes four commands that call back into it, and raises
 * CloseEvent when the export succeeds or the user cancels. The constructor reads each command's ID
 * from a XAML resource dictionary and passes itself as the command's Data. Changing either path
 * also raises a change notification for IsReady, which OkCommand.CanExecute reads. The owning
 * dialog subscribes to CloseEvent and calls Dispose when closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;
using Microsoft.Win32;

namespace TallaTor.Dialogs.ExportWorkspace
{
    internal class ExportWorkspaceViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string m_csLayoutFile = null;
        private string m_csCustomizationSettingsFile = null;
        /// <summary>
        /// Shared by both pickers: it starts at the application settings path and moves to the
        /// folder of the last file chosen in either one.
        /// </summary>
        private string m_csInitialDirectory = FlexUISettings.AppSettingPath;

        private TorsaVoCommand m_SelectLayoutFileCommand = null;
        private TorsaVoCommand m_SelectCustomizationSettingsFileCommand = null;
        private TorsaVoCommand m_OkCommand = null;
        private TorsaVoCommand m_CancelCommand = null;

        public ExportWorkspaceViewModel()
        {
            ResourceDictionary rdFILECommandIDsDefinition = new ResourceDictionary();
            // Each key read below must exist in this dictionary and hold a 64-bit integer, or the
            // unboxing cast throws.
            rdFILECommandIDsDefinition.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);
            long nCommandID;

            nCommandID = (long)rdFILECommandIDsDefinition["EXPORTWORKSPACE_SELECT_LAYOUTFILE_COMMAND_ID"];
            // Passing true marks the command as built by the suite, so TorsaVoCommand accepts IDs
            // inside the reserved range.
            m_SelectLayoutFileCommand = new SelectLayoutFileCommand(nCommandID, this, true);

            nCommandID = (long)rdFILECommandIDsDefinition["EXPORTWORKSPACE_SELECT_CUSTOMIZATIONFILE_COMMAND_ID"];
            m_SelectCustomizationSettingsFileCommand = new SelectCustomizationSettingsFileCommand(nCommandID, this, true);

            nCommandID = (long)rdFILECommandIDsDefinition["EXPORTWORKSPACE_OK_COMMAND_ID"];
            m_OkCommand = new OkCommand(nCommandID, this, true);

            nCommandID = (long)rdFILECommandIDsDefinition["EXPORTWORKSPACE_CANCEL_COMMAND_ID"];
            m_CancelCommand = new CancelCommand(nCommandID, this, true);
        }

        public virtual void Dispose()
        {
            // Only suppresses finalization; nothing else is released here.
            GC.SuppressFinalize(this);
        }

        public bool IsReady
        {
            get
            {
                // True when at least one path has a non-whitespace character; for example,
                // LayoutFile "  " with CustomizationSettingsFile null gives false, while any
                // chosen file name gives true.
                return (LayoutFile != null && string.IsNullOrEmpty(LayoutFile) == false && string.IsNullOrWhiteSpace(LayoutFile) == false) ||
                       (CustomizationSettingsFile != null && string.IsNullOrEmpty(CustomizationSettingsFile) == false && string.IsNullOrWhiteSpace(CustomizationSettingsFile) == false);
            }
        }

        public string LayoutFile
        {
            get
            {
                return m_csLayoutFile;
            }
            set
            {
                // Assigning the same value returns early, so no notification fires.
                if (m_csLayoutFile == value)
                    return;

                m_csLayoutFile = value;
                OnPropertyChanged("LayoutFile");
                // IsReady depends on this path, so bindings to IsReady are refreshed too.
                OnPropertyChanged("IsReady");
            }
        }
        public string CustomizationSettingsFile
        {
            get
            {
                return m_csCustomizationSettingsFile;
            }
            set
            {
                if (m_csCustomizationSettingsFile == value)
                    return;

                m_csCustomizationSettingsFile = value;
                OnPropertyChanged("CustomizationSettingsFile");
                OnPropertyChanged("IsReady");
            }
        }
        public bool IsCustomizationable
        {
            get
            {
                return TorsaVoToolItemManager.Customizationable;
            }
        }

        public TorsaVoCommand SelectLayoutFileCommand
        {
            get
            {
                return m_SelectLayoutFileCommand;
            }
        }
        public TorsaVoCommand SelectCustomizationSettingsFileCommand
        {
            get
            {
                return m_SelectCustomizationSettingsFileCommand;
            }
        }

        public TorsaVoCommand OkCommand
        {
            get
            {
                return m_OkCommand;
            }
        }
        public TorsaVoCommand CancelCommand
        {
            get
            {
                return m_CancelCommand;
            }
        }

        internal void SelectLayoutFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Title = "Select a Layout File";
            saveFileDialog.InitialDirectory = m_csInitialDirectory;
            saveFileDialog.Filter = "Layout File (*.xml)|*.xml";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = false;

            // The starting folder is created if it is missing, before the picker opens on it.
            DirectoryInfo dir = new DirectoryInfo(m_csInitialDirectory);
            if (!dir.Exists)
            {
                dir.Create();
            }

            Nullable<bool> result = saveFileDialog.ShowDialog();
            // ShowDialog returns false or null when the user dismisses the picker, and the path is
            // then left unchanged.
            if (result.HasValue && result == true)
            {
                // Remembered so the next picker, of either kind, opens in this folder.
                m_csInitialDirectory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                LayoutFile = saveFileDialog.FileName;
            }
        }

        internal void SelectCustomizationSettingsFile()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Title = "Select a Customization Settings File";
            saveFileDialog.InitialDirectory = m_csInitialDirectory;
            saveFileDialog.Filter = "Customization Settings File (*.cus)|*.cus";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = false;

            DirectoryInfo dir = new DirectoryInfo(m_csInitialDirectory);
            if (!dir.Exists)
            {
                dir.Create();
            }

            Nullable<bool> result = saveFileDialog.ShowDialog();
            if (result.HasValue && result == true)
            {
                m_csInitialDirectory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                CustomizationSettingsFile = saveFileDialog.FileName;
            }
        }

        internal void Ok()
        {
            // Either path may be null when only one was chosen; both are passed through as they
            // are.
            Boolean bResult = TallaTorDockingManager.MDIParent.ExportWorkspace(LayoutFile, CustomizationSettingsFile);

            // On a false result the dialog stays open so the user can adjust the paths.
            if ( !bResult )
            {
                return;
            }

            // CloseEvent is raised only after a successful export, and the dialog closes in
            // response.
            if (CloseEvent != null)
            {
                EventArgs args = new EventArgs();
                CloseEvent(this, args);
            }
        }
        internal void Cancel()
        {
            // Closes without exporting; no path state is touched.
            if (CloseEvent != null)
            {
                EventArgs args = new EventArgs();
                CloseEvent(this, args);
            }
        }

        /// <summary>
        /// Subscribed by ExportWorkspaceDlg.Open when it creates this view model.
        /// </summary>
        public event CloseEventHandler CloseEvent;
    }
}
