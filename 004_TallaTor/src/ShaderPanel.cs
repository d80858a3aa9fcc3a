using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace TallaTor
{
	//*********************************************************************************
	//	Class:	ShaderPanel.
	//
	//	Desc:	This control is used for special UI effect.
	//*********************************************************************************
	[DesignTimeVisibleAttribute(false)]
	internal class ShaderPanel : Panel
	{
		#region Constructors
		public ShaderPanel()
		{
			Background = new SolidColorBrush( Colors.Transparent );
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler( ShaderPanel_IsVisibleChanged );
		}

		/// <summary>
		/// The docking manager keeps track only of shader panels that are visible.
		/// </summary>
		protected void ShaderPanel_IsVisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			bool bVisible = ( bool )e.NewValue;

			if( bVisible )
			{
				TallaTorDockingManager.AddShaderPanel( this );
			}
			else
			{
				TallaTorDockingManager.RemoveShaderPanel( this );
			}
		}

		static ShaderPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata( 
				typeof( ShaderPanel ), new FrameworkPropertyMetadata( typeof( ShaderPanel ) ) );

			// Width and height changes are tracked so the bounds stored for design mode follow the
			// size.
			WidthProperty.OverrideMetadata( typeof( ShaderPanel ),
				new FrameworkPropertyMetadata( new PropertyChangedCallback( WidthChangedEvent ) ) );
			HeightProperty.OverrideMetadata( typeof( ShaderPanel ),
				new FrameworkPropertyMetadata( new PropertyChangedCallback( HeightChangedEvent ) ) );
		}
		#endregion



		#region Properties
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		protected bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode( this );
			}
		}
		#endregion



		#region HitTestCore
		// HitTestCore is called as a successful part of the VisualTreeHelper.HitTest(DependencyObject, HitTestFilterCallback, HitTestResultCallback, GeometryHitTestParameters, HitTestResultBehavior) call.
		protected override GeometryHitTestResult HitTestCore( GeometryHitTestParameters hitTestParameters )
		{
			// Never hit by geometry tests, so the panel does not take input from what lies beneath
			// it.
			return( null );
		}

		// HitTestCore is called as a successful part of the VisualTreeHelper.HitTest(DependencyObject, HitTestFilterCallback, HitTestResultCallback, PointHitTestParameters, HitTestResultBehavior) call.
		protected override HitTestResult HitTestCore( PointHitTestParameters hitTestParameters )
		{
			// Only hit test the panel in design mode.
			if( DesignMode )
			{
				Rect rect = new Rect( 0, 0, this.Width, this.Height );

				if( rect.Contains( hitTestParameters.HitPoint ) )
				{
					return( new PointHitTestResult( this, hitTestParameters.HitPoint ) );
				}
			}

			return( null );
		}
		#endregion



		#region VisualTreeChanged
		// Invoked when the parent of this Visual in the visual tree is changed.
		protected override void OnVisualParentChanged( DependencyObject oldParent )
		{
			base.OnVisualParentChanged( oldParent );
		}

		// Renders Control.
		protected override void OnRender( DrawingContext drawingContext )
		{
			// The panel draws its host's background rather than its own, so hosts of other types
			// leave it unpainted.
			if( this.Parent == null )
			{
				return;
			}
		
			if( this.Parent is FlexDropDownMenu )
			{
				FlexDropDownMenu menu = this.Parent as FlexDropDownMenu;
				menu.RenderBackground( drawingContext );
			}
			else if( this.Parent is FlexPanel )
			{
				FlexPanel panel = this.Parent as FlexPanel;
				panel.RenderBackground( drawingContext );
			}
			else if( this.Parent is FlexDocument )
			{
				FlexDocument doc = this.Parent as FlexDocument;
				doc.RenderBackground( drawingContext );
			}
			else if( this.Parent is FlexToolBar )
			{
				FlexToolBar toolbar = this.Parent as FlexToolBar;
				toolbar.RenderBackground( drawingContext );
			}
			else if( this.Parent is MinimizedDocumentBar )
			{
				MinimizedDocumentBar bar = this.Parent as MinimizedDocumentBar;
				bar.RenderBackground( drawingContext );
			}
			else if( this.Parent is FlexListBox )
			{
				FlexListBox listbox = this.Parent as FlexListBox;
				listbox.RenderBackground( drawingContext );
			}
		}
		#endregion



		#region Methods
		// This method will force O.S to update the shaperPanel's visual when the main window
		// is maximized/resized.
		internal void Refresh()
		{
			if( !DesignMode && TallaTorDockingManager.MDIParent.MDIClosing )
			{
				return;
			}

			Rect rect = Bounds;
			
			// Don't refresh if the main window is closing or empty bounds.
			if( rect.IsEmpty )
			{
				return;
			}
			
			// This method will force layout the special shaper when the main 
			// window is maximized/ressized.
			bool bWidthAuto = Double.IsNaN( Width );
			bool bHeightAuto = Double.IsNaN( Height );
			
			// InvalidateVisual makes OnRender run again so the host background is painted for the
			// new size.
			InvalidateMeasure();
			InvalidateVisual();
			Width = rect.Width;
			Height = rect.Height;
			
			Arrange( rect );
			
			if( bWidthAuto )
				Width = Double.NaN;
			if( bHeightAuto )
				Height = Double.NaN;
		}


		// Arranges.
		public new void Arrange( Rect finalRect )
		{
			// Keeps the last arranged rectangle, which Bounds returns in design mode when the
			// parent is not one of this library's types.
			m_rectBounds = finalRect;

			base.Arrange( finalRect );
		}
		#endregion



		#region Properties
		// Gets the bounds of the ShaderPanel.
		internal 
			virtual Rect Bounds
		{
			get
			{
				if( DesignMode && !TallaTorUtil.IsTallaTorClassType( this.Parent ) )
				{
					return( m_rectBounds );
				}

				return( TallaTorUtil.GetBounds( this ) );
			}
		}


		// Gets or sets the OriginalEffect.
		internal Effect OriginalEffect
		{
			get
			{
				return m_nOriginalEffect;
			}
			set
			{
				m_nOriginalEffect = value;
			}
		}
		#endregion



		#region Event Handler
		private static void WidthChangedEvent( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			if( !(sender is ShaderPanel ) )
			{
				return;
			}

			ShaderPanel panel = sender as ShaderPanel;
			panel.WidthChangedEvent();
		}

		
		protected virtual void WidthChangedEvent()
		{
			// Only updates bounds that were already set by Arrange in design mode.
			if( !DesignMode || m_rectBounds.IsEmpty || Double.IsNaN( Width ) )
			{
				return;
			}

			m_rectBounds.Width = Width;
		}


		private static void HeightChangedEvent( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			if( !(sender is ShaderPanel ) )
			{
				return;
			}

			ShaderPanel panel = sender as ShaderPanel;
			panel.HeightChangedEvent();
		}


		protected virtual void HeightChangedEvent()
		{
			if( !DesignMode || m_rectBounds.IsEmpty || Double.IsNaN( Height ) )
			{
				return;
			}

			m_rectBounds.Height = Height;
		}
		#endregion



		#region Members
		private Effect m_nOriginalEffect;
		private Rect m_rectBounds = Rect.Empty;
		#endregion
	}
}
