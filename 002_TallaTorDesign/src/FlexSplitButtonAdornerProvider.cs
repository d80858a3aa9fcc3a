/*
 * Puts design-time adorners on a toolbar or ribbon split button and keeps the button's drop-down
 * submenus and ribbon panels visible while it is selected. Activate records the model item, hooks
 * model and view events, walks up to the nearest ribbon menu or toolbar to pick up the shared
 * Designer, and runs the ribbon or toolbar path that opens the chain of parent submenus. When the
 * button has no submenu yet, a combo box adorner is shown; picking an entry creates the submenu
 * and the chosen first item, then removes the combo. Deactivate, or the button's Unloaded event,
 * detaches handlers and clears the held references through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using TallaTor;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using TallaTor.SystemManager;

namespace TallaTor.Design
{
    internal class FlexSplitButtonAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// The split button's own submenu, taken from its first content child; null means the
        /// button has no drop-down items yet, which is when the add-item combo box is shown.
        /// </summary>
        private FlexSubMenu m_DropDownMenu;        
        private FlexToolBarSplitButton m_SplitButton;
        /// <summary>
        /// Non-null while the add-item combo box adorner exists; CreateAdornerPanel uses it as its
        /// guard so a second call adds nothing.
        /// </summary>
        private AdornerPanel m_AdornerPanel;
        private ComboBox m_AddMenuItemComboBox;

        public FlexSplitButtonAdornerProvider()
            : base()
        {
        }
                
        /// <summary>
        /// Runs when the split button is selected in the designer; every later step reads
        /// AdornedControlModel, so it is set first.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            
            // Only the first activation stores the item and hooks PropertyChanged, so the handler
            // is not attached twice to the same model.
            if (AdornedControlModel == null)
            {
                AdornedControlModel = item;
                AdornedControlModel.PropertyChanged += new PropertyChangedEventHandler(AdornedControlModel_PropertyChanged);
            }

            DesignerView designerView = GetDesignerView();
            designerView.LayoutUpdated += new System.EventHandler(this.DesignView_LayoutUpdated);
            designerView.ZoomLevelChanged += new System.EventHandler(this.DesignView_ZoomLevelChanged);
            object rootParent = GetRootParent(item);
            // When neither a FlexRibbonMenu nor a FlexToolBar is an ancestor, no Designer is taken
            // and no combo box is created, although the view events above stay hooked.
            if (rootParent == null)
            {
                return;
            }
            if (rootParent is FlexRibbonMenu)
            {
                // Bringing the item to front keeps the opened submenu chain drawn above its
                // sibling ribbon elements.
                DesignerUtil.BringToFront(item);
                Designer = ((FlexRibbonMenu)rootParent).Designer;
                
                if (Designer != null)
                {
                    // Registering this provider as the active one lets the shared Designer refer
                    // back to the provider now in use.
                    Designer.ActiveAdornerProvider = this;
                }
                Activate_Ribbon(item);
            }            
            else if (rootParent is FlexToolBar)
            {
                Designer = ((FlexToolBar)rootParent).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }
                Activate_ToolBar(item);
            }            

            // DropDownMenu was filled by Activate_Ribbon or Activate_ToolBar; it is still null
            // only when the button has no content children, so the add-item combo is offered.
            if (DropDownMenu == null)
            {
                CreateAdornerPanel();
            }
            Refresh();
        }

        /// <summary>
        /// The reversed call adds the negated position factors of the forward call (for example
        /// -1.0 against 1.0), so together they add nothing; resizing in between applies the current
        /// zoom before the forward position is added again.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

        protected void AdornedControlModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// Returns at once when a split button is already held, so reactivating the same provider
        /// does not rebuild the menu chain.
        /// </summary>
        protected void Activate_ToolBar(ModelItem item)
        {
            if (SplitButton != null)
            {
                return;
            }
            SplitButton = item.GetCurrentValue() as FlexToolBarSplitButton;
            if (SplitButton == null)
            {
                return;
            }
            // The first content child is cast directly, so it must be a FlexSubMenu; with no
            // content children the button is treated as having no drop-down menu.
            DropDownMenu = item.Content.Collection.Count == 0 ? null : (FlexSubMenu)item.Content.Collection[0].GetCurrentValue();
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForToolBar();
        }

        /// <summary>
        /// Same guard and button lookup as the toolbar path, with extra steps that bring the
        /// enclosing ribbon strip and category forward and open the ribbon panel that holds the
        /// strip.
        /// </summary>
        protected void Activate_Ribbon(ModelItem item)
        {
            if (SplitButton != null)
            {
                return;
            }
            SplitButton = item.GetCurrentValue() as FlexToolBarSplitButton;
            if (SplitButton == null)
            {
                return;
            }
            ModelItem pModelItem = m_AdornedControlModel.Parent;
            if (pModelItem != null)
            {
                // Only a direct FlexRibbonStrip parent, and a FlexRibbonCategory directly above
                // it, are brought forward; deeper nesting is not followed here.
                if (pModelItem.GetCurrentValue() is FlexRibbonStrip)
                {
                    DesignerUtil.BringToFront(pModelItem);
                    ModelItem modelItemParent = pModelItem.Parent;
                    if (modelItemParent != null &&
                        modelItemParent.GetCurrentValue() is FlexRibbonCategory)
                    {
                        DesignerUtil.BringToFront(modelItemParent);
                    }
                }
            }

            DropDownMenu = item.Content.Collection.Count == 0 ? null : (FlexSubMenu)item.Content.Collection[0].GetCurrentValue();

            // The order matters: the visible submenu and panel are updated before the parent panel
            // is attached and the parent submenus are opened.
            UpdateVisibleSubMenuForRibbonMenu();
            UpdateVisibleSubPanel();
            ShowParentSubPanel();
            ShowParentSubMenuForRibbonMenu();
        }        

        /// <summary>
        /// Returns the nearest ancestor, or the item itself, that is a FlexRibbonMenu or
        /// FlexToolBar; for a button in a FlexToolBar that sits inside a FlexRibbonMenu, the
        /// toolbar is found first and returned.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem pModelItem = modelitem;            
            while (pModelItem != null)
            {
            	object pTmp = pModelItem.GetCurrentValue();
                if (pTmp is FlexRibbonMenu)
                {
                    return pTmp;                    
                }
                else if (pTmp is FlexToolBar)
                {
                    return pTmp;                    
                }
                pModelItem = pModelItem.Parent;                
            }    
            return null;
        }

        /// <summary>
        /// Refreshes the split button, its submenu and only the submenu's direct children that are
        /// FlexToolBarBaseButton; deeper items are not visited.
        /// </summary>
        internal void Refresh()
        {
            if (SplitButton != null)
            {
                SplitButton.Refresh();
            }
            if (DropDownMenu != null)
            {
                DropDownMenu.Refresh();
                foreach (UIElement child in DropDownMenu.Children)
                {
                    if (child is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton temp = child as FlexToolBarBaseButton;
                        temp.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the add-item combo box inside a new adorner panel; the combo is sized to its own
        /// desired width and height (factor 1.0, offset 0) and placed next to the button.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                return;
            }
            m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();     
            m_AddMenuItemComboBox.Visibility = Visibility.Visible;            
            m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
            // DesignerUtil fills the list of item kinds; their display strings are later mapped
            // back to item types in the selection handler.
            DesignerUtil.CreateAddItemListForDropDownButton(m_AddMenuItemComboBox);
            SetAddMenuItemComboBoxSize();
            m_Placement = new Microsoft.Windows.Design.Interaction.AdornerPlacementCollection();
            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
            this.Adorners.Add(m_AdornerPanel);
            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, Microsoft.Windows.Design.Interaction.AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, Microsoft.Windows.Design.Interaction.AdornerStretch.None);

            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);
            // m_Placement must exist before positioning, since SetAddMenuItemComboBoxPosition adds
            // its terms to that collection.
            SetAddMenuItemComboBoxPosition(false);            
            
            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
        }

        /// <summary>
        /// Clears every adorner of this provider and unhooks the combo's handler, so selections
        /// after this point cannot create items; m_AdornerPanel becomes null, letting
        /// CreateAdornerPanel build a new one later.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }
            this.Adorners.Clear();
            if (m_AddMenuItemComboBox != null)
            {
                // A new delegate built from the same instance method compares equal to the one
                // added, so this removes the original handler.
                m_AddMenuItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddMenuItemComboBox = null;
            }
            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }
        }

        /// <summary>
        /// Builds the split button's submenu and its first item from the chosen combo entry, then
        /// removes the combo because the button now has a menu.
        /// </summary>
        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 near the end raises this handler again; that call
            // stops here.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
            {
                return;
            }
            ModelItem pSubMenuItem = DesignerUtil.CreateItem(ITEM_TYPE_ID.SUBMENU, this.Context);
            // Reparenting happens inside an editing scope so the model change is committed as one
            // edit and the scope is disposed afterwards.
            if (pSubMenuItem.Parent != AdornedControlModel)
            {
                ModelEditingScope close = DesignerUtility.BeginEdit(AdornedControlModel);
                ModelParent.Parent(this.Context, AdornedControlModel, pSubMenuItem);
                DesignerUtility.CompleteAndDispose(close);
            }

            DropDownMenu = pSubMenuItem.GetCurrentValue() as FlexSubMenu;
            if (Designer != null)
            {
                Designer.VisibleSubMenus.Add(DropDownMenu);
            }
            // The new submenu is attached as the button's SubMenu and as a visual child, and the
            // drop-down arrow button is added when missing, so the menu shows at once without a
            // reload.
            SplitButton.SubMenu = DropDownMenu;
            if (!SplitButton.Children.Contains(DropDownMenu))
            {
                SplitButton.Children.Add(DropDownMenu);
            }
            if (!SplitButton.Children.Contains(SplitButton.DropDownButton))
            {
                SplitButton.Children.Add(SplitButton.DropDownButton);
            }           

            string itemName = m_AddMenuItemComboBox.SelectedItem.ToString();
            ITEM_TYPE_ID nItemType = DesignerUtil.GetItemID(itemName);
            ModelItem pModelItem = DesignerUtil.CreateItem(nItemType, this.Context);
            // If the chosen kind yields no model item, the submenu stays empty and the combo keeps
            // its selection and stays on screen.
            if (pModelItem == null)
            {
                return;
            }
            if (pModelItem.Parent != pSubMenuItem)
            {
                ModelEditingScope close = DesignerUtility.BeginEdit(pSubMenuItem);
                ModelParent.Parent(this.Context, pSubMenuItem, pModelItem);
                DesignerUtility.CompleteAndDispose(close);
            }            
            m_AddMenuItemComboBox.SelectedIndex = -1;
            DestroyAdornerPanel();
            Refresh();            
        }

        /// <summary>
        /// Returns the model item two levels above the enclosing ribbon strip; ShowParentSubPanel
        /// expects it to be a FlexRibbonPanel whose parent is a FlexRibbonMenuTab.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem pStripModelItem = GetStripModelItem();
            if (pStripModelItem != null)
            {
                return (pStripModelItem.Parent.Parent);
            }
            return null;
        }

        /// <summary>
        /// Finds the ribbon strip that holds the split button, either as its direct parent or
        /// through nested drop-down buttons. For button → submenu S → drop-down B → strip R, pItem
        /// is S, S's parent B is a BaseDropDownButton and B's parent is R, so R is returned;
        /// otherwise the search moves up to B's parent and repeats.
        /// </summary>
        protected ModelItem GetStripModelItem()
        {
            if (m_AdornedControlModel == null)
            {
                return null;
            }
            if (m_AdornedControlModel.Parent != null)
            {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
                {
                    return m_AdornedControlModel.Parent;
                }
                else
                {
                    ModelItem pItem = m_AdornedControlModel.Parent;
                    while (pItem.Parent != null)
                    {
                        // Stops the search as soon as the parent of the current item is not a
                        // drop-down button, so a strip reached through other containers is not
                        // found and null is returned.
                        if (!(pItem.Parent.GetCurrentValue() is BaseDropDownButton))
                        {
                            break;
                        }
                        ModelItem pSubItem = pItem.Parent;
                        if (pSubItem.Parent != null &&
                            pSubItem.Parent.GetCurrentValue() is FlexRibbonStrip)
                        {
                            return (pSubItem.Parent);
                        }
                        pItem = pSubItem.Parent;
                    }                    
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a visual element to its model item: the adorned item itself, then an entry of its
        /// Children collection, then a search of that collection by DesignerUtility; null means the
        /// element is not found under the adorned item.
        /// </summary>
        protected ModelItem GetModelItem(DependencyObject item)
        {
            if (item == null) 
            {
                return null;
            }
            if (m_AdornedControlModel == null)
            {
                return null;
            }
            if (m_AdornedControlModel.GetCurrentValue() == item)
            {
                return m_AdornedControlModel;
            }
            
            // Items without a Children property cannot hold the element, so the lookup ends here.
            if (m_AdornedControlModel.Properties.Find("Children") == null)
            {
                return null;
            }

            ModelItemCollection collection = m_AdornedControlModel.Properties["Children"].Collection;
            foreach (ModelItem temp in collection)
            {
                if (temp.GetCurrentValue() == item)
                {
                    return temp;
                }
            }
            return DesignerUtility.GetModelItem(item, collection);
        }

        /// <summary>
        /// Unhooks the model and view events before CleanUp, since CleanUp clears
        /// AdornedControlModel and the unhooking reads it.
        /// </summary>
        protected override void Deactivate()
        {
            if (AdornedControlModel != null)
            {
                AdornedControlModel.PropertyChanged -= new PropertyChangedEventHandler(AdornedControlModel_PropertyChanged);
            }
            DesignerView designerView = GetDesignerView();
            if (designerView != null)
            {
                designerView.LayoutUpdated -= new System.EventHandler(this.DesignView_LayoutUpdated);
                designerView.ZoomLevelChanged -= new System.EventHandler(this.DesignView_ZoomLevelChanged);
            }
            CleanUp();
            base.Deactivate();
        }                

        /// <summary>
        /// Moves the Unloaded handler from the old button to the new one, so only the button now
        /// held can trigger CleanUp; assigning the same button again changes nothing and avoids a
        /// second subscription.
        /// </summary>
        private FlexToolBarSplitButton SplitButton
        {
            get
            {
                return m_SplitButton;
            }
            set
            {
                if (m_SplitButton == value)
                {
                    return;
                }
                if (m_SplitButton != null)
                {
                    m_SplitButton.Unloaded -= new RoutedEventHandler(SplitButton_Unloaded);
                }
                m_SplitButton = value;
                if (m_SplitButton != null)
                {
                    m_SplitButton.Unloaded += new RoutedEventHandler(SplitButton_Unloaded);
                }
            }
        }

        /// <summary>
        /// Shared by Deactivate and the button's Unloaded event; setting SplitButton to null also
        /// unhooks Unloaded, and a later Activate_Ribbon or Activate_ToolBar can then take a button
        /// again.
        /// </summary>
        protected void CleanUp()
        {
            DestroyAdornerPanel();
            SplitButton = null;
            if (AdornedControlModel != null)
            {
                AdornedControlModel = null;
            }
        }

        protected void SplitButton_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUp();
        }

        internal FlexSubMenu DropDownMenu
        {
            get
            {
                return m_DropDownMenu;
            }
            set
            {
                if (m_DropDownMenu == value)
                {
                    return;
                }
                m_DropDownMenu = value;
            }
        }

        internal ModelItem AdornedControlModel
        {
            get
            {
                return m_AdornedControlModel;
            }
            set
            {
                if (m_AdornedControlModel == value)
                {
                    return;
                }
                m_AdornedControlModel = value;                
            }
        }

        /// <summary>
        /// The ScaleTransform follows the view's zoom level, so at zoom 2.0 the fixed ComboBoxSize
        /// is drawn twice as large, matching the zoomed button.
        /// </summary>
        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddMenuItemComboBox == null)
                return;

            DesignerView designerView = GetDesignerView();

            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(designerView.ZoomLevel, designerView.ZoomLevel);
            m_AddMenuItemComboBox.Width = FlexParameters.ComboBoxSize.Width;
            m_AddMenuItemComboBox.Height = FlexParameters.ComboBoxSize.Height;
        }

        /// <summary>
        /// When the button's parent is a FlexDropDownMenu the combo is placed one content width to
        /// the right (factors 1.0, 0.0); otherwise one content height below (0.0, 1.0). bReverse
        /// adds the same factors negated.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            // After DestroyAdornerPanel the combo is null, so later zoom or property changes leave
            // the cleared placement alone.
            if (m_AddMenuItemComboBox == null || AdornedControlModel.Parent == null)
            {
                return;
            }
            bool bIsBaseDropDownMenu = (AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu);

            if (bReverse == true)
            {
                if (bIsBaseDropDownMenu == true)
                {
                    m_Placement.PositionRelativeToContentWidth(-1.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
                }
                else
                {
                    m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(-1.0, 0.0);
                }
            }
            else
            {
                if (bIsBaseDropDownMenu == true)
                {
                    m_Placement.PositionRelativeToContentWidth(1.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
                }
                else
                {
                    m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(1.0, 0.0);
                }
            }
        }

        /// <summary>
        /// Makes sure the ribbon panel that holds the strip is a child of its menu tab and is the
        /// Designer's visible subpanel, then refreshes the Designer.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem pPanelSubPanelModelItem = GetPanelSubPanelModelItem();
            if (pPanelSubPanelModelItem == null)
            {
                return;
            }
            FlexRibbonPanel pSubPanel = pPanelSubPanelModelItem.GetCurrentValue() as FlexRibbonPanel;
            // A panel already marked visible needs no change, which also avoids a Designer refresh
            // on every activation.
            if (pSubPanel == null || (Designer != null && Designer.VisibleSubPanel == pSubPanel))
            {
                return;
            }
            ModelItem pRibbonMenuTabModelItem = pPanelSubPanelModelItem.Parent;
            FlexRibbonMenuTab pRibbonMenuTab = pRibbonMenuTabModelItem.GetCurrentValue() as FlexRibbonMenuTab;
            if (pRibbonMenuTab.Children.Contains(pSubPanel) == false)
            {
                pRibbonMenuTab.Children.Add(pSubPanel);                
            }
            if (Designer != null)
            {
                Designer.VisibleSubPanel = pSubPanel;
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Opens the chain of submenus from the outermost one down to the split button's own menu,
        /// or down to the menu that holds the button when it has none.
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (AdornedControlModel == null || AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem pParent = GetModelItem(DropDownMenu);
            // A DropDownMenu with no model item under the adorned item is treated as stale, so
            // both the button's SubMenu and the held menu are dropped.
            if (pParent == null)
            {
                SplitButton.SubMenu = null;
                DropDownMenu = null;
            }
            FlexSubMenu temp = DropDownMenu;
            // With no own menu, the chain starts at the parent of the button, and only when that
            // parent is a submenu; otherwise there is nothing to open.
            if (temp == null) 
            {
                pParent = AdornedControlModel.Parent;
                temp = pParent.GetCurrentValue() as FlexSubMenu;                
                if (temp == null)
                {
                    return;
                }
            }
            List<ModelItem> pList = new List<ModelItem>();
            // Each step climbs two levels, submenu → owning button → that button's parent, and
            // Insert(0) keeps the outermost menu first. For button → S1 → B1 → S0 → B0 → strip,
            // with no own menu, the list becomes [S0, S1].
            while (temp != null) 
            {
                pList.Insert(0, pParent);
                pParent = pParent.Parent.Parent;
                if (pParent.GetCurrentValue() is FlexSubMenu)
                {
                    temp = pParent.GetCurrentValue() as FlexSubMenu;
                }
                else 
                {
                    temp = null;
                }               
            }
            int nCount = pList.Count;
            if (nCount == 0)
            {
                return;
            }
            List<FlexSubMenu> pParentSubMenuList = new List<FlexSubMenu>();
            for (int i = 0; i < nCount; i++)
            {
                pParent = pList[i];
                temp = pParent.GetCurrentValue() as FlexSubMenu;
                // Only menus the Designer does not list as visible are attached and refreshed;
                // with no Designer every menu in the chain is handled.
                if (Designer == null ||
                (Designer != null && Designer.VisibleSubMenus.IndexOf(temp) == -1))
                {
                    BaseDropDownButton pBaseDropDownButton = pParent.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (pBaseDropDownButton != null)
                    {
                        // The submenu is added as a visual child of its owning drop-down button
                        // when missing, so it can be drawn in the designer.
                        if (pBaseDropDownButton.Children.Contains(temp) == false)
                        {
                            pBaseDropDownButton.Children.Add(temp);
                        }                        
                    }
                    pParentSubMenuList.Add(temp);

                    FlexToolBarBaseButton pItemBase = pParent.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (pItemBase != null)
                    {
                        pItemBase.Refresh();
                    }                   
                    if (temp != null)
                    {
                        temp.Refresh();
                        foreach (UIElement child in temp.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton itemBase = child as FlexToolBarBaseButton;
                                itemBase.Refresh();
                            }
                        }
                    }
                }
            }
            // Menus are registered as visible only after the loop, in outermost-first order, so
            // the visibility checks above all see the list as it was before this call.
            if (pParentSubMenuList.Count > 0)
            {
                foreach (FlexSubMenu subMenu in pParentSubMenuList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
                    {
                        Designer.VisibleSubMenus.Add(subMenu);
                    }
                }
            }
            pList.Clear();
            pParentSubMenuList.Clear();
        }

        /// <summary>
        /// Runs the same chain walk, attach and refresh steps as the ribbon variant, for a split
        /// button found under a FlexToolBar.
        /// </summary>
        protected void ShowParentSubMenuForToolBar()
        {
            if (AdornedControlModel == null || AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem pParent = GetModelItem(DropDownMenu);
            // A DropDownMenu that cannot be found among the adorned item's children is dropped,
            // and the chain then starts from the button's parent.
            if (pParent == null)
            {
                SplitButton.SubMenu = null;
                DropDownMenu = null;
            }
            FlexSubMenu temp = DropDownMenu;
            if (temp == null)
            {
                pParent = AdornedControlModel.Parent;
                temp = pParent.GetCurrentValue() as FlexSubMenu;
                if (temp == null)
                {
                    return;
                }
            }
            List<ModelItem> pList = new List<ModelItem>();
            while (temp != null)
            {
                // Climbing two levels per step moves from a submenu to the submenu that holds its
                // owning button; the walk stops at the first ancestor that is not a FlexSubMenu.
                pList.Insert(0, pParent);
                pParent = pParent.Parent.Parent;
                if (pParent.GetCurrentValue() is FlexSubMenu)
                {
                    temp = pParent.GetCurrentValue() as FlexSubMenu;
                }
                else
                {
                    temp = null;
                }
            }
            int nCount = pList.Count;
            if (nCount == 0)
            {
                return;
            }
            List<FlexSubMenu> pParentSubMenuList = new List<FlexSubMenu>();
            for (int i = 0; i < nCount; i++)
            {
                pParent = pList[i];
                temp = pParent.GetCurrentValue() as FlexSubMenu;
                // Menus already listed as visible by the Designer are skipped; the others are
                // attached to their owning button and refreshed with their direct button children.
                if (Designer == null || 
                    (Designer != null && Designer.VisibleSubMenus.IndexOf(temp) == -1))
                {
                    BaseDropDownButton pBaseDropDownButton = pParent.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (pBaseDropDownButton != null)
                    {
                        if (pBaseDropDownButton.Children.Contains(temp) == false)
                        {
                            pBaseDropDownButton.Children.Add(temp);
                        }
                    }
                    pParentSubMenuList.Add(temp);

                    FlexToolBarBaseButton pItemBase = pParent.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (pItemBase != null)
                    {
                        pItemBase.Refresh();
                    }
                    if (temp != null)
                    {
                        temp.Refresh();
                        foreach (UIElement child in temp.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton itemBase = child as FlexToolBarBaseButton;
                                itemBase.Refresh();
                            }
                        }
                    }
                }
            }
            // New menus are added to the Designer's visible list after all of them have been
            // attached, outermost first.
            if (pParentSubMenuList.Count > 0)
            {
                foreach (FlexSubMenu subMenu in pParentSubMenuList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
                    {
                        Designer.VisibleSubMenus.Add(subMenu);
                    }
                }
            }
            pList.Clear();
            pParentSubMenuList.Clear();

        }

        /// <summary>
        /// Passes the drop-down menu that directly holds the button, or null when the parent is
        /// anything else, to the Designer and to DesignerUtil for repositioning.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu parentMenu = null;

            if (m_AdornedControlModel != null &&
                m_AdornedControlModel.Parent != null &&
                m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                parentMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(parentMenu);
            }
            DesignerUtil.RefreshParentMenuPos(parentMenu);
        }

        /// <summary>
        /// Takes the RibbonPanel of the strip that directly holds the button, or null otherwise,
        /// and passes it to the Designer as the visible subpanel.
        /// </summary>
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel parentPanel = null;
            if (m_AdornedControlModel != null &&
                m_AdornedControlModel.Parent != null &&
                m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
            {
                FlexRibbonStrip stripButton = m_AdornedControlModel.Parent.GetCurrentValue() as FlexRibbonStrip;
                parentPanel = stripButton.RibbonPanel;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(parentPanel);
            }
        }

        /// <summary>
        /// Unlike UpdateVisibleSubMenuList, this passes the split button's own menu rather than the
        /// menu that holds the button.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
            }
            DesignerUtil.RefreshParentMenuPos(m_DropDownMenu);
        }

        /// <summary>
        /// Zoom changes alter the combo's scale and its position terms, so both are rebuilt through
        /// UpdateAddMenuItemComboBox.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, System.EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
            {
                return;
            }
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// Runs on every layout pass of the view and calls DesignerUtility to remove the decorator
        /// margins and bounds from it each time.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, System.EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }

    }
}
