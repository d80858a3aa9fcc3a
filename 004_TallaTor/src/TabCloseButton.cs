/*
 * Draws a small close button as a WPF Shape: a rectangle filled with a fading gradient, then an X
 * on top. Mouse entry sets Hit, which starts a thread-pool timer ticking every 15 ms. Each tick
 * posts DoAnimation to the MDI parent's dispatcher, which moves AnimationStep up toward 30 while
 * hovered or down toward 0 after leaving. Every step rebuilds the brush's alpha and calls Refresh,
 * and the timer stops once the step leaves that range. Pressing and releasing the left button over
 * it, or pressing Enter, raises Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using TallaTor.SystemManager;
using System.Windows.Threading;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class TabCloseButton : Shape
    {
        #region members

        ClickEventhandler ClickEvent;
        Color m_clrHitItemBegin = Colors.Transparent;
        Color m_clrHitItemEnd = Colors.Transparent;
        Color m_clrHitItemMiddle = Colors.Transparent;

        Geometry m_Geometry = null;
        bool m_bHit = false;
        bool m_bLeftDown = false;
        /// <summary>
        /// Non-null only while an animation runs; CreateAnimationTimer and DestroyAnimationTimer
        /// use it as the running flag.
        /// </summary>
        System.Threading.Timer m_AnimationTimer = null;
        int m_nAnimationStep = 0;
        Brush m_brsAnimatedBrush = null;
        /// <summary>
        /// Stays NaN until AnimateHitItem stores the gradient direction, which it does before
        /// starting the timer.
        /// </summary>
        Point m_ptStartPoint = new Point(double.NaN, double.NaN);
        Point m_ptEndPoint = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Upper bound of AnimationStep. Alpha is step * 255 / this value, so 30 steps at 15 ms
        /// fade in over roughly 450 ms.
        /// </summary>
        int m_nMaxAnimationSteps = 30;

        #endregion

        #region events

        public event ClickEventhandler Click
        {
            add
            {
                ClickEvent += value;
            }
            remove
            {
                ClickEvent -= value;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Both arguments are ignored; the result is the same as the parameterless constructor.
        /// </summary>
        public TabCloseButton(FrameworkElement parent, CAPTION_BUTTONS_ID nButtonID)
        {
            Initialize();
        }

        public TabCloseButton()
        {
            Initialize();
        }

        static TabCloseButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TabCloseButton),
                new FrameworkPropertyMetadata(typeof(TabCloseButton)));

            // Focusable defaults to true through metadata, so the button can take keyboard focus
            // and receive the Enter key in OnKeyDown.
            UIElement.FocusableProperty.OverrideMetadata(typeof(TabCloseButton), new UIPropertyMetadata(true));
        }

        protected virtual void Initialize()
        {
            this.Focusable = true;
            this.IsEnabled = true;
        }
        #endregion

        #region public properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
               return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
            }
        }

        #endregion

        #region protected method

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Built once from Width and Height at first access and then cached, so a later
                // size change leaves the ellipse at its first size.
                if (m_Geometry == null)
                {
                    m_Geometry = new EllipseGeometry(new Rect(new Size(this.Width, this.Height)));
                }

                return m_Geometry;
            }
        }

        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            // A detached button never hits. The point must be in MDI frame coordinates, the same
            // space BoundsAtMDIFrame reports.
            if (this.Parent == null)
            {
                return false;
            }

            Rect rectBoundsAtMDIFrame = BoundsAtMDIFrame;

            if (rectBoundsAtMDIFrame.IsEmpty)
            {
                return false;
            }

            return rectBoundsAtMDIFrame.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            // Checks bounds validity before reading the mouse, then delegates to the point
            // overload with the current mouse position in MDI frame coordinates.
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptMousePosAtMDIFrame);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // An auto-sized button (NaN width or height) draws nothing, because both the rectangle
            // and the X need explicit sizes.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
            {
                return;
            }

            Rect rectBounds = new Rect(0, 0, this.Width, this.Height);

            if (LeftDown)
            {
                // Pressed look: the fill shrinks by one pixel on each side, so 16 by 16 becomes 14
                // by 14 at (1,1). A null animated brush fills nothing.
                rectBounds.Inflate(-1,-1);
                drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rectBounds);
            }
            else
            {
                drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rectBounds);
            }
            DrawSymbol(drawingContext);
        }

        protected virtual void DrawSymbol(DrawingContext drawingContext)
        {
            Brush brush;

            LinearGradientBrush brsGradient = new LinearGradientBrush();
            brush = brsGradient;            
            
            Color clrBegin = Colors.Gray;

            Color clrEND = Colors.Black;

            // The gradient runs from gray at the bottom-right of each stroke's bounding box to
            // black at its top-left, in relative brush coordinates.
            brsGradient.StartPoint = new Point(1, 1);
            brsGradient.EndPoint = new Point(0, 0);
            brsGradient.GradientStops.Add(new GradientStop(clrBegin, 0));
            brsGradient.GradientStops.Add(new GradientStop(clrEND, 1));
            
            // The pressed state pulls both ends of each stroke one more pixel inward. On a 16 by
            // 16 button the diagonal runs from (3,3) to (13,13) normally and from (4,4) to (12,12)
            // when pressed.
            double dAddSize = LeftDown ? 1 : 0;
    
            Pen pen = new Pen(brush, 1);
            Point ptPoint1 = new Point(3 + dAddSize, 3 + dAddSize);
            Point ptPoint2 = new Point(this.Width - 3 - dAddSize, this.Height - 3 - dAddSize);
            drawingContext.DrawLine(pen, ptPoint1, ptPoint2);

            ptPoint1 = new Point(this.Width - 3 - dAddSize, 3 + dAddSize);
            ptPoint2 = new Point(3 + dAddSize, this.Height - 3 - dAddSize);
            drawingContext.DrawLine(pen, ptPoint1, ptPoint2);
        }

        #endregion

        #region input processing

        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                // Setting the same value is ignored, so repeated enter events do not restart the
                // animation. Each real change, on or off, calls AnimateHitItem, and DoAnimation
                // reads Hit on each tick to pick the direction.
                if (m_bHit == value)
                {
                    return;
                }
                m_bHit = value;

                AnimateHitItem();
            }
        }

        internal bool LeftDown
        {
            get
            {
                return m_bLeftDown;
            }
            set
            {
                m_bLeftDown = value;
            }
        }
        #endregion

        #region bounds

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
        #endregion

        #region input overrides

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                HookupEvent();
                Refresh();
            }
            base.OnKeyDown(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {            
            Hit = true;

            Refresh();

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {         
            // Clearing LeftDown here means a press that is dragged off the button and released
            // elsewhere raises no Click.
            LeftDown = false;

            Hit = false;

            Refresh();

            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LeftDown = true;

            Refresh();

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Click fires only if a press began over the button and the pointer has not left
            // since.
            if (LeftDown)
            {
                HookupEvent();
            }
            
            Refresh();

            base.OnMouseLeftButtonUp(e);
        }

        internal void SetParent(Panel parent)
        {
            if (parent == null)
            {
                if (this.Parent != null && this.Parent is Panel)
                {
                    Panel panel = this.Parent as Panel;

                    if (!panel.Children.Contains(this))
                    {
                        return;
                    }
                    panel.Children.Remove(this);
                }
            }
            else
            {
                // Adding does not detach the button from a previous parent first. WPF rejects an
                // element that already has a parent, so to move the button, call with null first.
                if (parent.Children.Contains(this))
                {
                    return;
                }

                parent.Children.Add(this);
            }
        }
        #endregion

        #region event process
        private void HookupEvent()
        {
            if (ClickEvent != null)
            {
                EventArgs e = new EventArgs();
                ClickEvent(this, e);
            }
        }
        #endregion

        #region painting 
        internal void Refresh()
        {
            // Skips all work while the MDI parent is closing, except in the designer, where
            // MDIParent is not consulted at all.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            FrameworkElement fme;
            if (this.Parent is FrameworkElement)
            {
                fme = this.Parent as FrameworkElement;

                if (fme.Parent == null)
                {
                    return;
                }
            }

            Rect rectBounds = Bounds;

            if (rectBounds.IsEmpty)
            {
                return;
            }

            // Width and Height are set to the bounds only so that Arrange gets an explicit size.
            // The flags remember whether they were NaN so auto-sizing can be restored: a NaN width
            // becomes 16 for the Arrange call and NaN again after it.
            bool bInvalidWidth = double.IsNaN(this.Width);
            bool bInvalidHeight = double.IsNaN(this.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;
            this.Arrange(rectBounds);
           
            if (bInvalidWidth)
            {
                this.Width = double.NaN;
            }
            if (bInvalidHeight)
            {
                this.Height = double.NaN;
            }
        }

        internal virtual void AnimateHitItem()
        {
            Point ptStart = new Point(0.5, 0);
            Point ptEnd = new Point(0.5, 1);
            AnimateHitItem(Colors.Gold, Colors.LightGoldenrodYellow, Colors.Goldenrod, ptStart, ptEnd);
        }

        internal void AnimateHitItem(Color clrBegin, Color clrMiddle, Color clrEnd, Point ptStart, Point ptEnd)
        {
            // A disabled button keeps its current step and brush, and no timer starts.
            if (!IsEnabled)
            {
                return;
            }
            m_clrHitItemBegin = clrBegin;
            m_clrHitItemMiddle = clrMiddle;
            m_clrHitItemEnd = clrEnd;
            m_ptStartPoint = ptStart;
            m_ptEndPoint = ptEnd;

            // Colours are stored before the timer starts, so the first tick already builds the
            // brush from them. If a timer is already running it is reused and only the colours
            // change.
            CreateAnimationTimer();
        }

        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
            {
                return;
            }

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(timerDelegate);

            // Due time and period are both RefreshingAnimationInterval (15 ms); the callback runs
            // on a thread-pool thread, not the UI thread.
            m_AnimationTimer.Change(FlexParameters.RefreshingAnimationInterval, FlexParameters.RefreshingAnimationInterval);
        }

        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        internal void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            // UI work cannot run on the timer thread, so each tick is posted at Background
            // priority to the MDI parent's dispatcher. A tick already queued when the timer stops
            // still runs DoAnimation, and the clamping in AnimationStep absorbs it.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() =>
                {                    
                    DoAnimation(this);
                }));            
        }

        static internal void DoAnimation(TabCloseButton button)
        {
            if (button.Hit)
            {
                button.AnimationStep++;
            }
            else
            {
                button.AnimationStep--;
            }

            return;
            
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

                // Going out of range ends the animation. Step 31 destroys the timer and is clamped
                // back to 30, leaving the full-alpha brush from step 30 in place. Step -1 clamps
                // to 0, after step 0 has already cleared the brush. These clamping calls do not
                // rebuild the brush.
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

                    return;
                }

                CreateBackgroundForAnimatedItem();
            }
        }

        internal void CreateBackgroundForAnimatedItem()
        {
            // Integer math: step 15 gives 15 * 255 / 30 = 127 and step 30 gives 255. Step 0 gives
            // 0, which drops the brush so only the X is drawn.
            int nAlpha = m_nAnimationStep * 255 / m_nMaxAnimationSteps;
            if (nAlpha <= 0)
            {
                m_brsAnimatedBrush = null;
            }
            else
            {
                LinearGradientBrush brsLinearGradient = new LinearGradientBrush();
                Color clrBegin = Color.FromArgb((byte)nAlpha, m_clrHitItemBegin.R, m_clrHitItemBegin.G, m_clrHitItemBegin.B);
                Color clrEnd = Color.FromArgb((byte)nAlpha, m_clrHitItemEnd.R, m_clrHitItemEnd.G, m_clrHitItemEnd.B);
                Color clrMiddle = Color.FromArgb((byte)nAlpha, m_clrHitItemMiddle.R, m_clrHitItemMiddle.G, m_clrHitItemMiddle.B);

                brsLinearGradient.StartPoint = m_ptStartPoint;
                brsLinearGradient.EndPoint = m_ptEndPoint;
                brsLinearGradient.GradientStops.Add(new GradientStop(clrBegin, 0));
                brsLinearGradient.GradientStops.Add(new GradientStop(clrMiddle, 0.5));
                brsLinearGradient.GradientStops.Add(new GradientStop(clrEnd, 1));
                    
                m_brsAnimatedBrush = brsLinearGradient;
            }
            // Refresh re-arranges and invalidates the visual, so OnRender paints with the new
            // brush.
            Refresh();

        }
        #endregion
    }
}
