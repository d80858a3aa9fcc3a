/*
 * Shows a row of ribbon categories below a ribbon menu tab, scrolls them with left and right
 * scroll bars when they do not fit, animates opening and closing, and lets categories be dragged,
 * reordered or created in customization mode. Items is the logical list of categories. ReloadItems
 * brings Children into line with it, ReLayoutMenuItems decides which categories stay attached and
 * how they are clipped for the current ScrollOffset, and ArrangeOverride places them. Three
 * System.Threading timers (animation, auto-close, hover tooltip) fire on pool threads and hand
 * their work to the MDI parent's dispatcher. The DuringReloadItems, DuringChildrenChanged and
 * DuringLayout flags stop the collection, visual-child and refresh handlers from re-entering each
 * other. Settings are stored under an ID taken from the associated tab's original button.
 */
namespace TallaTor
{
	using System;
	using System.Windows.Controls;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Input;
	using System.ComponentModel;

	[System.ComponentModel.ToolboxItem(true)]
	[Microsoft.Windows.Design.ToolboxBrowsable(true)]
	public class FlexRibbonPanel : Panel
	{
		/// <summary>
		/// Settings record for this panel, keyed by the ID from GetID. It is passed by ref to the
		/// settings store, which can replace the instance in place.
		/// </summary>
		protected FlexRibbonPanelSettings m_PanelSettings = null;
		/// <summary>
		/// Pixels that one click on a scroll bar moves ScrollOffset.
		/// </summary>
		private double m_dOffSetStep = 25;
		/// <summary>
		/// Created once in Initialize. ReLayoutMenuItems adds the scroll bars to Children or
		/// detaches them as needed, and OnVisualChildrenChanged hooks or unhooks their handlers as
		/// that happens.
		/// </summary>
		private ToolBarScrollBar m_LeftScrollBar;
		private ToolBarScrollBar m_RightScrollBar;
		private FrameworkElement m_AssociatedElement;
		private FlexToolTip m_ToolTip;
		/// <summary>
		/// Categories in display order. Children can hold fewer of them, plus scroll bars,
		/// separators and the shared insert marker.
		/// </summary>
		private FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();
		private UIElement m_HitItem;
		protected double m_dScrollOffset;
		private bool m_bDuringChildrenChanged;
		private bool m_bDuringReloadItems;
		private bool m_bDuringLayout;
		/// <summary>
		/// True while no dispatched animation step is waiting. AnimationTimer_Elapsed skips ticks
		/// while it is false, so at most one step is queued at a time.
		/// </summary>
		private bool m_bAnimationCycleExecuted = true;
		private bool m_bExpanding;
		private bool m_bSizeChanged = false;
		private bool m_bDiscarded = false;
		private System.Threading.Timer m_AnimationTimer = null;
		private System.Threading.Timer m_Timer = null;
		private System.Threading.Timer m_MouseHoverTimer = null;
		/// <summary>
		/// Animation position from 0 (fully hidden) to m_nMaxAnimationSteps (fully shown). Update
		/// and UpdateClipRegion turn it into offset, opacity and clip.
		/// </summary>
		private int m_nAnimationStep = 0;
		private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
		private int m_nMaxAnimationTimeInterval = 10;
		/// <summary>
		/// Hover delay in milliseconds. When a tooltip is already shown, OnMouseMove uses a
		/// twentieth of it (25 ms) so the tooltip follows the pointer quickly.
		/// </summary>
		private int m_nHoverTimerInterval = 500;
		private long m_nID = -1;
		/// <summary>
		/// Target bounds the panel settles at. SetBounds records them even while detached or
		/// animating, and Update slides the panel toward them.
		/// </summary>
		private Rect m_rectBounds = Rect.Empty;
		/// <summary>
		/// Last rectangle given to Arrange. In design mode, under a parent that is not a TallaTor
		/// type, Bounds returns it, and the Width and Height callbacks keep it current.
		/// </summary>
		private Rect m_rectArrangeBounds = Rect.Empty;

		[Bindable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[System.ComponentModel.Category("Identity")]
		internal long ID
		{
			get
			{
				return m_nID;
			}
			set
			{
				// An unchanged ID returns here so the panel is not re-registered. Otherwise the
				// entry under the old ID is removed before the panel is registered again under the
				// new one.
				if (m_nID == value)
					return;
				TorsaVoToolItemManager.RemoveRibbonPanel(m_nID);
				m_nID = value;
				TorsaVoToolItemManager.AddRibbonPanel(this);
			}
		}
		/// <summary>
		/// Called from the constructor. It registers the panel, creates the tooltip (outside design
		/// mode only) and both scroll bars, and subscribes the handlers that Destroy later removes.
		/// </summary>
		protected virtual void Initialize()
		{
			TorsaVoToolItemManager.AddRibbonPanel(this);
			Focusable = true;
			IsEnabled = true;
			Background = new SolidColorBrush(SystemManager.FlexColors.PanelActiveColor);
			this.Opacity = 1;
			if (!DesignMode && ToolTipControl == null)
			{
				ToolTipControl = new FlexToolTip();
				ToolTipControl.Arrow = true;
			}
			if (m_LeftScrollBar == null)
				m_LeftScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.LEFT);
			if (m_RightScrollBar == null)
				m_RightScrollBar = new ToolBarScrollBar(TOOLBARSCROLLBAR_TYPE.RIGHT);

			this.IsEnabledChanged += FlexRibbonPanel_IsEnabledChanged;
			this.SizeChanged += Menu_SizeChanged;
			Items.CollectionChanged += Items_CollectionChanged;
			ResourcesManager.ThemeChanged += Resource_ThemeChanged;
		}
		/// <summary>
		/// Unregisters the panel and stops its timers before tearing it down. Setting Discarded
		/// also calls Destroy on each category in Items, and the loop below then does the same.
		/// Custom settings for the panel's ID are dropped last, because GetID still needs
		/// AssociatedElement.
		/// </summary>
		public virtual void Destroy()
		{
			TallaTorUtil.DisConnectFromParent(this);
			TorsaVoToolItemManager.RemoveRibbonPanel(this);
			Discarded = true;
			StopAllButtonAnimation();
			DestroyTimer();
			DestroyAnimationTimer();
			DestroyMouseHoverTimer();
			if (m_LeftScrollBar != null)
			{
				m_LeftScrollBar.Click -= LeftScrollBar_Click;
				m_LeftScrollBar.MouseEnter -= LeftScrollBar_MouseEnter;
			}
			if (m_RightScrollBar != null)
			{
				m_RightScrollBar.Click -= RightScrollBar_Click;
				m_RightScrollBar.MouseEnter -= RightScrollBar_MouseEnter;
			}
			this.IsEnabledChanged -= FlexRibbonPanel_IsEnabledChanged;
			this.SizeChanged -= Menu_SizeChanged;
			Items.CollectionChanged -= Items_CollectionChanged;
			ResourcesManager.ThemeChanged -= Resource_ThemeChanged;
			Children.Clear();
			foreach (UIElement element in Items)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.Destroy();
				}
			}
			m_lsItems.Clear();

