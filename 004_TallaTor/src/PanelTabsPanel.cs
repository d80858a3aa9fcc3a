/*
 * Lays out a horizontal strip of overlapping PanelTab children and a dropdown caption button
 * inside a FlexPanelTabSheet parent, and passes tab selection, titles, icons and rotation requests
 * on to that parent. MeasureOverride gives every tab a fixed size from
 * SystemManager.FlexParameters, with the width capped by the space left beside the button.
 * ArrangeOverride pins the button to the right edge, and LayoutTabs then places the tabs from left
 * to right. Inserting, removing and swapping tabs change Children and call Refresh, which runs an
 * arrange at the panel's current bounds straight away. The dropdown button is created once at
 * initialization, and UpdateDropDownButton attaches or detaches it according to the parent's
 * ShowDropDownButton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    internal class PanelTabsPanel : Panel
    {
        #region Construction
        public PanelTabsPanel()
        {
            Focusable = true;
            IsEnabled = true;
            // When the theme changes, the handler re-runs layout through Refresh and then redraws.
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }
        static PanelTabsPanel()
        {
            // The default style key is set to this type, so a style that targets PanelTabsPanel
            // applies to it. Focusable defaults to true so the panel can receive the keys handled
            // in OnKeyDown.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelTabsPanel), new FrameworkPropertyMetadata(typeof(PanelTabsPanel)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(PanelTabsPanel), new UIPropertyMetadata(true));
        }
        #endregion
        #region Motheds
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            Refresh();
            this.InvalidateVisual();
        }
        protected override void OnInitialized(EventArgs e)
        {
            // The caption buttons are created before base initialization runs.
            CreateCaptionButtons();
            base.OnInitialized(e);
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }
        protected virtual void CreateCaptionButtons()
        {
            // Because of this guard, repeated calls add nothing, so the panel holds only one
            // dropdown button.
            if (m_lsMDICaptionButtons.Count > 0) return;

            MDICaptionButton pCaptionBtn = new MDICaptionButton(m_ParentSheet, CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);

            m_lsMDICaptionButtons.Add(pCaptionBtn);
            Children.Add(pCaptionBtn);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Tab moves the selection right. Marking the event handled keeps WPF from also using
            // Tab for focus navigation.
            if (e.Key == Key.Tab)
            {
                RightRotateSelectedTab();
                e.Handled = true;
            }
            // Backspace moves the selection left the same way.
            if (e.Key == Key.Back)
            {
                LeftRotateSelectedTab();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // This clears the pass-initial-measure flag, and ArrangeOverride sets it back to true.
            // After a reparent the flag therefore stays false until the next arrange. The dropdown
            // button is then attached or detached to suit the new parent.
            TallaTorUtil.SetPassInitialMeasure(this, false);
            UpdateDropDownButton();
        }
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet))
                return;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            if (fltsheet == null)
                return;

            // The panel counts as active in the designer or while the parent sheet has focus.
            bool bIsActiveControl = DesignMode || fltsheet.IsFocused;
            SolidColorBrush brushXPShadow = new SolidColorBrush(bIsActiveControl ? SystemManager.FlexColors.PanelActiveColor : SystemManager.FlexColors.PanelInactiveColor);
        }

        /// <summary>
        /// Caption buttons are checked first, and a button hit returns true with that button's ID.
        /// Otherwise the ID is set to NONE and the plain bounds test decides, so a result of true
        /// with NONE means the panel was hit outside every button.
        /// </summary>
        public bool HitTest(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            if (Parent == null) return false;

            foreach (MDICaptionButton pButton in m_lsMDICaptionButtons)
            {
                if (pButton.HitTest(ptMousePosAtMDIFrame))
                {
                    nHitButtonID = pButton.ButtonID;
                    return true;
                }
            }

            nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            return HitTest(ptMousePosAtMDIFrame);
        }
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null)
                return false;

            Rect bounds = BoundsAtMDIFrame;
            // Empty bounds, as for a panel not yet laid out, never count as a hit.
            if (bounds.IsEmpty)
                return false;

            return bounds.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            // This overload reads the current mouse position in MDI-frame coordinates and tests
            // it. It returns false straight away when the utility reports the panel's bounds as
            // invalid.
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal FLEX_PANELSTYLE PanelStyle
        {
            get
            {
                // Outside a FlexPanelTabSheet the style is reported as regular.
                if (Parent == null || !(Parent is FlexPanelTabSheet)) return FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;

                FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
                return fltsheet.PanelStyle;
            }
        }
        internal void InsertTab(int nIndex, PanelTab tab)
        {
            // A tab that is already a child is left where it is.
            if (Children.Contains(tab))
                return;

            // The tab is detached from any previous parent first, because WPF lets an element have
            // only one parent.
            TallaTorUtil.DisConnectFromParent(tab);
            // An index past the end appends. For example, with 3 children an index of 10 becomes
            // 3.
            nIndex = Math.Min(nIndex, Children.Count);
            Children.Insert(nIndex, tab);
            Refresh();
        }
        internal void RemoveTab(PanelTab tab)
        {
            // Removing a tab that isn't a child does nothing and skips the refresh.
            if (!Children.Contains(tab))
                return;

            Children.Remove(tab);
            Refresh();
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            bool bShowDropdownButton = ShowDropDownButton;

            Size btnSize = SystemInformation.MediumCaptionButtonSize;
            // The button is made 3 units shorter than the system medium caption button.
            // ArrangeOverride uses the same reduced size and places the button 3 units down.
            btnSize.Height -= 3;

            MDICaptionButton pCaptionBtn = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (bShowDropdownButton && pCaptionBtn != null)
            {
                pCaptionBtn.InvalidateMeasure();
                pCaptionBtn.Width = btnSize.Width;
                pCaptionBtn.Height = btnSize.Height;
                pCaptionBtn.Margin = new Thickness(0);
            }

            // Worked example: with Width 300 and an attached button 20 wide, the cap is 279. If
            // the configured item width is 120, each tab gets 120; with Width 100 each tab would
            // get 79.
            double dMaxTabWidth = GetMaxTabWidth();

            foreach (UIElement child in Children)
            {
                // Children can also hold the caption button, so only PanelTab children are sized
                // here.
                if (child != null && child is PanelTab)
                {
                    PanelTab tab = child as PanelTab;
                    tab.InvalidateMeasure();
                    tab.Width = Math.Min(dMaxTabWidth, SystemManager.FlexParameters.PanelTabItemSize.Width);
                    tab.Height = SystemManager.FlexParameters.PanelTabItemSize.Height;
                    tab.Margin = new Thickness(0);
                }
            }

            return base.MeasureOverride(availableSize);
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Sets the flag that OnVisualParentChanged clears.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            Size btnSize = SystemInformation.MediumCaptionButtonSize;
            btnSize.Height -= 3;

            // The button's left edge is its own width plus a 1-unit gap in from the panel's right
            // edge.
            double dLeft = Width - (btnSize.Width + 1);

            bool bShowDropdownButton = ShowDropDownButton;
            MDICaptionButton pCaptionBtn = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            // The button is arranged only while it is shown and still attached.
            if (bShowDropdownButton && pCaptionBtn != null && pCaptionBtn.Parent != null)
            {
                Rect rc = new Rect(dLeft, 3, pCaptionBtn.Width, pCaptionBtn.Height);
                pCaptionBtn.Arrange(rc);
                dLeft -= btnSize.Width + 1;
            }

            LayoutTabs();
            return finalSize;
        }
        internal void LayoutTabs()
        {
            // Tabs are placed only while the panel has a parent.
            if (Parent == null)
                return;

            double dLeft = 0;
            foreach (UIElement child in Children)
            {
                if (child != null && child is PanelTab)
                {
                    PanelTab tab = child as PanelTab;
                    // Tabs whose Width or Height is still NaN, meaning MeasureOverride hasn't
                    // sized them yet, are skipped.
                    if (double.IsNaN(tab.Width)) continue;
                    if (double.IsNaN(tab.Height)) continue;
                    tab.Arrange(new Rect(dLeft, 0, tab.Width, tab.Height));
                    // Each tab overlaps the previous one by 20. Three tabs 100 wide sit at x = 0,
                    // 80 and 160, and UpdateTabsZIndex decides which overlapping tab draws on top.
                    dLeft += tab.Width - 20;
                }
            }
        }
        /// <summary>
        /// This and the similar members below forward to the visual Parent when it is a
        /// FlexPanelTabSheet, and otherwise do nothing or return false or null. They don't read
        /// ParentSheet.
        /// </summary>
        internal void SelectTab(PanelTab tab)
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            fltsheet.SelectTab(tab);
        }
        internal bool IsSelected(PanelTab tab)
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return false;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            return fltsheet.IsSelected(tab);
        }
        internal string Title(PanelTab tab)
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return null;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            return fltsheet.GetTabTitle(tab);
        }
        internal FlexPanelTabSheet ParentSheet
        {
            get { return m_ParentSheet; }
            set { m_ParentSheet = value; }
        }
        internal ImageSource Icon(PanelTab tab)
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return null;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            return fltsheet.GetTabIcon(tab);
        }
        /// <summary>
        /// The button's width is subtracted only while the button is attached, which
        /// UpdateDropDownButton controls. Without an attached button the whole Width is available.
        /// </summary>
        internal double GetMaxTabWidth()
        {
            MDICaptionButton pCaptionBtn = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
            if (pCaptionBtn != null && pCaptionBtn.Parent != null)
            {
                Rect rc = pCaptionBtn.Bounds;
                return Width - rc.Width - 1;
            }

            return Width;
        }
        internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            // Returns null when no button has that ID.
            MDICaptionButton pButton = m_lsMDICaptionButtons.Find(foundButton => foundButton.ButtonID == nButtonID);
            return pButton;
        }
        internal bool HitOnTab(MouseEventArgs e)
        {
            // The answer comes from each tab's own Hit flag, and the first tab with Hit set gives
            // true.
            foreach (UIElement child in Children)
            {
                if (child != null && child is PanelTab)
                {
                    PanelTab tab = child as PanelTab;
                    if (tab.Hit)
                        return true;
                }
            }

            return false;
        }
        internal void RightRotateSelectedTab()
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            fltsheet.RightRotateSelectedTab();
        }
        internal void LeftRotateSelectedTab()
        {
            if (Parent == null || !(Parent is FlexPanelTabSheet)) return;

            FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
            fltsheet.LeftRotateSelectedTab();
        }

        /// <summary>
        /// Both tabs are expected to be children. Trace with [A, B, C], tab1 = C and tab2 = A:
        /// removing C and inserting it at 0 gives [C, A, B]; removing A and inserting it at 2 gives
        /// [C, B, A]. The second removal shifts the later items back, so each tab lands on the
        /// other's old index.
        /// </summary>
        internal void SwitchTabs(PanelTab tab1, PanelTab tab2)
        {
            int n1 = Children.IndexOf(tab1);
            int n2 = Children.IndexOf(tab2);

            if (n1 > n2)
            {
                Children.Remove(tab1);
                Children.Insert(n2, tab1);

                Children.Remove(tab2);
                Children.Insert(n1, tab2);
            }
            else
            {
                Children.Remove(tab2);
                Children.Insert(n1, tab2);

                Children.Remove(tab1);
                Children.Insert(n2, tab1);
            }

            Refresh();
        }
        public Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }
        public virtual Rect BoundsAtMDIFrame
        {
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }
        internal void Refresh()
        {
            if (Parent == null)
                return;

            // Outside the designer, nothing is refreshed while the MDI parent is closing.
            if (!DesignMode)
            {
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                    return;
            }

            // Nothing is refreshed while the parent element itself has no parent.
            if (Parent is System.Windows.FrameworkElement)
            {
                FrameworkElement pa = Parent as FrameworkElement;
                if (pa.Parent == null)
                    return;
            }

            Rect bounds = Bounds;
            if (bounds.IsEmpty)
                return;

            // An explicit Width and Height are set for the arrange below, because ArrangeOverride
            // and GetMaxTabWidth read Width directly. The NaN values are restored afterwards so an
            // auto-sized panel stays auto-sized.
            bool bReSetWidth = double.IsNaN(Width);
            bool bReSetHeight = double.IsNaN(Height);

            InvalidateMeasure();
            Width = bounds.Width;
            Height = bounds.Height;

            Arrange(bounds);

            if (bReSetWidth)
                Width = double.NaN;

            if (bReSetHeight)
                Height = double.NaN;
        }
        internal bool ShowDropDownButton
        {
            get
            {
                // Returns false outside a FlexPanelTabSheet, which also hides the button in
                // MeasureOverride and ArrangeOverride.
                if (Parent == null || !(Parent is FlexPanelTabSheet))
                    return false;

                FlexPanelTabSheet fltsheet = Parent as FlexPanelTabSheet;
                return fltsheet.ShowDropDownButton;
            }
        }
        /// <summary>
        /// Every child except the selected tab, the caption button included, gets a rising z-index
        /// in child order, and the selected tab gets the highest. For [A, B (selected), C, button],
        /// the result is A = 0, C = 1, button = 2 and B = 3, so the selected tab draws over the
        /// tabs that overlap it.
        /// </summary>
        internal void UpdateTabsZIndex()
        {
            PanelTab pointTab = null;

            int n = 0;

            foreach (UIElement child in Children)
            {
                if (child != null)
                {
                    if (child is PanelTab)
                    {
                        PanelTab tab = child as PanelTab;
                        if (IsSelected(tab))
                        {
                            pointTab = tab;
                            continue;
                        }
                    }

                    Panel.SetZIndex(child, n);
                    n++;
                }
            }

            if (pointTab != null)
            {
                Panel.SetZIndex(pointTab, n);
            }
        }
        internal void UpdateDropDownButton()
        {
            // Outside the tab-sheet style, the button's attachment is left unchanged.
            if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                return;

            bool bShowDropdownButton = ShowDropDownButton;
            MDICaptionButton pCaptionBtn = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);

            if (bShowDropdownButton)
            {
                if (pCaptionBtn != null)
                {
                    pCaptionBtn.SetParent(this);
                }
            }
            else
            {
                if (pCaptionBtn != null)
                {
                    pCaptionBtn.SetParent(null);
                }
            }
        }
        internal PanelTab FirstTab
        {
            get
            {
                // Non-tab children such as the caption button are skipped. Returns null when there
                // are no tabs.
                foreach (UIElement child in Children)
                {
                    if (child != null && child is PanelTab)
                    {
                        PanelTab tab = child as PanelTab;
                        return tab;
                    }
                }

                return null;
            }
        }
        internal PanelTab LastTab
        {
            get
            {
                int nCountAll = Children.Count;
                // Scans from the end to find the last PanelTab child, and returns null when there
                // is none.
                for (int index = nCountAll - 1; index >= 0; index--)
                {
                    UIElement child = Children[index];
                    if (child != null && child is PanelTab)
                    {
                        PanelTab tab = child as PanelTab;
                        return tab;
                    }
                }

                return null;
            }
        }
        #endregion

        #region Data Members
        /// <summary>
        /// Set through ParentSheet and passed only to the dropdown button when it is created. The
        /// forwarding members use the visual Parent instead.
        /// </summary>
        private FlexPanelTabSheet m_ParentSheet;
        /// <summary>
        /// Caption buttons created by CreateCaptionButtons. Each is also added to Children, which
        /// is why loops over Children filter for PanelTab.
        /// </summary>
        private List<MDICaptionButton> m_lsMDICaptionButtons = new List<MDICaptionButton>();
        #endregion
    }
}
