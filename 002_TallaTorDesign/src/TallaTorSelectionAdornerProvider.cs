/*
 * A primary-selection adorner provider whose only added behaviour is to look up the next selected
 * item from the adorned model when a designer is assigned, and to pass that item to the designer.
 */
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using System.Windows;

namespace TallaTor.Design
{
    internal class TallaTorSelectionAdornerProvider : PrimarySelectionAdornerProvider
    {
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
        }

        protected override void Deactivate()
        {
            base.Deactivate();
        }

        internal DesignerView GetDesignerView()
        {
            // Returns null when the adorned model, its root or the root's current value is
            // missing.
            if (null == m_AdornedControlModel || null == m_AdornedControlModel.Root ||
                null == m_AdornedControlModel.Root.GetCurrentValue())
            {
                return null;
            }

            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }

        protected TallaTorDesigner Designer
        {
            get { return m_Designer; }
            set 
            { 
                m_Designer = value;
                if (null != m_Designer)
                {
                    // The lookup uses m_AdornedControlModel as it stands at the moment of
                    // assignment, so that model has to be set before Designer is assigned.
                    ModelItem item = DesignerUtility.GetNextSelectedItem(m_AdornedControlModel);
                    m_Designer.UpdateNextSelectedItem(item);
                }
            }
        }

        private TallaTorDesigner m_Designer = null;

        protected ModelItem m_AdornedControlModel;
        protected AdornerPlacementCollection m_Placement;
    }

}
