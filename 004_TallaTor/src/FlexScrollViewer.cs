using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;

namespace TallaTor
{
  /// <summary>
  /// WPF ScrollViewer의 동작 방식을 개선한 사용자 컨트롤.
  /// </summary>
  /// <remarks>
  /// 이 컨트롤은 ScrollViewer의 레이아웃과 스크롤이 변경될 때 상위 개체들을 갱신하고 
  /// 마우스의 왼쪽 버튼이 눌렸을 때 툴 아이템 관리자에 이를 알린다.
  /// </remarks>
  [DesignTimeVisible(true)]
  public class FlexScrollViewer: ScrollViewer
  {
    /// <summary>
    /// <see cref="T:TallaTor.FlexScrollViewer"/> 인스턴스 초기화.
    /// </summary>
    public FlexScrollViewer()
    {
      // Focusable lets the viewer take keyboard focus, which a plain ScrollViewer template setup
      // may not give.
      Focusable = true;
    }

    #region 이벤트 처리기
    /// <summary>
    /// Visual tree에 Visual 개체가 추가되거나 제거될 때 호출됩니다.
    /// </summary>
    /// <remarks>
    /// <b>FlexScrollViewer_LayoutUpdated</b>, <b>FlexScrollViewer_ScrollChanged</b> 이벤트를
    /// 연결하거나 연결 해제한다.
    /// </remarks>
    /// <param name="oldParent">이전 상위 개체.</param>
    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);
      // A null old parent means the viewer has just been attached, so the handlers are hooked. Any
      // other parent change unhooks them. A direct move from one parent to another therefore also
      // unhooks them.
      if (oldParent == null)
      {
        LayoutUpdated += new System.EventHandler(FlexScrollViewer_LayoutUpdated);
        ScrollChanged += new ScrollChangedEventHandler(FlexScrollViewer_ScrollChanged);
      }
      else
      {
        // Removing a newly built delegate still works, because delegates compare equal by target
        // and method.
        LayoutUpdated -= new System.EventHandler(FlexScrollViewer_LayoutUpdated);
        ScrollChanged -= new ScrollChangedEventHandler(FlexScrollViewer_ScrollChanged);
      }
    }

    /// <summary>
    /// ScrollViewer cotrol의 UI state를 최신 상태로 갱신한다.
    /// </summary>
    /// <param name="sender">이벤트 발생 객체.</param>
    /// <param name="e">이벤트 정보.</param>
    protected void FlexScrollViewer_LayoutUpdated(object sender, System.EventArgs e)
    {
      // LayoutUpdated fires after every layout pass anywhere in the tree, so this refresh runs
      // often. Unlike the scroll handler, it has no design-mode check.
      TallaTorUtil.RefreshAscendants(this);
    }

    /// <summary>
    /// ScrollViewer 컨트롤의 스크롤이 변경되었을 때 상위 개체들을 갱신한다.
    /// </summary>
    /// <param name="sender">이벤트 발생 객체.</param>
    /// <param name="e">이벤트 정보.</param>
    protected void FlexScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      if (DesignMode)
        return;
      TallaTorUtil.RefreshAscendants(this);
    }

    /// <summary>
    /// WPF 뷰어 컨트롤 영역 내에서 마우스 왼쪽 버튼이 눌려졌을 때 발생한다.
    /// </summary>
    /// <param name="e">이벤트 정보.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      // The base handler runs first so ScrollViewer's own handling completes before the tool item
      // manager is told.
      base.OnMouseLeftButtonDown(e);
      TorsaVoToolItemManager.OnMouseLeftButtonDown();
    }  
    #endregion

    #region 속성

    /// <summary>
    /// 디자인 모드 여부를 반환.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected internal bool DesignMode
    {
      // This is read from the element's attached designer property rather than from a stored flag.
      get { return DesignerProperties.GetIsInDesignMode(this); }
    }
    #endregion
  }
}
