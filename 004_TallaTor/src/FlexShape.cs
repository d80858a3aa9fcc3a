using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TallaTor
{
    /// <summary>
    /// Base of the translucent docking previews drawn on the MDI frame while a panel, document or
    /// toolbar is dragged. It places itself in MDI frame coordinates and can slide from one
    /// rectangle to another; the subclasses draw the shape.
    /// </summary>
    [DesignTimeVisible(false)]
    internal abstract class FlexShape : FrameworkElement
    {
        /// <summary>
        /// Where the preview ends, in MDI frame coordinates.
        /// </summary>
        protected Rect m_rectTargetBoundsAtMDIFrame = Rect.Empty;
        /// <summary>
        /// Where the running slide started, in MDI frame coordinates.
        /// </summary>
        protected Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty;

        System.Threading.Timer m_AnimationTimer = null;
        int m_nAnimationStep = 0;
        int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;

        protected FlexShape()
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// A shape taken off its parent stops sliding, so a running slide cannot put it back.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            if (this.Parent == null)
                DestroyAnimationTimer();
        }

        /// <summary>
        /// A null parent detaches the shape from its current Panel; a non-null parent attaches it
        /// only if it is not already a child.
        /// </summary>
        internal void SetParent(Panel parent)
        {
            if (parent == null)
            {
                if (this.Parent != null && this.Parent is Panel)
                {
                    Panel panel = (Panel)this.Parent;
                    if (!panel.Children.Contains(this))
                        return;

                    panel.Children.Remove(this);
                }
            }
            else
            {
                if (parent.Children.Contains(this))
                    return;

                TallaTorUtil.DisConnectFromParent(this);
                parent.Children.Add(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Places the shape at the rectangle given in MDI frame coordinates. A shape without a
        /// parent is first put on the MDI frame. Rectangles with a NaN part are ignored.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsRectValid(rectNewBoundsAtMDIFrameCoord))
                return;

            if (this.Parent == null)
                TallaTorDockingManager.MDIParent.AddChild(this);

            Visual visualParent = this.Parent as Visual;
            if (visualParent == null)
                return;

            Point ptScreenCoord = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
                ptScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            Point ptLocationAtParent = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, ptScreenCoord);

            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            Arrange(new Rect(ptLocationAtParent, rectNewBoundsAtMDIFrameCoord.Size));
            InvalidateVisual();
        }

        /// <summary>
        /// Slides the shape from rectFrom to rectTo. An empty rectTo keeps the target given at
        /// construction; an empty rectFrom starts at the target, so the shape just appears there.
        /// </summary>
        internal void Animated(Rect rectFrom, Rect rectTo)
        {
            if (!rectTo.IsEmpty)
                m_rectTargetBoundsAtMDIFrame = rectTo;

            if (m_rectTargetBoundsAtMDIFrame.IsEmpty || !TallaTorUtil.IsRectValid(m_rectTargetBoundsAtMDIFrame))
                return;

            m_rectSourceBoundsAtMDIFrame = (rectFrom.IsEmpty || !TallaTorUtil.IsRectValid(rectFrom)) ? m_rectTargetBoundsAtMDIFrame : rectFrom;
            m_nAnimationStep = 0;

            SetBoundsAtMDIFrameCoord(m_rectSourceBoundsAtMDIFrame);

            CreateAnimationTimer();
        }

        /// <summary>
        /// Moves one step along the slide; the last step lands exactly on the target and stops the
        /// timer. Position and size are interpolated linearly: from x 0 to x 100, step 3 of 10
        /// gives x 30.
        /// </summary>
        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                m_nAnimationStep = value;
                if (m_nAnimationStep >= m_nMaxAnimationSteps)
                {
                    m_nAnimationStep = m_nMaxAnimationSteps;
                    DestroyAnimationTimer();
                    SetBoundsAtMDIFrameCoord(m_rectTargetBoundsAtMDIFrame);
                    return;
                }

                double dRatio = (double)m_nAnimationStep / m_nMaxAnimationSteps;
                Rect rectFrom = m_rectSourceBoundsAtMDIFrame;
                Rect rectTo = m_rectTargetBoundsAtMDIFrame;
                Rect rect = new Rect(
                    rectFrom.Left + (rectTo.Left - rectFrom.Left) * dRatio,
                    rectFrom.Top + (rectTo.Top - rectFrom.Top) * dRatio,
                    rectFrom.Width + (rectTo.Width - rectFrom.Width) * dRatio,
                    rectFrom.Height + (rectTo.Height - rectFrom.Height) * dRatio);
                SetBoundsAtMDIFrameCoord(rect);
            }
        }

        internal bool IsAnimating
        {
            get { return m_AnimationTimer != null; }
        }

        /// <summary>
        /// Keeps a running timer; a new slide only restarts the step.
        /// </summary>
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TimerCallback cb = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(cb);
            m_AnimationTimer.Change(10, 10);
        }

        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            m_AnimationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        /// <summary>
        /// Runs on a thread pool thread; the step is sent to the MDI frame dispatcher because it
        /// changes the layout.
        /// </summary>
        private void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                (Action)(() => { FlexShape.DoAnimation(this); }));
        }

        internal static void DoAnimation(FlexShape shape)
        {
            // A tick queued before the timer was destroyed is dropped.
            if (!shape.IsAnimating)
                return;

            shape.AnimationStep++;
        }
    }
}
