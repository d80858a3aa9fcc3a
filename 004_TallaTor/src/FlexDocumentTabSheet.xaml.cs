using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TallaTor.MathUtil;

namespace TallaTor
{
    /// <summary>
    /// document frame which holds several pages as tabs
    /// </summary>
    /// 
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    public class FlexDocumentTabSheet : FlexDocument
    {
        #region "variables"


        public delegate void SelectedIndexChangedEventhandler(object sender, SelectedIndexChangedEventArgs e);
        public event SelectedIndexChangedEventhandler SelectedIndexChanged;

        private int m_nVisibleTabsCount = 0;
        private int m_nFirstVisibleTabIndex = 0;


        private FlexCollection<FlexDocument> m_lsTabPages = new FlexCollection<FlexDocument>();
        private List<AddPageInfo> m_lsAddingPages = new List<AddPageInfo>();

        private FlexDropDownMenu m_DropDownDocumentsListMenu;
        private FlexDropDownMenu m_DropDownSheetsListMenu;

        protected int m_nSelectedTabIndex = -1;

        private FlexDocument m_HitDocumentWhenLButtonDown = null;

        #endregion "variables"


        #region "Initialize"

        /// <summary>
        /// constructor
        /// </summary>
        public FlexDocumentTabSheet()
            : base()
        {
            Initialize(false);
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="firstChildPage">first page added</param>
        internal FlexDocumentTabSheet(FlexDocument firstChildPage)
            : base()
        {
#if !TallaTor_EVALUATION
            Initialize(firstChildPage.IsDocked());
            if (DesignMode)
            {
                return;
            }
            CopyInformationFromDocument(firstChildPage);

            TallaTorDockingManager.ForcedActiveControl = firstChildPage;
            int nIndex = TallaTorDockingManager.GetDocumentIndex(firstChildPage);
            if (nIndex != -1)
            {
                TallaTorDockingManager.InsertDocument(nIndex, this, true);
            }
            TallaTorDockingManager.ForcedActiveControl = null;

            AddPage(firstChildPage, true, false, true);
#endif
        }
        /// <summary>
        /// constructer
        /// </summary>
        /// <param name="firstChildPage">first page added</param>
        /// <param name="secondChildPage">second page added</param>
        internal FlexDocumentTabSheet(FlexDocument firstChildPage, FlexDocument secondChildPage)
            : base()
        {
#if !TallaTor_EVALUATION
            Initialize(firstChildPage.IsDocked());
            if (DesignMode)
            {
                return;
            }
            int nIndex = TallaTorDockingManager.GetDocumentIndex(firstChildPage);
            if (nIndex != -1)
            {
                TallaTorDockingManager.InsertDocument(nIndex, this, true);
            }

            AddPage(firstChildPage, secondChildPage);
#endif
        }
        /// <summary>
        /// Static constructor
        /// </summary>
        static FlexDocumentTabSheet()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexDocumentTabSheet), new FrameworkPropertyMetadata(typeof(FlexDocumentTabSheet)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(FlexDocumentTabSheet), new UIPropertyMetadata(true));
        }
        /// <summary>
        /// OnInitialize
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            MDICaptionButton DropDownButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (DropDownButton != null)
            {
                DropDownButton.ClickEvent += new ClickEventhandler(DropDownButton_Click);
            }
            MDICaptionButton GroupButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            if (GroupButton != null)
            {
                GroupButton.ClickEvent += new ClickEventhandler(GroupButton_Click);
            }

