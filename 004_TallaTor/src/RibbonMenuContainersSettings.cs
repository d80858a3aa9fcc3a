/*
 * Holds the ribbon menu's tab and category font settings as XML-serializable strings and nullable
 * sizes, with defaults taken from SystemManager.FlexParameters when an instance is created. Colors
 * are stored by name, and each has a matching brush built from that name: first in the
 * constructor, then whenever the color setter receives a different name. The brushes and the
 * Specified flags are kept out of the XML. Instances compare only by their inherited
 * ContainerType.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace TallaTor
{
    [Serializable]
    public class RibbonMenuContainersSettings : ToolItemContainersSettings
    {
        #region Construction
        public RibbonMenuContainersSettings()
        {
            // Field initializers run before this body, so the two color names already hold the
            // defaults that GetNameByColor produced. Here they are turned back into colors for the
            // brushes.
            m_TabFontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(m_szTabFontColor));
            m_CategoryFontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(m_szCategoryFontColor));
        }
        #endregion

        #region Data Members
        /// <summary>
        /// Font family, style and weight are kept in their ToString form. The nullable sizes let
        /// null stand for "not set".
        /// </summary>
        private string m_TabFont = SystemManager.FlexParameters.ToolItemFont.ToString();
        private string m_TabFontStyle = SystemManager.FlexParameters.ToolItemFontStyle.ToString();
        private string m_TabFontWeight = SystemManager.FlexParameters.ToolItemFontWeight.ToString();
        private string m_szTabFontColor = TallaTorUtil.GetNameByColor(SystemManager.FlexParameters.ToolItemFontColor);
        private double? m_dTabFontSize = SystemManager.FlexParameters.ToolItemFontSize;
        private double? m_dTabIconSize = SystemManager.FlexParameters.ToolItemIconSize;
        private Brush m_TabFontBrush;
        private string m_CategoryFont = SystemManager.FlexParameters.RibbonCategoryFont.ToString();
        private string m_CategoryFontStyle = SystemManager.FlexParameters.RibbonCategoryFontStyle.ToString();
        private string m_CategoryFontWeight = SystemManager.FlexParameters.RibbonCategoryFontWeight.ToString();
        private string m_szCategoryFontColor = TallaTorUtil.GetNameByColor(SystemManager.FlexParameters.RibbonCategoryFontColor);
        private double? m_dCategoryFontSize = SystemManager.FlexParameters.RibbonCategoryFontSize;
        private Brush m_CategoryFontBrush;
        #endregion

        #region Methods
        /// <summary>
        /// Only ContainerType is compared, so two settings with different fonts but the same type
        /// compare as equal.
        /// </summary>
        public int CompareTo(RibbonMenuContainersSettings settings)
        {
            return ContainerType.CompareTo(settings.ContainerType);
        }
        #endregion

        #region Properties
        public double? TabIconSize
        {
            get { return m_dTabIconSize; }
            set { m_dTabIconSize = value; }
        }

        /// <summary>
        /// Under the XmlSerializer convention, a bool property named after a member plus
        /// "Specified" decides whether that member is written. A null TabIconSize is therefore left
        /// out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool TabIconSizeSpecified
        {
            get { return TabIconSize != null; }
        }
        public double? TabFontSize
        {
            get { return m_dTabFontSize; }
            set { m_dTabFontSize = value; }
        }

        /// <summary>
        /// The same convention applies here, so a null TabFontSize is omitted.
        /// </summary>
        [XmlIgnore]
        public bool TabFontSizeSpecified
        {
            get { return TabFontSize != null; }
        }
        public string TabFont
        {
            get { return m_TabFont; }
            set { m_TabFont = value; }
        }
        public string TabFontStyle
        {
            get { return m_TabFontStyle; }
            set { m_TabFontStyle = value; }
        }
        public string TabFontWeight
        {
            get { return m_TabFontWeight; }
            set { m_TabFontWeight = value; }
        }
        public string TabFontColor
        {
            get { return m_szTabFontColor; }
            set
            {
                // The brush is rebuilt only when the name changes. The initial default never
                // passes through this setter, so the constructor builds TabFontBrush for it.
                if (m_szTabFontColor == value) return;
                m_szTabFontColor = value;
                TabFontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(m_szTabFontColor));
            }
        }
        /// <summary>
        /// The brush isn't serialized. On load, the TabFontColor setter rebuilds it when the stored
        /// name differs from the default. Assigning the brush directly leaves TabFontColor
        /// unchanged, so the two can then differ.
        /// </summary>
        [XmlIgnore]
        public Brush TabFontBrush
        {
            get { return m_TabFontBrush; }
            set { m_TabFontBrush = value; }
        }

        public double? CategoryFontSize
        {
            get { return m_dCategoryFontSize; }
            set { m_dCategoryFontSize = value; }
        }

        /// <summary>
        /// A null CategoryFontSize is omitted from the XML by the same Specified convention.
        /// </summary>
        [XmlIgnore]
        public bool CategoryFontSizeSpecified
        {
            get { return CategoryFontSize != null; }
        }
        public string CategoryFont
        {
            get { return m_CategoryFont; }
            set { m_CategoryFont = value; }
        }
        public string CategoryFontStyle
        {
            get { return m_CategoryFontStyle; }
            set { m_CategoryFontStyle = value; }
        }
        public string CategoryFontWeight
        {
            get { return m_CategoryFontWeight; }
            set { m_CategoryFontWeight = value; }
        }
        public string CategoryFontColor
        {
            get { return m_szCategoryFontColor; }
            set
            {
                // The rule for the tab color applies here too: the constructor builds
                // CategoryFontBrush for the initial default.
                if (m_szCategoryFontColor == value) return;
                m_szCategoryFontColor = value;
                CategoryFontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(m_szCategoryFontColor));
            }
        }
        /// <summary>
        /// Like TabFontBrush, this is rebuilt from CategoryFontColor on load and can be made to
        /// differ from it by a direct assignment.
        /// </summary>
        [XmlIgnore]
        public Brush CategoryFontBrush
        {
            get { return m_CategoryFontBrush; }
            set { m_CategoryFontBrush = value; }
        }
        #endregion
    }
}
