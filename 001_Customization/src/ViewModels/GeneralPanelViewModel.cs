/*
 * Backs the general customization panel by building the option lists a view binds to: container
 * type descriptions, font weight and style names, and font colors from TallaTorUtil. It also
 * exposes the container type models read from CustomizationManager. The constructor wires
 * ApplyGeneralCommand to this instance and preselects the MENU model. IsDirty and Apply both walk
 * CustomizationManager.ContainerTypeModels, so any dirty model there, selected or not, makes the
 * panel dirty and is applied by Apply.
 */
using System.ComponentModel;
using System;
using System.Windows;
using System.Collections.Generic;
using Customization.Models;
using TallaTor;
using System.Reflection;
using System.ComponentModel.Design;
using Customization.Commands;

namespace Customization.ViewModels
{
	public class GeneralPanelViewModel : INotifyPropertyChanged, IDisposable
	{
		#region public Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region member variable
		IList<string>	m_FontStylesList;
		IList<string>	m_FontWeightsList;
		List<string>	m_ContainerTypesList;
		protected Models.General.ContainerTypeModel	m_SelectedContainerTypeModel;
		TorsaVoCommand	m_ApplyGeneralCommand;
		#endregion

		#region constructor
		public GeneralPanelViewModel()
		{
			ResourceDictionary xResourceDictionary = new System.Windows.ResourceDictionary();
			xResourceDictionary.Source = new Uri("pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", System.UriKind.RelativeOrAbsolute);
			// The entry must exist and hold a boxed long; otherwise this unboxing cast throws and
			// the view model is not constructed.
			long xCommandID = (long)xResourceDictionary["CUSTOMIZATION_APPLYGENERAL_COMMAND_ID"];
			m_ApplyGeneralCommand = new Customization.Commands.ApplyGeneralCommand(xCommandID, this, true);

			m_ContainerTypesList = new System.Collections.Generic.List<string>();
			System.Collections.Generic.IList<ContainerType> xValuesList = (IList<ContainerType>)System.Enum.GetValues(typeof(ContainerType));
			foreach (ContainerType xValue in xValuesList)
			{
				// UNKNOWN is a sentinel and never offered as a choice. Values without a
				// DescriptionAttribute are also left out, so the list holds descriptions, not enum
				// names.
				if (xValue == ContainerType.UNKNOWN)
					continue;
				System.Reflection.FieldInfo xFieldInfo = xValue.GetType().GetField(xValue.ToString());
				System.ComponentModel.DescriptionAttribute[] xAttributes = (DescriptionAttribute[])xFieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (xAttributes != null && xAttributes.Length > 0)
					m_ContainerTypesList.Add(xAttributes[0].Description);
			}
		
			//FontWeight property converter.
			System.Type xFontWeightsType = typeof(System.Windows.FontWeights);
			System.Windows.FontWeightConverter xFontWeightConverter = new System.Windows.FontWeightConverter();
			System.Reflection.PropertyInfo[] xPropertyInfoArray = xFontWeightsType.GetProperties();
			m_FontWeightsList = new List<string>();
			foreach (System.Reflection.PropertyInfo xProperty in xPropertyInfoArray)
			{
				// Each FontWeights property name is parsed back into a weight and kept only if
				// that weight prints as the same name. A weight has only one ToString text, so
				// names sharing one weight yield at most one entry and the list holds no duplicate
				// weights.
				System.Windows.FontWeight xFontWeight = (System.Windows.FontWeight)xFontWeightConverter.ConvertFromString(xProperty.Name);
				if (xFontWeight.ToString() != xProperty.Name)
					continue;
				m_FontWeightsList.Add(xProperty.Name);
			}

			//FontStyle property converter.
			System.Type xFontStylesType = typeof(System.Windows.FontStyles);
			// Every FontStyles property name is kept, with no round-trip filter.
			xPropertyInfoArray = xFontStylesType.GetProperties();
			m_FontStylesList = new List<string>();
			foreach (System.Reflection.PropertyInfo xProperty in xPropertyInfoArray)
				m_FontStylesList.Add(xProperty.Name);

			// The menu container is selected at start. Find returns null when no model has that
			// type, and the selection is then empty.
			SelectedContainerTypeModel = CustomizationManager.ContainerTypeModels.Find(delegate(Models.General.ContainerTypeModel x)
			{
				return x.ContainerType == ContainerType.MENU;
			});
		}
		#endregion

		#region protected method
		/// <summary>
		/// Raises PropertyChanged for the given name; with no subscribers it does nothing.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region public Methods
		/// <summary>
		/// Only suppresses finalization; no state is released, so the lists and command stay usable
		/// afterwards.
		/// </summary>
		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		#endregion

		#region public Properties
		public IList<string> FontStylesList { get { return m_FontStylesList; } }
		public IList<string> FontWeightsList { get { return m_FontWeightsList; } }
		public IList<string> FontColorsList { get { return TallaTorUtil.FontColorsList; } }
		public IList<string> ContainerTypes
		{
			get
			{
				return m_ContainerTypesList;
			}
		}
		public Models.General.ContainerTypeModel SelectedContainerTypeModel
		{
			get
			{
				return m_SelectedContainerTypeModel;
			}
			set
			{
				// Assigning the same reference is ignored, so no change event fires for it.
				if (m_SelectedContainerTypeModel == value)
					return;
				m_SelectedContainerTypeModel = value;
				this.OnPropertyChanged("SelectedContainerTypeModel");
			}
		}
		/// <summary>
		/// Reads CustomizationManager.ContainerTypeModels on each get, the same source that IsDirty
		/// and Apply iterate and that the constructor searched for the MENU model.
		/// </summary>
		public FlexCollection<Models.General.ContainerTypeModel> ContainerTypeModels
		{
			get
			{
				return CustomizationManager.ContainerTypeModels;
			}
		}
		public TorsaVoCommand ApplyGeneralCommand { get { return m_ApplyGeneralCommand; } }
		public bool IsDirty
		{
			get
			{
				// A null collection counts as clean and gives false. Otherwise the first dirty
				// model found returns true; with three models and only the last one dirty, the
				// result is still true.
				if (CustomizationManager.ContainerTypeModels != null)
				{
					foreach (Models.General.ContainerTypeModel xModel in CustomizationManager.ContainerTypeModels)
					{
						if (xModel.IsDirty)
							return true;
					}
				}
				return false;
			}
		}
		#endregion

		#region internal Functions
		/// <summary>
		/// Calls Apply(true) only on dirty models, so clean models are left alone.
		/// </summary>
		internal void Apply()
		{
			foreach (Models.General.ContainerTypeModel xModel in CustomizationManager.ContainerTypeModels)
			{
				if (xModel.IsDirty)
					xModel.Apply(true);
			}
		}
		#endregion
	}
}
