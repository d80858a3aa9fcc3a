/*
 * Serializable record of a category's ID, text, font settings and alignment. Its font defaults are
 * copied from SystemManager.FlexParameters when an instance is created, so later changes to those
 * parameters do not reach existing instances. The font face, style, weight and colour are kept as
 * strings, and the colour also drives a brush that is not serialized. CompareTo sorts instances by
 * ascending ID.
 */
using System;






using System.Windows;

using System.Windows.Media;



namespace TallaTor.ToolContainerCustomizationSettings
{
    [Serializable()]

    public class CategoryCustomizationSettings : IComparable<CategoryCustomizationSettings>
    {
        /// <summary>
        /// Starts at -1; CompareTo sorts by this value, for example 3 before 7, and equal IDs
        /// compare as 0.
        /// </summary>
        private Int64 m_nID = -1;
        private String m_szText = String.Empty;
        private double? m_dFontSize = SystemManager.FlexParameters.ToolItemFontSize;
        /// <summary>
        /// XmlSerializer's Specified convention: the FontSize element is written only while
        /// FontSize is non-null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool FontSizeSpecified
        {
            get { return this.FontSize != null; }
        }
        private string m_szFont = SystemManager.FlexParameters.ToolItemFont.ToString();
        /// <summary>
        /// Note that FontStyle starts from the font style value.
        /// </summary>
        private string m_szFontStyle = SystemManager.FlexParameters.ToolItemFontStyle.ToString();
        private string m_szFontWeight = SystemManager.FlexParameters.ToolItemFontWeight.ToString();
        /// <summary>
        /// The default colour is stored by name only; m_FontBrush stays null until FontColor is set
        /// to a different name.
        /// </summary>
        private string m_szFontColor = TallaTorUtil.GetNameByColor(SystemManager.FlexParameters.ToolItemFontColor);
        private Brush m_FontBrush;
        private ALIGNMENT? m_Alignment = ALIGNMENT.UNDEFINED;
        public int CompareTo(CategoryCustomizationSettings settings)
        {
            return (this.m_nID.CompareTo(settings.ID));
        }

        public System.Int64 ID
        {
            get
            {
                return this.m_nID;
            }
            set
            {
                this.m_nID = value;
            }
        }
        public string Text
        {
            get
            {
                return this.m_szText;
            }
            set
            {
                this.m_szText = value;
            }
        }
        public double? FontSize
        {
            get
            {
                return this.m_dFontSize;
            }
            set
            {
                this.m_dFontSize = value;
            }
        }
        public string Font
        {
            get
            {
                return this.m_szFont;
            }
            set
            {
                this.m_szFont = value;
            }
        }
        public string FontStyle
        {
            get
            {
                return this.m_szFontStyle;
            }
            set
            {
                this.m_szFontStyle = value;
            }
        }
        public string FontWeight
        {
            get
            {
                return this.m_szFontWeight;
            }
            set
            {
                this.m_szFontWeight = value;
            }
        }
        public string FontColor
        {
            get
            {
                return this.m_szFontColor;
            }
            set
            {
                // Assigning the name already held returns early without building a brush, so a
                // settings object that keeps the default colour name still has a null FontBrush.
                if (this.m_szFontColor == value)
                    return;
                this.m_szFontColor = value;
                this.FontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(this.m_szFontColor));
            }
        }
        /// <summary>
        /// Not serialized; after XML deserialization it exists only if the FontColor setter built
        /// it from a changed colour name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public Brush FontBrush
        {
            get
            {
                return this.m_FontBrush;
            }
            set
            {
                this.m_FontBrush = value;
            }
        }
        public ALIGNMENT? Alignment
        {
            get
            {
                return this.m_Alignment;
            }
            set
            {
                this.m_Alignment = value;
            }
        }
    }
}
