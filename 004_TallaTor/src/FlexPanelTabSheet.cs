/*
 * Implements a docking panel that hosts several FlexPanel pages behind a strip of tabs and shows
 * the selected page's Content and accessories inside its own frame. Pages arrive through AddPage
 * or InsertPage. These either call DoAddPage/DoInsertPage at once, or queue an AddPageInfo in
 * m_lsAddingPages and start a worker thread that waits on animation and layout events before
 * dispatching the real insertion to the UI dispatcher. Selection changes take the same
 * thread-then-dispatcher route, so SelectedIndex reads back the old value until DoSetSelectedIndex
 * runs. Page order, selection and shared geometry are mirrored into a PSSettings record whose CIDs
 * and VID arrays the setters walk to push changes down to each listed page. When fewer than two
 * pages remain, RemovePage, ShowPanel and DragOutPage dissolve the sheet back into ordinary panels
 * through RestoreToPanels.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;

namespace TallaTor
{
    /// <summary>
    /// Marks the sheet as an item offered in the designer's toolbox.
    /// </summary>
    [ToolboxItemAttribute(true)]
    [Microsoft.Windows.Design.ToolboxBrowsableAttribute(true)]
    public class FlexPanelTabSheet : FlexPanel
    {
        /// <summary>
        /// Signature of SelectedIndexChanged, which DoSetSelectedIndex raises after the new page's
        /// content is in place, passing the old and new indexes.
        /// </summary>
        public delegate void SelectedIndexChangedEventhandler(object sender, SelectedIndexChangedEventArgs e);

        /// <summary>
        /// Tab strip shown along the bottom of the sheet. It is a child only while the sheet is not
        /// auto-hidden (see UpdateTabsPanel), and it holds at most VisibleTabCount tabs plus its
        /// own buttons.
        /// </summary>
        private PanelTabsPanel m_TabsPanel;

        /// <summary>
        /// Drop-down list of the pages with visible tabs. ShowPanelsList fills it and
        /// ClosePanelsList empties it, so a non-empty item list is taken to mean the menu is open.
        /// </summary>
        private FlexDropDownMenu m_DropDownPanelsListMenu;

        /// <summary>
        /// Page whose tab was under the mouse at the last left-button press. OnMouseMove uses it to
        /// reorder or drag out that page, and it is cleared once a drag-out starts or the button is
        /// released.
        /// </summary>
        private FlexPanel m_HitPanelWhenLButtonDown;

        protected bool m_bDisablePageCloseButton;

        /// <summary>
        /// Pages accepted by AddPage or InsertPage but not yet added by DoAddPage or DoInsertPage.
        /// Worker threads read and remove entries, so most accesses take a lock on this list. An
        /// entry is queued only after its page's AnimatePanel has been checked for null, which lets
        /// the workers read its events directly.
        /// </summary>
        private List<AddPageInfo> m_lsAddingPages = new List<AddPageInfo>();

        /// <summary>
        /// Fully added pages in tab order; SelectedIndex, GetPage and the tab-strip code all index
        /// into this list. Changes raise CollectionChanged, which Initialize wires to refresh the
        /// drop-down button.
        /// </summary>
        protected FlexCollection<FlexPanel> m_lsTabPages = new FlexCollection<FlexPanel>();

        /// <summary>
        /// IDs of pages that stay in m_lsTabPages but whose tabs are hidden through
        /// SetTabsAttribute. Tab layout, rotation, the drop-down list and selection skip these
        /// pages.
        /// </summary>
        protected FlexCollection<long> m_lsInvisibleTabPages = new FlexCollection<long>();

        /// <summary>
        /// Index into m_lsTabPages of the page whose content the sheet currently shows, or -1 when
        /// none. Removal, insertion, swap code and DoSetSelectedIndex write it directly; the
        /// SelectedIndex setter does not.
        /// </summary>
        protected int m_nSelectedTabIndex = -1;

        /// <summary>
        /// Initialised to true and exposed read-only through AllowChangeChild.
        /// </summary>
        protected bool m_bAllowChangeChild = true;

        /// <summary>
        /// When false, dragging a tab away from the strip no longer detaches its page (see
        /// OnMouseMove).
        /// </summary>
        private bool m_bSplitable = true;

        /// <summary>
        /// Re-entrancy flag for LoadVisiblePages: a nested call while it is set returns at once.
        /// </summary>
        private bool m_bDuringLoadVisiblePages = false;

        /// <summary>
        /// Designer and XAML constructor: marks the panel as a tab sheet and builds the tab strip
        /// and drop-down menu, but adds no pages.
        /// </summary>
        public FlexPanelTabSheet()
            : base()
        {
            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET;

            Initialize();
        }

        /// <summary>
        /// Wraps an existing panel as the first page of a new sheet. In design mode the constructor
        /// returns before anything is built, so none of the steps below run.
        /// </summary>
        internal FlexPanelTabSheet(FlexPanel firstChildPage)
            : base()
        {
            if (DesignMode)
            {
                return;
            }

            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET;

            Initialize();

            // The sheet first takes the page's placement and its slot in any virtual sheet, so it
            // appears where the page was.
            CopyInformationFromPanel(firstChildPage);

            // ForcedActiveControl names the page only while the sheet is put in front of it in the
            // docking manager's order, and is cleared right after.
            TallaTorDockingManager.ForcedActiveControl = firstChildPage;
            TallaTorDockingManager.InsertPanelAtFrontOf(firstChildPage, this, true);
            TallaTorDockingManager.ForcedActiveControl = null;

            // Forced add with bUsingFirstChildInfo false. The guard checks in AddPage are skipped,
            // and the page inherits the sheet's dock side and auto-hide. Because TabCount is still
            // 0, the add runs synchronously through DoAddPage.
            AddPage(firstChildPage, true, false, true);
        }

        /// <summary>
        /// Builds a sheet from two panels at once. The whole add runs synchronously in the
        /// two-panel AddPage overload, with no animation thread.
        /// </summary>
        internal FlexPanelTabSheet(FlexPanel firstChildPage, FlexPanel secondChildPage)
            : base()
        {
            if (DesignMode)
            {
                return;
            }

            PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET;

            Initialize();

            // Puts the sheet in front of the first panel in the docking order before both panels
            // become pages.
            TallaTorDockingManager.InsertPanelAtFrontOf(firstChildPage, this, true);

            AddPage(firstChildPage, secondChildPage);
        }

        /// <summary>
        /// Static constructor: points WPF's default style lookup at this type so the style keyed by
        /// FlexPanelTabSheet applies, and makes instances focusable by default.
        /// </summary>
        static FlexPanelTabSheet()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexPanelTabSheet),
                                                     new FrameworkPropertyMetadata(typeof(FlexPanelTabSheet)));

            FocusableProperty.OverrideMetadata(typeof(FlexPanelTabSheet),
                                               new UIPropertyMetadata(true));
        }
        /// <summary>
        /// Lays out the tabs again after the base resize handling. This is skipped in the designer
        /// and while the sheet is closing.
        /// </summary>
        protected override void FlexPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DesignMode || Closing)
            {
                return;
            }

            base.FlexPanel_SizeChanged(sender, e);

            LayoutChildren();
        }        
        

        /// <summary>
        /// Puts the tab strip and caption into the visual children once the element is initialised.
        /// UpdateTabsPanel does nothing while the sheet has no parent, so OnVisualParentChanged
        /// repeats it later.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            UpdateTabsPanel();

            if (m_CaptionPanel.Parent == null)
            {
                Children.Add(m_CaptionPanel);
            }

            base.OnInitialized(e);
        }

        /// <summary>
        /// Creates the parts shared by both constructors. Title is set to null so the Title getter
        /// falls back to the selected page's title.
        /// </summary>
        protected virtual void Initialize()
        {
            // The handler is hooked before m_TabsPanel exists, which is why
            // TabPages_CollectionChanged checks it for null.
            m_lsTabPages.CollectionChanged += TabPages_CollectionChanged;

            if (!DesignMode && ToolTipControl == null)
            {
                ToolTipControl = new FlexToolTip();
                ToolTipControl.Arrow = true;
            }

            m_TabsPanel = new PanelTabsPanel();
            m_TabsPanel.ParentSheet = this;

            Title = null;

            m_DropDownPanelsListMenu = new FlexDropDownMenu();
            m_DropDownPanelsListMenu.Closed += DropDownPanelsListMenu_Closed;
            m_DropDownPanelsListMenu.DescendantItemClicked += DropDownPanelsListMenu_DescendantItemClicked;
        }

        /// <summary>
        /// Resets the sheet for reuse. Accessories go back to the selected page before
        /// m_nSelectedTabIndex is cleared, because SelectedTab is read through that index and would
        /// be null afterwards.
        /// </summary>
        internal override void Reinitialize()
        {
            RestoreSelectedPageOwnedAccessories(SelectedTab);

            // Pending adds are dropped under the list lock, so a worker thread finishing at the
            // same moment finds no entry and returns without dispatching.
            lock (m_lsAddingPages)
                m_lsAddingPages.Clear();

            HitPanelWhenLButtonDown = null;

            m_nSelectedTabIndex = -1;

            Closing = false;

            m_lsTabPages.Clear();

            base.Reinitialize();
        }

        /// <summary>
        /// Any change to the page list refreshes the drop-down button, whose need depends on how
        /// many tabs fit; see ShowDropDownButton.
        /// </summary>
        protected void TabPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_TabsPanel != null)
            {
                m_TabsPanel.UpdateDropDownButton();
            }
        }
        /// <summary>
        /// Click handler hooked to the strip's drop-down button in OnVisualParentChanged.
        /// </summary>
        protected void DropDownButton_Click(object sender, EventArgs e)
        {
            ShowPanelsList();
        }

        /// <summary>
        /// Toggles the list of pages: a menu that already has items is closed instead of rebuilt.
        /// Otherwise one checkable item is built for each page with a visible tab. Each item
        /// carries the page ID in Tag, so the click handler can find the page even if indexes have
        /// changed.
        /// </summary>
        protected virtual void ShowPanelsList()
        {
            if (m_TabsPanel == null || DropDownPanelsListMenu.Items.Count() > 0)
            {
                DropDownPanelsListMenu.Close(true);
                return;
            }

            MDICaptionButton btn = m_TabsPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (btn != null)
            {
                int nTabPanelCount = m_lsTabPages.Count();
                for (int i = 0; i < nTabPanelCount; i++)
                {
                    FlexPanel pg = m_lsTabPages[i];

                    if (m_lsInvisibleTabPages.Contains(pg.ID))
                    {
                        continue;
                    }

                    FlexMenuItem mi = new FlexMenuItem();
                    mi.Text = pg.Title;
                    mi.Tag = pg.ID;
                    mi.Icon = pg.Icon;
                    mi.IsCheckable = true;
                    // The check mark compares SelectedIndex with the list index i, which is the
                    // page's tab index because hidden pages are skipped rather than removed.
                    mi.Checked = SelectedIndex == i;

                    DropDownPanelsListMenu.Items.Add(mi);
                }

                // The menu opens under the button: its location is the button's bottom-left corner
                // in MDI frame coordinates, and the button and the menu are linked to each other
                // through AssociatedElement.
                btn.Decorator.AssociatedElement = btn;

                Rect rcButton = btn.BoundsAtMDIFrame;
                Point pt = rcButton.BottomLeft;
                btn.AssociatedElement = DropDownPanelsListMenu;
                DropDownPanelsListMenu.PosToOwner = Position.BOTTOM;
                DropDownPanelsListMenu.AssociatedElement = btn;
                DropDownPanelsListMenu.Location = pt;
                DropDownPanelsListMenu.Show();

                btn.Decorator.Show();
            }
        }

        /// <summary>
        /// Runs whenever the menu closes, including closes from ShowPanelsList and from the
        /// item-click handler.
        /// </summary>
        protected void DropDownPanelsListMenu_Closed(object sender, EventArgs e)
        {
            ClosePanelsList();
        }

        /// <summary>
        /// Empties the menu so the next drop-down click rebuilds it. It also clears the last hit
        /// caption button and unlinks the drop-down button from the menu before repainting it.
        /// </summary>
        internal void ClosePanelsList()
        {
            LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            DropDownPanelsListMenu.Items.Clear();

            MDICaptionButton btn = m_TabsPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (btn != null)
            {
                btn.AssociatedElement = null;
                btn.Refresh();
            }
        }
        /// <summary>
        /// Tears the sheet down for good. Threads are released first, and the selected page's
        /// Content is returned to it before CleanUp clears the page list.
        /// </summary>
        internal override void Destroy()
        {
            ReleaseAllThreads();

            FlexPanel selectedPage = SelectedTab;
            if (selectedPage != null && Content != null)
            {
                List<UIElement> pageChildren = new List<UIElement>();
                pageChildren.Add(Content);

                RemoveChildren(pageChildren);
                selectedPage.AddChildren(pageChildren);
            }

            // Set before the accessories are removed; DoAddPage, DoInsertPage and LayoutChildren
            // return early while it is set.
            FlexDisposing = true;

            m_CaptionPanel.RemoveAllAccessories();
            m_BottomPanel.RemoveAllAccessories();
            m_LeftPanel.RemoveAllAccessories();
            m_RightPanel.RemoveAllAccessories();

            CleanUp();

            // bRemoved decides whether the sheet's persisted records go too. It is false when the
            // lookup by this ID finds a panel, or when the sheet is temporary and its layout is
            // persistent; in both cases the stored settings outlive this instance.
            FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, ID);
            bool bInTabSheet = panel == null ? false : true;
            bool bRemoved = (Temporary && ResourcesManager.IsObjectLayoutPersistent(ID)) || bInTabSheet ? false : true;
            // A sheet that is a page of a virtual sheet also leaves that virtual sheet. Its ID is
            // removed from the parent's stored page list and from the history only when the
            // records are being dropped.
            if (PageOfVirtualSheet)
            {
                if (bRemoved)
                {
                    PSettings settings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(
                                                                              ParentTabSheetID,
                                                                              ref settings))
                    {
                        PSSettings tabSheetSettings = settings as PSSettings;
                        tabSheetSettings.RemoveChildPageID(ID);
                    }

                    TallaTorDockingManager.RemoveHistoricalPanelSheetPageID(-1, ID);
                }

                VirtualPanelSheet virtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                if (virtualSheet != null)
                {
                    virtualSheet.RemovePage(this, true);
                }
            }

            // Settings and historical order entries are dropped only when fewer than two
            // historical page IDs remain, so a sheet that had two or more pages keeps its record.
            if (bRemoved)
            {
                if (PanelSettings == null ||
                    PanelSettings.HistoricalPagesID.Length < 2)
                {
                    TallaTorDockingManager.RemovePanelSettingByID(ID);
                    TallaTorDockingManager.RemoveHistoricalDockedPanelOrderByIDs(ID);
                }
            }

            // The sheet is removed from the docking manager, then from the MDI parent. The final
            // SaveSettings(false) returns early unless the first layout is done.
            TallaTorDockingManager.RemovePanel(this, bRemoved);

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            SaveSettings(false);
        }
        /// <summary>
        /// Clears the page list and the selection after the base clean-up. Callers that still need
        /// the pages must copy them first, as MergeTabSheet does with GetTabPages.
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();

            TabPages.Clear();

            m_nSelectedTabIndex = -1;
        }

        /// <summary>
        /// Gives the sheet's hosted Content and accessories back to a page, but only when it is the
        /// selected one, because only that page's content lives in the sheet.
        /// </summary>
        internal void ReturnMyChildren(FlexPanel childPanel)
        {
            if (childPanel == SelectedTab)
            {
                List<UIElement> lsRemovedChildren = new List<UIElement>();
                if (Content != null)
                {
                    lsRemovedChildren.Add(Content);
                }
                RemoveChildren(lsRemovedChildren);
                
                RestoreSelectedPageOwnedAccessories(childPanel);

                childPanel.AddChildren(lsRemovedChildren);
            }
        }

        /// <summary>
        /// Closes the page at nIndex and removes its tab through the docking manager. For an
        /// out-of-range index GetPage returns null and nothing happens.
        /// </summary>
        public void ClosePage(int nIndex)
        {
            FlexPanel pg = GetPage(nIndex);
            if (pg == null)
            {
                return;
            }
            
            pg.Close();
            TallaTorDockingManager.RemovePanelTab(pg, false);
        }

        /// <summary>
        /// A tab that is not found gives index -1, which the int overload ignores.
        /// </summary>
        internal void ClosePage(PanelTab tab)
        {
            int nIndex = GetPageIndex(tab);
            ClosePage(nIndex);
        }
        
        /// <summary>
        /// After the base copy, the sheet takes the panel's place in a virtual sheet. The sheet is
        /// inserted at the panel's index, then the panel and its ID are removed there, so the
        /// virtual sheet's order is kept. A floating sheet then moves to its stored undocked
        /// rectangle if the panel had been laid out.
        /// </summary>
        internal override void CopyInformationFromPanel(FlexPanel panel)
        {
            base.CopyInformationFromPanel(panel);

            if (PageOfVirtualSheet)
            {
                FlexPanel parentVirtualSheet = TallaTorDockingManager.GetPanelByID(panel.ParentVirtualSheetID);
                if (parentVirtualSheet != null &&
                    parentVirtualSheet is VirtualPanelSheet)
                {
                    VirtualPanelSheet virtualSheet = parentVirtualSheet as VirtualPanelSheet;
                    
                    int nIndex = virtualSheet.GetPageIndex(panel);

                    virtualSheet.InsertPage(nIndex, this, true, false, true);

                    virtualSheet.RemovePage(panel, true);

                    virtualSheet.PanelSettings.RemoveChildPageID(panel.ID);
                }
            }

            if (panel.FirstLayoutDone && FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                SetBoundsAtMDIFrameCoord(new Rect(PanelLocation_UnDockedAtMDIFrame.X,
                                                  PanelLocation_UnDockedAtMDIFrame.Y,
                                                  UndockedWidth,
                                                  UndockedHeight));
            }
        }

        /// <summary>
        /// Absorbs another sheet with the same ID, as Load does when it finds a duplicate. Tool
        /// strips, auto-hide, first-layout state and bounds come over first. The other sheet is
        /// then destroyed, and its pages, both added and pending, are added here.
        /// </summary>
        internal void MergeTabSheet(FlexPanelTabSheet tabSheet)
        {
            List<VirtualToolStrip> lsVirtualToolStrips = new List<VirtualToolStrip>();
            tabSheet.GetVirtualToolStrips(lsVirtualToolStrips);
            foreach (VirtualToolStrip vts in lsVirtualToolStrips)
            {
                // Tool strips are re-owned by this sheet's ID before being added.
                vts.OriginalParentID = ID;
                AddVirtualToolStrip(vts);
            }

            // Auto-hide stored for this sheet's ID overrides the other sheet's live value.
            bool bAutoHide = tabSheet.AutoHide;
            PSettings settings = null;
            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref settings))
            {
                bAutoHide = settings.AH;
            }
            AutoHide = bAutoHide;

            // Only a sheet that has never been laid out takes over the source's layout state: it
            // joins the MDI parent, is made visible and copies the source's bounds.
            if (!FirstLayoutDone && tabSheet.FirstLayoutDone)
            {
                FirstLayoutDone = tabSheet.FirstLayoutDone;
                if (Parent == null)
                {
                    TallaTorDockingManager.MDIParent.AddChild(this);
                    if (Visibility != Visibility.Visible)
                    {
                        Visibility = Visibility.Visible;
                    }
                }
                SetBounds(tabSheet.Bounds);
            }

            // Counts and the page snapshot are read before tabSheet.Destroy, which clears the
            // source's page list through CleanUp.
            int nCount = tabSheet.TabCount;
            int nAddingPagesCount = tabSheet.AddingPages.Count;
            tabSheet.ReleaseAllThreads();
            // A source with no pages at all is destroyed and nothing else is merged.
            if (nCount == 0 && nAddingPagesCount == 0)
            {
                tabSheet.Destroy();
                tabSheet.NoAnimate = false;
                tabSheet = null;
                return;
            }

            int i = 0;

            TallaTorDockingManager.ForcedActiveControl = tabSheet;

            FlexPanel[] tabPages = tabSheet.GetTabPages();
            AddPageInfo[] additions = null;
            if (nAddingPagesCount > 0)
            {
                additions = new AddPageInfo[nAddingPagesCount];
                tabSheet.AddingPages.CopyTo(additions);
            }

            // The source's own settings record and order entry are removed unless its layout is
            // persistent.
            if (!ResourcesManager.IsObjectLayoutPersistent(tabSheet.ID))
            {
                TallaTorDockingManager.RemovePanelSettingByID(tabSheet.ID);
                TallaTorDockingManager.MDIParent.Settings.RemovePanelIDFromOrderList(tabSheet.ID);
            }

            int nSelectedIndex = tabSheet.SelectedIndex;
            // The source is destroyed without animation. Its selected index was saved just above
            // so it can be restored here.
            tabSheet.NoAnimate = true;
            tabSheet.Destroy();
            tabSheet = null;

            // NoAnimate is raised around each add so AddPage takes its synchronous branch instead
            // of starting an animation thread.
            for (i = 0; i < nCount; i++)
            {
                FlexPanel fp = tabPages[i];
                NoAnimate = true;
                AddPage(fp, true, false, true);
                NoAnimate = false;
            }
            // Pending entries of the source are replayed directly. An m_nInsertIndex of -1 marks
            // an append made by AddPage; any other value marks an insert made by InsertPage.
            for (i = 0; i < nAddingPagesCount; i++)
            {
                AddPageInfo apInfo = additions[i];
                NoAnimate = true;
                if (apInfo.m_nInsertIndex == -1)
                {
                    DoAddPage(apInfo);
                }
                else
                {
                    DoInsertPage(apInfo);
                }
                NoAnimate = false;
            }

            // The source's selection is applied only if nothing is selected yet and the sheet is
            // laid out; SetSelectedIndex then completes asynchronously.
            if (SelectedIndex == -1 && FirstLayoutDone)
            {
                SetSelectedIndex(nSelectedIndex, false);
            }

            TallaTorDockingManager.ForcedActiveControl = null;
        }

        /// <summary>
        /// Removes every page, last first. Open menus are closed and accessories returned before
        /// any content moves. The count is re-read on each pass because RemovePage can dissolve the
        /// sheet and empty the list itself.
        /// </summary>
        internal void RemoveAllPages()
        {
            if (MainMenu != null)
            {
                MainMenu.CloseSubMenu(null);
            }
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.CloseSubPanel(null, false);
            }

            RestoreSelectedPageOwnedAccessories(SelectedTab);

            for (int nCount = TabPages.Count(); nCount > 0; nCount = TabPages.Count())
            {
                FlexPanel pg = TabPages[nCount - 1];
                RemovePage(pg, true);
            }

            m_nSelectedTabIndex = -1;
        }

        /// <summary>
        /// Public removal that also updates stored settings.
        /// </summary>
        public void RemovePage(FlexPanel panel)
        {
            RemovePage(panel, true);
        }

        /// <summary>
        /// Removes one page and its tab. When the page is the selected one, its Content goes back
        /// to it and a neighbour is shown: the previous page if it was last, otherwise the next
        /// one, which slides into the same index once the page is removed. Example: pages A,B,C
        /// with B selected; removing B shows C, and index 1 then names C. Removing a page before
        /// the selected one lowers the index by one.
        /// </summary>
        internal void RemovePage(FlexPanel panel, bool bUpdateSettings)
        {
            TallaTorDockingManager.ForcedActiveControl = panel;

            LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            int nCurrentSelectedIndex = SelectedIndex;
            int nPageIndex = GetPageIndex(panel);
            if (TabPages.Contains(panel))
            {
                if (nPageIndex == nCurrentSelectedIndex)
                {
                    List<UIElement> lsRemovedChildren = new List<UIElement>();
                    if (Content != null)
                    {
                        lsRemovedChildren.Add(Content);
                    }
                    RemoveChildren(lsRemovedChildren);
                    RestoreSelectedPageOwnedAccessories(panel);
                    panel.AddChildren(lsRemovedChildren);

                    if (TabCount > 1)
                    {
                        // Last page removed: the selection steps back one. Otherwise
                        // m_nSelectedTabIndex stays, and it points at the next page once the
                        // removal below shifts the list.
                        if (nPageIndex == TabCount - 1)
                        {
                            FlexPanel newPage = GetPage(nPageIndex - 1);
                            m_nSelectedTabIndex = nPageIndex - 1;
                            AddContentFrom(newPage);
                        }
                        else
                        {
                            FlexPanel newPage = GetPage(nPageIndex + 1);
                            AddContentFrom(newPage);
                        }
                    }
                }
                else if (nPageIndex < nCurrentSelectedIndex)
                {
                    m_nSelectedTabIndex -= 1;
                }

                TabPages.Remove(panel);
            }

            // The tab is removed from the strip even when the page was not found in TabPages.
            RemoveTab(panel.Tab);

            // Tabs are laid out again only when at least two pages remain.
            if (TabCount > 1)
            {
                LayoutChildren();
                if (SelectedTab != null && SelectedTab.Tab != null)
                {
                    SelectedTab.Tab.Refresh();
                }
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            // With one page left, counting pending ones, the sheet turns its remaining page back
            // into an ordinary panel.
            if (TabCount + m_lsAddingPages.Count == 1)
            {
                RestoreToPanels(bUpdateSettings);
            }
        }

        /// <summary>
        /// Dissolves the sheet. Each remaining page, from last to first, becomes a regular panel in
        /// the MDI parent at the sheet's slot in the docking order and takes the sheet's geometry.
        /// Finally the sheet closes itself without animation, leaves the docking manager, and a
        /// full relayout runs.
        /// </summary>
        internal void RestoreToPanels(bool bUpdateSettings)
        {
            SaveStartInformation();

            TallaTorDockingManager.ForcedActiveControl = this;

            RestoreSelectedPageOwnedAccessories(SelectedTab);

            int nCount = TabCount;
            int k = 0;

            // The sheet's position in the docking manager is read once, so each restored page is
            // inserted at the same slot.
            int nIndex = TallaTorDockingManager.GetPanelIndex(this);

            for (k = nCount - 1; k >= 0; k--)
            {
                FlexPanel panel = TabPages[k];
                panel.LeftButtonDownPanelPosAtMDIFrame = LeftButtonDownPanelPosAtMDIFrame;

                TallaTorDockingManager.ForcedActiveControl = panel;

                panel.NoAnimate = true;

                panel.LeftButtonDownPanelPosAtMDIFrame = LeftButtonDownPanelPosAtMDIFrame;

                TallaTorDockingManager.ForcedActiveControl = panel;

                // The page takes the sheet's dock and size data before it is removed. RemovePage
                // then hands back its content if it was selected, and bUpdateSettings is passed
                // through to decide whether stored records change.
                panel.CopyInformationFromPanel(this);

                RemovePage(panel, bUpdateSettings);

                // The page turns into a regular panel and is shown in the MDI parent.
                panel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;

                TallaTorDockingManager.MDIParent.AddChild(panel);

                if (panel.Visibility != Visibility.Visible)
                {
                    panel.Visibility = Visibility.Visible;
                }

                panel.NoAnimate = false;

                // A floating sheet passes its undocked location and current size. A docked one
                // passes its location, size and docked width and height.
                if (FlexDock == FLEX_DOCKING_ALIGN.NONE)
                {
                    panel.PanelLocation_UnDockedAtMDIFrame = PanelLocation_UnDockedAtMDIFrame;
                    panel.UndockedWidth = Width;
                    panel.UndockedHeight = Height;
                    panel.SetBoundsAtMDIFrameCoord(new Rect(panel.PanelLocation_UnDockedAtMDIFrame.X,
                                                           panel.PanelLocation_UnDockedAtMDIFrame.Y,
                                                           panel.UndockedWidth,
                                                           panel.UndockedHeight));
                }
                else
                {
                    panel.SetBounds(new Rect(Location.X, Location.Y, Width, Height));
                    panel.DockedWidth = DockedWidth;
                    panel.DockedHeight = DockedHeight;
                }

                panel.UpdateAllSidePanels();

                panel.Refresh();

                TallaTorDockingManager.InsertPanel(nIndex, panel, bUpdateSettings);

                TallaTorUtil.BringToFront(panel);

                // If the sheet was a page of a virtual sheet, the restored page replaces it there,
                // unless the sheet is closing.
                if (PageOfVirtualSheet)
                {
                    VirtualPanelSheet virtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                    if (virtualSheet != null && !Closing)
                    {
                        virtualSheet.Replace(this, panel);
                    }
                }
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            // Close runs without animation. The sheet then leaves the docking manager and all
            // panels are laid out again.
            NoAnimate = true;
            Close();
            NoAnimate = false;

            TallaTorDockingManager.RemovePanel(this, bUpdateSettings);

            TallaTorDockingManager.RecalculateAndRelayoutAll();
        }

        /// <summary>
        /// Swaps the positions of two tab pages in the list, in the tab strip and in the stored
        /// CIDs order, and keeps the selection on the same page. Example with pages A,B,C, panel1 =
        /// C and panel2 = A: removing C and inserting it at 0 gives C,A,B; removing A and inserting
        /// it at 2 gives C,B,A. The other branch does the same with the roles reversed.
        /// </summary>
        public void SwitchPages(FlexPanel panel1, FlexPanel panel2)
        {
            // Both panels must already be tab pages of this sheet; otherwise nothing changes.
            if (panel1.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE ||
               panel2.PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                return;
            }
            if (!m_lsTabPages.Contains(panel1) || !m_lsTabPages.Contains(panel2))
            {
                return;
            }

            int nSelectedIndex = SelectedIndex;
            int nIndex1 = GetPageIndex(panel1);
            int nIndex2 = GetPageIndex(panel2);
            if (nIndex1 > nIndex2)
            {
                m_lsTabPages.Remove(panel1);
                m_lsTabPages.Insert(nIndex2, panel1);

                m_lsTabPages.Remove(panel2);
                m_lsTabPages.Insert(nIndex1, panel2);
            }
            else
            {
                m_lsTabPages.Remove(panel2);
                m_lsTabPages.Insert(nIndex1, panel2);

                m_lsTabPages.Remove(panel1);
                m_lsTabPages.Insert(nIndex2, panel1);
            }

            m_TabsPanel.SwitchTabs(panel1.Tab, panel2.Tab);

            // PanelSettings is read as a PSSettings here. The IDs are swapped in CIDs only when
            // both are present there, using the same remove-and-insert order as above.
            PSSettings settings = PanelSettings as PSSettings;
            long nPanel1ID = panel1.ID;
            long nPanel2ID = panel2.ID;
            int nPanel1SerialID = Array.IndexOf(settings.CIDs, nPanel1ID);
            int nPanel2SerialID = Array.IndexOf(settings.CIDs, nPanel2ID);
            if (nPanel1SerialID != -1 && nPanel2SerialID != -1)
            {
                if (nPanel1SerialID > nPanel2SerialID)
                {
                    settings.RemoveChildPageID(nPanel1ID);
                    settings.InsertChildPageIDAt(nPanel2SerialID, nPanel1ID);

                    settings.RemoveChildPageID(nPanel2ID);
                    settings.InsertChildPageIDAt(nPanel1SerialID, nPanel2ID);
                }
                else
                {
                    settings.RemoveChildPageID(nPanel2ID);
                    settings.InsertChildPageIDAt(nPanel1SerialID, nPanel2ID);

                    settings.RemoveChildPageID(nPanel1ID);
                    settings.InsertChildPageIDAt(nPanel2SerialID, nPanel1ID);
                }
            }

            // The selected page keeps its selection: if it was one of the swapped pages, the index
            // follows it; otherwise the old index stays.
            if (nSelectedIndex == nIndex1)
            {
                m_nSelectedTabIndex = nIndex2;
            }
            else if (nSelectedIndex == nIndex2)
            {
                m_nSelectedTabIndex = nIndex1;
            }
            else
            {
                m_nSelectedTabIndex = nSelectedIndex;
            }

            // The historical page order is merged with the new arrangement.
            UpdateHistoricalPagesID();
        }

        /// <summary>
        /// Public add: runs the placement checks and updates stored settings.
        /// </summary>
        public void AddPage(FlexPanel panel, bool bUsingFirstChildInfo)
        {
            AddPage(panel, false, bUsingFirstChildInfo, true);
        }
        /// <summary>
        /// Validates a page, then either adds it at once through DoAddPage or queues it and starts
        /// an animation toward the sheet. bForced skips the settings checks, bUsingFirstChildInfo
        /// lets a first page give its own placement to the sheet, and bUpdateSettings is carried to
        /// DoAddPage.
        /// </summary>
        internal void AddPage(FlexPanel panel,
                              bool bForced,
                              bool bUsingFirstChildInfo,
                              bool bUpdateSettings)
        {
            if (panel == null || panel.Discarded)
            {
                return;
            }

            // Unless forced, the page is refused when the docking manager already reports this
            // sheet as its parent. It is also refused when its loaded settings say it is hidden,
            // belongs to another sheet, or is not stored as a tab page.
            if (!bForced)
            {
                PSettings setting = null;
                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref setting);
                FlexPanelTabSheet tabSheet = TallaTorDockingManager.GetParentPanelTabSheet(panel);
                if ((tabSheet != null && tabSheet.ID == ID)                                                              ||
                    (setting != null &&
                     setting.Loaded &&
                     (setting.Hidden ||
                      setting.PID != ID ||
                      setting.Style != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)))
                {
                    return;
                }
            }

            // Duplicates are refused whether the page is already added or still pending.
            if (TabPages.Find(delegate(FlexPanel FoundPanel)
            {
                return FoundPanel == panel;
            }) != null ||
                m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo)
                {
                    return FoundInfo.m_Page == panel;
                }) != null)
            {
                return;
            }

            // InsertIntoListBasedonLastRunOrder is called with the historical docked panel order
            // before the page changes style.
            long[] lastRunOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(lastRunOrder, bUpdateSettings);

            panel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;

            // Every page except a first page that lends its own info takes the sheet's dock side
            // and auto-hide. Values stored in this sheet's settings win over its live ones.
            if (TabCount >= 1 || !bUsingFirstChildInfo)
            {
                FLEX_DOCKING_ALIGN nFlexDock = base.FlexDock;
                bool bAutoHide = base.AutoHide;
                PSettings settings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref settings))
                {
                    bAutoHide = settings.AH;
                    nFlexDock = settings.Dock;
                }

                panel.FlexDock = nFlexDock;
                panel.AutoHide = bAutoHide;
            }

            // AddInsertPageEvent is reset here and set again by DoAddPage.
            // SetSelectedIndexThreadProc waits on it, so a selection change cannot run before this
            // add.
            AddPageInfo info = new AddPageInfo();
            panel.AddInsertPageEvent.Reset();
            info.m_nInsertIndex = -1;
            info.m_Page = panel;
            info.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            info.m_bUpdateSettings = bUpdateSettings;
            info.m_Thread = null;

            // The add is synchronous when the MDI window has no source yet, when animation is off,
            // when the page has no AnimatePanel, or when the sheet has no pages yet.
            if (!TallaTorDockingManager.MDIParent.SourceInitialized ||
                NoAnimate ||
                panel.AnimatePanel == null ||
                TabCount == 0)
            {
                DoAddPage(info);
                return;
            }

            // The animation's target rectangle is where the page will appear. For an auto-hidden
            // sheet it is the auto-hidden tab item slot just outside the client area on the docked
            // side; otherwise it is the sheet's own bounds, or a fallback from its docked or
            // undocked geometry.
            Rect rect = Rect.Empty;

            if (AutoHide)
            {
                Rect rcClient = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    rcClient = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                }
                // TOP and BOTTOM use the item size as is; LEFT and RIGHT swap width and height.
                // Example for LEFT with a 100x20 item: a slot 20 wide and 100 high whose right
                // edge is the client area's left edge.
                switch (Dock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        rect = new Rect(rcClient.Left,
                                        rcClient.Top - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        rect = new Rect(rcClient.Left,
                                        rcClient.Bottom,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        rect = new Rect(rcClient.Left - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        rcClient.Top,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        rect = new Rect(rcClient.Right,
                                        rcClient.Top,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                        break;
                }
            }
            else
            {
                rect = BoundsAtMDIFrame;
                // Invalid or empty bounds fall back to the docked rectangle computed by the
                // docking manager, or to the stored undocked location and size when both are
                // valid.
                if (MathUtil.MyUtil.IsRectInvalid(rect) || rect.IsEmpty)
                {
                    if (IsDocked())
                    {
                        rect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, false);
                    }
                    else if (!MathUtil.MyUtil.IsPointInvalid(PanelLocation_UnDockedAtMDIFrame) &&
                             !(double.IsNaN(UndockedWidth) || double.IsNaN(UndockedHeight)))
                    {
                        rect = new Rect(PanelLocation_UnDockedAtMDIFrame, new Size(UndockedWidth, UndockedHeight));
                    }
                }
            }
            // WPF's Rect.IsEmpty is true only for Rect.Empty, so this catches the cases where no
            // rectangle was computed, such as a dock value outside the four sides. The page is
            // then added at once.
            if (rect.IsEmpty)
            {
                DoAddPage(info);
                return;
            }

            // From here the add is asynchronous. The entry is queued under the lock, and the
            // thread is recorded in m_lsThreads, from which the thread removes itself when its
            // wait ends.
            lock (m_lsAddingPages)
                m_lsAddingPages.Add(info);

            Thread t = new Thread(AddPageThreadProc);
            info.m_Thread = t;
            m_lsThreads.Add(t);

            Rect rcDestination = Rect.Empty;

            // The animation starts from a small rectangle. For a page laid out before, this is a
            // box of MinimizedDocumentBarSize centred on the target; with target 0,0,400,300 and a
            // 160x24 bar, left = (0+400-160)/2 = 120 and top = (0+300-24)/2 = 138. A page never
            // laid out starts at the system button's top-left, clamped to at least 0, with the
            // minimum document size.
            if (panel.FirstLayoutDone)
            {
                double left = (rect.Left + rect.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
                double top = (rect.Top + rect.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
                rcDestination = new Rect(left,
                                         top,
                                         SystemManager.FlexParameters.MinimizedDocumentBarSize.Width,
                                         SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            }
            else
            {
                MDICaptionButton btn = TallaTorDockingManager.MDIParent.SystemButton;
                Rect btnRcbtn = btn.BoundsAtMDIFrame;

                rcDestination = new Rect(btnRcbtn.IsEmpty ? 0 : Math.Max(0, btnRcbtn.Left),
                                         btnRcbtn.IsEmpty ? 0 : Math.Max(0, btnRcbtn.Top),
                                         SystemManager.FlexParameters.MinimumDocumentWidth,
                                         SystemManager.FlexParameters.MinimumDocumentHeight);
            }
            // The animation runs only once the sheet itself has been laid out; the thread is
            // started either way.
            if (FirstLayoutDone)
            {
                panel.AnimatePanel.Animated(null, null, rcDestination, rect, true);
            }
            t.Start();
        }
        /// <summary>
        /// Worker body for a queued add. It snapshots all pending entries and builds an event array
        /// with two slots per pending page, its animation event and its first-layout event, plus
        /// the sheet's first-layout event in the last slot; two pending pages give five slots.
        /// After TallaTorUtil.WaitAll returns, it removes itself from m_lsThreads, finds its own
        /// entry and dispatches DoAddPage to the UI thread at Input priority.
        /// </summary>
        internal void AddPageThreadProc()
        {
            // BeginCriticalRegion and EndCriticalRegion tell the runtime host that an abort inside
            // this span could affect other work in the domain; both exits below end the region.
            Thread.BeginCriticalRegion();

            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nCount = aAddingInfos.Length;
            ManualResetEvent[] hs = new ManualResetEvent[nCount * 2 + 1];
            if (nCount > 0)
            {
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    AddPageInfo pageInfo = aAddingInfos[i];
                    FlexPanel panel = pageInfo.m_Page as FlexPanel;

                    hs[i * 2] = panel.AnimatePanel.Event;
                    hs[i * 2 + 1] = panel.FirstLayoutDoneEvent;
                }
            }
            hs[nCount * 2] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(hs);

            Thread thread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }

            // The entry is matched by thread, not by position, because other adds may have
            // completed in the meantime. When no entry matches, the list was already cleared, for
            // instance by Reinitialize, and nothing is dispatched.
            AddPageInfo info;
            lock (m_lsAddingPages)
                info = m_lsAddingPages.Find(delegate(AddPageInfo foundInfo)
                {
                    return foundInfo.m_Thread == thread;
                });
            if (info == null)
            {
                Thread.EndCriticalRegion();
                return;
            }

            // BeginInvoke queues the add on the MDI parent's dispatcher and returns at once, so
            // the worker itself never touches UI elements.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate
                {
                    DoAddPage(this, info);
                }));

            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static entry point used by the dispatched delegate.
        /// </summary>
        internal static void DoAddPage(FlexPanelTabSheet sheet, AddPageInfo info)
        {
            sheet.DoAddPage(info);
        }
        /// <summary>
        /// Performs the actual add on the UI thread, whether called directly or dispatched by a
        /// worker. The pending entry is removed and the page's AddInsertPageEvent is set before the
        /// FlexDisposing check, so threads waiting on them are released even when a disposed sheet
        /// skips the rest.
        /// </summary>
        internal void DoAddPage(AddPageInfo info)
        {
            // Closing is cleared and the sheet's Event is set at the start of each add.
            Closing = false;
            Event.Set();

            FlexPanel panel = (FlexPanel)info.m_Page;

            panel.AddInsertPageEvent.Set();

            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove(info);

            if (FlexDisposing)
            {
                return;
            }

            // Settings are loaded, or created, on demand because the insert position and the
            // page-ID bookkeeping below read them.
            if (PanelSettings == null)
            {
                LoadSettings(true);
            }

            TallaTorDockingManager.ForcedActiveControl = panel;
            bool bAlreadyCopyInformationFromPanel = false;

            // The first page of an empty sheet may lend its placement to the sheet, and the sheet
            // is put in front of it in the docking order. The flag stops the reverse copy further
            // down.
            if (TabCount == 0)
            {
                if (bUsingFirstChildInfo)
                {
                    bAlreadyCopyInformationFromPanel = true;
                    CopyInformationFromPanel(panel);
                }

                TallaTorDockingManager.InsertPanelAtFrontOf(panel, this, info.m_bUpdateSettings);
            }

            PSSettings sheetSettings = PanelSettings as PSSettings;

            // The page goes where the stored page order puts it. FindInsertIndex returns the index
            // of the first added page listed after it, or -1 to append.
            int nSerialInsertIndex = sheetSettings == null ? -1 : FindInsertIndex(panel);
            if (nSerialInsertIndex == -1)
            {
                TabPages.Add(panel);
            }
            else
            {
                TabPages.Insert(nSerialInsertIndex, panel);
            }

            // Pages that did not lend their information to the sheet take the sheet's placement
            // instead.
            if (!bAlreadyCopyInformationFromPanel)
            {
                panel.CopyInformationFromPanel(this);
            }

            if (PanelSettings != null)
            {
                PanelSettings.AddChildPageID(panel.ID);
            }

            // The page leaves any virtual sheet, is marked as this sheet's tab page and is
            // disconnected from its visual parent, so that its content can later be hosted by the
            // sheet.
            panel.RemoveFromParentVirtualSheet();

            panel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            panel.ParentTabSheetID = ID;

            TallaTorUtil.DisConnectFromParent(panel);

            TallaTorDockingManager.ForcedActiveControl = null;

            // The first selection is made only once the sheet is laid out and nothing else is
            // pending: the stored SIndex if set, otherwise the first page. Both paths go through
            // the asynchronous selection thread.
            if (FirstLayoutDone && AddingPages.Count == 0 && SelectedIndex == -1)
            {
                if (sheetSettings != null && sheetSettings.SIndex != -1)
                {
                    SetSelectedIndex(sheetSettings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }

            // History and translation are updated for the new page. A docked, live sheet triggers
            // a full panel relayout, and the tabs are laid out last.
            UpdateHistoricalPagesID();

            ReplaceTranslation(panel);

            if (IsDocked() &&
                TallaTorDockingManager.MDIParent.SourceInitialized &&
                FirstLayoutDone &&
                !FlexDisposing &&
                !Closing)
            {
                TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
            }

            LayoutChildren();
        }

        /// <summary>
        /// Two-panel set-up used by the second constructor; it runs synchronously, with no
        /// animation or queueing. Settings are loaded or created first because both page IDs are
        /// recorded in PanelSettings below.
        /// </summary>
        internal void AddPage(FlexPanel panel1, FlexPanel panel2)
        {
            if (PanelSettings == null)
            {
                LoadSettings(true);
            }

            // The sheet takes panel1's information and saves it with force, before its first
            // layout.
            CopyInformationFromPanel(panel1);
            SaveSettings(true);

            // A floating sheet uses its stored undocked rectangle; a docked one takes panel1's
            // location and size.
            if (FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                SetBoundsAtMDIFrameCoord(new Rect(PanelLocation_UnDockedAtMDIFrame.X,
                                                  PanelLocation_UnDockedAtMDIFrame.Y,
                                                  UndockedWidth,
                                                  UndockedHeight));
            }
            else
            {
                SetBounds(new Rect(panel1.Location.X, panel1.Location.Y, panel1.Width, panel1.Height));
            }

            // When the sheet is a page of a virtual sheet, it takes panel1's slot there.
            if (m_bPageOfVirtualSheet)
            {
                FlexPanel parentVirtualSheet = TallaTorDockingManager.GetPanelByID(panel1.ParentVirtualSheetID);
                if (parentVirtualSheet != null &&
                    parentVirtualSheet is VirtualPanelSheet)
                {
                    VirtualPanelSheet virtualSheet = parentVirtualSheet as VirtualPanelSheet;

                    virtualSheet.Replace(panel1, this);
                }
            }

            TallaTorDockingManager.ForcedActiveControl = panel1;
            // Both pages are appended in order and their IDs recorded; unlike DoAddPage, no stored
            // order is consulted.
            TabPages.Add(panel1);
            TabPages.Add(panel2);

            PanelSettings.AddChildPageID(panel1.ID);
            PanelSettings.AddChildPageID(panel2.ID);

            panel1.RemoveFromParentVirtualSheet();
            panel2.RemoveFromParentVirtualSheet();

            panel1.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            panel1.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(panel1);

            panel2.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            panel2.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(panel2);
            // Only panel2 receives the sheet's information, because the sheet's own came from
            // panel1. No page is selected here, so LayoutChildren returns at its SelectedIndex
            // check.
            panel2.CopyInformationFromPanel(this);
            panel2.SaveSettings(true);

            LayoutChildren();

            TallaTorDockingManager.ForcedActiveControl = null;
        }

        /// <summary>
        /// Public insert at a given index, with placement checks and settings updates.
        /// </summary>
        public void InsertPage(int nIndex,
                               FlexPanel panel,
                               bool bUsingFirstChildInfo)
        {
            InsertPage(nIndex, panel, false, bUsingFirstChildInfo, true);
        }
        /// <summary>
        /// Same flow as the internal AddPage, but the entry carries nIndex so DoInsertPage places
        /// the page there. Here the duplicate check runs before the settings checks, and the
        /// locally captured auto-hide value, not the AutoHide property, chooses the animation
        /// target.
        /// </summary>
        internal void InsertPage(int nIndex,
                                 FlexPanel panel,
                                 bool bForced,
                                 bool bUsingFirstChildInfo,
                                 bool bUpdateSettings)
        {
            if (panel == null || panel.Discarded)
            {
                return;
            }

            if (GetPageIndex(panel) != -1 ||
                m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo)
                {
                    return FoundInfo.m_Page == panel;
                }) != null)
            {
                return;
            }

            if (!bForced)
            {
                PSettings setting = null;
                TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ID, ref setting);
                FlexPanelTabSheet tabSheet = TallaTorDockingManager.GetParentPanelTabSheet(panel);
                if ((tabSheet != null && tabSheet.ID == ID)                                                              ||
                    (setting != null &&
                     setting.Loaded &&
                     (setting.Hidden ||
                      setting.PID != ID ||
                      setting.Style != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)))
                {
                    return;
                }
            }

            if (TabPages.Find(delegate(FlexPanel FoundPanel)
            {
                return FoundPanel == panel;
            }) != null)
            {
                return;
            }

            long[] lastRunOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(lastRunOrder, bUpdateSettings);

            // bAutoHide starts from the base value. It is replaced by the stored value only when
            // the page takes the sheet's settings, and it then decides the animation rectangle
            // below.
            bool bAutoHide = base.AutoHide;
            panel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;

            if (TabCount >= 1 || !bUsingFirstChildInfo)
            {
                FLEX_DOCKING_ALIGN nFlexDock = base.FlexDock;
                PSettings settings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref settings))
                {
                    bAutoHide = settings.AH;
                    nFlexDock = settings.Dock;
                }

                panel.FlexDock = nFlexDock;
                panel.AutoHide = bAutoHide;
            }

            AddPageInfo info = new AddPageInfo();
            panel.AddInsertPageEvent.Reset();
            info.m_nInsertIndex = nIndex;
            info.m_Page = panel;
            info.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            info.m_bUpdateSettings = bUpdateSettings;
            info.m_Thread = null;

            // Same synchronous cases as in AddPage.
            if (!TallaTorDockingManager.MDIParent.SourceInitialized ||
                NoAnimate ||
                TabCount == 0 ||
                panel.AnimatePanel == null)
            {
                DoInsertPage(info);
                return;
            }

            Rect rect = Rect.Empty;

            if (bAutoHide)
            {
                Rect rcClient = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    rcClient = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                }
                switch (Dock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        rect = new Rect(rcClient.Left,
                                        rcClient.Top - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        rect = new Rect(rcClient.Left,
                                        rcClient.Bottom,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height);
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        rect = new Rect(rcClient.Left - SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        rcClient.Top,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        rect = new Rect(rcClient.Right,
                                        rcClient.Top,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                                        SystemManager.FlexParameters.AutoHidenTabItemSize.Width);
                        break;
                }
            }
            else
            {
                rect = BoundsAtMDIFrame;
                if (MathUtil.MyUtil.IsRectInvalid(rect) || rect.IsEmpty)
                {
                    if (IsDocked())
                    {
                        rect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(this, this, false);
                    }
                    else if (!MathUtil.MyUtil.IsPointInvalid(PanelLocation_UnDockedAtMDIFrame) &&
                             !(double.IsNaN(UndockedWidth) || double.IsNaN(UndockedHeight)))
                    {
                        rect = new Rect(PanelLocation_UnDockedAtMDIFrame, new Size(UndockedWidth, UndockedHeight));
                    }
                }
            }
            if (rect.IsEmpty)
            {
                DoInsertPage(info);
                return;
            }

            // Queued with its insert index; InsertPageThreadProc waits, then dispatches
            // DoInsertPage.
            lock (m_lsAddingPages)
                m_lsAddingPages.Add(info);

            Thread t = new Thread(InsertPageThreadProc);
            info.m_Thread = t;
            m_lsThreads.Add(t);

            Rect rcDestination = Rect.Empty;
            if (panel.FirstLayoutDone)
            {
                double left = (rect.Left + rect.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
                double top = (rect.Top + rect.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
                rcDestination = new Rect(left,
                                         top,
                                         SystemManager.FlexParameters.MinimizedDocumentBarSize.Width,
                                         SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            }
            else
            {
                MDICaptionButton btn = TallaTorDockingManager.MDIParent.SystemButton;
                Rect btnRcbtn = btn.BoundsAtMDIFrame;

                rcDestination = new Rect(btnRcbtn.IsEmpty ? 0 : Math.Max(0, btnRcbtn.Left),
                                         btnRcbtn.IsEmpty ? 0 : Math.Max(0, btnRcbtn.Top),
                                         SystemManager.FlexParameters.MinimumDocumentWidth,
                                         SystemManager.FlexParameters.MinimumDocumentHeight);
            }
            if (FirstLayoutDone)
            {
                panel.AnimatePanel.Animated(null, null, rcDestination, rect, true);
            }
            t.Start();
        }
        /// <summary>
        /// Worker for a queued insert. It waits and matches its entry exactly as AddPageThreadProc
        /// does, but dispatches DoInsertPage.
        /// </summary>
        internal void InsertPageThreadProc()
        {
            Thread.BeginCriticalRegion();

            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nCount = aAddingInfos.Length;
            ManualResetEvent[] hs = new ManualResetEvent[nCount * 2 + 1];
            if (nCount > 0)
            {
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    AddPageInfo pageInfo = aAddingInfos[i];
                    FlexPanel panel = pageInfo.m_Page as FlexPanel;

                    hs[i * 2] = panel.AnimatePanel.Event;
                    hs[i * 2 + 1] = panel.FirstLayoutDoneEvent;
                }
            }

            hs[nCount * 2] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(hs);

            Thread thread = Thread.CurrentThread;

            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }

            AddPageInfo info;
            lock (m_lsAddingPages)
                info = m_lsAddingPages.Find(delegate(AddPageInfo foundInfo)
                {
                    return foundInfo.m_Thread == thread;
                });
            if (info == null)
            {
                Thread.EndCriticalRegion();
                return;
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate
                {
                    DoInsertPage(this, info);
                }));

            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static entry point used by the dispatched delegate.
        /// </summary>
        internal static void DoInsertPage(FlexPanelTabSheet sheet, AddPageInfo info)
        {
            sheet.DoInsertPage(info);
        }
        /// <summary>
        /// Performs a queued or direct insert on the UI thread. Unlike DoAddPage, it also places
        /// the page ID in stored order beside its neighbour, and it shifts the selection when the
        /// page lands at or before it.
        /// </summary>
        internal void DoInsertPage(AddPageInfo info)
        {
            Closing = false;
            Event.Set();

            int nInsertIndex = info.m_nInsertIndex;
            // An index outside 0..TabCount means append: with three pages, both 7 and -1 become 3.
            if (nInsertIndex < 0 || nInsertIndex > TabCount)
            {
                nInsertIndex = TabCount;
            }
            FlexPanel panel = (FlexPanel)info.m_Page;

            panel.AddInsertPageEvent.Set();

            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove(info);

            if (FlexDisposing)
            {
                return;
            }

            if (PanelSettings == null)
            {
                LoadSettings(true);
            }

            TallaTorDockingManager.ForcedActiveControl = panel;

            bool bAlreadyCopyInformationFromPanel = false;

            if (TabCount == 0)
            {
                if (bUsingFirstChildInfo)
                {
                    bAlreadyCopyInformationFromPanel = true;
                    CopyInformationFromPanel(panel);
                }
                TallaTorDockingManager.InsertPanelAtFrontOf(panel, this, info.m_bUpdateSettings);
            }

            PSSettings sheetSettings = PanelSettings as PSSettings;

            // A position taken from the stored page order still overrides the requested index.
            int nSerialInsertIndex = sheetSettings == null ? -1 : FindInsertIndex(panel);
            if (nSerialInsertIndex == -1)
            {
                TabPages.Insert(nInsertIndex, panel);
            }
            else
            {
                TabPages.Insert(nSerialInsertIndex, panel);
            }

            if (!bAlreadyCopyInformationFromPanel)
            {
                panel.CopyInformationFromPanel(this);
            }

            panel.RemoveFromParentVirtualSheet();

            // The ID goes into CIDs before the ID of the page now at nInsertIndex + 1, or at the
            // end when there is no such page. If that neighbour's ID is missing from CIDs, the new
            // ID is not recorded.
            if (PanelSettings != null)
            {
                FlexPanel pageAfterParanel = GetPage(nInsertIndex + 1);
                if (pageAfterParanel == null)
                {
                    sheetSettings.AddChildPageID(panel.ID);
                }
                else
                {
                    int nSerialID = Array.IndexOf(sheetSettings.CIDs, pageAfterParanel.ID);
                    if (nSerialID != -1)
                    {
                        sheetSettings.InsertChildPageIDAt(nSerialID, panel.ID);
                    }
                }
            }

            panel.PanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE;
            panel.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(panel);

            // A page inserted at or before the selection pushes the selection right: with page 2
            // selected, an insert at 1 makes it 3. The stored SIndex follows only once the sheet
            // is laid out.
            if (SelectedIndex >= nInsertIndex)
            {
                if (FirstLayoutDone && PanelSettings != null)
                {
                    sheetSettings.SIndex += 1;
                }
                m_nSelectedTabIndex += 1;
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            // Initial selection as in DoAddPage, here also requiring settings.
            if (FirstLayoutDone && AddingPages.Count == 0 && SelectedIndex == -1 && PanelSettings != null)
            {
                if (sheetSettings != null && sheetSettings.SIndex != -1)
                {
                    SetSelectedIndex(sheetSettings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }
            
            UpdateHistoricalPagesID();

            ReplaceTranslation(panel);

            if (IsDocked() &&
                TallaTorDockingManager.MDIParent.SourceInitialized &&
                FirstLayoutDone &&
                !FlexDisposing &&
                !Closing)
            {
                TallaTorDockingManager.LayoutAllPanelsAndMDIClient();
            }

            LayoutChildren();
        }
        /// <summary>
        /// Creates the auto-hidden bar for each page found through the IDs in the stored CIDs, then
        /// for the sheet itself. PanelSettings is read as a PSSettings here.
        /// </summary>
        internal override void CreateAutoHidenBar()
        {
            PSSettings sheetSettings = PanelSettings as PSSettings;
            int nPages = sheetSettings.CIDs.Length;
            int i = 0;
            for (i = 0; i < nPages; i++)
            {
                long nPanelID = sheetSettings.CIDs[i];
                FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                if (panel != null)
                {
                    panel.CreateAutoHidenBar();
                }
            }

            base.CreateAutoHidenBar();
        }
        /// <summary>
        /// Mirror of CreateAutoHidenBar: destroys each listed page's bar, then the sheet's.
        /// </summary>
        internal override void DestroyAutoHidenBar()
        {
            PSSettings sheetSettings = PanelSettings as PSSettings;
            int nPages = sheetSettings.CIDs.Length;
            int i = 0;
            for (i = 0; i < nPages; i++)
            {
                long nPanelID = sheetSettings.CIDs[i];
                FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                if (panel != null)
                {
                    panel.DestroyAutoHidenBar();
                }
            }

            base.DestroyAutoHidenBar();
        }
        /// <summary>
        /// Creates and registers a PSSettings only when none is stored for this ID and none is
        /// attached. Registration goes by ref through m_PanelSettings.
        /// </summary>
        internal override void CreateSettings()
        {
            if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings)    &&
                PanelSettings == null)
            {
                PanelSettings = new PSSettings();

                TallaTorDockingManager.MDIParent.Settings.AddPanelSetting(ref m_PanelSettings);

                SaveSettings(true);
                PanelSettings.Loaded = false;

                UpdateHistoricalVirtualToolStripsID();
            }
        }
        /// <summary>
        /// Writes the sheet's state into its PSSettings. Nothing is written in design mode, before
        /// the first layout unless bForced is set, or when there are no settings.
        /// </summary>
        internal override void SaveSettings(bool bForced)
        {
            if (DesignMode)
            {
                return;
            }

            if (!FirstLayoutDone && !bForced)
            {
                return;
            }

            if (PanelSettings == null)
            {
                return;
            }

            PSettings oldBaseSettings = null;
            TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref oldBaseSettings);
            
            // Tool bar, ribbon and menu settings are saved before the sheet's own fields.
            SaveToolBarsSettings();
            SaveRibbonMenuSettings();
            SaveMenuSettings();

            // VID receives the IDs of the added pages in tab order. The loop runs backwards but
            // fills by index, so the order is kept. Pending pages are not included.
            FlexPanel[] tabPages = GetTabPages();
            int nTemp = 0;
            int nCount = tabPages.Length;
            long[] pages = new long[nCount];
            for (nTemp = nCount - 1; nTemp >= 0; nTemp--)
            {
                FlexPanel panel = tabPages[nTemp];
                pages[nTemp] = panel.ID;
            }
            PSSettings settings = PanelSettings as PSSettings;
            settings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
            settings.VID = pages;
            settings.ID = ID;
            settings.PID = ParentTabSheetID;
            settings.PVID = ParentVirtualSheetID;
            settings.AH = AutoHide;
            settings.Dock = FlexDock;
            settings.PreviousFlexDock = PreviousFlexDock;
            settings.DWidthRatio = m_dDockedWidthRatio;
            settings.DHeightRatio = m_dDockedHeightRatio;
            settings.IDWidthRatio = m_dInitialDockedWidthRatio;
            settings.IDHeightRatio = m_dInitialDockedHeightRatio;
            settings.UDWidthRatio = m_dUndockedWidthRatio;
            settings.UDHeightRatio = m_dUndockedHeightRatio;
            settings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
            settings.DWidth_FullView = m_dDockedWidth_FullView;
            settings.DHeight_FullView = m_dDockedHeight_FullView;
            settings.UDWidth_FullView = m_dUndockedWidth_FullView;
            settings.UDHeight_FullView = m_dUndockedHeight_FullView;
            settings.PVS = PageOfVirtualSheet;
            settings.Style = PanelStyle;
            settings.SIndex = SelectedIndex;
            settings.Hidden = Hidden;
            settings.Title = m_csTitle;
            // Loaded is set to true on each save that gets this far. CreateSettings sets it back
            // to false after its first save, and the guards in AddPage and InsertPage consult only
            // records with Loaded set.
            settings.Loaded = true;
        }

        /// <summary>
        /// Registers the sheet with the docking manager if needed, then copies the stored
        /// PSSettings into the sheet. Returns false when there is no record (after creating one if
        /// bCreated is set) or when the record is not a PSSettings.
        /// </summary>
        internal override bool LoadSettings(bool bCreated)
        {
            if (DesignMode)
            {
                return false;
            }

            // bInserted is true when the stored settings have no panel index for this ID.
            if (TallaTorDockingManager.GetPanelIndex(this) == -1)
            {
                bool bInserted = TallaTorDockingManager.MDIParent.Settings.GetPanelIndexByID(ID) == -1;
                TallaTorDockingManager.AddPanel(this, bInserted);
            }

            if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings))
            {
                if (bCreated)
                {
                    CreateSettings();
                }
                return false;
            }

            PSSettings sheetSettings = PanelSettings as PSSettings;

            if (sheetSettings == null)
            {
                return false;
            }

            CreatedByTallaTorSuite = sheetSettings.CreatedByTallaTorSuite;
            ID = sheetSettings.ID;
            ParentTabSheetID = sheetSettings.PID;
            ParentVirtualSheetID = sheetSettings.PVID;

            // A parent virtual sheet whose settings no longer exist is forgotten, both here and in
            // the record.
            if (ParentVirtualSheetID != -1)
            {
                PSettings virtualSheetBaseSettings = null;
                if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ParentVirtualSheetID,
                                                                                ref virtualSheetBaseSettings))
                {
                    ParentVirtualSheetID = -1;
                    sheetSettings.PVID = -1;
                }
            }

            m_csTitle = sheetSettings.Title;
            m_dDockedWidthRatio = sheetSettings.DWidthRatio;
            m_dDockedHeightRatio = sheetSettings.DHeightRatio;
            m_dInitialDockedWidthRatio = sheetSettings.IDWidthRatio;
            m_dInitialDockedHeightRatio = sheetSettings.IDHeightRatio;
            m_dUndockedWidthRatio = sheetSettings.UDWidthRatio;
            m_dUndockedHeightRatio = sheetSettings.UDHeightRatio;
            m_dDockedWidth_FullView = sheetSettings.DWidth_FullView;
            m_dDockedHeight_FullView = sheetSettings.DHeight_FullView;
            m_dUndockedWidth_FullView = sheetSettings.UDWidth_FullView;
            m_dUndockedHeight_FullView = sheetSettings.UDHeight_FullView;
            m_ptPanelLocation_UnDockedAtMDIFrameRatio = sheetSettings.UDLocRatio;
            PageOfVirtualSheet = sheetSettings.PVS;
            // Without a parent virtual sheet, the page-of-virtual-sheet flag is cleared in both
            // places too.
            if (ParentVirtualSheetID == -1)
            {
                PageOfVirtualSheet = false;
                sheetSettings.PVS = false;
            }
            PanelStyle = sheetSettings.Style;
            FlexDock = sheetSettings.Dock;
            // A docked sheet gets NONE as its previous dock side; a floating one restores the
            // stored one.
            PreviousFlexDock = FlexDock != FLEX_DOCKING_ALIGN.NONE ? FLEX_DOCKING_ALIGN.NONE : sheetSettings.PreviousFlexDock;
            AutoHide = sheetSettings.AH;
            Hidden = sheetSettings.Hidden;

            return true;
        }

        /// <summary>
        /// Loads a sheet from settings and decides whether it is shown. Returns true when there is
        /// no record to load, and false when the sheet is kept hidden.
        /// </summary>
        internal override bool Load(bool bCreated)
        {
            if (!LoadSettings(bCreated))
            {
                return true;
            }

            PSSettings sheetSettings = PanelSettings as PSSettings;

            // A sheet with fewer than two pages, counting pending ones, stays hidden unless the
            // lookup by its ID finds a sheet that has two or more.
            bool bHidden = TabCount + AddingPages.Count < 2;
            if (bHidden)
            {
                FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, ID);
                if (panel is FlexPanelTabSheet)
                {
                    FlexPanelTabSheet tabSheet = panel as FlexPanelTabSheet;
                    if (tabSheet.TabCount + tabSheet.AddingPages.Count >= 2)
                    {
                        bHidden = false;
                    }
                }
            }

            Hidden = bHidden;

            LoadVirtualToolStrips();

            // A hidden auto-hide sheet drops its animation timer and bar, and the sheet is parked
            // in the docking manager's list of invisible tab sheets.
            if (Hidden)
            {
                if (AutoHide)
                {
                    TallaTorDockingManager.SelectedAutoHidenBar = null;
                    DestroyAnimationTimer();
                    DestroyAutoHidenBar();
                }

                TallaTorDockingManager.AddInvisiblePanelTabSheet(this);

                return false;
            }

            long[] lastRunOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs;
            InsertIntoListBasedonLastRunOrder(lastRunOrder, false);

            int nTabPageCount = TabPages.Count();
            int i = 0;
            // Pages missing from the stored order that also name another sheet as parent are
            // removed. The loop runs backwards because removal shrinks the list, and it stops if
            // the list empties, since RemovePage can dissolve the sheet.
            for (i = nTabPageCount - 1; i >= 0; i--)
            {
                if (TabPages.Count() == 0)
                {
                    break;
                }
                FlexPanel panel = TabPages[i];
                if (panel != null && sheetSettings.FindPageIndex(panel.ID) == -1)
                {
                    if (panel.ParentTabSheetID != ID)
                    {
                        RemovePage(panel, false);
                    }
                }
            }

            // A different sheet object with the same ID is marked temporary and merged into this
            // one; its selection is carried into the stored SIndex.
            FlexPanel pnl = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, ID);
            if (pnl is FlexPanelTabSheet && pnl != this && pnl.ID == ID)
            {
                pnl.Temporary = true;
                FlexPanelTabSheet tabSheet = pnl as FlexPanelTabSheet;

                int nSelectedIndex = tabSheet.SelectedIndex;
                MergeTabSheet(pnl as FlexPanelTabSheet);

                if (nSelectedIndex != -1)
                {
                    sheetSettings.SIndex = nSelectedIndex;
                }
            }

            // Floating sheets not positioned through virtual-sheet settings go to their stored
            // undocked rectangle.
            bool bLoadSettingsAsVirtualSheetPage = false;
            if (ParentVirtualSheetID != -1)
            {
                bLoadSettingsAsVirtualSheetPage = LoadSettingsAsVirtualSheetPage();
            }
            if (!bLoadSettingsAsVirtualSheetPage && !IsDocked())
            {
                SetBoundsAtMDIFrameCoord(new Rect(PanelLocation_UnDockedAtMDIFrame.X,
                                                  PanelLocation_UnDockedAtMDIFrame.Y,
                                                  UndockedWidth,
                                                  UndockedHeight));
            }

            // Last, pages listed in VID that are waiting invisibly are shown.
            LoadVisiblePages(sheetSettings, null);

            return true;
        }

        /// <summary>
        /// Shows each invisible page whose ID is in VID, skipping loadingPanel. A nested call while
        /// one is running returns at once.
        /// </summary>
        internal void LoadVisiblePages(PSSettings sheetSettings, FlexPanel loadingPanel)
        {
            if (sheetSettings == null)
            {
                return;
            }
            if (DuringLoadVisiblePages)
            {
                return;
            }

            DuringLoadVisiblePages = true;
            
            for (int i = 0; i < sheetSettings.VID.Length; i ++)
            {
                long nPageID = sheetSettings.VID[i];
                FlexPanel panel = TallaTorDockingManager.GetInvisiblePanelByID(nPageID);
                if (panel != null && panel != loadingPanel)
                {
                    panel.ShowPanel(true);
                }
            }

            DuringLoadVisiblePages = false;
        }

        /// <summary>
        /// Rebuilds VID without nID; List.Remove drops only the first occurrence.
        /// </summary>
        internal void RemoveVisiblePageID(long nID)
        {
            if (PanelSettings != null)
            {
                PSSettings settings = PanelSettings as PSSettings;
                if (settings != null)
                {
                    List<long> children = new List<long>(settings.VID);
                    children.Remove(nID);

                    long[] lsIDs = new long[children.Count];
                    children.CopyTo(lsIDs);

                    settings.VID = lsIDs;
                }
            }
        }
        /// <summary>
        /// True when the sheet is auto-hidden and any page's auto-hidden bar reports a hit. Always
        /// false while the MDI window is closing outside the designer.
        /// </summary>
        internal bool HitTestAutoHidenBar()
        {
            if (!AutoHide             ||
               (!DesignMode &&
                TallaTorDockingManager.MDIParent.MDIClosing))
            {
                return false;
            }

            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel.AutoHidenBar != null &&
                    panel.AutoHidenBar.HitTest() == true)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks the caption panel first, then the tab strip. A caption hit on no button gives
        /// HTCAPTION and the move cursor over the caption text, and HTNOWHERE elsewhere in the
        /// caption. A tab-strip hit sets HTNOWHERE. LastHitButtonID is updated on all three paths.
        /// </summary>
        protected override bool HitTestCaption(MouseEventArgs e)
        {
            CAPTION_BUTTONS_ID id = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            Point pt = TallaTorUtil.GetMousePosAtMDIFrame();

            if (m_CaptionPanel.HitTest(pt, ref id) == true)
            {
                LastHitButtonID = id;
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
            else if (m_TabsPanel.HitTest(pt, ref id) == true)
            {
                LastHitButtonID = id;
                HitResult = HitTestValues.HTNOWHERE;
                Cursor = Cursors.Arrow;
                return true;
            }

            LastHitButtonID = id;

            return false;
        }
        /// <summary>
        /// Index of the first page whose tab reports a hit, or -1 when none does.
        /// </summary>
        internal int HitTestInsertedTabIndex()
        {
            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel != null && panel.Tab != null && panel.Tab.HitTest())
                {
                    int nIndex = m_lsTabPages.IndexOf(panel);
                    return nIndex;
                }
            }

            return -1;
        }
        
        /// <summary>
        /// Moves a page's Content into the sheet and attaches its menus and tool strips. The page's
        /// RemoveExternalChildren is called before the content is added here.
        /// </summary>
        private void AddContentFrom(FlexPanel panel)
        {
            List<UIElement> children = new List<UIElement>();
            if (panel.Content != null)
            {
                children.Add(panel.Content);
            }
            panel.RemoveExternalChildren();

            AddChildren(children);

            AddAccessoriesFrom(panel);
        }

        /// <summary>
        /// Removes only the listed elements that are actually children, so an empty list or an
        /// element already removed changes nothing.
        /// </summary>
        internal void RemoveChildren(List<UIElement> lsRemovedChildren)
        {
            foreach (UIElement child in lsRemovedChildren)
            {
                if (Children.Contains(child))
                {
                    Children.Remove(child);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tab strip around the selection. It does nothing while disposing, with no
        /// selection, when unsized, without a caption panel or without pages.
        /// </summary>
        internal void LayoutChildren()
        {
            if (FlexDisposing  ||
                SelectedIndex == -1)
            {
                return;
            }

            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return;
            }

            if (m_CaptionPanel == null)
            {
                return;
            }

            if (m_lsTabPages.Count() == 0)
            {
                return;
            }

            // The first visible index comes out as either 0 or TabCount - nVisibleTabCount: 0 when
            // all pages with visible tabs fit, and the end-aligned value when the current first
            // tab leaves too few tabs after it. Example: 6 pages, 3 slots, first visible 4: 3 >
            // 6-4-1 = 1, so the strip starts at 3.
            int nVisibleTabIndex = FirstVisibleTabIndex;
            int nVisibleTabCount = VisibleTabCount;
            if (nVisibleTabCount >= TabCount - m_lsInvisibleTabPages.Count())
            {
                nVisibleTabIndex = 0;
            }
            else if (nVisibleTabCount > (TabCount - nVisibleTabIndex - 1))
            {
                nVisibleTabIndex = TabCount - nVisibleTabCount;
            }
            else
            {
                nVisibleTabIndex = 0;
            }

            // The window then slides so the selection becomes its last tab if it lies beyond the
            // window. With 3 slots, start 0 and selection 4: 4-0 >= 3, so the start becomes 2 and
            // tabs 2, 3, 4 show.
            if (nVisibleTabIndex < SelectedIndex)
            {
                if (SelectedIndex - nVisibleTabIndex >= nVisibleTabCount)
                {
                    nVisibleTabIndex = SelectedIndex - nVisibleTabCount + 1;
                }
            }

            // Tabs are rebuilt, then the drop-down button, z-order and painting are refreshed.
            UpdateVisibleTabs(nVisibleTabIndex, true);

            m_TabsPanel.UpdateDropDownButton();
            
            m_TabsPanel.UpdateTabsZIndex();
            m_TabsPanel.Refresh();
        }
        /// <summary>
        /// Fills the tab strip with VisibleTabCount tabs. Forward mode appends tabs starting at
        /// nVisibleTabIndex; backward mode inserts at the front while walking left, so the strip
        /// ends at that index. Both modes wrap around the list and skip pages with no tab or a
        /// hidden tab. Example, backward with 5 pages, 3 slots and index 4: tabs 4, 3, 2 are
        /// inserted at the front, giving 2, 3, 4.
        /// </summary>
        internal void UpdateVisibleTabs(int nVisibleTabIndex, bool bFromBegin)
        {
            if (VisibleTabCount <= 0)
            {
                return;
            }

            List<PanelTab> lsVisibleTabs = new List<PanelTab>();

            int nIndex = nVisibleTabIndex;
            int nVisibleCount = 0;
            int nVisibleTabCount = VisibleTabCount;
            if (bFromBegin)
            {
                nVisibleCount = 0;
                while (nVisibleCount < nVisibleTabCount)
                {
                    if (TabCount <= nIndex)
                    {
                        nIndex = 0;
                    }

                    FlexPanel panel = GetPage(nIndex++);
                    if (panel == null || panel.Tab == null)
                    {
                        continue;
                    }
                    if (m_lsInvisibleTabPages.Contains(panel.ID))
                    {
                        continue;
                    }

                    nVisibleCount++;
                    lsVisibleTabs.Add(panel.Tab);
                    // A tab already in the strip is detached and re-added, so the strip's order
                    // matches the walk.
                    if (panel.Tab.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(panel.Tab);
                    }
                    m_TabsPanel.Children.Add(panel.Tab);
                }
            }
            else
            {
                nVisibleCount = 0;
                while (nVisibleCount < nVisibleTabCount)
                {
                    if (0 > nIndex)
                    {
                        nIndex = TabCount - 1;
                    }

                    FlexPanel panel = GetPage(nIndex--);
                    if (panel == null || panel.Tab == null)
                    {
                        continue;
                    }
                    if (m_lsInvisibleTabPages.Contains(panel.ID))
                    {
                        continue;
                    }

                    nVisibleCount++;
                    lsVisibleTabs.Add(panel.Tab);
                    if (panel.Tab.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(panel.Tab);
                    }
                    m_TabsPanel.Children.Insert(0, panel.Tab);
                }
            }

            // Any tab not chosen is removed; non-tab children such as the strip's buttons stay.
            // The walk runs from the end, so a removal does not shift entries still to be visited.
            int nChildren = m_TabsPanel.Children.Count;
            nVisibleCount = 0;
            for (nVisibleCount = nChildren - 1; nVisibleCount >= 0; nVisibleCount--)
            {
                UIElement element = m_TabsPanel.Children[nVisibleCount];
                if (element is PanelTab)
                {
                    if (lsVisibleTabs.Contains(element))
                    {
                        continue;
                    }
                    else
                    {
                        m_TabsPanel.Children.Remove(element);
                    }
                }
            }
            lsVisibleTabs.Clear();

            m_TabsPanel.Refresh();
        }
        /// <summary>
        /// Removes a tab from the strip; without a strip nothing happens.
        /// </summary>
        internal void RemoveTab(PanelTab tab)
        {
            if (m_TabsPanel == null)
            {
                return;
            }
            m_TabsPanel.RemoveTab(tab);
        }

        /// <summary>
        /// Selects the next page to the right with a visible tab, wrapping to the first. Example: 4
        /// pages, page 3 hidden, page 2 selected; the scan from 3 finds nothing, the loop repeats
        /// with the index at 4, wraps to 0 and selects page 0. With no visible tab at all, it
        /// returns unchanged. If pages are pending, the loop stops after one pass, leaving an index
        /// past the end that DoSetSelectedIndex clamps.
        /// </summary>
        internal void RightRotateSelectedTab()
        {
            if (TabCount == 0)
            {
                return;
            }

            int nSelectedIndex = SelectedIndex;
            bool bTargetFound = false;
            do
            {
                if (nSelectedIndex >= TabCount - 1)
                {
                    nSelectedIndex = 0;
                    for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex++)
                    {
                        FlexPanel pg = m_lsTabPages[nSelectedIndex];
                        if (!m_lsInvisibleTabPages.Contains(pg.ID))
                        {
                            bTargetFound = true;
                            break;
                        }
                    }
                    if (!bTargetFound)
                    {
                        return;
                    }
                }
                else
                {
                    nSelectedIndex++;
                    for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex++)
                    {
                        FlexPanel pg = m_lsTabPages[nSelectedIndex];
                        if (!m_lsInvisibleTabPages.Contains(pg.ID))
                        {
                            bTargetFound = true;
                            break;
                        }
                    }
                }
            } while (!bTargetFound && m_lsAddingPages.Count == 0);

            // The assignment starts the asynchronous selection; focus moves to the tab strip in
            // the meantime.
            SelectedIndex = nSelectedIndex;

            FlexPanel panel = SelectedTab;
            if (panel != null)
            {
                TallaTorUtil.SetFocus(m_TabsPanel);
            }
        }
        /// <summary>
        /// Mirror of RightRotateSelectedTab, moving left and wrapping to the last page. When no
        /// visible tab is found while pages are pending, the index ends at -1, which
        /// DoSetSelectedIndex ignores.
        /// </summary>
        internal void LeftRotateSelectedTab()
        {
            if (TabCount == 0)
            {
                return;
            }

            int nSelectedIndex = SelectedIndex;
            bool bTargetFound = false;
            do
            {
                if (nSelectedIndex <= 0)
                {
                    nSelectedIndex = TabCount - 1;
                    for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex--)
                    {
                        FlexPanel pg = m_lsTabPages[nSelectedIndex];
                        if (!m_lsInvisibleTabPages.Contains(pg.ID))
                        {
                            bTargetFound = true;
                            break;
                        }
                    }
                    if (!bTargetFound)
                    {
                        return;
                    }
                }
                else
                {
                    nSelectedIndex--;
                    for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex--)
                    {
                        FlexPanel pg = m_lsTabPages[nSelectedIndex];
                        if (!m_lsInvisibleTabPages.Contains(pg.ID))
                        {
                            bTargetFound = true;
                            break;
                        }
                    }
                }
            } while (!bTargetFound && m_lsAddingPages.Count == 0);

            SelectedIndex = nSelectedIndex;

            FlexPanel panel = SelectedTab;
            if (panel != null)
            {
                TallaTorUtil.SetFocus(m_TabsPanel);
            }
        }

        /// <summary>
        /// Closes the sheet and each page without animation, then either keeps the sheet hidden or
        /// destroys it. The selected index is saved before the page loop and written back after it,
        /// so the value HidePanel's SaveSettings records is the one from before the close; it is
        /// cleared at the end.
        /// </summary>
        protected override void ClosePanel(bool bUpdateSettings)
        {
            StopAllButtonAnimation();
            ReleaseAllThreads();

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            int nSelectedIndex = m_nSelectedTabIndex;

            FlexPanel[] tabPages = GetTabPages();
            int nTemp = 0;
            int nCount = tabPages.Length;
            long[] pages = new long[nCount];
            for (nTemp = nCount - 1; nTemp >= 0; nTemp--)
            {
                FlexPanel panel = tabPages[nTemp];
                pages[nTemp] = panel.ID;

                panel.NoAnimate = true;
                panel.Close();
                panel.NoAnimate = false;
            }

            m_nSelectedTabIndex = nSelectedIndex;

            PSSettings settings = PanelSettings as PSSettings;
            int nPageCount = settings == null ? nCount : settings.CIDs.Length;
            // The sheet is kept, hidden and off the docking manager, when its layout is
            // persistent, its stored page list has two or more IDs, or the MDI window has no
            // source yet; its VID then records the pages it had. Otherwise it is destroyed.
            if (ResourcesManager.IsObjectLayoutPersistent(ID) || nPageCount >= 2 || !TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                HidePanel();
                TallaTorDockingManager.RemovePanel(this, bUpdateSettings);
                if (PageOfVirtualSheet)
                {
                    VirtualPanelSheet virtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                    if (virtualSheet != null)
                    {
                        virtualSheet.RemovePage(this, bUpdateSettings);
                    }
                }

                if (settings != null)
                {
                    settings.VID = pages;
                }
            }
            else
            {
                Destroy();
            }

            //force to layout
            TallaTorDockingManager.LayoutAllPanelsAndMDIClient();

            // The selection is cleared and the sheet's Event is set once closing is complete.
            m_nSelectedTabIndex = -1;

            Event.Set();
        }

        public override bool ShowPanel()
        {
            return ShowPanel(false);
        }
        /// <summary>
        /// Shows a hidden sheet. First, a different temporary panel with the same ID, active or
        /// invisible, is marked discarded. Returns false when the sheet is already shown with
        /// loaded settings, and true from a nested call.
        /// </summary>
        public override bool ShowPanel(bool bShowImmediately)
        {
            //remove same id temporary panel
            {
                FlexPanel panel = TallaTorDockingManager.GetPanelByID(ID);
                if (panel != null && panel != this && panel.Temporary)
                {
                    panel.Temporary = true;
                    panel.Discarded = true;
                }
                if (panel == null)
                {
                    panel = TallaTorDockingManager.GetInvisiblePanelByID(ID);
                    if (panel != null && panel != this && panel.Temporary)
                    {
                        panel.Temporary = true;
                        panel.Discarded = true;
                    }
                }
            }

            if (!Hidden && SettingsLoaded)
            {
                return false;
            }

            if (DuringShowPanel)
            {
                return true;
            }            
            Hidden = false;
            DuringShowPanel = true;

            // For an immediate show, animation is skipped if any page has been laid out without a
            // clip. Otherwise the VID pages not yet laid out are shown without animation. The VID
            // pages are then loaded.
            if (bShowImmediately)
            {
                bool bNoAnimate = false;
                foreach (FlexPanel panel in m_lsTabPages)
                {
                    if (panel.FirstLayoutDone && panel.Clip == null)
                    {
                        bNoAnimate = true;
                    }
                }
                NoAnimate = bNoAnimate;

                PSettings baseSettings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref baseSettings))
                {
                    if (baseSettings is PSSettings)
                    {
                        PSSettings sheetSettings = baseSettings as PSSettings;

                        if (!NoAnimate)
                        {
                            for (int i = 0; i < sheetSettings.VID.Length; i++)
                            {
                                long nPageID = sheetSettings.VID[i];
                                FlexPanel panel = TallaTorDockingManager.GetInvisiblePanelByID(nPageID);
                                if (panel != null && !panel.FirstLayoutDone)
                                {
                                    panel.NoAnimate = true;
                                }
                            }
                        }

                        LoadVisiblePages(sheetSettings, null);
                    }
                }
            }

            if (!base.ShowPanel(bShowImmediately))
            {
                DuringShowPanel = false;
                return false;
            }

            // A sheet with fewer than two pages after showing is undone. It is discarded unless
            // persistent, hidden, and removed from the docking manager and the MDI parent. Its
            // settings are dropped when history lists fewer than two pages, and its remaining
            // added page is restored as an ordinary panel.
            if (TabCount + AddingPages.Count < 2)
            {
                if (!ResourcesManager.IsObjectLayoutPersistent(ID))
                {
                    Discarded = true;
                }
                Hidden = true;
                TallaTorDockingManager.RemovePanel(this, Discarded);
                TallaTorDockingManager.MDIParent.RemoveChild(this);
                
                if (PanelSettings != null)
                {
                    if (PanelSettings.HistoricalPagesID.Length < 2)
                    {
                        TallaTorDockingManager.RemovePanelSettingByID(PanelSettings.ID);
                    }
                }

                FlexPanel pg = null;
                if (TabCount == 1)
                {
                    pg = TabPages[0];
                }
                else if (AddingPages.Count == 1)
                {
                    pg = AddingPages[0].m_Page as FlexPanel;
                }
                if (pg != null)
                {
                    RestoreToPanels(true);
                }
                DuringShowPanel = false;
                return false;
            }

            // Success path: settings count as loaded, the sheet leaves the invisible list when
            // persistent or holding pages, and the first layout runs.
            SettingsLoaded = true;
            Closing = false;

            if (ResourcesManager.IsObjectLayoutPersistent(ID) || TabCount != 0)
            {
                TallaTorDockingManager.RemoveInvisiblePanelTabSheetByID(ID);
            }

            DoFirstLayoutInit();
            NoAnimate = false;
            DuringShowPanel = false;
            return true;
        }
        /// <summary>
        /// Hides the sheet. When its layout is persistent or it has two or more stored pages, it is
        /// saved and kept in the invisible-sheet list so it can be shown again. SettingsLoaded is
        /// cleared so a later ShowPanel does not take its early already-shown exit, and clearing
        /// FirstLayoutDone also re-evaluates the tab strip through the property.
        /// </summary>
        internal override void HidePanel()
        {
            if (Hidden)
            {
                return;
            }

            base.HidePanel();

            SettingsLoaded = false;

            PSSettings sheetSettings = PanelSettings as PSSettings;

            TallaTorDockingManager.RemovePanel(this, false);

            if (ResourcesManager.IsObjectLayoutPersistent(ID) || (sheetSettings != null && sheetSettings.CIDs.Length >= 2))
            {
                SaveSettings(false);

                TallaTorDockingManager.AddInvisiblePanelTabSheet(this);
            }

            CloseAllToolStrips();

            FirstLayoutDone = false;
        }
        /// <summary>
        /// Runs the first layout once. If it already ran, the first-layout event and the sheet's
        /// Event are set again so late waiters are released. A non-persistent sheet with fewer than
        /// two pages is marked discarded; otherwise Discarded is cleared when no panel with this ID
        /// is found. After the base layout, the stored SIndex or page 0 is selected.
        /// </summary>
        internal override bool DoFirstLayoutInit()
        {
            if (FirstLayoutDone || !SettingsLoaded)
            {
                if (FirstLayoutDone)
                {
                    FirstLayoutDoneEvent.Set();
                    Event.Set();
                }
                return false;
            }

            if (!ResourcesManager.IsObjectLayoutPersistent(ID) && AddingPages.Count + TabPages.Count() < 2)
            {
                Discarded = true;
            }
            else            
            {
                FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, ID);
                if (panel == null)
                {
                    Discarded = false;
                }
            }

            if (!base.DoFirstLayoutInit())
            {
                return false;
            }

            // The selection is applied when nothing is pending or nothing is selected yet.
            if (AddingPages.Count == 0 || SelectedIndex == -1)
            {
                PSSettings sheetSettings = PanelSettings as PSSettings;
                if (sheetSettings != null && sheetSettings.SIndex != -1)
                {
                    SetSelectedIndex(sheetSettings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }

            return true;
        }
        /// <summary>
        /// First-show worker: waits on the sheet's animation event and each pending page's Event,
        /// one slot each with the sheet first. It then removes itself from m_lsThreads and
        /// dispatches FlexPanel.DoFirstShow on the UI thread.
        /// </summary>
        internal override void DoFirstShowThreadProc()
        {
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nCount = aAddingInfos.Length;

            Thread.BeginCriticalRegion();

            ManualResetEvent[] hs = new ManualResetEvent[1 + nCount];
            hs[0] = m_AnimatePanel.Event;
            int i = 1;
            foreach (AddPageInfo info in aAddingInfos)
            {
                hs[i] = ((FlexPanel)info.m_Page).Event;
                i++;
            }

            TallaTorUtil.WaitAll(hs);

            Thread thread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate
                {
                    FlexPanel.DoFirstShow(this);
                }));

            Thread.EndCriticalRegion();
        }
        
        /// <summary>
        /// Sizes the sheet's parts and its hosted content from Width and Height. Example with
        /// 300x200, border 1, caption 20, no bottom or side panels, tab strip 25 and client border
        /// 1: side panels get 200-20-0-25-2 = 153 high, and the content 300-2-2 = 296 wide and
        /// 200-20-0-25-2-2 = 151 high. Unsized or zero-sized sheets are skipped.
        /// </summary>
        internal override void MeasureContents()
        {
            if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
            {
                return;
            }
            if (m_Border.Parent == null)
            {
                Children.Add(m_Border);
            }
            m_Border.Width = Width;
            m_Border.Height = Height;

            double borderThickness = BorderThickness;

            double tabsPanelHeight = 0;

            double nParameterPanelWidth = Width - borderThickness * 2;
            // The tab strip height is fixed at 25 here; ArrangeContents places the strip 25 above
            // the inner bottom edge.
            double nTabsHeight = 25;

            m_TabsPanel.Width = nParameterPanelWidth;
            m_TabsPanel.Height = nTabsHeight;
            
            double nCaptionWidth = Width - borderThickness * 2;
            double nCaptionHeight = m_CaptionPanel.MeasureSize();
            bool bShowCaption = true;
            if (nCaptionHeight <= 0 || Height <= borderThickness * 2)
            {
                bShowCaption = false;
            }
            if (m_CaptionPanel != null)
            {
                if (bShowCaption)
                {
                    m_CaptionPanel.InvalidateMeasure();
                    m_CaptionPanel.Width = nCaptionWidth;
                    m_CaptionPanel.Height = nCaptionHeight;
                    m_CaptionPanel.Margin = new Thickness(0);
                    // The caption is clipped to the inner height when it is taller than the sheet.
                    if (m_CaptionPanel.Height > Height - borderThickness * 2)
                    {
                        m_CaptionPanel.Clip = new RectangleGeometry(new Rect(0, 0, nCaptionWidth, Height - borderThickness * 2));
                    }
                    else
                    {
                        m_CaptionPanel.Clip = null;
                    }
                }
            }

            double nBottomWidth = Width - borderThickness * 2;
            double nBottomHeight = m_BottomPanel.MeasureSize();

            if (nBottomHeight >= 0 && nBottomWidth >= 0 && !(double.IsNaN(nBottomHeight) || double.IsNaN(nBottomWidth)))
            {
                m_BottomPanel.InvalidateMeasure();
                m_BottomPanel.Width = nBottomWidth;
                m_BottomPanel.Height = nBottomHeight;
                m_BottomPanel.Margin = new Thickness(0);
                // An over-tall bottom panel is clipped from its top, so its lower part stays
                // visible.
                if (m_BottomPanel.Height > Height - borderThickness * 2)
                {
                    m_BottomPanel.Clip = new RectangleGeometry(
                        new Rect(0,
                        m_BottomPanel.Height - (Height - borderThickness * 2),
                        nBottomWidth,
                        Height - borderThickness * 2));
                }
                else
                {
                    m_BottomPanel.Clip = null;
                }
            }

            // Side panel heights always subtract the tab strip height, while the client area below
            // subtracts it only when the sheet is not auto-hidden.
            double nLeftHeight = Height - m_CaptionPanel.Height - nBottomHeight - nTabsHeight - borderThickness * 2;
            double nLeftWidth = m_LeftPanel.MeasureSize();

            if (nLeftWidth >= 0 && nLeftHeight >= 0 && !(double.IsNaN(nLeftWidth) || double.IsNaN(nLeftHeight)))
            {
                m_LeftPanel.InvalidateMeasure();
                m_LeftPanel.Width = nLeftWidth;
                m_LeftPanel.Height = nLeftHeight;
                m_LeftPanel.Margin = new Thickness(0);
                if (m_LeftPanel.Width > Width - borderThickness * 2)
                {
                    m_LeftPanel.Clip = new RectangleGeometry(new Rect(0, 0, Width - borderThickness * 2, nLeftHeight));
                }
                else
                {
                    m_LeftPanel.Clip = null;
                }
            }

            double nRightHeight = Height - m_CaptionPanel.Height - nBottomHeight - nTabsHeight - borderThickness * 2;
            double nRightWidth = m_RightPanel.MeasureSize();

            if (nRightWidth >= 0 && nRightHeight >= 0 && !(double.IsNaN(nRightWidth) || double.IsNaN(nRightHeight)))
            {
                m_RightPanel.InvalidateMeasure();
                m_RightPanel.Width = nRightWidth;
                m_RightPanel.Height = nRightHeight;
                m_RightPanel.Margin = new Thickness(0);
                // An over-wide right panel is clipped from its left, so its right edge stays
                // visible.
                if (m_RightPanel.Width > Width - borderThickness * 2)
                {
                    m_RightPanel.Clip = new RectangleGeometry(new Rect(m_RightPanel.Width - (Width - borderThickness * 2), 0, Width - borderThickness * 2, nRightHeight));
                }
                else
                {
                    m_RightPanel.Clip = null;
                }
            }

            if (m_TabsPanel != null && !AutoHide)
            {
                tabsPanelHeight = nTabsHeight;
            }

            if (m_ClientAreaBorder != null)
            {
                double width = Math.Max(0, Width - nLeftWidth - nRightWidth - borderThickness * 2);
                double height = Math.Max(0, Height - nCaptionHeight - nBottomHeight - tabsPanelHeight - borderThickness * 2);

                if (width >= 0 && height >= 0)
                {
                    m_ClientAreaBorder.InvalidateMeasure();
                    m_ClientAreaBorder.Width = width;
                    m_ClientAreaBorder.Height = height;
                    m_ClientAreaBorder.Margin = new Thickness(0);
                }
            }

            if (m_ShaderPanel.Parent != null)
            {
                m_ShaderPanel.InvalidateMeasure();
                m_ShaderPanel.Width = Width;
                m_ShaderPanel.Height = Height;
            }

            if (Content == null)
            {
                return;
            }

            // The content area also removes the client border on each side; Math.Max keeps both
            // sizes at zero or above.
            m_dClientWidth = Math.Max(0,
                                      Width - nLeftWidth - nRightWidth
                                            - borderThickness * 2
                                            - ClientBorderThickness * 2);
            m_dClientHeight = Math.Max(0,
                                       Height - nCaptionHeight - nBottomHeight
                                              - tabsPanelHeight
                                              - borderThickness * 2
                                              - ClientBorderThickness * 2);

            if (m_dClientWidth >= 0 && m_dClientHeight >= 0)
            {
                Size size = new Size(m_dClientWidth, m_dClientHeight);
                Geometry rectClip = new RectangleGeometry(new Rect(new Point(0, 0), size));

                // FrameworkElement content gets an explicit size and margin, while other
                // UIElements are only measured; both are clipped to the client size.
                if (Content is FrameworkElement)
                {
                    FrameworkElement elemClient = Content as FrameworkElement;
                    elemClient.InvalidateMeasure();
                    elemClient.Width = m_dClientWidth;
                    elemClient.Height = m_dClientHeight;
                    elemClient.Margin = new Thickness(0);
                    elemClient.ClipToBounds = true;
                    elemClient.Clip = rectClip;
                }
                else
                {
                    Content.InvalidateMeasure();
                    Content.Measure(size);
                    Content.ClipToBounds = true;
                    Content.Clip = rectClip;
                }
            }
        }
        /// <summary>
        /// Places the parts measured by MeasureContents, stacking from the bottom. The tab strip
        /// sits just above the bottom border, the bottom panel above the strip, the caption at the
        /// top, the side panels under the caption, and the client area and content to the right of
        /// the left panel. Example: Height 200, border 1, strip 25 and bottom panel 30 put the
        /// strip at y = 174 and the bottom panel at y = 144.
        /// </summary>
        internal override void ArrangeContents()
        {
            if (double.IsNaN(Width) || double.IsNaN(Height) || Width == 0 || Height == 0)
            {
                return;
            }

            m_Border.Arrange(new Rect(0, 0, Width, Height));

            // SystemInformation.CaptionHeight is only a fallback; it is replaced by the caption
            // panel's height when that height is set.
            double captionHeight = SystemInformation.CaptionHeight;

            double borderThickness = BorderThickness;

            double bottomHeight = 0;

            if (m_TabsPanel != null &&
                m_TabsPanel.Parent != null &&
                !(double.IsNaN(m_TabsPanel.Width) || double.IsNaN(m_TabsPanel.Height)))
            {
                m_TabsPanel.Arrange(new Rect(borderThickness,
                                             Height - 25 - borderThickness,
                                             m_TabsPanel.Width,
                                             m_TabsPanel.Height));

                bottomHeight += m_TabsPanel.Height;
            }

            if (m_BottomPanel.Parent != null &&
                !(double.IsNaN(m_BottomPanel.Width) || double.IsNaN(m_BottomPanel.Height)))
            {
                m_BottomPanel.Arrange(new Rect(borderThickness,
                                               Height - m_BottomPanel.Height - bottomHeight - borderThickness,
                                               m_BottomPanel.Width,
                                               m_BottomPanel.Height));
                
                bottomHeight += m_BottomPanel.Height;
            }

            if (m_CaptionPanel != null &&
                !(double.IsNaN(m_CaptionPanel.Width) || double.IsNaN(m_CaptionPanel.Height)))
            {
                m_CaptionPanel.Arrange(new Rect(borderThickness,
                                                borderThickness,
                                                m_CaptionPanel.Width,
                                                m_CaptionPanel.Height));

                captionHeight = m_CaptionPanel.Height;
            }

            double leftWidth = 0;

            if (m_LeftPanel.Parent != null &&
                !(double.IsNaN(m_LeftPanel.Width) || double.IsNaN(m_LeftPanel.Height)))
            {
                m_LeftPanel.Arrange(new Rect(borderThickness,
                                             m_CaptionPanel.Height + borderThickness,
                                             m_LeftPanel.Width,
                                             m_LeftPanel.Height));

                leftWidth = m_LeftPanel.Width;
            }

            if (m_RightPanel.Parent != null &&
                !(double.IsNaN(m_RightPanel.Width) || double.IsNaN(m_RightPanel.Height)))
            {
                m_RightPanel.Arrange(new Rect(Width - m_RightPanel.Width - borderThickness,
                                              m_CaptionPanel.Height + borderThickness,
                                              m_RightPanel.Width,
                                              m_RightPanel.Height));
            }

            if (m_ClientAreaBorder.Parent != null)
            {
                Rect rcClientArea = new Rect(borderThickness + leftWidth,
                                             captionHeight + borderThickness,
                                             m_ClientAreaBorder.Width,
                                             m_ClientAreaBorder.Height);
                if (!rcClientArea.IsEmpty)
                {
                    m_ClientAreaBorder.Arrange(rcClientArea);
                }
            }

            if (m_ShaderPanel.Parent != null)
            {
                m_ShaderPanel.Arrange(new Rect(0,
                                               0,
                                               m_ShaderPanel.Width,
                                               m_ShaderPanel.Height));
            }

            if (Content == null)
            {
                return;
            }

            if (m_dClientWidth >= 0 && m_dClientHeight >= 0)
            {
                // Content is inset by the client border inside the client area.
                Content.Arrange(new Rect(ClientBorderThickness + borderThickness + leftWidth,
                                         captionHeight + borderThickness + ClientBorderThickness,
                                         m_dClientWidth,
                                         m_dClientHeight));
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
          return base.MeasureOverride(constraint);           
        }

        /// <summary>
        /// Re-evaluates the tab strip on each parent change and wires the drop-down button. The
        /// handler is added when the sheet gains a parent from none, and removed when oldParent is
        /// not null. Outside the designer, gaining a parent also starts UpdateParentThreadProc on a
        /// new thread.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {

            base.OnVisualParentChanged(oldParent);

            UpdateTabsPanel();
            MDICaptionButton dropDown = m_TabsPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (oldParent == null)
            {
                if (dropDown != null)
                {
                    dropDown.ClickEvent += DropDownButton_Click;
                }

                if (!DesignMode)
                {
                    Thread t = new Thread(UpdateParentThreadProc);
                    t.Start();
                }
            }
            else
            {
                if (dropDown != null)
                {
                    dropDown.ClickEvent -= DropDownButton_Click;
                }
            }
        }
        /// <summary>
        /// Drives tab reordering and drag-out. It defers to the base while designing, when the
        /// event is handled, or while animating or translating without an active move. With the
        /// left button held on a tab and no move or resize in progress, dragging over another tab
        /// swaps the two pages, and dragging off all tabs, when Splitable, detaches the page.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (DesignMode         ||
               e.Handled           ||
               ((IsAnimating ||
                 IsAnimatingVirtualPage ||
                 IsTranslating) &&
                !DuringMoving))
            {
                base.OnMouseMove(e);
                return;
            }

            if (HitPanelWhenLButtonDown != null              &&
               Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (!TallaTorDockingManager.MovingControl    &&
                    !TallaTorDockingManager.ResizingControl)
                {
                    HitPanelWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;
                    if (HitPanelWhenLButtonDown.CanMove(e))
                    {
                        FlexPanel panel = HitPanel;
                        if (panel != null)
                        {
                            if (panel != HitPanelWhenLButtonDown)
                            {
                                Cursor = System.Windows.Input.Cursors.SizeAll;
                                SwitchPages(panel, HitPanelWhenLButtonDown);
                            }
                        }
                        else if (Splitable)
                        {
                            if (!HitPanelWhenLButtonDown.IsMouseCaptured)
                            {
                                HitPanelWhenLButtonDown.CaptureMouse();
                            }
                            HitPanelWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;

                            // With exactly two IDs in CIDs, the page staying behind has its
                            // ParentTabSheetID cleared before the drag-out.
                            PSSettings settings = PanelSettings as PSSettings;
                            if (settings.CIDs.Length == 2)
                            {
                                for (int i = 0; i < TabCount; i ++)
                                {
                                    FlexPanel pg = GetPage(i);
                                    if (pg != HitPanelWhenLButtonDown)
                                    {
                                        pg.ParentTabSheetID = -1;
                                    }
                                }
                            }

                            // HitPanelWhenLButtonDown is cleared, so the drag-out happens only
                            // once per press.
                            DragOutPage(HitPanelWhenLButtonDown);
                            HitPanelWhenLButtonDown = null;
                        }
                    }
                }
            }

            base.OnMouseMove(e);
        }
        /// <summary>
        /// An auto-hidden sheet forwards mouse-leave to the selected page's auto-hidden bar.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (AutoHide)
            {
                FlexPanel panel = SelectedTab;
                if (panel != null && panel.AutoHidenBar != null)
                {
                    panel.AutoHidenBar.AutoHidenBar_MouseLeave(this, e);
                }
            }

            base.OnMouseLeave(e);
        }
        /// <summary>
        /// Remembers the tab page under the mouse for OnMouseMove, marks it as hit on its caption
        /// and saves its start information before any drag, then records the caption button hit at
        /// this press.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            FlexPanel panel = HitPanel;
            if (panel != null)
            {
                HitPanelWhenLButtonDown = panel;
                HitPanelWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;
                HitPanelWhenLButtonDown.SaveStartInformation();
            }
            HitButtonIDWhenLeftButtonPressed = LastHitButtonID;

            base.OnMouseLeftButtonDown(e);
        }
        /// <summary>
        /// Ends any pending drag: the remembered page's hit result is reset and the reference
        /// cleared.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (HitPanelWhenLButtonDown != null)
            {
                HitPanelWhenLButtonDown.HitResult = HitTestValues.HTNOWHERE;
            }
            HitPanelWhenLButtonDown = null;

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Takes a page out of the sheet as a floating panel. Its ID is removed from its parent's
        /// stored pages; if one or none remain, that list is cleared and, unless persistent, the
        /// parent leaves the stored order. With exactly two pages, counting pending, the two-page
        /// RestoreToPanels path runs. Otherwise the page is removed and floated at its mouse-down
        /// position with its undocked size.
        /// </summary>
        internal void DragOutPage(FlexPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            PSettings parentSetting = null;
            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(panel.ParentTabSheetID, ref parentSetting))
            {
                parentSetting.RemoveChildPageID(panel.ID);

                if (parentSetting.GetPagesCount() <= 1)
                {
                    parentSetting.RemoveAllChildPageIDs();
                    if (!ResourcesManager.IsObjectLayoutPersistent(panel.ParentTabSheetID))
                    {
                        TallaTorDockingManager.MDIParent.Settings.RemovePanelIDFromOrderList(panel.ParentTabSheetID);
                    }
                }
            }

            if (TabCount + m_lsAddingPages.Count == 2)
            {
                RestoreToPanels(panel);
            }
            else
            {
                TallaTorDockingManager.ForcedActiveControl = panel;
                panel.SaveStartInformation();

                RemovePage(panel, true);
                panel.DragOutFromSheet();

                panel.SetBoundsAtMDIFrameCoord(new Rect(panel.LeftButtonDownPanelPosAtMDIFrame.X,
                                                        panel.LeftButtonDownPanelPosAtMDIFrame.Y,
                                                        panel.UndockedWidth,
                                                        panel.UndockedHeight));

                panel.UpdateAllSidePanels();

                panel.Refresh();

                LayoutChildren();
                TallaTorDockingManager.ForcedActiveControl = null;
            }
            // Cleared on both paths, after the page has left.
            panel.ParentTabSheetID = -1;
        }
        /// <summary>
        /// Two-page drag-out. Removing the dragged page leaves one page, so RemovePage itself calls
        /// RestoreToPanels(false) and the other page becomes a regular panel. The dragged page then
        /// floats at its mouse-down position. With any other count nothing happens.
        /// </summary>
        internal void RestoreToPanels(FlexPanel draggedPanel)
        {
            if (TabCount + m_lsAddingPages.Count != 2)
            {
                return;
            }

            draggedPanel.SaveStartInformation();

            RemovePage(draggedPanel, false);
            draggedPanel.DragOutFromSheet();

            draggedPanel.SetBoundsAtMDIFrameCoord(new Rect(draggedPanel.LeftButtonDownPanelPosAtMDIFrame.X,
                                                           draggedPanel.LeftButtonDownPanelPosAtMDIFrame.Y,
                                                           draggedPanel.UndockedWidth,
                                                           draggedPanel.UndockedHeight));

            draggedPanel.UpdateAllSidePanels();

            draggedPanel.Refresh();

        }        
        /// <summary>
        /// Has each of the four side panels give back the accessories owned by the page, then
        /// attaches or detaches the main menu and ribbon depending on whether they still have
        /// items. A null page does nothing.
        /// </summary>
        protected void RestoreSelectedPageOwnedAccessories(FlexPanel selectedPage)
        {
            if (selectedPage == null)
            {
                return;
            }

            m_CaptionPanel.RestoreSelectedPageOwnedAccessories(selectedPage);
            m_BottomPanel.RestoreSelectedPageOwnedAccessories(selectedPage);
            m_LeftPanel.RestoreSelectedPageOwnedAccessories(selectedPage);
            m_RightPanel.RestoreSelectedPageOwnedAccessories(selectedPage);

            UpdateMainMenu();
            UpdateMainRibbonMenu();
        }

        /// <summary>
        /// Attaches a page's main menu, ribbon and virtual tool strips to the sheet. Each strip
        /// goes to the side panel matching its dock side; strips with any other dock value are not
        /// added.
        /// </summary>
        internal void AddAccessoriesFrom(FlexPanel panel)
        {
            AddMenuFrom(panel);
            AddRibbonMenuFrom(panel);

            List<VirtualToolStrip> lsVirtualToolStrips = new List<VirtualToolStrip>();

            panel.GetVirtualToolStrips(lsVirtualToolStrips);
            foreach (VirtualToolStrip vts in lsVirtualToolStrips)
            {
                switch (vts.Dock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        {
                            m_CaptionPanel.AddVirtualToolStrip(vts);
                            break;
                        }
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            m_BottomPanel.AddVirtualToolStrip(vts);
                            break;
                        }
                    case FLEX_DOCKING_ALIGN.LEFT:
                        {
                            m_LeftPanel.AddVirtualToolStrip(vts);
                            break;
                        }
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            m_RightPanel.AddVirtualToolStrip(vts);
                            break;
                        }
                }
            }

            Refresh();
        }

        /// <summary>
        /// A menu shown inside a container previewer is left alone; otherwise the caption takes the
        /// page's menu, which may be null.
        /// </summary>
        internal void AddMenuFrom(FlexPanel panel)
        {
            if (panel.MainMenu != null && panel.MainMenu.InsideContainerPreviewer)
            {
                return;
            }

            m_CaptionPanel.MainMenu = panel.MainMenu;
            UpdateMainMenu();
        }

        /// <summary>
        /// Works like AddMenuFrom for the ribbon. A pinned page ribbon also pins the sheet's ribbon
        /// and reopens the panel of its selected, checked tab.
        /// </summary>
        internal void AddRibbonMenuFrom(FlexPanel panel)
        {
            if (panel.MainRibbonMenu != null && panel.MainRibbonMenu.InsideContainerPreviewer)
            {
                return;
            }

            m_CaptionPanel.MainRibbonMenu = panel.MainRibbonMenu;
            UpdateMainRibbonMenu();

            if (MainRibbonMenu != null &&
                panel.MainRibbonMenu != null &&
                panel.MainRibbonMenu.Pinned)
            {
                MainRibbonMenu.Pinned = panel.MainRibbonMenu.Pinned;
                if (MainRibbonMenu.SelectedTab != null &&
                    MainRibbonMenu.SelectedTab.Checked &&
                    MainRibbonMenu.SelectedTab.RibbonPanel != null)
                {
                    MainRibbonMenu.SelectedTab.ShowRibbonPanel(false);
                    MainRibbonMenu.SelectedTab.Refresh();
                }
            }
        }
        /// <summary>
        /// Keeps the ribbon in the caption only while it has children: an empty ribbon is detached,
        /// and a non-empty, unparented one is added.
        /// </summary>
        internal void UpdateMainRibbonMenu()
        {
            if (MainRibbonMenu != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                if (MainRibbonMenu.Children.Count == 0)
                {
                    if (MainRibbonMenu.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(MainRibbonMenu);
                    }
                }
                else if (MainRibbonMenu.Parent == null)
                {
                    CaptionPanel.Children.Add(MainRibbonMenu);
                }
            }
        }
        /// <summary>
        /// Same rule as UpdateMainRibbonMenu, applied to the main menu.
        /// </summary>
        internal void UpdateMainMenu()
        {
            if (MainMenu != null && !MainMenu.InsideContainerPreviewer)
            {
                if (MainMenu.Children.Count == 0)
                {
                    if (MainMenu.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(MainMenu);
                    }
                }
                else if (MainMenu.Parent == null)
                {
                    CaptionPanel.Children.Add(MainMenu);
                }
            }
        }
        /// <summary>
        /// Blocks the caller on the same event set as the add and insert workers: each pending
        /// page's animation and first-layout events, then the sheet's first-layout event.
        /// </summary>
        protected override void WaitForAllEvents()
        {
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nCount = aAddingInfos.Length;
            ManualResetEvent[] hs = new ManualResetEvent[nCount * 2 + 1];
            if (nCount > 0)
            {
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    AddPageInfo pageInfo = aAddingInfos[i];
                    FlexPanel panel = pageInfo.m_Page as FlexPanel;

                    hs[i * 2] = panel.AnimatePanel.Event;
                    hs[i * 2 + 1] = panel.FirstLayoutDoneEvent;
                }
            }
            hs[nCount * 2] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(hs);
        }
        /// <summary>
        /// Passes dTranslation to ShiftStartInformaion on the AnimatePanel of each animating page,
        /// whether added or pending.
        /// </summary>
        protected override void TranslateAnimatingPages(double dTranslation)
        {
            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel.IsAnimating)
                {
                    panel.AnimatePanel.ShiftStartInformaion(dTranslation);
                }
            }
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexPanel panel = info.m_Page as FlexPanel;
                if (panel.IsAnimating)
                {
                    panel.AnimatePanel.ShiftStartInformaion(dTranslation);
                }
            }
        }
        /// <summary>
        /// The tab strip is a child only while the sheet is not auto-hidden. Nothing changes until
        /// the sheet has a parent.
        /// </summary>
        protected void UpdateTabsPanel()
        {
            if (Parent == null)
            {
                return;
            }

            if (m_TabsPanel != null)
            {
                if (AutoHide)
                {
                    if (Children.Contains(m_TabsPanel))
                    {
                        Children.Remove(m_TabsPanel);
                    }
                }
                else
                {
                    if (!Children.Contains(m_TabsPanel))
                    {
                        Children.Add(m_TabsPanel);
                    }
                }
            }
        }
        /// <summary>
        /// The item's Tag holds the page ID set in ShowPanelsList. The list is closed before the
        /// selection changes; a page that has left since the list opened gives -1, which
        /// DoSetSelectedIndex ignores.
        /// </summary>
        protected void DropDownPanelsListMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is FlexMenuItem))
            {
                return;
            }

            FlexMenuItem item = e.ClickedItem as FlexMenuItem;
            long nPageID = (long)item.Tag;
            int nIndex = GetPageIndex(nPageID);

            ClosePanelsList();

            SelectedIndex = nIndex;

            DropDownPanelsListMenu.Close(true);
        }

        /// <summary>
        /// Merges the current tab order into the stored historical page order without losing pages
        /// that are no longer present. For each page it searches forward from the previous anchor.
        /// If the page is found, that position becomes the anchor; if not, any earlier copy is
        /// removed and the ID goes right after the anchor. Example: history A,B,C and tabs A,D,C
        /// give A,D,B,C. Skipped with no pages or settings, before the first layout, or while adds
        /// are pending.
        /// </summary>
        protected override void UpdateHistoricalPagesID()
        {
            if (m_lsTabPages.Count() == 0 || PanelSettings == null || !FirstLayoutDone || m_lsAddingPages.Count > 0)
            {
                return;
            }

            List<long> historicalPagesID = PanelSettings.HistoricalPagesID.ToList();
            int nStartIndex = 0;
            foreach (FlexPanel panel in m_lsTabPages)
            {
                long nPageID = panel.ID;      
                // Each page ID is also removed from the historical virtual-page IDs.
                TallaTorDockingManager.RemoveHistoricalVirtualPageID(nPageID);

                //find nPageID in the historical pages from nStartIndex on and continue from there
                int nHistoricalPagesIDCount = historicalPagesID.Count;
                bool bFound = false;
                for (int j = nStartIndex; j < nHistoricalPagesIDCount; j++)
                {
                    long nSameIndexPageID = historicalPagesID[j];
                    if (nPageID == nSameIndexPageID)
                    {
                        nStartIndex = j;
                        bFound = true;
                        break;
                    }
                }

                // Example: history B,A and tabs A,B. A is found at 1. B is not found from 1 on, so
                // the earlier B is removed (the anchor drops from 1 to 0), the anchor moves to 1
                // and B is appended, giving A,B.
                if (!bFound)
                {
                    if (historicalPagesID.Contains(nPageID))
                    {
                        historicalPagesID.Remove(nPageID);
                        nStartIndex -= 1;
                    }
                    nStartIndex += 1;
                    if (nStartIndex >= historicalPagesID.Count)
                    {
                        historicalPagesID.Add(nPageID);
                    }
                    else
                    {
                        historicalPagesID.Insert(nStartIndex, nPageID);
                    }
                }
            }

            long[] newHistoricalPagesID = new long[historicalPagesID.Count];
            historicalPagesID.CopyTo(newHistoricalPagesID);
            PanelSettings.HistoricalPagesID = newHistoricalPagesID;
        }

        /// <summary>
        /// Sets each pending page's animation and first-layout events so the worker threads waiting
        /// on them can return, then releases the threads of pending pages, added pages and the
        /// sheet itself.
        /// </summary>
        internal override void ReleaseAllThreads()
        {
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexPanel panel = (FlexPanel)info.m_Page;
                if (panel.AnimatePanel != null)
                {
                    panel.AnimatePanel.Event.Set();
                    panel.FirstLayoutDoneEvent.Set();
                }

                panel.ReleaseAllThreads();
            }
            foreach (FlexPanel panel in m_lsTabPages)
            {
                panel.ReleaseAllThreads();
            }
            base.ReleaseAllThreads();
        }

        /// <summary>
        /// Hides or shows a page's tab by ID and lays out the strip again; other attribute values
        /// only trigger the layout.
        /// </summary>
        public void SetTabsAttribute(long nPageID,
                                     TABATTRIBUTE nAttribute)
        {
            switch (nAttribute)
            {
                case TABATTRIBUTE.TAB_INVISIBLE:
                    MakeTabInvisible(nPageID);
                    break;
                case TABATTRIBUTE.TAB_VISIBLE:
                    MakeTabVisible(nPageID);
                    break;
            }

            LayoutChildren();
        }

        /// <summary>
        /// Hiding the selected page's tab first rotates the selection left. That change completes
        /// later on the dispatcher, after the ID below has been recorded. An ID that is already
        /// hidden is ignored.
        /// </summary>
        private void MakeTabInvisible(long nPageID)
        {
            FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPageID);
            if (m_lsInvisibleTabPages.Contains(nPageID))
            {
                return;
            }
            if (panel != null)
            {
                if (panel == SelectedTab)
                {
                    LeftRotateSelectedTab();
                }

                if (m_TabsPanel.Children.Contains(panel.Tab))
                {
                    m_TabsPanel.Children.Remove(panel.Tab);
                }
            }

            m_lsInvisibleTabPages.Add(nPageID);
        }
        /// <summary>
        /// Only forgets the ID; the LayoutChildren call in SetTabsAttribute puts the tab back.
        /// </summary>
        private void MakeTabVisible(long nPageID)
        {
            FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPageID);
            if (!m_lsInvisibleTabPages.Contains(nPageID))
            {
                return;
            }

            m_lsInvisibleTabPages.Remove(nPageID);
        }

        /// <summary>
        /// Raised by DoSetSelectedIndex on the UI thread after the content switch.
        /// </summary>
        public event SelectedIndexChangedEventhandler SelectedIndexChanged;

        #region
        /// <summary>
        /// Count of added pages only; pending pages are not included.
        /// </summary>
        public int TabCount
        {
            get
            {
                return TabPages.Count();
            }
        }
        /// <summary>
        /// Number of tab slots that fit across the sheet, capped by the number of pages with
        /// visible tabs. One caption-button width plus 1 is kept for the drop-down button, the
        /// first tab takes a full item width, and each further tab takes 20 less. Example: width
        /// 400, a 16-wide button and a 100-wide item: 400-17-100 = 283, then 203, 123 and 43,
        /// giving 4 slots.
        /// </summary>
        protected int VisibleTabCount
        {
            get
            {
                Size captionButtonSize = SystemInformation.MediumCaptionButtonSize;

                int nParameterPanelWidth = (int)Math.Floor(Width);

                int nButtonCount = 1; //drop-down button
                int nWidth = nParameterPanelWidth - ((int)captionButtonSize.Width + 1) * nButtonCount;
                int nCaculated = 1;
                nWidth -= (int)TallaTor.SystemManager.FlexParameters.PanelTabItemSize.Width;
                while (nWidth > (int)TallaTor.SystemManager.FlexParameters.PanelTabItemSize.Width - 20)
                {
                    nWidth -= (int)TallaTor.SystemManager.FlexParameters.PanelTabItemSize.Width - 20;
                    nCaculated += 1;
                }

                // At least one slot is computed, but the cap by visible pages can still give 0,
                // which UpdateVisibleTabs treats as nothing to do.
                nCaculated = Math.Max(nCaculated, 1);
                int nNewVisibleCount = Math.Min(nCaculated, TabPages.Count() - m_lsInvisibleTabPages.Count());

                return nNewVisibleCount;
            }
        }
        /// <summary>
        /// Tab index of the strip's first tab: 0 without a strip or tab, and -1 if that tab belongs
        /// to no added page.
        /// </summary>
        internal int FirstVisibleTabIndex
        {
            get
            {
                if (m_TabsPanel == null)
                {
                    return 0;
                }

                PanelTab firstTab = m_TabsPanel.FirstTab;
                if (firstTab == null)
                {
                    return 0;
                }

                return m_lsTabPages.FindIndex(delegate(FlexPanel x)
                {
                    return x.Tab == firstTab;
                });
            }
        }

        /// <summary>
        /// Same as FirstVisibleTabIndex, for the strip's last tab.
        /// </summary>
        internal int LastVisibleTabIndex
        {
            get
            {
                if (m_TabsPanel == null)
                {
                    return 0;
                }

                PanelTab lastTab = m_TabsPanel.LastTab;
                if (lastTab == null)
                {
                    return 0;
                }

                return m_lsTabPages.FindIndex(delegate(FlexPanel x)
                {
                    return x.Tab == lastTab;
                });
            }
        }

        /// <summary>
        /// Live list of added pages; edits through it raise CollectionChanged.
        /// </summary>
        public FlexCollection<FlexPanel> TabPages
        {
            get
            {
                return m_lsTabPages;
            }
        }

        internal int GetPageIndex(PanelTab tab)
        {
            int nIndex = -1;
            int nCount = TabPages.Count();
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (tab == TabPages[nIndex].Tab)
                {
                    return nIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Range-checked lookup that returns null outside 0..TabCount-1.
        /// </summary>
        public FlexPanel GetPage(int nIndex)
        {
            if (nIndex >= TabCount || nIndex < 0)
            {
                return null;
            }

            FlexPanel pg = TabPages[nIndex];

            return pg;
        }
        /// <summary>
        /// Snapshot array of the added pages, so callers can keep iterating while the live list
        /// changes.
        /// </summary>
        public FlexPanel[] GetTabPages()
        {
            FlexPanel[] pgs = new FlexPanel[TabPages.Count()];
            TabPages.CopyTo(pgs);

            return pgs;
        }
        public int GetPageIndex(FlexPanel panel)
        {
            int nIndex = -1;
            int nCount = TabPages.Count();
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (panel == TabPages[nIndex])
                {
                    return nIndex;
                }
            }

            return -1;
        }
        public int GetPageIndex(long nPageID)
        {
            int nIndex = -1;
            int nCount = TabPages.Count();
            for (nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (nPageID == TabPages[nIndex].ID)
                {
                    return nIndex;
                }
            }

            return -1;
        }
        /// <summary>
        /// Index a page will have once pending adds complete. Added pages come first, then pending
        /// entries in list order: appended for -1, otherwise inserted at their index, clamped to
        /// the list. Example: added A,B and a pending insert of C at 1 give A,C,B, so C's overall
        /// index is 1.
        /// </summary>
        internal int GetOverAllPageIndex(long nPageID)
        {
            List<FlexPanel> lsPageIncludingAdding = new List<FlexPanel>();
            foreach (FlexPanel pg in TabPages)
            {
                lsPageIncludingAdding.Add(pg);
            }
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                if (info.m_nInsertIndex == -1)
                {
                    lsPageIncludingAdding.Add(info.m_Page as FlexPanel);
                }
                else
                {
                    int nIndex = info.m_nInsertIndex;
                    if (nIndex < 0 || nIndex > lsPageIncludingAdding.Count)
                    {
                        nIndex = lsPageIncludingAdding.Count;
                    }

                    lsPageIncludingAdding.Insert(nIndex, info.m_Page as FlexPanel);
                }
            }

            int i = 0;
            int nCount = lsPageIncludingAdding.Count;
            for (i = 0; i < nCount; i++)
            {
                FlexPanel panel = lsPageIncludingAdding[i];
                if (panel.ID == nPageID)
                {
                    return i;
                }
            }

            lsPageIncludingAdding.Clear();

            return -1;
        }

        internal FlexPanel HitPanelWhenLButtonDown
        {
            get
            {
                return m_HitPanelWhenLButtonDown;
            }
            set
            {
                m_HitPanelWhenLButtonDown = value;
            }
        }
        /// <summary>
        /// Requests a selection and, when bUpdateSettings is false, leaves the stored SIndex alone.
        /// The change happens later on a worker thread and the dispatcher, not here.
        /// </summary>
        internal void SetSelectedIndex(int nSelectedIndex, bool bUpdateSettings)
        {
            Thread t = new Thread(SetSelectedIndexThreadProc);

            SetSelectedIndexInfo info = new SetSelectedIndexInfo();
            info.m_nSelectedIndex = nSelectedIndex;
            info.m_bUpdateSettings = bUpdateSettings;
            info.m_Thread = t;
            m_lsThreads.Add(t);

            t.Start(info);
        }
        /// <summary>
        /// Reads return m_nSelectedTabIndex. Writes start an asynchronous change that also updates
        /// the stored SIndex, so reading right after a write still returns the old index.
        /// </summary>
        public virtual int SelectedIndex
        {
            get
            {
                return m_nSelectedTabIndex;
            }
            set
            {
                Thread t = new Thread(SetSelectedIndexThreadProc);

                SetSelectedIndexInfo info = new SetSelectedIndexInfo();
                info.m_nSelectedIndex = value;
                info.m_bUpdateSettings = true;
                info.m_Thread = t;
                m_lsThreads.Add(t);

                t.Start(info);
            }
        }
        /// <summary>
        /// Waits, then dispatches DoSetSelectedIndex. Each pending page contributes three events,
        /// its animation, first-layout and AddInsertPageEvent, plus the sheet's first-layout event
        /// in the last slot; one pending page gives four slots. Waiting on AddInsertPageEvent keeps
        /// the selection from running before pending pages are in the list.
        /// </summary>
        internal void SetSelectedIndexThreadProc(Object data)
        {
            Thread.BeginCriticalRegion();
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nCount = aAddingInfos.Length;
            ManualResetEvent[] hs = new ManualResetEvent[nCount * 3 + 1];
            if (nCount > 0)
            {
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    AddPageInfo pageInfo = aAddingInfos[i];
                    FlexPanel panel = pageInfo.m_Page as FlexPanel;

                    hs[i * 3] = panel.AnimatePanel.Event;
                    hs[i * 3 + 1] = panel.FirstLayoutDoneEvent;
                    hs[i * 3 + 2] = panel.AddInsertPageEvent;
                }
            }
            hs[nCount * 3] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(hs);

            Thread thread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }

            SetSelectedIndexInfo info = data as SetSelectedIndexInfo;
            
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                new Action(delegate
                {
                    DoSetSelectedIndex(this, info);
                }));

            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// Static entry point used by the dispatched delegate.
        /// </summary>
        internal static void DoSetSelectedIndex(FlexPanelTabSheet sheet, SetSelectedIndexInfo info)
        {
            sheet.DoSetSelectedIndex(info.m_nSelectedIndex, info.m_bUpdateSettings);
        }

        /// <summary>
        /// Switches the shown page on the UI thread. Negative indexes, an empty sheet and the
        /// current index are ignored; a larger index is clamped to the last page, so 9 with four
        /// pages becomes 3.
        /// </summary>
        internal void DoSetSelectedIndex(int nSelectedIndex, bool bUpdateSettings)
        {
            if (nSelectedIndex < 0 || TabCount == 0 || nSelectedIndex == m_nSelectedTabIndex)
            {
                return;
            }
            
            int nOldSelectedIndex = m_nSelectedTabIndex;
            FlexPanel oldPage = SelectedTab;

            nSelectedIndex = nSelectedIndex < TabCount ? nSelectedIndex : TabCount - 1;
            FlexPanel panel = m_lsTabPages[nSelectedIndex];
            // A page with a hidden tab is skipped: the search moves right to the next visible tab,
            // wrapping to the first, and returns without a change if none is found.
            if (m_lsInvisibleTabPages.Contains(panel.ID))
            {
                //adding find valid page
                bool bTargetFound = false;
                do
                {
                    if (nSelectedIndex >= TabCount - 1)
                    {
                        nSelectedIndex = 0;
                        for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex++)
                        {
                            panel = m_lsTabPages[nSelectedIndex];
                            if (!m_lsInvisibleTabPages.Contains(panel.ID))
                            {
                                bTargetFound = true;
                                break;
                            }
                        }
                        if (!bTargetFound)
                        {
                            return;
                        }
                    }
                    else
                    {
                        nSelectedIndex++;
                        for (; nSelectedIndex <= TabCount - 1 && nSelectedIndex >= 0; nSelectedIndex++)
                        {
                            panel = m_lsTabPages[nSelectedIndex];
                            if (!m_lsInvisibleTabPages.Contains(panel.ID))
                            {
                                bTargetFound = true;
                                break;
                            }
                        }
                    }
                } while (!bTargetFound && m_lsAddingPages.Count == 0);
            }
            // The index is committed before the same-page check, so an index that moved together
            // with its page is corrected without a content switch.
            m_nSelectedTabIndex = nSelectedIndex;

            FlexPanel newSelectedPage = GetPage(SelectedIndex);
            if (newSelectedPage == oldPage)
            {
                return;
            }

            // DataContext is cleared during the switch and set to the new page's DataContext at
            // the end.
            DataContext = null;

            int nVisibleTabIndex = FirstVisibleTabIndex;
            int nLastVisibleTabIndex = LastVisibleTabIndex;
            // The strip scrolls so the new selection is visible: it fills forward from the
            // selection when it lies left of the first visible tab, and backward to it when it
            // lies right of the last.
            if (m_nSelectedTabIndex < nVisibleTabIndex)
            {
                nVisibleTabIndex = m_nSelectedTabIndex;
                UpdateVisibleTabs(nVisibleTabIndex, true);
            }
            else if (m_nSelectedTabIndex > nLastVisibleTabIndex)
            {
                nLastVisibleTabIndex = m_nSelectedTabIndex;
                UpdateVisibleTabs(nLastVisibleTabIndex, false);
            }

            List<UIElement> lsRemovedChildren = new List<UIElement>();
            if (Content != null)
            {
                lsRemovedChildren.Add(Content);
            }
            // Open menus and ribbon panels are closed before their owner changes.
            if (MainMenu != null)
            {
                MainMenu.CloseSubMenu(null);
            }
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.CloseSubPanel(null, false);
            }

            // The old page gets its content and accessories back before the new page's are moved
            // in.
            if (oldPage != null)
            {
                RemoveChildren(lsRemovedChildren);

                RestoreSelectedPageOwnedAccessories(oldPage);

                oldPage.AddChildren(lsRemovedChildren);
            }

            AddContentFrom(newSelectedPage);

            DataContext = newSelectedPage.DataContext;

            // The index is stored only when requested, so it survives in the settings.
            PSSettings settings = PanelSettings as PSSettings;
            if (bUpdateSettings && settings != null)
            {
                settings.SIndex = m_nSelectedTabIndex;
            }

            LayoutChildren();

            // The old tab's close button and painting are refreshed and its page deactivated; the
            // new tab is brought to the front, refreshed and its page activated.
            if (oldPage != null && oldPage.Tab != null)
            {
                oldPage.Tab.UpdateCloseButton();
                oldPage.Tab.Refresh();

                oldPage.Deactivate();
            }
            if (newSelectedPage.Tab != null)
            {
                //bring selectd tab to front
                TallaTorUtil.BringToFront(newSelectedPage.Tab);

                newSelectedPage.Tab.UpdateCloseButton();
                newSelectedPage.Tab.Refresh();

                newSelectedPage.Activate();
            }


            if (m_CaptionPanel != null)
            {
                m_CaptionPanel.InvalidateCaptionArea();
            }

            // Listeners see the change after content, tabs and caption have been updated.
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChangedEventArgs args = new SelectedIndexChangedEventArgs();
                args.OldSelectedIndex = nOldSelectedIndex;
                args.NewSelectedIndex = m_nSelectedTabIndex;
                SelectedIndexChanged(this, args);
            }

            if (MainRibbonMenu != null &&
                MainRibbonMenu.Parent != null &&
                MainRibbonMenu.SelectedTab != null)
            {
                MainRibbonMenu.SelectedTab.Refresh();
            }
        }

        /// <summary>
        /// Page at SelectedIndex, or null when none is selected or the index is out of range.
        /// </summary>
        public virtual FlexPanel SelectedTab
        {
            get
            {
                if (SelectedIndex < 0)
                {
                    return null;
                }

                return GetPage(SelectedIndex);
            }
        }

        /// <summary>
        /// First page whose tab reports Hit, or null when none does.
        /// </summary>
        private FlexPanel HitPanel
        {
            get
            {
                int nIndex = -1;
                int nCount = TabPages.Count();
                for (nIndex = 0; nIndex < nCount; nIndex++)
                {
                    FlexPanel panel = TabPages[nIndex];
                    if (panel != null && panel.Tab != null && panel.Tab.Hit)
                    {
                        return panel;
                    }
                }

                return null;
            }
        }

        internal bool AllowChangeChild
        {
            get
            {
                return m_bAllowChangeChild;
            }
        }

        /// <summary>
        /// True for a page that is added or still pending.
        /// </summary>
        internal bool Contains(FlexPanel panel)
        {
            return (TabPages.Find(delegate(FlexPanel FoundPanel)
            {
                return FoundPanel == panel;
            }) != null ||
                    m_lsAddingPages.Find(delegate(AddPageInfo FoundInfo)
                    {
                        return FoundInfo.m_Page == panel;
                    }) != null);
        }

        /// <summary>
        /// Selects the page owning the tab; the change completes asynchronously through the
        /// SelectedIndex setter.
        /// </summary>
        internal void SelectTab(PanelTab tab)
        {
            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel != null && panel.Tab == tab)
                {
                    int index = GetPageIndex(panel);
                    SelectedIndex = index;
                    return;
                }
            }
        }

        internal bool IsSelected(PanelTab tab)
        {
            FlexPanel panel = SelectedTab;
            if (panel == null)
            {
                return false;
            }

            return (panel.Tab == tab);
        }

        internal string GetTabTitle(PanelTab tab)
        {
            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel != null && panel.Tab == tab)
                {
                    return panel.Title;
                }
            }
            
            return null;
        }

        internal ImageSource GetTabIcon(PanelTab tab)
        {
            foreach (FlexPanel panel in m_lsTabPages)
            {
                if (panel != null && panel.Tab == tab)
                {
                    return panel.Icon;
                }
            }

            return null;
        }
        #endregion
        /// <summary>
        /// True when more pages have visible tabs than fit: 5 pages, 1 hidden and 3 slots give 3
        /// &lt; 4.
        /// </summary>
        internal bool ShowDropDownButton
        {
            get
            {
                return VisibleTabCount < m_lsTabPages.Count() - m_lsInvisibleTabPages.Count();
            }
        }

        #region override
        /// <summary>
        /// The sheet's own frame parts are not external; any other child, such as hosted page
        /// content, counts as external.
        /// </summary>
        internal override bool IsExternalChild(UIElement child)
        {
            if (child == null)
            {
                return false;
            }
            else if (child == m_CaptionPanel ||
                     child == m_LeftPanel ||
                     child == m_RightPanel ||
                     child == m_BottomPanel ||
                     child == m_Border ||
                     child == m_ClientAreaBorder ||
                     child == m_TabsPanel ||
                     child == m_ShaderPanel)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no title of its own, the sheet shows the selected page's title. The caption is
        /// repainted whenever the stored title changes.
        /// </summary>
        public override string Title
        {
            get
            {
                if (m_csTitle == null)
                {
                    FlexPanel panel = SelectedTab;
                    if (panel != null)
                    {
                        return panel.Title;
                    }
                }

                return m_csTitle;
            }
            set
            {
                if (m_csTitle == value)
                {
                    return;
                }

                m_csTitle = value;

                if (m_CaptionPanel != null)
                {
                    m_CaptionPanel.InvalidateCaptionArea();
                }
            }
        }

        /// <summary>
        /// With no icon of its own, the sheet uses the selected page's icon, or the default icon
        /// loaded through BitmapFrame.Create when no page is selected.
        /// </summary>
        public override ImageSource Icon
        {
            get
            {
                if (m_Icon == null)
                {
                    FlexPanel panel = SelectedTab;
                    if (panel != null)
                    {
                        return panel.Icon;
                    }
                    else
                    {
                        Uri uri = TallaTorUtil.GetDefaultIcon();
                        return BitmapFrame.Create(uri);
                    }
                }

                return m_Icon;
            }
            set
            {
                m_Icon = value;
            }
        }

        internal FlexDropDownMenu DropDownPanelsListMenu
        {
            get
            {
                return m_DropDownPanelsListMenu;
            }
        }
        /// <summary>
        /// Looks up the button in the caption first, then in the tab strip; returns null when
        /// neither has it.
        /// </summary>
        internal override String GetButtonToolTipText(CAPTION_BUTTONS_ID nCaptionButtonID)
        {
            MDICaptionButton btn = m_CaptionPanel.GetCaptionButton(nCaptionButtonID);
            if (btn != null)
            {
                return btn.GetToolTipText();
            }
            else
            {
                btn = m_TabsPanel.GetCaptionButton(nCaptionButtonID);
                if (btn != null)
                {
                    return btn.GetToolTipText();
                }
            }
            return null;
        }


        /// <summary>
        /// Always false when auto-hide is not allowed. The setter ignores unchanged values,
        /// disallowed auto-hide, an undocked sheet, and writes while a panel is being unpinned.
        /// After a change, once settings exist, it updates the tab strip and repaints.
        /// </summary>
        public override bool AutoHide
        {
            get
            {
                if (!AllowAutoHide)
                {
                    return false;
                }
                
                return base.AutoHide;
            }
            set
            {
                if (m_bAutoHide == value   ||
                    !AllowAutoHide         ||
                   FlexDock == FLEX_DOCKING_ALIGN.NONE ||
                   TallaTorDockingManager.IsPanelDuringUnpin())
                {
                    return;
                }

                base.AutoHide = value;
                if (PanelSettings == null)
                {
                    return;
                }

                UpdateTabsPanel();
                Refresh();
            }
        }

        /// <summary>
        /// Animation is forced off while the MDI window has no source, document layout is
        /// suspended, or a full relayout, first-layout init, close or workspace import is running;
        /// otherwise the stored value applies.
        /// </summary>
        public override bool NoAnimate
        {
            get
            {
                if (!TallaTorDockingManager.MDIParent.SourceInitialized    ||
                    TallaTorDockingManager.SuspendDocumentLayout > 0       ||
                    TallaTorDockingManager.MDIParent.DuringRelayOutAll     ||
                    TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit ||
                    TallaTorDockingManager.MDIParent.MDIClosing            ||
                    TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                {
                    return true;
                }                

                return base.NoAnimate;
            }
            set
            {
                base.NoAnimate = value;
            }
        }

        /// <summary>
        /// Setting the flag also sets it on each page listed in CIDs and on their stored records;
        /// the sheet's own record gets it only after the first layout.
        /// </summary>
        public override bool PageOfVirtualSheet
        {
            get
            {
                return base.PageOfVirtualSheet;
            }
            internal set
            {
                if (m_bPageOfVirtualSheet == value)
                {
                    return;
                }

                m_bPageOfVirtualSheet = value;
                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.PVS = value;
                }

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.PageOfVirtualSheet = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.PVS = value;
                    }
                }
            }
        }

        /// <summary>
        /// A new value is stored in the sheet's record after the first layout, and pushed to each
        /// added page but not to pending ones.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal override long ParentVirtualSheetID
        {
            get
            {
                return m_nParentVirtualSheetID;
            }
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

                int nCount = TabCount;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    FlexPanel panel = GetPage(i);
                    panel.ParentVirtualSheetID = value;
                }
            }
        }

        /// <summary>
        /// Live pending-add list; MergeTabSheet copies it before the source sheet is destroyed.
        /// </summary>
        internal List<AddPageInfo> AddingPages
        {
            get
            {
                return m_lsAddingPages;
            }
        }
        /// <summary>
        /// In the designer the sheet reports NONE and passes writes straight to the base. A real
        /// change is pushed to each page in CIDs through CopyInformationFromPanel and written into
        /// their records.
        /// </summary>
        internal override FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                if (DesignMode)
                {
                    return FLEX_DOCKING_ALIGN.NONE;
                }

                return m_nFlexDock;
            }
            set
            {
                if (DesignMode)
                {
                    base.FlexDock = value;
                    return;
                }

                if (m_nFlexDock == value)
                {
                    return;
                }
                base.FlexDock = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.CopyInformationFromPanel(this);
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.Dock = value;
                    }
                }
            }
        }
        /// <summary>
        /// Writes are ignored during workspace import; otherwise the value is propagated to each
        /// listed page and its record.
        /// </summary>
        internal override FLEX_DOCKING_ALIGN PreviousFlexDock
        {
            get
            {
                return base.PreviousFlexDock;
            }
            set
            {
                if (TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                {
                    return;
                }

                if (DesignMode)
                {
                    base.PreviousFlexDock = value;
                    return;
                }

                base.PreviousFlexDock = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.PreviousFlexDock = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.PreviousFlexDock = value;
                    }
                }
            }
        }

        /// <summary>
        /// In full view, the value is stored as DockedWidth_FullView, and the normal width is left
        /// alone unless its ratio is NaN. The ratio is the width, but at least
        /// MinimumDocumentWidth, over the MDI client width: 300 with a 200 minimum and a 1200-wide
        /// client gives 0.25. An unchanged ratio stops here unless forced; otherwise the width goes
        /// to each listed page and the ratio to their records.
        /// </summary>
        internal override double DockedWidth
        {
            get
            {
                return base.DockedWidth;
            }
            set
            {
                bool bForced = false;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    DockedWidth_FullView = value;
                    if (!double.IsNaN(m_dDockedWidthRatio))
                    {
                        return;
                    }
                    else
                    {
                        bForced = true;
                    }
                }

                Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double nNewRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentWidth) / clientAreaSize.Width;
                if (nNewRatio == m_dDockedWidthRatio && !bForced)
                {
                    return;
                }

                base.DockedWidth = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedWidth = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DWidthRatio = nNewRatio;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of DockedWidth, using MinimumDocumentHeight and the client height:
        /// 150 in an 800-high client with a 100 minimum gives 0.1875.
        /// </summary>
        internal override double DockedHeight
        {
            get
            {
                return base.DockedHeight;
            }
            set
            {
                bool bForced = false;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    DockedHeight_FullView = value;
                    if (!double.IsNaN(m_dDockedHeightRatio))
                    {
                        return;
                    }
                    else
                    {
                        bForced = true;
                    }
                }

                Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double nNewRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentHeight) / clientAreaSize.Height;
                if (nNewRatio == m_dDockedHeightRatio && !bForced)
                {
                    return;
                }

                base.DockedHeight = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedHeight = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DHeightRatio = nNewRatio;
                    }
                }
            }
        }
        /// <summary>
        /// Pushes a new docked width ratio to the sheet, each listed page and their records.
        /// </summary>
        internal override double DockedWidthRatio
        {
            get
            {
                return base.DockedWidthRatio;
            }
            set
            {
                if (m_dDockedWidthRatio == value)
                {
                    return;
                }

                base.DockedWidthRatio = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedWidthRatio = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DWidthRatio = value;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of DockedWidthRatio.
        /// </summary>
        internal override double DockedHeightRatio
        {
            get
            {
                return base.DockedHeightRatio;
            }
            set
            {
                if (m_dDockedHeightRatio == value)
                {
                    return;
                }

                base.DockedHeightRatio = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedHeightRatio = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DHeightRatio = value;
                    }
                }
            }
        }
        /// <summary>
        /// Pushes the full-view width to each listed page through its DockedWidth setter, and into
        /// their records' DWidth_FullView.
        /// </summary>
        internal override double DockedWidth_FullView
        {
            get
            {
                return base.DockedWidth_FullView;
            }
            set
            {
                if (m_dDockedWidth_FullView == value)
                {
                    return;
                }

                base.DockedWidth_FullView = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedWidth = m_dDockedWidth_FullView;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DWidth_FullView = m_dDockedWidth_FullView;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of DockedWidth_FullView, pushed through each page's DockedHeight.
        /// </summary>
        internal override double DockedHeight_FullView
        {
            get
            {
                return base.DockedHeight_FullView;
            }
            set
            {
                if (m_dDockedHeight_FullView == value)
                {
                    return;
                }

                base.DockedHeight_FullView = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.DockedHeight = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.DHeight_FullView = value;
                    }
                }
            }
        }

        /// <summary>
        /// Undocked counterpart of DockedWidth. In full view UndockedWidth_FullView is stored; the
        /// ratio uses MinimumDocumentWidth and the client width; the value and the ratio go to each
        /// listed page and record.
        /// </summary>
        internal override double UndockedWidth
        {
            get
            {
                return base.UndockedWidth;
            }
            set
            {
                bool bForced = false;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    UndockedWidth_FullView = value;
                    if (!double.IsNaN(m_dUndockedWidthRatio))
                    {
                        return;
                    }
                    else
                    {
                        bForced = true;
                    }
                }

                Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double nNewRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentWidth) / clientAreaSize.Width;
                if (nNewRatio == m_dUndockedWidthRatio && !bForced)
                {
                    return;
                }

                base.UndockedWidth = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedWidth = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDWidthRatio = nNewRatio;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of UndockedWidth, using MinimumDocumentHeight and the client height.
        /// </summary>
        internal override double UndockedHeight
        {
            get
            {
                return base.UndockedHeight;
            }
            set
            {
                bool bForced = false;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    UndockedHeight_FullView = value;
                    if (!double.IsNaN(m_dUndockedHeightRatio))
                    {
                        return;
                    }
                    else
                    {
                        bForced = true;
                    }
                }

                Size clientAreaSize = TallaTorDockingManager.MDIParent.MDIClientAreaSize;
                double nNewRatio = Math.Max(value, (double)SystemManager.FlexParameters.MinimumDocumentHeight) / clientAreaSize.Height;
                if (nNewRatio == m_dUndockedHeightRatio && !bForced)
                {
                    return;
                }

                base.UndockedHeight = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedHeight = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDHeightRatio = nNewRatio;
                    }
                }
            }
        }
        /// <summary>
        /// Pushes a new undocked width ratio to the sheet, each listed page and their records.
        /// </summary>
        internal override double UndockedWidthRatio
        {
            get
            {
                return base.UndockedWidthRatio;
            }
            set
            {
                if (m_dUndockedWidthRatio == value)
                {
                    return;
                }

                base.UndockedWidthRatio = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedWidthRatio = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDWidthRatio = value;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of UndockedWidthRatio.
        /// </summary>
        internal override double UndockedHeightRatio
        {
            get
            {
                return base.UndockedHeightRatio;
            }
            set
            {
                if (m_dUndockedHeightRatio == value)
                {
                    return;
                }

                base.UndockedHeightRatio = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedHeightRatio = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDHeightRatio = value;
                    }
                }
            }
        }
        /// <summary>
        /// Pushes the full-view undocked width to each listed page's UndockedWidth and to their
        /// records.
        /// </summary>
        internal override double UndockedWidth_FullView
        {
            get
            {
                return base.UndockedWidth_FullView;
            }
            set
            {
                if (m_dUndockedWidth_FullView == value)
                {
                    return;
                }

                base.UndockedWidth_FullView = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedWidth = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDWidth_FullView = value;
                    }
                }
            }
        }
        /// <summary>
        /// Height counterpart of UndockedWidth_FullView.
        /// </summary>
        internal override double UndockedHeight_FullView
        {
            get
            {
                return base.UndockedHeight_FullView;
            }
            set
            {
                if (m_dUndockedHeight_FullView == value)
                {
                    return;
                }

                base.UndockedHeight_FullView = value;

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.UndockedHeight = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDHeight_FullView = value;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the undocked location as a ratio of the MDI frame size: 300,200 in a 1200x800
        /// frame gives 0.25,0.25. Invalid points and unchanged ratios are ignored. The ratio
        /// reaches the sheet's record after the first layout, and the point and ratio go to each
        /// listed page and record.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal override Point PanelLocation_UnDockedAtMDIFrame
        {
            get
            {
                return base.PanelLocation_UnDockedAtMDIFrame;
            }
            set
            {
                if (MathUtil.MyUtil.IsPointInvalid(value))
                {
                    return;
                }

                Size size = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                Point newRatioPos = new Point(value.X / size.Width, value.Y / size.Height);
                if (m_ptPanelLocation_UnDockedAtMDIFrameRatio.X == newRatioPos.X &&
                    m_ptPanelLocation_UnDockedAtMDIFrameRatio.Y == newRatioPos.Y)
                {
                    return;
                }
                m_ptPanelLocation_UnDockedAtMDIFrameRatio = newRatioPos;

                if (PanelSettings != null && FirstLayoutDone)
                {
                    PanelSettings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
                }

                if (PanelSettings == null)
                {
                    return;
                }

                PSSettings settings = PanelSettings as PSSettings;
                int nPages = settings.CIDs.Length;
                int i = 0;
                for (i = 0; i < nPages; i++)
                {
                    long nPanelID = settings.CIDs[i];
                    FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                    if (panel != null)
                    {
                        panel.PanelLocation_UnDockedAtMDIFrame = value;
                    }
                    PSettings pageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                    {
                        pageSettings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
                    }
                }
            }
        }

        /// <summary>
        /// Inner client rectangle in MDI frame coordinates. The left edge is the left panel's right
        /// or the border; the right edge is the right panel's left or the inner right border; the
        /// top is the caption's bottom; the bottom is the bottom panel's top, else the tab strip's
        /// top, else the inner bottom border. Empty when the sheet's bounds are invalid or the area
        /// has no width or height. The corner is converted through screen coordinates.
        /// </summary>
        internal override Rect ClientRectangleAtMDIFrame
        {
            get
            {
                double nCaptionHeight, nLeftWidth, nRightWidth, nBottomHeight;
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    return Rect.Empty;
                }

                nCaptionHeight = SystemInformation.CaptionHeight;

                double nBorderThickness = BorderThickness;

                nLeftWidth = m_LeftPanel.Parent == null
                                           ? nBorderThickness
                                           : (m_LeftPanel.Bounds.IsEmpty
                                             ? nBorderThickness
                                             : m_LeftPanel.Bounds.Right);
                nRightWidth = m_RightPanel.Parent == null
                                            ? Width - nBorderThickness
                                            : (m_RightPanel.Bounds.IsEmpty
                                            ? Width - nBorderThickness
                                            : m_RightPanel.Bounds.Left);

                nCaptionHeight = !m_CaptionPanel.Bounds.IsEmpty ? m_CaptionPanel.Bounds.Bottom : 0;
                nBottomHeight = Height - nBorderThickness;
                if (m_BottomPanel.Parent != null && !m_BottomPanel.Bounds.IsEmpty)
                {
                    nBottomHeight = m_BottomPanel.Bounds.Top;
                }
                else if(m_TabsPanel.Parent != null)
                {
                    nBottomHeight = m_TabsPanel.Bounds.IsEmpty ? nBottomHeight : m_TabsPanel.Bounds.Top;
                }
                
                double nWitdh = nRightWidth - nLeftWidth;
                double nHeight = nBottomHeight - nCaptionHeight;
                if (nHeight <= 0 || nWitdh <= 0)
                {
                    return Rect.Empty;
                }

                Point pt = new Point(nLeftWidth, nCaptionHeight);
                Point ptFrameOrg = TallaTorUtil.ConvertPointToScreenCoord(this, pt);
                Point ptNew = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                                                                   ptFrameOrg);

                Rect rcClient = new Rect(ptNew, new Size(nWitdh, nHeight));

                return rcClient;
            }
        }
        /// <summary>
        /// Border plus the heights of the bottom panel and the tab strip when they are children: 1
        /// + 0 + 25 = 26 with no bottom panel.
        /// </summary>
        internal override double BottomMargin
        {
            get
            {
                double nBottomMagin = BorderThickness;
                if (m_BottomPanel != null && m_BottomPanel.Parent != null)
                {
                    nBottomMagin += m_BottomPanel.Height;
                }

                if (m_TabsPanel != null && m_TabsPanel.Parent != null)
                {
                    nBottomMagin += m_TabsPanel.Height;
                }

                return nBottomMagin;
            }
        }
        #endregion
        /// <summary>
        /// The sheet's own content, or else the first added page's content.
        /// </summary>
        internal override UIElement GetContent()
        {
            UIElement content = base.GetContent();
            if (content != null)
            {
                return content;
            }

            if (content == null && m_lsTabPages.Count() > 0)
            {
                FlexPanel first = m_lsTabPages[0];
                return first.GetContent();
            }

            return null;
        }

        /// <summary>
        /// Page IDs in tab order, followed by the pending pages. Pending entries are sorted in
        /// place with AddPageInfoListSorter under the lock. A negative index then puts an ID at the
        /// front, an index at or past the end appends it, and any other index inserts it there.
        /// </summary>
        internal List<long> GetAllPages()
        {
            List<long> pages = new List<long>();
            foreach (FlexPanel pg in m_lsTabPages)
            {
                pages.Add(pg.ID);
            }
            if (m_lsAddingPages.Count == 0)
            {
                return pages;
            }

            lock (m_lsAddingPages)
                m_lsAddingPages.Sort(new AddPageInfoListSorter());
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexPanel panel = info.m_Page as FlexPanel;
                if (info.m_nInsertIndex < 0)
                {
                    pages.Insert(0, panel.ID);
                }
                else if (info.m_nInsertIndex >= pages.Count)
                {
                    pages.Add(panel.ID);
                }
                else
                {
                    pages.Insert(info.m_nInsertIndex, panel.ID);
                }
            }

            return pages;
        }
        /// <summary>
        /// A change of first-layout state also re-evaluates whether the tab strip is a child.
        /// </summary>
        [Browsable(false)]
        internal override bool FirstLayoutDone
        {
            get
            {
                return base.FirstLayoutDone;
            }
            set
            {
                if (base.FirstLayoutDone == value)
                {
                    return;
                }

                base.FirstLayoutDone = value;
                UpdateTabsPanel();
            }
        }
        [Browsable(false)]
        protected bool Splitable
        {
            get
            {
                return m_bSplitable;
            }
            set
            {
                m_bSplitable = value;
            }
        }

        /// <summary>
        /// Ignored when unchanged or in the designer. When the previous ID was not -1, each added
        /// page's ParentTabSheetID follows the new ID.
        /// </summary>
        [Browsable(true), Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override long ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                if (base.ID == value)
                {
                    return;
                }

                if (DesignMode)
                {
                    return;
                }

                long nId = base.ID;
                base.ID = value;

                if (nId != -1)
                {
                    int i = 0;
                    int nCount = m_lsTabPages.Count();
                    for (i = 0; i < nCount; i++)
                    {
                        FlexPanel pg = m_lsTabPages[i];
                        pg.ParentTabSheetID = ID;
                    }
                }
            }
        }

        internal bool DuringLoadVisiblePages
        {
            get
            {
                return m_bDuringLoadVisiblePages;
            }
            set
            {
                m_bDuringLoadVisiblePages = value;
            }
        }
        /// <summary>
        /// Tab index before which a page belongs according to the stored order: the index of the
        /// first added page listed after it. Example: stored order A,B,C,D and added pages A,D;
        /// inserting C checks D and returns 1, giving A,C,D. Returns -1 when there are no pages or
        /// no PSSettings, the page is not listed, or no later page is added; callers then append or
        /// use their requested index.
        /// </summary>
        private int FindInsertIndex(FlexPanel panel)
        {
            if (panel == null || TabPages.Count() == 0)
            {
                return -1;
            }

            PSSettings settings = PanelSettings as PSSettings;
            if (settings == null)
            {
                return -1;
            }

            int nPageIndex = settings.FindPageIndex(panel.ID);
            if (nPageIndex == -1)
            {
                return -1;
            }

            int nInsetIndex = -1;
            long[] pages = settings.GetChildPageIDs();
            for (int i = nPageIndex + 1; i < pages.Length; i++)
            {
                long nPageID = pages[i];
                nInsetIndex = m_lsTabPages.FindIndex(delegate(FlexPanel page)
                {
                    return page.ID == nPageID;
                });
                if (nInsetIndex != -1)
                {
                    return nInsetIndex;
                }
            }

            return nInsetIndex;
        }
        /// <summary>
        /// Updates settings with panel layout suspended. After the base update, the sheet's
        /// auto-hide value is written to its record and pushed to each listed page and its record;
        /// layout then resumes with false.
        /// </summary>
        protected override void UpdateSettings()
        {
            TallaTorDockingManager.SuspendLayoutPanel();
            base.UpdateSettings();

            PSSettings settings = PanelSettings as PSSettings;
            PanelSettings.AH = m_bAutoHide;
            int nPages = settings.CIDs.Length;
            int i = 0;
            for (i = 0; i < nPages; i++)
            {
                long nPanelID = settings.CIDs[i];
                FlexPanel panel = TallaTorDockingManager.GetPanelFromAllPlacesByID(null, nPanelID);
                if (panel != null)
                {
                    panel.AutoHide = m_bAutoHide;
                }
                PSettings pageSettings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(nPanelID, ref pageSettings))
                {
                    pageSettings.AH = m_bAutoHide;
                }
            }

            TallaTorDockingManager.ResumeLayoutPanel(false);
        }
    }
}
