/*
 * Draws a thin outline around a menu item, MDI caption button, add/remove button or ribbon tab.
 * The decorator starts hidden and hosts itself in a panel chosen from that element's container.
 * Show picks the panel through WillBeParent and adds the decorator. Update then converts the
 * element's MDI-frame bounds into that panel's coordinates, and sizes, arranges and clips the
 * decorator so only a band around the element stays visible. OnRender paints a full rectangle or
 * three sides, depending on DropdownLocationShifted. Theme changes reset the background and
 * re-arrange through Refresh, and Close hides and detaches it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace TallaTor
{
    class BaseButtonDecorator : Panel
    {
        /// <summary>
        /// Element the outline is drawn around. Update, ExcludedRegion, VisibleArea and
        /// WillBeParent each return early or fall back when it is null.
        /// </summary>
        private FrameworkElement m_AssociatedElement;
        /// <summary>
        /// When true, OnRender draws a closed rectangle; when false, it leaves the bottom edge
        /// undrawn.
        /// </summary>
        private bool m_bDropdownLocationShifted = false;

        internal SolidColorBrush m_brsBorder = null;
        /// <summary>
        /// Last bounds computed by Update, in the parent panel's coordinates. Reset to Rect.Empty
        /// when there is no associated element or no target panel.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
        /// <summary>
        /// Rectangle passed to the last Arrange call of this class. Bounds returns it in design
        /// mode when the parent is not a TallaTor type, and the Width/Height callbacks keep its
        /// size in step while designing.
        /// </summary>
        private Rect m_rectArrangeBounds = Rect.Empty;

        private double m_dBorderThickness = 2;

        /// <summary>
        /// Constructor for BaseButtonDecorator.
        /// </summary>
        public BaseButtonDecorator()
        {
            this.Background = new SolidColorBrush(SystemManager.FlexColors.DropdownButtonDecoratorColor);

            // Stays hidden until Show has placed and sized it.
            this.Visibility = Visibility.Hidden;

            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }

        static BaseButtonDecorator()
        {
            // Hooks Width and Height changes so that design-time arrange bounds follow size edits;
            // see WidthChangedEvent and HeightChangedEvent.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseButtonDecorator), new FrameworkPropertyMetadata(typeof(BaseButtonDecorator)));

            FrameworkElement.WidthProperty.OverrideMetadata(typeof(BaseButtonDecorator),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(BaseButtonDecorator),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }

        /// <summary>
        /// Determines whether control is in design mode.
        /// </summary>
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
            this.Background = new SolidColorBrush(SystemManager.FlexColors.DropdownButtonDecoratorColor);

            // Refresh re-arranges to the current Bounds before the visual is invalidated, so the
            // new brush is painted at the right size.
            this.Refresh();

            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Draws in local coordinates from the explicit Width and Height set by SetBounds or
            // Refresh.
            Rect rect = new Rect(0, 0, this.Width, this.Height);
            Pen pen = new Pen(this.BorderBrush == null ? SystemColors.ActiveBorderBrush : this.BorderBrush, this.BorderThickness);

            if (m_bDropdownLocationShifted)
            {
                drawingContext.DrawRectangle(null, pen, rect);
            }
            else
            {
                // Open-bottom outline: only the left, top and right edges are drawn.
                drawingContext.DrawLine(pen, rect.BottomLeft, rect.TopLeft);
                // Update inflates the bounds by one unit above the element, so local Y = 1 is the
                // element's top edge; the side lines still start at Y = 0.
                drawingContext.DrawLine(pen, new Point(rect.TopLeft.X, rect.TopLeft.Y + 1), new Point(rect.TopRight.X, rect.TopRight.Y + 1));

                {
                    drawingContext.DrawLine(pen, rect.TopRight, rect.BottomRight);
                }
            }
        }

        internal void Update()
        {
            // Without an associated element or a target panel, the cached bounds are cleared but
            // the current size and arrangement are left as they are.
            if (m_AssociatedElement == null)
            {
                m_rectBounds = Rect.Empty;

                return;//if someone calls it directly before set.
            }

            Panel parent = WillBeParent;

            if (null == parent)
            {
                m_rectBounds = Rect.Empty;

                return;
            }

            Rect rect = Rect.Empty;

            // Only these four element types report MDI-frame bounds. For any other type, rect
            // stays empty and the method returns at the next check without touching m_rectBounds.
            if (m_AssociatedElement is FlexMenuItem)
            {
                FlexMenuItem flexMenuItem = m_AssociatedElement as FlexMenuItem;

                rect = flexMenuItem.BoundsAtMDIFrame;
            }
            else if (AssociatedElement is MDICaptionButton)
            {
                MDICaptionButton mdiCaptionButton = AssociatedElement as MDICaptionButton;

                rect = mdiCaptionButton.BoundsAtMDIFrame;
            }
            else if (AssociatedElement is AddRemoveButton)
            {
                AddRemoveButton addRemoveButton = AssociatedElement as AddRemoveButton;

                rect = addRemoveButton.BoundsAtMDIFrame;
            }
            else if (AssociatedElement is FlexRibbonMenuTab)
            {
                FlexRibbonMenuTab flexRibbonMenuTab = AssociatedElement as FlexRibbonMenuTab;

                rect = flexRibbonMenuTab.BoundsAtMDIFrame;
            }

            if (rect.IsEmpty) return;

            // Maps the top-left from MDI-frame coordinates to the screen and back into the parent
            // panel, so the decorator lines up with the element whichever panel hosts it.
            Point pntMDIFrame = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rect.TopLeft);
            Point pntAfter = TallaTorUtil.ConvertPointFromScreenCoord(parent, pntMDIFrame);

            m_rectBounds = new Rect(pntAfter, rect.Size);

            // Grows the rectangle by one unit above and below: (10,5,80,24) becomes (10,4,80,26).
            m_rectBounds.Inflate(0, 1);

            this.SetBounds(m_rectBounds);
        }

        public void Show()
        {
            // Nothing is added to the visual tree while a designer hosts the control.
            if (DesignMode)
            {
                return;
            }

            Panel parent = WillBeParent;

            // Returns when already hosted in the target panel, so repeated Show calls do not
            // re-run Update or change the z-order again.
            if (null == parent ||
                parent.Children.Contains(this)) return;

            // A WPF element can have only one parent, so any previous parent is dropped before the
            // decorator is added to the new panel.
            TallaTorUtil.DisConnectFromParent(this);

            parent.Children.Add(this);

            // Sizing happens before the decorator becomes visible, so it is not shown at a stale
            // position.
            this.Update();

            this.Visibility = Visibility.Visible;

            TallaTorUtil.BringToFront(this);
        }

        /// <summary>
        /// Reverse of Show: hides and detaches the decorator so a later Show can add it again.
        /// </summary>
        public void Close()
        {
            this.ReleaseMouseCapture();

            this.Visibility = Visibility.Hidden;

            TallaTorUtil.DisConnectFromParent(this);
        }

        /// <summary>
        /// Hides UIElement.Arrange to remember the last arrange rectangle for design-time Bounds.
        /// Refresh calls this version, while SetBounds calls base.Arrange directly and records
        /// nothing.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectArrangeBounds = finalRect;

            base.Arrange(finalRect);
        }

        #region properties/methods..

        #region geometry...
        /// <summary>
        /// Gets or sets the bounds of the dropdown button.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                // In a designer, when the parent is not one of this library's types, the last
                // arranged rectangle is returned instead of a computed one.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
                {
                    return m_rectArrangeBounds;
                }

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

        private void SetBounds(Rect rect)
        {
            // Explicit Width and Height are set before arranging, so OnRender and VisibleArea read
            // the new size.
            this.Width = rect.Width;
            this.Height = rect.Height;

            base.Arrange(rect);

            UpdateClipRegion();
        }

        internal Geometry ExcludedRegion
        {
            get
            {
                if (m_AssociatedElement == null)
                {
                    return null;
                }

                // Hole the size of the associated element, shrunk by 2 units per side and placed
                // at the decorator's origin. For an 80x24 element it is (2,2,76,20); on an 80x26
                // decorator that leaves a 2-unit band at the left, right and top and 4 units at
                // the bottom.
                Rect rectExclude = new Rect(0, 0, m_AssociatedElement.Width, m_AssociatedElement.Height);
                rectExclude.Inflate(-2, -2);

                RectangleGeometry geo = new RectangleGeometry(rectExclude, 0, 0);

                return geo;
            }
        }

        internal Rect VisibleArea
        {
            get
            {
                Rect rect = Rect.Empty;

                // Only menu items and ribbon tabs report a visible area. The element's X, Y and
                // width are kept and the height is replaced by the decorator's own.
                if (m_AssociatedElement is FlexMenuItem)
                {
                    FlexMenuItem flexMenuItem = AssociatedElement as FlexMenuItem;

                    rect = flexMenuItem.VisibleArea;
                }
                else if (AssociatedElement is FlexRibbonMenuTab)
                {
                    FlexRibbonMenuTab flexRibbonMenuTab = AssociatedElement as FlexRibbonMenuTab;

                    rect = flexRibbonMenuTab.VisibleArea;
                }

                if (rect.IsEmpty)
                {
                    // The fallback is the decorator's whole local rectangle.
                    return new Rect(0, 0, this.Width, this.Height);
                }

                rect.Height = this.Height;

                return rect;
            }
        }

        /// <summary>
        /// Sets both Clip and VisualClip so that layout clipping and rendering use the same
        /// geometry.
        /// </summary>
        private void UpdateClipRegion()
        {
            Rect rect = this.VisibleArea;

            // ExcludedRegion is null only when there is no associated element; the clip is then
            // just the visible area.
            if (ExcludedRegion == null)
            {
                if (rect.IsEmpty)
                {
                    this.ClipToBounds = false;

                    this.Clip = null;
                    this.VisualClip = null;

                    return;
                }

                this.ClipToBounds = true;

                RectangleGeometry geo1 = new RectangleGeometry(rect);

                this.Clip = geo1;
                this.VisualClip = geo1;

                return;
            }

            this.ClipToBounds = true;

            RectangleGeometry geoVisibleRectangle = new RectangleGeometry(Rect.Empty);

            if (rect.IsEmpty)
            {
                geoVisibleRectangle = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height));
            }
            else
            {
                geoVisibleRectangle = new RectangleGeometry(rect);
            }

            // Visible rectangle minus the inner hole leaves a ring, so the background shows only
            // as a frame around the element and the element itself stays uncovered.
            CombinedGeometry geo = new CombinedGeometry(GeometryCombineMode.Exclude, geoVisibleRectangle, this.ExcludedRegion);

            this.Clip = geo;
            this.VisualClip = geo;

        }

        #endregion

        public FrameworkElement AssociatedElement
        {
            get
            {
                return m_AssociatedElement;
            }
            set
            {
                // Assigning the same element again is a no-op; a new element takes effect on the
                // next Update or Show.
                if (m_AssociatedElement == value)
                {
                    return;
                }

                m_AssociatedElement = value;
            }
        }

        private Panel WillBeParent
        {
            get
            {
                // The host panel depends on the type of the associated element's container; null
                // means the decorator cannot be shown.
                UIElement owner = TallaTorUtil.GetContainer(m_AssociatedElement);

                if (null == owner)
                {
                    return null;
                }

                if (owner is FlexPanel)
                {
                    FlexPanel panel = owner as FlexPanel;

                    // A toolbar button in the customization sheet is hosted by the parent of its
                    // immediate parent, not by the sheet's caption panel.
                    if (m_AssociatedElement is FlexToolBarBaseButton &&
                        panel == TorsaVoToolItemManager.CustomizationSheet)//in the customization sheet.
                    {
                        FlexToolBarBaseButton fToolbarButton = m_AssociatedElement as FlexToolBarBaseButton;

                        if (fToolbarButton.Parent != null &&
                            fToolbarButton.Parent is FrameworkElement)
                        {
                            FrameworkElement wrapPanel = fToolbarButton.Parent as FrameworkElement;
                            return (Panel)wrapPanel.Parent;//set parent the WrapPanel.
                        }
                    }

                    return panel.CaptionPanel;
                }

                if (owner is FlexDocument)
                {
                    FlexDocument doc = owner as FlexDocument;
                    return doc.CaptionPanel;
                }

                // Toolbar buttons outside the sheet are decorated directly on the MDI frame.
                if (owner is FlexToolBar)
                {
                    return TallaTorDockingManager.MDIParent.MDIFrame;
                }

                if (owner is SyronixMDIFrame)
                {
                    SyronixMDIFrame frame = owner as SyronixMDIFrame;

                    return frame.CaptionPanel;
                }

                return null;
            }
        }

        internal bool DropdownLocationShifted
        {
            get
            {
                return m_bDropdownLocationShifted;
            }
            set
            {
                m_bDropdownLocationShifted = value;
            }
        }

        internal SolidColorBrush BorderBrush
        {
            get
            {
                return m_brsBorder;
            }
            set
            {
                m_brsBorder = value;
            }
        }

        internal double BorderThickness
        {
            get
            {
                return m_dBorderThickness;
            }
            set
            {
                m_dBorderThickness = value;
            }
        }

        internal void Refresh()
        {
            // Skips the work at run time when there is no MDI parent or while it is closing.
            if (null == TallaTorDockingManager.MDIParent && !this.DesignMode) return;

            if (!this.DesignMode)
            {
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                {
                    return;
                }
            }

            if (this.Parent is FrameworkElement)
            {
                FrameworkElement fp = this.Parent as FrameworkElement;

                // Also skips when the parent itself is not yet attached to anything.
                if (fp.Parent == null) return;
            }

            Rect rectBounds = this.Bounds;

            if (rectBounds.IsEmpty) return ;

            // NaN Width or Height means auto size. The flags remember this so the explicit size
            // set for arranging can be reverted afterwards.
            bool bCanNotResizingWidth = Double.IsNaN(this.Width);
            bool bCanNotResizingHeight = Double.IsNaN(this.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            // Goes through this class's Arrange, which records the rectangle for design-time
            // Bounds.
            this.Arrange(rectBounds);

            // Restoring NaN keeps the decorator auto-sized for later layout passes while the
            // arranged rectangle stays in effect.
            if (bCanNotResizingWidth) this.Width = Double.NaN;
            if (bCanNotResizingHeight) this.Height = Double.NaN;
        }

        /// <summary>
        /// If the current mouse position is inside the button.
        /// </summary>
        internal bool HitTest()
        {
            // Returns false when the decorator has no valid bounds, before the mouse position is
            // read.
            if (!TallaTorUtil.IsBoundsValid(this)) return false ;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        public bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
            {
                return false;
            }

            Rect rectBounds = this.BoundsAtMDIFrame;

            if (rectBounds.IsEmpty)
            {
                return false;
            }

            // Both the bounds and the point are in MDI-frame coordinates.
            return rectBounds.Contains(ptMousePosAtMDIFrame);
        } 
        #endregion

        #region "Event handlers.."

        /// <summary>
        /// Static callback registered in the static constructor. It forwards to the instance
        /// handler so subclasses can override it.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is BaseButtonDecorator)) return;

            BaseButtonDecorator button = sender as BaseButtonDecorator;

            button.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            // Acts only while designing and after an arrange has been recorded, keeping the stored
            // arrange width equal to the new Width.
            if (!DesignMode || m_rectArrangeBounds.IsEmpty) return;

            m_rectArrangeBounds.Width = this.Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is BaseButtonDecorator)) return;

            BaseButtonDecorator button = sender as BaseButtonDecorator;

            button.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            // Same rule as WidthChangedEvent, applied to the stored arrange height.
            if (!DesignMode || m_rectArrangeBounds.IsEmpty) return;

            m_rectArrangeBounds.Height = this.Height;
        }
        #endregion

    }
}
