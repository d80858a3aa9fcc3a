using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime.InteropServices;

namespace TallaTor
{
    #region SystemInformation Information
    //
    //Summary:
    //      This class exposes information about Window system metrics and configuration settings.
    internal static class SystemInformation
    {
        #region variables

        //
        //Summary:
        //     Gets the nominal height, in pixels, of a window caption.
        //
        //Returns:
        //      The height, in pixels, of a window caption.
        //
        internal static double CaptionHeight
        {
            get
            {
                // Falls back to the normal caption height when no settings exist yet. The shorter
                // table-style height applies only in full view.
                if (TallaTorDockingManager.Settings == null) return m_dCaptionHeight;
                if (!TallaTorDockingManager.Settings.FullView) return m_dCaptionHeight;
                return m_dCaptionHeight_TableStyle;
            }
        }

        //
        //Summary:
        //     Gets the size, in pixels, of buttons in the title bar that use a Large sizing method.
        //
        //Returns:
        //      A System.Windows.Size object that represents a large title bar button.
        //
        public static Size LargeCaptionButtonSize = new Size(30, 25);

        //
        //Summary:
        //     Gets the size, in pixels, of buttons in the title bar that use a Medium sizing method.
        //
        //Returns:
        //      A System.Windows.Size object that represents a medium title bar button.
        //
        public static Size MediumCaptionButtonSize = new Size(25, 20);

        //
        //Summary:
        //     Gets the size, in pixels, of buttons in the title bar that use a Small sizing method.
        //
        //Returns:
        //      A System.Windows.Size object that represents a small title bar button.
        //
        public static Size SmallCaptionButtonSize = new Size(17, 17);

        //
        //Summary:
        //     Gets the dimensions, in pixels, of the sizing border on a window that has a frame.
        //
        //Returns:
        //      A System.Windows.Size structure that represents the width and height of the sizing border.
        //
        public static Size FrameBorderSize = new Size(4, 4);

        //
        //Summary:
        //     Gets large border thickness value.
        //
        //Returns:
        //      The large border thickness value.
        //
        public static double LargeBorderThickness = 4;

        //
        //Summary:
        //     Gets small border value.
        //
        //Returns:
        //      Small border value.
        //
        public static double SmallBorderThickness = 2;

        //
        //Summary:
        //     Gets window corner radius.
        //
        //Returns:
        //      Window corner radius.
        //
        public static double WindowCornerRadius = 8;

        //
        //Summary:
        //     Gets button corner radius.
        //
        //Returns:
        //      Button corner radius.
        //
        public static double ButtonCornerRadius = 4;

        //
        //Summary:
        //     Gets ToolBar scroll bar thickness.
        //
        //Returns:
        //      ToolBar scroll bar thickness.
        //
        public static double ToolBarScrolBarThickness = 10;

        //
        //Summary:
        //     Gets maximum drop down height of FlexToolBarComboBox.
        //
        //Returns:
        //      Maximum drop down height.
        //
        public static double MaximumDropDownHeight = 500;

        //
        //Summary:
        //     Gets the width of the primary display monitor, in pixels.
        //
        //Returns:
        //      The width of the primary display monitor, in pixels.
        //
        public static double PrimaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;

        //
        //Summary:
        //     Gets the height of the primary display monitor, in pixels.
        //
        //Returns:
        //      The height of the primary display monitor, in pixels.
        //
        public static double PrimaryScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

        //
        //Summary:
        //     Gets the width of the virtual screen, in pixels.
        //
        //Returns:
        //      The width of the virtual screen, in pixels.
        //
        public static double VirtualScreenWidth = System.Windows.SystemParameters.VirtualScreenWidth;

        //
        //Summary:
        //     Gets the ID that marks no document, e.g. a ParentTabSheetID that is not set.
        //
        //Returns:
        //      -1, the initial value of every document ID.
        //
        public const long INVALID_DOCUMENT_ID = -1;

        internal static double m_dCaptionHeight = 28;
        internal static double m_dCaptionHeight_TableStyle = 18;
        #endregion
    }
    #endregion SystemInformation Definition

    #region AddPageInfo Definition
    //
    //Summary:
    // Add Page Information.
    internal class AddPageInfo
    {
        public int m_nInsertIndex;
        public Object m_Page;
        public bool m_bUsingFirstChildInfo;
        public bool m_bUpdateSettings;
        public System.Threading.Thread m_Thread;
    }
    #endregion AddPageInfo Definition

    #region SetSelectedIndexInfo Definition
    //
    //Summary:
    // Set Selected Index Information.
    internal class SetSelectedIndexInfo
    {
        public int m_nSelectedIndex;
        public bool m_bUpdateSettings;
        public System.Threading.Thread m_Thread;
    }
    #endregion SetSelectedIndexInfo Definition

    #region RaiseClickEventInfo Definition
    //
    //Summary:
    // Raise Click Event Information.
    internal class RaiseClickEventInfo
    {
        public ClickEventhandler m_nHandler;
    }
    #endregion RaiseClickEventInfo Definition

