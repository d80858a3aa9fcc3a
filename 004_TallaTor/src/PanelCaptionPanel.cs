/*
 * Lays out and hit-tests the caption strip of a FlexPanel: a text row one system caption high on
 * top, then a ribbon menu with its visible ribbon panel, a main menu and a stack of virtual tool
 * strips, with close and pin buttons over the top right corner. MeasureSize adds up those row
 * heights, and Update uses that total to resize the strip and refresh the owning panel.
 * MeasureOverride gives children explicit widths and heights, and ArrangeOverride then stacks them
 * top to bottom with a running y offset. The MainMenu and MainRibbonMenu setters detach an element
 * from its earlier parent before adding it here, and RestoreSelectedPageOwnedAccessories moves a
 * tab sheet's menus to its selected page while a flag mutes OnVisualChildrenChanged. Hit tests let
 * toolbars, menus and the ribbon claim a point before the caption buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Caption strip of a FlexPanel: a title text row of system caption height, then ribbon tabs,
    /// the visible ribbon panel, the main menu and toolbar rows stacked downward, with close and
    /// pin buttons at the top right.
    /// </summary>
    class PanelCaptionPanel : SidePanel
    {
        /// <summary>
        /// Docks the strip to the top of its parent and makes it focusable; the static constructor
        /// also makes focusable the type's default.
        /// </summary>
        public PanelCaptionPanel()
        {
            Focusable = true;
            IsEnabled = true;
            FlexDock = FLEX_DOCKING_ALIGN.TOP;
        }

        /// <summary>
        /// Points default style lookup at this type, so a theme style keyed by PanelCaptionPanel
        /// applies instead of the base class style, and sets the Focusable default to true.
        /// </summary>
        static PanelCaptionPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelCaptionPanel), new FrameworkPropertyMetadata(typeof(PanelCaptionPanel)));

            UIElement.FocusableProperty.OverrideMetadata(typeof(PanelCaptionPanel), new UIPropertyMetadata(true));
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Creates and adds the caption text panel, guarded so a repeated initialization neither
        /// builds a second panel nor adds it twice. The caption buttons are then created before the
        /// base initialization runs.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (m_TextPanel == null)
            {
                m_TextPanel = new PanelCaptionTextPanel();
            }

            if (!this.Children.Contains(m_TextPanel))
            {
                this.Children.Add(m_TextPanel);
            }

            CreateCaptionButtons();

            base.OnInitialized(e);
        }
 
        /// <summary>
        /// A FlexMenu or FlexRibbonMenu that becomes a visual child is stored as this caption's
        /// main menu or ribbon menu. If the owner is a tab page and is the selected tab of its tab
        /// sheet, the tab sheet's AddMenuFrom or AddRibbonMenuFrom is called with that page. None
        /// of this runs while RestoreSelectedPageOwnedAccessories has raised the flag on this
        /// caption.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (!DuringRestoreSelectedPageOwnedAccessories)
            {
                // 主Menu变化了
                if (visualAdded is FlexMenu)
                {
                    MainMenu = visualAdded as FlexMenu;
                    if (ParentPanel != null)
                    {
                        FlexPanel parentPanel = ParentPanel;
                        if (parentPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                        {
                            FlexPanelTabSheet tabsheetParent = TallaTorDockingManager.GetParentPanelTabSheet(parentPanel);
                            if (tabsheetParent != null && tabsheetParent.SelectedTab == parentPanel)
                            {
                                tabsheetParent.AddMenuFrom(parentPanel);
                            }
                        }
                    }
                }
                else if (visualAdded is FlexRibbonMenu)
                {
                    MainRibbonMenu = visualAdded as FlexRibbonMenu;
                    // 这里只处理活动的tabsheet里的菜单，也就是添加而已
                    if (ParentPanel != null)
                    {
                        FlexPanel parentPanel = ParentPanel;
                        if (parentPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                        {
                            FlexPanelTabSheet tabsheetParent = TallaTorDockingManager.GetParentPanelTabSheet(parentPanel);
                            if (tabsheetParent != null && tabsheetParent.SelectedTab == parentPanel)
                            {
                                tabsheetParent.AddRibbonMenuFrom(parentPanel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the stored owner after any change of visual parent; ParentPanel is the field
        /// set through its property, not the visual parent itself.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // 先刷新Caption，Caption的尺寸是可以影响Tab页的尺寸的
            if (ParentPanel != null)
            {
                FlexPanel parentPanel = ParentPanel;
                parentPanel.Refresh();
            }
        }

        /// <summary>
        /// Paints the background only below the caption text row, leaving the top band of
        /// SystemInformation.CaptionHeight to the text panel. With a caption height of 23 and a
        /// strip height of 80, the filled rectangle starts at y 23 and is 57 tall.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn while the strip has no logical parent.
            if (Parent == null)
            {
                return;
            }

            double absoluteCaptionHeight = SystemInformation.CaptionHeight;

            // A strip no taller than the caption row has no area below the text to fill.
            if (this.Height <= absoluteCaptionHeight)
            {
                return;
            }

            Rect rcBackground = new Rect(0, absoluteCaptionHeight, this.Width, this.Height - absoluteCaptionHeight);
            drawingContext.DrawRectangle(this.Background, null, rcBackground);
        }

        /// <summary>
        /// Runs once: a non-empty button list means the buttons exist already. The close button
        /// is always added as a child, while the pin button is only kept in the list and
        /// UpdatePinButton decides whether it is shown.
        /// </summary>
        protected virtual void CreateCaptionButtons()
        {
            if (m_lsMDICaptionButtons.Count > 0)
            {
                return;
            }

            MDICaptionButton buttonMinimize = new MDICaptionButton(m_ParentPanel, CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            m_lsMDICaptionButtons.Add(buttonMinimize);
            this.Children.Add(buttonMinimize);

            MDICaptionButton buttonPin = new MDICaptionButton(m_ParentPanel, CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);
            m_lsMDICaptionButtons.Add(buttonPin);

            UpdatePinButton();
        }

        /// <summary>
        /// Linear search over the button list; returns null when no button has that ID, and every
        /// caller in this class checks for null before use.
        /// </summary>
        internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            MDICaptionButton retButton = m_lsMDICaptionButtons.Find(delegate(MDICaptionButton foundButton)
            {
                return foundButton.ButtonID == nButtonID;
            });

            return retButton;
        }

        /// <summary>
        /// Redraws one caption button; does nothing while the strip is detached or when the ID is
        /// not in the list.
        /// </summary>
        internal void InvalidateCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            if (this.Parent == null)
            {
                return;
            }

            MDICaptionButton button = GetCaptionButton(nButtonID);
            if (button == null)
            {
                return;
            }

            button.Refresh();
        }

        /// <summary>
        /// Refreshes the text panel and then the strip, but only when both are attached and the
        /// text panel has explicit Width and Height. MeasureOverride assigns those, so before the
        /// first measure they are NaN and the call does nothing.
        /// </summary>
        internal void InvalidateCaptionArea()
        {
            if (this.Parent == null)
            {
                return;
            }

            if (m_TextPanel == null || m_TextPanel.Parent == null)
            {
                return;
            }

            if (double.IsNaN(m_TextPanel.Width) || double.IsNaN(m_TextPanel.Height))
            {
                return;
            }

            m_TextPanel.Refresh();
            Refresh();
        }

        /// <summary>
        /// Returns the first button in list order that contains the point, close before pin;
        /// nHitButtonID is reset to CAPTION_BUTTON_NONE before the search.
        /// </summary>
        internal bool HitTestCaptionButtons(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.HitTest(ptMousePosAtMDIFrame))
                {
                    nHitButtonID = button.ButtonID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Predicts the strip's total height as the caption row plus the tool strip, menu, ribbon
        /// tab and pinned ribbon panel heights, where each helper returns 0 for a part that is
        /// absent or hosted in a container previewer. With a caption of 23, one tool strip of 26, a
        /// menu of 22 and no ribbon, the result is 71.
        /// </summary>
        internal double MeasureSize()
        {
            double height = SystemInformation.CaptionHeight;

            double toolbarAreaHeight = GetToolBarAreaHeight();
            double menuAreaHeight = GetMenuAreaHeight();
            double ribbonMenuAreaHeight = GetRibbonMenuAreaHeight();
            double ribbonPanelAreaHeight = GetRibbonPanelAreaHeight();

            height += toolbarAreaHeight + menuAreaHeight + ribbonMenuAreaHeight + ribbonPanelAreaHeight;

            return height;
        }

        /// <summary>
        /// Sets explicit sizes on children before the base measure runs, so the base panel measures
        /// fixed Width and Height values. The button size is the medium caption button size with 3
        /// taken off its height, the same value ArrangeOverride uses.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // 这个Size是用来计算Button的横向坐标的。
            Size size = SystemInformation.MediumCaptionButtonSize;
            size.Height -= 3;

            MDICaptionButton buttonMinimize = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (buttonMinimize != null)
            {
                buttonMinimize.InvalidateMeasure();
                // The close button is one and a half buttons wide, while the pin button has the
                // normal width.
                buttonMinimize.Width = size.Width * 1.5;
                buttonMinimize.Height = size.Height;
                buttonMinimize.Margin = new Thickness(0);
            }

            MDICaptionButton buttonPin = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);
            // The pin button is sized only while docked, the same condition under which
            // UpdatePinButton adds it as a child.
            if (buttonPin != null && IsDocked)
            {
                buttonPin.InvalidateMeasure();
                buttonPin.Width = size.Width;
                buttonPin.Height = size.Height;
                buttonPin.Margin = new Thickness(0);
            }

            if (m_TextPanel != null)
            {
                m_TextPanel.InvalidateMeasure();
                m_TextPanel.Width = this.Width;
                // The text row always spans the strip and is exactly one system caption high,
                // matching the band OnRender leaves unpainted.
                m_TextPanel.Height = SystemInformation.CaptionHeight;
                m_TextPanel.Margin = new Thickness(0);
            }

            // Ribbon tabs are sized only when the ribbon is not inside a container previewer. An
            // empty measured size keeps the previous Width and Height, but the margin is still
            // reset.
            if (MainRibbonMenu != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                Size sizeRibbonTabs = MainRibbonMenu.MeasureSize();
                if (!sizeRibbonTabs.IsEmpty)
                {
                    double width = this.Width;
                    MainRibbonMenu.InvalidateMeasure();
                    MainRibbonMenu.Width = width;
                    MainRibbonMenu.Height = sizeRibbonTabs.Height;
                }
                MainRibbonMenu.Margin = new Thickness(0);

                FlexRibbonPanel ribbonPanel = MainRibbonMenu.VisibleSubPanel;
                // The visible ribbon panel is sized only while this strip is its logical parent.
                if (ribbonPanel != null && ribbonPanel.Parent == this)
                {
                    Size sizeRibbonPanel = ribbonPanel.MeasureSize();
                    if (!sizeRibbonPanel.IsEmpty)
                    {
                        ribbonPanel.InvalidateMeasure();
                        // A pinned ribbon panel spans the whole strip, and an unpinned one keeps
                        // its measured width capped at the strip width. With a strip width of 600,
                        // an unpinned panel measuring 800 gets 600 and one measuring 400 keeps
                        // 400.
                        ribbonPanel.Width = MainRibbonMenu.Pinned ? this.Width : Math.Min(this.Width, sizeRibbonPanel.Width);
                        ribbonPanel.Height = sizeRibbonPanel.Height;
                    }
                }
            }

            // The menu is capped at the strip width but not stretched to it, unlike the ribbon
            // tabs, and it is sized only while it is a child here.
            if (MainMenu != null && MainMenu.Parent == this && !MainMenu.InsideContainerPreviewer)
            {
                Size sizeMenu = MainMenu.MeasureSize();

                if (!sizeMenu.IsEmpty)
                {
                    MainMenu.InvalidateMeasure();
                    MainMenu.Width = Math.Min(sizeMenu.Width, this.Width);
                    MainMenu.Height = sizeMenu.Height;
                }

                MainMenu.Margin = new Thickness(0);
            }

            // Null entries and tool strips attached elsewhere are skipped. Each attached strip
            // spans the strip width at its own measured height.
            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip == null || virtualToolStrip.Parent != this)
                {
                    continue;
                }

                double height = virtualToolStrip.MeasureHeight();

                virtualToolStrip.Width = this.Width; // measure width
                virtualToolStrip.Height = height; // measure height
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Buttons are laid out from the right edge leftward, close at the far right and pin
            // to its left, each shifted 3 up to sit against the top edge.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            Size size = SystemInformation.MediumCaptionButtonSize;
            size.Height -= 3; // 目的是CaptionButton能贴住顶边

            // parentPanelWidth starts at the right edge and shrinks by each placed button's width,
            // which gives the next button's left edge. With a width of 300, a 54-wide close button
            // sits at x 246, and a 36-wide pin button then sits at x 210.
            double parentPanelWidth = this.Width;

            MDICaptionButton buttonMinimize = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            // A button that is not a child, such as the pin button while the owner floats, takes
            // no room.
            if (buttonMinimize != null && buttonMinimize.Parent != null)
            {
                parentPanelWidth -= buttonMinimize.Width;

                Rect rcMinimize = new Rect(parentPanelWidth, -3,
                    buttonMinimize.Width, buttonMinimize.Height);
                buttonMinimize.Arrange(rcMinimize);
            }

            MDICaptionButton buttonPin = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);
            if (buttonPin != null && buttonPin.Parent != null)
            {
                parentPanelWidth -= buttonPin.Width;

                Rect rcPin = new Rect(parentPanelWidth, -3,
                    buttonPin.Width, buttonPin.Height);
                buttonPin.Arrange(rcPin);
            }

            if (m_TextPanel != null && m_TextPanel.Parent != null)
            {
                m_TextPanel.Arrange(new Rect(0, 0, this.Width, SystemInformation.CaptionHeight));
            }

            // y is the running top edge of the stacked rows, and each placed row moves it down by
            // its height. The order of the blocks below therefore sets the vertical order: ribbon
            // tabs, ribbon panel, menu, tool strips.
            double y = m_TextPanel.Height;

            if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                MainRibbonMenu.Arrange(new Rect(0, y, MainRibbonMenu.Width, MainRibbonMenu.Height));

                FlexRibbonMenuTab selectedTab = MainRibbonMenu.SelectedTab;
                if (selectedTab != null && selectedTab.Decorator != null)
                {
                    selectedTab.Decorator.Update();
                }

                y += MainRibbonMenu.Height;

                // Every ribbon panel child is placed directly under the tabs, but y moves past it
                // only when the ribbon is pinned and the panel is not animating. An unpinned or
                // animating panel therefore overlaps the rows below it, and ReorderZIndex layers
                // ribbon panels above those rows.
                foreach (UIElement child in this.Children)
                {
                    if (child == null || !(child is FlexRibbonPanel))
                    {
                        continue;
                    }

                    FlexRibbonPanel ribbonPanel = child as FlexRibbonPanel;
                    if (ribbonPanel == null || ribbonPanel.Parent != this)
                    {
                        continue;
                    }

                    ribbonPanel.SetBounds(new Rect(0, y, ribbonPanel.Width, ribbonPanel.Height));
                    if (MainRibbonMenu.Pinned && !ribbonPanel.IsAnimating)
                    {
                        y += ribbonPanel.Height;
                    }
                }
            }

            if (MainMenu != null && MainMenu.Parent != null && !MainMenu.InsideContainerPreviewer)
            {
                MainMenu.Arrange(new Rect(0, y, MainMenu.Width, MainMenu.Height));
                y += MainMenu.Height;
            }

            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip == null || virtualToolStrip.Parent != this)
                {
                    continue;
                }

                // A strip that is translating runs its animation step instead of receiving new
                // bounds, but its height still advances y.
                if (virtualToolStrip.IsTranslating)
                {
                    // 不能重入

                    virtualToolStrip.AnimatedVirtualToolStrip();
                }
                else
                {
                    Rect rc = new Rect(0, y, virtualToolStrip.Width, virtualToolStrip.Height);
                    virtualToolStrip.Bounds = rc;
                }

                y += virtualToolStrip.Height; // 顺序问题必须放在这里
            }

            // Z order is recomputed after each arrange, so children added since the last pass and
            // changed ribbon panel states get their layer.
            ReorderZIndex(null);

            return finalSize;
        }

        /// <summary>
        /// Maps each FlexToolBar child to its virtual tool strip through VirtualID and tests the
        /// strip's bounds rather than the toolbar's, so the whole strip row counts as toolbar area.
        /// </summary>
        internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement child in this.Children)
            {
                if (child == null || !(child is FlexToolBar))
                {
                    continue;
                }

                FlexToolBar toolbar = child as FlexToolBar;
                VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(toolbar.VirtualID);

                if (virtualToolStrip != null && virtualToolStrip.HitTest(ptMousePosAtMDIFrame))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// False when no main menu is set; otherwise the menu's own hit test decides.
        /// </summary>
        internal bool HitTestMenu(Point ptMousePosAtMDIFrame)
        {
            if (MainMenu == null)
            {
                return false;
            }

            return MainMenu.HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Tests each ribbon menu child and also its visible sub panel, which sits below the tabs
        /// and is outside their bounds.
        /// </summary>
        protected bool HitTestRibbonMenu(Point ptMousePosAtMDIFrame)
        {
            foreach (UIElement child in this.Children)
            {
                if (child == null || !(child is FlexRibbonMenu))
                {
                    continue;
                }

                FlexRibbonMenu ribbonMenu = child as FlexRibbonMenu;
                if (ribbonMenu.HitTest(ptMousePosAtMDIFrame))
                {
                    return true;
                }

                FlexRibbonPanel ribbonPanel = ribbonMenu.VisibleSubPanel;
                if (ribbonPanel != null && ribbonPanel.Parent != null && ribbonPanel.HitTest(ptMousePosAtMDIFrame))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A point over a toolbar, the menu or the ribbon returns false so those controls keep the
        /// mouse. Otherwise a caption button hit sets nHitButtonID and returns true, and a miss
        /// falls back to the base hit test with CAPTION_BUTTON_NONE.
        /// </summary>
        public bool HitTest(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            if (this.Parent == null)
            {
                return false;
            }

            if (HitTestToolBar(ptMousePosAtMDIFrame)
                || HitTestMenu(ptMousePosAtMDIFrame)
                || HitTestRibbonMenu(ptMousePosAtMDIFrame))
            {
                return false;
            }

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                if (button.HitTest(ptMousePosAtMDIFrame))
                {
                    nHitButtonID = button.ButtonID;
                    return true;
                }
            }

            nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            // After no button matched, the single-argument HitTest decides whether the point lies
            // on the strip itself.
            return HitTest(ptMousePosAtMDIFrame);
        }

        internal bool HitTestCaptionTextPanel(System.Windows.Input.MouseEventArgs e)
        {
            if (m_TextPanel == null)
            {
                return false;
            }

            return m_TextPanel.HitTestCaptionTextPanel(e);
        }
        
        /// <summary>
        /// False unless the logical parent is a FlexPanel; in that case the parent's IsDocked
        /// decides.
        /// </summary>
        internal bool IsDocked
        {
            get
            {
                if (this.Parent == null || !(this.Parent is FlexPanel))
                {
                    return false;
                }

                FlexPanel parnetPanel = this.Parent as FlexPanel;
                return parnetPanel.IsDocked();
            }
        }

        /// <summary>
        /// Reads from the logical Parent rather than the stored ParentPanel, so it returns null
        /// whenever the strip is not directly inside a FlexPanel.
        /// </summary>
        public virtual System.Windows.Media.ImageSource Icon
        {
            get
            {
                if (this.Parent == null || !(this.Parent is FlexPanel))
                {
                    return null;
                }

                FlexPanel parentPanel = this.Parent as FlexPanel;
                return parentPanel.Icon;
            }
        }

        /// <summary>
        /// Empty string whenever the logical parent is not a FlexPanel.
        /// </summary>
        internal string Title
        {
            get
            {
                if (this.Parent == null || !(this.Parent is FlexPanel))
                {
                    return string.Empty;
                }

                FlexPanel parentPanel = this.Parent as FlexPanel;
                return parentPanel.Title;
            }
        }

        /// <summary>
        /// Setting the owner also copies it into Tag, so Tag and the field refer to the same panel.
        /// </summary>
        internal FlexPanel ParentPanel
        {
            get
            {
                return m_ParentPanel;
            }

            set
            {
                m_ParentPanel = value;
                this.Tag = m_ParentPanel;
            }
        }

        /// <summary>
        /// Reads m_ParentPanel directly, so ParentPanel must be set before this is used.
        /// </summary>
        protected override long ParentID
        {
            get
            {
                return m_ParentPanel.ID;
            }
        }

        /// <summary>
        /// False whenever the logical parent is not a FlexPanel; otherwise reports that panel's
        /// focus.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                if (this.Parent == null || !(this.Parent is FlexPanel))
                {
                    return false;
                }

                FlexPanel parentPanel = this.Parent as FlexPanel;
                return parentPanel.IsFocused;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.Browsable(false)]
        internal FLEX_PANELSTYLE PanelStyle
        {
            // Falls back to FLEX_PANEL_REGULAR whenever the logical parent is not a FlexPanel.
            get
            {
                if (this.Parent == null || !(this.Parent is FlexPanel))
                {
                    return FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;
                }

                FlexPanel parentPanel = this.Parent as FlexPanel;
                return parentPanel.PanelStyle;
            }
        }

        /// <summary>
        /// Skipped until the strip has explicit Width and Height values, which Update assigns.
        /// </summary>
        internal void RefreshCaptionButtons()
        {
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
            {
                return;
            }

            foreach (MDICaptionButton button in m_lsMDICaptionButtons)
            {
                button.Refresh();
            }
        }

        /// <summary>
        /// Adds up the measured tool strip heights. A strip that holds exactly one toolbar that is
        /// animating adds nothing, while strips with several toolbars are counted in every case.
        /// </summary>
        protected virtual double GetToolBarAreaHeight()
        {
            double height = 0.0;

            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip.GetToolBarsCount() == 1 && virtualToolStrip.GetToolBar(0).IsAnimating)
                {
                    continue; // 正在被拖动，从Caption飞出去
                }

                double h = virtualToolStrip.MeasureHeight();
                height += h;
            }

            return height;
        }

        protected virtual double GetMenuAreaHeight()
        {
            if (MainMenu == null || MainMenu.InsideContainerPreviewer)
            {
                return 0;
            }

            return MainMenu.MeasureSize().Height;
        }

        /// <summary>
        /// Height of the ribbon tab row only; the panel beneath it is counted by
        /// GetRibbonPanelAreaHeight.
        /// </summary>
        protected virtual double GetRibbonMenuAreaHeight()
        {
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer)
            {
                return 0;
            }

            return MainRibbonMenu.MeasureSize().Height;
        }

        /// <summary>
        /// Counts the visible ribbon panel only when the ribbon is pinned and the panel is parented
        /// here and not animating. These are the same conditions under which ArrangeOverride moves
        /// y past the panel, so the measured total matches the arranged stack.
        /// </summary>
        protected virtual double GetRibbonPanelAreaHeight()
        {
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer)
            {
                return 0;
            }

            FlexRibbonPanel firstPanel = MainRibbonMenu.VisibleSubPanel;
            if (firstPanel == null || !MainRibbonMenu.Pinned || firstPanel.Parent != this || firstPanel.IsAnimating)
            {
                return 0;
            }

            return firstPanel.MeasureSize().Height;
        }

        /// <summary>
        /// Assigns rising ZIndex values in five layers: the caption text panel, then the other
        /// children in child order except ribbon panels and hot key labels, then the collapsed
        /// ribbon panel, then the expanding one, then hot key labels on top. The first loop records
        /// the last ribbon panel in each state. With children text, close, menu, a collapsed ribbon
        /// panel and two labels, the values are 0, 1, 2, 3, 4 and 5.
        /// </summary>
        internal override void ReorderZIndex(UIElement elementTop)
        {
            int i = 0;
            int nZIndex = 0;
            FlexRibbonPanel ribbonExpanded_z = null;
            FlexRibbonPanel ribbonCollapsed_z = null;

            for (i = 0; i < this.Children.Count; i++)
            {
                UIElement child = this.Children[i];
                if (Children[i] is FlexRibbonPanel)
                {
                    FlexRibbonPanel ribbonPanel = child as FlexRibbonPanel;
                    if (ribbonPanel.Expanding)
                    {
                        ribbonExpanded_z = ribbonPanel;
                    }
                    else
                    {
                        ribbonCollapsed_z = ribbonPanel;
                    }
                }

                else if (child != null && child == m_TextPanel)
                {
                    Panel.SetZIndex(child, nZIndex);
                    nZIndex++;
                }
            }

            for (i = 0; i < this.Children.Count; i++)// 作为Caption区域的子元素，一定让它们显示在标题文字的上面
            {
                UIElement child = this.Children[i];
                if (child != null && !(child is FlexRibbonPanel) && !(child is HotKeyLabel) && (child != m_TextPanel))
                {
                    Panel.SetZIndex(child, nZIndex);
                    nZIndex++;
                }
            }

            if (ribbonCollapsed_z != null) // 3rd group:总是已经隐藏了的Ribbon Panel
            {
                Panel.SetZIndex(ribbonCollapsed_z, nZIndex);
                nZIndex++;
            }

            if (ribbonExpanded_z != null) // 4th group:Expanding中的Ribbon Panel(其实和正常显示的没什么区别)
            {
                Panel.SetZIndex(ribbonExpanded_z, nZIndex);
                nZIndex++;
            }

            for (i = 0; i < this.Children.Count; i++)// 5th group:快捷提示
            {
                UIElement child = this.Children[i];
                if (child != null && child is HotKeyLabel)
                {
                    Panel.SetZIndex(child, nZIndex);
                    nZIndex++;
                }
            }
        }

        /// <summary>
        /// Returns the MDI-frame top of the first tool strip under the mouse. If no strip is hit,
        /// it returns the top of the owning panel's bounds excluding margins, which needs the
        /// logical parent to be a FlexPanel.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            int nCount = m_lsVirtualToolStrips.Count;

            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip targetVTS = m_lsVirtualToolStrips[i];
                if (targetVTS.HitTest(ptMousePosAtMDIFrame))
                {
                    Point pt = targetVTS.BoundsAtMDIFrame.TopLeft;
                    return pt.Y;
                }
            }

            FlexPanel flexPanel = this.Parent as FlexPanel;
            Rect panelRC = flexPanel.BoundsExcludeAllMarginsAtMDIFrame;
            return panelRC.Top;
        }
        
        /// <summary>
        /// Asks each tool strip in order whether the mouse gives an insert position, and the first
        /// that does becomes the hit strip. A point in the top third of that strip inserts in front
        /// of its first toolbar, and a lower point inserts at the index the strip reported. With a
        /// strip top of 100 and a height of 30, y 105 is below 110 and gives INSERT_FRONT, while y
        /// 115 gives INSERT.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos,
            ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            int nCount = m_lsVirtualToolStrips.Count;

            for (int i = 0; i < nCount; i++)
            {
                VirtualToolStrip targetVTS = m_lsVirtualToolStrips[i];
                if (targetVTS.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = targetVTS;

                    Rect rc = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double actualTop = rc.Top;
                    double measureHeight = rc.Height;
                    if (ptMousePosAtMDIFrame.Y < actualTop + measureHeight / 3)
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0; // 必定是VirtualToolStrip中的第1个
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

        /// <summary>
        /// When the owner is a FlexPanelTabSheet and a page is given, moves the tab sheet's main
        /// menu and ribbon menu onto that page's caption and clears the tab sheet's references. It
        /// then drops each tool strip whose original owner is not this caption's panel and restores
        /// its toolbars. The flag is raised on the selected page's caption, not this one, for the
        /// whole call.
        /// </summary>
        internal void RestoreSelectedPageOwnedAccessories(FlexPanel selectedPage)
        {
            if (ParentPanel == null)
            {
                return;
            }

            FlexPanel parentPanel = ParentPanel;

            if (selectedPage != null)
                selectedPage.CaptionPanel.DuringRestoreSelectedPageOwnedAccessories = true;

            if (selectedPage != null && parentPanel is FlexPanelTabSheet)
            {
                FlexPanelTabSheet tabSheetNew = parentPanel as FlexPanelTabSheet;
                FlexMenu menuTemp = tabSheetNew.MainMenu;
                // The tab sheet's reference is cleared even when it held no menu.
                tabSheetNew.MainMenu = null;
                if (menuTemp != null)
                {
                    selectedPage.CaptionPanel.MainMenu = menuTemp;
                }
            }

            if (selectedPage != null && parentPanel is FlexPanelTabSheet)
            {
                FlexPanelTabSheet tabSheetNew = parentPanel as FlexPanelTabSheet;
                FlexRibbonMenu ribbonMenuTemp = tabSheetNew.MainRibbonMenu;
                tabSheetNew.MainRibbonMenu = null;
                if (ribbonMenuTemp != null)
                {
                    selectedPage.CaptionPanel.MainRibbonMenu = ribbonMenuTemp;
                }
            }

            long parentID = parentPanel.ID;
            int nCount = m_lsVirtualToolStrips.Count;
            // Walks backward so that removing an entry does not shift the indices still to be
            // visited.
            for (int i = nCount - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip_s = m_lsVirtualToolStrips[i];
                if (virtualToolStrip_s.OriginalParentID != parentID)
                {
                    m_lsVirtualToolStrips.Remove(virtualToolStrip_s);
                    virtualToolStrip_s.RestoreAllToolBars();
                }
            }

            if (selectedPage != null)
                selectedPage.CaptionPanel.DuringRestoreSelectedPageOwnedAccessories = false;
        }

        protected bool DuringRestoreSelectedPageOwnedAccessories
        {
            get
            {
                return m_bDuringRestoreSelectedPageOwnedAccessories;
            }

            set
            {
                m_bDuringRestoreSelectedPageOwnedAccessories = value;
            }
        }

        /// <summary>
        /// Appends this caption's tool strips to the caller's list in reverse order, last strip
        /// first, without clearing the list.
        /// </summary>
        internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
        {
            int nCount = m_lsVirtualToolStrips.Count;
            for (int j = nCount - 1; j >= 0; j--)
            {
                VirtualToolStrip virtualToolStrip_s = m_lsVirtualToolStrips[j];

                lsVirtualToolStrips.Add(virtualToolStrip_s);
            }
        }
        
        /// <summary>
        /// Creates and shows a main menu on first use, then adds only the items not already
        /// present. DuringReloadItems is raised while the items are added, and ReloadItems is
        /// called once afterward.
        /// </summary>
        internal void AddMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            if (lsMenuItems == null || lsMenuItems.Count == 0)
            {
                return;
            }

            if (MainMenu == null)
            {
                FlexMenu menu = new FlexMenu();
                menu.ShowMenu();
                MainMenu = menu;
            }

            MainMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton temp in lsMenuItems)
            {
                if (!MainMenu.Items.Contains(temp)) // 按钮不能在两个不同的ToolBar里面重用
                {
                    MainMenu.Items.Add(temp);
                }
            }

            MainMenu.DuringReloadItems = false;

            MainMenu.ReloadItems();
        }

        /// <summary>
        /// Mirrors AddMenuItems, but does nothing without a main menu and reloads only when at
        /// least one item was actually removed.
        /// </summary>
        internal void RemoveMenuItems(List<FlexToolBarBaseButton> lsMenuItems)
        {
            if (lsMenuItems == null || lsMenuItems.Count == 0)
            {
                return;
            }

            if (MainMenu == null)
            {
                return;
            }

            bool bRemoved = false;
            MainMenu.DuringReloadItems = true;

            foreach (FlexToolBarBaseButton temp in lsMenuItems)
            {
                if (MainMenu.Items.Contains(temp)) // 按钮不能在两个不同的ToolBar里面重用
                {
                    MainMenu.Items.Remove(temp);
                    bRemoved = true;
                }
            }

            MainMenu.DuringReloadItems = false;

            if (bRemoved)
            {
                MainMenu.ReloadItems();
            }
        }

        internal void SaveMenuSettings()
        {
            if (MainMenu != null)
            {
                MainMenu.SaveSettings();
            }
        }

        internal void SaveRibbonMenuSettings()
        {
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.SaveSettings();
            }
        }

        /// <summary>
        /// Saves only the tool strips whose original owner is this caption's panel; without a
        /// ParentPanel, strips with the ID -1 are the ones matched.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            long parentID = -1;
            if (ParentPanel != null)
            {
                FlexPanel parentPanel = ParentPanel;

                parentID = parentPanel.ID;
            }

            foreach (VirtualToolStrip virtualToolStrip in m_lsVirtualToolStrips)
            {
                if (virtualToolStrip.OriginalParentID == parentID)
                {
                    virtualToolStrip.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Predicts, in MDI-frame coordinates, where a toolbar would sit in the tool strip at the
        /// given index, using the toolbar's measured size for that dock side. If that strip has no
        /// bounds yet, the previous strip's top plus one toolbar height is used, so a previous top
        /// of 40 and a height of 26 give 66. For index 0 the next strip's top is used instead.
        /// Failing those, and for an index out of range, the toolbar's own bounds are used if it is
        /// a child, else a rectangle just below this strip.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size measureSize = toolbar.MeasureSize(true, nDock);

            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect rc = virtualToolStrip.BoundsAtMDIFrame;
                if (rc.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        rc = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rc.IsEmpty)
                        {
                            Rect rcRet = new Rect(rc.Left, rc.Top + measureSize.Height, measureSize.Width, measureSize.Height);
                            return rcRet;
                        }
                    }
                    else if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                    {
                        virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        rc = virtualToolStrip.BoundsAtMDIFrame;
                        if (!rc.IsEmpty)
                        {
                            Rect rcRet = new Rect(rc.Left, rc.Top, measureSize.Width, measureSize.Height);
                            return rcRet;
                        }
                    }
                }
                else
                {
                    Rect rcRet = new Rect(rc.Left, rc.Top, measureSize.Width, measureSize.Height);
                    return rcRet;
                }
            }

            Rect rcRet2 = Rect.Empty;

            if (this.Children.Contains(toolbar))
            {
                rcRet2 = toolbar.BoundsAtMDIFrame;
                if (!rcRet2.IsEmpty)
                {
                    return rcRet2;
                }
            }

            rcRet2 = this.BoundsAtMDIFrame;
            return new Rect(rcRet2.Left, rcRet2.Bottom, measureSize.Width, measureSize.Height);
        }
        
        /// <summary>
        /// Assigning the menu that is already a child here returns early. Otherwise the old menu
        /// and the new one are both detached from their current parents. The new menu becomes a
        /// child only if it has children of its own, so an empty menu is stored but not shown.
        /// </summary>
        public FlexMenu MainMenu
        {
            get
            {
                return m_MainMenu;
            }

            set
            {
                if (m_MainMenu == value && m_MainMenu != null && m_MainMenu.Parent == this)
                {
                    return;
                }

                if (m_MainMenu != null && m_MainMenu.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_MainMenu);
                }

                if (value != null && value.Parent != null) // 菜单要先从以前的父窗口摘除
                {
                    TallaTorUtil.DisConnectFromParent(value);
                }

                m_MainMenu = value;
                if (m_MainMenu != null && m_MainMenu.Parent == null && m_MainMenu.Children.Count > 0)
                {
                    this.Children.Add(m_MainMenu);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as MainMenu, for the ribbon menu.
        /// </summary>
        public FlexRibbonMenu MainRibbonMenu
        {
            get
            {
                return m_MainRibbonMenu;
            }

            set
            {
                if (m_MainRibbonMenu == value && m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == this)
                {
                    return;
                }

                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_MainRibbonMenu);
                }

                if (value != null && value.Parent != null) // 菜单要先从以前的父窗口摘除
                {
                    TallaTorUtil.DisConnectFromParent(value);
                }

                m_MainRibbonMenu = value;
                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == null && m_MainRibbonMenu.Children.Count > 0)
                {
                    this.Children.Add(m_MainRibbonMenu);
                }
            }
        }

        internal PanelCaptionTextPanel TextPanel
        {
            get
            {
                return m_TextPanel;
            }
        }

        /// <summary>
        /// Stops button animations on every toolbar, menu and ribbon menu child and leaves other
        /// children alone; the loop runs over an array copy of Children.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            if (Children.Count == 0)
            {
                return;
            }

            UIElement[] pChildren = new UIElement[Children.Count];
            this.Children.CopyTo(pChildren, 0);

            foreach (UIElement pElement in pChildren) // 让动画停下来，用CopyTo复制出一份列表对付无冲突
            {
                if (pElement is FlexToolBar)
                {
                    FlexToolBar toolbar = pElement as FlexToolBar;
                    toolbar.StopAllButtonAnimation();
                }
                else if (pElement is FlexMenu)
                {
                    FlexMenu menu = pElement as FlexMenu;
                    menu.StopAllButtonAnimation();
                }
                else if (pElement is FlexRibbonMenu)
                {
                    FlexRibbonMenu ribbonMenu = pElement as FlexRibbonMenu;
                    ribbonMenu.StopAllButtonAnimation();
                }
            }

            pChildren = null;
        }

        /// <summary>
        /// Sizes the strip to the owner's width minus a border on each side and to the height from
        /// MeasureSize, and refreshes the owner only when either value changes by at least 1 or was
        /// unset. An owner 402 wide with a border of 1 gives 400, and a height moving from 71 to
        /// 71.4 is not applied. A NaN or negative height returns false with nothing changed;
        /// otherwise the strip always refreshes itself and clears ForceUpdate.
        /// </summary>
        internal override bool Update()
        {
            double dBorderThickness = m_ParentPanel.BorderThickness;
            double width = m_ParentPanel.Width - dBorderThickness * 2;
            double newHeight = MeasureSize();

            if (double.IsNaN(newHeight) || newHeight < 0)
            {
                return false;
            }

            // 尺寸变化了就调整尺寸和刷新
            if (Math.Abs(width - this.Width) >= 1
                || Math.Abs(newHeight - this.Height) >= 1
                || double.IsNaN(this.Width) || double.IsNaN(this.Height))
            {
                this.Width = width;
                this.Height = newHeight;

                m_ParentPanel.Refresh();
            }

            Refresh();
            ForceUpdate = false;

            return true;
        }

        /// <summary>
        /// Refreshes the owner before the base update runs, and returns false when no owner is set.
        /// </summary>
        internal override bool UpdateParent()
        {
            if (m_ParentPanel == null)
            {
                return false;
            }

            m_ParentPanel.Refresh();
            return base.UpdateParent();
        }

        internal override TOOLBAR_PARENT_TYPE ParentType
        {
            get
            {
                return TOOLBAR_PARENT_TYPE.PANEL;
            }
        }

        /// <summary>
        /// Adds the pin button as a child while the owner is docked and detaches it otherwise, so
        /// ArrangeOverride reserves room for it only when docked.
        /// </summary>
        internal void UpdatePinButton()
        {
            Size size = SystemInformation.MediumCaptionButtonSize;
            size.Height -= 3; // 目的是CaptionButton能贴住顶边

            MDICaptionButton buttonPin = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN);
            if (buttonPin != null)
            {
                if (IsDocked)
                {
                    if (buttonPin.Parent == null)
                    {
                        this.Children.Add(buttonPin);
                    }
                }
                else
                {
                    if (buttonPin.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(buttonPin);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the owner's stored list of historical tool strip IDs with the base class's
        /// updated list for the owner's ID; does nothing without an owner or settings.
        /// </summary>
        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_ParentPanel == null || m_ParentPanel.PanelSettings == null)
            {
                return;
            }

            List<long> ids = m_ParentPanel.PanelSettings.HistVIDs_T.ToList();
            m_ParentPanel.PanelSettings.HistVIDs_T = UpdateHistoricalVirtualToolStripsID(ids, m_ParentPanel.ID);
        }

        /// <summary>
        /// Reports the owner's dock side, and falls back to the base value when no owner is set.
        /// </summary>
        public override FLEX_DOCKING_ALIGN FlexDockOfParent
        {
            get
            {
                if (m_ParentPanel == null)
                {
                    return base.FlexDockOfParent;
                }

                return m_ParentPanel.FlexDock;
            }
        }

        #region Variables

        /// <summary>
        /// Created in OnInitialized; it is the top caption row, and other members check it for
        /// null.
        /// </summary>
        private PanelCaptionTextPanel m_TextPanel;

        /// <summary>
        /// Holds the close button and then the pin button, an order that sets hit test priority; a
        /// button can be listed without being a child.
        /// </summary>
        private List<MDICaptionButton> m_lsMDICaptionButtons = new List<MDICaptionButton>();

        private FlexPanel m_ParentPanel;

        /// <summary>
        /// Can be stored without being a child when it had no children at assignment.
        /// </summary>
        private FlexMenu m_MainMenu;

        private FlexRibbonMenu m_MainRibbonMenu;

        /// <summary>
        /// Raised by RestoreSelectedPageOwnedAccessories on a selected page's caption to turn off
        /// the menu handling in OnVisualChildrenChanged.
        /// </summary>
        private bool m_bDuringRestoreSelectedPageOwnedAccessories = false;

        #endregion
    }
}
