using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
namespace TallaTor
{
  /// <summary>
  /// FlexPanel is derived from Panel. 
  /// Any dockable panel(sometimes referred to as panel controls) in FlexDock is derived from FlexPanel.
  /// </summary>
  public partial class FlexPanel : Panel
  {
    #region -- Load Panel Algorithms--

    /// <summary>
    /// Initialize FlexPanel by the saved settings.
    /// </summary>
    /// <param name="bCreated"></param>
    /// <returns>Return false when this panel should be invisible; otherwise true.</returns>
    internal virtual bool Load(bool bCreated)
    {
      // When the saved settings cannot be read, the panel is left in its current state and still
      // counts as visible, so the caller keeps it in the panel array.
      if (!LoadSettings(bCreated))
      {
        return true;//Return True means that we load settings successfully
      }
      LoadVirtualToolStrips();
      // A hidden panel is taken out of the auto-hide machinery and parked in the invisible list,
      // and false tells the caller not to add it to the docked panel array.
      if (Hidden == true)
      {
        if (AutoHide)
        {
          TallaTorDockingManager.SelectedAutoHidenBar = null;
          DestroyAnimationTimer();
          DestroyAutoHidenBar();
        }
        TallaTorDockingManager.AddInvisiblePanel(this);
        return false;// This panel should be invisible, do not let this panel join Panel array of FlexDock 
      }
      //Algorithm of Updatapanel's Load order!
      //1 Find out this panel's previous position in m_lsDockablePanels when FlexDock was last run 
      long[] lsHistoricalDockedPanel = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
      // The panel goes into the docked order before it is attached to any tab or virtual sheet, so
      // a sheet created below finds its neighbours already placed.
      InsertIntoListBasedonLastRunOrder(lsHistoricalDockedPanel, false);
      bool bLoadedAsTabPage = false;
      if (ParentTabSheetID != -1)
      {
        //2 this panel may be a part of tabsheet
        bLoadedAsTabPage = LoadSettingsAsTabPage();
        // If the tab sheet cannot be rebuilt, the style falls back to regular so the check below
        // still restores the panel on its own.
        if (bLoadedAsTabPage == false)
        {
          PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;
        }
      }
      // The virtual sheet is tried only when no tab sheet took the panel.
      if (bLoadedAsTabPage == false && ParentVirtualSheetID != -1)
      {
        //3 this panel may be a part of virtual sheet
        bLoadedAsTabPage = LoadSettingsAsVirtualSheetPage();
        if (bLoadedAsTabPage == false)
        {
          PageOfVirtualSheet = false;
        }
      }
      // This runs only when the panel ended up in no sheet at all.
      if (bLoadedAsTabPage == false && PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
      {
        LoadSettingsAsRegularPanel();
      }
      return true;// Return True means that we really loaded settings
    }
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected virtual bool LoadSettingsAsVirtualSheetPage()
    {
      // go to PSSetting to retrieve its virtual sheet settings
      PSettings psetting = null;
      // Returning false lets Load treat the panel as a free panel when the parent sheet's settings
      // are missing or of the wrong type.
      if (!(TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentVirtualSheetID, ref psetting)))
      {
        return false;
      }
      if (!(psetting is VPSSettings))
      {
        return false;
      }
      VPSSettings vpSetting = psetting as VPSSettings;
      long[] lChildren = vpSetting.CIDs;
      if (lChildren == null)
      {
        return false;
      }
      VirtualPanelSheet vSheet = null;
      //if current FlexDock was ran before...
      FlexPanel fp = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, ParentVirtualSheetID);
      // A sheet that is not live is rebuilt as a temporary sheet with the saved ID and dock side,
      // so its pages can rejoin it.
      if (((fp == null) || (!(fp is VirtualPanelSheet))))//if VirtualSheet is invisible, create a new one. 
      {
        vSheet = new VirtualPanelSheet(psetting.Dock);
        vSheet.Temporary = true;
        vSheet.ID = ParentVirtualSheetID;
      }
      else
      {
        if (!(fp is VirtualPanelSheet))
        {
          return false;
        }
        vSheet = fp as VirtualPanelSheet;
      }
      FlexPanel flxP;
      //
      // add all children to Pagearray
      //
      foreach (long id in lChildren)
      {
        // A child ID may name a tab sheet rather than a panel. In that case the first live page of
        // that tab sheet stands in for it.
        flxP = TallaTorDockingManager.GetPanelByID(id);
        if (flxP == null)
        {
          PSSettings psSetting = null;
          PSettings setting = null;
          if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(id, ref setting))
          {
            psSetting = setting as PSSettings;
          }
          //because id in lChildren might be ID of TabSheet, 
          if (psSetting == null)
          {
            psSetting = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(id);
          }
          //so need to try to look up TabSheet's children..
          if (psSetting != null)
          {
            foreach (long id1 in psSetting.CIDs)
            {
              flxP = TallaTorDockingManager.GetPanelByID(id1);
              if (flxP != null) { break; }
            }
          }
        }
        // Only a free, live panel other than this one, docked on the same side as this panel, is
        // added. A panel already inside a sheet is never taken from it.
        if (((TallaTorDockingManager.GetParentPanelTabSheet(flxP) == null) &&
          (TallaTorDockingManager.GetParentVirtualPanelSheet(flxP) == null))
          && ((flxP != this) 
          && (flxP != null)
          && (FlexDock == flxP.FlexDock)))
        {
          // NoAnimate is set only around the add, so the page does not animate while the layout is
          // being rebuilt.
          vSheet.NoAnimate = true;
          vSheet.AddPage(flxP, true, false, false);
          vSheet.NoAnimate = false;
        }
      }
      //if there is no page in the vSheet, create a tabsheet as temporary sheet for showing this page
      if (vSheet.PagesCount == 0)//that means it is a virtualsheet with all invisible children 
      {
        PageOfVirtualSheet = false;
        vSheet.HidePanel();
        TallaTorDockingManager.AddInvisibleVirtualPanelSheet(vSheet);
        return false;
      }
      //
      // compare this' id with id in vSheetPageIDslist
      // if index of this panel is 0, add it to 0 position of vSheet's Page Array
      //    else add it to the put next to the previous page that is in panelset
      // when all panels in pageIDsList is check and there is no match for this
      // panel will be docked in MDIFrame and the old sheet will be delete
      // 
      int cCount = lChildren.Length;
      {
        int indexOfmyselfInChildrenArray = -1;
        {
          int i = 0;
          for (i = 0; i < cCount; i++)
          {
            // The panel's slot is the entry equal to its own ID, or to the tab sheet it belongs
            // to.
            if ((ID == lChildren[i]) || (ParentTabSheetID == lChildren[i]))
            {
              indexOfmyselfInChildrenArray = i;
              break;
            }
            else// Change last tabbed sheet ID to this panel, for reload lacked virtual pages
            {
              long lChildId = lChildren[i];
              PSSettings psSettingsNeeded = TallaTorDockingManager.MDIParent.Settings.GetParentFlexPanelTabSheetSettings(lChildId);
              // When a saved child is a tab sheet that lists this panel, the panel's ID takes that
              // tab sheet's place in the saved children. This lets the virtual page be reloaded
              // through this panel.
              if (psSettingsNeeded != null)
              {
                int indexOfmyself = psSettingsNeeded.FindPageIndex(ID);
                if (indexOfmyself != -1)
                {
                  vpSetting.InsertChildPageIDAt(i, ID);// replace
                  vpSetting.RemoveChildPageID(lChildId);
                  indexOfmyselfInChildrenArray = i;
                }
              }
            }
          }
          {
            int index = -1;
            i = indexOfmyselfInChildrenArray - 1;
            {
              // The code walks back to the nearest earlier sibling already in the sheet and
              // inserts this panel just after it. For example, with children [A, B, this], B not
              // loaded and A at page 0, the panel goes in at page 1.
              for (; i >= 0; i--)
              {
                long idInChildren = lChildren[i];
                index = vSheet.GetPageIndex(idInChildren);
                
                // An earlier sibling that is not a page may be a tab sheet, or a page of one. Its
                // pages, its sibling pages or the tab sheet itself are then looked up in the
                // sheet.
                if(index == -1)// upper id is not in vsheet, it maybe part of TabSheet ID
                {
                  PSettings psInSettings = null;
                  if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(idInChildren, ref psInSettings))
                  {
                    if (psInSettings is PSSettings)
                    {
                      PSSettings tabSheetSettings = psInSettings as PSSettings;
                      foreach (long pageId in tabSheetSettings.CIDs)
                      {
                        index = vSheet.GetPageIndex(pageId);
                        if (index != -1)
                        {
                          break;
                        }
                      }
                    }
                      if (psInSettings != null && psInSettings.PID != -1)// psInSettings belongs to a tabsheet
                      {
                        PSettings pSettings = null;
                        if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(psInSettings.PID, ref pSettings))
                        {
                          PSSettings tabsheetSettings = pSettings as PSSettings;
                          foreach (long sibling in tabsheetSettings.CIDs)
                          {
                            index = vSheet.GetPageIndex(sibling);
                            if (index != -1)
                            {
                              break;
                            }
                          }
                        }
                        if (index == -1)
                        {
                          index = vSheet.GetPageIndex(psInSettings.PID);
                        }
                      }
                  }
                }
                
                if (index != -1)
                {
                  vSheet.InsertPage(index + 1, this, true, true, false);
                  break;
                } 
              }
              // With no earlier sibling loaded, the panel becomes the first page, but only when it
              // is listed among the children at all.
              if (index == -1)//that means it is the first page
              {
                if (indexOfmyselfInChildrenArray == -1)//that means this panel has not been join any children's array
                {
                  return false;
                }
                vSheet.InsertPage(0, this, true, true, false);
              }
              // The sheet is shown only when it is not already being shown, so a nested show does
              // not start again.
              if (vSheet.DuringShowPanel == false)
              {
                vSheet.NoAnimate = true;
                vSheet.ShowPanel(true);
                vSheet.NoAnimate = false;

              }
              // An auto-hidden panel takes no part in normal layout, so the frame layout is
              // recalculated by hand.
              if (AutoHide)
              {
                TallaTorDockingManager.MDIParent.RecalculateLayout();
              }
              return true;
            }
          }
        }
      }
    }
    /// <summary>
    /// 
    /// </summary>
    protected void LoadSettingsAsRegularPanel()
    {
      FlexPanelTabSheet parentTabSheet = TallaTorDockingManager.GetParentPanelTabSheet(this);
      // A regular panel must not stay inside a tab sheet from an earlier state.
      if(parentTabSheet != null)
      {
        parentTabSheet.RemovePage(this, false);
      }
      if (AutoHide)
      {
        TallaTorDockingManager.MDIParent.RecalculateLayout();
      }
      else
      {
        // A floating panel gets back its saved position and undocked size, in MDI frame
        // coordinates.
        if (!IsDocked()) // not docked
        {
          SetBoundsAtMDIFrameCoord(new Rect(PanelLocation_UnDockedAtMDIFrame.X,
                                              PanelLocation_UnDockedAtMDIFrame.Y,
                                              UndockedWidth,
                                              UndockedHeight));
        }
      }
    }
    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    protected bool LoadSettingsAsTabPage()
    {
      PSettings psetting = null;
      if (!(TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentTabSheetID, ref psetting)))
      {
        return false;
      }

      if (!(psetting is PSSettings))
      {
        return false;
      }
      PSSettings pParentSetting = psetting as PSSettings;
      long[] lChildren = pParentSetting.CIDs;
      if (lChildren == null)
      {
        return false;
      }
      FlexPanelTabSheet tabsheet = null;
      FlexPanel fp = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, ParentTabSheetID);
      // A tab sheet that was hidden on the last run is looked for among the invisible panels too,
      // so the same sheet object is reused.
      if (fp == null)
      {
        fp = TallaTorDockingManager.GetInvisiblePanelOrSheetByID(ParentTabSheetID);
      }

      if ((fp == null) || (!(fp is FlexPanelTabSheet)))//if tabsheet is invisible, create a new one. 
      {
        // A tab sheet that cannot be found is created as a temporary sheet under the saved ID and
        // added to the manager first, so later lookups by ID find it.
        tabsheet = new FlexPanelTabSheet();
        TallaTorDockingManager.AddPanel(tabsheet, true);
        tabsheet.Temporary = true;
        tabsheet.ID = ParentTabSheetID;
      }
      else
      {
        if (!(fp is FlexPanelTabSheet))
        {
          return false;
        }
        tabsheet = fp as FlexPanelTabSheet;
      }
      // decide which panel need to be the visible one of tabpages

      PSSettings parentSettings = (PSSettings)psetting;
      long[] lVisiblePanels = parentSettings.VID;
      // When this panel is one of the saved visible pages, the other pages are loaded first so the
      // right tab can be selected.
      if(Array.FindIndex(lVisiblePanels,nID =>(nID == ID))!= -1) // it should be safe here to use id. there can not be two panels have the same id.
      {
        // load other pages id first ,then decide which one should be the visible one.
        tabsheet.LoadVisiblePages( parentSettings, this);
      }
      FlexPanel flxP;//if a panel belong to virtual sheet and also belongs to a tabsheet, it is invisible.
      //
      // add all left panels to pagearray
      //

      foreach (long id in lChildren)
      {
        flxP = TallaTorDockingManager.GetPanelByID(id);
        if ((TallaTorDockingManager.GetParentPanelTabSheet(flxP) == null) && (flxP != this) && (flxP != null))
        {
          // A page that also sits in a virtual sheet is swapped there for the whole tab sheet, so
          // the virtual sheet holds the tab sheet and not the single page.
          if (flxP.PageOfVirtualSheet)
          {
            FlexPanel vSheetFlxPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, flxP.ParentVirtualSheetID);
            if (((vSheetFlxPanel != null) && (vSheetFlxPanel is VirtualPanelSheet)))
            {
              VirtualPanelSheet vSheetNeeded = vSheetFlxPanel as VirtualPanelSheet;
              vSheetNeeded.Replace(flxP, tabsheet);
            }
          }
          tabsheet.AddPage(flxP, true, false, true);
        }
      }
      int childCount = TallaTorDockingManager.GetPanelsCount();
      int i = 0;
      // This second pass picks up live panels that name this tab sheet as their parent but are
      // missing from the saved child list. Sheets are skipped.
      for (i = 0; i < childCount; i++)
      {
        flxP = TallaTorDockingManager.GetPanel(i);
        if ((flxP.ParentTabSheetID == ParentTabSheetID)
               && (flxP.ID != ID) && (flxP.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET) && (flxP.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET))
        {
          if (flxP.PageOfVirtualSheet)
          {
            FlexPanel vSheetFlxPanel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, flxP.ParentVirtualSheetID);
            if (((vSheetFlxPanel != null) && (vSheetFlxPanel is VirtualPanelSheet)))
            {
              VirtualPanelSheet vSheetNeeded = vSheetFlxPanel as VirtualPanelSheet;
              vSheetNeeded.Replace(flxP, tabsheet);
            }
          }
          tabsheet.AddPage(flxP, true, false, false);
        }
      }
      // With no visible pages the tab sheet is hidden and kept in the invisible list, and this
      // panel falls back to a regular panel.
      if (tabsheet.TabCount == 0)//that means it is a tabsheet with all invisible children 
      {
        PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;
        tabsheet.HidePanel();
        TallaTorDockingManager.AddInvisiblePanelTabSheet(tabsheet);
        return false;
      }
      // compare this' id with id in pageidlists
      // if index of this panel is 0, add it to 0 position of vTabPages' Page Array
      //    else add it to the put next to the previous page that is in panelset
      // when all panels in pageidlists is check and there is no match for this
      // panel will be docked in MDIFrame and the old tabsheet will be delete
      // 
      int cCount = lChildren.Length;
      long idPrevious = 0;
      int indexOfmyselfInChildrenArray = -1;
      for (i = 0; i < cCount; i++)
      {
        if (ID == lChildren[i])
        {
          indexOfmyselfInChildrenArray = i;
          break;
        }
      }
      int index = -1;// the index is always the of the last tab page
      i = indexOfmyselfInChildrenArray - 1;
      // This is the same placement rule as for virtual pages: insert just after the nearest
      // earlier saved sibling that is already in the tab sheet.
      for (; i >= 0; i--)
      {
        idPrevious = lChildren[i];
        index = tabsheet.GetOverAllPageIndex(idPrevious);// index maybe the last children	
        if (index != -1)
        {
          tabsheet.InsertPage(index + 1, this, true, true, false);
          break;
        }
      }
      // If the panel is not in the saved child list, false leaves it to load as a regular panel.
      if (index == -1)//that means this panel is the first child of the tabsheet
      {
        if (indexOfmyselfInChildrenArray == -1)
        {
          return false;
        }
        tabsheet.InsertPage(0, this, true, true, false);//insert itself before first page
      }
      if (tabsheet.DuringShowPanel == false)
      {
        tabsheet.NoAnimate = true;
        tabsheet.ShowPanel(true);
        tabsheet.NoAnimate = false;
      }
      if (tabsheet.AutoHide)
      {
        TallaTorDockingManager.MDIParent.RecalculateLayout();
      }
      return true;
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="lsHistoricalDockedPanelOrderInIDs"></param>
    /// <param name="bUpdateSettings"></param>
    protected void InsertIntoListBasedonLastRunOrder(long[] lsHistoricalDockedPanelOrderInIDs, bool bUpdateSettings)
    {
      // With no saved order the panel is neither removed nor re-inserted, so its current place is
      // kept.
      if (lsHistoricalDockedPanelOrderInIDs == null)
      {
        return;
      }
      // Removing first keeps the panel from appearing twice once it is inserted again.
      TallaTorDockingManager.RemovePanel(this, bUpdateSettings);
      if (FlexDock != FLEX_DOCKING_ALIGN.NONE)
      {
        // A docked panel goes at its index from the last run. When there is none, the current
        // saved order decides.
        int previousDockedPanelIndex = TallaTorDockingManager.GetPreviousDockedPanelIndex(lsHistoricalDockedPanelOrderInIDs, this);
        if (previousDockedPanelIndex == -1)
        {
          InsertIntoListBasedonCurrentOrder(bUpdateSettings);
        }
        else
        {
          TallaTorDockingManager.InsertPanel(previousDockedPanelIndex, this, bUpdateSettings);
        }
      }
      else
      {
        // Undocked panels are always appended, since their order among docked panels does not
        // matter.
        TallaTorDockingManager.AddPanel(this, bUpdateSettings);
      }
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="bUpdateSettings"></param>
    protected void InsertIntoListBasedonCurrentOrder(bool bUpdateSettings)
    {
      long[] lsDockablePanelOrderInIDs = TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs;
      int count = lsDockablePanelOrderInIDs.Length;
      int indexOfmyselfInArrayOfLastRunning = -1;//This panel may be a new panel, In LastRunningLis, the Count of this panel maybe 0
      //if this MDIChild is joined several seconds ago, the id will not be recorded in LastRunningLis
      //this MDIChild maybe a Tabbed MDIChild so we need to check his children's ids
      int i = 0;
      bool isKnownPanel = false;
      for (i = 0; i < count; i++)
      {
        if (ID == lsDockablePanelOrderInIDs[i])
        {
          indexOfmyselfInArrayOfLastRunning = i;
          isKnownPanel = true;
          break;
        }
      }
      //if a panel created by user manipulation, the corresponding information would not be recorded in historicalDockedPanelList
      if (indexOfmyselfInArrayOfLastRunning == -1)
      {
        // A newly built sheet has no entry of its own, so it takes the slot of its first child
        // that has one. Settings are then always updated so the sheet's own position gets
        // recorded.
        if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
        {
          PSSettings setting = (PSSettings)PanelSettings;
          if (setting != null)
          {
            bUpdateSettings = true;
            foreach (long idChild in setting.CIDs)
            {
              for (i = 0; i < count; i++)
              {
                if (idChild == lsDockablePanelOrderInIDs[i])
                {
                  indexOfmyselfInArrayOfLastRunning = i;
                  isKnownPanel = true;
                  break;
                }
              }
              if (indexOfmyselfInArrayOfLastRunning != -1)
              {
                break;
              }
            }
          }
        }
        else if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
        {
          VPSSettings setting = (VPSSettings)PanelSettings;
          if (setting != null)
          {
            bUpdateSettings = true;
            foreach (long idChild in setting.CIDs)
            {
              for (i = 0; i < count; i++)
              {
                if (idChild == lsDockablePanelOrderInIDs[i])
                {
                  indexOfmyselfInArrayOfLastRunning = i;
                  isKnownPanel = true;
                  break;
                }
              }
              if (indexOfmyselfInArrayOfLastRunning != -1)
              {
                break;
              }
            }
          }
        }
      }
      {
        int indexOfmyselfInLaterPart = -1;
        i = indexOfmyselfInArrayOfLastRunning - 1;
        {
          // The panel is placed after the nearest earlier entry that is live and is not a tab
          // page. Tab pages are not in the docked list, so their index would be -1.
          for (; i >= 0; i--)
          {
            long idPreviousDocked = lsDockablePanelOrderInIDs[i];
            FlexPanel fp = TallaTorDockingManager.GetPanelByID(idPreviousDocked);
            if ((fp != null) && (fp.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE))
            {
              indexOfmyselfInLaterPart = TallaTorDockingManager.GetPanelIndexByID(idPreviousDocked);
              if (indexOfmyselfInLaterPart != -1)
              {
                TallaTorDockingManager.InsertPanel(indexOfmyselfInLaterPart + 1, this, bUpdateSettings);
                break;
              }
            }
          }
          //The panel is new or is not a docked panel
          if (indexOfmyselfInLaterPart == -1)
          {
            // A known panel with no live predecessor goes first. An unknown panel is appended at
            // the end.
            if (isKnownPanel)
            {
              TallaTorDockingManager.InsertPanel(0, this, bUpdateSettings);
            }
            else
            {
              TallaTorDockingManager.AddPanel(this, bUpdateSettings);
            }
          }
        }
      }
    }
    #endregion
    #region -- Panel Multilayer Divider--
    /// <summary>
    /// Update FlexSplitter coordinates/location
    /// </summary>
    internal void UpdateAllDividersPosition()
    {
      // Each splitter is told which edge of this panel it borders, so it can recompute its
      // position from the panel.
      foreach (FlexSplitter leftD in m_lsLeftDividers)
      {
        leftD.UpdateLocation(this, FLEX_POSITION.FLEX_POSITION_LEFT);
      }
      foreach (FlexSplitter rightD in m_lsRightDividers)
      {
        rightD.UpdateLocation(this, FLEX_POSITION.FLEX_POSITION_RIGHT);
      }
      foreach (FlexSplitter topD in m_lsTopDividers)
      {
        topD.UpdateLocation(this, FLEX_POSITION.FLEX_POSITION_TOP);
      }
      foreach (FlexSplitter bottomD in m_lsBottomDividers)
      {
        bottomD.UpdateLocation(this, FLEX_POSITION.FLEX_POSITION_BOTTOM);
      }
    }
    internal void AddDivider(FLEX_POSITION nPositionType, FlexSplitter divider)
    {
      switch (nPositionType)
      {
        case FLEX_POSITION.FLEX_POSITION_LEFT:
          {
            m_lsLeftDividers.Add(divider);
          }
          break;
        case FLEX_POSITION.FLEX_POSITION_RIGHT:
          {
            m_lsRightDividers.Add(divider);
          }
          break;
        case FLEX_POSITION.FLEX_POSITION_TOP:
          {
            m_lsTopDividers.Add(divider);
          }
          break;
        case FLEX_POSITION.FLEX_POSITION_BOTTOM:
          {
            m_lsBottomDividers.Add(divider);
          }
          break;
      }

      //if FullView is true, big divider's parent should be FloatingPanel*** MDIFrame... not the panel itself.
      if ((TallaTorDockingManager.Settings.FullView) && (this.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET))
      {
        switch (this.FlexDock)
        {
          case FLEX_DOCKING_ALIGN.TOP:
            {
              TallaTorDockingManager.MDIParent.FloatingCaptionPanel.AddChild(divider);
            }
            break;
          case FLEX_DOCKING_ALIGN.LEFT:
            {
              TallaTorDockingManager.MDIParent.FloatingLeftPanel.AddChild(divider);
            }
            break;
          case FLEX_DOCKING_ALIGN.RIGHT:
            {
              TallaTorDockingManager.MDIParent.FloatingRightPanel.AddChild(divider);
            }
            break;
          case FLEX_DOCKING_ALIGN.BOTTOM:
            {
              TallaTorDockingManager.MDIParent.FloatingBottomPanel.AddChild(divider);
            }
            break;
        }
      }
    }

    internal void RemoveAllDividers()
    {
      int i = 0;
      {
        int nCount = m_lsLeftDividers.Count;
        // Iterating backwards keeps the loop valid if disconnecting a splitter takes it out of
        // this list. The Clear call afterwards empties the list in every case.
        for (i = nCount - 1; i >= 0; i--)
        {
          FlexSplitter divider = m_lsLeftDividers[i];
          divider.DisconnectFrom(this);
          TallaTorDockingManager.RemovePanelDivider(divider);
          TallaTorUtil.DisConnectFromParent(divider);
          divider = null;
        }
        m_lsLeftDividers.Clear();
      }

      {
        int nCount = m_lsRightDividers.Count;
        for (i = nCount - 1; i >= 0; i--)
        {
          FlexSplitter divider = m_lsRightDividers[i];
          divider.DisconnectFrom(this);
          TallaTorDockingManager.RemovePanelDivider(divider);
          TallaTorUtil.DisConnectFromParent(divider);
          divider = null;
        }
        m_lsRightDividers.Clear();
      }

      {
        int nCount = m_lsTopDividers.Count;
        for (i = nCount - 1; i >= 0; i--)
        {
          FlexSplitter divider = m_lsTopDividers[i];
          divider.DisconnectFrom(this);
          TallaTorDockingManager.RemovePanelDivider(divider);
          TallaTorUtil.DisConnectFromParent(divider);
          divider = null;
        }
        m_lsTopDividers.Clear();
      }
      {
        int nCount = m_lsBottomDividers.Count;
        for (i = nCount - 1; i >= 0; i--)
        {
          FlexSplitter divider = m_lsBottomDividers[i];
          divider.DisconnectFrom(this);
          TallaTorDockingManager.RemovePanelDivider(divider);
          TallaTorUtil.DisConnectFromParent(divider);
          divider = null;
        }
        m_lsBottomDividers.Clear();
      }

    }
    #endregion
    #region -- Moving/ Resizing algorithms--
    /// <summary>
    /// The object may be another part of this panel.
    /// </summary>
    internal virtual void SaveStartInformation()
    {
      
      // For a tab page, the drag origin is the undocked panel placed under the cursor at the point
      // where the tab was grabbed. Half the tab height is added to both the origin offset and the
      // cursor, so they stay in step. For example, with the tab at (100,50), the mouse at (30,8)
      // within it and a tab height of 20, the origin is (70,32).
      if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
      {
        if ((m_Tab != null) && (m_Tab.Parent != null))
        {
          LeftButtonDownPanelSize = new Size(UndockedWidth, UndockedHeight);
          System.Windows.Point rcTabBounds = TallaTorUtil.ConvertPointToScreenCoord(m_Tab, new Point(0, 0));
          System.Windows.Point ptTopLeft = Mouse.GetPosition(m_Tab);
          ptTopLeft.Y += m_Tab.Height / 2.0;
          m_ptLeftButtonDownPanelPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rcTabBounds);
          m_ptLeftButtonDownPanelPosAtMDIFrame.X -= ptTopLeft.X;
          m_ptLeftButtonDownPanelPosAtMDIFrame.Y -= ptTopLeft.Y;
          System.Windows.Point pt = TallaTorUtil.GetMousePosAtMDIFrame();
          pt.Y += m_Tab.Height / 2.0;
          PreCursorPosAtMDIFrame = LeftButtonDownCursorPosAtMDIFrame = pt;

        }
        return;
      }
      //we donot use GetWindowRect to get the coordinates of the panel, when we use GetWindowRect, 
      //the 4 points may be negative because when we move the mouse ,we may drag the whole panel away from the FlexDock.
      else if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
      {
        LeftButtonDownPanelSize = new Size(Width, Height);
        LeftButtonDownPanelPosAtMDIFrame = LocationAtMDIFrame;
        return;
      }
      else if ((Parent != null) && (!double.IsNaN(Width)) && (!double.IsNaN(Height)))
      {
        LeftButtonDownPanelSize = new Size(Width, Height);
        Point ptTopLeft = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
        LeftButtonDownPanelPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptTopLeft);
        PreCursorPosAtMDIFrame = LeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
      }
    }
    /// <summary>
    /// All messages are preceded by Preview
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
      base.OnPreviewMouseDown(e);
      // Clicks during animation, or while the panel is detached, do not take focus or change the
      // z-order.
      if ((Parent==null) || IsAnimating || IsAnimatingVirtualPage || IsTranslating)
      {
        return;
      }
      DestroyMouseHoverTimer();
      IsFocused = true;
      TallaTorUtil.BringToFront(this);
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="dc"></param>
    protected sealed override void OnRender(DrawingContext dc)
    {
      // In design mode the base Panel drawing is kept.
      if (DesignMode)//Base class's behavior will work well for design-mode.
      {
        base.OnRender(dc);
        return;
      }
      RenderBackground(dc);
    }
    /// <summary>
    /// 
    /// </summary>
    /// <param name="drawingContext"></param>
    internal void RenderBackground(DrawingContext drawingContext)
    {
      // A rounded rectangle of the panel's size is filled with the active panel colour, using
      // Corner as both radii.
      System.Windows.Media.Geometry pg = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Size(Width, Height)), Corner, Corner);
      System.Windows.Media.SolidColorBrush solid_brush = new System.Windows.Media.SolidColorBrush(SystemManager.FlexColors.PanelActiveColor);
      drawingContext.DrawGeometry(solid_brush, null, pg);
    }

    /// <summary>
    /// Determine whether the point(user mouse clicked) in in FlexPanel? 
    /// </summary>
    /// <param name="ptMousePosAtMDIFrame">mouse position relative to MDIFrame</param>
    /// <returns></returns>
    public virtual bool HitTest(System.Windows.Point ptMousePosAtMDIFrame)
    {
      if (this.Parent == null)
      {
        return false;
      }
      // The bounds come from the frame and not from the layout, because dragging a divider can
      // make the two differ.
      System.Windows.Rect rcPanel = BoundsAtMDIFrame;// my Width and Height might be different with layout since user drag the divider ,the bounds have been changed 
      if (rcPanel.IsEmpty)
      {
        return false;
      }
      return rcPanel.Contains(ptMousePosAtMDIFrame);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <returns></returns>
    internal virtual bool HitTest()
    {
      if (!TallaTorUtil.IsBoundsValid(this))
      {
        return false;
      }
      Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
      return HitTest(ptMousePosAtMDIFrame);
    }
    /// <summary>
    /// Check the current mouse position(hit-testing), do not need user pressing mouse button.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void HitTest(MouseEventArgs e)
    {
      // During a move or resize, or while a button is held, HitResult is left unchanged.
      // OnMouseMove relies on this to keep the same drag going across events.
      if (TallaTorDockingManager.MDIParent.MDIClosing ||  TallaTorDockingManager.MovingControl || TallaTorDockingManager.ResizingControl || LeftButtonDown) { return; }
      // An auto-hidden panel has no resize borders, so only the caption buttons are tested.
      if (AutoHide)
      {
        CAPTION_BUTTONS_ID hitButtonId = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
        Point ptMouseAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
        if (m_CaptionPanel.HitTest(ptMouseAtMDIFrame, ref hitButtonId))
        {
          LastHitButtonID = hitButtonId;

        }
        LastHitButtonID = hitButtonId;
        return;
      }
      double dBorderThickness = BorderThickness;
      // HitResult codes: 10 west, 11 east, 12 north, 15 south, 13 north-west, 14 north-east, 16
      // south-west, 17 south-east, 2 caption text, 0 none.
      HitResult = HitTestValues.HTNOWHERE;

      Point ptCursor = e.GetPosition(this);
      // The edge bands leave out the corner squares, which are 2×thickness on each side. For
      // example, with thickness 4 and height 200, the west band covers x 0–4 and y 8–192.
      Rect rcW = new Rect(0, dBorderThickness * 2, dBorderThickness, Height - 4 * dBorderThickness);
      if (rcW.Contains(ptCursor))
      {

        HitResult = HitTestValues.HTLEFT;
        // The zone is still recorded when resizing is not allowed. Only the cursor shows that
        // resizing is off.
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeWE;
        }
        return;
      }
      Rect rcI = new Rect(Width - dBorderThickness,
                                       dBorderThickness * 2,
                                       dBorderThickness,
                                       Height - 4 * dBorderThickness);
      if (rcI.Contains(ptCursor))
      {

        HitResult = HitTestValues.HTRIGHT;

        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeWE;
        }
        return;
      }
      Rect rcN = new Rect(dBorderThickness * 2, 0, Width - 4 * dBorderThickness, dBorderThickness);
      if (rcN.Contains(ptCursor))
      {

        HitResult = HitTestValues.HTTOP;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNS;
        }
        return;
      }
      Rect rcS = new Rect(dBorderThickness * 2,
                                       Height - dBorderThickness,
                                       Width - 4 * dBorderThickness,
                                       dBorderThickness);
      if (rcS.Contains(ptCursor))
      {

        HitResult = HitTestValues.HTBOTTOM;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNS;
        }
        return;
      }

      // Corner squares are tested after the edges. They do not overlap the edge bands, so the
      // order does not change the result.
      Rect rcWN = new Rect(0, 0, dBorderThickness * 2, dBorderThickness * 2);
      if (rcWN.Contains(ptCursor))
      {
        HitResult = HitTestValues.HTTOPLEFT;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNWSE;
        }
        return;
      }
      Rect rcNE = new Rect(Width - dBorderThickness * 2,
                                        0,
                                        dBorderThickness * 2,
                                        dBorderThickness * 2);
      if (rcNE.Contains(ptCursor))
      {
        HitResult = HitTestValues.HTTOPRIGHT;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNESW;
        }
        return;
      }

      Rect rcWS = new Rect(0,
                                       Height - dBorderThickness * 2,
                                       dBorderThickness * 2,
                                       dBorderThickness * 2);
      if (rcWS.Contains(ptCursor))
      {
        HitResult = HitTestValues.HTBOTTOMLEFT;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNESW;
        }
        return;
      }

      Rect rcSE = new Rect(Width - dBorderThickness * 2,
                                     Height - dBorderThickness * 2,
                                     dBorderThickness * 2,
                                     dBorderThickness * 2);
      if (rcSE.Contains(ptCursor))
      {
        HitResult = HitTestValues.HTBOTTOMRIGHT;
        if (!DoesAllowResize())
        {
          Cursor = Cursors.Arrow;
        }
        else
        {
          Cursor = Cursors.SizeNWSE;
        }
        return;
      }
      // Caption buttons leave HitResult at 0, so only the caption text starts a move.
      if (HitTestCaption(e))
      {
        return;
      }
      Cursor = Cursors.Arrow;
    }

    protected virtual bool HitTestCaption(MouseEventArgs e)
    {
      CAPTION_BUTTONS_ID hitButtonId = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
      Point ptMouseAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
      if (m_CaptionPanel.HitTest(ptMouseAtMDIFrame, ref hitButtonId))
      {
        // The last hit button is kept even when it is NONE, so stale hover state gets cleared.
        LastHitButtonID = hitButtonId;//save button hit result for further use
        if (LastHitButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
        {
          if (m_CaptionPanel.HitTestCaptionTextPanel(e))
          {
            Cursor = Cursors.SizeAll;

            HitResult = HitTestValues.HTCAPTION;
          }
          else
          {
            Cursor = Cursors.Arrow;
            HitResult = HitTestValues.HTNOWHERE;
          }
        }
        else
        {
          Cursor = Cursors.Arrow;
        }
        return true;
      }
      LastHitButtonID = hitButtonId;
      return false;
    }

    /// <summary>
    /// Called before the MouseMove event occurs. so all MouseMove are preceeded by PreviewMouseMove
    /// </summary>
    /// <param name="e"></param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      // While animating, mouse moves are passed on to the base class unless a move is already
      // under way.
      if ((DesignMode) || (e.Handled) || (((IsAnimating) || (IsAnimatingVirtualPage) || (IsTranslating)) && (!DuringMoving)))
      {
        base.OnMouseMove(e);
        return;
      }
      HitTest(e);
      if (HitResult == HitTestValues.HTCAPTION)
      {
        //can user move the panel ? may be user had disabled moving
        if (CanMove(e))
        {
          MovingPanel(e);
          e.Handled = true;
        }
      }
      else if (((TallaTorDockingManager.ResizingControl) || (ResizeMode)))
      {
        if((LeftButtonDown))
        {
          ResizingPanel(e);
          e.Handled = true;
        }
      }
      
      base.OnMouseMove(e);
    }
    #endregion
  }
}
