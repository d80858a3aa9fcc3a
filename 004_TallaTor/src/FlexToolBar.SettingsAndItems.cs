/*
 * Persists and restores a toolbar's layout and item lists through the MDI parent's settings store,
 * and rebuilds its children from them. SaveSettings writes item IDs, visible item IDs, dock side,
 * undocked location, title and visibility into ToolBarSettings and recurses into drop-down
 * submenus; LoadSettings reads them back, rebuilds Items from the stored IDs, then hands off to
 * UpdateFromSettings. The LoadSettingsAs methods re-attach the toolbar to a virtual tool strip
 * hosted by a panel, a document or the MDI parent, falling back to the MDI parent when the host is
 * gone. ReloadItems, LoadItems, LoadVisibleItems and RestoreDefaultSettings keep Children in step
 * with Items, and FinishMovingThreadProc waits on a background animation before posting
 * FinishMoving to the UI dispatcher to dock the toolbar at the drop target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Windows.Design.Interaction;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TallaTor
{
    public partial class FlexToolBar : Panel
    {
        #region virtual attribute
        /// <summary>
        /// Writes the current layout into ToolBarSettings. It does nothing at design time, before
        /// the first layout pass, inside a container previewer, when the layout for this ID is not
        /// marked persistent, or when there is no settings object.
        /// </summary>
        internal virtual void SaveSettings()
        {
            if (DesignMode || !FirstLayoutDone || InsideContainerPreviewer)
                return;

            if (!ResourcesManager.IsObjectLayoutPersistent(ID) || ToolBarSettings == null)
            {
                return;
            }

            // The backing field is passed by ref so a helper could replace the object; the IDs of
            // all items are written first, then the visible subset into VIDs.
            UpdateItemsInfoForSettings(ref m_ToolBarSettings);
            UpdateVisibleItemsIndexForSettings(ref m_ToolBarSettings);

            ToolBarSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
            ToolBarSettings.ID = ID;
            ToolBarSettings.VID = VirtualID;
            ToolBarSettings.Dock = this.FlexDock;
            ToolBarSettings.UDLoc = ToolBarLocation_UnDocked;
            ToolBarSettings.Title = Text;
            ToolBarSettings.Hidden = Hidden;
            // Loaded is set to true only when the toolbar is not hibernant; otherwise the stored
            // flag is left unchanged.
            if (!Hibernant)
                ToolBarSettings.Loaded = true;

            // Each drop-down button with a submenu saves that submenu too, so nested menus persist
            // in the same pass.
            foreach (UIElement e in Items)
            {
                if (e is BaseDropDownButton)
                {
                    BaseDropDownButton button = e as BaseDropDownButton;
                    if (button.SubMenu != null)
                        button.SubMenu.SaveSettings();
                }
            }
        }
        #endregion virtual attribute

		/// <summary>
		/// Restores this toolbar from the MDI parent's settings and returns the result of
		/// UpdateFromSettings, or true when nothing needs restoring. It registers the toolbar with
		/// the docking manager if it is not yet listed, so later index lookups can find it.
		/// </summary>
		internal virtual bool LoadSettings(bool bShowImmediately)
        {
            if (DesignMode || TallaTorDockingManager.MDIParent.Settings == null)
                return true;

            if (TallaTorDockingManager.GetToolBarIndex(this) == -1)
            {
                TallaTorDockingManager.AddToolBar(this);
            }

            // Save the initial settings.
            SaveDefaultSettings();

            // When no stored entry exists for this ID, a fresh settings entry is created and
            // loading stops with the defaults captured above; otherwise m_ToolBarSettings is
            // filled in by reference.
            if (!TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(ID, ref m_ToolBarSettings))
            {
                CreateSettings();
                return true;
            }

            // Items are rebuilt from the stored item IDs before the title and placement are
            // applied.
            LoadItems();

            Text = this.ToolBarSettings.Title;

            // Placement from settings is applied only for an entry marked Loaded.
            if (!ToolBarSettings.Loaded || ToolBarSettings == null)
                return true;

            return UpdateFromSettings(bShowImmediately);
        }

        /// <summary>
        /// Re-attaches this toolbar to the virtual tool strip of a FlexPanel recorded under
        /// VirtualID. Returns true when there is nothing to attach or the attach went through, and
        /// false only when neither a live tool strip nor a host panel can be found.
        /// </summary>
        protected bool LoadSettingsAsPanelToolBar(bool bShowImmediately)
        {
            if (VirtualID == -1)
                return true;

            VTSSettings settings = null;
            if (!TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref settings))
                return true;

            FlexPanel panel = TallaTorDockingManager.GetPanelByID(settings.PID);

            // An invisible panel with the stored ID still serves as a host, so it is tried before
            // giving up on the panel.
            if (panel == null)
            {
                panel = TallaTorDockingManager.GetInvisiblePanelByID(settings.PID);
                if (panel == null)
                {
                    // With bShowImmediately the toolbar leaves the missing panel's strip: its ID
                    // is dropped from the strip's history, the strip's settings are removed once
                    // no toolbar remains in it, and the toolbar moves to the MDI window with
                    // VirtualID and the stored VID reset to -1. Without it, the method goes on
                    // with a null panel.
                    if (bShowImmediately)
                    {
                        settings.RemoveHistoricalToolBarID(ID);
                        if (settings.HistoricalToolBarsID.Count<long>() == 0)
                        {
                            TallaTorDockingManager.MDIParent.Settings.RemoveVirtualToolStripSettingByID(VirtualID);
                        }
                        VirtualID = -1;
                        ToolBarSettings.VID = -1;
                        LoadSettingsAsMDIWindowToolStrip(true);
                        return true;
                    }
                }
            }

            var viewLocs = settings.HistoricalToolBarsID;

            if (viewLocs != null)
            {
                // An existing strip is reused; otherwise one is built on the panel side matching
                // FlexDock, with TOP for any other value, and given VirtualID so later lookups
                // find it.
                VirtualToolStrip toolstrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (toolstrip == null)
                {
                    if (panel == null)
                    {
                        return false;
                    }

                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            toolstrip = new VirtualToolStrip(panel.BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM);
                            break;
                        case FLEX_DOCKING_ALIGN.LEFT:
                            toolstrip = new VirtualToolStrip(panel.LeftPanel, FLEX_DOCKING_ALIGN.LEFT);
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            toolstrip = new VirtualToolStrip( panel.RightPanel, FLEX_DOCKING_ALIGN.RIGHT);
                            break;
                        default:
                            toolstrip = new VirtualToolStrip(panel.CaptionPanel, FLEX_DOCKING_ALIGN.TOP);
                            break;
                    }
                    toolstrip.ID = VirtualID;
                }

                // The toolbar and then the strip are inserted at the positions they held before,
                // as reported by the docking manager.
                int nToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
                toolstrip.Insert(nToolBarIndex, this);

                // A strip found while its panel is missing still receives the toolbar but is not
                // inserted into any panel.
                if (panel != null)
                {
                    int tsp = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(VirtualID);
                    panel.InsertVirtualToolStrip(tsp, toolstrip);
                }
            }
            return true;
        }

        /// <summary>
        /// Same flow as for a panel, but the host is a FlexDocument looked up by the stored PID;
        /// there is no invisible-document fallback, so a missing document with bShowImmediately
        /// moves the toolbar to the MDI window.
        /// </summary>
        protected bool LoadSettingsAsDocumentToolBar(bool bShowImmediately)
        {
            if (VirtualID == -1)
                return true;

            VTSSettings settings = null;
            if (!TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref settings))
                return true;

            FlexDocument document = TallaTorDockingManager.GetDocumentByID(settings.PID);

            if (document == null)
            {
                if (bShowImmediately)
                {
                    settings.RemoveHistoricalToolBarID(ID);
                    if (settings.HistoricalToolBarsID.Count<long>() == 0)
                    {
                        TallaTorDockingManager.MDIParent.Settings.RemoveVirtualToolStripSettingByID(VirtualID);
                    }
                    VirtualID = -1;
                    ToolBarSettings.VID = -1;
                    LoadSettingsAsMDIWindowToolStrip(true);
                    return true;
                }
            }

            var viewLocs = settings.HistoricalToolBarsID;

            if (viewLocs != null)
            {
                VirtualToolStrip toolstrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (toolstrip == null)
                {
                    if (document == null)
                    {
                        return false;
                    }

                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            toolstrip = new VirtualToolStrip(document.BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM);
                            break;
                        case FLEX_DOCKING_ALIGN.LEFT:
                            toolstrip = new VirtualToolStrip(document.LeftPanel, FLEX_DOCKING_ALIGN.LEFT);
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            toolstrip = new VirtualToolStrip(document.RightPanel, FLEX_DOCKING_ALIGN.RIGHT);
                            break;
                        default:
                            toolstrip = new VirtualToolStrip(document.CaptionPanel, FLEX_DOCKING_ALIGN.TOP);
                            break;
                    }
                    toolstrip.ID = VirtualID;
                }

                int nToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
                toolstrip.Insert(nToolBarIndex, this);

                if (document != null)
                {
                    int tsp = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(VirtualID);
                    document.InsertVirtualToolStrip(tsp, toolstrip);
                }
            }
            return true;
        }

        /// <summary>
        /// Places the toolbar directly on the MDI parent. With no VirtualID it is added as a
        /// standalone toolbar; otherwise it rejoins its recorded virtual strip on the MDI parent's
        /// side matching FlexDock, building the strip if needed.
        /// </summary>
        protected void LoadSettingsAsMDIWindowToolStrip(bool bShowImmediately)
        {
            if (VirtualID == -1)
            {
                TallaTorDockingManager.MDIParent.AddToolBar(this, bShowImmediately);
                return;
            }

            VTSSettings settings = null;
            // Without stored strip settings the toolbar is left unplaced.
            if (!TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref settings))
                return;
            
            var viewLocs = settings.HistoricalToolBarsID;

            if (viewLocs != null)
            {
                VirtualToolStrip toolstrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (toolstrip == null)
                {
                    switch (FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.BOTTOM:
                            toolstrip = new VirtualToolStrip(TallaTorDockingManager.MDIParent.BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM);
                            break;
                        case FLEX_DOCKING_ALIGN.LEFT:
                            toolstrip = new VirtualToolStrip(TallaTorDockingManager.MDIParent.LeftPanel, FLEX_DOCKING_ALIGN.LEFT);
                            break;
                        case FLEX_DOCKING_ALIGN.RIGHT:
                            toolstrip = new VirtualToolStrip(TallaTorDockingManager.MDIParent.RightPanel, FLEX_DOCKING_ALIGN.RIGHT);
                            break;
                        default:
                            toolstrip = new VirtualToolStrip(TallaTorDockingManager.MDIParent.CaptionPanel, FLEX_DOCKING_ALIGN.TOP);
                            break;
                    }
                    toolstrip.ID = VirtualID;
                }

                int nToolBarIndex = TallaTorDockingManager.GetPreviousToolBarIndex(ID);
                toolstrip.Insert(nToolBarIndex, this);

                {
                    // Unlike the panel and document paths, the strip is inserted into the MDI
                    // parent with no host check.
                    int tsp = TallaTorDockingManager.GetPreviousVirtualToolStripIndex(VirtualID);
                    TallaTorDockingManager.MDIParent.InsertVirtualToolStrip(tsp, toolstrip);
                }
            }
        }

        /// <summary>
        /// Assigns ascending Z indices so later elements draw on top: shader panel (not at design
        /// time), border, then the add/remove and close buttons, then every other child in Children
        /// order, and last the insertion marker. Example: with shader, border, both buttons and
        /// three items, the items get 4, 5 and 6.
        /// </summary>
        private void ReorderZIndex()
        {
            int i = 0;
            int nZIndex = 0;

            if (!DesignMode)
                Panel.SetZIndex(m_ShaderPanel, nZIndex++);

            Panel.SetZIndex(m_Border, nZIndex++);

            for (i = 0; i < this.Children.Count; i++)
            {
                UIElement e = this.Children[i];
                if (e == null)
                    continue;

                if (e == m_AddRemoveButton
                    || e == m_CloseButton)
                {
                    Panel.SetZIndex(e, nZIndex++);
                }
            }

            for (i = 0; i < this.Children.Count; i++)
            {
                UIElement e = this.Children[i];
                if (
                    e == null
                    || e == m_Border
                    || e == m_ShaderPanel
                    || e == m_AddRemoveButton 
                    || e == m_CloseButton
                    || e == TorsaVoToolItemManager.InsertedItemSymbol )
                {
                    continue;
                }
                Panel.SetZIndex(e, nZIndex++);
            }

            // The insertion marker is shared through the item manager and may sit in another
            // toolbar, so it is raised only when this toolbar is its parent.
            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nZIndex++);
        }

        /// <summary>
        /// Toggles the add/remove drop-down: a menu that already has entries is closed instead of
        /// reopened. Otherwise it lists every button in Items, checked when the button is currently
        /// a child, and places the menu beside the add/remove button on the side away from the dock
        /// edge.
        /// </summary>
        protected virtual void ShowItemsList()
        {
            if (DropDownItemsListMenu.Items.Count() > 0 || m_AddRemoveButton == null)
            {
                DropDownItemsListMenu.Close(true);
                return;
            }

            DropDownItemsListMenu.DuringChildrenChanged = true;
            foreach (UIElement e in Items)
            {
                if (e is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = e as FlexToolBarBaseButton;
                    FlexMenuItem item = new FlexMenuItem();
                    item.Text = button.Text;
                    // Tag carries the button's ID, linking each entry back to its button.
                    item.Tag = button.ID;
                    item.Icon = button.Icon;
                    item.IsCheckable = true;
                    item.Checked = this.Children.Contains(button);

                    DropDownItemsListMenu.Items.Add(item);
                }
            }
            DropDownItemsListMenu.DuringChildrenChanged = false;

            m_AddRemoveButton.Decorator.AssociatedElement = m_AddRemoveButton;

            Rect boundsAtMDIFrame = m_AddRemoveButton.BoundsAtMDIFrame;
            Point ptLocation = boundsAtMDIFrame.BottomLeft;

            // The menu is measured before placement so bottom and right docks can shift it up or
            // left by its own height or width. Example: a bottom-docked button whose top is at
            // Y=500 and a menu 200 high gives a menu at Y=300.
            Size size = DropDownItemsListMenu.MeasureSize();

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    ptLocation = boundsAtMDIFrame.TopLeft;

                    ptLocation.Y -= size.Height;

                    DropDownItemsListMenu.PosToOwner = Position.TOP;
                    break;
                case FLEX_DOCKING_ALIGN.LEFT:
                    ptLocation = boundsAtMDIFrame.TopRight;

                    DropDownItemsListMenu.PosToOwner = Position.RIGHT;
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    ptLocation = boundsAtMDIFrame.TopLeft;

                    ptLocation.X -= size.Width;

                    DropDownItemsListMenu.PosToOwner = Position.LEFT;
                    break;
                // Top docking and any other value keep the button's bottom-left corner, opening
                // the menu below it.
                default:
                    DropDownItemsListMenu.PosToOwner = Position.BOTTOM;
                    break;
            }

            // Button and menu are linked both ways before the menu is shown.
            m_AddRemoveButton.AssociatedElement = DropDownItemsListMenu;
            DropDownItemsListMenu.AssociatedElement = m_AddRemoveButton;
            DropDownItemsListMenu.Location = ptLocation;

            DropDownItemsListMenu.Show();
            m_AddRemoveButton.Decorator.Show();
        }

        /// <summary>
        /// Be called while a context menu is closed. To disassociate the menu and the ToolBar, in order to close the menu.
        /// </summary>
        internal void CloseItemsList()
        {
            // Emptying the entries lets the next ShowItemsList call rebuild the menu instead of
            // treating it as open.
            DropDownItemsListMenu.Items.Clear();
            // The associated element is invalidated so it repaints once the menu is gone.
            if (DropDownItemsListMenu.AssociatedElement != null)
            {
                DropDownItemsListMenu.AssociatedElement.InvalidateVisual();
            }
        }

        /// <summary>
        /// Makes Children match Items: stale children are removed, and visible items not parented
        /// here are inserted at their position among the visible items. DuringReloadItems is true
        /// for the whole pass.
        /// </summary>
        protected void ReloadItems()
        {
            DuringReloadItems = true;

            bool bAnyonedeleted = false;

            int i = 0;

            #region remove items unseen
            // Walks backward so removals do not shift the indices still to be visited; the frame
            // parts and the shared insertion marker are kept.
            for (i = Children.Count - 1; i >= 0; i--)
            {
                UIElement e = Children[i];
                if (e == null)
                    continue;

                if (!Items.Contains(e)
                    && e != m_Border
                    && e != m_ShaderPanel 
                    && e != m_AddRemoveButton 
                    && e != m_CloseButton 
                    && e != TorsaVoToolItemManager.InsertedItemSymbol)
                {
                    Children.Remove(e);

                    bAnyonedeleted = true;
                }
            }
            #endregion

            #region add the items unseen

            // i counts visible items only, so each is inserted at the index matching its order
            // among shown items. Example: Items A, hidden B, C puts A at 0 and C at 1.
            i = 0;
            foreach (UIElement e in Items)
            {
                FrameworkElement subItem = e as FrameworkElement;
                // Hidden items are never added, and are detached if some parent still holds them.
                if (!DesignMode && (subItem.Visibility != Visibility.Visible))//just skip, do not add it whatever.
                {
                    if (subItem.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(subItem);
                        bAnyonedeleted = true;
                    }
                    continue;
                }

                // An item held by another parent is detached first, since a WPF element can have
                // only one parent.
                if (subItem.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(subItem);
                    Children.Insert(i, subItem);
                    bAnyonedeleted = true;
                }
                i++;
            }
            #endregion

            // The flag is set on any removal, detach or insertion; only then is the size
            // recomputed for the current dock side, applied and refreshed.
            if (bAnyonedeleted)
            {
                Size size = MeasureSize(false, FlexDock);
                if (!size.IsEmpty)
                {
                    Width = size.Width;
                    Height = size.Height;
                    Refresh();
                }
            }

            DuringReloadItems = false;
        }

        /// <summary>
        /// Stores the IDs of visible buttons and separators, in Items order, into settings.VIDs; a
        /// first pass counts them to size the array.
        /// </summary>
        protected void UpdateVisibleItemsIndexForSettings(ref TSSettings settings)
        {
            if (settings == null)
                return;

            // VIDs is cleared first, so a toolbar with no visible items stores null rather than
            // stale IDs.
            settings.VIDs = null;

            int nVisiableItemCount = 0;
            foreach (UIElement e in Items)
            {
                if (e is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = e as FlexToolBarBaseButton;

                    if (button.Visibility == Visibility.Visible)
                    {
                        nVisiableItemCount++;
                    }
                }
                else if (e is FlexSeparator && e.Visibility == Visibility.Visible)
                {
                    nVisiableItemCount++;
                }
            }

            if (nVisiableItemCount == 0)
                return;

            int nIndex = 0;
            long[] ItemIDs = new long[nVisiableItemCount];
            foreach (UIElement e in Items)
            {
                if (e is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton button = e as FlexToolBarBaseButton;

                    if (button.Visibility == Visibility.Visible)
                    {
                        long ID = button.ID;
                        // A cloned button stores its original's ID, which FindItem also matches
                        // through OriginalButton when the list is read back.
                        if (button.IsClonedItem) ID = button.OriginalButton.ID;
                        ItemIDs[nIndex] = ID;
                        nIndex++;
                    }
                }
                // A shown separator is stored as -1, as in the item list, so it is shown again.
                else if (e is FlexSeparator && e.Visibility == Visibility.Visible)
                {
                    ItemIDs[nIndex] = -1;
                    nIndex++;
                }
            }
            settings.VIDs = ItemIDs;
        }

        /// <summary>
        /// Rebuilds Items in the order of lsItemIDs. An ID found by FindItemByID is moved over; an
        /// unfound -1 becomes a new separator; any other unfound ID is fetched from the tool item
        /// manager and generated, then cloned if that button is already owned elsewhere. IDs the
        /// manager does not know are dropped. Example: {5, -1, 9} with only 9 found gives [new 5,
        /// new separator, existing 9].
        /// </summary>
        protected void LoadItems(long[] lsItemIDs)
        {
            DuringReloadItems = true;

            FlexCollection<UIElement> lsItems = new FlexCollection<UIElement>();
            if (lsItemIDs != null)
            {
                foreach (long ID in lsItemIDs)
                {
                    int nIndex = FindItemByID(ID);
                    if (nIndex == -1)
                    {
                        if (ID == -1)
                        {
                            lsItems.Add(new FlexSeparator());
                        }
                        else
                        {
                            FlexToolBarBaseButton toolItem = null;
                            if (TorsaVoToolItemManager.GetToolItem(ID, out toolItem))
                            {
                                FlexToolBarBaseButton subItem = GenerateItem(toolItem);
                                if (subItem.Owner != null && subItem.Parent != this)
                                {
                                    subItem = TorsaVoToolItemManager.CloneItem(subItem, true);
                                }
                                subItem.Owner = this.Items;
                                lsItems.Add(subItem);
                            }
                        }
                    }
                    else
                    {
                        lsItems.Add(Items[nIndex]);
                        // Removing the match from Items stops a repeated ID from claiming the same
                        // element twice and keeps it out of the clone cleanup below.
                        Items.RemoveAt(nIndex);
                    }
                }
            }

            //Destory all the cloned items
            for (int nIndex = Items.Count() - 1; nIndex >= 0; nIndex--)
            {
                // Only clones still left in Items, meaning those not reused above, are destroyed
                // before Items is replaced.
                FlexToolBarBaseButton item = Items[nIndex] as FlexToolBarBaseButton;
                if (item != null && item.IsClonedItem)
                {
                    item.Destroy(true);
                    item = null;
                }
            }
            // Items is cleared and refilled, so the same collection instance is kept.
            Items.Clear();
            Items.AddRange(lsItems);
            lsItems.Clear();

            DuringReloadItems = false;
        }

        /// <summary>
        /// Uses the stored item IDs; with no settings, or no IDs on an entry never marked Loaded,
        /// Items is left as it is. A Loaded entry with null IDs passes through and empties Items.
        /// </summary>
        protected virtual void LoadItems()
        {
            if (ToolBarSettings == null || (ToolBarSettings.ItemIDs == null && !ToolBarSettings.Loaded))
                return;

            LoadItems(ToolBarSettings.ItemIDs);
        }
        #region hibernation

        /// <summary>
        /// Returns the toolbar and its drop-down submenus to the item lists captured as defaults;
        /// does nothing until both default lists exist.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs == null || m_lsDefaultItemIDs == null)
                return;

            // Items are rebuilt from all the default IDs, and then only the default visible ones
            // are shown again as children.
            LoadItems(m_lsDefaultItemIDs);

            // Walking backward lets buttons and separators be removed in place while frame parts
            // stay.
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                UIElement e = this.Children[i];
                if (e is FlexToolBarBaseButton || e is FlexSeparator)
                {
                    e.Visibility = Visibility.Collapsed;
                    this.Children.Remove(e);
                }
            }

            if (m_lsDefaultVisibleItemIDs != null)
            {
                // IDs are shown in stored order, appended after the frame parts; an ID already
                // shown or not found is skipped.
                foreach (long ID in m_lsDefaultVisibleItemIDs)
                {
                    FlexBaseToolItem subItem = FindItem(ID);
                    if (subItem != null)
                    {
                        if (!this.Children.Contains(subItem))
                        {
                            TallaTorUtil.DisConnectFromParent(subItem);
                            subItem.Visibility = Visibility.Visible;
                            this.Children.Add(subItem);
                        }
                    }
                }
            }

            //recursive
            foreach (UIElement e in this.Items)
            {
                if (e is BaseDropDownButton)
                {
                    BaseDropDownButton button = e as BaseDropDownButton;
                    if (button.SubMenu != null)
                    {
                        button.SubMenu.RestoreDefaultSettings();
                    }
                }
            }

            // The new size is applied without a Refresh, unlike ReloadItems.
            Size size = MeasureSize(false, FlexDock);
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }
        }
        #endregion

        /// <summary>
        /// Swaps a replaced button in place: the new one takes the old one's index in Items and
        /// joins Children only if the old one had a parent. m_bDuringReplaceItem is held for the
        /// whole swap, and nothing happens once the toolbar is discarded.
        /// </summary>
        protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (Discarded)
                return;

            m_bDuringReplaceItem = true;

            int nOldIndex = -1;
            bool bDispConnected = false;
            if (e.OldItem != null
                && e.OldItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton toolbarbtn = e.OldItem as FlexToolBarBaseButton;
                nOldIndex = Items.IndexOf(toolbarbtn);
                bDispConnected = toolbarbtn.Parent != null;
                if (bDispConnected)
                    TallaTorUtil.DisConnectFromParent(toolbarbtn);
                Items.Remove(e.OldItem);
            }
            if (e.NewItem != null
                && e.NewItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton toolbarbtn = (e.NewItem as FlexToolBarBaseButton);
                // If the old item was not in Items, the new one is not added to Items either.
                if (nOldIndex != -1) Items.Insert(nOldIndex, toolbarbtn);
                if (bDispConnected)
                {
                    // A new button parented elsewhere is detached first; one already parented here
                    // stays where it is.
                    if (toolbarbtn.Parent != this)
                        TallaTorUtil.DisConnectFromParent(toolbarbtn);
                    if (toolbarbtn.Parent == null)
                        this.Children.Add(toolbarbtn);
                }
            }

            m_bDuringReplaceItem = false;
        }

        /// <summary>
        /// Drops a deleted button from Items; Children is not touched here.
        /// </summary>
        protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            if (e.ItemDeleted != null
                && e.ItemDeleted is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton toolbarbtn = e.ItemDeleted as FlexToolBarBaseButton;

                Items.Remove(toolbarbtn);
            }
        }

        /// <summary>
        /// Shows exactly the stored visible items. The early return matches LoadItems: no settings,
        /// or no VIDs on an entry never Loaded, leaves the children as they are.
        /// </summary>
        protected void LoadVisibleItems()
        {
            if (ToolBarSettings == null || (ToolBarSettings.VIDs == null && !ToolBarSettings.Loaded))
                return;

            // All buttons and separators are first removed, and then only the stored visible IDs
            // are added back, in stored order.
            for (int i = this.Children.Count - 1; i >= 0; i--)
            {
                UIElement e = this.Children[i];
                if (e is FlexToolBarBaseButton || e is FlexSeparator)
                {
                    e.Visibility = Visibility.Collapsed;
                    this.Children.Remove(e);
                }
            }

            if (ToolBarSettings.VIDs != null)
            {
                foreach (long ID in ToolBarSettings.VIDs)
                {
                    // FindItem resolves clones through their originals and hands out unshown
                    // separators one at a time, so each -1 maps to a different separator.
                    FlexBaseToolItem subItem = FindItem(ID);
                    if (subItem != null)
                    {
                        if (!this.Children.Contains(subItem))
                        {
                            TallaTorUtil.DisConnectFromParent(subItem);
                            subItem.Visibility = Visibility.Visible;
                            this.Children.Add(subItem);
                        }
                    }
                }
            }

            // The size is recomputed for the current dock side once the children have changed.
            Size size = MeasureSize(false, FlexDock);
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }
        }

        /// <summary>
        /// Find the item of the specified ID, which may have been cloned.
        /// </summary>
        /// <param name="lID">The ID of an item</param>
        /// <returns>lID can be also the ID of its original button. e.g. a cloned item</returns>
        private FlexBaseToolItem FindItem(long lID)
        {
            foreach (UIElement e in Items)
            {
                // -1 stands for a separator: the first one not yet shown is taken.
                if (lID == -1 && e is FlexSeparator && !this.Children.Contains(e))
                    return e as FlexSeparator;
                // A button matches on its own ID or its original's, so IDs stored for clones still
                // resolve.
                if (e is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton item = e as FlexToolBarBaseButton;
                    if (item.ID == lID || (item.OriginalButton != null && item.OriginalButton.ID == lID))
                        return item;
                }
            }
            return null;
        }
        #region While ToolBarMoving

        /// <summary>
        /// Runs on a worker thread: blocks until the toolbar animation's event is signalled,
        /// unregisters itself from m_lsThreads under m_LockRemoveThread, and posts FinishMoving to
        /// the MDI parent's dispatcher at Input priority, because the docking calls touch WPF
        /// elements owned by the UI thread.
        /// </summary>
        internal void FinishMovingThreadProc()
        {
            // The critical region tells the host that aborting this thread here could affect other
            // work in the application domain.
            Thread.BeginCriticalRegion();

            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateToolBar.Event });
            Thread thread = Thread.CurrentThread;

            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thread))
                    m_lsThreads.Remove(thread);
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                FinishMoving(this);
            }));

            Thread.EndCriticalRegion();
        }

        internal static void FinishMoving(FlexToolBar toolbar)
        {
            toolbar.FinishMoving();
        }

        /// <summary>
        /// Completes a drag on the UI thread: docks the toolbar where the drag ended, then clears
        /// the drag-hit state and the manager's moving flags and signals Event.
        /// </summary>
        internal void FinishMoving()
        {
            // A panel or document target takes the toolbar into the hit strip at m_nInsertPos when
            // a strip was hit, or as a new toolbar otherwise; a target of any other type gets no
            // placement, but the state is still reset.
            if (m_DragHitObject != null)
            {
                if (m_DragHitObject is FlexPanel)
                {
                    FlexPanel panel = m_DragHitObject as FlexPanel;

                    if (m_DragHitVirtualToolStrip != null)
                        panel.InsertToolBar(this, m_nInsertPos, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex);
                    else
                        panel.AddToolBar(this);

                    panel.Refresh();
                }
                else if (m_DragHitObject is FlexDocument)
                {
                    FlexDocument document = m_DragHitObject as FlexDocument;

                    if (m_DragHitVirtualToolStrip != null)
                        document.InsertToolBar(this, m_nInsertPos, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex);
                    else
                        document.AddToolBar(this);

                    document.Refresh();
                }
            }
            else
            {
                // With no hit object the MDI parent is the target, in the hit strip or as a new
                // toolbar.
                if (m_DragHitVirtualToolStrip != null)
                    TallaTorDockingManager.MDIParent.InsertToolBar(this, m_nInsertPos, m_DragHitVirtualToolStrip, m_nDragHitToolStripIndex);
                else
                    TallaTorDockingManager.MDIParent.AddToolBar(this, false);
                
                // A toolbar left floating drops its VirtualID so it no longer belongs to any
                // strip.
                if (!IsDocked())
                {
                    VirtualID = -1;
                }

                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }
            // The drag-hit fields are reset so the next drag starts with no target.
            m_DragHitVirtualToolStrip = null;
            m_nDragHitToolStripIndex = -1;
            m_DragHitObject = null;

            DuringMoving = false;
            TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.ForcedActiveControl = null;
            TallaTorDockingManager.MovingControl = false;

            // Event is signalled only after the state reset, so anything waiting on it sees the
            // move finished.
            Event.Set();

            // A toolbar that ends on a hidden dock side starts its hide animation.
            if (TallaTorUtil.IsToolBarHiden(this, FlexDock))
                StartHideToolBarAnimation();
        }
        #endregion
    }
}
