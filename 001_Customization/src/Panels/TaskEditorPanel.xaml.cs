namespace Customization.Panels
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for TaskEditorPanel.xaml
    /// </summary>
    public partial class TaskEditorPanel : TallaTor.FlexPanel
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public TaskEditorPanel()
        {
            InitializeComponent();

            // These flags mark this as a suite panel shown on the tasks screen. The ID set below
            // must differ from other panels; the pages of CustomizationSheet use 3 to 8.
            CreatedByTallaTorSuite = true;
            VisibleOnTasksScreen = true;

            // Prescribe Unique panel identifier.  
            ID = TallaTor.TallaTorResource.TASKEDITORPANEL_ID;  // Task Editor Panel
        }

        /// <summary>
        /// Shows the panel
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool ret = base.ShowPanel(bShowImmediately);

            // A view model is created only after the base shows the panel, and only when
            // DataContext holds no TaskPanelViewModel. Showing the panel again therefore keeps
            // the existing one.
            if (ret)
            {
                //create viewmodel and data binding
                if (DataContext == null
                    || !(DataContext is ViewModels.TaskPanelViewModel))
                {
                    //create one viewmodel instance
                    ViewModels.TaskPanelViewModel viewModel = new ViewModels.TaskPanelViewModel();

                    //data bind
                    DataContext = viewModel;
                }
            }

            return ret;
        }

        /// <summary>
        /// Closes the panel
        /// </summary>
        public override void Close()
        {
            //clean up model's memory
            if (DataContext is ViewModels.TaskPanelViewModel)
            {
                // The view model is disposed before DataContext is cleared, so the next ShowPanel
                // creates a fresh one.
                ViewModels.TaskPanelViewModel viewModel = DataContext as ViewModels.TaskPanelViewModel;
                viewModel.Dispose();
            }

            //clean up
            this.DataContext = null;

            base.Close();
        }
    }
}
