namespace Customization.Models.General
{
    using System.Windows;
    using System.Windows.Media;
    using TallaTor;

    /// <summary>
    /// Defines the class that data binds to RibbonMenus.  
    /// Alternatively, you could have directly bound to the RibbonMenus manager
    /// </summary>
    public class RibbonMenuContainerTypeModel : ContainerTypeModel
    {
        /// <summary>
        /// Whether to expand the tab settings within the Properties Panel
        /// </summary>
        private bool m_bTabExpanded;

        /// <summary>
        /// Whether to expand the category settings within the Properties Panel
        /// </summary>
        private bool m_bCategoryExpanded;

        /// <summary>
        /// Font of menu tabs
        /// </summary>
        private FontFamily m_TabFont = TallaTor.SystemManager.FlexParameters.ToolItemFont;

        /// <summary>
        /// Font style of menu tabs
        /// </summary>
        private FontStyle? m_TabFontStyle = TallaTor.SystemManager.FlexParameters.ToolItemFontStyle;

        /// <summary>
        /// Font weight of menu tabs
        /// </summary>
        private FontWeight? m_TabFontWeight = TallaTor.SystemManager.FlexParameters.ToolItemFontWeight;

        /// <summary>
        /// Font color of menu tabs
        /// </summary>
        private string m_szTabFontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolItemFontColor);

        /// <summary>
        /// Font size of menu tabs
        /// </summary>
        private double? m_dTabFontSize = TallaTor.SystemManager.FlexParameters.ToolItemFontSize;

        /// <summary>
        /// Icon size of menu tabs
        /// </summary>
        private double? m_dTabIconSize = TallaTor.SystemManager.FlexParameters.ToolItemIconSize;

        /// <summary>
        /// Font of Categories
        /// </summary>
        private FontFamily m_CategoryFont = TallaTor.SystemManager.FlexParameters.RibbonCategoryFont;

        /// <summary>
        /// Font style of Categories
        /// </summary>
        private FontStyle? m_CategoryFontStyle = TallaTor.SystemManager.FlexParameters.RibbonCategoryFontStyle;

        /// <summary>
        /// Font weight of Categories
        /// </summary>
        private FontWeight? m_CategoryFontWeight = TallaTor.SystemManager.FlexParameters.RibbonCategoryFontWeight;

