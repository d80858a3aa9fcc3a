/*
 * Footer panel for a SurfaceSlider. Its preferred size is the MDI frame's width (the primary
 * screen width in the designer) by the standard footer height, and on each theme change it resets
 * a fixed height to that standard value before repainting.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TallaTor
{
	/// <summary>
	/// A SurfaceSliderFooter is the footer panel on a SurfaceSlider
	/// </summary>
	[ToolboxItem(true)]
	[Microsoft.Windows.Design.ToolboxBrowsable(true)]
	[DesignTimeVisible(true)]
	public class SurfaceSliderFooter : SurfaceSliderBasePanel
	{
        #region Methods
        public SurfaceSliderFooter()
            : base()
		{
		}

		public virtual Size MeasureSize()
		{
			if (!DesignMode)
				return new Size(TallaTorDockingManager.MDIParent.MDIFrame.Width, SystemManager.FlexParameters.SurfaceSliderFooterHeight);
			return new Size(SystemParameters.PrimaryScreenWidth, SystemManager.FlexParameters.SurfaceSliderFooterHeight);
		}

		protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			// Only a fixed height is reset; an Auto height stays Auto.
			if (!Double.IsNaN(this.Height) && !Double.IsInfinity(this.Height))
				this.Height = SystemManager.FlexParameters.SurfaceSliderFooterHeight;
			base.Resource_ThemeChanged(sender, e);
		}
		#endregion
	}
}
