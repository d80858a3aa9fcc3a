/*
 * Keeps an ordered list of child page IDs for a serializable panel sheet settings object and hands
 * it out only as array copies. The add and insert methods first call
 * RemoveChildPageIDFromAllVirtualPanelSheet on the shared settings reached through
 * TallaTorDockingManager.MDIParent, passing the ID and this sheet. They then refuse the ID if it
 * is already listed, and AddChildPageID and InsertChildPageID also refuse it if its parent flex
 * panel tab sheet is listed.
 */
namespace TallaTor
{
    [System.Serializable]
    public class VPSSettings : PSettings
    {
        /// <summary>
        /// List order is page order; every index used or returned by the methods below refers to
        /// this list.
        /// </summary>
        System.Collections.Generic.List<long> m_lsChildPageIDs = new System.Collections.Generic.List<long>();
        public VPSSettings()
        {

        }
        public int CompareTo(VPSSettings virtualPanelSheetSettings)//Use for sorting.
        {
            // Orders sheets by ID alone, so two sheets with the same ID compare as equal.
            return this.ID.CompareTo(virtualPanelSheetSettings.ID);
        }
        public override int GetPagesCount()
        {
            return m_lsChildPageIDs.Count;
        }
        public override void AddChildPageID(long nChildID)
        {
            // This runs before the duplicate checks, so it still happens when the ID is then
            // rejected.
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllVirtualPanelSheet(nChildID, this);
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.
            PSSettings parent = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(nChildID);
            if (parent != null && System.Array.IndexOf(this.CIDs, parent.ID) != -1)
                return;//means there is exist.

            m_lsChildPageIDs.Add(nChildID);
        }
        public override void InsertChildPageID(long pageAfterItID, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllVirtualPanelSheet(nChildID, this);
            // Inserting at this index puts the new ID where pageAfterItID was and shifts it one
            // place later. For example, [5,7,9] with pageAfterItID 7 and nChildID 3 gives
            // [5,3,7,9].
            int nIndex = System.Array.IndexOf(this.CIDs, pageAfterItID);
            if (nIndex == -1)
                return;//"pageAfterItID" can not find,so return
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.
            PSSettings parent = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(nChildID);
            if (parent != null && System.Array.IndexOf(this.CIDs, parent.ID) != -1)
                return;//means there is exist.

            this.m_lsChildPageIDs.Insert(nIndex, nChildID);
        }
        public override void InsertChildPageIDAt(int nIndex, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllVirtualPanelSheet(nChildID, this);
            // An index of an existing entry or the end position is taken, so this can also append,
            // even to an empty list.
            if (nIndex < 0 || nIndex > m_lsChildPageIDs.Count)
                return;//"nIndex" is fail,so return
            if (System.Array.IndexOf(this.CIDs, nChildID) != -1)
                return;//means there is exist.

            this.m_lsChildPageIDs.Insert(nIndex, nChildID);
        }
        public override void RemoveChildPageID(long nChildID)
        {
            // Removes only the first match and does nothing if the ID is absent.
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
        public long[] CIDs
        {
            get
            {
                // Returns a fresh copy, so changing the array does not change the sheet.
                long[] CIDs = new long[m_lsChildPageIDs.Count];
                m_lsChildPageIDs.CopyTo(CIDs);
                return CIDs;
            }
            set
            {
                // Replaces the whole list as given, with no duplicate or parent checks. A null
                // value would throw after the list is already cleared.
                m_lsChildPageIDs.Clear();
                foreach (long nID in value)
                {
                    m_lsChildPageIDs.Add(nID);
                }
            }
        }
        public override int FindPageIndex(long nPageID)
        {
            // A linear scan that returns the first matching position, or -1 if the ID is not
            // listed.
            int nCount = m_lsChildPageIDs.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (nPageID == m_lsChildPageIDs[i])
                    return i;
            }
            return -1;
        }
    }
}
