/*
 * Draws a rounded snapshot of a document's content and moves it, one step at a time, from a source
 * rectangle to a target rectangle in MDI frame coordinates, while the docking manager moves the
 * documents area, the client area and the listed documents by the same step fraction. Animated or
 * ReverseAnimate stores the two rectangles, renders the content to a bitmap and adds the panel to
 * the MDI parent. A threading timer fires on a pool thread, and each tick posts DoAnimation to the
 * dispatcher, which changes AnimationStep. The AnimationStep setter moves everything through
 * UpdateBounds and, at the final step, calls DestroyAnimationTimer to restore the manager's state.
 * m_bWaiting and m_Event coordinate the pool thread with the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using TallaTor.SystemManager;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class AnimatedDocument : Panel
    {
        /// <summary>
        /// Bitmap snapshot built by CreateContentImageSource; when null, OnRender draws only the
        /// background geometry.
        /// </summary>
        private RenderTargetBitmap m_ContentImageSource;

        private FlexDocument m_AssociatedDoc;

        /// <summary>
        /// Rounded rectangle rebuilt by SetBounds at the current size; used both as the background
        /// fill and as the clip.
        /// </summary>
        private RectangleGeometry m_Geometry;

        /// <summary>
        /// System.Threading.Timer, so AnimationTimer_Elapsed runs on a pool thread and must post
        /// its work to the dispatcher.
        /// </summary>
        private Timer m_AnimationTimer;

        private int m_nAnimationStep;
        
        /// <summary>
        /// Set by the timer callback before it posts a step and cleared by the AnimationStep setter
        /// once the step is applied, so ticks that arrive in between are dropped and at most one
        /// step is queued.
        /// </summary>
        private bool m_bWaiting;
        private bool m_bIsAnimating;
        private bool m_bReverse;
        
        /// <summary>
        /// Forward step count; Animated recomputes it from the travel distance, and a theme change
        /// resets it to the configured value.
        /// </summary>
        private int m_nMaxAnimationSteps = FlexParameters.MaxAnimationSteps;

        /// <summary>
        /// Set by ReverseAnimate to the step reached when reversal began, so the reverse ratio in
        /// UpdateBounds starts at 1 and falls to 0.
        /// </summary>
        private int m_nMaxReverseAnimationSteps = Int32.MaxValue;

        /// <summary>
        /// Timer due time and period, in milliseconds.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;
        
        /// <summary>
        /// Set by the Width and Height change callbacks and cleared by Arrange; while true,
        /// SetBounds re-arranges even when the bounds are unchanged.
        /// </summary>
        private bool m_bSizeChanged;
        
        /// <summary>
        /// Starts signaled; Animated resets it, and it is signaled again on the penultimate step,
        /// on empty content and on teardown.
        /// </summary>
        private ManualResetEvent m_Event = new ManualResetEvent(true);

        /// <summary>
        /// Source and target rectangles in MDI frame coordinates; UpdateBounds interpolates between
        /// them.
        /// </summary>
        private Rect m_rectSourceBoundsAtMDIFrame;
        private Rect m_rectTargetBoundsAtMDIFrame;

        /// <summary>
        /// IDs of the documents moved along with this one, passed to the docking manager on each
        /// step; teardown clears them only in full view.
        /// </summary>
        private List<long> m_lsTranslatedDocIDs = null;
        private List<long> m_lsTranslatedUndockedDocIDs = null;

        /// <summary>
        /// Pixels of travel per step; Animated also uses it as the lower bound on the step count.
        /// </summary>
        private int m_nStepDistance = 15;

        /// <summary>
        /// Last rectangle given to Arrange; Bounds returns it in design mode.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// NaN means no adjustment; AdjustTranslation accumulates it and ReverseAnimate applies it
        /// to the reverse source.
        /// </summary>
        private double m_dTranslateAdjustOffset = Double.NaN;

        /// <summary>
        /// Starts at 0.3 opacity and subscribes to ThemeChanged; Destroy removes that subscription.
        /// </summary>
        public AnimatedDocument(FlexDocument parentDoc)
        {
            this.Focusable = true;
            this.IsEnabled = true;
            
            this.Opacity = 0.3;

            m_AssociatedDoc = parentDoc;

            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }

        /// <summary>
        /// Besides default style and focus, registers change callbacks on Width and Height so that
        /// any size change sets m_bSizeChanged.
        /// </summary>
        static AnimatedDocument()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedDocument),
            new FrameworkPropertyMetadata(typeof(AnimatedDocument)));

            FocusableProperty.OverrideMetadata(typeof(AnimatedDocument),
            new UIPropertyMetadata(true));
            
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(AnimatedDocument),
            new FrameworkPropertyMetadata(WidthChangedEvent));

            FrameworkElement.HeightProperty.OverrideMetadata(typeof(AnimatedDocument),
            new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        /// <summary>
        /// Stopping the timer first also restores the docking manager's animation state before the
        /// panel is detached.
        /// </summary>
        internal void Destroy()
        {
            DestroyAnimationTimer();

            TallaTorUtil.DisConnectFromParent(this); 
            
            ResourcesManager.ThemeChanged -= Resource_ThemeChanged;
        }
        
        /// <summary>
        /// Any theme change drops a computed step count back to the configured value.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
        }
        
        internal bool IsAnimating
        {
            get 
            {
                return m_bIsAnimating;
            }
            set
            {
                m_bIsAnimating = value;
            }
        }

        internal bool Reverse
        {
            get
            {
                return m_bReverse;
            }
            set
            {
                m_bReverse = value;
            }
        }

        /// <summary>
        /// Calling this a second time is a no-op; because due time equals period, the first tick
        /// comes one interval after creation.
        /// </summary>
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null) return;
            TimerCallback callBack = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(callBack);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// The null check makes repeated teardown harmless. The timer is stopped, disposed and set
        /// to null, so a callback already in progress returns at its null check. The event is then
        /// signaled so that no waiter stays blocked, and the flags and shader panels are restored
        /// before the layout is recomputed.
        /// </summary>
        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null) return;

            // Period -1 stops further callbacks before Dispose.
            AnimationTimer.Change(-1, -1);
            AnimationTimer.Dispose();

            m_AnimationTimer = null;

            SetEvent();
            
            IsAnimating = false;

            TallaTorDockingManager.DoingAnimation = false;
            TallaTorDockingManager.RestoreAllShaderPanels();

            if (TallaTorDockingManager.Settings.FullView)
            {

                TallaTorDockingManager.StopAnimatedDocuments(m_lsTranslatedDocIDs);
                TallaTorDockingManager.MDIParent.MDIDocumentsArea.StopAnimateTranslation();

                m_lsTranslatedDocIDs = null;

                m_lsTranslatedUndockedDocIDs = null;
            }

            TallaTorDockingManager.LayoutAllDocuments();

            // The adjustment offset is cleared only in full view; otherwise it carries over to a
            // later ReverseAnimate.
            if (!double.IsNaN(TranslateAdjustOffset) && TallaTorDockingManager.Settings.FullView)
            {
                TranslateAdjustOffset = Double.NaN;
            }

            if (m_AssociatedDoc != null) m_AssociatedDoc.Refresh();
        }

        internal void SetEvent()
        {
            m_Event.Set();
        }

        internal Timer AnimationTimer
        {
            get
            {
                return m_AnimationTimer;
            }            
        }
        
        /// <summary>
        /// Each new value moves the panel and the translated items. A forward animation ends when
        /// the step reaches MaxAnimationSteps, for example 20 of 20, and a reverse animation ends
        /// at 0; either way the timer is torn down and the panel is removed. Clearing m_bWaiting
        /// last allows the next tick to post another step.
        /// </summary>
        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                if (m_nAnimationStep == value) return;

                m_nAnimationStep = value;
                UpdateBounds();

                if ((!Reverse && m_nAnimationStep >= this.MaxAnimationSteps) || (Reverse && m_nAnimationStep <= 0))
                {                    
                    DestroyAnimationTimer();  
                    TallaTorUtil.DisConnectFromParent(this);
                }

                m_bWaiting = false;
            }
        }
        
        /// <summary>
        /// Runs on a pool thread. On the penultimate step (MaxAnimationSteps - 1 forward, 1 in
        /// reverse), it signals this object's event and then blocks the pool thread until both of
        /// the document's events are signaled, so the final step waits for the document. The step
        /// itself is posted at Send priority.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (m_bWaiting || AnimationTimer == null) return;
            
            m_bWaiting = true;

            //wait for addInsert item event to reset
            if ((!Reverse && AnimationStep == MaxAnimationSteps - 1)
                || (Reverse && AnimationStep == 1))
            {
                SetEvent();

                WaitHandle.WaitAll(new ManualResetEvent[] { m_AssociatedDoc.Event, m_AssociatedDoc.AddInsertPageEvent });
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                 new Action(() =>
                 {
                     DoAnimation(this);
                 }
             ));
        }

        /// <summary>
        /// Moves one step in the direction given by Reverse; the AnimationStep setter does the
        /// rest.
        /// </summary>
        internal static void DoAnimation(AnimatedDocument animatedDoc)
        {
            if (animatedDoc.Reverse)
            {
                animatedDoc.AnimationStep = animatedDoc.AnimationStep - 1;
                return;
            }

            animatedDoc.AnimationStep = animatedDoc.AnimationStep + 1;
        }

        /// <summary>
        /// Ends the animation at the current step without running the remaining steps.
        /// </summary>
        internal void HideImmediately()
        {
            DestroyAnimationTimer();  
            TallaTorUtil.DisConnectFromParent(this);            
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Width and Height stay NaN until SetBounds assigns them, so nothing is drawn before the
        /// first placement; the snapshot is stretched to the panel's full size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Double.IsNaN(Width) || Double.IsNaN(Height)) return;

            //draw background
            SolidColorBrush scb = new SolidColorBrush(Colors.Goldenrod);
            drawingContext.DrawGeometry(scb, null, m_Geometry);

            if (m_ContentImageSource != null)
            {
                drawingContext.DrawImage(m_ContentImageSource, new Rect(0, 0, this.Width, this.Height));
            }
        }   

        /// <summary>
        /// Hides UIElement.Arrange rather than overriding it, so only calls made through an
        /// AnimatedDocument reference record m_rectBounds and clear m_bSizeChanged.
        /// </summary>
        public void Arrange(Rect finalRect)
        {            
            m_bSizeChanged = false;

            m_rectBounds = finalRect;

            base.Arrange(finalRect);
        }

        /// <summary>
        /// In design mode under a parent that is not a TallaTor type, returns the last arranged
        /// rectangle instead of the computed bounds.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent)) return m_rectBounds;

                return TallaTorUtil.GetBounds(this);
            }
        }       

        internal FlexDocument AssociatedDoc
        {
            get
            {
                return m_AssociatedDoc;
            }
            set
            {
                m_AssociatedDoc = value;
            }
        }

        /// <summary>
        /// The docking manager items move first, even while the panel has no parent. The ratio is
        /// step/MaxAnimationSteps going forward and step/m_nMaxReverseAnimationSteps in reverse.
        /// Example: source left 0 and width 100, target left 300 and width 200, step 5 of 20 gives
        /// ratio 0.25, so left 75 and width 125.
        /// </summary>
        private void UpdateBounds()
        {            
            TallaTorDockingManager.MDIParent.MDIDocumentsArea.AnimateTranslation(AnimationStep, MaxAnimationSteps);
            TallaTorDockingManager.MDIParent.MDIClientArea.AnimatedTranslation(AnimationStep, MaxAnimationSteps);
            if (m_lsTranslatedDocIDs != null)
            {
                TallaTorDockingManager.AnimatedDocuments(m_lsTranslatedDocIDs, AnimationStep, MaxAnimationSteps);
            }

            if (m_lsTranslatedUndockedDocIDs != null)
            {
                TallaTorDockingManager.AnimatedUndockedDocuments(m_lsTranslatedUndockedDocIDs, AnimationStep, MaxAnimationSteps);
            }
                        
            TallaTorDockingManager.MDIParent.MDIClientArea.ScrollToDestination(AnimationStep, MaxAnimationSteps);
    
            if (this.Parent == null) return;

            int maxSteps = (Reverse) ? m_nMaxReverseAnimationSteps : MaxAnimationSteps;

            double dRatio = (double)(AnimationStep) / maxSteps;

            double dNewWidth = m_rectSourceBoundsAtMDIFrame.Width + (m_rectTargetBoundsAtMDIFrame.Width - m_rectSourceBoundsAtMDIFrame.Width) * dRatio;
            double dNewHeight = m_rectSourceBoundsAtMDIFrame.Height + (m_rectTargetBoundsAtMDIFrame.Height - m_rectSourceBoundsAtMDIFrame.Height) * dRatio;
            double dNewLeft = m_rectSourceBoundsAtMDIFrame.Left + (m_rectTargetBoundsAtMDIFrame.Left - m_rectSourceBoundsAtMDIFrame.Left) * dRatio;
            double dNewTop = m_rectSourceBoundsAtMDIFrame.Top + (m_rectTargetBoundsAtMDIFrame.Top - m_rectSourceBoundsAtMDIFrame.Top) * dRatio;

            // A negative interpolated size would make Rect throw, so that step leaves the panel
            // where it is.
            if (dNewWidth < 0 || dNewHeight < 0) return;
            Point newPoint = new Point(dNewLeft, dNewTop);            
            Rect newRect = new Rect(newPoint, new Size(dNewWidth, dNewHeight));

            SetBounds(newRect);
        }

        internal ManualResetEvent Event
        {
            get
            {
                return m_Event;
            }
        }

        /// <summary>
        /// Ignores empty or NaN rectangles and panels with no visual parent, and skips the work
        /// when nothing changed and the arrange is still valid. Setting Width and Height fires the
        /// size callbacks. base.Arrange is called directly, so m_rectBounds is not updated and
        /// m_bSizeChanged stays set. The 8-pixel rounded geometry is then rebuilt as the clip.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (rectBounds.IsEmpty) return;

            if (this.VisualParent == null || !(this.VisualParent is Visual)) return;

            if (rectBounds.IsEmpty || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;

            Rect oldBounds = Bounds;
            if (oldBounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && this.IsArrangeValid)
                return;

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            base.Arrange(rectBounds);
            
            Rect rectGeometry = new Rect(0, 0, Width, Height);
            m_Geometry = new RectangleGeometry(rectGeometry, 8, 8);
            
            this.ClipToBounds = true;
            this.Clip = m_Geometry;
            this.VisualClip = m_Geometry;
        }

        /// <summary>
        /// Converts the frame top-left to screen coordinates and then into the parent's
        /// coordinates, keeping the size; in design mode the frame point is used as the screen
        /// point.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (this.Parent == null) return;

            Visual visual = this.Parent as Visual;

            Point pointAtScreenCoordNew = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
            {
                // convert from FrameCoord Point to ScreenCoord Point
                pointAtScreenCoordNew = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }

            Point newPoint = TallaTorUtil.ConvertPointFromScreenCoord(visual, pointAtScreenCoordNew);

            SetBounds(new Rect(newPoint, rectNewBoundsAtMDIFrameCoord.Size));
        }

        /// <summary>
        /// Rebuilds the snapshot from the document's current content, or clears it when there is
        /// none.
        /// </summary>
        internal void SetContent()
        {
            //get content image
            UIElement content = m_AssociatedDoc.GetContent();
            if (content == null)
            {
                m_ContentImageSource = null;
                return;
            }
            CreateContentImageSource(content);
        }

        /// <summary>
        /// Shifts both rectangles left by dOffset; offsets below the tolerance and empty rectangles
        /// are left alone.
        /// </summary>
        internal void ShiftStartInformaion(double dOffset)
        {
            if (Math.Abs(dOffset) < FlexConstants.m_dTolerance)
                return;

            if (!m_rectTargetBoundsAtMDIFrame.IsEmpty) m_rectTargetBoundsAtMDIFrame.X = m_rectTargetBoundsAtMDIFrame.X - dOffset;
            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty) m_rectSourceBoundsAtMDIFrame.X = m_rectSourceBoundsAtMDIFrame.X - dOffset;
        }

        /// <summary>
        /// Like ShiftStartInformaion, but moves only the source rectangle.
        /// </summary>
        internal void ShiftSourceBounds(double dOffset)
        {
            if (Math.Abs(dOffset) < FlexConstants.m_dTolerance)
                return;

            if (m_rectSourceBoundsAtMDIFrame.IsEmpty) return;

            m_rectSourceBoundsAtMDIFrame.X = m_rectSourceBoundsAtMDIFrame.X - dOffset;
        }

        /// <summary>
        /// Creates no timer; the steps keep coming from the timer that Animated started. The
        /// rectangle passed as old is where the panel begins, at ratio 1, and the rectangle passed
        /// as new is where it ends, at step 0.
        /// </summary>
        internal void ReverseAnimate(Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, bool bSetContent)
        {
            this.Reverse = true;

            if (m_lsTranslatedDocIDs != null)
            {
                TallaTorDockingManager.ResetAdjustTranslation(m_lsTranslatedDocIDs, m_nAnimationStep, m_nMaxAnimationSteps);
            }
            m_rectSourceBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;
            m_rectTargetBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;

            // The reverse source moves by the share of the offset already travelled; for example,
            // step 6 of 20 with an offset of 40 shifts it by 12.
            if (!Double.IsNaN(TranslateAdjustOffset))
            {
                double dTrans = (double)(m_nAnimationStep) / m_nMaxAnimationSteps * TranslateAdjustOffset;
                m_rectSourceBoundsAtMDIFrame.Offset(dTrans, 0);
            }

            // The remaining steps become the reverse denominator, so UpdateBounds starts at ratio
            // 1.
            m_nMaxReverseAnimationSteps = m_nAnimationStep;

            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty && !m_rectTargetBoundsAtMDIFrame.IsEmpty)
            {
                //get content image
                if (bSetContent)
                {
                    UIElement content = m_AssociatedDoc.GetContent();
                    // With no content, the event is signaled and the panel is not added, but
                    // Reverse stays true.
                    if (content == null)
                    {
                        m_ContentImageSource = null;
                        SetEvent();
                        return;
                    }
                    CreateContentImageSource(content);
                }

                TallaTorDockingManager.MDIParent.AddChild(this);

                SetBounds(rectOldBoundsAtMDIFrame);
                
                TallaTorUtil.BringToFront(this);
            }
        }

        /// <summary>
        /// Ignored while an animation is running. The target top is clamped to 0, or to minus the
        /// split position while the screen is being switched.
        /// </summary>
        internal void Animated(List<long> lsTranslatedDocIDs, List<long> lsTranslatedUndockedDocIDs, Rect rectOldBoundsAtMDIFrame, Rect rectNewBoundsAtMDIFrame, bool bSetContent)
        {
            if (IsAnimating == true) return;

            if (!rectNewBoundsAtMDIFrame.IsEmpty)
            {
                if (TallaTorDockingManager.DuringSwitchScreen)
                {
                    double screenSplitPos = double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;

                    rectNewBoundsAtMDIFrame.Y = Math.Max(-screenSplitPos, rectNewBoundsAtMDIFrame.Y); 
                }
                else
                {
                    rectNewBoundsAtMDIFrame.Y = Math.Max(0, rectNewBoundsAtMDIFrame.Y);
                }
            }

            this.Reverse = false;
            IsAnimating = true;
            TallaTorDockingManager.DoingAnimation = true;
            TallaTorDockingManager.ResetAllShaderPanels();

            // Unsignaled until the penultimate step or teardown, so anything waiting on Event
            // blocks for the length of the animation.
            m_Event.Reset();
            
            //hide all dividers
            m_AssociatedDoc.RemoveAllDividers();

            m_lsTranslatedDocIDs = lsTranslatedDocIDs;
            m_lsTranslatedUndockedDocIDs = lsTranslatedUndockedDocIDs;

            m_rectSourceBoundsAtMDIFrame = rectOldBoundsAtMDIFrame;
            m_rectTargetBoundsAtMDIFrame = rectNewBoundsAtMDIFrame;

            if (!m_rectSourceBoundsAtMDIFrame.IsEmpty && !m_rectTargetBoundsAtMDIFrame.IsEmpty)
            {
                #region compute steps by knowing source and target
                // The target is moved down by the split position after the clamp above.
                double dScreenSplitPos = double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
                m_rectTargetBoundsAtMDIFrame.Y = m_rectTargetBoundsAtMDIFrame.Y + dScreenSplitPos;
                
                // Steps are travel divided by 15 for the top-left corner, floored at 15, and then
                // raised by the bottom-right corner's travel, with the configured maximum as the
                // final cap. Example: from (0,0,100,100) to (300,0,200,100), the top-left moves
                // 300 (20 steps) and the bottom-right moves 400 (26 steps), so the result is 26
                // unless the cap is lower.
                double dLength = Math.Sqrt((m_rectSourceBoundsAtMDIFrame.Left - m_rectTargetBoundsAtMDIFrame.Left) * (m_rectSourceBoundsAtMDIFrame.Left - m_rectTargetBoundsAtMDIFrame.Left)
                     + (m_rectSourceBoundsAtMDIFrame.Top - m_rectTargetBoundsAtMDIFrame.Top) * (m_rectSourceBoundsAtMDIFrame.Top - m_rectTargetBoundsAtMDIFrame.Top));

                MaxAnimationSteps = (int)(dLength / m_nStepDistance);
                MaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);
                MaxAnimationSteps = Math.Max(MaxAnimationSteps, m_nStepDistance);

                //if size enlarged or shrinked
                dLength = Math.Sqrt((m_rectSourceBoundsAtMDIFrame.Right - m_rectTargetBoundsAtMDIFrame.Right) * (m_rectSourceBoundsAtMDIFrame.Right - m_rectTargetBoundsAtMDIFrame.Right)
                        + (m_rectSourceBoundsAtMDIFrame.Bottom - m_rectTargetBoundsAtMDIFrame.Bottom) * (m_rectSourceBoundsAtMDIFrame.Bottom - m_rectTargetBoundsAtMDIFrame.Bottom));
                MaxAnimationSteps = Math.Max((int)(dLength / m_nStepDistance), MaxAnimationSteps);
                MaxAnimationSteps = Math.Min(MaxAnimationSteps, FlexParameters.MaxAnimationSteps);
                #endregion

                if (bSetContent)
                {
                    //get content image
                    UIElement content = m_AssociatedDoc.GetContent();
                    // Empty content ends setup early. The event is set, the flags set above are
                    // cleared and no timer is created.
                    if (content == null)
                    {
                        m_ContentImageSource = null;
                        SetEvent();
                        IsAnimating = false;
                        TallaTorDockingManager.DoingAnimation = false;
                        TallaTorDockingManager.RestoreAllShaderPanels();
                        return;
                    }
                    CreateContentImageSource(content);
                }

                TallaTorDockingManager.MDIParent.AddChild(this);

                SetBounds(m_rectSourceBoundsAtMDIFrame);
                
                TallaTorUtil.BringToFront(this);
            }
            else
            {
                // Without both rectangles, the panel is not added and only the docking manager
                // items move, over the configured number of steps.
                MaxAnimationSteps = FlexParameters.MaxAnimationSteps;
            }

            // Assigned through the field so that the setter's bounds update and end check do not
            // run before the first tick.
            m_nAnimationStep = 0;

            CreateAnimationTimer();
        }

        internal int MaxAnimationSteps
        {
            get
            {
                return m_nMaxAnimationSteps;
            }
            set
            {
                m_nMaxAnimationSteps = value;
            }
        }

        /// <summary>
        /// Size comes from Width and Height for a FrameworkElement, which gives no image when these
        /// are unset, and from DesiredSize otherwise; a size of 1 or less gives no image. The
        /// content is painted through a VisualBrush into a rounded rectangle clipped to its
        /// descendant bounds and rendered at 96 dpi with truncated pixel sizes, so a width of 200.7
        /// gives 200 pixels.
        /// </summary>
        internal void CreateContentImageSource(UIElement content)
        {
            if (content == null)
            {
                m_ContentImageSource = null;
                return;
            }
            
            double w=double.NaN;
            double h=double.NaN;
            if (content is FrameworkElement)
            {
                FrameworkElement frmElementToAnimate = content as FrameworkElement;
                w = frmElementToAnimate.Width;
                h = frmElementToAnimate.Height;                
            }
            else
            {
                w = content.DesiredSize.Width;
                h = content.DesiredSize.Height;
            }

            if (double.IsNaN(w) || w <= 1 || double.IsNaN(h) || h <= 1)
            {
                m_ContentImageSource = null;
                return;
            }

            Rect visualRect = new Rect(0, 0, w, h);
            Rect childRect = VisualTreeHelper.GetDescendantBounds(content);
            visualRect = Rect.Intersect(visualRect, childRect);
            
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            
            VisualBrush vb = new VisualBrush(content);
            vb.Stretch = Stretch.Fill;
            vb.AlignmentX = AlignmentX.Left;
            vb.AlignmentY = AlignmentY.Top;
            RectangleGeometry geom=new RectangleGeometry(visualRect, 8, 8);
                        
            drawingContext.DrawGeometry(vb, null, geom);
            drawingContext.Close();
            
            m_ContentImageSource = new RenderTargetBitmap((int)w, (int)h, 96d, 96d, PixelFormats.Pbgra32);
            m_ContentImageSource.Render(drawingVisual);
        }
        
        /// <summary>
        /// Property callbacks are static, so each one forwards to the virtual instance handler.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is AnimatedDocument)) return;

            AnimatedDocument pane = sender as AnimatedDocument;
            pane.WidthChangedEvent();            
        }
        /// <summary>
        /// In design mode, keeps m_rectBounds in step with the new size, unless it is still empty.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
            if (!DesignMode || m_rectBounds.IsEmpty) return;
            m_rectBounds.Width = this.Width;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is AnimatedDocument)) return;

            AnimatedDocument pane = sender as AnimatedDocument;
            pane.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
            if (!DesignMode || m_rectBounds.IsEmpty) return;
            m_rectBounds.Height = this.Height;
        }

        protected double TranslateAdjustOffset
        {
            get
            {
                return m_dTranslateAdjustOffset;
            }
            set
            {
                m_dTranslateAdjustOffset = value;
            }
        }

        /// <summary>
        /// Only in full view. The first value is stored and later values are subtracted from it: 30
        /// followed by 10 leaves 20. Teardown in full view resets it to NaN.
        /// </summary>
        internal void AdjustTranslation(double dOffset)
        {
            if (!TallaTorDockingManager.Settings.FullView || Double.IsNaN(dOffset))
            {
                return;
            }

            if (Double.IsNaN(TranslateAdjustOffset))
            {
                TranslateAdjustOffset = dOffset;
            }
            else
            {
                TranslateAdjustOffset -= dOffset;
            }

        }
    }
}
