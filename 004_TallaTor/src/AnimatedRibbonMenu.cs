/*
 * Drives a step-based slide of docking panels, auto-hide bars and virtual tool strips, whose ID
 * lists are handed in by Animated. A thread-pool timer ticks every few milliseconds, and each tick
 * posts one step to the main window's dispatcher, where the AnimationStep setter moves the items
 * through TallaTorDockingManager. ReverseAnimate flips the direction so steps count back down from
 * where the animation stands. When the step reaches MaxAnimationSteps or falls to zero, the timer
 * is torn down and the manager's animation state is restored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using TallaTor;
using System.Windows.Threading;
using System.Threading;
using System.ComponentModel;

namespace TallaTor
{	
	[DesignTimeVisibleAttribute(false)]
	internal class AnimatedRibbonMenu
	{
		private FlexRibbonMenu          m_AssociatedRibbonMenu;
		private Timer                   m_AnimationTimer;
		private int                     m_nAnimationStep;
		private bool                    m_bIsAnimating;
		
		private bool                    m_bReverse;
		#region AssitantingComponent 
		private System.Collections.Generic.List<long> m_lsTranslatedPanelIDs;
		private System.Collections.Generic.List<long> m_lsTranslatedAutoHidenBarIDs;
		private System.Collections.Generic.List<long> m_lsTranslatedVirtualToolStripIDs; 
		#endregion

		private int                     m_nMaxAnimationSteps  =	TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
		/// <summary>
		/// Due time and period of the timer, in milliseconds.
		/// </summary>
		private int                     m_nMaxAnimationTimeInterval = 10; 
		/// <summary>
		/// Gate that lets only one posted step be pending at a time. A tick clears it when it posts
		/// a step, and the step setter sets it again. It starts true so the first tick can post.
		/// </summary>
		private Boolean                 m_bAnimationCycleExecuted   = true;
		
		public AnimatedRibbonMenu(FlexRibbonMenu parentRibbonMenu)
		{
			this.m_AssociatedRibbonMenu         = parentRibbonMenu;
			
			ResourcesManager.ThemeChanged      += new ResourcesManager.ThemeChangedEventHandler(this.Resource_ThemeChanged);
		}
		
		/// <summary>
		/// Because the step setter checks against MaxAnimationSteps, a theme change during a run
		/// alters when that run ends.
		/// </summary>
		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			this.MaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
		}
		
		internal bool IsAnimating
		{
			set { m_bIsAnimating = value; } get { return m_bIsAnimating; }
		}
		
		private void CreateAnimationTimer()
		{
			if (m_AnimationTimer != null) return;
			
			TimerCallback    timerCallback = new TimerCallback(AnimationTimer_Elapsed);
			m_AnimationTimer               = new Timer(timerCallback);
			// The timer starts ticking after one interval and repeats every interval until
			// DestroyAnimationTimer stops it.
			m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
		}
		
		private void DestroyAnimationTimer()
		{
			if (m_AnimationTimer == null) return;

			// A due time and period of -1 stop the timer before it is disposed, so no new ticks
			// start.
			AnimationTimer.Change(-1, -1);
			AnimationTimer.Dispose();
			m_AnimationTimer            = null;
			IsAnimating                 = false;
			TallaTorDockingManager.DoingAnimation = false;
			// In full view, the translations are stopped and the ID lists dropped, then the
			// floating caption panel is laid out again if it is attached.
			if (TallaTorDockingManager.Settings.FullView)
			{
				TallaTorDockingManager.StopAnimatedVirtualToolStrips(m_lsTranslatedVirtualToolStripIDs);
				TallaTorDockingManager.StopAnimatedPanels(m_lsTranslatedPanelIDs);
				TallaTorDockingManager.StopAnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs);

				 m_lsTranslatedPanelIDs = null;
				 m_lsTranslatedAutoHidenBarIDs = null;
				 m_lsTranslatedVirtualToolStripIDs = null;

				 if (TallaTorDockingManager.MDIParent.FloatingCaptionPanel.Parent != null)
				 {
					 TallaTorDockingManager.MDIParent.FloatingCaptionPanel.NeedRelayout = true;
					 TallaTorDockingManager.MDIParent.FloatingCaptionPanel.ReloadPanels();
					 TallaTorDockingManager.MDIParent.FloatingCaptionPanel.UpdateSize(false);
					 TallaTorDockingManager.MDIParent.FloatingCaptionPanel.LayoutChildren();
				 }
				 
				
			}

			// Undoes the ResetAllShaderPanels done when the animation began.
			TallaTorDockingManager.RestoreAllShaderPanels();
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
			set
			{
				m_nAnimationStep = value;
				
				
				// Bounds move before the end check, so the last step is still applied.
				UpdateBounds();
				
				// Example: with MaxAnimationSteps at 10, a forward run moves through steps 1 to 10
				// and stops at 10. A reverse run stops when it reaches 0.
				if (m_nAnimationStep >= this.MaxAnimationSteps || m_nAnimationStep <= 0)
				{
					this.DestroyAnimationTimer();
					m_nAnimationStep = 0;
				}
				m_bAnimationCycleExecuted = true;
			} get { return m_nAnimationStep; }
		}
		
		protected void AnimationTimer_Elapsed(object sender)
		{
			// A tick already queued on the thread pool can arrive after the timer was destroyed,
			// and the null check makes it do nothing.
			if (AnimationTimer == null) return;
			if (! m_bAnimationCycleExecuted) return;
			m_bAnimationCycleExecuted = false;
			
			// Timer callbacks run on a thread-pool thread, so the step is posted to the window's
			// dispatcher, where the UI objects live.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			             	{
					             DoAnimation(this);
				             }));
			
		}
		
		internal static void DoAnimation(AnimatedRibbonMenu animatedMenu)
		{
			
			//While reverse the step is decremented, else incremented.
			if (animatedMenu.Reverse)
			{
				animatedMenu.AnimationStep  -= 1;
			}
			else
			{
				animatedMenu.AnimationStep  += 1;
			}
			
			return;
			
		}

		/// <summary>
		/// Stops at once without a final bounds update.
		/// </summary>
		internal void HideImmediately()
		{
			this.DestroyAnimationTimer();
			m_nAnimationStep = 0;
		}
		
		internal FlexRibbonMenu AssociatedRibbonMenu
		{
			set { m_AssociatedRibbonMenu = value; } get { return m_AssociatedRibbonMenu; }
		}

		private void UpdateBounds()
		{
			if (m_lsTranslatedPanelIDs != null)
				TallaTorDockingManager.AnimatedPanels(m_lsTranslatedPanelIDs, Reverse);

			if (m_lsTranslatedAutoHidenBarIDs != null)
				TallaTorDockingManager.AnimatedAutoHidenBars(m_lsTranslatedAutoHidenBarIDs, Reverse);

			if (m_lsTranslatedVirtualToolStripIDs != null)
				TallaTorDockingManager.AnimatedVirtualToolStrips(m_lsTranslatedVirtualToolStripIDs, Reverse);
		}

		#region AssitantingComponent 
		internal void Animated(System.Collections.Generic.List<long> lsTranslatedPanelIDs, System.Collections.Generic.List<long> lsTranslatedVirtualToolStripIDs, System.Collections.Generic.List<long> lsTranslatedAutoHidenBarIDs)
		{
			// A second call during a run is ignored, so the stored ID lists are not replaced
			// mid-run.
			if (IsAnimating) return;
			Reverse = false;
			IsAnimating = true;
			TallaTorDockingManager.DoingAnimation = true;
			TallaTorDockingManager.ResetAllShaderPanels();
			m_lsTranslatedPanelIDs = lsTranslatedPanelIDs;
			m_lsTranslatedAutoHidenBarIDs = lsTranslatedAutoHidenBarIDs;
			m_lsTranslatedVirtualToolStripIDs = lsTranslatedVirtualToolStripIDs;
			// The step count is read fresh and passed to each Begin call, so those calls and the
			// end check in the AnimationStep setter use the same count.
			MaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
			TallaTorDockingManager.BeginTranslation(lsTranslatedPanelIDs, MaxAnimationSteps);
			TallaTorDockingManager.BeginAuotHidenBarsTranslation(lsTranslatedAutoHidenBarIDs, MaxAnimationSteps);
			TallaTorDockingManager.BeginVirtualToolStripTranslation(lsTranslatedVirtualToolStripIDs, MaxAnimationSteps);

			

			// Starting from 0 means the first forward tick lands on step 1.
			m_nAnimationStep = 0;
			
			CreateAnimationTimer();
		}

		#endregion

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

		
		internal bool Reverse
		{
			get { return m_bReverse; } set { m_bReverse = value; }
		}
		
		internal void ReverseAnimate()
		{
			Reverse            = true;
			// Capping the maximum at the current step makes a reverse run retrace only the steps
			// already taken. For example, reversing at step 4 of 10 sets the maximum to 4, and the
			// run ends after steps 3, 2, 1 and 0.
			this.MaxAnimationSteps = m_nAnimationStep;
		}
	}
}
