/*
 * Builds the list of tool items that a customization panel shows, plus the option lists and
 * commands the panel binds to, and then keeps that list matched to the toolbar buttons. The
 * constructor fills ToolItems through CustomizationManager, reads two command IDs from a XAML
 * resource dictionary and subscribes three handlers. The handlers find list entries by button ID:
 * added buttons in the user and custom ID range get a new entry, removed buttons lose theirs, and
 * text or icon changes are copied across. SelectedCommandModel owns its current model and disposes
 * the one it replaces. Dispose undoes the subscriptions and empties the list, so ToolItems is null
 * afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;

using TallaTor;
using Customization.Commands;
using Customization.Models;

namespace Customization.ViewModels
{
    /// <summary>
    /// Keeps ToolItems in step with TorsaVoToolItemManager through static events. Until Dispose
    /// runs, those static events keep this instance reachable.
    /// </summary>
    public class BaseCommandViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Raised by OnPropertyChanged for "ToolItems" after an add or remove that changed the
        /// list, and for "SelectedCommandModel" when a different model is set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Protected Fields
        protected FlexCollection<FlexListItem> m_ToolItems = null; // All of the tool itmes in the application.
        /// <summary>
        /// Owned by this view model: the SelectedCommandModel setter disposes it when a different
        /// model replaces it.
        /// </summary>
        protected CommandModel m_SelectedCommandModel = null;      // Contains the current command item.
        #endregion

        #region Private Fields
        /// <summary>
        /// Both font lists are filled once in the constructor and never rebuilt.
        /// </summary>
        private IList<string> m_FontStylesList = null;
        private IList<string> m_FontWeightsList = null;
        private TorsaVoCommand m_SelectImageCommand = null;
        private TorsaVoCommand m_SelectHelpFileCommand = null;
        #endregion

        #region Public Constructors

        public BaseCommandViewModel()
        {
            m_ToolItems = new FlexCollection<FlexListItem>();
            // Passed by ref, so the field ends up holding whatever collection CreateToolItemsList
            // leaves in it.
            CustomizationManager.CreateToolItemsList(ref m_ToolItems);

            SetUpFontWeightsList();
            SetUpFontStylesList();

            // the existing IDs definition is loaded from the Customization assembly. 
            ResourceDictionary idDef = new ResourceDictionary();
            // Each key read below must exist in this dictionary and hold a boxed long, or the
            // unboxing cast throws.
            idDef.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);

            // Command buttons
            long id = (long) idDef["CUSTOMIZATION_SELECTIMAGE_COMMAND_ID"];
            // The view model is passed in so that the command can act on it.
            m_SelectImageCommand = new SelectImageCommand(id, this, true);

            id = (long) idDef["CUSTOMIZATION_SELECTHELPFILE_COMMAND_ID"];
            m_SelectHelpFileCommand = new SelectHelpFileCommand(id, this, true);

            // register the collection changed event
            TorsaVoToolItemManager.ToolItemsChangedEvent += ToolItems_CollectionChanged;

            // register the text and icon changed events.
            TorsaVoToolItemManager.ToolItemTextChangedEvent += ToolItems_ToolItemTextChangedEvent;
            // These three subscriptions to static events must be removed in Dispose, which is the
            // only place that undoes them.
            TorsaVoToolItemManager.ToolItemIconChangedEvent += ToolItems_ToolItemIconChangedEvent;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Updates the ToolItems collection to reflect the changes to the TorsaVoToolItemManager's ToolItems collection.
        /// </summary>
        protected virtual void ToolItems_ToolItemIconChangedEvent(object sender, ItemChangedEventArgs e)
        {
            // The sender is the changed button itself; the event arguments are not used.
            if (sender == null || !(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;
            // Matches by ID and takes the first entry. Buttons that were filtered out when added
            // have no entry, so their icon changes are ignored.
            FlexListItem item = m_ToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
            if (item != null)
                item.Image = button.Icon;            
        }

        /// <summary>
        /// Updates the ToolItems collection to reflect the changes to the TorsaVoToolItemManager's ToolItems collection.
        /// </summary>
        protected virtual void ToolItems_ToolItemTextChangedEvent(object sender, ItemChangedEventArgs e)
        {            
            if (sender == null || !(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;
            // Same ID lookup as for icons; only the text is copied.
            FlexListItem item = m_ToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
            if (item != null)
                item.Text = button.Text;
        }

        /// <summary>
        /// Updates the ToolItems collection to reflect the changes to the TorsaVoToolItemManager's ToolItems collection.
        /// </summary>
        protected virtual void ToolItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Lets PropertyChanged fire once per event, and only when an entry was really added or
            // removed.
            bool changed = false;

            // Actions other than Add and Remove, such as Replace, Move or Reset, leave the list
            // untouched.
            switch (e.Action)
            {
                // Add the corresponding FlexListItem to the ToolItems array.
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        if (!(item is FlexToolBarBaseButton))  // only accept buttons.
                            continue;

                        FlexToolBarBaseButton button = item as FlexToolBarBaseButton;

                        // Do not add Original Buttons, Task Buttons, Composite buttons or ids outside of our desired range.
                        if (button.OriginalButton == null && !(item is TaskButton) && button.CompositeChildrenIds == null && button.ID >= FlexConstants.m_nUserDefinedControlStartID && button.ID <= FlexConstants.m_nCustomDefinedControlEndID)
                        {
                            // Only reached for plain buttons with an ID between
                            // m_nUserDefinedControlStartID and m_nCustomDefinedControlEndID
                            // inclusive; the entry copies the text, icon and ID.
                            FlexListItem newItem = new FlexListItem();
                            newItem.Text = button.Text;
                            newItem.Image = button.Icon;
                            newItem.ID = button.ID;

                            m_ToolItems.Add(newItem);
                            changed = true;
                        }
                    }
                    break;

                // Remove the corresponding FlexListItem from the ToolItems array.
                case NotifyCollectionChangedAction.Remove:
                    // Unlike Add, no ID range test is made here, but a button without a matching
                    // entry falls through the null check below.
                    foreach (var item in e.OldItems)
                    {
                        if (item is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                            if (button.OriginalButton == null && !(item is TaskButton) && button.CompositeChildrenIds == null)
                            {
                                FlexListItem itemToRemove = m_ToolItems.Find(x => x.ID == button.ID);
                                if (itemToRemove != null)
                                {
                                    // Removes one entry per removed button.
                                    m_ToolItems.Remove(itemToRemove);
                                    changed = true;
                                }
                            }
                        }
                    }
                    break;
            }

            // Property Changed if we added or removed a ToolItem.
            if (changed)
                OnPropertyChanged("ToolItems");
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">the name of the property changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Public Properties

        public TorsaVoCommand SelectImage
        {
            get
            {
                return m_SelectImageCommand;
            }
        }

        public TorsaVoCommand SelectHelpFile
        {
            get
            {
                return m_SelectHelpFileCommand;
            }
        }

        public IList<string> FontStylesList
        {
            get
            {
                return m_FontStylesList;
            }
        }

        public IList<string> FontWeightsList
        {
            get
            {
                return m_FontWeightsList;
            }
        }

        /// <summary>
        /// Returns the shared list from TallaTorUtil instead of one built here.
        /// </summary>
        public IList<string> FontColorsList
        {
            get
            {
                return TallaTorUtil.FontColorsList;
            }
        }

        public IList<ToolBarItemDisplayStyle> AppearenceList
        {
            get
            {
                // Enum.GetValues returns an array typed as the enum, which implements IList of
                // that enum, so the cast holds. A new array is made on each get.
                return (IList<ToolBarItemDisplayStyle>)Enum.GetValues(typeof(ToolBarItemDisplayStyle));
            }
        }

        public IList<TextImageRelation> RelationList
        {
            get
            {
                return (IList<TextImageRelation>)Enum.GetValues(typeof(TextImageRelation));
            }
        }

        public IList<TickPlacement> TickPlacementList
        {
            get
            {
                return (IList<TickPlacement>)Enum.GetValues(typeof(TickPlacement));
            }
        }

        /// <summary>
        /// Returns null after Dispose.
        /// </summary>
        public FlexCollection<FlexListItem> ToolItems
        {
            get
            {
                return this.m_ToolItems;
            }
        }

        public virtual CommandModel SelectedCommandModel
        {
            get
            {
                return this.m_SelectedCommandModel;
            }
            set
            {
                // Setting the same reference does nothing: nothing is disposed and no event is
                // raised.
                if (this.m_SelectedCommandModel == value)
                    return;

                if (this.m_SelectedCommandModel != null)
                {
                    // The old model is disposed before the new one is stored, so a caller must not
                    // keep using a model after replacing it.
                    this.m_SelectedCommandModel.Dispose();
                    this.m_SelectedCommandModel = null;
                }

                this.m_SelectedCommandModel = value;
                OnPropertyChanged("SelectedCommandModel");
            }
        }

        #endregion

        #region Private Methods
        private void SetUpFontWeightsList()
        {
            // FontWeights
            Type fontType = typeof(FontWeights);
            // Each static FontWeights property name is converted to a FontWeight and kept only if
            // ToString gives back the same name. Of two names for one weight, such as Normal and
            // Regular (both 400), only the name the weight prints as stays in the list.
            FontWeightConverter converter = new FontWeightConverter();
            PropertyInfo[] fontProperties = fontType.GetProperties();

            this.m_FontWeightsList = new List<string>();
            foreach (PropertyInfo dp in fontProperties)
            {
                FontWeight fw = (FontWeight)converter.ConvertFromString(dp.Name);
                if (fw.ToString() != dp.Name)
                    continue;

                this.m_FontWeightsList.Add(dp.Name);
            }
        }

        private void SetUpFontStylesList()
        {
            // FontStyles
            Type fontType = typeof(FontStyles);
            // Every FontStyles property name is added as it is, with no conversion check.
            PropertyInfo[] fontProperties = fontType.GetProperties();

            this.m_FontStylesList = new List<string>();
            foreach (PropertyInfo dp in fontProperties)
            {
                this.m_FontStylesList.Add(dp.Name);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose.
        /// </summary>
        public virtual void Dispose()
        {
            // Removes the same three handlers the constructor added, after which button changes no
            // longer reach this instance.
            TorsaVoToolItemManager.ToolItemsChangedEvent -= ToolItems_CollectionChanged;
            TorsaVoToolItemManager.ToolItemTextChangedEvent -= ToolItems_ToolItemTextChangedEvent;
            TorsaVoToolItemManager.ToolItemIconChangedEvent -= ToolItems_ToolItemIconChangedEvent;

            // Clears the list first, so anything still bound to the same collection sees it empty,
            // and then drops the reference.
            this.m_ToolItems.Clear();
            this.m_ToolItems = null;

            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
