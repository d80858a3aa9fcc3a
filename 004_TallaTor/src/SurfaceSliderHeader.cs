/*
 * Sizes a header panel from a shared header-height setting, and re-applies that height after a
 * theme change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor
{
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [DesignTimeVisible(true)]
    public class SurfaceSliderHeader : SurfaceSliderBasePanel
    {
        #region - Constructor 

        public SurfaceSliderHeader()
            : base()
        {
        }
        #endregion

        #region - virtual function 
        /// <summary>
        /// Width is the MDI frame width at run time; the designer has no frame, so it uses the
        /// primary screen width instead. Height is the shared setting in both cases.
        /// </summary>
        public virtual Size MeasureSize()
        {
            if (!DesignMode)
                return new Size(TallaTorDockingManager.MDIParent.MDIFrame.Width
                    , TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight);
            else
                return new Size(SystemParameters.PrimaryScreenWidth
                    , TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight);

        }
        #endregion

        #region - Theme Resource Changed 

        protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // A NaN height means the header is auto-sized by layout, so only an explicitly set
            // height is replaced with the setting.
            if (!double.IsNaN(this.Height) && !double.IsInfinity(this.Height))
            {
                this.Height = TallaTor.SystemManager.FlexParameters.SurfaceSliderHeaderHeight;
            }
            // The base handler runs after the height is updated, so it already sees the new value.
            base.Resource_ThemeChanged(sender, e);
        }
        #endregion
    }
}
