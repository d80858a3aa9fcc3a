/*
 * Adds design-time editing to a FlexSubMenu selected in a WPF designer. Activate climbs the model
 * tree to the enclosing ribbon menu, menu, toolbar or context-menu drop-down and takes its
 * Designer. It hangs the live submenu on its parent drop-down button and makes every ancestor
 * submenu visible, then builds an AdornerPanel holding a ComboBox pinned to the submenu's last
 * line. Picking an entry in that ComboBox creates a model item, parents it under the adorned
 * submenu and writes the menu's size back to the model. Menu size events and designer view zoom
 * and layout events keep the ComboBox scaled and placed, while Deactivate or the menu's Unloaded
 * event detaches the handlers and tears the adorner down through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;

namespace TallaTor.Design
{
	/// <summary>
	/// 下拉菜单的Adorner Provider
	/// </summary>
	class FlexSubMenuAdornerProvider : TallaTorSelectionAdornerProvider
	{
		///////////////////////////////////////////////////////////////////////
		// Member Variables
		///////////////////////////////////////////////////////////////////////

		// 需要修饰的菜单
		private FlexSubMenu m_DropDownMenu = null;

		// 修饰层
		private AdornerPanel m_AdornerPanel = null;

		// 添加菜单项的下拉栏
		private ComboBox m_AddMenuItemComboBox = null;

		// 垂直偏移
		private double m_dOffset = 0;

		/// <summary>
		/// Nothing is set up here; all state is created in Activate and released in Deactivate or
		/// DropDownMenu_Unloaded.
		/// </summary>
		public FlexSubMenuAdornerProvider()
		{

		}

		/// <summary>
		/// 在控件选中的时候调用
		/// </summary>
		/// <param name="item">选中的元件</param>
		protected override void Activate(ModelItem item)
		{
			base.Activate(item);

			// Stored before any early return, so CleanUp, GetStripModelItem and the Show helpers
			// can read the model even when no FlexSubMenu is found below.
			m_AdornedControlModel = item;

			// 监听一些事件
			DesignerView view = GetDesignerView();
			// View handlers are attached on every activation, before any early return, and only
			// Deactivate removes them, so each Activate must be followed by a Deactivate.
			view.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
			view.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

			// 获取控件的设计器
			object parentObject = GetRootParent(item);
			// With no enclosing host, the view handlers stay attached but no designer link, menu
			// wiring or adorner is made.
			if (parentObject == null)
			{
				return;
			}
			else if (parentObject is FlexRibbonMenu)
			{
				// The four host branches differ only in the type cast used to reach Designer; each
				// brings the selected item to front first.
				DesignerUtil.BringToFront(item);

				Designer = (parentObject as FlexRibbonMenu).Designer;

				// 通知设计器需要加入修饰
				if (Designer != null)
				{
					Designer.ActiveAdornerProvider = this;
				}
			}
			else if (parentObject is FlexMenu)
			{
				DesignerUtil.BringToFront(item);

				Designer = (parentObject as FlexMenu).Designer;

				// 通知设计器需要加入修饰
				if (Designer != null)
				{
					Designer.ActiveAdornerProvider = this;
				}
			}
			else if (parentObject is FlexToolBar)
			{
				DesignerUtil.BringToFront(item);

				Designer = (parentObject as FlexToolBar).Designer;

				// 通知设计器需要加入修饰
				if (Designer != null)
				{
					Designer.ActiveAdornerProvider = this;
				}
			}
			else if (parentObject is ContextMenuDropDown)
			{
				DesignerUtil.BringToFront(item);

				Designer = (parentObject as ContextMenuDropDown).Designer;

				// 通知设计器需要加入修饰
				if (Designer != null)
				{
					Designer.ActiveAdornerProvider = this;
				}
			}

			// The provider keeps the menu it adorned until it is deactivated. Later activations with
			// a menu already set stop here, so handlers are never attached twice. They are detached
			// when the menu unloads or the provider is deactivated.
			if (m_DropDownMenu != null)
			{
				return;
			}

			// GetCurrentValue yields the live object behind the model; if the selection is not a
			// FlexSubMenu, Activate stops with Designer set but no adorner.
			m_DropDownMenu = item.GetCurrentValue() as FlexSubMenu;
			if (m_DropDownMenu == null)
			{
				return;
			}

			// Unloaded triggers teardown; SizeChanged refreshes the owning button and refits the
			// ComboBox whenever the menu's size changes.
			m_DropDownMenu.Unloaded += new RoutedEventHandler(DropDownMenu_Unloaded);
			m_DropDownMenu.SizeChanged += new System.Windows.SizeChangedEventHandler(SubMenu_SizeChanged);

			// 将当前选中的菜单作为父菜单的子菜单
			BaseDropDownButton parentMenu = item.Parent.GetCurrentValue() as BaseDropDownButton;
			if (parentMenu == null)
			{
				return;
			}

			// The model's direct parent is expected to be the drop-down button that owns this
			// submenu; its SubMenu is pointed at the live menu object.
			parentMenu.SubMenu = m_DropDownMenu;

			// Ribbon hosts also need the strip's FlexRibbonPanel shown, so the visible lists are
			// updated first, then the parent panel and the parent menu chain; the other hosts
			// update the submenu list and show the chain.
			if (parentObject is FlexRibbonMenu)
			{
				UpdateVisibleSubMenuForRibbonMenu();
				UpdateVisibleSubPanel();

				ShowParentSubPanel();
				ShowParentSubMenuForRibbonMenu();
			}
			else if (parentObject is FlexMenu)
			{
				if (Designer != null)
				{
					Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
				}
				ShowParentSubMenu();
			}
			else if (parentObject is FlexToolBar)
			{
				if (Designer != null)
				{
					Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
				}
				ShowParentSubMenuForToolBar();
			}
			else if (parentObject is ContextMenuDropDown)
			{
				if (Designer != null)
				{
					Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
				}
				ShowParentSubMenuForContextMenu();
			}

			// CreateAdornerPanel reads m_DropDownMenu Width, Height and LineHeight, so it must run
			// after m_DropDownMenu is set.
			CreateAdornerPanel();

			// 刷新
			Refresh();
		}

		///////////////////////////////////////////////////////////////////////
		// Public Method
		///////////////////////////////////////////////////////////////////////

		/// <summary>
		/// 刷新菜单
		/// </summary>
		internal void Refresh()
		{
			// 更新菜单的数据
			m_DropDownMenu.Refresh();

			// 遍历下级菜单项，刷新菜单项
			foreach (FrameworkElement element in m_DropDownMenu.Children)
			{
				// Only direct children that are FlexToolBarBaseButton are refreshed; nested
				// submenus are not walked. m_DropDownMenu is dereferenced unchecked, so callers
				// must have a menu set.
				if (element is FlexToolBarBaseButton)
				{
					FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
					item.Refresh();
				}
			}
		}

		/// <summary>
		/// 菜单逻辑资源树上移除的时候调用
		/// </summary>
		/// <param name="sender">事件来源</param>
		/// <param name="e">事件参数</param>
		protected void DropDownMenu_Unloaded(object sender, RoutedEventArgs e)
		{
			// The null check covers Deactivate having already detached and cleared the menu before
			// the Unloaded event arrives.
			if (m_DropDownMenu != null)
			{
				m_DropDownMenu.Unloaded -= new RoutedEventHandler(DropDownMenu_Unloaded);
				m_DropDownMenu.SizeChanged -= new System.Windows.SizeChangedEventHandler(SubMenu_SizeChanged);

				m_DropDownMenu = null;
			}

			// CleanUp runs even when the menu was already cleared; its own null checks let it run
			// more than once.
			CleanUp();
		}

		/// <summary>
		/// 清理函数
		/// </summary>
		protected void CleanUp()
		{
			// Adorner first, then the model reference; after this, SubMenu_SizeChanged and
			// GetStripModelItem see a null model and do nothing.
			DestroyAdornerPanel();

			// 清空模型
			if (m_AdornedControlModel != null)
			{
				m_AdornedControlModel = null;
			}
		}

		/// <summary>
		/// 获取根的父对象
		/// </summary>
		/// <param name="modelitem">模型</param>
		/// <returns>父对象或NULL</returns>
		protected object GetRootParent(ModelItem modelitem)
		{
			// Checks the item itself before its ancestors and returns the first live value of one
			// of the four host types. For a chain submenu → button → FlexMenu the FlexMenu is
			// returned after two steps up; reaching the root without a match returns null.
			ModelItem tempModel = modelitem;

			while (tempModel != null)
			{
				object currentValue = tempModel.GetCurrentValue();
				if (currentValue is FlexRibbonMenu)
				{
					return currentValue;
				}
				else if (currentValue is FlexMenu)
				{
					return currentValue;
				}
				else if (currentValue is FlexToolBar)
				{
					return currentValue;
				}
				else if (currentValue is ContextMenuDropDown)
				{
					return currentValue;
				}

				tempModel = tempModel.Parent;
			}

			return null;
		}

		#region Adorner函数.

		/// <summary>
		/// 创建添加可拖动项的Adorner
		/// </summary>
		public void CreateAdornerPanel()
		{
			// Prevents building a second panel and ComboBox when Activate runs again before
			// CleanUp.
			if (m_AdornerPanel != null)
			{
				return;
			}

			m_AddMenuItemComboBox = new ComboBox();
			m_AddMenuItemComboBox.Effect = TallaTorUtil.DefaultDropShadowEffect();
			m_AddMenuItemComboBox.SelectionChanged += new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);

			// 创建添加菜单项目的下拉栏的项目
			DesignerUtil.CreateAddItemListForDropDownButton(m_AddMenuItemComboBox);
			// Size is set before placement because SetAddMenuItemComboBoxPosition(false) computes
			// its offset from the ComboBox Height set here.
			SetAddMenuItemComboBoxSize();

			m_Placement = new AdornerPlacementCollection();

			m_AdornerPanel = new AdornerPanel();
			m_AdornerPanel.Children.Add(m_AddMenuItemComboBox);
			this.Adorners.Add(m_AdornerPanel);

			AdornerPanel.SetHorizontalStretch(m_AddMenuItemComboBox, AdornerStretch.None);
			AdornerPanel.SetVerticalStretch(m_AddMenuItemComboBox, AdornerStretch.None);

			// 设置绑定
			m_Placement.SizeRelativeToAdornerDesiredHeight(1, 0);
			// Factor 1 with offset 0 sizes the ComboBox at its own desired width and height, which
			// SetAddMenuItemComboBoxSize takes from the menu.
			m_Placement.SizeRelativeToAdornerDesiredWidth(1, 0);
			// Places the box at the content's left edge and at menu Height minus box Height from
			// the top; for a 200-high menu with a 24-high line the offset is 176, which puts the
			// box on the menu's last line.
			SetAddMenuItemComboBoxPosition(false);

			AdornerPanel.SetPlacements(m_AddMenuItemComboBox, m_Placement);
		}

		/// <summary>
		/// 销毁Adorner,和创建的顺序相反.
		/// </summary>
		public void DestroyAdornerPanel()
		{
			// 清空修饰面板
			if (m_AdornerPanel != null)
			{
				// Teardown runs in the reverse of creation: panel children, the adorner layer, the
				// ComboBox handler, then the placements.
				m_AdornerPanel.Children.Clear();
				m_AdornerPanel = null;
			}

			// 移除修饰
			this.Adorners.Clear();

			// 清除组合框
			if (m_AddMenuItemComboBox != null)
			{
				// Removing the handler stops the discarded ComboBox from calling back into this
				// provider.
				m_AddMenuItemComboBox.SelectionChanged -= new SelectionChangedEventHandler(AddMenuItemComboBox_SelectionChanged);
				m_AddMenuItemComboBox = null;
			}

			// 清除位置设定
			if (m_Placement != null)
			{
				// The placements are cleared last; SetAddMenuItemComboBoxPosition guards only on
				// m_AddMenuItemComboBox, which is already null by this point.
				m_Placement.Clear();
				m_Placement = null;
			}
		}

		/// <summary>
		/// 添加列表框选中触发函数
		/// </summary>
		/// <param name="sender">事件来源</param>
		/// <param name="e">时间参数</param>
		protected void AddMenuItemComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// -1 means both nothing chosen and the reset value set below, so the reset re-enters
			// this handler and leaves here.
			if (m_AddMenuItemComboBox.SelectedIndex == -1)
			{
				return;
			}

			// 获取选中项目的ID
			string nodeName = m_AddMenuItemComboBox.SelectedItem.ToString();
			// The item's text is mapped back to an item type; the entries come from
			// DesignerUtil.CreateAddItemListForDropDownButton in CreateAdornerPanel.
			ITEM_TYPE_ID itemID = DesignerUtil.GetItemID(nodeName);

			// 根据菜单项的类型，创建对应的模型
			ModelItem itemModel = DesignerUtil.CreateItem(itemID, Context);

			// 将创建模型自动清除设置为-1
			m_AddMenuItemComboBox.SelectedIndex = -1;

			// The reset happens before this check, so the box clears even when no model could be
			// created for the chosen type.
			if (itemModel == null)
			{
				return;
			}

			// 如果模型的父控件不是菜单，则需要重置父控件为菜单
			if (itemModel.Parent != m_AdornedControlModel)
			{
				// 设置菜单为新添加项目的父控件.
				ModelEditingScope modelEditingScope = DesignerUtility.BeginEdit(m_AdornedControlModel);
				// The move runs inside an editing scope opened on the adorned model and completed
				// and disposed right after.
				ModelParent.Parent(Context, m_AdornedControlModel, itemModel);
				DesignerUtility.CompleteAndDispose(modelEditingScope);
			}

			// The model's Width and Height are written from the live menu, then the ComboBox is
			// refitted to the menu's new last line.
			DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, m_DropDownMenu.Width, m_DropDownMenu.Height);
			UpdateAddMenuItemComboBox();
		}

		/// <summary>
		/// 显示最上级菜单所在栏的子栏.
		/// </summary>
		protected void ShowParentSubPanel()
		{
			// Without a model or its parent there is no strip to find, so nothing is shown.
			if (m_AdornedControlModel == null)
			{
				return;
			}

			if (m_AdornedControlModel.Parent == null)
			{
				return;
			}

			// The strip's grandparent model is expected to hold the FlexRibbonPanel; any other
			// type stops here.
			ModelItem parentStripModelItem = GetPanelSubPanelModelItem();
			if (parentStripModelItem == null)
			{
				return;
			}

			FlexRibbonPanel parentPanel = parentStripModelItem.GetCurrentValue() as FlexRibbonPanel;
			if (parentPanel == null)
			{
				return;
			}

			if (Designer != null)
			{
				// If the designer already shows this panel, nothing is added and no refresh is
				// made.
				if (Designer.VisibleSubPanel == parentPanel)
				{
					return;
				}
			}

			// The panel model's parent is expected to be a FlexRibbonMenuTab; the live panel is
			// added to the tab only when absent, so repeated activations add it once.
			ModelItem parentModelItem = parentStripModelItem.Parent;

			// 将父菜单对象添加到当前的显示页中.
			FlexRibbonMenuTab parentTab = parentModelItem.GetCurrentValue() as FlexRibbonMenuTab;
			if (!parentTab.Children.Contains(parentPanel))
			{
				parentTab.Children.Add(parentPanel);
			}

			if (Designer != null)
			{
				// The designer records the panel as visible before being refreshed, which makes
				// the check above stop the next call for the same panel.
				Designer.VisibleSubPanel = parentPanel;
				// 刷新设计器
				Designer.Refresh();
			}
		}

		/// <summary>
		/// 显示所有菜单的父菜单.
		/// </summary>
		protected void ShowParentSubMenu()
		{
			// Returns early unless Designer, the model, its parent and the live menu are all
			// present.
			if (Designer == null)
			{
				return;
			}

			if (m_AdornedControlModel == null)
			{
				return;
			}

			if (m_AdornedControlModel.Parent == null)
			{
				return;
			}

			if (m_DropDownMenu == null)
			{
				return;
			}

			// 先保存所有菜单模型列表
			List<ModelItem> dropDownMenuList = new List<ModelItem>();

			// 添加所有菜单的模型
			FlexSubMenu subMenu = m_DropDownMenu;
			// Climbs two model levels per step (submenu → owning button → enclosing submenu) and
			// inserts at index 0, so the list runs outermost first; it stops when the
			// grandparent's value is not a FlexSubMenu. A third-level submenu yields three
			// entries, root-most first.
			ModelItem subMenuModelItem = m_AdornedControlModel;
			while (subMenu != null)
			{
				// 增加菜单模型
				dropDownMenuList.Insert(0, subMenuModelItem);

				// 获取父菜单
				subMenuModelItem = subMenuModelItem.Parent.Parent;
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;
			}

			int count = dropDownMenuList.Count;
			if (count == 0)
			{
				return;
			}

			List<FlexSubMenu> visiableList = new List<FlexSubMenu>();

			// 显示所有菜单
			for (int i = 0; i < count; i++)
			{
				// Menus already in VisibleSubMenus are skipped; each other one is added to its
				// parent button's Children if absent and queued, then its parent button, itself
				// and its direct button items are refreshed.
				subMenuModelItem = dropDownMenuList[i];
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;

				// 不是Ribbon菜单的子菜单，则需要添加到之前的Ribbon菜单的页面
				if (Designer == null || Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
				{
					BaseDropDownButton parentButton = subMenuModelItem.Parent.GetCurrentValue() as BaseDropDownButton;
					if (parentButton != null)
					{
						if (!parentButton.Children.Contains(subMenu))
						{
							parentButton.Children.Add(subMenu);
						}
					}

					visiableList.Add(subMenu);

					// 当前菜单不可能是Ribbon菜单的按钮类型.
					FlexToolBarBaseButton baseButton = subMenuModelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
					if (baseButton != null)
					{
						baseButton.Refresh();
					}

					if (subMenu != null)
					{
						subMenu.Refresh();

						// 遍历下级菜单项，刷新菜单项
						foreach (FrameworkElement element in subMenu.Children)
						{
							if (element is FlexToolBarBaseButton)
							{
								FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
								item.Refresh();
							}
						}
					}
				}
			}

			// The designer's list is extended only after the walk, and only with absent menus, so
			// it holds each menu once.
			if (visiableList.Count > 0)
			{
				// 添加界面上可见子菜单列表
				foreach (FlexSubMenu item in visiableList)
				{
					if (Designer != null)
					{
						if (Designer.VisibleSubMenus.IndexOf(item) == -1)
						{
							Designer.VisibleSubMenus.Add(item);
						}
					}
				}
			}

			dropDownMenuList.Clear();
			visiableList.Clear();
		}

		/// <summary>
		/// 显示Ribbon菜单的所有父菜单
		/// </summary>
		protected void ShowParentSubMenuForRibbonMenu()
		{
			// Same walk, attachment and refresh steps as ShowParentSubMenu; Activate calls this
			// one for ribbon hosts after the parent panel has been shown.
			if (Designer == null)
			{
				return;
			}

			if (m_AdornedControlModel == null)
			{
				return;
			}

			if (m_AdornedControlModel.Parent == null)
			{
				return;
			}

			if (m_DropDownMenu == null)
			{
				return;
			}

			// 先保存所有菜单模型列表
			List<ModelItem> dropDownMenuList = new List<ModelItem>();

			// 添加所有菜单的模型
			FlexSubMenu subMenu = m_DropDownMenu;
			ModelItem subMenuModelItem = m_AdornedControlModel;
			while (subMenu != null)
			{
				// 增加菜单模型
				dropDownMenuList.Insert(0, subMenuModelItem);

				// 获取父菜单
				subMenuModelItem = subMenuModelItem.Parent.Parent;
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;
			}

			int count = dropDownMenuList.Count;
			if (count == 0)
			{
				return;
			}

			List<FlexSubMenu> visiableList = new List<FlexSubMenu>();

			// 显示所有菜单
			for (int i = 0; i < count; i++)
			{
				subMenuModelItem = dropDownMenuList[i];
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;

				// 不是Ribbon菜单的子菜单，则需要添加到之前的Ribbon菜单的页面
				if (Designer == null || Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
				{
					BaseDropDownButton parentButton = subMenuModelItem.Parent.GetCurrentValue() as BaseDropDownButton;
					if (parentButton != null)
					{
						if (!parentButton.Children.Contains(subMenu))
						{
							parentButton.Children.Add(subMenu);
						}
					}

					visiableList.Add(subMenu);

					// 当前菜单不可能是Ribbon菜单的按钮类型.
					FlexToolBarBaseButton baseButton = subMenuModelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
					if (baseButton != null)
					{
						baseButton.Refresh();
					}

					if (subMenu != null)
					{
						subMenu.Refresh();

						// 遍历下级菜单项，刷新菜单项
						foreach (FrameworkElement element in subMenu.Children)
						{
							if (element is FlexToolBarBaseButton)
							{
								FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
								item.Refresh();
							}
						}
					}
				}
			}

			if (visiableList.Count > 0)
			{
				// 添加界面上可见子菜单列表
				foreach (FlexSubMenu item in visiableList)
				{
					if (Designer != null)
					{
						if (Designer.VisibleSubMenus.IndexOf(item) == -1)
						{
							Designer.VisibleSubMenus.Add(item);
						}
					}
				}
			}

			dropDownMenuList.Clear();
			visiableList.Clear();
		}

		/// <summary>
		/// 显示菜单的所有父菜单
		/// </summary>
		protected void ShowParentSubMenuForContextMenu()
		{
			// Same walk, attachment and refresh steps as ShowParentSubMenu; Activate calls this
			// one when the host is a ContextMenuDropDown.
			if (Designer == null)
			{
				return;
			}

			if (m_AdornedControlModel == null)
			{
				return;
			}

			if (m_AdornedControlModel.Parent == null)
			{
				return;
			}

			if (m_DropDownMenu == null)
			{
				return;
			}

			// 先保存所有菜单模型列表
			List<ModelItem> dropDownMenuList = new List<ModelItem>();

			// 添加所有菜单的模型
			FlexSubMenu subMenu = m_DropDownMenu;
			ModelItem subMenuModelItem = m_AdornedControlModel;
			while (subMenu != null)
			{
				// 增加菜单模型
				dropDownMenuList.Insert(0, subMenuModelItem);

				// 获取父菜单
				subMenuModelItem = subMenuModelItem.Parent.Parent;
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;
			}

			int count = dropDownMenuList.Count;
			if (count == 0)
			{
				return;
			}

			List<FlexSubMenu> visiableList = new List<FlexSubMenu>();

			// 显示所有菜单
			for (int i = 0; i < count; i++)
			{
				subMenuModelItem = dropDownMenuList[i];
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;

				// 不是Ribbon菜单的子菜单，则需要添加到之前的Ribbon菜单的页面
				if (Designer == null || Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
				{
					BaseDropDownButton parentButton = subMenuModelItem.Parent.GetCurrentValue() as BaseDropDownButton;
					if (parentButton != null)
					{
						if (!parentButton.Children.Contains(subMenu))
						{
							parentButton.Children.Add(subMenu);
						}
					}

					visiableList.Add(subMenu);

					// 当前菜单不可能是Ribbon菜单的按钮类型.
					FlexToolBarBaseButton baseButton = subMenuModelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
					if (baseButton != null)
					{
						baseButton.Refresh();
					}

					if (subMenu != null)
					{
						subMenu.Refresh();

						// 遍历下级菜单项，刷新菜单项
						foreach (FrameworkElement element in subMenu.Children)
						{
							if (element is FlexToolBarBaseButton)
							{
								FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
								item.Refresh();
							}
						}
					}
				}
			}

			if (visiableList.Count > 0)
			{
				// 添加界面上可见子菜单列表
				foreach (FlexSubMenu item in visiableList)
				{
					if (Designer != null)
					{
						if (Designer.VisibleSubMenus.IndexOf(item) == -1)
						{
							Designer.VisibleSubMenus.Add(item);
						}
					}
				}
			}

			dropDownMenuList.Clear();
			visiableList.Clear();
		}

		/// <summary>
		/// 显示工具条的所有父菜单
		/// </summary>
		protected void ShowParentSubMenuForToolBar()
		{
			// Same walk, attachment and refresh steps as ShowParentSubMenu; Activate calls this
			// one when the host is a FlexToolBar.
			if (Designer == null)
			{
				return;
			}

			if (m_AdornedControlModel == null)
			{
				return;
			}

			if (m_AdornedControlModel.Parent == null)
			{
				return;
			}

			if (m_DropDownMenu == null)
			{
				return;
			}

			// 先保存所有菜单模型列表
			List<ModelItem> dropDownMenuList = new List<ModelItem>();

			// 添加所有菜单的模型
			FlexSubMenu subMenu = m_DropDownMenu;
			ModelItem subMenuModelItem = m_AdornedControlModel;
			while (subMenu != null)
			{
				// 增加菜单模型
				dropDownMenuList.Insert(0, subMenuModelItem);

				// 获取父菜单
				subMenuModelItem = subMenuModelItem.Parent.Parent;
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;
			}

			int count = dropDownMenuList.Count;
			if (count == 0)
			{
				return;
			}

			List<FlexSubMenu> visiableList = new List<FlexSubMenu>();

			// 显示所有菜单
			for (int i = 0; i < count; i++)
			{
				subMenuModelItem = dropDownMenuList[i];
				subMenu = subMenuModelItem.GetCurrentValue() as FlexSubMenu;

				// 不是Ribbon菜单的子菜单，则需要添加到之前的Ribbon菜单的页面
				if (Designer == null || Designer.VisibleSubMenus.IndexOf(subMenu) == -1)
				{
					BaseDropDownButton parentButton = subMenuModelItem.Parent.GetCurrentValue() as BaseDropDownButton;
					if (parentButton != null)
					{
						if (!parentButton.Children.Contains(subMenu))
						{
							parentButton.Children.Add(subMenu);
						}
					}

					visiableList.Add(subMenu);

					// 当前菜单不可能是Ribbon菜单的按钮类型.
					FlexToolBarBaseButton baseButton = subMenuModelItem.Parent.GetCurrentValue() as FlexToolBarBaseButton;
					if (baseButton != null)
					{
						baseButton.Refresh();
					}

					if (subMenu != null)
					{
						subMenu.Refresh();

						// 遍历下级菜单项，刷新菜单项
						foreach (FrameworkElement element in subMenu.Children)
						{
							if (element is FlexToolBarBaseButton)
							{
								FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
								item.Refresh();
							}
						}
					}
				}
			}

			if (visiableList.Count > 0)
			{
				// 添加界面上可见子菜单列表
				foreach (FlexSubMenu item in visiableList)
				{
					if (Designer != null)
					{
						if (Designer.VisibleSubMenus.IndexOf(item) == -1)
						{
							Designer.VisibleSubMenus.Add(item);
						}
					}
				}
			}

			dropDownMenuList.Clear();
			visiableList.Clear();
		}

		/// <summary>
		/// 获取添加菜单项接口ComboBox
		/// </summary>
		internal ComboBox AddMenuItemComboBox
		{
			// Null before CreateAdornerPanel and after DestroyAdornerPanel.
			get
			{
				return m_AddMenuItemComboBox;
			}
		}

		/// <summary>
		/// 控件不选中的时候清空.
		/// </summary>
		protected override void Deactivate()
		{
			// 不监听一些事件
			DesignerView view = GetDesignerView();
			// Teardown runs in the reverse of Activate: view events, menu events, then the adorner
			// through CleanUp, with the base provider last.
			if (view != null)
			{
				view.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
				view.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
			}

			if (m_DropDownMenu != null)
			{
				m_DropDownMenu.Unloaded -= new RoutedEventHandler(DropDownMenu_Unloaded);
				m_DropDownMenu.SizeChanged -= new System.Windows.SizeChangedEventHandler(SubMenu_SizeChanged);
				// Clearing the menu lets the next Activate pass its already-wired check and attach
				// handlers again.
				m_DropDownMenu = null;
			}

			// 清理内存
			CleanUp();
			base.Deactivate();
		}

		///////////////////////////////////////////////////////////////////////
		// Protected Function
		///////////////////////////////////////////////////////////////////////

		/// <summary>
		/// 更新添加框状态
		/// </summary>
		protected void UpdateAddMenuItemComboBox()
		{
			// The old offset is first subtracted using the stored m_dOffset, then the box is
			// resized and the new offset added, so the vertical terms in m_Placement sum to the
			// new value. If a menu grows from 200 to 224 with a 24-high line, -176 and then 200
			// are added, for a net 200.
			SetAddMenuItemComboBoxPosition(true);
			SetAddMenuItemComboBoxSize();
			SetAddMenuItemComboBoxPosition(false);
		}

		/// <summary>
		/// 更新菜单的位置和大小
		/// </summary>
		/// <param name="sender">事件来源</param>
		/// <param name="e">事件参数</param>
		protected void SubMenu_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// After CleanUp the model is null and size changes are ignored; otherwise the owning
			// drop-down button is refreshed before the ComboBox is refitted.
			if (m_AdornedControlModel == null)
			{
				return;
			}

			// 刷新按钮
			if (m_AdornedControlModel.Parent != null)
			{
				ModelItem parentDropDownButtonModelItem = m_AdornedControlModel.Parent;

				BaseDropDownButton dropDownButton = parentDropDownButtonModelItem.GetCurrentValue() as BaseDropDownButton;
				if (dropDownButton != null)
				{
					dropDownButton.Refresh();
				}
			}

			UpdateAddMenuItemComboBox();
		}

		/// <summary>
		/// 设置添加菜单项ComboBox大小
		/// </summary>
		protected void SetAddMenuItemComboBoxSize()
		{
			// Zoom is applied as a LayoutTransform with equal x and y scale; width follows the
			// menu's Width and height its LineHeight, so the box is one menu line tall.
			// m_DropDownMenu must be non-null here.
			if (m_AddMenuItemComboBox == null)
			{
				return;
			}

			DesignerView view = GetDesignerView();
			m_AddMenuItemComboBox.LayoutTransform = new ScaleTransform(view.ZoomLevel, view.ZoomLevel);

			m_AddMenuItemComboBox.Width = m_DropDownMenu.Width;
			m_AddMenuItemComboBox.Height = m_DropDownMenu.LineHeight;

		}

		/// <summary>
		/// 设置添加菜单项ComboBox位置
		/// </summary>
		/// <param name="bReverse">父菜单标志</param>
		protected void SetAddMenuItemComboBoxPosition(bool bReverse)
		{
			if (m_AddMenuItemComboBox == null)
			{
				return;
			}

			// True subtracts the previously stored offset; false stores menu Height minus box
			// Height in m_dOffset and adds it, along with a zero horizontal term.
			if (bReverse)
			{
				m_Placement.PositionRelativeToContentHeight(0, -m_dOffset);
			}
			else
			{
				m_dOffset = m_DropDownMenu.Height - m_AddMenuItemComboBox.Height;
				m_Placement.PositionRelativeToContentWidth(0, 0);
				m_Placement.PositionRelativeToContentHeight(0, m_dOffset);
			}
		}

		/// <summary>
		/// 更新Ribbon菜单的可见子栏
		/// </summary>
		protected void UpdateVisibleSubPanel()
		{
			// panel stays null when the menu is not under a FlexRibbonStrip, and that null is
			// still passed to the designer.
			FlexRibbonPanel panel = null;

			ModelItem stripModelItem = GetStripModelItem();
			if (stripModelItem != null)
			{
				// GetStripModelItem returns only items whose value is a FlexRibbonStrip, so this
				// cast gives a strip.
				FlexRibbonStrip strip = stripModelItem.GetCurrentValue() as FlexRibbonStrip;
				panel = strip.RibbonPanel;
			}

			if (Designer != null)
			{
				// 更新主菜单可见栏
				Designer.UpdateVisibleSubPanel(panel);
			}
		}

		/// <summary>
		/// 更新Ribbon菜单的可见子菜单显示列表
		/// </summary>
		protected void UpdateVisibleSubMenuForRibbonMenu()
		{
			// 更新主菜单可见菜单
			if (Designer != null)
			{
				// The designer's list is updated first; the parent menu position refresh runs even
				// when there is no Designer.
				Designer.UpdateVisibleSubMenuList(m_DropDownMenu);
			}

			// 如果父菜单是一个菜单项，则需要刷新在Ribbon菜单中的位置.
			DesignerUtil.RefreshParentMenuPos(m_DropDownMenu);
		}

		/// <summary>
		/// 取得菜单父对象所在的栏ModelItem
		/// </summary>
		/// <returns>菜单父对象所在的栏ModelItem</returns>
		protected ModelItem GetPanelSubPanelModelItem()
		{
			// The strip's grandparent is returned unchecked; ShowParentSubPanel verifies that it
			// holds a FlexRibbonPanel.
			ModelItem stripModelItem = GetStripModelItem();
			if (stripModelItem != null)
			{
				// 先获取当前对象所在的栏，然后通过栏获取栏对应的FlexRibbonPanel
				return stripModelItem.Parent.Parent;
			}

			return null;
		}

		/// <summary>
		/// 取得菜单所在栏的ModelItem
		/// </summary>
		/// <returns>菜单所在栏的ModelItem</returns>
		protected ModelItem GetStripModelItem()
		{
			// The direct case is submenu → button → strip. Otherwise the walk starts at the
			// grandparent and, while its parent is a BaseDropDownButton, checks that button's
			// parent for a strip, or else continues from that parent. For submenu → button →
			// submenu → button → strip it returns on the first iteration, and a non-button parent
			// or the root gives null.
			if (m_AdornedControlModel == null)
			{
				return null;
			}

			// 直接父菜单是栏
			if ((m_AdornedControlModel.Parent != null) &&
				(m_AdornedControlModel.Parent.Parent != null) &&
				(m_AdornedControlModel.Parent.Parent.GetCurrentValue() is FlexRibbonStrip))
			{
				return m_AdornedControlModel.Parent.Parent;
			}
			// 当前菜单项的多级菜单
			else if ((m_AdornedControlModel != null) && (m_AdornedControlModel.Parent != null) && (m_AdornedControlModel.Parent.Parent != null))
			{
				// Each pass moves two levels up: the enclosing submenu's parent button, then that
				// button's parent.
				ModelItem parentStripModelItem = m_AdornedControlModel.Parent.Parent;

				// 向最上层父菜单寻找，菜单项的菜单项的菜单项等等...
				while (parentStripModelItem.Parent != null)
				{
					// 父菜单项不是菜单
					if (!(parentStripModelItem.Parent.GetCurrentValue() is BaseDropDownButton))
					{
						break;
					}
					else
					{
						ModelItem parentDropDownButtonModelItem = parentStripModelItem.Parent;

						// 父菜单项的父菜单是栏
						if ((parentDropDownButtonModelItem.Parent != null) && (parentDropDownButtonModelItem.Parent.GetCurrentValue() is FlexRibbonStrip))
						{
							// 返回
							return parentDropDownButtonModelItem.Parent;
						}

						// 不是栏，则继续向上找
						parentStripModelItem = parentDropDownButtonModelItem.Parent;
					}
				}
			}

			return null;
		}

		///////////////////////////////////////////////////////////////////////
		// Event Handler.
		///////////////////////////////////////////////////////////////////////

		/// <summary>
		/// 幕布布局更新事件
		/// </summary>
		/// <param name="sender">事件来源</param>
		/// <param name="e">事件参数</param>
		protected void DesignView_LayoutUpdated(object sender, EventArgs e)
		{
			// Runs on every layout pass of the view while the provider is active, removing
			// decorator margins and bounds each time.
			DesignerView view = GetDesignerView();

			DesignerUtility.RemoveDecoratorMargins(view);
			DesignerUtility.RemoveDecoratorBounds(view);
		}

		/// <summary>
		/// 幕布缩放事件
		/// </summary>
		/// <param name="sender">事件来源</param>
		/// <param name="e">事件参数</param>
		protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
		{
			// A zoom change rescales and repositions the ComboBox through the same undo, resize
			// and reposition sequence used for size changes.
			DesignerView view = GetDesignerView();
			if (view == null)
			{
				return;
			}

			UpdateAddMenuItemComboBox();
		}
		#endregion Adorner函数.
	}
}
