/*
 * Extends the container model with a second group of tab appearance values (icon size, font, size,
 * style, weight, colour) plus a tab expanded flag. Construction goes through the base, whose call
 * to the overridden Initialize loads the common values and then the tab values when the stored
 * setting is a MenuContainersSettings. Apply lets the base write the common values without
 * refreshing, then writes the tab values into the same stored setting. It then performs a single
 * refresh, which here also covers plain menus.
 */
using System;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using TallaTor;

namespace Customization.Models.General
{
    public class MenuContainerTypeModel : ContainerTypeModel
    {
        /// <summary>
        /// The implicit base constructor runs Initialize with the default TOOLBAR type.
        /// </summary>
        public MenuContainerTypeModel()
        {
        }

        public MenuContainerTypeModel( ContainerType nContainerType ) : base( nContainerType )
        {
        }

        /// <summary>
        /// C# runs this class's field initializers before the base constructor, so the tab defaults
        /// are already set when this override runs and the values it loads are not overwritten
        /// afterwards. Tab values load only when the stored setting is a MenuContainersSettings;
        /// for a toolbar setting or a missing one they keep the FlexParameters defaults.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            ToolItemContainersSettings Setting = null;
            if( !TorsaVoToolItemManager.GetToolItemContainerSettingByID( ContainerType, ref Setting ) || !( Setting is MenuContainersSettings ) )
                return;

            MenuContainersSettings MenuSetting = Setting as MenuContainersSettings;

            m_dTabIconSize = MenuSetting.TabIconSize;
            m_dTabFontSize = MenuSetting.TabFontSize;
            m_TabFont = TallaTorUtil.GetFont( MenuSetting.TabFont );
            m_TabFontStyle = TallaTorUtil.GetFontStyle( MenuSetting.TabFontStyle );
            m_TabFontWeight = TallaTorUtil.GetFontWeight( MenuSetting.TabFontWeight );
            m_szTabFontColor = MenuSetting.TabFontColor;
        }

        public override void Dispose()
        {
            System.GC.SuppressFinalize( this );
        }


        //====================PROPERTY========================//
        #region "Property"
                        
        private bool m_bTabExpanded;
        /// <summary>
        /// Tab defaults use the same FlexParameters tool-item values as the common fields, so tab
        /// text and item text start out alike.
        /// </summary>
        private System.Windows.Media.FontFamily m_TabFont = TallaTor.SystemManager.FlexParameters.ToolItemFont;
        private FontStyle? m_TabFontStyle = TallaTor.SystemManager.FlexParameters.ToolItemFontStyle;
        private FontWeight? m_TabFontWeight = TallaTor.SystemManager.FlexParameters.ToolItemFontWeight;
        private string m_szTabFontColor = TallaTorUtil.GetNameByColor( TallaTor.SystemManager.FlexParameters.ToolItemFontColor );
        private double? m_dTabFontSize = TallaTor.SystemManager.FlexParameters.ToolItemFontSize;
        private double? m_dTabIconSize = TallaTor.SystemManager.FlexParameters.ToolItemIconSize;

        /// <summary>
        /// Like Expanded, this does not set IsDirty and is never written by Apply.
        /// </summary>
        public bool TabExpanded
        {
            get { return m_bTabExpanded; }
            set
            {
                if( m_bTabExpanded == value )
                    return;

                OnPropertyChanging( "TabExpanded" );
                m_bTabExpanded = value;
                OnPropertyChanged( "TabExpanded" );
            }
        }

        /// <summary>
        /// Tab setters follow the base pattern: no events on an equal value, PropertyChanging
        /// before the write, PropertyChanged after, then IsDirty.
        /// </summary>
        public double? TabIconSize
        {
            get { return m_dTabIconSize; }
            set
            {
                if( m_dTabIconSize == value )
                    return;

                OnPropertyChanging( "TabIconSize" );
                m_dTabIconSize = value;
                OnPropertyChanged( "TabIconSize" );

                IsDirty = true;
            }
        }

        public double? TabFontSize
        {
            get { return m_dTabFontSize; }
            set
            {
                if( m_dTabFontSize == value )
                    return;

                OnPropertyChanging( "TabFontSize" );
                m_dTabFontSize = value;
                OnPropertyChanged( "TabFontSize" );

                IsDirty = true;
            }
        }

