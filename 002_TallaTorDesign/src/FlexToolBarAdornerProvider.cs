/*
 * Keeps a FlexToolBar's designer model the same size as the live toolbar, shifts the designer view
 * so the toolbar sits near its top-left corner, and shows a combo box for adding items. Activate
 * wires model, view and toolbar events once per held model, prepares a toolbar that has no
 * Designer, deactivates any provider recorded on that Designer and builds the adorner panel.
 * DesignView_LayoutUpdated captures the toolbar's offset in the view into
 * InitMenuTopLeft_AtDesignTime, and TranslateMenuToLeftTopCorner arranges the view by it. A zoom
 * change resets the offset to NaN so it is captured again. Combo box placement terms add up, so
 * each move cancels the old offset before adding the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;using System.Windows.Media.Effects;
using System.ComponentModel;

namespace TallaTor.Design
{
    internal class FlexToolBarAdornerProvider : PrimarySelectionAdornerProvider
    {
        //================================================================
        private ModelItem m_AdornedControlModel = null;
        private ComboBox m_AddToolItemComboBox = null;
        private FlexToolBar m_ToolBar = null;
        private AdornerPanel m_AdornerPanel = null;
        private AdornerPlacementCollection m_Placement;
        /// <summary>
        /// Margins left between the designer view's corner and the toolbar when the offset is first
        /// captured in DesignView_LayoutUpdated.
        /// </summary>
        private double m_dOffsetX = 50;
        private double m_dOffsetY = 30;
        /// <summary>
        /// Combo box width last used as a placement offset. NaN means the placement has no terms
        /// yet, so the next positioning call also adds the base terms. Deactivate resets it
        /// together with the placement.
        /// </summary>
        private double m_dOffset = double.NaN;
        //================================================================
        public FlexToolBarAdornerProvider() : base() { }
        //================================================================
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            if (this.Context == null)
                return;

            m_ToolBar = item.GetCurrentValue() as FlexToolBar;

            // Wiring and first-time preparation run only while no model is held, so repeated
            // activations on the same selection do not stack handlers.
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
                m_AdornedControlModel.Root.PropertyChanged += new PropertyChangedEventHandler(Root_PropertyChanged);

                var designerView = GetDesignerView();
                //We don't get an OnDeactivate or similar - inorder to remove memory leaks we need to detach/attach events here ... :S
                designerView.Unloaded += new RoutedEventHandler(DesignView_Unloaded);
                designerView.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
                designerView.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);
                designerView.SizeChanged += new SizeChangedEventHandler(DesignView_SizeChanged);

                // A null Designer means this toolbar instance has not been prepared yet, so
                // sizing and cleanup happen once per instance.
                if(m_ToolBar.Designer == null) // at Design time
                {
                    Size designerSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);

                    // Comparing first avoids a model write when the sizes already match.
                    if(designerSize.Width != m_ToolBar.Width || designerSize.Height != m_ToolBar.Height)
                    { // m_AdornedControlModel initial Width and Height is 0 , just keep it the sync with m_ToolBar
                        DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_ToolBar.Width, m_ToolBar.Height);
                    }

                    // Model children that are not TallaTor items are deleted during preparation; a
                    // model without a Children property is left as it is.
                    if ( m_AdornedControlModel.Properties.Find("Children") != null)
                    {
                        ModelItemCollection children = m_AdornedControlModel.Properties["Children"].Collection;
                        DesignerUtil.DeleteAllNonTallaTorItems(children);
                    }

                    TranslateMenuToLeftTopCorner();

                    // Later code relies on this Designer for VisibleSubMenus and
                    // ActiveAdornerProvider.
                    m_ToolBar.Designer = new TallaTorDesigner(m_ToolBar);
                }

                m_ToolBar.Unloaded += new RoutedEventHandler(ToolBar_Unloaded);
                m_ToolBar.SizeChanged += new SizeChangedEventHandler(ToolBar_SizeChanged);
            }

            // Submenus in the list that map to model items are disconnected from their parents,
            // then the whole list is emptied, so no submenu from an earlier selection stays open.
            if (m_ToolBar != null && m_ToolBar.Designer != null)
            {
                this.UpdateVisibleSubMenuList();
                m_ToolBar.Designer.VisibleSubMenus.Clear();
            }

            // Keeps one active provider per toolbar: the recorded one loses its adorners before
            // this one builds its panel and records itself. If the recorded one is this instance,
            // its panel is destroyed and rebuilt.
            if (m_ToolBar.Designer != null && m_ToolBar.Designer.ActiveAdornerProvider != null && m_ToolBar.Designer.ActiveAdornerProvider is FlexToolBarAdornerProvider)
            {
                ((FlexToolBarAdornerProvider)m_ToolBar.Designer.ActiveAdornerProvider).Deactivate();
            }

            CreateAdornerPanel();
            m_ToolBar.Designer.ActiveAdornerProvider = this;

            m_ToolBar.InvalidateVisual();
        }
        //================================================================
        protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
        {
            // The view is reached through the model's root, which is why ToolBar_Unloaded calls
            // this before clearing the model.
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;

            // Delegate removal matches on target and method, so these new delegates undo the
            // subscriptions made in Activate.
            designerView.Unloaded -= new RoutedEventHandler(DesignView_Unloaded);
            designerView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
            designerView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            designerView.SizeChanged -= new SizeChangedEventHandler(DesignView_SizeChanged);
        }
        //================================================================
        protected void UpdateAddMenuItemComboBox()
        {
            // reset combox
            this.SetAddMenuItemComboBoxPosition(true);
            // Order matters: the old width is cancelled before the size changes, then the new
            // width is subtracted. Example: toolbar 200 wide, combo box going from 24 to 40 wide;
            // the horizontal terms are 1×200 − 24 + 24 − 40, leaving it at 160.
            this.SetAddMenuItemComboBoxSize();

            // set new pos
            this.SetAddMenuItemComboBoxPosition(false);
        }
        //================================================================
        protected void ToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The change from 0×0 is the first layout as the design view opens; Activate has
            // already synced the model by then.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
                return; // Do not do anything at Desgin View first time pops up

            // Otherwise the new size goes to the model, the combo box is resized and moved, and
            // the view is shifted again.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);
            this.UpdateAddMenuItemComboBox();

            this.TranslateMenuToLeftTopCorner();
        }
        //================================================================
        protected void ToolBar_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_AdornedControlModel != null)
            {
                // Handlers are detached before the model is cleared because the model's Root is
                // needed to reach both the property-changed source and the designer view.
                m_ToolBar.Unloaded -= new RoutedEventHandler(ToolBar_Unloaded);
                m_ToolBar.SizeChanged -= new SizeChangedEventHandler(ToolBar_SizeChanged);
                m_AdornedControlModel.Root.PropertyChanged -= new PropertyChangedEventHandler(Root_PropertyChanged);
                DesignView_Unloaded(sender, e);
                m_AdornedControlModel = null;
            }
        }
        //================================================================
        protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Re-applies the stored offset so the toolbar keeps its place when the view resizes.
            TranslateMenuToLeftTopCorner(); 
        }
        //================================================================
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;

            // While NaN, TranslateMenuToLeftTopCorner does nothing until DesignView_LayoutUpdated
            // captures the offset again at the new zoom.
            m_ToolBar.InitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN); // reset offset
            this.UpdateAddMenuItemComboBox();
        }
        //================================================================
        protected void TranslateMenuToLeftTopCorner()
        {
            // Returns without moving anything when the toolbar size is unset, the model or view is
            // missing, any size is zero, or the offset has not been captured.
            if (m_ToolBar == null || double.IsNaN(m_ToolBar.Width) || double.IsNaN(m_ToolBar.Height))
                return;

            if (m_AdornedControlModel == null)
                return;

            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;

            double actualWidth = (double)m_AdornedControlModel.Properties["ActualWidth"].ComputedValue;
            double actualHeight = (double)m_AdornedControlModel.Properties["ActualHeight"].ComputedValue;

            Size szView = DesignerUtil.GetViewArrangeSize(designerView);
            if (szView.Width == 0 || szView.Height == 0 || actualWidth == 0 || actualHeight == 0)
                return;

            if (double.IsNaN(m_ToolBar.InitMenuTopLeft_AtDesignTime.X) || double.IsNaN(m_ToolBar.InitMenuTopLeft_AtDesignTime.Y))
                return;

            designerView.InvalidateArrange();
            designerView.InvalidateVisual();
            // The view keeps its size but is arranged at the negated offset. Example: an offset of
            // (150, 120) arranges it at (−150, −120).
            designerView.Arrange(new Rect(new Point(-m_ToolBar.InitMenuTopLeft_AtDesignTime.X, -m_ToolBar.InitMenuTopLeft_AtDesignTime.Y), szView));
        }
        //================================================================
        protected override void Deactivate()
        {
            DestroyAdornerPanel();
            // Tells SetAddMenuItemComboBoxPosition that the next placement is new and needs its
            // base terms.
            m_dOffset = double.NaN;
            base.Deactivate();
        }
        //================================================================
        public void UpdateVisibleSubMenuList()
        {
            // Walks backwards because matching submenus are removed from this same list during the
            // loop.
            int count = m_ToolBar.Designer.VisibleSubMenus.Count();

            if (count == 0) return;

            for (int i = count - 1; i >= 0; i--)
            {
                FlexSubMenu subMenu = m_ToolBar.Designer.VisibleSubMenus[i] as FlexSubMenu;
                if (subMenu != null)
                {
                    // Only submenus found under this toolbar's model are disconnected and removed;
                    // the rest stay in the list.
                    ModelItem modelItem = GetModelItem(subMenu);
                    if (modelItem != null)
                    {
                        TallaTorUtil.DisConnectFromParent(subMenu); // break connections with old model item
                        m_ToolBar.Designer.VisibleSubMenus.Remove(subMenu);
                        subMenu = null;
                    }
                }
            }
        }
        //================================================================
        protected ModelItem GetModelItem(DependencyObject item)
        {
            if (item == null)
                return null;

            if (m_AdornedControlModel == null)
                return null;

            // The toolbar itself, then its direct children, are checked before the deeper search
            // through DesignerUtility.
            if (m_AdornedControlModel.GetCurrentValue() == item)
                return m_AdornedControlModel;

            ModelItemCollection items;
            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                items = m_AdornedControlModel.Properties["Children"].Collection;
                foreach (ModelItem modelItem in items)
                {
                    if (modelItem.GetCurrentValue() == item)
                        return modelItem;
                }

                // Deeper find.
                return DesignerUtility.GetModelItem(item, items);
            }
            return null;
        }
        //================================================================
        internal DesignerView GetDesignerView()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Root == null || m_AdornedControlModel.Root.GetCurrentValue() == null)
                return null;

            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }
        //================================================================

        #region Adorner Panel
        //================================================================
        public void CreateAdornerPanel()
        {
            // One panel at a time; DestroyAdornerPanel sets it back to null when the provider
            // deactivates.
            if (m_AdornerPanel != null || this.Context == null)
                return;

            m_AddToolItemComboBox = new ComboBox();
            m_AddToolItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
            m_AddToolItemComboBox.Visibility = Visibility.Visible; // default
            m_AddToolItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
            // The combo box lists the item types that can be added; choosing one runs
            // AddMenuItemComboBox_SelectionChanged.
            DesignerUtil.CreateAddItemListForToolBar(m_AddToolItemComboBox);

            //scale at zoom level
            SetAddMenuItemComboBoxSize();

            // Adorner Panel
            m_Placement = new AdornerPlacementCollection();
            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddToolItemComboBox);
            this.Adorners.Add(m_AdornerPanel);

            // These shouldn't move as the selection size changes
            AdornerPanel.SetHorizontalStretch(m_AddToolItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddToolItemComboBox, AdornerStretch.None);

            // Size follows the combo box's own desired size, factor 1 with no extra.
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            // With m_dOffset NaN this is the first placement, aligning the box's right edge with
            // the toolbar's right edge, 18 down.
            SetAddMenuItemComboBoxPosition(false);

            AdornerPanel.SetPlacements(m_AddToolItemComboBox, m_Placement);
        }
        //================================================================
        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to −1 below raises SelectionChanged again; this guard ends
            // that second call.
            if (m_AddToolItemComboBox.SelectedIndex == -1)
                return;

            //=============================================================
            // Add the selected menu item.
            string sMenuItem = m_AddToolItemComboBox.SelectedItem.ToString();

            // The selected text maps to an item type id, from which a new model item is created in
            // the current context.
            ITEM_TYPE_ID id = DesignerUtil.GetItemID(sMenuItem);

            ModelItem controlItem = DesignerUtil.CreateItem(id, Context);
            m_AddToolItemComboBox.SelectedIndex = -1;

            if (controlItem == null)
                return;

            // Reparenting runs in an editing scope on the toolbar model so it is committed as one
            // change; an item already under the toolbar is not moved.
            if (controlItem.Parent != m_AdornedControlModel)
            {
                // -------------------------------
                ModelEditingScope editingScope = DesignerUtility.BeginEdit(m_AdornedControlModel);
                ModelParent.Parent(Context, m_AdornedControlModel, controlItem);
                DesignerUtility.CompleteAndDispose(editingScope);
            }

            //=============================================================
            // Update the menu width and height properties.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_ToolBar.Width, m_ToolBar.Height);
            //=============================================================
            this.UpdateAddMenuItemComboBox();
            //=============================================================
        }
        //================================================================
        public void DestroyAdornerPanel()
        {
            // AdornerPanel
            if (m_AdornerPanel != null)
            {
                // Children are cleared and the adorner collection emptied before references are
                // dropped, so the panel and combo box leave the design surface.
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }
            this.Adorners.Clear();

            if (m_AddToolItemComboBox != null)
            {
                // The dropped combo box no longer calls into this provider.
                m_AddToolItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddToolItemComboBox = null;
            }

            // Placement.
            if (m_Placement != null)
            {
                // Cleared along with the m_dOffset reset in Deactivate, so a new panel starts from
                // no terms.
                m_Placement.Clear();
                m_Placement = null;
            }
        }
        //================================================================
        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddToolItemComboBox == null)
                return;

            // The LayoutTransform scales the box by the zoom level; at zoom 2 a 24-wide box draws
            // 48 wide.
            DesignerView designerView = GetDesignerView();

            // sacle it at zoom level
            m_AddToolItemComboBox.LayoutTransform = new System.Windows.Media.ScaleTransform(designerView.ZoomLevel, designerView.ZoomLevel);

            // An empty toolbar gets a box as wide as the whole toolbar, otherwise one default
            // button's width. Height is 18 less than the toolbar in both cases, the same 18 used
            // as the first vertical offset.
            if (m_ToolBar.Items.Count() == 0)
            {
                m_AddToolItemComboBox.Width = m_ToolBar.Width;
                m_AddToolItemComboBox.Height = m_ToolBar.Height - 18;
            }
            else
            {
                m_AddToolItemComboBox.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                m_AddToolItemComboBox.Height = m_ToolBar.Height - 18;
            }
        }
        //================================================================
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            if (m_AddToolItemComboBox == null || m_AddToolItemComboBox.Width == 0)
                return;

            // The first placement adds base terms: factor 1 of content width and 18 down. Later
            // calls add only offsets with factor 0, shifting the existing position rather than
            // replacing it.
            bool bFirstTime = double.IsNaN(m_dOffset);

            // The stored width is what the next reverse call cancels: bReverse adds +width to undo
            // an earlier −width.
            m_dOffset = m_AddToolItemComboBox.Width;
            m_Placement.PositionRelativeToContentWidth(bFirstTime? 1 : 0, bReverse ? m_dOffset : -m_dOffset);
            m_Placement.PositionRelativeToContentHeight(0, bFirstTime ? 18 : 0);
        }
        //================================================================
        protected void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any width or height change on the root, including the design-time sizes, re-measures
            // the toolbar.
            if (e.PropertyName == "Height"
                || e.PropertyName == "Width"
                || e.PropertyName == "DesignProperties.DesignHeight"
                || e.PropertyName == "DesignProperties.DesignWidth"
                )
            {
                this.UpdateWidthAndHeight();
            }
        }
        //================================================================
        protected void UpdateWidthAndHeight()
        {
            if (m_ToolBar == null)
                return;

            // Measured for top docking; an empty size leaves the toolbar unchanged. Once the new
            // size is laid out, ToolBar_SizeChanged copies it to the model.
            Size desiredSize = m_ToolBar.MeasureSize(false, FLEX_DOCKING_ALIGN.TOP);
            if (!desiredSize.IsEmpty)
            {
                m_ToolBar.Width = desiredSize.Width;
                m_ToolBar.Height = desiredSize.Height;
            }
        }
        //================================================================
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();

            // Decorator margins and bounds are removed again on each layout pass of the view.
            DesignerUtility.RemoveDecoratorMargins(designerView);
            DesignerUtility.RemoveDecoratorBounds(designerView);

            if (m_ToolBar != null && designerView != null && PresentationSource.FromVisual(m_ToolBar) != null && PresentationSource.FromVisual(designerView) != null)
            {
                // PointFromScreen at the screen origin gives each element's negated screen
                // position in its own coordinates.
                Point pAdorned = m_ToolBar.PointFromScreen(new Point(0, 0));
                Point pDesignView = designerView.PointFromScreen(new Point(0, 0));

                // A zero result, or equal results for toolbar and view, captures nothing on this
                // pass.
                if ((pAdorned.X == 0 && pAdorned.Y == 0) || (pDesignView.X == pAdorned.X && pDesignView.Y == pAdorned.Y))
                    return;

                // At the first time we get this offset.
                bool bFirstTime = double.IsNaN(m_ToolBar.InitMenuTopLeft_AtDesignTime.X) || double.IsNaN(m_ToolBar.InitMenuTopLeft_AtDesignTime.Y);
                // Computed only while NaN; later passes reuse it until a zoom change resets it.
                if (bFirstTime)
                {
                    pAdorned.X = pAdorned.X * designerView.ZoomLevel;
                    pAdorned.Y = pAdorned.Y * designerView.ZoomLevel;
                    // Example at zoom 1: toolbar at screen (300, 200) gives (−300, −200), view at
                    // (100, 50) gives (−100, −50); the offset is (−100 + 300 − 50, −50 + 200 − 30)
                    // = (150, 120), so arranging the view at (−150, −120) leaves the toolbar 50 by
                    // 30 from its corner.
                    m_ToolBar.InitMenuTopLeft_AtDesignTime = new Point((pDesignView.X - pAdorned.X) - m_dOffsetX, (pDesignView.Y - pAdorned.Y) - m_dOffsetY);
                }
            }

            this.TranslateMenuToLeftTopCorner();
        }

    }
    #endregion Adorner Panel
    //================================================================
}