			long lID = -1;
			GetID(ref lID);
			RemoveCustomDefinedData(lID);
		}
		/// <summary>
		/// Removes the container, tool-item and ribbon-panel settings for lID only when a ribbon
		/// menu tab customization container setting exists for that ID. Otherwise it does nothing.
		/// </summary>
		internal static void RemoveCustomDefinedData(long lID)
		{
			CustomizationContainerSettings settings = null;
			if (TorsaVoToolItemManager.GetCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUTAB, ref settings))
			{
				TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(lID, TOOLCONTAINER_TYPEID.RIBBONMENUTAB);
				TorsaVoToolItemManager.RemoveToolItemSettingByID(lID);
				TorsaVoToolItemManager.RemoveRibbonPanelSettingByID(lID);
			}
		}
		protected void FlexRibbonPanel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Refresh();
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}
		[Browsable(false)]
		[Bindable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public FlexCollection<UIElement> Items
		{
			get
			{
				return m_lsItems;
			}
			set
			{
				m_lsItems = value;
			}
		}
		/// <summary>
		/// A fixed 2 pixels. It serves as the pen width in OnRender and as the inset that layout
		/// and arrange use on each side.
		/// </summary>
		internal double BorderThickness
		{
			get
			{
				return 2;
			}
		}
		/// <summary>
		/// In design mode no layout clip is returned, so content outside the layout slot stays
		/// visible in the designer.
		/// </summary>
		protected override Geometry GetLayoutClip(Size layoutSlotSize)
		{
			if (!DesignMode)
				return base.GetLayoutClip(layoutSlotSize);
			return null;
		}
		/// <summary>
		/// A new visual parent means a new initial measure pass and no running button animations.
		/// When the panel had no parent before, AllowDrop is brought into line with the current
		/// customization mode.
		/// </summary>
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			if (DesignMode)
				return;

			TallaTorUtil.SetPassInitialMeasure(this, false);
			StopAllButtonAnimation();
			if (oldParent == null)
				EnableDrop(TorsaVoToolItemManager.CustomizationMode);
		}
		/// <summary>
		/// Hooks the scroll-bar click and enter handlers when a scroll bar becomes a child, and
		/// unhooks them when it is removed. Added children get a zero margin because the panel
		/// places them at exact positions.
		/// </summary>
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);
			if (DuringReloadItems)
				return;

			if (!DesignMode)
			{
				if (visualAdded != null && visualAdded is FrameworkElement)
				{
					FrameworkElement element = visualAdded as FrameworkElement;
					element.Margin = new Thickness(0);
					if (visualAdded == m_LeftScrollBar)
					{
						m_LeftScrollBar.Click += LeftScrollBar_Click;
						m_LeftScrollBar.MouseEnter += LeftScrollBar_MouseEnter;
					}
					if (visualAdded == m_RightScrollBar)
					{
						m_RightScrollBar.Click += RightScrollBar_Click;
						m_RightScrollBar.MouseEnter += RightScrollBar_MouseEnter;
					}
				}
				if (visualRemoved != null && visualRemoved is FrameworkElement)
				{
					if (visualRemoved == m_LeftScrollBar)
					{
						m_LeftScrollBar.Click -= LeftScrollBar_Click;
						m_LeftScrollBar.MouseEnter -= LeftScrollBar_MouseEnter;
					}
					if (visualRemoved == m_RightScrollBar)
					{
						m_RightScrollBar.Click -= RightScrollBar_Click;
						m_RightScrollBar.MouseEnter -= RightScrollBar_MouseEnter;
					}
				}
			}

			// Before initialization only the flag is cleared. OnInitialized does the first sync
			// from Children to Items.
			if (!this.IsInitialized)
			{
				DuringChildrenChanged = false;
				return;
			}
			if (DuringReloadItems || DuringLayout)
				return;

			// In design mode the designer edits Children directly, so Items is rebuilt from them.
			// Scroll bars, caption buttons and separators are left out because they are not items.
			DuringChildrenChanged = true;
			if (DesignMode)
			{
				Items.Clear();
				foreach (UIElement element in Children)
				{
					if (element != null && !(element is ToolBarScrollBar) && !(element is MDICaptionButton)
						&& !(element is FlexRibbonCategorySeparator))
						Items.Add(element);
				}
			}

			// Outside design mode the measured width is replaced with the parent panel's Width, so
			// the ribbon panel spans its parent.
			Size szMeasure = MeasureSize();
			if (!DesignMode && this.Parent != null && this.Parent is Panel)
			{
				Panel parentPanel = this.Parent as Panel;
				szMeasure.Width = parentPanel.Width;
			}
			if (!szMeasure.IsEmpty)
			{
				base.Width = szMeasure.Width;
				base.Height = szMeasure.Height;
				Refresh();
			}
			DuringChildrenChanged = false;

			if (DesignMode && this.Parent is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = this.Parent as FlexRibbonMenuTab;
				menuTab.Refresh();
			}
		}
		/// <summary>
		/// Stores the press position in MDI frame coordinates. AllowDrag measures the drag distance
		/// from this point.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			System.Windows.Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
			LeftButtonDownCursorPosAtMDIFrameCoord = ptMousePos;
		}
		/// <summary>
		/// In customization mode, releasing the button selects whatever item is under the pointer.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (TorsaVoToolItemManager.CustomizationMode)
				TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
			base.OnMouseLeftButtonUp(e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			System.Windows.Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
			// Returns when the pointer has not moved in frame coordinates. The NaN start value
			// never compares equal, so the first move is always handled.
			if (PreviousMousePosAtMDIFrame == ptMousePos)
				return;
			PreviousMousePosAtMDIFrame = ptMousePos;

			if (TorsaVoToolItemManager.DuringDragging)
				return;

			// DoDragDrop blocks until the drop finishes. The press point is invalidated first, so
			// AllowDrag returns false until the next press.
			if (AllowDrag(e))
			{
				TorsaVoToolItemManager.DuringDragging = true;
				this.ReleaseMouseCapture();
				MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
				TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;
				UIElement draggedItem = HitItem;
				DraggedData data = new DraggedData();
				data.Source = this;
				data.DraggedItem = draggedItem;
				DragDropEffects effects = DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
				TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
				// A Move result means another panel accepted the category, so it is removed here
				// without being destroyed. A reorder inside this panel returns None from
				// Drop_Regular, so nothing is deleted.
				if (effects == DragDropEffects.Move)
					DeleteItem(draggedItem, true);
				TorsaVoToolItemManager.DuringDragging = false;
				return;
			}

			// While hovering with the button up, a change of hit item closes every category's
			// submenus except one that belongs to the new hit item. It also restarts the hover
			// timer, which is shortened while a tooltip is already showing.
			if (e.LeftButton == MouseButtonState.Released)
			{
				UIElement hitItem = HitTestItem();
				if (HitItem == hitItem)
					return;
				HitItem = hitItem;
				foreach (UIElement element in Items)
				{
					if (element is FlexRibbonCategory)
					{
						FlexRibbonCategory category = element as FlexRibbonCategory;
						category.CloseSubMenu(hitItem);
					}
				}
				if (!TorsaVoToolItemManager.CustomizationMode)
				{
					if (ToolTipControl.Parent != null)
					{
						CreateMouseHoverTimer(m_nHoverTimerInterval / 20);
						return;
					}
					CreateMouseHoverTimer(m_nHoverTimerInterval);
				}
			}
		}
		/// <summary>
		/// Any button press cancels a pending hover tooltip.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);
			DestroyMouseHoverTimer();
		}
		/// <summary>
		/// Accepts only a boxed TOOLCONTAINER_TYPEID equal to RIBBONMENUCATEGORY. Null, other types
		/// and other values give false.
		/// </summary>
		private bool CanItemBeDropped_FromSubContainerListBox(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is TOOLCONTAINER_TYPEID))
				return false;
			TOOLCONTAINER_TYPEID eType = (TOOLCONTAINER_TYPEID)obj;
			if (eType == TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY)
				return true;
			return false;
		}
		protected override void OnDragLeave(DragEventArgs e)
		{
			base.OnDragLeave(e);
			// Removing the insert marker and reclipping keep a stale marker from staying drawn
			// after the drag leaves.
			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
			UpdateClipRegion();
		}
		/// <summary>
		/// Reordering or moving an existing category. The dragged category is skipped, so hovering
		/// over its own slot gives no target. Without a dragged category, or without a hit category
		/// on a panel that has categories, the insert marker is removed and the drop is refused.
		/// </summary>
		private UIElement DragOver_Regular(DragEventArgs e, DraggedData draggedData)
		{
			FlexRibbonCategory draggedCategory = draggedData.DraggedItem as FlexRibbonCategory;
			System.Windows.Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
			FlexRibbonCategory hitCategory = null;
			foreach (UIElement element in Children)
			{
				if (element != draggedCategory && element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.HitTest(ptMousePosAtMDIFrame))
					{
						hitCategory = category;
						break;
					}
				}
			}
			if ((hitCategory == null && Items.Count() > 0) || draggedCategory == null)
			{
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return null;
			}
			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
			e.Effects = DragDropEffects.Move;
			return hitCategory;
		}
		/// <summary>
		/// Creating a new category from the sub-container list box. Nothing is excluded from hit
		/// testing and the effect is Copy. On a panel with no items it returns null with Copy, and
		/// OnDragOver then centers the marker on the panel.
		/// </summary>
		private UIElement DragOver_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
		{
			if (!CanItemBeDropped_FromSubContainerListBox(draggedData.DraggedItem))
			{
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return null;
			}
			System.Windows.Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
			FlexRibbonCategory hitCategory = null;
			foreach (UIElement element in Children)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.HitTest(ptMousePosAtMDIFrame))
					{
						hitCategory = category;
						break;
					}
				}
			}
			if (hitCategory == null && Items.Count() > 0)
			{
				TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return null;
			}
			TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
			e.Effects = DragDropEffects.Copy;
			return hitCategory;
		}
		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			string[] formats = e.Data.GetFormats();
			if (formats == null || formats.Length == 0)
				return;

			// Only the first data format is read. Anything that is not DraggedData is refused.
			object data = e.Data.GetData(formats[0]);
			if (data == null || !(data is DraggedData))
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			DraggedData draggedData = data as DraggedData;
			UIElement hitItem = null;
			if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
			{
				// Items from the sub-container list box are accepted only while the ribbon menu is
				// inside the container previewer.
				if (!InsideContainerPreviewer)
				{
					e.Effects = DragDropEffects.None;
					e.Handled = true;
					return;
				}
				hitItem = DragOver_FromSubContainerListBox(e, draggedData);
			}
			else
			{
				hitItem = DragOver_Regular(e, draggedData);
			}
			// A null hit item with an effect other than None is the empty-panel case. It still gets
			// a marker, centered on the whole panel by UpdateInsertedItemSymbol.
			if (hitItem == null && e.Effects == DragDropEffects.None)
				return;

			e.Handled = true;
			System.Windows.Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
			UpdateInsertedItemSymbol(hitItem, ptMousePosAtMDIFrame);
			ReorderZIndex();
			UpdateClipRegion();
		}
		/// <summary>
		/// The dragged category is excluded from the hit test, so it cannot be its own target.
		/// GetInsertIndex returns -1 without a hit, and only an empty panel turns that into index
		/// 0. A category that already belongs to this panel is moved, and Effects is set to None so
		/// the drag source (OnMouseMove) does not delete it. Otherwise it is inserted and the Move
		/// result makes the source panel remove it.
		/// </summary>
		private void Drop_Regular(DragEventArgs e, DraggedData draggedData)
		{
			FlexRibbonCategory category = draggedData.DraggedItem as FlexRibbonCategory;
			e.Effects = DragDropEffects.Move;
			e.Handled = true;
			System.Windows.Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
			UIElement hitItem = HitTestCategory(ptMousePosAtMDIFrame, category);
			int nIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);
			if (nIndex == -1 && Items.Count() == 0)
				nIndex = 0;
			if (nIndex != -1 && e.Effects == DragDropEffects.Move)
			{
				if (category.Parent == this)
				{
					MoveItem(nIndex, category);
					e.Effects = DragDropEffects.None;
					e.Handled = true;
					return;
				}
				InsertItem(nIndex, category);
			}
		}
		/// <summary>
		/// Same index rules as Drop_Regular. CreateItem checks the dragged type again before
		/// building the new category.
		/// </summary>
		private void Drop_FromSubContainerListBox(DragEventArgs e, DraggedData draggedData)
		{
			e.Effects = DragDropEffects.Copy;
			e.Handled = true;
			System.Windows.Point ptMousePosAtMDIFrame = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
			UIElement hitItem = HitTestCategory(ptMousePosAtMDIFrame, null);
			int nIndex = GetInsertIndex(hitItem, ptMousePosAtMDIFrame);
			if (nIndex == -1 && Items.Count() == 0)
				nIndex = 0;
			if (nIndex != -1)
				CreateItem(nIndex, draggedData.DraggedItem);
		}
		protected override void OnDrop(DragEventArgs e)
		{
			base.OnDrop(e);
			if (e.Data == null)
				return;

			string[] formats = e.Data.GetFormats();
			if (formats == null || formats.Length == 0)
				return;

			object data = e.Data.GetData(formats[0]);
			if (data == null || !(data is DraggedData))
				return;

			DraggedData draggedData = data as DraggedData;
			if (TallaTorUtil.IsSubContainerListBox(draggedData.Source))
			{
				if (!InsideContainerPreviewer)
					return;
				Drop_FromSubContainerListBox(e, draggedData);
				return;
			}
			Drop_Regular(e, draggedData);
		}
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// Re-entering the panel cancels a pending auto-close.
			DestroyTimer();
		}
		/// <summary>
		/// Clears hover state and the tooltip. In customization mode, buttons are reset and the
		/// panel stays open while the selected item lies inside it. Otherwise the auto-close timer
		/// starts unless the ribbon menu is pinned.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			HitItem = null;
			DestroyMouseHoverTimer();
			if (ToolTipControl != null)
				ToolTipControl.Hide();

			if (TorsaVoToolItemManager.CustomizationMode)
			{
				foreach (UIElement element in Items)
				{
					if (element is FlexRibbonCategory)
					{
						FlexRibbonCategory category = element as FlexRibbonCategory;
						category.ResetAllButtons();
					}
				}
				if (TorsaVoToolItemManager.SelectedItemDuringCustomization != null
					&& IsChild(TorsaVoToolItemManager.SelectedItemDuringCustomization))
					return;
			}

			FlexRibbonMenu menu = RibbonMenu;
			if (menu == null || !menu.Pinned)
				CreateTimer();
		}
		/// <summary>
		/// Does nothing while a drop-down menu, combo box or list box is active. Left and Right are
		/// passed to the associated tab and marked handled. All other keys are left unhandled.
		/// </summary>
		internal void ProcessKeyDown(KeyEventArgs e)
		{
			if (TallaTorDockingManager.ActiveDropDownMenu != null)
				return;
			if (TallaTorDockingManager.ActiveComboBox != null)
				return;
			if (TallaTorDockingManager.ActiveListBox != null)
				return;

			if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				switch (e.Key)
				{
					case Key.Left:
					case Key.Right:
						menuTab.ProcessKeyDown(e);
						break;
					default:
						return;
				}
				e.Handled = true;
			}
		}
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			// An auto-sized panel (NaN Width or Height) draws no border.
			if (double.IsNaN(Width) || double.IsNaN(Height))
				return;

			SolidColorBrush borderBrush = SystemColors.ActiveBorderBrush;
			Pen pen = new Pen(borderBrush, BorderThickness);
			bool bBorderDrawn = false;
			// When the tab's decorator is shown, the top edge is drawn only outside the span under
			// the tab, so tab and panel look joined. For example, on a panel 300 wide with the tab
			// at x 40 to 120, the top is drawn from 300 to 120 and from 40 to 0. The tab rectangle
			// is moved into panel coordinates through screen coordinates, from its visible area
			// when it has one and from its full bounds otherwise.
			if (!DesignMode && AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				if (menuTab.Decorator != null && menuTab.Decorator.Parent != null)
				{
					Rect rectTab = Rect.Empty;
					Rect rectVisibleArea = menuTab.VisibleArea;
					if (rectVisibleArea.IsEmpty)
					{
						System.Windows.Point ptInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, menuTab.BoundsAtMDIFrame.TopLeft);
						rectTab = new Rect(TallaTorUtil.ConvertPointFromScreenCoord(this, ptInScreenCoord), new Size(menuTab.Width, menuTab.Height));
					}
					else
					{
						System.Windows.Point ptInScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(menuTab, menuTab.VisibleArea.TopLeft);
						rectTab = new Rect(TallaTorUtil.ConvertPointFromScreenCoord(this, ptInScreenCoord),
							new Size(menuTab.VisibleArea.Width - menuTab.VisibleArea.Left, menuTab.VisibleArea.Height));
					}

					Rect rectPanel = new Rect(0, 0, Width, Height);
					drawingContext.DrawLine(pen, rectPanel.TopLeft, rectPanel.BottomLeft);
					drawingContext.DrawLine(pen, rectPanel.BottomLeft, rectPanel.BottomRight);
					drawingContext.DrawLine(pen, rectPanel.BottomRight, rectPanel.TopRight);
					System.Windows.Point ptTabRight = new System.Windows.Point(rectTab.BottomRight.X, rectPanel.TopRight.Y);
					drawingContext.DrawLine(pen, rectPanel.TopRight, ptTabRight);
					System.Windows.Point ptTabLeft = new System.Windows.Point(rectTab.BottomLeft.X, rectPanel.TopLeft.Y);
					drawingContext.DrawLine(pen, ptTabLeft, rectPanel.TopLeft);
					bBorderDrawn = true;
				}
			}
			if (!bBorderDrawn)
				drawingContext.DrawRectangle(null, pen, new Rect(0, 0, Width, Height));

			DrawAddItemButtonAreaDuringDesignMode(drawingContext);
		}
		/// <summary>
		/// In design mode, draws the area where a category can be added: the whole panel when there
		/// are no categories, otherwise a strip one default toolbar button wide at the right end.
		/// That strip matches the extra width MeasureSize adds in design mode.
		/// </summary>
		private void DrawAddItemButtonAreaDuringDesignMode(DrawingContext drawingContext)
		{
			if (!DesignMode)
				return;

			int nCategories = 0;
			foreach (UIElement element in Items)
			{
				if (element != null && element is FlexRibbonCategory)
					nCategories++;
			}

			double dLeft = nCategories == 0 ? 0 : Width - SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
			double dWidth = nCategories == 0 ? Width : SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
			Pen pen = new Pen(new SolidColorBrush(Colors.LightGray), 4);
			Rect rectArea = new Rect(dLeft, 0, dWidth, Height);
			drawingContext.DrawRectangle(SystemColors.MenuBrush, pen, rectArea);
		}
		/// <summary>
		/// Collects categories declared as children into Items under the DuringChildrenChanged
		/// guard, so Items_CollectionChanged does not reload on every add. It then reloads once and
		/// sizes the panel to MeasureSize.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			if (DuringReloadItems)
				return;

			DuringChildrenChanged = true;
			foreach (UIElement element in Children)
			{
				if (element != null && element is FlexRibbonCategory)
					Items.Add(element as FlexRibbonCategory);
			}
			DuringChildrenChanged = false;
			ReloadItems();

			Size szMeasure = MeasureSize();
			if (szMeasure.IsEmpty)
				return;
			Width = szMeasure.Width;
			Height = szMeasure.Height;
			if (DesignMode)
			{
				this.ClipToBounds = false;
				Clip = null;
				this.VisualClip = null;
			}
		}
		/// <summary>
		/// The step count follows the theme. A change made during an animation applies to the steps
		/// that remain.
		/// </summary>
		protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
		{
			m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
		}
		/// <summary>
		/// Changes made while syncing, while reloading or in design mode are ignored. Otherwise the
		/// new order goes into the settings first and Children are then rebuilt from Items.
		/// </summary>
		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (DuringChildrenChanged || DuringReloadItems || DesignMode)
				return;

			UpdateItemsInfoForSettings(ref m_PanelSettings);
			ReloadItems();
		}
		internal void StopAllButtonAnimation()
		{
			if (DesignMode)
				return;

			foreach (UIElement element in Items)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.StopAllButtonAnimation();
				}
			}
		}
		/// <summary>
		/// Expanding is cleared so the animation counts down. When the step drops below 0,
		/// DestroyAnimationTimer calls Close() because Expanding is false. Without animation the
		/// panel closes at once.
		/// </summary>
		public virtual void Close(bool bAnimated)
		{
			Expanding = false;
			if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				menuTab.Decorator.Close();
				menuTab.Refresh();
			}
			if (bAnimated)
			{
				StopAllButtonAnimation();
				CreateAnimationTimer();
				return;
			}
			Close();
		}
		/// <summary>
		/// Saves settings before the panel is detached, while AssociatedElement still yields the
		/// ID. The tab is then unchecked.
		/// </summary>
		public void Close()
		{
			SaveSettings();
			Expanding = false;
			StopAllButtonAnimation();
			TallaTorUtil.DisConnectFromParent(this);
			if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				menuTab.Checked = false;
			}
		}
		/// <summary>
		/// Closes the active drop-down menu tree unless the ribbon menu sits in a minimized
		/// document. LoadSettings can rebuild Items before the panel is shown.
		/// </summary>
		public virtual void Show(bool bAnimated)
		{
			Expanding = true;
			FlexRibbonMenu menu = RibbonMenu;
			if (TallaTorDockingManager.ActiveDropDownMenu != null)
			{
				bool bDocumentMinimized = false;
				if (menu != null && menu.Parent != null && menu.Container != null && menu.Container is FlexDocument)
				{
					FlexDocument document = menu.Container as FlexDocument;
					bDocumentMinimized = document.DocumentState == WindowState.Minimized;
				}
				if (!bDocumentMinimized)
				{
					FlexDropDownMenu rootMenu = TallaTorDockingManager.ActiveDropDownMenu.RootDropDownMenu();
					if (rootMenu != null)
						rootMenu.Close(true);
				}
			}

			LoadSettings();
			// An animated show starts fully clipped at step 0 and counts up. A plain show jumps to
			// the last step with no clip.
			if (bAnimated)
			{
				this.ClipToBounds = true;
				RectangleGeometry clipGeometry = new RectangleGeometry(new Rect(0, 0, 0, 0));
				Clip = clipGeometry;
				this.VisualClip = clipGeometry;
				m_nAnimationStep = 0;
				CreateAnimationTimer();
			}
			else
			{
				this.ClipToBounds = false;
				Clip = null;
				this.VisualClip = null;
				m_nAnimationStep = m_nMaxAnimationSteps;
			}

			if (menu != null && menu.Parent != null)
			{
				// SetBounds runs while the panel is detached, so it only records the target just
				// below the menu. The real arrange comes after the panel is added to the menu's
				// parent.
				if (this.Parent != null)
					TallaTorUtil.DisConnectFromParent(this);

				Rect rectMenu = menu.Bounds;
				SetBounds(new Rect(0, rectMenu.Bottom, Width, Height));
				if (menu.Parent is SidePanel)
				{
					SidePanel sidePanel = menu.Parent as SidePanel;
					sidePanel.Children.Add(this);
					sidePanel.ReorderZIndex(null);
					return;
				}
				if (menu.Parent is Panel)
				{
					Panel parentPanel = menu.Parent as Panel;
					parentPanel.Children.Add(this);
				}
			}
		}
		/// <summary>
		/// Width is both borders plus, for each visible category (every category in design mode),
		/// its measured width and its separator's width. Height is the tallest category. For
		/// example, categories 100 and 80 wide with 4-pixel separators give 4 + 104 + 84 = 192.
		/// Both values are rounded up.
		/// </summary>
		public Size MeasureSize()
		{
			int nItems = 0;
			foreach (UIElement element in Items)
			{
				if (element != null)
					nItems++;
			}

			double dWidth = 2 * BorderThickness;
			// An empty panel takes the empty-container size, with the borders added to its width
			// only. If Items has entries but none are visible categories, the loop adds nothing
			// and the height stays 0.
			if (nItems == 0)
			{
				Size szEmpty = SystemManager.FlexParameters.EmptyToolItemContainerSize;
				return new Size(Math.Ceiling(szEmpty.Width + dWidth), Math.Ceiling(SystemManager.FlexParameters.EmptyToolItemContainerSize.Height));
			}

			double dHeight = 0;
			foreach (UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					Size szCategory = category.MeasureSize();
					if (!szCategory.IsEmpty)
					{
						dWidth += szCategory.Width + category.Separator.Width;
						dHeight = Math.Max(dHeight, szCategory.Height);
					}
				}
			}
			if (DesignMode)
				dWidth += SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;

			return new Size(Math.Ceiling(dWidth), Math.Ceiling(dHeight));
		}
		/// <summary>
		/// Clears Hit on toolbar buttons held directly in Items, so none stays highlighted while
		/// the pointer is over a scroll bar.
		/// </summary>
		private void RightScrollBar_MouseEnter(object sender, MouseEventArgs e)
		{
			foreach (UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexToolBarBaseButton)
				{
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					button.Hit = false;
				}
			}
		}
		private void LeftScrollBar_MouseEnter(object sender, MouseEventArgs e)
		{
			foreach (UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexToolBarBaseButton)
				{
					FlexToolBarBaseButton button = element as FlexToolBarBaseButton;
					button.Hit = false;
				}
			}
		}
		/// <summary>
		/// The offset is clamped at 0 here. The right click does not clamp, because
		/// ReLayoutMenuItems and ArrangeOverride limit the offset they use to the total width minus
		/// the available width.
		/// </summary>
		internal void LeftScrollBar_Click(object sender, EventArgs e)
		{
			ScrollOffset -= m_dOffSetStep;
			ScrollOffset = Math.Max(0, ScrollOffset);
			ReLayoutMenuItems();
		}
		internal void RightScrollBar_Click(object sender, EventArgs e)
		{
			ScrollOffset += m_dOffSetStep;
			ReLayoutMenuItems();
		}
		protected void Menu_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ReLayoutMenuItems();
			UpdateClipRegion();
		}
		[Browsable(false)]
		public double ScrollOffset
		{
			get
			{
				return m_dScrollOffset;
			}
			set
			{
				if (m_dScrollOffset == value)
					return;
				m_dScrollOffset = value;
			}
		}
		/// <summary>
		/// While true, Refresh returns early and OnVisualChildrenChanged skips resizing, so adding
		/// or removing children during layout does not trigger another layout.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool DuringLayout
		{
			get
			{
				return m_bDuringLayout;
			}
			set
			{
				m_bDuringLayout = value;
			}
		}
		internal bool DuringChildrenChanged
		{
			get
			{
				return m_bDuringChildrenChanged;
			}
			set
			{
				m_bDuringChildrenChanged = value;
			}
		}
		internal bool DuringReloadItems
		{
			get
			{
				return m_bDuringReloadItems;
			}
			set
			{
				m_bDuringReloadItems = value;
			}
		}
		/// <summary>
		/// First pass, walking backwards so indices stay valid, removes category children that are
		/// no longer in Items. Second pass detaches hidden categories (outside design mode) and
		/// inserts the others at their running index, so Children follow Items order. The panel is
		/// resized only when something changed.
		/// </summary>
		protected void ReloadItems()
		{
			DuringReloadItems = true;
			bool bChanged = false;
			for (int n = Children.Count - 1; n >= 0; n--)
			{
				UIElement element = Children[n];
				if (element != null && element is FlexRibbonCategory && !Items.Contains(element))
				{
					Children.Remove(element);
					bChanged = true;
				}
			}

			int nIndex = 0;
			foreach (UIElement element in Items)
			{
				FlexRibbonCategory category = element as FlexRibbonCategory;
				if (!DesignMode && category.Visibility != Visibility.Visible)
				{
					if (category.Parent != null)
					{
						TallaTorUtil.DisConnectFromParent(category);
						bChanged = true;
					}
				}
				else
				{
					if (category.Parent != this)
					{
						TallaTorUtil.DisConnectFromParent(category);
						Children.Insert(nIndex, category);
						bChanged = true;
					}
					nIndex++;
				}
			}

			if (bChanged)
			{
				Size szMeasure = MeasureSize();
				if (!szMeasure.IsEmpty)
				{
					this.InvalidateMeasure();
					Width = szMeasure.Width;
					Height = szMeasure.Height;
					Refresh();
				}
			}
			DuringReloadItems = false;
		}
		/// <summary>
		/// Returns false for an auto-sized panel. For example, Width 300, total 500 and
		/// ScrollOffset 50 give available 302 and offset min(50, 198) = 50. Items start at 2 - 50 =
		/// -48. A left bar of thickness T is added, and a right bar too, because (302 - T) + (50 +
		/// T) = 352 &lt; 500.
		/// </summary>
		internal bool ReLayoutMenuItems()
		{
			if (double.IsNaN(Width) || double.IsNaN(Height))
				return false;

			DuringLayout = true;
			double dLeftScrollBarWidth = 0;
			double dAvailableWidth = Width + 2;
			double dScrollBarHeight = Height - 2 * BorderThickness;
			double dTotalWidth = MeasureSize().Width;
			double dOffset = Math.Max(0, Math.Min(ScrollOffset, dTotalWidth - dAvailableWidth));
			double dStartPos = BorderThickness - dOffset;
			if (!DesignMode)
			{
				if (dAvailableWidth < dTotalWidth)
				{
					if (dOffset > 0)
					{
						if (m_LeftScrollBar.Parent != this)
						{
							TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
							Children.Add(m_LeftScrollBar);
						}
						m_LeftScrollBar.SetBounds(new Rect(BorderThickness, BorderThickness, SystemInformation.ToolBarScrolBarThickness, dScrollBarHeight));
						dAvailableWidth -= SystemInformation.ToolBarScrolBarThickness;
						dOffset += SystemInformation.ToolBarScrolBarThickness;
						dLeftScrollBarWidth = SystemInformation.ToolBarScrolBarThickness;
					}
					else if (m_LeftScrollBar.Parent != null)
					{
						TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
					}

					if (dAvailableWidth + dOffset < dTotalWidth)
					{
						if (m_RightScrollBar.Parent != this)
						{
							TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
							Children.Add(m_RightScrollBar);
						}
						m_RightScrollBar.SetBounds(new Rect(Width - SystemInformation.ToolBarScrolBarThickness - BorderThickness, BorderThickness, SystemInformation.ToolBarScrolBarThickness, dScrollBarHeight));
						dAvailableWidth -= SystemInformation.ToolBarScrolBarThickness;
					}
					else if (m_RightScrollBar.Parent != null)
					{
						TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
					}
				}
				else
				{
					if (m_LeftScrollBar.Parent != null)
						TallaTorUtil.DisConnectFromParent(m_LeftScrollBar);
					if (m_RightScrollBar.Parent != null)
						TallaTorUtil.DisConnectFromParent(m_RightScrollBar);
					dStartPos += dOffset;
				}
			}

			int nItems = Items.Count();
			double dRemainingWidth = dAvailableWidth;
			double dItemPos = dStartPos;
			// Hidden items are skipped. Once the remaining width runs out, every later item is
			// detached. An item is also detached when it lies wholly behind the left scroll bar.
			for (int n = 0; n < nItems; n++)
			{
				FrameworkElement element = Items[n] as FrameworkElement;
				if (element == null)
					continue;
				if (!DesignMode && element.Visibility != Visibility.Visible)
					continue;

				if (dRemainingWidth <= 0)
				{
					TallaTorUtil.DisConnectFromParent(element);
					continue;
				}

				if (element.Parent != this)
				{
					TallaTorUtil.DisConnectFromParent(element);
					Children.Add(element);
				}
				double dItemWidth = element.Width;
				double dItemLeft = dItemPos == -1 ? 0 : dItemPos;
				if (dItemLeft < dLeftScrollBarWidth && Math.Abs(dItemLeft) + dLeftScrollBarWidth >= dItemWidth)
				{
					TallaTorUtil.DisConnectFromParent(element);
				}
				else
				{
					// A category cut by the left bar is clipped from dClipLeft. For example, left
					// -48 with T 16 gives a clip start of 64, so 36 of a 100-wide category shows.
					// A category cut at the right edge keeps the remaining width minus its
					// separator. A clipped width of 0 detaches it.
					if (element is FlexRibbonCategory)
					{
						FlexRibbonCategory category = element as FlexRibbonCategory;
						if (dItemLeft < dLeftScrollBarWidth)
						{
							double dClipLeft = dLeftScrollBarWidth - dItemLeft;
							category.ClipToBounds = true;
							if (dRemainingWidth < dItemWidth + category.Separator.Width + dItemLeft)
								category.VisibleArea = new Rect(dClipLeft, 0, Math.Max(0, dRemainingWidth - category.Separator.Width - dLeftScrollBarWidth), category.Height);
							else
								category.VisibleArea = new Rect(dClipLeft, 0, dItemWidth - dClipLeft, category.Height);
						}
						else if (dRemainingWidth < dItemWidth + category.Separator.Width)
						{
							category.ClipToBounds = true;
							category.VisibleArea = new Rect(0, 0, Math.Max(0, dRemainingWidth - category.Separator.Width), category.Height);
						}
						else
						{
							category.ClipToBounds = false;
							category.VisibleArea = Rect.Empty;
						}

						if (!category.VisibleArea.IsEmpty && category.VisibleArea.Width == 0)
						{
							TallaTorUtil.DisConnectFromParent(element);
						}
						else if (element.Parent != this)
						{
							TallaTorUtil.DisConnectFromParent(element);
							Children.Add(element);
						}
					}

					// The remaining width shrinks by the part of the item that shows plus a
					// separator.
					if (dItemLeft < dLeftScrollBarWidth)
						dRemainingWidth -= dItemWidth + dItemLeft - dLeftScrollBarWidth + SystemManager.FlexParameters.RibbonCategorySeparatorWidth;
					else
						dRemainingWidth -= dItemWidth + SystemManager.FlexParameters.RibbonCategorySeparatorWidth;
				}
				dItemPos += dItemWidth;
			}
			// The flag is cleared before Refresh because Refresh returns immediately while
			// DuringLayout is true.
			DuringLayout = false;
			Refresh();
			return true;
		}
		/// <summary>
		/// Gives each visible category its measured width and the panel height minus both borders,
		/// and gives its separator the fixed separator width and the same height. Margins are
		/// zeroed so the positions ArrangeOverride computes are exact.
		/// </summary>
		protected void ReCalculateSize()
		{
			foreach (UIElement element in Items)
			{
				if (element == null)
					continue;
				if (!DesignMode && element.Visibility != Visibility.Visible)
					continue;
				if (!(element is FlexRibbonCategory))
					continue;

				FlexRibbonCategory category = element as FlexRibbonCategory;
				Size szCategory = category.MeasureSize();
				if (szCategory.IsEmpty)
					continue;

				double dHeight = Height - 2 * BorderThickness;
				if (category.Width != szCategory.Width || category.Height != dHeight)
				{
					category.InvalidateMeasure();
					category.Width = szCategory.Width;
					category.Height = dHeight;
				}
				category.Margin = new Thickness(0);
				if (category.Separator.Height != Height)
				{
					category.Separator.InvalidateMeasure();
					category.Separator.Width = SystemManager.FlexParameters.RibbonCategorySeparatorWidth;
					category.Separator.Height = dHeight;
				}
				category.Separator.Margin = new Thickness(0);
			}
		}
		protected override Size MeasureOverride(Size constraint)
		{
			ReCalculateSize();
			return base.MeasureOverride(constraint);
		}
		/// <summary>
		/// Lays categories out left to right from the border, shifted by the clamped scroll offset.
		/// Detached categories still advance the position by their full width, so the categories
		/// after them keep their places. A clipped category advances by VisibleArea.Right, and its
		/// separator goes right after the visible part. The scroll bars are placed at the inner
		/// edges.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			TallaTorUtil.SetPassInitialMeasure(this, true);
			bool bDesignMode = DesignMode;
			double dAvailableWidth = Width - BorderThickness * 2;
			double dTotalWidth = MeasureSize().Width;
			double dOffset = Math.Max(0, Math.Min(ScrollOffset, dTotalWidth - dAvailableWidth));
			double dPos = BorderThickness - dOffset;
			if (!bDesignMode && m_LeftScrollBar.Parent != null)
				m_LeftScrollBar.Arrange(new Rect(BorderThickness, BorderThickness, m_LeftScrollBar.Width, m_LeftScrollBar.Height));

			foreach (UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (bDesignMode)
					{
						category.Arrange(new Rect(dPos, BorderThickness, category.Width, category.Height));
						dPos += category.Width;
						category.Separator.Arrange(new Rect(dPos, BorderThickness, category.Separator.Width, category.Separator.Height));
						dPos += category.Separator.Width;
					}
					else if (category.Parent == null)
					{
						dPos += category.Width;
						dPos += category.Separator.Width;
					}
					else
					{
						category.Arrange(new Rect(dPos, BorderThickness, category.Width, category.Height));
						Rect rectVisibleArea = category.VisibleArea;
						if (!rectVisibleArea.IsEmpty)
							dPos += category.VisibleArea.Right;
						else
							dPos += category.Width;
						category.Separator.Arrange(new Rect(dPos, BorderThickness, category.Separator.Width, category.Separator.Height));
						dPos += category.Separator.Width;
					}
				}
			}

			if (!bDesignMode && m_RightScrollBar.Parent != null)
				m_RightScrollBar.Arrange(new Rect(Width - m_RightScrollBar.Width - BorderThickness, BorderThickness, m_RightScrollBar.Width, m_RightScrollBar.Height));

			ReorderZIndex();
			return arrangeSize;
		}
		/// <summary>
		/// Assigns rising z-indexes to borders, then separators, then the other children
		/// (categories), then the scroll bars. The scroll bars therefore cover partly scrolled
		/// categories, and the insert marker, when this panel owns it, goes on top of everything.
		/// </summary>
		private void ReorderZIndex()
		{
			int nZIndex = 0;
			for (int n = 0; n < Children.Count; n++)
			{
				UIElement element = Children[n];
				if (element != null && element != TorsaVoToolItemManager.InsertedItemSymbol && element is Border)
				{
					Panel.SetZIndex(element, nZIndex);
					nZIndex++;
				}
			}
			for (int n = 0; n < Children.Count; n++)
			{
				UIElement element = Children[n];
				if (element != null && element != TorsaVoToolItemManager.InsertedItemSymbol && element is FlexRibbonCategorySeparator)
				{
					Panel.SetZIndex(element, nZIndex);
					nZIndex++;
				}
			}
			for (int n = 0; n < Children.Count; n++)
			{
				UIElement element = Children[n];
				if (element != null && !(element is Border) && !(element is ToolBarScrollBar)
					&& !(element is FlexRibbonCategorySeparator) && element != TorsaVoToolItemManager.InsertedItemSymbol)
				{
					Panel.SetZIndex(element, nZIndex);
					nZIndex++;
				}
			}
			for (int n = 0; n < Children.Count; n++)
			{
				UIElement element = Children[n];
				if (element != null && element != TorsaVoToolItemManager.InsertedItemSymbol && element is ToolBarScrollBar)
				{
					Panel.SetZIndex(element, nZIndex);
					nZIndex++;
				}
			}
			if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
				Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nZIndex++);
		}
		internal FrameworkElement AssociatedElement
		{
			get
			{
				return m_AssociatedElement;
			}
			// The old tab is refreshed before the change. If the new tab is already checked,
			// ShowRibbonPanel(false) is called on it right away.
			set
			{
				if (m_AssociatedElement == value)
					return;

				if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
				{
					FlexRibbonMenuTab oldMenuTab = AssociatedElement as FlexRibbonMenuTab;
					oldMenuTab.Refresh();
				}
				m_AssociatedElement = value;
				if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
				{
					FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
					if (menuTab.Checked)
						menuTab.ShowRibbonPanel(false);
				}
			}
		}
		/// <summary>
		/// Skipped during layout, without an MDI parent (outside design mode), while the MDI frame
		/// is closing, or when the parent has no parent of its own. Width and Height are set from
		/// Bounds for the arrange, then put back to NaN if they were automatic, so layout still
		/// sizes the panel.
		/// </summary>
		public void Refresh()
		{
			if (DuringLayout)
				return;
			if (TallaTorDockingManager.MDIParent == null && !DesignMode)
				return;
			if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
				return;

			if (this.Parent is FrameworkElement)
			{
				FrameworkElement parentElement = this.Parent as FrameworkElement;
				if (parentElement.Parent == null)
					return;
			}

			Rect rectBounds = Bounds;
			if (rectBounds.IsEmpty)
				return;

			bool bAutoWidth = double.IsNaN(base.Width);
			bool bAutoHeight = double.IsNaN(base.Height);
			this.InvalidateMeasure();
			this.InvalidateVisual();
			Width = rectBounds.Width;
			Height = rectBounds.Height;
			Arrange(rectBounds);
			if (DesignMode)
				this.InvalidateVisual();
			if (bAutoWidth)
				base.Width = double.NaN;
			if (bAutoHeight)
				base.Height = double.NaN;
		}
		/// <summary>
		/// Hides the base method: it records the rectangle and clears m_bSizeChanged. A call
		/// through a Panel or UIElement reference goes to the base Arrange and records nothing.
		/// </summary>
		new public void Arrange(Rect finalRect)
		{
			m_bSizeChanged = false;
			m_rectArrangeBounds = finalRect;
			base.Arrange(finalRect);
		}
		internal virtual Rect Bounds
		{
			get
			{
				if (DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
					return m_rectArrangeBounds;
				return TallaTorUtil.GetBounds(this);
			}
		}
		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
			}
		}
		public virtual bool HitTest(System.Windows.Point ptMousePosAtMDIFrame)
		{
			// A detached panel is never hit.
			if (this.Parent == null)
				return false;
			Rect rectBounds = BoundsAtMDIFrame;
			if (rectBounds.IsEmpty)
				return false;
			return rectBounds.Contains(ptMousePosAtMDIFrame);
		}
		internal virtual bool HitTest()
		{
			if (!TallaTorUtil.IsBoundsValid(this))
				return false;
			System.Windows.Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
			return HitTest(ptMousePos);
		}
		public FlexRibbonMenu RibbonMenu
		{
			get
			{
				if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
				{
					FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
					FlexRibbonMenu menu = TallaTorDockingManager.GetParentRibbonMenu(menuTab);
					return menu;
				}
				return null;
			}
		}
		internal System.Threading.Timer AnimationTimer
		{
			get
			{
				return m_AnimationTimer;
			}
		}
		internal bool IsAnimating
		{
			get
			{
				return m_AnimationTimer != null;
			}
		}
		/// <summary>
		/// Captures the current bounds as the animation target if the panel is attached and none is
		/// recorded yet. Only one timer exists at a time, and it ticks every 10 ms on a pool
		/// thread.
		/// </summary>
		internal void CreateAnimationTimer()
		{
			if (this.Parent != null && m_rectBounds.IsEmpty)
				m_rectBounds = Bounds;
			if (m_AnimationTimer != null)
				return;

			System.Threading.TimerCallback callBack = AnimationTimer_Elapsed;
			m_AnimationTimer = new System.Threading.Timer(callBack);
			m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
		}
		/// <summary>
		/// Stops and disposes the timer. A closing animation finishes by calling Close(). Opacity
		/// is reset to 1 and the owner is refreshed according to the kind of caption panel the
		/// panel sits in.
		/// </summary>
		internal void DestroyAnimationTimer()
		{
			if (m_AnimationTimer == null)
				return;

			AnimationTimer.Change(-1, -1);
			AnimationTimer.Dispose();
			m_AnimationTimer = null;
			if (!Expanding)
				Close();

			this.Opacity = 1;
			if (this.Parent == null)
				return;

			if (this.Parent is PanelCaptionPanel)
			{
				PanelCaptionPanel captionPanel = this.Parent as PanelCaptionPanel;
				captionPanel.ParentPanel.Refresh();
			}
			else if (this.Parent is DocumentCaptionPanel)
			{
				DocumentCaptionPanel captionPanel = this.Parent as DocumentCaptionPanel;
				captionPanel.ParentDocument.Refresh();
			}
			else if (this.Parent is MDICaptionPanel)
			{
				TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
			}
		}
		/// <summary>
		/// Runs on a pool thread, so the step is sent to the MDI dispatcher at Send priority. The
		/// cycle flag is cleared first so later ticks skip until that step has run.
		/// </summary>
		protected void AnimationTimer_Elapsed(object sender)
		{
			if (AnimationTimer == null)
				return;
			if (!m_bAnimationCycleExecuted)
				return;

			m_bAnimationCycleExecuted = false;
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				  System.Windows.Threading.DispatcherPriority.Send,
				  (Action)(() => { DoAnimation(this); }));
		}
		/// <summary>
		/// Each executed tick moves one step: up while expanding, down while collapsing. With N
		/// steps, a full animation takes at least N ticks of 10 ms.
		/// </summary>
		internal static void DoAnimation(FlexRibbonPanel panel)
		{
			if (!panel.IsAnimating)
				return;
			if (panel.Expanding)
			{
				panel.AnimationStep += 1;
				return;
			}
			panel.AnimationStep -= 1;
		}
		internal bool Expanding
		{
			get
			{
				return m_bExpanding;
			}
			set
			{
				if (m_bExpanding == value)
					return;
				m_bExpanding = value;
			}
		}
		/// <summary>
		/// A step past either end stops the animation. The timer is destroyed before the step is
		/// clamped, so a collapse reaches Close() first and then rests at 0 with the tab refreshed.
		/// Both paths set the cycle flag back so the next queued tick can run.
		/// </summary>
		internal int AnimationStep
		{
			get
			{
				return m_nAnimationStep;
			}
			set
			{
				m_nAnimationStep = value;
				if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
				{
					DestroyAnimationTimer();
					if (m_nAnimationStep > m_nMaxAnimationSteps)
						m_nAnimationStep = m_nMaxAnimationSteps;
					if (m_nAnimationStep < 0)
					{
						m_nAnimationStep = 0;
						if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
						{
							FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
							menuTab.Refresh();
						}
					}
					m_bAnimationCycleExecuted = true;
					return;
				}
				Update();
				m_bAnimationCycleExecuted = true;
			}
		}
		/// <summary>
		/// The ratio is (max - step) / max, squared while expanding and square-rooted while
		/// collapsing. For example, with max 10, step 5 and height 80 while expanding, the ratio is
		/// 0.25. The panel is arranged 20 pixels above its target top with opacity 0.75.
		/// UpdateClipRegion then hides the top 20 pixels, so nothing shows above the target.
		/// </summary>
		protected void Update()
		{
			if (m_rectBounds.IsEmpty)
				return;
			if (double.IsNaN(Width) || double.IsNaN(Height))
				return;

			double dRatio = (double)(m_nMaxAnimationSteps - m_nAnimationStep) / (double)m_nMaxAnimationSteps;
			if (Expanding)
				dRatio = Math.Pow(dRatio, 2);
			else
				dRatio = Math.Pow(dRatio, 0.5);

			this.Opacity = 1 - dRatio;
			System.Windows.Point ptTopLeft = m_rectBounds.TopLeft;
			double dTop = ptTopLeft.Y - Height * dRatio;
			Rect rectAnimated = new Rect(ptTopLeft.X, dTop, Width, Height);
			base.Arrange(rectAnimated);
			UpdateClipRegion();
		}
		public virtual void SetBounds(Rect rectBounds)
		{
			SetBounds(rectBounds, false);
		}
		/// <summary>
		/// An unchanged rectangle is skipped unless forced or a size change happened since the last
		/// Arrange. The target is always recorded. While detached or animating nothing is arranged,
		/// because the animation reads the target. Empty or NaN rectangles, or a panel not ready to
		/// arrange, are also left alone.
		/// </summary>
		internal void SetBounds(Rect rectBounds, bool bForced)
		{
			if (Bounds == rectBounds && !bForced && !m_bSizeChanged)
				return;

			m_rectBounds = rectBounds;
			if (this.Parent == null || IsAnimating)
				return;

			if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this)
				|| double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top)
				|| double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
				return;

			base.Width = rectBounds.Width;
			base.Height = rectBounds.Height;
			Arrange(rectBounds);
			UpdateClipRegion();
		}
		/// <summary>
		/// No clip in design mode or at the last step. At step 0 the panel is fully hidden:
		/// transparent and clipped to an empty rectangle. In between, the top Height × ratio pixels
		/// are clipped, using the same eased ratio as Update.
		/// </summary>
		private void UpdateClipRegion()
		{
			if (DesignMode)
			{
				this.ClipToBounds = false;
				Clip = null;
				this.VisualClip = null;
				return;
			}
			if (m_nAnimationStep >= m_nMaxAnimationSteps)
			{
				this.Opacity = 1;
				this.ClipToBounds = false;
				Clip = null;
				this.VisualClip = null;
				return;
			}
			if (m_nAnimationStep == 0)
			{
				this.Opacity = 0;
				this.ClipToBounds = true;
				RectangleGeometry emptyGeometry = new RectangleGeometry(new Rect(0, 0, 0, 0));
				Clip = emptyGeometry;
				this.VisualClip = emptyGeometry;
				return;
			}

			double dRatio = (double)(m_nMaxAnimationSteps - m_nAnimationStep) / (double)m_nMaxAnimationSteps;
			if (Expanding)
				dRatio = Math.Pow(dRatio, 2);
			else
				dRatio = Math.Pow(dRatio, 0.5);

			this.ClipToBounds = true;
			double dTop = Height * dRatio;
			RectangleGeometry clipGeometry = new RectangleGeometry(new Rect(0, dTop, Width, Height - dTop));
			Clip = clipGeometry;
			this.VisualClip = clipGeometry;
		}
		/// <summary>
		/// Checks every 500 ms whether the panel should close. A pinned menu never starts the
		/// check. An existing timer is restarted instead of being replaced.
		/// </summary>
		internal void CreateTimer()
		{
			FlexRibbonMenu menu = RibbonMenu;
			if (menu != null && menu.Pinned)
				return;

			if (m_Timer != null)
			{
				m_Timer.Change(500, 500);
				return;
			}
			System.Threading.TimerCallback callBack = Timer_Elapsed;
			m_Timer = new System.Threading.Timer(callBack);
			m_Timer.Change(500, 500);
		}
		internal void DestroyTimer()
		{
			if (m_Timer == null)
				return;

			m_Timer.Change(-1, -1);
			m_Timer.Dispose();
			m_Timer = null;
		}
		/// <summary>
		/// Sent to the dispatcher at Input priority, because DoTimer reads the pointer and visual
		/// state.
		/// </summary>
		protected void Timer_Elapsed(object sender)
		{
			if (m_Timer == null)
				return;

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				  System.Windows.Threading.DispatcherPriority.Input,
				  (Action)(() => { DoTimer(this); }));
		}
		internal static void DoTimer(FlexRibbonPanel panel)
		{
			panel.DoTimer();
		}
		/// <summary>
		/// The panel stays open while a category submenu is open or the pointer is over the ribbon
		/// menu, the panel, any item, the tab or its decorator. Otherwise the check stops and the
		/// panel closes with animation. Because the timer repeats, this check runs again every 500
		/// ms until then.
		/// </summary>
		internal void DoTimer()
		{
			if (RibbonMenu == null)
				return;
			if (IsSubMenuOpen() || RibbonMenu.HitTest())
				return;
			if (HitTest())
				return;
			if (HitTestItem() != null)
				return;

			if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				if (menuTab.HitTest() || (menuTab.Decorator != null && menuTab.Decorator.HitTest()))
					return;
			}
			DestroyTimer();
			Close(true);
		}
		internal bool IsSubMenuOpen()
		{
			foreach (UIElement element in m_lsItems)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.IsSubMenuOpen())
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Records the pointer position relative to the panel. A tick fires hover only if the
		/// pointer has not moved since the previous tick, and an existing timer just gets the new
		/// period.
		/// </summary>
		private void CreateMouseHoverTimer(int nPeriod)
		{
			m_ptPreviousMousePos = Mouse.GetPosition(this);
			if (m_MouseHoverTimer != null)
			{
				m_MouseHoverTimer.Change(nPeriod, nPeriod);
				return;
			}
			System.Threading.TimerCallback callBack = MouseHoverTimer_Elapsed;
			m_MouseHoverTimer = new System.Threading.Timer(callBack);
			m_MouseHoverTimer.Change(nPeriod, nPeriod);
		}

		private void DestroyMouseHoverTimer()
		{
			if (m_MouseHoverTimer == null)
				return;

			m_MouseHoverTimer.Change(-1, -1);
			m_MouseHoverTimer.Dispose();
			m_MouseHoverTimer = null;
		}
		protected void MouseHoverTimer_Elapsed(object sender)
		{
			if (m_MouseHoverTimer == null)
			{
				return;
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
				  System.Windows.Threading.DispatcherPriority.Send,
				  (Action)(() => { DetectMouseHover(this); }));
		}
		internal static void DetectMouseHover(FlexRibbonPanel panel)
		{
			panel.DetectMouseHover();
		}
		internal void DetectMouseHover()
		{
			System.Windows.Point ptMousePos = Mouse.GetPosition(this);
			if (m_ptPreviousMousePos == ptMousePos)
			{
				MouseHover();
			}
			m_ptPreviousMousePos = ptMousePos;
		}
		/// <summary>
		/// Hover is one-shot: the timer is destroyed first. No tooltip appears while detached or
		/// while the left button is down.
		/// </summary>
		protected void MouseHover()
		{
			DestroyMouseHoverTimer();
			if (this.Parent == null)
				return;
			if (Mouse.LeftButton != MouseButtonState.Pressed)
			{
				PopupToolTip();
			}
		}
		/// <summary>
		/// Shows a tooltip only when the ribbon menu allows tooltips and the pointer is over a
		/// toolbar button. A missing tooltip text hides the tooltip. The tooltip is shown again
		/// only when the text, title, help file or item ID differs or it is not displayed.
		/// Otherwise StopHiding keeps the current one visible.
		/// </summary>
		protected void PopupToolTip()
		{
			string csTitle = null;
			string csText = null;
			string csHelpContext = null;
			string csHelpFile = null;
			long lID = -1;
			ImageSource icon = null;
			FlexRibbonMenu menu = RibbonMenu;
			if (menu != null && menu.ShowToolTip)
			{
				UIElement hitItem = HitTestItem();
				if (hitItem != null && hitItem is FlexToolBarBaseButton)
				{
					FlexToolBarBaseButton button = hitItem as FlexToolBarBaseButton;
					icon = button.Icon;
					lID = button.ID;
					csTitle = button.Text;
					csText = button.ToolTipText;
                    csHelpContext = button.HelpContext;
                    csHelpFile = button.HelpFile;
				}
			}

			if (csText == null)
			{
				ToolTipControl.Hide();
				return;
			}
			
			if (ToolTipControl.ToolTipText != csText
                || ToolTipControl.ToolTipTitle != csTitle
                || ToolTipControl.HelpFile != csHelpFile
                || ToolTipControl.ItemID != lID
				|| ToolTipControl.Parent == null)
			{
				System.Windows.Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
				ToolTipControl.ToolTipTitle = csTitle;
				ToolTipControl.ItemID = lID;
                ToolTipControl.HelpContext = csHelpContext;
                ToolTipControl.HelpFile = csHelpFile;
				ToolTipControl.Icon = icon;

				ToolTipControl.Show(csText, ptMousePos);
				return;
			}
			ToolTipControl.StopHiding();
		}
		/// <summary>
		/// Searches only categories currently attached as children, skipping excludedItem. The
		/// first item found wins.
		/// </summary>
		private UIElement HitTestItem(System.Windows.Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem)
		{
			foreach (UIElement child in this.Children)
			{
				if (child != excludedItem && child is FlexRibbonCategory)
				{
					FlexRibbonCategory category = child as FlexRibbonCategory;
					UIElement hitItem = category.HitTestItem(ptMousePosAtMDIFrame, excludedItem);
					if (hitItem != null)
						return hitItem;
				}
			}
			return null;
		}
		/// <summary>
		/// Walks Items in order, skipping hidden categories outside design mode, and hit-tests each
		/// at the current pointer position.
		/// </summary>
		internal UIElement HitTestItem()
		{
			foreach(UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					UIElement result = category.HitTestItem();
					if (result != null)
						return result;
				}
			}
			return null;
		}
		private UIElement HitTestCategory(System.Windows.Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem)
		{
			foreach(UIElement element in Children)
			{
				if (element != excludedItem && element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.HitTest(ptMousePosAtMDIFrame))
						return category;
				}
			}
			return null;
		}
		internal UIElement HitTestCategory()
		{
			foreach(UIElement element in Items)
			{
				if ((DesignMode || element.Visibility == Visibility.Visible)
					&& element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.HitTest())
						return category;
				}
			}
			return null;
		}
		[Browsable(false)]
		private FlexToolTip ToolTipControl
		{
			get
			{
				return m_ToolTip;
			}
			set
			{			
				m_ToolTip = value;
			}
		}
		/// <summary>
		/// Both previous positions start as NaN, which never equals a real point, so the first
		/// comparison always counts as movement.
		/// </summary>
		private System.Windows.Point m_ptPreviousMousePos = new System.Windows.Point(double.NaN, double.NaN);
		private System.Windows.Point m_ptPreviousMousePosAtMDIFrame = new System.Windows.Point(double.NaN, double.NaN);
		protected System.Windows.Point PreviousMousePosAtMDIFrame
		{
			get
			{
				return m_ptPreviousMousePosAtMDIFrame;
			}
			set
			{
				m_ptPreviousMousePosAtMDIFrame = value;
			}
		}
		internal UIElement HitItem
		{
			get
			{
				return m_HitItem;
			}
			set
			{
				m_HitItem = value;
			}
		}
		internal void AddCategory(string csCategory)
		{
			if (csCategory == null)
				return;

			FlexRibbonCategory category = new FlexRibbonCategory();
			category.Text = csCategory;
			Items.Add(category);
			Refresh();
		}
		[Browsable(false)]	
		new public Geometry Clip
		{
			get
			{
				return base.Clip;
			}
			set
			{
				base.Clip = value;
			}
		}
		[Browsable(false)]	
		new public bool IsEnabled
		{
			get
			{
				return base.IsEnabled;
			}
			set
			{
				base.IsEnabled = value;
			}
		}
		[Browsable(false)]	
		new public bool Focusable
		{
			get
			{
				return base.Focusable;
			}
			set
			{
				base.Focusable = value;
			}
		}
		[Localizability(LocalizationCategory.ToolTip)]
		[Browsable(false)]
		new public object ToolTip
		{
			get
			{
				return null;
			}
			set
			{
				base.ToolTip = null;
			}
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		new public double Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				base.Width = value;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		new public double Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				base.Height = value;
			}
		}

		/// <summary>
		/// The Width and Height callbacks set m_bSizeChanged, so the next SetBounds arranges even
		/// when the rectangle looks unchanged.
		/// </summary>
		static FlexRibbonPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexRibbonPanel), new FrameworkPropertyMetadata(typeof(FlexRibbonPanel)));
			Control.FocusableProperty.OverrideMetadata(typeof(FlexRibbonPanel), new UIPropertyMetadata(true));
			WidthProperty.OverrideMetadata(typeof(FlexRibbonPanel), new FrameworkPropertyMetadata(WidthChangedEvent));
			HeightProperty.OverrideMetadata(typeof(FlexRibbonPanel), new FrameworkPropertyMetadata(HeightChangedEvent));
		}

		public FlexRibbonPanel()
			: base()
		{
			Initialize();
		}
		/// <summary>
		/// Closes the submenu that is currently visible unless it is the one opened by
		/// excludedItem.
		/// </summary>
		internal void CloseSubMenu(UIElement excludedItem)
		{
			FlexDropDownMenu excludedMenu = null;
			if (excludedItem != null && excludedItem is BaseDropDownButton)
			{
				BaseDropDownButton button = excludedItem as BaseDropDownButton;
				excludedMenu = button.VisibleSubMenu;
			}

			FlexDropDownMenu menu = VisibleSubMenu;
			if (menu != null && excludedMenu != menu)
				menu.Close(true);
		}
		/// <summary>
		/// Returns the first visible submenu found among attached categories, or null.
		/// </summary>
		internal FlexDropDownMenu VisibleSubMenu
		{
			get
			{
				
					int nCount = Children.Count;
					int n = 0;
					for (n = 0; n < nCount; n++)
					{
						UIElement element = Children[n];
						if (element != null && element is FlexRibbonCategory)
						{
							FlexRibbonCategory panel = element as FlexRibbonCategory;
							FlexDropDownMenu menu = panel.VisibleSubMenu;
							if (menu != null)
								return menu;
						}
					}
				return null;
			}
		}
		/// <summary>
		/// True for visual descendants of the panel, or for anything an attached category reports
		/// through its own IsChild.
		/// </summary>
		internal bool IsChild(DependencyObject obj)
		{
			if (obj == null)
				return false;
			if (this.IsAncestorOf(obj))
				return true;
			foreach (UIElement element in this.Children)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					if (category.IsChild(obj))
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Appends each category's matches to lsFoundResults and always returns true.
		/// </summary>
		internal bool Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
		{
			foreach (UIElement element in m_lsItems)
			{
				if(element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.Search(csSearchContent, ref lsFoundResults);
				}
			}
			return true;
		}

		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if(!(sender is FlexRibbonPanel))
			{
				return;
			}

			FlexRibbonPanel panel = sender as FlexRibbonPanel;
			panel.WidthChangedEvent();
		}

		/// <summary>
		/// Besides marking the size as changed, in design mode it keeps the recorded arrange bounds
		/// at the new width once they exist, so Bounds follows designer resizes.
		/// </summary>
		protected virtual void WidthChangedEvent()
		{
			m_bSizeChanged = true;
			if (!DesignMode || m_rectArrangeBounds.IsEmpty)
				return;
			m_rectArrangeBounds.Width = base.Width;
		}

		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if(!(sender is FlexRibbonPanel))
			{
				return;
			}

			FlexRibbonPanel panel = sender as FlexRibbonPanel;
			panel.HeightChangedEvent();
		}

		protected virtual void HeightChangedEvent()
		{
			m_bSizeChanged = true;
			if (!DesignMode || m_rectArrangeBounds.IsEmpty)
				return;
			m_rectArrangeBounds.Height = base.Height;
		}
		/// <summary>
		/// Applies the flag to the panel and passes it down to every category in Items.
		/// </summary>
		internal void EnableDrop(bool bEnableDrop)
		{
			this.AllowDrop = bEnableDrop;
			foreach (UIElement element in this.Items)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.EnableDrop(bEnableDrop);
				}
			}
		}
		/// <summary>
		/// Looks up the stored record for this panel's ID. When none is found and none is held yet,
		/// a new record is created and registered. The call is then passed down to every category.
		/// </summary>
		internal virtual void CreateSettings()
		{
			long lID = -1;
			GetID(ref lID);
			if(!TallaTorDockingManager.MDIParent.Settings.GetRibbonPanelSettingsByID(lID, ref m_PanelSettings)
				&& PanelSettings == null)
			{
				PanelSettings = new FlexRibbonPanelSettings();
				PanelSettings.ID = lID;
				TallaTorDockingManager.MDIParent.Settings.AddRibbonPanelSetting(ref m_PanelSettings);
			}
			
			foreach (UIElement element in this.Items)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.CreateSettings();
				}
			}
		}
		/// <summary>
		/// Does nothing in design mode or without settings. Defaults are captured before anything
		/// is loaded. Without a stored record one is created and the current Items stay as they
		/// are. Otherwise Items are rebuilt from the record and Children are synced.
		/// </summary>
		internal virtual bool LoadSettings()
		{
			if (DesignMode || TallaTorDockingManager.MDIParent.Settings == null)
				return true;
			SaveDefaultSettings();

			long lID = -1;
			GetID(ref lID);
			if(!TallaTorDockingManager.MDIParent.Settings.GetRibbonPanelSettingsByID(lID, ref m_PanelSettings))
			{
				CreateSettings();
				return true;
			}

			LoadItems();
			ReloadItems();
			return true;
		}
		/// <summary>
		/// Rebuilds Items from the default snapshot. DuringReloadItems keeps
		/// Items_CollectionChanged from reacting to each add. IDs that do not resolve to a
		/// category, such as the -1 placeholders, are skipped. A single ReloadItems then syncs
		/// Children.
		/// </summary>
		internal void RestoreDefaultSettings()
		{
			if (m_lsDefaultVisibleItemIDs == null)
				return;

			DuringReloadItems = true;
			Items.Clear();
			FlexRibbonCategory category;
			if (m_lsDefaultVisibleItemIDs != null)
			{
				foreach (long lCategoryID in m_lsDefaultVisibleItemIDs)
				{
					if (TorsaVoToolItemManager.GetRibbonCategory(lCategoryID, out category))
					{
						Items.Add(category);
						category.LoadSettings();
					}
				}
			}
			DuringReloadItems = false;

			ReloadItems();
			foreach(UIElement element in Items)
			{
				if(element is FlexRibbonCategory)
				{
					FlexRibbonCategory item = element as FlexRibbonCategory;
					item.RestoreDefaultSettings();
				}
			}
			
			Size szMeasure = MeasureSize();
			if (!szMeasure.IsEmpty)
			{
				Width = szMeasure.Width;
				Height = szMeasure.Height;
			}
		}

		/// <summary>
		/// Category IDs in their default order, with -1 for entries that are not categories. It
		/// stays null until the first SaveDefaultSettings runs with a non-empty Items.
		/// </summary>
		long[] m_lsDefaultVisibleItemIDs = null;
		/// <summary>
		/// Runs only once. A panel empty at that moment records nothing, so a later call can still
		/// capture defaults.
		/// </summary>
		internal virtual void SaveDefaultSettings()
		{
			if (m_lsDefaultVisibleItemIDs != null)
				return;

			int nItems = Items.Count();
			if (nItems == 0)
				return;

			List<long> lsIDs = new List<long>();
			foreach (UIElement item in Items)
			{
				if (item == null)
					continue;
				if (item is FlexRibbonCategory)
				{
					FlexRibbonCategory category = (FlexRibbonCategory)item;
					category.SaveDefaultSettings();
					lsIDs.Add(category.ID);
				}
				else
				{
					lsIDs.Add(-1);
				}
			}
			if (lsIDs.Count > 0)
			{
				m_lsDefaultVisibleItemIDs = new long[lsIDs.Count];
				lsIDs.CopyTo(m_lsDefaultVisibleItemIDs);
			}
		}

		/// <summary>
		/// Saves only with a real ID whose layout is marked persistent. Loaded is set only when the
		/// ribbon menu is not hibernant. The current order is written, and each category then saves
		/// its own settings.
		/// </summary>
		internal virtual void SaveSettings()
		{
			if (DesignMode || PanelSettings == null)
				return;

			long lID = -1;
			GetID(ref lID);
			if (lID == -1)
				return;
			if (!ResourcesManager.IsObjectLayoutPersistent(lID))
				return;

			PanelSettings.ID = lID;
			if (RibbonMenu != null && !RibbonMenu.Hibernant)
			{
				PanelSettings.Loaded = true;
			}
			UpdateItemsInfoForSettings(ref m_PanelSettings);
			foreach (UIElement element in this.Items)
			{
				if (element is FlexRibbonCategory)
				{
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.SaveSettings();
				}
			}
		}
		/// <summary>
		/// The ID comes from the original button behind the associated tab. Without a tab it stays
		/// -1, and SaveSettings treats -1 as "do not save".
		/// </summary>
		private void GetID(ref long lID)
		{
			lID = -1;
			if (AssociatedElement != null && AssociatedElement is FlexRibbonMenuTab)
			{
				FlexRibbonMenuTab menuTab = AssociatedElement as FlexRibbonMenuTab;
				FlexToolBarBaseButton button = TorsaVoToolItemManager.GetOriginalButton(menuTab);
				lID = button.ID;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal FlexRibbonPanelSettings PanelSettings
		{
			get
			{
				return m_PanelSettings;
			}
			// Assigning a record stamps it with this panel's current ID.
			set
			{
				m_PanelSettings = value;
				if (m_PanelSettings != null)
				{
					long lID = -1;
					GetID(ref lID);
					m_PanelSettings.ID = lID;
				}
			}
		}
		/// <summary>
		/// Returns when there are no settings, or when nothing was ever stored (no VIDs and not
		/// Loaded). A record marked Loaded with null VIDs leaves Items empty, so a saved empty
		/// panel comes back empty.
		/// </summary>
		protected virtual void LoadItems()
		{
			if (PanelSettings == null || (PanelSettings.VIDs == null && !PanelSettings.Loaded))
				return;

			DuringReloadItems = true;
			Items.Clear();
			if (PanelSettings.VIDs != null)
			{
				FlexRibbonCategory category;
				foreach (long lVID in PanelSettings.VIDs)
				{
					if (TorsaVoToolItemManager.GetRibbonCategory(lVID, out category))
					{
						Items.Add(category);
						category.LoadSettings();
					}
				}
			}
			DuringReloadItems = false;
		}
		/// <summary>
		/// When customization is not allowed, the default snapshot is always written, so later
		/// changes to Items are not stored. Otherwise the current order is written, with -1 for
		/// entries that are not categories. An empty list is stored as null.
		/// </summary>
		internal void UpdateItemsInfoForSettings(ref FlexRibbonPanelSettings settings)
		{
			if (settings == null)
				return;

			if (!TorsaVoToolItemManager.Customizationable)
			{
				if (m_lsDefaultVisibleItemIDs != null && m_lsDefaultVisibleItemIDs.Length > 0)
				{
					settings.VIDs = new long[m_lsDefaultVisibleItemIDs.Length];
					m_lsDefaultVisibleItemIDs.CopyTo(settings.VIDs, 0);
				}
				else
				{
					settings.VIDs = null;
				}
				return;
			}

			int nItems = Items.Count();
			if (nItems == 0)
			{
				settings.VIDs = null;
				return;
			}

			List<long> lsIDs = new List<long>();
			foreach (UIElement item in Items)
			{
				if (item == null)
					continue;
				if (item is FlexRibbonCategory)
				{
					FlexRibbonCategory category = (FlexRibbonCategory)item;
					lsIDs.Add(category.ID);
				}
				else
				{
					lsIDs.Add(-1);
				}
			}
			if (lsIDs.Count > 0)
			{
				settings.VIDs = new long[lsIDs.Count];
				lsIDs.CopyTo(settings.VIDs);
			}
			else
			{
				settings.VIDs = null;
			}
		}
		/// <summary>
		/// Press position used by AllowDrag. It is set to an invalid point when a drag starts.
		/// </summary>
		private System.Windows.Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
		/// <summary>
		/// Dragging needs customization mode, a pressed left button, a category under the pointer
		/// and a valid press point, plus at least 5 pixels of movement on either axis. For example,
		/// a press at (100, 50) and the pointer at (103, 55) give dy 5, so the drag starts.
		/// </summary>
		protected virtual bool AllowDrag(MouseEventArgs e)
		{
			if(!TorsaVoToolItemManager.CustomizationMode || e.LeftButton != MouseButtonState.Pressed || HitItem == null
				|| !(HitItem is FlexRibbonCategory))
				return false;

			System.Windows.Point ptLeftButtonDownCursorPos = LeftButtonDownCursorPosAtMDIFrameCoord;
			bool bInvalid = MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDownCursorPos);
			if (bInvalid)
				return false;

			System.Windows.Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();	
			double dXOffSet = Math.Abs(ptMousePos.X - ptLeftButtonDownCursorPos.X);
			double dYOffSet = Math.Abs(ptMousePos.Y - ptLeftButtonDownCursorPos.Y);
			if(dXOffSet >= 5 || dYOffSet >= 5)
				return true;

			return false;
		}
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private System.Windows.Point LeftButtonDownCursorPosAtMDIFrameCoord
		{
			get
			{
				return m_ptLeftButtonDownCursorPosAtMDIFrameCoord;
			}
			set
			{
				m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;
			}
		}
		/// <summary>
		/// The index may equal Count, which appends. Inserting into Items runs
		/// Items_CollectionChanged, which updates the settings and reloads Children. The new
		/// category becomes the selected customization item.
		/// </summary>
		internal void CreateItem(int nIndex, object obj)
		{
			if (!(obj is TOOLCONTAINER_TYPEID))
				return;
			TOOLCONTAINER_TYPEID eType = (TOOLCONTAINER_TYPEID)obj;
			if (eType != TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY)
				return;

			if (nIndex < 0 || nIndex > Items.Count())
				return;

			FlexRibbonCategory category = TorsaVoToolItemManager.CreateCustomizationContainer(eType) as FlexRibbonCategory;
			category.Visibility = Visibility.Visible;
			Items.Insert(nIndex, category);

			TorsaVoToolItemManager.SelectedItemDuringCustomization = category;
		}
		/// <summary>
		/// After the removal, targets to the right of the old slot move down by one. For example,
		/// in [A, B, C], moving A to index 2 removes it to give [B, C] and inserts at 1, giving [B,
		/// A, C]. Moving C to index 0 gives [C, A, B].
		/// </summary>
		private void MoveItem(int nIndex, FlexRibbonCategory category)
		{
			if (!Items.Contains(category))
				return;

			if (nIndex < 0 || nIndex > Items.Count())
				return;

			int nOldIndex = Items.IndexOf(category);
			if (nOldIndex >= nIndex)
			{
				Items.Remove(category);
				Items.Insert(nIndex, category);
			}
			else
			{
				Items.Remove(category);
				Items.Insert(nIndex - 1, category);
			}
		}
		/// <summary>
		/// A category already in Items, or an index outside 0 to Count, is ignored.
		/// </summary>
		internal void InsertItem(int nIndex, FlexRibbonCategory category)
		{
			if (Items.Contains(category))
				return;

			if (nIndex < 0 || nIndex > Items.Count())
				return;

			Items.Insert(nIndex, category);
		}
		/// <summary>
		/// When the category moves to another container it is only removed and not destroyed.
		/// Either way the panel is resized and refreshed.
		/// </summary>
		internal void DeleteItem(UIElement element, bool bMoveToOtherContainer)
		{
			if (!Items.Contains(element))
				return;

			Items.Remove(element);
			if (!bMoveToOtherContainer && element is FlexRibbonCategory)
			{
				FlexRibbonCategory category = element as FlexRibbonCategory;
				category.Destroy();
				category = null;
			}

			Size szMeasure = MeasureSize();
			if (!szMeasure.IsEmpty)
			{
				Width = szMeasure.Width;
				Height = szMeasure.Height;
				Refresh();
			}
		}
		/// <summary>
		/// Converts the frame point into the hit item's local coordinates through screen
		/// coordinates. The left half keeps the item's index and the right half gives the index
		/// after it. For example, a 100-wide item at index 2 with local x 70 gives 3. Returns -1
		/// without a hit, for an item not in Items, or for empty bounds.
		/// </summary>
		private int GetInsertIndex(UIElement hitItem, System.Windows.Point ptMousePosAtMDIFrame)
		{
			if (hitItem == null)
				return -1;
			System.Windows.Point ptInWindowCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
			System.Windows.Point ptMousePos = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptInWindowCoord);
			int nIndex = Items.IndexOf(hitItem);
			if (nIndex == -1)
				return -1;

			Rect rectBounds = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
			if (rectBounds.IsEmpty)
				return -1;

			if (ptMousePos.X > rectBounds.Width / 2.0)
				nIndex += 1;
			return nIndex;
		}
		/// <summary>
		/// Without a hit item the marker is centered on the whole panel at full height. Otherwise
		/// it sits at the hit category's left or right edge, using the same half-width test as
		/// GetInsertIndex, so the marker shows where the drop will insert.
		/// </summary>
		private void UpdateInsertedItemSymbol(UIElement hitItem, System.Windows.Point ptMousePosAtMDIFrame)
		{
			double dCenterPosX = double.NaN;
			double dCenterPosY = double.NaN;
			if (hitItem == null)
			{
				Rect rectBoundsAtMDIFrame = this.BoundsAtMDIFrame;
				TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rectBoundsAtMDIFrame.Height;
				dCenterPosX = rectBoundsAtMDIFrame.Left + rectBoundsAtMDIFrame.Width / 2.0;
				dCenterPosY = rectBoundsAtMDIFrame.Top + rectBoundsAtMDIFrame.Height / 2.0;
			}
			else
			{
				System.Windows.Point ptInWindowCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);
				System.Windows.Point ptMousePos = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptInWindowCoord);
				Rect rectBoundsAtMDIFrame = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
				if (rectBoundsAtMDIFrame.IsEmpty)
					return;
				TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rectBoundsAtMDIFrame.Height;
				dCenterPosY = rectBoundsAtMDIFrame.Top + rectBoundsAtMDIFrame.Height / 2.0;
				dCenterPosX = double.NaN;
				if (ptMousePos.X <= rectBoundsAtMDIFrame.Width / 2.0)
				{
					dCenterPosX = rectBoundsAtMDIFrame.Left;
				}
				else
				{
					dCenterPosX = rectBoundsAtMDIFrame.Right;
				}					
			}
			TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;
			TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
			TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new System.Windows.Point(dCenterPosX, dCenterPosY);
		}
		[Browsable(false)]
		protected bool Discarded
		{
			get
			{
				return m_bDiscarded;
			}
			// Every assignment, true or false, also destroys each category in Items.
			set
			{
				m_bDiscarded = value;
				foreach (UIElement element in Items)
				{
					if (!(element is FlexRibbonCategory))
						continue;
					FlexRibbonCategory category = element as FlexRibbonCategory;
					category.Destroy();
				}
			}
		}
		/// <summary>
		/// Refreshes each category's children before the panel refreshes itself.
		/// </summary>
		internal void RefreshChildren()
		{
			foreach (UIElement element in Items)
			{
				if (!(element is FlexRibbonCategory))
					continue;
				FlexRibbonCategory category = element as FlexRibbonCategory;
				category.RefreshChildren();
			}
			Refresh();
		}
		internal virtual bool InsideContainerPreviewer
		{
			// False when no ribbon menu can be found through the associated tab.
			get
			{
				if (RibbonMenu == null)
					return false;
				return RibbonMenu.InsideContainerPreviewer;
			}
		}
	}
}
