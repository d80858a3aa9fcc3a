namespace Customization.Panels
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for GeneralPanel.xaml
    /// </summary>
    public partial class GeneralPanel : TallaTor.FlexPanel
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public GeneralPanel()
        {
            InitializeComponent();

            // These flags mark this as a suite panel shown on the tasks screen. The ID set below
            // must differ from other panels; the pages of CustomizationSheet use 3 to 8.
            CreatedByTallaTorSuite = true;
            VisibleOnTasksScreen = true;

            // Prescribe Unique panel identifier.  
            ID = TallaTor.TallaTorResource.GENERALPANEL_ID;  // General Panel
        }

        /// <summary>
        /// Shows the panel
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool ret = base.ShowPanel(bShowImmediately);

            // A view model is created only after the base shows the panel, and only when
            // DataContext holds no GeneralPanelViewModel. Showing the panel again therefore keeps
            // the existing one.
            if (ret)
            {
                //create viewmodel and data binding
                if (DataContext == null
                    || !(DataContext is ViewModels.GeneralPanelViewModel))
                {
                    //create one viewmodel instance
                    ViewModels.GeneralPanelViewModel viewModel = new ViewModels.GeneralPanelViewModel();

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
            if (DataContext is ViewModels.GeneralPanelViewModel)
            {
                // The view model is disposed before DataContext is cleared, so the next ShowPanel
                // creates a fresh one.
                ViewModels.GeneralPanelViewModel viewModel = DataContext as ViewModels.GeneralPanelViewModel;
                viewModel.Dispose();
            }

            //clean up
            this.DataContext = null;

            base.Close();
        }
    }
}
