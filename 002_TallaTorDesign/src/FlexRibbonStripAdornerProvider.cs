/*
 * Attaches an add-item combo box to a FlexRibbonStrip selected in the designer and keeps it at the
 * strip's trailing edge. Activate records the strip's parent category model, brings the strip to
 * the front, and finds the enclosing FlexRibbonMenu's Designer. It then makes the ribbon panel two
 * model levels up visible and builds the combo box inside an AdornerPanel. The strip's alignment
 * decides whether the combo box sits on the right (horizontal) or at the bottom (vertical).
 * m_dXOffset and m_dYOffset record the applied shift so that size, zoom and item changes can undo
 * it before placing the combo box again. Deactivate, or the strip's Unloaded event, detaches the
 * handlers and destroys the adorner.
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
    /// Control AddMenuItemComboBox position at child element in FlexRibbonStrip.<br />
    /// 自定义Adorner.<br />
    /// 控制在FlexRibbonStrip子元素中的AddMenuItemComboBox元素的位置.<br />
    /// </summary>
    /// <img src="../../TallaTor_Design_Help/Help/Image/CSharpVBUIWPFImplementation/FlexRibbonStripAdornerProvider/Class Diagram.png" />
    class FlexRibbonStripAdornerProvider : TallaTorSelectionAdornerProvider
    {
        /// <summary>
        /// 工具栏对象<br />
        /// Tool bar object<br />
        /// </summary>
        private FlexRibbonStrip m_RibbonStrip;

        /// <summary>
        /// 父元素(分类)元素<br />
        /// parent(category) element<br />
        /// </summary>
        private ModelItem m_ParentCategoryModel;

        /// <summary>
        /// Combination box used to manage different object added to FlexRibbonStrip<br />
        /// 用于管理添加到FlexRibbonStrip元素中的不同元素的组合框<br />
        /// </summary>
        private ComboBox m_AddMenuItemComboBox;

        /// <summary>
        /// Adorner panel. all provice is hosted there.<br />
        /// Adorner panel.用于装载provider中的所有内容.<br />
        /// </summary>
        private AdornerPanel m_AdornerPanel;

        /// <summary>
        /// These two fields hold the last X and Y shifts added to the placement. The reverse step
        /// adds their negatives, and RibbonStrip_AlignmentChanged zeroes them after undoing them.
        /// </summary>
        private double m_dXOffset;
        private double m_dYOffset;

        public FlexRibbonStripAdornerProvider()
        {
        }

        /// <summary>
        /// The adorned model must have a parent, since that parent's Content collection is read
        /// straight away. The parent is also kept in m_ParentCategoryModel so teardown detaches the
        /// same collection.
        /// </summary>
        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            this.m_AdornedControlModel = item;
            // Listens on the parent's content collection, not the strip's own. Deactivate and the
            // Unloaded handler detach this same collection.
            this.m_AdornedControlModel.Parent.Content.Collection.CollectionChanged +=
                new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);

            this.m_ParentCategoryModel = this.m_AdornedControlModel.Parent;

            //Bring item to the front
            DesignerUtil.BringToFront(item);

            // View handlers are attached before the menu lookup, so they stay attached even when
            // no FlexRibbonMenu encloses the strip.
            DesignerView view = GetDesignerView();
            view.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
            view.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

            FlexRibbonMenu oMenu = GetMenu(item);
            if (oMenu == null)
            {
                return;
            }
            // The Designer comes from the enclosing menu, and this provider is recorded as its
            // active adorner provider.
            this.Designer = oMenu.Designer;
            if (this.Designer != null)
            {
                this.Designer.ActiveAdornerProvider = this;
            }
            // A strip already held means setup has run, so the remaining steps are skipped.
            if (this.RibbonStrip != null)
            {
                return;
            }
            // The setter hooks SizeChanged, AlignmentChanged, Unloaded and Items.CollectionChanged
            // on the strip.
            this.RibbonStrip = item.GetCurrentValue() as FlexRibbonStrip;
            if (null == this.RibbonStrip)
            {
                return;
            }

            // UpdateVisibleSubPanel reads the strip's RibbonPanel, so it must follow the
            // assignment above.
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
            // Any change in the parent's content collection, such as a sibling strip being added
            // or removed, redraws the Designer.
            if (null != Designer)
            {
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Builds the combo box as the panel provider does, except that the entry list is the strip
        /// variant and the first offset follows the strip's alignment. The m_AdornerPanel guard
        /// keeps repeated calls from building a second one.
        /// </summary>
        public void CreateAdornerPanel()
        {
            if (null != m_AdornerPanel)
            {
                return;
            }

            //1. Create your widget.
            this.m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();

            m_AddMenuItemComboBox.Visibility = Visibility.Visible;
            m_AddMenuItemComboBox.SelectionChanged +=
                new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

            DesignerUtil.CreateAddItemListForRibbonStrip(m_AddMenuItemComboBox);

            // Sizing runs before m_Placement exists because it only touches the combo box. The
            // position call below needs the placement collection.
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
            // Desired-size placement with stretching turned off lets the combo box's own Width and
            // Height decide its extent.
            m_Placement.SizeRelativeToAdornerDesiredWidth(1, 0);
            // Records the first X or Y offset that later updates undo.
            SetAddMenuItemComboBoxPosition(false);
            
            AdornerPanel.SetPlacements(this.m_AddMenuItemComboBox, this.m_Placement);
        }

        protected void AddMenuItemComboBox_SelectionChanged(Object sender,
            SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 at the end raises this event again, and this guard
            // absorbs that second call.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
            {
                return;
            }

            //用户选中的类型
            String strType = m_AddMenuItemComboBox.SelectedItem.ToString();
            //根据类型获取类型ID
            ITEM_TYPE_ID iItemTypeID = DesignerUtil.GetItemID(strType);

            // Creation can yield null; in that case no item is added and the selection is left as
            // it is.
            ModelItem oItemModel = DesignerUtil.CreateItem(iItemTypeID, this.Context);
            if (null == oItemModel)
            {
                return;
            }

            //只有当我们新创建子元素的父元素与当前选择的元素不一致时才调用ModelParent.Parent方法
            if (oItemModel.Parent != this.m_AdornedControlModel)
            {
                ModelEditingScope oEditScope =
                    DesignerUtility.BeginEdit(this.m_AdornedControlModel);

                ModelParent.Parent(this.Context, this.m_AdornedControlModel,
                    oItemModel);

                DesignerUtility.CompleteAndDispose(oEditScope);
            }
            
            m_AddMenuItemComboBox.SelectedIndex = -1;

            // Only the size is recomputed here. Re-placing is left to Items_CollectionChanged and
            // the size handler.
            SetAddMenuItemComboBoxSize();
            Designer.Refresh();
        }

        /// <summary>
        /// Each part is checked before it is released, so a second call, for example after Unloaded
        /// has already run, only clears Adorners again.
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
        /// Finds the panel two model levels above the strip and returns early when that ancestor is
        /// not a FlexRibbonPanel. If the panel is not yet the Designer's visible sub-panel, it is
        /// added to the owning FlexRibbonMenuTab's Children when missing and then made visible.
        /// </summary>
        protected void ShowParentSubPanel()
        {
            if ((null == m_AdornedControlModel) || (null == m_AdornedControlModel.Parent))
            {
                return;
            }

            ModelItem oParentPanelModelItem = GetParentPanelModelItem();
            FlexRibbonPanel oSubPanel = oParentPanelModelItem.GetCurrentValue() as FlexRibbonPanel;
            if (null == oSubPanel)
            {
                return;
            }

            if ((null != Designer) && (Designer.VisibleSubPanel == oSubPanel))
            {
                return;
            }

            // The panel's model parent is read as the FlexRibbonMenuTab that hosts it.
            ModelItem oMenuModelItem = oParentPanelModelItem.Parent;
            FlexRibbonMenuTab oMenu = oMenuModelItem.GetCurrentValue() as FlexRibbonMenuTab;
            if (!oMenu.Children.Contains(oSubPanel))
            {
                oMenu.Children.Add(oSubPanel);
            }

            if (null != Designer)
            {
                Designer.VisibleSubPanel = oSubPanel;
                Designer.Refresh();
            }
        }

        /// <summary>
        /// Detaches the view handlers and the parent category's collection handler, then destroys
        /// the adorner. Clearing RibbonStrip through its setter unhooks the four strip handlers.
        /// </summary>
        protected override void Deactivate()
        {
            base.Deactivate();

            DesignerView view = GetDesignerView();
            if (null != view)
            {
                view.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
                view.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);                
            }
            if (null != this.m_ParentCategoryModel)
            {
                this.m_ParentCategoryModel.Content.Collection.CollectionChanged -=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);
            }
            DestroyAdornerPanel();

            this.RibbonStrip = null;
        }

        /// <summary>
        /// Returns the nearest FlexRibbonMenu found walking from the model itself up through its
        /// ancestors, or null.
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
        /// 工具栏对象<br />
        /// Tool bar object<br />
        /// </summary>
        private FlexRibbonStrip RibbonStrip
        {
            get
            {
                return m_RibbonStrip;
            }
            // Moves all four subscriptions from the previous strip to the new one. An unchanged
            // value returns early, so no handler is attached twice.
            set
            {
                if (m_RibbonStrip == value)
                {
                    return;
                }

                if (null != m_RibbonStrip)
                {
                    m_RibbonStrip.SizeChanged -=
                        new SizeChangedEventHandler(RibbonStrip_SizeChanged);
                    m_RibbonStrip.AlignmentChanged -=
                        new FlexRibbonStrip.AlignmentChangedEventHandler(
                        RibbonStrip_AlignmentChanged);
                    m_RibbonStrip.Unloaded -=
                        new RoutedEventHandler(RibbonStrip_Unloaded);
                    m_RibbonStrip.Items.CollectionChanged -=
                        new NotifyCollectionChangedEventHandler(Items_CollectionChanged);

                }

                m_RibbonStrip = value;

                if (null != m_RibbonStrip)
                {
                    m_RibbonStrip.SizeChanged +=
                        new SizeChangedEventHandler(RibbonStrip_SizeChanged);
                    m_RibbonStrip.AlignmentChanged +=
                        new FlexRibbonStrip.AlignmentChangedEventHandler(
                        RibbonStrip_AlignmentChanged);
                    m_RibbonStrip.Unloaded += new RoutedEventHandler(RibbonStrip_Unloaded);
                    m_RibbonStrip.Items.CollectionChanged +=
                        new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// Undoes the stored shift, resizes for the current zoom, alignment and item count, then
        /// adds a newly computed shift. Example: a horizontal strip 300 wide with a 32-wide combo
        /// box holds an X offset of 268. After the strip widens to 360, -268 is added, then 328.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

        /// <summary>
        /// Items Collection Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Items_CollectionChanged(Object sender,
            NotifyCollectionChangedEventArgs e)
        {
            //Update FlexRibbonMenu tool item align
            UpdateAddMenuItemComboBox();

            // The tab is found where the strip sits at tab, then panel, then category, then strip.
            // A strip elsewhere, e.g. in a drop-down menu, has no such tab, and none is refreshed.
            ModelItem oParentPanelModelItem = GetParentPanelModelItem();
            ModelItem oMenuModelItem = (null == oParentPanelModelItem) ? null : oParentPanelModelItem.Parent;
            FlexRibbonMenuTab oMenu = (null == oMenuModelItem) ? null : oMenuModelItem.GetCurrentValue() as FlexRibbonMenuTab;
            if (null != oMenu)
            {
                oMenu.Refresh();
            }
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void RibbonStrip_AlignmentChanged(Object sender, AlignmentChangedEventArgs e)
        {
            //align add combo box
            SetAddMenuItemComboBoxPosition(true);
            // Zeroing after the undo makes the next reverse step in UpdateAddMenuItemComboBox add
            // nothing, so the shift just cancelled is not cancelled a second time.
            this.m_dXOffset = 0.0;
            this.m_dYOffset = 0.0;
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void RibbonStrip_Unloaded(Object sender, RoutedEventArgs e)
        {
            // Detaches the parent category's collection handler, destroys the adorner and redraws
            // the Designer. Clearing RibbonStrip at the end also unhooks this Unloaded handler
            // itself.
            this.m_ParentCategoryModel.Content.Collection.CollectionChanged -=
                new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Children_CollectionChanged);

            DestroyAdornerPanel();

            if (null != Designer)
            {
                Designer.Refresh();
            }

            this.RibbonStrip = null;
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void RibbonStrip_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            // A strip resize redraws the Designer, then moves and resizes the combo box.
            if (null != Designer)
            {
                Designer.Refresh();
            }
            UpdateAddMenuItemComboBox();
        }

        protected void SetAddMenuItemComboBoxSize()
        {
            if (null == m_AddMenuItemComboBox)
            {
                return;
            }

            DesignerView oView = GetDesignerView();
            // Zoom is applied as a layout scale so the combo box keeps pace with the design
            // surface.
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(oView.ZoomLevel,
                oView.ZoomLevel);

            // An empty strip lets the combo box cover the whole strip. Otherwise it takes one
            // default button length along the alignment axis and the strip's full extent across
            // it.
            if (this.RibbonStrip.Items.Count() == 0)
            {
                //Fill full space
                m_AddMenuItemComboBox.Width = this.RibbonStrip.Width;
                m_AddMenuItemComboBox.Height = this.RibbonStrip.Height;
                return;
            }
            ALIGNMENT enumAlign = this.RibbonStrip.Alignment;
            switch (enumAlign)
            {
                case ALIGNMENT.HORIZONTAL:
                    m_AddMenuItemComboBox.Width =
                        FlexParameters.DefaultToolBarButtonSize.Width;
                    m_AddMenuItemComboBox.Height = this.RibbonStrip.Height;
                    break;
                case ALIGNMENT.VERTICAL:
                // Any alignment other than horizontal is sized as vertical, whereas the position
                // step below places only the two named alignments.
                default:
                    m_AddMenuItemComboBox.Width = this.RibbonStrip.Width;
                    m_AddMenuItemComboBox.Height =
                        FlexParameters.DefaultToolBarButtonSize.Height;
                    break;
            }
        }

        protected void SetAddMenuItemComboBoxPosition(Boolean bReverse)
        {
            if (null == m_AddMenuItemComboBox)
            {
                return;
            }

            // The reverse branch adds the negated stored X and Y offsets without recomputing them.
            if (bReverse)
            {
                m_Placement.PositionRelativeToContentWidth(0, -m_dXOffset);
                m_Placement.PositionRelativeToContentHeight(0, -m_dYOffset);
                return;
            }
            // The offsets depend on the combo box's size, so SetAddMenuItemComboBoxSize must run
            // before this step.
            ALIGNMENT enumAlign = this.RibbonStrip.Alignment;
            switch (enumAlign)
            {
                case ALIGNMENT.HORIZONTAL:
                    // Horizontal alignment pins the combo box to the right edge. Vertical
                    // alignment pins it to the bottom edge. For example, a strip height of 100
                    // minus a button height of 32 gives a Y offset of 68. Any other alignment
                    // leaves the offsets and placement unchanged.
                    this.m_dXOffset = this.RibbonStrip.Width - m_AddMenuItemComboBox.Width;
                    this.m_dYOffset = 0;
                    m_Placement.PositionRelativeToContentWidth(0, this.m_dXOffset);
                    m_Placement.PositionRelativeToContentHeight(0, 0);
                    break;
                case ALIGNMENT.VERTICAL:
                    this.m_dXOffset = 0;
                    this.m_dYOffset = this.RibbonStrip.Height - m_AddMenuItemComboBox.Height;
                    m_Placement.PositionRelativeToContentWidth(0, 0);
                    m_Placement.PositionRelativeToContentHeight(0, this.m_dYOffset);
                    break;
            }
        }

        /// <summary>
        /// Refreshes the strip, then each direct FlexToolBarBaseButton child; other children are
        /// skipped. m_RibbonStrip must be set.
        /// </summary>
        internal void Refresh()
        {
            m_RibbonStrip.Refresh();
            foreach (UIElement oChildItem in m_RibbonStrip.Children)
            {
                if (oChildItem is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton oButton =
                        oChildItem as FlexToolBarBaseButton;

                    oButton.Refresh();
                }
            }
        }

        protected void UpdateVisibleSubPanel()
        {
            // Hands the Designer the strip's RibbonPanel, or null when no strip is held.
            FlexRibbonPanel oPanel = null;
            if (null != m_RibbonStrip)
            {
                oPanel = m_RibbonStrip.RibbonPanel;
            }
            if (null != Designer)
            {
                Designer.UpdateVisibleSubPanel(oPanel);
            }
        }

        protected void UpdateVisibleSubMenuList()
        {
            // Passes the parent model's FlexDropDownMenu, or null when the parent is something
            // else, to the Designer and to DesignerUtil.RefreshParentMenuPos.
            FlexDropDownMenu oPopupMenu = null;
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

        /// <summary>
        /// Climbs two model levels, strip to category to panel, and returns null when either parent
        /// is missing. Callers check the live type of the result themselves.
        /// </summary>
        protected ModelItem GetParentPanelModelItem()
        {
            if ((null == m_AdornedControlModel) ||
                (null == m_AdornedControlModel.Parent))
            {
                return null;
            }
            ModelItem oParentCategoryModelItem = m_AdornedControlModel.Parent;

            //父元素(panel)的ModelItem
            if ((null == oParentCategoryModelItem) ||
                (null == oParentCategoryModelItem.Parent))
            {
                return null;
            }
            ModelItem oParentPanelModelItem = oParentCategoryModelItem.Parent;

            return oParentPanelModelItem;
        }

        /// <summary>
        /// delegate
        /// </summary>
        /// <param name="sender">sender<br />发送者</param>
        /// <param name="e">Event argument<br />事件参数</param>
        protected void DesignView_ZoomLevelChanged(Object sender, EventArgs e)
        {
            // A zoom change reruns the undo, resize and re-place cycle, so scale and offsets match
            // the new level.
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
            // After each layout pass, decorator margins and bounds are removed from the designer
            // view.
            DesignerView oView = GetDesignerView();
            DesignerUtility.RemoveDecoratorMargins(oView);
            DesignerUtility.RemoveDecoratorBounds(oView);
        }
    }
}
