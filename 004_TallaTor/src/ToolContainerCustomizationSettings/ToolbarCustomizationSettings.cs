namespace TallaTor.ToolContainerCustomizationSettings
{
        using System;
        using System.Windows.Media;
        using System.Xml.Serialization;
        using TallaTor.SystemManager;

        /// <summary>
        /// Represents custom settings to your tool item.
        /// <para>Note: This class implements IComparable and, therefore,
        /// allows settings objects to be compared by their ID.</para>
        /// </summary>
        [Serializable]
        public class ToolBarCustomizationSettings : IComparable<ToolBarCustomizationSettings>
        {
                private Brush m_FontBrush;
                /// <summary>
                /// ID starts at -1, so CompareTo sorts a settings object whose ID was never
                /// assigned before any item given a non-negative ID.
                /// </summary>
                private long m_nID = -1;
                private string m_szFont = FlexParameters.ToolItemFont.ToString();
                private string m_szFontStyle = FlexParameters.ToolItemFontStyle.ToString();
                private string m_szFontWeight = FlexParameters.ToolItemFontWeight.ToString();
                /// <summary>
                /// The initial color is kept as a name because the name is the form that gets
                /// persisted. m_FontBrush still starts null, since this initializer does not run
                /// the FontColor setter.
                /// </summary>
                private string m_szFontColor = TallaTorUtil.GetNameByColor(FlexParameters.ToolItemFontColor);
                /// <summary>
                /// The font size is nullable so XmlSerializer can leave it out. FontSizeSpecified
                /// tells the serializer whether it has a value.
                /// </summary>
                private double? m_dFontSize = FlexParameters.ToolItemFontSize;
                private string m_szText = string.Empty;

                /// <summary>
                /// Constructs a new tool settings object.
                /// </summary>
                public ToolBarCustomizationSettings() { }

                /// <summary>
                /// Compares one instance of <see cref="ToolBarCustomizationSettings" />
                /// with another one passed as a parameter.
                /// </summary>
                /// <param name="settings">
                /// Another instance of <see cref="ToolBarCustomizationSettings"/> to compare with.
                /// </param>
                /// <returns>
                /// If this instance is less, equal or greater than another instance passed
                /// as the parameter of this method.
                /// </returns>
                /// <see cref="System.IComparable" />
                public int CompareTo(ToolBarCustomizationSettings settings) { return m_nID.CompareTo(settings.ID); }

                /// <summary>
                /// Gets or sets the tool item's ID.
                /// </summary>
                public long ID
                {
                        get { return m_nID; }
                        set { m_nID = value; }
                }

                /// <summary>
                /// Gets or sets the tool item's caption.
                /// </summary>
                public string Text
                {
                        get { return m_szText; }
                        set { m_szText = value; }
                }

                /// <summary>
                /// Gets or sets the tool item's font size. It may have a null value.
                /// </summary>
                public double? FontSize
                {
                        get { return m_dFontSize; }
                        set { m_dFontSize = value; }
                }

                /// <summary>
                /// Gets a value to indicate whether it's necessary to serialize
                /// the <see cref="FontSize"/> property.
                /// </summary>
                /// <remarks>Required by XmlSerializer.</remarks>
                [XmlIgnore]
                public bool FontSizeSpecified { get { return FontSize.HasValue; } }

                /// <summary>
                /// Gets or sets the name of your tool item's font.
                /// </summary>
                public string Font
                {
                        get { return m_szFont; }
                        set { m_szFont = value; }
                }

                /// <summary>
                /// Gets or sets your tool item's font style.
                /// </summary>
                public string FontStyle
                {
                        get { return m_szFontStyle; }
                        set { m_szFontStyle = value; }
                }

                /// <summary>
                /// Gets or sets your tool item's font weight.
                /// </summary>
                public string FontWeight
                {
                        get { return m_szFontWeight; }
                        set { m_szFontWeight = value; }
                }

                /// <summary>
                /// Gets or sets your tool item's font color.
                /// <para>Note: It's necessary to keep the Font Color updated due to a
                /// limitation of XmlSerializer.</para>
                /// </summary>
                public string FontColor
                {
                        get { return m_szFontColor; }
                        set
                        {
                                // Only a changed name rebuilds the brush. Setting the same name
                                // again keeps the existing FontBrush instance, even one assigned
                                // directly.
                                if (m_szFontColor != value)
                                {
                                        m_szFontColor = value;
                                        // FontBrush is XmlIgnore, so after deserialization the
                                        // brush exists only because this setter ran for the stored
                                        // color name.
                                        FontBrush = new SolidColorBrush(TallaTorUtil.GetColorByName(m_szFontColor));
                                }
                        }
                }

                /// <summary>
                /// Gets or sets your tool item's brush color.
                /// <para>Note:
                /// It is recommended to use <see cref="FontColor"/> in order to change your item's
                /// font color due to a limitation of XmlSerializer.</para>
                /// <see cref="System.Windows.Media.Brush"/>
                /// </summary>
                [XmlIgnore]
                public Brush FontBrush
                {
                        get { return m_FontBrush; }
                        set { m_FontBrush = value; }
                }
        }
}
