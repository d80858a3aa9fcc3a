/*
 * Holds serializable state for task groups, task panels, task screens and toolbar containers: a
 * loaded flag, how the item was created and, for groups and panels, the IDs of visible items. Task
 * group settings are ordered by ID, while toolbar container settings compare by container type.
 * Toolbar font settings start from the current theme parameters and are stored as strings, with
 * the font colour kept as a name from which a brush is rebuilt. XmlSerializer conventions decide
 * which members are written.
 */
using System;
using System.Xml.Serialization;

namespace TallaTor
{
    /// <summary>
    /// Represents a class that stores information
    /// about the state of the task group
    /// </summary>
    [Serializable]
    public class TaskGroupSettings : IComparable<TaskGroupSettings>
    {
        private bool m_bLoaded = false;
        private long[] m_lsVisibleItemIDs = null;
        /// <summary>
        /// Starts at -1 until an ID is assigned.
        /// </summary>
        private long m_nID = -1;
        private TSITEM_MODE m_nCreatedMode;
        // Constructor
        public TaskGroupSettings()
        {
        }
        // ID
        public long ID
        {
            get { return m_nID; }
            set { m_nID = value; }
        }
        #region IComparable<TaskGroupSettings> 멤버

        /// <summary>
        /// Compares to another task group
        /// </summary>
        public int CompareTo(TaskGroupSettings settings)
        {
            // Orders by ID in ascending order: IDs 3 and 7 give a negative result. The argument
            // must not be null.
            return m_nID.CompareTo(settings.ID);
        }

        #endregion
    
        // VIDs
        public long[] VIDs
        {
            get { return m_lsVisibleItemIDs; }
            set { m_lsVisibleItemIDs = value; }
        }
     
        public bool Loaded
        {
            get { return m_bLoaded; }
            set { m_bLoaded = value; }
        }
        // CreatedMode
        public TSITEM_MODE CreatedMode
        {
            get { return m_nCreatedMode; }
            set
            {
                // Assigning the current mode does nothing.
                if (m_nCreatedMode == value)
                    return;
                m_nCreatedMode = value;
                if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
                {
                    object settings = TallaTorDockingManager.MDIParent.Settings;
                }
            }
        }
    }
    [Serializable]
    public class TaskPanelSettings : IComparable<TaskPanelSettings>
    {
        // Member Variable
        private bool m_bLoaded = false;
        private long[] m_lsVisibleItemIDs = null;
        // 생성된 모드
        private TSITEM_MODE m_nCreatedMode;

        // Constructor
        public TaskPanelSettings() {}

        #region IComparable<TaskPanelSettings> 멤버
        public int CompareTo(TaskPanelSettings settings)
        {
            return 0;
        }
        #endregion
        // VIDs
        public long[] VIDs
        {
            get { return m_lsVisibleItemIDs; }
            set { m_lsVisibleItemIDs = value; }
        }
        public bool Loaded
        {
            get { return m_bLoaded; }
            set { m_bLoaded = value; }
        }
        // CreatedMode
        public TSITEM_MODE CreatedMode
        {
            get { return m_nCreatedMode; }
            set
            {
                if (m_nCreatedMode == value)
                    return;
                m_nCreatedMode = value;
                if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
                {
                    object settings = TallaTorDockingManager.MDIParent.Settings;
                }
            }
        }
    }
    [Serializable]
    public class TaskScreenSettings : IComparable<TaskScreenSettings>
    {
        private bool m_bLoaded = false;
        private TSITEM_MODE m_nCreatedMode;
        // Constructor
        public TaskScreenSettings() { }

        #region IComparable<TaskScreenSettings> 멤버
        /// <summary>
        /// Compares to another TaskScreen
        /// </summary>
        public int CompareTo(TaskScreenSettings settings)
        {
            return 0;
        }
        #endregion

        public bool Loaded
        {
            get { return m_bLoaded; }
            set { m_bLoaded = value; }
        }
        // CreatedMode
        public TSITEM_MODE CreatedMode
        {
            get { return m_nCreatedMode; }
            set
            {
                if (m_nCreatedMode == value)
                    return;
                m_nCreatedMode = value;
                if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
                {
                    object settings = TallaTorDockingManager.MDIParent.Settings;
                }
            }
        }
    }
    [Serializable]
    public class ToolBarContainersSettings : ToolItemContainersSettings
    {
        /// <summary>
        /// Each font field starts from the theme parameters at construction, so a deserialized
        /// object keeps these values for any element missing from the XML.
        /// </summary>
        private String m_ToolBarFont = SystemManager.FlexParameters.ToolBarFont.ToString();
        private String m_ToolBarFontStyle = SystemManager.FlexParameters.ToolBarFontStyle.ToString();
        private String m_ToolBarFontWeight = SystemManager.FlexParameters.ToolBarFontWeight.ToString();
        private double? m_dToolBarFontSize = SystemManager.FlexParameters.ToolBarFontSize;
        private String m_szToolBarFontColor = TallaTorUtil.GetNameByColor(SystemManager.FlexParameters.ToolBarFontColor);
        /// <summary>
        /// Stays null until ToolBarFontColor is given a name that differs from the current one. A
        /// saved colour equal to the default name therefore leaves no brush.
        /// </summary>
        private System.Windows.Media.Brush m_ToolBarFontBrush = null;
        public ToolBarContainersSettings() { }
        #region IComparable<ToolBarContainersSettings> 멤버
        /// <summary>
        /// Orders by the ContainerType member.
        /// </summary>
        public int CompareTo(ToolBarContainersSettings settings)
        {
            return ContainerType.CompareTo(settings.ContainerType);
        }
        #endregion
        // ToolBarFontSize
        public double? ToolBarFontSize
        {
            get { return m_dToolBarFontSize; }
            set { m_dToolBarFontSize = value; }
        }
        // ToolBarFontSizeSpecified
        [XmlIgnore]
        public bool ToolBarFontSizeSpecified
        {
            // XmlSerializer reads this Specified property to decide whether to write
            // ToolBarFontSize, so a null size is left out of the XML.
            get { return ToolBarFontSize != null; }
        }
        // ToolBarFont
        public String ToolBarFont
        {
            get { return m_ToolBarFont; }
            set { m_ToolBarFont = value; }
        }
        // ToolBarFontStyle
        public String ToolBarFontStyle
        {
            get { return m_ToolBarFontStyle; }
            set { m_ToolBarFontStyle = value; }
        }
        // ToolBarFontWeight
        public String ToolBarFontWeight
        {
            get { return m_ToolBarFontWeight; }
            set { m_ToolBarFontWeight = value; }
        }
        // ToolBarFontColor
        public String ToolBarFontColor
        {
            get { return m_szToolBarFontColor; }
            set
            {
                if (m_szToolBarFontColor == value)
                    return;

                m_szToolBarFontColor = value;

                // Rebuilds the brush from the colour name; the brush itself is excluded from XML,
                // so this is how a deserialized colour becomes a brush.
                ToolBarFontBrush = new System.Windows.Media.SolidColorBrush(TallaTorUtil.GetColorByName(m_szToolBarFontColor));
            }
        }
        // ToolBarFontBrush
        [XmlIgnore]
        public System.Windows.Media.Brush ToolBarFontBrush
        {
            get { return m_ToolBarFontBrush; }
            set { m_ToolBarFontBrush = value; }
        }
    }
}
