/*
 * Static customization service for toolbars, menus, task groups and composite commands. Initialize
 * builds the shared highlight brush, reads the IDs of the "new" entries, registers the
 * customization command and then runs LoadSettings. LoadSettings reads the persisted settings,
 * lets LoadLayout drop them when they are older than the assembly, and hands them to
 * TorsaVoToolItemManager. It then reapplies per-item settings, recreates saved containers and
 * rebuilds composite buttons, which need their first child already registered. The Create*List
 * methods filter TorsaVoToolItemManager.ToolItems into collections for the customization window.
 * LoadInfo and FreeInfo build and release the container type models and the placeholder toolbar,
 * which the previewer selection setter also resets.
 */
namespace Customization
{
    #region Using Directives.
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Collections.Generic;
    using TallaTor;
    using Customization.Models;
    using Customization.Models.General;
    #endregion

    /// <summary>
    /// All state is held in static fields, so there is one set of models, placeholder toolbar and
    /// previewer selection for the whole application domain.
    /// </summary>
    public static class CustomizationManager
    {        
        /// <param name="csPath">the customization settings file path. If it is null, take default path</param>
        /// <param name="csFileName">the customization settings file name, If it is null, take default name</param>
        private static void Initialize(string csPath, string csFileName)
        {
            #region
            // StartPoint (0.5,0) and EndPoint (0.5,1) are relative coordinates, so offset 0 is the
            // top edge. The brush therefore shades vertically from Cyan through LightCyan at the
            // midpoint back to Cyan, whatever the variable names suggest.
            Color bottomColor = Colors.Cyan;
            Color topColor = Colors.Cyan;
            Color middleColor = Colors.LightCyan;
            m_NewItemBackground = new LinearGradientBrush();
            m_NewItemBackground.StartPoint = new Point(0.5, 0);
            m_NewItemBackground.EndPoint = new Point(0.5, 1);
            m_NewItemBackground.GradientStops.Add(new GradientStop(bottomColor, 0));            
            m_NewItemBackground.GradientStops.Add(new GradientStop(middleColor, 0.5));
            m_NewItemBackground.GradientStops.Add(new GradientStop(topColor, 1));

            // The three entry IDs for the "new" items come from the TallaTor resource dictionary.
            // They stay -1 until Initialize has run.
            ResourceDictionary pResDict = new ResourceDictionary();
            pResDict.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/ToolItemsIDDefinition.xaml", UriKind.RelativeOrAbsolute);
            // Each value is unboxed straight to long. A missing key gives null and a
            // NullReferenceException, and a value stored as another numeric type gives an
            // InvalidCastException.
            m_lNewToolBarID = (long)pResDict["NEW_TOOLBAR_ID"];
            m_lNewTaskGroupID = (long)pResDict["NEW_TASKGROUP_ID"];
            m_lNewCompositeCommandID = (long)pResDict["NEW_COMPOSITECOMMAND_ID"];

            CreateCommands();
            LoadSettings(csPath, csFileName);
            #endregion
        }

        /// <summary>
        /// Counterpart of FreeInfo, which disposes the models built here.
        /// </summary>
        internal static void LoadInfo()
        {
            #region
            CreateContainerTypeModels();
            #endregion
        }

        /// <summary>
        /// Every step is null-guarded, so calling this twice or before LoadInfo does nothing.
        /// </summary>
        internal static void FreeInfo()
        {
            #region
            if (m_ContainerTypeModels != null)
            {
                foreach (ContainerTypeModel model in m_ContainerTypeModels)
                {
                    model.Dispose();
                }
                // From here ContainerTypeModels returns null until LoadInfo runs again.
                m_ContainerTypeModels.Clear(); m_ContainerTypeModels = null;
            }
            if (m_NewToolBar != null)
            {
                // The placeholder is destroyed and nulled so the next NewToolBar read builds a
                // fresh one.
                m_NewToolBar.Destroy();
                m_NewToolBar = null;
            }
            #endregion
        }

