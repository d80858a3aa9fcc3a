using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TallaTor.MathUtil;


namespace TallaTor
{
    public partial class FlexPanel : Panel
    {
        #region Docking Properties

        /// <summary>
        /// The dock side shown to the user. The designer always shows NONE, so the docking value
        /// is never serialized from design time.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Layout")]
        public virtual FLEX_DOCKING_ALIGN Dock
        {
            set
            {
                FlexDock = value;
            }
            get
            {
                if (DesignMode)
                {
                    return FLEX_DOCKING_ALIGN.NONE;
                }
                return FlexDock;
            }
        }

        /// <summary>
        /// The dock side of the panel. Setting it writes the settings once the first layout is
        /// done, rebuilds the list of normally docked panels and updates the side panels; a
        /// floating panel loses its dividers. The previous dock side is kept by the callers.
        /// </summary>
        internal virtual FLEX_DOCKING_ALIGN FlexDock
        {
            set
            {
                if (DesignMode)
                {
                    m_nFlexDock = value;
                    return;
                }
                if (m_nFlexDock == value)
                {
                    return;
                }
                // The field is assigned before the docked-panels list is rebuilt, because that
                // rebuild reads FlexDock.
                m_nFlexDock = value;
                TallaTorDockingManager.UpdateNormalDockedPanelsList(null);
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.Dock = value;
                }

                UpdateCaptionPanel();
                UpdateBottomPanel();
                UpdateLeftPanel();
                UpdateRightPanel();
                UpdateShaderPanel();

                // Only docked panels keep edge splitters, so floating clears all of them.
                if (!IsDocked())
                {
                    RemoveAllDividers();
                }
            }
            get
            {
                return m_nFlexDock;
            }
        }

        /// <summary>
        /// The dock side the panel had before it was floated; UNDEFINED when it never had one.
        /// Importing a workspace restores this value directly and must not overwrite it.
        /// </summary>
        internal virtual FLEX_DOCKING_ALIGN PreviousFlexDock
        {
            set
            {
                if (TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                {
                    return;
                }
                if (DesignMode)
                {
                    m_nPreviousFlexDock = value;
                    return;
                }
                if (m_nPreviousFlexDock == value)
                {
                    return;
                }
                m_nPreviousFlexDock = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.PreviousFlexDock = value;
                }
            }
            get
            {
                return m_nPreviousFlexDock;
            }
        }

