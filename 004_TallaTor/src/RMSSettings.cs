/*
 * Holds the stored state of one ribbon menu: its ID and parent ID, selected index, visibility, pin
 * state, title, visible item IDs and creation mode. Instances sort by ID through CompareTo, the
 * IDs and index start at -1, and a new instance starts hidden.
 */
using System;

namespace TallaTor
{
  #region RibbonMenu Settings
  [Serializable]
  public class RMSSettings : IComparable<RMSSettings>
  {
    long m_nID = -1;
    long m_nParentID = -1;
    int m_nSelectedIndex = -1;
    bool m_bHidden = true;
    long[] m_lsVisibleItemIDs;
    bool m_bPinned;
    string m_csTitle;
    bool m_bLoaded = false;
    bool m_bCreatedByTallaTorSuite = false;

    TSITEM_MODE m_nCreatedMode;

    public RMSSettings() { }

    public int CompareTo(RMSSettings settings)
    {
      // Orders by ID alone, so two settings with equal IDs compare as equal, and a null argument
      // throws when settings.ID is read.
      return m_nID.CompareTo(settings.ID);
    }

    /// <summary>
    /// Created by "TallaTorSuite"
    /// </summary>
    public bool CreatedByTallaTorSuite
    {
      get
      {
        return this.m_bCreatedByTallaTorSuite;
      }
      set
      {
        this.m_bCreatedByTallaTorSuite = value;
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

    public long ID { get { return m_nID; } set { m_nID = value; } }
    public long PID { get { return m_nParentID; } set { m_nParentID = value; } }
    public int SINDEX { get { return m_nSelectedIndex; } set { m_nSelectedIndex = value; } }
    public bool Hidden { get { return m_bHidden; } set { m_bHidden = value; } }
    public bool Pinned { get { return m_bPinned; } set { m_bPinned = value; } }
    public string Title { get { return m_csTitle; } set { m_csTitle = value; } }
    public long[] VIDs
    {
      get
      {
        return m_lsVisibleItemIDs;
      }
      set
      {
        // Keeps the caller's array reference without copying it, so later edits to that array show
        // through VIDs.
        m_lsVisibleItemIDs = value;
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
        // Assigning the current mode again returns here, so the check below runs only when the
        // mode actually changes.
        if (m_nCreatedMode == value)
          return;

        m_nCreatedMode = value;

        if (m_nCreatedMode == TSITEM_MODE.FLY && TallaTorUtil.IsCustomCreated(m_nCreatedMode))
        {
          var lsFlexRibbonMenu = TallaTorDockingManager.MDIParent.Settings;
        }
      }
    }
  };
  #endregion RibbonMenu Settings
}
