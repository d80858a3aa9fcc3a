/*
 * Holds XML-serializable menu settings that add tab-specific icon size, font, style, weight and
 * colour to the inherited tool-item settings. Each starts from SystemManager.FlexParameters. Only
 * the colour name is serialized: TabFontBrush is marked XmlIgnore and is rebuilt from the name.
 * Each Specified property follows XmlSerializer's pattern and makes a null size be left out of the
 * XML.
 */
using System;

using System.Windows;
using System.Windows.Media;

using System.Xml.Serialization;


namespace TallaTor
{
    [Serializable]
    public class MenuContainersSettings:ToolItemContainersSettings
    {
        /// <summary>
        /// The base constructor runs first and builds FontBrush; this body then builds the tab
        /// brush from the default tab colour name.
        /// </summary>
        public MenuContainersSettings()
        {
            TabFontBrush=new SolidColorBrush( TallaTorUtil.GetColorByName( m_szTabFontColor ) );
        }



        /// <summary>
        /// This overload takes the derived type and compares only ContainerType, so two settings
        /// with equal container types compare as 0. A null argument throws NullReferenceException.
        /// </summary>
        public int CompareTo(MenuContainersSettings settings)
        {
            return ContainerType.CompareTo(settings.ContainerType );
        }




        /// <summary>
        /// Nullable so that a size can be absent. TabIconSizeSpecified then reports false and the
        /// value is not written to XML.
        /// </summary>
        private double? m_dTabIconSize = TallaTor.SystemManager.FlexParameters.ToolItemIconSize;

        public double? TabIconSize
        {
            get
            {
                return m_dTabIconSize;
            }
            set
            {
                m_dTabIconSize=value;
            }
        }

        [XmlIgnore]
        public bool TabIconSizeSpecified
        {
            get
            {
                return TabIconSize.HasValue;
            }

        }



        private double? m_dTabFontSize = TallaTor.SystemManager.FlexParameters.ToolItemFontSize;        

        public double? TabFontSize
        {
            get
            {
                return m_dTabFontSize;
            }
            set
            {
                m_dTabFontSize=value;
            }
        }

        [XmlIgnore]
        public bool TabFontSizeSpecified
        {
            get
            {
                return TabFontSize.HasValue;
            }

        }

        /// <summary>
        /// Font, style and weight are kept as their ToString text, so they serialize as plain
        /// strings.
        /// </summary>
        private string m_TabFont = TallaTor.SystemManager.FlexParameters.ToolItemFont.ToString();

        public string TabFont
        {
            get
            {
                return m_TabFont;
            }
            set
            {
                m_TabFont=value;
            }
        }


        private string m_TabFontStyle = TallaTor.SystemManager.FlexParameters.ToolItemFontStyle.ToString();

        public string TabFontStyle
        {
            get
            {
                return m_TabFontStyle;
            }
            set
            {
                m_TabFontStyle=value;
            }
        }

        private string m_TabFontWeight = TallaTor.SystemManager.FlexParameters.ToolItemFontWeight.ToString();

        public string TabFontWeight
        {
            get
            {
                return m_TabFontWeight;
            }
            set
            {
                m_TabFontWeight=value;
            }
        }

        private string m_szTabFontColor =
                        TallaTorUtil.GetNameByColor( TallaTor.SystemManager.FlexParameters.ToolItemFontColor);

        public string TabFontColor
        {
            get
            {
                return m_szTabFontColor;
            }
            set
            {
                // As with FontColor, the constructor builds TabFontBrush for the default colour.
                if (m_szTabFontColor==value)
                    return;
                m_szTabFontColor=value;

                TabFontBrush=new SolidColorBrush( TallaTorUtil.GetColorByName( m_szTabFontColor ) );
            }
        }


        private System.Windows.Media.Brush m_TabFontBrush;
        /// <summary>
        /// Not serialized; it is derived from TabFontColor. Assigning it directly does not change
        /// the colour name.
        /// </summary>
        [XmlIgnore]
        public Brush TabFontBrush
        {
            get
            {
                return m_TabFontBrush;
            }
            set
            {
                m_TabFontBrush=value;
            }
        }


    }
}
