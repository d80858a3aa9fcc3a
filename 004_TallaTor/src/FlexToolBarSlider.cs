/*
 * Hosts an inner slider as an item inside a toolbar, menu, drop-down menu or ribbon. It mirrors a
 * set of slider dependency properties onto that slider and lays it out next to an optional icon.
 * Most property change callbacks go through a static handler to a protected virtual method, which
 * copies the new value to the inner slider and refreshes; OnInitialized pushes the starting values
 * once. Value changes from the inner slider run through Slider_ValueChanged to the original button
 * or first composite child, then to this item's Value, then to ValueChanged subscribers. Layout
 * sizes the parent container through MeasureSize and ReCalculateSize, then MeasureOverride and
 * ArrangeOverride place the border and slider, swapping axes when docked left or right. Two
 * thread-pool timers hand work back to the dispatcher, one to detect a resting mouse and one to
 * close sub-menus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace TallaTor
{
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    public class FlexToolBarSlider : FlexToolBarBaseButton
    {
        #region Static Fields

        /// <summary>
        /// Registers every dependency property of the item. Most registrations pass a static
        /// callback that forwards to a protected virtual instance method of the same name, so a
        /// derived class can override how a change is applied. Defaults given here never raise
        /// those callbacks, so OnInitialized has to copy the starting values into the inner slider
        /// itself.
        /// </summary>
        static FlexToolBarSlider()
        {
            // Tell the Control that it should Inherit this Style
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexToolBarSlider),
                new FrameworkPropertyMetadata(typeof(FlexToolBarSlider)));

            // allow our control to recieve keyboard focus
            FocusableProperty.OverrideMetadata(typeof(FlexToolBarSlider), new UIPropertyMetadata(true));

            AutoToolTipProperty = DependencyProperty.Register(
                    "AutoToolTip",
                    typeof(bool),
                    typeof(FlexToolBarSlider),
                    new PropertyMetadata(true)
                );

            AutoToolTipPlacementProperty = DependencyProperty.Register(
                    "AutoToolTipPlacement",
                    typeof(AutoToolTipPlacement),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(AutoToolTipPlacement.BottomRight,
                        (PropertyChangedCallback)AutoToolTipPlacementChangedEvent)
                );

            AutoToolTipPrecisionProperty = DependencyProperty.Register(
                    "AutoToolTipPrecision",
                    typeof(int),
                    typeof(FlexToolBarSlider),
                    new PropertyMetadata(0)
                );

            DelayProperty = DependencyProperty.Register(
                    "Delay",
                    typeof(int),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        200,
                        (PropertyChangedCallback)DelayChangedEvent
                        )
                );

            IntervalProperty = DependencyProperty.Register(
                    "Interval",
                    typeof(int),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        200,
                        (PropertyChangedCallback)IntervalChangedEvent
                        )
                );

            IsMoveToPointEnabledProperty = DependencyProperty.Register(
                    "IsMoveToPointEnabled",
                    typeof(bool),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        false,
                        (PropertyChangedCallback)IsMoveToPointEnabledChangedEvent
                        )
                );

            IsSelectionRangeEnabledProperty = DependencyProperty.Register(
                    "IsSelectionRangeEnabled",
                    typeof(bool),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        false,
                        (PropertyChangedCallback)IsSelectionRangeEnabledChangedEvent
                        )
                );

            IsSnapToTickEnabledProperty = DependencyProperty.Register(
                    "IsSnapToTickEnabled",
                    typeof(bool),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        false,
                        (PropertyChangedCallback)IsSnapToTickEnabledChangedEvent
                        )
                );

            MaximumProperty = DependencyProperty.Register(
                    "Maximum",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        1.0,
                        (PropertyChangedCallback)MaximumChangedEvent
                        )
                );

            MinimumProperty = DependencyProperty.Register(
                    "Minimum",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        0.0,
                        (PropertyChangedCallback)MinimumChangedEvent
                        )
                );

            OrientationProperty = DependencyProperty.Register(
                    "Orientation",
                    typeof(Orientation),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        Orientation.Horizontal,
                        (PropertyChangedCallback)OrientationChangedEvent
                        )
                );

            SelectionEndProperty = DependencyProperty.Register(
                    "SelectionEnd",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        1.0,
                        (PropertyChangedCallback)SelectionEndChangedEvent
                        )
                );

            SelectionStartProperty = DependencyProperty.Register(
                    "SelectionStart",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        0.0,
                        (PropertyChangedCallback)SelectionStartChangedEvent
                        )
                );

            TickFrequencyProperty = DependencyProperty.Register(
                    "TickFrequency",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        1.0,
                        (PropertyChangedCallback)TickFrequencyChangedEvent
                        )
                );

            TickPlacementProperty = DependencyProperty.Register(
                    "TickPlacement",
                    typeof(TickPlacement),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        TickPlacement.None,
                        (PropertyChangedCallback)TickPlacementChangedEvent
                        )
                );

            TicksProperty = DependencyProperty.Register(
                    "Ticks",
                    typeof(DoubleCollection),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        null,
                        (PropertyChangedCallback)TicksChangedEvent
                        )
                );

            // NaN is the default. IsExpandable reads NaN as not expandable, so assigning any
            // number marks the item as expandable.
            ExpandedLengthProperty = DependencyProperty.Register(
                    "ExpandedLength",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        Double.NaN,
                        (PropertyChangedCallback)ExpandedLengthChangedEvent
                        )
                );

            ValueProperty = DependencyProperty.Register(
                    "Value",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new FrameworkPropertyMetadata(
                        0.0,
                        (PropertyChangedCallback)ValueChangedEvent
                        )
                );

            // The default is the theme's slider width, read once when the type is initialised.
            // Resource_ThemeChanged reassigns it from the same source, and
            // SliderLengthChangedEvent applies it to the inner slider's long axis.
            SliderLengthProperty = DependencyProperty.Register(
                    "SliderLength",
                    typeof(double),
                    typeof(FlexToolBarSlider),
                    new PropertyMetadata(SystemManager.FlexParameters.SliderSize.Width,
                    new PropertyChangedCallback(SliderLengthChangedEvent))
                );
        }

        #endregion
        #region Fields

        /// <summary>
        /// Raised at the end of Slider_ValueChanged, after this item's own Value has been updated.
        /// Clones subscribe to the original's event so that they follow its value.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
        /// <summary>
        /// Raised by OnThumbDragCompleted, after the THUMBDRAG_COMPLETED command has run and before
        /// the secondary composite commands run.
        /// </summary>
        public event DragCompletedEventHandler DragCompleted;

        /// <summary>
        /// Backing keys for the properties below, assigned in the static constructor. They are
        /// protected, so derived items can read them with GetValue and SetValue.
        /// </summary>
        protected static readonly DependencyProperty AutoToolTipProperty;
        protected static readonly DependencyProperty AutoToolTipPlacementProperty;
        protected static readonly DependencyProperty AutoToolTipPrecisionProperty;
        protected static readonly DependencyProperty DelayProperty;
        protected static readonly DependencyProperty IntervalProperty;
        protected static readonly DependencyProperty IsMoveToPointEnabledProperty;
        protected static readonly DependencyProperty IsSelectionRangeEnabledProperty;
        protected static readonly DependencyProperty IsSnapToTickEnabledProperty;
        protected static readonly DependencyProperty MaximumProperty;
        protected static readonly DependencyProperty MinimumProperty;
        protected static readonly DependencyProperty OrientationProperty;
        protected static readonly DependencyProperty SelectionEndProperty;
        protected static readonly DependencyProperty SelectionStartProperty;
        protected static readonly DependencyProperty TickFrequencyProperty;
        protected static readonly DependencyProperty TickPlacementProperty;
        protected static readonly DependencyProperty TicksProperty;

        protected static readonly DependencyProperty ExpandedLengthProperty;
        protected static readonly DependencyProperty ValueProperty;
        protected static readonly DependencyProperty SliderLengthProperty;

        /// <summary>
        /// Created on first use by CreateMouseHoverTimer and reused after that by changing its
        /// period. It is disposed by DestroyMouseHoverTimer once a hover is detected or animation
        /// stops. Its callbacks run on a thread-pool thread.
        /// </summary>
        System.Threading.Timer m_MouseHoverTimer;
        /// <summary>
        /// Hover period in milliseconds. The pointer must stay at the same position across one tick
        /// of this length before MouseHover runs.
        /// </summary>
        private int m_nHoverTimerInterval = 500;
        /// <summary>
        /// Timer used only while the item sits in a FlexDropDownMenu, and null while idle.
        /// CreateShowDelayTimer refuses to create a second one, and CloseSubMenu disposes it as its
        /// first step.
        /// </summary>
        private System.Threading.Timer m_ShowDelayTimer;
        /// <summary>
        /// The hosted slider exists from construction but joins Children only in the Loaded
        /// handler. Many methods test m_Slider.Parent to tell whether it is attached yet.
        /// </summary>
        FlexBaseSlider m_Slider = new FlexBaseSlider();

        /// <summary>
        /// Pointer position at the previous hover check. A point with NaN coordinates never
        /// compares equal to a real position, so no hover can be detected until
        /// CreateMouseHoverTimer stores a real point.
        /// </summary>
        Point m_ptPreviousMousePos = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// True while the parent toolbar is docked left or right. It is changed only through
        /// AlignVertical, whose setter swaps the item's dimensions.
        /// </summary>
        bool m_bAlignVertical = false;
        /// <summary>
        /// Stays false while the cloning constructors copy settings from the original.
        /// OnValueChanged forwards values back to the original only once this flag is true.
        /// </summary>
        bool m_bDoneClone = false;

        #endregion
        #region Constructors

        /// <summary>
        /// Clone constructor taking a preview flag. If the source is a slider, its settings are
        /// copied through CopyPropertiesFrom, with m_bDoneClone cleared during the copy and set
        /// afterwards.
        /// </summary>
        internal FlexToolBarSlider(FlexToolBarBaseButton originalButton,
            bool bPreview) : base(originalButton, bPreview)
        {
            if ((originalButton != null) && (originalButton is FlexToolBarSlider)) {
                m_bDoneClone = false;
                FlexToolBarSlider slider = originalButton as FlexToolBarSlider;
                CopyPropertiesFrom(slider);
                m_bDoneClone = true;
            }
        }

        /// <summary>
        /// Same as the preview constructor: copies the source slider's settings and only then marks
        /// cloning as done.
        /// </summary>
        internal FlexToolBarSlider(FlexToolBarBaseButton originalButton) :
            base(originalButton)
        {
            if ((originalButton != null) && (originalButton is FlexToolBarSlider)) {
                m_bDoneClone = false;
                FlexToolBarSlider slider = originalButton as FlexToolBarSlider;
                CopyPropertiesFrom(slider);
                m_bDoneClone = true;
            }
        }

        public FlexToolBarSlider()
        {
        }

        /// <summary>
        /// Sizes the item to the theme slider size, then subscribes Slider_ValueChanged to the
        /// slider whose value this item should follow, and wires the inner slider and this item's
        /// own events. Destroy removes exactly these subscriptions, so any handler added here must
        /// also be removed there.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Width = SystemManager.FlexParameters.SliderSize.Width;
            Height = SystemManager.FlexParameters.SliderSize.Height;

            // If the original is a plain slider, this item follows it directly. If the original is
            // a composite, it follows the original's first child, and only when more than one
            // child id exists and that child resolves to a slider. For example, a composite with a
            // single child id subscribes to nothing.
            if ((OriginalButton != null) && (OriginalButton is FlexToolBarSlider)) {
                if (OriginalButton.CompositeChildrenIds == null) {
                    FlexToolBarSlider slider = OriginalButton as FlexToolBarSlider;
                    slider.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                } else {
                    if ((OriginalButton.CompositeChildrenIds != null) &&
                        (OriginalButton.CompositeChildrenIds.Count > 1)) {
                        FlexToolBarBaseButton first = null;
                        if (TorsaVoToolItemManager.GetToolItem(OriginalButton.CompositeChildrenIds[0], out first) &&
                            (first is FlexToolBarSlider)) {
                            FlexToolBarSlider slider = first as FlexToolBarSlider;
                            slider.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                        }
                    }
                }
            }

            // Container is set before the event hookups. The inner slider's focus, press and value
            // events all route back into this item.
            m_Slider.Container = this;
            m_Slider.GotFocus += new RoutedEventHandler(Slider_GotFocus);
            m_Slider.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(Slider_PreviewMouseLeftButtonDown);
            m_Slider.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(Slider_PreviewMouseLeftButtonUp);
            m_Slider.LostFocus += new RoutedEventHandler(Slider_LostFocus);
            m_Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);

            // IsEnabledChanged keeps the inner slider's enabled state in step, SizeChanged updates
            // the clip, and Loaded attaches the inner slider.
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(FlexToolBarSlider_IsEnabledChanged);
            SizeChanged += new SizeChangedEventHandler(FlexToolBarSlider_SizeChanged);
            Loaded += new RoutedEventHandler(FlexToolBarSlider_Loaded);
        }

        /// <summary>
        /// A non-cloned item survives an unforced destroy and returns at once. Otherwise timers and
        /// animation stop before base.Destroy, then every subscription made in Initialize,
        /// CompositeChildrenChanged and the constructor-time hookups is removed. A new delegate
        /// with the same target and method removes the earlier subscription.
        /// </summary>
        public override void Destroy(Boolean bForced)
        {
            if (!IsClonedItem && !bForced) {
                return;
            }

            StopAnimation();
            DestroyAnimationTimer();
            DestroyShowDelayTimer();

            base.Destroy(bForced);

            if ((OriginalButton != null) && (OriginalButton is FlexToolBarSlider)) {
                if (OriginalButton.CompositeChildrenIds == null) {
                    FlexToolBarSlider slider = OriginalButton as FlexToolBarSlider;
                    slider.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                } else {
                    if ((OriginalButton.CompositeChildrenIds != null) &&
                        (OriginalButton.CompositeChildrenIds.Count > 1)) {
                        FlexToolBarBaseButton first = null;
                        if (TorsaVoToolItemManager.GetToolItem(OriginalButton.CompositeChildrenIds[0], out first) &&
                            (first is FlexToolBarSlider)) {
                            FlexToolBarSlider slider = first as FlexToolBarSlider;
                            slider.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                        }
                    }
                }
            } else {
                if ((CompositeChildrenIds != null) && (CompositeChildrenIds.Count > 1)) {
                    FlexToolBarBaseButton first = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out first) &&
                        (first is FlexToolBarSlider)) {
                        FlexToolBarSlider slider = first as FlexToolBarSlider;
                        slider.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                    }
                }
            }

            m_Slider.GotFocus -= new RoutedEventHandler(Slider_GotFocus);
            m_Slider.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(Slider_PreviewMouseLeftButtonDown);
            m_Slider.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Slider_PreviewMouseLeftButtonUp);
            m_Slider.LostFocus -= new RoutedEventHandler(Slider_LostFocus);
            m_Slider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(Slider_ValueChanged);
            // The inner slider's own Destroy runs only after all of its handlers into this item
            // have been detached.
            m_Slider.Destroy();

            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(FlexToolBarSlider_IsEnabledChanged);
            SizeChanged -= new SizeChangedEventHandler(FlexToolBarSlider_SizeChanged);
            Loaded -= new RoutedEventHandler(FlexToolBarSlider_Loaded);
        }

        /// <summary>
        /// The slider length is reset from the theme before the base handler runs, so any refresh
        /// done by the base already sees the new length.
        /// </summary>
        protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            SliderLength = SystemManager.FlexParameters.SliderSize.Width;
            base.Resource_ThemeChanged(sender, e);
        }

        /// <summary>
        /// Loaded can fire more than once as the item re-enters the tree. The Parent check keeps
        /// the inner slider from being added to Children twice. Enabled state is copied on attach
        /// because IsEnabledChanged may have fired before it.
        /// </summary>
        protected void FlexToolBarSlider_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_Slider.Parent == null) {
                Children.Add(m_Slider);
                m_Slider.IsEnabled = IsEnabled;
                Refresh();
            }
        }

        /// <summary>
        /// Redraws on press and release because OnRender shrinks the background when LeftDown is
        /// set or the inner slider has focus.
        /// </summary>
        protected void Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Refresh();
        }

        protected void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// A new size can change VisibleArea's relation to the bounds, so the clip is rebuilt.
        /// </summary>
        protected void FlexToolBarSlider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClipRegion();
        }

        /// <summary>
        /// Keeps the inner slider's enabled state equal to the item's and updates the border to
        /// match.
        /// </summary>
        protected void FlexToolBarSlider_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            m_Slider.IsEnabled = IsEnabled;
            UpdateBorder();
        }

        /// <summary>
        /// Receives value changes from the inner slider and from the followed original or first
        /// child. The new value goes first to the original (a plain slider or its first composite
        /// child) or, for a composite item, to its own first child, then to this item's Value, and
        /// finally to ValueChanged subscribers with the same event args.
        /// </summary>
        protected void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if ((OriginalButton != null) && (OriginalButton is FlexToolBarSlider)) {
                if (OriginalButton.CompositeChildrenIds == null) {
                    FlexToolBarSlider slider = OriginalButton as FlexToolBarSlider;
                    slider.Value = e.NewValue;
                } else {
                    if ((OriginalButton.CompositeChildrenIds != null) &&
                        (OriginalButton.CompositeChildrenIds.Count > 1)) {
                        FlexToolBarBaseButton first = null;
                        if (TorsaVoToolItemManager.GetToolItem(OriginalButton.CompositeChildrenIds[0], out first) &&
                            (first is FlexToolBarSlider)) {
                            FlexToolBarSlider slider = first as FlexToolBarSlider;
                            slider.Value = e.NewValue;
                        }
                    }
                }
            } else {
                if ((CompositeChildrenIds != null) && (CompositeChildrenIds.Count > 1)) {
                    FlexToolBarBaseButton first = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out first) &&
                        (first is FlexToolBarSlider)) {
                        FlexToolBarSlider slider = first as FlexToolBarSlider;
                        slider.Value = e.NewValue;
                    }
                }
            }

            // Setting Value runs ValueChangedEvent, which clamps the value to the selection range
            // when that range is enabled and writes the result back to the inner slider.
            Value = e.NewValue;

            if (ValueChanged != null) {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Focus changes on the inner slider are re-raised as this item's focus events. Then the
        /// border and drawing are updated, since OnRender checks m_Slider.IsFocused.
        /// </summary>
        protected void Slider_LostFocus(object sender, RoutedEventArgs e)
        {
            RaiseLostFocus();
            UpdateBorder();
            Refresh();
        }

        protected void Slider_GotFocus(object sender, RoutedEventArgs e)
        {
            RaiseGotFocus();
            UpdateBorder();
            Refresh();
        }

        #endregion
        #region Event Handlers
        #endregion
        #region Methods
        #region Overriden

        /// <summary>
        /// Property change callbacks fire only on changes, so the current values, including
        /// defaults from registration, are pushed into the inner slider here once. Afterwards the
        /// callbacks keep it in step. The border style and the INITIALIZE command follow.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
            // Clipping is turned off for both the item and the inner slider. UpdateClipRegion
            // turns it back on once a non-empty VisibleArea exists.
            ClipToBounds = false;
            m_Slider.ClipToBounds = false;

            m_Slider.Delay = Delay;
            m_Slider.AutoToolTipPlacement = AutoToolTipPlacement;
            m_Slider.AutoToolTipPrecision = AutoToolTipPrecision;
            m_Slider.Interval = Interval;
            m_Slider.IsMoveToPointEnabled = IsMoveToPointEnabled;
            m_Slider.IsSelectionRangeEnabled = IsSelectionRangeEnabled;
            m_Slider.IsSnapToTickEnabled = IsSnapToTickEnabled;
            m_Slider.Maximum = Maximum;
            m_Slider.Minimum = Minimum;
            m_Slider.Orientation = Orientation;
            // Left and top alignment lets the explicit rectangles passed to Arrange in
            // ArrangeOverride decide where the slider sits.
            m_Slider.HorizontalAlignment = HorizontalAlignment.Left;
            m_Slider.VerticalAlignment = VerticalAlignment.Top;
            m_Slider.SelectionEnd = SelectionEnd;
            m_Slider.SelectionStart = SelectionStart;
            m_Slider.TickFrequency = TickFrequency;
            m_Slider.TickPlacement = TickPlacement;
            m_Slider.Ticks = Ticks;
            m_Slider.Value = Value;

            // Transparent fill with a hit-coloured 2-pixel rounded border. UpdateBorder later
            // switches the brush and thickness depending on hit, checked and customization state.
            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(2);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }

        /// <summary>
        /// Docking left or right turns on vertical alignment, and any other dock turns it off. The
        /// AlignVertical setter swaps dimensions only when the value actually changes.
        /// </summary>
        protected override void ParenToolBar_DockStyleChanged(object sender, DockStyleChangedEventArgs e)
        {
            base.ParenToolBar_DockStyleChanged(sender, e);

            if ((e.NewDockStyle == FLEX_DOCKING_ALIGN.LEFT) ||
                (e.NewDockStyle == FLEX_DOCKING_ALIGN.RIGHT)) {
                AlignVertical = true;
            } else {
                AlignVertical = false;
            }
        }

        /// <summary>
        /// Draws a rounded background and then either the drop-down menu layout or the icon. The
        /// slider itself is a child element and draws on its own. Items without a size of at least
        /// 4 by 4, or detached outside design mode, draw nothing.
        /// </summary>
        override protected void OnRender(DrawingContext drawingContext)
        {
            if (Double.IsNaN(Width) || Double.IsNaN(Height) || (Width < 4) || (Height < 4)) {
                return;
            }

            if (!DesignMode && (Parent == null)) {
                return;
            }

            // The background inset is 2 on each side, and 4 while pressed or while the inner
            // slider has focus. With Width 100 and Height 40, the rectangle is (2,2,96,36), or
            // (4,4,92,32) when pressed.
            Rect buttonRect = new Rect(2, 2, Width - 4, Height - 4);
            if (LeftDown || m_Slider.IsFocused)
                buttonRect.Inflate(-2, -2);

            GeometryGroup geom = new GeometryGroup();
            RectangleGeometry rectGeometry = new RectangleGeometry(buttonRect, 5, 5);
            geom.Children.Add(rectGeometry);

            drawingContext.DrawGeometry(Background, null, geom);

            // Inside a drop-down menu the icon uses the menu's column layout, so the toolbar icon
            // placement in DrawIcon is skipped.
            if (IsDropDownItem) {
                DrawDropDownMenuItem(drawingContext);
                return;
            }

            DrawIcon(drawingContext);
        }

        /// <summary>
        /// Lays out drop-down columns, each as wide as the menu's IconSize: a check column when the
        /// item is checkable, then an icon column. Content is centred in its column using hMargin
        /// and vMargin. With a menu IconSize of 24, an item IconSize of 16 and Height 30, hMargin
        /// is 4 and vMargin is 7.
        /// </summary>
        protected void DrawDropDownMenuItem(DrawingContext drawingContext)
        {
            if (!(Parent is FlexDropDownMenu))
                return;

            FlexDropDownMenu menu = Parent as FlexDropDownMenu;

            double width = menu.IconSize;
            double x = 0;
            double hMargin = (width - IconSize) / 2;
            double vMargin = (Height - IconSize) / 2;

            if (IsCheckable) {
                if (Checked) {
                    Rect iconRect = new Rect(x + hMargin, vMargin, IconSize, IconSize);
                    Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(0xff, 0x00, 0x00)), 2);

                    // Pressed or focused shrinks the icon rectangle by 20% of its size on each
                    // side. A 16-pixel icon becomes 16 - 2 × 3.2 = 9.6 pixels.
                    if (LeftDown || m_Slider.IsFocused) {
                        double xInflate = iconRect.Width * 0.2;
                        double yInflate = iconRect.Height * 0.2;

                        iconRect.Inflate(-xInflate, -yInflate);
                    }

                    //Draw a check mark
                    Point pt1 = new Point(iconRect.Left + iconRect.Width / 4,
                        iconRect.Top + iconRect.Height / 2);
                    Point pt2 = new Point(iconRect.Left + iconRect.Width / 2,
                        iconRect.Bottom - iconRect.Height / 4);
                    Point pt3 = new Point(iconRect.Right - iconRect.Width / 4,
                        iconRect.Top + iconRect.Height / 5);

                    // The check mark is two strokes through points at fixed fractions of the
                    // rectangle. For a 16×16 rectangle at the origin they are (4,8), (8,12) and
                    // (12,3.2).
                    drawingContext.DrawLine(pen, pt1, pt2);
                    drawingContext.DrawLine(pen, pt2, pt3);
                }

                // The check column is reserved whenever the item is checkable, even when
                // unchecked, so the icon column keeps the same x.
                x += width;
            }

            if (HasIcon && (Icon != null)) {
                double xPos = x + hMargin;
                double yPos = vMargin;
                Rect iconRect = new Rect(xPos, yPos, IconSize, IconSize);

                if (LeftDown || m_Slider.IsFocused) {
                    double xInflate = iconRect.Width * 0.2;
                    double yInflate = iconRect.Height * 0.2;

                    iconRect.Inflate(-xInflate, -yInflate);
                }

                // Disabled items draw the icon at half opacity. The push is matched by the Pop
                // below, under the same condition.
                if (!IsEnabled) {
                    drawingContext.PushOpacity(0.5);
                }
                drawingContext.DrawImage(Icon, iconRect);
                if (!IsEnabled)
                    drawingContext.Pop();
            }
        }


        /// <summary>
        /// Refreshes for the pressed look before running base handling. In vertical alignment, a
        /// press that hits the item while the inner slider is still unattached moves focus to the
        /// inner slider.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Refresh();
            base.OnMouseLeftButtonDown(e);

            if (AlignVertical == false)
                return;

            //check the slider is hit
            if (m_Slider.Parent == null) {
                if (HitTest()) {
                    TallaTorUtil.SetFocus(m_Slider);
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Refresh();
            // Releasing the button restarts the hover timer, so the slider is expanded or
            // collapsed once the pointer has rested for one period.
            CreateMouseHoverTimer(m_nHoverTimerInterval);
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// These public forwarders, like those further down, only pass their event to
        /// TallaTorUtil.ExecuteCommand under this item's CommandID, tagged with a matching
        /// COMMAND_EVENT value.
        /// </summary>
        public virtual void OnMouseWheelOnBaseSlider(MouseWheelEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }

        public virtual void OnMouseDownOnBaseSlider(MouseButtonEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

        public virtual void OnMouseUpOnBaseSlider(MouseButtonEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

        public virtual void OnKeyDown(KeyEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);
        }

        public virtual void OnLostFocus(RoutedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e);
        }

        public virtual void OnGotFocus(RoutedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e);
        }

        public virtual void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }

        public virtual void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

        /// <summary>
        /// Entries outside a non-empty VisibleArea are ignored, so a partly hidden item reacts only
        /// where it can be seen. For an item in a FlexMenu, entering closes that menu's open
        /// sub-menu without the hover or show-delay timers. Otherwise the hover timer starts unless
        /// the left button is held, and drop-down items start the show-delay timer.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            Rect visibleArea = VisibleArea;
            if (!visibleArea.IsEmpty) {
                if (!visibleArea.Contains(e.GetPosition(this)))
                    return;
            }

            Hit = true;

            if (Parent is FlexMenu) {
                FlexMenu menu = Parent as FlexMenu;
                if (menu.VisibleSubMenu != null) {
                    menu.VisibleSubMenu.Close(false);
                }
            } else {
                if (e.LeftButton != MouseButtonState.Pressed) {
                    CreateMouseHoverTimer(m_nHoverTimerInterval);
                }

                if (IsDropDownItem) {
                    CreateShowDelayTimer();
                }
            }

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);
        }

        /// <summary>
        /// The hover timer restarts on leave as well. Its next resting tick calls MouseHover, which
        /// collapses the slider because neither hit test succeeds.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            Hit = false;
            CreateMouseHoverTimer(m_nHoverTimerInterval);
            if (IsDropDownItem) {
                DestroyShowDelayTimer();
            }

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

        /// <summary>
        /// Starts the delay only for enabled drop-down items with no timer already running. The
        /// first tick comes after 500 ms, and later ticks every 500 ms until CloseSubMenu disposes
        /// the timer.
        /// </summary>
        void CreateShowDelayTimer()
        {
            if (!IsDropDownItem)
                return;

            if (this.IsEnabled == false)
                return;

            if (m_ShowDelayTimer != null)
                return;

            TimerCallback callback = new TimerCallback(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer = new System.Threading.Timer(callback);
            m_ShowDelayTimer.Change(500, 500);
        }

        /// <summary>
        /// Change(-1, -1) stops further callbacks before Dispose, and clearing the field lets the
        /// callbacks and CreateShowDelayTimer see that no timer exists.
        /// </summary>
        void DestroyShowDelayTimer()
        {
            if (m_ShowDelayTimer == null)
                return;

            m_ShowDelayTimer.Change(-1, -1);
            m_ShowDelayTimer.Dispose();
            m_ShowDelayTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread. It returns at once if the timer has already been cleared,
        /// otherwise it queues CloseSubMenu on the main window's dispatcher at Send priority so the
        /// menu work happens on the UI thread.
        /// </summary>
        protected void ShowDelayTimer_Elapsed(System.Object sender)
        {
            if (m_ShowDelayTimer == null) {
                return;
            }

            Action action = () => {
                CloseSubMenu(this);
            };

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, action);
        }


        /// <summary>
        /// Static entry point used by the dispatched lambda.
        /// </summary>
        internal static void CloseSubMenu(FlexToolBarSlider slider)
        {
            slider.CloseSubMenu();
        }

        /// <summary>
        /// Disposes the show-delay timer first, so a single delay closes the menu at most once per
        /// timer. Then, for an enabled drop-down item, it closes the parent menu's open sub-menu.
        /// In a FlexDropDownMenu it also records that menu as
        /// TallaTorDockingManager.ActiveDropDownMenu.
        /// </summary>
        internal void CloseSubMenu()
        {
            DestroyShowDelayTimer();

            if (!IsEnabled) {
                return;
            }

            if (Parent == null)
                return;

            if (!IsDropDownItem)
                return;

            if (Parent is FlexDropDownMenu) {
                FlexDropDownMenu menu = Parent as FlexDropDownMenu;
                if (menu.VisibleSubMenu != null) {
                    menu.VisibleSubMenu.Close(true);
                }

                TallaTorDockingManager.ActiveDropDownMenu = menu;
            } else if (Parent is FlexMenu) {
                FlexMenu menu = Parent as FlexMenu;
                if (menu.VisibleSubMenu != null) {
                    menu.VisibleSubMenu.Close(false);
                }
            }
        }

        /// <summary>
        /// Draws the icon in the rectangle from IconArea. It draws nothing when that rectangle is
        /// empty, which happens when there is no icon or Appearence is not ImageAndText. Pressing
        /// shrinks it by 20% and disabling halves its opacity, as in the drop-down drawing.
        /// </summary>
        protected void DrawIcon(DrawingContext drawingContext)
        {
            Rect iconRect = IconArea();
            if (iconRect.IsEmpty)
                return;

            if (LeftDown || m_Slider.IsFocused) {
                double xInflate = iconRect.Width * 0.2;
                double yInflate = iconRect.Height * 0.2;

                iconRect.Inflate(-xInflate, -yInflate);
            }

            if (!IsEnabled) {
                drawingContext.PushOpacity(0.5);
            }
            drawingContext.DrawImage(Icon, iconRect);
            if (!IsEnabled)
                drawingContext.Pop();
        }

        /// <summary>
        /// Places the icon relative to the slider's desired size, using a 5-pixel gap between them.
        /// Only ImageAndText yields a rectangle. For example, with Height 60, IconSize 16, a slider
        /// height of 20 and ImageAboveText, yPos is (60 - 5 - 16 - 20) / 2 = 9.5, and
        /// TextAboveImage moves the icon down by 25.
        /// </summary>
        internal virtual Rect IconArea()
        {
            if (Icon == null)
                return Rect.Empty;

            Rect iconRect = Rect.Empty;

            Size baseSliderDesiredSize = GetBaseSliderDesiredSize();

            if (AlignVertical) {
                switch (Appearence) {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation) {
                    case TextImageRelation.ImageAboveText: {
                            double xPos = (Width - IconSize) / 2;
                            double yPos = (Height - 5 - IconSize - baseSliderDesiredSize.Height) / 2;

                            iconRect = new Rect(xPos, yPos, IconSize, IconSize);
                        }
                        break;

                    case TextImageRelation.TextAboveImage: {
                            double xPos = (Width - IconSize) / 2;
                            double yPos = (Height - 5 - IconSize - baseSliderDesiredSize.Height) / 2;

                            iconRect = new Rect(xPos, yPos + 5 + baseSliderDesiredSize.Height, IconSize, IconSize);
                        }
                        break;

                    case TextImageRelation.TextBeforeImage: {
                            double xPos = (Width - 5 - IconSize - baseSliderDesiredSize.Width) / 2;
                            double yPos = (Height - IconSize) / 2;

                            iconRect = new Rect(xPos + 5 + baseSliderDesiredSize.Width, yPos, IconSize, IconSize);
                        }
                        break;

                    default: {
                            double xPos = (Width - 5 - IconSize - baseSliderDesiredSize.Width) / 2;
                            double yPos = (Height - IconSize) / 2;

                            iconRect = new Rect(xPos, yPos, IconSize, IconSize);
                        }
                        break;
                    }
                    break;

                default:
                    iconRect = Rect.Empty;
                    break;
                }
            } else {
                // In horizontal layout, left-aligned text pins the icon-and-slider group 5 pixels
                // from the left. Otherwise the group of SliderLength + IconSize + 5 is centred, so
                // with Width 150, SliderLength 100 and IconSize 16 the group starts at 14.5.
                Boolean bLeftAligned = (HorizontalTextAlignment == HorizontalAlignment.Left);

                switch (Appearence) {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation) {
                    case TextImageRelation.ImageAboveText: {
                            double xPos = (Width - IconSize) / 2;
                            double yPos = (Height - 5 - IconSize - baseSliderDesiredSize.Height) / 2;

                            iconRect = new Rect(xPos, yPos, IconSize, IconSize);
                        }
                        break;

                    case TextImageRelation.TextAboveImage: {
                            double xPos = (Width - IconSize) / 2;
                            double yPos = (Height - 5 - IconSize - baseSliderDesiredSize.Height) / 2;

                            iconRect = new Rect(xPos, yPos + 5 + baseSliderDesiredSize.Height, IconSize, IconSize);
                        }
                        break;

                    case TextImageRelation.TextBeforeImage: {
                            double xPos = (bLeftAligned) ? 5 : (Width - (SliderLength + IconSize + 5)) / 2;
                            double yPos = (Height - IconSize) / 2;

                            // For TextBeforeImage the icon sits after the slider, shifted by the
                            // slider width plus the 5-pixel gap.
                            iconRect = new Rect(xPos + 5 + baseSliderDesiredSize.Width, yPos, IconSize, IconSize);
                        }
                        break;

                    default: {
                            double xPos = (bLeftAligned) ? 5 : (Width - (SliderLength + IconSize + 5)) / 2;
                            double yPos = (Height - IconSize) / 2;

                            iconRect = new Rect(xPos, yPos, IconSize, IconSize);
                        }
                        break;
                    }
                    break;

                default:
                    iconRect = Rect.Empty;
                    break;
                }
            }

            return iconRect;
        }

        /// <summary>
        /// While layout is suspended, this only records that a relayout is needed. Otherwise it
        /// remeasures the parent container and resizes it only when the measured size differs from
        /// its current size.
        /// </summary>
        protected override void ReCalculateSize()
        {
            if (SuspendLayout) {
                m_bNeedRelayout = true;
                return;
            }

            Double prevWidth = Width;
            Double prevHeight = Height;

            // Each container kind is resized from its own MeasureSize, and a ribbon strip resizes
            // its RibbonPanel instead of itself. An empty measured size leaves the container
            // unchanged.
            if (Parent != null) {
                if (Parent is FlexToolBar) {
                    FlexToolBar toolBar = Parent as FlexToolBar;
                    Size size = toolBar.MeasureSize(false, toolBar.FlexDock);

                    if (!size.IsEmpty) {
                        if ((toolBar.Width != size.Width) || (toolBar.Height != size.Height)) {
                            toolBar.Width = size.Width;
                            toolBar.Height = size.Height;
                            toolBar.Refresh();
                        }
                    }
                } else if (Parent is FlexMenu) {
                    FlexMenu menu = Parent as FlexMenu;
                    Size size = menu.MeasureSize();

                    if (!size.IsEmpty) {
                        if ((menu.Width != size.Width) || (menu.Height != size.Height)) {
                            menu.Width = size.Width;
                            menu.Height = size.Height;
                            menu.Refresh();
                        }
                    }
                } else if (Parent is FlexDropDownMenu) {
                    FlexDropDownMenu dropDownMenu = Parent as FlexDropDownMenu;
                    Size size = dropDownMenu.MeasureSize();

                    if (!size.IsEmpty) {
                        if ((dropDownMenu.Width != size.Width) || (dropDownMenu.Height != size.Height)) {
                            dropDownMenu.Width = size.Width;
                            dropDownMenu.Height = size.Height;
                            dropDownMenu.Refresh();
                        }
                    }
                } else if (Parent is FlexRibbonMenu) {
                    FlexRibbonMenu ribbonMenu = Parent as FlexRibbonMenu;
                    Size size = ribbonMenu.MeasureSize();

                    if (!size.IsEmpty) {
                        if ((ribbonMenu.Width != size.Width) || (ribbonMenu.Height != size.Height)) {
                            ribbonMenu.Width = size.Width;
                            ribbonMenu.Height = size.Height;
                            ribbonMenu.Refresh();
                        }
                    }
                } else if (Parent is FlexRibbonStrip) {
                    FlexRibbonStrip ribbonStrip = Parent as FlexRibbonStrip;
                    FlexRibbonPanel panel = ribbonStrip.RibbonPanel;
                    if (panel != null) {
                        Size size = panel.MeasureSize();

                        // Outside design mode, the panel width is capped by the width of the panel
                        // that contains it.
                        if (!DesignMode) {
                            if ((panel.Parent != null) && (panel.Parent is Panel)) {
                                Panel parentPanel = panel.Parent as Panel;
                                size.Width = Math.Min(parentPanel.Width, size.Width);
                            }
                        }

                        if (!size.IsEmpty) {
                            if ((panel.Width != size.Width) || (panel.Height != size.Height)) {
                                panel.Width = size.Width;
                                panel.Height = size.Height;
                                panel.Refresh();
                            }
                        }
                    }
                }
            }

            // Refresh is called here only when this item's own Width and Height are the same as on
            // entry.
            if ((prevWidth == Width) && (prevHeight == Height)) {
                Refresh();
            }
        }

        /// <summary>
        /// The drop-down size is the slider width plus the icon plus 15, by the taller of slider
        /// and icon plus 10, rounded up. With a 100×22 slider and a 16-pixel icon this gives
        /// 131×32.
        /// </summary>
        private Size MeasureSizeAsDropDownItem()
        {
            Size sliderDesiredSize = GetBaseSliderDesiredSize();
            Double baseSliderDesiredWidth = sliderDesiredSize.Width;
            Double baseSliderDesiredHeight = sliderDesiredSize.Height;
            Double iconWidth = 0;
            Double iconHeight = 0;

            if (Icon != null) {
                iconWidth = IconSize;
                iconHeight = IconSize;
            }

            double width = baseSliderDesiredWidth + iconWidth + 15;
            double height = Math.Max(baseSliderDesiredHeight, iconHeight) + 10;

            Size size1 = new Size(Math.Ceiling(width), Math.Ceiling(height));
            return size1;
        }

        /// <summary>
        /// Returns the space the item needs in its parent. It returns Size.Empty when either
        /// dimension is NaN, and uses the drop-down formula when bDropDown is set. Otherwise it
        /// combines SliderLength, the slider's thickness and the icon with 10- and 15-pixel
        /// padding, rounded up.
        /// </summary>
        public override Size MeasureSize(Boolean bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            if (Double.IsNaN(Width) || Double.IsNaN(Height))
                return Size.Empty;

            if (bDropDown) {
                return MeasureSizeAsDropDownItem();
            }

            Double iconWidth = 0;
            Double iconHeight = 0;

            if (Icon != null) {
                iconWidth = IconSize;
                iconHeight = IconSize;
            }

            Double cx = Double.NaN;
            Double cy = Double.NaN;

            Boolean bDesignMode = DesignMode;
            // bHorz is true for left or right docking outside design mode. In that branch
            // SliderLength runs along cy and the slider thickness along cx.
            Boolean bHorz = ((bDesignMode == false) &&
                ((nDock == FLEX_DOCKING_ALIGN.LEFT) || (nDock == FLEX_DOCKING_ALIGN.RIGHT)));

            Double baseSliderDesiredHeight = Double.NaN;

            // The thickness comes from the inner slider's desired width when it is vertical, and
            // from its desired height otherwise. Before it is attached, the theme slider height is
            // used. For example, horizontal with Appearence Text, SliderLength 100 and a thickness
            // of 24 gives 110×34.
            if (m_Slider.Orientation == Orientation.Vertical) {
                m_Slider.Measure(new Size(Width, SliderLength));
                baseSliderDesiredHeight = (m_Slider.Parent == null) ? SystemManager.FlexParameters.SliderSize.Height : m_Slider.DesiredSize.Width;
            } else {
                m_Slider.Measure(new Size(SliderLength, Height));
                baseSliderDesiredHeight = (m_Slider.Parent == null) ? SystemManager.FlexParameters.SliderSize.Height : m_Slider.DesiredSize.Height;
            }

            if (bHorz) {
                switch (Appearence) {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation) {
                    case TextImageRelation.ImageBeforeText:
                    case TextImageRelation.TextBeforeImage:
                        cx = baseSliderDesiredHeight + iconWidth + 15;
                        cy = Math.Max(SliderLength, iconHeight) + 10;
                        break;

                    default:
                        cx = Math.Max(baseSliderDesiredHeight, iconWidth) + 10;
                        cy = SliderLength + iconHeight + 15;
                        break;
                    }
                    break;

                default:
                    cx = baseSliderDesiredHeight + 10;
                    cy = SliderLength + 10;
                    break;
                }
            } else {
                switch (Appearence) {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation) {
                    case TextImageRelation.TextAboveImage:
                    case TextImageRelation.ImageAboveText:
                        cx = Math.Max(iconWidth, SliderLength) + 10;
                        cy = baseSliderDesiredHeight + iconHeight + 15;
                        break;

                    default:
                        cx = iconWidth + SliderLength + 15;
                        cy = Math.Max(baseSliderDesiredHeight, iconHeight) + 10;
                        break;
                    }
                    break;

                default:
                    cx = SliderLength + 10;
                    cy = baseSliderDesiredHeight + 10;
                    break;
                }
            }

            Size size = new Size(Math.Ceiling(cx), Math.Ceiling(cy));
            return size;
        }

        /// <summary>
        /// Arranges the border over GetBorder's rectangle, then places the attached inner slider
        /// according to drop-down state, alignment, Appearence and Relation, and finally restacks
        /// children so the border lies underneath. It always returns finalSize unchanged.
        /// </summary>
        override protected Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Border.Parent != null) {
                Rect borderRect = GetBorder();
                if (!borderRect.IsEmpty) {
                    m_Border.Arrange(borderRect);
                }
            }

            if (m_Slider.Parent == this) {
                if (IsDropDownItem) {
                    return ArrangeBaseSliderAsDropDownItem(finalSize);
                } else {
                    Double iconWidth = 0;
                    Double iconHeight = 0;

                    if (Icon != null) {
                        iconWidth = IconSize;
                        iconHeight = IconSize;
                    }

                    // In vertical alignment the slider's long side is its height. The slider is
                    // centred across the item, and the icon goes above or beside it with a 5-pixel
                    // gap, mirroring the placement in IconArea.
                    if (AlignVertical) {
                        Double sliderWidth = m_Slider.Width;

                        switch (Appearence) {
                        case ToolBarItemDisplayStyle.ImageAndText:
                            switch (Relation) {
                            case TextImageRelation.ImageAboveText: {
                                    // The icon-plus-slider stack is centred vertically. For
                                    // example, with Height 150, SliderLength 100 and a 16-pixel
                                    // icon, yPos is 14.5, and for ImageAboveText the slider starts
                                    // at 35.5.
                                    double yPos = (Height - (SliderLength + iconHeight + 5)) / 2;
                                    double xPos = (Width - sliderWidth) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos + 5 + iconHeight, m_Slider.Width,
                                        m_Slider.Height));
                                }
                                break;

                            case TextImageRelation.TextAboveImage: {
                                    double yPos = (Height - (SliderLength + iconHeight + 5)) / 2;
                                    double xPos = (Width - sliderWidth) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;

                            case TextImageRelation.TextBeforeImage: {
                                    double yPos = (Height - SliderLength) / 2;
                                    double xPos = (Width - iconWidth - 5 - sliderWidth) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;

                            default: {
                                    double yPos = (Height - SliderLength) / 2;
                                    double xPos = (Width - iconWidth - 5 - sliderWidth) / 2;

                                    m_Slider.Arrange(new Rect(xPos + iconWidth + 5, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;
                            }
                            break;

                        default: {
                                double yPos = (Height - SliderLength) / 2;
                                double xPos = (Width - sliderWidth) / 2;

                                m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                            }
                            break;
                        }
                    } else {
                        // In horizontal alignment the slider is centred vertically. Horizontally
                        // it starts 5 pixels in when text is left-aligned, and otherwise the group
                        // is centred. With Width 150 and SliderLength 100 and no icon, it starts
                        // at 25.
                        Boolean bLeftAligned = (HorizontalTextAlignment == HorizontalAlignment.Left);

                        Double sliderHeight = m_Slider.Height;

                        switch (Appearence) {
                        case ToolBarItemDisplayStyle.ImageAndText:
                            switch (Relation) {
                            case TextImageRelation.ImageAboveText: {
                                    double xPos = (Width - SliderLength) / 2;
                                    double yPos = (Height - 5 - iconHeight - sliderHeight) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos + iconHeight + 5, m_Slider.Width, m_Slider.Height));
                                }
                                break;

                            case TextImageRelation.TextAboveImage: {
                                    double xPos = (Width - SliderLength) / 2;
                                    double yPos = (Height - 5 - iconHeight - sliderHeight) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;

                            case TextImageRelation.TextBeforeImage: {
                                    double xPos = (bLeftAligned) ? 5 : ((Width - (SliderLength + iconWidth + 5)) / 2);
                                    double yPos = (Height - sliderHeight) / 2;

                                    m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;

                            default: {
                                    double xPos = (bLeftAligned) ? 5 : ((Width - (SliderLength + iconWidth + 5)) / 2);
                                    double yPos = (Height - sliderHeight) / 2;

                                    m_Slider.Arrange(new Rect(xPos + iconWidth + 5, yPos, m_Slider.Width, m_Slider.Height));
                                }
                                break;
                            }
                            break;

                        default: {
                                double xPos = (bLeftAligned) ? 5 : ((Width - SliderLength) / 2);
                                double yPos = (Height - sliderHeight) / 2;

                                m_Slider.Arrange(new Rect(xPos, yPos, m_Slider.Width, m_Slider.Height));
                            }
                            break;
                        }
                    }
                }
            }

            // Restacking after every arrange keeps the border below the slider even when
            // UpdateBorder has just re-added it at the end of Children.
            ReorderZIndex();

            return finalSize;
        }

        /// <summary>
        /// Only reached for drop-down items, so Parent is a FlexDropDownMenu here. The slider
        /// starts after one column per check and icon, or one empty column when there is neither,
        /// plus 5. With a menu IconSize of 24 this is 53 for a checkable item with an icon, and 29
        /// for a plain item.
        /// </summary>
        protected Size ArrangeBaseSliderAsDropDownItem(Size finalSize)
        {
            FlexDropDownMenu menu = Parent as FlexDropDownMenu;
            double width = menu.IconSize;
            double x = 0;

            if (IsCheckable)
                x += width;

            if (HasIcon)
                x += width;

            if (!HasIcon && !IsCheckable)
                x += width;

            x += 5;

            if (m_Slider.Parent != null) {
                m_Slider.Arrange(new Rect(x, (Height - m_Slider.Height) / 2,
                    m_Slider.Width, m_Slider.Height));
            }

            ReorderZIndex();

            return finalSize;
        }

        /// <summary>
        /// The border and slider sizes are fixed before base measuring, so the base sees their
        /// final dimensions. The slider's measure is invalidated first so it remeasures with the
        /// new Width and Height.
        /// </summary>
        override protected Size MeasureOverride(Size availableSize)
        {
            if (m_Border.Parent != null) {
                Rect borderRect = GetBorder();
                if (!borderRect.IsEmpty) {
                    m_Border.Width = borderRect.Width;
                    m_Border.Height = borderRect.Height;
                }
            }

            if (m_Slider.Parent == this) {
                Size sliderDesiredSize = GetBaseSliderDesiredSize();
                m_Slider.InvalidateMeasure();
                m_Slider.Width = sliderDesiredSize.Width;
                m_Slider.Height = sliderDesiredSize.Height;
            }

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Starts from the full item rectangle. A checked, non-hit item is inset by 3 across its
        /// thin axis, and a press insets 3 more on every side. For example, Width 100 and Height
        /// 40, checked and horizontal, gives (0,3,100,34), and pressed gives (3,6,94,28).
        /// </summary>
        private Rect GetBorder()
        {
            Boolean bAlignVert = AlignVertical;

            Double xMargin = bAlignVert ? 3 : 0;
            Double yMargin = bAlignVert ? 0 : 3;

            Rect border = new Rect(0, 0, Width, Height);
            if (Hit) {
                if (LeftDown) {
                    border.Inflate(-3, -3);
                }
            } else if (Checked) {
                border.Inflate(-xMargin, -yMargin);
                if (LeftDown) {
                    border.Inflate(-3, -3);
                }
            }

            return border;
        }

        /// <summary>
        /// The getter also counts the pointer over the inner slider as a hit. The setter compares
        /// only the stored flag and, on a change, updates the border and hit animation.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        internal override Boolean Hit
        {
            get
            {
                return (m_bHit || m_Slider.HitTest());
            }
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;
                UpdateBorder();
                AnimateHitItem();
            }
        }

        /// <summary>
        /// Gives the border the lowest z-index values, then numbers every other child after it in
        /// Children order.
        /// </summary>
        void ReorderZIndex()
        {
            int index = 0;
            int z = 0;

            for (index = 0; index < this.Children.Count; index++) {
                UIElement element = this.Children[index];
                if ((element != null) && (element == m_Border)) {
                    Panel.SetZIndex(element, z);
                    z++;
                }
            }

            for (index = 0; index < this.Children.Count; index++) {
                UIElement element = this.Children[index];
                if ((element != null) && (element != m_Border)) {
                    Panel.SetZIndex(element, z);
                    z++;
                }
            }
        }

        /// <summary>
        /// Stores the current pointer position as the baseline, then starts the timer or
        /// reschedules the existing one, both due and repeating after nPeriod milliseconds. Nothing
        /// starts while TallaTorDockingManager reports a control being moved.
        /// </summary>
        private void CreateMouseHoverTimer(int nPeriod)
        {
            if (TallaTorDockingManager.MovingControl)
                return;

            m_ptPreviousMousePos = Mouse.GetPosition(this);

            if (m_MouseHoverTimer != null) {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }

            TimerCallback callback = new TimerCallback(MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new System.Threading.Timer(callback);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }

        private void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null) {
                return;
            }

            m_MouseHoverTimer.Change(-1, -1);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }

        /// <summary>
        /// Thread-pool callback. It does nothing once the timer is cleared, otherwise it marshals
        /// DetectMouseHover to the UI dispatcher at Send priority, since it reads mouse position
        /// and changes elements.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(System.Object sender)
        {
            if (m_MouseHoverTimer == null) {
                return;
            }

            Action action = () => {
                DetectMouseHover(this);
            };

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, action);
        }
        internal static void DetectMouseHover(FlexToolBarSlider slider)
        {
            slider.DetectMouseHover();
        }

        /// <summary>
        /// Compares the pointer with the position stored one tick earlier. Only an unchanged
        /// position triggers MouseHover, so a pointer that keeps moving keeps the timer ticking.
        /// The new position is stored either way.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point pt = Mouse.GetPosition(this);

            if (m_ptPreviousMousePos == pt) {
                MouseHover();
            }

            m_ptPreviousMousePos = pt;
        }

        /// <summary>
        /// Ends the hover cycle by disposing the timer. Then it expands the inner slider if the
        /// pointer is over the item or the slider, and collapses it otherwise.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();

            if (HitTest() || m_Slider.HitTest()) {
                m_Slider.Expand();
            } else {
                m_Slider.Collapse();
            }

            UpdateBorder();
        }

        /// <summary>
        /// Returns the slider's desired box: SliderLength along the long axis, and the measured
        /// thickness across it. Before the slider is attached, the theme slider height stands in
        /// for the thickness. Vertical alignment swaps which of width and height is the length.
        /// </summary>
        internal Size GetBaseSliderDesiredSize()
        {
            Double width = Double.NaN;
            Double height = Double.NaN;

            m_Slider.Measure(new System.Windows.Size(Width, Height));
            if (AlignVertical) {
                width = (m_Slider.Parent == null) ? SystemManager.FlexParameters.SliderSize.Height : m_Slider.DesiredSize.Width;
                height = SliderLength;
            } else {
                width = SliderLength;
                height = (m_Slider.Parent == null) ? SystemManager.FlexParameters.SliderSize.Height : m_Slider.DesiredSize.Height;
            }

            return new Size(width, height);
        }
        #endregion

        #region Event-Related

        [Browsable(true)]
        [Category("ToolTip")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool AutoToolTip
        {
            get { return (bool)GetValue(AutoToolTipProperty); }
            set { SetValue(AutoToolTipProperty, value); }
        }

        [Category("ToolTip")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public AutoToolTipPlacement AutoToolTipPlacement
        {
            get { return (AutoToolTipPlacement)GetValue(AutoToolTipPlacementProperty); }
            set { SetValue(AutoToolTipPlacementProperty, value); }
        }

        [Category("ToolTip")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int AutoToolTipPrecision
        {
            get { return (int)GetValue(AutoToolTipPrecisionProperty); }
            set { SetValue(AutoToolTipPrecisionProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool IsMoveToPointEnabled
        {
            get { return (bool)GetValue(IsMoveToPointEnabledProperty); }
            set { SetValue(IsMoveToPointEnabledProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public bool IsSelectionRangeEnabled
        {
            get { return (bool)GetValue(IsSelectionRangeEnabledProperty); }
            set { SetValue(IsSelectionRangeEnabledProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public double SelectionEnd
        {
            get { return (double)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public double SelectionStart
        {
            get { return (double)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TickPlacement TickPlacement
        {
            get { return (TickPlacement)GetValue(TickPlacementProperty); }
            set { SetValue(TickPlacementProperty, value); }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DoubleCollection Ticks
        {
            get { return (DoubleCollection)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        [Bindable(true)]
        [Browsable(true)]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Double ExpandedLength
        {
            get { return (Double)GetValue(ExpandedLengthProperty); }
            set { SetValue(ExpandedLengthProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region Event Methods

        public virtual void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.THUMBDRAG_DELTA, e);
        }

        public virtual void OnThumbDragStarted(DragStartedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.THUMBDRAG_STARTED, e);
        }

        /// <summary>
        /// Restarts hover detection after a drag so the slider can collapse once the pointer rests
        /// away from it. Then it runs the command, raises DragCompleted and the secondary composite
        /// commands, in that order.
        /// </summary>
        public virtual void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            CreateMouseHoverTimer(m_nHoverTimerInterval);

            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.THUMBDRAG_COMPLETED, e);

            if (DragCompleted != null) {
                DragCompleted(this, e);
            }

            ExecuteSecondaryCompositeCommands();
        }

        /// <summary>
        /// Only items without an original run the VALUE_CHANGED command. Clones instead push the
        /// new value to their original, and only after construction, because m_bDoneClone is false
        /// while CopyPropertiesFrom runs.
        /// </summary>
        public virtual void OnValueChanged(Double oldValue, Double newValue)
        {
            if ((OriginalButton == null)) {
                ValueChangedEventArgs<double> eventArgs = new ValueChangedEventArgs<double>();
                eventArgs.OldValue = oldValue;
                eventArgs.NewValue = newValue;
                TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.VALUE_CHANGED, eventArgs);
            }

            if (m_bDoneClone && (OriginalButton != null) && (OriginalButton is FlexToolBarSlider)) {
                FlexToolBarSlider slider = OriginalButton as FlexToolBarSlider;
                slider.Value = newValue;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// True once ExpandedLength holds a number other than its NaN default.
        /// </summary>
        internal Boolean IsExpandable
        {
            get
            {
                return !Double.IsNaN(ExpandedLength);
            }
        }
        /// <summary>
        /// Changing the value swaps the item's Width and Height and the inner slider's Width and
        /// Height, skipping a pair when either side is NaN. For example, a 120×30 item becomes
        /// 30×120. Orientation is then set, which updates the inner slider through
        /// OrientationChangedEvent.
        /// </summary>
        Boolean AlignVertical
        {
            get
            {
                return m_bAlignVertical;
            }
            set
            {
                if (m_bAlignVertical == value)
                    return;

                m_bAlignVertical = value;

                Double toolBarItemWidth = Width;
                Double toolBarItemheight = Height;
                Double baseSliderWidth = m_Slider.Width;
                Double baseSliderHeight = m_Slider.Height;

                if (!Double.IsNaN(toolBarItemWidth) && !Double.IsNaN(toolBarItemheight)) {
                    Width = toolBarItemheight;
                    Height = toolBarItemWidth;
                }

                if (!Double.IsNaN(baseSliderWidth) && !Double.IsNaN(baseSliderHeight)) {
                    m_Slider.Width = baseSliderHeight;
                    m_Slider.Height = baseSliderWidth;
                }

                Orientation = m_bAlignVertical ? Orientation.Vertical : Orientation.Horizontal;
            }
        }
        #endregion

        #region Event-Related Methods

        /// <summary>
        /// Each static change callback ignores senders that are not FlexToolBarSlider and forwards
        /// to the protected virtual method of the same name.
        /// </summary>
        static void ValueChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.ValueChangedEvent();
        }

        /// <summary>
        /// When the selection range is enabled, Value is clamped to it. With a selection of 0.2 to
        /// 0.8, setting 0.9 stores 0.8. That assignment re-enters this method with an in-range
        /// value, and each pass then copies Value to the inner slider.
        /// </summary>
        protected virtual void ValueChangedEvent()
        {
            if (IsSelectionRangeEnabled) {
                if (Value < SelectionStart) {
                    Value = SelectionStart;
                } else {
                    if (Value > SelectionEnd) {
                        Value = SelectionEnd;
                    }
                }
            }

            m_Slider.Value = Value;
        }

        static void AutoToolTipPlacementChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.AutoToolTipPlacementChangedEvent();
        }

        protected virtual void AutoToolTipPlacementChangedEvent()
        {
            m_Slider.AutoToolTipPlacement = AutoToolTipPlacement;
        }

        static void DelayChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.DelayChangedEvent();
        }

        /// <summary>
        /// Only the delay change refreshes conditionally, in design mode only.
        /// </summary>
        protected virtual void DelayChangedEvent()
        {
            m_Slider.Delay = Delay;
            if (DesignMode) {
                Refresh();
            }
        }

        static void IntervalChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.IntervalChangedEvent();
        }

        protected virtual void IntervalChangedEvent()
        {
            m_Slider.Interval = Interval;
            Refresh();
        }

        static void IsMoveToPointEnabledChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.IsMoveToPointEnabledChangedEvent();
        }

        protected virtual void IsMoveToPointEnabledChangedEvent()
        {
            m_Slider.IsMoveToPointEnabled = IsMoveToPointEnabled;
            Refresh();
        }

        static void IsSelectionRangeEnabledChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.IsSelectionRangeEnabledChangedEvent();
        }

        /// <summary>
        /// With the range disabled, the inner slider's selection is widened to Minimum and Maximum,
        /// so the stored SelectionStart and SelectionEnd stay kept but are not shown. The start and
        /// end callbacks below apply the same rule.
        /// </summary>
        protected virtual void IsSelectionRangeEnabledChangedEvent()
        {
            m_Slider.IsSelectionRangeEnabled = IsSelectionRangeEnabled;
            m_Slider.SelectionStart = (IsSelectionRangeEnabled) ? SelectionStart : Minimum;
            m_Slider.SelectionEnd = (IsSelectionRangeEnabled) ? SelectionEnd : Maximum;
            Refresh();
        }

        static void IsSnapToTickEnabledChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.IsSnapToTickEnabledChangedEvent();
        }

        protected virtual void IsSnapToTickEnabledChangedEvent()
        {
            m_Slider.IsSnapToTickEnabled = IsSnapToTickEnabled;
            Refresh();
        }

        static void MaximumChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.MaximumChangedEvent();
        }

        protected virtual void MaximumChangedEvent()
        {
            m_Slider.Maximum = Maximum;
            Refresh();
        }

        static void MinimumChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.MinimumChangedEvent();
        }

        protected virtual void MinimumChangedEvent()
        {
            m_Slider.Minimum = Minimum;
            Refresh();
        }

        static void OrientationChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.OrientationChangedEvent();
        }

        /// <summary>
        /// Orientation is normally changed by the AlignVertical setter. The inner slider is
        /// invalidated so it redraws along the new axis.
        /// </summary>
        protected virtual void OrientationChangedEvent()
        {
            m_Slider.Orientation = Orientation;
            m_Slider.InvalidateVisual();
            Refresh();
        }

        static void SelectionEndChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.SelectionEndChangedEvent();
        }

        protected virtual void SelectionEndChangedEvent()
        {
            m_Slider.SelectionEnd = (IsSelectionRangeEnabled) ? SelectionEnd : Maximum;
            Refresh();
        }

        static void SelectionStartChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.SelectionStartChangedEvent();
        }

        protected virtual void SelectionStartChangedEvent()
        {
            m_Slider.SelectionStart = (IsSelectionRangeEnabled) ? SelectionStart : Minimum;
            Refresh();
        }

        static void TickFrequencyChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.TickFrequencyChangedEvent();
        }

        protected virtual void TickFrequencyChangedEvent()
        {
            m_Slider.TickFrequency = TickFrequency;
            Refresh();
        }

        static void TickPlacementChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.TickPlacementChangedEvent();
        }

        protected virtual void TickPlacementChangedEvent()
        {
            m_Slider.TickPlacement = TickPlacement;
            Refresh();
        }

        static void TicksChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.TicksChangedEvent();
        }

        protected virtual void TicksChangedEvent()
        {
            m_Slider.Ticks = Ticks;
            Refresh();
        }

        static void ExpandedLengthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.ExpandedLengthChangedEvent();
        }

        protected virtual void ExpandedLengthChangedEvent()
        {

        }
        #endregion

        /// <summary>
        /// Stops hover detection and the inner slider's own animation. Destroy calls this before
        /// disposing the show-delay timer.
        /// </summary>
        internal override void StopAnimation()
        {
            DestroyMouseHoverTimer();
            m_Slider.StopAnimation();
        }

        [Category("Layout")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]

        public override ToolBarItemDisplayStyle Appearence
        {
            // Clones report the original's style. Without an icon the style is always Text, None
            // becomes Text, and Image is promoted to ImageAndText. So with an icon the layout code
            // sees either Text or ImageAndText among these cases.
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.Appearence;

                if (Icon == null)
                    return ToolBarItemDisplayStyle.Text;

                ToolBarItemDisplayStyle style = (ToolBarItemDisplayStyle)GetValue(FlexToolBarBaseButton.AppearenceProperty);
                if (style == ToolBarItemDisplayStyle.None)
                    return ToolBarItemDisplayStyle.Text;

                if (style == ToolBarItemDisplayStyle.Image)
                    return ToolBarItemDisplayStyle.ImageAndText;

                return style;
            }

            set
            {
                SetValue(FlexToolBarBaseButton.AppearenceProperty, value);
            }
        }

        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Layout")]
        public override TextImageRelation Relation
        {
            // Clones use the original's relation, and items in a drop-down menu always report
            // ImageBeforeText, whatever value is stored.
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.Relation;

                if (IsDropDownItem) {
                    return TextImageRelation.ImageBeforeText;
                }

                return (TextImageRelation)GetValue(FlexToolBarBaseButton.RelationProperty);
            }

            set
            {
                SetValue(FlexToolBarBaseButton.RelationProperty, value);
            }
        }

        internal FlexBaseSlider BaseSlider
        {
            get
            {
                return m_Slider;
            }
        }

        /// <summary>
        /// Being a drop-down item depends only on the current parent, so it changes when the item
        /// is moved between containers.
        /// </summary>
        internal Boolean IsDropDownItem
        {
            get
            {
                if ((Parent != null) && (Parent is FlexDropDownMenu))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Checks whether the pointer is inside the visible part of the item, or inside the whole
        /// item when VisibleArea is empty. A detached item or one with empty bounds never hits.
        /// </summary>
        internal override bool HitTest()
        {
            if (VisualParent == null || Bounds.IsEmpty) 
                return false;

            Point ptMouse = Mouse.GetPosition(this);
            Rect area = Rect.Empty;

            if (VisibleArea.IsEmpty)
                area = new Rect(0, 0, Width, Height);
            else
                area = VisibleArea;

            return area.Contains(ptMouse);
        }

        /// <summary>
        /// In design mode the whole rectangle is hittable. Otherwise only points inside a non-empty
        /// VisibleArea hit, and an empty VisibleArea means the whole item does.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (DesignMode) {
                Rect rect = new Rect(0, 0, Width, Height);
                if (rect.Contains(hitTestParameters.HitPoint)) {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }

                return null;
            }

            PointHitTestResult result = null;
            Rect visibleArea = VisibleArea;
            if (visibleArea.IsEmpty || VisibleArea.Contains(hitTestParameters.HitPoint)) {
                result = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }

            return result;
        }

        /// <summary>
        /// Clips to VisibleArea when one is set, and removes all clipping in design mode or when
        /// VisibleArea is empty.
        /// </summary>
        internal override void UpdateClipRegion()
        {
            if (DesignMode) {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
                return;
            }

            if (VisibleArea.IsEmpty) {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            } else{
                ClipToBounds = true;
                RectangleGeometry geom = new RectangleGeometry(VisibleArea);
                Clip = geom;
                VisualClip = geom;
            }
        }

        /// <summary>
        /// True when obj lies anywhere under this item or under the inner slider, and false for
        /// null.
        /// </summary>
        internal override Boolean IsChild(DependencyObject obj)
        {
            if (obj == null)
                return false;

            if (IsAncestorOf(obj) || m_Slider.IsAncestorOf(obj))
                return true;

            return false;
        }

        /// <summary>
        /// True when the pointer is over the visible item or over the inner slider.
        /// </summary>
        internal Boolean HitTestChildren()
        {
            if (HitTest() || m_Slider.HitTest()) {
                return true;
            }

            return false;
        }

        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Double SliderLength
        {
            get { return (Double)GetValue(SliderLengthProperty); }
            set { SetValue(SliderLengthProperty, value); }
        }

        static void SliderLengthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarSlider))
                return;

            FlexToolBarSlider slider = sender as FlexToolBarSlider;
            slider.SliderLengthChangedEvent();
        }

        /// <summary>
        /// The length is applied to the inner slider's height when vertically aligned and to its
        /// width otherwise. Then the parent container is resized through ReCalculateSize.
        /// </summary>
        protected virtual void SliderLengthChangedEvent()
        {
            if (AlignVertical) {
                BaseSlider.Height = SliderLength;
            } else {
                BaseSlider.Width = SliderLength;
            }
            ReCalculateSize();
        }

        [Category("Name")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override String Text
        {
            // Design mode shows the stored text as is. Clones show the original's text, and
            // otherwise a null text falls back to "Slider".
            get
            {
                if (DesignMode)
                    return (String)GetValue(FlexToolBarBaseButton.TextProperty);

                if (OriginalButton != null)
                    return OriginalButton.Text;
                    
                String text = (String)GetValue(FlexToolBarBaseButton.TextProperty);
                if (text == null)
                    return "Slider";

                return text;
            }

            set
            {
                SetValue(FlexToolBarBaseButton.TextProperty, value);
            }
        }

        /// <summary>
        /// During customization, the selected item gets a 4-pixel square border. Otherwise a
        /// 2-pixel rounded border is shown when AlwaysShowBorder is set, when the item is hit or
        /// checked outside a drop-down menu, or when hit during customization, and it is removed
        /// from Children in every other case.
        /// </summary>
        internal override void UpdateBorder()
        {
            if (DesignMode)
                return;

            if (TorsaVoToolItemManager.CustomizationMode &&
                (TorsaVoToolItemManager.SelectedItemDuringCustomization == this)) {
                if (m_Border.Parent == null) {
                    Children.Add(m_Border);
                }

                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            } else {
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

                if (AlwaysShowBorder ||
                    ((m_bHit || Checked) && !IsDropDownItem) || (Hit && TorsaVoToolItemManager.CustomizationMode)) {
                    if (m_Border.Parent == null) {
                        Children.Add(m_Border);
                    }

                    // Hit here also counts the inner slider, so hovering the slider alone gives
                    // the hit brush, while a checked item not under the pointer gets the checked
                    // brush.
                    if (Hit) {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    } else {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                    }
                }else if (m_Border.Parent == this) {
                    Children.Remove(m_Border);
                }
            }

            base.UpdateBorder();
        }

        /// <summary>
        /// Before the composite child list changes, this detaches from the current first child,
        /// mirroring what CompositeChildrenChanged attached. CompositeChildrenChanged then attaches
        /// to the new first child.
        /// </summary>
        protected override void CompositeChildrenChanging()
        {
            if ((CompositeChildrenIds != null) && (CompositeChildrenIds.Count > 1)) {
                FlexToolBarBaseButton first = null;
                if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out first) &&
                    (first is FlexToolBarSlider)) {
                    FlexToolBarSlider slider = first as FlexToolBarSlider;
                    slider.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                    slider.ItemReplacedEvent -= new ItemReplacedEventHandler(FirstChildOriginalButton_ItemReplacedEvent);
                }
            }
        }

        /// <summary>
        /// The value subscription is moved from the outgoing original to the replacement. The base
        /// call in between updates m_OriginalButton, so the removal has to come before it and the
        /// addition after it.
        /// </summary>
        protected override void OriginalButton_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (m_OriginalButton != null) {
                FlexToolBarSlider sd = m_OriginalButton as FlexToolBarSlider;
                sd.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
            }

            base.OriginalButton_ItemReplacedEvent(sender, e);
            if (m_OriginalButton != null) {
                FlexToolBarSlider sd = m_OriginalButton as FlexToolBarSlider;
                sd.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
            }
        }

        /// <summary>
        /// When the followed first child is replaced, both the value and replacement subscriptions
        /// move from the old item to the new one, so the composite keeps following whichever item
        /// fills that slot.
        /// </summary>
        protected void FirstChildOriginalButton_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if ((e.OldItem != null) && (e.OldItem is FlexToolBarSlider)) {
                FlexToolBarSlider sd = e.OldItem as FlexToolBarSlider;
                sd.ValueChanged -= new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                sd.ItemReplacedEvent -= new ItemReplacedEventHandler(FirstChildOriginalButton_ItemReplacedEvent);
            }

            if ((e.NewItem != null) && (e.NewItem is FlexToolBarSlider)) {
                FlexToolBarSlider sd = e.NewItem as FlexToolBarSlider;
                sd.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                sd.ItemReplacedEvent += new ItemReplacedEventHandler(FirstChildOriginalButton_ItemReplacedEvent);
            }
        }

        /// <summary>
        /// After the list changes, the composite takes the first child's settings and then follows
        /// its value and replacement events. As elsewhere, this needs more than one child id.
        /// </summary>
        protected override void CompositeChildrenChanged()
        {
            if ((CompositeChildrenIds != null) && (CompositeChildrenIds.Count > 1)) {
                FlexToolBarBaseButton first = null;
                if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out first) &&
                    (first is FlexToolBarSlider)) {
                    FlexToolBarSlider slider = first as FlexToolBarSlider;
                    CopyPropertiesFrom(slider);
                    slider.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(Slider_ValueChanged);
                    slider.ItemReplacedEvent += new ItemReplacedEventHandler(FirstChildOriginalButton_ItemReplacedEvent);
                }
            }
        }

        /// <summary>
        /// A replacement slider takes over this item's slider settings, so swapping items keeps
        /// range, ticks and value.
        /// </summary>
        internal override void HookupItemReplacedEvent(UIElement newItem)
        {
            base.HookupItemReplacedEvent(newItem);
            if (newItem is FlexToolBarSlider) {
                FlexToolBarSlider slider = newItem as FlexToolBarSlider;
                slider.CopyPropertiesFrom(this);
            }
        }

        /// <summary>
        /// Copies slider settings and does nothing for null. Minimum, Maximum, the selection bounds
        /// and IsSelectionRangeEnabled are copied before Value, so the clamp in ValueChangedEvent
        /// already uses the copied range when Value arrives.
        /// </summary>
        protected void CopyPropertiesFrom(FlexToolBarSlider slider)
        {
            if (slider == null)
                return;

            Minimum = slider.Minimum;
            Maximum = slider.Maximum;
            SelectionEnd = slider.SelectionEnd;
            SelectionStart = slider.SelectionStart;
            TickFrequency = slider.TickFrequency;
            Ticks = slider.Ticks;
            Delay = slider.Delay;
            AutoToolTipPlacement = slider.AutoToolTipPlacement;
            AutoToolTipPrecision = slider.AutoToolTipPrecision;
            IsMoveToPointEnabled = slider.IsMoveToPointEnabled;
            IsSelectionRangeEnabled = slider.IsSelectionRangeEnabled;
            IsSnapToTickEnabled = slider.IsSnapToTickEnabled;
            TickPlacement = slider.TickPlacement;
            Value = slider.Value;
            Interval = slider.Interval;
            ExpandedLength = slider.ExpandedLength;
        }
        #endregion
    }
}
