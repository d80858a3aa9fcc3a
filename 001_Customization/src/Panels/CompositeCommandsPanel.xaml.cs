namespace Customization.Panels
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for CompositeCommandsPanel.xaml
    /// </summary>
    public partial class CompositeCommandsPanel : TallaTor.FlexPanel
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public CompositeCommandsPanel()
        {
            InitializeComponent();

            // These flags mark this as a suite panel shown on the tasks screen. The ID of 5 set
            // below must not clash with other panels, such as CommandsPanel with 4.
            CreatedByTallaTorSuite = true;
            VisibleOnTasksScreen = true;

            // Prescribe Unique panel identifier.  
            ID = TallaTor.TallaTorResource.COMPOSITECOMMANDSPANEL_ID;  // Composite Command Panel

            compositeChildren.SelectedIndexChanged += CompositeChildren_SelectedIndexChanged;
        }

        /// <summary>
        /// The children list selects one row at a time. The view model removes the rows held in
        /// SelectedCompositeChildren, so that collection is kept equal to the selected row.
        /// </summary>
        protected void CompositeChildren_SelectedIndexChanged(object sender, TallaTor.SelectedIndexChangedEventArgs e)
        {
            ViewModels.CompositeCommandPanelViewModel viewModel = DataContext as ViewModels.CompositeCommandPanelViewModel;
            if (viewModel == null || viewModel.SelectedCompositeChildren == null)
                return;

            viewModel.SelectedCompositeChildren.Clear();
            if (compositeChildren.SelectedItem != null)
                viewModel.SelectedCompositeChildren.Add(compositeChildren.SelectedItem);
        }

        /// <summary>
        /// Shows the panel
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool ret = base.ShowPanel(bShowImmediately);

            // The view model is built only when the base showed the panel and DataContext is not
            // already a CompositeCommandPanelViewModel, so repeated shows reuse it.
            if (ret)
            {
                //create viewmodel and data binding
                if (DataContext == null
                    || !(DataContext is ViewModels.CompositeCommandPanelViewModel))
                {
                    //create one viewmodel instance
                    ViewModels.CompositeCommandPanelViewModel viewModel = new ViewModels.CompositeCommandPanelViewModel();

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
            if (DataContext is ViewModels.CompositeCommandPanelViewModel)
            {
                // Disposing it and then clearing DataContext makes the next ShowPanel build a new
                // view model.
                ViewModels.CompositeCommandPanelViewModel viewModel = DataContext as ViewModels.CompositeCommandPanelViewModel;
                viewModel.Dispose();
            }

            //clean up
            this.DataContext = null;

            base.Close();
        }
    }
}
