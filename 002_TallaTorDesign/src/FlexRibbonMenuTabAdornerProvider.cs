/*
 * Gives a ribbon menu tab its design-time behavior while it is selected in the designer. On
 * activation it walks up the model parents to the enclosing FlexRibbonMenu and takes over that
 * menu's designer. If the tab already has a ribbon panel, it shows that panel, moving the panel's
 * model item under the tab and resizing it. If the tab has no panel, it places a combo box adorner
 * just below the tab instead. Choosing an entry in the combo box builds a new panel holding an
 * item of that type and then removes the adorner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;

using System.Windows.Threading;

using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Metadata;

using TallaTor;
using TallaTor.SystemManager;

using TallaTor.Design;

namespace TallaTor.Design
{
    /// <summary>
    /// While it is active, this provider registers itself as the designer's active adorner provider
    /// and keeps designer-view and tab event handlers hooked until Deactivate or the tab's Unloaded
    /// event.
    /// </summary>
    class FlexRibbonMenuTabAdornerProvider : TallaTorSelectionAdornerProvider
    {
        #region Member
        /// <summary>
        /// Panel shown under the tab; while it is non-null, Activate skips the setup a second time
        /// and the add-item combo box is not created.
        /// </summary>
        private FlexRibbonPanel m_RibbonPanel;
        /// <summary>
        /// Assign only through the MenuTab property, which moves the SizeChanged and Unloaded
        /// handlers from the old tab to the new one.
        /// </summary>
        private FlexRibbonMenuTab m_MenuTab;

        private AdornerPanel m_AdornerPanel;

        /// <summary>
        /// Add-item combo box; it exists only while the tab has no panel.
        /// </summary>
        private ComboBox m_AddMenuItemComboBox;
        
        /// <summary>
        /// Vertical offset last added to the placement, kept so MenuTab_SizeChanged can subtract it
        /// before adding the new height; NaN until CreateAdornerPanel runs.
        /// </summary>
        double m_dOffset = Double.NaN;
        #endregion

        #region Constructor
        public FlexRibbonMenuTabAdornerProvider()
            : base()
        {
        }
        #endregion

        #region TallaTorSelectionAdornerProvider Methods

        #region Activate
        protected override void Activate(ModelItem item)
        {
            // The base class is activated first, before the model item is stored and the designer
            // is looked up.
            base.Activate(item);
            this.AdornedControlModel = item;

            FlexRibbonMenu menu = GetMenu(item);
            // Without an enclosing FlexRibbonMenu there is no designer to work with, so no
            // handlers or adorners are set up.
            if (menu == null) return;
            
            this.Designer = menu.Designer;
            if (Designer != null)
                Designer.ActiveAdornerProvider = this;

            // A panel that is already known means this provider is set up, so the handlers are not
            // hooked a second time.
            if (RibbonPanel != null) return;

            MenuTab = item.GetCurrentValue() as FlexRibbonMenuTab;
            if (MenuTab == null) return;

            // These view handlers are removed again in Deactivate; LayoutUpdated strips decorators
            // and ZoomLevelChanged rescales the combo box.
            DesignerView designerView = GetDesignerView();
            designerView.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            designerView.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            RibbonPanel = MenuTab.RibbonPanel;
            ModelItem panelModelItem = GetModelItem(RibbonPanel);
            // A panel whose model item is no longer found under the tab model is treated as gone,
            // so the tab link is cleared and the combo box is offered instead.
            if(panelModelItem == null)
            {
                MenuTab.RibbonPanel = null;
                RibbonPanel = null;
            }
            
            UpdateVisibleSubPanel();
            UpdateVisibleSubMenuList();
            ShowParentSubPanel();

            // The add-item combo box appears only for a tab that has no usable panel.
            if (RibbonPanel == null)
                CreateAdornerPanel();

            if(Designer != null)
                Designer.Refresh();

            MenuTab.Refresh();
        }

        /// <summary>
        /// Makes the tab's panel the designer's visible sub-panel and repairs both trees: it adds
        /// the panel to the tab's Children if needed and reparents the panel's model item under the
        /// tab. It returns early when the tab model has no parent, when there is no panel, or when
        /// that panel is already the visible one.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (this.m_AdornedControlModel == null || this.m_AdornedControlModel.Parent == null) return;
            if (RibbonPanel == null || (Designer != null && Designer.VisibleSubPanel == RibbonPanel)) return;
            if (Designer != null)
                Designer.VisibleSubPanel = RibbonPanel;

            MenuTab.RibbonPanel = RibbonPanel;
            ModelItem panelModelItem = GetModelItem(RibbonPanel);
            if (panelModelItem != null)
            {
                if (!MenuTab.Children.Contains(RibbonPanel))
                {
                    MenuTab.Children.Add(RibbonPanel);
                }
                // Reparenting and resizing happen inside one editing scope, so both model changes
                // are committed together.
                if (panelModelItem.Parent != this.m_AdornedControlModel)
                {
                    if (Designer != null)
                    {
                        using (ModelEditingScope editingScope = DesignerUtility.BeginEdit(m_AdornedControlModel))
                        {
                            ModelParent.Parent(Context, m_AdornedControlModel, panelModelItem);
                            UpdatePanelWidthAndHeight(panelModelItem);
                            DesignerUtility.CompleteAndDispose(editingScope);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the model item for a control, looking first at the tab model itself, then at its
        /// direct Children, then through the DesignerUtility fallback. It returns null if the tab
        /// model has no Children property.
        /// </summary>
        protected ModelItem GetModelItem(DependencyObject item)
        {
            if (item == null) return null;
            if (m_AdornedControlModel == null) return null;

            if (m_AdornedControlModel.GetCurrentValue() == item)
                return m_AdornedControlModel;

            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection children = m_AdornedControlModel.Properties["Children"].Collection;
                foreach (ModelItem child in children)
                {
                    if (child.GetCurrentValue() == item)
                    { 
                        return child; 
                    }
                }

                // Children 에서 못찾으면 강제 찾기
                return DesignerUtility.GetModelItem(item, children);
            }
            return null;
        }

        #endregion

        #region DesignView_ZoomLevelChanged
        /// <summary>
        /// Rescales the combo box to the current zoom, matching the transform set in
        /// CreateAdornerPanel, so it stays in proportion with the zoomed content.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null) return;

            if (m_AddMenuItemComboBox != null)
                m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(designerView.ZoomLevel, designerView.ZoomLevel);
        }
        #endregion

        #region Deactivate
        /// <summary>
        /// Teardown order: first the view handlers are unhooked, then the adorners are removed and
        /// the tab handlers are released, and base.Deactivate runs last.
        /// </summary>
        protected override void Deactivate()
        {
            DesignerView designerView = GetDesignerView();

            if (designerView != null)
            {
                designerView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
                designerView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }

            CleanUp();
            // Going through the property also unhooks SizeChanged and Unloaded from the tab.
            MenuTab = null;
            if (AdornedControlModel != null)
                AdornedControlModel = null;

            base.Deactivate();
        }

        private void CleanUp()
        {
            DestroyAdornerPanel();
        }
        #endregion

        #region GetMenu
        /// <summary>
        /// Walks up the Parent chain from the given item and returns the first FlexRibbonMenu
        /// found. It returns null when it reaches the root without finding one.
        /// </summary>
        protected FlexRibbonMenu GetMenu(ModelItem modelitem)
        {
            ModelItem modelItem = modelitem;
            while (modelItem != null)
            {
                Object obj = modelItem.GetCurrentValue();
                if (obj is FlexRibbonMenu)
                {
                    return obj as FlexRibbonMenu;
                }
                modelItem = modelItem.Parent;
            }

            return null;
        }
        #endregion
        #endregion
        #region CreateAdornerPanel
        /// <summary>
        /// Builds the add-item combo box and its placement, and returns at once if the adorner
        /// panel already exists.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (m_AdornerPanel != null) return;

            DesignerView designerView = GetDesignerView();

            m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
            m_AddMenuItemComboBox.Visibility = Visibility.Visible;


            // Scaling by the current zoom level here keeps a freshly created combo box consistent
            // with later ZoomLevelChanged updates.
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(designerView.ZoomLevel, designerView.ZoomLevel);

            m_AddMenuItemComboBox.Width = FlexParameters.ComboBoxSize.Width;
            m_AddMenuItemComboBox.Height = FlexParameters.ComboBoxSize.Height;
            m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);


            // Fills the combo box with the item types that can be added to a ribbon menu tab;
            // AddMenuItemComboBox_SelectionChanged turns the chosen text back into a type id.
            DesignerUtil.CreateAddItemListForRibbonMenuTab(m_AddMenuItemComboBox);


            // Create the placement collection
            m_Placement = new AdornerPlacementCollection();

            // Create the adorner panel
            m_AdornerPanel = new AdornerPanel();

            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);

            // Add the panel to default adorner layer
            Adorners.Add(m_AdornerPanel);


            // This stretches the adorner control horizontally
            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.Stretch);

            // This keeps the adorner control from stretching vertically
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

            // This sets the height of the adorner control to its desired height
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0);

            // This sets the width of the adorner control to its desired width
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0);

            // The tab's height becomes the vertical offset from the top of the content, so the
            // combo box sits directly beneath the tab; this value is what MenuTab_SizeChanged
            // later adjusts.
            m_dOffset = MenuTab.Height;

            m_Placement.PositionRelativeToContentWidth(0.0, 0);
            m_Placement.PositionRelativeToContentHeight(0.0, m_dOffset);

            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
        }
        #endregion

        #region DestroyAdornerPanel
        /// <summary>
        /// Removes this provider's adorners and drops its references to the adorner panel, combo
        /// box and placement. Because m_AdornerPanel becomes null, a later CreateAdornerPanel call
        /// builds everything again.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }

            // Clear adorners and placement
            base.Adorners.Clear();

            if (m_AddMenuItemComboBox != null)
            {
                m_AddMenuItemComboBox = null;
            }

            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }
        }
        #endregion

        #region AddMenuItemComboBox_SelectionChanged
        /// <summary>
        /// Setting SelectedIndex back to -1 near the end raises this handler again; the early
        /// return stops that second call from creating another panel.
        /// </summary>
        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
                return;


            // A new ribbon menu panel model item is created and parented under the tab model
            // before the chosen item is added to it.
            ModelItem panelModelItem = DesignerUtil.CreateItem(ITEM_TYPE_ID.RIBBONMENUPANEL, Context);
            if (panelModelItem.Parent != AdornedControlModel)
            {
                using (ModelEditingScope editingScope = DesignerUtility.BeginEdit(AdornedControlModel))
                {
                    ModelParent.Parent(Context, AdornedControlModel, panelModelItem);
                    DesignerUtility.CompleteAndDispose(editingScope);
                }
            }



            RibbonPanel = panelModelItem.GetCurrentValue() as FlexRibbonPanel;
            // The new panel becomes the visible sub-panel and the tab's panel, and it is added to
            // the tab's Children, in the same way as in ShowParentSubPanel.
            Designer.VisibleSubPanel = RibbonPanel;

            MenuTab.RibbonPanel = RibbonPanel;

            if (MenuTab.Children.Contains(RibbonPanel) == false)
            {
                MenuTab.Children.Add(RibbonPanel);
            }


            string strTypeName = m_AddMenuItemComboBox.SelectedItem.ToString();

            // The combo box entry's text is mapped back to an item type id; if no model item can
            // be created for it, the method returns with the new panel in place and the adorner
            // still shown.
            ITEM_TYPE_ID type_id = DesignerUtil.GetItemID(strTypeName);
            ModelItem modelItem = DesignerUtil.CreateItem(type_id, Context);
            if(modelItem == null)
            {
                return;
            }

            if (modelItem.Parent != panelModelItem)
            {
                using (ModelEditingScope editingScope = DesignerUtility.BeginEdit(panelModelItem))
                {
                    ModelParent.Parent(Context, panelModelItem, modelItem);
                    DesignerUtility.CompleteAndDispose(editingScope);
                }
            }

            m_AddMenuItemComboBox.SelectedIndex = -1;
            
            // Once the tab has a panel the combo box is no longer needed, so the adorner is
            // removed and the designer is refreshed.
            DestroyAdornerPanel();
            Designer.Refresh();
        }
        #endregion

        #region Getter / Setter
        /// <summary>
        /// The setter ignores assignment of the value it already holds.
        /// </summary>
        internal ModelItem AdornedControlModel
        {
            get { return m_AdornedControlModel; }
            set
            {
                if (m_AdornedControlModel == value)
                    return;

                m_AdornedControlModel = value;
            }
        }

        internal FlexRibbonPanel RibbonPanel
        {
            get { return m_RibbonPanel; }
            set { m_RibbonPanel = value; }
        }

        /// <summary>
        /// When an old tab is replaced, its handlers are unhooked first, so Deactivate's MenuTab =
        /// null also releases the last tab.
        /// </summary>
        internal FlexRibbonMenuTab MenuTab
        {
            get { return m_MenuTab; }
            set 
            {
                if (m_MenuTab == value)
                    return;

                if (m_MenuTab != null)
                {
                    m_MenuTab.SizeChanged -= new SizeChangedEventHandler(MenuTab_SizeChanged);
                    m_MenuTab.Unloaded -= new RoutedEventHandler(MenuTab_Unloaded);
                }

                m_MenuTab = value;

                if (m_MenuTab != null)
                {
                    // Handlers move from the old tab to the new one, so only the current tab
                    // calls back into this provider.
                    m_MenuTab.SizeChanged += new SizeChangedEventHandler(MenuTab_SizeChanged);
                    m_MenuTab.Unloaded += new RoutedEventHandler(MenuTab_Unloaded);
                }
            }
        }
        #endregion

        #region MenuTab_Unloaded
        /// <summary>
        /// When the tab unloads, only the adorners are removed; the view handlers stay hooked until
        /// Deactivate runs.
        /// </summary>
        protected void MenuTab_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUp();
        }
        #endregion

        #region MenuTab_SizeChanged
        /// <summary>
        /// Placements in the collection add up, so the old offset is cancelled by adding its
        /// negative before the new height is added; for example, a tab growing from 30 to 40 gives
        /// 30 − 30 + 40 = 40.
        /// </summary>
        protected void MenuTab_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_AdornerPanel == null) return;

 
            m_Placement.PositionRelativeToContentHeight(0.0, -m_dOffset);

            m_dOffset = MenuTab.Height;

            m_Placement.PositionRelativeToContentHeight(0.0, m_dOffset);
        }
        #endregion

        #region UpdateVisibleSubPanel
        protected void UpdateVisibleSubPanel()
        {
            if(Designer != null)
                Designer.UpdateVisibleSubPanel(m_RibbonPanel);
        }
        #endregion

        #region UpdateVisibleSubMenuList
        /// <summary>
        /// The owner menu is the tab model's parent only when that parent is a FlexDropDownMenu;
        /// otherwise null is passed both to the designer and to RefreshParentMenuPos.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu ownerMenu = null;

            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null)
            {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
                    ownerMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
                Designer.UpdateVisibleSubMenuList(ownerMenu);

            DesignerUtil.RefreshParentMenuPos(ownerMenu);


        }
        #endregion

        #region UpdatePanelWidthAndHeight
        /// <summary>
        /// Measures the panel and writes the size to both the live control and its model item.
        /// Writing to the model keeps the size in the design document and not only on screen; a
        /// Size.Empty result leaves both unchanged.
        /// </summary>
        protected void UpdatePanelWidthAndHeight(ModelItem panelModelItem)
        {
            FlexRibbonPanel panel = panelModelItem.GetCurrentValue() as FlexRibbonPanel;
            Size size = panel.MeasureSize();

            if (!size.IsEmpty)
            {
                panel.Width = size.Width;
                panel.Height = size.Height;

                SetPanelWidthAndHeight(panelModelItem, panel.Width, panel.Height);
            }
        }
        #endregion

        #region SetPanelWidthAndHeight
        /// <summary>
        /// Width and Height are set inside one editing scope, so they are committed together.
        /// </summary>
        public void SetPanelWidthAndHeight(ModelItem panelModelItem, double dWidth, double dHeight)
        {
            using (ModelEditingScope editingScope = DesignerUtility.BeginEdit(panelModelItem))
            {
                ModelProperty modelPropWidth = panelModelItem.Properties["Width"];
                ModelProperty modelPropHeight = panelModelItem.Properties["Height"];
                modelPropWidth.SetValue(dWidth);
                modelPropHeight.SetValue(dHeight);

                DesignerUtility.CompleteAndDispose(editingScope);
            }
        }
        #endregion

        #region UpdateCategoryWidthAndHeight
        /// <summary>
        /// Works like UpdatePanelWidthAndHeight, but for a FlexRibbonCategory model item.
        /// </summary>
        protected void UpdateCategoryWidthAndHeight(ModelItem categoryModelItem)
        {
            FlexRibbonCategory category = categoryModelItem.GetCurrentValue() as FlexRibbonCategory;
            Size size = category.MeasureSize();

            if (!size.IsEmpty)
            {
                category.Width = size.Width;
                category.Height = size.Height;

                SetCategoryWidthAndHeight(categoryModelItem, category.Width, category.Height);
            }
        }
        #endregion

        #region SetCategoryWidthAndHeight
        public void SetCategoryWidthAndHeight(ModelItem categoryModelItem, double dWidth, double dHeight)
        {
            using (ModelEditingScope editingScope = DesignerUtility.BeginEdit(categoryModelItem))
            {
                ModelProperty modelPropWidth = categoryModelItem.Properties["Width"];
                ModelProperty modelPropHeight = categoryModelItem.Properties["Height"];
                modelPropWidth.SetValue(dWidth);
                modelPropHeight.SetValue(dHeight);

                DesignerUtility.CompleteAndDispose(editingScope);
            }
        }
        #endregion
        
        #region DesignView_LayoutUpdated
        /// <summary>
        /// Runs on every layout pass of the designer view and removes the decorator margins and
        /// bounds that DesignerUtility manages.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, System.EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }
        #endregion
    }
}
