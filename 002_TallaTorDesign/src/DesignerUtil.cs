/*
 * Holds static design-time helpers, built on the Microsoft.Windows.Design model API, for a family
 * of toolbar, menu, ribbon and task controls. One read-only table pairs each addable item ID with
 * its display text. The CreateAddItemListFor methods fill a combo box with the texts allowed under
 * one kind of container, GetItemID maps a chosen text back to its ID, and CreateItem turns that ID
 * into a new ModelItem in the given EditingContext. The hit-test methods walk a model item
 * collection and use a mouse event's position to find which attached submenu or ribbon panel was
 * clicked. The remaining helpers find the ModelItem wrapping an element, prune non-TallaTor items,
 * put one element on top by ZIndex, refresh a drop-down's button and compute a view's arrange
 * size.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using System.Windows.Threading;
using System.Resources;
using TallaTor;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Metadata;
using Microsoft.Windows.Design.Services;
 
namespace TallaTor.Design
{
    public static  class DesignerUtil
    {
        /// <summary>
        /// Both lookups below scan this table in array order. Each ID and each text appears once,
        /// so the lookups are unambiguous in both directions. SUBMENU, RIBBONMENUPANEL, TASKSGROUP
        /// and UNKNOWN have no entry, so GetItemName returns null for them. Every ID the list
        /// builders use does have an entry.
        /// </summary>
        internal static readonly ItemID_Name[] m_lsItemID_Name = new ItemID_Name[]
        {
            new ItemID_Name( ITEM_TYPE_ID.BUTTON, "Add a button" ),
            new ItemID_Name( ITEM_TYPE_ID.COMBOBOX, "Add a combobox" ),
            new ItemID_Name( ITEM_TYPE_ID.DROPDOWNBUTTON, "Add a dropdownbutton" ),
            new ItemID_Name( ITEM_TYPE_ID.SPLITBUTTON, "Add a splitbutton" ),
            new ItemID_Name( ITEM_TYPE_ID.MENUITEM, "Add a menuitem" ),
            new ItemID_Name( ITEM_TYPE_ID.SEPARATOR, "Add a separator" ),
            new ItemID_Name( ITEM_TYPE_ID.LABEL, "Add a label" ),
            new ItemID_Name( ITEM_TYPE_ID.SLIDER, "Add a slider" ),
            new ItemID_Name( ITEM_TYPE_ID.TEXTBOX, "Add a textbox" ),
            new ItemID_Name( ITEM_TYPE_ID.RIBBONMENUTAB, "Add a tab" ),
            new ItemID_Name( ITEM_TYPE_ID.RIBBONMENUCATEGORY, "Add a category" ),
            new ItemID_Name( ITEM_TYPE_ID.RIBBONMENUSTRIP, "Add a strip" ),
            new ItemID_Name( ITEM_TYPE_ID.SMALL_TASKBUTTON, "Add a small size taskbutton" ),
            new ItemID_Name( ITEM_TYPE_ID.VERTICAL_MEDIUM_TASKBUTTON, "Add a vertical medium size taskbutton" ),
            new ItemID_Name( ITEM_TYPE_ID.HORIZONAL_MEDIUM_TASKBUTTON, "Add a horizontal medium size taskbutton" ),
            new ItemID_Name( ITEM_TYPE_ID.LARGE_TASKBUTTON, "Add a large size taskbutton" ),
        };
        /// <summary>
        /// Each CreateAddItemListFor method appends to the combo box's existing Items without
        /// clearing them, so calling one twice on the same combo box lists every text twice. The
        /// texts come from the table, which lets GetItemID turn a selected entry back into its ID.
        /// </summary>
        public static void CreateAddItemListForDropDownButton( ComboBox combobox )
        {
            string   s = GetItemName( ITEM_TYPE_ID.COMBOBOX );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.MENUITEM );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SEPARATOR );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SLIDER );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.TEXTBOX );
            combobox.Items.Add( s );
        }


        /// <summary>
        /// A strip offers seven kinds of item: button, combobox, dropdownbutton, label, slider,
        /// splitbutton and textbox. This is the same set, in the same order, that
        /// CreateAddItemListForToolBar produces.
        /// </summary>
        public static void CreateAddItemListForRibbonStrip( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.BUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.COMBOBOX );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.DROPDOWNBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.LABEL );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SLIDER );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SPLITBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.TEXTBOX );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// A category offers only strips. Together with the panel and tab lists, which offer only
        /// categories, this gives the chain tab or panel, then category, then strip, then the
        /// strip's seven item kinds.
        /// </summary>
        public static void CreateAddItemListForRibbonCategory( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.RIBBONMENUSTRIP );
            combobox.Items.Add( s );

        }

        public static void CreateAddItemListForRibbonPanel( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.RIBBONMENUCATEGORY );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// Same single entry as the ribbon panel list: a tab can only receive a category directly.
        /// </summary>
        public static void CreateAddItemListForRibbonMenuTab( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.RIBBONMENUCATEGORY );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// At the ribbon menu's own level, tabs appear next to combobox, slider and textbox
        /// entries. Categories are reached only through a tab or panel.
        /// </summary>
        public static void CreateAddItemListForRibbonMenu( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.COMBOBOX );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.RIBBONMENUTAB );
            combobox.Items.Add( s );


            s = GetItemName( ITEM_TYPE_ID.SLIDER );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.TEXTBOX );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// Unlike the drop-down button list, this one has no separator entry.
        /// </summary>
        public static void CreateAddItemListForMenu( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.COMBOBOX );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.MENUITEM );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SLIDER );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.TEXTBOX );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// Toolbar items are appended in the same order as for a ribbon strip, so both combo boxes
        /// show identical lists.
        /// </summary>
        public static void CreateAddItemListForToolBar( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.BUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.COMBOBOX );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.DROPDOWNBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.LABEL );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SLIDER );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.SPLITBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.TEXTBOX );
            combobox.Items.Add( s );
        }

        /// <summary>
        /// Lists the four task button sizes. CreateItem maps all four of them to the same
        /// TaskButton creation.
        /// </summary>
        public static void CreateAddItemListForTaskGroup( ComboBox combobox )
        {
            string s = GetItemName( ITEM_TYPE_ID.SMALL_TASKBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.VERTICAL_MEDIUM_TASKBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.HORIZONAL_MEDIUM_TASKBUTTON );
            combobox.Items.Add( s );

            s = GetItemName( ITEM_TYPE_ID.LARGE_TASKBUTTON );
            combobox.Items.Add( s );

        }


        /// <summary>
        /// Linear search that returns the text of the first entry whose ID matches. For example,
        /// ITEM_TYPE_ID.SLIDER gives "Add a slider".
        /// </summary>
        public static string GetItemName( ITEM_TYPE_ID nID )
        {
            foreach ( ItemID_Name itemName in m_lsItemID_Name )
            {
                if ( nID == itemName.m_ID )
                {
                    return itemName.m_csName;
                }
            }
            // Reached only for IDs with no table entry, such as SUBMENU or UNKNOWN. Callers that
            // add the result to a list get null.
            return null;
        }

        /// <summary>
        /// Reverse of GetItemName. The name must match a table text exactly, including case, so
        /// "add a slider" falls through to UNKNOWN. A null csName throws NullReferenceException on
        /// the CompareTo call.
        /// </summary>
        public static ITEM_TYPE_ID GetItemID( string csName )
        {
            foreach ( ItemID_Name itemName in m_lsItemID_Name )
            {
                // CompareTo returns 0 only when the two strings compare equal, which for these
                // texts means an exact match.
                if ( csName.CompareTo( itemName.m_csName ) == 0 )
                    return itemName.m_ID;
            }
            // UNKNOWN is what CreateItem's default case turns into a null ModelItem. A name that
            // is not in the table therefore ends as null rather than as an exception.
            return ITEM_TYPE_ID.UNKNOWN;
        }


        /// <summary>
        /// Dispatches on the ID to one Create method per control type. Each of those returns null
        /// when context is null, so a null result means either an unhandled ID or a missing
        /// context. SUBMENU, RIBBONMENUPANEL and TASKSGROUP are handled here even though they have
        /// no display text.
        /// </summary>
        static internal ModelItem CreateItem( ITEM_TYPE_ID nID, EditingContext context )
        {
            switch ( nID )
            {
                case ITEM_TYPE_ID.BUTTON:
                    {
                        return CreateButton( context );
                    }
                case ITEM_TYPE_ID.COMBOBOX:
                    {
                        return CreateComboBox( context );
                    }
                case ITEM_TYPE_ID.DROPDOWNBUTTON:
                    {
                        return CreateDropDownButton( context );
                    }
                case ITEM_TYPE_ID.SPLITBUTTON:
                    {
                        return CreateSplitButton( context );
                    }
                case ITEM_TYPE_ID.MENUITEM:
                    {
                        return CreateMenuItem( context );
                    }
                case ITEM_TYPE_ID.SEPARATOR:
                    {
                        return CreateSeparator( context );
                    }
                case ITEM_TYPE_ID.SLIDER:
                    {
                        return CreateSlider( context );
                    }
                case ITEM_TYPE_ID.TEXTBOX:
                    {
                        return CreateTextBox( context );
                    }
                case ITEM_TYPE_ID.SUBMENU:
                    {
                        return CreateSubMenu( context );
                    }
                case ITEM_TYPE_ID.RIBBONMENUTAB:
                    {
                        return CreateRibbonMenuTab( context );
                    }
                case ITEM_TYPE_ID.RIBBONMENUPANEL:
                    {
                        return CreateRibbonMenuPanel( context );
                    }
                case ITEM_TYPE_ID.RIBBONMENUCATEGORY:
                    {
                        return CreateRibbonMenuCategory( context );
                    }
                case ITEM_TYPE_ID.RIBBONMENUSTRIP:
                    {
                        return CreateRibbonMenuStrip( context );
                    }
                case ITEM_TYPE_ID.LABEL:
                    {
                        return CreateLabel( context );
                    }
                case ITEM_TYPE_ID.TASKSGROUP:
                    {
                        return CreateTaskGroup( context );
                    }
                // All four task button sizes fall through to one call. The size chosen in the
                // combo box is not passed to CreateTaskButton, so each of them yields a ModelItem
                // for a TaskButton created the same way.
                case ITEM_TYPE_ID.SMALL_TASKBUTTON:
                case ITEM_TYPE_ID.VERTICAL_MEDIUM_TASKBUTTON:
                case ITEM_TYPE_ID.HORIZONAL_MEDIUM_TASKBUTTON:
                case ITEM_TYPE_ID.LARGE_TASKBUTTON:
                    {
                        return CreateTaskButton( context );
                    }
                // Covers UNKNOWN and any other ID without a case, and returns null instead of
                // throwing.
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Every Create method below follows one pattern: a null context gives null, and otherwise
        /// ModelFactory.CreateItem makes a new ModelItem for the named control type within that
        /// editing context. Only the type argument differs between them.
        /// </summary>
        static internal ModelItem CreateTaskButton( EditingContext context )
        {
            if ( context == null )
                return null;

            // The returned item is created but not yet placed in any parent collection. The caller
            // has to add it where it belongs.
            ModelItem item = ModelFactory.CreateItem( context, typeof( TaskButton ) );
            return item;

        }

        static internal ModelItem CreateButton( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarButton ) );
            return item;


        }

        static internal ModelItem CreateLabel( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexLabel ) );
            return item;


        }

        static internal ModelItem CreateTaskGroup( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( TaskGroup ) );
            return item;


        }

        static internal ModelItem CreateComboBox( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarComboBox ) );
            return item;


        }

        static internal ModelItem CreateDropDownButton( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarDropDownButton ) );
            return item;
        }

        static internal ModelItem CreateSplitButton( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarSplitButton ) );
            return item;
        }

        static internal ModelItem CreateMenuItem( EditingContext context )
        {
            if ( context == null )
                return null;


            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexMenuItem ) );
            return item;
        }

        static internal ModelItem CreateSeparator( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexSeparator ) );
            return item;


        }

        static internal ModelItem CreateSlider( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarSlider ) );
            return item;

        }

        static internal ModelItem CreateTextBox( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexToolBarTextBox ) );
            return item;
        }

        static internal ModelItem CreateSubMenu( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexSubMenu ) );
            return item;
        }


        static internal ModelItem CreateRibbonMenuTab( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexRibbonMenuTab ) );
            return item;
        }


        static internal ModelItem CreateRibbonMenuPanel( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexRibbonPanel ) );
            return item;
        }

        static internal ModelItem CreateRibbonMenuCategory( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexRibbonCategory ) );
            return item;
        }

        static internal ModelItem CreateRibbonMenuStrip( EditingContext context )
        {
            if ( context == null )
                return null;

            ModelItem item = ModelFactory.CreateItem( context, typeof( FlexRibbonStrip ) );
            return item;
        }


        /// <summary>
        /// Walks one level of model items looking for a FlexToolBarBaseButton under the mouse.
        /// Buttons outside the pointer may lead a level down, into their attached submenu. The
        /// result is a submenu object or null, and the loop stops at the first button that settles
        /// the answer. Items whose value is not a FlexToolBarBaseButton are skipped.
        /// </summary>
        static internal object HitTestModelItemForFlexMenu( ModelItemCollection collection, MouseButtonEventArgs e )
        {
            if ( collection == null )
                return null;

            object ret = null;
            foreach ( ModelItem item in collection )
            {
                // At the top of each pass ret is still null, because every path that sets ret also
                // leaves the loop.
                if ( item.GetCurrentValue() is FlexToolBarBaseButton )
                {
                    FlexToolBarBaseButton button = item.GetCurrentValue() as FlexToolBarBaseButton;
                    Point pos = e.GetPosition( button );

                    // The hit rectangle is built from the button's Width and Height in its own
                    // coordinates, with e.GetPosition giving the pointer relative to that button.
                    // For example, a 60x20 button contains the position (30, 10) but not (70, 10).
                    Rect rect = new Rect( 0, 0, button.Width, button.Height );

                    if ( rect.Contains( pos ) )
                    {
                        // A hit on a drop-down button whose SubMenu currently has a parent returns
                        // that SubMenu. A hit on a button whose SubMenu is not attached goes on to
                        // the check below.
                        if ( button is BaseDropDownButton )
                        {
                            BaseDropDownButton dropdownMenu = button as BaseDropDownButton;
                            if ( dropdownMenu.SubMenu != null && dropdownMenu.SubMenu.Parent != null )
                            {
                                ret = dropdownMenu.SubMenu;
                                break;
                            }
                        }
                        // For a hit on a button that is not an attached drop-down, the answer
                        // depends on the model parent. If that parent's value is a FlexSubMenu,
                        // the submenu holding the clicked button is returned. If it is not, the
                        // result is null. The search stops in both cases, because the click has
                        // been resolved.
                        if ( ret == null )
                        {
                            // if item's parent is submenu,return the submenu 
                            if ( item.Parent.GetCurrentValue() is FlexSubMenu )
                            {
                                ret = item.Parent.GetCurrentValue() as FlexSubMenu;
                            }
                            else			// not in submenu							
                            {
                                ret = null;					// return null
                            }
                            break;
                        }
                    }
                    else
                    {
                        //recursion
                        if ( ret == null && button is BaseDropDownButton && item.Properties.Find( "Children" ) != null )
                        {
                            // Only a drop-down button missed by the pointer is searched further.
                            // Its Children model collection is expected to hold its submenu.
                            ModelItemCollection tmpCol = item.Properties["Children"].Collection;
                            // The submenu is searched only when Children holds exactly one item.
                            // Drop-downs with zero or several model children are not descended
                            // into.
                            if ( tmpCol.Count == 1 )
                            {
                                ModelItem tmpCollection = tmpCol[ 0 ];
                                if ( tmpCollection.GetCurrentValue() is FlexSubMenu )
                                {
                                    FlexSubMenu tmpMenu = tmpCollection.GetCurrentValue() as FlexSubMenu;
                                    // A submenu with no parent is treated as closed, so nothing
                                    // inside it can be hit.
                                    if ( tmpMenu.Parent != null )
                                    {
                                        ModelItemCollection childrenCollection = tmpCollection.Properties["Children"].Collection;
                                        // The recursion repeats the whole test on the submenu's
                                        // own buttons. A click on a nested button therefore
                                        // resolves to the deepest submenu containing it, however
                                        // many levels down.
                                        ret = DesignerUtil.HitTestModelItemForFlexMenu( childrenCollection, e );
                                        // If no button inside was hit, the click still counts for
                                        // this submenu when it lands within the submenu's own
                                        // Width by Height rectangle, for example on its border or
                                        // empty area.
                                        if ( ret == null )
                                        {
                                            pos = e.GetPosition( tmpMenu );
                                            Rect tmpRect = new Rect( 0, 0, tmpMenu.Width, tmpMenu.Height );
                                            if ( tmpRect.Contains( pos ) )
                                            {
                                                ret = tmpMenu;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Stops at the first submenu found. Otherwise the loop moves on to the
                        // next sibling button.
                        if ( ret != null )
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Ribbon version of the menu hit test. Here the only results are a FlexRibbonPanel, a
        /// tab's RibbonPanel or null. It searches one level only: a tab's panel is tested against
        /// its own bounds, and the buttons inside it are not searched.
        /// </summary>
        static internal object HitTestModelItemForFlexRibbonMenu( ModelItemCollection collection, MouseButtonEventArgs e )
        {
            if ( collection == null )
                return null;

            object ret = null;
            foreach ( ModelItem item in collection )
            {
                if ( item.GetCurrentValue() is FlexToolBarBaseButton )
                {
                    FlexToolBarBaseButton button = item.GetCurrentValue() as FlexToolBarBaseButton;
                    Point pos = e.GetPosition( button );

                    Rect rect = new Rect( 0, 0, button.Width, button.Height );

                    if ( rect.Contains( pos ) )
                    {
                        // A hit on a tab whose RibbonPanel is attached to a parent returns that
                        // panel.
                        if ( button is FlexRibbonMenuTab )				// in Tab
                        {
                            FlexRibbonMenuTab tabItem = button as FlexRibbonMenuTab;
                            if ( tabItem.RibbonPanel != null && tabItem.RibbonPanel.Parent != null )
                            {
                                ret = tabItem.RibbonPanel;
                                break;
                            }
                        }
                        // Any other hit on a button ends the search with null. Unlike the menu
                        // version, the model parent is not consulted.
                        break;
                    }
                    else
                    {
                        //recursion
                        if ( ret == null && button is FlexRibbonMenuTab && item.Properties.Find( "Children" ) != null )
                        {
                            // As in the menu hit test, a tab missed by the pointer is searched
                            // further only when its Children holds exactly one item, that item is
                            // a FlexRibbonPanel, and the panel has a parent.
                            ModelItemCollection tmpCol = item.Properties[ "Children" ].Collection;
                            if ( tmpCol.Count == 1 )
                            {
                                ModelItem tmpCollection = tmpCol[ 0 ];
                                if ( tmpCollection.GetCurrentValue() is FlexRibbonPanel )
                                {
                                    FlexRibbonPanel tmpMenu = tmpCollection.GetCurrentValue() as FlexRibbonPanel;
                                    if ( tmpMenu.Parent != null )
                                    {
                                        // The pointer position is measured relative to the panel,
                                        // and the panel is returned when the position falls inside
                                        // its Width by Height rectangle.
                                        pos = e.GetPosition( tmpMenu );
                                        Rect tmpRect = new Rect( 0, 0, tmpMenu.Width, tmpMenu.Height );
                                        if ( tmpRect.Contains( pos ) )
                                        {
                                            ret = tmpMenu;
                                        }
                                    }
                                }
                            }
                        }
                        if ( ret != null )
                            break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes, in place, every non-null item whose current value fails
        /// TallaTorUtil.IsTallaTorClassType. The collection must not be null, since its Count is
        /// read without a check.
        /// </summary>
        static internal void DeleteAllNonTallaTorItems( ModelItemCollection collection )
        {
            int nCount = collection.Count;

            // The loop runs from the last index down to 0, so each removal shifts only items
            // already visited. For example, with three items where indexes 1 and 2 fail the check,
            // index 2 is removed first and then index 1, and index 0 is never skipped.
            for ( int i = nCount - 1; i >= 0; i-- )
            {
                ModelItem item = collection[ i ];
                // Null entries are left in place; only non-null values whose class type the
                // TallaTorUtil check rejects are removed.
                if ( item != null )
                {
                    object objCurrentValue = item.GetCurrentValue();
                    if ( !TallaTorUtil.IsTallaTorClassType( objCurrentValue ) )
                    {
                        collection.Remove( item );
                    }
                }
            }

        }

        /// <summary>
        /// Acts only when the item's value is a FrameworkElement whose logical Parent is a Panel.
        /// It then reorders that panel's Children. Any other item, including null, is left as it
        /// is.
        /// </summary>
        static internal void BringToFront( ModelItem item )
        {
            if ( item == null )
                return;

            FrameworkElement element = item.GetCurrentValue() as FrameworkElement;
            if ( element != null && element.Parent != null && element.Parent is Panel )
            {
                Panel parentPanel = element.Parent as Panel;

                BringToFront( element, parentPanel.Children );
            }

        }

        /// <summary>
        /// Rewrites the ZIndex of every non-null child so the values run 0, 1, 2 and so on in the
        /// order ListSorter gives. The given item gets the next value after all the others, which
        /// puts it on top. For example, if the sorted children are A, B and C and the item is B,
        /// the result is A=0, C=1, B=2.
        /// </summary>
        static internal void BringToFront( UIElement item, UIElementCollection collection )
        {
            int nZIndex = 0;
            int nCurrentIndex = 0;
            int nCount = collection.Count;

            // Sorting a copied array leaves the panel's Children collection itself unchanged. Only
            // the ZIndex values are altered.
            UIElement[] children = new UIElement[ nCount ];
            collection.CopyTo( children, 0 );

            Array.Sort( children, new ListSorter() );

            nZIndex = 0;
            // Null children and the item itself are skipped and use up no ZIndex value. This keeps
            // the values compact, with no gaps.
            for ( nCurrentIndex = 0; nCurrentIndex < nCount; nCurrentIndex++ )
            {
                UIElement child = children[ nCurrentIndex ];
                // assign element ZIndex equal to array index
                if ( child != null && child != item )
                {
                    Panel.SetZIndex( child, nZIndex );
                    nZIndex++;
                }
            }
            // If the item is not in the collection, it still gets a value equal to the number of
            // non-null children, which is one above every child.
            Panel.SetZIndex( item, nZIndex );
        }


        /// <summary>
        /// Does nothing unless the menu's logical Parent is a BaseDropDownButton. In that case it
        /// calls Refresh on that button, reached through the FlexBaseToolItem type.
        /// </summary>
        static internal void RefreshParentMenuPos( FlexDropDownMenu dropdownmenu )
        {
            if ( dropdownmenu == null || !( dropdownmenu.Parent is BaseDropDownButton ) )
                return;

            BaseDropDownButton parentButton = dropdownmenu.Parent as BaseDropDownButton;
            if ( parentButton != null )
                ( parentButton as FlexBaseToolItem ).Refresh();

        }


        /// <summary>
        /// Depth-first search through the model tree for the ModelItem whose current value is
        /// exactly this object, compared by reference. Each item is checked before its Children, so
        /// a match at an outer level wins over a deeper one. Null is returned on a miss or when
        /// either argument is null.
        /// </summary>
        static internal ModelItem GetModelItem( DependencyObject item, ModelItemCollection collection )
        {
            if ( collection == null || item == null )
                return null;

            foreach ( ModelItem tmpModelItem in collection )
            {
                if ( tmpModelItem.GetCurrentValue() == item )
                {
                    return tmpModelItem;
                }

                // Only items that expose a Children property are descended into. For example, a
                // FlexSubMenu element inside a drop-down's Children is found on the second level
                // of recursion.
                if ( tmpModelItem.Properties.Find( "Children" ) != null )
                {
                    ModelItemCollection childCollection = tmpModelItem.Properties[ "Children" ].Collection;
                    if ( childCollection != null )
                    {
                        ModelItem retItem = DesignerUtil.GetModelItem( item, childCollection );
                        if ( retItem != null )
                        {
                            return retItem;
                        }
                    }

                }
            }

            return null;

        }

        /// <summary>
        /// The size a designer view is arranged with: its explicit Width and Height, or its
        /// rendered size where a size is not set (NaN).
        /// </summary>
        internal static Size GetViewArrangeSize( FrameworkElement view )
        {
            // For example, a view with Width NaN, ActualWidth 120 and Height 40 is arranged at 120
            // by 40. Before the first layout pass ActualWidth and ActualHeight are still 0, so an
            // unset dimension yields 0.
            return new Size( Double.IsNaN( view.Width ) ? view.ActualWidth : view.Width,
                             Double.IsNaN( view.Height ) ? view.ActualHeight : view.Height );
        }


    }
}
