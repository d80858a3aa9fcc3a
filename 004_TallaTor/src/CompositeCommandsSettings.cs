/*
 * Serializable numeric ID with a list of child IDs, ordered by ID alone; the children go in and
 * out only as copied arrays.
 */
using System;
using System.Collections.Generic;

namespace TallaTor
{
    [Serializable]
    public class CompositeCommandsSettings : IComparable<CompositeCommandsSettings>
    {
        long m_nID = -1;
        List<long> m_lsChildIDs = new List<long>();

        public CompositeCommandsSettings()
        {
        }

        public int CompareTo(CompositeCommandsSettings settings)
        {
            // Only the IDs are compared, so two settings with equal IDs but different children
            // compare as 0.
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

        public long[] ChildIDs
        {
            get
            {
                // A fresh array on each call keeps callers from changing the stored list.
                long[] ids = new long[m_lsChildIDs.Count];
                m_lsChildIDs.CopyTo(ids);
                return ids;
            }
            set
            {
                // Clearing first makes assignment replace the children rather than append to them;
                // duplicates in the input are kept.
                m_lsChildIDs.Clear();
                foreach (long childid in value)
                    m_lsChildIDs.Add(childid);
            }
        }
    }
}
