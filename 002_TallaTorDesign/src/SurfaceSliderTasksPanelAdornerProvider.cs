/*
 * Selection adorner for a SurfaceSliderTasksPanel that places an "Add a task group" button after
 * the existing task groups. Activate removes non-TallaTor children from the panel's Children
 * collection, hooks the designer view's layout and zoom events, and joins the enclosing
 * SurfaceSlider's Designer. Once the TaskPanel property is set, Activate builds the adorner panel.
 * The TaskPanel setter owns the panel's size, unload and visual-children subscriptions, each of
 * which resizes the slider and re-places the button. A click creates a TASKSGROUP item, parents it
 * under the panel inside an editing scope, and re-measures the panel against the slider's free
 * height.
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
    internal class SurfaceSliderTasksPanelAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private SurfaceSliderTasksPanel m_TaskPanel = null;
        private Button m_AddButton = null;

        private AdornerPanel m_AdornerPanel = null;

        /// <summary>
        /// Horizontal offset last added to the button placement. SetAddButtonPosition(true) adds
        /// its negative to cancel it before a new offset is computed.
        /// </summary>
        private double m_dOffset = 0;

        #region Constructor, categories, and initialization

        public SurfaceSliderTasksPanelAdornerProvider() : base()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;
            
            // Children is only cleaned when the model exposes that property. This keeps the panel
            // free of items that are not TallaTor items.
            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection children = m_AdornedControlModel.Properties["Children"].Collection;
                DesignerUtil.DeleteAllNonTallaTorItems(children);
            }

            DesignerView dView = GetDesignerView();
            dView.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            dView.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            // Without a SurfaceSlider ancestor no button is created, but the view handlers hooked
            // above stay in place until Deactivate.
            SurfaceSlider slider = GetRootParent(item) as SurfaceSlider;
            if (slider == null)
                return;

            Designer = slider.Designer;
            if (Designer != null)
            {
                Designer.ActiveAdornerProvider = this;
            }

            // The null check keeps a repeated Activate from rebuilding the adorner or hooking the
            // panel's events a second time.
            if (TaskPanel == null)
            {
                TaskPanel = item.GetCurrentValue() as SurfaceSliderTasksPanel;
                if (TaskPanel == null)
                    return;

                CreateAdornerPanel();
            }
        }

        #endregion

        /// <summary>
        /// Setting TaskPanel to null goes through the setter, which unhooks the three panel events.
        /// The adorner is destroyed first, while its fields are still set.
        /// </summary>
        protected override void Deactivate()
        {
            DesignerView dView = GetDesignerView();
            if (dView != null)
            {
                dView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
                dView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }
            DestroyAdornerPanel();

            TaskPanel = null;
            base.Deactivate();
        }

        /// <summary>
        /// The setter acts only on a real change. It unhooks the old panel before hooking the new
        /// one, so no handler is ever attached twice to the same panel.
        /// </summary>
        private SurfaceSliderTasksPanel TaskPanel
        {
            get
            {
                return m_TaskPanel;
            }
            set
            {
                if (m_TaskPanel != value)
                {
                    if (m_TaskPanel != null)
                    {
                        m_TaskPanel.SizeChanged -= new SizeChangedEventHandler(TaskPanel_SizeChanged);
                        m_TaskPanel.Unloaded -= new RoutedEventHandler(TaskPanel_Unloaded);
                        m_TaskPanel.VisualChildrenChanged -= new NotifyCollectionChangedEventHandler(TaskPanel_VisualChildrenChanged);
                    }

                    m_TaskPanel = value;

                    if (m_TaskPanel != null)
                    {
                        m_TaskPanel.SizeChanged += new SizeChangedEventHandler(TaskPanel_SizeChanged);
                        m_TaskPanel.Unloaded += new RoutedEventHandler(TaskPanel_Unloaded);
                        m_TaskPanel.VisualChildrenChanged += new NotifyCollectionChangedEventHandler(TaskPanel_VisualChildrenChanged);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters. AdornerPlacementCollection calls add terms instead of replacing them,
        /// so the reverse call first cancels the previous offset. The size is then re-read, and the
        /// forward call adds the freshly computed offset.
        /// </summary>
        protected void UpdateAddButton()
        {
            SetAddButtonPosition(true);
            SetAddButtonSize();
            SetAddButtonPosition(false);
        }

        protected void TaskPanel_VisualChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSurfaceSliderSize();
            UpdateAddButton();
        }

        /// <summary>
        /// Once the panel leaves the visual tree, its button and handlers are dropped so no events
        /// fire against a dead control.
        /// </summary>
        protected void TaskPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            DestroyAdornerPanel();

            TaskPanel = null;
        }

        protected void TaskPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSurfaceSliderSize();
            UpdateAddButton();
        }

        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView dView = GetDesignerView();
            if (dView == null)
                return;

            UpdateAddButton();
        }

        /// <summary>
        /// Runs on every layout pass of the designer view and strips the decorator margins and
        /// bounds again each time.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView dView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(dView);
            DesignerUtility.RemoveDecoratorBounds(dView);
        }

        /// <summary>
        /// Builds the adorner only once; later calls return early while m_AdornerPanel exists.
        /// Size-relative placements with factor 1.0 and offset 0 keep the button at its own desired
        /// size. SetPlacements is applied only after every term has been added.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (m_AdornerPanel != null)
                return;

            m_AddButton = new Button();
            m_AddButton.Content = "Add a task group";

            m_AddButton.Visibility = Visibility.Visible;
            m_AddButton.Effect = TallaTorUtil.DefaultDropShadowEffect();

            m_AddButton.Click += new RoutedEventHandler(AddButton_Clicked);

            SetAddButtonSize();

            m_Placement = new AdornerPlacementCollection();

            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddButton);

            this.Adorners.Add(m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(m_AddButton, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddButton, AdornerStretch.None);

            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            // This first forward call has no earlier term to cancel, so the placement starts with
            // exactly one horizontal offset.
            SetAddButtonPosition(false);

            AdornerPanel.SetPlacements(m_AddButton, m_Placement);
        }

        protected void AddButton_Clicked(object sender, RoutedEventArgs e)
        {
            // CreateItem can return null, in which case nothing is added. Re-parenting is skipped
            // when the new item already sits under this panel.
            ModelItem item = DesignerUtil.CreateItem(ITEM_TYPE_ID.TASKSGROUP, this.Context);
            if (item == null)
                return;

            if (item.Parent != m_AdornedControlModel)
            {
                ModelEditingScope scope = DesignerUtility.BeginEdit(m_AdornedControlModel);
                ModelParent.Parent(this.Context, m_AdornedControlModel, item);

                DesignerUtility.CompleteAndDispose(scope);
            }

            UpdateWidthAndHeight();
        }

        /// <summary>
        /// Adorners.Clear removes every adorner of this provider, not only the add button's panel.
        /// The button's Click handler is detached before the reference is dropped.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }

            this.Adorners.Clear();

            if (m_AddButton != null)
            {
                m_AddButton.Click -= new RoutedEventHandler(AddButton_Clicked);
                m_AddButton = null;
            }

            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }
        }

        /// <summary>
        /// Forward mode computes the offset from the start offset plus the current group width and
        /// one gap. For example, a start of 10, a width of 200 and a gap of 5 give 215. With no
        /// groups the width is 0 and the offset stays at 10. Reverse mode adds -m_dOffset to undo
        /// the last forward step.
        /// </summary>
        protected void SetAddButtonPosition(bool bReverse)
        {
            if (m_AddButton == null)
                return;

            if (bReverse)
            {
                m_Placement.PositionRelativeToContentWidth(0, -m_dOffset);
                m_Placement.PositionRelativeToContentHeight(0, 0);
            }
            else
            {
                m_dOffset = SystemManager.FlexParameters.TasksGroupStartOffset;

                double dAddedOffset = TaskPanel.TasksGroupWidth();
                if (dAddedOffset > 0)
                    m_dOffset += dAddedOffset 
                            + SystemManager.FlexParameters.TasksGroupGap;

                m_Placement.PositionRelativeToContentWidth(0, m_dOffset);
                m_Placement.PositionRelativeToContentHeight(0, 0);
            }
        }

        /// <summary>
        /// The button is scaled by the designer's zoom level through LayoutTransform, so at zoom 2
        /// it is drawn twice as large. Its width is a fixed FlexParameters value and its height
        /// follows the panel.
        /// </summary>
        protected void SetAddButtonSize()
        {
            if (m_AddButton == null)
                return;

            DesignerView dView = GetDesignerView();
            m_AddButton.LayoutTransform = new ScaleTransform(dView.ZoomLevel, dView.ZoomLevel);

            m_AddButton.Width = SystemManager.FlexParameters.TasksPanelAddGroupButtonWidth;
            m_AddButton.Height = TaskPanel.Height;
        }

        /// <summary>
        /// The panel gets the slider's height minus the header and footer heights. For example, 120
        /// − 20 − 15 leaves 85. An empty Size from MeasureSize leaves the panel and slider
        /// untouched.
        /// </summary>
        protected void UpdateWidthAndHeight()
        {
            if (TaskPanel == null)
                return;

            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null)
                return;

            double dGivenHeight = slider.Height - SystemManager.FlexParameters.SurfaceSliderHeaderHeight
                - SystemManager.FlexParameters.SurfaceSliderFooterHeight;

            Size size = TaskPanel.MeasureSize(dGivenHeight);
            if (size.IsEmpty == false)
            {
                TaskPanel.InvalidateMeasure();
                TaskPanel.Width = size.Width;
                TaskPanel.Height = size.Height;

                TaskPanel.Refresh();
                slider.Refresh();
            }
        }

        /// <summary>
        /// Sets the slider to exactly its measured desired width, so the slider can shrink as well
        /// as grow.
        /// </summary>
        protected void UpdateSurfaceSliderSize()
        {
            SurfaceSlider slider = GetRootParent(m_AdornedControlModel) as SurfaceSlider;
            if (slider == null)
                return;

            double dDesiredWidth = slider.MeasureDesiredWidth();
            slider.Width = dDesiredWidth;
        }

        /// <summary>
        /// Returns the nearest SurfaceSlider found by walking Parent links from the given item
        /// upward, or null if there is none.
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
