/*
 * Supplies the design-time selection adorner for a menu item inside a ribbon menu, menu, toolbar
 * or context-menu drop-down. On activation it finds the nearest such root up the model tree and
 * registers this provider with that root's Designer. It records the item and its first sub-menu,
 * then opens every ancestor sub-menu so the item is visible; for ribbons it also shows the owning
 * panel. When the item has no sub-menu yet, an AdornerPanel with a combo box is placed beside or
 * below it. Picking an entry creates a sub-menu under the item and a new child of the chosen type
 * inside it, then removes the combo box. Designer-view layout and zoom events, and the item's size
 * and unload events, keep the combo box placed and scaled and trigger cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Interaction;

using TallaTor;

using TallaTor.Design;


namespace TallaTor.Design
{
    /// <summary>
    /// Adorner provider activated for a selected FlexMenuItem; the inherited fields
    /// m_AdornedControlModel and m_Placement are read and written throughout this class.
    /// </summary>
    internal class FlexMenuItemAdornerProvider : TallaTorSelectionAdornerProvider {
        /// <summary>
        /// First sub-menu under the adorned item, taken from Content.Collection[0]; null when the
        /// item has no drop-down yet, which is the only case in which the add-item combo box is
        /// built.
        /// </summary>
        private FlexSubMenu m_DropDownMenu;
        /// <summary>
        /// Runtime FlexMenuItem for the adorned model item; set only through the MenuItem property
        /// so its SizeChanged and Unloaded handlers follow the instance.
        /// </summary>
        private FlexMenuItem m_MenuItem;
        /// <summary>
        /// Panel holding the combo box; a non-null value also serves as the "already built" test in
        /// CreateAdornerPanel.
        /// </summary>
        private AdornerPanel m_AdornerPanel;
        /// <summary>
        /// Combo box listing the item types that can be added as the first entry of a new sub-menu.
        /// </summary>
        private ComboBox m_AddMenuItemComboBox;

        /// <summary>
        /// Entry point when the item is selected. The view events are subscribed first, so they are
        /// in place even when no supported root exists and the method returns early; Deactivate
        /// removes them. The root type picks the Activate_ variant, and every branch except the
        /// toolbar one also brings the item to front. Example: an item under a FlexMenu takes the
        /// FlexMenu branch, becomes Designer.ActiveAdornerProvider, then runs Activate_Menu.
        /// </summary>
        protected override void Activate(ModelItem item) {
            base.Activate(item);
            // Keeps a model the base call already set; the item is stored only when the field is
            // empty.
            if (this.AdornedControlModel == null)  this.AdornedControlModel = item;

            DesignerView designerView = GetDesignerView();
            designerView.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            designerView.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            // Nearest ancestor of one of the four root types, tested in GetRootParent's order at
            // each level.
            object rootElement = GetRootParent(item);
            if (rootElement == null)  return;
            if (rootElement is FlexRibbonMenu) {
                DesignerUtil.BringToFront(item);
                this.Designer = ((FlexRibbonMenu)rootElement).Designer;
                if (Designer != null)  Designer.ActiveAdornerProvider = this;

                Activate_Ribbon(item);
            }
            else if (rootElement is FlexMenu) {
                DesignerUtil.BringToFront(item);
                this.Designer = ((FlexMenu)rootElement).Designer;
                if (Designer != null)  Designer.ActiveAdornerProvider = this;

                Activate_Menu(item);
            }
            else if (rootElement is FlexToolBar) {
                this.Designer = ((FlexToolBar)rootElement).Designer;
                if (Designer != null)  Designer.ActiveAdornerProvider = this;

                Activate_ToolBar(item);
            }
            else if (rootElement is ContextMenuDropDown) {
                DesignerUtil.BringToFront(item);
                this.Designer = ((ContextMenuDropDown)rootElement).Designer;
                if (Designer != null)  Designer.ActiveAdornerProvider = this;

                Activate_ContextMenu(item);
            }

            // The add-item combo box is built only for items that still lack a sub-menu; Refresh
            // then redraws the item and any drop-down content.
            if (DropDownMenu == null)  CreateAdornerPanel();
            this.Refresh();
        }

        /// <summary>
        /// Same setup as the menu and toolbar variants, but it finishes with the context-menu
        /// version of the ancestor walk. The MenuItem guard turns repeated activation into a no-op,
        /// and a model whose value is not a FlexMenuItem leaves everything unset.
        /// </summary>
        protected void Activate_ContextMenu(ModelItem item) {
            if (MenuItem != null)  return;

            this.MenuItem = item.GetCurrentValue() as FlexMenuItem;
            if (MenuItem == null)  return;

            // A null or empty Content means no drop-down yet; otherwise its first entry is cast to
            // FlexSubMenu.
            this.DropDownMenu = (item.Content == null || item.Content.Collection.Count == 0) ? null : (FlexSubMenu)(item.Content.Collection[0].GetCurrentValue());
            // Updates the designer's visible sub-menu list relative to the enclosing drop-down
            // before the ancestor sub-menus are opened.
            this.UpdateVisibleSubMenuList();

            this.ShowParentSubMenuForContextMenu();
        }

        /// <summary>
        /// Toolbar variant; it ends with ShowParentSubMenuForFlexToolBar, which refreshes each
        /// parent drop-down button through its BaseDropDownButton type.
        /// </summary>
        protected void Activate_ToolBar(ModelItem item) {
            if (MenuItem != null)  return;

            this.MenuItem = item.GetCurrentValue() as FlexMenuItem;
            if (MenuItem == null)  return;

            this.DropDownMenu = (item.Content == null || item.Content.Collection.Count == 0) ? null : (FlexSubMenu)(item.Content.Collection[0].GetCurrentValue());
            this.UpdateVisibleSubMenuList();

            this.ShowParentSubMenuForFlexToolBar();
        }

        /// <summary>
        /// Menu variant of the shared setup.
        /// </summary>
        protected void Activate_Menu(ModelItem item) {
            if (MenuItem != null)  return;

            this.MenuItem = item.GetCurrentValue() as FlexMenuItem;
            if (MenuItem == null)  return;

            this.DropDownMenu = (item.Content == null || item.Content.Collection.Count == 0) ? null : (FlexSubMenu)(item.Content.Collection[0].GetCurrentValue());
            this.UpdateVisibleSubMenuList();

            this.ShowParentSubMenuForFlexMenu();
        }

        /// <summary>
        /// Ribbon variant. Besides the sub-menu chain, it resolves the enclosing FlexRibbonStrip's
        /// panel, updates the designer's visible sub-panel and attaches the panel to its tab. All
        /// of this happens before the parent sub-menus are opened, so the item's ribbon panel is on
        /// screen first.
        /// </summary>
        protected void Activate_Ribbon(ModelItem item) {
            if (MenuItem != null)  return;

            this.MenuItem = item.GetCurrentValue() as FlexMenuItem;
            if (MenuItem == null)  return;

            this.DropDownMenu = (item.Content == null || item.Content.Collection.Count == 0) ? null : (FlexSubMenu)(item.Content.Collection[0].GetCurrentValue());
            this.UpdateVisibleSubMenuForRibbonMenu();

            this.UpdateVisibleSubPanel();
            this.ShowParentSubPanel();
            this.ShowParentSubMenuForRibbonMenu();
        }

        /// <summary>
        /// Redraws the item, then its drop-down and each FlexToolBarBaseButton directly inside it;
        /// other children are skipped and deeper levels are not walked.
        /// </summary>
        internal void Refresh() {
            m_MenuItem.Refresh();

            if (DropDownMenu == null)  return;
            DropDownMenu.Refresh();
            foreach (UIElement element in DropDownMenu.Children) {
                if (!(element is FlexToolBarBaseButton))  continue;

                FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
                item.Refresh();
            }
        }

        /// <summary>
        /// Builds the adorner once; a second call while the panel exists returns at once. Order
        /// matters here: the placement collection must exist before SetAddMenuItemComboBoxPosition
        /// writes to it, and the placements are attached to the combo box last.
        /// </summary>
        public void CreateAdornerPanel() {
            if (m_AdornerPanel != null)  return;

            // Instantiate the visual of the adorner with all its concrete(sub-class) components
            m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = (Effect)TallaTorUtil.DefaultDropShadowEffect();
            m_AddMenuItemComboBox.Visibility = Visibility.Visible;
            m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
            DesignerUtil.CreateAddItemListForDropDownButton(m_AddMenuItemComboBox);
            // Applies zoom scaling and the configured combo box width and height before any
            // placement is set.
            this.SetAddMenuItemComboBoxSize();

            // Initialize the placement collection of the adorner
            m_Placement = new AdornerPlacementCollection();

            // Initialize an AdornerPanel
            m_AdornerPanel = new AdornerPanel();

            // Put the visual(combobox) inside the panel
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);

            // Add this AdornerPanel to the Adorners Collection provided by the primary adorner itself
            base.Adorners.Add(m_AdornerPanel);

            // Stretch to a fixed size
            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

            // Size follows the combo box's own desired size (factor 1.0, no offset), so the fixed
            // Width and Height set earlier decide it.
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            // Position the adorner with a relative and absolute distance
            this.SetAddMenuItemComboBoxPosition(false);

            // Put the placement collection in the adorner
            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
        }

        /// <summary>
        /// Tears down in the reverse order of CreateAdornerPanel; each step is null-guarded, so a
        /// second call, or a call before creation, does nothing more. Clearing base.Adorners
        /// removes every adorner this provider added.
        /// </summary>
        public void DestroyAdornerPanel() {
            if (m_AdornerPanel != null) {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }
            base.Adorners.Clear();

            if (m_AddMenuItemComboBox != null) {
                // Unhooks the selection handler so the dropped combo box no longer calls back into
                // this provider.
                m_AddMenuItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddMenuItemComboBox = null;
            }

            if (m_Placement != null) {
                m_Placement.Clear();
                m_Placement = null;
            }
        }

        /// <summary>
        /// Runs when a type is picked. It creates a sub-menu model item and parents it under the
        /// adorned item inside an editing scope. It then mirrors that sub-menu onto the runtime
        /// MenuItem.SubMenu and Children, and creates the chosen item type under the new sub-menu.
        /// Resetting SelectedIndex to -1 near the end raises this event again, and the first guard
        /// returns on that pass.
        /// </summary>
        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (m_AddMenuItemComboBox.SelectedIndex == -1)  return;
            if (this.Designer == null)  return;

            // Reparenting happens only when CreateItem did not already place the new item under
            // the adorned model.
            ModelItem newSubMenuItem = DesignerUtil.CreateItem(ITEM_TYPE_ID.SUBMENU, this.Context);
            if (newSubMenuItem.Parent != this.AdornedControlModel) {
                ModelEditingScope scope = DesignerUtility.BeginEdit(this.AdornedControlModel);
                ModelParent.Parent(this.Context, this.AdornedControlModel, newSubMenuItem);
                DesignerUtility.CompleteAndDispose(scope);
            }

            this.DropDownMenu = newSubMenuItem.GetCurrentValue() as FlexSubMenu;
            // Registered as visible at once so the new sub-menu shows without reselecting the
            // item.
            this.Designer.VisibleSubMenus.Add(this.DropDownMenu);

            this.MenuItem.SubMenu = this.DropDownMenu;
            // The Contains check keeps the same element from being added to Children twice.
            if (!this.MenuItem.Children.Contains(this.DropDownMenu))  this.MenuItem.Children.Add(this.DropDownMenu);

            string sItem = m_AddMenuItemComboBox.SelectedItem.ToString();
            // The combo entry's text is mapped back to an ITEM_TYPE_ID; if no model item comes
            // back for that id, the method stops here and the new sub-menu stays empty.
            ITEM_TYPE_ID id = DesignerUtil.GetItemID(sItem);
            ModelItem newItem = DesignerUtil.CreateItem(id, this.Context);
            if (newItem == null)  return;
            if (newItem.Parent != newSubMenuItem) {
                ModelEditingScope scope = DesignerUtility.BeginEdit(newSubMenuItem);
                ModelParent.Parent(this.Context, newSubMenuItem, newItem);
                DesignerUtility.CompleteAndDispose(scope);
            }

            m_AddMenuItemComboBox.SelectedIndex = -1;

            // Once the item has a sub-menu the combo box is no longer shown, so the adorner is
            // removed and the item redrawn.
            this.DestroyAdornerPanel();
            this.Refresh();
        }

        /// <summary>
        /// Ribbon only: makes the FlexRibbonPanel above this item's strip the designer's visible
        /// sub-panel. It returns early when no strip ancestor is found or the panel is already
        /// visible. Otherwise the panel is added to its FlexRibbonMenuTab's Children if absent, and
        /// then the designer refreshes.
        /// </summary>
        protected void ShowParentSubPanel() {
            if (m_AdornedControlModel == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            ModelItem ribbonItem = this.GetPanelSubPanelModelItem();
            if (ribbonItem == null)  return;
            FlexRibbonPanel panel = ribbonItem.GetCurrentValue() as FlexRibbonPanel;
            if (panel == null)  return;
            if (this.Designer != null && this.Designer.VisibleSubPanel == panel)  return;

            // The panel's model parent is taken as the ribbon tab.
            ModelItem ribbonTab = ribbonItem.Parent;
            FlexRibbonMenuTab ribbonMenuTab = ribbonTab.GetCurrentValue() as FlexRibbonMenuTab;
            if (!ribbonMenuTab.Children.Contains(panel)) {
                ribbonMenuTab.Children.Add(panel);
            }

            if (this.Designer != null) {
                this.Designer.VisibleSubPanel = panel;
                this.Designer.Refresh();
            }
        }


        /// <summary>
        /// Ribbon variant: opens every sub-menu from the outermost one down to this item's own. In
        /// the model a sub-menu sits under a menu item, which sits under a sub-menu, so two Parent
        /// steps move up one menu level. Example: Menu &gt; ItemA &gt; SubA &gt; ItemB &gt; SubB
        /// &gt; ItemC, with ItemC adorned and no drop-down. The walk starts at SubB, giving [SubB];
        /// SubB.Parent.Parent is SubA, giving [SubA, SubB]. SubA.Parent.Parent is Menu, not a
        /// FlexSubMenu, so the walk stops.
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (m_AdornedControlModel == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            // The 1st sub-menu of this menu item
            ModelItem item = GetModelItem(this.DropDownMenu);
            // If the stored drop-down no longer resolves to a model item, both runtime links are
            // cleared and the walk starts from the parent sub-menu instead.
            if (item == null) {
                this.MenuItem.SubMenu = null;
                this.DropDownMenu = null;
            }

            FlexSubMenu subMenu;
            if (this.DropDownMenu == null) {
                item = m_AdornedControlModel.Parent;  // FlexSumMenu의 Content 컬렉션에 FlexMenuItem의 모델 아이템이 포함되어 있을 것이기 때문
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (subMenu == null)  return;
            }
            else  subMenu = this.DropDownMenu;

            // 바로 Submenu가 떠야하는 item부터 Submenu 차례대로 뽑는다.
            List<ModelItem> listSubMenuItem = new List<ModelItem>();
            // Inserting at index 0 leaves the list ordered outermost first, which is the order in
            // which menus are attached and refreshed.
            while (subMenu != null) {
                listSubMenuItem.Insert(0, item);
                item = item.Parent.Parent;
                if (item.GetCurrentValue() is FlexSubMenu)  subMenu = item.GetCurrentValue() as FlexSubMenu;
                else  subMenu = null;
            }

            int count = listSubMenuItem.Count;
            if (count == 0)  return;

            List<FlexSubMenu> listVisibleSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++) {
                item = listSubMenuItem[i];
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                // Sub-menus the designer already lists as visible are skipped entirely, including
                // their refresh.
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1) {
                    BaseDropDownButton panel = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    // The sub-menu is added to its owning drop-down button's Children if absent,
                    // giving it a visual parent.
                    if (panel != null && !panel.Children.Contains(subMenu))  panel.Children.Add(subMenu);
                    listVisibleSubMenu.Add(subMenu);

                    FlexToolBarBaseButton parentButton = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (parentButton != null)  parentButton.Refresh();
                    if (subMenu != null) {
                        subMenu.Refresh();
                        foreach (UIElement element in subMenu.Children) {
                            if (!(element is FlexToolBarBaseButton))  continue;

                            FlexToolBarBaseButton item2 = element as FlexToolBarBaseButton;
                            item2.Refresh();
                        }
                    }
                }
            }

            // Registration waits until after the loop, so the IndexOf test inside the loop sees
            // only the designer's earlier list; the check here keeps entries from being added
            // twice.
            if (listVisibleSubMenu.Count > 0) {
                foreach (FlexSubMenu menu in listVisibleSubMenu) {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)  this.Designer.VisibleSubMenus.Add(menu);
                }
            }

            listSubMenuItem.Clear();
            listVisibleSubMenu.Clear();
        }

        /// <summary>
        /// Context-menu variant; its steps match ShowParentSubMenuForRibbonMenu, including the
        /// two-Parent walk and the outermost-first order.
        /// </summary>
        protected void ShowParentSubMenuForContextMenu() {
            if (m_AdornedControlModel == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            // The 1st sub-menu of this menu item
            ModelItem item = GetModelItem(this.DropDownMenu);
            if (item == null) {
                this.MenuItem.SubMenu = null;
                this.DropDownMenu = null;
            }

            FlexSubMenu subMenu;
            if (this.DropDownMenu == null) {
                item = m_AdornedControlModel.Parent;  // FlexSumMenu의 Content 컬렉션에 FlexMenuItem의 모델 아이템이 포함되어 있을 것이기 때문
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (subMenu == null)  return;
            }
            else  subMenu = this.DropDownMenu;

            // 바로 Submenu가 떠야하는 item부터 Submenu 차례대로 뽑는다.
            List<ModelItem> listSubMenuItem = new List<ModelItem>();
            while (subMenu != null) {
                listSubMenuItem.Insert(0, item);
                item = item.Parent.Parent;
                if (item.GetCurrentValue() is FlexSubMenu)  subMenu = item.GetCurrentValue() as FlexSubMenu;
                else  subMenu = null;
            }

            int count = listSubMenuItem.Count;
            if (count == 0)  return;

            List<FlexSubMenu> listVisibleSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++) {
                item = listSubMenuItem[i];
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1) {
                    BaseDropDownButton panel = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (panel != null && !panel.Children.Contains(subMenu))  panel.Children.Add(subMenu);
                    listVisibleSubMenu.Add(subMenu);

                    FlexToolBarBaseButton parentButton = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (parentButton != null)  parentButton.Refresh();
                    if (subMenu != null) {
                        subMenu.Refresh();
                        foreach (UIElement element in subMenu.Children) {
                            if (!(element is FlexToolBarBaseButton))  continue;

                            FlexToolBarBaseButton item2 = element as FlexToolBarBaseButton;
                            item2.Refresh();
                        }
                    }
                }
            }

            if (listVisibleSubMenu.Count > 0) {
                foreach (FlexSubMenu menu in listVisibleSubMenu) {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)  this.Designer.VisibleSubMenus.Add(menu);
                }
            }

            listSubMenuItem.Clear();
            listVisibleSubMenu.Clear();
        }

        /// <summary>
        /// Toolbar variant with the same walk; the parent it refreshes is the BaseDropDownButton
        /// found for attaching, not a FlexToolBarBaseButton cast.
        /// </summary>
        protected void ShowParentSubMenuForFlexToolBar() {
            if (m_AdornedControlModel == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            // The 1st sub-menu of this menu item
            ModelItem item = GetModelItem(this.DropDownMenu);
            if (item == null) {
                this.MenuItem.SubMenu = null;
                this.DropDownMenu = null;
            }

            FlexSubMenu subMenu;
            if (this.DropDownMenu == null) {
                item = m_AdornedControlModel.Parent;  // FlexSumMenu의 Content 컬렉션에 FlexMenuItem의 모델 아이템이 포함되어 있을 것이기 때문
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (subMenu == null)  return;
            }
            else  subMenu = this.DropDownMenu;

            // 바로 Submenu가 떠야하는 item부터 Submenu 차례대로 뽑는다.
            List<ModelItem> listSubMenuItem = new List<ModelItem>();
            while (subMenu != null) {
                listSubMenuItem.Insert(0, item);
                item = item.Parent.Parent;
                if (item.GetCurrentValue() is FlexSubMenu)  subMenu = item.GetCurrentValue() as FlexSubMenu;
                else  subMenu = null;
            }

            int count = listSubMenuItem.Count;
            if (count == 0)  return;

            List<FlexSubMenu> listVisibleSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++) {
                item = listSubMenuItem[i];
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1) {
                    BaseDropDownButton panel = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (panel != null && !panel.Children.Contains(subMenu))  panel.Children.Add(subMenu);
                    listVisibleSubMenu.Add(subMenu);

                    // Redraws the drop-down button after its sub-menu has been attached.
                    if (panel != null)  panel.Refresh();
                    if (subMenu != null) {
                        subMenu.Refresh();
                        foreach (UIElement element in subMenu.Children) {
                            if (!(element is FlexToolBarBaseButton))  continue;

                            FlexToolBarBaseButton item2 = element as FlexToolBarBaseButton;
                            item2.Refresh();
                        }
                    }
                }
            }

            if (listVisibleSubMenu.Count > 0) {
                foreach (FlexSubMenu menu in listVisibleSubMenu) {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)  this.Designer.VisibleSubMenus.Add(menu);
                }
            }

            listSubMenuItem.Clear();
            listVisibleSubMenu.Clear();
        }

        /// <summary>
        /// Menu variant; its steps match the context-menu version.
        /// </summary>
        protected void ShowParentSubMenuForFlexMenu() {
            if (m_AdornedControlModel == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            // The 1st sub-menu of this menu item
            ModelItem item = GetModelItem(this.DropDownMenu);
            if (item == null) {
                this.MenuItem.SubMenu = null;
                this.DropDownMenu = null;
            }

            FlexSubMenu subMenu;
            if (this.DropDownMenu == null) {
                item = m_AdornedControlModel.Parent;  // FlexSumMenu의 Content 컬렉션에 FlexMenuItem의 모델 아이템이 포함되어 있을 것이기 때문
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (subMenu == null)  return;
            }
            else  subMenu = this.DropDownMenu;

            // 바로 Submenu가 떠야하는 item부터 Submenu 차례대로 뽑는다.
            List<ModelItem> listSubMenuItem = new List<ModelItem>();
            while (subMenu != null) {
                listSubMenuItem.Insert(0, item);
                item = item.Parent.Parent;
                if (item.GetCurrentValue() is FlexSubMenu)  subMenu = item.GetCurrentValue() as FlexSubMenu;
                else  subMenu = null;
            }

            int count = listSubMenuItem.Count;
            if (count == 0)  return;

            List<FlexSubMenu> listVisibleSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++) {
                item = listSubMenuItem[i];
                subMenu = item.GetCurrentValue() as FlexSubMenu;
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1) {
                    BaseDropDownButton panel = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (panel != null && !panel.Children.Contains(subMenu))  panel.Children.Add(subMenu);
                    listVisibleSubMenu.Add(subMenu);

                    FlexToolBarBaseButton parentButton = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (parentButton != null)  parentButton.Refresh();
                    if (subMenu != null) {
                        subMenu.Refresh();
                        foreach (UIElement element in subMenu.Children) {
                            if (!(element is FlexToolBarBaseButton))  continue;

                            FlexToolBarBaseButton item2 = element as FlexToolBarBaseButton;
                            item2.Refresh();
                        }
                    }
                }
            }

            if (listVisibleSubMenu.Count > 0) {
                foreach (FlexSubMenu menu in listVisibleSubMenu) {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)  this.Designer.VisibleSubMenus.Add(menu);
                }
            }

            listSubMenuItem.Clear();
            listVisibleSubMenu.Clear();
        }

        /// <summary>
        /// Finds the model item whose runtime value is the given object. It checks the adorned
        /// model itself, then its direct Children, then DesignerUtility.GetModelItem over that same
        /// collection. A null input, no adorned model, or no Children property gives null.
        /// </summary>
        protected ModelItem GetModelItem(DependencyObject item) {
            if (item == null)  return null;
            if (m_AdornedControlModel == null)  return null;
            if (m_AdornedControlModel.GetCurrentValue() == item)  return m_AdornedControlModel;

            if (m_AdornedControlModel.Properties.Find("Children") != null) {
                ModelItemCollection collection = m_AdornedControlModel.Properties["Children"].Collection;
                foreach (ModelItem modelItem in collection) {
                    if (modelItem.GetCurrentValue() == item)  return modelItem;
                }

                return DesignerUtility.GetModelItem(item, collection);
            }

            return null;
        }

        /// <summary>
        /// Unhooks the designer-view handlers first, then cleans up only when the adorned model
        /// still has a supported root. With no root found, the panel and the MenuItem handlers are
        /// left as they are. Removal with new delegate instances matches the added ones because
        /// delegates compare by target and method.
        /// </summary>
        protected override void Deactivate() {
            base.Deactivate();

            DesignerView designerView = GetDesignerView();
            if (designerView != null) {
                designerView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
                designerView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }

            object rootElement = GetRootParent(m_AdornedControlModel);
            if (rootElement == null)  return;

            CleanUp();
        }

        /// <summary>
        /// Walks up from the given model, including the model itself, and returns the first
        /// FlexMenu value, or null.
        /// </summary>
        protected FlexMenu GetMenu(ModelItem modelitem) {
            for (ModelItem parentModel = modelitem; parentModel != null; parentModel = parentModel.Parent) {
                object item = parentModel.GetCurrentValue();
                if (item is FlexMenu)  return (FlexMenu)item;
                continue;
            }

            return null;
        }

        /// <summary>
        /// The setter moves the SizeChanged and Unloaded subscriptions from the old instance to the
        /// new one. Assigning the same instance returns early, so handlers are never doubled, and
        /// assigning null only unhooks.
        /// </summary>
        private FlexMenuItem MenuItem {
            get { return m_MenuItem; }
            set {
                if (m_MenuItem == value)  return;
                if (m_MenuItem != null) {
                    m_MenuItem.SizeChanged -= new SizeChangedEventHandler(MenuItem_SizeChanged);
                    m_MenuItem.Unloaded -= new RoutedEventHandler(MenuItem_Unloaded);
                }
                m_MenuItem = value;
                if (m_MenuItem != null) {
                    m_MenuItem.SizeChanged += new SizeChangedEventHandler(MenuItem_SizeChanged);
                    m_MenuItem.Unloaded += new RoutedEventHandler(MenuItem_Unloaded);
                }
            }
        }

        /// <summary>
        /// Shared teardown for Deactivate and unload: removes the adorner, releases the item and
        /// its handlers, and clears the adorned model so a later Activate starts fresh and its
        /// Activate_ guards pass.
        /// </summary>
        protected void CleanUp() {
            this.DestroyAdornerPanel();
            this.MenuItem = null;
            if (this.AdornedControlModel != null) this.AdornedControlModel = null;
        }

        protected void MenuItem_Unloaded(object sender, RoutedEventArgs e) {
            this.CleanUp();
        }

        /// <summary>
        /// On a size change, redraws the FlexMenuItem that owns the containing FlexSubMenu, then
        /// repositions and rescales the combo box. It reads m_AdornedControlModel.Parent directly,
        /// so it relies on the model still being set; CleanUp clears the model and this handler
        /// together.
        /// </summary>
        protected void MenuItem_SizeChanged(object sender, SizeChangedEventArgs e) {
            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu parentMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (parentMenu != null) {
                FlexMenuItem parentMenuItem = parentMenu.Parent as FlexMenuItem;
                if (parentMenuItem != null)  parentMenuItem.Refresh();
            }

            this.UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// Applies the reversed placement, then resizes, then applies the forward placement. The
        /// AdornerPlacementCollection calls add placement terms, so the negated factors offset the
        /// earlier forward ones before the forward terms are added again.
        /// </summary>
        protected void UpdateAddMenuItemComboBox() {
            this.SetAddMenuItemComboBoxPosition(true);
            this.SetAddMenuItemComboBoxSize();
            this.SetAddMenuItemComboBoxPosition(false);
        }

        /// <summary>
        /// The setter only stores the value; unlike MenuItem, it attaches no events.
        /// </summary>
        internal FlexSubMenu DropDownMenu {
            get { return m_DropDownMenu; }
            set {
                if (m_DropDownMenu == value)  return;
                m_DropDownMenu = value;
            }
        }

        /// <summary>
        /// Wraps the inherited m_AdornedControlModel field; assigning an equal value is ignored.
        /// </summary>
        internal ModelItem AdornedControlModel  {
            get { return m_AdornedControlModel; }
            set {
                if (m_AdornedControlModel == value)  return;
                m_AdornedControlModel = value;
            }
        }

        /// <summary>
        /// Scales by the designer zoom through LayoutTransform, so at zoom 1.5 a combo box 100
        /// units wide takes 150; Width and Height themselves stay at the configured size.
        /// </summary>
        protected void SetAddMenuItemComboBoxSize() {
            if (m_AddMenuItemComboBox == null)  return;

            DesignerView designerView = GetDesignerView();
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(designerView.ZoomLevel, designerView.ZoomLevel);
            m_AddMenuItemComboBox.Width = TallaTor.SystemManager.FlexParameters.ComboBoxSize.Width;
            m_AddMenuItemComboBox.Height = TallaTor.SystemManager.FlexParameters.ComboBoxSize.Height;
        }

        /// <summary>
        /// Inside a FlexDropDownMenu the combo box sits right of the item, offset one content width
        /// and top aligned. Elsewhere it sits below, offset one content height. bReverse applies
        /// the same terms with factor -1.0. The combo box null check also covers m_Placement, since
        /// both are created and destroyed together.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse) {
            if (m_AddMenuItemComboBox == null)  return;
            if (m_AdornedControlModel.Parent == null)  return;

            bool isDropDownMenu_MenuItemParent = m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu;
            if (bReverse) {
                if (isDropDownMenu_MenuItemParent) {
                    m_Placement.PositionRelativeToContentWidth(-1.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
                }
                else {
                    m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                    m_Placement.PositionRelativeToContentHeight(-1.0, 0.0);
                }
                return;
            }

            if (isDropDownMenu_MenuItemParent) {
                m_Placement.PositionRelativeToContentWidth(1.0, 0.0);
                m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
            }
            else {
                m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                m_Placement.PositionRelativeToContentHeight(1.0, 0.0);
            }
        }

        /// <summary>
        /// Passes the enclosing FlexDropDownMenu, or null when the item sits directly on a root, to
        /// the designer to update its visible sub-menus, then repositions that parent menu.
        /// </summary>
        protected void UpdateVisibleSubMenuList() {
            FlexDropDownMenu parentMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu) {
                parentMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;  // Root은 Null을 반환하게 된다.
            }
            if (Designer != null)  Designer.UpdateVisibleSubMenuList(parentMenu);
            DesignerUtil.RefreshParentMenuPos(parentMenu);
        }

        /// <summary>
        /// Same steps as UpdateVisibleSubMenuList, used on the ribbon path.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu() {
            FlexDropDownMenu parentMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu) {
                parentMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;  // Root은 Null을 반환하게 된다.
            }
            if (Designer != null)  Designer.UpdateVisibleSubMenuList(parentMenu);
            DesignerUtil.RefreshParentMenuPos(parentMenu);
        }

        /// <summary>
        /// Sets the designer's visible sub-panel to the RibbonPanel of the enclosing strip, or to
        /// null when the item is not under a strip.
        /// </summary>
        protected void UpdateVisibleSubPanel() {
            FlexRibbonPanel panel = null;
            ModelItem stripItem = this.GetStripModelItem();
            if (stripItem != null) {
                FlexRibbonStrip strip = stripItem.GetCurrentValue() as FlexRibbonStrip;
                panel = strip.RibbonPanel;
            }
            if (Designer != null)  Designer.UpdateVisibleSubPanel(panel);
        }

        /// <summary>
        /// Returns the runtime value of the nearest enclosing root control, starting from the given
        /// model itself; null when none of the four types is found.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem) {
            for (ModelItem parentModel = modelitem; parentModel != null; parentModel = parentModel.Parent) {
                object item = parentModel.GetCurrentValue();
                if (item is FlexRibbonMenu)  return item;
                if (item is FlexMenu)  return item;
                if (item is FlexToolBar)  return item;
                if (item is ContextMenuDropDown)  return item;
                continue;
            }

            return null;
        }

        /// <summary>
        /// Climbs from the item's parent through sub-menu and drop-down button pairs until a
        /// FlexRibbonStrip is found. Example: Strip &gt; Button &gt; SubMenu &gt; Item. The parent
        /// SubMenu is not a strip, but its parent Button is a BaseDropDownButton whose parent is
        /// the strip, so the strip is returned. The climb stops at any ancestor that is not a
        /// drop-down button.
        /// </summary>
        protected ModelItem GetStripModelItem() {
            if (m_AdornedControlModel == null)  return null;

            if (m_AdornedControlModel.Parent != null) {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip) {
                    return m_AdornedControlModel.Parent;
                }
                else {
                    ModelItem tempItem = m_AdornedControlModel.Parent;
                    while (tempItem.Parent != null) {
                        if (!(tempItem.Parent.GetCurrentValue() is BaseDropDownButton))  break;

                        ModelItem parentItem = tempItem.Parent;
                        if (parentItem.Parent != null && parentItem.Parent.GetCurrentValue() is FlexRibbonStrip) {
                            return parentItem.Parent;
                        }
                        else {
                            tempItem = parentItem.Parent;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The model two levels above the strip is taken as the ribbon panel; ShowParentSubPanel
        /// casts its value to FlexRibbonPanel.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem() {
            ModelItem stripItem = this.GetStripModelItem();
            if (stripItem != null)  return stripItem.Parent.Parent;
            return null;
        }

        /// <summary>
        /// Reapplies scale and placement whenever the designer zoom changes.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e) {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)  return;

            this.UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// Runs on every layout pass of the designer view, so decorations the WPF Designer adds
        /// again are removed each time.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e) {
            DesignerView designerView = GetDesignerView();
            // Use DesignerUtility to remove any white margins decorators currently added by the WPF Designer.
            DesignerUtility.RemoveDecoratorMargins(designerView);

            // Use DesignerUtility to removed the dotted rectangle that the WPF Designer may display for an element while it has focus.
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }
    }
}
