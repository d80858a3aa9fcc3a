/*
 * Provides a transparent WPF border whose layout rectangle can be applied again on demand. Refresh
 * reads Bounds, pins Width and Height to that rectangle, calls Arrange, then restores any
 * automatic size. Arrange records each rectangle it receives in m_rectBounds. In the designer, the
 * Width and Height change handlers copy new explicit sizes into that record, so Bounds can return
 * it when the parent is not a TallaTor type. The border's own area counts as hit only at design
 * time.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    class FlexBorder : Border
    {
        public FlexBorder()
        {
            // 기준을 없애기 위해서 마우스이벤트 처리를 위해서 투명이미지 처리
            this.Background = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// Routes every Width and Height change on a FlexBorder to the virtual instance handlers
        /// below, which derived classes can override.
        /// </summary>
        static FlexBorder()
        {
            WidthProperty.OverrideMetadata(typeof(FlexBorder), new FrameworkPropertyMetadata(new PropertyChangedCallback(TallaTor.FlexBorder.WidthChangedEvent)));
            HeightProperty.OverrideMetadata(typeof(FlexBorder), new FrameworkPropertyMetadata(new PropertyChangedCallback(TallaTor.FlexBorder.HeightChangedEvent)));
        }
        Rect m_rectBounds = Rect.Empty;
        /// <summary>
        /// At run time this returns null, so the border's own area is never hit. In the designer it
        /// is hit anywhere inside 0..Width by 0..Height.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (DesignMode)
            {
                Rect rectArea = new Rect(0, 0, this.Width, this.Height);
                // 포인트가 영역일 부합되면 hittest가 된것으로 간주 그렇지 않으면 없는것으로 간주
                if (rectArea.Contains(hitTestParameters.HitPoint))
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
            }
            return null;
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        internal Rect Bounds
        {
            get {
                // In the designer, when the parent is not a TallaTor class type, the rectangle
                // recorded by Arrange is returned instead of the computed one. This can be
                // Rect.Empty if nothing has been arranged yet.
                if (DesignMode && (TallaTorUtil.IsTallaTorClassType(this.Parent) == false)) { return m_rectBounds; }
                return TallaTorUtil.GetBounds(this);
            }
        }
        public virtual Rect BoundsAtMDIFrame
        {
            get { 
                return   TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }
        /// <summary>
        /// Hides the base Arrange rather than overriding it, so finalRect is recorded only for
        /// calls made through a FlexBorder reference.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            
            base.Arrange(finalRect);
        }
        // 사각형을 다시 그린다.
        internal void Refresh()
        {
            if ((DesignMode == false) && TallaTorDockingManager.MDIParent.MDIClosing) { return; }

            Rect rect = Bounds;

            if (rect.IsEmpty) { return; }

            // Remembers automatic sizing so that, after the arrange, a NaN size goes back to NaN.
            // For Bounds (10,20,300,200) with Width NaN, Width is 300 during Arrange and then NaN
            // again.
            bool bWidthWasNaN = Double.IsNaN(this.Width);
            bool bHeightWasNaN = Double.IsNaN(this.Height);
            this.InvalidateMeasure();
            this.Width = rect.Width; this.Height = rect.Height;

            Arrange(rect);

            if(bWidthWasNaN) { this.Width = Double.NaN; }
            if(bHeightWasNaN) { this.Height = Double.NaN; }
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexBorder) == null) return;
            FlexBorder border = sender as FlexBorder;
            border.WidthChangedEvent();
        }
        protected virtual void WidthChangedEvent()
        {
            // In the designer, keeps the recorded rectangle's width in step with a new explicit
            // width. A NaN width or a rectangle not yet recorded is left alone.
            if (DesignMode && m_rectBounds.IsEmpty == false && Double.IsNaN(this.Width) == false)
                m_rectBounds.Width = this.Width;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as FlexBorder) == null) return;
            FlexBorder border = sender as FlexBorder;
            border.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            if (DesignMode && m_rectBounds.IsEmpty == false && Double.IsNaN(this.Height) == false)
                m_rectBounds.Height = this.Height;
        }
    }

}
