/*
 * Implements a toolbar or menu button that owns a list of child UI elements and shows them in a
 * drop-down FlexSubMenu. Items is the single list of children: Items_CollectionChanged hooks
 * delete and replace events on each child button, and ShowSubMenu hands Items to the submenu and
 * places it beside the button according to the kind of parent it sits in. ClickAtItem either
 * toggles the submenu or raises the click through a worker thread that posts back to the
 * dispatcher, then closes the chain of open drop-down menus. A button built from an OriginalButton
 * that is a BaseDropDownButton forwards Items, SubMenu, IsSubMenu and click raising to that
 * original, so both share one item list and one submenu. Hovering starts a one-second timer that
 * opens the submenu; mouse leave, ShowSubMenu and Destroy dispose that timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Timers;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor
{
    /// <summary>
    /// Base for drop-down style buttons; hidden from the toolbox but visible at design time, and
    /// carries the shared submenu, hover and click logic used by its subclasses.
    /// </summary>
    [ToolboxItem(false), ToolboxBrowsable(false), DesignTimeVisible(true)]
    public class BaseDropDownButton : FlexToolBarBaseButton
    {
        /// <summary>
        /// Backing store for ClickEvent. ClickAtItem snapshots it into RaiseClickEventInfo, and
        /// RaiseClickEvent prefers the live value over the snapshot.
        /// </summary>
        private ClickEventhandler m_ClickEventhandler;
        /// <summary>
        /// Backing store for ItemClicked, invoked from SubMenu_DescendantItemClicked; a clone
        /// invokes the original button's handlers instead of its own.
        /// </summary>
        private DescendantItemClickedEventhandler m_ItemClickEventhandler;

        /// <summary>
        /// Registered in the static constructor; every instance constructor stores its own
        /// collection so instances do not share the single default collection held by the metadata.
        /// </summary>
        protected static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// The submenu of a non-clone button, created lazily by ShowSubMenu or adopted in design
        /// mode; always assign through SubMenu so its event handlers move with it.
        /// </summary>
        protected FlexSubMenu m_SubMenu;

        private bool m_bDoneFlexInitialization;
        /// <summary>
        /// Backing value for MouseHoverShowDropDownMenu, false by default; it is ignored while the
        /// parent is a FlexDropDownMenu.
        /// </summary>
        private bool m_bMouseHoverShowDropDownMenu;

	    /// <summary>
	    /// Design-mode only: reacts when a FlexSubMenu is added as a visual child by marking the
	    /// button as a submenu owner and either just redrawing or adopting that submenu and pulling
	    /// its children into Items; when the current SubMenu is removed, Items is rebuilt from the
	    /// submenu's own Items.
	    /// </summary>
	    protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
	    {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (DesignMode == true)
            {
                if (visualAdded != null && visualAdded is FlexSubMenu)
                {
                    this.IsSubMenu = true;

                    object objControl = DesignerUtility.GetSelectedItem(this);

                    // If the designer's selection is this button or something inside it, the added
                    // submenu is left where it is and the button only redraws.
                    if (objControl == this || DesignerUtility.IsSelectedItemMyDescendant(this))
                    {
                        this.InvalidateVisual();
                    }
                    else
                    {
                        // Otherwise the submenu is detached, then adopted through the SubMenu
                        // setter, which attaches the MouseLeave, DescendantItemClicked and Closed
                        // handlers.
                        TallaTorUtil.DisConnectFromParent(visualAdded as FlexSubMenu);

                        this.SubMenu = visualAdded as FlexSubMenu;

                        // copy menu item

                        int nItemCount = SubMenu.Children.Count;
                        // Children are copied into an array first, so Items receives a snapshot
                        // instead of the live child collection; AddRange appends after any items
                        // already present.
                        UIElement[] arrUIElement = new UIElement[nItemCount];
                        SubMenu.Children.CopyTo(arrUIElement, 0);

                        Items.AddRange(arrUIElement);
                    }
                }

                // Removal path: clearing Items before the refill makes the result match the
                // submenu's item list exactly, with no leftovers from the earlier AddRange.
                if (visualRemoved != null && visualRemoved == this.SubMenu)
                {
                    this.IsSubMenu = false;

                    Items.Clear();

                    // retore menu item

                    int nItemCount = this.SubMenu.Items.Count();
                    UIElement[] arrUIElement = new UIElement[nItemCount];
                    this.SubMenu.Items.CopyTo(arrUIElement, 0);
                    Items.AddRange(arrUIElement);

                    this.InvalidateVisual();
                }
            }
	    }

        /// <summary>
        /// Frame shown around the button while its submenu is open outside a drop-down menu and
        /// outside design mode; CloseSubMenu closes it.
        /// </summary>
        internal BaseButtonDecorator m_Decorator = new BaseButtonDecorator();

        private List<UIElement> m_lsOriginalItems = new List<UIElement>();
        /// <summary>
        /// Starts as NaN, and any comparison with NaN is false, so OnMouseMove cannot start the
        /// hover timer until OnMouseEnter has recorded a real point.
        /// </summary>
        private Point m_ptEnterPoint = new Point(Double.NaN, Double.NaN);

        /// <summary>
        /// Constructor for a button built from another one; it stores a fresh empty collection but
        /// does not subscribe to CollectionChanged, and when the original is a BaseDropDownButton
        /// the Items getter returns the original's list anyway.
        /// </summary>
        internal BaseDropDownButton(FlexToolBarBaseButton originalButton, bool bPreview)
            : base(originalButton, bPreview)
        {
			this.Opacity = 1.0d;

            SetValue(ItemsProperty, new FlexCollection<UIElement>());
        }

        /// <summary>
        /// Same as the preview constructor, with the base constructor that takes only the original
        /// button.
        /// </summary>
        internal BaseDropDownButton(FlexToolBarBaseButton originalButton)
            : base(originalButton)
        {
            this.Opacity = 1.0d;

            SetValue(ItemsProperty, new FlexCollection<UIElement>());
        }

        /// <summary>
        /// Points the default style key at this type so its theme style applies, makes instances
        /// focusable by default, and registers Items.
        /// </summary>
        static BaseDropDownButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDropDownButton), new FrameworkPropertyMetadata(typeof(BaseDropDownButton)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(BaseDropDownButton), new UIPropertyMetadata(true));

            // This default collection would be one object shared by every instance; each
            // constructor replaces it with the instance's own.
            ItemsProperty = DependencyProperty.Register("Items", typeof(FlexCollection<UIElement>), typeof(BaseDropDownButton),
                                        new PropertyMetadata(new FlexCollection<UIElement>()));
        }

        /// <summary>
        /// Parameterless constructor used for directly created buttons: sets a default Text and
        /// subscribes to the freshly stored Items so children added later get their events hooked
        /// and their Owner set.
        /// </summary>
        public BaseDropDownButton()
        {
            this.Text = "BaseDropDown";

            this.Opacity = 1.0d;

            SetValue(ItemsProperty, new FlexCollection<UIElement>());

            this.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
        }

        /// <summary>
        /// Tears the button down, except for a non-cloned, non-custom-defined button when bForced
        /// is false, which is left untouched. Otherwise it stops the hover timer, runs the base
        /// teardown, unhooks the collection and child events, detaches the submenu handlers and
        /// removes the stored customization data for its type.
        /// </summary>
        public override void Destroy(bool bForced)
        {
            // pattern auto compoennt, return.
            if (IsClonedItem == false && TallaTorUtil.IsCustomDefined(this) == false && bForced==false)
            {
                return;
            }

            // Done first: disposing and nulling the timer makes any late Elapsed call return
            // before it can post a ShowSubMenu for a destroyed button.
            DestroyShowDelayTimer();

            base.Destroy(bForced);

            // A new delegate instance unsubscribes correctly because delegate equality compares
            // target and method.
            Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            // Mirrors Items_CollectionChanged: ItemDeletedEvent was hooked on every child button,
            // ItemReplacedEvent only on non-cloned ones.
            foreach (UIElement uiElement in Items)  // destroy child where item is created from customization setting
            {
                if (uiElement is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton flexChildButton = uiElement as FlexToolBarBaseButton;
                    flexChildButton.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);

                    if (flexChildButton.IsClonedItem == false)
                    {
                        flexChildButton.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                    }
                }
            }


			if (SubMenu != null)
			{
				SubMenu.MouseLeave -= new MouseEventHandler(SubMenu_MouseLeave);

                SubMenu.DescendantItemClicked -= new FlexDropDownMenu.DescendantItemClickedEventhandler(SubMenu_DescendantItemClicked);
                SubMenu.Closed -= new FlexDropDownMenu.CloseEventhandler(SubMenu_Closed);
			}

            // remove invoking command and setting
            if (this is FlexToolBarSplitButton)
            {
                // The first matching runtime type picks the TOOLCONTAINER_TYPEID passed to
                // RemoveCustomDefinedData; any other subclass removes nothing.
                RemoveCustomDefinedData(this.ID, TOOLCONTAINER_TYPEID.SPLITBUTTON);
            }
            else
            if (this is FlexToolBarDropDownButton)
            {
                RemoveCustomDefinedData(this.ID, TOOLCONTAINER_TYPEID.DROPDOWNBUTTON);
            }
            else
            if (this is FlexMenuItem)
            {
                RemoveCustomDefinedData(this.ID, TOOLCONTAINER_TYPEID.SUBMENU);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Removes the settings stored under lID, but only if a container setting exists for that
        /// id and type; then the container, drop-down menu and tool item settings for that id are
        /// all removed. If the lookup fails nothing is removed, and the fetched setting itself is
        /// not used.
        /// </summary>
        internal static void RemoveCustomDefinedData(long lID, TOOLCONTAINER_TYPEID nTypeID)
        {
            CustomizationContainerSettings setting = null;
            if (TorsaVoToolItemManager.GetCustomizationContainerSettingByID(lID, nTypeID, ref setting) == true)
            {
                TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(lID, nTypeID);
                TorsaVoToolItemManager.RemoveDropDownMenuSettingByID(lID);
                TorsaVoToolItemManager.RemoveToolItemSettingByID(lID);
            }
        }

        /// <summary>
        /// Keeps child buttons wired to this list: removed buttons lose the delete and replace
        /// handlers, added buttons gain them. Non-cloned buttons also get Owner set to this Items,
        /// and it is cleared only if it still points here, so a button already moved to another
        /// collection keeps its new owner.
        /// </summary>
        protected void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                int nCount = e.OldItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    object obj = e.OldItems[i];

                    if (obj is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton flexButton = obj as FlexToolBarBaseButton;
                        flexButton.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);

                        // Cloned buttons are only watched for deletion: they get no replace
                        // handler and no Owner.
                        if (flexButton.IsClonedItem == false)
                        {
                            flexButton.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);

                            if (flexButton.Owner == this.Items)
                            {
                                flexButton.Owner = null;
                            }
                        }
                    }
                }
            }

            if (e.NewItems != null)
            {
                int nCount = e.NewItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    object obj = e.NewItems[i];

                    if (obj is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton flexButton = obj as FlexToolBarBaseButton;
                        // A child's ItemDeletedEvent makes Button_ItemDeletedEvent remove it from
                        // Items.
                        flexButton.ItemDeletedEvent += new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                        if (flexButton.IsClonedItem == false)
                        {
                            flexButton.ItemReplacedEvent += new ItemReplacedEventHandler(Button_ItemReplacedEvent);

                            flexButton.Owner = this.Items;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles a completed click. The handler is always raised on a worker thread; then a plain
        /// item notifies its parent menu and closes every enclosing drop-down menu, while an item
        /// that owns a submenu toggles it instead.
        /// </summary>
        internal override void ClickAtItem()
        {
            bool bSubMenu = IsSubMenu;

            // run it in thread, as it may pop up dialog box, and application go to modal.
            Thread th1 = new Thread(new ParameterizedThreadStart(RaiseClickEventThreadProc));
            // Captures the handler present at click time; RaiseClickEvent falls back to it only if
            // m_ClickEventhandler is null when the posted call finally runs.
            RaiseClickEventInfo info = new RaiseClickEventInfo();
            info.m_nHandler = this.m_ClickEventhandler;
            th1.Start(info);

            if (bSubMenu == false)
            {


                if (this.VisualParent != null)
                {
                    if (this.VisualParent is FlexDropDownMenu)
                    {
                        FlexDropDownMenu menu = this.VisualParent as FlexDropDownMenu;
                        menu.ItemClicked(this);
                    }
                }

                // Walks outward through the nested menus: each one raises the descendant click and
                // is force-closed, then the walk moves to the menu holding that menu's owning
                // button. Example: an item two submenus deep under a toolbar button closes the
                // inner menu, then the outer menu, and stops because the toolbar button's
                // VisualParent is not a FlexDropDownMenu.
                FlexDropDownMenu dropMenu = this.VisualParent as FlexDropDownMenu;
                while (dropMenu != null)
                {
                    dropMenu.InvokeDescendantClickEvent(this);

                    dropMenu.Close(true);

                    if (dropMenu.AssociatedElement != null)
                    {
                        if (dropMenu.AssociatedElement is BaseDropDownButton)
                        {
                            BaseDropDownButton parent = dropMenu.AssociatedElement as BaseDropDownButton;
                            dropMenu = parent.VisualParent as FlexDropDownMenu;
                        }
                        else
                        {
                            dropMenu = null;
                        }
                    }
                    else
                    {
                        dropMenu = null;
                    }
                }
            }
            else
            {
                // The flag was taken on button press, before ProcessLeftButtonDown could open the
                // menu. If the menu was already visible, this click closes it; otherwise
                // ShowSubMenu runs, and it returns at once if the press already opened the menu.
                if (m_bLeftMouseDownDropDownMenuAlreadyVisible == true)
                {
                    this.CloseSubMenu(false);
                    return;
                }

                this.ShowSubMenu();
            }
            
        }

        /// <summary>
        /// Runs on the worker thread started by ClickAtItem and only posts RaiseClickEvent to the
        /// MDIParent dispatcher at Input priority, so the handler runs later on the UI thread,
        /// after ClickAtItem has returned.
        /// </summary>
        internal void RaiseClickEventThreadProc(object data)
        {
            Thread.BeginCriticalRegion();
            RaiseClickEventInfo info = data as RaiseClickEventInfo;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                    new Action(() =>
                                    {
                                        RaiseClickEvent(this, info);
                                    }));

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static wrapper that gives the dispatched lambda a single call target.
        /// </summary>
        internal static void RaiseClickEvent(BaseDropDownButton dropdownButton, RaiseClickEventInfo info)
        {
            dropdownButton.RaiseClickEvent(info);
        }

        /// <summary>
        /// Opens the submenu unless it is already open, the button is disabled outside
        /// customization mode, or it has no logical parent. It closes sibling submenus through the
        /// parent, runs the opening command, fills the submenu from Items, positions it by parent
        /// kind, shows it and focuses it.
        /// </summary>
        internal virtual void ShowSubMenu()
        {
            // Cancels any pending hover open, so the timer cannot call this again after the menu
            // is open.
            DestroyShowDelayTimer();

            // A submenu with a non-null Parent counts as already open.
            if (SubMenu != null && SubMenu.Parent != null)
            {
                // if the submenu is displaying.
                return;
            }
            
            if (IsEnabled == false && TorsaVoToolItemManager.CustomizationMode == false)
            {
                return;
            }

            if (this.Parent == null)
            {
                return;
            }

            // Each parent kind is asked to close any other open submenu except this button's; a
            // drop-down parent also becomes the manager's ActiveDropDownMenu.
            if (this.Parent is FlexDropDownMenu)
            {
                FlexDropDownMenu pPopMenu = this.Parent as FlexDropDownMenu;
                pPopMenu.CloseSubMenu(this);

                TallaTorDockingManager.ActiveDropDownMenu = pPopMenu;
            }
            else
            if (this.Parent is FlexMenu)
            {
                FlexMenu menu = this.Parent as FlexMenu;
                menu.CloseSubMenu(this);
            }
            else
            if (this.Parent is FlexToolBar)
            {
                FlexToolBar toolbar = this.Parent as FlexToolBar;
                toolbar.CloseSubMenu(this);
            }
            else
            if (this.Parent is FlexRibbonStrip)
            {
                FlexRibbonStrip ribbonstrip = this.Parent as FlexRibbonStrip;
                ribbonstrip.RibbonPanel.CloseSubMenu(this);
            }
            
            // The opening command runs before Items is handed to the submenu.
            TallaTorUtil.ExecuteCommand(this, this.CommandID, COMMAND_EVENT.DROPDOWN_OPENING, new EventArgs());

            if (SubMenu == null)
            {
                // Created on first use and assigned through the setter, which attaches the
                // handlers or forwards to the original button.
                SubMenu = new FlexSubMenu();
            }

            SubMenu.AssociatedElement = this;

            // DuringReloadItems brackets the Items assignment.
            SubMenu.DuringReloadItems = true;

            SubMenu.Items = Items;

            SubMenu.DuringReloadItems = false;

            if (this.Parent is FlexDropDownMenu)
            {
                // Inside a drop-down menu the submenu opens to the right, overlapping the button
                // by 3 units: for a button 120 wide the anchor is x = 117 in button coordinates,
                // converted to screen and then to MDIFrame coordinates.
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(this.Width - 3.0d, 0));
                Point ptScreenCoordAtRootControl = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                SubMenu.Location = ptScreenCoordAtRootControl;
                SubMenu.Show();
            }
            else
            if (this.Parent is FlexToolBar)
            {
                // On a toolbar the side depends on the dock. Example: on a bottom-docked toolbar
                // with the button's top at y = 500 and a measured menu height of 200, the menu is
                // placed at y = 300 and opens upward.
                Rect rcBounds = BoundsAtMDIFrame;

                if (this.DesignMode == true)
                {
                    SubMenu.Location = rcBounds.BottomLeft;
                }

                else
                {
                    FlexToolBar parent = this.Parent as FlexToolBar;

                    Point ptDisplay = rcBounds.BottomLeft;
                    Size subMenuSize = SubMenu.MeasureSize();

                    // Left and right docks open beside the button; any other dock falls to the
                    // default and opens below.
                    switch (parent.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            ptDisplay = rcBounds.TopLeft;
                            ptDisplay.Y -= subMenuSize.Height;
                            SubMenu.PosToOwner = Position.TOP;
                            break;

                        case FLEX_DOCKING_ALIGN.LEFT:
                            ptDisplay = rcBounds.TopRight;
                            SubMenu.PosToOwner = Position.RIGHT;
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            ptDisplay = rcBounds.TopLeft;
                            ptDisplay.X -= subMenuSize.Width;
                            SubMenu.PosToOwner = Position.LEFT;
                            break;
                        default:
                            SubMenu.PosToOwner = Position.BOTTOM;
                            break;
                    }

                    // The decorator is shown only at run time, never in design mode.
                    m_Decorator.AssociatedElement = this;
                    m_Decorator.Show();

                    SubMenu.Location = ptDisplay;
                }

				SubMenu.Show();
            }
            else
            {
                // Any other parent, such as a menu bar or ribbon strip, opens the submenu below
                // the button's bounds.
                Rect rcBounds = BoundsAtMDIFrame;
                if (this.DesignMode == true)
                {
                    SubMenu.Location = rcBounds.BottomLeft;
                }
                else
                {
                    m_Decorator.AssociatedElement = this;
                    m_Decorator.Show();

                    SubMenu.Location = rcBounds.BottomLeft;
                }
                SubMenu.Show();
            }

            // Focus moves into the submenu so keyboard input goes to it.
            TallaTorUtil.SetFocus(this.SubMenu);
        }

        /// <summary>
        /// Raised when something inside the submenu is clicked: runs the DESCENDANT_CLICK command
        /// for this button, then calls the ItemClicked handlers of the original button for a clone,
        /// or this button's own handlers otherwise.
        /// </summary>
        protected virtual void SubMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, this.CommandID, COMMAND_EVENT.DESCENDANT_CLICK, e);

            // for custom defined item
            if (this.OriginalButton != null && this.OriginalButton is BaseDropDownButton)
            {
                BaseDropDownButton originalButton = this.OriginalButton as BaseDropDownButton;
                if (originalButton.m_ItemClickEventhandler != null)
                {
                    originalButton.m_ItemClickEventhandler(originalButton, e);
                }
            }
            else
            {
                if (this.m_ItemClickEventhandler != null)
                {
                    this.m_ItemClickEventhandler(this, e);
                }
            }
        }

        /// <summary>
        /// After the submenu closes, redraws the border and runs the DROPDOWN_CLOSED command; it
        /// does nothing if there is no submenu.
        /// </summary>
        protected void SubMenu_Closed(object sender, EventArgs e)
        {
            if (this.SubMenu == null)
            {
                return;
            }

            // update border
            this.UpdateBorder();

            TallaTorUtil.ExecuteCommand(this, this.CommandID, COMMAND_EVENT.DROPDOWN_CLOSED, new EventArgs());
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the open is posted to the
        /// UI dispatcher; the null check drops ticks that arrive after DestroyShowDelayTimer.
        /// </summary>
        protected void ShowDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_ShowDelayTimer == null)
            {
                return;
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                                                    new Action(() =>
                                                                {
                                                                    ShowSubMenu(this);
                                                                }));
        }

        /// <summary>
        /// Hover timer; non-null only between CreateShowDelayTimer and DestroyShowDelayTimer.
        /// </summary>
        System.Timers.Timer m_ShowDelayTimer;

        internal static void ShowSubMenu(BaseDropDownButton button)
        {
            button.ShowSubMenu();
        }

        /// <summary>
        /// Starts the one-second hover timer only if the button is enabled, hover opening is on,
        /// and no timer is already running. The timer keeps repeating, but ShowSubMenu destroys it
        /// as its first step.
        /// </summary>
        void CreateShowDelayTimer()
        {
            if (IsEnabled == false)
            {
                return;
            }

            if (MouseHoverShowDropDownMenu == false)
            {
                return;
            }

            if (m_ShowDelayTimer != null)
            {
                return;
            }

            m_ShowDelayTimer = new System.Timers.Timer();
            m_ShowDelayTimer.Elapsed += new ElapsedEventHandler(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer.Interval = 1000;
            m_ShowDelayTimer.Start();
        }

        /// <summary>
        /// Safe to call repeatedly: it unhooks, stops and disposes the timer, then nulls the field
        /// so the other checks see no timer.
        /// </summary>
        protected void DestroyShowDelayTimer()
        {
            if (m_ShowDelayTimer == null)
            {
                return;
            }

            m_ShowDelayTimer.Elapsed -= new ElapsedEventHandler(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer.Stop();
            m_ShowDelayTimer.Dispose();

            m_ShowDelayTimer = null;
        }

        /// <summary>
        /// Starts the hover timer once the pointer has moved more than 1 unit on both axes from the
        /// entry point while no submenu is visible. Example: entering at (10,10), a move to
        /// (12,10.5) does nothing, but (12,12) starts the timer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point ptCurrent = e.GetPosition(this);

            if (Math.Abs(ptCurrent.X - m_ptEnterPoint.X) > 1.0d && Math.Abs(ptCurrent.Y - m_ptEnterPoint.Y) > 1.0d)
            {
                if (this.VisibleSubMenu == null)
                {
                    CreateShowDelayTimer();
                }
            }
        }

		/// <summary>
		/// Marks the button as hit. It ignores entries while the left button is held or outside a
		/// non-empty VisibleArea, then records the entry point. If another submenu under the same
		/// parent is open, this button's submenu replaces it, so the user can slide across a menu
		/// bar; otherwise a FlexMenu parent closes its open submenus.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
            base.OnMouseEnter(e);

            this.Hit = true;

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            Rect rcVisible = this.VisibleArea;

            if (rcVisible.IsEmpty == false)
            {
                if (this.VisibleArea.Contains(e.GetPosition(this)) == false)
                {
                    return;
                }
            }

            m_ptEnterPoint = e.GetPosition(this);

            if (RootMenuHasVisibleSubMenu == true)
            {
                this.ShowSubMenu();
            }
            else
            if (this.Parent is FlexMenu)
            {
                FlexMenu menu = this.Parent as FlexMenu;
                menu.CloseSubMenu(this);
            }
		}

		/// <summary>
		/// Leaving only clears the hit state and cancels a pending hover open; an open submenu
		/// stays open.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
            base.OnMouseLeave(e);

			Hit = false;

            DestroyShowDelayTimer();
		}

        /// <summary>
        /// Whether the submenu was visible at the moment of the last left press; read by
        /// ClickAtItem to decide between closing and opening.
        /// </summary>
        bool m_bLeftMouseDownDropDownMenuAlreadyVisible = false;

        /// <summary>
        /// The visibility is recorded before ProcessLeftButtonDown can open the menu, so a press on
        /// an already open menu can later be turned into a close.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            m_bLeftMouseDownDropDownMenuAlreadyVisible = (this.VisibleSubMenu != null);

            Refresh();

            ProcessLeftButtonDown();

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Opens the submenu on press unless it is already attached; virtual so subclasses can
        /// change what a press does.
        /// </summary>
        internal virtual void ProcessLeftButtonDown()
        {
            if (this.SubMenu == null || this.SubMenu.Parent == null)
            {
                this.ShowSubMenu();
            }
        }

        /// <summary>
        /// A click is processed on release only if the press also landed on the button.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            Refresh();

            base.OnMouseLeftButtonUp(e);

            if (HitWhenLeftButtonDown)
            {
                this.ClickAtItem();
            }
        }

        bool m_bIsSubMenu = false;

        /// <summary>
        /// Resolved in order: the original button's value for a clone, then HasSubMenu from a
        /// MenuItemInfo Tag, then the local flag. The setter writes only the local flag, so it has
        /// no visible effect in the first two cases.
        /// </summary>
        public override bool IsSubMenu
        {
            get
            {
                if (OriginalButton != null && OriginalButton is BaseDropDownButton)
                {
                    BaseDropDownButton dropBtn = OriginalButton as BaseDropDownButton;

                    return dropBtn.IsSubMenu;
                }

                if (Tag is MenuItemInfo)
                {
                    MenuItemInfo info = this.Tag as MenuItemInfo;

                    return info.HasSubMenu;
                }

                return m_bIsSubMenu;
            }

            internal set
            {
                m_bIsSubMenu = value;
            }
        }

        /// <summary>
        /// Closes the submenu and decorator. While the submenu is animating, an unforced close
        /// returns without closing anything, the decorator included; a forced close sets
        /// AnimationStep to -1 before closing.
        /// </summary>
        internal void CloseSubMenu(bool bForced)
        {
            if (SubMenu != null && SubMenu.Parent != null)
            {
                if (SubMenu.DuringAnimation == true)
                {
                    if (bForced == false)
                    {
                        return;
                    }
                    else
                    {
                        SubMenu.AnimationStep = -1;
                    }
                }

                this.SubMenu.Close(bForced);
            }

            if (m_Decorator != null)
            {
                if (m_Decorator.Parent != null)
                {
                    m_Decorator.Close();
                }
            }
        }

        /// <summary>
        /// Outside a drop-down menu it returns this button's own SubMenu, which may be null; inside
        /// one it delegates to the containing menu through VisualParent.
        /// </summary>
        internal FlexDropDownMenu RootDropDownMenu()
        {
            if (this.Parent == null || (!(this.Parent is FlexDropDownMenu)))
            {
                return this.SubMenu;
            }

            FlexDropDownMenu parent = this.VisualParent as FlexDropDownMenu;
            return parent.RootDropDownMenu();
        }

        /// <summary>
        /// The submenu only while it is attached and Visible; otherwise null, including when none
        /// was ever created.
        /// </summary>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                if (SubMenu == null)
                {
                    return null;
                }

                if (SubMenu.Parent != null && SubMenu.Visibility == Visibility.Visible)
                {
                    return SubMenu;
                }

                return null;

            }
        }


        /// <summary>
        /// Clones read and write the original button's submenu. For a non-clone, the setter moves
        /// the MouseLeave, DescendantItemClicked and Closed handlers from the old submenu to the
        /// new one.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual FlexSubMenu SubMenu
        {
            get
            {
                if (OriginalButton != null && OriginalButton is BaseDropDownButton)
                {
                    BaseDropDownButton originalButton = OriginalButton as BaseDropDownButton;
                    
                    return originalButton.SubMenu;
                }

                return m_SubMenu;
            }

            set
            {
                if (OriginalButton != null && OriginalButton is BaseDropDownButton)
                {
                    BaseDropDownButton originalButton = OriginalButton as BaseDropDownButton;

                    originalButton.SubMenu = value;

                    return;
                }

                // Re-assigning the same submenu returns early, so its handlers are not attached
                // twice.
                if (m_SubMenu == value)
                {
                    return;
                }

                if (m_SubMenu != null)
                {
                    m_SubMenu.MouseLeave -= new MouseEventHandler(SubMenu_MouseLeave);

                    m_SubMenu.DescendantItemClicked -= new FlexDropDownMenu.DescendantItemClickedEventhandler(SubMenu_DescendantItemClicked);
                    m_SubMenu.Closed -= new FlexDropDownMenu.CloseEventhandler(SubMenu_Closed);
                }

                m_SubMenu = value;
                if (m_SubMenu != null)
                {
                    m_SubMenu.MouseLeave += new MouseEventHandler(SubMenu_MouseLeave);

                    m_SubMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(SubMenu_DescendantItemClicked);
                    m_SubMenu.Closed += new FlexDropDownMenu.CloseEventhandler(SubMenu_Closed);
                }
            }
        }

        protected void SubMenu_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the UI thread. A clone forwards to its original button with the same info;
        /// otherwise it runs the EXECUTE command, then the current ClickEvent handlers. The
        /// snapshot in info is used only when no handler is subscribed now, for example one removed
        /// between the click and the dispatch.
        /// </summary>
        internal void RaiseClickEvent(RaiseClickEventInfo info)
        {
            // for custom defined item
            if (this.OriginalButton != null && this.OriginalButton is BaseDropDownButton)
            {
                BaseDropDownButton originalButton = this.OriginalButton as BaseDropDownButton;

                originalButton.RaiseClickEvent(info);

                return;
            }

            TallaTorUtil.ExecuteCommand(this, this.CommandID, COMMAND_EVENT.EXECUTE, new EventArgs());

            if (this.m_ClickEventhandler != null)
            {
                EventArgs arg = new EventArgs();
                this.m_ClickEventhandler(this, arg);
            }
            else
            {
                if (info != null)
                {
                    if (info.m_nHandler != null)
                    {
                        EventArgs arg = new EventArgs();
                        info.m_nHandler(this, arg);
                    }
                }
            }
        }

        // reload the items if it needs to, e.g. for sub menu item of fwd button of Tool bar
        protected void ReloadItems()
        {
            // Syncs Children with the visible entries of Items. At run time, hidden buttons are
            // detached; every other button is moved into Children at its position among the kept
            // items. Example: for Items [A hidden, B already a child, C elsewhere], A is detached,
            // B keeps index 0 and C is inserted at index 1.
            bool bItemChanged = false;

            int nCount = 0;
            foreach (UIElement uiElement in Items)
            {
                if (uiElement is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton flexItem = uiElement as FlexToolBarBaseButton;
                    if (DesignMode == false && flexItem.Visibility != Visibility.Visible)
                    {
                        if (flexItem.Parent != null)
                        {
                            TallaTorUtil.DisConnectFromParent(flexItem);
                            bItemChanged = true;
                        }
                    }
                    else
                    {
                        if (flexItem.Parent != this)
                        {
                            TallaTorUtil.DisConnectFromParent(flexItem);
                            this.Children.Insert(nCount, flexItem);
                            bItemChanged = true;

                        }

                        ++nCount;
                    }
                }
            }

            if (bItemChanged)
            {
                // measure our size
                bool bIsSubMenu = (this.Parent is FlexDropDownMenu);
                // The size is measured as a submenu entry when the parent is a drop-down menu;
                // Width and Height change only if something moved and the measurement is not
                // Size.Empty.
                Size size = MeasureSize(bIsSubMenu, ParentDockStyle);

                if (!size.IsEmpty)
                {
                    Width = size.Width;
                    Height = size.Height;
                }
            }
        }

        /// <summary>
        /// An open submenu is closed, without forcing, before the selection moves away.
        /// </summary>
        internal override void MoveSelectedLeft()
        {
            // if it is not in tool bar, return
            if (this.Parent == null)
            {
                return;
            }

            if (this.VisibleSubMenu != null)
            {
                this.CloseSubMenu(false);
            }

            base.MoveSelectedLeft();
        }

        
        /// <summary>
        /// Same as MoveSelectedLeft, for the other direction.
        /// </summary>
        internal override void MoveSelectedRight()
        {
            // if it is not in tool bar, return
            if (this.Parent == null)
            {
                return;
            }

            if (this.VisibleSubMenu != null)
            {
                this.CloseSubMenu(false);
            }

            base.MoveSelectedRight();
        }

        /// <summary>
        /// Searches children first, prefixing each child result with this button's text, then tests
        /// this button's text, tooltip and help context and adds one entry for the first that
        /// matches. The return value reflects only this button's own match, while child results are
        /// appended either way. This button's text is upper-cased before matching, and
        /// csSearchContent is used as given.
        /// </summary>
        internal override bool Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            List<SearchItemInfo> lsFoundResultInChildren = new List<SearchItemInfo>();

            foreach (UIElement uiElement in Items)
            {
                if (uiElement is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton flexChild = uiElement as FlexToolBarBaseButton;
                    flexChild.Search(csSearchContent, ref lsFoundResultInChildren);
                }
            }

            if (lsFoundResultInChildren.Count > 0)
            {
                string csText = this.Text;
                if (csText != null)
                {
                    TallaTorUtil.RemoveAmpersand(ref csText);
                    TallaTorUtil.RemoveNewLine(ref csText);

                    foreach (SearchItemInfo info in lsFoundResultInChildren)
                    {
                        // Builds the path: a child result ["Save"] under a button with text
                        // "&File" becomes ["File", "Save"]. Child results are added only when this
                        // button's Text is not null.
                        info.Insert(0, csText);
                    }

                    lsFoundResults.AddRange(lsFoundResultInChildren);
                }
            }
	
            {
                SearchItemInfo itemInfo = new SearchItemInfo();
                

                string csButtonText = this.Text;
                int nIndex = -1;
                if (csButtonText != null)
                {
                    csButtonText = csButtonText.ToUpper();
                    TallaTorUtil.RemoveAmpersand(ref csButtonText);
                    TallaTorUtil.RemoveNewLine(ref csButtonText);
                    nIndex = csButtonText.IndexOf(csSearchContent);
                    if (nIndex != -1)
                    {
                        itemInfo.Add(this.Text);
                        itemInfo.Button = this;
                        itemInfo.ToolTip = this.ToolTipText;
                        itemInfo.HelpContext = this.HelpContext;

                        lsFoundResults.Add(itemInfo);
                        return true;
                    }
                }

                // The tooltip and help context are only upper-cased; ampersands and newlines are
                // not removed from them.
                string csTooltipText = this.ToolTipText;
                if (csTooltipText != null)
                {
                    csTooltipText = csTooltipText.ToUpper();
                    nIndex = csTooltipText.IndexOf(csSearchContent);
                    if (nIndex != -1)
                    {
                        itemInfo.Add(this.Text);
                        itemInfo.Button = this;
                        itemInfo.ToolTip = this.ToolTipText;
                        itemInfo.HelpContext = this.HelpContext;

                        lsFoundResults.Add(itemInfo);
                        return true;
                    }
                }

                string csHelpContext = this.HelpContext;
                if (csHelpContext != null)
                {
                    csHelpContext = csHelpContext.ToUpper();
                    nIndex = csHelpContext.IndexOf(csSearchContent);
                    if (nIndex != -1)
                    {
                        itemInfo.Add(this.Text);
                        itemInfo.Button = this;
                        itemInfo.ToolTip = this.ToolTipText;
                        itemInfo.HelpContext = this.HelpContext;

                        lsFoundResults.Add(itemInfo);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True only when a visible submenu reports a hit on one of its children.
        /// </summary>
        internal bool HitTestDescendants()
        {
            if (this.VisibleSubMenu != null && this.VisibleSubMenu.HitTestChildren() == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Swaps a replaced child in place: the new button goes in at the old one's index. Example:
        /// an old button at index 2 is removed and the new one inserted at 2. If the old button was
        /// not found, or OldItem is not a button, the new one is not added.
        /// </summary>
        protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            int nIndex = -1;

            if (e.OldItem != null && e.OldItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton oldButton = e.OldItem as FlexToolBarBaseButton;
                nIndex = Items.IndexOf(oldButton);
                Items.Remove(oldButton);
            }

            if (e.NewItem != null && e.NewItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton newButton = e.NewItem as FlexToolBarBaseButton;
                if (nIndex != -1)
                {
                    Items.Insert(nIndex, newButton);
                }
            }
        }

        /// <summary>
        /// Drops a deleted child button from Items.
        /// </summary>
        protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            if (e.ItemDeleted != null && e.ItemDeleted is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton deletedButton = e.ItemDeleted as FlexToolBarBaseButton;
                Items.Remove(deletedButton);
            }
        }
  
        #region for flex designer

        /// <summary>
        /// Custom accessors over m_ClickEventhandler, so handlers are stored in a field that
        /// ClickAtItem can snapshot.
        /// </summary>
        public event ClickEventhandler ClickEvent
        {
            add
            {
                m_ClickEventhandler += value;
            }

            remove
            {
                m_ClickEventhandler -= value;
            }
        }

		/// <summary>
		/// Custom accessors over m_ItemClickEventhandler, fired by SubMenu_DescendantItemClicked.
		/// </summary>
		public event DescendantItemClickedEventhandler ItemClicked
		{
			add
			{
				m_ItemClickEventhandler += value;
			}

			remove
			{
				m_ItemClickEventhandler -= value;
			}
		}

        /// <summary>
        /// For a clone, both getter and setter use the original button's Items; otherwise the
        /// dependency property value is used.
        /// </summary>
        [Bindable(true)]
        public FlexCollection<UIElement> Items
        {
            get
            {
                if (OriginalButton != null && OriginalButton is BaseDropDownButton)
                {
                    BaseDropDownButton originalButton = OriginalButton as BaseDropDownButton;
                    
                    return originalButton.Items;
                }

                return (FlexCollection<UIElement>)GetValue(ItemsProperty);
            }

            set
            {
                if (OriginalButton != null && OriginalButton is BaseDropDownButton)
                {
                    BaseDropDownButton originalButton = OriginalButton as BaseDropDownButton;

                    originalButton.Items = value;

                    return;
                }

                SetValue(ItemsProperty, value);
            }
        }

        public delegate void DescendantItemClickedEventhandler(object sender, DescendantItemClickedEventArgs e);

        #endregion

        /// <summary>
        /// Returns the border rectangle for the button's state. A checked button that is not hit is
        /// inset by 3 across the toolbar, horizontally on a left or right docked toolbar at run
        /// time and vertically otherwise; a pressed button is inset 5 more on every side. Example:
        /// an 80 by 24 checked, unpressed button on a horizontal toolbar gives Inflate(0, -3),
        /// which is (0, 3, 80, 18).
        /// </summary>
        protected Rect GetBorder()
        {
            bool bVertical = false;
            if (Parent is FlexToolBar)
            {
                FlexToolBar toolbar = Parent as FlexToolBar;
                bVertical = (!DesignMode && (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT || toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT));
            }

            double cx = bVertical ? 3 : 0;
            double cy = bVertical ? 0 : 3;

            Rect rect = new Rect(0,0, Width, Height);

            if (Hit )
            {
                if (LeftDown)
                {
                    rect.Inflate(-5.0d, -5.0d);
                }
            }
            else
            {
                if (Checked)
                {
                    rect.Inflate(-1 * cx, -1 * cy);

                    if (LeftDown)
                    {
                        rect.Inflate(-5.0d, -5.0d);
                    }
                }
            }

            return rect;
        }

        /// <summary>
        /// Recursive membership test: true if obj is in Items, is inside any child button's own
        /// items, or the base check accepts it; false for null.
        /// </summary>
        internal override bool IsChild(DependencyObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            foreach (UIElement ui in Items)
            {
                if (ui == obj)
                {
                    return true;
                }

                if (ui is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = ui as FlexToolBarBaseButton;
                    if (button.IsChild(obj) == true)
                    {
                        return true;
                    }
                }
            }

            return base.IsChild(obj);
        }

        /// <summary>
        /// Asks the parent container whether any of its submenus is open; used by OnMouseEnter to
        /// switch the open menu on hover. False for a missing or unknown parent.
        /// </summary>
        protected bool RootMenuHasVisibleSubMenu
        {
            get
            {
                object objRoot = this.Parent;

                if (objRoot == null)
                {
                    return false;
                }

                if (objRoot is FlexToolBar)
                {
                    FlexToolBar toolBar = objRoot as FlexToolBar;
                    return (toolBar.VisibleSubMenu != null);
                }

                if (objRoot is FlexMenu)
                {
                    FlexMenu menu = objRoot as FlexMenu;
                    return (menu.VisibleSubMenu != null);
                }

                if (objRoot is FlexDropDownMenu)
                {
                    FlexDropDownMenu dropMenu = objRoot as FlexDropDownMenu;
                    return (dropMenu.VisibleSubMenu != null);
                }

                return false;
            }
        }

        internal BaseButtonDecorator Decorator
        {
            get
            {
                return this.m_Decorator;
            }
        }

        /// <summary>
        /// Plain flag; it is not read anywhere in this class.
        /// </summary>
        [Browsable(false)]
        internal bool DoneFlexInitialization
        {
            get
            {
                return m_bDoneFlexInitialization;
            }

            set
            {
                m_bDoneFlexInitialization = value;
            }
        }

        /// <summary>
        /// Gates CreateShowDelayTimer; a value set here has no effect while the parent is a
        /// FlexDropDownMenu.
        /// </summary>
        [Browsable(true)]
        public virtual bool MouseHoverShowDropDownMenu
        {
            get
            {
                // always true if this drop down button is child of submenu
                if (this.Parent != null && this.Parent is FlexDropDownMenu)
                {
                    return true;
                }

                return this.m_bMouseHoverShowDropDownMenu;
            }

            set
            {
                this.m_bMouseHoverShowDropDownMenu = value;
            }
        }
    }
}
