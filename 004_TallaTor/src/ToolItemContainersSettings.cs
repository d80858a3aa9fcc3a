/*
 * Base XML-serializable settings for tool-item containers: container type, icon size, font family,
 * style, weight, size and colour, plus an ApplyToAll flag. Defaults come from
 * SystemManager.FlexParameters. The XmlInclude attributes let XmlSerializer read and write the
 * three listed derived types through this base type. Instances sort by ContainerType, and
 * FontBrush is kept in step with the FontColor name.
 */
using System;
using System.Windows;

using System.Windows.Media;

using System.Xml.Serialization;



namespace TallaTor
{
    [Serializable]
    [XmlInclude(typeof(MenuContainersSettings))]
    [XmlInclude(typeof(RibbonMenuContainersSettings))]
    [XmlInclude(typeof(ToolBarContainersSettings))]
    public class ToolItemContainersSettings: IComparable<ToolItemContainersSettings>
    {

        /// <summary>
        /// Field initializers run before this body, so m_szFontColor already holds the default
        /// colour name.
        /// </summary>
        public ToolItemContainersSettings()
        {
            FontBrush=new SolidColorBrush( TallaTorUtil.GetColorByName( m_szFontColor ) );
        }


        /// <summary>
        /// Orders only by ContainerType's enum order; equal types compare as 0, and a null argument
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo( ToolItemContainersSettings settings)
        {
            return m_nContainerType.CompareTo(settings.ContainerType );
        }



        /// <summary>
        /// New settings default to the TOOLBAR container type.
        /// </summary>
        private ContainerType m_nContainerType=ContainerType.TOOLBAR;
        public ContainerType ContainerType
        {
            get
            {
                return m_nContainerType;
            }
            set
            {
                m_nContainerType=value;
            }
        }



        private double? m_dIconSize =TallaTor.SystemManager.FlexParameters.ToolItemIconSize;

        public double? IconSize
        {
            get
            {
                return m_dIconSize;
            }
            set
            {
                m_dIconSize=value;
            }
        }

        /// <summary>
        /// Follows XmlSerializer's Specified pattern: when IconSize is null, the element is omitted
        /// from the XML.
        /// </summary>
        [XmlIgnore]
        public bool IconSizeSpecified
        {
            get
            {
                return IconSize.HasValue;
            }

        }



        private double? m_dFontSize = TallaTor.SystemManager.FlexParameters.ToolItemFontSize;        

        public double? FontSize
        {
            get
            {
                return m_dFontSize;
            }
            set
            {
                m_dFontSize=value;
            }
        }

        [XmlIgnore]
        public bool FontSizeSpecified
        {
            get
            {
                return FontSize.HasValue;
            }

        }


        /// <summary>
        /// False unless set.
        /// </summary>
        private bool m_bApplyToAll;

        public bool ApplyToAll
        {
            get
            {
                return m_bApplyToAll;
            }
            set
            {
                m_bApplyToAll=value;
            }
        }

        /// <summary>
        /// Font, style and weight are stored as ToString text, so they serialize as plain strings.
        /// </summary>
        private string m_szFont = TallaTor.SystemManager.FlexParameters.ToolItemFont.ToString();

        public string Font
        {
            get
            {
                return m_szFont;
            }
            set
            {
                m_szFont=value;
            }
        }


        private string m_szFontStyle = TallaTor.SystemManager.FlexParameters.ToolItemFontStyle.ToString();

        public string FontStyle
        {
            get
            {
                return m_szFontStyle;
            }
            set
            {
                m_szFontStyle=value;
            }
        }

        private string m_szFontWeight = TallaTor.SystemManager.FlexParameters.ToolItemFontWeight.ToString();

        public string FontWeight
        {
            get
            {
                return m_szFontWeight;
            }
            set
            {
                m_szFontWeight=value;
            }
        }

        private string m_szFontColor =
                        TallaTorUtil.GetNameByColor( TallaTor.SystemManager.FlexParameters.ToolItemFontColor);

        public string FontColor
        {
            get
            {
                return m_szFontColor;
            }
            set
            {
                // FontBrush is rebuilt only when the colour name changes. The constructor builds
                // the brush for the default colour.
                if (m_szFontColor==value)
                    return;
                m_szFontColor=value;

                FontBrush=new SolidColorBrush( TallaTorUtil.GetColorByName( m_szFontColor ) );
            }
        }


        private System.Windows.Media.Brush m_FontBrush;
        /// <summary>
        /// Not serialized; FontColor rebuilds it. Setting it directly leaves FontColor unchanged,
        /// so the two can then differ.
        /// </summary>
        [XmlIgnore]
        public Brush FontBrush
        {
            get
            {
                return m_FontBrush;
            }
            set
            {
                m_FontBrush=value;
            }
        }

    }
}
