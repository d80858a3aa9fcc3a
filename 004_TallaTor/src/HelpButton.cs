/*
 * A round, focusable button that draws a help icon from a bitmap rendered once at construction.
 * Mouse and key handlers set the Hit and LeftDown flags and then call Refresh, which re-arranges
 * the button and redraws it. OnRender shrinks the image by 2 units per side when idle, draws it
 * full size on hover and shrinks it by 4 when pressed. Click is raised on Enter, on left-button
 * release after a press, and when the pointer leaves while the button is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Resources;
using System.Threading;
using TallaTor;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class HelpButton : Shape
    {
        #region Member Variables
        /// <summary>
        /// Backing delegate for the Click event; HookupEvent invokes it.
        /// </summary>
        private ClickEventhandler m_ClickEventhandler;
        private Geometry m_Geometry;
        private System.Windows.Media.Imaging.RenderTargetBitmap m_ContentImageSource;

        /// <summary>
        /// m_bHit is true while the pointer is over the button; m_bLeftDown is true from a left
        /// press until release or pointer exit.
        /// </summary>
        bool m_bHit;
        bool m_bLeftDown;
        #endregion
        #region Public Interface
        public event ClickEventhandler Click
        {
            add
            {
                ClickEventhandler handler = m_ClickEventhandler;
                ClickEventhandler prev;
                // Lock-free update: the combined delegate is written only if the field still holds
                // the value read, and otherwise the loop retries with the newer value, so
                // concurrent subscribers are not lost.
                do
                {
                    prev = handler;
                    ClickEventhandler next = (ClickEventhandler)Delegate.Combine(prev, value);
                    handler = Interlocked.CompareExchange(ref m_ClickEventhandler, next, prev);
                } while (handler != prev);
            }
            remove
            {
                ClickEventhandler handler = m_ClickEventhandler;
                ClickEventhandler prev;
                do
                {
                    prev = handler;
                    ClickEventhandler next = (ClickEventhandler)Delegate.Remove(prev, value);
                    handler = Interlocked.CompareExchange(ref m_ClickEventhandler, next, prev);
                } while (handler != prev);
            }
        }
        #endregion
        #region Construction
        public HelpButton()
        {
            this.Initialize();
        }

        static HelpButton()
        {
            // Focusable defaults to true for this type, and Initialize also sets it on each
            // instance.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton), new FrameworkPropertyMetadata(typeof(HelpButton)));
            FocusableProperty.OverrideMetadata(typeof(HelpButton), new UIPropertyMetadata(true));
        }

        protected virtual void Initialize()
        {
            this.Focusable = true;
            this.IsEnabled = true;

            // Requires TallaTorDockingManager.MDIParent to exist already, because the image is
            // sized from that window's DPI.
            this.CreateContentImageSource();
        }
        #endregion
        #region Public Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        #endregion
        #region Public Methods
        protected override Geometry DefiningGeometry
        {
            get
            {
                // The ellipse is built on first read from the Width and Height at that moment and
                // is then cached, so it keeps that size.
                if (m_Geometry == null)
                {
                    m_Geometry = (Geometry)(new EllipseGeometry(new Rect(new Size(this.Width, this.Height))));
                }
                return m_Geometry;
            }
        }

        /// <summary>
        /// Returns false when there is no parent or the bounds are empty; otherwise it tests the
        /// point against the button's bounds in MDI-frame coordinates.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
            {
                return false;
            }

            Rect rect = this.BoundsAtMDIFrame;
            if (rect.IsEmpty)
            {
                return false;
            }

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Validates the bounds first, then tests the current mouse position converted to MDI-frame
        /// coordinates.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return this.HitTest(ptMousePosAtMDIFrame);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Without a concrete size no draw rectangle can be formed, so nothing is drawn.
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height)) return;

            // A transparent fill still takes part in WPF hit testing, which lets the round area
            // receive mouse input.
            drawingContext.DrawGeometry(Brushes.Transparent, null, m_Geometry);

            Rect rectDraw = new Rect(0, 0, this.Width, this.Height);
            // For a 24x24 button, a pressed button draws the image at (4,4) as 16x16. An idle
            // button draws it at (2,2) as 20x20. A hovered button that is not pressed draws the
            // full 24x24.
            if (this.LeftDown)
            {
                rectDraw.Inflate(-4, -4);
            }
            else if (!this.Hit)
            {
                rectDraw.Inflate(-2, -2);
            }
            drawingContext.DrawImage(m_ContentImageSource, rectDraw);
        }

        internal bool Hit
        {
            get { return m_bHit; }
            set
            {
                // The setters only store the flag; the redraw comes from the Refresh call the
                // handlers make afterwards.
                if (m_bHit == value)
                {
                    return;
                }
                m_bHit = value;
            }
        }

        internal bool LeftDown
        {
            get { return m_bLeftDown; }
            set
            {
                if (m_bLeftDown == value)
                {
                    return;
                }
                m_bLeftDown = value;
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
                return TallaTorUtil.GetBoundsAtMDIFrame(this, this.DesignMode);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter acts as a click, raising Click with no mouse press involved.
                this.HookupEvent();
                this.Refresh();
            }

            base.OnKeyDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.Hit = true;
            this.Refresh();

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Hit = false;
            // Leaving while pressed clears the press and still raises Click.
            if (this.LeftDown)
            {
                this.LeftDown = false;
                this.HookupEvent();
            }
            this.Refresh();

            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.LeftDown = true;
            this.Refresh();

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Click is raised only when the press began on this button, so a release that arrives
            // without a prior press does nothing beyond a redraw.
            if (this.LeftDown)
            {
                this.LeftDown = false;
                this.HookupEvent();
            }
            this.Refresh();

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Invokes every Click subscriber with this button as sender and an empty EventArgs;
        /// nothing happens when there are none.
        /// </summary>
        private void HookupEvent()
        {
            if (this.m_ClickEventhandler != null)
            {
                EventArgs eh = new EventArgs();
                this.m_ClickEventhandler(this, eh);
            }
        }

        /// <summary>
        /// Skips all work while the MDI parent is closing (outside design mode), when the parent
        /// element has no parent of its own, or when the bounds are empty.
        /// </summary>
        internal void Refresh()
        {
            if (!this.DesignMode)
            {
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                {
                    return;
                }
            }

            if (this.Parent is FrameworkElement)
            {
                {
                    FrameworkElement c = this.Parent as FrameworkElement;
                    if (c.Parent == null)
                    {
                        return;
                    }
                }
            }

            Rect rect = this.Bounds;
            if (rect.IsEmpty)
            {
                return;
            }

            // Remembers which dimensions were unset, so the fixed size used for Arrange can be
            // reverted to NaN and automatic sizing kept.
            bool bWidthNaN = double.IsNaN(this.Width);
            bool bHeightNaN = double.IsNaN(this.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();

            this.Width = rect.Width;
            this.Height = rect.Height;
            this.Arrange(rect);

            if (bWidthNaN)
            {
                this.Width = double.NaN;
            }
            if (bHeightNaN)
            {
                this.Height = double.NaN;
            }
        }

        /// <summary>
        /// Paints the help icon through an ImageBrush clipped to a rounded rectangle of radius 8,
        /// then renders that drawing into a bitmap at the MDI parent window's DPI. At 144 DPI, a
        /// 32x32 icon gives a ceil(32*144/96) = 48-pixel square bitmap tagged 144 DPI, so it still
        /// measures 32 units.
        /// </summary>
        internal void CreateContentImageSource()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            Uri uri = TallaTorUtil.GetHelpIcon();
            ImageSource imgSrc = System.Windows.Media.Imaging.BitmapFrame.Create(uri);

            ImageBrush imgBrush = new ImageBrush(imgSrc);
            imgBrush.Stretch = Stretch.Fill;
            RectangleGeometry rectG = new RectangleGeometry(new Rect(0, 0, imgSrc.Width, imgSrc.Height), 8, 8);

            drawingContext.DrawGeometry(imgBrush, null, rectG);
            // The drawing context must be closed before Render, or the visual has no committed
            // content to render.
            drawingContext.Close();

            IntPtr desk = Win32Functions.GetWindowDC(TallaTorDockingManager.MDIParent.Handle);
            int fLogPixelsX = Win32Functions.GetDeviceCaps(desk, Win32Functions.LOGPIXELSX);
            int fLogPixelsY = Win32Functions.GetDeviceCaps(desk, Win32Functions.LOGPIXELSY);
            // The DC obtained with GetWindowDC is released once both DPI values have been read.
            Win32Functions.ReleaseDC(TallaTorDockingManager.MDIParent.Handle, desk);

            this.m_ContentImageSource = new System.Windows.Media.Imaging.RenderTargetBitmap((int)Math.Ceiling(imgSrc.Width * fLogPixelsX / 96.0),
                (int)Math.Ceiling(imgSrc.Height * fLogPixelsY / 96.0), fLogPixelsX, fLogPixelsY, System.Windows.Media.PixelFormats.Pbgra32);
            this.m_ContentImageSource.Render(drawingVisual);
        }
        #endregion
    }
}
