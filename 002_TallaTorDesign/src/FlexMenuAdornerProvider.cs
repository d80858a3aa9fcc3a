/*
 * Adorns a selected FlexMenu with a drop-shadowed combo box placed against the menu's right edge.
 * Picking an entry creates an item of that type, parents it under the menu inside an editing scope
 * and resizes both. The first activation for a model hooks the root's property changes, the
 * designer view's events and the menu's events. If the menu has no designer yet, it fixes the
 * size, deletes non-TallaTor children and creates a TallaTorDesigner. Layout passes compute
 * InitMenuTopLeft_AtDesignTime, and TranslateMenuToLeftTopCorner arranges the view at its
 * negative. Zoom changes reset that value to NaN so it is recomputed. Unloading the menu tears
 * down the panel and every subscription made here.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.ComponentModel;

using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using TallaTor;

namespace TallaTor.Design
{
    internal class FlexMenuAdornerProvider : PrimarySelectionAdornerProvider
    {
        /// <summary>
        /// While null, the next Activate subscribes to events; Menu_Unloaded sets it back to null.
        /// </summary>
        ModelItem m_AdornedControlModel = null;
        ComboBox m_AddMenuItemComboBox = null;

        FlexMenu m_Menu = null;

        AdornerPanel m_AdornerPanel = null;

        AdornerPlacementCollection m_Placement = null;

        /// <summary>
        /// This margin is subtracted from the computed top-left in DesignView_LayoutUpdated.
        /// </summary>
        double m_dOffsetX = 50;
        double m_dOffsetY = 30;

        /// <summary>
        /// NaN marks the next SetAddMenuItemComboBoxPosition call as the first for a new panel.
        /// After that call it holds the combo box width last used as the offset.
        /// </summary>
        double m_dOffset = Double.NaN;

        public FlexMenuAdornerProvider()
        {
        }

        protected override void Activate(ModelItem item)
        {
            // THE MENU IS SELELCTED
            base.Activate(item);
            if (this.Context == null) return;

            // the menu object
            m_Menu = item.GetCurrentValue() as FlexMenu;

            // Subscriptions happen only on the first activation or after Menu_Unloaded, which
            // prevents duplicate handlers.
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
                m_AdornedControlModel.Root.PropertyChanged += new PropertyChangedEventHandler(Root_PropertyChanged);

                DesignerView DesView = this.GetDesignerView();
                DesView.Unloaded += DesignView_Unloaded;
                DesView.LayoutUpdated += DesignView_LayoutUpdated;
                DesView.ZoomLevelChanged += DesignView_ZoomLevelChanged;
                DesView.SizeChanged += DesignView_SizeChanged;

                // make sure the size and height are set correctly
                if (m_Menu.Designer == null)
                {
                    Size DesignSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);

                    // has the right width and height
                    if ((DesignSize.Width != m_Menu.Width) || (DesignSize.Height != m_Menu.Height))
                    {
                        DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);
                    }

                    // remove all install UI items since the control will create items
                    if (m_AdornedControlModel.Properties.Find("Children") != null)
                    {
                        ModelItemCollection Collection = m_AdornedControlModel.Properties["Children"].Collection;
                        DesignerUtil.DeleteAllNonTallaTorItems(Collection);
                    }

                    // we need to set the InitMenuTopLeft_DesignTime
                    // which equals the negative as the distance between the DesignView and the m_Menu
                    TranslateMenuToLeftTopCorner();

                    // create a designer for this menu
                    m_Menu.Designer = new TallaTorDesigner(m_Menu);
                } 

                m_Menu.Unloaded += new RoutedEventHandler(Menu_Unloaded);
                m_Menu.SizeChanged += new SizeChangedEventHandler(Menu_SizeChanged);
            }

            // Every activation hides all sub-menus, so selecting the menu itself collapses any
            // expanded ones.
            if (m_Menu != null && m_Menu.Designer != null)
            {
                m_Menu.Designer.UpdateVisibleSubMenuList(null);

                // remove all sub menus from the panel
                m_Menu.Designer.VisibleSubMenus.Clear();
            }

            // If the active provider is this instance, its own panel is destroyed here and rebuilt
            // by the next line.
            if ((m_Menu.Designer != null) && (m_Menu.Designer.ActiveAdornerProvider != null) && (m_Menu.Designer.ActiveAdornerProvider is FlexMenuAdornerProvider))
            {
                (m_Menu.Designer.ActiveAdornerProvider as FlexMenuAdornerProvider).Deactivate();
            }

            // create new panel whenever the menu is activated
            CreateAdornerPanel();

            m_Menu.Designer.ActiveAdornerProvider = this;

            m_Menu.InvalidateVisual();
        }

        /// <summary>
        /// Also called from Menu_Unloaded, so all view handlers are dropped when the menu unloads.
        /// </summary>
        protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
        {
            DesignerView DesView = this.GetDesignerView();
            if (DesView == null) return;

            DesView.LayoutUpdated -= DesignView_LayoutUpdated;
            DesView.ZoomLevelChanged -= DesignView_ZoomLevelChanged;
            DesView.SizeChanged -= DesignView_SizeChanged;
            DesView.Unloaded -= DesignView_Unloaded;
        }

        /// <summary>
        /// Placement terms are appended to m_Placement rather than replaced. The reverse call adds
        /// +old width to cancel the earlier -old width, then the resize runs, then -new width is
        /// added. Example: right edge W with width 60 gives W-60; after resizing to 80, it becomes
        /// W-60+60-80, which is W-80.
        /// </summary>
        protected void UpdateAddMenuItemComboBox()
        {
            // update the position, width and height of the combobox
            SetAddMenuItemComboBoxPosition(true);
            SetAddMenuItemComboBoxSize();
            SetAddMenuItemComboBoxPosition(false);
        }

        /// <summary>
        /// Events whose previous size is 0×0 come from instantiation and are ignored. Example: 0×0
        /// to 200×30 does nothing, while 200×30 to 250×30 writes the model size, moves the combo
        /// box and re-translates the view.
        /// </summary>
        protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size PrevSize = e.PreviousSize;
            if (PrevSize.Width != 0 || PrevSize.Height != 0) // sizechanged events up to instatiation occur
            {
                DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);

                this.UpdateAddMenuItemComboBox();
                this.TranslateMenuToLeftTopCorner();
            }
        }

        /// <summary>
        /// The panel is built at most once until DestroyAdornerPanel runs. The size is set before
        /// the first position call, so the initial offset equals the combo box width. Resetting
        /// m_dOffset to NaN makes that first call anchor at the menu's right edge (factor 1).
        /// </summary>
        public void CreateAdornerPanel()
        {    
            if (m_AdornerPanel != null || this.Context == null) return;

            m_AddMenuItemComboBox = new ComboBox();
            m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();

            m_AddMenuItemComboBox.Visibility = Visibility.Visible; 
            m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

            DesignerUtil.CreateAddItemListForMenu(m_AddMenuItemComboBox);
            SetAddMenuItemComboBoxSize();

            m_Placement = new AdornerPlacementCollection(); 
            m_dOffset = Double.NaN;
            m_AdornerPanel = new AdornerPanel();
            m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
            this.Adorners.Add(m_AdornerPanel);

            AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
            AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

            // The combo box is sized to its own desired width and height, with no extra offset.
            m_Placement.SizeRelativeToAdornerDesiredHeight(1.0, 0);
            m_Placement.SizeRelativeToAdornerDesiredWidth(1.0, 0);

            SetAddMenuItemComboBoxPosition(false);
            AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
        }

        /// <summary>
        /// The combo box acts as a command list. Resetting SelectedIndex to -1 raises
        /// SelectionChanged again, which returns at the first check.
        /// </summary>
        protected void AddMenuItemComboBox_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (m_AddMenuItemComboBox.SelectedIndex == -1) return;

            String ItemName = m_AddMenuItemComboBox.SelectedItem.ToString();
            ITEM_TYPE_ID NewType = DesignerUtil.GetItemID(ItemName);
            ModelItem NewItem = DesignerUtil.CreateItem(NewType, this.Context);
            m_AddMenuItemComboBox.SelectedIndex = -1;
            if (NewItem == null) return;

            // establish parent if its not already a child         
            if (NewItem.Parent != m_AdornedControlModel)
            {
                // Wrapping the reparent in an editing scope records it as one model change.
                ModelEditingScope change = DesignerUtility.BeginEdit(m_AdornedControlModel);
                ModelParent.Parent(this.Context, m_AdornedControlModel, NewItem);
                DesignerUtility.CompleteAndDispose(change);
            }

            // make sure the size and height are set correctly
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_Menu.Width, m_Menu.Height);

            // update the combobox
            this.UpdateAddMenuItemComboBox(); 
        }

        /// <summary>
        /// Adorners.Clear removes every adorner of this provider, not only m_AdornerPanel.
        /// </summary>
        public void DestroyAdornerPanel()
        {
            if (m_AdornerPanel != null)
            {
                m_AdornerPanel.Children.Clear();
                m_AdornerPanel = null;
            }

            this.Adorners.Clear(); 

            if (m_AddMenuItemComboBox != null)
            {
                m_AddMenuItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
                m_AddMenuItemComboBox = null;
            }

            if (m_Placement != null)
            {
                m_Placement.Clear();
                m_Placement = null;
            } 
        }

        protected void Menu_Unloaded(object sender, RoutedEventArgs e)
        {
            // destroy our panel to keep designer manpulation
            this.DestroyAdornerPanel();

            if (m_AdornedControlModel != null)
            {
                // clear the previous monitor
                m_Menu.Unloaded -= new RoutedEventHandler(Menu_Unloaded);
                m_Menu.SizeChanged -= new SizeChangedEventHandler(Menu_SizeChanged);
                m_AdornedControlModel.Root.PropertyChanged -= new PropertyChangedEventHandler(Root_PropertyChanged);
                DesignView_Unloaded(sender, e);
               
                m_AdornedControlModel = null;
            }
        }

        protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TranslateMenuToLeftTopCorner();
        }

        /// <summary>
        /// Setting NaN stops TranslateMenuToLeftTopCorner until the next layout pass recomputes the
        /// top-left at the new zoom level.
        /// </summary>
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView DesView = this.GetDesignerView();
            if (DesView == null) return;

            m_Menu.InitMenuTopLeft_AtDesignTime = new Point(Double.NaN, Double.NaN);

            this.UpdateAddMenuItemComboBox();
        }

        /// <summary>
        /// This returns without arranging when the menu size is NaN, a size is zero or the top-left
        /// is NaN. Example: a top-left of (120, 80) arranges the view at (-120, -80) with its
        /// current arrange size.
        /// </summary>
        internal void TranslateMenuToLeftTopCorner()
        {
            if (m_Menu == null || Double.IsNaN(m_Menu.Width) || Double.IsNaN(m_Menu.Height)) return;
            if (m_AdornedControlModel == null) return;

            DesignerView DesView = this.GetDesignerView();
            if (DesView == null) return;

            Double Width = (Double)m_AdornedControlModel.Properties["ActualWidth"].ComputedValue;
            Double Height = (Double)m_AdornedControlModel.Properties["ActualHeight"].ComputedValue;
            Size szView = DesignerUtil.GetViewArrangeSize(DesView);
            if (szView.Width == 0 || szView.Height == 0 || Width == 0 || Height == 0) return;

            if (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) ||
                Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y))
            {
                return;
            }

            DesView.InvalidateArrange();
            DesView.InvalidateVisual();

            DesView.Arrange(new Rect(new Point(-m_Menu.InitMenuTopLeft_AtDesignTime.X,
                                               -m_Menu.InitMenuTopLeft_AtDesignTime.Y),
                                               szView));
        }

        /// <summary>
        /// Sub-menus are hidden before the panel is destroyed and before the base deactivation
        /// runs.
        /// </summary>
        protected override void Deactivate()
        {
            if (m_Menu != null && m_Menu.Designer != null)
            {
                // remove all sub menus from the panel
                m_Menu.Designer.UpdateVisibleSubMenuList(null);
            }

            this.DestroyAdornerPanel();

            base.Deactivate();
        }

        internal ComboBox AddMenuItemComboBox
        {
            get { return m_AddMenuItemComboBox; }
        }

        internal DesignerView GetDesignerView()
        {
            if (m_AdornedControlModel == null) return null;
            if (m_AdornedControlModel.Root == null) return null;
            if (m_AdornedControlModel.Root.GetCurrentValue() == null) return null;
            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }

        /// <summary>
        /// The combo box scales with the designer zoom. It takes the menu's full width while the
        /// menu has no items, and the default toolbar button width otherwise.
        /// </summary>
        protected void SetAddMenuItemComboBoxSize()
        {
            if (m_AddMenuItemComboBox == null) return; 

            DesignerView DesView = this.GetDesignerView();

            // it should scale according with designer
            m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(DesView.ZoomLevel, DesView.ZoomLevel, 0, 0);

            // the size is moved with menu if there is no children
            if (m_Menu.Items.Count() == 0)
            {    
                m_AddMenuItemComboBox.Width = m_Menu.Width;  
                m_AddMenuItemComboBox.Height = m_Menu.Height;
            }
            else
            {
                m_AddMenuItemComboBox.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
                m_AddMenuItemComboBox.Height = m_Menu.Height;
            }
        }

        /// <summary>
        /// The first call after CreateAdornerPanel anchors at content width with -width. Later
        /// calls add only ±width at factor 0. Every call also appends a zero height term.
        /// </summary>
        protected void SetAddMenuItemComboBoxPosition(bool bReverse)
        {
            if (m_AddMenuItemComboBox == null) return;

            DesignerView DesView = this.GetDesignerView();

            // place a little off the right of the menu
            Boolean bInitialized = Double.IsNaN(m_dOffset);
            m_dOffset = m_AddMenuItemComboBox.Width;
            m_Placement.PositionRelativeToContentWidth(((bInitialized) ? 1 : 0), (bReverse ? m_dOffset : -m_dOffset));

            // the vertical position alway remain at the bottom of the menu
            m_Placement.PositionRelativeToContentHeight(0, 0);
        }

        /// <summary>
        /// Only changes to Width, Height, DesignWidth or DesignHeight trigger a remeasure of the
        /// menu.
        /// </summary>
        protected void Root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height" || e.PropertyName == "Width" || e.PropertyName == "DesignProperties.DesignHeight" || e.PropertyName == "DesignProperties.DesignWidth")
            {
                UpdateWidthAndHeight();
            }
        }

        protected void UpdateWidthAndHeight()
        {        
            if (m_Menu == null) return;

            Size MenuSize = m_Menu.MeasureSize();  
            // IsEmpty is true only for Size.Empty, so a zero measured size is still applied.
            if (!MenuSize.IsEmpty)
            {
                m_Menu.Width = MenuSize.Width;
                m_Menu.Height = MenuSize.Height;
            }
        }

        /// <summary>
        /// PointFromScreen(0,0) gives each element's screen origin in its own coordinates. The
        /// top-left is computed only while it is NaN. Example at zoom 1: a menu point of (-300,
        /// -200) and a view point of (-100, -50) give (-100+300-50, -50+200-30), which is (150,
        /// 120).
        /// </summary>
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView DesView = this.GetDesignerView();

            // Remove the margins added by VS         
            DesignerUtility.RemoveDecoratorMargins(DesView); 
            DesignerUtility.RemoveDecoratorBounds(DesView); 
            // add the relative position of menu
            if (m_Menu != null && DesView != null && PresentationSource.FromVisual(m_Menu) != null && PresentationSource.FromVisual(DesView) != null)
            {
                Point PrevPos = m_Menu.PointFromScreen(new Point(0, 0));
                Point CurPos = DesView.PointFromScreen(new Point(0, 0));
                // An all-zero menu point, or equal menu and view points, means there is no offset
                // to apply, so nothing is done.
                if ((PrevPos.X == 0 && PrevPos.Y == 0) || (CurPos.X == PrevPos.X && CurPos.Y == PrevPos.Y)) return;

                if (Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.X) ||
                    Double.IsNaN(m_Menu.InitMenuTopLeft_AtDesignTime.Y))
                {
                    PrevPos.X = PrevPos.X * DesView.ZoomLevel;
                    PrevPos.Y = PrevPos.Y * DesView.ZoomLevel;
                    m_Menu.InitMenuTopLeft_AtDesignTime = new Point(CurPos.X - PrevPos.X - m_dOffsetX, CurPos.Y - PrevPos.Y - m_dOffsetY);
                }

                TranslateMenuToLeftTopCorner();
            }
        }
    }
}
