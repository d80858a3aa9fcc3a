/*
 * Backs the task button panel with the task buttons supplied by
 * CustomizationManager.CreateTaskButtonsList and the descriptions of the TaskButtonType values.
 * Selecting a button builds a TaskPropertiesEditorModel for its TaskButton, and the editor setter
 * disposes the previous editor. IsDirty and Apply act only on that current editor. Nothing is
 * selected at construction, so both do nothing until the view sets SelectedTaskButton.
 */
using Customization.Commands.ContainerEditor;
using Customization.Commands.TaskGroups;
using Customization.Models;
using Customization.Models.Tasks;
using TallaTor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Customization.ViewModels
{
	public class TaskPanelViewModel : INotifyPropertyChanged, IDisposable
	{
		#region public Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region member variable
		FlexCollection<TaskListItem> m_TaskButtonsList;
		List<string>	m_ButtonTypeList;
		TaskPropertiesEditorModel						m_SelectedTaskPropertiesEditorModel;
		TaskListItem									m_SelectedTaskButton;
		TorsaVoCommand									m_ApplyCommand;
		#endregion

		#region constructor
		public TaskPanelViewModel()
		{
			m_TaskButtonsList = new FlexCollection<TaskListItem>();
			// Passed by ref, so the manager may fill the empty collection or swap in another
			// instance; TaskButtons returns whatever this field holds afterwards.
			CustomizationManager.CreateTaskButtonsList(
				ref m_TaskButtonsList);

			m_ButtonTypeList = new System.Collections.Generic.List<string>();
			IList<TaskButtonType> xValuesList = (IList<TaskButtonType>)System.Enum.GetValues(typeof(TaskButtonType));
			foreach (TaskButtonType xValue in xValuesList)
			{
				// UNKNOWN and values without a DescriptionAttribute are left out, so the list
				// holds descriptions only.
				if (xValue == TaskButtonType.UNKNOWN)
					continue;
				System.Reflection.FieldInfo xFieldInfo = xValue.GetType().GetField(xValue.ToString());
				System.ComponentModel.DescriptionAttribute[] xAttributes = (DescriptionAttribute[])xFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (xAttributes != null && xAttributes.Length > 0)
					m_ButtonTypeList.Add(xAttributes[0].Description);
			}

			ResourceDictionary xResourceDictionary = new System.Windows.ResourceDictionary();
			xResourceDictionary.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", System.UriKind.RelativeOrAbsolute);
			// A missing or non-long entry makes this unboxing cast throw.
			long xCommandID = (long)xResourceDictionary["CUSTOMIZATION_TASKBUTTON_APPLY_COMMAND_ID"];
			m_ApplyCommand = new Customization.Commands.ContainerEditor.TaskButtonPropertiesApplyCommand(xCommandID, this, true);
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
		/// <summary>
		/// Empties both lists in place. TaskButtons and ButtonTypeList return these same instances,
		/// so anything bound to them sees empty lists afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			m_TaskButtonsList.Clear();
			m_ButtonTypeList.Clear();
			GC.SuppressFinalize(this);
		}
		#endregion

		#region public Properties
		public IList<string> ButtonTypeList { get { return m_ButtonTypeList; } }
		public FlexCollection<TaskListItem> TaskButtons { get { return m_TaskButtonsList; } }
		public TaskListItem SelectedTaskButton
		{
			get
			{
				return m_SelectedTaskButton;
			}
			set
			{
				// Reselecting the same item is ignored; any other change builds a fresh editor
				// from the item's TaskButton.
				if (m_SelectedTaskButton == value)
					return;
				m_SelectedTaskButton = value;
				if (m_SelectedTaskButton == null)
					SelectedTaskPropertiesEditorModel = null;
				else
					SelectedTaskPropertiesEditorModel = new TaskPropertiesEditorModel(m_SelectedTaskButton.TaskButton);
				this.OnPropertyChanged("SelectedTaskButton");
			}
		}
		public TaskPropertiesEditorModel SelectedTaskPropertiesEditorModel
		{
			get
			{
				return m_SelectedTaskPropertiesEditorModel;
			}
			set
			{
				if (m_SelectedTaskPropertiesEditorModel == value)
					return;
				// This view model owns the editor, so the old one is disposed before being
				// replaced.
				if (m_SelectedTaskPropertiesEditorModel != null)
				{
					m_SelectedTaskPropertiesEditorModel.Dispose();
					m_SelectedTaskPropertiesEditorModel = null;
				}
				m_SelectedTaskPropertiesEditorModel = value;
				this.OnPropertyChanged("SelectedTaskPropertiesEditorModel");
			}
		}
		public TorsaVoCommand ApplyCommand { get { return m_ApplyCommand; } }
		#endregion

		#region public status
		public bool IsDirty
		{
			get
			{
				return (SelectedTaskPropertiesEditorModel != null) && SelectedTaskPropertiesEditorModel.IsDirty;
			}
		}
		#endregion

		#region internal Functions
		/// <summary>
		/// Without a selected editor this does nothing.
		/// </summary>
		internal void Apply()
		{
			if (SelectedTaskPropertiesEditorModel == null)
				return;
			SelectedTaskPropertiesEditorModel.Apply();
		}
		#endregion
	}
}
