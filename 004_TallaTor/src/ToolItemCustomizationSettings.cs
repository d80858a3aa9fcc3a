/*
 * Records customizations of one toolbar item, keyed by a numeric ID, as nullable override values
 * that stay null until changed. Each override setter ignores an unchanged value and stores a new
 * one. While the matching internal default is still null, it then asks
 * TorsaVoToolItemManager.GetToolItem for the item with the same ID and copies that item's current
 * value into the default. Combo box, text box and slider defaults are copied only when the found
 * item is of that kind. The Specified properties let XmlSerializer omit unset nullable values, and
 * instances sort by ID.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TallaTor
{
    /// <summary>
    /// Save user customization state in the toolbar item object model
    /// </summary>
    [Serializable]
    public class ToolItemCustomizationSettings : IComparable<ToolItemCustomizationSettings>
    {
        /// <summary>
        /// Override values: null means the aspect has not been set. XmlSerializer leaves a null
        /// string out of its output, so the string overrides need no Specified companion.
        /// </summary>
        private string m_szCommandName = null;
        /// <summary>
        /// Key used by CompareTo and by every default lookup. It stays -1 until assigned, so an
        /// override set before ID is assigned looks up the item with ID -1.
        /// </summary>
        private long m_nID = -1;
        private string m_szToolTipText = null;
        private string m_szHelpContext = null;
        private string m_szHelpFile = null;

        // For image buttons
        private double? m_dIconSize = null;
        private string m_szIconFileName = null;
        private string m_szFont = null;

        // For label button
        private double? m_dFontSize = null;
        private string m_szFontStyle = null;
        private string m_szFontWeight = null;
        private string m_szFontColor = null;
        /// <summary>
        /// Default fields have no initializer and so start null. Each is filled by its override
        /// setter from the live item, or directly through its internal property, and once non-null
        /// no setter replaces it.
        /// </summary>
        private string m_szDefaultText;
        private string m_szDefaultToolTipText;
        private string m_szDefaultHelpContext;
        private string m_szDefaultHelpFile;
        private ImageSource m_DefaultIcon;
        private Double? m_dDefaultIconSize;
        private FontFamily m_DefaultFont;
        private FontStyle? m_DefaultFontStyle;
        private FontWeight? m_DefaultFontWeight;
        private Color? m_DefaultFontColor;
        private Double? m_dDefaultFontSize;
        private ToolBarItemDisplayStyle? m_Appearence = null;
        private ToolBarItemDisplayStyle? m_DefaultAppearence;
        private TextImageRelation? m_Relation = null;
        private TextImageRelation? m_DefaultRelation;

        // for comboboxes
        private Double? m_dComboBoxLength = null;
        private double? m_dDropDownHeight = null;
        private Double? m_dDefaultComboBoxLength;
        private double? m_dDefaultDropDownHeight;

        // for textboxes
        private double? m_dTextBoxLength = null;
        private double? m_dDefaultTextBoxLength;

        // For sliders
        private bool? m_bIsSelectionRangeEnabled = null;
        private double? m_dSelectionStart = null;
        private double? m_dSelectionEnd = null;
        private double? m_dTickFrequency;
        private double? m_dExpandedLength;
        private double? m_dSliderLength;
        private TickPlacement? m_nTickPlacement = null;
        private bool? m_bDefaultIsSelectionRangeEnabled;
        private double? m_dDefaultSelectionStart;
        private double? m_dDefaultSelectionEnd;
        private double? m_dDefaultTickFrequency;
        private double? m_dDefaultExpandedLength;
        private double? m_dDefaultSliderLength;
        private TickPlacement? m_nDefaultTickPlacement;

        #region constructor..
        // Constructor
        public ToolItemCustomizationSettings ()
        {
        }
        #endregion

        #region IComparable implementation
        /// <summary>
        /// Orders by ID alone, ascending. Two settings with the same ID compare as 0 whatever their
        /// overrides hold, so sorting cannot tell them apart.
        /// </summary>
        public int CompareTo(ToolItemCustomizationSettings settings)
        {
            return m_nID.CompareTo(settings.ID);
        }
        #endregion

        #region public properties
        /// <summary>
        /// Among the public read/write properties, only this one is a plain assignment. Set it
        /// before the others so their default lookups target the right item.
        /// </summary>
        public long ID
        {
            get
            {
                return m_nID;
            }

            set
            {
                m_nID = value;
            }
        }

        public string CommandName
        {
            get
            {
                return m_szCommandName;
            }

            // Pattern shared by the override setters: ignore an unchanged value, store the new
            // one, then fill the default only if it is still null and the manager finds an item
            // for ID. This one captures the item's Text into DefaultText, so the first
            // command-name change records the text the item showed at that moment.
            set
            {
                // String == compares by value, and null equals null. Assigning null to an unset
                // property does nothing, while clearing a set value continues to the lookup.
                if (m_szCommandName == value)
                    return;

                m_szCommandName = value;

                FlexToolBarBaseButton item = null;
                // The default check runs after the store. When GetToolItem returns false,
                // DefaultText stays null and the next changed value tries the lookup again.
                if (this.DefaultText == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultText = item.Text;

            }
        }

        public string ToolTipText
        {
            get
            {
                return m_szToolTipText;
            }

            // Captures the item's ToolTipText as the default. Setting the override back to null
            // still stores null and can still trigger the capture if no default was recorded yet.
            set
            {
                if (m_szToolTipText == value)
                    return;

                m_szToolTipText = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultToolTipText == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultToolTipText = item.ToolTipText;
            }
        }

        public string HelpContext
        {
            get
            {
                return m_szHelpContext;
            }

            // Captures item.HelpContext into DefaultHelpContext on the first change made while
            // that default is null.
            set
            {
                if (m_szHelpContext == value)
                    return;

                m_szHelpContext = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultHelpContext == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultHelpContext = item.HelpContext;
            }
        }

        public string HelpFile
        {
            get
            {
                return m_szHelpFile;
            }

            // Same pattern for the help file. A failed lookup leaves DefaultHelpFile null for a
            // retry on the next change.
            set
            {
                if (m_szHelpFile == value)
                    return;

                m_szHelpFile = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultHelpFile == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultHelpFile = item.HelpFile;
            }
        }

        public double? IconSize
        {
            get
            {
                return m_dIconSize;
            }

            // Example: with IconSize and DefaultIconSize null and the item for ID 7 at size 16,
            // setting 24 stores 24 and records 16 as the default. A later set to 32 stores 32 and
            // keeps 16, since the default is no longer null.
            set
            {
                FlexToolBarBaseButton item = null;
                // Lifted double? equality: null equals null and a number never equals null. NaN
                // never equals itself, so assigning NaN twice passes this check both times.
                if (m_dIconSize == value)
                    return;
                m_dIconSize = value;
                if (this.DefaultIconSize == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultIconSize = item.IconSize;
            }
        }

        /// <summary>
        /// XmlSerializer reads this flag to decide whether to write IconSize, so a null size is
        /// left out of the XML. XmlIgnore keeps the flag itself out of the output.
        /// </summary>
        [XmlIgnore]
        public bool IconSizeSpecified
        {
            get
            {
                return this.IconSize != null;
            }
        }

        public string IconFileName
        {
            get
            {
                return m_szIconFileName;
            }

            // The override is a file name string, but the default captured is the item's Icon
            // image and the null check is on DefaultIcon. The file name is therefore never kept as
            // a default.
            set
            {
                if (m_szIconFileName == value)
                    return;

                m_szIconFileName = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultIcon == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultIcon = item.Icon;
            }
        }

        public double? FontSize
        {
            get
            {
                return m_dFontSize;
            }

            // Follows the IconSize pattern: the item's FontSize becomes DefaultFontSize, and
            // FontSizeSpecified below hides the override from the XML while it is null.
            set
            {
                FlexToolBarBaseButton item = null;
                if (m_dFontSize == value)
                    return;
                m_dFontSize = value;
                if (this.DefaultFontSize == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultFontSize = item.FontSize;
            }
        }

        [XmlIgnore]
        public bool FontSizeSpecified
        {
            get
            {
                return this.FontSize != null;
            }
        }

        public string Font
        {
            get
            {
                return m_szFont;
            }

            // The override is a string, while the captured default is the item's FontFamily, so
            // the override and its default are held in different types.
            set
            {
                if (m_szFont == value)
                    return;

                m_szFont = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultFont == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultFont = item.Font;
            }
        }

        public string FontStyle
        {
            get
            {
                return m_szFontStyle;
            }

            // Like Font, FontStyle and FontWeight store strings but record the item's typed
            // FontStyle and FontWeight as nullable defaults.
            set
            {
                if (m_szFontStyle == value)
                    return;

                m_szFontStyle = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultFontStyle == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultFontStyle = item.FontStyle;
            }
        }


        public string FontWeight
        {
            get
            {
                return m_szFontWeight;
            }

            set
            {
                if (m_szFontWeight == value)
                    return;

                m_szFontWeight = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultFontWeight == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultFontWeight = item.FontWeight;
            }
        }

        public string FontColor
        {
            get
            {
                return m_szFontColor;
            }

            // Stores a string but captures the item's FontColor into the Color? default.
            set
            {
                if (m_szFontColor == value)
                    return;

                m_szFontColor = value;

                FlexToolBarBaseButton item = null;
                if (this.DefaultFontColor == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultFontColor = item.FontColor;
            }
        }

        public ToolBarItemDisplayStyle? Appearence
        {
            get
            {
                return m_Appearence;
            }

            // Enum override. Unlike the string ones, it needs a Specified companion so
            // XmlSerializer can skip it while null.
            set
            {
                FlexToolBarBaseButton item = null;
                if (m_Appearence == value)
                    return;
                m_Appearence = value;
                if (this.DefaultAppearence == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultAppearence = item.Appearence;
            }
        }

        [XmlIgnore]
        public bool AppearenceSpecified
        {
            get
            {
                return this.Appearence != null;
            }
        }

        public TextImageRelation? Relation
        {
            get
            {
                return m_Relation;
            }

            // Captures item.Relation into DefaultRelation under the same null check as the other
            // defaults.
            set
            {
                FlexToolBarBaseButton item = null;
                if (m_Relation == value)
                    return;
                m_Relation = value;
                if (this.DefaultRelation == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item))
                        this.DefaultRelation = item.Relation;
            }
        }

        [XmlIgnore]
        public bool RelationSpecified
        {
            get
            {
                return this.Relation != null;
            }
        }

        public Double? ComboBoxLength
        {
            get
            {
                return m_dComboBoxLength;
            }

            // Besides a successful lookup, the item must be a FlexToolBarComboBox. For any other
            // item type the default stays null, and every later change repeats the lookup.
            set
            {
                FlexToolBarComboBox combo = null;
                FlexToolBarBaseButton item = null;
                if (m_dComboBoxLength == value)
                    return;
                m_dComboBoxLength = value;
                if (this.DefaultComboBoxLength == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarComboBox)
                    {
                        combo = item as FlexToolBarComboBox;
                        this.DefaultComboBoxLength = combo.ComboBoxLength;
                    }
            }
        }

        [XmlIgnore]
        public bool ComboBoxLengthSpecified
        {
            get
            {
                return this.ComboBoxLength != null;
            }
        }

        public double? DropDownHeight
        {
            get
            {
                return m_dDropDownHeight;
            }

            // Shares the combo box type check, but its default is tracked separately. One default
            // can be captured while the other is still null.
            set
            {
                FlexToolBarComboBox combo = null;
                FlexToolBarBaseButton item = null;
                if (m_dDropDownHeight == value)
                    return;
                m_dDropDownHeight = value;
                if (this.DefaultDropDownHeight == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarComboBox)
                    {
                        combo = item as FlexToolBarComboBox;
                        this.DefaultDropDownHeight = combo.DropDownHeight;
                    }
            }
        }

        [XmlIgnore]
        public bool DropDownHeightSpecified
        {
            get
            {
                return this.DropDownHeight != null;
            }
        }

        public double? TextBoxLength
        {
            get
            {
                return m_dTextBoxLength;
            }

            // The default is captured only from a FlexToolBarTextBox, through the same type check
            // used for the combo box values.
            set
            {
                FlexToolBarTextBox textbox = null;
                FlexToolBarBaseButton item = null;
                if (m_dTextBoxLength == value)
                    return;
                m_dTextBoxLength = value;
                if (this.DefaultTextBoxLength == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarTextBox)
                    {
                        textbox = item as FlexToolBarTextBox;
                        this.DefaultTextBoxLength = textbox.TextBoxLength;
                    }
            }
        }

        [XmlIgnore]
        public bool TextBoxLengthSpecified
        {
            get
            {
                return this.TextBoxLength != null;
            }
        }

        public bool? IsSelectionRangeEnabled
        {
            get
            {
                return m_bIsSelectionRangeEnabled;
            }

            // bool? has three states. Null means no override, and both false and true count as
            // set, so switching between them triggers the default capture like the numeric values.
            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_bIsSelectionRangeEnabled == value)
                    return;
                m_bIsSelectionRangeEnabled = value;
                if (this.DefaultIsSelectionRangeEnabled == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultIsSelectionRangeEnabled = slider.IsSelectionRangeEnabled;
                    }
            }
        }

        [XmlIgnore]
        public bool IsSelectionRangeEnabledSpecified
        {
            get
            {
                return this.IsSelectionRangeEnabled != null;
            }
        }

        public double? SelectionStart
        {
            get
            {
                return m_dSelectionStart;
            }

            // Selection start and end are stored independently. Neither setter compares its value
            // with the other one or with the slider's range.
            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_dSelectionStart == value)
                    return;
                m_dSelectionStart = value;
                if (this.DefaultSelectionStart == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultSelectionStart = slider.SelectionStart;
                    }
            }
        }

        [XmlIgnore]
        public bool SelectionStartSpecified
        {
            get
            {
                return this.SelectionStart != null;
            }
        }

        public double? SelectionEnd
        {
            get
            {
                return m_dSelectionEnd;
            }

            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_dSelectionEnd == value)
                    return;
                m_dSelectionEnd = value;
                if (this.DefaultSelectionEnd == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultSelectionEnd = slider.SelectionEnd;
                    }
            }
        }

        [XmlIgnore]
        public bool SelectionEndSpecified
        {
            get
            {
                return this.SelectionEnd != null;
            }
        }

        /// <summary>
        /// TickFrequency, ExpandedLength and SliderLength follow the SelectionStart pattern, each
        /// with its own slider default.
        /// </summary>
        public double? TickFrequency
        {
            get
            {
                return m_dTickFrequency;
            }

            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_dTickFrequency == value)
                    return;
                m_dTickFrequency = value;
                if (this.DefaultTickFrequency == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultTickFrequency = slider.TickFrequency;
                    }
            }
        }

        [XmlIgnore]
        public bool TickFrequencySpecified
        {
            get
            {
                return this.TickFrequency != null;
            }
        }

        public double? ExpandedLength
        {
            get
            {
                return m_dExpandedLength;
            }

            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_dExpandedLength == value)
                    return;
                m_dExpandedLength = value;
                if (this.DefaultExpandedLength == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultExpandedLength = slider.ExpandedLength;
                    }
            }
        }

        [XmlIgnore]
        public bool ExpandedLengthSpecified
        {
            get
            {
                return this.ExpandedLength != null;
            }
        }

        /// <summary>
        /// Changing SliderLength captures only DefaultSliderLength. ExpandedLength's default is
        /// filled only when that override itself changes.
        /// </summary>
        public double? SliderLength
        {
            get
            {
                return m_dSliderLength;
            }

            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_dSliderLength == value)
                    return;
                m_dSliderLength = value;
                if (this.DefaultSliderLength == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultSliderLength = slider.SliderLength;
                    }
            }
        }

        [XmlIgnore]
        public bool SliderLengthSpecified
        {
            get
            {
                return this.SliderLength != null;
            }
        }

        /// <summary>
        /// The property shares its name with the TickPlacement enum. Both the stored value and the
        /// captured default are nullable values of that enum.
        /// </summary>
        public TickPlacement? TickPlacement
        {
            get
            {
                return m_nTickPlacement;
            }

            set
            {
                FlexToolBarSlider slider = null;
                FlexToolBarBaseButton item = null;
                if (m_nTickPlacement == value)
                    return;
                m_nTickPlacement = value;
                if (this.DefaultTickPlacement == null)
                    if (TorsaVoToolItemManager.GetToolItem(this.ID, out item) && item is FlexToolBarSlider)
                    {
                        slider = item as FlexToolBarSlider;
                        this.DefaultTickPlacement = slider.TickPlacement;
                    }
            }
        }

        /// <summary>
        /// With every Specified flag false and every string null, as in a newly built instance,
        /// only the ID is written.
        /// </summary>
        [XmlIgnore]
        public bool TickPlacementSpecified
        {
            get
            {
                return this.TickPlacement != null;
            }
        }
        #endregion

        #region internal properties
        /// <summary>
        /// Internal defaults are plain get/set over the Default fields, and XmlSerializer handles
        /// only public members, so these are not saved. When loaded values are assigned through the
        /// public setters, those setters repeat the lookups and can fill the defaults again.
        /// </summary>
        internal string DefaultText
        {
            get
            {
                return m_szDefaultText;
            }

            set
            {
                m_szDefaultText = value;
            }
        }

        internal string DefaultToolTipText
        {
            get
            {
                return m_szDefaultToolTipText;
            }

            set
            {
                m_szDefaultToolTipText = value;
            }
        }

        internal string DefaultHelpContext
        {
            get
            {
                return m_szDefaultHelpContext;
            }

            set
            {
                m_szDefaultHelpContext = value;
            }
        }

        internal string DefaultHelpFile
        {
            get
            {
                return m_szDefaultHelpFile;
            }

            set
            {
                m_szDefaultHelpFile = value;
            }
        }

        // For image buttons
        internal ImageSource DefaultIcon
        {
            get
            {
                return m_DefaultIcon;
            }

            set
            {
                m_DefaultIcon = value;
            }
        }

        internal double? DefaultIconSize
        {
            get
            {
                return m_dDefaultIconSize;
            }

            set
            {
                m_dDefaultIconSize = value;
            }
        }

        /// <summary>
        /// Holds a FontFamily object, not the string form used by Font. A non-null value assigned
        /// here first stops the Font setter from capturing the item's own font.
        /// </summary>
        internal FontFamily DefaultFont
        {
            get
            {
                return m_DefaultFont;
            }

            set
            {
                m_DefaultFont = value;
            }
        }

        internal FontStyle? DefaultFontStyle
        {
            get
            {
                return m_DefaultFontStyle;
            }

            set
            {
                m_DefaultFontStyle = value;
            }
        }

        internal FontWeight? DefaultFontWeight
        {
            get
            {
                return m_DefaultFontWeight;
            }

            set
            {
                m_DefaultFontWeight = value;
            }
        }

        /// <summary>
        /// Null here means no color has been captured yet, not a particular color.
        /// </summary>
        internal Color? DefaultFontColor
        {
            get
            {
                return m_DefaultFontColor;
            }

            set
            {
                m_DefaultFontColor = value;
            }
        }

        internal Double? DefaultFontSize
        {
            get
            {
                return m_dDefaultFontSize;
            }

            set
            {
                m_dDefaultFontSize = value;
            }
        }

        // For label buttons
        internal ToolBarItemDisplayStyle? DefaultAppearence
        {
            get
            {
                return m_DefaultAppearence;
            }

            set
            {
                m_DefaultAppearence = value;
            }
        }

        /// <summary>
        /// Filled only from item.Relation by the Relation setter, or by internal code assigning it
        /// directly.
        /// </summary>
        internal TextImageRelation? DefaultRelation
        {
            get
            {
                return m_DefaultRelation;
            }

            set
            {
                m_DefaultRelation = value;
            }

        }

        // for comboboxes
        internal Double? DefaultComboBoxLength
        {
            get
            {
                return m_dDefaultComboBoxLength;
            }

            set
            {
                m_dDefaultComboBoxLength = value;
            }
        }

        /// <summary>
        /// Filled only when the item found is a FlexToolBarComboBox, and stays null for other item
        /// kinds.
        /// </summary>
        internal Double? DefaultDropDownHeight
        {
            get
            {
                return m_dDefaultDropDownHeight;
            }

            set
            {
                m_dDefaultDropDownHeight = value;
            }
        }

        // for textboxes
        internal Double? DefaultTextBoxLength
        {
            get
            {
                return m_dDefaultTextBoxLength;
            }

            set
            {
                m_dDefaultTextBoxLength = value;
            }
        }

        // For sliders
        internal bool? DefaultIsSelectionRangeEnabled
        {
            get
            {
                return m_bDefaultIsSelectionRangeEnabled;
            }

            set
            {
                m_bDefaultIsSelectionRangeEnabled = value;
            }
        }

        /// <summary>
        /// Slider defaults: each stays null until its own override changes while a
        /// FlexToolBarSlider is found for ID.
        /// </summary>
        internal double? DefaultSelectionStart
        {
            get
            {
                return m_dDefaultSelectionStart;
            }
            set
            {
                m_dDefaultSelectionStart = value;
            }
        }

        internal double? DefaultSelectionEnd
        {
            get
            {
                return m_dDefaultSelectionEnd;
            }
            set
            {
                m_dDefaultSelectionEnd = value;
            }
        }

        internal double? DefaultTickFrequency
        {
            get
            {
                return m_dDefaultTickFrequency;
            }
            set
            {
                m_dDefaultTickFrequency = value;
            }
        }

        internal double? DefaultExpandedLength
        {
            get
            {
                return m_dDefaultExpandedLength;
            }
            set
            {
                m_dDefaultExpandedLength = value;
            }
        }

        internal double? DefaultSliderLength
        {
            get
            {
                return m_dDefaultSliderLength;
            }
            set
            {
                m_dDefaultSliderLength = value;
            }
        }

        /// <summary>
        /// Assigning null here from internal code makes the next TickPlacement change capture the
        /// slider's value again.
        /// </summary>
        internal TickPlacement? DefaultTickPlacement
        {
            get
            {
                return m_nDefaultTickPlacement;
            }
            set
            {
                m_nDefaultTickPlacement = value;
            }
        }
        #endregion
    }
}
