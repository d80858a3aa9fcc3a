/*
 * Edits only the display text of a context menu drop-down. Initialize copies the text from the
 * selected ContextMenuDropDown, and the setter marks the model dirty. Apply finds the drop-down's
 * ContextMenuCustomizationSettings record by ID, creating and registering one if none exists, and
 * stores the text there. It does not change the drop-down itself before passing control to
 * base.Apply.
 */
using TallaTor;
using System.Windows;

namespace Customization.Models.Editor
{
    public class ContextMenuContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        private string m_szText = string.Empty;

        public ContextMenuContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // Anything that is not a ContextMenuDropDown, including null, skips loading and
            // base.Initialize.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.ContextMenuDropDown))
            {
                return;
            }

            TallaTor.ContextMenuDropDown container = m_SelectedContainer as TallaTor.ContextMenuDropDown;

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
            // The dirty flag is cleared even when the container check below fails.
            this.IsDirty = false;

            TallaTor.ContextMenuDropDown container = m_SelectedContainer as TallaTor.ContextMenuDropDown;

            if (container == null)
            {
                return false;
            }

            TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings settings = null;
            // When no record exists for this ID, a new one is created with the ID and added to the
            // manager, so the text write below always has a record to target.
            if (!TallaTor.TorsaVoToolItemManager.GetContextMenuCustomizationSettingByID(container.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.ContextMenuCustomizationSettings();
                settings.ID = container.ID;
                TallaTor.TorsaVoToolItemManager.AddContextMenuCustomizationSetting(ref settings);
            }

            // The text is compared with the stored record, not with the drop-down.
            if (settings.Text != this.Text.ToString())
            {
                settings.Text = this.Text;
            }

            return base.Apply();
        }
    }
}
