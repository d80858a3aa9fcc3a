namespace Customization.Panels
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ToolContainerPanel.xaml
    /// </summary>
    public partial class ToolContainerPanel : TallaTor.FlexPanel
    {
        /// <summary>
        /// C'tor
        /// </summary>
        public ToolContainerPanel()
        {
            InitializeComponent();

            // These flags mark this as a suite panel shown on the tasks screen. The ID set below
            // must differ from other panels; the pages of CustomizationSheet use 3 to 8.
            CreatedByTallaTorSuite = true;
            VisibleOnTasksScreen = true;

            // Prescribe Unique panel identifier.  
            ID = TallaTor.TallaTorResource.TOOLCONTAINERPANEL_ID;  // Tool Container Panel
        }

        /// <summary>
        /// Shows the panel
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            bool ret = base.ShowPanel(bShowImmediately);

            // A view model is created only after the base shows the panel, and only when
            // DataContext holds no ContainerEditorViewModel. Showing the panel again therefore keeps
            // the existing one.
            if (ret)
            {
                //create viewmodel and data binding
                if (DataContext == null
                    || !(DataContext is ViewModels.ContainerEditorViewModel))
                {
                    //create one viewmodel instance
                    ViewModels.ContainerEditorViewModel viewModel = new ViewModels.ContainerEditorViewModel();

                    viewModel.PropertyChanged += ViewModel_PropertyChanged;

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
            if (DataContext is ViewModels.ContainerEditorViewModel)
            {
                // The view model is disposed before DataContext is cleared, so the next ShowPanel
                // creates a fresh one.
                ViewModels.ContainerEditorViewModel viewModel = DataContext as ViewModels.ContainerEditorViewModel;
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                viewModel.Dispose();
            }

            //clean up
            this.DataContext = null;

            base.Close();
        }

        /// <summary>
        /// The container being edited is shown in the previewer. Setting it in CustomizationManager
        /// first puts back the one shown before (and shows a toolbar just created from the
        /// new-toolbar placeholder).
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedContainerPropertiesEditorModel")
                return;

            Models.Editor.ContainerPropertiesEditorModel model = ((ViewModels.ContainerEditorViewModel)sender).SelectedContainerPropertiesEditorModel;
            UIElement container = (model == null) ? null : model.SelectedContainer;
            // A tool item selected during customization is edited with its container left in the
            // previewer.
            if (container is TallaTor.FlexBaseToolItem || container == CustomizationManager.SelectedToolContainerInsideContainerPreviewer)
                return;

            CustomizationManager.SetSelectedToolContainerInsideContainerPreviewer(container);
            if (container is TallaTor.FlexToolBar)
                ((TallaTor.FlexToolBar)container).ShowInContainerPreviewer(containerPreviewer);
            else if (container is TallaTor.ContextMenuDropDown)
                ((TallaTor.ContextMenuDropDown)container).ShowInContainerPreviewer(containerPreviewer);
            else if (container is TallaTor.FlexMenu)
                ((TallaTor.FlexMenu)container).ShowInContainerPreviewer(containerPreviewer);
            else if (container is TallaTor.FlexRibbonMenu)
                ((TallaTor.FlexRibbonMenu)container).ShowInContainerPreviewer(containerPreviewer);
        }
    }
}
