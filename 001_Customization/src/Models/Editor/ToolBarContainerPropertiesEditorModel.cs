/*
 * Edits the title and font of a FlexToolBar and supports creating and deleting user-defined
 * toolbars. Initialize copies the toolbar's values, and the setters mark the model dirty. Apply
 * writes the changed values into the toolbar's ToolBarCustomizationSettings record, creating it if
 * needed, and refreshes the toolbar once when anything changed. The IsDirty override keeps a new
 * toolbar from reporting changes until it has a non-blank title, and AllowToBeDeleted limits
 * deletion to custom-defined toolbars.
 */
using TallaTor;
using System.Windows;
using System.Windows.Media;

namespace Customization.Models.Editor
{
    public class ToolBarContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        /// <summary>
        /// Like the button editor, the font fields start from the global toolbar parameters until
        /// Initialize loads the toolbar's own values.
        /// </summary>
        private FontFamily m_Font = TallaTor.SystemManager.FlexParameters.ToolBarFont;
        private FontStyle? m_FontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;
        private FontWeight? m_FontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;
        private string m_szFontColor = TallaTor.TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);
        private string m_szText = string.Empty;
        private double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;

        public ToolBarContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // For a null or non-FlexToolBar selection, loading and base.Initialize are both
            // skipped.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.FlexToolBar))
            {
                return;
            }

            TallaTor.FlexToolBar container = m_SelectedContainer as TallaTor.FlexToolBar;

            this.Text = container.Text;
            this.FontSize = container.FontSize;
            this.FontStyle = container.FontStyle;
            this.FontWeight = container.FontWeight;
            this.Font = container.Font;
            this.FontColor = TallaTor.TallaTorUtil.GetNameByColor(container.FontColor);

            base.Initialize();
        }

        #region Properties
        public double? FontSize
        {
            get
            {
                return m_dFontSize;
            }

            set
            {
                if (m_dFontSize == value)
                {
                    return;
                }

                m_dFontSize = value;
                OnPropertyChanged("FontSize");
                this.IsDirty = true;
            }
        }

        public FontFamily Font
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
                this.IsDirty = true;
            }
        }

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
                this.IsDirty = true;
            }
        }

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
                this.IsDirty = true;
            }
        }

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
                this.IsDirty = true;
            }
        }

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
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Reading IsDirty returns false for a missing toolbar or for a new toolbar whose title is
        /// blank. Otherwise it returns the base flag. Setting it always goes to the base.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                TallaTor.FlexToolBar container = m_SelectedContainer as TallaTor.FlexToolBar;

                if (container == null)
                {
                    return false;
                }

                // A new toolbar is not dirty while its title is empty.
                if (container.ID == CustomizationManager.NewToolBarID)
                {
                    // For example, a new toolbar titled "   " reports not dirty, while "Tools"
                    // falls through to the base flag.
                    if (string.IsNullOrEmpty(this.Text) || string.IsNullOrWhiteSpace(this.Text))
                    {
                        return false;
                    }
                }
                return base.IsDirty;
            }
            set
            {
                base.IsDirty = value;
            }
        }

        /// <summary>
        /// Gets whether this container is allowed to be deleted.
        /// </summary>
        public override bool AllowToBeDeleted
        {
            get
            {
                TallaTor.FlexToolBar container = m_SelectedContainer as TallaTor.FlexToolBar;

                if (container == null)
                {
                    return false;
                }

                // Only IDs that TallaTorUtil treats as custom-defined can be deleted; built-in
                // toolbars return false.
                return TallaTorUtil.IsCustomDefined(container.ID);
            }
        }
        #endregion

        internal override bool Apply()
        {
            // The flag is cleared before the type check, so a false return still leaves the model
            // clean.
            this.IsDirty = false;

            TallaTor.FlexToolBar container = m_SelectedContainer as TallaTor.FlexToolBar;

            if (container == null)
            {
                return false;
            }

            // new one will be created if not existed.
            TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings settings = null;
            if (!TallaTor.TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(container.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.ToolBarCustomizationSettings();
                settings.ID = container.ID;
                TallaTor.TorsaVoToolItemManager.AddToolBarCustomizationSetting(ref settings);
            }

            bool refreshUI = false;

            // Each comparison below is made against the stored record, not the toolbar, and only
            // the record is written. The toolbar picks up changes through the refresh at the end.
            if (settings.Text != this.Text.ToString())
            {
                settings.Text = this.Text;
                refreshUI = true;
            }
            if (settings.Font != this.Font.ToString())
            {
                settings.Font = this.Font.ToString();
                refreshUI = true;
            }
            // Both sides are nullable, so a null editor size against a stored size, or the
            // reverse, counts as a change.
            if (settings.FontSize != this.FontSize)
            {
                settings.FontSize = this.FontSize;
                refreshUI = true;
            }
            // Font style and weight are stored as strings. A null value becomes an empty string
            // through Nullable ToString.
            if (settings.FontStyle != this.FontStyle.ToString())
            {
                settings.FontStyle = this.FontStyle.ToString();
                refreshUI = true;
            }
            if (settings.FontWeight != this.FontWeight.ToString())
            {
                settings.FontWeight = this.FontWeight.ToString();
                refreshUI = true;
            }
            if (settings.FontColor != this.FontColor)
            {
                settings.FontColor = this.FontColor;
                refreshUI = true;
            }

            // The refresh runs once after all writes, and also redraws the toolbar's ShaderPanel.
            if (refreshUI)
            {
                container.Refresh();
                container.ShaderPanel.Refresh();
            }

            return base.Apply();
        }

        /// <summary>
        /// Apply runs only if the manager reports that it created the toolbar. Apply works on the
        /// container this model already holds, since Create does not change m_SelectedContainer.
        /// </summary>
        internal bool Create()
        {
            if (!CustomizationManager.CreateCustomizationToolBar())
            {
                return false;
            }
            return Apply();
        }

        /// <summary>
        /// Returns false when the selection is not a toolbar. Otherwise it returns the manager's
        /// result for deleting this toolbar.
        /// </summary>
        internal bool Delete()
        {
            TallaTor.FlexToolBar container = m_SelectedContainer as TallaTor.FlexToolBar;

            if (container == null)
            {
                return false;
            }

            return CustomizationManager.DeleteCustomizationToolBar(container);
        }
    }
}
