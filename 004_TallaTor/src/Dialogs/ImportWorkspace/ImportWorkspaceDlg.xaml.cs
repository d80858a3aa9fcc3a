/*
 * Runs a modal dialog where the user picks a layout file and/or a customization settings file,
 * then hands both paths to TallaTorDockingManager.MDIParent.ImportWorkspace. On Loaded, the real
 * window is hidden and an AnimatedDialog grows a rectangle from the MDI system button to the
 * target bounds. A worker thread waits on the animation's Event, then queues Open back onto the
 * dispatcher. Open restores the bounds, attaches an ImportWorkspaceViewModel, sets m_bOpened and
 * calls ShowDialog; until that flag is set, the WndProc hook turns every show request into a hide.
 * The view model's commands call back into it, and its CloseEvent closes the window. OnClosing
 * saves the bounds, plays the reverse animation and disposes the view model.
 */
using System;


using System.ComponentModel;

using System.Linq;




using System.Windows;

using System.Windows.Controls;







using System.Threading;

using TallaTor.AnimatedControls;

using System.Windows.Threading;

using System.Runtime.InteropServices;

using System.Reflection;

using System.Windows.Interop;

using System.IO;


namespace TallaTor.Dialogs.ImportWorkspace
{
    /// <summary>
    /// ImportWorkspaceDlg.xaml 的互動邏輯
    /// </summary>
    public partial class ImportWorkspaceDlg : Window
    {
        /// <summary>
        /// Standard SetWindowPos flag bits, tested and rewritten inside WINDOWPOS.flags by
        /// OnWindowPosChanging.
        /// </summary>
        private const uint SWP_SHOWWINDOW = 0x0040;
        private const uint SWP_HIDEWINDOW = 0x0080;
        /// <summary>
        /// Animation for the opening effect; CloseDialog replaces it with a fresh instance for the
        /// closing effect, and OpenThreadProc waits on its Event.
        /// </summary>
        private AnimatedDialog m_AnimatedImportLayoutDialog;
        /// <summary>
        /// Stays false until Open runs, and OnWindowPosChanging suppresses showing the window while
        /// it is false; it is never reset, so a window is animated open only once.
        /// </summary>
        private bool m_bOpened = false;

        public ImportWorkspaceDlg()
        {
            InitializeComponent();
            this.WindowState = System.Windows.WindowState.Normal;
            this.Icon = TallaTorDockingManager.MDIParent.Icon;
            // Subscribed here and removed again in OnClosing, so the animation start is tied to
            // the window's first load.
            this.Loaded += new System.Windows.RoutedEventHandler(ImportLayoutDlg_Loaded);
        }
        /// <summary>
        /// The order matters: the bounds are saved while the window still has its final size and
        /// position, and CloseDialog then runs the closing animation and calls base.OnClosing
        /// itself, so the base call is not repeated here.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal when
            // they have the same target and method.
            this.Loaded -= new System.Windows.RoutedEventHandler(ImportLayoutDlg_Loaded);
            SaveSettings();
            CloseDialog(e);

        }
        internal void SaveSettings()
        {
            // The value comes from the reflection-based Bounds property and is read back as the
            // animation's end rectangle and the restored bounds the next time the dialog opens.
            TallaTorDockingManager.MDIParent.Settings.ImportLayoutDlgBounds = this.Bounds;
        }

        /// <summary>
        /// Until Open shows the dialog after the opening animation, every position change that asks
        /// to show the window is rewritten into a hide request, so the real window stays hidden
        /// while AnimatedDialog draws the opening effect.
        /// The edited struct is copied back into lParam so Windows sees the new flags.
        /// </summary>
        protected virtual void OnWindowPosChanging(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            // lParam points to the native WINDOWPOS that Windows is about to apply, so it is
            // copied into a managed struct before its flags are edited.
            WINDOWPOS windowPOS = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (m_bOpened == false && (windowPOS.flags & SWP_SHOWWINDOW) == SWP_SHOWWINDOW)
            {
                // Subtracting is the same as clearing the bit here, because the if has just
                // checked that it is set; for example, flags 0x0043 become 0x0003 and then 0x0083
                // once the hide bit is added.
                windowPOS.flags -= SWP_SHOWWINDOW;
                if ((windowPOS.flags & SWP_HIDEWINDOW) != SWP_HIDEWINDOW)
                {
                    windowPOS.flags |= SWP_HIDEWINDOW;
                }
            }
            // This runs for every message routed here, including after m_bOpened is true, when the
            // struct is written back unchanged.
            Marshal.StructureToPtr(windowPOS, lParam, true);

        }

