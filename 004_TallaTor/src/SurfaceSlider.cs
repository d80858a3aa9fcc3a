/*
 * Lays out up to three child panels inside an MDI frame: a header at the top, a tasks panel below
 * it and a footer held toward the bottom. It also keeps its own size and position in step with
 * that frame. Children added to the visual tree are picked up by OnVisualChildrenChanged and
 * stored in the Header, Footer and TasksPanel dependency properties. MeasureOverride then gives
 * each child an explicit Width, Height and Margin, and ArrangeOverride stacks them top to bottom
 * from those values. Outside design mode, Width and Height are coerced up to frame minimums, and
 * every Arrange call made through this type records its rectangle so that Bounds can report it in
 * the designer. Settings are shared with the MDI parent's TaskScreenSettings: LoadSettings runs on
 * initialization and creates that object when the parent has none, and the tasks panel loads and
 * saves its own part through it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
	/// <summary>
	/// A SurfaceSlider is the containing panel for its header, tasks panel and footer.
	/// </summary>

	[ToolboxItem(true)]
	[Microsoft.Windows.Design.ToolboxBrowsable(true)]
	[DesignTimeVisible(true)]
	public class SurfaceSlider : Panel
	{
		private TallaTorDesigner m_Designer;
		/// <summary>
		/// Once CreateSettings or LoadSettings has run, this usually refers to the same object as
		/// TallaTorDockingManager.MDIParent.Settings.TaskScreenSettings; it is null before then.
		/// </summary>
		protected TaskScreenSettings m_Settings;
		/// <summary>
		/// A NaN point means no position has been set; this class only stores it and returns it
		/// through InitMenuTopLeft_AtDesignTime.
		/// </summary>
		private Point m_ptInitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN); // for DesignTime ToolParameter menu.
		/// <summary>
		/// Registered in the static constructor; every change goes through a static callback to a
		/// virtual per-instance hook.
		/// </summary>
		protected static readonly DependencyProperty HeaderProperty;
		protected static readonly DependencyProperty FooterProperty;
		protected static readonly DependencyProperty TasksPanelProperty;
		/// <summary>
		/// Last accepted coerced width, returned whenever a NaN or non-positive width is set; it
		/// stays NaN until a positive width has been coerced.
		/// </summary>
		private double m_dCocercedWidth = Double.NaN;
		private double m_dCocercedHeight = Double.NaN;
		/// <summary>
		/// Rectangle from the last Arrange call made through this type, with its size then updated
		/// by later Width/Height changes; it is Empty before the first such call.
		/// </summary>
		private Rect m_rectBounds = Rect.Empty;

		public SurfaceSlider()
		{
			this.Background = new SolidColorBrush(Colors.LightSkyBlue);
			this.Loaded += new RoutedEventHandler(SurfaceSlider_Loaded);
			// Subscribes to the static theme event, so a theme switch re-runs layout at the
			// current bounds and repaints.
			ResourcesManager.ThemeChanged +=new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);		    
		}

		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
		    Refresh();
			this.InvalidateVisual();
		}

		protected void SurfaceSlider_Loaded(object sender, RoutedEventArgs e)
		{
			if (this.DesignMode && DesignerUtility.IsDotNet45Version())
			{
				DesignerUtility.SelectItem(this);
			}
		}

		static SurfaceSlider()
		{
			// Width and Height get change callbacks that keep m_rectBounds in step and coerce
			// callbacks that enforce minimum sizes; the default style key lets a style target this
			// type.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SurfaceSlider), new FrameworkPropertyMetadata(typeof (SurfaceSlider)));
			WidthProperty.OverrideMetadata(typeof(SurfaceSlider), new FrameworkPropertyMetadata(WidthChangedEvent, CoerceWidth));
			HeightProperty.OverrideMetadata(typeof(SurfaceSlider), new FrameworkPropertyMetadata(HeightChangedEvent, CoerceHeight));

			// Each child property starts null and is filled in when a child of the matching type
			// enters the visual tree.
			HeaderProperty = DependencyProperty.Register("Header", typeof(SurfaceSliderHeader), typeof(SurfaceSlider), new PropertyMetadata(null, HeaderChangedEvent));
			FooterProperty = DependencyProperty.Register("Footer", typeof(SurfaceSliderFooter), typeof(SurfaceSlider), new PropertyMetadata(null, FooterChangedEvent));
			TasksPanelProperty = DependencyProperty.Register("TasksPanel", typeof(SurfaceSliderTasksPanel), typeof(SurfaceSlider), new PropertyMetadata(null, TasksPanelChangedEvent));
		}
		/// <summary>
		/// forces a relayout of the panel.  used when settings have been altered.
		/// </summary>    
		public void Refresh()
		{
			// Skipped outside design mode while the MDI parent is closing.
			if (!this.DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
				return;
			Rect bounds = this.Bounds;
			// An Empty bounds means there is no rectangle to lay out against yet, so nothing
			// happens.
			if (bounds.IsEmpty)
				return;
			
			// Records whether Width/Height were Auto (NaN) before the fixed sizes below replace
			// them.
			bool UseWidthAuto = Double.IsNaN(this.Width);
			bool UseHeightAuto = Double.IsNaN(this.Height);
			this.InvalidateMeasure();
			this.InvalidateArrange();
			// Fixing Width/Height matters because MeasureOverride sizes the children from
			// this.Width and this.Height, not from the available size; outside design mode these
			// values also pass through OnCoerceWidth/OnCoerceHeight.
			this.Width = bounds.Width;
  		    this.Height = bounds.Height;
			// Uses the hiding Arrange below, so m_rectBounds is refreshed as well.
			this.Arrange(bounds);
			// restore Auto widths...
			if (UseWidthAuto)
				this.Width = Double.NaN;
			if (UseHeightAuto)
				this.Height = Double.NaN;
		}

        /// <summary>
        /// Hides FrameworkElement.Arrange (non-virtual) so the last rect is remembered; Bounds
        /// returns it in design mode outside a TallaTor parent. Calls made through a UIElement
        /// reference bypass this and leave m_rectBounds stale.
        /// </summary>
        public void Arrange(Rect finalRect)
		{
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
		}

		internal void StopAllButtonAnimation()
		{			
		}

		/// <summary>
		/// Adds the panel to the MDI frame's Children only when full view is requested, the docking
		/// manager shows the slider and the panel has no parent yet; in every other case it is
		/// detached from its parent.
		/// </summary>
		internal void UpDataParent(bool bFullView)
		{
			if (bFullView && TallaTorDockingManager.ShowSurfaceSlider)
			{
				if (this.Parent == null)
				{
                    TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
				}
			}
			else
				TallaTorUtil.DisConnectFromParent(this);
		}

		private static void HeaderChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// Property-changed callbacks ignore senders of other types and forward to the virtual
			// hook of the same name.
			if (!(sender is SurfaceSlider))
				return;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			surfaceSlider.HeaderChangedEvent();
		}

		/// <summary>
		/// Hook for subclasses; it does nothing here.
		/// </summary>
		protected virtual void HeaderChangedEvent()
		{
		}

		private static void FooterChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SurfaceSlider))
				return;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			surfaceSlider.FooterChangedEvent();
		}

		protected virtual void FooterChangedEvent()
		{
		}

		private static void TasksPanelChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SurfaceSlider))
				return;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			surfaceSlider.TasksPanelChangedEvent();
		}

		protected virtual void TasksPanelChangedEvent()
		{
		}
        //求为了完全显示所有的组件需要多宽.
		public double MeasureDesiredWidth()
		{
			// The result is the larger of the tasks panel's measured width and one large task
			// button plus the group start offset, so it never drops below that floor. The tasks
			// panel is measured against Height less the standard header and footer heights: for
			// example, Height 600 with header 40 and footer 30 gives 530.
			double dWidth = 0;
			if (TasksPanel != null)
			{
                Size measureSize = TasksPanel.MeasureSize(this.Height - TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight - TallaTor.SystemManager.FlexParameters.SurfaceSliderFooterHeight);
				dWidth = Math.Max(dWidth, measureSize.Width);
			}
			return Math.Max(dWidth, SystemManager.FlexParameters.LargeTaskButtonWidth + TallaTor.SystemManager.FlexParameters.TasksGroupStartOffset);
		}

		public static double MeasureMinimumHeight()
		{
            // Adds the standard header and footer heights to one task group's minimum; the method
            // is static, so the children actually present play no part.
            double dHeight = TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight + TallaTor.SystemManager.FlexParameters.SurfaceSliderFooterHeight + TaskGroup.MeasureMinimumHeight();
			return dHeight;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// During a screen switch outside design mode, layout is skipped and the whole
			// available size is claimed.
			if (!this.DesignMode && TallaTorDockingManager.DuringSwitchScreen)
				return availableSize;
			// A NaN, infinite or non-positive available size falls back to the base result without
			// touching the children.
			if (Double.IsNaN(availableSize.Width) || Double.IsNaN(availableSize.Height) || Double.IsInfinity(availableSize.Width) || Double.IsInfinity(availableSize.Height) ||
				availableSize.Width <= 0 || availableSize.Height <= 0)
				return base.MeasureOverride(availableSize); // to solve: bInitialMeasure + Width == Auto...
			// Header height comes from the header's own MeasureSize when its Height is Auto or
			// infinite, and from its explicit Height otherwise.
			double dHeaderHeight = 0;
			SurfaceSliderHeader surfaceSliderHeader = this.Header;
			if (surfaceSliderHeader != null)
			{
				if (Double.IsNaN(surfaceSliderHeader.Height) || Double.IsInfinity(surfaceSliderHeader.Height))
				{
					Size measureHeader = surfaceSliderHeader.MeasureSize();
					dHeaderHeight = measureHeader.Height;
				}
				else
				{
					dHeaderHeight = surfaceSliderHeader.Height;
				}
				// The header is as wide as this panel; in design mode it loses one border on each
				// side. For example, Width 800 with a border of 4 gives 792.
				double dHeaderWidth = this.Width;
				if (this.DesignMode)
					dHeaderWidth = dHeaderWidth - TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder * 2;// kluge FlexParameters.DesignTimeSurfaceSliderBorder
				// Width, Height and Margin are set here so that ArrangeOverride can read them
				// directly. Once Height holds a number, later passes take the explicit-Height
				// branch instead of calling MeasureSize again.
				surfaceSliderHeader.InvalidateMeasure();
				surfaceSliderHeader.Width = dHeaderWidth;
				surfaceSliderHeader.Height = dHeaderHeight;
				surfaceSliderHeader.Margin = new Thickness(0);
			}

			// The footer is sized exactly like the header, using its own MeasureSize or its
			// explicit Height.
			double dFooterHeight = 0;
			SurfaceSliderFooter surfaceSliderFooter = this.Footer;
			if (surfaceSliderFooter != null)
			{
				if (Double.IsNaN(surfaceSliderFooter.Height) || Double.IsInfinity(surfaceSliderFooter.Height))
				{
					Size measureFooter = surfaceSliderFooter.MeasureSize();
					dFooterHeight = measureFooter.Height;
				}
				else
				{
					dFooterHeight = surfaceSliderFooter.Height;
				}
				double dFooterWidth = this.Width;
				if (this.DesignMode)
					dFooterWidth = dFooterWidth - TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder * 2;// kluge FlexParameters.DesignTimeSurfaceSliderBorder
				surfaceSliderFooter.InvalidateMeasure();
				surfaceSliderFooter.Width = dFooterWidth;
				surfaceSliderFooter.Height = dFooterHeight;
				surfaceSliderFooter.Margin = new Thickness(0);
			}

			if (this.TasksPanel != null)
    		{
                // The tasks panel is measured against Height less the standard FlexParameters
                // header and footer heights, not the header and footer heights just worked out
                // above.
                Size measureSize = TasksPanel.MeasureSize(this.Height - TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight - TallaTor.SystemManager.FlexParameters.SurfaceSliderFooterHeight);
				// The width is at least this panel's Width, or wider if the tasks panel reports
				// that it needs more; the height is whatever the tasks panel measured.
				double dTasksPanelWidth = Math.Max(this.Width, measureSize.Width);
				double dTasksPanelHeight = measureSize.Height;
				// In design mode both dimensions lose one border on each side.
				if (this.DesignMode)
				{
					dTasksPanelWidth = dTasksPanelWidth - TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder * 2;// kluge FlexParameters.DesignTimeSurfaceSliderBorder
					dTasksPanelHeight = dTasksPanelHeight - TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder * 2;// kluge FlexParameters.DesignTimeSurfaceSliderBorder
				}
				TasksPanel.InvalidateMeasure();
				TasksPanel.Width = dTasksPanelWidth;
				TasksPanel.Height = dTasksPanelHeight;
				TasksPanel.Margin = new Thickness(0);
			}
			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			if (!this.DesignMode && TallaTorDockingManager.DuringSwitchScreen)
				return arrangeSize;
			// With a NaN, infinite or non-positive size, no child is placed.
			if (Double.IsNaN(arrangeSize.Width) || Double.IsNaN(arrangeSize.Height) || Double.IsInfinity(arrangeSize.Width) || Double.IsInfinity(arrangeSize.Height) ||
				arrangeSize.Width <= 0 || arrangeSize.Height <= 0)
				return arrangeSize;
			// Marks the first layout pass as done; SetBounds and SetBoundsAtMDIFrameCoord check
			// this flag before skipping a redundant arrange, and OnVisualParentChanged clears it.
			TallaTorUtil.SetPassInitialMeasure(this, true);
			// dHeight is the running top edge: it starts at the design-time border (0 at run time)
			// and grows by the height of each child placed.
			double dHeight = this.DesignMode ? TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder : 0;
			// A header with a finite size is placed at the left edge (plus the border in design
			// mode); without one, the standard header height is still reserved, so the tasks panel
			// starts at the same place.
			if (this.Header != null && !double.IsNaN(this.Header.Width) && !double.IsNaN(this.Header.Height) && !double.IsInfinity(this.Header.Width) && !double.IsInfinity(this.Header.Height))
			{
				double dWidth = this.DesignMode ? TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder : 0;
				Header.Arrange(new Rect(dWidth, dHeight, Header.Width, Header.Height));
				dHeight += Header.Height;
			}
			else
			{
				dHeight += TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight;
			}
			
			// The tasks panel is placed only when its size is finite; otherwise no height is
			// reserved for it.
			if (this.TasksPanel != null && !double.IsNaN(this.TasksPanel.Width) && !double.IsNaN(this.TasksPanel.Height) && !double.IsInfinity(this.TasksPanel.Width) && !double.IsInfinity(this.TasksPanel.Height))
			{
                // The tasks panel's left edge comes from
                // TallaTorDockingManager.TaskBrowserPanelPos, not from the design-time border used
                // for header and footer.
                TasksPanel.Arrange(new Rect(TallaTorDockingManager.TaskBrowserPanelPos, dHeight, TasksPanel.Width, TasksPanel.Height));
				dHeight += TasksPanel.Height;
			}
			if (this.Footer != null && !double.IsNaN(this.Footer.Width) && !double.IsNaN(this.Footer.Height) && !double.IsInfinity(this.Footer.Width) && !double.IsInfinity(this.Footer.Height))
			{
				double dWidth = this.DesignMode ? TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder : 0;
				// The footer's top is the larger of the running top and the bottom edge minus the
				// footer height (and minus the border in design mode). For example, at run time
				// with Height 600, footer 30, header 40 and a 400-high tasks panel, dHeight is 440
				// and the footer goes at 570; with a 560-high tasks panel it goes at 600.
				dHeight = Math.Max(dHeight, this.Height - Footer.Height - (this.DesignMode ? TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder : 0));
				Footer.Arrange(new Rect(dWidth, dHeight, Footer.Width, Footer.Height));
			}
			// The full arrange size is reported on every path.
			return arrangeSize;
		}

		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SurfaceSlider))
				return;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			surfaceSlider.WidthChangedEvent();
		}

		protected virtual void WidthChangedEvent()
		{
			// Once a rectangle has been recorded, a new numeric Width is copied into it, so the
			// design-time Bounds follows size changes made without Arrange; an Auto width leaves
			// it unchanged.
			if (this.m_rectBounds.IsEmpty || Double.IsNaN(Width))
				return;
			m_rectBounds.Width = Width;

		}

		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SurfaceSlider))
				return;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			surfaceSlider.HeightChangedEvent();
		}

		protected virtual void HeightChangedEvent()
		{
			// Same rule as WidthChangedEvent, applied to the height.
			if (this.m_rectBounds.IsEmpty || Double.IsNaN(Height))
				return;
			m_rectBounds.Height = Height;

		}

		internal void EnableDrop(bool bEnableDrop)
		{
			if (TasksPanel != null)
				TasksPanel.EnableDrop(bEnableDrop);
		}

		internal virtual void CreateSettings()
		{
			// Acts only while the MDI parent has no TaskScreenSettings. If this panel holds none
			// either, a new object is stored both here and on the parent, so both refer to the
			// same instance. The tasks panel then loads its settings.
			if (TallaTorDockingManager.MDIParent.Settings.TaskScreenSettings == null)
			{
				if (this.m_Settings == null)
				{
					this.m_Settings = new TaskScreenSettings();
					TallaTorDockingManager.MDIParent.Settings.TaskScreenSettings = this.m_Settings;
				}
                if (this.TasksPanel != null)
                    this.TasksPanel.LoadSettings();
			}
		}

		internal virtual void SaveSettings()
		{
			// Does nothing in design mode, before the MDI parent's first layout, or without
			// settings. Otherwise it sets Loaded, which lets a later LoadSettings hand the
			// settings to the tasks panel, and then has the tasks panel save.
			if (this.DesignMode)
				return;
			if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
				return;
			if (this.Settings == null)
				return;
			this.Settings.Loaded = true;
			if (this.TasksPanel != null)
                this.TasksPanel.SaveSettings();

		}

		internal virtual bool LoadSettings()
		{
			// Returns true on every path. When the parent has no settings, CreateSettings makes
			// them. Otherwise this panel adopts the parent's object, and the tasks panel loads
			// only when that object's Loaded flag is set.
			if (this.DesignMode)
				return true;
			if (TallaTorDockingManager.MDIParent.Settings.TaskScreenSettings == null)
			{
				this.CreateSettings();
				return true;
			}
			this.Settings = TallaTorDockingManager.MDIParent.Settings.TaskScreenSettings;
			if (!this.Settings.Loaded)
				return true;
			if (this.TasksPanel != null)
                this.TasksPanel.LoadSettings();
			return true;
		}

		internal void UpdateAllItems()
		{
			if (TasksPanel != null)
				TasksPanel.UpdateAllItems();
		}

		internal void RestoreDefaultSettings()
		{
			if (TasksPanel != null)
				TasksPanel.RestoreDefaultSettings();
		}

		#region Public Properties

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TallaTorDesigner Designer
		{
			get
			{
				return m_Designer;
			}
			set
			{
				m_Designer = value;
			}
		}

		[Browsable(false)]
		public Point InitMenuTopLeft_AtDesignTime
		{
			get
			{
				return m_ptInitMenuTopLeft_AtDesignTime;
			}
			set
			{
				m_ptInitMenuTopLeft_AtDesignTime = value;
			}
		}

		#endregion
		#region Std. Implementations

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// Settings are loaded at initialization, before the element takes part in layout.
			this.LoadSettings();
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			// Outside design mode, a new visual parent clears the flag set in ArrangeOverride, so
			// the next SetBounds or SetBoundsAtMDIFrameCoord call cannot skip arranging.
			if (this.DesignMode)
				return;
			TallaTorUtil.SetPassInitialMeasure(this, false);
			StopAllButtonAnimation();
		}

		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);

			// Children are matched by type: the latest child added of each type becomes the
			// property value, and removing any child of that type sets the property to null.
			if (visualAdded != null)
			{
				if (visualAdded is SurfaceSliderHeader)
					this.Header = visualAdded as SurfaceSliderHeader;
				if (visualAdded is SurfaceSliderFooter)
					this.Footer = visualAdded as SurfaceSliderFooter;
				if (visualAdded is SurfaceSliderTasksPanel)
					this.TasksPanel = visualAdded as SurfaceSliderTasksPanel;
			}
			if (visualRemoved != null)
			{
				if (visualRemoved is SurfaceSliderHeader)
					this.Header = null;
				if (visualRemoved is SurfaceSliderFooter)
					this.Footer = null;
				if (visualRemoved is SurfaceSliderTasksPanel)
					this.TasksPanel = null;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

		#endregion
		#region New features

	    /// <summary>
	    /// Takes a rectangle in MDI frame coordinates. It returns early when the panel has no
	    /// parent, when TallaTorUtil reports it is not ready for arrange, or when the rectangle is
	    /// Empty or has a NaN part.
	    /// </summary>
	    internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
		{
		    if (this.Parent == null)
				return;
			if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
				Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height) )
                return;
            // The arrange is skipped only when all three hold: the rectangle matches the current
            // frame bounds, the first layout pass has run, and arrange is still valid.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return; // 성능 향상을 꾀함. 원래 WPF DockingWindow가 아래의 과정을 거치지 않으면 마우스 Move 후에 Maximize/Minimize 되지 않음.

            Visual parentVisual = this.Parent as Visual;
            // The top-left goes from frame to screen to parent coordinates, so the arrange
            // rectangle is expressed in the parent's space while the size is used unchanged.
            Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            Point ptLocal = TallaTorUtil.ConvertPointFromScreenCoord(parentVisual, ptScreen);
			this.Width = rectNewBoundsAtMDIFrameCoord.Width;
			this.Height = rectNewBoundsAtMDIFrameCoord.Height;
			this.Arrange(new Rect(ptLocal, rectNewBoundsAtMDIFrameCoord.Size));
		}

		public virtual Rect Bounds
		{
			get
			{
				// In design mode with a parent that is not a TallaTor class, this returns the
				// rectangle recorded by Arrange (Empty before any call); otherwise TallaTorUtil
				// computes it.
				if (this.DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
					return m_rectBounds;
				return TallaTorUtil.GetBounds(this);
			}
		}

		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, this.DesignMode);
			}
		}

		internal virtual void SetBounds(Rect rectBounds)
		{
			// Same guards and skip rule as SetBoundsAtMDIFrameCoord, except that the rectangle is
			// already in parent coordinates and is compared with Bounds.
			if (this.Parent == null)
				return;
			if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
				Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) ||
                Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
                return;
            if (Bounds == rectBounds && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return; // 성능 향상을 꾀함. 원래 WPF DockingWindow가 아래의 과정을 거치지 않으면 마우스 Move 후에 Maximize/Minimize 되지 않음.

			Width = rectBounds.Width;
            Height = rectBounds.Height;
            // Goes through this type's Arrange, so m_rectBounds is updated as well.
            Arrange(rectBounds);
		}

		#endregion
		#region Base Properties

		/// <summary>
		/// Clip and Focusable are redeclared only to hide them from the property browser; reads and
		/// writes go straight to the base.
		/// </summary>
		[Browsable(false)]
		public new Geometry Clip
		{
			get { return base.Clip; }
			set { base.Clip = value; }
		}

		[Browsable(false)]
		public new bool Focusable
		{
			get { return base.Focusable; }
			set { base.Focusable = value; }
		}

		/// <summary>
		/// Width and Height still read and write the base dependency properties, so coercion and
		/// the change callbacks keep running.
		/// </summary>
		[Category("Layout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public new double Width
		{
			get { return base.Width; }
			set
			{
				base.Width = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Layout")]
		public new double Height
		{
			get { return base.Height; }
			set
			{
				base.Height = value;
			}
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Normally kept in step with the visual children by OnVisualChildrenChanged.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public SurfaceSliderHeader Header
		{
			get { return (SurfaceSliderHeader) GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SurfaceSliderFooter Footer
		{
			get { return (SurfaceSliderFooter) GetValue(FooterProperty); }
			set { SetValue(FooterProperty, value); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SurfaceSliderTasksPanel TasksPanel
		{
			get { return (SurfaceSliderTasksPanel) GetValue(TasksPanelProperty); }
			set { SetValue(TasksPanelProperty, value); }
		}

		public double TasksGroupWidth()
		{
			// Returns 0 when there is no tasks panel.
			if (TasksPanel != null)
				return TasksPanel.TasksGroupWidth();
			return 0;
		}

		#endregion
		#region As Panel

		private static object CoerceWidth(DependencyObject sender, object value)
		{
			// Senders of other types keep the value unchanged; SurfaceSlider senders defer to the
			// virtual OnCoerceWidth.
			if (!(sender is SurfaceSlider))
				return value;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			return surfaceSlider.OnCoerceWidth(sender, value);
		}

		protected virtual object OnCoerceWidth(DependencyObject sender, object value)
		{
			// Outside design mode, a positive width is raised to at least MinimumDocumentWidth and
			// remembered, while a NaN or non-positive width becomes the last remembered value. For
			// example, with a minimum of 300, setting 200 gives 300, and setting NaN afterwards
			// gives 300 again.
			if (this.DesignMode)
				return value;
			if (!(value is double))
				return value;
			double aValue = (double) value;
			if (Double.IsNaN(aValue) || aValue <= 0)
				return m_dCocercedWidth;
			m_dCocercedWidth = Math.Max(aValue, TallaTor.SystemManager.FlexParameters.MinimumDocumentWidth);
			return m_dCocercedWidth;
		}

		private static object CoerceHeight(DependencyObject sender, object value)
		{
			if (!(sender is SurfaceSlider))
				return value;
			SurfaceSlider surfaceSlider = sender as SurfaceSlider;
			return surfaceSlider.OnCoerceHeight(sender, value);
		}

		protected virtual object OnCoerceHeight(DependencyObject sender, object value)
		{
			// Same rule as OnCoerceWidth, applied against MinimumDocumentHeight.
			if (this.DesignMode)
				return value;
			if (!(value is double))
				return value;
			double aValue = (double) value;
			if (Double.IsNaN(aValue) || aValue <= 0)
				return m_dCocercedHeight;
			m_dCocercedHeight = Math.Max(aValue, TallaTor.SystemManager.FlexParameters.MinimumDocumentHeight);
			return m_dCocercedHeight;
		}

		#endregion
		#region MDI

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal TaskScreenSettings Settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}

		#endregion
	}
}
