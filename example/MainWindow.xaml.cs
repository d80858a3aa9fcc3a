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

            // Each container and item made here and in MainWindow.xaml has a fixed ID in the
            // user-defined band (1001 to 10,000,000), each a different one, so its saved layout is
            // found again on every start and the Customization pages list its items. The automatic
            // IDs the library would draw lie above that band (tool items from 1000000001, which no
            // page lists). A separator keeps -1, under which a toolbar saves every separator, and
            // the combo box's list entries need none.
            FlexToolBar toolBar = new FlexToolBar { ID = 4000, Text = "Standard" };
            // Without a tool tip text no tool tip opens, and with it the help button that shows
            // the command's help text.
            toolBar.Items.Add(new FlexToolBarButton { ID = 4001, Text = "Hello", CommandID = HelloCommand.HelloID, ToolTipText = "Says hello." });
            toolBar.Items.Add(new FlexSeparator());
            toolBar.Items.Add(new FlexToolBarComboBox { ID = 4002, Items = { new FlexListItem("One"), new FlexListItem("Two") } });
            toolBar.Items.Add(new FlexToolBarSlider { ID = 4003 });
            toolBar.Items.Add(new FlexToolBarTextBox { ID = 4004 });
            toolBar.Items.Add(WithSubMenu(new FlexToolBarSplitButton { ID = 4005, Text = "Split", CommandID = HelloCommand.HelloID }, 4006));
            toolBar.Items.Add(WithSubMenu(new FlexToolBarDropDownButton { ID = 4007, Text = "Drop-down" }, 4008));
            toolBar.Items.Add(new FlexLabel { ID = 4009, Text = "Label" });
            ContextMenuDropDown contextMenu = new ContextMenuDropDown { ID = 5000, Text = "Document" };
            contextMenu.Items.Add(new FlexMenuItem { ID = 5001, Text = "Hello", CommandID = HelloCommand.HelloID });

            InitializeComponent();

            // The window has loaded its settings now, which the calls below read. Each Show call
            // only registers the object; the window lays it out when it is first shown.
            FlexPanel panel = new FlexPanel { ID = 6000, Title = "Output", Content = new TextBox(), Dock = FLEX_DOCKING_ALIGN.LEFT };
            panel.ShowPanel();
            // A second panel and, below, two more documents, so that a panel can be docked onto
            // the other as a tab, two documents can be tabbed and the third dropped onto a tab.
            FlexPanel notesPanel = new FlexPanel { ID = 6001, Title = "Notes", Content = new TextBox(), Dock = FLEX_DOCKING_ALIGN.RIGHT };
            notesPanel.ShowPanel();

            // The window opens a FlexContextMenu only for the element hit by the right click, so
            // the menu sits on the page itself, which a background makes hit-testable.
            Grid page = new Grid { Background = Brushes.White };
            page.ContextMenu = new FlexContextMenu { DropDownMenu = contextMenu };
            FlexDocument document = new FlexDocument { ID = 7000, Title = "Document 1", Content = page };
            document.ShowDocument();
            FlexDocument secondDocument = new FlexDocument { ID = 7001, Title = "Document 2", Content = new Grid { Background = Brushes.White } };
            secondDocument.ShowDocument();
            FlexDocument thirdDocument = new FlexDocument { ID = 7002, Title = "Document 3", Content = new Grid { Background = Brushes.White } };
            thirdDocument.ShowDocument();
            // The toolbar is shown after the panels and documents, as the window restores them, so
            // a toolbar saved inside a panel or a document finds it and comes back there.
            toolBar.ShowToolBar();

            // The surface slider reads the settings when it is set and when it is initialized,
            // so it is built here and not in MainWindow.xaml. A part made in code is initialized
            // when its first child is added, so each part is built between BeginInit and EndInit,
            // as the XAML parser does: its Initialized handler then sees its children. The task
            // group takes its buttons into Items, the tasks panel its group into TaskGroups, and
            // the slider loads its settings with its tasks panel in place. A task button shows its
            // first child and the group's title is its header's, so each is given a text block.
            // The header is added before the group's ID is set, because a customized header
            // (which draws the group's Text) takes its place when the ID is set.
            SurfaceSlider surfaceSlider = new SurfaceSlider();
            surfaceSlider.BeginInit();
            SurfaceSliderTasksPanel tasksPanel = new SurfaceSliderTasksPanel();
            tasksPanel.BeginInit();
            surfaceSlider.Children.Add(tasksPanel);
            TaskGroup taskGroup = new TaskGroup();
            taskGroup.BeginInit();
            AddWithText(taskGroup, new TaskGroupHeader(), "Tasks");
            taskGroup.ID = 8000;
            taskGroup.Text = "Tasks";
            tasksPanel.Children.Add(taskGroup);
            AddWithText(taskGroup, new TaskButton { ID = 8001, Text = "Hello", CommandID = HelloCommand.HelloID }, "Hello");
            AddWithText(taskGroup, new TaskButton { ID = 8002, Text = "Hello again", CommandID = HelloCommand.HelloID }, "Hello again");
            taskGroup.EndInit();
            tasksPanel.EndInit();
            surfaceSlider.EndInit();
            MainSurfaceSlider = surfaceSlider;
        }

        /// <summary>
        /// Gives a drop-down or split button a sub-menu with one item, which takes the given ID.
        /// The sub-menu takes its children into Items, and the button takes over the items of its
        /// FlexSubMenu child, when each is initialized, so both are built between BeginInit and
        /// EndInit, as the XAML parser does.
        /// </summary>
        private static BaseDropDownButton WithSubMenu(BaseDropDownButton button, long nItemID)
        {
            FlexSubMenu subMenu = new FlexSubMenu();
            button.BeginInit();
            subMenu.BeginInit();
            button.Children.Add(subMenu);
            subMenu.Children.Add(new FlexMenuItem { ID = nItemID, Text = "Hello", CommandID = HelloCommand.HelloID });
            subMenu.EndInit();
            button.EndInit();
            return button;
        }

        /// <summary>
        /// Adds a part to the given parent with a text block that shows the given text, between
        /// BeginInit and EndInit, as the XAML parser does.
        /// </summary>
        private static void AddWithText(Panel parent, Panel part, string strText)
        {
            part.BeginInit();
            parent.Children.Add(part);
            part.Children.Add(new TextBlock { Text = strText, TextWrapping = System.Windows.TextWrapping.Wrap });
            part.EndInit();
        }
    }
}
