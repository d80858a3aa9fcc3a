/*
 * Holds the serializable layout state of one dockable element: an ID and virtual ID, a title, a
 * docking side, an undocked position, a hidden flag, arrays of item IDs and visible item IDs, and
 * the mode it was created in. Instances order by ID through CompareTo, so a sorted list follows
 * ascending ID.
 */
using System;
using System.Windows;
namespace TallaTor
{
    [Serializable]
    public class TSSettings : IComparable<TSSettings>
    {
        public TSSettings()
        {

        }
        /// <summary>
        /// Orders ascending by ID alone, so two settings with equal IDs compare as 0 whatever their
        /// other fields; a null argument throws when its ID is read.
        /// </summary>
        public int CompareTo(TSSettings toolstripsettings)
        {
            return m_nID.CompareTo(toolstripsettings.ID);
        }

       

       

        public bool CreatedByTallaTorSuite
        {
            
            get
            {
                return m_bCreatedByTallaTorSuite;

            }
            set
            {
                m_bCreatedByTallaTorSuite = value;
            }
        }

        public bool Loaded
        {
            set
            {
                m_bLoaded = value;
            }
            get
            {
                return m_bLoaded;
            }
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

        public long VID
        {
            
            get
            {
                return m_nVirtualID;

            }
            set
            {
                m_nVirtualID = value;
            }
        }

          
        #region Properties

        private long[] m_lsVisibleItemIDs;
        private string m_csTitle;
        private bool m_bLoaded;
        private bool m_bCreatedByTallaTorSuite;
        private long[] m_lsItemIDs;
        
         
        /// <summary>
        /// Both IDs start at -1 until assigned, so unset entries sort ahead of any non-negative ID:
        /// IDs -1, 3 and 5 sort as -1, 3, 5.
        /// </summary>
        private long m_nID = -1,m_nVirtualID=-1 ;
        /// <summary>
        /// A new instance docks to the top unless Dock is set.
        /// </summary>
        private FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.TOP;
        /// <summary>
        /// NaN coordinates mark that no undocked position has been stored; since NaN never equals
        /// itself, callers must test with double.IsNaN, not ==.
        /// </summary>
        private Point m_ptUndockedLoaction = new Point(double.NaN, double.NaN);
        /// <summary>
        /// New instances start hidden until Hidden is set to false.
        /// </summary>
        private bool m_bHidden = true;
        private TSITEM_MODE m_nCreatedMode;
       


        #endregion



        public virtual FLEX_DOCKING_ALIGN Dock
        {
            get
            {
                return m_nFlexDock;
            }
            set
            {
                m_nFlexDock = value;
            }
        }

        public Point UDLoc
        {
            get
            {
                return m_ptUndockedLoaction;
            }
            set
            {

                
                m_ptUndockedLoaction = value;
            }
        }

        public bool Hidden {

            get
            {
                return m_bHidden;
            }
            set
            {
                m_bHidden = value;
            }
        }


        
        public string Title
        {
            get
            {
                return m_csTitle;
            }
            set
            {
                m_csTitle = value;
            }
        }

        public long[] VIDs
        {
            get
            {
                // Returns the stored array itself, so changes a caller makes to its elements
                // change this object's state.
                return m_lsVisibleItemIDs;
            }
            set
            {
                m_lsVisibleItemIDs = value;
            }
        }

        public long[] ItemIDs
        {
            get
            {
                return m_lsItemIDs;
            }
            set
            {
                m_lsItemIDs = value;
            }
        }

        public TSITEM_MODE CreatedMode
        {
            get
            {
                return m_nCreatedMode;
            }
            set
            {
                // Returns early on an unchanged mode, so the check below runs only on a real
                // change.
                if (m_nCreatedMode == value)
                    return;
                m_nCreatedMode = value;

                if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
                {
                    FlexUISettings ps = TallaTorDockingManager.MDIParent.Settings;
                }
            }
        }

       
    }
}
