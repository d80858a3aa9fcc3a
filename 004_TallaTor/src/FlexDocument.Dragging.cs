/*
 * Lets the user resize and move a document panel inside the MDI documents area with the mouse, and
 * cancel a move by flying the panel back to where it came from. While resizing, ResizingDocument
 * rebuilds the bounds on every mouse move from the cursor's offset since the button went down,
 * clamps them, stores the new size and applies it. FinishResizingDocument ends the resize.
 * MovingDocument detaches and undocks the panel on the first move of a drag, and on later moves
 * hit-tests the docking symbols and tab sheets. AbortMovingDocument cancels a move: it starts the
 * fly-back animation, then a worker thread waits for the animation's event and hands AbortMoving
 * to the UI dispatcher, which puts the panel back in its sheet, docked order or undocked bounds
 * and then sets Event. The static manager flags ResizingControl and MovingControl are raised
 * during an operation and cleared when it ends.
 */
using TallaTor;
using TallaTor.MathUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using System.Windows.Threading;

namespace TallaTor
{
    public partial class FlexDocument : Panel
    {
        #region Protected & internal functions
        /// <summary>
        /// Runs on each mouse move while resizing. Every rectangle is rebuilt from
        /// LeftButtonDownDocumentPosAtMDIFrame and LeftButtonDownDocumentSize plus the total cursor
        /// offset since LeftButtonDownCursorPosAtMDIFrame, so each call is absolute from the start
        /// of the drag rather than incremental. Nothing happens unless ResizeMode is set and the
        /// parent is an MDIDocumentsArea.
        /// </summary>
        protected virtual void ResizingDocument(MouseEventArgs e)
        {
            if (!ResizeMode)
            {
                return;
            }
            if (this.Parent == null || !(this.Parent is MDIDocumentsArea))
            {
                return;
            }
            // Capturing the mouse keeps move events arriving when the cursor leaves the panel
            // during a fast drag.
            if (!this.IsMouseCaptured)
            {
                this.CaptureMouse();
            }
            TallaTorUtil.SetFocus(this);
            MDIDocumentsArea objParentMDIDocScreen = this.Parent as MDIDocumentsArea;
            System.Windows.Rect rtMDIDocScreen = objParentMDIDocScreen.BoundsAtMDIFrame;
            // The static flag stays raised for the whole drag and is cleared only in
            // FinishResizingDocument.
            TallaTorDockingManager.ResizingControl = true;
            System.Windows.Rect rtOriginalSizes = Bounds;
            System.Windows.Point ptCursor = TallaTorUtil.GetMousePosAtMDIFrame();
            System.Windows.Point ptDocument = this.LeftButtonDownDocumentPosAtMDIFrame;
            // If the cursor has not moved since the last recorded position, the call returns.
            // Capture, focus and the ResizingControl flag have already been set by this point.
            if (ptCursor == PreCursorPosAtMDIFrame)
                return;
            //resize siblings' splitters
            List<FlexSplitter> lsSplitters = new List<FlexSplitter>();
            // Horizontal edges gather the top and bottom divider lists, and vertical edges gather
            // the left and right lists. Corner hits gather nothing. The list is cleared once the
            // new bounds are applied.
            switch (HitResult)
            {
                case HitTestValues.HTLEFT:
                case HitTestValues.HTRIGHT:
                    foreach (FlexSplitter s in m_lsTopDividers)
                    {
                        lsSplitters.Add(s);
                    }
                    foreach (FlexSplitter s in m_lsBottomDividers)
                    {
                        lsSplitters.Add(s);
                    }
                    break;
                case HitTestValues.HTTOP:
                case HitTestValues.HTBOTTOM:
                    foreach (FlexSplitter s in m_lsLeftDividers)
                    {
                        lsSplitters.Add(s);
                    }
                    foreach (FlexSplitter s in m_lsRightDividers)
                    {
                        lsSplitters.Add(s);
                    }
                    break;
            }
            // tmpDiff is the free space between the dragged edge and the neighbouring docked
            // document's position, less the fixed 3-unit allowance.
            double tmpDiff = 0.0;

            double tmpXPos = 0.0, tmpYPos = 0.0, tmpWidth, tmpHeight;
            // Each edge case keeps the opposite edge fixed. The four corner cases write only the
            // undocked sizes and skip the neighbour clamp.
            switch (HitResult)
            {
                // Example: the button went down with the document at X=100, width 300, and the
                // cursor at X=500. The cursor is now at X=480, giving X=80 and width=320, so the
                // right edge stays at 400.
                case HitTestValues.HTLEFT://left resize
                    tmpYPos = ptDocument.Y;
                    tmpXPos = ptDocument.X + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (this.LeftButtonDownCursorPosAtMDIFrame.X - ptCursor.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height;
                    // When the document is docked and not in full view, the left edge may not come
                    // closer to the next left document than the minimum width plus 3. Example:
                    // NextLeft=50, minimum 100, X=120 gives diff=67; the edge moves right by 33 to
                    // X=153 and the width shrinks by 33.
                    if (!TallaTorDockingManager.Settings.FullView && IsDocked())
                    {
                        tmpDiff = (tmpXPos - TallaTorDockingManager.NextLeftDocumentPosAtMDIFrame - 3);
                        if (tmpDiff < SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            double dd = SystemManager.FlexParameters.MinimumDocumentWidth - tmpDiff;
                            tmpXPos += dd;
                            tmpWidth -= dd;
                        }
                    }
                    // The minimum-width fix moves X left by the shortfall so the right edge stays
                    // put. Example: width 80 with minimum 100 moves X back 20 and sets width 100.
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpXPos -= SystemManager.FlexParameters.MinimumDocumentWidth - tmpWidth;

                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    // A docked document writes both InitialDockedWidth and DockedWidth. An
                    // undocked one writes only UndockedWidth.
                    if (IsDocked())
                    {
                        InitialDockedWidth = DockedWidth = tmpWidth;
                    }
                    else
                    {
                        UndockedWidth = tmpWidth;
                    }
                    break;
                // Right-edge resize keeps X fixed and adds the cursor's horizontal offset to the
                // width.
                case HitTestValues.HTRIGHT://right resize
                    tmpXPos = ptDocument.X;
                    tmpYPos = ptDocument.Y;
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height;
                    if (!TallaTorDockingManager.Settings.FullView && IsDocked())
                    {
                        // The gap to the next right document is measured from the new right edge.
                        // Any shortfall below the minimum width is taken off the width, so the
                        // right edge stops short of the neighbour.
                        tmpDiff = (TallaTorDockingManager.NextRightDocumentPosAtMDIFrame - tmpXPos - tmpWidth - 3);
                        if (tmpDiff < SystemManager.FlexParameters.MinimumDocumentWidth)
                        {
                            tmpWidth -= SystemManager.FlexParameters.MinimumDocumentWidth - tmpDiff;
                        }
                    }
                    // This check runs after the neighbour clamp, so if the two conflict the
                    // minimum width wins and the document may reach into the neighbour's space.
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    if (IsDocked())
                    {
                        InitialDockedWidth = DockedWidth = tmpWidth;
                    }
                    else
                    {
                        UndockedWidth = tmpWidth;
                    }
                    break;
                // The top edge follows the cursor and the height changes by the opposite amount.
                // The vertical neighbour clamp applies whenever the document is docked, whatever
                // the FullView setting.
                case HitTestValues.HTTOP://top resize
                    tmpXPos = ptDocument.X;
                    tmpYPos = ptDocument.Y + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    tmpWidth = this.LeftButtonDownDocumentSize.Width;
                    tmpHeight = this.LeftButtonDownDocumentSize.Height - (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (IsDocked())
                    {
                        // This works the same way as the left edge, measured against
                        // NextTopDocumentPosAtMDIFrame. The top edge moves down until the gap is
                        // at least the minimum height.
                        tmpDiff = tmpYPos - TallaTorDockingManager.NextTopDocumentPosAtMDIFrame - 3;
                        if (tmpDiff < SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            double dd = SystemManager.FlexParameters.MinimumDocumentHeight - tmpDiff;
                            tmpYPos += dd;
                            tmpHeight -= dd;
                        }
                    }
                    // The top moves back up by the shortfall so the bottom edge stays fixed while
                    // the height is raised to the minimum.
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpYPos -= SystemManager.FlexParameters.MinimumDocumentHeight - tmpHeight;
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    if (IsDocked())
                    {
                        InitialDockedHeight = DockedHeight = tmpHeight;
                    }
                    else
                    {
                        UndockedHeight = tmpHeight;
                    }
                    break;
                // Bottom-edge resize keeps Y fixed and adds the cursor's vertical offset to the
                // height.
                case HitTestValues.HTBOTTOM://bottom resize
                    tmpXPos = ptDocument.X;
                    tmpYPos = ptDocument.Y;
                    tmpWidth = this.LeftButtonDownDocumentSize.Width;
                    tmpHeight = this.LeftButtonDownDocumentSize.Height + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (IsDocked())
                    {
                        // The height is trimmed so that at least the minimum height, plus 3,
                        // remains below it before NextBottomDocumentPosAtMDIFrame.
                        tmpDiff = (TallaTorDockingManager.NextBottomDocumentPosAtMDIFrame - tmpYPos - tmpHeight - 3);
                        if (tmpDiff < SystemManager.FlexParameters.MinimumDocumentHeight)
                        {
                            tmpHeight -= SystemManager.FlexParameters.MinimumDocumentHeight - tmpDiff;
                        }
                    }
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    if (IsDocked())
                    {
                        InitialDockedHeight = DockedHeight = tmpHeight;
                    }
                    else
                    {
                        UndockedHeight = tmpHeight;
                    }
                    break;

                // The top-left corner moves both X and Y with the cursor and keeps the
                // bottom-right corner fixed. Only the undocked sizes are stored, and no neighbour
                // clamp applies.
                case HitTestValues.HTTOPLEFT://topleft
                    tmpXPos = ptDocument.X + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpYPos = ptDocument.Y + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (this.LeftButtonDownCursorPosAtMDIFrame.X - ptCursor.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height - (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpXPos -= SystemManager.FlexParameters.MinimumDocumentWidth - tmpWidth;
                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    UndockedWidth = tmpWidth;
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpYPos -= SystemManager.FlexParameters.MinimumDocumentHeight - tmpHeight;
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    UndockedHeight = tmpHeight;
                    break;

                // The top-right corner keeps X fixed. If the height is clamped, the top is pushed
                // up so the bottom stays fixed.
                case HitTestValues.HTTOPRIGHT://top right
                    tmpXPos = ptDocument.X;
                    tmpYPos = ptDocument.Y + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height - (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    UndockedWidth = tmpWidth;
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpYPos -= SystemManager.FlexParameters.MinimumDocumentHeight - tmpHeight;
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    UndockedHeight = tmpHeight;
                    break;
                // The bottom-left corner keeps Y fixed. If the width is clamped, X is pushed left
                // so the right edge stays fixed.
                case HitTestValues.HTBOTTOMLEFT://bottom left
                    tmpXPos = ptDocument.X + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpYPos = ptDocument.Y;
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (this.LeftButtonDownCursorPosAtMDIFrame.X - ptCursor.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpXPos = tmpXPos - (SystemManager.FlexParameters.MinimumDocumentWidth - tmpWidth);
                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    UndockedWidth = tmpWidth;
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    UndockedHeight = tmpHeight;
                    break;
                // The bottom-right corner keeps the origin fixed, and both sizes follow the cursor
                // and are floored at their minimums.
                case HitTestValues.HTBOTTOMRIGHT://bottom right
                    tmpXPos = ptDocument.X;
                    tmpYPos = ptDocument.Y;
                    tmpWidth = this.LeftButtonDownDocumentSize.Width + (ptCursor.X - this.LeftButtonDownCursorPosAtMDIFrame.X);
                    tmpHeight = this.LeftButtonDownDocumentSize.Height + (ptCursor.Y - this.LeftButtonDownCursorPosAtMDIFrame.Y);
                    if (tmpWidth < SystemManager.FlexParameters.MinimumDocumentWidth)
                    {
                        tmpWidth = SystemManager.FlexParameters.MinimumDocumentWidth;
                    }
                    UndockedWidth = tmpWidth;
                    if (tmpHeight < SystemManager.FlexParameters.MinimumDocumentHeight)
                    {
                        tmpHeight = SystemManager.FlexParameters.MinimumDocumentHeight;
                    }
                    UndockedHeight = tmpHeight;
                    break;
                // Any other hit value, such as HTNOWHERE, leaves without changing the bounds.
                default:
                    return;
            }
            // The bottom edge (Y plus height) is taken before Y is clamped, so the height can be
            // recomputed with the bottom fixed. Y is kept between the area's top and its bottom
            // minus the caption height. Example: area top 0, Y=-10, height 200 gives bottom 190,
            // so Y becomes 0 and height 190.
            double tmpMaxmiumXPos = tmpYPos + tmpHeight;
            tmpYPos = Math.Max(rtMDIDocScreen.Top, tmpYPos);
            tmpYPos = Math.Min(rtMDIDocScreen.Bottom - SystemInformation.CaptionHeight, tmpYPos);

            tmpHeight = tmpMaxmiumXPos - tmpYPos;
            {
                System.Windows.Rect rtResize = new System.Windows.Rect(
                    tmpXPos,
                    tmpYPos,
                    tmpWidth,
                    tmpHeight);
                // The clamped rectangle is applied in MDI-frame coordinates. The width and height
                // fields set above were already updated before this call.
                SetBoundsAtMDIFrameCoord(rtResize);
                lsSplitters.Clear();
            }
        }

        /// <summary>
        /// Ends a resize. The final Location becomes the saved undocked location, which
        /// AbortMovingDocument and AbortMoving later use as the fly-back and restore position.
        /// </summary>
        protected virtual void FinishResizingDocument()
        {
            this.ReleaseMouseCapture();
            DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new System.Windows.Point(Location.X, Location.Y);
            TallaTorDockingManager.ResizingControl = false;
        }
        /// <summary>
        /// Runs on each mouse move while dragging a document. It does nothing while the animation
        /// document is attached to a parent, or when the panel is not inside an MDIDocumentsArea.
        /// The first call of a drag detaches the panel, and later calls only hit-test docking
        /// targets.
        /// </summary>
        protected virtual void MovingDocument(MouseEventArgs e)
        {
            if (m_AnimateDoc != null && m_AnimateDoc.Parent != null)
            {
                return;
            }
            if (!(this.Parent is MDIDocumentsArea))
            {
                return;
            }
            // InsertIntoSheet is cleared on every call and set again below only when a tab sheet
            // accepts the insertion, so it reflects only the current cursor position.
            StopAllButtonAnimation();
            InsertIntoSheet = false;
            DuringMoving = true;
            MDIDocumentsArea objParentMDIDocScreen = this.Parent as MDIDocumentsArea;
            System.Windows.Point ptCursorScreenCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            // The forced active control is held for the whole drag and cleared in
            // AbortMovingDocument.
            TallaTorDockingManager.ForcedActiveControl = this;

            double dWidth = this.Width;
            double dHeight = this.Height;
            bool bMovingDocAdjustDocs = false;
            //record the documents' original order
            long[] lsHistDockedDocOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs.ToArray();
            // The detach branch runs once per drag. DoneFirstDocumentMove is reset only in
            // AbortMovingDocument.
            if (!DoneFirstDocumentMove)
            {
                System.Windows.Rect rect = BoundsAtMDIFrame;
                long lDocID = this.ID;
                // If the parent tab sheet can no longer be found, the sheet's ID rather than this
                // document's ID is removed from the order list.
                if (ParentTabSheetID != SystemInformation.INVALID_DOCUMENT_ID)
                {
                    FlexDocument doc = TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                    if (doc == null)
                        lDocID = ParentTabSheetID;
                }
                TallaTorDockingManager.MDIParent.Settings.RemoveDocIDFromOrderList(lDocID);
                //now we have changed this document, it is no longer "new"
                DoneFirstDocumentMove = true;
                TallaTorDockingManager.CreateDockingSiteSymbolAnimationTimer();
                //record the this docking states
                TallaTorDockingManager.MovingCtrlDockingAlign = FlexDock;
                if (IsDocked())
                {
                    AdjustStartOffset();
                }
                // The document is removed from and added back to the manager with the same flag
                // before it is undocked below.
                TallaTorDockingManager.RemoveDocument(this, true);
                TallaTorDockingManager.AddDocument(this, true);
                //this will to disable the dock behavior temporally, this will affect rotate and resort functions
                dWidth = UndockedWidth;
                dHeight = UndockedHeight;
                // A docked document is switched to NONE, and bMovingDocAdjustDocs asks for a
                // relayout of the remaining docked documents once this panel's bounds are set.
                if (IsDocked())
                {
                    this.FlexDock = FLEX_DOCKING_ALIGN.NONE;
                    bMovingDocAdjustDocs = true;
                    // In full view, and only when the drag did not come out of a sheet, the docked
                    // documents to the right in the historical order and the undocked ones right
                    // of the old left edge are animated, then shifted left to close the gap.
                    if (TallaTorDockingManager.Settings.FullView && this.DraggingOutSheet == false)
                    {
                        List<long> lsDoneList = TallaTorUtil.GetAllIDsRightAfter(this.ID,
                            lsHistDockedDocOrderByIDs.ToArray());
                        List<long> lsAfterUndockedDocIDs = TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(
                            rect.Left);
                        m_AnimateDoc.Animated(lsDoneList, lsAfterUndockedDocIDs, Rect.Empty, Rect.Empty, false);

                        //if larger than the frame, shrink some
                        double dPointX = -TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos;
                        double dTotal = TallaTorDockingManager.MDIParent.MDIClientArea
                            .CaculatWidth_FullView();
                        double dFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                        double dExtraPoint = 0.0;
                        if (dPointX > (dTotal - dFrameWidth))
                        {
                            dExtraPoint = dPointX - (dTotal - dFrameWidth);
                            TallaTorDockingManager.MDIParent.MDIClientArea.Translate(-dExtraPoint);
                        }

                        // dDoc is the width freed by this document plus 3. If the remaining scroll
                        // extent is smaller, the negative difference corrects the animation and
                        // document translations before they shift left by dDoc.
                        double dDoc = rect.Width + 3;
                        double dRemaining = TallaTorDockingManager.MDIParent.RemainingScrollExtent - dDoc;
                        if (dRemaining < 0)
                        {
                            m_AnimateDoc.AdjustTranslation(dRemaining);
                            TallaTorDockingManager.AdjustTranslation(lsDoneList, dRemaining);
                        }
                        TallaTorDockingManager.TranslateDocumentsToLeft(lsDoneList, dDoc);
                        //adjust frame's width
                        TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
                    }
                }
                TallaTorUtil.BringToFront(this);
            }
            else
            {
                // On later moves the docking symbols are laid out and hit-tested at the cursor,
                // which sets the DockingID checked below.
                TallaTorDockingManager.LayoutAndShowDockingSymbolControls(this);
                TallaTorDockingManager.HitTestDockingControl(ptCursorScreenCoord);
            }
            if (!this.IsMouseCaptured)
            {
                this.CaptureMouse();
            }
            TallaTorUtil.SetFocus(this);
            this.Cursor = Cursors.SizeAll;
            TallaTorDockingManager.MovingControl = true;
            // On the first move the rectangle uses the undocked size, and on later moves the
            // panel's current Width and Height.
            System.Windows.Point ptPosTmp = GetMovingLocationAtMDIFrame();
            System.Windows.Rect rectMoving = new System.Windows.Rect(
                ptPosTmp,
                new System.Windows.Size(dWidth,
                dHeight));
            SetBoundsAtMDIFrameCoord(rectMoving);

            // The relayout runs only on the first move of a document that was docked, after its
            // bounds have left the docked layout.
            if (bMovingDocAdjustDocs)
            {
                TallaTorDockingManager.LayoutAllDocuments();
            }
            //if DraggingOutSheet is still true ,, it is transparent for document move;/;set to false
            DraggingOutSheet = false;
            // Tab-sheet insertion is tried only when the cursor is not over a docking symbol, and
            // only for regular documents. Half opacity marks an insertion the sheet accepted.
            if (TallaTorDockingManager.DockingID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN)
            {
                FlexDocument hitDoc = TallaTorDockingManager.GetHitDocument();
                if (hitDoc != null && hitDoc is FlexDocumentTabSheet && this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR)
                {
                    FlexDocumentTabSheet sheet = hitDoc as FlexDocumentTabSheet;
                    if (TryInsertIntoSheet(sheet) == true)
                    {
                        this.Opacity = 0.5;
                        InsertIntoSheet = true;
                    }
                    else
                        this.Opacity = 1;
                }
            }
            else
            {
                // Over a docking symbol, the panel returns to full opacity and any highlighted tab
                // is dropped.
                this.Opacity = 1;
                TallaTorDockingManager.HitDocTab = null;
            }
        }
        /// <summary>
        /// Cancels a drag. It resets the drag state, works out where the panel should fly back to,
        /// and starts the animation. The final restoration is left to a worker thread, which waits
        /// for the animation and then posts AbortMoving to the UI thread.
        /// </summary>
        internal virtual void AbortMovingDocument()
        {
            TallaTorDockingManager.ForcedActiveControl = null;

            // The hit result and cursor positions are set to invalid so later mouse events are not
            // treated as part of this drag.
            HitResult = HitTestValues.HTNOWHERE;
            System.Windows.Point ptInvalid = new System.Windows.Point();
            MyUtil.SetPointToInvalid(ref ptInvalid);
            LeftButtonDownCursorPosAtMDIFrame = ptInvalid;
            PreCursorPosAtMDIFrame = ptInvalid;

            // Clearing this flag makes the next drag's first MovingDocument call detach the panel
            // again.
            DoneFirstDocumentMove = false;
            this.ReleaseMouseCapture();
            ResetStartOffset();
            //record this document's info
            long lPreviousParentTabSheetID = TallaTorDockingManager.GetHistoricalDocSheetParentID(this);
            int nPreviousSheetPageIndex = TallaTorDockingManager.GetPreviousDocSheetPageIndex(this);

            long[] lsHistDockedDocOrderByIDs = TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs.ToArray();

            this.Opacity = 1;
            TallaTorDockingManager.HideDockingSymbolControls();
            //record the flyback's from and to position
            System.Windows.Rect rectPreviousDocumentScreenBounds = this.BoundsAtMDIFrame;
            System.Windows.Rect rectTo = new System.Windows.Rect(0, 0, 0, 0);
            bool bDockedToSheet = false;
            // Tab sheets never fly back into a sheet. Regular documents target their previous
            // sheet's bounds, or, if that sheet is gone, a document that had the same parent
            // sheet, which AbortMoving later rebuilds a sheet around.
            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                if (lPreviousParentTabSheetID != SystemInformation.INVALID_DOCUMENT_ID)
                {
                    FlexDocumentTabSheet objSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(lPreviousParentTabSheetID);
                    if (objSheet != null)
                    {
                        rectTo = objSheet.BoundsAtMDIFrame;
                        bDockedToSheet = true;
                    }
                    else
                    {
                        FlexDocument docTmp = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                        if (docTmp != null)
                        {
                            rectTo = docTmp.BoundsAtMDIFrame;
                            bDockedToSheet = true;
                        }
                    }
                }
            }
            // With no sheet target, the saved alignment is restored. A docked document is
            // reinserted into the docked order and flies to its docked bounds. An undocked one
            // flies to its saved location, converted from documents-area to frame coordinates
            // through screen coordinates.
            if (!bDockedToSheet)
            {
                //this document is not dragged out of a TabSreen, then ,,
                this.FlexDock = TallaTorDockingManager.MovingCtrlDockingAlign;
                if (IsDocked())
                {
                    InsertIntoListBasedonLastRunOrder(lsHistDockedDocOrderByIDs, true);
                    rectTo = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
                }
                else
                {
                    System.Windows.Point ptLocationScrCoord = TallaTorUtil.ConvertPointToScreenCoord(
                TallaTorDockingManager.MDIParent.MDIDocumentsArea,
                DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
                    System.Windows.Point ptFrame = TallaTorUtil.ConvertPointFromScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame,
                ptLocationScrCoord);
                    rectTo = new System.Windows.Rect(ptFrame, new System.Windows.Size(this.UndockedWidth, this.UndockedHeight));
                }
            }
            //let visual doc stay very last
            if (m_AnimateDoc != null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }
                this.MakeInvisible();
                // An animation that is still running is reversed from the current bounds to the
                // target. Otherwise a new animation is started that also carries the documents to
                // its right.
                if (m_AnimateDoc.IsAnimating)
                {
                    m_AnimateDoc.ReverseAnimate(rectPreviousDocumentScreenBounds, rectTo, true);
                }
                else
                {
                    List<long> lsRightDocIDs = TallaTorUtil.GetAllIDsRightAfter(this.ID,
                        TallaTorDockingManager.MDIParent.Settings.HistoricalDockedDocOrderByIDs);
                    // The undocked documents to the right of the target are collected only when
                    // the document is docked again.
                    var lsAfterUndockedDocIDs = this.IsDocked() ?
                    TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rectTo.Left) : null;
                    m_AnimateDoc.Animated(lsRightDocIDs, lsAfterUndockedDocIDs,
                        rectPreviousDocumentScreenBounds, rectTo, true);


                    //expand the client area
                    if (TallaTorDockingManager.Settings.FullView)
                    {
                        if (bDockedToSheet)
                        {
                            FlexDocument objSheet = null;
                            FlexDocumentTabSheet objTmp = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(
                             lPreviousParentTabSheetID);
                            if (objTmp != null)
                            {
                                objSheet = objTmp;
                            }
                            else
                            {
                                FlexDocument doc = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(
                                 lPreviousParentTabSheetID, this);
                                if (doc != null)
                                {
                                    objSheet = doc;
                                }
                            }
                            if ((objSheet != null && objSheet.IsDocked() == true))
                            {
                                double width = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                                double extra = width - rectTo.Right;
                                TranslateMDIClientArea(extra);
                            }
                        }
                        else
                        {
                            double width = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                            double extra = width - rectTo.Right;
                            TranslateMDIClientArea(extra);
                            TranslateBehindDocumentsToLeft(lsRightDocIDs, -rectTo.Width);
                            TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
                        }
                    }
                }
            }
            // Event is reset before the worker starts and set again only at the end of
            // AbortMoving, so anything waiting on it blocks until the restoration is finished.
            Event.Reset();
            Thread thread = new Thread(new ParameterizedThreadStart(AbortMovingThreadProc));
            // The thread is registered in m_lsThreads and removes itself, under
            // m_LockRemoveThread, once the animation has finished.
            m_lsThreads.Add(thread);
            PanelInfo info = new PanelInfo();
            info.PreviousParentTabSheetID = lPreviousParentTabSheetID;
            info.PreviousSheetPageIndex = nPreviousSheetPageIndex;
            info.HistDockedObjectOrderByIDs = lsHistDockedDocOrderByIDs;
            thread.Start(info);
        }

        /// <summary>
        /// Runs on the worker thread and blocks until the animation document's event is signalled.
        /// It then unregisters itself and posts AbortMoving to the main window's dispatcher at
        /// Input priority, because the panel and the manager state must be changed on the UI
        /// thread.
        /// </summary>
        internal void AbortMovingThreadProc(object data)
        {
            PanelInfo info = data as PanelInfo;
            long lPreviousParentTabSheetID = info.PreviousParentTabSheetID;
            int nPreviousSheetPageIndex = info.PreviousSheetPageIndex;
            long[] lsHistDockedDocOrderByIDs = info.HistDockedObjectOrderByIDs;
            // The critical region tells the runtime host that this code spans the wait and the
            // thread-list update, until EndCriticalRegion.
            Thread.BeginCriticalRegion();
            WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateDoc.Event });
            Thread thTmp = Thread.CurrentThread;
            lock (m_LockRemoveThread)
            {
                if (m_lsThreads.Contains(thTmp))
                {
                    m_lsThreads.Remove(thTmp);
                }
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                AbortMoving(this, lPreviousParentTabSheetID, nPreviousSheetPageIndex, lsHistDockedDocOrderByIDs);
            }));
            Thread.EndCriticalRegion();
        }
        /// <summary>
        /// A static entry point that forwards to the instance overload with the values captured
        /// before the animation started.
        /// </summary>
        internal static void AbortMoving(FlexDocument doc, long PreviousParentTabSheetID, int nPreviousSheetPageIndex, long[] lsHistDockedDocOrderByIDs)
        {
            doc.AbortMoving(PreviousParentTabSheetID, nPreviousSheetPageIndex, lsHistDockedDocOrderByIDs);
        }
        /// <summary>
        /// Runs on the UI thread after the fly-back animation. If the previous sheet exists, the
        /// document goes back at its old page index. If the sheet is gone but a former sibling
        /// exists, a new sheet with the old ID is built from the sibling and this document.
        /// Otherwise it gets its undocked bounds or its docked position back.
        /// </summary>
        internal void AbortMoving(long lPreviousParentTabSheetID, int nPreviousSheetPageIndex, long[] lsHistDockedDocOrderByIDs)
        {
            bool bDocked = false;
            if (lPreviousParentTabSheetID != SystemInformation.INVALID_DOCUMENT_ID)
            {
                FlexDocumentTabSheet objSheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(lPreviousParentTabSheetID);
                if (objSheet != null)
                {
                    // NoAnimate is held true only while the page is inserted, so the sheet does
                    // not play its own animation on top of the fly-back.
                    objSheet.NoAnimate = true;
                    objSheet.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                    objSheet.NoAnimate = false;
                    bDocked = true;
                }
                else
                {
                    FlexDocument doc = TallaTorDockingManager.GetDocumentByPreviousParentTabSheetID(lPreviousParentTabSheetID, this);
                    if (doc != null)
                    {
                        // The rebuilt sheet reuses the previous ID so that later lookups by that
                        // ID find it. The sibling is added first, so the page index refers to the
                        // sheet as it was.
                        objSheet = new FlexDocumentTabSheet();
                        objSheet.NoAnimate = true;
                        objSheet.ID = lPreviousParentTabSheetID;
                        objSheet.AddPage(doc, true, true, true);
                        objSheet.InsertPage(nPreviousSheetPageIndex, this, true, false, true);
                        objSheet.ShowDocument();
                        objSheet.NoAnimate = false;
                        bDocked = true;
                    }
                }
            }
            if (!bDocked)
            {
                // An undocked document gets its saved location and undocked size, in
                // documents-area coordinates. A docked one is reinserted using the order snapshot
                // taken before the drag.
                if(!IsDocked())
                {
                    SetBounds(
                        new System.Windows.Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X,
                                                DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y,
                                                UndockedWidth,
                                                UndockedHeight)
                                               );
                }
                else
                {
                    InsertIntoListBasedonLastRunOrder(lsHistDockedDocOrderByIDs, true);
                    this.PreviousFlexDock = FLEX_DOCKING_ALIGN.NONE;
               }
            }
            // The drag flags are cleared before the final LayoutAllDocuments call, and Event is
            // set only after that layout, which releases anything waiting on this restoration.
            DuringMoving = false;
            this.ReleaseMouseCapture();
            TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.LayoutAllDocuments();
            Event.Set();
        }
        #endregion
    }
}
