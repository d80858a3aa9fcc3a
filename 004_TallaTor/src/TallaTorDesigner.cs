/*
 * Holds the design-time state of the ribbon and MDI controls for one source element. When the
 * element has a designer view with a ModelService, the constructor loads themes and subscribes to
 * model changes. It unsubscribes when the view unloads. The designer tracks the open submenus and
 * the one open sub panel, and closes those the user did not hit. After each model change it strips
 * decorator margins and bounds, and if items were removed it reselects the item stored through
 * UpdateNextSelectedItem.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Services;
using System.Collections.Generic;   

namespace TallaTor
{
    public class TallaTorDesigner
    {
        private PrimarySelectionAdornerProvider m_ActiveAdornerProvider;

        protected DependencyObject m_Source;

        /// <summary>
        /// Open submenus, walked from the last entry backward by UpdateVisibleSubMenuList.
        /// </summary>
        private FlexCollection<UIElement> m_lsVisibleSubMenus = new FlexCollection<UIElement>();

        private FlexRibbonPanel m_VisibleSubPanel;

        private ModelItem m_NextSelectedItem;

        /// <summary>
        /// Static, so it is shared by every designer instance; the most recent constructor to get
        /// past its early returns sets it.
        /// </summary>
        static private string m_ThemeResourceStream = String.Empty;

        private bool m_bDoneFirstInitialScrollDuringDesignMode;

        public TallaTorDesigner(DependencyObject source)
        {
            m_Source = source;
            // Each early return skips theme loading and both event subscriptions, so the designer
            // then never reacts to model changes.
            if (source == null)
                return;
            DesignerView view = DesignerView.GetDesignerView(source);
            if (view == null)
                return;
            ModelService editorService = view.Context.Services.GetService<ModelService>();

            if (editorService == null)
                return;
            ResourcesManager.LoadThemes();
 	        ThemeResourceStream = ResourcesManager.LoadDesignTimeTheme();

            // When no design-time theme stream comes back (null or empty), the default theme
            // becomes current.
            if (String.IsNullOrEmpty(ThemeResourceStream))
                ResourcesManager.CurrentTheme = ResourcesManager.DefaultTheme;

            // Unloaded is hooked so the ModelChanged subscription can be removed again;
            // DesignerView_Unloaded detaches both.
            view.Unloaded += DesignerView_Unloaded;
            editorService.ModelChanged += Designer_ModelChanged;
        }

        static internal string ThemeResourceStream
        {
            get { return m_ThemeResourceStream; }
            set { m_ThemeResourceStream = value; }
        }

        protected void DesignerView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The view is looked up again from m_Source rather than taken from the sender; if the
            // lookup fails, neither handler is detached.
            if (DesignerView == null)
                return;
            DesignerView.Unloaded -= DesignerView_Unloaded;
            if (DesignerView.Context == null || DesignerView.Context.Services == null)
                return;
            var editorService = DesignerView.Context.Services.GetService<ModelService>();
            if (editorService == null)
                return;
            editorService.ModelChanged -= Designer_ModelChanged;
        }

        public FlexCollection<UIElement> VisibleSubMenus
        {
            get{ return m_lsVisibleSubMenus;}
        }

        public PrimarySelectionAdornerProvider ActiveAdornerProvider
        {
            get { return m_ActiveAdornerProvider; }
            set { m_ActiveAdornerProvider = value; }
        }

        public void UpdateVisibleSubMenuList(object hitSubMenu)
        {
           // Submenus are closed from the last entry backward until the hit one is reached, so the
           // hit submenu and all entries before it stay open. Example: with [A, B, C] and B hit, C
           // is removed, disconnected and its owner refreshed, and the loop stops at B. If the hit
           // object is not in the list, every non-null entry is closed. Null entries are skipped
           // but not removed.
           int nCount = VisibleSubMenus.Count();
           if(nCount == 0)
              return;
           for(int nCurrSubMenuIndex = (nCount - 1); nCurrSubMenuIndex >=0; nCurrSubMenuIndex--)
           {
                FlexSubMenu subMenu = (FlexSubMenu)VisibleSubMenus[nCurrSubMenuIndex];
                if (subMenu == hitSubMenu)
                   return;
                if (subMenu != null)
                {
  		           VisibleSubMenus.Remove(subMenu);

                   // The owner is read before the submenu is disconnected so that it can still be
                   // refreshed afterward.
                   BaseDropDownButton owner = subMenu.Parent as BaseDropDownButton;

                   TallaTorUtil.DisConnectFromParent(subMenu);
                   subMenu = null;

                   if (owner != null)
                       owner.Refresh();
                }
           }
        }

        public FlexRibbonPanel VisibleSubPanel
        {
            get { return m_VisibleSubPanel; }
            set { m_VisibleSubPanel = value; }
        }

        public void UpdateVisibleSubPanel(object hitSubPanel)
        {
            // Only a different panel is closed; passing the visible panel itself, or having no
            // visible panel, changes nothing.
            if ((m_VisibleSubPanel != null) && (m_VisibleSubPanel != hitSubPanel))
            {
                FlexRibbonMenuTab owner = m_VisibleSubPanel.Parent as FlexRibbonMenuTab;
                TallaTorUtil.DisConnectFromParent(m_VisibleSubPanel);
                m_VisibleSubPanel = null;
                if (owner != null)
                    owner.Refresh();
            }
        }

        public void Refresh()
        {
            // The refresh reaches only as far as the visible sub panel's tab: its ribbon panel,
            // its categories, their strips and the toolbar buttons in those strips. Children of
            // any other type are skipped, and nothing happens without a visible panel owned by a
            // FlexRibbonMenuTab.
            if (m_VisibleSubPanel == null)
                return;

            FlexRibbonMenuTab menuOwner = m_VisibleSubPanel.Parent as FlexRibbonMenuTab;
            if (menuOwner == null)
                return;
             
            menuOwner.Refresh();
            if (menuOwner != null)
            {
                menuOwner.Refresh();
                FlexRibbonPanel panel = menuOwner.RibbonPanel;
                if(panel != null)
                    panel.Refresh();

                foreach (UIElement uiElem in menuOwner.Children)
                {
                    if (uiElem is FlexRibbonCategory)
                    {
                        FlexRibbonCategory category = uiElem as FlexRibbonCategory;
                        category.Refresh();
                        foreach (UIElement item in category.Children)
                        {
                            if (item is FlexRibbonStrip)
                            {
                                FlexRibbonStrip strip = item as FlexRibbonStrip;
                                strip.Refresh();
                                foreach (UIElement stripItem in strip.Children)
                                {
                                    if (stripItem is FlexToolBarBaseButton)
                                    {
                                        FlexToolBarBaseButton button = stripItem as FlexToolBarBaseButton;
                                        button.Refresh();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        public bool DoneFirstInitialScrollDuringDesignMode
        {
            get { return m_bDoneFirstInitialScrollDuringDesignMode; }
            set { m_bDoneFirstInitialScrollDuringDesignMode = value; }
        }

        public DesignerView DesignerView
        {
            // This is not cached but looked up from m_Source on every access, so callers get null
            // when no designer view is found.
            get { return DesignerView.GetDesignerView(m_Source); }
        }

        public ModelItem NextSelectedItem
        {
            get { return m_NextSelectedItem; }
            set { m_NextSelectedItem = value; }
        }

        public void UpdateNextSelectedItem(ModelItem currentActivatedItem)
        {
            NextSelectedItem = currentActivatedItem;
        }

        protected virtual void Designer_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            DesignerView designerView = DesignerView.GetDesignerView(m_Source);
            if(designerView != null)
            {
                // Decorator margins and bounds are cleared on every model change, whenever the
                // view can be found.
                DesignerUtility.RemoveDecoratorMargins(designerView);
                DesignerUtility.RemoveDecoratorBounds(designerView);
            }

            if (e.ItemsRemoved != null)
            {
                bool bItemRemoved = false;
                // One non-null removed item is enough to trigger reselection; a removal set that
                // holds only nulls is ignored.
                foreach (ModelItem item in e.ItemsRemoved)
                {
                    if (item == null)
                        continue;
                    bItemRemoved = true;
                    break;
                }
                if(bItemRemoved && m_NextSelectedItem != null)
                {
                    DesignerUtility.SelectItem(DesignerView, m_NextSelectedItem);
                }
            }
        }
        
        
    }
}
