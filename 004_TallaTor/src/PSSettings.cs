namespace TallaTor
{
    /// <summary>
    /// Settings of a flex panel tab sheet: the IDs of its pages in tab order, the pages shown,
    /// and the selected page.
    /// </summary>
    [System.Serializable]
    public class PSSettings : PSettings
    {
        System.Collections.Generic.List<long> m_lsChildPageIDs = new System.Collections.Generic.List<long>();
        System.Collections.Generic.List<long> m_lsVisiblePageIDs = new System.Collections.Generic.List<long>();
        int m_nSelectedIndex = -1;
        public PSSettings()
        {

        }
        public override int GetPagesCount()
        {
            return m_lsChildPageIDs.Count;
        }
        public override void AddChildPageID(long nChildID)
        {
            // A page sits in one tab sheet only, so it first leaves every other sheet.
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllPanelTabSheet(nChildID, this);
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.

            m_lsChildPageIDs.Add(nChildID);
        }
        public override void InsertChildPageID(long pageAfterItID, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllPanelTabSheet(nChildID, this);
            // The new page takes the index of pageAfterItID, so it goes in before that page.
            int nIndex = System.Array.IndexOf(this.CIDs, pageAfterItID);
            if (nIndex == -1)
                return;//"pageAfterItID" can not find,so return
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.

            this.m_lsChildPageIDs.Insert(nIndex, nChildID);
        }
        public override void InsertChildPageIDAt(int nIndex, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllPanelTabSheet(nChildID, this);
            // An index equal to the count appends, so a page swapped to the last tab is kept.
            if (nIndex < 0 || nIndex > m_lsChildPageIDs.Count)
                return;//"nIndex" is fail,so return
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.

            this.m_lsChildPageIDs.Insert(nIndex, nChildID);
        }
        public override void RemoveChildPageID(long nChildID)
        {
            this.m_lsChildPageIDs.Remove(nChildID);
        }
        public override void RemoveAllChildPageIDs()
        {
            this.m_lsChildPageIDs.Clear();
        }
        public override long[] GetChildPageIDs()
        {
            return this.CIDs;
        }
        /// <summary>
        /// IDs of all pages in tab order. The getter returns a copy.
        /// </summary>
        public long[] CIDs
        {
            get
            {
                long[] CIDs = new long[m_lsChildPageIDs.Count];
                m_lsChildPageIDs.CopyTo(CIDs);
                return CIDs;
            }
            set
            {
                m_lsChildPageIDs.Clear();
                foreach (long nID in value)
                {
                    m_lsChildPageIDs.Add(nID);
                }
            }
        }
        /// <summary>
        /// IDs of the pages that were shown when the settings were saved. The getter returns a copy.
        /// </summary>
        public long[] VID
        {
            get
            {
                long[] VID = new long[m_lsVisiblePageIDs.Count];
                m_lsVisiblePageIDs.CopyTo(VID);
                return VID;
            }
            set
            {
                m_lsVisiblePageIDs.Clear();
                foreach (long nID in value)
                {
                    m_lsVisiblePageIDs.Add(nID);
                }
            }
        }
        /// <summary>
        /// Index of the selected tab; -1 when none is recorded.
        /// </summary>
        public int SIndex
        {
            get
            {
                return m_nSelectedIndex;
            }
            set
            {
                m_nSelectedIndex = value;
            }
        }
        public override int FindPageIndex(long nPageID)
        {
            return m_lsChildPageIDs.IndexOf(nPageID);
        }
    }
}
