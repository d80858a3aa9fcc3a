/*
 * Stores where a panel was last placed: the IDs of its previous virtual-sheet and tab-sheet
 * parents, its previous page indexes on each, and an array of docked-object IDs in order. The IDs
 * and indexes start at -1 and the array starts null.
 */
using System;




namespace TallaTor
{
    internal class PanelInfo
    {
        long m_lPreviousParentVirtualSheetID=-1;

        public Int64 PreviousParentVirtualSheetID
        {
            get
            {
                return m_lPreviousParentVirtualSheetID;
            }
            set
            {
                m_lPreviousParentVirtualSheetID=value;
            }
        }

        long m_lPreviousParentTabSheetID=-1;

        public Int64 PreviousParentTabSheetID
        {
            get
            {
                return m_lPreviousParentTabSheetID;
            }
            set
            {
                m_lPreviousParentTabSheetID=value;
            }
        }
        int m_nPreviousVirtualPageIndex=-1;
        public int PreviousVirtualPageIndex
        {
            get
            {
                return m_nPreviousVirtualPageIndex;
            }
            set
            {
                m_nPreviousVirtualPageIndex=value;
            }
        }
        int m_nPreviousSheetPageIndex=-1;
        public int PreviousSheetPageIndex
        {
            get
            {
                return m_nPreviousSheetPageIndex;
            }
            set
            {
                m_nPreviousSheetPageIndex=value;
            }
        }
        /// <summary>
        /// The setter stores the given array reference and the getter returns it, so a caller that
        /// changes the array changes this object's state.
        /// </summary>
        long[] m_lsHistDockedObjectOrderByIDs;

        public long[] HistDockedObjectOrderByIDs
        {
            get
            {
                return m_lsHistDockedObjectOrderByIDs;
            }
            set
            {
                m_lsHistDockedObjectOrderByIDs=value;
            }
        }

    }
}
