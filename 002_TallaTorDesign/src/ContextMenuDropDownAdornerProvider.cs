/*
 * Design-time adorner provider for a ContextMenuDropDown that, once the menu is the primary
 * selection, hooks model, designer-view and menu events and shows a combo box adorner for adding
 * items. On the first activation of a menu instance it syncs the model size, strips non-TallaTor
 * children and attaches a TallaTorDesigner. Picking a combo entry creates the item, moves it under
 * the adorned model if needed and resizes. Layout, size and zoom events measure a top-left offset
 * once per zoom level and re-arrange the designer view by it. Menu_Unloaded and
 * DesignView_Unloaded remove the handlers that Activate attached.
 */
using System;
using System.Windows;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using TallaTor.SystemManager;
using Microsoft.Windows.Design.Metadata;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Windows.Design.Services;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace TallaTor.Design
{
    class ContextMenuDropDownAdornerProvider : PrimarySelectionAdornerProvider
    {
        /// <summary>
        /// Set on the first Activate and cleared in Menu_Unloaded; while it is non-null the event
        /// handlers are attached, so later Activate calls do not subscribe again.
        /// </summary>
        private ModelItem m_AdornedControlModel = null;
        private ComboBox m_AddMenuItemComboBox = null;

        private ContextMenuDropDown m_Menu = null;
        private AdornerPanel m_AdornerPanel = null;
        private AdornerPlacementCollection m_Placement = null;

        /// <summary>
        /// Margins subtracted from the measured menu-to-view offset in DesignView_LayoutUpdated;
        /// because TranslateMenuToLeftTopCorner arranges at the negated point, they shift the
        /// arranged view by +50 in X and +30 in Y.
        /// </summary>
        private double m_dOffsetX = 50;
        private double m_dOffsetY = 30;
        /// <summary>
        /// NaN means the combo box has not been positioned since the panel was created; after that
        /// it holds the combo height used as the vertical placement offset.
        /// </summary>
        private double m_dOffset = double.NaN;

        public ContextMenuDropDownAdornerProvider()
        {
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            // Without a design context no adorner can be built, so the method returns before
            // m_Menu is even read.
            if (this.Context == null)
            {
                return;
            }

            // The code after this dereferences m_Menu without a null check, so it relies on the
            // selected item being a ContextMenuDropDown.
            m_Menu = item.GetCurrentValue() as ContextMenuDropDown;

            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
                m_AdornedControlModel.Root.PropertyChanged += Root_PropertyChanged;

                DesignerView dv = GetDesignerView();
                dv.Unloaded += DesignView_Unloaded;
                dv.LayoutUpdated += DesignView_LayoutUpdated;
                dv.ZoomLevelChanged += DesignView_ZoomLevelChanged;
                dv.SizeChanged += new SizeChangedEventHandler(DesignView_SizeChanged);

                // A null Designer marks the first design-time setup of this menu instance;
                // assigning the designer at the end makes this block run only once per instance.
                if (m_Menu.Designer == null)
                {
                    // ActualWidth and ActualHeight are zero until the Menu is rendered (the Layout mechanism is run),
                    // so we need to update the Width and Height after the menu is loaded
                    Size menuDesignSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);
                    if ((menuDesignSize.Width != m_Menu.Width) || (menuDesignSize.Height != m_Menu.Height))
                    {
                        DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);
                    }



                    // Find guards models that have no Children property before the indexer is
                    // used.
                    if (m_AdornedControlModel.Properties.Find("Children") != null)
                    {
                        ModelItemCollection itemCollection = m_AdornedControlModel.Properties["Children"].Collection;
                        TallaTor.Design.DesignerUtil.DeleteAllNonTallaTorItems(itemCollection);
                    }
                    
                    TranslateMenuToLeftTopCorner();

                    m_Menu.Designer = new TallaTorDesigner(m_Menu);
                }

                m_Menu.SizeChanged += Menu_SizeChanged;
                m_Menu.Unloaded += Menu_Unloaded;
            }

            // The menu might have been re-displayed due to selection or deselection
            // Always recompute the submenus when it is displayed
            if (m_Menu != null && m_Menu.Designer != null)
            {
                m_Menu.Designer.UpdateVisibleSubMenuList(null);
                m_Menu.Designer.VisibleSubMenus.Clear();
            }

            // If this same instance is the active provider, Deactivate destroys its panel here and
            // CreateAdornerPanel then builds a fresh one.
            if (m_Menu.Designer != null && m_Menu.Designer.ActiveAdornerProvider != null &&
                m_Menu.Designer.ActiveAdornerProvider is ContextMenuDropDownAdornerProvider)
            {
                ((ContextMenuDropDownAdornerProvider)(m_Menu.Designer.ActiveAdornerProvider)).Deactivate();
            }

            // CreateAdornerPanel returns early while a panel or combo box still exists.
            CreateAdornerPanel();
            m_Menu.Designer.ActiveAdornerProvider = this;
            m_Menu.InvalidateVisual();
        }

        /// <summary>
        /// The reverse pass adds +m_dOffset to balance the -m_dOffset term added for the old
        /// height, then the size is updated and the final pass adds the term for the new height;
        /// for example, an old height of 20 and a new one of 24 add +20 and then -24.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

        protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
        {
            DesignerView dv = GetDesignerView();

            if (dv == null)
            {
                return;
            }


            dv.Unloaded -= DesignView_Unloaded;
            dv.LayoutUpdated -= new global::System.EventHandler(DesignView_LayoutUpdated);
            dv.ZoomLevelChanged -= DesignView_ZoomLevelChanged;
            dv.SizeChanged -= new SizeChangedEventHandler(DesignView_SizeChanged);
        }

        protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first layout pass, growing from 0 by 0, is ignored, so only real resizes are
            // written back to the model and move the combo box.
            if ((e.PreviousSize.Width == 0) && (e.PreviousSize.Height == 0))
            {
                return;
            }

            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);
            UpdateAddMenuItemComboBox();
            TranslateMenuToLeftTopCorner();
        }

        public void CreateAdornerPanel()
        {
            // Prevents a second adorner panel from being added while one is already in Adorners.
            if (this.m_AdornerPanel != null || this.Context == null || this.m_AddMenuItemComboBox != null)
            {
                return;
            }

            m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
            m_AddMenuItemComboBox.SelectionChanged += AddMenuItemComboBox_SelectionChanged;

            DesignerUtil.CreateAddItemListForDropDownButton(m_AddMenuItemComboBox);
            SetAddMenuItemComboBoxSize();

            m_Placement = new AdornerPlacementCollection();

            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
            this.Adorners.Add(m_AdornerPanel);

            // Stretch with size relative to the desired size at factor 1.0 makes the combo box
            // take its own desired width and height.
            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.Stretch);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.Stretch);
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0.0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0.0);
            SetAddMenuItemComboBoxPosition(false);

            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
        }

        protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 after creating an item raises SelectionChanged again;
            // this guard ignores that inner call.
            if (m_AddMenuItemComboBox.SelectedIndex == -1)
            {
                return;
            }


            // The selected entry's text is mapped to an item type ID, and CreateItem builds the
            // model item in the design context.
            string csMenuItemName = m_AddMenuItemComboBox.SelectedItem.ToString();
            ITEM_TYPE_ID menuItemID = TallaTor.Design.DesignerUtil.GetItemID(csMenuItemName);
            ModelItem createdMenuItem = TallaTor.Design.DesignerUtil.CreateItem(menuItemID, this.Context);
            this.m_AddMenuItemComboBox.SelectedIndex = -1;

            if (createdMenuItem == null)
            {
                return;
            }

            // Check to see if the menu was added to the root Children collection
            if (createdMenuItem.Parent != m_AdornedControlModel)
            {
                ModelEditingScope scope = DesignerUtility.BeginEdit(m_AdornedControlModel);
                ModelParent.Parent(this.Context, m_AdornedControlModel, createdMenuItem);
                DesignerUtility.CompleteAndDispose(scope);
            }

            // Adding an item can change the combo height, for example from
            // EmptyToolItemContainerSize to LineHeight on the first item, so the model size and
            // combo position are refreshed.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);
            UpdateAddMenuItemComboBox();
        }

        public void DestroyAdornerPanel()
        {
            if (this.m_AdornerPanel != null)
            {
                this.m_AdornerPanel.Children.Clear();
                this.m_AdornerPanel = null;
            }

            // Adorners is cleared even when no panel was created.
            this.Adorners.Clear();

            if (this.m_AddMenuItemComboBox != null)
            {
                this.m_AddMenuItemComboBox.SelectionChanged -= AddMenuItemComboBox_SelectionChanged;
                this.m_AddMenuItemComboBox = null;
            }

            if (this.m_Placement != null)
            {
                this.m_Placement.Clear();
                this.m_Placement = null;
                // Resetting to NaN makes the next first positioning use the initial 1.0
                // content-height factor again.
                this.m_dOffset = double.NaN;
                
            }
        }

        protected void Menu_Unloaded(object sender, RoutedEventArgs e)
        {
            DestroyAdornerPanel();

            // Handlers are removed only if Activate attached them; DesignView_Unloaded runs before
            // the model is cleared because GetDesignerView needs m_AdornedControlModel.
            if (this.m_AdornedControlModel != null)
            {
                this.m_Menu.Unloaded -= Menu_Unloaded;
                this.m_Menu.SizeChanged -= Menu_SizeChanged;
                this.m_AdornedControlModel.Root.PropertyChanged -= Root_PropertyChanged;
                DesignView_Unloaded(sender, e);
                this.m_AdornedControlModel = null;
            }
        }

        protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TranslateMenuToLeftTopCorner();
        }

        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView dv = GetDesignerView();

            if (dv == null)
            {
                return;
            }

            // A NaN top-left makes the next DesignView_LayoutUpdated measure again at the new
            // zoom; until then TranslateMenuToLeftTopCorner does nothing.
            m_Menu.InitMenuTopLeft_AtDesignTime = new Point(Double.NaN, Double.NaN);
            UpdateAddMenuItemComboBox();
        }

        internal void TranslateMenuToLeftTopCorner()
        {
            if (m_Menu == null || Double.IsNaN(m_Menu.Width) || Double.IsNaN(m_Menu.Height))
            {
                return;
            }

            if (m_AdornedControlModel == null)
            {
                return;
            }

            DesignerView dv = GetDesignerView();

            if (dv == null)
            {
                return;
            }


            double dMenuWidth = (double)m_AdornedControlModel.Properties["ActualWidth"].ComputedValue;
            double dMenuHeight = (double)m_AdornedControlModel.Properties["ActualHeight"].ComputedValue;

            Size szView = DesignerUtil.GetViewArrangeSize(dv);
            // A zero view or menu size means layout has not run yet, and translating then would
            // use a meaningless offset.
            if ((szView.Width == 0) || (szView.Height == 0) || (dMenuWidth == 0) || (dMenuHeight == 0))
            {
                // We aren't ready to translate yet
                return;
            }

            if (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) || Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y))
            {
                return;
            }

            // Translate the menu to the correct location as computed during DesignView_LayoutUpdated
            dv.InvalidateArrange();
            // Arranging the view at the negated top-left moves its content; for instance, a stored
            // point of (450, 320) arranges the view at (-450, -320) with its own size.
            dv.Arrange(new Rect(new Point(-m_Menu.InitMenuTopLeft_AtDesignTime.X, -m_Menu.InitMenuTopLeft_AtDesignTime.Y), 
                                szView));
        }

        protected override void Deactivate()
        {
            if (m_Menu != null && m_Menu.Designer != null)
            {
                m_Menu.Designer.UpdateVisibleSubMenuList(null);
            }


            // Destroying the panel here resets m_dOffset, so the next activation positions the
            // combo from its initial state.
            DestroyAdornerPanel();
            base.Deactivate();
        }

        internal ComboBox AddMenuItemComboBox
        {
            get { return m_AddMenuItemComboBox; }
        }

        internal DesignerView GetDesignerView()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Root == null ||
                m_AdornedControlModel.Root.GetCurrentValue() == null)
            {
                return null;
            }

            // The view is found from the root's current value; a missing model, root or root value
            // yields null.
            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }

        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddMenuItemComboBox == null)
            {
                return;
            }

            DesignerView dv = GetDesignerView();

            // This adorner is LayoutTransformed to handle zooming
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(dv.ZoomLevel, dv.ZoomLevel);
            m_AddMenuItemComboBox.Width = m_Menu.Width;

            // An empty menu uses the empty container height and a filled one its line height; a
            // zero height makes SetAddMenuItemComboBoxPosition return without doing anything.
            if (m_Menu.Items.Count() == 0)
            {
                m_AddMenuItemComboBox.Height = FlexParameters.EmptyToolItemContainerSize.Height;
            }

            else
            {
                m_AddMenuItemComboBox.Height = m_Menu.LineHeight;
            }

        }

        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            // No combo box or a zero height leaves the placement untouched.
            if (m_AddMenuItemComboBox == null || m_AddMenuItemComboBox.Height == 0)
            {
                return;
            }

            if (bReverse)
            {
                if (!Double.IsNaN(m_dOffset))
                {
                    m_Placement.PositionRelativeToContentHeight(0, m_dOffset);
                }

                return;
            }

            GetDesignerView();

            // On the first call the combo is placed relative to the full content height minus its
            // own height, so a 100-high menu and a 20-high combo put its top at 80; later calls
            // use a 0.0 factor and only add the height offset.
            var bInitState = Double.IsNaN(m_dOffset);
            m_dOffset = m_AddMenuItemComboBox.Height;
            m_Placement.PositionRelativeToContentWidth(0.0, 0.0);
            m_Placement.PositionRelativeToContentHeight(bInitState ? 1.0 : 0.0, -m_dOffset);
        }

        protected void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Size or design-size changes on the root remeasure the menu.
            if ((e.PropertyName == "Height") || (e.PropertyName == "Width") ||
               (e.PropertyName == "DesignProperties.DesignHeight") || (e.PropertyName == "DesignProperties.DesignWidth"))
            {
                UpdateWidthAndHeight();
            }
        }

        protected void UpdateWidthAndHeight()
        {
            if (m_Menu == null)
            {
                return;
            }

            // An empty Size from MeasureSize leaves Width and Height unchanged.
            Size sReturn = m_Menu.MeasureSize();

            if (!sReturn.IsEmpty)
            {
                m_Menu.Width = sReturn.Width;
                m_Menu.Height = sReturn.Height;

            }
        }

        // We need to reposition the Menu in this way because the Dctor may have been moved, re-sized, or zoomed, which messes with our initial calcs; need to constantly re-compute the offset.
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView dv = GetDesignerView();

            DesignerUtility.RemoveDecoratorMargins(dv);
            DesignerUtility.RemoveDecoratorBounds(dv);

            // Both visuals must be connected to a PresentationSource, because WPF's
            // PointFromScreen throws for unconnected visuals.
            if (m_Menu != null && dv != null && PresentationSource.FromVisual(m_Menu) != null && PresentationSource.FromVisual(dv) != null)
            {
                // The context menu has zoom applied twice (once apparently by the framework, and once by WPF), so we scale the values by the zoom factor
                Point menuScreenPoint = m_Menu.PointFromScreen(new Point(0, 0));
                Point dvScreenPoint = dv.PointFromScreen(new Point(0, 0));

                // Failed computation
                if ((menuScreenPoint.X == 0 && menuScreenPoint.Y == 0) ||
                    (dvScreenPoint.X == menuScreenPoint.X && dvScreenPoint.Y == menuScreenPoint.Y))
                {
                    return;
                }

                // Set this up only once
                if (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) || Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y))
                {
                    // Only the menu point is scaled; at zoom 2 a menu point of (-300, -200)
                    // becomes (-600, -400), and with a view point of (-100, -50) the stored
                    // top-left is (450, 320).
                    menuScreenPoint.X = menuScreenPoint.X * dv.ZoomLevel;
                    menuScreenPoint.Y = menuScreenPoint.Y * dv.ZoomLevel;
                    
                    m_Menu.InitMenuTopLeft_AtDesignTime = new Point((dvScreenPoint.X - menuScreenPoint.X) - m_dOffsetX, 
                                                                    (dvScreenPoint.Y - menuScreenPoint.Y) - m_dOffsetY);
                }
            }

            // Runs on every layout update, using the stored top-left even when measuring was
            // skipped.
            TranslateMenuToLeftTopCorner();
        }
    }
}
