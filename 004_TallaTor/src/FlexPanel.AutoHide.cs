/*
 * Manages a panel's auto-hide state and the geometry and parent links that go with it. The
 * AutoHide setter is the main path. It checks its gates, stores the new flag, pushes it to
 * settings and rebuilds the normal-docked list, then either unpins or pins. Unpinning animates the
 * panel back into its docked place and destroys the auto-hide bar, either on a worker thread
 * running DoUnpinProc or by a side relayout. Pinning translates the panels that follow on the dock
 * side, creates the bar, starts the slide-in animation and lays the side out again. Both paths
 * share m_lsRelatedPanels, the translation fields and m_nAnimationStep, which AnimationStep clamps
 * and UpdateAutoHidePosition waits on.
 */
using Microsoft.Windows.Design;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor
{
    public partial class FlexPanel : Panel
    {
        /// <summary>
        /// The checks below are tried in order, and any early true overrides the stored
        /// m_bNoAnimate. The setter only stores the flag, so reading it back can give true even
        /// after false was written.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool NoAnimate
        {
            get
            {


                // Any of these MDI parent states forces no animation: the window source is not yet
                // initialized, the panel layout suspend counter is above zero, or a relayout,
                // first layout init, close or workspace import is in progress.
                if (!TallaTorDockingManager.MDIParent.SourceInitialized ||
                    TallaTorDockingManager.SuspendPanelLayout > 0 ||
                    TallaTorDockingManager.MDIParent.DuringRelayOutAll ||
                    TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit ||
                    TallaTorDockingManager.MDIParent.MDIClosing ||
                    TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                {
                    return true;
                }

                // In full view with the surface slider shown, animation is also skipped unless a
                // screen switch is in progress or the panel is visible on the tasks screen.
                if (TallaTorDockingManager.Settings.FullView && TallaTorDockingManager.ShowSurfaceSlider
                    && !TallaTorDockingManager.DuringSwitchScreen
                    && !VisibleOnTasksScreen)
                {
                    return true;
                }

                // A tab page is skipped while its parent sheet cannot be found by ParentTabSheetID
                // or has not finished its first layout. The cast requires that ID to name a
                // FlexPanelTabSheet, since a direct cast throws InvalidCastException for any other
                // panel type.
                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet parentSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                    if (parentSheet == null || parentSheet.FirstLayoutDone == false)
                    {
                        return true;
                    }
                }
                return m_bNoAnimate;
            }
            set
            {
                m_bNoAnimate = value;
            }
        }

         

        /// <summary>
        /// Takes the client rectangle in MDI frame coordinates and moves only its top-left corner
        /// from frame to screen to this panel's coordinates. For example, a frame rect at (100,50)
        /// on a panel whose origin sits at frame point (80,40) gives (20,10) with the same size. An
        /// empty result passes straight through.
        /// </summary>
        internal virtual Rect ClientRectangle
        {
            get
            {
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    return Rect.Empty;
                }

                Rect rect = ClientRectangleAtMDIFrame;
                
                if (rect.IsEmpty)
                {
                    return Rect.Empty;
                }

                Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rect.TopLeft);
                ptScreen = TallaTorUtil.ConvertPointFromScreenCoord(this, ptScreen);

                rect = new Rect(ptScreen, rect.Size);

                return rect;
            }
        }



        /// <summary>
        /// Returns the area left free by the attached edge sub-panels, in MDI frame coordinates.
        /// Tab pages use their sheet's rectangle, but only when they are the sheet's selected tab.
        /// Every other page gets Rect.Empty.
        /// </summary>
        internal virtual Rect ClientRectangleAtMDIFrame
        {
            get
            {
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    return Rect.Empty;
                }

                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet panelSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID); 
                    if (panelSheet !=  null && panelSheet.SelectedTab == this)
                    {
                        return panelSheet.ClientRectangleAtMDIFrame;
                    }
                    return Rect.Empty;
                }

                double nPadding = BorderThickness;

                // Each edge takes the inner edge of its sub-panel when that sub-panel is attached
                // and has non-empty bounds. Otherwise it falls back to BorderThickness, except the
                // top, which falls back to 0. Example: border 2, size 300x200, caption bottom 24
                // and no other sub-panels gives left 2, right 298, top 24, bottom 198, so the rect
                // is 296x174.
                double dLeft = m_LeftPanel.Parent != null && !m_LeftPanel.Bounds.IsEmpty ? m_LeftPanel.Bounds.Right : nPadding;
                double dRight = m_RightPanel.Parent != null && !m_RightPanel.Bounds.IsEmpty ? m_RightPanel.Bounds.Left : Width - nPadding;
                double dTop = m_CaptionPanel.Parent != null && !m_CaptionPanel.Bounds.IsEmpty ? m_CaptionPanel.Bounds.Bottom : 0.0;
                double dBottom= m_BottomPanel.Parent != null && !m_BottomPanel.Bounds.IsEmpty ? m_BottomPanel.Bounds.Top : Height - nPadding;
                double dWidth = dRight - dLeft;
                double dHeight = dBottom - dTop;

                // When the sub-panels meet or overlap, or the panel is smaller than its borders,
                // the result is Empty. A negative Size would make the WPF Size constructor throw.
                if (dHeight <= 0.0 || dWidth <= 0.0)
                {
                    return Rect.Empty;
                }

                // Only the corner goes local to screen to MDI frame. Width and height are copied
                // unchanged, with no scaling applied.
                Point ptLocal = new Point(dLeft, dTop);
                Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(this, ptLocal);
                Point ptAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreen);

                Rect rectAtMDIFrame = new Rect(ptAtMDIFrame, new Size(dWidth, dHeight));

                return rectAtMDIFrame;
            }
        }
        
        /// <summary>
        /// Marks whether the panel is a page of a virtual sheet and spreads the value through its
        /// tab sheet group.
        /// </summary>
        public virtual bool PageOfVirtualSheet
        {
            get
            {
                return m_bPageOfVirtualSheet;
            }
            internal set
            {
                // Assigning the current value is a no-op. This check also ends the recursion
                // below, because the child pages set their value back on this panel and on each
                // other.
                if (m_bPageOfVirtualSheet == value)
                {
                    return;
                }

                m_bPageOfVirtualSheet = value;

                // Before the first layout, only the field changes: nothing is persisted and
                // nothing is propagated.
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.PVS = value;
                }

                if (!FirstLayoutDone)
                {
                    return;
                }

                // The tab sheet settings are found by ParentTabSheetID when that is set (-1 means
                // none). Otherwise they are found from the sheet settings that list this panel's
                // ID. With neither, propagation stops.
                PSSettings tabSheetSettings = null;
                if (ParentTabSheetID != -1)
                {
                    PSettings pSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref pSettings))
                    {
                        tabSheetSettings = (PSSettings)pSettings;
                    }
                }
                else
                {
                    tabSheetSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(ID);
                }

                if (tabSheetSettings == null)
                {
                    return;
                }

                // The live sheet panel is updated only while it is detached (Parent null). The
                // sheet's settings PVS are written either way.
                FlexPanel tabSheetPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, tabSheetSettings.ID);
                if (tabSheetPanel != null && tabSheetPanel.Parent == null)
                {
                    tabSheetPanel.PageOfVirtualSheet = value;
                }
                tabSheetSettings.PVS = value;

                // Every child listed in CIDs gets the value both on its live panel, when found
                // anywhere, and in its stored settings. Children already holding the value return
                // at once through the equality check.
                int nCount = tabSheetSettings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    long nID = tabSheetSettings.CIDs[i];
                    FlexPanel tabpage = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nID);

                    if (tabpage != null)
                    {
                        tabpage.PageOfVirtualSheet = value;
                    }

                    PSettings tabpageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nID, ref tabpageSettings))
                    {
                        tabpageSettings.PVS = value;
                    }
                }
            }
        }

		/// <summary>
		/// Gates AutoHide. When false, the getter reports false and the setter ignores every
		/// assignment.
		/// </summary>
		[Category("Layout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		internal bool AllowAutoHide
        {
			get
            {
                return m_bAllowAutoHide;
            }
            set
            {
                m_bAllowAutoHide = value;
            }
        }

		/// <summary>
		/// Plain flag backed by m_bAllowDocked. Nothing in this part reads it.
		/// </summary>
		[Category("Layout")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		internal bool AllowDocked
        {
			get
            {
                return m_bAllowDocked;
            }
            set
            {
                m_bAllowDocked = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool AutoHide
        {
            // When the panel belongs to a tab sheet whose settings are found, the sheet settings'
            // AH value is returned in place of m_bAutoHide.
            get
            {
                if (!AllowAutoHide)
                {
                    return false;
                }

                PSSettings tabsheetSettings = GetParentTabSheetSettings();
                if (tabsheetSettings != null)
                {
                    return tabsheetSettings.AH;
                }
                return m_bAutoHide;
            }

            set
            {
				// The guard compares against m_bAutoHide, not the getter. It rejects a no-op
				// change, a panel that disallows auto-hide or has an UNDEFINED dock, and any
				// change while the manager reports a panel unpin in progress.
				if (m_bAutoHide == value || !AllowAutoHide || FlexDock == FLEX_DOCKING_ALIGN.UNDEFINED || TallaTorDockingManager.IsPanelDuringUnpin())
                {
                    return;
                }

                // A tab page may only follow its parent sheet. If the sheet's AutoHide differs
                // from the requested value, the change is refused, so the sheet has to switch
                // first.
                if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet parentSheet = TallaTorDockingManager.GetParentPanelTabSheet(this);
                    if (parentSheet != null && parentSheet.AutoHide != value)
                    {
                        return;
                    }
                }

                // Captured before the flag changes. It is the start rectangle of the unpin
                // animation and the base for the translation offsets in both paths.
                Rect rectOldBounds = BoundsAtMDIFrame;

                m_bAutoHide = value;


                // The parent virtual sheet's child layout is suspended only around UpdateSettings
                // and resumed right after, before any relayout happens.
                VirtualPanelSheet parentVirtualSheet = PageOfVirtualSheet ? TallaTorDockingManager.GetParentVirtualPanelSheet(this) : null;
                if (parentVirtualSheet != null)
                {
                    parentVirtualSheet.SuspendLayoutChildren = true;
                }
                
                UpdateSettings();

                if (parentVirtualSheet != null)
                {
                    parentVirtualSheet.SuspendLayoutChildren = false;
                }

                // Runs after m_bAutoHide has changed, because IsNormalDocked below excludes
                // auto-hidden panels. The pin caption button is then repainted for the new state.
                TallaTorDockingManager.UpdateNormalDockedPanelsList(null);
				m_CaptionPanel.InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);

				// A disposing panel stops here, after its settings and lists are updated. It gets
				// no animation, bar change or relayout, and AutoHideChangedEvent is not raised.
				if (FlexDisposing)
				{
					return;
				}

				// The hosting parent is captured now so that UpdateParentFloatingPanel receives
				// the same element in both paths, even after MakeInvisible or CreateAutoHidenBar
				// have run.
				FrameworkElement parentOfForm = this.Parent as FrameworkElement;

                // Unpin path, where auto-hide goes from on to off. Expanding is cleared before the
                // auto-hide bar selection, so the deselected bar starts no collapse, and the
                // animation timer is cleared too. After the first layout, and never for tab
                // pages, the auto-hide bar is destroyed: with a docking animation in full view, and
                // with a relayout of the side in normal view.
                if (!m_bAutoHide)
                {
                    Expanding = false;
                    TallaTorDockingManager.SelectedAutoHidenBar = null;

                    DestroyAnimationTimer();

                    if (FirstLayoutDone && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    { 
                        if (TallaTorDockingManager.Settings.FullView)
                        {
                            DuringUnpin = true;

                            UpdateParentFloatingPanel(parentOfForm);
                        
                            // The docked bounds the panel will take become the end rectangle of
                            // the animation. The panel itself is then hidden while the animate
                            // panel plays the move.
                            Rect rect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, false);

                            MakeInvisible();
                            
                            // bApply decides whether the animate panel runs, and bShiftThePanels
                            // whether panels after this one on the dock side are moved too.
                            bool bShiftThePanels = false;
                            bool bApply = false;

                            // For a virtual sheet page, each sibling page that stays pinned is
                            // collected with its start state and its end bounds computed against
                            // this panel. Panels behind shift only when the sheet shows at most
                            // one page, or has no parent sheet. Example: with three pages, two of
                            // them visible, the siblings re-share the space and nothing shifts.
                            if (PageOfVirtualSheet)
                            {
                                VirtualPanelSheet parent = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                                if (parent != null)
                                {
                                    int nCount = parent.PagesCount;
                                    for (int i = 0; i < nCount; i++)
                                    {
                                        FlexPanel panel = parent.GetPage(i);
                                        if (panel != this && !panel.AutoHide)
                                        {
                                            m_lsRelatedPanels.Add(panel);
                                            panel.SaveStartVirtualPageInfo();
                                            panel.EndVirtualPageBoundsAtMDIFrame = parent.GetChildPanelBoundsAtMDIFrame(panel, this);
                                        }
                                    }

                                    int nVisiblePages = parent.GetVisiblePagesCount(null);

                                    if (nVisiblePages <= 1)
                                    {
                                        bShiftThePanels = true;
                                    }
                                }
                                else
                                {
                                    bShiftThePanels = true;
                                }

                                bApply = true;
                            }
                            else if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                            {
                                bApply = true;
                                bShiftThePanels = true;
                            }
                            
                            // The IDs that follow this panel on its dock side, in the order stored
                            // in the settings. The shifted panels come from this list.
                            List<long> aRightAfterIDs = TallaTorUtil.GetAllIDsRightAfter(ID, FlexDock, TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs);
                            if (bApply)
                            {
                                m_AnimatePanel.FlexDock = FlexDock;
                                m_AnimatePanel.Animated(bShiftThePanels ? aRightAfterIDs : null, null, rectOldBounds, rect, true);

                                // dShift is the side panel's measured size minus its current
                                // thickness, measured along the frame's width for top and bottom
                                // and its height for left and right. For example, a left side
                                // measuring 20 while 24 wide gives -4. The animation start and
                                // every related sibling then move by -4.
                                double dShift = 0.0;
                                switch (FlexDock)
                                {
                                    case FLEX_DOCKING_ALIGN.TOP:
                                        double nCaptionPanelWidth = TallaTorDockingManager.MDIParent.CaptionPanel.MeasureSize(TallaTorDockingManager.MDIParent.MDIFrame.Width);
                                        dShift = nCaptionPanelWidth - TallaTorDockingManager.MDIParent.CaptionPanel.Height;
                                        break;
                                    case FLEX_DOCKING_ALIGN.BOTTOM:
                                        double nBottomPanelWidth = TallaTorDockingManager.MDIParent.BottomPanel.MeasureSize(TallaTorDockingManager.MDIParent.MDIFrame.Width);
                                        dShift = nBottomPanelWidth - TallaTorDockingManager.MDIParent.BottomPanel.Height;
                                        break;
                                    case FLEX_DOCKING_ALIGN.LEFT:
                                        double nLeftPanelWidth = TallaTorDockingManager.MDIParent.LeftPanel.MeasureSize(TallaTorDockingManager.MDIParent.MDIFrame.Height);
                                        dShift = nLeftPanelWidth - TallaTorDockingManager.MDIParent.LeftPanel.Width;
                                        break;
                                    case FLEX_DOCKING_ALIGN.RIGHT:
                                        double nRightPanelWidth = TallaTorDockingManager.MDIParent.RightPanel.MeasureSize(TallaTorDockingManager.MDIParent.MDIFrame.Height);
                                        dShift = nRightPanelWidth - TallaTorDockingManager.MDIParent.RightPanel.Width;
                                        break;
                                }
                                m_AnimatePanel.ShiftStartInformaion(dShift);


                                foreach (FlexPanel panel in m_lsRelatedPanels)
                                {
                                    panel.TranslatePanel(dShift, true);
                                }
                            }

							// Both pin and unpin use the same translation values. For left and
							// top, m_dTranslationAutoHide is the old far edge, for example 200 for
							// old bounds 0..200. For right and bottom, it is the frame size minus
							// the old near edge, for example 1000 - 800 = 200. The start field
							// keeps the old near edge.
							double dTransformLength = double.NaN;

                            switch (FlexDock)
                            {
                                case FLEX_DOCKING_ALIGN.LEFT:
                                    dTransformLength = DockedWidth;
                                    m_dTranslationAutoHide = rectOldBounds.Right;
                                    m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Left;
                                    break;
                                case FLEX_DOCKING_ALIGN.RIGHT:
                                    dTransformLength = DockedWidth;
                                    m_dTranslationAutoHide = TallaTorDockingManager.MDIParent.MDIFrame.Width - rectOldBounds.Left;
                                    m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Left;
                                    break;
                                case FLEX_DOCKING_ALIGN.TOP:
                                    dTransformLength = DockedHeight;
                                    m_dTranslationAutoHide = rectOldBounds.Bottom;
                                    m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Top;
                                 break;
                                case FLEX_DOCKING_ALIGN.BOTTOM:
                                    dTransformLength = DockedHeight;
                                    m_dTranslationAutoHide = TallaTorDockingManager.MDIParent.MDIFrame.Height - rectOldBounds.Top;
                                    m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Top;
                                break;
                        }

                        // Panels after this one move by the docked thickness so that they make
                        // room for the panel coming back.
                        if (bShiftThePanels)
                        {
                            TranslateBehindPanels(aRightAfterIDs, dTransformLength, true);
                        }

                            // The bar is destroyed only after dShift has been measured from the
                            // side panel.
                            DestroyAutoHidenBar();

                            // Event is reset before the animation thread starts, so that a set
                            // state left by an earlier run is not seen by DoUnpinProc. Each
                            // started thread is added to m_lsThreads.
                            Event.Reset();
                            System.Threading.Thread thAnimation = new System.Threading.Thread(DoUnpinProc);
                            m_lsThreads.Add(thAnimation);

                            thAnimation.Start();
                        }
                        else
                        {
                            // Outside full view, unpinning needs no animation. The bar is removed,
                            // the side panel updates, and its dock side is laid out again.
                            DestroyAutoHidenBar();
                            TallaTorUtil.GetSidePanel(TallaTorDockingManager.MDIParent.MDIFrame, FlexDock).Update();
                            TallaTorDockingManager.LayoutAllPanels(FlexDock);
                        }
                    }              
                }
                else if (PanelSettings == null || 
                        (!PanelSettings.Loaded && Hidden == false) || 
                        (PanelSettings.Loaded && PanelSettings.Hidden == false))
                {
                    // Starting at the maximum step makes UpdateAutoHidePosition return early,
                    // because it only positions the panel once the step is back at 0.
                    m_nAnimationStep = m_nMaxAnimationSteps;

                    if (FirstLayoutDone && TallaTorDockingManager.Settings.FullView && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    {
                        // DuringPin stays true from here until the bar exists and is cleared
                        // before the floating parent is updated.
                        DuringPin = true;

                        bool bPanelVisible = false;
                        bool bApply = false;

                        // Siblings are gathered as in unpin, but their end bounds are computed
                        // with this panel passed twice. Panels behind move only when the sheet
                        // shows no page at all, or has no parent sheet.
                        if (PageOfVirtualSheet)
                        {
                            VirtualPanelSheet parent = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                            if (parent != null)
                            {
                                int nCount = parent.PagesCount;
                                for (int i = 0; i < nCount; i++)
                                {
                                    FlexPanel panel = parent.GetPage(i);
                                    if (panel != this && !panel.AutoHide)
                                    {
                                        m_lsRelatedPanels.Add(panel);
                                        panel.SaveStartVirtualPageInfo();
                                        panel.EndVirtualPageBoundsAtMDIFrame = parent.GetChildPanelBoundsAtMDIFrame(panel, this, this);
                                    }
                                }

                                int nVisiblePages = parent.GetVisiblePagesCount(null);

                                if (nVisiblePages == 0)
                                {
                                    bPanelVisible = true;
                                }
                            }
                            else
                            {
                                bPanelVisible = true;
                            }
                            bApply = true;
                        }
                        else
                        {
                            bApply = true;
                            bPanelVisible = true;
                        }

                        List<long> aRightAfterIDs = TallaTorUtil.GetAllIDsRightAfter(ID, FlexDock, TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs);

                        if (bApply)
                        {
                            // In this path the animate panel gets empty start and end rectangles
                            // and false. Its dock is assigned afterwards.
                            m_AnimatePanel.Animated(aRightAfterIDs, null, Rect.Empty, Rect.Empty, false);
                            m_AnimatePanel.FlexDock = FlexDock;
                        }
		
						// Unlike unpin, top and bottom use the height of the old bounds instead of
						// DockedHeight as the distance to move.
						double dTransformLength = double.NaN;

                        switch (FlexDock)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                                dTransformLength = DockedWidth;
                                m_dTranslationAutoHide = rectOldBounds.Right;
                                m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Left;
                                break;
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                dTransformLength = DockedWidth;
                                m_dTranslationAutoHide = TallaTorDockingManager.MDIParent.MDIFrame.Width - rectOldBounds.Left;
                                m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Left;
                                break;
                            case FLEX_DOCKING_ALIGN.TOP:
                                 dTransformLength = rectOldBounds.Height;
                                 m_dTranslationAutoHide = rectOldBounds.Bottom;
                                 m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Top;
                                break;
                            case FLEX_DOCKING_ALIGN.BOTTOM:
                                 dTransformLength = rectOldBounds.Height;
                                 m_dTranslationAutoHide = TallaTorDockingManager.MDIParent.MDIFrame.Height - rectOldBounds.Top;
                                 m_dTranslationStartAutoHideAtMDIFrame = rectOldBounds.Top;
                                break;
                        }

                        // The following panels close the gap left by the panel as it leaves its
                        // docked place.
                        if (bPanelVisible)
                        {
							TallaTorDockingManager.TranslatePanels(aRightAfterIDs, dTransformLength, false);
                        }

                        CreateAutoHidenBar();

                        DuringPin = false;
                        UpdateParentFloatingPanel(parentOfForm);
                    }

                    if (FirstLayoutDone && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    {
                        Expanding = false;

                        // With settings loaded, the step is reset to the maximum again, so
                        // StartAnimation below begins from the fully hidden end.
                        if (SettingsLoaded)
                        {
							m_nAnimationStep = m_nMaxAnimationSteps;
                        }

                        // Outside full view, the auto-hide bar is created and the side panel takes
                        // its tab strip at once, so the layout below sees the new width. The panel
                        // is first placed at its animation starting bounds and then brought to
                        // the front before it slides in.
                        if (!TallaTorDockingManager.Settings.FullView)
                        {
                            CreateAutoHidenBar();
                            TallaTorUtil.GetSidePanel(TallaTorDockingManager.MDIParent.MDIFrame, FlexDock).Update();
                            Rect rectAnimation = GetOriginalAnimationBounds();

                            SetBounds(rectAnimation);
                        }

						// The panel is raised above its siblings in both views before any slide-in
						// starts.
						TallaTorUtil.BringToFront(this);

                        if (SettingsLoaded)
                        {
                            // Until settings are loaded the panel stays at its maximum step and no
                            // animation timer starts.
                            StartAnimation();
                        }
                    }

                    // The dock side is laid out for every pin that passes the hidden check, even
                    // before the first layout and for tab pages.
                    TallaTorDockingManager.LayoutAllPanels(FlexDock);
                }

				// The event reports the requested value. It fires for both paths and for hidden
				// panels, but not after the early returns or while disposing.
				if (AutoHideChangedEvent != null)
				{
					AutoHideChangedEventArgs e = new AutoHideChangedEventArgs();
					e.NewValue = value;
					AutoHideChangedEvent(this, e);
				}
            }
        }

        /// <summary>
        /// Writes the field directly, with no gate checks, settings update, animation, relayout or
        /// AutoHideChangedEvent.
        /// </summary>
        protected void SetAutoHide(bool bAutoHide)
        {
            m_bAutoHide = bAutoHide;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        internal virtual bool FlexDisposing
        {
            // Read by the AutoHide setter to stop a change before any animation or layout work.
            get
            {
                return m_bDisposing;
            }
            set
            {
                m_bDisposing = value;
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        internal long ParentTabSheetID
        {
            get
            {
                return m_nParentTabSheetID;
            }
            // -1 means no parent tab sheet. The persisted PID follows only after the first layout.
            set
            {
                if (m_nParentTabSheetID == value)
                {
                    return;
                }

                m_nParentTabSheetID = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.PID = value;
                }

                // With a sheet assigned after the first layout, this panel's ID is removed from
                // that sheet's historical page IDs. When the sheet panel is not live, its stored
                // settings get PID set to ParentTabSheetID.
                if (FirstLayoutDone && ParentTabSheetID != -1)
                {
                    TallaTorDockingManager.RemoveHistoricalPanelSheetPageID(ParentTabSheetID, ID);

                    FlexPanel panel = TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                    if (panel == null)
                    {
                        PSettings pSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref pSettings) && pSettings != null)
                        {
                            pSettings.PID = ParentTabSheetID;
                        }
                    }
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal virtual long ParentVirtualSheetID
        {
            get
            {
                return m_nParentVirtualSheetID;
            }
            // Mirrors the PageOfVirtualSheet setter, but the live tab sheet panel is updated
            // whether or not it is attached. Recursion through the sheet and its children ends at
            // the equality check above.
            set
            {
                if (m_nParentVirtualSheetID == value)
                {
                    return;
                }
                m_nParentVirtualSheetID = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.PVID = value;
                }

                if (!FirstLayoutDone)
                {
                    return;
                }

                // Joining a virtual sheet (not -1) removes this ID from that sheet's historical
                // page list, with no dock side given.
                if (value != -1)
                {
                    TallaTorDockingManager.RemoveHistoricalVirtualPageID(ParentVirtualSheetID, ID, FLEX_DOCKING_ALIGN.UNDEFINED);
                }

                PSSettings tabSheetSettings = null;
                if (ParentTabSheetID != -1)
                {
                    PSettings pSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref pSettings))
                    {
                        tabSheetSettings = (PSSettings)pSettings;
                    }
                }
                else
                {
                    tabSheetSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(ID);
                }

                if (tabSheetSettings == null)
                {
                    return;
                }

                FlexPanel tabSheetPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, tabSheetSettings.ID);
                if (tabSheetPanel != null)
                {
                    tabSheetPanel.ParentVirtualSheetID = value;
                }
                tabSheetSettings.PVID = value;

                int nCount = tabSheetSettings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    long nID = tabSheetSettings.CIDs[i];
                    FlexPanel tabpage = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nID);
                    if (tabpage != null)
                    {
                        tabpage.ParentVirtualSheetID = value;
                    }

                    PSettings tabpageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nID, ref tabpageSettings))
                    {
                        tabpageSettings.PVID = value;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the panel is docked in the ordinary way. It is not when it is undocked,
        /// auto-hidden, a tab page or a page of a live virtual sheet. A virtual sheet with no
        /// non-auto-hidden panes is excluded too.
        /// </summary>
        internal bool IsNormalDocked()
        {
            // Virtual sheet membership counts only if the sheet is found by ParentVirtualSheetID,
            // so a stale ID does not exclude the panel.
            bool bPageOfVirtualSheet = m_bPageOfVirtualSheet;
            if (bPageOfVirtualSheet)
            {
                FlexPanel virtualPanelSheet = TallaTorDockingManager.GetPanelByID(ParentVirtualSheetID);
                if (virtualPanelSheet == null)
                {
                    bPageOfVirtualSheet = false;
                }
            }

            // Reads m_bAutoHide rather than the AutoHide getter, so a tab sheet's stored AH value
            // is not consulted. Tab pages are excluded here in any case.
            if (!IsDocked() || m_bAutoHide || PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE || bPageOfVirtualSheet)
            {
                return false;
            }

            if (this is VirtualPanelSheet && ((VirtualPanelSheet)this).NonAutoHidenPanesCount() == 0)
            {
                return false;
            }
            return true;
        }

        [Browsable(false)]
        internal bool Closing
        {
            get
            {
                return m_bClosing;
            }
            set
            {
                m_bClosing = value;
            }
        }

        /// <summary>
        /// The System.Threading.Timer runs its callbacks on thread pool threads, not on the UI
        /// thread.
        /// </summary>
        internal System.Threading.Timer AnimationTimer
        {
            get
            {
                return m_AnimationTimer;
            }
        }

        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            // An out-of-range step destroys the timer and clamps the step into
            // 0..m_nMaxAnimationSteps without calling Update. Example with a maximum of 10: 11
            // stops the timer and stores 10, while 5 calls Update. Both cases set
            // m_bAnimationCycleExecuted.
            set
            {
                m_nAnimationStep = value;
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();

                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                    {
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    }

                    if (m_nAnimationStep < 0)
                    {
                        m_nAnimationStep = 0;
                    }

                    m_bAnimationCycleExecuted = true;
                    return;
                }
                Update();
                m_bAnimationCycleExecuted = true;
            }
        }

        /// <summary>
        /// Parks an auto-hidden panel just outside its side. This happens only when the panel is
        /// attached, its animation step is 0 and no animation is running.
        /// </summary>
        internal void UpdateAutoHidePosition()
        {
            if (!AutoHide || this.Parent == null || m_nAnimationStep > 0 || IsAnimating)
            {
                return;
            }

            Point pt = new Point();

            if (TallaTorDockingManager.Settings.FullView)
            {
                Panel p = this.Parent as Panel;
                if (p == null)
                {
                    return;
                }
                double dWidth = p.Width;
                double dHeigth = p.Height;

                // In full view, the insets come from the caption, left, right and bottom side
                // panels that are attached and not hidden. A missing or hidden side counts as 0.
                double dTop = 0.0;
                double dLeft = 0.0;
                double dRight = 0.0;
                double dBottom = 0.0;

                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.CaptionPanel) && TallaTorDockingManager.MDIParent.CaptionPanel.Parent != null)
                {
                    Rect captionPanelRect = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame;
                    dTop = captionPanelRect.Height;
                }
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.LeftPanel) && TallaTorDockingManager.MDIParent.LeftPanel.Parent != null)
                {
                    dLeft = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Width;
                }
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.RightPanel) && TallaTorDockingManager.MDIParent.RightPanel.Parent != null)
                {
                    dRight = TallaTorDockingManager.MDIParent.RightPanel.Width;
                }
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.BottomPanel) && TallaTorDockingManager.MDIParent.BottomPanel.Parent != null)
                {
                    dBottom = TallaTorDockingManager.MDIParent.BottomPanel.Height;
                }

                switch (FlexDock)
                {
                    // Left places the panel's right edge on the left inset. For example, an inset
                    // of 24 and a docked width of 200 give X = -176. Right gives X = parent width
                    // - right inset + DockedWidth, so 1000 - 24 + 200 = 1176.
                    case FLEX_DOCKING_ALIGN.LEFT:
                        pt.X = dLeft - DockedWidth;
                        pt.Y = 0.0;
                        Width = DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        pt.X = dWidth - dRight + DockedWidth;
                        pt.Y = 0.0;
                        Width = DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        pt.X = 0.0;
                        pt.Y = dTop - DockedHeight;
                        Height = DockedHeight;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        pt.X = 0.0;
                        pt.Y = dHeigth - dBottom + DockedHeight;
                        Height = DockedHeight;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Outside full view, the offsets use the current Width or Height, read before the
                // docked size is assigned on the next line. Right and bottom take the MDI client
                // area size.
                Rect rectMDI = TallaTorDockingManager.MDIParent.MDIClientAreaBounds;
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        pt.X = -Width;
                        pt.Y = 0.0;
                        Width = DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        pt.X = rectMDI.Width;
                        pt.Y = 0.0;
                        Width = DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        pt.X = 0.0;
                        pt.Y = -Height;
                        Height = DockedHeight;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        pt.X = 0.0;
                        pt.Y = rectMDI.Height;
                        Height = DockedHeight;
                        break;
                }
            }
            // A dock that matches no case leaves pt at (0,0).
            Location = pt;

        }
    }
}
