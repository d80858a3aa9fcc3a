/*
 * Keeps track of a FlexListBox selected in the designer. The first activation records its model
 * item and subscribes to the control's Unloaded and SizeChanged events. Unloading removes those
 * handlers and clears the model, so the next activation subscribes afresh. GetModelItem maps an
 * element back to its model item by checking the list box and then its Children collection.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor.Design
{
    internal class FlexListBoxAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// This is reassigned on every Activate, even when the model item is already recorded.
        /// </summary>
        FlexListBox m_ListBox = null;

        public FlexListBoxAdornerProvider()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            // the ListBox 
            m_ListBox = item.GetCurrentValue() as FlexListBox;
             
            // Subscribing only while no model is recorded keeps repeated activations from adding
            // duplicate handlers.
            if (this.AdornedControlModel == null)
            {
                this.AdornedControlModel = item;

                Size DesignSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);

                // keep tracking the size of the listbox
                m_ListBox.Unloaded += new RoutedEventHandler(ListBox_Unloaded);
                m_ListBox.SizeChanged += new SizeChangedEventHandler(ListBox_SizeChanged);
            }
        }

        protected void ListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method.
        /// </summary>
        protected void ListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_AdornedControlModel != null)
            {
                // clear the previous monitor
                m_ListBox.Unloaded -= new RoutedEventHandler(ListBox_Unloaded);
                m_ListBox.SizeChanged -= new SizeChangedEventHandler(ListBox_SizeChanged);
               
                m_AdornedControlModel = null;
            }
        }

        /// <summary>
        /// The adorned item itself is checked first, then its direct children by reference, then
        /// DesignerUtility.GetModelItem over the same collection. Null is returned when there is no
        /// Children property.
        /// </summary>
        protected ModelItem GetModelItem(DependencyObject item)
        {
            if (item == null) return null;
            if (m_AdornedControlModel == null) return null;

            if (m_AdornedControlModel.GetCurrentValue() == item)
            {
                return m_AdornedControlModel;
            }
            else if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection Collection = m_AdornedControlModel.Properties["Children"].Collection;
                foreach (ModelItem i in Collection)
                {
                    if (i.GetCurrentValue() == item)
                    {
                        return i;
                    }
                }
                return DesignerUtility.GetModelItem(item, Collection);

            }
            return null;
        }

        protected override void Deactivate()
        {
            base.Deactivate();
        }

 
        internal ModelItem AdornedControlModel
        {
            get { return m_AdornedControlModel; }

            set
            {
                if (m_AdornedControlModel == value) return;

                m_AdornedControlModel = value; 
            }
        }
    }
}
