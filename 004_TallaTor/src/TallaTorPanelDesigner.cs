/*
 * Keeps a FlexPanel holding a single content element at design time. When the model reports a
 * visual added directly under the panel and the panel treats it as an external child, it becomes
 * Content if the current content has no model item in Children; otherwise it is nested inside the
 * existing content item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Services;
using Microsoft.Windows.Design.Interaction;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor {
	public class TallaTorPanelDesigner : TallaTorDesigner {
		public TallaTorPanelDesigner(DependencyObject source)
			: base(source) {

		}
		protected override void Designer_ModelChanged(object sender, ModelChangedEventArgs e) {
			base.Designer_ModelChanged(sender, e);
			if (e.ItemsAdded != null) {
				IEnumerator<ModelItem> itr = e.ItemsAdded.GetEnumerator();
				while (itr.MoveNext()) {
					ModelItem item = itr.Current;
					object itemValue = item.GetCurrentValue();
					if (itemValue is System.Windows.Media.Visual && !(itemValue is System.Windows.Controls.UIElementCollection)) {
						if (item.Parent != null && item.Parent.GetCurrentValue() == m_Source) {
							FlexPanel panel = m_Source as FlexPanel;
							if (panel.IsExternalChild(itemValue as UIElement)) {
								if (item.Parent.Properties.Find("Children") != null) {
									ModelItemCollection childCollection = item.Parent.Properties["Children"].Collection;
									ModelItem oldItem = DesignerUtility.GetModelItem(panel.Content, childCollection);
									// No model item for the current content means nothing to nest
									// into, so the old Content is taken out of Children and
									// replaced by the new element.
									if (oldItem == null) {
										panel.Children.Remove(panel.Content);
										panel.Content = itemValue as UIElement;
									} else {
										// An added item that is itself the content item is left
										// alone; the reparenting runs inside an edit scope so it
										// lands as one change.
										if (oldItem != item) {
											childCollection.Remove(item);
											ModelEditingScope editScope = DesignerUtility.BeginEdit(oldItem);
											ModelParent.Parent(DesignerView.Context, oldItem, item);
											DesignerUtility.CompleteAndDispose(editScope);
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
