/*
 * Keeps a docked, tabbed or floating document panel in step with its state: it adds or removes its
 * caption, side and bottom panels, border and content, coerces its size, and positions its
 * dividers. It also runs the full-view sliding animation. Translate and adjust calls build up a
 * start, an end and a correction, each held as NaN while unset. AnimatedDocument then interpolates
 * between them step by step, and StopAnimatedDocuments clears them. Changes to document state and
 * ID are pushed on to the docking manager, the stored settings and any parent tab sheet with its
 * children, so one change can spread to related documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Management;
using System.Management.Instrumentation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.ComponentModel;
using TallaTor.MathUtil;

namespace TallaTor
{
    public partial class FlexDocument : Panel
    {

        /// <summary>
        /// Coercion hook for Content that returns the value unchanged, so derived documents can
        /// override it to filter or replace content.
        /// </summary>
        protected virtual object OnCoerceContent(DependencyObject sender, Object value)
        {
            return value;
        }

        /// <summary>
        /// Static property-changed callback that forwards to the instance overload, ignoring any
        /// sender that is not a FlexDocument.
        /// </summary>
        private static void ContentChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexDocument))
                return;
            FlexDocument document = sender as FlexDocument;
            document.ContentChangedEvent(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Keeps ContentLoadedEvent in step with the content's load state, raises ContentChanged,
        /// and then makes sure the new content sits in Children.
        /// </summary>
        protected virtual void ContentChangedEvent(Object oldContent, Object newContent)
        {
            if (oldContent != null)
            {

                FrameworkElement oldcontent = oldContent as FrameworkElement;
                // The outgoing content no longer matters, so the signal is raised to release
                // anything waiting on it before its Loaded handler is removed.
                ContentLoadedEvent.Set();
                if (oldcontent != null)
                    oldcontent.Loaded -= new RoutedEventHandler(Content_Loaded);
            }
            if (newContent != null)
            {
                FrameworkElement newcontent = newContent as FrameworkElement;
                // Content that is not a FrameworkElement has no Loaded event to wait for, so it
                // counts as loaded at once, as does content that is already loaded.
                if (newcontent == null || newcontent.IsLoaded)
                    ContentLoadedEvent.Set();
                else
                {
                    // The signal stays reset until Content_Loaded fires for this element.
                    ContentLoadedEvent.Reset();
                    newcontent.Loaded += new RoutedEventHandler(Content_Loaded);
                }
            }
            // Subscribers are told before the IsInitialized check, so they hear about changes made
            // while the document is still initializing, even though Children is not touched then.
            if (ContentChanged != null)
                ContentChanged(this, new DependencyPropertyChangedEventArgs(ContentProperty, oldContent, newContent));
            if (!IsInitialized)
                return;
            if (newContent != null && newContent is UIElement)
            {
                UIElement newcontent = newContent as UIElement;
                if (!Children.Contains(newcontent))
                    Children.Add(newcontent);
            }
            // With Content cleared, a child that is not part of the document's own chrome (see
            // IsExternalChild) is promoted to Content; if several qualify, the last one in
            // Children order is assigned last.
            if (newContent == null)
            {
                foreach (UIElement e in this.Children)
                {
                    if (e != null && IsExternalChild(e))
                    {
                        this.Content = e;
                    }
                }
            }
            Refresh();
        }//end of ContentChangedEvent

        /// <summary>
        /// Pulls a floating full-view document back horizontally so part of it stays inside the
        /// documents area; minimized, hidden or parentless documents and non-full-view mode are
        /// left alone.
        /// </summary>
        public void EnsureVisible()
        {
            if (DocumentState == WindowState.Minimized || !TallaTorDockingManager.Settings.FullView || Parent == null || Visibility == System.Windows.Visibility.Hidden)
                return;
            MDIDocumentsArea objDocsArea = this.Parent as MDIDocumentsArea;
            double documentsarea_width = objDocsArea.Width;
            double dNewX = m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView.X;
            // Keeps at least 24 units on screen at the left edge: with Width 300 and X -400, -400
            // + 300 = -100 is at most 24, so X becomes 24 - 300 = -276 and the right 24 units
            // remain visible.
            if (((dNewX + Width) <= 24.0f))
                dNewX = 24.0f - Width;
            // Likewise on the right: with an area width of 1000 and X 990, 990 + 24 is at least
            // 1000, so X becomes 976.
            if ((dNewX + 24.0f) >= documentsarea_width)
                dNewX = documentsarea_width - 24.0f;
            // Movements smaller than the tolerance are dropped, so no re-arrange is made for
            // rounding-level differences.
            if (Math.Abs(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView.X - dNewX) < FlexConstants.m_dTolerance)
                return;
            m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView.X = dNewX;
            Rect rectBoundsAtDockingManager = new Rect(m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView, new Size(Width, Height));
            InvalidateArrange();
            Arrange(rectBoundsAtDockingManager);
        }//end of EnsureVisible

        /// <summary>
        /// Applies the full-view setting to this document and tells its caption panel and minimized
        /// bar to update their full-view display.
        /// </summary>
        internal void UpdateFullView()
        {
            if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView)
            {
                // Full view does not allow maximized documents, so the state field is set to
                // Normal directly; this skips the DocumentState setter, which means no
                // PreviousDocumentState is recorded and nothing is passed on to tab sheets.
                if (DocumentState == WindowState.Maximized)
                {
                    m_nDocumentState = WindowState.Normal;
                    m_CaptionPanel.UpdateDocumentState();
                }
            }
            m_CaptionPanel.UpdateFullView();
            if (m_MinimizedBar != null)
                m_MinimizedBar.UpdateFullView();
        }//end of UpdateFullView

        /// <summary>
        /// Places the splitters that border a docked document along its edges, in MDI frame
        /// coordinates; nothing is done while undocked, while animating, or when the bounds are
        /// empty.
        /// </summary>
        protected virtual void UpdateDividers()
        {
            if (!IsDocked() || IsAnimating)
                return;
            Rect rectBoundsAtCoverParentForm = BoundsAtMDIFrame;
            if (rectBoundsAtCoverParentForm.IsEmpty)
                return;
            foreach (FlexSplitter objDivider in LeftDividers)
            {
                // When this document is the manager's RightDocument, a left divider keeps its own
                // height and Y; otherwise it spans the document's full height, sitting just left
                // of the document's X.
                double divider_height = (this == TallaTorDockingManager.RightDocument) ? objDivider.Height : rectBoundsAtCoverParentForm.Height;
                double divider_y = (this == TallaTorDockingManager.RightDocument) ? objDivider.BoundsAtMDIFrame.Y : rectBoundsAtCoverParentForm.Y;
                objDivider.SetBoundsAtMDIFrameCoord(new Rect(rectBoundsAtCoverParentForm.X - objDivider.Width, divider_y,
                    objDivider.Width, divider_height));
            }
            foreach (FlexSplitter objDivider in RightDividers)
            {
                // The same rule mirrored: for the LeftDocument, right dividers keep their own
                // height and Y; otherwise they span the full height at the document's right edge.
                double divider_height = (this == TallaTorDockingManager.LeftDocument) ? objDivider.Height : rectBoundsAtCoverParentForm.Height;
                double divider_y = (this == TallaTorDockingManager.LeftDocument) ? objDivider.BoundsAtMDIFrame.Y : rectBoundsAtCoverParentForm.Y;
                objDivider.SetBoundsAtMDIFrameCoord(new Rect(rectBoundsAtCoverParentForm.Right, divider_y,
                    objDivider.Width, divider_height));
            }
            foreach (FlexSplitter objDivider in TopDividers)
            {
                // Top dividers sit just above the document; they keep their own width and X only
                // when this is the BottomDocument, otherwise they span the document's width.
                double divider_width = (this == TallaTorDockingManager.BottomDocument) ? objDivider.Width : rectBoundsAtCoverParentForm.Width;
                double divider_x = (this == TallaTorDockingManager.BottomDocument) ? objDivider.BoundsAtMDIFrame.X : rectBoundsAtCoverParentForm.X;
                objDivider.SetBoundsAtMDIFrameCoord(new Rect(divider_x, rectBoundsAtCoverParentForm.Y - objDivider.Height, divider_width, objDivider.Height));
            }
            foreach (FlexSplitter objDivider in BottomDividers)
            {
                // Bottom dividers sit at the document's bottom edge; they keep their own width and
                // X only when this is the TopDocument.
                double divider_width = (this == TallaTorDockingManager.TopDocument) ? objDivider.Width : rectBoundsAtCoverParentForm.Width;
                double divider_x = (this == TallaTorDockingManager.TopDocument) ? objDivider.BoundsAtMDIFrame.X : rectBoundsAtCoverParentForm.X;
                objDivider.SetBoundsAtMDIFrameCoord(new Rect(divider_x, rectBoundsAtCoverParentForm.Bottom, divider_width, objDivider.Height));
            }
        }//end of UpdateDividers

        /// <summary>
        /// Builds up a correction to the animation end point in full view: the first call stores
        /// the offset as it is, and later calls subtract from it. For example, 10 and then 4 give
        /// 6. NaN offsets are ignored.
        /// </summary>
        internal void AdjustTranslation(double dOffset)
        {
            if (!TallaTorDockingManager.Settings.FullView || Double.IsNaN(dOffset))
                return;
            if (Double.IsNaN(TranslateAdjustOffset))
                TranslateAdjustOffset = dOffset;
            else
                TranslateAdjustOffset -= dOffset;
        }//end of AdjustTranslation

        /// <summary>
        /// Folds any pending correction into the end point and clears it; with an end of 200 and a
        /// correction of 6, the end becomes 194. The step arguments are not read.
        /// </summary>
        internal void ResetAdjustTranslation(int nAnimationStep, int nMaxAnimationSteps)
        {

            if (Double.IsNaN(TranslateAdjustOffset))
                return;
            TranslateEndAtMDIFrame -= TranslateAdjustOffset;
            TranslateAdjustOffset = Double.NaN;
        }//end of ResetAdjustTranslation

        /// <summary>
        /// Sets up or extends a leftward slide in full view: the first call takes the current left
        /// edge as the start, and later calls move the end further left.
        /// </summary>
        internal void TranslateDocumentToLeft(double dTranslation)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;
            // For example, a left edge of 300 and a translation of 100 give start 300 and end 200;
            // a second call with 50 moves the end to 150.
            if (Double.IsNaN(TranslateStartAtMDIFrame) || Double.IsNaN(TranslateEndAtMDIFrame))
            {
                TranslateStartAtMDIFrame = BoundsAtMDIFrame.Left;
                TranslateEndAtMDIFrame = TranslateStartAtMDIFrame - dTranslation;
            }
            else
                TranslateEndAtMDIFrame -= dTranslation;
        }//end of TranslateDocumentToLeft

        /// <summary>
        /// Places the document at one animation step between the start and the end, with any
        /// pending correction already taken off the end; it does nothing until
        /// TranslateDocumentToLeft has set both.
        /// </summary>
        internal void AnimatedDocument(int nCurrentStep, int nMaxSteps)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;
            if (Double.IsNaN(TranslateStartAtMDIFrame) || Double.IsNaN(TranslateEndAtMDIFrame))
                return;
            double dTranslateEndAtMDIFrame = TranslateEndAtMDIFrame;
            if (!Double.IsNaN(TranslateAdjustOffset))
                dTranslateEndAtMDIFrame -= TranslateAdjustOffset;
            // Linear interpolation: start 100, end -200, step 3 of 10 gives 100 + (-300) * 3 / 10
            // = 10; the multiply happens in double before the division by nMaxSteps.
            double dX = TranslateStartAtMDIFrame + (dTranslateEndAtMDIFrame - TranslateStartAtMDIFrame) * nCurrentStep / nMaxSteps;
            // The vertical position follows the frame's screen split, moved up by its value, or is
            // 0 when no split is set.
            double dY = Double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0.0 : -TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;
            SetBoundsAtMDIFrameCoord(new Rect(dX, dY, Width, Height));
        }//end of AnimatedDocument

        /// <summary>
        /// Clears start, end and correction back to NaN, the "no slide pending" marker, but only
        /// once the document is no longer animating.
        /// </summary>
        internal void StopAnimatedDocuments()
        {
            if (IsAnimating)
                return;
            TranslateStartAtMDIFrame = Double.NaN;
            TranslateEndAtMDIFrame = Double.NaN;
            TranslateAdjustOffset = Double.NaN;
        }//end of StopAnimatedDocuments

        /// <summary>
        /// Full-view only: asks the docking manager to slide the listed documents left by the same
        /// amount.
        /// </summary>
        protected void TranslateBehindDocumentsToLeft(List<long> lsTranslatedDocIDs, double dTranslation)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;
            TallaTorDockingManager.TranslateDocumentsToLeft(lsTranslatedDocIDs, dTranslation);
        }//end of TranslateBehindDocumentsToLeft

        /// <summary>
        /// In full view, when the client area is wider than the frame, limits a horizontal scroll
        /// of it and stores the scroll start and end on the client area.
        /// </summary>
        protected void TranslateMDIClientArea(double dShift)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;
            double dCoverParentFormWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            Rect rectBoundsAtCoverParentForm = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
            double dClientAreaFullWidth = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();
            if (dClientAreaFullWidth > dCoverParentFormWidth)
            {//so it would be necessary to translate client area
                // A leftward shift may not go past the overflow: with a frame of 1000, a full
                // width of 1500 and a shift of -800, the shift becomes max(-800, -500) = -500.
                if (dShift < 0.0) //left
                    dShift = Math.Max(dShift, dCoverParentFormWidth - dClientAreaFullWidth);
                // The left edge may not move right past 0, so a shift that would make Left
                // positive is cut to exactly -Left.
                if ((dShift + rectBoundsAtCoverParentForm.Left) > 0.0)
                    dShift = -rectBoundsAtCoverParentForm.Left;
                // The right edge, plus this document's docked width, must still reach the frame's
                // right edge; if it would not, the shift is raised until it does.
                if ((dShift + rectBoundsAtCoverParentForm.Right + DockedWidth) < dCoverParentFormWidth)
                    dShift = dCoverParentFormWidth - rectBoundsAtCoverParentForm.Right - DockedWidth;
                TallaTorDockingManager.MDIParent.MDIClientArea.ScrollStartAtMDIFrame = rectBoundsAtCoverParentForm.Left;
                TallaTorDockingManager.MDIParent.MDIClientArea.ScrollEndAtMDIFrame = TallaTorDockingManager.MDIParent.MDIClientArea.ScrollStartAtMDIFrame + dShift;
            }
        }//end of TranslateMDIClientArea

        /// <summary>
        /// Attaches the caption panel only when it has a positive measured size and the document is
        /// taller than twice the border offset; otherwise it detaches it.
        /// </summary>
        internal void UpdateCaptionPanel()
        {
            double measure = m_CaptionPanel.MeasureSize();
            bool bMaximizeDocument = (DocumentState == WindowState.Maximized);
            double dCaptionPanelPosOffset = bMaximizeDocument ? 0.0 : BorderThickness;
            double doc_width = Width;
            bool bShowCaptionPanel = true;
            // With a border of 4 in the normal state, a height of 8 or less hides the caption;
            // maximized documents use an offset of 0, so any positive height is enough.
            if (measure <= 0.0 || Height <= dCaptionPanelPosOffset * 2)
                bShowCaptionPanel = false;
            if (m_CaptionPanel != null)
            {
                if (bShowCaptionPanel)
                {
                    // The caption is only added once the document itself has a parent, and never
                    // twice.
                    if (Parent != null && m_CaptionPanel.Parent == null)
                        Children.Add(m_CaptionPanel);
                }
                else
                {
                    if (m_CaptionPanel.Parent != null)
                        TallaTorUtil.DisConnectFromParent(m_CaptionPanel);
                }
            }
        }//end of UpdateCaptionPanel

        /// <summary>
        /// Keeps the bottom panel in Children only while its measured height is positive and not
        /// NaN, adding or removing it as needed.
        /// </summary>
        internal void UpdateBottomPanel()
        {
            if (m_BottomPanel == null)
                return;
            bool bMaximizeDocument = (DocumentState == WindowState.Maximized);
            double dBottomPanelPosOffset = bMaximizeDocument ? 0.0 : BorderThickness;
            double doc_width = Width;
            double dBottomPanelHeight = m_BottomPanel.MeasureSize();
            if (dBottomPanelHeight <= 0.0 || Double.IsNaN(dBottomPanelHeight))
            {
                if (Children.Contains(m_BottomPanel))
                    Children.Remove(m_BottomPanel);
            }
            else
            {
                if (!Children.Contains(m_BottomPanel))
                    Children.Add(m_BottomPanel);
            }
        }//end of UpdateBottomPanel

        /// <summary>
        /// Keeps the left panel in Children only while its measured width is positive and not NaN.
        /// </summary>
        internal void UpdateLeftPanel()
        {
            if (m_LeftPanel == null)
                return;
            bool bMaximizeDocument = (DocumentState == WindowState.Maximized);
            double dLeftPanelPosOffset = bMaximizeDocument ? 0.0 : BorderThickness;
            double dTopOffset = (m_CaptionPanel.Bounds.IsEmpty) ? 0.0 : m_CaptionPanel.Height;
            double dBottomOffset = (m_BottomPanel.Bounds.IsEmpty) ? 0.0 : m_BottomPanel.Height;
            double doc_height = Height;
            double dLeftPanelWidth = m_LeftPanel.MeasureSize();
            if (dLeftPanelWidth <= 0.0 || Double.IsNaN(dLeftPanelWidth))
            {
                if (Children.Contains(m_LeftPanel))
                    Children.Remove(m_LeftPanel);
            }
            else
            {
                if (!Children.Contains(m_LeftPanel))
                    Children.Add(m_LeftPanel);
            }
        }//end of UpdateLeftPanel

        /// <summary>
        /// Keeps the right panel in Children only while its measured width is positive and not NaN.
        /// </summary>
        internal void UpdateRightPanel()
        {
            if (m_RightPanel == null)
                return;
            bool bMaximizeDocument = (DocumentState == WindowState.Maximized);
            double dRightPanelPosOffset = bMaximizeDocument ? 0.0 : BorderThickness;
            double dTopOffset = (m_CaptionPanel.Bounds.IsEmpty) ? 0.0 : m_CaptionPanel.Height;
            double dBottomOffset = (m_BottomPanel.Bounds.IsEmpty) ? 0.0 : m_BottomPanel.Height;
            double doc_height = Height;
            double dRightPanelWidth = m_RightPanel.MeasureSize();
            if (dRightPanelWidth <= 0.0 || Double.IsNaN(dRightPanelWidth))
            {
                if (Children.Contains(m_RightPanel))
                    Children.Remove(m_RightPanel);
            }
            else
            {
                if (!Children.Contains(m_RightPanel))
                    Children.Add(m_RightPanel);
            }
        }//end of UpdateRightPanel

        /// <summary>
        /// Adds the border once the document has a parent; tab-page documents get no border, and
        /// this method only adds and never removes it.
        /// </summary>
        protected void UpdateBorder()
        {
            if (Parent != null && m_Border.Parent == null && DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                Children.Add(m_Border);
        }//end of UpdateBorder

        /// <summary>
        /// Gives floating documents the default drop shadow and clears it for docked documents or
        /// in design mode.
        /// </summary>
        internal void UpdateShaderPanel()
        {
            // While the manager is animating, the value is written to OriginalEffect instead of
            // Effect, so the shadow currently shown is not replaced mid-animation.
            if (TallaTorDockingManager.DoingAnimation)
            {
                m_ShaderPanel.OriginalEffect = (IsDocked() || DesignMode) ? null : TallaTorUtil.DefaultDropShadowEffect();
            }
            else
            {
                m_ShaderPanel.Effect = (IsDocked() || DesignMode) ? null : TallaTorUtil.DefaultDropShadowEffect();
            }
        }//end of UpdateShaderPanel

        /// <summary>
        /// Static Width callback that forwards to the instance handler for FlexDocument senders
        /// only.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexDocument))
                return;
            FlexDocument document = sender as FlexDocument;
            document.WidthChangedEvent();
        }

        /// <summary>
        /// Static Width coercion that hands FlexDocument senders to the overridable OnCoerceWidth
        /// and passes other values through unchanged.
        /// </summary>
        private static object CoerceWidth(DependencyObject sender, Object value)
        {
            if (!(sender is FlexDocument))
                return value;
            FlexDocument document = sender as FlexDocument;
            return document.OnCoerceWidth(sender, value);
        }

        /// <summary>
        /// Coerces a new Width: design mode passes values through; NaN or non-positive values fall
        /// back to the last coerced width, and other values are raised to the minimum document
        /// width.
        /// </summary>
        protected virtual object OnCoerceWidth(DependencyObject sender, Object value)
        {
            if (DesignMode)
                return value;
            DocSettings objSettings = null;
            // When stored settings exist for this ID but none are attached to the document yet,
            // the current width is kept and the requested value is rejected.
            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref objSettings))
            {
                if (m_DocumentSettings == null)
                {
                    return base.Width;
                }
            }
            if (!(value is double))
                return value;
            double dWidth = (double)value;
            if (Double.IsNaN(dWidth) || dWidth <= 0.0)
                return m_dCocercedWidth;
            // For example, with a minimum of 50, a request of 30 becomes 50 and is remembered for
            // later fallbacks.
            m_dCocercedWidth = Math.Max(dWidth, SystemManager.FlexParameters.MinimumDocumentWidth);
            return m_dCocercedWidth;
        }//end of CoerceWidth

        /// <summary>
        /// Static Height coercion that hands FlexDocument senders to the overridable
        /// OnCoerceHeight.
        /// </summary>
        private static object CoerceHeight(DependencyObject sender, Object value)
        {
            if (!(sender is FlexDocument))
                return value;
            FlexDocument document = sender as FlexDocument;
            return document.OnCoerceHeight(sender, value);
        }

        /// <summary>
        /// Height counterpart of OnCoerceWidth: it keeps the current height while settings exist
        /// without attached document settings, falls back on bad values, and clamps to the minimum
        /// document height.
        /// </summary>
        protected virtual object OnCoerceHeight(DependencyObject sender, Object value)
        {
            if (DesignMode)
                return value;
            DocSettings objSettings = null;
            if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref objSettings))
            {
                if (m_DocumentSettings == null)
                {
                    return base.Height;
                }
            }
            if (!(value is double))
                return value;
            double dHeight = (double)value;
            if (Double.IsNaN(dHeight) || dHeight <= 0.0)
                return m_dCocercedHeight;
            m_dCocercedHeight = Math.Max(dHeight, SystemManager.FlexParameters.MinimumDocumentHeight);
            return m_dCocercedHeight;
        }//end of CoerceHeight

        /// <summary>
        /// Flags the size as changed; in design mode it also copies the new width into the stored
        /// bounds when those bounds exist.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
            if (DesignMode && !m_rectBounds.IsEmpty && !Double.IsNaN(base.Width))
                m_rectBounds.Width = base.Width;
        }//end of WidthChangedEvent

        /// <summary>
        /// Static Height callback that forwards to the instance handler for FlexDocument senders
        /// only.
        /// </summary>
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexDocument))
                return;
            FlexDocument document = sender as FlexDocument;
            document.HeightChangedEvent();
        }

        /// <summary>
        /// Flags the size as changed; in design mode it also copies the new height into the stored
        /// bounds when those bounds exist.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
            if (DesignMode && !m_rectBounds.IsEmpty && !Double.IsNaN(base.Height))
                m_rectBounds.Height = base.Height;
        }//end of HeightChangedEvent

        /// <summary>
        /// Re-runs the show-or-hide checks for all four side panels, starting with the bottom
        /// panel.
        /// </summary>
        internal void UpdateAllSidePanels()
        {
            UpdateBottomPanel();
            UpdateCaptionPanel();
            UpdateLeftPanel();
            UpdateRightPanel();
        }//end of UpdateAllSidePanels

        protected virtual void UpdateHistoricalPagesID()
        {
        }//virtual function and resolved in derived class

        /// <summary>
        /// Forwards the historical tool strip ID update to each side panel that exists.
        /// </summary>
        protected void UpdateHistoricalVirtualToolStripsID()
        {
            if (m_CaptionPanel != null)
                m_CaptionPanel.UpdateHistoricalVirtualToolStripsID();
            if (m_BottomPanel != null)
                m_BottomPanel.UpdateHistoricalVirtualToolStripsID();
            if (m_LeftPanel != null)
                m_LeftPanel.UpdateHistoricalVirtualToolStripsID();
            if (m_RightPanel != null)
                m_RightPanel.UpdateHistoricalVirtualToolStripsID();
        }//end of UpdateHistoricalVirtualToolStripsID

        /// <summary>
        /// Hides the document's rendering by clipping it to an empty rectangle, without changing
        /// its Visibility or layout size.
        /// </summary>
        public void MakeInvisible()
        {
            ClipToBounds = true;
            RectangleGeometry rgEmpty = new RectangleGeometry(new Rect(new Size(0.0, 0.0)), 0.0, 0.0);
            Clip = rgEmpty;
            VisualClip = rgEmpty;//else the logo would still display in iconicbar
        }//end of MakeInvisible

        /// <summary>
        /// Records the current size into the docked or undocked size that matches the docking mode,
        /// then restores the other dimension from the stored value.
        /// </summary>
        public virtual void UpdateSize()
        {
            // Tab pages always take the docked size, and nothing else is recorded for them.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                Width = DockedWidth;
                Height = DockedHeight;
                return;
            }
            // An undocked document remembers its floating size and refreshes itself.
            if (FlexDock == FLEX_DOCKING_ALIGN.NONE)
            {
                UndockedWidth = Width;
                UndockedHeight = Height;
                Refresh();
            }
            else
            {
                switch (FlexDock)
                {
                    // Top and bottom docking keeps the new height but forces the width back to
                    // DockedWidth; left and right docking does the reverse. Every docked case then
                    // re-lays out all documents.
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        DockedHeight = Height;
                        Width = DockedWidth;
                        break;
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        DockedWidth = Width;
                        Height = DockedHeight;
                        break;
                    default:
                        break;
                }//end switch
                TallaTorDockingManager.LayoutAllDocuments();
            }
        }//end of UpdateSize

        /// <summary>
        /// One-shot Loaded handler: it unsubscribes itself and then signals that the content has
        /// finished loading.
        /// </summary>
        protected void Content_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            element.Loaded -= new RoutedEventHandler(Content_Loaded);
            ContentLoadedEvent.Set();
        }//end of Content_Loaded

        #region virtual functions
        /// <summary>
        /// Hook called when the document becomes active; it is empty here so derived documents can
        /// override it.
        /// </summary>
        public virtual void Activate()
        {
        }//end of Activate

        /// <summary>
        /// Hook called when the document is deactivated; it is empty here so derived documents can
        /// override it.
        /// </summary>
        public virtual void Deactivate()
        {
        }//end of Deactivate
        #endregion virtual functions

        #region event
        /// <summary>
        /// Handler signature for ContentChanged; the arguments carry ContentProperty with the old
        /// and new content.
        /// </summary>
        public delegate void ContentChangedEventhandler(Object sender, DependencyPropertyChangedEventArgs e);

        public event ContentChangedEventhandler ContentChanged;
        #endregion event

        /// <summary>
        /// True when WPF's designer attached property reports that this element is being shown in a
        /// designer.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Document identifier. Changing it re-keys the manager's records, keeps the next-ID
        /// counter ahead of it, and enforces the reserved ID range.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Data")]
        [Browsable(true)]
        public long ID
        {
            get { return m_nID; }
            set
            {
                if (m_nID == value)
                    return;
                // The old ID is kept so the order list and the parent links can be moved from it
                // to the new one.
                long nOldID = m_nID;
                m_nID = value;
                if (DesignMode)
                    return;
                FlexDocument objExistDocument = TallaTorDockingManager.GetDocumentByID(value);
                // A temporary document that already holds this ID is marked discarded.
                if (objExistDocument != null && objExistDocument != this && objExistDocument.Temporary)
                {
                    objExistDocument.Discarded = true;
                    objExistDocument.Temporary = true;
                }
                // -1 marks an unassigned ID, so there is then no entry to remove from the order
                // list.
                if (nOldID != -1)
                    TallaTorDockingManager.MDIParent.Settings.RemoveDocIDFromOrderList(nOldID);
                TallaTorDockingManager.ChangeDocParentID(nOldID, value);
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.ID = value;
                // An ID at or above the counter pushes the counter to ID + 1, for example 120
                // makes it 121, and returns before the reserved-range check.
                if (m_nID >= SystemManager.FlexParameters.NextPresentationContainerID)
                {
                    SystemManager.FlexParameters.SetNextPresentationContainerID(m_nID + 1);
                    return;
                }
                // IDs below the user-defined start are accepted only when this document, or the
                // settings stored for the ID, were created by the suite; otherwise a message box
                // is shown and an exception is thrown.
                if (!CreatedByTallaTorSuite && ID < FlexConstants.m_nUserDefinedControlStartID)
                {
                    DocSettings objSettings = null;
                    if (!TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ID, ref objSettings) || !objSettings.CreatedByTallaTorSuite)
                    {
                        string csMessage = "The assigned document ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a document ID!";
                        MessageBox.Show(csMessage, "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        throw new Exception(csMessage);
                    }
                }
            }
        }//end of ID

        /// <summary>
        /// Caption button currently under the mouse; setting it repaints both the old and the new
        /// button and starts or hides the tooltip.
        /// </summary>
        internal CAPTION_BUTTONS_ID LastHitButtonID
        {
            get { return m_nLastHitButtonID; }
            set
            {
                if (m_nLastHitButtonID == value || m_CaptionPanel == null)
                    return;
                CAPTION_BUTTONS_ID nPreHitButtonID = LastHitButtonID;
                m_nLastHitButtonID = value;
                if (nPreHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                    m_CaptionPanel.InvalidateCaptionButton(nPreHitButtonID);
                if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                {
                    m_CaptionPanel.InvalidateCaptionButton(LastHitButtonID);
                    // When the tooltip already has a parent, a different timer interval is used
                    // than for a first hover.
                    CreateMouseHoverTimer(ToolTipControl.Parent != null ? m_nChangeToolTipTimerInterval : m_nHoverTimerInterval);
                }
                else
                    ToolTipControl.Hide();
            }
        }//end of LastHitButtonID

        /// <summary>
        /// Caption button that was hit when the left button went down.
        /// </summary>
        internal CAPTION_BUTTONS_ID HitButtonIDWhenLeftButtonPressed
        {
            get { return m_nHitButtonIDWhenLeftButtonPressed; }
            set { m_nHitButtonIDWhenLeftButtonPressed = value; }
        }

        /// <summary>
        /// Cursor position at left-button press, in MDI frame coordinates; CanMove measures drag
        /// distance from it.
        /// </summary>
        internal Point LeftButtonDownCursorPosAtMDIFrame
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrame; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrame = value; }
        }

        /// <summary>
        /// Document position at left-button press, in MDI frame coordinates.
        /// </summary>
        internal Point LeftButtonDownDocumentPosAtMDIFrame
        {
            get { return m_ptLeftButtonDownDocumentPosAtMDIFrame; }
            set { m_ptLeftButtonDownDocumentPosAtMDIFrame = value; }
        }

        /// <summary>
        /// Last cursor position seen, in MDI frame coordinates.
        /// </summary>
        internal Point PreCursorPosAtMDIFrame
        {
            get { return m_ptPreCursorPosAtMDIFrame; }
            set { m_ptPreCursorPosAtMDIFrame = value; }
        }

        /// <summary>
        /// Document size at left-button press.
        /// </summary>
        internal Size LeftButtonDownDocumentSize
        {
            get { return m_szLeftButtonDownDocumentSize; }
            set { m_szLeftButtonDownDocumentSize = value; }
        }

        /// <summary>
        /// Tells content apart from the document's own chrome: any non-null child other than the
        /// caption, side and bottom panels, the borders and the shader panel counts as external.
        /// </summary>
        internal virtual bool IsExternalChild(UIElement child)
        {
            if (child == null)
                return false;
            if (child == m_CaptionPanel || child == m_LeftPanel || child == m_RightPanel || child == m_BottomPanel
                || child == m_Border || child == m_ClientAreaBorder || child == m_ShaderPanel)
                return false;
            return true;
        }//end of IsExternalChild

        /// <summary>
        /// Flag set when another document takes over this document's ID while this one is
        /// temporary.
        /// </summary>
        internal bool Discarded
        {
            get { return m_bDiscarded; }
            set { m_bDiscarded = value; }
        }

        /// <summary>
        /// Hides the base IsFocused with the document's own focus flag; a document without a parent
        /// always reports false and ignores changes.
        /// </summary>
        internal new virtual bool IsFocused
        {
            get
            {
                if (Parent == null)
                    return false;
                return m_bIsFocused;
            }
            set
            {
                if (Parent == null || IsFocused == value)
                    return;
                m_bIsFocused = value;
                // Gaining focus takes focus away from the other documents and refreshes the MDI
                // title; the background is updated in both directions.
                if (m_bIsFocused)
                {
                    TallaTorDockingManager.DeFocusOtherDocuments(this);
                    TallaTorDockingManager.MDIParent.UpdateTitle();
                }
                UpdateBackground();
            }
        }//end of IsFocused

        /// <summary>
        /// State to return to; writes are ignored while a workspace is being imported, so the
        /// import does not overwrite it.
        /// </summary>
        internal WindowState PreviousDocumentState
        {
            get { return m_nPreviousDocumentState; }
            set
            {
                if (TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                    return;
                m_nPreviousDocumentState = value;
            }
        }

        /// <summary>
        /// Window state of the document. Setting it applies the new layout, saves it to settings
        /// after the first layout, and passes it on to the parent tab sheet and all its children.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual WindowState DocumentState
        {
            get { return m_nDocumentState; }
            set
            {
                if (m_nDocumentState == value)
                    return;
                // Maximized is refused outright in full view.
                if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView && value == WindowState.Maximized)
                    return;
                PreviousDocumentState = m_nDocumentState;
                SetDocumentState(value, false);
                if (m_ShaderPanel != null && m_ShaderPanel.Parent != null)
                    m_ShaderPanel.Refresh();
                if (DocumentSettings != null && FirstLayoutDone)
                    DocumentSettings.DocumentState = m_nDocumentState;
                if (!FirstLayoutDone)
                    return;
                DocTSSettings objTabSheetSettings = null;
                // The parent tab sheet's settings come from ParentTabSheetID when one is set (-1
                // means none); otherwise they are looked up from this document's ID.
                if (ParentTabSheetID != -1)
                {
                    DocSettings objSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(ParentTabSheetID, ref objSettings))
                        objTabSheetSettings = (DocTSSettings)objSettings;
                }
                else
                    objTabSheetSettings = TallaTorDockingManager.MDIParent.Settings.GetParentFlexDocumentTabSheetSettings(ID);
                if (objTabSheetSettings == null)
                    return;
                FlexDocument objTabSheet = TallaTorDockingManager.GetDocumentFromAllPlacesByID((FlexDocument)null, objTabSheetSettings.ID);
                // Each related document re-enters this setter, which returns at once for documents
                // already in the new state; this is what stops the spread from bouncing back and
                // forth.
                if (objTabSheet != null)
                    objTabSheet.DocumentState = value;
                objTabSheetSettings.DocumentState = value;
                foreach (long nChildID in objTabSheetSettings.CIDs)
                {
                    FlexDocument objChild = TallaTorDockingManager.GetDocumentFromAllPlacesByID((FlexDocument)null, nChildID);
                    if (objChild != null)
                        objChild.DocumentState = value;
                    DocSettings objChildSettings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(nChildID, ref objChildSettings))
                        objChildSettings.DocumentState = value;
                }
            }
        }//end of DocumentState

        /// <summary>
        /// Stores the state and refreshes the side panels and the MDI and caption buttons; when
        /// bJustValue is false it also performs the maximize, minimize or restore layout.
        /// </summary>
        internal void SetDocumentState(WindowState windowstate, bool bJustValue)
        {
            m_nDocumentState = windowstate;
            UpdateCaptionPanel();
            UpdateBottomPanel();
            UpdateLeftPanel();
            UpdateRightPanel();
            TallaTorDockingManager.MDIParent.CaptionPanel.UpdateMDIButtons();
            if (CaptionPanel != null)
                CaptionPanel.UpdateDocumentState();
            if (bJustValue)
                return;
            // Any state other than Maximized or Minimized is treated as restored.
            switch (m_nDocumentState)
            {
                case WindowState.Maximized:
                    SetMaximizedDocument(false);
                    break;
                case WindowState.Minimized:
                    SetMinimizedDocument();
                    break;
                default:
                    SetRestoredDocument(false);
                    break;
            }//end switch
        }//end of SetDocumentState

        /// <summary>
        /// Caption text; a change redraws the caption area, and setting the same value does
        /// nothing.
        /// </summary>
        public virtual string Title
        {
            get { return m_csTitle; }
            set
            {
                if (m_csTitle == value)
                    return;
                m_csTitle = value;
                if (m_CaptionPanel != null)
                    m_CaptionPanel.InvalidateCaptionArea();
            }
        }

        /// <summary>
        /// Document icon; when none is set, a new frame is built from the default icon's URI on
        /// each read.
        /// </summary>
        public virtual ImageSource Icon
        {
            get
            {
                if (m_Icon == null)
                {
                    Uri uriDefaultIcon = TallaTorUtil.GetDefaultIcon();
                    return BitmapFrame.Create(uriDefaultIcon);
                }
                return m_Icon;
            }
            set { m_Icon = value; }
        }

        /// <summary>
        /// Last hit-test result; CanMove compares it with the caption code.
        /// </summary>
        internal int HitResult
        {
            get { return m_nHitResult; }
            set { m_nHitResult = value; }
        }

        /// <summary>
        /// Reads the live mouse state rather than a stored flag.
        /// </summary>
        internal bool LeftButtonDown
        {
            get { return Mouse.LeftButton == MouseButtonState.Pressed; }
        }

        /// <summary>
        /// Decides whether a press may turn into a drag: an ongoing move, or a forced move by the
        /// manager for this document, allows it at once; otherwise a drag needs the normal state or
        /// a tab page, no caption button under the cursor, no running animation and a valid press
        /// point.
        /// </summary>
        internal virtual bool CanMove(MouseEventArgs e)
        {
            if (DuringMoving)
                return true;
            if (DocumentState != WindowState.Normal && DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                return false;
            if (TallaTorDockingManager.MovingControl && TallaTorDockingManager.ForcedActiveControl == this)
                return true;
            if (LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
                return false;
            if (m_AnimateDoc != null && m_AnimateDoc.IsAnimating)
                return false;
            Point ptLeftButtonDown = LeftButtonDownCursorPosAtMDIFrame;
            if (MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDown))
                return false;
            Point ptCursor = TallaTorUtil.GetMousePosAtMDIFrame();
            double dOffsetX = Math.Abs(ptCursor.X - ptLeftButtonDown.X);
            double dOffsetY = Math.Abs(ptCursor.Y - ptLeftButtonDown.Y);
            // A caption press becomes a move once the cursor travels 5 units on either axis; a
            // press at (100,100) with the cursor at (103,106) gives dY 6, so the move starts.
            if (e.LeftButton == MouseButtonState.Pressed && HitResult == HitTestValues.HTCAPTION && (dOffsetX >= 5.0 || dOffsetY >= 5.0))
                return true;
            return false;
        }//end of CanMove

        /// <summary>
        /// Flag telling whether the document is in resize mode.
        /// </summary>
        internal bool ResizeMode
        {
            get { return m_bResizeMode; }
            set { m_bResizeMode = value; }
        }
    }//end of class FlexDocument
}//end of namespace TallaTor
