/*
 * Shows a floating bitmap preview of an associated FlexDocument's content just above that
 * document's minimized bar in the MDI frame, fading and sliding it in and out. Setting
 * AssociatedDoc starts the show or hide. A show-delay timer later calls ShowHide, which either
 * adds the panel to the MDI parent and positions it, or starts a fade-out. Three System.Threading
 * timers (show delay, reveal/fade, move) fire on pool threads and post their work to the MDI
 * parent's dispatcher. The AnimationStep and MovingAnimationStep setters then update the clip, the
 * opacity and the interpolated bounds. m_Event is reset while the panel has a visual parent and
 * set again once it is removed.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TallaTor
{
	[DesignTimeVisible(false)]
	internal class VisualDocument : Panel
	{
		/// <summary>
		/// Step count shared by the reveal/fade and the move animations, re-read from
		/// FlexParameters.MaxAnimationSteps on theme change; with the 10 ms tick, 30 steps take
		/// roughly 300 ms.
		/// </summary>
		private int m_nMaxAnimationSteps = 30;
		private RenderTargetBitmap m_ContentImageSource;
		private FlexDocument m_AssociatedDoc;
		private Geometry m_Geometry;
		private Timer m_ShowDelayTimer;
		private Timer m_AnimationTimer;
		private Timer m_MovingAnimationTimer;
		private int m_nAnimationStep;
		private int m_nMovingAnimationStep;
		private bool m_bShowing;
		protected FlexBorder m_Border = new FlexBorder();
		private int m_nMaxAnimationTimeInterval = 10;
		/// <summary>
		/// AnimationTimer_Elapsed queues a step only when this is true, and the AnimationStep
		/// setter sets it back to true, so ticks cannot pile up on the dispatcher while a step is
		/// still pending.
		/// </summary>
		private bool m_bAnimationCycleExecuted = true;
		/// <summary>
		/// Starts signaled; OnVisualParentChanged resets it on attach and sets it on detach, and
		/// the Event property exposes it to other threads.
		/// </summary>
		private ManualResetEvent m_Event = new ManualResetEvent(true);

		/// <summary>
		/// Source and target of the move animation in MDI-frame coordinates; Empty means the panel
		/// has no position yet, so the next SetBounds places it at once instead of animating.
		/// </summary>
		private Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty;
		private Rect m_rectTargetBoundsAtMDIFrame = Rect.Empty;

		public VisualDocument()
			: base()
		{
			Focusable = true;
			IsEnabled = true;
			Effect = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
			Width = SystemManager.FlexParameters.MinimizedDocumentViewSize.Width;
			Height = SystemManager.FlexParameters.MinimizedDocumentViewSize.Height;
			// Theme changes refresh the step count and the minimized preview size.
			ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
		}

		static VisualDocument()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualDocument), new FrameworkPropertyMetadata(typeof(VisualDocument)));
			UIElement.FocusableProperty.OverrideMetadata(typeof(VisualDocument), new UIPropertyMetadata(true));
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
			Width = SystemManager.FlexParameters.MinimizedDocumentViewSize.Width;
			Height = SystemManager.FlexParameters.MinimizedDocumentViewSize.Height;
		}

		/// <summary>
		/// Does nothing if the timer already exists, so repeated requests do not restart the delay;
		/// the first tick calls ShowHide, which destroys the timer, so it acts only once.
		/// </summary>
		private void CreateShowDelayTimer(int nPeriod)
		{
			if (m_ShowDelayTimer != null)
			{
				return;
			}

			TimerCallback tmcb = new TimerCallback(ShowDelayTimer_Elapsed);
			m_ShowDelayTimer = new Timer(tmcb);
			m_ShowDelayTimer.Change(nPeriod, nPeriod);
		}

		private void DestroyShowDelayTimer()
		{
			if (m_ShowDelayTimer == null)
			{
				return;
			}

			// Callbacks are stopped before disposing; a tick already queued sees the null field
			// and returns.
			m_ShowDelayTimer.Change(-1, -1);
			m_ShowDelayTimer.Dispose();
			m_ShowDelayTimer = null;
		}

		private void CreateAnimationTimer()
		{
			// The drop shadow is removed while the timer runs and restored by
			// DestroyAnimationTimer, even when the timer already exists.
			Effect = null;

			if (m_AnimationTimer != null)
			{
				return;
			}

			TimerCallback tmcb = new TimerCallback(AnimationTimer_Elapsed);
			m_AnimationTimer = new Timer(tmcb);
			m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
		}

		private void DestroyAnimationTimer()
		{
			Effect = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();

			if (m_AnimationTimer == null)
			{
				return;
			}

			// Opacity is reset to fully opaque whenever a running animation is stopped.
			Opacity = 1;
			AnimationTimer.Change(-1, -1);
			AnimationTimer.Dispose();
			m_AnimationTimer = null;
		}

		internal Timer ShowDelayTimer
		{
			get
			{
				return m_ShowDelayTimer;
			}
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

			set
			{
				m_nAnimationStep = value;

				// Out of range ends the animation: the step is clamped to [0, max] and the timer
				// stops. When hiding, the panel is also closed, e.g. decrementing from 0 to -1
				// clamps to 0 and detaches. When showing, 31 clamps to 30 and the panel stays.
				if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
				{
					DestroyAnimationTimer();

					if (m_nAnimationStep > m_nMaxAnimationSteps)
					{
						m_nAnimationStep = m_nMaxAnimationSteps;
					}

					if (m_nAnimationStep < 0)
					{
						m_nAnimationStep = 0;
					}

					if (!Showing)
					{
						Close();
					}

					m_bAnimationCycleExecuted = true;

					return;
				}

				UpdateClipRegion();
				m_bAnimationCycleExecuted = true;
			}
		}

		protected bool Showing
		{
			get
			{
				return m_bShowing;
			}

			set
			{
				m_bShowing = value;
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, so the UI work is posted to the MDI parent's dispatcher at
		/// Send priority.
		/// </summary>
		protected void ShowDelayTimer_Elapsed(object sender)
		{
			if (m_ShowDelayTimer == null)
			{
				return;
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				DispatcherPriority.Send,
				(Action)delegate { ShowHide(this); });
		}

		protected void AnimationTimer_Elapsed(object sender)
		{
			if (AnimationTimer == null)
			{
				return;
			}

			// Drops this tick if the previous step has not run yet.
			if (!m_bAnimationCycleExecuted)
			{
				return;
			}

			m_bAnimationCycleExecuted = false;

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				DispatcherPriority.Send,
				(Action)delegate { DoAnimation(this); });
		}

		internal static void ShowHide(VisualDocument visualDoc)
		{
			visualDoc.ShowHide();
		}

		/// <summary>
		/// Stops both timers and detaches right away, with no fade-out.
		/// </summary>
		internal void HideImmediately()
		{
			DestroyShowDelayTimer();
			DestroyAnimationTimer();
			Close();
		}

		/// <summary>
		/// Resets the step and both bound rectangles so the next show starts hidden and is placed
		/// directly.
		/// </summary>
		private void Close()
		{
			DestroyMovingAnimationTimer();
			TallaTorUtil.DisConnectFromParent(this);
			m_nAnimationStep = 0;
			m_rectSourceBoundsAtMDIFrame = Rect.Empty;
			m_rectTargetBoundsAtMDIFrame = Rect.Empty;
		}

		/// <summary>
		/// With a document, adding the panel to the MDI parent triggers OnVisualParentChanged,
		/// which starts the reveal animation, and Update positions it. Without one, the animation
		/// timer counts the step down to a fade-out and close.
		/// </summary>
		internal void ShowHide()
		{
			DestroyShowDelayTimer();

			if (AssociatedDoc != null)
			{
				Showing = true;
				TallaTorDockingManager.MDIParent.AddChild(this);
				Update();
			}
			else
			{
				Showing = false;
				this.CreateAnimationTimer();
			}
		}

		/// <summary>
		/// Each dispatched tick moves one step toward fully shown or fully hidden, depending on
		/// Showing.
		/// </summary>
		internal static void DoAnimation(VisualDocument visualDoc)
		{
			if (visualDoc.Showing)
			{
				visualDoc.AnimationStep++;
			}
			else
			{
				visualDoc.AnimationStep--;
			}
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			// Cleared here and set again in ArrangeOverride.
			TallaTorUtil.SetPassInitialMeasure(this, false);

			// On attach, the zero-size geometry keeps the panel invisible until UpdateClipRegion
			// grows it; on detach, the clip is collapsed and waiters on m_Event are released.
			if (VisualParent != null)
			{
				m_Event.Reset();
				m_Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0), 0, 0);
				CreateAnimationTimer();
			}
			else
			{
				m_Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0), 0, 0);
				Clip = m_Geometry;
				VisualClip = m_Geometry;
				m_Event.Set();
			}
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			m_Border.InvalidateMeasure();
			// The border is sized to the panel's explicit Width and Height before the base
			// measure.
			m_Border.Width = Width;
			m_Border.Height = Height;
			m_Border.Margin = new Thickness(0);
			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			TallaTorUtil.SetPassInitialMeasure(this, true);

			if (m_Border.Parent != null)
			{
				Rect rect = new Rect(0, 0, Width, Height);
				m_Border.Arrange(rect);
			}

			ReorderZIndex();
			return base.ArrangeOverride(finalSize);
		}

		/// <summary>
		/// The border is added only once; its 4 px thickness and radius 8 match the inset and
		/// corners used in OnRender.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			if (m_Border.Parent == null)
			{
				this.Children.Add(m_Border);
			}

			m_Border.BorderBrush = Brushes.BurlyWood;
			m_Border.Background = Brushes.Transparent;
			m_Border.BorderThickness = new Thickness(4, 4, 4, 4);
			m_Border.CornerRadius = new CornerRadius(8, 8, 8, 8);
			ClipToBounds = true;
			m_Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0), 0, 0);
			Clip = m_Geometry;
			VisualClip = m_Geometry;
			base.OnInitialized(e);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Double.IsNaN(Width) || Double.IsNaN(Height))
			{
				return;
			}

			if (m_ContentImageSource == null)
			{
				return;
			}

			// The snapshot is inset by the border width, e.g. a 200x150 panel draws the image at
			// (4,4) with size 192x142.
			Rect rect = new Rect(4, 4, Width - 8, Height - 8);
			Geometry geometry = new RectangleGeometry(rect, 8, 8);

			// transparent, as our original visio
			SolidColorBrush brush = Brushes.Transparent;
			drawingContext.DrawGeometry(brush, null, geometry);
			drawingContext.DrawImage(m_ContentImageSource, rect);
		}

		/// <summary>
		/// Two passes: the border gets z-index 0, then every other child gets 1, 2, … in child
		/// order, e.g. [A, border, B] gives border 0, A 1, B 2, so the border stays beneath the
		/// content.
		/// </summary>
		private void ReorderZIndex()
		{
			int i = 0;
			int zindex = 0;

			for (i = 0; i < Children.Count; i++)
			{
				UIElement element = Children[i];

				if (element != null && element == m_Border)
				{
					System.Windows.Controls.Panel.SetZIndex(element, zindex);
					zindex++;
				}
			}

			for (i = 0; i < Children.Count; i++)
			{
				UIElement element = Children[i];

				if (element != null && element != m_Border)
				{
					System.Windows.Controls.Panel.SetZIndex(element, zindex);
					zindex++;
				}
			}
		}

		internal Rect Bounds
		{
			get
			{
				return TallaTorUtil.GetBounds(this);
			}
		}

		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
			}
		}

		internal void UpdateContentBrush()
		{
			if (m_AssociatedDoc == null)
			{
				return;
			}

			UIElement content = m_AssociatedDoc.GetContent();
			CreateContentImageSource(content);
		}

		internal FlexDocument AssociatedDoc
		{
			get
			{
				return m_AssociatedDoc;
			}

			// A new document while detached waits on a worker thread for the document's Event
			// before showing. Clearing the document while attached schedules a hide after 200 ms.
			// Any other case marks the panel as showing and repositions it; Update returns at once
			// when the document is null.
			set
			{
				if (m_AssociatedDoc == value)
				{
					return;
				}

				m_AssociatedDoc = value;
				UpdateContentBrush();

				if (m_AssociatedDoc != null && Parent == null)
				{
					Thread oThread = new Thread(new ThreadStart(AssignNewDocThreadProc));
					oThread.Start();
				}
				else if (m_AssociatedDoc == null && Parent != null)
				{
					CreateShowDelayTimer(200);
				}
				else
				{
					Showing = true;
					Update();
				}
			}
		}

		internal void AssignNewDocThreadProc()
		{
			if (m_AssociatedDoc == null)
			{
				return;
			}

			Thread.BeginCriticalRegion();
			// Blocks only this worker thread until the document's event is signaled; the UI step
			// is then posted to the dispatcher.
			WaitHandle.WaitAll(new ManualResetEvent[] { m_AssociatedDoc.Event });
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				DispatcherPriority.Send,
				(Action)delegate { AssignNewDoc(this); });
			Thread.EndCriticalRegion();
		}

		internal static void AssignNewDoc(VisualDocument visualDoc)
		{
			visualDoc.AssignNewDoc();
		}

		/// <summary>
		/// With no delay timer pending, the show is deferred by 500 ms; if one is already pending,
		/// the panel is only repositioned now and that timer's ShowHide shows it later.
		/// </summary>
		internal void AssignNewDoc()
		{
			if (m_AssociatedDoc == null)
			{
				return;
			}

			UpdateContentBrush();

			if (ShowDelayTimer == null)
			{
				CreateShowDelayTimer(500);
			}
			else
			{
				Update();
			}
		}

		/// <summary>
		/// The first valid placement jumps straight to the rectangle; later calls keep the current
		/// source and animate toward the new target.
		/// </summary>
		private void SetBounds(Rect rectBounds)
		{
			if (!TallaTorUtil.IsBoundsValid(this))
			{
				return;
			}

			if (rectBounds.IsEmpty || Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) || Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
			{
				return;
			}

			if (m_rectSourceBoundsAtMDIFrame.IsEmpty)
			{
				m_rectSourceBoundsAtMDIFrame = rectBounds;
				m_rectTargetBoundsAtMDIFrame = rectBounds;
				Width = rectBounds.Width;
				Height = rectBounds.Height;
				Arrange(rectBounds);
				return;
			}

			m_rectTargetBoundsAtMDIFrame = rectBounds;
			CreateMovingAnimationTimer();
		}

		private void CreateMovingAnimationTimer()
		{
			Effect = null;

			if (m_MovingAnimationTimer != null)
			{
				return;
			}

			TimerCallback tmcb = new TimerCallback(MovingAnimationTimer_Elapsed);
			m_MovingAnimationTimer = new Timer(tmcb);
			m_MovingAnimationTimer.Change(10, 10);
		}

		private void DestroyMovingAnimationTimer()
		{
			Effect = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();

			if (m_MovingAnimationTimer == null)
			{
				return;
			}

			m_MovingAnimationTimer.Change(-1, -1);
			m_MovingAnimationTimer.Dispose();
			m_MovingAnimationTimer = null;
		}

		protected void MovingAnimationTimer_Elapsed(object sender)
		{
			if (m_MovingAnimationTimer == null)
			{
				return;
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				DispatcherPriority.Send,
				(Action)delegate { DoMovingAnimation(this); });
		}

		internal static void DoMovingAnimation(VisualDocument visualDoc)
		{
			visualDoc.MovingAnimationStep++;
		}

		internal int MovingAnimationStep
		{
			get
			{
				return m_nMovingAnimationStep;
			}

			set
			{
				m_nMovingAnimationStep = value;

				// Reaching the last step (or dropping to 0 or below) stops the move and makes the
				// target the new source. Because the step resets to 0, the following UpdateBounds
				// places the panel exactly on the target.
				if (m_nMovingAnimationStep >= m_nMaxAnimationSteps || m_nMovingAnimationStep <= 0)
				{
					DestroyMovingAnimationTimer();
					m_rectSourceBoundsAtMDIFrame = m_rectTargetBoundsAtMDIFrame;
					m_nMovingAnimationStep = 0;
				}

				UpdateBounds();
			}
		}

		private void UpdateBounds()
		{
			if (m_rectTargetBoundsAtMDIFrame.IsEmpty || m_rectSourceBoundsAtMDIFrame.IsEmpty)
			{
				return;
			}

			// Linear interpolation by step ratio, e.g. source left 100, target left 160, step 10
			// of 30 gives left 100 + 60 × 1/3 = 120.
			double dRatioInStep = (double)MovingAnimationStep / (double)m_nMaxAnimationSteps;
			double dWidth = m_rectSourceBoundsAtMDIFrame.Width + (m_rectTargetBoundsAtMDIFrame.Width - m_rectSourceBoundsAtMDIFrame.Width) * dRatioInStep;
			double dHeight = m_rectSourceBoundsAtMDIFrame.Height + (m_rectTargetBoundsAtMDIFrame.Height - m_rectSourceBoundsAtMDIFrame.Height) * dRatioInStep;
			double dLeft = m_rectSourceBoundsAtMDIFrame.Left + (m_rectTargetBoundsAtMDIFrame.Left - m_rectSourceBoundsAtMDIFrame.Left) * dRatioInStep;
			double dTop = m_rectSourceBoundsAtMDIFrame.Top + (m_rectTargetBoundsAtMDIFrame.Top - m_rectSourceBoundsAtMDIFrame.Top) * dRatioInStep;

			// A negative interpolated size would make Rect throw, so the step is skipped.
			if (dWidth < 0 || dHeight < 0)
			{
				return;
			}

			Point ptNew = new Point(dLeft, dTop);
			Rect rectNew = new Rect(ptNew, new Size(dWidth, dHeight));
			InvalidateMeasure();
			Width = rectNew.Width;
			Height = rectNew.Height;
			Arrange(rectNew);
		}

		private void Update()
		{
			// Positioning needs the document's minimized bar to be attached somewhere, since the
			// location is taken from its bounds.
			if (m_AssociatedDoc == null || m_AssociatedDoc.MinimizedBar == null || m_AssociatedDoc.MinimizedBar.Parent == null)
			{
				return;
			}

			Point ptLocation = CalculateLocation();

			if (Double.IsNaN(ptLocation.X) || Double.IsNaN(ptLocation.Y))
			{
				return;
			}

			SetBounds(new Rect(ptLocation, new Size(Width, Height)));
			TallaTorUtil.BringToFront(this);
		}

		protected Point CalculateLocation()
		{
			Rect rectBarBounds = m_AssociatedDoc.MinimizedBar.BoundsAtMDIFrame;

			if (rectBarBounds.IsEmpty)
			{
				return new Point(Double.NaN, Double.NaN);
			}

			// Centers the preview horizontally over the bar with a 3 px gap above it, e.g. bar
			// 100–300 wide with top 500 and a 200x150 preview gives (100, 347).
			double dX = (rectBarBounds.Left + rectBarBounds.Right - Width) / 2;
			double dY = rectBarBounds.Top - Height - 3;
			Point p = new Point(dX, dY);
			
			// Only when attached is the point clamped to keep a 3 px margin inside the MDI frame;
			// right and bottom are clamped first, so left and top win when the preview is larger
			// than the frame.
			if (Parent == null)
			{
				return p;
			}
			Rect rectDisplayRange = TallaTorDockingManager.MDIParent.MDIFrameBounds;

			if (p.X + Width + 3 > rectDisplayRange.Width)
			{
				p.X = rectDisplayRange.Width - Width - 3;
			}

			if (p.X < 3)
			{
				p.X = 3;
			}

			if (p.Y + Height + 3 > rectDisplayRange.Height)
			{
				p.Y = rectDisplayRange.Height - Height - 3;
			}

			if (p.Y < 3)
			{
				p.Y = 3;
			}

			return p;
		}

		/// <summary>
		/// Step 0 hides everything and the last step shows everything unclipped. Between them,
		/// opacity is ratio^0.5 when showing (fast start) or ratio^2 when hiding, and a rounded
		/// clip reveals that fraction from the bottom up. For example, showing at step 15/30 with
		/// height 150 gives opacity ≈0.707 and a region 106 px tall starting at y≈44.
		/// </summary>
		private void UpdateClipRegion()
		{
			double dRegionHeight = Height;
			double dRegionTop = 0;
			Rect rect;

			if (AnimationStep == 0)
			{
				Opacity = 0;
				ClipToBounds = true;
				rect = new Rect(0, 0, 0, 0);
				m_Geometry = new RectangleGeometry(rect, 0, 0);
				Clip = m_Geometry;
				VisualClip = m_Geometry;
			}
			else if (AnimationStep >= m_nMaxAnimationSteps)
			{
				Opacity = 1;
				ClipToBounds = false;
				rect = new Rect(0, 0, Width, Height);
				m_Geometry = new RectangleGeometry(rect, 8, 8);
				Clip = null;
				VisualClip = null;
			}
			else
			{
				ClipToBounds = true;
				double dOpacity = (double)AnimationStep / (double)m_nMaxAnimationSteps;

				if (Showing)
				{
					dOpacity = Math.Pow(dOpacity, 0.5);
				}
				else
				{
					dOpacity = Math.Pow(dOpacity, 2);
				}

				Opacity = dOpacity;
				dRegionHeight = Math.Max(0, dOpacity * Height);
				dRegionTop = Height - dRegionHeight;
				rect = new Rect(0, dRegionTop, Width, dRegionHeight);
				m_Geometry = new RectangleGeometry(rect, 8, 8);
				Clip = m_Geometry;
				VisualClip = m_Geometry;
			}
		}

		/// <summary>
		/// Arranges at the computed bounds, temporarily setting an explicit size, then restores NaN
		/// so a panel that was auto-sized stays auto-sized.
		/// </summary>
		internal void Refresh()
		{
			if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
			{
				return;
			}

			Rect rect = Bounds;

			if (rect.IsEmpty)
			{
				return;
			}

			bool bXIsNaN = Double.IsNaN(Width);
			bool bYIsNaN = Double.IsNaN(Height);
			InvalidateMeasure();
			Width = rect.Width;
			Height = rect.Height;
			Arrange(rect);

			if (bXIsNaN)
			{
				Width = Double.NaN;
			}

			if (bYIsNaN)
			{
				Height = Double.NaN;
			}
		}

		internal ManualResetEvent Event
		{
			get
			{
				return m_Event;
			}
		}

		internal void CreateContentImageSource(UIElement content)
		{
			if (content == null)
			{
				m_ContentImageSource = null;
				return;
			}

			Size size = content.DesiredSize;

			// DesiredSize can be unusable before layout, so the element's explicit Width and
			// Height are tried instead; if those also fail, the method returns and the previous
			// snapshot is kept.
			if (size.Width <= 1 || size.Height <= 1 || Double.IsNaN(size.Width) || Double.IsNaN(size.Height))
			{
				if (content is FrameworkElement)
				{
					FrameworkElement elem = content as FrameworkElement;
					size.Width = elem.Width;
					size.Height = elem.Height;
				}

				if (size.Width <= 1 || size.Height <= 1 || Double.IsNaN(size.Width) || Double.IsNaN(size.Height))
				{
					return;
				}
			}

			Rect appliedBounds = new Rect(0, 0, size.Width, size.Height);
			Rect descendantBounds = VisualTreeHelper.GetDescendantBounds(content);
			// Only the area shared by the size and the content's drawn extent is painted, through
			// a stretched VisualBrush, into a 96-dpi bitmap whose pixel size is the truncated
			// size.
			appliedBounds = Rect.Intersect(appliedBounds, descendantBounds);
			VisualBrush brush = new VisualBrush(content);
			brush.Stretch = System.Windows.Media.Stretch.Fill;
			brush.AlignmentX = System.Windows.Media.AlignmentX.Left;
			brush.AlignmentY = System.Windows.Media.AlignmentY.Top;
			RectangleGeometry rectangleGeometry = new RectangleGeometry(appliedBounds, 0, 0);
			DrawingVisual drawingVisual = new DrawingVisual();
			DrawingContext drawingContext = drawingVisual.RenderOpen();
			drawingContext.DrawGeometry(brush, null, rectangleGeometry);
			drawingContext.Close();
			m_ContentImageSource = new RenderTargetBitmap(
				(int)size.Width,
				(int)size.Height,
				96,
				96,
				PixelFormats.Pbgra32);
			m_ContentImageSource.Render(drawingVisual);
			InvalidateVisual();
		}
	}
}
