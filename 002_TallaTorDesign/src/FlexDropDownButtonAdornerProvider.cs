/*
 * Supplies the design-time adorner for a FlexToolBarDropDownButton that sits inside a
 * FlexRibbonMenu or a FlexToolBar. Activate finds the nearest ribbon menu or toolbar ancestor and
 * takes its Designer. It records the button and its first content item as the drop-down submenu,
 * then makes the enclosing sub-panel and the chain of parent submenus visible. When the button has
 * no submenu yet, a combo box adorner is shown; choosing an entry creates a submenu under the
 * button, creates the chosen item inside it, writes the measured size into the model and removes
 * the combo box. Zoom and model property changes reposition and rescale the combo box, and
 * Deactivate or the button's Unloaded event releases the shared state through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;

namespace TallaTor.Design
{
    /// <summary>
    /// FlexDropDownButtonAdornerProvider 視覺設計圖面裝飾外觀
    /// </summary>
    class FlexDropDownButtonAdornerProvider : TallaTorSelectionAdornerProvider
    {
        #region Variable
        /// <summary>
        /// Submenu that belongs to the adorned button. It is taken from the button's first content
        /// item on activation, or set when the combo box creates one. Activate shows the add-item
        /// combo box only while this is null.
        /// </summary>
        private FlexSubMenu m_DropDownMenu;
        /// <summary>
        /// The adorned button. Always assign it through the DropDownButton property so the Unloaded
        /// subscription moves with it.
        /// </summary>
        private FlexToolBarDropDownButton m_DropDownButton;
        /// <summary>
        /// Panel that hosts the add-item combo box. A non-null value tells CreateAdornerPanel that
        /// the panel already exists; DestroyAdornerPanel sets it back to null.
        /// </summary>
        private AdornerPanel m_AdornerPanel;
        /// <summary>
        /// Add-item combo box. It exists only between CreateAdornerPanel and DestroyAdornerPanel,
        /// so every method that touches it checks for null first.
        /// </summary>
        private ComboBox m_AddMenuItemComboBox;
        #endregion

        #region constructor/destructor
        /// <summary>
        /// FlexDropDownButtonAdornerProvider 視覺設計圖面裝飾外觀
        /// </summary>
        public FlexDropDownButtonAdornerProvider()
        {
         
        }
        #endregion

        #region Property
        /// <summary>
        /// DropDownButton
        /// </summary>
        private FlexToolBarDropDownButton DropDownButton
        {
            get
            {
                return m_DropDownButton;
            }
            // Moves the Unloaded subscription from the old button to the new one, so only the
            // current button can trigger CleanUp. Assigning null, as CleanUp does, only
            // unsubscribes.
            set
            {
                // Returning on the same value prevents a second Unloaded subscription on the same
                // button.
                if (m_DropDownButton == value)
                {
                    return;
                }

                if (m_DropDownButton != null)
                {
                    m_DropDownButton.Unloaded -= DropDownButton_Unloaded;
                }

                m_DropDownButton = value;

                if (m_DropDownButton != null)
                {
                    m_DropDownButton.Unloaded += DropDownButton_Unloaded;
                }
            }
        }
        /// <summary>
        /// DropDownMenu
        /// </summary>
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
        /// <summary>
        /// AdornedControlModel
        /// </summary>
        internal ModelItem AdornedControlModel
        {
            get
            {
                return m_AdornedControlModel;
            }
            // The setter only stores the value; Activate attaches the PropertyChanged handler and
            // Deactivate detaches it.
            set
            {
                if (m_AdornedControlModel == value)
                {
                    return;
                }

                m_AdornedControlModel = value;
            }
        }
        #endregion

        #region Method
        /// <summary>
        ///  SetAddMenuItemComboBoxSize
        /// </summary>
        protected void SetAddMenuItemComboBoxSize()
        {
            // Zoom and property-change events can arrive before CreateAdornerPanel or after
            // DestroyAdornerPanel, when there is no combo box.
            if (m_AddMenuItemComboBox == null)
            {
                return;
            }

            DesignerView designView = this.GetDesignerView();

            // The scale follows the zoom level, so at ZoomLevel 2.0 the combo box renders twice as
            // large as its unscaled Width and Height. This keeps it in proportion with the zoomed
            // content.
            this.m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(designView.ZoomLevel, designView.ZoomLevel);
            this.m_AddMenuItemComboBox.Width = SystemManager.FlexParameters.ComboBoxSize.Width;
            this.m_AddMenuItemComboBox.Height = SystemManager.FlexParameters.ComboBoxSize.Height;
        }

        /// <summary>
        /// SetAddMenuItemComboBoxPosition
        /// </summary>
        /// <param name="bReverse">bReverse</param>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            // The placement depends on the kind of parent, so nothing is done while the model has
            // no parent.
            if (m_AddMenuItemComboBox == null || this.AdornedControlModel.Parent == null)
            {
                return;
            }

            //MenuItemMode
            DesignerView designView = this.GetDesignerView();
            // A button inside a FlexDropDownMenu is a submenu row, so the combo box goes beside
            // it; anywhere else it goes below.
            bool bSubMenuItem = (this.AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu);

            // Each Position call adds a placement to m_Placement rather than replacing the
            // existing ones. The -1.0 factors mirror the +1.0 factors used in the normal case.
            // UpdateAddMenuItemComboBox applies the mirrored set before the normal set.
            if (bReverse)
            {
                if (bSubMenuItem)
                {
                    this.m_Placement.PositionRelativeToContentWidth(-1.0, 0.0);
                    this.m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
                }
                else
                {
                    this.m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                    this.m_Placement.PositionRelativeToContentHeight(-1.0, 0);
                }
            }
            else
            {
                // Example: for a submenu row, the x offset is 1.0 times the content width, which
                // puts the combo box's left edge on the button's right edge, and the y offset is
                // 0. For other buttons, the y offset is 1.0 times the content height, which puts
                // the combo box directly under the button.
                if (bSubMenuItem)
                {
                    this.m_Placement.PositionRelativeToContentWidth(1.0, 0.0);
                    this.m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
                }
                else
                {
                    this.m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
                    this.m_Placement.PositionRelativeToContentHeight(1.0, 0);
                }
            }
        }

        /// <summary>
        /// ShowParentSubPanel
        /// </summary>
        protected void ShowParentSubPanel()
        {
            // Makes the ribbon panel that holds this button's strip the designer's visible
            // sub-panel, re-attaching it to its tab first if needed.
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            // This is two model levels above the strip; it is null when the button is not inside a
            // strip.
            ModelItem modelItemparentSubPanel = GetPanelSubPanelModelItem();

            if (modelItemparentSubPanel == null)
            {
                return;
            }

            FlexRibbonPanel parentPanel = modelItemparentSubPanel.GetCurrentValue() as FlexRibbonPanel;

            // If the panel is already the visible sub-panel, there is nothing to change.
            if (parentPanel == null || (Designer != null && Designer.VisibleSubPanel == parentPanel))
            {
                return;
            }

            ModelItem modelspanelParent = modelItemparentSubPanel.Parent;
            FlexRibbonMenuTab parentPanelTab = modelspanelParent.GetCurrentValue() as FlexRibbonMenuTab;

            // The panel must be a visual child of its tab before it can be shown, so it is added
            // back when missing.
            if (parentPanelTab.Children.Contains(parentPanel) == false)
            {
                parentPanelTab.Children.Add(parentPanel);
            }

            if (Designer != null)
            {
                Designer.VisibleSubPanel = parentPanel;

                // Refresh runs after VisibleSubPanel is set, so the redraw uses the new panel.
                Designer.Refresh();
            }
        }
        /// <summary>
        /// ShowParentSubMenuForRibbonMenu
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            // Shows every submenu from the outermost one down to this button's own submenu, or
            // down to the submenu that contains the button.
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            // A null result means DropDownMenu is no longer found under the adorned model item.
            // The button's SubMenu link and the cached submenu are then dropped.
            ModelItem modelItem = GetModelItem(DropDownMenu);

            if (modelItem == null)
            {
                DropDownButton.SubMenu = null;
                DropDownMenu = null;
            }

            FlexSubMenu subMenu = DropDownMenu;

            // Without a submenu of its own, the walk starts from the submenu that contains this
            // button; if the parent is not a submenu, nothing is shown.
            if (subMenu == null)
            {
                modelItem = this.AdornedControlModel.Parent;
                subMenu = modelItem.GetCurrentValue() as FlexSubMenu;

                if (subMenu == null)
                {
                    return;
                }
            }

            List<ModelItem> modelItemList = new List<ModelItem>();

            // Walks up two levels at a time (submenu to button to enclosing submenu) and inserts
            // each item at index 0, so the list ends up outermost first. Example: with ToolBar > A
            // > S1 > B > S2 and S2 as B's submenu, the list becomes [S1, S2] and the walk stops at
            // the toolbar.
            while (subMenu != null)
            {
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;

                if (modelItem.GetCurrentValue() is FlexSubMenu)
                {
                    subMenu = modelItem.GetCurrentValue() as FlexSubMenu;
                }
                else
                {
                    subMenu = null;
                }
            }

            int iSize = modelItemList.Count;

            if (iSize == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();

            for(int i=0; i<iSize; i++)
            {
                modelItem = modelItemList[i];
                subMenu = modelItem.GetCurrentValue() as FlexSubMenu;

                // Submenus that are already visible are skipped completely: they are not
                // re-attached, refreshed or added again.
                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                {
                    continue;
                }

                BaseDropDownButton dropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                // The submenu must be a visual child of its owning button to be displayed, so it
                // is re-added when missing.
                if (dropDownButton != null && dropDownButton.Children.Contains(subMenu) == false)
                {
                    dropDownButton.Children.Add(subMenu);
                }

                subMenuList.Add(subMenu);

                //Parent Button Item
                FlexToolBarBaseButton curToolBarBaseButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;

                if (curToolBarBaseButton != null)
                {
                    curToolBarBaseButton.Refresh();
                }

                //Sub Menu Item
                if (subMenu != null)
                {
                    subMenu.Refresh();

                    foreach (UIElement item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton childToolBarBaseButton = item as FlexToolBarBaseButton;

                            childToolBarBaseButton.Refresh();
                        }
                    }
                }
            }

            // Submenus are registered as visible only after all of them have been refreshed, and
            // in outermost-first order.
            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu item in subMenuList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// ShowParentSubMenuForToolBar
        /// </summary>
        protected void ShowParentSubMenuForToolBar()
        {
            // Follows the same steps as ShowParentSubMenuForRibbonMenu: it drops a stale submenu,
            // collects the submenu chain outermost first, re-attaches and refreshes each one, then
            // registers them as visible. Activate_ToolBar calls it.
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }

            ModelItem modelItem = GetModelItem(DropDownMenu);

            if (modelItem == null)
            {
                DropDownButton.SubMenu = null;
                DropDownMenu = null;
            }

            FlexSubMenu subMenu = DropDownMenu;

            if (subMenu == null)
            {
                modelItem = this.AdornedControlModel.Parent;
                subMenu = modelItem.GetCurrentValue() as FlexSubMenu;

                if (subMenu == null)
                {
                    return;
                }
            }

            List<ModelItem> modelItemList = new List<ModelItem>();

            while (subMenu != null)
            {
                modelItemList.Insert(0, modelItem);
                modelItem = modelItem.Parent.Parent;

                if (modelItem.GetCurrentValue() is FlexSubMenu)
                {
                    subMenu = modelItem.GetCurrentValue() as FlexSubMenu;
                }
                else
                {
                    subMenu = null;
                }
            }

            int iSize = modelItemList.Count;

            if (iSize == 0)
            {
                return;
            }

            List<FlexSubMenu> subMenuList = new List<FlexSubMenu>();

            for (int i = 0; i < iSize; i++)
            {
                modelItem = modelItemList[i];
                subMenu = modelItem.GetCurrentValue() as FlexSubMenu;

                if (Designer != null && Designer.VisibleSubMenus.IndexOf(subMenu) != -1)
                {
                    continue;
                }

                BaseDropDownButton dropDownButton = modelItem.Parent.GetCurrentValue() as BaseDropDownButton;
                if (dropDownButton != null && dropDownButton.Children.Contains(subMenu) == false)
                {
                    dropDownButton.Children.Add(subMenu);
                }

                subMenuList.Add(subMenu);

                //Parent Button Item
                FlexToolBarBaseButton curToolBarBaseButton = modelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;

                if (curToolBarBaseButton != null)
                {
                    curToolBarBaseButton.Refresh();
                }

                //Sub Menu Item
                if (subMenu != null)
                {
                    subMenu.Refresh();

                    foreach (UIElement item in subMenu.Children)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton childToolBarBaseButton = item as FlexToolBarBaseButton;

                            childToolBarBaseButton.Refresh();
                        }
                    }
                }
            }

            if (subMenuList.Count > 0)
            {
                foreach (FlexSubMenu item in subMenuList)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(item) == -1)
                    {
                        Designer.VisibleSubMenus.Add(item);
                    }
                }
            }

            modelItemList.Clear();
            subMenuList.Clear();
        }

        /// <summary>
        /// UpdateVisibleSubMenuList
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            // parentMenu stays null unless the button sits directly inside a FlexDropDownMenu; it
            // is passed on in either case.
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
        /// UpdateVisibleSubPanel
        /// </summary>
        protected void UpdateVisibleSubPanel()
        {
            // Only a button placed directly in a FlexRibbonStrip supplies that strip's
            // RibbonPanel; otherwise null is passed to the designer.
            FlexRibbonPanel visibleSubPanel = null;
            if (m_AdornedControlModel != null &&
                m_AdornedControlModel.Parent != null &&
                m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
            {
                FlexRibbonStrip ribbonStrip = m_AdornedControlModel.Parent.GetCurrentValue() as FlexRibbonStrip;
                visibleSubPanel = ribbonStrip.RibbonPanel;
            }

            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(visibleSubPanel);
            }
        }
        /// <summary>
        /// UpdateVisibleSubMenuForRibbonMenu
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            // Unlike UpdateVisibleSubMenuList, this uses the button's own submenu rather than the
            // menu that contains the button.
            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
            }

            DesignerUtil.RefreshParentMenuPos(m_DropDownMenu);
        }

        /// <summary>
        /// UpdateSubMenuWidthAndHeight
        /// </summary>
        /// <param name="modelItem">modelItem</param>
        protected void UpdateSubMenuWidthAndHeight(ModelItem modelItem)
        {
            // Measures the submenu and then writes the result both to the live control and to the
            // model, so the size is kept beyond the current view.
            if (modelItem == null)
            {
                return;
            }

            FlexSubMenu dropDownMenu = modelItem.GetCurrentValue() as FlexSubMenu;

            if (dropDownMenu == null)
            {
                return;
            }

            Size saveSize = dropDownMenu.MeasureSize();

            // Size.IsEmpty is true only for Size.Empty; in that case neither the control nor the
            // model is changed.
            if (saveSize.IsEmpty == false)
            {
                dropDownMenu.InvalidateMeasure();
                dropDownMenu.Width = saveSize.Width;
                dropDownMenu.Height = saveSize.Height;

                SetSubMenuWidthAndHeight(modelItem, dropDownMenu.Width, dropDownMenu.Height);
            }
        }

        /// <summary>
        /// SetSubMenuWidthAndHeight
        /// </summary>
        /// <param name="modelItem">modelItem</param>
        /// <param name="dWidth">dWidth</param>
        /// <param name="dHeight">dHeight</param>
        public void SetSubMenuWidthAndHeight(ModelItem modelItem, double dWidth, double dHeight)
        {
            if(modelItem == null)
            {
                return;
            }

            // Width and Height are written inside one ModelEditingScope, so the two changes are
            // committed together.
            using (ModelEditingScope modelScope = DesignerUtility.BeginEdit(modelItem))
            {
                ModelProperty widthProperty = modelItem.Properties["Width"];
                ModelProperty heightProperty = modelItem.Properties["Height"];

                widthProperty.SetValue(dWidth);
                heightProperty.SetValue(dHeight);

                DesignerUtility.CompleteAndDispose(modelScope);
            }
        }

        #region TallaTorSelectionAdornerProvider Method
        /// <summary>
        /// 使設計圖面裝飾外觀有效 (被選取的回應)
        /// </summary>
        /// <param name="item">使用設計工具的 ModelItem</param>
        protected override void Activate(ModelItem item)
        {
            // The base activation runs first, so base state is in place before this provider's own
            // setup.
            base.Activate(item);

            // Only the first activation records the model and subscribes to PropertyChanged, so a
            // later Activate does not add a second handler.
            if (AdornedControlModel == null)
            {
                AdornedControlModel = item;
                AdornedControlModel.PropertyChanged += AdornedControlModel_PropertyChanged;
            }

            DesignerView designView = this.GetDesignerView();
            designView.LayoutUpdated += DesignView_LayoutUpdated;
            designView.ZoomLevelChanged += DesignView_ZoomLevelChanged;

            //前方不能存在元件
            System.Object parentObject = GetRootParent(item);

            // Outside both containers, activation stops after the view events are hooked; no combo
            // box is created and Refresh is not reached.
            if (parentObject == null)
            {
                return;
            }

            if (parentObject is FlexRibbonMenu)
            {
                DesignerUtil.BringToFront(item);

                FlexRibbonMenu parentMenu = parentObject as FlexRibbonMenu;
                Designer = parentMenu.Designer;

                if (Designer != null)
                {
                    // Registering this provider as the designer's active adorner provider happens
                    // before Activate_Ribbon shows submenus through the same designer.
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_Ribbon(item);
            }
            else if (parentObject is FlexToolBar)
            {
                FlexToolBar parentToolBar = parentObject as FlexToolBar;

                Designer = parentToolBar.Designer;

                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = this;
                }

                Activate_ToolBar(item);
            }

            // The add-item combo box appears only when the button has no submenu yet.
            if (this.DropDownMenu == null)
            {
                CreateAdornerPanel();
            }

            // Refresh dereferences DropDownButton, which the Activate_Ribbon or Activate_ToolBar
            // path has set.
            this.Refresh(); 
        }


        /// <summary>
        /// UpdateAddMenuItemComboBox
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            // The mirrored placement is applied first, then the size, then the normal placement,
            // so resizing happens between the two position passes.
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }
        /// <summary>
        /// AdornedControlModel_PropertyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void AdornedControlModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the adorned model item may move or resize the button, so the
            // combo box is laid out again.
            UpdateAddMenuItemComboBox();
        }
        /// <summary>
        /// Activate_ToolBar
        /// </summary>
        /// <param name="item">modelitem</param>
        protected void Activate_ToolBar(ModelItem item) 
        {
            // A button that is already recorded means this activation already ran, so the rest is
            // skipped.
            if (this.DropDownButton != null)
            {
                return;
            }

            DropDownButton = item.GetCurrentValue() as FlexToolBarDropDownButton;

            if (DropDownButton == null)
            {
                return;
            }

            // The first item in the button's content is taken as its submenu; empty or missing
            // content leaves the button without one.
            DropDownMenu = (item.Content == null || item.Content.Collection.Count == 0) ? null : (FlexSubMenu)item.Content.Collection[0].GetCurrentValue();

            // The containing menu's visible list is updated before the parent chain is shown.
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForToolBar();
        }
        /// <summary>
        /// Activate_Ribbon
        /// </summary>
        /// <param name="item">modelitem</param>
        protected void Activate_Ribbon(ModelItem item) 
        {
            if (this.DropDownButton != null)
            {
                return;
            }

            DropDownButton = item.GetCurrentValue() as FlexToolBarDropDownButton;

            if (DropDownButton == null)
            {
                return;
            }

            //只有一層
            DropDownMenu = (item.Content.Collection.Count == 0) ? null : (FlexSubMenu)item.Content.Collection[0].GetCurrentValue();

            // The visible submenus and the sub-panel are updated before the parent panel and
            // parent submenus are forced visible.
            UpdateVisibleSubMenuForRibbonMenu();

            //Refresh
            UpdateVisibleSubPanel();
            ShowParentSubPanel();

            ShowParentSubMenuForRibbonMenu();

            //Get Parent
            ModelItem parent = m_AdornedControlModel.Parent;

            // The enclosing strip is brought to the front, and so is its category when it is the
            // strip's parent, so the button is not hidden behind sibling content.
            if (parent != null && parent.GetCurrentValue() is FlexRibbonStrip)
            {
                DesignerUtil.BringToFront(parent);

                ModelItem parentModal = parent.Parent;

                if (parentModal != null && parentModal.GetCurrentValue() is FlexRibbonCategory)
                {
                    DesignerUtil.BringToFront(parentModal);
                }
            }
        }
        /// <summary>
        /// GetRootParent
        /// </summary>
        /// <param name="modelitem">modelitem</param>
        /// <returns>objects</returns>
         protected object GetRootParent(ModelItem modelitem) 
         {
            // The walk starts with the item itself and returns the first ribbon menu or toolbar
            // found; it returns null when the root is reached without a match.
            for (ModelItem item = modelitem; item != null; item = item.Parent)
            {
                object curObject = item.GetCurrentValue();

                if (curObject is FlexRibbonMenu)
                {
                    return curObject;
                }

                if (curObject is FlexToolBar)
                {
                    return curObject;
                }
            }
            return null;
        }
        /// <summary>
        /// 強制更新
        /// </summary>
        internal void Refresh()
         {
             // Refreshes the button, its submenu, and that submenu's direct child buttons; deeper
             // levels are not refreshed here.
             DropDownButton.Refresh();

             if (DropDownMenu != null)
             {
                 DropDownMenu.Refresh();

                 foreach (UIElement item in DropDownMenu.Children)
                 {
                     if (item is FlexToolBarBaseButton)
                     {
                         FlexToolBarBaseButton button = item as FlexToolBarBaseButton;

                         button.Refresh();
                     }
                 }
             }
        }

        /// <summary>
        /// CreateAdornerPanel
        /// </summary>
        public void CreateAdornerPanel()
        {
            // The panel is built at most once; a second call does nothing until
            // DestroyAdornerPanel clears it.
            if (m_AdornerPanel != null)
            {
                return;
            }

            m_AddMenuItemComboBox = new System.Windows.Controls.ComboBox();
            this.m_AddMenuItemComboBox.Effect = TallaTor.TallaTorUtil.DefaultDropShadowEffect();
            this.m_AddMenuItemComboBox.Visibility = Visibility.Visible;
            // The handler is attached before the list is filled, so any selection change raised
            // while filling also reaches it and returns early while SelectedIndex is -1.
            this.m_AddMenuItemComboBox.SelectionChanged += AddMenuItemComboBox_SelectionChanged;
            
            DesignerUtil.CreateAddItemListForDropDownButton(m_AddMenuItemComboBox);

            this.SetAddMenuItemComboBoxSize();

            // m_Placement is created here because SetAddMenuItemComboBoxPosition adds its
            // placements to this collection.
            this.m_Placement = new AdornerPlacementCollection();

            this.m_AdornerPanel = new AdornerPanel();
            this.m_AdornerPanel.Children.Add(this.m_AddMenuItemComboBox);

            this.Adorners.Add(this.m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(this.m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(this.m_AddMenuItemComboBox, AdornerStretch.None);

            // A factor of 1.0 with offset 0 sizes the adorner exactly to the combo box's desired
            // size.
            this.m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            this.m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            this.SetAddMenuItemComboBoxPosition(false);

            // The placements are attached only after the size and position entries have been
            // added.
            AdornerPanel.SetPlacements(this.m_AddMenuItemComboBox, this.m_Placement);
        }

        /// <summary>
        /// 清除裝飾外觀 AdornerPanel
        /// </summary>
        public void DestroyAdornerPanel()
        {
            // The combo box is detached from the panel before both references are dropped.
            if (this.m_AdornerPanel != null)
            {
                this.m_AdornerPanel.Children.Clear();
                this.m_AdornerPanel = null;
            }

            if(this.m_AddMenuItemComboBox != null)
            {
                // Unhooking the selection handler stops a discarded combo box from creating items.
                this.m_AddMenuItemComboBox.SelectionChanged -= AddMenuItemComboBox_SelectionChanged;
                this.m_AddMenuItemComboBox = null;
            }

            // This clears every adorner held by this provider, not only the panel created above.
            this.Adorners.Clear();

            if (this.m_Placement != null)
            {
                this.m_Placement.Clear();
                // Setting m_Placement to null makes the next CreateAdornerPanel start from a fresh
                // placement collection.
                this.m_Placement = null;
            }
        }

        /// <summary>
        /// AddMenuItemComboBox_SelectionChanged
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e"> SelectionChangedEventsArgs</param>
        protected void AddMenuItemComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises SelectionChanged again; this check ends
            // that second call.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
            {
                return;
            }

            // A submenu is created first, because an item can only be added inside a submenu.
            ModelItem parentItem = DesignerUtil.CreateItem(ITEM_TYPE_ID.SUBMENU, base.Context);

            //Can not add item directly, must add sub menu first.
            if (parentItem.Parent != this.AdornedControlModel)
            {
                ModelEditingScope modelScope = DesignerUtility.BeginEdit(this.AdornedControlModel);

                ModelParent.Parent(base.Context, this.AdornedControlModel, parentItem);

                UpdateSubMenuWidthAndHeight(parentItem);

                DesignerUtility.CompleteAndDispose(modelScope);
            }

            // The new submenu becomes the cached submenu, is registered as visible, and is linked
            // and attached as a child of the button.
            DropDownMenu = parentItem.GetCurrentValue() as FlexSubMenu;
            // Designer is checked for null here, as in the other methods.
            if (Designer != null)
            {
                Designer.VisibleSubMenus.Add(DropDownMenu);
            }

            DropDownButton.SubMenu = DropDownMenu;
            if (m_DropDownButton.Children.Contains(DropDownMenu) == false)
            {
                m_DropDownButton.Children.Add(DropDownMenu);
            }

            string strUIElementName = m_AddMenuItemComboBox.SelectedItem.ToString();

            // The displayed text of the chosen entry is mapped to the item type that is created.
            ITEM_TYPE_ID itemTypeId = DesignerUtil.GetItemID(strUIElementName);
            ModelItem currentModelItem = DesignerUtil.CreateItem(itemTypeId, base.Context);

            // The selection is reset before the null check, so the combo box is cleared even when
            // creation fails.
            m_AddMenuItemComboBox.SelectedIndex = -1;

            if (currentModelItem == null)
            {
                return;
            }

            // The new item is placed in the submenu, and the submenu is re-measured so its stored
            // size includes the item.
            if (currentModelItem.Parent != parentItem)
            {
                ModelEditingScope modelScope = DesignerUtility.BeginEdit(parentItem);

                ModelParent.Parent(base.Context, parentItem, currentModelItem);

                UpdateSubMenuWidthAndHeight(parentItem);

                DesignerUtility.CompleteAndDispose(modelScope);
            }

            // Once the button has a submenu the combo box is no longer needed, which matches the
            // condition Activate uses.
            DestroyAdornerPanel();

            this.Refresh();

        }
        #endregion
 
        /// <summary>
        /// Returns the FlexRibbonStrip that hosts the button, either as its direct parent or across
        /// nested drop-down buttons. Example: for Strip &gt; D1 &gt; M1 &gt; this, the walk starts
        /// at M1, sees that D1 is a BaseDropDownButton, finds the strip above D1 and returns it.
        /// </summary>
        protected ModelItem GetStripModelItem() 
        {
            if (m_AdornedControlModel == null)
            {
                return null;
            }

            if (this.m_AdornedControlModel.Parent != null)
            {
                if(m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
                {
                    return m_AdornedControlModel.Parent;
                }

                ModelItem curModelItem = m_AdornedControlModel.Parent;

                while(curModelItem.Parent != null)
                {
                    // The walk stops as soon as the level above is not a drop-down button, and
                    // null is then returned.
                    if(!(curModelItem.Parent.GetCurrentValue() is BaseDropDownButton))
                    {
                        break;
                    }

                    ModelItem parentItem = curModelItem.Parent;

                    if((parentItem.Parent != null) 
                        && (parentItem.Parent.GetCurrentValue() is FlexRibbonStrip))
                    {
                        return  parentItem.Parent;
                    }

                    curModelItem = parentItem.Parent;
                }
            }

            return null;
        }
        /// <summary>
        /// Finds the model item for a live element: the adorned item itself, then its direct
        /// Children, then a deeper search of those children. It returns null when the adorned item
        /// has no Children property.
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
                return this.AdornedControlModel;
            }

            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection modelItemChildren = m_AdornedControlModel.Properties["Children"].Collection;

                foreach (ModelItem curModelItem in modelItemChildren)
                {
                    if (curModelItem.GetCurrentValue() == item)
                    {
                        return curModelItem;
                    }
                }

               return  DesignerUtility.GetModelItem(item, modelItemChildren);
            }

            return null;
        }

        /// <summary>
        /// The sub-panel is two levels above the strip; ShowParentSubPanel expects a
        /// FlexRibbonPanel there, inside a FlexRibbonMenuTab.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem() 
        {
            ModelItem stripModelItem = GetStripModelItem();

            return (stripModelItem != null) ? stripModelItem.Parent.Parent : null;
        }

        /// <summary>
        /// Deactivate
        /// </summary>
        protected override void Deactivate()
        {
            // Handlers are removed in the reverse order of Activate, and then CleanUp drops the
            // adorner panel and the cached button.
            base.Deactivate();

            if (AdornedControlModel != null)
            {
                AdornedControlModel.PropertyChanged -= AdornedControlModel_PropertyChanged;
            }

            DesignerView designView = this.GetDesignerView();

            // The designer view may already be gone at deactivation, so it is checked before
            // unhooking.
            if (designView != null)
            {
                designView.LayoutUpdated -= DesignView_LayoutUpdated;
                designView.ZoomLevelChanged -= DesignView_ZoomLevelChanged;
            }

            CleanUp();
        }

        /// <summary>
        /// DesignView_MouseLeftButtonUp
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        protected void DesignView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 當 DropDownButton 卸除時清除裝飾外觀
        /// </summary>
        protected void CleanUp()
        {
            // Runs both on deactivation and when the button is unloaded. Clearing DropDownButton
            // through its property also removes the Unloaded handler.
            DestroyAdornerPanel();
            DropDownButton = null;

            if (AdornedControlModel != null)
            {
                AdornedControlModel = null;
            }
        }

        /// <summary>
        /// DropDownButton 卸除觸發
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        protected void DropDownButton_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUp();
        }

        #endregion

        #region Scale
        /// <summary>
        /// A zoom change rescales the combo box and places it again through
        /// UpdateAddMenuItemComboBox.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView designView = this.GetDesignerView();

            if (designView == null)
            {
                return;
            }

            UpdateAddMenuItemComboBox();
        }
        /// <summary>
        /// Runs after every layout pass of the designer view and strips its decorator margins and
        /// bounds each time.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designView = this.GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designView);
            DesignerUtility.RemoveDecoratorBounds(designView);
        }
        #endregion
    }
}
