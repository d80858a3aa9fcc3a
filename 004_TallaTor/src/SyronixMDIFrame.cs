using TallaTor.AnimatedControls;
using TallaTor.MathUtil;
using TallaTor.SystemManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace TallaTor
{
    /// <summary>
    /// Derives from Panel so that Children, per-child z-index and the Measure/Arrange overrides
    /// drive the whole frame; the attributes keep the class out of the designer toolbox.
    /// </summary>
    [ToolboxItem(false), Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class SyronixMDIFrame : Panel
    {

        /// <summary>
        /// Registered under the name "MainSurfaceSlider" and exposed through the MainSurfaceSlider
        /// property. Each change runs MainSurfaceSliderChangedEvent, which drops one other
        /// SurfaceSlider child and, in full view with the slider shown, attaches the new one.
        /// </summary>
        protected static readonly DependencyProperty SurfaceSliderProperty = DependencyProperty.Register("MainSurfaceSlider", typeof(SurfaceSlider), typeof(SyronixMDIFrame), new PropertyMetadata(null, new PropertyChangedCallback(MainSurfaceSliderChangedEvent)));
        /// <summary>
        /// Raised by the ShowSurfaceSlider setter after SwitchScreen has been started, with
        /// OldValue set to the negation of NewValue.
        /// </summary>
        internal event ShowSurfaceSliderChangedEventHandler ShowSurfaceSliderChangedEvent;

        /// <summary>
        /// Child containers of the frame. The caption panel is built in the constructor and the
        /// rest in OnInitialized, so members that touch the others before initialization find null
        /// fields.
        /// </summary>
        private MDIClientArea m_MDIClientArea;
        private MDICaptionPanel m_CaptionPanel;
        private MDIStatusPanel m_StatusPanel;
        private MDILeftPanel m_LeftPanel;
        private MDIRightPanel m_RightPanel;
        private MDIBottomPanel m_BottomPanel;
        /// <summary>
        /// Edge strips and floating panels used by the full-view paths. The hit-area setters and
        /// Expand add them to Children on demand, and the floating-panel update methods can detach
        /// them again.
        /// </summary>
        private CaptionExtendedPanel m_CaptionExtendedPanel;
        private BottomExtendedPanel m_BottomExtendedPanel;
        private LeftExtendedPanel m_LeftExtendedPanel;
        private RightExtendedPanel m_RightExtendedPanel;
        private FloatingCaptionPanel m_FloatingCaptionPanel;
        private FloatingBottomPanel m_FloatingBottomPanel;
        private FloatingLeftPanel m_FloatingLeftPanel;
        private FloatingRightPanel m_FloatingRightPanel;
        /// <summary>
        /// Backing fields for the Hit...ExtendedArea properties, whose setters expand or collapse
        /// the matching strip rather than just store the value.
        /// </summary>
        private bool m_bHitCaptionExtendedArea;
        private bool m_bHitBottomExtendedArea;
        private bool m_bHitLeftExtendedArea;
        private bool m_bHitRightExtendedArea;
        /// <summary>
        /// True only for the span of Refresh's re-measure and arrange.
        /// </summary>
        private bool m_bDuringRefresh;
        /// <summary>
        /// Current switch-screen step, kept between 0 and MaxAnimationSteps by the
        /// SwitchScreenAnimationStep setter.
        /// </summary>
        private int m_nSwitchScreenAnimationStep;
        /// <summary>
        /// Thread-pool timer that drives the switch-screen steps; its callback posts each step to
        /// the UI dispatcher. It is null when no animation runs, which is how
        /// CreateSwitchScreenAnimationTimer refuses a second timer.
        /// </summary>
        private Timer m_SwitchScreenAnimationTimer;
        /// <summary>
        /// Worker thread that waits for panel and document content before the animation timer is
        /// created. It is non-null while it runs, which stops StartSwitchScreenAnimation from
        /// starting another.
        /// </summary>
        private Thread m_ThreadStartAnimation;
        private bool m_bShowSurfaceSlider = true;
        /// <summary>
        /// Number of steps in a full switch. UpdateSwitchScreenAnimation divides the current step
        /// by it, and it is re-read from FlexParameters on every theme change.
        /// </summary>
        internal int MaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Timer due time and period in milliseconds; for example 20 steps at this interval take
        /// roughly 200 ms plus dispatcher delay.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// Vertical offset of the two screens during the switch animation, NaN when none runs;
        /// BoundsExcludeAllMarginsAtMDIFrame reads NaN as 0.
        /// </summary>
        private double m_dScreenSplitPos = double.NaN;
        /// <summary>
        /// Snapshot of each child moved by the switch animation, keyed by element: its bounds,
        /// ClipToBounds and Clip before the move, so EndSwitchScreenAnimation can put it back.
        /// </summary>
        private Dictionary<FrameworkElement, SwitchScreenItemInfo> m_lsAnimatedItems = new Dictionary<FrameworkElement, SwitchScreenItemInfo>();

        /// <summary>
        /// Builds only the caption panel here, so CaptionPanel-based members work before
        /// OnInitialized runs; the other children come later. The frame subscribes to its own
        /// SizeChanged and to the static theme-change event.
        /// </summary>
        public SyronixMDIFrame()
        {
            m_CaptionPanel = new MDICaptionPanel();
            this.Focusable = true;
            this.IsEnabled = true;
            this.Background = SystemColors.GradientInactiveCaptionBrush;
            this.SizeChanged += this.SyronixMDIFrame_SizeChanged;
            ResourcesManager.ThemeChanged += this.Resource_ThemeChanged;
        }

        /// <summary>
        /// The Width and Height overrides add coerce callbacks whose only effect is to raise
        /// TallaTorDockingManager.ResizingWindow whenever either value is set; the hiding Arrange
        /// clears it again.
        /// </summary>
        static SyronixMDIFrame()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SyronixMDIFrame), new FrameworkPropertyMetadata(typeof(SyronixMDIFrame)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(SyronixMDIFrame), new UIPropertyMetadata(true));
            WidthProperty.OverrideMetadata(typeof(SyronixMDIFrame), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceWidth)));
            HeightProperty.OverrideMetadata(typeof(SyronixMDIFrame), new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceHeight)));
        }

        /// <summary>
        /// Picks up the new step count so a later switch animation uses the theme's value.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            MaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        }

        /// <summary>
        /// Resizes re-run the whole panel and client layout through the manager, but only after the
        /// parent's first layout, so size changes during startup do nothing here.
        /// </summary>
        protected void SyronixMDIFrame_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
                this.UpdateExtendedScrollBar();
            }
        }

        /// <summary>
        /// Top-left passed to the numeric SetBounds overload; stays NaN until that overload
        /// receives a positive size.
        /// </summary>
        private Point m_ptLocation = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Creates the remaining containers and attaches the client area and status panel, then
        /// either the extended caption strip (full view) or the caption panel. The side, bottom and
        /// floating panels are not attached here. base.OnInitialized runs last, so Initialized
        /// handlers see the children already in place.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            m_MDIClientArea = new MDIClientArea();
            m_StatusPanel = new MDIStatusPanel();
            m_LeftPanel = new MDILeftPanel();
            m_RightPanel = new MDIRightPanel();
            m_BottomPanel = new MDIBottomPanel();
            m_CaptionExtendedPanel = new CaptionExtendedPanel();
            m_BottomExtendedPanel = new BottomExtendedPanel();
            m_LeftExtendedPanel = new LeftExtendedPanel();
            m_RightExtendedPanel = new RightExtendedPanel();
            m_FloatingCaptionPanel = new FloatingCaptionPanel();
            m_FloatingBottomPanel = new FloatingBottomPanel();
            m_FloatingLeftPanel = new FloatingLeftPanel();
            m_FloatingRightPanel = new FloatingRightPanel();
            m_MDIClientArea.ClipToBounds = true;

            if (!this.Children.Contains(this.MDIClientsArea))
            {
                this.Children.Add(this.MDIClientsArea);
            }

            if (!this.Children.Contains(this.StatusPanel))
            {
                this.Children.Add(this.StatusPanel);
            }

            if (TallaTorDockingManager.Settings.FullView)
            {
                this.Children.Add(m_CaptionExtendedPanel);
            }
            else
            {
                Children.Add(CaptionPanel);
            }

            base.OnInitialized(e);
        }

        /// <summary>
        /// Hidden from designer serialization. True when WPF reports design mode, which makes
        /// OnRender and UpdateSwitchScreenAnimation do nothing and lets Refresh skip its closing
        /// check.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Skips base rendering, and so the Background brush, in the designer and before the
        /// docking manager has an MDI parent.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (DesignMode)
                return;

            if (TallaTorDockingManager.MDIParent == null)
                return;

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Leaving the frame clears all four hit flags so any expanded edge strip collapses. Each
        /// setter except the bottom one returns at once outside full view.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (TallaTorDockingManager.Settings.FullView)
            {
                HitCaptionExtendedArea = false;
                HitBottomExtendedArea = false;
                HitLeftExtendedArea = false;
                HitRightExtendedArea = false;
            }
        }

        /// <summary>
        /// A click keeps a strip's flag true only when that strip is attached and reports a hit, so
        /// clicking anywhere else collapses every open strip.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (TallaTorDockingManager.Settings.FullView)
            {
                HitCaptionExtendedArea = this.CaptionExtendedPanel != null && this.CaptionExtendedPanel.Parent != null && this.CaptionExtendedPanel.HitTest();
                HitBottomExtendedArea = this.BottomExtendedPanel != null && this.BottomExtendedPanel.Parent != null && this.BottomExtendedPanel.HitTest();
                HitLeftExtendedArea = this.LeftExtendedPanel != null && this.LeftExtendedPanel.Parent != null && this.LeftExtendedPanel.HitTest();
                HitRightExtendedArea = this.RightExtendedPanel != null && this.RightExtendedPanel.Parent != null && this.RightExtendedPanel.HitTest();
            }
        }

        /// <summary>
        /// Hover tracking runs only with the left button released, so dragging across an edge does
        /// not open or close strips mid-drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (TallaTorDockingManager.Settings.FullView && e.LeftButton == MouseButtonState.Released)
            {
                HitCaptionExtendedArea = this.HitTestCaptionExtendedArea();
                HitBottomExtendedArea = this.HitTestBottomExtendedArea();
                HitLeftExtendedArea = this.HitTestLeftExtendedArea();
                HitRightExtendedArea = this.HitTestRightExtendedArea();
            }
        }

        /// <summary>
        /// Called by other code rather than overriding a WPF handler; routes a double click to the
        /// topmost element under the point and stops at the first taker. Children are copied,
        /// sorted with ListSorter and walked from the end, so the element ListSorter puts last is
        /// tested first. Only toolbars and panels among the direct children take part in this first
        /// pass.
        /// </summary>
        internal void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            Point at = e.GetPosition(this);
            UIElement[] hitChildArray = new UIElement[this.Children.Count];
            this.Children.CopyTo(hitChildArray, 0);

            Array.Sort(hitChildArray, new ListSorter());

            // Children.Count equals the array length here, so the loop covers every copied child.
            for (int nHitIndex = this.Children.Count - 1; nHitIndex >= 0; nHitIndex += -1)
            {
                UIElement hitChild = hitChildArray[nHitIndex];


                {
                    if (hitChild is FlexToolBar)
                    {
                        FlexToolBar toolBar = hitChild as FlexToolBar;
                        if (toolBar.HitTest(at))
                        {
                            toolBar.OnMouseDoubleClick(e);
                            return;
                        }
                    }
                    if (hitChild is FlexPanel)
                    {
                        FlexPanel panel = hitChild as FlexPanel;
                        if (panel.HitTest(at))
                        {
                            panel.OnMouseDoubleClick(e);
                            return;
                        }
                    }
                }
            }
            // In full view the floating panels are tried next, sorted with ListSorter(true) and
            // walked from the start. A hit goes to the floating panel's inner SidePanel when that
            // is attached and also hit, otherwise to the floating panel itself.
            if (TallaTorDockingManager.Settings.FullView)
            {
                UIElement[] floatingPanels = new UIElement[4];
                floatingPanels[0] = m_FloatingCaptionPanel;
                floatingPanels[1] = m_FloatingBottomPanel;
                floatingPanels[2] = m_FloatingLeftPanel;
                floatingPanels[3] = m_FloatingRightPanel;
                Array.Sort(floatingPanels, new ListSorter(true));
                foreach (UIElement flexPanel in floatingPanels)
                {
                    FloatingPanel floatingPanel;

                    floatingPanel = (FloatingPanel)flexPanel;
                    if (floatingPanel != null && floatingPanel.Parent != null && floatingPanel.HitTest(at))
                    {
                        SidePanel subPanel = floatingPanel.SidePanel;
                        if (subPanel != null && subPanel.Parent != null && subPanel.HitTest(at))
                        {
                            subPanel.OnMouseDoubleClick(e);
                        }
                        else
                        {
                            floatingPanel.OnMouseDoubleClick(e);
                        }
                        return;
                    }
                }
            }
            else if (BottomPanel != null && BottomPanel.Parent != null && BottomPanel.HitTest(at))
            {
                // Outside full view the fixed side panels are tried in the order bottom, caption,
                // left, right, each only when attached.
                BottomPanel.OnMouseDoubleClick(e);
                return;
            }
            else if (CaptionPanel != null && CaptionPanel.Parent != null && CaptionPanel.HitTest(at))
            {
                CaptionPanel.OnMouseDoubleClick(e);
                return;
            }
            else if (LeftPanel != null && LeftPanel.Parent != null && LeftPanel.HitTest(at))
            {
                LeftPanel.OnMouseDoubleClick(e);
                return;
            }
            else if (RightPanel != null && RightPanel.Parent != null && RightPanel.HitTest(at))
            {
                RightPanel.OnMouseDoubleClick(e);
                return;
            }
            // Anything not claimed above, including a full-view click that hits no floating panel,
            // falls through to the client area.
            if (MDIClientsArea != null)
            {
                MDIClientsArea.OnMouseDoubleClick(e);
            }
        }

        /// <summary>
        /// Keeps the manager's active tooltip in step with tooltip children and adopts an added
        /// SurfaceSlider as MainSurfaceSlider. It moves keyboard focus to an added input element
        /// unless that is a tooltip, list box tooltip, drop-down menu or button decorator. It
        /// restacks after any addition; a removal alone triggers no restack.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualRemoved != null && visualRemoved is FlexToolTip)
            {
                TallaTorDockingManager.ActiveToolTip = null;
            }
            if (visualAdded != null)
            {
                if (visualAdded is FlexToolTip)
                {
                    TallaTorDockingManager.ActiveToolTip = visualAdded as FlexToolTip;
                }
                if (visualAdded is SurfaceSlider)
                {
                    // Setting the property runs MainSurfaceSliderChangedEvent, which removes one
                    // other SurfaceSlider child if there is one.
                    MainSurfaceSlider = visualAdded as SurfaceSlider;
                }
                if (visualAdded is IInputElement && !(visualAdded is FlexToolTip) && !(visualAdded is ListBoxToolTip) && !(visualAdded is FlexDropDownMenu) && !(visualAdded is BaseButtonDecorator))
                {
                    TallaTorUtil.SetFocus((UIElement)visualAdded);
                }
            }
            if (visualAdded != null)
            {
                ReorderZIndex(null);
            }
        }

        /// <summary>
        /// This hides the base Arrange rather than overriding it. The resizing flag is cleared only
        /// when the call is made through a SyronixMDIFrame reference, after a resize set it in the
        /// width or height coercion.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            // The flag is cleared only after base.Arrange returns, so ArrangeOverride still sees
            // it raised.
            base.Arrange(finalRect);
            TallaTorDockingManager.ResizingWindow = false;
        }

        /// <summary>
        /// Sizes each child by writing its Width, Height and a zero Margin rather than by measuring
        /// it; the value returned is whatever the base MeasureOverride reports. Order matters: the
        /// bottom panel is sized before the left and right panels because their height calculation
        /// reads BottomPanel.Height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // During the switch animation the animation steps own the child bounds, so no sizes
            // are rewritten.
            if (TallaTorDockingManager.DuringSwitchScreen == false)
            {
                // Width and Height stay NaN until SetBounds or Refresh assigns them; until then no
                // child size can be derived.
                if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                {
                    return base.MeasureOverride(availableSize);
                }

                // When the slider is a direct child it covers the whole frame.
                if (MainSurfaceSlider != null && MainSurfaceSlider.Parent == this)
                {
                    MainSurfaceSlider.Width = this.Width;
                    MainSurfaceSlider.Height = this.Height;
                }

                // The status panel spans the full width. statusPanelHeight is its height minus its
                // minimized-document area, and that difference is the space taken from the client
                // area; for example a measured height of 50 with a minimized area of 20 reserves
                // 30.
                double statusPanelWidth = this.Width;
                double statusPanelHeight = 0.0;
                if (statusPanelWidth > 0.0 && StatusPanel != null)
                {
                    StatusPanel.InvalidateMeasure();
                    StatusPanel.Width = statusPanelWidth;
                    StatusPanel.Height = StatusPanel.MeasureHeight(this.Width);
                    StatusPanel.Margin = new Thickness(0);
                    double detHeight = StatusPanel.MeasureMinimizeAreaHeight(this.Width);
                    statusPanelHeight = StatusPanel.Height - detHeight;

                }

                // The caption size is computed in both modes but applied only when both dimensions
                // are positive and the caption panel is attached, which in full view it is not.
                double captionPanelWidth = double.NaN;
                double captionPanelHeight = double.NaN;
                CaculateCaptionPanelSize(ref captionPanelWidth, ref captionPanelHeight);
                if (captionPanelWidth > 0.0 && captionPanelHeight > 0.0 && CaptionPanel.Parent == this)
                {
                    CaptionPanel.InvalidateMeasure();
                    CaptionPanel.Width = captionPanelWidth;
                    CaptionPanel.Height = captionPanelHeight;
                    CaptionPanel.Margin = new Thickness(0);
                }

                double bottomPanelWidth = double.NaN;
                double bottomPanelHeight = double.NaN;
                CaculateBottomPanelSize(ref bottomPanelWidth, ref bottomPanelHeight);
                // An attached bottom panel with a non-positive or NaN size is shrunk to 0×0
                // instead of keeping its previous size. The left and right panels below follow the
                // same rule.
                if (BottomPanel.Parent == this)
                {
                    if (bottomPanelHeight <= 0 || double.IsNaN(bottomPanelHeight) || bottomPanelWidth <= 0 || double.IsNaN(bottomPanelWidth))
                    {
                        BottomPanel.InvalidateMeasure();
                        BottomPanel.Width = 0;
                        BottomPanel.Height = 0;
                        BottomPanel.Margin = new Thickness(0);
                    }
                    else
                    {
                        BottomPanel.InvalidateMeasure();
                        BottomPanel.Width = bottomPanelWidth;
                        BottomPanel.Height = bottomPanelHeight;
                        BottomPanel.Margin = new Thickness(0);
                    }
                }

                double leftPanelWidth = double.NaN;
                double leftPanelHeight = double.NaN;

                // Reads CaptionPanel.Height and BottomPanel.Height, both written above, so these
                // calls must stay after the caption and bottom steps.
                CaculateLeftPanelSize(ref leftPanelWidth, ref leftPanelHeight);
                if (LeftPanel.Parent == this)
                {
                    if (leftPanelHeight <= 0 || double.IsNaN(leftPanelHeight) || leftPanelWidth <= 0 || double.IsNaN(leftPanelWidth))
                    {
                        LeftPanel.InvalidateMeasure();
                        LeftPanel.Width = 0;
                        LeftPanel.Height = 0;
                        LeftPanel.Margin = new Thickness(0);
                    }
                    else
                    {
                        LeftPanel.InvalidateMeasure();
                        LeftPanel.Width = leftPanelWidth;
                        LeftPanel.Height = leftPanelHeight;
                        LeftPanel.Margin = new Thickness(0);
                    }
                }

                double rightPanelWidth = double.NaN;
                double rightPanelHeight = double.NaN;

                CaculateRightPanelSize(ref rightPanelWidth, ref rightPanelHeight);
                if (RightPanel.Parent == this)
                {
                    if (rightPanelHeight <= 0 || double.IsNaN(rightPanelHeight) || rightPanelWidth <= 0 || double.IsNaN(rightPanelWidth))
                    {
                        RightPanel.InvalidateMeasure();
                        RightPanel.Width = 0;
                        RightPanel.Height = 0;
                        RightPanel.Margin = new Thickness(0);
                    }
                    else
                    {
                        RightPanel.InvalidateMeasure();
                        RightPanel.Width = rightPanelWidth;
                        RightPanel.Height = rightPanelHeight;
                        RightPanel.Margin = new Thickness(0);
                    }
                }

                // Floating panels and edge strips are resized with bUpdateParentShip false, so
                // measuring never adds or removes children.
                UpdateFloatingCaptionPanel();
                UpdateFloatingBottomPanel(false);
                UpdateFloatingLeftPanel(false);
                UpdateFloatingRightPanel(false);

                double wndWidth = double.NaN;
                double wndHeight = double.NaN;
                // Full view gives the client area the width it computes itself and the frame
                // height less the status reserve. Normal view subtracts the side panels and the
                // caption, status and bottom bands; for example a 1000×700 frame with left 200,
                // right 150, caption 120, status reserve 30 and bottom 0 gives a 650×550 client
                // area.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    wndWidth = MDIClientsArea.CaculatWidth_FullView();
                    wndHeight = this.Height - statusPanelHeight;
                }
                else
                {
                    wndWidth = this.Width - leftPanelWidth - rightPanelWidth;
                    wndHeight = this.Height - captionPanelHeight - statusPanelHeight - bottomPanelHeight;
                }

                // Because of the ||, the client area is resized when either dimension is a
                // positive number; one valid dimension is enough.
                if (wndWidth > 0d && !double.IsNaN(wndWidth) || wndHeight > 0d && !double.IsNaN(wndHeight))
                {
                    MDIClientsArea.InvalidateMeasure();
                    MDIClientsArea.Width = wndWidth;
                    MDIClientsArea.Height = wndHeight;
                    MDIClientsArea.Margin = new Thickness(0);
                }
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Places each attached child at its edge using the Width and Height that MeasureOverride
        /// wrote, and returns the offered size unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Both early exits skip the initial-measure mark below, so SetBounds will not yet
            // treat the frame as settled.
            if (TallaTorDockingManager.DuringSwitchScreen)
            {
                return arrangeSize;
            }

            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
            {
                return arrangeSize;
            }

            // Marks the frame as arranged once; SetBounds relies on this mark to skip re-arranging
            // an unchanged rectangle.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (MainSurfaceSlider != null && MainSurfaceSlider.Parent == (object)this && this.ShowSurfaceSlider)
            {
                MainSurfaceSlider.Arrange(new Rect(0, 0, MainSurfaceSlider.Width, MainSurfaceSlider.Height));
            }

            // The bottom panel sits directly above the status panel, which is pinned to the
            // frame's bottom edge.
            if (BottomPanel.Parent == (object)this)
            {
                BottomPanel.Arrange(new Rect(0, this.Height - StatusPanel.Height - BottomPanel.Height, BottomPanel.Width, BottomPanel.Height));
            }

            if (StatusPanel.Parent != null)
            {
                StatusPanel.Arrange(new Rect(0, this.Height - StatusPanel.Height, StatusPanel.Width, StatusPanel.Height));
            }

            if (CaptionPanel.Parent == (object)this)
            {
                CaptionPanel.Arrange(new Rect(0, 0, CaptionPanel.Width, CaptionPanel.Height));
            }


            // Floating panels are placed at their docked edge only when not animating, since an
            // animation moves them itself. The caption and left ones sit at the origin and the
            // right one against the right edge.
            if (m_FloatingCaptionPanel.Parent == this && !m_FloatingCaptionPanel.IsAnimating)
            {
                Rect rect = m_FloatingCaptionPanel.Bounds;
                Point ptLocation = new Point(0, 0);
                m_FloatingCaptionPanel.Arrange(new Rect(ptLocation, new Size(m_FloatingCaptionPanel.Width, m_FloatingCaptionPanel.Height)));
            }

            if (m_FloatingBottomPanel.Parent == this && !m_FloatingBottomPanel.IsAnimating)
            {
                // The floating bottom panel is lifted by the status bar height, not the whole
                // status panel height, and by nothing when the status bar is detached. Example:
                // frame 700, panel 150 and status bar 25 give y = 525.
                double StatusHeight = StatusBar.Parent != null ? StatusBar.Height : 0;
                Rect rect = m_FloatingBottomPanel.Bounds;
                Point ptLocation = new Point(0, (this.Height - m_FloatingBottomPanel.Height - StatusHeight));
                m_FloatingBottomPanel.Arrange(new Rect(ptLocation, new Size(m_FloatingBottomPanel.Width, m_FloatingBottomPanel.Height)));
            }

            if (m_FloatingLeftPanel.Parent == this && !m_FloatingLeftPanel.IsAnimating)
            {
                Rect rect = m_FloatingLeftPanel.Bounds;
                Point ptLocation = new Point(0, 0);
                m_FloatingLeftPanel.Arrange(new Rect(ptLocation, new Size(m_FloatingLeftPanel.Width, m_FloatingLeftPanel.Height)));
            }


            if (m_FloatingRightPanel.Parent == this && !m_FloatingRightPanel.IsAnimating)
            {
                Rect rect = m_FloatingRightPanel.Bounds;
                Point ptLocation = new Point(this.Width - m_FloatingRightPanel.Width, 0);
                m_FloatingRightPanel.Arrange(new Rect(ptLocation, new Size(m_FloatingRightPanel.Width, m_FloatingRightPanel.Height)));
            }

            // Edge strips are placed or clamped after the floating panels, so their positions
            // reflect the current frame size.
            UpdateCaptionExtendedPanelLocation();
            UpdateBottomExtendedPanelLocation();
            UpdateLeftExtendedPanelLocation();
            UpdateRightExtendedPanelLocation();

            if (LeftPanel.Parent == this)
            {
                // Side panels start below the caption band.
                LeftPanel.Arrange(new Rect(0, CaptionPanel.Height, LeftPanel.Width, LeftPanel.Height));
            }

            if (RightPanel.Parent == this)
            {
                RightPanel.Arrange(new Rect(this.Width - RightPanel.Width, CaptionPanel.Height, RightPanel.Width, RightPanel.Height));
            }

            if (MDIClientsArea.Parent != null)
            {
                if (!TallaTorDockingManager.Settings.FullView)
                {
                    // In normal view the client area is offset by the left panel width and the
                    // caption height, each counted only when that panel is attached. In full view
                    // it sits at the managed horizontal offset with y 0.
                    MDIClientsArea.Arrange(new Rect(LeftPanel.Parent == null ? 0 : LeftPanel.Width, CaptionPanel.Parent == null ? 0 : CaptionPanel.Height, MDIClientsArea.Width, MDIClientsArea.Height));
                }
                else
                {
                    MDIClientsArea.Arrange(new Rect(this.MDIClientAreaPos, 0, MDIClientsArea.Width, MDIClientsArea.Height));
                }
            }

            // Restacks after every arrange, reapplying the band order to the children.
            ReorderZIndex(null);
            return arrangeSize;
        }

        /// <summary>
        /// Frame bounds as reported by TallaTorUtil; Refresh re-arranges the frame to this
        /// rectangle.
        /// </summary>
        internal virtual Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }

        /// <summary>
        /// The frame is its own coordinate space, so a laid-out frame reports the origin and its
        /// own size. A frame with no positive layout slot or no assigned Width and Height reports
        /// Rect.Empty.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                Rect rect = LayoutInformation.GetLayoutSlot(this);
                if (rect.Width <= 0 || rect.Height <= 0 || double.IsNaN(rect.Width) || double.IsNaN(rect.Height) || double.IsNaN(this.Width) || double.IsNaN(this.Height))
                    return Rect.Empty;
                return new Rect(0, 0, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Area inside the side, caption and bottom margins, raised by ScreenSplitPos while the
        /// switch animation runs. Example: 1000×700 with left 200, right 150, top 120, bottom 30
        /// and no animation gives (200, 120, 650, 550); negative sizes are floored at 0.
        /// </summary>
        public Rect BoundsExcludeAllMarginsAtMDIFrame
        {
            get
            {
                if (this.Parent == null || double.IsNaN(this.Width) || double.IsNaN(this.Height))
                    return Rect.Empty;

                double screenSplitPos = double.IsNaN(ScreenSplitPos) ? 0 : ScreenSplitPos;
                Point location = new Point(LeftMargin, TopMargin - screenSplitPos);
                double width = Math.Max(0, this.Width - LeftMargin - RightMargin);
                double height = Math.Max(0, this.Height - TopMargin - BottomMargin);
                return new Rect(location, new Size(width, height));
            }
        }

        /// <summary>
        /// Rejects non-positive sizes before recording the location, so m_ptLocation only ever
        /// holds a position that was passed on to the Rect overload.
        /// </summary>
        internal void SetBounds(double dLeft, double dTop, double dWidth, double dHeight)
        {
            if (dWidth <= 0 || dHeight <= 0)
                return;
            m_ptLocation = new Point(dLeft, dTop);
            SetBounds(new Rect(dLeft, dTop, dWidth, dHeight));
        }

        /// <summary>
        /// Applies a new frame rectangle. It is ignored without a parent, for an empty or NaN
        /// rectangle, or before TallaTorUtil reports the frame ready. An unchanged rectangle is
        /// skipped only once ArrangeOverride has marked the initial pass and the arrange is still
        /// valid.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (this.Parent == null)
                return;
            if (rectBounds.IsEmpty || TallaTorUtil.IsReadyForArrange(this) == false || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;

            if (this.Bounds == rectBounds && TallaTorUtil.GetPassInitialMeasure(this) == true && this.IsArrangeValid == true)
                return;

            // Setting Width and Height runs the coerce callbacks, which raise ResizingWindow. The
            // Arrange call below resolves to the hiding method on this class, which clears the
            // flag.
            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            this.Arrange(rectBounds);

        }




        /// <summary>
        /// Normal view returns the full-width band of caption height at the top. In full view, with
        /// the caption panel detached, it returns the extended caption strip's bounds if that strip
        /// is attached, and Rect.Empty otherwise.
        /// </summary>
        public Rect GetCaptionArea()
        {
            if (this.CaptionPanel.Parent == null)
            {
                if (TallaTorDockingManager.Settings.FullView && m_CaptionExtendedPanel.Parent != null)
                {
                    return m_CaptionExtendedPanel.BoundsAtMDIFrame;
                }

                return Rect.Empty;
            }

            Rect rect = new Rect(0, 0, this.Width, this.CaptionHeight);

            return rect;
        }

        /// <summary>
        /// Decides whether a mouse event lies in the caption area. In full view a hit on the
        /// attached bottom strip counts at once, while a hit on a floating panel stacked above the
        /// floating caption panel counts as covered and returns false.
        /// </summary>
        public bool IsInsideCaptionArea(MouseEventArgs e)
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (TallaTorDockingManager.Settings.FullView && m_BottomExtendedPanel.Parent != null && m_BottomExtendedPanel.HitTest())
                {
                    return true;
                }

                UIElement[] floatingPanels = new UIElement[4];
                floatingPanels[0] = m_FloatingCaptionPanel;
                floatingPanels[1] = m_FloatingBottomPanel;
                floatingPanels[2] = m_FloatingLeftPanel;
                floatingPanels[3] = m_FloatingRightPanel;
                // Sorted with ListSorter and walked from the end. The walk stops on reaching the
                // floating caption panel, so only panels that ListSorter places after it are
                // tested.
                Array.Sort(floatingPanels, new ListSorter());
                int nCount = floatingPanels.Length;
                int nIndex = 0;
                for (nIndex = nCount - 1; nIndex >= 0; nIndex += -1)
                {
                    UIElement flexPanel = floatingPanels[nIndex];
                    if (flexPanel == m_FloatingCaptionPanel)
                        break;

                    {
                        FloatingPanel floatingPanel = (FloatingPanel)flexPanel;
                        if (floatingPanel.HitTest())
                        {
                            return false;
                        }
                    }
                }
            }

            // Otherwise the answer is a plain point-in-rectangle test against GetCaptionArea,
            // which is empty, and so gives false, when no caption area is attached.
            Rect rUI = this.GetCaptionArea();
            Point pt = e.GetPosition(this);

            return rUI.Contains(pt);
        }

        /// <summary>
        /// Valid only after OnInitialized has created the client area; before that the field is
        /// null.
        /// </summary>
        internal MDIDocumentsArea MDIDocumentsArea
        {
            get { return m_MDIClientArea.MDIDocumentsArea; }
        }

        internal MDIClientArea MDIClientsArea
        {
            get { return m_MDIClientArea; }
        }

        internal MDIStatusPanel StatusPanel
        {
            get { return m_StatusPanel; }
        }

        internal MDICaptionPanel CaptionPanel
        {
            get { return m_CaptionPanel; }
        }
        internal FloatingCaptionPanel FloatingCaptionPanel
        {
            get { return m_FloatingCaptionPanel; }
        }

        internal FloatingBottomPanel FloatingBottomPanel
        {
            get { return m_FloatingBottomPanel; }
        }

        internal FloatingLeftPanel FloatingLeftPanel
        {
            get { return m_FloatingLeftPanel; }
        }

        internal FloatingRightPanel FloatingRightPanel
        {
            get { return m_FloatingRightPanel; }
        }

        internal MDILeftPanel LeftPanel
        {
            get { return m_LeftPanel; }
        }
        internal MDIRightPanel RightPanel
        {
            get { return m_RightPanel; }
        }
        internal MDIBottomPanel BottomPanel
        {
            get { return m_BottomPanel; }
        }
        /// <summary>
        /// Reads the caption panel's Height, which is NaN until MeasureOverride assigns it.
        /// </summary>
        internal double CaptionHeight
        {
            get { return CaptionPanel.Height; }
        }

        /// <summary>
        /// Skipped until the parent's first layout, so button invalidations during startup are
        /// dropped.
        /// </summary>
        internal void InvalidateCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            if (CaptionPanel is null || !TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                return;
            }

            CaptionPanel.InvalidateCaptionButton(nButtonID);
        }

        /// <summary>
        /// In full view the caption buttons are tested on the bottom extended strip when it is
        /// attached. Otherwise the caption panel tests them and fills nHitButtonID.
        /// </summary>
        internal bool HitTestCaptionButtons(Point ptMousePosAtMDIFrameCoord, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (m_BottomExtendedPanel is null)
                {
                    return false;
                }
            }
            else if (CaptionPanel is null)
            {
                return false;
            }

            if (m_BottomExtendedPanel.Parent != null)
            {
                return m_BottomExtendedPanel.HitTestCaptionButtons(ptMousePosAtMDIFrameCoord, ref nHitButtonID);
            }
            else
            {
                return CaptionPanel.HitTestCaptionButtons(ptMousePosAtMDIFrameCoord, ref nHitButtonID);
            }
        }

        /// <summary>
        /// These hit tests delegate to the caption panel and answer false when it is missing.
        /// </summary>
        internal bool HitTestAutoHidenBar(MouseEventArgs e)
        {
            if (CaptionPanel is null)
            {
                return false;
            }

            return CaptionPanel.HitTestAutoHidenBar(e);
        }
        internal bool HitTestToolBar(MouseEventArgs e)
        {
            if (CaptionPanel is null)
            {
                return false;
            }

            return CaptionPanel.HitTestToolBar(e);
        }

        internal bool HitTestMenu(MouseEventArgs e)
        {
            if (CaptionPanel is null)
            {
                return false;
            }

            return CaptionPanel.HitTestMenu(e);
        }

        internal bool HitTestRibbonMenu(MouseEventArgs e)
        {
            if (CaptionPanel is null)
            {
                return false;
            }

            return CaptionPanel.HitTestRibbonMenu(e);
        }

        internal bool HitTestCaptionTextPanel(MouseEventArgs e)
        {
            if (CaptionPanel is null)
            {
                return false;
            }

            return CaptionPanel.HitTestCaptionTextPanel(e);
        }

        /// <summary>
        /// The extended-strip hit tests answer false outside full view or when the strip is
        /// missing; otherwise each asks its strip, which reads the mouse position itself.
        /// </summary>
        internal bool HitTestExtendedBottomPanel()
        {
            if (!TallaTorDockingManager.Settings.FullView)
            {
                return false;
            }

            if (m_BottomExtendedPanel is null)
            {
                return false;
            }

            return m_BottomExtendedPanel.HitTest();
        }

        internal bool HitTestExtendedCaptionPanel()
        {
            if (!TallaTorDockingManager.Settings.FullView)
            {
                return false;
            }

            if (m_CaptionExtendedPanel is null)
            {
                return false;
            }

            return m_CaptionExtendedPanel.HitTest();
        }

        internal bool HitTestExtendedLeftPanel()
        {
            if (!TallaTorDockingManager.Settings.FullView)
            {
                return false;
            }

            if (m_LeftExtendedPanel is null)
            {
                return false;
            }

            return m_LeftExtendedPanel.HitTest();
        }

        internal bool HitTestExtendedRightPanel()
        {
            if (!TallaTorDockingManager.Settings.FullView)
            {
                return false;
            }

            if (m_RightExtendedPanel is null)
            {
                return false;
            }

            return m_RightExtendedPanel.HitTest();
        }

        /// <summary>
        /// Besides the caption, refreshes each side panel that is attached.
        /// </summary>
        internal void InvalidateCaptionArea()
        {
            if (CaptionPanel is null)
            {
                return;
            }

            CaptionPanel.InvalidateCaptionArea();
            if (LeftPanel.Parent != null)
            {
                LeftPanel.Refresh();
            }
            if (RightPanel.Parent != null)
            {
                RightPanel.Refresh();
            }
            if (BottomPanel.Parent != null)
            {
                BottomPanel.Refresh();
            }
        }

        /// <summary>
        /// Documents go to the client area; the result is false without one, otherwise the client
        /// area's answer.
        /// </summary>
        private bool AddDocument(FlexDocument doc)
        {
            if (MDIClientsArea is null)
            {
                return false;
            }


            return MDIClientsArea.AddDocument(doc);
        }
        private bool RemoveDocument(FlexDocument doc)
        {
            if (MDIClientsArea is null)
            {
                return false;
            }


            return MDIClientsArea.RemoveDocument(doc);
        }


        /// <summary>
        /// In full view a panel goes into the floating panel for its dock side, and a duplicate add
        /// does nothing. A tab-page panel that has already done its first layout is not added.
        /// Panels with another dock value become direct children after being detached from any old
        /// parent, since a WPF element can have only one parent. Outside full view every panel goes
        /// to the client area.
        /// </summary>
        private void AddPanel(FlexPanel panel)
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE && panel.FirstLayoutDone)
                {
                    return;
                }

                switch (panel.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        {
                            if (m_FloatingCaptionPanel is null || m_FloatingCaptionPanel.Children.Contains(panel))
                            {
                                return;
                            }

                            m_FloatingCaptionPanel.AddChild(panel);

                            break;
                        }

                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            if (m_FloatingBottomPanel is null || m_FloatingBottomPanel.Children.Contains(panel))
                            {
                                return;
                            }

                            m_FloatingBottomPanel.AddChild(panel);

                            break;
                        }

                    case FLEX_DOCKING_ALIGN.LEFT:
                        {
                            if (m_FloatingLeftPanel is null || m_FloatingLeftPanel.Children.Contains(panel))
                            {
                                return;
                            }

                            m_FloatingLeftPanel.AddChild(panel);

                            break;
                        }

                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            if (m_FloatingRightPanel is null || m_FloatingRightPanel.Children.Contains(panel))
                            {
                                return;
                            }

                            m_FloatingRightPanel.AddChild(panel);

                            break;
                        }

                    default:
                        {
                            if (Children.Contains(panel))
                            {
                                return;
                            }

                            TallaTorUtil.DisConnectFromParent(panel);
                            Children.Add(panel);
                            break;
                        }
                }
            }
            else
            {
                if (MDIClientsArea is null)
                {
                    return;
                }

                MDIClientsArea.AddPanel(panel);
            }
        }

        /// <summary>
        /// Full view searches the four floating panels in a fixed order and removes the panel from
        /// the first one that holds it, then falls back to the frame's own children. Normal view
        /// leaves removal to the client area.
        /// </summary>
        private void RemovePanel(FlexPanel panel)
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (m_FloatingCaptionPanel != null && m_FloatingCaptionPanel.Children.Contains(panel))
                {
                    m_FloatingCaptionPanel.RemoveChild(panel);
                    return;
                }

                if (m_FloatingBottomPanel != null && m_FloatingBottomPanel.Children.Contains(panel))
                {
                    m_FloatingBottomPanel.RemoveChild(panel);
                    return;
                }

                if (m_FloatingLeftPanel != null && m_FloatingLeftPanel.Children.Contains(panel))
                {
                    m_FloatingLeftPanel.RemoveChild(panel);
                    return;
                }

                if (m_FloatingRightPanel != null && m_FloatingRightPanel.Children.Contains(panel))
                {
                    m_FloatingRightPanel.RemoveChild(panel);
                    return;
                }

                if (Children.Contains(panel))
                {
                    Children.Remove(panel);
                }
            }
            else
            {
                if (MDIClientsArea is null)
                {
                    return;
                }

                MDIClientsArea.RemovePanel(panel);
            }
        }


        /// <summary>
        /// Routes a child by type, and the first matching branch wins, so branch order decides
        /// where a type matching several checks ends up. Minimized document bars join the status
        /// panel, and unknown kinds become direct children with duplicates ignored.
        /// </summary>
        internal void AddChild(UIElement child)
        {
            if (child is FlexSplitter)
            {
                this.AddDivider((FlexSplitter)child);
            }
            else if (child is FlexPanel)
            {
                this.AddPanel((FlexPanel)child);
            }
            else if (child is FlexDocument)
            {
                this.AddDocument((FlexDocument)child);
            }
            else if (child is AutoHidenBar)
            {
                this.AddAutoHidenBar((AutoHidenBar)child);
            }
            else if (child is FlexToolBar)
            {
                this.AddToolBar((FlexToolBar)child, false);
            }
            else if (child is FlexRibbonPanel)
            {
                this.AddRibbonPanel((FlexRibbonPanel)child);
            }
            else if (child is MinimizedDocumentBar)
            {
                if (!this.StatusPanel.Children.Contains(child))
                {
                    this.StatusPanel.Children.Add(child);
                }
            }
            else
            {
                if (this.Children.Contains(child))
                    return;

                this.Children.Add(child);
            }
        }

        /// <summary>
        /// Mirror of AddChild. In the status-panel and direct-child branches, removing something
        /// not present does nothing.
        /// </summary>
        internal void RemoveChild(UIElement child)
        {
            if (child is FlexSplitter)
            {
                this.RemoveDivider((FlexSplitter)child);
            }
            else if (child is FlexPanel)
            {
                this.RemovePanel((FlexPanel)child);
            }
            else if (child is FlexDocument)
            {
                this.RemoveDocument((FlexDocument)child);
            }
            else if (child is AutoHidenBar)
            {
                this.RemoveAutoHidenBar((AutoHidenBar)child);
            }
            else if (child is FlexToolBar)
            {
                this.RemoveToolBar((FlexToolBar)child);
            }
            else if (child is FlexRibbonPanel)
            {
                this.RemoveRibbonPanel((FlexRibbonPanel)child);
            }
            else if (child is MinimizedDocumentBar)
            {
                if (this.StatusPanel.Children.Contains(child))
                {
                    this.StatusPanel.Children.Remove(child);
                }
            }
            else
            {
                if (!this.Children.Contains(child))
                    return;

                this.Children.Remove(child);
            }
        }

        /// <summary>
        /// Chooses the side panel from the associated panel's dock side; any other dock value
        /// leaves the bar unplaced.
        /// </summary>
        private void AddAutoHidenBar(AutoHidenBar bar)
        {
            switch (bar.AssociatedPanel.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.AddAutoHidenBar(bar);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.AddAutoHidenBar(bar);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.AddAutoHidenBar(bar);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.AddAutoHidenBar(bar);
                        break;
                    }
            }
        }

        /// <summary>
        /// Tries left, right and caption until one reports a removal, and hands anything left over
        /// to the bottom panel.
        /// </summary>
        private void RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (LeftPanel.RemoveAutoHidenBar(bar))
            {
                return;
            }
            else if (RightPanel.RemoveAutoHidenBar(bar))
            {
                return;
            }
            else if (CaptionPanel.RemoveAutoHidenBar(bar))
            {
                return;
            }

            BottomPanel.RemoveAutoHidenBar(bar);
        }

        /// <summary>
        /// In full view panel dividers are dropped; other dividers, and all dividers in normal
        /// view, go to the client area.
        /// </summary>
        private void AddDivider(FlexSplitter divider)
        {
            if (TallaTorDockingManager.Settings.FullView && divider.DividerType == FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL)
            {
                return;
            }

            if (MDIClientsArea is null)
            {
                return;
            }

            MDIClientsArea.AddDivider(divider);
        }

        private void RemoveDivider(FlexSplitter divider)
        {
            if (MDIClientsArea is null)
            {
                return;
            }

            MDIClientsArea.RemoveDivider(divider);
        }
        /// <summary>
        /// The margins are the thicknesses of the attached normal-view bands, truncated to int, and
        /// 0 in full view. BottomMargin still counts the status panel in full view; for example a
        /// bottom of 80.6 and a status of 30.2 give (int)110.8 = 110.
        /// </summary>
        internal int LeftMargin
        {
            get
            {
                return (!TallaTorDockingManager.Settings.FullView && LeftPanel != null && LeftPanel.Parent != null) ? (int)LeftPanel.Width : 0;
            }
        }

        internal int RightMargin
        {
            get
            {
                return (!TallaTorDockingManager.Settings.FullView && RightPanel != null && RightPanel.Parent != null) ? (int)RightPanel.Width : 0;
            }
        }

        internal int TopMargin
        {
            get
            {
                return (!TallaTorDockingManager.Settings.FullView && CaptionPanel != null && CaptionPanel.Parent != null) ? (int)CaptionPanel.Height : 0;
            }
        }

        internal int BottomMargin
        {
            get
            {
                double detHeight = 0.0;
                if (StatusPanel != null && StatusPanel.Parent != null)
                {
                    detHeight += StatusPanel.Height;
                }

                return (int)((!TallaTorDockingManager.Settings.FullView && BottomPanel != null && BottomPanel.Parent != null) ? BottomPanel.Height + detHeight : detHeight);
            }
        }

        /// <summary>
        /// Pass-through to the caption panel, skipped when there is none.
        /// </summary>
        internal void RelayoutMDICaptionButtons()
        {
            if (CaptionPanel is null)
            {
                return;
            }

            CaptionPanel.RelayoutMDICaptionButtons();
        }

        /// <summary>
        /// Default focus is delegated to the client area.
        /// </summary>
        internal void SetDefaultFocus()
        {
            if (MDIClientsArea is null)
            {
                return;
            }

            MDIClientsArea.SetDefaultFocus();
        }

        /// <summary>
        /// Reads and writes the status panel's bar. The getter returns null and the setter does
        /// nothing when there is no status panel.
        /// </summary>
        internal StatusBar StatusBar
        {
            get
            {
                if (StatusPanel is null)
                {
                    return null;
                }

                return StatusPanel.StatusBar;
            }
            set
            {
                if (StatusPanel is null)
                {
                    return;
                }

                StatusPanel.StatusBar = value;
            }
        }

        /// <summary>
        /// Reorders drop-down menus in the sorted list so that each visible submenu sits right
        /// after its parent menu and so stacks above it. Each pass scans from the end and records
        /// the first menu with an attached visible submenu. If that submenu turns up at a lower
        /// index, it is moved to the parent's old index and the scan restarts.
        /// </summary>
        protected void ReorderDropDownMenus(ref List<UIElement> lsSortedChildren)
        {
            int nCount = lsSortedChildren.Count();
            if (nCount == 0)
            {
                return;
            }


            // Parents already handled join lsMenusLowPriority and cannot be picked again, so each
            // pass either moves one submenu for a new parent or ends the loop.
            bool bForceLoopMenuPriority = true;
            List<UIElement> lsMenusLowPriority = new List<UIElement>();
            while (bForceLoopMenuPriority)
            {
                FlexDropDownMenu foundMenu = null;
                FlexDropDownMenu parentMenu = null;
                bForceLoopMenuPriority = false;

                int subMenuIndex = -1;
                int j = 0;
                for (j = nCount - 1; j >= 0; j += -1)
                {
                    UIElement element = lsSortedChildren[j];
                    if (element is FlexDropDownMenu)
                    {
                        FlexDropDownMenu childMenu = element as FlexDropDownMenu;
                        if (foundMenu != null && foundMenu == childMenu)
                        {
                            // Trace with [A, S, P], where P's visible submenu is S: P is recorded
                            // at index 2, S is found at 1 and removed, giving [A, P], then
                            // inserted at 2, giving [A, P, S]; the next pass finds nothing new. A
                            // submenu already after its parent is never moved.
                            lsSortedChildren.Remove(element);
                            lsSortedChildren.Insert(subMenuIndex, element);
                            lsMenusLowPriority.Add(parentMenu);
                            bForceLoopMenuPriority = true;
                            break;
                        }
                        else if (lsMenusLowPriority.FindIndex(foundLowerMenu => foundLowerMenu == element) == -1 && foundMenu == null && childMenu.VisibleSubMenu != null && childMenu.VisibleSubMenu.Parent != null)
                        {
                            foundMenu = childMenu.VisibleSubMenu;
                            parentMenu = childMenu;
                            subMenuIndex = j;
                        }
                    }
                }
            }

            lsMenusLowPriority.Clear();
            lsMenusLowPriority = null;
        }

        /// <summary>
        /// Gives children consecutive z-indices from 0 in fixed bands, in this order: base screen,
        /// general content, caption panel, floating panels, panels, shapes, toolbars, status panel,
        /// edge strips, documents and animated items, docking sites, button decorators, hot-key
        /// labels, menus, combo text boxes, list boxes, text boxes, sliders and tooltips. Within a
        /// band the ListSorter order holds, and elementTop, when given, is moved to the end of
        /// several bands.
        /// </summary>
        public void ReorderZIndex(FrameworkElement elementTop)
        {
            // An elementTop that is not a direct child makes the whole call do nothing.
            if (elementTop != null)
            {
                if (!Children.Contains(elementTop))
                {
                    return;
                }
            }
            int nZIndex = 0;

            int nCount = Children.Count;
            UIElement[] hitChildArray = new UIElement[nCount];
            Children.CopyTo(hitChildArray, 0);

            // Both lists are sorted with ListSorter, so relative order within each band follows
            // ListSorter.
            Array.Sort(hitChildArray, new ListSorter());

            UIElement[] floatingPanels = new UIElement[4];
            floatingPanels[0] = m_FloatingCaptionPanel;
            floatingPanels[1] = m_FloatingBottomPanel;
            floatingPanels[2] = m_FloatingLeftPanel;
            floatingPanels[3] = m_FloatingRightPanel;
            Array.Sort(floatingPanels, new ListSorter());

            List<UIElement> lsSortedChildren = new List<UIElement>();
            int nIndex = 0;
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = hitChildArray[nIndex];
                if (element != null)
                {
                    lsSortedChildren.Add(element);
                }
            }

            // Submenus are moved after their parents before banding, so the menu band keeps each
            // submenu above its parent.
            ReorderDropDownMenus(ref lsSortedChildren);

            // For these kinds one reference each is kept, the last one met in sorted order, and
            // placed in its band later.
            VisualDocument visualDocument = null;
            MDIStatusPanel mDiStatusPanel = null;
            FlexToolTip toolTip = null;
            ListBoxToolTip lboxToolTip = null;
            AnimatedDocument animatedWindow = null;
            AnimatedPanel animatedPanel = null;
            AnimatedToolBar animatedToolBar = null;
            AnimatedDialog animatedDialog = null;

            // nLeftCount drops with each placement so the later loops only scan the unplaced part
            // of the list. A loop that removes an element also steps nIndex back, to re-examine
            // the element that shifted into that slot.
            int nLeftCount = lsSortedChildren.Count;
            bool bFindElementTop = false;
            //Z-Order: Surface Slider
            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                // With the slider shown the slider is the bottom layer at 0; otherwise the client
                // area is.
                if (MainSurfaceSlider != null)
                {
                    TallaTorUtil.SetChildZIndex(MainSurfaceSlider, nZIndex++);
                    nLeftCount -= 1;
                    lsSortedChildren.Remove(MainSurfaceSlider);
                    if (elementTop == MainSurfaceSlider)
                    {
                        bFindElementTop = true;
                    }
                }
            }
            else
            {
                TallaTorUtil.SetChildZIndex(MDIClientsArea, nZIndex++);
                nLeftCount -= 1;
                lsSortedChildren.Remove(MDIClientsArea);
                if (elementTop == MDIClientsArea)
                {
                    bFindElementTop = true;
                }
            }

            // One pass records the status panel, document and animated kinds and tooltips. It
            // leaves docking sites, text boxes, sliders, shapes, list boxes and combo text boxes
            // for their own bands. Every other element not reserved for a later band is placed
            // straight away, in sorted order, just above the base screen.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is MDIStatusPanel)
                {
                    mDiStatusPanel = (MDIStatusPanel)element;
                }
                else if (element is BaseDockingSiteControl || element is FlexBaseTextBox || element is FlexBaseSlider || element is FlexShape || element is FlexListBox || element is ComboBoxTextBox)
                {

                }
                else if (element is VisualDocument)
                {
                    visualDocument = (VisualDocument)element;
                }
                else if (element is AnimatedDocument)
                {
                    animatedWindow = (AnimatedDocument)element;
                }
                else if (element is AnimatedPanel)
                {
                    animatedPanel = (AnimatedPanel)element;
                }
                else if (element is AnimatedToolBar)
                {
                    animatedToolBar = (AnimatedToolBar)element;
                }
                else if (element is AnimatedDialog)
                {
                    animatedDialog = (AnimatedDialog)element;
                }
                else if (element is FlexToolTip)
                {
                    toolTip = (FlexToolTip)element;
                }
                else if (element is ListBoxToolTip)
                {
                    lboxToolTip = (ListBoxToolTip)element;
                }
                else if (element != elementTop && !(element is FlexDropDownMenu) && !(element is BaseButtonDecorator) && !(element is FlexToolBar) && !(element is HotKeyLabel) && !(element is FlexPanel) && element != CaptionPanel && !(element is FloatingPanel) && element != m_CaptionExtendedPanel && element != m_BottomExtendedPanel && element != m_LeftExtendedPanel && element != m_RightExtendedPanel)
                {
                    // Example: with children [client area, status panel, caption panel, panel P,
                    // toolbar T] in normal view and no elementTop, the client area gets 0 and
                    // nothing matches here. Then the caption gets 1, P gets 2, T gets 3 and the
                    // status panel gets 4.
                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }
            //Z-Order: Caption Panel
            if (CaptionPanel != null && CaptionPanel.Parent == this)
            {
                // The caption panel sits above general content but below floating panels, panels
                // and toolbars.
                TallaTorUtil.SetChildZIndex(CaptionPanel, nZIndex);
                nZIndex += 1;
                if (CaptionPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                nLeftCount -= 1;
                lsSortedChildren.Remove(CaptionPanel);
            }

            //Z-Order: Floating Panel
            for (nIndex = 0; nIndex < floatingPanels.Length; nIndex++)
            {
                // Floating panels follow their ListSorter order; only attached ones are placed.
                FrameworkElement panel = (FrameworkElement)floatingPanels[nIndex];
                if (panel != elementTop && panel != null && panel.Parent == this)
                {
                    TallaTorUtil.SetChildZIndex(panel, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    lsSortedChildren.Remove(panel);
                }
            }
            // A floating elementTop goes last among the floating panels, and bFindElementTop stops
            // it from being placed again.
            if (!bFindElementTop && (elementTop != null) && (elementTop is FloatingPanel))
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }

            // Panels come next in sorted order, except elementTop, which follows them if it is a
            // panel.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexPanel && element != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }
            if (!bFindElementTop && elementTop is FlexPanel)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }

            //Z-Order: Docked Auto hiden ShapeLayer
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                // Shapes get their band even when one is elementTop; there is no special placement
                // for elementTop here.
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexShape)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            //Z-Order: Docked ToolBar
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                // Toolbars, with an elementTop toolbar placed last among them.
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexToolBar && element != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }
            if (!bFindElementTop && elementTop is FlexToolBar)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }
            //Z-Order: Minimized Document Bar



            if (mDiStatusPanel != null)
            {
                // The status panel recorded earlier sits above every panel and toolbar.
                if (mDiStatusPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(mDiStatusPanel, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(mDiStatusPanel);
            }
            //Z-Order: Extended Caption Panel
            if (m_CaptionExtendedPanel != null && m_CaptionExtendedPanel.Parent == this)
            {
                // The four edge strips stack above the status panel in the order caption, bottom,
                // left, right, each only when attached.
                TallaTorUtil.SetChildZIndex(m_CaptionExtendedPanel, nZIndex);
                nZIndex += 1;
                if (m_CaptionExtendedPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                nLeftCount -= 1;
                lsSortedChildren.Remove(m_CaptionExtendedPanel);
            }

            //Z-Order: Extended Bottom Panel
            if (m_BottomExtendedPanel != null && m_BottomExtendedPanel.Parent == this)
            {
                TallaTorUtil.SetChildZIndex(m_BottomExtendedPanel, nZIndex);
                nZIndex += 1;
                if (m_BottomExtendedPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                nLeftCount -= 1;
                lsSortedChildren.Remove(m_BottomExtendedPanel);
            }
            //Z-Order: Extended Left Panel
            if (m_LeftExtendedPanel != null && m_LeftExtendedPanel.Parent == this)
            {
                TallaTorUtil.SetChildZIndex(m_LeftExtendedPanel, nZIndex);
                nZIndex += 1;
                if (m_LeftExtendedPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                nLeftCount -= 1;
                lsSortedChildren.Remove(m_LeftExtendedPanel);
            }
            //Z-Order: Extended Right Panel
            if (m_RightExtendedPanel != null && m_RightExtendedPanel.Parent == this)
            {
                TallaTorUtil.SetChildZIndex(m_RightExtendedPanel, nZIndex);
                nZIndex += 1;
                if (m_RightExtendedPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                nLeftCount -= 1;
                lsSortedChildren.Remove(m_RightExtendedPanel);
            }


            // An elementTop not yet placed goes here, above the edge strips. The exceptions are
            // drop-down menus, sliders, text boxes, list boxes, button decorators and the recorded
            // items, which keep their later bands.
            if (!bFindElementTop && !(elementTop is FlexDropDownMenu) && !(elementTop is FlexBaseSlider) && !(elementTop is FlexBaseTextBox) && !(elementTop is FlexListBox) && !(elementTop is BaseButtonDecorator) && elementTop != null && visualDocument != elementTop && mDiStatusPanel != elementTop && toolTip != elementTop && lboxToolTip != elementTop && animatedWindow != elementTop && animatedPanel != elementTop && animatedToolBar != elementTop && animatedDialog != elementTop)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }

            // The recorded document and animated items follow, one each, in the order visual
            // document, animated document, panel, toolbar, dialog.
            if (visualDocument != null)
            {
                if (visualDocument == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(visualDocument, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(visualDocument);
            }

            if (animatedWindow != null)
            {
                if (animatedWindow == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(animatedWindow, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(animatedWindow);
            }

            if (animatedPanel != null)
            {
                if (animatedPanel == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(animatedPanel, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(animatedPanel);
            }

            if (animatedToolBar != null)
            {
                if (animatedToolBar == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(animatedToolBar, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(animatedToolBar);
            }

            if (animatedDialog != null)
            {
                if (animatedDialog == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(animatedDialog, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(animatedDialog);
            }

            //Z-Order: Docking Site
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                // Docking sites sit above documents and animated items.
                UIElement element = lsSortedChildren[nIndex];
                if (element is BaseDockingSiteControl)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            // Button decorators, with an elementTop decorator placed last among them.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is BaseButtonDecorator && element != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            if (!bFindElementTop && elementTop is BaseButtonDecorator)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }

            // Hot-key labels stack above the decorators.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is HotKeyLabel)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            // Drop-down menus keep the parent-then-submenu order set by ReorderDropDownMenus.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexDropDownMenu)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            if (!bFindElementTop && elementTop is FlexDropDownMenu)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(elementTop);
                bFindElementTop = true;
            }

            // Combo text boxes, list boxes, text boxes and sliders stack in that order above the
            // menus.
            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is ComboBoxTextBox && element != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexListBox)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexBaseTextBox)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            for (nIndex = 0; nIndex < nLeftCount; nIndex++)
            {
                UIElement element = lsSortedChildren[nIndex];
                if (element is FlexBaseSlider)
                {
                    if (element == elementTop)
                    {
                        bFindElementTop = true;
                    }

                    TallaTorUtil.SetChildZIndex(element, nZIndex);
                    nZIndex += 1;
                    nLeftCount -= 1;
                    nIndex += -1;
                    lsSortedChildren.Remove(element);
                }
            }

            // The recorded tooltips get the highest indices handed out in this call, the list box
            // tooltip above the other one.
            if (toolTip != null)
            {
                if (toolTip == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(toolTip, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(toolTip);
            }

            if (lboxToolTip != null)
            {
                if (lboxToolTip == elementTop)
                {
                    bFindElementTop = true;
                }
                TallaTorUtil.SetChildZIndex(lboxToolTip, nZIndex);
                nZIndex += 1;
                nLeftCount -= 1;
                lsSortedChildren.Remove(lboxToolTip);
            }
        }



        /// <summary>
        /// Full view keeps the caption buttons on the bottom extended strip, so they are refreshed
        /// there; normal view refreshes them on the caption panel.
        /// </summary>
        internal void RefreshCaptionButtons()
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (m_BottomExtendedPanel is null)
                {
                    return;
                }

                m_BottomExtendedPanel.RefreshCaptionButtons();
                return;
            }

            if (CaptionPanel is null)
            {
                return;
            }

            CaptionPanel.RefreshCaptionButtons();
        }

        /// <summary>
        /// Re-applies the current bounds: it invalidates measure, rewrites Width and Height and
        /// arranges through the hiding Arrange, which clears ResizingWindow. Skipped while the MDI
        /// parent is closing, except in the designer.
        /// </summary>
        internal void Refresh()
        {
            if (DesignMode == false && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            // During an animation or screen switch the re-layout is deferred by raising
            // SuspendMainFrameLayout for the manager to act on.
            if (TallaTorDockingManager.DoingAnimation || TallaTorDockingManager.DuringSwitchScreen)
            {
                TallaTorDockingManager.SuspendMainFrameLayout = true;
                return;
            }

            // An empty rectangle means the frame has not been placed, so there is nothing to
            // re-apply.
            Rect rect = this.Bounds;
            if (rect.IsEmpty)
            {
                return;
            }

            DuringRefresh = true;
            this.InvalidateMeasure();
            this.Width = rect.Width;
            this.Height = rect.Height;
            this.Arrange(rect);
            DuringRefresh = false;
        }

        internal void SaveMenuSettings()
        {
            CaptionPanel.SaveMenuSettings();
        }

        internal void SaveRibbonMenuSettings()
        {
            CaptionPanel.SaveRibbonMenuSettings();
        }

        /// <summary>
        /// Clears the saved virtual tool-strip ids first so each side panel records them afresh,
        /// then saves the floating toolbars, which are direct children of the frame.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            TallaTorDockingManager.MDIParent.MDIWindowSettings.RemoveAllVirtualToolStripIDs();
            LeftPanel.SaveToolBarsSettings();
            RightPanel.SaveToolBarsSettings();
            CaptionPanel.SaveToolBarsSettings();
            BottomPanel.SaveToolBarsSettings();
            foreach (UIElement child in Children)
            {
                if (child != null && child is FlexToolBar)
                {
                    FlexToolBar toolbar = child as FlexToolBar;
                    toolbar.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Docked toolbars go to the side panel for their dock side. Any other dock value makes the
        /// toolbar a direct child, detached first from any old parent. Historical strip ids are
        /// refreshed after every call.
        /// </summary>
        internal void AddToolBar(FlexToolBar toolbar, bool bShowImmediately)
        {
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.AddToolBar(toolbar, bShowImmediately);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.AddToolBar(toolbar, bShowImmediately);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.AddToolBar(toolbar, bShowImmediately);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.AddToolBar(toolbar, bShowImmediately);
                        break;
                    }

                default:
                    {
                        if (Children.Contains(toolbar) == false)
                        {
                            if (toolbar.Parent != null)
                            {
                                TallaTorUtil.DisConnectFromParent(toolbar);
                            }
                            Children.Add(toolbar);
                        }
                        break;
                    }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Every side panel is asked to remove the bar, whatever its dock side, before the frame's
        /// own children are checked.
        /// </summary>
        internal void RemoveToolBar(FlexToolBar bar)
        {
            LeftPanel.RemoveToolBar(bar);
            RightPanel.RemoveToolBar(bar);
            CaptionPanel.RemoveToolBar(bar);
            BottomPanel.RemoveToolBar(bar);
            if (Children.Contains(bar))
            {
                Children.Remove(bar);
            }
        }

        /// <summary>
        /// Clears toolbars from the four side panels only; toolbars that are direct children stay.
        /// </summary>
        internal void RemoveAllToolBars()
        {
            LeftPanel.RemoveAllToolBars();
            RightPanel.RemoveAllToolBars();
            CaptionPanel.RemoveAllToolBars();
            BottomPanel.RemoveAllToolBars();
        }

        /// <summary>
        /// A null strip is ignored. A strip with any other dock value is not placed, but the
        /// historical ids are still refreshed.
        /// </summary>
        internal void AddVirtualToolStrip(VirtualToolStrip virtualToolStrip)
        {
            if (virtualToolStrip == null)
            {
                return;
            }

            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.AddVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.AddVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.AddVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.AddVirtualToolStrip(virtualToolStrip);
                        break;
                    }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Same routing as AddVirtualToolStrip, passing nIndex to the side panel as the insert
        /// position.
        /// </summary>
        internal void InsertVirtualToolStrip(int nIndex, VirtualToolStrip virtualToolStrip)
        {
            if (virtualToolStrip == null)
            {
                return;
            }

            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        m_CaptionPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        m_BottomPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        m_LeftPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        m_RightPanel.InsertVirtualToolStrip(nIndex, virtualToolStrip);
                        break;
                    }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Routes by the strip's dock side; other values do nothing.
        /// </summary>
        internal void RemoveVirtualToolStrip(VirtualToolStrip virtualToolStrip)
        {
            switch (virtualToolStrip.Dock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.RemoveVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.RemoveVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.RemoveVirtualToolStrip(virtualToolStrip);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.RemoveVirtualToolStrip(virtualToolStrip);
                        break;
                    }
            }
        }

        /// <summary>
        /// Inserts at a given virtual strip id, band and position within the band on the dock
        /// side's panel; undocked toolbars become direct children as in AddToolBar.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, long lVirtualID, int nBand, int nBandIndex)
        {
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.InsertToolBar(toolbar, lVirtualID, nBand, nBandIndex);
                        break;
                    }

                default:
                    {
                        if (Children.Contains(toolbar) == false)
                        {
                            if (toolbar.Parent != null)
                            {
                                TallaTorUtil.DisConnectFromParent(toolbar);
                            }
                            Children.Add(toolbar);
                        }
                        break;
                    }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Same routing, with the position given as a ToolBarInsertPos relative to a virtual strip.
        /// </summary>
        internal void InsertToolBar(FlexToolBar toolbar, ToolBarInsertPos nInsertPos, VirtualToolStrip virtualToolStrip, int nBandIndex)
        {
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        LeftPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        RightPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        CaptionPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex);
                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        BottomPanel.InsertToolBar(toolbar, nInsertPos, virtualToolStrip, nBandIndex);
                        break;
                    }

                default:
                    {
                        if (Children.Contains(toolbar) == false)
                        {
                            if (toolbar.Parent != null)
                            {
                                TallaTorUtil.DisConnectFromParent(toolbar);
                            }
                            Children.Add(toolbar);
                        }
                        break;
                    }
            }

            UpdateHistoricalVirtualToolStripsID();
        }

        /// <summary>
        /// Returns where a docked toolbar begins along its edge. A hidden side panel gives an edge
        /// fallback: 0 for left and top, frame width minus the toolbar's GetHeight for right, and
        /// frame height minus the status bar and toolbar heights for bottom. For example a width of
        /// 1000 and a 28-deep toolbar give 972; other dock values give NaN.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        if (TallaTorUtil.IsSidePanelHiden(LeftPanel))
                        {
                            return 0.0;
                        }
                        return LeftPanel.GetDockedToolBarAnchorPos(toolbar);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        if (TallaTorUtil.IsSidePanelHiden(RightPanel))
                        {
                            return TallaTorDockingManager.MDIParent.MDIFrame.Width - toolbar.GetHeight();
                        }
                        return RightPanel.GetDockedToolBarAnchorPos(toolbar);
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        if (TallaTorUtil.IsSidePanelHiden(CaptionPanel))
                        {
                            return 0.0;
                        }
                        return CaptionPanel.GetDockedToolBarAnchorPos(toolbar);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        if (TallaTorUtil.IsSidePanelHiden(BottomPanel))
                        {
                            return TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.StatusBar.Height - toolbar.GetHeight();
                        }
                        return BottomPanel.GetDockedToolBarAnchorPos(toolbar);
                    }

                default:
                    {
                        return double.NaN;
                    }
            }
        }

        /// <summary>
        /// Asks the dock side's panel for the strip and toolbar indices under the pointer; false
        /// for other dock values.
        /// </summary>
        internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle, ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
        {
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        return LeftPanel.GetToolBarInsertPosition(ref nHitVirtualToolStripIndex, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        return RightPanel.GetToolBarInsertPosition(ref nHitVirtualToolStripIndex, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return CaptionPanel.GetToolBarInsertPosition(ref nHitVirtualToolStripIndex, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        return BottomPanel.GetToolBarInsertPosition(ref nHitVirtualToolStripIndex, ref nHitToolBarIndex);
                    }

                default:
                    {
                        return false;
                    }
            }
        }


        /// <summary>
        /// Overload that reports the insert position as a ToolBarInsertPos and the strip that was
        /// hit.
        /// </summary>
        internal bool GetToolBarInsertPosition(FLEX_DOCKING_ALIGN nDockStyle, ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        return LeftPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        return RightPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return CaptionPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        return BottomPanel.GetToolBarInsertPosition(ref nInsertPos, ref hitVirtualToolStrip, ref nHitToolBarIndex);
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Finds the panel under the mouse, stores it in TallaTorDockingManager.HitPanel and
        /// returns it. In full view it gathers visible, dockable direct-child panels, leaving out
        /// the forced active control, virtual panel sheets and tab sheets that refuse children.
        /// </summary>
        public FlexPanel GetHitPanel()
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                Point point = TallaTorUtil.GetMousePosAtMDIFrame();
                List<FlexPanel> lsAllPanels = new List<FlexPanel>();
                int nIndex = 0;

                TallaTorDockingManager.HitPanel = null;
                int nCount = Children.Count;
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    UIElement child = Children[nIndex];
                    if (child != null && child.Visibility == Visibility.Visible && child is FlexPanel)
                    {
                        FlexPanel panel = child as FlexPanel;

                        if (panel.AllowDocked)
                        {
                            if (panel is FlexPanelTabSheet)
                            {
                                FlexPanelTabSheet tabSheetPanel = panel as FlexPanelTabSheet;
                                if (tabSheetPanel.AllowChangeChild == false)
                                {
                                    continue;
                                }
                            }

                            // When the forced active control is a tab sheet that refuses children,
                            // every candidate is skipped and the list stays empty.
                            if (TallaTorDockingManager.ForcedActiveControl is FlexPanelTabSheet)
                            {
                                FlexPanelTabSheet tabSheetPanel = TallaTorDockingManager.ForcedActiveControl as FlexPanelTabSheet;
                                if (tabSheetPanel.AllowChangeChild == false)
                                {
                                    continue;
                                }
                            }

                            if (panel != TallaTorDockingManager.ForcedActiveControl && !(panel is VirtualPanelSheet))
                            {
                                lsAllPanels.Add(panel);
                            }
                        }
                    }
                }
                int nCount2 = lsAllPanels.Count;
                if (nCount2 > 0)
                {
                    FlexPanel[] hitChildArray = new FlexPanel[nCount2];
                    lsAllPanels.CopyTo(hitChildArray, 0);

                    // Sorted with ListSorter and tested from the end, so the panel that ListSorter
                    // puts last wins.
                    Array.Sort(hitChildArray, new ListSorter());

                    for (nIndex = nCount2 - 1; nIndex >= 0; nIndex += -1)
                    {
                        FlexPanel panel = hitChildArray[nIndex];
                        if (panel.HitTest(point))
                        {
                            TallaTorDockingManager.HitPanel = panel;
                            break;
                        }
                    }
                }
                if (TallaTorDockingManager.HitPanel == null)
                {
                    // With no direct hit the floating panels are asked in ListSorter(true) order.
                    // A non-null result only stops the loop; the value returned is whatever
                    // HitPanel holds afterwards.
                    UIElement[] floatingPanels = new UIElement[4];
                    floatingPanels[0] = m_FloatingCaptionPanel;
                    floatingPanels[1] = m_FloatingBottomPanel;
                    floatingPanels[2] = m_FloatingLeftPanel;
                    floatingPanels[3] = m_FloatingRightPanel;
                    Array.Sort(floatingPanels, new ListSorter(true));
                    foreach (UIElement flexPanel in floatingPanels)
                    {
                        FloatingPanel floatingPanel;

                        floatingPanel = flexPanel as FloatingPanel;
                        if (floatingPanel != null && floatingPanel.GetHitPanel() != null)
                        {
                            break;
                        }
                    }
                }


                return TallaTorDockingManager.HitPanel;
            }

            // Normal view delegates to the client area.
            return MDIClientsArea.GetHitPanel();
        }

        /// <summary>
        /// In full view the attached floating panels are asked in the order caption, bottom, left,
        /// right, and the first non-null answer wins; normal view asks the client area.
        /// </summary>
        public FlexPanel GetNormalDockedHitPanel()
        {
            if (TallaTorDockingManager.Settings.FullView)
            {
                if (m_FloatingCaptionPanel.Parent != null)
                {
                    FlexPanel panel = m_FloatingCaptionPanel.GetNormalDockedHitPanel();
                    if (panel != null)
                    {
                        return panel;
                    }
                }

                if (m_FloatingBottomPanel.Parent != null)
                {
                    FlexPanel panel = m_FloatingBottomPanel.GetNormalDockedHitPanel();
                    if (panel != null)
                    {
                        return panel;
                    }
                }

                if (m_FloatingLeftPanel.Parent != null)
                {
                    FlexPanel panel = m_FloatingLeftPanel.GetNormalDockedHitPanel();
                    if (panel != null)
                    {
                        return panel;
                    }
                }

                if (m_FloatingRightPanel.Parent != null)
                {
                    FlexPanel panel = m_FloatingRightPanel.GetNormalDockedHitPanel();
                    if (panel != null)
                    {
                        return panel;
                    }
                }

                return null;
            }
            return MDIClientsArea.GetNormalDockedHitPanel();
        }

        /// <summary>
        /// Side panel height is the frame height plus the minimized area, minus the status panel,
        /// and in normal view also minus the caption and the attached bottom panel. The width is
        /// what the panel measures for that height. Example: 700 + 20 - 120 - 50 - 0 = 550,
        /// matching the client-area height in MeasureOverride.
        /// </summary>
        internal void CaculateRightPanelSize(ref double dRightPanelWidth, ref double dRightPanelHeight)
        {
            double statusHeight = StatusPanel.MeasureMinimizeAreaHeight(this.Width);
            dRightPanelHeight = this.Height + statusHeight - (!TallaTorDockingManager.Settings.FullView ? CaptionPanel.Height : 0) - StatusPanel.Height - (!TallaTorDockingManager.Settings.FullView ? ((BottomPanel.Parent == null) ? 0.0 : BottomPanel.Height) : 0);
            dRightPanelWidth = RightPanel.MeasureSize(dRightPanelHeight);

        }

        /// <summary>
        /// Same height rule as the right panel.
        /// </summary>
        internal void CaculateLeftPanelSize(ref double dLeftPanelWidth, ref double dLeftPanelHeight)
        {
            double statusHeight = StatusPanel.MeasureMinimizeAreaHeight(this.Width);
            dLeftPanelHeight = this.Height + statusHeight - (!TallaTorDockingManager.Settings.FullView ? CaptionPanel.Height : 0) - StatusPanel.Height - (!TallaTorDockingManager.Settings.FullView ? ((BottomPanel.Parent == null) ? 0.0 : BottomPanel.Height) : 0);
            dLeftPanelWidth = LeftPanel.MeasureSize(dLeftPanelHeight);
        }

        /// <summary>
        /// The bottom panel spans the frame width; its height is what it measures for that width.
        /// </summary>
        internal void CaculateBottomPanelSize(ref double dBottomPanelWidth, ref double dBottomPanelHeight)
        {
            dBottomPanelHeight = this.BottomPanel.MeasureSize(this.Width);
            dBottomPanelWidth = this.Width;
        }

        /// <summary>
        /// The caption panel spans the frame width, with its height taken from its own measurement.
        /// </summary>
        internal void CaculateCaptionPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            dCaptionWidth = this.Width;
            dCaptionHeight = CaptionPanel.MeasureSize(this.Width);
        }

        /// <summary>
        /// Outside full view the extended sizes come back NaN so callers skip them. The caption and
        /// bottom strips take their width from the strip and a fixed height from FlexParameters.
        /// </summary>
        internal void CaculateExtendedCaptionPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }


            dCaptionWidth = m_CaptionExtendedPanel.CaculateWidth();
            dCaptionHeight = SystemManager.FlexParameters.ExtendedPanelSize.Height;

        }

        internal void CaculateExtendedBottomPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }

            dCaptionWidth = m_BottomExtendedPanel.CaculateWidth();
            dCaptionHeight = SystemManager.FlexParameters.ExtendedPanelSize.Height;
        }

        /// <summary>
        /// The left and right strips are vertical, so the ExtendedPanelSize height becomes their
        /// width and their height comes from the strip.
        /// </summary>
        internal void CaculateExtendedLeftPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }


            dCaptionHeight = m_LeftExtendedPanel.CaculateHeight();
            dCaptionWidth = SystemManager.FlexParameters.ExtendedPanelSize.Height;
        }

        internal void CaculateExtendedRightPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }

            dCaptionHeight = m_RightExtendedPanel.CaculateHeight();
            dCaptionWidth = SystemManager.FlexParameters.ExtendedPanelSize.Height;
        }

        /// <summary>
        /// Floating caption and bottom panels span the frame width with their own height; both
        /// values are NaN outside full view.
        /// </summary>
        internal void CaculateFloatingCaptionPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }
            dCaptionWidth = this.Width;
            dCaptionHeight = m_FloatingCaptionPanel.CaculateHeight();
        }

        internal void CaculateFloatingBottomPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }
            dCaptionWidth = this.Width;
            dCaptionHeight = m_FloatingBottomPanel.CaculateHeight();
        }

        internal void CaculateFloatingLeftPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }
            // Floating left and right panels run the frame height less the status bar height, with
            // a missing bar or NaN height counting as 0; the width comes from the panel.
            dCaptionWidth = m_FloatingLeftPanel.CaculateWidth();
            dCaptionHeight = this.Height - (((StatusPanel.StatusBar == null) || double.IsNaN(StatusPanel.StatusBar.Height)) ? 0.0 : StatusPanel.StatusBar.Height);
        }

        internal void CaculateFloatingRightPanelSize(ref double dCaptionWidth, ref double dCaptionHeight)
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                dCaptionHeight = double.NaN;
                dCaptionWidth = double.NaN;
                return;
            }
            dCaptionWidth = m_FloatingRightPanel.CaculateWidth();
            dCaptionHeight = this.Height - (((StatusPanel.StatusBar == null) || double.IsNaN(StatusPanel.StatusBar.Height)) ? 0.0 : StatusPanel.StatusBar.Height);
        }


        /// <summary>
        /// With a hit virtual strip, the strip computes the bounds. Otherwise, in full view with
        /// that side's floating panel detached, the toolbar's original animation bounds are used.
        /// Top-docked bars and the remaining cases ask the fixed side panel with index -1, and
        /// unknown dock values give Rect.Empty.
        /// </summary>
        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, VirtualToolStrip hitVirtualToolStrip, int nHitToolBarIndex, bool bClipInvisibleArea)
        {
            if (hitVirtualToolStrip != null)
            {
                return hitVirtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, nHitToolBarIndex, bClipInvisibleArea);
            }

            switch (toolbar.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingLeftPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, toolbar.FlexDock, toolbar.FlexDock);
                            return barBounds;
                        }

                        return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingRightPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, toolbar.FlexDock, toolbar.FlexDock);
                            return barBounds;
                        }
                        return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingBottomPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, toolbar.FlexDock, toolbar.FlexDock);
                            return barBounds;
                        }
                        return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, toolbar.FlexDock, -1);
                    }

                default:
                    {
                        return Rect.Empty;
                    }
            }
        }

        /// <summary>
        /// Same choice of source as the overload above, keyed on the nDock argument instead of the
        /// toolbar's own dock side, with band and band index passed through.
        /// </summary>
        internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nBand, int nBandIndex, bool bClipInvisibleArea)
        {
            Size size = toolbar.MeasureSize(true, nDock);
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingLeftPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, nDock, nDock);
                            return barBounds;
                        }

                        return m_LeftPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingRightPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, nDock, nDock);
                            return barBounds;
                        }
                        return m_RightPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return m_CaptionPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        if (TallaTorDockingManager.Settings.FullView && m_FloatingBottomPanel.Parent == null)
                        {
                            Rect barBounds = FlexToolBar.GetOriginalAnimationBounds(toolbar, nDock, nDock);
                            return barBounds;
                        }
                        return m_BottomPanel.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nBand, nBandIndex, bClipInvisibleArea);
                    }

                default:
                    {
                        return Rect.Empty;
                    }
            }
        }

        /// <summary>
        /// The menu lives on the caption panel. After setting, ParentID -1 is written to the menu
        /// read back from the caption panel, so nothing is tagged when that holds no menu.
        /// </summary>
        public FlexMenu MainMenu
        {
            get
            {
                if (CaptionPanel is null)
                {
                    return null;
                }

                return CaptionPanel.MainMenu;
            }
            set
            {
                if (CaptionPanel is null)
                {
                    return;
                }

                CaptionPanel.MainMenu = value;
                if (CaptionPanel.MainMenu != null)
                {
                    CaptionPanel.MainMenu.ParentID = -1;
                }
            }
        }
        /// <summary>
        /// Same pattern for the ribbon menu.
        /// </summary>
        public FlexRibbonMenu MainRibbonMenu
        {
            get
            {
                if (CaptionPanel is null)
                {
                    return null;
                }
                return CaptionPanel.MainRibbonMenu;
            }
            set
            {
                if (CaptionPanel is null)
                {
                    return;
                }

                CaptionPanel.MainRibbonMenu = value;
                if (CaptionPanel.MainRibbonMenu != null)
                {
                    CaptionPanel.MainRibbonMenu.ParentID = -1;
                }
            }
        }

        /// <summary>
        /// Ribbon panels live on the caption panel.
        /// </summary>
        internal void AddRibbonPanel(FlexRibbonPanel panel)
        {
            CaptionPanel.AddRibbonPanel(panel);
        }

        internal void RemoveRibbonPanel(FlexRibbonPanel panel)
        {
            CaptionPanel.RemoveRibbonPanel(panel);
        }

        /// <summary>
        /// Slides a full-view floating panel in or out on one side; ignored during a screen switch.
        /// Expanding attaches the panel if needed and, when its size is positive, first places it
        /// just outside its edge so StartAnimation moves it inward; for example a 90-high caption
        /// panel starts at (0, -90).
        /// </summary>
        internal void Expand(FLEX_DOCKING_ALIGN nDockStyle, bool bExpanded)
        {
            if (TallaTorDockingManager.DuringSwitchScreen)
            {
                return;
            }
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        // Expanding is stored before the attach check, so a collapse request for a
                        // detached panel still records false before returning.
                        m_FloatingCaptionPanel.Expanding = bExpanded;
                        if (bExpanded)
                        {

                            if (m_FloatingCaptionPanel.Parent == null)
                            {
                                Children.Add(m_FloatingCaptionPanel);
                            }

                            double captionWidth = double.NaN;
                            double captionHeight = double.NaN;

                            CaculateFloatingCaptionPanelSize(ref captionWidth, ref captionHeight);
                            if (captionWidth > 0.0 && captionHeight > 0.0)
                            {
                                m_FloatingCaptionPanel.SetBoundsAtMDIFrameCoord(new Rect(0, -captionHeight, captionWidth, captionHeight));
                            }

                            m_FloatingCaptionPanel.StartAnimation();
                        }
                        else
                        {
                            if (m_FloatingCaptionPanel.Parent is null)
                            {
                                return;
                            }

                            m_FloatingCaptionPanel.StartAnimation();
                        }

                        break;
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        m_FloatingBottomPanel.Expanding = bExpanded;
                        if (bExpanded)
                        {

                            if (m_FloatingBottomPanel.Parent == null)
                            {
                                Children.Add(m_FloatingBottomPanel);
                            }

                            // The bottom panel starts at the frame height less the status bar
                            // height, counting the bar only when it is attached and its height is
                            // a number.
                            double dStatusBarHeight = StatusPanel.StatusBar == null || StatusPanel.StatusBar.Parent == null || double.IsNaN(StatusPanel.StatusBar.Height) ? 0 : StatusPanel.StatusBar.Height;
                            double BottomWidth = double.NaN;
                            double BottomHeight = double.NaN;

                            CaculateFloatingBottomPanelSize(ref BottomWidth, ref BottomHeight);
                            if (BottomWidth > 0.0 && BottomHeight > 0.0)
                            {
                                m_FloatingBottomPanel.SetBoundsAtMDIFrameCoord(new Rect(0, this.Height - dStatusBarHeight, BottomWidth, BottomHeight));
                            }

                            m_FloatingBottomPanel.StartAnimation();
                        }
                        else
                        {
                            if (m_FloatingBottomPanel.Parent is null)
                            {
                                return;
                            }

                            m_FloatingBottomPanel.StartAnimation();
                        }

                        break;
                    }

                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        m_FloatingLeftPanel.Expanding = bExpanded;
                        if (bExpanded)
                        {

                            if (m_FloatingLeftPanel.Parent == null)
                            {
                                Children.Add(m_FloatingLeftPanel);
                            }



                            double leftWidth = double.NaN;
                            double leftHeight = double.NaN;

                            CaculateFloatingLeftPanelSize(ref leftWidth, ref leftHeight);
                            if (leftWidth > 0.0 && leftHeight > 0.0)
                            {
                                // Left starts at x = -width and right at x = frame width, both at
                                // y 0.
                                m_FloatingLeftPanel.SetBoundsAtMDIFrameCoord(new Rect(-leftWidth, 0, leftWidth, leftHeight));
                            }

                            m_FloatingLeftPanel.StartAnimation();
                        }
                        else
                        {
                            if (m_FloatingLeftPanel.Parent is null)
                            {
                                return;
                            }

                            m_FloatingLeftPanel.StartAnimation();
                        }

                        break;
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        m_FloatingRightPanel.Expanding = bExpanded;
                        if (bExpanded)
                        {

                            if (m_FloatingRightPanel.Parent == null)
                            {
                                Children.Add(m_FloatingRightPanel);
                            }



                            double rightWidth = double.NaN;
                            double rightHeight = double.NaN;

                            CaculateFloatingRightPanelSize(ref rightWidth, ref rightHeight);
                            if (rightWidth > 0.0 && rightHeight > 0.0)
                            {
                                m_FloatingRightPanel.SetBoundsAtMDIFrameCoord(new Rect(this.Width, 0, rightWidth, rightHeight));
                            }

                            m_FloatingRightPanel.StartAnimation();
                        }
                        else
                        {
                            if (m_FloatingRightPanel.Parent is null)
                            {
                                return;
                            }

                            m_FloatingRightPanel.StartAnimation();
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Switches each child between full and normal view. The bottom, left and right panels are
        /// detached first. In normal view each is re-attached only when its computed size is
        /// positive; in full view it is force-updated while detached.
        /// </summary>
        internal void UpdateFullView(bool bFullView)
        {
            if (MainSurfaceSlider != null)
            {
                MainSurfaceSlider.UpDataParent(bFullView);
            }

            if (m_MDIClientArea != null)
            {
                m_MDIClientArea.UpDataParent(bFullView);
            }

            if (m_StatusPanel != null)
            {
                m_StatusPanel.UpDataParent(bFullView);
            }

            if (m_FloatingCaptionPanel != null)
            {
                m_FloatingCaptionPanel.UpdateFullView(bFullView);
            }

            if (m_FloatingBottomPanel != null)
            {
                m_FloatingBottomPanel.UpdateFullView(bFullView);
            }

            if (m_FloatingLeftPanel != null)
            {
                m_FloatingLeftPanel.UpdateFullView(bFullView);
            }

            if (m_FloatingRightPanel != null)
            {
                m_FloatingRightPanel.UpdateFullView(bFullView);
            }



            // The caption panel switches before the side panels, whose size calculations read
            // CaptionPanel.Height.
            if (m_CaptionPanel != null)
            {
                m_CaptionPanel.UpdateFullView(bFullView);
            }

            if (m_BottomPanel != null)
            {
                TallaTorUtil.DisConnectFromParent(m_BottomPanel);
                if (!bFullView)
                {
                    double bottomPanelWidth = double.NaN;
                    double bottomPanelHeight = double.NaN;
                    // Uses the manager's MDI frame rather than this instance for sizing and
                    // re-attaching.
                    TallaTorDockingManager.MDIParent.MDIFrame.CaculateBottomPanelSize(ref bottomPanelWidth, ref bottomPanelHeight);
                    if (bottomPanelWidth > 0 && bottomPanelHeight > 0)
                    {
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(m_BottomPanel);
                    }
                }
                else
                {
                    m_BottomPanel.ForceUpdate = true;
                    m_BottomPanel.Update();
                }
            }

            if (m_LeftPanel != null)
            {
                TallaTorUtil.DisConnectFromParent(m_LeftPanel);
                if (!bFullView)
                {
                    double leftPanelWidth = double.NaN;
                    double leftPanelHeight = double.NaN;
                    TallaTorDockingManager.MDIParent.MDIFrame.CaculateLeftPanelSize(ref leftPanelWidth, ref leftPanelHeight);
                    if (leftPanelWidth > 0 && leftPanelHeight > 0)
                    {
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(m_LeftPanel);
                    }
                }
                else
                {
                    m_LeftPanel.ForceUpdate = true;
                    m_LeftPanel.Update();
                }
            }

            if (m_RightPanel != null)
            {
                TallaTorUtil.DisConnectFromParent(m_RightPanel);
                if (!bFullView)
                {
                    double leftPanelWidth = double.NaN;
                    double leftPanelHeight = double.NaN;
                    TallaTorDockingManager.MDIParent.MDIFrame.CaculateRightPanelSize(ref leftPanelWidth, ref leftPanelHeight);
                    if (leftPanelWidth > 0 && leftPanelHeight > 0)
                    {
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(m_RightPanel);
                    }
                }
                else
                {
                    m_RightPanel.ForceUpdate = true;
                    m_RightPanel.Update();
                }
            }


            if (m_CaptionExtendedPanel != null)
            {
                m_CaptionExtendedPanel.UpdateFullView(bFullView);
            }

            if (m_BottomExtendedPanel != null)
            {
                m_BottomExtendedPanel.UpdateFullView(bFullView);
            }

            if (m_LeftExtendedPanel != null)
            {
                m_LeftExtendedPanel.UpdateFullView(bFullView);
            }

            if (m_RightExtendedPanel != null)
            {
                m_RightExtendedPanel.UpdateFullView(bFullView);
            }
        }



        /// <summary>
        /// Setting true means the mouse is over the top edge: the extended caption strip is
        /// attached if needed, placed, and its expand state animated. Ignored outside full view and
        /// while the surface slider is shown.
        /// </summary>
        protected bool HitCaptionExtendedArea
        {
            get { return m_bHitCaptionExtendedArea; }
            set
            {
                if (TallaTorDockingManager.Settings.FullView == false)
                {
                    return;
                }

                if (TallaTorDockingManager.ShowSurfaceSlider)
                {
                    return;
                }
                // bExpanding marks a re-show. It needs value true, a strip that is collapsed or
                // expanded but detached, something docked or auto-hidden at the top or virtual
                // strips in the caption, and a floating caption panel of positive height. It
                // forces the update even when the flag already equals value.
                bool bExpanding = false;
                if (m_CaptionExtendedPanel.Expanded == false || (m_CaptionExtendedPanel.Expanded && m_CaptionExtendedPanel.Parent == null))
                {
                    if (value)
                    {
                        if (TallaTorDockingManager.GetNormalDockedPanels(FLEX_DOCKING_ALIGN.TOP).Count > 0 || TallaTorDockingManager.GetAutoHidenPanels(FLEX_DOCKING_ALIGN.TOP).Count > 0 || m_CaptionPanel.VirtualToolStripsCount > 0)
                        {
                            double floatCaptionPanelWidth = double.NaN;
                            double floatCaptionPanelHeight = double.NaN;
                            CaculateFloatingCaptionPanelSize(ref floatCaptionPanelWidth, ref floatCaptionPanelHeight);
                            if (floatCaptionPanelHeight > 0 && !double.IsNaN(floatCaptionPanelHeight))
                            {
                                bExpanding = true;
                            }
                        }
                    }
                }


                if (m_bHitCaptionExtendedArea == value && !bExpanding)
                {
                    return;
                }

                m_bHitCaptionExtendedArea = value;





                // The strip is attached whenever the flag turns true, whether or not bExpanding
                // held.
                if (m_bHitCaptionExtendedArea && m_CaptionExtendedPanel.Parent == null)
                {
                    Children.Add(m_CaptionExtendedPanel);
                }

                if ((m_CaptionExtendedPanel.Parent != null))
                {
                    UpdateCaptionExtendedPanelLocation();
                    m_CaptionExtendedPanel.Expanded = value;
                    m_CaptionExtendedPanel.CreateAnimationTimer();
                }
            }
        }

        /// <summary>
        /// Unlike the other edges there is no full-view or slider check, and any true value on a
        /// collapsed or detached strip counts as expanding. The floating bottom panel is resized
        /// with bUpdateParentShip true, which may collapse its expander when it is empty.
        /// </summary>
        protected bool HitBottomExtendedArea
        {
            get { return m_bHitBottomExtendedArea; }
            set
            {
                bool bExpanding = false;
                if (m_BottomExtendedPanel.Expanded == false || (m_BottomExtendedPanel.Expanded && m_BottomExtendedPanel.Parent == null))
                {
                    if (value)
                    {
                        bExpanding = true;
                    }
                }

                if (m_bHitBottomExtendedArea == value && !bExpanding)
                {
                    return;
                }

                m_bHitBottomExtendedArea = value;

                if (bExpanding && m_BottomExtendedPanel.Parent == null)
                {
                    Children.Add(m_BottomExtendedPanel);
                }

                UpdateFloatingBottomPanel(true);

                if ((m_BottomExtendedPanel.Parent != null))
                {
                    UpdateBottomExtendedPanelLocation();
                    m_BottomExtendedPanel.Expanded = value;
                    m_BottomExtendedPanel.CreateAnimationTimer();
                }
            }
        }

        /// <summary>
        /// Same pattern as the caption edge, testing the floating left width. The strip is attached
        /// only when expanding, and UpdateFloatingLeftPanel(true) may detach it again or detach an
        /// empty floating panel. The strip is brought to the front after its animation starts.
        /// </summary>
        protected bool HitLeftExtendedArea
        {
            get { return m_bHitLeftExtendedArea; }
            set
            {
                if (TallaTorDockingManager.Settings.FullView == false)
                {
                    return;
                }
                if (TallaTorDockingManager.ShowSurfaceSlider)
                {
                    return;
                }

                bool bExpanding = false;
                if (m_LeftExtendedPanel.Expanded == false || (m_LeftExtendedPanel.Expanded && m_LeftExtendedPanel.Parent == null))
                {
                    if (value)
                    {
                        if (TallaTorDockingManager.GetNormalDockedPanels(FLEX_DOCKING_ALIGN.LEFT).Count > 0 || TallaTorDockingManager.GetAutoHidenPanels(FLEX_DOCKING_ALIGN.LEFT).Count > 0 || LeftPanel.VirtualToolStripsCount > 0)
                        {
                            double floatLeftPanelWidth = double.NaN;
                            double floatLeftPanelHeight = double.NaN;
                            CaculateFloatingLeftPanelSize(ref floatLeftPanelWidth, ref floatLeftPanelHeight);
                            if (floatLeftPanelWidth > 0 && !double.IsNaN(floatLeftPanelWidth))
                            {
                                bExpanding = true;
                            }
                        }
                    }
                }

                if (m_bHitLeftExtendedArea == value && !bExpanding)
                {
                    return;
                }

                m_bHitLeftExtendedArea = value;

                if (bExpanding && m_LeftExtendedPanel.Parent == null)
                {
                    Children.Add(m_LeftExtendedPanel);
                }
                UpdateFloatingLeftPanel(true);
                if ((m_LeftExtendedPanel.Parent != null))
                {
                    UpdateLeftExtendedPanelLocation();
                    m_LeftExtendedPanel.Expanded = value;
                    m_LeftExtendedPanel.CreateAnimationTimer();
                    TallaTorUtil.BringToFront(m_LeftExtendedPanel);
                }
            }
        }

        /// <summary>
        /// Same as the left edge for the right side, without the bring-to-front step.
        /// </summary>
        protected bool HitRightExtendedArea
        {
            get { return m_bHitRightExtendedArea; }
            set
            {
                if (TallaTorDockingManager.Settings.FullView == false)
                {
                    return;
                }

                if (TallaTorDockingManager.ShowSurfaceSlider)
                {
                    return;
                }

                bool bExpanding = false;
                if (m_RightExtendedPanel.Expanded == false || (m_RightExtendedPanel.Expanded && m_RightExtendedPanel.Parent == null))
                {
                    if (value)
                    {
                        if (TallaTorDockingManager.GetNormalDockedPanels(FLEX_DOCKING_ALIGN.RIGHT).Count > 0 || TallaTorDockingManager.GetAutoHidenPanels(FLEX_DOCKING_ALIGN.RIGHT).Count > 0 || RightPanel.VirtualToolStripsCount > 0)
                        {
                            double floatRightPanelWidth = double.NaN;
                            double floatRightPanelHeight = double.NaN;
                            CaculateFloatingRightPanelSize(ref floatRightPanelWidth, ref floatRightPanelHeight);
                            if (floatRightPanelWidth > 0 && !double.IsNaN(floatRightPanelWidth))
                            {
                                bExpanding = true;
                            }
                        }
                    }
                }


                if (m_bHitRightExtendedArea == value && !bExpanding)
                {
                    return;
                }

                m_bHitRightExtendedArea = value;

                if (bExpanding && m_RightExtendedPanel.Parent == null)
                {
                    Children.Add(m_RightExtendedPanel);
                }

                UpdateFloatingRightPanel(true);

                if ((m_RightExtendedPanel.Parent != null))
                {
                    UpdateRightExtendedPanelLocation();
                    m_RightExtendedPanel.Expanded = value;
                    m_RightExtendedPanel.CreateAnimationTimer();
                }
            }
        }

        /// <summary>
        /// The top detection band is inset from both ends by the detect height, so the corners
        /// belong to the side bands. It grows to the strip height once the strip has started
        /// animating, so the open strip keeps the hover. Example: width 1000 and detect height 8
        /// give x from 8 to 992.
        /// </summary>
        private bool HitTestCaptionExtendedArea()
        {
            double extendedHeight = m_CaptionExtendedPanel.AnimationStep > 0 ? SystemManager.FlexParameters.ExtendedPanelSize.Height : SystemManager.FlexParameters.ExtendedPanelDetectHeight;
            Rect drawingRect = new Rect(SystemManager.FlexParameters.ExtendedPanelDetectHeight, 0, this.Width - SystemManager.FlexParameters.ExtendedPanelDetectHeight * 2, extendedHeight);
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            return drawingRect.Contains(mousePoint);
        }

        /// <summary>
        /// Left band from x 0, inset from top and bottom by the detect height.
        /// </summary>
        private bool HitTestLeftExtendedArea()
        {
            double extendedHeight = m_LeftExtendedPanel.AnimationStep > 0 ? SystemManager.FlexParameters.ExtendedPanelSize.Height : SystemManager.FlexParameters.ExtendedPanelDetectHeight;
            Rect drawingRect = new Rect(0, SystemManager.FlexParameters.ExtendedPanelDetectHeight, extendedHeight, this.Height - 2 * SystemManager.FlexParameters.ExtendedPanelDetectHeight);
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            return drawingRect.Contains(mousePoint);
        }

        /// <summary>
        /// Right band against the right edge, with the same insets as the left.
        /// </summary>
        private bool HitTestRightExtendedArea()
        {
            double extendedHeight = m_RightExtendedPanel.AnimationStep > 0 ? SystemManager.FlexParameters.ExtendedPanelSize.Height : SystemManager.FlexParameters.ExtendedPanelDetectHeight;
            Rect drawingRect = new Rect(this.Width - extendedHeight, SystemManager.FlexParameters.ExtendedPanelDetectHeight, extendedHeight, this.Height - 2 * SystemManager.FlexParameters.ExtendedPanelDetectHeight);
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            return drawingRect.Contains(mousePoint);
        }

        /// <summary>
        /// The bottom band uses the system menu bar height as its idle thickness instead of the
        /// detect height.
        /// </summary>
        private bool HitTestBottomExtendedArea()
        {
            double extendedHeight = m_BottomExtendedPanel.AnimationStep > 0 ? SystemManager.FlexParameters.ExtendedPanelSize.Height : SystemParameters.MenuBarHeight;
            Rect drawingRect = new Rect(SystemManager.FlexParameters.ExtendedPanelDetectHeight, this.Height - extendedHeight, this.Width - 2 * SystemManager.FlexParameters.ExtendedPanelDetectHeight, extendedHeight);
            Point mousePoint = TallaTorUtil.GetMousePosAtMDIFrame();
            return drawingRect.Contains(mousePoint);
        }


        /// <summary>
        /// Resizes the bottom strip first, then the floating bottom panel when attached. When no
        /// valid size comes back and the attached floating panel is empty, bUpdateParentShip
        /// collapses the bottom expander; the panel itself stays attached.
        /// </summary>
        private void UpdateFloatingBottomPanel(bool bUpdateParentShip)
        {
            UpdateBottomExtendedPanelSize();

            double floatBottomPanelWidth = double.NaN;
            double floatBottomPanelHeight = double.NaN;
            CaculateFloatingBottomPanelSize(ref floatBottomPanelWidth, ref floatBottomPanelHeight);
            if (floatBottomPanelWidth > 0.0 && floatBottomPanelHeight > 0.0)
            {
                if (m_FloatingBottomPanel.Parent != null)
                {
                    m_FloatingBottomPanel.InvalidateMeasure();
                    m_FloatingBottomPanel.Width = floatBottomPanelWidth;
                    m_FloatingBottomPanel.Height = floatBottomPanelHeight;
                    m_FloatingBottomPanel.Margin = new Thickness(0);
                }
            }
            else
            {
                if (m_FloatingBottomPanel.Parent != null && m_FloatingBottomPanel.Children.Count == 0)
                {
                    if (bUpdateParentShip)
                    {
                        this.BottomExtendedPanel.Expander.Expanded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sizes the extended caption strip and, when attached, the floating caption panel. The
        /// floating check uses &gt;= 0, so a zero height is applied; NaN fails every comparison, so
        /// outside full view nothing is written.
        /// </summary>
        private void UpdateFloatingCaptionPanel()
        {
            double floatExtendedPanelWidth = double.NaN;
            double floatExtendedPanelHeight = double.NaN;
            CaculateExtendedCaptionPanelSize(ref floatExtendedPanelWidth, ref floatExtendedPanelHeight);
            if (floatExtendedPanelWidth > 0.0 && floatExtendedPanelHeight > 0.0)
            {
                m_CaptionExtendedPanel.InvalidateMeasure();
                m_CaptionExtendedPanel.Width = floatExtendedPanelWidth;
                m_CaptionExtendedPanel.Height = floatExtendedPanelHeight;
                m_CaptionExtendedPanel.Margin = new Thickness(0);
            }

            double floatCaptionPanelWidth = double.NaN;
            double floatCaptionPanelHeight = double.NaN;
            CaculateFloatingCaptionPanelSize(ref floatCaptionPanelWidth, ref floatCaptionPanelHeight);
            if (floatCaptionPanelWidth >= 0.0 && floatCaptionPanelHeight >= 0.0)
            {
                if (m_FloatingCaptionPanel.Parent != null)
                {
                    m_FloatingCaptionPanel.InvalidateMeasure();
                    m_FloatingCaptionPanel.Width = floatCaptionPanelWidth;
                    m_FloatingCaptionPanel.Height = floatCaptionPanelHeight;
                    m_FloatingCaptionPanel.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Sizes the floating left panel and its strip together. Without a valid size, and only
        /// when bUpdateParentShip is true, an empty floating panel is detached with its expander
        /// collapsed, and the strip is detached too.
        /// </summary>
        private void UpdateFloatingLeftPanel(bool bUpdateParentShip)
        {
            double floatLeftPanelWidth = double.NaN;
            double floatLeftPanelHeight = double.NaN;
            CaculateFloatingLeftPanelSize(ref floatLeftPanelWidth, ref floatLeftPanelHeight);
            if (floatLeftPanelWidth > 0.0 && floatLeftPanelHeight > 0.0)
            {
                if (m_FloatingLeftPanel.Parent != null)
                {
                    m_FloatingLeftPanel.InvalidateMeasure();
                    m_FloatingLeftPanel.Width = floatLeftPanelWidth;
                    m_FloatingLeftPanel.Height = floatLeftPanelHeight;
                    m_FloatingLeftPanel.Margin = new Thickness(0);
                }
            }
            else
            {
                if (m_FloatingLeftPanel.Parent != null && m_FloatingLeftPanel.Children.Count == 0)
                {
                    if (bUpdateParentShip)
                    {
                        Children.Remove(m_FloatingLeftPanel);
                        this.LeftExtendedPanel.Expander.Expanded = false;
                    }
                }
            }

            double exWidth = double.NaN;
            double exHeight = double.NaN;
            if (floatLeftPanelWidth > 0 && floatLeftPanelHeight > 0 && !double.IsNaN(floatLeftPanelWidth) && !double.IsNaN(floatLeftPanelHeight))
            {
                CaculateExtendedLeftPanelSize(ref exWidth, ref exHeight);
                m_LeftExtendedPanel.InvalidateMeasure();
                m_LeftExtendedPanel.Width = exWidth;
                m_LeftExtendedPanel.Height = exHeight;
                m_LeftExtendedPanel.Margin = new Thickness(0);
            }
            else
            {
                if (bUpdateParentShip && Children.Contains(m_LeftExtendedPanel))
                {
                    Children.Remove(m_LeftExtendedPanel);
                }
            }
        }

        /// <summary>
        /// Right-side counterpart of UpdateFloatingLeftPanel.
        /// </summary>
        private void UpdateFloatingRightPanel(bool bUpdateParentShip)
        {
            double floatRightPanelWidth = double.NaN;
            double floatRightPanelHeight = double.NaN;
            CaculateFloatingRightPanelSize(ref floatRightPanelWidth, ref floatRightPanelHeight);
            if (floatRightPanelWidth > 0.0 && floatRightPanelHeight > 0.0)
            {
                if (m_FloatingRightPanel.Parent != null)
                {
                    m_FloatingRightPanel.InvalidateMeasure();
                    m_FloatingRightPanel.Width = floatRightPanelWidth;
                    m_FloatingRightPanel.Height = floatRightPanelHeight;
                    m_FloatingRightPanel.Margin = new Thickness(0);
                }
            }
            else
            {
                if (m_FloatingRightPanel.Parent != null && m_FloatingRightPanel.Children.Count == 0)
                {
                    if (bUpdateParentShip)
                    {
                        Children.Remove(m_FloatingRightPanel);
                        this.RightExtendedPanel.Expander.Expanded = false;
                    }
                }
            }

            double exWidth = double.NaN;
            double exHeight = double.NaN;
            if (floatRightPanelWidth > 0 && floatRightPanelHeight > 0 && !double.IsNaN(floatRightPanelWidth) && !double.IsNaN(floatRightPanelHeight))
            {
                CaculateExtendedRightPanelSize(ref exWidth, ref exHeight);
                m_RightExtendedPanel.InvalidateMeasure();
                m_RightExtendedPanel.Width = exWidth;
                m_RightExtendedPanel.Height = exHeight;
                m_RightExtendedPanel.Margin = new Thickness(0);
            }
            else
            {
                if (bUpdateParentShip && Children.Contains(m_RightExtendedPanel))
                {
                    Children.Remove(m_RightExtendedPanel);
                }
            }
        }

        /// <summary>
        /// Writes the bottom strip's size only when either dimension differs from the current one.
        /// </summary>
        internal void UpdateBottomExtendedPanelSize()
        {
            double bottomPanelWidth = double.NaN;
            double bottomPanelHeight = double.NaN;
            CaculateExtendedBottomPanelSize(ref bottomPanelWidth, ref bottomPanelHeight);
            if (m_BottomExtendedPanel.Width != bottomPanelWidth || m_BottomExtendedPanel.Height != bottomPanelHeight)
            {
                m_BottomExtendedPanel.InvalidateMeasure();
                m_BottomExtendedPanel.Width = bottomPanelWidth;
                m_BottomExtendedPanel.Height = bottomPanelHeight;
                m_BottomExtendedPanel.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// First placement, when the stored location is invalid, centres the bottom strip
        /// horizontally just above the status bar. Later calls only clamp X so at least
        /// MinExtendedPanelVisibleWidth stays on screen. maxYPos holds that X limit; for example
        /// 1000 - 60 = 940.
        /// </summary>
        internal void UpdateBottomExtendedPanelLocation()
        {
            if (!(m_BottomExtendedPanel.Parent == this))
            {
                return;
            }

            double yPos = this.Height - m_BottomExtendedPanel.Height;
            if (StatusPanel.StatusBar != null && StatusPanel.StatusBar.Parent != null && !double.IsNaN(StatusPanel.StatusBar.Height))
            {
                yPos -= StatusPanel.StatusBar.Height;
            }

            if (MyUtil.IsPointInvalid(m_BottomExtendedPanel.LocationAtMDIFrame))
            {
                double xPos = (this.Width - m_BottomExtendedPanel.Width) / 2;
                m_BottomExtendedPanel.LocationAtMDIFrame = new Point(xPos, yPos);
                return;
            }

            double maxYPos = this.Width - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth;
            Point extPoint = m_BottomExtendedPanel.LocationAtMDIFrame;
            if (extPoint.X > maxYPos)
            {
                m_BottomExtendedPanel.LocationAtMDIFrame = new Point(maxYPos, m_BottomExtendedPanel.LocationAtMDIFrame.Y);
            }
        }

        /// <summary>
        /// First placement centres the left strip vertically at x 0; later calls only clamp Y
        /// against the frame height.
        /// </summary>
        private void UpdateLeftExtendedPanelLocation()
        {
            if (!(m_LeftExtendedPanel.Parent == this))
            {
                return;
            }

            if (MyUtil.IsPointInvalid(m_LeftExtendedPanel.LocationAtMDIFrame))
            {
                double yPos = (this.Height - m_LeftExtendedPanel.Height) / 2;
                m_LeftExtendedPanel.LocationAtMDIFrame = new Point(0, yPos);
                return;
            }

            double maxYPos = this.Height - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth;
            Point extPoint = m_LeftExtendedPanel.LocationAtMDIFrame;
            if (extPoint.Y > maxYPos)
            {
                m_LeftExtendedPanel.LocationAtMDIFrame = new Point(m_LeftExtendedPanel.LocationAtMDIFrame.X, maxYPos);
            }
        }

        /// <summary>
        /// First placement centres the right strip vertically against the right edge. Later calls
        /// clamp Y and snap X back to the edge when it is off by 0.1 or more, calling Update only
        /// when something changed, as after a resize.
        /// </summary>
        private void UpdateRightExtendedPanelLocation()
        {
            if (!(m_RightExtendedPanel.Parent == this))
            {
                return;
            }

            if (MyUtil.IsPointInvalid(m_RightExtendedPanel.LocationAtMDIFrame))
            {
                double yPos = (this.Height - m_RightExtendedPanel.Height) / 2;
                m_RightExtendedPanel.LocationAtMDIFrame = new Point(this.Width - m_RightExtendedPanel.Width, yPos);
                return;
            }

            bool bForceUpdate = false;


            double maxYPos = this.Height - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth;
            double posX = this.Width - m_RightExtendedPanel.Width;
            Point extPoint = m_RightExtendedPanel.LocationAtMDIFrame;
            if (extPoint.Y > maxYPos)
            {
                bForceUpdate = true;
                extPoint.Y = maxYPos;
            }
            if (Math.Abs(extPoint.X - posX) >= 0.1)
            {
                bForceUpdate = true;
                extPoint.X = posX;
            }

            if (bForceUpdate)
            {
                m_RightExtendedPanel.LocationAtMDIFrame = extPoint;
                m_RightExtendedPanel.Update();
            }
        }

        /// <summary>
        /// First placement centres the caption strip along the top; later calls clamp X so part of
        /// it stays visible.
        /// </summary>
        private void UpdateCaptionExtendedPanelLocation()
        {

            if (!(m_CaptionExtendedPanel.Parent == this))
            {
                return;
            }

            if (MyUtil.IsPointInvalid(m_CaptionExtendedPanel.LocationAtMDIFrame))
            {
                double xPos = (this.Width - m_CaptionExtendedPanel.Width) / 2;
                m_CaptionExtendedPanel.LocationAtMDIFrame = new Point(xPos, 0);
                return;
            }

            double maxXPos = this.Width - SystemManager.FlexParameters.MinExtendedPanelVisibleWidth;
            Point extPoint = m_CaptionExtendedPanel.LocationAtMDIFrame;
            if (extPoint.X > maxXPos)
            {
                m_CaptionExtendedPanel.LocationAtMDIFrame = new Point(maxXPos, m_CaptionExtendedPanel.LocationAtMDIFrame.Y);
            }
        }

        /// <summary>
        /// Horizontal client-area offset; 0 outside full view.
        /// </summary>
        internal double MDIClientAreaPos
        {
            get
            {
                if (TallaTorDockingManager.Settings.FullView == false)
                {
                    return 0;
                }
                return TallaTorDockingManager.MDIClientAreaPos;
            }
        }

        /// <summary>
        /// 0 unless the manager shows the surface slider.
        /// </summary>
        internal double TaskBrowserPanelPos
        {
            get
            {
                if (TallaTorDockingManager.ShowSurfaceSlider == false)
                {
                    return 0;
                }
                return TallaTorDockingManager.TaskBrowserPanelPos;
            }
        }

        /// <summary>
        /// The scroll bar lives on the bottom strip and is updated only in full view.
        /// </summary>
        internal void UpdateExtendedScrollBar()
        {
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                return;
            }
            m_BottomExtendedPanel.UpdateScrollBar();
        }

        /// <summary>
        /// Scrolls the bottom strip to the given value, with no mode check.
        /// </summary>
        internal void ScrollExtendedScrollBar(double dNewValue)
        {
            m_BottomExtendedPanel.ScrollTo(dNewValue);
        }

        /// <summary>
        /// Next auto-hide bar slot on the given side; Rect.Empty for other dock values.
        /// </summary>
        internal Rect GetNextAutoHidenBarBoundsAtMDIFrame(FLEX_DOCKING_ALIGN nDock, AutoHidenBar bar)
        {
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return CaptionPanel.GetNextAutoHidenBarBoundsAtMDIFrame(bar);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        return BottomPanel.GetNextAutoHidenBarBoundsAtMDIFrame(bar);
                    }

                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        return LeftPanel.GetNextAutoHidenBarBoundsAtMDIFrame(bar);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        return RightPanel.GetNextAutoHidenBarBoundsAtMDIFrame(bar);
                    }

                default:
                    {
                        return Rect.Empty;
                    }
            }
        }

        /// <summary>
        /// Exposed as the ExtendedPanel base type.
        /// </summary>
        internal ExtendedPanel BottomExtendedPanel
        {
            get { return m_BottomExtendedPanel; }
        }

        internal ExtendedPanel CaptionExtendedPanel
        {
            get { return m_CaptionExtendedPanel; }
        }

        internal ExtendedPanel LeftExtendedPanel
        {
            get { return m_LeftExtendedPanel; }
        }

        internal ExtendedPanel RightExtendedPanel
        {
            get { return m_RightExtendedPanel; }
        }

        /// <summary>
        /// Minimized bars live in the status panel, so their next slot comes from there.
        /// </summary>
        internal Rect GetNextMinimizedBarBoundsAtMDIFrame(MinimizedDocumentBar minimizedBar)
        {
            if (StatusPanel is null)
            {
                return Rect.Empty;
            }

            return StatusPanel.GetNextMinimizedBarBoundsAtMDIFrame(minimizedBar);
        }

        /// <summary>
        /// Each fixed side panel refreshes its stored virtual strip ids; missing panels are
        /// skipped.
        /// </summary>
        protected void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_CaptionPanel != null)
            {
                m_CaptionPanel.UpdateHistoricalVirtualToolStripsID();
            }
            if (m_BottomPanel != null)
            {
                m_BottomPanel.UpdateHistoricalVirtualToolStripsID();
            }
            if (m_LeftPanel != null)
            {
                m_LeftPanel.UpdateHistoricalVirtualToolStripsID();
            }
            if (m_RightPanel != null)
            {
                m_RightPanel.UpdateHistoricalVirtualToolStripsID();
            }
        }

        /// <summary>
        /// Looks the id up in the saved top, bottom, left and right lists, in that order, and
        /// returns the first side that holds it; null when the settings are missing or no list has
        /// it.
        /// </summary>
        internal SidePanel GetSidePanelByHistoricalVirtualToolStripID(long nHistoricalVirtualToolStripID)
        {
            if (TallaTorDockingManager.Settings == null)
            {
                return null;
            }

            if (TallaTorDockingManager.Settings.HistVIDs_T.Contains(nHistoricalVirtualToolStripID))
            {
                return CaptionPanel;
            }
            else if (TallaTorDockingManager.Settings.HistVIDs_B.Contains(nHistoricalVirtualToolStripID))
            {
                return BottomPanel;
            }
            else if (TallaTorDockingManager.Settings.HistVIDs_L.Contains(nHistoricalVirtualToolStripID))
            {
                return LeftPanel;
            }
            else if (TallaTorDockingManager.Settings.HistVIDs_R.Contains(nHistoricalVirtualToolStripID))
            {
                return RightPanel;
            }

            return null;
        }

        /// <summary>
        /// Wrapper over the dependency property, so each change runs the change callback.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public SurfaceSlider MainSurfaceSlider
        {
            get
            {
                return (SurfaceSlider)GetValue(SurfaceSliderProperty);
            }
            set
            {
                SetValue(SurfaceSliderProperty, value);
            }
        }

        /// <summary>
        /// Brings both screens onto the frame, lays them out and starts the slide between them; it
        /// needs a slider. The client area, status panel and slider are all attached so the
        /// animation can move them together, and GetVisualChild hides whichever screen is inactive
        /// afterwards.
        /// </summary>
        internal void SwitchScreen()
        {
            if (MainSurfaceSlider is null)
            {
                return;
            }

            if (!Children.Contains(MDIClientsArea))
            {
                Children.Add(MDIClientsArea);
            }

            if (!Children.Contains(StatusPanel))
            {
                Children.Add(StatusPanel);
            }

            if (!Children.Contains(MainSurfaceSlider))
            {
                Children.Add(MainSurfaceSlider);
            }

            // Unless a switch is already running, Refresh runs here before
            // StartSwitchScreenAnimation raises the switch flag, so it re-arranges rather than
            // defers.
            Refresh();
            TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
            TallaTorDockingManager.LayoutAllDocuments();
            // The slider is sized to the frame so the animation can move it as a whole screen.
            if (MainSurfaceSlider != null && MainSurfaceSlider.Parent == (object)this)
            {
                MainSurfaceSlider.Width = this.Width;
                MainSurfaceSlider.Height = this.Height;
            }

            if (MainSurfaceSlider != null)
            {
                MainSurfaceSlider.Refresh();
            }

            m_BottomExtendedPanel.UpdateScreen();
            m_BottomExtendedPanel.UpdateScrollBar();

            StartSwitchScreenAnimation();
        }

        /// <summary>
        /// Raises DuringSwitchScreen, which turns MeasureOverride and ArrangeOverride into no-ops
        /// and makes Refresh defer. It then snapshots each framework-element child except the
        /// slider, bottom strip, client area, status panel and panels visible on the tasks screen.
        /// The starting step is 0 when heading to the slider and MaxAnimationSteps when heading
        /// back, and setting it positions everything at once.
        /// </summary>
        protected void StartSwitchScreenAnimation()
        {
            if (TallaTorDockingManager.DuringSwitchScreen)
            {
                return;
            }
            TallaTorDockingManager.DuringSwitchScreen = true;

            TallaTorDockingManager.ResetAllShaderPanels();

            m_lsAnimatedItems.Clear();

            int nCount = Children.Count;
            UIElement[] arElements = new UIElement[nCount];
            Children.CopyTo(arElements, 0);

            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = arElements[nIndex];
                if (element is FrameworkElement)
                {
                    FrameworkElement item = element as FrameworkElement;
                    if (item != MainSurfaceSlider && item != m_BottomExtendedPanel && item != m_MDIClientArea && item != m_StatusPanel)
                    {
                        if (item is FlexPanel)
                        {
                            FlexPanel flexPanel = item as FlexPanel;
                            if (flexPanel.VisibleOnTasksScreen)
                            {
                                continue;
                            }
                        }

                        SwitchScreenItemInfo info = new SwitchScreenItemInfo();
                        info.Bounds = TallaTorUtil.GetBounds(item);
                        info.ClipToBounds = item.ClipToBounds;
                        info.Clip = item.Clip;
                        m_lsAnimatedItems.Add(item, info);
                    }
                }
            }


            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                SwitchScreenAnimationStep = 0;
            }
            else
            {
                SwitchScreenAnimationStep = MaxAnimationSteps;
            }

            // Only one waiting thread runs at a time; a second request while one waits keeps the
            // first thread, which creates the timer once.
            if (m_ThreadStartAnimation != null)
            {
                return;
            }

            m_ThreadStartAnimation = new Thread(StartAnimationProc);
            m_ThreadStartAnimation.Start();
        }

        /// <summary>
        /// Restores each snapshotted child's clip and saved bounds; with the slider shown, children
        /// detached when the timer ended are attached again. It ends with a refresh and clears the
        /// split position.
        /// </summary>
        internal void EndSwitchScreenAnimation()
        {
            foreach (var keyValue in m_lsAnimatedItems)
            {
                FrameworkElement item = keyValue.Key;
                SwitchScreenItemInfo info = keyValue.Value;
                item.ClipToBounds = info.ClipToBounds;
                item.Clip = info.Clip;
                if (!info.Bounds.IsEmpty)
                {
                    item.Arrange(info.Bounds);
                }
            }

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                foreach (var keyValue in m_lsAnimatedItems)
                {
                    FrameworkElement item = keyValue.Key;
                    if (Children.Contains(item) == false)
                    {
                        Children.Add(item);
                    }
                }
            }

            Refresh();

            ScreenSplitPos = double.NaN;
        }


        /// <summary>
        /// Runs on the worker thread. It waits for content, clears the thread field, then posts
        /// timer creation to the frame's dispatcher at Input priority, so the timer is created from
        /// the UI thread.
        /// </summary>
        internal void StartAnimationProc()
        {
            WaitForAllEvents();
            m_ThreadStartAnimation = null;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)delegate () { DoStartAnimation(this); });
        }

        internal static void DoStartAnimation(SyronixMDIFrame mdiFrame)
        {
            mdiFrame.DoStartAnimation();
        }

        internal void DoStartAnimation()
        {
            CreateSwitchScreenAnimationTimer();
        }

        /// <summary>
        /// Blocks until each panel that is a direct child and each attached document, each with its
        /// first layout done, signals its content-loaded event; returns at once when none qualify.
        /// </summary>
        protected void WaitForAllEvents()
        {
            List<FlexPanel> panelsFirstLayouting = new List<FlexPanel>();
            int nCount = TallaTorDockingManager.GetPanelsCount();
            int nIndex = 0;

            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanel(nIndex);
                if (panel != null && panel.FirstLayoutDone && panel.Parent == (object)this)
                {
                    panelsFirstLayouting.Add(panel);
                }
            }

            List<FlexDocument> windowsFirstLayouting = new List<FlexDocument>();
            nCount = TallaTorDockingManager.GetDocumentsCount();
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                FlexDocument window = TallaTorDockingManager.GetDocument(nIndex);
                if (window != null && window.FirstLayoutDone && window.Parent != null)
                {
                    windowsFirstLayouting.Add(window);
                }
            }

            // With nothing to wait for, it returns at once.
            if (panelsFirstLayouting.Count == 0 && windowsFirstLayouting.Count == 0)
            {
                return;
            }

            ManualResetEvent[] arResetEvents = new ManualResetEvent[panelsFirstLayouting.Count + windowsFirstLayouting.Count];
            nIndex = 0;

            foreach (FlexPanel panel in panelsFirstLayouting)
            {
                arResetEvents[nIndex++] = panel.ContentLoadedEvent;
            }


            foreach (FlexDocument window in windowsFirstLayouting)
            {
                arResetEvents[nIndex++] = window.ContentLoadedEvent;
            }



            TallaTorUtil.WaitAll(arResetEvents);
        }

        /// <summary>
        /// One timer at a time; due time and period are both m_nMaxAnimationTimeInterval.
        /// </summary>
        internal void CreateSwitchScreenAnimationTimer()
        {
            if (m_SwitchScreenAnimationTimer != null)
            {
                return;
            }


            TimerCallback timerCallback = new System.Threading.TimerCallback(SwitchScreenAnimationTimer_Elapsed);

            m_SwitchScreenAnimationTimer = new Timer(timerCallback);

            m_SwitchScreenAnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// Stops and disposes the timer, then keeps only the destination screen. With the slider
        /// shown, the snapshotted children, client area and status panel are detached; otherwise
        /// the slider is. Opacity is reset to 1 on every child still attached after the snapshotted
        /// ones are removed, and the switch flag is cleared near the end so layout resumes.
        /// </summary>
        protected void DestroySwitchScreenAnimationTimer()
        {
            if (m_SwitchScreenAnimationTimer == null)
            {
                return;
            }
            m_SwitchScreenAnimationTimer.Change(-1, -1);
            m_SwitchScreenAnimationTimer.Dispose();
            m_SwitchScreenAnimationTimer = null;

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                foreach (var keyValue in m_lsAnimatedItems)
                {
                    FrameworkElement item = keyValue.Key;
                    Children.Remove(item);
                }
            }
            int nCount = Children.Count;
            int nIndex = 0;
            UIElement[] arElements = new UIElement[nCount];
            Children.CopyTo(arElements, 0);
            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    UIElement element = arElements[nIndex];
                    if (element == m_MDIClientArea || element == m_StatusPanel)
                    {
                        Children.Remove(element);
                    }
                    element.Opacity = 1.0;
                }
            }
            else
            {
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    UIElement element = arElements[nIndex];
                    if (element == MainSurfaceSlider)
                    {
                        Children.Remove(element);
                    }
                    element.Opacity = 1.0;
                }
            }
            Children.GetEnumerator().Reset();
            TallaTorDockingManager.DuringSwitchScreen = false;
            TallaTorDockingManager.RestoreAllShaderPanels();
        }


        /// <summary>
        /// Runs on a thread-pool thread, so it only posts the step to the MDI parent's dispatcher
        /// at Send priority; a cleared timer field skips the post.
        /// </summary>
        protected void SwitchScreenAnimationTimer_Elapsed(object sender)
        {
            if (m_SwitchScreenAnimationTimer == null)
            {
                return;
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)delegate () { DoSwitchScreenAnimation(this); });
        }

        /// <summary>
        /// Steps up toward the slider screen, or down back to the client screen.
        /// </summary>
        internal static void DoSwitchScreenAnimation(SyronixMDIFrame mdiFrame)
        {
            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                mdiFrame.SwitchScreenAnimationStep += 1;
            }
            else
            {
                mdiFrame.SwitchScreenAnimationStep -= 1;
            }
        }

        /// <summary>
        /// A step in range is drawn at once. Past either end the timer is destroyed and the value
        /// clamped, without a final draw; for example with 10 steps going up, 11 destroys the timer
        /// and stores 10.
        /// </summary>
        internal int SwitchScreenAnimationStep
        {
            get { return m_nSwitchScreenAnimationStep; }
            set
            {
                m_nSwitchScreenAnimationStep = value;
                if ((m_nSwitchScreenAnimationStep > MaxAnimationSteps) | (m_nSwitchScreenAnimationStep < 0))
                {
                    DestroySwitchScreenAnimationTimer();
                    if (m_nSwitchScreenAnimationStep > MaxAnimationSteps)
                    {
                        m_nSwitchScreenAnimationStep = MaxAnimationSteps;
                    }

                    if (m_nSwitchScreenAnimationStep < 0)
                    {
                        m_nSwitchScreenAnimationStep = 0;
                    }
                    return;
                }

                UpdateSwitchScreenAnimation();
            }
        }

        /// <summary>
        /// The cast avoids integer division, so step 4 of 10 gives 0.4 rather than 0. With height
        /// 700 the split is 280: the client area sits at y -280 with opacity 0.6, the status panel
        /// moves up by the same amount, and the slider rises to y 420 with opacity 0.4.
        /// </summary>
        protected void UpdateSwitchScreenAnimation()
        {
            if (DesignMode)
            {
                return;
            }
            double dPercentage = (double)m_nSwitchScreenAnimationStep / MaxAnimationSteps;
            ScreenSplitPos = dPercentage * this.Height;
            Rect mdiClientBounds = new Rect(m_MDIClientArea.Bounds.IsEmpty ? 0 : m_MDIClientArea.Bounds.Left, -ScreenSplitPos, m_MDIClientArea.Width, m_MDIClientArea.Height);
            m_MDIClientArea.Opacity = 1.0 - dPercentage;
            m_MDIClientArea.Arrange(mdiClientBounds);

            Rect mdiStatusBarBounds = new Rect(0, this.Height - ScreenSplitPos - StatusPanel.Height, StatusPanel.Width, StatusPanel.Height);
            StatusPanel.Opacity = 1.0 - dPercentage;
            StatusPanel.Arrange(mdiStatusBarBounds);

            Rect slierBounds = new Rect(0, this.Height - ScreenSplitPos, MainSurfaceSlider.Width, MainSurfaceSlider.Height);
            MainSurfaceSlider.Opacity = dPercentage;
            MainSurfaceSlider.Arrange(slierBounds);

            // Snapshotted children move up by the split and fade with the client screen; those
            // with empty saved bounds only fade.
            foreach (var keyValue in m_lsAnimatedItems)
            {
                FrameworkElement item = keyValue.Key;
                SwitchScreenItemInfo info = keyValue.Value;
                Rect rect = info.Bounds;
                item.Opacity = 1.0 - dPercentage;
                if (!rect.IsEmpty)
                {
                    rect.Y -= ScreenSplitPos;
                    item.Arrange(rect);
                }
            }
        }

        /// <summary>
        /// Re-reads the current bounds of one snapshotted child so the animation uses its new size.
        /// Floating panels keep their docked edge: left and caption keep the saved top-left, right
        /// keeps the saved right edge and bottom keeps the saved bottom edge. For example a right
        /// panel saved at (800, 0, 200, 600) that is now 150 wide gets x 850; empty current bounds
        /// are stored as empty.
        /// </summary>
        internal void UpdateAnimatedBoundsInfo(FrameworkElement item)
        {
            foreach (var keyValue in m_lsAnimatedItems)
            {
                FrameworkElement animatedItem = keyValue.Key;
                if (animatedItem == item)
                {
                    SwitchScreenItemInfo info = keyValue.Value;
                    Rect rect = TallaTorUtil.GetBounds(item);
                    if (!rect.IsEmpty)
                    {
                        if (item is FloatingLeftPanel)
                        {
                            rect = new Rect(info.Bounds.Left, info.Bounds.Top, rect.Width, rect.Height);
                        }
                        else if (item is FloatingRightPanel)
                        {
                            rect = new Rect(info.Bounds.Left + (info.Bounds.Width - rect.Width), info.Bounds.Top, rect.Width, rect.Height);
                        }
                        else if (item is FloatingCaptionPanel)
                        {
                            rect = new Rect(info.Bounds.Left, info.Bounds.Top, rect.Width, rect.Height);
                        }
                        else if (item is FloatingBottomPanel)
                        {
                            rect = new Rect(info.Bounds.Left, info.Bounds.Top + (info.Bounds.Height - rect.Height), rect.Width, rect.Height);
                        }
                    }
                    info.Bounds = rect;
                    break;
                }
            }
        }

        /// <summary>
        /// Filters what WPF draws and hit-tests. With the slider shown, only the bottom strip,
        /// slider, tooltips, drop-down menus and panels visible on the tasks screen (directly or
        /// through an AnimatedPanel) are returned, and the others give null. Otherwise only the
        /// slider gives null. During a switch, in normal view, or for an unloaded element, the
        /// child is returned as is.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            Visual child = base.GetVisualChild(index);
            if (TallaTorDockingManager.DuringSwitchScreen || TallaTorDockingManager.Settings.FullView == false)
            {
                return child;
            }

            if (child is FrameworkElement)
            {
                FrameworkElement element = child as FrameworkElement;
                if (!element.IsLoaded)
                {
                    return child;
                }
            }

            if (TallaTorDockingManager.ShowSurfaceSlider)
            {
                if (child == m_BottomExtendedPanel || child == MainSurfaceSlider || child is FlexToolTip || child is ListBoxToolTip || child is FlexDropDownMenu)
                {
                    return child;
                }

                if (child is AnimatedPanel)
                {
                    FlexPanel panel = ((AnimatedPanel)child).AssociatedPanel;
                    if (panel != null && panel.VisibleOnTasksScreen)
                    {
                        return child;
                    }
                }
                else if (child is FlexPanel)
                {
                    FlexPanel panel = child as FlexPanel;
                    if (panel.VisibleOnTasksScreen)
                    {
                        return child;
                    }
                }

                return null;
            }
            else
            {
                if (child == MainSurfaceSlider)
                {
                    return null;
                }
                return child;
            }
        }

        /// <summary>
        /// Static callback that forwards to the instance handler.
        /// </summary>
        private static void MainSurfaceSliderChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SyronixMDIFrame))
            {
                return;
            }
            SyronixMDIFrame mdiFrame = sender as SyronixMDIFrame;
            mdiFrame.MainSurfaceSliderChangedEvent();
        }

        /// <summary>
        /// Removes the first other SurfaceSlider child and stops there, so enumeration does not
        /// continue over the changed collection.
        /// </summary>
        protected virtual void MainSurfaceSliderChangedEvent()
        {
            foreach (UIElement child in Children)
            {
                if (child is SurfaceSlider && child != MainSurfaceSlider)
                {
                    this.Children.Remove(child);
                    break;
                }
            }

            if (TallaTorDockingManager.Settings.FullView && this.ShowSurfaceSlider && MainSurfaceSlider != null && !this.Children.Contains(MainSurfaceSlider))
            {
                this.Children.Add(MainSurfaceSlider);
            }
        }

        /// <summary>
        /// Frame-local flag, separate from TallaTorDockingManager.ShowSurfaceSlider, which most
        /// members here read. A change runs SwitchScreen on the manager's MDI frame and then raises
        /// the change event.
        /// </summary>
        internal bool ShowSurfaceSlider
        {
            get { return m_bShowSurfaceSlider; }
            set
            {
                if (m_bShowSurfaceSlider == value)
                {
                    return;
                }
                m_bShowSurfaceSlider = value;
                TallaTorDockingManager.MDIParent.MDIFrame.SwitchScreen();
                if (ShowSurfaceSliderChangedEvent != null)
                {
                    ValueChangedEventArgs<bool> e = new ValueChangedEventArgs<bool>();
                    e.NewValue = value;
                    e.OldValue = !value;
                    ShowSurfaceSliderChangedEvent(this, e);
                }
            }
        }

        /// <summary>
        /// Coercion never changes the value; it only lets a SyronixMDIFrame mark the manager as
        /// resizing, through virtual hooks that subclasses can override.
        /// </summary>
        private static object CoerceWidth(DependencyObject sender, object value)
        {
            if (!(sender is SyronixMDIFrame))
            {
                return value;
            }
            SyronixMDIFrame mdiFrame = sender as SyronixMDIFrame;
            return mdiFrame.OnCoerceWidth(sender, value);
        }

        protected virtual object OnCoerceWidth(DependencyObject sender, object value)
        {
            TallaTorDockingManager.ResizingWindow = true;
            return value;
        }

        private static object CoerceHeight(DependencyObject sender, object value)
        {
            if (!(sender is SyronixMDIFrame))
            {
                return value;
            }
            SyronixMDIFrame mdiFrame = sender as SyronixMDIFrame;
            return mdiFrame.OnCoerceHeight(sender, value);
        }

        protected virtual object OnCoerceHeight(DependencyObject sender, object value)
        {
            TallaTorDockingManager.ResizingWindow = true;
            return value;
        }

        /// <summary>
        /// Band id from the dock side's panel; -1 for other dock values.
        /// </summary>
        internal long GetVirtualToolStripID(int? nBand, FLEX_DOCKING_ALIGN nDock)
        {
            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    {
                        return m_CaptionPanel.GetVirtualToolStripID(nBand);
                    }

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    {
                        return m_BottomPanel.GetVirtualToolStripID(nBand);
                    }

                case FLEX_DOCKING_ALIGN.LEFT:
                    {
                        return m_LeftPanel.GetVirtualToolStripID(nBand);
                    }

                case FLEX_DOCKING_ALIGN.RIGHT:
                    {
                        return m_RightPanel.GetVirtualToolStripID(nBand);
                    }

                default:
                    {
                        return -1L;
                    }
            }
        }

        internal double ScreenSplitPos
        {
            get { return m_dScreenSplitPos; }
            set { m_dScreenSplitPos = value; }
        }

        internal bool DuringRefresh
        {
            get { return m_bDuringRefresh; }
            set { m_bDuringRefresh = value; }
        }

        /// <summary>
        /// Same pruning as the end of DestroySwitchScreenAnimationTimer, but keyed on this frame's
        /// own ShowSurfaceSlider. It keeps the active screen's children attached and resets each
        /// copied child's opacity to 1.
        /// </summary>
        internal void UpdateChildrenForFullviewStatus()
        {
            int nCount = Children.Count;
            UIElement[] arElements = new UIElement[nCount];
            Children.CopyTo(arElements, 0);
            int nIndex = 0;
            if (ShowSurfaceSlider)
            {
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    UIElement element = arElements[nIndex];
                    if (element == m_MDIClientArea || element == m_StatusPanel)
                    {
                        Children.Remove(element);
                    }
                    element.Opacity = 1.0;
                }
            }
            else
            {
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    UIElement element = arElements[nIndex];
                    if (element == MainSurfaceSlider)
                    {
                        Children.Remove(element);
                    }
                    element.Opacity = 1.0;
                }
            }
            Children.GetEnumerator().Reset();
        }
    }
}
