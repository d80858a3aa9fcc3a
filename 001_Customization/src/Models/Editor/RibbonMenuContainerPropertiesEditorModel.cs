/*
 * Provides an editor for the text of a FlexRibbonMenu. Initialize takes the text from the selected
 * ribbon menu, and Apply saves it into the RibbonMenuCustomizationSettings record registered for
 * the menu's ID. That record is created and added through TorsaVoToolItemManager if the lookup
 * does not find one. Only the stored record changes; the ribbon menu object is left as it is, and
 * the call ends with base.Apply.
 */
using TallaTor;
using System.Windows;

namespace Customization.Models.Editor
{
    public class RibbonMenuContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        private string m_szText = string.Empty;

        public RibbonMenuContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // Selections that are null or not a FlexRibbonMenu leave Text empty and skip
            // base.Initialize.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.FlexRibbonMenu))
            {
                return;
            }

            TallaTor.FlexRibbonMenu container = m_SelectedContainer as TallaTor.FlexRibbonMenu;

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
            // The flag is reset before the type check, so a failed Apply still reports the model
            // as clean.
            this.IsDirty = false;

            TallaTor.FlexRibbonMenu container = m_SelectedContainer as TallaTor.FlexRibbonMenu;

            if (container == null)
            {
                return false;
            }

            TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings settings = null;
            // The lookup fills settings when a record exists. Otherwise a new record carrying the
            // menu's ID is built and registered.
            if (!TallaTor.TorsaVoToolItemManager.GetRibbonMenuCustomizationSettingByID(container.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.RibbonMenuCustomizationSettings();
                settings.ID = container.ID;
                TallaTor.TorsaVoToolItemManager.AddRibbonMenuCustomizationSetting(ref settings);
            }

            // Text is written only when it differs from the value already stored.
            if (settings.Text != this.Text.ToString())
            {
                settings.Text = this.Text;
            }

            return base.Apply();
        }
    }
}
