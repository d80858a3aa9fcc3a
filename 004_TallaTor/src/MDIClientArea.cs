using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// Panel between the MDI frame and the documents: it holds the MDIDocumentsArea, the panels
    /// and the dividers. In full view it is the strip that scrolls sideways, so that docked
    /// documents wider than the frame can be brought into view.
    /// </summary>
    internal class MDIClientArea : Panel
    {
        private MDIDocumentsArea m_MDIDocumentsArea = null;
        private bool m_bSizeChanged = false;
        /// <summary>
        /// Left edge at the MDI frame where a scroll animation starts and ends; NaN while no scroll
        /// is under way.
        /// </summary>
        private double m_dScrollStartAtMDIFrame = double.NaN;
        private double m_dScrollEndAtMDIFrame = double.NaN;

        public MDIClientArea()
        {
            this.Focusable = true;
            this.IsEnabled = true;

            m_MDIDocumentsArea = new MDIDocumentsArea();
            Children.Add(m_MDIDocumentsArea);
        }

        static MDIClientArea()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MDIClientArea), new FrameworkPropertyMetadata(typeof(MDIClientArea)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(MDIClientArea), new UIPropertyMetadata(true));

            FrameworkElement.WidthProperty.OverrideMetadata(typeof(MDIClientArea), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(MDIClientArea), new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
        }

        internal MDIDocumentsArea MDIDocumentsArea
        {
            get { return m_MDIDocumentsArea; }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            TallaTorUtil.SetPassInitialMeasure(this, false);
        }

        public new void Arrange(Rect finalRect)
        {
            // Reset before arranging so that a Width or Height change made while the arrange is
            // running sets the flag again for the next SetBounds.
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The children place themselves; this only marks that the children may now arrange.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            return base.ArrangeOverride(finalSize);
        }

        #region Children

        internal bool AddDocument(FlexDocument doc)
        {
            return m_MDIDocumentsArea.AddDocument(doc);
        }

        internal bool RemoveDocument(FlexDocument doc)
        {
            return m_MDIDocumentsArea.RemoveDocument(doc);
        }

        /// <summary>
        /// A virtual sheet is never added itself; its pages are added individually.
        /// </summary>
        internal void AddPanel(FlexPanel panel)
        {
            if (panel is VirtualPanelSheet)
            {
                VirtualPanelSheet sheet = panel as VirtualPanelSheet;
                foreach (FlexPanel page in sheet.Pages)
                {
                    if (page.Parent != this)
                    {
                        TallaTorUtil.DisConnectFromParent(page);
                        Children.Add(page);
                    }
                }
                return;
            }

            if (Children.Contains(panel))
                return;

            // The panel is detached from its old parent first, because a WPF element can have
            // only one logical parent.
            TallaTorUtil.DisConnectFromParent(panel);
            Children.Add(panel);
        }

        internal void RemovePanel(FlexPanel panel)
        {
            if (panel is VirtualPanelSheet)
            {
                VirtualPanelSheet sheet = panel as VirtualPanelSheet;
                foreach (FlexPanel page in sheet.Pages)
                {
                    if (page.Parent == this)
                        Children.Remove(page);
                }
                return;
            }

            if (!Children.Contains(panel))
                return;

            Children.Remove(panel);
        }

        internal void AddDivider(FlexSplitter divider)
        {
            if (Children.Contains(divider))
                return;

            TallaTorUtil.DisConnectFromParent(divider);
            Children.Add(divider);
        }

        internal void RemoveDivider(FlexSplitter divider)
        {
            if (!Children.Contains(divider))
                return;

            Children.Remove(divider);
        }

        internal void SetDefaultFocus()
        {
            m_MDIDocumentsArea.SetDefaultFocus();
        }

        /// <summary>
        /// The topmost panel under the mouse gets the double click first; otherwise it goes to the
        /// documents.
        /// </summary>
        internal void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            Point ptMouseDownPos = TallaTorUtil.GetMousePosAtMDIFrame();

            UIElement[] arrZOrderArray = new UIElement[Children.Count];
            Children.CopyTo(arrZOrderArray, 0);

            Array.Sort(arrZOrderArray, new ListSorter());

            for (int k = Children.Count - 1; k >= 0; k--)
            {
                UIElement uiChild = arrZOrderArray[k];
                if (!(uiChild is FlexPanel))
                    continue;

                FlexPanel panelUI = uiChild as FlexPanel;
                if (panelUI.HitTest(ptMouseDownPos))
                {
                    panelUI.OnMouseDoubleClick(e);
                    return;
                }
            }

            m_MDIDocumentsArea.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Sets 'HitPanel' to the topmost visible panel under the mouse that may take a docked
        /// panel, and returns it; null when there is none.
        /// </summary>
        public FlexPanel GetHitPanel()
        {
            if (Parent == null)
                return null;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            List<FlexPanel> arrVisiblePanels = new List<FlexPanel>();

            TallaTorDockingManager.HitPanel = null;

            foreach (UIElement child in Children)
            {
                if (child == null || child.Visibility != Visibility.Visible)
                    continue;

                if (!(child is FlexPanel))
                    continue;

                FlexPanel panel = child as FlexPanel;
                if (!panel.AllowDocked)
                    continue;

                if (panel is FlexPanelTabSheet)
                {
                    FlexPanelTabSheet tabsheet = panel as FlexPanelTabSheet;
                    if (!tabsheet.AllowChangeChild)
                        continue;
                }

                if (TallaTorDockingManager.ForcedActiveControl is FlexPanelTabSheet)
                {
                    FlexPanelTabSheet activeTabSheetForced = TallaTorDockingManager.ForcedActiveControl as FlexPanelTabSheet;
                    if (!activeTabSheetForced.AllowChangeChild)
                        continue;
                }

                // The forced active control itself and virtual sheets are never hit candidates.
                if (panel != TallaTorDockingManager.ForcedActiveControl && !(panel is VirtualPanelSheet))
                    arrVisiblePanels.Add(panel);
            }

            int nPanelsCount = arrVisiblePanels.Count;
            if (nPanelsCount > 0)
            {
                FlexPanel[] arrPanels = new FlexPanel[nPanelsCount];
                arrVisiblePanels.CopyTo(arrPanels, 0);

                Array.Sort(arrPanels, new ListSorter());

                for (int nIndex = nPanelsCount - 1; nIndex >= 0; nIndex--)
                {
                    FlexPanel testPanel = arrPanels[nIndex];
                    if (testPanel.HitTest(ptMousePosAtMDIFrame))
                    {
                        TallaTorDockingManager.HitPanel = testPanel;
                        break;
                    }
                }
            }

            return TallaTorDockingManager.HitPanel;
        }

        /// <summary>
        /// Returns the first docked panel under the mouse, ignoring z-order and visibility.
        /// </summary>
        public FlexPanel GetNormalDockedHitPanel()
        {
            if (Parent == null)
                return null;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            foreach (UIElement child in Children)
            {
                if (child == null || !(child is FlexPanel))
                    continue;

                FlexPanel panel = child as FlexPanel;
                if (!panel.IsDocked())
                    continue;

                if (panel.HitTest(ptMousePosAtMDIFrame))
                    return panel;
            }

            return null;
        }

        /// <summary>
        /// Z-order tiers, bottom to top: the documents area, dividers and other non-panel children;
        /// docked panels; auto-hidden panels that are not expanding; expanding auto-hidden panels;
        /// elementTop; then the remaining, floating panels.
        /// </summary>
        public void ReorderZIndex(FrameworkElement elementTop)
        {
            if (elementTop != null && !Children.Contains(elementTop))
                return;

            int nCount = Children.Count;
            UIElement[] arrChildren = new UIElement[nCount];
            Children.CopyTo(arrChildren, 0);

            Array.Sort(arrChildren, new ListSorter());

            List<UIElement> arrZOrder = new List<UIElement>();
            int i, zIndex = 0;
            for (i = 0; i < nCount; i++)
            {
                if (arrChildren[i] != null)
                    arrZOrder.Add(arrChildren[i]);
            }

            // Each pass removes the element it placed and steps i and nTotal back, so the next
            // element is not skipped.
            int nTotal = arrZOrder.Count;
            for (i = 0; i < nTotal; i++)
            {
                UIElement elChild = arrZOrder[i];
                if (!(elChild is FlexPanel) && elChild != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(elChild, zIndex++);
                    nTotal--; i--;
                    arrZOrder.Remove(elChild);
                }
            }

            for (i = 0; i < nTotal; i++)
            {
                FlexPanel panelChild = arrZOrder[i] as FlexPanel;
                if (panelChild != null && panelChild.IsDocked() && !panelChild.AutoHide && panelChild != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(panelChild, zIndex++);
                    nTotal--; i--;
                    arrZOrder.Remove(panelChild);
                }
            }

            for (i = 0; i < nTotal; i++)
            {
                FlexPanel panelChild = arrZOrder[i] as FlexPanel;
                if (panelChild != null && panelChild.IsDocked() && panelChild.AutoHide && !panelChild.Expanding && panelChild != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(panelChild, zIndex++);
                    nTotal--; i--;
                    arrZOrder.Remove(panelChild);
                }
            }

            for (i = 0; i < nTotal; i++)
            {
                FlexPanel panelChild = arrZOrder[i] as FlexPanel;
                if (panelChild != null && panelChild.IsDocked() && panelChild.AutoHide && panelChild.Expanding && panelChild != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(panelChild, zIndex++);
                    nTotal--; i--;
                    arrZOrder.Remove(panelChild);
                }
            }

            if (elementTop != null)
            {
                TallaTorUtil.SetChildZIndex(elementTop, zIndex++);
                nTotal--;
                arrZOrder.Remove(elementTop);
            }

            for (i = 0; i < nTotal; i++)
            {
                UIElement elChild = arrZOrder[i];
                TallaTorUtil.SetChildZIndex(elChild, zIndex++);
                nTotal--; i--;
                arrZOrder.Remove(elChild);
            }
        }

        /// <summary>
        /// Raises this area in the frame and elementTop among its children. Only a panel is
        /// raised above the panel tiers; the documents area and dividers keep the bottom tier, so
        /// an expanding auto-hidden panel is never covered by the documents.
        /// </summary>
        public void BringToFront(FrameworkElement elementTop)
        {
            if (elementTop != null && !Children.Contains(elementTop))
                return;

            TallaTorUtil.BringToFront(this);
            ReorderZIndex(elementTop is FlexPanel ? elementTop : null);
        }

        #endregion

        #region Bounds

        internal virtual Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        public void SetBounds(Rect rectBounds)
        {
            if (Parent == null)
                return;

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;

            if (Bounds == rectBounds && !m_bSizeChanged
                && TallaTorUtil.GetPassInitialMeasure(this)
                && IsArrangeValid)
                return;

            this.Width = rectBounds.Width;
            this.Height = rectBounds.Height;

            Arrange(rectBounds);
        }

        internal double CaculatWidth_FullView()
        {
            return m_MDIDocumentsArea.CaculatWidth_FullView();
        }

        /// <summary>
        /// In full view with the surface slider shown the area is taken off the frame; otherwise
        /// it is put back on the MDI frame if it has no parent.
        /// </summary>
        internal void UpDataParent(bool bFullView)
        {
            if (bFullView && TallaTorDockingManager.ShowSurfaceSlider)
                TallaTorUtil.DisConnectFromParent(this);
            else if (this.Parent == null)
                TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDIClientArea))
                return;

            MDIClientArea area = sender as MDIClientArea;
            area.m_bSizeChanged = true;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDIClientArea))
                return;

            MDIClientArea area = sender as MDIClientArea;
            area.m_bSizeChanged = true;
        }

        #endregion

        #region Full view scrolling

        internal double ScrollStartAtMDIFrame
        {
            get { return m_dScrollStartAtMDIFrame; }
            set { m_dScrollStartAtMDIFrame = value; }
        }

        internal double ScrollEndAtMDIFrame
        {
            get { return m_dScrollEndAtMDIFrame; }
            set { m_dScrollEndAtMDIFrame = value; }
        }

        /// <summary>
        /// Changes the scroll offset of the full-view strip at once by dOffset; a negative value
        /// scrolls back towards the start. For example, an offset of 900 and dOffset -100 give
        /// 800, so the area's left edge moves from -900 to -800.
        /// </summary>
        internal void Translate(double dOffset)
        {
            if (!TallaTorDockingManager.Settings.FullView || double.IsNaN(dOffset))
                return;

            TallaTorDockingManager.MDIClientAreaPos -= dOffset;

            Rect rect = BoundsAtMDIFrame;
            if (!rect.IsEmpty)
                SetBounds(new Rect(TallaTorDockingManager.MDIClientAreaPos, rect.Top, rect.Width, rect.Height));

            TallaTorDockingManager.MDIParent.UpdateExtendedScrollBar();
        }

        /// <summary>
        /// Moves the area's left edge linearly from ScrollStartAtMDIFrame to ScrollEndAtMDIFrame:
        /// start 0, end -300, step 5 of 10 gives -150. nMaxSteps must not be zero.
        /// </summary>
        internal void AnimatedTranslation(int nCurrentStep, int nMaxSteps)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (double.IsNaN(ScrollStartAtMDIFrame) || double.IsNaN(ScrollEndAtMDIFrame))
                return;

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return;

            double dLeft = ScrollStartAtMDIFrame + (ScrollEndAtMDIFrame - ScrollStartAtMDIFrame) * nCurrentStep / nMaxSteps;
            SetBounds(new Rect(dLeft, rect.Top, rect.Width, rect.Height));
        }

        /// <summary>
        /// Once the last step is reached, the end of the scroll becomes the area's position and the
        /// scroll bar follows it.
        /// </summary>
        internal void ScrollToDestination(int nCurrentStep, int nMaxSteps)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (double.IsNaN(ScrollStartAtMDIFrame) || double.IsNaN(ScrollEndAtMDIFrame))
                return;

            if (nCurrentStep < nMaxSteps)
                return;

            TallaTorDockingManager.MDIClientAreaPos = ScrollEndAtMDIFrame;

            Rect rect = BoundsAtMDIFrame;
            if (!rect.IsEmpty)
                SetBounds(new Rect(ScrollEndAtMDIFrame, rect.Top, rect.Width, rect.Height));

            TallaTorDockingManager.MDIParent.UpdateExtendedScrollBar();
        }

        internal void StopAnimatedTranslation()
        {
            ScrollStartAtMDIFrame = double.NaN;
            ScrollEndAtMDIFrame = double.NaN;
        }

        /// <summary>
        /// Scrolls the full-view strip so that the document is centred in the frame, as far as the
        /// strip allows; the scroll bar clamps the offset and slides the area there.
        /// </summary>
        internal void ScrollWindowIntoViewArea(FlexDocument doc)
        {
            if (doc == null || !TallaTorDockingManager.Settings.FullView)
                return;

            Rect rectDoc = doc.BoundsAtMDIFrame;
            Rect rectArea = BoundsAtMDIFrame;
            if (rectDoc.IsEmpty || rectArea.IsEmpty)
                return;

            // The document's left edge inside the strip, e.g. a document at 1500 in an area
            // scrolled to -900 sits at 2400.
            double dDocLeftInArea = rectDoc.Left - rectArea.Left;
            double dFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            double dNewOffset = dDocLeftInArea + rectDoc.Width / 2 - dFrameWidth / 2;

            TallaTorDockingManager.MDIParent.MDIFrame.ScrollExtendedScrollBar(dNewOffset);
        }

        #endregion
    }
}
