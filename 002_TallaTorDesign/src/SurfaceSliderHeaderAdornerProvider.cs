/*
 * Selection adorner for a SurfaceSliderHeader, built the same way as the footer one. On activation
 * it subscribes to the header's size changes and registers itself as the active provider of the
 * enclosing SurfaceSlider's Designer. Each resize pins the header to its new size and refreshes
 * the slider. Deactivate unsubscribes before handing off to the base class.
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
    internal class SurfaceSliderHeaderAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private SurfaceSliderHeader m_SurfaceSliderHeader = null;
        
        #region Constructor, categories, and initialization

        public SurfaceSliderHeaderAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;
            m_SurfaceSliderHeader = item.GetCurrentValue() as SurfaceSliderHeader;
            
            // Subscribing happens before the slider lookup, so the handler is attached even when
            // Activate returns early, and Deactivate unhooks it in every case.
            m_SurfaceSliderHeader.SizeChanged += new SizeChangedEventHandler(SurfaceSliderHeader_SizeChanged);
                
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
        /// Only a header that still sits under a SurfaceSlider reacts. The lookup repeats on each
        /// event because the model tree can change between resizes.
        /// </summary>
        protected void SurfaceSliderHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null)
                return;

            m_SurfaceSliderHeader.InvalidateMeasure();
            // The header keeps its new measured size as an explicit Width and Height, and the
            // slider then refreshes around it.
            m_SurfaceSliderHeader.Width = e.NewSize.Width;
            m_SurfaceSliderHeader.Height = e.NewSize.Height;

            slider.Refresh();
        }

        protected override void Deactivate()
        {
            m_SurfaceSliderHeader.SizeChanged -= new SizeChangedEventHandler(SurfaceSliderHeader_SizeChanged);

            base.Deactivate();
        }

        /// <summary>
        /// Walks up from the given item, the item itself included, and returns the first current
        /// value that is a SurfaceSlider, or null at the top of the model tree.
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
