/*
 * Selection adorner for a TaskButton. Activate finds the enclosing SurfaceSlider and makes this
 * provider its Designer's active one. It then strips decorator margins and bounds from the
 * designer view and refreshes the button.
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
    internal class TaskButtonAdornerProvider: TallaTorSelectionAdornerProvider
    {
        #region Constructor, categories, and initialization

        public TaskButtonAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;

            // Without a SurfaceSlider ancestor, Activate stops here, so decorator removal and the
            // button refresh are skipped.
            SurfaceSlider slider = GetRootParent(item) as SurfaceSlider;
            if (slider == null)
                return;

            Designer = slider.Designer;
            if (Designer != null)
            {
                Designer.ActiveAdornerProvider = this;
            }

            DesignerView dView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(dView);
            DesignerUtility.RemoveDecoratorBounds(dView);

            // The refresh runs only after the provider has become active and the decorators are
            // gone.
            TaskButton button = item.GetCurrentValue() as TaskButton;
            button.Refresh();
        }

        #endregion

        /// <summary>
        /// Nothing is hooked in Activate, so teardown is left to the base class.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Walks from the item up through its model parents and returns the first SurfaceSlider
        /// value, or null.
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
