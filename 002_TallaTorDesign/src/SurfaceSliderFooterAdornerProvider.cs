/*
 * Selection adorner for a SurfaceSliderFooter. Activate hooks the footer's SizeChanged event,
 * walks model parents to find the enclosing SurfaceSlider, and makes this provider active in that
 * slider's Designer. Each size change writes the new size back onto the footer and refreshes the
 * slider. Deactivate removes the handler before the base teardown.
 */
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using TallaTor;

namespace TallaTor.Design
{
    internal class SurfaceSliderFooterAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private SurfaceSliderFooter m_SurfaceSliderFooter = null;
        
        #region Constructor, categories, and initialization

        public SurfaceSliderFooterAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;
            m_SurfaceSliderFooter = item.GetCurrentValue() as SurfaceSliderFooter;
            // The handler is attached before the slider lookup, so it stays attached even when no
            // SurfaceSlider ancestor is found. Deactivate removes it in every case.
            m_SurfaceSliderFooter.SizeChanged += new SizeChangedEventHandler(SurfaceSliderFooter_SizeChanged);

            SurfaceSlider slider = GetRootParent(item) as SurfaceSlider;
            if (slider == null)
                return;

            Designer = slider.Designer;
            if (Designer != null)
            {
                Designer.ActiveAdornerProvider = this;
            }
        }

        #endregion

        /// <summary>
        /// The slider is looked up again on every event rather than cached. If the footer is no
        /// longer under a SurfaceSlider, nothing changes.
        /// </summary>
        protected void SurfaceSliderFooter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null)
                return;

            m_SurfaceSliderFooter.InvalidateMeasure();
            // Copying e.NewSize into Width and Height fixes the footer at the size it just reached
            // before the slider re-lays itself out.
            m_SurfaceSliderFooter.Width = e.NewSize.Width;
            m_SurfaceSliderFooter.Height = e.NewSize.Height;

            slider.Refresh();
        }

        protected override void Deactivate()
        {
            // A newly built delegate removes the earlier one because delegates compare equal by
            // target and method.
            m_SurfaceSliderFooter.SizeChanged -= new SizeChangedEventHandler(SurfaceSliderFooter_SizeChanged);

            base.Deactivate();
        }

        /// <summary>
        /// Climbs from the given model item through Parent links and returns the first current
        /// value that is a SurfaceSlider. The item itself counts, so a footer directly inside a
        /// slider resolves in two steps. Returns null once the chain runs out.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem item = modelitem;
            while (item != null)
            {
                object root = item.GetCurrentValue();
                if (root is SurfaceSlider)
                {
                    return root;
                }

                item = item.Parent;
            }

            return null;
        }
    }
}
