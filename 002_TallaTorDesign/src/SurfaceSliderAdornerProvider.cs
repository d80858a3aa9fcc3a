/*
 * Adorns a SurfaceSlider at design time while it is primary selection and shifts the designer view
 * so a recorded point on the slider lands at the view's top-left corner. Activate hooks
 * root-model, view and slider events once and sets up the slider's designer on first use.
 * DesignView_LayoutUpdated records the shift while it is NaN, zoom changes reset it, and
 * TranslateSurfaceSliderToLeftTopCorner arranges the view at the negated point.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using TallaTor;

namespace TallaTor.Design
{
	internal class SurfaceSliderAdornerProvider : PrimarySelectionAdornerProvider
	{
		public SurfaceSliderAdornerProvider()
		{
		}

		/// <summary>
		/// m_AdornedControlModel doubles as the subscription flag: hooks are added only while it is
		/// null and it is reset only in SurfaceSlider_Unloaded, so repeated activations do not
		/// stack handlers.
		/// </summary>
		protected override void Activate(ModelItem item)
		{
			base.Activate(item);
			if (base.Context == null)
			{
				return;
			}
			this.m_SurfaceSlider = (item.GetCurrentValue() as SurfaceSlider);

			if (this.m_AdornedControlModel == null)
			{
				this.m_AdornedControlModel = item;
				this.m_AdornedControlModel.Root.PropertyChanged += this.Root_PropertyChanged;
				DesignerView designerView = this.GetDesignerView();
				designerView.Unloaded += this.DesignView_Unloaded;
				designerView.LayoutUpdated += this.DesignView_LayoutUpdated;
				designerView.ZoomLevelChanged += this.DesignView_ZoomLevelChanged;
				designerView.SizeChanged += this.DesignView_SizeChanged;
				// A null Designer means this slider instance has not been set up yet. Resizing
				// and child cleanup happen once per instance.
				if (this.m_SurfaceSlider.Designer == null)
				{
					Size designSize = DesignerUtility.GetDesignSize(this.m_AdornedControlModel);
					if (designSize.Width != this.m_SurfaceSlider.Width || designSize.Height != this.m_SurfaceSlider.Height)
					{
						DesignerUtility.SetWidthAndHeight(this.m_AdornedControlModel, this.m_SurfaceSlider.Width, this.m_SurfaceSlider.Height);
					}
					// Children is checked with Find first because the property may be absent. Only
					// non-TallaTor children are removed.
					if (this.m_AdornedControlModel.Properties.Find("Children") != null)
					{
						ModelItemCollection collection = this.m_AdornedControlModel.Properties["Children"].Collection;
						DesignerUtil.DeleteAllNonTallaTorItems(collection);
					}
					this.TranslateSurfaceSliderToLeftTopCorner();
					this.m_SurfaceSlider.Designer = new TallaTorSurfaceSliderDesigner(this.m_SurfaceSlider);
				}
				this.m_SurfaceSlider.Unloaded += this.SurfaceSlider_Unloaded;
				this.m_SurfaceSlider.SizeChanged += this.SurfaceSlider_SizeChanged;
			}
			
			if (this.m_SurfaceSlider != null && this.m_SurfaceSlider.Designer != null)
			{
				this.m_SurfaceSlider.Designer.UpdateVisibleSubMenuList(null);
				this.m_SurfaceSlider.Designer.VisibleSubMenus.Clear();

			}

			this.m_SurfaceSlider.Designer.ActiveAdornerProvider = this;
			this.m_SurfaceSlider.InvalidateVisual();
		}

		/// <summary>
		/// Finds the view through GetDesignerView, so m_AdornedControlModel must still be set; with
		/// no view it detaches nothing.
		/// </summary>
		protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
		{
			DesignerView designerView = this.GetDesignerView();
			if (designerView == null)
			{
				return;
			}
			designerView.Unloaded -= this.DesignView_Unloaded;
			designerView.LayoutUpdated -= this.DesignView_LayoutUpdated;
			designerView.ZoomLevelChanged -= this.DesignView_ZoomLevelChanged;
			designerView.SizeChanged -= this.DesignView_SizeChanged;
		}

		/// <summary>
		/// The first layout (previous size 0 by 0) is ignored; later sizes go to
		/// DesignerUtility.SetWidthAndHeight and the view is realigned.
		/// </summary>
		protected void SurfaceSlider_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.PreviousSize.Width == 0.0 && e.PreviousSize.Height == 0.0)
			{
				return;
			}
			DesignerUtility.SetWidthAndHeight(this.m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);
			this.TranslateSurfaceSliderToLeftTopCorner();
		}

		protected void SurfaceSlider_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.m_AdornedControlModel != null)
			{
				this.m_SurfaceSlider.Unloaded -= this.SurfaceSlider_Unloaded;
				this.m_SurfaceSlider.SizeChanged -= this.SurfaceSlider_SizeChanged;
				this.m_AdornedControlModel.Root.PropertyChanged -= this.Root_PropertyChanged;
				// Called before the field is cleared because GetDesignerView returns null once
				// m_AdornedControlModel is null; clearing it last lets the next Activate subscribe
				// again.
				this.DesignView_Unloaded(sender, e);
				this.m_AdornedControlModel = null;
			}
		}

		protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.TranslateSurfaceSliderToLeftTopCorner();
		}

		protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
		{
			DesignerView designerView = sender as DesignerView;
			if (designerView == null)
			{
				return;
			}
			// NaN makes the next LayoutUpdated measure the point at the new zoom; until then the
			// call below returns at its NaN check.
			this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);
			this.TranslateSurfaceSliderToLeftTopCorner();
		}

		/// <summary>
		/// Arranges the view at the negated recorded point with its own arrange size, e.g. a
		/// recorded (150, 120) arranges it at (-150, -120). Does nothing while sizes are NaN or
		/// zero, the model or view is missing, or the point is NaN.
		/// </summary>
		internal void TranslateSurfaceSliderToLeftTopCorner()
		{
			if (this.m_SurfaceSlider == null || double.IsNaN(this.m_SurfaceSlider.Width) || double.IsNaN(this.m_SurfaceSlider.Height))
			{
				return;
			}
			if (this.m_AdornedControlModel == null)
			{
				return;
			}
			DesignerView designerView = this.GetDesignerView();
			if (designerView == null)
			{
				return;
			}
			double width = (double)this.m_AdornedControlModel.Properties["ActualWidth"].ComputedValue;
			double height = (double)this.m_AdornedControlModel.Properties["ActualHeight"].ComputedValue;
			Size szView = DesignerUtil.GetViewArrangeSize(designerView);
			if (szView.Width == 0.0 || szView.Height == 0.0 || width == 0.0 || height == 0.0)
			{
				return;
			}
			if (double.IsNaN(this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.X) || double.IsNaN(this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.Y))
			{
				return;
			}
			designerView.InvalidateArrange();
			designerView.InvalidateVisual();
			designerView.Arrange(new Rect(new Point(-this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.X, -this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.Y), szView));
		}

		/// <summary>
		/// Handlers stay attached after deactivation; only SurfaceSlider_Unloaded removes them.
		/// </summary>
		protected override void Deactivate()
		{
			if (this.m_SurfaceSlider != null && this.m_SurfaceSlider.Designer != null)
			{
				this.m_SurfaceSlider.Designer.UpdateVisibleSubMenuList(null);
			}
			base.Adorners.Clear();

			base.Deactivate();
		}

		internal DesignerView GetDesignerView()
		{
			if (this.m_AdornedControlModel == null || this.m_AdornedControlModel.Root == null || this.m_AdornedControlModel.Root.GetCurrentValue() == null)
			{
				return null;
			}
			return DesignerView.GetDesignerView(this.m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
		}

		protected void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Height" || e.PropertyName == "Width" || e.PropertyName == "DesignProperties.DesignHeight" || e.PropertyName == "DesignProperties.DesignWidth")
			{
				this.UpdateWidthAndHeight();
			}
		}

		/// <summary>
		/// Width always becomes the measured desired width. Height is floored at the minimum height
		/// plus twice the border: with 200 and 5 the floor is 210, so 150, NaN or infinity become
		/// 210 while 300 is kept.
		/// </summary>
		protected void UpdateWidthAndHeight()
		{
			if (this.m_SurfaceSlider == null)
			{
				return;
			}
			double dDesiredWidth = this.m_SurfaceSlider.MeasureDesiredWidth();
			double dMinHeight = SurfaceSlider.MeasureMinimumHeight() + 2.0 * TallaTor.SystemManager.FlexParameters.DesignTimeSurfaceSliderBorder;
			bool bHeightUnset = double.IsNaN(this.m_SurfaceSlider.Height) || double.IsInfinity(this.m_SurfaceSlider.Height);
			this.m_SurfaceSlider.Width = dDesiredWidth;
			this.m_SurfaceSlider.Height = (bHeightUnset || this.m_SurfaceSlider.Height < dMinHeight) ? dMinHeight : this.m_SurfaceSlider.Height;
		}

		/// <summary>
		/// PointFromScreen needs both visuals connected to a PresentationSource, hence the guard;
		/// converting the screen origin yields each element's screen position negated.
		/// </summary>
		protected void DesignView_LayoutUpdated(object sender, EventArgs e)
		{
			DesignerView designerView = this.GetDesignerView();
			if (this.m_SurfaceSlider == null || designerView == null || PresentationSource.FromVisual(this.m_SurfaceSlider) == null || PresentationSource.FromVisual(designerView) == null)
			{
				return;
			}
			Point ptSlider = this.m_SurfaceSlider.PointFromScreen(new Point(0.0, 0.0));
			Point ptView = designerView.PointFromScreen(new Point(0.0, 0.0));
			if (ptSlider.X == 0.0 && ptSlider.Y == 0.0)
			{
				return;
			}
			if (ptView.X == ptSlider.X && ptView.Y == ptSlider.Y)
			{
				return;
			}
			// Measured once and reused until a zoom change. At zoom 1, view at screen (100, 100)
			// and slider at (300, 250): x = -100 + 300 - 50 = 150, y = -100 + 250 - 30 = 120. A
			// coordinate where ptView is not greater becomes 0.
			if (double.IsNaN(this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.X) || double.IsNaN(this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime.Y))
			{
				ptSlider.X *= designerView.ZoomLevel;
				ptSlider.Y *= designerView.ZoomLevel;
				double x = (ptView.X > ptSlider.X) ? (ptView.X - ptSlider.X - this.m_dOffsetX) : (0.0);
				double y = (ptView.Y > ptSlider.Y) ? (ptView.Y - ptSlider.Y - this.m_dOffsetY) : (0.0);
				this.m_SurfaceSlider.InitMenuTopLeft_AtDesignTime = new Point(x, y);
			}
			this.TranslateSurfaceSliderToLeftTopCorner();
		}

		private ModelItem m_AdornedControlModel;

		private SurfaceSlider m_SurfaceSlider;

		/// <summary>
		/// Subtracted from the measured gap, so the recorded point is 50 smaller horizontally and
		/// 30 smaller vertically.
		/// </summary>
		private double m_dOffsetX = 50.0;

		private double m_dOffsetY = 30.0;
	}
}
