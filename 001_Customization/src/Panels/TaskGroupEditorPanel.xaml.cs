/*
 * Panel shown on the tasks screen. ShowPanel attaches a TaskGroupPanelViewModel unless the data
 * context already is one, and Close disposes that view model and clears the context before the
 * base close.
 */
using System.Windows;
using System.Windows.Controls;
using TallaTor;
using Customization.ViewModels;

namespace Customization.Panels
{
    /// <summary>
    /// Interaction logic for TaskGroupEditorPanel.xaml
    /// </summary>
    public partial class TaskGroupEditorPanel : FlexPanel
    {
        public TaskGroupEditorPanel()
        {
            InitializeComponent();

            this.CreatedByTallaTorSuite = true;

            this.VisibleOnTasksScreen = true;

            this.ID = TallaTorResource.TASKGROUPEDITORPANEL_ID;
        }

        public override bool ShowPanel(bool bShowImmediately)
        {
            bool bResult = base.ShowPanel(bShowImmediately);

            if(bResult)
            {
                // An existing view model is kept across repeated shows; only a missing or foreign
                // data context is replaced.
                if (this.DataContext == null || !(this.DataContext is TaskGroupPanelViewModel))
                {
                    TaskGroupPanelViewModel vm = new TaskGroupPanelViewModel();

                    this.DataContext = vm;
                }

           }

            return bResult;
        }

        public override void Close()
        {
            if (this.DataContext is TaskGroupPanelViewModel)
            {
                TaskGroupPanelViewModel vm = this.DataContext as TaskGroupPanelViewModel;

                vm.Dispose();
            }

            // Clearing the context after disposal makes the next ShowPanel create a fresh view
            // model.
            this.DataContext = null;

            base.Close();
        }
    }
}
