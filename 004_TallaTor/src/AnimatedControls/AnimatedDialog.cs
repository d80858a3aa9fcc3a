/*
 * Animates a borderless, semi-transparent, topmost window from one screen rectangle to another and
 * closes it when done. Animated stores the source and target, picks a step count, starts a
 * thread-pool timer and shows the window. Each tick queues DoAnimation on the MDI parent's
 * dispatcher, and DoAnimation increments AnimationStep. The AnimationStep setter interpolates and
 * applies the bounds through Win32 window placement, then tears the animation down after the last
 * step. Event stays reset while an animation runs, and m_bWaiting keeps at most one step queued at
 * a time.
 */
using System;
using TallaTor;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows;

namespace TallaTor.AnimatedControls
{
	[DesignTimeVisible(false)]
	internal class AnimatedDialog : Window
	{
		/// <summary>
		/// Null when no animation runs; both the tick handler and CreateAnimationTimer test for
		/// that.
		/// </summary>
		private Timer m_AnimationTimer = null; 
		private int m_nAnimationStep = 0;
		private int m_nMaxAnimationSteps = -1;
		private int m_nLimitMaxAnimationSteps = 20;
		/// <summary>
		/// Set when a tick queues a step and cleared when the setter finishes it, so ticks arriving
		/// in between are dropped instead of piling up dispatcher calls.
		/// </summary>
		private bool m_bWaiting = false;
		private bool m_bIsAnimating = false;
		/// <summary>
		/// Starts signaled; Animated resets it and DestroyAnimationTimer sets it again.
		/// </summary>
		private ManualResetEvent m_Event = new ManualResetEvent(true);
		/// <summary>
		/// Used by the timer as both its due time and its period, in milliseconds.
		/// </summary>
		private int m_nMaxAnimationTimeInterval = 5;
        /// <summary>
        /// Pixels of corner travel per step when Animated derives the step count.
        /// </summary>
        private int m_nStepDistance = 15;
        private Rect m_rectBounds = Rect.Empty;
        private Rect m_rectSourceBounds;
        private Rect m_rectTargetBounds;

		/// <summary>
		/// Builds a chrome-less window at 0.3 opacity, owned by the MDI parent. It never takes
		/// activation and starts at zero size, so nothing shows until bounds are applied.
		/// </summary>
		public AnimatedDialog()
		{
			Focusable = true;
			IsEnabled = true;
			Opacity = 0.3;

			Owner = TallaTorDockingManager.MDIParent;
			WindowStyle = System.Windows.WindowStyle.None;
			WindowState = System.Windows.WindowState.Normal;
			ShowActivated = false;
			ShowInTaskbar = false;
			IsEnabled = false;
			Focusable = false;
			Topmost = true;
			Background = new SolidColorBrush( System.Windows.Media.Colors.WhiteSmoke );
			AllowsTransparency = true;
            Width = 0;
            Height = 0;
		}

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

		internal bool IsAnimating
		{
			set
			{
				m_bIsAnimating = value;
			}
			get
			{
				return m_bIsAnimating;
			}
		}

		/// <summary>
		/// Returns early if a timer exists, so a second tick source is never started.
		/// </summary>
		private void CreateAnimationTimer()
		{
			if (m_AnimationTimer != null)
			{
				return;
			}

			TimerCallback timercallbackDelegate = new TimerCallback(AnimationTimer_Elapsed) ;
			m_AnimationTimer = new Timer(timercallbackDelegate);
			m_AnimationTimer.Change(Convert.ToInt32(m_nMaxAnimationTimeInterval), Convert.ToInt32(m_nMaxAnimationTimeInterval));
		}

		/// <summary>
		/// The null check makes a repeated call a no-op.
		/// </summary>
		private void DestroyAnimationTimer()
		{
			if (m_AnimationTimer == null)
			{
				return;
			}

            AnimationTimer.Change(-1, -1);
            AnimationTimer.Dispose();
			m_AnimationTimer = null;
            IsAnimating = false;
            Event.Set();
            Close();
		}

