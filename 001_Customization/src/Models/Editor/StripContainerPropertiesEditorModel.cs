/*
 * Initialize copies the alignment from a FlexRibbonStrip. Apply finds or registers the strip's
 * StripCustomizationSettings by ID and compares the editor's alignment with the stored value, not
 * with the strip. Only when the value changes does it write it and refresh the strip and, if
 * present, its ribbon panel. Nothing else is saved before base.Apply runs.
 */
using TallaTor;
using System.Windows;

namespace Customization.Models.Editor
{
    /// <summary>
    /// Editor for a ribbon strip. Only its Alignment can be edited. It starts as ALIGNMENT.UNDEFINED
    /// until Initialize loads the strip's own value.
    /// </summary>
    public class StripContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        private ALIGNMENT? m_Alignment = TallaTor.ALIGNMENT.UNDEFINED;

        public StripContainerPropertiesEditorModel(TallaTor.TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {

        }

        protected override void Initialize()
        {
            // Any selection that is not a FlexRibbonStrip leaves the alignment at UNDEFINED and
            // skips base.Initialize.
            if (m_SelectedContainer == null || !(m_SelectedContainer is TallaTor.FlexRibbonStrip))
            {
                return;
            }

            TallaTor.FlexRibbonStrip container = m_SelectedContainer as TallaTor.FlexRibbonStrip;

            this.Alignment = container.Alignment;
            base.Initialize();
        }

        #region Properties
        public ALIGNMENT? Alignment
        {
            get
            {
                return m_Alignment;
            }

            set
            {
                // An unchanged alignment raises no notification and leaves IsDirty as it is.
                if (m_Alignment == value)
                {
                    return;
                }

                m_Alignment = value;

                OnPropertyChanged("Alignment");

                this.IsDirty = true;
            }

        }
        #endregion

        internal override bool Apply()
        {
            // IsDirty is cleared even if the selection turns out not to be a strip.
            this.IsDirty = false;

            TallaTor.FlexRibbonStrip container = m_SelectedContainer as TallaTor.FlexRibbonStrip;

            if (container == null)
            {
                return false;
            }

            // create a new one if not existed.
            TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings settings = null;
            if (!TallaTor.TorsaVoToolItemManager.GetStripCustomizationSettingByID(container.ID, ref settings))
            {
                settings = new TallaTor.ToolContainerCustomizationSettings.StripCustomizationSettings();
                settings.ID = container.ID;
                TallaTor.TorsaVoToolItemManager.AddStripCustomizationSetting(ref settings);
            }

            // The flag collects whether any stored value changed, so that a refresh happens only
            // when needed.
            bool refreshUI = false;
            if (settings.Alignment != this.Alignment)
            {
                settings.Alignment = this.Alignment;
                refreshUI = true;
            }

            if (refreshUI)
            {
                container.Refresh();

                // The panel is refreshed only when the strip is attached to one.
                if (container.RibbonPanel != null)
                {
                    container.RibbonPanel.Refresh();
                }
            }

            return base.Apply();
        }
    }
}
