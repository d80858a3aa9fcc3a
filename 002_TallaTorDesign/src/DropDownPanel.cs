/*
 * A WPF panel that paints itself as a goldenrod rectangle and lets the user drag its bottom edge
 * to change its height. Other code forwards mouse events to MouseLeftButtonDownOnMe, MouseMoveOnMe
 * and MouseLeftButtonUpOnMe, in that order. Those three methods share the left-down flag, the
 * resize flag, the starting height and the starting point. In design mode, Arrange records the
 * arranged rectangle and the Width and Height callbacks keep it in step, so Bounds can return it
 * when the parent is not a TallaTor class type. SetBounds and SetBoundsAtScreenCoord size and
 * place the panel through Arrange, with screen conversions done by TallaTorUtil.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace TallaTor.Design
{
    [DesignTimeVisible(true)]
    public class DropDownPanel : Panel
    {
        static DropDownPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownPanel), new FrameworkPropertyMetadata(typeof(DropDownPanel)));
            FrameworkElement.FocusableProperty.OverrideMetadata(typeof(DropDownPanel), new UIPropertyMetadata(true));
            // Width and Height changes are routed to static callbacks, which forward them to the
            // overridable instance handlers further down.
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(DropDownPanel), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(DropDownPanel), new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        #region LifeCycle
        public DropDownPanel()
        {
            Focusable = true;
            IsEnabled = true;
            Opacity = 1.0;
        }

        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Drawing is skipped while Width or Height is NaN (left on Auto), because the rectangle is
        /// built from the explicit size and not from the arranged size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return;
            SolidColorBrush brush = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawRectangle(brush, null, new Rect(0, 0, this.Width, this.Height));
        }
        #endregion

        #region Sizing and Bounds

        /// <summary>
        /// This method hides UIElement.Arrange and does not override it, so the rectangle is
        /// recorded only when the call goes through a DropDownPanel reference, as SetBounds does.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;

            base.Arrange(finalRect);
        }

        /// <summary>
        /// Before the first recording Arrange, the design-mode branch returns Rect.Empty.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
                {
                    return m_rectBounds;
                }

                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Width and Height are set before Arrange. In design mode their callbacks patch the stored
        /// rectangle's size, and then Arrange replaces the whole rectangle, location included.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (rectBounds.IsEmpty)
                return;

            if ((null == VisualParent) ||
                !(VisualParent is Visual))
            {
                return;
            }

            if (rectBounds.IsEmpty ||
                double.IsNaN(rectBounds.Left) ||
                double.IsNaN(rectBounds.Top) ||
                double.IsNaN(rectBounds.Width) ||
                double.IsNaN(rectBounds.Height))
            {
                return;
            }

            // Returning early when the bounds are unchanged avoids resetting the size and running
            // Arrange again for the same rectangle.
            if (Bounds == rectBounds)
            {
                return;
            }

            Width = rectBounds.Width;
            Height = rectBounds.Height;

            Arrange(rectBounds);
        }
        
        internal virtual void SetBoundsAtScreenCoord(Rect rectNewBoundsAtScreenCoord)
        {
            if (null == this.Parent)
            {
                return;
            }

            Visual parent = this.Parent as Visual;
            // The location and the size are converted separately, the location relative to the
            // parent, and then applied through SetBounds with all of its checks.
            Point newLocation = TallaTorUtil.ConvertPointFromScreenCoord(parent, rectNewBoundsAtScreenCoord.TopLeft);
            Size size = TallaTorUtil.ConvertSizeFromScreenCoord(rectNewBoundsAtScreenCoord.Size);
            this.SetBounds(new Rect(newLocation, size));
        }

        internal void MouseMoveOnMe(MouseEventArgs e)
        {
            bool bAllowResize = DoesAllowResize(e);
            if (bAllowResize || m_bDuringResize)
            {
                if (m_bLeftDown)
                {
                    // On the first qualifying move, the height and the point are captured again,
                    // so the drag is measured from where the resize begins and not from where the
                    // button was pressed.
                    if (!m_bDuringResize)
                    {
                        m_dOriginalHeight = Height;
                        m_ptWhenLeftButtonDown = e.GetPosition(this);
                    }
                    Resize(e);
                }
            }
        }
        internal void MouseLeftButtonDownOnMe(MouseButtonEventArgs e)
        {
            m_bLeftDown = true;
            m_dOriginalHeight = Height;
            m_ptWhenLeftButtonDown = e.GetPosition(this);
        }
        internal void MouseLeftButtonUpOnMe(MouseButtonEventArgs e)
        {
            m_bLeftDown = false;
            m_bDuringResize = false;
        }

        /// <summary>
        /// Example: with Height 100, a pointer at Y 97 gives 3 and is allowed. A pointer at Y 94
        /// gives 6 and is refused, and one at Y 101 gives -1 and is refused. Once a resize has
        /// started, every position is allowed, so the drag continues after the pointer leaves the
        /// band.
        /// </summary>
        internal virtual bool DoesAllowResize(MouseEventArgs e)
        {
            if (m_bDuringResize)
            {
                return true;
            }

            Point mousePoint = e.GetPosition(this);

            // allow resize at the bottom
            if (Height - mousePoint.Y <= 5 && Height - mousePoint.Y >= 0)
            {
                return true;
            }

            return false;
        }

        private void Resize(MouseEventArgs e)
        {
            m_bDuringResize = true;

            Point mousePoint = e.GetPosition(this);

            // at bottom
            Height = Math.Max(0, m_dOriginalHeight + mousePoint.Y - m_ptWhenLeftButtonDown.Y);
        }

        public Rect BoundsAtScreen
        {
            get
            {
                if (null == VisualParent) return Rect.Empty;

                Point pointAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Rect rectAtScreen = new Rect(pointAtScreen, TallaTorUtil.ConvertSizeToScreenCoord(new Size(Width, Height)));
                // A NaN size (for example, Width left unset) gives Rect.Empty rather than a
                // rectangle with NaN values.
                if (double.IsNaN(rectAtScreen.Width) || double.IsNaN(rectAtScreen.Height))
                {
                    return Rect.Empty;
                }
                return rectAtScreen;
            }
        }
        
        public virtual bool HitTest()
        {
            if (null == VisualParent) return false;

            Point pos = Mouse.GetPosition(this);
            Rect rect = new Rect(0, 0, Width, Height);
            // a little more sensitive to the upper and lower boundary
            rect.Inflate(0, 5);
            return rect.Contains(pos);
        }

        internal bool DuringResize
        {
            get
            {
                return m_bDuringResize;
            }
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Senders of any other type are ignored, and the cast result is used only after this
            // check.
            if (!(sender is DropDownPanel))
            {
                return;
            }
            DropDownPanel panel = sender as DropDownPanel;
            panel.WidthChangedEvent();
        }
        protected virtual void WidthChangedEvent()
        {
            // In design, just drag to the existing code behind state will change, then the displayed size of the 
            // control does not change, need to handle separately, or can not in design the drag and then change
            // the control size.
            if (!DesignMode || m_rectBounds.IsEmpty)
                return;
            // Only the width is copied, so the recorded location and height are kept.
            m_rectBounds.Width = this.Width;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DropDownPanel))
            {
                return;
            }
            DropDownPanel panel = sender as DropDownPanel;
            panel.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            // In design, just drag to the existing code behind state will change, then the displayed size of the 
            // control does not change, need to handle separately, or can not in design the drag and then change
            // the control size.
            if (!DesignMode || m_rectBounds.IsEmpty)
                return;
            // Only the height is copied, so the recorded location and width are kept.
            m_rectBounds.Height = this.Height;
        }

        #endregion

        /// <summary>
        /// This flag is set on button press and cleared on release, and a resize can start only
        /// while it is set.
        /// </summary>
        private bool m_bLeftDown = false;
        /// <summary>
        /// This flag is set by Resize and cleared only on button release.
        /// </summary>
        private bool m_bDuringResize = false;
        /// <summary>
        /// The start point is NaN until the first press or the first resize move records it.
        /// </summary>
        private Point m_ptWhenLeftButtonDown = new Point(Double.NaN, Double.NaN);
        /// <summary>
        /// The rectangle is empty until the first Arrange through this class, and the size
        /// callbacks leave it alone while it is empty.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
        private double m_dOriginalHeight = Double.NaN;
    }

}
