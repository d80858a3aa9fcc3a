/*
 * Runs the panel for building, editing and deleting composite commands, each of which is a tool
 * button that groups two or more existing tool items. The constructor loads the list of existing
 * composite buttons, creates the panel commands and picks an empty model for a new composite.
 * After that, the current CommandModel drives everything: setting SelectedCommandModel rebuilds
 * the CompositeChildren list, and each change to that list refreshes the first-child state, the
 * Can* flags and the list of items that may be added. Create and Delete push changes through
 * TorsaVoToolItemManager and CustomizationManager, then switch to a freshly generated model. Tool
 * item events keep the displayed lists in step with the real buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.Specialized;
using TallaTor;
using System.Linq;

using Customization.Commands;
using Customization.Models;

namespace Customization.ViewModels
{
    public class CompositeCommandPanelViewModel : BaseCommandViewModel
    {
        public CompositeCommandPanelViewModel()
        {
            // The list must exist before the call because it is passed by ref to be filled.
            m_CompositeToolItems = new FlexCollection<FlexListItem>();
            CustomizationManager.CreateCompositeToolItemsList(ref m_CompositeToolItems, true);

            // Command IDs are looked up by key in a XAML resource dictionary; each entry must be
            // stored as a long, or the casts below throw.
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml",
                UriKind.RelativeOrAbsolute);

            long nID = (long)dict["CUSTOMIZATION_ADDITEM_COMMAND_ID"];
            // Every panel command gets this view model, so its actions can call back into Create,
            // Delete, AddSelectedToolItem and RemoveSelectedToolItem.
            m_AddToolItemCommand = new AddItemCommand(nID, this, true);

            nID = (long)dict["CUSTOMIZATION_REMOVEITEM_COMMAND_ID"];
            m_RemoveToolItemCommand = new RemoveItemCommand(nID, this, true);

            nID = (long)dict["CUSTOMIZATION_CREATECOMPOSITECOMMAND_COMMAND_ID"];
            m_CreateCompositeCommand = new CreateCompositeCommand(nID, this, true);

            nID = (long)dict["CUSTOMIZATION_DELETECOMPOSITECOMMAND_COMMAND_ID"];
            m_DeleteCompositeCommand = new DeleteCompositeCommand(nID, this, true);

            nID = (long)dict["CUSTOMIZATION_APPLYCHANGEDCOMPOSITECOMMANDINFO_COMMAND_ID"];
            m_ApplyChangedCompositeCommandInfoCommand = new ApplyChangedCompositeCommandInfoCommand(nID, this, true);

            // Dispose removes this handler again.
            TorsaVoToolItemManager.SelectedItemChangedEvent += new SelectedItemChangedEventHandler(TorsaVoToolItemManager_SelectedItemChangedEvent);

            // Starts on an empty model for an unused composite ID, so the panel opens ready to
            // create a new composite.
            SelectedCommandModel = CustomizationManager.GenerateCompositeCommandModel(CustomizationManager.NewCompositeCommandID);
        }

        #region

        protected override void ToolItems_ToolItemIconChangedEvent(object sender, ItemChangedEventArgs e)
        {
            // Only buttons carry an ID and icon that can be matched to list entries.
            if (sender == null || !(sender is FlexToolBarBaseButton))
            {
                return;
            }
            base.ToolItems_ToolItemIconChangedEvent(sender, e);
            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;

            // The same button may appear both among the existing composites and among the items
            // that can be added, so both lists are patched.
            var v = m_CompositeToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
            if (v != null)
            {
                v.Image = button.Icon;
            }
            v = m_AvailableCompositeChildren.Where(x => x.ID == button.ID).FirstOrDefault();
            if (v != null)
            {
                v.Image = button.Icon;
            }
        }

        /// <summary>
        /// Mirrors the icon handler, copying the new text into both lists.
        /// </summary>
        protected override void ToolItems_ToolItemTextChangedEvent(object sender, ItemChangedEventArgs e)
        {
            if (sender == null || !(sender is FlexToolBarBaseButton))
            {
                return;
            }
            base.ToolItems_ToolItemTextChangedEvent(sender, e);
            FlexToolBarBaseButton button = sender as FlexToolBarBaseButton;
            var v = m_CompositeToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
            if (v != null)
            {
                v.Text = button.Text;
            }
            v = m_AvailableCompositeChildren.Where(x => x.ID == button.ID).FirstOrDefault();
            if (v != null)
            {
                v.Text = button.Text;
            }
        }

        protected override void ToolItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.ToolItems_CollectionChanged(sender, e);

            // Tracks whether the composite list changed, so a single notification is raised after
            // the loop however many buttons were affected.
            bool bHasModified = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object obj in e.NewItems)
                    {
                        if (obj is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = obj as FlexToolBarBaseButton;
                            // A new button is listed as a composite only when it is not a copy of
                            // another button, not a task button, has a child-ID list, and has an
                            // ID inside the user-defined to custom-defined range.
                            if (button.OriginalButton == null
                                && !(obj is TaskButton)// not include the task buttons
                                && button.CompositeChildrenIds != null
                                && button.ID >= FlexConstants.m_nUserDefinedControlStartID
                                && button.ID <= FlexConstants.m_nCustomDefinedControlEndID)
                            {
                                FlexListItem fli = new FlexListItem();
                                fli.Text = button.Text;
                                fli.Image = button.Icon;
                                fli.ID = button.ID;
                                m_CompositeToolItems.Add(fli);
                                bHasModified = true;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object obj in e.OldItems)
                    {
                        if (obj is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = obj as FlexToolBarBaseButton;
                            // Unlike the add case, there is no ID range check here; a button that
                            // was never listed simply finds no match below.
                            if (button.OriginalButton == null
                                && !(obj is TaskButton)// not include the task buttons
                                && button.CompositeChildrenIds != null)
                            {
                                FlexListItem fli = m_CompositeToolItems.Find(x => x.ID == button.ID);
                                if (fli != null)
                                {
                                    m_CompositeToolItems.Remove(fli);
                                    bHasModified = true;
                                }
                            }
                        }
                    }
                    break;
            }
            if (bHasModified)
            {
                OnPropertyChanged("CompositeToolItems");
            }
        }

        /// <summary>
        /// Loads the matching model whenever a composite button is selected elsewhere, so the panel
        /// follows the toolbar selection.
        /// </summary>
        protected void TorsaVoToolItemManager_SelectedItemChangedEvent(object sender, ItemChangedEventArgs e)
        {
            if (CompositeToolItems == null || CompositeToolItems.Count() == 0)
            {
                return;
            }
            if (e.NewSelectedItem == null || !(e.NewSelectedItem is FlexToolBarBaseButton))
            {
                return;
            }
            FlexToolBarBaseButton button = e.NewSelectedItem as FlexToolBarBaseButton;
            if (button.CompositeChildrenIds == null)
            {
                return;
            }
            // A copied button is mapped back to the ID of its original, since the composite
            // settings are keyed by that ID.
            long nCompositeCommandID = button.OriginalButton == null ? button.ID : button.OriginalButton.ID;
            SelectedCommandModel = CustomizationManager.GenerateCompositeCommandModel(nCompositeCommandID);
        }

        #endregion

        #region

        /// <summary>
        /// The count decides which list of available items is shown: primary items while the
        /// composite is empty, secondary items once it has a first child.
        /// </summary>
        private int CompositeChildrenCount
        {
            get
            {
                return m_nCompositeChildrenCount;
            }
            set
            {
                // The available list is rebuilt only when the old or new count is zero. For
                // example, 0 to 3 rebuilds with the secondary list, 3 to 5 skips the rebuild, 2 to
                // 0 rebuilds with the primary list, and 0 to 0 also rebuilds.
                bool bNeedToUpdate = true;
                if (m_nCompositeChildrenCount > 0 && value > 0)
                {
                    bNeedToUpdate = false;
                }
                m_nCompositeChildrenCount = value;
                if (bNeedToUpdate)
                {
                    UpdateAvailableCompositeToolItems();
                }
            }
        }

        #endregion

        protected FlexCollection<FlexListItem> m_CompositeToolItems;
        public FlexCollection<FlexListItem> CompositeToolItems
        {
            get
            {
                return m_CompositeToolItems;
            }
        }

        /// <summary>
        /// The item picked in the available list; AddSelectedToolItem copies it into the composite.
        /// </summary>
        private FlexListItem m_SelectedToolItem;
        public FlexListItem SelectedToolItem
        {
            get
            {
                return m_SelectedToolItem;
            }
            set
            {
                if( m_SelectedToolItem == value )
                {
                    return;
                }
                m_SelectedToolItem = value;
                OnPropertyChanged("SelectedToolItem");
            }
        }

        #region

        /// <summary>
        /// Replacing the model disposes the previous one, so nothing may keep using an old model
        /// after it is swapped out.
        /// </summary>
        public override CommandModel SelectedCommandModel
        {
            get
            {
                return m_SelectedCommandModel;
            }
            set
            {
                if (m_SelectedCommandModel == value)
                {
                    return;
                }
                if (m_SelectedCommandModel != null)
                {
                    m_SelectedCommandModel.Dispose();
                    m_SelectedCommandModel = null;
                }

                // The field is assigned before CompositeChildren and SelectedCompositeChildren are
                // set, because both setters work through the new model.
                m_SelectedCommandModel = value;
                if (m_SelectedCommandModel != null)
                {
                    // A model with no tool item describes a composite that is not yet created, so
                    // it starts with no children.
                    if (m_SelectedCommandModel.ToolItem == null)
                    {
                        CompositeChildren = new FlexCollection<FlexListItem>();
                    }
                    else
                    {
                        FlexCollection<FlexListItem> childItems = new FlexCollection<FlexListItem>();
                        // Each child ID is resolved against ToolItems and cloned, so edits to the
                        // composite never change the shared entries.
                        foreach (long nChildID in m_SelectedCommandModel.ToolItem.CompositeChildrenIds)
                        {
                            FlexListItem item = ToolItems.Find(x => x.ID == nChildID);
                            FlexListItem clone = item.Clone();
                            childItems.Add(clone);
                        }
                        CompositeChildren = childItems;
                    }
                    SelectedCompositeChildren = new FlexCollection<FlexListItem>(); //To clear the left side item selection
                }

                OnPropertyChanged("SelectedCommandModel");
                OnPropertyChanged("CanDeleteCompositeCommand");
            }
        }

        /// <summary>
        /// Reads and writes the selection held by the current CompositeCommandModel; it is null
        /// when the current model is not of that type.
        /// </summary>
        public FlexCollection<FlexListItem> SelectedCompositeChildren
        {
            get
            {
                CompositeCommandModel model = SelectedCommandModel as CompositeCommandModel;
                if (model == null)
                {
                    return null;
                }
                return model.SelectedCompositeChildren;
            }
            set
            {
                CompositeCommandModel model = SelectedCommandModel as CompositeCommandModel;
                if (model == null)
                {
                    return;
                }
                if (model.SelectedCompositeChildren == value)
                {
                    return;
                }
                model.SelectedCompositeChildren = value;
                OnPropertyChanged("SelectedCompositeChildren");
            }
        }

        /// <summary>
        /// Also held by the model; the setter moves the change handler from the old list to the new
        /// one, so only the current list drives updates.
        /// </summary>
        public FlexCollection<FlexListItem> CompositeChildren
        {
            get
            {
                CompositeCommandModel model = SelectedCommandModel as CompositeCommandModel;
                if (model == null)
                {
                    return null;
                }
                return model.CompositeChildren;
            }
            set
            {
                CompositeCommandModel model = SelectedCommandModel as CompositeCommandModel;
                if (model == null)
                {
                    return;
                }
                if (model.CompositeChildren == value)
                {
                    return;
                }
                if (model.CompositeChildren != null)
                {
                    model.CompositeChildren.CollectionChanged -= new TallaTor.NotifyCollectionChangedEventHandler(CompositeChildren_CollectionChanged);
                }
                model.CompositeChildren = value;
                if (model.CompositeChildren != null)
                {
                    model.CompositeChildren.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(CompositeChildren_CollectionChanged);
                }

                // Setting the count may rebuild the available list, and the notifications below
                // let bound controls pick up the new state.
                CompositeChildrenCount = model.CompositeChildren == null ? 0 : model.CompositeChildren.Count();
                
                OnPropertyChanged("CompositeChildren");
                OnPropertyChanged("HasCompositeChildren");
                OnPropertyChanged("CanCreateCompositeCommand");
                OnPropertyChanged("CanUpdateCompositeCommand");
                OnPropertyChanged("AvailableCompositeToolItems");
            }
        }

        public bool HasCompositeChildren
        {
            get
            {
                return CompositeChildren != null && CompositeChildren.Count() > 0;
            }
        }

        /// <summary>
        /// Creation needs a model that has no tool item yet and at least two children; for example,
        /// a new composite with one child cannot be created.
        /// </summary>
        public bool CanCreateCompositeCommand
        {
            get
            {
                if (SelectedCommandModel == null || SelectedCommandModel.ToolItem != null) 
                {
                    return false;
                }
                return CompositeChildren != null && CompositeChildren.Count() > 1;
            }
        }

        /// <summary>
        /// Only a composite that already has a tool item can be deleted.
        /// </summary>
        public bool CanDeleteCompositeCommand
        {
            get
            {
                return SelectedCommandModel != null && SelectedCommandModel.ToolItem != null;
            }
        }

        /// <summary>
        /// Updating needs an existing tool item and still at least two children.
        /// </summary>
        public bool CanUpdateCompositeCommand
        {
            get
            {
                if (SelectedCommandModel == null || SelectedCommandModel.ToolItem == null)
                {
                    return false;
                }
                return CompositeChildren != null && CompositeChildren.Count() > 1;
            }
        }

        #endregion

        /// <summary>
        /// Runs only when CanCreateCompositeCommand is true. It builds settings under a fresh
        /// customization ID, registers them, creates the button, and then reloads the model.
        /// </summary>
        internal void Create()
        {
            if (!CanCreateCompositeCommand)
            {
                return;
            }
            // The model is marked clean first, because the steps below replace it with a model for
            // the new ID.
            SelectedCommandModel.IsDirty = false;
            //Create customization settings
            CompositeCommandsSettings settings = new CompositeCommandsSettings();
            // The child IDs keep the order of CompositeChildren, so the first entry stays the
            // first child.
            settings.ID = TallaTor.SystemManager.FlexParameters.GetNextCustomizationCommandID();
            List<long> ChildrenIDs = new List<long>();
            foreach (FlexListItem item in CompositeChildren)
            {
                ChildrenIDs.Add(item.ID);
            }
            settings.ChildIDs = ChildrenIDs.ToArray();

            //Add settings to TorsaVoToolItemManager
            TorsaVoToolItemManager.AddCompositeCommandSetting(ref settings);

            //Create UI
            FlexToolBarBaseButton firstChild = null;
            // The new button is based on the original button behind the first child, matching the
            // first-child state that CompositeChildren_CollectionChanged keeps in the model.
            TorsaVoToolItemManager.GetToolItem(CompositeChildren[0].ID, out firstChild);
            FlexToolBarBaseButton originalChild = TorsaVoToolItemManager.GetOriginalButton(firstChild);
            FlexToolBarBaseButton newButton = CustomizationManager.CreateCompositeButton(settings.ID, originalChild, ChildrenIDs);

            //Create current model again
            ToolItemCustomizationSettings tiSettings = null;
            // The tool item settings for the new ID are loaded so that the current model can
            // record the new button before it is replaced.
            CustomizationManager.GetToolItemSettingByID(settings.ID, ref tiSettings, true);
            SelectedCommandModel.UpdateToolItemInfo(originalChild, newButton, tiSettings);
            // Setting this disposes the model just updated and loads the one for the created
            // composite.
            SelectedCommandModel = CustomizationManager.GenerateCompositeCommandModel(settings.ID);
        }

        /// <summary>
        /// Runs only when CanDeleteCompositeCommand is true, and stops if the composite is not in
        /// the list, because the list position is needed to choose what to select next.
        /// </summary>
        internal void Delete()
        {
            if (!CanDeleteCompositeCommand)
            {
                return;
            }
            SelectedCommandModel.IsDirty = false;
            //Remove from composite listbox
            FlexListItem item = CompositeToolItems.Where(x => x.ID == SelectedCommandModel.ToolItem.ID).FirstOrDefault();
            if( item == null )
            {
                return;
            }
            // The index is kept so that, after deletion, the neighbouring entry can be selected.
            int index = CompositeToolItems.IndexOf(item);

            //Update customization settings in TorsaVoToolItemManager, which include CommandSettings and ToolItemSettings
            TorsaVoToolItemManager.RemoveCompositeCommandSettingByID(SelectedCommandModel.ToolItem.ID);
            TorsaVoToolItemManager.RemoveToolItemSettingByID(SelectedCommandModel.ToolItem.ID);

            //Delete own button
            TorsaVoToolItemManager.DeleteToolItemByID(SelectedCommandModel.ToolItem.ID);
            // The child IDs are cleared and then set to null before Destroy, so the destroyed
            // button no longer lists any children.
            SelectedCommandModel.ToolItem.CompositeChildrenIds.Clear();
            SelectedCommandModel.ToolItem.CompositeChildrenIds = null;
            SelectedCommandModel.ToolItem.Destroy(true); 

            // Picks the entry now at the saved index, or the one before it when the index is past
            // the end. For example, with two entries left and a saved index of 2, entry 1 is
            // chosen. With no entries left the model becomes null.
            FlexListItem newItem = null;
            if (CompositeToolItems.Count() > 0)
            { 
                if (index < CompositeToolItems.Count())
                {
                    newItem = CompositeToolItems[index];
                }
                else
                {
                    newItem = CompositeToolItems[index - 1];
                }
            }
            SelectedCommandModel = newItem == null ? null : CustomizationManager.GenerateCompositeCommandModel(newItem.ID);
        }

        #region
        
        /// <summary>
        /// Command properties are read-only and are created once in the constructor.
        /// </summary>
        private TorsaVoCommand m_CreateCompositeCommand;
        public TorsaVoCommand CreateCompositeCommand
        {
            get
            {
                return m_CreateCompositeCommand;
            }
        }

        private TorsaVoCommand m_DeleteCompositeCommand;
        public TorsaVoCommand DeleteCompositeCommand
        {
            get
            {
                return m_DeleteCompositeCommand;
            }
        }

        private TorsaVoCommand m_AddToolItemCommand;
        public TorsaVoCommand AddToolItem
        {
            get
            {
                return m_AddToolItemCommand;
            }
        }

        private TorsaVoCommand m_RemoveToolItemCommand;
        public TorsaVoCommand RemoveToolItem
        {
            get
            {
                return m_RemoveToolItemCommand;
            }
        }

        private TorsaVoCommand m_ApplyChangedCompositeCommandInfoCommand;
        public TorsaVoCommand ApplyChangedCommandInfo
        {
            get
            {
                return m_ApplyChangedCompositeCommandInfoCommand;
            }
        }

        #endregion

        /// <summary>
        /// A clone is added, so the same available item can be added more than once and every child
        /// entry stays independent. The add raises CollectionChanged, which refreshes the
        /// first-child state.
        /// </summary>
        public void AddSelectedToolItem()
        {
            if( SelectedToolItem == null || CompositeChildren == null )
            {
                return;
            }
            FlexListItem clone = SelectedToolItem.Clone();
            CompositeChildren.Add(clone);
        }

        public void RemoveSelectedToolItem()
        {
            // Does nothing when there is no selection or no current child list.
            if (SelectedCompositeChildren == null || SelectedCompositeChildren.Count() == 0 || CompositeChildren == null)
            {
                return;
            }
            int nCount = SelectedCompositeChildren.Count();
            // Walks from the end so that indexes stay valid if removing an item from
            // CompositeChildren also drops it from the selection collection.
            for (int i = nCount - 1; i >= 0; --i)
            {
                FlexListItem item = SelectedCompositeChildren[i];
                CompositeChildren.Remove(item);
            }
        }

        /// <summary>
        /// The last count passed through CompositeChildrenCount, used to detect the move to or from
        /// an empty composite.
        /// </summary>
        private int m_nCompositeChildrenCount;
        /// <summary>
        /// The list is created once and refilled in place, so bindings keep pointing at the same
        /// collection.
        /// </summary>
        private FlexCollection<FlexListItem> m_AvailableCompositeChildren = new FlexCollection<FlexListItem>();
        public FlexCollection<FlexListItem> AvailableCompositeToolItems
        {
            get
            {
                return m_AvailableCompositeChildren;
            }
        }
        /// <summary>
        /// Clears the list and refills it from CustomizationManager, which returns the primary list
        /// for an empty composite or the secondary list otherwise.
        /// </summary>
        private void UpdateAvailableCompositeToolItems()
        {
            m_AvailableCompositeChildren.Clear();
            FlexCollection<FlexListItem> availableItems = null;
            if (CompositeChildrenCount == 0) //Primary
            {
                CustomizationManager.CreatePrimaryCompositeToolItemsList(ref availableItems);
            }
            else //Secondary
            {
                CustomizationManager.CreateSecondaryCompositeToolItemsList(ref availableItems);
            }
            m_AvailableCompositeChildren.AddRange(availableItems);
            OnPropertyChanged("AvailableCompositeToolItems");
        }

        #region

        /// <summary>
        /// Runs on every change to the current child list. It resets the count, which may switch
        /// the available list, and updates the model from the first child.
        /// </summary>
        protected void CompositeChildren_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CompositeCommandModel model = SelectedCommandModel as CompositeCommandModel;
            if (model == null)
            {
                return;
            }

            CompositeChildrenCount = CompositeChildren.Count();
            if (CompositeChildren == null || CompositeChildrenCount == 0)
            {
                // An empty composite resets the first-child state of the model by passing null.
                model.UpdateAccordingToFirstChild(null);
            }
            else
            {
                FlexListItem firstChildItem = CompositeChildren[0];
                long nFirstChildID = firstChildItem.ID;

                FlexToolBarBaseButton firstChildButton;
                // When the first child's ID cannot be resolved to a tool item, the model keeps its
                // previous first-child state.
                if( TorsaVoToolItemManager.GetToolItem(nFirstChildID, out firstChildButton) )
                {
                    model.UpdateAccordingToFirstChild(firstChildButton);
                }
            }

            OnPropertyChanged("HasCompositeChildren");
            OnPropertyChanged("CanCreateCompositeCommand");
            OnPropertyChanged("CanUpdateCompositeCommand");
        }

        #endregion

        /// <summary>
        /// Unsubscribes from the manager event first, so no model is loaded while the panel is
        /// being torn down.
        /// </summary>
        public override void Dispose()
        {
            TorsaVoToolItemManager.SelectedItemChangedEvent -= new SelectedItemChangedEventHandler(TorsaVoToolItemManager_SelectedItemChangedEvent);
            if (CompositeChildren != null)
            {
                // Clearing the list raises CollectionChanged while the handler is still attached;
                // setting the list to null then detaches it.
                CompositeChildren.Clear();
                CompositeChildren = null;
            }
            if (SelectedCompositeChildren != null)
            {
                SelectedCompositeChildren.Clear();
                SelectedCompositeChildren = null;
            }
            if (m_CompositeToolItems != null)
            {
                m_CompositeToolItems.Clear();
                m_CompositeToolItems = null;
            }
            base.Dispose();
        }
    }
}
