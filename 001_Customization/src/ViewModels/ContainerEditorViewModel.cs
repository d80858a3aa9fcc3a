/*
 * Backs a WPF editor for customizing toolbars, context menus, menus and ribbon menus. The user
 * picks a container type, which fills Containers, and then a container ID, which builds the
 * matching properties editor model and the SubContainers list. The constructor loads command IDs
 * from a XAML resource dictionary, fills the tool item lists and the fixed choice lists, and
 * subscribes to four static TorsaVoToolItemManager events. Those static events keep this instance
 * reachable until Dispose unsubscribes them. Selection flows from type to ID to editor model, and
 * each setter raises change notices for the properties that depend on it. Apply, Create and Delete
 * act through the current editor model and then patch the Containers rows to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using TallaTor;

namespace Customization.ViewModels
{
	public class ContainerEditorViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// -1 means no container is chosen. ContainerSelected, the ID setter,
		/// CreateSubContainerList and Apply all test for this value.
		/// </summary>
		private long m_SelectedContainerID = -1L;
		private TorsaVoCommand m_ApplyCommand;
		private TorsaVoCommand m_CreateCommand;
		private TorsaVoCommand m_DeleteCommand;
		private TorsaVoCommand m_SelectImageCommand;
		private TorsaVoCommand m_SelectHelpFileCommand;

		public event PropertyChangedEventHandler PropertyChanged;

		private List<string> m_FontStylesList;

		private List<string> m_FontWeightsList;

		private List<string> m_ContainerTypesList;

		private List<ALIGNMENT> m_AlignmentList;

		private List<ToolBarItemDisplayStyle> m_AppearenceList;

		private List<TextImageRelation> m_RelationList;

		/// <summary>
		/// Starts at UNKNOWN, so the constructor's assignment of UNKNOWN changes nothing. Any other
		/// value, set through the property, rebuilds the container list.
		/// </summary>
		private ContainerType m_nSelectedContainerType = ContainerType.UNKNOWN;

		/// <summary>
		/// Holds the rows for the containers of the chosen type. It is null while the type is
		/// UNKNOWN or is a type CreateContainerList has no case for.
		/// </summary>
		private FlexCollection<FlexListItem> m_ContainersList;

		/// <summary>
		/// Lists the kinds of child container the selected container can hold, keyed by the IDs in
		/// m_lsItemID_Name. It is null when no container is selected.
		/// </summary>
		private FlexCollection<FlexListItem> m_SubContainersList;

		private FlexCollection<FlexListItem> m_CompositeToolItems;

		/// <summary>
		/// Protected, so derived classes see the same list that the event handlers keep in step
		/// with the tool item manager.
		/// </summary>
		protected FlexCollection<FlexListItem> m_ToolItems;

		/// <summary>
		/// This view model owns the current model: the property setter disposes the previous one
		/// whenever a different one is assigned.
		/// </summary>
		private Customization.Models.Editor.ContainerPropertiesEditorModel m_SelectedContainerPropertiesEditorModel;

		#region Startup

		public ContainerEditorViewModel()
		{
			// Each command ID is read from this dictionary by key and unboxed straight to long. A
			// key whose value is missing or is another boxed type therefore makes the constructor
			// throw.
			var res = new ResourceDictionary();
			res.Source = new Uri(@"pack://application:,,,/Customization;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);

			long apllyID = (long)res["CUSTOMIZATION_CONTAINEREDITOR_APPLY_COMMAND_ID"];
			m_ApplyCommand = new Customization.Commands.ContainerEditor.PropertiesApplyCommand(apllyID, this, true);

			long createID = (long)res["CUSTOMIZATION_CONTAINEREDITOR_CREATE_COMMAND_ID"];
			m_CreateCommand = new Customization.Commands.ContainerEditor.ContainerCreateCommand(createID, this, true);

			long deleteID = (long)res["CUSTOMIZATION_CONTAINEREDITOR_DELETE_COMMAND_ID"];
			m_DeleteCommand = new Customization.Commands.ContainerEditor.ContainerDeleteCommand(deleteID, this, true);

			long selectImageID = (long)res["CUSTOMIZATION_CONTAINEREDITOR_SELECTIMAGE_COMMAND_ID"];
			m_SelectImageCommand = new Customization.Commands.ContainerEditor.PropertiesSelectImageCommand(selectImageID, this, true);

			long selectHelpFileID = (long)res["CUSTOMIZATION_CONTAINEREDITOR_SELECTHELPFILE_COMMAND_ID"];
			m_SelectHelpFileCommand = new Customization.Commands.ContainerEditor.PropertiesSelectHelpFileCommand(selectHelpFileID, this, true);


			m_ToolItems = new FlexCollection<FlexListItem>();
			// Both lists are filled once here. After that, only the tool item manager's events
			// add, remove or rename their rows.
			CustomizationManager.CreateToolItemsList(ref m_ToolItems);

			m_CompositeToolItems = new FlexCollection<FlexListItem>();
			CustomizationManager.CreateCompositeToolItemsList(ref m_CompositeToolItems, false);

			m_ContainerTypesList = new List<string>();
			// Enum.GetValues returns a ContainerType[], which implements IList<ContainerType>, so
			// the as cast succeeds. Only members that carry a DescriptionAttribute get a row, and
			// the row shows the description text rather than the member name.
			var enumValues = Enum.GetValues(typeof(ContainerType)) as IList<ContainerType>;
			foreach (var val in enumValues)
			{
				FieldInfo fi = val.GetType().GetField(val.ToString());
				var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

				if (attributes != null && attributes.Length > 0)
				{
					m_ContainerTypesList.Add(attributes[0].Description);
				}
			}

			// Every public property name of FontWeights is converted to a FontWeight and printed
			// back. A name is kept only if it round-trips unchanged, so when two names share one
			// weight, only the name that ToString prints survives.
			var type = typeof(FontWeights);
			var converter = new FontWeightConverter();
			var propInfos = type.GetProperties();
			m_FontWeightsList = new List<string>();
			foreach (var prop in propInfos)
			{
				var weight = (FontWeight)converter.ConvertFromString(prop.Name);
				if (weight.ToString() == prop.Name)
				{
					m_FontWeightsList.Add(prop.Name);
				}
			}

			// Every public property of FontStyles is listed by name, with no filtering.
			type = typeof(FontStyles);
			propInfos = type.GetProperties();
			m_FontStylesList = new List<string>();
			foreach (var prop in propInfos)
			{
				m_FontStylesList.Add(prop.Name);
			}

			var alignments = Enum.GetValues(typeof(ALIGNMENT)) as IList<ALIGNMENT>;
			m_AlignmentList = new List<ALIGNMENT>();
			foreach (var alignment in alignments)
			{
				// UNDEFINED is excluded from the alignment choices.
				if (alignment != ALIGNMENT.UNDEFINED)
				{
					m_AlignmentList.Add(alignment);
				}
			}

			var appearences = Enum.GetValues(typeof(ToolBarItemDisplayStyle)) as IList<ToolBarItemDisplayStyle>;
			m_AppearenceList = new List<ToolBarItemDisplayStyle>();
			foreach (var appearence in appearences)
			{
				if (appearence != ToolBarItemDisplayStyle.None)
				{
					m_AppearenceList.Add(appearence);
				}
			}

			// Only the member whose value is -1 is skipped; every other TextImageRelation value is
			// offered.
			var relations = Enum.GetValues(typeof(TextImageRelation)) as IList<TextImageRelation>;
			m_RelationList = new List<TextImageRelation>();
			foreach (var relation in relations)
			{
				if (relation != (TextImageRelation)(-1))
				{
					m_RelationList.Add(relation);
				}
			}

			// The field already holds UNKNOWN, so this assignment returns early and builds no
			// list. Containers stays null until a type is chosen.
			SelectedContainerType = ContainerType.UNKNOWN;

			// These are subscriptions to static events. The manager holds a reference to this
			// instance through them until Dispose removes the same four handlers.
			TorsaVoToolItemManager.ToolItemsChangedEvent += ToolItems_CollectionChanged;
			TorsaVoToolItemManager.ToolItemTextChangedEvent += ToolItems_ToolItemTextChangedEvent;
			TorsaVoToolItemManager.ToolItemIconChangedEvent += ToolItems_ToolItemIconChangedEvent;
			TorsaVoToolItemManager.SelectedItemChangedEvent += TorsaVoToolItemManager_SelectedItemChangedEvent;
		}

		/// <summary>
		/// Any change of the manager's selected item re-derives the editor model.
		/// </summary>
		protected void TorsaVoToolItemManager_SelectedItemChangedEvent(object sender, ItemChangedEventArgs e)
		{
			UpdateSelectedToolContainerTypeID();
		}

		/// <summary>
		/// Picks the properties editor model for whatever the manager reports as selected during
		/// customization. A selected tool item gets a model for its original button, except ribbon
		/// categories and strips, which are edited directly. With no selected item, the choice
		/// falls back to the container named by SelectedContainerType and SelectedContainerID. Each
		/// branch replaces the model only when it targets a different object, so reselecting the
		/// same thing keeps the current model and its edits; a replacement disposes the old model.
		/// </summary>
		internal void UpdateSelectedToolContainerTypeID()
		{
            var selectedItem = TorsaVoToolItemManager.SelectedItemDuringCustomization as FlexBaseToolItem;
            if (selectedItem == null)
            {
                // A container
                switch (m_nSelectedContainerType)
                {
                    case ContainerType.TOOLBAR:
                        // The placeholder ID maps to the manager's pending NewToolBar instead of a
                        // docking lookup, so the unsaved toolbar can be edited too.
                        var toolBar = (SelectedContainerID == CustomizationManager.NewToolBarID) ? CustomizationManager.NewToolBar : (TallaTorDockingManager.GetToolBarFromAllPlacesByID(SelectedContainerID));

                        if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != toolBar)
                        {
                            SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ToolBarContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.TOOLBAR, toolBar);
                        }
                        break;

                    case ContainerType.CONTEXTMENU:
                        var contextMenu = TallaTorDockingManager.GetContextMenuFromAllPlacesByID(SelectedContainerID);
                        if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != contextMenu)
                        {
                            SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ContextMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.CONTEXTMENU, contextMenu);
                        }
                        break;

                    case ContainerType.MENU:
                        var menu = TallaTorDockingManager.GetMenuFromAllPlacesByID(SelectedContainerID);
                        if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != menu)
                        {
                            SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.FlexMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.FLEXMENU, menu);
                        }
                        break;

                    case ContainerType.RIBBONMENU:
                        var ribbon = TallaTorDockingManager.GetRibbonMenuFromAllPalcesByID(SelectedContainerID);
                        if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != ribbon)
                        {
                            SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.RibbonMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.RIBBONMENU, ribbon);
                        }
                        break;
                }
            }
            else
            {
                // A tool item
                if (selectedItem is FlexToolBarSplitButton)
                {
                    // Edits go to the original button that the manager resolves from the selected
                    // one, so both the comparison and the new model use that original.
                    var orignalButton = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)selectedItem);
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != orignalButton)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ButtonContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.SPLITBUTTON, orignalButton);
                    }
                }
                else if (selectedItem is FlexToolBarDropDownButton)
                {
                    var orignalButton = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)selectedItem);
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != orignalButton)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ButtonContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.DROPDOWNBUTTON, orignalButton);
                    }
                }
                else if (selectedItem is FlexMenuItem)
                {
                    var orignalButton = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)selectedItem);
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != orignalButton)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ButtonContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.SUBMENU, orignalButton);
                    }
                }
                else if (selectedItem is FlexRibbonMenuTab)
                {
                    var orignalButton = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)selectedItem);
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != orignalButton)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ButtonContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.RIBBONMENUTAB, orignalButton);
                    }
                }
                else if (selectedItem is FlexRibbonCategory)
                {
                    // Categories are edited as the selected object itself, with no original-button
                    // lookup; strips below follow the same rule.
                    var obj = selectedItem as FlexRibbonCategory;
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != obj)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.CategoryContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORY, obj);
                    }
                }
                else if (selectedItem is FlexRibbonStrip)
                {
                    var obj = selectedItem as FlexRibbonStrip;
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != obj)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.StripContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.RIBBONMENUCATEGORYSTRIP, obj);
                    }
                }
                else if (selectedItem is FlexSeparator)
                {
                    // Separators get no editor. Assigning null still disposes the previous model
                    // through the setter.
                    SelectedContainerPropertiesEditorModel = null;
                }
                else
                {
                    // By default use single button properties
                    var orignalButton = TorsaVoToolItemManager.GetOriginalButton((FlexToolBarBaseButton)selectedItem);
                    if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != orignalButton)
                    {
                        SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ButtonContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.UNKNOWN, orignalButton);
                    }
                }
            }
		}

		/// <summary>
		/// Keeps row images in step with a button's icon. The row with the same ID is looked up in
		/// both the plain and the composite lists, and each row found takes the new icon. A sender
		/// that is not a FlexToolBarBaseButton is ignored.
		/// </summary>
		protected void ToolItems_ToolItemIconChangedEvent(object sender, ItemChangedEventArgs e)
		{
			if (sender == null || !(sender is FlexToolBarBaseButton))
			{
				return;
			}
			var button = sender as FlexToolBarBaseButton;
			var item = m_ToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
			if (item != null)
			{
				item.Image = button.Icon;
			}
            item = m_CompositeToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
			if (item != null)
			{
				item.Image = button.Icon;
			}
		}

		/// <summary>
		/// Uses the same lookup as the icon handler, copying the button's Text into each matching
		/// row in both lists. It is virtual, so derived classes can replace this behaviour.
		/// </summary>
		protected virtual void ToolItems_ToolItemTextChangedEvent(object sender, ItemChangedEventArgs e)
		{
			if (sender == null || !(sender is FlexToolBarBaseButton))
			{
				return;
			}
			var button = sender as FlexToolBarBaseButton;
			var item = m_ToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
			if (item != null)
			{
				item.Text = button.Text;
			}
            item = m_CompositeToolItems.Where(x => x.ID == button.ID).FirstOrDefault();
			if (item != null)
			{
				item.Text = button.Text;
			}
		}

		/// <summary>
		/// Mirrors added and removed buttons into the two lists. Only the Add and Remove actions
		/// are handled; any other action, such as Reset, leaves both lists unchanged. Change
		/// notices are raised once per list after the whole batch, and only for a list that
		/// actually changed.
		/// </summary>
		protected virtual void ToolItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var allToolsChanged = false;
			var compositeToolsChanged = false;
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var newItem in e.NewItems)
					{
                        if (newItem is FlexToolBarBaseButton)
						{
							var button = newItem as FlexToolBarBaseButton;
                            // A button is listed only if it is not a copy (OriginalButton is
                            // null), is not a TaskButton, and has an ID inside the inclusive range
                            // m_nUserDefinedControlStartID to m_nCustomDefinedControlEndID. A null
                            // CompositeChildrenIds sends it to ToolItems; any other value sends it
                            // to CompositeToolItems.
                            if (button.OriginalButton == null && !(newItem is TaskButton) && button.ID >= FlexConstants.m_nUserDefinedControlStartID && button.ID <= FlexConstants.m_nCustomDefinedControlEndID)
                            {
                                var item = new FlexListItem();
                                item.Text = button.Text;
                                item.Image = button.Icon;
                                item.ID = button.ID;
                                if (button.CompositeChildrenIds == null)
                                {
                                    m_ToolItems.Add(item);
                                    allToolsChanged = true;
                                }
                                else
                                {
                                    m_CompositeToolItems.Add(item);
                                    compositeToolsChanged = true;
                                }
                            }
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (var newItem in e.OldItems)
					{
						if (newItem is FlexToolBarBaseButton)
						{
							var button = newItem as FlexToolBarBaseButton;
                            // Removal applies no ID range test. Instead, Find returns null for a
                            // button that was never listed, so nothing is removed for it.
                            if (button.OriginalButton == null && !(newItem is TaskButton))
                            {
                                if (button.CompositeChildrenIds == null)
                                {
                                    var item = m_ToolItems.Find(x => x.ID == button.ID);
                                    if (item != null)
                                    {
                                        m_ToolItems.Remove(item);
                                        allToolsChanged = true;
                                    }
                                }
                                else 
                                {
                                    var item = m_CompositeToolItems.Find(x => x.ID == button.ID);
                                    if (item != null)
                                    {
                                        m_CompositeToolItems.Remove(item);
                                        compositeToolsChanged = true;
                                    }
                                }
                            }
						}
					}
					break;
			}
			if (allToolsChanged) OnPropertyChanged("ToolItems");
            if (compositeToolsChanged) OnPropertyChanged("CompositeToolItems");
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		public virtual void Dispose()
		{
			TorsaVoToolItemManager.ToolItemsChangedEvent -= ToolItems_CollectionChanged;
			TorsaVoToolItemManager.ToolItemTextChangedEvent -= ToolItems_ToolItemTextChangedEvent;
			TorsaVoToolItemManager.ToolItemIconChangedEvent -= ToolItems_ToolItemIconChangedEvent;
			TorsaVoToolItemManager.SelectedItemChangedEvent -= TorsaVoToolItemManager_SelectedItemChangedEvent;

			GC.SuppressFinalize(this);
		}

		#region Properties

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

		public IList<string> FontColorsList
		{
			get
			{
				return TallaTorUtil.FontColorsList;
			}
		}

		public IList<string> ContainerTypes
		{
			get
			{
				return m_ContainerTypesList;
			}
		}

		public FlexCollection<FlexListItem> Containers
		{
			get
			{
				return m_ContainersList;
			}
		}

		public FlexCollection<FlexListItem> SubContainers
		{
			get
			{
				return m_SubContainersList;
			}
		}

		/// <summary>
		/// Changing the type clears the selected ID through CreateContainerList and rebuilds
		/// Containers. It then raises notices for every property that depends on the type.
		/// Assigning the current type does nothing.
		/// </summary>
		public ContainerType SelectedContainerType
		{
			get
			{
				return m_nSelectedContainerType;
			}
			set
			{
				if (m_nSelectedContainerType == value)
				{
					return;
				}
				m_nSelectedContainerType = value;
				CreateContainerList();
				OnPropertyChanged("Containers");
				OnPropertyChanged("ContainerTypeSelected");
				OnPropertyChanged("ContainerSelected");
				OnPropertyChanged("SelectedContainerType");
			}
		}

		/// <summary>
		/// Rebuilds Containers for the current type. If an ID was chosen, resetting
		/// SelectedContainerID to -1 first runs that setter, which drops the editor model and the
		/// sub-container list before the old rows are cleared.
		/// </summary>
		private void CreateContainerList()
		{
			SelectedContainerID = -1L;
			if (m_ContainersList != null)
			{
				m_ContainersList.Clear();
				m_ContainersList = null;
			}
			if (m_nSelectedContainerType == ContainerType.UNKNOWN)
			{
				return;
			}
			m_ContainersList = new FlexCollection<FlexListItem>();
			switch (m_nSelectedContainerType)
			{
				case ContainerType.TOOLBAR:
					// For toolbars, the first row is a placeholder keyed by NewToolBarID and drawn
					// with the new-item background. Choosing it edits
					// CustomizationManager.NewToolBar rather than an existing toolbar.
					var newToolBarItem = new FlexListItem();
					newToolBarItem.Text = "New ToolBar";
					newToolBarItem.ID = CustomizationManager.NewToolBarID;
					newToolBarItem.Background = (Brush)CustomizationManager.NewItemBackground;
					m_ContainersList.Add(newToolBarItem);

					// The docking manager fills the list through ref. Each container found becomes
					// a row that shows its Text and is keyed by its ID; the other three cases
					// follow the same pattern.
					List<FlexToolBar> allToolBars = new List<FlexToolBar>();
					TallaTorDockingManager.GetAllToolBars(ref allToolBars);
					foreach (FlexToolBar toolBar in allToolBars)
					{
						var item = new FlexListItem();
						item.Text = toolBar.Text;
						item.ID = toolBar.ID;
						m_ContainersList.Add(item);
					}
					break;

				case ContainerType.CONTEXTMENU:
					List<ContextMenuDropDown> allContextMenus = new List<ContextMenuDropDown>();
					TallaTorDockingManager.GetAllContextMenus(ref allContextMenus);
					foreach (ContextMenuDropDown menu in allContextMenus)
					{
						var item = new FlexListItem();
						item.Text = menu.Text;
						item.ID = menu.ID;
						m_ContainersList.Add(item);
					}
					break;

				case ContainerType.MENU:
					List<FlexMenu> allMenus = new List<FlexMenu>();
					TallaTorDockingManager.GetAllMenus(ref allMenus);
					foreach (FlexMenu menu in allMenus)
					{
						var item = new FlexListItem();
						item.Text = menu.Text;
						item.ID = menu.ID;
						m_ContainersList.Add(item);
					}
					break;

				case ContainerType.RIBBONMENU:
					List<FlexRibbonMenu> allRibbons = new List<FlexRibbonMenu>();
					TallaTorDockingManager.GetAllRibbonMenus(ref allRibbons);
					foreach (FlexRibbonMenu menu in allRibbons)
					{
						var item = new FlexListItem();
						item.Text = menu.Text;
						item.ID = menu.ID;
						m_ContainersList.Add(item);
					}
					break;

				default:
					// Any type without a case here leaves the list null, just as UNKNOWN does.
					m_ContainersList = null;
					break;
			}
		}

		/// <summary>
		/// Selecting an ID builds the editor model for that container, then rebuilds SubContainers
		/// and raises the notices that depend on the selection; -1 clears the model instead.
		/// Reassigning the same ID returns at once, so the model is not rebuilt.
		/// </summary>
		public long SelectedContainerID
		{
			get
			{
				return m_SelectedContainerID;
			}
			set
			{
				if (m_SelectedContainerID == value)
				{
					return;
				}
				m_SelectedContainerID = value;

				if (value == -1)
				{
					SelectedContainerPropertiesEditorModel = null;
				}
				else
				{
					switch (SelectedContainerType)
					{
						case ContainerType.TOOLBAR:
							// If the lookup finds a toolbar that differs from the one being
							// edited, a new model is built and the break leaves the switch.
							// Otherwise control reaches the placeholder check. For example,
							// selecting NewToolBarID when no docked toolbar has that ID builds a
							// model for NewToolBar, while any other ID whose lookup finds nothing
							// leaves the current model as it is.
							var toolBar = TallaTorDockingManager.GetToolBarFromAllPlacesByID(SelectedContainerID);
							if (toolBar != null)
							{
								if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != toolBar)
								{
									SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ToolBarContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.TOOLBAR, toolBar);
									break;
								}
							}
							// New tool bar
							if (m_SelectedContainerID == CustomizationManager.NewToolBarID)
							{
								// The previewer is cleared first, which hands over a toolbar just
								// created from the placeholder, so NewToolBar below builds a fresh one.
								CustomizationManager.SelectedToolContainerInsideContainerPreviewer = null;
								SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ToolBarContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.TOOLBAR, CustomizationManager.NewToolBar);
							}
							break;

						case ContainerType.CONTEXTMENU:
							// This case and the two after it have no null check. The model is
							// rebuilt whenever the looked-up object, even a null result, differs
							// from the current model's container.
							var contextMenu = TallaTorDockingManager.GetContextMenuFromAllPlacesByID(SelectedContainerID);
							if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != contextMenu)
							{
								SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.ContextMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.CONTEXTMENU, contextMenu);
							}
							break;

						case ContainerType.MENU:
							var menu = TallaTorDockingManager.GetMenuFromAllPlacesByID(SelectedContainerID);
							if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != menu)
							{
								SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.FlexMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.FLEXMENU, menu);
							}
							break;

						case ContainerType.RIBBONMENU:
							var ribbon = TallaTorDockingManager.GetRibbonMenuFromAllPalcesByID(SelectedContainerID);
							if (SelectedContainerPropertiesEditorModel == null || SelectedContainerPropertiesEditorModel.SelectedContainer != ribbon)
							{
								SelectedContainerPropertiesEditorModel = new Customization.Models.Editor.RibbonMenuContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID.RIBBONMENU, ribbon);
							}
							break;
					}
				}
				// Runs on every accepted change, -1 included, so SubContainers always matches the
				// new ID.
				CreateSubContainerList();
				OnPropertyChanged("SubContainers");
				OnPropertyChanged("AllowToBeDeleted");
				OnPropertyChanged("SelectedContainerID");
				OnPropertyChanged("ContainerSelected");
			}
		}

		public Customization.Models.Editor.ContainerPropertiesEditorModel SelectedContainerPropertiesEditorModel
		{
			get
			{
				return m_SelectedContainerPropertiesEditorModel;
			}
			// Disposes the outgoing model before storing the new one. The equality guard keeps a
			// model that is reassigned to itself from being disposed.
			set
			{
				if (m_SelectedContainerPropertiesEditorModel == value)
				{
					return;
				}
				if (m_SelectedContainerPropertiesEditorModel != null)
				{
					m_SelectedContainerPropertiesEditorModel.Dispose();
					m_SelectedContainerPropertiesEditorModel = null;
				}
				m_SelectedContainerPropertiesEditorModel = value;
				OnPropertyChanged("SelectedContainerPropertiesEditorModel");
			}
		}

		public bool ContainerTypeSelected
		{
			get
			{
				return m_nSelectedContainerType != ContainerType.UNKNOWN;
			}
		}

		/// <summary>
		/// True only once both a type and a container ID are chosen.
		/// </summary>
		public bool ContainerSelected
		{
			get
			{
				return ContainerTypeSelected && (m_SelectedContainerID != -1L);
			}
		}

		/// <summary>
		/// Lists the kinds of child container that the chosen container type accepts, with names
		/// taken from m_lsItemID_Name. TOOLBAR yields IDs 1, 7 and 8: DropDownButton, SplitButton
		/// and SubMenu. CONTEXTMENU and MENU yield only 8, SubMenu. RIBBONMENU yields all six table
		/// entries in the order 1, 7, 8, 4, 5, 6: DropDownButton, SplitButton, SubMenu, Category,
		/// Strip, Tab.
		/// </summary>
		private void CreateSubContainerList()
		{
			if (m_SubContainersList != null)
			{
				m_SubContainersList.Clear();
				m_SubContainersList = null;
			}
			if (SelectedContainerID == -1L)
			{
				return;
			}
			m_SubContainersList = new FlexCollection<FlexListItem>();
			switch (m_nSelectedContainerType)
			{
				// Any type without a case ends with an empty but non-null list, whereas Containers
				// becomes null for such a type.
				default:
					return;

				case ContainerType.TOOLBAR:
					FlexListItem item = new FlexListItem();
					item.ID = 1;
					item.Text = GetItemName(item.ID);
					m_SubContainersList.Add(item);

					item = new FlexListItem();
					item.ID = 7;
					item.Text = GetItemName(item.ID);
					m_SubContainersList.Add(item);

					item = new FlexListItem();
					item.ID = 8;
					item.Text = GetItemName(item.ID);
					m_SubContainersList.Add(item);
					break;

				case ContainerType.CONTEXTMENU:
				case ContainerType.MENU:

					FlexListItem item2 = new FlexListItem();
					item2.ID = 8;
					item2.Text = GetItemName(item2.ID);
					m_SubContainersList.Add(item2);
					break;

				case ContainerType.RIBBONMENU:
					FlexListItem item3 = new FlexListItem();
					item3.ID = 1;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);

					item3 = new FlexListItem();
					item3.ID = 7;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);

					item3 = new FlexListItem();
					item3.ID = 8;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);

					item3 = new FlexListItem();
					item3.ID = 4;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);

					item3 = new FlexListItem();
					item3.ID = 5;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);

					item3 = new FlexListItem();
					item3.ID = 6;
					item3.Text = GetItemName(item3.ID);
					m_SubContainersList.Add(item3);
					break;
			}
		}

        public FlexCollection<FlexListItem> CompositeToolItems
		{
			get
			{
                return m_CompositeToolItems;
			}
		}

		/// <summary>
		/// Scans m_lsItemID_Name in order and returns null for an ID that is not in the table. For
		/// example, GetItemName(8) gives "SubMenu" and GetItemName(2) gives null.
		/// </summary>
		public static string GetItemName(long nID)
		{
			foreach (var item in m_lsItemID_Name)
			{
				if (nID == item.m_ID)
				{
					return item.m_csName;
				}
			}
			return null;
		}

		/// <summary>
		/// The only source of sub-container names. Its IDs must match the ones
		/// CreateSubContainerList assigns, or the rows get null text.
		/// </summary>
		internal static readonly ItemID_Name[] m_lsItemID_Name = new ItemID_Name[]
		{
			new ItemID_Name (1L, "DropDownButton"),
			new ItemID_Name (7L, "SplitButton"),
			new ItemID_Name (8L, "SubMenu"),
			new ItemID_Name (4L, "Category"),
			new ItemID_Name (5L, "Strip"),
			new ItemID_Name (6L, "Tab")
		};

		public FlexCollection<FlexListItem> ToolItems
		{
			get
			{
				return m_ToolItems;
			}
		}

		public IList<ALIGNMENT> AlignmentList
		{
			get
			{
				return m_AlignmentList;
			}
		}

		public IList<ToolBarItemDisplayStyle> AppearenceList
		{
			get
			{
				return m_AppearenceList;
			}
		}

		public IList<TextImageRelation> RelationList
		{
			get
			{
				return m_RelationList;
			}
		}

		public TorsaVoCommand ApplyCommand
		{
			get
			{
				return m_ApplyCommand;
			}
		}

		public TorsaVoCommand CreateCommand
		{
			get
			{
				return m_CreateCommand;
			}
		}

		public TorsaVoCommand DeleteCommand
		{
			get
			{
				return m_DeleteCommand;
			}
		}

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

		/// <summary>
		/// Reports unsaved edits only through the current editor model, so it is false when no
		/// model is selected.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return (SelectedContainerPropertiesEditorModel != null && SelectedContainerPropertiesEditorModel.IsDirty);
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Clears the dirty flag before the model applies, so IsDirty reads false afterwards
		/// whether or not Apply succeeded. When a container row is selected, that container's Text
		/// is reread and the row is renamed if the text differs. The model's own result is returned
		/// unchanged.
		/// </summary>
		internal bool Apply()
		{
			if (SelectedContainerPropertiesEditorModel == null)
			{
				return false;
			}
			SelectedContainerPropertiesEditorModel.IsDirty = false;
            var applied = SelectedContainerPropertiesEditorModel.Apply();

            var needUpdate = false;
            string newText = string.Empty;
            // With no container row chosen (a tool item's editor) there is no row text to refresh.
            if (SelectedContainerID == -1L)
                return applied;
            switch (m_nSelectedContainerType)
			{
				case ContainerType.TOOLBAR:
					// Uses the same lookup as the ID setter: the placeholder ID reads the pending
					// NewToolBar.
					var toolBar = (SelectedContainerID == CustomizationManager.NewToolBarID) ? CustomizationManager.NewToolBar : (TallaTorDockingManager.GetToolBarFromAllPlacesByID(SelectedContainerID));
                    newText = toolBar.Text;
                    needUpdate = true;
					break;
				case ContainerType.CONTEXTMENU:
					var contextMenu = TallaTorDockingManager.GetContextMenuFromAllPlacesByID(SelectedContainerID);
                    newText = contextMenu.Text;
                    needUpdate = true;
					break;
				case ContainerType.MENU:
					var menu = TallaTorDockingManager.GetMenuFromAllPlacesByID(SelectedContainerID);
                    newText = menu.Text;
                    needUpdate = true;
					break;
				case ContainerType.RIBBONMENU:
					var ribbon = TallaTorDockingManager.GetRibbonMenuFromAllPalcesByID(SelectedContainerID);
                    newText = ribbon.Text;
                    needUpdate = true;
					break;
			}

            if (needUpdate)
            {
                // needUpdate is set only for the four types that CreateContainerList builds a list
                // for, so m_ContainersList is non-null here once the type was chosen through the
                // property.
                var itemToChange = m_ContainersList.Find(x => x.ID == SelectedContainerID);
                if (itemToChange != null)
                {
                    // The comparison ignores case. Renaming "Tools" to "TOOLS" therefore leaves
                    // the row text as it was and raises no notice.
                    if (String.Compare(itemToChange.Text, newText, true) != 0)
                    {
                        itemToChange.Text = newText;
                        OnPropertyChanged("Containers");
                    }
                }
            }
			return applied;
		}

		/// <summary>
		/// Only a toolbar can be created, and only while the current model is a toolbar model. The
		/// dirty flag is cleared whatever Create returns. On success, the new toolbar's ID is
		/// selected, which runs the ID setter and rebuilds the editor model and SubContainers; then
		/// a row with the toolbar's text and ID is appended.
		/// </summary>
		internal bool Create()
		{
			if (SelectedContainerPropertiesEditorModel == null)
				return false;

			if (m_nSelectedContainerType != ContainerType.TOOLBAR || !(SelectedContainerPropertiesEditorModel is Customization.Models.Editor.ToolBarContainerPropertiesEditorModel))
				return false;

			SelectedContainerPropertiesEditorModel.IsDirty = false;
			var model = SelectedContainerPropertiesEditorModel as Customization.Models.Editor.ToolBarContainerPropertiesEditorModel;
			if (model.Create())
			{
				SelectedContainerID = CustomizationManager.NewToolBar.ID;
				var item = new FlexListItem();
				item.Text = CustomizationManager.NewToolBar.Text;
				item.ID = SelectedContainerID;
				m_ContainersList.Add(item);
				OnPropertyChanged("Containers");
				OnPropertyChanged("AllowToBeDeleted");
				return true;
			}
			return false;
			
		}

		/// <summary>
		/// Deletes the selected toolbar through its model, under the same type and model checks as
		/// Create. The previewer is cleared before the delete is tried, so it stays cleared even
		/// when the delete fails. On success, the model is disposed and dropped, and the row with
		/// the selected ID is removed if one is present.
		/// </summary>
		internal bool Delete()
		{
			if (SelectedContainerPropertiesEditorModel == null)
				return false;

			if (m_nSelectedContainerType != ContainerType.TOOLBAR || !(SelectedContainerPropertiesEditorModel is Customization.Models.Editor.ToolBarContainerPropertiesEditorModel))
				return false;

			SelectedContainerPropertiesEditorModel.IsDirty = false;
			var model = SelectedContainerPropertiesEditorModel as Customization.Models.Editor.ToolBarContainerPropertiesEditorModel;
			CustomizationManager.SelectedToolContainerInsideContainerPreviewer = null;
			if (model.Delete())
			{
				SelectedContainerPropertiesEditorModel = null;
				var item = m_ContainersList.Find(x => x.ID == SelectedContainerID);
				if (item != null)
				{
					m_ContainersList.Remove(item);
					OnPropertyChanged("Containers");
					OnPropertyChanged("AllowToBeDeleted");
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// False whenever no editor model is selected; otherwise the model decides.
		/// </summary>
		public bool AllowToBeDeleted
		{
			get
			{
				return (SelectedContainerPropertiesEditorModel != null) && (SelectedContainerPropertiesEditorModel.AllowToBeDeleted);
			}
		}
		#endregion
	}
}