        /// <summary>
        /// Taken by ref so the caller may pass null and get a new collection back. A non-null
        /// collection is cleared and refilled in place, so anything holding that instance sees the
        /// new contents. Items keep the order of TorsaVoToolItemManager.ToolItems.
        /// </summary>
        internal static void CreateToolItemsList(ref FlexCollection<FlexListItem> lsToolItems)
        {
            #region
            if (lsToolItems == null)
            {
                lsToolItems = new FlexCollection<FlexListItem>();
            }
            else
            {
                lsToolItems.Clear();
            }

            List<KeyValuePair<long, FlexToolBarBaseButton>> toolItems = TorsaVoToolItemManager.ToolItems;
            FlexListItem toolItem;
            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in toolItems)
            {
                // Keeps items whose OriginalButton is null, that are not task buttons and have no
                // composite children, with IDs from m_nUserDefinedControlStartID to
                // m_nCustomDefinedControlEndID inclusive. The primary and secondary lists below
                // use m_nUserDefinedControlEndID as their upper bound instead.
                if ((pair.Value.OriginalButton == null) && !(pair.Value is TaskButton) && (pair.Value.CompositeChildrenIds == null) && (pair.Value.ID >= FlexConstants.m_nUserDefinedControlStartID) && (pair.Value.ID <= FlexConstants.m_nCustomDefinedControlEndID))
                {
                    toolItem = new FlexListItem();
                    toolItem.Text = pair.Value.Text;
                    toolItem.Image = pair.Value.Icon;
                    toolItem.ID = pair.Value.ID;
                    lsToolItems.Add(toolItem);
                }
            }
            #endregion
        }