		internal Timer AnimationTimer
		{
			get
			{
				return m_AnimationTimer;
			}
		}

		internal int AnimationStep
		{
			get
			{
				return m_nAnimationStep;
			}
			// Runs on the dispatcher thread. The run ends when the step reaches MaxAnimationSteps
			// or drops to zero or below, and m_bWaiting is cleared only afterwards, which lets the
			// next tick queue a step.
			set
			{
                m_nAnimationStep = value;

                UpdateBounds();

                if ( ( m_nAnimationStep >= MaxAnimationSteps ) || ( m_nAnimationStep <= 0 ) )
                {
                    DestroyAnimationTimer();
                }

				m_bWaiting = false;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. Send priority puts the step ahead of other queued
		/// dispatcher work.
		/// </summary>
		protected void AnimationTimer_Elapsed (System.Object sender)
		{
			if ( m_bWaiting || m_AnimationTimer == null )
			{
				return;
			}

			m_bWaiting = true;
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Send, (Action) ( () => DoAnimation(this) ) );
		}

		static internal void DoAnimation( AnimatedDialog animatedDoc)
		{
			animatedDoc.AnimationStep += 1;
		}

		internal ManualResetEvent Event
		{
            get
			{
				return m_Event;
			}
		}

		internal IntPtr Handle
		{
			get
			{
				HwndSource hwndSrc = PresentationSource.FromVisual(this) as HwndSource;
				// Zero until the window has an HwndSource.
				if (hwndSrc == null)
					return IntPtr.Zero;

				return hwndSrc.Handle;
			}
		}

        /// <summary>
        /// Reads the current placement first, so only the normal-position rectangle changes.
        /// </summary>
        protected void SetBounds( RECT rectNewBounds )
        {
			IntPtr hWnd = Handle;
			WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
			wp.length = (uint)Marshal.SizeOf(wp);
			Win32Functions.GetWindowPlacement(hWnd, ref wp);
			wp.rcNormalPosition.nLeft = rectNewBounds.nLeft;
			wp.rcNormalPosition.nRight = rectNewBounds.nRight;
			wp.rcNormalPosition.nTop = rectNewBounds.nTop;
			wp.rcNormalPosition.nBottom = rectNewBounds.nBottom;
			Win32Functions.SetWindowPlacement(hWnd, ref wp);
        }

		protected void SetBounds( Rect rectBounds )
		{
			RECT rectNewBounds = new RECT();
			// Each edge is truncated to int, for example Left 10.7 becomes 10.
			rectNewBounds.nLeft = (int) rectBounds.Left;
			rectNewBounds.nTop  = (int) rectBounds.Top;
			rectNewBounds.nRight = (int) rectBounds.Right;
			rectNewBounds.nBottom = (int) rectBounds.Bottom;
			SetBounds( rectNewBounds );
		}

		internal Rect Bounds
		{
			get
			{
				// Hack: WindowBdounds = Microsoft's word for the visible portion of the screen where a window can be moved
				// For use on W7, an env with mulitple screens & touchscreens
				BindingFlags eFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Instance;
				Type typeOfWindow = typeof(Window);
				PropertyInfo piToGet = typeOfWindow.GetProperty("WindowBounds", eFlags);
				// The value is copied into unmanaged memory and read back as RECT, which relies on
				// both structs sharing a layout.
				object objRect = piToGet.GetValue(this, null);
				RECT top = new RECT();
				IntPtr intptr = Marshal.AllocHGlobal(Marshal.SizeOf(top));
				Marshal.StructureToPtr(objRect, intptr, false);
				top = (RECT)Marshal.PtrToStructure(intptr, typeof(RECT));
				Marshal.FreeHGlobal(intptr);
				Rect rect = new Rect(top.nLeft, top.nTop, top.nRight - top.nLeft, top.nBottom - top.nTop);
				return rect;
			}
		}

		/// <summary>
		/// Each of left, top, width and height moves from source to target by the fraction
		/// step/max. For example, step 5 of 20 gives 0.25, so a left edge going from 100 to 300
		/// lands at 150.
		/// </summary>
		private void UpdateBounds()
		{
			int nSteps = MaxAnimationSteps;
			double dCur = AnimationStep/ Convert.ToDouble(nSteps);

			double dWidth = ( m_rectSourceBounds.Width ) + ( ( m_rectTargetBounds.Width  - m_rectSourceBounds.Width ) * dCur );
			double dHeight = ( m_rectSourceBounds.Height )+ ( ( m_rectTargetBounds.Height - m_rectSourceBounds.Height ) * dCur );
			double dLeft = ( m_rectSourceBounds.Left ) + ( ( m_rectTargetBounds.Left - m_rectSourceBounds.Left ) * dCur );
			double dTop = ( m_rectSourceBounds.Top ) + ( ( m_rectTargetBounds.Top - m_rectSourceBounds.Top ) * dCur );
                        
			// A negative interpolated size leaves the window where it is for this step.
			if( dWidth < 0.0 || dHeight < 0.0 )
			{
				return;
			}

			System.Windows.Point topleft = new System.Windows.Point( dLeft, dTop );
			Rect rect = new Rect( topleft, new System.Windows.Size( dWidth, dHeight ) );
			SetBounds( rect );
		}

		internal void Animated ( Rect rectOldBounds, Rect rectNewBounds )
		{
			// A call during a running animation is dropped, not queued.
			if ( IsAnimating )
			{
				return;
			}

            if ( !rectNewBounds.IsEmpty )
            {
                // Keeps the target's top edge from going above 0.
                rectNewBounds.Y = Math.Max(0, rectNewBounds.Y);
            }

            // Make sure no shader grid is going to be created while animation is in work
            m_Event.Reset();

			IsAnimating = true;

			TallaTorDockingManager.ResetAllShaderPanels();

			m_rectSourceBounds = rectOldBounds;
			m_rectTargetBounds = rectNewBounds;

			// The step count comes from the larger corner travel divided by m_nStepDistance, and
			// always ends between 15 and 20. For example, a top-left corner moving 150 px gives
			// 10, which is raised to 15; a bottom-right corner moving 450 px gives 30, which is
			// capped to 20.
			if (!m_rectSourceBounds.IsEmpty && !m_rectTargetBounds.IsEmpty)
			{
				double dLength = Math.Sqrt((m_rectSourceBounds.Left - m_rectTargetBounds.Left) * (m_rectSourceBounds.Left - m_rectTargetBounds.Left) + (m_rectSourceBounds.Top - m_rectTargetBounds.Top) * (m_rectSourceBounds.Top - m_rectTargetBounds.Top));
				MaxAnimationSteps = (int)(dLength / m_nStepDistance);
				MaxAnimationSteps = Math.Min(MaxAnimationSteps, m_nLimitMaxAnimationSteps);
				MaxAnimationSteps = Math.Max(MaxAnimationSteps, m_nStepDistance);

				dLength = Math.Sqrt((m_rectSourceBounds.Right - m_rectTargetBounds.Right) * (m_rectSourceBounds.Right - m_rectTargetBounds.Right) + (m_rectSourceBounds.Bottom - m_rectTargetBounds.Bottom) * (m_rectSourceBounds.Bottom - m_rectTargetBounds.Bottom));
				MaxAnimationSteps = Math.Max((int)(dLength / m_nStepDistance), MaxAnimationSteps);
				MaxAnimationSteps = Math.Min(MaxAnimationSteps, m_nLimitMaxAnimationSteps);

				// Places the window at the source before it is shown.
				SetBounds(m_rectSourceBounds);
			}
			else
			{
				// With either rectangle empty no distance can be measured, so the 20-step cap is
				// used.
				MaxAnimationSteps = m_nLimitMaxAnimationSteps;
			}
			// Written to the field directly, so the setter's bounds update and end check do not
			// run for step 0.
			m_nAnimationStep = 0;

			CreateAnimationTimer();
			this.Show();
		}

		internal int MaxAnimationSteps
		{
			set
			{
				m_nMaxAnimationSteps = value;
			}
			get
			{
				return m_nMaxAnimationSteps;
			}
		}
	};
}
