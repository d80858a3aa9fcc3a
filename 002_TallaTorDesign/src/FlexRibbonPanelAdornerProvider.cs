/*
 * Keeps an add-item combo box attached to a FlexRibbonPanel while that panel is selected in the
 * designer. Activate finds the enclosing FlexRibbonMenu and its Designer, and makes the panel the
 * visible sub-panel of its parent FlexRibbonMenuTab. It then builds an AdornerPanel holding the
 * combo box; picking an entry creates a model item of that type and parents it under the panel.
 * Panel size changes and view zoom changes move and rescale the combo box, with m_dOffset
 * recording the last shift so it can be undone before a new one is applied. Deactivate, or the
 * panel's Unloaded event, detaches the handlers and tears the adorner down.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Features;
using TallaTor.SystemManager;

namespace TallaTor.Design
{
    /// <summary>
    /// Custom adorner.
    /// Control AddMenuItemComboBox position at child element in FlexRibbonPanel.<br />
    /// 自定义Adorner.<br />
    /// 控制在FlexRibbonPanel子元素中的AddMenuItemComboBox元素的位置.<br />
    /// </summary>
    /// <img src="../../TallaTor_Design_Help/Help/Image/CSharpVBUIWPFImplementation/FlexRibbonPanelAdornerProvider/Class Diagram.png" />
    class FlexRibbonPanelAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// ‘Ribbon区’母菜单对象<br />
        /// Parent menu object in 'Ribbon zone'<br />
        /// </summary>
        private FlexRibbonMenuTab m_MenuTab;

        /// <summary>
        /// ‘Ribbon区’子菜单对象<br />
        /// Sub menu object in 'Ribbon zone'<br />
        /// </summary>
        private FlexRibbonPanel m_RibbonPanel;

        /// <summary>
        /// Combination box used to manage different object added to FlexRibbonPanel<br />
        /// 用于管理添加到FlexRibbonPanel元素中的不同元素的组合框<br />
        /// </summary>
        private ComboBox m_AddMenuItemComboBox;

        /// <summary>
        /// Adorner panel. all provice is hosted there.<br />
        /// Adorner panel.用于装载provider中的所有内容.<br />
        /// </summary>
        private AdornerPanel m_AdornerPanel;

        /// <summary>
        /// 偏移量
        /// </summary>
        private double m_dOffset;

        public FlexRibbonPanelAdornerProvider()
        {
        }

        /// <summary>
        /// Order matters here. The Designer must be known before the visible sub-panel and sub-menu
        /// list are updated. m_MenuTab must be set before ShowParentSubPanel, which reads its
        /// Children. Refresh comes last because it walks the panel held in m_RibbonPanel.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            this.m_AdornedControlModel = item;
            // Only models that expose a Children property get the collection handler, so adding or
            // removing a child makes the Designer redraw.
            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection oChildrenModelCollection =
                    m_AdornedControlModel.Properties["Children"].Collection;
                
                oChildrenModelCollection.CollectionChanged +=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }
            DesignerView view = GetDesignerView();
            view.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            view.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            FlexRibbonMenu oMenu = GetMenu(item);
            // Without an enclosing FlexRibbonMenu the method returns here: the collection and view
            // handlers stay attached, but no combo box is built.
            if (oMenu == null)
            {
                return;
            }
            this.Designer = oMenu.Designer;
            if (this.Designer != null)
            {
                this.Designer.ActiveAdornerProvider = this;
            }
            // A panel already held means setup has run for this provider, so the remaining steps
            // are skipped rather than repeated.
            if (this.RibbonPanel != null)
            {
                return;
            }

            // The setter also hooks SizeChanged and Unloaded on the panel. A model whose live
            // value is not a FlexRibbonPanel gets no adorner.
            this.RibbonPanel = item.GetCurrentValue() as FlexRibbonPanel;
            if (null == this.RibbonPanel)
            {
                return;
            }

            // The panel's direct model parent must be a FlexRibbonMenuTab. The tab is then told
            // which panel it holds.
            this.m_MenuTab = item.Parent.GetCurrentValue() as FlexRibbonMenuTab;
            if (null == this.m_MenuTab)
            {
                return;
            }
            this.m_MenuTab.RibbonPanel = this.RibbonPanel;

            UpdateVisibleSubPanel();
            UpdateVisibleSubMenuList();

            ShowParentSubPanel();

            CreateAdornerPanel();

            Refresh();
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        internal void Children_CollectionChanged(Object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // A child added to or removed from the panel's model redraws the Designer.
            if (null != Designer)
            {
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Makes this panel the Designer's visible sub-panel, first adding it to the tab's Children
        /// if it is missing. It relies on m_MenuTab, which Activate sets before calling. It returns
        /// early when the panel is already visible, so the Designer is not refreshed needlessly.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if ((null == m_AdornedControlModel)
                || (null == m_AdornedControlModel.Parent))
            {
                return;
            }
            if (null == this.RibbonPanel)
            {
                return;
            }
            if ((null != Designer) && (Designer.VisibleSubPanel == RibbonPanel))
            {
                return;
            }

            if (!this.m_MenuTab.Children.Contains(this.RibbonPanel))
            {
                this.m_MenuTab.Children.Add(this.RibbonPanel);
            }

            if (null != Designer)
            {
                Designer.VisibleSubPanel = RibbonPanel;
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Removes the handlers Activate added; delegates over the same method and target compare
        /// equal, so the new instances detach the originals. Clearing RibbonPanel also unhooks
        /// SizeChanged and Unloaded, and lets a later Activate set the panel up again.
        /// </summary>
        protected override void Deactivate()
        {
             DesignerView view = GetDesignerView();
            if (null != view)
            {
                view.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
                view.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            }

            if ((null != m_AdornedControlModel) &&
                (m_AdornedControlModel.Properties.Find("Children") != null))
            {
                m_AdornedControlModel.Properties["Children"].Collection.CollectionChanged -=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }

            DestroyAdornerPanel();

            this.RibbonPanel = null;

            base.Deactivate();
        }

        /// <summary>
        /// Walks from the given model up through its ancestors, the model itself included. It
        /// returns the first live value that is a FlexRibbonMenu, or null once the root is passed.
        /// </summary>
        protected FlexRibbonMenu GetMenu(ModelItem modelitem)
        {
            for (ModelItem item = modelitem; item != null; item = item.Parent)
            {
                if (item.GetCurrentValue() is FlexRibbonMenu)
                {
                    return (FlexRibbonMenu)item.GetCurrentValue();
                }
            }
            return null;
        }

        /// <summary>
        /// The guard on m_AdornerPanel means a second call does nothing until DestroyAdornerPanel
        /// clears the field.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (null != m_AdornerPanel)
            {
                return;
            }

            //1. Create your widget.
            this.m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Visibility = Visibility.Visible;
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();

            m_AddMenuItemComboBox.SelectionChanged +=
                new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

            DesignerUtil.CreateAddItemListForRibbonPanel(m_AddMenuItemComboBox);

            // Sizing runs before the placement collection exists because it only touches the combo
            // box. The position step below reads m_Placement, so it must come after the collection
            // is created.
            SetAddMenuItemComboBoxSize();
            //3. Set the placement of the widget.
            m_Placement = new AdornerPlacementCollection();


            //2. Add your widget to the Adorners collection.
            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
            Adorners.Add(m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

            //Update ComboBox position
            m_Placement.SizeRelativeToAdornerDesiredHeight(1, 0);
            // With stretching turned off, these two calls size the adorner to its own desired size
            // (factor 1, no offset), so the Width and Height set on the combo box decide its
            // extent.
            m_Placement.SizeRelativeToAdornerDesiredWidth(1, 0);
            // Stores the first m_dOffset; every later update undoes exactly this value before
            // adding a new one.
            SetAddMenuItemComboBoxPosition(false);

            AdornerPanel.SetPlacements(this.m_AddMenuItemComboBox, this.m_Placement);
        }

        /// <summary>
        /// Resetting SelectedIndex to -1 at the end raises this event again, and the -1 check turns
        /// that second call into a no-op. The combo box is thus cleared and ready for the next
        /// pick.
        /// </summary>
        protected void AddMenuItemComboBox_SelectionChanged(Object sender,
            SelectionChangedEventArgs e)
        {
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
            {
                return;
            }

            // The chosen entry's text maps to an item type ID, and a new model item is created in
            // the designer context. If creation yields null, nothing is added and the selection is
            // left as it is.
            String strType = m_AddMenuItemComboBox.SelectedItem.ToString();
            ITEM_TYPE_ID iItemTypeID = DesignerUtil.GetItemID(strType);

            ModelItem oItemModel = DesignerUtil.CreateItem(iItemTypeID, this.Context);
            if (null == oItemModel)
            {
                return;
            }

            // Reparenting runs inside an editing scope, and is skipped when the new item already
            // belongs to this panel.
            if (oItemModel.Parent != this.m_AdornedControlModel)
            {
                ModelEditingScope oEditScope =
                    DesignerUtility.BeginEdit(this.m_AdornedControlModel);

                ModelParent.Parent(this.Context, this.m_AdornedControlModel,
                    oItemModel);

                DesignerUtility.CompleteAndDispose(oEditScope);
            }

            m_AddMenuItemComboBox.SelectedIndex = -1;

            // Refresh redraws the panel tree. UpdateWidthAndHeight then resizes the panel to its
            // measured size so the new child fits.
            Refresh();
            UpdateWidthAndHeight();  //Update dimession
        }

        /// <summary>
        /// Each part is checked before it is released. A repeated call, for example from both the
        /// Unloaded handler and Deactivate, only clears Adorners again.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (null != m_AdornerPanel)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }
            Adorners.Clear();

            if (null != m_AddMenuItemComboBox)
            {
                m_AddMenuItemComboBox.SelectionChanged -=
                    new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddMenuItemComboBox = null;
            }

            if (null != m_Placement)
            {
                m_Placement.Clear();
                m_Placement = null;
            }
        }

        /// <summary>
        /// ‘Ribbon区’子菜单对象<br />
        /// Sub menu object in 'Ribbon zone'<br />
        /// </summary>
        private FlexRibbonPanel RibbonPanel
        {
            get
            {
                return m_RibbonPanel;
            }
            // Moves the SizeChanged and Unloaded subscriptions from the old panel to the new one.
            // Assigning the same panel returns early, so no handler is added twice.
            set
            {
                if (m_RibbonPanel == value)
                {
                    return;
                }

                if (null != m_RibbonPanel)
                {
                    m_RibbonPanel.SizeChanged -=
                        new SizeChangedEventHandler(RibbonPanel_SizeChanged);
                    m_RibbonPanel.Unloaded -=
                        new RoutedEventHandler(RibbonPanel_Unloaded);
                }

                m_RibbonPanel = value;

                if (null != m_RibbonPanel)
                {
                    m_RibbonPanel.SizeChanged +=
                        new SizeChangedEventHandler(RibbonPanel_SizeChanged);
                    m_RibbonPanel.Unloaded += 
                        new RoutedEventHandler(RibbonPanel_Unloaded);
                }
            }
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void RibbonPanel_Unloaded(Object sender, RoutedEventArgs e)
        {
            // Runs when the panel leaves the visual tree. Setting RibbonPanel to null at the end
            // also removes this Unloaded handler itself.
            if (m_AdornedControlModel.Properties.Find("Children") !=
                null)
            {
                ModelItemCollection oChildrenModelCollection =
                    m_AdornedControlModel.Properties["Children"].Collection;
                
                oChildrenModelCollection.CollectionChanged -=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }
            DestroyAdornerPanel();

            this.RibbonPanel = null;
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void RibbonPanel_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            // A panel resize redraws the Designer, then moves and resizes the combo box to match.
            if (null != Designer)
            {
                Designer.Refresh();
            }
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// Placement terms add up, so the current offset is first cancelled by adding its negative.
        /// The size is then recomputed for the zoom and item count, and a fresh offset is added.
        /// Example: a panel width of 200 and a combo width of 40 give an offset of 160. If the
        /// panel grows to 260, -160 is added, then 220.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

        protected void SetAddMenuItemComboBoxSize()
        {
            if (null == m_AddMenuItemComboBox)
            {
                return;
            }

            DesignerView oView = GetDesignerView();
            // Scales the combo box by the view's zoom level so it stays in proportion with the
            // zoomed design surface.
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(oView.ZoomLevel,
                oView.ZoomLevel);

            // An empty panel lets the combo box span the full panel width. Once the panel has
            // items, it narrows to one default toolbar button width. Its height follows the
            // panel's height in both cases.
            if (this.RibbonPanel.Items.Count() == 0)
            {
                m_AddMenuItemComboBox.Width = this.RibbonPanel.Width;
            }
            else
            {
                m_AddMenuItemComboBox.Width = FlexParameters.DefaultToolBarButtonSize.Width;
            }

            m_AddMenuItemComboBox.Height = this.RibbonPanel.Height;
        }

        /// <summary>
        /// With bReverse true, the stored offset is negated and nothing is recomputed. Otherwise
        /// the offset is recalculated so the combo box's right edge meets the panel's right edge.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(Boolean bReverse)
        {
            if (null == m_AddMenuItemComboBox)
            {
                return;
            }
            if (bReverse)
            {
                m_Placement.PositionRelativeToContentWidth(0, -m_dOffset);
                m_Placement.PositionRelativeToContentHeight(0, 0);
                return;
            }

            // The offset depends on the combo box width, so SetAddMenuItemComboBoxSize must run
            // before this step.
            m_dOffset = this.RibbonPanel.Width - m_AddMenuItemComboBox.Width;
            m_Placement.PositionRelativeToContentWidth(0, m_dOffset);
            m_Placement.PositionRelativeToContentHeight(0, 0);
        }

        /// <summary>
        /// Refreshes the panel, then each FlexRibbonCategory child, each FlexRibbonStrip inside
        /// those, and each FlexToolBarBaseButton inside the strips. Children of other types are
        /// skipped. m_RibbonPanel must be non-null.
        /// </summary>
        internal void Refresh()
        {
            m_RibbonPanel.Refresh();

            foreach (UIElement oChildItem in this.m_RibbonPanel.Children)
            {
                if (oChildItem is FlexRibbonCategory)
                {
                    FlexRibbonCategory oCategory = oChildItem as FlexRibbonCategory;
                    oCategory.Refresh();
                    foreach (UIElement oStripChildItem in oCategory.Children)
                    {
                        if (oStripChildItem is FlexRibbonStrip)
                        {
                            FlexRibbonStrip oStrip = oStripChildItem as FlexRibbonStrip;
                            oStrip.Refresh();
                            foreach (UIElement oItemChildItem in oStrip.Children)
                            {
                                if (oItemChildItem is FlexToolBarBaseButton)
                                {
                                    FlexToolBarBaseButton oButton =
                                        oItemChildItem as FlexToolBarBaseButton;

                                    oButton.Refresh();
                                }
                            }
                        }
                    }
                }
            }
        }

        protected void UpdateVisibleSubPanel()
        {
            // Tells the Designer which panel is current; without a Designer nothing happens.
            if (null != Designer)
            {
                Designer.UpdateVisibleSubPanel(this.m_RibbonPanel);
            }
        }

        protected void UpdateVisibleSubMenuList()
        {
            FlexDropDownMenu oPopupMenu = null;
            // Uses the parent model's live value when it is a FlexDropDownMenu, and null
            // otherwise. The Designer and DesignerUtil.RefreshParentMenuPos receive that value
            // either way.
            if ((null != m_AdornedControlModel) &&
                (null != m_AdornedControlModel.Parent))
            {
                if (m_AdornedControlModel.Parent.GetCurrentValue() is FlexDropDownMenu)
                {
                    oPopupMenu = (m_AdornedControlModel.Parent.GetCurrentValue() as FlexDropDownMenu);
                }
            }
            if (null != Designer)
            {
                Designer.UpdateVisibleSubMenuList(oPopupMenu);
            }

            DesignerUtil.RefreshParentMenuPos(oPopupMenu);
        }

        protected void UpdateWidthAndHeight()
        {
            if (null == this.m_RibbonPanel)
            {
                return;
            }

            // Applies the panel's own MeasureSize result as its Width and Height, skipping an
            // empty size. The change can reach RibbonPanel_SizeChanged, which re-places the combo
            // box.
            Size oDesiredSize = this.m_RibbonPanel.MeasureSize();
            if (!oDesiredSize.IsEmpty)
            {
                this.m_RibbonPanel.Width = oDesiredSize.Width;
                this.m_RibbonPanel.Height = oDesiredSize.Height;
            }
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void DesignView_ZoomLevelChanged(Object sender, EventArgs e)
        {
            // A zoom change reruns the undo, resize and re-place cycle, so the combo box's scale
            // and offset match the new level.
            DesignerView oView = GetDesignerView();
            if (null == oView)
            {
                return;
            }
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void DesignView_LayoutUpdated(Object sender, EventArgs e)
        {
            // After each layout pass of the designer view, decorator margins and bounds are
            // stripped from it.
            DesignerView oView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(oView);
            DesignerUtility.RemoveDecoratorBounds(oView);
        }
    }
}
