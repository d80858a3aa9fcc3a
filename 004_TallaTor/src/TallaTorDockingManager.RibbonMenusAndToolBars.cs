/*
 * Keeps static state for the docking manager's animation and layout, and registers ribbon menus,
 * toolbars and virtual tool strips. Ribbon menus and toolbars each live in three lists: active,
 * hidden and hibernant. The "from all places" lookups and the enable-drop helpers walk those lists
 * in that order, so an active entry wins over a hidden or hibernant one with the same ID. Clearing
 * DoingAnimation or DuringSwitchScreen runs PerformSuspendedActionsBecauseAnimation, which replays
 * layout work that was deferred while an animation or page switch was running. The virtual tool
 * strip helpers act only in full view, and only on strips whose IDs appear in the list the caller
 * passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TallaTor
{
    public static partial class TallaTorDockingManager
    {
        /// <summary>
        /// Plain get/set over m_bDuringCleanupWhenImportLayout; setting it runs no other work.
        /// </summary>
        internal static bool DuringCleanupWhenImportLayout
        {
            get
            {
                return m_bDuringCleanupWhenImportLayout;
            }

            set
            {
                m_bDuringCleanupWhenImportLayout = value;
            }
        }
        /// <summary>
        /// True only when all five conditions hold: the main frame has had SourceInitialized, the
        /// SuspendPanelLayout counter is zero or less, and the parent is not relaying out, not
        /// doing its first layout init and not closing. A single blocking condition is enough to
        /// return false.
        /// </summary>
        internal static bool AllowAnimation
        {
            get
            {
                // Do layout only when the main frame is opened
                if (MDIParent.SourceInitialized == false ||
                    TallaTorDockingManager.SuspendPanelLayout > 0 ||
                    MDIParent.DuringRelayOutAll == true ||
                    MDIParent.DuringDoFirstLayoutInit == true ||
                    MDIParent.MDIClosing == true)
                    return false;
                return true;
            }
        }

    
        /// <summary>
        /// Returns null instead of throwing when there is no MDIParent; otherwise it hands back the
        /// parent's settings object itself.
        /// </summary>
        internal static FlexUISettings Settings
        {
            get
            {
                if (MDIParent == null)
                    return null;
                return MDIParent.Settings;
            }
        }
        internal static bool DuringSwitchScreen
        {//当页面切换过程中，进行锁定
            get
            {
                return m_bDuringSwitchScreen;
            }
            set
            {
                if (m_bDuringSwitchScreen == value)
                    return;

                m_bDuringSwitchScreen = value;

                // Leaving the switch state queues EndSwitchScreenAnimation through
                // m_bSuspendEndSwitchScreenUpdate. If an animation is still running, the queued
                // work waits until DoingAnimation is cleared, and that setter then runs it because
                // DuringSwitchScreen is false by then.
                if (!m_bDuringSwitchScreen)
                {
                    // Set before the call below so PerformSuspendedActionsBecauseAnimation
                    // finishes the switch animation, either right away or once the running
                    // animation ends.
                    m_bSuspendEndSwitchScreenUpdate = true;

                    // Perform suspended actions when switching page has completed
                    if (DoingAnimation == false)
                        PerformSuspendedActionsBecauseAnimation();

                }
            }
        }
        /// <summary>
        /// Setting true always sticks. Setting false only sticks when no document and no toolbar is
        /// animating, and no animating panel lacks an autohidden bar. Otherwise the setter returns
        /// quietly and the flag stays true, so each finishing animation can try to clear it and
        /// only the last one succeeds.
        /// </summary>
        internal static bool DoingAnimation
        {//动画
            get
            {
                return m_bDoingAnimation;
            }
            set
            {
                if (m_bDoingAnimation == value)
                    return;

                if (value == false)
                {
                    // Inspect state of all animated controls
                    foreach (FlexPanel panel in m_lsPanels)
                    {
                        if (panel.IsAnimating == true)
                        {
                            // Inspect whether some panel has invisible Autohiden toolbar
                            bool bAutohidenToolBarsInvisible = false;
                            // A single pass whose only job is to decide whether this animating
                            // panel, or any page of it when it is a tab sheet, has an
                            // AutoHidenBar. Other panel styles leave the result false.
                            do
                            {
                                if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
                                {
                                    if (panel.AutoHidenBar != null)
                                        bAutohidenToolBarsInvisible = true;
                                }

                                else if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                                {
                                    // Relies on every panel with the tab sheet style being a
                                    // FlexPanelTabSheet, because the pages are read from that
                                    // type.
                                    FlexPanelTabSheet tabsheet = panel as FlexPanelTabSheet;
                                    foreach (FlexPanel page in tabsheet.TabPages)
                                    {
                                        if (page.AutoHidenBar != null)
                                        {
                                            bAutohidenToolBarsInvisible = true;
                                            break;
                                        }
                                    }
                                }

                            } while (false);

                            // An animating panel with no autohidden bar blocks clearing the flag.
                            // An animating panel that has one is ignored.
                            if (bAutohidenToolBarsInvisible == false)
                                return;

                        }
                    }

                    foreach (FlexDocument document in m_lsDocuments)
                    {
                        if (document.IsAnimating == true)
                            return;
                    }

                    foreach (FlexToolBar toolbar in m_lsToolBars)
                    {
                        if (toolbar.IsAnimating == true)
                            return;
                    }
                }

                // Reached for every true value, and for false only after all the checks above have
                // passed.
                m_bDoingAnimation = value;

                // Perform suspended actions when animation has completed
                if (value == false && DuringSwitchScreen == false)
                    PerformSuspendedActionsBecauseAnimation();
            }
        }
        /// <summary>
        /// Replays deferred work in a fixed order: document layout, panel layout, end of the switch
        /// screen animation, main frame refresh, then shader panel restore. Each flag is cleared
        /// before its action runs, so a nested call made while that action is running does not
        /// repeat it.
        /// </summary>
        static private void PerformSuspendedActionsBecauseAnimation()
        {
            // Layout the suspended documents
            if (m_bSuspendDocumentLayoutDuringAnimation == true)
            {
                m_bSuspendDocumentLayoutDuringAnimation = false;
                TallaTorDockingManager.LayoutAllDocuments();
            }

            // Layout the suspended panels
            if (m_bSuspendPanelLayoutDuringAnimation == true)
            {
                m_bSuspendPanelLayoutDuringAnimation = false;
                // When specific sides were recorded, only those sides are laid out and the list is
                // emptied. With no sides recorded, a full panel and MDI client layout runs, but
                // only outside full view; in full view nothing is laid out, although the flag is
                // still cleared.
                if (m_lsSuspendPanelLayoutSides.Count > 0)  
                {
                    foreach (FLEX_DOCKING_ALIGN alignSide in m_lsSuspendPanelLayoutSides)
                        TallaTorDockingManager.LayoutAllPanels(alignSide);
                    m_lsSuspendPanelLayoutSides.Clear();
                }
                else if (Settings.FullView == false)
                    LayoutAllPanelsAndMDIClient();
            }

            // Finish the suspended switch screen update
            if (m_bSuspendEndSwitchScreenUpdate == true)
            {
                m_bSuspendEndSwitchScreenUpdate = false;
                MDIParent.MDIFrame.EndSwitchScreenAnimation();
            }

            // Goes through the property; the refresh deferred while the flag was set runs once
            // here.
            if (SuspendMainFrameLayout == true)
            {
                SuspendMainFrameLayout = false;
                MDIParent.MDIFrame.Refresh();
            }

            if (m_bSuspendRestoreAllShaderPanels == true)
            {
                m_bSuspendRestoreAllShaderPanels = false;
                TallaTorDockingManager.RestoreAllShaderPanels();
            }
        }
        
        /// <summary>
        /// Splits the frame width evenly among the pages, leaving a 3-unit gap between neighbours.
        /// For example, a width of 1000 with 3 pages gives (1000 - 2*3) / 3 = 331.33. An unset
        /// (NaN) frame width is passed on as NaN.
        /// </summary>
        internal static double FullViewWidth
        {
            get
            {
                if (double.IsNaN(MDIParent.MDIFrame.Width) == true)
                    return double.NaN;

                int iPageCount = MDIParent.PagesCount;
                double fullViewWidth = (MDIParent.MDIFrame.Width - (iPageCount - 1) * 3) / iPageCount;
                return fullViewWidth;
            }
        }
 
        /// <summary>
        /// The getter also requires full view, but the setter writes to the frame without checking
        /// it. So outside full view the getter still reports false after the setter has been given
        /// true.
        /// </summary>
        internal static bool ShowSurfaceSlider
        {
            get
            {
                return MDIParent.MDIFrame != null && Settings.FullView == true && MDIParent.MDIFrame.ShowSurfaceSlider == true;
            }

            set
            {
                if (MDIParent.MDIFrame != null)
                    MDIParent.MDIFrame.ShowSurfaceSlider = value;
            }
        }
        internal static bool ResizingWindow
        {
            get
            {
                return m_bResizingWindow;
            }

            set
            {
                m_bResizingWindow = value;
            }
        }
        /// <summary>
        /// When set, the frame refresh is deferred; PerformSuspendedActionsBecauseAnimation clears
        /// the flag and refreshes MDIFrame.
        /// </summary>
        internal static bool SuspendMainFrameLayout
        {
            get
            {
                return m_bSuspendMainFrameLayout;
            }

            set
            {
                m_bSuspendMainFrameLayout = value;
            }
        }
  
        #region Panels and MDIClient
  
        #endregion

        #region RibbonMenus
        /// <summary>
        /// True as soon as any registered panel is in the middle of an unpin. Returns false when
        /// the list is empty.
        /// </summary>
        internal static bool IsPanelDuringUnpin()
        {
            foreach (FlexPanel panel in m_lsPanels)
            {
                if (panel.DuringUnpin == true)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the menu is added to the active list, and hibernant menus are
        /// refused. Adding the same instance again first detaches it through RemoveRibbonMenu. If a
        /// different menu with the same ID is already active, that existing menu is destroyed and
        /// the new one is not added. For example, with A (ID 5) registered, adding B (ID 5)
        /// destroys A and returns false.
        /// </summary>
        internal static bool AddRibbonMenu(FlexRibbonMenu menu)
        {
            if (menu.Hibernant == true)
                return false;

            if (m_lsRibbonMenus.Contains(menu) == true)
                RemoveRibbonMenu(menu);

            FlexRibbonMenu foundMenu = m_lsRibbonMenus.Find(
                delegate(FlexRibbonMenu otherMenu)
                {
                    return otherMenu.ID == menu.ID;
                }
                );
            if (foundMenu != null)
            {
                foundMenu.Destroy();
                return false;
            }

            m_lsRibbonMenus.Add(menu);

            return true;
        }

        /// <summary>
        /// Takes the menu out of the active list (a no-op if it is absent) and clears MainMenu on
        /// the owner that ParentType names. Any other parent type clears the MDIParent's main menu.
        /// </summary>
        internal static void RemoveRibbonMenu(FlexRibbonMenu menu)
        {
            m_lsRibbonMenus.Remove(menu);

            switch (menu.ParentType)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    if (menu.ParentContainer != null)
                    {
                        FlexPanel panel = menu.ParentContainer as FlexPanel;
                        panel.MainMenu = null;
                    }
                    break;

                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                    if (menu.ParentContainer != null)
                    {
                        FlexDocument document = menu.ParentContainer as FlexDocument;
                        document.MainMenu = null;
                    }
                    break;

                default:
                    MDIParent.MainMenu = null;
                    break;
            }
        }

        /// <summary>
        /// Ignores null and hibernant menus, and an instance that is already in the hidden list. A
        /// different hidden menu with the same ID is dropped from the list, not destroyed, before
        /// the new menu is appended, so this method never leaves two hidden menus with one ID.
        /// </summary>
        internal static void AddInvisibleRibbonMenu(FlexRibbonMenu menu)
        {
            if (menu == null)
                return;

            if (menu.Hibernant == true)
                return;

            FlexRibbonMenu FoundMenu = m_lsHidenRibbonMenus.Find(
                delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu == menu;
                }
                );
            if (FoundMenu != null)
               return;

            FoundMenu = m_lsHidenRibbonMenus.Find(
               delegate(FlexRibbonMenu foundMenu)
               {
                   return foundMenu.ID == menu.ID;
               }
               );
            if (FoundMenu != null)
            {
                m_lsHidenRibbonMenus.Remove(FoundMenu);
                FoundMenu = null;
            }

            m_lsHidenRibbonMenus.Add(menu);


        }
        /// <summary>
        /// Removes only the first hidden menu with this ID; does nothing when none matches.
        /// </summary>
        internal static void RemoveInvisibleRibbonMenuByID(long nID)
        {
            FlexRibbonMenu FoundMenu = m_lsHidenRibbonMenus.Find(
                delegate(FlexRibbonMenu FoundBar)
                {
                    return FoundBar.ID == nID;
                }
                );
            if (FoundMenu == null)
                return;

            m_lsHidenRibbonMenus.Remove(FoundMenu);

        }

        /// <summary>
        /// Duplicates are checked by instance only, unlike the hidden list. Two different menus
        /// that share an ID can therefore both be hibernant.
        /// </summary>
        internal static void AddHibernantRibbonMenu(FlexRibbonMenu menu)
        {
            if (menu == null)
                return;

            FlexRibbonMenu FoundMenu = m_lsHibernantRibbonMenus.Find(
                delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu == menu;
                }
                );
            if (FoundMenu != null)
                return;

            m_lsHibernantRibbonMenus.Add(menu);
        }

        internal static void RemoveHibernantRibbonMenuByID(long nID)
        {
            FlexRibbonMenu FoundMenu = m_lsHibernantRibbonMenus.Find(
                delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu.ID == nID;
                }
                );
            if (FoundMenu == null)
                return;

            m_lsHibernantRibbonMenus.Remove(FoundMenu);
        }

        internal static void CloseRibbonMenu(long nID)
        {
        }

        /// <summary>
        /// Removes at most one hidden menu, the first whose ID matches the settings. The parent's
        /// settings then drop the entry, and because the settings go by ref, that call can reassign
        /// the caller's variable. A null settings object does nothing.
        /// </summary>
        internal static void RemoveRibbonMenuSettings(ref RMSSettings Settings)
        {
            if (Settings == null)
                return;

            int nCount = m_lsHidenRibbonMenus.Count;
            for (int i = 0; i < nCount; ++i)
            {
                if (Settings.ID == m_lsHidenRibbonMenus[i].ID)
                {
                    m_lsHidenRibbonMenus.RemoveAt(i);
                    break;
                }
            }
            MDIParent.Settings.RemoveRibbonMenuSetting(ref Settings);
        }

        /// <summary>
        /// The count is read once before the loop, so menus added during DoFirstLayoutInit are not
        /// visited. Menus are initialized in registration order.
        /// </summary>
        internal static void DoFirstLayoutInitForAllRibbonMenus()
        {
            int nCount = m_lsRibbonMenus.Count;

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                menu.DoFirstLayoutInit();

            }
        }
        /// <summary>
        /// Clears IsFocused on every active menu except the one given. Passing null defocuses them
        /// all.
        /// </summary>
        internal static void DeFocusOtherRibbonMenus(FlexRibbonMenu focusedMenu)
        {
            int nCount = m_lsRibbonMenus.Count;

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                if (menu != focusedMenu)
                    menu.IsFocused = false;
            }
        }

        internal static int GetRibbonMenusCount()
        {
            return m_lsRibbonMenus.Count;
        }

        /// <summary>
        /// Compares by reference and returns -1 when the menu is not active.
        /// </summary>
        internal static int GetRibbonMenuIndex(FlexRibbonMenu menu)
        {
            int nCount = GetRibbonMenusCount();

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                if (m_lsRibbonMenus[i] == menu)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Searches only the active list and returns the first match.
        /// </summary>
        internal static FlexRibbonMenu GetRibbonMenuByID(long nID)
        {
            int nCount = GetRibbonMenusCount();

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                if (menu.ID == nID)
                    return menu;
            }

            return null;
        }

        /// <summary>
        /// Checks the active list, then the hidden list, then the hibernant list, and returns the
        /// first ID match. If an ID appears in more than one list, the active menu wins.
        /// </summary>
        public static FlexRibbonMenu GetRibbonMenuFromAllPalcesByID(long nID)
        {

            int nCount = GetRibbonMenusCount();

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                if (menu.ID == nID)
                    return menu;
            }

            nCount = m_lsHidenRibbonMenus.Count;

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsHidenRibbonMenus[i];
                if (menu.ID == nID)
                    return menu;
            }

            nCount = m_lsHibernantRibbonMenus.Count;

            // Traverse through all ribbon menus
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsHibernantRibbonMenus[i];
                if (menu.ID == nID)
                    return menu;
            }

            return null;
        }

        /// <summary>
        /// Compares the runtime type's namespace-qualified full name with exact, case-sensitive
        /// equality. It only reports whether a menu exists, not which one.
        /// </summary>
        public static bool FindRibbonMenuFromAllPalcesByClassName(string strRibbonMenuFullClassName)
        {
            FlexRibbonMenu menu = m_lsRibbonMenus.Find(delegate(FlexRibbonMenu x)
            {
                return x.GetType().FullName == strRibbonMenuFullClassName;
            }
            );
            if (menu != null)
                return true;

            menu = m_lsHidenRibbonMenus.Find(delegate(FlexRibbonMenu x)
            {
                return x.GetType().FullName == strRibbonMenuFullClassName;
            } 
            );
            if (menu != null)
                return true;

            menu = m_lsHibernantRibbonMenus.Find(delegate(FlexRibbonMenu x)
            {
                return x.GetType().FullName == strRibbonMenuFullClassName;
            }
            );
            if (menu != null)
                return true;

            return false;
        }

        /// <summary>
        /// Empties the caller's list and fills it with the union of the three lists, keeping only
        /// the first menu seen for each ID. Priority runs active, then hidden, then hibernant, so
        /// the list passed in must not be null.
        /// </summary>
        public static void GetAllRibbonMenus(ref List<FlexRibbonMenu> lsMenus)
        {
            lsMenus.Clear();

            foreach (FlexRibbonMenu menu in m_lsRibbonMenus)
            {
                if (lsMenus.Find(delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu.ID == menu.ID;
                }
                ) == null)
                    lsMenus.Add(menu);
            }

            foreach (FlexRibbonMenu menu in m_lsHidenRibbonMenus)
            {
                if (lsMenus.Find(delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu.ID == menu.ID;
                }
                    ) == null)
                    lsMenus.Add(menu);
            }

            foreach (FlexRibbonMenu menu in m_lsHibernantRibbonMenus)
            {
                if (lsMenus.Find(delegate(FlexRibbonMenu foundMenu)
                {
                    return foundMenu.ID == menu.ID;
                }
                 ) == null)
                    lsMenus.Add(menu);
            }
        }


        internal static FlexRibbonMenu GetInvisibleRibbonMenuByID(long nID)
        {
            foreach (FlexRibbonMenu ribbonMenu in m_lsHidenRibbonMenus)
            {
                if (ribbonMenu.ID == nID)
                {
                    return ribbonMenu;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when nIndex is at or past the end of the active list.
        /// </summary>
        internal static FlexRibbonMenu GetRibbonMenu(int nIndex)
        {
            if (nIndex >= m_lsRibbonMenus.Count)
                return null;

            return m_lsRibbonMenus[nIndex];
        }

        /// <summary>
        /// Returns the first menu, across the active, hidden and hibernant lists in that order,
        /// whose Contains reports the tab.
        /// </summary>
        internal static FlexRibbonMenu GetParentRibbonMenu(FlexRibbonMenuTab tab)
        {
            foreach (FlexRibbonMenu menu in m_lsRibbonMenus)
            {
                if (menu.Contains(tab) == true)
                    return menu;
            }
            foreach (FlexRibbonMenu menu in m_lsHidenRibbonMenus)
            {
                if (menu.Contains(tab) == true)
                    return menu;
            }
            foreach (FlexRibbonMenu menu in m_lsHibernantRibbonMenus)
            {
                if (menu.Contains(tab) == true)
                    return menu;
            }
            return null;

        }

        /// <summary>
        /// Returns a snapshot copy; changing the array does not change the hidden list.
        /// </summary>
        internal static FlexRibbonMenu[] GetInvisibleRibbonMenus()
        {
            FlexRibbonMenu[] RibbonMenus = new FlexRibbonMenu[m_lsHidenRibbonMenus.Count];
            m_lsHidenRibbonMenus.CopyTo(RibbonMenus);
            return RibbonMenus;
        }

        /// <summary>
        /// Only menus that have a parent and are not pinned get their sub panel closed.
        /// </summary>
        internal static void CloseUnpinnedRibbonMenuPanel()
        {
            foreach (FlexRibbonMenu menu in m_lsRibbonMenus)
            {
                if (menu.Parent != null && menu.Pinned == false)
                    menu.CloseSubPanel(null, false);
            }
        }

        /// <summary>
        /// Applies the same drop setting to active, hidden and hibernant menus alike.
        /// </summary>
        internal static void EnableDropAttributesForRibbonMenus(bool bEnableDrop)
        {
            int nCount = m_lsRibbonMenus.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                menu.EnableDrop(bEnableDrop);
            }

            nCount = m_lsHidenRibbonMenus.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsHidenRibbonMenus[i];
                menu.EnableDrop(bEnableDrop);
            }

            nCount = m_lsHibernantRibbonMenus.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsHibernantRibbonMenus[i];
                menu.EnableDrop(bEnableDrop);
            }
        }

        /// <summary>
        /// Only active menus that are in the visual tree are resized. WPF's Size.IsEmpty is true
        /// only for Size.Empty, not for a zero size, so a measured 0x0 is still applied to Width
        /// and Height.
        /// </summary>
        internal static void UpdateAllRibbonMenus()
        {
            int nCount = m_lsRibbonMenus.Count;
            for (int i = 0; i < nCount; ++i)
            {
                FlexRibbonMenu menu = m_lsRibbonMenus[i];
                if (menu.Parent != null)
                {
                    Size minSize = menu.MeasureSize();
                    if (minSize.IsEmpty == false)
                    {
                        menu.Width = minSize.Width;
                        menu.Height = minSize.Height;
                        menu.RefreshChildren();
                    }
                }
            }
        }
        #endregion

        #region ToolBars

        /// <summary>
        /// Follows the same rules as AddRibbonMenu: hibernant bars are refused, re-adding an
        /// instance detaches it first, and an existing active bar with the same ID is destroyed
        /// while the new one is not added. After a successful add, the bar is also taken out of the
        /// embedded-in-panel list.
        /// </summary>
        internal static bool AddToolBar(FlexToolBar bar)
        {
            if (bar.Hibernant == true)
                return false;

            if (m_lsToolBars.Contains(bar) == true)
                RemoveToolBar(bar);


            FlexToolBar foundToolbar = m_lsToolBars.Find(
                delegate(FlexToolBar foundToolBar)
                {
                    return foundToolBar.ID == bar.ID;
                }
                );
            if (foundToolbar != null)
            {
                foundToolbar.Destroy();
                return false;
            }

            m_lsToolBars.Add(bar);

            RemoveToolBarEmbeddedInPanel(bar);
            return true;
        }

        /// <summary>
        /// Removes the bar from the active list and asks its owner to drop it. The owner is the
        /// panel or document container that ParentType names, and the MDIParent for any other
        /// parent type.
        /// </summary>
        internal static void RemoveToolBar(FlexToolBar bar)
        {
            m_lsToolBars.Remove(bar);

            switch (bar.ParentType)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    if (bar.ParentContainer != null)
                    {
                        FlexPanel panel = bar.ParentContainer as FlexPanel;
                        panel.RemoveToolBar(bar);
                    }
                    break;

                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                    if (bar.ParentContainer != null)
                    {
                        FlexDocument document = bar.ParentContainer as FlexDocument;
                        document.RemoveToolBar(bar);
                    }
                    break;

                default:
                    MDIParent.RemoveToolBar(bar);
                    break;
            }
        }

        /// <summary>
        /// Unlike the ribbon version, the bar is first detached from the active list and its owner,
        /// and this happens even for hibernant bars, which then go no further. The hidden list
        /// keeps at most one bar per ID, because a bar with the same ID is dropped before the new
        /// one is appended.
        /// </summary>
        internal static void AddInvisibleToolBar(FlexToolBar bar)
        {
            if (bar == null)
                return;

            RemoveToolBar(bar);

            if (bar.Hibernant == true)
                return;

            FlexToolBar FoundBar = m_lsHidenToolBars.Find(
                delegate(FlexToolBar foundBar)
                {
                    return foundBar == bar;
                }
                );
            if (FoundBar != null)
                return;

            FoundBar = m_lsHidenToolBars.Find(
               delegate(FlexToolBar foundToolBar)
               {
                   return foundToolBar.ID == bar.ID;
               }
               );
            if (FoundBar != null)
            {
                m_lsHidenToolBars.Remove(FoundBar);
                FoundBar = null;
            }

            m_lsHidenToolBars.Add(bar);
        }

        internal static void RemoveInvisibleToolBarByID(long nID)
        {
            FlexToolBar FoundBar = m_lsHidenToolBars.Find(
                delegate(FlexToolBar foundBar)
                {
                    return foundBar.ID == nID;
                }
                );
            if (FoundBar == null)
                return;

            m_lsHidenToolBars.Remove(FoundBar);
        }

        /// <summary>
        /// Returns false, and leaves the list unchanged, when the bar is already present.
        /// </summary>
        internal static bool AddToolBarEmbeddedInPanel(FlexToolBar bar)
        {
            if (m_lsToolBarsEmbeddedInPanels.Contains(bar) == true)
                return false;
            m_lsToolBarsEmbeddedInPanels.Add(bar);
            return true;
        }

        /// <summary>
        /// The reference search makes this a quiet no-op when the bar is not in the embedded list.
        /// </summary>
        internal static void RemoveToolBarEmbeddedInPanel(FlexToolBar bar)
        {
            if (m_lsToolBarsEmbeddedInPanels.FindIndex(delegate(FlexToolBar foundToolBar)
                    {
                        return foundToolBar == bar;
                    }) == -1)
                return;

            m_lsToolBarsEmbeddedInPanels.Remove(bar);
        }

        /// <summary>
        /// Adding a strip that is already registered moves it to the end of the list.
        /// </summary>
        internal static void AddVirtualToolStrip(VirtualToolStrip strip)
        {
            if (m_lsVirtualToolStrips.Contains(strip) == true)
                RemoveVirtualToolStrip(strip);

            m_lsVirtualToolStrips.Add(strip);
        }

        internal static void RemoveVirtualToolStrip(VirtualToolStrip strip)
        {
            m_lsVirtualToolStrips.Remove(strip);
        }

        /// <summary>
        /// Duplicates are checked by instance only, so different bars with the same ID can both be
        /// hibernant.
        /// </summary>
        internal static void AddHibernantToolBar(FlexToolBar bar)
        {
            if (bar == null)
                return;

            FlexToolBar FoundBar = m_lsHibernantToolBars.Find(
                delegate(FlexToolBar foundBar)
                {
                    return foundBar == bar;
                }
                );
            if (FoundBar != null)
                return;

            m_lsHibernantToolBars.Add(bar);
        }

        internal static void RemoveHibernantToolBarByID(long nID)
        {
            FlexToolBar FoundBar = m_lsHibernantToolBars.Find(
                delegate(FlexToolBar foundBar)
                {
                    return foundBar.ID == nID;
                }
                );
            if (FoundBar == null)
                return;

            m_lsHibernantToolBars.Remove(FoundBar);
        }

        /// <summary>
        /// Only resets the drag source and drop target IDs to -1 when they refer to this toolbar.
        /// </summary>
        internal static void CloseToolBar(long nID)
        {
            if (DraggedSourceToolBarID == nID)
                DraggedSourceToolBarID = -1;

            if (DroppedTargetToolBarID == nID)
                DroppedTargetToolBarID = -1;
        }

        /// <summary>
        /// Removes at most one hidden bar, the first whose ID matches, then has the parent's
        /// settings drop the entry through the ref parameter.
        /// </summary>
        internal static void RemoveToolBarSettings(ref TSSettings Settings)
        {
            if (Settings == null)
                return;

            int nCount = m_lsHidenToolBars.Count;
            for (int i = 0; i < nCount; ++i)
            {
                if (Settings.ID == m_lsHidenToolBars[i].ID)
                {
                    m_lsHidenToolBars.RemoveAt(i);
                    break;
                }
            }

            MDIParent.Settings.RemoveToolBarSetting(ref Settings);
        }
        /// <summary>
        /// Walks the active list from the last bar to the first. Each bar gets its recorded start
        /// container, band and band index, or nulls when it has no start info.
        /// </summary>
        internal static void DoFirstLayoutInitForAllToolBars()
        {
            int nCount = m_lsToolBars.Count;
            for (int i = nCount - 1; i >= 0; --i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];

                toolbar.DoFirstLayoutInit(
                    toolbar.ToolbarStartInfo == null ? null : toolbar.ToolbarStartInfo.Container,
                    toolbar.ToolbarStartInfo == null ? (int?)null : toolbar.ToolbarStartInfo.Band,
                    toolbar.ToolbarStartInfo == null ? (int?)null : toolbar.ToolbarStartInfo.BandIndex);

            }
        }

        /// <summary>
        /// Clears IsFocused on every active toolbar except the one given; null defocuses all of
        /// them.
        /// </summary>
        internal static void DeFocusOtherToolBars(FlexToolBar focusedToolBar)
        {
            int nCount = m_lsToolBars.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];
                if (toolbar != focusedToolBar)
                    toolbar.IsFocused = false;
            }
        }

        /// <summary>
        /// Acts only in full view with a non-null ID list. List.Find returns default(long), which
        /// is 0, when an ID is absent, so a non-zero result means the strip is listed. For example,
        /// with IDs {4, 7}, strip 7 is translated and strip 9 is skipped. A strip whose own ID is 0
        /// is never treated as listed.
        /// </summary>
        internal static void TranslateVirtualToolStrips(List<long> lsTranslatedVirtualToolStripIDs, double dTranslation, bool bExpand)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.TranslateStrip(dTranslation, bExpand);
            }
        }

        /// <summary>
        /// Uses the same full view and ID filter as TranslateVirtualToolStrips, and saves the
        /// current info of each listed strip.
        /// </summary>
        internal static void SaveVirtualToolStripsCurrentInfo(List<long> lsTranslatedVirtualToolStripIDs)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.SaveCurrentInfo();
            }
        }

        /// <summary>
        /// Uses the same filter and shifts each listed strip by dTranslation in the bExpand
        /// direction.
        /// </summary>
        internal static void ShiftVirtualToolStrips(List<long> lsTranslatedVirtualToolStripIDs, double dTranslation, bool bExpand)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.ShiftVirtualToolStrip(dTranslation, bExpand);
            }
        }

        /// <summary>
        /// Uses the same filter and runs each listed strip's animation, reversed when bReverse is
        /// true.
        /// </summary>
        internal static void AnimatedVirtualToolStrips(List<long> lsTranslatedVirtualToolStripIDs, bool bReverse)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.AnimatedVirtualToolStrip(bReverse);
            }
        }

        /// <summary>
        /// Uses the same filter and starts a translation on each listed strip, capped at
        /// nMaxAnimationSteps.
        /// </summary>
        internal static void BeginVirtualToolStripTranslation(List<long> lsTranslatedVirtualToolStripIDs, int nMaxAnimationSteps)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.BeginTranslation(nMaxAnimationSteps);
            }
        }

        /// <summary>
        /// Uses the same filter and stops the animation on each listed strip.
        /// </summary>
        internal static void StopAnimatedVirtualToolStrips(List<long> lsTranslatedVirtualToolStripIDs)
        {
            if (Settings.FullView == false || lsTranslatedVirtualToolStripIDs == null)
                return;

            int nCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nCount; ++i)
            {
                VirtualToolStrip strip = m_lsVirtualToolStrips[i];
                long lFoundID = lsTranslatedVirtualToolStripIDs.Find(delegate(long lID)
                {
                    return lID == strip.ID;
                });
                if (lFoundID != 0)
                    strip.StopAnimatedVirtualToolStrip();
            }
        }

        /// <summary>
        /// Delegates straight to the parent's settings, which hold the historical IDs.
        /// </summary>
        internal static void RemoveHistoricalToolBarID(long nExcludedVirtualToolStripID, long nToolBarID)
        {
            MDIParent.Settings.RemoveHistoricalToolBarID(nExcludedVirtualToolStripID, nToolBarID);
        }

        /// <summary>
        /// Sets AllowDrop directly on active, hidden and hibernant toolbars, where ribbon menus go
        /// through EnableDrop instead.
        /// </summary>
        internal static void EnableDropAttributesForToolBars(bool bEnableDrop)
        {
            int nCount = GetToolBarsCount();

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];
                toolbar.AllowDrop = bEnableDrop;
            }

            nCount = m_lsHidenToolBars.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsHidenToolBars[i];
                toolbar.AllowDrop = bEnableDrop;
            }

            nCount = m_lsHibernantToolBars.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsHibernantToolBars[i];
                toolbar.AllowDrop = bEnableDrop;
            }
        }

        /// <summary>
        /// Only bars that have a parent are measured, using their current FlexDock. A size other
        /// than Size.Empty is applied, the children are refreshed, and so is the shader panel when
        /// the bar has one.
        /// </summary>
        internal static void UpdateAllToolBars()
        {
            int nCount = GetToolBarsCount();
            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];
                if (toolbar.Parent != null)
                {
                    Size minSize = toolbar.MeasureSize(false, toolbar.FlexDock);
                    if (minSize.IsEmpty == false)
                    {
                        toolbar.Width = minSize.Width;
                        toolbar.Height = minSize.Height;
                        toolbar.RefreshChildren();
                        if (toolbar.ShaderPanel != null)
                            toolbar.ShaderPanel.Refresh();
                    }
                }
            }
        }

        internal static int GetToolBarsCount()
        {
            return m_lsToolBars.Count;
        }

        /// <summary>
        /// Compares by reference and returns -1 when the toolbar is not active.
        /// </summary>
        internal static int GetToolBarIndex(FlexToolBar toolbar)
        {
            int nCount = GetToolBarsCount();

            for (int i = 0; i < nCount; ++i)
            {
                if (m_lsToolBars[i] == toolbar)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Searches only the active list and returns the first match.
        /// </summary>
        internal static FlexToolBar GetToolBarByID(long nID)
        {
            int nCount = GetToolBarsCount();

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];
                if (toolbar.ID == nID)
                    return toolbar;
            }

            return null;
        }

        /// <summary>
        /// Checks the active, hidden and hibernant lists in that order, so an active bar wins over
        /// others with the same ID.
        /// </summary>
        public static FlexToolBar GetToolBarFromAllPlacesByID(long nID)
        {
            int nCount = GetToolBarsCount();

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsToolBars[i];
                if (toolbar.ID == nID)
                    return toolbar;
            }

            nCount = m_lsHidenToolBars.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsHidenToolBars[i];
                if (toolbar.ID == nID)
                    return toolbar;
            }

            nCount = m_lsHibernantToolBars.Count;

            for (int i = 0; i < nCount; ++i)
            {
                FlexToolBar toolbar = m_lsHibernantToolBars[i];
                if (toolbar.ID == nID)
                    return toolbar;
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on the runtime type's full name across all three lists; it
        /// only reports whether a toolbar exists.
        /// </summary>
        public static bool FindToolBarFromAllPlacesByClassName(string strToolBarFullClassName)
        {
            FlexToolBar toolbar = m_lsToolBars.Find(delegate(FlexToolBar x)
            {
                return x.GetType().FullName == strToolBarFullClassName;
            }
             );
            if (toolbar != null)
                return true;

            toolbar = m_lsHidenToolBars.Find(delegate(FlexToolBar x)
            {
                return x.GetType().FullName == strToolBarFullClassName;
            }
            );
            if (toolbar != null)
                return true;

            toolbar = m_lsHibernantToolBars.Find(delegate(FlexToolBar x)
            {
                return x.GetType().FullName == strToolBarFullClassName;
            }
            );
            if (toolbar != null)
                return true;

            return false;
        }

        /// <summary>
        /// Setting the same value again returns early; a new value is stored with no other side
        /// effects.
        /// </summary>
        internal static long DraggedSourceToolBarID
        {
            get
            {
                return m_nDraggedSourceToolBarID;
            }
            set
            {
                if (m_nDraggedSourceToolBarID == value)
                    return;
                m_nDraggedSourceToolBarID = value;
            }
        }

        #endregion
    }
}
