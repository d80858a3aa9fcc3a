/*
 * When a label inside a ribbon menu or toolbar is selected in the designer, this provider walks
 * the model parents to find the top-level container and adopts that container's designer. It then
 * makes the chain of sub-menus holding the label visible, and on ribbons also the sub-panel, so
 * the label can be seen and edited. The expand work runs only on the first activation that finds a
 * FlexLabel, because m_Label then guards both Activate_* methods; later activations only refresh
 * the label. Activate also hooks the designer view's LayoutUpdated, whose handler strips the
 * decorator margins and bounds on each layout pass. Deactivate removes that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor.Design
{
    internal class FlexLabelAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// Set by the first Activate_Ribbon or Activate_ToolBar call whose item holds a FlexLabel.
        /// Once non-null, both methods return at their first line, so the sub-menu and sub-panel
        /// work is not repeated.
        /// </summary>
        FlexLabel m_Label = null;

        public FlexLabelAdornerProvider()
        {
        }

        /// <summary>
        /// The steps run in order: the base class, then storing the model, then the LayoutUpdated
        /// hook, then the root search. The hook is added before the null-root return, so margins
        /// are stripped even when no container is found. A FlexMenu root matches neither branch, so
        /// only the closing Refresh runs, and only if m_Label was set by an earlier activation.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            m_AdornedControlModel = item;

            DesignerView DesView = this.GetDesignerView();
            // This adds a handler on every Activate, and each Deactivate removes one.
            DesView.LayoutUpdated += DesignView_LayoutUpdated;

            Object RootParent = this.GetRootParent(item);
            if (RootParent == null) return;    

            if (RootParent is FlexRibbonMenu)
            {
                DesignerUtil.BringToFront(item);
                this.Designer = (RootParent as FlexRibbonMenu).Designer;
                this.Activate_Ribbon(item);                
            }
            else if (RootParent is FlexToolBar)
            {
                this.Designer = (RootParent as FlexToolBar).Designer;
                this.Activate_ToolBar(item);  
            }

            // This runs on every activation, including those where the Activate_* method returned
            // early because m_Label was already set.
            if (m_Label != null) m_Label.Refresh();
        }

        protected void Activate_Ribbon(ModelItem item)
        { 
            if (m_Label != null) return; 

            m_Label = item.GetCurrentValue() as FlexLabel;
            if (m_Label == null) return;

            // The designer's visible lists are first updated from the nearest containers; only
            // then are the parent sub-panel and sub-menus attached and shown.
            this.UpdateVisibleSubMenuForRibbonMenu();

            this.UpdateVisibleSubPanel();
            this.ShowParentSubPanel();

            this.ShowParentSubMenuForRibbonMenu();
        }

        protected void Activate_ToolBar(ModelItem item)
        { 
            if (m_Label != null) return; 

            m_Label = item.GetCurrentValue() as FlexLabel;
            if (m_Label == null) return;

            this.UpdateVisibleSubMenuList();

            this.ShowParentSubMenuForToolBar();
        }

        /// <summary>
        /// DropDownMenu is the label's direct parent when that parent's value is a
        /// FlexDropDownMenu, and null otherwise. RefreshParentMenuPos is called even when the
        /// designer is null.
        /// </summary>
        protected void UpdateVisibleSubMenuForRibbonMenu()
        {
            FlexDropDownMenu DropDownMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                DropDownMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (this.Designer != null)
            { 
                this.Designer.UpdateVisibleSubMenuList(DropDownMenu);
            } 

            DesignerUtil.RefreshParentMenuPos(DropDownMenu);
        }

        /// <summary>
        /// This has the same steps as UpdateVisibleSubMenuForRibbonMenu; the toolbar path calls
        /// this one.
        /// </summary>
        protected void UpdateVisibleSubMenuList()
        { 
            FlexDropDownMenu DropDownMenu = null;
            if (m_AdornedControlModel != null && m_AdornedControlModel.Parent != null && m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
            {
                DropDownMenu = m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu;
            }

            if (this.Designer != null)
            {
                this.Designer.UpdateVisibleSubMenuList(DropDownMenu);
            } 

            DesignerUtil.RefreshParentMenuPos(DropDownMenu);
        }

        protected void UpdateVisibleSubPanel()
        {
            FlexRibbonPanel RibbonPanel = null;

            ModelItem StripModelItem = this.GetStripModelItem();
            if (StripModelItem != null)
            {
                FlexRibbonStrip Strip = StripModelItem.GetCurrentValue() as FlexRibbonStrip;
                RibbonPanel = Strip.RibbonPanel;
            }        

            if (this.Designer != null)
            {
                this.Designer.UpdateVisibleSubPanel(RibbonPanel);
            } 
        }

        /// <summary>
        /// The item returned is two levels above the strip. ShowParentSubPanel reads it as a
        /// FlexRibbonPanel whose parent is a FlexRibbonMenuTab.
        /// </summary>
        protected ModelItem GetPanelSubPanelModelItem()
        {
            ModelItem StripModelItem = this.GetStripModelItem();
            if (StripModelItem != null)
            {
                return StripModelItem.Parent.Parent;
            } 

            return null;
        }

        /// <summary>
        /// A direct strip parent is returned at once. Otherwise the walk climbs two levels per
        /// pass, from sub-menu to drop-down button, while the parent's parent is a
        /// BaseDropDownButton. Example: for label → A → button B → C → button D → strip, the first
        /// pass sees B, whose parent C is not a strip, so Parent becomes C. The next pass sees D,
        /// whose parent is the strip, and that strip is returned. Null is returned when the chain
        /// stops matching.
        /// </summary>
        protected ModelItem GetStripModelItem()
        {
            if (m_AdornedControlModel == null) return null;

            if (m_AdornedControlModel.Parent != null)
            {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexRibbonStrip)
                {
                    return m_AdornedControlModel.Parent;
                }
                else
                {
                    ModelItem Parent = m_AdornedControlModel.Parent;
                    while (Parent.Parent != null && (Parent.Parent.GetCurrentValue() is BaseDropDownButton))
                    {
                        ModelItem GrandParent = Parent.Parent;
                        if (GrandParent.Parent != null && (GrandParent.Parent.GetCurrentValue() is FlexRibbonStrip))
                        {
                            return GrandParent.Parent;
                        }
                        else
                        {
                            Parent = GrandParent.Parent;
                        }
                    }
                }
            } 

            return null;
        }

        /// <summary>
        /// The parent chain is collected two levels at a time (sub-menu, then button, then
        /// enclosing sub-menu). Insert(0) orders the list outermost first, so outer menus are
        /// attached and refreshed before inner ones. Example: a label in sub-menu C, under button
        /// D, under sub-menu A, gives the list [A, C].
        /// </summary>
        protected void ShowParentSubMenuForRibbonMenu()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null) return;

            ModelItem Parent = m_AdornedControlModel.Parent;
            FlexSubMenu SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
            if (SubMenu == null) return;

            // found all parent menus
            List<ModelItem> FlexSubMenuList = new List<ModelItem>();
            while (SubMenu != null)
            {
                FlexSubMenuList.Insert(0, Parent);

                Parent = Parent.Parent.Parent;
                SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
            }

            int i = 0;
            int n = FlexSubMenuList.Count;
            if (n == 0) return;

            // make them visible
            List<FlexSubMenu> AddMenus = new List<FlexSubMenu>();
            for (i = 0; i < n; i++)
            {
                Parent = FlexSubMenuList[i];
                SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
                // A sub-menu already in VisibleSubMenus is skipped entirely: it is not
                // re-attached, refreshed or added again.
                if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(SubMenu) != -1) continue;

                BaseDropDownButton GrandParentBaseDropDownButton = Parent.Parent.GetCurrentValue() as BaseDropDownButton;
                // The Contains check attaches the sub-menu to the button's Children at most once.
                if (GrandParentBaseDropDownButton != null && !GrandParentBaseDropDownButton.Children.Contains(SubMenu))
                {
                    GrandParentBaseDropDownButton.Children.Add(SubMenu);
                }

                AddMenus.Add(SubMenu);

                FlexToolBarBaseButton GrandParentBaseButton = Parent.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                if (GrandParentBaseButton != null)
                {
                    GrandParentBaseButton.Refresh();
                }

                if (SubMenu != null)
                {
                    // if the sub menu has already been rendered, we need to update the width and height
                    SubMenu.Refresh();
                    foreach (UIElement RenderedChildren in SubMenu.Children)
                    {
                        if (RenderedChildren is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton DropD = RenderedChildren as FlexToolBarBaseButton;
                            DropD.Refresh();
                        }
                    }
                } 
            }

            if (AddMenus.Count > 0)
            {
                foreach (FlexSubMenu DropDownMenu in AddMenus)
                {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(DropDownMenu) == -1)
                    {
                        this.Designer.VisibleSubMenus.Add(DropDownMenu);
                    }
                }
            }

            FlexSubMenuList.Clear();
            AddMenus.Clear();
        }

        /// <summary>
        /// The toolbar counterpart runs the same collect, attach, refresh and register steps as
        /// ShowParentSubMenuForRibbonMenu.
        /// </summary>
        protected void ShowParentSubMenuForToolBar()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null) return;

            ModelItem Parent = m_AdornedControlModel.Parent;
            FlexSubMenu SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
            if (SubMenu == null) return;

            // found all parent menus
            List<ModelItem> FlexSubMenuList = new List<ModelItem>();
            while (SubMenu != null)
            {
                FlexSubMenuList.Insert(0, Parent);

                Parent = Parent.Parent.Parent;
                SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
            }

            int i = 0;
            int n = FlexSubMenuList.Count;
            if (n == 0) return;

            // make them visible
            List<FlexSubMenu> AddMenus = new List<FlexSubMenu>();
            for (i = 0; i < n; i++)
            {
                Parent = FlexSubMenuList[i];
                SubMenu = Parent.GetCurrentValue() as FlexSubMenu;
                if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(SubMenu) != -1) continue;

                BaseDropDownButton GrandParentBaseDropDownButton = Parent.Parent.GetCurrentValue() as BaseDropDownButton;
                if (GrandParentBaseDropDownButton != null && !GrandParentBaseDropDownButton.Children.Contains(SubMenu))
                {
                    GrandParentBaseDropDownButton.Children.Add(SubMenu);
                }

                AddMenus.Add(SubMenu);

                FlexToolBarBaseButton GrandParentBaseButton = Parent.Parent.GetCurrentValue() as FlexToolBarBaseButton;
                if (GrandParentBaseButton != null)
                {
                    GrandParentBaseButton.Refresh();
                }

                if (SubMenu != null)
                {
                    // if the sub menu has already been rendered, we need to update the width and height
                    SubMenu.Refresh();
                    foreach (UIElement RenderedChildren in SubMenu.Children)
                    {
                        if (RenderedChildren is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton DropD = RenderedChildren as FlexToolBarBaseButton;
                            DropD.Refresh();
                        }
                    }
                } 
            }

            if (AddMenus.Count > 0)
            {
                foreach (FlexSubMenu DropDownMenu in AddMenus)
                {
                    if (this.Designer != null && this.Designer.VisibleSubMenus.IndexOf(DropDownMenu) == -1)
                    {
                        this.Designer.VisibleSubMenus.Add(DropDownMenu);
                    }
                }
            }

            FlexSubMenuList.Clear();
            AddMenus.Clear();
        }

        /// <summary>
        /// The panel is attached to its tab's Children once, then becomes the designer's
        /// VisibleSubPanel, and the designer is refreshed. The method returns early when that panel
        /// is already the visible one.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            // if the parent is a FlexRibbonPanel, we need to make it visible
            if (m_AdornedControlModel == null || m_AdornedControlModel.Parent == null) return;

            ModelItem Parent = this.GetPanelSubPanelModelItem();
            if (Parent == null) return;
            FlexRibbonPanel SubPanel = Parent.GetCurrentValue() as FlexRibbonPanel;
            if (SubPanel == null) return;

            if (this.Designer != null && this.Designer.VisibleSubPanel == SubPanel) return;

            // attach the subpanel to its tab
            ModelItem GrandParent = Parent.Parent;

            FlexRibbonMenuTab RibbonPanelContainer = GrandParent.GetCurrentValue() as FlexRibbonMenuTab;
            if (!RibbonPanelContainer.Children.Contains(SubPanel))
            {
                RibbonPanelContainer.Children.Add(SubPanel);
            }

            if (this.Designer != null)
            {
                this.Designer.VisibleSubPanel = SubPanel;
                this.Designer.Refresh();
            } 
        }

        /// <summary>
        /// The LayoutUpdated handler is removed only when the designer view can still be found.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();

            DesignerView DesView = this.GetDesignerView();
            if (DesView != null)
            {
                DesView.LayoutUpdated -= DesignView_LayoutUpdated;
            }
        }

        /// <summary>
        /// The search starts at the item itself and moves up through Parent. The first
        /// FlexRibbonMenu, FlexMenu or FlexToolBar value found is returned, or null if the top is
        /// reached.
        /// </summary>
        protected Object GetRootParent(ModelItem modelitem)
        {
            ModelItem CurrentModelItem = modelitem;

            while (CurrentModelItem != null)
            {
                Object CurrentTypeHelper = CurrentModelItem.GetCurrentValue();
                if (CurrentTypeHelper is FlexRibbonMenu)
                {
                    return CurrentTypeHelper;
                }
                else if (CurrentTypeHelper is FlexMenu)
                {
                    return CurrentTypeHelper;
                }
                else if (CurrentTypeHelper is FlexToolBar)
                {
                    return CurrentTypeHelper;
                }

                CurrentModelItem = CurrentModelItem.Parent;
            }
            return null;
        }

        /// <summary>
        /// This runs on every layout pass of the designer view while the handler is subscribed.
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView DesView = this.GetDesignerView();
            // Remove the margins added by VS         
            DesignerUtility.RemoveDecoratorMargins(DesView);
            DesignerUtility.RemoveDecoratorBounds(DesView);
        }
    }
}
