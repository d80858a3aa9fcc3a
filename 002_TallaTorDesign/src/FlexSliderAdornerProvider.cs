/*
 * Shows a FlexToolBarSlider selected in the designer by opening the ribbon panels and submenus
 * that contain it. Activate finds the nearest supported root above the slider, adopts that root's
 * Designer and registers itself as its active adorner provider. It then dispatches to a per-root
 * Activate_ method. Each of those stores the slider through the Slider property, which moves a
 * SizeChanged subscription so resizing the slider refreshes the FlexMenuItem that owns its
 * submenu. The ribbon path also finds the FlexRibbonStrip above the slider and makes its panel the
 * designer's visible sub-panel. Deactivate detaches the layout handler and clears Slider, which
 * re-arms the Activate_ guards for the next selection.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor.Design
{
    class FlexSliderAdornerProvider : TallaTorSelectionAdornerProvider
    {
        private FlexToolBarSlider m_Slider;

        public FlexSliderAdornerProvider()
        {
        }

        /// <summary>
        /// The LayoutUpdated handler is attached before the root check, so it is in place even when
        /// no supported root is found; Deactivate detaches it in every case.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            m_AdornedControlModel = item;
            DesignerView designerView = GetDesignerView();
            designerView.LayoutUpdated += DesignView_LayoutUpdated;
            object root = GetRootParent(item);
            if (root == null)
            {
                return;
            }

            // Each branch adopts the root's Designer and registers this provider before the
            // matching Activate_ method runs, because those methods read Designer. All roots
            // except FlexToolBar also call DesignerUtil.BringToFront on the item first.
            if (root is FlexRibbonMenu)
            {
                DesignerUtil.BringToFront(item);
                Designer = (root as FlexRibbonMenu).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_Ribbon(item);
            }
            else if (root is FlexMenu)
            {
                DesignerUtil.BringToFront(item);
                Designer = (root as FlexMenu).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_Menu(item);
            }
            else if (root is FlexToolBar)
            {
                Designer = (root as FlexToolBar).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_ToolBar(item);
            }
            else if (root is ContextMenuDropDown)
            {
                DesignerUtil.BringToFront(item);
                Designer = (root as ContextMenuDropDown).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_ContextMenu(item);
            }

            m_Slider.Refresh();
        }

        /// <summary>
        /// Each Activate_ method returns early while Slider is already set, so one activation cycle
        /// handles the slider only once. Deactivate clears Slider to allow the next cycle.
        /// </summary>
        protected void Activate_ToolBar(ModelItem item)
        {
            if (Slider != null)
            {
                return;
            }

            Slider = item.GetCurrentValue() as FlexToolBarSlider;
            if (Slider == null)
            {
                return;
            }

            // The visible list is rebuilt first so that the submenu walk that follows checks
            // membership against the updated list.
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexToolBar();
        }

        protected void Activate_Menu(ModelItem item)
        {
            if (Slider != null)
            {
                return;
            }

            Slider = item.GetCurrentValue() as FlexToolBarSlider;
            if (Slider == null)
            {
                return;
            }

            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexMenu();
        }

        protected void Activate_ContextMenu(ModelItem item)
        {
            if (Slider != null)
            {
                return;
            }

            Slider = item.GetCurrentValue() as FlexToolBarSlider;
            if (Slider == null)
            {
                return;
            }

            UpdateVisibleSubMenuList();
            ShowParentSubMenuForContextMenu();
        }

        /// <summary>
        /// The order matters. The submenu list and the sub-panel are refreshed before
        /// ShowParentSubPanel compares against VisibleSubPanel, and the panel is attached before
        /// the enclosing submenus are reopened.
        /// </summary>
        protected void Activate_Ribbon(ModelItem item)
        {
            if (Slider != null)
            {
                return;
            }

            Slider = item.GetCurrentValue() as FlexToolBarSlider;
            if (Slider == null)
            {
                return;
            }

            UpdateVisibleSubMenuForRibbonMenu();
            UpdateVisibleSubPanel();
            ShowParentSubPanel();
            ShowParentSubMenuForRibbonMenu();
        }

        /// <summary>
        /// Makes the FlexRibbonPanel two model levels above the slider's strip the designer's
        /// visible sub-panel. That panel's model parent must be a FlexRibbonMenuTab, because the
        /// panel is added to that tab's Children if it is missing. Nothing happens when no strip is
        /// found, when the value is not a FlexRibbonPanel, or when it is already the visible
        /// sub-panel.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = GetPanelSubPanelModelItem();
            if (modelItem == null)
            {
                return;
            }

            FlexRibbonPanel subPanel = modelItem.GetCurrentValue() as FlexRibbonPanel;
            if (subPanel == null || (Designer != null && Designer.VisibleSubPanel == subPanel))
            {
                return;
            }

            ModelItem parent = modelItem.Parent;
            FlexRibbonMenuTab tabItem = parent.GetCurrentValue() as FlexRibbonMenuTab;
            if (!tabItem.Children.Contains(subPanel))
            {
                tabItem.Children.Add(subPanel);
            }

            // Designer.Refresh runs only after VisibleSubPanel changes, so selecting again inside
            // the same panel causes no redraw.
            if (Designer != null)
            {
                Designer.VisibleSubPanel = subPanel;
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Calls base.Deactivate first and then detaches the layout handler. Assigning null to
        /// Slider removes the SizeChanged subscription.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();

            DesignerView designerView = GetDesignerView();
            if (designerView != null)
            {
                designerView.LayoutUpdated -= DesignView_LayoutUpdated;
            }
            Slider = null;
        }

        /// <summary>
        /// Walks up from the item itself and returns the first value that is a FlexRibbonMenu,
        /// FlexMenu, FlexToolBar or ContextMenuDropDown. It returns null when the parent chain ends
        /// without one.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            ModelItem item = modelitem;
            while (item != null)
            {
                object currentModel = item.GetCurrentValue();
                if (currentModel is FlexRibbonMenu)
                {
                    return currentModel;
                }
                else if (currentModel is FlexMenu)
                {
                    return currentModel;
                }
                else if (currentModel is FlexToolBar)
                {
                    return currentModel;
                }
                else if (currentModel is ContextMenuDropDown)
                {
                    return currentModel;
                }

                item = item.Parent;
            }

            return null;
        }

        /// <summary>
        /// Reopens the FlexSubMenu chain above the slider by stepping two model levels at a time:
        /// submenu, its drop-down button, then the next submenu. Example: a slider in submenu B,
        /// under button Y, under submenu A, under button X gives [A, B], outermost first. The three
        /// ShowParentSubMenuFor methods that follow run the same steps.
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item == null)
            {
                return;
            }

            List<ModelItem> modelItemList = new List<ModelItem>();
            while (item != null)
            {
                // Inserting at index 0 orders the list from the outermost submenu inwards, so each
                // parent is attached before its child.
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;
                item = modelItem.GetCurrentValue() as FlexSubMenu;
            }

            int countIndex = modelItemList.Count;
            if (countIndex == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();
            for (int index = 0; index < countIndex; index += 1)
            {
                modelItem = modelItemList[index];
                item = modelItem.GetCurrentValue() as FlexSubMenu;
                bool isPrestentInList = false;

                if (Designer != null)
                {
                    if (Designer.VisibleSubMenus.IndexOf(item) != -1)
                    {
                        isPrestentInList = true;
                    }
                }

                // Submenus already in VisibleSubMenus are skipped entirely. Each remaining one is
                // put back under its BaseDropDownButton if absent, then queued, and it, its parent
                // button and its button children are refreshed.
                if (!isPrestentInList)
                {
                    BaseDropDownButton baseDropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (baseDropDownButton != null &&
                            !baseDropDownButton.Children.Contains(item))
                    {
                        baseDropDownButton.Children.Add(item);
                    }

                    subMenuList.Add(item);

                    FlexToolBarBaseButton flexButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (flexButton != null)
                    {
                        flexButton.Refresh();
                    }

                    if (item != null)
                    {
                        item.Refresh();
                        foreach (UIElement element in item.Children)
                        {
                            if (element is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                                button.Refresh();
                            }
                        }
                    }
                }
            }

            // Queued submenus are added only after the loop, so every membership test above sees
            // the list as it stood before this call; entries already present are not added twice.
            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu flexSubMenu in subMenuList)
                {
                    if (Designer != null)
                    {
                        if (Designer.VisibleSubMenus.IndexOf(flexSubMenu) == -1)
                        {
                            Designer.VisibleSubMenus.Add(flexSubMenu);
                        }
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// Reopens the enclosing submenus for a slider under a ContextMenuDropDown root, with the
        /// same chain walk and outermost-first ordering as ShowParentSubMenuForRibbonMenu.
        /// </summary>
        protected void ShowParentSubMenuForContextMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item == null)
            {
                return;
            }

            List<ModelItem> modelItemList = new List<ModelItem>();
            while (item != null)
            {
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;
                item = modelItem.GetCurrentValue() as FlexSubMenu;
            }

            int countIndex = modelItemList.Count;
            if (countIndex == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();
            for (int index = 0; index < countIndex; index += 1)
            {
                modelItem = modelItemList[index];
                item = modelItem.GetCurrentValue() as FlexSubMenu;
                bool isPrestentInList = false;

                if (Designer != null)
                {
                    if (Designer.VisibleSubMenus.IndexOf(item) != -1)
                    {
                        isPrestentInList = true;
                    }
                }

                if (!isPrestentInList)
                {
                    BaseDropDownButton baseDropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (baseDropDownButton != null &&
                            !baseDropDownButton.Children.Contains(item))
                    {
                        baseDropDownButton.Children.Add(item);
                    }

                    subMenuList.Add(item);

                    FlexToolBarBaseButton flexButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (flexButton != null)
                    {
                        flexButton.Refresh();
                    }

                    if (item != null)
                    {
                        item.Refresh();
                        foreach (UIElement element in item.Children)
                        {
                            if (element is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                                button.Refresh();
                            }
                        }
                    }
                }
            }

            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu flexSubMenu in subMenuList)
                {
                    if (Designer != null)
                    {
                        if (Designer.VisibleSubMenus.IndexOf(flexSubMenu) == -1)
                        {
                            Designer.VisibleSubMenus.Add(flexSubMenu);
                        }
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// Reopens the enclosing submenus for a slider under a FlexMenu root, with the same chain
        /// walk and outermost-first ordering as ShowParentSubMenuForRibbonMenu.
        /// </summary>
        protected void ShowParentSubMenuForFlexMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item == null)
            {
                return;
            }

            List<ModelItem> modelItemList = new List<ModelItem>();
            while (item != null)
            {
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;
                item = modelItem.GetCurrentValue() as FlexSubMenu;
            }

            int countIndex = modelItemList.Count;
            if (countIndex == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();
            for (int index = 0; index < countIndex; index += 1)
            {
                modelItem = modelItemList[index];
                item = modelItem.GetCurrentValue() as FlexSubMenu;
                bool isPrestentInList = false;

                if (Designer != null)
                {
                    if (Designer.VisibleSubMenus.IndexOf(item) != -1)
                    {
                        isPrestentInList = true;
                    }
                }

                if (!isPrestentInList)
                {
                    BaseDropDownButton baseDropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (baseDropDownButton != null &&
                            !baseDropDownButton.Children.Contains(item))
                    {
                        baseDropDownButton.Children.Add(item);
                    }

                    subMenuList.Add(item);

                    FlexToolBarBaseButton flexButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (flexButton != null)
                    {
                        flexButton.Refresh();
                    }

                    if (item != null)
                    {
                        item.Refresh();
                        foreach (UIElement element in item.Children)
                        {
                            if (element is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                                button.Refresh();
                            }
                        }
                    }
                }
            }

            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu flexSubMenu in subMenuList)
                {
                    if (Designer != null)
                    {
                        if (Designer.VisibleSubMenus.IndexOf(flexSubMenu) == -1)
                        {
                            Designer.VisibleSubMenus.Add(flexSubMenu);
                        }
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// Reopens the enclosing submenus for a slider under a FlexToolBar root, with the same
        /// chain walk and outermost-first ordering as ShowParentSubMenuForRibbonMenu.
        /// </summary>
        protected void ShowParentSubMenuForFlexToolBar()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item == null)
            {
                return;
            }

            List<ModelItem> modelItemList = new List<ModelItem>();
            while (item != null)
            {
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;
                item = modelItem.GetCurrentValue() as FlexSubMenu;
            }

            int countIndex = modelItemList.Count;
            if (countIndex == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();
            for (int index = 0; index < countIndex; index += 1)
            {
                modelItem = modelItemList[index];
                item = modelItem.GetCurrentValue() as FlexSubMenu;
                bool isPrestentInList = false;

                if (Designer != null)
                {
                    if (Designer.VisibleSubMenus.IndexOf(item) != -1)
                    {
                        isPrestentInList = true;
                    }
                }

                if (!isPrestentInList)
                {
                    BaseDropDownButton baseDropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (baseDropDownButton != null &&
                            !baseDropDownButton.Children.Contains(item))
                    {
                        baseDropDownButton.Children.Add(item);
                    }

                    subMenuList.Add(item);

                    FlexToolBarBaseButton flexButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (flexButton != null)
                    {
                        flexButton.Refresh();
                    }

                    if (item != null)
                    {
                        item.Refresh();
                        foreach (UIElement element in item.Children)
                        {
                            if (element is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
                                button.Refresh();
                            }
                        }
                    }
                }
            }

            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu flexSubMenu in subMenuList)
                {
                    if (Designer != null)
                    {
                        if (Designer.VisibleSubMenus.IndexOf(flexSubMenu) == -1)
                        {
                            Designer.VisibleSubMenus.Add(flexSubMenu);
                        }
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// The setter keeps exactly one SizeChanged subscription on the current slider. It unhooks
        /// the old slider before hooking the new one, and assigning the same instance again does
        /// nothing.
        /// </summary>
        protected FlexToolBarSlider Slider
        {
            get { return m_Slider; }
            set
            {
                if (m_Slider == value)
                {
                    return;
                }

                if (m_Slider != null)
                {
                    m_Slider.SizeChanged -= Slider_SizeChanged;
                }

                m_Slider = value;
                if (m_Slider != null)
                {
                    m_Slider.SizeChanged += Slider_SizeChanged;
                }
            }
        }

        /// <summary>
        /// Only a slider whose model parent is a FlexSubMenu reacts here: the submenu's Parent is
        /// refreshed when it is a FlexMenuItem, so the item follows the slider's new size. Sliders
        /// directly on a toolbar or strip trigger no refresh.
        /// </summary>
        protected void Slider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ModelItem modelItem = m_AdornedControlModel.Parent;
            FlexSubMenu item = modelItem.GetCurrentValue() as FlexSubMenu;
            if (item != null)
            {
                FlexMenuItem menuItem = item.Parent as FlexMenuItem;
                if (menuItem != null)
                {
                    menuItem.Refresh();
                }
            }
        }

        /// <summary>
        /// Sends the RibbonPanel of the strip found above the slider to the designer, or null when
        /// no strip is found. It runs before ShowParentSubPanel, which compares against the
        /// resulting VisibleSubPanel.
        /// </summary>
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel subPanel = null;

            ModelItem stripModelItem = GetStripModelItem();
            if (stripModelItem != null)
            {
                FlexRibbonStrip stripObject = stripModelItem.GetCurrentValue() as FlexRibbonStrip;
                subPanel = stripObject.RibbonPanel;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(subPanel);
            }
        }

        /// <summary>
        /// Passes the slider's parent to the designer and to RefreshParentMenuPos when that parent
        /// is a FlexDropDownMenu, and null otherwise.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu dropDownMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null &&
                    m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                dropDownMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(dropDownMenu);
            }

            DesignerUtil.RefreshParentMenuPos(dropDownMenu);
        }

        /// <summary>
        /// Used only on the ribbon path; its steps match UpdateVisibleSubMenuList.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            FlexDropDownMenu dropDownMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null &&
                    m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                dropDownMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(dropDownMenu);
            }

            DesignerUtil.RefreshParentMenuPos(dropDownMenu);
        }
        
        /// <summary>
        /// Returns the strip's grandparent model item, which ShowParentSubPanel expects to be a
        /// FlexRibbonPanel, or null when no strip is found.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem stripModelItem = GetStripModelItem();
            if (stripModelItem != null)
            {
                return stripModelItem.Parent.Parent;
            }

            return null;
        }

        /// <summary>
        /// Returns the slider's parent when it is a FlexRibbonStrip. Otherwise it climbs submenu,
        /// drop-down button, submenu pairs and returns the first strip that holds one of those
        /// buttons. Example: slider in S2, S2 under button B2, B2 under S1, S1 under button B1, B1
        /// in strip T. The loop checks B2 (its parent S1 is not a strip), moves to S1, checks B1
        /// and returns T. It stops with null once a parent is not a BaseDropDownButton.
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
                    ModelItem parent = m_AdornedControlModel.Parent;
                    while (parent.Parent != null)
                    {
                        if (!(parent.Parent.GetCurrentValue() is BaseDropDownButton))
                        {
                            break;
                        }

                        ModelItem dropdownItem = parent.Parent;
                        if (dropdownItem.Parent != null && dropdownItem.Parent.GetCurrentValue() is FlexRibbonStrip)
                        {
                            return dropdownItem.Parent;
                        }

                        parent = dropdownItem.Parent;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on every layout pass of the designer view while the adorner is active.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);
        }
    }
}
