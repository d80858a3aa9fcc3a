/*
 * A WPF text box that can outgrow its host panel. When Expand runs, the box leaves its container,
 * joins the MDI frame, is pushed inside the frame's bounds and is revealed by a timer-driven
 * animation. Collapse runs the same animation backwards, and the box then returns to its
 * container. Expand and Collapse set the Expanding flag and a step count. CreateAnimationTimer
 * starts a thread-pool timer whose ticks post DoAnimation to the dispatcher, and the AnimationStep
 * setter either redraws the clip and opacity through UpdateClipRegion or ends the animation and
 * reattaches the box. Most of the input, focus, drag and text overrides also forward their event
 * args to the container held in Container when it is a FlexToolBarTextBox or ComboBoxTextBox.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;


namespace TallaTor
{
  /// <summary>
  /// Keeps its host panel in m_Container even while it is reparented into the MDI frame, so it
  /// always has a place to go back to. The static constructor hooks Width and Height changes so the
  /// class's own Arrange bookkeeping can tell whether the size changed since the last arrange.
  /// </summary>
  internal class FlexBaseTextBox : TextBox
  {
    //--------------------------------------------------------

    #region Event Handler Delegate
    public delegate void HitReturnEventhandler(Object sender, EventArgs e);

    /// <summary>
    /// Raised from OnPreviewKeyUp each time Return is released, with an empty EventArgs. It fires
    /// before the base handler and before the container sees the key, whether or not the box
    /// accepts Return.
    /// </summary>
    public event HitReturnEventhandler HitReturn;

    #endregion

    //--------------------------------------------------------

    #region Local Variables

    private Panel m_Container;

    /// <summary>
    /// Only stored and exposed through ExpandDirection; no layout code in this class reads it.
    /// </summary>
    private FLEX_EXPAND_DIRECTION m_ExpandDirection = FLEX_EXPAND_DIRECTION.DOWNRIGHT;

    //--------------------------------------------------------
    // Size adjust effect variables

    private System.Threading.Timer m_AnimationTimer;
    /// <summary>
    /// Step count of a full animation. Expand and Collapse recompute it from the distance to travel
    /// and cap it at this configured maximum; a theme change reloads the maximum.
    /// </summary>
    private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
    /// <summary>
    /// Current step, from 0 (collapsed or hidden) up to m_nMaxAnimationSteps (fully shown).
    /// UpdateClipRegion turns step divided by maximum into the opacity and the clip size.
    /// </summary>
    private int m_nAnimationStep;
    /// <summary>
    /// Used as both the due time and the period of the timer, in milliseconds.
    /// </summary>
    private int m_nMaxAnimationTimeInterval = 10; // smaller value is faster animating, but after all is subject to CPU's performance
    /// <summary>
    /// Line count seen by the previous TextChanged, so the resize work runs only when the count
    /// changes or is zero.
    /// </summary>
    private int m_nLineCount;
    /// <summary>
    /// Gate between the timer thread and the dispatcher. It is cleared when a tick queues
    /// DoAnimation and set again by the AnimationStep setter, so ticks arriving before the queued
    /// step has run are dropped instead of piling up work on the dispatcher.
    /// </summary>
    private bool m_bAnimationCycleExecuted = true;

    /// <summary>
    /// True from Expand until Collapse or StopAnimation. It decides whether each tick raises or
    /// lowers the step, and whether reaching a bound reattaches the box.
    /// </summary>
    private bool m_bExpanding;

    private bool m_bMultiLine; // Whether it supports multiple lines of input or not.

    /// <summary>
    /// Set on mouse enter and cleared on mouse leave through Hit.
    /// </summary>
    protected bool m_bHit;

    #endregion

    //--------------------------------------------------------

    #region Constructor

    public FlexBaseTextBox()
    {
      // Return is only accepted once MultiLine turns it on. Clipping starts off and is switched on
      // later by Expand and UpdateClipRegion.
      this.AcceptsReturn = false;
      this.AcceptsTab = false;
      this.ClipToBounds = false;

      // Destroy removes these handlers again. Until then the static ThemeChanged event holds a
      // reference to this instance.
      this.TextChanged += new System.Windows.Controls.TextChangedEventHandler(TextBox_TextChanged);
      this.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
      this.LostFocus += new RoutedEventHandler(TextBox_LostFocus);

      ResourcesManager.ThemeChanged += Resource_ThemeChanged;
    }

    /// <summary>
    /// Overrides the Width and Height metadata for this type only, so every size change sets
    /// m_bSizeChanged and, in design mode, keeps m_rectBounds in step.
    /// </summary>
    static FlexBaseTextBox()
    {
      WidthProperty.OverrideMetadata(typeof(FlexBaseTextBox), new FrameworkPropertyMetadata(
                        new PropertyChangedCallback(WidthChangedEvent)));
      HeightProperty.OverrideMetadata(typeof(FlexBaseTextBox), new FrameworkPropertyMetadata(
                        new PropertyChangedCallback(HeightChangedEvent)));
    }

    /// <summary>
    /// Stops any running animation first, which can reattach the box to its container. It then
    /// unhooks the handlers and empties the text.
    /// </summary>
    public virtual void Destroy()
    {
      // 已启动的淡出淡入效果被终止，避免异常返回。
      StopAnimation();

      // A new delegate built from the same method and target compares equal, so these removals
      // detach the handlers added in the constructor.
      this.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(TextBox_TextChanged);
      this.GotFocus -= new RoutedEventHandler(TextBox_GotFocus);
      this.LostFocus -= new RoutedEventHandler(TextBox_LostFocus);

      ResourcesManager.ThemeChanged -= Resource_ThemeChanged;

      Clear();
    }

    /// <summary>
    /// Only the configured maximum is reloaded here; Expand and Collapse clamp their step counts
    /// against it the next time they run.
    /// </summary>
    protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
    {
      m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
    }
    #endregion

    //--------------------------------------------------------

    #region Local Event Handler & Invocator

    protected void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // 当设计模式时
      if (DesignMode)
        return;

      // TextBox控件的单行文本显示模式下无需做任何处理。
      if (LineCount == 0 || m_nLineCount != LineCount)
      {
        // Runs when the line count has changed or is zero. The text is copied into the owning
        // toolbar box's Content.
        if (Container != null && Container is FlexToolBarTextBox)
        {
          FlexToolBarTextBox textbox = Container as FlexToolBarTextBox;

          textbox.Content = this.Text;
        }
        // 当最终的文本末行换行情况下，需修改TextBox控件的尺寸。（当已显示多行时，不做修改）
        if (Parent != null && Parent is SyronixMDIFrame && this.Width > 0)
        {
          // While the box floats in the MDI frame with a set width, its height follows the
          // measured text and the box is pushed back inside the frame. Example: with the frame
          // bottom at 600, a top of 550 and a new height of 80, the box would reach 630, which is
          // past 600, so the top moves to 520.
          double newheight = GetHighLightedTextAreaHeight();
          this.Height = newheight;

          Rect bounds = BoundsAtMDIFrame;
          Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
          
          double newleft = bounds.Left;
          double newtop = bounds.Top;

          bool bAdjust = false;
          // Left is tested before Right, so a box overhanging both edges is aligned to the frame's
          // left edge.
          if (bounds.Left < rectMDIFrame.Left)
          {
            newleft = rectMDIFrame.Left;
            bAdjust = true;
          }
          else if (bounds.Right > rectMDIFrame.Right)
          {
            newleft = rectMDIFrame.Right - bounds.Width;
            bAdjust = true;
          }

          if (bounds.Top < rectMDIFrame.Top)
          {
            newtop = rectMDIFrame.Top;
            bAdjust = true;
          }
          else if ((bounds.Top + newheight) > rectMDIFrame.Bottom)
          {
            newtop = rectMDIFrame.Bottom - newheight;
            bAdjust = true;
          }

          if (bAdjust)
          {
            // The rect is only rebuilt and applied when a clamp moved an edge, because
            // SetBoundsAtMDIFrameCoord also resets Width and Height and arranges the box.
            Rect rect = new Rect(newleft, newtop, bounds.Width, bounds.Height);

            SetBoundsAtMDIFrameCoord(rect);
          }

          // Reapplies the clip and opacity for the new height, then forces an immediate arrange
          // through Refresh.
          UpdateClipRegion();

          Refresh();
        }
      }

      // Stored after all the checks, so the next change is compared against this count.
      m_nLineCount = LineCount;
    }

    protected void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
    {
      // Collapses multi-line boxes and any box in a vertically docked toolbar. Collapse itself
      // does nothing unless the box is currently expanded.
      if (!IsEnabled)
        return;

      // TextBox控件的单行文本显示模式下无需做任何收缩处理。
      if (!MultiLine && !AlignVertical)
        return;

      Collapse();
    }

    /// <summary>
    /// Expands only multi-line boxes outside vertical toolbars. Expand ignores repeat calls while
    /// Expanding is set.
    /// </summary>
    protected void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
    {
      if (!IsEnabled)
        return;

      // 单行文本或垂直停靠时无需展开
      if (!MultiLine || AlignVertical)
        return;

      Expand();
    }
    #endregion

    //--------------------------------------------------------

    #region Local Routines

    #region SizeAdjust Effect Routines

    internal void Collapse()
    {
      // Does nothing unless an expansion is in effect. Clearing Expanding makes later ticks lower
      // the step. If a timer is still running from the expansion, CreateAnimationTimer keeps it,
      // and only the flag and the reset step change what the following ticks do.
      if (!Expanding)
        return;

      Expanding = false;

      // A box that already sits in its own container has nothing floating to animate back.
      if (this.Parent == m_Container)
        return;

      // One step per 10 units of travel, clamped to between 1 and the configured maximum. For
      // example, a width of 45 gives 4 steps if the maximum is at least 4. The step starts at the
      // top, so the reveal shrinks from fully shown.
      if (AlignVertical)
      {
        // 计算淡出动画最大的步骤数
        m_nMaxAnimationSteps = (int)(this.Width / 10);
        m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
        m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

        // 淡出淡入的步数为最大值
        m_nAnimationStep = m_nMaxAnimationSteps;
      }
      else
      {
        // Travel is the gap between the current height and one normal line. For example, a gap of
        // 95 with a maximum of 8 gives min(9, 8) = 8 steps.
        double normalheight = GetNormalTextAreaHeight();
        double difference = Math.Abs(Height - normalheight);

        // 计算淡出动画最大的步骤数
        m_nMaxAnimationSteps = (int)(difference / 10);
        m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
        m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

        // 淡出淡入的步数为最大值
        m_nAnimationStep = m_nMaxAnimationSteps;
      }

      // 启动淡出动画的TIMER
      CreateAnimationTimer();
    }

    internal void Expand()
    {
      // Expanding is set before the early returns below. A box that is already in the MDI frame,
      // or whose target bounds are empty, is therefore marked as expanded without moving.
      if (Expanding)
        return;

      Expanding = true;

      // 已在MDIFrame中显示时，返回
      if (this.Parent == TallaTorDockingManager.MDIParent.MDIFrame)
        return;

      // 计算TextBox需要重新定位的位置尺寸
      Rect bounds = GetNewBoundsAtMDIFrameCoord();

      // The target rect is computed before reparenting, while the box still reports its position
      // inside its container.
      if (bounds.IsEmpty)
        return;

      Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;

      double newleft = bounds.Left;
      double newtop = bounds.Top;

      // 先脱离原有的父窗体，在新的父窗体MainWindow中显示多行数据
      TallaTorUtil.DisConnectFromParent(this);
      // The box is moved into the frame's children. The needed height comes from Container and the
      // toolbar width rather than from Parent, so measuring it after the move gives the same
      // result.
      TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);

      // 取得显示多行文本所需的高度.
      double neededheight = GetHighLightedTextAreaHeight();

      // The same edge clamping as in TextBox_TextChanged, except that the bottom test uses the
      // needed height.
      if (bounds.Left < rectMDIFrame.Left)
      {
        newleft = rectMDIFrame.Left;
      }
      else if (bounds.Right > rectMDIFrame.Right)
      {
        newleft = rectMDIFrame.Right - bounds.Width;
      }

      if (bounds.Top < rectMDIFrame.Top)
      {
        newtop = rectMDIFrame.Top;
      }
      else if ((bounds.Top + neededheight) > rectMDIFrame.Bottom)
      {
        newtop = rectMDIFrame.Bottom - neededheight;
      }

      // Still built with the original height; the height is changed further down for the grow
      // animation.
      Rect rect = new Rect(newleft, newtop, bounds.Width, bounds.Height);

      // 设置新的尺寸与位置
      SetBoundsAtMDIFrameCoord(rect);

      // 将自己位置BringToFront方式
      TallaTorUtil.BringToFront(this);

      // Vertical dock: the full height is set at once with a zero-width clip, and UpdateClipRegion
      // then widens the visible part as the step rises. The step count comes from the width, 10
      // units per step.
      if (AlignVertical)
      {
        this.Height = neededheight;
        // 刷新剪切区域
        ClipToBounds = true;
        Rect rect1 = new Rect(0, 0, 0, neededheight);
        Geometry geometry = new RectangleGeometry(rect1);
        Clip = geometry;
        VisualClip = geometry;

        // 计算动画展开最大的步骤数
        m_nMaxAnimationSteps = (int)(this.Width / 10);
        m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
        m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

        Refresh();
      }
      else
      {
        // Horizontal dock: the clip is set to one normal line first, then the full height is set,
        // so the clip reveals the rest as the step rises. For example, growing from 30 to 110
        // gives 8 steps when the maximum allows it.
        double normalheight = GetNormalTextAreaHeight();

        // 刷新剪切区域
        ClipToBounds = true;
        Rect rect1 = new Rect(0, 0, this.Width, normalheight);
        Geometry geometry = new RectangleGeometry(rect1);
        Clip = geometry;
        VisualClip = geometry;

        // 计算动画展开最大的步骤数
        double difference = Math.Abs(neededheight - this.Height);
        m_nMaxAnimationSteps = (int)(difference / 10);
        m_nMaxAnimationSteps = Math.Min(m_nMaxAnimationSteps, SystemManager.FlexParameters.MaxAnimationSteps);
        m_nMaxAnimationSteps = Math.Max(m_nMaxAnimationSteps, 1);

        this.Height = neededheight;

        Refresh();
      }

      // 启动展开动画的TIMER
      CreateAnimationTimer();
    }

    /// <summary>
    /// Measures a fixed sample word in the box's font and adds 10. No MaxTextWidth is set, so the
    /// sample never wraps, and the result is one line's height plus 10 whatever the current text
    /// is.
    /// </summary>
    internal double GetNormalTextAreaHeight()
    {
      Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal);
      FormattedText formattext = new FormattedText("TextBox", System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                    FlowDirection.LeftToRight, typeface, FontSize, SystemColors.InfoTextBrush);

      // The Alignment property determines the horizontal alignment of the text in the containing
      // text box. Text alignment is enabled when the text box is wider than the text it contains.
      // If the width of the text exceeds the width of the text box, the text wraps to the next line.
      formattext.TextAlignment = TextAlignment.Left;

      // Indicates what to do when the ModelText is wider than the alloted space.
      formattext.Trimming = TextTrimming.WordEllipsis;

      if (!MultiLine)
        formattext.MaxLineCount = 1;

      return formattext.Height + 10;
    }

    /// <summary>
    /// 计算出需要显示的单文本行高度以及当前最高一行文本的高度，两者进行比较。
    /// </summary>
    internal double GetHighLightedTextAreaHeight()
    {
      // Outside a toolbar text box, the current height is kept. A toolbar width that is zero or
      // NaN gives 0.
      if (!(Container is FlexToolBarTextBox))
        return this.Height;

      FlexToolBarTextBox bar = Container as FlexToolBarTextBox;

      double width = bar.TextBoxLength;

      if (width == 0 || double.IsNaN(width))
        return 0;

      double normalheight = GetNormalTextAreaHeight();

      // The extra character makes an empty text measure one line, and makes a text ending in a
      // line break still count its empty last line.
      string strtext = Text + "T";

      Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal);
      FormattedText formattext = new FormattedText(strtext, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                                                    FlowDirection.LeftToRight, typeface, FontSize, SystemColors.InfoTextBrush);

      // The Alignment property determines the horizontal alignment of the text in the containing
      // text box. Text alignment is enabled when the text box is wider than the text it contains.
      // If the width of the text exceeds the width of the text box, the text wraps to the next line.
      formattext.TextAlignment = TextAlignment.Left;
      // Wraps at the toolbar's text width minus 10, so the height grows with the number of wrapped
      // lines. For example, with 16 per line, three lines give 58, which beats a normal 26 and is
      // returned.
      formattext.MaxTextWidth = width - 10;

      // Indicates what to do when the ModelText is wider than the alloted space.
      formattext.Trimming = TextTrimming.None;

      if (!MultiLine)
        formattext.MaxLineCount = 1;

      double highlightedheight = formattext.Height + 10;

      return Math.Max(normalheight, highlightedheight);
    }

    /// <summary>
    /// 创建淡出淡入动画的定时器
    /// </summary>
    private void CreateAnimationTimer()
    {
      // At most one timer exists. A running timer is reused, and IsAnimating reports whether one
      // exists.
      if (m_AnimationTimer != null)
        return;

      TimerCallback tcb = this.AnimationTimer_Elapsed;
      // The single-argument constructor leaves the timer stopped; Change starts it. Its callbacks
      // run on thread-pool threads, so AnimationTimer_Elapsed only posts work to the dispatcher.
      m_AnimationTimer = new System.Threading.Timer(tcb);
      m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
    }

    /// <summary>
    /// 释放淡出淡入动画的定时器
    /// </summary>
    private void DestroyAnimationTimer()
    {
      // Change(-1, -1) stops further ticks before Dispose. Opacity is reset here because
      // UpdateClipRegion only writes the step ratio while a timer exists.
      if (m_AnimationTimer == null)
        return;

      m_AnimationTimer.Change(-1, -1);
      m_AnimationTimer.Dispose();
      m_AnimationTimer = null;
      this.Opacity = 1; // 确保TextBox最终显示为完全显示，非淡出淡入效果
    }

    internal bool IsAnimating
    {
      get
      {
        return m_AnimationTimer != null;
      }
    }

    /// <summary>
    /// Runs on a pool thread. A tick is skipped while a previously queued step has not yet run.
    /// Otherwise DoAnimation is posted at Input priority to the MDI parent's dispatcher, where the
    /// WPF properties can be changed.
    /// </summary>
    protected void AnimationTimer_Elapsed(object sender)
    {
      if (m_AnimationTimer == null)
        return;

      if (!m_bAnimationCycleExecuted)
        return;

      m_bAnimationCycleExecuted = false;

      // 淡出淡入的效果
      TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => DoAnimation(this)));
    }

    /// <summary>
    /// Moves one step in the current direction; the AnimationStep setter does the rest.
    /// </summary>
    internal static void DoAnimation(FlexBaseTextBox textbox)
    {
      if (textbox.Expanding)
        textbox.AnimationStep++;
      else
        textbox.AnimationStep--;
    }

    /// <summary>
    /// Leaving the range 0 to maximum ends the animation: the timer is destroyed, the step is
    /// clamped back into range, and a collapse reattaches the box. For example, with a maximum of
    /// 8, a collapse going from 0 to -1 clamps to 0 and reattaches, while an expansion going from 8
    /// to 9 clamps to 8 and simply stops.
    /// </summary>
    internal int AnimationStep
    {
      get { return m_nAnimationStep; }
      set
      {
        m_nAnimationStep = value;

        if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
        {
          DestroyAnimationTimer();

          if (m_nAnimationStep > m_nMaxAnimationSteps)
            m_nAnimationStep = m_nMaxAnimationSteps;
          if (m_nAnimationStep < 0)
            m_nAnimationStep = 0;

          // After a collapse, the box returns to one normal line and is detached from the frame.
          if (!Expanding)
          {
            this.Height = GetNormalTextAreaHeight();
            TallaTorUtil.DisConnectFromParent(this);

            FlexToolBarTextBox bar = null;
            if (m_Container is FlexToolBarTextBox)
              bar = m_Container as FlexToolBarTextBox;

            // It rejoins its container if it has text or focus. Otherwise the bar's
            // SecondaryTextBox is added in its place if it is not already there. In a vertical
            // toolbar the box is detached but not re-added here.
            if (!AlignVertical)
            {
              if (Text != null && Text.Length > 0)
                m_Container.Children.Add(this);
              else if (IsFocused)
                m_Container.Children.Add(this);
              else if (bar != null && !bar.Children.Contains(bar.SecondaryTextBox))
                bar.Children.Add(bar.SecondaryTextBox);
            }

            // The bar's hover state is recomputed from the current mouse position, and the bar is
            // refreshed.
            if (bar != null)
            {
              bar.Hit = bar.HitTest();
              bar.Refresh();
            }
          }

          // Reopens the gate so the next timer tick can queue another step.
          m_bAnimationCycleExecuted = true;

          return;
        }

        // While the step stays in range, only the clip and opacity change.
        UpdateClipRegion();

        m_bAnimationCycleExecuted = true;
      }
    }

    internal bool Expanding
    {
      get
      {
        return m_bExpanding;
      }
      set
      {
        m_bExpanding = value;
      }
    }

    internal void UpdateClipRegion()
    {
      // Design mode turns clipping off completely.
      if (DesignMode)
      {
        ClipToBounds = false;
        Clip = null;
        VisualClip = null;
        return;
      }

      // For example, step 3 of 8 gives an opacity of 0.375 while the timer runs; without a timer
      // the opacity is 1.
      double ratio = (double)AnimationStep / (double)m_nMaxAnimationSteps;

      this.Opacity = IsAnimating ? ratio : 1;

      Geometry geometry = null;

      // Vertical dock: the visible width is the ratio times Width, anchored at the left edge for a
      // left-docked bar and at the right edge for a right-docked one. For example, a Width of 200
      // at 3 of 8 shows 75, starting at 125 on the right. Other docks leave the geometry null.
      if (AlignVertical)
      {
        FlexToolBarTextBox bar = Container as FlexToolBarTextBox;
        FLEX_DOCKING_ALIGN aligntype = FLEX_DOCKING_ALIGN.UNDEFINED;

        if (bar.Parent is FlexToolBar)
        {
          FlexToolBar flexbar = bar.Parent as FlexToolBar;
          aligntype = flexbar.FlexDock;
        }

        switch (aligntype)
        {
        case FLEX_DOCKING_ALIGN.LEFT:
          {
            // calculate the visible width
            double width = Math.Max(0.0, ((double)AnimationStep / (double)m_nMaxAnimationSteps) * Width);

            Rect rect = new Rect(0, 0, width, Height);

            // Create the clipping region
            geometry = new RectangleGeometry(rect);
          }
          break;
        case FLEX_DOCKING_ALIGN.RIGHT:
          {
            // calculate the visible width
            double width = Math.Max(0.0, ((double)AnimationStep / (double)m_nMaxAnimationSteps) * Width);

            Rect rect = new Rect(Width - width, 0, width, Height);

            // Create the clipping region
            geometry = new RectangleGeometry(rect);
          }
          break;
        default: // FLEX_DOCKING_ALIGN.TOP || FLEX_DOCKING_ALIGN.UNDEFINED
          break;
        }
      }
      else
      {
        // Horizontal dock: there is no clip once the timer is gone. While animating, the visible
        // height runs from the normal height at step 0 to the full Height at the maximum. For
        // example, a normal height of 26, a Height of 106 and a ratio of 0.5 give 66.
        if (!IsAnimating)
        {
          geometry = null;
        }
        else
        {
          double normalheight = GetNormalTextAreaHeight();
          double difference = this.Height - normalheight;
          double height = Math.Max(0.0, (ratio * difference) + normalheight);

          Rect rect = new Rect(0, 0, Width, height);

          // Create the clipping region
          geometry = new RectangleGeometry(rect);
        }
      }

      // The same geometry goes to both Clip and VisualClip. A null geometry turns ClipToBounds off
      // and clears both.
      ClipToBounds = (geometry != null);
      Clip = geometry;
      VisualClip = geometry;
    }
    #endregion

    //--------------------------------------------------------

    /// <summary>
    /// 刷新层次，立即更新布局。
    /// 有很多重要的计算被延迟到下一次重绘再计算，而此时我们要强制重绘，确保立即更新布局
    /// </summary>
    internal void Refresh()
    {
      // 在进入删除状态后，即MDIFrame开始Destroy的过程中，不再运行相关的代码。
      // MDIFrame没有Parent Window，搜索节点的尺寸和位置也无法获得。
      // 因而，此处需要做如下判断。
      if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
        return;

      // 如果当前Parent为Window或ContentPresenter对象，且此Parent已超出视区范围
      // 且此Node已经被删除，所有的尺寸和位置将为0，此时刷新操作会导致剪切线出现。
      // 因而，此处需要排除几种情况。
      if (Parent is FrameworkElement)
      {
        // A parent that has no parent of its own is treated as detached, and no refresh happens.
        FrameworkElement element = Parent as FrameworkElement;

        if (element.Parent == null)
          return;
      }

      // In design mode under a parent that is not one of the library's own types, Bounds is the
      // rect last passed to Arrange; otherwise it comes from TallaTorUtil.
      Rect bounds = this.Bounds;

      if (bounds.IsEmpty)
        return;

      // 当已经设置了Width和Height时，方可进行如下操作。
      bool nowidthset = double.IsNaN(this.Width);
      bool noheightset = double.IsNaN(this.Height);

      // Width and Height are pinned to the current bounds so Arrange lays the box out at that
      // size. Afterwards, NaN is restored for any dimension that was unset before, so auto-sizing
      // is kept.
      InvalidateMeasure();
      InvalidateVisual();
      this.Width = bounds.Width;
      this.Height = bounds.Height;
      Arrange(bounds);

      if (nowidthset)
        this.Width = double.NaN;
      if (noheightset)
        this.Height = double.NaN;
    }
    #endregion

    //--------------------------------------------------------

    #region Properties

    #region Normal Properties

    public virtual bool IsFocused
    {
      // A box without a parent reports no focus, whatever the base property says.
      get
      {
        if (this.Parent == null)
          return false;

        return base.IsFocused;
      }
    }

    /// <summary>
    /// Only stores the value; the equality check skips writes that change nothing.
    /// </summary>
    public bool Hit
    {
      get { return m_bHit; }
      set
      {
        if (m_bHit == value)
          return;

        m_bHit = value;
      }
    }
    #endregion

    //--------------------------------------------------------

    #region Layout Properties

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool DesignMode
    {
      // True in the WPF designer, or when set explicitly through the setter.
      get
      {
        return DesignerProperties.GetIsInDesignMode(this) || m_bDesignMode;
      }
      set
      {
        m_bDesignMode = value;
      }
    }

    /// <summary>
    /// The rect last passed to Arrange. It serves as Bounds in design mode and follows Width and
    /// Height changes there.
    /// </summary>
    private Rect m_rectBounds = Rect.Empty;
    protected bool m_bDesignMode;

    /// <summary>
    /// Hides the base Arrange, so only calls made through this type clear the size-changed flag and
    /// record the rect. SetBoundsAtMDIFrameCoord relies on both to skip arranges that would change
    /// nothing.
    /// </summary>
    public void Arrange(Rect finalRect)
    {
      m_bSizeChanged = false;

      m_rectBounds = finalRect;

      base.Arrange(finalRect);
    }
    internal virtual Rect Bounds
    {
      get
      {
        if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
          return m_rectBounds;

        return TallaTorUtil.GetBounds(this);
      }
    }

    public virtual Rect BoundsAtMDIFrame
    {
      get
      {
        return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
      }
    }

    /// <summary>
    /// True only outside design mode, when the container sits directly in a FlexToolBar docked left
    /// or right.
    /// </summary>
    public bool AlignVertical
    {
      get
      {
        bool bAlignedVertical = false;

        if (Container != null && Container.Parent is FlexToolBar)
        {
          FlexToolBar toolbar = Container.Parent as FlexToolBar;
          bAlignedVertical = !DesignMode && (toolbar.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
            toolbar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT);
        }

        return bAlignedVertical;
      }
    }
    #endregion

    //--------------------------------------------------------

    internal Panel Container
    {
      // The host panel the box returns to after collapsing. Events are forwarded to it when it is
      // a FlexToolBarTextBox or ComboBoxTextBox.
      get { return m_Container; }
      set { m_Container = value; }
    }

    /// <summary>
    /// Turning this on accepts Return and wraps with overflow; turning it off keeps a single
    /// unwrapped line. Both height helpers then cap the measurement at one line.
    /// </summary>
    [Category("Layout")]
    [Browsable(true)]
    public bool MultiLine
    {
      get
      {
        return m_bMultiLine;
      }
      set
      {
        if (m_bMultiLine == value)
          return;

        m_bMultiLine = value;

        this.AcceptsReturn = m_bMultiLine;
        this.TextWrapping = m_bMultiLine ? TextWrapping.WrapWithOverflow : TextWrapping.NoWrap;
      }
    }

    internal FLEX_EXPAND_DIRECTION ExpandDirection
    {
      get { return m_ExpandDirection; }
      set { m_ExpandDirection = value; }
    }

    //--------------------------------------------------------

    #region Static Local Routines

    /// <summary>
    /// Sets the BoundsAtMDIFrame property.
    /// </summary>
    /// <param name="rectNewBoundsAtMDIFrameCoord">desired BoundsAtMDIFrame</param>
    internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
    {
      // 关闭时，Node的Children都被清除，无法获取正常的数据，禁止重新定位。
      if (TallaTorDockingManager.MDIParent.MDIClosing)
        return;

      // 指定的尺寸和位置不为空
      if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
        return;

      // 因MDIFrame本身无父Parent，所以，此处需要做出判断。
      if (Parent == null || !(Parent is Visual))
        return;

      // Also refuses when TallaTorUtil reports that the box is not ready for arrange, or when any
      // coordinate is NaN.
      if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
          double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
          double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
      {
        return;
      }

      // Skips the work when the box is already at the target, no size change has happened since
      // the last Arrange, the initial measure pass is done and the arrange is still valid.
      if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
        return;

      // The target is in frame coordinates. Outside design mode it is converted to screen
      // coordinates and then into the parent's space. In design mode the frame point is passed
      // straight to that second conversion.
      Point point = rectNewBoundsAtMDIFrameCoord.TopLeft;

      if (!DesignMode)
        point = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

      Visual parentContainer = Parent as Visual;
      Point newpoint = TallaTorUtil.ConvertPointFromScreenCoord(parentContainer, point);

      // Setting Width and Height runs the size callbacks, which set m_bSizeChanged; the Arrange
      // call that follows clears it again.
      Width = rectNewBoundsAtMDIFrameCoord.Width;
      Height = rectNewBoundsAtMDIFrameCoord.Height;

      Arrange(new Rect(newpoint, rectNewBoundsAtMDIFrameCoord.Size));
    }

    /// <summary>
    /// Under horizontal docking, the current frame bounds are returned. Under left or right
    /// docking, a box of the bar's base text box size is placed beside the bar, overlapping it by
    /// 5. For example, with a size of 200 wide, a left-docked bar whose right edge is at 30 gives a
    /// left of 25, and a right-docked bar starting at 800 gives 605.
    /// </summary>
    private Rect GetNewBoundsAtMDIFrameCoord()
    {
      Rect newboundsatmdiparent = BoundsAtMDIFrame;

      if (AlignVertical)
      {
        FlexToolBarTextBox barbox = Container as FlexToolBarTextBox;
        FLEX_DOCKING_ALIGN align = FLEX_DOCKING_ALIGN.UNDEFINED;

        if (barbox.Parent is FlexToolBar)
        {
          FlexToolBar bar = barbox.Parent as FlexToolBar;
          align = bar.FlexDock;
        }

        Size size = barbox.GetBaseTextBoxSize();
        Rect rect = barbox.BoundsAtMDIFrame;

        switch (align)
        {
        case FLEX_DOCKING_ALIGN.LEFT:
          newboundsatmdiparent = new Rect(rect.Right - 5, rect.Top,
                                          size.Width, size.Height);
          break;
        case FLEX_DOCKING_ALIGN.RIGHT:
          newboundsatmdiparent = new Rect(rect.Left + 5 - size.Width, rect.Top,
                                          size.Width, size.Height);
          break;
        default: // FLEX_DOCKING_ALIGN.TOP || FLEX_DOCKING_ALIGN.UNDEFINED
          break;
        }
      }

      return newboundsatmdiparent;
    }

    /// <summary>
    /// The point is in MDI frame coordinates. A box without a parent, or with empty bounds, never
    /// counts as hit.
    /// </summary>
    public virtual bool HitTest(Point ptMousePosAtMDIFrame)
    {
      if (Parent == null)
        return false;

      Rect bounds = BoundsAtMDIFrame;

      if (bounds.IsEmpty)
        return false;

      return bounds.Contains(ptMousePosAtMDIFrame);
    }

    /// <summary>
    /// Checks that the bounds are valid, then tests the current mouse position converted to frame
    /// coordinates.
    /// </summary>
    internal virtual bool HitTest()
    {
      if (!TallaTorUtil.IsBoundsValid(this))
        return false;

      Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

      return HitTest(ptMousePosAtMDIFrame);
    }
    #endregion

    //--------------------------------------------------------

    protected override void OnDragEnter(DragEventArgs e)
    {
      // Most overrides from here on run the base handler first and then pass the same event args
      // to the container when it is one of the two composite types; any other container gets
      // nothing.
      base.OnDragEnter(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnDragEnter(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnDragEnter(e);
      }
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
      base.OnDragLeave(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnDragLeave(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnDragLeave(e);
      }
    }

    protected override void OnDragOver(DragEventArgs e)
    {
      base.OnDragOver(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnDragOver(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnDragOver(e);
      }
    }

    protected override void OnDrop(DragEventArgs e)
    {
      base.OnDrop(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnDrop(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnDrop(e);
      }
    }

    protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
    {
      base.OnGiveFeedback(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnGiveFeedback(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnGiveFeedback(e);
      }
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnGotKeyboardFocus(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnGotKeyboardFocus(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnGotKeyboardFocus(e);
      }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        // The preview key-down goes to the container's OnKeyDown, so the container sees the key
        // during the preview phase, ahead of the text box's own key handling.
        textbox.OnKeyDown(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox combobox = m_Container as ComboBoxTextBox;

        combobox.OnKeyDown(e);
      }
    }

    protected override void OnPreviewKeyUp(KeyEventArgs e)
    {
      // HitReturn fires on the key-up of Return before base handling, even when MultiLine is off.
      if (e.Key == Key.Return && HitReturn != null)
      {
        EventArgs args = new EventArgs();

        HitReturn(this, args);
      }

      base.OnPreviewKeyUp(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnKeyUp(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox combobox = m_Container as ComboBoxTextBox;

        combobox.OnKeyUp(e);
      }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      base.OnMouseWheel(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnMouseWheelOnTextEditor(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnMouseWheelOnTextEditor(e);
      }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      // A left press first moves the selection to the start of the text, before the base handler
      // places the caret.
      if (e.ChangedButton == MouseButton.Left)
        Select(0, 0);

      base.OnMouseDown(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnMouseDownOnTextEditor(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnMouseDownOnTextEditor(e);
      }

      // After forwarding, an enabled multi-line box outside vertical toolbars expands on a click,
      // even if it already had focus.
      if (!IsEnabled)
        return;

      if (!MultiLine || AlignVertical)
        return;

      if (Expanding)
        return;

      Expand();
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      // The selection and caret are saved before base handling and restored afterwards, so
      // whatever the base mouse-up does to them is undone.
      int start = SelectionStart;
      int length = SelectionLength;
      int caretindex = CaretIndex;

      base.OnMouseUp(e);

      CaretIndex = caretindex;
      Select(start, length);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnMouseUpOnTextEditor(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnMouseUpOnTextEditor(e);
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Collapses only when the mouse is over neither this box nor its toolbar box, so moving
      // between the floating box and its bar keeps it open.
      Hit = false;

      base.OnMouseLeave(e);

      if (!(Container is FlexToolBarTextBox))
        return;

      if (HitTest())
        return;

      FlexToolBarTextBox bar = Container as FlexToolBarTextBox;

      if (!bar.HitTest())
        Collapse();
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      Hit = true;

      base.OnMouseEnter(e);
    }

    protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
    {
      base.OnLostFocus(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnLostFocus(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnLostFocus(e);
      }

      // The docking manager's active text box is cleared here and set again in OnGotFocus.
      TallaTorDockingManager.ActiveTextBox = null;
    }

    protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
    {
      base.OnGotFocus(e);

      // Single-line boxes select all their text on focus; multi-line boxes keep the caret where it
      // is.
      if (!MultiLine && Text != null)
      {
        // 当控件获得输入焦点后，让其全选
        this.SelectAll();
      }

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnGotFocus(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnGotFocus(e);
      }

      TallaTorDockingManager.ActiveTextBox = this;
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
      base.OnLostKeyboardFocus(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnLostKeyboardFocus(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnLostKeyboardFocus(e);
      }
    }

    protected override void OnSelectionChanged(RoutedEventArgs e)
    {
      base.OnSelectionChanged(e);
      
      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnSelectionChanged(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnSelectionChanged(e);
      }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);

      // base.OnTextChanged raises TextChanged, so TextBox_TextChanged has already resized the box
      // before this Refresh and before the container is told.
      Refresh();

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnTextChanged(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnTextChanged(e);
      }
    }

    protected override void OnTextInput(TextCompositionEventArgs e)
    {
      base.OnTextInput(e);

      if (m_Container is FlexToolBarTextBox)
      {
        FlexToolBarTextBox textbox = m_Container as FlexToolBarTextBox;

        textbox.OnTextInput(e);
      }
      else if (m_Container is ComboBoxTextBox)
      {
        ComboBoxTextBox textbox = m_Container as ComboBoxTextBox;

        textbox.OnTextInput(e);
      }
    }

    protected override void OnVisualParentChanged(DependencyObject oldParent)
    {
      base.OnVisualParentChanged(oldParent);

      if (DesignMode)
        return;

      // The drop shadow is shown only while the box floats in the MDI frame, and is removed when
      // it moves elsewhere.
      if (Parent is SyronixMDIFrame)
        Effect = DesignMode ? null : TallaTorUtil.DefaultDropShadowEffect();
      else
        Effect = null;
    }

    /// <summary>
    /// Ends an expansion at once, whatever the current step. It resets the step to 0, destroys the
    /// timer and reattaches the box the same way the AnimationStep setter does. Destroy calls it.
    /// </summary>
    internal void StopAnimation()
    {
      if (!Expanding && !IsAnimating)
        return;

      Expanding = false;

      m_nAnimationStep = 0;

      // UpdateClipRegion runs while the timer still exists, so it applies an opacity of 0, which
      // DestroyAnimationTimer then resets to 1.
      UpdateClipRegion();
      DestroyAnimationTimer();

      this.Height = GetNormalTextAreaHeight();
      TallaTorUtil.DisConnectFromParent(this);

      FlexToolBarTextBox bar = null;
      
      if (m_Container is FlexToolBarTextBox) 
        bar = m_Container as FlexToolBarTextBox;

      if (!AlignVertical)
      {
        if (Text != null && Text.Length > 0)
          m_Container.Children.Add(this);
        else if (IsFocused)
          m_Container.Children.Add(this);
        else if (bar != null && !bar.Children.Contains(bar.SecondaryTextBox))
          bar.Children.Add(bar.SecondaryTextBox);

        // A second update, now without the timer, removes the clip from a horizontally docked box.
        UpdateClipRegion();

        if (bar != null)
        {
          bar.Hit = bar.HitTest();
          bar.Refresh();
        }
      }
    }

    #region Width/Height Changed Event

    /// <summary>
    /// Set by any Width or Height change and cleared by Arrange. While it is set,
    /// SetBoundsAtMDIFrameCoord does not skip its work.
    /// </summary>
    private bool m_bSizeChanged;
    /// <summary>
    /// The static callbacks only route to the instance method; the type check guards the cast.
    /// </summary>
    private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (!(sender is FlexBaseTextBox))
        return;

      FlexBaseTextBox textbox = sender as FlexBaseTextBox;

      textbox.WidthChangedEvent();
    }

    /// <summary>
    /// Always flags the change. In design mode, once a bounds rect is known and Width is set, the
    /// new width is copied into it so that Bounds follows.
    /// </summary>
    protected virtual void WidthChangedEvent()
    {
      m_bSizeChanged = true;

      if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(Width))
        return;

      m_rectBounds.Width = Width;
    }

    private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (!(sender is FlexBaseTextBox))
        return;

      FlexBaseTextBox textbox = sender as FlexBaseTextBox;

      textbox.HeightChangedEvent();
    }

    /// <summary>
    /// The same handling as the width callback, applied to Height and the height of m_rectBounds.
    /// </summary>
    protected virtual void HeightChangedEvent()
    {
      m_bSizeChanged = true;

      if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(Height))
        return;

      m_rectBounds.Height = Height;
    }
    #endregion

    #endregion
  }
}
