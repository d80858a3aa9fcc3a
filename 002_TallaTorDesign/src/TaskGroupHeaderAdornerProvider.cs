/*
 * Selection adorner for a TaskGroupHeader. It subscribes to the header's size changes and joins
 * the enclosing SurfaceSlider's Designer. Each resize pins the header to its new size, re-measures
 * the slider's tasks panel against the slider's free height, and refreshes both. Deactivate
 * removes the size handler.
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
    internal class TaskGroupHeaderAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private TaskGroupHeader m_TaskGroupHeader = null;
        
        #region Constructor, categories, and initialization

        public TaskGroupHeaderAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;
            m_TaskGroupHeader = item.GetCurrentValue() as TaskGroupHeader;
            // The handler is attached before the slider lookup, so it exists even if Activate
            // returns early, and Deactivate removes it unconditionally.
            m_TaskGroupHeader.SizeChanged += new SizeChangedEventHandler(TaskGroupHeader_SizeChanged); 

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

        protected override void Deactivate()
        {
            m_TaskGroupHeader.SizeChanged -= new SizeChangedEventHandler(TaskGroupHeader_SizeChanged);

            base.Deactivate();
        }

        /// <summary>
        /// Returns the first SurfaceSlider met while climbing model parents from the given item, or
        /// null when there is none.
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

        /// <summary>
        /// Does nothing unless the header sits under a SurfaceSlider that has a tasks panel, since
        /// the panel is what gets re-measured.
        /// </summary>
        protected void TaskGroupHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null || slider.TasksPanel == null)
                return;

            m_TaskGroupHeader.InvalidateMeasure();
            m_TaskGroupHeader.Width = e.NewSize.Width;
            m_TaskGroupHeader.Height = e.NewSize.Height;

            // The panel's height budget is the slider height minus the header and footer heights.
            // For example, 120 − 20 − 15 = 85.
            double dGivenHeight = slider.Height - SystemManager.FlexParameters.SurfaceSliderHeaderHeight - SystemManager.FlexParameters.SurfaceSliderFooterHeight;
            
            Size size = slider.TasksPanel.MeasureSize(dGivenHeight);
            // An empty Size from MeasureSize leaves the panel and slider as they are. Otherwise
            // the panel takes the measured size and both controls refresh.
            if (size.IsEmpty == false)
            {
                slider.TasksPanel.InvalidateMeasure();
                slider.TasksPanel.Width = size.Width;
                slider.TasksPanel.Height = size.Height;

                slider.TasksPanel.Refresh();
                slider.Refresh();
            }
        }
    }
}
