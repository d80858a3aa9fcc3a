namespace Customization.Panels
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for CommandsPanel.xaml
    /// </summary>
    public partial class CommandsPanel : TallaTor.FlexPanel
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public CommandsPanel()
        {
            InitializeComponent();

            // These flags mark this as a suite panel shown on the tasks screen. The ID set below
            // must differ from other panels; CompositeCommandsPanel uses 5.
            CreatedByTallaTorSuite = true;
            VisibleOnTasksScreen = true;

            // Prescribe Unique panel identifier.  
            ID = TallaTor.TallaTorResource.COMMANDSPANEL_ID;  // Command Panel
        }

        /// <summary>
        /// Shows the panel
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool ret = base.ShowPanel(bShowImmediately);

            // A view model is created only after the base shows the panel, and only when
            // DataContext holds no CommandPanelViewModel. Showing the panel again therefore keeps
            // the existing one.
            if (ret)
            {
                //create viewmodel and data binding
                if (DataContext == null
                    || !(DataContext is ViewModels.CommandPanelViewModel))
                {
                    //create one viewmodel instance
                    ViewModels.CommandPanelViewModel viewModel = new ViewModels.CommandPanelViewModel();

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
            if (DataContext is ViewModels.CommandPanelViewModel)
            {
                // The view model is disposed before DataContext is cleared, so the next ShowPanel
                // creates a fresh one.
                ViewModels.CommandPanelViewModel viewModel = DataContext as ViewModels.CommandPanelViewModel;
                viewModel.Dispose();
            }

            //clean up
            this.DataContext = null;

            base.Close();
        }
    }
}
