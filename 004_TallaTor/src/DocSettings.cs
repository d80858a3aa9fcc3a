/*
 * Holds the persisted layout state of one document window: docking side, style, window state,
 * title, its own and tab-sheet IDs, docked and undocked size ratios, full-view sizes and
 * positions, and several lists of tool-strip IDs. Every size, ratio and point starts as NaN, so a
 * value that was never recorded can be told apart with double.IsNaN. The list-backed properties
 * hand out array copies and replace the whole list on set, which gives the XML serializer plain
 * arrays to read and write. CopyInformationFromDocument moves layout from one instance to another,
 * and the VTS section answers lookups across four per-side ID lists, always searched in the order
 * top, bottom, left, right.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace TallaTor
{
    [Serializable, XmlInclude(typeof(DocTSSettings))]
    // 這個類別需要XmlInclude，不然在Serialization時跑不動
    // 錯誤訊息類似這樣：There was an error generating the XML document. ---> System.InvalidOperationException: 
    // The type DocTSSettings was not expected. Use the XmlInclude or SoapInclude attribute to specify types that are not known statically.

    public class DocSettings : IComparable<DocSettings>
    {
        #region Members
        /// <summary>
        /// Current docking side; CopyInformationFromDocument switches on the copied value of this
        /// field to decide which docked sizes to take over.
        /// </summary>
        FLEX_DOCKING_ALIGN m_nFlexDock;
        FLEX_DOCUMENTSTYLE m_nDocumentStyle;
        WindowState m_nDocumentState = WindowState.Normal;
        string m_csTitle;
        bool m_bLoaded = false;
        bool m_bCreatedByTallaTorSuite = false;

        /// <summary>
        /// Starts at -1 until ID is assigned; CompareTo orders instances by this value.
        /// </summary>
        long mSID = -1;
        long mPID = -1;               // TabSheet ID
        /// <summary>
        /// NaN marks a ratio that has not been recorded yet; the docked width and height ratios are
        /// kept apart from the undocked ones so each mode remembers its own size.
        /// </summary>
        double m_dDockedWidthRatio = double.NaN;
        double m_dDockedHeightRatio = double.NaN;
        double m_dUndockedWidthRatio = double.NaN;
        double m_dUndockedHeightRatio = double.NaN;

        /// <summary>
        /// Initial docked ratios are kept apart from the current docked ratios above, so the first
        /// layout survives later resizing.
        /// </summary>
        double m_dInitialDockedWidthRatio = double.NaN;
        double m_dInitialDockedHeightRatio = double.NaN;

        /// <summary>
        /// Starts as UNDEFINED until a previous dock is stored through PreviousFlexDock.
        /// </summary>
        protected FLEX_DOCKING_ALIGN m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;

        /// <summary>
        /// Absolute full-view sizes, kept next to the ratios; both NaN until set.
        /// </summary>
        protected double m_dDockedWidth_FullView = double.NaN;
        protected double m_dUndockedWidth_FullView = double.NaN;
        protected double m_dUndockedHeight_FullView = double.NaN;

        /// <summary>
        /// Both coordinates NaN until a position is stored, so an unset location can be detected
        /// per axis.
        /// </summary>
        Point m_ptUndockedLoaction_FullView = new Point(double.NaN, double.NaN);
        Point m_ptUndockedLoactionRatio = new Point(double.NaN, double.NaN);
        #endregion Members

        #region Constructor
        public DocSettings()
        { }
        #endregion Constructor

        #region Interface Implementation
        /// <summary>
        /// Orders by ID ascending, e.g. ID 3 against ID 7 gives a negative result; the argument
        /// must be non-null because its ID is read directly.
        /// </summary>
        public int CompareTo(DocSettings settings)
        {
            return mSID.CompareTo(settings.ID);
        }
        #endregion Interface Implementation

        #region Public Properties
        public bool CreatedByTallaTorSuite
        {
            get { return m_bCreatedByTallaTorSuite; }
            set { m_bCreatedByTallaTorSuite = value; }
        }

        public bool Loaded
        {
            get { return m_bLoaded; }
            set { m_bLoaded = value; }
        }

        public long ID
        {
            get { return mSID; }
            set { mSID = value; }
        }

        public long PID
        {
            get { return mPID; }
            set { mPID = value; }
        }

        public FLEX_DOCUMENTSTYLE Style
        {
            get { return m_nDocumentStyle; }
            set { m_nDocumentStyle = value; }
        }

        /// <summary>
        /// Virtual so a derived settings type can react when the dock changes; the base only stores
        /// the value.
        /// </summary>
        public virtual FLEX_DOCKING_ALIGN Dock
        {
            get { return m_nFlexDock; }
            set { m_nFlexDock = value; }
        }

        public virtual FLEX_DOCKING_ALIGN PreviousFlexDock
        {
            get { return m_nPreviousFlexDock; }
            set { m_nPreviousFlexDock = value; }
        }

        /// <summary>
        /// Exposes the initial docked width ratio, not the current one (that is DWidthRatio).
        /// </summary>
        public double IDWidthRatio
        {
            get { return m_dInitialDockedWidthRatio; }
            set { m_dInitialDockedWidthRatio = value; }
        }

        public double IDHeightRatio
        {
            get { return m_dInitialDockedHeightRatio; }
            set { m_dInitialDockedHeightRatio = value; }
        }

        public double DWidthRatio
        {
            get { return m_dDockedWidthRatio; }
            set { m_dDockedWidthRatio = value; }
        }

        public double DHeightRatio
        {
            get { return m_dDockedHeightRatio; }
            set { m_dDockedHeightRatio = value; }
        }

        public double UDWidthRatio
        {
            get { return m_dUndockedWidthRatio; }
            set { m_dUndockedWidthRatio = value; }
        }

        public double UDHeightRatio
        {
            get { return m_dUndockedHeightRatio; }
            set { m_dUndockedHeightRatio = value; }
        }

        public double DWidth_FullView
        {
            get { return m_dDockedWidth_FullView; }
            set { m_dDockedWidth_FullView = value; }
        }

        public double UDWidth_FullView
        {
            get { return m_dUndockedWidth_FullView; }
            set { m_dUndockedWidth_FullView = value; }
        }

        public double UDHeight_FullView
        {
            get { return m_dUndockedHeight_FullView; }
            set { m_dUndockedHeight_FullView = value; }
        }

        public Point UDLoc_FullView
        {
            get { return m_ptUndockedLoaction_FullView; }
            set { m_ptUndockedLoaction_FullView = value; }
        }

        public Point UDLocRatio
        {
            get { return m_ptUndockedLoactionRatio; }
            set { m_ptUndockedLoactionRatio = value; }
        }

        public string Title
        {
            get { return m_csTitle; }
            set { m_csTitle = value; }
        }

        public WindowState DocumentState
        {
            get { return m_nDocumentState; }
            set { m_nDocumentState = value; }
        }
        #endregion Public Properties

        #region Overridables
        /// <summary>
        /// The base type tracks no child pages: this returns null and GetPagesCount returns -1, so
        /// callers must handle both values instead of expecting an empty array or zero.
        /// </summary>
        public virtual long[] GetChildPageIDs()
        {
            return null;
        }

        public virtual int GetPagesCount()
        {
            return -1;
        }

        /// <summary>
        /// The child-page mutators below do nothing in the base type, so calling them on a plain
        /// DocSettings leaves it unchanged.
        /// </summary>
        public virtual void AddChildPageID(long nChildID)
        { }

        public virtual void InsertChildPageID(long pageAfterItID, long nChildID)
        { }

        public virtual void InsertChildPageIDAt(int nIndex, long nChildID)
        { }

        public virtual void RemoveChildPageID(long nChildID)
        { }

        public virtual void RemoveAllChildPageIDs()
        { }
        #endregion Overridables

        #region Ordinary Modal Specific
        /// <summary>
        /// Backing list for VTSID; only the array property is public, which is what the XML
        /// serializer reads and writes.
        /// </summary>
        List<long> mVisibleToolStrips = new List<long>();
        public long[] VTSID
        {
            get
            {
                // Each get builds a fresh array, so changing the returned array never changes the
                // stored list.
                long[] array = new long[mVisibleToolStrips.Count];
                mVisibleToolStrips.CopyTo(array);
                return array;
            }
            set
            {
                // Replaces the whole list; value must be non-null here, since the foreach runs
                // without a null check (unlike the HistVIDs_* setters).
                mVisibleToolStrips.Clear();
                foreach (long item in value)
                {
                    mVisibleToolStrips.Add(item);
                }
            }
        }

        List<long> mHistoricalPagesID = new List<long>();
        public long[] HistoricalPagesID
        {
            get
            {
                long[] array = new long[mHistoricalPagesID.Count];
                mHistoricalPagesID.CopyTo(array);
                return array;
            }
            set
            {
                mHistoricalPagesID.Clear();
                foreach (long item in value)
                {
                    mHistoricalPagesID.Add(item);
                }
            }
        }

        /// <summary>
        /// Copies layout, but not identity, from another settings object: ID, PID, title, style,
        /// state and the ID lists stay as they are. A null source leaves this instance unchanged.
        /// </summary>
        internal virtual void CopyInformationFromDocument(DocSettings docSettings)
        {
            if (docSettings == null)
                return;

            m_nFlexDock = docSettings.m_nFlexDock;
            // Only the docked sizes that matter for the copied side are taken. LEFT or RIGHT
            // copies the width ratio and full-view width, TOP or BOTTOM only the height ratio,
            // CENTER all three. NONE and any value without a case copy no docked size, so this
            // instance keeps its own.
            switch (m_nFlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    m_dDockedWidthRatio = docSettings.m_dDockedWidthRatio;
                    m_dDockedWidth_FullView = docSettings.m_dDockedWidth_FullView;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    m_dDockedHeightRatio = docSettings.m_dDockedHeightRatio;
                    break;
                case FLEX_DOCKING_ALIGN.CENTER:
                    m_dDockedWidthRatio = docSettings.m_dDockedWidthRatio;
                    m_dDockedHeightRatio = docSettings.m_dDockedHeightRatio;
                    m_dDockedWidth_FullView = docSettings.m_dDockedWidth_FullView;
                    break;
                case FLEX_DOCKING_ALIGN.NONE:
                    break;
            }
            // Undocked sizes, initial ratios and undocked positions are copied whatever the dock
            // side.
            m_dUndockedWidthRatio = docSettings.m_dUndockedWidthRatio;
            m_dUndockedHeightRatio = docSettings.m_dUndockedHeightRatio;
            m_dUndockedWidth_FullView = docSettings.m_dUndockedWidth_FullView;
            m_dUndockedHeight_FullView = docSettings.m_dUndockedHeight_FullView;

            m_dInitialDockedWidthRatio = docSettings.m_dInitialDockedWidthRatio;
            m_dInitialDockedHeightRatio = docSettings.m_dInitialDockedHeightRatio;

            m_ptUndockedLoactionRatio = docSettings.m_ptUndockedLoactionRatio;
            m_ptUndockedLoaction_FullView = docSettings.m_ptUndockedLoaction_FullView;
        }
        #endregion Ordinary Modal Specific

        #region VTS Related
        /// <summary>
        /// Historical virtual tool-strip IDs, one list per side; the queries below search them in
        /// the order top, bottom, left, right.
        /// </summary>
        List<long> m_lsHistoricalVirtualToolStripIDs_Top = new List<long>();
        List<long> m_lsHistoricalVirtualToolStripIDs_Bottom = new List<long>();
        List<long> m_lsHistoricalVirtualToolStripIDs_Left = new List<long>();
        List<long> m_lsHistoricalVirtualToolStripIDs_Right = new List<long>();

        public long[] HistVIDs_T
        {
            get
            {
                long[] array = new long[m_lsHistoricalVirtualToolStripIDs_Top.Count];
                m_lsHistoricalVirtualToolStripIDs_Top.CopyTo(array);
                return array;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Clear();
                // A null value leaves the list empty rather than failing.
                if (value == null)
                    return;

                foreach (long item in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Top.Add(item);
                }
            }
        }

        public long[] HistVIDs_B
        {
            get
            {
                long[] array = new long[m_lsHistoricalVirtualToolStripIDs_Bottom.Count];
                m_lsHistoricalVirtualToolStripIDs_Bottom.CopyTo(array);
                return array;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Clear();
                if (value == null)
                    return;

                foreach (long item in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Bottom.Add(item);
                }
            }
        }

        public long[] HistVIDs_L
        {
            get
            {
                long[] array = new long[m_lsHistoricalVirtualToolStripIDs_Left.Count];
                m_lsHistoricalVirtualToolStripIDs_Left.CopyTo(array);
                return array;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Clear();
                if (value == null)
                    return;

                foreach (long item in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Left.Add(item);
                }
            }
        }

        public long[] HistVIDs_R
        {
            get
            {
                long[] array = new long[m_lsHistoricalVirtualToolStripIDs_Right.Count];
                m_lsHistoricalVirtualToolStripIDs_Right.CopyTo(array);
                return array;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Clear();
                if (value == null)
                    return;

                foreach (long item in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Right.Add(item);
                }
            }
        }

        /// <summary>
        /// True if the ID appears in any of the four side lists.
        /// </summary>
        internal bool ContainVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
                return true;

            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
                return true;

            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
                return true;

            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
                return true;

            return false;
        }

        /// <summary>
        /// Returns this document's own ID when any side list holds the strip ID, otherwise -1; the
        /// answer depends only on membership, not on which side holds it.
        /// </summary>
        internal long GetParentIDByVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
                return ID;

            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
                return ID;

            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
                return ID;

            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
                return ID;

            return -1;
        }

        /// <summary>
        /// Position of the ID inside the first list that contains it, e.g. with Top = [5, 9] an ID
        /// of 9 gives 1. If the same ID were in two lists, only the earlier list in search order
        /// counts. Returns -1 when it is absent.
        /// </summary>
        internal int GetHistoricalVirtualToolStripIndex(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
                return m_lsHistoricalVirtualToolStripIDs_Top.IndexOf(nVirtualToolStripID);

            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
                return m_lsHistoricalVirtualToolStripIDs_Bottom.IndexOf(nVirtualToolStripID);

            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
                return m_lsHistoricalVirtualToolStripIDs_Left.IndexOf(nVirtualToolStripID);

            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
                return m_lsHistoricalVirtualToolStripIDs_Right.IndexOf(nVirtualToolStripID);

            return -1;
        }

        /// <summary>
        /// Returns a copy of the whole side list that holds the ID, or null when no list holds it.
        /// </summary>
        internal long[] GetHistoricalVirtualToolStripsIDByVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
                return HistVIDs_T;

            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
                return HistVIDs_B;

            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
                return HistVIDs_L;

            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
                return HistVIDs_R;

            return null;
        }

        /// <summary>
        /// Removes the ID from the first list that holds it and reports true. List.Remove drops
        /// only the first occurrence, so a duplicate in that list or in a later list stays.
        /// </summary>
        internal bool RemoveHistoricalVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Remove(nVirtualToolStripID);
                return true;
            }

            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Remove(nVirtualToolStripID);
                return true;
            }

            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Remove(nVirtualToolStripID);
                return true;
            }

            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Remove(nVirtualToolStripID);
                return true;
            }

            return false;
        }
        #endregion VTS Relataed
    }
}
