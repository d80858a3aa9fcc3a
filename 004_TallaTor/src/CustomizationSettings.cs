/*
 * Keeps the user's UI customizations (tool items, container layouts, categories, composite
 * commands, menus, ribbons, strips, task buttons, task groups and toolbars) in one list per kind
 * and reads or writes them together as a single XML file. Load deserializes the file, or builds an
 * empty default when the file is missing or unreadable. It records in a static flag whether a file
 * was really read, then pushes the stored next command ID into FlexParameters. Save pulls that
 * counter back out of FlexParameters before serializing, so the counter makes a round trip through
 * the file. Each list has an array property the serializer uses and Get/Add/Remove/RemoveByID
 * helpers keyed by ID, by container type, or by ID plus type ID; Add and Remove rewrite the file
 * at once when the MDI parent is in design mode, while RemoveByID never does.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TallaTor.SystemManager;
using TallaTor.ToolCustomizationSettings;
using TallaTor.ToolContainerCustomizationSettings;

namespace TallaTor
{
    /// <summary>
    /// The public parameterless constructor and the public read/write array properties are what
    /// XmlSerializer needs to create and fill an instance in Load. The field initializers give
    /// every list an empty starting state, so a default object holds no customizations and carries
    /// the default next command ID.
    /// </summary>
    public class CustomizationSettings
    {
        //用户是否保存定制设置
        static bool m_bLoadSettingSuccessful = false;
        /// <summary>
        /// Static, so one value is shared by every instance and reflects only the most recent Load
        /// call. It becomes true only when an existing file was deserialized without an exception;
        /// a missing file or any failure sets it false. The public setter lets other code overwrite
        /// it.
        /// </summary>
        public static bool LoadSettingSuccessful
        {
            get { return m_bLoadSettingSuccessful; }
            set { m_bLoadSettingSuccessful = value; }
        }

        /// <summary>
        /// Member name under which Save registers its XmlElementAttribute overrides for the
        /// CustomizationSettings type.
        /// </summary>
        static string m_strSettingsNode = "CustomizationSettings";

        /// <summary>
        /// An XmlSerializer created with XmlAttributeOverrides is not cached by the framework and
        /// builds a new serialization assembly each time it is constructed. Save therefore keeps
        /// one serializer per runtime type here and reuses it for later saves.
        /// </summary>
        static Dictionary<Type, XmlSerializer> m_dicSaveSerializers = new Dictionary<Type, XmlSerializer>();

        /// <summary>
        /// Returns null only when the license check fails, and callers must handle that case.
        /// Otherwise it always returns an object: the deserialized file when reading succeeds, or
        /// fresh defaults when the file is missing or anything in the try block throws. Exceptions
        /// from the license check itself, or from the FlexParameters call after the try block, are
        /// not caught here.
        /// </summary>
        internal static CustomizationSettings Load(string csPath, string csFileName)
        {
            // On this early return FlexParameters is left untouched and LoadSettingSuccessful
            // keeps whatever value it held before.
            if (!LicenseManager.AllowUse()) return null;

            CustomizationSettings csSettings;
            try
            {
                // Path.Combine returns csFileName unchanged when it is already a rooted path, so
                // an absolute file name ignores csPath.
                string strPath = Path.Combine(csPath, csFileName);
                if (File.Exists(strPath))
                {
                    // The file is read as UTF-8, the encoding Save writes; older ASCII files read the same.
                    StreamReader sr = new StreamReader(strPath, Encoding.UTF8);
                    // This serializer is built without the element overrides that Save uses and is
                    // not stored in m_dicSaveSerializers; a new one is created on every Load. It
                    // expects a root element named after the CustomizationSettings type.
                    XmlSerializer xs = XmlSerializer.FromTypes(new Type[] { typeof(CustomizationSettings) })[0];                    

                    // Deserialize creates the object through the parameterless constructor and
                    // assigns each array property it finds, which goes through the setters below
                    // that clear and refill the lists. Any list whose element is absent from the
                    // file keeps its empty initial state.
                    csSettings = ( CustomizationSettings)xs.Deserialize(sr);
                    sr.Close();
                    sr.Dispose();
                    // Set only after Deserialize has returned, so a file that throws partway
                    // through still leaves the flag false through the catch block.
                    m_bLoadSettingSuccessful = true;
                }
                else
                {
                    // A missing file is not an error. The defaults include the initial next
                    // command ID 10000002, which is then passed to FlexParameters below.
                    csSettings = new CustomizationSettings();
                    m_bLoadSettingSuccessful = false;
                }
            }
            catch
            {
                csSettings = new CustomizationSettings();
                m_bLoadSettingSuccessful = false;
            }

            // Runs for all three outcomes. For example, a file that stored 10000050 sets the
            // FlexParameters counter to 10000050, while a missing or unreadable file resets it to
            // the default 10000002.
            FlexParameters.SetNextCustomizationCommandID(csSettings.NextCustomizationCommandID);
            return csSettings;

        }

        /// <summary>
        /// Uses FlexUISettings.AppSettingPath and the static CustomizationSettingFile, so changing
        /// CustomizationSettingFile before this call redirects which file is read. It returns a new
        /// object and does not change any instance that already exists.
        /// </summary>
        internal static CustomizationSettings Load() //并不注销之前的菜单
        {
            return Load(FlexUISettings.AppSettingPath, CustomizationSettingFile);
        }


        /// <summary>
        /// When the license check fails, it shows a message chosen by license status and writes
        /// nothing. Otherwise it copies the current command counter in, makes sure the directory
        /// exists, and overwrites the whole file with every list.
        /// </summary>
        internal void Save(string csPath, string csFileName)
        {
            if (!LicenseManager.AllowUse())
            {
                // Only the used-count-exceeded status has its own message; every other status
                // falls through to the expired-license message.
                LICENSE_STATUS nLS = LicenseManager.LicenseStatus;
                switch (nLS)
                {
                    case LICENSE_STATUS.LICENSE_USED_COUNT_EXCEED_MAX:
                        LicenseManager.ShowExceedPermittedNumberMessage();
                        break;
                    default:
                        LicenseManager.ShowLicenseExpiredMessage();
                        break;
                }
                return;
            }

            // Copying the counter in before serializing keeps the file in step with
            // FlexParameters. For example, if FlexParameters has reached 10000120, that value is
            // written, and the next Load passes 10000120 back to FlexParameters.
            NextCustomizationCommandID = FlexParameters.NextCustomizationCommandID;

            // DirectoryInfo.Create also creates any missing parent directories. The Exists check
            // skips the call when the folder is already there.
            DirectoryInfo dirInfo = new DirectoryInfo(csPath);
            if (!dirInfo.Exists)
            {
                dirInfo.Create();
            }

            // Builds one XmlElementAttribute for each of the fifteen settings types listed below.
            // This block runs on every Save, but its result matters only the first time a
            // serializer is built for a given runtime type; after that the cached serializer is
            // used and these overrides are discarded.
            XmlAttributes xmlAt = new XmlAttributes();
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(ToolItemCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(CompositeCommandsSettings)));         
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(MenuContainersSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(RibbonMenuContainersSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(ToolBarContainersSettings)));        
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(ToolItemContainersSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings)));            
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(CustomizationContainerSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings)));
            xmlAt.XmlElements.Add(new XmlElementAttribute(typeof(TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings)));

            XmlAttributeOverrides xmlOver = new XmlAttributeOverrides();
            // The overrides are keyed to the CustomizationSettings type and to the member name
            // held in m_strSettingsNode.
            xmlOver.Add(typeof(CustomizationSettings), m_strSettingsNode, xmlAt);

            XmlSerializer xs;
            // The cache key is the runtime type from GetType(), so a derived type gets its own
            // serializer, built with these overrides on its first save.
            if (!m_dicSaveSerializers.TryGetValue(GetType(), out xs))
            {
                xs = new XmlSerializer(GetType(), xmlOver);
                m_dicSaveSerializers[GetType()] = xs;
            }

            string strPath = Path.Combine(csPath, csFileName);

            // Passing false truncates any existing file rather than appending to it. StreamWriter
            // with Encoding.UTF8 writes a UTF-8 byte order mark at the start.
            StreamWriter sw = new StreamWriter(strPath, false, Encoding.UTF8);
            sw.AutoFlush = true;
            // Serialize reads every public array property getter, and each getter hands back a
            // snapshot copy of its list.
            xs.Serialize(sw, this);
            sw.Flush();
            sw.Close();
            sw.Dispose();

            // Clearing the locals does not release the serializer, because m_dicSaveSerializers
            // still holds it. GC.Collect then forces a full collection after every save, including
            // the automatic saves made by the Add and Remove helpers.
            sw = null;
            xs = null;
            GC.Collect();
        }

        /// <summary>
        /// Every Add and Remove helper calls this overload, so the target is always AppSettingPath
        /// combined with the current static file name.
        /// </summary>
        internal void Save()
        {
            Save(FlexUISettings.AppSettingPath, CustomizationSettingFile);
        }
        

        //Customization Settings Attribute
        static string m_strCustomizationSettingFile = "FlexUICustomization.cus";
        /// <summary>
        /// Static and shared by Load, Save and every automatic design-mode save, so changing it
        /// redirects all later default reads and writes.
        /// </summary>
        public static string CustomizationSettingFile
        {
            get { return m_strCustomizationSettingFile; }
            set { m_strCustomizationSettingFile = value; }
        }

        ulong m_nVersion = 0;
        /// <summary>
        /// Written to and read from the file through this public property. Nothing in this class
        /// reads or changes it otherwise, so it stays 0 unless other code or a loaded file sets it.
        /// </summary>
        public ulong Version
        {
            get { return m_nVersion; }
            set { m_nVersion = value; }
        }

        #region ToolItemCustomizationSettings
        /// <summary>
        /// Holds tool item settings; the helpers below treat ID as a key and keep at most one entry
        /// per ID when entries are added through AddToolItemSetting.
        /// </summary>
        List<ToolItemCustomizationSettings> m_lsToolItemsSettings = new List<ToolItemCustomizationSettings>();
        public ToolItemCustomizationSettings[] ToolItemCustomizationSettings
        {
            // Returns a new array on each read, so resizing or reassigning slots in the returned
            // array leaves the list unchanged, although the element objects themselves are shared
            // with the list.
            get
            {
                ToolItemCustomizationSettings[] tis = new ToolItemCustomizationSettings[m_lsToolItemsSettings.Count];
                m_lsToolItemsSettings.CopyTo( tis );

                return tis;
            }
            // Clears first and then copies each element, so an assignment fully replaces the list.
            // This is the path XmlSerializer takes in Load. Null elements in the array are kept.
            set
            {
                m_lsToolItemsSettings.Clear();
                foreach ( ToolItemCustomizationSettings tis in value )
                {
                    m_lsToolItemsSettings.Add(tis);
                }
            }
        }

        /// <summary>
        /// List.Find returns the first element whose ID equals lID, or null when none does. The ref
        /// argument is overwritten in both cases, so a caller's previous value is lost on a miss.
        /// For example, with IDs 5 and 7 in the list, asking for 9 sets settings to null and
        /// returns false.
        /// </summary>
        internal bool GetToolItemSettingByID(long lID, ref ToolItemCustomizationSettings settings)
        {
            settings = m_lsToolItemsSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// The ref modifier is never used to reassign newSettings, so the caller's variable is
        /// unchanged. The scan only decides whether the object is appended.
        /// </summary>
        internal void AddToolItemSetting(ref ToolItemCustomizationSettings newSettings)
        {
            int nCount = m_lsToolItemsSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                ToolItemCustomizationSettings settings = m_lsToolItemsSettings[ i ];
                // Null entries are skipped here, so the scan can walk a list that holds nulls
                // without throwing.
                if (settings != null)
                {
                    if ( newSettings.ID == settings.ID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            // The first entry with a given ID wins; a later object with the same ID is not added
            // and does not replace the stored one. For example, with IDs 5 and 7 stored, adding ID
            // 7 leaves the count at 2, while adding ID 9 appends it and makes the count 3.
            if ( !bFind )
            {
                m_lsToolItemsSettings.Add( newSettings );
            }

            // In design mode the whole file is rewritten on every call, even when nothing was
            // added because the ID already existed.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The ID scan only decides whether Remove is called. List.Remove then looks for
        /// newSettings itself, matching by the element type's Equals, and silently does nothing
        /// when that object is not in the list.
        /// </summary>
        internal void RemoveToolItemSetting( ref ToolItemCustomizationSettings newSettings )
        {
            int nCount = m_lsToolItemsSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                ToolItemCustomizationSettings settings = m_lsToolItemsSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsToolItemsSettings.Remove( newSettings );
            }

            // Saves in design mode whether or not anything was removed.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first entry with the given ID and returns at once. Returning immediately
        /// matters because after Remove the list is shorter than nCount, and continuing the loop
        /// would index past its end. This method never calls Save, so the change stays in memory
        /// until something else saves.
        /// </summary>
        internal void RemoveToolItemSettingByID(long nID)
        {
            int nCount = m_lsToolItemsSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                ToolItemCustomizationSettings settings = m_lsToolItemsSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsToolItemsSettings.Remove(settings);
                        return;
                    }
                }
            }

        }

        #endregion
        #region ToolItem Container Customization Settings
        /// <summary>
        /// Holds container layout settings keyed by ContainerType, one entry per container type
        /// when added through AddToolItemContainerSetting.
        /// </summary>
        List<ToolItemContainersSettings> m_lsToolItemContainersSettings = new List<ToolItemContainersSettings>();

        /// <summary>
        /// Initial value for new or default settings. Load passes it to FlexParameters and Save
        /// reads it back from FlexParameters, so the file always carries the latest counter. With
        /// no file, FlexParameters starts at 10000002.
        /// </summary>
        long m_nNextCustomizationCommandID = 10000002;//从separator约定开始
        /// <summary>
        /// Public so XmlSerializer writes and restores it along with the lists.
        /// </summary>
        public long NextCustomizationCommandID
        {
            get { return m_nNextCustomizationCommandID; }
            set { m_nNextCustomizationCommandID = value; }
        }

        public ToolItemContainersSettings[] ToolItemContainersSettings
        {
            // Snapshot copy each read, in the same way as the tool item array property.
            get
            {
                ToolItemContainersSettings[] tics = new ToolItemContainersSettings[m_lsToolItemContainersSettings.Count];
                m_lsToolItemContainersSettings.CopyTo(tics);

                return tics;
            }
            // Replaces the whole list; used by XmlSerializer when Load fills the object.
            set
            {
                m_lsToolItemContainersSettings.Clear();
                foreach (ToolItemContainersSettings tis in value)
                {
                    m_lsToolItemContainersSettings.Add(tis);
                }
            }
        }

        /// <summary>
        /// Matches on ContainerType; there is no numeric ID parameter. Returns the first entry of
        /// that type, or sets settings to null and returns false.
        /// </summary>
        internal bool GetToolItemContainerSettingByID(ContainerType nContainerType, ref ToolItemContainersSettings settings)
        {
            settings = m_lsToolItemContainersSettings.Find((x) => x.ContainerType == nContainerType);

            return (settings != null);
        }


        /// <summary>
        /// Keyed by ContainerType: if an entry of the same type is already stored, newSettings is
        /// dropped and the stored entry stays. Nulls in the list are skipped during the scan.
        /// </summary>
        internal void AddToolItemContainerSetting(ref ToolItemContainersSettings newSettings)
        {
            int nCount = m_lsToolItemContainersSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                ToolItemContainersSettings settings = m_lsToolItemContainersSettings[i];
                if (settings != null)
                {
                    if (newSettings.ContainerType == settings.ContainerType)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (!bFind)
            {
                m_lsToolItemContainersSettings.Add(newSettings);
            }

            // Design-mode save happens even when the container type was already present.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The ContainerType scan gates the call, and List.Remove then looks for this exact object
        /// by the element type's Equals.
        /// </summary>
        internal void RemoveToolItemContainerSetting(ref ToolItemContainersSettings newSettings)
        {
            int nCount = m_lsToolItemContainersSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                ToolItemContainersSettings settings = m_lsToolItemContainersSettings[i];
                if (settings != null)
                {
                    if (newSettings.ContainerType == settings.ContainerType)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (bFind)
            {
                m_lsToolItemContainersSettings.Remove(newSettings);
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first entry whose ContainerType matches and stops, which keeps the loop from
        /// indexing past the shortened list. It does not save.
        /// </summary>
        internal void RemoveToolItemContainerSettingByID(ContainerType nContainerType)
        {
            int nCount = m_lsToolItemContainersSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                ToolItemContainersSettings settings = m_lsToolItemContainersSettings[i];
                if (settings != null)
                {
                    if (nContainerType == settings.ContainerType)
                    {
                        m_lsToolItemContainersSettings.Remove(settings);
                        return;
                    }
                }
            }

        }


        #endregion

        #region CategoriesCustomizationSettings
        /// <summary>
        /// Holds category settings keyed by ID through the helpers below.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings> m_lsCategoriesCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings[] CategoriesCustomizationSettings
        {
            // Snapshot copy; elements are shared with the list.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings[] tabitems = new TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings[m_lsCategoriesCustomizationSettings.Count];
                m_lsCategoriesCustomizationSettings.CopyTo(tabitems);

                return tabitems;
            }
            // Clears and refills the list; this is the path XmlSerializer takes on Load.
            set
            {
                m_lsCategoriesCustomizationSettings.Clear();
                foreach (TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings tab in value)
                {
                    m_lsCategoriesCustomizationSettings.Add(tab);
                }
            }
        }

        /// <summary>
        /// First match by ID, or null and false when there is none.
        /// </summary>
        internal bool GetCategoryCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings settings)
        {
            settings = m_lsCategoriesCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Appends only when no stored category has the same ID; an existing entry is never
        /// replaced.
        /// </summary>
        internal void AddCategoryCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings newSettings)
        {
            int nCount = m_lsCategoriesCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = m_lsCategoriesCustomizationSettings[i];
                if (settings != null)
                {
                    if (newSettings.ID == settings.ID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (!bFind)
            {
                m_lsCategoriesCustomizationSettings.Add(newSettings);
            }

            // Rewrites the file in design mode after every call.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// The ID check decides whether List.Remove runs; Remove itself matches newSettings by the
        /// element type's Equals.
        /// </summary>
        internal void RemoveCategoryCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings newSettings)
        {
            int nCount = m_lsCategoriesCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = m_lsCategoriesCustomizationSettings[i];
                if (settings != null)
                {
                    if (newSettings.ID == settings.ID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (bFind)
            {
                m_lsCategoriesCustomizationSettings.Remove(newSettings);
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removes the first category with this ID and returns before the loop can read past the
        /// shortened list; no Save is done.
        /// </summary>
        internal void RemoveCategoryCustomizationSettingByID(long nID) 
        {
            int nCount = m_lsCategoriesCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings settings = m_lsCategoriesCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsCategoriesCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion

        #region CompositeCommandsSettings
        /// <summary>
        /// Holds composite command settings keyed by ID.
        /// </summary>
        List<CompositeCommandsSettings> m_lsCompositeCommandsSettings = new List<CompositeCommandsSettings>();
        public CompositeCommandsSettings[] CompositeCommandsSettings
        {
            // Each read builds a new array of the current count, for example a length-3 array for
            // three stored entries.
            get
            {
                CompositeCommandsSettings[] stripitems = new CompositeCommandsSettings[m_lsCompositeCommandsSettings.Count];
                m_lsCompositeCommandsSettings.CopyTo(stripitems);

                return stripitems;
            }
            set
            {
                m_lsCompositeCommandsSettings.Clear();
                foreach (CompositeCommandsSettings strip in value)
                {
                    m_lsCompositeCommandsSettings.Add(strip);
                }
            }
        }

        /// <summary>
        /// First composite command whose ID matches, or null and false.
        /// </summary>
        internal bool GetCompositeCommandSettingByID(long lID, ref CompositeCommandsSettings settings)
        {
            settings = m_lsCompositeCommandsSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Duplicate IDs are ignored: the stored object stays and newSettings is not added.
        /// </summary>
        internal void AddCompositeCommandSetting(ref CompositeCommandsSettings newSettings)
        {
            int nCount = m_lsCompositeCommandsSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                CompositeCommandsSettings settings = m_lsCompositeCommandsSettings[i];
                if (settings != null)
                {
                    if (newSettings.ID == settings.ID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (!bFind)
            {
                m_lsCompositeCommandsSettings.Add(newSettings);
            }

            // Design-mode save runs after every call.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removes newSettings through List.Remove only when some stored entry shares its ID.
        /// </summary>
        internal void RemoveCompositeCommandSetting(ref CompositeCommandsSettings newSettings)
        {
            int nCount = m_lsCompositeCommandsSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                CompositeCommandsSettings settings = m_lsCompositeCommandsSettings[i];
                if (settings != null)
                {
                    if (newSettings.ID == settings.ID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (bFind)
            {
                m_lsCompositeCommandsSettings.Remove(newSettings);
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removes the first matching entry, returns immediately, and does not save.
        /// </summary>
        internal void RemoveCompositeCommandSettingByID(long nID)
        {
            int nCount = m_lsCompositeCommandsSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                CompositeCommandsSettings settings = m_lsCompositeCommandsSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsCompositeCommandsSettings.Remove(settings);
                        return;
                    }
                }
            }

        }

        #endregion
        #region CustomizationContainersSettings
        /// <summary>
        /// Holds customization container settings keyed by the pair of ID and TypeID, so the same
        /// ID may occur once for each TypeID.
        /// </summary>
        List<CustomizationContainerSettings> m_lsCustomizationContainersSettings = new List<CustomizationContainerSettings>();
        public CustomizationContainerSettings[] CustomizationContainersSettings
        {
            // Snapshot copy of the list for the serializer and for callers.
            get
            {
                CustomizationContainerSettings[] ccss = new CustomizationContainerSettings[m_lsCustomizationContainersSettings.Count];
                m_lsCustomizationContainersSettings.CopyTo( ccss );

                return ccss;
            }
            set
            {
                m_lsCustomizationContainersSettings.Clear();
                foreach ( CustomizationContainerSettings ccs in value )
                {
                    m_lsCustomizationContainersSettings.Add(ccs);
                }
            }
        }

        /// <summary>
        /// Both ID and TypeID must match. For example, with entries (3, A) and (3, B), asking for
        /// (3, B) returns the second one, and asking for (3, C) returns false with settings set to
        /// null.
        /// </summary>
        internal bool GetCustomizationContainerSettingByID(long lID, TOOLCONTAINER_TYPEID nTypeID, ref CustomizationContainerSettings settings)
        {
            settings = m_lsCustomizationContainersSettings.Find((x) => (x.ID == lID && x.TypeID == nTypeID));

            return (settings != null);
        }

        /// <summary>
        /// Uses the same pair key as the lookup: adding (3, A) when (3, A) is stored is ignored,
        /// while (3, B) is appended alongside it.
        /// </summary>
        internal void AddCustomizationContainerSetting(ref CustomizationContainerSettings newSettings)
        {
            int nCount = m_lsCustomizationContainersSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                CustomizationContainerSettings settings = m_lsCustomizationContainersSettings[i];
                if (settings != null)
                {
                    // Both parts of the key are compared; matching the ID alone is not enough.
                    if (newSettings.ID == settings.ID && newSettings.TypeID == settings.TypeID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (!bFind)
            {
                m_lsCustomizationContainersSettings.Add(newSettings);
            }
            // The file is rewritten in design mode whether or not the pair was new.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The pair scan gates the call, and List.Remove then looks for newSettings itself.
        /// </summary>
        internal void RemoveCustomizationContainerSetting(ref CustomizationContainerSettings newSettings)
        {
            int nCount = m_lsCustomizationContainersSettings.Count;
            int i = 0;
            bool bFind = false;
            for (i = 0; i < nCount; i++)
            {
                CustomizationContainerSettings settings = m_lsCustomizationContainersSettings[i];
                if (settings != null)
                {
                    if (newSettings.ID == settings.ID && newSettings.TypeID == settings.TypeID)
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if (bFind)
            {
                m_lsCustomizationContainersSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// Removes only the first entry matching both ID and TypeID, then returns so the loop never
        /// reads past the shortened list. No Save.
        /// </summary>
        internal void RemoveCustomizationContainerSettingByID(long nID, TOOLCONTAINER_TYPEID nTypeID)
        {
            int nCount = m_lsCustomizationContainersSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                CustomizationContainerSettings settings = m_lsCustomizationContainersSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID && nTypeID == settings.TypeID)
                    {
                        m_lsCustomizationContainersSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion

        #region ContextMenusCustomizationSettings
        /// <summary>
        /// Holds context menu settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings> m_lsContextMenusCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings[] ContextMenusCustomizationSettings
        {
            // Returns a copy, so callers cannot resize the stored list through the array.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings[] menus = new TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings[ m_lsContextMenusCustomizationSettings.Count ];
                m_lsContextMenusCustomizationSettings.CopyTo( menus );

                return menus;
            }
            // Replaces the stored list with the array's elements, in order.
            set
            {
                m_lsContextMenusCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings menu in value )
                {
                    m_lsContextMenusCustomizationSettings.Add(menu);
                }
            }
        }
        /// <summary>
        /// First context menu with this ID, or null and false.
        /// </summary>
        internal bool GetContextMenuCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings)
        {
            settings = m_lsContextMenusCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Appends newSettings only when no stored entry has its ID; null entries are passed over.
        /// </summary>
        internal void AddContextMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsContextMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings = m_lsContextMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsContextMenusCustomizationSettings.Add( newSettings );
            }
            // Design-mode save after every add attempt.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removal happens only when a stored entry shares the ID, and then by matching newSettings
        /// itself.
        /// </summary>
        internal void RemoveContextMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsContextMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings = m_lsContextMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsContextMenusCustomizationSettings.Remove( newSettings );
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Stops after the first match to avoid indexing past the shortened list; the file is not
        /// rewritten.
        /// </summary>
        internal void RemoveContextMenuCustomizationSettingByID(long nID)
        {
            int nCount = m_lsContextMenusCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings = m_lsContextMenusCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsContextMenusCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }

        #endregion
        #region FlexMenusCustomizationSettings
        /// <summary>
        /// Holds menu settings of the FlexMenu kind, keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings> m_lsFlexMenusCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings[] FlexMenusCustomizationSettings
        {
            // Snapshot copy read by Save's serializer.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings[] menus = new TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings[ m_lsFlexMenusCustomizationSettings.Count ];
                m_lsFlexMenusCustomizationSettings.CopyTo( menus );

                return menus;
            }
            // Clears and refills the list during Load.
            set
            {
                m_lsFlexMenusCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings menu in value )
                {
                    m_lsFlexMenusCustomizationSettings.Add(menu);
                }
            }
        }

        /// <summary>
        /// First match by ID, or null and false.
        /// </summary>
        internal bool GetFlexMenuCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings)
        {
            settings = m_lsFlexMenusCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// The first stored entry per ID wins; a duplicate is dropped without error.
        /// </summary>
        internal void AddFlexMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsFlexMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings = m_lsFlexMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsFlexMenusCustomizationSettings.Add( newSettings );
            }
            // Rewrites the file in design mode even when the add was a duplicate.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The ID check gates List.Remove, which then looks for this exact object by Equals.
        /// </summary>
        internal void RemoveFlexMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsFlexMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings = m_lsFlexMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsFlexMenusCustomizationSettings.Remove( newSettings );
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// First match removed, immediate return, no save.
        /// </summary>
        internal void RemoveFlexMenuCustomizationSettingByID(long nID)
        {
            int nCount = m_lsFlexMenusCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings = m_lsFlexMenusCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsFlexMenusCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }

        #endregion
        #region RibbonMenusCustomizationSettings
        /// <summary>
        /// Holds ribbon menu settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings> m_lsRibbonMenusCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings[] RibbonMenusCustomizationSettings
        {
            // A new array is built on each read.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings[] menus = new TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings[ m_lsRibbonMenusCustomizationSettings.Count ];
                m_lsRibbonMenusCustomizationSettings.CopyTo( menus );

                return menus;
            }
            // Fully replaces the list with the assigned array's elements.
            set
            {
                m_lsRibbonMenusCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings menu in value )
                {
                    m_lsRibbonMenusCustomizationSettings.Add(menu);
                }
            }
        }

        /// <summary>
        /// Returns the first ribbon menu with this ID, or null and false.
        /// </summary>
        internal bool GetRibbonMenuCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings)
        {
            settings = m_lsRibbonMenusCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Adds only when the ID is not already stored; the existing entry is left as it was.
        /// </summary>
        internal void AddRibbonMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsRibbonMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings = m_lsRibbonMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsRibbonMenusCustomizationSettings.Add( newSettings );
            }

            // Design-mode save after the check, added or not.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// The ID scan decides whether List.Remove is called on newSettings.
        /// </summary>
        internal void RemoveRibbonMenuCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings newSettings)
        {
            int nCount = m_lsRibbonMenusCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings = m_lsRibbonMenusCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsRibbonMenusCustomizationSettings.Remove( newSettings );
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removes the first matching ribbon menu and returns; does not call Save.
        /// </summary>
        internal void RemoveRibbonMenuCustomizationSettingByID(long nID)
        {
            int nCount = m_lsRibbonMenusCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings = m_lsRibbonMenusCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsRibbonMenusCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion
        #region StripsCustomizationSettings
        /// <summary>
        /// Holds strip settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings> m_lsStripsCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings[] StripsCustomizationSettings
        {
            // Snapshot copy; element objects are shared with the list.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings[] stripitems = new TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings[ m_lsStripsCustomizationSettings.Count ];
                m_lsStripsCustomizationSettings.CopyTo( stripitems );

                return stripitems;
            }
            // Clears and refills the list; used by XmlSerializer during Load.
            set
            {
                m_lsStripsCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings strip in value )
                {
                    m_lsStripsCustomizationSettings.Add(strip);
                }
            }
        }
        /// <summary>
        /// First strip whose ID matches, or null and false.
        /// </summary>
        internal bool GetStripCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings)
        {
            settings = m_lsStripsCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// A duplicate ID leaves the list unchanged; otherwise newSettings is appended at the end.
        /// </summary>
        internal void AddStripCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings newSettings)
        {
            int nCount = m_lsStripsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings = m_lsStripsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsStripsCustomizationSettings.Add( newSettings );
            }

            // In design mode the whole file is written again.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// List.Remove runs only after a stored entry with the same ID is found, and it looks for
        /// newSettings itself.
        /// </summary>
        internal void RemoveStripCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings newSettings)
        {
            int nCount = m_lsStripsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings = m_lsStripsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsStripsCustomizationSettings.Remove( newSettings );
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }
        /// <summary>
        /// First match only, immediate return, no save.
        /// </summary>
        internal void RemoveStripCustomizationSettingByID(long nID)
        {
            int nCount = m_lsStripsCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings = m_lsStripsCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsStripsCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion
        #region TaskButtonsCustomizationSettings
        /// <summary>
        /// Holds task button settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings> m_lsTaskButtonCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings>();
        public TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings[] TaskButtonsCustomizationSettings
        {
            // Each read copies the current list into a new array.
            get
            {
                TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings[] tbs = new TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings[ m_lsTaskButtonCustomizationSettings.Count ];
                m_lsTaskButtonCustomizationSettings.CopyTo( tbs );

                return tbs;
            }
            // Replaces the list contents in the order of the assigned array.
            set
            {
                m_lsTaskButtonCustomizationSettings.Clear();
                foreach ( TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings tb in value )
                {
                    m_lsTaskButtonCustomizationSettings.Add(tb);
                }
            }
        }

        /// <summary>
        /// First task button with this ID, or null and false.
        /// </summary>
        internal bool GetTaskButtonCustomizationSettingByID(long lID, ref TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings settings)
        {
            settings = m_lsTaskButtonCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Appends only when no stored entry has newSettings' ID; the ref argument itself is not
        /// reassigned.
        /// </summary>
        internal void AddTaskButtonCustomizationSetting(ref TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings newSettings)
        {
            int nCount = m_lsTaskButtonCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings settings = m_lsTaskButtonCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsTaskButtonCustomizationSettings.Add( newSettings );
            }

            // The file is rewritten in design mode after every call.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The ID scan gates removal, and List.Remove then matches this exact object by Equals.
        /// </summary>
        internal void RemoveTaskButtonCustomizationSetting(ref TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings newSettings)
        {
            int nCount = m_lsTaskButtonCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings settings = m_lsTaskButtonCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsTaskButtonCustomizationSettings.Remove( newSettings );
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }
        /// <summary>
        /// Removes the first task button with the ID and returns right away so the loop never reads
        /// past the shortened list; no Save.
        /// </summary>
        internal void RemoveTaskButtonCustomizationSettingByID(long nID)
        {
            int nCount = m_lsTaskButtonCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolCustomizationSettings.TaskButtonCustomizationSettings settings = m_lsTaskButtonCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsTaskButtonCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion
        #region TaskGroupsCustomizationSettings
        /// <summary>
        /// Holds task group settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings> m_lsTaskGroupsCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings[] TaskGroupsCustomizationSettings
        {
            // Returns a snapshot array of the stored task groups.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings[] tbs = new TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings[ m_lsTaskGroupsCustomizationSettings.Count ];
                m_lsTaskGroupsCustomizationSettings.CopyTo( tbs );

                return tbs;
            }
            // Clears, then copies each element; this is how Load restores the task groups.
            set
            {
                m_lsTaskGroupsCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings tb in value )
                {
                    m_lsTaskGroupsCustomizationSettings.Add(tb);
                }
            }
        }

        /// <summary>
        /// First task group whose ID matches, or null and false.
        /// </summary>
        internal bool GetTaskGroupCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings)
        {
            settings = m_lsTaskGroupsCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// A stored entry with the same ID blocks the add; nothing is replaced.
        /// </summary>
        internal void AddTaskGroupCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings newSettings)
        {
            int nCount = m_lsTaskGroupsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings = m_lsTaskGroupsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsTaskGroupsCustomizationSettings.Add( newSettings );
            }

            // Design-mode save after each add attempt.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// List.Remove is called only when the ID is present, and it looks for newSettings itself.
        /// </summary>
        internal void RemoveTaskGroupCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings newSettings)
        {
            int nCount = m_lsTaskGroupsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings = m_lsTaskGroupsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsTaskGroupsCustomizationSettings.Remove( newSettings );
            }

            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }

        }

        /// <summary>
        /// Removes the first match and stops; the file is not saved here.
        /// </summary>
        internal void RemoveTaskGroupCustomizationSettingByID(long nID)
        {
            int nCount = m_lsTaskGroupsCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings = m_lsTaskGroupsCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsTaskGroupsCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion
        #region ToolBarsCustomizationSettings
        /// <summary>
        /// Holds toolbar settings keyed by ID.
        /// </summary>
        System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings> m_lsToolBarsCustomizationSettings = new System.Collections.Generic.List<TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings>();
        public TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings[] ToolBarsCustomizationSettings
        {
            // A new array on each read; changing the array does not change the list.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings[] stripitems = new TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings[ m_lsToolBarsCustomizationSettings.Count ];
                m_lsToolBarsCustomizationSettings.CopyTo( stripitems );

                return stripitems;
            }
            // Fully replaces the list; used by XmlSerializer during Load.
            set
            {
                m_lsToolBarsCustomizationSettings.Clear();
                foreach ( TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings strip in value )
                {
                    m_lsToolBarsCustomizationSettings.Add(strip);
                }
            }
        }

        /// <summary>
        /// First toolbar whose ID matches, or null and false.
        /// </summary>
        internal bool GetToolBarCustomizationSettingByID(long lID, ref TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings)
        {
            settings = m_lsToolBarsCustomizationSettings.Find((x) => x.ID == lID);

            return (settings != null);
        }

        /// <summary>
        /// Appends newSettings only for an ID not yet stored; the first stored toolbar per ID is
        /// kept.
        /// </summary>
        internal void AddToolBarCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings newSettings)
        {
            int nCount = m_lsToolBarsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings = m_lsToolBarsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( !bFind )
            {
                m_lsToolBarsCustomizationSettings.Add( newSettings );
            }
            // Rewrites the whole file in design mode, even when nothing was added.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// The ID scan decides whether List.Remove runs; Remove then matches newSettings by the
        /// element type's Equals.
        /// </summary>
        internal void RemoveToolBarCustomizationSetting(ref TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings newSettings)
        {
            int nCount = m_lsToolBarsCustomizationSettings.Count;
            int i = 0;
            bool bFind = false;
            for ( i = 0; i < nCount; i++ )
            {
                TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings = m_lsToolBarsCustomizationSettings[ i ];
                if ( settings != null )
                {
                    if ( newSettings.ID == settings.ID )
                    {
                        bFind = true;
                        break;
                    }
                }
            }

            if ( bFind )
            {
                m_lsToolBarsCustomizationSettings.Remove( newSettings );
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }

        /// <summary>
        /// Removes the first toolbar with this ID and returns before the loop can pass the
        /// shortened list; no Save is made.
        /// </summary>
        internal void RemoveToolBarCustomizationSettingByID(long nID)
        {
            int nCount = m_lsToolBarsCustomizationSettings.Count;
            int i = 0;
            for (i = 0; i < nCount; i++)
            {
                TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings = m_lsToolBarsCustomizationSettings[i];
                if (settings != null)
                {
                    if (nID == settings.ID)
                    {
                        m_lsToolBarsCustomizationSettings.Remove(settings);
                        return;
                    }
                }
            }

        }
        #endregion




    }

}
