/*
 * Hosts a borderless WPF main window whose content is a SyronixMDIFrame, and passes docking,
 * panels, documents and toolbars on to TallaTorDockingManager. Startup runs in this order: the
 * constructor, then OnInitialized (settings, theme, customization assembly, system menu), then
 * OnSourceInitialized (DPI matrices, screen metrics, Win32 hook), then Loaded. Loaded calls
 * DoFirstLayoutInit, which hides the window, animates on a worker thread and shows and lays out
 * content back on the dispatcher. WndProc takes over the non-client messages, so this class sizes,
 * hit-tests and paints its own frame. A shadowed WindowState keeps maximized and normal as
 * explicit bounds while the base window stays Normal unless minimized. FlexUISettings is loaded at
 * init, written on close, save and export, and swapped wholesale by a workspace import through
 * ReLayoutAll.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Data;
using TallaTor.Dialogs.ImportWorkspace;
using System.Reflection;
using System.Management;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using TallaTor.Dialogs.ExportWorkspace;

namespace TallaTor
{
	/// <summary>
	/// Main application window that draws its own caption and frame and keeps the workspace layout
	/// in FlexUISettings. It is hidden from the toolbox and designer lists.
	/// </summary>
	[Microsoft.Windows.Design.ToolboxBrowsableAttribute(false)]
	[ToolboxItem(false)]
	public class SyronixMDIWindow : Window
	{
		/// <summary>
		/// Only creates objects and hooks events here. Settings, theme and frame content wait for
		/// OnInitialized, and screen metrics wait for OnSourceInitialized, so nothing in this
		/// constructor may depend on them.
		/// </summary>
		public SyronixMDIWindow()
		{
			// No system caption or border; the frame is sized in OnNcCalcSize and painted through
			// DrawFormUtil instead. ShowActivated stays false until InitialLayoutContent sets it,
			// so the early hidden shows do not take activation.
			this.WindowStyle = WindowStyle.None;
			this.ShowActivated = false;
			this.ShowInTaskbar = true;
			this.Topmost = false;
			// This goes through the shadowed WindowState setter. FirstLayoutDone is still false,
			// so the call only records Maximized as m_nPendingWindowState, which DoFirstLayoutInit
			// and DoFirstShow use when no saved window settings exist.
			this.WindowState = WindowState.Maximized;

			this.Background = new SolidColorBrush(Colors.LightSkyBlue);
			Uri icon = TallaTorUtil.GetDefaultIcon();
			this.Icon = BitmapFrame.Create(icon);

			// Runs each time the dispatcher queue goes idle, giving the tool item manager a
			// regular chance to refresh item states.
			this.Dispatcher.Hooks.DispatcherInactive += OnIdle;

			WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // StateChanged here is the event this class declares with new, not
            // Window.StateChanged. It fires from the shadowed WindowState setter, so caption
            // buttons are refreshed whenever that setter applies a state.
            SizeChanged += SyronixMDIWindows_SizeChanged;
            LocationChanged += SyronixMDIWindow_LocationChanged;
			StateChanged += SyronixMDIWindow_StateChanged;
			Loaded += SyronixMDIWindow_Loaded;

            // Registers this window as the docking manager's MDIParent before anything below asks
            // for it. Code elsewhere in this class reaches the window through
            // TallaTorDockingManager.MDIParent.
            TallaTorDockingManager.SetMdiParent(this);

			// The items the host builds before InitializeComponent, and those its XAML declares,
			// are measured with the theme's fonts when they are initialized, and the tool items'
			// font defaults are read from the theme when the first one is made; both happen before
			// OnInitialized loads the saved theme. Until then the default theme is used, as the
			// designer does when it has none of its own.
			if (ResourcesManager.CurrentTheme == null)
			{
				ResourcesManager.LoadThemes();
				ResourcesManager.CurrentTheme = ResourcesManager.DefaultTheme;
			}

			// The frame is built now, but OnInitialized assigns it as Content. Accessors that
			// check MDIFrame for null still see a frame before then.
			m_MDIFrame = new SyronixMDIFrame();

			// Paired with LicenseManager.CleanUp in OnClosed.
			LicenseManager.Initialize();

            TallaTorDockingManager.Initialize();
		}

		/// <summary>
		/// Called from ReLayoutAll before the imported settings are assigned. It clears
		/// FirstLayoutDone so the later DoFirstLayoutInit runs again, and drops the main menus and
		/// toolbars whose layout the import will replace. -1 in m_nHitResult means no hit-test
		/// result.
		/// </summary>
		internal virtual void Reinitialize()
		{
			m_bMDIClosing = false;
			m_bFirstLayoutDone = false;
			if (ResourcesManager.ImportToolBarsLayout == true)
			{
				RemoveAllToolBars();
			}
            if (ResourcesManager.ImportRibbonMenusLayout == true)
            {
                MainRibbonMenu = null;
            }
			if (ResourcesManager.ImportMenusLayout == true)
			{
				MainMenu = null;
			}
            m_nHitResult = -1;
		}

		/// <summary>
		/// Dispatcher idle hook registered in the constructor; it only forwards to the tool item
		/// manager.
		/// </summary>
		protected void OnIdle(object sender, EventArgs e)
		{
            TorsaVoToolItemManager.OnIdle(sender, e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Tears down what the constructor set up: the size handler, the cached non-client
			// drawing buffers and the license manager.
			SizeChanged -= SyronixMDIWindows_SizeChanged;
			DrawFormUtil.DestroyAllNcBufferGraphics();
			LicenseManager.CleanUp();
			base.OnClosed(e);
		}

		/// <summary>
		/// The WindowState setter switches to SingleBorderWindow when minimizing or leaving the
		/// minimized state. On the next activation the style is put back to None at ApplicationIdle
		/// priority, so it is reset after the pending restore work rather than during it.
		/// </summary>
		protected override void OnActivated (EventArgs e)
		{
			base.OnActivated(e);
			m_bActiveApp = true;
			if (WindowStyle != WindowStyle.None)
			{
				this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new DispatcherOperationCallback(unused => { WindowStyle = WindowStyle.None; return null; }), null);
			}
			// While closing, the caption and frame are left unpainted, because the frame's objects
			// are being torn down.
			if (!this.MDIClosing)
			{
				MDIFrame.InvalidateCaptionArea();
				UpdateNcArea();
			}
		}
		
		/// <summary>
		/// Repaints caption and frame in the inactive look; the active flag is read by
		/// DrawFormUtil.DrawFrame.
		/// </summary>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
			m_bActiveApp = false;
			if (!this.MDIClosing)
			{
				MDIFrame.InvalidateCaptionArea();
				UpdateNcArea();
			}
		}

		/// <summary>
		/// MDIClosing is raised before any teardown so the non-client handlers, RecalculateLayout
		/// and the hover tooltip stop drawing while objects disappear. The close is never cancelled
		/// here.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			MDIClosing = true;
			this.CloseWindow(e);
		}
		
		/// <summary>
		/// Tears down the workspace in a fixed order: auxiliary panels, tab-page panels, other
		/// panels, tab-page documents, other documents, then toolbars. Then it saves settings and
		/// raises Closing. An object survives when its layout is persistent, or when its settings
		/// list two or more historical pages; only non-persistent ones with fewer pages are closed
		/// or destroyed.
		/// </summary>
		internal virtual void CloseWindow( CancelEventArgs e)
		{
			CloseSearchPanel();
			CloseHelpPanel();
			CloseCustomizationPanel();
			if (m_ImportLayoutDlg != null)
			{
				m_ImportLayoutDlg = null;
			}
			if (m_ExportLayoutDlg != null)
			{
				m_ExportLayoutDlg = null;
			}
			int nCount = TallaTorDockingManager.GetPanelsCount();
			int nIndex = 0;
			nIndex = nCount - 1;
			// Walks from the last index down, so earlier indices stay valid if closing a panel
			// removes it from the manager's list. Tab pages go first, before the containers that
			// hold them.
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel pPanel = TallaTorDockingManager.GetPanel(nIndex);
				if (pPanel != null && pPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
				{
					pPanel.ReleaseAllThreads();
					if (ResourcesManager.IsObjectLayoutPersistent(pPanel.ID) == false)
					{
						// A panel with no settings counts as having no history, so a
						// non-persistent one without settings is closed.
						if (pPanel.PanelSettings == null || pPanel.PanelSettings.HistoricalPagesID.Length < 2)
						{
							pPanel.Close();
						}
					}
				}
			}

			// The count is read again, because the previous pass may have closed panels.
			nCount = TallaTorDockingManager.GetPanelsCount();
			nIndex = 0;
			nIndex = nCount - 1;
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel pPanel = TallaTorDockingManager.GetPanel(nIndex);
				if (pPanel != null && pPanel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
				{
					pPanel.ReleaseAllThreads();
					if (ResourcesManager.IsObjectLayoutPersistent(pPanel.ID) == false)
					{
						if (pPanel.PanelSettings == null || pPanel.PanelSettings.HistoricalPagesID.Length < 2)
						{
							pPanel.Close();
						}
					}
				}
			}
			
			// Documents get the same two passes as panels, tab pages first. Documents are
			// destroyed rather than closed.
			nCount = TallaTorDockingManager.GetDocumentsCount();
			nIndex = 0;
			nIndex = nCount - 1;
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument pDoc = TallaTorDockingManager.GetDocument(nIndex);
				if (pDoc != null && pDoc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					pDoc.ReleaseAllThreads();
					if (ResourcesManager.IsObjectLayoutPersistent(pDoc.ID) == false)
					{
						if (pDoc.DocumentSettings == null || pDoc.DocumentSettings.HistoricalPagesID.Length < 2)
						{
							pDoc.Destroy();
						}
					}
				}
			}
			
			
			nCount = TallaTorDockingManager.GetDocumentsCount();
			nIndex = 0;
			nIndex = nCount - 1;
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument pDoc = TallaTorDockingManager.GetDocument(nIndex);
				if (pDoc != null && pDoc.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					pDoc.ReleaseAllThreads();
					if (ResourcesManager.IsObjectLayoutPersistent(pDoc.ID) == false)
					{
						if (pDoc.DocumentSettings == null || pDoc.DocumentSettings.HistoricalPagesID.Length < 2)
						{
							pDoc.Destroy();
						}
					}
				}
			}
			
			// Toolbars are judged only on persistence; a non-persistent toolbar is destroyed
			// whatever its settings hold.
			List<FlexToolBar> lsToolBars = new List<FlexToolBar>();
			TallaTorDockingManager.GetAllToolBars(ref lsToolBars);
			nCount = lsToolBars.Count;
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexToolBar toolbar = lsToolBars[nIndex];
				if (ResourcesManager.IsObjectLayoutPersistent(toolbar.ID) == false)
				{
					toolbar.Destroy();
				}
			}
			// Saves after the closing passes, so the stored layout holds only the objects still
			// alive. SaveSettings does nothing if the first layout never ran.
			SaveLayoutMenuItem_ClickEvent(null, null);
			// Raises the Window Closing event for subscribers, with the same arguments received by
			// OnClosing.
			base.OnClosing(e);
		}

		/// <summary>
		/// m_bAppLoaded is set first because UpdateTitle, called from the Title setter, does
		/// nothing until it is true. The assignment copies the base Window title into this class's
		/// Title, whose setter then writes the composite caption text.
		/// </summary>
		private void SyronixMDIWindow_Loaded(object sender, RoutedEventArgs e)
		{
			m_bAppLoaded = true;
			this.Title = base.Title;
			this.SetDefaultFocus();
			if (this.StatusBar == null)
			{
				this.StatusBar = new StatusBar();
			}
			// Runs the one-time hidden-then-animated first show; it returns at once if the first
			// layout is already done.
			DoFirstLayoutInit();
		}
		
		internal void SyronixMDIWindow_StateChanged(object sender, EventArgs e)
		{
			RefreshCaptionButtons();
		}
		
		/// <summary>
		/// During a drag, DragMove moves the window and OnMouseLeftButtonUp records the final
		/// bounds. Outside a drag, RestoreBounds follows the window only while it is Normal and
		/// after the first layout, so maximized positions never become the restore rectangle.
		/// </summary>
		internal void SyronixMDIWindow_LocationChanged(object sender, EventArgs e)
		{
			if (DuringMovingWindow == true)
			{
				return;
			}
			if (this.Settings != null && this.FirstLayoutDone == true && this.WindowState == WindowState.Normal)
			{
				this.Settings.MDIWindowSettings.RestoreBounds = this.Bounds;
			}
		}
		
		/// <summary>
		/// Inside a drag, a size change that comes after the left button was released is read as
		/// the window being snapped. Sizes are DIPs scaled to device pixels by the screen matrix;
		/// at 150% DPI a 1280x720 size becomes 1920x1080 and maximizes on a 1920x1080 primary
		/// screen. A maximized window hit by this switches back to Normal. DuringDragDock lets this
		/// happen once per drag and stops OnMouseLeftButtonUp from overwriting RestoreBounds.
		/// </summary>
		internal void SyronixMDIWindows_SizeChanged(object sender, SizeChangedEventArgs e)
		{
            if (Settings != null && FirstLayoutDone == true)
            {
                if (DuringMovingWindow == true)
                {
                    if (Mouse.LeftButton == MouseButtonState.Released && DuringDragDock == false)
                    {
                        DuringDragDock = true;
                        if (this.WindowState == WindowState.Normal)
                        {
                            Size newSize = e.NewSize;
                            double newWidth = newSize.Width * TallaTorDockingManager.MDIParent.ConvertToScreenMatrix.M11;
                            double newHeight = e.NewSize.Height * TallaTorDockingManager.MDIParent.ConvertToScreenMatrix.M22;
                            if (newWidth >= SystemInformation.PrimaryScreenWidth &&
                                newHeight >= SystemInformation.PrimaryScreenHeight)
                            {
                                WindowState = WindowState.Maximized;
                            }
                        }
                        else if (this.WindowState == WindowState.Maximized)
                        {
                            WindowState = WindowState.Normal;
                        }
                    }
                }
                else
                {
                    if (this.WindowState == WindowState.Normal)
                    {
                        this.Settings.MDIWindowSettings.RestoreBounds = this.Bounds;
                    }
                }
            }
		}

		
		/// <summary>
		/// Runs at most once per FirstLayoutDone reset, from Loaded or from ReLayoutAll. It hides
		/// the window, marks the first layout done so the WindowState setter starts applying
		/// states, and picks the target rectangle for the opening animation. DoFirstShow then runs
		/// on the dispatcher after the animation, or at once when NoAnimate is set.
		/// </summary>
		internal void DoFirstLayoutInit()
		{
			if (FirstLayoutDone)
			{
				return;
			}

			DuringDoFirstLayoutInit = true;
			Hide();
			m_bFirstLayoutDone = true;

			// ReLayoutAll sets NoAnimate, so an import re-shows the window synchronously with no
			// animation thread.
			if (NoAnimate == true)
			{
				DoFirstShow();
				return;
			}
			// The animation starts from a rectangle the size of the minimum document at the screen
			// origin.
			Rect formRect = new Rect(0, 0, SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);
			Rect showRect = Rect.Empty;
			Rect destRect = formRect;
			bool bLoaded = (MDIWindowSettings != null && MDIWindowSettings.Loaded == true);
			WindowState nWindowState = WindowState.Maximized;
			if (bLoaded == true)
			{
				destRect = MDIWindowSettings.RestoreBounds;
				// A saved minimized state opens maximized, so the window never starts as an icon.
				// Without saved settings the pending state from the constructor or a later setter
				// call is used.
				nWindowState = (MDIWindowSettings.WindowState == WindowState.Minimized) ? WindowState.Maximized : MDIWindowSettings.WindowState;
			}
			else
			{
				nWindowState = m_nPendingWindowState;
			}
			switch(nWindowState)
			{
				case WindowState.Maximized:
				{
					// The target monitor is chosen from the current bounds. On a 1920x1080
					// primary, a window whose right edge is at or before 1920 animates to
					// (1,1,1918,1077), and one whose left edge is past 1920 animates to the area
					// right of the primary. Anything that spans both uses the full virtual width.
					destRect = Bounds;

					if (destRect.Right <= SystemInformation.PrimaryScreenWidth)
					{
						showRect = new Rect(1, 1, SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}
					else if (destRect.Left > SystemInformation.PrimaryScreenWidth)
					{
						showRect = new Rect(SystemInformation.PrimaryScreenWidth + 1, 1, SystemInformation.VirtualScreenWidth - SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}
					else
					{
						showRect = new Rect(1, 1, SystemInformation.VirtualScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}

					break;
				}
				case WindowState.Normal:
				{
					// For Normal, the saved restore rectangle is the animation target; the same
					// rectangle is later applied by DoFirstShow.
					showRect = MDIWindowSettings.RestoreBounds;
					break;
				}
				case WindowState.Minimized:
				default:
				{
					// Minimized and unknown states animate to a minimum-document-sized rectangle
					// centered horizontally on the primary screen and resting on its bottom edge.
					// With a 1920-wide screen and a 400-wide minimum, the left edge is (1920 -
					// 400) / 2 = 760.
					showRect = new Rect((SystemInformation.PrimaryScreenWidth - SystemManager.FlexParameters.MinimumDocumentWidth) / 2,
					                    SystemInformation.PrimaryScreenHeight - SystemManager.FlexParameters.MinimumDocumentHeight, 
					                    SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);
					break;
				}
			}

			m_AnimateWindow = new AnimatedWindow(this);
			m_AnimateWindow.Animated(formRect, showRect);
			// The worker thread only waits for the animation's event and then posts DoFirstShow
			// back to the UI thread, which stays free while the animation plays.
			Thread thread = new Thread(DoFirstShowThreadProc);
			thread.Start();
		}
		
		/// <summary>
		/// Blocks this worker until the animation signals its ManualResetEvent, then queues
		/// DoFirstShow at Input priority so it runs on the dispatcher thread that owns the window.
		/// </summary>
		internal void DoFirstShowThreadProc()
		{
			Thread.BeginCriticalRegion();
			
			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateWindow.Event });
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { DoFirstShow(this); }));
			Thread.EndCriticalRegion();
		}
		
		/// <summary>
		/// Static trampoline for the dispatcher lambdas.
		/// </summary>
		internal static void DoFirstShow(SyronixMDIWindow window)
		{
			window.DoFirstShow();
		}
		
		/// <summary>
		/// Applies the saved or pending state and bounds, shows the window, and lays out the
		/// content unless the window ends up minimized. A minimized start leaves
		/// DuringDoFirstLayoutInit true, and OnActivateApp calls InitialLayoutContent once the
		/// window is restored.
		/// </summary>
		internal void DoFirstShow()
		{
			bool bLoaded = (MDIWindowSettings != null && MDIWindowSettings.Loaded == true);
			if (bLoaded == true)
			{
				// Setting WindowState and bounds below fires LocationChanged and SizeChanged,
				// which record the current bounds into RestoreBounds once FirstLayoutDone is true.
				// The original is kept here and written back at the end.
				Rect oldBounds = MDIWindowSettings.RestoreBounds;
				// DuringDoFirstLayoutInit is still true, so the setter applies the state even when
				// it equals the current one.
				WindowState = (MDIWindowSettings.WindowState == WindowState.Minimized) ? WindowState.Maximized : MDIWindowSettings.WindowState;
				switch(WindowState)
				{
					case WindowState.Maximized:
					{
						// Unlike the WindowState setter, the monitor here is picked from the saved
						// restore rectangle, so a window restored to a second monitor maximizes
						// there.
						Rect destRect = oldBounds;

						if (destRect.Right <= SystemInformation.PrimaryScreenWidth)
						{
							SetBounds(1, 1, SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						else if (destRect.Left > SystemInformation.PrimaryScreenWidth)
						{
							SetBounds(SystemInformation.PrimaryScreenWidth + 1, 1, SystemInformation.VirtualScreenWidth - SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						else
						{
							SetBounds(1, 1, SystemInformation.VirtualScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						break;
					}
					case WindowState.Normal:
					{
						SetBounds(MDIWindowSettings.RestoreBounds.Left, MDIWindowSettings.RestoreBounds.Top, MDIWindowSettings.RestoreBounds.Width, MDIWindowSettings.RestoreBounds.Height);
						break;
					}
				}
				if (MDIFrame != null)
				{
					MDIFrame.InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
				}
				MDIWindowSettings.RestoreBounds = oldBounds;
			}
			else
			{
				// Without saved settings the pending state is applied; the setter computes the
				// bounds itself.
				WindowState = m_nPendingWindowState;
			}
			Show();
			if (WindowState != WindowState.Minimized)
			{
				InitialLayoutContent();
			}
		}
		
		/// <summary>
		/// Builds the content while docking layout is suspended. Toolbars and panels are
		/// initialized first, panels are resumed and laid out with the client area, and only then
		/// are documents initialized and resumed, so documents are sized inside the space the
		/// panels leave.
		/// </summary>
		private void InitialLayoutContent()
		{
			ShowActivated = true;
			TallaTorDockingManager.SuspendLayoutDocument();
			TallaTorDockingManager.SuspendLayoutPanel();
			// During a workspace import, ReLayoutAll has already re-run the customization
			// assembly, so its DoFirstLayoutInit entry is only invoked on a normal start. It is
			// called through reflection by type and method name.
			if (m_bDuringImportWorkspace == false)
			{
				TallaTorUtil.InitializeAssembly(TorsaVoToolItemManager.CustomizationAssemblyFullName, "Customization.CustomizationManager", "DoFirstLayoutInit", null);
			}
			TallaTorDockingManager.DoFirstLayoutInitForAllToolBars();
			TallaTorDockingManager.DoFirstLayoutInitForAllPanels();

			TallaTorDockingManager.ResumeLayoutPanel(true);
			TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
			TallaTorDockingManager.DoFirstLayoutInitForAllDocuments();
			TallaTorDockingManager.ResumeLayoutDocument(true);

			this.CaptionPanel.UpdateMDIButtons();
			this.MDIFrame.UpdateFullView(TallaTorDockingManager.Settings.FullView);
			ArrangeZOrder();
			
			// Cleared last. While true, OnActivateApp would call this method again, and the
			// WindowState setter applies states even when they are unchanged.
			DuringDoFirstLayoutInit = false;
		}

		private void SetDefaultFocus()
		{
			if (MDIFrame == null)
			{
				return;
			}
			MDIFrame.SetDefaultFocus();
		}
		
		/// <summary>
		/// ReorderZIndex needs the frame placed in the visual tree, which happens once
		/// OnInitialized assigns it as Content.
		/// </summary>
		private void ArrangeZOrder()
		{
			if (MDIFrame == null || MDIFrame.Parent == null)
			{
				return;
			}
			MDIFrame.ReorderZIndex(null);
		}
		
		/// <summary>
		/// In the designer nothing is loaded, and the window stays a plain Window. Otherwise
		/// settings must load before the theme because the active theme name comes from them.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
            if (DesignMode == true)
			{
				base.OnInitialized(e);
				return;
			}
			LoadSettings();

			ResourcesManager.LoadThemes();
			ResourcesManager.CurrentTheme = Settings.ActiveTheme;
			TryLoadCustomizationAssembly();
			ResourcesManager.Load();

            // Menus that XAML declared before settings and theme existed are shown only now.
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.ShowMenu();
            }
            if (MainMenu != null)
            {
                MainMenu.ShowMenu();
            }
			if (DesignMode == false && ToolTipControl == null)
			{
				ToolTipControl = new FlexToolTip();
				ToolTipControl.Arrow = true;
			}
			// The frame becomes Content here, not in the constructor.
			this.Content = m_MDIFrame;
			// CreateSystemMenu has to run before SetMetroStyle, which sets Checked on the Normal
			// and Metro items it creates.
			CreateSystemMenu();
			// Forced, so the full-view setting from the loaded settings is applied even though it
			// already matches.
			SetMetroStyle(TallaTorDockingManager.Settings.FullView, true);
			base.OnInitialized(e);
		}
		
		/// <summary>
		/// Creates the system menu and its items once. CreateSystemMenuList fills the menu each
		/// time it opens, and SystemMenu_Closed empties it. Items with submenus carry a
		/// MenuItemInfo with HasSubMenu and a MenuItemClicked handler that receives clicks on their
		/// generated children.
		/// </summary>
		private void CreateSystemMenu()
		{
			ResourceDictionary dic = new ResourceDictionary();
			//Command IDs
			dic.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);
			// The command ID comes from the resource dictionary and is unboxed as long, so the
			// resource must be stored as a long.
			long f_CommandCustomization = (long)dic["CUSTOMIZATION_COMMAND_ID"];

			//Menu items
			m_SystemMenu = new FlexDropDownMenu();
			m_SystemMenu.Closed += SystemMenu_Closed;
			m_MdiWindowListItem = new FlexMenuItem();
			m_MdiWindowListItem.Text = "Windows";
			MenuItemInfo temInfo = new MenuItemInfo();
			temInfo.HasSubMenu = true;
			temInfo.MenuItemClicked += MDIWindowListMenuItemClicked;
			m_MdiWindowListItem.Tag = temInfo;

			m_MdiCloseAllWindowsItem = new FlexMenuItem();
			m_MdiCloseAllWindowsItem.Text = "Close All Windows";
			m_MdiCloseAllWindowsItem.IsCheckable = false;
			m_MdiCloseAllWindowsItem.ClickEvent += MDICloseAllWindowMenuItemClicked;

			m_PanelListItem = new FlexMenuItem();
			m_PanelListItem.Text = "Panels";
			temInfo = new MenuItemInfo();
			temInfo.HasSubMenu = true;
			temInfo.MenuItemClicked += PanelListMenuItemClicked;
			m_PanelListItem.Tag = temInfo;
			
			m_CloseAllPanelsItem = new FlexMenuItem();
			m_CloseAllPanelsItem.Text = "Close All Panels";
			m_CloseAllPanelsItem.IsCheckable = false;
			m_CloseAllPanelsItem.ClickEvent += MDICloseAllPanelsMenuItemClicked;
			
			m_ToolBarsListItem = new FlexMenuItem();
			m_ToolBarsListItem.Text = "ToolBars";
			temInfo = new MenuItemInfo();
			temInfo.HasSubMenu = true;
			temInfo.MenuItemClicked += ToolBarListMenuItemClicked;
			m_ToolBarsListItem.Tag = temInfo;

			m_CloseAllToolBarsItem = new FlexMenuItem();
			m_CloseAllToolBarsItem.Text = "Close All ToolBars";
			m_CloseAllToolBarsItem.IsCheckable = false;
			m_CloseAllToolBarsItem.ClickEvent += MDICloseAllToolBarsMenuItemClicked;

			m_CustomizeToolStripMenuItem = new FlexMenuItem();
			m_CustomizeToolStripMenuItem.Text = "Customize...";
			m_CustomizeToolStripMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetCustomizationIcon());
			// Gets no click handler; it acts through its CommandID, and CreateSystemMenuList adds
			// it only when that command is registered.
			m_CustomizeToolStripMenuItem.CommandID = f_CommandCustomization;

			m_ExportLayoutMenuItem = new FlexMenuItem();
			m_ExportLayoutMenuItem.Text = "Export Workspace...";
			m_ExportLayoutMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetExportLayoutIcon());
			m_ExportLayoutMenuItem.ClickEvent += ExportLayoutMenuItem_ClickEvent;
			
			m_ImportLayoutMenuItem = new FlexMenuItem();
			m_ImportLayoutMenuItem.Text = "Import Workspace...";
			m_ImportLayoutMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetImportLayoutIcon());
			m_ImportLayoutMenuItem.ClickEvent += ImportLayoutMenuItem_ClickEvent;

			m_SaveLayoutMenuItem = new FlexMenuItem();
			m_SaveLayoutMenuItem.Text = "Save Workspace";
			m_SaveLayoutMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetSaveLayoutIcon());
			m_SaveLayoutMenuItem.ClickEvent += SaveLayoutMenuItem_ClickEvent;

			m_PagesCountMenuItem = new FlexMenuItem();
			m_PagesCountMenuItem.Text = "Number of Documents in View";
			m_PagesCountMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetPagesCountIcon());
			temInfo = new MenuItemInfo();
			temInfo.HasSubMenu = true;
			temInfo.MenuItemClicked += PagesCountListMenuItemClicked;
			m_PagesCountMenuItem.Tag = temInfo;
			
			m_FitIntoWindowMenuItem = new FlexMenuItem();
			m_FitIntoWindowMenuItem.Text = "Tile";
			m_FitIntoWindowMenuItem.IsCheckable = true;
			m_FitIntoWindowMenuItem.Icon = BitmapFrame.Create(TallaTorUtil.GetFitIntoScreenIcon());
			m_FitIntoWindowMenuItem.ClickEvent += FitIntoScreenButton_ClickEvent;

			m_ViewStyleMenuItem = new FlexMenuItem();
			m_ViewStyleMenuItem.Text = "Application Style";
			
			m_NormalStyleMenuItem = new FlexMenuItem();
			m_NormalStyleMenuItem.Text = "Normal";
			m_NormalStyleMenuItem.IsCheckable = true;
			m_NormalStyleMenuItem.ClickEvent += NormalStyleMenuItem_ClickEvent;
			m_ViewStyleMenuItem.Items.Add(m_NormalStyleMenuItem);
			
			m_FullViewMenuItem = new FlexMenuItem();
			m_FullViewMenuItem.Text = "Metro";
			m_FullViewMenuItem.IsCheckable = true;
			m_FullViewMenuItem.ClickEvent += FullViewMenuItem_ClickEvent;
			m_ViewStyleMenuItem.Items.Add(m_FullViewMenuItem);
			
			m_ThemesMenuItem = new FlexMenuItem();
			m_ThemesMenuItem.Text = "Themes";
			m_ThemesMenuItem.ItemClicked += ThemesMenuItem_ItemClicked;

			m_SearchMenuItem = new FlexMenuItem();
			m_SearchMenuItem.Text = "Search...";
		}
		
		/// <summary>
		/// The theme name is read from the clicked item's text, which CreateThemesList sets to the
		/// theme name.
		/// </summary>
		protected void ThemesMenuItem_ItemClicked(object sender, DescendantItemClickedEventArgs e)
		{
			if (e == null || e.ClickedItem == null || !(e.ClickedItem is FlexMenuItem))
			{
				return;
			}
			ResourcesManager.CurrentTheme = (e.ClickedItem as FlexMenuItem).Text;
		}
		
		/// <summary>
		/// Toggles the check mark first and pushes the new value through MDIParent.FitIntoScreen,
		/// whose setter stores it in Settings and lays out all documents again.
		/// </summary>
		protected void FitIntoScreenButton_ClickEvent(object sender, EventArgs e)
		{
			m_FitIntoWindowMenuItem.Checked = !m_FitIntoWindowMenuItem.Checked;
			TallaTorDockingManager.MDIParent.FitIntoScreen = m_FitIntoWindowMenuItem.Checked;
			((BottomExtendedPanel)(this.BottomExtendedPanel)).UpdateScreen();
		}
		
		/// <summary>
		/// Re-parents panels after a view-style switch in three passes: docked panels (a virtual
		/// sheet stands for its visible pages), auto-hide panels, then undocked panels. In full
		/// view, docked and auto-hide panels are only taken out of the client area; in normal view
		/// they are moved back into it through AddChild.
		/// </summary>
		protected void ResetPanels()
		{
			List<FlexPanel> lsPanels = TallaTorDockingManager.GetNormalDockedPanels();
			int nCountOfPanels = lsPanels.Count;
			int nIndex = 0;
			for (nIndex = 0; nIndex < nCountOfPanels; nIndex ++)
			{
				FlexPanel panel = lsPanels[nIndex];
				// Panels not yet laid out or no longer docked are left for the later passes.
				if (panel.FirstLayoutDone == false || panel.IsDocked() == false)
				{
					continue;
				}
				List<FlexPanel> lsValidPanels = new List<FlexPanel>();
				if (panel is VirtualPanelSheet)
				{
					VirtualPanelSheet pPageContainer = panel as VirtualPanelSheet;
					List<FlexPanel> vpanels = pPageContainer.GetVisiblePages(null);
					lsValidPanels.AddRange(vpanels);
				}
				else
				{
					lsValidPanels.Add(panel);
				}
				foreach (FlexPanel pPanel in lsValidPanels)
				{
					if (TallaTorDockingManager.Settings.FullView == true)//Full view
					{
						if (pPanel.Parent == this.MDIClientArea)
						{
							TallaTorUtil.DisConnectFromParent(pPanel);
						}
					}
					else//normal view
					{
						if (pPanel.Parent != this.MDIClientArea)
						{
							TallaTorUtil.DisConnectFromParent(pPanel);
							AddChild(pPanel);
						}
					}
				}
			}
			int nCount = TallaTorDockingManager.GetPanelsCount();
			int nIndex2 = 0;
			for (nIndex2 = 0; nIndex2 < nCount; nIndex2 ++)
			{
				FlexPanel pChild = TallaTorDockingManager.GetPanel(nIndex2);
				if (pChild.AutoHide == false || pChild.Closing == true)
				{
					continue;
				}
				if (TallaTorDockingManager.Settings.FullView == true)//Full view
				{
					if (pChild.Parent == this.MDIClientArea)
					{
						TallaTorUtil.DisConnectFromParent(pChild);
					}
				}
				else//normal view
				{
					if (pChild.Parent != this.MDIClientArea)
					{
						TallaTorUtil.DisConnectFromParent(pChild);
						AddChild(pChild);
					}
				}
			}
			// Undocked panels are re-added through AddChild in both views. Full view does so only
			// when one sits directly in the client area, normal view only when it does not.
			for (nIndex2 = 0; nIndex2 < nCount; nIndex2 ++)
			{
				FlexPanel panel = TallaTorDockingManager.GetPanel(nIndex2);
				if (panel.IsDocked() == true || panel.Closing == true)
				{
					continue;
				}
				if (TallaTorDockingManager.Settings.FullView == true)//Full view
				{
					if (panel.Parent == this.MDIClientArea)
					{
						TallaTorUtil.DisConnectFromParent(panel);
						AddChild(panel);
					}
				}
				else//normal view
				{
					if (panel.Parent != this.MDIClientArea)
					{
						TallaTorUtil.DisConnectFromParent(panel);
						AddChild(panel);
					}
				}
			}
		}
		
		/// <summary>
		/// Both style handlers force SetMetroStyle, so the choice applies even after a successful
		/// settings load.
		/// </summary>
		protected void NormalStyleMenuItem_ClickEvent(object sender, EventArgs e)
		{
			SetMetroStyle(false, true);
		}
		
		protected void FullViewMenuItem_ClickEvent(object sender, EventArgs e)
		{
			SetMetroStyle(true, true);
		}

		/// <summary>
		/// Current settings are saved first, so the import dialog starts from the stored state. The
		/// dialog is modal and calls back into ImportWorkspace.
		/// </summary>
		protected void ImportLayoutMenuItem_ClickEvent(object sender, EventArgs e)
		{
			SaveLayoutMenuItem_ClickEvent(sender, e);
			m_ImportLayoutDlg = new ImportWorkspaceDlg();
			m_ImportLayoutDlg.Owner = this;
			m_ImportLayoutDlg.ShowDialog();
		}
		
		/// <summary>
		/// Either path may be null, empty or blank, and that part is then skipped. A named file
		/// that does not exist shows an error and returns false before anything is changed. The
		/// path is split and combined again, so a bare file name ends up relative to the current
		/// directory.
		/// </summary>
		internal bool ImportWorkspace(string csLayoutFile, string csCustomizationSettingsFile)
		{
			string csPath_LayoutSettingsFileFolder = null;
			string csFileName_LayoutSettingsFile = null;
			if (csLayoutFile != null && !string.IsNullOrWhiteSpace(csLayoutFile) && !string.IsNullOrEmpty(csLayoutFile))
			{
				csPath_LayoutSettingsFileFolder = Path.GetDirectoryName(csLayoutFile);
				csFileName_LayoutSettingsFile = Path.GetFileName(csLayoutFile);
				string csPath_LayoutSettings = Path.Combine(csPath_LayoutSettingsFileFolder, csFileName_LayoutSettingsFile);
				if (!File.Exists(csPath_LayoutSettings))
				{
					MessageBox.Show(csPath_LayoutSettings + " does not exist!", "Error", MessageBoxButton.OK);
					return false;
				}
			}

			string csPath_CustomizationSettingsFileFolder = null;
			string csFileName_CustomizationSettingsFile = null;
			if (csCustomizationSettingsFile != null && !string.IsNullOrWhiteSpace(csCustomizationSettingsFile) && !string.IsNullOrEmpty(csCustomizationSettingsFile))
			{
				csPath_CustomizationSettingsFileFolder = Path.GetDirectoryName(csCustomizationSettingsFile);
				csFileName_CustomizationSettingsFile = Path.GetFileName(csCustomizationSettingsFile);
				string csPath_CustomizationSettings = Path.Combine(csPath_CustomizationSettingsFileFolder, csFileName_CustomizationSettingsFile);
				if (!File.Exists(csPath_CustomizationSettings))
				{
					MessageBox.Show(csPath_CustomizationSettings + " does not exist!", "Error", MessageBoxButton.OK);
					return false;
				}
			}

			// Read by InitialLayoutContent, which skips the customization assembly's first-layout
			// call while an import runs.
			m_bDuringImportWorkspace = true;
			TallaTorDockingManager.SuspendLayoutPanel();
			TallaTorDockingManager.SuspendLayoutDocument();
			CloseSearchPanel();
			CloseHelpPanel();
			CloseCustomizationPanel();

            // With no layout file the current settings object is re-applied, so only the
            // customization part changes.
            FlexUISettings newSettings = TallaTorDockingManager.Settings;
			if (csPath_LayoutSettingsFileFolder != null && csFileName_LayoutSettingsFile != null)
			{
				newSettings = FlexUISettings.Load(csPath_LayoutSettingsFileFolder, csFileName_LayoutSettingsFile);
			}
			// LoadLayout may swap newSettings for a fresh object; for instance, a file stamped
			// with version 3 while the entry assembly carries 4 is discarded for defaults. If the
			// settings are accepted, ReLayoutAll rebuilds everything from them.
			if (LoadLayout(ref newSettings) == true)
			{
				ReLayoutAll(ref newSettings, csPath_CustomizationSettingsFileFolder, csFileName_CustomizationSettingsFile);
			}
			else
			{
				Settings = newSettings;
			}
			SetMetroStyle(Settings.FullView, true);
            // Full view starts with every extended edge panel collapsed and the floating edge
            // panels detached.
            if (newSettings.FullView)
            {
                this.CaptionExtendedPanel.Expander.Expanded = false;
                this.BottomExtendedPanel.Expander.Expanded = false;
                this.LeftExtendedPanel.Expander.Expanded = false;
                this.RightExtendedPanel.Expander.Expanded = false;
                TallaTorUtil.DisConnectFromParent(this.FloatingCaptionPanel);
                TallaTorUtil.DisConnectFromParent(this.FloatingBottomPanel);
                TallaTorUtil.DisConnectFromParent(this.FloatingLeftPanel);
                TallaTorUtil.DisConnectFromParent(this.FloatingRightPanel);
            }
			// Layout is resumed only after the client area is laid out for the new settings.
			TallaTorDockingManager.LayoutMDIClient();
			TallaTorDockingManager.ResumeLayoutPanel(true);
			TallaTorDockingManager.ResumeLayoutDocument(true);
			m_bDuringImportWorkspace = false;
			return true;
		}
		
		/// <summary>
		/// Saves first, so the files the dialog exports match the live workspace.
		/// </summary>
		protected void ExportLayoutMenuItem_ClickEvent(object sender, EventArgs e)
		{
			SaveLayoutMenuItem_ClickEvent(sender, e);
			m_ExportLayoutDlg = null;
			m_ExportLayoutDlg = new ExportWorkspaceDlg();
			m_ExportLayoutDlg.Owner = this;
			m_ExportLayoutDlg.ShowDialog();
		}
		
		/// <summary>
		/// A null or blank path skips that part. Missing folders are created, and existing files
		/// are handed to the settings' own Save. The method returns true on every path shown here.
		/// </summary>
		internal bool ExportWorkspace(string csLayoutFile, string csCustomizationSettingsFile)
		{
			string csPath_LayoutSettingsFileFolder = null;
			string csFileName_LayoutSettingsFile = null;
			if (csLayoutFile != null && !string.IsNullOrWhiteSpace(csLayoutFile) && !string.IsNullOrEmpty(csLayoutFile))
			{
				csPath_LayoutSettingsFileFolder = Path.GetDirectoryName(csLayoutFile);
				csFileName_LayoutSettingsFile = Path.GetFileName(csLayoutFile);
			}

			string csPath_CustomizationSettingsFileFolder = null;
			string csFileName_CustomizationSettingsFile = null;
			if (csCustomizationSettingsFile != null && !string.IsNullOrWhiteSpace(csCustomizationSettingsFile) && !string.IsNullOrEmpty(csCustomizationSettingsFile))
			{
				csPath_CustomizationSettingsFileFolder = Path.GetDirectoryName(csCustomizationSettingsFile);
				csFileName_CustomizationSettingsFile = Path.GetFileName(csCustomizationSettingsFile);
			}

			if (csPath_LayoutSettingsFileFolder != null && csFileName_LayoutSettingsFile != null)
			{
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(csPath_LayoutSettingsFileFolder);
				if (!dir.Exists)
				{
					dir.Create();
				}
				// SaveLayout copies bounds, ID counters and every object's settings into Settings
				// before they are written to the chosen file.
				SaveLayout();
				Settings.Save(csPath_LayoutSettingsFileFolder, csFileName_LayoutSettingsFile);
			}

			if (csPath_CustomizationSettingsFileFolder != null && csFileName_CustomizationSettingsFile != null)
			{
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(csPath_CustomizationSettingsFileFolder);
				if (!dir.Exists)
				{
					dir.Create();
				}
				TorsaVoToolItemManager.Settings.Save(csPath_CustomizationSettingsFileFolder, csFileName_CustomizationSettingsFile);
			}
			return true;
		}
		
		/// <summary>
		/// Also called with null arguments on close and before import or export. Customization
		/// settings are saved only when the customization assembly initialized and has settings.
		/// </summary>
		protected void SaveLayoutMenuItem_ClickEvent(object sender, EventArgs e)
		{
            SaveSettings();
            if (TorsaVoToolItemManager.Customizationable == true && TorsaVoToolItemManager.Settings != null)
            {
                TorsaVoToolItemManager.Settings.Save();
            }
        }
		
		/// <summary>
		/// Fills the system menu only when it is empty; SystemMenu_Closed clears it, so each
		/// opening rebuilds the lists. DuringReloadItems brackets the filling.
		/// </summary>
		protected void CreateSystemMenuList()
		{
			if (m_SystemMenu.Items.Count() > 0)
			{
				return;
			}
			m_SystemMenu.DuringReloadItems = true;
			// The window, panel and toolbar lists appear in normal view, or in full view when the
			// surface slider is hidden. Each list submenu ends with a separator and its matching
			// Close All item.
			if (TallaTorDockingManager.Settings.FullView == false || (TallaTorDockingManager.Settings.FullView == true && TallaTorDockingManager.ShowSurfaceSlider == false))
			{
				if (CreateWindowsList() == true)
				{
					m_MdiCloseAllWindowsItem.Checked = false;
					m_SystemMenu.Items.Add(m_MdiWindowListItem);
					m_SystemMenu.Items.Add(new FlexSeparator());
					m_MdiWindowListItem.Items.Add(new FlexSeparator());
					m_MdiWindowListItem.Items.Add(m_MdiCloseAllWindowsItem);
				}
				if (CreatePanelsList() == true)
				{
					m_CloseAllPanelsItem.Checked = false;
					m_SystemMenu.Items.Add(m_PanelListItem);
					m_SystemMenu.Items.Add(new FlexSeparator());
					m_PanelListItem.Items.Add(new FlexSeparator());
					m_PanelListItem.Items.Add(m_CloseAllPanelsItem);
				}
				if (CreateToolBarsList() == true)
				{
					m_CloseAllToolBarsItem.Checked = false;
					m_SystemMenu.Items.Add(m_ToolBarsListItem);
					m_SystemMenu.Items.Add(new FlexSeparator());
					m_ToolBarsListItem.Items.Add(new FlexSeparator());
					m_ToolBarsListItem.Items.Add(m_CloseAllToolBarsItem);
				}
			}
			// FitIntoScreen is false outside full view, so the page-count submenu only appears in
			// full view with tiling on.
			if (TallaTorDockingManager.ShowSurfaceSlider == false)
			{
				m_SystemMenu.Items.Add(m_FitIntoWindowMenuItem);
				m_FitIntoWindowMenuItem.Checked = TallaTorDockingManager.MDIParent.FitIntoScreen;
				if (TallaTorDockingManager.MDIParent.FitIntoScreen == true)
				{
					if (CreatePagesNumberList() == true)
					{
						m_SystemMenu.Items.Add(new FlexSeparator());
						m_SystemMenu.Items.Add(m_PagesCountMenuItem);
					}
				}
                m_SystemMenu.Items.Add(new FlexSeparator());
			}
			m_SystemMenu.Items.Add(m_SaveLayoutMenuItem);
			m_SystemMenu.Items.Add(m_ImportLayoutMenuItem);
			m_SystemMenu.Items.Add(m_ExportLayoutMenuItem);

			TorsaVoCommand command = null;
			if (TorsaVoCommandManager.TryGetCommand(m_CustomizeToolStripMenuItem.CommandID , out command))
			{
				m_SystemMenu.Items.Add(new FlexSeparator());
				m_SystemMenu.Items.Add(m_CustomizeToolStripMenuItem);
			}

			m_SystemMenu.Items.Add(new FlexSeparator());
			m_SystemMenu.Items.Add(m_ViewStyleMenuItem);
			// The themes entry is added only when CreateThemesList finds more than the default
			// theme.
			if (CreateThemesList() == true)
			{
				m_SystemMenu.Items.Add(new FlexSeparator());
				m_SystemMenu.Items.Add(m_ThemesMenuItem);
			}
			m_SystemMenu.DuringReloadItems = false;
		}

		/// <summary>
		/// The clicked item's MenuItemInfo.ID picks the document. A tab page is reached through its
		/// parent tab sheet, which is activated and then switched to the page. ForcedActiveControl
		/// is set while focus and scrolling run and cleared at the end.
		/// </summary>
		private void MDIWindowListMenuItemClicked(object sender, ItemClickedEventArgs e)
		{
			FlexMenuItem clickedItem = e.ClickedItem;
			if (clickedItem.Tag == null || !(clickedItem.Tag is MenuItemInfo))
			{
				return;
			}
			MenuItemInfo info = clickedItem.Tag as MenuItemInfo;
			long lID = info.ID;
			FlexDocument doc = TallaTorDockingManager.GetDocumentByID(lID);
			if (doc != null)
			{
				if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					FlexDocumentTabSheet tabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(doc);
					TallaTorDockingManager.ForcedActiveControl = tabSheet;
					// If another docked document is maximized, this one is maximized too, so it is
					// not left behind the maximized one.
					if (tabSheet.IsDocked() == true)
					{
						FlexDocument page = TallaTorDockingManager.GetMaximizedDocument();
						if (page != null && page != tabSheet)
						{
							tabSheet.DocumentState = WindowState.Maximized;
						}
					}
					// A minimized target goes back to the state it had before it was minimized.
					if (tabSheet.DocumentState == WindowState.Minimized)
					{
						tabSheet.DocumentState = tabSheet.PreviousDocumentState;
					}

					TallaTorUtil.SetFocus(tabSheet);
					TallaTorUtil.BringToFront(tabSheet);
					int nIndex = tabSheet.GetPageIndex(doc.ID);
					tabSheet.SelectedIndex = nIndex;
				}
				else
				{
					TallaTorDockingManager.ForcedActiveControl = doc;
					if (doc.IsDocked() == true)
					{
						FlexDocument pMaximizedDocument = TallaTorDockingManager.GetMaximizedDocument();
						if (pMaximizedDocument != null && pMaximizedDocument != doc)
						{
							doc.DocumentState = WindowState.Maximized;
						}
					}
					if (doc.DocumentState == WindowState.Minimized)
					{
						doc.DocumentState = doc.PreviousDocumentState;
					}
					TallaTorUtil.BringToFront(doc);
					TallaTorUtil.SetFocus(doc);
				}
				if (TallaTorDockingManager.Settings.FullView == true)//Full view
				{
					// In full view the activated document is scrolled into the view area. The
					// control is cast to FlexDocument, so it must be a document or a tab sheet.
					this.MDIClientArea.ScrollWindowIntoViewArea((FlexDocument)TallaTorDockingManager.ForcedActiveControl);
				}
				TallaTorDockingManager.ForcedActiveControl = null;
			}
		}
		
		/// <summary>
		/// Collects targets first and closes them afterwards, so closing cannot shift the indices
		/// being walked. Tab pages are skipped at the top level and reached through their sheets,
		/// so each is closed once.
		/// </summary>
		private void MDICloseAllWindowMenuItemClicked(object sender, EventArgs e)
		{
			List<FlexDocument> lsDocs = new List<FlexDocument>();
			int nCount = TallaTorDockingManager.GetDocumentsCount();
			int nIndex = 0;
			for (nIndex = 0; nIndex < nCount; nIndex ++)
			{
				FlexDocument doc = TallaTorDockingManager.GetDocument(nIndex);
				if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					continue;
				}
				else if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
				{
					FlexDocumentTabSheet tabSheet = doc as FlexDocumentTabSheet;
					if (tabSheet.TabCount != 0)
					{
						FlexDocument[] pages = tabSheet.GetTabPages();
						foreach (FlexDocument page in pages)
						{
							lsDocs.Add(page);
						}
					}
				}
				else
				{
					lsDocs.Add(doc);
				}
			}
			foreach (FlexDocument document in lsDocs)
			{
				document.Close(false);
			}
			lsDocs.Clear();
		}
		
		/// <summary>
		/// The panel is looked up among live panels, then among invisible ones. The stored Hidden
		/// flag is flipped, then a hidden panel is shown and selected in its tab sheet, and a
		/// visible one is closed.
		/// </summary>
		private void PanelListMenuItemClicked(object sender, ItemClickedEventArgs e)
		{
			FlexMenuItem clickedItem = e.ClickedItem;
			if (clickedItem.Tag == null || !(clickedItem.Tag is MenuItemInfo))
			{
				return;
			}
			MenuItemInfo info = clickedItem.Tag as MenuItemInfo;
			long lID = info.ID;
			FlexPanel panel = TallaTorDockingManager.GetPanelByID(lID);
			if (panel == null)
			{
				panel = TallaTorDockingManager.GetInvisiblePanelOrSheetByID(lID);
				if (panel == null)
				{
					return;
				}
			}
			PSettings settings = null;
			if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lID, ref settings))
			{
				settings.Hidden = !settings.Hidden;
			}
			if (panel.Hidden == true)
			{
				panel.ShowPanel(true);
				FlexPanelTabSheet tabSheet = TallaTorDockingManager.GetParentPanelTabSheet(panel);
				if (tabSheet != null)
				{
					int nIndex = tabSheet.GetPageIndex(panel);
					if (nIndex != -1)
					{
						tabSheet.SelectedIndex = nIndex;
					}
				}
			}
			else
			{
				panel.Close();
			}
		}
		
		/// <summary>
		/// Uses the same filter as CreatePanelsList: sheet containers and reserved IDs are never
		/// closed.
		/// </summary>
		private void MDICloseAllPanelsMenuItemClicked(object sender, EventArgs e)
		{
			List<FlexPanel> lsPanels = new List<FlexPanel>();
			int nCount = TallaTorDockingManager.GetPanelsCount();
			int nIndex = 0;
			for (nIndex = 0; nIndex < nCount; nIndex ++)
			{
				FlexPanel panel = TallaTorDockingManager.GetPanel(nIndex);
				if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET || panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET ||
					TallaTorUtil.IsReserved(panel.ID) == true)
				{
					continue;
				}
				lsPanels.Add(panel);
			}
			foreach (FlexPanel panel in lsPanels)
			{
				panel.Close();
			}
			lsPanels.Clear();
		}
		
		/// <summary>
		/// The tag is the string "1" to "4" written by CreatePagesNumberList. Parsing it as a short
		/// and assigning PagesCount makes the setter lay out all documents again.
		/// </summary>
		private void PagesCountListMenuItemClicked(object sender, ItemClickedEventArgs e)
		{
			FlexMenuItem clickedItem = e.ClickedItem;
			if (clickedItem.Tag == null || !(clickedItem.Tag is MenuItemInfo))
			{
				return;
			}
			MenuItemInfo info = clickedItem.Tag as MenuItemInfo;
			string strCount = info.Tag.ToString();
			TallaTorDockingManager.MDIParent.PagesCount = short.Parse(strCount);
		}
		
		/// <summary>
		/// Same lookup and Hidden toggle as the panel list. A visible toolbar follows the clicked
		/// item's Checked value: shown when checked, closed otherwise. This also covers docked
		/// toolbars in a hidden strip, which are listed unchecked although they are not Hidden.
		/// </summary>
		private void ToolBarListMenuItemClicked(object sender, ItemClickedEventArgs e)
		{
			FlexMenuItem clickedItem = e.ClickedItem;
			if (clickedItem.Tag == null || !(clickedItem.Tag is MenuItemInfo))
			{
				return;
			}
			MenuItemInfo info = clickedItem.Tag as MenuItemInfo;
			long lID = info.ID;
			FlexToolBar toolBar = TallaTorDockingManager.GetToolBarFromAllPlacesByID(lID);
			if (toolBar == null)
			{
				toolBar = TallaTorDockingManager.GetInvisibleToolBarByID(lID);
				if (toolBar == null)
				{
					return;
				}
			}
			TSSettings settings = null;
			if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(lID, ref settings))
			{
				settings.Hidden = !settings.Hidden;
			}
			if (toolBar.Hidden == true)
			{
				toolBar.ShowToolBar(true);
			}
			else
			{
				if (clickedItem.Checked == true)
				{
					toolBar.ShowToolBar(true);
				}
				else
				{
					toolBar.Close();
				}
			}
		}
		
		/// <summary>
		/// Reserved toolbars are kept; everything else is collected and then closed.
		/// </summary>
		private void MDICloseAllToolBarsMenuItemClicked(object sender, EventArgs e)
		{
			List<FlexToolBar> lsToolBars = new List<FlexToolBar>();
			int nCount = TallaTorDockingManager.GetToolBarsCount();
			int nIndex = 0;
			for (nIndex = 0; nIndex < nCount; nIndex ++)
			{
				FlexToolBar toolBar = TallaTorDockingManager.GetToolBar(nIndex);
				if (TallaTorUtil.IsReserved(toolBar.ID) == true)
				{
					continue;
				}
				lsToolBars.Add(toolBar);
			}
			foreach (FlexToolBar toolBar in lsToolBars)
			{
				toolBar.Close();
			}
			lsToolBars.Clear();
		}

		/// <summary>
		/// Undoes what ShowSystemMenu set up (hit button, links, pressed look) and empties the menu
		/// so the next opening rebuilds it from current state. In full view the bottom extended
		/// panel's animation timer is created again.
		/// </summary>
		protected void SystemMenu_Closed(object sender, EventArgs e)
		{
			LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
			MDICaptionButton pButton = this.SystemButton;
			if (pButton != null)
			{
				pButton.AssociatedElement = null;
				m_SystemMenu.AssociatedElement = null;
				pButton.Checked = false;
				pButton.Reset();
				pButton.Refresh();
			}
			m_SystemMenu.Items.Clear();
			if (TallaTorDockingManager.Settings.FullView == true)//Full view
			{
				this.BottomExtendedPanel.CreateAnimationTimer();
			}
		}
		
		/// <summary>
		/// Works as a toggle: if the menu is showing (has a parent) it is closed and the Closed
		/// handler resets the button. Otherwise the menu is rebuilt and dropped below the system
		/// caption button, in frame coordinates.
		/// </summary>
		internal virtual void ShowSystemMenu()
		{
			if (m_SystemMenu.Parent != null)
			{
				m_SystemMenu.Close(true);
				return;
			}
			MDICaptionButton pButton = this.SystemButton;
			if (pButton != null)
			{
				CreateSystemMenuList();
				pButton.Decorator.AssociatedElement = pButton;
				Rect buttonRect = pButton.BoundsAtMDIFrame;
				Point pBottomLeft = buttonRect.BottomLeft;
				pButton.AssociatedElement = m_SystemMenu;
				m_SystemMenu.AssociatedElement = pButton;
				m_SystemMenu.Location = pBottomLeft;
				pButton.Checked = true;
				m_SystemMenu.Show();
				pButton.Decorator.Show();
				TallaTorUtil.SetFocus(m_SystemMenu);
			}
		}
		
		/// <summary>
		/// Lists every document once: tab pages only through their sheets, plain documents
		/// directly, and empty sheets not at all. The active document is mapped to its selected tab
		/// so the right entry is checked. Returns whether the list has any entries.
		/// </summary>
		private bool CreateWindowsList()
		{
			List<FlexDocument> lsValidDocuments = new List<FlexDocument>();
			ClearWindowsList();
			int nMDIChildCount = TallaTorDockingManager.GetDocumentsCount();
			int nChildIndex = 0;
			for (nChildIndex = 0; nChildIndex < nMDIChildCount; nChildIndex++)
			{
				FlexDocument doc = TallaTorDockingManager.GetDocument(nChildIndex);
				if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
				{
					continue;
				}
				else if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
				{
					FlexDocumentTabSheet tabSheet = doc as FlexDocumentTabSheet;
					if (tabSheet.TabCount != 0)
					{
						FlexDocument[] pages = tabSheet.GetTabPages();
						foreach (FlexDocument page in pages)
						{
							lsValidDocuments.Add(page);
						}
					}
				}
				else
				{
					lsValidDocuments.Add(doc);
				}
			}
			FlexDocument pActiveChild = TallaTorDockingManager.ActiveDocument;
			if (pActiveChild is FlexDocumentTabSheet)
			{
				FlexDocumentTabSheet tabSheet = pActiveChild as FlexDocumentTabSheet;
				pActiveChild = tabSheet.SelectedTab;
			}
			lsValidDocuments.Sort(new DocListSorter());
			foreach (FlexDocument doc in lsValidDocuments)
			{
				FlexMenuItem item = new FlexMenuItem();
				MenuItemInfo info = new MenuItemInfo();
				info.ID = doc.ID;
				item.Text = doc.Title;
				item.Tag = info;
				item.Icon = doc.Icon;
				item.IsCheckable = true;
				item.Checked = (pActiveChild == doc);
				m_MdiWindowListItem.Items.Add(item);
			}
			bool bShow = (lsValidDocuments.Count > 0);
			lsValidDocuments.Clear();
			return bShow;
		}
		
		internal void ClearWindowsList()
		{
			m_MdiWindowListItem.Items.Clear();
		}

		/// <summary>
		/// Joins live and invisible panels, so hidden panels can be shown again from the menu,
		/// minus sheet containers and reserved IDs. Entries are checked when the panel is not
		/// hidden.
		/// </summary>
		private bool CreatePanelsList()
		{
			List<FlexPanel> lsValidPanels = new List<FlexPanel>();
			ClearPanelsList();
			int nPanelsCount = TallaTorDockingManager.GetPanelsCount();
			int nPanelIndex = 0;
			for (nPanelIndex = 0; nPanelIndex < nPanelsCount; nPanelIndex ++)
			{
				FlexPanel panel = TallaTorDockingManager.GetPanel(nPanelIndex);
				if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET || panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET ||
					TallaTorUtil.IsReserved(panel.ID) == true)
				{
					continue;
				}
				lsValidPanels.Add(panel);
			}
			FlexPanel[] invisiblePanels = TallaTorDockingManager.GetInvisiblePanels();
			foreach (FlexPanel panel in invisiblePanels)
			{
				if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET || panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET ||
					TallaTorUtil.IsReserved(panel.ID) == true)
				{
					continue;
				}
				lsValidPanels.Add(panel);
			}
			
			lsValidPanels.Sort(new PanelListSorter());
			foreach (FlexPanel panel in lsValidPanels)
			{
				FlexMenuItem item = new FlexMenuItem();
				MenuItemInfo info = new MenuItemInfo();
				info.ID = panel.ID;
				item.Text = panel.Title;
				item.Tag = info;
				item.Icon = panel.Icon;
				item.IsCheckable = true;
				item.Checked = (!panel.Hidden);
				m_PanelListItem.Items.Add(item);
			}
			bool bExist = (lsValidPanels.Count > 0);
			lsValidPanels.Clear();
			return bExist;
		}

		internal void ClearPanelsList()
		{
			m_PanelListItem.Items.Clear();
		}

		/// <summary>
		/// Offers page counts 1 to 4 and checks the current one; it always reports something to
		/// show.
		/// </summary>
		private bool CreatePagesNumberList()
		{
			m_PagesCountMenuItem.Items.Clear();
			for (int nPageCountIndex = 1; nPageCountIndex <= 4; nPageCountIndex ++)
			{
				FlexMenuItem item = new FlexMenuItem();
				MenuItemInfo info = new MenuItemInfo();
				info.Tag = nPageCountIndex.ToString();
				item.Tag = info;
				item.IsCheckable = true;
				item.Text = nPageCountIndex.ToString();
				item.Checked = (TallaTorDockingManager.MDIParent.PagesCount == nPageCountIndex);
				m_PagesCountMenuItem.Items.Add(item);
			}
			return true;
		}
		
		/// <summary>
		/// Returns false when there are no themes, or only one whose name matches DefaultTheme
		/// ignoring case. The check mark compares names case-sensitively.
		/// </summary>
		private bool CreateThemesList()
		{
			List<string> themeNames = ResourcesManager.GetThemesName();
			if (themeNames.Count == 0 || (themeNames.Count == 1 && string.Compare(themeNames[0], ResourcesManager.DefaultTheme, true) == 0))
			{
				return false;
			}
			ClearThemesList();
			themeNames.Sort();
			foreach (string themeName in themeNames)
			{
				FlexMenuItem item = new FlexMenuItem();
				MenuItemInfo info = new MenuItemInfo();
				item.Tag = info;
				item.IsCheckable = true;
				item.Text = themeName;
				item.Checked = (ResourcesManager.CurrentTheme == themeName);
				m_ThemesMenuItem.Items.Add(item);
			}
			return true;
		}
		
		internal void ClearThemesList()
		{
			m_ThemesMenuItem.Items.Clear();
		}

		/// <summary>
		/// Live and invisible toolbars, minus reserved IDs, sorted by name. A docked toolbar is
		/// checked only if it is not hidden, its virtual strip exists, and that strip's container
		/// is not hidden.
		/// </summary>
		private bool CreateToolBarsList()
		{
			List<FlexToolBar> lsValidToolBars = new List<FlexToolBar>();
			ClearToolBarsList();
			int nToolBarsCount = TallaTorDockingManager.GetToolBarsCount();
			int nIndex = 0;
			for (nIndex = 0; nIndex < nToolBarsCount; nIndex ++)
			{
				FlexToolBar toolBar = TallaTorDockingManager.GetToolBar(nIndex);
				if (TallaTorUtil.IsReserved(toolBar.ID) == true)
				{
					continue;
				}
				lsValidToolBars.Add(toolBar);
			}
			FlexToolBar[] invisibleToolBars = TallaTorDockingManager.GetInvisibleToolBars();
			foreach (FlexToolBar toolBar in invisibleToolBars)
			{
				if (TallaTorUtil.IsReserved(toolBar.ID) == true)
				{
					continue;
				}
				lsValidToolBars.Add(toolBar);
			}

			lsValidToolBars.Sort(new ToolBarNameListSorter());
			foreach (FlexToolBar toolBar in lsValidToolBars)
			{
				FlexMenuItem item = new FlexMenuItem();
				MenuItemInfo info = new MenuItemInfo();
				info.ID = toolBar.ID;
				item.Text = toolBar.Text;
				item.Tag = info;
				item.IsCheckable = true;
				if (toolBar.IsDocked() == true)
				{
					VirtualToolStrip strip = TallaTorDockingManager.GetVirtualToolStripByID(toolBar.VirtualID);
					item.Checked = (toolBar.Hidden == false && strip != null && strip.IsParentContainerHiden == false);
				}
				else
				{
					item.Checked = !toolBar.Hidden;
				}
				m_ToolBarsListItem.Items.Add(item);
			}
			bool bShow = (lsValidToolBars.Count > 0);
			lsValidToolBars.Clear();
			return bShow;
		}

		internal void ClearToolBarsList()
		{
			m_ToolBarsListItem.Items.Clear();
		}
        
        /*
		 * OnNcCalcSize calcs the size of window
		 * 
		 *  lParam
		 *  wParam = FALSE:
		 *			Upper-left corner of the client rectangle, relative to the upper-left corner
		 *			of the window rectangle. 
		 *  wParam = TRUE:
		 *			Upper-left corner of the destination rectangle, relative to the upper-left corner
		 *			of the source rectangle.
		 */
		protected virtual bool OnNcCalcSize(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			// While closing, WM_NCCALCSIZE is left to default handling. When wParam is non-zero,
			// lParam holds NCCALCSIZE_PARAMS whose first rectangle is the proposed window
			// rectangle in screen pixels. That size is kept for RecalculateLayout and stored as
			// MDIWindowSettings.Bounds, then shrunk by the custom frame to give the client area.
			if (MDIClosing == true)
			{
				return true;
			}

			m_dWidth = this.Width;
			m_dHeight = this.Height;

			if (wParam != IntPtr.Zero)
			{
				NCCALCSIZE_PARAMS calc_params = (NCCALCSIZE_PARAMS)Marshal.PtrToStructure(lParam, typeof(NCCALCSIZE_PARAMS));
				m_dWidth = calc_params.m_arrRect1.nRight - calc_params.m_arrRect1.nLeft;
				m_dHeight = calc_params.m_arrRect1.nBottom - calc_params.m_arrRect1.nTop;

				MDIWindowSettings.Bounds = new Rect(calc_params.m_arrRect1.nLeft, calc_params.m_arrRect1.nTop, m_dWidth, m_dHeight);

				// When maximized each side is 1 pixel, so a 1918x1077 window leaves a 1916x1075
				// client area; in Normal the system frame border sizes are used.
				calc_params.m_arrRect1.nTop += GetTopFrameHeight();
				calc_params.m_arrRect1.nBottom -= GetBottomFrameHeight();
				calc_params.m_arrRect1.nLeft += GetLeftFrameWidth();
				calc_params.m_arrRect1.nRight -= GetRightFrameWidth();

				// A frame that would leave no client area is not written back, and default
				// processing stays in place.
				if (calc_params.m_arrRect1.nRight - calc_params.m_arrRect1.nLeft <= 0 || calc_params.m_arrRect1.nBottom - calc_params.m_arrRect1.nTop <= 0)
				{
					return false;
				}

				// bHandled true keeps default processing off, so this rewritten rectangle is the
				// client area Windows uses; WndProc then returns zero. FrameInitialized also stops
				// OnWindowPosChanging from turning show requests into hides.
				Marshal.StructureToPtr(calc_params, lParam, true);

				FrameInitialized = true;
				bHandled = true;
			}
			RecalculateLayout();
			return bHandled;
		}

		/*
		 * OnNcHitTest detects which part of the window we are hitting
		 * 
		 *  hwnd is window handle
		 *  msg is 132
		 *  wParam is not important
		 *  lParam contains
		 *  	LOWORD(lParam)
		 *			The x-coordinate of the cursor, in screen coordinates,
		 *		of a point on the screen.
		 *  	HIWORD(lParam)
		 *			The y-coordinate of the cursor, in screen coordinates,
		 *		of a point on the screen.
		 */
		protected virtual IntPtr OnNcHitTest(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			// Returns zero, which is HTNOWHERE, while anything is being moved, resized or closed,
			// so the frame cannot start a second drag. Only a Normal window has resizable borders;
			// other states report the whole window as client area.
			bHandled = true;
			if (TallaTorDockingManager.MDIParent.MDIClosing == true || TallaTorDockingManager.MovingControl == true || TallaTorDockingManager.ResizingControl == true
				|| DuringMovingWindow == true || MDIClosing == true)
			{
				return IntPtr.Zero;
			}

			if (WindowState != WindowState.Normal)
			{
				return (IntPtr)HitTestValues.HTCLIENT;
			}

			// The border bands are one frame-border width thick. The edge bands leave out two
			// widths at each end, and those squares become the corner zones. With a width of 4 and
			// a 1000x800 window at the origin, the left band is (0,8,4,784) and the top-left
			// corner is (0,0,8,8).
			double dFrameWidth = SystemInformation.FrameBorderSize.Width;

			//Transform screen coordinate to client coordinate
			int lValue = unchecked((int)lParam.ToInt64());
			double dX = Win32Functions.LoWord(lValue);
			double dY = Win32Functions.HiWord(lValue);
			Point pt = new Point(dX, dY);
			// Bounds is in device pixels, the same space as the screen coordinates packed into
			// lParam.
			Rect bounds = this.Bounds;

			//On left border
			Rect rcLeft = new Rect(bounds.Left, bounds.Top + dFrameWidth * 2, dFrameWidth, bounds.Height - 4 * dFrameWidth);
			if (rcLeft.Contains(pt))
			{
				HitResult = HitTestValues.HTLEFT;
				return (IntPtr)HitResult;
			}
			//On right border
			Rect rcRight = new Rect(bounds.Right - dFrameWidth, bounds.Top + dFrameWidth * 2, dFrameWidth, bounds.Height - 4 * dFrameWidth);
			if (rcRight.Contains(pt))
			{
				HitResult = HitTestValues.HTRIGHT;
				return (IntPtr)HitResult;
			}
			//On top border
			Rect rcTop = new Rect(bounds.Left + dFrameWidth * 2, bounds.Top, bounds.Width - 4 * dFrameWidth, dFrameWidth);
			if (rcTop.Contains(pt))
			{
				HitResult = HitTestValues.HTTOP;
				return (IntPtr)HitResult;
			}
			//On bottom border
			Rect rcBottom = new Rect(bounds.Left + dFrameWidth * 2, bounds.Bottom - dFrameWidth, bounds.Width - 4 * dFrameWidth, dFrameWidth);
			if (rcBottom.Contains(pt))
			{
				HitResult = HitTestValues.HTBOTTOM;
				return (IntPtr)HitResult;
			}
			//On Top-left corner
			Rect rcTopLeft = new Rect(bounds.Left, bounds.Top, dFrameWidth * 2, dFrameWidth * 2);
			if (rcTopLeft.Contains(pt))
			{
				HitResult = HitTestValues.HTTOPLEFT;
				return (IntPtr)HitResult;
			}
			//On Top-right corner
			Rect rcTopRight = new Rect(bounds.Right - dFrameWidth * 2, bounds.Top, dFrameWidth * 2, dFrameWidth * 2);
			if (rcTopRight.Contains(pt))
			{
				HitResult = HitTestValues.HTTOPRIGHT;
				return (IntPtr)HitResult;
			}
			//On bottom-left corner
			Rect rcBottomLeft = new Rect(bounds.Left, bounds.Bottom - dFrameWidth * 2, dFrameWidth * 2, dFrameWidth * 2);
			if (rcBottomLeft.Contains(pt))
			{
				HitResult = HitTestValues.HTBOTTOMLEFT;
				return (IntPtr)HitResult;
			}
			//On bottom-right corner
			Rect rcBottomRight = new Rect(bounds.Right - dFrameWidth * 2, bounds.Bottom - dFrameWidth * 2, dFrameWidth * 2, dFrameWidth * 2);
			if (rcBottomRight.Contains(pt))
			{
				HitResult = HitTestValues.HTBOTTOMRIGHT;
				return (IntPtr)HitResult;
			}
			return (IntPtr)HitTestValues.HTCLIENT;
		}

		/// <summary>
		/// Rebuilds and redraws the non-client frame from the size captured by OnNcCalcSize. Until
		/// that message has arrived, m_dWidth and m_dHeight are 0 and only the frame content is
		/// refreshed. The window DC is only tested for non-zero and released; the frame helpers get
		/// the window handle.
		/// </summary>
		internal void RecalculateLayout()
		{
			if (MDIClosing == true)
			{
				return;
			}
			IntPtr hDC = Win32Functions.GetWindowDC(this.Handle);
			if (hDC != IntPtr.Zero && m_dWidth > 0 && m_dHeight > 0)
			{
				int left = GetLeftFrameWidth();
				int right = GetRightFrameWidth();
				int top = GetTopFrameHeight();
				int bottom = GetBottomFrameHeight();

				DrawFormUtil.RecalculateNcSize(Handle, (int)m_dWidth, (int)m_dHeight, left, top, right, bottom);

				DrawFormUtil.DrawFrame(m_bActiveApp);
			}
			Win32Functions.ReleaseDC(Handle, hDC);
			MDIFrame.Refresh();
		}

		internal void UpdateExtendedScrollBar()
		{
			MDIFrame.UpdateExtendedScrollBar();
		}

		internal void ScrollExtendedScrollBar(double dNewValue)
		{
			MDIFrame.ScrollExtendedScrollBar(dNewValue);
		}
		/*
		 * Activate is called when app is activated or deactivated
		 * 
		 * lParam is unused
		 * 
		 * wParam == TRUE when app is activated, FALSE when deactivated
		 */
		protected virtual bool OnActivateApp(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			// Ignores repeats of the current state. On activation of a minimized window, the state
			// from before minimizing is restored. If the first layout was deferred because the
			// window started minimized, the content is laid out now.
			bool bActive = (wParam.ToInt32() == 0) ? false : true;
			if (m_bActiveApp == bActive)
			{
				return true;
			}
			m_bActiveApp = bActive;
			if (MDIClosing == true)
			{
				return true;
			}

			if (m_bActiveApp == true && this.WindowState == WindowState.Minimized)
			{
                WindowState = m_nPreWindowState;
				if (DuringDoFirstLayoutInit == true)
				{
					InitialLayoutContent();
				}
			}
			MDIFrame.InvalidateCaptionArea();
			UpdateNcArea();
			return true;
		}

		/*
		 * Activate is called when non-client area gets focus
		 * 
		 * lParam is unused
		 * 
		 * wParam == TRUE when active, FALSE when not focused
		 */
		protected virtual bool OnNcActivate(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			// Unlike OnActivateApp, this always takes the new active flag. It marks the message
			// handled so Windows draws no default caption over the custom one.
			bool bActive = (wParam.ToInt32() == 0) ? false : true;
			m_bActiveApp = bActive;
			bHandled = true;
			if (MDIClosing == true)
			{
				return true;
			}
			MDIFrame.InvalidateCaptionArea();
			MDIFrame.InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
			UpdateNcArea();
			return true;
		}
		
		/// <summary>
		/// Redraws the frame image for the current active flag, then sends WM_NCPAINT
		/// synchronously; WndProc routes that to OnNcPaint.
		/// </summary>
		protected void UpdateNcArea()
		{
			DrawFormUtil.DrawFrame(m_bActiveApp);
			Win32Functions.SendMessage(Handle, Win32Functions.WM_NCPAINT, 0, 0);
		}

		/// <summary>
		/// With the mouse over a caption button and the button not pressed, Return moves focus to
		/// the button, unless the focused element uses Return itself. The key always goes on to the
		/// docking manager.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			HitTestResult result = VisualTreeHelper.HitTest(this, Mouse.GetPosition(this));
			if (result != null && result.VisualHit != null && result.VisualHit is MDICaptionButton)
			{
				IInputElement pFocusedElement = FocusManager.GetFocusedElement(this);
				if (!TallaTorUtil.DoesAcceptReturnKey(pFocusedElement))
				{
					MDICaptionButton pButton = result.VisualHit as MDICaptionButton;
					if (pButton.IsPressedMode() == false && e.Key == Key.Return)
					{
						TallaTorUtil.SetFocus(pButton);
					}
				}
			}

            TallaTorDockingManager.OnPreviewKeyDown(e);
            base.OnPreviewKeyDown(e);
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
            // In customization mode Delete removes the selected tool item from whichever container
            // is its logical parent. The key is then consumed and does not reach the docking
            // manager. A parent of any other type leaves the item in place.
            if (TorsaVoToolItemManager.CustomizationMode == true && e.Key == Key.Delete)
            {
                if (TorsaVoToolItemManager.SelectedItemDuringCustomization != null && TorsaVoToolItemManager.SelectedItemDuringCustomization is FrameworkElement)
                {
                    FrameworkElement element = TorsaVoToolItemManager.SelectedItemDuringCustomization as FrameworkElement;
                    if (element.Parent != null)
                    {
                        if (element.Parent is FlexToolBar)
                        {
                            FlexToolBar toolBar = element.Parent as FlexToolBar;
                            toolBar.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexMenu)
                        {
                            FlexMenu menu = element.Parent as FlexMenu;
                            menu.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexDropDownMenu)
                        {
                            FlexDropDownMenu dropDownMenu = element.Parent as FlexDropDownMenu;
                            dropDownMenu.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexRibbonMenu)
                        {
                            FlexRibbonMenu ribbonMenu = element.Parent as FlexRibbonMenu;
                            ribbonMenu.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexRibbonPanel)
                        {
                            FlexRibbonPanel panel = element.Parent as FlexRibbonPanel;
                            panel.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexRibbonCategory)
                        {
                            FlexRibbonCategory category = element.Parent as FlexRibbonCategory;
                            category.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is FlexRibbonStrip)
                        {
                            FlexRibbonStrip strip = element.Parent as FlexRibbonStrip;
                            strip.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                        else if (element.Parent is SurfaceSliderTasksPanel)
                        {
                            SurfaceSliderTasksPanel panel = element.Parent as SurfaceSliderTasksPanel;
                            panel.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization);
                        }
                        else if (element.Parent is TaskGroup)
                        {
                            TaskGroup group = element.Parent as TaskGroup;
                            group.DeleteItem(TorsaVoToolItemManager.SelectedItemDuringCustomization, false);
                        }
                    }
                }
                return;
            }
            else
            {
                TallaTorDockingManager.OnKeyDown(e);
            }
		}
		
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			TallaTorDockingManager.OnKeyUp(e);
		}

		/// <summary>
		/// Stops the hover timer so no tooltip pops up after the pointer has left. Clearing
		/// LastHitButtonID repaints the button and hides the tooltip through its setter.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			DestroyMouseHoverTimer();
			if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
			{
				LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
			}
			base.OnMouseLeave(e);
		}
		
		/// <summary>
		/// Only caption-area moves, or any move during a window drag, go to the caption handler.
		/// Elsewhere the hit result is reset to -1, meaning none, and the cursor to an arrow.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (DesignMode == true || MDIFrame == null || this.Visibility != Visibility.Visible)
			{
				return;
			}
			if (MDIFrame.IsInsideCaptionArea(e) == true || DuringMovingWindow == true)
			{
				OnMouseMoveInsideCaptionBarArea(e);
			}
			else
			{
				if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
				{
					LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
				}
				HitResult = -1;
				this.Cursor = Cursors.Arrow;
			}
		}
		
		/// <summary>
		/// Hit-tests in priority order while no drag is running: caption buttons, bottom extended
		/// panel (reports HTNOWHERE), then the caption, left and right extended panels, which
		/// return without touching the hit result or starting a move. Only the caption text panel
		/// yields HTCAPTION and the move cursor. The return value is not read by OnMouseMove.
		/// </summary>
		protected virtual bool OnMouseMoveInsideCaptionBarArea(MouseEventArgs e)
		{
			if (DuringMovingWindow == false)
			{
				bool bOnButtons = this.HitTestCaptionButtons(e);
				if (HitTestExtendedBottomPanel())
				{
					HitResult = HitTestValues.HTNOWHERE;
					return true;
				}
				if (HitTestExtendedCaptionPanel())
				{
					return false;
				}
				if (HitTestExtendedLeftPanel())
				{
					return false;
				}
				if (HitTestExtendedRightPanel())
				{
					return false;
				}
				bool bContains = HitTestCaptionTextPanel(e);
				if (this.WindowState != WindowState.Minimized && this.LeftButtonDown == false && bOnButtons == false && bContains != false)
				{
					this.Cursor = Cursors.SizeAll;
				}
				else
				{
					this.Cursor = Cursors.Arrow;
				}
				if (bContains)
				{
					HitResult = HitTestValues.HTCAPTION;
				}
				else
				{
					HitResult = HitTestValues.HTNOWHERE;
				}
			}
			if (CanMove(e) == true)
			{
				MovingWindow(e);
			}
			return true;
		}
		
		/// <summary>
		/// These hit-test wrappers return false while no frame exists and otherwise forward to the
		/// frame.
		/// </summary>
		protected bool HitTestAutoHidenBar(MouseEventArgs e)
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestAutoHidenBar(e);
		}
		
		protected bool HitTestToolBar(MouseEventArgs e)
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestToolBar(e);
		}
		
		protected bool HitTestMenu(MouseEventArgs e)
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestMenu(e);
		}
        
        protected bool HitTestRibbonMenu(MouseEventArgs e)
        {
            if (MDIFrame == null)
            {
                return false;
            }
            return MDIFrame.HitTestRibbonMenu(e);
        }
		
		protected bool HitTestCaptionTextPanel(MouseEventArgs e)
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestCaptionTextPanel(e);
		}
		
		protected bool HitTestExtendedBottomPanel()
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestExtendedBottomPanel();
		}
		
		protected bool HitTestExtendedCaptionPanel()
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestExtendedCaptionPanel();
		}
		
		protected bool HitTestExtendedLeftPanel()
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestExtendedLeftPanel();
		}
		
		protected bool HitTestExtendedRightPanel()
		{
			if (MDIFrame == null)
			{
				return false;
			}
			return MDIFrame.HitTestExtendedRightPanel();
		}
		
		/// <summary>
		/// While the tooltip is showing and its help button is under the pointer, no caption button
		/// counts as hit. Otherwise the frame hit-tests at the mouse position in frame coordinates,
		/// and setting LastHitButtonID repaints buttons and starts the hover timer.
		/// </summary>
		internal bool HitTestCaptionButtons(MouseEventArgs e)
		{
			if (ToolTipControl != null)
			{
				if (ToolTipControl.Parent != null)
				{
					if (ToolTipControl.HelpButton.Hit == true)
					{
						LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
						return false;
					}
				}
			}
			Point pt = TallaTorUtil.GetMousePosAtMDIFrame();
			CAPTION_BUTTONS_ID nCaptionButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
			bool bHitCaptionButtons = MDIFrame.HitTestCaptionButtons(pt, ref nCaptionButtonID);
			LastHitButtonID = nCaptionButtonID;
			return bHitCaptionButtons;
		}
		
		/// <summary>
		/// Starts a caption drag once. The restore rectangle is moved so the pointer keeps its
		/// relative spot on it. Dragging from the caption with old bounds X 0, width 1920 and the
		/// pointer at 960 (50%) puts a 1000-wide restore rectangle at left 960 - 500 = 460, keeping
		/// the top.
		/// </summary>
		internal virtual void MovingWindow(MouseEventArgs e)
		{
			if (DuringMovingWindow == false)
			{
				Rect rcCurRestorePos = MDIWindowSettings.RestoreBounds;
				Rect rcOldRestorePos = this.Bounds;
				Point ptScreenPos = TallaTorUtil.GetMousePosAtScreen();
				double dToPosTop = double.NaN;
				double dToPosLeft = double.NaN;
				
				// From the bottom extended panel the bottom edge is kept and x is scaled. From the
				// left or right panel y is scaled and the left or right edge is kept.
				if (MDIFrame.BottomExtendedPanel.Parent != null && MDIFrame.BottomExtendedPanel.Hit == true)
				{
					double dXDiff = ptScreenPos.X;
					double dXDiffPercent = (dXDiff - rcOldRestorePos.X) / rcOldRestorePos.Width;
					dToPosTop = rcOldRestorePos.Bottom - rcCurRestorePos.Height;
					dToPosLeft = dXDiff - dXDiffPercent * rcCurRestorePos.Width;
				}
				else if (MDIFrame.LeftExtendedPanel.Parent != null && MDIFrame.LeftExtendedPanel.Hit == true)
				{
					double dYDiff = ptScreenPos.Y;
					double dYDiffPercent = (dYDiff - rcOldRestorePos.Y) / rcOldRestorePos.Height;
					dToPosTop = dYDiff - dYDiffPercent * rcCurRestorePos.Height;
					dToPosLeft = rcOldRestorePos.Left;
				}
				else if (MDIFrame.RightExtendedPanel.Parent != null && MDIFrame.RightExtendedPanel.Hit == true)
				{
					double dYDiff = ptScreenPos.Y;
					double dYDiffPercent = (dYDiff - rcOldRestorePos.Y) / rcOldRestorePos.Height;
					dToPosTop = dYDiff - dYDiffPercent * rcCurRestorePos.Height;
					dToPosLeft = rcOldRestorePos.Right - rcCurRestorePos.Width;
				}
				else
				{
					dToPosTop = rcOldRestorePos.Top;
					double dXDiff = ptScreenPos.X;
					double dXDiffPercent = (dXDiff - rcOldRestorePos.X) / rcOldRestorePos.Width;
					dToPosLeft = dXDiff - dXDiffPercent * rcCurRestorePos.Width;
				}

				// The shifted rectangle is set only while WindowState becomes Normal, because the
				// setter applies RestoreBounds. The saved rectangle is put back at once, so a
				// later restore uses it and not the drag position.
				MDIWindowSettings.RestoreBounds = new Rect(dToPosLeft, dToPosTop, rcCurRestorePos.Width, rcCurRestorePos.Height);
				WindowState = WindowState.Normal;
				MDIWindowSettings.RestoreBounds = rcCurRestorePos;
				
				this.Cursor = Cursors.SizeAll;
				// DuringMovingWindow stays true until OnMouseLeftButtonUp. Meanwhile
				// LocationChanged skips recording bounds and SizeChanged watches for snapping.
				DuringMovingWindow = true;
				DragMove();
			}
		}

		/// <summary>
		/// A double click on the caption or top edge animates toward the maximized rectangle for
		/// the window's monitor, or back to the restore rectangle. The state flips after the
		/// animation through DoubleClickWindow. Other double clicks go to the frame.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (HitResult == HitTestValues.HTCAPTION || HitResult == HitTestValues.HTTOP)
			{
				switch(WindowState)
				{
					case WindowState.Normal:
					{
						Rect rcCurBounds = this.Bounds;
						Rect finalRect = Rect.Empty;

						if (rcCurBounds.Right <= SystemInformation.PrimaryScreenWidth)
						{
							finalRect = new Rect(0, 0, SystemInformation.PrimaryScreenWidth, SystemInformation.PrimaryScreenHeight - 3);
						}
						else if (rcCurBounds.Left > SystemInformation.PrimaryScreenWidth)
						{
							finalRect = new Rect(SystemInformation.PrimaryScreenWidth, 0, 
							                     SystemInformation.VirtualScreenWidth - SystemInformation.PrimaryScreenWidth, SystemInformation.PrimaryScreenHeight - 3);
						}
						else
						{
							finalRect = new Rect(0, 0, SystemInformation.VirtualScreenWidth, SystemInformation.PrimaryScreenHeight - 3);
						}

						m_AnimateWindow = new AnimatedWindow(this);
						m_AnimateWindow.Animated(rcCurBounds, finalRect);
						break;
					}
					case WindowState.Maximized:
					{
						Rect sourceRect = this.Bounds;
						Rect destRect = MDIWindowSettings.RestoreBounds;

						m_AnimateWindow = new AnimatedWindow(this);
						m_AnimateWindow.Animated(sourceRect, destRect);
						break;
					}
				}
				// The worker waits for this animation's event, so m_AnimateWindow must be the
				// animation just created.
				Thread thread = new Thread(DoubleClickThreadProc);
				thread.Start();
			}
			else
			{
				if (m_MDIFrame == null)
				{
					return;
				}
				m_MDIFrame.OnMouseDoubleClick(e);
			}
		}
		
		internal void DoubleClickThreadProc()
		{
			Thread.BeginCriticalRegion();
			
			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateWindow.Event });
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { DoubleClickWindow(this); }));
			Thread.EndCriticalRegion();
		}
		
		internal static void DoubleClickWindow(SyronixMDIWindow window)
		{
			window.DoubleClickWindow();
		}
		
		/// <summary>
		/// Runs on the dispatcher after the animation. The setter then computes the final bounds
		/// itself, and the maximize button is repainted for its new glyph.
		/// </summary>
		internal void DoubleClickWindow()
		{
			m_AnimateWindow = null;
			this.Visibility = Visibility.Visible;
			switch(WindowState)
			{
				case WindowState.Normal:
				{
					WindowState = WindowState.Maximized;
					break;
				}
				case WindowState.Maximized:
				{
					WindowState = WindowState.Normal;
					break;
				}
			}
			MDIFrame.InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
		}

		/// <summary>
		/// Only the element directly under the pointer is checked for a FlexContextMenu; a
		/// DrawingVisual hit leaves nothing to show. The menu opens at the pointer position in
		/// frame coordinates.
		/// </summary>
		protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
		{
			FrameworkElement pOriginalElement = null;
			Point ptMouse = e.GetPosition(this);
			HitTestResult result = VisualTreeHelper.HitTest(this, ptMouse);
			if (result != null && result.VisualHit != null)
			{
				if (result.VisualHit is FrameworkElement || result.VisualHit is DrawingVisual)
				{
					if (result.VisualHit is FrameworkElement)
					{
						pOriginalElement = result.VisualHit as FrameworkElement;
					}
				}
			}
			if (pOriginalElement != null && pOriginalElement.ContextMenu is FlexContextMenu)
			{
				FlexContextMenu context = pOriginalElement.ContextMenu as FlexContextMenu;
				context.Show(e.GetPosition(MDIFrame));
			}
			base.OnPreviewMouseRightButtonUp(e);
		}

		/// <summary>
		/// Each press stops the hover timer and hides hotkey labels. The hit element (a
		/// DrawingVisual maps to its owning UIElement) gets focus. Any tooltip, toolbar combo list
		/// or drop-down menu that does not contain the element is dismissed. Presses inside the
		/// active text box change nothing.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			DestroyMouseHoverTimer();
			if (TorsaVoToolItemManager.ShowingHotKeyLabel == true)
			{
				TorsaVoToolItemManager.HideHotKeyLabels();
			}
			UIElement pOriginalElement = null;
			Point ptMouse = Mouse.GetPosition(TallaTorDockingManager.MDIParent);
			HitTestResult result = VisualTreeHelper.HitTest(TallaTorDockingManager.MDIParent, ptMouse);
			if (result != null && result.VisualHit != null)
			{
				if (result.VisualHit is UIElement || result.VisualHit is DrawingVisual)
				{
					if (result.VisualHit is UIElement)
					{
						pOriginalElement = result.VisualHit as UIElement;
					}
					else
					{
						pOriginalElement = TallaTorUtil.GetUIElementParentFromDrawingVisual(result.VisualHit as DrawingVisual);
					}
				}
			}
			if (pOriginalElement != null)
			{
				if (TallaTorDockingManager.ActiveTextBox == null || TallaTorDockingManager.ActiveTextBox.IsAncestorOf(pOriginalElement) == false)
				{
					TallaTorUtil.SetFocus(pOriginalElement);
					if (pOriginalElement != TallaTorDockingManager.ActiveToolTip && TallaTorDockingManager.ActiveToolTip != null &&
						!TallaTorDockingManager.ActiveToolTip.IsAncestorOf(pOriginalElement))
					{
						TallaTorDockingManager.ActiveToolTip = null;
					}
					if (pOriginalElement != TallaTorDockingManager.ActiveListBox && TallaTorDockingManager.ActiveListBox != null &&
						TallaTorDockingManager.ActiveListBox.AssociatedElement != null && TallaTorDockingManager.ActiveListBox.AssociatedElement is FlexToolBarComboBox)
					{
						FlexToolBarComboBox comboBox = TallaTorDockingManager.ActiveListBox.AssociatedElement as FlexToolBarComboBox;
						if (comboBox.IsAncestorOfElement(pOriginalElement) == false)
						{
							TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.ActiveListBox);
						}
					}
					if (pOriginalElement != TallaTorDockingManager.ActiveDropDownMenu && TallaTorDockingManager.ActiveDropDownMenu != null)
					{
						FlexDropDownMenu rootMenu = TallaTorDockingManager.ActiveDropDownMenu.RootDropDownMenu();
						if (rootMenu != null)
						{
							if (!rootMenu.Contains(pOriginalElement))
							{
								rootMenu.Close(false);
								TallaTorDockingManager.ActiveDropDownMenu = null;
							}
						}
					}
				}
			}
			else
			{
				TallaTorDockingManager.ActiveToolTip = null;
				if (TallaTorDockingManager.ActiveDropDownMenu != null)
				{
					FlexDropDownMenu rootMenu = TallaTorDockingManager.ActiveDropDownMenu.RootDropDownMenu();
					if (rootMenu != null)
					{
						if (result == null || !rootMenu.Contains(result.VisualHit))
						{
							rootMenu.Close(false);
							TallaTorDockingManager.ActiveDropDownMenu = null;
						}
					}
				}
			}
			base.OnPreviewMouseDown(e);
		}

		/// <summary>
		/// Remembers which caption button was under the pointer at the press, so the release acts
		/// only on the same button. A press on the caption stores the start point that CanMove
		/// measures drag distance from.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (LeftButtonDown == false)
			{
				LeftButtonDown = true;
				if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
				{
					MDIFrame.InvalidateCaptionButton(LastHitButtonID);
				}
			}
			HitButtonIDWhenLeftButtonPressed = LastHitButtonID;
			if (HitResult == HitTestValues.HTCAPTION)
			{
				SaveStartInformation();
			}
			if (TorsaVoToolItemManager.CustomizationMode == true)
			{
				TorsaVoToolItemManager.OnMouseLeftButtonDown();
			}
			base.OnMouseLeftButtonDown(e);
		}

		/// <summary>
		/// Ends a drag (releases capture, keeps the final bounds unless snapping already changed
		/// the state), then marks the stored start point invalid so CanMove refuses until the next
		/// press. A caption button acts only when the release is over the same button the press
		/// hit.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (LeftButtonDown == true)
			{
				LeftButtonDown = false;
				if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
				{
					MDIFrame.InvalidateCaptionButton(LastHitButtonID);
				}
			}
			if (DuringMovingWindow == true)
			{
				DuringMovingWindow = false;
				this.ReleaseMouseCapture();
				this.Cursor = Cursors.Arrow;
				if (DuringDragDock == false)
				{
					Settings.MDIWindowSettings.RestoreBounds = this.Bounds;
				}
			}
			DuringDragDock = false;
			Point ptInvalid = new Point();
			MathUtil.MyUtil.SetPointToInvalid(ref ptInvalid);
			LeftButtonDownCursorPosAtScreen = LeftButtonDownWindowPosAtScreen = ptInvalid;
			CAPTION_BUTTONS_ID lastHitButtonID = HitButtonIDWhenLeftButtonPressed;
			HitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
			if (HitTestCaptionButtons(e) && lastHitButtonID == LastHitButtonID)
			{
				if (LastHitButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE ||
					LastHitButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE ||
					LastHitButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE)
				{
					switch(LastHitButtonID)
					{
						case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE:
						{
							if (WindowState == WindowState.Minimized)
							{
								WindowState = WindowState.Normal;
							}
							else
							{
								WindowState = WindowState.Minimized;
							}
							break;
						}
						case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE:
						{
							// Maximize and close animate and finish on the dispatcher, so they
							// return before the button is repainted here.
							SwitchWindowStateBetweenMaximizeAndNormal(WindowState);
							return;
						}
						case CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE:
						{
							this.CloseWindow();
							return;
						}
					}
					MDIFrame.InvalidateCaptionButton(LastHitButtonID);
					return;
				}
			}
			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Animates between the current bounds and the maximized rectangle for the window's
		/// monitor, or the restore rectangle. A worker then flips the state once the animation's
		/// event is set. On a 1920x1080 primary the maximized target is (1,1,1918,1077).
		/// </summary>
		protected void SwitchWindowStateBetweenMaximizeAndNormal(WindowState nCurrentState)
		{
			switch(nCurrentState)
			{
				case WindowState.Normal:
				{
					Rect rcCurBounds = this.Bounds;
					Rect finalRect = Rect.Empty;

					if (rcCurBounds.Right <= SystemInformation.PrimaryScreenWidth)
					{
						finalRect = new Rect(1, 1, SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}
					else if (rcCurBounds.Left > SystemInformation.PrimaryScreenWidth)
					{
						finalRect = new Rect(SystemInformation.PrimaryScreenWidth + 1, 1, 
						                     SystemInformation.VirtualScreenWidth - SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}
					else
					{
						finalRect = new Rect(1, 1, SystemInformation.VirtualScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
					}

					m_AnimateWindow = new AnimatedWindow(this);
					m_AnimateWindow.Animated(rcCurBounds, finalRect);
					break;
				}
				case WindowState.Maximized:
				{
					Rect sourceRect = this.Bounds;
					Rect destRect = MDIWindowSettings.RestoreBounds;

					m_AnimateWindow = new AnimatedWindow(this);
					m_AnimateWindow.Animated(sourceRect, destRect);
					break;
				}
			}
			Thread thread = new Thread(SwitchWindowStateThreadProc);
			thread.Start();
		}
		
		internal void SwitchWindowStateThreadProc()
		{
			Thread.BeginCriticalRegion();

			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateWindow.Event });
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { SwitchWindowState(this); }));
			Thread.EndCriticalRegion();
		}
		
		internal static void SwitchWindowState(SyronixMDIWindow window)
		{
			window.SwitchWindowState();
		}
		
		/// <summary>
		/// Runs on the dispatcher after the animation. It flips between Maximized and Normal and
		/// repaints the maximize button.
		/// </summary>
		internal void SwitchWindowState()
		{
			m_AnimateWindow = null;
			this.Visibility = Visibility.Visible;
			if (this.WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Normal;
			}
			else
			{
				WindowState = WindowState.Maximized;
			}
			MDIFrame.InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
		}
		
		/// <summary>
		/// Shrinks the window toward a minimum-document-sized rectangle at the origin, then calls
		/// Close on the dispatcher, which runs OnClosing and the teardown in CloseWindow(e).
		/// </summary>
		protected void CloseWindow()
		{
			m_AnimateWindow = new AnimatedWindow(this);
			m_AnimateWindow.Animated(this.Bounds, new Rect(0, 0, SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight));
			Thread thread = new Thread(CloseThreadProc);
			thread.Start();
		}
		
		internal void CloseThreadProc()
		{
			Thread.BeginCriticalRegion();
			
			if (m_AnimateWindow != null)
			{
				WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateWindow.Event });
			}
			this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { CloseWindow(this); }));
			Thread.EndCriticalRegion();
		}
		
		internal static void CloseWindow(SyronixMDIWindow window)
		{
			window.Close();
		}

		/// <summary>
		/// After the first layout, and when not minimized, the frame is sized to the window bounds
		/// minus the custom frame, converted from pixels to DIPs. At 150% DPI a maximized 1918x1077
		/// window gives 1916x1075 pixels, so about 1277x717 DIPs. Sizes not above the minimum
		/// document size leave the frame at its last size.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			if (FirstLayoutDone == false)
			{
				return base.ArrangeOverride(arrangeBounds);
			}
			if (this.WindowState == WindowState.Minimized)
			{
				return base.ArrangeOverride(arrangeBounds);
			}
			if (m_MDIFrame == null)
			{
				return base.ArrangeOverride(arrangeBounds);
			}

			TallaTorUtil.SetPassInitialMeasure(this, true);

			Rect bounds = this.Bounds;
			double dFinalWidth = bounds.Width - GetLeftFrameWidth() - GetRightFrameWidth();
			double dFinalHeight = bounds.Height - GetTopFrameHeight() - GetBottomFrameHeight();
			if (dFinalWidth > SystemManager.FlexParameters.MinimumDocumentWidth && dFinalHeight > SystemManager.FlexParameters.MinimumDocumentHeight)
			{
				m_MDIFrame.SetBounds(0, 0, dFinalWidth * m_ConvertFromScreenMatrix.M11, dFinalHeight * m_ConvertFromScreenMatrix.M22);
			}
			return arrangeBounds;
		}
		
		/// <summary>
		/// Captures the DPI transforms and stores the screen sizes in device pixels, so all bounds
		/// comparisons elsewhere use pixels. At 125% a 1536-DIP-wide primary screen is stored as
		/// 1920. The hook installed here routes the non-client messages to this class.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			HwndSource pSource = PresentationSource.FromVisual(this) as HwndSource;
			m_ConvertToScreenMatrix = pSource.CompositionTarget.TransformToDevice;
			m_ConvertFromScreenMatrix = pSource.CompositionTarget.TransformFromDevice;
			SystemInformation.PrimaryScreenWidth = SystemParameters.PrimaryScreenWidth * m_ConvertToScreenMatrix.M11;
			SystemInformation.VirtualScreenWidth = SystemParameters.VirtualScreenWidth * m_ConvertToScreenMatrix.M11;
			SystemInformation.PrimaryScreenHeight = SystemParameters.PrimaryScreenHeight * m_ConvertToScreenMatrix.M22;

			pSource.AddHook(new HwndSourceHook(WndProc));
			m_bSourceInitialized = true;
			base.OnSourceInitialized(e);
		}
		
		/// <summary>
		/// Sharing the one instance means edits made through MDIWindowSettings (bounds, state,
		/// strip IDs) are what newSettings writes when saved.
		/// </summary>
		internal virtual void CreateSettings(ref FlexUISettings newSettings)
		{
			// The window settings are created only once. Settings loaded later (a workspace
			// import) that lack them take the window's existing ones.
			if (MDIWindowSettings == null)
			{
				MDIWindowSettings = new FlexMDIWindowSettings();
			}
			newSettings.MDIWindowSettings = MDIWindowSettings;
		}
		
		/// <summary>
		/// Loads from the default location, lets LoadLayout accept or replace the result, then
		/// assigns it; the Settings setter also updates MDIWindowSettings.
		/// </summary>
		internal void LoadSettings()
		{
			if (DesignMode == true)
			{
				return;
			}
			FlexUISettings newSettings = FlexUISettings.Load();
			LoadLayout(ref newSettings);
			Settings = newSettings;
		}
		
		/// <summary>
		/// Nothing is written before the first layout, so a window closed before DoFirstLayoutInit
		/// runs leaves the stored file unchanged.
		/// </summary>
		internal virtual void SaveSettings()
		{
			if (DesignMode == true)
			{
				return;
			}
			if (FirstLayoutDone == false)
			{
				return;
			}
			SaveLayout();
			Settings.Save();
		}
		
		/// <summary>
		/// Reads a FlexVersion number from the entry assembly and from this assembly, 0 when
		/// absent. Loaded settings stamped with an older number on either side are replaced by
		/// defaults carrying the current numbers. Settings that are accepted restore the ID
		/// counters, so IDs issued later continue past those stored.
		/// </summary>
		internal bool LoadLayout(ref FlexUISettings newSettings)
		{
			Assembly asm = Assembly.GetEntryAssembly();
			object[] attrs = asm.GetCustomAttributes(typeof(FlexVersion), false);
			ulong ulVersion = 0;
			if (attrs.Length > 0)
			{
				FlexVersion version = attrs[0] as FlexVersion;
				ulVersion = version.Version;
			}

			asm = Assembly.GetExecutingAssembly();
			attrs = asm.GetCustomAttributes(typeof(FlexVersion), false);
			ulong ulUIVersion = 0;
			if (attrs.Length > 0)
			{
				FlexVersion version = attrs[0] as FlexVersion;
				ulUIVersion = version.Version;
			}
			if (FlexUISettings.LoadSettingSuccessful == true)
			{
				if (ulVersion > newSettings.Version || ulUIVersion > newSettings.TallaTorVersion)
				{
					// Clearing LoadSettingSuccessful also lets unforced SetMetroStyle calls apply,
					// as after a failed load.
					newSettings = null;
					newSettings = new FlexUISettings();
					FlexUISettings.LoadSettingSuccessful = false;
					CreateSettings(ref newSettings);
					newSettings.Version = ulVersion;
					newSettings.TallaTorVersion = ulUIVersion;
					return true;
				}
				if (newSettings.MDIWindowSettings == null)
				{
					CreateSettings(ref newSettings);
					MDIWindowSettings = newSettings.MDIWindowSettings;
					return true;
				}
				SystemManager.FlexParameters.SetNextToolItemID(newSettings.NextToolItemID);
				SystemManager.FlexParameters.SetNextToolbarID(newSettings.NextToolbarID);
                SystemManager.FlexParameters.SetNextRibbonMenuID(newSettings.NextRibbonMenuID);
                SystemManager.FlexParameters.SetNextPresentationContainerID(newSettings.NextPresentationContainerID);
                SystemManager.FlexParameters.SetNextFlexMenuID(newSettings.NextFlexMenuID);
                SystemManager.FlexParameters.SetNextContextMenuID(newSettings.NextContextMenuID);
                SystemManager.FlexParameters.SetNextRibbonMenuCategoryID(newSettings.NextRibbonMenuCategoryID);
                SystemManager.FlexParameters.SetNextRibbonMenuStripID(newSettings.NextRibbonMenuStripID);
                SystemManager.FlexParameters.SetNextTaskGroupID(newSettings.NextTaskGroupID);
			}
			else
			{
				CreateSettings(ref newSettings);
				newSettings.Version = ulVersion;
				newSettings.TallaTorVersion = ulUIVersion;
			}
			return true;
		}
		
		/// <summary>
		/// Copies live state into Settings before any Save: bounds, shadowed state, the Loaded mark
		/// that DoFirstLayoutInit and DoFirstShow check on the next start, the ID counters
		/// LoadLayout restores, orders, and each panel's and document's own settings. The dialogs
		/// save theirs only while they have a window handle.
		/// </summary>
		internal void SaveLayout()
		{
			Rect bounds = this.Bounds;
			Settings.MDIWindowSettings.Bounds = bounds;

			Settings.MDIWindowSettings.WindowState = WindowState;

			Settings.MDIWindowSettings.Loaded = true;
			Settings.AlwaysShowToolbarTitle = ResourcesManager.AlwaysShowToolbarTitle;
            
			Settings.NextToolItemID = SystemManager.FlexParameters.NextToolItemID;
			Settings.NextToolbarID = SystemManager.FlexParameters.NextToolbarID;
            Settings.NextRibbonMenuID = SystemManager.FlexParameters.NextRibbonMenuID;
            Settings.NextPresentationContainerID = SystemManager.FlexParameters.NextPresentationContainerID;
            Settings.NextFlexMenuID = SystemManager.FlexParameters.NextFlexMenuID;
            Settings.NextContextMenuID = SystemManager.FlexParameters.NextContextMenuID;
            Settings.NextRibbonMenuCategoryID = SystemManager.FlexParameters.NextRibbonMenuCategoryID;
            Settings.NextRibbonMenuStripID = SystemManager.FlexParameters.NextRibbonMenuStripID;
            Settings.NextTaskGroupID = SystemManager.FlexParameters.NextTaskGroupID;
			TallaTorDockingManager.SaveAllDocumentsOrder();
			TallaTorDockingManager.SaveAllPanelsOrder();
			SaveToolBarsSettings();
            SaveRibbonMenuSettings();
            SaveMenuSettings();
            SaveTaskScreenSettings();
			int nPanelsCount = TallaTorDockingManager.GetPanelsCount();
			int nIndex = 0;
			for (nIndex = 0; nIndex < nPanelsCount; nIndex ++)
			{
				FlexPanel pPanel = TallaTorDockingManager.GetPanel(nIndex);
				pPanel.SaveSettings(false);
			}
			int nDocsCount = TallaTorDockingManager.GetDocumentsCount();
			nIndex = 0;
			for (nIndex = 0; nIndex < nDocsCount; nIndex ++)
			{
				FlexDocument pDoc = TallaTorDockingManager.GetDocument(nIndex);
				pDoc.SaveSettings(false);
			}
			if (m_ExportLayoutDlg != null && m_ExportLayoutDlg.Handle != IntPtr.Zero)
			{
				m_ExportLayoutDlg.SaveSettings();
			}
			if (m_ImportLayoutDlg != null && m_ImportLayoutDlg.Handle != IntPtr.Zero)
			{
				m_ImportLayoutDlg.SaveSettings();
			}
		}

		protected void SaveToolBarsSettings()
		{
			if (MDIFrame == null)
			{
				return;
			}
			MDIFrame.SaveToolBarsSettings();
		}
        
        protected void SaveRibbonMenuSettings()
        {
            if (MDIFrame == null)
            {
                return;
            }
            MDIFrame.SaveRibbonMenuSettings();
        }
        
        protected void SaveTaskScreenSettings()
        {
            if (MainSurfaceSlider == null)
            {
                return;
            }
            MainSurfaceSlider.SaveSettings();
        }

		protected void SaveMenuSettings()
		{
			if (MDIFrame == null)
			{
				return;
			}
			MDIFrame.SaveMenuSettings();
		}
		
		/// <summary>
		/// The frame is painted only after the first layout. The message is always marked handled,
		/// so Windows never draws its default frame.
		/// </summary>
		protected virtual bool OnNcPaint(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			if (FirstLayoutDone)
			{
				DrawFormUtil.OnNcPaint(hwnd);
			}
			bHandled = true;
			return true;
		}
		
		internal void AddChild(UIElement child)
		{
			if (MDIFrame == null)
			{
				return;
			}
			MDIFrame.AddChild(child);
		}
		
		internal void RemoveChild(UIElement child)
		{
			if (MDIFrame == null)
			{
				return;
			}
			MDIFrame.RemoveChild(child);
		}
		
		/// <summary>
		/// Handles both WM_WINDOWPOSCHANGING and WM_WINDOWPOSCHANGED. Before OnNcCalcSize has set
		/// the custom frame, and while the window style is changing, any show request becomes a
		/// hide, so no frame flashes before it is drawn. bHandled is left untouched, so default
		/// processing continues with the edited flags.
		/// </summary>
		protected virtual void OnWindowPosChanging(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			WINDOWPOS winPos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
			if ((FrameInitialized == false && ((winPos.flags & Win32Functions.SWP_SHOWWINDOW) != 0)) || m_bStyleChanging == true)
			{
				// SWP_SHOWWINDOW is cleared, not toggled, so a request without it (possible when
				// only m_bStyleChanging is true) does not gain it.
				winPos.flags = winPos.flags & ~Win32Functions.SWP_SHOWWINDOW;
				if ((winPos.flags & Win32Functions.SWP_HIDEWINDOW) == 0)
				{
					winPos.flags = winPos.flags | Win32Functions.SWP_HIDEWINDOW;
				}
			}
			Marshal.StructureToPtr(winPos, lParam, true);
		}
		
		protected virtual bool OnSetText(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			lParam = Marshal.StringToHGlobalAuto(CompositeTitle);
			return true;
		}
		
		internal void RelayoutMDICaptionButtons()
		{
			if (m_MDIFrame == null)
			{
				return;
			}
			m_MDIFrame.RelayoutMDICaptionButtons();
		}
		
		protected void RefreshCaptionButtons()
		{
			if (m_MDIFrame == null)
			{
				return;
			}
			m_MDIFrame.RefreshCaptionButtons();
		}
		
		/// <summary>
		/// Does nothing before Loaded. The base title becomes the composite one, such as "TallaTor
		/// - [Report]" with a document titled Report active, and the caption area is redrawn.
		/// </summary>
		internal void UpdateTitle()
		{
			if (!m_bAppLoaded)
			{
				return;
			}
			base.Title = this.CompositeTitle;
			if (m_MDIFrame == null)
			{
				return;
			}
			m_MDIFrame.InvalidateCaptionArea();
		}
		
		/// <summary>
		/// Only a docked toolbar in normal view changes the non-client layout, so only then is the
		/// frame recalculated.
		/// </summary>
		internal void AddToolBar(FlexToolBar bar, bool bShowImmediately)
		{
			MDIFrame.AddToolBar(bar, bShowImmediately);
			if (bar.IsDocked() == true && TallaTorDockingManager.Settings.FullView == false)
			{
				RecalculateLayout();
			}
		}
		
		public void RemoveToolBar(FlexToolBar bar)
		{
			MDIFrame.RemoveToolBar(bar);
			if (bar.IsDocked() == true && TallaTorDockingManager.Settings.FullView == false)
			{
				RecalculateLayout();
			}
		}
		
		internal void RemoveAllToolBars()
		{
			MDIFrame.RemoveAllToolBars();
		}

		internal void AddVirtualToolStrip(VirtualToolStrip virtualToolStrip)
		{
			MDIFrame.AddVirtualToolStrip(virtualToolStrip);
		}

		internal void InsertVirtualToolStrip(int nIndex, VirtualToolStrip virtualToolStrip)
		{
			MDIFrame.InsertVirtualToolStrip(nIndex, virtualToolStrip);
		}

		internal void RemoveVirtualToolStrip(VirtualToolStrip virtualToolStrip)
		{
			// The strip's ID is dropped from the window settings for its dock side before the
			// frame removes the strip.
			MDIWindowSettings.RemoveVirtualToolStripID(virtualToolStrip.Dock, virtualToolStrip.ID);
			MDIFrame.RemoveVirtualToolStrip(virtualToolStrip);
		}
        
		internal void InsertToolBar(FlexToolBar toolbar, int nBand, int nBandIndex)
		{
            InsertToolBar(toolbar, -1, nBand, nBandIndex);
		}
        
        /// <summary>
        /// Insert a tool bar
        /// </summary>
        /// <param name="toolbar">The toolbar which will be inserted into a virtual tool strip.</param>
        /// <param name="nBand">The band where the toolbar should be placed.</param>
        /// <param name="nBandIndex">The band index where the toolbar should be placed. From left to right for top or bottom virtual tool strip, or from top to bottom for left or right virtual tool strip.</param>
		internal void InsertToolBar(FlexToolBar toolbar, long lVirtualID, int nBand, int nBandIndex)
		{
			// During startup, a toolbar whose stored strip settings are loaded and carry a PID
			// other than -1 is left alone, so this call's band and index do not override the
			// stored placement.
			if (FirstLayoutDone == false)
			{
				VTSSettings currentVTSSettings = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref currentVTSSettings) == true)
				{
					if (currentVTSSettings.Loaded && currentVTSSettings.PID != -1)
					{
						return;
					}
				}
			}
			MDIFrame.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
		}
        
        /// <summary>
        /// Insert a tool bar
        /// </summary>
        /// <param name="toolbar">The toolbar which will be inserted into a virtual tool strip.</param>
        /// <param name="nInsertPos">From left to right for top or bottom virtual tool strip, or from top to bottom for left or right virtual tool strip. Left = -1; Right = 1; Top = -1; Bottom = 1. Left and Top are recommended</param>
		internal void InsertToolBar(FlexToolBar toolbar, ToolBarInsertPos nInsertPos, VirtualToolStrip virtualToolStrip, int nBandIndex)
		{
			if (FirstLayoutDone == false)
			{
				VTSSettings currentVTSSettings = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref currentVTSSettings) == true)
				{
					if (currentVTSSettings.Loaded && currentVTSSettings.PID != -1)
					{
						return;
					}
				}
			}
			MDIFrame.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex);
		}
		
		internal double GetDockedToolBarAnchorPos(FlexToolBar bar)
		{
			return MDIFrame.GetDockedToolBarAnchorPos(bar);
		}

		internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle, ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
		{
			return MDIFrame.GetToolBarInsertPosition(nDockStyle, ref nHitVirtualToolStripIndex, ref nHitToolBarIndex);
		}

		internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle, ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
		{
			return MDIFrame.GetToolBarInsertPosition(nDockStyle, ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
		}

		/// <summary>
		/// Only documents, panels, toolbars, menus and drop-down menus keep focus themselves; any
		/// other element should pass focus to its parent.
		/// </summary>
		internal bool ShouldSetParentFocus(UIElement element)
		{
			if (element is FlexDocument || element is FlexPanel || element is FlexToolBar || element is FlexMenu || element is FlexDropDownMenu)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Records the pointer position and starts or restarts a periodic thread-pool timer. Hover
		/// is detected when the position is unchanged after one period: 500 ms normally, or 50 ms
		/// when a tooltip is already showing so moving between buttons updates it quickly.
		/// </summary>
		private void CreateMouseHoverTimer(int nPeriod)
		{
			m_ptPreviousMousePosWhenHover = Mouse.GetPosition(this);
			if (m_MouseHoverTimer != null)
			{
				m_MouseHoverTimer.Change(nPeriod, nPeriod);
				return;
			}
			m_MouseHoverTimer = new System.Threading.Timer(MouseHoverTimer_Elapsed);
			m_MouseHoverTimer.Change(nPeriod, nPeriod);
		}
		
		private void DestroyMouseHoverTimer()
		{
			if (m_MouseHoverTimer == null)
			{
				return;
			}
			m_MouseHoverTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			m_MouseHoverTimer.Dispose();
			m_MouseHoverTimer = null;
		}
		
		/// <summary>
		/// The timer fires on a thread-pool thread, so the position check is posted to the
		/// dispatcher at Send priority.
		/// </summary>
		protected void MouseHoverTimer_Elapsed(object sender)
		{
			if (m_MouseHoverTimer == null)
			{
				return;
			}
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => { DetectMouseHover(this); }));
		}
		
		internal static void DetectMouseHover(SyronixMDIWindow window)
		{
			window.DetectMouseHover();
		}
		
		internal void DetectMouseHover()
		{
			Point ptCurMousePos = Mouse.GetPosition(this);
			if (m_ptPreviousMousePosWhenHover == ptCurMousePos)
			{
				MouseHover();
			}
			m_ptPreviousMousePosWhenHover = ptCurMousePos;
		}

		/// <summary>
		/// Hover is one-shot: the timer is destroyed before the tooltip decision. The tooltip shows
		/// only over a caption button while the left button is up.
		/// </summary>
		protected void MouseHover()
		{
			DestroyMouseHoverTimer();
			if (MDIClosing == true)
			{
				return;
			}
			if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE && Mouse.LeftButton != MouseButtonState.Pressed)
			{
				PopupToolTip();
			}
		}
		
		/// <summary>
		/// Buttons acting on a maximized document append its title to their tooltip. Text and
		/// visibility that are unchanged only stop the tooltip from hiding; otherwise it is shown
		/// again at the pointer.
		/// </summary>
		protected void PopupToolTip()
		{
			string csText = GetButtonToolTipText(LastHitButtonID);
			switch(LastHitButtonID)
			{
				case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE:
				case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE:
				case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE:
				{
					FlexDocument pMaximizedDoc = TallaTorDockingManager.GetMaximizedDocument();
					if (pMaximizedDoc != null)
					{
						csText += " " + pMaximizedDoc.Title;
					}
					break;
				}
			}
			if (csText == null)
			{
				ToolTipControl.Hide();
			}
			else
			{
				if (ToolTipControl.ToolTipText != csText || ToolTipControl.Parent == null)
				{
					Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
					ToolTipControl.Show(csText, ptMouse);
				}
				else
				{
					ToolTipControl.StopHiding();
				}
			}
		}

		/// <summary>
		/// The help panel is created once and reused; later calls load new content into the same
		/// panel and bring it forward.
		/// </summary>
		internal void ShowHelpPanel(string csTitle, string csValue, bool bPathFileName)
		{
			if (m_HelpPanel != null)
			{
				m_HelpPanel.LoadFile(csValue, bPathFileName);
				m_HelpPanel.ItemTitle = csTitle;
				m_HelpPanel.ShowPanel();
				TallaTorUtil.BringToFront(m_HelpPanel);
				return;
			}
			m_HelpPanel = new HelpPanel();
			m_HelpPanel.LoadFile(csValue, bPathFileName);
			m_HelpPanel.ItemTitle = csTitle;
			m_HelpPanel.ShowPanel();
			TallaTorUtil.BringToFront(m_HelpPanel);
		}

		internal void ShowSearchPanel(string csSearchContent)
		{
			if (m_SearchPanel != null)
			{
				m_SearchPanel.SearchContent = csSearchContent;
				m_SearchPanel.ShowPanel();
				TallaTorUtil.BringToFront(m_SearchPanel);
				return;
			}
			m_SearchPanel = new SearchPanel();
			m_SearchPanel.SearchContent = csSearchContent;
			m_SearchPanel.ShowPanel();
			TallaTorUtil.BringToFront(m_SearchPanel);
		}

		protected void CloseSearchPanel()
		{
			if (m_SearchPanel == null)
			{
				return;
			}
			m_SearchPanel.Close();
		}

		protected void CloseHelpPanel()
		{
			if (m_HelpPanel == null)
			{
				return;
			}
			m_HelpPanel.Close();
		}
		
		protected void CloseCustomizationPanel()
		{
			if (TorsaVoToolItemManager.CustomizationSheet == null)
			{
				return;
			}
			TorsaVoToolItemManager.CustomizationSheet.Close();
		}

		/// <summary>
		/// Rebuilds the workspace from newSettings. It snapshots every menu, toolbar, panel and
		/// document, and the Before* passes destroy or close what is non-persistent or missing from
		/// the new settings and reset what remains. Temporary and customization objects are
		/// destroyed and defaults restored. Then the lists are fetched again, the new settings are
		/// assigned, the survivors are shown, and the first layout runs again without animation.
		/// </summary>
		internal void ReLayoutAll(ref FlexUISettings newSettings, string csPath_CustomizationSettingsFileFolder, string csFileName_CustomizationSettingsFile)
		{
			TallaTorDockingManager.SuspendLayoutPanel();
			TallaTorDockingManager.SuspendLayoutDocument();
			DuringRelayOutAll = true;
			// Raised only for the teardown part; cleared before the customization assembly and the
			// new layout run.
			TallaTorDockingManager.DuringCleanupWhenImportLayout = true;
			if (m_SearchPanel != null)
			{
				m_SearchPanel.Close();
			}
			if (m_HelpPanel != null)
			{
				m_HelpPanel.Close();
			}
			List<ContextMenuDropDown> lsContextMenus = new List<ContextMenuDropDown>();
			TallaTorDockingManager.GetAllContextMenus(ref lsContextMenus);

			List<FlexRibbonMenu> lsRibbonMenus = new List<FlexRibbonMenu>();
			TallaTorDockingManager.GetAllRibbonMenus(ref lsRibbonMenus);
			
			List<FlexMenu> lsMenus = new List<FlexMenu>();
			TallaTorDockingManager.GetAllMenus(ref lsMenus);
			
			List<FlexToolBar> lsToolBars = new List<FlexToolBar>();
			TallaTorDockingManager.GetAllToolBars(ref lsToolBars);
			
			List<FlexPanel> lsPanels = new List<FlexPanel>();
			TallaTorDockingManager.GetAllPanels(ref lsPanels);
			
			List<FlexDocument> lsDocs = new List<FlexDocument>();
			TallaTorDockingManager.GetAllDocuments(ref lsDocs);
			
			BeforeImportPanelsLayout(ref lsPanels, ref newSettings);
			BeforeImportWindowsLayout(ref lsDocs, ref newSettings);
			BeforeImportRibbonMenusLayout(ref lsRibbonMenus, ref newSettings);
			BeforeImportMenusLayout(ref lsMenus, ref newSettings);
			BeforeImportToolBarsLayout(ref lsToolBars, ref newSettings);
			DestroyAllTemporaryObjects();
			DestroyAllCustomizationObjects(ref lsToolBars);
			RestoreDefaultSettingsForContextMenus(lsContextMenus);
			RestoreDefaultSettingsForMenus(lsMenus);
			RestoreDefaultSettingsForRibbonMenus(lsRibbonMenus);
			RestoreDefaultSettingsForToolBars(lsToolBars);
			RestoreDefaultSettingsForSurfaceSlider();
			TallaTorDockingManager.DuringCleanupWhenImportLayout = false;

            // With a customization file, every tool item is reset and the customization assembly's
            // Initialize is called with that folder and file name; its result decides whether
            // customization settings are saved later.
            if (csPath_CustomizationSettingsFileFolder != null && csFileName_CustomizationSettingsFile != null)
			{
				TorsaVoToolItemManager.RestoreAllToolItemsToDefaultSettings();
				TorsaVoToolItemManager.Customizationable = TallaTorUtil.InitializeAssembly(TorsaVoToolItemManager.CustomizationAssemblyFullName, 
				                                                                            "Customization.CustomizationManager", "Initialize", new string[]{ csPath_CustomizationSettingsFileFolder, csFileName_CustomizationSettingsFile });
			}
			
			// Fetched again because the customization step may have created or destroyed
			// containers since the first snapshot.
			TallaTorDockingManager.GetAllRibbonMenus(ref lsRibbonMenus);
			TallaTorDockingManager.GetAllMenus(ref lsMenus);
			TallaTorDockingManager.GetAllToolBars(ref lsToolBars);
			TallaTorDockingManager.GetAllPanels(ref lsPanels);
			TallaTorDockingManager.GetAllDocuments(ref lsDocs);
			// Reinitialize clears FirstLayoutDone, which the DoFirstLayoutInit call below needs to
			// run again.
			Reinitialize();
			TallaTorDockingManager.Reinitialize();
			Settings = newSettings;
			ImportWindowsLayout(ref lsDocs);
			ImportPanelsLayout(ref lsPanels);
			ImportToolBarsLayout(ref lsToolBars);
			ImportMenusLayout(ref lsMenus);
			ImportRibbonMenusLayout(ref lsRibbonMenus);
			ImportSurfaceSliderLayout();
			DuringRelayOutAll = false;
			// NoAnimate makes DoFirstLayoutInit call DoFirstShow directly, so the new layout is in
			// place when this method returns.
			NoAnimate = true;
			DoFirstLayoutInit();
			NoAnimate = false;
            TallaTorDockingManager.ResumeLayoutPanel(true);
            TallaTorDockingManager.ResumeLayoutDocument(true);
		}

		public void SetMetroStyle(bool bMetroStyle)
		{
			SetMetroStyle(bMetroStyle, false);
		}
		
		/// <summary>
		/// Unforced calls change nothing when the style already matches after the first layout, and
		/// nothing at all when the settings file loaded successfully, so the stored style wins.
		/// Forced calls apply every step: flag, menu checks, caption and bottom buttons, dividers,
		/// frame, each document, panel parents, and a full relayout.
		/// </summary>
		private void SetMetroStyle(bool bMetroStyle, bool bForced)
		{
			if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView == bMetroStyle && FirstLayoutDone && bForced == false)
			{
				return;
			}
			if (TallaTorDockingManager.Settings != null && FlexUISettings.LoadSettingSuccessful == true && bForced == false)
			{
				return;
			}
			TallaTorDockingManager.Settings.FullView = bMetroStyle;
			m_NormalStyleMenuItem.Checked = !TallaTorDockingManager.Settings.FullView;
			m_FullViewMenuItem.Checked = TallaTorDockingManager.Settings.FullView;
			CaptionPanel.UpdateMDIButtons();
			((BottomExtendedPanel)(this.BottomExtendedPanel)).UpdateButtons();
			TallaTorDockingManager.DeleteAllPanelDividers();
			MDIFrame.UpdateFullView(bMetroStyle);
			List<FlexDocument> lsValidDocuments = new List<FlexDocument>();
			TallaTorDockingManager.GetAllDocuments(ref lsValidDocuments);
			foreach (FlexDocument doc in lsValidDocuments)
			{
				doc.UpdateFullView();
			}
			ResetPanels();
			TallaTorDockingManager.RecalculateAndRelayoutAll();
		}
		
		/// <summary>
		/// Runs only when toolbar layouts are imported. FirstLayoutDone is cleared on every toolbar
		/// so the first-layout pass places them again. A toolbar that is non-persistent or absent
		/// from the new settings is destroyed and dropped from the list; the rest are closed and
		/// reset for the import.
		/// </summary>
		protected virtual void BeforeImportToolBarsLayout(ref List<FlexToolBar> lsToolBars, ref FlexUISettings newSettings)
		{
			if (ResourcesManager.ImportToolBarsLayout == false)
			{
				return;
			}
			int nToolBarCount = lsToolBars.Count;
			int nIndex = 0;
			for (nIndex = nToolBarCount - 1; nIndex >= 0; nIndex --)
			{
				FlexToolBar toolBar = lsToolBars[nIndex];
				toolBar.FirstLayoutDone = false;
			}
			for (nIndex = nToolBarCount - 1; nIndex >= 0; nIndex --)
			{
				FlexToolBar toolBar = lsToolBars[nIndex];
				if (ResourcesManager.IsObjectLayoutPersistent(toolBar.ID) == false)
				{
					// Going backwards, removing the current entry leaves the unvisited lower
					// indices in place.
					lsToolBars.Remove(toolBar);
					toolBar.Destroy();
					toolBar = null;
				}
				else
				{
					TSSettings newToolBarSettings = null;
					if (newSettings.GetToolBarSettingsByID(toolBar.ID, ref newToolBarSettings) == false)
					{
						lsToolBars.Remove(toolBar);
						toolBar.Destroy();
						toolBar = null;
					}
					else
					{
						toolBar.Close();
						toolBar.Reinitialize();
					}
				}
			}
		}
		
		/// <summary>
		/// Same rule as for toolbars. Kept menus also close their open submenus and are detached
		/// from their parent, so ImportMenusLayout can show them again.
		/// </summary>
		protected virtual void BeforeImportMenusLayout(ref List<FlexMenu> lsMenus, ref FlexUISettings newSettings)
		{
			if (ResourcesManager.ImportMenusLayout == false)
			{
				return;
			}
			int nMenuCount = lsMenus.Count;
			int nIndex = 0;
			for (nIndex = nMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexMenu menu = lsMenus[nIndex];
				menu.FirstLayoutDone = false;
			}
			for (nIndex = nMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexMenu menu = lsMenus[nIndex];
				if (ResourcesManager.IsObjectLayoutPersistent(menu.ID) == false)
				{
					lsMenus.Remove(menu);
					menu.Destroy();
					menu = null;
				}
				else
				{
					MSSettings newMenuSettings = null;
					if (newSettings.GetMenuSettingsByID(menu.ID, ref newMenuSettings) == false)
					{
						lsMenus.Remove(menu);
						menu.Destroy();
						menu = null;
					}
					else
					{
						menu.CloseSubMenu(null);
						TallaTorUtil.DisConnectFromParent(menu);
						menu.Reinitialize();
					}
				}
			}
		}
	
		/// <summary>
		/// Same rule for ribbon menus: removed ones are destroyed, kept ones close their
		/// sub-panels, are detached, and reset.
		/// </summary>
		protected virtual void BeforeImportRibbonMenusLayout(ref List<FlexRibbonMenu> lsRibbonMenus, ref FlexUISettings newSettings)
		{
			if (ResourcesManager.ImportRibbonMenusLayout == false)
			{
				return;
			}
			int nRibbonMenuCount = lsRibbonMenus.Count;
			int nIndex = 0;
			for (nIndex = nRibbonMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexRibbonMenu ribbonMenu = lsRibbonMenus[nIndex];
				ribbonMenu.FirstLayoutDone = false;
			}
			for (nIndex = nRibbonMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexRibbonMenu ribbonMenu = lsRibbonMenus[nIndex];
				if (ResourcesManager.IsObjectLayoutPersistent(ribbonMenu.ID) == false)
				{
					lsRibbonMenus.Remove(ribbonMenu);
					ribbonMenu.Destroy();
					ribbonMenu = null;
				}
				else
				{
					RMSSettings newRibbonMenuSettings = null;
					if (newSettings.GetRibbonMenuSettingsByID(ribbonMenu.ID, ref newRibbonMenuSettings) == false)
					{
						lsRibbonMenus.Remove(ribbonMenu);
						ribbonMenu.Destroy();
						ribbonMenu = null;
					}
					else
					{
						ribbonMenu.CloseSubPanel(null, false);
						TallaTorUtil.DisConnectFromParent(ribbonMenu);
						ribbonMenu.Reinitialize();
					}
				}
			}
		}

		/// <summary>
		/// Clears dividers and FirstLayoutDone on every panel, then decides in three passes:
		/// virtual sheets, tab sheets, plain panels. Each container is emptied before the pages
		/// inside it are judged, so no page is closed along with its container. A panel missing
		/// from the new settings or not persistent is closed; a kept one is hidden and reset.
		/// </summary>
		protected virtual void BeforeImportPanelsLayout(ref List<FlexPanel> lsPanels, ref FlexUISettings newSettings)
		{
			if (ResourcesManager.ImportPanelsLayout == false)
			{
				return;
			}
			
			int nPanelsCount = lsPanels.Count;
			int nIndex = 0;
			for (nIndex = nPanelsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel panel = lsPanels[nIndex];
				
				panel.RemoveAllDividers();
				panel.FirstLayoutDone = false;
			}
			for (nIndex = nPanelsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel panel = lsPanels[nIndex];
				if (panel is VirtualPanelSheet)
				{
					VirtualPanelSheet pageContainer = panel as VirtualPanelSheet;
					if (newSettings.GetPanelIndexByID(panel.ID) == -1)
					{
						lsPanels.Remove(panel);
						pageContainer.RemoveAllPages();
						panel.Close();
					}
					else if (ResourcesManager.IsObjectLayoutPersistent(panel.ID) == false)
					{
						lsPanels.Remove(panel);
						pageContainer.RemoveAllPages();
						panel.Close();
					}
					else
					{
						panel.HidePanel();
						pageContainer.RemoveAllPages();
						panel.Reinitialize();
					}
				}
			}
			
			// The count is read again because the previous pass shortened the list.
			nPanelsCount = lsPanels.Count;
			for (nIndex = nPanelsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel panel = lsPanels[nIndex];
				if (panel is FlexPanelTabSheet)
				{
					FlexPanelTabSheet tabSheet = panel as FlexPanelTabSheet;
					if (newSettings.GetPanelIndexByID(panel.ID) == -1)
					{
						lsPanels.Remove(panel);
						tabSheet.RemoveAllPages();
						panel.Close();
					}
					else if (ResourcesManager.IsObjectLayoutPersistent(panel.ID) == false)
					{
						lsPanels.Remove(panel);
						tabSheet.RemoveAllPages();
						panel.Close();
					}
					else
					{
						panel.HidePanel();
						tabSheet.RemoveAllPages();
						panel.Reinitialize();
					}
				}
			}
			nPanelsCount = lsPanels.Count;
			for (nIndex = nPanelsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel panel = lsPanels[nIndex];
				if (panel is FlexPanelTabSheet == false && panel is VirtualPanelSheet == false)
				{
					if (newSettings.GetPanelIndexByID(panel.ID) == -1)
					{
						lsPanels.Remove(panel);
						panel.Close();
					}
					else if (ResourcesManager.IsObjectLayoutPersistent(panel.ID) == false)
					{
						lsPanels.Remove(panel);
						panel.Close();
					}
					else
					{
						panel.HidePanel();
						panel.Reinitialize();
					}
				}
			}
			TallaTorDockingManager.DeleteAllPanelDividers();
		}
		
		/// <summary>
		/// Every document tab sheet is emptied, closed and dropped from the list regardless of
		/// settings. Plain documents missing from the new settings or non-persistent are closed and
		/// destroyed, and the rest are reset for ImportWindowsLayout.
		/// </summary>
		protected virtual void BeforeImportWindowsLayout(ref List<FlexDocument> lsDocs, ref FlexUISettings newSettings)
		{
			if (ResourcesManager.ImportDocumentsLayout == false)
			{
				return;
			}
			
			int nDocsCount = lsDocs.Count;
			int nIndex = 0;
			for (nIndex = nDocsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument document = lsDocs[nIndex];
				document.FirstLayoutDone = false;
			}
			for (nIndex = nDocsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument document = lsDocs[nIndex];
				document.FirstLayoutDone = false;
				if (document is FlexDocumentTabSheet)
				{
					lsDocs.Remove(document);
					
					FlexDocumentTabSheet tabSheet = document as FlexDocumentTabSheet;
					tabSheet.RemoveAllPages();
					tabSheet.Close(false);
				}
			}
			
			nDocsCount = lsDocs.Count;
			for (nIndex = nDocsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument document = lsDocs[nIndex];
				if (document is FlexDocumentTabSheet == false)
				{
					if (newSettings.GetDocIndexByID(document.ID) == -1)
					{
						lsDocs.Remove(document);
						document.Close(false);
						document.Destroy();
						document = null;
					}
					else if (ResourcesManager.IsObjectLayoutPersistent(document.ID) == false)
					{
						lsDocs.Remove(document);
						document.Close(false);
						document.Destroy();
						document = null;
					}
					else
					{
						document.Reinitialize();
					}
				}
			}
			TallaTorDockingManager.DeleteAllDocumentDividers();
		}

		/// <summary>
		/// Shows every document kept by BeforeImportWindowsLayout; placement comes from the
		/// settings assigned just before.
		/// </summary>
		protected virtual void ImportWindowsLayout(ref List<FlexDocument> lsDocs)
		{
			if (ResourcesManager.ImportDocumentsLayout == false)
			{
				return;
			}

			int nDocsCount = lsDocs.Count;
			int nIndex = 0;
			for (nIndex = nDocsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexDocument document = lsDocs[nIndex];
				document.ShowDocument();
			}
		}
		
		/// <summary>
		/// A panel the new settings mark visible is shown; one marked hidden goes on the invisible
		/// list, so the system menu can offer it. A panel with no settings entry is neither shown
		/// nor listed.
		/// </summary>
		protected virtual void ImportPanelsLayout(ref List<FlexPanel> lsPanels)
		{
			if (ResourcesManager.ImportPanelsLayout == false)
			{
				return;
			}

			int nPanelsCount = lsPanels.Count;
			int nIndex = 0;
			for (nIndex = nPanelsCount - 1; nIndex >= 0; nIndex --)
			{
				FlexPanel panel = lsPanels[nIndex];
				PSettings panelSettings = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref panelSettings) && panelSettings.Hidden == false)
				{
					panel.ShowPanel();
				}
				else if (panelSettings != null && panelSettings.Hidden == true)
				{
					TallaTorDockingManager.AddInvisiblePanel(panel);
				}
			}
		}
		
		protected virtual void ImportToolBarsLayout(ref List<FlexToolBar> lsToolBars)
		{
			if (ResourcesManager.ImportToolBarsLayout == false)
			{
				return;
			}
			int nToolBarCount = lsToolBars.Count;
			int nIndex = 0;
			for (nIndex = nToolBarCount - 1; nIndex >= 0; nIndex --)
			{
				FlexToolBar toolBar = lsToolBars[nIndex];
				TSSettings newToolBarSettings = null;
				// A toolbar is shown only if the new settings have it visible and it is not
				// hibernant; one marked hidden goes on the invisible list.
				if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolBar.ID, ref newToolBarSettings) && newToolBarSettings.Hidden == false && toolBar.Hibernant == false)
				{
					toolBar.ShowToolBar();
				}
				else if (newToolBarSettings != null && newToolBarSettings.Hidden == true)
				{
					TallaTorDockingManager.AddInvisibleToolBar(toolBar);
				}
			}
		}
		
		protected virtual void ImportMenusLayout(ref List<FlexMenu> lsMenus)
		{
			if (ResourcesManager.ImportMenusLayout == false)
			{
				return;
			}
			int nMenuCount = lsMenus.Count;
			int nIndex = 0;
			for (nIndex = nMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexMenu menu = lsMenus[nIndex];
				menu.ShowMenu();
			}
		}
		
		protected virtual void ImportRibbonMenusLayout(ref List<FlexRibbonMenu> lsRibbonMenus)
		{
			if (ResourcesManager.ImportRibbonMenusLayout == false)
			{
				return;
			}
			int nRibbonMenuCount = lsRibbonMenus.Count;
			int nIndex = 0;
			for (nIndex = nRibbonMenuCount - 1; nIndex >= 0; nIndex --)
			{
				FlexRibbonMenu ribbonMenu = lsRibbonMenus[nIndex];
				ribbonMenu.ShowMenu();
			}
		}
        
		protected virtual void ImportSurfaceSliderLayout()
		{
			if (MainSurfaceSlider == null)
			{
				return;
			}
            MainSurfaceSlider.LoadSettings();
            MainSurfaceSlider.UpdateAllItems();
        }
		
		/// <summary>
		/// Destroys every tool item that is not a copy (no OriginalButton) and whose ID is above
		/// FlexConstants.m_nUserDefinedControlEndID.
		/// </summary>
		private void DestroyAllTemporaryObjects()
		{
			List<KeyValuePair<long, FlexToolBarBaseButton>> keyList = TorsaVoToolItemManager.ToolItems;
			foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in keyList)
			{
				if (pair.Value.OriginalButton == null && pair.Value.ID > FlexConstants.m_nUserDefinedControlEndID)
				{
					pair.Value.Destroy(true);
				}
			}
		}

		/// <summary>
		/// Destroys composite tool items after emptying their child ID lists, and toolbars whose ID
		/// is above m_nUserDefinedControlEndID. Then it destroys each container named in the
		/// customization settings by its type; an unknown type is treated as a tool item ID.
		/// </summary>
		private void DestroyAllCustomizationObjects(ref List<FlexToolBar> lsToolBars)
		{
			List<KeyValuePair<long, FlexToolBarBaseButton>> keyList = TorsaVoToolItemManager.ToolItems;
			foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in keyList)
			{
				if (pair.Value.CompositeChildrenIds != null)
				{
					pair.Value.CompositeChildrenIds.Clear();
					pair.Value.CompositeChildrenIds = null;
					pair.Value.Destroy(true);
				}
			}
			int nCount = lsToolBars.Count;
			int nIndex = 0;
			for (nIndex = nCount - 1; nIndex >= 0; nIndex --)
			{
				FlexToolBar toolBar = lsToolBars[nIndex];
				if (toolBar.ID > FlexConstants.m_nUserDefinedControlEndID)
				{
					toolBar.Destroy();
					toolBar = null;
					// RemoveAt on the current index while walking backwards leaves the indices
					// still to be visited unchanged.
					lsToolBars.RemoveAt(nIndex);
				}
			}
            if (TorsaVoToolItemManager.Settings != null && TorsaVoToolItemManager.Settings.CustomizationContainersSettings != null)
            {
                foreach (CustomizationContainerSettings containerSettings in TorsaVoToolItemManager.Settings.CustomizationContainersSettings)
                {
                    if (containerSettings.TypeID == TOOLCONTAINER_TYPEID.TOOLBAR)
                    {
                        FlexToolBar toolBar = TallaTorDockingManager.GetToolBarByID(containerSettings.ID);
                        if (toolBar != null)
                        {
                            toolBar.Destroy();
                            toolBar = null;
                        }
                    }
                    else if (containerSettings.TypeID == TOOLCONTAINER_TYPEID.TASKGROUP)
                    {
                        TaskGroup taskGroup = null;
                        if (TorsaVoToolItemManager.GetTaskGroup(containerSettings.ID, out taskGroup))
                        {
                            if (taskGroup != null)
                            {
                                taskGroup.Destroy();
                                taskGroup = null;
                            }
                        }
                    }
                    else if (containerSettings.TypeID == TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY)
                    {
                        FlexRibbonCategory category = null;
                        if (TorsaVoToolItemManager.GetRibbonCategory(containerSettings.ID, out category))
                        {
                            if (category != null)
                            {
                                category.Destroy();
                                category = null;
                            }
                        }
                    }
                    else if (containerSettings.TypeID == TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP)
                    {
                        FlexRibbonStrip strip = null;
                        if (TorsaVoToolItemManager.GetRibbonStrip(containerSettings.ID, out strip))
                        {
                            if (strip != null)
                            {
                                strip.Destroy();
                                strip = null;
                            }
                        }
                    }
                    else
                    {
                        FlexToolBarBaseButton item = null;
                        if (TorsaVoToolItemManager.GetToolItem(containerSettings.ID, out item))
                        {
                            if (item != null)
                            {
                                item.Destroy(true);
                                item = null;
                            }
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Stores the press point in screen coordinates. CanMove measures the drag distance from it
		/// and refuses while the point is marked invalid.
		/// </summary>
		internal void SaveStartInformation()
		{
			LeftButtonDownWindowPosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, new Point((-this.GetTopFrameHeight()), (-this.GetLeftFrameWidth())));
			LeftButtonDownCursorPosAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, Mouse.GetPosition(this));
		}

		/// <summary>
		/// Only works with tiling on, which FitIntoScreen allows only in full view. The previous
		/// document in the view area is focused and scrolled into view while ForcedActiveControl
		/// points to it.
		/// </summary>
		internal void GoToPreviousWindow()
		{
			if (this.FitIntoScreen == false)
			{
				return;
			}
			FlexDocument pDoc = TallaTorDockingManager.GetPreviousNormalDockedDocumentInViewArea();
			if (pDoc == null)
			{
				return;
			}
			TallaTorDockingManager.ForcedActiveControl = pDoc;
			TallaTorUtil.SetFocus(pDoc);
			this.MDIClientArea.ScrollWindowIntoViewArea((FlexDocument)TallaTorDockingManager.ForcedActiveControl);
			TallaTorDockingManager.ForcedActiveControl = null;
		}

		internal void GoToNextWindow()
		{
			if (this.FitIntoScreen == false)
			{
				return;
			}
			FlexDocument pDoc = TallaTorDockingManager.GetNextNormalDockedDocumentInViewArea();
			if (pDoc == null)
			{
				return;
			}
			TallaTorDockingManager.ForcedActiveControl = pDoc;
			TallaTorUtil.SetFocus(pDoc);
			this.MDIClientArea.ScrollWindowIntoViewArea((FlexDocument)TallaTorDockingManager.ForcedActiveControl);
			TallaTorDockingManager.ForcedActiveControl = null;
		}
		
		/// <summary>
		/// Looks for Customization.dll beside this assembly and calls its
		/// CustomizationManager.Initialize through reflection with an array of two null strings,
		/// meaning no settings file is given. The result decides whether customization settings are
		/// saved.
		/// </summary>
		private void TryLoadCustomizationAssembly()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			string csPath = asm.Location;
			string csFolderPath = Path.GetDirectoryName(csPath);
			TorsaVoToolItemManager.CustomizationAssemblyFullName = Path.Combine(csFolderPath, "Customization.dll");
			TorsaVoToolItemManager.Customizationable = TallaTorUtil.InitializeAssembly(TorsaVoToolItemManager.CustomizationAssemblyFullName, "Customization.CustomizationManager", "Initialize", new string[2]);
		}

		private void RestoreDefaultSettingsForContextMenus(List<ContextMenuDropDown> lsContextMenus)
		{
			foreach (ContextMenuDropDown menu in lsContextMenus)
			{
				menu.RestoreDefaultSettings();
			}
		}
		
		private void RestoreDefaultSettingsForMenus(List<FlexMenu> lsMenus)
		{
			foreach (FlexMenu menu in lsMenus)
			{
				menu.RestoreDefaultSettings();
			}
		}
		
		private void RestoreDefaultSettingsForRibbonMenus(List<FlexRibbonMenu> lsRibbonMenus)
		{
			foreach (FlexRibbonMenu ribbonMenu in lsRibbonMenus)
			{
				ribbonMenu.RestoreDefaultSettings();
			}
		}
		
		private void RestoreDefaultSettingsForToolBars(List<FlexToolBar> lsToolBars)
		{
			foreach (FlexToolBar toolBar in lsToolBars)
			{
				toolBar.RestoreDefaultSettings();
			}
		}
		
		private void RestoreDefaultSettingsForSurfaceSlider()
		{
			if (MainSurfaceSlider != null)
			{
				MainSurfaceSlider.RestoreDefaultSettings();
			}
		}
        
		/// <summary>
		/// Sees messages before WPF. It returns zero except for WM_NCHITTEST, which returns the hit
		/// code, and WM_NCACTIVATE, which returns 1. bHandled decides whether default processing
		/// still runs.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
		{
			switch (nMsg)
			{
				case Win32Functions.WM_SETTEXT:
				{
					OnSetText(hwnd, nMsg, wParam, lParam, ref bHandled);
					break;
				}
				case Win32Functions.WM_ACTIVATEAPP:
				{
					OnActivateApp(hwnd, nMsg, wParam, lParam, ref bHandled);
					break;
				}
				// Font changes are swallowed, so the WM_FONTCHANGE broadcast gets no default
				// handling in this window.
				case WM_FONTCHANGE:
				{
					bHandled = true;
					break;
				}
				case Win32Functions.WM_NCHITTEST:
				{
					return OnNcHitTest(hwnd, nMsg, wParam, lParam, ref bHandled);
				}
				case Win32Functions.WM_WINDOWPOSCHANGING:
				case Win32Functions.WM_WINDOWPOSCHANGED:
				{
					OnWindowPosChanging(hwnd, nMsg, wParam, lParam, ref bHandled);
					break;
				}
				// Marked handled so Windows does not draw its own caption for this message over
				// the custom one.
				case WM_NCUAHDRAWCAPTION:
				{
					bHandled = true;
					break;
				}
                case Win32Functions.WM_NCCALCSIZE:
                {
                    OnNcCalcSize(hwnd, nMsg, wParam, lParam, ref bHandled);
                    break;
                }
				// WM_STYLECHANGING and WM_STYLECHANGED bracket the flag that OnWindowPosChanging
				// uses to suppress showing while the style changes.
				case Win32Functions.WM_STYLECHANGING:
				{
					m_bStyleChanging = true;
					break;
				}
				case Win32Functions.WM_STYLECHANGED:
				{
					m_bStyleChanging = false;
					break;
				}
                case Win32Functions.WM_NCPAINT:
                {
                    OnNcPaint(hwnd, nMsg, wParam, lParam, ref bHandled);
                    break;
                }
				case Win32Functions.WM_NCACTIVATE:
				{
					// Minimized, or before the first layout, the message falls through to default
					// handling. Otherwise returning 1 (TRUE) lets the activation change proceed
					// after the custom repaint.
					if (WindowState == WindowState.Minimized || FirstLayoutDone == false)
					{
						break;
					}
					OnNcActivate(hwnd, nMsg, wParam, lParam, ref bHandled);
					return (IntPtr)1;
				}
			}
			return IntPtr.Zero;
		}
		
		/// <summary>
		/// Hides Window.StateChanged. It is raised by the shadowed WindowState setter, not by the
		/// base window, whose state stays Normal while maximized.
		/// </summary>
		public new event EventHandler StateChanged;

		#region Properties

		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get 
			{ 
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

        internal bool IsInDesignMode()
        {
            return DesignMode;
        }

		/// <summary>
		/// Zero until the window has an HwndSource, meaning before OnSourceInitialized.
		/// </summary>
		internal IntPtr Handle
		{
			get
			{
				HwndSource pSource = PresentationSource.FromVisual(this) as HwndSource;
				if (pSource == null)
				{
					return IntPtr.Zero;
				}
				return pSource.Handle;
			}
		}

		/// <summary>
		/// Reads Window's non-public WindowBounds property by reflection. The boxed value is copied
		/// through unmanaged memory into a RECT, so it has to share RECT's layout of four ints. The
		/// result is in device pixels, the unit SystemInformation uses here.
		/// </summary>
		internal Rect Bounds
		{
			get
			{
				IntPtr Unused = Handle;
				System.Reflection.BindingFlags Flags;
				Flags = System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | 
					System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
				Type WindowType = typeof(System.Windows.Window);
				System.Reflection.PropertyInfo Prop = WindowType.GetProperty("WindowBounds", Flags);
				object NewBounds = Prop.GetValue(this, null);

				RECT SwpInfo;
				SwpInfo = new RECT();
			
				// copy the bounds structure through unmanaged memory into a RECT
				IntPtr ptrData = Marshal.AllocHGlobal(Marshal.SizeOf(SwpInfo));
				Marshal.StructureToPtr(NewBounds, ptrData, false);
				SwpInfo = (RECT)Marshal.PtrToStructure(ptrData, typeof(RECT));
				Marshal.FreeHGlobal(ptrData);
				Rect rect = new Rect(SwpInfo.nLeft, SwpInfo.nTop, SwpInfo.nRight - SwpInfo.nLeft, SwpInfo.nBottom - SwpInfo.nTop);
				return rect;
			}
		}
		
		/// <summary>
		/// Replaces only the normal-position rectangle of the window placement and keeps the other
		/// placement fields read just before.
		/// </summary>
		protected void SetBounds(RECT rectNewBounds)
		{
			IntPtr hWnd = this.Handle;
			WINDOWPLACEMENT window_placement;
			window_placement = new WINDOWPLACEMENT();
			window_placement.length = (uint)Marshal.SizeOf(window_placement);
			Win32Functions.GetWindowPlacement(hWnd, ref window_placement);
			window_placement.rcNormalPosition.nLeft = rectNewBounds.nLeft;
			window_placement.rcNormalPosition.nRight = rectNewBounds.nRight;
			window_placement.rcNormalPosition.nTop = rectNewBounds.nTop;
			window_placement.rcNormalPosition.nBottom = rectNewBounds.nBottom;
			Win32Functions.SetWindowPlacement(hWnd, ref window_placement);
		}
		
		protected void SetBounds(int nX, int nY, int nWidth, int nHeight)
		{
			RECT rectNewBounds;
			rectNewBounds = new RECT();
			rectNewBounds.nLeft = nX;
			rectNewBounds.nTop = nY;
			rectNewBounds.nRight = nX + nWidth;
			rectNewBounds.nBottom = nY + nHeight;
			SetBounds(rectNewBounds);
		}
		
		/// <summary>
		/// Truncates each coordinate: (10.7, 5.2, 100.6, 50.9) gives left 10, top 5, right 111,
		/// bottom 56.
		/// </summary>
		protected void SetBounds(double dX, double dY, double dWidth, double dHeight)
		{
			RECT rectNewBounds;
			rectNewBounds = new RECT();
			rectNewBounds.nLeft = (int)(dX);
			rectNewBounds.nTop = (int)(dY);
			rectNewBounds.nRight = (int)(dX + dWidth);
			rectNewBounds.nBottom = (int)(dY + dHeight);
			SetBounds(rectNewBounds);
		}
		
		/// <summary>
		/// A caption drag starts only with a valid start point, no caption button hit now or at the
		/// press, the left button held, HTCAPTION as the hit result, and at least 5 screen pixels
		/// of travel on one axis. From (100,100), a move to (103,105) qualifies and (104,104) does
		/// not.
		/// </summary>
		internal virtual bool CanMove(MouseEventArgs e)
		{
			if (this.WindowState == WindowState.Minimized)
			{
				return false;
			}
			if (this.LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
			{
				return false;
			}
			if (this.HitButtonIDWhenLeftButtonPressed != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
			{
				return false;
			}
			Point ptLeftButtonDown = m_ptLeftButtonDownCursorPosAtScreen;
			bool bInValidPoint = MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDown);
			if (bInValidPoint)
			{
				return false;
			}
			if (this.LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
			{
				return false;
			}
			Point ptCurrent = TallaTorUtil.ConvertPointToScreenCoord(this, e.GetPosition(this));
			double dX = Math.Abs(ptCurrent.X - ptLeftButtonDown.X);
			double dY = Math.Abs(ptCurrent.Y - ptLeftButtonDown.Y);
			if (e.LeftButton == MouseButtonState.Pressed && HitResult == HitTestValues.HTCAPTION && !bInValidPoint)
			{
				if (dX >= 5 || dY >= 5)
				{
					return true;
				}
			}
			return false;
		}

		internal int HitResult
		{
			get
			{
				return m_nHitResult;
			}
			set
			{
				m_nHitResult = value;
			}
		}

		internal Point LeftButtonDownCursorPosAtScreen
		{
			get
			{
				return m_ptLeftButtonDownCursorPosAtScreen;
			}
			set
			{
				m_ptLeftButtonDownCursorPosAtScreen = value;
			}
		}

		internal Point LeftButtonDownWindowPosAtScreen
		{
			get
			{
				return m_ptLeftButtonDownWindowPosAtScreen;
			}
			set
			{
				m_ptLeftButtonDownWindowPosAtScreen = value;
			}
		}

		[Browsable(false)]
		internal CAPTION_BUTTONS_ID LastHitButtonID
		{
			get
			{
				return m_nLastHitButtonID;
			}
			// Ignores unchanged values and any change while there is no frame or the window is not
			// visible. Otherwise the old and new buttons are repainted. Over a button the hover
			// timer restarts, shorter when a tooltip is already up; with no button the tooltip
			// hides.
			set
			{
				if (m_nLastHitButtonID == value)
				{
					return;
				}
				if (MDIFrame == null || this.Visibility != Visibility.Visible)
				{
					return;
				}
				CAPTION_BUTTONS_ID nOldID = LastHitButtonID;
				m_nLastHitButtonID = value;
				if (nOldID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
				{
					MDIFrame.InvalidateCaptionButton(nOldID);
				}
				if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
				{
					MDIFrame.InvalidateCaptionButton(LastHitButtonID);
					CreateMouseHoverTimer(ToolTipControl.Parent != null ? m_nChangeToolTipTimerInterval : m_nHoverTimerInterval);
				}
				else
				{
					ToolTipControl.Hide();
				}
			}
		}

		[Browsable(false)]
		internal CAPTION_BUTTONS_ID HitButtonIDWhenLeftButtonPressed
		{
			get
			{
				return m_nHitButtonIDWhenLeftButtonPressed;
			}
			set 
			{
				m_nHitButtonIDWhenLeftButtonPressed = value;
			}
		}

		/*
		 * True while the window is being moved,
		 * false otherwise
		 */
		private bool DuringMovingWindow
		{
			get
			{
				return m_bDuringMovingWindow;
			}
			set
			{
				m_bDuringMovingWindow = value;
			}
		}

		/*
		 * True while the left button is down
		 */
		internal bool LeftButtonDown
		{
			get
			{
				return m_LeftButtonDown;
			}
			set
			{
				m_LeftButtonDown = value;
			}
		}

		[Browsable(false)]
		internal bool FirstLayoutDone
		{
			get
			{
				return m_bFirstLayoutDone;
			}
			set
			{
				m_bFirstLayoutDone = value;
			}
		}
		
		[Browsable(false)]
		internal FlexUISettings Settings
		{
			get
			{
				return m_Settings;
			}
			// Also points MDIWindowSettings at the new settings' window settings, keeping the two
			// properties in step.
			set
			{
				m_Settings = value;
				MDIWindowSettings = m_Settings.MDIWindowSettings;
			}
		}
		
		[Browsable(false)]
		internal FlexMDIWindowSettings MDIWindowSettings
		{
			get
			{
				return m_MDIWindowSettings;
			}
			set
			{
				m_MDIWindowSettings = value;
			}
		}

		[Browsable(false)]
		internal bool ActiveApp
		{
			get
			{
				return m_bActiveApp;
			}
			set
			{
				m_bActiveApp = value;
			}
		}

		[Browsable(false)]
		internal SyronixMDIFrame MDIFrame
		{
			get
			{
				return m_MDIFrame;
			}
			set
			{
				m_MDIFrame = value;
			}
		}
		
		/// <summary>
		/// The four frame sizes are 1 pixel when maximized and the system frame border otherwise.
		/// OnNcCalcSize, RecalculateLayout and ArrangeOverride all use them, so they have to agree.
		/// </summary>
		internal int GetTopFrameHeight()
		{
			if (this.WindowState == WindowState.Maximized)
			{
				return 1;
			}
			return (int)SystemInformation.FrameBorderSize.Height;
		}

		internal int GetBottomFrameHeight()
		{
			if (this.WindowState == WindowState.Maximized)
			{
				return 1;
			}
			return (int)SystemInformation.FrameBorderSize.Height;
		}

		internal int GetLeftFrameWidth()
		{
			if (this.WindowState == WindowState.Maximized)
			{
				return 1;
			}
			return (int)SystemInformation.FrameBorderSize.Width;
		}

		internal int GetRightFrameWidth()
		{
			if (this.WindowState == WindowState.Maximized)
			{
				return 1;
			}
			return (int)SystemInformation.FrameBorderSize.Width;
		}
		
		/// <summary>
		/// Appends the active document's title in brackets unless that document is minimized,
		/// giving a caption like "TallaTor - [Report]".
		/// </summary>
		internal string CompositeTitle
		{
			get
			{
				string newTitle = Title;
				FlexDocument pDoc = TallaTorDockingManager.ActiveDocument;
				if (pDoc != null && pDoc.DocumentState != WindowState.Minimized)
				{
					newTitle += " - [" + pDoc.Title + "]";
				}
				return newTitle;
			}
		}

		/// <summary>
		/// Hides Window.Title. Setting it stores the plain title, writes it to the base title, and
		/// then UpdateTitle replaces the base title with the composite once the window has loaded.
		/// </summary>
		[Localizability(LocalizationCategory.Title)]
		public string Title
		{
			get
			{
				return m_csAppTitle;
			}
			set
			{
				if (m_csAppTitle == value)
				{
					return;
				}
				m_csAppTitle = value;
				base.Title = m_csAppTitle;
				UpdateTitle();
			}
		}

		internal bool AppLoaded
		{
			get
			{
				return m_bAppLoaded;
			}
		}
		
		internal Point WindowLocation_UnDockedAtScreenCoord
		{
			get
			{
				return m_ptWindowLocation_UnDockedAtScreenCoord;
			}
			set
			{
				m_ptWindowLocation_UnDockedAtScreenCoord = value;
			}
		}
		
		//Same with window's WindowState property
		new public WindowState WindowState
		{
			get
			{
				return m_nWindowState;
			}
			set
			{
				// The requested state is always recorded as pending. Before the first layout that
				// is all; DoFirstShow applies it later.
				m_nPendingWindowState = value;
				if (FirstLayoutDone == false)
				{
					return;
				}
				// Equal states are skipped except during the first layout. The previous state is
				// kept so OnActivateApp can restore it after a minimize.
				if (m_nWindowState == value && DuringDoFirstLayoutInit == false)
				{
					return;
				}
				m_nPreWindowState = m_nWindowState;
				m_nWindowState = m_nPendingWindowState;
				switch(m_nWindowState)
				{
					case WindowState.Maximized:
					{
						// A maximized window stays base Normal with bounds that fill its monitor
						// less a 1-pixel margin. Here the monitor test allows 10 pixels of slack:
						// on a 1920 primary, a right edge of 1925 still counts as primary. Leaving
						// the minimized state uses the restore rectangle to pick the monitor.
						Rect rcCurBounds = this.Bounds;
						if (m_nPreWindowState == WindowState.Minimized)
						{
							WindowStyle = WindowStyle.SingleBorderWindow;
							rcCurBounds = MDIWindowSettings.RestoreBounds;
						}
						if (rcCurBounds.Right <= SystemInformation.PrimaryScreenWidth + 10)
						{
							SetBounds(1, 1, SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						else if (rcCurBounds.Left > SystemInformation.PrimaryScreenWidth - 10)
						{
							SetBounds(SystemInformation.PrimaryScreenWidth + 1, 1, 
							          SystemInformation.VirtualScreenWidth - SystemInformation.PrimaryScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						else
						{
							SetBounds(1, 1, SystemInformation.VirtualScreenWidth - 2, SystemInformation.PrimaryScreenHeight - 3);
						}
						base.WindowState = WindowState.Normal;
						break;
					}
					case WindowState.Normal:
					{
						SetBounds(MDIWindowSettings.RestoreBounds.Left, MDIWindowSettings.RestoreBounds.Top, MDIWindowSettings.RestoreBounds.Width, MDIWindowSettings.RestoreBounds.Height);
						base.WindowState = WindowState.Normal;
						break;
					}
					case WindowState.Minimized:
					default:
					{
						// Minimizing switches to SingleBorderWindow before the base window is
						// minimized; OnActivated puts the style back to None after restore.
						WindowStyle = WindowStyle.SingleBorderWindow;
						base.WindowState = m_nWindowState;
						break;
					}
				}
				RoutedEventArgs args;
				if (StateChanged != null)
				{
					args = new RoutedEventArgs();
					StateChanged(this, args);
				}
			}
		}

		public StatusBar StatusBar
		{
			get
			{
				if (MDIFrame == null)
				{
					return null;
				}
				return MDIFrame.StatusBar;
			}
			set
			{
				if (MDIFrame == null)
				{
					return;
				}
				MDIFrame.StatusBar = value;
			}
		}
		
		/*
		 * True while the app is closing
		 */
		internal virtual bool MDIClosing
		{
			get
			{
				return m_bMDIClosing;
			}
			set
			{
				m_bMDIClosing = value;
			}
		}

		internal bool SourceInitialized
		{
			get
			{
				return m_bSourceInitialized;
			}
			set
			{
				m_bSourceInitialized = value;
			}
		}

		internal bool FrameInitialized
		{
			get
			{
				return m_bFrameInitialized;
			}
			set
			{
				m_bFrameInitialized = value;
			}
		}

		private FlexDropDownMenu SystemMenu
		{
			get
			{
				return m_SystemMenu;
			}
		}
		
		internal Rect MDIFrameBounds
		{
			get
			{
				return MDIFrame.Bounds;
			}
		}

		internal Rect MDIClientAreaBounds
		{
			get
			{
				return this.MDIClientArea.Bounds;
			}
		}

		internal Rect MDIClientAreaBoundsAtMDIFrame
		{
			get
			{
				return this.MDIClientArea.BoundsAtMDIFrame;
			}
		}
		
		internal Rect MDIDocumentsAreaBounds
		{
			get
			{
				return this.MDIDocumentsArea.Bounds;
			}
		}

		internal Rect MDIDocumentsAreaBoundsAtMDIFrame
		{
			get
			{
				return this.MDIDocumentsArea.BoundsAtMDIFrame;
			}
		}

		internal MDIStatusPanel StatusPanel
		{
			get
			{
				return MDIFrame.StatusPanel;
			}
		}

		internal MDICaptionPanel CaptionPanel
		{
			get
			{
				return MDIFrame.CaptionPanel;
			}
		}

		internal FloatingCaptionPanel FloatingCaptionPanel
		{
			get
			{
				return MDIFrame.FloatingCaptionPanel;
			}
		}

		internal FloatingBottomPanel FloatingBottomPanel
		{
			get
			{
				return MDIFrame.FloatingBottomPanel;
			}
		}

		internal FloatingLeftPanel FloatingLeftPanel
		{
			get
			{
				return MDIFrame.FloatingLeftPanel;
			}
		}

		internal FloatingRightPanel FloatingRightPanel
		{
			get
			{
				return MDIFrame.FloatingRightPanel;
			}
		}

		internal MDILeftPanel LeftPanel
		{
			get
			{
				return MDIFrame.LeftPanel;
			}
		}

		internal MDIRightPanel RightPanel
		{
			get
			{
				return MDIFrame.RightPanel;
			}
		}

		internal MDIBottomPanel BottomPanel
		{
			get
			{
				return MDIFrame.BottomPanel;
			}
		}

		internal FlexPanel GetHitPanel()
		{
			return MDIFrame.GetHitPanel();
		}
		
		internal FlexPanel GetNormalDockedHitPanel()
		{
			return MDIFrame.GetNormalDockedHitPanel();
		}
		
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, VirtualToolStrip hitVirtualToolStrip, int nHitToolBarIndex, bool bClipInvisibleArea)
		{
			return MDIFrame.GetChildToolBarBoundsAtMDIFrame(toolbar, hitVirtualToolStrip, nHitToolBarIndex, bClipInvisibleArea);
		}
		
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nBand, int nBandIndex, bool bClipInvisibleArea)
		{
			return MDIFrame.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
		}

		public FlexMenu MainMenu
		{
			get
			{
				if (MDIFrame == null)
				{
					return null;
				}

				return MDIFrame.MainMenu;
			}
			set
			{
				if (MDIFrame == null)
				{
					return;
				}
				MDIFrame.MainMenu = value;
			}
		}
        
        public FlexRibbonMenu MainRibbonMenu
        {
            get
            {
                if (MDIFrame == null)
                {
                    return null;
                }

                return MDIFrame.MainRibbonMenu;
            }
            set
            {
                if (MDIFrame == null)
                {
                    return;
                }
                MDIFrame.MainRibbonMenu = value;
            }
        }
        
        public SurfaceSlider MainSurfaceSlider
        {
            get
            {
                if (MDIFrame == null)
                {
                    return null;
                }

                return MDIFrame.MainSurfaceSlider;
            }
            set
            {
                if (MDIFrame == null)
                {
                    return;
                }
                MDIFrame.MainSurfaceSlider = value;
            }
        }

		internal MDIDocumentsArea MDIDocumentsArea
		{
			get
			{
				return MDIFrame.MDIDocumentsArea;
			}
		}
		
		internal Size MDIDocumentsAreaSize
		{
			get
			{
				Size size = new Size(MDIFrame.MDIDocumentsArea.Width, MDIFrame.MDIDocumentsArea.Height);
                return size;
			}
		}

		internal MDIClientArea MDIClientArea
		{
			get
			{
				return MDIFrame.MDIClientsArea;
			}
		}
		
		internal Size MDIClientAreaSize
		{
			get
			{
				Size size = new Size(MDIFrame.MDIClientsArea.Width, MDIFrame.MDIClientsArea.Height);
				return size;
			}
		}

		[Browsable(false)]
		private FlexToolTip ToolTipControl
		{
			get
			{
				return m_ToolTip;
			}
			set
			{
				if (value != null && value == null)
				{
					return;
				}
				m_ToolTip = value;
			}
		}
		
		internal virtual string GetButtonToolTipText(CAPTION_BUTTONS_ID nCaptionButtonID)
		{
			MDICaptionButton button = CaptionPanel.GetCaptionButton(nCaptionButtonID);
			if (button != null)
			{
				return button.GetToolTipText();
			}
			return null;
		}
		
		internal double XYRatio
		{
			get
			{
				return 1;
			}
		}
		
		internal Matrix ConvertToScreenMatrix
		{
			get
			{
				return m_ConvertToScreenMatrix;
			}
		}
		
		internal Matrix ConvertFromScreenMatrix
		{
			get
			{
				return m_ConvertFromScreenMatrix;
			}
		}
		
		internal MDICaptionButton SystemButton
		{
			get
			{
				MDICaptionButton pButton = m_MDIFrame.CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
				return pButton;
			}
		}
		
		internal bool DuringDoFirstLayoutInit
		{
			get
			{
				return m_bDuringDoFirstLayoutInit;
			}
			set
			{
				m_bDuringDoFirstLayoutInit = value;
			}
		}

		internal bool DuringRelayOutAll
		{
			get
			{
				return m_bDuringRelayOutAll;
			}
			set
			{
				m_bDuringRelayOutAll = value;
			}
		}
		
		internal ExtendedPanel BottomExtendedPanel
		{
			get
			{
				return MDIFrame.BottomExtendedPanel;
			}
		}
		
		internal ExtendedPanel CaptionExtendedPanel
		{
			get
			{
				return MDIFrame.CaptionExtendedPanel;
			}
		}
		
		internal ExtendedPanel LeftExtendedPanel
		{
			get
			{
				return MDIFrame.LeftExtendedPanel;
			}
		}
		
		internal ExtendedPanel RightExtendedPanel
		{
			get
			{
				return MDIFrame.RightExtendedPanel;
			}
		}
        
		private bool NoAnimate
		{
			get
			{
				return m_bNoAnimate;
			}
			set
			{
				m_bNoAnimate = value;
			}
		}

		/// <summary>
		/// Reads false outside full view, whatever is stored. The setter stores the value in any
		/// view and lays out all documents again.
		/// </summary>
		public bool FitIntoScreen
		{
			get
			{
				if (this.Settings == null || this.Settings.FullView == false)
				{
					return false;
				}
				return this.Settings.FitIntoScreen;
			}
			set
			{
				if (this.Settings == null)
				{
					return;
				}
				this.Settings.FitIntoScreen = value;
				TallaTorDockingManager.LayoutAllDocuments();
			}
		}

		/// <summary>
		/// Defaults to 1 page when no settings exist; setting it lays out all documents again.
		/// </summary>
		public short PagesCount
		{
			get
			{
				if (this.Settings == null)
				{
					return 1;
				}
				return this.Settings.PagesCount;
			}
			set
			{
				if (this.Settings == null)
				{
					return;
				}
				this.Settings.PagesCount = value;
				TallaTorDockingManager.LayoutAllDocuments();
			}
		}
		
		private bool DuringDragDock
		{
			get
			{
				return m_bDuringDragDock;
			}
			set
			{
				m_bDuringDragDock = value;
			}
		}
		
		/// <summary>
		/// NaN when there is no bottom extended panel.
		/// </summary>
		internal double RemainingScrollExtent
		{
			get
			{
				if (this.BottomExtendedPanel == null)
				{
					return double.NaN;
				}
				return ((BottomExtendedPanel)this.BottomExtendedPanel).RemainingScrollExtent;
			}
		}
		
		/// <summary>
		/// -1 when there is no frame.
		/// </summary>
		internal long GetVirtualToolStripID(int? nBand, FLEX_DOCKING_ALIGN nDock)
		{
			if (MDIFrame == null)
			{
				return -1;
			}
			return MDIFrame.GetVirtualToolStripID(nBand, nDock);
		}
		
		internal bool DuringImportWorkspace
		{
			get
			{
				return m_bDuringImportWorkspace;
			}
		}

		#endregion Properties

		/// <summary>
		/// Message numbers WndProc handles that Win32Functions does not define.
		/// </summary>
		private const int WM_FONTCHANGE = 0x001D;
		private const int WM_NCUAHDRAWCAPTION = 0x00AE;

		private string m_csAppTitle = "TallaTor";

        /// <summary>
        /// -1 means no hit-test result yet; OnMouseMove and Reinitialize reset to it.
        /// </summary>
        protected int m_nHitResult = -1;
		
		/// <summary>
		/// Hover periods in milliseconds for the caption-button tooltip timer: the first hover, and
		/// switching while a tooltip is shown.
		/// </summary>
		private int m_nHoverTimerInterval = 500;
        private int m_nChangeToolTipTimerInterval = 50;

		protected CAPTION_BUTTONS_ID m_nLastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

		private CAPTION_BUTTONS_ID m_nHitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
		
		/// <summary>
		/// NaN until the first press. After each release they are set through MathUtil's
		/// invalid-point marker, which CanMove checks.
		/// </summary>
		private Point m_ptLeftButtonDownCursorPosAtScreen = new Point(double.NaN, double.NaN);
		
		private Point m_ptLeftButtonDownWindowPosAtScreen = new Point(double.NaN, double.NaN);

		private Point m_ptPreviousMousePosWhenHover = new Point(double.NaN, double.NaN);

		/// <summary>
		/// Identity until OnSourceInitialized reads the real DPI transforms, so conversions made
		/// earlier are 1:1.
		/// </summary>
		private Matrix m_ConvertToScreenMatrix = Matrix.Identity;
		
		private Matrix m_ConvertFromScreenMatrix = Matrix.Identity;

		protected Point m_ptWindowLocation_UnDockedAtScreenCoord = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Pending is the last requested state, current is the applied shadow state, and previous
        /// is the one before the last change.
        /// </summary>
        private WindowState m_nPendingWindowState;
        private WindowState m_nWindowState;
        private WindowState m_nPreWindowState;
        
		private FlexUISettings m_Settings = null;
		private FlexMDIWindowSettings m_MDIWindowSettings = null;

		/// <summary>
		/// Shared with the worker threads that wait on its event; each new animation replaces it,
		/// and the dispatcher callbacks clear it.
		/// </summary>
		private AnimatedWindow m_AnimateWindow = null;

		private SyronixMDIFrame m_MDIFrame = null;

		private FlexDropDownMenu m_SystemMenu = null;
		private FlexMenuItem m_MdiWindowListItem = null;
		private FlexMenuItem m_MdiCloseAllWindowsItem = null;
		private FlexMenuItem m_PanelListItem = null;
		private FlexMenuItem m_CloseAllPanelsItem = null;
		private FlexMenuItem m_ToolBarsListItem = null;
		private FlexMenuItem m_CloseAllToolBarsItem = null;
		
		private FlexMenuItem m_CustomizeToolStripMenuItem = null;
		private FlexMenuItem m_ExportLayoutMenuItem = null;
		private FlexMenuItem m_ImportLayoutMenuItem = null;
		private FlexMenuItem m_SaveLayoutMenuItem = null;
		private FlexMenuItem m_ViewStyleMenuItem = null;
		private FlexMenuItem m_NormalStyleMenuItem = null;
		private FlexMenuItem m_FullViewMenuItem = null;
		private FlexMenuItem m_SearchMenuItem = null;
		private FlexMenuItem m_FitIntoWindowMenuItem = null;
		private FlexMenuItem m_PagesCountMenuItem = null;
		private FlexMenuItem m_ThemesMenuItem = null;
		private FlexToolTip m_ToolTip = null;

		private HelpPanel m_HelpPanel = null;
		private SearchPanel m_SearchPanel = null;

		private ImportWorkspaceDlg m_ImportLayoutDlg = null;
		private ExportWorkspaceDlg m_ExportLayoutDlg = null;

		private System.Threading.Timer m_MouseHoverTimer;

		/// <summary>
		/// Window size in pixels from the last WM_NCCALCSIZE; RecalculateLayout draws nothing while
		/// these are 0.
		/// </summary>
		private double m_dWidth = 0;
		private double m_dHeight 	= 0;

		protected bool m_bNoAnimate = false;
		
		// True if MainWindow is active
		private bool m_bActiveApp = false;

		// True if MainWindow is moving
		private bool m_bDuringMovingWindow = false;

		// True if left button is down
		private bool m_LeftButtonDown = false;
		
		private bool m_bFirstLayoutDone;

		// True if the window has been loaded
		private bool m_bAppLoaded = false;

		// True if MDIApp almost closing.
		private bool m_bMDIClosing = false;

		/*
		 * True if source of the MainWindow has been initialized
		 * False otherwise
		 */
		private bool m_bSourceInitialized = false;
		/*
		 * True if the frame of the MainWindow is initialized
		 * False otherwise
		 */
		private bool m_bFrameInitialized = false;
		private bool m_bDuringDoFirstLayoutInit = false;
		private bool m_bDuringRelayOutAll = false;
		
		/// <summary>
		/// True between WM_STYLECHANGING and WM_STYLECHANGED; OnWindowPosChanging hides the window
		/// meanwhile.
		/// </summary>
		private bool m_bStyleChanging = false;

		private bool m_bDuringDragDock = false;

		/// <summary>
		/// Set only for the duration of ImportWorkspace; InitialLayoutContent reads it to skip the
		/// customization first-layout call.
		/// </summary>
		private bool m_bDuringImportWorkspace = false;
	}
}