        /// <summary>
        /// Regular panel, tab sheet, tab page or virtual sheet. A tab page gets the tab shown in
        /// its sheet; leaving the tab-page style detaches and drops that tab.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public FLEX_PANELSTYLE PanelStyle
        {
            set
            {
                if (m_nPanelStyle == value)
                {
                    return;
                }
                m_nPanelStyle = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.Style = value;
                }
                switch (m_nPanelStyle)
                {
                    case FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE:
                        {
                            if (m_Tab == null)
                            {
                                m_Tab = new PanelTab(this);
                            }
                        }
                        break;
                    default:
                        {
                            if (m_Tab != null)
                            {
                                m_Tab.SetParent(null);
                                m_Tab = null;
                            }
                        }
                        break;
                }
                UpdateBorder();
            }
            get
            {
                return m_nPanelStyle;
            }
        }

        /// <summary>
        /// Tab pages and floating panels are not docked; the check compares against false because
        /// == binds before &&.
        /// </summary>
        public virtual bool IsDocked()
        {
            return (FlexDock != FLEX_DOCKING_ALIGN.NONE && FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED
                && PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE == false);
        }

        /// <summary>
        /// The width a panel takes when it is docked for the first time, kept as a ratio of the
        /// MDI client area width after applying the minimum width.
        /// </summary>
        internal double InitialDockedWidth
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                m_dInitialDockedWidthRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentWidth) / clientAreaSize.Width;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.IDWidthRatio = m_dInitialDockedWidthRatio;
                }
            }
            get
            {
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                return m_dInitialDockedWidthRatio * clientAreaSize.Width;
            }
        }

        /// <summary>
        /// The height a panel takes when it is docked for the first time, kept as a ratio of the
        /// MDI client area height after applying the minimum height.
        /// </summary>
        internal double InitialDockedHeight
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                m_dInitialDockedHeightRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentHeight) / clientAreaSize.Height;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.IDHeightRatio = m_dInitialDockedHeightRatio;
                }
            }
            get
            {
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                return m_dInitialDockedHeightRatio * clientAreaSize.Height;
            }
        }

        /// <summary>
        /// The docked width is kept as a ratio of the MDI client area width. In full view, or
        /// while no full-view width exists yet, the value also becomes the full-view width. When
        /// the first layout is done, the ratio goes to this panel's settings, the owning tab sheet
        /// and every tab in that sheet.
        /// </summary>
        internal virtual double DockedWidth
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                // In full view the ratio stays as it is once it has been set. It is only written
                // here on the first call, so normal view still gets a starting ratio.
                if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dDockedWidth_FullView))
                {
                    DockedWidth_FullView = value;
                    if (!double.IsNaN(m_dDockedWidthRatio))
                    {
                        return;
                    }
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double newRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentWidth) / clientAreaSize.Width;
                // This equality check ends the mutual calls between the sheet and its tabs.
                if (newRatio == m_dDockedWidthRatio)
                {
                    return;
                }
                m_dDockedWidthRatio = newRatio;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DWidthRatio = m_dDockedWidthRatio;
                }
                if (FirstLayoutDone)
                {
                    PSSettings pSettings = GetTabSheetSettingsToUpdate();
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.DockedWidth = value;
                        }
                        pSettings.DWidthRatio = m_dDockedWidthRatio;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedWidth = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DWidthRatio = m_dDockedWidthRatio;
                            }
                        }
                    }
                }
            }
            get
            {
                // In full view the width is absolute and does not follow the client area.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    return DockedWidth_FullView;
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                if (double.IsNaN(m_dDockedWidthRatio))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelWidthRatio = PanelSettings.DWidthRatio;
                        if (!double.IsNaN(dPanelWidthRatio))
                        {
                            return dPanelWidthRatio * clientAreaSize.Width;
                        }
                    }
                    if (double.IsNaN(PendingSize.Width))
                    {
                        return base.Width;
                    }
                    return PendingSize.Width;
                }
                return m_dDockedWidthRatio * clientAreaSize.Width;
            }
        }

        /// <summary>
        /// This mirrors DockedWidth for the height: it uses the minimum document height, the
        /// client area height, and the same full-view seeding and cascade.
        /// </summary>
        internal virtual double DockedHeight
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dDockedHeight_FullView))
                {
                    DockedHeight_FullView = value;
                    if (!double.IsNaN(m_dDockedHeightRatio))
                    {
                        return;
                    }
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double newRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentHeight) / clientAreaSize.Height;
                if (newRatio == m_dDockedHeightRatio)
                {
                    return;
                }
                m_dDockedHeightRatio = newRatio;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DHeightRatio = m_dDockedHeightRatio;
                }
                if (FirstLayoutDone)
                {
                    PSSettings pSettings = GetTabSheetSettingsToUpdate();
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.DockedHeight = value;
                        }
                        pSettings.DHeightRatio = m_dDockedHeightRatio;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedHeight = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DHeightRatio = m_dDockedHeightRatio;
                            }
                        }
                    }
                }
            }
            get
            {
                if (TallaTorDockingManager.Settings.FullView)
                {
                    return DockedHeight_FullView;
                }
                System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                if (double.IsNaN(m_dDockedHeightRatio))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelHeightRatio = PanelSettings.DHeightRatio;
                        if (!double.IsNaN(dPanelHeightRatio))
                        {
                            return dPanelHeightRatio * clientAreaSize.Height;
                        }
                    }
                    if (double.IsNaN(PendingSize.Height))
                    {
                        return base.Height;
                    }
                    return PendingSize.Height;
                }
                return m_dDockedHeightRatio * clientAreaSize.Height;
            }
        }

        /// <summary>
        /// Sets the docked width ratio directly, without converting from pixels or applying the
        /// minimum width. The getter returns the raw field, which may be NaN.
        /// </summary>
        internal virtual double DockedWidthRatio
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (value == m_dDockedWidthRatio)
                {
                    return;
                }
                m_dDockedWidthRatio = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DWidthRatio = value;
                }
                if (FirstLayoutDone)
                {
                    PSSettings pSettings = GetTabSheetSettingsToUpdate();
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.DockedWidthRatio = value;
                        }
                        pSettings.DWidthRatio = value;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedWidthRatio = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DWidthRatio = value;
                            }
                        }
                    }
                }
            }
            get
            {
                return m_dDockedWidthRatio;
            }
        }

        /// <summary>
        /// Sets the docked height ratio directly, without applying the minimum height. The getter
        /// returns the raw field, which may be NaN.
        /// </summary>
        internal virtual double DockedHeightRatio
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (value == m_dDockedHeightRatio)
                {
                    return;
                }
                m_dDockedHeightRatio = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DHeightRatio = value;
                }
                if (FirstLayoutDone)
                {
                    PSSettings pSettings = GetTabSheetSettingsToUpdate();
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.DockedHeightRatio = value;
                        }
                        pSettings.DHeightRatio = value;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedHeightRatio = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DHeightRatio = value;
                            }
                        }
                    }
                }
            }
            get
            {
                return m_dDockedHeightRatio;
            }
        }

        /// <summary>
        /// Docked width used in full view. It is passed on to this panel's settings, the owning
        /// tab sheet and its tabs only after the first layout is done.
        /// </summary>
        internal virtual double DockedWidth_FullView
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (m_dDockedWidth_FullView == value)
                {
                    return;
                }
                m_dDockedWidth_FullView = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DWidth_FullView = m_dDockedWidth_FullView;
                }
                if (FirstLayoutDone)
                {
                    PSSettings pSettings = GetTabSheetSettingsToUpdate();
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            // Live panels get the value through DockedWidth, while settings
                            // entries get it as the full-view width.
                            panel.DockedWidth = m_dDockedWidth_FullView;
                        }
                        pSettings.DWidth_FullView = m_dDockedWidth_FullView;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedWidth = m_dDockedWidth_FullView;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DWidth_FullView = m_dDockedWidth_FullView;
                            }
                        }
                    }
                }
            }
            get
            {
                // While unset, the value comes from loaded settings, then from the pending width,
                // and last from the element's Width.
                if (double.IsNaN(m_dDockedWidth_FullView))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelWidth_FullView = PanelSettings.DWidth_FullView;
                        if (!double.IsNaN(dPanelWidth_FullView))
                        {
                            return dPanelWidth_FullView;
                        }
                    }
                    if (double.IsNaN(PendingSize.Width))
                    {
                        return base.Width;
                    }
                    return PendingSize.Width;
                }
                return m_dDockedWidth_FullView;
            }
        }

        /// <summary>
        /// A tab page knows its sheet by ParentTabSheetID. Any other panel looks up a sheet that
        /// lists it as a child, and gets null when there is none.
        /// </summary>
        private PSSettings GetTabSheetSettingsToUpdate()
        {
            PSSettings pSettings = null;
            if (ParentTabSheetID != -1)
            {
                PSettings setting = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref setting))
                {
                    pSettings = (PSSettings)setting;
                }
            }
            else
            {
                pSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(ID);
            }
            return pSettings;
        }

        #endregion

        #region Geometry Properties

        /// <summary>
        /// Bounds relative to the parent panel. In the designer, when the parent is not a library
        /// control, the rectangle stored by Arrange is used.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Rect Bounds
        {
            get
            {
                if (DesignMode && TallaTorUtil.IsTallaTorClassType(Parent) == false)
                {
                    return m_rectBounds;
                }
                return TallaTorUtil.GetBounds(this);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Top-left corner in the parent panel's coordinates; NaN while the layout has not produced
        /// valid bounds. Until the panel sits in a parent panel the location is kept pending.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal virtual Point Location
        {
            set
            {
                if (Parent == null || (Parent as Panel) == null)
                {
                    PendingLocation = value;
                    return;
                }
                this.Arrange(new Rect(value, new Size(Width, Height)));
            }
            get
            {
                Visual parentVisual = Parent as Visual;
                if (TallaTorUtil.IsBoundsValid(this) == false || parentVisual == null)
                {
                    return new Point(double.NaN, double.NaN);
                }
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                pt = TallaTorUtil.ConvertPointFromScreenCoord(parentVisual, pt);
                return pt;
            }
        }

        /// <summary>
        /// Top-left corner in MDI frame coordinates. Without a parent panel the value is kept as
        /// the pending location, which is in MDI client area coordinates outside full view.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal virtual Point LocationAtMDIFrame
        {
            set
            {
                if (Parent == null || (Parent as Panel) == null)
                {
                    PendingLocation = ConvertToPendingLocation(value);
                    return;
                }
                Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, value);
                Point pt = TallaTorUtil.ConvertPointFromScreenCoord(Parent as Visual, ptScreen);
                this.SetBounds(new Rect(pt, new Size(Width, Height)));
            }
            get
            {
                if (TallaTorUtil.IsBoundsValid(this) == false)
                {
                    return new Point(double.NaN, double.NaN);
                }
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Point mdifPt = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                return mdifPt;
            }
        }

        /// <summary>
        /// While no explicit width is set, the width comes from the saved settings: the docked or
        /// floating width of the current dock state. If none applies, it falls back to the pending
        /// size. Before the first layout a new width is only recorded as pending.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new virtual double Width
        {
            set
            {
                if (DesignMode)
                {
                    base.Width = value;
                    return;
                }
                if (FirstLayoutDone == false)
                {
                    PendingSize = new Size(value, PendingSize.Height);
                    return;
                }
                // NaN is ignored, so a width that is already set is never cleared back to Auto.
                if (double.IsNaN(value))
                {
                    return;
                }
                base.Width = value;
            }
            get
            {
                if (DesignMode)
                {
                    return base.Width;
                }
                if (double.IsNaN(base.Width))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                        double dPanelWidth = double.NaN;
                        if (IsDocked())
                        {
                            dPanelWidth = TallaTorDockingManager.Settings.FullView ?
                                PanelSettings.DWidth_FullView : PanelSettings.DWidthRatio * clientAreaSize.Width;
                        }
                        else
                        {
                            dPanelWidth = TallaTorDockingManager.Settings.FullView ?
                                PanelSettings.UDWidth_FullView : PanelSettings.UDWidthRatio * clientAreaSize.Width;
                        }
                        if (!double.IsNaN(dPanelWidth))
                        {
                            return dPanelWidth;
                        }
                    }
                    return m_szPendingSize.Width;
                }
                return base.Width;
            }
        }

        /// <summary>
        /// The height counterpart of Width.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new virtual double Height
        {
            set
            {
                if (DesignMode)
                {
                    base.Height = value;
                    return;
                }
                if (FirstLayoutDone == false)
                {
                    PendingSize = new Size(PendingSize.Width, value);
                    return;
                }
                if (double.IsNaN(value))
                {
                    return;
                }
                base.Height = value;
            }
            get
            {
                if (DesignMode)
                {
                    return base.Height;
                }
                if (double.IsNaN(base.Height))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        System.Windows.Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                        double dPanelHeight = double.NaN;
                        if (IsDocked())
                        {
                            dPanelHeight = TallaTorDockingManager.Settings.FullView ?
                                PanelSettings.DHeight_FullView : PanelSettings.DHeightRatio * clientAreaSize.Height;
                        }
                        else
                        {
                            dPanelHeight = TallaTorDockingManager.Settings.FullView ?
                                PanelSettings.UDHeight_FullView : PanelSettings.UDHeightRatio * clientAreaSize.Height;
                        }
                        if (!double.IsNaN(dPanelHeight))
                        {
                            return dPanelHeight;
                        }
                    }
                    return m_szPendingSize.Height;
                }
                return base.Height;
            }
        }

        #endregion

        #region Geometry Methods

        /// <summary>
        /// Places the panel in its parent's coordinates. Without a parent panel the rectangle is
        /// kept as pending location and size. Invalid rectangles, or a panel not yet ready for
        /// arrange, are ignored; an unchanged and still valid arrange is skipped.
        /// </summary>
        internal virtual void SetBounds(Rect rectBounds)
        {
            if (Parent == null || (Parent as Panel) == null)
            {
                PendingLocation = rectBounds.TopLeft;
                PendingSize = rectBounds.Size;
                return;
            }

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) ||
                double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
            {
                return;
            }
            if (TallaTorUtil.IsRectEqual(Bounds, rectBounds) && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid == true)
            {
                return;
            }

            Width = rectBounds.Width;
            Height = rectBounds.Height;

            // Before the first layout the Width and Height setters only store pending values and
            // leave the base size NaN, so Arrange is deferred.
            if (double.IsNaN(base.Width) || double.IsNaN(base.Height))
            {
                return;
            }
            Arrange(rectBounds);
        }

        /// <summary>
        /// Same as SetBounds, with the rectangle given in MDI frame coordinates. In design mode the
        /// point is treated as already being a screen position.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (Parent == null || (Parent as Panel) == null)
            {
                PendingLocation = ConvertToPendingLocation(rectNewBoundsAtMDIFrameCoord.TopLeft);
                PendingSize = rectNewBoundsAtMDIFrameCoord.Size;
                return;
            }

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }
            if (TallaTorUtil.IsRectEqual(BoundsAtMDIFrame, rectNewBoundsAtMDIFrameCoord) && !m_bSizeChanged &&
                TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid == true)
            {
                return;
            }

            Point ptScreen = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
            {
                ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            }
            Point ptForArrange = TallaTorUtil.ConvertPointFromScreenCoord(Parent as Visual, ptScreen);
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            if (double.IsNaN(base.Width) || double.IsNaN(base.Height))
            {
                return;
            }
            Arrange(new Rect(ptForArrange, rectNewBoundsAtMDIFrameCoord.Size));
        }

        /// <summary>
        /// The pending location is read back by the first layout in MDI frame coordinates in full
        /// view, and in MDI client area coordinates otherwise.
        /// </summary>
        private Point ConvertToPendingLocation(Point ptAtMDIFrame)
        {
            if (TallaTorDockingManager.Settings.FullView || DesignMode || MyUtil.IsPointInvalid(ptAtMDIFrame))
            {
                return ptAtMDIFrame;
            }
            Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptAtMDIFrame);
            return TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIClientArea, ptScreen);
        }

        #endregion
    }
}
