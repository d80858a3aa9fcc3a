/*
 * Serializable record pairing an Int64 ID with a nullable alignment. The ID starts at -1 and the
 * alignment starts as ALIGNMENT.UNDEFINED, not null; CompareTo sorts instances by ascending ID.
 */
using System;






namespace TallaTor.ToolContainerCustomizationSettings
{
    [Serializable()]

    public class StripCustomizationSettings : IComparable<StripCustomizationSettings>
    {
        private Int64 m_nID = -1;
        private ALIGNMENT? m_Alignment = ALIGNMENT.UNDEFINED;

        public int CompareTo(StripCustomizationSettings settings)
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
