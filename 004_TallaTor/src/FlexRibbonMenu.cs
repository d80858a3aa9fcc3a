/*
 * Hosts a horizontal row of ribbon tabs and tool items in a WPF panel, scrolls that row with left
 * and right scroll bars when it is wider than the panel, and places a pin button at the right
 * edge. Items is the ordered logical list; Children holds only what is displayed now, and
 * ReloadItems and ReLayoutMenuItems keep the two in step. The DuringReloadItems, DuringLayout and
 * DuringChildrenChanged flags stop the collection and visual-child handlers from reloading again
 * while those bulk passes run. ShowMenu loads saved RMSSettings, rebuilds Items from the saved
 * item IDs and runs DoFirstLayoutInit; SaveSettings and HideMenu write the state back. In
 * customization mode the menu also handles drag and drop of items, and outside it a hover timer
 * shows tooltips and the arrow keys move between buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor {
	/// <summary>
	/// These attributes put the panel in the designer toolbox; DesignMode then changes how
	/// measuring, arranging, rendering and item bookkeeping behave throughout the class.
	/// </summary>
	[DesignTimeVisible(true)]
	[Microsoft.Windows.Design.ToolboxBrowsable(true)]
	[ToolboxItem(true)]
	public class FlexRibbonMenu : Panel   {

		#region ctor & init & re-init

		/// <summary>
		/// Initialize is virtual and is called from the base constructor, so an override in a
		/// derived class runs before that class's own constructor body and its field initializers
		/// have already run.
		/// </summary>
		public FlexRibbonMenu() : base() {
			Initialize();
		}

		/// <summary>
		/// Overriding the Width and Height metadata sends every change of either property to the
		/// static callbacks, which pass it on to the instance WidthChangedEvent and
		/// HeightChangedEvent so the design-time bounds stay in step.
		/// </summary>
		static FlexRibbonMenu() {
			DefaultStyleKeyProperty.OverrideMetadata( typeof(FlexRibbonMenu), new FrameworkPropertyMetadata(typeof(FlexRibbonMenu)));
			Control.FocusableProperty.OverrideMetadata( typeof(FlexRibbonMenu), new UIPropertyMetadata(true));
			FrameworkElement.WidthProperty.OverrideMetadata( typeof(FlexRibbonMenu), new FrameworkPropertyMetadata(new PropertyChangedCallback( WidthChangedEvent)));
			FrameworkElement.HeightProperty.OverrideMetadata( typeof(FlexRibbonMenu), new FrameworkPropertyMetadata(new PropertyChangedCallback( HeightChangedEvent)));
		}

		/// <summary>
		/// Each handler hooked up here is removed again in Destroy, so a handler added here needs a
		/// matching removal there.
		/// </summary>
		protected virtual void Initialize() {

			if (!DesignMode) {
				// Setting ID goes through the ID setter, which handles another menu that has the
				// same ID and moves the next-ID counter forward. The menu starts hidden and
				// becomes visible only through ShowMenu and DoFirstLayoutInit.
				ID = SystemManager.FlexParameters.GetNextRibbonMenuID();
				Visibility = Visibility.Hidden;
				
			}

			Background = new SolidColorBrush(Colors.Transparent);

			Focusable = true;
			IsEnabled = true;
			Opacity = 1;

			// The pin button is created before the scroll bars, and only outside design mode;
			// Menu_Loaded and Items_CollectionChanged later decide whether it is shown.
			CreateButtons();

			// The scroll bars are created once and kept; ReLayoutMenuItems adds them to Children
			// and removes them as the row overflows or fits.
			if (m_LeftScrollBar == null)
				m_LeftScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.LEFT);

			if (m_RightScrollBar == null)
				m_RightScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.RIGHT);			
						
			SizeChanged += new SizeChangedEventHandler(Menu_SizeChanged);
			Initialized += new EventHandler(Menu_Initialized);
			IsEnabledChanged += new DependencyPropertyChangedEventHandler(Menu_IsEnabledChanged);
			Loaded += new RoutedEventHandler(Menu_Loaded);
			
			// Items_CollectionChanged subscribes to the events of each item added to Items and
			// unsubscribes those of each removed item.
			Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
			ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);			
		}

		/// <summary>
		/// When the panel loads, the pin button is added only if there is at least one item or the
		/// designer is active. Inside the container previewer the pin button is removed instead and
		/// nothing else is done.
		/// </summary>
		protected void Menu_Loaded(object sender, RoutedEventArgs e) {

			if (DesignMode) {
				if (DesignerUtility.IsDotNet45Version())
					DesignerUtility.SelectItem(this);
			}

			if (InsideContainerPreviewer) {
				if (m_PinButton != null && Children.Contains(m_PinButton))
					Children.Remove(m_PinButton);
				return;
			}

			if (Items.Count() > 0 || DesignMode) {
				if (m_PinButton != null && m_PinButton.Parent == null)
					Children.Add(m_PinButton);
			}
		}

		/// <summary>
		/// Returns the menu to its hidden, not-yet-laid-out state. Marking the stored press
		/// position invalid makes AllowDrag refuse a drag until a new left-button press records a
		/// fresh position.
		/// </summary>
		internal virtual void Reinitialize() {
			Focusable = true;
			IsEnabled = true;
			Opacity = 1;

			Background = new SolidColorBrush(Colors.Transparent);
			Point ptInvalid = new Point();
			MathUtil.MyUtil.SetPointToInvalid(ref ptInvalid);
			LeftButtonDownCursorPosAtMDIFrameCoord = ptInvalid;

			// A parent ID of -1 is the value that the settings code reads as belonging to the MDI
			// frame.
			m_nParentID = -1;

			m_bHidden = true;
			SettingsLoaded = false;

			// Clearing FirstLayoutDone makes the property setters stop writing into MenuSettings
			// until DoFirstLayoutInit runs again.
			m_bFirstLayoutDone = false;
		}
		#endregion
        
        #region Handle Events
		/// <summary>
		/// Refreshes the menu itself and then every displayed button, so each one redraws in its
		/// enabled or disabled look.
		/// </summary>
		protected void Menu_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			Refresh();

			foreach (UIElement element in Children) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton tool = element as FlexToolBarBaseButton;
					tool.Refresh();
				}
			}
		}

		/// <summary>
		/// Moves the row back by the 25-unit step and stops at zero; from an offset of 30, one
		/// click gives 5 and the next gives 0.
		/// </summary>
		internal void LeftScrollBar_Click(object sender, EventArgs e) {
			ScrollOffset -= m_dOffSetStep;
			ScrollOffset = Math.Max(0, ScrollOffset);

			ReLayoutMenuItems();

			FlexRibbonPanel panel = VisibleSubPanel;
		}

		internal void RightScrollBar_Click(object sender, EventArgs e) {
			// No upper bound is applied to the stored offset here; ReLayoutMenuItems and
			// ArrangeOverride clamp the value they use to the total width minus the visible width.
			ScrollOffset += m_dOffSetStep;

			ReLayoutMenuItems();

			FlexRibbonPanel panel = VisibleSubPanel;
		}        

		/// <summary>
		/// A theme change only needs a new layout pass and a redraw, since OnRender reads its brush
		/// from SystemManager each time.
		/// </summary>
		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e) {
			Refresh();
			InvalidateVisual();
		}		

		/// <summary>
		/// Any size change can change which items fit, so the scroll bars and the visible areas are
		/// rebuilt, and the clip rectangle is resized to match.
		/// </summary>
		protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e) {
			ReLayoutMenuItems();		
			UpdateClipRegion();
		}
		
		/// <summary>
		/// Runs when an item's visibility changes. It is skipped before initialization, in the
		/// designer and while ReloadItems is already running. Otherwise Children is rebuilt to show
		/// or hide the item and the hosting container is refreshed so its layout follows the new
		/// menu size.
		/// </summary>
		protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e) {
			if (!IsInitialized || DesignMode || DuringReloadItems)
				return;

			ReloadItems();

			// ParentContainer is null when the menu is detached or its parent is not a Panel, and
			// then there is nothing to refresh.
			if (ParentContainer == null)
				return;

			if (ParentContainer is SyronixMDIFrame) {
				SyronixMDIFrame mdi = ParentContainer as SyronixMDIFrame;
				mdi.Refresh();
			}
			else if (ParentContainer is FloatingPanel) {
				FloatingPanel fp = ParentContainer as FloatingPanel;
				fp.Refresh();
			}
			else if (ParentContainer is FlexPanel) {
				FlexPanel panel = ParentContainer as FlexPanel;
				panel.Refresh();
			}
			else if (ParentContainer is FlexDocument) {
				FlexDocument doc = ParentContainer as FlexDocument;
				doc.Refresh();
			}
		}

		/// <summary>
		/// Only FlexToolBarBaseButton items get subscriptions. Cloned items never take ownership
		/// and never get the replaced event, so only non-cloned items have Owner pointed at this
		/// Items list.
		/// </summary>
		private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
			if (e.OldItems != null) {
				for (int i = e.OldItems.Count, n = 0; n < i; n++) {
					object obj = e.OldItems[n];
					if (obj is FlexToolBarBaseButton) {
						FlexToolBarBaseButton item = obj as FlexToolBarBaseButton;
						item.VisibilityChangedEvent -= new VisibilityChangedEventHandler(Item_VisibilityChanged);
						item.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);

						if (!item.IsClonedItem) {
							item.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
							// Owner is cleared only if it still points at this list, so an item
							// that another container has already taken keeps its new owner.
							if (item.Owner == (Object)Items)
								item.Owner = null;
						}
					}
				}
			}
			if (e.NewItems != null) {
				for (int i = e.NewItems.Count, n = 0; n < i; n++) {
					object obj = e.NewItems[n];
					if (obj is FlexToolBarBaseButton) {
						FlexToolBarBaseButton item = obj as FlexToolBarBaseButton;
						item.VisibilityChangedEvent += new VisibilityChangedEventHandler(Item_VisibilityChanged);
						item.ItemDeletedEvent += new ItemDeletedEventHandler(Button_ItemDeletedEvent);
						if (!item.IsClonedItem) {
							item.ItemReplacedEvent += new ItemReplacedEventHandler(Button_ItemReplacedEvent);
							item.Owner = (Object)Items;
						}
					}
				}
			}

			// Bulk changes made by Menu_Initialized, OnVisualChildrenChanged, LoadItems,
			// ReloadItems and Button_ItemReplacedEvent set these flags; they only need the
			// subscriptions above, not another reload.
			if (DuringChildrenChanged || DuringReloadItems || m_bDuringReplaceItem)
				return;

			// The pin button is shown only while the menu has items or is in the designer, and
			// never inside the container previewer.
			if (m_PinButton != null) {
				if (InsideContainerPreviewer) {
					if (m_PinButton != null && Children.Contains(m_PinButton))
						Children.Remove(m_PinButton);
				}
				else {
					if (m_PinButton.Parent == null) {
						if (Items.Count() > 0 || DesignMode)
							Children.Add(m_PinButton);
					}
					
					else if (m_PinButton.Parent != null && Items.Count() == 0 && !DesignMode)
						Children.Remove(m_PinButton);
				}
			}

			// The saved list of visible item IDs is refreshed before Children is rebuilt, so the
			// settings follow the new order of Items.
			UpdateVisibleItemsIndexForSettings(ref m_MenuSettings);
			ReloadItems();
		}
		#endregion


		#region Event

		/// <summary>
		/// Raised from OnVisualChildrenChanged with an Add action when a child was added, and with
		/// Remove otherwise.
		/// </summary>
		public event NotifyCollectionChangedEventHandler VisualChildrenChanged;

		#endregion
        
        #region Event Handlers

		/// <summary>
		/// When the items were declared as children, they are copied into Items, skipping scroll
		/// bars and anything that is not a tool item. DuringChildrenChanged keeps
		/// Items_CollectionChanged from reloading on each add. The menu is then sized to the
		/// measured row. If Items already has content, nothing is done.
		/// </summary>
		protected void Menu_Initialized(object sender, EventArgs e) {
			if (Items.Count() > 0)
				return;

			DuringChildrenChanged = true;
			foreach (UIElement child in Children) {
				if (child == null)
					continue;
				if (child is ToolBarScrollBar)
					continue;
				if (TallaTorUtil.IsElementToolItem(child))
					Items.Add(child);
			}
			DuringChildrenChanged = false;						

			Size size = MeasureSize();

			if (size.IsEmpty)
				return;

			Width = size.Width;
			Height = size.Height;
		}

		/// <summary>
		/// Shows the ribbon panel of the selected tab when that panel is not attached. Otherwise,
		/// when the menu is pinned and the saved selected index points into Items, it shows that
		/// tab's panel. Then it refreshes whatever hosts the menu.
		/// </summary>
		protected void UpdateVisibleSubPanel() {

			FlexRibbonPanel panel = VisibleSubPanel;
			if (panel != null && panel.Parent == null) {
				SelectedTab.ShowRibbonPanel(true);
				PinButton.Refresh();
			}
			else if (Pinned && MenuSettings != null && MenuSettings.SINDEX != -1 && MenuSettings.SINDEX >= 0 && MenuSettings.SINDEX < Items.Count()) {
				FlexRibbonMenuTab tab = Items[MenuSettings.SINDEX] as FlexRibbonMenuTab;
				if (tab != null)
					tab.ShowRibbonPanel(false);
			}
						
			if (Parent == null)
				return;

			// A menu in a panel or document caption refreshes its owning panel or document.
			// Otherwise, outside the designer, the MDI caption panel is updated.
			if (Parent is PanelCaptionPanel) {
				PanelCaptionPanel cap = Parent as PanelCaptionPanel;
				cap.ParentPanel.Refresh();
				return;
			}

			if (Parent is DocumentCaptionPanel) {
				DocumentCaptionPanel cap = Parent as DocumentCaptionPanel;
				cap.ParentDocument.Refresh();
				return;
			}

			if (!DesignMode) {
				TallaTorDockingManager.MDIParent.CaptionPanel.Update();
			}
		}		

		/// <summary>
		/// Outside the designer, every added child with no explicit size gets the default button
		/// size and a zero margin. The scroll bars get their click and mouse-enter handlers only
		/// while they are attached. ReLayoutMenuItems adds and removes them often, so each add here
		/// is matched by the removal below.
		/// </summary>
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);

			if (!DesignMode) {
			
				if (visualAdded != null && visualAdded is FrameworkElement) {
					FrameworkElement element = visualAdded as FrameworkElement;

					if (Double.IsNaN(element.Width) )
						element.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;

					if (Double.IsNaN(element.Height) )
						element.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

					element.Margin = new Thickness(0);
					
					if (element is FlexToolBarBaseButton) {
						FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
						item.SizeChanged += new SizeChangedEventHandler(MenuItem_SizeChanged);
					}
					
					if (visualAdded == m_LeftScrollBar) {
						// A scroll bar is as wide as the system thickness and as tall as the menu.
						m_LeftScrollBar.Width = SystemInformation.ToolBarScrolBarThickness;
						m_LeftScrollBar.Height = Height;

						m_LeftScrollBar.Click += new ClickEventhandler(LeftScrollBar_Click);
						m_LeftScrollBar.MouseEnter += new System.Windows.Input.MouseEventHandler(LeftScrollBar_MouseEnter);
					}
					if (visualAdded == m_RightScrollBar) {
						m_RightScrollBar.Width = SystemInformation.ToolBarScrolBarThickness;
						m_RightScrollBar.Height = Height;

						m_RightScrollBar.Click += new ClickEventhandler(RightScrollBar_Click);	
						m_RightScrollBar.MouseEnter += new System.Windows.Input.MouseEventHandler(RightScrollBar_MouseEnter);
					}
				}

				if (visualRemoved != null && visualRemoved is FrameworkElement) {
					if (visualRemoved is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button = visualRemoved as FlexToolBarBaseButton;
						button.SizeChanged -= new SizeChangedEventHandler(MenuItem_SizeChanged);
					}
					
					if (visualRemoved == m_LeftScrollBar) {
						m_LeftScrollBar.Click -= new ClickEventhandler(LeftScrollBar_Click);
						m_LeftScrollBar.MouseEnter -= new System.Windows.Input.MouseEventHandler(LeftScrollBar_MouseEnter);
					}
					if (visualRemoved == m_RightScrollBar) {
						m_RightScrollBar.Click -= new ClickEventhandler(RightScrollBar_Click);
						m_RightScrollBar.MouseEnter -= new System.Windows.Input.MouseEventHandler(RightScrollBar_MouseEnter);
					}
				}

			}

			// The remaining work reacts to single changes; ReloadItems and ReLayoutMenuItems move
			// many children at once and handle layout themselves.
			if (!IsInitialized)
				return;

			if (DuringReloadItems || DuringLayout)
				return;

			DuringChildrenChanged = true;
			
			// In the designer Children is the source of truth, so Items is rebuilt from the tool
			// items among the displayed children.
			if (DesignMode) {
				Items.Clear();
				foreach (UIElement element in Children) {
					if (TallaTorUtil.IsElementToolItem(element))
						Items.Add(element);
				}
			}
			
			
			if (VisualChildrenChanged != null) {
				NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(visualAdded != null ? NotifyCollectionChangedAction.Add : NotifyCollectionChangedAction.Remove, visualAdded != null ? visualAdded : visualRemoved);

				VisualChildrenChanged(this, args);
			}

			// In the designer the panel resizes itself to the measured row after each child
			// change, so the designer surface follows the content.
			if (DesignMode) {
				Size size = MeasureSize();
				if (!size.IsEmpty) {
					Width = size.Width;
					Height = size.Height;
					Refresh();
				}
			}
			DuringChildrenChanged = false;

			
		}

		/// <summary>
		/// Entering a scroll bar clears the hover state of every tab, so no tab stays highlighted
		/// under the bar.
		/// </summary>
		void RightScrollBar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			foreach (UIElement element in Items) {
				if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					tab.Hit = false;
				}
			}
		}

		void LeftScrollBar_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			foreach (UIElement element in Items) {
				if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					tab.Hit = false;
				}
			}
		}

		protected void MenuItem_SizeChanged(object sender, SizeChangedEventArgs e) {
		}


		/// <summary>
		/// The animation helper and the tooltip exist only outside the designer; IsAnimating,
		/// Animated and PopupToolTip use them.
		/// </summary>
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			
			if (m_AnimateRibbonMenu == null && !DesignMode) {
				m_AnimateRibbonMenu = new AnimatedRibbonMenu(this);
			}

			if (!DesignMode && ToolTipControl == null) {
				ToolTipControl = new FlexToolTip();
				ToolTipControl.Arrow = true;
			}
		}		

		/// <summary>
		/// Records where the left button went down, in MDI-frame coordinates, so AllowDrag can
		/// measure how far the pointer has moved since.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);

			Point ma = TallaTorUtil.GetMousePosAtMDIFrame();
			LeftButtonDownCursorPosAtMDIFrameCoord = ma;
		}

		/// <summary>
		/// In customization mode a click selects the item under the pointer for the customization
		/// tools.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {

			if (TorsaVoToolItemManager.CustomizationMode)
				TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

			base.OnMouseLeftButtonUp(e);

			
		}

		/// <summary>
		/// Leaving the menu clears the hovered item, stops the hover timer and hides the tooltip.
		/// In customization mode it also clears the hit state of every button.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e) {

			HitItem = null;
			

			DestroyMouseHoverTimer();

			if (ToolTipControl != null)
				ToolTipControl.Hide();


			if (TorsaVoToolItemManager.CustomizationMode) {

				foreach (UIElement element in Items) {
					if (element is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
						button.Hit = false;
					}
				}
			}


			base.OnMouseLeave(e);
		}

		/// <summary>
		/// A move event at the same point as the previous one does no work. While a drag is
		/// running, moves are ignored so the hover logic does not run during it.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			Point mp = e.GetPosition(this);
			if (m_ptPreviousMousePos == mp)
				return;

			m_ptPreviousMousePos = mp;

			if (TorsaVoToolItemManager.DuringDragging)
				return;

			// Starts a customization drag once AllowDrag allows it. DragDrop.DoDragDrop blocks
			// until the drop ends. When it reports Move, the item is removed here because the
			// target has already inserted it; a reorder inside this menu reports None from
			// Drop_Regular, so the item is not deleted.
			if (AllowDrag(e)) {
				TorsaVoToolItemManager.DuringDragging = true;
				ReleaseMouseCapture();
				// Marking the press position invalid stops a second drag from starting from the
				// same press after this one ends.
				MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
				TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

				UIElement draggedItem = HitItem;
				DragDropEffects ddEffect = DragDropEffects.Copy | DragDropEffects.Move;

				// A tab can only be moved, never copied, and its ribbon panel is closed before the
				// drag starts.
				if (HitItem is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = HitItem as FlexRibbonMenuTab;
					tab.CloseRibbonPanel(true, false);

					ddEffect = DragDropEffects.Move;
				}

				DraggedData data = new DraggedData();
				data.Source = this;
				data.DraggedItem = draggedItem;
				DragDropEffects effect = DragDrop.DoDragDrop(this, data, ddEffect);
				TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

				if (effect == DragDropEffects.Move)
					DeleteItem(draggedItem, true);

				TorsaVoToolItemManager.DuringDragging = false;
			}
			
			else {		
				// Hover tracking runs only while the left button is up. When the hovered item
				// changes, the hit state of every other button is cleared before HitItem is
				// updated.
				if (e.LeftButton == MouseButtonState.Released) {
					UIElement hitItem = HitTestItem();

					if (HitItem != hitItem) {

						foreach (UIElement element in Items) {
							if (element is FlexToolBarBaseButton) {
								FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
								if (button != hitItem)
									button.Hit = false;
							}
						}

						HitItem = hitItem;
					}
					// When the tooltip is already showing, the timer uses a twentieth of the 500
					// ms interval, which is 25 ms, so moving to another item updates the tooltip
					// almost at once.
					if (!TorsaVoToolItemManager.CustomizationMode) {
						if (ToolTipControl.Parent != null)
							CreateMouseHoverTimer(m_nHoverTimerInterval / 20);
						else
							CreateMouseHoverTimer(m_nHoverTimerInterval);
					}
				}
			}
		}	

		#endregion

		#region Rendering & drawing functions

		/// <summary>
		/// The background is drawn only when Width and Height are explicit numbers. While either is
		/// NaN the rectangle would have no size to use.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext) {
			base.OnRender(drawingContext);

			if (Double.IsNaN(Width) || Double.IsNaN(Height))
				return;

			Rect rect = new Rect(0, 0, Width, Height);
			drawingContext.DrawRectangle(SystemManager.FlexBrushes.ToolItemBackgroundBrush, null, rect);
			
			
			DrawAddItemButtonAreaDuringDesignMode(drawingContext);
		}

		/// <summary>
		/// In the designer, a strip one default button wide at the right edge marks where new items
		/// go. With a menu 200 wide and a default width of 24, the strip spans x from 176 to 200.
		/// MeasureSize adds the same width in design mode.
		/// </summary>
		private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext) {
			if (!DesignMode)
				return;

			Pen pen = new Pen(new SolidColorBrush(Colors.LightGray), 4);
			Rect rect = new Rect(Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, 0, SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, Height);

			drawingContext.DrawRectangle(SystemColors.MenuBrush, pen, rect);

		}

		#endregion


		/// <summary>
		/// A detached menu ignores presses. Otherwise the hover timer stops and the menu takes
		/// focus, which removes focus from the other ribbon menus.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
			if (Parent == null)
				return;

			DestroyMouseHoverTimer();

			IsFocused = true;

			base.OnPreviewMouseDown(e);
		}

		#region Layout functions

		/// <summary>
		/// In the designer an unbounded or NaN constraint skips the resizing pass. In every other
		/// case ReCalculateSize normalizes the item sizes before the base measure runs.
		/// </summary>
		protected override Size MeasureOverride(Size constraint) {

			if (DesignMode) {
				if (Double.IsInfinity(constraint.Width) || Double.IsInfinity(constraint.Height) || Double.IsNaN(constraint.Width) || Double.IsNaN(constraint.Height))
					return base.MeasureOverride(constraint);
			}

			ReCalculateSize();

			return base.MeasureOverride(constraint);
		}

		/// <summary>
		/// Items are placed left to right starting at minus the clamped offset. For a total width
		/// of 600, a width of 400 and a ScrollOffset of 250, the offset becomes 200 and the first
		/// item sits at x = -200. Visible items that are not displayed still advance the position,
		/// so the displayed ones keep their place in the row.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeSize) {

			TallaTorUtil.SetPassInitialMeasure(this, true);
			
			bool designMode = DesignMode;

			double width = Width;
			double totolWidth = MeasureSize().Width;

			double offset = Math.Max(0, Math.Min(ScrollOffset, totolWidth - width));
			double left = -offset;

			if (!designMode && m_LeftScrollBar.Parent != null)
				m_LeftScrollBar.Arrange(new Rect(0, 0, m_LeftScrollBar.Width, m_LeftScrollBar.Height));


			foreach (UIElement element in Items) {
				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;
				
				if (!(element is FrameworkElement))
					continue;

				FrameworkElement item = element as FrameworkElement;
				if (designMode) {
					item.Arrange(new Rect(left, 0, item.Width, item.Height));
					left += item.Width;
				}
				else if (item.Parent == null) {
					left += item.Width;
				}
				else {
					item.Arrange(new Rect(left, 0, item.Width, item.Height));
					left += item.Width;
				}
			}

			if (!designMode && m_RightScrollBar.Parent != null) {
				// The right scroll bar sits at the right edge. The pin button sits 1 unit to its
				// left and 3 units down, or 1 unit from the edge when the bar is absent.
				m_RightScrollBar.Arrange(new Rect(Width - m_RightScrollBar.Width, 0, m_RightScrollBar.Width, m_RightScrollBar.Height));

				if (m_PinButton != null && m_PinButton.Parent != null) {
					m_PinButton.InvalidateArrange();
					m_PinButton.Arrange(new Rect(Width - m_PinButton.Width - 1 - m_RightScrollBar.Width, 3, m_PinButton.Width, m_PinButton.Height));
				}
			}
			else {
				if (m_PinButton != null && m_PinButton.Parent != null) {
					m_PinButton.InvalidateArrange();
					m_PinButton.Arrange(new Rect(Width - m_PinButton.Width - 1, 3, m_PinButton.Width, m_PinButton.Height));
				}
			}

			// Z-order is set again after every arrange, so the scroll bars and the insert symbol
			// stay above the items.
			ReorderZIndex();


			// The panel keeps the size it was given; its own width and height come from
			// MeasureSize through the callers that set Width and Height.
			return arrangeSize;
		}


		/// <summary>
		/// Sizes each visible item and makes the row one height. The height starts at the default
		/// button height and rises to the tallest item; every visible item then gets that height.
		/// With a default of 24 and buttons 22 and 40 tall, every item becomes 40 tall.
		/// </summary>
		protected void ReCalculateSize() {

			if (m_PinButton != null && m_PinButton.Parent != null) {
				// The pin button takes the medium caption-button size made 3 units shorter, which
				// matches the 3-unit top offset used in ArrangeOverride.
				Size pinButtonSize = SystemInformation.MediumCaptionButtonSize;
				pinButtonSize.Height -= 3;
				m_PinButton.InvalidateMeasure();
				m_PinButton.Width = pinButtonSize.Width;
				m_PinButton.Height = pinButtonSize.Height;
				m_PinButton.Margin = new Thickness(0);
			}

			double height;
			Size defaultSize = SystemManager.FlexParameters.DefaultToolBarButtonSize;
			height = defaultSize.Height;

			foreach (UIElement element in Items) {
				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;

				FrameworkElement item = element as FrameworkElement;
				double	h = 0;
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button =  item  as FlexToolBarBaseButton;


					Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);

					// A button that measures empty is skipped and does not take part in the row
					// height.
					if (size.IsEmpty)
						continue;

					if (button.Width != size.Width || button.Height != size.Height) {
						button.InvalidateMeasure();
						button.Width = size.Width;
						button.Height = size.Height;
					}
					button.Margin = new Thickness(0);
					h = button.Height;

				}
				else if (element is FrameworkElement) {
					item.InvalidateMeasure();
					if (Double.IsNaN(item.Width))
						item.Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;

					if (Double.IsNaN(item.Height))
						item.Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;

					item.Margin = new Thickness(0);
					h = item.Height;
				}

				height = Math.Max(height, h);
			}

			foreach (UIElement element in Items) {
				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;
				if (!(element is FrameworkElement))
					continue;

				FrameworkElement item = element as FrameworkElement;
				item.Height = height;
			}
		}
		#endregion

		/// <summary>
		/// Lays the menu out again at its current bounds. It returns early when the MDI frame is
		/// closing, when the parent panel is detached, or when the bounds are empty. Width and
		/// Height are set to the bounds only for the arrange and put back to NaN afterwards, so a
		/// menu that sizes itself keeps doing so.
		/// </summary>
		internal void Refresh() {
			
			if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
				return;

			if (Parent is FrameworkElement) {
				FrameworkElement parent = Parent as FrameworkElement;
				if (parent.Parent == null)
					return;
			}
			

			Rect bound = Bounds;

			if (bound.IsEmpty)
				return;

			bool	widthNaN = Double.IsNaN(Width);
			bool	heightNaN = Double.IsNaN(Height);

			InvalidateMeasure();
			Width = bound.Width;
			Height = bound.Height;
			Arrange(bound);

			if (widthNaN)
				Width = Double.NaN;
			if (heightNaN)
				Height = Double.NaN;
		}

		/// <summary>
		/// Outside the designer this empties Items. Destroy removes the collection handler before
		/// calling it, so the item events are unhooked in Destroy itself.
		/// </summary>
		protected virtual void CleanUp() {
			if (DesignMode)
				return;

			Items.Clear();
		}

		/// <summary>
		/// Tears the menu down in order. Setting Discarded destroys the tab panels, the hover timer
		/// stops, and every handler added in Initialize, on items and on scroll bars is removed.
		/// Items is cleared, the menu is unregistered, and the owner's MainRibbonMenu reference is
		/// cleared unless the menu is hibernant.
		/// </summary>
		internal virtual void Destroy() {
			if (DesignMode)
				return;

			Discarded = true;

			StopAllButtonAnimation();
			DestroyMouseHoverTimer();

			SizeChanged -= new SizeChangedEventHandler(Menu_SizeChanged);
			Initialized -= new EventHandler(Menu_Initialized);
			IsEnabledChanged -= new DependencyPropertyChangedEventHandler(Menu_IsEnabledChanged);
			Loaded -= new RoutedEventHandler(Menu_Loaded);
						
			Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
			ResourcesManager.ThemeChanged -= new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);			
			if (m_PinButton != null)
				m_PinButton.ClickEvent -= new ClickEventhandler(PinButton_Click);
			// The item events are removed here by hand because CleanUp clears Items after the
			// collection handler that would normally unhook them is gone.
			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton item = element as FlexToolBarBaseButton;
					item.VisibilityChangedEvent -= new VisibilityChangedEventHandler(Item_VisibilityChanged);
					item.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);

					if (!item.IsClonedItem)
						item.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
				}
			}

			if (m_LeftScrollBar != null) {
				m_LeftScrollBar.Click -= new ClickEventhandler(LeftScrollBar_Click);
				m_LeftScrollBar.MouseEnter -= new System.Windows.Input.MouseEventHandler(LeftScrollBar_MouseEnter);
			}
			if (m_RightScrollBar != null) {
				m_RightScrollBar.Click -= new ClickEventhandler(RightScrollBar_Click);
				m_RightScrollBar.MouseEnter -= new System.Windows.Input.MouseEventHandler(RightScrollBar_MouseEnter);
			}

						
			CleanUp();
			TallaTorDockingManager.RemoveRibbonMenu(this);

			if (MenuSettings == null || Hibernant)
				return;

			// A parent ID of -1 means the MDI frame's main menu. Any other ID is looked up as a
			// panel first and then as a document.
			if (MenuSettings.PID == -1)
				TallaTorDockingManager.MDIParent.MainRibbonMenu = null;

			else {
				FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
				if (panel != null)
					panel.MainRibbonMenu = null;

				else {
					FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
					if (doc != null)
						doc.MainRibbonMenu = null;
				}
			}
		}
		#region Layout	

		/// <summary>
		/// A static callback is required by the dependency-property metadata; it forwards to the
		/// instance method and ignores any other sender.
		/// </summary>
		static private void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			if (!(sender is FlexRibbonMenu))
				return;

			FlexRibbonMenu menu = sender as FlexRibbonMenu;
			menu.WidthChangedEvent();
		}

		/// <summary>
		/// The design-time bounds follow Width only in the designer and only after an Arrange has
		/// stored a non-empty rectangle.
		/// </summary>
		protected virtual void WidthChangedEvent() {
			if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(Width))
				return;

			m_rectBounds.Width = Width;
		}

		static private void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			if (!(sender is FlexRibbonMenu))
				return;

			FlexRibbonMenu menu = sender as FlexRibbonMenu;
			menu.HeightChangedEvent();
		}

		protected virtual void HeightChangedEvent() {
			if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(Height))
				return;

			m_rectBounds.Height = Height;
		}

		/// <summary>
		/// This hides UIElement.Arrange rather than overriding it, so only calls made through a
		/// FlexRibbonMenu reference, such as Refresh, store the rectangle that Bounds returns in
		/// the designer.
		/// </summary>
		public void Arrange(Rect finalRect) {
			m_rectBounds = finalRect;
			base.Arrange(finalRect);
		}

		#endregion

		#region virtual members

		/// <summary>
		/// In the designer, under a parent that is not one of this library's types, the stored
		/// rectangle is returned; in every other case the bounds are computed from the visual tree.
		/// </summary>
		public virtual Rect Bounds { 
			get { 
				if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
					return m_rectBounds;

				return TallaTorUtil.GetBounds(this);
			} 
		}

		public virtual Rect BoundsAtMDIFrame { 
			get {
				return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
			}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode { 
			get {
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

		/// <summary>
		/// The logical list of the menu's items in display order, separators included. Children
		/// holds only the subset currently displayed plus the scroll bars and the pin button.
		/// </summary>
		[Bindable(true), Browsable(false)]
		public FlexCollection<UIElement> Items {
			get { return m_lsItems; }
			set { m_lsItems = value; }
		}

		/// <summary>
		/// A customization setting for this ID overrides the stored title when it has non-null
		/// text. The setter writes the title into MenuSettings only after the first layout, then
		/// refreshes.
		/// </summary>
		[Browsable(true), Category("Name"), Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string Text {
			get {
				ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings setting = null;
				string text = null;
				if (TorsaVoToolItemManager.GetRibbonMenuCustomizationSettingByID(ID, ref setting)) {
					text = setting.Text;
					if (text != null)
						return text;
				}

				return m_csTitle;
			}
			set {
				if (m_csTitle == value)
					return;

				m_csTitle = value;
				if (MenuSettings != null && FirstLayoutDone)
					MenuSettings.Title = value;

				Refresh();
			}
		}

		/// <summary>
		/// Assigning settings stamps them with this menu's ID, so settings fetched by reference
		/// always carry the current ID.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal RMSSettings MenuSettings {
			get {
				return m_MenuSettings;
			}
			set {
				m_MenuSettings = value;
				if (m_MenuSettings != null)
					m_MenuSettings.ID = ID;
			}
		}

		/// <summary>
		/// Another registered menu with the same ID is destroyed and unregistered when it is
		/// hibernant. When it is live, this menu is marked Discarded, and DoFirstLayoutInit will
		/// later destroy it.
		/// </summary>
		[Category("Identity"), Browsable(true), Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public virtual long	ID {
			get { return m_nID; }
			set {
				FlexRibbonMenu menu = TallaTorDockingManager.GetRibbonMenuFromAllPalcesByID(value);		
				if (menu != null && menu != this) {
					if (menu.Hibernant) {
						menu.Destroy();
						TallaTorDockingManager.RemoveHibernantRibbonMenuByID(value);
						menu = null;
						GC.Collect();
					}
					else {
						Discarded = true;
					}
				}
				m_nID = value;

				if (DesignMode)
					return;

				// Whether the layout of this ID is persistent decides whether the menu accepts
				// drops.
				bool layoutPersistent = ResourcesManager.IsObjectLayoutPersistent(ID);
				AllowDrop = layoutPersistent;

				if (MenuSettings != null && FirstLayoutDone) {
					MenuSettings.ID = value;
				}
				// An ID at or above the next-ID counter moves the counter past it; for example,
				// with the counter at 1000, assigning 1500 sets it to 1501. A lower ID below the
				// user-defined start is rejected with a message box and an exception unless the
				// suite created the menu.
				if (!DesignMode) {
					if (m_nID >= SystemManager.FlexParameters.NextRibbonMenuID)
						SystemManager.FlexParameters.SetNextRibbonMenuID(m_nID + 1);
					else {
						if (!CreatedByTallaTorSuite && ID < FlexConstants.m_nUserDefinedControlStartID) {
							string csMessage = "The assigned ribbon menu ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a ribbon menu ID!";
							MessageBox.Show(csMessage, "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
							throw (new Exception(csMessage));
						}

					}
				}
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal long ParentID {
			get { return m_nParentID; }
			set {
				m_nParentID = value;

				if (MenuSettings != null && FirstLayoutDone)
					MenuSettings.PID = value;
			}
		}

		/// <summary>
		/// Setting this to true destroys each tab's ribbon panel, either the tab's RibbonPanel or a
		/// panel found as the tab's first child. Setting it back to false restores nothing.
		/// </summary>
		[Browsable(false)]
		protected bool Discarded {
			get { return m_bDiscarded; }
			set {
				m_bDiscarded = value;
				if (value) {
					foreach (UIElement element in Items) {
						if (element is FlexRibbonMenuTab) {
							FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
							if (tab.RibbonPanel != null) {
								tab.RibbonPanel.Destroy();
							}
							else if (tab.Children.Count > 0 && tab.Children[0] is FlexRibbonPanel) {
								FlexRibbonPanel panel = tab.Children[0] as FlexRibbonPanel;
								panel.Destroy();
							}
						}
					}
				}
			}
		}

		[Browsable(false)]
		internal bool FirstLayoutDone {
			get { return m_bFirstLayoutDone; }
			set { m_bFirstLayoutDone = value; }
		}

		/// <summary>
		/// Clearing the flag moves the menu from the hibernant list to the active list; setting it
		/// to true changes only the field.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		internal bool Hibernant {
			get { return m_bHibernant; }
			set {
				m_bHibernant = value;
				if (!m_bHibernant) {
					TallaTorDockingManager.RemoveHibernantRibbonMenuByID(ID);
					TallaTorDockingManager.AddRibbonMenu(this);
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		internal bool Hidden {
			get { return m_bHidden; }
			set {
				m_bHidden = value;
				if (MenuSettings != null && FirstLayoutDone)
					MenuSettings.Hidden = value;
			}
		}

		internal virtual bool GetSettings(ref RMSSettings settings) {
			settings = MenuSettings;

			return (MenuSettings != null);
		}

		/// <summary>
		/// Reports MDIFRAME when the menu is detached, directly in the MDI frame, or in any case it
		/// cannot classify. It reports PANEL or DOCUMENT when the menu's parent panel sits inside a
		/// FlexPanel or FlexDocument.
		/// </summary>
		internal TOOLBAR_PARENT_TYPE ParentType {
			get {
				if (Parent == null || !(Parent is Panel))
					return TOOLBAR_PARENT_TYPE.MDIFRAME;

				if (Parent is SyronixMDIFrame)
					return TOOLBAR_PARENT_TYPE.MDIFRAME;

				Panel parentPanel = Parent as Panel;
				if (parentPanel.Parent == null)
					return TOOLBAR_PARENT_TYPE.MDIFRAME;

				if (parentPanel.Parent is FlexPanel)
					return TOOLBAR_PARENT_TYPE.PANEL;

				if (parentPanel.Parent is FlexDocument)
					return TOOLBAR_PARENT_TYPE.DOCUMENT;

				return TOOLBAR_PARENT_TYPE.MDIFRAME;
			}
		}

		/// <summary>
		/// Returns the menu's grandparent, which is the panel or document that holds the caption
		/// panel, or the MDI frame when that is the direct parent. It is null when the parent is
		/// missing or not a Panel.
		/// </summary>
		internal object ParentContainer {
			get {
				if (Parent == null || !(Parent is Panel))
					return null;

				if (Parent is SyronixMDIFrame)
					return Parent as SyronixMDIFrame;

				Panel parentPanel = Parent as Panel;

				return parentPanel.Parent;
			}
		}

		/// <summary>
		/// Like ParentContainer, but it falls back to the MDI frame when the parent is the MDI
		/// frame or the parent panel is detached. When the parent is not a Panel, that parent is
		/// returned as it is.
		/// </summary>
		internal object Container {
			get {
				if (Parent == null || !(Parent is Panel))
					return Parent;

				if (Parent is SyronixMDIFrame)
					return TallaTorDockingManager.MDIParent.MDIFrame;

				Panel parentPanel = Parent as Panel;

				if (parentPanel.Parent == null)
					return TallaTorDockingManager.MDIParent.MDIFrame;

				return parentPanel.Parent;
			}
		}

		/// <summary>
		/// A detached menu always reads as unfocused and ignores writes. Setting true removes focus
		/// from every other ribbon menu, and each real change refreshes the menu.
		/// </summary>
		[Browsable(false)]
		internal virtual bool IsFocused {
			get { 				
				if (Parent == null)
					return false;

				return m_bIsFocused; 
			}
			set {
				if (Parent == null)
					return;

				if (IsFocused == value)
					return;

				m_bIsFocused = value;
				if (m_bIsFocused)
					TallaTorDockingManager.DeFocusOtherRibbonMenus(this);
				
				Refresh();
			}
		}

		/// <summary>
		/// Measures Text in the menu font at size 14 on one line, with word ellipsis, using en-us
		/// culture. It adds 10 units to the width and the height as padding.
		/// </summary>
		internal Size GetTitleArea() {
			Brush brush = new SolidColorBrush(Colors.Black);
			Typeface typeFace = new Typeface(SystemFonts.MenuFontFamily, FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);
			FormattedText ft = new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeFace, 14, brush);
			ft.TextAlignment = TextAlignment.Left;
			ft.Trimming = TextTrimming.WordEllipsis;
			ft.MaxLineCount = 1;

			return new Size(ft.Width + 10, ft.Height + 10);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool SettingsLoaded {
			get { return m_bSettingsLoaded; }
			set { m_bSettingsLoaded = value; }
		}

		[Browsable(false)]
		internal bool Closing {
			get { return m_bClosing; }
			set { m_bClosing = value; }
		}

		/// <summary>
		/// Returns the first checked tab. When no tab is checked and the menu is pinned, it returns
		/// the first tab; otherwise it returns null. With items [button, tabA, tabB], none checked
		/// and the menu pinned, the result is tabA.
		/// </summary>
		public virtual FlexRibbonMenuTab SelectedTab {
			get {
				int count = Items.Count();
				if (count == 0)
					return null;

				int defaultSelectIndex = -1;

				for (int n = 0; n < count; n++) {
					UIElement element = Items[n];
					if (element is FlexRibbonMenuTab) {
						if (defaultSelectIndex == -1 && Pinned)
							defaultSelectIndex = n;

						FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;

						if (tab.Checked)
							return tab;
					}
				}

				if (defaultSelectIndex != -1)
					return Items[defaultSelectIndex] as FlexRibbonMenuTab;

				return null;
			}
		}


		public virtual int SelectedIndex {
			get {
				FlexRibbonMenuTab tab = SelectedTab;
				if (tab != null)
					return Items.IndexOf(tab);

				return -1;
			}
		}

		/// <summary>
		/// The selected tab's ribbon panel, which may exist while not attached anywhere.
		/// </summary>
		internal FlexRibbonPanel VisibleSubPanel {
			get {
				FlexRibbonMenuTab tab = SelectedTab;

				if (tab != null) {
					return tab.RibbonPanel;
				}

				return null;
			}
		}

		internal bool DuringChildrenChanged {
			get { return m_bDuringChildrenChanged; }
			set { m_bDuringChildrenChanged = value; }
		}

		internal bool DuringReloadItems {
			get { return m_bDuringReloadItems; }
			set { m_bDuringReloadItems = value; }
		}

		[Browsable(false)]
		internal double ScrollOffset {
			get { return m_dScrollOffset; }
			set {
				if (m_dScrollOffset == value)
					return;

				m_dScrollOffset = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool DuringLayout {
			get { return m_bDuringLayout; }
			set { m_bDuringLayout = value; }
		}

		/// <summary>
		/// Changing the pin state saves it after the first layout. When the container is a tab
		/// sheet, the same value is passed to the main menu of the sheet's selected tab; the
		/// unchanged-value check at the top ends any chain of such updates. Finally the ribbon
		/// panel is shown or hidden.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool Pinned {
			get { return m_bPinned; }
			set {
				if (m_bPinned == value)
					return;

				m_bPinned = value;

				if (MenuSettings != null && FirstLayoutDone)
					MenuSettings.Pinned = value;

				object parent = Container;
				if (parent is FlexPanel) {
					FlexPanel panel = parent as FlexPanel;
					if (panel != null && panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET) {
						FlexPanelTabSheet sheet = panel as FlexPanelTabSheet;
						if (sheet != null) {
							FlexPanel selectedPanel = sheet.SelectedTab;
							if (selectedPanel != null && selectedPanel.MainRibbonMenu != null)
								selectedPanel.MainRibbonMenu.Pinned = value;
						}
					}
				}
				else if (parent is FlexDocument) {
					FlexDocument doc = parent as FlexDocument;
					if (doc != null && doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET) {
						FlexDocumentTabSheet sheet = doc as FlexDocumentTabSheet;
						if (sheet != null) {
							FlexDocument selectedDoc = sheet.SelectedTab;
							if (selectedDoc != null && selectedDoc.MainRibbonMenu != null)
								selectedDoc.MainRibbonMenu.Pinned = value;
						}
					}
				}

				UpdateVisibleSubPanel();
			}
		}

		/// <summary>
		/// Always returns null, and setting it clears the base tooltip, so the built-in WPF tooltip
		/// never appears and only the FlexToolTip driven by PopupToolTip is used.
		/// </summary>
		[Localizability(LocalizationCategory.ToolTip),
		Browsable(false)]
		public object ToolTip {
			get {
				return null;
			}
			set {
				base.ToolTip = null;
			}
		}

		[Browsable(true), Category("ToolTip"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowToolTip {
			get { return m_bShowToolTip;  }
			set { m_bShowToolTip = value;  }
		}

		[Browsable(false)]
		private FlexToolTip ToolTipControl {
			get { return m_ToolTip; }
			set {
				if (value != null && value == null)
					return;

				m_ToolTip = value;
			}
		}



		#region Menu Items System

		/// <summary>
		/// Checks the displayed children, not Items, against a point in MDI-frame coordinates. The
		/// dragged item is passed as excluded so it is never found as its own drop target.
		/// </summary>
		UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedButton) {
			foreach (UIElement element in Children) {
				if (element == excludedButton || !(element is FlexBaseToolItem))
					continue;

				FlexBaseToolItem item = element as FlexBaseToolItem;

				if (item.HitTest(ptMousePosAtMDIFrame))
					return item;
			}
			return null;
		}

		/// <summary>
		/// While a drop-down is hovered and the pointer is over its descendants, that drop-down
		/// stays the hit item. Otherwise the first item under the pointer is returned, and its Hit
		/// flag is set as a side effect.
		/// </summary>
		internal UIElement HitTestItem() {

			if (HitItem != null && HitItem is BaseDropDownButton) {
				BaseDropDownButton subMenu = HitItem as BaseDropDownButton;
				if (subMenu.HitTestDescendants()) {
					return HitItem;
				}
			}

			foreach (UIElement element in Items) {
				if (element is FlexBaseToolItem) {
					FlexBaseToolItem item = element as FlexBaseToolItem;

					if (item.HitTest()) {
						item.Hit = true;
						return item;
					}
				}
			}
			return null;
		}
		#endregion

		protected UIElement HitItem {
			get { return m_HitItem; }
			set { m_HitItem = value; }
		}

		[Browsable(false)]
		public System.Windows.Media.Geometry Clip {
			get {
				return base.Clip;
			}
			set {
				base.Clip = value;
			}
		}

		[Browsable(false)]
		public bool Focusable {
			get {
				return base.Focusable;
			}
			set {
				base.Focusable = value;
			}
		}

		/// <summary>
		/// Counts an object as part of the menu when it belongs to the selected tab, which covers
		/// the tab's ribbon panel, or when it is a visual descendant of this panel.
		/// </summary>
		internal bool IsChild(DependencyObject obj) {
			if (obj == null)
				return false;

			if (SelectedTab != null && SelectedTab.IsChild(obj))
				return true;

			return IsAncestorOf(obj);
		}

		/// <summary>
		/// Used by keyboard navigation. It returns the first displayed button marked Hit, or else a
		/// tab whose ribbon panel is attached.
		/// </summary>
		protected FlexToolBarBaseButton HitButton {
			get {
				foreach (UIElement element in Children) {
					if (element is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
						if (button.Hit)
							return button;

						if (button is FlexRibbonMenuTab) {
							FlexRibbonMenuTab tab = button as FlexRibbonMenuTab;
							if (tab.RibbonPanel != null && tab.RibbonPanel.Parent != null)
								return button;
						}
					}
				}

				return null;
			}
		}


		/// <summary>
		/// ReLayoutMenuItems sets VisibleArea to Rect.Empty only for buttons shown whole, so this
		/// returns the first displayed button that is fully visible, or -1.
		/// </summary>
		internal int FirstVisibleButtonIndex {
			get {
				int count = Items.Count();
				for (int n = 0; n < count; n++) {
					UIElement element = Items[n];
					if (element is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
						if (button.Parent != null) {
							if (button.VisibleArea.IsEmpty)
								return n;
						}
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// The same test as FirstVisibleButtonIndex, scanning from the end to find the last fully
		/// visible displayed button.
		/// </summary>
		internal int LastVisibleButtonIndex {
			get {
				int count = Items.Count();
				for (int n = count - 1; n >= 0; n--) {
					UIElement element = Items[n];
					if (element is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
						if (button.Parent != null) {
							if (button.VisibleArea.IsEmpty)
								return n;
						}
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// The animation helper is created in OnInitialized only outside the designer.
		/// </summary>
		internal bool IsAnimating {
			get { return m_AnimateRibbonMenu.IsAnimating;  }
		}

		/// <summary>
		/// Lets the ID setter accept IDs inside the reserved range.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		internal bool CreatedByTallaTorSuite {
			get { return m_bCreatedByTallaTorSuite; }
			set { m_bCreatedByTallaTorSuite = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Category("Layout")]
		new public double Width {
			get { return base.Width; }			
			set { base.Width = value; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Category("Layout")]
		new public double Height {
			get { return base.Height; }			
			set { base.Height = value; }
		}
		
		#region Rectangles & Points

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private Point LeftButtonDownCursorPosAtMDIFrameCoord {
			get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord;  }
			set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;  }
		}
		#endregion


		#region Animation


		/// <summary>
		/// Runs only in full view and only for a menu in the MDI frame. It gathers the floating
		/// panels, virtual tool strips and auto-hide bars docked at the top. If an animation is
		/// already running it is reversed; otherwise a new one starts and those elements are
		/// shifted by dTranslation. PinButton_Click calls this before toggling Pinned, so Pinned
		/// here is still the old state.
		/// </summary>
		internal void Animated(double dTranslation) {
			
			if (!TallaTorDockingManager.Settings.FullView)
				return;
						
			if (ParentType != TOOLBAR_PARENT_TYPE.MDIFRAME)
				return;

			SidePanel sidePanel = TallaTorDockingManager.MDIParent.CaptionPanel;
			List<long> lsVirtualToolStripIDs = sidePanel.GetAllVirtualToolStripIDs();
			List<long> lsPanelIDs = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FLEX_DOCKING_ALIGN.TOP);
			List<long> lsAutoHidenBarIDs = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FLEX_DOCKING_ALIGN.TOP);

			// With nothing docked at the top there is nothing to move, so no animation starts.
			if (lsPanelIDs.Count > 0 || lsVirtualToolStripIDs.Count > 0 || lsAutoHidenBarIDs.Count > 0) {

			
				if (m_AnimateRibbonMenu.IsAnimating) {
					m_AnimateRibbonMenu.ReverseAnimate();
					return;
				}

				m_AnimateRibbonMenu.Animated(lsPanelIDs, lsVirtualToolStripIDs, lsAutoHidenBarIDs);
				TallaTorDockingManager.TranslatePanels(lsPanelIDs, dTranslation, !Pinned);
				TallaTorDockingManager.TranslateAutoHidenBars(lsAutoHidenBarIDs, dTranslation, !Pinned);
				TallaTorDockingManager.TranslateVirtualToolStrips(lsVirtualToolStripIDs, dTranslation, !Pinned);
			}
		}
		#endregion
		#region Drag & Drop

		/// <summary>
		/// Turns drop acceptance on or off for the menu and for every tab in it.
		/// </summary>
		internal void EnableDrop(bool bEnableDrop) {
			AllowDrop = bEnableDrop;
			foreach (UIElement element in Items) {
				if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					tab.EnableDrop(bEnableDrop);
				}
			}
		}

		/// <summary>
		/// Converts the MDI-frame point to the hit item's own coordinates through screen space, and
		/// inserts after the item when the point is in its right half. For an item at index 3 that
		/// is 40 wide, x = 25 gives 4 and x = 15 gives 3. It returns -1 when there is no hit item,
		/// when the item is not in Items, or when its bounds are empty.
		/// </summary>
		private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame) {
			if (hitItem == null) 
				return -1;
			

			Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
			Point pt = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptScreen);
			int index = Items.IndexOf(hitItem);
			if (index == -1)
				return -1;

			Rect rect = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
			if (rect.IsEmpty)
				return -1;

			if (pt.X > rect.Width / 2)
				index++;

			return index;
		}

		/// <summary>
		/// Only tabs, combo boxes, sliders and text boxes are accepted as drops on a ribbon menu.
		/// </summary>
		private bool CanItemBeDropped(FlexBaseToolItem item) {
			if (item == null)
				return false;
			
			if (item is FlexRibbonMenuTab || item is FlexToolBarComboBox || item is FlexToolBarSlider || item is FlexToolBarTextBox)
				return true;

			return false;
		}

		/// <summary>
		/// From the sub-container list box, only a ribbon-menu-tab type ID can be dropped.
		/// </summary>
		private bool CanItemBeDropped_FromSubContainerListBox(object obj) {
			if (obj == null)
				return false;
			
			if (!(obj is TOOLCONTAINER_TYPEID))
				return false;

			TOOLCONTAINER_TYPEID typeID = (TOOLCONTAINER_TYPEID)obj;
			if (typeID == TOOLCONTAINER_TYPEID.RIBBONMENUTAB)
				return true;

			return false;
		}

		bool m_bInsideContainerPreviewer = false;
		internal bool InsideContainerPreviewer {
			get { return m_bInsideContainerPreviewer;  }
			set { m_bInsideContainerPreviewer = value; }
		}

		/// <summary>
		/// Over a non-empty menu the pointer must be on an item, but an empty menu accepts a drop
		/// anywhere. The drop copies when it comes from a list box or when Ctrl is held over an
		/// item from another container; otherwise it moves. Drop_Regular applies the same rule.
		/// </summary>
		private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData) {
			FlexBaseToolItem item = draggedData.DraggedItem as FlexBaseToolItem;
			Point pt = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

			UIElement hitItem = HitTestItem(pt, item);
			if (hitItem == null && Items.Count() > 0) {
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;											
				return null;
			}

			TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

			if (!CanItemBeDropped(item)) {
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;					
				return null;
			}

			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
			if ((draggedData.Source is FlexListBox) || (Keyboard.Modifiers == ModifierKeys.Control && item.Parent != this))
				e.Effects = DragDropEffects.Copy;
			else
				e.Effects = DragDropEffects.Move;

			return hitItem;
		}

		/// <summary>
		/// Drops from the sub-container list box always copy, because they create a new tab rather
		/// than taking an existing one.
		/// </summary>
		private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData) {
			Point pt = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

			UIElement hitItem = HitTestItem(pt, null);
			if (hitItem == null && Items.Count() > 0) {
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;											
				return null;
			}

			TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitItem;

			if (!CanItemBeDropped_FromSubContainerListBox((draggedData.DraggedItem))) {
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;					
				return null;
			}

			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);

			e.Effects = DragDropEffects.Copy; 
			return hitItem;
		}

		/// <summary>
		/// Reads only the first data format and handles only DraggedData. Sub-container drops are
		/// allowed only inside the container previewer. A null hit item with an effect other than
		/// None means an empty menu, and the insert symbol is then centred.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e) {
			

			base.OnDragOver(e);

			string[] formats = e.Data.GetFormats();			
			if (formats != null && formats.Length > 0) {
				object data = e.Data.GetData(formats[0]);
				if (data != null && data is DraggedData) {
					DraggedData draggedData = data as DraggedData;

					UIElement hitItem = null;

					if (TallaTorUtil.IsSubContainerListBox(draggedData.Source)) {
						if (!InsideContainerPreviewer) {
							e.Effects = DragDropEffects.None;
							e.Handled = true;											
							return;
						}

						hitItem = DragOver_FromSubContainerListBox(e, draggedData);
						if (hitItem == null && e.Effects == DragDropEffects.None)
							return;
					}
					else {
						hitItem = DragOver_Regular(e, draggedData);
						if (hitItem == null && e.Effects == DragDropEffects.None)
							return;
					}

					e.Handled = true;					
					Point pt = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
					
					UpdateInsertedItemSymbol(hitItem, pt);
					
					// The insert symbol has just become a child, so the z-order and the clip are
					// updated to keep it above the items and inside the menu.
					ReorderZIndex();
					UpdateClipRegion();
				}
				else {
					e.Effects = DragDropEffects.None;
					e.Handled = true;					
				}
			}
		}

		/// <summary>
		/// Works out the insert index from the drop point, using 0 for an empty menu. A move within
		/// this menu only reorders the items and reports None, so the drag source in OnMouseMove
		/// does not delete the item it has just moved.
		/// </summary>
		private void Drop_Regular(DragEventArgs e, DraggedData draggedData) {
			FlexToolBarBaseButton item = draggedData.DraggedItem as FlexToolBarBaseButton;

			if ((draggedData.Source is FlexListBox) || (Keyboard.Modifiers == ModifierKeys.Control && item.Parent != this))
				e.Effects = DragDropEffects.Copy;
			else
				e.Effects = DragDropEffects.Move;

			e.Handled = true;

			Point pt = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

			UIElement hitItem = HitTestItem(pt, item);
			int index = GetInsertIndex(hitItem, pt);


			if (index == -1 && Items.Count() == 0)
				index = 0;

			if (index != -1) {
				if (e.Effects == DragDropEffects.Move) {
					if (item.Parent == this) {
						MoveItem(index, item);
						e.Effects = DragDropEffects.None;
						e.Handled = true;
					}
					else
						InsertItem(index, item);
				}
				else if (e.Effects == DragDropEffects.Copy)
					CopyItem(index, item);
			}
		}

		/// <summary>
		/// Creates a new tab at the drop position, or at 0 when the menu is empty; a drop with no
		/// hit item over a non-empty menu creates nothing.
		/// </summary>
		private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData) {
			e.Effects = DragDropEffects.Copy;
			
			e.Handled = true;

			Point pt = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

			UIElement hitItem = HitTestItem(pt, null);
			int index = GetInsertIndex(hitItem, pt);

			if (index == -1 && Items.Count() == 0)
				index = 0;

			if (index != -1) {
				CreateItem(index, draggedData.DraggedItem);
			}
		}


		protected override void OnDrop(DragEventArgs e) {
			base.OnDrop(e);

			if (e.Data == null)
				return;

			string[] formats = e.Data.GetFormats();			
			if (formats != null && formats.Length > 0) {
				object data = e.Data.GetData(formats[0]);
				if (data != null && data is DraggedData) {
					DraggedData draggedData = data as DraggedData;
					if (TallaTorUtil.IsSubContainerListBox(draggedData.Source)) {
						if (!InsideContainerPreviewer)
							return;

						Drop_FromSubContainerListBox(e, draggedData);
						return;
					}

					Drop_Regular(e, draggedData);
					
				}
			}
		}

		/// <summary>
		/// Detaching the insert symbol also ends the clipping that UpdateClipRegion applied while
		/// it was shown.
		/// </summary>
		protected override void OnDragLeave(DragEventArgs e) {
			base.OnDragLeave(e);

			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
			UpdateClipRegion();
		}

		#endregion

		
		/// <summary>
		/// With no hit item, the symbol is centred in the menu and its SymbolHeight is set from the
		/// menu's width. Otherwise it sits at the hit item's left edge when the point is in the
		/// left half or exactly at the middle, and at the right edge when it is further right. This
		/// matches the strict test GetInsertIndex uses.
		/// </summary>
		void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame) {
			double symbolLeftAtMDIFrame = Double.NaN;
			double symbolTopAtMDIFrame = Double.NaN;

			if (hitItem == null) {
				Rect ri = BoundsAtMDIFrame;
				TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = ri.Width;
				symbolLeftAtMDIFrame = ri.Left + ri.Width / 2;
				symbolTopAtMDIFrame = ri.Top + ri.Height / 2;
			}
			else {
				Point ptAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
				Point relativePos = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptAtScreen);
				Rect rect = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
				if (rect.IsEmpty)
					return;

				TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rect.Height;
				TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

				symbolTopAtMDIFrame = rect.Top + rect.Height / 2;
				if (relativePos.X <= rect.Width / 2) {
					symbolLeftAtMDIFrame = rect.Left;
				}
				else {
					symbolLeftAtMDIFrame = rect.Right;
				}
			}

			TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
			TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(symbolLeftAtMDIFrame, symbolTopAtMDIFrame);
		}

		
		
		/// <summary>
		/// A drag needs customization mode, the left button held, a hovered item and a valid press
		/// position. It then starts once the pointer has moved at least 5 units on either axis;
		/// with a press at (100,10), a pointer at (104,14) does not start it and one at (105,10)
		/// does.
		/// </summary>
		protected virtual bool AllowDrag(MouseEventArgs e) {
			if (!TorsaVoToolItemManager.CustomizationMode || e.LeftButton != MouseButtonState.Pressed || HitItem == null)
				return false;

			Point ptLeftButtonDownCursorPosAtMDIFrameCoord = LeftButtonDownCursorPosAtMDIFrameCoord;

			bool bInvalid = MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDownCursorPosAtMDIFrameCoord);
			
			if (bInvalid)
				return false;

			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

			double offsetX = Math.Abs(ptMousePosAtMDIFrame.X - ptLeftButtonDownCursorPosAtMDIFrameCoord.X);
			double offsetY = Math.Abs(ptMousePosAtMDIFrame.Y - ptLeftButtonDownCursorPosAtMDIFrameCoord.Y);

			if (offsetX >= 5 || offsetY >= 5)
				return true;

			return false;
		}

		/// <summary>
		/// The menu clips to its own rectangle only while the insert symbol is one of its children
		/// in customization mode, so the symbol drawn at an item's edge stays inside the menu. The
		/// designer never clips.
		/// </summary>
		void UpdateClipRegion() {
			if (DesignMode) {
				ClipToBounds = false;
				Clip = null;
				VisualClip = null;
				return;
			}

			if (TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this) {
				ClipToBounds = true;
				RectangleGeometry rg = new RectangleGeometry(new Rect(new Size(Width, Height)), 0, 0);
				Clip = rg;
				VisualClip = rg;
			}
			else {
				ClipToBounds = false;
				Clip = null;
				VisualClip = null;
			}
		}
		/// <summary>
		/// Rebuilds Items in the order of the given IDs under DuringReloadItems. An ID of -1 reuses
		/// an existing separator or makes a new one. A known ID reuses the existing item and takes
		/// it out of Items, so a repeated ID matches the next copy. Other IDs are looked up in the
		/// manager and cloned when another container owns them, and unknown IDs are dropped.
		/// </summary>
		protected void LoadItems(long[] lsItemIDs) {
			DuringReloadItems = true;

			FlexCollection<UIElement> lsNewItems = new FlexCollection<UIElement>();			
			if (lsItemIDs != null) {
				foreach (long nItemID in lsItemIDs) {
					int nIndex = FindItemByID(nItemID);
					if (nIndex == -1) {
						if (nItemID == -1)
							lsNewItems.Add(new FlexSeparator());
						else {
							FlexToolBarBaseButton button;
							if (TorsaVoToolItemManager.GetToolItem(nItemID, out button)) {
								FlexToolBarBaseButton newButton = GenerateItem(button);
								// A looked-up button that another container owns and that is not
								// displayed here is replaced by a clone, so two containers never
								// share one element.
								if (newButton.Owner != null && newButton.Parent != this)
									newButton = TorsaVoToolItemManager.CloneItem(newButton, true);

								newButton.Owner = Items;
								lsNewItems.Add(newButton);
							}
						}
					}
					else {
						lsNewItems.Add(Items[nIndex]);
						Items.RemoveAt(nIndex);
					}
				}
			}


			// Cloned items left over are destroyed, scanning from the end because each one is
			// dropped. Non-cloned leftovers are only removed from Items by the Clear below.
			for (int n = Items.Count() - 1; n >= 0; n--) {
				FlexToolBarBaseButton button = Items[n] as FlexToolBarBaseButton;
				if (button != null && button.IsClonedItem) {
					button.Destroy(true);
					button = null;
				}
			}

			Items.Clear();
			Items.AddRange(lsNewItems);
			lsNewItems.Clear();

			DuringReloadItems = false;
		}

		/// <summary>
		/// Does nothing without settings, or when no IDs were saved and the settings were never
		/// loaded. Settings marked loaded with a null ID list empty the menu, because
		/// LoadItems(null) builds an empty list.
		/// </summary>
		protected virtual void LoadItems() {
			if (MenuSettings == null || (MenuSettings.VIDs == null && !MenuSettings.Loaded))
				return;


			LoadItems(MenuSettings.VIDs);
		}

		/// <summary>
		/// Puts the new item at the old item's index. When the old item was displayed, the new one
		/// is displayed too. m_bDuringReplaceItem stops Items_CollectionChanged from rebuilding
		/// settings and children midway. A discarded menu ignores the event.
		/// </summary>
		protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e) {
			if (Discarded)
				return;

			m_bDuringReplaceItem = true;

			int nIndex = -1;
			bool bParent = false;
			if (e.OldItem != null && e.OldItem is FlexToolBarBaseButton) {
				FlexToolBarBaseButton oldButton = e.OldItem as FlexToolBarBaseButton;
				nIndex = Items.IndexOf(oldButton);
				bParent = (oldButton.Parent != null);
				if (bParent)
					TallaTorUtil.DisConnectFromParent(oldButton);
						
				Items.Remove(e.OldItem);
			}

			if (e.NewItem != null && e.NewItem is FlexToolBarBaseButton) {
				FlexToolBarBaseButton newButton = e.NewItem as FlexToolBarBaseButton;
				if (nIndex != -1)
					Items.Insert(nIndex, newButton);
				if (bParent) {
					if (newButton.Parent != this)
						TallaTorUtil.DisConnectFromParent(newButton);
					if (newButton.Parent == null)
						Children.Add(newButton);
				}
			}

			m_bDuringReplaceItem = false;
		}		

		/// <summary>
		/// A deleted button leaves Items, and Items_CollectionChanged then removes its handlers.
		/// </summary>
		protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e) {
			if (e.ItemDeleted != null && e.ItemDeleted is FlexToolBarBaseButton) {
				FlexToolBarBaseButton oldButton = e.ItemDeleted as FlexToolBarBaseButton;
				Items.Remove(oldButton);
			}
		}
		
		/// <summary>
		/// Resolves a clone to its OriginalButton, so the rest of the code always works with the
		/// item that carries the real ID.
		/// </summary>
		FlexToolBarBaseButton GenerateItem(FlexToolBarBaseButton button) {
			FlexToolBarBaseButton newButton = button.OriginalButton == null ? button : button.OriginalButton;

		
			return newButton;
		}

		/// <summary>
		/// nIndex is a position in the list before removal. Moving right shifts the later items
		/// down by one once the button is removed, so it is inserted at nIndex-1. With A B C D,
		/// moving A to index 3 gives B C A D. An index equal to the count moves the button to the
		/// end.
		/// </summary>
		void MoveItem(int nIndex, FlexToolBarBaseButton button) {
			if (!Items.Contains(button))
				return;
			if (nIndex < 0 || nIndex > Items.Count())
				return;
			int nCurrentIndex = Items.IndexOf(button);
			if (nCurrentIndex >= nIndex) {
				Items.Remove(button);
				Items.Insert(nIndex, button);
			}
			else {
				Items.Remove(button);
				Items.Insert(nIndex - 1, button);
			}
		}
		/// <summary>
		/// Ignores null buttons, buttons already present and indexes outside 0..Count. A clone is
		/// made when the original button is owned elsewhere, the dragged button is itself a clone
		/// and the original is not displayed here. Otherwise the original is inserted and becomes
		/// owned by this Items list.
		/// </summary>
		internal void InsertItem(int nIndex, FlexToolBarBaseButton button) {
			if (button == null)
				return;

			if (Items.Contains(button))
				return;
			if (nIndex < 0 || nIndex > Items.Count())
				return;
			FlexToolBarBaseButton original = TorsaVoToolItemManager.GetOriginalButton(button);
			FlexToolBarBaseButton newButton = GenerateItem(original);

			FlexToolBarBaseButton actualButton = null;
			if (original.Owner != null && button != original && original.Parent != this)
				actualButton = TorsaVoToolItemManager.CloneItem(newButton, false);
			
			else {
				actualButton = newButton;
				original.Owner = Items;
			}

			Items.Insert(nIndex, actualButton);
		}
		/// <summary>
		/// Like InsertItem, but it has no check for a button already present, and it clones
		/// whenever the original is owned elsewhere and not displayed here, whether or not a clone
		/// was dragged.
		/// </summary>
		internal void CopyItem(int nIndex, FlexToolBarBaseButton button) {
			if (button == null)
				return;
			if (nIndex < 0 || nIndex > Items.Count())
				return;
			FlexToolBarBaseButton original = TorsaVoToolItemManager.GetOriginalButton(button);
			FlexToolBarBaseButton newButton = GenerateItem(original);

			FlexToolBarBaseButton actualButton = null;
			if (original.Owner != null && original.Parent != this)
				actualButton = TorsaVoToolItemManager.CloneItem(newButton, false);
			else {
				actualButton = newButton;
				original.Owner = Items;
			}


			Items.Insert(nIndex, actualButton);
		}

		/// <summary>
		/// Only a ribbon-menu-tab type ID at a valid index creates anything. The new tab is made
		/// visible, selected for customization, and its panel is shown.
		/// </summary>
		internal void CreateItem(int nIndex, object obj) {
			if (!(obj is TOOLCONTAINER_TYPEID))
				return;
			TOOLCONTAINER_TYPEID type = (TOOLCONTAINER_TYPEID)obj;

			if (type != TOOLCONTAINER_TYPEID.RIBBONMENUTAB)
				return;

			if ((nIndex < 0) || nIndex > Items.Count())
				return;

			FlexBaseToolItem newButton =  TorsaVoToolItemManager.CreateCustomizationContainer(type);
			newButton.Visibility = Visibility.Visible;

			Items.Insert(nIndex, newButton);

			TorsaVoToolItemManager.SelectedItemDuringCustomization = newButton;

			if (newButton is FlexRibbonMenuTab) {
				FlexRibbonMenuTab tab = newButton as FlexRibbonMenuTab;
				tab.ShowRibbonPanel(false);
			}
		}

		/// <summary>
		/// A tab's panel is closed before the tab leaves Items. A clone is unregistered from the
		/// manager and destroyed. A non-cloned button loses its Owner only when it is not moving to
		/// another container and still points at this list. The menu is then resized to its
		/// remaining items.
		/// </summary>
		internal void DeleteItem(UIElement element, bool bMoveToOtherContainer) {
			if (!Items.Contains(element))
				return;

			if (element is FlexRibbonMenuTab) {
				FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
				tab.CloseRibbonPanel(false, true);
			}

			Items.Remove(element);

			if (element is FlexToolBarBaseButton) {
				FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
				if (button.IsClonedItem) {
					TorsaVoToolItemManager.RemoveToolItem(button);

					button.Destroy(false);
					button = null;
				}
				else if (!bMoveToOtherContainer) {
					if (button.Owner == (Object)Items)
						button.Owner = null;
				}
			}

			Size size = MeasureSize();
			if (!size.IsEmpty) {
				Width = size.Width;
				Height = size.Height;
				Refresh();
			}
		}

		/// <summary>
		/// Refreshes each displayed button, then the visible ribbon panel's children, and then the
		/// menu itself.
		/// </summary>
		internal void RefreshChildren() {

			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton child = element as FlexToolBarBaseButton;
					if (child.Parent != null)
						child.Refresh();
				}
			}

			if (VisibleSubPanel != null) {
				VisibleSubPanel.RefreshChildren();
			}

			Refresh();
		}



		
		
		/// <summary>
		/// Runs once: it does nothing in the designer or when the pin button already exists.
		/// </summary>
		protected virtual void CreateButtons() {
			if (m_PinButton != null || DesignMode)
				return;		

			m_PinButton = new MDICaptionButton(this, CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN );
			m_PinButton.ClickEvent += new ClickEventhandler(PinButton_Click);
		}

		/// <summary>
		/// The animation runs with the old pin state, before Pinned is toggled.
		/// </summary>
		internal void PinButton_Click(object sender, EventArgs e) {
			if (TallaTorDockingManager.Settings.FullView)
				if (ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME)
					Animated(Height);

			Pinned = !Pinned;
		}
		
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal MDICaptionButton PinButton {
			get { return m_PinButton; }
		}

		/// <summary>
		/// An ID of -1 matches the first separator. Buttons are compared by their original button's
		/// ID, so a clone matches the ID it was cloned from.
		/// </summary>
		protected int FindItemByID(long nID) {
			int n = Items.Count();
			for (int i = 0; i < n; i++) {
				UIElement item = Items[i];
				if (nID == -1 && item is FlexSeparator)
					return i;
				if (item is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
					FlexToolBarBaseButton originalButton = TorsaVoToolItemManager.GetOriginalButton(button);
					if (originalButton.ID == nID)
						return i;
				}
			}
			return -1;
		}
		
		#region Fields


		internal AnimatedRibbonMenu m_AnimateRibbonMenu;
		
		private TallaTorDesigner m_Designer;		

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public TallaTorDesigner Designer {
			get { return m_Designer; }
			set { m_Designer = value; }
		}


		protected bool m_bSettingsLoaded;

		private bool m_bDiscarded = false;
		private bool m_bFirstLayoutDone = false;
		private bool m_bHibernant = false;

		[Browsable(false)]
		public Point InitMenuTopLeft_AtDesignTime {
			get { return m_ptInitMenuTopLeft_AtDesignTime; }
			set { m_ptInitMenuTopLeft_AtDesignTime = value; }
		}

		/// <summary>
		/// When the menu is attached (old parent null), drop acceptance follows customization mode
		/// and the selected tab's panel is shown. When it is detached, the selected tab's decorator
		/// is closed and its ribbon panel is disconnected, because the panel lives outside the
		/// menu.
		/// </summary>
		protected override void OnVisualParentChanged(DependencyObject oldParent) {
			base.OnVisualParentChanged(oldParent);

			TallaTorUtil.SetPassInitialMeasure(this, false);
			if (oldParent == null) {
				AllowDrop = TorsaVoToolItemManager.CustomizationMode;
				UpdateVisibleSubPanel();
			}
			else if (SelectedTab != null) {
				FlexRibbonMenuTab tab = SelectedTab;
				tab.Decorator.Close();
				TallaTorUtil.DisConnectFromParent(tab.RibbonPanel);
			}
		}

		/// <summary>
		/// NaN marks that no design-time position has been recorded.
		/// </summary>
		Point m_ptInitMenuTopLeft_AtDesignTime = new Point(Double.NaN, Double.NaN);
		

		private ToolBarScrollBar m_LeftScrollBar;
		private ToolBarScrollBar m_RightScrollBar;

		protected string m_csTitle = "FlexRibbonMenu";
		
		protected bool m_bHidden = true;
		
		private bool m_bShowToolTip = true;
		private long m_nID = -1;
		private long m_nParentID = -1;

		/// <summary>
		/// Hover delay in milliseconds before a tooltip shows; OnMouseMove divides it by 20 when a
		/// tooltip is already open.
		/// </summary>
		private int m_nHoverTimerInterval = 500;
		private FlexToolTip m_ToolTip;
		private MDICaptionButton m_PinButton;		

		/// <summary>
		/// Distance in units that each scroll-bar click moves the row.
		/// </summary>
		private double m_dOffSetStep = 25;
		protected double m_dScrollOffset = 0;

		private UIElement m_HitItem;

		protected bool m_bIsFocused = false;

		bool m_bClosing = false;
		
		private bool m_bDuringChildrenChanged =  false;
		private bool m_bDuringReloadItems =  false;
		private bool m_bDuringLayout =  false;

		private bool m_bPinned = false;

		private bool m_bCreatedByTallaTorSuite = false;

		/// <summary>
		/// Both coordinates start as NaN, and NaN is never equal to itself, so the first position
		/// compared never counts as unchanged.
		/// </summary>
		protected Point m_ptPreviousMousePos = new Point(Double.NaN, Double.NaN);		
		FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();
		List<UIElement> m_lsOriginalItems = new List<UIElement>();
		
		private bool m_bDuringReplaceItem = false;

		private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord = new Point(Double.NaN, Double.NaN);
		
		/// <summary>
		/// The IDs of the buttons that were visible when the menu first loaded settings.
		/// SaveDefaultSettings fills this once and RestoreDefaultSettings reloads from it.
		/// </summary>
		private long[] m_lsDefaultVisibleItemIDs;

		protected RMSSettings m_MenuSettings = null;

		/// <summary>
		/// Empty until Arrange stores a rectangle; WidthChangedEvent and HeightChangedEvent change
		/// it only after that.
		/// </summary>
		Rect m_rectBounds = Rect.Empty;

		/// <summary>
		/// A thread-pool timer; its callback runs off the UI thread, so MouseHoverTimer_Elapsed
		/// sends the hover check to the dispatcher.
		/// </summary>
		System.Threading.Timer m_MouseHoverTimer = null;
		#endregion

		#region Static functions		

		static internal void DetectMouseHover(FlexRibbonMenu menu) {
			menu.DetectMouseHover();
		}
		#endregion

		/// <summary>
		/// A hover is detected when the pointer has not moved since the last tick. The first tick
		/// compares against the position CreateMouseHoverTimer recorded, so with a 500 ms period a
		/// pointer that stays still shows its tooltip after about 500 ms.
		/// </summary>
		internal void DetectMouseHover() {
			Point pt = Mouse.GetPosition(this);

			if (m_ptPreviousMousePos == pt)
				MouseHover();

			m_ptPreviousMousePos = pt;
		}

		/// <summary>
		/// The timer is destroyed first, so each pause shows at most one tooltip until OnMouseMove
		/// starts the timer again. A pressed left button suppresses the tooltip.
		/// </summary>
		protected void MouseHover() {
			DestroyMouseHoverTimer();
			if (Parent == null)
				return;

			if (Mouse.LeftButton != MouseButtonState.Pressed)
				PopupToolTip();
		}

		/// <summary>
		/// An existing timer is reused by changing its period instead of creating a new one. The
		/// current pointer position becomes the reference for the next hover check.
		/// </summary>
		internal void CreateMouseHoverTimer(int nPeriod) {
			m_ptPreviousMousePos = Mouse.GetPosition(this);

			if (m_MouseHoverTimer != null) {
				m_MouseHoverTimer.Change(nPeriod, nPeriod);
				return;
			}

			System.Threading.TimerCallback callback = new System.Threading.TimerCallback(MouseHoverTimer_Elapsed);
			m_MouseHoverTimer = new System.Threading.Timer(callback);

			m_MouseHoverTimer.Change(nPeriod, nPeriod);
		}

		internal void DestroyMouseHoverTimer() {
			if (m_MouseHoverTimer == null)
				return;

			// A period of -1 is Timeout.Infinite, which stops the timer before it is disposed.
			m_MouseHoverTimer.Change(-1, -1);
			m_MouseHoverTimer.Dispose();
			m_MouseHoverTimer = null;
		}

		protected void MouseHoverTimer_Elapsed(object sender) {


			if (m_MouseHoverTimer == null)
				return;


			// Send is the highest dispatcher priority, so the hover check runs before other queued
			// UI work.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action)
								   (() =>
								   {
									   DetectMouseHover(this);
								   }));
			
		}

		/// <summary>
		/// The pin button's tooltip comes first and shows even when ShowToolTip is false. Otherwise
		/// the hovered button supplies the title, text, icon and help data. With no text the
		/// tooltip hides. It is shown again only when some content differs or it is not displayed,
		/// and otherwise it is only kept from hiding.
		/// </summary>
		protected void PopupToolTip() {
			string title = null, msg = null,contextnId = null, file = null;
			long itemID = -1;
			ImageSource icon = null;

			if (m_PinButton.Hit) {
				msg = m_PinButton.GetToolTipText();
			}
			else if (ShowToolTip) {
				UIElement element = HitTestItem();
				if (element != null && element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton child = element as FlexToolBarBaseButton;
					icon = child.Icon;
					itemID = child.ID;
					title = child.Text;
					msg = child.ToolTipText;
					contextnId = child.HelpContext;
					file = child.HelpFile;
				}
			}
			
			if (msg == null) {
				ToolTipControl.Hide();
			}
			else if (ToolTipControl.ToolTipText != msg || ToolTipControl.ToolTipTitle != title || ToolTipControl.HelpFile != file || ToolTipControl.ItemID != itemID || ToolTipControl.Parent == null) {
				Point pt = TallaTorUtil.GetMousePosAtMDIFrame();

				ToolTipControl.ToolTipTitle = title;
				ToolTipControl.Icon = icon;
				ToolTipControl.ItemID = itemID;
				ToolTipControl.HelpContext = contextnId;
				ToolTipControl.HelpFile = file;
				ToolTipControl.Show(msg, pt);	

			}
			else {
				ToolTipControl.StopHiding();
			}
		}

		

		#region Search

		/// <summary>
		/// Each button adds its matches, and then every entry in the list, including any that were
		/// there before the call, gets this menu's path inserted at position 0.
		/// </summary>
		internal void Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults) {
			foreach (UIElement element in m_lsItems) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					button.Search(csSearchContent, ref lsFoundResults);
				}
			}

			string menuPath = "RibbonMenu ( " + Text + " )";
			foreach (SearchItemInfo info in lsFoundResults) {
				info.Insert(0, menuPath);
			}
		}

		#endregion



		/// <summary>
		/// Left and Right move the selection among the buttons unless an active drop-down menu,
		/// combo box or list box owns the keys. Only those two keys are marked handled.
		/// </summary>
		internal void ProcessKeyDown(KeyEventArgs e) {
			switch (e.Key) {
				case Key.Left:
					if (TallaTorDockingManager.ActiveDropDownMenu != null)
						return;

					if (TallaTorDockingManager.ActiveComboBox != null)
						return;

					if (TallaTorDockingManager.ActiveListBox != null)
						return;

					MoveSelectedLeft(HitButton);
					break;
				case Key.Right:
					if (TallaTorDockingManager.ActiveDropDownMenu != null)
						return;

					if (TallaTorDockingManager.ActiveComboBox != null)
						return;


					if (TallaTorDockingManager.ActiveListBox != null)
						return;


					MoveSelectedRight(HitButton);
					break;
				case Key.Up:
					return;
				default:
					return;
			}
			e.Handled = true;
		}

		/// <summary>
		/// In customization mode the arrow keys are left to the base handler.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			
			if (!TorsaVoToolItemManager.CustomizationMode)
				ProcessKeyDown(e);

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Searches left from the current button for a visible, enabled button and wraps around
		/// from the end. With five items, the current one at 1 and item 0 disabled, the result is
		/// 4. If nothing qualifies, the wrap-around loop stops at the current index and the method
		/// returns without change.
		/// </summary>
		internal void MoveSelectedLeft(FlexToolBarBaseButton hitButton) {

			if (hitButton == null)
				return;

			int nNextIndex = -1;

			int i = Items.Count();
			for (int n = 0; n < i; n++) {
				UIElement element = Items[n];
				if (!(element is FlexToolBarBaseButton))
					continue;

				FlexToolBarBaseButton button = element as FlexToolBarBaseButton;

				if (button != hitButton)
					continue;

				int j;
				for (j = n - 1; j >= 0; j--) {
					UIElement element2 = Items[j];
					if (element2 is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button2 = element2 as FlexToolBarBaseButton;
						if ((byte)button2.Visibility == (byte)Visibility.Visible && button2.IsEnabled)
							break;
					}
				}
				// Not Found 
				if (j == -1) {
					for (j = i - 1; j > n; j--) {
						UIElement element2 = Items[j];
						if (element2 is FlexToolBarBaseButton) {
							FlexToolBarBaseButton button2 = element2 as FlexToolBarBaseButton;
							if ((byte)button2.Visibility == (byte)Visibility.Visible && button2.IsEnabled)
								break;
						}
					}
				}
				nNextIndex = j;
				break;
			}

			if (nNextIndex < 0 || nNextIndex >= i)
				return;


			FlexToolBarBaseButton nextButton = Items[nNextIndex] as FlexToolBarBaseButton;
			if (nextButton == hitButton)
				return;

			// The previous tab's panel is closed before the new button is scrolled into view,
			// given the pointer and focus, and has its own panel opened if it is a tab.
			if (hitButton is FlexRibbonMenuTab) {
				FlexRibbonMenuTab sourceTab = (hitButton as FlexRibbonMenuTab);
				sourceTab.CloseRibbonPanel(true, false);
			}

			hitButton.Hit = false;

			EnsureVisible(nextButton);


			TallaTorUtil.MoveCursorToTheCenter(nextButton);
			nextButton.Hit = true;
			TallaTorUtil.SetFocus(nextButton);

			if (nextButton is FlexRibbonMenuTab) {
				FlexRibbonMenuTab tab = nextButton as FlexRibbonMenuTab;
				tab.ShowRibbonPanel(true);
			}
		}

		/// <summary>
		/// The mirror of MoveSelectedLeft: it searches right, wraps around from index 0, and gives
		/// up when only the current button qualifies.
		/// </summary>
		internal void MoveSelectedRight(FlexToolBarBaseButton hitButton) {
			if (hitButton == null)
				return;

			int nNextIndex = -1;

			int i = Items.Count();
			for (int n = 0; n < i; n++) {
				UIElement element = Items[n];
				if (!(element is FlexToolBarBaseButton))
					continue;

				FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
				if (button != hitButton)
					continue;

				int j;
				for (j = n + 1; j < i; j++) {
					UIElement element2 = Items[j];
					if (element2 is FlexToolBarBaseButton) {
						FlexToolBarBaseButton button2 = element2 as FlexToolBarBaseButton;
						if ((byte)button2.Visibility == (byte)Visibility.Visible && button2.IsEnabled)
							break;
					}
				}
				// Not Found 
				if (j == i) {
					for (j = 0; j < n; j++) {
						UIElement element2 = Items[j];
						if (element2 is FlexToolBarBaseButton) {
							FlexToolBarBaseButton button2 = element2 as FlexToolBarBaseButton;
							if ((byte)button2.Visibility == (byte)Visibility.Visible && button2.IsEnabled)
								break;
						}
					}
				}
				nNextIndex = j;
				break;
			}
			if (nNextIndex >= i || nNextIndex < 0)
				return;


			FlexToolBarBaseButton nextButton = Items[nNextIndex] as FlexToolBarBaseButton;
			if (nextButton == hitButton)
				return;

			if (hitButton is FlexRibbonMenuTab) {
				FlexRibbonMenuTab sourceTab = (hitButton as FlexRibbonMenuTab);
				sourceTab.CloseRibbonPanel(true, false);
			}

			hitButton.Hit = false;
			EnsureVisible(nextButton);
			TallaTorUtil.MoveCursorToTheCenter(nextButton);
			nextButton.Hit = true;
			TallaTorUtil.SetFocus(nextButton);

			if (nextButton is FlexRibbonMenuTab) {
				FlexRibbonMenuTab tab = nextButton as FlexRibbonMenuTab;
				tab.ShowRibbonPanel(true);
			}
		}

		/// <summary>
		/// Scrolls by the widths of the items between the fully shown range and the target so the
		/// target comes into view. Does nothing when the button is already shown whole or is not in
		/// Items.
		/// </summary>
		public void EnsureVisible(FlexToolBarBaseButton visibleButton) {
			if (visibleButton == null)
				return;
			if (visibleButton.Parent != null && visibleButton.VisibleArea.IsEmpty)
				return;

			int nIndex = Items.IndexOf(visibleButton);
			if (nIndex == -1)
				return;

			int nFirstVisible = FirstVisibleButtonIndex;
			if (nFirstVisible == -1)
				return;

			if (nIndex > nFirstVisible) {
				int nLastVisible = LastVisibleButtonIndex;
				double dOffset = 0;

				// Scrolls right by the widths of the items after the last fully visible one, up to
				// and including the target. If the last fully visible item is at 4 and the target
				// is at 6, the widths of items 5 and 6 are added to the offset.
				for (int j = nLastVisible + 1; j <= nIndex; j++) {
					FlexToolBarBaseButton button = Items[j] as FlexToolBarBaseButton;
					if (button == null) {
						// A separator or other item moves the row by its own width, as in
						// ReLayoutMenuItems, which skips it while hidden.
						FrameworkElement item = Items[j] as FrameworkElement;
						dOffset += (byte)item.Visibility == (byte)Visibility.Visible ? item.Width : 0;
						continue;
					}
					Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
					dOffset += size.Width;
				}
				
				ScrollOffset += dOffset;
				ReLayoutMenuItems();
			}
			else if (nIndex < nFirstVisible) {
				double dOffset = 0;

				// Scrolls left by the widths of the items from just before the first fully visible
				// one down to the target.
				for (int j = nFirstVisible - 1; j >= nIndex; j--) {

					FlexToolBarBaseButton button = Items[j] as FlexToolBarBaseButton;
					if (button == null) {
						// A separator or other item moves the row by its own width, as in
						// ReLayoutMenuItems, which skips it while hidden.
						FrameworkElement item = Items[j] as FrameworkElement;
						dOffset += (byte)item.Visibility == (byte)Visibility.Visible ? item.Width : 0;
						continue;
					}
					Size size = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
					dOffset += size.Width;
				}
				
				ScrollOffset -= dOffset;
				ReLayoutMenuItems();
			}
		}

		/// <summary>
		/// Stops the animations of text boxes, sliders and combo boxes, and of every button inside
		/// each tab.
		/// </summary>
		internal void StopAllButtonAnimation() {
			foreach (UIElement element in Items) {
				if (element is FlexToolBarTextBox) {
					FlexToolBarTextBox textbox = element as FlexToolBarTextBox;
					textbox.StopAnimation();

				}
				else if (element is FlexToolBarSlider) {
					FlexToolBarSlider slider = element as FlexToolBarSlider;
					slider.StopAnimation();

				}
				else if (element is FlexToolBarComboBox) {
					FlexToolBarComboBox combo = element as FlexToolBarComboBox;
					combo.StopAnimation();

				}
				else if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					tab.StopAllButtonAnimation();
				}
			}
		}

		/// <summary>
		/// Remembers the pin state from before the menu went into the container previewer, so
		/// RestoreFromContainerPreviewer can put it back.
		/// </summary>
		bool m_bPinedBeforeShownInsideContainerPreviewer = false;

		/// <summary>
		/// Writes the current state into MenuSettings, unpins, closes and unchecks the selected
		/// tab, and takes the menu out of the previewer. A hidden menu is hidden again. Otherwise
		/// settings are applied again and the tab is reopened if the menu was pinned before. The
		/// earlier pin state is restored last.
		/// </summary>
		internal void RestoreFromContainerPreviewer() {
			InsideContainerPreviewer = false;

			UpdateVisibleItemsIndexForSettings(ref m_MenuSettings);

			MenuSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
			MenuSettings.ID = ID;
			MenuSettings.Title = Text;
			MenuSettings.Pinned = Pinned;
			MenuSettings.SINDEX = SelectedIndex;

			if (SelectedTab != null && SelectedTab.RibbonPanel != null)
				SelectedTab.RibbonPanel.SaveSettings();

			FlexRibbonMenuTab tab = SelectedTab;

			Pinned = false;

			if (tab != null) {
				tab.CloseRibbonPanel(false, true);
				tab.Checked = false;
			}

			TallaTorUtil.DisConnectFromParent(this);

			if (Hidden) {
				Visibility = Visibility.Hidden;
			}
			else {
				UpdateFromSettings(false);
				
				if (tab != null && m_bPinedBeforeShownInsideContainerPreviewer) {
					tab.Checked = true;
					tab.ShowRibbonPanel(false);
				}
			}

			Pinned = m_bPinedBeforeShownInsideContainerPreviewer;
		}

		/// <summary>
		/// A hidden menu is made visible, gets its settings fetched or created, and reloads its
		/// items; a visible menu saves its settings instead. The menu is then unpinned and
		/// detached, sized, added to the previewer grid, and shown pinned with a tab open.
		/// </summary>
		internal void ShowInContainerPreviewer(System.Windows.Controls.Grid containerPreviewer) {

			if (Hidden) {
				Visibility = Visibility.Visible;
				if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonMenuSettingsByID(ID, ref m_MenuSettings))
					CreateSettings();

				ReloadItems();
			}
			else
				SaveSettings();

			InsideContainerPreviewer = true;
			m_bPinedBeforeShownInsideContainerPreviewer = Pinned;

			FlexRibbonMenuTab tab = SelectedTab;

			Pinned = false;

			if (SelectedTab != null) {
				tab.CloseRibbonPanel(false, true);
				tab.Checked = false;
			}

			TallaTorUtil.DisConnectFromParent(this);

			Size size = MeasureSize();
			if (!size.IsEmpty) {
				Width = size.Width;
				Height = size.Height;
				Refresh();
			}
			containerPreviewer.Children.Add(this);

			// With no selected tab, the first item is opened only when it is a tab.
			if (tab == null && Items.Count() > 0)
				tab = Items[0] as FlexRibbonMenuTab;

			if (tab != null) {
				tab.Checked = true;
				tab.ShowRibbonPanel(false);
			}

			Pinned = true;

		}
		public virtual bool ShowMenu() {
			return ShowMenu(false);
		}

		/// <summary>
		/// Returns false in the designer, when a live menu with the same ID exists (this one is
		/// then marked discarded), or when LoadSettings returns false. A hibernant menu with the
		/// same ID is destroyed first. Otherwise the menu is marked visible, loads its settings and
		/// items, and runs DoFirstLayoutInit once.
		/// </summary>
		internal virtual bool ShowMenu(bool bShowImmediately) {
			if (DesignMode)
				return false;

			
		
			FlexRibbonMenu menu = TallaTorDockingManager.GetRibbonMenuFromAllPalcesByID(ID);		
			if (menu != null && menu != this) {
				if (menu.Hibernant) {
					menu.Destroy();
					TallaTorDockingManager.RemoveHibernantRibbonMenuByID(ID);
					menu = null;
					GC.Collect();
				}
				else {
					Discarded = true;

					
					return false;
				}
			}

			if (!Hidden)
				return true;

			ResourcesManager.RemoveUnCreatedToolBarInfo(ID);
			
			Hidden = false;

			// When showing immediately, the stored settings are marked visible before loading, so
			// LoadSettings does not read them as hidden.
			if (bShowImmediately && TallaTorDockingManager.MDIParent.Settings.GetRibbonMenuSettingsByID(ID, ref m_MenuSettings))
				m_MenuSettings.Hidden = false;

			if (!LoadSettings(bShowImmediately))
				return false;

			Closing = false;

			if (ResourcesManager.IsObjectLayoutPersistent(ID)) {
				TallaTorDockingManager.RemoveInvisibleRibbonMenuByID(ID);
				TallaTorDockingManager.RemoveHibernantRibbonMenuByID(ID);
			}

			SettingsLoaded = true;

			ReloadItems();
			if (!FirstLayoutDone)
				DoFirstLayoutInit();

			return true;
		}


		/// <summary>
		/// Runs once per show, and only after settings are loaded; HideMenu clears FirstLayoutDone
		/// so the next show runs it again. Setting FirstLayoutDone first lets the setters write
		/// into MenuSettings from here on. A discarded menu destroys itself. The menu then
		/// registers as its container's main menu, and for the MDI frame only when no main menu is
		/// set yet.
		/// </summary>
		internal void DoFirstLayoutInit() {
			if (FirstLayoutDone || !SettingsLoaded)
				return;

			FirstLayoutDone = true;

			if (Discarded) {
				Destroy();
				return;
			}

			if (!Hidden)
				Visibility = Visibility.Visible;

			if (MenuSettings == null)
				return;

			if (MenuSettings.PID == -1) {
				if (TallaTorDockingManager.MDIParent.MainRibbonMenu == null)
					TallaTorDockingManager.MDIParent.MainRibbonMenu = this;
			}
			else {
				FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
				if (panel != null)
					panel.MainRibbonMenu = this;
				else {
					FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
					if (doc != null)
						doc.MainRibbonMenu = this;
				}
			}
		}

		/// <summary>
		/// Counts the visible tool items and returns the empty-container size when there are none.
		/// Otherwise it sums the widths and takes the tallest height, starting from the default
		/// button height. With a default of 24×24 and buttons of 30.5×22 and 40×26, the result is
		/// 71×26 after rounding up. Only buttons raise the height.
		/// </summary>
		public virtual Size MeasureSize() {

			int nCount = 0;
			foreach (UIElement element in Items) {
				if (!TallaTorUtil.IsElementToolItem(element))
					continue;

				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;

				nCount++;

			}

			if (nCount == 0)
				return SystemManager.FlexParameters.EmptyToolItemContainerSize;


			double width = 0;
			Size size = SystemManager.FlexParameters.DefaultToolBarButtonSize;
			double height = size.Height;

			foreach (UIElement element in Items) {
				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;

				double	w = 0;
				double	h = 0;

				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;

					Size s2 = button.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);

					if (s2.IsEmpty)
						continue;

					w = s2.Width;
					h = s2.Height;
				}
				else if (element is FrameworkElement) {
					// Separators and other items are laid out at their own width, which
					// ReCalculateSize sets to the default button width when none is given.
					w = (element as FrameworkElement).Width;
					if (Double.IsNaN(w))
						w = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
				}
				width += w;
				height = Math.Max(height, h);
			}
			// In the designer the default button width is added for the drop strip that
			// DrawAddItemButtonAreaDuringDesignMode paints.
			if (DesignMode) {
				width += SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
				return new Size(Math.Ceiling(width), Math.Ceiling(height));
			}

			// Outside the designer the row is never narrower than one default button.
			width = Math.Max(SystemManager.FlexParameters.DefaultToolBarButtonSize.Width, width);

			return new Size(Math.Ceiling(width), Math.Ceiling(height));
		}

		/// <summary>
		/// Removes displayed tool items that are no longer in Items, scanning from the end because
		/// it removes as it goes. It disconnects hidden items, and inserts each visible item at its
		/// running position so Children follows the order of Items. The size and layout are redone
		/// only when something changed and the measured size differs from the current one.
		/// </summary>
		internal void ReloadItems() {
			DuringReloadItems = true;

			bool bChanged = false;

			int n = 0;

			int count = Children.Count;
			for (n = count - 1; n >= 0; n--) {
				UIElement element = Children[n];
				if (element != null && element is FlexBaseToolItem && !Items.Contains(element)) {
					Children.Remove(element);
					bChanged = true;
				}
			}

			n = 0;

			foreach (UIElement element in Items) {
				// Items holds separators as well as buttons, so each entry is taken as a
				// FrameworkElement.
				FrameworkElement button = element as FrameworkElement;
				if (!DesignMode && (byte)button.Visibility != (byte)Visibility.Visible) {
					if (button.Parent != null) {
						TallaTorUtil.DisConnectFromParent(button);
						bChanged = true;
					}
					continue;
				}

				if (button.Parent != this) {
					TallaTorUtil.DisConnectFromParent(button);
					Children.Insert(n, button);
					bChanged = true;
				}

				n++;
			}

			if (bChanged) {
				Size size = MeasureSize();
				if (!size.IsEmpty && (Width != size.Width || Height != size.Height)) {
					Width = size.Width;
					Height = size.Height;

					ReLayoutMenuItems();
				}

			}
			DuringReloadItems = false;
		}


		/// <summary>
		/// Hides the menu and, when its layout is persistent, saves the state and registers the
		/// menu as invisible. Saving happens only after the first layout, because SaveSettings
		/// needs FirstLayoutDone. FirstLayoutDone is cleared last, so the save still runs.
		/// </summary>
		internal virtual void HideMenu() {
			if (Hidden)
				return;

			Visibility = Visibility.Hidden;
			Hidden = true;

			SettingsLoaded = false;
			if (ResourcesManager.IsObjectLayoutPersistent(ID)) {
				if (FirstLayoutDone)
					SaveSettings();

				TallaTorDockingManager.AddInvisibleRibbonMenu(this);
			}

			FirstLayoutDone = false;
		}
		#region WRITE MENU SETTINGS
		/// <summary>
		/// New settings are created, stamped with the ID and registered only when the lookup fails
		/// and no settings object is held.
		/// </summary>
		internal virtual void CreateSettings() {
			
			if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonMenuSettingsByID(ID, ref m_MenuSettings) && MenuSettings == null) {
				MenuSettings = new RMSSettings();
				MenuSettings.ID = ID;

				TallaTorDockingManager.MDIParent.Settings.AddRibbonMenuSetting(ref m_MenuSettings);
			}
		}
		/// <summary>
		/// Saves nothing in the designer, before the first layout, for a non-persistent layout or
		/// without settings. The menu's own state is saved first, then that of each tab's ribbon
		/// panel and each drop-down's sub-menu. Loaded is set only for menus that are not
		/// hibernant.
		/// </summary>
		internal virtual void SaveSettings() {
			if (DesignMode)
				return;

			if (!FirstLayoutDone)
				return;

			if (!ResourcesManager.IsObjectLayoutPersistent(ID) || MenuSettings == null)
				return;


			UpdateVisibleItemsIndexForSettings(ref m_MenuSettings);

			MenuSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
			MenuSettings.ID = ID;
			MenuSettings.PID = ParentID;
			MenuSettings.Title = Text;
			MenuSettings.Hidden = Hidden;
			MenuSettings.Pinned = Pinned;
			MenuSettings.SINDEX = SelectedIndex;

			if (!Hibernant)
				MenuSettings.Loaded = true;
			
			foreach (UIElement element in Items) {
				if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					if (tab.RibbonPanel != null)
						tab.RibbonPanel.SaveSettings();
				}
				else if (element is BaseDropDownButton) {
					BaseDropDownButton button = element as BaseDropDownButton;
					if (button.SubMenu != null)
						button.SubMenu.SaveSettings();
				}
			}
		}

		#endregion

		#region LOAD Menu SETTINGS
		/// <summary>
		/// Applies the title and visibility from the settings; a hibernant menu is always treated
		/// as visible. A hidden result moves the menu to the invisible list and returns false.
		/// Otherwise the menu registers as the main menu of the MDI frame, panel or document named
		/// by PID.
		/// </summary>
		protected bool UpdateFromSettings(bool bShowImmediately) {
			
			if (MenuSettings == null)
				return false;

			
			CreatedByTallaTorSuite = MenuSettings.CreatedByTallaTorSuite;
			Text = MenuSettings.Title;

			if (Hibernant) {
				Hidden = false;
			}
			else {
				Hidden = MenuSettings.Hidden;
			}
			if (Hidden) {
				TallaTorDockingManager.RemoveRibbonMenu(this);
				TallaTorDockingManager.AddInvisibleRibbonMenu(this);
				return false;
			}

			if (MenuSettings.PID == -1)
				TallaTorDockingManager.MDIParent.MainRibbonMenu = this;
			else {
				FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
				if (panel != null)
					panel.MainRibbonMenu = this;
				else {
					FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
					if (doc != null)
						doc.MainRibbonMenu = this;
				}
			}

			return true;

		}

		/// <summary>
		/// Captures, only once and never in the designer, the IDs of the visible buttons in their
		/// current order, using each clone's original ID. With no visible buttons nothing is stored
		/// and a later call tries again.
		/// </summary>
		internal virtual void SaveDefaultSettings() {

			if (DesignMode || m_lsDefaultVisibleItemIDs != null)
				return;

			int nCount = 0;
			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					if ((byte)button.Visibility == (byte)Visibility.Visible)
						nCount++;
				}
			}

			if (nCount == 0)
				return;

			int n = 0;

			m_lsDefaultVisibleItemIDs = new long[nCount];
			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					if ((byte)button.Visibility == (byte)Visibility.Visible) {
						long	id = button.ID;
						if (button.IsClonedItem)
							id = button.OriginalButton.ID;
						m_lsDefaultVisibleItemIDs[n] = id;
						n++;
					}
				}
			}
		}

		/// <summary>
		/// Reloads the captured default items, resizes the menu, and asks each tab's panel and
		/// drop-down's sub-menu to restore its own defaults.
		/// </summary>
		internal void RestoreDefaultSettings() {
			if (m_lsDefaultVisibleItemIDs == null)
				return;

			LoadItems(m_lsDefaultVisibleItemIDs);

			ReloadItems();
			Size size = MeasureSize();
			if (!size.IsEmpty) {
				Width = size.Width;
				Height = size.Height;
			}

			foreach (UIElement element in Items) {
				if (element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					if (tab.RibbonPanel != null)
						tab.RibbonPanel.RestoreDefaultSettings();
				}
				else if (element is BaseDropDownButton) {
					BaseDropDownButton button = element as BaseDropDownButton;
					if (button.SubMenu != null)
						button.SubMenu.RestoreDefaultSettings();
				}
			}

		}
		/// <summary>
		/// The order matters. The menu registers itself, records its defaults before any saved list
		/// replaces them, then fetches or creates its settings. Items and title load before the
		/// Loaded check, so settings that were never loaded still get items. Pinned and Hidden come
		/// next, and a hidden menu returns false. ParentID is set last, before the
		/// container-specific step.
		/// </summary>
		internal virtual bool LoadSettings(bool bShowImmediately) {
			if (DesignMode || TallaTorDockingManager.MDIParent.Settings == null) {
				return true;
			}

			if (TallaTorDockingManager.GetRibbonMenuIndex(this) == -1)
				TallaTorDockingManager.AddRibbonMenu(this);

			if (!ResourcesManager.IsObjectLayoutPersistent(ID))
				return true;

			SaveDefaultSettings();

			if (!TallaTorDockingManager.MDIParent.Settings.GetRibbonMenuSettingsByID(ID, ref m_MenuSettings)) {
				CreateSettings();
				return true;
			}

			LoadItems();

			// The title is applied even when the settings were never fully loaded.
			Text = MenuSettings.Title;

			if (!MenuSettings.Loaded || MenuSettings == null)
				return true;

			CreatedByTallaTorSuite = MenuSettings.CreatedByTallaTorSuite;

			Pinned = MenuSettings.Pinned;


			if (Hibernant) {
				Hidden = false;
			}
			else {
				Hidden = MenuSettings.Hidden;
			}
						
			if (Hidden) {
				TallaTorDockingManager.RemoveRibbonMenu(this);
				TallaTorDockingManager.AddInvisibleRibbonMenu(this);
				return false;
			}

			ParentID = MenuSettings.PID;

			if (MenuSettings.PID == -1) {
				LoadSettingsAsMDIWindowMenu();				
				return true;
			}

			FlexPanel panel = TallaTorDockingManager.GetPanelByID(MenuSettings.PID);
			if (panel != null) {
				if (!LoadSettingsAsPanelMenu(bShowImmediately)) {
					HideMenu();
					TallaTorDockingManager.RemoveRibbonMenu(this);
					TallaTorDockingManager.AddInvisibleRibbonMenu(this);
					return false;
				}
			}
			else {
				FlexDocument doc = TallaTorDockingManager.GetDocumentByID(MenuSettings.PID);
				if (doc != null) {
					if (!LoadSettingsAsDocumentMenu(bShowImmediately)) {
						HideMenu();
						TallaTorDockingManager.RemoveRibbonMenu(this);
						TallaTorDockingManager.AddInvisibleRibbonMenu(this);
						return false;
					}
				}
			}

			return true;
		}

		protected bool LoadSettingsAsPanelMenu(bool bShowImmediately) {
			return true;
		}

		protected bool LoadSettingsAsDocumentMenu(bool bShowImmediately) {
			return true;
		}

		protected bool LoadSettingsAsMDIWindowMenu() {
			return true;
		}

		/// <summary>
		/// When customization is off, the saved list is a copy of the default IDs, or null when
		/// there are none, so later changes to either array do not affect the other. When it is on,
		/// the IDs of the visible buttons are written in order, using each clone's original ID.
		/// With no visible buttons the list stays null.
		/// </summary>
		protected void UpdateVisibleItemsIndexForSettings(ref RMSSettings settings) {
			if (settings == null)
				return;

			if (!TorsaVoToolItemManager.Customizationable) {
				if (m_lsDefaultVisibleItemIDs != null && m_lsDefaultVisibleItemIDs.Length > 0) {
					settings.VIDs = new long[m_lsDefaultVisibleItemIDs.Length];
					m_lsDefaultVisibleItemIDs.CopyTo(settings.VIDs, 0);
				}
				else
					settings.VIDs = null;
				return;
			}

			settings.VIDs = null;

			int nCount = 0;
			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					if ((byte)button.Visibility == (byte)Visibility.Visible)
						nCount++;
				}
			}

			if (nCount == 0)
				return;

			settings.VIDs = new long[nCount];

			int n = 0;
			foreach (UIElement element in Items) {
				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					if ((byte)button.Visibility == (byte)Visibility.Visible) {
						long	id = button.ID;
						if (button.IsClonedItem)
							id = button.OriginalButton.ID;

						settings.VIDs[n] = id;
						n++;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Sets the z-order in layers: borders at the bottom, then items and the pin button, then
		/// the insert symbol, then the scroll bars on top, where they cover partly scrolled items.
		/// With two borders, three items and one bar, the indexes are 0–1, 2–4 and 5.
		/// </summary>
		internal void ReorderZIndex() {

			int	i = 0;
			int nIndex = 0;
			for (i = 0; i < Children.Count; i++) {
				UIElement element = Children[i];
				if (element != null && element is Border) {
					SetZIndex(element, nIndex);
					nIndex++;
				}
			}

			for (i = 0; i < Children.Count; i++) {
				UIElement element = Children[i];
				if (element != null && !(element is Border) && !(element is ToolBarScrollBar) && element != TorsaVoToolItemManager.InsertedItemSymbol) {
					SetZIndex(element, nIndex);
					nIndex++;
				}
			}

			if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
				SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nIndex++);

			for (i = 0; i < Children.Count; i++) {
				UIElement element = Children[i];
				if (element != null && element is ToolBarScrollBar) {
					SetZIndex(element, nIndex);
					nIndex++;
				}
			}
			
		}

		/// <summary>
		/// A point in MDI-frame coordinates hits the menu when it lies inside the menu's bounds in
		/// that frame; a detached menu is never hit.
		/// </summary>
		public virtual bool HitTest(Point ptMousePosAtMDIFrame) {
			if (Parent == null)
				return false;

			Rect rect = BoundsAtMDIFrame;
			if (rect.IsEmpty)
				return false;

			return rect.Contains(ptMousePosAtMDIFrame);
		}

		/// <summary>
		/// Takes the current pointer position in MDI-frame coordinates, and returns false when the
		/// menu's bounds are not valid.
		/// </summary>
		internal virtual bool HitTest() {
			if (!TallaTorUtil.IsBoundsValid(this))
				return false;

			Point pt = TallaTorUtil.GetMousePosAtMDIFrame();
			return HitTest(pt);
		}

		internal bool Contains(FlexRibbonMenuTab tab) {

			return Items.Contains(tab);
		}

		/// <summary>
		/// Unchecks every tab except the excluded one. A tab whose panel is attached closes that
		/// panel, with animation if requested; any other tab closes its decorator and redraws.
		/// </summary>
		internal void CloseSubPanel(FlexRibbonMenuTab excludedItem, bool bAnimated) {
			foreach (UIElement element in Items) {
				if (element != null && element != excludedItem && element is FlexRibbonMenuTab) {
					FlexRibbonMenuTab tab = element as FlexRibbonMenuTab;
					tab.Checked = false;
 
					if (tab.RibbonPanel != null && tab.RibbonPanel.Parent != null) {
						tab.RibbonPanel.Close(bAnimated);
					}
					else {
						tab.Decorator.Close();
						tab.Refresh();
					}
				}
			}
		}


		/// <summary>
		/// Decides which items are displayed and how each is clipped. The width gets 2 units of
		/// slack. The offset is clamped to between 0 and the overflow. Scroll bars are added only
		/// on the side where content is hidden, and each one takes its thickness from the space
		/// left for items. A row that fits shows no bars and starts at 0 whatever ScrollOffset
		/// holds.
		/// </summary>
		internal bool ReLayoutMenuItems() {

			if (DuringLayout)
				return false;

			if (Double.IsNaN(Width) || Double.IsNaN(Height))
				return false;

			DuringLayout = true;
			
			double dLeftScrollBarWidth = 0;
			double width = Width + 2;
			double totalWidth = MeasureSize().Width;

			double dScrollOffset = Math.Max(0, Math.Min(ScrollOffset, totalWidth - width));
			double left = -dScrollOffset;


			if (width < totalWidth) {
				if (dScrollOffset > 0) {
					if (m_LeftScrollBar.Parent != this) {
						TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
						Children.Add(m_LeftScrollBar);
					}

					m_LeftScrollBar.SetBounds(new Rect(0, 0, SystemInformation.ToolBarScrolBarThickness, Height));
					width -= SystemInformation.ToolBarScrolBarThickness;
					// The left bar covers the start of the row, so the offset grows by its
					// thickness when deciding whether content is still hidden on the right.
					dScrollOffset += SystemInformation.ToolBarScrolBarThickness;
					dLeftScrollBarWidth = SystemInformation.ToolBarScrolBarThickness;
				}
				else if (m_LeftScrollBar.Parent != null) {
					TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
				}


				if (width + dScrollOffset < totalWidth) {
					if (m_RightScrollBar.Parent != this) {
						TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
						Children.Add(m_RightScrollBar);
					}
					m_RightScrollBar.SetBounds(new Rect(Width - SystemInformation.ToolBarScrolBarThickness, 0, SystemInformation.ToolBarScrolBarThickness, Height));
					width -= SystemInformation.ToolBarScrolBarThickness;
				}
				else if (m_RightScrollBar.Parent != null) {
					TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
				}
			}
			else {
				if (m_LeftScrollBar.Parent != null) {
					TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
				}

				if (m_RightScrollBar.Parent != null) {
					TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
				}

				left += dScrollOffset;
			}



			int nCount = Items.Count();

			int n2 = 0;
			double dRemain = width;
			double dOffset = left;


			// Example, with a menu 200 wide, a total of 300, an offset of 50, a bar thickness of
			// 12 and items 60 wide: the space left is 178 and the first item starts at -50 and
			// hides behind the left bar. The second starts at 10, is clipped to begin 2 units in,
			// and uses 58 units. The next two fit whole, and the rest are disconnected once no
			// space remains.
			for (n2 = 0; n2 < nCount; n2++) {
				FrameworkElement element = Items[n2] as FrameworkElement;
				if (element == null)
					continue;

				if (!DesignMode && (byte)element.Visibility != (byte)Visibility.Visible)
					continue;

				if (dRemain <= 0) {
					TallaTorUtil.DisConnectFromParent(element);
					continue;
				}
				if (element.Parent != this) {
					TallaTorUtil.DisConnectFromParent(element);
					Children.Add(element);
				}

				double dWidth = element.Width;
				double dOffset2 = dOffset == -1 ? 0 : dOffset;

				// An item that lies completely under the left scroll bar is disconnected, but it
				// still advances the running position.
				if (dOffset2 < dLeftScrollBarWidth && Math.Abs(dOffset2) + dLeftScrollBarWidth >= dWidth) {
					TallaTorUtil.DisConnectFromParent(element);
					dOffset += dWidth;
					continue;
				}

				if (element is FlexToolBarBaseButton) {
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;

					// VisibleArea records which part of a button shows: a part cut by the right
					// edge, by the left bar, or by both. It is Rect.Empty only for a button shown
					// whole, which is the test FirstVisibleButtonIndex and LastVisibleButtonIndex
					// rely on.
					if (dRemain < dWidth && dOffset2 < dLeftScrollBarWidth) {

						button.ClipToBounds = true;
						button.VisibleArea = new Rect(dLeftScrollBarWidth - dOffset2, 0, dRemain, button.Height);
					}
					else if (dRemain < dWidth) {
						button.ClipToBounds = true;
						button.VisibleArea = new Rect(0, 0, dRemain, button.Height);
					}
					else if (dOffset2 < dLeftScrollBarWidth) {
						button.ClipToBounds = true;
						button.VisibleArea = new Rect(dLeftScrollBarWidth - dOffset2, 0, dWidth, button.Height);
					}
					else {
						button.ClipToBounds = false;
						button.VisibleArea = Rect.Empty;
					}

					// A clip rectangle with zero width would show nothing, so that button is
					// disconnected instead of displayed.
					if (!button.VisibleArea.IsEmpty && button.VisibleArea.Width == 0) {
						TallaTorUtil.DisConnectFromParent(element);
					}
					else if (button.Parent != this) {
						TallaTorUtil.DisConnectFromParent(element);
						Children.Add(element);
					}
				}
				// Only the part of the item that lies to the right of the left bar uses up the
				// space left.
				if (dOffset2 < dLeftScrollBarWidth)
					dRemain -= (dWidth + dOffset2 - dLeftScrollBarWidth);

				else
					dRemain -= dWidth;

				dOffset += dWidth;
			}
			DuringLayout = false;

			Refresh();

			// After layout, a selected tab that is no longer displayed loses its decorator. A
			// displayed tab whose panel is expanding gets its decorator shown again, and the
			// decorator and panel are updated to the new positions.
			FlexRibbonMenuTab tab = SelectedTab;
			if (tab != null && tab.Decorator != null) {
				if (tab.Parent == null) {
					TallaTorUtil.DisConnectFromParent(tab.Decorator);
				}
				else {
					if (tab.Decorator.Parent != Parent && SelectedTab.RibbonPanel != null && SelectedTab.RibbonPanel.Expanding)
						tab.Decorator.Show();
				}


				SelectedTab.Decorator.Update();
				if (SelectedTab.RibbonPanel != null)
					SelectedTab.RibbonPanel.Refresh();
			}

			return true;
		}
	}
}
