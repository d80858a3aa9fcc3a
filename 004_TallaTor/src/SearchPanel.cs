/*
 * Provides a dockable "Search" panel that hosts a SearchClientPanel and refills it whenever the
 * query changes. Setting SearchContent stores the text, refreshes the caption and runs Search.
 * Search uppercases the query and asks every ribbon menu, menu, context menu and toolbar from the
 * docking manager for matches, in that order. It then wraps each match in a SearchResultItem and
 * adds it to the client while the client's layout is suspended. Closing the panel clears the
 * query, and that empties the results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class SearchPanel : FlexPanel
    {
        private string m_csSearchContent = null;
        /// <summary>
        /// The one results view. OnInitialized adds it to this panel's children.
        /// </summary>
        private SearchClientPanel m_Client = new SearchClientPanel();

        /// <summary>
        /// Constructor
        /// </summary>
        public SearchPanel()
        {
            this.CreatedByTallaTorSuite = true;

            this.ID = TallaTorResource.SEARCHPANEL_ID;
            
            this.Title = "Search";
        }

        /// <summary>
        /// Override this property is to ensure the template can always be applied
        /// to every instance of this class.
        /// </summary>
        static SearchPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchPanel), new FrameworkPropertyMetadata(typeof(SearchPanel)));
        }

        /// <summary>
        /// Clean up everything
        /// </summary>
        protected override void CleanUp()
        {
            base.CleanUp();
        }

        public override bool ShowPanel()
        {
            bool bRet = base.ShowPanel(true);

            return bRet; 
        }

        internal override bool Load(bool bCreated)
        {
            if (this.DesignMode == true)
            {
                return true;
            }

            bool bRet = base.Load(bCreated);
            // When no saved panel settings were loaded, the undocked position is set to a quarter
            // of the MDI frame's size. For example, a 1200 × 800 frame gives (300, 200).
            if (this.PanelSettings.Loaded == false)
            {

                Rect rcFrame = TallaTorDockingManager.MDIParent.MDIFrameBounds;
                if (rcFrame.IsEmpty == false)
                {
                    this.PanelLocation_UnDockedAtMDIFrame = new Point(rcFrame.Width / 4.0d, rcFrame.Height / 4.0d);
                }               
            }

            return bRet;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The Parent check keeps the client from being added twice.
            if (m_Client.Parent == null)
            {
                this.Children.Add(m_Client);
            }
        }

        public override void Close()
        {
            base.Close();

            // Going through the setter runs Search with null, which clears all results.
            SearchContent = null;
        }

        public string SearchContent
        {
            get
            {
                return m_csSearchContent;
            }
            set
            {
                // Setting the same text again does nothing, so the search does not run twice.
                // Setting null clears the results.
                if (m_csSearchContent == value)
                {
                    return;
                }

                m_csSearchContent = value;

                if (this.CaptionPanel != null && this.CaptionPanel.TextPanel != null)
                {
                    this.CaptionPanel.TextPanel.Refresh();
                }

                Search();
            }
        }

        public override string Title
        {
            get
            {
                string csRet = this.m_csTitle;
                // The caption shows the query as the user typed it, while Search matches on the
                // uppercased form.
                if (SearchContent != null)
                {
                    csRet += " - [" + SearchContent + "]";
                }

                return csRet;
            }
            set
            {
                base.Title = value;
            }
        }
        private void Search()
        {
            // Old results are cleared before the null check, so a null query leaves an empty list.
            m_Client.RemoveAll();
            if (m_csSearchContent == null)
            {
                return;
            }

            // The uppercased text is what each source searches with and what each result item
            // receives.
            string search = m_csSearchContent.ToUpper();
            m_Client.SearchContent = search;

            // Layout is suspended so that adding many results does not lay the client out after
            // each one. The ResumeLayout at the end does a single layout.
            m_Client.SuspendLayout();

            // Collects matches from all sources in order: ribbon menus, then menus, then context
            // menus, then toolbars. The result order follows this.
            List<SearchItemInfo> lsSearchContent = new List<SearchItemInfo>();

            {
                List<FlexRibbonMenu> lsRibbonMenus = new List<FlexRibbonMenu>();
                TallaTorDockingManager.GetAllRibbonMenus(ref lsRibbonMenus);

                foreach (FlexRibbonMenu ribbonmenu in lsRibbonMenus)
                {
                    List<SearchItemInfo> result = new List<SearchItemInfo>();

                    ribbonmenu.Search(search, ref result);
                    if (result.Count > 0)
                    {
                        lsSearchContent.AddRange(result);
                    }
                }
            }
            
            {
                List<FlexMenu> lsMenus = new List<FlexMenu>();
                TallaTorDockingManager.GetAllMenus(ref lsMenus);

                foreach (FlexMenu flexmenu in lsMenus)
                {
                    List<SearchItemInfo> result = new List<SearchItemInfo>();

                    flexmenu.Search(search, ref result);
                    if (result.Count > 0)
                    {
                        lsSearchContent.AddRange(result);
                    }
                }
            }

            {
                List<ContextMenuDropDown> lsContexts = new List<ContextMenuDropDown>();
                TallaTorDockingManager.GetAllContextMenus(ref lsContexts);

                foreach (ContextMenuDropDown context in lsContexts)
                {
                    List<SearchItemInfo> result = new List<SearchItemInfo>();

                    context.Search(search, ref result);
                    if (result.Count > 0)
                    {
                        lsSearchContent.AddRange(result);
                    }
                }
            }

            {
                List<FlexToolBar> lsFlexToolBars = new List<FlexToolBar>();
                TallaTorDockingManager.GetAllToolBars(ref lsFlexToolBars);

                foreach (FlexToolBar toolbar in lsFlexToolBars)
                {
                    List<SearchItemInfo> result = new List<SearchItemInfo>();

                    toolbar.Search(search, ref result);
                    if (result.Count > 0)
                    {
                        lsSearchContent.AddRange(result);
                    }
                }
            }

            // Each match gets a new SearchResultItem, so the client's duplicate check never drops
            // one here. A match reported by two sources appears twice.
            foreach (SearchItemInfo info in lsSearchContent)
            {
                SearchResultItem item = new SearchResultItem(info);
                item.SearchContent = search;

                m_Client.Add(item);
            }

            lsSearchContent.Clear();

            // Passing true lays the panel out at once: the scroll bar is recomputed, the title
            // count is updated and the visible items are placed.
            m_Client.ResumeLayout(true);
        }
    }
}
