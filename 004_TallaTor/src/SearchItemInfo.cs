/*
 * Holds what a search finds about one match: a tooltip, a help context, the toolbar button and an
 * ordered list of path strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace TallaTor
{
    internal class SearchItemInfo
    {
        private string m_csToolTip = null;
        private string m_csHelpContext = null;

        /// <summary>
        /// The list is built in order. Callers get the live list through Path, not a copy.
        /// </summary>
        private List<string> m_lsPath = new List<string>();

        private FlexToolBarBaseButton m_Button = null;

        public SearchItemInfo()
        {
        }
        internal string ToolTip
        {
            get
            {
                return m_csToolTip;
            }
            set
            {
                m_csToolTip = value;
            }
        }
        internal string HelpContext
        {
            get
            {
                return m_csHelpContext;
            }
            set
            {
                m_csHelpContext = value;
            }
        }
        internal FlexToolBarBaseButton Button
        {
            get
            {
                return m_Button;
            }
            set
            {
                m_Button = value;
            }
        }
        internal List<string> Path
        {
            get
            {
                return m_lsPath;
            }
        }

        internal void Add(string csItem)
        {
            m_lsPath.Add(csItem);
        }
        
        internal void Insert(int nIndex, string csItem)
        {
            // Indexes outside 0 to Count−1 are ignored without an error, and that includes Count
            // itself, so Insert cannot append to the end and an empty path cannot be filled this
            // way. Use Add for that.
            if (nIndex < 0 || nIndex >= m_lsPath.Count)
            {
                return;
            }

            m_lsPath.Insert(nIndex, csItem);
        }
    }   
}
