/*
 * Selection adorner for a TaskGroup that shows a combo box of item kinds aligned to the group's
 * right edge. Picking an entry creates that item inside the group. Activate joins the enclosing
 * SurfaceSlider's Designer and then, once per group, strips decorators, hooks zoom changes and the
 * parent collection's CollectionChanged, and sets TaskGroup, whose setter owns the size and unload
 * handlers. Zoom and size changes re-place and re-size the combo box. Collection changes, size
 * changes and new items widen the slider without ever shrinking it. Deactivate and Unloaded undo
 * the hooks and the adorner.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Collections.Specialized;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using TallaTor;

namespace TallaTor.Design
{
    internal class TaskGroupAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private TaskGroup m_TaskGroup = null;
        private ComboBox m_AddToolItemComboBox = null;

        private AdornerPanel m_AdornerPanel = null;
        /// <summary>
        /// Collection of the group's model parent, stored so the CollectionChanged handler can be
        /// removed later.
        /// </summary>
        private ModelItemCollection m_ParentCollection = null;

        /// <summary>
        /// NaN means no position has been applied since the adorner was created.
        /// SetAddMenuItemComboBoxPosition uses it to choose the first-placement terms, and
        /// DestroyAdornerPanel resets it.
        /// </summary>
        private double m_dOffset = double.NaN;

        #region Constructor, categories, and initialization

        public TaskGroupAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;

            SurfaceSlider slider = GetRootParent(item) as SurfaceSlider;
            if (slider == null)
                return;

            Designer = slider.Designer;
            if (Designer != null)
            {
                Designer.ActiveAdornerProvider = this;
            }

            // An already-set TaskGroup means the hooks below are in place, so a repeated Activate
            // returns before adding them again.
            if (TaskGroup != null)
                return;
            
            DesignerView dView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(dView);
            DesignerUtility.RemoveDecoratorBounds(dView);
                    
            dView.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);
            // Unhooked in Deactivate and TaskGroup_Unloaded.
            m_ParentCollection = m_AdornedControlModel.Parent.Content.Collection;
            // Any change in the parent's collection, such as a sibling group added or removed,
            // triggers a slider width update.
            m_ParentCollection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);

            // TaskGroup must be set before CreateAdornerPanel, because sizing reads
            // TaskGroup.GetContentHeight.
            TaskGroup = item.GetCurrentValue() as TaskGroup;

            CreateAdornerPanel();
        }

        #endregion

        protected override void Deactivate()
        {
            DesignerView dView = GetDesignerView();
            if (dView != null)
            {
                dView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }
            // The null check covers an Activate that returned before the collection was hooked.
            if (m_ParentCollection != null)
                m_ParentCollection.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);

            DestroyAdornerPanel();

            TaskGroup = null;
            base.Deactivate();
        }

        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView dView = GetDesignerView();
            if (dView == null)
                return;

            UpdateAddMenuItemComboBox();
        }

        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }

            this.Adorners.Clear();

            if (m_AddToolItemComboBox != null)
            {
                m_AddToolItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddToolItemComboBox = null;
            }

            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }

            m_dOffset = double.NaN;
        }

        internal void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSurfaceSliderSize();
        }

        /// <summary>
        /// Math.Max only lets the slider grow. For example, at width 300 a desired width of 250
        /// keeps 300, while a desired width of 400 sets 400.
        /// </summary>
        protected void UpdateSurfaceSliderSize()
        {
            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null)
                return;

            double dDesiredWidth = slider.MeasureDesiredWidth();
            slider.Width = Math.Max(slider.Width, dDesiredWidth);
            slider.Refresh();
        }

        /// <summary>
        /// Finds the model property named ButtonType and sets it through an editing scope, so the
        /// value is written to the design model and not only to the live control. A null scope
        /// leaves the model unchanged.
        /// </summary>
        private void UpdateTaskButtonType(ModelItem button, TaskButtonType nButtonType)
        {
            using (ModelEditingScope scope = DesignerUtility.BeginEdit(button))
            {
                if (scope != null)
                {
                    foreach (ModelProperty child in button.Properties)
                    {
                        if (child.Name == "ButtonType")
                        {
                            child.SetValue(nButtonType);
                            break;
                        }
                    }

                    DesignerUtility.CompleteAndDispose(scope);
                }
            }
        }

        /// <summary>
        /// Only a real change swaps subscriptions. The old group's handlers are removed before the
        /// new group's are added.
        /// </summary>
        private TaskGroup TaskGroup
        {
            get
            {
                return m_TaskGroup;
            }
            set
            {
                if (m_TaskGroup != value)
                {
                    if (m_TaskGroup != null)
                    {
                        m_TaskGroup.SizeChanged -= new SizeChangedEventHandler(TaskGroup_SizeChanged);
                        m_TaskGroup.Unloaded -= new RoutedEventHandler(TaskGroup_Unloaded);
                    }

                    m_TaskGroup = value;

                    if (m_TaskGroup != null)
                    {
                        m_TaskGroup.SizeChanged += new SizeChangedEventHandler(TaskGroup_SizeChanged);
                        m_TaskGroup.Unloaded += new RoutedEventHandler(TaskGroup_Unloaded);
                    }
                }
            }
        }

        protected void TaskGroup_Unloaded(object sender, RoutedEventArgs e)
        {
            // The collection hooked in Activate is kept, since the model parent may be cleared
            // already.
            if (m_ParentCollection != null)
                m_ParentCollection.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);

            DestroyAdornerPanel();
            TaskGroup = null;
        }

        protected void TaskGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSurfaceSliderSize();
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// A reverse step cancels the previous horizontal offset, the size is refreshed, and a
        /// forward step adds the new offset, because placement terms add up.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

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
        /// Scaled by the zoom level. The width comes from FlexParameters.ComboBoxSize and the
        /// height from the group's content height.
        /// </summary>
        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddToolItemComboBox == null)
                return;

            DesignerView dView = GetDesignerView();
            m_AddToolItemComboBox.LayoutTransform = new ScaleTransform(dView.ZoomLevel, dView.ZoomLevel);

            m_AddToolItemComboBox.Width = SystemManager.FlexParameters.ComboBoxSize.Width;
            m_AddToolItemComboBox.Height = TaskGroup.GetContentHeight();
        }

        /// <summary>
        /// The first call uses factor 1 and offset −width, so the box's right edge meets the
        /// group's right edge. That call also moves the box down by the group height minus the box
        /// height; for example, 100 − 80 = 20. Later calls use factor 0 and only add +width
        /// (reverse) or −width (forward). A reverse–forward pair therefore cancels whenever the
        /// width is unchanged in between.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            if (m_AddToolItemComboBox == null)
                return;

            DesignerView dView = GetDesignerView();
            bool bIsFirstTime = double.IsNaN(m_dOffset);

            m_dOffset = m_AddToolItemComboBox.Width;
            double dTopOffsetHeight = bIsFirstTime ? TaskGroup.Height - m_AddToolItemComboBox.Height : 0;

            m_Placement.PositionRelativeToContentWidth(bIsFirstTime ? 1 : 0, bReverse ? m_dOffset : -m_dOffset);
            m_Placement.PositionRelativeToContentHeight(0, dTopOffsetHeight);
        }

        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this event again. This check ends that
            // second pass.
            if (m_AddToolItemComboBox.SelectedIndex == -1)
                return;

            string strSelectedItem = m_AddToolItemComboBox.SelectedItem.ToString();

            ITEM_TYPE_ID id = DesignerUtil.GetItemID(strSelectedItem);

            ModelItem item = DesignerUtil.CreateItem(id, this.Context);
            if (item == null)
                return;

            if (item.Parent != m_AdornedControlModel)
            {
                ModelEditingScope scope = DesignerUtility.BeginEdit(m_AdornedControlModel);
                ModelParent.Parent(this.Context, m_AdornedControlModel, item);
                DesignerUtility.CompleteAndDispose(scope);
            }

            // Only the four task button kinds set ButtonType on the live button. Any other id
            // keeps the type it was created with. The value is then written through the model as
            // well.
            TaskButton button = item.GetCurrentValue() as TaskButton;
            switch (id)
            {
                case ITEM_TYPE_ID.SMALL_TASKBUTTON:
                    button.ButtonType = TaskButtonType.SMALL;
                    break;
                case ITEM_TYPE_ID.HORIZONAL_MEDIUM_TASKBUTTON:
                    button.ButtonType = TaskButtonType.HORIZONTAL_MEDIUM;
                    break;
                case ITEM_TYPE_ID.VERTICAL_MEDIUM_TASKBUTTON:
                    button.ButtonType = TaskButtonType.VERTICAL_MEDIUM;
                    break;
                case ITEM_TYPE_ID.LARGE_TASKBUTTON:
                    button.ButtonType = TaskButtonType.LARGE;
                    break;
            }

            UpdateTaskButtonType(item, button.ButtonType);

            // Clearing the selection lets the same entry be picked again for the next item.
            m_AddToolItemComboBox.SelectedIndex = -1;

            SetAddMenuItemComboBoxSize();
            UpdateSurfaceSliderSize();

            TaskGroup.InvalidateVisual();
        }

        /// <summary>
        /// Nothing is built without a designer Context or when a panel already exists. Sizing runs
        /// again after the list is filled, before the placement terms are added.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (m_AdornerPanel != null || this.Context == null)
                return;

            m_AddToolItemComboBox = new ComboBox();
            m_AddToolItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
            m_AddToolItemComboBox.Visibility = Visibility.Visible;
            SetAddMenuItemComboBoxSize();
            m_AddToolItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

            DesignerUtil.CreateAddItemListForTaskGroup(m_AddToolItemComboBox);
            SetAddMenuItemComboBoxSize();

            m_Placement = new AdornerPlacementCollection();

            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddToolItemComboBox);

            this.Adorners.Add(m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(m_AddToolItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddToolItemComboBox, AdornerStretch.None);

            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            SetAddMenuItemComboBoxPosition(false);

            AdornerPanel.SetPlacements(m_AddToolItemComboBox, m_Placement);
        }
    }
}
