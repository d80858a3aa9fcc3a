/*
 * Serializable pairing of a numeric ID with a container type, ordered by ID alone so sorting
 * ignores the type.
 */
using System;

namespace TallaTor
{
    [Serializable]
    public class CustomizationContainerSettings : IComparable<CustomizationContainerSettings>
    {
        long m_nID = -1;
        /// <summary>
        /// Stays UNKNOWN until TypeID is assigned, just as ID stays -1 until it is set.
        /// </summary>
        TOOLCONTAINER_TYPEID m_nTypeID = TOOLCONTAINER_TYPEID.UNKNOWN;

        public CustomizationContainerSettings()
        {
        }

        public int CompareTo(CustomizationContainerSettings settings)
        {
            // Compares only IDs, so ID 2 sorts before ID 5 whatever their TypeID values.
            return m_nID.CompareTo(settings.ID);
        }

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

        public TOOLCONTAINER_TYPEID TypeID
        {
            get
            {
                return m_nTypeID;
            }
            set
            {
                m_nTypeID = value;
            }
        }
    }
}