    #region DraggedData
    //
    // Data that is being dragged.
    internal class DraggedData
    {
        public object Source { get; set; }
        public object DraggedItem { get; set; }
        public object Tag { get; set; }
    }
    #endregion DraggedData
   
    #region MDICaptionTextPanel Definition
    //
    // Summary:
    //     MDI Caption Text Panel Item Container Panel
    internal class MDICaptionTextPanel : Panel
    {
        #region MDICaptionTextPanel Constructor
        public MDICaptionTextPanel()
        {
            this.Focusable = true;
            this.IsEnabled = true;
            // A transparent brush instead of none keeps the panel's area part of the visual tree's
            // painted surface.
            Background = new SolidColorBrush(Colors.Transparent);
        }

        static MDICaptionTextPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDICaptionTextPanel), new FrameworkPropertyMetadata(typeof(MDICaptionTextPanel)));

            // The panel is focusable by default, matching the constructor.
            UIElement.FocusableProperty.OverrideMetadata(typeof(MDICaptionTextPanel), new UIPropertyMetadata(true));
            // Width and Height changes are watched so the stored design-time bounds follow manual
            // resizing.
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(MDICaptionTextPanel), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(MDICaptionTextPanel), new FrameworkPropertyMetadata(HeightChangedEvent));
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        #endregion Properties

        #region Arrange
        private Rect m_rectBounds = Rect.Empty;

        //
        // Summary:
        //     Positions the element and stores the given bounds.
        public void Arrange(Rect finalRect)
        {
            // The final rectangle is stored so design-time code can use it when Bounds cannot be
            // obtained from the parent.
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }

        //
        // Summary:
        //     Bounds of the element. In design mode outside a library element the
        //     snapshot stored by Arrange and the size change handlers is returned.
        internal Rect Bounds
        {
            get
            {
                //if this element used in some other element like caption panel
                //we should use TallaTorUtil.GetBounds as some time this.Parent will be caption panel which could not be type casted to TallaTorClass
                //the control will not be rendered without do that
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent)) return m_rectBounds;
                return TallaTorUtil.GetBounds(this);
            }
        }
        #endregion

        #region HitTestCore
        /// <summary>
        /// Geometry hit tests never select this panel.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return null;
        }
        protected override System.Windows.Media.HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Outside design mode point hit tests always miss, so clicks and moves reach the
            // elements beneath the caption text. In the designer the set size is used so the panel
            // can be selected there.
            if (DesignMode)
            {
                Rect rc = new Rect(0, 0, Width, Height);
                if (rc.Contains(hitTestParameters.HitPoint)) return new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return null;
        }
        #endregion HitTestCore

        #region OnRender
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (DesignMode || TallaTorDockingManager.MDIParent == null) return;

            //Caption text is rendered only inside a caption panel
            if (Parent == null || !(Parent is MDICaptionPanel)) return;
            MDICaptionPanel owner = Parent as MDICaptionPanel;

            // The rendered size is read from ActualWidth and ActualHeight, so the rectangle and
            // the fill are drawn even while Width or Height is unset.
            Geometry geoSystemRegion = owner.GetSystemButtonsAreaCurvePath();
            RectangleGeometry rectGeometry = new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight));
            // The system buttons area is cut out of the panel rectangle, so the gradient never
            // paints beneath the system buttons.
            CombinedGeometry combMainAreaRegion = new CombinedGeometry(GeometryCombineMode.Exclude, rectGeometry, geoSystemRegion);

            // The gradient runs top to bottom with a light band in the middle. The end colours are
            // gold while the application is active and grey otherwise, so the caption shows
            // activation state.
            Color cForeStart = TallaTorDockingManager.MDIParent.ActiveApp ? Colors.Gold : Colors.DarkGray;
            Color cForeFinish = TallaTorDockingManager.MDIParent.ActiveApp ? Colors.Goldenrod : Colors.DarkGray;
            Color cCenter = Colors.LightGoldenrodYellow;
            LinearGradientBrush brushForeGrd = new LinearGradientBrush();
            brushForeGrd.StartPoint = new Point(0.5, 0);
            brushForeGrd.EndPoint = new Point(0.5, 1);
            brushForeGrd.GradientStops.Add(new GradientStop(cForeStart, 0.0));
            brushForeGrd.GradientStops.Add(new GradientStop(cCenter, 0.5));
            brushForeGrd.GradientStops.Add(new GradientStop(cForeFinish, 1.0));
            // Partial opacity lets whatever lies behind the panel show through the gradient.
            brushForeGrd.Opacity = 0.8;

            drawingContext.DrawGeometry(brushForeGrd, null, combMainAreaRegion);            

            DrawTitle(drawingContext);
        }

        protected virtual void DrawTitle(DrawingContext drawingContext)
        {
            //Caption text is rendered only inside a caption panel
            if (Parent == null || !(Parent is MDICaptionPanel)) return;
            MDICaptionPanel owner = Parent as MDICaptionPanel;

            FlexToolBarBaseButton searchBox = owner.SearchBox;
            if (searchBox == null) return;//search box must be shown

            Rect rectSearchBox = searchBox.Bounds;
            if (rectSearchBox.IsEmpty) return;

            double dRightSide = double.NaN;
            // In full view the title may run to the panel's right edge. Otherwise it must stop at
            // the keep-in-view button, and a missing or unarranged button suppresses the title.
            if (TallaTorDockingManager.Settings.FullView)
            {                
                dRightSide = ActualWidth;                
            }
            else
            {
                MDICaptionButton buttonKeepInView = owner.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
                if (buttonKeepInView == null) return;//keep in view button must be shown
                Rect rectKeepInViewButton = buttonKeepInView.Bounds;
                if (rectKeepInViewButton.IsEmpty) return;
                dRightSide = rectKeepInViewButton.Left;                
            }            

            // Free space for the title lies between the search box and the right limit. When the
            // two touch or overlap, no title is drawn rather than a clipped or negative-width one.
            double dAvailableWidth = dRightSide - rectSearchBox.Right;
            if (dAvailableWidth <= 0) return;

            //Draw string 
            var typeface = new Typeface(SystemFonts.CaptionFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
            var typefaceRegular = new Typeface(SystemFonts.CaptionFontFamily, FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

            // A fixed culture and left-to-right flow keep the title measurement the same on every
            // machine. Bold type with the control text colour marks the active application;
            // regular type with the gray text colour marks an inactive one.
            FormattedText formattedText = new FormattedText(TallaTorDockingManager.MDIParent.CompositeTitle, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                           FlowDirection.LeftToRight, TallaTorDockingManager.MDIParent.ActiveApp ? typeface : typefaceRegular, 18,
                                                           TallaTorDockingManager.MDIParent.ActiveApp ? System.Windows.SystemColors.ControlTextBrush : System.Windows.SystemColors.GrayTextBrush);
            formattedText.TextAlignment = TextAlignment.Left;
            // Together with the single-line limit and the maximum width, a long title ends in an
            // ellipsis at a word boundary instead of wrapping into a second caption line.
            formattedText.Trimming = TextTrimming.WordEllipsis;
            formattedText.MaxTextWidth = dAvailableWidth;
            formattedText.MaxLineCount = 1;

            // Centres the measured title between the search box's right edge and the right limit,
            // not within the whole panel. Example: search box right 200, right side 600, text
            // width 100 gives left = 400 - 50 = 350. Width is already capped at the available
            // width, so the text cannot start left of the search box.
            double dLeft = (rectSearchBox.Right + dRightSide) / 2 - (formattedText.Width / 2); //Align title text on center    

            // The title sits below the frame sizing border, 4 pixels from the top.
            double dTop = SystemInformation.FrameBorderSize.Height;            
            
            drawingContext.DrawText(formattedText, new Point(dLeft, dTop));
        }
        #endregion

        #region Refresh (Call on unload event)
        //
        // Summary:
        //     effort to optimize amount of rendering (call from unload)
        internal void Refresh()
        {
            if (Parent == null) return;
            // Nothing is invalidated while the MDI parent is closing; that skips needless layout
            // work during shutdown. Outside design mode MDIParent is read without a null check, so
            // it must exist here.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) return;

            //dont reset bounds as element already unloaded
            if (Parent is FrameworkElement)
            {
                FrameworkElement element = Parent as FrameworkElement;
                // A parent that is no longer attached means the panel is being torn down, so the
                // stored bounds are left as they are.
                if (element.Parent == null) return;
            }

            //Update cause Arrange to render
            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty) return;
            // Width and Height are pinned to the current bounds for the forced arrange, then put
            // back to NaN where they were unset before, so the panel keeps auto-sizing afterwards.
            bool isWidthNaN = double.IsNaN(Width);
            bool isHeightNaN = double.IsNaN(Height);
            InvalidateMeasure();
            InvalidateVisual();
            Width = rectBounds.Width;
            Height = rectBounds.Height;
            Arrange(rectBounds);
            if (isWidthNaN) Width = double.NaN;
            if (isHeightNaN) Height = double.NaN;
        }
        #endregion Refresh

        #region HitTest (call on mose move)
        //
        // Summary:
        //     effort to optimize amount of hit testing (call on mouse move)
        internal bool HitTest(MouseEventArgs e)
        {
            if (Parent == null || !DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) return false;
            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty) return false;
            // The position is taken relative to this panel but tested against Bounds, so the
            // result relies on Bounds being in the same coordinates.
            var pos = e.GetPosition(this);
            return rectBounds.Contains(pos);
        }
        #endregion HitTest 

        #region Size Changed Event
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDICaptionTextPanel)) return;
            MDICaptionTextPanel mdiCaptionTextPanel = sender as MDICaptionTextPanel;
            mdiCaptionTextPanel.WidthChangedEvent();
        }
        protected virtual void WidthChangedEvent()
        {
            //Update stored bounds on manual size change
            if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(Width)) return;
            m_rectBounds.Width = Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDICaptionTextPanel)) return;
            MDICaptionTextPanel mdiCaptionTextPanel = sender as MDICaptionTextPanel;
            mdiCaptionTextPanel.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            //Update stored bounds on manual size change
            if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(Height)) return;
            m_rectBounds.Height = Height;
        }
        #endregion
    }
    #endregion MDICaptionTextPanel Definition
}
