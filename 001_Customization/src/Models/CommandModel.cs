/*
 * Holds an editable copy of one toolbar item's display settings and writes the edits back to the
 * item and to a customization settings object. SetOriginalButton copies the button's values into
 * the fields without raising events, and it hooks the button's name and icon change events through
 * the ToolItem setter, so renames or icon changes made on the button flow back into the model. The
 * setters for the display settings raise PropertyChanging, store the value, raise PropertyChanged
 * and set IsDirty. Apply clears IsDirty and calls UpdateToolItemInfo, which compares each value
 * with the button and writes only those that differ to both the settings object and the button.
 * Combo-box, text-box and slider values are filled only when the button is of that kind; otherwise
 * they are null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TallaTor;
using System.IO;

namespace Customization.Models
{
    /// <summary>
    /// Raises PropertyChanging before and PropertyChanged after each setting change, so a bound
    /// view can observe both sides of an edit; IsDirty and AllowToBeDeleted raise only
    /// PropertyChanged.
    /// </summary>
    public class CommandModel : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
    {
        /// <summary>
        /// Leaves ToolItem null, so Apply returns without doing anything until SetOriginalButton
        /// has been given a button.
        /// </summary>
        public CommandModel()
        {
        }

        public CommandModel(FlexToolBarBaseButton button)
        {
            // SetOriginalButton is virtual, so an override in a derived class runs here, before
            // the derived constructor's body has run.
            this.SetOriginalButton(button);
        }

        public virtual void Dispose()
        {
            // Assigning through the property, not the field, removes this model's handlers from
            // the button's NameChangedEvent and IconChangedEvent, so the button's events no longer
            // reference this instance.
            ToolItem = null;
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Set by every display-setting setter and by the icon handler through Icon; cleared by
        /// Apply.
        /// </summary>
        private bool m_bIsDirty = false;

        /// <summary>
        /// Filled in SetOriginalButton from TallaTorUtil.IsCustomDefined for the item's ID.
        /// </summary>
        private bool m_bAllowToBeDeleted = false;

        private FlexToolBarBaseButton m_ToolItem = null;

        private ImageSource m_Icon = null;

        private String m_szCommandName = null;

        private String m_szToolTipText = null;

        private String m_szHelpContext = null;

        private String m_szHelpFile = null;

        private String m_szIconFileName = null;

        private FontFamily m_Font = null;

        private String m_szFontColor = null;

        /// <summary>
        /// The nullable fields below hold the button's values after loading; null means not loaded
        /// or not applicable to the button's kind.
        /// </summary>
        private double? m_dIconSize = null;

        private FontStyle? m_FontStyle = null;

        private FontWeight? m_FontWeight = null;

        private double? m_dFontSize = null;

        private ToolBarItemDisplayStyle? m_Appearence = null;

        private TextImageRelation? m_Relation = null;

        /// <summary>
        /// Filled only for combo boxes, as is DropDownHeight; null for other item kinds.
        /// </summary>
        private double? m_dComboBoxLength = null;

        private double? m_dDropDownHeight = null;

        /// <summary>
        /// Filled only for text boxes.
        /// </summary>
        private double? m_dTextBoxLength = null;

        /// <summary>
        /// This and the following slider fields are filled only for sliders.
        /// </summary>
        private bool? m_bIsSelectionRangeEnabled = null;

        private double? m_dSelectionStart = null;

        private double? m_dSelectionEnd = null;

        private double? m_dTickFrequency = null;

        /// <summary>
        /// May hold NaN copied from the slider; the ExpandedLength getter reports NaN as null.
        /// </summary>
        private double? m_dExpandedLength = null;

        private double? m_dSliderLength = null;

        private TickPlacement? m_nTickPlacement = null;

        /// <summary>
        /// Keeps Icon and IconFileName in step after the button's icon changes. Icon is copied from
        /// the button, then IconFileName is read from the item manager's stored settings for the
        /// button's ID, or set to null when no settings are found. If that name is new and its file
        /// exists under DefaultImagesPath, the IconFileName setter reloads Icon from the file and
        /// replaces the image just copied from the button.
        /// </summary>
        protected void ToolItem_IconChangedEvent(object sender, ItemChangedEventArgs e)
        {
            Icon = m_ToolItem == null ? null : m_ToolItem.Icon;
            if (m_ToolItem == null)
            {
                IconFileName = null;
                return;
            }

            ToolItemCustomizationSettings toolItemCustomizationSettings = null;
            if (TorsaVoToolItemManager.GetToolItemSettingByID(m_ToolItem.ID, ref toolItemCustomizationSettings))
            {
                IconFileName = toolItemCustomizationSettings.IconFileName;
            }
            else
            {
                IconFileName = null;
            }
        }

        /// <summary>
        /// Follows renames of the button. Because the CommandName setter sets IsDirty, a rename
        /// made outside the model marks it dirty unless the name already matched.
        /// </summary>
        protected void ToolItem_NameChangedEvent(object sender, ItemChangedEventArgs e)
        {
            CommandName = m_ToolItem == null ? null : m_ToolItem.Text;
        }

        /// <summary>
        /// Loads the model from a button and makes it the tracked ToolItem. It is called from the
        /// button constructor and can be called again with another button.
        /// </summary>
        internal virtual void SetOriginalButton(FlexToolBarBaseButton button)
        {
            // The same instance passed again returns here without re-reading the button's values.
            if (this.ToolItem == button)
            {
                return;
            }

            // Goes through the ToolItem property, so the previous button's handlers are removed
            // and the new button's are attached before any values are copied.
            this.ToolItem = button;

            // With null, the button is detached but the previously loaded values stay in the
            // fields.
            if (this.ToolItem == null)
            {
                return;
            }

            AllowToBeDeleted = TallaTorUtil.IsCustomDefined(ToolItem.ID);

            ToolItemCustomizationSettings toolItemCustomizationSettings = null;
            // The return value is ignored here; a failed lookup leaves the settings null, which
            // the branch below turns into a null IconFileName.
            TorsaVoToolItemManager.GetToolItemSettingByID(button.ID, ref toolItemCustomizationSettings);
            // Fields are written directly rather than through the setters, so loading raises no
            // change events for these values and does not set IsDirty.
            m_szCommandName = button.Text;
            m_szToolTipText = button.ToolTipText;
            m_szHelpContext = button.HelpContext;
            m_szHelpFile = button.HelpFile;
            m_dFontSize = button.FontSize;
            m_Font = button.Font;
            m_FontStyle = button.FontStyle;
            m_FontWeight = button.FontWeight;
            // The colour is kept as a name string; UpdateToolItemInfo compares it by name and
            // converts it back with GetColorByName.
            m_szFontColor = TallaTorUtil.GetNameByColor(button.FontColor);
            m_dIconSize = button.IconSize;
            m_Icon = button.Icon;
            if (toolItemCustomizationSettings != null)
            {
                m_szIconFileName = toolItemCustomizationSettings.IconFileName;
            }
            else
            {
                m_szIconFileName = null;
            }

            m_Appearence = button.Appearence;
            m_Relation = button.Relation;
            // The kind-specific fields are cleared in the else branches, so values from a
            // previously loaded button of another kind do not remain.
            if (button is FlexToolBarComboBox)
            {
                FlexToolBarComboBox comboBox = button as FlexToolBarComboBox;
                m_dComboBoxLength = comboBox.ComboBoxLength;
                m_dDropDownHeight = comboBox.DropDownHeight;
            }
            else
            {
                m_dComboBoxLength = null;
                m_dDropDownHeight = null;
            }

            if (button is FlexToolBarTextBox)
            {
                FlexToolBarTextBox textBox = button as FlexToolBarTextBox;
                m_dTextBoxLength = textBox.TextBoxLength;
            }
            else
            {
                m_dTextBoxLength = null;
            }

            if (button is FlexToolBarSlider)
            {
                FlexToolBarSlider slider = button as FlexToolBarSlider;
                m_bIsSelectionRangeEnabled = slider.IsSelectionRangeEnabled;
                m_dSelectionStart = slider.SelectionStart;
                m_dSelectionEnd = slider.SelectionEnd;
                m_dTickFrequency = slider.TickFrequency;
                m_dExpandedLength = slider.ExpandedLength;
                m_dSliderLength = slider.SliderLength;
                m_nTickPlacement = slider.TickPlacement;
            }
            else
            {
                m_bIsSelectionRangeEnabled = null;
                m_dSelectionStart = null;
                m_dSelectionEnd = null;
                m_dTickFrequency = null;
                m_dExpandedLength = null;
                m_dSliderLength = null;
                m_nTickPlacement = null;
            }
        }

        /// <summary>
        /// Setter pattern repeated below: an unchanged value returns at once with no events;
        /// otherwise PropertyChanging, store, PropertyChanged, then IsDirty. A change reaches the
        /// button only when Apply runs.
        /// </summary>
        public String CommandName
        {
            get { return m_szCommandName; }
            set
            {
                if (m_szCommandName == value)
                {
                    return;
                }

                OnPropertyChanging("CommandName");
                m_szCommandName = value;
                OnPropertyChanged("CommandName");
                IsDirty = true;
            }
        }

        public String ToolTipText
        {
            get { return m_szToolTipText; }
            set
            {
                if (m_szToolTipText == value)
                {
                    return;
                }

                OnPropertyChanging("ToolTipText");
                m_szToolTipText = value;
                OnPropertyChanged("ToolTipText");
                IsDirty = true;
            }
        }

        public String HelpContext
        {
            get { return m_szHelpContext; }
            set
            {
                if (m_szHelpContext == value)
                {
                    return;
                }

                OnPropertyChanging("HelpContext");
                m_szHelpContext = value;
                OnPropertyChanged("HelpContext");
                IsDirty = true;
            }
        }

        public String HelpFile
        {
            get { return m_szHelpFile; }
            set
            {
                if (m_szHelpFile == value)
                {
                    return;
                }

                OnPropertyChanging("HelpFile");
                m_szHelpFile = value;
                OnPropertyChanged("HelpFile");
                IsDirty = true;
            }
        }

        /// <summary>
        /// For nullable values, == is true when both are null or both hold equal values, so
        /// changing 10 to null counts as a change and raises the events.
        /// </summary>
        public double? FontSize
        {
            get { return m_dFontSize; }
            set
            {
                if (m_dFontSize == value)
                {
                    return;
                }

                OnPropertyChanging("FontSize");
                m_dFontSize = value;
                OnPropertyChanged("FontSize");
                IsDirty = true;
            }
        }

        public FontFamily Font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value)
                {
                    return;
                }

                OnPropertyChanging("Font");
                m_Font = value;
                OnPropertyChanged("Font");
                IsDirty = true;
            }
        }

        public FontStyle? FontStyle
        {
            get { return m_FontStyle; }
            set
            {
                if (m_FontStyle == value)
                {
                    return;
                }

                OnPropertyChanging("FontStyle");
                m_FontStyle = value;
                OnPropertyChanged("FontStyle");
                IsDirty = true;
            }
        }

        public FontWeight? FontWeight
        {
            get { return m_FontWeight; }
            set
            {
                if (m_FontWeight == value)
                {
                    return;
                }

                OnPropertyChanging("FontWeight");
                m_FontWeight = value;
                OnPropertyChanged("FontWeight");
                IsDirty = true;
            }
        }

        public String FontColor
        {
            get { return m_szFontColor; }
            set
            {
                if (m_szFontColor == value)
                {
                    return;
                }

                OnPropertyChanging("FontColor");
                m_szFontColor = value;
                OnPropertyChanged("FontColor");
                IsDirty = true;
            }
        }

        public double? IconSize
        {
            get { return m_dIconSize; }
            set
            {
                if (m_dIconSize == value)
                {
                    return;
                }

                OnPropertyChanging("IconSize");
                m_dIconSize = value;
                OnPropertyChanged("IconSize");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Unlike the other setters there is no equality check, so assigning the same image still
        /// raises both events and sets IsDirty; the icon handler and the IconFileName setter both
        /// rely on this setter.
        /// </summary>
        public ImageSource Icon
        {
            get { return m_Icon; }
            set
            {
                OnPropertyChanging("Icon");
                m_Icon = value;
                OnPropertyChanged("Icon");
                IsDirty = true;
            }
        }

        /// <summary>
        /// The name is combined with DefaultImagesPath and, when that file exists, Icon is reloaded
        /// from it. If the file is missing, the name changes but Icon keeps its previous image.
        /// Example: "save.png" with an existing file under DefaultImagesPath replaces Icon with
        /// that bitmap.
        /// </summary>
        public String IconFileName
        {
            get { return m_szIconFileName; }
            set
            {
                if (m_szIconFileName == value)
                {
                    return;
                }

                OnPropertyChanging("IconFileName");
                m_szIconFileName = value;

                // With a null name, File.Exists(null) returns false and Icon is left unchanged.
                string szIconPathFileName = m_szIconFileName == null ? null :
                    Path.Combine(FlexUISettings.DefaultImagesPath, m_szIconFileName);
                if (File.Exists(szIconPathFileName))
                {
                    // Runs between IconFileName's PropertyChanging and PropertyChanged, so
                    // listeners see Icon's change events nested inside the file name's events.
                    this.Icon = BitmapFrame.Create(new Uri(szIconPathFileName, UriKind.Absolute));
                }

                OnPropertyChanged("IconFileName");
                IsDirty = true;
            }
        }

        public ToolBarItemDisplayStyle? Appearence
        {
            get { return m_Appearence; }
            set
            {
                if (m_Appearence == value)
                {
                    return;
                }

                OnPropertyChanging("Appearence");
                m_Appearence = value;
                OnPropertyChanged("Appearence");
                IsDirty = true;
            }
        }

        public TextImageRelation? Relation
        {
            get { return m_Relation; }
            set
            {
                if (m_Relation == value)
                {
                    return;
                }

                OnPropertyChanging("Relation");
                m_Relation = value;
                OnPropertyChanged("Relation");
                IsDirty = true;
            }
        }

        public double? ComboBoxLength
        {
            get { return m_dComboBoxLength; }
            set
            {
                if (m_dComboBoxLength == value)
                {
                    return;
                }

                OnPropertyChanging("ComboBoxLength");
                m_dComboBoxLength = value;
                OnPropertyChanged("ComboBoxLength");
                IsDirty = true;
            }
        }

        public double? DropDownHeight
        {
            get { return m_dDropDownHeight; }
            set
            {
                if (m_dDropDownHeight == value)
                {
                    return;
                }

                OnPropertyChanging("DropDownHeight");
                m_dDropDownHeight = value;
                OnPropertyChanged("DropDownHeight");
                IsDirty = true;
            }
        }

        public double? TextBoxLength
        {
            get { return m_dTextBoxLength; }
            set
            {
                if (m_dTextBoxLength == value)
                {
                    return;
                }

                OnPropertyChanging("TextBoxLength");
                m_dTextBoxLength = value;
                OnPropertyChanged("TextBoxLength");
                IsDirty = true;
            }
        }

        public bool? IsSelectionRangeEnabled
        {
            get { return m_bIsSelectionRangeEnabled; }
            set
            {
                if (m_bIsSelectionRangeEnabled == value)
                {
                    return;
                }

                OnPropertyChanging("IsSelectionRangeEnabled");
                m_bIsSelectionRangeEnabled = value;
                OnPropertyChanged("IsSelectionRangeEnabled");
                IsDirty = true;
            }
        }

        public double? SelectionStart
        {
            get { return m_dSelectionStart; }
            set
            {
                if (m_dSelectionStart == value)
                {
                    return;
                }

                OnPropertyChanging("SelectionStart");
                m_dSelectionStart = value;
                OnPropertyChanged("SelectionStart");
                IsDirty = true;
            }
        }

        public double? SelectionEnd
        {
            get { return m_dSelectionEnd; }
            set
            {
                if (m_dSelectionEnd == value)
                {
                    return;
                }

                OnPropertyChanging("SelectionEnd");
                m_dSelectionEnd = value;
                OnPropertyChanged("SelectionEnd");
                IsDirty = true;
            }
        }

        public double? TickFrequency
        {
            get { return m_dTickFrequency; }
            set
            {
                if (m_dTickFrequency == value)
                {
                    return;
                }

                OnPropertyChanging("TickFrequency");
                m_dTickFrequency = value;
                OnPropertyChanged("TickFrequency");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Maps a stored NaN to null, so consumers see either no value or a real length. Example: a
        /// slider with ExpandedLength NaN reads as null, and 150 reads as 150. A stored null
        /// becomes 0 through GetValueOrDefault, which is not NaN, and is returned as null.
        /// </summary>
        public double? ExpandedLength
        {
            get 
            { 
                if (double.IsNaN(m_dExpandedLength.GetValueOrDefault()))
                {
                    return null;
                }

                return m_dExpandedLength; 
            }
            set
            {
                // The comparison uses the raw field. A stored NaN never compares equal, so any
                // assignment, even NaN again, raises the events and sets IsDirty.
                if (m_dExpandedLength == value)
                {
                    return;
                }

                OnPropertyChanging("ExpandedLength");
                m_dExpandedLength = value;
                OnPropertyChanged("ExpandedLength");
                IsDirty = true;
            }
        }

        public double? SliderLength
        {
            get { return m_dSliderLength; }
            set
            {
                if (m_dSliderLength == value)
                {
                    return;
                }

                OnPropertyChanging("SliderLength");
                m_dSliderLength = value;
                OnPropertyChanged("SliderLength");
                IsDirty = true;
            }
        }

        public TickPlacement? TickPlacement
        {
            get { return m_nTickPlacement; }
            set
            {
                if (m_nTickPlacement == value)
                {
                    return;
                }

                OnPropertyChanging("TickPlacement");
                m_nTickPlacement = value;
                OnPropertyChanged("TickPlacement");
                IsDirty = true;
            }
        }

        /// <summary>
        /// The button being edited. Switching it moves the name and icon subscriptions from the old
        /// button to the new one.
        /// </summary>
        public FlexToolBarBaseButton ToolItem
        {
            get { return m_ToolItem; }
            set
            {
                // There is no equality check. Reassigning the same button removes its handlers and
                // adds them again, which leaves one subscription to each event.
                OnPropertyChanging("ToolItem");

                if (m_ToolItem != null)
                {
                    m_ToolItem.NameChangedEvent -= ToolItem_NameChangedEvent;
                    m_ToolItem.IconChangedEvent -= ToolItem_IconChangedEvent;
                }

                m_ToolItem = value;

                if (m_ToolItem != null)
                {
                    m_ToolItem.NameChangedEvent += ToolItem_NameChangedEvent;
                    m_ToolItem.IconChangedEvent += ToolItem_IconChangedEvent;
                }

                OnPropertyChanged("ToolItem");
            }
        }

        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void OnPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An untyped slot with no change notification; no method in this class reads it.
        /// </summary>
        public object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        /// <summary>
        /// Raises only PropertyChanged and does not touch IsDirty, because it is not a setting that
        /// Apply writes.
        /// </summary>
        public bool AllowToBeDeleted
        {
            get { return m_bAllowToBeDeleted; }
            set
            {
                if (m_bAllowToBeDeleted == value)
                {
                    return;
                }

                m_bAllowToBeDeleted = value;
                OnPropertyChanged("AllowToBeDeleted");
            }
        }

        /// <summary>
        /// Raises only PropertyChanged, with no PropertyChanging, unlike the setting properties.
        /// </summary>
        public bool IsDirty
        {
            get { return m_bIsDirty; }
            set
            {
                if (m_bIsDirty == value)
                {
                    return;
                }

                m_bIsDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        private object m_Tag = null;

        /// <summary>
        /// Passes the same button as both source and target, so each model value is compared with
        /// the button's current value and only the differing ones are written to the button and to
        /// the settings object obtained here.
        /// </summary>
        internal virtual void Apply()
        {
            if (m_ToolItem == null)
            {
                return;
            }

            // Cleared before the writes, which go straight to the button and the settings object
            // rather than through this model's setters.
            IsDirty = false;

            ToolItemCustomizationSettings sourceToolItemCustomizationSettings = null;
            // Called here with true and in UpdateToolItemInfo with false. The object returned here
            // is the one that UpdateToolItemInfo writes each changed value into.
            CustomizationManager.GetToolItemSettingByID(m_ToolItem.ID, ref sourceToolItemCustomizationSettings, true);
            UpdateToolItemInfo(m_ToolItem, m_ToolItem, sourceToolItemCustomizationSettings);
        }

        /// <summary>
        /// Compares each model value with sourceButton, and for each difference records the model
        /// value in the settings object and applies it to targetButton. For the combo-box, text-box
        /// and slider blocks, targetButton must be the same kind as sourceButton, because it is
        /// cast with as and then used without a null check.
        /// </summary>
        internal void UpdateToolItemInfo(
            FlexToolBarBaseButton sourceButton,
            FlexToolBarBaseButton targetButton, 
            ToolItemCustomizationSettings toolItemCustomizationSettings)
        {
            ToolItemCustomizationSettings originalToolItemCustomizationSettings = null;
            // These stored settings, looked up for the source ID, are used only to decide whether
            // the icon file changed.
            CustomizationManager.GetToolItemSettingByID(sourceButton.ID, ref originalToolItemCustomizationSettings, false);

            if (CommandName != sourceButton.Text)
            {
                toolItemCustomizationSettings.CommandName = CommandName;
                targetButton.Text = CommandName;
            }

            if (ToolTipText != sourceButton.ToolTipText)
            {
                toolItemCustomizationSettings.ToolTipText = ToolTipText;
                targetButton.ToolTipText = ToolTipText;
            }

            if (HelpContext != sourceButton.HelpContext)
            {
                toolItemCustomizationSettings.HelpContext = HelpContext;
                targetButton.HelpContext = HelpContext;
            }

            if (HelpFile != sourceButton.HelpFile)
            {
                toolItemCustomizationSettings.HelpFile = HelpFile;
                targetButton.HelpFile = HelpFile;
            }

            if (FontSize != sourceButton.FontSize)
            {
                toolItemCustomizationSettings.FontSize = FontSize;
                // A null FontSize is recorded as null in the settings but reaches the button as 0
                // through GetValueOrDefault. Example: model null against a source size of 12 sets
                // the button's FontSize to 0.
                targetButton.FontSize = FontSize.GetValueOrDefault();
            }

            if (Font != sourceButton.Font)
            {
                toolItemCustomizationSettings.Font = Font.ToString();
                targetButton.Font = Font;
            }

            if (FontStyle != sourceButton.FontStyle)
            {
                toolItemCustomizationSettings.FontStyle = FontStyle.ToString();
                targetButton.FontStyle = FontStyle.GetValueOrDefault();
            }

            if (FontWeight != sourceButton.FontWeight)
            {
                toolItemCustomizationSettings.FontWeight = FontWeight.ToString();
                targetButton.FontWeight = FontWeight.GetValueOrDefault();
            }

            // Colours are compared by name, because the model holds the colour as a name string.
            if (FontColor != TallaTorUtil.GetNameByColor(sourceButton.FontColor))
            {
                toolItemCustomizationSettings.FontColor = FontColor;
                targetButton.FontColor = TallaTorUtil.GetColorByName(FontColor);
            }

            if (IconSize != sourceButton.IconSize)
            {
                toolItemCustomizationSettings.IconSize = IconSize;
                targetButton.IconSize = IconSize.GetValueOrDefault();
            }

            // Three icon cases. With no stored settings and no file name, the source icon is
            // copied. With a file name that differs from the stored one, or with no stored
            // settings and a name, the file is loaded only if it exists under DefaultImagesPath,
            // and only then is the name recorded. With the same name as stored, nothing is done.
            // Example: stored "a.png" and model "b.png" loads b.png if present.
            if (originalToolItemCustomizationSettings == null && IconFileName == null)
            {
                targetButton.Icon = sourceButton.Icon;
            }
            else if (
                (originalToolItemCustomizationSettings == null && IconFileName != null) ||
                IconFileName != originalToolItemCustomizationSettings.IconFileName)
            {
                string szIconPathFileName = Path.Combine(FlexUISettings.DefaultImagesPath, IconFileName);
                if (File.Exists(szIconPathFileName))
                {
                    toolItemCustomizationSettings.IconFileName = IconFileName;
                    targetButton.Icon = BitmapFrame.Create(new Uri(szIconPathFileName, UriKind.Absolute));
                }
            }

            if (Appearence != sourceButton.Appearence)
            {
                toolItemCustomizationSettings.Appearence = Appearence;
                targetButton.Appearence = Appearence.GetValueOrDefault();
            }

            if (Relation != sourceButton.Relation)
            {
                toolItemCustomizationSettings.Relation = Relation;
                targetButton.Relation = Relation.GetValueOrDefault();
            }

            // Kind-specific values are compared only when the source is a combo box, text box or
            // slider; a button may match more than one of these checks.
            if (sourceButton is FlexToolBarComboBox)
            {
                FlexToolBarComboBox sourceComboBox = sourceButton as FlexToolBarComboBox;
                FlexToolBarComboBox targetComboBox = targetButton as FlexToolBarComboBox;

                if (ComboBoxLength != sourceComboBox.ComboBoxLength)
                {
                    toolItemCustomizationSettings.ComboBoxLength = ComboBoxLength;
                    targetComboBox.ComboBoxLength = ComboBoxLength.GetValueOrDefault();
                }

                if (DropDownHeight != sourceComboBox.DropDownHeight)
                {
                    toolItemCustomizationSettings.DropDownHeight = DropDownHeight;
                    targetComboBox.DropDownHeight = DropDownHeight.GetValueOrDefault();
                }
            }

            if (sourceButton is FlexToolBarTextBox)
            {
                FlexToolBarTextBox sourceTextBox = sourceButton as FlexToolBarTextBox;
                FlexToolBarTextBox targetTextBox = targetButton as FlexToolBarTextBox;

                if (TextBoxLength != sourceTextBox.TextBoxLength)
                {
                    toolItemCustomizationSettings.TextBoxLength = TextBoxLength;
                    targetTextBox.TextBoxLength = TextBoxLength.GetValueOrDefault();
                }
            }

            if (sourceButton is FlexToolBarSlider)
            {
                FlexToolBarSlider sourceSlider = sourceButton as FlexToolBarSlider;
                FlexToolBarSlider targetSlider = targetButton as FlexToolBarSlider;

                if (IsSelectionRangeEnabled != sourceSlider.IsSelectionRangeEnabled)
                {
                    toolItemCustomizationSettings.IsSelectionRangeEnabled = IsSelectionRangeEnabled;
                    targetSlider.IsSelectionRangeEnabled = IsSelectionRangeEnabled.GetValueOrDefault();
                }

                if (SelectionStart != sourceSlider.SelectionStart)
                {
                    toolItemCustomizationSettings.SelectionStart = SelectionStart;
                    targetSlider.SelectionStart = SelectionStart.GetValueOrDefault();
                }

                if (SelectionEnd != sourceSlider.SelectionEnd)
                {
                    toolItemCustomizationSettings.SelectionEnd = SelectionEnd;
                    targetSlider.SelectionEnd = SelectionEnd.GetValueOrDefault();
                }

                if (TickFrequency != sourceSlider.TickFrequency)
                {
                    toolItemCustomizationSettings.TickFrequency = TickFrequency;
                    targetSlider.TickFrequency = TickFrequency.GetValueOrDefault();
                }

                if (TickPlacement != sourceSlider.TickPlacement)
                {
                    toolItemCustomizationSettings.TickPlacement = TickPlacement;
                    targetSlider.TickPlacement = TickPlacement.GetValueOrDefault();
                }

                if (ExpandedLength != sourceSlider.ExpandedLength)
                {
                    toolItemCustomizationSettings.ExpandedLength = ExpandedLength;
                    // A null ExpandedLength is sent to the slider as NaN, the reverse of the
                    // getter's NaN-to-null mapping. Other null values in this block reach the
                    // slider as 0, false or the enum's default.
                    targetSlider.ExpandedLength = ExpandedLength == null ? Double.NaN : ExpandedLength.GetValueOrDefault();
                }

                if (SliderLength != sourceSlider.SliderLength)
                {
                    toolItemCustomizationSettings.SliderLength = SliderLength;
                    targetSlider.SliderLength = SliderLength.GetValueOrDefault();
                }
            }
        }
    }
}
