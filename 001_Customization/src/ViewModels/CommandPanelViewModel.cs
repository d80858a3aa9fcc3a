using System;
using System.Linq;
using System.Windows;
using TallaTor;
using Customization.Commands;
using Customization.Models;

namespace Customization.ViewModels
{
    /// <summary>
    /// Adds apply and delete commands, and follows the manager's selection to choose which command
    /// is edited.
    /// </summary>
    public class CommandPanelViewModel : BaseCommandViewModel
    {
        #region Private Fields
        private TorsaVoCommand m_ApplyChangedCommandInfoCommand = null;
        private TorsaVoCommand m_DeleteCommand = null;
        #endregion

        #region Public Constructors

        public CommandPanelViewModel()
            : base()
        {
            // the existing IDs definition is loaded from the Customization assembly. 
            ResourceDictionary idDef = new ResourceDictionary();
            idDef.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);

            // Command buttons
            long id = (long)idDef["CUSTOMIZATION_APPLYCHANGEDCOMMANDINFO_COMMAND_ID"];
            m_ApplyChangedCommandInfoCommand = new ApplyChangedCommandInfoCommand(id, this, true);

            id = (long)idDef["CUSTOMIZATION_DELETECOMMAND_COMMAND_ID"];
            m_DeleteCommand = new DeleteCommand(id, this, true);

            // register the selected item changed event to update the SelectedCommandModel
            TorsaVoToolItemManager.SelectedItemChangedEvent += TorsaVoToolItemManager_SelectedItemChangedEvent;
        }

        protected void TorsaVoToolItemManager_SelectedItemChangedEvent(object sender, ItemChangedEventArgs e)
        {
            // Selection changes are ignored while there are no tool items, including after
            // Dispose, when ToolItems is null.
            if (this.ToolItems == null || this.ToolItems.Count() == 0)
                return;

            if (e.NewSelectedItem == null || !(e.NewSelectedItem is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton button = e.NewSelectedItem as FlexToolBarBaseButton;
            if (button.CompositeChildrenIds != null)
                return;

            // A copied button is edited through the button it came from, so both share one
            // CommandModel ID.
            long id = button.OriginalButton == null ? button.ID : button.OriginalButton.ID;
            this.SelectedCommandModel = CustomizationManager.GenerateCommandModel(id);
        }
        #endregion

        #region Public Properties

        public TorsaVoCommand ApplyChangedCommandInfo
        {
            get
            {
                return m_ApplyChangedCommandInfoCommand;
            }
        }

        public TorsaVoCommand DeleteCommand
        {
            get
            {
                return m_DeleteCommand;
            }
        }

        #endregion

        #region Internal Methods

        internal void Delete()
        {
            if (this.SelectedCommandModel == null || !this.SelectedCommandModel.AllowToBeDeleted)
                return;

            // Get the FlexListItem corresponding to the deleted item from the ToolItems Array.
            FlexListItem itemToDelete = this.ToolItems.Where(x => x.ID == SelectedCommandModel.ToolItem.ID).FirstOrDefault();

            if (itemToDelete == null)  // This would only happen if the item shown in the Properties pane is not inside the ToolItems array which should never happen.
                return;            

            // Get the index of the deleted item before deleting.
            int deletedIndex = this.ToolItems.IndexOf(itemToDelete);

            TorsaVoToolItemManager.DeleteToolItemByID(SelectedCommandModel.ToolItem.ID);

            // The collection is the same, but no collection changed was fired and we want the combo box selection to update so we select the item now at the deleted index, or none
            FlexListItem selectedItem = null;
            // This chooses the item that moved into the gap. Example: if index 2 of 3 items is
            // deleted, 2 items remain, so index 1 is selected. If nothing remains, the selection
            // is cleared.
            if (this.ToolItems.Count() > 0)  // If we just have one setting the selected index to 0 should retain the right target.
            {
                if (deletedIndex < this.ToolItems.Count())  // Default to the itemen index in the collection.
                    selectedItem = this.ToolItems[deletedIndex];
                else                                        // The index is out of range, Default to the last item.
                    selectedItem = this.ToolItems[deletedIndex - 1];
            }

            // Assigning through the property disposes the old model and raises AllowToBeDeleted.
            this.SelectedCommandModel = selectedItem == null ? null : CustomizationManager.GenerateCommandModel(selectedItem.ID);
        }

        public bool AllowToBeDeleted
        {
            get
            {
                return SelectedCommandModel != null && SelectedCommandModel.AllowToBeDeleted;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribes before base.Dispose, which clears ToolItems.
            TorsaVoToolItemManager.SelectedItemChangedEvent -= TorsaVoToolItemManager_SelectedItemChangedEvent;

            base.Dispose();
        }

        #endregion

        #region Public Properties
        public override CommandModel SelectedCommandModel
        {
            get
            {
                return m_SelectedCommandModel;
            }
            set
            {
                // This check runs before the base setter. Without it, assigning the same model
                // would still raise AllowToBeDeleted with nothing changed.
                if (m_SelectedCommandModel == value)
                    return;

                base.SelectedCommandModel = value;

                OnPropertyChanged("AllowToBeDeleted");
            }
        }
        #endregion
    }
}
