using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace TallaTor
{
	[DesignTimeVisible(false)]
    class AddRemoveButton : Shape
    {
		#region Events

		public event ClickEventhandler Click;
		#endregion

		#region members
			private BaseButtonDecorator m_Decorator = new BaseButtonDecorator();
			private FrameworkElement m_AssociatedElement = null;
			private Geometry m_Geometry = null;
			private bool m_bHit = false;
			private bool m_bLeftDown = false;
			private Timer m_AnimationTimer = null;
			private int m_nAnimationStep = 0;
			private Brush m_brsAnimatedBrush = null;
			private Color m_clrHitItemBegin = Colors.Transparent;
			private Color m_clrHitItemEnd = Colors.Transparent;
			private Color m_clrHitItemMiddle = Colors.Transparent;
			private Point m_ptStartPoint = new Point(double.NaN, double.NaN);
			private Point m_ptEndPoint = new Point(double.NaN, double.NaN);
			private int m_nMaxAnimationSteps = 30;
			
		#endregion
        #region CONSTructors

        public AddRemoveButton(FrameworkElement parent, CAPTION_BUTTONS_ID nButtonID)
		{
			Initialize();
        }

		public AddRemoveButton()
		{
			Initialize();
		}

		static AddRemoveButton()
		{
			// WidthChanged event
			FrameworkElement.WidthProperty.OverrideMetadata(typeof(AddRemoveButton), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
			// HeightChanged event
			FrameworkElement.HeightProperty.OverrideMetadata(typeof(AddRemoveButton), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
		}

        protected virtual void Initialize()
        {
			Focusable = true;
			IsEnabled = true;

			

        }
		#endregion

        #region Accessors

		#region Overrides DefiningGeometry from Shape
		// ... Override Defining Geometry...
		protected override Geometry DefiningGeometry
		{
			get
			{
				// If geometry is null, create a defining geometry
				if (m_Geometry == null)
				{
					// Create an ellipse geometry
					m_Geometry = new EllipseGeometry(new Rect(new Size(Width,Height)));
				}

				// Return Value Specified
				return m_Geometry;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

		// The Parent can be null so we should to get it at run-time.
		internal bool HitTest(Point ptMousePosAtMDIFrame)
		{
			// ... check parent ...
			if (Parent == null)
				return false;

			// screen position
			Rect rect = BoundsAtMDIFrame;

			// return false
			if (rect.IsEmpty == true)
				return false;

			// return result...
			return (rect.Contains(ptMousePosAtMDIFrame));
		}
		internal bool HitTest()
		{
			// The bounds are checked before reading the mouse position, so a button that has not
			// been laid out never reports a hit.
			if (TallaTorUtil.IsBoundsValid(this) == false)
				return false;
			
			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
			
			// return result...
			return (HitTest(ptMousePosAtMDIFrame));
		}


		#region OnRender

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Draw the result to the drawing context
			// ... rect to draw ...
			if(double.IsNaN(Width) ||double.IsNaN(Height))
				return;

			Rect rect = new Rect(0, 0, Width, Height);


			// If pressed, draw the background slightly smaller
			if (LeftDown || IsPressedMode)
			{
				rect.Inflate(-1, -1);
				drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rect);						
			}
			else
			{				
				drawingContext.DrawRectangle(m_brsAnimatedBrush, null, rect);
			}

			DrawSymbol(drawingContext);
		}
		protected virtual void DrawSymbol(DrawingContext drawingContext)
		{
			bool bDesignMode = DesignMode;

			if( bDesignMode == false)
			{
				// no parent 
				if(Parent == null ||( Parent is FlexToolBar) == false)
					return;
			}

			// parent
			FlexToolBar bar = Parent as FlexToolBar;

			// IsHorizontal
			bool bIsHorizonal = bDesignMode == false &&( 
				bar.FlexDock== FLEX_DOCKING_ALIGN.LEFT || 
				bar.FlexDock== FLEX_DOCKING_ALIGN.RIGHT);

			// outside color
			LinearGradientBrush darkBrush = new LinearGradientBrush();
			Color beginColor;
			Color endColor;						
    		beginColor= Colors.Gray;
			endColor= Colors.Black;
			// Set the gradient stops
			// 1 - first point (0d to 1d)	2 - first color 
			// 2 - first point (0d to 1d)	2 - second color 
			darkBrush.StartPoint = new Point(1d, 1d);
			darkBrush.EndPoint = new Point(0d, 0d);
			darkBrush.GradientStops.Add(new GradientStop(beginColor, 0d));
			darkBrush.GradientStops.Add(new GradientStop(endColor, 1d));
			
			// draw line
			Pen margePen = new Pen(darkBrush, 1);

			Point ptLineStart = new Point(0,0);
			Point ptLineEnd = new Point(0,0);

			// pressed mode
			double dPressMode = (LeftDown == true ||IsPressedMode == true)?1:0;

			// for vertical header
			if(bIsHorizonal)
			{
				ptLineStart = new Point(Height, 3 + dPressMode);
				ptLineEnd = new Point(Height, Height - 3- dPressMode);
			}
			else
			{
				// When upright, the line sits Width above the bottom edge, so the symbol takes up
				// a Width by Width square at the bottom. For example, with Width 16 and Height 40
				// the line is at y = 24.
				ptLineStart = new Point(3+ dPressMode, Height - Width);
				ptLineEnd = new Point(Width - 3- dPressMode, Height - Width);
			}
			drawingContext.DrawLine(margePen, ptLineStart, ptLineEnd);
			

			// down arrow
			Point ptPolyTriStart = new Point(0,0);
			Point ptPolyTriEnd = new Point(0,0);
			Point ptPolyTriMiddle = new Point(0,0);
			if(bIsHorizonal)
			{
				ptPolyTriStart = new Point(Height - 3, 3 + dPressMode);
				ptPolyTriEnd = new Point(Height - 3, Height - 3- dPressMode);
				// When sideways, the tip points toward x = 0, level with the vertical center.
				ptPolyTriMiddle = new Point(5 + dPressMode, Height / 2);
			}
			else
			{
				// The arrow's base is 3 pixels under the line and its tip is 5 pixels above the
				// bottom edge. The point moves up 1 more pixel when pressed.
				ptPolyTriStart = new Point(3 + dPressMode, Height - Width + 3);
				ptPolyTriEnd = new Point(Width - 3 - dPressMode, Height - Width + 3);
				ptPolyTriMiddle = new Point(Width/2, Height - 5  - dPressMode);
			}

			Point[] ptsDownTriangle= new Point[]
				{
					ptPolyTriStart,
					ptPolyTriEnd,
					ptPolyTriMiddle
				};
			PathGeometry pgTopDownTriangle= TallaTorUtil.GetPolygonGeometry(ptsDownTriangle);
			Geometry geoDownTriangle = pgTopDownTriangle;
			
		
			// draw down triangle polygon
			drawingContext.DrawGeometry(darkBrush, margePen, geoDownTriangle);
			
		}

		// Hit
		internal bool Hit
		{
			get{return m_bHit;}
			set
			{
				if( m_bHit == value)
					return;

				m_bHit = value;

				AnimateHitItem();
			}
		}
		internal bool LeftDown
		{
			get{return m_bLeftDown;}
			set
			{
				if( m_bLeftDown == value )
					return;

				m_bLeftDown = value;
			}
		}
		#endregion

		/// <summary>
		/// The button shows as pressed while its linked element is visible and attached to a
		/// parent. A hidden or detached panel does not count.
		/// </summary>
		internal bool IsPressedMode
		{
			get
			{
				if (m_AssociatedElement == null)
					return false;
				else
					return (m_AssociatedElement.Visibility == Visibility.Visible) &&
						m_AssociatedElement.Parent != null;
			}
		}
		public void   Arrange(Rect finalRect)
        {
			// The arranged rectangle is kept so that Bounds can return it in design mode, when the
			// parent is not a TallaTor type.
			m_rectBounds = finalRect;

			base.Arrange(finalRect);
        }
		internal Rect Bounds
        {
            get
            {
                // Is in editing mode (use user-defined size)
                if (DesignMode && TallaTorUtil.IsTallaTorClassType(Parent) == false)
                    return m_rectBounds;
                else
                // Return editing size
                return TallaTorUtil.GetBounds(this);
            }
        }

		public virtual Rect BoundsAtMDIFrame
		{
		get
		{
			// Is in editing mode (use user-defined size)
			return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
		}
		}
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// The Enter key raises Click the same way a mouse release does, without showing a
			// pressed state.
			if( e.Key == Key.Return)
			{
				// Tell event handler
				HookupEvent();

				// Refresh
				Refresh();

			}
			// Call the base method
			base.OnKeyDown(e);

		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// 1. Set Hit to true
			Hit = true;
			// 2. Call the base method
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// ... if left is not down ...
			LeftDown = false;
			// ... Not mouse in button bar ...
			Hit = false;
			// 2. Call the base method
			base.OnMouseLeave(e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			LeftDown = true;
			Refresh();
			// 2. call base method
			 base.OnMouseLeftButtonDown(e);
		}

		// ... On Mouse Left Button Up ...

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// ... Raise click if pressed ...
			if(LeftDown)
				HookupEvent();
			
			LeftDown = false;
			
			// .... Refresh ...
			Refresh();

			// ... call base method...
			base.OnMouseLeftButtonUp(e);
		}




		#endregion
		#region PublicMethods

		internal void SetParent(Panel parent)
		{
			if (parent == null)
			{
				if (Parent != null && Parent is Panel)
				{
					Panel panel = Parent as Panel;

					// The button is only removed from the panel it belongs to. A null argument on
					// a button with no panel parent does nothing.
					if (panel.Children.Contains(this) == false)
						return;

					panel.Children.Remove(this);
				}

				return;
			}

			// check Children
			if( parent.Children.Contains(this) == true)
				return;

			// add
			parent.Children.Add(this);
		}
		#endregion
		#region private method

		private void HookupEvent()
		{
			if (Click != null)
			{
				EventArgs arg = new EventArgs();
				Click(this, arg);
			}
		}

		internal void Refresh()
		{
			// design mode
			if (DesignMode == false && TallaTorDockingManager.MDIParent.MDIClosing == true)
				return;


			// Parent (FlexTabItem, FlexToolBar or none)
			if (Parent is FrameworkElement)
			{
				FrameworkElement parent = Parent as FrameworkElement;

				// A parent that is itself not attached anywhere gives no usable bounds, so nothing
				// is redrawn.
				if (parent.Parent == null)
					return;
			}

			// bounds
			Rect rectBounds = Bounds;

			// check 
			if (rectBounds.IsEmpty)
				return;

			// Width and Height are set to the bounds only to arrange the button. Afterwards they
			// go back to NaN if they were unset, so automatic sizing is kept.
			bool bWidthNaN = double.IsNaN(Width);
			bool bHeightNaN = double.IsNaN(Height);

			// should call Invalidate  
			InvalidateMeasure();
			InvalidateVisual();

			// apply value
			Width = rectBounds.Width;
			Height = rectBounds.Height;

			// Arrange position
			Arrange(rectBounds);

			// originally nan
			if (bWidthNaN)
				Width = double.NaN;
			if (bHeightNaN)
				Height = double.NaN;
		}
		#endregion

		// ... Associated element and decorator... 
		internal FrameworkElement AssociatedElement
		{
			get{return m_AssociatedElement;}
			set{m_AssociatedElement = value;}
		}

		internal BaseButtonDecorator Decorator
		{
			get{return m_Decorator;}
		}
    #endregion
		

		#region AnimateHitItem

		// AnimateHitItem
		internal virtual void AnimateHitItem()
		{
			// ... start animation ...

			// set start point, in vertical
			Point ptStart = new Point(0.5, 0);


			// set end point, in vertical
			Point ptEnd = new Point(0.5, 1);



			// Animate symbol
			AnimateHitItem(Colors.Gold, Colors.LightGoldenrodYellow, Colors.Goldenrod,
				ptStart, ptEnd);
		}
		
		internal void AnimateHitItem(Color clrBegin, Color clrMiddle, Color clrEnd, Point ptStart, Point ptEnd)
		{
			// 1. Is Enabled...
			if(  IsEnabled == false )
				return;

			// 2. Remember colors
			m_clrHitItemBegin = clrBegin;
			m_clrHitItemMiddle= clrMiddle;
			m_clrHitItemEnd = clrEnd;

			m_ptStartPoint = ptStart;
			m_ptEndPoint = ptEnd;

			// 4. Animate
			CreateAnimationTimer();
		}

		#region for Refreshing

		// CreateAnimationTimer

		internal void CreateAnimationTimer()
		{
			// Only one timer runs at a time. A new hover state while it runs only changes the
			// colors, and the running timer picks up the new direction from Hit.
			if (m_AnimationTimer != null)
				return;

			TimerCallback callback = new TimerCallback(AnimationTimer_Elapsed);

			m_AnimationTimer = new Timer(callback);

			m_AnimationTimer.Change(SystemManager.FlexParameters.RefreshingAnimationInterval, SystemManager.FlexParameters.RefreshingAnimationInterval);
		}

		internal void DestroyAnimationTimer()
		{
			// check timer timer...
			if (m_AnimationTimer == null)
				return;

			//	Stop the Timer
			m_AnimationTimer.Change(-1, -1);

			//	Dispose the Timer
			m_AnimationTimer.Dispose();

			//	Destroy the Timer
			m_AnimationTimer = null;
		}

		// AnimationTimer_Elapsed
		internal void AnimationTimer_Elapsed(object sender)
        {
			if (m_AnimationTimer == null)
				return;

			// ... Call delegate in main UI thread ...
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
			{
				DoAnimation(this);
			}));
		}

		internal static void     DoAnimation(AddRemoveButton button)
        {
			// 3. Animate display color
			if ( button.Hit == true || button.IsPressedMode == true)
				button.AnimationStep ++;
			else
				button.AnimationStep --;
		}

		internal int AnimationStep
		{
			get{return m_nAnimationStep;}
			set
			{
				// Out-of-range steps are clamped into 0..m_nMaxAnimationSteps and the timer is
				// stopped, so the fade ends at full or no glow. For example, 31 becomes 30 and -1
				// becomes 0, and no new brush is built for that tick.
				m_nAnimationStep = value;

				// 1. Check animation step...
				if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
				{
					// Destroy
					DestroyAnimationTimer();

					// ... Check over ...
					if (m_nAnimationStep > m_nMaxAnimationSteps)
						m_nAnimationStep = m_nMaxAnimationSteps;

					// ... Check less ...
					if (m_nAnimationStep < 0)
						m_nAnimationStep = 0;

					// ... Do not need to create back brush ...
					return;
				}

				// 2. Create Background Brush
				CreateBackgroundForAnimatedItem();
			}
		}

		internal void CreateBackgroundForAnimatedItem()
		{
			// 3. Animate display color
			int nAlphaLevel = m_nAnimationStep * 255 / m_nMaxAnimationSteps;

            if (nAlphaLevel <= 0)
                m_brsAnimatedBrush = null;
            else
            {
                // . Backscreen effect...
                LinearGradientBrush brush = new LinearGradientBrush();

                Color clrBegin = Color.FromArgb((byte)nAlphaLevel, m_clrHitItemBegin.R, m_clrHitItemBegin.G, m_clrHitItemBegin.B);
                Color clrEnd = Color.FromArgb((byte)nAlphaLevel, m_clrHitItemEnd.R, m_clrHitItemEnd.G, m_clrHitItemEnd.B);
                Color clrMiddle = Color.FromArgb((byte)nAlphaLevel, m_clrHitItemMiddle.R, m_clrHitItemMiddle.G, m_clrHitItemMiddle.B);
                brush.StartPoint = m_ptStartPoint;
                brush.EndPoint = m_ptEndPoint;
                brush.GradientStops.Add(new GradientStop(clrBegin, 0.0));
                brush.GradientStops.Add(new GradientStop(clrMiddle, 0.5));
                brush.GradientStops.Add(new GradientStop(clrEnd, 1.0));

                m_brsAnimatedBrush = brush;
            }
            // refresh
            Refresh();
		}

		

		#endregion

		#endregion

		#region Arrnge

		private Rect m_rectBounds = Rect.Empty;

		
		#endregion


		#region Local methods

		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if( (sender is AddRemoveButton) == false )
				return;

			AddRemoveButton obj = sender as AddRemoveButton;

			obj.WidthChangedEvent();
		}
		protected virtual void WidthChangedEvent()
		{
			// Is Design time
			if (DesignMode == false || m_rectBounds.IsEmpty == true || double.IsNaN(Width))
				return;

			m_rectBounds.Width = Width;
		}

		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if( (sender is AddRemoveButton) == false )
				return;

			AddRemoveButton obj = sender as AddRemoveButton;

			obj.HeightChangedEvent();
		}
		protected virtual void HeightChangedEvent()
		{
			// Is Design time
			if (DesignMode == false || m_rectBounds.IsEmpty == true || double.IsNaN(Height))
				return;

			m_rectBounds.Height = Height;
		}
		#endregion
	}
}
