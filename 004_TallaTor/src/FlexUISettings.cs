/*
 * Holds the whole persisted layout of the user interface and reads and writes it as one XML file
 * through XmlSerializer. The layout covers drop-down menus, documents, panels, menus, ribbon
 * parts, toolbars, virtual tool strips, task groups, fonts, ID counters and dialog bounds. Most
 * kinds of settings live in a private List, exposed to the serializer as an array property whose
 * getter copies the list and whose setter clears and refills it, so a load replaces each list
 * wholesale. Around those lists sit ID-keyed lookup, add and remove helpers, and the add and
 * by-reference remove helpers call Save whenever the MDI parent reports design mode. Separate ID
 * lists keep the display order of documents and panels, the custom-created menu, ribbon menu and
 * toolbar IDs, and where docked items and virtual tool strips were placed before, which the
 * parent-lookup helpers search. Load and Save default to a static folder and file name, and Save
 * caches its serializer per runtime type.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace TallaTor
{
    public class FlexUISettings
    {
        /// <summary>
        /// Backing list for the drop-down menu settings. Entries may be null; the lookup and remove
        /// helpers below skip nulls before comparing IDs. The add helper keeps one entry per ID,
        /// but the array setter copies whatever it is given, duplicates and nulls included.
        /// </summary>
        private List<DropDownMenuSettings> m_lsDropDownMenusSettings = new List<DropDownMenuSettings>();
        /// <summary>
        /// XmlSerializer reads and writes this through the getter and setter pair. The getter hands
        /// out a fresh array, so reassigning its slots leaves the list untouched, though the
        /// element objects themselves are shared with the list.
        /// </summary>
        public DropDownMenuSettings[] DropDownMenusSettings
        {
            get
            {
                DropDownMenuSettings[] ddmsSettings = new DropDownMenuSettings[m_lsDropDownMenusSettings.Count];
                m_lsDropDownMenusSettings.CopyTo(ddmsSettings);
                return ddmsSettings;
            }
            set
            {
                // Clearing first makes an assignment a full replace rather than a merge: assigning
                // an array of two entries over a list of five leaves exactly those two. A null
                // value reaches the foreach after the list has already been emptied, and the
                // foreach throws NullReferenceException.
                m_lsDropDownMenusSettings.Clear();
                DropDownMenuSettings[] ddmsSettings = value;
                foreach (DropDownMenuSettings dropdownMenuSettings in ddmsSettings)
                {
                    m_lsDropDownMenusSettings.Add(dropdownMenuSettings);
                }
            }
        }
        /// <summary>
        /// Linear search that returns the first non-null entry whose ID equals nID. On a hit the
        /// entry is written to the ref parameter and true comes back. On a miss the parameter keeps
        /// whatever the caller passed in, so callers should test the return value rather than the
        /// parameter.
        /// </summary>
        internal bool GetDropDownMenuSettingsByID(long nID, ref DropDownMenuSettings dropdownMenuSettings)
        {
            foreach (DropDownMenuSettings settings in m_lsDropDownMenusSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    dropdownMenuSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds only when no existing non-null entry has the same ID, so a second call with an ID
        /// already present leaves the list as it was. The design-mode Save runs either way, whether
        /// or not anything was added, so in design mode each call rewrites the settings file.
        /// </summary>
        internal void AddDropDownMenuSetting(ref DropDownMenuSettings newSettings)
        {
            int nMenuSettingsCount = m_lsDropDownMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            // The scan stops at the first ID match; nulls in the list are passed over instead of
            // dereferenced.
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                DropDownMenuSettings dropdownMenuSettings = m_lsDropDownMenusSettings[i];
                if (dropdownMenuSettings != null)
                {
                    if (newSettings.ID == dropdownMenuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsDropDownMenusSettings.Add(newSettings);
            }
            // MDIParent is dereferenced without a null test, so this path expects the docking
            // manager's parent window to exist when it runs.
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID only decides whether the removal runs. The removal itself is List.Remove
        /// on the passed object, which takes out its first occurrence by equality. As in the add
        /// path, Save follows in design mode whether or not anything was removed.
        /// </summary>
        internal void RemoveDropDownMenuSetting(ref DropDownMenuSettings newSettings)
        {
            int nMenuSettingsCount = m_lsDropDownMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                DropDownMenuSettings dropdownMenuSettings = m_lsDropDownMenusSettings[i];
                if (dropdownMenuSettings != null)
                {
                    if (newSettings.ID == dropdownMenuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                m_lsDropDownMenusSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first non-null entry with this ID. Unlike the by-reference remover it does
        /// not call Save, so the change reaches disk only with a later Save. The break matters:
        /// after Remove the list is one shorter than the cached count, and running the loop to that
        /// count would index past its end.
        /// </summary>
        internal void RemoveDropDownMenuSettingByID(long nID)
        {
            int nMenuSettingsCount = m_lsDropDownMenusSettings.Count;
            int i = 0;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                DropDownMenuSettings dropdownMenuSettings = m_lsDropDownMenusSettings[i];
                if ((dropdownMenuSettings != null) && (nID == dropdownMenuSettings.ID))
                {
                    m_lsDropDownMenusSettings.Remove(dropdownMenuSettings);
                    break;
                }
            }
        }

        // Flexible document settings.
        private List<DocSettings> m_lsDocsSettings = new List<DocSettings>();
        /// <summary>
        /// Display order of documents as a list of IDs, kept apart from the settings themselves.
        /// GetDocIndexByID reads positions from it, the Add, Insert and Remove helpers edit it, and
        /// UpdateAllDocsOrder rebuilds it so that each tab sheet is followed by its child pages.
        /// </summary>
        private List<long> m_lsDocOrderByIDs = new List<long>();
        /// <summary>
        /// Same rule as the other add helpers: the first entry with an ID wins, null entries are
        /// skipped, and Save runs in design mode even when nothing was added. It touches only the
        /// settings list; the document's place in the order list is set separately through
        /// AddDocIDIntoOrderList or InsertDocIDIntoOrderList.
        /// </summary>
        internal void AddDocSetting(ref DocSettings newSettings)
        {
            int nDocSettingsCount = m_lsDocsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nDocSettingsCount; i++)
            {
                DocSettings docSettings = m_lsDocsSettings[i];
                if (docSettings != null)
                {
                    if (newSettings.ID == docSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsDocsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// First non-null document settings with this ID goes into the ref parameter; on a miss the
        /// parameter is left as passed and false is returned.
        /// </summary>
        internal bool GetDocSettingsByID(long nID, ref DocSettings docSettings)
        {
            foreach (DocSettings settings in m_lsDocsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    docSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes only the settings entry. The ID stays in the order list and in any tab sheet's
        /// child list until RemoveDocIDFromOrderList or RemoveChildPageIDFromAllDocTabSheet is
        /// called, and no Save follows.
        /// </summary>
        internal void RemoveDocSettingByID(long nID)
        {
            int nDocSettingsCount = m_lsDocsSettings.Count;
            int i = 0;
            for (i = 0; i < nDocSettingsCount; i++)
            {
                DocSettings docSettings = m_lsDocsSettings[i];
                if ((docSettings != null) && (nID == docSettings.ID))
                {
                    m_lsDocsSettings.Remove(docSettings);
                    break;
                }
            }
        }
        /// <summary>
        /// Serialized form of the document order. The getter copies the list into a new array and
        /// the setter replaces the list, keeping the IDs in array order, duplicates included.
        /// </summary>
        public long[] DocOrderInIDs
        {
            get
            {
                int nCount = m_lsDocOrderByIDs.Count; ;
                long[] nIDs = new long[nCount];
                m_lsDocOrderByIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsDocOrderByIDs.Clear();
                long[] nIDS = value;
                foreach (long ID in nIDS)
                {
                    m_lsDocOrderByIDs.Add(ID);
                }
            }
        }
        /// <summary>
        /// Array view of the document settings for the serializer; like the other array properties
        /// it copies on read and replaces the whole list on write.
        /// </summary>
        public DocSettings[] DocSettings
        {
            get
            {
                DocSettings[] docsSettings = new DocSettings[m_lsDocsSettings.Count];
                m_lsDocsSettings.CopyTo(docsSettings);
                return docsSettings;
            }
            set
            {
                m_lsDocsSettings.Clear();
                DocSettings[] docsSettings = value;
                foreach (DocSettings docSettings in docsSettings)
                {
                    m_lsDocsSettings.Add(docSettings);
                }
            }
        }
        /// <summary>
        /// Returns the position of the first occurrence of nID in the order list, or -1 when it is
        /// absent. Example: with the order [5, 7, 9], ID 9 gives 2 and ID 4 gives -1.
        /// </summary>
        internal int GetDocIndexByID(long nID)
        {
            int nDocOrderLength = m_lsDocOrderByIDs.Count;
            int i = 0;
            for (i = 0; i < nDocOrderLength; i++)
            {
                if (m_lsDocOrderByIDs[i] == nID)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// List.Remove drops only the first occurrence; an absent ID leaves the list unchanged
        /// without an error.
        /// </summary>
        internal void RemoveDocIDFromOrderList(long lID)
        {
            m_lsDocOrderByIDs.Remove(lID);
        }
        /// <summary>
        /// Moves the ID to the end, or appends it if new. Example: [5, 7, 9] with 7 becomes [5, 9,
        /// 7], and with 3 it becomes [5, 7, 9, 3]. Removing an earlier copy first keeps a single
        /// copy of the ID in the order.
        /// </summary>
        internal void AddDocIDIntoOrderList(long lID)
        {
            int i = m_lsDocOrderByIDs.FindIndex(lFoundID => lFoundID == lID);
            if (i != -1)
            {
                m_lsDocOrderByIDs.Remove(lID);
            }
            m_lsDocOrderByIDs.Add(lID);
        }
        /// <summary>
        /// Places the ID at nIndex, counted in the list after any earlier copy has been taken out.
        /// Example: [5, 7, 9] with (1, 9) shrinks to [5, 7] and then becomes [5, 9, 7]. With (2, 5)
        /// the list drops to [7, 9], 2 equals its count, so 5 is appended and the result is [7, 9,
        /// 5].
        /// </summary>
        internal void InsertDocIDIntoOrderList(int nIndex, long lID)
        {
            int i = m_lsDocOrderByIDs.FindIndex(lFoundID => lFoundID == lID);
            if (i != -1)
            {
                m_lsDocOrderByIDs.Remove(lID);
            }
            // The clamps send a negative index to the front and an index at or past the end to the
            // back, so List.Insert never sees an index below zero or above Count, which it would
            // reject with ArgumentOutOfRangeException.
            if (nIndex < 0)
            {
                m_lsDocOrderByIDs.Insert(0, lID);
            }
            else if (nIndex >= m_lsDocOrderByIDs.Count)
            {
                m_lsDocOrderByIDs.Add(lID);
            }
            else
            {
                m_lsDocOrderByIDs.Insert(nIndex, lID);
            }
        }
        /// <summary>
        /// Rebuilds the order so that each document tab sheet whose first layout is done is
        /// directly followed by those of its child pages that still have a live document. IDs are
        /// visited in their current order and copied into a new list, and a child reached before
        /// its sheet is pulled out again and re-appended behind the sheet. Example: order [3, 1,
        /// 4], where 1 is a sheet with children 3 and 4, goes [3] then [3, 1] then [1, 3] then [1,
        /// 3, 4]; the later 4 is skipped as already present.
        /// </summary>
        internal void UpdateAllDocsOrder()
        {
            int nDocOrderLength = m_lsDocOrderByIDs.Count;
            List<long> lsDocOrderByIDs = new List<long>();
            int i = 0;
            for (i = 0; i < nDocOrderLength; i++)
            {
                long lDocID = m_lsDocOrderByIDs[i];
                // An ID with no live document gives null, which is not a tab sheet, so it falls to
                // the else branch and keeps its place in the order.
                FlexDocument doc = TallaTorDockingManager.GetDocumentByID(lDocID);
                if (doc is FlexDocumentTabSheet)
                {
                    // Sort them for sure.
                    if (lsDocOrderByIDs.FindIndex(lFoundDocID => lFoundDocID == lDocID) == -1)
                    {
                        lsDocOrderByIDs.Add(lDocID);
                        FlexDocumentTabSheet docTS = doc as FlexDocumentTabSheet;
                        // Before the first layout only the sheet itself is placed; its children
                        // then keep the positions they get as ordinary IDs.
                        if (docTS.FirstLayoutDone)
                        {
                            // Child IDs come from the sheet's own DocumentSettings in the order
                            // GetChildPageIDs returns them. Each is moved to the end in turn, so
                            // they line up in that order behind the sheet.
                            long[] lIDs = docTS.DocumentSettings.GetChildPageIDs();
                            foreach (long lID in lIDs)
                            {
                                FlexDocument childDoc = TallaTorDockingManager.GetDocumentByID(lID);
                                if (childDoc != null)
                                {
                                    // Remove then Add moves a child that was copied earlier and
                                    // appends one not yet seen; either way it appears once.
                                    lsDocOrderByIDs.Remove(lID);
                                    lsDocOrderByIDs.Add(lID);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Skipping IDs already present keeps children that were placed behind their
                    // sheet from being appended a second time at their old position.
                    if (lsDocOrderByIDs.FindIndex(lFoundDocID => lFoundDocID == lDocID) == -1)
                    {
                        lsDocOrderByIDs.Add(lDocID);
                    }
                }
            }
            // The old list object is emptied rather than reused, and the field now refers to the
            // freshly built list.
            m_lsDocOrderByIDs.Clear();
            m_lsDocOrderByIDs = lsDocOrderByIDs;
        }
        /// <summary>
        /// Returns the first document tab-sheet settings whose page list contains lPageID, or null
        /// when no sheet holds it. Null entries and settings of other kinds fail the type test and
        /// are skipped.
        /// </summary>
        internal DocTSSettings GetParentFlexDocumentTabSheetSettings(long lPageID)
        {
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                if ((docSettings != null) && (docSettings is DocTSSettings))
                {
                    DocTSSettings docTSSettings = docSettings as DocTSSettings;
                    int nTabPageIndex = docTSSettings.FindTabPageIndex(lPageID);
                    if (nTabPageIndex != -1)
                    {
                        return docTSSettings;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Strips lChildID from every document tab sheet except excludedSettings, which is compared
        /// by reference. Passing the page's current parent as excludedSettings leaves the page
        /// listed under that sheet only, and passing null strips it from all sheets.
        /// </summary>
        internal void RemoveChildPageIDFromAllDocTabSheet(long lChildID, DocTSSettings excludedSettings)
        {
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                if ((docSettings != excludedSettings) && (docSettings is DocTSSettings))
                {
                    DocTSSettings docTSSettings = docSettings as DocTSSettings;
                    docTSSettings.RemoveChildPageID(lChildID);
                }
            }
        }
        /// <summary>
        /// Order of historically docked documents. HistoricalDockedDocOrderByIDs exposes it to the
        /// serializer, and RemoveHistoricalDockedDocID is the only helper in this class that edits
        /// it.
        /// </summary>
        private List<long> m_lsHistoricalDockedDocOrderByIDs = new List<long>();
        public long[] HistoricalDockedDocOrderByIDs
        {
            get
            {
                int nCount = m_lsHistoricalDockedDocOrderByIDs.Count; ;
                long[] nIDs = new long[nCount];
                m_lsHistoricalDockedDocOrderByIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalDockedDocOrderByIDs.Clear();
                long[] nIDS = value;
                foreach (long ID in nIDS)
                {
                    m_lsHistoricalDockedDocOrderByIDs.Add(ID);
                }
            }
        }
        /// <summary>
        /// Finds a tab sheet whose HistoricalPagesID contains the document ID and returns that
        /// sheet's ID, or -1 when none does. When several sheets list the ID, the first in settings
        /// order wins.
        /// </summary>
        internal long GetHistoricalDocSheetParentID(long nDocID)
        {
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                if ((docSettings != null) && (docSettings is DocTSSettings))
                {
                    DocTSSettings docTSSettings = docSettings as DocTSSettings;
                    if (docTSSettings.HistoricalPagesID.Contains(nDocID))
                    {
                        return docTSSettings.ID;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// The Contains test makes an absent ID a quiet no-op; Remove then drops only the first
        /// occurrence.
        /// </summary>
        internal void RemoveHistoricalDockedDocID(long nDocID)
        {
            if (!m_lsHistoricalDockedDocOrderByIDs.Contains(nDocID))
            {
                return;
            }
            m_lsHistoricalDockedDocOrderByIDs.Remove(nDocID);
        }
        /// <summary>
        /// Returns a new list of the document tab-sheet settings in their stored order. Adding to
        /// or removing from it does not change this object's list, but the entries are the same
        /// objects, so edits to them do.
        /// </summary>
        internal List<DocTSSettings> GetAllDocSheetsSettings()
        {
            List<DocTSSettings> lsDocTSSettings = new List<DocTSSettings>();
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                if ((docSettings != null) && (docSettings is DocTSSettings))
                {
                    DocTSSettings docTSSettings = docSettings as DocTSSettings;
                    lsDocTSSettings.Add(docTSSettings);
                }
            }
            return lsDocTSSettings;
        }

        /// <summary>
        /// The initializer sets true directly without going through the setter, so constructing the
        /// object does not touch the table margin. Only an assignment does, including the one
        /// XmlSerializer makes when the file contains this element.
        /// </summary>
        private bool m_bFitIntoScreen = true;
        public bool FitIntoScreen
        {
            get
            {
                return m_bFitIntoScreen;
            }
            // Every assignment pushes the margin into the shared FlexParameters: true gives 0 and
            // false gives 8.
            set
            {
                m_bFitIntoScreen = value;
                TallaTor.SystemManager.FlexParameters.TableStyleRightEdgeMargin = m_bFitIntoScreen ? 0 : 8;
            }
        }

        /// <summary>
        /// Backing list for menu settings; those whose CreatedMode is custom-created are also
        /// tracked by ID in the list below.
        /// </summary>
        private List<MSSettings> m_lsMenusSettings = new List<MSSettings>();
        /// <summary>
        /// IDs of menus accepted by TallaTorUtil.IsCustomCreated. AddMenuSetting and the two menu
        /// removers keep it in step with the settings list, while the array setter can load it from
        /// the file independently of the settings.
        /// </summary>
        private List<long> m_lsCustomCreatedMenuIDs = new List<long>();
        /// <summary>
        /// Serializer view of the custom menu IDs; copies on read and replaces the whole list on
        /// write.
        /// </summary>
        public long[] CustomCreatedMenuIDs
        {
            get
            {
                long[] nIDs = new long[m_lsCustomCreatedMenuIDs.Count];
                m_lsCustomCreatedMenuIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsCustomCreatedMenuIDs.Clear();
                long[] lCustomCreatedMenuIDs = value;
                foreach (long lID in lCustomCreatedMenuIDs)
                {
                    m_lsCustomCreatedMenuIDs.Add(lID);
                }
            }
        }
        /// <summary>
        /// Array view of the menu settings for the serializer, copied on read and replaced
        /// wholesale on write.
        /// </summary>
        public MSSettings[] MenuSettings
        {
            get
            {
                MSSettings[] menuSettings = new MSSettings[m_lsMenusSettings.Count];
                m_lsMenusSettings.CopyTo(menuSettings);
                return menuSettings;
            }
            set
            {
                m_lsMenusSettings.Clear();
                MSSettings[] menuSettings = value;
                foreach (MSSettings menuSetting in menuSettings)
                {
                    m_lsMenusSettings.Add(menuSetting);
                }
            }
        }
        /// <summary>
        /// Menu appearance values are plain stored fields read and written through their
        /// properties; nothing in this class applies them or checks their range, so a size of zero
        /// or less is stored as given.
        /// </summary>
        private int m_nMenuImageSize = 16;
        public int MenuImageSize
        {
            get
            {
                return m_nMenuImageSize;
            }
            set
            {
                m_nMenuImageSize = value;
            }
        }
        private int m_nMenuFontSize = 8;
        public int MenuFontSize
        {
            get
            {
                return m_nMenuFontSize;
            }
            set
            {
                m_nMenuFontSize = value;
            }
        }
        /// <summary>
        /// The family and color defaults are read from SystemFonts and SystemColors when the object
        /// is constructed, so they follow the system settings of that moment until a loaded file
        /// overrides them. Source turns the family into a string so it serializes as plain text.
        /// </summary>
        private string m_csMenuFontFamily = SystemFonts.MenuFontFamily.Source;
        public string MenuFontFamily
        {
            get
            {
                return m_csMenuFontFamily;
            }
            set
            {
                m_csMenuFontFamily = value;
            }
        }
        /// <summary>
        /// Color is a struct, so the getter returns a copy and changing its channels does not
        /// change the stored value.
        /// </summary>
        private Color m_nMenuFontColor = SystemColors.MenuTextColor;
        public Color MenuFontColor
        {
            get
            {
                return m_nMenuFontColor;
            }
            set
            {
                m_nMenuFontColor = value;
            }
        }
        private bool m_bMenuBold = false;
        public bool MenuBold
        {
            get
            {
                return m_bMenuBold;
            }
            set
            {
                m_bMenuBold = value;
            }
        }
        private bool m_bMenuItalic = false;
        public bool MenuItalic
        {
            get
            {
                return m_bMenuItalic;
            }
            set
            {
                m_bMenuItalic = value;
            }
        }
        private bool m_bMenuStrikeOut = false;
        public bool MenuStrikeOut
        {
            get
            {
                return m_bMenuStrikeOut;
            }
            set
            {
                m_bMenuStrikeOut = value;
            }
        }
        private bool m_bMenuUnderLine = false;
        public bool MenuUnderLine
        {
            get
            {
                return m_bMenuUnderLine;
            }
            set
            {
                m_bMenuUnderLine = value;
            }
        }
        /// <summary>
        /// First non-null menu settings with this ID goes into the ref parameter; on a miss the
        /// parameter keeps its value and false is returned.
        /// </summary>
        internal bool GetMenuSettingsByID(long nID, ref MSSettings menuSettings)
        {
            foreach (MSSettings settings in m_lsMenusSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    menuSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Besides the usual ID check, a new custom-created menu also has its ID recorded in the
        /// custom list before the settings are added. A duplicate ID changes neither list, though
        /// Save still runs in design mode.
        /// </summary>
        internal void AddMenuSetting(ref MSSettings newSettings)
        {
            int nMenuSettingsCount = m_lsMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                MSSettings menuSettings = m_lsMenusSettings[i];
                if (menuSettings != null)
                {
                    if (newSettings.ID == menuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                // The custom-ID list is deduplicated on its own, so recording an ID that is
                // already there has no effect.
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    AddCustomCreatedMenuID(newSettings.ID);
                }
                m_lsMenusSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// When an entry with the same ID exists, the custom-ID list is updated from the
        /// CreatedMode of the passed object, and the passed object is then handed to List.Remove.
        /// Save follows in design mode either way.
        /// </summary>
        internal void RemoveMenuSetting(ref MSSettings newSettings)
        {
            int nMenuSettingsCount = m_lsMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                MSSettings menuSettings = m_lsMenusSettings[i];
                if (menuSettings != null)
                {
                    if (newSettings.ID == menuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    RemoveCustomCreatedMenuID(newSettings.ID);
                }
                m_lsMenusSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Here the custom check reads CreatedMode from the stored entry that matched. No Save
        /// follows, and the loop stops right after the removal so the stale count is never used.
        /// </summary>
        internal void RemoveMenuSettingByID(long nID)
        {
            int nMenuSettingsCount = m_lsMenusSettings.Count;
            int i = 0;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                MSSettings menuSettings = m_lsMenusSettings[i];
                if ((menuSettings != null) && (nID == menuSettings.ID))
                {
                    if (TallaTorUtil.IsCustomCreated(menuSettings.CreatedMode))
                    {
                        RemoveCustomCreatedMenuID(nID);
                    }
                    m_lsMenusSettings.Remove(menuSettings);
                    break;
                }
            }
        }
        /// <summary>
        /// Set-like add: an ID already present returns early, so this method never creates a
        /// duplicate.
        /// </summary>
        internal void AddCustomCreatedMenuID(long nID)
        {
            if (m_lsCustomCreatedMenuIDs.FindIndex(nFoundID => nFoundID == nID) != -1)
            {
                return;
            }
            m_lsCustomCreatedMenuIDs.Add(nID);
        }
        /// <summary>
        /// Absent IDs are ignored; a present one loses its first occurrence.
        /// </summary>
        internal void RemoveCustomCreatedMenuID(long nID)
        {
            if (m_lsCustomCreatedMenuIDs.FindIndex(nFoundID => nFoundID == nID) == -1)
            {
                return;
            }
            m_lsCustomCreatedMenuIDs.Remove(nID);
        }
       
        /// <summary>
        /// Panel settings list. Entries may be plain PSettings or the sheet kinds that the helpers
        /// below pick out with the PSSettings and VPSSettings type tests.
        /// </summary>
        private List<PSettings> m_lsPanelsSettings = new List<PSettings>();
        /// <summary>
        /// Display order of panels by ID, the panel counterpart of the document order;
        /// UpdateAllPanelsOrder rebuilds it and GetPanelIndexByID reads from it.
        /// </summary>
        private List<long> m_lsPanelOrderByIDs = new List<long>();
        /// <summary>
        /// Serializer view of the panel order; copies on read, replaces on write.
        /// </summary>
        public long[] PanelOrderInIDs
        {
            get
            {
                int nCount = m_lsPanelOrderByIDs.Count; ;
                long[] nIDs = new long[nCount];
                m_lsPanelOrderByIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsPanelOrderByIDs.Clear();
                long[] nIDS = value;
                foreach (long ID in nIDS)
                {
                    m_lsPanelOrderByIDs.Add(ID);
                }
            }
        }
        /// <summary>
        /// Order of historically docked panels, exposed for serialization and edited here only by
        /// RemoveHistoricalDockedPanelID.
        /// </summary>
        private List<long> m_lsHistoricalDockedPanelOrderByIDs = new List<long>();
        public long[] HistoricalDockedPanelOrderByIDs
        {
            get
            {
                int nCount = m_lsHistoricalDockedPanelOrderByIDs.Count; ;
                long[] nIDs = new long[nCount];
                m_lsHistoricalDockedPanelOrderByIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalDockedPanelOrderByIDs.Clear();
                long[] nIDS = value;
                foreach (long ID in nIDS)
                {
                    m_lsHistoricalDockedPanelOrderByIDs.Add(ID);
                }
            }
        }
        /// <summary>
        /// Array view of the panel settings for the serializer, with the same copy and replace
        /// behaviour as the other array properties.
        /// </summary>
        public PSettings[] PanelSettings
        {
            get
            {
                PSettings[] panelsSettings = new PSettings[m_lsPanelsSettings.Count];
                m_lsPanelsSettings.CopyTo(panelsSettings);
                return panelsSettings;
            }
            set
            {
                m_lsPanelsSettings.Clear();
                PSettings[] panelsSettings = value;
                foreach (PSettings panelSetting in panelsSettings)
                {
                    m_lsPanelsSettings.Add(panelSetting);
                }
            }
        }
        /// <summary>
        /// Position of the first occurrence of nID in the panel order, or -1. Example: with [4, 8,
        /// 2], ID 2 gives 2.
        /// </summary>
        internal int GetPanelIndexByID(long nID)
        {
            int nPanelOrderLength = m_lsPanelOrderByIDs.Count;
            int i = 0;
            for (i = 0; i < nPanelOrderLength; i++)
            {
                if (m_lsPanelOrderByIDs[i] == nID)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Collects the VPSSettings entries, in stored order, into a new list; null entries fail
        /// the type test and are left out.
        /// </summary>
        internal List<VPSSettings> GetAllVirtualPanelSheetsSettings()
        {
            List<VPSSettings> lsVirtualPanelSheetSettings = new List<VPSSettings>();
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings is VPSSettings)
                {
                    lsVirtualPanelSheetSettings.Add((VPSSettings)panelSettings);
                }
            }
            return lsVirtualPanelSheetSettings;
        }
        /// <summary>
        /// Collects the PSSettings entries, in stored order, into a new list that the caller may
        /// change without affecting this object's list.
        /// </summary>
        internal List<PSSettings> GetAllPanelSheetsSettings()
        {
            List<PSSettings> lsPanelSheetSettings = new List<PSSettings>();
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings is PSSettings)
                {
                    lsPanelSheetSettings.Add((PSSettings)panelSettings);
                }
            }
            return lsPanelSheetSettings;
        }
        /// <summary>
        /// Returns the first panel sheet settings whose FindPageIndex finds lPageID, or null when
        /// no sheet holds the page.
        /// </summary>
        internal PSSettings GetParentFlexPanelTabSheetSettings(long lPageID)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings is PSSettings)
                {
                    PSSettings psSettings = panelSettings as PSSettings;
                    int nTabPageIndex = psSettings.FindPageIndex(lPageID);
                    if (nTabPageIndex != -1)
                    {
                        return psSettings;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// First non-null panel settings with this ID goes into the ref parameter; on a miss the
        /// parameter keeps its value and false is returned.
        /// </summary>
        internal bool GetPanelSettingsByID(long nID, ref PSettings panelSettings)
        {
            foreach (PSettings settings in m_lsPanelsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    panelSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the panel settings only when its ID is not already present; Save runs in design
        /// mode even for a duplicate.
        /// </summary>
        internal void AddPanelSetting(ref PSettings newSettings)
        {
            int nPanelSettingsCount = m_lsPanelsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nPanelSettingsCount; i++)
            {
                PSettings PanelSettings = m_lsPanelsSettings[i];
                if (PanelSettings != null)
                {
                    if (newSettings.ID == PanelSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsPanelsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Drops the first occurrence of the ID from the panel order; an absent ID is ignored.
        /// </summary>
        internal void RemovePanelIDFromOrderList(long lID)
        {
            m_lsPanelOrderByIDs.Remove(lID);
        }
        /// <summary>
        /// Renames an ID in place in the panel order. Example: [4, 8, 2] with (8, 11) becomes [4,
        /// 11, 2], and with (8, -1) the ID is only removed, giving [4, 2]. An absent old ID leaves
        /// the list unchanged.
        /// </summary>
        internal void ChangePanelIDFromOrderList(long lOldID, long lNewID)
        {
            int i = m_lsPanelOrderByIDs.IndexOf(lOldID);
            if (i == -1)
            {
                return;
            }
            // Remove takes out the first occurrence, which is the one IndexOf found at i, so
            // inserting at i puts the new ID back in the same slot.
            m_lsPanelOrderByIDs.Remove(lOldID);
            if (lNewID != -1)
            {
                m_lsPanelOrderByIDs.Insert(i, lNewID);
            }
        }
        /// <summary>
        /// Moves the panel ID to the end of the order, or appends it if new, keeping a single copy.
        /// </summary>
        internal void AddPanelIDIntoOrderList(long lID)
        {
            int i = m_lsPanelOrderByIDs.FindIndex(lFoundID => lFoundID == lID);
            if (i != -1)
            {
                m_lsPanelOrderByIDs.Remove(lID);
            }
            m_lsPanelOrderByIDs.Add(lID);
        }
        /// <summary>
        /// Same placement as InsertDocIDIntoOrderList: the index counts positions after any earlier
        /// copy is removed, negatives go to the front and overlarge indexes to the back.
        /// </summary>
        internal void InsertPanelIDIntoOrderList(int nIndex, long lID)
        {
            int i = m_lsPanelOrderByIDs.FindIndex(lFoundID => lFoundID == lID);
            if (i != -1)
            {
                m_lsPanelOrderByIDs.Remove(lID);
            }
            if (nIndex < 0)
            {
                m_lsPanelOrderByIDs.Insert(0, lID);
            }
            else if (nIndex >= m_lsPanelOrderByIDs.Count)
            {
                m_lsPanelOrderByIDs.Add(lID);
            }
            else
            {
                m_lsPanelOrderByIDs.Insert(nIndex, lID);
            }
        }
        /// <summary>
        /// After the settings entry is removed, the docking manager is told to drop the ID from its
        /// historical virtual pages; that call happens only when a matching entry was found. No
        /// Save follows.
        /// </summary>
        internal void RemovePanelSettingByID(long nID)
        {
            int nPanelSettingsCount = m_lsPanelsSettings.Count;
            int i = 0;
            for (i = 0; i < nPanelSettingsCount; i++)
            {
                PSettings panelSettings = m_lsPanelsSettings[i];
                if ((panelSettings != null) && (nID == panelSettings.ID))
                {
                    m_lsPanelsSettings.Remove(panelSettings);
                    TallaTorDockingManager.RemoveHistoricalVirtualPageID(nID);
                    break;
                }
            }
        }
        /// <summary>
        /// Panel version of UpdateAllDocsOrder with one more level: a virtual panel sheet is
        /// followed by its live child panels, and a child that is itself a panel tab sheet is
        /// followed by its own live children. A panel tab sheet reached directly gets its children
        /// placed only after its first layout. Example: [7, 2], with 2 a virtual sheet whose child
        /// 5 is a tab sheet holding 7, goes [7], [7, 2], [7, 2, 5], then [2, 5, 7].
        /// </summary>
        internal void UpdateAllPanelsOrder()
        {
            int nPanelOrderLength = m_lsPanelOrderByIDs.Count;
            List<long> lsPanelOrderByIDs = new List<long>();
            int i = 0;
            for (i = 0; i < nPanelOrderLength; i++)
            {
                long lPanelID = m_lsPanelOrderByIDs[i];
                FlexPanel xPan = TallaTorDockingManager.GetPanelByID(lPanelID);
                if (xPan is VirtualPanelSheet)
                {
                    // Sort them for sure.
                    if (lsPanelOrderByIDs.FindIndex(lFoundPanelID => lFoundPanelID == lPanelID) == -1)
                    {
                        lsPanelOrderByIDs.Add(lPanelID);
                        VirtualPanelSheet vpSheet = xPan as VirtualPanelSheet;
                        // The continue skips the rest of this iteration, including the tab-sheet
                        // and fallback checks below, but the sheet's own ID has already been
                        // added.
                        if (vpSheet.PanelSettings == null)
                        {
                            continue;
                        }
                        long[] lIDs = vpSheet.PanelSettings.GetChildPageIDs();
                        // Since we sort them,
                        // it is good for panel which is closed before.
                        foreach (long lID in lIDs)
                        {
                            FlexPanel childPanel = TallaTorDockingManager.GetPanelByID(lID);
                            if (childPanel != null)
                            {
                                lsPanelOrderByIDs.Remove(lID);
                                lsPanelOrderByIDs.Add(lID);
                                if (childPanel is FlexPanelTabSheet)
                                {
                                    FlexPanelTabSheet childPanelTS = (FlexPanelTabSheet)childPanel;
                                    PSettings childPanelSettings = null;
                                    // This lookup goes through MDIParent.Settings rather than this
                                    // object's list. The found entry is cast to PSSettings, so an
                                    // entry of another settings type with that ID throws
                                    // InvalidCastException.
                                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(childPanelTS.ID, ref childPanelSettings))
                                    {
                                        PSSettings childPSSettings = (PSSettings)childPanelSettings;
                                        long[] lChildIDs = childPSSettings.GetChildPageIDs();
                                        foreach (long lChildID in lChildIDs)
                                        {
                                            FlexPanel xPan1 = TallaTorDockingManager.GetPanelByID(lChildID);
                                            if (xPan1 != null)
                                            {
                                                lsPanelOrderByIDs.Remove(lChildID);
                                                lsPanelOrderByIDs.Add(lChildID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This test is separate from the virtual-sheet branch above, not an else of it. A
                // virtual sheet that is not a tab sheet therefore also reaches the fallback below,
                // where its ID is already present and nothing happens.
                if (xPan is FlexPanelTabSheet)
                {
                    // Sort them for sure.
                    if (lsPanelOrderByIDs.FindIndex(lFoundPanelID => lFoundPanelID == lPanelID) == -1)
                    {
                        lsPanelOrderByIDs.Add(lPanelID);
                        // We should prevent from causing circular-reference error when initializing workspace.
                        FlexPanelTabSheet psSheet = xPan as FlexPanelTabSheet;
                        // Children are placed only once the sheet's first layout is done and it
                        // has panel settings; otherwise only the sheet's own ID is added.
                        if ((psSheet.FirstLayoutDone) && (psSheet.PanelSettings != null))
                        {
                            PSettings childPanelSettings = null;
                            if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(psSheet.ID, ref childPanelSettings))
                            {
                                PSSettings childPSSettings = (PSSettings)childPanelSettings;
                                long[] lIDs = childPSSettings.GetChildPageIDs();
                                // Since we sort them,
                                // it is good for panel which is closed before.
                                foreach (long lID in lIDs)
                                {
                                    FlexPanel childPanel = TallaTorDockingManager.GetPanelByID(lID);
                                    if (childPanel != null)
                                    {
                                        lsPanelOrderByIDs.Remove(lID);
                                        lsPanelOrderByIDs.Add(lID);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (lsPanelOrderByIDs.FindIndex(lFoundPanelID => lFoundPanelID == lPanelID) == -1)
                    {
                        lsPanelOrderByIDs.Add(lPanelID);
                    }
                }
            }
            // The old list object is emptied, and the field now refers to the rebuilt list.
            m_lsPanelOrderByIDs.Clear();
            m_lsPanelOrderByIDs = lsPanelOrderByIDs;
        }

        /// <summary>
        /// Strips lChildID from every panel sheet except excludedSettings, compared by reference;
        /// passing null strips it from all of them.
        /// </summary>
        internal void RemoveChildPageIDFromAllPanelTabSheet(long lChildID, PSettings excludedSettings)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if ((panelSettings != excludedSettings) && (panelSettings is PSSettings))
                {
                    PSSettings psSettings = panelSettings as PSSettings;
                    psSettings.RemoveChildPageID(lChildID);
                }
            }
        }
        /// <summary>
        /// Same as the panel-sheet variant but for virtual panel sheets: every VPSSettings other
        /// than excludedSettings drops the child ID.
        /// </summary>
        internal void RemoveChildPageIDFromAllVirtualPanelSheet(long lChildID, PSettings excludedSettings)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if ((panelSettings != excludedSettings) && (panelSettings is VPSSettings))
                {
                    VPSSettings vpSheetSettings = panelSettings as VPSSettings;
                    vpSheetSettings.RemoveChildPageID(lChildID);
                }
            }
        }
        /// <summary>
        /// Returns the ID of the first virtual panel sheet whose HistoricalPagesID contains the
        /// panel, or -1 when none does.
        /// </summary>
        internal long GetHistoricalVirtualParentID(long nPanelID)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings is VPSSettings)
                {
                    VPSSettings vpSheetSettings = panelSettings as VPSSettings;
                    if (vpSheetSettings.HistoricalPagesID.Contains(nPanelID))
                    {
                        return vpSheetSettings.ID;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the ID of the first panel sheet whose HistoricalPagesID contains the panel, or
        /// -1 when none does.
        /// </summary>
        internal long GetHistoricalPanelSheetParentID(long nPanelID)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings is PSSettings)
                {
                    PSSettings psSheetSettings = panelSettings as PSSettings;
                    if (psSheetSettings.HistoricalPagesID.Contains(nPanelID))
                    {
                        return psSheetSettings.ID;
                    }
                }
            }
            return -1;
        }
        /// <summary>
        /// The Contains test makes an absent ID a no-op; only the first occurrence is removed.
        /// </summary>
        internal void RemoveHistoricalDockedPanelID(long nPanelID)
        {
            if (!m_lsHistoricalDockedPanelOrderByIDs.Contains(nPanelID))
            {
                return;
            }
            m_lsHistoricalDockedPanelOrderByIDs.Remove(nPanelID);
        }
        /// <summary>
        /// Rewrites the ID on every matching entry, not just the first, since the loop does not
        /// break. Changing a property of an element leaves the list itself unchanged, so the
        /// foreach is not disturbed. The panel order list is not touched;
        /// ChangePanelIDFromOrderList handles that.
        /// </summary>
        internal void ChangePanelIDFromAllPanelSettings(long lOldID, long lNewID)
        {
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if ((panelSettings != null) && (lOldID == panelSettings.ID))
                {
                    panelSettings.ID = lNewID;
                }
            }
        }
        
        // To save ribbon menu settings. (Include the history after it is deleted).
        private List<RMSSettings> m_lsRibbonMenusSettings = new List<RMSSettings>();
        /// <summary>
        /// IDs of ribbon menus accepted by TallaTorUtil.IsCustomCreated, kept in step by the ribbon
        /// menu add and remove helpers and loaded from the file through the array property below.
        /// </summary>
        private List<long> m_lsCustomCreatedRibbonMenuIDs = new List<long>();
        public long[] CustomCreatedRibbonMenuIDs
        {
            get
            {
                long[] nIDs = new long[m_lsCustomCreatedRibbonMenuIDs.Count];
                m_lsCustomCreatedRibbonMenuIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsCustomCreatedRibbonMenuIDs.Clear();
                long[] lCustomCreatedRibbonMenuIDs = value;
                foreach (long lID in lCustomCreatedRibbonMenuIDs)
                {
                    m_lsCustomCreatedRibbonMenuIDs.Add(lID);
                }
            }
        }
        /// <summary>
        /// Array view of the ribbon menu settings for the serializer; copies on read, replaces the
        /// whole list on write.
        /// </summary>
        public RMSSettings[] RibbonMenuSettings
        {
            get
            {
                RMSSettings[] menuSettings = new RMSSettings[m_lsRibbonMenusSettings.Count];
                m_lsRibbonMenusSettings.CopyTo(menuSettings);
                return menuSettings;
            }
            set
            {
                m_lsRibbonMenusSettings.Clear();
                RMSSettings[] menuSettings = value;
                foreach (RMSSettings menuSetting in menuSettings)
                {
                    m_lsRibbonMenusSettings.Add(menuSetting);
                }
            }
        }
        /// <summary>
        /// Ribbon menu appearance mirrors the menu appearance block with its own fields, so
        /// changing one set leaves the other as it was; the family and color defaults are again
        /// taken from the system at construction.
        /// </summary>
        private int m_nRibbonMenuImageSize = 16;
        public int RibbonMenuImageSize
        {
            get
            {
                return m_nRibbonMenuImageSize;
            }
            set
            {
                m_nRibbonMenuImageSize = value;
            }
        }
        private int m_nRibbonMenuFontSize = 8;
        public int RibbonMenuFontSize
        {
            get
            {
                return m_nRibbonMenuFontSize;
            }
            set
            {
                m_nRibbonMenuFontSize = value;
            }
        }
        private string m_csRibbonMenuFontFamily = SystemFonts.MenuFontFamily.Source;
        public string RibbonMenuFontFamily
        {
            get
            {
                return m_csRibbonMenuFontFamily;
            }
            set
            {
                m_csRibbonMenuFontFamily = value;
            }
        }
        private Color m_nRibbonMenuFontColor = SystemColors.MenuTextColor;
        public Color RibbonMenuFontColor
        {
            get
            {
                return m_nRibbonMenuFontColor;
            }
            set
            {
                m_nRibbonMenuFontColor = value;
            }
        }
        private bool m_bRibbonMenuBold = false;
        public bool RibbonMenuBold
        {
            get
            {
                return m_bRibbonMenuBold;
            }
            set
            {
                m_bRibbonMenuBold = value;
            }
        }
        private bool m_bRibbonMenuItalic = false;
        public bool RibbonMenuItalic
        {
            get
            {
                return m_bRibbonMenuItalic;
            }
            set
            {
                m_bRibbonMenuItalic = value;
            }
        }
        private bool m_bRibbonMenuStrikeOut = false;
        public bool RibbonMenuStrikeOut
        {
            get
            {
                return m_bRibbonMenuStrikeOut;
            }
            set
            {
                m_bRibbonMenuStrikeOut = value;
            }
        }
        private bool m_bRibbonMenuUnderLine = false;
        public bool RibbonMenuUnderLine
        {
            get
            {
                return m_bRibbonMenuUnderLine;
            }
            set
            {
                m_bRibbonMenuUnderLine = value;
            }
        }

        // Method to manipulate ribbon menu settings.
        internal bool GetRibbonMenuSettingsByID(long nID, ref RMSSettings menuSettings)
        {
            // First non-null ribbon menu settings with this ID is returned through the ref
            // parameter; a miss leaves the parameter as passed.
            foreach (RMSSettings settings in m_lsRibbonMenusSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    menuSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// New ribbon menu settings are added only for an unseen ID, with a custom-created one also
        /// recorded in the custom ribbon menu ID list; Save runs in design mode whether or not
        /// anything changed.
        /// </summary>
        internal void AddRibbonMenuSetting(ref RMSSettings newSettings)
        {
            int nMenuSettingsCount = m_lsRibbonMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                RMSSettings menuSettings = m_lsRibbonMenusSettings[i];
                if (menuSettings != null)
                {
                    if (newSettings.ID == menuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    AddCustomCreatedRibbonMenuID(newSettings.ID);
                }
                m_lsRibbonMenusSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates the removal; the custom-ID list is updated from the passed object's
        /// CreatedMode and List.Remove is then called on the passed object. Save follows in design
        /// mode.
        /// </summary>
        internal void RemoveRibbonMenuSetting(ref RMSSettings newSettings)
        {
            int nMenuSettingsCount = m_lsRibbonMenusSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                RMSSettings menuSettings = m_lsRibbonMenusSettings[i];
                if (menuSettings != null)
                {
                    if (newSettings.ID == menuSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    RemoveCustomCreatedRibbonMenuID(newSettings.ID);
                }
                m_lsRibbonMenusSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first ribbon menu settings with this ID and, when the stored entry is
        /// custom-created, its ID from the custom list. No Save follows.
        /// </summary>
        internal void RemoveRibbonMenuSettingByID(long nID)
        {
            int nMenuSettingsCount = m_lsRibbonMenusSettings.Count;
            int i = 0;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                RMSSettings menuSettings = m_lsRibbonMenusSettings[i];
                if ((menuSettings != null) && (nID == menuSettings.ID))
                {
                    if (TallaTorUtil.IsCustomCreated(menuSettings.CreatedMode))
                    {
                        RemoveCustomCreatedRibbonMenuID(nID);
                    }
                    m_lsRibbonMenusSettings.Remove(menuSettings);
                    break;
                }
            }
        }
        /// <summary>
        /// Adds the ribbon menu ID once; a present ID returns early.
        /// </summary>
        internal void AddCustomCreatedRibbonMenuID(long nID)
        {
            if (m_lsCustomCreatedRibbonMenuIDs.FindIndex(nFoundID => nFoundID == nID) != -1)
            {
                return;
            }
            m_lsCustomCreatedRibbonMenuIDs.Add(nID);
        }
        /// <summary>
        /// Absent IDs are ignored; a present one loses its first occurrence.
        /// </summary>
        internal void RemoveCustomCreatedRibbonMenuID(long nID)
        {
            if (m_lsCustomCreatedRibbonMenuIDs.FindIndex(nFoundID => nFoundID == nID) == -1)
            {
                return;
            }
            m_lsCustomCreatedRibbonMenuIDs.Remove(nID);
        }

        // To save ribbon panel settings. (Include the history after it is deleted).
        private List<FlexRibbonPanelSettings> m_lsRibbonPanelsSettings = new List<FlexRibbonPanelSettings>();
        /// <summary>
        /// Array view of the ribbon panel settings. Unlike menus, ribbon panels, categories and
        /// strips carry no custom-created ID list.
        /// </summary>
        public FlexRibbonPanelSettings[] RibbonPanelSettings
        {
            get
            {
                FlexRibbonPanelSettings[] panelsSettings = new FlexRibbonPanelSettings[m_lsRibbonPanelsSettings.Count];
                m_lsRibbonPanelsSettings.CopyTo(panelsSettings);
                return panelsSettings;
            }
            set
            {
                m_lsRibbonPanelsSettings.Clear();
                FlexRibbonPanelSettings[] panelsSettings = value;
                foreach (FlexRibbonPanelSettings panelSetting in panelsSettings)
                {
                    m_lsRibbonPanelsSettings.Add(panelSetting);
                }
            }
        }
        // Methods to manipulate ribbon panel settings.
        internal bool GetRibbonPanelSettingsByID(long nID, ref FlexRibbonPanelSettings panelSettings)
        {
            // First non-null ribbon panel settings with this ID is returned through the ref
            // parameter; a miss leaves the parameter as passed.
            foreach (FlexRibbonPanelSettings settings in m_lsRibbonPanelsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    panelSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the ribbon panel settings only for an unseen ID; Save runs in design mode either
        /// way.
        /// </summary>
        internal void AddRibbonPanelSetting(ref FlexRibbonPanelSettings newSettings)
        {
            int nPanelSettingsCount = m_lsRibbonPanelsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nPanelSettingsCount; i++)
            {
                FlexRibbonPanelSettings PanelSettings = m_lsRibbonPanelsSettings[i];
                if (PanelSettings != null)
                {
                    if (newSettings.ID == PanelSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsRibbonPanelsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates List.Remove on the passed object; Save follows in design mode
        /// whether or not anything was removed.
        /// </summary>
        internal void RemoveRibbonPanelSetting(ref FlexRibbonPanelSettings newSettings)
        {
            int nMenuSettingsCount = m_lsRibbonPanelsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                FlexRibbonPanelSettings panelSettings = m_lsRibbonPanelsSettings[i];
                if (panelSettings != null)
                {
                    if (newSettings.ID == panelSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                m_lsRibbonPanelsSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first ribbon panel settings with this ID, without a Save, and stops so the
        /// cached count is not reused after the list shrinks.
        /// </summary>
        internal void RemoveRibbonPanelSettingByID(long nID)
        {
            int nPanelSettingsCount = m_lsRibbonPanelsSettings.Count;
            int i = 0;
            for (i = 0; i < nPanelSettingsCount; i++)
            {
                FlexRibbonPanelSettings panelSettings = m_lsRibbonPanelsSettings[i];
                if ((panelSettings != null) && (nID == panelSettings.ID))
                {
                    m_lsRibbonPanelsSettings.Remove(panelSettings);
                    break;
                }
            }
        }

        // To save ribbon category settings. (Include the history after it is deleted).
        private List<FlexRibbonCategorySettings> m_lsRibbonCategoriesSettings = new List<FlexRibbonCategorySettings>();
        /// <summary>
        /// Array view of the ribbon category settings for the serializer, copied on read and
        /// replaced on write.
        /// </summary>
        public FlexRibbonCategorySettings[] RibbonCategorySettings
        {
            get
            {
                FlexRibbonCategorySettings[] categoriesSettings = new FlexRibbonCategorySettings[m_lsRibbonCategoriesSettings.Count];
                m_lsRibbonCategoriesSettings.CopyTo(categoriesSettings);
                return categoriesSettings;
            }
            set
            {
                m_lsRibbonCategoriesSettings.Clear();
                FlexRibbonCategorySettings[] CategoriesSettings = value;
                foreach (FlexRibbonCategorySettings categorySetting in CategoriesSettings)
                {
                    m_lsRibbonCategoriesSettings.Add(categorySetting);
                }
            }
        }
        // Methods to manipulate ribbon category settings.
        internal bool GetRibbonCategorySettingsByID(long nID, ref FlexRibbonCategorySettings categorySettings)
        {
            // First non-null ribbon category settings with this ID is returned through the ref
            // parameter; a miss leaves the parameter as passed.
            foreach (FlexRibbonCategorySettings settings in m_lsRibbonCategoriesSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    categorySettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the category settings only for an unseen ID; Save runs in design mode even for a
        /// duplicate.
        /// </summary>
        internal void AddRibbonCategorySetting(ref FlexRibbonCategorySettings newSettings)
        {
            int nCategorySettingsCount = m_lsRibbonCategoriesSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nCategorySettingsCount; i++)
            {
                FlexRibbonCategorySettings categorySettings = m_lsRibbonCategoriesSettings[i];
                if (categorySettings != null)
                {
                    if (newSettings.ID == categorySettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsRibbonCategoriesSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates List.Remove on the passed object; Save follows in design mode.
        /// </summary>
        internal void RemoveRibbonCategorySetting(ref FlexRibbonCategorySettings newSettings)
        {
            int nMenuSettingsCount = m_lsRibbonCategoriesSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nMenuSettingsCount; i++)
            {
                FlexRibbonCategorySettings categorySettings = m_lsRibbonCategoriesSettings[i];
                if (categorySettings != null)
                {
                    if (newSettings.ID == categorySettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                m_lsRibbonCategoriesSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first category settings with this ID, without saving, and breaks right after
        /// so the loop never indexes the shrunken list.
        /// </summary>
        internal void RemoveRibbonCategorySettingByID(long nID)
        {
            int nCategorySettingsCount = m_lsRibbonCategoriesSettings.Count;
            int i = 0;
            for (i = 0; i < nCategorySettingsCount; i++)
            {
                FlexRibbonCategorySettings categorySettings = m_lsRibbonCategoriesSettings[i];
                if ((categorySettings != null) && (nID == categorySettings.ID))
                {
                    m_lsRibbonCategoriesSettings.Remove(categorySettings);
                    break;
                }
            }
        }

        // To save ribbon strip settings. (Include the history after it is deleted).
        private List<FlexRibbonStripSettings> m_lsRibbonStripsSettings = new List<FlexRibbonStripSettings>();
        /// <summary>
        /// Array view of the ribbon strip settings for the serializer, copied on read and replaced
        /// on write.
        /// </summary>
        public FlexRibbonStripSettings[] RibbonStripSettings
        {
            get
            {
                FlexRibbonStripSettings[] stripsSettings = new FlexRibbonStripSettings[m_lsRibbonStripsSettings.Count];
                m_lsRibbonStripsSettings.CopyTo(stripsSettings);
                return stripsSettings;
            }
            set
            {
                m_lsRibbonStripsSettings.Clear();
                FlexRibbonStripSettings[] stripSettings = value;
                foreach (FlexRibbonStripSettings stripSetting in stripSettings)
                {
                    m_lsRibbonStripsSettings.Add(stripSetting);
                }
            }
        }
        // Methods to manipulate ribbon strip settings.
        internal bool GetRibbonStripSettingsByID(long nID, ref FlexRibbonStripSettings stripSettings)
        {
            // First non-null ribbon strip settings with this ID is returned through the ref
            // parameter; a miss leaves the parameter as passed.
            foreach (FlexRibbonStripSettings settings in m_lsRibbonStripsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    stripSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the strip settings only for an unseen ID; Save runs in design mode even for a
        /// duplicate.
        /// </summary>
        internal void AddRibbonStripSetting(ref FlexRibbonStripSettings newSettings)
        {
            int nStripSettingsCount = m_lsRibbonStripsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nStripSettingsCount; i++)
            {
                FlexRibbonStripSettings stripSettings = m_lsRibbonStripsSettings[i];
                if (stripSettings != null)
                {
                    if (newSettings.ID == stripSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsRibbonStripsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates List.Remove on the passed object; Save follows in design mode.
        /// </summary>
        internal void RemoveRibbonStripSetting(ref FlexRibbonStripSettings newSettings)
        {
            int nStripSettingsCount = m_lsRibbonStripsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nStripSettingsCount; i++)
            {
                FlexRibbonStripSettings stripSettings = m_lsRibbonStripsSettings[i];
                if (stripSettings != null)
                {
                    if (newSettings.ID == stripSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                m_lsRibbonStripsSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first strip settings with this ID, without saving, and breaks straight after
        /// the removal.
        /// </summary>
        internal void RemoveRibbonStripSettingByID(long nID)
        {
            int nStripSettingsCount = m_lsRibbonStripsSettings.Count;
            int i = 0;
            for (i = 0; i < nStripSettingsCount; i++)
            {
                FlexRibbonStripSettings stripSettings = m_lsRibbonStripsSettings[i];
                if ((stripSettings != null) && (nID == stripSettings.ID))
                {
                    m_lsRibbonStripsSettings.Remove(stripSettings);
                    break;
                }
            }
        }


        /// <summary>
        /// Virtual tool strip settings. Each VTSSettings keeps HistoricalToolBarsID, the toolbars
        /// it has hosted, and RemoveHistoricalToolBarID drops the whole entry once that list is
        /// empty.
        /// </summary>
        private List<VTSSettings> m_lsVirtualToolStripsSettings = new List<VTSSettings>();
        /// <summary>
        /// Array view of the virtual tool strip settings; copies on read, replaces on write.
        /// </summary>
        public VTSSettings[] VTSSettings
        {
            get
            {
                VTSSettings[] vtsSettings = new VTSSettings[m_lsVirtualToolStripsSettings.Count];
                m_lsVirtualToolStripsSettings.CopyTo(vtsSettings);
                return vtsSettings;
            }
            set
            {
                m_lsVirtualToolStripsSettings.Clear();
                VTSSettings[] vtsSettings = value;
                foreach (VTSSettings virtoolSetting in vtsSettings)
                {
                    m_lsVirtualToolStripsSettings.Add(virtoolSetting);
                }
            }
        }
        /// <summary>
        /// Toolbar settings list; each entry's VID links it to a virtual tool strip in the list
        /// above.
        /// </summary>
        private List<TSSettings> m_lsToolBarsSettings = new List<TSSettings>();
        /// <summary>
        /// IDs of toolbars accepted by TallaTorUtil.IsCustomCreated, kept in step by the toolbar
        /// add and remove helpers and loaded through CustomCreatedToolBarIDs.
        /// </summary>
        private List<long> m_lsCustomCreatedToolBarIDs = new List<long>();
        public long[] CustomCreatedToolBarIDs
        {
            get
            {
                long[] nIDs = new long[m_lsCustomCreatedToolBarIDs.Count];
                m_lsCustomCreatedToolBarIDs.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsCustomCreatedToolBarIDs.Clear();
                long[] lCustomCreatedToolBarIDs = value;
                foreach (long lID in lCustomCreatedToolBarIDs)
                {
                    m_lsCustomCreatedToolBarIDs.Add(lID);
                }
            }
        }
        /// <summary>
        /// Array view of the toolbar settings for the serializer, copied on read and replaced on
        /// write.
        /// </summary>
        public TSSettings[] ToolBarSettings
        {
            get
            {
                TSSettings[] tsSettings = new TSSettings[m_lsToolBarsSettings.Count];
                m_lsToolBarsSettings.CopyTo(tsSettings);
                return tsSettings;
            }
            set
            {
                m_lsToolBarsSettings.Clear();
                TSSettings[] tsSettings = value;
                foreach (TSSettings toolbarSetting in tsSettings)
                {
                    m_lsToolBarsSettings.Add(toolbarSetting);
                }
            }
        }
        /// <summary>
        /// Toolbar appearance is a third independent copy of the menu appearance fields, with
        /// system-derived family and color defaults taken at construction.
        /// </summary>
        private int m_nToolBarImageSize = 16;
        public int ToolBarImageSize
        {
            get
            {
                return m_nToolBarImageSize;
            }
            set
            {
                m_nToolBarImageSize = value;
            }
        }
        private int m_nToolBarFontSize = 8;
        public int ToolBarFontSize
        {
            get
            {
                return m_nToolBarFontSize;
            }
            set
            {
                m_nToolBarFontSize = value;
            }
        }
        private string m_csToolBarFontFamily = SystemFonts.MenuFontFamily.Source;
        public string ToolBarFontFamily
        {
            get
            {
                return m_csToolBarFontFamily;
            }
            set
            {
                m_csToolBarFontFamily = value;
            }
        }
        private Color m_nToolBarFontColor = SystemColors.MenuTextColor;
        public Color ToolBarFontColor
        {
            get
            {
                return m_nToolBarFontColor;
            }
            set
            {
                m_nToolBarFontColor = value;
            }
        }
        private bool m_bToolBarBold = false;
        public bool ToolBarBold
        {
            get
            {
                return m_bToolBarBold;
            }
            set
            {
                m_bToolBarBold = value;
            }
        }
        private bool m_bToolBarItalic = false;
        public bool ToolBarItalic
        {
            get
            {
                return m_bToolBarItalic;
            }
            set
            {
                m_bToolBarItalic = value;
            }
        }
        private bool m_bToolBarStrikeOut = false;
        public bool ToolBarStrikeOut
        {
            get
            {
                return m_bToolBarStrikeOut;
            }
            set
            {
                m_bToolBarStrikeOut = value;
            }
        }
        private bool m_bToolBarUnderLine = false;
        public bool ToolBarUnderLine
        {
            get
            {
                return m_bToolBarUnderLine;
            }
            set
            {
                m_bToolBarUnderLine = value;
            }
        }
        /// <summary>
        /// First non-null toolbar settings with this ID is returned through the ref parameter; a
        /// miss leaves the parameter as passed.
        /// </summary>
        internal bool GetToolBarSettingsByID(long nID, ref TSSettings toolBarSettings)
        {
            foreach (TSSettings settings in m_lsToolBarsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    toolBarSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// New toolbar settings are added only for an unseen ID, with a custom-created one also
        /// recorded in the custom toolbar list; Save runs in design mode either way.
        /// </summary>
        internal void AddToolBarSetting(ref TSSettings newSettings)
        {
            int nToolBarSettingsCount = m_lsToolBarsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nToolBarSettingsCount; i++)
            {
                TSSettings toolBarSettings = m_lsToolBarsSettings[i];
                if (toolBarSettings != null)
                {
                    if (newSettings.ID == toolBarSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    AddCustomCreatedToolBarID(newSettings.ID);
                }
                m_lsToolBarsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates the removal; the custom-ID list is updated from the passed object's
        /// CreatedMode before List.Remove runs on that object, and Save follows in design mode.
        /// </summary>
        internal void RemoveToolBarSetting(ref TSSettings newSettings)
        {
            int nToolBarSettingsCount = m_lsToolBarsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nToolBarSettingsCount; i++)
            {
                TSSettings toolBarSettings = m_lsToolBarsSettings[i];
                if (toolBarSettings != null)
                {
                    if (newSettings.ID == toolBarSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                if (TallaTorUtil.IsCustomCreated(newSettings.CreatedMode))
                {
                    RemoveCustomCreatedToolBarID(newSettings.ID);
                }
                m_lsToolBarsSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first toolbar settings with this ID and, when the stored entry is
        /// custom-created, its ID from the custom list. No Save follows.
        /// </summary>
        internal void RemoveToolBarSettingByID(long nID)
        {
            int nToolBarSettingsCount = m_lsToolBarsSettings.Count;
            int i = 0;
            for (i = 0; i < nToolBarSettingsCount; i++)
            {
                TSSettings toolBarSettings = m_lsToolBarsSettings[i];
                if ((toolBarSettings != null) && (nID == toolBarSettings.ID))
                {
                    if (TallaTorUtil.IsCustomCreated(toolBarSettings.CreatedMode))
                    {
                        RemoveCustomCreatedToolBarID(nID);
                    }
                    m_lsToolBarsSettings.Remove(toolBarSettings);
                    break;
                }
            }
        }
        /// <summary>
        /// First non-null virtual tool strip settings with this ID is returned through the ref
        /// parameter; a miss leaves the parameter as passed.
        /// </summary>
        internal bool GetVirtualToolStripSettingsByID(long nID, ref VTSSettings virtualtoolstripSettings)
        {
            foreach (VTSSettings settings in m_lsVirtualToolStripsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    virtualtoolstripSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the virtual tool strip settings only for an unseen ID; there is no custom-ID
        /// tracking here, and Save runs in design mode either way.
        /// </summary>
        internal void AddVirtualToolStripSetting(ref VTSSettings newSettings)
        {
            int nToolStripSettingsCount = m_lsVirtualToolStripsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nToolStripSettingsCount; i++)
            {
                VTSSettings toolStripSettings = m_lsVirtualToolStripsSettings[i];
                if (toolStripSettings != null)
                {
                    if (newSettings.ID == toolStripSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsVirtualToolStripsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Besides removing the settings entry, the strip's ID is taken out of whichever historical
        /// position list holds it, searched from the edge lists to panel and document settings.
        /// Both happen only when a matching entry exists, and no Save follows.
        /// </summary>
        internal void RemoveVirtualToolStripSettingByID(long nID)
        {
            int nToolStripSettingsCount = m_lsVirtualToolStripsSettings.Count;
            int i = 0;
            for (i = 0; i < nToolStripSettingsCount; i++)
            {
                VTSSettings virtualToolStripSettings = m_lsVirtualToolStripsSettings[i];
                if ((virtualToolStripSettings != null) && (nID == virtualToolStripSettings.ID))
                {
                    m_lsVirtualToolStripsSettings.Remove(virtualToolStripSettings);
                    RemoveHistoricalVirtualToolStripID(nID);
                    break;
                }
            }
        }
        /// <summary>
        /// Adds the toolbar ID once; an ID already present returns early.
        /// </summary>
        internal void AddCustomCreatedToolBarID(long nID)
        {
            if (m_lsCustomCreatedToolBarIDs.FindIndex(nFoundID => nFoundID == nID) != -1)
            {
                return;
            }
            m_lsCustomCreatedToolBarIDs.Add(nID);
        }
        /// <summary>
        /// Absent IDs are ignored; a present one loses its first occurrence.
        /// </summary>
        internal void RemoveCustomCreatedToolBarID(long nID)
        {
            if (m_lsCustomCreatedToolBarIDs.FindIndex(nFoundID => nFoundID == nID) == -1)
            {
                return;
            }
            m_lsCustomCreatedToolBarIDs.Remove(nID);
        }
        /// <summary>
        /// Two-step lookup from a toolbar ID to its virtual tool strip through TSSettings.VID. If
        /// the toolbar is unknown, false comes back with vsettings unchanged. If the toolbar is
        /// known but no strip has that VID, vsettings ends up null and false is returned.
        /// </summary>
        internal bool GetVirtualToolStripSettingsByToolBarID(long nID, ref VTSSettings vsettings)
        {
            TSSettings tsSettings = null;
            if (!GetToolBarSettingsByID(nID, ref tsSettings))
            {
                return false;
            }
            vsettings = null;
            if (!GetVirtualToolStripSettingsByID(tsSettings.VID, ref vsettings))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the ID of the first strip whose historical toolbar list contains nToolBarID, or
        /// -1. Each entry's list is read without a null test, so a null entry throws
        /// NullReferenceException.
        /// </summary>
        internal long GetHistoricalParentVirtualToolStripID(long nToolBarID)
        {
            foreach (VTSSettings virtoolSettings in m_lsVirtualToolStripsSettings)
            {
                if (virtoolSettings.HistoricalToolBarsID.Contains(nToolBarID))
                {
                    return virtoolSettings.ID;
                }
            }
            return -1;
        }

        // Flexible Design.
        private List<long> m_lsHistoricalVirtualToolStripIDs_Top = new List<long>();
        /// <summary>
        /// Historical virtual tool strip IDs for the top edge, serialized under this name. Together
        /// with the bottom, left and right lists it forms the first four places the position
        /// helpers below search, in top, bottom, left, right order.
        /// </summary>
        public long[] HistVIDs_T
        {
            get
            {
                long[] nIDs = new long[m_lsHistoricalVirtualToolStripIDs_Top.Count];
                m_lsHistoricalVirtualToolStripIDs_Top.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Clear();
                // Clear runs before the null test, so assigning null empties the list instead of
                // throwing; the other three edge setters behave the same way.
                if (value == null)
                {
                    return;
                }
                foreach (long ID in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Top.Add(ID);
                }
            }
        }
        private List<long> m_lsHistoricalVirtualToolStripIDs_Bottom = new List<long>();
        /// <summary>
        /// Bottom-edge historical strip IDs, searched second; the getter copies and the setter
        /// accepts null as empty.
        /// </summary>
        public long[] HistVIDs_B
        {
            get
            {
                long[] nIDs = new long[m_lsHistoricalVirtualToolStripIDs_Bottom.Count];
                m_lsHistoricalVirtualToolStripIDs_Bottom.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (long ID in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Bottom.Add(ID);
                }
            }
        }
        private List<long> m_lsHistoricalVirtualToolStripIDs_Left = new List<long>();
        /// <summary>
        /// Left-edge historical strip IDs, searched third; the getter copies and the setter accepts
        /// null as empty.
        /// </summary>
        public long[] HistVIDs_L
        {
            get
            {
                long[] nIDs = new long[m_lsHistoricalVirtualToolStripIDs_Left.Count];
                m_lsHistoricalVirtualToolStripIDs_Left.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (long ID in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Left.Add(ID);
                }
            }
        }
        private List<long> m_lsHistoricalVirtualToolStripIDs_Right = new List<long>();
        /// <summary>
        /// Right-edge historical strip IDs, searched last among the edges; the getter copies and
        /// the setter accepts null as empty.
        /// </summary>
        public long[] HistVIDs_R
        {
            get
            {
                long[] nIDs = new long[m_lsHistoricalVirtualToolStripIDs_Right.Count];
                m_lsHistoricalVirtualToolStripIDs_Right.CopyTo(nIDs);
                return nIDs;
            }
            set
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (long ID in value)
                {
                    m_lsHistoricalVirtualToolStripIDs_Right.Add(ID);
                }
            }
        }
        /// <summary>
        /// Finds where a virtual tool strip was hosted before. An ID held in any edge list returns
        /// -1 at once, without asking panels or documents. Otherwise each panel settings, then each
        /// document settings, is asked, and the first answer other than -1 wins. No match also
        /// gives -1, so this value alone does not tell an edge placement from an unknown ID;
        /// GetHistoricalVirtualToolStripsIDByVirtualToolStripID does.
        /// </summary>
        internal long GetPreviousParentIDByVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
            {
                return -1;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
            {
                return -1;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
            {
                return -1;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
            {
                return -1;
            }

            // Panel and document entries are called directly, so a null entry in either list
            // throws NullReferenceException here.
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                long lParenID = panelSettings.GetParentIDByVirtualToolStripID(nVirtualToolStripID);
                if (lParenID != -1)
                {
                    return lParenID;
                }
            }
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                long lDocSheetParenID = docSettings.GetParentIDByVirtualToolStripID(nVirtualToolStripID);
                if (lDocSheetParenID != -1)
                {
                    return lDocSheetParenID;
                }
            }
            return -1;
        }

        /// <summary>
        /// For the first virtual tool strip, other than the excluded one, whose history contains
        /// the toolbar, removes that toolbar from its history. If the history is then empty, the
        /// strip's settings and historical position go too. Passing the strip that now hosts the
        /// toolbar as nExcludedVirtualToolStripID keeps that strip's history intact, and only one
        /// strip changes per call.
        /// </summary>
        internal void RemoveHistoricalToolBarID(long nExcludedVirtualToolStripID, long nToolBarID)
        {
            foreach (VTSSettings virtoolSettings in m_lsVirtualToolStripsSettings)
            {
                if (virtoolSettings.ID != nExcludedVirtualToolStripID)
                {
                    if (virtoolSettings.HistoricalToolBarsID.Contains(nToolBarID))
                    {
                        virtoolSettings.RemoveHistoricalToolBarID(nToolBarID);
                        if (virtoolSettings.HistoricalToolBarsID.Count() == 0)
                        {
                            RemoveVirtualToolStripSettingByID(virtoolSettings.ID);
                        }
                        // The break also keeps the foreach from continuing after
                        // RemoveVirtualToolStripSettingByID has removed an item from the list
                        // being enumerated, which would throw InvalidOperationException.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the strip's index within whichever historical list holds it, searching the edges
        /// top, bottom, left, right, then panel and document settings; -1 if none. The index is a
        /// position within that one list. Example: with top [12, 15] and left [15], ID 15 gives 1
        /// from the top list, and the left list is never reached.
        /// </summary>
        internal int GetHistoricalVirtualToolStripIndex(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
            {
                return m_lsHistoricalVirtualToolStripIDs_Top.IndexOf(nVirtualToolStripID);
            }
            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
            {
                return m_lsHistoricalVirtualToolStripIDs_Bottom.IndexOf(nVirtualToolStripID);
            }
            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
            {
                return m_lsHistoricalVirtualToolStripIDs_Left.IndexOf(nVirtualToolStripID);
            }
            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
            {
                return m_lsHistoricalVirtualToolStripIDs_Right.IndexOf(nVirtualToolStripID);
            }
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                int nIndex = panelSettings.GetHistoricalVirtualToolStripIndex(nVirtualToolStripID);
                if (nIndex != -1)
                {
                    return nIndex;
                }
            }
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                int nIndex = docSettings.GetHistoricalVirtualToolStripIndex(nVirtualToolStripID);
                if (nIndex != -1)
                {
                    return nIndex;
                }
            }
            return -1;
        }
        /// <summary>
        /// Takes the first occurrence out of the first container that holds the ID, in the same
        /// search order as the lookups, then returns, so later containers keep any copy they have.
        /// Within this class it is called only from RemoveVirtualToolStripSettingByID.
        /// </summary>
        private void RemoveHistoricalVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Top.Remove(nVirtualToolStripID);
                return;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Bottom.Remove(nVirtualToolStripID);
                return;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Left.Remove(nVirtualToolStripID);
                return;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
            {
                m_lsHistoricalVirtualToolStripIDs_Right.Remove(nVirtualToolStripID);
                return;
            }
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                if (panelSettings.RemoveHistoricalVirtualToolStripID(nVirtualToolStripID))
                {
                    return;
                }
            }
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                if (docSettings.RemoveHistoricalVirtualToolStripID(nVirtualToolStripID))
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Returns every ID of the historical list that holds the strip, so the caller also sees
        /// its neighbours; edge lists come back as copies through the HistVIDs properties. Null is
        /// returned when no container holds the ID, which differs from an empty array.
        /// </summary>
        internal long[] GetHistoricalVirtualToolStripsIDByVirtualToolStripID(long nVirtualToolStripID)
        {
            if (m_lsHistoricalVirtualToolStripIDs_Top.Contains(nVirtualToolStripID))
            {
                return HistVIDs_T;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Bottom.Contains(nVirtualToolStripID))
            {
                return HistVIDs_B;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Left.Contains(nVirtualToolStripID))
            {
                return HistVIDs_L;
            }
            if (m_lsHistoricalVirtualToolStripIDs_Right.Contains(nVirtualToolStripID))
            {
                return HistVIDs_R;
            }
            foreach (PSettings panelSettings in m_lsPanelsSettings)
            {
                long[] lIDs = panelSettings.GetHistoricalVirtualToolStripsIDByVirtualToolStripID(nVirtualToolStripID);
                if (lIDs != null)
                {
                    return lIDs;
                }
            }
            foreach (DocSettings docSettings in m_lsDocsSettings)
            {
                long[] lIDs = docSettings.GetHistoricalVirtualToolStripsIDByVirtualToolStripID(nVirtualToolStripID);
                if (lIDs != null)
                {
                    return lIDs;
                }
            }
            return null;
        }


        /// <summary>
        /// Task group settings list; its serializer property TaskGroupSettings and the group
        /// helpers appear at the end of the class.
        /// </summary>
        private List<TaskGroupSettings> m_lsTaskGroupsSettings = new List<TaskGroupSettings>();
        /// <summary>
        /// Stored and returned as given; the default is an empty string rather than null.
        /// </summary>
        private string m_csActiveTheme = String.Empty;
        public string ActiveTheme
        {
            get
            {
                return m_csActiveTheme;
            }
            set
            {
                m_csActiveTheme = value;
            }
        }
        /// <summary>
        /// Stored as a short with default 1; the setter does no range check, so zero or negative
        /// values are kept as given.
        /// </summary>
        private short m_sPagesCount = 1;
        public short PagesCount
        {
            get
            {
                return m_sPagesCount;
            }
            set
            {
                m_sPagesCount = value;
            }
        }
        private bool m_bFullView = true;
        public bool FullView
        {
            get
            {
                return m_bFullView;
            }
            set
            {
                // Only switching on triggers the refresh, and it runs before the field is
                // assigned, so anything reading FullView during UpdateChildrenForFullviewStatus
                // still sees the previous value. The null checks let the setter run when there is
                // no MDI parent or frame; the value is then simply stored.
                if (value)
                {
                    if (TallaTorDockingManager.MDIParent != null)
                    {
                        if (TallaTorDockingManager.MDIParent.MDIFrame != null)
                        {
                            TallaTorDockingManager.MDIParent.MDIFrame.UpdateChildrenForFullviewStatus();
                        }
                    }
                }
                m_bFullView = value;
            }
        }
        /// <summary>
        /// Null by default; XmlSerializer writes no element for a null reference here, and loading
        /// a file without one leaves the property null, so readers must handle null.
        /// </summary>
        private FlexMDIWindowSettings m_MDIWindowSettings = null;
        public FlexMDIWindowSettings MDIWindowSettings
        {
            get
            {
                return m_MDIWindowSettings;
            }
            set
            {
                m_MDIWindowSettings = value;
            }
        }

        /// <summary>
        /// Null by default, like the MDI window settings; a file without this element loads with it
        /// still null.
        /// </summary>
        private TaskScreenSettings m_TaskScreenSettings = null;
        public TaskScreenSettings TaskScreenSettings
        {
            get
            {
                return m_TaskScreenSettings;
            }
            set
            {
                m_TaskScreenSettings = value;
            }
        }

        /// <summary>
        /// Null by default; it stays null after a load unless the file contains it.
        /// </summary>
        private TaskPanelSettings m_TaskPanelSettings = null;
        public TaskPanelSettings TaskPanelSettings
        {
            get
            {
                return m_TaskPanelSettings;
            }
            set
            {
                m_TaskPanelSettings = value;
            }
        }

        /// <summary>
        /// Static, so XmlSerializer does not write it to the file. It reflects only the most recent
        /// Load in this process, and the public setter lets other code overwrite it.
        /// </summary>
        private static bool m_bLoadSettingSuccessful = false;
        public static bool LoadSettingSuccessful
        {
            get
            {
                return m_bLoadSettingSuccessful;
            }
            set
            {
                m_bLoadSettingSuccessful = value;
            }
        }

        /// <summary>
        /// Returns null, without touching the success flag, when LicenseManager.AllowUse refuses.
        /// Otherwise it returns the deserialized object with the flag set true when the file exists
        /// and parses, or a fresh default object with the flag false when the file is missing or
        /// anything in the try throws. A bad file therefore yields defaults silently, and
        /// LoadSettingSuccessful is the only sign of it.
        /// </summary>
        internal static FlexUISettings Load(string csPath, string csFileName)
        {
            if (!LicenseManager.AllowUse())
            {
                return null;
            }
            FlexUISettings settings;
            try
            {
                // Path.Combine joins the folder and file name; an absolute csFileName makes it
                // ignore csPath.
                string strDocName = Path.Combine(csPath, csFileName);
                if (File.Exists(strDocName))
                {
                    // UTF-8 is the same encoding Save writes with; older ASCII files read the same.
                    StreamReader srXML = new StreamReader(strDocName, System.Text.Encoding.UTF8);
                    // You have to make sure that you have corresponding ".dll" file.
                    Type typeSettings = typeof (FlexUISettings);
                    // FromTypes builds a serializer from the type alone, without the overrides
                    // Save uses; the single-element type array yields one serializer at index 0.
                    XmlSerializer serializer = XmlSerializer.FromTypes(new Type[] { typeSettings })[0];
                    // Deserialize assigns through the public setters, so the side effects in
                    // FitIntoScreen and FullView run during the load.
                    settings = (FlexUISettings)(serializer.Deserialize(srXML));
                    srXML.Close();
                    srXML.Dispose();
                    m_bLoadSettingSuccessful = true;
                }
                else
                {
                    // A missing file is not an error: the caller gets the constructor defaults and
                    // the flag reports that nothing was loaded.
                    settings = new FlexUISettings();
                    m_bLoadSettingSuccessful = false;
                }
            }
            catch (Exception)
            {
                // Any exception from opening or parsing lands here, and whatever was read is
                // replaced by a default object.
                settings = new FlexUISettings();
                m_bLoadSettingSuccessful = false;
            }
            return settings;
        }
        /// <summary>
        /// Reads from the current static path and file name, so a changed AppSettingPath or
        /// AppSettingFile takes effect on the next call.
        /// </summary>
        internal static FlexUISettings Load()
        {
            return Load(AppSettingPath, AppSettingFile);
        }
        /// <summary>
        /// Writes this object as XML to csPath and csFileName, creating the folder if needed. When
        /// the license check fails it shows the exceeded-count message for that status and the
        /// expired message for any other status, and writes nothing. Exceptions from creating the
        /// folder, opening the file or serializing are not caught, so they reach the caller,
        /// including the add and remove helpers that save in design mode.
        /// </summary>
        internal void Save(string csPath, string csFileName)
        {
            if (!LicenseManager.AllowUse())
            {
                LICENSE_STATUS status = LicenseManager.LicenseStatus;
                if (status == LICENSE_STATUS.LICENSE_USED_COUNT_EXCEED_MAX)
                {
                    LicenseManager.ShowExceedPermittedNumberMessage();
                }
                else
                {
                    LicenseManager.ShowLicenseExpiredMessage();
                }
                return;
            }
            // To make sure the path exist.
            DirectoryInfo di = new DirectoryInfo(csPath);
            // DirectoryInfo.Create also creates any missing parent folders; the Exists test just
            // skips the call for a folder that is already there.
            if (!di.Exists)
            {
                di.Create();
            }
            // To ignore all old settings.
            XmlAttributes attrs = new XmlAttributes();
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(FlexMDIWindowSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(DocSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(DocTSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(DateTime)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(PSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(PSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(VPSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(TSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(VTSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(MSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(DropDownMenuSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(RMSSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(FlexRibbonPanelSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(FlexRibbonCategorySettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(FlexRibbonStripSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(TaskScreenSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(TaskPanelSettings)));
            attrs.XmlElements.Add(new XmlElementAttribute(typeof(TaskGroupSettings)));
            XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
            // The overrides attach the listed element types to the member named by
            // m_strSettingsNode on FlexUISettings.
            attrOverrides.Add(typeof(FlexUISettings), m_strSettingsNode, attrs);
            XmlSerializer serializer;
            // The lock guards the shared static cache. The overrides built above are used only
            // when the first serializer for this runtime type is created; later calls reuse the
            // cached one and discard them. Caching matters because each XmlSerializer built with
            // overrides generates a new dynamic assembly that stays loaded.
            lock (m_dictSaveSerializers)
            {
                // Keying by GetType rather than typeof gives a subclass its own serializer built
                // for its runtime type.
                if (!m_dictSaveSerializers.TryGetValue(this.GetType(), out serializer))
                {
                    serializer = new XmlSerializer(this.GetType(), attrOverrides);
                    m_dictSaveSerializers[this.GetType()] = serializer;
                }
            }
            String path = Path.Combine(csPath, csFileName);
            // The second argument, false, truncates the existing file rather than appending. UTF-8
            // matches the encoding Load reads with, so titles in any language survive a round trip.
            StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.UTF8);
            writer.AutoFlush = true;
            // Serialize writes the public read-write properties, including the array views; static
            // members and XmlIgnore members stay out of the file.
            serializer.Serialize(writer, this);
            writer.Flush();
            writer.Close();
            writer.Dispose();
            writer = null;
            serializer = null;

            // The writer reference is cleared just before this, so the forced collection can
            // reclaim it; the serializer stays cached per type. It runs on every Save, and in
            // design mode that includes every Add or Remove call.
            GC.Collect();
        }
        /// <summary>
        /// Writes to the current static path and file name; this is the overload the design-mode
        /// add and remove helpers call.
        /// </summary>
        internal void Save()
        {
            Save(AppSettingPath, AppSettingFile);
        }
        /// <summary>
        /// Default folder under LocalApplicationData. The field is static and settable, so changing
        /// it redirects every later parameterless Load and Save, including the design-mode saves.
        /// </summary>
        private static string m_strAppSettingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TallaTor");
        public static string AppSettingPath
        {
            get
            {
                return m_strAppSettingPath;
            }
            set
            {
                m_strAppSettingPath = value;
            }
        }
        /// <summary>
        /// Default file name inside AppSettingPath; static, so it is shared by all instances and is
        /// not stored in the file.
        /// </summary>
        private static string m_strAppSettingFile = "FlexUILayout.xml";
        public static string AppSettingFile
        {
            get
            {
                return m_strAppSettingFile;
            }
            set
            {
                m_strAppSettingFile = value;
            }
        }
        /// <summary>
        /// Name of the member that Save's XmlAttributeOverrides are attached to.
        /// </summary>
        private static string m_strSettingsNode = "FlexUISettings";
        /// <summary>
        /// One cache shared by all instances, read and written only inside the lock in Save.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> m_dictSaveSerializers = new Dictionary<Type, XmlSerializer>();


        /// <summary>
        /// Stored as given with default 0; nothing in this class reads or compares it.
        /// </summary>
        private ulong m_nVersion = 0;
        public ulong Version
        {
            get
            {
                return m_nVersion;
            }
            set
            {
                m_nVersion = value;
            }
        }
        /// <summary>
        /// Stored as given with default 0 and serialized with the rest; this class does not
        /// interpret it.
        /// </summary>
        private ulong m_nTallaTorVersion = 0;
        public ulong TallaTorVersion
        {
            get
            {
                return m_nTallaTorVersion;
            }
            set
            {
                m_nTallaTorVersion = value;
            }
        }
        /// <summary>
        /// The Next counters are only stored and serialized; this class neither reads nor advances
        /// them. Whoever allocates an ID from one has to assign the advanced value back for it to
        /// be written by the next Save.
        /// </summary>
        private long m_nNextRibbonMenuCategoryID = 1;
        public long NextRibbonMenuCategoryID
        {
            get
            {
                return m_nNextRibbonMenuCategoryID;
            }
            set
            {
                m_nNextRibbonMenuCategoryID = value;
            }
        }
        private long m_nNextRibbonMenuStripID = 1;
        public long NextRibbonMenuStripID
        {
            get
            {
                return m_nNextRibbonMenuStripID;
            }
            set
            {
                m_nNextRibbonMenuStripID = value;
            }
        }
        private long m_nNextTaskGroupID = 1;
        public long NextTaskGroupID
        {
            get
            {
                return m_nNextTaskGroupID;
            }
            set
            {
                m_nNextTaskGroupID = value;
            }
        }
        /// <summary>
        /// Like the counters above, a stored and serialized value that this class never advances,
        /// starting from its own default.
        /// </summary>
        private long m_nNextToolItemID = 1000000001;
        public long NextToolItemID
        {
            get
            {
                return m_nNextToolItemID;
            }
            set
            {
                m_nNextToolItemID = value;
            }
        }
        private long m_nNextPresentationContainerID = 1000000001;
        public long NextPresentationContainerID
        {
            get
            {
                return m_nNextPresentationContainerID;
            }
            set
            {
                m_nNextPresentationContainerID = value;
            }
        }
        private long m_nNextToolbarID = 1000000001;
        public long NextToolbarID
        {
            get
            {
                return m_nNextToolbarID;
            }
            set
            {
                m_nNextToolbarID = value;
            }
        }
        private long m_nNextRibbonMenuID = 1000000001;
        public long NextRibbonMenuID
        {
            get
            {
                return m_nNextRibbonMenuID;
            }
            set
            {
                m_nNextRibbonMenuID = value;
            }
        }
        private long m_nNextFlexMenuID = 1000000001;
        public long NextFlexMenuID
        {
            get
            {
                return m_nNextFlexMenuID;
            }
            set
            {
                m_nNextFlexMenuID = value;
            }
        }

        private long m_nNextContextMenuID = 1000000001;
        public long NextContextMenuID
        {
            get
            {
                return m_nNextContextMenuID;
            }
            set
            {
                m_nNextContextMenuID = value;
            }
        }

        /// <summary>
        /// Stored flag with default true, serialized with the rest and not used elsewhere in this
        /// class.
        /// </summary>
        private bool m_bAlwaysShowToolbarTitle = true;
        public bool AlwaysShowToolbarTitle
        {
            get
            {
                return m_bAlwaysShowToolbarTitle;
            }
            set
            {
                m_bAlwaysShowToolbarTitle = value;
            }
        }

        /// <summary>
        /// Static, so it is not written to the file. Path.Combine joins the LocalApplicationData
        /// folder with a two-level relative path written with a backslash.
        /// </summary>
        private static string m_strHelpFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"TallaTor\Documentation");
        public static string DefaultHelpFilesPath
        {
            get
            {
                return m_strHelpFilesPath;
            }
            set
            {
                m_strHelpFilesPath = value;
            }
        }
        /// <summary>
        /// Static default images folder under LocalApplicationData, kept out of the file; settable
        /// at run time like the other static paths.
        /// </summary>
        private static string m_strImagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"TallaTor\Images");
        public static string DefaultImagesPath
        {
            get
            {
                return m_strImagesPath;
            }
            set
            {
                m_strImagesPath = value;
            }
        }
        /// <summary>
        /// Array view of the task group settings for the serializer; the getter copies and the
        /// setter replaces the whole list.
        /// </summary>
        public TaskGroupSettings[] TaskGroupSettings
        {
            get
            {
                TaskGroupSettings[] taskGroupSettings = new TaskGroupSettings[m_lsTaskGroupsSettings.Count];
                m_lsTaskGroupsSettings.CopyTo(taskGroupSettings);
                return taskGroupSettings;
            }
            set
            {
                m_lsTaskGroupsSettings.Clear();
                TaskGroupSettings[] taskGroupSettings = value;
                foreach (TaskGroupSettings taskGroupSetting in taskGroupSettings)
                {
                    m_lsTaskGroupsSettings.Add(taskGroupSetting);
                }
            }
        }
        /// <summary>
        /// First non-null task group settings with this ID is returned through the ref parameter; a
        /// miss leaves the parameter as passed.
        /// </summary>
        internal bool GetTaskGroupSettingsByID(long nID, ref TaskGroupSettings groupSettings)
        {
            foreach (TaskGroupSettings settings in m_lsTaskGroupsSettings)
            {
                if ((settings != null) && (nID == settings.ID))
                {
                    groupSettings = settings;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the task group settings only for an unseen ID; Save runs in design mode whether or
        /// not anything was added.
        /// </summary>
        internal void AddTaskGroupSetting(ref TaskGroupSettings newSettings)
        {
            int nGroupSettingsCount = m_lsTaskGroupsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nGroupSettingsCount; i++)
            {
                TaskGroupSettings toolBarSettings = m_lsTaskGroupsSettings[i];
                if (toolBarSettings != null)
                {
                    if (newSettings.ID == toolBarSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (!bAlreadyHaveID)
            {
                m_lsTaskGroupsSettings.Add(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// A matching ID gates List.Remove on the passed object; Save follows in design mode.
        /// </summary>
        internal void RemoveTaskGroupSetting(ref TaskGroupSettings newSettings)
        {
            int nGroupSettingsCount = m_lsTaskGroupsSettings.Count;
            int i = 0;
            bool bAlreadyHaveID = false;
            for (i = 0; i < nGroupSettingsCount; i++)
            {
                TaskGroupSettings toolBarSettings = m_lsTaskGroupsSettings[i];
                if (toolBarSettings != null)
                {
                    if (newSettings.ID == toolBarSettings.ID)
                    {
                        bAlreadyHaveID = true;
                        break;
                    }
                }
            }
            if (bAlreadyHaveID)
            {
                m_lsTaskGroupsSettings.Remove(newSettings);
            }
            if (TallaTorDockingManager.MDIParent.IsInDesignMode())
            {
                Save();
            }
        }
        /// <summary>
        /// Removes the first task group settings with this ID, without saving, and breaks right
        /// after so the loop never indexes the shrunken list.
        /// </summary>
        internal void RemoveTaskGroupSettingByID(long nID)
        {
            int nGroupSettingsCount = m_lsTaskGroupsSettings.Count;
            int i = 0;
            for (i = 0; i < nGroupSettingsCount; i++)
            {
                TaskGroupSettings toolBarSettings = m_lsTaskGroupsSettings[i];
                if ((toolBarSettings != null) && (nID == toolBarSettings.ID))
                {
                    m_lsTaskGroupsSettings.Remove(toolBarSettings);
                    break;
                }
            }
        }

        /// <summary>
        /// Rect.Empty marks that no bounds have been stored for the import dialog.
        /// </summary>
        private Rect m_rectImportLayoutDlgBounds = Rect.Empty;
        public Rect ImportLayoutDlgBounds
        {
            get
            {
                return m_rectImportLayoutDlgBounds;
            }
            set
            {
                m_rectImportLayoutDlgBounds = value;
            }
        }
        /// <summary>
        /// Under XmlSerializer's Specified naming rule, a false value here leaves
        /// ImportLayoutDlgBounds out of the file, and a file without it leaves the bounds empty.
        /// XmlIgnore keeps the flag itself out, and deriving it from the bounds keeps the two from
        /// getting out of step.
        /// </summary>
        [XmlIgnore]
        public bool ImportLayoutDlgBoundsSpecified
        {
            get
            {
                return !m_rectImportLayoutDlgBounds.IsEmpty;
            }
        }

        /// <summary>
        /// Rect.Empty marks that no bounds have been stored for the export dialog.
        /// </summary>
        private Rect m_rectExportLayoutDlgBounds = Rect.Empty;
        public Rect ExportLayoutDlgBounds
        {
            get
            {
                return m_rectExportLayoutDlgBounds;
            }
            set
            {
                m_rectExportLayoutDlgBounds = value;
            }
        }
        /// <summary>
        /// Same Specified rule for the export dialog: while the bounds are empty nothing is
        /// written, and a file without them loads as Rect.Empty.
        /// </summary>
        [XmlIgnore]
        public bool ExportLayoutDlgBoundsSpecified
        {
            get
            {
                return !m_rectExportLayoutDlgBounds.IsEmpty;
            }
        }
    }
}
