/*
 * Hosts the MDI document windows (FlexDocument children and any other elements) in a WPF panel. It
 * restacks them by state whenever a child is added or BringToFront is called, and it places itself
 * either in parent coordinates or in MDI-frame coordinates. In full-view mode it widens itself to
 * fit the docked documents and can animate that width between a start and an end value.
 * m_bSizeChanged is set by the Width/Height property callbacks and cleared by Arrange. SetBounds
 * and SetBoundsAtMDIFrameCoord read it together with the pass-initial-measure flag to decide
 * whether a repeated arrange can be skipped.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Threading;

namespace TallaTor
{
    internal class MDIDocumentsArea : Panel
    {
        /// <summary>
        /// True once Width or Height has changed since the last call to this type's Arrange, which
        /// forces SetBounds to arrange even when the bounds are equal.
        /// </summary>
        private bool m_bSizeChanged = false;
        /// <summary>
        /// Width and Height captured by SaveStartInformation; NaN until the first capture.
        /// </summary>
        protected Size m_szLeftButtonDownSize = new Size(double.NaN, double.NaN);
        /// <summary>
        /// Start and end widths of a running width translation; both are NaN when no translation is
        /// in progress.
        /// </summary>
        private double m_dTranslateEndWidth = double.NaN;
        private double m_dTranslateStartWidth = double.NaN;

        public MDIDocumentsArea()
	    {
            this.Focusable = true;
            this.IsEnabled = true;

            this.Background = new SolidColorBrush(Colors.LightSkyBlue);

            // Every size change re-lays out the documents; in full view it also resizes the parent
            // client area (see the handler).
            SizeChanged += MDIDocumentsArea_SizeChanged;
        }

        static MDIDocumentsArea()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MDIDocumentsArea), new FrameworkPropertyMetadata(typeof(MDIDocumentsArea)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(MDIDocumentsArea), new UIPropertyMetadata(true));

            // Routes every change of Width or Height to the instance
            // WidthChangedEvent/HeightChangedEvent, which mark the size as changed.
            FrameworkElement.WidthProperty.OverrideMetadata(typeof(MDIDocumentsArea), new FrameworkPropertyMetadata(WidthChangedEvent));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(MDIDocumentsArea), new FrameworkPropertyMetadata(HeightChangedEvent));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is rendered in the designer or before an MDI parent exists.
            if (DesignMode || TallaTorDockingManager.MDIParent == null)
                return;

            base.OnRender(drawingContext);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // The resize is posted from a new thread onto the MDI parent's dispatcher at Input
            // priority, so UpdateMDIDocumentArea runs later on the UI thread, not inside this
            // callback.
            Thread thUpdateSize = new Thread(UpdateSizeThreadProc);
            thUpdateSize.Start();

            // Only additions restack the children; a removal leaves the remaining z-indexes as
            // they are.
            if (visualAdded != null)
                BringToFront(null);

        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            // Clearing the flag makes the next SetBounds arrange even with unchanged bounds, until
            // ArrangeOverride sets it again.
            TallaTorUtil.SetPassInitialMeasure(this, false);
        }

        internal virtual void UpdateSizeThreadProc()
        {
            Thread.BeginCriticalRegion();
            // With no MDI parent nothing is queued and the width is not recalculated.
            if (TallaTorDockingManager.MDIParent != null)
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(
                delegate
                {
                    UpdateSize(this);
                }
            ));
            Thread.EndCriticalRegion();
        }

        internal static void UpdateSize(MDIDocumentsArea mdiDocumentArea)
        {
            mdiDocumentArea.UpdateMDIDocumentArea();
        }

        /// <summary>
        /// Declared with new, not override, so the size-changed flag is cleared only when Arrange
        /// is called through a reference of this type.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Records that an arrange pass ran; the early return in SetBounds needs this flag to
            // be true.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            return base.ArrangeOverride(finalSize);
        }

        internal void UpdateMovingDocument()
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            // Works on a copy of Children so the loop does not enumerate the live collection while
            // documents are arranged.
            UIElement[] childrenList = new UIElement[this.Children.Count];
            Children.CopyTo(childrenList, 0);
            foreach (UIElement child in childrenList)
            {
                if (child is FlexDocument)
                {
                    FlexDocument doc = child as FlexDocument;
                    if (doc.DuringMoving)
                    {
                        // The drag location is given in MDI-frame coordinates and is mapped
                        // through screen coordinates into this panel's coordinates; the document
                        // keeps its own Width and Height.
                        Point ptAtMdiFrame = doc.GetMovingLocationAtMDIFrame();
                        Point ptScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptAtMdiFrame);
                        Point ptLocationAtThis = TallaTorUtil.ConvertPointFromScreenCoord(this, ptScreenCoord);
                        doc.Arrange(new Rect(ptLocationAtThis, new Size(doc.Width, doc.Height)));
                    }
                }
            }
        }

        internal bool IsMovingDocument()
        {
            UIElement[] childrenList = new UIElement[Children.Count];
            Children.CopyTo(childrenList, 0);
            foreach (UIElement child in childrenList)
            {
                if (child is FlexDocument)
                {
                    FlexDocument doc = child as FlexDocument;
                    if (doc.DuringMoving)
                        return true;
                }
            }
            return false;
        }

        internal void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            UIElement[] childrenList = new UIElement[Children.Count];
            Children.CopyTo(childrenList, 0);

            // Children are sorted with ListSorter and the loop walks the sorted array from its end
            // backward, stopping at the first document that reports it handled the double click.
            ListSorter comparer = new ListSorter();
            Array.Sort(childrenList, comparer);

            for (int i = Children.Count -1; i >= 0; i--)
            {
                UIElement child = childrenList[i];
                if (child is FlexDocument)
                {
                    FlexDocument doc = child as FlexDocument;
                    if (doc.OnMouseDoubleClick(e))
                        return;
                }
            }
        }

        internal bool AddDocument(FlexDocument doc)
        {
            // A tab-page document that has already had its first layout is refused and false is
            // returned; otherwise the add is idempotent through AddChild.
            if (doc.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE && doc.FirstLayoutDone)
                return false;
            AddChild(doc);
            return true;
        }

        internal bool RemoveDocument(FlexDocument doc)
        {
            // Returns true even when the document was not a child.
            RemoveChild(doc);
            return true;
        }

        internal void MDIDocumentsArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // In full view the parent client area takes this panel's new width, keeps its old top
            // and height, and gets its left from the frame's MDIClientAreaPos.
            if (TallaTorDockingManager.Settings.FullView)
            {
                // update the size and location of MDIClientArea
                MDIClientArea mdiClientArea = this.Parent as MDIClientArea;
                if (mdiClientArea != null)
                {
                    Rect rcBoundsOld = mdiClientArea.Bounds;
                    mdiClientArea.SetBounds(new Rect(
                        TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos, rcBoundsOld.Top,
                        e.NewSize.Width, rcBoundsOld.Height));
                }

                // Layout is skipped while a control is being resized, but undocked documents are
                // still kept visible.
                if (!TallaTorDockingManager.ResizingControl)
                    TallaTorDockingManager.LayoutAllDocuments();

                TallaTorDockingManager.EnsureUndockedDocumentsVisible();
            }
            else
                TallaTorDockingManager.LayoutAllDocuments();
        }

        internal double CaculatWidth_FullView()
        {
            // While a width translation is running, the current (animated) Width is returned as
            // is, so the animation is not disturbed.
            if (!double.IsNaN(TranslateStartWidth) && !double.IsNaN(TranslateEndWidth))
                return this.Width;

            // Update list of normal docked documents
            TallaTorDockingManager.UpdateNormalDockedDocumentsList(null);

            double dWidth = 0;
            int nDocCount = TallaTorDockingManager.GetNormalDockedDocumentsCount();
            for (int i = 0; i < nDocCount; i++)
            {
                FlexDocument doc = TallaTorDockingManager.GetNormalDockedDocument(i);
                // Minimized, undocked and not-yet-laid-out documents add no width.
                if (doc.DocumentState == WindowState.Minimized || doc.IsDocked() == false
                    || doc.FirstLayoutDone == false)
                    continue;

                // The first counted document adds its DockedWidth and each later one adds
                // DockedWidth + 3; for widths 200, 300, 100 the sum is 200 + 303 + 103 = 606.
                if (dWidth == 0)
                    dWidth = doc.DockedWidth;
                else
                    dWidth += doc.DockedWidth + 3;
            }

            // When the sum passes the frame width minus the right-edge margin, the margin is
            // added; for a frame of 800 and margin 20, a sum of 790 becomes 810, while 606 stays
            // 606.
            if (dWidth > TallaTorDockingManager.MDIParent.MDIFrame.Width - TallaTor.SystemManager.FlexParameters.TableStyleRightEdgeMargin)
                dWidth += TallaTor.SystemManager.FlexParameters.TableStyleRightEdgeMargin;

            // The result is never narrower than the MDI frame; in the examples above 606 gives 800
            // and 810 stays 810.
            return Math.Max(dWidth, TallaTorDockingManager.MDIParent.MDIFrame.Width);
        }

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

        public Point LocationAtMDIFrame
        {
            get
            {
                // Invalid bounds give a NaN point rather than a converted one.
                if (!TallaTorUtil.IsBoundsValid(this))
                    return new Point(double.NaN, double.NaN);

                // The panel's origin is mapped to screen coordinates, then into the MDI frame.
                Point ptScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Point ptLocationAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptScreenCoord);
                return ptLocationAtMDIFrame;
            }
        }

        internal void AddChild(UIElement child)
        {
            // Adding an existing child does nothing, so duplicates never enter Children.
            if (Children.Contains(child))
                return;

            Children.Add(child);
        }

        internal void RemoveChild(UIElement child)
        {
            // Removing an element that is not a child does nothing.
            if (!Children.Contains(child))
                return;

            Children.Remove(child);
        }

        internal void ArrangeZOrder()
        {
            this.BringToFront(null);
        }

        /// <summary>
        /// A non-null elementTop that is not a child ends the call; null restacks without changing
        /// the active document. Z-indexes are then assigned upward in bands: minimized documents,
        /// non-document elements, docked non-maximized inactive documents, the active docked one,
        /// inactive maximized documents, the active maximized one, remaining documents other than
        /// elementTop, and finally elementTop.
        /// </summary>
        public void BringToFront(FrameworkElement elementTop)
        {
            if (elementTop != null && !Children.Contains(elementTop))
                return;

            TallaTorUtil.BringToFront(this);

            FlexDocument activeDocument = null;
            if (elementTop != null && elementTop is FlexDocument)
            {
                FlexDocument doc = elementTop as FlexDocument;
                TallaTorDockingManager.ActiveDocument = doc;
                activeDocument = doc;
            }

            int nCount = Children.Count, nIndex = 0;
            UIElement[] children = new UIElement[nCount];
            Children.CopyTo(children, 0);

            ListSorter comparer = new ListSorter();
            Array.Sort(children, comparer);
            List<UIElement> childrenList = new List<UIElement>();

            int i;
            for (i = 0; i < nCount; i++)
            {
                UIElement child = children[i];
                // Null entries from the sorted copy are dropped before banding.
                if (child != null)
                    childrenList.Add(child);
            }

            int nChildren = childrenList.Count;
            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                if (child is FlexDocument)
                {
                    FlexDocument doc = child as FlexDocument;
                    if (doc.DocumentState == WindowState.Minimized)
                    {
                        // Each placed child is removed from the list, so i and the count step back
                        // to re-examine the element that moved into this index.
                        TallaTorUtil.SetChildZIndex(child, nIndex++);
                        nChildren--;
                        i--;
                        childrenList.Remove(child);
                    }
                }
            }

            // ZOrder Tools
            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                if (!(child is FlexDocument))
                {
                    TallaTorUtil.SetChildZIndex(child, nIndex++);
                    nChildren--;
                    i--;
                    childrenList.Remove(child);
                }
            }

            // ZOrder normal docked documents a lower z-index than active one
            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                FlexDocument doc = child as FlexDocument;
                // The active document is excluded here so it can be stacked above the other docked
                // documents.
                if (doc.IsDocked() && doc.DocumentState != WindowState.Maximized && doc != activeDocument)
                {
                    TallaTorUtil.SetChildZIndex(child, nIndex++);
                    nChildren--;
                    i--;
                    childrenList.Remove(child);
                }
            }
            // Contains guards against an active document already placed in the minimized band.
            if (activeDocument != null && activeDocument.IsDocked() && activeDocument.DocumentState != WindowState.Maximized && childrenList.Contains(activeDocument))
            {
                TallaTorUtil.SetChildZIndex(activeDocument, nIndex++);
                nChildren--;
                childrenList.Remove(activeDocument);
            }

            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                FlexDocument doc = child as FlexDocument;
                if (doc.DocumentState == WindowState.Maximized && doc != activeDocument)
                {
                    TallaTorUtil.SetChildZIndex(child, nIndex++);
                    nChildren--;
                    i--;
                    childrenList.Remove(child);
                }
            }
            // A maximized active document lands above all other maximized ones.
            if (activeDocument != null && activeDocument.DocumentState == WindowState.Maximized)
            {
                TallaTorUtil.SetChildZIndex(activeDocument, nIndex++);
                nChildren--;
                childrenList.Remove(activeDocument);
            }

            // What remains is undocked, non-minimized, non-maximized documents; all but elementTop
            // get the next indexes.
            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                FlexDocument doc = child as FlexDocument;
                if (doc != elementTop)
                {
                    TallaTorUtil.SetChildZIndex(child, nIndex++);
                    nChildren--;
                    i--;
                    childrenList.Remove(child);
                }
            }

            // ZOrder Document on top
            for (i = 0; i < nChildren; i++)
            {
                UIElement child = childrenList[i];
                TallaTorUtil.SetChildZIndex(child, nIndex++);
                nChildren--;
                i--;
                childrenList.Remove(child);
            }
        }

        internal void SetDefaultFocus()
        {
            // Focus is set in turn on each visible, non-minimized document in Children order.
            foreach (UIElement childControl in Children)
            {
                if (childControl is FlexDocument)
                {
                    FlexDocument doc = childControl as FlexDocument;
                    if (doc.DocumentState != WindowState.Minimized && doc.Visibility == System.Windows.Visibility.Visible)
                    {
                        TallaTorUtil.SetFocus(doc);
                    }
                }
            }
        }

        public void SetBounds(Rect rectBounds)
        {
            // Without a parent, or with empty or NaN bounds, or when the util reports the panel
            // not ready, nothing is arranged.
            if (Parent == null)
                return;

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;

            // Arranging is skipped only when the bounds are equal, no size change is pending, an
            // arrange pass has run and the arrange is still valid.
            if (Bounds == rectBounds && !m_bSizeChanged
                && TallaTorUtil.GetPassInitialMeasure(this) // Call Arrange if ArrangeOverride is called even though the new size is the same as the old size.
                && IsArrangeValid)
                return;

            {
                // Setting Width/Height fires the property callbacks that set m_bSizeChanged; the
                // Arrange below clears it again.
                this.Width = rectBounds.Width;
                this.Height = rectBounds.Height;

                Arrange(rectBounds);
            }
        }

        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
                return;

            // Needs a visual parent, because the target position is converted into the parent's
            // coordinates.
            DependencyObject elementParent = this.Parent;
            if (elementParent == null || !(elementParent is Visual))
                return;

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this)
                || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top)
                || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
                return;

            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged
                 && TallaTorUtil.GetPassInitialMeasure(this) // Call Arrange if ArrangeOverride is called even though the new size is the same as the old size.
                && IsArrangeValid)
                return;

            // In the designer the top-left is used as a screen point unchanged; otherwise it is
            // mapped from MDI-frame to screen coordinates first.
            Point ptScreenCoord = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if (!DesignMode)
                ptScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            Visual visualParent = this.Parent as Visual;
            Point ptLocationAtParent = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, ptScreenCoord);

            {
                Width = rectNewBoundsAtMDIFrameCoord.Width;
                Height = rectNewBoundsAtMDIFrameCoord.Height;

                Arrange(new Rect(ptLocationAtParent, rectNewBoundsAtMDIFrameCoord.Size));
            }
        }

        internal Size LeftButtonDownSize
        {
            get
            {
                return m_szLeftButtonDownSize;
            }
            set
            {
                m_szLeftButtonDownSize = value;
            }
        }

        public virtual void SaveStartInformation()
        {
            // Snapshots the current explicit Width and Height, which may be NaN when unset.
            LeftButtonDownSize = new Size(Width, Height);
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDIDocumentsArea))
                return;

            MDIDocumentsArea area = sender as MDIDocumentsArea;
            area.WidthChangedEvent();
        }

        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDIDocumentsArea))
                return;

            MDIDocumentsArea area = sender as MDIDocumentsArea;
            area.HeightChangedEvent();
        }

        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
        }

        internal void UpdateMDIDocumentArea()
        {
            if (DesignMode)
                return;

            if (!TallaTorDockingManager.Settings.FullView || TallaTorDockingManager.DoingAnimation)
                return;

            double dWidth = CaculatWidth_FullView();
            // Changes under one unit are ignored while the measure is valid; for Width 800.4 and a
            // computed 800 nothing happens.
            if (!(Math.Abs(Width - dWidth) >= 1) && IsMeasureValid)
                return;

            Rect bounds = Bounds;
            // With empty bounds only Width is set and no arrange is done.
            if (bounds.IsEmpty)
            {
                Width = dWidth;
                return;
            }

            // Keeps the current left, top and height and changes only the width.
            SetBounds(new Rect(bounds.Left, bounds.Top, dWidth, bounds.Height));
        }

        private double TranslateEndWidth
        {
            get { return m_dTranslateEndWidth; }
            set { m_dTranslateEndWidth = value; }
        }

        private double TranslateStartWidth
        {
            get { return m_dTranslateStartWidth; }
            set { m_dTranslateStartWidth = value; }
        }

        internal void StopAnimateTranslation()
        {
            TranslateStartWidth = double.NaN;
            TranslateEndWidth = double.NaN;
        }

        internal void TranslateWidth()
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            double dNewWidth = CaculatWidth_FullView();
            double dDifference = dNewWidth - this.Width;

            // The first call records the current Width as start and the computed width as end;
            // while both are set, CaculatWidth_FullView returns Width, so the difference added to
            // the end is zero.
            if (double.IsNaN(TranslateStartWidth) || double.IsNaN(TranslateEndWidth))
            {
                TranslateStartWidth = this.Width;
                TranslateEndWidth = TranslateStartWidth + dDifference;
            }
            else
            {
                TranslateEndWidth += dDifference;
            }
            
            // The target width is never below the MDI frame width.
            TranslateEndWidth = Math.Max(TranslateEndWidth, TallaTorDockingManager.MDIParent.MDIFrame.Width);
        }

        internal void AnimateTranslation(int nCurrentStep, int nMaxSteps)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (double.IsNaN(TranslateStartWidth) || double.IsNaN(TranslateEndWidth))
                return;

            Rect rcBounds = Bounds;
            // Linear interpolation between start and end; with start 800, end 1000, step 3 of 10:
            // 800 + 200 * 3 / 10 = 860.
            double dNewWidth = TranslateStartWidth + (TranslateEndWidth - TranslateStartWidth) * nCurrentStep / nMaxSteps;
            // The top is forced to 0 and the height kept, then the extended scroll bar is updated
            // to the new width.
            SetBounds(new Rect(rcBounds.X, 0, dNewWidth, this.Height));
            TallaTorDockingManager.MDIParent.UpdateExtendedScrollBar();
        }

        public void Refresh()
        {
            // Refreshing is skipped while the MDI parent is closing, except in the designer.
            if ((!DesignMode)
                && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            Rect rcBounds = Bounds;
            if (rcBounds.IsEmpty)
                return;

            // Remembers which dimensions were auto (NaN) so they can be restored after the forced
            // arrange.
            bool bNaNWidth = Double.IsNaN(Width);
            bool bNaNHeight = Double.IsNaN(Height);

            // Explicit Width/Height equal to the current bounds plus an invalidated measure make
            // Arrange run at the same bounds; auto dimensions are then reset to NaN.
            this.InvalidateMeasure();
            Width = rcBounds.Width;
            Height = rcBounds.Height;
            Arrange(rcBounds);

            if (bNaNWidth)
                Width = Double.NaN;

            if (bNaNHeight)
                Height = Double.NaN;
        }
	}
}
