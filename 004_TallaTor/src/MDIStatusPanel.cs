/*
 * Hosts a status bar and the bars of minimized documents along the bottom of the MDI frame, and
 * slides the minimized bars into view while the mouse is over the strip. Mouse moves and leaves
 * set MouseInsideStatusStrip, which arms a show-delay timer whose callback queues ShowHide on the
 * MDI parent's dispatcher. ShowHide adds the minimized bars, grows the panel and starts an
 * animation timer. Each tick moves AnimationStep by one, and its setter recomputes a clip that
 * reveals more or less of the panel from the bottom up. When the step returns to zero the bars are
 * removed and the panel shrinks back to the status strip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace TallaTor
{
	internal class MDIStatusPanel : Panel
	{
		/// <summary>
		/// Current clip shape, replaced by ShowHide and UpdateClipRegion and applied to both Clip
		/// and VisualClip.
		/// </summary>
		private System.Windows.Media.Geometry  m_Geometry ;
		private StatusBar                       m_StatusBar;

		/// <summary>
		/// Created, changed and destroyed only under m_ShowDelayTimerLock, because its callback
		/// runs on a thread-pool thread while the setters run on the UI thread.
		/// </summary>
		private Timer           m_ShowDelayTimer = null;
		private readonly object m_ShowDelayTimerLock = new object();
		private Timer           m_AnimationTimer = null;
		/// <summary>
		/// 0 means only the status strip is uncovered and m_nMaxAnimationSteps means the whole
		/// panel is; each animation tick moves it by one.
		/// </summary>
		private int             m_nAnimationStep;
		private bool            m_bMouseInsideStatusStrip = false;
		private bool            m_bShowingMinimizedBars = false;

		private int				m_nMaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
		/// <summary>
		/// Used as both due time and period of the animation timer, so a full slide of N steps
		/// takes roughly N times 10 ms.
		/// </summary>
		private int				m_nMaxAnimationTimeInterval = 10;    // Milliseconds

		public MDIStatusPanel()
		{
			this.Background = System.Windows.Media.Brushes.Transparent;
			ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
		}

		static MDIStatusPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MDIStatusPanel), new FrameworkPropertyMetadata(typeof(MDIStatusPanel)));
		}

		/// <summary>
		/// Lets Refresh and UpData skip the MDIClosing check when the panel is hosted in a
		/// designer.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
			}
		}

		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			// A running animation compares its step against the new value on its next tick.
			m_nMaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
		}

		internal Rect Bounds
		{
			get
			{
				return TallaTorUtil.GetBounds(this);
			}
		}

		internal Timer ShowDelayTimer
		{
			get
			{
				return m_ShowDelayTimer;
			}
		}

		/// <summary>
		/// Drop shadows on the minimized bars stay off for the whole slide and come back in
		/// DestroyAnimationTimer; a second call while a timer exists only turns shadows off again.
		/// </summary>
		private void CreateAnimationTimer()
		{
			EnableDropShadowEffect(false);

			if (m_AnimationTimer != null)
				return;

			TimerCallback timerCallBack = new TimerCallback(AnimationTimer_Elapsed);
			m_AnimationTimer = new Timer(timerCallBack);

			this.AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
		}

		private void DestroyAnimationTimer()
		{
			EnableDropShadowEffect(true);

			if (this.AnimationTimer == null)
				return;

			this.AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
			this.AnimationTimer.Dispose();
			m_AnimationTimer = null;
		}

		/// <summary>
		/// Calling this while a timer exists restarts it with the new period instead of making a
		/// second timer; because ShowDelayTimer_Elapsed destroys it on its first tick, the period
		/// acts as a single delay.
		/// </summary>
		private void CreateShowDelayTimer(int nPeriod)
		{
			lock (m_ShowDelayTimerLock)
			{
			if (m_ShowDelayTimer != null)
			{
				m_ShowDelayTimer.Change(nPeriod, nPeriod);
				return;
			}

			TimerCallback timerCallBack = new TimerCallback(ShowDelayTimer_Elapsed);
			m_ShowDelayTimer = new Timer(timerCallBack);

			this.ShowDelayTimer.Change(nPeriod, nPeriod);
			}
		}

		private void DestroyShowDelayTimer()
		{
			lock (m_ShowDelayTimerLock)
			{
			if (this.ShowDelayTimer == null)
				return;

			this.ShowDelayTimer.Change(Timeout.Infinite, Timeout.Infinite);
			this.ShowDelayTimer.Dispose();
			m_ShowDelayTimer = null;
			}
		}

		internal Timer AnimationTimer
		{
			get
			{
				return m_AnimationTimer;
			}
		}

		/// <summary>
		/// Each assignment reclips the panel; reaching either end of the range, or having no
		/// parent, stops the animation timer.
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

				UpdateClipRegion();
				if ((m_nAnimationStep >= m_nMaxAnimationSteps) || (m_nAnimationStep <= 0) || (this.Parent == null))
				{
					DestroyAnimationTimer();
					// Slide-out finished: the minimized bars leave the panel and it shrinks to
					// MeasureHeight, which with no bars left is just the menu bar height, anchored
					// to the bottom of the frame.
					if (m_nAnimationStep <= 0)
					{
						// Iterates a copy so that removing from Children does not modify the
						// collection being enumerated.
						UIElement[] arrChildren = new UIElement[this.Children.Count];
						this.Children.CopyTo(arrChildren, 0);
						foreach (UIElement element in arrChildren)
						{
							if (element is MinimizedDocumentBar)
								this.Children.Remove(element);
						}
						
						double dWidth = this.Width;
						double dHeight = MeasureHeight(dWidth);

						this.InvalidateMeasure();
						// Assumes the parent is a SyronixMDIFrame; any other parent makes frame
						// null and the next line throws.
						SyronixMDIFrame frame = (this.Parent as SyronixMDIFrame);
						double dParentHeight = frame.Height;
						this.Width  = dWidth;
						this.Height = dHeight;
						this.Arrange(new Rect(0, dParentHeight - dHeight, dWidth, dHeight));
					}
				}
			}
		}

		internal bool ShowingMinimizedBars
		{
			get
			{
				return m_bShowingMinimizedBars;
			}
			set
			{
				if (m_bShowingMinimizedBars == value)
					return;

				m_bShowingMinimizedBars = value;

				// Hiding closes any open dropdown of a minimized bar before the slide-out begins.
				if (!m_bShowingMinimizedBars)
				{
					foreach (UIElement element in this.Children)
					{
						if (element is MinimizedDocumentBar)
						{
							MinimizedDocumentBar minimizedBar = (element as MinimizedDocumentBar);
							minimizedBar.CloseDropDown();
						}
					}
				}
			}
		}

		internal bool MouseInsideStatusStrip
		{
			get
			{
				return m_bMouseInsideStatusStrip;
			}
			// Entering and leaving only arm the delay timer (500 ms in, 200 ms out); each change
			// restarts a pending delay, so a quick in-and-out leads to one ShowHide that acts on
			// the latest state.
			set
			{
				if (m_bMouseInsideStatusStrip == value)
					return;

				m_bMouseInsideStatusStrip = value;
				if (m_bMouseInsideStatusStrip)
				{
					if (VisibleMinimizedBarsCount == 0)
						CreateShowDelayTimer(500);
				}
				else
				{
					CreateShowDelayTimer(200);
				}
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			this.ClipToBounds = true;
			this.SizeChanged += new SizeChangedEventHandler(MDIStatusPanel_SizeChanged);
			base.OnInitialized(e);
		}

		/// <summary>
		/// While the mouse is over the strip the animation owns the clip, so a size change does not
		/// replace it.
		/// </summary>
		void MDIStatusPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (this.MouseInsideStatusStrip)
				return;

			UpdateClipRegion();
		}

		/// <summary>
		/// No base call, so the panel paints nothing of its own beneath its children.
		/// </summary>
		protected override void OnRender(	DrawingContext			drawingContext )
		{
		}

		/// <summary>
		/// Example: with two rows of 20-high minimized bars the result is MenuBarHeight + 40.
		/// </summary>
		internal double MeasureHeight(double dAvailableWidth)
		{
			double dHeight = SystemParameters.MenuBarHeight;

			double dMinHeight = MeasureMinimizeAreaHeight(dAvailableWidth);
			dHeight += dMinHeight;
			return dHeight;
		}

		/// <summary>
		/// Counts the rows ArrangeOverride will use, with the same wrap test: a bar ends its row
		/// when one more bar of its width would reach the available width. Example: width 350, bars
		/// 100x20: positions 100, 200, 300, and 300 + 100 &gt;= 350 wraps, so a fourth bar opens
		/// row two and the result is 40. With no minimized bars it is 0.
		/// </summary>
		internal double MeasureMinimizeAreaHeight(double dAvailableWidth)
		{
			double dMinHeight = 0;
			double dPos = 0;
			bool bFirst = true;
			bool bMoveToNext = false;

			foreach (UIElement element in this.Children)
			{
				if (element is MinimizedDocumentBar)
				{
					MinimizedDocumentBar minimizedBar = (element as MinimizedDocumentBar);

					if (bFirst)
					{
						bFirst = false;
						dMinHeight = minimizedBar.Height;
					}

					if (bMoveToNext)
					{
						dPos = 0;
						dMinHeight += minimizedBar.Height;
						bMoveToNext = false;
					}

					dPos += minimizedBar.Width;
					if ((dPos + minimizedBar.Width) >= dAvailableWidth)
						bMoveToNext = true;
				}
			}

			return dMinHeight;
		}

		/// <summary>
		/// While either size is unset nothing is adjusted; otherwise the status bar is stretched to
		/// the panel width and given the same menu-bar height that MeasureHeight reserves.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
		{
			if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
				return base.MeasureOverride(availableSize);

			if (this.StatusBar != null)
			{
				this.StatusBar.InvalidateMeasure();
				this.StatusBar.Width = this.Width;
				this.StatusBar.Height = SystemParameters.MenuBarHeight;
				this.StatusBar.Margin = new Thickness(0);
			}

			return base.MeasureOverride(availableSize);
		}

		protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
		{
			// Children are left unarranged until both sizes are set.
			if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
				return arrangeSize;

			TallaTorUtil.SetPassInitialMeasure(this, true);

			double dMinHeight = MeasureMinimizeAreaHeight(this.Width);
			double dPos = 0;
			// Rows are stacked upward: the first row sits one bar height above the status bar, and
			// each wrap moves the next bar up by its own height.
			double dBarPos = this.Height - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height;

			if ((this.StatusBar != null) && (this.StatusBar.Parent != null))
			{
				this.StatusBar.Arrange(new Rect(0, this.Height - this.StatusBar.Height, this.StatusBar.Width, this.StatusBar.Height));
				dBarPos -= this.StatusBar.Height;
			}

			foreach (UIElement element in this.Children)
			{
				if (element is MinimizedDocumentBar)
				{
					MinimizedDocumentBar minimizedBar = (element as MinimizedDocumentBar);

					// Same wrap test as MeasureMinimizeAreaHeight, so the clip height and the row
					// count agree.
					if ((dPos + minimizedBar.Width) >= this.Width)
					{
						dPos = 0;
						dBarPos -= minimizedBar.Height;
					}
					minimizedBar.Arrange(new Rect(dPos, dBarPos, minimizedBar.Width, minimizedBar.Height));
					dPos += minimizedBar.Width;
				}
			}

			return arrangeSize;
		}

		internal StatusBar StatusBar
		{
			get
			{
				return m_StatusBar;
			}
			// Moves the SizeChanged subscription and child membership from the old bar to the new
			// one, so only the current status bar is hosted and triggers UpData.
			set
			{
				if (m_StatusBar == value)
					return;

				if (m_StatusBar != null)
				{
					m_StatusBar.SizeChanged -= new SizeChangedEventHandler(StatusBar_SizeChanged);
					if (this.Children.Contains(m_StatusBar))
						this.Children.Remove(m_StatusBar);
				}
				m_StatusBar = value;
				if (m_StatusBar != null)
				{
					if (!this.Children.Contains(m_StatusBar))
					   this.Children.Add(m_StatusBar);
					m_StatusBar.SizeChanged += new SizeChangedEventHandler(StatusBar_SizeChanged);
				}
			}
		}

		protected void StatusBar_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpData();
		}

		protected void ShowDelayTimer_Elapsed( object sender)
		{
			lock (m_ShowDelayTimerLock)
			{
				// Ignores a tick that raced with DestroyShowDelayTimer; destroying the timer here
				// makes the delay fire once.
				if (this.ShowDelayTimer == null)
					return;

				DestroyShowDelayTimer();
			}

			// While bars are showing, this thread-pool thread blocks until the visual document's
			// event is signalled before ShowHide is queued.
			if (this.ShowingMinimizedBars && (TallaTorDockingManager.VisualDocument != null) && (TallaTorDockingManager.VisualDocument.Event != null))
				WaitHandle.WaitAll(new ManualResetEvent[] { TallaTorDockingManager.VisualDocument.Event });

			// ShowHide runs on the UI thread and reads MouseInsideStatusStrip at that moment, not
			// when the delay was armed.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => ShowHide(this)));
		}

		protected void AnimationTimer_Elapsed(object sender)
		{
			if (this.AnimationTimer == null)
				return;

			// Layout may only change on the UI thread, so each tick queues one DoAnimation call
			// there.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => DoAnimation(this)));
		}

		internal static void DoAnimation(MDIStatusPanel statusPanel)
		{
			if (statusPanel.ShowingMinimizedBars)
				statusPanel.AnimationStep += 1;
			else
				statusPanel.AnimationStep -= 1;
		}

		internal static void ShowHide(MDIStatusPanel statusPanel)
		{
			statusPanel.ShowHide();
		}

		/// <summary>
		/// Mouse inside and bars hidden starts the slide-in; mouse outside and bars showing starts
		/// the slide-out; the other two cases do nothing.
		/// </summary>
		internal void ShowHide()
		{
			if (this.MouseInsideStatusStrip)
			{
				if (this.ShowingMinimizedBars)
					return;

				this.ShowingMinimizedBars = true;
				// Written through the field because the AnimationStep setter at 0 would stop the
				// timer and remove the bars about to be added.
				m_nAnimationStep = 0;

				List<FlexDocument> lMinimizedDocuments = TallaTorDockingManager.MinimizedDocuments;

				MinimizedDocumentBar minimizedDocumentBar;

				foreach (FlexDocument minimizedDocument in lMinimizedDocuments)
				{
					minimizedDocumentBar = minimizedDocument.MinimizedBar;
					// Each minimized document's bar is added once; bars already hosted are kept.
					if (!this.Children.Contains(minimizedDocumentBar))
						this.Children.Add(minimizedDocumentBar);
				}

				TallaTorUtil.BringToFront(this);

				double dWidth = this.Width;
				double dHeight = MeasureHeight(dWidth);

				// Clip Strip So it doesn't show right away 
				Rect clipRect = new Rect(0, dHeight - this.StatusBar.Height, dWidth, this.StatusBar.Height);
				m_Geometry = new RectangleGeometry(clipRect);
				this.Clip = m_Geometry;
				this.VisualClip = m_Geometry;

				// The panel is grown to its full height at the frame bottom, while the clip above
				// still shows only the status strip until the animation widens it.
				this.InvalidateMeasure();
				SyronixMDIFrame frame = (this.Parent as SyronixMDIFrame);
				double dParentHeight = frame.Height;
				this.Width  = dWidth;
				this.Height = dHeight;
				this.Arrange(new Rect(0, dParentHeight - dHeight, dWidth, dHeight));
				CreateAnimationTimer();

			}
			else if (this.ShowingMinimizedBars)
			{
				this.ShowingMinimizedBars = false;
				// Same direct write: the slide-out starts from fully shown, and the setter at this
				// value would stop the timer at once.
				m_nAnimationStep = m_nMaxAnimationSteps;
				CreateAnimationTimer();
			}
		}

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (m_StatusBar == null)
				return;

			// Any move over the panel with a status bar set counts as inside; the setter ignores
			// repeats.
			MouseInsideStatusStrip = true;
		}

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			MouseInsideStatusStrip = false;
			base.OnMouseLeave(e);
		}



		/// <summary>
		/// Example with 10 steps, Height 100 and a 20-high status bar: step 3 gives 0.3 of the 80
		/// above the strip, so 24 + 20 = 44 rows are shown from top 56. Steps 0 and the maximum
		/// both clip to the whole panel.
		/// </summary>
		private void UpdateClipRegion()
		{
			double dHeight = this.Height;
			double dTop = 0.0;

			if ((AnimationStep == 0) || (AnimationStep >= m_nMaxAnimationSteps))
				m_Geometry = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height));
			else
			{
				double dPercent = ((double)AnimationStep) / (double)m_nMaxAnimationSteps;
				double dTotalHeight = this.Height - this.StatusBar.Height;

				double dDeltaHeight = dPercent * dTotalHeight;
				dHeight = dDeltaHeight + StatusBar.Height;
				dTop = this.Height - dHeight;

				m_Geometry = new RectangleGeometry(new Rect(0, dTop, this.Width, dHeight));
			}

			Clip = m_Geometry;
			this.VisualClip = m_Geometry;
			Refresh();
		}

		/// <summary>
		/// Arranges at the current bounds by setting Width and Height to them for the call, then
		/// restores NaN where a size was unset so the panel keeps sizing automatically. Skipped
		/// while the MDI parent is closing or when the bounds are empty.
		/// </summary>
		internal void Refresh()
		{
			if (!this.DesignMode)
			{
				if (TallaTorDockingManager.MDIParent.MDIClosing)
					return;
			}

			Rect rect = this.Bounds;
			if (rect.IsEmpty)
				return;

			bool bWidthIsNaN = double.IsNaN(this.Width);
			bool bHeightIsNaN = double.IsNaN(this.Height);

			this.InvalidateMeasure();
			this.Width = rect.Width;
			this.Height = rect.Height;
			Arrange(rect);

			if (bWidthIsNaN)
				this.Width = double.NaN;

			if (bHeightIsNaN)
				this.Height = double.NaN;
		}

		/// <summary>
		/// Sizes the panel to the frame's explicit width (or actual width when unset), gives it the
		/// height MeasureHeight needs, and anchors it to the frame's bottom edge.
		/// </summary>
		internal void UpData()
		{
			if ((!this.DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) || (this.Parent == null))
				return;

			this.InvalidateMeasure();
			
			SyronixMDIFrame frame = (this.Parent as SyronixMDIFrame);

			double dParentWidth  = double.IsNaN(frame.Width) ? frame.ActualWidth : frame.Width;
			double dParentHeight = double.IsNaN(frame.Height) ? frame.ActualHeight : frame.Height;

			this.Width  = dParentWidth;
			this.Height = MeasureHeight(dParentWidth);

			this.Arrange(new Rect(0, dParentHeight - this.Height, this.Width, this.Height));
		}

		internal void AddAutoHidenBar(AutoHidenBar bar)
		{
			if (this.Children.Contains(bar))
				return;

			this.Children.Add(bar);
		}

		internal void RemoveAutoHidenBar(AutoHidenBar bar)
		{
			if (!this.Children.Contains(bar))
				return;

			this.Children.Remove(bar);
		}

		/// <summary>
		/// Sets z-indexes from the bottom up: status bars, then AutoHidenBars other than
		/// elementTop, then elementTop if it is an AutoHidenBar, then the other minimized bars,
		/// then elementTop if it is a minimized bar. A non-null elementTop that is not a child
		/// changes nothing, and children of other types get no new index here.
		/// </summary>
		public void BringToFront( FrameworkElement elementTop)
		{
			if ((elementTop != null) && (!this.Children.Contains(elementTop)))
				return;

			int		nCount	  = this.Children.Count;
			int		nInitalZ = 0;
			UIElement[]  arrChildren = new UIElement[nCount];

			this.Children.CopyTo(arrChildren, 0);

			int nPos;

			ListSorter ls = new ListSorter();
			Array.Sort(arrChildren, (IComparer<UIElement>)ls);

			// copy vector to list
			List<UIElement> childList = new List<UIElement>();
			nPos = 0;
			// Remove Nulls
			for(nPos = 0; nPos < nCount; nPos++)
			{
				UIElement element = arrChildren[nPos];
				if(element != null)
					childList.Add(element);
			}
			
			int nChildCount = childList.Count;

			nPos = 0;
			for(nPos = 0; nPos < nChildCount; nPos++)
			{
				UIElement element = childList[nPos];
				if (element is StatusBar)
				{
					TallaTorUtil.SetChildZIndex(element, nInitalZ);
					nInitalZ += 1;
					nChildCount -= 1;
					// Stepping back after Remove keeps the index on the element that shifted into
					// this slot.
					nPos -= 1;
					childList.Remove(element);
				}
			}

			nPos = 0;
			for(nPos = 0; nPos < nChildCount; nPos++)
			{
				UIElement element = childList[nPos];
				if ((element is AutoHidenBar) && (element != elementTop))
				{
					TallaTorUtil.SetChildZIndex(element, nInitalZ);
					nInitalZ += 1;
					nChildCount -= 1;
					nPos -= 1;
					childList.Remove(element);
				}
			}

			if ((elementTop != null) && (elementTop is AutoHidenBar))
			{
				TallaTorUtil.SetChildZIndex(elementTop, nInitalZ);
				nInitalZ += 1;
				nChildCount -= 1;
				nPos -= 1;
				childList.Remove(elementTop);
			}

			nPos = 0;
			for(nPos = 0; nPos < nChildCount; nPos++)
			{
				UIElement element = childList[nPos];
				if ((element is MinimizedDocumentBar) && (element != elementTop))
				{
					TallaTorUtil.SetChildZIndex(element, nInitalZ);
					nInitalZ += 1;
					nChildCount -= 1;
					nPos -= 1;
					childList.Remove(element);
				}
			}

			if ((elementTop != null) && (elementTop is MinimizedDocumentBar))
			{
				TallaTorUtil.SetChildZIndex(elementTop, nInitalZ);
				nInitalZ +=1;
				nChildCount -=1;
				nPos -= 1;
				childList.Remove(elementTop);
			}
		}

		internal void EnableDropShadowEffect( bool bEnabled)
		{
			int			nCount    = this.Children.Count;
			if (nCount == 0)
				return;

			UIElement[]  arrChildren = new UIElement[nCount];
			this.Children.CopyTo(arrChildren, 0);

			foreach (UIElement element in arrChildren)
			{
				if (element is MinimizedDocumentBar)
				{
					MinimizedDocumentBar minimizedBar = (element as MinimizedDocumentBar);
					minimizedBar.EnableDropShadowEffect(bEnabled);
				}
			}

			arrChildren = null;
		}

		private int VisibleMinimizedBarsCount
		{
			get
			{
				int nCount = 0;
				if (nCount == 0)
					return 0;

				foreach (UIElement element in this.Children)
				{
					if (element is MinimizedDocumentBar)
						nCount += 1;
				}
				return nCount;
			}
		}

		/// <summary>
		/// Get the bounds for the minimized bar assuming this new one is to be the one inserted.
		/// </summary>
		internal Rect GetNextMinimizedBarBoundsAtMDIFrame(MinimizedDocumentBar minimizedBar)
		{
			// Y is always one bar height above the frame bottom; only X wraps. Example: width 350,
			// bar width 100, documents A-D, asking for D: A, B and C move X to 100, 200, 300, and
			// 400 >= 350 sets the wrap, so D gets X 0. A bar not in the list gets the position
			// after the last document.
			if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
				return Rect.Empty;

			double dYPos = TallaTorDockingManager.MDIParent.MDIFrame.Height - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height;
			double dXPos = 0.0;
			bool bFirst = true;
			bool bMoveToNext = false;

			List<FlexDocument> lMinimizedDocuments = TallaTorDockingManager.MinimizedDocuments;

			MinimizedDocumentBar existingMinimizedDocumentBar;

			foreach (FlexDocument minimizedDocument in lMinimizedDocuments)
			{
				existingMinimizedDocumentBar = minimizedDocument.MinimizedBar;

				if (bFirst)
					bFirst = false;

				if (bMoveToNext)
				{
					dXPos = 0;
					bMoveToNext = false;
				}

				if (TallaTorUtil.AreMinimizedBarSame(minimizedBar, existingMinimizedDocumentBar))
					break;

				dXPos += SystemManager.FlexParameters.MinimizedDocumentBarSize.Width;
				if ((dXPos + SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) >= this.Width)
					bMoveToNext = true;
			}

			if (bMoveToNext)
				dXPos = 0;

			Rect rect = new Rect(new Point(dXPos, dYPos), SystemManager.FlexParameters.MinimizedDocumentBarSize);
			return rect;

		}

		internal Rect GetMinimizedBarBoundsAtMDIFrame(MinimizedDocumentBar minimizedBar)
		{
			// Only a bar hosted as a child reports its bounds; any other gives Rect.Empty.
			if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
				return Rect.Empty;

			foreach (UIElement element in this.Children)
			{
				if (element == (UIElement)minimizedBar)
				{
					Rect rect = minimizedBar.BoundsAtMDIFrame;
					return rect;
				}
			}
			return Rect.Empty;
		}

		internal bool IsMouseInsideMinimizedDocumentArea()
		{
			// The area runs from the panel origin to the farthest right and bottom edges of any
			// minimized bar, so gaps between bars count as inside.
			Point point = Mouse.GetPosition(this);
			Rect totalRect = new Rect(0, 0, 0, 0);

			foreach (UIElement element in this.Children)
			{
				if (element is MinimizedDocumentBar)
				{
					MinimizedDocumentBar minimizedDocumentBar = (element as MinimizedDocumentBar);
					Rect rect = minimizedDocumentBar.Bounds;
					totalRect.Width = Math.Max(totalRect.Right, rect.Right);
					totalRect.Height = Math.Max(totalRect.Height, rect.Bottom);
				}
			}

			bool bInside = totalRect.Contains(point);
			return bInside;
		}

		/// <summary>
		/// True over the minimized-bar area, or over a strip of status-bar height along the panel
		/// bottom when a hosted status bar exists.
		/// </summary>
		internal bool IsMouseInsideStatusStrip()
		{
			if (IsMouseInsideMinimizedDocumentArea())
				return true;

			if ((m_StatusBar != null)  && (m_StatusBar.Parent != null))
			{
				double y = this.Height - StatusBar.Height;
				Rect rect = new Rect(0, y, this.Width, StatusBar.Height);
				Point point = Mouse.GetPosition(this);

				if (rect.Contains(point))
					return true;
			}
			return false;
		}

		/// <summary>
		/// In full view with the surface slider shown the panel is detached from its parent;
		/// otherwise it is re-added to the MDI frame if it has no parent.
		/// </summary>
		internal void UpDataParent( bool bFullView)
		{
			if (bFullView && TallaTorDockingManager.ShowSurfaceSlider)
				TallaTorUtil.DisConnectFromParent(this);
			else if (this.Parent == null)
				TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
		}
	}
}
