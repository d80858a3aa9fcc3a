/*
 * View model for editing a task group's header text and font appearance, raising change
 * notifications for WPF bindings and tracking unsaved edits in a dirty flag. It is built either
 * around an existing TaskGroup, whose current values Initialize loads, or with no task group, in
 * which case toolbar defaults from SystemManager.FlexParameters are used. Every property setter
 * ignores an unchanged value and otherwise notifies and marks the model dirty. Apply writes the
 * values into the task group's customization settings. Create first makes a new custom task group
 * and then applies, and Delete removes the task group through CustomizationManager.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using TallaTor;
using System.Windows;

namespace Customization.Models.TaskGroups
{
    /// <summary>
    /// ViewModel object of the TaskGroupPropertiesEditor class.
    /// </summary>
    public class TaskGroupPropertiesEditorModel : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        #region CTOR
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        #endregion

        /// <summary>
        /// Null while the model describes a task group not yet created; Create assigns it, and
        /// IsDirty, Apply, Delete and AllowToBeDeleted all branch on it.
        /// </summary>
        private TallaTor.TaskGroup m_TaskGroup;

        public TaskGroupPropertiesEditorModel(TaskGroup taskGroup)
        {
            m_TaskGroup = taskGroup;
            Initialize();
        }

        /// <summary>
        /// Starts the model with no task group, so Initialize loads toolbar defaults and Create
        /// must be called before Apply can store anything.
        /// </summary>
        public TaskGroupPropertiesEditorModel(long nNewTaskGroupID)
        {
            m_TaskGroup = null;
            Initialize();
        }

        /// <summary>
        /// Implement IDisposable.
        /// </summary>
        public virtual void Dispose()
        {
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Accessor

        #region Text Properties

        /// <summary>
        /// These defaults are read from the global toolbar parameters at construction; Initialize
        /// then overwrites every one of them in both of its branches.
        /// </summary>
        private System.Windows.Media.FontFamily m_Font = TallaTor.SystemManager.FlexParameters.ToolBarFont;
        private FontStyle? m_FontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;
        private FontWeight? m_FontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;
        /// <summary>
        /// The color is kept as a name string from TallaTorUtil.GetNameByColor, which is the form
        /// Apply compares with and stores in the settings.
        /// </summary>
        private string m_szFontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);
        private string m_szText = string.Empty;
        private double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;
        private CONTENT_HORIZONTAL_ALIGNMENT? m_nAlignment = CONTENT_HORIZONTAL_ALIGNMENT.CENTER;
        private bool m_bUseDefaultSetting = true;

        /// <summary>
        /// Gets or sets the font size.
        /// </summary>
        /// <value>
        /// The font size.
        /// </value>
        public double? FontSize
        {
            get
            {
                return m_dFontSize;
            }

            set
            {
                // Nullable comparison: two nulls count as equal and null never equals a number, so
                // setting 12.0 over 12.0 raises nothing, while 12.0 over null notifies and sets
                // the dirty flag.
                double? dbFontSize = m_dFontSize;
                double? dbValue = value;
                if (dbFontSize == dbValue)
                {
                    return;
                }

                m_dFontSize = value;
                OnPropertyChanged("FontSize");
                IsDirty = true;
            }
        }
        
        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>
        /// The font.
        /// </value>
        public System.Windows.Media.FontFamily Font
        {
            get
            {
                return m_Font;
            }

            set
            {
                if (m_Font == value)
                {
                    return;
                }

                m_Font = value;
                OnPropertyChanged("Font");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the font style.
        /// </summary>
        /// <value>
        /// The font style.
        /// </value>
        public FontStyle? FontStyle
        {
            get
            {
                return m_FontStyle;
            }

            set
            {
                if (m_FontStyle == value)
                {
                    return;
                }

                m_FontStyle = value;
                OnPropertyChanged("FontStyle");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the font weight.
        /// </summary>
        /// <value>
        /// The font weight.
        /// </value>
        public FontWeight? FontWeight
        {
            get
            {
                return m_FontWeight;
            }

            set
            {
                if (m_FontWeight == value)
                {
                    return;
                }

                m_FontWeight = value;
                OnPropertyChanged("FontWeight");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the color of the font.
        /// </summary>
        /// <value>
        /// The color of the font.
        /// </value>
        public string FontColor
        {
            get
            {
                return m_szFontColor;
            }

            set
            {
                if (m_szFontColor == value)
                {
                    return;
                }

                m_szFontColor = value;
                OnPropertyChanged("FontColor");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the alignment.
        /// </summary>
        /// <value>
        /// The alignment.
        /// </value>
        public CONTENT_HORIZONTAL_ALIGNMENT? Alignment
        {
            get
            {
                return m_nAlignment;
            }

            set
            {
                if (m_nAlignment == value)
                {
                    return;
                }

                m_nAlignment = value;
                OnPropertyChanged("Alignment");
                IsDirty = true;
            }
        }


        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text
        {
            get
            {
                return m_szText;
            }

            set
            {
                if (m_szText == value)
                {
                    return;
                }

                m_szText = value;
                OnPropertyChanged("Text");
                IsDirty = true;
            }
        }

        private bool m_bIsDirty = false;
        /// <summary>
        /// return true if any the property values are changed or the object is a 
        /// new one.
        /// </summary>
        public bool IsDirty
        {
            // For a model with no task group the flag is masked: with null, empty or
            // whitespace-only Text it reports false even if other properties were edited.
            get
            {
                // new object contains NULL from the task group
                if (null == m_TaskGroup)
                {
                    if (string.IsNullOrEmpty(Text) || string.IsNullOrWhiteSpace(Text))
                    {
                        return false;
                    }
                }
                return m_bIsDirty;
            }

            set
            {
                // Stores the raw flag; the getter may still report false for a new model without
                // text.
                m_bIsDirty = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance allow to be deleted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance allow to be deleted; otherwise, <c>false</c>.
        /// return true only the task group is defined by this manager currently.
        /// </value>
        public bool AllowToBeDeleted
        {
            get
            {
                // A model without a task group cannot be deleted; otherwise only IDs that
                // TallaTorUtil.IsCustomDefined accepts qualify.
                if (null == m_TaskGroup)
                {
                    return false;
                }

                return TallaTor.TallaTorUtil.IsCustomDefined(m_TaskGroup.ID);
            }
        }

        /// <summary>
        /// Applies changes.
        /// </summary>
        internal bool Apply()
        {
            // The flag is cleared before the null check, so even an Apply that returns false
            // leaves the model reading as clean.
            IsDirty = false;
            if (null == m_TaskGroup)
            {
                return false;
            }

            TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings = null;
            // Fetches the stored settings for this ID; when none exist, a new record with that ID
            // is created and registered before the comparisons, so a later Apply finds it.
            if( !TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(m_TaskGroup.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings();
                settings.ID = m_TaskGroup.ID;
                TorsaVoToolItemManager.AddTaskGroupCustomizationSetting(ref settings);
            }

            // Each property below is compared with the stored value and copied only when it
            // differs; bChanged records whether any copy happened.
            bool bChanged = false;
            if( settings.Text != Text.ToString())
            {
                settings.Text = Text;
                bChanged = true;
            }

            // Font, FontStyle and FontWeight are stored as their ToString text; a null FontStyle
            // or FontWeight becomes an empty string, as ToString does for any null nullable.
            if (settings.Font != Font.ToString())
            {
                settings.Font = Font.ToString();
                bChanged = true;
            }

            if( settings.FontSize != FontSize)
            {
                settings.FontSize = FontSize;
                bChanged = true;
            }
            
            if( settings.FontStyle != FontStyle.ToString())
            {
                settings.FontStyle = FontStyle.ToString();
                bChanged = true;
            }

            if( settings.FontWeight != FontWeight.ToString())
            {
                settings.FontWeight = FontWeight.ToString();
                bChanged = true;
            }

            if( settings.FontColor != FontColor)
            {
                settings.FontColor = FontColor;
                bChanged = true;
            }

            if( settings.UseDefaultSetting != UseDefaultSetting)
            {
                settings.UseDefaultSetting = UseDefaultSetting;
                bChanged = true;
            }

            if( settings.Alignment != Alignment )
            {
                settings.Alignment = Alignment;
                bChanged = true;
            }

            // The header is refreshed only when some stored setting actually changed.
            if (bChanged)
            {
                m_TaskGroup.UpdateHeader();
            }

            // True means a task group existed, whether or not anything changed.
            return true;
        }

        internal TaskGroup Create()
        {
            // Order matters: the task group must exist before Apply, which returns false without
            // touching settings when none is set; Apply's result is not checked here.
            m_TaskGroup = CustomizationManager.CreateCustomizationTaskGroup();
            Apply();
            return m_TaskGroup;
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        internal bool Delete()
        {
            if (null == m_TaskGroup)
            {
                return false;
            }

            // Deletion is delegated to CustomizationManager, and its result is returned as is.
            return CustomizationManager.DeleteCustomizationTaskGroup(m_TaskGroup);
        }

        #endregion
        #endregion
        #region Notification related

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the PropertyChanging event
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanging(string propertyName)
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        public bool UseDefaultSetting
        {
            get
            {
                return m_bUseDefaultSetting;
            }
            set
            {
                if( m_bUseDefaultSetting == value )
                {
                    return;
                }

                // This is the one setter that raises PropertyChanging, before the field changes,
                // and PropertyChanged after it.
                OnPropertyChanging("UseDefaultSetting");
                m_bUseDefaultSetting = value;
                OnPropertyChanged("UseDefaultSetting");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets the task group.
        /// </summary>
        /// <value>
        /// The task group.
        /// </value>
        public TallaTor.TaskGroup TaskGroup
        {
            get
            {
                return m_TaskGroup;
            }
        }

        #endregion
        #region Private/protected members

        protected void Initialize()
        {
            // New model: toolbar defaults with null text, centered alignment and UseDefaultSetting
            // false.
            if (null == m_TaskGroup || null == m_TaskGroup)
            {
                Text = null;
                FontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;
                FontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;
                FontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;
                Font = TallaTor.SystemManager.FlexParameters.ToolBarFont;
                FontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);
                Alignment = CONTENT_HORIZONTAL_ALIGNMENT.CENTER;
                UseDefaultSetting = false;
            }
            else
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings settings = null;
                // For an existing task group, UseDefaultSetting comes from its stored settings, or
                // true if none are stored, while the displayed values are read from the task group
                // itself.
                if (TallaTor.TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(m_TaskGroup.ID, ref settings))
                {
                    UseDefaultSetting = settings.UseDefaultSetting;
                }
                else
                {
                    UseDefaultSetting = true;
                }

                FontSize = m_TaskGroup.FontSize;
                Text = m_TaskGroup.Text;
                FontStyle = m_TaskGroup.FontStyle;
                FontWeight = m_TaskGroup.FontWeight;
                Font = m_TaskGroup.Font;
                FontColor = TallaTorUtil.GetNameByColor(m_TaskGroup.FontColor);
                Alignment = m_TaskGroup.Alignment;
            }

            // The setters above set the dirty flag while loading values, so it is cleared here so
            // the model starts clean.
            IsDirty = false;
        }

        #endregion
    }
}
