/*
 * Adorns a FlexToolBarTextBox while it is selected on the design surface. Activate walks up the
 * model tree to the first enclosing FlexRibbonMenu, FlexMenu, FlexToolBar or ContextMenuDropDown,
 * takes that container's Designer and registers this provider as its active adorner provider. It
 * then makes every parent sub menu visible, plus the ribbon panel for ribbons, so the text box can
 * be seen while it is edited. m_AdornedControlModel, the TextBox property and Designer are shared
 * by all helpers and must be set by Activate before they are used. Deactivate undoes the event
 * hooks and clears that state.
 */
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor.Design
{
    class FlexTextBoxAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// Backing field for TextBox; assign through the property so the SizeChanged handler is
        /// moved along with the value.
        /// </summary>
        private FlexToolBarTextBox m_TextBox = null;

        public FlexTextBoxAdornerProvider()
        {
        }

        /// <summary>
        /// Order matters: the adorned model and Designer must be set before the Activate_* helpers
        /// run, because they read both.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            // Keeps a model that is already recorded and otherwise records the activated item,
            // which the ShowParent and Update helpers below read.
            if(m_AdornedControlModel == null)
                m_AdornedControlModel = item;
            DesignerView view = GetDesignerView();
            // Hooked on each activation and removed in Deactivate, so decorator margins and bounds
            // are stripped after every layout pass while the text box is selected.
            view.LayoutUpdated += DesignView_LayoutUpdated;

            // Starts at the item itself and returns the first ancestor of one of the four
            // container types, or null when none encloses it.
            object rootparent = GetRootParent(item);

            // Without a known container there is no Designer to register with, so activation stops
            // after the layout hook.
            if (rootparent == null)
                return;

            // The ribbon, menu and context menu branches bring the item to front; the toolbar
            // branch does not.
            if (rootparent is FlexRibbonMenu)
            {
                DesignerUtil.BringToFront(item);

                this.Designer = ((FlexRibbonMenu)rootparent).Designer;
                if (this.Designer != null)
                    this.Designer.ActiveAdornerProvider = this;
                Activate_Ribbon(item);
            }
            else if (rootparent is FlexMenu)
            {
                DesignerUtil.BringToFront(item);

                this.Designer = ((FlexMenu)rootparent).Designer;
                if (this.Designer != null)
                    this.Designer.ActiveAdornerProvider = this;
                Activate_Menu(item);
            }
            else if (rootparent is FlexToolBar)
            {
                this.Designer = ((FlexToolBar)rootparent).Designer;
                if (this.Designer != null)
                    this.Designer.ActiveAdornerProvider = this;
                Activate_ToolBar(item);
            }
            else if (rootparent is ContextMenuDropDown)
            {
                DesignerUtil.BringToFront(item);

                this.Designer = ((ContextMenuDropDown)rootparent).Designer;
                if (this.Designer != null)
                    this.Designer.ActiveAdornerProvider = this;
                Activate_ContextMenu(item);
            }

            m_TextBox.Refresh();
        }

        /// <summary>
        /// Returns early if a text box is already attached, so a repeated activation does not redo
        /// the work. Assigning TextBox also subscribes to its SizeChanged event.
        /// </summary>
        protected void Activate_ContextMenu(ModelItem item)
        {
            if (this.TextBox != null)
                return;

            this.TextBox = item.GetCurrentValue() as FlexToolBarTextBox;
            if (this.TextBox == null)
                return;

            UpdateVisibleSubMenuList();
            ShowParentSubMenuForContextMenu();
        }

        /// <summary>
        /// Same sequence as Activate_ContextMenu, but uses the toolbar variant to show parent sub
        /// menus.
        /// </summary>
        protected void Activate_ToolBar(ModelItem item)
        {
            if (this.TextBox != null)
                return;

            this.TextBox = item.GetCurrentValue() as FlexToolBarTextBox;
            if (this.TextBox == null)
                return;

            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexToolBar();
        }

        /// <summary>
        /// Same sequence as Activate_ContextMenu, but uses the menu variant to show parent sub
        /// menus.
        /// </summary>
        protected void Activate_Menu(ModelItem item)
        {
            if (this.TextBox != null)
                return;

            this.TextBox = item.GetCurrentValue() as FlexToolBarTextBox;
            if (this.TextBox == null)
                return;

            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexMenu();
        }

        /// <summary>
        /// Ribbons need extra steps: the sub menu list and the visible ribbon panel are updated
        /// first, then the panel holding the strip is shown, and only then the chain of parent sub
        /// menus.
        /// </summary>
        protected void Activate_Ribbon(ModelItem item)
        {
            if (this.TextBox != null)
                return;

            this.TextBox = item.GetCurrentValue() as FlexToolBarTextBox;
            if (this.TextBox == null)
                return;

            UpdateVisibleSubMenuForRibbonMenu();
            UpdateVisibleSubPanel();
            ShowParentSubPanel();
            ShowParentSubMenuForRibbonMenu();
        }

        /// <summary>
        /// Makes each FlexSubMenu above the text box visible, from the top level down. Levels
        /// alternate sub menu, drop-down button, sub menu, so the walk climbs two Parent steps at a
        /// time.
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (m_AdornedControlModel == null)
                return;
            if (m_AdornedControlModel.Parent == null)
                return;

            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            List<ModelItem> itemParentList = new List<ModelItem>();

            while (subMenu != null)
            {
                //Top Level First
                itemParentList.Insert(0, parentItem);
                // Skips the owning button to reach the next sub menu level. Example: text box in
                // sub menu B, under button b, under sub menu A, under button a, under a menu. The
                // walk inserts B, then A at index 0 to give [A, B], then stops at the menu because
                // it is not a FlexSubMenu.
                parentItem = parentItem.Parent.Parent;
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            }

            int cc = itemParentList.Count;
            if (cc == 0)
                return;

            List<FlexSubMenu> newVisibleList = new List<FlexSubMenu>();
            for (int i = 0; i < cc; i++)
            {
                parentItem = itemParentList[i];
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;

                // Sub menus the Designer already lists as visible are left untouched.
                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                    continue;

                ModelItem itemButton    = parentItem.Parent;
                BaseDropDownButton bddb = itemButton.GetCurrentValue() as BaseDropDownButton;
                // Puts the sub menu back into its drop-down button's Children if it is not there,
                // so it is part of the visual tree before it is refreshed.
                if (bddb != null && !bddb.Children.Contains(subMenu))
                {
                    bddb.Children.Add(subMenu);
                }
                // Collected here and added to VisibleSubMenus only after the loop, so the IndexOf
                // check above sees only the list as it was before this call.
                newVisibleList.Add(subMenu);

                //Refresh item's ParentMenu for item Refresh
                FlexToolBarBaseButton bb = itemButton.GetCurrentValue() as FlexToolBarBaseButton;
                if (bb != null)
                    bb.Refresh();

                // Refreshes the sub menu and each of its children that is a FlexToolBarBaseButton;
                // other child types are skipped.
                if (subMenu != null)
                {
                    subMenu.Refresh();

                    //Refresh All Panel's Children
                    foreach (var item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton bitem = item as FlexToolBarBaseButton;
                            bitem.Refresh();
                        } 
                    }
                }
            }

            //Visible
            if (newVisibleList.Count > 0)
            {
                foreach (FlexSubMenu item in newVisibleList)
                {
                    // Checked again so a sub menu is never added twice.
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            itemParentList.Clear();
            newVisibleList.Clear();
        }

        /// <summary>
        /// Same top-down walk and reveal as ShowParentSubMenuForRibbonMenu, used when the root
        /// container is a FlexMenu.
        /// </summary>
        protected void ShowParentSubMenuForFlexMenu()
        {
            if (m_AdornedControlModel == null)
                return;
            if (m_AdornedControlModel.Parent == null)
                return;

            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            List<ModelItem> itemParentList = new List<ModelItem>();

            while (subMenu != null)
            {
                //Top Level First
                itemParentList.Insert(0, parentItem);
                parentItem = parentItem.Parent.Parent;
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            }

            int cc = itemParentList.Count;
            if (cc == 0)
                return;

            List<FlexSubMenu> newVisibleList = new List<FlexSubMenu>();
            for (int i = 0; i < cc; i++)
            {
                parentItem = itemParentList[i];
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;

                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                    continue;

                ModelItem itemButton = parentItem.Parent;
                BaseDropDownButton bddb = itemButton.GetCurrentValue() as BaseDropDownButton;
                if (bddb != null && !bddb.Children.Contains(subMenu))
                {
                    bddb.Children.Add(subMenu);
                }
                newVisibleList.Add(subMenu);

                //Refresh item's ParentMenu for item Refresh
                FlexToolBarBaseButton bb = itemButton.GetCurrentValue() as FlexToolBarBaseButton;
                if (bb != null)
                    bb.Refresh();

                if (subMenu != null)
                {
                    subMenu.Refresh();

                    //Refresh All Panel's Children
                    foreach (var item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton bitem = item as FlexToolBarBaseButton;
                            bitem.Refresh();
                        }
                    }
                }
            }

            //Visible
            if (newVisibleList.Count > 0)
            {
                foreach (FlexSubMenu item in newVisibleList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            itemParentList.Clear();
            newVisibleList.Clear();
        }

        /// <summary>
        /// Same top-down walk and reveal as ShowParentSubMenuForRibbonMenu, used when the root
        /// container is a ContextMenuDropDown.
        /// </summary>
        protected void ShowParentSubMenuForContextMenu()
        {
            if (m_AdornedControlModel == null)
                return;
            if (m_AdornedControlModel.Parent == null)
                return;

            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            List<ModelItem> itemParentList = new List<ModelItem>();

            while (subMenu != null)
            {
                //Top Level First
                itemParentList.Insert(0, parentItem);
                parentItem = parentItem.Parent.Parent;
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            }

            int cc = itemParentList.Count;
            if (cc == 0)
                return;

            List<FlexSubMenu> newVisibleList = new List<FlexSubMenu>();
            for (int i = 0; i < cc; i++)
            {
                parentItem = itemParentList[i];
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;

                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                    continue;

                ModelItem itemButton = parentItem.Parent;
                BaseDropDownButton bddb = itemButton.GetCurrentValue() as BaseDropDownButton;
                if (bddb != null && !bddb.Children.Contains(subMenu))
                {
                    bddb.Children.Add(subMenu);
                }
                newVisibleList.Add(subMenu);

                //Refresh item's ParentMenu for item Refresh
                FlexToolBarBaseButton bb = itemButton.GetCurrentValue() as FlexToolBarBaseButton;
                if (bb != null)
                    bb.Refresh();

                if (subMenu != null)
                {
                    subMenu.Refresh();

                    //Refresh All Panel's Children
                    foreach (var item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton bitem = item as FlexToolBarBaseButton;
                            bitem.Refresh();
                        }
                    }
                }
            }

            //Visible
            if (newVisibleList.Count > 0)
            {
                foreach (FlexSubMenu item in newVisibleList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            itemParentList.Clear();
            newVisibleList.Clear();
        }

        /// <summary>
        /// Same top-down walk and reveal as ShowParentSubMenuForRibbonMenu, used when the root
        /// container is a FlexToolBar.
        /// </summary>
        protected void ShowParentSubMenuForFlexToolBar()
        {
            if (m_AdornedControlModel == null)
                return;
            if (m_AdornedControlModel.Parent == null)
                return;

            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            List<ModelItem> itemParentList = new List<ModelItem>();

            while (subMenu != null)
            {
                //Top Level First
                itemParentList.Insert(0, parentItem);
                parentItem = parentItem.Parent.Parent;
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            }

            int cc = itemParentList.Count;
            if (cc == 0)
                return;

            List<FlexSubMenu> newVisibleList = new List<FlexSubMenu>();
            for (int i = 0; i < cc; i++)
            {
                parentItem = itemParentList[i];
                subMenu = parentItem.GetCurrentValue() as FlexSubMenu;

                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                    continue;

                ModelItem itemButton = parentItem.Parent;
                BaseDropDownButton bddb = itemButton.GetCurrentValue() as BaseDropDownButton;
                if (bddb != null && !bddb.Children.Contains(subMenu))
                {
                    bddb.Children.Add(subMenu);
                }
                newVisibleList.Add(subMenu);

                //Refresh item's ParentMenu for item Refresh
                FlexToolBarBaseButton bb = itemButton.GetCurrentValue() as FlexToolBarBaseButton;
                if (bb != null)
                    bb.Refresh();

                if (subMenu != null)
                {
                    subMenu.Refresh();

                    //Refresh All Panel's Children
                    foreach (var item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton bitem = item as FlexToolBarBaseButton;
                            bitem.Refresh();
                        }
                    }
                }
            }

            //Visible
            if (newVisibleList.Count > 0)
            {
                foreach (FlexSubMenu item in newVisibleList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            itemParentList.Clear();
            newVisibleList.Clear();
        }

        /// <summary>
        /// Shows the ribbon panel found two levels above the enclosing FlexRibbonStrip. It returns
        /// without changes when there is no strip, when the item there is not a FlexRibbonPanel, or
        /// when the Designer already shows that panel.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (m_AdornedControlModel == null)
                return;
            if (m_AdornedControlModel.Parent == null)
                return;

            ModelItem parentItem = GetPanelSubPanelModelItem();
            if (parentItem == null)
                return;
            FlexRibbonPanel panel = parentItem.GetCurrentValue() as FlexRibbonPanel;
            if (panel == null)
                return;
            if (Designer != null && Designer.VisibleSubPanel == panel)
                return;

            // The panel's parent is read as a FlexRibbonMenuTab. The panel is added back to that
            // tab's Children if it is missing, before it is made visible.
            ModelItem itemPanel = parentItem.Parent;
            FlexRibbonMenuTab ribbonTab = itemPanel.GetCurrentValue() as FlexRibbonMenuTab;

            if (!ribbonTab.Children.Contains(panel))
            {
                ribbonTab.Children.Add(panel);
            }

            if (Designer != null)
            {
                // Setting VisibleSubPanel and refreshing the Designer happen only when a Designer
                // is present; the Children change above happens either way.
                Designer.VisibleSubPanel = panel;
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Undoes Activate: removes the LayoutUpdated handler, and setting TextBox to null also
        /// removes the SizeChanged handler, so nothing is left subscribed. It then clears the
        /// adorned model so the next activation records the new item.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
            DesignerView view = GetDesignerView();
            if (view != null)
            {
                view.LayoutUpdated -= DesignView_LayoutUpdated;
            }

            this.TextBox = null;

            if (m_AdornedControlModel != null)
            {
                m_AdornedControlModel = null;
            }
        }

        /// <summary>
        /// Type checks run in a fixed order on each level, starting with the item itself. The
        /// nearest ancestor of any of the four types wins, and null is returned once the top of the
        /// model tree is passed.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem item = modelitem;
            while (item != null)
            {
                object obj = item.GetCurrentValue();
                if (obj is FlexRibbonMenu)
                {
                    return obj;
                }
                if (obj is FlexMenu)
                {
                    return obj;
                }
                if (obj is FlexToolBar)
                {
                    return obj;
                }
                if (obj is ContextMenuDropDown)
                {
                    return obj;
                }

                item = item.Parent;
            }

            return null;
        }

        /// <summary>
        /// The setter does nothing when given the current value, so the same handler is never
        /// subscribed twice. Otherwise it unsubscribes from the old text box before subscribing to
        /// the new one, so at most one text box is hooked at a time.
        /// </summary>
        protected FlexToolBarTextBox TextBox
        {
            get
            {
                return m_TextBox;
            }
            set
            {
                if (m_TextBox == value)
                    return;
                if (m_TextBox != null)
                {
                    m_TextBox.SizeChanged -= TextBox_SizeChanged;
                }

                m_TextBox = value;
                if (m_TextBox != null)
                {
                    m_TextBox.SizeChanged += TextBox_SizeChanged;
                }
            }
        }

        /// <summary>
        /// When the text box changes size inside a FlexSubMenu whose Parent is a FlexMenuItem, that
        /// menu item is refreshed. Any other parent arrangement is ignored.
        /// </summary>
        protected void TextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ModelItem parentItem = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            if (subMenu != null)
            {
                FlexMenuItem menuItem = subMenu.Parent as FlexMenuItem;
                if (menuItem != null)
                    menuItem.Refresh();
            }
        }

        /// <summary>
        /// Passes the RibbonPanel of the enclosing FlexRibbonStrip to the Designer, or passes null
        /// when the text box is not inside a strip.
        /// </summary>
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel panel = null;
            ModelItem stripItem = GetStripModelItem();
            if (stripItem != null)
            {
                FlexRibbonStrip strip = stripItem.GetCurrentValue() as FlexRibbonStrip;
                panel = strip.RibbonPanel;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(panel);
            }
        }

        /// <summary>
        /// Passes the direct parent to the Designer when it is a FlexDropDownMenu, and null
        /// otherwise. Both the Designer update and RefreshParentMenuPos are called even when the
        /// value is null.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu fddm = null;
            if (m_AdornedControlModel != null
                && m_AdornedControlModel.Parent != null
                && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                fddm = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(fddm);
            }

            DesignerUtil.RefreshParentMenuPos(fddm);
        }

        /// <summary>
        /// Same body as UpdateVisibleSubMenuList; this one is called on the ribbon path.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            FlexDropDownMenu fddm = null;
            if (m_AdornedControlModel != null
                && m_AdornedControlModel.Parent != null
                && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                fddm = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(fddm);
            }

            DesignerUtil.RefreshParentMenuPos(fddm);
        }

        /// <summary>
        /// Returns the item two Parent steps above the enclosing strip. ShowParentSubPanel expects
        /// it to be a FlexRibbonPanel under a FlexRibbonMenuTab.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem stripItem = GetStripModelItem();
            if (stripItem != null)
            {
                return stripItem.Parent.Parent;
            }

            return null;
        }

        /// <summary>
        /// Finds the FlexRibbonStrip above the adorned item. A direct parent that is a strip is
        /// returned at once; otherwise the search climbs through drop-down buttons.
        /// </summary>
        protected ModelItem GetStripModelItem()
        {
            if (m_AdornedControlModel == null)
                return null;

            if (m_AdornedControlModel.Parent != null)
            {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
                {
                    return m_AdornedControlModel.Parent;
                }
                else
                {
                    ModelItem item = m_AdornedControlModel.Parent;
                    // Each step requires the current item's parent to be a BaseDropDownButton,
                    // then checks the button's parent for a strip. Example: text box in sub menu
                    // S, under button B, under strip T: item is S, S.Parent is B, B.Parent is T,
                    // so T is returned. The search stops with null at the first ancestor that is
                    // not a button.
                    while (item.Parent != null)
                    {
                        if (!(item.Parent.GetCurrentValue() is BaseDropDownButton))
                            break;

                        ModelItem itemParentMenu = item.Parent;
                        if (itemParentMenu.Parent != null
                            && itemParentMenu.Parent.GetCurrentValue() is FlexRibbonStrip)
                            return itemParentMenu.Parent;

                        item = itemParentMenu.Parent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs after every layout pass of the designer view while this provider is active, and
        /// strips decorator margins and bounds from that view.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView view = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(view);
            DesignerUtility.RemoveDecoratorBounds(view);
        }
    }
}
