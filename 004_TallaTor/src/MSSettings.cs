/*
 * Serializable settings record for one item, keyed by an ID and a parent ID, with a title, hidden
 * and loaded flags, a creation mode and an array of visible item IDs; instances sort by ID.
 */
using System;

namespace TallaTor
{
    [Serializable]
    public class MSSettings : System.IComparable<MSSettings>
    {
        long[] m_lsVisibleItemIDs;
        string m_csTitle;
        bool m_bLoaded;
        bool m_bCreatedByTallaTorSuite;
        TSITEM_MODE m_nCreatedMode;

        public MSSettings()
        {

        }

        /// <summary>
        /// Both IDs start at -1 until assigned, so CompareTo places unassigned records before any
        /// with a non-negative ID.
        /// </summary>
        long m_nID = -1;
        long m_nParentID = -1;
        /// <summary>
        /// New records start hidden.
        /// </summary>
        bool m_bHidden = true;

        /// <summary>
        /// Orders by ID only; for IDs 3 and 7, 3.CompareTo(7) is negative. A null argument throws
        /// when its ID is read.
        /// </summary>
        public int CompareTo(MSSettings toolstripsettings)
        {
            return this.m_nID.CompareTo(toolstripsettings.ID);
        }

        public bool CreatedByTallaTorSuite
        {
            set { this.m_bCreatedByTallaTorSuite = value; }
            get { return this.m_bCreatedByTallaTorSuite; }
        }
        public bool Loaded
        {
            set { this.m_bLoaded = value; }
            get { return this.m_bLoaded; }
        }
        public long ID
        {
            set { this.m_nID = value; }
            get { return this.m_nID; }
        }
        public long PID
        {
            set { this.m_nParentID = value; }
            get { return this.m_nParentID; }
        }
        public bool Hidden
        {
            set { this.m_bHidden = value; }
            get { return this.m_bHidden; }
        }
        public string Title
        {
            set { this.m_csTitle = value; }
            get { return this.m_csTitle; }
        }
        public long[] VIDs
        {
            // Stores the caller's array reference, so later changes to that array show through
            // VIDs.
            set { this.m_lsVisibleItemIDs = value; }
            get { return this.m_lsVisibleItemIDs; }
        }
        public TSITEM_MODE CreatedMode
        {
            set
            {
                // Assigning the current mode again does nothing, so the FLY check below runs only
                // on an actual change.
                if (this.m_nCreatedMode != value)
                {
                    this.m_nCreatedMode = value;

                    if (this.m_nCreatedMode == TSITEM_MODE.FLY)
                    {
                        if (TallaTorUtil.IsCustomCreated(this.m_nCreatedMode))
                        {
                            _ = TallaTorDockingManager.MDIParent.Settings;
                        }
                    }
                }
            }
            get
            {
                return this.m_nCreatedMode;
            }
        }
    }
}
