/*
 * Opens the menus and ribbon panel that contain a selected toolbar button so the button is visible
 * at design time. Activate subscribes to the view's LayoutUpdated, walks up the model to the
 * nearest FlexRibbonMenu, FlexMenu or FlexToolBar, takes that root's Designer and runs the ribbon
 * or toolbar path once per provider, guarded by m_Button. Both paths let the Designer update its
 * visible submenus for the button's parent drop-down menu, then walk outward collecting enclosing
 * FlexSubMenus and add missing ones to VisibleSubMenus. The ribbon path also shows the ribbon
 * panel holding the button's strip. Deactivate removes the LayoutUpdated handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor.Design
{
    class FlexToolBarButtonAdornerProvider : TallaTorSelectionAdornerProvider
    {
        //===============================================================
        FlexToolBarButton m_Button = null;
        //===============================================================
        public FlexToolBarButtonAdornerProvider()
            : base()
        {
        }
        //===============================================================
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            // Stored before any lookup because the parent walks below all read it.
            m_AdornedControlModel = item;

            var designerView = GetDesignerView();
            // Paired with the removal in Deactivate.
            designerView.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);

            // A FlexMenu root matches neither branch below, so no Designer is taken from it.
            object root = GetRootParent(item);
            if (root == null)
                return;

            if (root is FlexRibbonMenu)
            {   
                // Only the ribbon path brings the item to front before its menus are shown.
                DesignerUtil.BringToFront(item);
                this.Designer = ((FlexRibbonMenu)root).Designer;
                this.Activate_Ribbon(item);
            }
            else if (root is FlexToolBar)
            {
                this.Designer = ((FlexToolBar)root).Designer;
                this.Activate_ToolBar(item);
            }

            if (m_Button != null)
                m_Button.Refresh();
        }
        //===============================================================
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();

            // Decorator margins and bounds are removed again on each layout pass.
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }
        //===============================================================
        protected void Activate_Ribbon(ModelItem item)
        {
            if (m_Button != null)
                return;

            m_Button = item.GetCurrentValue() as FlexToolBarButton;
            if (m_Button == null)
                return;

            // Visible lists are updated for the button's own parent menu and strip before the
            // enclosing submenus and panel are shown and added.
            this.UpdateVisibleSubMenuForRibbonMenu();
            this.UpdateVisibleSubPanel();
            this.ShowParentSubPanel();
            this.ShowParentSubMenuForRibbonMenu();
        }
        //===============================================================
        protected void Activate_ToolBar(ModelItem item)
        {
            if (m_Button != null)
                return;

            m_Button = item.GetCurrentValue() as FlexToolBarButton;
            if (m_Button == null)
                return;

            this.UpdateVisibleSubMenuList();
            this.ShowParentSubMenuForToolBar();
        }
        //===============================================================
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            FlexDropDownMenu designTimeMenu = null;
            // Only a FlexDropDownMenu parent is passed on; any other parent passes null to the
            // Designer and to RefreshParentMenuPos.
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {// in most of cases parent must be sub menu
                designTimeMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (this.Designer != null)
            {
                this.Designer.UpdateVisibleSubMenuList(designTimeMenu);
            }

            DesignerUtil.RefreshParentMenuPos(designTimeMenu);
        }
        //===============================================================
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu designTimeSubMenu = null;
            // Same lookup as the ribbon version: a FlexDropDownMenu parent or null.
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {// in most of cases parent must be sub menu
                designTimeSubMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (this.Designer != null)
            {
                this.Designer.UpdateVisibleSubMenuList(designTimeSubMenu);
            }

            DesignerUtil.RefreshParentMenuPos(designTimeSubMenu);
        }
        //===============================================================
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel designTimeSubPanelModel = null;

            // The panel to show is the RibbonPanel of the strip holding the button, or null when
            // no strip is found.
            ModelItem stripModelItem = this.GetStripModelItem();
            if (stripModelItem != null)
            {
                FlexRibbonStrip designTimeStripModel = stripModelItem.GetCurrentValue() as FlexRibbonStrip ;
                designTimeSubPanelModel = designTimeStripModel.RibbonPanel;
            }

            if (this.Designer != null)
            {
                this.Designer.UpdateVisibleSubPanel(designTimeSubPanelModel);
            }
        }
        //===============================================================
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem stripModelItem = this.GetStripModelItem();
            if (stripModelItem != null)
            {
                // The strip's grandparent; ShowParentSubPanel continues only when it is a
                // FlexRibbonPanel.
                return stripModelItem.Parent.Parent;
            }
            return null;
        }
        //===============================================================
        protected ModelItem GetStripModelItem()
        {
            if (m_AdornedControlModel == null)
                return null;

            if (m_AdornedControlModel.Parent != null)
            {
                // A direct strip parent is returned at once. Otherwise the walk climbs two levels
                // per step, each needing a BaseDropDownButton above the current item. Example:
                // Button → SubMenu B → DropDown D2 → SubMenu A → DropDown D1 → Strip; the first
                // step finds A above D2 and moves to A, the second finds the strip above D1 and
                // returns it.
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
                {
                    return m_AdornedControlModel.Parent;
                }
                else
                {
                    ModelItem p = m_AdornedControlModel.Parent;
                    while (p.Parent != null)
                    {
                        // The first parent that is not a drop-down button ends the walk with null.
                        if (!(p.Parent.GetCurrentValue() is BaseDropDownButton))
                            break;

                        ModelItem pp = p.Parent;
                        if (pp.Parent != null && pp.Parent.GetCurrentValue() is FlexRibbonStrip)
                        {
                            return pp.Parent;
                        }

                        p = pp.Parent;
                    }
                }
            }
            return null;
        }
        //===============================================================
        protected void ShowParentSubMenuForRibbonMenu() 
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
                return;

            ModelItem p = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = p.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            // Each step moves from a submenu past its host button to the next level, inserting at
            // the front so the list runs outermost first. Example: a button in C, inside B, inside
            // A gives [A, B, C].
            List<ModelItem> subMenuList = new List<ModelItem>();
            while (subMenu != null)
            {
                subMenuList.Insert(0, p);
                p = p.Parent.Parent;
                subMenu = p.GetCurrentValue() as FlexSubMenu;
            }

            //--------------------------------------
            int count = subMenuList.Count;
            if (count == 0)
                return;

            //--------------------------------------
            List<FlexSubMenu> newSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++)
            {
                p = subMenuList[i];
                subMenu = p.GetCurrentValue() as FlexSubMenu;

                // Levels already in VisibleSubMenus are skipped; with no Designer every level is
                // treated as new.
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
                {
                    BaseDropDownButton subMenuHost = p.Parent.GetCurrentValue() as BaseDropDownButton;
                    // The submenu is attached to its host's Children only when missing, so repeat
                    // activations do not add it twice.
                    if (subMenuHost != null && !subMenuHost.Children.Contains(subMenu))
                    {
                        subMenuHost.Children.Add(subMenu);
                    }

                    newSubMenu.Add(subMenu);

                    FlexToolBarBaseButton subMenuButton = p.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (subMenuButton != null)
                    {
                        // The host button, the submenu and each FlexToolBarBaseButton child are
                        // refreshed so the opened level shows current content.
                        subMenuButton.Refresh();
                    }

                    if (subMenu != null)
                    {
                        subMenu.Refresh();

                        foreach (UIElement child in subMenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton subButton = child as FlexToolBarBaseButton;
                                subButton.Refresh();
                            }
                        }
                    }
                }
            }

            if (newSubMenu.Count > 0)
            {
                foreach (FlexSubMenu menu in newSubMenu)
                {
                    // Added after the loop, outermost first, with a second check so no submenu
                    // enters the list twice.
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)
                    {
                        this.Designer.VisibleSubMenus.Add(menu);
                    }
                }
            }

            subMenuList.Clear();
            newSubMenu.Clear();
        }
        //===============================================================
        protected void ShowParentSubMenuForToolBar()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
                return;

            ModelItem p = m_AdornedControlModel.Parent;
            FlexSubMenu subMenu = p.GetCurrentValue() as FlexSubMenu;
            if (subMenu == null)
                return;

            List<ModelItem> subMenuList = new List<ModelItem>();
            // Same outward walk as ShowParentSubMenuForRibbonMenu, building the chain outermost
            // first.
            while (subMenu != null)
            {
                subMenuList.Insert(0, p);
                p = p.Parent.Parent;
                subMenu = p.GetCurrentValue() as FlexSubMenu;
            }

            //--------------------------------------
            int count = subMenuList.Count;
            if (count == 0)
                return;

            //--------------------------------------
            List<FlexSubMenu> newSubMenu = new List<FlexSubMenu>();
            for (int i = 0; i < count; i++)
            {
                p = subMenuList[i];
                subMenu = p.GetCurrentValue() as FlexSubMenu;

                // Only levels not yet visible are attached to their host, refreshed and collected.
                if (this.Designer == null || this.Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
                {
                    BaseDropDownButton subMenuHost = p.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (subMenuHost != null && !subMenuHost.Children.Contains(subMenu))
                    {
                        subMenuHost.Children.Add(subMenu);
                    }

                    newSubMenu.Add(subMenu);

                    FlexToolBarBaseButton subMenuButton = p.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (subMenuButton != null)
                    {
                        subMenuButton.Refresh();
                    }

                    if (subMenu != null)
                    {
                        subMenu.Refresh();

                        foreach (UIElement child in subMenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton subButton = child as FlexToolBarBaseButton;
                                subButton.Refresh();
                            }
                        }
                    }
                }
            }

            if (newSubMenu.Count > 0)
            {
                foreach (FlexSubMenu menu in newSubMenu)
                {
                    // Collected submenus are added in outer-to-inner order, each at most once.
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(menu) == -1)
                    {
                        this.Designer.VisibleSubMenus.Add(menu);
                    }
                }
            }

            subMenuList.Clear();
            newSubMenu.Clear();
        }
        //===============================================================
        /// <summary>
        /// This function to make sure at design time one tab only show at most one sub panel
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
                return;

            // Nothing to show when the button's strip has no FlexRibbonPanel above it.
            ModelItem panelSubPanelModelItem = this.GetPanelSubPanelModelItem();
            if (panelSubPanelModelItem == null)
                return;

            FlexRibbonPanel panelSubPanelModel = panelSubPanelModelItem.GetCurrentValue() as FlexRibbonPanel;

            // Returns early when that panel is already the visible one, so the tab is not changed
            // again.
            if (panelSubPanelModel == null || (this.Designer != null && this.Designer.VisibleSubPanel == panelSubPanelModel))
                return;

            ModelItem m = panelSubPanelModelItem.Parent;
            FlexRibbonMenuTab TabModel = m.GetCurrentValue() as FlexRibbonMenuTab;

            // The panel is put into its tab's Children if missing, then made the Designer's single
            // visible sub panel and refreshed.
            if (!TabModel.Children.Contains(panelSubPanelModel))
            {
                TabModel.Children.Add(panelSubPanelModel);
            }

            if (this.Designer != null)
            {
                this.Designer.VisibleSubPanel = panelSubPanelModel;
                this.Designer.Refresh();
            }
        }
        //===============================================================
        protected override void Deactivate()
        {
            // The base provider is deactivated first; the LayoutUpdated handler is then removed
            // while the view can still be found.
            base.Deactivate();

            DesignerView designerView = GetDesignerView();
            if (designerView != null)
            {
                designerView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
            }
        }
        //===============================================================
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem p = modelitem;
            while (p != null)
            {
                // The walk starts at the item itself, so a selected root returns itself; null when
                // no such root is above it.
                object root = p.GetCurrentValue();
                if (root is FlexRibbonMenu)
                    return root;
                if (root is FlexMenu)
                    return root;
                if (root is FlexToolBar)
                    return root;

                p = p.Parent;
            }

            return null;
        }
        //===============================================================
    }
}
