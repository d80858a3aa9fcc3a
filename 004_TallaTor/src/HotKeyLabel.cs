/*
 * Draws a small rounded, gradient-filled tag with a short text beside a toolbar button, turning it
 * 90 degrees when the button's toolbar is docked left or right. Show puts the label into the
 * button's hosting panel or that panel's SidePanel parent, sizes it and brings it to the front;
 * Hide detaches it again. Setting AssociatedElement subscribes to that element's LayoutUpdated, so
 * CalculateSize reruns after each layout pass and keeps the label beside the button. Width and
 * Height callbacks raise a flag that forces SetBoundsAtMDIFrameCoord to rearrange even when the
 * target bounds are unchanged, and Arrange clears it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class HotKeyLabel : Shape
    {
        public HotKeyLabel()
        {
            Initialize();
        }

        /// <summary>
        /// Hooks Width and Height changes for all instances so SetBoundsAtMDIFrameCoord can tell
        /// that the size moved. Focusable defaults to true here, but Initialize turns it off for
        /// each instance.
        /// </summary>
        static HotKeyLabel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HotKeyLabel), new FrameworkPropertyMetadata(typeof(HotKeyLabel)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(HotKeyLabel), new UIPropertyMetadata(true));
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(HotKeyLabel), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(HotKeyLabel), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }

        protected virtual void Initialize()
        {
            Focusable = false;
            IsEnabled = true;
        }

        /// <summary>
        /// The element the label is attached to; Show and CalculateSize act only when it is a
        /// FlexToolBarBaseButton.
        /// </summary>
        private FrameworkElement m_AssociatedElement;
        private Geometry m_Geometry;
        private string m_csLabel;
        /// <summary>
        /// Set when Width or Height changes and cleared in Arrange; while it is set,
        /// SetBoundsAtMDIFrameCoord does not skip an arrange to identical bounds.
        /// </summary>
        private bool m_bSizeChanged;
        /// <summary>
        /// One font size serves both for measuring in CalculateSize and for drawing in OnRender, so
        /// the box fits the drawn text.
        /// </summary>
        private double m_dFontSize = 10.0;

        #region Designer
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        #endregion

        #region Geometry Update
        /// <summary>
        /// Built once as a rectangle with 3-unit corner radius, at the size the label has when
        /// first asked, and reused while not empty.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // This Geometry can't be empty
                if (m_Geometry == null || m_Geometry.IsEmpty())
                {
                    m_Geometry = new RectangleGeometry(new Rect(0, 0, Width, Height), 3, 3);
                }

                return m_Geometry;
            }
        }

        /// <summary>
        /// Hides rather than overrides UIElement.Arrange, so the flag is reset only when Arrange is
        /// called through a HotKeyLabel reference, as SetBoundsAtMDIFrameCoord does.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }

        /// <summary>
        /// Draws nothing until both Width and Height are set. The text uses the same font and
        /// settings as CalculateSize and is inset by 3, which is why the label is the text size
        /// plus 6.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Double.IsNaN(Width) || Double.IsNaN(Height))
            {
                return;
            }

            LinearGradientBrush linearGradientBrush = new LinearGradientBrush();

            // Create a linear gradient with three stop points.
            Color colorTopStop = Colors.White;
            Color colorMiddleStop = Color.FromArgb(255, 255, 164, 140);
            Color colorBottomStop = Color.FromArgb(255, 255, 98, 60);

            linearGradientBrush.StartPoint = new Point(0.5, 0);
            linearGradientBrush.EndPoint = new Point(0.5, 1);
            linearGradientBrush.GradientStops.Add(new GradientStop(colorTopStop, 0.0));
            linearGradientBrush.GradientStops.Add(new GradientStop(colorBottomStop, 0.5));
            linearGradientBrush.GradientStops.Add(new GradientStop(colorMiddleStop, 1.0));

            // Draw inner area with linear gradient brush
            drawingContext.DrawGeometry(linearGradientBrush, null, m_Geometry);

            Typeface face = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            FormattedText text = new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, face, m_dFontSize, SystemColors.InfoTextBrush);
            text.TextAlignment = TextAlignment.Left;
            text.Trimming = TextTrimming.WordEllipsis;
            text.MaxLineCount = 1;
            double dRotateAngle = 0;
            // A label on a toolbar docked left or right is sized tall and narrow by CalculateSize,
            // so its text is turned 90 degrees.
            FlexToolBarBaseButton button = AssociatedElement as FlexToolBarBaseButton;
            if (button.Parent is FlexToolBar)
            {
                FlexToolBar flexToolBar = button.Parent as FlexToolBar;
                switch (flexToolBar.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dRotateAngle = 90;
                        break;
                }
            }

            if (dRotateAngle == 0)
            {
                drawingContext.DrawText(text, new Point(3, 3));
                return;
            }
            
            // Rotation is about the box centre: for a 19 by 36 box the origin (-5.5, 12) rotates
            // to (15.5, 3), so the line runs downward starting 3 units below the top.
            double dCenterX = Width / 2;
            double dCenterY = Height / 2;
            drawingContext.PushTransform(new RotateTransform(dRotateAngle, dCenterX, dCenterY));
            drawingContext.DrawText(text, new Point(3 + dCenterX - Height / 2, dCenterY - 6));
            drawingContext.Pop();
        }
        #endregion

        #region Property Functions
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Converts the MDI-frame rect to parent coordinates through screen coordinates (in the
        /// designer the point is used as is) and arranges there. Empty or NaN rects, a missing or
        /// non-visual parent and an element not yet ready to arrange are ignored.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
            {
                return;
            }

            if (Parent == null || !(Parent is Visual))
            {
                return;
            }

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this))
            {
                return;
            }

            if (Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            // Skips work when the bounds already match, the size has not changed since the last
            // Arrange, the initial measure pass is done and the arrange is still valid.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid) {
                return;
            }

            Point pointTopLeftAtScreen = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
            {
                pointTopLeftAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }
            Visual parentVisual = Parent as Visual;
            Point pointTopLeftAtParent = TallaTorUtil.ConvertPointFromScreenCoord(parentVisual, pointTopLeftAtScreen);

            // We must update the size of panel of toolbar.
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            // Setting Width and Height raises m_bSizeChanged through the property callbacks, and
            // the Arrange call right after clears it again.
            Height = rectNewBoundsAtMDIFrameCoord.Height;
            Arrange(new Rect(pointTopLeftAtParent, rectNewBoundsAtMDIFrameCoord.Size));
        }

        internal FrameworkElement AssociatedElement
        {
            get
            {
                return m_AssociatedElement;
            }

            set
            {
                // Moves the LayoutUpdated subscription from the old element to the new one, so
                // only the current element drives CalculateSize; assigning the same element again
                // does nothing.
                if (m_AssociatedElement == value)
                {
                    return;
                }

                if (m_AssociatedElement != null)
                {
                    m_AssociatedElement.LayoutUpdated -= AssociatedElement_LayoutUpdated;
                }
                m_AssociatedElement = value;
                if (m_AssociatedElement != null)
                {
                    m_AssociatedElement.LayoutUpdated += AssociatedElement_LayoutUpdated;
                }
            }
        }

        protected void AssociatedElement_LayoutUpdated(object sender, EventArgs e)
        {
            CalculateSize();
        }

        internal string Text
        {
            get
            {
                return m_csLabel;
            }

            set
            {
                m_csLabel = value;
            }
        }

        #endregion

        internal void Show()
        {
            if (DesignMode)
            {
                return;
            }

            if (AssociatedElement == null || !(AssociatedElement is FlexToolBarBaseButton))
            {
                return;
            }

            FlexToolBarBaseButton button = AssociatedElement as FlexToolBarBaseButton;
            object obj = null;

            if (button.Parent is Panel)
            {
                Panel grid = button.Parent as Panel;
                obj = grid.Parent;
            }

            // The SidePanel two levels up is preferred when the button sits in a Panel inside one;
            // otherwise the label joins the button's own Panel, and with neither it is not shown
            // or sized.
            if (obj != null && obj is SidePanel)
            {
                SidePanel sidePanel = obj as SidePanel;
                sidePanel.Children.Add(this);
            }
            else if (button.Parent != null && button.Parent is Panel)
            {
                Panel grid = button.Parent as Panel;
                grid.Children.Add(this);
            }
            else
            {
                return;
            }

            CalculateSize();
            TallaTorUtil.BringToFront(this);
        }

        internal void Hide()
        {
            if (DesignMode)
            {
                return;
            }

            TallaTorUtil.DisConnectFromParent(this);
        }

        /// <summary>
        /// Without text, a FlexToolBarBaseButton or non-empty button bounds, the label is left as
        /// it is. By default it is centred under the button and overlaps its bottom by 10: a
        /// 24-wide button at (100, 20) with 30 by 13 text gives a 36 by 19 label at left 94, top
        /// 34.
        /// </summary>
        protected void CalculateSize()
        {
            if (Text == null)
            {
                return;
            }

            if (AssociatedElement == null || !(AssociatedElement is FlexToolBarBaseButton))
            {
                return;
            }
            FlexToolBarBaseButton button = AssociatedElement as FlexToolBarBaseButton;
            Rect rectAssocFrameBounds = button.BoundsAtMDIFrame;
            if (rectAssocFrameBounds.IsEmpty)
            {
                return;
            }

            Typeface face = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            FormattedText text = new FormattedText(Text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, face, m_dFontSize, SystemColors.InfoTextBrush);
            text.TextAlignment = TextAlignment.Left;
            text.Trimming = TextTrimming.WordEllipsis;
            text.MaxLineCount = 1;
            double dWidth = text.Width + 6;
            double dHeight = text.Height + 6;
            double dLeft = rectAssocFrameBounds.Left + rectAssocFrameBounds.Width / 2 - dWidth / 2;
            double dTop = rectAssocFrameBounds.Bottom - 10;

            // On bottom toolbars the label sits above the button, overlapping its top by 10. On
            // left and right toolbars width and height swap for the rotated text, and the label is
            // centred vertically beside the button on the side away from the docked edge, again
            // overlapping by 10.
            if (button.Parent is FlexToolBar)
            {
                FlexToolBar flexToolBar = button.Parent as FlexToolBar;
                switch (flexToolBar.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dTop = rectAssocFrameBounds.Top + 10 - dHeight;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        dWidth = text.Height + 6;
                        dHeight = text.Width + 6;
                        dLeft = rectAssocFrameBounds.Right - 10;
                        dTop = rectAssocFrameBounds.Top + rectAssocFrameBounds.Height / 2 - dHeight / 2;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dWidth = text.Height + 6;
                        dHeight = text.Width + 6;
                        dLeft = rectAssocFrameBounds.Left + 10 - dWidth;
                        dTop = rectAssocFrameBounds.Top + rectAssocFrameBounds.Height / 2 - dHeight / 2;
                        break;
                }
            }
            
            SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, dHeight));
        }

        #region DependencyProperty Callback
        /// <summary>
        /// Static callbacks forward to virtual instance methods so subclasses can react to size
        /// changes; here both just set m_bSizeChanged.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is HotKeyLabel))
            {
                return;
            }

            HotKeyLabel hotKey = sender as HotKeyLabel;
            hotKey.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is HotKeyLabel))
            {
                return;
            }

            HotKeyLabel hotKey = sender as HotKeyLabel;
            hotKey.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
        }

        #endregion
    }    
}
