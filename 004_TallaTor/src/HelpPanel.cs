/*
 * A dockable help panel that shows text in a scrollable flow document. The constructor builds the
 * viewer and document and keeps a TextRange spanning the document, and OnInitialized puts the
 * viewer into the panel's children. LoadFile replaces the content either from an RTF or plain-text
 * file or with a literal string, then refreshes. The Title getter appends ItemTitle in brackets,
 * and CleanUp empties and drops the viewer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.IO;

namespace TallaTor
{
    [DesignTimeVisible(false)]
    internal class HelpPanel : FlexPanel
    {
        #region Member Variables
        FlowDocumentScrollViewer m_ScrollViewer;
        /// <summary>
        /// Spans the document from ContentStart to ContentEnd; Load through it replaces the content
        /// of that range with the file's.
        /// </summary>
        TextRange m_TextRange;

        private string m_csItemTitle;
        #endregion
        #region Construction
        public HelpPanel() : base()
        {
            this.CreatedByTallaTorSuite = true;
            this.ID = TallaTorResource.HELPPANEL_ID;

            this.Title = "Help";

            this.m_ScrollViewer = new FlowDocumentScrollViewer();
            this.m_ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.m_ScrollViewer.HorizontalContentAlignment = HorizontalAlignment.Center;
            this.m_ScrollViewer.VerticalContentAlignment = VerticalAlignment.Top;
            this.m_ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.m_ScrollViewer.Document = new FlowDocument();
            this.m_ScrollViewer.Document.IsColumnWidthFlexible = false;
            this.m_ScrollViewer.Document.IsHyphenationEnabled = false;
            this.m_ScrollViewer.Document.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            this.m_ScrollViewer.Document.TextAlignment = TextAlignment.Left;
            // The range is created once, on the still empty document, and reused by every LoadFile
            // call.
            this.m_TextRange = new TextRange(this.m_ScrollViewer.Document.ContentStart, this.m_ScrollViewer.Document.ContentEnd);
        }

        static HelpPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpPanel), new FrameworkPropertyMetadata(typeof(HelpPanel)));
        }
        #endregion
        #region Public Method
        protected override void CleanUp()
        {
            // After this, m_ScrollViewer is null, so LoadFile and OnInitialized must not run
            // again, as both dereference it.
            this.m_ScrollViewer.Document.Blocks.Clear();
            this.m_ScrollViewer.Document = null;
            this.m_ScrollViewer = null;
            base.CleanUp();
        }

        /// <summary>
        /// When bPathFileName is true, the string is a file path, and a missing file leaves the
        /// document empty. When it is false, the string itself is shown as one paragraph.
        /// </summary>
        internal void LoadFile(string csHelpPathFile, bool bPathFileName)
        {
            this.m_ScrollViewer.Document.Blocks.Clear();

            if (bPathFileName)
            {
                if (File.Exists(csHelpPathFile))
                {
                    FileInfo fileInfo = new FileInfo(csHelpPathFile);
                    // The reader is only used for its underlying stream, which is handed to
                    // TextRange.Load.
                    StreamReader reader = new StreamReader(csHelpPathFile);

                    // The extension is upper-cased first, so ".rtf" and ".Rtf" both load as RTF;
                    // every other extension loads as plain text.
                    if (fileInfo.Extension.ToUpper().CompareTo(".RTF") == 0)
                    {
                        if (this.m_TextRange.CanLoad(DataFormats.Rtf))
                        {
                            this.m_TextRange.Load(reader.BaseStream, DataFormats.Rtf);
                        }
                    }
                    else
                    {
                        if (this.m_TextRange.CanLoad(DataFormats.Text))
                        {
                            this.m_TextRange.Load(reader.BaseStream, DataFormats.Text);
                        }
                    }

                    reader.Close();
                }
            }
            else
            {
                this.m_ScrollViewer.Document.Blocks.Add(new Paragraph(new Run(csHelpPathFile)));
            }

            this.Refresh();
        }

        public override bool ShowPanel()
        {
            bool bRet = base.ShowPanel(true);
            return bRet;
        }

        internal override bool Load(bool bCreated)
        {
            if (this.DesignMode)
            {
                return true;
            }

            bool bRet = base.Load(bCreated);

            // When no saved settings were loaded, the floating position defaults to a quarter of
            // the MDI frame size, so a 1200x800 frame gives (300,200).
            if (!this.PanelSettings.Loaded)
            {
                Size size = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                if (!size.IsEmpty)
                {
                    this.PanelLocation_UnDockedAtMDIFrame = new Point(size.Width / 4, size.Height / 4);
                }
            }

            return bRet;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Adds the viewer only if it has no parent yet, so it is never added twice.
            if (this.m_ScrollViewer.Parent == null)
            {
                base.Children.Add(this.m_ScrollViewer);
            }
        }

        public override void Close()
        {
            base.Close();
        }
        #endregion
        #region Public Properties
        public string ItemTitle
        {
            get
            {
                return this.m_csItemTitle;
            }
            set
            {
                // An unchanged value returns early and skips the caption refresh.
                if (this.m_csItemTitle == value)
                {
                    return;
                }

                this.m_csItemTitle = value;

                // The caption text is refreshed because the Title getter includes ItemTitle.
                if (this.CaptionPanel != null)
                {
                    if (this.CaptionPanel.TextPanel != null)
                    {
                        this.CaptionPanel.TextPanel.Refresh();
                    }
                }
            }
        }

        public override string Title
        {
            get
            {
                // Reads the stored base title directly, so a title of "Help" with ItemTitle
                // "Setup" yields "Help - [Setup]", and a null ItemTitle yields just "Help".
                string s = this.m_csTitle;
                if (this.ItemTitle != null)
                {
                    s += (" - [" + this.ItemTitle + "]");
                }
                return s;
            }
            set
            {
                base.Title = value;
            }
        }
        #endregion
    }
}
