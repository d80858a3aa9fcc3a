/*
 * Base panel for docking symbol controls: a transparent panel carrying a symbol ID and selection
 * flag, with helpers to place itself in local or MDI-frame coordinates. All instances share one
 * static System.Timers.Timer. Each 50 ms tick is marshalled to the MDI parent's dispatcher,
 * advances a shared animation index that cycles from 0 to 48, and calls the virtual
 * DoAnimation(int) on every registered symbol control that is parented and visible. Subclasses
 * override DoAnimation and use the protected shapes, colors and center ratio. Width and Height
 * changes set a flag that forces the next bounds setter to re-arrange, and Arrange clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    class BaseDockingSiteControl : Panel
    {
        /// <summary>
        /// Which docking symbol this control represents; UNKNOWN when the parameterless constructor
        /// is used.
        /// </summary>
        protected FLEX_DOCKING_SYMBOL_CONTROL_ID m_nSymbolID;

        protected bool m_bSelected;

        /// <summary>
        /// Set by the Width and Height callbacks and cleared by Arrange. While true, SetBounds and
        /// SetBoundsAtMDIFrameCoord re-arrange even when the bounds already match.
        /// </summary>
        private bool m_bSizeChanged = false;

        /// <summary>
        /// Ten shared colors available to subclasses.
        /// </summary>
        internal static readonly Color[] m_ColorIDs = 
        {
            Colors.Red, Colors.Green, Colors.Blue, Colors.Snow,
            Colors.Black, Colors.Orange, Colors.Cyan, Colors.Purple,
            Colors.SpringGreen, Colors.Tan
        };

        /// <summary>
        /// One timer shared by every instance, created by CreateTimer and torn down by
        /// DestroyTimer.
        /// </summary>
        private static System.Timers.Timer m_Timer = null;
        // Using a DependencyProperty as the backing store for Animation.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty m_nAnimation;

        /// <summary>
        /// Shared frame counter from 0 to 48. It is written through AnimationIndex so the center
        /// ratio stays in step.
        /// </summary>
        protected static int m_nAnimationIndex = 0;

        protected Shape m_FirstTab;
        protected Shape m_SecondTab;
        protected Shape m_ThirdTab;
        protected Shape m_Shape;

        /// <summary>
        /// AnimationIndex / 48, ranging 0.0 to 1.0; index 12 gives 0.25. Not updated while the main
        /// center symbol is the current docking ID.
        /// </summary>
        protected static float m_fCenterRatio = 0;

        /// <summary>
        /// Constructor for the BaseDockingSiteControl.
        /// </summary>
        public BaseDockingSiteControl()
        {
            m_nSymbolID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;

            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        public BaseDockingSiteControl(FLEX_DOCKING_SYMBOL_CONTROL_ID nSymbolID)
        {
            m_nSymbolID = nSymbolID;

            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        static BaseDockingSiteControl()
        {

            FrameworkElement.WidthProperty.OverrideMetadata(typeof(BaseDockingSiteControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(BaseDockingSiteControl),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDockingSiteControl), new FrameworkPropertyMetadata(typeof(BaseDockingSiteControl)));

            
            // AffectsRender makes any change of Animation trigger a re-render; the default is 0.
            FrameworkPropertyMetadata m =

            new FrameworkPropertyMetadata(
            0, FrameworkPropertyMetadataOptions.AffectsRender);

            // Registered as an attached property but read and written through the instance
            // Animation wrapper.
            m_nAnimation =

            DependencyProperty.RegisterAttached("Animation",
            typeof(int), typeof(BaseDockingSiteControl),m);
        }

        /// <summary>
        /// The timer is static, so cleaning up one control stops animation for all of them until
        /// CreateTimer runs again.
        /// </summary>
        protected virtual void CleanUp()
        {
            DestroyTimer();
        }

        internal int Animation
        {
            get
            {
                return ((int)GetValue(m_nAnimation));
            }
            set
            {
                SetValue(m_nAnimation,value);
            }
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

        internal static void CreateTimer()
        {
            // A second call while a timer exists does nothing and leaves the index where it is.
            if (null != m_Timer) return;

            // Each new timer restarts the cycle from index 0.
            AnimationIndex = 0;

            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed +=new System.Timers.ElapsedEventHandler(TimerTick);
            // 50 ms per tick, so a full cycle of 49 index values takes about 2.45 seconds.
            m_Timer.Interval = 50;

            // A newly created timer is not yet enabled, so Start runs here.
            if (!m_Timer.Enabled)
            {
                m_Timer.Start();
            }
        }

        internal static void DestroyTimer()
        {
            if (null == m_Timer) return;

            if (m_Timer.Enabled)
            {
                m_Timer.Stop();
            }

            // Unhooks the handler before disposing; nulling the field lets CreateTimer build a
            // fresh timer.
            m_Timer.Elapsed -= TimerTick;
            m_Timer.Dispose();
            m_Timer = null;
        }

        internal static void TimerTick(object sender,System.Timers.ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so the work is run on the MDI parent's UI
            // thread. Invoke at Send priority blocks the timer thread until DoAnimation finishes.
            TallaTorDockingManager.MDIParent.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                new System.Action(() => 
                {
                    DoAnimation();
                }));
        }

        internal static void DoAnimation()
        {
            // Wraps from 48 back to 0, so after a reset the sequence runs 1, 2, …, 48, 0, 1.
            if(AnimationIndex >=48)
                AnimationIndex = 0;
            else
                AnimationIndex++;

            foreach (FLEX_DOCKING_SYMBOL_CONTROL_ID id in TallaTorDockingManager.m_symBolControlIDs)
            {
                BaseDockingSiteControl dockingSymbol = TallaTorDockingManager.GetDockingSymbolControl(id);

                // Controls that are not created, not attached to a parent or not visible are
                // skipped.
                if(null !=dockingSymbol &&
                   null !=dockingSymbol.Parent && 
                   dockingSymbol.Visibility == Visibility.Visible)
                    dockingSymbol.DoAnimation(AnimationIndex);
            }
        }

        /// <summary>
        /// Does nothing here; subclasses draw the frame for the given index.
        /// </summary>
        internal virtual void DoAnimation(int nAnimationIndex)
        {

        }

        public virtual FLEX_DOCKING_SYMBOL_CONTROL_ID SymBolID
        {
            get
            {
                return m_nSymbolID;
            }

            set
            {
                m_nSymbolID = value;
            }
        }

        public virtual bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                if (m_bSelected == value) return;
                m_bSelected = value;
            }
        }

        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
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

            return rectBounds.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            // Returns false when the control has no valid bounds, before the mouse position is
            // read.
            if (!TallaTorUtil.IsBoundsValid(this)) return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            return this.HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Hides FrameworkElement.Parent with a virtual property, so subclasses can change the
        /// parent seen by HitTest and the bounds setters.
        /// </summary>
        public virtual DependencyObject Parent
        {
            get
            {
                return base.Parent;
            }
        }
        

        internal static int AnimationIndex
        {
            get
            {
                return m_nAnimationIndex;
            }
            set
            {
                m_nAnimationIndex = value;

                // While the main center symbol is active, the ratio keeps its last value instead
                // of following the index.
                if (TallaTorDockingManager.DockingID != FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER)
                {
                    m_fCenterRatio = ((float)m_nAnimationIndex) / 48.0f;
                }
            }
        }

        public virtual void BringToFront()
        {
            TallaTorUtil.BringToFront(this);
        }

        public Point LocationAtMDIFrame
        {
            get
            {
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    // A NaN point marks a control without valid bounds.
                    return new Point(Double.NaN, Double.NaN);
                }

                // Converts the local origin to the screen, then from the screen into MDI-frame
                // coordinates.
                Point pnt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Point ptAfter = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pnt);

                return ptAfter;
            }
            set
            {
                if (null == this.Parent || !(this.Parent is Visual))
                {
                    return;
                }

                // Setting the same location is a no-op; otherwise the current Width and Height are
                // kept and only the position moves.
                if (this.LocationAtMDIFrame == value) return;

                Point ptAfter = value;

                SetBoundsAtMDIFrameCoord(new Rect(ptAfter, new Size(this.Width, this.Height)));
            }
        }

        public Rect Bounds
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
        /// <summary>
        /// Hides UIElement.Arrange so every arrange made through this class clears the pending
        /// size-change flag.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;

            base.Arrange(finalRect);
        }

        public void SetBounds(Rect rectBounds)
        {
            // Empty, NaN or not-yet-arrangeable targets are ignored, as is a control without a
            // Visual parent.
            if (rectBounds.IsEmpty) return;

            if (null == this.Parent || !(this.Parent is Visual))
            {
                return;
            }

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                    Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) ||
                    Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
            {
                return;
            }

            // Skips re-layout only when the bounds match, no size change is pending, the initial
            // measure has passed and the arrange is still valid.
            if (this.Bounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid) return;

            // Setting Width and Height sets m_bSizeChanged through the callbacks; the Arrange that
            // follows clears it again.
            this.Width = rectBounds.Width;
            this.Height =rectBounds.Height;

            this.Arrange(rectBounds);
        }

        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty) return;

            if (null == this.Parent || !(this.Parent is Visual))
            {
                return;
            }

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this)
                || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top)
                ||Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width)|| Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }

            // Unlike SetBounds, this skip test does not also require a valid arrange.
            if (this.BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this)) return;

            Point ptLocation = rectNewBoundsAtMDIFrameCoord.TopLeft;

            // At run time the MDI-frame point is first converted to screen coordinates; in a
            // designer it is passed on unchanged.
            if (!DesignMode)
            {
                ptLocation = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }

            Visual v = this.Parent as Visual;

            // Converts the screen point into the parent's coordinates, which is what Arrange
            // expects.
            Point ptAfter = TallaTorUtil.ConvertPointFromScreenCoord(v, ptLocation);

            this.Width = rectNewBoundsAtMDIFrameCoord.Width;
            this.Height = rectNewBoundsAtMDIFrameCoord.Height;

            this.Arrange(new Rect(ptAfter, rectNewBoundsAtMDIFrameCoord.Size));
        }

        internal void SetParent(Panel parent)
        {
            // Null detaches the control from its current Panel parent, if that panel still lists
            // it; a non-null panel gets the control added unless it is already there.
            if (null == parent)
            {
                if (this.Parent != null && this.Parent is Panel)
                {
                    Panel oldParent = this.Parent as Panel;
                    if (!oldParent.Children.Contains(this)) return;

                    oldParent.Children.Remove(this);
                }
            }
            else
            {
                if (parent.Children.Contains(this)) return;

                parent.Children.Add(this);
            }
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is BaseDockingSiteControl)) return;

            BaseDockingSiteControl button = sender as BaseDockingSiteControl;

            button.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            // Forces the next bounds setter to re-arrange even if the rectangle is unchanged.
            m_bSizeChanged = true;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is BaseDockingSiteControl)) return;

            BaseDockingSiteControl button = sender as BaseDockingSiteControl;

            button.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
        }
    }
}