        /// <summary>
        /// Runs once the window is first shown: it hides the window at once, starts the opening
        /// animation and hands the wait for its end to a worker thread.
        /// </summary>
        private void ImportLayoutDlg_Loaded(object sender, RoutedEventArgs e)
        {
            this.Hide();
            m_AnimatedImportLayoutDialog = new AnimatedDialog();

            MDICaptionButton systemMenuBtn = TallaTorDockingManager.MDIParent.SystemButton;
            Rect systemMenuRect = systemMenuBtn.BoundsAtMDIFrame;
            // An empty button rectangle gives (0,0), and negative coordinates are clamped to 0;
            // for example, Left -4 and Top 10 give the point (0,10).
            Point systemMenu = new Point(systemMenuRect.IsEmpty ? 0 : Math.Max(0, systemMenuRect.Left),
                                       systemMenuRect.IsEmpty ? 0 : Math.Max(0, systemMenuRect.Top));
            // The point is relative to the MDI frame and must be in screen coordinates to match
            // the screen-based window bounds.
            Point scrSystemMenu = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, systemMenu);

            // The animation starts as a minimum-document-sized rectangle anchored at the system
            // button.
            Rect beginRect = new Rect(scrSystemMenu, new Size(SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight));
            // Saved bounds win over the current ones, which are used only while nothing has been
            // saved yet; Open makes the same choice, so the real window appears where the
            // animation ends.
            Rect finalRect = TallaTorDockingManager.MDIParent.Settings.ImportLayoutDlgBounds.IsEmpty ? this.Bounds :
                                                                                          TallaTorDockingManager.MDIParent.Settings.ImportLayoutDlgBounds;
            m_AnimatedImportLayoutDialog.Animated(beginRect, finalRect);
            // The wait runs on its own thread so the UI thread stays free while the animation
            // runs.
            System.Threading.Thread thread = new System.Threading.Thread(OpenThreadProc);
            thread.Start();
        }
        /// <summary>
        /// Blocks until the animation's Event is signalled, then queues Open on the window's
        /// dispatcher, because ShowDialog and the other window calls must run on the UI thread.
        /// </summary>
        internal void OpenThreadProc()
        {
            System.Threading.Thread.BeginCriticalRegion();
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimatedImportLayoutDialog.Event });
            // Input priority lets the queued Open run after pending higher-priority dispatcher
            // work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => ImportWorkspaceDlg.Open(this)));
            System.Threading.Thread.EndCriticalRegion();
        }
        internal static void Open(ImportWorkspaceDlg window)
        {
            window.Open();
        }
        /// <summary>
        /// SetBounds needs a valid HWND, which exists by now because Loaded came after
        /// OnSourceInitialized.
        /// </summary>
        internal void Open()
        {
            Rect rect = TallaTorDockingManager.MDIParent.Settings.ImportLayoutDlgBounds.IsEmpty ? this.Bounds :
                                                                          TallaTorDockingManager.MDIParent.Settings.ImportLayoutDlgBounds;
            SetBounds(rect);

            // A view model is created only when DataContext does not already hold an
            // ImportWorkspaceViewModel, so an existing one is kept along with its CloseEvent
            // subscription.
            if (this.DataContext == null || this.DataContext as ImportWorkspaceViewModel == null)
            {
                ImportWorkspaceViewModel dialogViewModel = new ImportWorkspaceViewModel();
                this.DataContext = dialogViewModel;
                dialogViewModel.CloseEvent += new CloseEventHandler(ViewModel_CloseEvent);
            }

            // The flag must be set before ShowDialog, or the hook would rewrite the show request
            // of ShowDialog itself into a hide.
            m_bOpened = true;
            // Blocks until the window closes.
            this.ShowDialog();
            return;
        }
        /// <summary>
        /// Raised by the view model after a successful import or on cancel; Close leads to
        /// OnClosing and so to CloseDialog.
        /// </summary>
        protected void ViewModel_CloseEvent(object sender, EventArgs e)
        {
            this.Close();
            return;
        }
        /// <summary>
        /// Returns IntPtr.Zero until the window has an HwndSource, that is, before
        /// OnSourceInitialized.
        /// </summary>
        internal IntPtr Handle
        {
            get
            {
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source == null) return IntPtr.Zero;
                return source.Handle;
            }
        }
        /// <summary>
        /// Only rcNormalPosition is replaced; show state and other placement fields are read first
        /// and written back as they were. The length field must be set before GetWindowPlacement
        /// fills the struct.
        /// </summary>
        protected void SetBounds(RECT rectNewBounds)
        {
            IntPtr handle = this.Handle;
            WINDOWPLACEMENT windowPlacement = new WINDOWPLACEMENT();
            windowPlacement.length = (UInt32)Marshal.SizeOf(windowPlacement);
            Win32Functions.GetWindowPlacement(handle, ref windowPlacement);
            windowPlacement.rcNormalPosition.nLeft = rectNewBounds.nLeft;
            windowPlacement.rcNormalPosition.nRight = rectNewBounds.nRight;
            windowPlacement.rcNormalPosition.nTop = rectNewBounds.nTop;
            windowPlacement.rcNormalPosition.nBottom = rectNewBounds.nBottom;
            Win32Functions.SetWindowPlacement(handle, ref windowPlacement);
        }
        /// <summary>
        /// Casting to int truncates toward zero; for example, Rect(10.7, 20.2, 300, 200) becomes
        /// left 10, top 20, right 310, bottom 220.
        /// </summary>
        protected void SetBounds(Rect rectBounds)
        {
            RECT rectBounds2 = new RECT();

            rectBounds2.nLeft = (int)rectBounds.Left;
            rectBounds2.nTop = (int)rectBounds.Top;
            rectBounds2.nRight = (int)rectBounds.Right;
            rectBounds2.nBottom = (int)rectBounds.Bottom;
            SetBounds(rectBounds2);

        }
        /// <summary>
        /// Mirrors the opening path: the same start point at the system button is computed, and the
        /// animation runs from the current bounds back to it. Nothing here waits for it to finish.
        /// The view model is unhooked and disposed, DataContext is cleared, and base.OnClosing is
        /// called last.
        /// </summary>
        internal virtual void CloseDialog(System.ComponentModel.CancelEventArgs e)
        {
            // The opening animation object is replaced, so Event then refers to the closing
            // animation.
            m_AnimatedImportLayoutDialog = null;
            m_AnimatedImportLayoutDialog = new AnimatedDialog();

            MDICaptionButton systemMenuBtn = TallaTorDockingManager.MDIParent.SystemButton;
            Rect systemMenuRect = systemMenuBtn.BoundsAtMDIFrame;
            Point systemMenu = new Point(systemMenuRect.IsEmpty ? 0 : Math.Max(0, systemMenuRect.Left),
                                       systemMenuRect.IsEmpty ? 0 : Math.Max(0, systemMenuRect.Top));
            Point scrSystemMenu = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, systemMenu);

            Rect beginRect = new Rect(scrSystemMenu, new Size(SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight));

            m_AnimatedImportLayoutDialog.Animated(this.Bounds, beginRect);

            // The handler is removed before Dispose so a late CloseEvent cannot call Close on a
            // window that is already closing.
            if (this.DataContext as ImportWorkspaceViewModel != null)
            {
                ImportWorkspaceViewModel dlgViewMode = this.DataContext as ImportWorkspaceViewModel;
                dlgViewMode.CloseEvent -= new CloseEventHandler(ViewModel_CloseEvent);
                dlgViewMode.Dispose();
            }
            this.DataContext = null;
            base.OnClosing(e);
        }

        /// <summary>
        /// Reads the non-public WindowBounds property of Window by reflection. The boxed value is
        /// marshalled into unmanaged memory and read back as RECT, which relies on both having the
        /// same layout. It then becomes a Rect whose width and height are differences; for example,
        /// RECT(100,50,500,350) gives Rect(100,50,400,300). The code depends on that internal
        /// member existing on Window.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                BindingFlags mFlag = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                Type type = typeof(System.Windows.Window);
                PropertyInfo boundsPro = type.GetProperty("WindowBounds", mFlag);
                Object boundsObj = boundsPro.GetValue(this, null);
                RECT boundsStr = new RECT();
                IntPtr boundsPtr = Marshal.AllocHGlobal(Marshal.SizeOf(boundsStr));
                // StructureToPtr copies the boxed struct's fields into the buffer, so
                // PtrToStructure can read the same bytes as a RECT.
                Marshal.StructureToPtr(boundsObj, boundsPtr, false);
                boundsStr = (RECT)Marshal.PtrToStructure(boundsPtr, typeof(RECT));
                Marshal.FreeHGlobal(boundsPtr);
                Rect bounds = new Rect(boundsStr.nLeft,
                             boundsStr.nTop,
                             boundsStr.nRight - boundsStr.nLeft,
                             boundsStr.nBottom - boundsStr.nTop);
                return bounds;
            }
        }

        /// <summary>
        /// The HWND exists from this point on, so the hook is added here, early enough to see the
        /// first show request before the window appears.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(new HwndSourceHook(this.WndProc));
            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Both position messages go to the same handler. The return value is IntPtr.Zero and
        /// bHandled stays false, so WPF still does its own processing of the message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            switch (nMsg)
            {
                // The empty case falls through, so WM_WINDOWPOSCHANGING gets the same treatment as
                // WM_WINDOWPOSCHANGED.
                case Win32Functions.WM_WINDOWPOSCHANGING:

                case Win32Functions.WM_WINDOWPOSCHANGED:
                    OnWindowPosChanging(hwnd, nMsg, wParam, lParam, ref bHandled);
                    break;
            }

            return IntPtr.Zero;

        }
    }


    /// <summary>
    /// Holds the two chosen paths and the four commands bound by the dialog; each command gets this
    /// instance as its Data. It raises CloseEvent to ask the dialog to close.
    /// </summary>
    class ImportWorkspaceViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event CloseEventHandler CloseEvent;
        private TorsaVoCommand m_SelectLayoutFileCommand;
        private TorsaVoCommand m_SelectCustomizationSettingsFileCommand;
        private TorsaVoCommand m_OkCommand;
        private TorsaVoCommand m_CancelCommand;
        private string m_csLayoutFile;
        private string m_csCustomizationSettingsFile;
        /// <summary>
        /// Shared by both file pickers; it starts at the application settings path and then follows
        /// the folder of the last file picked in either picker.
        /// </summary>
        private string m_csInitialDirectory = FlexUISettings.AppSettingPath;
        /// <summary>
        /// Command IDs come from a packed resource dictionary. The indexer gives null for a missing
        /// key, and unboxing that null into Int64 then throws.
        /// </summary>
        public ImportWorkspaceViewModel()
        {
            ResourceDictionary globalResource = new ResourceDictionary();
            globalResource.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);
            Int64 id = (Int64)globalResource["IMPORTWORKSPACE_SELECT_LAYOUTFILE_COMMAND_ID"];
            m_SelectLayoutFileCommand = new SelectLayoutFileCommand(id, this, true);
            id = (Int64)globalResource["IMPORTWORKSPACE_SELECT_CUSTOMIZATIONFILE_COMMAND_ID"];
            m_SelectCustomizationSettingsFileCommand = new SelectCustomizationSettingsFileCommand(id, this, true);
            id = (Int64)globalResource["IMPORTWORKSPACE_OK_COMMAND_ID"];
            m_OkCommand = new OkCommand(id, this, true);
            id = (Int64)globalResource["IMPORTWORKSPACE_CANCEL_COMMAND_ID"];
            m_CancelCommand = new CancelCommand(id, this, true);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Only suppresses finalization; the view model holds no resources of its own to release.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// True when at least one path holds more than whitespace; for example, LayoutFile "  " and
        /// CustomizationSettingsFile null give false. IsNullOrWhiteSpace alone already covers the
        /// null and empty tests. OkCommand.CanExecute depends on it.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return (this.LayoutFile != null && !string.IsNullOrEmpty(this.LayoutFile) && !string.IsNullOrWhiteSpace(this.LayoutFile)) ||
                       (this.CustomizationSettingsFile != null && !string.IsNullOrEmpty(this.CustomizationSettingsFile) && !string.IsNullOrWhiteSpace(this.CustomizationSettingsFile))
                       ;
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
                // Setting the same value raises no notifications. A change also raises IsReady,
                // whose value is derived from this path.
                if (m_csLayoutFile == value)
                    return;
                m_csLayoutFile = value;
                OnPropertyChanged("LayoutFile");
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
        /// <summary>
        /// Reads a static flag and raises no change notification.
        /// </summary>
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
        /// <summary>
        /// Opens a picker limited to *.xml files in the current initial directory. On OK, the
        /// chosen file's folder becomes the start folder for the next picker and the path goes to
        /// LayoutFile. Cancel leaves both unchanged.
        /// </summary>
        internal void SelectLayoutFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Select a Layout File";

            dlg.InitialDirectory = m_csInitialDirectory;
            dlg.Filter = "Layout File (*.xml)|*.xml"; // Filter files by extension
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = false;

            // DirectoryInfo.Create also creates missing parent folders, so the picker always has
            // an existing folder to open in.
            DirectoryInfo di = new DirectoryInfo(m_csInitialDirectory);
            if (!di.Exists)
            {
                di.Create();
            }
            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true && result.HasValue)
            {
                m_csInitialDirectory = Path.GetDirectoryName(dlg.FileName);
                LayoutFile = dlg.FileName;
            }
        }
        /// <summary>
        /// Same flow as SelectLayoutFile, but limited to *.cus files and storing into
        /// CustomizationSettingsFile; both pickers share m_csInitialDirectory.
        /// </summary>
        internal void SelectCustomizationSettingsFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Select a Customization Settings File";
            dlg.InitialDirectory = m_csInitialDirectory;
            dlg.Filter = "Customization Settings File (*.cus)|*.cus"; // Filter files by extension
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = false;

            DirectoryInfo di = new DirectoryInfo(m_csInitialDirectory);
            if (!di.Exists)
            {
                di.Create();
            }

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results 
            if (result == true && result.HasValue)
            {
                m_csInitialDirectory = Path.GetDirectoryName(dlg.FileName);
                CustomizationSettingsFile = dlg.FileName;
            }
        }
        /// <summary>
        /// Either path may be null or empty here. When ImportWorkspace returns false, the method
        /// returns without raising CloseEvent, so the dialog stays open.
        /// </summary>
        internal void Ok()
        {
            if (!TallaTorDockingManager.MDIParent.ImportWorkspace(this.LayoutFile, this.CustomizationSettingsFile))
                return;
            if (this.CloseEvent != null)
            {
                EventArgs e = new EventArgs();
                this.CloseEvent(this, e);
            }
        }
        /// <summary>
        /// Closes without importing; the chosen paths are dropped along with the view model when
        /// CloseDialog disposes it.
        /// </summary>
        internal void Cancel()
        {
            if (this.CloseEvent != null)
            {
                EventArgs e = new EventArgs();
                this.CloseEvent(this, e);
            }
        }
    }

    /// <summary>
    /// Forwards Execute to the view model stored in Data, after the base Execute has run. It
    /// returns early only when Data holds some other type.
    /// </summary>
    class SelectLayoutFileCommand : TorsaVoCommand
    {
        public SelectLayoutFileCommand(Int64 nCommandID, Object data, bool bCreatedByTallaTorSuite)
            : base(nCommandID, data, bCreatedByTallaTorSuite)
        {
        }
        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            if (this.Data != null && this.Data as ImportWorkspaceViewModel == null)
                return;
            ImportWorkspaceViewModel viewModel = this.Data as ImportWorkspaceViewModel;
            viewModel.SelectLayoutFile();
        }
        /// <summary>
        /// Always enabled.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

    }
    /// <summary>
    /// Same forwarding pattern as SelectLayoutFileCommand, for the customization settings file
    /// picker.
    /// </summary>
    class SelectCustomizationSettingsFileCommand : TorsaVoCommand
    {
        public SelectCustomizationSettingsFileCommand(Int64 nCommandID, Object data, bool bCreatedByTallaTorSuite)
            : base(nCommandID, data, bCreatedByTallaTorSuite)
        {
        }
        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            if (this.Data != null && this.Data as ImportWorkspaceViewModel == null)
                return;
            ImportWorkspaceViewModel viewModel = this.Data as ImportWorkspaceViewModel;
            viewModel.SelectCustomizationSettingsFile();
        }
        public override bool CanExecute(object parameter)
        {
            return true;
        }
    }

    class OkCommand : TorsaVoCommand
    {
        public OkCommand(Int64 nCommandID, Object data, bool bCreatedByTallaTorSuite)
            : base(nCommandID, data, bCreatedByTallaTorSuite)
        {
        }
        public override void Execute(object parameter)
        {
            base.Execute(parameter);
            if (this.Data != null && this.Data as ImportWorkspaceViewModel == null)
                return;
            ImportWorkspaceViewModel viewModel = this.Data as ImportWorkspaceViewModel;
            viewModel.Ok();
        }
        /// <summary>
        /// Enabled only when Data is this view model and IsReady is true, so OK stays disabled
        /// until a non-blank path exists.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (this.Data != null && this.Data as ImportWorkspaceViewModel == null)
                return false;
            ImportWorkspaceViewModel viewModel = this.Data as ImportWorkspaceViewModel;
            if (!viewModel.IsReady)
                return false;
            return true;
        }
    }
}