        /// <summary>
        /// Font color of Categories
        /// </summary>
        private string m_szCategoryFontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.RibbonCategoryFontColor);

        /// <summary>
        /// Font size of Categories
        /// </summary>
        private double? m_dCategoryFontSize = TallaTor.SystemManager.FlexParameters.RibbonCategoryFontSize;


        /// <summary>
        /// C'tor
        /// </summary>
        public RibbonMenuContainerTypeModel()
        {
        }

        /// <summary>
        /// C'tor
        /// </summary>
        public RibbonMenuContainerTypeModel(ContainerType nContainerType) : base(nContainerType)
        {
        }

        /// <summary>
        /// Initializes the object
        /// </summary>
        protected override void Initialize()
        {
            // Base initialization runs first. The stored settings below then replace the
            // FlexParameters defaults that the fields start with.
            base.Initialize();

            ToolItemContainersSettings pSettings = null;

            // When no settings exist for ContainerType, or they are not ribbon settings, the field
            // defaults stay in place.
            if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType, ref pSettings) && pSettings is RibbonMenuContainersSettings)
            {
                RibbonMenuContainersSettings m = pSettings as RibbonMenuContainersSettings;

                // The settings keep font, style and weight as strings, and they are turned back
                // into WPF values here. Colours stay as names, matching the GetNameByColor
                // defaults.
                m_dTabIconSize = m.TabIconSize;
                m_dTabFontSize = m.TabFontSize;
                m_TabFont = TallaTorUtil.GetFont(m.TabFont);
                m_TabFontStyle = TallaTorUtil.GetFontStyle(m.TabFontStyle);
                m_TabFontWeight = TallaTorUtil.GetFontWeight(m.TabFontWeight);
                m_szTabFontColor = m.TabFontColor;
                m_dCategoryFontSize = m.CategoryFontSize;
                m_CategoryFont = TallaTorUtil.GetFont(m.CategoryFont);
                m_CategoryFontStyle = TallaTorUtil.GetFontStyle(m.CategoryFontStyle);
                m_CategoryFontWeight = TallaTorUtil.GetFontWeight(m.CategoryFontWeight);
                m_szCategoryFontColor = m.CategoryFontColor;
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
        /// Whether to expand the tab settings within the Properties Panel
        /// </summary>
        public bool TabExpanded
        {
            get { return this.m_bTabExpanded; }
            set
            {
                if (this.m_bTabExpanded == value)
                    return;

                // Expander state only affects the view, so this setter and CategoryExpanded never
                // set IsDirty.
                this.OnPropertyChanging("TabExpanded");
                this.m_bTabExpanded = value;
                this.OnPropertyChanged("TabExpanded");
            }
        }

        /// <summary>
        /// Icon size of menu tabs
        /// </summary>
        public double? TabIconSize
        {
            get { return this.m_dTabIconSize; }
            set
            {
                // Assigning the current value, null over null included, raises no notifications
                // and leaves IsDirty as it is. The other setters follow the same rule.
                if (this.m_dTabIconSize == value)
                    return;

                this.OnPropertyChanging("TabIconSize");
                this.m_dTabIconSize = value;
                this.OnPropertyChanged("TabIconSize");

                // This marks an unsaved edit, and Apply clears it again.
                IsDirty = true;
            }
        }

        /// <summary>
        /// Font size of menu tabs
        /// </summary>
        public double? TabFontSize
        {
            get { return this.m_dTabFontSize; }
            set
            {
                if (this.m_dTabFontSize == value)
                    return;

                this.OnPropertyChanging("TabFontSize");
                this.m_dTabFontSize = value;
                this.OnPropertyChanged("TabFontSize");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font of menu tabs
        /// </summary>
        public FontFamily TabFont
        {
            get { return this.m_TabFont; }
            set
            {
                if (this.m_TabFont == value)
                    return;

                this.OnPropertyChanging("TabFont");
                this.m_TabFont = value;
                this.OnPropertyChanged("TabFont");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font style of menu tabs
        /// </summary>
        public FontStyle? TabFontStyle
        {
            get { return this.m_TabFontStyle; }
            set
            {
                if (this.m_TabFontStyle == value)
                    return;

                this.OnPropertyChanging("TabFontStyle");
                this.m_TabFontStyle = value;
                this.OnPropertyChanged("TabFontStyle");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font weight of menu tabs
        /// </summary>
        public FontWeight? TabFontWeight
        {
            get { return this.m_TabFontWeight; }
            set
            {
                if (this.m_TabFontWeight == value)
                    return;

                this.OnPropertyChanging("TabFontWeight");
                this.m_TabFontWeight = value;
                this.OnPropertyChanged("TabFontWeight");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font color of menu tabs
        /// </summary>
        public string TabFontColor
        {
            get { return this.m_szTabFontColor; }
            set
            {
                if (this.m_szTabFontColor == value)
                    return;

                this.OnPropertyChanging("TabFontColor");
                this.m_szTabFontColor = value;
                this.OnPropertyChanged("TabFontColor");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Whether to expand the category settings within the Properties Panel
        /// </summary>
        public bool CategoryExpanded
        {
            get { return this.m_bCategoryExpanded; }
            set
            {
                if (this.m_bCategoryExpanded == value)
                    return;

                this.OnPropertyChanging("CategoryExpanded");
                this.m_bCategoryExpanded = value;
                this.OnPropertyChanged("CategoryExpanded");
            }
        }

        /// <summary>
        /// Font size of Categories
        /// </summary>
        public double? CategoryFontSize
        {
            get { return this.m_dCategoryFontSize; }
            set
            {
                if (this.m_dCategoryFontSize == value)
                    return;

                this.OnPropertyChanging("CategoryFontSize");
                this.m_dCategoryFontSize = value;
                this.OnPropertyChanged("CategoryFontSize");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font of Categories
        /// </summary>
        public FontFamily CategoryFont
        {
            get { return this.m_CategoryFont; }
            set
            {
                if (this.m_CategoryFont == value)
                    return;

                this.OnPropertyChanging("CategoryFont");
                this.m_CategoryFont = value;
                this.OnPropertyChanged("CategoryFont");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font style of Categories
        /// </summary>
        public FontStyle? CategoryFontStyle
        {
            get { return this.m_CategoryFontStyle; }
            set
            {
                if (this.m_CategoryFontStyle == value)
                    return;

                this.OnPropertyChanging("CategoryFontStyle");
                this.m_CategoryFontStyle = value;
                this.OnPropertyChanged("CategoryFontStyle");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font weight of Categories
        /// </summary>
        public FontWeight? CategoryFontWeight
        {
            get { return this.m_CategoryFontWeight; }
            set
            {
                if (this.m_CategoryFontWeight == value)
                    return;

                this.OnPropertyChanging("CategoryFontWeight");
                this.m_CategoryFontWeight = value;
                this.OnPropertyChanged("CategoryFontWeight");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Font color of Categories
        /// </summary>
        public string CategoryFontColor
        {
            get { return this.m_szCategoryFontColor; }
            set
            {
                if (this.m_szCategoryFontColor == value)
                    return;

                this.OnPropertyChanging("CategoryFontColor");
                this.m_szCategoryFontColor = value;
                this.OnPropertyChanged("CategoryFontColor");

                IsDirty = true;
            }
        }

        /// <summary>
        /// Applies the parameter settings
        /// </summary>
        internal override bool Apply(bool bUpdateContainer)
        {
            // This is cleared at the start of every call.
            IsDirty = false;

            // False is passed for bUpdateContainer. Refreshing is left to the end of this method,
            // after the fields below are written as well.
            bool bApplied = base.Apply(false);

            // Apply settings to menus if user specified non-default settings
            if (UseDefaultSetting == false)
            {
                // With UseDefaultSetting on, the stored ribbon settings are left alone and
                // bApplied reflects only the base result.
                ToolItemContainersSettings pSettings = null;

                // Missing or non-ribbon settings skip the ribbon fields; base changes still refresh.
                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType, ref pSettings) && pSettings is RibbonMenuContainersSettings)
                {
                RibbonMenuContainersSettings m = pSettings as RibbonMenuContainersSettings;

                // Each field is written only when it differs. So bApplied becomes true only on a
                // real change, and an unchanged model causes no refresh.
                if (m.TabIconSize != TabIconSize)
                {
                    m.TabIconSize = TabIconSize;
                    bApplied = true;
                }

                if (m.TabFontSize != TabFontSize)
                {
                    m.TabFontSize = TabFontSize;
                    bApplied = true;
                }

                // This is stored in the string form that Initialize reads back. TabFont must not
                // be null here, because calling ToString on it would throw.
                if (m.TabFont != TabFont.ToString())
                {
                    m.TabFont = TabFont.ToString();
                    bApplied = true;
                }

                // A null style or weight is stored as the empty string that Nullable<T>.ToString()
                // returns.
                if (m.TabFontStyle != TabFontStyle.ToString())
                {
                    m.TabFontStyle = TabFontStyle.ToString();
                    bApplied = true;
                }

                if (m.TabFontWeight != TabFontWeight.ToString())
                {
                    m.TabFontWeight = TabFontWeight.ToString();
                    bApplied = true;
                }

                if (m.TabFontColor != TabFontColor)
                {
                    m.TabFontColor = TabFontColor;
                    bApplied = true;
                }

                if (m.CategoryFontSize != CategoryFontSize)
                {
                    m.CategoryFontSize = CategoryFontSize;
                    bApplied = true;
                }

                // The same rule as TabFont applies: CategoryFont must be non-null.
                if (m.CategoryFont != CategoryFont.ToString())
                {
                    m.CategoryFont = CategoryFont.ToString();
                    bApplied = true;
                }

                if (m.CategoryFontStyle != CategoryFontStyle.ToString())
                {
                    m.CategoryFontStyle = CategoryFontStyle.ToString();
                    bApplied = true;
                }

                if (m.CategoryFontWeight != CategoryFontWeight.ToString())
                {
                    m.CategoryFontWeight = CategoryFontWeight.ToString();
                    bApplied = true;
                }

                if (m.CategoryFontColor != CategoryFontColor)
                {
                    m.CategoryFontColor = CategoryFontColor;
                    bApplied = true;
                }
                }
            }
                
            // Containers are refreshed only when something changed and the caller asked for it.
            if (bApplied)
            {
                // Update all custom tool items
                if (bUpdateContainer)
                {
                    // The refresh is picked by ContainerType, not by this class. Other container
                    // types get no refresh.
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

            // This returns true even when nothing changed.
            return true;
        }
    }
}
