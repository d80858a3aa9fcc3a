using System;
using System.Collections.Generic;

namespace TallaTor
{
    /// <summary>
    /// Settings of a flex document tab sheet: the IDs of its pages in tab order and the selected
    /// page.
    /// </summary>
    [Serializable]
    public class DocTSSettings : DocSettings
    {
        #region Members
        List<long> m_lsChildPageIDs = new List<long>();
        int m_nSelectedIndex = -1;
        #endregion Members

        #region Constructor
        public DocTSSettings()
        { }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// IDs of all pages in tab order. The getter returns a copy.
        /// </summary>
        public long[] CIDs
        {
            get
            {
                long[] array = new long[m_lsChildPageIDs.Count];
                m_lsChildPageIDs.CopyTo(array);
                return array;
            }
            set
            {
                m_lsChildPageIDs.Clear();
                foreach (long item in value)
                {
                    m_lsChildPageIDs.Add(item);
                }
            }
        }

        /// <summary>
        /// Index of the selected tab; -1 when none is recorded.
        /// </summary>
        public int SIndex
        {
            get { return m_nSelectedIndex; }
            set { m_nSelectedIndex = value; }
        }
        #endregion Public Properties

        #region Overridables
        public override long[] GetChildPageIDs()
        {
            return CIDs;
        }

        public override int GetPagesCount()
        {
            return m_lsChildPageIDs.Count;
        }

        /// <summary>
        /// A page sits in one tab sheet only, so it first leaves every other sheet. An ID already
        /// listed is not added twice.
        /// </summary>
        public override void AddChildPageID(long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllDocTabSheet(nChildID, this);
            if (m_lsChildPageIDs.Contains(nChildID))
                return;

            m_lsChildPageIDs.Add(nChildID);
        }

        /// <summary>
        /// The new page takes the index of pageAfterItID, so it goes in before that page.
        /// </summary>
        public override void InsertChildPageID(long pageAfterItID, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllDocTabSheet(nChildID, this);
            int nIndex = m_lsChildPageIDs.IndexOf(pageAfterItID);
            if (nIndex == -1)
                return;
            if (m_lsChildPageIDs.Contains(nChildID))
                return;

            m_lsChildPageIDs.Insert(nIndex, nChildID);
        }

        /// <summary>
        /// An index equal to the count appends, so a page swapped to the last tab is kept.
        /// </summary>
        public override void InsertChildPageIDAt(int nIndex, long nChildID)
        {
            TallaTorDockingManager.MDIParent.Settings.RemoveChildPageIDFromAllDocTabSheet(nChildID, this);
            if (nIndex < 0 || nIndex > m_lsChildPageIDs.Count)
                return;
            if (m_lsChildPageIDs.Contains(nChildID))
                return;

            m_lsChildPageIDs.Insert(nIndex, nChildID);
        }

        public override void RemoveChildPageID(long nChildID)
        {
            m_lsChildPageIDs.Remove(nChildID);
        }

        public override void RemoveAllChildPageIDs()
        {
            m_lsChildPageIDs.Clear();
        }
        #endregion Overridables

        /// <summary>
        /// Returns the tab index of the page, or -1 when it is not in this sheet.
        /// </summary>
        public int FindTabPageIndex(long nPageID)
        {
            return m_lsChildPageIDs.IndexOf(nPageID);
        }
    }
}
