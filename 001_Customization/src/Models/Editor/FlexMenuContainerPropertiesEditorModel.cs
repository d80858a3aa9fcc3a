/*
 * Edits the caption of a FlexMenu. Initialize reads the menu's current text into the editor. Apply
 * looks up the menu's FlexMenuCustomizationSettings by ID, adding a fresh record under that ID if
 * the lookup fails, and writes the text into the record when it differs. The menu object itself is
 * not updated by this class, and base.Apply runs last.
 */
using TallaTor;
using System.Windows;

namespace Customization.Models.Editor
{
    public class FlexMenuContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        private string m_szText = string.Empty;

        public FlexMenuContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // For a null or non-FlexMenu selection the editor keeps its empty text and
            // base.Initialize is skipped.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.FlexMenu))
            {
                return;
            }

            TallaTor.FlexMenu container = m_SelectedContainer as TallaTor.FlexMenu;

            this.Text = container.Text;
            base.Initialize();
        }

        #region Properties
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
        #endregion

        internal override bool Apply()
        {
            // Clearing IsDirty happens first, so a false return also leaves the model clean.
            this.IsDirty = false;

            TallaTor.FlexMenu container = m_SelectedContainer as TallaTor.FlexMenu;

            if (container == null)
            {
                return false;
            }

            TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings settings = null;
            // A missing record is created here and registered under the menu's ID before any value
            // is written.
            if (!TallaTor.TorsaVoToolItemManager.GetFlexMenuCustomizationSettingByID(container.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.FlexMenuCustomizationSettings();
                settings.ID = container.ID;
                TallaTor.TorsaVoToolItemManager.AddFlexMenuCustomizationSetting(ref settings);
            }

            // The comparison is against the stored text, so an unchanged value leaves the record
            // untouched.
            if (settings.Text != this.Text.ToString())
            {
                settings.Text = this.Text;
            }

            return base.Apply();
        }
    }
}
