namespace Customization.Models.General
{
    using System.Windows;
    using System.Windows.Media;
    using TallaTor;

    /// <summary>
    /// Defines the class that data binds to toolbars.  
    /// Alternatively, you could have directly bound to the Toolbars manager
    /// </summary>
    public class ToolBarContainerTypeModel : ContainerTypeModel
    {
        /// <summary>
        /// Whether to expand the toolbar settings within the Properties Panel
        /// </summary>
        private bool m_bToolBarExpanded;

        /// <summary>
        /// Font of Toolbars
        /// </summary>
        private FontFamily m_ToolBarFont = TallaTor.SystemManager.FlexParameters.ToolBarFont;

        /// <summary>
        /// Font style of Toolbars
        /// </summary>
        private FontStyle? m_ToolBarFontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;

        /// <summary>
        /// Font weight of Toolbars
        /// </summary>
        private FontWeight? m_ToolBarFontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;

        /// <summary>
        /// Font color of Toolbars
        /// </summary>
        private string m_szToolBarFontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);

        /// <summary>
        /// Font size of Toolbars
        /// </summary>
        private double? m_dToolBarFontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;


        /// <summary>
        /// C'tor
        /// </summary>
        public ToolBarContainerTypeModel()
        {
        }

        /// <summary>
        /// C'tor
        /// </summary>
        public ToolBarContainerTypeModel(ContainerType nContainerType) : base(nContainerType)
        {
        }

        /// <summary>
        /// Initializes the object
        /// </summary>
        protected override void Initialize()
        {
            // Base initialization runs first. Stored toolbar settings then replace the
            // FlexParameters defaults, which stay when none are found or the settings are not
            // ToolBarContainersSettings.
            base.Initialize();

            ToolItemContainersSettings pSettings = null;

            if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType, ref pSettings) && pSettings is ToolBarContainersSettings)
            {
                ToolBarContainersSettings m = pSettings as ToolBarContainersSettings;

                // Font, style and weight come back from strings. The colour stays a name, as the
                // GetNameByColor default does.
                m_dToolBarFontSize = m.ToolBarFontSize;
                m_ToolBarFont = TallaTorUtil.GetFont(m.ToolBarFont);
                m_ToolBarFontStyle = TallaTorUtil.GetFontStyle(m.ToolBarFontStyle);
                m_ToolBarFontWeight = TallaTorUtil.GetFontWeight(m.ToolBarFontWeight);
                m_szToolBarFontColor = m.ToolBarFontColor;
            }
        }

        /// <summary>
        /// Clean up memory
        /// </summary>
        public override void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Whether to expand the toolbar settings within the Properties Panel
        /// </summary>
        public bool ToolBarExpanded
        {
            get { return this.m_bToolBarExpanded; }
            set
            {
                if (this.m_bToolBarExpanded == value)
                    return;

                // Expander state only affects the view, so IsDirty is not set here.
                this.OnPropertyChanging("ToolBarExpanded");
                this.m_bToolBarExpanded = value;
                this.OnPropertyChanged("ToolBarExpanded");
            }
        }

        /// <summary>
        /// Font size of Toolbars
        /// </summary>
        public double? ToolBarFontSize
        {
            get { return this.m_dToolBarFontSize; }
            set
            {
                // An equal value, null included, raises no notifications and leaves IsDirty
                // unchanged.
                if (this.m_dToolBarFontSize == value)
                    return;

                this.OnPropertyChanging("ToolBarFontSize");
                this.m_dToolBarFontSize = value;
                this.OnPropertyChanged("ToolBarFontSize");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font of Toolbars
        /// </summary>
        public FontFamily ToolBarFont
        {
            get { return this.m_ToolBarFont; }
            set
            {
                if (this.m_ToolBarFont == value)
                    return;

                this.OnPropertyChanging("ToolBarFont");
                this.m_ToolBarFont = value;
                this.OnPropertyChanged("ToolBarFont");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font style of Toolbars
        /// </summary>
        public FontStyle? ToolBarFontStyle
        {
            get { return this.m_ToolBarFontStyle; }
            set
            {
                if (this.m_ToolBarFontStyle == value)
                    return;

                this.OnPropertyChanging("ToolBarFontStyle");
                this.m_ToolBarFontStyle = value;
                this.OnPropertyChanged("ToolBarFontStyle");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font weight of Toolbars
        /// </summary>
        public FontWeight? ToolBarFontWeight
        {
            get { return this.m_ToolBarFontWeight; }
            set
            {
                if (this.m_ToolBarFontWeight == value)
                    return;

                this.OnPropertyChanging("ToolBarFontWeight");
                this.m_ToolBarFontWeight = value;
                this.OnPropertyChanged("ToolBarFontWeight");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font color of Toolbars
        /// </summary>
        public string ToolBarFontColor
        {
            get { return this.m_szToolBarFontColor; }
            set
            {
                if (this.m_szToolBarFontColor == value)
                    return;

                this.OnPropertyChanging("ToolBarFontColor");
                this.m_szToolBarFontColor = value;
                this.OnPropertyChanged("ToolBarFontColor");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Applies the parameter settings
        /// </summary>
        internal override bool Apply(bool bUpdateContainer)
        {
            // This is cleared on every call.
            IsDirty = false;

            // False is passed for bUpdateContainer. The refresh runs once at the end, after the
            // toolbar fields are written.
            bool bApplied = base.Apply(false);

            // Apply settings to toolbars if user specified non-default settings
            if (UseDefaultSetting == false)
            {
                // With UseDefaultSetting on, the stored toolbar settings are left untouched.
                ToolItemContainersSettings pSettings = null;

                // Missing or non-toolbar settings skip the toolbar fields; base changes still refresh.
                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType, ref pSettings) && pSettings is ToolBarContainersSettings)
                {
                ToolBarContainersSettings m = pSettings as ToolBarContainersSettings;

                // Fields are written only when they differ, so bApplied reflects real changes.
                // ToolBarFont must be non-null for ToString.
                if (m.ToolBarFont != ToolBarFont.ToString())
                {
                    m.ToolBarFont = ToolBarFont.ToString();
                    bApplied = true;
                }

                if (m.ToolBarFontSize != ToolBarFontSize)
                {
                    m.ToolBarFontSize = ToolBarFontSize;
                    bApplied = true;
                }

                // A null style or weight is stored as the empty string from
                // Nullable<T>.ToString().
                if (m.ToolBarFontStyle != ToolBarFontStyle.ToString())
                {
                    m.ToolBarFontStyle = ToolBarFontStyle.ToString();
                    bApplied = true;
                }

                if (m.ToolBarFontWeight != ToolBarFontWeight.ToString())
                {
                    m.ToolBarFontWeight = ToolBarFontWeight.ToString();
                    bApplied = true;
                }

                if (m.ToolBarFontColor != ToolBarFontColor)
                {
                    m.ToolBarFontColor = ToolBarFontColor;
                    bApplied = true;
                }
                }
            }

            if (bApplied)
            {
                // Update all custom tool items
                if (bUpdateContainer)
                {
                    // The refresh follows ContainerType, so this model refreshes ribbons when its
                    // type is RibbonMenu.
                    switch (ContainerType)
                    {
                        case ContainerType.TOOLBAR:
                            TallaTorDockingManager.UpdateAllToolBars();
                            break;

                        case ContainerType.RIBBONMENU:
                            TallaTorDockingManager.UpdateAllRibbonMenus();
                            break;
                    }
                }
            }

            // This returns true even with no change.
            return true;
        }
    }
}
