/*
 * Enforces the structure of a SurfaceSlider at design time: each item the model reports as added
 * is checked against its parent and removed from Children when it does not fit. The slider itself
 * takes only a footer, a header and a tasks panel, at most one of each; a tasks panel takes only
 * TaskGroup items; a task group takes only TaskGroupHeader and TaskButton items, with at most one
 * header. After every model change the slider is widened to its measured width when needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Services;
using Microsoft.Windows.Design.Interaction;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor {
	public class TallaTorSurfaceSliderDesigner : TallaTorDesigner {
		public TallaTorSurfaceSliderDesigner(DependencyObject source)
			: base(source) {

		}
		protected override void Designer_ModelChanged(object sender, ModelChangedEventArgs e) {
			base.Designer_ModelChanged(sender, e);
			if (e.ItemsAdded != null) {
				IEnumerator<ModelItem> itr = e.ItemsAdded.GetEnumerator();
				while (itr.MoveNext()) {
					ModelItem item = itr.Current;
					object itemValue = item.GetCurrentValue();
					// A collection holding exactly one element stands for that element, whose
					// model item is looked up instead; collections of any other size are skipped.
					if (itemValue is UIElementCollection) {
						UIElementCollection collection = itemValue as UIElementCollection;
						if (collection.Count != 1) {
							continue;
						}
						itemValue = collection[0];
						item = DesignerUtility.GetModelItem(itemValue as DependencyObject);
					}
					if (item == null || item.Parent == null) {
						continue;
					}
					DependencyObject parent = item.Parent.GetCurrentValue() as DependencyObject;
					if (parent is SurfaceSlider) {
						if (CanBeSurfaceSliderChild(item) == false) {
							// Items under the slider are removed from the model item of m_Source,
							// the designed control, rather than from the parent found above.
							RemoveItem(m_Source, item);
						} else if (itemValue is SurfaceSliderFooter && GetFooterCount() > 1) {
							RemoveItem(m_Source, item);
						} else if (itemValue is SurfaceSliderHeader && GetHeaderCount() > 1) {
							RemoveItem(m_Source, item);
						} else if (itemValue is SurfaceSliderTasksPanel && GetTaskPanelCount() > 1) {
							RemoveItem(m_Source, item);
						}
					} else if (parent is SurfaceSliderTasksPanel) {
						if (CanBeTaskPanelChild(item) == false) {
							RemoveItem(parent, item);
						}
					} else if (parent is TaskGroup) {
						if (CanBeTaskGroupChild(item) == false) {
							RemoveItem(parent, item);
						} else if (itemValue is TaskGroupHeader && GetTaskGroupHeaderCount(parent) > 1) {
							RemoveItem(parent, item);
						}
					}
				}
			}
			// Runs even when nothing was added or everything added was removed.
			UpdateSurfaceSliderSize();
		}
		protected void UpdateSurfaceSliderSize() {
			SurfaceSlider slider = m_Source as SurfaceSlider;
			if (slider == null) {
				return;
			}
			double nWidth = slider.MeasureDesiredWidth();
			// Only grows: with Width 200 and a measured 150 the width stays 200, with a measured
			// 260 it becomes 260.
			slider.Width = Math.Max(slider.Width, nWidth);
			slider.InvalidateVisual();
		}
		private bool CanBeSurfaceSliderChild(ModelItem item) {
			if (item == null) {
				return false;
			}
			if (item.GetCurrentValue() is SurfaceSliderFooter || item.GetCurrentValue() is SurfaceSliderHeader || item.GetCurrentValue() is SurfaceSliderTasksPanel) {
				return true;
			}
			return false;
		}
		private bool CanBeTaskPanelChild(ModelItem item) {
			if (item == null) {
				return false;
			}
			if (item.GetCurrentValue() is TaskGroup) {
				return true;
			}
			return false;
		}
		private bool CanBeTaskGroupChild(ModelItem item) {
			if (item == null) {
				return false;
			}
			if (item.GetCurrentValue() is TaskGroupHeader || item.GetCurrentValue() is TaskButton) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Counts footers among the Children of the designed control's model item, returning 0 when
		/// it has none; the header, tasks panel and task group header counters below work the same
		/// way.
		/// </summary>
		private int GetFooterCount() {
			ModelItem mi = DesignerUtility.GetModelItem(m_Source);
			if (mi == null) {
				return 0;
			}
			int nCount = 0;
			ModelItemCollection mic = mi.Properties["Children"].Collection;
			foreach (ModelItem item in mic) {
				if (item.GetCurrentValue() is SurfaceSliderFooter) {
					nCount++;
				}
			}
			return nCount;
		}
		private int GetHeaderCount() {
			ModelItem mi = DesignerUtility.GetModelItem(m_Source);
			if (mi == null) {
				return 0;
			}
			int nCount = 0;
			ModelItemCollection mic = mi.Properties["Children"].Collection;
			foreach (ModelItem item in mic) {
				if (item.GetCurrentValue() is SurfaceSliderHeader) {
					nCount++;
				}
			}
			return nCount;
		}
		private int GetTaskPanelCount() {
			ModelItem mi = DesignerUtility.GetModelItem(m_Source);
			if (mi == null) {
				return 0;
			}
			int nCount = 0;
			ModelItemCollection mic = mi.Properties["Children"].Collection;
			foreach (ModelItem item in mic) {
				if (item.GetCurrentValue() is SurfaceSliderTasksPanel) {
					nCount++;
				}
			}
			return nCount;
		}
		private int GetTaskGroupHeaderCount(object taskGroup) {
			ModelItem mi = DesignerUtility.GetModelItem(taskGroup as DependencyObject);
			if (mi == null) {
				return 0;
			}
			int nCount = 0;
			ModelItemCollection mic = mi.Properties["Children"].Collection;
			foreach (ModelItem item in mic) {
				if (item.GetCurrentValue() is TaskGroupHeader) {
					nCount++;
				}
			}
			return nCount;

		}
		/// <summary>
		/// Does nothing when the item is null or the parent has no model item.
		/// </summary>
		private void RemoveItem(DependencyObject parent, ModelItem item) {
			if (item == null) {
				return;
			}
			ModelItem mi = DesignerUtility.GetModelItem(parent);
			if (mi == null) {
				return;
			}
			ModelItemCollection mic = mi.Properties["Children"].Collection;
			mic.Remove(item);
		}
	}
}
