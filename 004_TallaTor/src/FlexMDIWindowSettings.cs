using System;
using System.Collections.Generic;
using System.Windows;

namespace TallaTor
{
    /// <summary>
    /// Holds a window's placement (restore rectangle, current state and bounds, a loaded flag) plus
    /// four lists of long IDs, one for each docking edge.
    /// </summary>
    public class FlexMDIWindowSettings
    {
        /// <summary>
        /// Used until RestoreBounds is assigned; Rect takes x, y, width, height, so the window sits
        /// at left 50, top 50 and is 600 wide and 450 tall.
        /// </summary>
        private Rect m_rectRestoreBounds = new Rect(50, 50, 600, 450); // 还原的状态
        
        /// <summary>
        /// Unassigned, this is WindowState.Normal, the enum's zero value.
        /// </summary>
        private WindowState m_nWindowState;
        /// <summary>
        /// Starts as the default Rect, zero-sized at the origin, which is not the same value as
        /// Rect.Empty.
        /// </summary>
        private Rect m_rectBounds;
        private bool m_bLoaded;

        /// <summary>
        /// Each edge has its own list, so one ID can be recorded under several edges at once;
        /// AddVirtualToolStripID keeps each list free of repeats, but the VIDs_ setters copy values
        /// in exactly as given.
        /// </summary>
        private List<long> m_lsVirtualToolStripIDs_Top = new List<long>();
        private List<long> m_lsVirtualToolStripIDs_Bottom = new List<long>();
        private List<long> m_lsVirtualToolStripIDs_Left = new List<long>();
        private List<long> m_lsVirtualToolStripIDs_Right = new List<long>();


        public Rect RestoreBounds
        {
            get { return m_rectRestoreBounds; }
            set { m_rectRestoreBounds = value; }
        }

        public WindowState WindowState
        {
            get
            {
                return m_nWindowState;
            }
            set
            {
                m_nWindowState = value;
            }
        }

        public Rect Bounds
        {
            get
            {
                return m_rectBounds;
            }
            set
            {
                m_rectBounds = value;
            }
        }

        public bool Loaded
        {
            get
            {
                return m_bLoaded;
            }
            set
            {
                m_bLoaded = value;
            }
        }

        /// <summary>
        /// Appends the ID to the list for the given edge unless it is already there; a dock value
        /// matched by none of the four cases changes nothing.
        /// </summary>
        public virtual void AddVirtualToolStripID(FLEX_DOCKING_ALIGN nDockStyle, long nID)
        {
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    // Membership is tested through the VIDs_L getter, which copies the list into a
                    // new array each time; with Left holding {3, 7}, adding 7 finds index 1 and is
                    // skipped, while adding 9 gives {3, 7, 9}.
                    if (Array.IndexOf(VIDs_L, nID) == -1)
                    {
                        m_lsVirtualToolStripIDs_Left.Add(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (Array.IndexOf(VIDs_R, nID) == -1)
                    {
                        m_lsVirtualToolStripIDs_Right.Add(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (Array.IndexOf(VIDs_T, nID) == -1)
                    {
                        m_lsVirtualToolStripIDs_Top.Add(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (Array.IndexOf(VIDs_B, nID) == -1)
                    {
                        m_lsVirtualToolStripIDs_Bottom.Add(nID);
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the ID out of the given edge's list if present; an absent ID leaves the list
        /// unchanged, and List.Remove takes out only the first match.
        /// </summary>
        public virtual void RemoveVirtualToolStripID(FLEX_DOCKING_ALIGN nDockStyle, long nID)
        {
            switch (nDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (Array.IndexOf(VIDs_L, nID) != -1)
                    {
                        m_lsVirtualToolStripIDs_Left.Remove(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (Array.IndexOf(VIDs_R, nID) != -1)
                    {
                        m_lsVirtualToolStripIDs_Right.Remove(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    if (Array.IndexOf(VIDs_T, nID) != -1)
                    {
                        m_lsVirtualToolStripIDs_Top.Remove(nID);
                    }
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (Array.IndexOf(VIDs_B, nID) != -1)
                    {
                        m_lsVirtualToolStripIDs_Bottom.Remove(nID);
                    }
                    break;
            }
        }

        /// <summary>
        /// Empties all four edge lists but leaves the bounds, state and loaded flag as they are.
        /// </summary>
        public virtual void RemoveAllVirtualToolStripIDs()
        {
            m_lsVirtualToolStripIDs_Left.Clear();
            m_lsVirtualToolStripIDs_Right.Clear();
            m_lsVirtualToolStripIDs_Top.Clear();
            m_lsVirtualToolStripIDs_Bottom.Clear();
        }

        #region property
        /// <summary>
        /// The getter returns a fresh array copy, so editing it does not touch the list; the setter
        /// clears the list and then adds the given IDs in order, so a null value throws after the
        /// list has already been emptied.
        /// </summary>
        public long[] VIDs_T
        {
            get { long[] items = new long[m_lsVirtualToolStripIDs_Top.Count]; m_lsVirtualToolStripIDs_Top.CopyTo(items); return items; }
            set { m_lsVirtualToolStripIDs_Top.Clear(); foreach (long nID in value) m_lsVirtualToolStripIDs_Top.Add(nID); }
        }
        /// <summary>
        /// Same copy-out and replace-in behaviour as VIDs_T, for the bottom edge.
        /// </summary>
        public long[] VIDs_B
        {
            get { long[] items = new long[m_lsVirtualToolStripIDs_Bottom.Count]; m_lsVirtualToolStripIDs_Bottom.CopyTo(items); return items; }
            set { m_lsVirtualToolStripIDs_Bottom.Clear(); foreach (long nID in value) m_lsVirtualToolStripIDs_Bottom.Add(nID); }
        }

        /// <summary>
        /// Same pattern for the left edge; AddVirtualToolStripID and RemoveVirtualToolStripID read
        /// this getter to test membership.
        /// </summary>
        public long[] VIDs_L
        {
            get { long[] items = new long[m_lsVirtualToolStripIDs_Left.Count]; m_lsVirtualToolStripIDs_Left.CopyTo(items); return items; }
            set { m_lsVirtualToolStripIDs_Left.Clear(); foreach (long nID in value) m_lsVirtualToolStripIDs_Left.Add(nID); }
        }

        /// <summary>
        /// Same pattern for the right edge.
        /// </summary>
        public long[] VIDs_R
        {
            get { long[] items = new long[m_lsVirtualToolStripIDs_Right.Count]; m_lsVirtualToolStripIDs_Right.CopyTo(items); return items; }
            set { m_lsVirtualToolStripIDs_Right.Clear(); foreach (long nID in value) m_lsVirtualToolStripIDs_Right.Add(nID); }
        }
        #endregion
    }
}