        public System.Windows.Media.FontFamily TabFont
        {
            get { return m_TabFont; }
            set
            {
                if( m_TabFont == value )
                    return;

                OnPropertyChanging( "TabFont" );
                m_TabFont = value;
                OnPropertyChanged( "TabFont" );

                IsDirty = true;
            }
        }

        public FontStyle? TabFontStyle
        {
            get { return m_TabFontStyle; }
            set
            {
                if( m_TabFontStyle == value )
                    return;

                OnPropertyChanging( "TabFontStyle" );
                m_TabFontStyle = value;
                OnPropertyChanged( "TabFontStyle" );

                IsDirty = true;
            }
        }

        public FontWeight? TabFontWeight
        {
            get { return m_TabFontWeight; }
            set
            {
                if( m_TabFontWeight == value )
                    return;

                OnPropertyChanging( "TabFontWeight" );
                m_TabFontWeight = value;
                OnPropertyChanged( "TabFontWeight" );

                IsDirty = true;
            }
        }

        public string TabFontColor
        {
            get { return m_szTabFontColor; }
            set
            {
                if( m_szTabFontColor == value )
                    return;

                OnPropertyChanging( "TabFontColor" );
                m_szTabFontColor = value;
                OnPropertyChanged( "TabFontColor" );

                IsDirty = true;
            }
        }

        /// <summary>
        /// Passing false keeps the base from refreshing, so only one refresh happens below. Worked
        /// case: type MENU, no stored setting, UseDefaultSetting false. The base creates and
        /// registers a MenuContainersSettings, and if the lookup here returns it, the six tab
        /// values are copied into it. With UseDefaultSetting true, the base has already removed the
        /// setting and this block is skipped.
        /// </summary>
        internal override bool Apply( bool bUpdateContainer )
        {
            IsDirty = false;
            bool bChanged = base.Apply( false );

            //customized
            if( !UseDefaultSetting )
            {
                ToolItemContainersSettings Setting = null;
                // A stored setting of another class, such as the toolbar settings created for
                // TOOLBAR, leaves the tab values unwritten.
                if( TorsaVoToolItemManager.GetToolItemContainerSettingByID( ContainerType, ref Setting ) && Setting is MenuContainersSettings )
                {
                MenuContainersSettings MenuSetting = Setting as MenuContainersSettings;

                //tab icon size
                if( MenuSetting.TabIconSize != TabIconSize )
                {
                    MenuSetting.TabIconSize = TabIconSize;
                    bChanged = true;
                }
                //tab font size
                if( MenuSetting.TabFontSize != TabFontSize )
                {
                    MenuSetting.TabFontSize = TabFontSize;
                    bChanged = true;
                }
                //tab font
                if( MenuSetting.TabFont != TabFont.ToString() )
                {
                    MenuSetting.TabFont = TabFont.ToString();
                    bChanged = true;
                }
                //tab font style
                if( MenuSetting.TabFontStyle != TabFontStyle.ToString() )
                {
                    MenuSetting.TabFontStyle = TabFontStyle.ToString();
                    bChanged = true;
                }
                //tab font weight
                if( MenuSetting.TabFontWeight != TabFontWeight.ToString() )
                {
                    MenuSetting.TabFontWeight = TabFontWeight.ToString();
                    bChanged = true;
                }
                //tab font color
                if( MenuSetting.TabFontColor != TabFontColor )
                {
                    MenuSetting.TabFontColor = TabFontColor;
                    bChanged = true;
                }
                }
            }

            // MENU containers are refreshed only here, since the base switch has no MENU case.
            if( bChanged )
            {
                if( bUpdateContainer )
                {

                    switch( ContainerType )
                    {
                        case TallaTor.ContainerType.TOOLBAR:

                            TallaTorDockingManager.UpdateAllToolBars();
                            break;

                        case TallaTor.ContainerType.RIBBONMENU:

                            TallaTorDockingManager.UpdateAllRibbonMenus();
                            break;

                        case TallaTor.ContainerType.MENU:

                            TallaTorDockingManager.UpdateAllMenus();
                            break;
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
