/*
 * Serializable record pairing an Int64 ID with a text string. The ID starts at -1 and the text
 * starts empty; CompareTo sorts instances by ascending ID, with equal IDs comparing as 0.
 */
using System;






namespace TallaTor.ToolContainerCustomizationSettings
{
    [Serializable()]

    public class RibbonMenuCustomizationSettings : IComparable<RibbonMenuCustomizationSettings>
    {
        private Int64 m_nID = -1;
        private String m_szText = String.Empty;

        public int CompareTo(RibbonMenuCustomizationSettings settings)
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
    }
}
