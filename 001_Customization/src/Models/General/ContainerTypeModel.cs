/*
 * Holds the editable appearance of one container type for a customization UI and writes it back to
 * the setting store. The appearance covers icon size, font family, size, style, weight and colour,
 * plus an apply-to-all flag. Construction loads values from the stored setting for the type, or
 * keeps the FlexParameters tool-item defaults when none is stored. Each property setter raises
 * PropertyChanging, stores the value, raises PropertyChanged and, for persisted values, marks the
 * model dirty. Apply then either removes the stored setting or creates and updates it field by
 * field, and can ask the docking manager to redraw the matching containers.
 */
using System;
using System.ComponentModel;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using TallaTor;

namespace Customization.Models.General
{
    public class ContainerTypeModel : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Leaves ContainerType at its field default, TOOLBAR, so Initialize looks up the toolbar
        /// setting.
        /// </summary>
        public ContainerTypeModel()
        {
            Initialize();
        }

        /// <summary>
        /// ContainerType is assigned before Initialize so the lookup uses the requested type rather
        /// than the TOOLBAR default.
        /// </summary>
        public ContainerTypeModel( ContainerType nContainerType )
        {
            ContainerType = nContainerType;
            Initialize();
        }

        /// <summary>
        /// Runs from both constructors after the field initializers, so values read here replace
        /// the FlexParameters defaults. If no stored setting exists, only UseDefaultSetting becomes
        /// true and every other field keeps its default. Font, style and weight are stored as
        /// strings and turned back into WPF values through TallaTorUtil. Values go straight into
        /// fields, so no change events fire and IsDirty stays false after construction.
        /// </summary>
        protected virtual void Initialize()
        {
            ToolItemContainersSettings Setting = null;
            if( !TorsaVoToolItemManager.GetToolItemContainerSettingByID( ContainerType, ref Setting ) )
            {
                m_bUseDefaultSetting = true;
                return;
            }

            m_bUseDefaultSetting = false;
            m_bApplyToAll = Setting.ApplyToAll;
            m_dIconSize = Setting.IconSize;
            m_dFontSize = Setting.FontSize;
            m_Font = TallaTorUtil.GetFont( Setting.Font );
            m_FontStyle = TallaTorUtil.GetFontStyle( Setting.FontStyle );
            m_FontWeight = TallaTorUtil.GetFontWeight( Setting.FontWeight );
            m_szFontColor = Setting.FontColor;
        }

        public virtual void Dispose()
        {
            System.GC.SuppressFinalize( this );
        }


        //====================PROPERTY========================//
        #region "Property"       
        
        private System.Windows.Media.FontFamily m_Font = TallaTor.SystemManager.FlexParameters.ToolItemFont;
        /// <summary>
        /// Initial values come from the FlexParameters tool-item defaults and stay in place
        /// whenever Initialize finds no stored setting.
        /// </summary>
        private FontStyle? m_FontStyle = TallaTor.SystemManager.FlexParameters.ToolItemFontStyle;
        private FontWeight? m_FontWeight = TallaTor.SystemManager.FlexParameters.ToolItemFontWeight;
        /// <summary>
        /// Colour is held as a name string, the same form in which the stored setting keeps it, so
        /// Apply can compare the two directly.
        /// </summary>
        private string m_szFontColor = TallaTorUtil.GetNameByColor( TallaTor.SystemManager.FlexParameters.ToolItemFontColor );
        private double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolItemFontSize;
        private double? m_dIconSize = TallaTor.SystemManager.FlexParameters.ToolItemIconSize;

        /// <summary>
        /// True until Initialize finds a stored setting; Apply reads it to choose between removing
        /// the setting and writing it.
        /// </summary>
        private bool m_bUseDefaultSetting = true;
        private bool m_bExpanded = true;       

        /// <summary>
        /// Key for every lookup, add and remove in the tool item manager; changing it after
        /// construction does not reload the other fields.
        /// </summary>
        private ContainerType m_nContainerType = ContainerType.TOOLBAR;
        public ContainerType ContainerType
        {
            get { return m_nContainerType; }
            set { m_nContainerType = value; }
        }

        /// <summary>
        /// Setters in this region share one pattern. An equal value returns early with no events;
        /// otherwise PropertyChanging fires before the field is written, PropertyChanged fires
        /// after, and then IsDirty is set. Nullable comparisons treat two nulls as equal.
        /// </summary>
        public double? IconSize
        {
            get { return m_dIconSize; }
            set
            {
                if( m_dIconSize == value )
                    return;

                OnPropertyChanging( "IconSize" );
                m_dIconSize = value;
                OnPropertyChanged( "IconSize" );

                IsDirty = true;
            }
        }

        public double? FontSize
        {
            get { return m_dFontSize; }
            set
            {
                if( m_dFontSize == value )
                    return;

                OnPropertyChanging( "FontSize" );
                m_dFontSize = value;
                OnPropertyChanged( "FontSize" );

                IsDirty = true;
            }
        }

        public System.Windows.Media.FontFamily Font
        {
            get { return m_Font; }
            set
            {
                if( m_Font == value )
                    return;

                OnPropertyChanging( "Font" );
                m_Font = value;
                OnPropertyChanged( "Font" );

                IsDirty = true;
            }
        }

        public FontStyle? FontStyle
        {
            get { return m_FontStyle; }
            set
            {
                if( m_FontStyle == value )
                    return;

                OnPropertyChanging( "FontStyle" );
                m_FontStyle = value;
                OnPropertyChanged( "FontStyle" );

                IsDirty = true;
            }
        }

