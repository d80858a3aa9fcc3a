/*
 * Provides editor models for the properties of a selected tool container. The base model stores
 * the container type and UI element, tracks IsDirty, and raises change notifications. Its
 * constructor stores both values and then calls the virtual Initialize. The category model loads
 * alignment, text and font values from a FlexRibbonCategory in Initialize. Its Apply copies every
 * differing value into the category's customization settings, creating those settings if none
 * exist, and refreshes the category and its panel only when something changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using TallaTor;

namespace Customization.Models.Editor
{
    public class ContainerPropertiesEditorModel : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        TOOLCONTAINER_TYPEID m_nSelectedToolContainerTypeID = TOOLCONTAINER_TYPEID.UNKNOWN;
        protected UIElement m_SelectedContainer = null;

        /// <summary>
        /// Initialize is called last so the container is already stored. C# runs the derived
        /// class's field initializers before this base constructor, so their defaults are in place
        /// when an override of Initialize reads or overwrites them.
        /// </summary>
        public ContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
        {
            SelectedToolContainerTypeID = nSelectedToolContainerTypeID;
            SelectedContainer = selectedContainer;
            Initialize();
        }

        protected virtual void Initialize()
        {
            IsDirty = false;
        }

        /// <summary>
        /// Releases nothing of its own; it only suppresses finalization so that overrides in
        /// subclasses can add cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The setter raises no change notification, unlike IsDirty.
        /// </summary>
        internal UIElement SelectedContainer
        {
            get
            {
                return m_SelectedContainer;
            }
            set
            {
                m_SelectedContainer = value;
            }
        }

        /// <summary>
        /// Skips assignment on an equal value, but raises no notification either way.
        /// </summary>
        public TOOLCONTAINER_TYPEID SelectedToolContainerTypeID
        {
            get
            {
                return m_nSelectedToolContainerTypeID;
            }
            set
            {
                if (m_nSelectedToolContainerTypeID == value)
                    return;
                m_nSelectedToolContainerTypeID = value;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that a subscriber removed between the null check
            // and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = this.PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        bool m_bIsDirty = false;
        public virtual bool IsDirty
        {
            get
            {
                return m_bIsDirty;
            }
            set
            {
                if (m_bIsDirty == value)
                    return;
                m_bIsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        /// <summary>
        /// Containers edited through these models report that they cannot be deleted; the category
        /// model does not override this.
        /// </summary>
        public virtual bool AllowToBeDeleted
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The base version only clears IsDirty and reports success.
        /// </summary>
        internal virtual bool Apply()
        {
            IsDirty = false;
            return true;
        }
    }

    public class CategoryContainerPropertiesEditorModel : ContainerPropertiesEditorModel
    {
        public CategoryContainerPropertiesEditorModel(TOOLCONTAINER_TYPEID nSelectedToolContainerTypeID, UIElement selectedContainer)
            : base(nSelectedToolContainerTypeID, selectedContainer)
        {
        }

        /// <summary>
        /// Setting each property below marks IsDirty true, so base.Initialize must come last to
        /// reset it to false. For a container that is not a FlexRibbonCategory the method returns
        /// early, the fields keep their defaults, and IsDirty remains false.
        /// </summary>
        protected override void Initialize()
        {
            if (!(m_SelectedContainer != null && m_SelectedContainer is FlexRibbonCategory))
                return;
            FlexRibbonCategory category = m_SelectedContainer as FlexRibbonCategory;
            Alignment = category.Alignment;
            Text = category.Text;
            FontSize = category.FontSize;
            FontStyle = category.FontStyle;
            FontWeight = category.FontWeight;
            Font = category.Font;
            FontColor = TallaTorUtil.GetNameByColor(category.FontColor);

            base.Initialize();
        }

        /// <summary>
        /// Stays UNDEFINED until Initialize copies the category's alignment.
        /// </summary>
        ALIGNMENT? m_Alignment = ALIGNMENT.UNDEFINED;
        public ALIGNMENT? Alignment
        {
            get { return m_Alignment; }
            set
            {
                if (m_Alignment == value)
                    return;
                m_Alignment = value;
                OnPropertyChanged("Alignment");
                IsDirty = true;
            }
        }
        /// <summary>
        /// This and the other font defaults come from the toolbar parameters in
        /// SystemManager.FlexParameters and remain in effect when the container is not a category.
        /// </summary>
        double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolBarFontSize;

        public double? FontSize
        {
            get { return m_dFontSize; }
            set
            {
                if (m_dFontSize == value)
                    return;
                m_dFontSize = value;
                OnPropertyChanged("FontSize");
                IsDirty = true;
            }
        }

        FontFamily m_Font = TallaTor.SystemManager.FlexParameters.ToolBarFont;
        public FontFamily Font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                    return;
                m_Font = value;
                OnPropertyChanged("Font");
                IsDirty = true;
            }
        }

        FontStyle? m_FontStyle = TallaTor.SystemManager.FlexParameters.ToolBarFontStyle;
        public FontStyle? FontStyle
        {
            get { return m_FontStyle; }
            set
            {
                if (m_FontStyle == value)
                    return;
                m_FontStyle = value;
                OnPropertyChanged("FontStyle");
                IsDirty = true;
            }
        }
        FontWeight? m_FontWeight = TallaTor.SystemManager.FlexParameters.ToolBarFontWeight;
        public FontWeight? FontWeight
        {
            get { return m_FontWeight; }
            set
            {
                if (m_FontWeight == value)
                    return;
                m_FontWeight = value;
                OnPropertyChanged("FontWeight");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Stored as the string returned by GetNameByColor so that it compares directly with the
        /// string kept in the settings.
        /// </summary>
        string m_szFontColor = TallaTorUtil.GetNameByColor(TallaTor.SystemManager.FlexParameters.ToolBarFontColor);
        public string FontColor
        {
            get { return m_szFontColor; }
            set
            {
                if (m_szFontColor == value)
                    return;
                m_szFontColor = value;
                OnPropertyChanged("FontColor");
                IsDirty = true;
            }
        }

        string m_szText = string.Empty;
        public string Text
        {
            get { return m_szText; }
            set
            {
                if (m_szText == value)
                    return;
                m_szText = value;
                OnPropertyChanged("Text");
                IsDirty = true;
            }
        }

        /// <summary>
        /// IsDirty is cleared first, so it is false even when this returns false for a container
        /// that is not a category.
        /// </summary>
        internal override bool Apply()
        {
            IsDirty = false;
            FlexRibbonCategory category = m_SelectedContainer as FlexRibbonCategory;
            if (category == null)
                return false;
            TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings s = null;
            // When the category has no saved settings, a new entry carrying the category ID is
            // registered, so the comparisons below always have an object to write into.
            if (!TorsaVoToolItemManager.GetCategoryCustomizationSettingByID(category.ID, ref s))
            {
                s = new TallaTor.ToolContainerCustomizationSettings.CategoryCustomizationSettings();
                s.ID = category.ID;
                TorsaVoToolItemManager.AddCategoryCustomizationSetting(ref s);
            }

            bool bUpdated = false;

            if (s.Alignment != Alignment)
            {
                s.Alignment = Alignment;
                bUpdated = true;
            }

            if (s.Text != Text.ToString())
            {
                s.Text = Text;
                bUpdated = true;
            }
            // Font, FontStyle and FontWeight are compared through their ToString forms because the
            // settings hold them as strings; for example, a FontWeight of Bold is compared with
            // the stored string Bold.
            if (s.Font != Font.ToString())
            {
                s.Font = Font.ToString();
                bUpdated = true;
            }

            if (s.FontSize != FontSize)
            {
                s.FontSize = FontSize;
                bUpdated = true;
            }

            if (s.FontStyle != FontStyle.ToString())
            {
                s.FontStyle = FontStyle.ToString();
                bUpdated = true;
            }

            if (s.FontWeight != FontWeight.ToString())
            {
                s.FontWeight = FontWeight.ToString();
                bUpdated = true;
            }

            if (s.FontColor != FontColor)
            {
                s.FontColor = FontColor;
                bUpdated = true;
            }

            // The refreshes are skipped when every value already matches, and the ribbon panel is
            // refreshed only if the category has one.
            if (bUpdated)
            {
                category.Refresh();
                if (category.RibbonPanel != null)
                    category.RibbonPanel.Refresh();
            }
            // Returns true from the base, so a category apply succeeds whether or not any value
            // changed.
            return base.Apply();
        }
    }
}
