/*
 * Provides design-time adornment for a FlexToolBarComboBox placed in a ribbon, menu, toolbar or
 * context menu, including a resizable drop-down preview whose height is written back to the
 * control's model. Activate finds the nearest such container above the selected item and takes
 * that container's Designer. It then stores the combo box, makes the enclosing submenus or ribbon
 * panel visible, hooks designer view events and builds the adorner panel; Deactivate and CleanUp
 * undo these steps. Mouse events on the designer view decide when the preview is shown, hidden or
 * resized. A resize flows from DropDown_SizeChanged into the model's DropDownHeight, while
 * DropDownHeightChanged on the combo box flows back into the preview.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;

using Microsoft.Windows.Design.Interaction;
using System.Windows.Input;

namespace TallaTor.Design
{
    internal class FlexComboBoxAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// The adorned combo box, assigned only through the ComboBox property so that its event
        /// subscriptions are always added and removed in pairs.
        /// </summary>
        private FlexToolBarComboBox m_ComboBox;
        /// <summary>
        /// Adorner panel that hosts the drop-down preview; built once per activation by
        /// CreateAdornerPanel and kept until DestroyAdornerPanel. The preview counts as shown
        /// exactly when m_DropDown is among this panel's children, which every mouse handler
        /// checks.
        /// </summary>
        private AdornerPanel m_DropDownAdornerPanel;
        /// <summary>
        /// Drop-down preview whose Height mirrors the combo box's DropDownHeight in both
        /// directions.
        /// </summary>
        private DropDownPanel m_DropDown;

        public FlexComboBoxAdornerProvider() 
        {
        }

        /// <summary>
        /// Keeps an m_AdornedControlModel that is already set and otherwise adopts the item. If the
        /// item has none of the four container types above it, the method returns before any event
        /// is hooked or the adorner panel is built.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item); 
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
            }
            object rootparent = GetRootParent(item);
            if (rootparent == null)
            {
                return;
            }
            // The ribbon, menu and context-menu branches bring the item to front, but the toolbar
            // branch does not. Each branch sets Designer before its Activate_ call because the
            // submenu and panel helpers read Designer.
            if (rootparent is FlexRibbonMenu)
            {
                DesignerUtil.BringToFront(item);
                Designer = (rootparent as FlexRibbonMenu).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = (PrimarySelectionAdornerProvider)this;
                }
                Activate_Ribbon(item);
            }
            else if (rootparent is FlexMenu)
            {
                DesignerUtil.BringToFront(item);
                Designer = (rootparent as FlexMenu).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = (PrimarySelectionAdornerProvider)this;
                }
                Activate_Menu(item);
            }
            else if (rootparent is FlexToolBar)
            {
                Designer = (rootparent as FlexToolBar).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = (PrimarySelectionAdornerProvider)this;
                }
                Activate_ToolBar(item);
            }
            else if (rootparent is ContextMenuDropDown)
            {
                DesignerUtil.BringToFront(item);
                Designer = (rootparent as ContextMenuDropDown).Designer;
                if (Designer != null)
                {
                    Designer.ActiveAdornerProvider = (PrimarySelectionAdornerProvider)this;
                }
                Activate_ContextMenu(item);
            }
            // LayoutUpdated is unhooked in Deactivate, while the mouse and zoom handlers are
            // unhooked in CleanUp, which also runs when the combo box unloads.
            DesignerView designerview = GetDesignerView();
            designerview.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            designerview.MouseLeftButtonDown += new MouseButtonEventHandler(DesignView_MouseLeftButtonDown);
            designerview.MouseLeftButtonUp += new MouseButtonEventHandler(DesignView_MouseLeftButtonUp);
            designerview.MouseMove += new MouseEventHandler(DesignView_MouseMove);
            designerview.ZoomLevelChanged += DesignView_ZoomLevelChanged;
            // CreateAdornerPanel reads the combo box's size and text box bounds, so it must come
            // after the Activate_ call that assigns ComboBox.
            CreateAdornerPanel(); 
            // Running the mouse-down handler once with null arguments applies its hit test at
            // activation, so the preview is shown right away if the combo box's drop-down already
            // reports a hit.
            DesignView_MouseLeftButtonDown(null, null);
            m_ComboBox.Refresh();
        }


        /// <summary>
        /// Keeps the preview at the designer's zoom; at zoom 2.0 the preview gets
        /// ScaleTransform(2.0, 2.0) and is drawn at twice its size, in step with the zoomed
        /// content.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView designerview = GetDesignerView();
            if (designerview == null)
            {
                return;
            }
            if (m_DropDown != null)
            {
                m_DropDown.LayoutTransform = new ScaleTransform(designerview.ZoomLevel, designerview.ZoomLevel);
            }
        }
        

        /// <summary>
        /// Shows the SizeNS cursor while the pointer is where the preview allows resizing and the
        /// arrow cursor otherwise, including whenever the preview is hidden.
        /// </summary>
        protected void DesignView_MouseMove(object sender, MouseEventArgs e)
        {
            DesignerView designerview = GetDesignerView();
            if (designerview == null)
            {
                return;
            }
            if (m_DropDownAdornerPanel != null && m_DropDownAdornerPanel.Children.Contains(m_DropDown))
            {
                bool b = m_DropDown.DoesAllowResize(e);
                if (!b)
                {
                    designerview.Cursor = Cursors.Arrow;
                }
                else
                {
                    designerview.Cursor = Cursors.SizeNS;
                }
                // Forwarding while DuringResize is set keeps a resize drag going after the pointer
                // has left the preview.
                if (m_DropDown.HitTest() || m_DropDown.DuringResize)
                {
                    m_DropDown.MouseMoveOnMe(e);
                }
            }
            else
            {
                designerview.Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Passes the button release to a shown preview so it can end a resize that its mouse-down
        /// began.
        /// </summary>
        protected void DesignView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_DropDownAdornerPanel != null && m_DropDownAdornerPanel.Children.Contains(m_DropDown))
            {
                m_DropDown.MouseLeftButtonUpOnMe(e);
            }
        }

        
        /// <summary>
        /// Returns at once if the panel already exists, so repeated calls within one activation add
        /// no second adorner. The preview is sized from the combo box: width runs from the text
        /// box's left edge to the combo box's right edge, and height is DropDownHeight.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (m_DropDownAdornerPanel != null)
            {
                return;
            }
            DesignerView designerview = GetDesignerView(); 
            m_DropDown = new DropDownPanel();
            m_DropDown.SizeChanged += new SizeChangedEventHandler(DropDown_SizeChanged);
            m_DropDown.Visibility = Visibility.Visible;
            m_Placement = new AdornerPlacementCollection();
            m_DropDownAdornerPanel = new AdornerPanel();
            // Only the panel joins Adorners here; the preview becomes its child later, in
            // DesignView_MouseLeftButtonDown, when the combo box's drop-down is hit.
            Adorners.Add(m_DropDownAdornerPanel);
            AdornerPanel.SetHorizontalStretch(m_DropDown, AdornerStretch.Stretch);
            AdornerPanel.SetVerticalStretch(m_DropDown, AdornerStretch.None);
            // The placement arithmetic treats r as measured from the combo box's top-left corner.
            Rect r = m_ComboBox.ComboBoxTextBox.Bounds;
            m_DropDown.LayoutTransform = new ScaleTransform(designerview.ZoomLevel, designerview.ZoomLevel);
            m_DropDown.Width = m_ComboBox.Width - r.Left;
            m_DropDown.Height = m_ComboBox.DropDownHeight;
            double l = r.Left;
            // Example: combo box Height 24 and text box Bottom 22 give t = 2, and Left 60 gives l
            // = 60, so the preview's top sits at 24 - 2 = 22, the text box's bottom, and its left
            // at x = 60.
            double t = m_ComboBox.Height - r.Bottom;
            // Size factors of 1.0 with zero offset make the adorner take the preview's own desired
            // size instead of stretching to the content.
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);
            m_Placement.PositionRelativeToContentWidth(0.0, l);
            m_Placement.PositionRelativeToContentHeight(1.0, -t);
            AdornerPanel.SetPlacements(m_DropDown, m_Placement);
        }

        
        /// <summary>
        /// Reverses CreateAdornerPanel and leaves the fields null, so a later CreateAdornerPanel
        /// call builds everything afresh.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (m_DropDownAdornerPanel != null)
            {
                m_DropDownAdornerPanel.Children.Clear();
                m_DropDownAdornerPanel = null;
            }
            // Adorners.Clear removes every adorner this provider holds, not just
            // m_DropDownAdornerPanel.
            Adorners.Clear();
            if (m_DropDown != null)
            {
                // Removing with a new delegate instance works because delegates with the same
                // target and method compare equal.
                m_DropDown.SizeChanged -= new SizeChangedEventHandler(DropDown_SizeChanged);
                m_DropDown = null;
            }
            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }
        }

        
        /// <summary>
        /// Writes the preview's new height into the model's DropDownHeight property, so a resize
        /// made on the preview is stored with the control.
        /// </summary>
        protected void DropDown_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ComboBox != null)
            {
                // If this model write raises DropDownHeightChanged on the combo box,
                // ComboBox_DropDownHeightChanged finds equal heights and stops, so the two
                // handlers do not loop.
                ModelProperty dropdownheight = m_AdornedControlModel.Properties[FlexToolBarComboBox.DropDownHeightProperty.ToString()];
                dropdownheight.SetValue(m_DropDown.Height);
            }
        }


        /// <summary>
        /// Toggles the preview: a hit on the combo box's own drop-down shows it, a press inside a
        /// shown preview is forwarded to it, and a press anywhere else hides it.
        /// </summary>
        protected void DesignView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            object obj = m_AdornedControlModel.Parent.GetCurrentValue();
            // A combo box whose parent is a drop-down menu without a Parent is ignored, and the
            // preview's visibility is left unchanged.
            if (obj is FlexDropDownMenu)
            {
                FlexDropDownMenu subpanemenu = obj as FlexDropDownMenu;
                if (subpanemenu.Parent == null)
                {
                    return;
                }
            }
            if (m_ComboBox == null || m_ComboBox.ComboBoxTextBox == null || m_ComboBox.ComboBoxTextBox.DropDown == null)
            {
                return;
            }
            // The hit result is stored on the drop-down before the branch, so it is recorded
            // whether the preview opens or not.
            bool b = m_ComboBox.ComboBoxTextBox.DropDown.HitTest();
            m_ComboBox.ComboBoxTextBox.DropDown.Hit = b;
            if (b)
            {
                // The Contains check keeps repeated hits from adding the preview twice.
                if (m_DropDownAdornerPanel != null && !m_DropDownAdornerPanel.Children.Contains(m_DropDown))
                {
                    m_DropDownAdornerPanel.Children.Add(m_DropDown);
                }
            }
            else
            {
                if (m_DropDownAdornerPanel != null && m_DropDownAdornerPanel.Children.Contains(m_DropDown))
                {
                    // Forwarding the press lets the preview begin a resize; a press outside both
                    // the drop-down and the preview hides the preview.
                    if (m_DropDown.HitTest())
                    {
                        m_DropDown.MouseLeftButtonDownOnMe(e);
                    }
                    else
                    {
                        m_DropDownAdornerPanel.Children.Remove(m_DropDown);
                    }
                }
            }
        }


        /// <summary>
        /// Does nothing if a combo box is already stored, and stops if the item is not a
        /// FlexToolBarComboBox. Otherwise it refreshes the designer's visible submenu list and
        /// opens the submenus that enclose the combo box.
        /// </summary>
        protected void Activate_ToolBar(ModelItem item)
        {
            if (ComboBox != null)
            {
                return;
            }
            ComboBox = item.GetCurrentValue() as FlexToolBarComboBox;
            if (ComboBox == null)
            {
                return;
            }
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexToolBar();
        }


        /// <summary>
        /// Same steps as Activate_ToolBar, ending with the menu variant of the submenu opener.
        /// </summary>
        protected void Activate_Menu(ModelItem item)
        {
            if (ComboBox != null)
            {
                return;
            }
            ComboBox = item.GetCurrentValue() as FlexToolBarComboBox;
            if (ComboBox == null)
            {
                return;
            }
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForFlexMenu();
        }


        /// <summary>
        /// Same steps as Activate_ToolBar, ending with the context-menu variant of the submenu
        /// opener.
        /// </summary>
        protected void Activate_ContextMenu(ModelItem item)
        {
            if (ComboBox != null)
            {
                return;
            }
            ComboBox = item.GetCurrentValue() as FlexToolBarComboBox;
            if (ComboBox == null)
            {
                return;
            }
            UpdateVisibleSubMenuList();
            ShowParentSubMenuForContextMenu();
        }


        /// <summary>
        /// Besides the submenu steps, it updates and shows the ribbon panel that holds the combo
        /// box's strip. The visible lists are updated before the Show calls so that those calls can
        /// find entries already present in Designer.
        /// </summary>
        protected void Activate_Ribbon(ModelItem item)
        {
            if (ComboBox != null)
            {
                return;
            }
            ComboBox = item.GetCurrentValue() as FlexToolBarComboBox;
            if (ComboBox == null)
            {
                return;
            }
            UpdateVisibleSubMenuForRibbonMenu();
            UpdateVisibleSubPanel();
            ShowParentSubPanel();
            ShowParentSubMenuForRibbonMenu();
        }


        /// <summary>
        /// Opens each FlexSubMenu that encloses the combo box, outermost first. Example: combo box
        /// in submenu B, which belongs to a button inside submenu A, whose button sits on the menu.
        /// The walk collects [A, B], then attaches and refreshes A before B, and adds both to
        /// Designer.VisibleSubMenus.
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem item = m_AdornedControlModel.Parent;
            FlexSubMenu subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            if (subpanemenu == null)
            {
                return;
            }
            List<ModelItem> list = new List<ModelItem>();
            // Each step skips two levels, from a submenu past its owning button to the container
            // holding that button. Inserting at index 0 leaves the list ordered outermost first.
            while (subpanemenu != null)
            {
                list.Insert(0, item);
                item = item.Parent.Parent;
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            }
            int l = list.Count;
            if (l == 0)
            {
                return;
            }
            List<FlexSubMenu> toadd = new List<FlexSubMenu>();
            for (int i = 0; i < l; i++)
            {
                item = list[i];
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
                // Submenus already listed as visible are skipped; when Designer is null, every
                // submenu on the path is processed.
                if (Designer == null || Designer.VisibleSubMenus.IndexOf(subpanemenu) == -1)
                {
                    // Attaches the submenu to its owning drop-down button if it is not already a
                    // child, then refreshes the button, the submenu and each FlexToolBarBaseButton
                    // inside it.
                    BaseDropDownButton menu = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (menu != null && !menu.Children.Contains(subpanemenu))
                    {
                        menu.Children.Add(subpanemenu);
                    }
                    toadd.Add(subpanemenu);
                    FlexToolBarBaseButton button = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (button != null)
                    {
                        button.Refresh();
                    }
                    if (subpanemenu != null)
                    {
                        subpanemenu.Refresh();
                        foreach (UIElement child in subpanemenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton kid = child as FlexToolBarBaseButton;
                                kid.Refresh();
                            }
                        }
                    }
                }
            }
            // The second pass checks membership again so that each submenu is added to
            // VisibleSubMenus at most once.
            if (toadd.Count > 0)
            {
                foreach (FlexSubMenu sub in toadd)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(sub) == -1)
                    {
                        Designer.VisibleSubMenus.Add(sub);
                    }
                }
            }
            list.Clear();
            toadd.Clear();
        }


        /// <summary>
        /// Same walk and steps as ShowParentSubMenuForRibbonMenu, used for combo boxes under a
        /// FlexMenu.
        /// </summary>
        protected void ShowParentSubMenuForFlexMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem item = m_AdornedControlModel.Parent;
            FlexSubMenu subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            if (subpanemenu == null)
            {
                return;
            }
            List<ModelItem> list = new List<ModelItem>();
            while (subpanemenu != null)
            {
                list.Insert(0, item);
                item = item.Parent.Parent;
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            }
            int l = list.Count;
            if (l == 0)
            {
                return;
            }
            List<FlexSubMenu> toadd = new List<FlexSubMenu>();
            for (int i = 0; i < l; i++)
            {
                item = list[i];
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
                if (Designer == null || Designer.VisibleSubMenus.IndexOf(subpanemenu) == -1)
                {
                    BaseDropDownButton menu = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (menu != null && !menu.Children.Contains(subpanemenu))
                    {
                        menu.Children.Add(subpanemenu);
                    }
                    toadd.Add(subpanemenu);
                    FlexToolBarBaseButton button = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (button != null)
                    {
                        button.Refresh();
                    }
                    if (subpanemenu != null)
                    {
                        subpanemenu.Refresh();
                        foreach (UIElement child in subpanemenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton kid = child as FlexToolBarBaseButton;
                                kid.Refresh();
                            }
                        }
                    }
                }
            }
            if (toadd.Count > 0)
            {
                foreach (FlexSubMenu sub in toadd)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(sub) == -1)
                    {
                        Designer.VisibleSubMenus.Add(sub);
                    }
                }
            }
            list.Clear();
            toadd.Clear();
        }


        /// <summary>
        /// Same walk and steps as ShowParentSubMenuForRibbonMenu, used for combo boxes under a
        /// ContextMenuDropDown.
        /// </summary>
        protected void ShowParentSubMenuForContextMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem item = m_AdornedControlModel.Parent;
            FlexSubMenu subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            if (subpanemenu == null)
            {
                return;
            }
            List<ModelItem> list = new List<ModelItem>();
            while (subpanemenu != null)
            {
                list.Insert(0, item);
                item = item.Parent.Parent;
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            }
            int l = list.Count;
            if (l == 0)
            {
                return;
            }
            List<FlexSubMenu> toadd = new List<FlexSubMenu>();
            for (int i = 0; i < l; i++)
            {
                item = list[i];
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
                if (Designer == null || Designer.VisibleSubMenus.IndexOf(subpanemenu) == -1)
                {
                    BaseDropDownButton menu = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (menu != null && !menu.Children.Contains(subpanemenu))
                    {
                        menu.Children.Add(subpanemenu);
                    }
                    toadd.Add(subpanemenu);
                    FlexToolBarBaseButton button = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (button != null)
                    {
                        button.Refresh();
                    }
                    if (subpanemenu != null)
                    {
                        subpanemenu.Refresh();
                        foreach (UIElement child in subpanemenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton kid = child as FlexToolBarBaseButton;
                                kid.Refresh();
                            }
                        }
                    }
                }
            }
            if (toadd.Count > 0)
            {
                foreach (FlexSubMenu sub in toadd)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(sub) == -1)
                    {
                        Designer.VisibleSubMenus.Add(sub);
                    }
                }
            }
            list.Clear();
            toadd.Clear();
        }


        /// <summary>
        /// Same walk and steps as ShowParentSubMenuForRibbonMenu, used for combo boxes under a
        /// FlexToolBar.
        /// </summary>
        protected void ShowParentSubMenuForFlexToolBar()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem item = m_AdornedControlModel.Parent;
            FlexSubMenu subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            if (subpanemenu == null)
            {
                return;
            }
            List<ModelItem> list = new List<ModelItem>();
            while (subpanemenu != null)
            {
                list.Insert(0, item);
                item = item.Parent.Parent;
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
            }
            int l = list.Count;
            if (l == 0)
            {
                return;
            }
            List<FlexSubMenu> toadd = new List<FlexSubMenu>();
            for (int i = 0; i < l; i++)
            {
                item = list[i];
                subpanemenu = item.GetCurrentValue() as FlexSubMenu;
                if (Designer == null || Designer.VisibleSubMenus.IndexOf(subpanemenu) == -1)
                {
                    BaseDropDownButton menu = item.Parent.GetCurrentValue() as BaseDropDownButton;
                    if (menu != null && !menu.Children.Contains(subpanemenu))
                    {
                        menu.Children.Add(subpanemenu);
                    }
                    toadd.Add(subpanemenu);
                    FlexToolBarBaseButton button = item.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                    if (button != null)
                    {
                        button.Refresh();
                    }
                    if (subpanemenu != null)
                    {
                        subpanemenu.Refresh();
                        foreach (UIElement child in subpanemenu.Children)
                        {
                            if (child is FlexToolBarBaseButton)
                            {
                                FlexToolBarBaseButton kid = child as FlexToolBarBaseButton;
                                kid.Refresh();
                            }
                        }
                    }
                }
            }
            if (toadd.Count > 0)
            {
                foreach (FlexSubMenu sub in toadd)
                {
                    if (Designer != null && Designer.VisibleSubMenus.IndexOf(sub) == -1)
                    {
                        Designer.VisibleSubMenus.Add(sub);
                    }
                }
            }
            list.Clear();
            toadd.Clear();
        }


        /// <summary>
        /// Makes the ribbon panel two levels above the combo box's strip the designer's visible
        /// sub-panel. It returns early when there is no such FlexRibbonPanel or when that panel is
        /// already the visible one.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null)
            {
                return;
            }
            ModelItem item = GetPanelSubPanelModelItem();
            if (item == null)
            {
                return;
            }
            FlexRibbonPanel subpanepanel = item.GetCurrentValue() as FlexRibbonPanel;
            if (subpanepanel == null)
            {
                return;
            }
            if (Designer != null && Designer.VisibleSubPanel == subpanepanel)
            {
                return;
            }
            // The panel's parent is taken as a FlexRibbonMenuTab; the panel is attached to it if
            // missing before the designer is told to show it.
            ModelItem moditem = item.Parent;
            FlexRibbonMenuTab menu = moditem.GetCurrentValue() as FlexRibbonMenuTab;
            if (!menu.Children.Contains(subpanepanel))
            {
                menu.Children.Add(subpanepanel);
            }
            if (Designer != null)
            {
                Designer.VisibleSubPanel = subpanepanel;
                Designer.Refresh();
            }
        }


        /// <summary>
        /// Unhooks LayoutUpdated, removes the adorner panel, then runs CleanUp to release the combo
        /// box and the remaining view events.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();
            GetRootParent(m_AdornedControlModel);
            DesignerView designerview = GetDesignerView();
            if (designerview != null)
            {
                designerview.LayoutUpdated -= DesignView_LayoutUpdated;
            }
            DestroyAdornerPanel();
            CleanUp();
        }


        /// <summary>
        /// Returns the nearest FlexRibbonMenu, FlexMenu, FlexToolBar or ContextMenuDropDown at or
        /// above the item, or null when the walk reaches the root without one. For an object
        /// matching several types, the first type in this order wins.
        /// </summary>
        protected object GetRootParent(ModelItem modelitem)
        {
            for (ModelItem current = modelitem; current != null; current = current.Parent)
            {
                object obj = current.GetCurrentValue();
                if (obj is FlexRibbonMenu)
                {
                    return obj as FlexRibbonMenu;
                }
                else if (obj is FlexMenu)
                {
                    return obj as FlexMenu;
                }
                else if (obj is FlexToolBar)
                {
                    return obj as FlexToolBar;
                }
                else if (obj is ContextMenuDropDown)
                {
                    return obj as ContextMenuDropDown;
                }
            }
            return null;
        }


        /// <summary>
        /// The setter moves the SizeChanged, DropDownHeightChanged and Unloaded handlers from the
        /// old combo box to the new one; assigning null only detaches.
        /// </summary>
        protected FlexToolBarComboBox ComboBox
        {
            get
            {
                return m_ComboBox;
            }
            set
            {
                // Assigning the same combo box again is a no-op, which keeps its handlers from
                // being attached twice.
                if (m_ComboBox == value)
                {
                    return;
                }
                if (m_ComboBox != null)
                {
                    m_ComboBox.SizeChanged -= ComboBox_SizeChanged;
                    m_ComboBox.DropDownHeightChanged -= ComboBox_DropDownHeightChanged;
                    m_ComboBox.Unloaded -= ComboBox_Unloaded;
                }
                m_ComboBox = value;
                if (m_ComboBox != null)
                {
                    m_ComboBox.SizeChanged += ComboBox_SizeChanged;
                    m_ComboBox.DropDownHeightChanged += ComboBox_DropDownHeightChanged;
                    m_ComboBox.Unloaded += ComboBox_Unloaded;
                }
            }
        }


        /// <summary>
        /// Releases the combo box and unhooks the mouse and zoom handlers; the view handlers are
        /// unhooked only while m_AdornedControlModel is set. Repeated calls are harmless because
        /// the setter and the event removals tolerate state that is already cleared.
        /// </summary>
        protected void CleanUp()
        {
            ComboBox = null;
            if (m_AdornedControlModel != null)
            {
                DesignerView designerview = GetDesignerView();
                if (designerview != null)
                {
                    designerview.MouseLeftButtonDown -= DesignView_MouseLeftButtonDown;
                    designerview.MouseLeftButtonUp -= DesignView_MouseLeftButtonUp;
                    designerview.MouseMove -= DesignView_MouseMove;
                    designerview.ZoomLevelChanged -= DesignView_ZoomLevelChanged;
                }
            }
        }

        
        /// <summary>
        /// Once the combo box unloads, the provider stops tracking it and stops reacting to mouse
        /// and zoom changes; LayoutUpdated stays hooked until Deactivate.
        /// </summary>
        protected void ComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            CleanUp();
        }


        /// <summary>
        /// Copies a new DropDownHeight onto the preview only when it differs, which ends the round
        /// trip begun in DropDown_SizeChanged.
        /// </summary>
        protected void ComboBox_DropDownHeightChanged(object sender, DropDownHeightChangedEventArgs e)
        {
            if (m_DropDown.Height != e.NewValue)
            {
                m_DropDown.Height = e.NewValue;
            }
        }
        
        
        /// <summary>
        /// When the combo box sits in a FlexSubMenu owned by a FlexMenuItem, any resize of the
        /// combo box refreshes that menu item.
        /// </summary>
        protected void ComboBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ModelItem moditem = m_AdornedControlModel.Parent;
            FlexSubMenu submenu = moditem.GetCurrentValue() as FlexSubMenu;
            if (submenu != null)
            {
                FlexMenuItem menuitem = submenu.Parent as FlexMenuItem;
                if (menuitem != null)
                {
                    menuitem.Refresh();
                }
            }
        }



        /// <summary>
        /// The sub-panel is taken as the grandparent of the strip model item, or null when the
        /// combo box is on no strip.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem stripmoditem = GetStripModelItem();  
            if (stripmoditem != null)
            {
                return stripmoditem.Parent.Parent;
            }
            return null;
        }


        /// <summary>
        /// Finds the FlexRibbonStrip that holds the combo box, either as its direct parent or
        /// reached through nested drop-down buttons. Example: combo box in submenu S of button B on
        /// strip T: S's parent B is a BaseDropDownButton whose parent T is a strip, so T is
        /// returned.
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
                ModelItem item = m_AdornedControlModel.Parent;
                // Each pass climbs from a container to its drop-down button and then to that
                // button's parent; the walk stops at the first ancestor that is not a
                // BaseDropDownButton and returns null.
                while (item.Parent != null)
                {
                    if (!(item.Parent.GetCurrentValue() is BaseDropDownButton))
                    {
                        break;
                    }
                    ModelItem current = item.Parent;
                    if (current.Parent != null && current.Parent.GetCurrentValue() is FlexRibbonStrip)
                    {
                        return current.Parent;
                    }
                    item = current.Parent;
                }
            }
            return null;
        }


        /// <summary>
        /// Reports the combo box's enclosing drop-down menu, or null when its parent is something
        /// else, to the designer and to RefreshParentMenuPos.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            FlexDropDownMenu submenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                submenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(submenu);
            }
            DesignerUtil.RefreshParentMenuPos(submenu);
        }


        /// <summary>
        /// Hands the designer the RibbonPanel of the strip holding the combo box, or null when
        /// there is no such strip.
        /// </summary>
        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel subpanel = null;
            ModelItem stripmoditem = GetStripModelItem();
            if (stripmoditem != null)
            {
                FlexRibbonStrip strip = stripmoditem.GetCurrentValue() as FlexRibbonStrip;
                subpanel = strip.RibbonPanel;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubPanel(subpanel);
            }
        }


        /// <summary>
        /// Same steps as UpdateVisibleSubMenuForRibbonMenu, used by the toolbar, menu and
        /// context-menu activations.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu submenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                submenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }
            if (Designer != null)
            {
                Designer.UpdateVisibleSubMenuList(submenu);
            }
            DesignerUtil.RefreshParentMenuPos(submenu);
        }


        /// <summary>
        /// After every layout pass of the designer view, removes decorator margins and bounds so
        /// they do not reappear once layout has run.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerview = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(designerview);
            DesignerUtility.RemoveDecoratorBounds(designerview);
        }
    }

}
