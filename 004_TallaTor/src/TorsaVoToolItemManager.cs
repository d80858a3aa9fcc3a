/*
 * Keeps process-wide registries of tool items, visible tool items, caption buttons, task groups
 * and ribbon strips, panels and categories. Most of them are keyed by a numeric ID in which -1
 * means none, and such entries are ignored. The visible-item registry drives the idle refresh of
 * command state, the hot-key label overlay and hit handling during customization, while a capped
 * list stops the oldest item animations. Switching customization mode disables every registered
 * tool item, records the earlier enable states and restores them on exit. The remaining members
 * forward to the shared CustomizationSettings object, which must be assigned through Settings or
 * SetSettings before they do anything, and resolve container-wide fonts, icon sizes and colours
 * against per-item settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Markup;
using System.Windows.Input;
using System.Resources;
using System.Windows.Media.Animation;


namespace TallaTor
{
    /// <summary>
    /// All registries and flags below are static, so every container in the process shares one set
    /// of them, and no member takes a lock while reading or changing them.
    /// </summary>
    public static class TorsaVoToolItemManager
    {
        #region tooItemsManager
        /// <summary>
        /// Caption buttons whose command state OnIdle refreshes. It is a plain list in insertion
        /// order, and AddButton keeps each instance in it at most once.
        /// </summary>
        static List<MDICaptionButton> m_lsButtons = new List<MDICaptionButton>();
        /// <summary>
        /// Main registry with one button per ID. Registering a different button under an ID that is
        /// already taken replaces the old one and raises Remove and then Add through
        /// ToolItemsChangedEvent.
        /// </summary>
        static Dictionary<long, FlexToolBarBaseButton> m_lsToolItems = new Dictionary<long, FlexToolBarBaseButton>();
        /// <summary>
        /// Registry of visible tool items, kept apart from m_lsToolItems and filled only through
        /// AddVisibleToolItem. OnIdle, ShowHotKeyLabels and OnMouseLeftButtonDown all walk this
        /// one, and changes to it raise no events.
        /// </summary>
        static Dictionary<long, FlexToolBarBaseButton> m_lsVisibleToolItems = new Dictionary<long, FlexToolBarBaseButton>();
        /// <summary>
        /// Enabled flag of each non-cloned tool item as it stood when customization mode was
        /// switched on, keyed by the button's own ID. It is read back and emptied when the mode is
        /// switched off, and CreateCustomizationContainer also adds to it.
        /// </summary>
        static Dictionary<long, bool> m_lsToolItemsEnableStatus = new Dictionary<long, bool>();

        /// <summary>
        /// Raised only by the SelectedItemDuringCustomization setter, with a null sender and an
        /// ItemChangedEventArgs holding the previous and the new item.
        /// </summary>
        internal static event SelectedItemChangedEventHandler SelectedItemChangedEvent;
        /// <summary>
        /// Null and an instance that is already listed are ignored, so repeated registration is
        /// harmless. Items are refreshed in the order they were added.
        /// </summary>
        internal static void AddButton( MDICaptionButton button )
        {
            if( null == button )
                return;
            if( m_lsButtons.Contains( button ) )
                return;
            m_lsButtons.Add( button );
        }

        /// <summary>
        /// Null or an unlisted button returns without change. The Contains test only skips a Remove
        /// call that would find nothing.
        /// </summary>
        internal static void RemoveButton( MDICaptionButton button )
        {
            if( null == button )
                return;
            if( !m_lsButtons.Contains( button ) )
                return;
            m_lsButtons.Remove( button );
        }
        /// <summary>
        /// Handlers receive the live m_lsToolItems dictionary as sender and are called
        /// synchronously, after the dictionary has already been changed, with one item in the event
        /// args.
        /// </summary>
        internal static event NotifyCollectionChangedEventHandler ToolItemsChangedEvent;
        /// <summary>
        /// Registers a button under its ID. If another instance held that ID, it is evicted first
        /// with its own Remove notification, so listeners always see a Remove before the matching
        /// Add.
        /// </summary>
        internal static void AddToolItem( FlexToolBarBaseButton button )
        {
            // Preview instances and buttons without an ID (-1) never enter the registry and raise
            // no event.
            if( null == button || -1 == button.ID || button.IsPreview )
                return;

            // Re-adding an instance that is already registered, under any key, does nothing and
            // raises no event.
            if( m_lsToolItems.ContainsValue( button ) )
                return;

            FlexToolBarBaseButton temp_button;
            // Example: button A is stored under ID 7 and button B with ID 7 is added. A is told
            // about B, removed, a Remove event for A is raised, and then B is added with an Add
            // event.
            if( m_lsToolItems.TryGetValue( button.ID, out temp_button ) )
            {
                // The outgoing button is linked to its replacement before it leaves the registry,
                // while it can still be found under the shared ID.
                if( null != temp_button )
                    temp_button.HookupItemReplacedEvent( button );
                m_lsToolItems.Remove( button.ID );
                NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, temp_button );
                if( null != ToolItemsChangedEvent )
                    ToolItemsChangedEvent( m_lsToolItems, e );
                temp_button = null;

            }
            
            if( m_lsToolItems.ContainsValue( button ) )
                return;

            // Dictionary.Add throws on an existing key, but the removal above guarantees the ID is
            // free at this point.
            m_lsToolItems.Add( button.ID, button );

            NotifyCollectionChangedEventArgs ee = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add, button );
            if( null != ToolItemsChangedEvent )
                ToolItemsChangedEvent( m_lsToolItems, ee );
        }

        /// <summary>
        /// Removes whatever is stored under the button's ID, whichever instance it is. The Remove
        /// event is raised in every case and carries the passed button, even when nothing was
        /// stored.
        /// </summary>
        internal static void RemoveToolItem( FlexToolBarBaseButton button )
        {
            if( null == button || -1 == button.ID )
                return;
            // Dictionary.Remove returns false for a missing key instead of throwing, so an unknown
            // ID falls through to the notification.
            m_lsToolItems.Remove( button.ID );
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, button );
            if( null != ToolItemsChangedEvent )
                ToolItemsChangedEvent( m_lsToolItems, e );
        }

        /// <summary>
        /// Removes by ID alone. When the ID was not registered, TryGetValue leaves button null, and
        /// the Remove event is still raised, carrying null as its item.
        /// </summary>
        internal static void RemoveToolItem( long lID )
        {
            if( -1 == lID )
                return;
            FlexToolBarBaseButton button;
            m_lsToolItems.TryGetValue( lID, out button );
            m_lsToolItems.Remove( lID );
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, button );
            if( null != ToolItemsChangedEvent )
                ToolItemsChangedEvent( m_lsToolItems, e );
        }

        /// <summary>
        /// Unlike RemoveToolItem, an unknown ID returns without any event, and a found button is
        /// destroyed as well as unregistered.
        /// </summary>
        internal static void DeleteToolItemByID( long lID )
        {
            if( -1 == lID )
                return;
            FlexToolBarBaseButton button;
            if( !m_lsToolItems.TryGetValue( lID, out button ) )
                return;
            // The button leaves the registry and listeners hear of it before
            // HookupItemDeletedEvent and Destroy(true) run, so handlers still see an intact
            // button.
            m_lsToolItems.Remove( lID );
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, button );
            if( null != ToolItemsChangedEvent )
                ToolItemsChangedEvent( m_lsToolItems, e );
            button.HookupItemDeletedEvent();
            button.Destroy( true );
            button = null;
        }

        /// <summary>
        /// Records a button as visible under its ID. The last registration for an ID wins and no
        /// event is raised. Preview items and ID -1 are refused, as in AddToolItem.
        /// </summary>
        internal static void AddVisibleToolItem( FlexToolBarBaseButton button )
        {
            if( null == button || -1 == button.ID || button.IsPreview )
                return;

            // Removing the old entry first lets the Add below replace an existing ID without
            // throwing; re-adding the same instance simply stores it again.
            FlexToolBarBaseButton temp_button;
            if( m_lsVisibleToolItems.TryGetValue( button.ID, out temp_button ) )
            {                
                m_lsVisibleToolItems.Remove( button.ID );                
            }

            m_lsVisibleToolItems.Add( button.ID, button );
        }

        /// <summary>
        /// Removes by ID, regardless of which instance is stored there. A missing ID is a quiet
        /// no-op.
        /// </summary>
        internal static void RemoveVisibleToolItem( FlexToolBarBaseButton button )
        {
            if( null == button || -1 == button.ID )
                return;
            m_lsVisibleToolItems.Remove( button.ID );
        }

        internal static void RemoveVisibleToolItem( long lID )
        {
            if( -1 == lID )
                return;
            m_lsVisibleToolItems.Remove( lID );
        }

        /// <summary>
        /// Returns false and a null item for -1 or for an ID that is not currently registered as
        /// visible.
        /// </summary>
        internal static bool GetVisibleToolItem( long lID, out FlexToolBarBaseButton item )
        {
            if( -1 == lID )
            {
                item = null;
                return false;
            }
            return m_lsVisibleToolItems.TryGetValue( lID, out item );
        }

        /// <summary>
        /// Public lookup over the full tool item registry. It behaves like GetVisibleToolItem: -1
        /// or an unknown ID gives false and null.
        /// </summary>
        public static bool GetToolItem( long lID, out FlexToolBarBaseButton item )
        {
            if( -1 == lID )
            {
                item = null;
                return false;
            }
            return m_lsToolItems.TryGetValue( lID, out item );
        }

        /// <summary>
        /// Idle handler that asks each visible item's command whether it can run now and lets each
        /// attached caption button refresh itself. The idle EventArgs is passed straight through to
        /// ExecuteCommand.
        /// </summary>
        internal static void OnIdle( object sender, EventArgs e )
        {
            // No refresh while the MDI frame is closing, before its first layout has finished, or
            // during customization mode, where the mode setter has fixed the enable states.
            if( TallaTorDockingManager.MDIParent.MDIClosing || !TallaTorDockingManager.MDIParent.FirstLayoutDone || CustomizationMode )
                return;
            // Both loops run over snapshots made with ToList. This way a command handler that adds
            // or removes visible items does not break the enumeration, which a Dictionary refuses
            // once it has been modified.
            List<KeyValuePair<long, FlexToolBarBaseButton>> tempList = m_lsVisibleToolItems.ToList();
            foreach( KeyValuePair<long, FlexToolBarBaseButton> item in tempList )
            {
                FlexToolBarBaseButton value = item.Value;

                // CANEXECUTE is issued for every visible item, including those whose CommandID is
                // -1; ExecuteCommand receives the button itself as the target.
                TallaTorUtil.ExecuteCommand( value, value.CommandID, COMMAND_EVENT.CANEXECUTE, e );
            }
            {
                // The inner braces only limit the scope of the snapshot list.
                List<MDICaptionButton> lsCaptionButtons = m_lsButtons.ToList();
                foreach( MDICaptionButton item in lsCaptionButtons )
                {
                    // Caption buttons that have no Parent are skipped and keep whatever UI state
                    // they last had.
                    if( null != item.Parent ) // visible
                        item.UpdateUICommand();
                }
            }
        }

        /// <summary>
        /// Puts a key-gesture label over each visible tool item whose command has a keyboard
        /// shortcut, and records the labels so HideHotKeyLabels can remove them.
        /// </summary>
        internal static void ShowHotKeyLabels()
        {
            if( TallaTorDockingManager.MDIParent.MDIClosing || !TallaTorDockingManager.MDIParent.FirstLayoutDone )
                return;
            // An open drop-down menu is closed from its root menu and the active reference
            // cleared, so that no popup covers the labels.
            if( null != TallaTorDockingManager.ActiveDropDownMenu )
            {
                TallaTorDockingManager.ActiveDropDownMenu.RootDropDownMenu().Close( true );
                TallaTorDockingManager.ActiveDropDownMenu = null;
            }
            // Any unpinned ribbon menu panel is closed for the same reason before labels are
            // created.
            TallaTorDockingManager.CloseUnpinnedRibbonMenuPanel();
            // The tracking list is started fresh and the flag is set before any label is shown.
            m_lsHotKeyLabels.Clear();
            ShowingHotKeyLabel = true;
            List<KeyValuePair<long, FlexToolBarBaseButton>> tempList = m_lsVisibleToolItems.ToList();
            foreach( KeyValuePair<long, FlexToolBarBaseButton> item in tempList )
            {
                FlexToolBarBaseButton button = item.Value;
                TorsaVoCommand command;
                // A label is made only when the item has a command ID, is not hosted inside a
                // FlexDropDownMenu, the command is known to TorsaVoCommandManager and that command
                // carries an InputKeyGesture. The && order means TryGetCommand runs only after the
                // cheap tests pass.
                if( -1 != button.CommandID && !( button.Parent is FlexDropDownMenu ) && TorsaVoCommandManager.TryGetCommand( button.CommandID, out command ) && null != command.InputKeyGesture )
                {
                    HotKeyLabel label = new HotKeyLabel();
                    // The label text is built from the gesture's key and modifier keys together.
                    label.Text = TorsaVoCommandManager.CompositeKeyForKeyGesture( command.InputKeyGesture.Key, command.InputKeyGesture.Modifiers );
                    label.AssociatedElement = button;
                    label.Show();
                    m_lsHotKeyLabels.Add( label );
                }
            }
        }

        /// <summary>
        /// Reverses ShowHotKeyLabels under the same closing and first-layout guards, so during
        /// those states the flag and any labels are left as they are.
        /// </summary>
        internal static void HideHotKeyLabels()
        {
            if( TallaTorDockingManager.MDIParent.MDIClosing || !TallaTorDockingManager.MDIParent.FirstLayoutDone )
                return;
            ShowingHotKeyLabel = false;
            // Each label is detached from its button before being hidden, and the list is emptied
            // only after the loop, so the foreach never sees the list change.
            foreach( HotKeyLabel label in m_lsHotKeyLabels )
            {
                label.AssociatedElement = null;
                label.Hide();
            }
            m_lsHotKeyLabels.Clear();
        }

        internal static bool ShowingHotKeyLabel
        {
            get
            {
                return m_bShowingHotKeyLabel;
            }
            set
            {
                m_bShowingHotKeyLabel = value;
            }
        }
        /// <summary>
        /// Labels currently shown by ShowHotKeyLabels. They are cleared by both ShowHotKeyLabels
        /// and HideHotKeyLabels.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="verified")]
        static List<HotKeyLabel> m_lsHotKeyLabels = new List<HotKeyLabel>();
        /// <summary>
        /// Upper bound on the number of panels allowed to animate at once.
        /// </summary>
        static int m_nMaxAnimatingItemsAllowed = 10;
        /// <summary>
        /// Animating panels in the order they started, oldest first. Index 0 is the next one to be
        /// stopped.
        /// </summary>
        static List<Panel> m_lsAnimatingItems = new List<Panel>();

        /// <summary>
        /// Adds a panel to the animating list and, when the list grows past the cap, stops the
        /// oldest animations until the cap holds. A panel already in the list is ignored.
        /// </summary>
        internal static void AddAnimatingItem( Panel item )
        {
            if( m_lsAnimatingItems.Contains( item ) )
                return;

            m_lsAnimatingItems.Add( item );
            // Example: ten panels animate and an eleventh is added, so the count is 11, which is
            // greater than 10. Index 0 is stopped and removed, leaving 10. Adding one item at a
            // time means the loop runs once, and the new panel, at the end, is never the one
            // stopped.
            if( m_lsAnimatingItems.Count > m_nMaxAnimatingItemsAllowed )
            {
                do
                {
                    // Always the oldest entry, since every pass removes it before the next.
                    Panel Item = m_lsAnimatingItems[ 0 ];
                    // A caption button only loses its animation timer. The other listed types also
                    // have their AnimationStep reset to 0 before their timer is destroyed.
                    if( Item is MDICaptionButton )
                    {
                        MDICaptionButton button = Item as MDICaptionButton;
                        button.DestroyAnimationTimer();
                    }
                    else if( Item is DropDownButton )
                    {
                        DropDownButton button = Item as DropDownButton;
                        button.AnimationStep = 0;
                        button.DestroyAnimationTimer();
                    }
                    else if( Item is ToolBarScrollBar )
                    {
                        ToolBarScrollBar button = Item as ToolBarScrollBar;
                        button.AnimationStep = 0;
                        button.DestroyAnimationTimer();
                    }
                    else if( Item is FlexToolBarBaseButton )
                    {
                        FlexToolBarBaseButton button = Item as FlexToolBarBaseButton;
                        button.AnimationStep = 0;
                        button.DestroyAnimationTimer();
                    }
                    // Panels of any other type are only dropped from the list; their animation is
                    // left untouched.
                    m_lsAnimatingItems.Remove( Item );
                }
                while( m_lsAnimatingItems.Count > m_nMaxAnimatingItemsAllowed );
            }
        }

        /// <summary>
        /// Called when a panel finishes or stops animating on its own. A panel not in the list is
        /// ignored.
        /// </summary>
        internal static void RemoveAnimatingItem( Panel item )
        {
            if( !m_lsAnimatingItems.Contains( item ) )
                return;

            m_lsAnimatingItems.Remove( item );
        }

        /// <summary>
        /// Unlike TaskGroups, RibbonStrips and similar properties, this returns a snapshot list.
        /// Changing it does not touch the registry, and the registry changing later does not change
        /// it.
        /// </summary>
        internal static List<KeyValuePair<long, FlexToolBarBaseButton>> ToolItems
        {
            get
            {
                return m_lsToolItems.ToList();
            }
        }

        static bool m_bShowingHotKeyLabel = false;
        /// <summary>
        /// Backing field of CustomizationMode. It is changed only through that property, so the
        /// enable-state bookkeeping always runs.
        /// </summary>
        static bool m_bCustomizationMode = false;
        /// <summary>
        /// Customization panel currently open. Its presence decides customization mode.
        /// </summary>
        static FlexPanel m_CustomizationSheet = null;
        /// <summary>
        /// Setting a sheet switches customization mode on, and setting null switches it off. The
        /// mode setter runs on every assignment, even when the mode does not change.
        /// </summary>
        internal static FlexPanel CustomizationSheet
        {
            get
            {
                return m_CustomizationSheet;
            }
            set
            {
                m_CustomizationSheet = value;
                CustomizationMode = ( null != m_CustomizationSheet );
            }
        }

        static bool m_bDuringDragging = false;
        internal static bool DuringDragging
        {
            get
            {
                return m_bDuringDragging;
            }
            set
            {
                m_bDuringDragging = value;
            }
        }

        /// <summary>
        /// The setter is not a plain assignment. Turning the mode on saves and disables item
        /// states; turning it off restores them and resets the customization UI. Both directions
        /// then update drop targets and clear the selection.
        /// </summary>
        public static bool CustomizationMode
        {
            get
            {
                return m_bCustomizationMode;
            }
            internal set
            {
                m_bCustomizationMode = value;

                // Entering: each non-cloned item's enabled flag is stored under its ID, then every
                // item, clones included, is disabled. Example: ID 42 enabled and its clone enabled
                // gives {42: true}, and both end up disabled.
                if( m_bCustomizationMode )
                {
                    foreach( KeyValuePair<long, FlexToolBarBaseButton> pair in m_lsToolItems )
                    {
                        if( !pair.Value.IsClonedItem )
                            m_lsToolItemsEnableStatus.Add( pair.Key, pair.Value.IsEnabled );
                        pair.Value.IsEnabled = !m_bCustomizationMode;
                    }
                    // The frame's system button is disabled along with the items while
                    // customizing, if the frame has one.
                    if( null != TallaTorDockingManager.MDIParent.SystemButton )
                        TallaTorDockingManager.MDIParent.SystemButton.IsEnabled = false;
                }
                else
                {
                    // Leaving: the customization assembly path, class name, method name and a
                    // single null argument are handed to TallaTorUtil.InitializeAssembly before
                    // the enable states are restored.
                    string assemblyPath = CustomizationAssemblyFullName;
                    string fullQualifiedClassName = @"Customization.CustomizationManager";
                    string szMethodName = @"SetSelectedToolContainerInsideContainerPreviewer";
                    object[] InvokeArgs = new object[] { null };
                    TallaTorUtil.InitializeAssembly( assemblyPath, fullQualifiedClassName, szMethodName, InvokeArgs );

                    // Restores each item from the saved flags. A clone is looked up by its
                    // original button's ID, so it takes back the state recorded for that original.
                    foreach( KeyValuePair<long, FlexToolBarBaseButton> pair in m_lsToolItems )
                    {
                        bool bEnable = false;
                        long ltempID = pair.Key;
                        // Example: a clone of button 42 has key 55 in the registry, so 42 is
                        // looked up instead. With {42: true} saved, the clone is re-enabled.
                        if( pair.Value.IsClonedItem )
                            ltempID = pair.Value.OriginalButton.ID;
                        // Items with no saved entry, such as ones created during customization
                        // without a record, keep whatever enabled state they have now.
                        if( m_lsToolItemsEnableStatus.TryGetValue( ltempID, out bEnable ) )
                        {
                            pair.Value.IsEnabled = bEnable;
                        }
                        
                    }
                    // Emptied so that the next entry into customization mode can Add the same IDs
                    // again without hitting a duplicate key.
                    m_lsToolItemsEnableStatus.Clear();

                    // Reading InsertedItemSymbol creates the marker if it does not exist yet. The
                    // marker is then taken off any parent and loses its drag-over target.
                    if( null != InsertedItemSymbol )
                    {
                        m_InsertedItemSymbol.SetParent( null );
                        m_InsertedItemSymbol.DragOverButton = null;
                    }
                    // Re-enables the system button that entering the mode disabled.
                    if( null != TallaTorDockingManager.MDIParent.SystemButton )
                        TallaTorDockingManager.MDIParent.SystemButton.IsEnabled = true;
                }

                // Runs in both directions and passes the new mode to the docking manager's drop
                // attribute switch.
                TallaTorDockingManager.EnableDropAttributes( m_bCustomizationMode );

                // Clearing the selection goes through its setter, so the previously selected item
                // is refreshed and SelectedItemChangedEvent fires if something was selected.
                SelectedItemDuringCustomization = null;
                if( null != InsertedItemSymbol )
                    InsertedItemSymbol.DragOverButton = null;
            }
        }

        /// <summary>
        /// Lazily created drop marker. Use the InsertedItemSymbol property, which creates it on
        /// first read.
        /// </summary>
        static InsertedItemSymbolControl m_InsertedItemSymbol = null;
        /// <summary>
        /// Records an ID's enabled flag for restoration when customization mode ends. Each ID may
        /// be recorded only once per customization session, because Dictionary.Add throws
        /// ArgumentException on a repeated key.
        /// </summary>
        internal static void AddToolItemEnableStatus( long lID, bool bEnableStaus )
        {
            m_lsToolItemsEnableStatus.Add( lID, bEnableStaus );
        }

        /// <summary>
        /// Backing field of SelectedItemDuringCustomization. Set it only through the property, so
        /// old and new items get refreshed.
        /// </summary>
        static UIElement m_SelectedItemDuringCustomization = null;
        /// <summary>
        /// In customization mode, routes a left mouse press to whichever visible drop-down button
        /// or ribbon tab is under the pointer, after first clearing the customization selection.
        /// Outside that mode it does nothing.
        /// </summary>
        internal static void OnMouseLeftButtonDown()
        {
            if( !CustomizationMode )
                return;
            SelectedItemDuringCustomization = null;
            // Prefilters visible items to those flagged as Hit that are drop-down buttons or
            // ribbon tabs. The result is materialized with ToList before any handler can change
            // the dictionary.
            IEnumerable<KeyValuePair<long, FlexToolBarBaseButton>> query = m_lsVisibleToolItems.Where( x => x.Value.Hit && ( x.Value as BaseDropDownButton != null || x.Value as FlexRibbonMenuTab != null ) );
            List<KeyValuePair<long, FlexToolBarBaseButton>> list = query.ToList();
            foreach( KeyValuePair<long, FlexToolBarBaseButton> item in list )
            {
                // Hit alone is not trusted; each candidate is confirmed with HitTest before it
                // receives the press. More than one may receive it if several pass.
                if( item.Value != null && item.Value.HitTest() )
                {
                    if( item.Value as BaseDropDownButton != null )
                    {
                        BaseDropDownButton button = item.Value as BaseDropDownButton;
                        button.ProcessLeftButtonDown();
                    }
                    else if( item.Value as FlexRibbonMenuTab != null )
                    {
                        FlexRibbonMenuTab tab = item.Value as FlexRibbonMenuTab;
                        tab.ProcessLeftButtonDown();
                    }
                }
            }
        }
        /// <summary>
        /// Never returns null: the first read creates the control and later reads return that same
        /// instance.
        /// </summary>
        internal static InsertedItemSymbolControl InsertedItemSymbol
        {
            get
            {
                if( null == m_InsertedItemSymbol)
                {
                    m_InsertedItemSymbol = new InsertedItemSymbolControl();
                }
                return m_InsertedItemSymbol;
            }
        }
        /// <summary>
        /// Selected element in customization mode. It may be a tool button, a separator, a ribbon
        /// category or a task group, and the setter refreshes both the old and the new one.
        /// </summary>
        internal static UIElement SelectedItemDuringCustomization
        {
            get
            {
                return m_SelectedItemDuringCustomization;
            }
            set
            {
                // Assigning the current value does nothing: no refresh and no event.
                if( m_SelectedItemDuringCustomization == value )
                    return;

                // The old value is kept aside and the field updated before either refresh, so both
                // refreshes run with the new selection already in place.
                object tempItem = m_SelectedItemDuringCustomization;
                m_SelectedItemDuringCustomization = value;

                // The old and new items are refreshed by type: buttons redraw their border, and
                // separators, categories and task groups call Refresh. Other UIElement types are
                // stored but not refreshed.
                if( null != tempItem )
                {
                    if( tempItem is FlexToolBarBaseButton )
                    {
                        FlexToolBarBaseButton button = tempItem as FlexToolBarBaseButton;
                        button.UpdateBorder();
                    }
                    else if( tempItem is FlexSeparator )
                    {
                        FlexSeparator separator = tempItem as FlexSeparator;
                        separator.Refresh();
                    }
                    else if( tempItem is FlexRibbonCategory )
                    {
                        FlexRibbonCategory category = tempItem as FlexRibbonCategory;
                        category.Refresh();
                    }
                    else if( tempItem is TaskGroup )
                    {
                        TaskGroup group = tempItem as TaskGroup;
                        group.Refresh();
                    }
                }
                if( null != m_SelectedItemDuringCustomization )
                {
                    if( m_SelectedItemDuringCustomization is FlexToolBarBaseButton )
                    {
                        FlexToolBarBaseButton button = m_SelectedItemDuringCustomization as FlexToolBarBaseButton;
                        button.UpdateBorder();
                    }
                    else if( m_SelectedItemDuringCustomization is FlexSeparator )
                    {
                        FlexSeparator separator = m_SelectedItemDuringCustomization as FlexSeparator;
                        separator.Refresh();
                    }
                    else if( m_SelectedItemDuringCustomization is FlexRibbonCategory )
                    {
                        FlexRibbonCategory category = m_SelectedItemDuringCustomization as FlexRibbonCategory;
                        category.Refresh();
                    }
                    else if( m_SelectedItemDuringCustomization is TaskGroup )
                    {
                        TaskGroup group = m_SelectedItemDuringCustomization as TaskGroup;
                        group.Refresh();
                    }
                }

                // Raised once per real change, after both refreshes. The sender is null and the
                // args carry the previous and the new element, either of which may be null.
                if( null != SelectedItemChangedEvent )
                {
                    ItemChangedEventArgs e = new ItemChangedEventArgs();
                    e.OldSelectedItem = tempItem;
                    e.NewSelectedItem = m_SelectedItemDuringCustomization;
                    SelectedItemChangedEvent( null, e );
                }
            }
        }

        /// <summary>
        /// Makes a customization copy of a tool button by calling the copy constructor of its
        /// concrete type. Null gives null, and an existing clone is returned unchanged unless
        /// bForce is true.
        /// </summary>
        internal static FlexToolBarBaseButton CloneItem( FlexToolBarBaseButton button, bool bForce )
        {
            if( null == button )
                return null;
            // Example: cloning a clone with bForce false returns that same clone; with bForce true
            // a new copy of the clone is built.
            if( button.IsClonedItem && !bForce )
                return button;
            FlexToolBarBaseButton cloneButton = null;
            // Type tests run in this order and the first match wins. TaskButton uses its own typed
            // copy constructor; the others pass the button as the base type.
            if( button is TaskButton )
                cloneButton = new TaskButton( (TaskButton)button );
            else if( button is FlexToolBarButton )
                cloneButton = new FlexToolBarButton( button );
            else if( button is FlexToolBarDropDownButton )
                cloneButton = new FlexToolBarDropDownButton( button );
            else if( button is FlexToolBarSplitButton )
                cloneButton = new FlexToolBarSplitButton( button );
            else if( button is FlexToolBarTextBox )
                cloneButton = new FlexToolBarTextBox( button );
            else if( button is FlexToolBarComboBox )
                cloneButton = new FlexToolBarComboBox( button );
            else if( button is FlexToolBarSlider )
                cloneButton = new FlexToolBarSlider( button );
            else if( button is FlexLabel )
                cloneButton = new FlexLabel( button );
            else if( button is FlexMenuItem )
                cloneButton = new FlexMenuItem( button );
            else if( button is FlexRibbonMenuTab )
                cloneButton = button;

            // A FlexRibbonMenuTab is returned as the same instance, not a copy, and a type
            // matching none of the tests yields null.
            return cloneButton;
        }

        /// <summary>
        /// Follows a clone back to the button it was made from. A button with no OriginalButton is
        /// returned itself, and null gives null.
        /// </summary>
        internal static FlexToolBarBaseButton GetOriginalButton(FlexToolBarBaseButton button)
        {
            if( null == button )
                return null;
            if( null != button.OriginalButton )
                return button.OriginalButton;
            return button;
        }
        #endregion//tooItemsManager

        #region TaskGroupManager
        /// <summary>
        /// Task groups by ID, with the same replace-on-same-ID rules as the ribbon registries
        /// below.
        /// </summary>
        static Dictionary<long, TaskGroup> m_lsTaskGroups = new Dictionary<long, TaskGroup>();
        /// <summary>
        /// Returns the live dictionary, not a copy. Changes made through it skip AddTaskGroup's ID
        /// checks.
        /// </summary>
        internal static Dictionary<long, TaskGroup> TaskGroups
        {
            get
            {
                return m_lsTaskGroups;
            }
        }

        /// <summary>
        /// Ignores null, ID -1 and an already registered instance. Another group under the same ID
        /// is replaced without any notification.
        /// </summary>
        internal static void AddTaskGroup( TaskGroup group )
        {
            if( null == group || -1 == group.ID )
                return;

            if( m_lsTaskGroups.ContainsValue( group ) )
                return;

            TaskGroup temp_group;
            // The old group is only removed from the registry; nothing else is done to it.
            if( m_lsTaskGroups.TryGetValue( group.ID, out temp_group ) )
            {
                m_lsTaskGroups.Remove( group.ID );
                temp_group = null;
            }

            if( m_lsTaskGroups.ContainsValue( group ) )
                return;

            m_lsTaskGroups.Add( group.ID, group );
        }

        /// <summary>
        /// Removes whatever group is stored under this group's ID. A missing ID is a no-op.
        /// </summary>
        internal static void RemoveTaskGroup( TaskGroup group )
        {
            if( null == group || -1 == @group.ID )
                return;
            m_lsTaskGroups.Remove( @group.ID );
        }

        /// <summary>
        /// ID-based removal; -1 and unknown IDs change nothing.
        /// </summary>
        internal static void RemoveTaskGroup( long lID )
        {
            if( -1 == lID )
                return;
            m_lsTaskGroups.Remove( lID );
        }
        /// <summary>
        /// False and a null group for -1 or an unregistered ID.
        /// </summary>
        public static bool GetTaskGroup( long lID, out TaskGroup item )
        {
            if( -1 == lID )
            {
                item = null;
                return false;
            }
            return m_lsTaskGroups.TryGetValue( lID, out item );
        }
        #endregion //TaskGroupManager

        #region customizationAssemblyFullName
        /// <summary>
        /// Starts as (NaN, NaN) and only holds a position once one is assigned, so callers can test
        /// for NaN before using it.
        /// </summary>
        static Point m_ptDragOverPosAtMDIFrame = new Point( double.NaN, double.NaN );
        internal static Point DragOverPosAtMDIFrame
        {
            get
            {
                return m_ptDragOverPosAtMDIFrame;
            }
            set
            {
                m_ptDragOverPosAtMDIFrame = value;
            }
        }

        static bool m_bCustomizationable = false;
        internal static bool Customizationable
        {
            get
            {
                return m_bCustomizationable;
            }
            set
            {
                m_bCustomizationable = value;
            }
        }

        /// <summary>
        /// Path passed to TallaTorUtil.InitializeAssembly when customization mode is switched off.
        /// It stays null until assigned.
        /// </summary>
        static string m_szCustomizationAssemblyFullName = null;
        internal static string CustomizationAssemblyFullName
        {
            get
            {
                return m_szCustomizationAssemblyFullName;
            }
            set
            {
                m_szCustomizationAssemblyFullName = value;
            }
        }
        #endregion //customizationAssemblyFullName

        #region customizationManager
        /// <summary>
        /// Customization data shared by every wrapper below. While it is null, each Get wrapper
        /// returns false and each Add or Remove wrapper returns without effect.
        /// </summary>
        static CustomizationSettings m_Settings = null;
        /// <summary>
        /// Looks up a tool item's saved settings by ID through the shared settings. The ref
        /// argument is filled only by the settings object, and false comes back when no settings
        /// are loaded.
        /// </summary>
        internal static bool GetToolItemSettingByID( long lID, ref ToolItemCustomizationSettings settings )
        {
            if( null == m_Settings )
                return false;
            return m_Settings.GetToolItemSettingByID( lID, ref settings );
        }

        /// <summary>
        /// Adds or replaces nothing when no settings are loaded. Otherwise the entry is handed to
        /// the settings object as given.
        /// </summary>
        internal static void AddToolItemSetting( ref ToolItemCustomizationSettings newSettings )
        {
            if( null == m_Settings )
                return;
            m_Settings.AddToolItemSetting( ref newSettings );
        }

        /// <summary>
        /// Same null-settings rule as the tool item lookup, applied to composite command settings.
        /// </summary>
        internal static bool GetCompositeCommandSettingByID( long lID, ref CompositeCommandsSettings settings )
        {
            if( null == m_Settings )
                return false;
            return m_Settings.GetCompositeCommandSettingByID( lID, ref settings );
        }


        /// <summary>
        /// Writes one saved settings entry onto a live button. bUseDefaultSettings picks the typed
        /// Default* values; false picks the user values, most of which are stored as strings and
        /// converted here. Any value that is null leaves that property of the button untouched.
        /// </summary>
        internal static void UpdateToolItem( FlexToolBarBaseButton button, ToolItemCustomizationSettings toolItemSetting, bool bUseDefaultSettings )
        {
            // Layout is held back while the many properties change and released at the end. An
            // exception from a converter in between leaves it suspended.
            button.SuspendLayout = true;
            // Default branch: each Default* value is cast straight to the property's type, with no
            // string conversion.
            if( bUseDefaultSettings )
            {
                if( null != toolItemSetting.DefaultIcon )
                    button.Icon = toolItemSetting.DefaultIcon;
                if( null != toolItemSetting.DefaultIconSize )
                    button.IconSize = (double)toolItemSetting.DefaultIconSize;

                if( null != toolItemSetting.DefaultFont )
                    button.Font = toolItemSetting.DefaultFont;
                if( null != toolItemSetting.DefaultFontSize )
                    button.FontSize = (double)toolItemSetting.DefaultFontSize;
                if( null != toolItemSetting.DefaultFontStyle )
                    button.FontStyle = (System.Windows.FontStyle)toolItemSetting.DefaultFontStyle;
                if( null != toolItemSetting.DefaultFontWeight )
                    button.FontWeight = (System.Windows.FontWeight)toolItemSetting.DefaultFontWeight;
                if( null != toolItemSetting.DefaultFontColor )
                    button.FontColor = (System.Windows.Media.Color)toolItemSetting.DefaultFontColor;

                if( null != toolItemSetting.DefaultText )
                    button.Text = toolItemSetting.DefaultText;
                if( null != toolItemSetting.DefaultToolTipText )
                    button.ToolTipText = toolItemSetting.DefaultToolTipText;
                if( null != toolItemSetting.DefaultHelpContext )
                    button.HelpContext = toolItemSetting.DefaultHelpContext;
                if( null != toolItemSetting.DefaultHelpFile )
                    button.HelpFile = toolItemSetting.DefaultHelpFile;

                if( null != toolItemSetting.DefaultAppearence )
                    button.Appearence = (ToolBarItemDisplayStyle)toolItemSetting.DefaultAppearence;
                if( null != toolItemSetting.DefaultRelation )
                    button.Relation = (TextImageRelation)toolItemSetting.DefaultRelation;
                // The combo box, text box and slider fields apply only when the button is of that
                // type; they are ignored for others.
                if( button is FlexToolBarComboBox )
                {
                    FlexToolBarComboBox comboBox = button as FlexToolBarComboBox;
                    if( null != toolItemSetting.DefaultComboBoxLength )
                        comboBox.ComboBoxLength = (double)toolItemSetting.DefaultComboBoxLength;
                    if( null != toolItemSetting.DefaultDropDownHeight )
                        comboBox.DropDownHeight = (double)toolItemSetting.DefaultDropDownHeight;
                }

                if( button is FlexToolBarTextBox )
                {
                    if( null != toolItemSetting.DefaultTextBoxLength )
                    {
                        FlexToolBarTextBox textBox = button as FlexToolBarTextBox;
                        textBox.TextBoxLength = (double)toolItemSetting.DefaultTextBoxLength;
                    }
                }

                if( button is FlexToolBarSlider )
                {
                    FlexToolBarSlider slider = button as FlexToolBarSlider;
                    if( null != toolItemSetting.DefaultIsSelectionRangeEnabled )
                        slider.IsSelectionRangeEnabled = (bool)toolItemSetting.DefaultIsSelectionRangeEnabled;
                    if( null != toolItemSetting.DefaultSelectionStart )
                        slider.SelectionStart = (double)toolItemSetting.DefaultSelectionStart;
                    if( null != toolItemSetting.DefaultSelectionEnd )
                        slider.SelectionEnd = (double)toolItemSetting.DefaultSelectionEnd;
                    if( null != toolItemSetting.DefaultTickFrequency )
                        slider.TickFrequency = (double)toolItemSetting.DefaultTickFrequency;
                    if( null != toolItemSetting.DefaultTickPlacement )
                        slider.TickPlacement = (System.Windows.Controls.Primitives.TickPlacement)toolItemSetting.DefaultTickPlacement;
                    if( null != toolItemSetting.DefaultExpandedLength )
                        slider.ExpandedLength = (double)toolItemSetting.DefaultExpandedLength;
                    if( null != toolItemSetting.DefaultSliderLength )
                        slider.SliderLength = (double)toolItemSetting.DefaultSliderLength;
                }
            }
            else
            {
                // Custom branch: the button's text comes from CommandName, which has no
                // counterpart in the default branch, where DefaultText is used instead.
                if( null != toolItemSetting.CommandName )
                    button.Text = toolItemSetting.CommandName;
                // The icon file name is relative to FlexUISettings.DefaultImagesPath. A missing
                // file leaves the current icon as it is instead of failing.
                if( null != toolItemSetting.IconFileName )
                {
                    // Example: a file name of open.png becomes DefaultImagesPath combined with
                    // open.png, and is loaded as an absolute Uri through BitmapFrame.Create only
                    // when that file exists.
                    string fileName = System.IO.Path.Combine( FlexUISettings.DefaultImagesPath, toolItemSetting.IconFileName );
                    if( System.IO.File.Exists( fileName ) )
                        button.Icon = BitmapFrame.Create( new Uri( fileName, UriKind.Absolute ) );
                }
                if( null != toolItemSetting.IconSize )
                    button.IconSize = (double)toolItemSetting.IconSize;

                // Font, style and weight are stored by name and turned into WPF values by
                // TallaTorUtil.
                if( null != toolItemSetting.Font )
                    button.Font = TallaTorUtil.GetFont( toolItemSetting.Font );
                if( null != toolItemSetting.FontSize )
                    button.FontSize = (double)toolItemSetting.FontSize;
                if( null != toolItemSetting.FontStyle )
                    button.FontStyle = TallaTorUtil.GetFontStyle( toolItemSetting.FontStyle );
                if( null != toolItemSetting.FontWeight )
                    button.FontWeight = TallaTorUtil.GetFontWeight( toolItemSetting.FontWeight );
                // The colour string goes through WPF's ColorConverter, which accepts named colours
                // and #-prefixed hex forms.
                if( null != toolItemSetting.FontColor )
                    button.FontColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString( toolItemSetting.FontColor );

                if( null != toolItemSetting.ToolTipText )
                    button.ToolTipText = toolItemSetting.ToolTipText;
                if( null != toolItemSetting.HelpContext )
                    button.HelpContext = toolItemSetting.HelpContext;
                if( null != toolItemSetting.HelpFile )
                    button.HelpFile = toolItemSetting.HelpFile;
                if( null != toolItemSetting.Appearence )
                    button.Appearence = (ToolBarItemDisplayStyle)toolItemSetting.Appearence;
                if( null != toolItemSetting.Relation )
                    button.Relation = (TextImageRelation)toolItemSetting.Relation;
                if( button is FlexToolBarComboBox )
                {
                    FlexToolBarComboBox comboBox = button as FlexToolBarComboBox;
                    if( null != toolItemSetting.ComboBoxLength )
                        comboBox.ComboBoxLength = (double)toolItemSetting.ComboBoxLength;
                    if( null != toolItemSetting.DropDownHeight )
                        comboBox.DropDownHeight = (double)toolItemSetting.DropDownHeight;
                }

                if( button is FlexToolBarTextBox )
                {
                    if( null != toolItemSetting.TextBoxLength )
                    {
                        FlexToolBarTextBox textBox = button as FlexToolBarTextBox;
                        textBox.TextBoxLength = (double)toolItemSetting.TextBoxLength;
                    }
                }

                if( button is FlexToolBarSlider )
                {
                    FlexToolBarSlider slider = button as FlexToolBarSlider;
                    if( null != toolItemSetting.IsSelectionRangeEnabled )
                        slider.IsSelectionRangeEnabled = (bool)toolItemSetting.IsSelectionRangeEnabled;
                    if( null != toolItemSetting.SelectionStart )
                        slider.SelectionStart = (double)toolItemSetting.SelectionStart;
                    if( null != toolItemSetting.SelectionEnd )
                        slider.SelectionEnd = (double)toolItemSetting.SelectionEnd;
                    if( null != toolItemSetting.TickFrequency )
                        slider.TickFrequency = (double)toolItemSetting.TickFrequency;
                    if( null != toolItemSetting.TickPlacement )
                        slider.TickPlacement = (System.Windows.Controls.Primitives.TickPlacement)toolItemSetting.TickPlacement;
                    if( null != toolItemSetting.ExpandedLength )
                        slider.ExpandedLength = (double)toolItemSetting.ExpandedLength;
                    if( null != toolItemSetting.SliderLength )
                        slider.SliderLength = (double)toolItemSetting.SliderLength;
                }
            }
            // Layout resumes once every applicable property has been set.
            button.SuspendLayout = false;
        }

        /// <summary>
        /// The shared settings object. Setting it does not re-apply anything to items that are
        /// already registered.
        /// </summary>
        internal static CustomizationSettings Settings
        {
            get
            {
                return m_Settings;
            }
            set
            {
                m_Settings = value;
            }
        }
        /// <summary>
        /// Only reads newSettings; the caller's reference is never changed.
        /// </summary>
        internal static void SetSettings( ref CustomizationSettings newSettings )
        {
            Settings = newSettings;
        }

        /// <summary>
        /// Without loaded settings there is nothing to save and the call returns.
        /// </summary>
        internal static void SaveSettings()
        {
            if( null == Settings )
                return;

            Settings.Save();
        }

        /// <summary>
        /// Applies the saved user (non-default) settings for one item by its own ID. Non-button
        /// items, missing settings and items without a saved entry are left as they are.
        /// </summary>
        internal static void LoadToolItemCustomizationSettings( FlexBaseToolItem toolitem )
        {
            // Every precondition is checked before the cast, so the later `as` never yields null.
            if( null == toolitem || null == Settings || !( toolitem is FlexToolBarBaseButton ) || null == Settings.ToolItemCustomizationSettings )
                return;

            FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
            ToolItemCustomizationSettings toolItemSetting = null;
            if( !Settings.GetToolItemSettingByID( button.ID, ref toolItemSetting ) )
                return;
            UpdateToolItem( button, toolItemSetting, false );
        }
        /// <summary>
        /// Non-buttons and null map to ContainerType.UNKNOWN; buttons report their own container
        /// type.
        /// </summary>
        static ContainerType GetContainerType( FlexBaseToolItem toolitem )
        {
            if( null == toolitem || !( toolitem is FlexToolBarBaseButton ) )
                return ContainerType.UNKNOWN;
            return ( (FlexToolBarBaseButton)toolitem ).ToolItemContainerType;
        }
        /// <summary>
        /// Container-wide font size for an item. Ribbon and menu parents use the container's Tab
        /// values. With ApplyToAll and a value set, that value wins; otherwise an item with its own
        /// FontSize gets null, and the rest get the container value.
        /// </summary>
        internal static double? GetGlobalToolItemFontSize( FlexBaseToolItem toolitem )
        {
            double? fontSize = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            // Items without a known container type skip the settings lookup and get null.
            if( toolcontainerType == ContainerType.UNKNOWN )
                return null;
            ToolItemContainersSettings settings = null;
            // No loaded settings, or no entry for the container type, leaves the result null.
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                // Ribbon parents are tested before plain menus; each uses the Tab values of its
                // own settings subclass.
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    // Example: ApplyToAll with TabFontSize 12 returns 12 even when the item has
                    // its own size of 14.
                    if( settings.ApplyToAll )
                    {
                        if( null != temp.TabFontSize )
                        {
                            fontSize = temp.TabFontSize;
                            return fontSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    // The per-item check uses the original button's ID, so a clone follows the
                    // settings saved for its source.
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        // Returns the still-null result. Example: no ApplyToAll and the item saved
                        // FontSize 14 gives null, not the container size.
                        if( null != toolItemSettings.FontSize )
                            return fontSize;
                    }
                    // Otherwise the container's TabFontSize is returned, which stays null when
                    // that is unset.
                    fontSize = temp.TabFontSize;
                }
                else if( toolitem.Parent is FlexMenu)
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll )
                    {
                        if( null != temp.TabFontSize )
                        {
                            fontSize = temp.TabFontSize;
                            return fontSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        if( null != toolItemSettings.FontSize )
                            return fontSize;
                    }
                    fontSize = temp.TabFontSize;
                }
                else
                {
                    // Toolbar-style containers use the base settings' FontSize instead of a Tab
                    // value.
                    if( settings.ApplyToAll )
                    {
                        if( null != settings.FontSize )
                        {
                            fontSize = (double)settings.FontSize;
                            return fontSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        if( null != toolItemSettings.FontSize )
                            return fontSize;
                    }
                    // GetValueOrDefault makes an unset container FontSize come back as 0, not
                    // null, in this branch only.
                    fontSize = settings.FontSize.GetValueOrDefault();
                }
            }
            return fontSize;
        }

        /// <summary>
        /// Same resolution as GetGlobalToolItemFontSize, but with icon sizes: TabIconSize for
        /// ribbon and menu parents, IconSize otherwise, and null when the item has its own IconSize
        /// and ApplyToAll does not decide it.
        /// </summary>
        internal static double? GetGlobalToolItemIconSize( FlexBaseToolItem toolitem )
        {
            double? iconSize = null;
            // There is no early return for UNKNOWN here; the container settings lookup decides
            // whether anything applies.
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    if( settings.ApplyToAll )
                    {
                        if( null != temp.TabIconSize )
                        {
                            iconSize = temp.TabIconSize;
                            return iconSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        if( null != toolItemSettings.IconSize )
                            return iconSize;
                    }
                    iconSize = temp.TabIconSize;
                }
                else if( toolitem.Parent is FlexMenu)
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll )
                    {
                        if( null != temp.TabIconSize )
                        {
                            iconSize = temp.TabIconSize;
                            return iconSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        if( null != toolItemSettings.IconSize )
                            return iconSize;
                    }
                    iconSize = temp.TabIconSize;
                }
                else
                {
                    if( settings.ApplyToAll )
                    {
                        if( null != settings.IconSize )
                        {
                            iconSize = (double)settings.IconSize;
                            return iconSize;
                        }
                    }
                    FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                    FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                    ToolItemCustomizationSettings toolItemSettings = null;
                    if( Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemSettings ) )
                    {
                        if( null != toolItemSettings.IconSize )
                            return iconSize;
                    }
                    // As with font size, an unset container IconSize in this branch comes back as
                    // 0 instead of null.
                    iconSize = settings.IconSize.GetValueOrDefault();
                }
            }
            return iconSize;
        }

        /// <summary>
        /// Container font weight for an item, resolved by if/else instead of early returns.
        /// ApplyToAll with a value set takes the container weight. Otherwise the container weight
        /// applies only when the item has no saved entry or that entry has no FontWeight, and the
        /// result stays null when the item's own weight applies.
        /// </summary>
        internal static FontWeight? GetGlobalToolItemFontWeight( FlexBaseToolItem toolitem )
        {
            FontWeight? iconOrFontWeight = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    // Both conditions are needed. ApplyToAll with an unset TabFontWeight falls to
                    // the per-item test instead of returning a converted null.
                    if( settings.ApplyToAll && null != temp.TabFontWeight )
                    {
                        iconOrFontWeight = TallaTorUtil.GetFontWeight( temp.TabFontWeight );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        // Example: no ApplyToAll and the item saved weight Bold gives a null
                        // result; with no saved weight, the container's TabFontWeight is converted
                        // and returned.
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontWeight )
                            iconOrFontWeight = TallaTorUtil.GetFontWeight( temp.TabFontWeight );
                    }
                }
                else if( toolitem.Parent is FlexMenu )
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontWeight )
                    {
                        iconOrFontWeight = TallaTorUtil.GetFontWeight( temp.TabFontWeight );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontWeight )
                            iconOrFontWeight = TallaTorUtil.GetFontWeight( temp.TabFontWeight );
                    }
                }
                else
                {
                    // Non-menu containers use the base FontWeight under the same two-step rule.
                    if( settings.ApplyToAll && null != settings.FontWeight )
                    {
                        iconOrFontWeight = TallaTorUtil.GetFontWeight( settings.FontWeight );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontWeight )
                            iconOrFontWeight = TallaTorUtil.GetFontWeight( settings.FontWeight );
                    }
                }
            }
            return iconOrFontWeight;
        }

        /// <summary>
        /// Container font style, resolved exactly like GetGlobalToolItemFontWeight but with the
        /// FontStyle and TabFontStyle values.
        /// </summary>
        internal static FontStyle? GetGlobalToolItemFontStyle( FlexBaseToolItem toolitem )
        {
            FontStyle? styleOrWeight = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontStyle )
                    {
                        styleOrWeight = TallaTorUtil.GetFontStyle( temp.TabFontStyle );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontStyle )
                            styleOrWeight = TallaTorUtil.GetFontStyle( temp.TabFontStyle );
                    }
                }
                else if( toolitem.Parent is FlexMenu )
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontStyle )
                    {
                        styleOrWeight = TallaTorUtil.GetFontStyle( temp.TabFontStyle );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontStyle )
                            styleOrWeight = TallaTorUtil.GetFontStyle( temp.TabFontStyle );
                    }
                }
                else
                {
                    if( settings.ApplyToAll && null != settings.FontStyle )
                    {
                        styleOrWeight = TallaTorUtil.GetFontStyle( settings.FontStyle );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontStyle )
                            styleOrWeight = TallaTorUtil.GetFontStyle( settings.FontStyle );
                    }
                }
            }
            return styleOrWeight;
        }

        /// <summary>
        /// Container font family, following the same ApplyToAll-then-per-item rule as weight and
        /// style, with names converted through TallaTorUtil.GetFont.
        /// </summary>
        internal static FontFamily GetGlobalToolItemFont( FlexBaseToolItem toolitem )
        {
            FontFamily font = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFont )
                    {
                        font = TallaTorUtil.GetFont( temp.TabFont );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.Font )
                            font = TallaTorUtil.GetFont( temp.TabFont );
                    }
                }
                else if( toolitem.Parent is FlexMenu )
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFont )
                    {
                        font = TallaTorUtil.GetFont( temp.TabFont );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.Font )
                            font = TallaTorUtil.GetFont( temp.TabFont );
                    }
                }
                else
                {
                    if( settings.ApplyToAll && null != settings.Font )
                    {
                        font = TallaTorUtil.GetFont( settings.Font );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.Font )
                            font = TallaTorUtil.GetFont( settings.Font );
                    }
                }
            }
            return font;
        }

        /// <summary>
        /// Container font colour by the same rule. Colour names are turned into Color values by
        /// TallaTorUtil.GetColorByName.
        /// </summary>
        internal static System.Windows.Media.Color? GetGlobalToolItemFontColor( FlexBaseToolItem toolitem )
        {
            System.Windows.Media.Color? fontcolor = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontColor )
                    {
                        fontcolor = TallaTorUtil.GetColorByName( temp.TabFontColor );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontcolor = TallaTorUtil.GetColorByName( temp.TabFontColor );
                    }
                }
                else if( toolitem.Parent is FlexMenu )
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontColor )
                    {
                        fontcolor = TallaTorUtil.GetColorByName( temp.TabFontColor );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontcolor = TallaTorUtil.GetColorByName( temp.TabFontColor );
                    }
                }
                else
                {
                    if( settings.ApplyToAll && null != settings.FontColor )
                    {
                        fontcolor = TallaTorUtil.GetColorByName( settings.FontColor );
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontcolor = TallaTorUtil.GetColorByName( settings.FontColor );
                    }
                }
            }
            return fontcolor;
        }

        /// <summary>
        /// Returns the container's ready-made brush under the same rule as the font colour.
        /// Presence is judged by the colour strings, not by the brush itself.
        /// </summary>
        internal static Brush GetGlobalToolItemFontBrush( FlexBaseToolItem toolitem )
        {
            Brush fontBrush = null;
            ContainerType toolcontainerType = GetContainerType( toolitem );
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( toolcontainerType, ref settings ) )
            {
                if( toolitem.Parent is FlexRibbonMenu )
                {
                    RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                    // Example: ApplyToAll with TabFontColor set returns TabFontBrush as stored,
                    // whatever that brush holds.
                    if( settings.ApplyToAll && null != temp.TabFontColor )
                    {
                        fontBrush = temp.TabFontBrush;
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontBrush = temp.TabFontBrush;
                    }
                }
                else if( toolitem.Parent is FlexMenu )
                {
                    MenuContainersSettings temp = settings as MenuContainersSettings;
                    if( settings.ApplyToAll && null != temp.TabFontColor )
                    {
                        fontBrush = temp.TabFontBrush;
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontBrush = temp.TabFontBrush;
                    }
                }
                else
                {
                    if( settings.ApplyToAll && null != settings.FontColor )
                    {
                        fontBrush = settings.FontBrush;
                    }
                    else
                    {
                        FlexToolBarBaseButton button = toolitem as FlexToolBarBaseButton;
                        FlexToolBarBaseButton originalButton = GetOriginalButton( button );
                        ToolItemCustomizationSettings toolItemCustomizationSetting = null;
                        if( !Settings.GetToolItemSettingByID( originalButton.ID, ref toolItemCustomizationSetting ) || null == toolItemCustomizationSetting.FontColor )
                            fontBrush = settings.FontBrush;
                    }
                }
            }
            return fontBrush;
        }

        /// <summary>
        /// Toolbar-wide font size for a container type, available only when the entry is
        /// ToolBarContainersSettings; any other settings type, or no entry, gives null.
        /// </summary>
        internal static double? GetGlobalToolBarFontSize( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                // An entry that exists but has no ToolBarFontSize yields 0, not null.
                return temp.ToolBarFontSize.GetValueOrDefault();
            }
            return null;
        }

        /// <summary>
        /// The same rule for the other toolbar values: with a ToolBarContainersSettings entry, the
        /// stored string is converted and returned; without one, null.
        /// </summary>
        internal static FontWeight? GetGlobalToolBarFontWeight( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                return TallaTorUtil.GetFontWeight( temp.ToolBarFontWeight );
            }
            return null;
        }
        internal static FontStyle? GetGlobalToolBarFontStyle( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                return TallaTorUtil.GetFontStyle(temp.ToolBarFontStyle);
            }
            return null;
        }
        internal static FontFamily GetGlobalToolBarFont( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                return TallaTorUtil.GetFont( temp.ToolBarFont );
            }
            return null;
        }
        internal static System.Windows.Media.Color? GetGlobalToolBarFontColor( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                return TallaTorUtil.GetColorByName(temp.ToolBarFontColor);
            }
            return null;
        }
        internal static Brush GetGlobalToolBarFontBrush( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is ToolBarContainersSettings )
            {
                ToolBarContainersSettings temp = settings as ToolBarContainersSettings;
                return temp.ToolBarFontBrush;
            }
            return null;
        }
        /// <summary>
        /// Ribbon category values come only from RibbonMenuContainersSettings entries; any other
        /// settings type, or no entry, gives null.
        /// </summary>
        internal static double? GetGlobalCategoryFontSize( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                // As for toolbars, an unset category font size comes back as 0 once the entry
                // exists.
                return temp.CategoryFontSize.GetValueOrDefault();
            }
            return null;
        }
        internal static FontWeight? GetGlobalCategoryFontWeight( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                return TallaTorUtil.GetFontWeight( temp.CategoryFontWeight );
            }
            return null;
        }
        internal static FontStyle? GetGlobalCategoryFontStyle( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                return TallaTorUtil.GetFontStyle( temp.CategoryFontStyle );
            }
            return null;
        }
        internal static FontFamily GetGlobalCategoryFont( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                return TallaTorUtil.GetFont( temp.CategoryFont );
            }
            return null;
        }
        internal static System.Windows.Media.Color? GetGlobalCategoryFontColor( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                return TallaTorUtil.GetColorByName( temp.CategoryFontColor );
            }
            return null;
        }
        internal static Brush GetGlobalCategoryFontBrush( ContainerType nContainerType )
        {
            ToolItemContainersSettings settings = null;
            if( null != Settings && Settings.GetToolItemContainerSettingByID( nContainerType, ref settings ) && settings is RibbonMenuContainersSettings )
            {
                RibbonMenuContainersSettings temp = settings as RibbonMenuContainersSettings;
                return temp.CategoryFontBrush;
            }
            return null;
        }
        #endregion //customizationManager

        #region customizationToolBarManager
        /// <summary>
        /// Forwards the toolbar settings lookup, and returns false without touching settings when
        /// no settings are loaded.
        /// </summary>
        internal static bool GetToolBarCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetToolBarCustomizationSettingByID( lID, ref settings );
        }
        /// <summary>
        /// Reports true whenever settings are loaded, whether or not an entry for the ID existed to
        /// be removed.
        /// </summary>
        internal static bool RemoveToolBarCustomizationSettingByID( long lID )
        {
            if( null == Settings )
                return false;
            Settings.RemoveToolBarCustomizationSettingByID( lID );
            return true;
        }
        #endregion//customizationToolBarManager

        #region customizationToolItemContainerManager
        /// <summary>
        /// The wrappers from here on share one pattern: no loaded settings means false for lookups
        /// and no action for changes; otherwise the call passes straight to the settings object.
        /// </summary>
        internal static bool GetToolItemContainerSettingByID( ContainerType nContainerType, ref ToolItemContainersSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetToolItemContainerSettingByID( nContainerType, ref settings );
        }

        internal static void AddToolBarCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddToolBarCustomizationSetting( ref newSettings );
        }

        internal static void RemoveToolItemContainerSettingByID( ContainerType nContainerType )
        {
            if( null == Settings )
                return;
            Settings.RemoveToolItemContainerSettingByID( nContainerType );
        }

        internal static void AddToolItemContainerSetting( ref ToolItemContainersSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddToolItemContainerSetting( ref newSettings );
        }


        internal static void AddCompositeCommandSetting( ref CompositeCommandsSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddCompositeCommandSetting( ref newSettings );
        }
        internal static void RemoveCompositeCommandSettingByID( long nID )
        {
            if( null == Settings )
                return;
            Settings.RemoveCompositeCommandSettingByID( nID );
        }
        internal static void RemoveToolItemSettingByID( long nID )
        {
            if( null == Settings )
                return;
            Settings.RemoveToolItemSettingByID( nID );
        }

        /// <summary>
        /// Context menu, flex menu, ribbon menu, category and strip lookups below all follow that
        /// pattern.
        /// </summary>
        internal static bool GetContextMenuCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetContextMenuCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddContextMenuCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddContextMenuCustomizationSetting( ref newSettings );
        }
        internal static bool GetFlexMenuCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetFlexMenuCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddFlexMenuCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddFlexMenuCustomizationSetting( ref newSettings );
        }

        internal static bool GetRibbonMenuCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetRibbonMenuCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddRibbonMenuCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddRibbonMenuCustomizationSetting( ref newSettings );
        }

        internal static bool GetCategoryCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetCategoryCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddCategoryCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddCategoryCustomizationSetting( ref newSettings );
        }

        internal static void RemoveCategoryCustomizationSettingByID( long lID )
        {
            if( null == Settings )
                return;
            Settings.RemoveCategoryCustomizationSettingByID( lID );
        }
        /// <summary>
        /// Unlike the neighbouring wrappers, the ribbon category, strip, panel and drop-down menu
        /// removals act on the MDI frame's own Settings object instead of the shared customization
        /// settings.
        /// </summary>
        internal static void RemoveRibbonCategorySettingByID( long lID )
        {
            if( null == TallaTorDockingManager.MDIParent.Settings )
                return;
            TallaTorDockingManager.MDIParent.Settings.RemoveRibbonCategorySettingByID( lID );
        }

        internal static bool GetStripCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetStripCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddStripCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddStripCustomizationSetting( ref newSettings );
        }

        internal static void RemoveStripCustomizationSettingByID( long lID )
        {
            if( null == Settings )
                return;
            Settings.RemoveStripCustomizationSettingByID( lID );
        }
        internal static void RemoveRibbonStripSettingByID( long lID )
        {
            if( null == TallaTorDockingManager.MDIParent.Settings )
                return;
            TallaTorDockingManager.MDIParent.Settings.RemoveRibbonStripSettingByID( lID );
        }
        internal static void RemoveRibbonPanelSettingByID( long lID )
        {
            if( null == TallaTorDockingManager.MDIParent.Settings )
                return;
            TallaTorDockingManager.MDIParent.Settings.RemoveRibbonPanelSettingByID( lID );
        }

        internal static void RemoveDropDownMenuSettingByID( long lID )
        {
            if( null == TallaTorDockingManager.MDIParent.Settings )
                return;
            TallaTorDockingManager.MDIParent.Settings.RemoveDropDownMenuSettingByID( lID );
        }

        /// <summary>
        /// Records a new customization container in the shared settings;
        /// CreateCustomizationContainer calls it before building the item.
        /// </summary>
        internal static void AddCustomizationContainerSetting( ref CustomizationContainerSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddCustomizationContainerSetting( ref newSettings );
        }

        /// <summary>
        /// Containers are identified by ID together with type, so the same number under two types
        /// names two different entries.
        /// </summary>
        internal static bool GetCustomizationContainerSettingByID( long lID, TOOLCONTAINER_TYPEID nTypeID, ref CustomizationContainerSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetCustomizationContainerSettingByID( lID, nTypeID, ref settings );
        }

        internal static void RemoveCustomizationContainerSettingByID( long nID, TOOLCONTAINER_TYPEID nTypeID )
        {
            if( null == Settings )
                return;
            Settings.RemoveCustomizationContainerSettingByID( nID, nTypeID );
        }
        /// <summary>
        /// Creates a brand-new customization container: it takes a fresh ID, records its settings,
        /// then builds the live item for it.
        /// </summary>
        internal static FlexBaseToolItem CreateCustomizationContainer( TOOLCONTAINER_TYPEID nTypeID )
        {
            CustomizationContainerSettings newSettings = new CustomizationContainerSettings();
            // Ribbon categories and ribbon strips draw IDs from their own counters; every other
            // type uses the customization command counter.
            switch( nTypeID )
            {
                case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY:
                    newSettings.ID = TallaTor.SystemManager.FlexParameters.GetNextRibbonMenuCategoryID();
                    break;
                case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP:
                    newSettings.ID = TallaTor.SystemManager.FlexParameters.GetNextRibbonMenuStripID();
                    break;
                default:
                    newSettings.ID = TallaTor.SystemManager.FlexParameters.GetNextCustomizationCommandID();
                    break;
            }
            
            newSettings.TypeID = nTypeID;
            // The settings entry is recorded before the item is built, so the item exists only
            // with a saved entry behind it.
            AddCustomizationContainerSetting( ref newSettings );
            // Example: asking for a SUBMENU takes the next customization command ID, records {ID,
            // SUBMENU} and returns a FlexMenuItem marked as a submenu.
            FlexBaseToolItem toolitem = CreateCustomizationContainer( newSettings.ID, nTypeID );
            return toolitem;
        }

        /// <summary>
        /// Builds the live item for an existing container ID and type. Drop-down, split and submenu
        /// items are marked as submenus; tab, category and strip are built as they come.
        /// </summary>
        internal static FlexBaseToolItem CreateCustomizationContainer( long nID, TOOLCONTAINER_TYPEID nTypeID )
        {
            FlexBaseToolItem toolitem = null;
            switch( nTypeID )
            {
                // FlexToolBarDropDownButton, FlexToolBarSplitButton and FlexMenuItem are each
                // accessed as BaseDropDownButton to set IsSubMenu.
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON:
                    toolitem = new FlexToolBarDropDownButton();
                    BaseDropDownButton dropdownButton = toolitem as BaseDropDownButton;
                    dropdownButton.IsSubMenu = true;
                    break;
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:
                    toolitem = new FlexToolBarSplitButton();
                    BaseDropDownButton splitButton = toolitem as BaseDropDownButton;
                    splitButton.IsSubMenu = true;
                    break;
                case TOOLCONTAINER_TYPEID.SUBMENU:
                    toolitem = new FlexMenuItem();
                    BaseDropDownButton subMenu = toolitem as BaseDropDownButton;
                    subMenu.IsSubMenu = true;
                    break;
                case TOOLCONTAINER_TYPEID.RIBBONMENUTAB:
                    toolitem = new FlexRibbonMenuTab();
                    break;
                case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY:
                    toolitem = new FlexRibbonCategory();
                    break;
                case TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP:
                    toolitem = new FlexRibbonStrip();
                    break;
                // Types with no case return null before any ID is assigned.
                default:
                    return null;
            }
            // The ID is assigned here, after construction, so each constructor runs without it.
            toolitem.ID = nID;
            // While customizing, new items other than categories and strips start disabled but are
            // recorded as enabled, so leaving the mode turns them on.
            if( CustomizationMode && nTypeID != TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY && nTypeID != TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP )
            {
                toolitem.IsEnabled = false;
                AddToolItemEnableStatus( toolitem.ID, true );
            }
            return toolitem;
        }
        #endregion//customizationToolItemContainerManager

        #region delegate
        /// <summary>
        /// Raised for text changes of registered tool items only; sender and args are passed
        /// through unchanged.
        /// </summary>
        internal static event NameChangedEventHandler ToolItemTextChangedEvent;
        /// <summary>
        /// Filters text change notifications: only a FlexToolBarBaseButton that is itself a value
        /// in the tool item registry is forwarded.
        /// </summary>
        internal static void ToolItemTextChanged( object sender, ItemChangedEventArgs e )
        {
            if( null == sender || !( sender is FlexToolBarBaseButton ) )
                return;
            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;
            // The match is by instance, not by ID, so an evicted button that shares an ID with a
            // registered one is not forwarded.
            if( !m_lsToolItems.ContainsValue( button ) )
                return;

            if( null != ToolItemTextChangedEvent )
                ToolItemTextChangedEvent( sender, e );
        }

        /// <summary>
        /// Icon change counterpart of ToolItemTextChangedEvent, filtered the same way by
        /// ToolItemIconChanged.
        /// </summary>
        internal static event IconChangedEventHandler ToolItemIconChangedEvent;
        internal static void ToolItemIconChanged( object sender, ItemChangedEventArgs e )
        {
            if( null == sender || !( sender is FlexToolBarBaseButton ) )
                return;
            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;
            if( !m_lsToolItems.ContainsValue( button ) )
                return;

            if( null != ToolItemIconChangedEvent )
                ToolItemIconChangedEvent( sender, e );
        }
        #endregion//delegate

        /// <summary>
        /// Task button and task group settings follow the same null-settings wrapper pattern as the
        /// container settings above.
        /// </summary>
        internal static bool GetTaskButtonCustomizationSettingByID( long lID, ref TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetTaskButtonCustomizationSettingByID( lID, ref settings );
        }

        internal static void AddTaskButtonCustomizationSetting( ref TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddTaskButtonCustomizationSetting( ref newSettings );
        }

        internal static void RemoveTaskButtonCustomizationSettingByID( long lID )
        {
            if( null == Settings )
                return;
            Settings.RemoveTaskButtonCustomizationSettingByID( lID );
        }

        internal static void AddTaskGroupCustomizationSetting( ref TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings newSettings )
        {
            if( null == Settings )
                return;
            Settings.AddTaskGroupCustomizationSetting( ref newSettings );
        }

        internal static bool GetTaskGroupCustomizationSettingByID( long lID, ref TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings )
        {
            if( null == Settings )
                return false;
            return Settings.GetTaskGroupCustomizationSettingByID( lID, ref settings );
        }

        /// <summary>
        /// Like the toolbar removal, returns true whenever settings are loaded, whether or not the
        /// ID had an entry.
        /// </summary>
        internal static bool RemoveTaskGroupCustomizationSettingByID( long lID )
        {
            if( null == Settings )
                return false;
            Settings.RemoveTaskGroupCustomizationSettingByID( lID );
            return true;
        }

        #region RibbonStrip
        /// <summary>
        /// Ribbon strips by ID. The next two regions repeat this layout for panels and categories.
        /// </summary>
        static Dictionary<long, FlexRibbonStrip> m_lsRibbonStrips = new Dictionary<long, FlexRibbonStrip>();
        internal static Dictionary<long, FlexRibbonStrip> RibbonStrips
        {
            get
            {
                return m_lsRibbonStrips;
            }
        }

        /// <summary>
        /// Ignores null, ID -1 and an instance already registered. Another strip under the same ID
        /// is replaced without notice.
        /// </summary>
        internal static void AddRibbonStrip( FlexRibbonStrip strip )
        {
            if( null == strip || -1 == strip.ID )
                return;

            if( m_lsRibbonStrips.ContainsValue( strip ) )
                return;

            FlexRibbonStrip tempStrip;
            if( m_lsRibbonStrips.TryGetValue( strip.ID, out tempStrip ) )
            {
                m_lsRibbonStrips.Remove( strip.ID );
                tempStrip = null;
            }

            if( m_lsRibbonStrips.ContainsValue( strip ) )
                return;

            m_lsRibbonStrips.Add( strip.ID, strip );
        }

        internal static void RemoveRibbonStrip( FlexRibbonStrip strip )
        {
            if( null == strip || -1 == strip.ID )
                return;
            m_lsRibbonStrips.Remove( strip.ID );
        }

        internal static void RemoveRibbonStrip( long lID )
        {
            if( -1 == lID )
                return;
            m_lsRibbonStrips.Remove( lID );
        }
        /// <summary>
        /// False and a null strip for -1 or an unregistered ID.
        /// </summary>
        public static bool GetRibbonStrip( long lID, out FlexRibbonStrip strip )
        {
            if( -1 == lID )
            {
                strip = null;
                return false;
            }
            return m_lsRibbonStrips.TryGetValue( lID, out strip );
        }
        #endregion //RibbonStrip

        #region RibbonPanel
        /// <summary>
        /// Ribbon panels by ID. As with RibbonStrips, the property below exposes the live
        /// dictionary.
        /// </summary>
        static Dictionary<long, FlexRibbonPanel> m_lsRibbonPanels = new Dictionary<long, FlexRibbonPanel>();
        internal static Dictionary<long, FlexRibbonPanel> RibbonPanels
        {
            get
            {
                return m_lsRibbonPanels;
            }
        }

        /// <summary>
        /// Same rules as AddRibbonStrip: the newest instance for an ID replaces the old one
        /// quietly.
        /// </summary>
        internal static void AddRibbonPanel( FlexRibbonPanel panel )
        {
            if( null == panel || -1 == panel.ID )
                return;

            if( m_lsRibbonPanels.ContainsValue( panel ) )
                return;

            FlexRibbonPanel tempPanel;
            if( m_lsRibbonPanels.TryGetValue( panel.ID, out tempPanel ) )
            {
                m_lsRibbonPanels.Remove( panel.ID );
                tempPanel = null;
            }

            if( m_lsRibbonPanels.ContainsValue( panel ) )
                return;

            m_lsRibbonPanels.Add( panel.ID, panel );
        }

        internal static void RemoveRibbonPanel( FlexRibbonPanel panel )
        {
            if( null == panel || -1 == panel.ID )
                return;
            m_lsRibbonPanels.Remove( panel.ID );
        }

        internal static void RemoveRibbonPanel( long lID )
        {
            if( -1 == lID )
                return;
            m_lsRibbonPanels.Remove( lID );
        }
        public static bool GetRibbonPanel( long lID, out FlexRibbonPanel panel )
        {
            if( -1 == lID )
            {
                panel = null;
                return false;
            }
            return m_lsRibbonPanels.TryGetValue( lID, out panel );
        }
        #endregion //RibbonPanel

        #region RibbonCategory
        /// <summary>
        /// Ribbon categories by ID, with the same live-dictionary exposure as strips and panels.
        /// </summary>
        static Dictionary<long, FlexRibbonCategory> m_lsRibbonCategories = new Dictionary<long, FlexRibbonCategory>();
        internal static Dictionary<long, FlexRibbonCategory> RibbonCategories
        {
            get
            {
                return m_lsRibbonCategories;
            }
        }

        /// <summary>
        /// Same registration rules as strips and panels; a replaced category is only dropped from
        /// the registry.
        /// </summary>
        internal static void AddRibbonCategory( FlexRibbonCategory category )
        {
            if( null == category || -1 == category.ID )
                return;

            if( m_lsRibbonCategories.ContainsValue( category ) )
                return;

            FlexRibbonCategory tempCategory;
            if( m_lsRibbonCategories.TryGetValue( category.ID, out tempCategory ) )
            {
                m_lsRibbonCategories.Remove( category.ID );
                tempCategory = null;
            }

            if( m_lsRibbonCategories.ContainsValue( category ) )
                return;

            m_lsRibbonCategories.Add( category.ID, category );
        }

        internal static void RemoveRibbonCategory( FlexRibbonCategory category )
        {
            if( null == category || -1 == category.ID )
                return;
            m_lsRibbonCategories.Remove( @category.ID );
        }

        internal static void RemoveRibbonCategory( long lID )
        {
            if( -1 == lID )
                return;
            m_lsRibbonCategories.Remove( lID );
        }
        public static bool GetRibbonCategory( long lID, out FlexRibbonCategory category )
        {
            if( -1 == lID )
            {
                category = null;
                return false;
            }
            return m_lsRibbonCategories.TryGetValue( lID, out category );
        }
        #endregion //RibbonCategory

        /// <summary>
        /// Resets every registered tool item that has a saved settings entry to that entry's
        /// Default* values. Without loaded settings nothing changes.
        /// </summary>
        internal static void RestoreAllToolItemsToDefaultSettings()
        {
            if( null == Settings )
                return;

            // Driven by the saved entries, not by the registry, so registered items without an
            // entry are left untouched.
            foreach( ToolItemCustomizationSettings setting in Settings.ToolItemCustomizationSettings )
            {
                FlexToolBarBaseButton button;
                // Entries whose ID has no registered button are skipped. Lookup is by the entry's
                // ID, so only the button stored under that ID is reset.
                if( GetToolItem(setting.ID,out button) )
                {
                    UpdateToolItem( button, setting, true );
                }
            }
        }
    }
}
