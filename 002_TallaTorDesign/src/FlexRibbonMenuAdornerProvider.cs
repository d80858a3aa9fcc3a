/*
 * Drives design-time editing of a FlexRibbonMenu. When the menu becomes the primary selection,
 * Activate hooks the designer view and menu events, and on the menu's first activation it syncs
 * the model size, strips non-TallaTor children and attaches a TallaTorDesigner. An adorner panel
 * carries a combo box whose selection creates a new item and parents it under the menu model.
 * Layout passes record the menu's initial top-left inside the designer view, and
 * TranslateMenuToLeftTopCorner re-arranges the whole view at the negated point so the menu sits at
 * the corner. Zoom changes clear that point so it is measured again, and Menu_Unloaded removes the
 * handlers and the panel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TallaTor;
using TallaTor.SystemManager;

using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;

using Microsoft.Windows.Design.Metadata;

namespace TallaTor.Design
{
    /// <summary>
    /// Shows its adorners only while the menu is the primary selection; only one provider per menu
    /// is kept active through Designer.ActiveAdornerProvider.
    /// </summary>
    internal class FlexRibbonMenuAdornerProvider : PrimarySelectionAdornerProvider
    {
        private FlexRibbonMenu m_Menu;
        /// <summary>
        /// Non-null means the event handlers are hooked; Menu_Unloaded sets it back to null so a
        /// later Activate hooks them again.
        /// </summary>
        private ModelItem m_AdornedControlModel;
        private ComboBox m_AddMenuItemComboBox;
        private AdornerPanel m_AdornerPanel;
        /// <summary>
        /// Placement terms for the combo box; SetAddMenuItemComboBoxPosition keeps adding terms to
        /// it, so it must exist before that is called.
        /// </summary>
        private AdornerPlacementCollection m_Placement;

        private double m_dOffsetX = 50.0; // 원래 위치로돌아가게 기본으로 잡아놓는 offset. 이과정이 있어야 실제 디자인 사이즈 대로 컨트롤이 잡힌다.
        /// <summary>
        /// Subtracted together with m_dOffsetX from the recorded top-left in
        /// DesignView_LayoutUpdated.
        /// </summary>
        private double m_dOffsetY = 30.0;

        /// <summary>
        /// NaN means the combo box has not been positioned yet for the current panel;
        /// DestroyAdornerPanel resets it to NaN.
        /// </summary>
        private double m_dOffset = Double.NaN; // 에드 오너 패널의 포지션이 변경 될때 자동으로 변하는 오프셋.

        public FlexRibbonMenuAdornerProvider()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            if(this.Context == null)
                return;

            // 실제 컨트롤.
            m_Menu = item.GetCurrentValue() as FlexRibbonMenu;
            // Handlers are hooked only once per load of the menu, so repeated selection does not
            // stack duplicate subscriptions.
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
                m_AdornedControlModel.Root.PropertyChanged += new PropertyChangedEventHandler(Root_PropertyChanged);

                // GetDesignerView reads m_AdornedControlModel, so it must be assigned first or
                // this returns null.
                DesignerView View = GetDesignerView();
                View.Unloaded += new RoutedEventHandler(DesignView_Unloaded);

                View.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);

                View.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);
                View.SizeChanged += new SizeChangedEventHandler(DesignView_SizeChanged);

                // A null Designer marks the first activation for this menu instance. Size sync
                // and child cleanup happen only then.
                if (m_Menu.Designer == null)
                {
                    Size designSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);
                    // The model is written only when the design size differs, which avoids a
                    // needless model edit.
                    if (designSize.Width != m_Menu.Width || designSize.Height != m_Menu.Height)
                        DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);

                    // Find returns null when the model has no Children property, and cleanup is
                    // then skipped.
                    if (m_AdornedControlModel.Properties.Find("Children") != null)
                    {
                        ModelItemCollection citems = m_AdornedControlModel.Properties["Children"].Collection;
                        DesignerUtil.DeleteAllNonTallaTorItems(citems);
                    }

                    // On this first pass the recorded top-left is usually still NaN, so this
                    // returns early; the real shift comes from the first DesignView_LayoutUpdated.
                    TranslateMenuToLeftTopCorner();
                    // Assigning Designer marks the menu as set up, so later activations skip the
                    // block above.
                    m_Menu.Designer = new TallaTorDesigner(m_Menu);
                }

                // 코드에서 로딩될때가 아니라, 디자이너에서 작업 해 줄때만 실행 되도록.
                m_Menu.Unloaded += new RoutedEventHandler(Menu_Unloaded);
                m_Menu.SizeChanged += new SizeChangedEventHandler(Menu_SizeChanged);
            }

            // Every activation starts with no sub menu or sub panel shown.
            if (m_Menu != null && m_Menu.Designer != null)
            {
                m_Menu.Designer.UpdateVisibleSubMenuList(null);
                m_Menu.Designer.UpdateVisibleSubPanel(null);
                m_Menu.Designer.VisibleSubMenus.Clear();
                m_Menu.Designer.VisibleSubPanel = null;
            }

            // The previously active provider is deactivated before a new panel is built; it can be
            // this same instance when it is activated again.
            if (m_Menu.Designer != null && m_Menu.Designer.ActiveAdornerProvider != null)
            {
                if (m_Menu.Designer.ActiveAdornerProvider is FlexRibbonMenuAdornerProvider)
                    ((FlexRibbonMenuAdornerProvider)m_Menu.Designer.ActiveAdornerProvider).Deactivate();
            }

            // Returns early if a panel already exists, so reactivation does not add a second combo
            // box.
            CreateAdornerPanel();

            // Recorded so the next activation can deactivate this provider.
            m_Menu.Designer.ActiveAdornerProvider = (PrimarySelectionAdornerProvider)this;

            m_Menu.InvalidateVisual();
        }

        /// <summary>
        /// Also called from Menu_Unloaded, where it must run before m_AdornedControlModel is
        /// cleared, or GetDesignerView returns null and the handlers stay attached.
        /// </summary>
        protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;

            // Removing a new delegate works because delegates compare equal by target and method.
            designerView.Unloaded -= new RoutedEventHandler(DesignView_Unloaded);

            designerView.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);

            designerView.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            designerView.SizeChanged -= new SizeChangedEventHandler(DesignView_SizeChanged);
        }

        protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TranslateMenuToLeftTopCorner();
        }

        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView View = GetDesignerView();
            if (View == null)
                return;

            // Clearing the point forces DesignView_LayoutUpdated to measure it again at the new
            // zoom level.
            m_Menu.InitMenuTopLeft_AtDesignTime = new Point(Double.NaN, Double.NaN);
            UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// The reverse call cancels the old width term, the size is updated, and the forward call
        /// subtracts the new width, so the net offset always uses the current width.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();

            SetAddMenuItemComboBoxPosition(false);
        }

        protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A change from 0x0 is the first layout of the menu, not a user resize, so the model
            // is left alone.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
                return;

            // Writes the control's new size back to the model so the saved markup follows the
            // rendered size.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);

            UpdateAddMenuItemComboBox();
            TranslateMenuToLeftTopCorner();
        }

        protected void Menu_Unloaded(object sender, RoutedEventArgs e)
        {
            // The panel is destroyed even when the handlers are already detached.
            DestroyAdornerPanel();

            if (m_AdornedControlModel != null)
            {
                m_Menu.Unloaded -= new RoutedEventHandler(Menu_Unloaded);
                m_Menu.SizeChanged -= new SizeChangedEventHandler(Menu_SizeChanged);
                m_AdornedControlModel.Root.PropertyChanged -= new PropertyChangedEventHandler(Root_PropertyChanged);
                DesignView_Unloaded(sender, e);
                m_AdornedControlModel = null;
            }
        }

        protected void TranslateMenuToLeftTopCorner()
        {
            // Each guard below returns without moving the view: NaN size, no model, no view, a
            // zero view or actual size, or an unrecorded top-left.
            if (m_Menu == null || Double.IsNaN(m_Menu.Width) || Double.IsNaN(m_Menu.Height))
                return;

            if (m_AdornedControlModel == null)
                return;

            DesignerView View = GetDesignerView();
            if (View == null)
                return;

            // ActualWidth and ActualHeight come from the computed model values, which are zero
            // before the first layout.
            double dActualWidth = (Double)(m_AdornedControlModel.Properties["ActualWidth"].ComputedValue);
            double dActualHeight = (Double)(m_AdornedControlModel.Properties["ActualHeight"].ComputedValue);

            Size szView = DesignerUtil.GetViewArrangeSize(View);
            if (szView.Width == 0 || szView.Height == 0 || dActualWidth == 0 || dActualHeight == 0)
                return;

            // 모델에서 위치를 얻어오고,
            // 실제 내용이 들어있는 곳으로 모델 이미지를 최대한 정확하게 위치시킨다.
            if (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) || Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y))
                return;

            // Queues a new arrange and render pass for the view alongside the direct Arrange
            // below.
            View.InvalidateArrange();
            View.InvalidateVisual();

            // Arranging the whole designer view at the negated recorded point moves the design
            // surface so the menu lands at the top-left corner. The view keeps its own size.
            View.Arrange(new Rect(new Point(-m_Menu.InitMenuTopLeft_AtDesignTime.X, -m_Menu.InitMenuTopLeft_AtDesignTime.Y), szView));
        }

        protected override void Deactivate()
        {
            // Hides any open sub panel before the base class removes the adorners.
            if (m_Menu != null && m_Menu.Designer != null)
            {
                m_Menu.Designer.UpdateVisibleSubPanel(null);
            }

            base.Deactivate();
        }

        // 메뉴 바 모델 파트만 가져오기
        protected ModelItem GetModelItem(DependencyObject item)
        {
            // Returns null for a null element or a model with no view.
            if (item == null)
            {
                return null;
            }

            if (m_AdornedControlModel == null|| m_AdornedControlModel.View == null)
            {
                return null;
            }

            // Searches the menu itself first, then its direct children, then lets DesignerUtility
            // search the children collection.
            if (m_AdornedControlModel.GetCurrentValue() == item)
            {
                return m_AdornedControlModel;
            }

            if (m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection citems = m_AdornedControlModel.Properties["Children"].Collection;
                foreach (var mi in citems)
                {
                    if (mi.GetCurrentValue() == item)
                    {
                        return mi;
                    }
                }

                return DesignerUtility.GetModelItem(item, citems);
            }
            return null;
        }

        // 메뉴 바 모델 뷰 얻어오기
        internal DesignerView GetDesignerView()
        {
            // Returns null when no model or root instance exists; otherwise the view is resolved
            // from the root's live instance.
            if (m_AdornedControlModel == null || m_AdornedControlModel.Root == null || m_AdornedControlModel.Root.GetCurrentValue() == null)
                return null;

            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }
        #region 컨테이너

        public void CreateAdornerPanel()
        {
            // Repeated calls keep a single panel; it is rebuilt only after DestroyAdornerPanel
            // sets it to null.
            if (m_AdornerPanel != null || Context == null)
            {
                return;
            }

            #region AddMenuItem Components
            {
                m_AddMenuItemComboBox = new ComboBox();
                m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();

                m_AddMenuItemComboBox.Visibility = Visibility.Visible;

                m_AddMenuItemComboBox.Width = FlexParameters.DefaultToolBarButtonSize.Width;
                // Matches the menu bar height so the combo box lines up with the bar.
                m_AddMenuItemComboBox.Height = m_Menu.Height;

                m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

                DesignerUtil.CreateAddItemListForRibbonMenu(m_AddMenuItemComboBox);

                // Applies the zoom scale and the empty-menu width before the panel is placed.
                SetAddMenuItemComboBoxSize();
            }
            #endregion

            #region Panel Components
            m_Placement = new AdornerPlacementCollection();
            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);

            Adorners.Add(m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

            // The combo box is sized at 1.0 times its own desired size with no extra offset.
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);

            // m_dOffset is NaN here, so this first call anchors the combo box at the right edge of
            // the content.
            SetAddMenuItemComboBoxPosition(false);

            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
            #endregion
        }

        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 below raises this event again, and this guard ends that
            // second call.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
                return;

            // The item's text is mapped to a type id, which selects the kind of item to create.
            string sItemInfo = m_AddMenuItemComboBox.SelectedItem.ToString();
            ITEM_TYPE_ID ItemTypeID = DesignerUtil.GetItemID(sItemInfo);

            ModelItem modelItem = DesignerUtil.CreateItem(ItemTypeID, Context);
            // Reset before the null check so the combo box always returns to an empty selection.
            m_AddMenuItemComboBox.SelectedIndex = -1;

            if (modelItem == null)
                return;

            // model의 root(컨트롤 테이블) 하위 아이템이 아닐때만 하위 아이템으로 넣는다.
            if (modelItem.Parent != m_AdornedControlModel)
            {
                {
                    ModelEditingScope editScope = DesignerUtility.BeginEdit(m_AdornedControlModel);
                    ModelParent.Parent(Context, m_AdornedControlModel, modelItem);

                    DesignerUtility.CompleteAndDispose(editScope);
                }
            }

            // The model size is rewritten from the menu after the add, and the combo box is moved
            // for the new layout.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);
            UpdateAddMenuItemComboBox();
        }

        // 컨테이너 볼륨이 늘어나지 않도록 아래 두 함수에서 체크.
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }

            // Removes every adorner this provider registered, not only the panel.
            Adorners.Clear();

            if (m_AddMenuItemComboBox != null)
            {
                m_AddMenuItemComboBox = null;
            }

            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            }

            // Resetting to NaN makes the next panel's first positioning use the right-edge factor
            // again.
            m_dOffset = Double.NaN;
        }

        internal ComboBox AddMenuItemComboBox
        {
            get { return m_AddMenuItemComboBox; }
        }

        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddMenuItemComboBox == null)
                return;

            DesignerView View = GetDesignerView();
            // A LayoutTransform keeps the combo box at the zoom scale of the design surface.
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(View.ZoomLevel, View.ZoomLevel);

            // With no items the combo box covers the whole bar; otherwise it is one toolbar button
            // wide.
            if (m_Menu.Items.Count() == 0)
            {
                m_AddMenuItemComboBox.Width = m_Menu.Width;
                m_AddMenuItemComboBox.Height = m_Menu.Height;
            }
            else
            {
                m_AddMenuItemComboBox.Width = FlexParameters.DefaultToolBarButtonSize.Width;
                m_AddMenuItemComboBox.Height = m_Menu.Height;
            }
        }

        /// <summary>
        /// Placement terms add up. With a 40-wide box, the first call adds (1.0, -40), so the box
        /// sits inside the right end of the content. If the menu then empties and the width becomes
        /// 200, the reverse call adds (0, +40), the forward call adds (0, -200), and the net is
        /// content width minus 200.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            if (m_AddMenuItemComboBox == null)
                return;

            // offset을 버튼 사이즈 만큼 증가시키고 감소시킨다.
            bool bFirstCall = Double.IsNaN(m_dOffset);

            m_dOffset = m_AddMenuItemComboBox.Width;
            m_Placement.PositionRelativeToContentWidth((bFirstCall == true) ? 1.0 : 0.0, bReverse == true ? m_dOffset : -m_dOffset);
            m_Placement.PositionRelativeToContentHeight(0.0, 0.0);
        }
        #endregion

        #region Model Callback
        protected void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the size properties and their design-time counterparts.
            if (e.PropertyName == "Height" || e.PropertyName == "Width" || e.PropertyName == "DesignProperties.DesignHeight" || e.PropertyName == "DesignProperties.DesignWidth")
            {
                UpdateWidthAndHeight();
            }
        }

        // The actual size is determine at render time so may changed after coercion
        protected void UpdateWidthAndHeight()
        {
            if (m_Menu == null)
                return;
            // Only the control's Width and Height are set; an empty measured size leaves them
            // unchanged.
            Size size = m_Menu.MeasureSize();

            if (!size.IsEmpty)
            {
                m_Menu.Width = size.Width;
                m_Menu.Height = size.Height;
            }
        }

        protected void UpdateItemWidthAndHeight(ModelItem modelItem)
        {
            // Applies only to toolbar buttons; the size is measured left-docked, then written to
            // both the control and its model.
            if (modelItem == null)
                return;

            FlexToolBarBaseButton baseButtonItem = modelItem.GetCurrentValue() as FlexToolBarBaseButton;
            if (baseButtonItem == null)
                return;

            // 메뉴에 들어있는 것들이 모두 아이콘 전용 버튼이라는 전제 하에서만 작동한다.
            Size size = baseButtonItem.MeasureSize(false, FLEX_DOCKING_ALIGN.LEFT);
            if (!size.IsEmpty)
            {
                baseButtonItem.Width = size.Width;
                baseButtonItem.Height = size.Height;
                SetItemWidthAndHeight(modelItem, baseButtonItem.Width, baseButtonItem.Height);
            }
        }

        public void SetItemWidthAndHeight(ModelItem modelItem, double dWidth, double dHeight)
        {
            if (modelItem == null)
                return;

            // Both writes share one editing scope, so they form a single model change.
            using (ModelEditingScope scope = DesignerUtility.BeginEdit(modelItem))
            {
                ModelProperty wp = modelItem.Properties["Width"];
                ModelProperty hp = modelItem.Properties["Height"];

                wp.SetValue(dWidth);
                hp.SetValue(dHeight);

                DesignerUtility.CompleteAndDispose(scope);
            }
        }

        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView View = GetDesignerView();
            // Decorator margins and bounds are removed on every layout pass, before the menu is
            // located.
            DesignerUtility.RemoveDecoratorMargins(View);
            DesignerUtility.RemoveDecoratorBounds(View);

            // PointFromScreen throws for a visual with no presentation source, so both elements
            // must be connected first.
            if (m_Menu != null && View != null && PresentationSource.FromVisual(m_Menu) != null && PresentationSource.FromVisual(View) != null)
            {
                // Each point is the screen origin in that element's coordinates, which is the
                // negation of the element's screen position.
                Point AccuMenuPoint = m_Menu.PointFromScreen(new Point(0, 0));
                Point AccuDesignViewPoint = View.PointFromScreen(new Point(0, 0));

                // A menu whose top-left is at the screen origin is skipped, and so is one that
                // shares its top-left with the view.
                if (AccuMenuPoint.X == 0 && AccuMenuPoint.Y == 0)
                    return;

                // 바가 오리진보다 아래에 위치할 경우겠지.
                if (AccuDesignViewPoint.X == AccuMenuPoint.X && AccuDesignViewPoint.Y == AccuMenuPoint.Y)
                    return;

                // The top-left is recorded only when it is unset, at first load or after a zoom
                // change. With zoom 1, the view at screen (100,100) and the menu at (150,130), it
                // gives (-100+150-50, -100+130-30) = (0,0).
                bool bForceUpdate = (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) || Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y));
                if (bForceUpdate)
                {
                    AccuMenuPoint.X = AccuMenuPoint.X * View.ZoomLevel;
                    AccuMenuPoint.Y = AccuMenuPoint.Y * View.ZoomLevel;

                    m_Menu.InitMenuTopLeft_AtDesignTime = new Point(AccuDesignViewPoint.X - AccuMenuPoint.X - m_dOffsetX, AccuDesignViewPoint.Y - AccuMenuPoint.Y - m_dOffsetY);
                }
            }

            // 이게 호출되면 다시 디자이너를 벗어나면서 되돌리는 현상이 생긴다.
            TranslateMenuToLeftTopCorner();
        }
        #endregion
    }
}
