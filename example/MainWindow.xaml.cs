using System.Windows.Controls;
using System.Windows.Media;
using TallaTor;

namespace Example
{
    /// <summary>
    /// The main window. The base constructor starts the library (and its licence check); the menu
    /// and the ribbon come from MainWindow.xaml, the rest is made here.
    /// </summary>
    public partial class MainWindow : SyronixMDIWindow
    {
        public MainWindow()
        {
            // The command registers itself under its ID.
            new HelloCommand();

            // The toolbar, the context menu and their items take their IDs from the library's
            // counters, which the saved layout sets while InitializeComponent runs. Made before
            // that, like the items declared in MainWindow.xaml, they get the same IDs on every
            // start, so their saved layout is found again.
            FlexToolBar toolBar = new FlexToolBar { Text = "Standard" };
            // Without a tool tip text no tool tip opens, and with it the help button that shows
            // the command's help text.
            toolBar.Items.Add(new FlexToolBarButton { Text = "Hello", CommandID = HelloCommand.HelloID, ToolTipText = "Says hello." });
            toolBar.Items.Add(new FlexSeparator());
            toolBar.Items.Add(new FlexToolBarComboBox { Items = { new FlexListItem("One"), new FlexListItem("Two") } });
            toolBar.Items.Add(new FlexToolBarSlider());
            toolBar.Items.Add(new FlexToolBarTextBox());
            toolBar.Items.Add(WithSubMenu(new FlexToolBarSplitButton { Text = "Split", CommandID = HelloCommand.HelloID }));
            toolBar.Items.Add(WithSubMenu(new FlexToolBarDropDownButton { Text = "Drop-down" }));
            toolBar.Items.Add(new FlexLabel { Text = "Label" });
            ContextMenuDropDown contextMenu = new ContextMenuDropDown { Text = "Document" };
            contextMenu.Items.Add(new FlexMenuItem { Text = "Hello", CommandID = HelloCommand.HelloID });

            InitializeComponent();

            // The window has loaded its settings now, which the calls below read. Each Show call
            // only registers the object; the window lays it out when it is first shown.
            toolBar.ShowToolBar();

            FlexPanel panel = new FlexPanel { Title = "Output", Content = new TextBox(), Dock = FLEX_DOCKING_ALIGN.LEFT };
            panel.ShowPanel();

            // The window opens a FlexContextMenu only for the element hit by the right click, so
            // the menu sits on the page itself, which a background makes hit-testable.
            Grid page = new Grid { Background = Brushes.White };
            page.ContextMenu = new FlexContextMenu { DropDownMenu = contextMenu };
            FlexDocument document = new FlexDocument { Title = "Document 1", Content = page };
            document.ShowDocument();

            // The surface slider reads the settings when it is set and when it is initialized,
            // so it is built here and not in MainWindow.xaml. Each part takes its children when
            // it is added to its parent.
            TaskGroup taskGroup = new TaskGroup { Text = "Tasks" };
            taskGroup.Children.Add(new TaskButton { Text = "Hello", CommandID = HelloCommand.HelloID });
            taskGroup.Children.Add(new TaskButton { Text = "Hello again", CommandID = HelloCommand.HelloID });
            SurfaceSliderTasksPanel tasksPanel = new SurfaceSliderTasksPanel();
            tasksPanel.Children.Add(taskGroup);
            SurfaceSlider surfaceSlider = new SurfaceSlider();
            surfaceSlider.Children.Add(tasksPanel);
            MainSurfaceSlider = surfaceSlider;
        }

        /// <summary>
        /// Gives a drop-down or split button a sub-menu with one item. The button takes over the
        /// items of a FlexSubMenu child when it is initialized, as for one declared in XAML.
        /// </summary>
        private static BaseDropDownButton WithSubMenu(BaseDropDownButton button)
        {
            FlexSubMenu subMenu = new FlexSubMenu();
            subMenu.Children.Add(new FlexMenuItem { Text = "Hello", CommandID = HelloCommand.HelloID });
            button.Children.Add(subMenu);
            return button;
        }
    }
}
