/*
 * Works out the rectangles a docking panel uses when it slides: its shown position along its dock
 * side, and its hidden position just past an edge of the MDI frame or client area. It also keeps
 * the flags and saved rectangles used while panels animate, are dragged or are pinned.
 * UpdateSettings copies this panel's auto-hide state to a related tab sheet and its child pages,
 * both to live panels and to their stored settings. PSettings is the serializable record behind a
 * panel: IDs, dock side, size ratios that stay NaN until set, and four per-side lists of
 * historical virtual tool strip IDs. Lookups on those lists check Top, Bottom, Left, Right in that
 * order, so the first list holding an ID decides the result.
 */
namespace TallaTor
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Collections.Generic;


    public partial class FlexPanel : System.Windows.Controls.Panel
    {
        // 取得动画的原始位置
        private System.Windows.Rect GetOriginalAnimationBounds()
        {
            // Starts from the parent panel. It falls back to the shared MDIFrame when this panel
            // is hidden or has no parent, so a detached panel is still measured against the frame.
            Panel palMDIFrame = Parent as Panel;
            if ( TallaTorUtil.IsPanelHiden( this ) ||
                 Parent == null )
            {
                palMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame;
            }

            // The frame's width and height give the full extent along the dock side. The four
            // offsets below stay 0 unless full view is on.
            double dMDIFrameWidth = palMDIFrame.Width;
            double dMDIFrameHeight = palMDIFrame.Height;
            double dTop = 0;
            double dBottom = 0;
            double dLeft = 0;
            double dRight = 0;
            double dTopAtMDIFrame = 0;
            // In full view, the visible side panels push the rectangle inward. Each offset is only
            // read by the dock case on the same side.
            if ( TallaTorDockingManager.Settings.FullView ) // FULL VIEW AT MDI FRAME
            {
                // A NaN split position counts as 0. Otherwise the negated value moves every
                // returned rectangle vertically; for example, a split position of 120 gives y =
                // -120 for a LEFT panel.
                dTopAtMDIFrame = ( double.IsNaN( TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos ) ) ? 0 : -TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
                // The caption panel counts only if it is shown, has a parent and has non-empty
                // bounds. Its bottom edge becomes dTop, which only the TOP case reads.
                if ( !TallaTorUtil.IsSidePanelHiden( TallaTorDockingManager.MDIParent.CaptionPanel ) &&
                     TallaTorDockingManager.MDIParent.CaptionPanel.Parent != null )
                {
                    if ( !TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame.IsEmpty )
                    {
                        dTop = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame.Bottom;
                    }
                }

                // The left panel's right edge becomes dLeft, which only the LEFT case uses as the
                // x of the rectangle.
                if ( !TallaTorUtil.IsSidePanelHiden( TallaTorDockingManager.MDIParent.LeftPanel ) &&
                     TallaTorDockingManager.MDIParent.LeftPanel.Parent != null )
                {
                    if ( !TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.IsEmpty )
                    {
                        dLeft = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
                    }
                }

                // The right and bottom panels add their own Width or Height rather than a bounds
                // edge. That size is subtracted from the far side of the frame.
                if ( !TallaTorUtil.IsSidePanelHiden( TallaTorDockingManager.MDIParent.RightPanel ) &&
                     TallaTorDockingManager.MDIParent.RightPanel.Parent != null )
                {
                    dRight = TallaTorDockingManager.MDIParent.RightPanel.Width;
                }

                if ( !TallaTorUtil.IsSidePanelHiden( TallaTorDockingManager.MDIParent.BottomPanel ) &&
                     TallaTorDockingManager.MDIParent.BottomPanel.Parent != null )
                {
                    dBottom = TallaTorDockingManager.MDIParent.BottomPanel.Height;
                }
            } // FULL VIEW

            // Any FlexDock value other than the four sides leaves the result as Rect.Empty.
            System.Windows.Rect rcReturn = System.Windows.Rect.Empty;
            switch ( FlexDock )
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    rcReturn = new System.Windows.Rect( dLeft, dTopAtMDIFrame, DockedWidth, dMDIFrameHeight );
                    break;

                case FLEX_DOCKING_ALIGN.RIGHT:
                    // For example, frame width 1000, DockedWidth 200 and right panel 50 give x =
                    // 750. The rectangle then spans 750 to 950 and ends where the right panel
                    // starts.
                    rcReturn = new System.Windows.Rect( dMDIFrameWidth - DockedWidth - dRight, dTopAtMDIFrame, DockedWidth, dMDIFrameHeight );
                    break;

                case FLEX_DOCKING_ALIGN.TOP:
                    rcReturn = new System.Windows.Rect( 0, dTop + dTopAtMDIFrame, dMDIFrameWidth, DockedHeight );
                    break;

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    // For example, frame height 800, DockedHeight 150, bottom panel 40 and no
                    // split give y = 610.
                    rcReturn = new System.Windows.Rect( 0, dMDIFrameHeight - DockedHeight - dBottom + dTopAtMDIFrame, dMDIFrameWidth, DockedHeight );
                    break;
            }

            return rcReturn;
        }

        // 藏到自动藏栏里面
        protected System.Windows.Rect GetHidenBoundsAtMDIFrame()
        {
            // Hidden positions are measured against the MDI client area. In full view they use the
            // frame bounds without margins instead.
            System.Windows.Rect rcMDIFrameBounds = TallaTorDockingManager.MDIParent.MDIClientAreaBounds;
            if ( TallaTorDockingManager.Settings.FullView ) // FULL VIEW AT MDI FRAME
            {
                rcMDIFrameBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
            }

            System.Windows.Rect rcReturn = System.Windows.Rect.Empty;
            // Each rectangle sits just past one edge of those bounds. LEFT and TOP use a negative
            // coordinate equal to their own size; RIGHT and BOTTOM start at the Right or Bottom
            // edge.
            switch ( FlexDock )
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if ( AutoHide )
                    {
                        // 宽高对调一下
                        System.Windows.Size size = SystemManager.FlexParameters.AutoHidenTabItemSize;

                        // A tab item size of 80 wide by 24 high gives (-24, 0, 24, 80). The width
                        // and height swap because the tab stands upright on a vertical side.
                        rcReturn = new System.Windows.Rect( -(size.Height), 0, SystemManager.FlexParameters.AutoHidenTabItemSize.Height, SystemManager.FlexParameters.AutoHidenTabItemSize.Width );

                    }
                    else
                    {
                        // For example, DockedWidth 200 gives x = -200, so the panel's right edge
                        // touches 0 and it is fully off the left edge.
                        rcReturn = new System.Windows.Rect( -DockedWidth, 0, DockedWidth, rcMDIFrameBounds.Height );

                    }
                    break;

                case FLEX_DOCKING_ALIGN.RIGHT:
                    if ( AutoHide )
                    {
                        // RIGHT uses the same swapped tab size as LEFT, but starts at the right
                        // edge so the tab lies outside it.
                        rcReturn = new System.Windows.Rect( rcMDIFrameBounds.Right, 0, SystemManager.FlexParameters.AutoHidenTabItemSize.Height, SystemManager.FlexParameters.AutoHidenTabItemSize.Width );

                    }
                    else
                    {
                        rcReturn = new System.Windows.Rect( rcMDIFrameBounds.Right, 0, DockedWidth, rcMDIFrameBounds.Height );

                    }
                    break;

                case FLEX_DOCKING_ALIGN.TOP:
                    if ( AutoHide )
                    {
                        // On horizontal sides the tab keeps its own orientation, so Width and
                        // Height are used as they are.
                        rcReturn = new System.Windows.Rect( 0, -(SystemManager.FlexParameters.AutoHidenTabItemSize.Height), SystemManager.FlexParameters.AutoHidenTabItemSize.Width, SystemManager.FlexParameters.AutoHidenTabItemSize.Height );

                    }
                    else
                    {
                        rcReturn = new System.Windows.Rect( 0, -DockedHeight, rcMDIFrameBounds.Width, DockedHeight );
                    }
                    break;

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if ( AutoHide )
                    {
                        rcReturn = new System.Windows.Rect( 0, rcMDIFrameBounds.Bottom, SystemManager.FlexParameters.AutoHidenTabItemSize.Width, SystemManager.FlexParameters.AutoHidenTabItemSize.Height );

                    }
                    else
                    {
                        // The full-width strip starts exactly at the bottom edge, so none of it
                        // overlaps the bounds.
                        rcReturn = new System.Windows.Rect( 0, rcMDIFrameBounds.Bottom, rcMDIFrameBounds.Width, DockedHeight );
                    }
                    break;
            }

            return rcReturn;
        }


        // 动画平移的起始位置（在 MDIFrame 上）
        internal double TranslateStartAtMDIFrame
        {
            get
            {
                // Stored as given, with no validation or clamping.
                return ( m_dTranslateStartAtMDIFrame );
            }
            set
            {
                m_dTranslateStartAtMDIFrame = value;
            }
        }


        // 动画平移的结束位置（在 MDIFrame 上）
        internal double TranslateEndAtMDIFrame
        {
            get
            {
                return ( m_dTranslateEndAtMDIFrame );
            }

            set
            {
                m_dTranslateEndAtMDIFrame = value;
            }
        }


        // 当前拿标签页拖离主面板
        internal bool DraggingOutSheet
        {
            // Stored as given; these accessors do not check the panel's state.
            get { return ( m_bDraggingOutSheet ); }

            set { m_bDraggingOutSheet = value; }
        }


        // 是否正在动画
        internal bool IsAnimating
        {
            get
            {
                // True while a timer object exists, even if it has stopped. The timer reference
                // must become null for this to report false when m_AnimatePanel is not animating.
                return ( m_AnimationTimer != null || ( m_AnimatePanel != null && m_AnimatePanel.IsAnimating ) );
            }
        }


        // 保存虚面板位置
        internal void SaveStartVirtualPageInfo()
        {
            // Captures the current bounds as the start rectangle of the virtual page.
            // UpdateVirtualPageBounds may later move it.
            m_rectStartVirtualPageBoundsAtMDIFrame = BoundsAtMDIFrame;
        }


        // 虚面板将停靠的位置
        internal System.Windows.Rect EndVirtualPageBoundsAtMDIFrame
        {
            get
            {
                return m_rectEndVirtualPageBoundsAtMDIFrame;
            }

            set
            {
                m_rectEndVirtualPageBoundsAtMDIFrame = value;
            }
        }


        // 更新虚面板位置
        internal void UpdateVirtualPageBounds( double dLeftAtMDIFrame, double dTopAtMDIFrame )
        {
            // Does nothing unless a virtual page animation is running. A NaN for either coordinate
            // leaves that axis alone. For example, (300, NaN) sets X = 300 on both the start and
            // end rectangles and keeps their Y. Only their sizes can still differ afterwards.
            if ( IsAnimatingVirtualPage == false )
            {
                return;
            }

            if ( !double.IsNaN( dLeftAtMDIFrame ) )
            {
                m_rectStartVirtualPageBoundsAtMDIFrame.X = dLeftAtMDIFrame;
                m_rectEndVirtualPageBoundsAtMDIFrame.X = dLeftAtMDIFrame;
            }

            if ( !double.IsNaN( dTopAtMDIFrame ) )
            {
                m_rectStartVirtualPageBoundsAtMDIFrame.Y = dTopAtMDIFrame;
                m_rectEndVirtualPageBoundsAtMDIFrame.Y = dTopAtMDIFrame;
            }
        }


        // 检查是否有家可归（恢复到标签页上）
        protected bool CanRestoreToBeTabPage()
        {
            // -1 means there is no historical parent tab sheet, so there is nothing to restore to.
            if ( TallaTorDockingManager.GetHistoricalPanelSheetParentID(this) == -1 )
            {
                return false;
            }

            // 先查找现在的
            FlexPanelTabSheet tabsheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(TallaTorDockingManager.GetHistoricalPanelSheetParentID(this));
            if ( tabsheet != null ) // 当前对象存在
            {
                return true;
            }

            // 查找对象还存在否（可能已经消失了）
            FlexPanel panel = TallaTorDockingManager.GetPanelByPreviousParentTabSheetID(TallaTorDockingManager.GetHistoricalPanelSheetParentID(this), this);
            if ( panel != null ) // 被移动到虚面板的旧对象存在
            {
                return true;
            }

            return false;
        }


        // 是否需要扩展停靠栏，以放下新的自动隐藏栏
        protected bool NeedExpandForNewAutoHidenBar()
        {
            // A hidden panel never asks for expansion. Otherwise the side panel matching FlexDock
            // decides, using this panel's AutoHidenBar; any other dock value gives false.
            if ( TallaTorUtil.IsPanelHiden( this ) )
            {
                return false;
            }

            switch ( FlexDock )
            {
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    return TallaTorDockingManager.MDIParent.BottomPanel.NeedExpandForNewAutoHidenBar( AutoHidenBar );

                case FLEX_DOCKING_ALIGN.TOP:
                    return TallaTorDockingManager.MDIParent.CaptionPanel.NeedExpandForNewAutoHidenBar( AutoHidenBar );

                case FLEX_DOCKING_ALIGN.LEFT:
                    return TallaTorDockingManager.MDIParent.LeftPanel.NeedExpandForNewAutoHidenBar( AutoHidenBar );

                case FLEX_DOCKING_ALIGN.RIGHT:
                    return TallaTorDockingManager.MDIParent.RightPanel.NeedExpandForNewAutoHidenBar( AutoHidenBar );

                default:
                    return false;
            }
        }


        // 重排自动隐藏栏
        protected void RelayoutAutoHidenBars()
        {
            // Uses the same routing as NeedExpandForNewAutoHidenBar. It does nothing for a hidden
            // panel or for a dock value that is not one of the four sides.
            if ( TallaTorUtil.IsPanelHiden( this ) )
            {
                return;
            }

            switch ( FlexDock )
            {
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    TallaTorDockingManager.MDIParent.BottomPanel.RelayoutAutoHidenBars( AutoHidenBar );
                    break;

                case FLEX_DOCKING_ALIGN.TOP:
                    TallaTorDockingManager.MDIParent.CaptionPanel.RelayoutAutoHidenBars( AutoHidenBar );
                    break;

                case FLEX_DOCKING_ALIGN.LEFT:
                    TallaTorDockingManager.MDIParent.LeftPanel.RelayoutAutoHidenBars( AutoHidenBar );
                    break;

                case FLEX_DOCKING_ALIGN.RIGHT:
                    TallaTorDockingManager.MDIParent.RightPanel.RelayoutAutoHidenBars( AutoHidenBar );
                    break;
            }
        }


        /// <summary>
        /// Returns the stored list object itself, so changes a caller makes to it change this
        /// panel's list.
        /// </summary>
        internal List<FlexPanel> RelatedPanels { get { return m_lsRelatedPanels; } }

        // 通过历史虚栏位ID取得侧面板
        internal SidePanel GetSidePanelByHistoricalVirtualToolStripID( long nHistoricalVirtualToolStripID )
        {
            // Without settings there is no history, so null. After that the first side list
            // holding the ID picks this panel's matching side panel. Each HistVIDs property builds
            // a new array, so every check copies a list.
            if ( PanelSettings == null )
            {
                return null;
            }

            if ( PanelSettings.HistVIDs_T.Contains( nHistoricalVirtualToolStripID ) )
            {
                return CaptionPanel;
            }

            if ( PanelSettings.HistVIDs_B.Contains( nHistoricalVirtualToolStripID ) )
            {
                return BottomPanel;
            }

            if ( PanelSettings.HistVIDs_L.Contains( nHistoricalVirtualToolStripID ) )
            {
                return LeftPanel;
            }

            if ( PanelSettings.HistVIDs_R.Contains( nHistoricalVirtualToolStripID ) )
            {
                return RightPanel;
            }

            return null;
        }


        // 非停靠状态下，设置面板的位置
        public void SetLocation( System.Windows.Point ptLoc ) // at panel's parent
        {
            // Ignored while docked or while the panel is a tab page, because those layouts place
            // the panel themselves.
            if ( IsDocked() == true ||
                 PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
            {
                return;
            }

            Location = ptLoc;
        }


        // 非停靠状态下，设置面板在 MDIFrame 上的位置
        public void SetLocationAtMDIFrame( System.Windows.Point ptLocAtMDIFrame ) // at MDI frame, 改变左上角在MDIFrame上的相对布置
        {
            // The same guard as SetLocation. The point is in MDI frame coordinates rather than in
            // the parent's coordinates.
            if ( IsDocked() == true ||
                 PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
            {
                return;
            }



            LocationAtMDIFrame = ptLocAtMDIFrame;
        }


        // 设计器
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public TallaTorDesigner Designer
        {
            get
            {
                // Stored as given; the attributes keep it out of the property grid and out of
                // designer serialization.
                return ( m_Designer );
            }
            set
            {
                m_Designer = value;
            }
        }


        // 设计时的初始化菜单位置
        [Browsable( false )]
        public System.Windows.Point InitMenuTopLeft_AtDesignTime
        {
            get
            {
                return ( m_ptInitMenuTopLeft_AtDesignTime );
            }
            set
            {
                m_ptInitMenuTopLeft_AtDesignTime = value;
            }
        }


        /// <summary>
        /// Read-only: each get builds a new Size from the stored client width and height. It is
        /// hidden from the property grid and from designer serialization.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public System.Windows.Size ClientSize
        {
            get
            {
                return ( new System.Windows.Size( m_dClientWidth, m_dClientHeight ) );
            }
        }


        // 是否由界面套件创建的面板（通过动态类型创建的面板）
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        internal bool CreatedByTallaTorSuite
        {
            get
            {
                // Stored as given and hidden from the designer. PSettings has its own property of
                // the same name.
                return ( m_bCreatedByTallaTorSuite );
            }

            set
            {
                m_bCreatedByTallaTorSuite = value;
            }
        }


        // 取得虚栏位ID
        internal long GetVirtualToolStripID( int? nBand, FLEX_DOCKING_ALIGN nDock )
        {
            // Routes to this panel's side panel field for nDock and passes nBand through, which
            // may be null. Any other dock value gives -1.
            switch ( nDock )
            {
                case FLEX_DOCKING_ALIGN.TOP:
                    return m_CaptionPanel.GetVirtualToolStripID( nBand );

                case FLEX_DOCKING_ALIGN.BOTTOM:
                    return m_BottomPanel.GetVirtualToolStripID( nBand );

                case FLEX_DOCKING_ALIGN.LEFT:
                    return m_LeftPanel.GetVirtualToolStripID( nBand );

                case FLEX_DOCKING_ALIGN.RIGHT:
                    return m_RightPanel.GetVirtualToolStripID( nBand );
            }

            return -1;
        }


        // 本面板是否在任务界面上可见
        internal bool VisibleOnTasksScreen
        {
            get
            {
                // Stored as given, with no side effects.
                return ( m_bVisibleOnTasksScreen );
            }

            set
            {
                m_bVisibleOnTasksScreen = value;
            }
        }


        // 显示面板过程中
        internal bool DuringShowPanel
        {
            get
            {
                // Stored as given, with no side effects.
                return ( m_bDuringShowPanel );
            }

            set
            {
                m_bDuringShowPanel = value;
            }
        }


        // 更新设置
        protected virtual void UpdateSettings()
        {
            // Layout stays suspended from here until the ResumeLayoutPanel(false) call at the end.
            // Any early return added between the two would skip the resume.
            TallaTorDockingManager.SuspendLayoutPanel();
            // Before FirstLayoutDone nothing is written, and the method only suspends and resumes
            // layout.
            if ( PanelSettings != null && FirstLayoutDone == true )
            {
                PanelSettings.AH = m_bAutoHide;
            }

            if ( FirstLayoutDone == true )
            {
                // 如果这个面板有父标签面板，更新
                //
                PSSettings pssParent = null;
                // With a parent tab sheet ID, the parent's settings are fetched by that ID and
                // cast to PSSettings. Without one, the settings are asked for a tab sheet settings
                // object using this panel's own ID.
                if ( ParentTabSheetID != -1 )
                {
                    PSettings pParent = null;
                    if ( TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID( ParentTabSheetID, ref pParent ) == true )
                    {
                        pssParent = (PSSettings)pParent;
                    }
                }
                else // 如果这个面板是父面板，更新子面板，如果有
                {
                    pssParent = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings( ID );
                }

                // 更新
                //
                if ( pssParent != null )
                {
                    // The live tab sheet, found in any docking manager, gets SetAutoHide. Its
                    // stored settings get AH, so the live state and the saved state agree.
                    FlexPanel panelInAllDockingManager = TallaTorDockingManager.GetPanelFromAllPlacesByID( null, pssParent.ID );
                    if ( panelInAllDockingManager != null )
                    {
                        panelInAllDockingManager.SetAutoHide( m_bAutoHide );
                    }

                    pssParent.AH = m_bAutoHide;

                    // Each ID in CIDs updates both the live panel, where one is found, and its
                    // stored settings, where they exist. An empty CIDs array skips the loop.
                    int nChildIDsCount = pssParent.CIDs.Length;
                    int nChildIDIndex = 0;
                    for ( nChildIDIndex = 0; nChildIDIndex < nChildIDsCount; nChildIDIndex++ )
                    {
                        long nChildID = pssParent.CIDs[ nChildIDIndex ];
                        FlexPanel panelInAllDockingManager_ = TallaTorDockingManager.GetPanelFromAllPlacesByID( null, nChildID );
                        if ( panelInAllDockingManager_ != null )
                        {
                            panelInAllDockingManager_.AutoHide = m_bAutoHide;
                        }

                        PSettings pSettings = null;
                        if ( TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID( nChildID, ref pSettings ) == true )
                        {
                            pSettings.AH = m_bAutoHide;
                        }
                    }
                }
            }
            TallaTorDockingManager.ResumeLayoutPanel( false );
        }


        // 定义当前面板是否被 Unpin
        virtual internal bool DuringUnpin
        {
            // An auto-property, virtual so derived panels can override how it is kept.
            get;
            set;
        }


        // 定义当前面板是否被 Pin
        virtual internal bool DuringPin
        {
            get;
            set;
        }


        /// <summary>
        /// Delegate types declared inside FlexPanel for content-changed and first-layout-done
        /// handlers.
        /// </summary>
        public delegate void ContentChangedEventhandler( object sender, DependencyPropertyChangedEventArgs e );
        public delegate void FirstLayoutDoneEventhandler( object sender, EventArgs e );
    }


    /// <summary>
    /// XmlInclude lets XmlSerializer read and write VPSSettings and PSSettings objects where a
    /// PSettings is declared.
    /// </summary>
    [Serializable()]
    // 必须的面板设置（带下级页面的是 VPSSettings）
    [System.Xml.Serialization.XmlInclude( typeof( VPSSettings ) )]
    [System.Xml.Serialization.XmlInclude( typeof( PSSettings ) )]
	public class PSettings : IComparable<PSettings>
	{
		/// <summary>
		/// -1 marks an unset ID. UpdateSettings checks a parent tab sheet ID against -1 in exactly
		/// this way.
		/// </summary>
		long m_nID = -1;
		long m_nParentTabSheetID = -1;
		long m_nParentVirtualSheetID = -1;
        bool m_bAutoHide = false;
        protected long m_nMenuStripID = -1;
        FLEX_DOCKING_ALIGN m_nFlexDock;
        FLEX_PANELSTYLE m_nPanelStyle;
        /// <summary>
        /// UNDEFINED until a previous dock side is recorded.
        /// </summary>
        protected FLEX_DOCKING_ALIGN m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
        /// <summary>
        /// NaN marks a ratio or size that has not been set yet. Readers must test with
        /// double.IsNaN, because NaN never equals itself.
        /// </summary>
        double m_dUndockedWidthRatio = double.NaN;
        double m_dUndockedHeightRatio = double.NaN;
        double m_dDockedWidthRatio = double.NaN;
        double m_dDockedHeightRatio = double.NaN;
        double m_dInitialDockedWidthRatio = double.NaN;
        double m_dInitialDockedHeightRatio = double.NaN;
        protected double m_dDockedWidth_FullView = double.NaN;
        protected double m_dDockedHeight_FullView = double.NaN;
        protected double m_dUndockedWidth_FullView = double.NaN;
        protected double m_dUndockedHeight_FullView = double.NaN;
        /// <summary>
        /// Both coordinates start as NaN, so the location ratio counts as unset.
        /// </summary>
        System.Windows.Point m_ptUndockedLoactionRatio = new System.Windows.Point( double.NaN, double.NaN );
        bool m_bPageOfVirtualSheet = false;
        /// <summary>
        /// A new settings object starts hidden.
        /// </summary>
        bool m_bHidden = true;
        string m_csTitle;
        bool m_bLoaded;
        private bool m_bCreatedByTallaTorSuite;
        /// <summary>
        /// One history list per side. The lookups below check them in Top, Bottom, Left, Right
        /// order.
        /// </summary>
        private List<long> m_lsHistoricalVirtualToolStripIDs_Top = new List<long>();
        private List<long> m_lsHistoricalVirtualToolStripIDs_Bottom = new List<long>();
        private List<long> m_lsHistoricalVirtualToolStripIDs_Left = new List<long>();
        private List<long> m_lsHistoricalVirtualToolStripIDs_Right = new List<long>();
        private List<long> m_lsVisibleToolStrips = new List<long>(); // 任意栏位
        private List<long> m_lsHistoricalPagesID = new List<long>(); // for virtual sheet's historical pages

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances.
        /// </summary>
        public PSettings()
		{
		}

		public int CompareTo( PSettings panelsettings )
		{
			// Orders settings by ID alone, so sorting puts the lowest ID first. A null argument
			// throws when its ID is read.
			return m_nID.CompareTo( panelsettings.ID );
		}


        public bool CreatedByTallaTorSuite
        {
            get
            {
                return ( m_bCreatedByTallaTorSuite );
            }

            set
            {
                m_bCreatedByTallaTorSuite = value;
            }
        }


        // 是否读取过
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


        // 是否自动隐藏
        public bool AH
        {
            get
            {
                return m_bAutoHide;
            }

            set
            {
                m_bAutoHide = value;
            }
        }


        // 是否依附到虚面板上
        public bool PVS
        {
            get
            {
                return m_bPageOfVirtualSheet;
            }

            set
            {
                m_bPageOfVirtualSheet = value;
            }
        }


        // 对象 ID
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


        // 对象父标签面板ID
        public long PID
        {
            get
            {
                return m_nParentTabSheetID;
            }

            set
            {
                m_nParentTabSheetID = value;
            }
        }


        // 对象父虚面板ID
        public long PVID
        {
            get
            {
                return m_nParentVirtualSheetID;
            }

            set
            {
                m_nParentVirtualSheetID = value;
            }
        }


        // 菜单栏
        public long MSID
        {
            get
            {
                return m_nMenuStripID;
            }

            set
            {
                m_nMenuStripID = value;
            }
        }


        // 面板类型
        public FLEX_PANELSTYLE Style
        {
            get
            {
                return m_nPanelStyle;
            }

            set
            {
                m_nPanelStyle = value;
            }
        }


        // 面板方位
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


        // 历史面板方位
        public virtual FLEX_DOCKING_ALIGN PreviousFlexDock
        {
            get
            {
                return m_nPreviousFlexDock;
            }

            set
            {
                m_nPreviousFlexDock = value;
            }
        }


        // 初始停靠宽比
        public double IDWidthRatio
        {
            get
            {
                return m_dInitialDockedWidthRatio;
            }

            set
            {
                m_dInitialDockedWidthRatio = value;
            }
        }


        // 初始停靠高比
        public double IDHeightRatio
        {
            get
            {
                return m_dInitialDockedHeightRatio;
            }

            set
            {
                m_dInitialDockedHeightRatio = value;
            }
        }


        // 停靠宽比
        public double DWidthRatio
        {
            get
            {
                return m_dDockedWidthRatio;
            }

            set
            {
                m_dDockedWidthRatio = value;
            }
        }


        // 停靠高比
        public double DHeightRatio
        {
            get
            {
                return m_dDockedHeightRatio;
            }

            set
            {
                m_dDockedHeightRatio = value;
            }
        }


        // 非停靠宽比
        public double UDWidthRatio
        {
            get
            {
                return m_dUndockedWidthRatio;
            }

            set
            {
                m_dUndockedWidthRatio = value;
            }
        }


        // 非停靠高比
        public double UDHeightRatio
        {
            get
            {
                return m_dUndockedHeightRatio;
            }

            set
            {
                m_dUndockedHeightRatio = value;
            }
        }


        // 停靠的宽度（全视图）
        public double DWidth_FullView
        {
            get
            {
                return m_dDockedWidth_FullView;
            }

            set
            {
                m_dDockedWidth_FullView = value;
            }
        }


        // 停靠的高度（全视图）
        public double DHeight_FullView
        {
            get
            {
                return m_dDockedHeight_FullView;
            }

            set
            {
                m_dDockedHeight_FullView = value;
            }
        }


        // 非停靠的宽度（全视图）
        public double UDWidth_FullView
        {
            get
            {
                return m_dUndockedWidth_FullView;
            }

            set
            {
                m_dUndockedWidth_FullView = value;
            }
        }


        // 非停靠的高度（全视图）
        public double UDHeight_FullView
        {
            get
            {
                return m_dUndockedHeight_FullView;
            }

            set
            {
                m_dUndockedHeight_FullView = value;
            }
        }


        // 非停靠的面板位置比
        public System.Windows.Point UDLocRatio
        {
            get
            {
                return m_ptUndockedLoactionRatio;
            }

            set
            {
                m_ptUndockedLoactionRatio = value;
            }
        }


        // 是否隐藏
        public bool Hidden
        {
            get
            {
                return m_bHidden;
            }

            set
            {
                m_bHidden = value;
            }
        }


        // 面板的文字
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


        // 取得子对象列表
        public virtual long[] GetChildPageIDs()
        {
            // The base class has no child pages, so it returns a new empty array.
            long[] arrayReturn = new long[ 0 ];
            return ( arrayReturn );
        }


        // 取得页面数量
        public virtual int GetPagesCount()
        {
            // Always 0 in the base class.
            return ( 0 );
        }


        // 添加
        public virtual void AddChildPageID( long nChildID )
        {
        }


        // 插入
        public virtual void InsertChildPageID( long pageAfterItID, long nChildID )
        {
        }


        /// <summary>
        /// Does nothing in the base class, like the other child-page edit methods.
        /// </summary>
        public virtual void InsertChildPageIDAt( int nIndex, long nChildID )
        {
        }


        // 删除
        public virtual void RemoveChildPageID( long nChildID )
        {
        }


        // 全部移除
        public virtual void RemoveAllChildPageIDs()
        {
        }


        public virtual int FindPageIndex( long nPageID )
        {
            // -1 means not found; the base class never finds a page.
            return ( -1 );
        }


        // 所有显示的虚栏位ID
        public long[] VTSID
        {
            // The getter copies the list into a new array, so editing the returned array does not
            // change the settings. The setter clears the list, then appends the values in order
            // and keeps duplicates. A null value throws after the clear, whereas the HistVIDs
            // setters leave the list empty.
            get
            {
                long[] arrayReturn = new long[ m_lsVisibleToolStrips.Count ];
                m_lsVisibleToolStrips.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsVisibleToolStrips.Clear();
                foreach ( long nID in value )
                {
                    m_lsVisibleToolStrips.Add( nID );
                }
            }
        }


        // 历史页面
        // 所有显示页面的 ID
        public long[] HistoricalPagesID
        {
            // Same copy-out and replace-all behaviour as VTSID, including the throw on null after
            // the list is cleared.
            get
            {
                long[] arrayReturn = new long[ m_lsHistoricalPagesID.Count ];
                m_lsHistoricalPagesID.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsHistoricalPagesID.Clear();
                foreach ( long nID in value )
                {
                    m_lsHistoricalPagesID.Add( nID );
                }
            }
        }


        // 从面板设置拷贝信息
        internal virtual void CopyInformationFromPanel( PSettings panelSettings )
        {
            // A null source leaves everything unchanged. Only layout values and virtual sheet
            // membership are copied; ID, parent tab sheet ID, style, title, hidden state, MSID,
            // PreviousFlexDock and the history lists are not. Private fields of the other instance
            // can be read because it has the same type.
            if ( panelSettings == null )
            {
                return;
            }

            m_nFlexDock = panelSettings.m_nFlexDock;
            m_dDockedWidth_FullView = panelSettings.m_dDockedWidth_FullView;
            m_dDockedWidthRatio = panelSettings.m_dDockedWidthRatio;
            m_dDockedHeight_FullView = panelSettings.m_dDockedHeight_FullView;
            m_dDockedHeightRatio = panelSettings.m_dDockedHeightRatio;
            m_dUndockedWidthRatio = panelSettings.m_dUndockedWidthRatio;
            m_dUndockedHeightRatio = panelSettings.m_dUndockedHeightRatio;
            m_dUndockedWidth_FullView = panelSettings.m_dUndockedWidth_FullView;
            m_dUndockedHeight_FullView = panelSettings.m_dUndockedHeight_FullView;
            m_dInitialDockedWidthRatio = panelSettings.m_dInitialDockedWidthRatio;
            m_dInitialDockedHeightRatio = panelSettings.m_dInitialDockedHeightRatio;
            m_ptUndockedLoactionRatio = panelSettings.m_ptUndockedLoactionRatio;

            // 虚面板页信息
            m_bPageOfVirtualSheet = panelSettings.m_bPageOfVirtualSheet;
            m_nParentVirtualSheetID = panelSettings.m_nParentVirtualSheetID;

            // 来源是虚面板时不拷贝自动隐藏设置
            if ( panelSettings.m_nPanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET )
            {
                m_bAutoHide = panelSettings.m_bAutoHide;
            }
        }


        // 顶部历史虚栏位 ID 数组
        public long[] HistVIDs_T
        {
            // The getter returns a new array each time. The setter replaces the whole list, and a
            // null value leaves it empty.
            get
            {
                long[] arrayReturn = new long[ m_lsHistoricalVirtualToolStripIDs_Top.Count ];
                m_lsHistoricalVirtualToolStripIDs_Top.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Clear();
                if ( value == null )
                {
                    return;
                }

                foreach ( long nID in value )
                {
                    m_lsHistoricalVirtualToolStripIDs_Top.Add( nID );
                }
            }
        }


        // 底部历史虚栏位 ID 数组
        public long[] HistVIDs_B
        {
            // Same copy-out and replace behaviour as HistVIDs_T, for the bottom list.
            get
            {
                long[] arrayReturn = new long[ m_lsHistoricalVirtualToolStripIDs_Bottom.Count ];
                m_lsHistoricalVirtualToolStripIDs_Bottom.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Clear();
                if ( value == null )
                {
                    return;
                }

                foreach ( long nID in value )
                {
                    m_lsHistoricalVirtualToolStripIDs_Bottom.Add( nID );
                }
            }
        }


        // 左侧历史虚栏位 ID 数组
        public long[] HistVIDs_L
        {
            // Same copy-out and replace behaviour as HistVIDs_T, for the left list.
            get
            {
                long[] arrayReturn = new long[ m_lsHistoricalVirtualToolStripIDs_Left.Count ];
                m_lsHistoricalVirtualToolStripIDs_Left.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Clear();
                if ( value == null )
                {
                    return;
                }

                foreach ( long nID in value )
                {
                    m_lsHistoricalVirtualToolStripIDs_Left.Add( nID );
                }
            }
        }


        // 右侧历史虚栏位 ID 数组
        public long[] HistVIDs_R
        {
            // Same copy-out and replace behaviour as HistVIDs_T, for the right list.
            get
            {
                long[] arrayReturn = new long[ m_lsHistoricalVirtualToolStripIDs_Right.Count ];
                m_lsHistoricalVirtualToolStripIDs_Right.CopyTo( arrayReturn );

                return ( arrayReturn );
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Clear();
                if ( value == null )
                {
                    return;
                }

                foreach ( long nID in value )
                {
                    m_lsHistoricalVirtualToolStripIDs_Right.Add( nID );
                }
            }
        }


        // 检查某虚栏位 ID 是否属于本面板
        internal bool ContainVirtualToolStripID( long nVirtualToolStripID )
        {
            // True if any of the four side lists holds the ID.
            if ( m_lsHistoricalVirtualToolStripIDs_Top.Contains( nVirtualToolStripID ) == true )
            {
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Bottom.Contains( nVirtualToolStripID ) == true )
            {
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Left.Contains( nVirtualToolStripID ) == true )
            {
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Right.Contains( nVirtualToolStripID ) == true )
            {
                return true;
            }

            return false;
        }


        // 取得父面板通过虚栏位ID
        internal long GetParentIDByVirtualToolStripID( long nVirtualToolStripID )
        {
            // Returns this object's own ID when any side list holds the virtual tool strip ID, and
            // -1 otherwise.
            if ( m_lsHistoricalVirtualToolStripIDs_Top.Contains( nVirtualToolStripID ) == true )
            {
                return ID;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Bottom.Contains( nVirtualToolStripID ) == true )
            {
                return ID;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Left.Contains( nVirtualToolStripID ) == true )
            {
                return ID;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Right.Contains( nVirtualToolStripID ) == true )
            {
                return ID;
            }

            return -1;
        }


        // 通过虚栏位ID，取得自己的索引
        internal int GetHistoricalVirtualToolStripIndex( long nVirtualToolStripID )
        {
            // The index is counted within whichever list matches first, so it does not say which
            // side matched. For example, with Top = [5, 9] and Left = [9], asking for 9 returns 1
            // from Top.
            if ( m_lsHistoricalVirtualToolStripIDs_Top.Contains( nVirtualToolStripID ) == true )
            {
                return ( m_lsHistoricalVirtualToolStripIDs_Top.IndexOf( nVirtualToolStripID ) );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Bottom.Contains( nVirtualToolStripID ) == true )
            {
                return ( m_lsHistoricalVirtualToolStripIDs_Bottom.IndexOf( nVirtualToolStripID ) );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Left.Contains( nVirtualToolStripID ) == true )
            {
                return ( m_lsHistoricalVirtualToolStripIDs_Left.IndexOf( nVirtualToolStripID ) );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Right.Contains( nVirtualToolStripID ) == true )
            {
                return ( m_lsHistoricalVirtualToolStripIDs_Right.IndexOf( nVirtualToolStripID ) );
            }

            return -1;
        }


        // 取得历史虚栏位 ID 列表
        internal long[] GetHistoricalVirtualToolStripsIDByVirtualToolStripID( long nVirtualToolStripID )
        {
            // Returns a copy of the first side list that holds the ID, or null when none does.
            if ( m_lsHistoricalVirtualToolStripIDs_Top.Contains( nVirtualToolStripID ) == true )
            {
                return ( HistVIDs_T );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Bottom.Contains( nVirtualToolStripID ) == true )
            {
                return ( HistVIDs_B );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Left.Contains( nVirtualToolStripID ) == true )
            {
                return ( HistVIDs_L );
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Right.Contains( nVirtualToolStripID ) == true )
            {
                return ( HistVIDs_R );
            }

            return null;
        }


        // 移除虚栏位ID
        internal bool RemoveHistoricalVirtualToolStripID( long nVirtualToolStripID )
        {
            // Removes only the first occurrence, and only from the first list that holds the ID.
            // The same ID later in that list or in another side list stays, so a true result does
            // not mean the ID is gone.
            if ( m_lsHistoricalVirtualToolStripIDs_Top.Contains( nVirtualToolStripID ) == true )
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Remove( nVirtualToolStripID );
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Bottom.Contains( nVirtualToolStripID ) == true )
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Remove( nVirtualToolStripID );
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Left.Contains( nVirtualToolStripID ) == true )
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Remove( nVirtualToolStripID );
                return true;
            }
            if ( m_lsHistoricalVirtualToolStripIDs_Right.Contains( nVirtualToolStripID ) == true )
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Remove( nVirtualToolStripID );
                return true;
            }

            return false;
        }
	}
}
