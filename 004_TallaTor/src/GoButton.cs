/*
 * Draws a circular button with a right-pointing triangle and raises Click when Return is pressed,
 * when the left button is released over it, or when the mouse leaves while the button is held.
 * Mouse enter and leave toggle Hit, which starts a thread-pool timer. Each tick posts DoAnimation
 * to the MDI parent's dispatcher, and DoAnimation moves AnimationStep up toward 30 or down toward
 * 0. Every step rebuilds both brushes with an alpha scaled to the step, then Refresh re-arranges
 * and invalidates the shape so OnRender repaints it. The timer is disposed once the step passes
 * either end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Xml.Serialization;
using TallaTor.SystemManager;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using TallaTor;
using System.Xml.Linq;
using System.Windows.Interop;

namespace TallaTor {
    [DesignTimeVisible(false)]
    internal class GoButton : Shape {
        /// <summary>
        /// Gives the class its own default style key and makes it focusable by default, so it can
        /// receive OnKeyDown for Return.
        /// </summary>
        static GoButton() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GoButton), new FrameworkPropertyMetadata(typeof(GoButton)));
            FocusableProperty.OverrideMetadata(typeof(GoButton), new UIPropertyMetadata(true));
        }
        public GoButton() {
            Initialize();
        }
        /// <summary>
        /// Virtual and called from the constructor, so an override runs before the derived
        /// constructor's body.
        /// </summary>
        protected virtual void Initialize() {
            Focusable = true;
            IsEnabled = true;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        /// <summary>
        /// The ellipse is built once, from Width and Height at first access, and later size changes
        /// do not rebuild it.
        /// </summary>
        protected override Geometry DefiningGeometry {
            get {
                if (m_Geometry == null) {
                    m_Geometry = new EllipseGeometry(new Rect(new Size(Width, Height)));
                }
                return m_Geometry;
            }
        }
        /// <summary>
        /// The point must be in MDI-frame coordinates, the same space as BoundsAtMDIFrame; the
        /// result is false when there is no parent or the bounds are empty.
        /// </summary>
        public virtual Boolean HitTest(Point ptMousePosAtMDIFrame) {
            if (Parent == null)
                return false;
            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return false;
            return rect.Contains(ptMousePosAtMDIFrame);
        }
        /// <summary>
        /// Reads the current mouse position itself, after checking that this element's bounds are
        /// valid.
        /// </summary>
        internal virtual Boolean HitTest() {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;
            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePos);
        }
        /// <summary>
        /// Nothing is drawn until both Width and Height are set; the ellipse is inset 4 on each
        /// side while pressed, 2 when not hovered, and not at all when hovered.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext) {
            if (double.IsNaN(Width))
                return;
            if (double.IsNaN(Height))
                return;
            Rect rect = new Rect(0, 0, Width, Height);
            if (LeftDown)
                rect.Inflate(-4, -4);
            else if (!Hit)
                rect.Inflate(-2, -2);
            Pen pen = new Pen(m_ForegroundBrush, 4);
            drawingContext.DrawEllipse(m_BackgroundBrush, pen, new Point(Width / 2, Height / 2), rect.Width / 2, rect.Height / 2);
            // The triangle's left edge is inset twice the padding so it sits visually centred. For
            // 40x40 and not hovered, rect is (2,2,36,36), giving points (22,12), (22,28) and
            // (28,20).
            Double padding = 10;
            Double leftX = rect.X + padding * 2;
            Double rightX = rect.Right - padding;
            Double topY = rect.Y + padding;
            Double bottomY = rect.Bottom - padding;
            Point wayPoint0 = new Point(leftX, topY);
            Point wayPoint1 = new Point(leftX, bottomY);
            Point wayPoint2 = new Point(rightX, (topY + bottomY) / 2);
            Point[] wayPoints = new Point[] { wayPoint0, wayPoint1, wayPoint2 };
            PathGeometry pathGeometry = TallaTorUtil.GetPolygonGeometry(wayPoints);
            Geometry geometry = pathGeometry;
            drawingContext.DrawGeometry(m_ForegroundBrush, null, geometry);
        }
        ClickEventhandler m_ClickEventhandler;
        /// <summary>
        /// Add and remove retry a compare-exchange until the field still holds the delegate they
        /// read, so concurrent subscribers do not overwrite each other's change.
        /// </summary>
        public event ClickEventhandler Click {
            add {
                ClickEventhandler prev;
                ClickEventhandler handler = m_ClickEventhandler;
                do {
                    prev = handler;
                    ClickEventhandler combined = (ClickEventhandler)System.Delegate.Combine(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange<ClickEventhandler>(ref m_ClickEventhandler, combined, prev);
                } while (handler != prev);
            }
            remove {
                ClickEventhandler prev;
                ClickEventhandler handler = m_ClickEventhandler;
                do {
                    prev = handler;
                    ClickEventhandler removed = (ClickEventhandler)System.Delegate.Remove(prev, value);
                    handler = System.Threading.Interlocked.CompareExchange<ClickEventhandler>(ref m_ClickEventhandler, removed, prev);
                } while (handler != prev);
            }
        }
        Geometry m_Geometry = null;
        Boolean m_bHit;
        /// <summary>
        /// Only a real change starts the fade timer; setting the same value again does nothing.
        /// </summary>
        internal Boolean Hit {
            get { return m_bHit; }
            set {
                if (m_bHit == value)
                    return;
                m_bHit = value;
                AnimateHitItem();
            }
        }
        /// <summary>
        /// A disabled button never starts the timer, so its brushes keep their current alpha.
        /// </summary>
        internal void AnimateHitItem() {
            if (!IsEnabled)
                return;
            CreateAnimationTimer();
        }
        Boolean m_bLeftDown;
        /// <summary>
        /// Records a press so that a later release or leave raises Click once and then clears it.
        /// </summary>
        internal Boolean LeftDown {
            get {
                return m_bLeftDown;
            }
            set {
                if (m_bLeftDown == value)
                    return;
                m_bLeftDown = value;
            }
        }
        internal Rect Bounds {
            get {
                return TallaTorUtil.GetBounds(this);
            }
        }
        public virtual Rect BoundsAtMDIFrame {
            get {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Return) {
                HookupEvent();
                Refresh();
            }
            base.OnKeyDown(e);
        }
        protected override void OnMouseEnter(MouseEventArgs e) {
            Hit = true;
            Refresh();
            base.OnMouseEnter(e);
        }
        /// <summary>
        /// Leaving while pressed counts as completing the press: it clears LeftDown and raises
        /// Click.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e) {
            Hit = false;
            if (LeftDown) {
                LeftDown = false;
                HookupEvent();
            }
            Refresh();
            base.OnMouseLeave(e);
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            LeftDown = true;
            Refresh();
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            if (LeftDown) {
                LeftDown = false;
                HookupEvent();
            }
            Refresh();
            base.OnMouseLeftButtonUp(e);
        }
        /// <summary>
        /// Raises Click with a plain EventArgs and does nothing when there are no subscribers.
        /// </summary>
        private void HookupEvent() {
            if (m_ClickEventhandler != null) {
                EventArgs e = new EventArgs();
                m_ClickEventhandler(this, e);
            }
        }
        /// <summary>
        /// Skipped while the MDI parent is closing outside design mode, when the parent element is
        /// itself detached, or when the bounds are empty. Width and Height are pinned to the bounds
        /// for Arrange and then set back to NaN if they were unset, so automatic sizing is kept.
        /// </summary>
        internal void Refresh() {
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;
            if (Parent is FrameworkElement) {
                FrameworkElement elem = Parent as FrameworkElement;
                if (elem.Parent == null)
                    return;
            }
            Rect rect = Bounds;
            if (rect.IsEmpty)
                return;
            Boolean bIsWidthNaN = double.IsNaN(Width);
            Boolean bIsHeightNaN = double.IsNaN(Height);
            InvalidateMeasure();
            InvalidateVisual();
            Width = rect.Width;
            Height = rect.Height;
            Arrange(rect);
            if (bIsWidthNaN) Width = double.NaN;
            if (bIsHeightNaN) Height = double.NaN;
        }
        /// <summary>
        /// The number of steps a full fade takes, and the divisor used for alpha.
        /// </summary>
        protected Int32 m_nMaxAnimationSteps = 30;
        protected Timer m_AnimationTimer;
        /// <summary>
        /// Only one timer runs at a time. A change of Hit during a fade reuses it, because
        /// DoAnimation reads Hit on every tick and so reverses direction.
        /// </summary>
        internal void CreateAnimationTimer() {
            if (m_AnimationTimer != null)
                return;
            TimerCallback tc = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(tc);
            m_AnimationTimer.Change(FlexParameters.RefreshingAnimationInterval, FlexParameters.RefreshingAnimationInterval);
        }
        internal void DestroyAnimationTimer() {
            if (m_AnimationTimer == null)
                return;
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the step is posted to the dispatcher at Background
        /// priority instead of touching the element directly.
        /// </summary>
        internal void AnimationTimer_Elapsed(object sender) {
            if (m_AnimationTimer == null)
                return;
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { DoAnimation(this); })
                );
        }
        internal static void DoAnimation(GoButton button) {
            if (button.Hit)
                button.AnimationStep++;
            else
                button.AnimationStep--;
        }
        protected Int32 m_nAnimationStep;
        internal Int32 AnimationStep {
            get { return m_nAnimationStep; }
            // Stepping past either end disposes the timer and clamps the value. For example, step
            // 30 with Hit set becomes 31, the timer stops, and the step is stored as 30. The
            // brushes are rebuilt on every set.
            set {
                m_nAnimationStep = value;
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0) {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;
                }
                CreateBackgroundForAnimatedItem();
            }
        }
        /// <summary>
        /// Starts as half-opaque white for the outline and triangle, and a fully transparent grey
        /// fill.
        /// </summary>
        protected SolidColorBrush m_ForegroundBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));
        protected SolidColorBrush m_BackgroundBrush = new SolidColorBrush(Color.FromArgb(0, 128, 128, 128));
        /// <summary>
        /// Alpha is step*255/30 in integer maths. Step 15 gives 127: the fill gets 127 and the
        /// foreground stays at 128. Step 30 gives 255 for both. At 0, the fill goes transparent and
        /// the foreground returns to 128. RGB values are carried over from the previous brushes.
        /// </summary>
        internal virtual void CreateBackgroundForAnimatedItem() {
            Int32 nAnimationAlpha = m_nAnimationStep * 255 / m_nMaxAnimationSteps;
            if (nAnimationAlpha <= 0) {
                m_BackgroundBrush =
                   new SolidColorBrush(Color.FromArgb(0,
                        m_BackgroundBrush.Color.R, m_BackgroundBrush.Color.G, m_BackgroundBrush.Color.B));
                m_ForegroundBrush =
                  new SolidColorBrush(Color.FromArgb(128,
                      m_ForegroundBrush.Color.R, m_ForegroundBrush.Color.G, m_ForegroundBrush.Color.B));
            }
            else {
                m_BackgroundBrush =
                  new SolidColorBrush(Color.FromArgb((Byte)nAnimationAlpha,
                      m_BackgroundBrush.Color.R, m_BackgroundBrush.Color.G, m_BackgroundBrush.Color.B));
                m_ForegroundBrush =
                  new SolidColorBrush(Color.FromArgb((Byte)Math.Max(128, nAnimationAlpha),
                      m_ForegroundBrush.Color.R, m_ForegroundBrush.Color.G, m_ForegroundBrush.Color.B));
            }
            // Repaints with the new brushes, because OnRender reads these fields directly.
            Refresh();
        }
    }
}
