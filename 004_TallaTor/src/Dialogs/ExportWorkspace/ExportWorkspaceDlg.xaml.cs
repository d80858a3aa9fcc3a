/*
 * Modal window that animates open from the MDI parent's system button area and animates back there
 * on closing. On Loaded it hides itself and starts an AnimatedDialog; a worker thread then waits
 * on the animation's event and dispatches Open to the UI thread. Open applies the saved bounds,
 * attaches a view model and shows the dialog modally. Until Open sets m_bOpened, a
 * window-procedure hook installed in OnSourceInitialized strips show requests from position
 * messages, so the window stays hidden during the animation. Closing stores the bounds in the
 * parent's settings, plays the reverse animation, and detaches and disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTor.AnimatedControls;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace TallaTor.Dialogs.ExportWorkspace
{
    public partial class ExportWorkspaceDlg : Window
    {
        /// <summary>
        /// Animation for the current open or close transition, replaced with a new instance each
        /// time; OpenThreadProc waits on its Event before the dialog is shown.
        /// </summary>
        AnimatedDialog m_AnimatedImportLayoutDialog = null;
        /// <summary>
        /// Stays false until Open runs; while it is false, OnWindowPosChanging turns show requests
        /// into hide requests.
        /// </summary>
        bool m_bOpened = false;

        public ExportWorkspaceDlg()
        {
            InitializeComponent();

            this.WindowState = System.Windows.WindowState.Normal;

            this.Icon = TallaTorDockingManager.MDIParent.Icon;

            // Loaded starts the opening animation; this handler is detached again in OnClosing.
            this.Loaded += ImportLayoutDlg_Loaded;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Unsubscribed here so the handler added in the constructor does not stay attached
            // after closing.
            this.Loaded -= ImportLayoutDlg_Loaded;

            // Bounds are saved before CloseDialog starts the closing animation, while the window
            // still reports its final position.
            SaveSettings();

            // The base Window.OnClosing runs inside CloseDialog, not here.
            CloseDialog(e);
        }
        
        internal void SaveSettings()
        {
            // Persisted so the next opening animates to and opens at the same place; empty
            // settings fall back to the window's own bounds in ImportLayoutDlg_Loaded and Open.
            TallaTorDockingManager.MDIParent.Settings.ExportLayoutDlgBounds = Bounds;
        }

        /// <summary>
        /// Runs for both WINDOWPOSCHANGING and WINDOWPOSCHANGED; until Open shows the dialog after
        /// the opening animation, any request carrying flag 0x0040 has it cleared and 0x0080 set
        /// instead, then the structure is written back to lParam.
        /// </summary>
        protected virtual void OnWindowPosChanging(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (m_bOpened == false && (wp.flags & Win32Functions.SWP_SHOWWINDOW) != 0u)
            {
                // XOR clears the show bit here because the condition above guarantees it is set.
                wp.flags = wp.flags ^ Win32Functions.SWP_SHOWWINDOW;
                if ((wp.flags & Win32Functions.SWP_HIDEWINDOW) == 0u)
                {
                    wp.flags |= Win32Functions.SWP_HIDEWINDOW;
                }
            }

            Marshal.StructureToPtr(wp, lParam, true);
        }
        
        void ImportLayoutDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden so the window is not seen while the animation plays toward its final bounds.
            this.Hide();

            m_AnimatedImportLayoutDialog = null;
            m_AnimatedImportLayoutDialog = new AnimatedDialog();

            MDICaptionButton systembutton = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rtSystemButtonBounds = systembutton.BoundsAtMDIFrame;

            // An empty Rect has infinite coordinates, so IsEmpty is tested first and gives (0, 0);
            // negative edges are clamped to 0. For example, a button at Left -4, Top 12 yields the
            // offset (0, 12).
            Point ptSystemButtonOffset = new Point(rtSystemButtonBounds.IsEmpty ? 0 : Math.Max(0, rtSystemButtonBounds.Left),
                                                   rtSystemButtonBounds.IsEmpty ? 0 : Math.Max(0, rtSystemButtonBounds.Top));

            Point ptScreenCord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptSystemButtonOffset);

            // The animation starts from a rectangle of the minimum document size placed at the
            // button's screen position.
            Rect rectSource = new Rect(ptScreenCord, new System.Windows.Size(SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight));
            // On first use the saved bounds are empty, so the animation targets the window's
            // current bounds.
            Rect rtTargetBounds = TallaTorDockingManager.MDIParent.Settings.ExportLayoutDlgBounds.IsEmpty ? this.Bounds : TallaTorDockingManager.MDIParent.Settings.ExportLayoutDlgBounds;
            m_AnimatedImportLayoutDialog.Animated(rectSource, rtTargetBounds);

            // A separate thread waits for the animation so the UI thread keeps running it; Open is
            // then marshalled back to the dispatcher.
            Thread thr = new Thread(OpenThreadProc);
            thr.Start();
        }
        internal void OpenThreadProc()
        {
            Thread.BeginCriticalRegion();

            // Blocks this worker thread until the animation's ManualResetEvent is set.
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimatedImportLayoutDialog.Event });
            // Window members must be used on the dispatcher thread, so Open is queued there at
            // Input priority rather than called here.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { ExportWorkspaceDlg.Open(this); }));

            Thread.EndCriticalRegion();
        }
        internal static void Open(ExportWorkspaceDlg window)
        {
            window.Open();
        }
        internal void Open()
        {
            // Same fallback as the animation target, so the dialog lands where the animation
            // ended.
            Rect rtBounds = TallaTorDockingManager.MDIParent.Settings.ExportLayoutDlgBounds.IsEmpty ? this.Bounds : TallaTorDockingManager.MDIParent.Settings.ExportLayoutDlgBounds;
            SetBounds(rtBounds);

            // A view model is created only when DataContext lacks one; an ExportWorkspaceViewModel
            // assigned by a caller is kept as is.
            if (this.DataContext == null || this.DataContext is ExportWorkspaceViewModel == false)
            {
                ExportWorkspaceViewModel viewModel = new ExportWorkspaceViewModel();
                this.DataContext = viewModel;

                // CloseEvent, raised by OK after a successful export or by Cancel, closes this
                // window.
                viewModel.CloseEvent += ViewModel_CloseEvent;
            }

            // Set before ShowDialog so the position messages it triggers are no longer rewritten
            // to hide the window.
            m_bOpened = true;
            this.ShowDialog();
        }
        protected void ViewModel_CloseEvent(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Returns IntPtr.Zero while no HwndSource exists yet for this window.
        /// </summary>
        internal IntPtr Handle
        {
            get
            {
                HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                if (hwndSource == null)
                    return IntPtr.Zero;

                return hwndSource.Handle;
            }
        }
        protected void SetBounds( RECT rectNewBounds )
        {
            IntPtr hWnd = Handle;

            WINDOWPLACEMENT wndpl = new WINDOWPLACEMENT();
            // GetWindowPlacement needs length set to the structure size before the call.
            wndpl.length = (uint)Marshal.SizeOf(wndpl);

            // The current placement is read first so its show state and other fields are kept;
            // only the normal-position rectangle is replaced.
            Win32Functions.GetWindowPlacement(hWnd, ref wndpl);

            wndpl.rcNormalPosition.nLeft = rectNewBounds.nLeft;
            wndpl.rcNormalPosition.nRight = rectNewBounds.nRight;
            wndpl.rcNormalPosition.nTop = rectNewBounds.nTop;
            wndpl.rcNormalPosition.nBottom = rectNewBounds.nBottom;

            Win32Functions.SetWindowPlacement(hWnd, ref wndpl);
        }
        protected void SetBounds(Rect rectBounds)
        {
            RECT rectNewBounds = new RECT();

            // The casts truncate toward zero, so 10.7 becomes 10 and -0.5 becomes 0.
            rectNewBounds.nLeft = (int)rectBounds.Left;
            rectNewBounds.nTop = (int)rectBounds.Top;
            rectNewBounds.nRight = (int)rectBounds.Right;
            rectNewBounds.nBottom = (int)rectBounds.Bottom;

            SetBounds(rectNewBounds);
        }

        internal virtual void CloseDialog( CancelEventArgs e )
        {
            m_AnimatedImportLayoutDialog = null;
            m_AnimatedImportLayoutDialog = new AnimatedDialog();

            MDICaptionButton systembutton = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rtSystemButtonBounds = systembutton.BoundsAtMDIFrame;

            Point ptSystemButtonOffset = new Point(rtSystemButtonBounds.IsEmpty ? 0 : Math.Max(0, rtSystemButtonBounds.Left), 
                                                   rtSystemButtonBounds.IsEmpty ? 0 : Math.Max(0, rtSystemButtonBounds.Top));

            Point ptScreenCord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptSystemButtonOffset);

            // Update this dialog window position/size info to m_AnimatedImportLayoutDialog.
            Rect rectSource = new Rect(ptScreenCord, new System.Windows.Size(SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight));
            // This is the reverse of the opening animation, running from the current bounds down
            // to the button-sized source rectangle.
            m_AnimatedImportLayoutDialog.Animated(this.Bounds, rectSource);

            // Remove event link, and release the memory occupied by view model.
            if (this.DataContext is ExportWorkspaceViewModel)
            {
                ExportWorkspaceViewModel viewModel = this.DataContext as ExportWorkspaceViewModel;

                viewModel.CloseEvent -= ViewModel_CloseEvent;
                viewModel.Dispose();
            }
            // De-link the data-context so the view model can be garbage collected.
            this.DataContext = null;

            // The base Window.OnClosing runs here, after the view model has been released.
            base.OnClosing(e);
        }

        internal Rect Bounds
        {
            get
            {
                // WindowBounds is non-public on Window, hence the NonPublic flag in the reflection
                // lookup.
                BindingFlags fieldInfoMark = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
                Type wndType = typeof(System.Windows.Window);
                PropertyInfo wndProperty = wndType.GetProperty("WindowBounds", fieldInfoMark);

                object rect = wndProperty.GetValue(this, null);

                RECT r = new RECT();
                IntPtr IRect = Marshal.AllocHGlobal(Marshal.SizeOf(r));
                // The boxed struct is copied to unmanaged memory and read back as RECT, so its
                // fields are taken as left, top, right and bottom.
                Marshal.StructureToPtr(rect, IRect, false);
                r = (RECT)Marshal.PtrToStructure(IRect, typeof(RECT));
                Marshal.FreeHGlobal(IRect);

                // Edges are turned into a position and size; for example, left 100, top 50, right
                // 500, bottom 350 gives a 400 by 300 Rect at (100, 50).
                Rect rtTmp = new Rect(r.nLeft, r.nTop, r.nRight - r.nLeft, r.nBottom - r.nTop);
                return rtTmp;
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            // The hook is added once the native window exists; before this point FromVisual has no
            // HwndSource.
            hwndSource.AddHook(WndProc);

            base.OnSourceInitialized(e);
        }
        IntPtr WndProc(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            switch (nMsg)
            {
                case Win32Functions.WM_WINDOWPOSCHANGING:
                case Win32Functions.WM_WINDOWPOSCHANGED:
                    OnWindowPosChanging(hwnd, nMsg, wParam, lParam, ref bHandled);
                    break;
            }

            // bHandled is left false, so both messages continue to default processing with the
            // rewritten flags.
            return IntPtr.Zero;
        }
    }
}
