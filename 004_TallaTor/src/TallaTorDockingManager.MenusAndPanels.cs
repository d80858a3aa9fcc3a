/*
 * Keeps the docking manager's static registries of menus and panels and lays docked panels out
 * around the documents area. Menus live in three lists, active, hidden and hibernant, and the
 * lookups that span them search in that order, matching either by ID or by object reference.
 * Panels are kept in m_lsPanels; when bUpdateSettings is true, each add, insert or remove also
 * edits the panel order list in MDIParent.Settings, and each one ends by calling
 * UpdateNormalDockedPanelsList. LayoutAllPanelsAndMDIClient walks the normal docked list and cuts
 * strips off the client rectangle for each docked panel. It then links the innermost panel on each
 * side to the documents area with a divider and gives the documents area whatever rectangle is
 * left. A helper also collects floating documents lying to the right of an x coordinate.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using System.Windows.Resources;
using System.ComponentModel.Design;
using System.Management;

namespace TallaTor
{
   public static partial class TallaTorDockingManager
    {
        #region core functions for floating document

        /// <summary>
        /// Collects the IDs of documents that are floating, are not tab pages and are in the Normal
        /// window state, and whose left edge in MDI frame coordinates is at or to the right of
        /// dXMDIFrameCoord. The test is inclusive. Example: with x = 200 and documents whose Left
        /// is 150, 200 and 320, the last two IDs are returned. When nothing matches, the result is
        /// an empty list, never null.
        /// </summary>
        internal static List<long> GetAllUndockedDocIDsAtTheRightOf(double dXMDIFrameCoord)
        {
            List<long> lsDocIDs = new List<long>();
            foreach (FlexDocument doc in m_lsDocuments)
            {
                if (doc.IsDocked())
                {
                    continue;
                }
                if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    continue; //
                }
                // Only Normal documents are compared; maximized and minimized ones are left out
                // whatever their bounds say.
                if (doc.DocumentState != WindowState.Normal) //normal status
                {
                    continue;
                }

                Rect DocBounds = doc.BoundsAtMDIFrame;
                if (dXMDIFrameCoord <= DocBounds.Left)
                {
                    lsDocIDs.Add(doc.ID);
                }
            }

            return lsDocIDs;
        }

        //////////////////////////////////////////////////////////////////////////////////


        /////////////////////////// manage all menus /////////////////////////////

        internal static bool AddMenu(FlexMenu menu)
        {
            // A hibernant menu is never added here and the result is false. The method returns
            // true only when the passed menu ends up appended to m_lsMenus.
            if (menu.Hibernant)
            {
                return false;
            }

            // Re-adding the same object first runs RemoveMenu, which also nulls the owner's
            // MainMenu. The object is then appended again at the end, so its index in the list
            // changes to the last one.
            if (m_lsMenus.Contains(menu))
            {
                RemoveMenu(menu);
            }

            FlexMenu FoundMenu = m_lsMenus.Find(delegate(FlexMenu foundMenu)
            {
                return (foundMenu.ID == menu.ID); //same ID
            });
            // On an ID clash with a different registered menu, that earlier menu is destroyed and
            // false is returned. The passed menu is not appended in this call.
            if (FoundMenu != null)
            {
                FoundMenu.Destroy();
                return false; //user should clear the ID of menu field
            }
            

            m_lsMenus.Add(menu);
            

            return true;
        }

        internal static void RemoveMenu(FlexMenu menu)
        {
            // Besides leaving the active list, the menu is detached from its owner. The owner is
            // the panel or document given by ParentContainer, or MDIParent for any other parent
            // type.
            m_lsMenus.Remove(menu);

            switch (menu.ParentType)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    {
                        // When a panel- or document-owned menu has no ParentContainer, nothing is
                        // cleared. The default branch, by contrast, always clears
                        // MDIParent.MainMenu.
                        if (menu.ParentContainer != null)
                        {
                            FlexPanel panel = menu.ParentContainer as FlexPanel;
                            panel.MainMenu = null;
                        }
                    }break;
                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                    {
                        if (menu.ParentContainer != null)
                        {
                            FlexDocument doc = menu.ParentContainer as FlexDocument;
                            doc.MainMenu = null;
                        }                        
                    }break;
                default: MDIParent.MainMenu = null; break;
            }

        }                

        //
        internal static void AddInvisibleMenu(FlexMenu menu) //setting will be updated, new.
        {            
            // Null and hibernant menus are ignored. Adding the same object twice does nothing.
            if (menu == null)
            {
                return;
            }
            
            if (menu.Hibernant)
            {
                return;
            }

            //is it already in the list?
            if (m_lsHidenMenus.Find(delegate(FlexMenu FoundMenu)
            {
                return (FoundMenu == menu);
            }) != null)
            {
                return; //object reference          
            }
            

            ///had one with same ID
            FlexMenu FoundMenu2 = m_lsHidenMenus.Find(delegate(FlexMenu foundMenu)
            {
                return (foundMenu.ID == menu.ID); //same ID
            });
            // A different hidden menu with the same ID is only taken out of the list, not
            // destroyed, unlike the ID clash in AddMenu. This keeps at most one hidden entry per
            // ID.
            if (FoundMenu2 != null)
            {
                m_lsHidenMenus.Remove(FoundMenu2);
                FoundMenu2 = null;
            }

            m_lsHidenMenus.Add(menu); 
        }

        internal static void RemoveInvisibleMenuByID(long nID) //setting will be updated, new.
        {
            // Removes only the first hidden menu with this ID; an unknown ID does nothing.
            FlexMenu FoundBar = m_lsHidenMenus.Find(delegate(FlexMenu foundBar)
            {
                return (foundBar.ID == nID);
            });

            if (FoundBar == null)
            {
                return;
            }

            m_lsHidenMenus.Remove(FoundBar);
        }

        
        //
        internal static void AddHibernantMenu(FlexMenu menu) //setting will be updated, new.
        {
            // Only object identity is checked here, so two different menus sharing an ID can both
            // sit in the hibernant list. GetMenuFromAllPlacesByID then returns the earlier one.
            if (menu == null)
            {
                return;
            }

            //is it already in the list?
            if (m_lsHibernantMenus.Find(delegate(FlexMenu FoundMenu)
            {
                return (FoundMenu == menu);
            }) != null)
            {
                return; //object reference          
            }

            m_lsHibernantMenus.Add(menu);
        }

        internal static void RemoveHibernantMenuByID(long nID) //setting will be updated, new.
        {
            // Removes the first hibernant menu with this ID, if there is one.
            FlexMenu FoundMenu = m_lsHibernantMenus.Find(delegate(FlexMenu foundMenu)
            {
                return (foundMenu.ID == nID);
            });

            if (FoundMenu == null)
            {
                return;
            }

            m_lsHibernantMenus.Remove(FoundMenu);
        }

        //
        internal static void RemoveMenuSettings(ref MSSettings Settings)
        {
            // A null Settings skips both steps: the hidden menu is not removed and
            // MDIParent.Settings is not told.
            if (Settings == null)
            {
                return;
            }


            // At most one hidden menu, the first whose ID equals Settings.ID, is removed. The
            // break is needed because nCount was read before the loop, and the list is one shorter
            // after RemoveAt.
            int nCount = m_lsHidenMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                if (Settings.ID == m_lsHidenMenus[i].ID)
                {
                    m_lsHidenMenus.RemoveAt(i);
                    break;
                }
            }

            // Settings is passed on by ref, so the callee can replace the caller's reference.
            MDIParent.Settings.RemoveMenuSetting(ref Settings); //in the window class
        }

        //Common:
        internal static void DoFirstLayoutInitForAllMenus()
        {
            // Only active menus get their first layout init; hidden and hibernant ones are not
            // visited.
            int nCount = m_lsMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsMenus[i];
                Menu.DoFirstLayoutInit();
            }
            
        }

        internal static void DeFocusOtherMenus(FlexMenu focusedMenu)
        {
            // Clears IsFocused on every active menu except focusedMenu. Passing null unfocuses all
            // of them. Hidden and hibernant menus are not touched.
            int nCount = m_lsMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsMenus[i];

                if (Menu != focusedMenu)
                {
                    Menu.IsFocused = false;
                }

            }
        }

        internal static void EnableDropAttributesForMenus(bool bEnableDrop)
        {
            // The drop flag is set on all three lists, so every registered menu ends with the same
            // AllowDrop value.
            int nCount = m_lsMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsMenus[i];
                Menu.AllowDrop = bEnableDrop;
            }

            nCount = m_lsHidenMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsHidenMenus[i];
                Menu.AllowDrop = bEnableDrop;
            }

            nCount = m_lsHibernantMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsHibernantMenus[i];
                Menu.AllowDrop = bEnableDrop;
            }
        }

        internal static void UpdateAllMenus()
        {
            // Only menus that already have a visual Parent are measured. WPF Size.IsEmpty is true
            // only for Size.Empty, so a measured 0 x 0 size is still applied, while Size.Empty
            // leaves the menu's size and children unchanged.
            int nCount = m_lsMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu Menu = m_lsMenus[i];
                if (null != Menu.Parent)
                {
                    Size size = Menu.MeasureSize();
                    if (!size.IsEmpty)
                    {
                        Menu.Width = size.Width;
                        Menu.Height = size.Height;
                        Menu.RefreshChildren();
                    }
                }
            }
        }

        //Inquiry:

        internal static int GetMenusCount()
        {
            return m_lsMenus.Count;
        }

        internal static int GetMenuIndex(FlexMenu menu)
        {
            // Matches by reference, not ID, and returns -1 when the menu is not in the active
            // list.
            int nCount = GetMenusCount();
            for (int i = 0; i < nCount; i++)
            {
                if (m_lsMenus[i] == menu)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static FlexMenu GetMenuByID(long nID)
        {
            // Searches the active list only and returns the first menu with this ID, or null.
            int nCount = GetMenusCount();
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu menu = m_lsMenus[i];
                if (menu.ID == nID)
                {
                    return menu;
                }
            }
            return null;
        }

        //find menu from all places by ID...
        public static FlexMenu GetMenuFromAllPlacesByID(long nID)
        {
            // Search order is active, then hidden, then hibernant, and the first match wins. If
            // one ID sits in more than one list, the active menu is returned.
            int nCount = GetMenusCount();
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu menu = m_lsMenus[i];
                if (menu.ID == nID)
                {
                    return menu;
                }
            }

            nCount = m_lsHidenMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu menu = m_lsHidenMenus[i];
                if (menu.ID == nID)
                {
                    return menu;
                }
            }

            nCount = m_lsHibernantMenus.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexMenu menu = m_lsHibernantMenus[i];
                if (menu.ID == nID)
                {
                    return menu;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the exact runtime type's full name, which includes the namespace and uses '+'
        /// for nested types. A subclass of the named class does not match, and neither does the
        /// short class name alone.
        /// </summary>
        public static bool FindMenuFromAllPlacesByClassName(string strMenuFullClassName)
        {
            if (m_lsMenus.Find(delegate(FlexMenu x)
            {
                return x.GetType().FullName == strMenuFullClassName;
            }) != null)
            {
                return true;
            }

            if (m_lsHidenMenus.Find(delegate(FlexMenu x)
            {
                return x.GetType().FullName == strMenuFullClassName;
            }) != null)
            {
                return true;
            }

            if (m_lsHibernantMenus.Find(delegate(FlexMenu x)
            {
                return x.GetType().FullName == strMenuFullClassName;
            }) != null)
            {
                return true;
            }

            return false;
        }

        internal static bool ResetMode
        {
            get { return m_bResetMode; }
            set
            {
                m_bResetMode = value;
            }
        }        

        //list functions:
        public static void GetAllMenus(ref List<FlexMenu> lsMenus)
        {
            // The caller's list is cleared first and then filled from the three registries in
            // priority order. Any ID already taken is skipped, so an active menu hides a hidden or
            // hibernant menu with the same ID, and duplicates inside one list collapse to the
            // first. Example: active [5], hidden [5, 7], hibernant [7, 9] gives active 5, hidden 7
            // and hibernant 9.
            lsMenus.Clear();
            
            //three lists..
            foreach (FlexMenu menu in m_lsMenus)
            {
                if (lsMenus.Find(delegate(FlexMenu foundMenu)
                {
                    return (foundMenu.ID == menu.ID); //same ID
                }) == null)
                {
                    lsMenus.Add(menu);
                }
            }
            foreach (FlexMenu menu in m_lsHidenMenus)
            {
                if (lsMenus.Find(delegate(FlexMenu foundMenu)
                {
                    return (foundMenu.ID == menu.ID); //same ID
                }) == null)
                {
                    lsMenus.Add(menu);
                }
            }
            foreach (FlexMenu menu in m_lsHibernantMenus)
            {
                if (lsMenus.Find(delegate(FlexMenu foundMenu)
                {
                    return (foundMenu.ID == menu.ID); //same ID
                }) == null)
                {
                    lsMenus.Add(menu);
                }
            }
        }

        internal static FlexMenu GetInvisibleMenuByID(long nID)
        {
            // Looks only in the hidden list and returns the first menu with the ID, or null.
            foreach (FlexMenu menu in m_lsHidenMenus)
            {
                if (menu.ID == nID)
                {
                    return menu;
                }
            }
            return null;
        }

        internal static FlexMenu GetMenu(int nIndex)
        {
            // An index at or past the end of the active list gives null.
            if (nIndex >= m_lsMenus.Count)
            {
                return null;
            } 
            return m_lsMenus[nIndex];
        }        

        internal static FlexMenu[] GetInvisibleMenus()
        {
            // Returns a new array, so changing the array does not alter the hidden list; the menu
            // objects themselves are the same instances.
            FlexMenu[] FoundMenus = new FlexMenu[m_lsHidenMenus.Count];
            m_lsHidenMenus.CopyTo(FoundMenus);
            return FoundMenus;
        }
        #endregion functions for toolbars


        /// <summary>
        /// Runs at the start of each full layout. The four edge references are cleared here so that
        /// the docked-panel loop can set them again. A side with no docked panel stays null, so no
        /// documents-area divider is made for it.
        /// </summary>
        private static void InitializeClientLayout()
        {
            // Reset all the regions
            DeleteAllPanelDividers();
            
            //here we should reset all the panels status who can not be resized..
            UpdateAllPanelsOrder();
            UpdateNormalDockedPanelsList(null);            

            LeftPanel = null;
            RightPanel = null;
            TopPanel = null;
            BottomPanel = null;           
        }


        ////////////////////////////// manage all panels ///////////////////////////////
        #region manger all panels

        internal static void ChangePanelParentID(long lOldParentID, long lNewParentID)
        {
            // An old parent ID of -1 is ignored. Otherwise every virtual tool strip whose
            // OriginalParentID equals the old ID is moved to the new one, not just the first.
            if (-1 == lOldParentID)
            {
                return;
            }
          
            for (int i = 0, nCount = m_lsVirtualToolStrips.Count; i < nCount; i++)
            {
                if (lOldParentID == m_lsVirtualToolStrips[i].OriginalParentID)
                {
                    m_lsVirtualToolStrips[i].OriginalParentID = lNewParentID;
                }
            }
        }

        //for internal use:
        internal static void DeFocusOtherPanels(FlexPanel focusedPanel)
        {
            // Clears IsFocused on every panel in m_lsPanels except focusedPanel; null clears them
            // all.
            int nCount = m_lsPanels.Count;
            for (int i = 0; i < nCount; i++)
            {
                FlexPanel panel = m_lsPanels[i];

                if (panel != focusedPanel)
                {
                    panel.IsFocused = false;
                }

            }
        }

        /// <summary>
        /// Registers a panel. If the same object is already present, it is removed first, which
        /// also drops its order-list entry when bUpdateSettings is true and clears any edge or hit
        /// reference to it. A different panel with the same ID found by GetPanelFromAllPlacesByID
        /// is replaced by the new one. The method returns true on every path.
        /// </summary>
        internal static bool AddPanel(FlexPanel panel, bool bUpdateSettings)
        {
            if (m_lsPanels.Contains(panel))
            {
                RemovePanel(panel, bUpdateSettings);
            }

            FlexPanel FoundPanel = GetPanelFromAllPlacesByID(panel, panel.ID);
            if (FoundPanel != null && FoundPanel != panel) //the same ID
            {
                //existing a panel in another accerssable place
                int nExistingPanelIndex = m_lsPanels.IndexOf(FoundPanel);
                panel.CopyInformationFromPanel(FoundPanel);
                
                // When both panels are tab sheets, the old sheet's tabs are merged into the new
                // one and its selected index is carried over. It is applied directly if the new
                // sheet has done its first layout; otherwise it is stored in the sheet's
                // PSSettings.SIndex. A selected index of -1 is not stored.
                if (FoundPanel is FlexPanelTabSheet && panel is FlexPanelTabSheet)
                {
                    FoundPanel.Temporary = true;
                    FlexPanelTabSheet FoundTabSheet = FoundPanel as FlexPanelTabSheet;                   
                    int nSelIndex = FoundTabSheet.SelectedIndex;                    
                    
                    FlexPanelTabSheet newTabSheet = panel as FlexPanelTabSheet;                   
                    newTabSheet.MergeTabSheet(FoundTabSheet);
                    if (newTabSheet.FirstLayoutDone)
                    {
                        newTabSheet.SelectedIndex = nSelIndex;
                    }
                    else
                    {
                        if (nSelIndex != -1)
                        {
                            PSSettings Settings = newTabSheet.PanelSettings as PSSettings;
                            Settings.SIndex = nSelIndex;
                        }
                    }                    
                    
                }

                // The old panel is flagged Temporary, Discarded and NoAnimate before Destroy. It
                // is then removed from every list it could be in: active, normal docked and
                // hidden, plus the hidden tab sheet or hidden virtual sheet list according to its
                // type.
                FoundPanel.Temporary = true; //temporary = true means almost everything will be ignored.
                FoundPanel.Discarded = true;
                FoundPanel.NoAnimate = true;
                FoundPanel.Destroy();

                m_lsPanels.Remove(FoundPanel);
                m_lsNormalDockedPanels.Remove(FoundPanel);
                m_lsHidenPanels.Remove(FoundPanel);
                if (FoundPanel is FlexPanelTabSheet)
                {
                    m_lsHidenPanelTabSheets.Remove(FoundPanel as FlexPanelTabSheet);
                }
                if (FoundPanel is VirtualPanelSheet)
                {
                    m_lsHidenVirtualPanelSheets.Remove(FoundPanel as VirtualPanelSheet);
                }

                FoundPanel = null;

                // If the old panel was active, the new one goes into its slot. Example: [A, B,
                // Old, C] becomes [A, B, C] and then [A, B, New, C]. If the old panel was only in
                // a hidden list, the index is -1 and the new panel is appended below.
                if (nExistingPanelIndex != -1)
                {
                    InsertPanel(nExistingPanelIndex, panel, bUpdateSettings);
                    return true;
                }
            }

            // The Contains check keeps the panel from being appended twice. Its ID goes into the
            // settings order list only when bUpdateSettings is true.
            if (!m_lsPanels.Contains(panel))
            {
                m_lsPanels.Add(panel);

                if (bUpdateSettings)
                {
                    MDIParent.Settings.AddPanelIDIntoOrderList(panel.ID);
                }
            }             
            //update
            UpdateNormalDockedPanelsList(null);
            return true;
        }

        internal static void RemovePanel(FlexPanel panel, bool bUpdateSettings)
        {
            // A null panel does nothing. The panel leaves the active and normal docked lists only;
            // the hidden lists are not changed here.
            if (panel == null)
            {
                return;
            }
            m_lsPanels.Remove(panel);
            m_lsNormalDockedPanels.Remove(panel);

            if (bUpdateSettings)
            {
                MDIParent.Settings.RemovePanelIDFromOrderList(panel.ID);
            }

            //is it removed from all places?                
            if (HitPanel == panel)
            {
                HitPanel = null;
            }
            if (LeftPanel == panel)
            {
                LeftPanel = null;
            }
            if (RightPanel == panel)
            {
                RightPanel = null;
            }
            if (TopPanel == panel)
            {
                TopPanel = null;
            }
            if (BottomPanel == panel)
            {
                BottomPanel = null;
            }
            // A panel that is being moved stays the ForcedActiveControl even after removal; any
            // other panel is cleared from it.
            if (ForcedActiveControl == panel && !panel.DuringMoving)
            {
                ForcedActiveControl = null;
            }

            //update
            UpdateNormalDockedPanelsList(null);
        }


        /// <summary>
        /// Inserts at the index given by GetOverAllPanelInsertIndex. If that index is beyond the
        /// panel count, the panel is not added, and only the docked list is refreshed.
        /// </summary>
        internal static void InsertPanel(FlexPanel panel, bool bUpdateSettings)
        {
            //remove first
            if (m_lsPanels.Contains(panel))
            {
                RemovePanel(panel, bUpdateSettings);
            }

            int nIndex = GetOverAllPanelInsertIndex(); //30-03-2014...added

            if (nIndex > GetPanelsCount())
            {
                UpdateNormalDockedPanelsList(null);
                return;
            }

            m_lsPanels.Insert(nIndex, panel);

            if (bUpdateSettings)
            {
                long NewPanelID = panel.ID;

                // The settings order list is indexed separately from m_lsPanels, so the new ID is
                // placed right after the ID of the panel just before it in m_lsPanels. Example:
                // inserting at 1 after panel A, which sits at order index 4, puts the new ID at 5.
                // If A is not in the order list, the new ID is appended. Index 0 puts it first in
                // both lists.
                if (0 == nIndex)
                {
                    MDIParent.Settings.InsertPanelIDIntoOrderList(0, NewPanelID);
                }
                else
                {
                    long lPreviousPanelID = m_lsPanels[nIndex - 1].ID;
                    int nPreviousPanelIndexInAllPlace = MDIParent.Settings.GetPanelIndexByID(lPreviousPanelID);
                    if (nPreviousPanelIndexInAllPlace == -1)
                    {
                        MDIParent.Settings.AddPanelIDIntoOrderList(NewPanelID);
                    }
                    else
                    {
                        MDIParent.Settings.InsertPanelIDIntoOrderList(nPreviousPanelIndexInAllPlace + 1, NewPanelID);
                    }
                }
            }

            //update
            UpdateNormalDockedPanelsList(null);
        }        

        /// <summary>
        /// A negative index does nothing. An index past the count appends, while an index equal to
        /// the count also lands at the end through Insert. The index applies to the list after the
        /// panel's own optional removal, which shifts later panels down by one.
        /// </summary>
        internal static void InsertPanel(int nIndex, FlexPanel panel, bool bUpdateSettings)
        {
            if (nIndex < 0)
            {
                return;
            }

            //remove first
            if (m_lsPanels.Contains(panel))
            {
                RemovePanel(panel, bUpdateSettings);
            }
            if (nIndex > GetPanelsCount())
            {
                m_lsPanels.Add(panel); //simple then
                if (bUpdateSettings)
                {
                    MDIParent.Settings.AddPanelIDIntoOrderList(panel.ID);
                }
            }
            else
            {
                m_lsPanels.Insert(nIndex, panel);
                if (bUpdateSettings)
                {
                    long NewPanelID = panel.ID;

                    // The order-list placement follows the same rule as the other overload:
                    // directly after the preceding panel's ID, appended if that ID is unknown, and
                    // at 0 for index 0.
                    if (0 == nIndex)
                    {
                        MDIParent.Settings.InsertPanelIDIntoOrderList(0, NewPanelID); //0 is ok for both..
                    }
                    else
                    {
                        long lPreviousPanelID = m_lsPanels[nIndex - 1].ID;
                        int nPreviousPanelIndexInAllPlace = MDIParent.Settings.GetPanelIndexByID(lPreviousPanelID);
                        if (nPreviousPanelIndexInAllPlace == -1)
                        {
                            MDIParent.Settings.AddPanelIDIntoOrderList(NewPanelID);
                        }
                        else
                        {
                            MDIParent.Settings.InsertPanelIDIntoOrderList(nPreviousPanelIndexInAllPlace + 1, NewPanelID);
                        }
                    }
                }
            }

            //update
            UpdateNormalDockedPanelsList(null);
        }

        internal static void InsertPanelAtFrontOf(FlexPanel basedPanel, FlexPanel panel, bool bUpdateSettings)
        {

            // The based panel's index is taken before the panel itself is removed. If the based
            // panel is not active, nothing happens.
            int nIndex = GetPanelIndex(basedPanel);
            if (nIndex == -1)
            {
                return;
            }
            //remove first
            if (m_lsPanels.Contains(panel))
            {
                RemovePanel(panel, bUpdateSettings);
            }
            if (nIndex > GetPanelsCount())
            {
                m_lsPanels.Add(panel); //simple then                

                if (bUpdateSettings)
                {
                    int nBasedPanelIndexInAllPlace = MDIParent.Settings.GetPanelIndexByID(basedPanel.ID);
                    if (nBasedPanelIndexInAllPlace != -1)
                    {
                        MDIParent.Settings.InsertPanelIDIntoOrderList(nBasedPanelIndexInAllPlace, panel.ID);
                    }
                    else
                    {
                        MDIParent.Settings.AddPanelIDIntoOrderList(panel.ID);
                    }
                }
            }
            else
            {
                m_lsPanels.Insert(nIndex, panel);
                if (bUpdateSettings)
                {
                    long NewPanelID = panel.ID;
                    // At index 0 the new ID goes directly in front of the based panel's ID in the
                    // order list, or at 0 if that ID is not there. At other indexes it follows the
                    // preceding panel's ID, as in InsertPanel.
                    if (0 == nIndex)
                    {
                        int nBasedPanelIndexInAllPlace = MDIParent.Settings.GetPanelIndexByID(basedPanel.ID);
                        if (nBasedPanelIndexInAllPlace != -1)
                        {
                            MDIParent.Settings.InsertPanelIDIntoOrderList(nBasedPanelIndexInAllPlace, panel.ID);
                        }
                        else
                        {
                            MDIParent.Settings.InsertPanelIDIntoOrderList(0, NewPanelID); //0 is ok for both..
                        }
                    }
                    else
                    {
                        long lPreviousPanelID = m_lsPanels[nIndex - 1].ID;
                        int nPreviousPanelIndexInAllPlace = MDIParent.Settings.GetPanelIndexByID(lPreviousPanelID);
                        if (nPreviousPanelIndexInAllPlace == -1)
                        {
                            MDIParent.Settings.AddPanelIDIntoOrderList(NewPanelID);
                        }
                        else
                        {
                            MDIParent.Settings.InsertPanelIDIntoOrderList(nPreviousPanelIndexInAllPlace + 1, NewPanelID);
                        }
                    }
                }
            }

            //update
            UpdateNormalDockedPanelsList(null);
        }

        internal static void AddInvisiblePanel(FlexPanel panel)
        {
            if (panel == null)
            {
                return;
            }
            // RemovePanel is called with false, so the panel leaves the active lists while its ID
            // stays in the settings order list.
            RemovePanel(panel, false); //just delete it if exists...

            //is it already in the list?
            if (m_lsHidenPanels.Find(delegate(FlexPanel FoundPanel)
            {
                return (FoundPanel == panel); //object reference
            }) != null)
            {
                return;
            }

            //hide one panel with same id is already in the invisible list.
            FlexPanel FoundPanel2 = m_lsHidenPanels.Find(delegate(FlexPanel FoundPanel)
            {
                return (FoundPanel.ID == panel.ID); //found panel physically locates at the different place...
            });
            // A different hidden panel with the same ID is removed and destroyed. Hidden menus
            // with a clashing ID, by contrast, are only removed.
            if (FoundPanel2 != null)
            {
                m_lsHidenPanels.Remove(FoundPanel2);
                FoundPanel2.Destroy();
            }

            m_lsHidenPanels.Add(panel);
        }
        internal static void AddInvisiblePanelTabSheet(FlexPanelTabSheet sheet)
        {
            if (sheet == null)
            {
                return;
            }
            // Tab sheets go into their own hidden list, not m_lsHidenPanels, with the same
            // reference check and the same destroy-on-ID-clash rule as AddInvisiblePanel.
            RemovePanel(sheet, false); //just delete it if exists...

            //is it already in the list?
            if (m_lsHidenPanelTabSheets.Find(delegate(FlexPanelTabSheet FoundSheet)
            {
                return (FoundSheet == sheet); //object reference
            }) != null)
            {
                return;
            }

            //hide one panel with same id is already in the invisible list.
            FlexPanelTabSheet FoundSheet2 = m_lsHidenPanelTabSheets.Find(delegate(FlexPanelTabSheet FoundSheet)
            {
                return (FoundSheet.ID == sheet.ID); //found panel physically locates at the different place...
            });
            if (FoundSheet2 != null)
            {
                m_lsHidenPanelTabSheets.Remove(FoundSheet2);
                FoundSheet2.Destroy();
                FoundSheet2 = null;
            }

            m_lsHidenPanelTabSheets.Add(sheet);
        }

        internal static void RemoveInvisiblePanelTabSheetByID(long nID)
        {
            // Removes the first hidden tab sheet with this ID without destroying it; an unknown ID
            // does nothing.
            FlexPanelTabSheet FoundSheet = m_lsHidenPanelTabSheets.Find(delegate(FlexPanelTabSheet foundSheet)
            {
                return (foundSheet.ID == nID);
            });

            if (FoundSheet == null)
            {
                return;
            }

            m_lsHidenPanelTabSheets.Remove(FoundSheet);
        }

        internal static void RemoveInvisiblePanelByID(long nID)
        {
            // Removes the first hidden panel with this ID without destroying it; an unknown ID
            // does nothing.
            FlexPanel FoundPanel = m_lsHidenPanels.Find(delegate(FlexPanel foundPanel)
            {
                return (foundPanel.ID == nID);
            });

            if (FoundPanel == null)
            {
                return;
            }

           
            m_lsHidenPanels.Remove(FoundPanel);         
        }

        internal static void LayoutAllPanelsAndMDIClient()
        {

            // Layout is skipped while suspended, before the frame exists or has done its first
            // layout, while it is closing, and while it is minimized. The layout counter is
            // increased only after these checks pass.
            if (SuspendPanelLayout > 0)
            {
                return;
            }

            if (m_MdiParent == null)
            {
                return;
            }

            if (!MDIParent.FirstLayoutDone)
            {
                return;
            }

            if (MDIParent.MDIClosing)
            {
                return;
            }

            if (m_MdiParent.WindowState == WindowState.Minimized)
            {
                return;
            }           
            m_nPanelLayoutCount++;

            // In full view, only the documents area is sized; panels, dividers and edge references
            // are left as they are.
            if (Settings.FullView)
            {
                LayoutMDIClient();
                return;
            }

            DuringLayoutAllControls = true;

            InitializeClientLayout();

            //
            Rect MDIBounds = MDIParent.MDIClientAreaBoundsAtMDIFrame;
            if (MDIBounds.IsEmpty)
            {
                return;
            }
            double dLeft = MDIBounds.X;
            double dRight = MDIBounds.Right;
            double dTop = MDIBounds.Y;
            double dBottom = MDIBounds.Bottom;

            //zero
            double dTotalWidthForDocuments = CaculateMinimumDocumentAreaWidth();
            double dTotalHeightForDocuments = CaculateMinimumDocumentAreaHeight();           

            //when close initialize either ... already saved...no changes
            ScaleAllDockedPanelsToFitInHorizontally(dRight - dLeft - dTotalWidthForDocuments);
            ScaleAllDockedPanelsToFitInVertically(dBottom - dTop - dTotalHeightForDocuments);

            //non-dockable all need to be updated...
            int nPanelsCount = m_lsPanels.Count;
            for (int i = 0; i < nPanelsCount; i++)
            {
                FlexPanel panel = m_lsPanels[i];
                // Auto-hide panels are repositioned only after their first layout and when no
                // animation timer is running.
                if (panel.AutoHide && panel.FirstLayoutDone && panel.AnimationTimer == null)
                {
                    panel.UpdateAutoHidePosition();
                }

                // Floating panels that are laid out, are not being dragged and are not tab pages
                // have their current size saved as the undocked size. They are placed again at
                // their undocked location and then passed to EnsureVisible.
                if (!panel.IsDocked() && !panel.DuringMoving && panel.FirstLayoutDone && panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    panel.UndockedWidth = panel.Width;
                    panel.UndockedHeight = panel.Height;

                    panel.SetBoundsAtMDIFrameCoord(new Rect(panel.PanelLocation_UnDockedAtMDIFrame, new Size(panel.UndockedWidth, panel.UndockedHeight)));
                    panel.EnsureVisible();
                }
            }


            int nPlistCount = GetNormalDockedPanelsCount();
            for (int i = 0; i < nPlistCount; i++)
            {
                FlexPanel panel = m_lsNormalDockedPanels[i];

                // Panels without a finished first layout are skipped, except tab sheets, which are
                // laid out either way.
                if (!panel.FirstLayoutDone && panel.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                {
                    continue;
                }

                if (panel.IsDocked())
                {
                    // Each docked panel takes a full-height strip for left or right, or a
                    // full-width strip for top or bottom, from the remaining rectangle, which then
                    // shrinks by the panel size plus a 3 unit gap. List order decides nesting.
                    // Example: in a 1000 x 600 client, a left panel 200 wide gets (0, 0, 200, 600)
                    // and dLeft becomes 203. A following bottom panel 150 high then gets (203,
                    // 450, 797, 150), and dBottom becomes 447.
                    switch (panel.FlexDock)
                    {
                        case FLEX_DOCKING_ALIGN.LEFT://!!!
                            {
                                double dHeight = dBottom - dTop;
                                panel.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, panel.DockedWidth, dHeight));
                                CreateDividers(panel, FLEX_DOCKING_ALIGN.LEFT);
                                // The edge reference is overwritten by each left panel, so it ends
                                // as the last one placed, the panel next to the documents area;
                                // the same holds for the other three sides.
                                LeftPanel = panel;
                                dLeft += panel.DockedWidth + 3;
                            } break;
                        case FLEX_DOCKING_ALIGN.RIGHT://!!!
                            {
                                double dHeight = dBottom - dTop;
                                panel.SetBoundsAtMDIFrameCoord(new Rect(dRight - panel.DockedWidth, dTop, panel.DockedWidth, dHeight));
                                CreateDividers(panel, FLEX_DOCKING_ALIGN.RIGHT);
                                RightPanel = panel;
                                dRight -= panel.DockedWidth + 3;
                            } break;
                        case FLEX_DOCKING_ALIGN.TOP://!!!
                            {
                                double dWidth = dRight - dLeft;
                                panel.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, panel.DockedHeight));
                                CreateDividers(panel, FLEX_DOCKING_ALIGN.TOP);
                                TopPanel = panel;
                                dTop += panel.DockedHeight + 3;
                            } break;
                        case FLEX_DOCKING_ALIGN.BOTTOM://!!!
                            {
                                double dWidth = dRight - dLeft;
                                panel.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dBottom - panel.DockedHeight, dWidth, panel.DockedHeight));
                                CreateDividers(panel, FLEX_DOCKING_ALIGN.BOTTOM);
                                BottomPanel = panel;
                                dBottom -= panel.DockedHeight + 3;
                            } break;
                    }


                    //virtual sheet----zero layout
                    //this->virtualpanelsheet's child layout...
                    if (panel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                    {
                        (panel as VirtualPanelSheet).LayoutChildren();
                    }


                }
            }

            //check the dividers for the MDI frame children
            if (MDIParent.MDIDocumentsArea != null)
            {
                // For each side that has a docked panel, one divider joins that innermost panel to
                // the documents area. It is registered on the panel's side that faces the
                // documents.
                FlexSplitter divider = null;
                if (LeftPanel != null)
                {
                    divider = CreateDivider(LeftPanel, FLEX_POSITION.FLEX_POSITION_RIGHT);
                    divider.LeftCtrl = LeftPanel;
                    divider.RightCtrl = MDIParent.MDIDocumentsArea;
                    LeftPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, divider);
                }

                if (RightPanel != null)
                {
                    divider = CreateDivider(RightPanel, FLEX_POSITION.FLEX_POSITION_LEFT);
                    divider.LeftCtrl = MDIParent.MDIDocumentsArea;
                    divider.RightCtrl = RightPanel;
                    RightPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_LEFT, divider);
                }

                if (TopPanel != null)
                {
                    divider = CreateDivider(TopPanel, FLEX_POSITION.FLEX_POSITION_BOTTOM);
                    divider.TopCtrl = TopPanel;
                    divider.BottomCtrl = MDIParent.MDIDocumentsArea;
                    TopPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_BOTTOM, divider);
                }

                if (BottomPanel != null)
                {
                    divider = CreateDivider(BottomPanel, FLEX_POSITION.FLEX_POSITION_TOP);
                    divider.TopCtrl = MDIParent.MDIDocumentsArea;
                    divider.BottomCtrl = BottomPanel;
                    BottomPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_TOP, divider);
                }

                // The documents area gets whatever rectangle is left. With no docked panels, this
                // equals MDIClientAreaBoundsAtMDIFrame.
                double dWidth = dRight - dLeft;
                double dHeight = dBottom - dTop;

                if (MDIParent.MDIDocumentsArea != null)
                {
                    MDIParent.MDIDocumentsArea.SetBoundsAtMDIFrameCoord(new Rect(dLeft, dTop, dWidth, dHeight));
                }
            }
            DuringLayoutAllControls = false;
        }

        internal static void LayoutMDIClient()
        {
            // Acts only in full view and while no animation is running.
            if (!Settings.FullView || DoingAnimation)
            {
                return;
            }

            Rect rtClientBounds = MDIParent.MDIFrame.MDIClientsArea.Bounds;
            // With empty bounds, the size is copied only when both Width and Height are finite
            // numbers, and the position is left alone. Otherwise the documents area is placed at
            // the clients area's top-left with its Width and Height.
            if (rtClientBounds.IsEmpty)
            {
                if (!(double.IsNaN(MDIParent.MDIFrame.MDIClientsArea.Width) || double.IsNaN (MDIParent.MDIFrame.MDIClientsArea.Height))
                    && !(double.IsInfinity (MDIParent.MDIFrame.MDIClientsArea.Width) || double.IsInfinity(MDIParent.MDIFrame.MDIClientsArea.Height)))
                {
                    MDIParent.MDIDocumentsArea.Width = MDIParent.MDIFrame.MDIClientsArea.Width;
                    MDIParent.MDIDocumentsArea.Height = MDIParent.MDIFrame.MDIClientsArea.Height;
                }
                return;
            }

            MDIParent.MDIDocumentsArea.SetBoundsAtMDIFrameCoord(new Rect(MDIParent.MDIFrame.MDIClientsArea.Bounds.Left,
                MDIParent.MDIFrame.MDIClientsArea.Bounds.Top, MDIParent.MDIFrame.MDIClientsArea.Width,
                    MDIParent.MDIFrame.MDIClientsArea.Height));
        }

        #endregion core functions to handle all panels
    }    
}
