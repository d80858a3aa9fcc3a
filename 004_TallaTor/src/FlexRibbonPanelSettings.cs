using System;

namespace TallaTor
{
  /// <summary>
  /// 유동식 Ribbon 패널의 정보를 담고 있는 클래스.
  /// </summary>
  /// <remarks>
  /// 패널의 위치 정보, MDI 화면에 출력하는 아이템 정보 등을 포함한다.
  /// </remarks>  
  [Serializable]
  public class FlexRibbonPanelSettings : IComparable<FlexRibbonPanelSettings>
  {
    long [] m_lsVisibleItemIDs;
    bool m_bLoaded;
    TSITEM_MODE m_nCreatedMode;
    /// <summary>
    /// Defaults to -1, so settings whose ID was never assigned sort before any with a non-negative
    /// ID.
    /// </summary>
    long m_nID = -1;

    /// <summary>
    /// <see cref="T:TallaTor.FlexRibbonPanelSettings"/>의 새 인스턴스를 초기화합니다.
    /// </summary>
    public FlexRibbonPanelSettings()
    {
    }     

    /// <summary>
    /// 현재 개체를 같은 형식의 다른 개체와 비교하고 현재 개체가 다른 개체 
    /// 앞이나 뒤에 오는지 또는 같은 위치에 오는지를 나타내는 정수를 반환합니다.
    /// </summary>
    /// <param name="settings"></param>
    /// <returns>정수</returns>
    public int CompareTo(FlexRibbonPanelSettings settings)
    {
      // Ordering uses only the ID. Equal IDs compare as 0, and Array.Sort or List.Sort may then
      // reorder them freely.
      return m_nID.CompareTo(settings.ID);
    }
    #region 속성

    /// <summary>
    /// 로딩 여부를 설정 또는 반환.
    /// </summary>
    public bool Loaded
    {
      get { return m_bLoaded; }
      set { m_bLoaded = value; }
    }

    /// <summary>
    /// 아이디를 설정 또는 반환.
    /// </summary>
    public long ID
    {
      get { return m_nID; }
      set { m_nID = value; }
    }

    /// <summary>
    /// 보이는 아이템들 아이디를 설정 또는 반환.
    /// </summary>
    public long[] VIDs
    {
      get {return m_lsVisibleItemIDs;}
      set 
      {
        // Stores the caller's array reference, so later changes to that array show through this
        // property.
        m_lsVisibleItemIDs = value;
      }
    }

    /// <summary>
    /// 아이템 생성 모드.
    /// </summary>
    public TSITEM_MODE CreatedMode
    {
      get { return m_nCreatedMode; }
      set 
      { 
        // Assigning the current mode again returns here, so the FLY check below runs only on a
        // real change.
        if (m_nCreatedMode == value)
          return;
        m_nCreatedMode = value;
        if (m_nCreatedMode == TSITEM_MODE.FLY)
        {
          if (TallaTorUtil.IsCustomCreated(m_nCreatedMode))
          {
            FlexUISettings settings = TallaTorDockingManager.MDIParent.Settings;
          }
        }
      }
    }
    #endregion
  }
}
