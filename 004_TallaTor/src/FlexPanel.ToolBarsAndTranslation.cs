/*
 * Places a panel's toolbars and virtual tool strips into one of four edge sub-panels (caption,
 * bottom, left, right), chosen by each item's dock side. When this panel is the selected page of a
 * tab sheet, the same changes are passed on to that sheet. It also polls the mouse with a timer
 * and pops up a caption-button tooltip once the pointer rests. A ManualResetEvent tracks whether
 * the current content has loaded, and the hide-panel animation is handed from a short-lived thread
 * to the UI dispatcher. For sliding, BeginTranslation raises the step counters, TranslatePanel and
 * ShiftPanel set or move the start and end coordinates, AnimatedPanel interpolates between them,
 * and StopAnimatedPanel resets all of it once the nesting count reaches zero; most of this runs
 * only in full-view mode.
 */
namespace TallaTor
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media.Animation;
	using System.Windows.Media;
	using System.Threading;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.TextFormatting;
	using System.Windows.Threading;
	using System.Windows.Controls.Primitives;


	using Microsoft.Windows.Design.Interaction;
	using System.Linq;

	using Microsoft.Windows.Design.Metadata;
	using Microsoft.Windows.Design.Features;
	using System.Windows.Markup;
	
	public partial class FlexPanel : Panel
	{
		/// <summary>
		/// Before the first layout, saved settings can veto the insert. A toolbar whose saved
		/// virtual strip is loaded and belongs to another panel (PID differs from this ID) is
		/// skipped. So is a toolbar with no strip settings whose own toolbar settings are marked
		/// loaded. After the first layout, no such check is made.
		/// </summary>
		internal void InsertToolBar( FlexToolBar toolbar, ToolBarInsertPos nInsertPos, VirtualToolStrip virtualToolStrip, int nBandIndex )
		{
			if ( !FirstLayoutDone )
			{
				// 如果有布局信息，并且它的父亲不是自己，则不加
				VTSSettings vtsSettings = null;
				if ( TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID( toolbar.ID, ref vtsSettings ) )
				{
					if ( vtsSettings.Loaded && vtsSettings.PID != ID )
					{
						return;
					}
				}

				// Toolbar-level settings are checked only when the strip lookup left vtsSettings
				// null. A strip setting that belongs to this panel, or that is not yet loaded,
				// lets the insert go ahead without this second check.
				if ( vtsSettings == null )
				{
					TSSettings tsSettings = null;
					if ( TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID( toolbar.ID, ref tsSettings ) )
					{
						if ( tsSettings.Loaded )
						{
							return;
						}
					}
				}
			}
			// Any dock value other than LEFT, RIGHT or BOTTOM, TOP included, goes to the caption
			// panel.
			switch ( toolbar.FlexDock )
			{
				case FLEX_DOCKING_ALIGN.LEFT:
					m_LeftPanel.InsertToolBar( toolbar, nInsertPos, virtualToolStrip, nBandIndex );
					break;
				case FLEX_DOCKING_ALIGN.RIGHT:
					m_RightPanel.InsertToolBar( toolbar, nInsertPos, virtualToolStrip, nBandIndex );
					break;
				case FLEX_DOCKING_ALIGN.BOTTOM:
					m_BottomPanel.InsertToolBar( toolbar, nInsertPos, virtualToolStrip, nBandIndex );
					break;
				default:
					m_CaptionPanel.InsertToolBar( toolbar, nInsertPos, virtualToolStrip, nBandIndex );
					break;
			}
			// Accessories are copied to the parent sheet only while this page is its selected tab,
			// so the sheet shows tools of the visible page alone.
			if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
			{
				FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet ( this );
				if( parentSheet != null && parentSheet.SelectedTab == this )
				{
					parentSheet.AddAccessoriesFrom( this );
				}
			}
			// The historical strip IDs are refreshed only after the toolbar has been placed and
			// mirrored.
			UpdateHistoricalVirtualToolStripsID();
		}

		/// <summary>
		/// Tries removal on all four sub-panels instead of switching on FlexDock, so the bar is
		/// taken out wherever it sits, then Refresh lays the panel out again.
		/// </summary>
		public virtual void RemoveToolBar ( FlexToolBar bar )
		{
			m_LeftPanel.RemoveToolBar( bar );
			m_RightPanel.RemoveToolBar( bar );
			m_CaptionPanel.RemoveToolBar( bar );
			m_BottomPanel.RemoveToolBar( bar );
			this.Refresh();
		}

		/// <summary>
		/// Clears the toolbars of all four sub-panels; unlike RemoveToolBar, no Refresh follows
		/// here.
		/// </summary>
		internal void RemoveAllToolBar()
		{
			m_LeftPanel.RemoveAllToolBars();
			m_RightPanel.RemoveAllToolBars();
			m_CaptionPanel.RemoveAllToolBars();
			m_BottomPanel.RemoveAllToolBars();
		}

		internal void RemoveVirtualToolStrip( VirtualToolStrip virtualToolStrip )
		{
			// Routed by the strip's current Dock; an unlisted dock value removes nothing from the
			// sub-panels, yet the tab-sheet step below still runs.
			switch ( virtualToolStrip.Dock )
			{
				case FLEX_DOCKING_ALIGN.LEFT:
					m_LeftPanel.RemoveVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.RIGHT:
					m_RightPanel.RemoveVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.TOP:
					m_CaptionPanel.RemoveVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.BOTTOM:
					m_BottomPanel.RemoveVirtualToolStrip( virtualToolStrip );
					break;
				default:
					break;
			}

			if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
			{
				FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet ( this );
				if( parentSheet != null && parentSheet.SelectedTab == this )
				{
					parentSheet.RemoveVirtualToolStrip( virtualToolStrip );
				}
			}
		}

		/// <summary>
		/// Rebuilds strips from the four saved ID lists, in the order top, bottom, left, right. An
		/// existing strip is fetched from the manager and re-parented to the matching edge; an
		/// unknown ID gets a new strip carrying that ID. InsertVirtualToolStrip, unlike
		/// AddVirtualToolStrip, does not itself call UpdateHistoricalVirtualToolStripsID while
		/// these lists are enumerated.
		/// </summary>
		protected void LoadVirtualToolStrips()
		{
			VirtualToolStrip virtualToolStrip;
			int nIndex;
			foreach ( long lID in m_PanelSettings.HistVIDs_T )
			{
				virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID( lID );
				if ( virtualToolStrip == null )
				{
					// The new strip is created with the same edge panel and Dock, so
					// InsertVirtualToolStrip routes it back to the caption panel.
					virtualToolStrip = new VirtualToolStrip( CaptionPanel, FLEX_DOCKING_ALIGN.TOP );
					virtualToolStrip.ID = lID;
				}
				else
				{
					virtualToolStrip.SetParent( CaptionPanel, FLEX_DOCKING_ALIGN.TOP );
				}
				// Each strip is placed at the index the manager reports for its ID rather than
				// appended, so the saved order within an edge is kept.
				nIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex( lID );
				InsertVirtualToolStrip( nIndex, virtualToolStrip );
			}
			foreach ( long lID in m_PanelSettings.HistVIDs_B )
			{
				virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID( lID );
				if ( virtualToolStrip == null )
				{
					virtualToolStrip = new VirtualToolStrip( BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM );
					virtualToolStrip.ID = lID;
				}
				else
				{
					virtualToolStrip.SetParent( BottomPanel, FLEX_DOCKING_ALIGN.BOTTOM );
				}
				nIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex( lID );
				InsertVirtualToolStrip( nIndex, virtualToolStrip );
			}
			foreach ( long lID in m_PanelSettings.HistVIDs_L )
			{
				virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID( lID );
				if ( virtualToolStrip == null )
				{
					virtualToolStrip = new VirtualToolStrip( LeftPanel, FLEX_DOCKING_ALIGN.LEFT );
					virtualToolStrip.ID = lID;
				}
				else
				{
					virtualToolStrip.SetParent( LeftPanel, FLEX_DOCKING_ALIGN.LEFT );
				}
				nIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex( lID );
				InsertVirtualToolStrip( nIndex, virtualToolStrip );
			}
			foreach ( long lID in m_PanelSettings.HistVIDs_R )
			{
				virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID( lID );
				if ( virtualToolStrip == null )
				{
					virtualToolStrip = new VirtualToolStrip( RightPanel, FLEX_DOCKING_ALIGN.RIGHT );
					virtualToolStrip.ID = lID;
				}
				else
				{
					virtualToolStrip.SetParent( RightPanel, FLEX_DOCKING_ALIGN.RIGHT );
				}
				nIndex = TallaTorDockingManager.GetPreviousVirtualToolStripIndex( lID );
				InsertVirtualToolStrip( nIndex, virtualToolStrip );
			}
		}

		/// <summary>
		/// Appends the strip to the sub-panel named by its Dock; null is ignored. It then mirrors
		/// to the selected tab sheet and refreshes the historical IDs.
		/// </summary>
		internal void AddVirtualToolStrip( VirtualToolStrip virtualToolStrip )
		{
			if ( virtualToolStrip == null )
				return;

			switch ( virtualToolStrip.Dock )
			{
				case FLEX_DOCKING_ALIGN.TOP:
					m_CaptionPanel.AddVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.BOTTOM:
					m_BottomPanel.AddVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.LEFT:
					m_LeftPanel.AddVirtualToolStrip( virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.RIGHT:
					m_RightPanel.AddVirtualToolStrip( virtualToolStrip );
					break;
				default:
					break;
			}
			
			if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
			{
				FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet ( this );
				if( parentSheet != null && parentSheet.SelectedTab == this )
				{
					parentSheet.AddVirtualToolStrip( virtualToolStrip );
				}
			}
			UpdateHistoricalVirtualToolStripsID();
		}

		/// <summary>
		/// Same routing as AddVirtualToolStrip but at position nIndex. The tab sheet still receives
		/// a plain add, and the historical IDs are not refreshed here.
		/// </summary>
		internal void InsertVirtualToolStrip( int nIndex, VirtualToolStrip virtualToolStrip )
		{
			if ( virtualToolStrip == null )
				return;

			switch ( virtualToolStrip.Dock )
			{
				case FLEX_DOCKING_ALIGN.TOP:
					m_CaptionPanel.InsertVirtualToolStrip( nIndex, virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.BOTTOM:
					m_BottomPanel.InsertVirtualToolStrip( nIndex, virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.LEFT:
					m_LeftPanel.InsertVirtualToolStrip( nIndex, virtualToolStrip );
					break;
				case FLEX_DOCKING_ALIGN.RIGHT:
					m_RightPanel.InsertVirtualToolStrip( nIndex, virtualToolStrip );
					break;
				default:
					break;
			}
			
			if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
			{
				FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet ( this );
				if( parentSheet != null && parentSheet.SelectedTab == this )
				{
					parentSheet.AddVirtualToolStrip( virtualToolStrip );
				}
			}
		}

		/// <summary>
		/// Only re-parents the strip to the edge panel matching its Dock; it does not add it to
		/// that panel. Any other dock value leaves the strip as it was.
		/// </summary>
		internal void UpdateVirtualToolStrip( VirtualToolStrip virtualToolStrip )
		{
			if ( virtualToolStrip == null )
				return;

			switch ( virtualToolStrip.Dock )
			{
				case FLEX_DOCKING_ALIGN.TOP:
					virtualToolStrip.SetParent( m_CaptionPanel, virtualToolStrip.Dock );
					break;
				case FLEX_DOCKING_ALIGN.BOTTOM:
					virtualToolStrip.SetParent( m_BottomPanel, virtualToolStrip.Dock );
					break;
				case FLEX_DOCKING_ALIGN.LEFT:
					virtualToolStrip.SetParent( m_LeftPanel, virtualToolStrip.Dock );
					break;
				case FLEX_DOCKING_ALIGN.RIGHT:
					virtualToolStrip.SetParent( m_RightPanel, virtualToolStrip.Dock );
					break;
			}
		}

		private void CreateMouseHoverTimer( int nPeriod )
		{
			// The current position is the baseline that the first tick compares against.
			m_ptPreviousMousePos = Mouse.GetPosition( this );
			// The timer is built once and then reused; repeated calls only restart it.
			if ( m_MouseHoverTimer == null )
			{
				TimerCallback timerCallback = new TimerCallback ( MouseHoverTimer_Elapsed );
				m_MouseHoverTimer = new Timer ( timerCallback ); // 如果带 dueTime 参数就崩，因为第二次开时线程崩，所以改为 null, 加了，不知道为什么
			}
			// Due time and period are both nPeriod: with 500 the first check runs 500 ms later and
			// then every 500 ms until the timer is destroyed.
			m_MouseHoverTimer.Change ( nPeriod, nPeriod );
		}

		private void DestroyMouseHoverTimer()
		{
			if ( m_MouseHoverTimer == null )
				return;
			// Timeout values of -1 stop further ticks before disposal. The field is then nulled,
			// which makes later destroy calls no-ops and lets a late callback return early.
			m_MouseHoverTimer.Change ( -1, -1 );
			m_MouseHoverTimer.Dispose ();
			m_MouseHoverTimer = null;
		}

		protected void MouseHoverTimer_Elapsed ( object sender )
		{
			if ( m_MouseHoverTimer == null ) // qDebug 此行是个优化，当关闭工程的最后一个界面时只走到下面代码时崩了，见得也就是此时定时器还在，所以直接离开就 OK 了
				return;
			// The callback runs on a thread-pool thread, but Mouse.GetPosition and the tooltip
			// need the UI thread, so the check is posted to the MDI parent's dispatcher at Send
			// priority.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( DispatcherPriority.Send, new Action ( delegate()
			{
				FlexPanel.DetectMouseHover( this );
			} ) );
		}

		/// <summary>
		/// Static entry point for the dispatched delegate; it just forwards to the instance method.
		/// </summary>
		internal static void DetectMouseHover( FlexPanel panel )
		{
			panel.DetectMouseHover();
		}

		internal void DetectMouseHover()
		{
			// A hover means the pointer sat at the same spot on two ticks in a row. At (10,10) on
			// both ticks MouseHover runs; a move to (12,10) only becomes the new baseline.
			Point ptMousePos = Mouse.GetPosition( this );
			if ( ptMousePos == m_ptPreviousMousePos ) // qDebug 此条件用来处理拖动鼠标时无反应 
				MouseHover();
			m_ptPreviousMousePos = ptMousePos;
		}

		protected void MouseHover()
		{
			// The timer is destroyed first, so one CreateMouseHoverTimer call yields at most one
			// tooltip.
			DestroyMouseHoverTimer();

			if ( Parent == null ) // qDebug 如果触发时 Parent 还为 null, 就没有必要再显示回调函数了
				return;

			if ( LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE && Mouse.LeftButton != MouseButtonState.Pressed ) // qDebug 处理拖动菜单项时如果出现悬停帮助也不是我们想要的
			{
				PopupToolTip ();
			}
		}

		protected void PopupToolTip()
		{
			// A null text means the hit button has no tooltip, so any shown tooltip is hidden.
			string sText = GetButtonToolTipText ( LastHitButtonID );
			if ( sText == null )
			{
				ToolTipControl.Hide ();
				return;
			}
			// The tooltip is shown again at the mouse position, in MDI-frame coordinates, only
			// when its text changed or it is detached. If the same text is already showing,
			// StopHiding keeps it open.
			if ( ToolTipControl.ToolTipText != sText || ToolTipControl.Parent == null )
			{
				Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame ();
				ToolTipControl.Show ( sText, ptMousePos );
			}
			else
				ToolTipControl.StopHiding ();
		}

		internal void StopAllButtonAnimation()
		{
			// Each sub-panel is touched only when it exists and is attached to a parent.
			if ( CaptionPanel != null && CaptionPanel.Parent != null )
				CaptionPanel.StopAllButtonAnimation();
			if ( LeftPanel != null && LeftPanel.Parent != null )
				LeftPanel.StopAllButtonAnimation();
			if ( RightPanel != null && RightPanel.Parent != null )
				RightPanel.StopAllButtonAnimation();
			if ( BottomPanel != null && BottomPanel.Parent != null )
				BottomPanel.StopAllButtonAnimation();
		}

		// 在 reset 时就安排它们的位置，那么在 LoadState 后如果有值保证它们能显示
		public void EnsureVisible()
		{	
			// Builds the visible area: the MDI client area, or in full view the frame without its
			// margins. It intersects that with this panel's frame bounds, and when nothing
			// overlaps it arranges the panel again at its own Bounds.
			if ( DesignMode || AutoHide || Parent == null ) // qDebug 务必加 AutoHide 条件，否则会欺骗最下主框架的判断条件，致使会进入 autohide 子模块
				return;

			if ( Visibility == System.Windows.Visibility.Hidden ) // 关闭的当前 tab, 不用处理它的可见性
				return;

			// Bounds is taken before the intersection; only the local rect is changed by
			// Intersect.
			Rect rectBounds = this.Bounds;
			Rect rectBoundsAtMDIFrame = this.BoundsAtMDIFrame;
			Rect rect = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
			if ( TallaTorDockingManager.Settings.FullView )
				rect = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
			rect.Intersect ( rectBoundsAtMDIFrame );
			if ( rect.IsEmpty )
			{
				this.InvalidateArrange();
				this.Arrange ( rectBounds ); // 超出范围时，无定时器可用，只好 arrange
			}
		}
	 
		/// <summary>
		/// Static property-change callback. Senders that are not FlexPanel are ignored; others get
		/// the old and new values passed to the instance overload.
		/// </summary>
		private static void ContentChangedEvent ( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			if( !(sender is FlexPanel ) )
				return;
			FlexPanel panel = sender as FlexPanel;
			panel.ContentChangedEvent ( e.OldValue, e.NewValue );
		}

		// 当外界想指定一个 content 时，无论什么时候想指定都可以指定
		// 注意 openfile 的时候有顺序产生，如果有围绕 content 属性锁定的内容不要太早处理，否则会导致 pf 错误
		protected virtual void ContentChangedEvent ( object oldContent, object newContent )
		{  
			// ContentLoadedEvent is set whenever content is replaced, so a thread in
			// WaitForAllEvents is not left waiting on content that is going away. Even old content
			// that is not a FrameworkElement sets it.
			if ( oldContent != null )
			{
				FrameworkElement oldElement = oldContent as FrameworkElement;
                ContentLoadedEvent.Set();
				if ( oldElement != null )
					oldElement.Loaded -= this.Content_Loaded;
			}

			if ( newContent != null )
			{
				FrameworkElement newElement = newContent as FrameworkElement;
				// Non-element content and already loaded elements count as loaded at once.
				// Otherwise the event is reset until Content_Loaded signals it.
				if ( newElement == null || newElement.IsLoaded ) // 某些设计时间的情况下在这出 load 已经完成
                    ContentLoadedEvent.Set();
                else
                {
                    ContentLoadedEvent.Reset();
                    newElement.Loaded += new RoutedEventHandler(this.Content_Loaded);
                }
			}

			// Subscribers hear every change, including those made before initialization, because
			// the event fires before the IsInitialized check.
			if ( ContentChanged != null )
				ContentChanged ( this,new DependencyPropertyChangedEventArgs(ContentProperty, oldContent, newContent) );
			if ( !IsInitialized ) // 为满足下面第一条函数中的条件
				return;

			if ( newContent != null && newContent is FrameworkElement ) // 运行时
			{
				FrameworkElement newElement = newContent as FrameworkElement;
				// An element already present keeps its place among the children; only a missing
				// one is added at the end.
				if ( !Children.Contains ( newElement ) )
					Children.Add ( newElement ); // 防止上次设置后被动过删了它，再设一次 qDebug content 不一定是最后面一个，指定它在最后不是什么好事，由建的顺序决定吧
			}

			// 当所有的子元素都被删除掉后，找到一个外部的元素，认为它就是新的 content
			if ( newContent == null )
			{
				// Every external child found is assigned as Content in turn, so when several
				// qualify the last one wins.
				foreach ( UIElement child in Children ) 
				{ 
					if( child != null && IsExternalChild(child) ) 
						Content = child;
				} 
			}

			// Tab pages return here without a Refresh.
			if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
				return;

			Refresh();
		}

		protected void Content_Loaded ( object sender, RoutedEventArgs e )
		{
			// One-shot handler: it unhooks itself and then releases any WaitForAllEvents caller.
			FrameworkElement newElement = sender as FrameworkElement;
			newElement.Loaded -= this.Content_Loaded;
			ContentLoadedEvent.Set();
		}

		// 开始消隐框架动画进程
		protected void StartHidePanelAnimation()
		{
			// Skipped when animation is off globally or for this panel. A tab page also waits
			// until its parent sheet has done its first layout.
			if ( !TallaTorDockingManager.AllowAnimation || this.NoAnimate )
				return;
			if ( this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
			{
				FlexPanelTabSheet sheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID ( this.ParentTabSheetID );
				if ( sheet == null || !sheet.FirstLayoutDone )
					return;
			}
			// While the field holds a thread, further starts are ignored. The worker clears it as
			// its first step, so the guard lasts only until that thread runs.
			if ( m_ThreadHidePanelAnimation != null ) // qDebug 此条件是考虑到快速多次点击 toolbar 按钮产生的动画不能同步问题
				return;
			m_ThreadHidePanelAnimation = new Thread ( new ThreadStart( StartHidePanelAnimationProc ) );
			m_ThreadHidePanelAnimation.Start ();
		}

		internal void StartHidePanelAnimationProc()
		{
			// The worker does no UI work; it clears the guard field and posts the real start to
			// the UI dispatcher at Input priority.
			Thread.BeginCriticalRegion();
			m_ThreadHidePanelAnimation = null;
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( DispatcherPriority.Input, new Action ( delegate()
			{
				FlexPanel.DoStartHidePanelAnimation( this );
			} ) );
			Thread.EndCriticalRegion();
		}

		/// <summary>
		/// Static entry point for the dispatched delegate.
		/// </summary>
		internal static void DoStartHidePanelAnimation( FlexPanel panel )
		{
			panel.DoStartHidePanelAnimation();
		}

		// 要考虑出现在不同容器中的各种可能，基本观点，出现在哪里就删了它，再在新的地方加上它
		internal void DoStartHidePanelAnimation()
		{
			// A panel not yet on the MDI frame is clipped to nothing, detached from any other
			// parent, and then added to the frame and brought to front. Clipping comes first, so
			// it is not drawn at its old size while moving.
			if ( !TallaTorDockingManager.MDIParent.MDIFrame.Children.Contains ( this ) )
			{
				MakeInvisible();

				if ( Parent != null && Parent != TallaTorDockingManager.MDIParent.MDIFrame )
				{
					TallaTorUtil.DisConnectFromParent( this );
				}

				if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
				{
					FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet( this );
					// When this selected page has no content but its sheet does, the sheet's
					// content is detached from the sheet and taken back as this page's child
					// before the page moves to the frame.
					if ( parentSheet != null && parentSheet.SelectedTab == this &&  Content == null && parentSheet.Content != null ) // 看似有误，其实是记忆性恢复
					{
						Object contentObject = parentSheet.Content;
						TallaTorUtil.DisConnectFromParent( parentSheet.Content as FrameworkElement );
						Children.Add( contentObject as UIElement );
					}
				}
				
				TallaTorDockingManager.MDIParent.MDIFrame.Children.Add ( this );
				TallaTorUtil.BringToFront ( this );
			}
			if ( Visibility != Visibility.Visible ) // 由于本过程不一定涉及到 animate，所以不能把这句放进动画启动过程中
				Visibility = Visibility.Visible;
			
			// The step counter starts at its maximum and Expanding is cleared before Update and
			// StartAnimation read them.
			m_nAnimationStep = m_nMaxAnimationSteps;
			this.Expanding = false;
			this.Update();
			StartAnimation();
		}

		protected virtual void WaitForAllEvents()
		{
			// Blocks the calling thread until ContentLoadedEvent is set by Content_Loaded or by a
			// content change.
			WaitHandle.WaitAll(new ManualResetEvent[] {ContentLoadedEvent});
		}

		internal void MakeInvisible()
		{
			// 采用裁剪方法和直接设为 Hidden 属性的区别，前者对容器外层的visible属性值不影响，
			// 而后者对容器本身的显示有影响
			this.ClipToBounds = true;
			// A zero-size rectangle clips away all drawing while layout size and position stay
			// unchanged.
			RectangleGeometry rg = new RectangleGeometry(new Rect(new Size(0.0,0.0)),0,0);
			this.Clip = rg;
			this.VisualClip = rg;
		}

		// 重绘位置
		protected virtual void UpdateDividers()
		{
			// Splitters are placed only for a docked panel that is not animating and has non-empty
			// frame bounds.
			if ( !IsDocked() || IsAnimating )
				return;
			// 得到框架位置信息
			Rect rectBoundsAtMDIFrame = this.BoundsAtMDIFrame;
			if ( rectBoundsAtMDIFrame.IsEmpty )
				return;
			// Each splitter hugs one edge outside the panel. With bounds (100,50,300,200) and
			// thickness 4: left (96,50,4,200), right (400,50,4,200), top (100,46,300,4), bottom
			// (100,250,300,4).
			foreach ( FlexSplitter spliter in LeftDividers )
			{
				spliter.SetBoundsAtMDIFrameCoord ( new Rect ( rectBoundsAtMDIFrame.X - spliter.Width, rectBoundsAtMDIFrame.Y, spliter.Width, rectBoundsAtMDIFrame.Height ) );
			}
			foreach ( FlexSplitter spliter in RightDividers )
			{
				spliter.SetBoundsAtMDIFrameCoord ( new Rect ( rectBoundsAtMDIFrame.Right, rectBoundsAtMDIFrame.Y, spliter.Width, rectBoundsAtMDIFrame.Height ) );
			}
			foreach ( FlexSplitter spliter in TopDividers )
			{
				spliter.SetBoundsAtMDIFrameCoord ( new Rect ( rectBoundsAtMDIFrame.X, rectBoundsAtMDIFrame.Y - spliter.Height, rectBoundsAtMDIFrame.Width, spliter.Height ) );
			}
			foreach ( FlexSplitter spliter in BottomDividers )
			{
				spliter.SetBoundsAtMDIFrameCoord ( new Rect ( rectBoundsAtMDIFrame.X, rectBoundsAtMDIFrame.Bottom, rectBoundsAtMDIFrame.Width, spliter.Height ) );
			}
		}

		// 设定或延长动画的起止位置
		internal void TranslatePanel ( double dTranslation, bool bExpand )
		{
			// Does nothing outside full view. Virtual-page rectangles move only when both are set:
			// left and top docks add dTranslation, right and bottom subtract it.
			if ( !TallaTorDockingManager.Settings.FullView )
				return;

			// 自己是虚拟页，还得动画它的归属框架 qDebug
			if ( !m_rectStartVirtualPageBoundsAtMDIFrame.IsEmpty && !m_rectEndVirtualPageBoundsAtMDIFrame.IsEmpty )
			{
				switch ( this.FlexDock )
				{
					case FLEX_DOCKING_ALIGN.LEFT:
						m_rectStartVirtualPageBoundsAtMDIFrame.X += dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.X += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.RIGHT:
						m_rectStartVirtualPageBoundsAtMDIFrame.X -= dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.X -= dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.TOP:
						m_rectStartVirtualPageBoundsAtMDIFrame.Y += dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.Y += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.BOTTOM:
						m_rectStartVirtualPageBoundsAtMDIFrame.Y -= dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.Y -= dTranslation;
						break;
					default:
						break;
				}
			}

			// NaN endpoints mean no slide is under way, so both are set from the current Left or
			// Top. Expanding moves left and top panels by +dTranslation and right and bottom by
			// -dTranslation; collapsing reverses the sign. Example: a left panel at 200 expanding
			// by 50 gets start 200 and end 250.
			if ( double.IsNaN( this.TranslateStartAtMDIFrame ) || double.IsNaN( this.TranslateEndAtMDIFrame ) )
			{
				switch ( this.FlexDock )
				{
					case FLEX_DOCKING_ALIGN.LEFT:
						if ( bExpand )
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Left;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame + dTranslation;
						}
						else
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Left;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame - dTranslation;
						}
						break;
					case FLEX_DOCKING_ALIGN.RIGHT:
						if ( bExpand )
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Left;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame - dTranslation;
						}
						else
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Left;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame + dTranslation;
						}
						break;
					case FLEX_DOCKING_ALIGN.TOP:
						if ( bExpand )
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Top;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame + dTranslation;
						}
						else
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Top;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame - dTranslation;
						}
						break;
					case FLEX_DOCKING_ALIGN.BOTTOM:
						if ( bExpand )
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Top;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame - dTranslation;
						}
						else
						{
							this.TranslateStartAtMDIFrame = BoundsAtMDIFrame.Top;
							this.TranslateEndAtMDIFrame = this.TranslateStartAtMDIFrame + dTranslation;
						}
						break;
					default:
						break;
				}
			}
			else
			{
				// During a slide only the end point of a left or right panel moves on: a second
				// left expand of 30 turns end 250 into 280. Top and bottom endpoints stay as they
				// were.
				switch ( this.FlexDock )
				{
					case FLEX_DOCKING_ALIGN.RIGHT:
						TranslateEndAtMDIFrame -= dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.LEFT:
						TranslateEndAtMDIFrame += dTranslation;
						break;
					default:
						break;
				}
			}
			// Every call, whichever branch ran, ends by passing dTranslation to the page hook.
			this.TranslateAnimatingPages ( dTranslation );
		}

		/// <summary>
		/// Empty by default; a derived panel overrides it to move its own animating pages.
		/// </summary>
		protected virtual void TranslateAnimatingPages ( double dTranslation )
		{
		}

		// 仅移动开始点和结束点，不移动当前过程点
		internal void ShiftPanel( double dTranslation, bool bExpand )
		{
			// Unlike TranslatePanel, it moves start and end by the same amount and leaves
			// CurrentTranslateStep alone, so the slide keeps its progress but lands dTranslation
			// further on. Example: right dock with start 500, end 450 and shift 20 gives 480 and
			// 430.
			if ( !TallaTorDockingManager.Settings.FullView )
				return;

			// 自己是虚拟页，还得动画它的归属框架 qDebug
			if ( !m_rectStartVirtualPageBoundsAtMDIFrame.IsEmpty && !m_rectEndVirtualPageBoundsAtMDIFrame.IsEmpty )
			{
				switch ( this.FlexDock )
				{
					case FLEX_DOCKING_ALIGN.LEFT:
						m_rectStartVirtualPageBoundsAtMDIFrame.X += dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.X += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.RIGHT:
						m_rectStartVirtualPageBoundsAtMDIFrame.X -= dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.X -= dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.TOP:
						m_rectStartVirtualPageBoundsAtMDIFrame.Y += dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.Y += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.BOTTOM:
						m_rectStartVirtualPageBoundsAtMDIFrame.Y -= dTranslation;
						m_rectEndVirtualPageBoundsAtMDIFrame.Y -= dTranslation;
						break;
					default:
						break;
				}
			}

			// With no slide under way there are no endpoints to move; only the virtual-page
			// rectangles above may have shifted.
			if ( double.IsNaN( this.TranslateStartAtMDIFrame ) || double.IsNaN( this.TranslateEndAtMDIFrame ) )
			{
				return;
			}
			else
			{
				switch ( this.FlexDock )
				{
					case FLEX_DOCKING_ALIGN.RIGHT:
						TranslateStartAtMDIFrame -= dTranslation;
						TranslateEndAtMDIFrame -= dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.LEFT:
						TranslateStartAtMDIFrame += dTranslation;
						TranslateEndAtMDIFrame += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.TOP:
						TranslateStartAtMDIFrame += dTranslation;
						TranslateEndAtMDIFrame += dTranslation;
						break;
					case FLEX_DOCKING_ALIGN.BOTTOM:
						TranslateStartAtMDIFrame -= dTranslation;
						TranslateEndAtMDIFrame -= dTranslation;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Steps CurrentTranslateStep back or forward by one and redraws. It does nothing outside
		/// full view or before endpoints exist, and the step is not bounded here.
		/// </summary>
		internal void AnimatedPanel( bool bReverse )
		{
			if ( !TallaTorDockingManager.Settings.FullView )
				return;

			if ( double.IsNaN( this.TranslateStartAtMDIFrame ) || double.IsNaN( this.TranslateEndAtMDIFrame ) )
			{
				return;
			}

			// 按正反序递进，描绘
			if ( bReverse )
			{
				--CurrentTranslateStep;
			}
			else
			{
				++CurrentTranslateStep;
			}
			AnimatedPanel();
		}

		/// <summary>
		/// Linear interpolation. With start 200, end 250, step 2 and 5 maximum steps, 200 + 50*2/5
		/// = 220. Left and right docks change Left only; top and bottom change Top only.
		/// </summary>
		internal virtual void AnimatedPanel()
		{
			Rect rectBounds = this.BoundsAtMDIFrame;
			double dLeft = rectBounds.Left;
			double dTop = rectBounds.Top;
			// 解决滑动效果和下面分割条在一起时滑动结束点的偏差问题
			double dDisMDIFrame = double.IsNaN ( TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos ) ? 0.0 : TallaTorDockingManager.MDIParent.MDIFrame.Height - TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
			switch ( this.FlexDock )
			{
				case FLEX_DOCKING_ALIGN.TOP:
				case FLEX_DOCKING_ALIGN.BOTTOM:
					dTop = TranslateStartAtMDIFrame + ( TranslateEndAtMDIFrame - TranslateStartAtMDIFrame )*CurrentTranslateStep/MaxTranslateSteps + dDisMDIFrame;
					break;
				case FLEX_DOCKING_ALIGN.LEFT:
				case FLEX_DOCKING_ALIGN.RIGHT:
					dLeft = TranslateStartAtMDIFrame + ( TranslateEndAtMDIFrame - TranslateStartAtMDIFrame )*CurrentTranslateStep/MaxTranslateSteps;
					break;
			}
			this.SetBoundsAtMDIFrameCoord(new Rect(dLeft,dTop,Width,Height));
		}

		internal void StopAnimatedPanel()
		{
			// Each call undoes one BeginTranslation. Nothing is reset while the panel is still
			// animating or other translations remain.
			--this.Translate;
			if ( IsAnimating )
				return;

			if ( this.Translate <= 0 )
			{
				// At zero the related panels, page rectangles, auto-hide values, endpoints and
				// step counters are all cleared. NaN endpoints let the next TranslatePanel start
				// fresh.
				m_lsRelatedPanels.Clear();
				m_rectStartVirtualPageBoundsAtMDIFrame = Rect.Empty;
				m_rectEndVirtualPageBoundsAtMDIFrame = Rect.Empty;
				this.m_dTranslationStartAutoHideAtMDIFrame = double.NaN;
				this.m_dTranslationAutoHide = double.NaN;
				this.TranslateStartAtMDIFrame = double.NaN;
				this.TranslateEndAtMDIFrame = double.NaN;
				this.MaxTranslateSteps = 0;
				this.CurrentTranslateStep = 0;

				// A tab-sheet-style panel also tells its parent tab sheet to stop.
				if ( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET )
				{
					FlexPanelTabSheet tabsheet = TallaTorDockingManager.GetParentPanelTabSheet( this );
					if ( tabsheet != null )
					{
						tabsheet.StopAnimatedPanel();
					}
				}
			}
		}

		/// <summary>
		/// Outside full view nothing is passed on; otherwise the manager translates the listed
		/// panels.
		/// </summary>
		protected void TranslateBehindPanels( List<long> lsTranslatedPanelIDs, double dTranslation, bool bExpand )
		{
			if ( !TallaTorDockingManager.Settings.FullView )
				return;

			TallaTorDockingManager.TranslatePanels( lsTranslatedPanelIDs, dTranslation, bExpand );
		}

		/// <summary>
		/// Outside full view nothing is passed on; otherwise the manager shifts the listed panels.
		/// </summary>
		protected void ShiftBehindPanels( List<long> lsTranslatedPanelIDs, double dTranslation, bool bExpand )
		{
			if ( !TallaTorDockingManager.Settings.FullView )
				return;

			TallaTorDockingManager.ShiftPanels( lsTranslatedPanelIDs, dTranslation, bExpand );
		}

		protected void UpdateParentFloatingPanel ( FrameworkElement parent )
		{
			// An attached Parent takes precedence over the argument.
			if ( Parent != null )
				parent = Parent as FrameworkElement;
			if ( parent is FloatingPanel )
			{
				TallaTorDockingManager.UpdateNormalDockedPanelsList ( null ); // qDebug 先清除历史
				FloatingPanel floatingPanel = parent as FloatingPanel;
				// The size update receives true unless this panel is a tab page or a page of a
				// virtual sheet.
				floatingPanel.UpdateSize( PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE && !PageOfVirtualSheet ); // 某些情况下，content accept 后违反 autotabpage 设计
			}
		}

		// 左移右移动画
		internal int Translate
		{
			// Counts nested translation runs: BeginTranslation adds one and StopAnimatedPanel
			// removes one.
			get { return m_nTranslate; }
			set { m_nTranslate = value; }
		}

		internal int MaxTranslateSteps
		{
			// Grows with every BeginTranslation: calls with 5 and 3 give 8. It returns to 0 only
			// when the final translation stops.
			get { return m_nMaxTranslateSteps; }
			set { m_nMaxTranslateSteps = value; }
		}

		internal int CurrentTranslateStep
		{
			// Moved one unit per AnimatedPanel(bool) call and reset to 0 when the translation
			// ends.
			get { return m_nCurrentTranslateStep; }
			set { m_nCurrentTranslateStep = value; }
		}

		internal virtual bool IsTranslating
		{
			get 
			{ 
				// False in design mode or outside full view; otherwise true while any translation
				// is open.
				if ( DesignMode || !TallaTorDockingManager.Settings.FullView )
					return false;
				return ( this.Translate > 0 ); 
			}
		}

		internal bool IsAnimatingVirtualPage
		{
			get
			{
				// True only while both page rectangles are set, which is the same condition
				// TranslatePanel and ShiftPanel require before moving them.
				if ( DesignMode || !TallaTorDockingManager.Settings.FullView )
					return false;
				if ( m_rectStartVirtualPageBoundsAtMDIFrame.IsEmpty || m_rectEndVirtualPageBoundsAtMDIFrame.IsEmpty )
					return false;
				return true;
			}
		}

		internal void BeginTranslation ( int nMaxTranslateSteps )
		{
			// Adds steps to the running maximum and opens one more nesting level, which
			// StopAnimatedPanel must close.
			MaxTranslateSteps += nMaxTranslateSteps;
			Translate++;
		}			
	}
}
