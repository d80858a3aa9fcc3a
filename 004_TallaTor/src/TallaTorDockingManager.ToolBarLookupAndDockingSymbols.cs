/*
 * Answers where toolbars and virtual tool strips are, or could go, and drives the overlay of
 * docking symbols shown while a document or panel is dragged. The toolbar lookups merge or search
 * the manager's several toolbar lists. The historical lookups read saved layout through
 * m_MdiParent.Settings and compare a saved order with the live order to pick a reinsertion index.
 * Symbol controls are built once by Initialize, placed and shown by the LayoutAndShow methods,
 * marked by HitTestDockingControl, which sets DockingID, and detached by
 * HideDockingSymbolControls. A separate System.Timers timer pulses the shared m_nAlpha value
 * between 0 and 255.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Threading;
using System.Timers;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        /// <summary>
        /// ID of the toolbar recorded as the drop target; assigning the value it already holds does
        /// nothing.
        /// </summary>
        internal static long DroppedTargetToolBarID
        {
            get { return TallaTorDockingManager.m_nDroppedTargetToolBarID; }
            set
            {
                if (TallaTorDockingManager.m_nDroppedTargetToolBarID == value)
                    return;

                TallaTorDockingManager.m_nDroppedTargetToolBarID = value;
            }
        }
        
        /// <summary>
        /// Returns a panel only while Shift alone is held and the mouse is within an edge band of
        /// the panel under it; every other path returns null. The band width grows with the
        /// toolbar's height: a docked toolbar of height 30 with no title counts as 48, so the band
        /// is the 43 pixels inside each edge.
        /// </summary>
        internal static FlexPanel GetToolBarProspectiveDockedPanel(FlexToolBar toolbar)
        {
            bool bInvalid = false;

            // Edges are measured against the MDI client area, or in full view against the frame
            // bounds without margins.
            Rect rcDockingBounds = m_MdiParent.MDIClientAreaBounds;
            if (Settings.FullView)
                rcDockingBounds = m_MdiParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            double nToolBarSize = toolbar.GetHeight();
            // A docked toolbar whose title is hidden is treated as 18 units taller, which widens
            // every edge band below.
            if (toolbar.IsDocked() && !toolbar.ShowTitle)
                nToolBarSize = nToolBarSize + 18;

            Point ptMousePtAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            // Ctrl+Shift together matches neither test, so it is checked like no modifier. If the
            // mouse is within the band of any docking-bound edge, the method returns null at once.
            if (Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != ModifierKeys.Shift)
            {
                if (ptMousePtAtMDIFrame.X < rcDockingBounds.Left + nToolBarSize - 5)
                    bInvalid = true;
                else if (ptMousePtAtMDIFrame.X > rcDockingBounds.Right - nToolBarSize + 5)
                    bInvalid = true;
                else if (ptMousePtAtMDIFrame.Y < rcDockingBounds.Top + nToolBarSize - 5)
                    bInvalid = true;
                else if (ptMousePtAtMDIFrame.Y > rcDockingBounds.Bottom - nToolBarSize + 5)
                    bInvalid = true;
            }

            if (bInvalid)
                return null;

            // Only Shift alone gets here with a chance of a result. The same edge-band test is
            // then repeated against the panel under the mouse rather than the whole docking area.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                FlexPanel panel = m_MdiParent.GetHitPanel();
                if (panel != null)
                {
                    rcDockingBounds = panel.BoundsExcludeAllMarginsAtMDIFrame;

                    if (ptMousePtAtMDIFrame.X < rcDockingBounds.Left + nToolBarSize - 5)
                        return panel;
                    else if (ptMousePtAtMDIFrame.X > rcDockingBounds.Right - nToolBarSize + 5)
                        return panel;
                    else if (ptMousePtAtMDIFrame.Y < rcDockingBounds.Top + nToolBarSize - 5)
                        return panel;
                    else if (ptMousePtAtMDIFrame.Y > rcDockingBounds.Bottom - nToolBarSize + 5)
                        return panel;
                }
                // The Shift branch returns null when no panel is hit, or when the mouse is in the
                // middle of that panel rather than near one of its edges.
                return null;
            }

            return null;
        }

        /// <summary>
        /// The setter is ignored when there is no MDI parent or it is closing. On a real change,
        /// the field is updated before the old bar is told the mouse left, so MouseLeaveBar already
        /// sees the new selection.
        /// </summary>
        internal static AutoHidenBar SelectedAutoHidenBar
        {
            get { return m_SelectedAutoHidenBar; }
            set
            {
                if (m_MdiParent == null || m_MdiParent.MDIClosing)
                    return;

                if (m_SelectedAutoHidenBar == value)
                    return;

                AutoHidenBar oldBar = m_SelectedAutoHidenBar;
                m_SelectedAutoHidenBar = value;

                if (oldBar != null)
                    oldBar.MouseLeaveBar();
            }
        }

        /// <summary>
        /// Clears the caller's list and fills it from m_lsToolBars, m_lsHidenToolBars,
        /// m_lsHibernantToolBars and m_lsToolBarsEmbeddedInPanels, in that order, keeping only the
        /// first toolbar seen for each ID. If ID 7 is in both m_lsToolBars and m_lsHidenToolBars,
        /// the instance from m_lsToolBars is kept. Each Find is a linear scan, so the cost grows
        /// with the square of the toolbar count. The list passed in must not be null.
        /// </summary>
        public static void GetAllToolBars(ref List<FlexToolBar> lsToolBars)
        {
            lsToolBars.Clear();
            foreach (FlexToolBar toolbar in m_lsToolBars)
            {
                if (lsToolBars.Find(foundBar => foundBar.ID == toolbar.ID) == null)
                    lsToolBars.Add(toolbar);
            }

            foreach (FlexToolBar toolbar in m_lsHidenToolBars)
            {
                if (lsToolBars.Find(foundBar => foundBar.ID == toolbar.ID) == null)
                    lsToolBars.Add(toolbar);
            }

            foreach (FlexToolBar toolbar in m_lsHibernantToolBars)
            {
                if (lsToolBars.Find(foundBar => foundBar.ID == toolbar.ID) == null)
                    lsToolBars.Add(toolbar);
            }

            foreach (FlexToolBar toolbar in m_lsToolBarsEmbeddedInPanels)
            {
                if (lsToolBars.Find(foundBar => foundBar.ID == toolbar.ID) == null)
                    lsToolBars.Add(toolbar);
            }
        }
 
        /// <summary>
        /// Searches only m_lsHidenToolBars and returns the first match, or null.
        /// </summary>
        internal static FlexToolBar GetInvisibleToolBarByID(long nID)
        {
            foreach (FlexToolBar toolbar in m_lsHidenToolBars)
            {
                if (toolbar.ID == nID)
                    return toolbar;
            }

            return null;
        }
        
        internal static int GetVirtualToolStripsCount()
        {
            return m_lsVirtualToolStrips.Count;
        }

        /// <summary>
        /// Linear search by ID; returns the first strip with that ID, or null.
        /// </summary>
        internal static VirtualToolStrip GetVirtualToolStripByID(long nID)
        {
            int count = GetVirtualToolStripsCount();
            for (int i = 0; i < count; i++)
            {
                VirtualToolStrip stLocked = m_lsVirtualToolStrips[i];
                if (stLocked.ID == nID)
                    return stLocked;
            }

            return null;
        }

        /// <summary>
        /// Only an index at or past Count is turned into null; other indexes go straight to the
        /// list indexer.
        /// </summary>
        internal static FlexToolBar GetToolBar(int nIndex)
        {
            if (nIndex >= m_lsToolBars.Count)
                return null;

            return m_lsToolBars[nIndex];
        }

        /// <summary>
        /// Returns a snapshot array; changing the array does not change m_lsHidenToolBars, and
        /// later list changes are not reflected in it.
        /// </summary>
        internal static FlexToolBar[] GetInvisibleToolBars()
        {
            FlexToolBar[] Bars = new FlexToolBar[m_lsHidenToolBars.Count];
            m_lsHidenToolBars.CopyTo(Bars);

            return Bars;
        }
        
        /// <summary>
        /// Finds the strip the toolbar last belonged to, loads that strip's saved settings and
        /// returns the toolbar's position in HistoricalToolBarsID. It returns -1 when there is no
        /// historical strip, no settings, or the ID is not in that history.
        /// </summary>
        internal static int GetHistoricalToolBarIndex(long nToolBarID)
        {
            long nVTSID = GetHistoricalParentVirtualToolStripID(nToolBarID);
            if (nVTSID == -1)
                return -1;

            VTSSettings vtSettings = null;
            if (!m_MdiParent.Settings.GetVirtualToolStripSettingsByID(nVTSID, ref vtSettings))
                return -1;

            int nHistoricalCount = vtSettings.HistoricalToolBarsID.Length;
            for (int i = 0; i < nHistoricalCount; i++)
            {
                if (nToolBarID == vtSettings.HistoricalToolBarsID[i])
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Computes where a returning toolbar should be inserted into its former strip. It walks
        /// the saved history backwards from the entry just before the toolbar and returns the live
        /// index after the first predecessor still present. Example: history [5, 9, 12] and live
        /// strip [5, 3] for toolbar 12 give indexHist 2; 9 is absent, 5 is at index 0, so the
        /// result is 1. It returns -1 with no history, and 0 when the strip is not live or no
        /// predecessor remains.
        /// </summary>
        internal static int GetPreviousToolBarIndex(long nToolBarID)
        {
            int indexHist = GetHistoricalToolBarIndex(nToolBarID);
            if (indexHist == -1)
                return -1;

            long nVTSID = GetHistoricalParentVirtualToolStripID(nToolBarID);
            VirtualToolStrip vts = GetVirtualToolStripByID(nVTSID);
            if (vts == null)
                return 0;

            List<long> lsIDs = vts.GetAllToolBars();

            VTSSettings vtSettings = null;
            // The result of this lookup is not checked. It succeeded for the same strip ID inside
            // GetHistoricalToolBarIndex above, which is what fills vtSettings here.
            m_MdiParent.Settings.GetVirtualToolStripSettingsByID(nVTSID, ref vtSettings);

            for (int i = indexHist - 1; i >= 0; i--)
            {
                long lHistToolBarID = vtSettings.HistoricalToolBarsID[i];
                // FindLastIndex means that, if an ID occurs twice in the live strip, the toolbar
                // is placed after its last occurrence.
                int nFoundIndex = lsIDs.FindLastIndex(nFoundID => nFoundID == lHistToolBarID);
                if (nFoundIndex != -1)
                    return nFoundIndex + 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns the dock side saved for the toolbar's former strip, or UNDEFINED when no
        /// settings match that ID, including the -1 'no strip' ID.
        /// </summary>
        internal static FLEX_DOCKING_ALIGN GetHistoricalFlexDockByToolBarID(long nToolBarID)
        {
            long nVTSID = GetHistoricalParentVirtualToolStripID(nToolBarID);
            VTSSettings vtSettings = null;
            if (m_MdiParent.Settings.GetVirtualToolStripSettingsByID(nVTSID, ref vtSettings))
                return vtSettings.Dock;

            return FLEX_DOCKING_ALIGN.UNDEFINED;
        }

        internal static long GetHistoricalParentVirtualToolStripID(long nToolBarID)
        {
            return m_MdiParent.Settings.GetHistoricalParentVirtualToolStripID(nToolBarID);
        }

        internal static long GetPreviousParentIDByVirtualToolStripID(long nVirtualToolStripID)
        {
            return m_MdiParent.Settings.GetPreviousParentIDByVirtualToolStripID(nVirtualToolStripID);
        }

        internal static int GetHistoricalVirtualToolStripIndex(long nVirtualToolStripID)
        {
            return m_MdiParent.Settings.GetHistoricalVirtualToolStripIndex(nVirtualToolStripID);
        }

        /// <summary>
        /// Applies the same reinsertion scheme as GetPreviousToolBarIndex one level up: a strip's
        /// position among the strips of the side panel it last lived in. It returns -1 with no
        /// history, 0 when that side panel cannot be found or no earlier strip is still present,
        /// and otherwise the live index after the nearest earlier strip.
        /// </summary>
        internal static int GetPreviousVirtualToolStripIndex(long nVirtualToolStripID)
        {
            int indexHist = GetHistoricalVirtualToolStripIndex(nVirtualToolStripID);
            if (indexHist == -1)
                return -1;

            SidePanel sidePanel = GetSidePanelByHistoricalVirtualToolStripID(nVirtualToolStripID);
            if (sidePanel == null)
                return 0;

            List<long> lsVTSIDs = sidePanel.GetAllVirtualToolStripIDs();

            long[] lsHistVTSIDs = m_MdiParent.Settings.GetHistoricalVirtualToolStripsIDByVirtualToolStripID(nVirtualToolStripID);
            for (int i = indexHist - 1; i >= 0; i--)
            {
                long lHistToolBarID = lsHistVTSIDs[i];
                int nFoundIndex = lsVTSIDs.FindLastIndex(nFoundID => nFoundID == lHistToolBarID);
                if (nFoundIndex != -1)
                    return nFoundIndex + 1;
            }

            return 0;
        }
        
        /// <summary>
        /// A previous parent ID of -1 means the strip belonged to the MDI frame itself. Otherwise
        /// the ID is tried first as a panel and then as a document anywhere in the layout; null if
        /// neither exists.
        /// </summary>
        internal static SidePanel GetSidePanelByHistoricalVirtualToolStripID(long nVirtualToolStripID)
        {
            long nPreviousParentID = m_MdiParent.Settings.GetPreviousParentIDByVirtualToolStripID(nVirtualToolStripID);
            if (nPreviousParentID == -1)
                return m_MdiParent.MDIFrame.GetSidePanelByHistoricalVirtualToolStripID(nVirtualToolStripID);

            FlexPanel Panel = GetPanelFromAllPlacesByID(null, nPreviousParentID);
            if (Panel != null)
                return Panel.GetSidePanelByHistoricalVirtualToolStripID(nVirtualToolStripID);

            FlexDocument doc = GetDocumentFromAllPlacesByID(null, nPreviousParentID);
            if (doc != null)
                return doc.GetSidePanelByHistoricalVirtualToolStripID(nVirtualToolStripID);

            return null;
        }

        /// <summary>
        /// Classifies the strip's former parent from saved settings. It falls back to MDIFRAME when
        /// there are no settings, no previous parent, or neither a panel nor a document entry with
        /// that ID lists the strip. Panel settings are checked first, so a panel match wins over a
        /// document with the same ID.
        /// </summary>
        internal static TOOLBAR_PARENT_TYPE GetPreviousParentTypeByVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_MdiParent == null || m_MdiParent.Settings == null)
                return TOOLBAR_PARENT_TYPE.MDIFRAME;

            long nPreviousParentID = GetPreviousParentIDByVirtualToolStripID(nVirtualToolStripID);
            if (nPreviousParentID != -1)
            {
                PSettings pSettings = null;
                if (m_MdiParent.Settings.GetPanelSettingsByID(nPreviousParentID, ref pSettings))
                {
                    if (pSettings.ContainVirtualToolStripID(nVirtualToolStripID))
                        return TOOLBAR_PARENT_TYPE.PANEL;
                }

                DocSettings docSettings = null;
                if (m_MdiParent.Settings.GetDocSettingsByID(nPreviousParentID, ref docSettings))
                {
                    if (docSettings.ContainVirtualToolStripID(nVirtualToolStripID))
                        return TOOLBAR_PARENT_TYPE.DOCUMENT;
                }
            }

            return TOOLBAR_PARENT_TYPE.MDIFRAME;
        }
        
        //Initialize MDIDocumentsArea
        private static void InitializeMDIClientLayout()
        {
            //Delete all document dividers
            DeleteAllDocumentDividers();
            // Order and list are refreshed after the dividers are removed; the four edge-document
            // references are then cleared.
            UpdateAllDocumentsOrder();
            UpdateNormalDockedDocumentsList(null);

            LeftDocument = null;
            RightDocument = null;
            TopDocument = null;
            BottomDocument = null;
        }

        /// <summary>
        /// Takes a snapshot of the documents area's top-left and size in MDI-frame coordinates.
        /// Later code can compare against it without the area's current bounds changing underneath.
        /// </summary>
        internal static void SaveMDIClientStartInformation()
        {
            Rect rcMDIDocumentsBounds = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
            LeftButtonDownMDIDocumentAreaPosAtMDIFrame = rcMDIDocumentsBounds.TopLeft;
            LeftButtonDownMDIDocumentAreaSize = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame.Size;
        }

        // Create Timer controlling docking manager symbol's animation
        internal static void CreateDockingSiteSymbolAnimationTimer()
        {
            // The timer is created and hooked to Elapsed once only. Repeated calls therefore never
            // stack handlers; they only restart a stopped timer that ticks every 50 ms.
            if (m_DockingSiteSymbolAnimationTimer == null)
            {
                m_DockingSiteSymbolAnimationTimer = new System.Timers.Timer();
                m_DockingSiteSymbolAnimationTimer.Elapsed += new ElapsedEventHandler(DockingSiteSymbolAnimationTimerElapsed);
                m_DockingSiteSymbolAnimationTimer.Interval = 50;
            }

            if (!m_DockingSiteSymbolAnimationTimer.Enabled)
                m_DockingSiteSymbolAnimationTimer.Start();
        }


        // The callback of timer
        internal static void DockingSiteSymbolAnimationTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Moves m_nAlpha by 10 in the direction of m_nSign. A step that leaves 0..255 flips
            // the direction and undoes the step, so the value bounces. Example: from 250 with sign
            // 1 it goes to 260, the sign becomes -1 and the value returns to 250, then 240 on the
            // next tick. From 0 the value runs 0, 10 … 250 and back, a cycle of about 50 ticks, or
            // 2.5 s at 50 ms. On System.Timers.Timer this callback runs on a thread-pool thread.
            m_nAlpha = m_nAlpha + 10 * m_nSign;
            if (m_nAlpha > 255)
            {
                m_nSign = m_nSign == 1 ? -1 : 1;
                m_nAlpha = m_nAlpha + 10 * m_nSign;
            }
            else if (m_nAlpha < 0)
            {
                m_nSign = m_nSign == 1 ? -1 : 1;
                m_nAlpha = m_nAlpha + 10 * m_nSign;
            }
        }

        // Destroy timer controlling docking manager symbol's animation
        internal static void DestroyDockingSiteSymbolAnimationTimer()
        {
            // Safe to call when no timer exists. The handler is removed and the timer disposed and
            // nulled, so the next CreateDockingSiteSymbolAnimationTimer builds a fresh one.
            if (m_DockingSiteSymbolAnimationTimer == null)
                return;

            if (m_DockingSiteSymbolAnimationTimer.Enabled)
                m_DockingSiteSymbolAnimationTimer.Stop();

            m_DockingSiteSymbolAnimationTimer.Elapsed -= DockingSiteSymbolAnimationTimerElapsed;
            m_DockingSiteSymbolAnimationTimer.Dispose();
            m_DockingSiteSymbolAnimationTimer = null;
        }
       
        /// <summary>
        /// Skipped entirely while an animation or a screen switch is in progress. Otherwise it
        /// records the dragged control and starts the shared symbol timer;
        /// HideDockingSymbolControls undoes both. Only FlexDocument and FlexPanel get symbols laid
        /// out; other elements get just those two side effects.
        /// </summary>
        internal static void LayoutAndShowDockingSymbolControls(UIElement ctrl)
        {
            if (m_MdiParent == null)
                return;

            if (DoingAnimation || DuringSwitchScreen)
                return;

            ForcedActiveControl = ctrl;
            BaseDockingSiteControl.CreateTimer();

            if (ctrl is FlexDocument)
                LayoutAndShowDockingSymbolControlsForDocument((FlexDocument)ctrl);
            else if (ctrl is FlexPanel)
                LayoutAndShowDockingSymbolControlsForPanel((FlexPanel)ctrl);
        }

        internal static void LayoutAndShowDockingSymbolControlsForDocument(FlexDocument draggedDoc)
        {
            if (m_MdiParent == null)
                return;

            // Layout is skipped when a document splitter is under the mouse and
            // m_MdiParent.IsDescendantOf reports true for the main-left symbol.
            UIElement ctrl = GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT);
            FlexSplitter splitter = GetHitDocumentSplitter();
            if (splitter != null && m_MdiParent.IsDescendantOf(ctrl))
                return;
            
            if (Settings.FullView)
            {
                LayoutAndShowDockingSymbolControlsForDocument_FullView(draggedDoc);
                return;
            }

            // Symbols start at the edges where the next docked document would go. A hit document
            // narrows only the edge matching its dock side, or all four for CENTER. Example: a
            // RIGHT-docked hit document at left 600 with width 200 sets dbNextRight to 800, so the
            // right symbol is placed at 800 minus its width.
            double dbNextLeft = NextLeftDocumentPosAtMDIFrame;
            double dbNextRight = NextRightDocumentPosAtMDIFrame;
            double dbNextTop = NextTopDocumentPosAtMDIFrame;
            double dbNextBottom = NextBottomDocumentPosAtMDIFrame;
            FlexDocument hitDoc = GetHitDocument();
            if (hitDoc != null)
            {
                switch (hitDoc.FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        dbNextLeft = hitDoc.BoundsAtMDIFrame.Left;
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        dbNextRight = hitDoc.BoundsAtMDIFrame.Left + hitDoc.Width;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        dbNextTop = hitDoc.BoundsAtMDIFrame.Top;
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        dbNextBottom = hitDoc.BoundsAtMDIFrame.Top + hitDoc.Height;
                        break;
                    case FLEX_DOCKING_ALIGN.CENTER:
                        dbNextLeft = hitDoc.BoundsAtMDIFrame.Left;
                        dbNextRight = hitDoc.BoundsAtMDIFrame.Left + hitDoc.Width;
                        dbNextTop = hitDoc.BoundsAtMDIFrame.Top;
                        dbNextBottom = hitDoc.BoundsAtMDIFrame.Top + hitDoc.Height;
                        break;
                }
            }

            // The stack symbol is centred on the hit document, or on the whole documents area when
            // that document is maximized, and is hidden when no document is hit. Example: left
            // 100, right 500 and symbol width 40 give x = (600 − 40) / 2 = 280.
            BaseDockingSiteControl symbolCtrl = GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK);
            if (hitDoc != null)
            {
                Point ptPosAtDock;
                if (hitDoc.DocumentState == WindowState.Maximized)
                {
                    Rect rcd = m_MdiParent.MDIDocumentsAreaBoundsAtMDIFrame;
                    ptPosAtDock = new Point(((rcd.Left + rcd.Right) - symbolCtrl.Width) / 2, ((rcd.Top + rcd.Bottom) - symbolCtrl.Height) / 2);
                }
                else
                {
                    Rect rcd = hitDoc.BoundsAtMDIFrame;
                    ptPosAtDock = new Point(((rcd.Left + rcd.Right) - symbolCtrl.Width) / 2, ((rcd.Top + rcd.Bottom) - symbolCtrl.Height) / 2);
                }

                // The control is moved only when its position actually changed.
                if (symbolCtrl.BoundsAtMDIFrame.TopLeft != ptPosAtDock)
                    symbolCtrl.SetBoundsAtMDIFrameCoord(new Rect(ptPosAtDock, new Size(symbolCtrl.Width, symbolCtrl.Height)));

                ShowDockingSymbolControl(symbolCtrl);
            }
            else
                HideDockingSymbolControl(symbolCtrl);

            // only when no document is maximized
            if (GetMaximizedDocument() == null)
            {
                // When the available height is less than twice the top symbol's height, the top
                // and bottom symbols would overlap. They are then shifted one symbol width left
                // and right of centre. Example: height 60 with symbol height 40 is short; a
                // centred x of 200 puts top at 160 and bottom at 240.
                double dbClientHeight = dbNextBottom - dbNextTop;
                bool bShortHeight = dbClientHeight < 2 * GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP).Height;

                // Walks the enum numerically from MAIN_LEFT to MAIN_CENTER inclusive, so every
                // symbol whose value lies in that range is laid out here.
                for (FLEX_DOCKING_SYMBOL_CONTROL_ID symbolID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT; symbolID <= FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER; symbolID++)
                {
                    Point ptPosAtDock = new Point();
                    BaseDockingSiteControl ctrlCenter = GetDockingSymbolControl(symbolID);
                    switch (ctrlCenter.SymBolID)
                    {
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                            // Only the coordinate along the docking edge uses the narrowed values.
                            // The centring across the edge uses the unnarrowed next-document
                            // positions, so side symbols stay centred on the whole area.
                            ptPosAtDock = new Point(dbNextLeft, Math.Ceiling((NextTopDocumentPosAtMDIFrame + NextBottomDocumentPosAtMDIFrame - ctrlCenter.Height) / 2));
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                            ptPosAtDock = new Point(dbNextRight - ctrlCenter.Width, Math.Ceiling((NextTopDocumentPosAtMDIFrame + NextBottomDocumentPosAtMDIFrame - ctrlCenter.Height) / 2));
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                            if (bShortHeight)
                                ptPosAtDock = new Point(Math.Ceiling((NextLeftDocumentPosAtMDIFrame + NextRightDocumentPosAtMDIFrame - ctrlCenter.Width) / 2) - ctrlCenter.Width, dbNextTop);
                            else
                                ptPosAtDock = new Point(Math.Ceiling((NextLeftDocumentPosAtMDIFrame + NextRightDocumentPosAtMDIFrame - ctrlCenter.Width) / 2), dbNextTop);
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                            if (bShortHeight)
                                ptPosAtDock = new Point(Math.Ceiling((NextLeftDocumentPosAtMDIFrame + NextRightDocumentPosAtMDIFrame - ctrlCenter.Width) / 2) + ctrlCenter.Width, dbNextBottom - ctrlCenter.Height);
                            else
                                ptPosAtDock = new Point(Math.Ceiling((NextLeftDocumentPosAtMDIFrame + NextRightDocumentPosAtMDIFrame - ctrlCenter.Width) / 2), dbNextBottom - ctrlCenter.Height);
                            break;
                        case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
                            // When a document is hit, the stack symbol placed above takes the
                            // centre, so the main centre symbol is detached and skipped.
                            if (hitDoc != null)
                            {
                                HideDockingSymbolControl(ctrlCenter);
                                continue;
                            }
                            ptPosAtDock = new Point(Math.Ceiling((NextLeftDocumentPosAtMDIFrame + NextRightDocumentPosAtMDIFrame - ctrlCenter.Width) / 2), Math.Ceiling((NextTopDocumentPosAtMDIFrame + NextBottomDocumentPosAtMDIFrame - ctrlCenter.Height) / 2));
                            break;
                    }
                    // The symbol is attached before it is moved, and repositioned only when
                    // IsPointEqual reports a change.
                    ShowDockingSymbolControl(ctrlCenter);
                    if (!TallaTorUtil.IsPointEqual(ctrlCenter.BoundsAtMDIFrame.TopLeft, ptPosAtDock))
                        ctrlCenter.SetBoundsAtMDIFrameCoord(new Rect(ptPosAtDock, new Size(ctrlCenter.Width, ctrlCenter.Height)));
                }
            }
        }

        /// <summary>
        /// Full-view variant: only the main left and right symbols are laid out. Symbols of other
        /// IDs hit the default case and are neither shown nor hidden here. The side edges are
        /// narrowed to the hit document only when it is docked, and the stack symbol is always
        /// centred on the hit document's own bounds.
        /// </summary>
        internal static void LayoutAndShowDockingSymbolControlsForDocument_FullView(FlexDocument draggedDoc)
        {
            if (m_MdiParent == null)
                return;

            UIElement ctrl = GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT);
            FlexSplitter splitter = GetHitDocumentSplitter();
            if (splitter != null && m_MdiParent.IsDescendantOf(ctrl))
                return;

            double dbNextLeft = NextLeftDocumentPosAtMDIFrame;
            double dbNextRight = NextRightDocumentPosAtMDIFrame;
            FlexDocument hitDoc = GetHitDocument();
            if (hitDoc != null && hitDoc.IsDocked())
            {
                dbNextLeft = hitDoc.BoundsAtMDIFrame.Left;
                dbNextRight = hitDoc.BoundsAtMDIFrame.Left + hitDoc.Width;
            }

            BaseDockingSiteControl symbolCtrl = GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK);

            if (hitDoc != null)
            {
                Rect rcDoc = hitDoc.BoundsAtMDIFrame;

                Point ptPosAtDock = new Point(((rcDoc.Left + rcDoc.Right) - symbolCtrl.Width) / 2, ((rcDoc.Top + rcDoc.Bottom) - symbolCtrl.Height) / 2);
                if (symbolCtrl.BoundsAtMDIFrame.TopLeft != ptPosAtDock)
                    symbolCtrl.SetBoundsAtMDIFrameCoord(new Rect(ptPosAtDock, new Size(symbolCtrl.Width, symbolCtrl.Height)));

                ShowDockingSymbolControl(symbolCtrl);
            }
            else
                HideDockingSymbolControl(symbolCtrl);
            
            for (FLEX_DOCKING_SYMBOL_CONTROL_ID symbolID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT; symbolID <= FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER; symbolID++)
            {
                Point ptPosAtDock = new Point();
                BaseDockingSiteControl ctrlCenter = GetDockingSymbolControl(symbolID);
                switch (ctrlCenter.SymBolID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                        ptPosAtDock = new Point(dbNextLeft, Math.Ceiling((NextTopDocumentPosAtMDIFrame + NextBottomDocumentPosAtMDIFrame - ctrlCenter.Height) / 2));
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                        ptPosAtDock = new Point(dbNextRight - ctrlCenter.Width, Math.Ceiling((NextTopDocumentPosAtMDIFrame + NextBottomDocumentPosAtMDIFrame - ctrlCenter.Height) / 2));
                        break;
                    default:
                        continue;
                }
                
                ShowDockingSymbolControl(ctrlCenter);
                if (!TallaTorUtil.IsPointEqual(ctrlCenter.BoundsAtMDIFrame.TopLeft, ptPosAtDock))
                    ctrlCenter.SetBoundsAtMDIFrameCoord(new Rect(ptPosAtDock, new Size(ctrlCenter.Width, ctrlCenter.Height)));
  
            }
        }

        /// <summary>
        /// Detaches every symbol whose ID lies numerically from MAIN_LEFT to INSERTED and clears
        /// its selection. It then destroys the shared timer started by
        /// LayoutAndShowDockingSymbolControls.
        /// </summary>
        internal static void HideDockingSymbolControls()
        {
            if (m_MdiParent == null)
                return;

            ForcedActiveControl = null;
            for (FLEX_DOCKING_SYMBOL_CONTROL_ID symbolID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT; symbolID <= FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED; symbolID++)
            {
                BaseDockingSiteControl ctrl = GetDockingSymbolControl(symbolID);
                HideDockingSymbolControl(ctrl);
            }

            BaseDockingSiteControl.DestroyTimer();
        }

        /// <summary>
        /// Attaches the control to the MDI parent and brings it to the front only when it has no
        /// parent. A control that is already shown keeps its current stacking.
        /// </summary>
        internal static void ShowDockingSymbolControl(BaseDockingSiteControl control)
        {
            if (control.Parent == null)
            {
                m_MdiParent.AddChild(control);
                TallaTorUtil.BringToFront(control);
            }
        }

        /// <summary>
        /// Null is ignored; otherwise selection is cleared before the control is detached, so a
        /// hidden symbol never stays selected.
        /// </summary>
        internal static void HideDockingSymbolControl(BaseDockingSiteControl control)
        {
            if (control == null)
                return;

            control.Selected = false;
            if (control.Parent != null)
                control.SetParent(null);
        }

        /// <summary>
        /// Resets DockingID, then marks every attached symbol under the point as selected and the
        /// others as not selected. If several are hit, all of them stay selected and DockingID ends
        /// on the last in m_symBolControlIDs order. The return value is true whenever an MDI parent
        /// exists, hit or not; callers read DockingID for the result.
        /// </summary>
        internal static bool HitTestDockingControl(Point ptMousePosAtMDIFrame)
        {
            if (m_MdiParent == null)
                return false;

            DockingID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
            foreach (FLEX_DOCKING_SYMBOL_CONTROL_ID symBolID in m_symBolControlIDs)
            {
                BaseDockingSiteControl control = GetDockingSymbolControl(symBolID);
                if (control.Parent != null && control.HitTest(ptMousePosAtMDIFrame))
                {
                    control.Selected = true;
                    DockingID = control.SymBolID;
                }
                else
                    control.Selected = false;
            }

            return true;
        }

        //Initailize Docking Manager's all the docking site controls
        internal static void Initialize()
        {
            // A non-empty control map means initialization already ran. This guard also keeps the
            // CollectionChanged handler from being added twice.
            if (m_lsDockingSymbolControls.Count > 0)
                return;

            m_lsDocuments.CollectionChanged += Documents_CollectionChanged;
            foreach (FLEX_DOCKING_SYMBOL_CONTROL_ID symBolID in m_symBolControlIDs)
            {
                BaseDockingSiteControl baseDockingSiteCtrl = null;
                // INSERTED gets the composite control, the four plain side IDs get
                // InsertedDockingSiteControl, and every other ID gets DockingSiteControl.
                switch (symBolID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED:
                        baseDockingSiteCtrl = new InsertedCompositeDockingSiteControl(symBolID);
                        break;

                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                        baseDockingSiteCtrl = new InsertedDockingSiteControl(symBolID);
                        break;

                    default:
                        baseDockingSiteCtrl = new DockingSiteControl(symBolID);
                        break;
                }

                m_lsDockingSymbolControls.Add(symBolID, baseDockingSiteCtrl);
            }
        }

        /// <summary>
        /// Any change to the document collection, whatever its kind, refreshes the group buttons of
        /// the tab sheets.
        /// </summary>
        internal static void Documents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateDocumentSheetGroupButton();
        }

        /// <summary>
        /// Visits every document from last to first and updates the group button on each one that
        /// is a FlexDocumentTabSheet; other documents are skipped.
        /// </summary>
        internal static void UpdateDocumentSheetGroupButton()
        {
            int nCount = m_lsDocuments.Count();
            for (int pos = nCount - 1; pos >= 0; pos--)
            {
                FlexDocument doc = m_lsDocuments[pos];
                if (doc is FlexDocumentTabSheet)
                {
                    FlexDocumentTabSheet sheet = doc as FlexDocumentTabSheet;
                    sheet.UpdateGroupButton();
                }
            }
        }
    }
}