        public FontWeight? FontWeight
        {
            get { return m_FontWeight; }
            set
            {
                if( m_FontWeight == value )
                    return;

                OnPropertyChanging( "FontWeight" );
                m_FontWeight = value;
                OnPropertyChanged( "FontWeight" );

                IsDirty = true;
            }
        }

        public string FontColor
        {
            get { return m_szFontColor; }
            set
            {
                if( m_szFontColor == value )
                    return;

                OnPropertyChanging( "FontColor" );
                m_szFontColor = value;
                OnPropertyChanged( "FontColor" );

                IsDirty = true;
            }
        }

        

        /// <summary>
        /// Raises only when a handler is attached; the name passed must match the property name for
        /// WPF bindings to pick up the change.
        /// </summary>
        protected void OnPropertyChanged( string propertyName )
        {
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        protected void OnPropertyChanging( string propertyName )
        {
            if( PropertyChanging != null )
            {
                PropertyChanging( this, new PropertyChangingEventArgs( propertyName ) );
            }
        }

        /// <summary>
        /// Unlike the other properties, a change here does not set IsDirty, and Apply never writes
        /// it to the setting.
        /// </summary>
        public bool Expanded
        {
            get { return m_bExpanded; }
            set
            {
                if( m_bExpanded == value )
                    return;

                OnPropertyChanging( "Expanded" );
                m_bExpanded = value;
                OnPropertyChanged( "Expanded" );
            }
        }        
        
        private bool m_bApplyToAll = false;
        public bool ApplyToAll
        {
            get { return m_bApplyToAll; }
            set
            {
                if( m_bApplyToAll == value )
                    return;

                OnPropertyChanging( "ApplyToAll" );
                m_bApplyToAll = value;
                OnPropertyChanged( "ApplyToAll" );

                IsDirty = true;
            }
        }

        /// <summary>
        /// Turning this on and then applying removes the stored setting; the field values remain in
        /// the model.
        /// </summary>
        public bool UseDefaultSetting
        {
            get { return m_bUseDefaultSetting; }
            set
            {
                if( m_bUseDefaultSetting == value )
                    return;

                OnPropertyChanging( "UseDefaultSetting" );
                m_bUseDefaultSetting = value;
                OnPropertyChanged( "UseDefaultSetting" );

                IsDirty = true;
            }
        }        

        private bool m_bIsDirty = false;
        /// <summary>
        /// Plain flag with no change events; the setters above raise it and Apply clears it at its
        /// start.
        /// </summary>
        public bool IsDirty
        {
            get { return m_bIsDirty; }
            set
            {
                if( m_bIsDirty == value )
                    return;

                m_bIsDirty = value;
            }
        }

        /// <summary>
        /// Writes the model to the setting store and returns whether anything changed. With
        /// UseDefaultSetting, the stored setting for the type is removed and the result is always
        /// true, even if none existed. Otherwise the stored setting is fetched, or created with the
        /// class matching the type and registered, and each field is copied only where it differs.
        /// When something changed and bUpdateContainer is true, toolbars or ribbon menus are
        /// redrawn; other types get no refresh here.
        /// </summary>
        internal virtual bool Apply( bool bUpdateContainer )
        {
            IsDirty = false;
            bool bChanged = false;

            //using default settings
            if( UseDefaultSetting )
            {                
                TorsaVoToolItemManager.RemoveToolItemContainerSettingByID( ContainerType );
                bChanged = true;
            }            
            //customized
            else
            {
                ToolItemContainersSettings Setting = null;
                // A missing setting is created with the settings class for its type and passed to
                // AddToolItemContainerSetting by ref before the field comparisons run, so every
                // differing field then counts as a change.
                if( !TorsaVoToolItemManager.GetToolItemContainerSettingByID( ContainerType, ref Setting ) )
                {
                    switch( ContainerType )
                    {
                        case ContainerType.MENU:
                            Setting = new MenuContainersSettings();
                            break;

                        case ContainerType.RIBBONMENU:
                            Setting = new RibbonMenuContainersSettings();
                            break;

                        case ContainerType.TOOLBAR:
                            Setting = new ToolBarContainersSettings();
                            break;

                        default:
                            Setting = new ToolItemContainersSettings();
                            break;
                    }                    

                    Setting.ContainerType = ContainerType;

                    TorsaVoToolItemManager.AddToolItemContainerSetting( ref Setting );
                }

                if( Setting.ApplyToAll != ApplyToAll )
                {
                    Setting.ApplyToAll = ApplyToAll;
                    bChanged = true;
                }

                //icon size
                if( Setting.IconSize != IconSize )
                {
                    Setting.IconSize = IconSize;
                    bChanged = true;
                }
                //font
                if( Setting.Font != Font.ToString() )
                {
                    Setting.Font = Font.ToString();
                    bChanged = true;
                }
                //font size
                if( Setting.FontSize != FontSize )
                {
                    Setting.FontSize = FontSize;
                    bChanged = true;
                }
                //font style
                if( Setting.FontStyle != FontStyle.ToString() )
                {
                    Setting.FontStyle = FontStyle.ToString();
                    bChanged = true;
                }
                //font weight
                if( Setting.FontWeight != FontWeight.ToString() )
                {
                    Setting.FontWeight = FontWeight.ToString();
                    bChanged = true;
                }
                //font color
                if( Setting.FontColor != FontColor )
                {
                    Setting.FontColor = FontColor;
                    bChanged = true;
                }
            }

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
                    }
                }
            }

            return bChanged;
        }
        #endregion
    }
}
