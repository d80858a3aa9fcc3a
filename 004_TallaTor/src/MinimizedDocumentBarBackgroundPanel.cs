/*
 * Paints a minimized document bar's background, title and icon on a panel whose parent must be a
 * MinimizedDocumentBar, since Parent is cast and dereferenced without a check. When the item is
 * hit, AnimateHitItem makes the current brush the old one, clones a new one and starts a 10 ms
 * thread-pool timer. Each tick is marshalled to the MDI parent's dispatcher and advances
 * AnimationStep. Each step sets the alpha to step/20 and refreshes, so OnRender cross-fades from
 * the old brush to the new one. Once the step passes 20, the timer is destroyed.
 */
using System;
using System.ComponentModel;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace TallaTor
{
    internal class MinimizedDocumentBarBackgroundPanel : System.Windows.Controls.Panel
    {
        static MinimizedDocumentBarBackgroundPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MinimizedDocumentBarBackgroundPanel),
                new FrameworkPropertyMetadata(typeof(MinimizedDocumentBarBackgroundPanel)));
            // The inherited Focusable default is overridden to true, but the constructor's local
            // value of false takes precedence for each instance.
            FocusableProperty.OverrideMetadata(
                    typeof( MinimizedDocumentBarBackgroundPanel ),
                    new UIPropertyMetadata( true ) );
        }    
 
        public MinimizedDocumentBarBackgroundPanel()
        {
            Focusable = false;
            IsEnabled = true;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }


        protected override void OnInitialized( EventArgs e )
        {
            // The first call leaves the old brush null, because the new brush was still null, so
            // only the new brush is drawn.
            UpdateBackground();

            Width=SystemManager.FlexParameters.MinimizedDocumentBarSize.Width;
            Height=SystemManager.FlexParameters.MinimizedDocumentBarSize.Height;

            base.OnInitialized( e );
        }
        private Brush m_brsPreAnimatedBrush;
        private Brush m_brsNewAnimatedBrush;

        /// <summary>
        /// The old brush is drawn at opacity 1 - alpha under the new brush at opacity alpha. At
        /// step 5 the alpha is 5/20 = 0.25, giving 0.75 for the old brush and 0.25 for the new one.
        /// Before any animation the alpha is 1.0, so the new brush is fully opaque.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            MinimizedDocumentBar barParent = Parent as MinimizedDocumentBar;
            bool hit = barParent.Hit;
            Pen penBackground = new Pen( hit ?   SystemColors.ActiveBorderBrush:SystemColors.InactiveBorderBrush, 1 );

            if (m_brsPreAnimatedBrush!=null)
            {
                // Opacity is set on the brushes themselves; both are clones made in
                // UpdateBackground, so the shared theme brush is left unchanged.
                m_brsPreAnimatedBrush.Opacity=1.0 - m_dAlpha;
                drawingContext.DrawGeometry( m_brsPreAnimatedBrush , penBackground , barParent.GetGeometry() );
            }
            m_brsNewAnimatedBrush.Opacity=m_dAlpha;
            drawingContext.DrawGeometry(m_brsNewAnimatedBrush, penBackground,barParent.GetGeometry());


            String csCaption=barParent.m_AssociatedDoc.Title;

            if (csCaption!=null)
            {
                var captionArea=barParent.GetTitleArea();
                Typeface typefaceHit = new Typeface(System.Windows.SystemFonts.SmallCaptionFontFamily , FontStyles.Normal  , FontWeights.SemiBold,FontStretches.Normal);
                Typeface typefaceNormal = new Typeface(System.Windows.SystemFonts.SmallCaptionFontFamily , FontStyles.Normal  , FontWeights.Regular,FontStretches.Normal);

                // A size of 12 shrinks to 12 * 0.8 = 9.6 while the left button is down.
                double realFontSize = 12;
                if (barParent.LeftDown)
                    realFontSize*=0.8;

                FormattedText text = new FormattedText
                (        csCaption,
                        CultureInfo.GetCultureInfo( "en-us" ),
                        FlowDirection.LeftToRight,
                        hit?typefaceHit:typefaceNormal,realFontSize,
                            SystemColors.InfoTextBrush 

                 );
                text.TextAlignment=TextAlignment.Left;
                text.Trimming=TextTrimming.WordEllipsis;
                            text.MaxTextWidth = captionArea.Width;

                            text.MaxLineCount = 1;
                // Centred horizontally in the title area and vertically in the panel. A title area
                // from 20 to 120 and a text width of 40 give x = 70 - 20 = 50.
                double x=(captionArea.Right+captionArea.Left)/2 -(text.Width/2);
                double y=(this.Height-text.Height)/2;

                
                Point ptText = new Point( x,
                                                y
                                 );

                drawingContext.DrawText(text,ptText);
            }

            ImageSource icon = barParent.m_AssociatedDoc.Icon;

            if (icon!=null )
            {
                var iconArea = barParent.GetIconArea();
                // The icon is drawn only when the icon area has positive width.
                if (iconArea.Width>0)
                    drawingContext.DrawImage(icon, iconArea);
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
                return TallaTorUtil.GetBoundsAtMDIFrame(this,DesignMode);
            }
        }

        /// <summary>
        /// Re-arranges the panel at its current bounds, restoring NaN sizes afterwards; this is how
        /// each animation step triggers a redraw.
        /// </summary>
        internal void Refresh()
        {
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            Rect rectBounds =Bounds;
            if (rectBounds.IsEmpty)
                return;

            bool wasWidthNaN=double.IsNaN(Width);
            bool wasHeightNaN=double.IsNaN(Height);

            InvalidateMeasure();
            InvalidateVisual();

            Width=rectBounds.Width;
            Height=rectBounds.Height;


            Arrange(rectBounds);

            if (wasWidthNaN)
                Width=double.NaN;
            if (wasHeightNaN)
                Height=double.NaN;
        }



        /// <summary>
        /// Ignored while disabled. The step and the alpha are reset to 0, so the new brush starts
        /// invisible over the old one. If a timer is already running, it keeps running and
        /// continues from step 0.
        /// </summary>
        internal void AnimateHitItem()
        {
            if (!IsEnabled)
                return;

            UpdateBackground();

            m_nAnimationStep=0;
            m_dAlpha = 0.0;

            // Start the animation timer.
            CreateAnimationTimer();
        }


        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null) return;

            System.Threading.TimerCallback timerCallback =
                new System.Threading.TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer =
                new System.Threading.Timer(timerCallback);

            // First tick after 10 ms, then every 10 ms.
            m_AnimationTimer.Change(10, 10);
        }

        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null) return;

            // A due time and period of -1 (Timeout.Infinite) stop further callbacks before the
            // timer is disposed.
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        private System.Threading.Timer m_AnimationTimer;
        private int m_nAnimationStep;
        /// <summary>
        /// Twenty steps at a nominal 10 ms each give a cross-fade of about 200 ms.
        /// </summary>
        private int m_nMaxAnimationSteps = 20;
        private double m_dAlpha = 1.0;

        /// <summary>
        /// Runs on a thread-pool thread, so the step is posted to the UI dispatcher at Send
        /// priority rather than changed here.
        /// </summary>
        internal void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer==null)
                return;

                 TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( DispatcherPriority.Send,
                            new Action( () => { DoAnimation( this );} ) );

        }
        internal static void DoAnimation(MinimizedDocumentBarBackgroundPanel bar)
        {
                bar.AnimationStep  += 1;
        }


        /// <summary>
        /// Values above 20 or below 0 stop the timer and are clamped; in that case nothing is
        /// redrawn. So step 21 ends the animation, and step 20, with alpha 1.0, is the last frame
        /// drawn.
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
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                     DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;
                    return;
                }
                CreateBackgroundForAnimatedItem();
            }

        }

        

        internal void CreateBackgroundForAnimatedItem()
        {
            // Example: step 10 of 20 gives an alpha of 0.5.
            m_dAlpha = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;

            // Once the new brush is fully opaque, the old brush is dropped, so OnRender draws only
            // the new one.
            if ( m_dAlpha>=1.0 )
                m_brsPreAnimatedBrush=null;


            Refresh();
        }



        /// <summary>
        /// The previous new brush becomes the old one, and a fresh clone is made so that changing
        /// its Opacity does not affect the shared brush.
        /// </summary>
        private void UpdateBackground()
        {
            MinimizedDocumentBar wndParent = Parent as MinimizedDocumentBar;

            bool hit = wndParent.Hit;

                m_brsPreAnimatedBrush=m_brsNewAnimatedBrush;
                    m_brsNewAnimatedBrush=SystemManager.FlexBrushes.MinimizedDocumentTabBackgroundBrush.Clone() ;
            
        }
    }
}
