/*
 * Keeps a panel's docked full-view height, its undocked size and its undocked position in step
 * across the panel, its saved settings and its tab sheet group. Undocked width, height and
 * location are stored as ratios of the MDI client area or the MDI frame, so they scale when that
 * area changes. Full-view sizes are stored as absolute values. Each size or location setter
 * ignores NaN or unchanged input and writes to the field. After FirstLayoutDone it also writes to
 * this panel's PSettings, and then pushes the value to the parent tab sheet panel and to every
 * child ID in that sheet's CIDs, both to the live panels and to their settings entries. Getters
 * fall back from the field to loaded settings, then to PendingSize or PendingLocation, then to the
 * base size. SetDefaultLocationAndSize seeds whatever is still unset once the MDI parent has
 * finished its first layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using TallaTor.MathUtil;
using System.Windows.Shell;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using TallaTor.SystemManager;
using System.Windows.Interop;
using System.Windows.Documents;
using System.Windows.Automation.Peers;
using System.Windows.Markup;
using Microsoft.Windows.Design.Interaction;
using System.Management;
using System.Linq;
using System.Windows.Automation.Provider;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Windows.Markup.Primitives;
using Microsoft.Win32;


namespace TallaTor 
{
    public partial class FlexPanel : Panel
    {
        #region Properties

        /// <summary>
        /// Full-view docked height is an absolute value, not a ratio. The setter stores it, mirrors
        /// it into this panel's settings and copies it across the tab sheet group. The getter falls
        /// back through saved settings and the pending size when nothing has been assigned.
        /// </summary>
        internal virtual double DockedHeight_FullView
        {
            set
            {
                // NaN means "no value" throughout these properties, so assigning NaN is ignored
                // and can never clear a stored size.
                if (double.IsNaN(value))
                {
                    return;
                }
                // An unchanged value returns before any settings write or group propagation, so
                // repeating an assignment has no side effects.
                if (m_dDockedHeight_FullView == value)
                {
                    return;
                }
                m_dDockedHeight_FullView = value;
                // Until FirstLayoutDone is true the value stays only in the field: neither this
                // panel's settings nor the tab sheet group below are touched.
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.DHeight_FullView = m_dDockedHeight_FullView;
                }
                if (FirstLayoutDone)
                {
                    // Finds the settings of the tab sheet that owns this panel. It uses
                    // ParentTabSheetID when one is recorded (-1 means none); otherwise it asks
                    // GetParentFlexPanelTabSheetSettings using this panel's own ID.
                    PSSettings pSettings = null;
                    if (ParentTabSheetID != -1)
                    {
                        PSettings setting = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref setting))
                        {
                            // The direct cast expects the entry stored under ParentTabSheetID to
                            // be a PSSettings; an entry of any other type raises
                            // InvalidCastException here.
                            pSettings = (PSSettings)setting;
                        }
                    }
                    else
                    {
                        pSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(ID);
                    }
                    if (pSettings != null)
                    {
                        // The live tab sheet panel, when one is found, gets its DockedHeight set
                        // to this value, and the sheet's settings record gets DHeight_FullView.
                        // The object and the persisted state are updated separately.
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.DockedHeight = m_dDockedHeight_FullView;
                        }
                        pSettings.DHeight_FullView = m_dDockedHeight_FullView;
                        // Each child in CIDs is handled twice: its live panel, if found, gets
                        // DockedHeight, and its settings entry, if found, gets DHeight_FullView. A
                        // child with settings but no live panel is still updated in settings.
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.DockedHeight = m_dDockedHeight_FullView;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.DHeight_FullView = m_dDockedHeight_FullView;
                            }
                        }
                    }
                }
            }
            get
            {
                // Fallback order when the field is NaN: the saved DHeight_FullView once
                // PanelSettings has loaded, then PendingSize.Height, and finally base.Height. In
                // WPF base.Height is NaN unless a Height was explicitly assigned.
                if (double.IsNaN(m_dDockedHeight_FullView))
                {
                    // Settings are read only when Loaded is true, so values from a settings object
                    // that has not been loaded are never used as a fallback.
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelHeight_FullView = PanelSettings.DHeight_FullView;
                        if (!double.IsNaN(dPanelHeight_FullView))
                        {
                            return dPanelHeight_FullView;
                        }
                    }
                    if (double.IsNaN(PendingSize.Height))
                    {
                        return base.Height;
                    }
                    return PendingSize.Height;
                }
                return m_dDockedHeight_FullView;
            }
        }


        /// <summary>
        /// Undocked width is kept as m_dUndockedWidthRatio, a fraction of the MDI client area
        /// width, so the reported width follows client area resizes. In full-view mode the absolute
        /// UndockedWidth_FullView is reported instead.
        /// </summary>
        internal virtual double UndockedWidth
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                // In full-view mode, or when no full-view width exists yet, the value is also
                // recorded as the full-view width. If a ratio already exists the method stops
                // there and the ratio keeps its old value; a ratio is derived below only when none
                // exists yet or neither condition holds.
                if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dUndockedWidth_FullView))
                {
                    UndockedWidth_FullView = value;
                    if (!double.IsNaN(m_dUndockedWidthRatio))
                    {
                        return;
                    }
                }
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                // The width is first raised to FlexParameters.MinimumDocumentWidth and then
                // divided by the client area width. Example: 300 in a 1200-wide client area, with
                // 300 at or above the minimum, gives a ratio of 0.25. The getter then returns 300,
                // or 400 after the area grows to 1600.
                double newRatio = Math.Max( value, SystemManager.FlexParameters.MinimumDocumentWidth) / docAreaSize.Width;
                // Ratios are compared, not widths. When the tab sheet or a child pushes the same
                // width back into this panel through this setter, the recomputed ratio matches and
                // the call returns, which ends the chain.
                if (newRatio == m_dUndockedWidthRatio)
                {
                    return;
                }
                m_dUndockedWidthRatio = newRatio;
                if (this.PanelSettings != null && this.FirstLayoutDone)
                {
                    this.PanelSettings.UDWidthRatio = m_dUndockedWidthRatio;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        // Group panels receive the absolute width and derive their own ratio
                        // through their own setter. The settings records receive this panel's
                        // ratio directly.
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.UndockedWidth = value;
                        }
                        pSettings.UDWidthRatio = m_dUndockedWidthRatio;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.UndockedWidth = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDWidthRatio = m_dUndockedWidthRatio;
                            }
                        }
                    }
                }
            }
            get
            {
                // In full-view mode the client area size is not read at all; only the absolute
                // full-view width matters.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    return UndockedWidth_FullView;
                }
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                // With no ratio yet, a loaded saved ratio is scaled by the current client area
                // width. Otherwise PendingSize.Width, then base.Width, is returned unscaled.
                if (double.IsNaN(m_dUndockedWidthRatio))
                {
                    //If it has not been set alreay, try PanelSettings
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelWidth = PanelSettings.UDWidthRatio;
                        if (!double.IsNaN(dPanelWidth))
                        {
                            return dPanelWidth * docAreaSize.Width;
                        }
                    }
                    if (double.IsNaN(PendingSize.Width))
                    {
                        return base.Width;
                    }
                    return PendingSize.Width;
                }
                return m_dUndockedWidthRatio * docAreaSize.Width;
            }
        }
        /// <summary>
        /// Vertical counterpart of UndockedWidth. It uses the client area height,
        /// FlexParameters.MinimumDocumentHeight, UDHeightRatio and the full-view height, with the
        /// same early return when a ratio already exists.
        /// </summary>
        internal virtual double UndockedHeight
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (TallaTorDockingManager.Settings.FullView || double.IsNaN(m_dUndockedHeight_FullView))
                {
                    UndockedHeight_FullView = value;
                    if (!double.IsNaN(m_dUndockedHeightRatio))
                    {
                        return;
                    }
                }
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                // Example: 450 in a 900-high client area, with 450 at or above the minimum, gives
                // a ratio of 0.5. A value below the minimum is replaced by the minimum before
                // dividing, so the ratio never drops below minimum divided by area height.
                double newRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentHeight) / docAreaSize.Height;
                if (newRatio == m_dUndockedHeightRatio)
                {
                    return;
                }
                m_dUndockedHeightRatio = newRatio;
                // Only after first layout does the derived ratio reach this panel's saved
                // UDHeightRatio; earlier assignments affect the field alone.
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDHeightRatio = m_dUndockedHeightRatio;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            // The sheet and each child get the absolute height, so each computes
                            // its ratio against the same client area; their settings entries get
                            // this panel's ratio.
                            panel.UndockedHeight = value;
                        }
                        pSettings.UDHeightRatio = m_dUndockedHeightRatio;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.UndockedHeight = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDHeightRatio = m_dUndockedHeightRatio;
                            }
                        }
                    }
                }
            }
            get
            {
                if (TallaTorDockingManager.Settings.FullView)
                {
                    return UndockedHeight_FullView;
                }
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                // With no ratio yet, a loaded saved UDHeightRatio is scaled by the current client
                // area height; otherwise PendingSize.Height and then base.Height are used as plain
                // values.
                if (double.IsNaN(m_dUndockedHeightRatio))
                {
                    //If it has not been set alreay, try PanelSettings
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelHeight = PanelSettings.UDHeightRatio;
                        if (!double.IsNaN(dPanelHeight))
                        {
                            return dPanelHeight *  docAreaSize.Height;
                        }
                    }
                    if (double.IsNaN(PendingSize.Height))
                    {
                        return base.Height;
                    }
                    return PendingSize.Height;
                }
                return m_dUndockedHeightRatio * docAreaSize.Height;
            }
        }
        /// <summary>
        /// Sets the width fraction directly: there is no minimum clamp and no full-view
        /// bookkeeping. The same fraction is then pushed to the group's live panels and settings.
        /// </summary>
        internal virtual double UndockedWidthRatio
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                // This equality check ends the recursion. Each group panel's setter calls this
                // setter on the tab sheet and on every child, and any panel already holding the
                // value returns here.
                if (value == m_dUndockedWidthRatio)
                {
                    return;
                }
                m_dUndockedWidthRatio = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDWidthRatio = value;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.UndockedWidthRatio = value;
                        }
                        pSettings.UDWidthRatio = value;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.UndockedWidthRatio = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDWidthRatio = value;
                            }
                        }
                    }
                }
            }
            get
            {
                // Returns the raw field, which stays NaN until assigned. Unlike UndockedWidth, it
                // has no fallback to saved settings or the pending size.
                return m_dUndockedWidthRatio;
            }
        }
        /// <summary>
        /// Vertical counterpart of UndockedWidthRatio: the fraction is stored as given and copied
        /// across the group, with the equality check ending the mutual calls.
        /// </summary>
        internal virtual double UndockedHeightRatio
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (value == m_dUndockedHeightRatio)
                {
                    return;
                }
                m_dUndockedHeightRatio = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDHeightRatio = value;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.UndockedHeightRatio = value;
                        }
                        pSettings.UDHeightRatio = value;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.UndockedHeightRatio = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDHeightRatio = value;
                            }
                        }
                    }
                }
            }
            get
            {
                // Raw field; NaN means no height ratio has been assigned to this panel.
                return m_dUndockedHeightRatio;
            }
        }
        /// <summary>
        /// Absolute undocked width used in full-view mode and persisted as UDWidth_FullView. It is
        /// independent of the client area size.
        /// </summary>
        internal virtual double UndockedWidth_FullView
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (value == m_dUndockedWidth_FullView)
                {
                    return;
                }
                m_dUndockedWidth_FullView = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        // Group panels receive the width through UndockedWidth. That setter
                        // records the full-view width when it is in full-view mode or has none
                        // yet, and derives a ratio only when that panel has none or neither
                        // condition holds.
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.UndockedWidth = m_dUndockedWidth_FullView;
                        }
                        pSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for( int i = 0; i < nCount; i++ )
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID( null, lsChildrenID[i] );
                            if( childPanel != null )
                            {
                                childPanel.UndockedWidth = m_dUndockedWidth_FullView;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDWidth_FullView = m_dUndockedWidth_FullView;
                            }
                        }
                    }
                }
            }
            get
            {
                // Same fallback chain as the docked full-view height: field, loaded
                // UDWidth_FullView, PendingSize.Width, base.Width.
                if (double.IsNaN(m_dUndockedWidth_FullView))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelWidth_FullView = PanelSettings.UDWidth_FullView;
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
                return m_dUndockedWidth_FullView;
            }
        }
        /// <summary>
        /// Vertical counterpart of UndockedWidth_FullView, persisted as UDHeight_FullView and
        /// copied to the group through UndockedHeight.
        /// </summary>
        internal virtual double UndockedHeight_FullView
        {
            set
            {
                if (double.IsNaN(value))
                {
                    return;
                }
                if (value == m_dUndockedHeight_FullView)
                {
                    return;
                }
                m_dUndockedHeight_FullView = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDHeight_FullView = m_dUndockedHeight_FullView;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.UndockedHeight = m_dUndockedHeight_FullView;
                        }
                        pSettings.UDHeight_FullView = m_dUndockedHeight_FullView;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.UndockedHeight = m_dUndockedHeight_FullView;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDHeight_FullView = m_dUndockedHeight_FullView;
                            }
                        }
                    }
                }
            }
            get
            {
                // A NaN field falls back to the loaded UDHeight_FullView, then PendingSize.Height,
                // then base.Height.
                if (double.IsNaN(m_dUndockedHeight_FullView))
                {
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        double dPanelHeight_FullView = PanelSettings.UDHeight_FullView;
                        if (!double.IsNaN(dPanelHeight_FullView))
                        {
                            return dPanelHeight_FullView;
                        }
                    }
                    if (double.IsNaN(PendingSize.Height))
                    {
                        return base.Height;
                    }
                    return PendingSize.Height;
                }
                return m_dUndockedHeight_FullView;
            }
        }
        /// <summary>
        /// The four divider lists are returned as the panel's own List instances, so callers that
        /// add or remove splitters change this panel's lists directly.
        /// </summary>
        internal List<FlexSplitter> LeftDividers 
        {
            get { return m_lsLeftDividers; }
        }
        internal List<FlexSplitter> RightDividers 
        {
            get { return m_lsRightDividers; }
        }
        internal List<FlexSplitter> TopDividers 
        {
            get { return m_lsTopDividers; }
        }
        internal List<FlexSplitter> BottomDividers 
        {
            get { return m_lsBottomDividers; }
        }
        /// <summary>
        /// Undocked position stored as a ratio of the MDI frame size. It is hidden from the
        /// designer property grid and from designer serialization.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal virtual System.Windows.Point PanelLocation_UnDockedAtMDIFrame
        {
            set
            {
                // Points that MyUtil.IsPointInvalid rejects are ignored. Assignments made while
                // the frame size is Size.Empty are ignored too, since no ratio can be formed from
                // it.
                if (MyUtil.IsPointInvalid(value))
                {
                    return;
                }
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                if (docAreaSize.IsEmpty)
                {
                    return;
                }
                // Each coordinate is divided by the matching frame dimension. Example: a 1000 by
                // 800 frame and location (250, 200) give ratio (0.25, 0.25); the getter later
                // returns (300, 240) if the frame becomes 1200 by 960.
                System.Windows.Point newRatio = new System.Windows.Point(value.X / docAreaSize.Width, value.Y / docAreaSize.Height);
                // The early return needs both components to match. It also ends the mutual updates
                // with the tab sheet and its children, which pass the same absolute point back
                // through this setter.
                if (m_ptPanelLocation_UnDockedAtMDIFrameRatio.X == newRatio.X && m_ptPanelLocation_UnDockedAtMDIFrameRatio.Y == newRatio.Y)
                {
                    return;
                }
                m_ptPanelLocation_UnDockedAtMDIFrameRatio = newRatio;
                if (this.PanelSettings != null && this.FirstLayoutDone)
                {
                    this.PanelSettings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
                }
                if (FirstLayoutDone)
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
                    if (pSettings != null)
                    {
                        // The sheet and its children receive the absolute point and convert it
                        // against the same frame size; their settings receive this panel's ratio.
                        FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, pSettings.ID);
                        if (panel != null)
                        {
                            panel.PanelLocation_UnDockedAtMDIFrame = value;
                        }
                        pSettings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
                        long[] lsChildrenID = pSettings.CIDs;
                        int nCount = lsChildrenID.Length;
                        for (int i = 0; i < nCount; i++)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, lsChildrenID[i]);
                            if (childPanel != null)
                            {
                                childPanel.PanelLocation_UnDockedAtMDIFrame = value;
                            }
                            PSettings set = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(lsChildrenID[i], ref set))
                            {
                                set.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
                            }
                            
                        }
                    }
                }
            }
            get
            {
                // A valid stored ratio is scaled by the current frame size. Otherwise a loaded
                // UDLocRatio is scaled. Otherwise PendingLocation is returned as is, even when it
                // is itself invalid.
                System.Windows.Point pt = new System.Windows.Point();
                System.Windows.Size docAreaSize = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                if (MyUtil.IsPointInvalid(m_ptPanelLocation_UnDockedAtMDIFrameRatio))
                {
                    //If it has not been set already, try PanelSettings
                    if (PanelSettings != null && PanelSettings.Loaded)
                    {
                        pt = PanelSettings.UDLocRatio;
                        if (!MyUtil.IsPointInvalid(pt))
                        {
                            return new System.Windows.Point(pt.X * docAreaSize.Width, pt.Y * docAreaSize.Height);
                        }
                    }
                    return PendingLocation;
                }
                pt = new System.Windows.Point( m_ptPanelLocation_UnDockedAtMDIFrameRatio.X * docAreaSize.Width, m_ptPanelLocation_UnDockedAtMDIFrameRatio.Y * docAreaSize.Height );
                return pt;
            }
        }
        internal bool DoneFirstPanelMove
        {
            set { m_bDoneFirstPanelMove = value; }
            get { return m_bDoneFirstPanelMove; }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Hidden
        {
            // Stores the flag only; no layout, settings or event work happens when it changes.
            set
            {
                if (m_bHidden == value)
                {
                    return;
                }
                m_bHidden = value;
            }
            get
            {
                return m_bHidden;
            }
        }
        /// <summary>
        /// Gates every settings write and group propagation in the size and location setters.
        /// Changing it to true calls UpdateHistoricalPagesID. Changing it to false resets
        /// FirstLayoutDoneEvent, so threads waiting on it block until it is set again. The callback
        /// fires on every real change in either direction; assigning the current value does
        /// nothing.
        /// </summary>
        [Browsable(false)]
        internal virtual bool FirstLayoutDone
        {
            get
            {
                return m_bFirstLayoutDone;
            }
            set
            {
                if (m_bFirstLayoutDone == value)
                {
                    return;
                }
                m_bFirstLayoutDone = value;
                if (m_bFirstLayoutDone)
                {
                    UpdateHistoricalPagesID();
                }
                if (!m_bFirstLayoutDone)
                {
                    FirstLayoutDoneEvent.Reset();
                }
                if (FirstLayoutDoneEventCallback != null)
                {
                    FirstLayoutDoneEventCallback(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Fills in each size ratio still NaN and an invalid undocked location. Until the MDI
        /// parent has finished its own first layout, nothing is set.
        /// </summary>
        protected virtual void SetDefaultLocationAndSize()
        {
            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                return;
            }

            double primaryScreenWidth = SystemInformation.PrimaryScreenWidth;
            double primaryScreenHeight = SystemInformation.PrimaryScreenHeight;
            // PendingSize seeds only the values that match the current state: docked sizes when
            // docked, undocked sizes when undocked. Every other unset value gets the fixed
            // defaults, 250 wide and 350 high.
            bool bDocked = IsDocked();
            if (double.IsNaN(m_dInitialDockedWidthRatio))
            {
                if (bDocked)
                {
                    if (!double.IsNaN(PendingSize.Width))
                    {
                        InitialDockedWidth = PendingSize.Width;
                    }
                    else
                    {
                        InitialDockedWidth = 250;
                    }
                }
                else
                {
                    InitialDockedWidth = 250;
                }
            }
            if (double.IsNaN(m_dInitialDockedHeightRatio))
            {
                if (bDocked)
                {
                    if (!double.IsNaN(PendingSize.Height))
                    {
                        InitialDockedHeight = PendingSize.Height;
                    }
                    else
                    {
                        InitialDockedHeight = 350;
                    }
                }
                else
                {
                    InitialDockedHeight = 350;
                }
            }
            if (double.IsNaN(m_dDockedWidthRatio))
            {
                if (bDocked)
                {
                    if (!double.IsNaN(PendingSize.Width))
                    {

                        DockedWidth = PendingSize.Width;
                    }
                    else
                    {
                        DockedWidth = 250;
                    }
                }
                else
                {
                    DockedWidth = 250;
                }
            }
            if (double.IsNaN(m_dDockedHeightRatio))
            {
                if (bDocked)
                {
                    if (!double.IsNaN(PendingSize.Height))
                    {
                        DockedHeight = PendingSize.Height;
                    }
                    else
                    {
                        DockedHeight = 350;
                    }
                }
                else
                {
                    DockedHeight = 350;
                }
            }
            // Going through the UndockedWidth setter applies the minimum width clamp and the
            // client-area ratio, and in full-view mode also records the full-view width.
            if (double.IsNaN(m_dUndockedWidthRatio))
            {
                if (!bDocked)
                {
                    if (!double.IsNaN(PendingSize.Width))
                    {
                        UndockedWidth = PendingSize.Width;
                    }
                    else
                    {
                        UndockedWidth = 250;
                    }
                }
                else
                {
                    UndockedWidth = 250;
                }
            }
            if (double.IsNaN(m_dUndockedHeightRatio))
            {
                if (!bDocked)
                {
                    if (!double.IsNaN(PendingSize.Height))
                    {
                        UndockedHeight = PendingSize.Height;
                    }
                    else
                    {
                        UndockedHeight = 350;
                    }
                }
                else
                {
                    UndockedHeight = 350;
                }
            }
            // The check goes through the getter, so a stored ratio, a loaded saved ratio or
            // PendingLocation can each supply a point before any default is chosen.
            if (MyUtil.IsPointInvalid(PanelLocation_UnDockedAtMDIFrame))
            {
                // Defaults come from the primary screen size. On a 1920 by 1080 screen: LEFT gives
                // (0, 0), RIGHT and TOP give (960, 0), BOTTOM and CENTER give (960, 540), and NONE
                // with no pending location gives (240, 135). The setter then turns these into
                // ratios of the MDI frame.
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        {
                            PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(0, 0);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(primaryScreenWidth / 2, 0);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        {
                            PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(primaryScreenWidth / 2, 0);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(primaryScreenWidth / 2, primaryScreenHeight / 2);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.CENTER:
                        {
                            PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(primaryScreenWidth / 2, primaryScreenHeight / 2);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.NONE:
                    default:
                        {
                            // Only this branch also assigns Location, so a free-floating panel is
                            // moved at once, either to its pending location or to one eighth of
                            // the screen size.
                            if (MyUtil.IsPointInvalid(PendingLocation))
                            {
                                PanelLocation_UnDockedAtMDIFrame = new System.Windows.Point(primaryScreenWidth / 8, primaryScreenHeight / 8);
                                Location = PanelLocation_UnDockedAtMDIFrame;
                            }
                            else
                            {
                                PanelLocation_UnDockedAtMDIFrame = PendingLocation;
                                Location = PendingLocation;
                            }
                        }
                        break;
                }
           }
        }
        /// <summary>
        /// XOffset and YOffset are plain stored integers with no validation or side effects.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal int XOffset
        {
            get
            {
                return m_nXOffset;
            }
            set
            {
                m_nXOffset = value;
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int YOffset
        {
            get
            {
                return m_nYOffset;
            }
            set
            {
                m_nYOffset = value;
            }
        }
        /// <summary>
        /// Assigning PanelSettings stamps this panel's ID onto the settings object, so the value
        /// must not be null. This same object receives the size and location values written after
        /// first layout.
        /// </summary>
        internal PSettings PanelSettings
        {
            get { return m_PanelSettings; }
            set
            {
                m_PanelSettings = value;
                m_PanelSettings.ID = ID;
            }
        }
        internal bool Temporary
        {
            get { return m_bTemporary; }
            set { m_bTemporary = value; }
        }
        /// <summary>
        /// Hands back the PanelSettings reference through the ref parameter, which is null when
        /// none is assigned, and reports whether it exists.
        /// </summary>
        internal virtual bool GetSettings(ref PSettings settings)
        {
            settings = PanelSettings;
            return PanelSettings != null;
        }
        /// <summary>
        /// Returns the parent tab sheet's settings only when ParentTabSheetID is not -1, the lookup
        /// succeeds and the entry is a PSSettings; every other case yields null without throwing.
        /// </summary>
        internal PSSettings GetParentTabSheetSettings()
        {
            if( ParentTabSheetID != -1 )
            {
                PSettings pSettings = null;
                if( TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID( ParentTabSheetID, ref pSettings ) && pSettings is PSSettings )
                {
                    PSSettings newPSettings = pSettings as PSSettings;
                    return newPSettings;
                }
            }
            return null;
        }
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        internal bool SettingsLoaded
        {
            get { return m_bSettingsLoaded; }
            set { m_bSettingsLoaded = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal PanelTab Tab
        {
            get { return m_Tab; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal AutoHidenBar AutoHidenBar
        {
            get { return m_AutoHidenBar; }
        }
        /// <summary>
        /// Invalid points are ignored, so the previous pending location stays. It serves as a
        /// fallback in the location getter and in the NONE default placement.
        /// </summary>
        internal System.Windows.Point PendingLocation
        {
            get
            {
                return m_ptPendingLocation;
            }
            set
            {
                if (MyUtil.IsPointInvalid(value))
                {
                    return;
                }
                m_ptPendingLocation = value;
            }
        }
        internal System.Windows.Size PendingSize
        {
            get { return m_szPendingSize; }
            // Sizes rejected by MyUtil.IsSizeInvalid are dropped and the previous pending size is
            // kept. The size getters still test Width and Height for NaN one at a time.
            set
            {
                if (MyUtil.IsSizeInvalid(value))
                {
                    return;
                }
                m_szPendingSize = value;
            }
        }
        /// <summary>
        /// Picks the element that represents this panel's visible content, returning the panel
        /// itself when no suitable element exists.
        /// </summary>
        internal virtual UIElement GetContent()
        {
            UIElement element = Content;
            if( element == null )
            {
                // A tab page without content of its own borrows the parent tab sheet's Content,
                // but only while it is that sheet's selected tab.
                if( PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE )
                {
                    //It may or may not have its logic content. If it is a FlexPanelTabPage, its logical content resides in its parent.
                    FlexPanelTabSheet parentTab = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelFromAllPlacesByID( null, ParentTabSheetID );
                    // The preceding cast requires the panel found under ParentTabSheetID to be a
                    // FlexPanelTabSheet or null.
                    if( parentTab != null && parentTab.SelectedTab == this )
                    {
                        element = parentTab.Content;
                    }
                }
            }
            if (element != null)
            {
                // DesiredSize stays zero until an element is measured, so an unmeasured or empty
                // element falls through to returning the panel.
                if( element.DesiredSize.Width > 0 )
                {
                    if( element.DesiredSize.Height > 0 )
                    {
                        return element;
                    }
                }
            }
            return this;
        }
        [Browsable(false)]
        protected FlexToolTip ToolTipControl
        {
            get { return m_ToolTip; }
            set
            {
                if (value != null && value == null)
                {
                    return;
                }
                m_ToolTip = value;
            }
        }
        internal FlexToolTip GetToolTip()
        {
            return ToolTipControl;
        }
        /// <summary>
        /// Looks up the caption button by ID in m_CaptionPanel. Returns that button's tooltip text,
        /// or null when the caption panel has no such button.
        /// </summary>
        internal virtual String GetButtonToolTipText(CAPTION_BUTTONS_ID nCaptionButtonID)
        {
            MDICaptionButton pCaptionButton = m_CaptionPanel.GetCaptionButton(nCaptionButtonID);
            if (pCaptionButton != null)
            {
                return pCaptionButton.GetToolTipText();
            }
            return null;
        }
        #endregion

        #region Events
        /// <summary>
        /// ManualResetEvent handles exposed for cross-thread waits. FirstLayoutDoneEvent is reset
        /// here whenever FirstLayoutDone turns false.
        /// </summary>
        internal ManualResetEvent Event
        {
            get { return m_Event; }
        }

        internal ManualResetEvent FirstLayoutDoneEvent
        {
            get { return m_FirstLayoutDoneEvent; }
        }
        internal ManualResetEvent ContentLoadedEvent
        {
            get { return m_ContentLoadedEvent; }
        }
        internal ManualResetEvent AddInsertPageEvent
        {
            get { return m_AddInsertPageEvent; }
        }

        #endregion
    }
}