            TallaTorDockingManager.UpdateDocumentTabSheetsCaptionButtons();
        }
        /// <summary>
        /// drop down button clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        internal void DropDownButton_Click(object sender, EventArgs e)
        {
            ShowDocumentsList();
        }
        /// <summary>
        /// groud button clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void GroupButton_Click(object sender, EventArgs e)
        {
            ShowSheetsList();
        }
        /// <summary>
        /// initial all
        /// </summary>
        /// <param name="bHide">true means hide, otherwise show</param>
        protected void Initialize(bool bHide)
        {
#if !TallaTor_EVALUATION
            if (DesignMode)
            {
                return;
            }

            m_lsTabPages.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(TabPages_CollectionChanged);

            DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET;
            m_DropDownDocumentsListMenu = new FlexDropDownMenu();
            m_DropDownSheetsListMenu = new FlexDropDownMenu();
            m_DropDownSheetsListMenu.IsCheckable = true;
            m_DropDownDocumentsListMenu.Closed += new FlexDropDownMenu.CloseEventhandler(DropDownDocumentsListMenu_Closed);
            m_DropDownDocumentsListMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(DropDownDocumentsListMenu_DescendantItemClicked);
            m_DropDownSheetsListMenu.Closed += new FlexDropDownMenu.CloseEventhandler(GroupDocumentsListMenu_Closed);
            m_DropDownSheetsListMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(GroupDocumentsListMenu_DescendantItemClicked);

            SelectedIndexChanged += new SelectedIndexChangedEventhandler(FlexDocumentTabSheet_SelectedIndexChange);
#endif
        }

        /// <summary>
        /// collection changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void TabPages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (TabCount <= 2)
            {
                TallaTorDockingManager.UpdateDocumentSheetGroupButton();
            }

            if (CaptionPanel != null)
            {
                CaptionPanel.UpdateDropDownButton();
            }
        }
        /// <summary>
        /// reinitialize a tab sheet
        /// </summary>
        internal override void Reinitialize()
        {
#if !TallaTor_EVALUATION
            RestoreSelectedPageOwnedAccessories(SelectedTab);

            m_nSelectedTabIndex = -1;
            m_nVisibleTabsCount = 0;
            m_nFirstVisibleTabIndex = 0;
            m_lsAddingPages.Clear();
            base.Reinitialize();
#endif
        }


        #endregion "Initialize"

        #region "Event Handlers"

        /// <summary>
        /// selected index changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void FlexDocumentTabSheet_SelectedIndexChange(object sender, SelectedIndexChangedEventArgs e)
        {
#if !TallaTor_EVALUATION
            if (SelectedIndex < 0)
            {
                return;
            }
            if (TallaTorDockingManager.IsDocumentTabSheetInGroup(ID))
            {
                if (!TallaTorDockingManager.DoingDocumentTabSheetAnimation)
                {
                    TallaTorDockingManager.DocumentTabSheetAnimation(ID, SelectedIndex);
                }
            }

            TallaTorDockingManager.MDIParent.UpdateTitle();
#endif
        }

        #endregion "Event Handlers"

        #region "Basic Functions"

        /// <summary>
        /// clean up all resources
        /// </summary>
        protected override void CleanUp()
        {
            m_lsTabPages.Clear();
            lock (m_lsAddingPages)
                m_lsAddingPages.Clear();

            base.CleanUp();
        }
        /// <summary>
        /// close the document, same as Close(true) in previous version
        /// </summary>
        /// <param name="bUpdateSettings">true means update settings, false means don't update settings</param>
        internal override void Close(bool bUpdateSettings)
        {
            if (Closing || DesignMode)
            {
                return;
            }
            DataContext = null;

            Closing = true;
            // close the document don't depend on delegate
            if (NoAnimate || (Temporary && Discarded))
            {
                CloseDocument(bUpdateSettings);
                return;
            }

            StopAllButtonAnimation();

            Rect rcTarget = BoundsAtMDIFrame;
            if (DocumentState == WindowState.Minimized)
            {
                // if document is in minimized state, the target position is in status panel
                rcTarget = TallaTorDockingManager.MDIParent.StatusPanel.GetMinimizedBarBoundsAtMDIFrame(MinimizedBar);
            }
            // the ending position is at base position in system button
            MDICaptionButton SystemButton = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rcSystemButton = SystemButton.BoundsAtMDIFrame;
            Rect rcEnd = new Rect(rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Left),
                rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Top),
                SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);

            if (m_AnimateDoc != null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }
                MakeInvisible();

                // before animation, we have get the IDs of all the docking frames at the right of this document
                // and start transition for them, or the docking frames will be unstable(too wide)
                List<long> aIDsAtBack = TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MDIParent.Settings.DocOrderInIDs);
                List<long> aUndockedDocIDsAtRight = IsDocked() ? TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rcEnd.Left) : null;

                m_AnimateDoc.Animated(aIDsAtBack, aUndockedDocIDsAtRight, rcTarget, rcEnd, true);

                if (TallaTorDockingManager.Settings.FullView)
                {
                    // if the documents area is translated
                    // translate it to left and make the right part of MDI client area in
                    //
                    double dDocumentAreaTranslation = -TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos;

                    double dMDIClientWidth = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();

                    double dMDIFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;

                    double dOutOfRight = 0;
                    if (dDocumentAreaTranslation > dMDIClientWidth - dMDIFrameWidth)
                    {
                        dOutOfRight = dDocumentAreaTranslation - (dMDIClientWidth - dMDIFrameWidth);
                        TallaTorDockingManager.MDIParent.MDIClientArea.Translate(-dOutOfRight);
                    }

                    // the document is closed, and the layout will be changed
                    // let the document translate to left
                    //
                    double dDocWidth = rcTarget.Width + 3;
                    TranslateBehindDocumentsToLeft(aIDsAtBack, dDocWidth);

                    // translate all of the undocked documents back to let them be in MDI client area
                    //
                    TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
                }
            }

            Event.Reset();
            Thread threadClose = new Thread(CloseThreadProc);
            m_lsThreads.Add(threadClose);
            threadClose.Start();
        }
        /// <summary>
        /// close the document, update all of the data
        /// </summary>
        internal override void CloseDocument(bool bUpdateSettings)
        {
#if !TallaTor_EVALUATION
            StopAllButtonAnimation();
            ReleaseAllThreads();

            FlexDocument CurPage = SelectedTab;
            if (CurPage != null && Content != null)
            {
                List<UIElement> aChildren = new List<UIElement>();
                aChildren.Add(Content);
                RemoveChildren(aChildren);
                CurPage.AddChildren(aChildren);
            }

            bool bDocked = IsDocked();

            TallaTorDockingManager.RemoveMinimizedDocument(this);
            TallaTorDockingManager.MDIParent.RemoveChild(this);

            FlexDocument[] aPages = GetTabPages();
            int nCount = aPages.Length;

            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                FlexDocument doc = aPages[nIndex];
                doc.SaveSettings(false);
                doc.Close(bUpdateSettings);
                doc = null;
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            int nRealPageCount = settings != null ? settings.CIDs.Length : nCount;

            if (ResourcesManager.IsObjectLayoutPersistent(ID) ||
                nRealPageCount >= 2 ||
                !TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                TallaTorDockingManager.RemoveDocument(this, false);

                SaveSettings(false);
            }
            else
            {
                TallaTorDockingManager.RemoveDocument(this, bUpdateSettings);

                if (bUpdateSettings)
                {
                    if (m_DocumentSettings.HistoricalPagesID.Length < 2)
                    {
                        // remove second page in HistoricalPagesID means remove document in docking frame
                        TallaTorDockingManager.RemoveDocumentSettingsByID(m_DocumentSettings.ID);

                        // here don't remove id in main order list
                        // because when it is removed from tab sheet, the removed page will be appended to HistoricalPagesID by default
                    }
                }
            }
            TallaTorDockingManager.RemoveDocumentTabSheetFromGroup(ID);

            CleanUp();

            if (bDocked)
            {
                TallaTorDockingManager.LayoutAllDocuments();
            }

            if (DocumentState != WindowState.Minimized)
            {
                TallaTorDockingManager.MDIParent.UpdateTitle();
            }
#endif
            Event.Set();
        }
        /// <summary>
        /// destroy the document
        /// </summary>
        internal override void Destroy()
        {
#if !TallaTor_EVALUATION

            ReleaseAllThreads();

            FlexDocument CurPage = SelectedTab;
            if (CurPage != null && Content != null)
            {
                List<UIElement> lsChildren = new List<UIElement>();
                lsChildren.Add(Content);
                RemoveChildren(lsChildren);
                CurPage.AddChildren(lsChildren);
            }

            FlexDisposing = true;
            m_CaptionPanel.RemoveAllAccessories();
            m_BottomPanel.RemoveAllAccessories();
            m_LeftPanel.RemoveAllAccessories();
            m_RightPanel.RemoveAllAccessories();

            TallaTorDockingManager.RemoveDocument(this, true);
            if (m_DocumentSettings.HistoricalPagesID.Length < 2)
            {
                TallaTorDockingManager.RemoveDocumentSettingsByID(m_DocumentSettings.ID);
            }
            TallaTorDockingManager.RemoveDocumentTabSheetFromGroup(ID);

            CleanUp();
#endif
            base.Destroy();
        }

        /// <summary>
        /// first layout, init all information
        /// </summary>
        internal override void DoFirstLayoutInit()
        {
#if !TallaTor_EVALUATION
            if (FirstLayoutDone || !SettingsLoaded || TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
            {
                if (FirstLayoutDone)
                {
                    // set these 2 events to indicate this page that its first layout is done by parent
                    FirstLayoutDoneEvent.Set();
                    Event.Set();
                }
                return;
            }

            if (!ResourcesManager.IsObjectLayoutPersistent(ID) && AddingPages.Count + TabPages.Count() < 2)
            {
                Discarded = true;
            }
            else
            {
                FlexDocument CurTemp = TallaTorDockingManager.GetDocumentFromAllPlacesByID(this, ID);
                if (CurTemp == null)
                {
                    Discarded = false;
                }
            }

            base.DoFirstLayoutInit();
            if (AddingPages.Count == 0 || SelectedIndex == -1)
            {
                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                if (settings != null && settings.SIndex != -1)
                {
                    SetSelectedIndex(settings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }
#endif
        }
        /// <summary>
        /// show this document, when a new settings is loaded
        /// </summary>
        public override bool ShowDocument()
        {
            // remove the temp document
            FlexDocument doc = TallaTorDockingManager.GetDocumentByID(ID);
            if (doc != null && doc != this && ((FlexDocumentTabSheet)doc).Temporary)
            {
                doc.Temporary = true;
                doc.Discarded = true;
            }

            // if hidden = false and SettingsLoaded = true, means this document is showing
            // and has all of its settings loaded
            // so it doesn't need to be shown again
            if (!Hidden && SettingsLoaded)
            {
                return false;
            }

            // during ShowDocument, ShowDocument() may be called another time
            // for example, conditional show child documents
            // here add a code to make sure ShowDocument() can be called only one time in stack
            if (DuringShowDocument)
            {
                return true;
            }
            DuringShowDocument = true;

            if (!base.ShowDocument())
            {
                DuringShowDocument = false;
                return false;
            }

            if (TabCount + AddingPages.Count < 2)
            {
                if (!ResourcesManager.IsObjectLayoutPersistent(ID))
                {
                    Discarded = true;
                }

                Hidden = true;

                TallaTorDockingManager.RemoveDocument(this, Discarded);
                TallaTorDockingManager.MDIParent.RemoveChild(this);
                if (DocumentSettings != null)
                {
                    if (DocumentSettings.HistoricalPagesID.Length < 2)
                    {
                        // remove second page in HistoricalPagesID means remove document in docking frame
                        TallaTorDockingManager.RemoveDocumentSettingsByID(DocumentSettings.ID);

                        // here don't remove id in main order list
                        // because when it is removed from tab sheet, the removed page will be appended to HistoricalPagesID by default
                    }
                }
                RestoreToDocuments();
                DuringShowDocument = false;

                return false;
            }

            SettingsLoaded = true;

            DoFirstLayoutInit();
            DuringShowDocument = false;
            return true;
        }

        /// <summary>
        /// copy the information from the document, the undocked bounds are updated too
        /// </summary>
        /// <param name="doc">document</param>
        internal override void CopyInformationFromDocument(FlexDocument doc)
        {
            base.CopyInformationFromDocument(doc);
            if (doc.FirstLayoutDone && FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X, DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                    UndockedWidth, UndockedHeight));
            }
        }

        /// <summary>
        /// create the settings of the tab sheet
        /// </summary>
        internal override void CreateSettings()
        {
            if (DesignMode)
            {
                return;
            }

            if (!TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref m_DocumentSettings) && DocumentSettings == null)
            {
                DocumentSettings = new DocTSSettings();
                TallaTorDockingManager.MDIParent.Settings.AddDocSetting(ref m_DocumentSettings);
                SaveSettings(true);
                DocumentSettings.Loaded = false;
                UpdateHistoricalVirtualToolStripsID();
            }
        }

        /// <summary>
        /// save the settings of the tab sheet
        /// </summary>
        /// <param name="bForced">true means save even if the first layout is not done</param>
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

            if (DocumentSettings == null)
            {
                return;
            }

            SaveToolBarsSettings();
            SaveRibbonMenuSettings();
            SaveMenuSettings();

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            settings.ID = ID;
            settings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
            settings.PID = ParentTabSheetID;
            settings.Title = Title;
            settings.PreviousFlexDock = m_nPreviousFlexDock;
            settings.Dock = FlexDock;
            settings.DWidthRatio = m_dDockedWidthRatio;
            settings.DHeightRatio = m_dDockedHeightRatio;
            settings.IDWidthRatio = m_dInitialDockedWidthRatio;
            settings.IDHeightRatio = m_dInitialDockedHeightRatio;
            settings.UDWidthRatio = m_dUndockedWidthRatio;
            settings.UDHeightRatio = m_dUndockedHeightRatio;
            settings.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
            settings.UDLoc_FullView = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
            settings.DWidth_FullView = m_dDockedWidth_FullView;
            settings.UDWidth_FullView = m_dUndockedWidth_FullView;
            settings.UDHeight_FullView = m_dUndockedHeight_FullView;
            settings.Style = DocumentStyle;
            settings.SIndex = SelectedIndex;
            settings.DocumentState = DocumentState;
            settings.Loaded = true;

            DocSettings CurSettings = null;
            TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref CurSettings);
        }

        /// <summary>
        /// load the settings of the tab sheet
        /// </summary>
        /// <param name="bCreated">true means create the settings if they don't exist</param>
        /// <returns>true if the settings are loaded</returns>
        internal override bool LoadSettings(bool bCreated)
        {
            if (DesignMode)
            {
                return false;
            }

            if (TallaTorDockingManager.GetDocumentIndex(this) == -1)
            {
                bool bUpdateSettings = TallaTorDockingManager.MDIParent.Settings.GetDocIndexByID(ID) == -1;
                if (!TallaTorDockingManager.AddDocument(this, bUpdateSettings))
                {
                    return false;
                }
            }

            if (!TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref m_DocumentSettings))
            {
                if (bCreated)
                {
                    CreateSettings();
                }
                return false;
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            if (settings == null)
            {
                return false;
            }

            CreatedByTallaTorSuite = settings.CreatedByTallaTorSuite;
            ID = settings.ID;
            ParentTabSheetID = settings.PID;
            m_csTitle = settings.Title;
            m_dDockedWidthRatio = settings.DWidthRatio;
            m_dDockedHeightRatio = settings.DHeightRatio;
            m_dInitialDockedWidthRatio = settings.IDWidthRatio;
            m_dInitialDockedHeightRatio = settings.IDHeightRatio;
            m_dUndockedWidthRatio = settings.UDWidthRatio;
            m_dUndockedHeightRatio = settings.UDHeightRatio;
            m_dDockedWidth_FullView = settings.DWidth_FullView;
            m_dUndockedWidth_FullView = settings.UDWidth_FullView;
            m_dUndockedHeight_FullView = settings.UDHeight_FullView;
            m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio = settings.UDLocRatio;
            m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = settings.UDLoc_FullView;
            DocumentStyle = settings.Style;
            DocumentState = settings.DocumentState;
            FlexDock = settings.Dock;
            PreviousFlexDock = FlexDock != FLEX_DOCKING_ALIGN.NONE ? FLEX_DOCKING_ALIGN.NONE : settings.PreviousFlexDock;
            return true;
        }

        /// <summary>
        /// load the tab sheet and its pages
        /// </summary>
        /// <param name="bCreated">true means create the settings if they don't exist</param>
        /// <returns>true if the tab sheet is loaded</returns>
        internal override bool Load(bool bCreated)
        {
            if (!LoadSettings(bCreated))
            {
                return true;
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;

            LoadVirtualToolStrips();

            if (Hidden)
            {
                TallaTorDockingManager.RemoveDocument(this, false);
                return false;
            }

            long[] aHistoricalOrder = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs;
            InsertIntoListBasedonLastRunOrder(aHistoricalOrder, false);

            // remove the pages which don't belong to this sheet
            int nCount = TabCount;
            for (int nIndex = nCount - 1; nIndex >= 0; nIndex--)
            {
                if (TabCount == 0)
                {
                    break;
                }

                FlexDocument page = GetPage(nIndex);
                if (page != null && settings.FindTabPageIndex(page.ID) == -1 && page.ParentTabSheetID != ID)
                {
                    RemovePage(page);
                }
            }

            // merge the temporary sheet with the same id
            FlexDocument TempDoc = TallaTorDockingManager.GetDocumentFromAllPlacesByID(this, ID);
            if (TempDoc is FlexDocumentTabSheet && TempDoc != this && TempDoc.ID == ID)
            {
                TempDoc.Temporary = true;
                FlexDocumentTabSheet TempSheet = TempDoc as FlexDocumentTabSheet;
                int nOldSelectedIndex = TempSheet.SelectedIndex;
                MergeTabSheet(TempSheet);
                if (nOldSelectedIndex != -1)
                {
                    settings.SIndex = nOldSelectedIndex;
                }
            }

            if (TabCount == 0)
            {
                if (!ResourcesManager.IsObjectLayoutPersistent(ID))
                {
                    Discarded = true;
                }
                TallaTorDockingManager.RemoveDocument(this, false);
                return false;
            }

            if (!IsDocked())
            {
                SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X, DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                    UndockedWidth, UndockedHeight));
            }
            return true;
        }

        #endregion "Basic Functions"

        #region "public function"
        /// <summary>
        /// swap two page's index, for details, refer to Outlook 2007
        /// swap two document, only used in tab sheet
        /// </summary>
        /// <param name="doc1">document 1</param>
        /// <param name="doc2">document 2</param>
        public void SwitchPages(FlexDocument doc1, FlexDocument doc2)
        {
            if (doc1.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE ||
              doc2.DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                return;
            }

            if (!m_lsTabPages.Contains(doc1) || !m_lsTabPages.Contains(doc2))
            {
                return;
            }
            int nSelectedIndex = SelectedIndex;
            int nIndex1 = GetPageIndex(doc1);
            int nIndex2 = GetPageIndex(doc2);

            if (nIndex1 > nIndex2)
            {
                m_lsTabPages.Remove(doc1);
                m_lsTabPages.Insert(nIndex2, doc1);
                m_lsTabPages.Remove(doc2);
                m_lsTabPages.Insert(nIndex1, doc2);
            }
            else
            {
                m_lsTabPages.Remove(doc2);
                m_lsTabPages.Insert(nIndex1, doc2);
                m_lsTabPages.Remove(doc1);
                m_lsTabPages.Insert(nIndex2, doc1);
            }

            m_CaptionPanel.SwitchTabs(doc1.Tab, doc2.Tab);

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            long nPageID1 = doc1.ID;
            long nPageID2 = doc2.ID;

            int nChildIndex1 = Array.IndexOf(settings.CIDs, nPageID1);
            int nChildIndex2 = Array.IndexOf(settings.CIDs, nPageID2);
            if (nChildIndex1 != -1 && nChildIndex2 != -1)
            {
                if (nChildIndex1 > nChildIndex2)
                {
                    settings.RemoveChildPageID(nPageID1);
                    settings.InsertChildPageIDAt(nChildIndex2, nPageID1);
                    settings.RemoveChildPageID(nPageID2);
                    settings.InsertChildPageIDAt(nChildIndex1, nPageID2);
                }
                else
                {
                    settings.RemoveChildPageID(nPageID2);
                    settings.InsertChildPageIDAt(nChildIndex1, nPageID2);
                    settings.RemoveChildPageID(nPageID1);
                    settings.InsertChildPageIDAt(nChildIndex2, nPageID1);
                }
            }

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

            UpdateHistoricalPagesID();
        }

        /// <summary>
        /// get the index of the page
        /// </summary>
        /// <param name="doc">page</param>
        /// <returns>index of the page, -1 if not found</returns>
        public int GetPageIndex(FlexDocument doc)
        {
            int nCount = TabPages.Count();
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (doc == TabPages[nIndex])
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// get the index of the page which owns the tab
        /// </summary>
        /// <param name="tab">tab</param>
        /// <returns>index of the page, -1 if not found</returns>
        internal int GetPageIndex(DocumentTab tab)
        {
            int nCount = TabPages.Count();
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (tab == TabPages[nIndex].Tab)
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// get the index of the page by its id
        /// </summary>
        /// <param name="nPageID">page id</param>
        /// <returns>index of the page, -1 if not found</returns>
        public int GetPageIndex(long nPageID)
        {
            int nCount = TabPages.Count();
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                if (nPageID == TabPages[nIndex].ID)
                {
                    return nIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// get the index of the page counting the pages being added too
        /// </summary>
        /// <param name="nPageID">page id</param>
        /// <returns>index of the page, -1 if not found</returns>
        internal int GetOverAllPageIndex(long nPageID)
        {
            List<FlexDocument> lsPages = new List<FlexDocument>();
            foreach (FlexDocument page in TabPages)
            {
                lsPages.Add(page);
            }

            foreach (AddPageInfo info in m_lsAddingPages)
            {
                if (info.m_nInsertIndex == -1)
                {
                    lsPages.Add((FlexDocument)info.m_Page);
                }
                else
                {
                    int nInsertIndex = info.m_nInsertIndex;
                    if (nInsertIndex < 0 || nInsertIndex > lsPages.Count)
                    {
                        nInsertIndex = lsPages.Count;
                    }
                    lsPages.Insert(nInsertIndex, (FlexDocument)info.m_Page);
                }
            }

            int nCount = lsPages.Count;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                FlexDocument page = lsPages[nIndex];
                if (page.ID == nPageID)
                {
                    return nIndex;
                }
            }
            lsPages.Clear();
            return -1;
        }

        /// <summary>
        /// get all the pages as an array
        /// </summary>
        /// <returns>pages</returns>
        public FlexDocument[] GetTabPages()
        {
            FlexDocument[] aPages = new FlexDocument[TabPages.Count()];
            TabPages.CopyTo(aPages);
            return aPages;
        }

        /// <summary>
        /// get the page at the index
        /// </summary>
        /// <param name="nIndex">index</param>
        /// <returns>page, null if the index is out of range</returns>
        public FlexDocument GetPage(int nIndex)
        {
            if (nIndex >= TabCount || nIndex < 0)
            {
                return null;
            }
            FlexDocument page = TabPages[nIndex];
            return page;
        }

        /// <summary>
        /// whether the document is a page or a page being added of this sheet
        /// </summary>
        /// <param name="doc">document</param>
        /// <returns>true if contained</returns>
        internal bool Contains(FlexDocument doc)
        {
            return TabPages.Find(delegate (FlexDocument FoundDoc)
            {
                return FoundDoc == doc;
            }) != null || m_lsAddingPages.Find(delegate (AddPageInfo FoundInfo)
            {
                return FoundInfo.m_Page == doc;
            }) != null;
        }

        #endregion "public function"

        #region "properties"

        /// <summary>
        /// count of the pages
        /// </summary>
        public int TabCount
        {
            get
            {
                return TabPages.Count();
            }
        }

        /// <summary>
        /// pages
        /// </summary>
        public FlexCollection<FlexDocument> TabPages
        {
            get
            {
                return m_lsTabPages;
            }
        }

        /// <summary>
        /// pages being added
        /// </summary>
        internal List<AddPageInfo> AddingPages
        {
            get
            {
                return m_lsAddingPages;
            }
        }

        /// <summary>
        /// selected index, the selection is done after all pages being added are added
        /// </summary>
        public virtual int SelectedIndex
        {
            get
            {
                return m_nSelectedTabIndex;
            }
            set
            {
                Thread threadSelect = new Thread(SetSelectedIndexThreadProc);
                SetSelectedIndexInfo info = new SetSelectedIndexInfo();
                info.m_nSelectedIndex = value;
                info.m_bUpdateSettings = true;
                info.m_Thread = threadSelect;
                m_lsThreads.Add(threadSelect);
                threadSelect.Start(info);
            }
        }

        /// <summary>
        /// selected page
        /// </summary>
        public virtual FlexDocument SelectedTab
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
        /// count of the visible tabs
        /// </summary>
        private int VisibleTabCount
        {
            get
            {
                return m_nVisibleTabsCount;
            }
            set
            {
                m_nVisibleTabsCount = value;
                if (CaptionPanel != null)
                {
                    CaptionPanel.UpdateDropDownButton();
                }
            }
        }

        /// <summary>
        /// index of the first visible tab
        /// </summary>
        internal int FirstVisibleTabIndex
        {
            get
            {
                return m_nFirstVisibleTabIndex;
            }
            set
            {
                m_nFirstVisibleTabIndex = value;
            }
        }

        /// <summary>
        /// index of the last visible tab
        /// </summary>
        internal int LastVisibleTabIndex
        {
            get
            {
                return m_nFirstVisibleTabIndex + m_nVisibleTabsCount - 1;
            }
        }

        /// <summary>
        /// true if not all the tabs are visible
        /// </summary>
        internal bool ShowDropDownButton
        {
            get
            {
                return VisibleTabCount < m_lsTabPages.Count();
            }
        }

        /// <summary>
        /// drop down menu of the pages
        /// </summary>
        internal FlexDropDownMenu DropDownDocumentsListMenu
        {
            get
            {
                return m_DropDownDocumentsListMenu;
            }
        }

        /// <summary>
        /// drop down menu of the sheets
        /// </summary>
        internal FlexDropDownMenu DropDownSheetsListMenu
        {
            get
            {
                return m_DropDownSheetsListMenu;
            }
        }

        /// <summary>
        /// page hit when left button down
        /// </summary>
        internal FlexDocument HitDocumentWhenLButtonDown
        {
            get
            {
                return m_HitDocumentWhenLButtonDown;
            }
            set
            {
                m_HitDocumentWhenLButtonDown = value;
            }
        }

        /// <summary>
        /// page whose tab is hit
        /// </summary>
        private FlexDocument HitDocument
        {
            get
            {
                int nCount = TabPages.Count();
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    FlexDocument page = TabPages[nIndex];
                    if (page != null && page.Tab != null && page.Tab.Hit)
                    {
                        return page;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// title, the title of the selected page
        /// </summary>
        public override string Title
        {
            get
            {
                FlexDocument page = SelectedTab;
                if (page != null)
                {
                    return page.Title;
                }
                return string.Empty;
            }
            set
            {
            }
        }

        /// <summary>
        /// document state, it is applied to all the pages
        /// </summary>
        public override WindowState DocumentState
        {
            get
            {
                return m_nDocumentState;
            }
            set
            {
                if (m_nDocumentState == value)
                {
                    return;
                }

                if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView && value == WindowState.Maximized)
                {
                    return;
                }

                PreviousDocumentState = m_nDocumentState;
                if (DocumentSettings != null && FirstLayoutDone)
                {
                    DocumentSettings.DocumentState = value;
                }

                if (DocumentSettings == null)
                {
                    return;
                }

                PreviousDocumentState = m_nDocumentState;
                SetDocumentState(value, false);
                if (m_ShaderPanel != null && m_ShaderPanel.Parent != null)
                {
                    m_ShaderPanel.Refresh();
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.NoAnimate = true;
                        page.SetDocumentState(value, true);
                        page.NoAnimate = false;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.DocumentState = value;
                    }
                }
            }
        }

        /// <summary>
        /// no animation while the frame is not ready or is busy
        /// </summary>
        public override bool NoAnimate
        {
            get
            {
                if (!TallaTorDockingManager.MDIParent.SourceInitialized ||
                    TallaTorDockingManager.SuspendDocumentLayout > 0 ||
                    TallaTorDockingManager.MDIParent.DuringRelayOutAll ||
                    TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit ||
                    TallaTorDockingManager.MDIParent.MDIClosing ||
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
        /// docking align, it is applied to all the pages
        /// </summary>
        [Browsable(true)]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        internal override FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                if (DesignMode)
                {
                    return FLEX_DOCKING_ALIGN.NONE;
                }
                return base.FlexDock;
            }
            set
            {
                if (m_nFlexDock == value)
                {
                    return;
                }

                base.FlexDock = value;

                DocSettings settings = DocumentSettings;
                if (settings == null)
                {
                    TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref settings);
                }

                if (settings == null || !settings.Loaded)
                {
                    return;
                }

                DocTSSettings TSSettings = (DocTSSettings)settings;
                int nCount = TSSettings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = TSSettings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.CopyInformationFromDocument(this);
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.Dock = value;
                    }
                }
            }
        }

        /// <summary>
        /// previous docking align, it is applied to all the pages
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

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.PreviousFlexDock = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.PreviousFlexDock = value;
                    }
                }
            }
        }

        /// <summary>
        /// docked width, it is applied to all the pages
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
                    bForced = true;
                }

                Size AreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                double dRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentWidth) / AreaSize.Width;
                if (m_dDockedWidthRatio == dRatio && !bForced)
                {
                    return;
                }

                base.DockedWidth = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.DockedWidth = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.DWidthRatio = m_dDockedWidthRatio;
                    }
                }
            }
        }

        /// <summary>
        /// docked height, it is applied to all the pages
        /// </summary>
        internal override double DockedHeight
        {
            get
            {
                return base.DockedHeight;
            }
            set
            {
                if (TallaTorDockingManager.Settings.FullView)
                {
                    return;
                }

                Size AreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                double dRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentHeight) / AreaSize.Height;
                if (m_dDockedHeightRatio == dRatio || double.IsNaN(value))
                {
                    return;
                }

                base.DockedHeight = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.DockedHeight = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.DHeightRatio = m_dDockedHeightRatio;
                    }
                }
            }
        }

        /// <summary>
        /// undocked width, it is applied to all the pages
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
                    bForced = true;
                }

                Size AreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                double dRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentWidth) / AreaSize.Width;
                if (dRatio == m_dUndockedWidthRatio || DocumentState != WindowState.Normal)
                {
                    if (!bForced)
                    {
                        return;
                    }
                }

                base.UndockedWidth = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.UndockedWidth = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDWidthRatio = m_dUndockedWidthRatio;
                    }
                }
            }
        }

        /// <summary>
        /// undocked height, it is applied to all the pages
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
                    bForced = true;
                }

                Size AreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                double dRatio = Math.Max(value, SystemManager.FlexParameters.MinimumDocumentHeight) / AreaSize.Height;
                if (dRatio == m_dUndockedHeightRatio || DocumentState != WindowState.Normal)
                {
                    if (!bForced)
                    {
                        return;
                    }
                }

                if (double.IsNaN(value))
                {
                    return;
                }

                base.UndockedHeight = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.UndockedHeight = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDHeightRatio = m_dUndockedHeightRatio;
                    }
                }
            }
        }

        /// <summary>
        /// docked width in full view, it is applied to all the pages
        /// </summary>
        protected override double DockedWidth_FullView
        {
            get
            {
                return base.DockedWidth_FullView;
            }
            set
            {
                if (m_dDockedWidth_FullView == value || double.IsNaN(value))
                {
                    return;
                }

                base.DockedWidth_FullView = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.DockedWidth = m_dDockedWidth_FullView;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.DWidth_FullView = m_dDockedWidth_FullView;
                    }
                }
            }
        }

        /// <summary>
        /// undocked width in full view, it is applied to all the pages
        /// </summary>
        protected override double UndockedWidth_FullView
        {
            get
            {
                return base.UndockedWidth_FullView;
            }
            set
            {
                if (m_dUndockedWidth_FullView == value || DocumentState != WindowState.Normal)
                {
                    return;
                }

                base.UndockedWidth_FullView = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.UndockedWidth = m_dUndockedWidth_FullView;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
                    }
                }
            }
        }

        /// <summary>
        /// undocked height in full view, it is applied to all the pages
        /// </summary>
        protected override double UndockedHeight_FullView
        {
            get
            {
                return base.UndockedHeight_FullView;
            }
            set
            {
                if (m_dUndockedHeight_FullView == value || DocumentState != WindowState.Normal)
                {
                    return;
                }

                if (double.IsNaN(value))
                {
                    return;
                }

                base.UndockedHeight_FullView = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.UndockedHeight = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDHeight_FullView = value;
                    }
                }
            }
        }

        /// <summary>
        /// undocked location at MDI documents area, it is applied to all the pages
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal override Point DocumentLocation_UnDockedAtMDIDocumentAreaCoord
        {
            get
            {
                return base.DocumentLocation_UnDockedAtMDIDocumentAreaCoord;
            }
            set
            {
                bool bForced = false;
                if (TallaTorDockingManager.Settings.FullView)
                {
                    DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
                    if (!MyUtil.IsPointInvalid(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio))
                    {
                        return;
                    }
                    bForced = true;
                }

                if (MyUtil.IsPointInvalid(value))
                {
                    return;
                }

                Size AreaSize = TallaTorDockingManager.MDIParent.MDIDocumentsAreaSize;
                Point ptRatio = new Point(value.X / AreaSize.Width, value.Y / AreaSize.Height);
                if (TallaTorUtil.IsPrecisionPointEqual(ptRatio, m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio) && !bForced)
                {
                    return;
                }

                base.DocumentLocation_UnDockedAtMDIDocumentAreaCoord = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.DocumentLocation_UnDockedAtMDIDocumentAreaCoord = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDLocRatio = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
                    }
                }
            }
        }

        /// <summary>
        /// undocked location at MDI documents area in full view, it is applied to all the pages
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal override Point DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView
        {
            get
            {
                return base.DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;
            }
            set
            {
                if (MyUtil.IsPointInvalid(value))
                {
                    return;
                }

                if (TallaTorUtil.IsPointEqual(value, m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView))
                {
                    return;
                }

                base.DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;

                if (DocumentSettings == null)
                {
                    return;
                }

                DocTSSettings settings = (DocTSSettings)DocumentSettings;
                int nCount = settings.CIDs.Length;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    long nPageID = settings.CIDs[nIndex];
                    FlexDocument page = TallaTorDockingManager.GetDocumentFromAllPlacesByID(null, nPageID);
                    if (page != null)
                    {
                        page.DocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = value;
                    }

                    DocSettings PageSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nPageID, ref PageSettings))
                    {
                        PageSettings.UDLoc_FullView = value;
                    }
                }
            }
        }

        #endregion "properties"

        #region "mouse and hittest related"
        /// <summary>
        /// mouse move
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (DesignMode || e.Handled)
            {
                base.OnMouseMove(e);
                return;
            }

            if (HitDocumentWhenLButtonDown != null && Mouse.LeftButton == MouseButtonState.Pressed
                && !TallaTorDockingManager.MovingControl && !TallaTorDockingManager.ResizingControl)
            {
                HitDocumentWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;
                if (HitDocumentWhenLButtonDown.CanMove(e))
                {
                    FlexDocument doc = HitDocument;
                    if (doc != null)
                    {
                        if (doc != HitDocumentWhenLButtonDown)
                        {
                            Cursor = Cursors.SizeAll;
                            SwitchPages(doc, HitDocumentWhenLButtonDown);
                        }
                    }
                    else
                    {
                        if (!HitDocumentWhenLButtonDown.IsMouseCaptured)
                        {
                            HitDocumentWhenLButtonDown.CaptureMouse();
                        }
                        HitDocumentWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;

                        DragOutPage(HitDocumentWhenLButtonDown);
                        HitDocumentWhenLButtonDown = null;
                    }
                }
            }
            base.OnMouseMove(e);
        }
        /// <overloads>
        /// left button down
        /// </overloads>
        /// <summary>
        /// left button down
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // currently, this event is effective when document tab sheet is added to document area
            if (Parent == null || !(Parent is MDIDocumentsArea))
            {
                return;
            }

            FlexDocument doc = HitDocument;
            if (doc != null)
            {
                HitDocumentWhenLButtonDown = doc;
                HitDocumentWhenLButtonDown.HitResult = HitTestValues.HTCAPTION;
                HitDocumentWhenLButtonDown.SaveStartInformation();

            }
            HitButtonIDWhenLeftButtonPressed = LastHitButtonID;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// left button up
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (HitDocumentWhenLButtonDown != null)
            {
                HitDocumentWhenLButtonDown.HitResult = HitTestValues.HTNOWHERE;
            }
            HitDocumentWhenLButtonDown = null;

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// whether the sheet can be moved
        /// </summary>
        /// <param name="e">mouse event arguments</param>
        /// <returns>true if the sheet can be moved</returns>
        internal override bool CanMove(MouseEventArgs e)
        {
            if (DuringMoving)
            {
                return true;
            }

            if (DocumentState != WindowState.Normal)
            {
                return false;
            }

            if (m_AnimateDoc != null && m_AnimateDoc.IsAnimating)
            {
                return false;
            }

            if (TallaTorDockingManager.MovingControl && TallaTorDockingManager.ForcedActiveControl == this)
            {
                return true;
            }

            if (m_CaptionPanel.HitOnTab(e))
            {
                HitResult = HitTestValues.HTNOWHERE;
                return false;
            }

            return base.CanMove(e);
        }

        /// <summary>
        /// insert page 
        /// </summary>
        /// <param name="nIndex">past position where page to be inserted</param>
        /// <param name="doc">page to be inserted</param>
        /// <param name="bUsingFirstChildInfo">true means use the information from firstpage</param>
        public void InsertPage(int nIndex, FlexDocument doc, bool bUsingFirstChildInfo)
        {
            InsertPage(nIndex, doc, false, bUsingFirstChildInfo, true);
        }
        /// <summary>
        /// insert page 
        /// </summary>
        /// <param name="nIndex">past position where page to be inserted</param>
        /// <param name="doc">page to be inserted</param>
        /// <param name="bForced">true means forced to insert the page, whatever the page's settings is</param>
        /// <param name="bUsingFirstChildInfo">true means use the information from firstpage</param>
        /// <param name="bUpdateSettings">true means update settings</param>
        internal void InsertPage(int nIndex, FlexDocument doc, bool bForced, bool bUsingFirstChildInfo, bool bUpdateSettings)
        {
            if (doc is FlexDocumentTabSheet)
            {
                return;
            }
            int nPageIndex = GetPageIndex(doc.ID);
            int nAddingPageIndex = m_lsAddingPages.FindIndex(delegate (AddPageInfo foundInfo)
            {
                return foundInfo.m_Page == doc;
            });
            if (nPageIndex != -1 || nAddingPageIndex != -1)
            {
                return;
            }

            if (doc.Discarded)
            {
                return;
            }

            if (!bForced)
            {
                DocSettings CurDocSettings = null;
                TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(doc.ID, ref CurDocSettings);
                FlexDocumentTabSheet CurParentTabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(doc);
                if (CurParentTabSheet != null && CurParentTabSheet.ID == ID)
                {
                    return;
                }
                else if (CurDocSettings != null && CurDocSettings.Loaded &&
                    (CurDocSettings.PID != ID || CurDocSettings.Style != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE))
                {
                    return;
                }
            }

            if (TallaTorDockingManager.GetDocumentIndex(this) == -1)
            {
                TallaTorDockingManager.AddDocument(this, bUpdateSettings);
            }

            doc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;

            if (TabCount >= 1 || !bUsingFirstChildInfo)
            {
                FLEX_DOCKING_ALIGN nDock = FlexDock;
                WindowState nState = DocumentState;
                DocSettings settings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref settings))
                {
                    nState = settings.DocumentState;
                    nDock = settings.Dock;
                }
                doc.FlexDock = nDock;
                doc.SetDocumentState(nState, true);
            }

            AddPageInfo info = new AddPageInfo();
            doc.AddInsertPageEvent.Reset();
            info.m_nInsertIndex = nIndex;
            info.m_Page = doc;
            info.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            info.m_bUpdateSettings = bUpdateSettings;
            info.m_Thread = null;

            if (!TallaTorDockingManager.MDIParent.SourceInitialized || NoAnimate || doc.AnimateDoc == null || TabCount == 0)
            {
                DoInsertPage(info);
                return;
            }

            Rect rcEnd = Rect.Empty;
            if (DocumentState == WindowState.Minimized)
            {
                Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
                rcEnd = new Rect(rcMDIFrame.Left, rcMDIFrame.Bottom, SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            }
            else
            {
                rcEnd = BoundsAtMDIFrame;
                if (MyUtil.IsRectInvalid(rcEnd) || rcEnd.IsEmpty)
                {
                    if (IsDocked())
                    {
                        rcEnd = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
                    }
                    else
                    {
                        Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea, DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                        Point ptMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreen);
                        rcEnd = new Rect(ptMDIFrame, new Size(UndockedWidth, UndockedHeight));
                    }
                }
            }

            if (rcEnd.IsEmpty)
            {
                DoInsertPage(info);
                return;
            }

            lock (m_lsAddingPages)
                m_lsAddingPages.Add(info);

            Event.Reset();
            Thread threadAnimation = new Thread(InsertPageThreadProc);
            info.m_Thread = threadAnimation;
            m_lsThreads.Add(threadAnimation);

            Rect rcBegin = Rect.Empty;
            if (doc.FirstLayoutDone)
            {
                double dLeft = (rcEnd.Left + rcEnd.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
                double dTop = (rcEnd.Top + rcEnd.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
                rcBegin = new Rect(dLeft, dTop, SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);
            }
            else
            {
                MDICaptionButton SystemButton = TallaTorDockingManager.MDIParent.SystemButton;
                Rect rcSystemButton = SystemButton.BoundsAtMDIFrame;
                rcBegin = new Rect(rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Left),
                    rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Top),
                    SystemManager.FlexParameters.MinimumDocumentWidth,
                    SystemManager.FlexParameters.MinimumDocumentHeight);
            }

            if (TallaTorDockingManager.VisualDocument != null)
            {
                TallaTorDockingManager.VisualDocument.HideImmediately();
            }

            if (FirstLayoutDone)
            {
                doc.AnimateDoc.Animated(null, null, rcBegin, rcEnd, true);
            }
            threadAnimation.Start();
        }
        /// <summary>
        /// insert document animation thread proc
        /// </summary>
        internal void InsertPageThreadProc()
        {
            Thread.BeginCriticalRegion();
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nAddingInfos = aAddingInfos.Length;
            ManualResetEvent[] aEvents = new ManualResetEvent[nAddingInfos * 2 + 1];
            if (nAddingInfos > 0)
            {
                for (int nIndex = 0; nIndex < nAddingInfos; nIndex++)
                {
                    AddPageInfo info = aAddingInfos[nIndex];
                    FlexDocument InsertDoc = info.m_Page as FlexDocument;
                    aEvents[nIndex * 2] = InsertDoc.AnimateDoc.Event;
                    aEvents[nIndex * 2 + 1] = InsertDoc.FirstLayoutDoneEvent;
                }
            }
            aEvents[nAddingInfos * 2] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(aEvents);

            Thread CurThread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(CurThread))
                {
                    m_lsThreads.Remove(CurThread);
                }
            }

            AddPageInfo FoundInfo;
            lock (m_lsAddingPages)
                FoundInfo = m_lsAddingPages.Find(delegate (AddPageInfo foundInfo)
                {
                    return foundInfo.m_Thread == CurThread;
                });

            if (FoundInfo == null)
            {
                Thread.EndCriticalRegion();
                return;
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => DoInsertPage(this, FoundInfo)));

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// do the actual insert page work
        /// </summary>
        /// <param name="docSheet"></param>
        /// <param name="info"></param>
        internal static void DoInsertPage(FlexDocumentTabSheet docSheet, AddPageInfo info)
        {
            docSheet.DoInsertPage(info);
        }

        /// <summary>
        /// do the insert page actual work
        /// </summary>
        /// <param name="info">add page information</param>
        internal void DoInsertPage(AddPageInfo info)
        {
            Event.Set();

            int nIndex = info.m_nInsertIndex;
            if (nIndex < 0 || nIndex > TabCount)
            {
                nIndex = TabCount;
            }
            FlexDocument doc = (FlexDocument)info.m_Page;
            doc.AddInsertPageEvent.Set();
            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove(info);

            if (FlexDisposing)
            {
                return;
            }

            if (doc is FlexDocumentTabSheet)
            {
                return;
            }
            if (GetPageIndex(doc.ID) != -1)
            {
                return;
            }

            if (doc.Discarded)
            {
                return;
            }

            TallaTorDockingManager.ForcedActiveControl = doc;
            doc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;
            doc.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(doc);

            if (DocumentSettings == null)
            {
                LoadSettings(true);
            }

            bool bUseChildAppearance = false;
            if (TabCount == 0)
            {
                // just add one document
                if (bUsingFirstChildInfo)
                {
                    bUseChildAppearance = true;
                    CopyInformationFromDocument(doc);
                }

                int nDocumentIndex = TallaTorDockingManager.GetDocumentIndex(doc);
                if (nDocumentIndex != -1)
                {
                    TallaTorDockingManager.InsertDocument(nDocumentIndex, this, info.m_bUpdateSettings);
                }
            }
            FlexDocument CurTab = SelectedTab;

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            int nTemp = settings == null ? -1 : FindInsertIndex(doc);
            if (nTemp == -1)
            {
                TabPages.Insert(nIndex, doc);
            }
            else
            {
                TabPages.Insert(nTemp, doc);
            }

            if (!bUseChildAppearance)
            {
                doc.CopyInformationFromDocument(this);
            }

            m_nSelectedTabIndex = TabPages.IndexOf(CurTab);

            if (DocumentSettings != null)
            {
                FlexDocument NextTab = GetPage(nIndex + 1);
                if (NextTab == null)
                {
                    settings.AddChildPageID(doc.ID);
                }
                else
                {
                    int nRealIndexOfNext = Array.IndexOf(settings.CIDs, NextTab.ID);
                    if (nRealIndexOfNext != -1)
                    {
                        DocumentSettings.InsertChildPageIDAt(nRealIndexOfNext, doc.ID);
                    }
                }
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            if (FirstLayoutDone && (AddingPages.Count == 0) && (SelectedIndex == -1) && (DocumentSettings != null))
            {
                if (settings != null && settings.SIndex != -1)
                {
                    SetSelectedIndex(settings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }

            UpdateHistoricalPagesID();

            // relayout document because relayout document is not taken here when MDIParentWindow
            // is not loaded completely (MDIParent.SourceInitialized == false)
            if (IsDocked() && TallaTorDockingManager.MDIParent.SourceInitialized && FirstLayoutDone && !Closing)
            {
                TallaTorDockingManager.LayoutAllDocuments();
            }

            LayoutChildren();
        }


        /// <summary>
        /// add page to tabSheet
        /// </summary>
        /// <param name="doc">page</param>
        /// <param name="bUsingFirstChildInfo">true means using the first page's information</param>
        public void AddPage(FlexDocument doc, bool bUsingFirstChildInfo)
        {
            AddPage(doc, false, bUsingFirstChildInfo, true);
        }
        /// <summary>
        /// add page to tabsheet
        /// </summary>
        /// <param name="doc">page</param>
        /// <param name="bForced">true means forced to add the page, whatever the page's settings is</param>
        /// <param name="bUsingFirstChildInfo">true means using the first page's information</param>
        /// <param name="bUpdateSettings">true means update settings</param>
        internal void AddPage(FlexDocument doc, bool bForced, bool bUsingFirstChildInfo, bool bUpdateSettings)
        {
            if (doc is FlexDocumentTabSheet)
            {
                return;
            }

            int nPageIndex = GetPageIndex(doc.ID);
            int nAddingPageIndex = m_lsAddingPages.FindIndex(delegate (AddPageInfo FoundInfo)
            {
                return FoundInfo.m_Page == doc;
            });
            if (nPageIndex != -1 || nAddingPageIndex != -1)
            {
                return;
            }

            if (doc.Discarded)
            {
                return;
            }

            if (!bForced)
            {
                DocSettings CurDocSettings = null;
                TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(doc.ID, ref CurDocSettings);
                FlexDocumentTabSheet CurParentTabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(doc);
                if (CurParentTabSheet != null && CurParentTabSheet.ID == ID)
                {
                    return;
                }
                else if (CurDocSettings != null && CurDocSettings.Loaded &&
                    (CurDocSettings.PID != ID || CurDocSettings.Style != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE))
                {
                    return;
                }
            }

            if (TallaTorDockingManager.GetDocumentIndex(this) == -1)
            {
                TallaTorDockingManager.AddDocument(this, bUpdateSettings);
            }

            doc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;

            if (TabCount >= 1 || !bUsingFirstChildInfo)
            {
                FLEX_DOCKING_ALIGN nDock = FlexDock;
                WindowState nState = DocumentState;

                DocSettings settings = null;
                if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref settings))
                {
                    nState = settings.DocumentState;
                    nDock = settings.Dock;
                }
                doc.FlexDock = nDock;
                doc.SetDocumentState(nState, true);
            }

            AddPageInfo info = new AddPageInfo();
            doc.AddInsertPageEvent.Reset();
            info.m_nInsertIndex = -1;
            info.m_Page = doc;
            info.m_bUsingFirstChildInfo = bUsingFirstChildInfo;
            info.m_bUpdateSettings = bUpdateSettings;
            info.m_Thread = null;

            if (!TallaTorDockingManager.MDIParent.SourceInitialized || NoAnimate || doc.AnimateDoc == null || TabCount == 0)
            {
                DoAddPage(info);
                return;
            }

            Rect rcEnd = Rect.Empty;
            if (DocumentState == WindowState.Minimized)
            {
                Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
                rcEnd = new Rect(rcMDIFrame.Left, rcMDIFrame.Bottom, SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
            }
            else
            {
                rcEnd = BoundsAtMDIFrame;
                if (MyUtil.IsRectInvalid(rcEnd) || rcEnd.IsEmpty)
                {
                    if (IsDocked())
                    {
                        rcEnd = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
                    }
                    else
                    {
                        Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea, DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                        Point ptMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreen);
                        rcEnd = new Rect(ptMDIFrame, new Size(UndockedWidth, UndockedHeight));
                    }
                }
            }

            if (rcEnd.IsEmpty)
            {
                DoAddPage(info);
                return;
            }

            lock (m_lsAddingPages)
                m_lsAddingPages.Add(info);

            Event.Reset();
            Thread threadAnimation = new Thread(AddPageThreadProc);
            info.m_Thread = threadAnimation;
            m_lsThreads.Add(threadAnimation);

            Rect rcBegin = Rect.Empty;
            if (doc.FirstLayoutDone)
            {
                double dLeft = (rcEnd.Left + rcEnd.Right - SystemManager.FlexParameters.MinimizedDocumentBarSize.Width) / 2;
                double dTop = (rcEnd.Top + rcEnd.Bottom - SystemManager.FlexParameters.MinimizedDocumentBarSize.Height) / 2;
                rcBegin = new Rect(dLeft, dTop, SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);
            }
            else
            {
                MDICaptionButton SystemButton = TallaTorDockingManager.MDIParent.SystemButton;
                Rect rcSystemButton = SystemButton.BoundsAtMDIFrame;
                rcBegin = new Rect(rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Left),
                    rcSystemButton.IsEmpty ? 0 : Math.Max(0, rcSystemButton.Top),
                    SystemManager.FlexParameters.MinimumDocumentWidth,
                    SystemManager.FlexParameters.MinimumDocumentHeight);
            }

            if (TallaTorDockingManager.VisualDocument != null)
            {
                TallaTorDockingManager.VisualDocument.HideImmediately();
            }
            if (FirstLayoutDone)
            {
                doc.AnimateDoc.Animated(null, null, rcBegin, rcEnd, true);
            }
            threadAnimation.Start();
        }
        /// <summary>
        /// add page animation thread proc
        /// </summary>
        internal void AddPageThreadProc()
        {
            Thread.BeginCriticalRegion();
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nAddingInfos = aAddingInfos.Length;
            ManualResetEvent[] aEvents = new ManualResetEvent[nAddingInfos * 2 + 1];
            if (nAddingInfos > 0)
            {
                for (int nIndex = 0; nIndex < nAddingInfos; nIndex++)
                {
                    AddPageInfo info = aAddingInfos[nIndex];
                    FlexDocument InsertDoc = info.m_Page as FlexDocument;
                    aEvents[nIndex * 2] = InsertDoc.AnimateDoc.Event;
                    aEvents[nIndex * 2 + 1] = InsertDoc.FirstLayoutDoneEvent;
                }
            }
            aEvents[nAddingInfos * 2] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(aEvents);

            Thread CurThread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(CurThread))
                {
                    m_lsThreads.Remove(CurThread);
                }
            }

            AddPageInfo FoundInfo;
            lock (m_lsAddingPages)
                FoundInfo = m_lsAddingPages.Find(delegate (AddPageInfo foundInfo)
                {
                    return foundInfo.m_Thread == CurThread;
                });

            if (FoundInfo == null)
            {
                Thread.EndCriticalRegion();
                return;
            }

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => DoAddPage(this, FoundInfo)));

            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// do the actual add page action
        /// </summary>
        /// <param name="docSheet">document sheet</param>
        /// <param name="info">add page information</param>
        internal static void DoAddPage(FlexDocumentTabSheet docSheet, AddPageInfo info)
        {
            docSheet.DoAddPage(info);
        }
        /// <summary>
        /// do the add page action actual work
        /// </summary>
        /// <param name="info">add page information</param>
        internal void DoAddPage(AddPageInfo info)
        {
            Event.Set();
            FlexDocument doc = (FlexDocument)info.m_Page;
            doc.AddInsertPageEvent.Set();
            bool bUsingFirstChildInfo = info.m_bUsingFirstChildInfo;
            lock (m_lsAddingPages)
                m_lsAddingPages.Remove(info);

            if (FlexDisposing)
            {
                return;
            }

            if (doc is FlexDocumentTabSheet)
            {
                return;
            }
            if (GetPageIndex(doc.ID) != -1)
            {
                return;
            }

            if (doc.Discarded)
            {
                return;
            }

            TallaTorDockingManager.ForcedActiveControl = doc;
            doc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;
            doc.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(doc);

            if (DocumentSettings == null)
            {
                LoadSettings(true);
            }

            bool bUseChildAppearance = false;
            if (TabCount == 0)
            {
                // just add one document
                if (bUsingFirstChildInfo)
                {
                    bUseChildAppearance = true;
                    CopyInformationFromDocument(doc);
                }

                int nDocumentIndex = TallaTorDockingManager.GetDocumentIndex(doc);
                if (nDocumentIndex == -1)
                {
                    TallaTorDockingManager.AddDocument(this, info.m_bUpdateSettings);
                }
                else
                {
                    TallaTorDockingManager.InsertDocument(nDocumentIndex, this, info.m_bUpdateSettings);
                }
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;

            int nTemp = settings == null ? -1 : FindInsertIndex(doc);
            if (nTemp == -1)
            {
                TabPages.Add(doc);
            }
            else
            {
                TabPages.Insert(nTemp, doc);
            }
            if (!bUseChildAppearance)
            {
                doc.CopyInformationFromDocument(this);
            }

            if (DocumentSettings != null)
            {
                DocumentSettings.AddChildPageID(doc.ID);
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            if (FirstLayoutDone && (AddingPages.Count == 0) && (SelectedIndex == -1))
            {
                if (settings != null && settings.SIndex != -1)
                {
                    SetSelectedIndex(settings.SIndex, false);
                }
                else
                {
                    SelectedIndex = 0;
                }
            }

            UpdateHistoricalPagesID();

            // relayout document because relayout document is not taken here when MDIParentWindow
            // is not loaded completely (MDIParent.SourceInitialized == false)
            if (IsDocked() && TallaTorDockingManager.MDIParent.SourceInitialized && FirstLayoutDone && !Closing)
            {
                TallaTorDockingManager.LayoutAllDocuments();
            }

            LayoutChildren();
        }

        /// <summary>
        /// add page from double tabsheet
        /// </summary>
        /// <param name="firstDoc">first page</param>
        /// <param name="secondDoc">second page</param>
        internal void AddPage(FlexDocument firstDoc, FlexDocument secondDoc)
        {
            if (firstDoc is FlexDocumentTabSheet || secondDoc is FlexDocumentTabSheet)
            {
                return;
            }

            if (DocumentSettings == null)
            {
                LoadSettings(true);
            }

            CopyInformationFromDocument(firstDoc);
            SaveSettings(true);

            if (this.FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X, DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                    UndockedWidth, UndockedHeight));
            }
            else
            {
                SetBounds(new Rect(firstDoc.Location.X, firstDoc.Location.Y, DockedWidth, DockedHeight));
            }

            TabPages.Add(firstDoc);
            TabPages.Add(secondDoc);

            firstDoc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;
            firstDoc.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(firstDoc);

            secondDoc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE;
            secondDoc.ParentTabSheetID = ID;
            TallaTorUtil.DisConnectFromParent(secondDoc);
            secondDoc.CopyInformationFromDocument(this);
            secondDoc.SaveSettings(true);

            if (DocumentSettings != null)
            {
                DocumentSettings.AddChildPageID(firstDoc.ID);
                DocumentSettings.AddChildPageID(secondDoc.ID);
            }

            LayoutChildren();
        }
        /// <summary>
        /// merge tab sheet
        /// </summary>
        /// <param name="tabSheet"></param>
        internal void MergeTabSheet(FlexDocumentTabSheet tabSheet)
        {
            {
                List<VirtualToolStrip> aStrips = new List<VirtualToolStrip>();
                tabSheet.GetVirtualToolStrips(aStrips);
                foreach (VirtualToolStrip info in aStrips)
                {
                    info.OriginalParentID = ID;
                    AddVirtualToolStrip(info);
                }
            }

            {
                WindowState state = tabSheet.DocumentState;
                {
                    DocSettings settings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref settings))
                    {
                        state = settings.DocumentState;
                    }
                    DocumentState = state;
                    if (DocumentState == WindowState.Minimized)
                    {
                        TallaTorDockingManager.AddMinimizedDocument(this);
                    }

                    if (!FirstLayoutDone && tabSheet.FirstLayoutDone)
                    {
                        FirstLayoutDone = tabSheet.FirstLayoutDone;
                        if (tabSheet.FirstLayoutDoneEvent.WaitOne(0))
                        {
                            FirstLayoutDoneEvent.Set();
                        }

                        if (Parent == null)
                        {
                            TallaTorDockingManager.MDIParent.AddChild(this);
                            if (Visibility != System.Windows.Visibility.Visible)
                            {
                                Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        SetBounds(tabSheet.Bounds);
                    }

                    {
                        tabSheet.ReleaseAllThreads();

                        int nTabSheetCount = tabSheet.TabCount;
                        int nAddingPageCount = tabSheet.AddingPages.Count;
                        if (nTabSheetCount == 0 && nAddingPageCount == 0)
                        {
                            tabSheet.Destroy();
                            tabSheet.NoAnimate = false;
                            tabSheet = null;
                            return;
                        }

                        int nIndex = 0;

                        TallaTorDockingManager.ForcedActiveControl = tabSheet;

                        FlexDocument[] aAddingDocs = tabSheet.GetTabPages();
                        AddPageInfo[] aAddingInfos = null;
                        if (nAddingPageCount > 0)
                        {
                            aAddingInfos = new AddPageInfo[nAddingPageCount];
                            tabSheet.AddingPages.CopyTo(aAddingInfos);
                        }

                        if (!ResourcesManager.IsObjectLayoutPersistent(tabSheet.ID))
                        {
                            TallaTorDockingManager.RemoveDocumentSettingsByID(tabSheet.ID);
                            TallaTorDockingManager.MDIParent.Settings.RemoveDocIDFromOrderList(tabSheet.ID);
                        }

                        int nOldTabSheetSelectedIndex = tabSheet.SelectedIndex;
                        tabSheet.NoAnimate = true;
                        tabSheet.Destroy();
                        tabSheet.NoAnimate = false;
                        tabSheet = null;

                        nTabSheetCount = aAddingDocs.Length;
                        for (nIndex = 0; nIndex < nTabSheetCount; nIndex++)
                        {
                            FlexDocument doc = aAddingDocs[nIndex];
                            NoAnimate = true;
                            AddPage(doc, true, false, true);
                            NoAnimate = false;
                        }

                        for (nIndex = 0; nIndex < nAddingPageCount; nIndex++)
                        {
                            AddPageInfo info = aAddingInfos[nIndex];
                            NoAnimate = true;
                            if (info.m_nInsertIndex == -1)
                            {
                                DoAddPage(info);
                            }
                            else
                            {
                                DoInsertPage(info);
                            }
                            NoAnimate = false;
                        }

                        if (SelectedIndex == -1 && FirstLayoutDone)
                        {
                            SetSelectedIndex(nOldTabSheetSelectedIndex, false);
                        }
                        TallaTorDockingManager.ForcedActiveControl = null;
                    }
                }
            }
        }

        /// <summary>
        /// add content from single document
        /// </summary>
        /// <param name="doc">document</param>
        internal void AddContentFrom(FlexDocument doc)
        {
            List<UIElement> aChildren = new List<UIElement>();
            if (doc.Content != null)
            {
                aChildren.Add(doc.Content);
            }

            doc.RemoveExternalChildren();
            AddChildren(aChildren);

            AddAccessoriesFrom(doc);
        }

        /// <summary>
        /// remove all the specified children
        /// </summary>
        /// <param name="lsRemovedChildren">children to be removed</param>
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
        /// remove all the pages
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

            int nCount = m_lsTabPages.Count();
            while (nCount > 0)
            {
                FlexDocument page = m_lsTabPages[0];
                RemovePage(page);
                nCount = m_lsTabPages.Count();
            }
        }

        /// <summary>
        /// remove page
        /// </summary>
        /// <param name="doc">page to be removed</param>
        public void RemovePage(FlexDocument doc)
        {
            TallaTorDockingManager.ForcedActiveControl = doc;

            // avoid disable button
            LastHitButtonID = (CAPTION_BUTTONS_ID)(-1);

            int index1 = SelectedIndex;
            int index2 = GetPageIndex(doc);

            if (TabPages.Contains(doc))
            {
                if (index2 == index1)
                {
                    List<UIElement> aChildren = new List<UIElement>();
                    if (Content != null)
                    {
                        aChildren.Add(Content);
                    }
                    RemoveChildren(aChildren);
                    RestoreSelectedPageOwnedAccessories(doc);
                    doc.AddChildren(aChildren);

                    if (TabCount > 1)
                    {
                        if (index2 == TabCount - 1)
                        {
                            FlexDocument doc1 = GetPage(index2 - 1);
                            m_nSelectedTabIndex = index2 - 1;

                            AddContentFrom(doc1);
                        }
                        else
                        {
                            FlexDocument doc2 = GetPage(index2 + 1);
                            AddContentFrom(doc2);
                        }
                    }
                }
                else if (index2 < index1)
                {
                    m_nSelectedTabIndex--;
                }

                TabPages.Remove(doc);
            }

            RemoveTab(doc.Tab);

            if (TabCount > 1)
            {
                LayoutChildren();
                if (SelectedTab != null && SelectedTab.Tab != null)
                {
                    SelectedTab.Tab.Refresh();
                }
            }

            TallaTorDockingManager.ForcedActiveControl = null;

            // just remove all pages, or set document sheet empty
            if (TabCount + m_lsAddingPages.Count == 1)
            {
                RestoreToDocuments();
            }
        }

        /// <summary>
        /// if the document just contain one page, we need to reverse the tab sheet (document) to document
        /// </summary>
        internal void RestoreToDocuments()
        {
            if (TabCount + m_lsAddingPages.Count != 1 || TabCount == 0)
            {
                return;
            }
            TallaTorDockingManager.SuspendLayoutDocument();
            SaveStartInformation();
            // caches relative index to keep z-order, not in use now
            TallaTorDockingManager.GetDocumentIndex(this);

            FlexDocument doc = GetPage(0);
            doc.NoAnimate = true;
            doc.LeftButtonDownDocumentPosAtMDIFrame = LeftButtonDownDocumentPosAtMDIFrame;

            TallaTorDockingManager.ForcedActiveControl = doc;
            // copy the document from sheet
            doc.CopyInformationFromDocument(this);
            RemovePage(doc);

            doc.DocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;
            TallaTorDockingManager.MDIParent.AddChild(doc);
            if (!Bounds.IsEmpty &&
                Parent != null)
            {
                doc.SetBounds(Bounds);
            }

            if (doc.Visibility != System.Windows.Visibility.Visible)
            {
                doc.Visibility = System.Windows.Visibility.Visible;
            }
            doc.SetDocumentState(DocumentState, false);

            doc.NoAnimate = false;
            TallaTorDockingManager.ForcedActiveControl = null;

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            if (ResourcesManager.IsObjectLayoutPersistent(ID) || settings.CIDs.Length >= 2)
            {
                NoAnimate = true;
                Close(false);
                NoAnimate = false;

                TallaTorDockingManager.RemoveDocument(this, true);
            }
            else
            {
                if (settings.HistoricalPagesID.Length < 2)
                {
                    // remove second page in HistoricalPagesID means remove document in docking frame
                    TallaTorDockingManager.RemoveDocumentSettingsByID(settings.ID);

                    // here don't remove id in main order list
                    // because when it is removed from tab sheet, the removed page will be appended to HistoricalPagesID by default
                }
                TallaTorDockingManager.MDIParent.RemoveChild(this);
                NoAnimate = true;
                Destroy();
            }

            TallaTorDockingManager.ResumeLayoutDocument(false);

            if (IsDocked())
            {
                TallaTorDockingManager.UpdateNormalDockedDocumentsList(null);
                TallaTorDockingManager.LayoutAllDocuments();
            }
        }
        /// <summary>
        /// restore the sheet to document, with draggedDoc being removed
        /// bring back the document to position by drag it from sheets
        /// </summary>
        /// <param name="draggedDoc">dragged doc</param>
        internal void RestoreToDocuments(FlexDocument draggedDoc)
        {
            if (TabCount + m_lsAddingPages.Count != 2)
            {
                return;
            }
            draggedDoc.SaveStartInformation();

            RemovePage(draggedDoc);
            draggedDoc.DragOutFromSheet();
            draggedDoc.SetBoundsAtMDIFrameCoord(new Rect(draggedDoc.LeftButtonDownDocumentPosAtMDIFrame.X,
                draggedDoc.LeftButtonDownDocumentPosAtMDIFrame.Y,
                draggedDoc.UndockedWidth, draggedDoc.UndockedHeight));

            draggedDoc.UpdateAllSidePanels();
            draggedDoc.Refresh();
        }
        /// <summary>
        /// layout children of a frame, used when size changed and document sheet added
        /// </summary>
        internal void LayoutChildren()
        {
            if (FlexDisposing ||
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


            if (m_lsTabPages.Count() < 2)
            {
                return;
            }
            {
                Size CaptionButtonSize = SystemInformation.MediumCaptionButtonSize;

                int nWidth = (int)Math.Floor(Width);
                int nSpace = DocumentState == System.Windows.WindowState.Minimized ? 0 : 4;
                int nReservedWidth = DocumentState == System.Windows.WindowState.Minimized ? 0 : 10;

                int nTabSheetWidth = nWidth - ((int)CaptionButtonSize.Width + 1) * nSpace - nReservedWidth;
                int nVisibleTabsCount = 1;

                nTabSheetWidth -= (int)SystemManager.FlexParameters.DocumentTabItemSize.Width;
                while (nTabSheetWidth > (int)SystemManager.FlexParameters.DocumentTabItemSize.Width - 20)
                {
                    nTabSheetWidth -= (int)SystemManager.FlexParameters.DocumentTabItemSize.Width - 20;
                    nVisibleTabsCount++;
                }
                nVisibleTabsCount = Math.Max(nVisibleTabsCount, 1);

                VisibleTabCount = Math.Min(nVisibleTabsCount, TabPages.Count());

                if (FirstVisibleTabIndex > (TabCount - VisibleTabCount - 1))
                {
                    FirstVisibleTabIndex = Math.Min(TabCount - VisibleTabCount, SelectedIndex);
                }

                if (FirstVisibleTabIndex < SelectedIndex && SelectedIndex - FirstVisibleTabIndex >= VisibleTabCount)
                {
                    FirstVisibleTabIndex = SelectedIndex - VisibleTabCount + 1;
                }

                RemoveInvisibleTabs();
                AddVisibleTabs();

                m_CaptionPanel.UpdateTabsZIndex();

                if (ShowDropDownButton)
                {
                    MDICaptionButton DropDownButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
                    if (DropDownButton != null && DropDownButton.Parent == null)
                    {
                        m_CaptionPanel.Refresh();
                    }
                }
                else
                {
                    MDICaptionButton DropDownButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
                    if (DropDownButton != null && DropDownButton.Parent != null)
                    {
                        m_CaptionPanel.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// add visible tabs
        /// </summary>
        internal void AddVisibleTabs()
        {
            for (int nIndex = 0; nIndex < VisibleTabCount; nIndex++)
            {
                int nPageIndex = FirstVisibleTabIndex + nIndex;
                if (TabCount > nPageIndex)
                {
                    FlexDocument page = GetPage(nPageIndex);
                    if (page != null && page.Tab != null)
                    {
                        InsertTab(nIndex, page.Tab);
                    }
                }
            }
        }

        /// <summary>
        /// remove invisible tabs
        /// </summary>
        internal void RemoveInvisibleTabs()
        {
            for (int nIndex = 0; nIndex < FirstVisibleTabIndex; nIndex++)
            {
                FlexDocument page = GetPage(nIndex);
                if (page != null && page.Tab != null)
                {
                    RemoveTab(page.Tab);
                }
            }

            for (int nIndex = LastVisibleTabIndex + 1; nIndex < TabCount; nIndex++)
            {
                FlexDocument page = GetPage(nIndex);
                if (page != null && page.Tab != null)
                {
                    RemoveTab(page.Tab);
                }
            }
        }

        /// <summary>
        /// insert the page in the tab pages collection
        /// by its caption panel's width, the page maybe show up or be hidden
        /// </summary>
        /// <param name="nInsertedIndex">the overall index for count in pages</param>
        /// <param name="page">the inserted flex document</param>
        internal void TabPageInsert(int nInsertedIndex, FlexDocument page)
        {
            if (Visibility == Visibility.Visible)
            {
                if (nInsertedIndex < 0)
                {
                    TabPages.Insert(0, page);
                }
                else if (nInsertedIndex >= TabPages.Count())
                {
                    TabPages.Add(page);
                }
                else
                {
                    TabPages.Insert(nInsertedIndex, page);
                }
                return;
            }

            List<FlexDocument> aDocuments = new List<FlexDocument>();

            for (int nPageIndex = TabPages.Count() - 1; nPageIndex >= nInsertedIndex; nPageIndex--)
            {
                FlexDocument TempPage = TabPages[nPageIndex];
                aDocuments.Add(TempPage);
                TabPages.Remove(TempPage);
            }
            TabPages.Add(page);

            // insert them back to TapPages
            for (int nIndex = aDocuments.Count - 1; nIndex >= 0; nIndex--)
            {
                FlexDocument TempPage = aDocuments[nIndex];
                TabPages.Add(TempPage);
            }
        }
        /// <summary>
        /// insert tab at specified index
        /// </summary>
        /// <param name="nIndex">index</param>
        /// <param name="tab">tab</param>
        internal void InsertTab(int nIndex, DocumentTab tab)
        {
            if (m_CaptionPanel == null)
            {
                return;
            }

            m_CaptionPanel.InsertTab(nIndex, tab);
        }

        /// <summary>
        /// remove the tab page
        /// </summary>
        /// <param name="tab">tab instance, whose real size already change</param>
        internal void RemoveTab(DocumentTab tab)
        {
            if (m_CaptionPanel == null)
            {
                return;
            }

            m_CaptionPanel.RemoveTab(tab);
        }

        protected override void HitTest(MouseEventArgs e)
        {
            if (Parent == null || DocumentState == WindowState.Minimized)
            {
                return;
            }

            if (TallaTorDockingManager.MovingControl || TallaTorDockingManager.ResizingControl || LeftButtonDown)
            {
                return;
            }

            if (m_CaptionPanel.HitOnTab(e))
            {
                Cursor = Cursors.Arrow;
                return;
            }

            base.HitTest(e);
        }


        /// <summary>
        /// select tab by tab instance
        /// </summary>
        /// <param name="tab">tab instance</param>
        internal void SelectTab(DocumentTab tab)
        {
            FlexDocument page;
            for (int nIndex = 0; nIndex < m_lsTabPages.Count(); nIndex++)
            {
                page = m_lsTabPages[nIndex];
                if (page != null && page.Tab == tab)
                {
                    int nActiveIndex = GetPageIndex(page);
                    SelectedIndex = nActiveIndex;
                    return;
                }
            }
        }

        /// <summary>
        /// whether the tab belongs to the selected page
        /// </summary>
        /// <param name="tab">tab instance</param>
        /// <returns>true if selected</returns>
        internal bool IsSelected(DocumentTab tab)
        {
            FlexDocument page = SelectedTab;
            if (page == null)
            {
                return false;
            }
            return page.Tab == tab;
        }

        /// <summary>
        /// get the title of the page which owns the tab
        /// </summary>
        /// <param name="tab">tab instance</param>
        /// <returns>title, null if not found</returns>
        internal string GetTabTitle(DocumentTab tab)
        {
            foreach (FlexDocument page in m_lsTabPages)
            {
                if (page != null && page.Tab == tab)
                {
                    return page.Title;
                }
            }
            return null;
        }

        /// <summary>
        /// get the icon of the page which owns the tab
        /// </summary>
        /// <param name="tab">tab instance</param>
        /// <returns>icon, null if not found</returns>
        internal ImageSource GetTabIcon(DocumentTab tab)
        {
            foreach (FlexDocument page in m_lsTabPages)
            {
                if (page != null && page.Tab == tab)
                {
                    return page.Icon;
                }
            }
            return null;
        }

        #endregion

        #region "Selection"

        /// <summary>
        /// select the page after all the pages being added are added
        /// </summary>
        /// <param name="data">selected index information</param>
        internal void SetSelectedIndexThreadProc(object data)
        {
            Thread.BeginCriticalRegion();
            AddPageInfo[] aAddingInfos;
            lock (m_lsAddingPages)
                aAddingInfos = m_lsAddingPages.ToArray();
            int nAddingInfos = aAddingInfos.Length;
            ManualResetEvent[] aEvents = new ManualResetEvent[nAddingInfos * 3 + 1];
            if (nAddingInfos > 0)
            {
                for (int nIndex = 0; nIndex < nAddingInfos; nIndex++)
                {
                    AddPageInfo info = aAddingInfos[nIndex];
                    FlexDocument InsertDoc = info.m_Page as FlexDocument;
                    aEvents[nIndex * 3] = InsertDoc.AnimateDoc.Event;
                    aEvents[nIndex * 3 + 1] = InsertDoc.FirstLayoutDoneEvent;
                    aEvents[nIndex * 3 + 2] = InsertDoc.AddInsertPageEvent;
                }
            }
            aEvents[nAddingInfos * 3] = FirstLayoutDoneEvent;
            TallaTorUtil.WaitAll(aEvents);

            Thread CurThread = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(CurThread))
                {
                    m_lsThreads.Remove(CurThread);
                }
            }

            SetSelectedIndexInfo SelectInfo = data as SetSelectedIndexInfo;
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => SetSelectedIndex(this, SelectInfo)));

            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// do the actual select work
        /// </summary>
        /// <param name="docSheet">document sheet</param>
        /// <param name="info">selected index information</param>
        internal static void SetSelectedIndex(FlexDocumentTabSheet docSheet, SetSelectedIndexInfo info)
        {
            docSheet.SetSelectedIndex(info.m_nSelectedIndex, info.m_bUpdateSettings);
        }

        /// <summary>
        /// select the page at the index
        /// </summary>
        /// <param name="nSelectedIndex">index</param>
        /// <param name="bUpdateSettings">true means update settings</param>
        internal void SetSelectedIndex(int nSelectedIndex, bool bUpdateSettings)
        {
            if (nSelectedIndex < 0 || TabCount == 0 || nSelectedIndex == m_nSelectedTabIndex)
            {
                return;
            }

            int nOldSelectedIndex = m_nSelectedTabIndex;
            FlexDocument OldTab = SelectedTab;
            m_nSelectedTabIndex = nSelectedIndex < TabCount ? nSelectedIndex : TabCount - 1;
            FlexDocument NewTab = GetPage(SelectedIndex);
            if (NewTab == OldTab)
            {
                return;
            }

            DataContext = null;

            if (m_nSelectedTabIndex > FirstVisibleTabIndex)
            {
                if (m_nSelectedTabIndex - FirstVisibleTabIndex >= VisibleTabCount)
                {
                    FirstVisibleTabIndex = m_nSelectedTabIndex - VisibleTabCount + 1;
                }
            }
            else
            {
                FirstVisibleTabIndex = m_nSelectedTabIndex;
            }

            List<UIElement> aChildren = new List<UIElement>();
            if (Content != null)
            {
                aChildren.Add(Content);
            }

            if (MainMenu != null)
            {
                MainMenu.CloseSubMenu(null);
            }

            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.CloseSubPanel(null, false);
            }

            if (OldTab != null)
            {
                RemoveChildren(aChildren);
                RestoreSelectedPageOwnedAccessories(OldTab);
                OldTab.AddChildren(aChildren);
                if (OldTab.Tab != null)
                {
                    OldTab.Tab.UpdateCloseButton();
                    OldTab.Tab.Refresh();
                    OldTab.Deactivate();
                }
            }

            AddContentFrom(NewTab);
            DataContext = NewTab.DataContext;
            if (NewTab.Tab != null)
            {
                TallaTorUtil.BringToFront(NewTab.Tab);
                NewTab.Tab.UpdateCloseButton();
                NewTab.Tab.Refresh();
                NewTab.Activate();
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            if (bUpdateSettings && settings != null)
            {
                settings.SIndex = m_nSelectedTabIndex;
            }

            UpdateAllSidePanels();
            Refresh();
            LayoutChildren();

            if (SelectedIndexChanged != null)
            {
                SelectedIndexChangedEventArgs args = new SelectedIndexChangedEventArgs();
                args.OldSelectedIndex = nOldSelectedIndex;
                args.NewSelectedIndex = m_nSelectedTabIndex;
                SelectedIndexChanged(this, args);
            }
        }

        #endregion "Selection"

        #region "DropDown document menu"
        /// <summary>
        /// show the documents list
        /// </summary>
        protected virtual void ShowDocumentsList()
        {
            if (m_CaptionPanel == null || DropDownDocumentsListMenu.Items.Count() > 0)
            {
                DropDownDocumentsListMenu.Close(true);
                return;
            }

            MDICaptionButton DropDownButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (DropDownButton != null)
            {
                // initial menu
                DropDownDocumentsListMenu.Items.Clear();
                int nPageCount = m_lsTabPages.Count();
                for (int nIndex = 0; nIndex < nPageCount; nIndex++)
                {
                    FlexDocument doc = m_lsTabPages[nIndex];
                    FlexMenuItem item = new FlexMenuItem();
                    item.Text = doc.Title;
                    item.Tag = doc.ID;
                    item.Icon = doc.Icon;
                    item.IsCheckable = true;
                    item.Checked = SelectedIndex == nIndex;
                    DropDownDocumentsListMenu.Items.Add(item);
                }

                // show the popup
                DropDownButton.Decorator.AssociatedElement = DropDownButton;
                Rect rcButton = DropDownButton.BoundsAtMDIFrame;
                Point pt = rcButton.BottomLeft;
                DropDownButton.AssociatedElement = DropDownDocumentsListMenu;
                DropDownDocumentsListMenu.AssociatedElement = DropDownButton;
                DropDownDocumentsListMenu.PosToOwner = Position.BOTTOM;
                DropDownDocumentsListMenu.Location = pt;
                DropDownDocumentsListMenu.Show();
                DropDownButton.Decorator.Show();
            }
        }
        /// <summary>
        /// documents list closed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void DropDownDocumentsListMenu_Closed(object sender, EventArgs e)
        {
            CloseDocumentsList();
        }

        /// <summary>
        /// close the documents list
        /// </summary>
        internal void CloseDocumentsList()
        {
            // avoid disable button
            LastHitButtonID = (CAPTION_BUTTONS_ID)(-1);

            DropDownDocumentsListMenu.Items.Clear();
            MDICaptionButton DropDownButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (DropDownButton != null)
            {
                DropDownButton.AssociatedElement = null;
                DropDownButton.Refresh();
            }
        }
        /// <summary>
        /// show the sheets list
        /// </summary>
        protected virtual void ShowSheetsList()
        {
            if (m_CaptionPanel == null || DropDownSheetsListMenu.Items.Count() > 0)
            {
                DropDownSheetsListMenu.Close(true);
                return;
            }

            MDICaptionButton GroupButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            if (GroupButton != null)
            {
                List<FlexDocumentTabSheet> RealSheets = TallaTorDockingManager.GetDocumentTabSheetsList();
                foreach (FlexDocumentTabSheet doc in RealSheets)
                {
                    FlexMenuItem item = new FlexMenuItem();
                    item.Text = "Sheet - " + doc.Title;
                    item.Tag = doc.ID;
                    item.Icon = doc.Icon;
                    item.IsCheckable = true;
                    item.Checked = (this == doc) || TallaTorDockingManager.IsDocumentTabSheetInGroup(doc.ID);
                    DropDownSheetsListMenu.Items.Add(item);
                }

                // show the popup
                GroupButton.Decorator.AssociatedElement = GroupButton;
                Rect rcButton = GroupButton.BoundsAtMDIFrame;
                Point pt = rcButton.BottomLeft;
                GroupButton.AssociatedElement = DropDownSheetsListMenu;
                DropDownSheetsListMenu.AssociatedElement = GroupButton;
                DropDownSheetsListMenu.PosToOwner = Position.BOTTOM;
                DropDownSheetsListMenu.Location = pt;
                DropDownSheetsListMenu.Show();
                GroupButton.Decorator.Show();
            }
        }
        /// <summary>
        /// sheets list closed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">document</param>
        protected void GroupDocumentsListMenu_Closed(object sender, EventArgs e)
        {
            CloseSheetsList();
        }
        /// <summary>
        /// close the document list
        /// </summary>
        internal void CloseSheetsList()
        {
            // avoid disable button
            LastHitButtonID = (CAPTION_BUTTONS_ID)(-1);

            DropDownSheetsListMenu.Items.Clear();
            MDICaptionButton GroupButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            if (GroupButton != null)
            {
                GroupButton.AssociatedElement = null;
                GroupButton.Refresh();
            }
        }
        /// <summary>
        /// drag out a page alert when only left button down
        /// </summary>
        /// <param name="doc">page</param>
        internal void DragOutPage(FlexDocument doc)
        {
            if (doc == null)
            {
                return;
            }

            DocSettings settings = null;
            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(doc.ParentTabSheetID, ref settings))
            {
                settings.RemoveChildPageID(doc.ID);

                if (settings.GetPagesCount() <= 1)
                {
                    settings.RemoveAllChildPageIDs();
                    if (!ResourcesManager.IsObjectLayoutPersistent(doc.ParentTabSheetID))
                    {
                        // second page has no use, clean them
                        if (settings.HistoricalPagesID.Length < 2)
                        {
                            TallaTorDockingManager.RemoveDocumentSettingsByID(doc.ParentTabSheetID);
                            TallaTorDockingManager.MDIParent.Settings.RemoveDocIDFromOrderList(doc.ParentTabSheetID);
                        }
                    }
                }
            }


            if (TabCount + m_lsAddingPages.Count == 2)
            {
                RestoreToDocuments(doc);
            }
            else
            {
                TallaTorDockingManager.ForcedActiveControl = doc;
                doc.SaveStartInformation();
                RemovePage(doc);
                doc.DragOutFromSheet();

                doc.SetBoundsAtMDIFrameCoord(new Rect(doc.LeftButtonDownDocumentPosAtMDIFrame.X,
                    doc.LeftButtonDownDocumentPosAtMDIFrame.Y,
                    doc.UndockedWidth, doc.UndockedHeight));
                doc.UpdateAllSidePanels();
                doc.Refresh();
                LayoutChildren();
                TallaTorDockingManager.ForcedActiveControl = null;
            }

            doc.ParentTabSheetID = -1;
            TallaTorUtil.BringToFront(doc);
        }
        #endregion "DropDown document menu"


        #region "SwitchTabs"

        /// <summary>
        /// Switch to the tab on the immediate right
        /// </summary>
        internal void RightRotateSelectedTab()
        {
            int nIndex = SelectedIndex;

            if (nIndex == TabCount - 1)
            {
                SelectedIndex = 0;
            }
            else
            {
                SelectedIndex = ++nIndex;
            }

            FlexDocument doc = SelectedTab;
            if (doc != null)
            {
                TallaTorUtil.SetFocus(doc.Tab);
            }
        }
        /// <summary>
        /// switch to the left one
        /// </summary>
        internal void LeftRotateSelectedTab()
        {
            int nIndex = SelectedIndex;

            if (nIndex == 0)
            {
                SelectedIndex = TabCount - 1;
            }
            else
            {
                SelectedIndex = --nIndex;
            }

            FlexDocument doc = SelectedTab;
            if (doc != null)
            {
                TallaTorUtil.SetFocus(doc.Tab);
            }
        }
        /// <summary>
        /// update caption button
        /// </summary>
        internal void UpdateCaptionButton()
        {
            if (m_CaptionPanel == null)
            {
                return;
            }
            m_CaptionPanel.UpdateCaptionButton();
        }
        #endregion


        /// <summary>
        /// hit test inserted tab index, if the point is not hit in any tab, return -1
        /// </summary>
        /// <returns></returns>
        internal int HitTestInsertedTabIndex()
        {
            for (int nIndex = 0; nIndex < VisibleTabCount; nIndex++)
            {
                int nPageIndex = FirstVisibleTabIndex + nIndex;
                if (TabCount > nPageIndex)
                {
                    FlexDocument page = GetPage(nPageIndex);
                    if (page != null && page.Tab != null && page.Tab.HitTest())
                    {
                        return nPageIndex;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// close the page,this function is called by DocumentTab class
        /// </summary>
        /// <param name="nIndex">page</param>
        public void ClosePage(int nIndex)
        {
            FlexDocument doc = GetPage(nIndex);
            if (doc == null)
            {
                return;
            }

            doc.Close(false);
            TallaTorDockingManager.RemoveDocumentTab(doc);
        }

        /// <summary>
        /// close the page,this function is called by DocumentTab class
        /// </summary>
        /// <param name="tab">tab</param>
        internal void ClosePage(DocumentTab tab)
        {
            int nIndex = GetPageIndex(tab);
            ClosePage(nIndex);
        }

        /// <summary>
        /// size changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event argument</param>
        protected override void FlexDocument_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DesignMode || Closing)
            {
                return;
            }
            base.FlexDocument_SizeChanged(sender, e);

            LayoutChildren();
        }

        /// <summary>
        /// restore the selected page's owned menu and tool bar
        /// </summary>
        protected void RestoreSelectedPageOwnedAccessories(FlexDocument selectedPage)
        {
            if (selectedPage == null)
            {
                return;
            }

            {
                m_CaptionPanel.RestoreSelectedPageOwnedAccessories(selectedPage);

                m_BottomPanel.RestoreSelectedPageOwnedAccessories(selectedPage);

                m_LeftPanel.RestoreSelectedPageOwnedAccessories(selectedPage);

                m_RightPanel.RestoreSelectedPageOwnedAccessories(selectedPage);
            }


            UpdateMainMenu();
            UpdateMainRibbonMenu();
        }

        /// <summary>
        /// get the content, the first page's content is used if the sheet has none
        /// </summary>
        /// <returns>content</returns>
        internal override UIElement GetContent()
        {
            UIElement content = base.GetContent();
            if (content != null)
            {
                return content;
            }

            if (m_lsTabPages.Count() > 0)
            {
                FlexDocument page = m_lsTabPages[0];
                return page.GetContent();
            }
            return null;
        }

        /// <summary>
        /// get the ids of all the pages, including the pages being added
        /// </summary>
        /// <returns>page ids</returns>
        internal List<long> GetAllPages()
        {
            List<long> lsPageIDs = new List<long>();
            foreach (FlexDocument page in m_lsTabPages)
            {
                lsPageIDs.Add(page.ID);
            }

            if (m_lsAddingPages.Count == 0)
            {
                return lsPageIDs;
            }

            lock (m_lsAddingPages)
                m_lsAddingPages.Sort(new AddPageInfoListSorter());
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexDocument page = info.m_Page as FlexDocument;
                if (info.m_nInsertIndex < 0)
                {
                    lsPageIDs.Insert(0, page.ID);
                }
                else if (info.m_nInsertIndex >= lsPageIDs.Count)
                {
                    lsPageIDs.Add(page.ID);
                }
                else
                {
                    lsPageIDs.Insert(info.m_nInsertIndex, page.ID);
                }
            }
            return lsPageIDs;
        }

        /// <summary>
        /// find the index where the page is inserted by the order in the settings
        /// </summary>
        /// <param name="doc">page</param>
        /// <returns>index, -1 if not found</returns>
        private int FindInsertIndex(FlexDocument doc)
        {
            if (doc == null || TabPages.Count() == 0)
            {
                return -1;
            }

            DocTSSettings settings = (DocTSSettings)DocumentSettings;
            if (settings == null)
            {
                return -1;
            }

            int nSettingsIndex = settings.FindTabPageIndex(doc.ID);
            if (nSettingsIndex == -1)
            {
                return -1;
            }

            int nInsertIndex = -1;
            long[] aPageIDs = settings.GetChildPageIDs();
            for (int nIndex = nSettingsIndex + 1; nIndex < aPageIDs.Length; nIndex++)
            {
                long nPageID = aPageIDs[nIndex];
                nInsertIndex = m_lsTabPages.FindIndex(delegate (FlexDocument page)
                {
                    return page.ID == nPageID;
                });
                if (nInsertIndex != -1)
                {
                    return nInsertIndex;
                }
            }
            return nInsertIndex;
        }

        #region "Add accessories"
        /// <summary>
        /// add attached menu from doc to frame or add attached tool bars from doc to frame
        /// </summary>
        /// <param name="doc">document</param>
        internal void AddAccessoriesFrom(FlexDocument doc)
        {
            AddMenuFrom(doc);

            AddRibbonMenuFrom(doc);

            List<VirtualToolStrip> lsStrips = new List<VirtualToolStrip>();
            doc.GetVirtualToolStrips(lsStrips);

            foreach (VirtualToolStrip strip in lsStrips)
            {
                switch (strip.Dock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                        {
                            m_CaptionPanel.AddVirtualToolStrip(strip);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        {
                            m_BottomPanel.AddVirtualToolStrip(strip);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                        {
                            m_LeftPanel.AddVirtualToolStrip(strip);
                        }
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        {
                            m_RightPanel.AddVirtualToolStrip(strip);
                        }
                        break;
                }
            }

            Refresh();
        }
        /// <summary>
        /// remove all my children from frame
        /// </summary>
        internal void ReturnMyChildren(FlexDocument childDoc)
        {
            if (childDoc == SelectedTab)
            {
                List<UIElement> aChildren = new List<UIElement>();
                if (Content != null)
                {
                    aChildren.Add(Content);
                }

                RemoveChildren(aChildren);
                RestoreSelectedPageOwnedAccessories(childDoc);
                childDoc.AddChildren(aChildren);
            }

        }
        /// <summary>
        /// if doc has a mainmenu, this function will be called
        /// </summary>
        /// <param name="doc"></param>
        internal void AddMenuFrom(FlexDocument doc)
        {
            if (doc.MainMenu != null && doc.MainMenu.InsideContainerPreviewer)
            {
                return;
            }
            m_CaptionPanel.MainMenu = doc.MainMenu;

            UpdateMainMenu();
        }

        /// <summary>
        /// if doc has a main ribbon menu , this function will be called 
        /// </summary>
        /// <param name="doc"></param>
        internal void AddRibbonMenuFrom(FlexDocument doc)
        {
            if (doc.MainRibbonMenu != null && doc.MainRibbonMenu.InsideContainerPreviewer)
            {
                return;
            }

            m_CaptionPanel.MainRibbonMenu = doc.MainRibbonMenu;
            UpdateMainRibbonMenu();

            if (MainRibbonMenu != null && doc.MainRibbonMenu != null)
            {
                // to make the changes consistent between the sheet main menu and the page main menu
                // we synchronize the pin state
                if (doc.MainRibbonMenu.Pinned)
                {
                    MainRibbonMenu.Pinned = doc.MainRibbonMenu.Pinned;
                    if (MainRibbonMenu.SelectedTab != null && MainRibbonMenu.SelectedTab.Checked)
                    {
                        if (MainRibbonMenu.SelectedTab.RibbonPanel != null)
                        {
                            MainRibbonMenu.SelectedTab.ShowRibbonPanel(false);
                            MainRibbonMenu.SelectedTab.Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// update the main ribbon menu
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
                else
                {
                    if (MainRibbonMenu.Parent == null)
                    {
                        CaptionPanel.Children.Add(MainRibbonMenu);
                    }
                }
            }
        }

        /// <summary>
        /// update MainMenu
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
                else
                {
                    if (MainMenu.Parent == null)
                    {
                        CaptionPanel.Children.Add(MainMenu);
                    }
                }
            }
        }
        #endregion "Add accessories"


        #region "update status"

        internal void UpdateGroupButton()
        {
            if (CaptionPanel != null)
            {
                CaptionPanel.UpdateGroupButton();
            }
        }

        #endregion "update status"


        #region "DropDownDocumentsListMenu_DescendantItemClicked"

        /// <summary>
        /// description item clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void DropDownDocumentsListMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is FlexMenuItem))
            {
                return;
            }
            FlexMenuItem item = e.ClickedItem as FlexMenuItem;
            long nPageID = (long)item.Tag;
            int nActiveIndex = GetPageIndex(nPageID);

            CloseDocumentsList();
            SelectedIndex = nActiveIndex;

            DropDownDocumentsListMenu.Close(true);
        }

        #endregion "DropDownDocumentsListMenu_DescendantItemClicked"



        #region "GroupDocumentsListMenu_DescendantItemClicked"

        /// <summary>
        /// description item clicked
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event argument</param>
        protected void GroupDocumentsListMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is FlexMenuItem))
            {
                return;
            }
            FlexMenuItem item = e.ClickedItem as FlexMenuItem;
            {
                long nItemTag = (long)item.Tag;
                if (nItemTag != -1)
                {
                    FlexDocumentTabSheet sheet = TallaTorDockingManager.GetDocumentTabSheetByID(nItemTag);
                    if (sheet == null)
                    {
                        return;
                    }
                    if (TallaTorDockingManager.IsDocumentTabSheetInGroup(sheet.ID))
                    {
                        TallaTorDockingManager.RemoveDocumentTabSheetFromGroup(sheet.ID);
                    }
                    else
                    {
                        TallaTorDockingManager.AddDocumentTabSheetToGroup(ID, sheet.ID);
                    }
                }
            }

            CloseSheetsList();
            DropDownSheetsListMenu.Close(true);
        }

        #endregion "GroupDocumentsListMenu_DescendantItemClicked"


        #region "Historical pages id"

        /// <summary>
        /// update HistoricalPagesID list, the HistoricalPagesID will be updated when a page is added or moved
        /// </summary>
        protected override void UpdateHistoricalPagesID()
        {
            if (m_lsTabPages.Count() == 0 || DocumentSettings == null || !FirstLayoutDone || m_lsAddingPages.Count > 0)
            {
                return;
            }

            List<long> lsPageOrder = DocumentSettings.HistoricalPagesID.ToList();

            int nSearchBeginIndex = 0;
            foreach (FlexDocument page in m_lsTabPages)
            {
                long nCurPageID = page.ID;
                int nCount = lsPageOrder.Count;
                bool bFoundInList = false;
                for (int nHistoricalPageIndex = nSearchBeginIndex; nHistoricalPageIndex < nCount; nHistoricalPageIndex++)
                {
                    long nHistoricalPageID = lsPageOrder[nHistoricalPageIndex];
                    if (nCurPageID == nHistoricalPageID)
                    {
                        nSearchBeginIndex = nHistoricalPageIndex;
                        bFoundInList = true;
                        break;
                    }
                }

                while (!bFoundInList)
                {
                    if (lsPageOrder.Contains(nCurPageID))
                    {
                        lsPageOrder.Remove(nCurPageID);
                        nSearchBeginIndex--;
                    }
                    nSearchBeginIndex++;
                    if (nSearchBeginIndex >= lsPageOrder.Count)
                    {
                        lsPageOrder.Add(nCurPageID);
                    }
                    else
                    {
                        lsPageOrder.Insert(nSearchBeginIndex, nCurPageID);
                    }
                    bFoundInList = true;
                }
            }
            long[] aPageOrder = new long[lsPageOrder.Count];
            lsPageOrder.CopyTo(aPageOrder);
            DocumentSettings.HistoricalPagesID = aPageOrder;
        }

        /// <summary>
        /// release all threads
        /// </summary>
        internal override void ReleaseAllThreads()
        {
            foreach (AddPageInfo info in m_lsAddingPages)
            {
                FlexDocument info_doc = (FlexDocument)info.m_Page;
                if (info_doc.AnimateDoc != null)
                {
                    info_doc.AnimateDoc.Event.Set();
                    info_doc.FirstLayoutDoneEvent.Set();
                }
                info_doc.ReleaseAllThreads();
            }

            foreach (FlexDocument doc in m_lsTabPages)
            {
                doc.ReleaseAllThreads();
            }
            base.ReleaseAllThreads();
        }

        #endregion "Historical pages id"
    }
}
