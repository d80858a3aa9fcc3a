/*
 * A Grid that acts as a drag surface. Pressing the left button captures the mouse and records
 * drag-origin points in MDI frame coordinates; moving with the button held asks the MDI parent to
 * move its window; releasing clears the points. Hit changes on enter and leave only while the
 * button is up, and SetCursor shows a move cursor while Hit is set. The background comes from the
 * theme brushes at construction and on each theme change; the theme subscription is dropped on
 * unload and restored on load, where a theme switched in between is applied at once.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;



namespace TallaTor
{
	/// <summary>
	/// basic panel that has a background and will report mouse enter/exit events
	/// </summary>
	[Microsoft.Windows.Design.ToolboxBrowsable(false)]
	[DesignTimeVisible(true)]
	[ToolboxItem(false)]
	public class SurfaceSliderBasePanel : Grid
	{
		#region Declarations

		protected bool m_bHit;
		private Rect m_rectBounds = Rect.Empty;
		/// <summary>
		/// Drag-origin state; these start as NaN points, and Reset sets them invalid again after
		/// each drag.
		/// </summary>
		protected Point m_ptLeftButtonDownCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
		protected Point m_ptLeftButtonDownPanelPosAtMDIFrame = new Point(double.NaN, double.NaN);
		protected Point m_ptPreCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
		private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
		/// <summary>
		/// Theme that was current when the panel was last unloaded; null until the first unload.
		/// </summary>
		private string m_szThemeWhenUnloaded = null;

		#endregion

		#region Methods

		public SurfaceSliderBasePanel()
		{
			SetDefaultBackground();
			ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
			this.Loaded += new RoutedEventHandler(Panel_Loaded);
			this.Unloaded += new RoutedEventHandler(Panel_Unloaded);
		}

		private void Panel_Loaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding leaves exactly one subscription, even though the constructor
			// already subscribed and Loaded can fire more than once.
			ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
			ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
			// A theme chosen while the panel was out of the tree is applied now.
			if (m_szThemeWhenUnloaded != null && m_szThemeWhenUnloaded != ResourcesManager.CurrentTheme)
			{
				ThemeChangedEventArgs args = new ThemeChangedEventArgs();
				args.NewTheme = ResourcesManager.CurrentTheme;
				args.OldTheme = m_szThemeWhenUnloaded;
				Resource_ThemeChanged(null, args);
			}
		}

		private void Panel_Unloaded(object sender, RoutedEventArgs e)
		{
			ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
			m_szThemeWhenUnloaded = ResourcesManager.CurrentTheme;
		}

		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			SetDefaultBackground();
			this.InvalidateVisual();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

		/// <summary>
		/// Same steps as SurfaceSlider.Refresh: Width/Height are fixed to Bounds, the panel is
		/// arranged there, and Auto sizes are put back afterwards.
		/// </summary>
		internal void Refresh()
		{
			if (!this.DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
				return;
			Rect bounds = this.Bounds;
			if (bounds.IsEmpty)
				return;

			bool UseWidthAuto = Double.IsNaN(this.Width);
			bool UseHeightAuto = Double.IsNaN(this.Height);
			this.InvalidateMeasure();
			this.InvalidateArrange();
			this.Width = bounds.Width;
			this.Height = bounds.Height;
			this.Arrange(bounds);
			// restore Auto widths...
			if (UseWidthAuto)
				this.Width = Double.NaN;
			if (UseHeightAuto)
				this.Height = Double.NaN;
		}

        /// <summary>
        /// Hides the non-virtual FrameworkElement.Arrange to record the rectangle that Bounds
        /// returns in design mode outside a TallaTor parent.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
		}

		#endregion
		#region New features

		public virtual Rect Bounds
		{
			get
			{
				if (this.DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
				{
					return m_rectBounds;
				}
				return TallaTorUtil.GetBounds(this);
			}
		}

		#endregion
		#region Mouse Events

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// Hover state changes only while the left button is up, so entering or leaving during
			// a drag leaves Hit as it was.
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
				return;
			this.Hit = true;
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
				return;
			this.Hit = false;
		}

		/// <summary>
		/// A button-down event that still reports the button pressed makes the MDI parent
		/// record its start state. Then the mouse is captured and the panel and cursor
		/// positions in MDIFrame coordinates are stored as the drag origin.
		/// </summary>
		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// A panel without a parent does not start a drag.
			if (this.Parent == null)
				return;
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				TallaTorDockingManager.MDIParent.SaveStartInformation();
			}
			this.CaptureMouse();
			// The panel's own origin goes to screen coordinates and then into the MDI frame,
			// giving the panel's top-left at the moment the drag began.
			Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0,0));
			this.LeftButtonDownPanelPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
			this.PreCursorPosAtMDIFrame = this.LeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
		}

		protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			LeftButtonUp();
        }

		/// <summary>
		/// Protected so that derived panels can end a drag the same way: mouse capture is released
		/// and the drag points are invalidated.
		/// </summary>
		protected void LeftButtonUp()
		{
			this.ReleaseMouseCapture();
			Reset();
		}
		
		internal Point LeftButtonDownCursorPosAtMDIFrame
		{
			get
			{
				return m_ptLeftButtonDownCursorPosAtMDIFrame;
			}
			set
			{
				m_ptLeftButtonDownCursorPosAtMDIFrame = value;
			}
		}

		internal Point LeftButtonDownPanelPosAtMDIFrame
		{
			get
			{
				return m_ptLeftButtonDownPanelPosAtMDIFrame;
			}
			set
			{
				m_ptLeftButtonDownPanelPosAtMDIFrame = value;
			}
		}

		internal Point PreCursorPosAtMDIFrame
		{
			get
			{
				return m_ptPreCursorPosAtMDIFrame;
			}
			set
			{
				m_ptPreCursorPosAtMDIFrame = value;
			}
		}

		protected void Reset() // 모든 상태 변수 초기화.
		{
			Point invalidPoint = new Point();
			TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref invalidPoint);
			this.LeftButtonDownCursorPosAtMDIFrame = invalidPoint;
			this.LeftButtonDownPanelPosAtMDIFrame = invalidPoint;
			this.PreCursorPosAtMDIFrame = invalidPoint;
		}

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseMove(e);
			this.SetCursor();
			if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
			{
				// While the left button is held, the MDI parent treats the hit as its caption area
				// and moves the window whenever CanMove allows.
				TallaTorDockingManager.MDIParent.HitResult = HitTestValues.HTCAPTION;
				if (TallaTorDockingManager.MDIParent.CanMove(e))
					TallaTorDockingManager.MDIParent.MovingWindow(e);
			}
		}

		public virtual void SetCursor()
		{
			if (!this.Hit)
			{
				this.Cursor = System.Windows.Input.Cursors.Arrow;
				return;
			}
			this.Cursor = System.Windows.Input.Cursors.SizeAll; 
		}

		#endregion
		#region Properties

		internal bool Hit
		{
			get { return m_bHit; }
			set { m_bHit = value; }
		}

		#endregion

		#region Implementation
		private void SetDefaultBackground()
		{
			// A clone gives this panel its own brush instance rather than the shared theme brush.
			this.Background = SystemManager.FlexBrushes.ToolItemBackgroundBrush.Clone();
		}
		#endregion
	}
}