        /// <summary>
        /// Same ID range and OriginalButton test as CreateToolItemsList, but keeps only TaskButton
        /// items. It has no composite check and wraps each button in a TaskListItem instead of
        /// copying text, icon and ID.
        /// </summary>
        internal static void CreateTaskButtonsList(ref FlexCollection<TaskListItem> lsToolItems)
        {
            #region
            if (lsToolItems == null)
            {
                lsToolItems = new FlexCollection<TaskListItem>();
            }
            else
            {
                lsToolItems.Clear();
            }

            List<KeyValuePair<long, FlexToolBarBaseButton>> toolItems = TorsaVoToolItemManager.ToolItems;
            TaskListItem toolItem;
            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in toolItems)
            {
                if ((pair.Value.OriginalButton == null) && (pair.Value is TaskButton) && (pair.Value.ID >= FlexConstants.m_nUserDefinedControlStartID) && (pair.Value.ID <= FlexConstants.m_nCustomDefinedControlEndID))
                {
                    toolItem = new TaskListItem((TaskButton)pair.Value);
                    lsToolItems.Add(toolItem);
                }
            }
            #endregion
        }

        internal static void CreatePrimaryCompositeToolItemsList(ref FlexCollection<FlexListItem> lsPrimaryCompositeToolItems)
        {
            #region
            if (lsPrimaryCompositeToolItems == null)
            {
                lsPrimaryCompositeToolItems = new FlexCollection<FlexListItem>();
            }
            else
            {
                lsPrimaryCompositeToolItems.Clear();
            }
            List<KeyValuePair<long, FlexToolBarBaseButton>> toolItems = TorsaVoToolItemManager.ToolItems;
            FlexListItem toolItem;
            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in toolItems)
            {
                // The upper bound here is m_nUserDefinedControlEndID, not the
                // m_nCustomDefinedControlEndID used by the plain tool item list.
                if ((pair.Value.OriginalButton == null) && CanBePrimaryItem(pair.Value) && (pair.Value.CompositeChildrenIds == null) && (pair.Value.ID >= FlexConstants.m_nUserDefinedControlStartID) && (pair.Value.ID <= FlexConstants.m_nUserDefinedControlEndID))
                {
                    toolItem = new FlexListItem();
                    toolItem.Text = pair.Value.Text;
                    toolItem.Image = pair.Value.Icon;
                    toolItem.ID = pair.Value.ID;
                    lsPrimaryCompositeToolItems.Add(toolItem);
                }
            }
            #endregion
        }

        /// <summary>
        /// Same shape as the primary list, but filtered through CanBeSecondaryItem.
        /// </summary>
        internal static void CreateSecondaryCompositeToolItemsList(ref FlexCollection<FlexListItem> lsSecondaryCCompositeToolItems)
        {
            #region
            if (lsSecondaryCCompositeToolItems == null)
            {
                lsSecondaryCCompositeToolItems = new FlexCollection<FlexListItem>();
            }
            else
            {
                lsSecondaryCCompositeToolItems.Clear();
            }
            List<KeyValuePair<long, FlexToolBarBaseButton>> toolItems = TorsaVoToolItemManager.ToolItems;
            FlexListItem toolItem;
            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in toolItems)
            {
                if ((pair.Value.OriginalButton == null) && CanBeSecondaryItem(pair.Value) && (pair.Value.CompositeChildrenIds == null) && (pair.Value.ID >= FlexConstants.m_nUserDefinedControlStartID) && (pair.Value.ID <= FlexConstants.m_nUserDefinedControlEndID))
                {
                    toolItem = new FlexListItem();
                    toolItem.Text = pair.Value.Text;
                    toolItem.Image = pair.Value.Icon;
                    toolItem.ID = pair.Value.ID;
                    lsSecondaryCCompositeToolItems.Add(toolItem);
                }
            }
            #endregion
        }

        /// <summary>
        /// When bShowNewCommand is true, the first entry is the "New Composite Command"
        /// pseudo-item. It uses m_lNewCompositeCommandID, which is -1 before Initialize, and is
        /// highlighted with NewItemBackground. GenerateCompositeCommandModel recognises that ID and
        /// returns an empty model for it.
        /// </summary>
        internal static void CreateCompositeToolItemsList(ref FlexCollection<FlexListItem> lsCompositeToolItem, bool bShowNewCommand)
        {
            #region
            if (lsCompositeToolItem == null)
            {
                lsCompositeToolItem = new FlexCollection<FlexListItem>();
            }
            else
            {
                lsCompositeToolItem.Clear();
            }
            FlexListItem toolItem = null;
            if (bShowNewCommand)
            {
                toolItem = new FlexListItem();
                toolItem.Text = "New Composite Command";
                toolItem.Image = BitmapFrame.Create(TallaTorUtil.GetDefaultIcon());
                toolItem.ID = m_lNewCompositeCommandID;
                toolItem.Background = NewItemBackground;
                lsCompositeToolItem.Add(toolItem);
            }
            List<KeyValuePair<long, FlexToolBarBaseButton>> toolItems = TorsaVoToolItemManager.ToolItems;
            foreach (KeyValuePair<long, FlexToolBarBaseButton> pair in toolItems)
            {
                // Keeps every non-task item with OriginalButton null that has composite children.
                // Unlike the other lists there is no ID range test.
                if ((pair.Value.OriginalButton == null) && !(pair.Value is TaskButton) && (pair.Value.CompositeChildrenIds != null))
                {
                    toolItem = new FlexListItem();
                    toolItem.Text = pair.Value.Text;
                    toolItem.Image = pair.Value.Icon;
                    toolItem.ID = pair.Value.ID;
                    lsCompositeToolItem.Add(toolItem);
                }
            }
            #endregion
        }

        /// <summary>
        /// Reads the command ID from the command ID dictionary and constructs the customization
        /// command. The new object is not kept in any field here.
        /// </summary>
        private static void CreateCommands()
        {
            #region
            ResourceDictionary pResDict = new ResourceDictionary();
            pResDict.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/CommandIDsDefinition.xaml", UriKind.RelativeOrAbsolute);
            long lCommandID = (long)pResDict["CUSTOMIZATION_COMMAND_ID"];
            new Commands.CustomizationCommand(lCommandID, null, true);
            #endregion
        }

        /// <summary>
        /// A null path or a null file name falls back to the parameterless Load, so both must be
        /// given to use a custom location. Order matters: settings are handed to the manager first,
        /// then per-item settings, then containers, then composites. Composites come last because
        /// they look up their first child among the registered items.
        /// </summary>
        internal static void LoadSettings(string csPath, string csFileName)
        {
            #region
            CustomizationSettings newSettings = null;
            if ((csPath == null) || (csFileName == null))
            {
                newSettings = CustomizationSettings.Load();
            }
            else
            {
                newSettings = CustomizationSettings.Load(csPath, csFileName);
            }
            // When nothing could be loaded, the method returns and leaves the current items and
            // containers unchanged.
            if (newSettings == null)
            {
                return;
            }
            // Passed by ref because LoadLayout can swap newSettings for a fresh, empty settings
            // object.
            if (!LoadLayout(ref newSettings))
            {
                return;
            }
            // This must come before the loops, because later steps such as CreateCompositeButton
            // read settings through TorsaVoToolItemManager and not from newSettings.
            TorsaVoToolItemManager.SetSettings(ref newSettings);

            FlexToolBarBaseButton button;

            foreach (ToolItemCustomizationSettings settings in newSettings.ToolItemCustomizationSettings)
            {                
                // Settings whose ID matches no registered tool item are skipped without error.
                if (TorsaVoToolItemManager.GetToolItem(settings.ID, out button))
                {
                    TorsaVoToolItemManager.UpdateToolItem(button, settings, false);
                }
            }

            FlexBaseToolItem toolItem;
            ToolItemCustomizationSettings setting;

            foreach (CustomizationContainerSettings settings in newSettings.CustomizationContainersSettings)
            {
                if (settings.TypeID == TOOLCONTAINER_TYPEID.TOOLBAR)
                {
                    // A saved toolbar is recreated with only its ID and handed to the docking
                    // manager.
                    TallaTorDockingManager.AddToolBar(new FlexToolBar() { ID = settings.ID });
                }
                else if (settings.TypeID == TOOLCONTAINER_TYPEID.TASKGROUP)
                {
                    TaskGroup pTaskGroup = new TaskGroup();
                    pTaskGroup.ID = settings.ID;
                }
                else
                {
                    // Every other container type is built by the manager. When the result is a
                    // button, its stored item settings are applied to it.
                    toolItem = TorsaVoToolItemManager.CreateCustomizationContainer(settings.ID, settings.TypeID);
                    if (toolItem is FlexToolBarBaseButton)
                    {
                        setting = null;
                        if (TorsaVoToolItemManager.GetToolItemSettingByID(settings.ID, ref setting))
                        {
                            TorsaVoToolItemManager.UpdateToolItem((FlexToolBarBaseButton)toolItem, setting, false);
                        }
                    }
                }
            }

            FlexToolBarBaseButton firstButton;
            FlexToolBarBaseButton orignalButton;
            List<long> lsChildItems;
            foreach (CompositeCommandsSettings settings in newSettings.CompositeCommandsSettings)
            {
                // Composites with a null child list, or fewer than two children, are ignored.
                if ((settings.ChildIDs != null) && (settings.ChildIDs.Length >= 2))
                {
                    firstButton = null;
                    // The first child decides the kind of composite button. Its original button is
                    // looked up so the composite copies the original's type and defaults, not a
                    // copy's. A composite whose first child matches no registered tool item is
                    // skipped, as it has no kind to take.
                    if (!TorsaVoToolItemManager.GetToolItem(settings.ChildIDs[0], out firstButton))
                    {
                        continue;
                    }
                    orignalButton = TorsaVoToolItemManager.GetOriginalButton(firstButton);
                    lsChildItems = new List<long>();
                    // The IDs are copied into a new list, so the button's child list does not
                    // share the settings array.
                    lsChildItems.AddRange(settings.ChildIDs);
                    CreateCompositeButton(settings.ID, orignalButton, lsChildItems);
                }
            }
            #endregion
        }

        /// <summary>
        /// Persistence is fully delegated. This class keeps no settings of its own to write.
        /// </summary>
        internal static void SaveSettings()
        {
            #region
            TorsaVoToolItemManager.SaveSettings();
            #endregion
        }

        /// <summary>
        /// Reads the FlexVersion attribute of the executing assembly, or uses 0 if there is none.
        /// When the file loaded and the assembly is newer, stored settings are discarded: for
        /// assembly 5 and file 3, newSettings becomes an empty object stamped 5 and
        /// LoadSettingSuccessful is cleared. An equal or higher file version keeps the settings as
        /// they are. A failed load only gets the assembly version stamped. Every path returns true.
        /// </summary>
        internal static bool LoadLayout(ref CustomizationSettings newSettings)
        {
            #region
            object[] objs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(FlexVersion), false);
            ulong lAssemblyVersion = 0;
            if (objs.Length > 0)
            {
                // GetCustomAttributes is filtered by typeof(FlexVersion), so the first element is
                // a FlexVersion.
                FlexVersion version = objs[0] as FlexVersion;
                lAssemblyVersion = version.Version;
            }
            if (CustomizationSettings.LoadSettingSuccessful)
            {
                if (lAssemblyVersion > newSettings.Version)
                {                    
                    newSettings = null;
                    newSettings = new CustomizationSettings();
                    CustomizationSettings.LoadSettingSuccessful = false;
                    newSettings.Version = lAssemblyVersion;
                    return true;                    
                }
            }
            else
            {
                newSettings.Version = lAssemblyVersion;
            }            
            return true;
            #endregion
        }

        /// <summary>
        /// Looks the settings up in TorsaVoToolItemManager. If the lookup fails and bCreated is
        /// true, a new record with this ID is created and registered, so the next lookup finds it.
        /// If the lookup fails and bCreated is false, settings keeps whatever the manager's lookup
        /// left in it.
        /// </summary>
        public static void GetToolItemSettingByID(long lID, ref ToolItemCustomizationSettings settings, bool bCreated)
        {
            #region
            if (!TorsaVoToolItemManager.GetToolItemSettingByID(lID, ref settings))
            {
                if (bCreated)
                {
                    settings = new ToolItemCustomizationSettings();
                    settings.ID = lID;
                    TorsaVoToolItemManager.AddToolItemSetting(ref settings);
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns null when the ID matches no registered tool item.
        /// </summary>
        internal static CommandModel GenerateCommandModel(long lToolItemID)
        {
            FlexToolBarBaseButton button;
            if (TorsaVoToolItemManager.GetToolItem(lToolItemID, out button))
            {
                CommandModel commandModel = new CommandModel(button);
                return commandModel;
            }
            return null;
        }

        /// <summary>
        /// A registered item wins over the pseudo-ID. The pseudo-ID alone yields an empty model for
        /// composing a new command, and any other unknown ID yields null.
        /// </summary>
        internal static CompositeCommandModel GenerateCompositeCommandModel(long lToolItemID)
        {
            CompositeCommandModel compositeCommandModel = null;
            FlexToolBarBaseButton button;
            if (TorsaVoToolItemManager.GetToolItem(lToolItemID, out button))
            {
                compositeCommandModel = new CompositeCommandModel(button);
            }
            else if (lToolItemID == NewCompositeCommandID)
            {
                compositeCommandModel = new CompositeCommandModel();
            }
            return compositeCommandModel;
        }

        internal static long NewCompositeCommandID
        {
            get
            {
                return m_lNewCompositeCommandID;
            }
        }

        internal static long NewToolBarID
        {
            get
            {
                return m_lNewToolBarID;
            }
        }

        internal static long NewTaskGroupID
        {
            get
            {
                return m_lNewTaskGroupID;
            }            
        }

        /// <summary>
        /// One brush instance is shared by every "new" entry. It stays null until Initialize runs.
        /// </summary>
        internal static LinearGradientBrush NewItemBackground
        {
            get
            {
                return m_NewItemBackground;
            }
        }

        /// <summary>
        /// Built lazily as a placeholder that does not accept drops, has empty text and carries
        /// NewToolBarID. It is not added to the docking manager here; CreateCustomizationToolBar
        /// does that. It is rebuilt after FreeInfo, or after the previewer selection moves off a
        /// converted placeholder.
        /// </summary>
        internal static FlexToolBar NewToolBar
        {
            get
            {
                #region
                if (m_NewToolBar == null)
                {
                    m_NewToolBar = new FlexToolBar();
                    m_NewToolBar.AllowDrop = false;
                    m_NewToolBar.CreatedByTallaTorSuite = true;
                    m_NewToolBar.Text = "";
                    m_NewToolBar.ID = NewToolBarID;
                }
                return m_NewToolBar;
                #endregion
            }
        }

        #region Create Buttons
        /// <summary>
        /// The new button's concrete type mirrors the runtime type of firstChildButton. The checks
        /// run in the written order and the first match wins. Each display property takes the
        /// stored setting when one is present, and the first child's value otherwise.
        /// </summary>
        internal static FlexToolBarBaseButton CreateCompositeButton(long nCompositeButtonID, FlexToolBarBaseButton firstChildButton, List<long> nChildIDs)
        {
            #region
            FlexToolBarBaseButton pNewCompositeButton = null;
            if (firstChildButton is FlexToolBarButton)
            {
                pNewCompositeButton = new FlexToolBarButton();
            }
            else if (firstChildButton is FlexToolBarDropDownButton)
            {
                pNewCompositeButton = new FlexToolBarDropDownButton();
            }
            else if (firstChildButton is FlexToolBarSplitButton)
            {
                pNewCompositeButton = new FlexToolBarSplitButton();
            }
            else if (firstChildButton is FlexToolBarTextBox)
            {
                pNewCompositeButton = new FlexToolBarTextBox();
            }
            else if (firstChildButton is FlexToolBarComboBox)
            {
                pNewCompositeButton = new FlexToolBarComboBox();
            }
            else if (firstChildButton is FlexToolBarSlider)
            {
                pNewCompositeButton = new FlexToolBarSlider();
            }
            else if (firstChildButton is FlexMenuItem)
            {
                pNewCompositeButton = new FlexMenuItem();
            }
            pNewCompositeButton.CompositeChildrenIds = nChildIDs;
            pNewCompositeButton.ID = nCompositeButtonID;

            ToolItemCustomizationSettings settings = null;
            // bCreated is true, so an ID with no stored record gets a fresh one registered here.
            CustomizationManager.GetToolItemSettingByID(nCompositeButtonID, ref settings, true);
            if (settings != null)
            {
                pNewCompositeButton.Text = settings.CommandName;
                pNewCompositeButton.ToolTipText = settings.ToolTipText;
                pNewCompositeButton.HelpContext = settings.HelpContext;
                pNewCompositeButton.HelpFile = settings.HelpFile;

                // For example, a record with no FontSize gives the composite the first child's
                // font size. FontSize 14 in the record gives 14.
                pNewCompositeButton.FontSize = !settings.FontSize.HasValue ?  firstChildButton.FontSize : settings.FontSize.Value;
                pNewCompositeButton.Font = (settings.Font == null) ? firstChildButton.Font : TallaTorUtil.GetFont(settings.Font);
                pNewCompositeButton.FontStyle = (settings.FontStyle == null) ? firstChildButton.FontStyle : TallaTorUtil.GetFontStyle(settings.FontStyle);
                pNewCompositeButton.FontWeight = (settings.FontWeight == null) ? firstChildButton.FontWeight : TallaTorUtil.GetFontWeight(settings.FontWeight);
                pNewCompositeButton.FontColor = (settings.FontColor == null) ? firstChildButton.FontColor : TallaTorUtil.GetColorByName(settings.FontColor);

                pNewCompositeButton.IconSize = !settings.IconSize.HasValue ?  firstChildButton.IconSize : settings.IconSize.Value;
                
                string szIconFileName;
                // An icon file name is resolved against DefaultImagesPath and loaded only if the
                // file exists. A named but missing file leaves the new button's own default icon;
                // the first child's icon is not used in that case.
                if (settings.IconFileName != null)
                {
                    szIconFileName = System.IO.Path.Combine(TallaTor.FlexUISettings.DefaultImagesPath, settings.IconFileName);
                    if (System.IO.File.Exists(szIconFileName))
                    {
                        pNewCompositeButton.Icon = BitmapFrame.Create(new Uri(szIconFileName, UriKind.Absolute));
                    }
                }
                else
                {
                    pNewCompositeButton.Icon = firstChildButton.Icon;
                }
               

                pNewCompositeButton.Appearence = !settings.Appearence.HasValue ? firstChildButton.Appearence : settings.Appearence.Value;
                pNewCompositeButton.Relation = !settings.Relation.HasValue ? firstChildButton.Relation : settings.Relation.Value;
                // Because the new button's type was copied from the first child, the as cast of
                // firstChildButton in each of these blocks gives an object of the same type.
                if (pNewCompositeButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBox = firstChildButton as FlexToolBarComboBox;
                    FlexToolBarComboBox newComboBox = pNewCompositeButton as FlexToolBarComboBox;
                    newComboBox.ComboBoxLength = !settings.ComboBoxLength.HasValue ? comboBox.ComboBoxLength : settings.ComboBoxLength.Value;
                    newComboBox.DropDownHeight = !settings.DropDownHeight.HasValue ? comboBox.DropDownHeight : settings.DropDownHeight.Value;
                }
                if (pNewCompositeButton is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBox = firstChildButton as FlexToolBarTextBox;
                    FlexToolBarTextBox newTextBox = pNewCompositeButton as FlexToolBarTextBox;
                    newTextBox.TextBoxLength = !settings.TextBoxLength.HasValue ? textBox.TextBoxLength : settings.TextBoxLength.Value;
                }
                if (pNewCompositeButton is FlexToolBarSlider)
                {
                    FlexToolBarSlider slider = firstChildButton as FlexToolBarSlider;
                    FlexToolBarSlider newSlider = pNewCompositeButton as FlexToolBarSlider;
                    newSlider.IsSelectionRangeEnabled = !settings.IsSelectionRangeEnabled.HasValue ? slider.IsSelectionRangeEnabled : settings.IsSelectionRangeEnabled.Value;
                    newSlider.SelectionStart = !settings.SelectionStart.HasValue ? slider.SelectionStart : settings.SelectionStart.Value;
                    newSlider.SelectionEnd = !settings.SelectionEnd.HasValue ? slider.SelectionEnd : settings.SelectionEnd.Value;
                    newSlider.TickFrequency = !settings.TickFrequency.HasValue ? slider.TickFrequency : settings.TickFrequency.Value;
                    newSlider.TickPlacement = !settings.TickPlacement.HasValue ? slider.TickPlacement : settings.TickPlacement.Value;
                    newSlider.ExpandedLength = !settings.ExpandedLength.HasValue ? slider.ExpandedLength : settings.ExpandedLength.Value;
                    newSlider.SliderLength = !settings.SliderLength.HasValue ? slider.SliderLength : settings.SliderLength.Value;
                }
            }
            // In customization mode a new composite starts disabled, and its enable status is
            // recorded as true in the manager.
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                pNewCompositeButton.IsEnabled = false;
                TorsaVoToolItemManager.AddToolItemEnableStatus(pNewCompositeButton.ID, true);
            }
            return pNewCompositeButton;
            #endregion
        }

        #region CanBePrimaryItem & CanBeSecondaryItem
        /// <summary>
        /// Plain buttons, combo boxes, sliders and text boxes qualify. Drop-down derived buttons
        /// qualify only when they are not submenus, and any other type does not.
        /// </summary>
        internal static bool CanBePrimaryItem(FlexToolBarBaseButton button)
        {
            #region
            if ((button is FlexToolBarButton) || (button is FlexToolBarComboBox) || (button is FlexToolBarSlider) || (button is FlexToolBarTextBox))
            {
                return true;
            }
            else if (button is BaseDropDownButton)
            {
                BaseDropDownButton baseButton = button as BaseDropDownButton;
                return !baseButton.IsSubMenu;
            }
            return false;
            #endregion
        }

        /// <summary>
        /// Menu items qualify only when they are not submenus. Otherwise only plain toolbar buttons
        /// qualify.
        /// </summary>
        internal static bool CanBeSecondaryItem(FlexToolBarBaseButton button)
        {
            if (button is FlexMenuItem)
            {
                FlexMenuItem menuItem = button as FlexMenuItem;
                return !menuItem.IsSubMenu;
            }
            return (button is FlexToolBarButton);
        }
        #endregion
        #endregion

        #region Container Type
        /// <summary>
        /// Null until LoadInfo runs, and again after FreeInfo.
        /// </summary>
        private static FlexCollection<ContainerTypeModel> m_ContainerTypeModels = null;
        public static FlexCollection<ContainerTypeModel> ContainerTypeModels
        {
            get
            {
                return m_ContainerTypeModels;
            }
        }
        /// <summary>
        /// Always assigns a new collection, replacing any earlier one.
        /// </summary>
        private static void CreateContainerTypeModels()
        {
            #region
            m_ContainerTypeModels = new FlexCollection<ContainerTypeModel>();
            // One model per ContainerType value except UNKNOWN, in enum order. Ribbon menu,
            // menu and toolbar get specialised models, and every other type uses the base model.
            System.Collections.IList iList = System.Enum.GetValues(typeof(ContainerType));
            ContainerTypeModel typeModel;
            foreach (ContainerType type in iList)
            {
                if (type == ContainerType.UNKNOWN)
                {
                    continue;
                }
                typeModel = null;
                switch (type)
                {
                    case ContainerType.RIBBONMENU:
                        typeModel = new RibbonMenuContainerTypeModel(type);                        
                        break;
                    case ContainerType.MENU:
                        typeModel = new MenuContainerTypeModel(type);
                        break;
                    case ContainerType.TOOLBAR:
                        typeModel = new ToolBarContainerTypeModel(type);
                        break;
                    default:
                        typeModel = new ContainerTypeModel(type);
                        break;
                }
                m_ContainerTypeModels.Add(typeModel);
            }
            #endregion
        }
        #endregion

        #region New ToolBar
        /// <summary>
        /// this is the new toolbar for customization mode
        /// </summary>
        private static FlexToolBar m_NewToolBar = null;
        /// <summary>
        /// Turns the placeholder into a real toolbar. Returns false when there is no placeholder,
        /// meaning NewToolBar has not been read since the last reset. The toolbar gets a fresh ID
        /// and accepts drops, and a container setting is registered so LoadSettings recreates it on
        /// the next load. It is then docked. The field still points to it until the previewer
        /// selection moves away.
        /// </summary>
        internal static bool CreateCustomizationToolBar()
        {
            #region
            if (m_NewToolBar == null)
            {
                return false;
            }
            m_NewToolBar.ID = TallaTor.SystemManager.FlexParameters.GetNextToolbarID();
            m_NewToolBar.AllowDrop = true;
            CustomizationContainerSettings customizationContainerSettings = new CustomizationContainerSettings();
            customizationContainerSettings.ID = m_NewToolBar.ID;
            customizationContainerSettings.TypeID = TOOLCONTAINER_TYPEID.TOOLBAR;
            TorsaVoToolItemManager.AddCustomizationContainerSetting(ref customizationContainerSettings);
            if (m_NewToolBar.ToolBarSettings != null)
            {
                // Keeps the toolbar's own settings record under the same new ID as the container
                // setting.
                m_NewToolBar.ToolBarSettings.ID = m_NewToolBar.ID;
            }
            TallaTorDockingManager.AddToolBar(m_NewToolBar);
            return true;
            #endregion
        }

        /// <summary>
        /// Removes both the container record and the toolbar's own settings before destroying it,
        /// so it is not recreated on the next load. Returns false only for null.
        /// </summary>
        internal static bool DeleteCustomizationToolBar(FlexToolBar toolbar)
        {
            #region
            if (toolbar == null)
            {
                return false;
            }
            TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(toolbar.ID, TOOLCONTAINER_TYPEID.TOOLBAR);
            TorsaVoToolItemManager.RemoveToolBarCustomizationSettingByID(toolbar.ID);
            
            toolbar.Destroy();
            
            return true;
            #endregion
        }
        #endregion

        #region ContainerPreviewer
        /// <summary>
        /// The container currently shown in the container previewer, or null.
        /// </summary>
        private static UIElement m_SelectedToolContainerInsideContainerPreviewer = null;
        internal static UIElement SelectedToolContainerInsideContainerPreviewer
        {
            get
            {
                return m_SelectedToolContainerInsideContainerPreviewer;
            }
            // Assigning the same element does nothing. Otherwise the new value is stored first,
            // and then the previously selected element is restored according to its type. Element
            // types not listed below are simply dropped.
            set
            {
                #region
                if (m_SelectedToolContainerInsideContainerPreviewer == value)
                {
                    return;
                }

                UIElement tempElement = m_SelectedToolContainerInsideContainerPreviewer;

                m_SelectedToolContainerInsideContainerPreviewer = value;
                if (tempElement is FlexToolBar)
                {
                    FlexToolBar tempToolBar = tempElement as FlexToolBar;
                    // The placeholder is still unconverted, because it still carries NewToolBarID.
                    if (tempToolBar.ID == NewToolBarID)
                    {
                        tempToolBar.RestoreFromContainerPreviewer();
                    }
                    else if (tempToolBar == m_NewToolBar)
                    {
                        m_NewToolBar = null;
                        tempToolBar.ShowCustomCreateToolBar();
                    }
                    else
                    {
                        tempToolBar.RestoreFromContainerPreviewer();
                    }
                }
                else if (tempElement is ContextMenuDropDown)
                {
                    ContextMenuDropDown dropDownButton = tempElement as ContextMenuDropDown;
                    dropDownButton.RestoreFromContainerPreviewer();
                }
                else if (tempElement is FlexMenu)
                {
                    FlexMenu menu = tempElement as FlexMenu;
                    menu.RestoreFromContainerPreviewer();
                }
                else if (tempElement is FlexRibbonMenu)
                {
                    FlexRibbonMenu ribbonMenu = tempElement as FlexRibbonMenu;
                    ribbonMenu.RestoreFromContainerPreviewer();
                }
                #endregion
            }
        }

        internal static void SetSelectedToolContainerInsideContainerPreviewer(UIElement obj)
        {
            #region
            SelectedToolContainerInsideContainerPreviewer = obj;
            #endregion
        }

        /// <summary>
        /// Shows each toolbar named in the manager's container settings, skipping IDs the docking
        /// manager cannot find. It reads TorsaVoToolItemManager.Settings, so it only reflects
        /// loaded data after LoadSettings has handed settings over.
        /// </summary>
        internal static void DoFirstLayoutInit()
        {
            #region
            FlexToolBar tempToolBar;
            foreach (CustomizationContainerSettings settings in TorsaVoToolItemManager.Settings.CustomizationContainersSettings)
            {
                if (settings.TypeID == TOOLCONTAINER_TYPEID.TOOLBAR)
                {
                    tempToolBar = TallaTorDockingManager.GetToolBarFromAllPlacesByID(settings.ID);
                    if (tempToolBar == null)
                    {
                        continue;
                    }
                    tempToolBar.ShowToolBar();
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Takes the next task group ID, creates the group's settings and registers a container
        /// setting so the group is recreated on load. Unlike the toolbar path, the group is
        /// returned to the caller and not placed anywhere here.
        /// </summary>
        internal static TaskGroup CreateCustomizationTaskGroup()
        {
            #region
            long lNewTaskGroupID = TallaTor.SystemManager.FlexParameters.GetNextTaskGroupID();
            TaskGroup taskGroup = new TaskGroup();
            taskGroup.ID = lNewTaskGroupID;
            taskGroup.CreateSettings();

            CustomizationContainerSettings customizationContainerSettings = new CustomizationContainerSettings();
            customizationContainerSettings.ID = lNewTaskGroupID;
            customizationContainerSettings.TypeID = TOOLCONTAINER_TYPEID.TASKGROUP;
            TorsaVoToolItemManager.AddCustomizationContainerSetting(ref customizationContainerSettings);
            return taskGroup;
            #endregion
        }

        /// <summary>
        /// Removes the container record, the task group customization record and the MDI parent's
        /// task group setting before destroying the group. Returns false only for null.
        /// </summary>
        internal static bool DeleteCustomizationTaskGroup(TaskGroup taskGroup)
        {
            #region
            if (taskGroup == null)
            {
                return false;
            }
            TorsaVoToolItemManager.RemoveCustomizationContainerSettingByID(taskGroup.ID, TOOLCONTAINER_TYPEID.TASKGROUP);
            TorsaVoToolItemManager.RemoveTaskGroupCustomizationSettingByID(taskGroup.ID);

            TallaTorDockingManager.MDIParent.Settings.RemoveTaskGroupSettingByID(taskGroup.ID);
            taskGroup.Destroy();

            return true;
            #endregion
        }

        #region Fields
        /// <summary>
        /// the command ID of the new composite command entry item in the toolitem list of custimization manager window
        /// </summary>
        private static long m_lNewCompositeCommandID = -1;

        /// <summary>
        /// the command id of the new custom toolbar entry item in the toolitem list of custimization manager window
        /// </summary>
        private static long m_lNewToolBarID = -1;

        /// <summary>
        /// the command id of the custom task entry item in the toolitem list of custimization manager window
        /// </summary>
        private static long m_lNewTaskGroupID = -1;

        /// <summary>
        /// Gradient used to highlight "new" entries, built in Initialize.
        /// </summary>
        private static LinearGradientBrush m_NewItemBackground = null;
        #endregion
    }
}
