/*
 * A borderless, transparent helper window plays a "moving rectangle" animation from a source
 * screen rectangle to a target screen rectangle on behalf of an MDI window. Animated records both
 * rectangles, derives the step count from the distance and shows the window. Loading then triggers
 * StartAnimation, which sizes the window to cover both rectangles and starts a thread-pool timer.
 * Each tick posts one step to the MDI parent's dispatcher, where AnimationStep interpolates the
 * content panel's bounds. After the last step the timer is torn down, waiters on Event are
 * released and the window closes. A Win32 hook keeps the window from showing before its HwndSource
 * exists.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;
using System.Management;
using System.Windows.Interop;
using System.Reflection;

namespace TallaTor
{
	[DesignTimeVisible(false)]
    class AnimatedWindow : Window
    {
        /// <summary>
        /// Starts minimized, not activated, hidden from the taskbar, disabled and transparent, so
        /// it cannot take focus or appear before StartAnimation positions it; WPF requires
        /// WindowStyle.None when AllowsTransparency is true.
        /// </summary>
        public AnimatedWindow(SyronixMDIWindow parentWindow)
        {
            m_AssociatedWindow = parentWindow;
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Minimized;
            this.ShowActivated = false;
            this.ShowInTaskbar = false;
            this.IsEnabled = false;
            this.Focusable = false;
            this.Background = new SolidColorBrush(Colors.Transparent);
            this.AllowsTransparency = true;

            // Show in Animated raises Loaded, so the animation only begins once a shown window has
            // been laid out.
            this.Loaded += new RoutedEventHandler(AnimatedWindow_Loaded);
        }


        void AnimatedWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.StartAnimation();
        }


        /// <summary>
        /// The window covers the union of the source and target rectangles, so later steps only
        /// move the inner panel and never resize the OS window. Example: source (0,0,100,100) and
        /// target (200,50,300,200) give X=0, Y=0, right=max(100,500)=500, bottom=max(100,250)=250,
        /// so the window is 500x250.
        /// </summary>
        protected void StartAnimation()
        {
            // this call is a must!
            TallaTorDockingManager.ResetAllShaderPanels();

            // give the animated window the position of the biggest window (two once) to avoid desktop flickering!
            Rect rectWindow = new Rect();
            rectWindow.X = Math.Min(m_rectSourceBoundsAtScreen.X, m_rectTargetBoundsAtScreen.X);
            rectWindow.Y = Math.Min(m_rectSourceBoundsAtScreen.Y, m_rectTargetBoundsAtScreen.Y);
            double nRight = Math.Max(m_rectSourceBoundsAtScreen.Right, m_rectTargetBoundsAtScreen.Right);
            double nBottom = Math.Max(m_rectSourceBoundsAtScreen.Bottom, m_rectTargetBoundsAtScreen.Bottom);
            rectWindow.Width = nRight - rectWindow.X;
            rectWindow.Height = nBottom - rectWindow.Y;
            SetBoundsAtScreenCoord(rectWindow);
            // Bounds go through the window placement first, and only then is the window restored
            // from Minimized, so it appears directly at the union rectangle.
            this.WindowState = WindowState.Normal;

            // create the content
            if (m_Content == null)
            {
                m_Content = new AnimatedWindowContent();
                m_Content.Opacity = 0.3;
            }

            this.Content = m_Content;
            // The panel starts exactly on the source rectangle; the screen coordinates are
            // converted to the window's client space inside the panel.
            m_Content.SetBoundsAtScreenCoord(m_rectSourceBoundsAtScreen);
            // start animation
            m_nAnimationStep = 0;
            // Returns without starting a new timer if one already exists.
            this.CreateAnimationTimer();
        }

        internal bool IsAnimating
        {
            get
            {
                return m_bIsAnimating;
            }
            set
            {
                m_bIsAnimating = value;
            }
        }
        #region Animation
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TimerCallback callback = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(callback);
            // The first tick fires after 20 ms and then every 20 ms; UpdateBounds later changes
            // this period on every step.
            this.m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// Runs once when the last step is reached. It stops and disposes the timer, clears
        /// IsAnimating, signals Event so waiters resume, clears the docking manager flag, restores
        /// the shader panels, unhooks Loaded and closes the window. Change(-1, -1) disables the
        /// timer before it is disposed.
        /// </summary>
        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            this.AnimationTimer.Change(-1, -1);
            this.AnimationTimer.Dispose();
            m_AnimationTimer = null;

            this.IsAnimating = false;

            this.Event.Set();

            TallaTorDockingManager.DoingAnimation = false;
            // restore all shader panels
            TallaTorDockingManager.RestoreAllShaderPanels();
            this.Loaded -= new RoutedEventHandler(AnimatedWindow_Loaded);
            this.Close();
        }

        internal System.Threading.Timer AnimationTimer
        {
            get
            {
                return m_AnimationTimer;
            }
        }

        /// <summary>
        /// Setting the step drives the animation: UpdateBounds runs first, then any value at or
        /// above MaxAnimationSteps, or at or below zero, ends the run. Setting the flag at the end
        /// lets the timer post the next step.
        /// </summary>
        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                m_nAnimationStep = value;
                this.UpdateBounds();
                if (m_nAnimationStep >= MaxAnimationSteps || m_nAnimationStep <= 0)
                {
                    this.DestroyAnimationTimer();
                    m_nAnimationStep = 0;
                }
                m_bAnimationCycleExecuted = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. While a posted step has not yet executed, later ticks
        /// return early, so steps do not pile up in the dispatcher queue.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (AnimationTimer == null)
                return;

            if (!m_bAnimationCycleExecuted)
                return;

            m_bAnimationCycleExecuted = false;

            // UI objects must be touched on the dispatcher thread; Send is the highest dispatcher
            // priority.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(() =>
                {
                    AnimatedWindow.DoAnimation(this);
                }));
		}

		static internal void DoAnimation(AnimatedWindow animatedWindow)
		{
			// The increment goes through the AnimationStep setter, which does the layout and the
			// end check.
			animatedWindow.AnimationStep++;
		}

		    /// <summary>
        /// adapts the bounds (size) of the animated window according to the current animation step
        /// </summary>
        private void UpdateBounds()
        {
            // Progress fraction from 0 to 1. Example: step 5 of 10 gives 0.5, so a width going
            // from 100 to 300 becomes 100 + 200 * 0.5 = 200.
            double dbAnimationProcess = (double)(AnimationStep) / (double)(MaxAnimationSteps);
            
            double dbNewWidth = m_rectSourceBoundsAtScreen.Width + ((m_rectTargetBoundsAtScreen.Width - m_rectSourceBoundsAtScreen.Width) * dbAnimationProcess);
            double dbNewHeight = m_rectSourceBoundsAtScreen.Height + ((m_rectTargetBoundsAtScreen.Height - m_rectSourceBoundsAtScreen.Height) * dbAnimationProcess);
            double dbNewLeft = m_rectSourceBoundsAtScreen.Left + ((m_rectTargetBoundsAtScreen.Left - m_rectSourceBoundsAtScreen.Left) * dbAnimationProcess);
            double dbNewTop = m_rectSourceBoundsAtScreen.Top + ((m_rectTargetBoundsAtScreen.Top - m_rectSourceBoundsAtScreen.Top) * dbAnimationProcess);
            
            // A negative interpolated size skips the whole step, including the panel move and the
            // hiding of the MDI window.
            if (dbNewWidth < 0 || dbNewHeight < 0)
                return;
            // slow down from times to time
            if (this.AnimationTimer != null)
            {
                // The period grows with progress, so steps come fast at first and slow down near
                // the end. Example: progress 0.5 gives 20 * 0.5 = 10 ms, and progress 0.05 gives
                // 1, which is raised to the 2 ms floor.
                int nChange = Math.Max(2, (int)(m_nMaxAnimationTimeInterval * (dbAnimationProcess)));
                this.AnimationTimer.Change(nChange, nChange);
            }

            Point pLocation = new Point(dbNewLeft, dbNewTop);
            Rect rectBounds = new Rect(pLocation, new System.Windows.Size(dbNewWidth, dbNewHeight));

            m_Content.SetBoundsAtScreenCoord(rectBounds);

            // On the first step the real MDI window is hidden, so only the animated rectangle
            // stays visible while it travels.
            if (this.m_nAnimationStep == 1)
            {
                this.m_AssociatedWindow.Hide();
            }
        }
        #endregion

        /// <summary>
        /// Reset when an animation starts and set in DestroyAnimationTimer, so other code can block
        /// until the run finishes.
        /// </summary>
        internal ManualResetEvent Event
        {
            get
            {
                return m_Event;
            }
        }

        #region Position
        /// <summary>
        /// Entry point. Calls made while a run is active are ignored. The step count comes from the
        /// larger displacement of the top-left and bottom-right corners, one step per 20 pixels,
        /// with at least 10 steps. Example: moving a same-size rectangle by (300,400) gives
        /// sqrt(300² + 400²) = 500, so 25 steps; a 100-pixel move gives 5, which is raised to 10.
        /// </summary>
        internal void Animated(Rect rectOldBoundsAtScreen, Rect rectNewBoundsAtScreen)
        {
            if (IsAnimating)
                return;

            this.IsAnimating = true;

            this.Event.Reset();

            // Cleared again in DestroyAnimationTimer.
            TallaTorDockingManager.DoingAnimation = true;

            // this call is a must!
            TallaTorDockingManager.ResetAllShaderPanels();
            
            m_rectSourceBoundsAtScreen = rectOldBoundsAtScreen;
            m_rectTargetBoundsAtScreen = rectNewBoundsAtScreen;
            
			double distance = Math.Sqrt((rectOldBoundsAtScreen.Left - rectNewBoundsAtScreen.Left) * (rectOldBoundsAtScreen.Left - rectNewBoundsAtScreen.Left) + (rectOldBoundsAtScreen.Top - rectNewBoundsAtScreen.Top) * (rectOldBoundsAtScreen.Top - rectNewBoundsAtScreen.Top));
            distance = Math.Max(distance, Math.Sqrt((rectOldBoundsAtScreen.Right - rectNewBoundsAtScreen.Right) * (rectOldBoundsAtScreen.Right - rectNewBoundsAtScreen.Right) + (rectOldBoundsAtScreen.Bottom - rectNewBoundsAtScreen.Bottom) * (rectOldBoundsAtScreen.Bottom - rectNewBoundsAtScreen.Bottom)));
	
            m_nMaxAnimationSteps = (int)(distance / 20);
            m_nMaxAnimationSteps = Math.Max(10, m_nMaxAnimationSteps);

            this.Show();
        }
		#endregion
		#region MaxAnimationSteps
		internal int MaxAnimationSteps
		{
			get
			{
				return m_nMaxAnimationSteps;
			}
			set
			{
				m_nMaxAnimationSteps = value;
			}
		}
        #endregion
        #region setsize
		/// <summary>
        /// sets the windows bounds
        /// </summary>
        internal virtual void SetBoundsAtScreenCoord(Rect rectNewBoundsAtScreenCoord)
        {
            // Fractional coordinates are truncated toward zero when converted to the integer RECT.
            RECT rectNewBounds = new RECT();
            rectNewBounds.nLeft = (int)(rectNewBoundsAtScreenCoord.X);
            rectNewBounds.nTop = (int)(rectNewBoundsAtScreenCoord.Y);
            rectNewBounds.nRight = (int)(rectNewBoundsAtScreenCoord.Right);
            rectNewBounds.nBottom = (int)(rectNewBoundsAtScreenCoord.Bottom);
            this.SetBounds(rectNewBounds);
        }
        /// <summary>
        /// Writes rcNormalPosition through Get/SetWindowPlacement, which works while the window is
        /// still minimized, as it is when StartAnimation calls this. The call does nothing until an
        /// HWND exists, and Win32 requires length to be set before GetWindowPlacement.
        /// </summary>
        protected void SetBounds(RECT rectNewBounds)
        {
            IntPtr hWnd = this.Handle;
            if (hWnd == IntPtr.Zero)
                return;
            WINDOWPLACEMENT winPlace = new WINDOWPLACEMENT();
            winPlace.length = (uint)Marshal.SizeOf(winPlace);
            Win32Functions.GetWindowPlacement(hWnd, ref winPlace);

            winPlace.rcNormalPosition.nLeft = rectNewBounds.nLeft;
            winPlace.rcNormalPosition.nRight = rectNewBounds.nRight;
            winPlace.rcNormalPosition.nTop = rectNewBounds.nTop;
            winPlace.rcNormalPosition.nBottom = rectNewBounds.nBottom;

            Win32Functions.SetWindowPlacement(hWnd, ref winPlace);
        }
        #endregion

        /// <summary>
        /// Reads the non-public WindowBounds property of Window by reflection and copies the
        /// returned value into a RECT through a temporary unmanaged buffer. Width and height are
        /// then derived as right minus left and bottom minus top.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                IntPtr hWnd = this.Handle;
                // obtain the window bounds from the internal property WindowBounds via reflection
                BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Static 
                                                | BindingFlags.NonPublic| BindingFlags.Public 
                                                | BindingFlags.IgnoreCase ;
                Type type = typeof(Window);
                System.Reflection.PropertyInfo prop = type.GetProperty("WindowBounds", bindFlags);
                object theReturnedObject = prop.GetValue(this, null);
                RECT rcWindowRect = new RECT();

                // Allocate memory for a new structure and get back a pointer to the unmanaged block.
                IntPtr pnt = Marshal.AllocHGlobal(Marshal.SizeOf(rcWindowRect));
                // Tranfer the object to the pointer 'pnt'
                Marshal.StructureToPtr(theReturnedObject, pnt, false);
                // get out the structure
                rcWindowRect = (RECT)Marshal.PtrToStructure(pnt, typeof(RECT));
                // free the memory
                Marshal.FreeHGlobal(pnt);
                Rect rectangle = new Rect((double)rcWindowRect.nLeft, (double)rcWindowRect.nTop, (double)(rcWindowRect.nRight - rcWindowRect.nLeft), (double)(rcWindowRect.nBottom - rcWindowRect.nTop));

                return rectangle;
            }
        }

        /// <summary>
        /// Returns IntPtr.Zero until WPF has created the HwndSource, which happens when the window
        /// is shown.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                if (source == null)
                    return IntPtr.Zero;

                return source.Handle;
            }
        }

        /// <summary>
        /// The flag is set only after the base call, so window-position messages raised during
        /// initialization still have any show request stripped.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            m_ConvertFromScreenMatrix = source.CompositionTarget.TransformFromDevice;
            source.AddHook(new HwndSourceHook(this.WndProc));

            base.OnSourceInitialized(e);
            m_bSourceInitialized = true;
        }
        /// <summary>
        /// as long as the source is not initialized, a request to show the window
        /// is turned into a request to hide it.
        /// </summary>
        protected virtual void OnWindowPosChanging(IntPtr hwnd, int nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            // Both the changing and changed messages reach this method.
            WINDOWPOS wndPos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
            if (!m_bSourceInitialized && (wndPos.flags & Win32Functions.SWP_SHOWWINDOW) != 0)
            {
                // XOR clears SWP_SHOWWINDOW here only because the condition just confirmed the bit
                // is set.
                wndPos.flags = wndPos.flags ^ Win32Functions.SWP_SHOWWINDOW;
                if ((wndPos.flags & Win32Functions.SWP_HIDEWINDOW) == 0)
                    wndPos.flags = wndPos.flags | Win32Functions.SWP_HIDEWINDOW;
            }
            // The structure is written back to lParam in every case, even when nothing was
            // changed.
            Marshal.StructureToPtr(wndPos, lParam, true);
        }
        /// <summary>
        /// Never sets bHandled, so WPF keeps processing every message after the hook.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, Int32 nMsg, IntPtr wParam, IntPtr lParam, ref bool bHandled)
        {
            switch (nMsg)
            {
                case Win32Functions.WM_WINDOWPOSCHANGED:
                case Win32Functions.WM_WINDOWPOSCHANGING:
                    OnWindowPosChanging(hwnd, nMsg, wParam, lParam, ref bHandled);
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        #region Fields
        /// <summary>
        /// Recomputed for each run in Animated.
        /// </summary>
        int m_nMaxAnimationSteps;
        SyronixMDIWindow m_AssociatedWindow;
        AnimatedWindowContent m_Content;

        private System.Threading.Timer m_AnimationTimer;
        /// <summary>
        /// Screen-coordinate endpoints of the current run, set in Animated before Show.
        /// </summary>
        private Rect m_rectSourceBoundsAtScreen;
        private Rect m_rectTargetBoundsAtScreen;
        private int m_nAnimationStep = 0;
        private bool m_bIsAnimating = false;

        /// <summary>
        /// Starts signaled, so waiting code does not block when no animation has run.
        /// </summary>
        private ManualResetEvent m_Event = new ManualResetEvent(true);
        private Matrix m_ConvertFromScreenMatrix = Matrix.Identity;

        /// <summary>
        /// Base timer period in milliseconds; UpdateBounds scales it by progress.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 20;
        /// <summary>
        /// Starts true, so the first tick posts a step.
        /// </summary>
        private bool m_bAnimationCycleExecuted = true;

        private bool m_bSourceInitialized;
        #endregion
    }

	/// <summary>
	/// representes the content of the animated window
	/// </summary>
	[DesignTimeVisible(false)]
    class AnimatedWindowContent : Panel
    {
        /// <summary>
        /// Points the default style lookup at this type; the constructor still turns Focusable off
        /// for each instance.
        /// </summary>
        static AnimatedWindowContent()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedWindowContent), new FrameworkPropertyMetadata(typeof(AnimatedWindowContent)));
			FocusableProperty.OverrideMetadata(typeof(AnimatedWindowContent), new UIPropertyMetadata(true));
		}

        public AnimatedWindowContent()
        {
			// Combined with the 0.3 opacity set in StartAnimation, this gives a translucent blue
			// rectangle.
			this.Background = new SolidColorBrush(Colors.LightSkyBlue);
            this.Focusable = false;
            this.IsEnabled = false;
        }

		/// <summary>
		/// Skips empty, NaN or parentless bounds. Otherwise it fixes Width and Height and arranges
		/// the panel directly at the rectangle in parent coordinates, outside the parent's normal
		/// layout pass.
		/// </summary>
		public void SetBounds(Rect rectBounds)
		{
			if (rectBounds.IsEmpty)
			{
				return;
			}

			if ((this.VisualParent == null) || !(this.VisualParent is Visual))
			{
				return;
			}

			if (rectBounds.IsEmpty || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
			{
				return;
			}

			this.Width = rectBounds.Width;
			this.Height = rectBounds.Height;
            
			this.Arrange(rectBounds);
		}



		#region Position


		/// <summary>
		/// sets the bounds given in screen coordinates,
		/// converted to the coordinates of the parent
		/// </summary>
		internal virtual void SetBoundsAtScreenCoord(Rect rectNewBoundsAtScreenCoord)
		{
			// Does nothing until the panel has a parent, which is why StartAnimation assigns it as
			// the window's content before calling this.
			if (this.Parent == null)
			{
				return;
			}
			
			Visual visualParent = this.Parent as Visual;
			Point ptTopLeftAtClient = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, rectNewBoundsAtScreenCoord.TopLeft);
			System.Windows.Size szSizeAtClient = TallaTorUtil.ConvertSizeFromScreenCoord(rectNewBoundsAtScreenCoord.Size);
			this.SetBounds(new Rect(ptTopLeftAtClient, szSizeAtClient));
		}
		internal virtual Rect Bounds
		{
			get
			{
                return TallaTorUtil.GetBounds(this);
			}
		}
		#endregion

		#region Behaviour
		internal void SetContent(ImageSource imagesource)
		{
			m_ContentImageSource = imagesource;
		}
		#endregion
		/// <summary>
		/// Re-arranges the panel at its current bounds with a fixed size. Width and Height are
		/// returned to NaN afterwards if they were NaN before, so the temporary explicit size does
		/// not stay on the panel.
		/// </summary>
		internal void Refresh()
		{
			Rect rectBounds = this.Bounds;

			if (rectBounds.IsEmpty)
				return;

			bool bWidthNeedsSizeReset = double.IsNaN(this.Width);
			bool bHeighNeedsSizeReset = double.IsNaN(this.Height);

			this.InvalidateMeasure();

			this.Width = rectBounds.Width;
			this.Height = rectBounds.Height;

			this.Arrange(rectBounds);
			if (bWidthNeedsSizeReset)
				this.Width = double.NaN;
			if (bHeighNeedsSizeReset)
				this.Height = double.NaN;
		}

        #region FIELDS
		private ImageSource m_ContentImageSource;
        #endregion
    }
}
