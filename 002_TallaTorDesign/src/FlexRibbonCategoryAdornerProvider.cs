/*
 * Shows an "add item" combo box beside a selected FlexRibbonCategory in the designer and keeps the
 * surrounding ribbon designer in step with it. Activate finds the enclosing FlexRibbonMenu and
 * registers this provider with its designer. It then makes the category's parent ribbon panel
 * visible in its menu tab and builds the adorner. The combo box is scaled by the view's zoom and
 * placed at the category's right edge or bottom depending on alignment. It is re-laid out when the
 * zoom, the category size or the alignment changes. Picking an entry creates a new model item and
 * parents it into the category. Deactivate and the category's Unloaded event detach handlers and
 * drop the adorner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Services;
using Microsoft.Windows.Design.Metadata;
using TallaTor;
namespace TallaTor.Design
{
    class FlexRibbonCategoryAdornerProvider : TallaTorSelectionAdornerProvider
    {
        #region Properties

        /// <summary>
        /// Backing field for RibbonCategory; assign through the property so event subscriptions
        /// follow the value.
        /// </summary>
        private FlexRibbonCategory m_RibbonCategory;
        private ComboBox m_AddMenuItemComboBox;
        private AdornerPanel m_AdornerPanel;
        /// <summary>
        /// Offsets last applied to the placement; kept so a later reverse call can cancel them.
        /// </summary>
        private double m_dXOffset;
        private double m_dYOffset;
        /// <summary>
        /// The parent's content collection currently watched for changes, kept so the handler can
        /// be removed later.
        /// </summary>
        private ModelItemCollection m_ParentCollection;
        public FlexRibbonCategoryAdornerProvider()
        {
        }
        #endregion

        #region Activating and Deactivating

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            m_AdornedControlModel = item; 

            // Changes to the parent's content collection refresh the menu designer; this handler
            // is removed in Deactivate and in RibbonCategory_Unloaded.
            DetachParentCollection();
            // Detaching first means activating twice never leaves two handlers on the collection.
            m_ParentCollection = m_AdornedControlModel.Parent.Content.Collection;
            m_ParentCollection.CollectionChanged += Children_CollectionChanged;

            DesignerView view = GetDesignerView();

            // Both view handlers are removed in Deactivate, not in RibbonCategory_Unloaded.
            view.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);

            view.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            FlexRibbonMenu menu = GetMenu(item);
            if (menu == null)
            {
                return;
            }
            // The menu's designer is shared; making this provider its active one lets the designer
            // reach the current category adorner.
            Designer = menu.Designer;
            if ( Designer != null)
                Designer.ActiveAdornerProvider = this;
            // A category already held means the adorner was built by an earlier activation that
            // was not deactivated, so the rest is skipped.
            if (RibbonCategory != null)
            {
                return;
            }
            
            RibbonCategory = item.GetCurrentValue() as FlexRibbonCategory;
            if (RibbonCategory == null)
            {
                return;
            }
            //更新当前可见的sub panel和sub menu列表
            UpdateVisibleSubPanel();
            UpdateVisibleSubMenuList();
            //激活父Panel
            ShowParentSubPanel();
            //生成adorner panel
            CreateAdornerPanel();
            // Refresh dereferences RibbonCategory, so it runs only after the null check above.
            Refresh();
            
        }
        internal void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(this.Designer != null)
            {
                this.Designer.Refresh();
            }
        }
        internal void Refresh()
        {
            // Refreshes two levels below the category, each FlexRibbonStrip and each
            // FlexToolBarBaseButton inside a strip. Other children are skipped.
            RibbonCategory.Refresh();
            foreach(UIElement element in RibbonCategory.Children)
            {
                if(element is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = element as FlexRibbonStrip;
                    strip.Refresh();
                    foreach(UIElement child in strip.Children)
                    {
                        if(child is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton btn = child as FlexToolBarBaseButton;
                            btn.Refresh();
                        }
                    }
                }
            }
        }

        protected void ShowParentSubPanel()
        {
            if(m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
                return;
            ModelItem childModelItem = m_AdornedControlModel.Parent;
            FlexRibbonPanel panel = GetParentPanel();
            // Nothing to do when the parent panel is already the designer's visible sub-panel.
            if (panel == null || (Designer != null && Designer.VisibleSubPanel == panel))
                return;
            // The category's model parent is the ribbon panel; its parent is expected to hold a
            // FlexRibbonMenuTab.
            ModelItem menuModelItem = childModelItem.Parent;
            FlexRibbonMenuTab tab = menuModelItem.GetCurrentValue() as FlexRibbonMenuTab;
            if(tab.Children.Contains(panel) == false)
            {
                // The panel is added to the tab only once, so reactivating a category does not
                // duplicate it.
                tab.Children.Add(panel);
            }
            if (this.Designer != null)
            {
                Designer.VisibleSubPanel = panel;
                Designer.Refresh();
            }
        }
        protected FlexRibbonPanel GetParentPanel()
        {
            ModelItem modelitem =m_AdornedControlModel.Parent;
            FlexRibbonPanel parent =modelitem.GetCurrentValue() as FlexRibbonPanel;
            return parent;
        }

        protected override void Deactivate()
        {

            DesignerView view = GetDesignerView();
            if (view != null)
            {
                view.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);

                view.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }
            DetachParentCollection();
            DestroyAdornerPanel();
            // Setting the property to null also removes the size, alignment and unload handlers
            // from the category.
            RibbonCategory = null;
            base.Deactivate();

        }
        protected FlexRibbonMenu GetMenu(ModelItem modelitem)
        {
            // The walk starts at the item itself and climbs model parents until it finds a
            // FlexRibbonMenu, or returns null at the root.
            for (ModelItem parent = modelitem; parent != null; parent = parent.Parent)
            {
                object value = parent.GetCurrentValue();
                if (value is FlexRibbonMenu)
                {
                    return (FlexRibbonMenu)value;
                }
            }
            return null;
        }
        #endregion

        #region Methods
        //调大小
        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddMenuItemComboBox == null)
                return;
            FlexRibbonPanel panel = GetParentPanel();
            if (panel == null)
                return;
			DesignerView view = GetDesignerView();
			// The combo box is scaled by the zoom level through a layout transform, so its Width
			// and Height stay in unzoomed units.
			m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(view.ZoomLevel, view.ZoomLevel);

            // An empty category gets a combo box covering the whole item area. Example: panel
            // height 90 with a 20-unit text area gives height 90 - 20 - 6 = 64.
            if (RibbonCategory.Items.Count() == 0)
            {
                m_AddMenuItemComboBox.Width = RibbonCategory.Width;
                m_AddMenuItemComboBox.Height = panel.Height - RibbonCategory.GetTextAreaHeight() - 6;
            }
            else
            {
                // With items present, a horizontal category gets a button-width strip and a
                // vertical one gets a button-height strip, over the add-item area it reserves.
                ALIGNMENT alignment = RibbonCategory.Alignment;
                if (alignment == ALIGNMENT.HORIZONTAL)
                {
                    m_AddMenuItemComboBox.Width = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                    m_AddMenuItemComboBox.Height = panel.Height - RibbonCategory.GetTextAreaHeight() - 6;
                }
                else
                {
                    m_AddMenuItemComboBox.Width = RibbonCategory.Width;
                    m_AddMenuItemComboBox.Height = TallaTor.SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
                }
            }
        }

        //调位置
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            if (m_AddMenuItemComboBox == null)
                return;

            if (bReverse)
            {
                // Example: a horizontal category 200 wide with a 32-wide combo box stored X offset
                // 168. This adds -168 so the net X offset returns to zero.
                m_Placement.PositionRelativeToContentWidth(0, -m_dXOffset);
                m_Placement.PositionRelativeToContentHeight(0, -m_dYOffset);
            }
            else
            {
                DesignerView view = GetDesignerView();
                ALIGNMENT alignment = RibbonCategory.Alignment;
                switch (alignment)
                {
                    case ALIGNMENT.HORIZONTAL:
                        // Horizontal alignment places the combo box at the right edge of the
                        // category.
                        m_dXOffset = RibbonCategory.Width-m_AddMenuItemComboBox.Width;
                        m_dYOffset = 0;
                        // Only the offsets set here are saved, so a reverse call must come before
                        // any recomputation or the cancel would use the new values.
                        m_Placement.PositionRelativeToContentWidth(0, m_dXOffset);
                        m_Placement.PositionRelativeToContentHeight(0, 0);
                        break;
                    case ALIGNMENT.VERTICAL:
                        m_dXOffset = 0;
                        // Vertical alignment places it at the bottom, just above the caption
                        // text area.
                        m_dYOffset = RibbonCategory.Height - m_AddMenuItemComboBox.Height - RibbonCategory.GetTextAreaHeight();
                        m_Placement.PositionRelativeToContentWidth(0, 0);
                        m_Placement.PositionRelativeToContentHeight(0, m_dYOffset);
                        break;
                }
            }
        }


        public void CreateAdornerPanel()
        {

            // Only one adorner panel exists per activation; DestroyAdornerPanel resets the field
            // so it can be rebuilt.
            if (m_AdornerPanel != null)
                return;
            FlexRibbonPanel panel = GetParentPanel();
            if (panel == null)
                return;
            m_AddMenuItemComboBox = new ComboBox();


            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
			m_AddMenuItemComboBox.Visibility = Visibility.Visible; 
            m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
            DesignerUtil.CreateAddItemListForRibbonCategory(m_AddMenuItemComboBox);
            // The size must be set before SetAddMenuItemComboBoxPosition, because the offsets use
            // the combo box's Width and Height.
            this.SetAddMenuItemComboBoxSize();
            m_Placement = new AdornerPlacementCollection();

            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
            this.Adorners.Add(m_AdornerPanel);

            // With no stretch and size taken at factor 1 from the desired size, the combo box
            // keeps the size set in SetAddMenuItemComboBoxSize.
            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            m_Placement.SizeRelativeToAdornerDesiredHeight(1, 0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1, 0);
            this.SetAddMenuItemComboBoxPosition(false);

            // Placements are attached after the first forward offsets are added, so the combo box
            // starts at its aligned position.
            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);

        }
        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Designer == null)
                return;
            // Resetting SelectedIndex to -1 below raises this event again; this guard makes that
            // second call do nothing.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
                return;
            string strType = m_AddMenuItemComboBox.SelectedItem.ToString();
            // The selected entry's text is mapped to an item type id, and the designer creates a
            // model item for it in this context.
            ITEM_TYPE_ID item_id = DesignerUtil.GetItemID(strType);
            ModelItem modelItem = DesignerUtil.CreateItem(item_id, this.Context);
            if (modelItem == null)
                return;

            // Reparenting happens inside one editing scope, which is completed and disposed right
            // after. Items already under the category are not moved.
            if (modelItem.Parent != m_AdornedControlModel)
            {
                ModelEditingScope editing = DesignerUtility.BeginEdit(m_AdornedControlModel);             
                ModelParent.Parent(Context, m_AdornedControlModel, modelItem);                
                DesignerUtility.CompleteAndDispose(editing);
            }
            // Clearing the selection lets the same entry be picked again to add another item.
            m_AddMenuItemComboBox.SelectedIndex = -1;
            Designer.Refresh();
        }
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }
            // Adorners are cleared even when no panel exists, so stale adorners never survive a
            // teardown.
            Adorners.Clear();
            if (m_AddMenuItemComboBox != null)
            {
                m_AddMenuItemComboBox.SelectionChanged -= AddMenuItemComboBox_SelectionChanged;
                m_AddMenuItemComboBox = null;
            }
            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }


        }
        #endregion
        #region Events

        private FlexRibbonCategory RibbonCategory
        {
            get { return m_RibbonCategory; }
            // The setter moves the SizeChanged, AlignmentChanged and Unloaded subscriptions from
            // the old category to the new one; setting the same value does nothing.
            set
            {
                if (m_RibbonCategory == value) return;
                if (m_RibbonCategory != null)
                {
                    m_RibbonCategory.SizeChanged -= RibbonCategory_SizeChanged;
                    m_RibbonCategory.AlignmentChanged -= RibbonCategory_AlignmentChanged;
                    m_RibbonCategory.Unloaded -= RibbonCategory_Unloaded;
                }
                m_RibbonCategory = value;
                if (m_RibbonCategory != null)
                {
                    m_RibbonCategory.SizeChanged += RibbonCategory_SizeChanged;
                    m_RibbonCategory.AlignmentChanged += RibbonCategory_AlignmentChanged;
                    m_RibbonCategory.Unloaded += RibbonCategory_Unloaded;
                }
            }
        }
        protected void RibbonCategory_AlignmentChanged(object sender, AlignmentChangedEventArgs e)
        {
            // The old offsets are cancelled and zeroed. The combo box is not repositioned here, so
            // it stays at the unshifted origin until a size or zoom update.
            this.SetAddMenuItemComboBoxPosition(true);
            m_dXOffset = 0;
            m_dYOffset = 0;
        }
        protected void RibbonCategory_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachParentCollection();
            this.DestroyAdornerPanel();
            // Same teardown as Deactivate, except the view's LayoutUpdated and ZoomLevelChanged
            // handlers stay attached.
            RibbonCategory = null;
        }
        private void DetachParentCollection()
        {
            if (m_ParentCollection != null)
            {
                m_ParentCollection.CollectionChanged -= Children_CollectionChanged;
                m_ParentCollection = null;
            }
        }
        protected void UpdateAddMenuItemComboBox()
        {
            // The order matters: cancel the old offsets, resize, then compute fresh offsets from
            // the new size. Resizing first would leave the old offsets uncancelled.
            this.SetAddMenuItemComboBoxPosition(true);
            this.SetAddMenuItemComboBoxSize();
            this.SetAddMenuItemComboBoxPosition(false);

        }
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView view = GetDesignerView();
            if (view == null)
            {
                return;
            }
            UpdateAddMenuItemComboBox();
        }
        /// <summary>
        /// A size change refreshes the menu designer and re-lays out the combo box, because its
        /// size and offsets depend on the category's width and height.
        /// </summary>
        protected void RibbonCategory_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Designer != null)
            {
                Designer.Refresh();
            }
            UpdateAddMenuItemComboBox();
        }
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel visibleSubPanel = null;
            if (m_RibbonCategory != null)
            {
                // The designer receives null when no category is held, which it takes as "no
                // visible sub-panel" for this provider.
                visibleSubPanel = m_RibbonCategory.RibbonPanel;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(visibleSubPanel);
            }
        }
        protected void UpdateVisibleSubMenuList()
        {

            FlexDropDownMenu visibleSubMenu = null;
            // Only a FlexDropDownMenu parent counts as a visible sub-menu; any other parent passes
            // null to the designer and to RefreshParentMenuPos.
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                visibleSubMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(visibleSubMenu);
            }
            DesignerUtil.RefreshParentMenuPos(visibleSubMenu);
        }
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView view = GetDesignerView();
            // Run after every layout pass of the designer view, so the decorator margins and
            // bounds are removed again each time layout updates.
            DesignerUtility.RemoveDecoratorMargins(view);
            DesignerUtility.RemoveDecoratorBounds(view);
        }
        #endregion
    }
    
}
