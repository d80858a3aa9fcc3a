/*
 * Backs the task group panel by listing the groups from TorsaVoToolItemManager.TaskGroups behind a
 * leading "New Task Group" placeholder. It keeps one TaskGroupPropertiesEditorModel for the
 * selected item. Choosing an item goes through SelectedTaskGroup, which builds the editor; the
 * editor setter disposes the previous editor and re-raises the button flags the view binds to.
 * Apply, Create and Delete act on that editor. After a successful Create or Delete, the whole list
 * is rebuilt as a new instance and an item is reselected. The font weight, style and alignment
 * lists are built once in the constructor.
 */
using Customization.Commands.TaskGroups;
using Customization.Models;
using Customization.Models.TaskGroups;
using TallaTor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Customization.ViewModels
{
	public class TaskGroupPanelViewModel : INotifyPropertyChanged, IDisposable
	{
		#region public Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region member variable
		FlexCollection<FlexListItem>					m_TaskGroupsList;
		IList<string>									m_FontStylesList;
		IList<string>									m_FontWeightsList;
		IList<string>									m_AlignmentsList;
		TaskGroupPropertiesEditorModel					m_SelectedTaskGroupPropertiesEditorModel;
		FlexListItem									m_SelectedTaskGroup;
		TorsaVoCommand									m_ApplyCommand;
		TorsaVoCommand									m_CreateCommand;
		TorsaVoCommand									m_DeleteCommand;
		#endregion

		#region constructor
		public TaskGroupPanelViewModel()
		{
			//FontWeight property converter.
			System.Type xFontWeightsType = typeof(System.Windows.FontWeights);
			System.Windows.FontWeightConverter xFontWeightConverter = new System.Windows.FontWeightConverter();
			System.Reflection.PropertyInfo[] xPropertyInfoArray = xFontWeightsType.GetProperties();
			m_FontWeightsList = new System.Collections.Generic.List<string>();
			foreach (System.Reflection.PropertyInfo xProperty in xPropertyInfoArray)
			{
				// Kept only when the parsed weight prints back as the same name, so names sharing
				// one weight give at most one entry.
				System.Windows.FontWeight xFontWeight = (System.Windows.FontWeight)xFontWeightConverter.ConvertFromString(xProperty.Name);
				if (xFontWeight.ToString() != xProperty.Name)
					continue;
				m_FontWeightsList.Add(xProperty.Name);
			}

			//FontStyle property converter.
			System.Type xFontStylesType = typeof(System.Windows.FontStyles);
			xPropertyInfoArray = xFontStylesType.GetProperties();
			m_FontStylesList = new System.Collections.Generic.List<string>();
			foreach (System.Reflection.PropertyInfo xProperty in xPropertyInfoArray)
				m_FontStylesList.Add(xProperty.Name);

			m_AlignmentsList = new System.Collections.Generic.List<string>();
			IList<CONTENT_HORIZONTAL_ALIGNMENT> xValuesList = (IList<CONTENT_HORIZONTAL_ALIGNMENT>)System.Enum.GetValues(typeof(CONTENT_HORIZONTAL_ALIGNMENT));
			foreach (CONTENT_HORIZONTAL_ALIGNMENT xValue in xValuesList)
			{
				// UNDEFINED is skipped. Values without a DescriptionAttribute are dropped, so the
				// alignment list holds descriptions only.
				if (xValue == CONTENT_HORIZONTAL_ALIGNMENT.UNDEFINED)
					continue;
				System.Reflection.FieldInfo xFieldInfo = xValue.GetType().GetField(xValue.ToString());
				System.ComponentModel.DescriptionAttribute[] xAttributes = (DescriptionAttribute[])xFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (xAttributes != null && xAttributes.Length > 0)
					m_AlignmentsList.Add(xAttributes[0].Description);
			}

			// The list must exist before the Find below. Find selects the item carrying
			// NewTaskGroupID, which the placeholder has, so the panel starts on the new-group
			// editor.
			CreateTaskGroupList();

			SelectedTaskGroup = m_TaskGroupsList.Find(delegate(FlexListItem x)
			{
				return x.ID == CustomizationManager.NewTaskGroupID;
			});

			ResourceDictionary xResourceDictionary = new System.Windows.ResourceDictionary();
			xResourceDictionary.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", System.UriKind.RelativeOrAbsolute);
			// Each of the three keys must exist and hold a boxed long, or the unboxing cast
			// throws.
			long xCommandID = (long)xResourceDictionary["CUSTOMIZATION_TASKGROUP_APPLY_COMMAND_ID"];
			m_ApplyCommand = new Customization.Commands.TaskGroups.TaskGroupPropertiesApplyCommand(xCommandID, this, true);

			xCommandID = (long)xResourceDictionary["CUSTOMIZATION_TASKGROUP_CREATE_COMMAND_ID"];
			m_CreateCommand = new Customization.Commands.TaskGroups.TaskGroupPropertiesCreateCommand(xCommandID, this, true);

			xCommandID = (long)xResourceDictionary["CUSTOMIZATION_TASKGROUP_DELETE_COMMAND_ID"];
			m_DeleteCommand = new Customization.Commands.TaskGroups.TaskGroupPropertiesDeleteCommand(xCommandID, this, true);
		}
		#endregion

		#region protected method
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region public Methods
		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		#endregion

		#region public Properties
		public bool IsDirty
		{
			get
			{
				// Only the current editor's flag counts; with no editor the result is false.
				return (SelectedTaskGroupPropertiesEditorModel != null) && SelectedTaskGroupPropertiesEditorModel.IsDirty;
			}
		}
		public FlexCollection<FlexListItem> TaskGroups { get { return m_TaskGroupsList; } }
		public IList<string> FontStylesList { get { return m_FontStylesList; } }
		public IList<string> FontWeightsList { get { return m_FontWeightsList; } }
		public IList<string> FontColorsList { get { return TallaTorUtil.FontColorsList; } }
		public IList<string> AlignmentsList { get { return m_AlignmentsList; } }
		/// <summary>
		/// Rebuilds the list as a new collection: the placeholder first, then one item per
		/// TaskGroups entry, using each group's own ID and Text. With two groups the list has three
		/// items. The old collection is cleared first, and TaskGroups is raised so bindings switch
		/// to the new instance. The previously selected item object is not part of the new list.
		/// </summary>
		private void CreateTaskGroupList()
		{
			if (m_TaskGroupsList != null)
			{
				m_TaskGroupsList.Clear();
				m_TaskGroupsList = null;
			}
			m_TaskGroupsList = new FlexCollection<FlexListItem>();
			FlexListItem xFlexItem = new FlexListItem();
			xFlexItem.Text = "New Task Group";
			xFlexItem.ID = CustomizationManager.NewTaskGroupID;
			// Only the placeholder gets NewItemBackground, which sets it apart from real groups.
			xFlexItem.Background = CustomizationManager.NewItemBackground;
			m_TaskGroupsList.Add(xFlexItem);

			System.Collections.Generic.Dictionary<long, TallaTor.TaskGroup> xTaskGroups = TorsaVoToolItemManager.TaskGroups;
			foreach (KeyValuePair<long, TallaTor.TaskGroup> xTaskGroupPair in xTaskGroups)
			{
				xFlexItem = new FlexListItem();
				xFlexItem.Text = xTaskGroupPair.Value.Text;
				xFlexItem.ID = xTaskGroupPair.Value.ID;
				m_TaskGroupsList.Add(xFlexItem);
			}
			this.OnPropertyChanged("TaskGroups");
		}
		public FlexListItem SelectedTaskGroup
		{
			get
			{
				return m_SelectedTaskGroup;
			}
			set
			{
				// The same reference is ignored, so reselecting the current item keeps its
				// existing editor instead of building a new one.
				if (m_SelectedTaskGroup == value)
					return;
				m_SelectedTaskGroup = value;
				if (m_SelectedTaskGroup == null)
					SelectedTaskGroupPropertiesEditorModel = null;
				else
				{
					TallaTor.TaskGroup xTaskGroup;
					// A real group is looked up first. Only when the ID is not in TaskGroups does
					// the placeholder ID get a fresh new-group editor. Any other ID whose group is
					// no longer in TaskGroups leaves no editor.
					bool isFound = TallaTor.TorsaVoToolItemManager.TaskGroups.TryGetValue(m_SelectedTaskGroup.ID, out xTaskGroup);
					if (isFound)
						SelectedTaskGroupPropertiesEditorModel = new TaskGroupPropertiesEditorModel(xTaskGroup);
					else if (m_SelectedTaskGroup.ID == CustomizationManager.NewTaskGroupID)
						SelectedTaskGroupPropertiesEditorModel = new TaskGroupPropertiesEditorModel(CustomizationManager.NewTaskGroupID);
					else
						SelectedTaskGroupPropertiesEditorModel = null;
				}
				// Raised after the editor is replaced, so listeners reading the editor see the one
				// matching the new selection.
				this.OnPropertyChanged("SelectedTaskGroup");
			}
		}
		public TaskGroupPropertiesEditorModel SelectedTaskGroupPropertiesEditorModel
		{
			get
			{
				return m_SelectedTaskGroupPropertiesEditorModel;
			}
			set
			{
				if (m_SelectedTaskGroupPropertiesEditorModel == value)
					return;
				// This view model owns the editor, so the old one is disposed before the new one
				// is stored.
				if (m_SelectedTaskGroupPropertiesEditorModel != null)
				{
					m_SelectedTaskGroupPropertiesEditorModel.Dispose();
					m_SelectedTaskGroupPropertiesEditorModel = null;
				}
				m_SelectedTaskGroupPropertiesEditorModel = value;
				this.OnPropertyChanged("SelectedTaskGroupPropertiesEditorModel");
				// The four flags below all derive from the editor, so each is re-raised here.
				this.OnPropertyChanged("AllowToBeDeleted");
				this.OnPropertyChanged("ShowUseDefaultButton");
				this.OnPropertyChanged("ShowCreateButton");
				this.OnPropertyChanged("ShowApplyButton");
			}
		}
		public TorsaVoCommand ApplyCommand { get { return m_ApplyCommand; } }
		public TorsaVoCommand CreateCommand { get { return m_CreateCommand; } }
		public TorsaVoCommand DeleteCommand { get { return m_DeleteCommand; } }
		#endregion

		#region internal Functions
		internal void Apply()
		{
			if (SelectedTaskGroupPropertiesEditorModel == null)
				return;
			SelectedTaskGroupPropertiesEditorModel.Apply();
		}
		#endregion

		#region Can execute status

		#region Enable status
		public bool AllowToBeDeleted
		{
			get
			{
				return (SelectedTaskGroupPropertiesEditorModel != null) && SelectedTaskGroupPropertiesEditorModel.AllowToBeDeleted;
			}
		}
		public bool ShowUseDefaultButton
		{
			get
			{
				// True for a real group that cannot be deleted, e.g. an existing group whose
				// editor reports AllowToBeDeleted false. The placeholder never qualifies.
				return (SelectedTaskGroupPropertiesEditorModel != null) &&
						!SelectedTaskGroupPropertiesEditorModel.AllowToBeDeleted &&
						m_SelectedTaskGroup.ID != CustomizationManager.NewTaskGroupID;
			}
		}
		public bool ShowCreateButton
		{
			get
			{
				// Only the placeholder, with an editor present, shows Create.
				return (SelectedTaskGroupPropertiesEditorModel != null) &&
						m_SelectedTaskGroup.ID == CustomizationManager.NewTaskGroupID;
			}
		}
		public bool ShowApplyButton
		{
			get
			{
				// The exact complement of ShowCreateButton, so with no editor at all the Apply
				// button is shown.
				return !ShowCreateButton;
			}
		}
		#endregion
		#endregion

		#region internal Functions
		internal bool Create()
		{
			if (SelectedTaskGroupPropertiesEditorModel == null ||
				m_SelectedTaskGroup.ID != CustomizationManager.NewTaskGroupID)
				return false;

			// The dirty flag is cleared before Create and restored only when Create returns null,
			// so a failed create leaves the editor as dirty as it was.
			bool xWasDirty = SelectedTaskGroupPropertiesEditorModel.IsDirty;
			SelectedTaskGroupPropertiesEditorModel.IsDirty = false;
			var xTaskGroup = SelectedTaskGroupPropertiesEditorModel.Create();
			if (xTaskGroup == null)
			{
				SelectedTaskGroupPropertiesEditorModel.IsDirty = xWasDirty;
				return false;
			}
			// The old list items are gone after the rebuild, so the new group is found again by
			// its ID. If no item has that ID, the selection and the editor become null.
			this.CreateTaskGroupList();
			this.SelectedTaskGroup = this.m_TaskGroupsList.Find(delegate(FlexListItem x)
			{
				return x.ID == xTaskGroup.ID;
			});
			return true;
		}
		/// <summary>
		/// Refuses the placeholder and the case with no editor. After a successful delete, the list
		/// is rebuilt and the placeholder is selected, which replaces and disposes the deleted
		/// group's editor.
		/// </summary>
		internal bool Delete()
		{
			if (SelectedTaskGroupPropertiesEditorModel == null ||
				m_SelectedTaskGroup.ID == CustomizationManager.NewTaskGroupID)
				return false;

			SelectedTaskGroupPropertiesEditorModel.IsDirty = false;
			bool xResult = SelectedTaskGroupPropertiesEditorModel.Delete();
			if (xResult)
			{
				this.CreateTaskGroupList();
				this.SelectedTaskGroup = this.m_TaskGroupsList.Find(delegate(FlexListItem x)
				{
					return x.ID == CustomizationManager.NewTaskGroupID;
				});
				return true;
			}
			return false;
		}
		#endregion
	}
}
