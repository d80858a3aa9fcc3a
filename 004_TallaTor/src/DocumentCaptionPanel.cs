/*
 * Lays out and drives the title strip at the top of a docking document: a caption text panel with
 * tabs, the window caption buttons, and beneath them the main ribbon menu with its sub-panels, the
 * main menu and stacked virtual toolstrips. MeasureOverride gives each child an explicit size,
 * ArrangeOverride stacks the children from the top down, and ReorderZIndex then layers them.
 * MeasureSize and Update compute the panel's own height from the same parts so the parent document
 * can size itself around it. Which caption buttons are attached depends on the document's window
 * state, its style, the full-view setting and the tab sheet count; UpdateDocumentState,
 * UpdateDropDownButton, UpdateGroupButton and UpdateFullView keep that in step. Tab operations go
 * to the text panel or to a FlexDocumentTabSheet parent. Menus that move between a tab sheet and
 * its selected page pass through the MainMenu and MainRibbonMenu setters, under a flag that stops
 * OnVisualChildrenChanged from handing them back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace TallaTor
{
    /// <summary>
    /// Top-docked SidePanel that hosts one document's caption strip, menus and toolbars. It
    /// overrides the SidePanel hooks (Update, UpdateParent, ReorderZIndex, ParentType, ParentID and
    /// toolbar bounds) so toolbar docking code can treat a document caption like any other toolbar
    /// parent.
    /// </summary>
    class DocumentCaptionPanel : SidePanel
    {
        #region 变量
        /// <summary>
        /// Created once in OnInitialized. UpdateDocumentState can later detach it and add it again,
        /// so most callers check both for null and for a non-null Parent before using it.
        /// </summary>
        private DocumentCaptionTextPanel    m_TextPanel = null;
        /// <summary>
        /// Holds every caption button that CreateCaptionButtons made, whether or not it is
        /// currently attached. A button's Parent shows whether it is attached, and nothing here
        /// ever removes a button from this list.
        /// </summary>
        private List<MDICaptionButton>      m_lsMDICaptionButtons = new List<MDICaptionButton>( );

        /// <summary>
        /// The owning document, assigned through ParentDocument. Icon, Title, IsFocused,
        /// DocumentStyle and DocumentState read the visual Parent instead, so the two sources can
        /// differ while the panel is being re-parented.
        /// </summary>
        private FlexDocument        m_Document  = null;
        /// <summary>
        /// Change this only through the MainMenu setter, which also keeps Children in sync with it.
        /// </summary>
        private FlexMenu            m_MainMenu = null;
        /// <summary>
        /// Change this only through the MainRibbonMenu setter, for the same reason as m_MainMenu.
        /// </summary>
        private FlexRibbonMenu      m_MainRibbonMenu = null;

        /// <summary>
        /// True only while RestoreSelectedPageOwnedAccessories moves a tab sheet's menus into this
        /// panel. While it is set, OnVisualChildrenChanged skips its hand-off logic so the menus
        /// are not passed straight back to the sheet.
        /// </summary>
        private bool                m_bDuringRestoreSelectedPageOwnedAccessories = false;
        #endregion

        #region 构造 / 析构
        /// <summary>
        /// Focusable and enabled, and docked to the TOP edge of its document by default.
        /// </summary>
        public DocumentCaptionPanel()
        {
            this.Focusable = true;
            this.IsEnabled = true;
            // TOP makes the panel sit at the upper edge of the document's layout.
            FlexDock = FLEX_DOCKING_ALIGN.TOP;
        }

        /// <summary>
        /// Runs once for the type before any instance exists.
        /// </summary>
        static DocumentCaptionPanel( )
        {
            // Makes WPF look up an implicit style keyed to DocumentCaptionPanel, rather than
            // inheriting the base type's style key.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (DocumentCaptionPanel), new FrameworkPropertyMetadata(typeof(DocumentCaptionPanel)));
            // Sets true as the default value of Focusable for every instance of this type,
            // matching what the constructor sets.
            UIElement.FocusableProperty.OverrideMetadata(typeof(DocumentCaptionPanel), new UIPropertyMetadata( (object) true ));
        }
        #endregion

        #region 接口重载
        /// <summary>
        /// Builds the fixed children before the base initialization runs: the text panel first,
        /// then the caption buttons, then the full-view state of the restore button.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // Reuses an existing text panel, so running this again does not create a second one.
            if (m_TextPanel == null)
            {
                m_TextPanel = new DocumentCaptionTextPanel();
            }

            // WPF throws if an element that already belongs to this panel is added again, so the
            // text panel is added only when it is absent.
            if (!Children.Contains(m_TextPanel))
            {
                Children.Add(m_TextPanel);
            }

            // Must come before UpdateFullView, which looks for the restore button in
            // m_lsMDICaptionButtons; before this call that list is empty.
            CreateCaptionButtons();   
            UpdateFullView();
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called when the panel moves to a new visual parent. DocumentStyle and DocumentState are
        /// read from Parent, so the set of attached buttons has to be worked out again for the new
        /// parent.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Clears the marker that ArrangeOverride sets to true, so the panel counts as not yet
            // arranged under its new parent.
            TallaTorUtil.SetPassInitialMeasure(this, false);

            // Attaches or detaches the window buttons and the text panel. The drop-down and group
            // buttons come next, and those two only change when the new parent is a tab sheet.
            UpdateDocumentState();
            UpdateDropDownButton();
            UpdateGroupButton();

            // ParentDocument is the m_Document field, not the new visual parent, and it is
            // refreshed only if it has been set.
            if (ParentDocument != null)
            {
                ParentDocument.Refresh();
            }
        }

        /// <summary>
        /// Reacts to children being added or removed. An added FlexMenu or FlexRibbonMenu becomes
        /// this panel's main menu or ribbon, even if it was not added through the setters.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            // Set by RestoreSelectedPageOwnedAccessories, so that menus moved in from a tab sheet
            // are not handed straight back to the sheet.
            if (!DuringRestoreSelectedPageOwnedAccessories)
            {
                // When the MainMenu setter itself added this menu, assigning it again returns
                // early through the setter's guard.
                if (visualAdded is FlexMenu)
                {
                    MainMenu = visualAdded as FlexMenu;

                    if (ParentDocument != null)
                    {
                        FlexDocument doc = ParentDocument;
                        // Only for a tab page that is currently selected in its sheet does the
                        // sheet take the new menu with AddMenuFrom; pages that are not selected
                        // keep their menu.
                        if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                        {
                            FlexDocumentTabSheet docTabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(doc);
                            if (docTabSheet != null && docTabSheet.SelectedTab == doc)
                            {
                                docTabSheet.AddMenuFrom(doc);
                            }
                        }
                    }
                }
                else if (visualAdded is FlexRibbonMenu)
                {
                    // Same hand-off as for the main menu, but for a ribbon, using
                    // AddRibbonMenuFrom.
                    MainRibbonMenu = visualAdded as FlexRibbonMenu;

                    if (ParentDocument != null)
                    {
                        FlexDocument doc = ParentDocument;
                        if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                        {
                            FlexDocumentTabSheet docTabSheet = TallaTorDockingManager.GetParentDocumentTabSheet(doc);
                            if (docTabSheet != null && docTabSheet.SelectedTab == doc)
                            {
                                docTabSheet.AddRibbonMenuFrom(doc);
                            }
                        }
                    }
                }

                // Any child change, removals included, asks the parent document to update its
                // caption panel.
                if (ParentDocument != null)
                {
                    ParentDocument.UpdateCaptionPanel();
                }
            }
        }

        /// <summary>
        /// Paints the background only below the caption-text band, so the top band is left for the
        /// text panel and the buttons to draw.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if( Parent == null)
                return;

            // Example: with a caption height of 23 and a panel Height of 69, the rectangle is (0,
            // 23, Width, 46). With a Height of 23 or less, nothing is drawn.
            double nCaptionHeight = SystemInformation.CaptionHeight;
            if (Height <= nCaptionHeight)
                return;

            Rect rcBackground = new Rect(0, nCaptionHeight, Width, Height - nCaptionHeight);
            drawingContext.DrawRectangle(Background, null, rcBackground);
        }
        #endregion

        #region 操作

        //
        // 在caption上创建按钮
        //
        protected virtual void CreateCaptionButtons()
        {
            // The buttons are created once; later calls return at once, even if the document style
            // has changed since.
            if (m_lsMDICaptionButtons.Count > 0)
                return;

            // HitTest and HitTestCaptionButtons scan the buttons in this insertion order (close,
            // restore, minimize, then drop-down and group) and report the first hit.
            MDICaptionButton closeButton = new MDICaptionButton(m_Document, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            m_lsMDICaptionButtons.Add(closeButton);
            Children.Add(closeButton);

            MDICaptionButton restoreButton = new MDICaptionButton(m_Document, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            m_lsMDICaptionButtons.Add(restoreButton);
            Children.Add(restoreButton);

            MDICaptionButton minimizeButton = new MDICaptionButton(m_Document, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            m_lsMDICaptionButtons.Add(minimizeButton);
            Children.Add(minimizeButton);

            // The drop-down and group buttons exist only when DocumentStyle was TABSHEET when the
            // buttons were created. Because of the early return above, a later change of style
            // does not add them.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                MDICaptionButton menuButton = new MDICaptionButton(m_Document, CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
                m_lsMDICaptionButtons.Add(menuButton);
                Children.Add(menuButton);

                MDICaptionButton groupButton = new MDICaptionButton(m_Document, CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
                m_lsMDICaptionButtons.Add(groupButton);
                Children.Add(groupButton);
            }
        }

        //
        // 获取Caption上某个按钮
        //
        internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            // List.Find returns the first button with that ID, or null when there is none, so
            // every caller checks the result.
            MDICaptionButton theButton = m_lsMDICaptionButtons.Find(delegate(MDICaptionButton foundButton) 
                { return foundButton.ButtonID == nButtonID; }
                );

            return theButton;
        }

        //
        // 重绘某个Caption上的按钮
        //
        internal void InvalidateCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            // A detached panel has nothing on screen, so the refresh is skipped.
            if (Parent == null)
                return;

            MDICaptionButton theButton = GetCaptionButton(nButtonID);
            if (theButton == null)
                return;

            theButton.Refresh();
        }

        //
        // 重绘Caption区域
        //
        internal void InvalidateCaptionArea()
        {
            if (Parent == null)
                return;

            // Refreshes only a text panel that is attached to this panel.
            if (m_TextPanel == null || m_TextPanel.Parent == null)
                return;

            // A NaN size means MeasureOverride has not yet given the text panel its explicit Width
            // and Height.
            if (Double.IsNaN(m_TextPanel.Width) || Double.IsNaN(m_TextPanel.Height))
                return;

            // The text panel is refreshed first, then the panel itself.
            m_TextPanel.Refresh();
            Refresh();
        }

        //
        // 检测鼠标是否击中caption上的按钮
        //
        internal bool HitTestCaptionButtons(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            // Sets the out value to a -1 ID before the scan, so a miss returns false with that
            // value rather than keeping what the caller passed in.
            nHitButtonID = (CAPTION_BUTTONS_ID)(-1);

            foreach( MDICaptionButton theButton in m_lsMDICaptionButtons)
            {
                if (theButton.HitTest(ptMousePosAtMDIFrame))
                {
                    nHitButtonID = theButton.ButtonID;
                    return true;
                }
            }

            return false;
        }

        //
        // 测量 caption 所需大小
        //
        internal double MeasureSize()
        {
            // Reads the state and style from ParentDocument, not from Parent, and needs
            // ParentDocument to be set.
            bool bMaximized   = ParentDocument.DocumentState == WindowState.Maximized;
            bool bNormalStyle = ParentDocument.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;

            // The caption band is dropped from the height only for a maximized regular document.
            // Tab sheets and tab pages keep it even when maximized.
            double nCaptionHeight = (bMaximized && bNormalStyle) ? 0 : SystemInformation.CaptionHeight;
            double nToolBarHeight = GetToolBarAreaHeight( );
            double nMenuHeight    = GetMenuAreaHeight( );
            double nRibbonMenuHeight = GetRibbonMenuAreaHeight();
            double nRibbonPanelHeight = GetRibbonPanelAreaHeight();

            // Example: a document that is not maximized, with caption height 23, toolbars 26, menu
            // 20, no ribbon and no pinned panel, measures 23+26+20+0+0 = 69.
            nCaptionHeight = nCaptionHeight + nToolBarHeight + nMenuHeight + nRibbonMenuHeight + nRibbonPanelHeight;
            return nCaptionHeight;
        }

        //
        // 测量子元素大小
        //
        protected override Size MeasureOverride(Size availableSize)
        {
            // Sets an explicit Width and Height on each child instead of measuring it, then lets
            // the base measure pass run with those sizes. ArrangeOverride relies on these sizes.
            bool bMaximized = DocumentState == WindowState.Maximized;

            Size theButtonSize = SystemInformation.MediumCaptionButtonSize;
            // Example: if MediumCaptionButtonSize were 18x18, the buttons would be 18 wide and 15
            // high, and the close button would be 28.8 wide because of the 1.6 factor below.
            theButtonSize.Height -= 3;

            /// close button
            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            // The window buttons are sized only when the document is not maximized and the button
            // is attached, which is the same condition ArrangeOverride uses to place them.
            if (theButton != null && !bMaximized && theButton.Parent != null)
            {
                theButton.InvalidateMeasure();
                theButton.Width = theButtonSize.Width * 1.6;
                theButton.Height = theButtonSize.Height;
                theButton.Margin = new Thickness(0);
            }

            /// restore button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (theButton != null)
            {
                // In full view the restore button is not sized. UpdateFullView keeps it detached
                // in that mode.
                if (TallaTorDockingManager.Settings == null || !TallaTorDockingManager.Settings.FullView)
                {
                    if (!bMaximized && theButton.Parent != null)
                    {
                        theButton.InvalidateMeasure();
                        theButton.Width = theButtonSize.Width;
                        theButton.Height = theButtonSize.Height;
                        theButton.Margin = new Thickness(0);
                    }
                }
            }

            /// minimize button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (theButton != null && !bMaximized && theButton.Parent != null)
            {
                theButton.InvalidateMeasure();
                theButton.Width = theButtonSize.Width;
                theButton.Height = theButtonSize.Height;
                theButton.Margin = new Thickness(0);
            }

            /// group button
            if( DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                /// drop down button
                bool bShowDropDown = ShowDropDownButton;
                // The drop-down button is sized whenever the tab sheet asks for it, whether or not
                // it is attached; ArrangeOverride still checks its Parent.
                MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
                if (bShowDropDown && dropDownButton != null )
                {
                    dropDownButton.InvalidateMeasure();
                    dropDownButton.Width = theButtonSize.Width;
                    dropDownButton.Height = theButtonSize.Height;
                    dropDownButton.Margin = new Thickness(0);
                }

                /// group button
                MDICaptionButton groupButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
                // The group button applies only when more than one document tab sheet exists, the
                // same test UpdateGroupButton uses to attach it.
                if ( TallaTorDockingManager.GetDocumentTabSheetCount() > 1 && groupButton != null )
                {
                    groupButton.InvalidateMeasure();
                    groupButton.Width = theButtonSize.Width;
                    groupButton.Height = theButtonSize.Height;
                    groupButton.Margin = new Thickness(0);
                }
            }

            /// caption text area
            if ( m_TextPanel != null && m_TextPanel.Parent != null)
            {
                m_TextPanel.InvalidateMeasure();
                // The text panel spans the full panel width and one caption height, and it sits
                // under the buttons, which are placed over its right end.
                m_TextPanel.Width = Width;
                m_TextPanel.Height = SystemInformation.CaptionHeight;
                m_TextPanel.Margin = new Thickness(0);
            }

            // Virtual toolstrips
            foreach (VirtualToolStrip toolstrip in m_lsVirtualToolStrips)
            {
                // Only toolstrips whose Parent is this panel are sized; a strip in the list that
                // is attached elsewhere is skipped.
                if (toolstrip != null && toolstrip.Parent == this)
                {
                    double nHeight = toolstrip.MeasureHeight();

                    toolstrip.Width = this.Width;
                    toolstrip.Height = nHeight;
                }
            }
            // Main menu
            if (MainMenu != null && ! MainMenu.InsideContainerPreviewer)
            {
                // Example: a menu that wants 900 wide inside a 600-wide panel gets Width 600 and
                // keeps its desired height. An empty desired size leaves the previous size in
                // place.
                Size sizeDesired = MainMenu.MeasureSize();
                if (!sizeDesired.IsEmpty)
                {
                    MainMenu.Width = Math.Min(sizeDesired.Width, this.Width);
                    MainMenu.Height = sizeDesired.Height;
                }
            }

            // Main ribbon menu
            if (MainRibbonMenu != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                Size sizeDesired = MainRibbonMenu.MeasureSize();
                if (!sizeDesired.IsEmpty)
                {
                    // Unlike the main menu, the ribbon menu always takes the full panel width.
                    MainRibbonMenu.Width = this.Width;
                    MainRibbonMenu.Height = sizeDesired.Height;
                }
                // Sizes each FlexRibbonPanel child that this panel owns, but only while a main
                // ribbon menu is present and not inside a container previewer.
                foreach (UIElement element in Children)
                {
                    if (element != null && element is FlexRibbonPanel)
                    {
                        FlexRibbonPanel ribbonPanel = element as FlexRibbonPanel;
                        if (ribbonPanel != null && ribbonPanel.Parent == this)
                        {
                            Size sizeDesiredPanel = ribbonPanel.MeasureSize();
                            if (!sizeDesiredPanel.IsEmpty)
                            {
                                // A pinned ribbon spreads its panels across the whole width. An
                                // unpinned one keeps each panel's desired width, capped at the
                                // panel width: 400 desired in 600 gives 400.
                                ribbonPanel.Width = MainRibbonMenu.Pinned ? this.Width : Math.Min(this.Width, sizeDesiredPanel.Width);
                                ribbonPanel.Height = sizeDesiredPanel.Height;
                            }
                        }
                    }
                }
            }
            // Returns whatever the base measure gives back, once every child already carries an
            // explicit size.
            return base.MeasureOverride(availableSize);
        }

        //
        ///手动布局子元素
        //
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Marks that an arrange pass has run; OnVisualParentChanged clears this mark again.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            bool bMaximized = DocumentState == WindowState.Maximized;

            Size theButtonSize = SystemInformation.MediumCaptionButtonSize;
            theButtonSize.Height -= 3;

            // Acts as a cursor that moves left from the right edge as each button takes its width.
            // The buttons are laid out right to left: close, restore, minimize, then drop-down and
            // group.
            double nCaptionWidth = Width;

            /// close button
            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (theButton != null && theButton.Parent != null && !bMaximized)
            {   
                nCaptionWidth -= theButton.Width;

                // Example: with Width 600 and a close button 28.8 wide, the close button starts at
                // x 571.2. An 18-wide restore button then starts at 553.2 and minimize at 535.2.
                // All of them are placed at y -3.
                Rect rect = new Rect(nCaptionWidth, -3, theButton.Width, theButton.Height);
                theButton.Arrange(rect);
            }

            /// restore button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (theButton != null && theButton.Parent != null && !bMaximized)
            {
                nCaptionWidth -= theButton.Width;

                Rect rect = new Rect(nCaptionWidth, -3, theButton.Width, theButton.Height);
                theButton.Arrange(rect);
            }

            /// minimize button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (theButton != null && theButton.Parent != null && !bMaximized)
            {
                nCaptionWidth -= theButton.Width;

                Rect rect = new Rect(nCaptionWidth, -3, theButton.Width, theButton.Height);
                theButton.Arrange(rect);
            }

            if( DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                // drop down button
                bool bShowDropDown = ShowDropDownButton;
                MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
                // Requires both that the tab sheet wants the drop-down button and that it is
                // attached; otherwise it takes no space.
                if (bShowDropDown && dropDownButton != null && dropDownButton.Parent != null)
                {
                    nCaptionWidth -= dropDownButton.Width;

                    Rect rect = new Rect(nCaptionWidth, -3, dropDownButton.Width, dropDownButton.Height);
                    dropDownButton.Arrange(rect);
                }

                // group button
                MDICaptionButton groupButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
                // Uses the same count test as MeasureOverride and UpdateGroupButton; the group
                // button goes to the left of the drop-down button.
                if (TallaTorDockingManager.GetDocumentTabSheetCount() > 1 && groupButton != null && groupButton.Parent != null)
                {
                    nCaptionWidth -= groupButton.Width;

                    Rect rect = new Rect(nCaptionWidth, -3, groupButton.Width, groupButton.Height);
                    groupButton.Arrange(rect);
                }
            }
            /// caption text area
            double nOccupyHeight = 0;

            // From here the children are stacked downward in a fixed order: text band, ribbon
            // menu, ribbon panels, main menu, then toolstrips. nOccupyHeight tracks the y position
            // where the next child starts.
            if( m_TextPanel != null && m_TextPanel.Parent != null)
            {
                // The text panel always goes at the top, whatever its Width; the caption buttons
                // placed above overlap its right end.
                m_TextPanel.Arrange( new Rect(0, 0, Width, SystemInformation.CaptionHeight) );
                m_TextPanel.UpdateTabsZIndex();
                nOccupyHeight = nOccupyHeight + m_TextPanel.Height;
            }

            if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                // The ribbon menu goes directly under the text band. Its selected tab's decorator
                // is updated after the ribbon has been placed.
                MainRibbonMenu.Arrange(new Rect(0, nOccupyHeight, MainRibbonMenu.Width, MainRibbonMenu.Height));

                FlexRibbonMenuTab selectedTab = MainRibbonMenu.SelectedTab;
                if (selectedTab != null && selectedTab.Decorator != null)
                {
                    selectedTab.Decorator.Update();
                }

                nOccupyHeight = nOccupyHeight + MainRibbonMenu.Height;

                foreach (UIElement element in Children)
                {
                    if (element != null && element is FlexRibbonPanel)
                    {
                        FlexRibbonPanel ribbonPanel = element as FlexRibbonPanel;
                        if (ribbonPanel != null && ribbonPanel.Parent == this)
                        {
                            // Ribbon panels are placed with SetBounds rather than Arrange, at the
                            // current y position.
                            ribbonPanel.SetBounds(new Rect(0, nOccupyHeight, ribbonPanel.Width, ribbonPanel.Height));
                            // Only a pinned, non-animating panel pushes the following children
                            // down. Otherwise the panel overlaps the menu and toolstrips, which is
                            // why ReorderZIndex lays ribbon panels above them.
                            if (MainRibbonMenu.Pinned && !ribbonPanel.IsAnimating)
                            {
                                nOccupyHeight = nOccupyHeight + ribbonPanel.Height;
                            }
                        }
                    }
                }
            }

            if (MainMenu != null && MainMenu.Parent != null && !MainMenu.InsideContainerPreviewer)
            {
                // The main menu is stacked below the ribbon area, or below the text band when
                // there is no ribbon.
                MainMenu.Arrange(new Rect(0, nOccupyHeight, MainMenu.Width, MainMenu.Height));
                nOccupyHeight = nOccupyHeight + MainMenu.Height;
            }

            foreach (VirtualToolStrip theVirtualToolStrip in m_lsVirtualToolStrips)
            {
                if (theVirtualToolStrip != null && theVirtualToolStrip.Parent == this)
                {
                    // A strip that is moving runs its own animation instead of taking new bounds,
                    // but its height still moves the stack down, so the strips below keep their
                    // places.
                    if( theVirtualToolStrip.IsTranslating)
                    {
                        theVirtualToolStrip.AnimatedVirtualToolStrip();
                    }
                    else
                    {
                        // Each strip sits at the current y position with the size MeasureOverride
                        // gave it, and is placed by setting Bounds rather than by calling Arrange.
                        Rect rcBounds = new Rect(0, nOccupyHeight, theVirtualToolStrip.Width, theVirtualToolStrip.Height);
                        theVirtualToolStrip.Bounds = rcBounds;
                    }
                    nOccupyHeight = nOccupyHeight + theVirtualToolStrip.Height;
                }
            }

            // The children are layered again after every arrange, so that overlapping ribbon
            // panels and pop-up labels stay on top.
            ReorderZIndex(null);
            return finalSize;
        }
        #endregion

        //
        ///检测鼠标是否击中容器
        //
        public bool HitTest(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            // A detached panel never hits. Toolbars, the menu and the ribbon are tested first and
            // give false, so those children handle the pointer themselves. A caption button gives
            // true together with its ID. Anything else falls through to the text area.
            if (Parent == null)
                return false;

            // 判断是否位于 toolbar 上
            if (HitTestToolBar(ptMousePosAtMDIFrame) || HitTestMenu(ptMousePosAtMDIFrame) || HitTestRibbonMenu(ptMousePosAtMDIFrame))
                return false;

            // 判断是否位于 caption 部位的按钮上
            foreach (MDICaptionButton pButton in m_lsMDICaptionButtons)
            {
                // The first button that contains the point wins, in the order of
                // m_lsMDICaptionButtons.
                if (pButton.HitTest(ptMousePosAtMDIFrame))
                {
                    nHitButtonID = pButton.ButtonID;
                    return true;
                }
            }
            // Marks that no button was hit before the text area is tested.
            nHitButtonID = (CAPTION_BUTTONS_ID)(-1);

            // 判断是否位于文字区域
            if (m_TextPanel != null)
                return m_TextPanel.HitTest(ptMousePosAtMDIFrame);
            else
                return HitTest(ptMousePosAtMDIFrame);
        }

        //
        // 检测鼠标是否击中某个toolbar
        //
        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            // Each FlexToolBar child is mapped to its VirtualToolStrip through VirtualID, and the
            // point is tested against that strip's area rather than the toolbar's.
            foreach (UIElement theElement in Children)
            {
                if (theElement != null && theElement is FlexToolBar)
                {
                    FlexToolBar theToolBar = theElement as FlexToolBar;
                    VirtualToolStrip theVirtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(theToolBar.VirtualID);
                    if (theVirtualToolStrip != null && theVirtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                        return true;
                }
            }
            return false;
        }

        //
        // 检测鼠标是否击中menu
        //
        internal bool HitTestMenu(Point ptMousePosAtMDIFrame)
        {
            // With no main menu there is nothing to hit.
            if (MainMenu == null)
                return false;

            return MainMenu.HitTest(ptMousePosAtMDIFrame);
        }

        //
        // 检测鼠标是否击中某个ribbon
        //
        protected bool HitTestRibbonMenu(Point ptMousePosAtMDIFrame)
        {
            // For each ribbon child the ribbon bar is tested first, then its visible sub-panel,
            // but only if that sub-panel is attached somewhere.
            foreach (UIElement theElement in Children)
            {
                if (theElement != null && theElement is FlexRibbonMenu)
                {
                    FlexRibbonMenu theRibbonMenu = theElement as FlexRibbonMenu;
                    if (theRibbonMenu.HitTest(ptMousePosAtMDIFrame))
                        return true;

                    FlexRibbonPanel pVisibleRibbonPanel = theRibbonMenu.VisibleSubPanel;
                    if (pVisibleRibbonPanel != null && pVisibleRibbonPanel.Parent != null && pVisibleRibbonPanel.HitTest(ptMousePosAtMDIFrame))
                          return true;
                }
            }
            return false;
        }

        /// <summary>
        /// caption icon
        /// </summary>
        public virtual ImageSource Icon
        {
            get
            {
                // Gives null when the panel is detached or its parent is not a FlexDocument.
                if( Parent == null || ! (Parent is FlexDocument) )
                   return null;

                FlexDocument theDocument = Parent as FlexDocument;
                return theDocument.Icon;
            }
        }

        //
        // caption title
        //
        internal string Title
        {
            get
            {
                // Gives an empty string, not null, when there is no FlexDocument parent.
                if (Parent == null || !(Parent is FlexDocument))
                    return String.Empty;

                FlexDocument theDocument = Parent as FlexDocument;
                return theDocument.Title;
            }
        }

        /// <summary>
        /// caption parent document
        /// </summary>
        internal FlexDocument ParentDocument
        {
            // Gives the m_Document field, which can differ from the visual Parent.
            get { return m_Document; }
            set
            {
                // The document is also stored in Tag, so code that holds only the element can
                // reach its document.
                m_Document = value;
                Tag        = m_Document;
            }
        }

        //
        // caption parent document ID
        //
        protected override long ParentID
        {
            // The document's ID, used as this panel's parent ID; m_Document must be set before
            // this is read.
            get { return m_Document.ID; }
        }

        /// <summary>
        /// caption parent document is focused or not
        /// </summary>
        public bool IsFocused
        {
            get
            {
                // Reports whether the parent document has focus, not the panel itself, and gives
                // false when there is no FlexDocument parent.
                if (Parent == null || !(Parent is FlexDocument))
                    return false;

                FlexDocument theDocument = Parent as FlexDocument;
                return theDocument.IsFocused;
            }
        }

        //
        // caption parent document style
        //
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal FLEX_DOCUMENTSTYLE DocumentStyle
        {
            get
            {
                // Falls back to REGULAR when detached. CreateCaptionButtons and the layout code
                // then treat the panel as a regular document.
                if (Parent == null || !(Parent is FlexDocument))
                    return FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;

                FlexDocument theDocument = Parent as FlexDocument;
                return theDocument.DocumentStyle;
            }
        }

        //
        // caption parent document state
        //
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal WindowState DocumentState
        {
            get
            {
                // Falls back to Normal when detached, so the window buttons count as needed.
                if (Parent == null || !(Parent is FlexDocument))
                    return WindowState.Normal;

                FlexDocument theDocument = Parent as FlexDocument;
                return theDocument.DocumentState;
            }
        }

        //
        // 向caption中插入一个tab
        //
        internal void InsertTab(int nIndex, DocumentTab tab)
        {
            // Tabs live in the text panel; without one, the call is ignored.
            if (m_TextPanel == null)
                return;

            m_TextPanel.InsertTab(nIndex, tab);
        }
        //
        // 从caption中移除一个tab
        //
        internal void RemoveTab(DocumentTab tab)
        {
            // Does nothing when there is no text panel.
            if (m_TextPanel == null)
                return;

            m_TextPanel.RemoveTab(tab);
        }

        //
        // 选择某个tab
        //
        internal void SelectTab(DocumentTab tab)
        {
            // Selecting a tab is handled by the parent tab sheet; under any other parent the call
            // is ignored.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            tabSheet.SelectTab(tab);
        }

        //
        // 某个tab是否被选中了
        //
        internal bool IsSelected(DocumentTab tab)
        {
            // Gives false when the parent is not a tab sheet.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return false;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            return tabSheet.IsSelected(tab);
        }

        //
        // 获取某个tab对应的文档的标题
        //
        internal string GetTabTitle(DocumentTab tab)
        {
            // Gives null, not an empty string, when the parent is not a tab sheet.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return null;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            return tabSheet.GetTabTitle(tab);
        }
        //
        // 获取某个tab对应的文档的图标
        //
        internal ImageSource GetTabIcon(DocumentTab tab)
        {
            // Gives null when the parent is not a tab sheet.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return null;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            return tabSheet.GetTabIcon(tab);
        }

        /// <summary>
        /// 是否应显示 caption drop down button
        /// </summary>
        internal bool ShowDropDownButton
        {
            get
            {
                // Only a tab sheet parent can ask for the drop-down button; under any other parent
                // the answer is false.
                if (Parent == null || !(Parent is FlexDocumentTabSheet))
                    return false;

                FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
                return tabSheet.ShowDropDownButton;
            }
        }

        //
        // caption上可以占用的tab区域
        //
        internal double GetMaxTabWidth()
        {
            /// group button
            MDICaptionButton groupButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            // Tabs may extend up to the left edge of the leftmost attached button. The group
            // button is checked first, then the drop-down button, then the minimize button, and
            // the minimize button is used even when detached. Example: group button bounds
            // starting at 517 give 517. With no buttons at all, the whole width is available.
            if (groupButton != null && groupButton.Parent != null)
            {
                Rect rcButton = groupButton.Bounds;
                return rcButton.Left;
            }

            /// drop down button
            MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (dropDownButton != null && dropDownButton.Parent != null)
            {
                Rect rcButton = dropDownButton.Bounds;
                return rcButton.Left;
            }

            /// minimize button
            MDICaptionButton minimizeButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (minimizeButton != null)
            {
                return minimizeButton.Bounds.Left;
            }
            return Width;
        }

        // 检查鼠标左键是否击中某个 tab
        internal bool HitOnTab(MouseEventArgs e)
        {
            // Gives false when there is no text panel.
            if (m_TextPanel == null)
                return false;

            return m_TextPanel.HitOnTab(e);
        }

        /// reorder children zorder of tabs
        internal void UpdateTabsZIndex()
        {
            // Tab z-order matters only for tab sheets; other styles return at once.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                return;

            if (m_TextPanel != null)
            {
                m_TextPanel.UpdateTabsZIndex();
            }
        }

        /// right rotate selected tab
        internal void RightRotateSelectedTab()
        {
            // Forwards to the parent tab sheet, if there is one.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            tabSheet.RightRotateSelectedTab();
        }

        /// left rotate selected tab
        internal void LeftRotateSelectedTab()
        {
            // Forwards to the parent tab sheet, if there is one.
            if (Parent == null || !(Parent is FlexDocumentTabSheet))
                return;

            FlexDocumentTabSheet tabSheet = Parent as FlexDocumentTabSheet;
            tabSheet.LeftRotateSelectedTab();
        }

        /// switch tab1 & tab2
        internal void SwitchTabs(DocumentTab tab1, DocumentTab tab2)
        {
            // Swapping tabs is done in the text panel; without one, the call is ignored.
            if (m_TextPanel == null)
                return;

            m_TextPanel.SwitchTabs(tab1, tab2);
        }

        /// update caption button
        public void UpdateCaptionButton()
        {
            // Refreshes only when the attachment of the group or drop-down button does not match
            // what should be shown. Example: with two tab sheets and a group button that has no
            // Parent, a refresh is needed. This method never attaches or detaches a button itself.
            bool bNeedRefresh = false;

            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            if (theButton != null)
            {
                bool bShowGroup = TallaTorDockingManager.GetDocumentTabSheetCount() > 1;
                if (bShowGroup)
                {
                    if (theButton.Parent == null)
                        bNeedRefresh = true;
                }
                else if (theButton.Parent != null)
                    bNeedRefresh = true;
            }

            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (theButton != null)
            {
                bool bShowDropDown2 = ShowDropDownButton;
                if (bShowDropDown2)
                {
                    if (theButton.Parent == null)
                        bNeedRefresh = true;
                }
                else if (theButton.Parent != null)
                    bNeedRefresh = true;
            }

            if (bNeedRefresh)
                Refresh();
        }

        /// refresh the caption buttons
        internal void RefreshCaptionButtons()
        {
            // Skips the refresh until the panel has an explicit size.
            if (Double.IsNaN(Width) || Double.IsNaN(Height))
                return;

            foreach (MDICaptionButton pButton in m_lsMDICaptionButtons)
                pButton.Refresh();
        }

        //
        // 计算所有的toolbar占用的区域
        //
        protected virtual double GetToolBarAreaHeight()
        {
            // Adds up the measured heights of the virtual toolstrips. Example: strips of 26 and 28
            // give 54.
            double nTotalHeight = 0;

            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                // A strip whose only toolbar is animating adds no height, so the caption does not
                // grow while that toolbar moves in or out.
                if (virtualToolStrip.GetToolBarsCount() == 1 && virtualToolStrip.GetToolBar(0).IsAnimating)
                    continue;

                double nHeight = virtualToolStrip.MeasureHeight();
                nTotalHeight += nHeight;
            }

            return nTotalHeight;
        }

        /// <summary>
        ///  计算菜单占用的区域高度
        /// </summary>
        protected virtual double GetMenuAreaHeight()
        {
            // Gives 0 with no main menu, or when the menu is inside a container previewer,
            // matching MeasureOverride, which then does not size it.
            if (MainMenu == null || MainMenu.InsideContainerPreviewer)
                return 0;

            return MainMenu.MeasureSize().Height;
        }

        //
        // 计算ribbonmenu占用的区域高度
        //
        protected virtual double GetRibbonMenuAreaHeight()
        {
            // Same rule as for the main menu: 0 when there is no ribbon menu or it is in a
            // previewer.
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer)
                return 0;

            return MainRibbonMenu.MeasureSize().Height;
        }

        protected virtual double GetRibbonPanelAreaHeight()
        {
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer)
                return 0;

            FlexRibbonPanel pVisibleRibbonPanel   = MainRibbonMenu.VisibleSubPanel;
            // A visible sub-panel counts toward the height only when the ribbon is pinned, the
            // sub-panel belongs to this panel and it is not animating. These are the cases in
            // which ArrangeOverride moves the stack down for it.
            if (pVisibleRibbonPanel == null || !MainRibbonMenu.Pinned || pVisibleRibbonPanel.Parent != this || pVisibleRibbonPanel.IsAnimating)
                return 0;

            return pVisibleRibbonPanel.MeasureSize().Height;
        }

        //
        // 计算要停靠的toolbar的位置
        //
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            // Returns the top, in MDI-frame coordinates, of the first toolstrip under the mouse.
            // If no strip is under the mouse it returns the top of the parent document's client
            // area; that fallback needs a FlexDocument parent.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nVirtualToolStripCount; ++i)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                if (pVirtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                {
                    Point ptTopLeftPoint = pVirtualToolStrip.BoundsAtMDIFrame.TopLeft;
                    return ptTopLeftPoint.Y;
                }
            }

            FlexDocument flxDocumentParent = Parent as FlexDocument;
            Rect rcClientArea              = flxDocumentParent.BoundsExcludeAllMarginsAtMDIFrame;

            return  rcClientArea.Top;
        }

        /// <summary>
        ///  计算toolbar插入位置
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            // Looks for the first strip that reports an insert index at the mouse position, and
            // returns false if there is none. On a hit, the upper third of the strip means
            // inserting before all of its toolbars.
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            for (int i = 0; i < nVirtualToolStripCount; ++i)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];

                if (pVirtualToolStrip.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = pVirtualToolStrip;
                    Rect rcHitVirtualToolStripBounds = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double nHitVirtualToolStripTop = rcHitVirtualToolStripBounds.Top;
                    double nHitVirtualToolStripHeight = rcHitVirtualToolStripBounds.Height;

                    // Example: for a strip with top 100 and height 30 the threshold is 110. At
                    // mouse y 105 the result is INSERT_FRONT with index 0; at y 120 it is INSERT
                    // with the index the strip reported.
                    if (ptMousePosAtMDIFrame.Y < (nHitVirtualToolStripTop + nHitVirtualToolStripHeight / 3))
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0;
                    }
                    else
                    {
                        nInsertPos = ToolBarInsertPos.INSERT;
                    }
                    return true;
                }
            }
            return false;
        }

        //
        // 获取虚拟容器集合
        //
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            // Appends this panel's strips to the caller's list in reverse order, last strip first.
            // The list is not cleared first.
            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            for (int i = nVirtualToolStripCount - 1; i >= 0; --i)
            {
                VirtualToolStrip pVirtualToolStrip = m_lsVirtualToolStrips[i];
                lsVirtualToolStrips.Add(pVirtualToolStrip);
            }
        }

        //
        // 富分恢复选择中的文档拥有的toolbars、menu和ribbonmenu
        //
        internal void RestoreSelectedPageOwnedAccessories(FlexDocument selectedPage)
        {
            // Moves a tab sheet's main menu and ribbon onto the selected page's caption. It then
            // sends back every toolstrip that this caption holds but that was not first placed on
            // its document.
            if (ParentDocument == null)
                return;

            FlexDocument parentDoc = ParentDocument;
            // Sets the flag on the target page's caption. Assigning the menus there adds them as
            // children, and without the flag that page's OnVisualChildrenChanged would offer them
            // back to the tab sheet.
            if (selectedPage != null)
                selectedPage.CaptionPanel.DuringRestoreSelectedPageOwnedAccessories = true;

            if (selectedPage != null && parentDoc is FlexDocumentTabSheet)
            {
                FlexDocumentTabSheet docTabSheet = parentDoc as FlexDocumentTabSheet;
                FlexMenu menu = docTabSheet.MainMenu;
                // The sheet's menu is cleared before the page takes it over, so the menu has only
                // one owner at a time.
                docTabSheet.MainMenu = null;
                if (menu != null)
                {
                    // The MainMenu setter detaches the menu from wherever it is still attached and
                    // adds it to the page's caption.
                    selectedPage.CaptionPanel.MainMenu = menu;
                }
            }

            if (selectedPage != null && parentDoc is FlexDocumentTabSheet)
            {
                FlexDocumentTabSheet docTabSheet = parentDoc as FlexDocumentTabSheet;
                FlexRibbonMenu ribbon = docTabSheet.MainRibbonMenu;
                // The ribbon menu moves from the sheet to the page the same way as the main menu.
                docTabSheet.MainRibbonMenu = null;
                if (ribbon != null)
                {
                    selectedPage.CaptionPanel.MainRibbonMenu = ribbon;
                }
            }

            // Strips are owned by the document whose ID matches their OriginalParentID; every
            // other strip is released below.
            long docID = parentDoc.ID;

            int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
            // Walks backward so that removing the current strip does not shift the strips not yet
            // visited.
            for (int i = nVirtualToolStripCount - 1; i >= 0; --i)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[i];
                if (virtualToolStrip.OriginalParentID != docID)
                {
                    m_lsVirtualToolStrips.Remove(virtualToolStrip);
                    // The strip has already left this panel's list when its toolbars are restored.
                    virtualToolStrip.RestoreAllToolBars();
                }
            }

            // Cleared at the end so that later child changes on the page hand menus to the sheet
            // as usual.
            if (selectedPage != null)
                selectedPage.CaptionPanel.DuringRestoreSelectedPageOwnedAccessories = false;
        }

        //
        // 保存 menu 设置
        //
        internal void SaveMenuSettings()
        {
            // Saves only when a main menu exists.
            if (MainMenu != null)
            {
                MainMenu.SaveSettings();
            }
        }

        //
        // 保存 ribbon menu 设置
        //
        internal void SaveRibbonMenuSettings()
        {
            // Saves only when a ribbon menu exists.
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.SaveSettings();
            }
        }

        //
        // 仅保存自身拥有的工具列设置
        //
        internal void SaveToolBarsSettings()
        {
            // Without a parent document the owner ID stays -1, so only strips whose
            // OriginalParentID is -1 are saved.
            long oldParentId = -1;
            if (ParentDocument != null)
            {
                FlexDocument parentDoc = ParentDocument;
                oldParentId = parentDoc.ID;
            }
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                // Strips borrowed from other documents are left for their own documents to save.
                if (virtualToolStrip.OriginalParentID == oldParentId)
                {
                    virtualToolStrip.SaveSettings();
                }
            }
        }

        //
        // 获取toolbar的Bounds
        //
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            // Predicts where a toolbar would sit if docked into the strip at
            // nVirtualToolStripIndex. If that strip has no bounds yet it uses a neighbouring
            // strip; after that come the toolbar's own bounds, and last the area just below this
            // panel.
            Size sizeToolBar = toolbar.MeasureSize(true, nDock);
            VirtualToolStrip virtualToolStrip;
            Rect rcVirtualToolStrip;

            // An index out of range, including -1, goes straight to the fallbacks further down.
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                virtualToolStrip  = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                rcVirtualToolStrip = virtualToolStrip.BoundsAtMDIFrame;
                if (rcVirtualToolStrip.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rcVirtualToolStrip = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rcVirtualToolStrip.IsEmpty)
                        {
                            // Uses the previous strip's position moved down by one toolbar height.
                            // Example: previous strip top 60 and toolbar height 26 give top 86.
                            return new Rect(rcVirtualToolStrip.Left, rcVirtualToolStrip.Top + sizeToolBar.Height, sizeToolBar.Width, sizeToolBar.Height);
                        }
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        // Used only when the index is 0: the next strip's top-left corner stands
                        // in for the empty strip.
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rcVirtualToolStrip = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rcVirtualToolStrip.IsEmpty)
                        {
                            return new Rect(rcVirtualToolStrip.Left, rcVirtualToolStrip.Top, sizeToolBar.Width, sizeToolBar.Height);
                        }
                    }
                }
                else
                {
                    // A strip that already has bounds gives its top-left corner, with the
                    // toolbar's own measured size.
                    return new Rect(rcVirtualToolStrip.Left, rcVirtualToolStrip.Top, sizeToolBar.Width, sizeToolBar.Height);
                }
            }

            Rect rcReturnRect = Rect.Empty;
            // A toolbar that is already a child uses its current bounds, if it has any.
            if (Children.Contains(toolbar))
            {
                rcReturnRect = toolbar.BoundsAtMDIFrame;
                if (!rcReturnRect.IsEmpty)
                    return rcReturnRect;
            }

            // Last resort: the toolbar is placed just below this panel's bottom edge, aligned with
            // its left edge.
            rcReturnRect = BoundsAtMDIFrame;
            return new Rect(rcReturnRect.Left, rcReturnRect.Bottom, sizeToolBar.Width, sizeToolBar.Height);
        }

        //
        // 重新设置children的zorder
        //
        internal override void ReorderZIndex(UIElement elementTop)
        {
            // 由于文档容器支持动态布局，因此必须将文档容器的 zorder 排布成层叠结构
            //           +------------------+
            //           |  ribbon          |
            //      +----+------------------+
            //      |    | text caption     | 
            //      |    |------------------|
            //      |    | tool bars        |
            //      |    |------------------|
            //      |    | main menu        |
            //      |    |------------------|
            //      |    |  expanded ribbon |  ribbonPanel.expanding = true;
            //      |    +------------------+
            //      | toolbarButtons        | toolbarButton.IsShowed
            //      +-----------------------+
            //      |   caption buttons     | HotKeyLabel
            //      -------------------------

            // Caption 的 zorder 排布原理如下：
            // 1. 所有的普通的element（text caption、menu、ribbon、toolbar）从低到高排布
            // 2. 在普通的element排布完之后，再排布ribbon expanding部分（zorder在普通的ribbon之上）
            // 3. 在排布expanding ribbon之后，再在普通部分和ribbon expanding部分中搜索有弹出效果的toolbarButton进行排布
            // 4. 在排布完toolbarButton之后，再排布popupmenu（zorder在toolbarbutton之上）
            // 接下来对 caption 元素的 zorder 进行重排

            // 1. 先对当前的children进行分类，区分出普通的元素和 expanding 状态的caption ribbon元素
            int nNormalZOrder = 0;
            // Z-indexes are handed out as a counter rising from 0 over several passes, so each
            // later pass draws above the earlier ones. The elementTop argument is not read here.
            int nNormalChildrenCount = Children.Count;
            FlexRibbonPanel expandingCaptionRibbon = null;
            FlexRibbonPanel denseCaptionRibbon = null;
            for (int i = 0; i < nNormalChildrenCount; ++i)
            {
                UIElement element = Children[i];
                // Only the last expanding and the last non-expanding ribbon panel in child order
                // are remembered; other ribbon panels keep whatever z-index they had.
                if (element is FlexRibbonPanel)
                {
                    FlexRibbonPanel ribbonPanel = element as FlexRibbonPanel;
                    if (ribbonPanel.Expanding)
                    {
                        expandingCaptionRibbon = ribbonPanel;
                    }
                    else
                    {
                        denseCaptionRibbon = ribbonPanel;
                    }
                }
                else if (element != null && element == m_TextPanel)
                {
                     // The text panel takes the lowest slot, 0, wherever it appears among the
                     // children.
                     Panel.SetZIndex(element, nNormalZOrder);
                    ++nNormalZOrder;
                }
            }

            // 2. 排布普通的toolbar等其他非expanding状态的ribbon
            for (int i = 0; i < nNormalChildrenCount; ++i)
            {
                UIElement element = Children[i];
                // Caption buttons, menus, the ribbon menu and toolstrips all fall into this pass,
                // in child order, so the buttons end up above the text panel.
                if (element != null && !(element is FlexRibbonPanel) && !(element is HotKeyLabel) && element != m_TextPanel)
                {
                    Panel.SetZIndex(element, nNormalZOrder);
                    ++nNormalZOrder;
                }
            }

            // 3. 排布非 expanding 状态的caption dense ribbon
            if (denseCaptionRibbon != null)
            {
                // The non-expanding ribbon panel goes above all the ordinary children, since it
                // can overlap them when it is unpinned.
                Panel.SetZIndex(denseCaptionRibbon, nNormalZOrder);
                ++nNormalZOrder;
            }

            // 4. 排布 expanding 状态的 caption ribbon
            if (expandingCaptionRibbon != null)
            {
                // The expanding ribbon panel goes above the non-expanding one.
                Panel.SetZIndex(expandingCaptionRibbon, nNormalZOrder);
                ++nNormalZOrder;
            }

            // 5. 排布popupmenu
            for (int i = 0; i < nNormalChildrenCount; ++i)
            {
                // HotKeyLabel children are given the highest slots, above both ribbon panels.
                UIElement element = Children[i];
                if (element != null && element is HotKeyLabel)
                {
                    Panel.SetZIndex(element, nNormalZOrder);
                    ++nNormalZOrder;
                }
            }
        }
        #region 主菜单
        //
        // 主菜单
        //
        public FlexMenu MainMenu
        {
            get { return m_MainMenu; }
            set
            {
                // Returns early when the same menu is already this panel's child. This also ends
                // the second assignment that OnVisualChildrenChanged makes after Children.Add
                // below.
                if ( ReferenceEquals( m_MainMenu, value) && m_MainMenu != null && m_MainMenu.Parent == this)
                {
                    return;
                }

                if (m_MainMenu != null && m_MainMenu.Parent != null)
                {
                    // The previous menu is detached from whatever parent it has, which need not be
                    // this panel.
                    TallaTorUtil.DisConnectFromParent(m_MainMenu);
                }

                if (value != null && value.Parent != null)
                {
                    // The incoming menu is taken off any other parent first, because WPF refuses
                    // to add an element that is still parented.
                    TallaTorUtil.DisConnectFromParent(value);
                }

                m_MainMenu = value;
                // Setting null just detaches the old menu and leaves nothing in its place.
                if (m_MainMenu != null && m_MainMenu.Parent == null)
                {
                    Children.Add(m_MainMenu);
                }
            }
        }
        #endregion

        #region 主RibbonMenu
        //
        // 主 RibbonMenu
        //
        public FlexRibbonMenu MainRibbonMenu
        {
            get { return m_MainRibbonMenu; }
            set
            {
                // Same guard as MainMenu, so the re-entry from OnVisualChildrenChanged does
                // nothing.
                if ( ReferenceEquals( m_MainRibbonMenu, value) && m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == this)
                {
                    return;
                }

                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent != null )
                {
                    // Detaches the old ribbon from whatever parent it has, which need not be this
                    // panel.
                    TallaTorUtil.DisConnectFromParent(m_MainRibbonMenu);
                }

                if (value != null && value.Parent != null)
                {
                    // The incoming ribbon must lose its current parent before it can be added
                    // here.
                    TallaTorUtil.DisConnectFromParent(value);
                }

                m_MainRibbonMenu = value;
                // Setting null just detaches the old ribbon and adds nothing.
                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == null)
                {
                    Children.Add(m_MainRibbonMenu);
                }
            }
        }
        #endregion

        #region menu items
        //
        // 增加 children
        //
        internal void AddMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            // A null or empty list changes nothing, and no menu is created for it.
            if (lsMenuItems == null || lsMenuItems.Count == 0)
            {
                return;
            }

            // Creates and shows a main menu on demand; the setter adds it to Children.
            if (MainMenu == null)
            {
                FlexMenu mainMenu = new FlexMenu();
                mainMenu.ShowMenu();
                MainMenu = mainMenu;
            }
            // DuringReloadItems brackets the batch so that ReloadItems runs once at the end rather
            // than per item.
            MainMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton toolButton in lsMenuItems)
            {
                // Items already in the menu are skipped, so adding a duplicate does nothing.
                if (!MainMenu.Items.Contains(toolButton))
                {
                    MainMenu.Items.Add(toolButton);
                }
            }
            MainMenu.DuringReloadItems = false;
            MainMenu.ReloadItems();
        }
        //
        // 移除 children
        //
        internal void RemoveMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            if (lsMenuItems == null || lsMenuItems.Count == 0)
            {
                return;
            }

            // There is nothing to remove without a main menu.
            if (MainMenu == null)
            {
                return;
            }

            // Tracks whether any item was actually removed, so the reload runs only if the menu
            // changed.
            bool bNeedReloadItems = false;
            MainMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton virtualToolButton in lsMenuItems)
            {
                if (MainMenu.Items.Contains(virtualToolButton))
                {
                    MainMenu.Items.Remove(virtualToolButton);
                    bNeedReloadItems = true;
                }
            }
            MainMenu.DuringReloadItems = false;

            // 重新排布虚拟容器, 不必刷新按钮矩形
            if (bNeedReloadItems)
            {
                MainMenu.ReloadItems();
            }
        }
        #endregion

        #region ribbon menu tabs
        //
        // 增加 menu children
        //
        internal void AddRibbonMenuTabs(List<FlexToolBarBaseButton> lsRibbonMenuTabs)
        {
            // A null or empty list changes nothing, and no ribbon is created for it.
            if (lsRibbonMenuTabs == null || lsRibbonMenuTabs.Count == 0)
            {
                return;
            }

            if (MainRibbonMenu == null)
            {
                // Creates and shows a ribbon menu on demand; the setter attaches it.
                FlexRibbonMenu mainMenu = new FlexRibbonMenu();
                mainMenu.ShowMenu();
                MainRibbonMenu = mainMenu;
            }
            MainRibbonMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton toolButton in lsRibbonMenuTabs)
            {
                // Tabs already present are skipped.
                if (!MainRibbonMenu.Items.Contains(toolButton))
                {
                    MainRibbonMenu.Items.Add(toolButton);
                }
            }
            MainRibbonMenu.DuringReloadItems = false;
            // ReloadItems runs once after the batch.
            MainRibbonMenu.ReloadItems();
        }
        //
        // 移除 menu children
        //
        internal void RemoveRibbonMenuTabs(List<FlexToolBarBaseButton> lsRibbonMenuTabs)
        {
            if (lsRibbonMenuTabs == null || lsRibbonMenuTabs.Count == 0)
            {
                return;
            }

            // There is nothing to remove without a ribbon menu.
            if (MainRibbonMenu == null)
            {
                return;
            }

            // The ribbon is reloaded only if at least one tab was actually removed.
            bool bNeedReloadItems = false;
            MainRibbonMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton virtualToolButton in lsRibbonMenuTabs)
            {
                if (MainRibbonMenu.Items.Contains(virtualToolButton))
                {
                    MainRibbonMenu.Items.Remove(virtualToolButton);
                    bNeedReloadItems = true;
                }
            }
            MainRibbonMenu.DuringReloadItems = false;

            // 重新排布虚拟容器, 不必刷新按钮矩形
            if (bNeedReloadItems)
            {
                MainRibbonMenu.ReloadItems();
            }
        }
        #endregion
        //
        // 停掉所有按钮的动画
        //
        internal void StopAllButtonAnimation()
        {
            // Stops the button animations of every toolbar, menu and ribbon child, and returns at
            // once when the panel has no children.
            if (Children.Count == 0)
                return;

            // Works on a copy of Children, so the loop is not disturbed if stopping an animation
            // changes the collection.
            UIElement[] uiElements = new UIElement[Children.Count];
            Children.CopyTo(uiElements, 0);
            foreach (UIElement uiElement in uiElements)
            {
                if (uiElement is FlexToolBar)
                {
                    FlexToolBar toolBar = uiElement as FlexToolBar;
                    toolBar.StopAllButtonAnimation();
                }
                else if (uiElement is FlexMenu)
                {
                    FlexMenu theMenu = uiElement as FlexMenu;
                    theMenu.StopAllButtonAnimation();
                }
                else if (uiElement is FlexRibbonMenu)
                {
                    FlexRibbonMenu ribbonMenu = uiElement as FlexRibbonMenu;
                    ribbonMenu.StopAllButtonAnimation();
                }
            }
            uiElements = null;
        }

        //
        // caption 的 Full View button
        //
        internal void UpdateFullView()
        {
            // Selects the restore button, the only button affected by full view.
            var theFullViewButtons = from button in m_lsMDICaptionButtons where button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE select button;
            if (theFullViewButtons.Count() > 0)
            {
                // In full view the restore button is detached from the caption.
                if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView)
                {
                    TallaTorUtil.DisConnectFromParent(theFullViewButtons.ElementAt(0));
                }
                else if (theFullViewButtons.ElementAt(0).Parent != this)
                {
                    // Outside full view the button is taken off any other parent and added back
                    // here. If it is already a child of this panel, nothing happens.
                    TallaTorUtil.DisConnectFromParent(theFullViewButtons.ElementAt(0));
                    Children.Add(theFullViewButtons.ElementAt(0));
                }
            }
        }

        //
        // 更新父容器
        //
        internal override bool Update()
        {
            // Recomputes the panel size from the document. Example: a document 800 wide with
            // border 4 gives width 792, and the height comes from MeasureSize. Needs m_Document to
            // be set.
            double nBorderThickness = m_Document.BorderThickness;
            double nWidth = m_Document.Width - nBorderThickness * 2;
            double nHeight = MeasureSize();
            // A NaN or negative height gives false and leaves the current size unchanged.
            if (Double.IsNaN(nHeight) || nHeight < 0)
            {
                return false;
            }

            // Sizes are reassigned only when they change by at least one unit, or while they are
            // still NaN. Only then is the document refreshed, which avoids layout churn from tiny
            // differences.
            if (Math.Abs(nWidth - Width) >= 1 
                || Math.Abs(nHeight - Height) >= 1
                || Double.IsNaN(Width)
                || Double.IsNaN(Height))
            {
                Width = nWidth;
                Height = nHeight;

                m_Document.Refresh();
            }

            // The panel itself is refreshed on every successful update, whether or not its size
            // changed.
            Refresh();

            // Clears ForceUpdate once the update has gone through.
            ForceUpdate = false;
            return true;
        }

        //
        // 更新父容器的Parent
        //
        internal override bool UpdateParent()
        {
            // Gives false when no document is set, skipping the base update.
            if (m_Document == null)
            {
                return false;
            }

            // The document is refreshed before the base parent update runs.
            m_Document.Refresh();
            return base.UpdateParent();
        }

        /// <summary>
        ///  容器的类型(虚拟容器、可拖拽虚拟容器、文档容器、富分)
        /// </summary>
        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            // Identifies this toolbar parent as a document caption for the toolbar docking code.
            get { return TOOLBAR_PARENT_TYPE.DOCUMENT; }
        }

        // 
        // 更新 caption 上的按钮状态
        //
        internal void UpdateDocumentState()
        {
            // bNotMaximized is true exactly when DocumentState is Maximized. In that case the
            // close, restore and minimize buttons are detached, and in every other state they are
            // attached again.
            bool bNotMaximized = DocumentState == WindowState.Maximized;

            /// close button
            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (theButton != null)
            {
                // SetParent(null) detaches the button and SetParent(this) attaches it again; each
                // call is made only when the current state differs.
                if (bNotMaximized)
                {
                    if (theButton.Parent != null)
                        theButton.SetParent(null);
                }
                else
                {
                    if (theButton.Parent == null)
                        theButton.SetParent(this);
                }
            }

            /// restore button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (theButton != null)
            {
                // In full view the restore button is left as it is, so that UpdateFullView alone
                // decides whether it is attached.
                if (TallaTorDockingManager.Settings == null || !TallaTorDockingManager.Settings.FullView)
                {
                    if (bNotMaximized)
                    {
                        if (theButton.Parent != null)
                            theButton.SetParent(null);
                    }
                    else
                    {
                        if (theButton.Parent == null)
                            theButton.SetParent(this);
                    }
                }
            }

            /// minimize button
            theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (theButton != null)
            {
                if (bNotMaximized)
                {
                    if (theButton.Parent != null)
                        theButton.SetParent(null);
                }
                else
                {
                    if (theButton.Parent == null)
                        theButton.SetParent(this);
                }
            }

            /// caption text
            if (m_TextPanel != null)
            {
                // A maximized document that is not a tab sheet drops its text panel. Tab sheets
                // keep it because their tabs live there.
                if ( (bNotMaximized && DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET) )
                {
                    if (m_TextPanel.Parent != null)
                        TallaTorUtil.DisConnectFromParent(m_TextPanel);
                }
                else if (m_TextPanel.Parent == null)
                {
                    Children.Add(m_TextPanel);
                }
            }
        }

        //
        // 更新 dropdown button
        //
        internal void UpdateDropDownButton()
        {
            // The drop-down button exists only on tab sheets, so other styles return at once.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                return;

            // Attaches the button when the parent tab sheet asks for it and detaches it otherwise.
            bool bShowDropDown = ShowDropDownButton;
            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (bShowDropDown)
            {
                if (theButton != null)
                    theButton.SetParent(this);
            }
            else if (theButton != null)
            {
                theButton.SetParent(null);
            }
        }

        //
        // 更新 group button
        //
        internal void UpdateGroupButton()
        {
            // The group button exists only on tab sheets, so other styles return at once.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
                return;

            MDICaptionButton theButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_GROUP);
            // The group button is shown only while more than one document tab sheet exists.
            if (TallaTorDockingManager.GetDocumentTabSheetCount() > 1)
            {
                if (theButton != null)
                    theButton.SetParent(this);
            }
            else if (theButton != null)
            {
                theButton.SetParent(null);
            }
        }

        /// <summary>
        /// Gives the text panel even while it is detached, or null before OnInitialized has created
        /// it.
        /// </summary>
        internal DocumentCaptionTextPanel TextPanel
        {
            get
            {
                return m_TextPanel;
            }
        }

        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            // Does nothing without a document or document settings.
            if (m_Document == null || m_Document.DocumentSettings == null)
                return;

            // Copies the stored historical IDs into a list, runs them through the base-class
            // update with this document's ID, and stores the result back.
            List<long> vidList = m_Document.DocumentSettings.HistVIDs_T.ToList();
            m_Document.DocumentSettings.HistVIDs_T = UpdateHistoricalVirtualToolStripsID(vidList, m_Document.ID);
        }

        /// <summary>
        /// caption 的停靠位置
        /// </summary>
        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            // Gives the document's dock side, or the base value when no document is set.
            get
            {
                if( m_Document == null)
                {
                    return base.FlexDockOfParent;
                }
                return m_Document.FlexDock;
            }
        }

        /// <summary>
        /// 获取或设置 during restore selected page owned accessories
        /// </summary>
        protected bool DuringRestoreSelectedPageOwnedAccessories
        {
            // Only RestoreSelectedPageOwnedAccessories sets this, on the selected page's caption;
            // OnVisualChildrenChanged reads it.
            get { return m_bDuringRestoreSelectedPageOwnedAccessories; }
            set
            {
                m_bDuringRestoreSelectedPageOwnedAccessories = value;
            }
        }
    }
}
