/*
 * Implements a context menu drop-down that is registered with the docking manager under a numeric
 * ID and keeps its own list of menu items beside its visual Children. Outside design mode the
 * constructor takes the next free ID through the ID setter. That setter settles clashes with other
 * menus, registers this one and moves the global ID counter forward. OnInitialized copies the
 * Children into the tracked list, and the list's change handler wires or unwires each button's
 * delete and replace events and sets its Owner. Destroy unwires those events, unregisters the menu
 * and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using TallaTor.SystemManager;
using TallaTor.MathUtil;

namespace TallaTor
{
    /// <summary>
    /// A menu that tracks its items through m_lsContextMenuItems, so that deleting or replacing a
    /// button elsewhere is reflected in this menu's Items.
    /// </summary>
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    public class ContextMenuDropDown : FlexDropDownMenu
    {
        private TallaTorDesigner m_Designer;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TallaTorDesigner Designer
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_Designer; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { m_Designer = value; }
        }

        [Browsable(false)]
        public Point InitMenuTopLeft_AtDesignTime
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_ptInitMenuTopLeft_AtDesignTime; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { m_ptInitMenuTopLeft_AtDesignTime = value; }
        }
        /// <summary>
        /// NaN in both coordinates means no design-time position has been recorded yet.
        /// </summary>
        private Point m_ptInitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);

        /// <summary>
        /// The value -1 stands for "no ID yet". Outside design mode the constructor replaces it
        /// through the ID setter.
        /// </summary>
        protected long m_nID = -1;
        /// <summary>
        /// Fallback title, returned by Text only when no customization setting supplies a non-null
        /// text.
        /// </summary>
        protected string m_csTitle = "ContextMenu";

        /// <summary>
        /// Tracked copy of the menu's items. Search and Destroy iterate this list, and its
        /// CollectionChanged handler keeps each button's event subscriptions and Owner in step with
        /// membership.
        /// </summary>
        private FlexCollection<UIElement> m_lsContextMenuItems = new FlexCollection<UIElement>();

        public ContextMenuDropDown()
            : base()
        {
            // In design mode the ID stays -1, so the menu is neither registered nor counted.
            if (!base.DesignMode)
            {
                // Assigning through the property, not the field, runs the clash check, the
                // registration and the counter update.
                this.ID = FlexParameters.GetNextContextMenuID();
            }            

            MyUtil.SetPointToInvalid(ref this.m_ptLocation);
            //initilize
            this.Focusable = true;
            this.IsEnabled = true;
            this.Visibility = Visibility.Visible;                        
            //events
            this.Loaded += new RoutedEventHandler(ContextMenuDropDown_Loaded);
            this.m_lsContextMenuItems.CollectionChanged += new NotifyCollectionChangedEventHandler(ContextMenuItems_CollectionChanged);
        }

        /// <summary>
        /// Does nothing in design mode. Discarded is set before unwiring so that any replace
        /// notification arriving late is ignored by Button_ItemReplacedEvent.
        /// </summary>
        internal override void Destroy()
        {
            if (this.DesignMode)
                return;

            base.Destroy();
            this.Discarded = true;
            this.StopAllButtonAnimation();
            this.DestroyMouseHoverTimer();            
            // Removing a freshly created delegate works because delegates compare equal when their
            // target and method match.
            this.Loaded -= new RoutedEventHandler(ContextMenuDropDown_Loaded);
            this.m_lsContextMenuItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(ContextMenuItems_CollectionChanged);

            // The collection handler is already detached at this point, so each button is unwired
            // here by hand. This mirrors the handler: cloned items carry only the delete
            // subscription.
            FlexToolBarBaseButton btn;
            foreach (UIElement uie in this.m_lsContextMenuItems)
            {
                if (uie is FlexToolBarBaseButton)
                {
                    btn = uie as FlexToolBarBaseButton;
                    btn.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                    if (!btn.IsClonedItem)
                    {
                        btn.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                    }
                }
            }
            // The menu is unregistered before its lists are emptied.
            TallaTorDockingManager.RemoveContextMenu(this);

            this.m_lsContextMenuItems.Clear();
            this.Children.Clear();         
        }

        /// <summary>
        /// Keeps button subscriptions matched to list membership. Any button gets the delete
        /// handler. Only non-cloned buttons get the replace handler and have Owner set to this
        /// menu's Items.
        /// </summary>
        protected void ContextMenuItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                int nDelCount = e.OldItems.Count;
                for (int i = 0; i < nDelCount; i++)
                {
                    object o = e.OldItems[i];
                    if (o is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton b = o as FlexToolBarBaseButton;
                        b.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                        if (!b.IsClonedItem)
                        {
                            b.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                            // On removal, Owner is cleared only when it still points at this
                            // menu's Items, so a button already adopted by another owner keeps
                            // that owner.
                            if (b.Owner == this.Items)
                            {
                                b.Owner = null;
                            }
                        }
                    }
                }
            }
            if (e.NewItems != null)
            {
                int nNewCount = e.NewItems.Count;
                for (int i = 0; i < nNewCount; i++)
                {
                    object o = e.NewItems[i];
                    if (o is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton b = o as FlexToolBarBaseButton;
                        b.ItemDeletedEvent += new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                        if (!b.IsClonedItem)
                        {
                            b.ItemReplacedEvent += new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                            b.Owner = this.Items;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In design mode, and only when DesignerUtility reports a .NET 4.5 designer, the menu
        /// selects itself in the designer once it loads.
        /// </summary>
        protected void ContextMenuDropDown_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DesignMode && DesignerUtility.IsDotNet45Version())
            {
                DesignerUtility.SelectItem(this);
            }
        }

        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public virtual long ID
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_nID; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                // Settles a clash with another menu holding the same ID. For example, if ID 5
                // belongs to a hibernating menu, that menu is destroyed and dropped from the
                // hibernant registry, so 5 passes to this menu. If the holder is active, this menu
                // is marked Discarded instead.
                ContextMenuDropDown c = TallaTorDockingManager.GetContextMenuFromAllPlacesByID(value);
                if (c != null && c != this)
                {
                    //assigne new menu ID after displaying the unused one causes a strange behavior:: lead to overlap

                    if (c.Hibernant)
                    {
                        c.Destroy();
                        TallaTorDockingManager.RemoveHibernantContextMenuByID(value);
                        c = null;
                        GC.Collect();
                    }
                    else
                    {
                        this.Discarded = true;
                    }
                }

                // The value is stored even when the setter has marked this menu Discarded.
                m_nID = value;

                if (this.DesignMode)
                    return;

                // Checking the index first prevents registering the same menu twice.
                if (TallaTorDockingManager.GetContextMenuIndex(this) == -1)
                {
                    TallaTorDockingManager.AddContextMenu(this);
                }

                if (!base.DesignMode)
                {
                    // Keeps the global counter above every used ID. For example, with
                    // NextContextMenuID at 10, assigning 12 moves it to 13. Assigning 7 instead is
                    // accepted only for suite-created menus or IDs at or above the user-defined
                    // start. Any other case shows an error box and throws, after m_nID has been
                    // stored and the menu registered.
                    if (m_nID >= FlexParameters.NextContextMenuID)
                    {
                        //made it to be the next new DropDown Menu ID
                        FlexParameters.SetNextContextMenuID(m_nID + 1);
                    }
                    else if (!this.CreatedByTallaTorSuite && this.ID < FlexConstants.m_nUserDefinedControlStartID)
                    {
                        string msg = "The assigned context menu ID " + this.ID + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID + " ).\n\nPlease select other number as a context menu ID!";
                        MessageBox.Show(msg, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        throw new Exception(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Each button appends its matches to the shared list. Then the menu's location label is
        /// inserted at position 0 of every entry in lsFoundResults, so each result carries its
        /// path.
        /// </summary>
        internal void Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            FlexToolBarBaseButton btn;
            foreach (UIElement uie in this.m_lsContextMenuItems)
            {
                if (uie is FlexToolBarBaseButton)
                {
                    btn = uie as FlexToolBarBaseButton;
                    btn.Search(csSearchContent, ref lsFoundResults);
                }
            }

            string location = "ContextMenu ( " + Text + " )";
            foreach (SearchItemInfo item in lsFoundResults)
            {
                item.Insert(0, location);
            }
        }

        [Browsable(true)]
        [Bindable(true)]
        [Category("Name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Text
        {
            get
            {
                // A customization setting for this ID takes priority when it exists and has
                // non-null text. Because the setter writes only m_csTitle, a customized text keeps
                // masking any title set here.
                ToolContainerCustomizationSettings.ContextMenuCustomizationSettings s = null;
                string tt = null;
                if (TorsaVoToolItemManager.GetContextMenuCustomizationSettingByID(ID, ref s))
                {
                    tt = s.Text;
                    if (tt != null)
                        return tt;
                }
                return this.m_csTitle;
            }
            set
            {
                if (this.m_csTitle == value)
                {
                    return;
                }
                this.m_csTitle = value;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (!base.DesignMode)
            {
                // Copies the Children present after XAML initialization into the tracked list.
                // Copying to an array first hands AddRange a snapshot, not the live
                // UIElementCollection.
                int count = Children.Count;
                UIElement[] arr = new UIElement[count];
                Children.CopyTo(arr, 0);
                m_lsContextMenuItems.AddRange(arr);
            }
        }

        /// <summary>
        /// Set for menus built by the suite itself. Such menus are exempt from the reserved-range
        /// check in the ID setter.
        /// </summary>
        private bool m_bCreatedByTallaTorSuite = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool CreatedByTallaTorSuite
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_bCreatedByTallaTorSuite; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { m_bCreatedByTallaTorSuite = value; }
        }

        /// <summary>
        /// Clearing the flag moves the menu from the hibernant registry back into the active one.
        /// Setting it to true changes only the flag.
        /// </summary>
        private bool m_bHibernant = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool Hibernant
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_bHibernant; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                m_bHibernant = value;
                if (!m_bHibernant)
                {
                    TallaTorDockingManager.RemoveHibernantContextMenuByID(this.ID);
                    TallaTorDockingManager.AddContextMenu(this);
                }
            }
        }

        /// <summary>
        /// Replaces one button with another inside Items. The new button goes in at the old
        /// button's index, for example position 2 for an old button at position 2. If the old
        /// button was not found, the new one is not inserted.
        /// </summary>
        protected void Button_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (this.Discarded)
            {
                return;
            }

            int nOldInd = -1;
            bool bOldOffLayout = false;
            if (e.OldItem != null && e.OldItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton btnOld = e.OldItem as FlexToolBarBaseButton;
                nOldInd = Items.IndexOf(btnOld);
                // A non-null Parent means the old button was in a visual layout. Only then is the
                // new button placed into this panel's Children.
                bOldOffLayout = (btnOld.Parent != null);
                if (bOldOffLayout)
                {
                    TallaTorUtil.DisConnectFromParent(btnOld);
                }
                Items.Remove(e.OldItem);
            }

            if (e.NewItem != null && e.NewItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton btnNew = e.NewItem as FlexToolBarBaseButton;
                if (nOldInd != -1)
                {
                    Items.Insert(nOldInd, btnNew);
                }

                if (bOldOffLayout)
                {
                    // The new button is detached from any other parent. It is then added here only
                    // when it ended up with no parent, so a button already under this menu is not
                    // added twice.
                    if (btnNew.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(btnNew);
                    }
                    if (btnNew.Parent == null)
                    {
                        this.Children.Add(btnNew);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a deleted button from Items. The tracked list's handler, if it runs, then
        /// unwires the button.
        /// </summary>
        protected void Button_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            if (e.ItemDeleted != null && e.ItemDeleted is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton btnOld = e.ItemDeleted as FlexToolBarBaseButton;
                this.Items.Remove(btnOld);
            }
        }

        /// <summary>
        /// Once true, replace notifications are ignored. Destroy sets it, and so does an ID clash
        /// with an active menu.
        /// </summary>
        private bool m_bDiscarded = false;
        [Browsable(false)]
        protected bool Discarded
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_bDiscarded; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { m_bDiscarded = value; }
        }

        /// <summary>
        /// Reverses ShowInContainerPreviewer. Settings are saved and sub-menus closed while the
        /// items are still attached. Only then is the menu detached from the preview grid and its
        /// Children cleared.
        /// </summary>
        internal void RestoreFromContainerPreviewer()
        {
            this.Visibility = Visibility.Hidden;
            this.InsideContainerPreviewer = false;
            this.SaveSettings();
            CloseSubMenu(null);
            TallaTorUtil.DisConnectFromParent(this);
            this.Children.Clear();
        }

        internal void ShowInContainerPreviewer(Grid containerPreviewer)
        {
            this.Visibility = Visibility.Visible;

            // Stored settings for this ID are loaded into m_Settings when they exist. Otherwise
            // defaults are created before the items are loaded from them.
            if (!TallaTorDockingManager.MDIParent.Settings.GetDropDownMenuSettingsByID(this.ID, ref m_Settings))
            {              
                CreateSettings();
            }
            this.LoadItems();

            this.InsideContainerPreviewer = true;
            // The menu is detached from its current parent first, because an element can have only
            // one visual parent.
            TallaTorUtil.DisConnectFromParent(this);
            containerPreviewer.Children.Add(this);
            ReLayoutMenuItems();
            // Clipping is removed and opacity restored so the whole menu shows in the preview,
            // whatever clip or fade it had before.
            this.Clip = null;
            this.ClipToBounds = false;
            this.Opacity = 1.0;
        }

        private bool m_bInsideContainerPreviewer = false;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal override bool InsideContainerPreviewer
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return m_bInsideContainerPreviewer; }
            [System.Diagnostics.DebuggerStepThrough()]
            set { m_bInsideContainerPreviewer = value; }
        }

        /// <summary>
        /// Reports whether obj belongs to this menu. Each button's own IsChild check is tried
        /// first, then a plain visual-descendant test; a null obj always gives false.
        /// </summary>
        internal bool IsChild(DependencyObject obj)
        {
            if (obj == null)
                return false;

            FlexToolBarBaseButton btn;
            foreach (UIElement uie in this.Children)
            {
                if (uie is FlexToolBarBaseButton)
                {
                    btn = uie as FlexToolBarBaseButton;
                    if (btn.IsChild(obj))
                        return true;
                }
            }
            return this.IsAncestorOf(obj);
        }
    }
}
