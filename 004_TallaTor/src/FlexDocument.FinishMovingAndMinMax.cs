/*
 * Finishes document drags and runs the maximize, minimize and restore transitions for a
 * FlexDocument panel under TallaTorDockingManager. Each animated action follows one order: hide
 * the visual document, call m_AnimateDoc.Animated with start and end rectangles in MDI frame
 * coordinates, reset Event, then start a worker thread. The worker waits on the animator's Event,
 * removes itself from m_lsThreads under m_LockRemoveThread, and queues the final step on the MDI
 * parent's dispatcher. The final steps (FinishMoving, MaximizedDocument, MinimizedDocument,
 * RestoreDocument) apply the end state, lay out all documents again and set Event. When animation
 * is off or the window is not ready, the maximize, minimize and restore entry points run them
 * directly; helpers record and shift drag coordinates, manage side splitters and copy layout
 * state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Microsoft.Windows.Design.Interaction;
using System.ComponentModel.Design;
using System.Threading;

namespace TallaTor
{
	public partial class FlexDocument : Panel
	{
		#region FinishMoving
		#region protected virtual FinishMovingDocument
		/// <summary>
		/// Ends a drag of this document by restoring opacity and hit state, dropping mouse capture
		/// and turning the manager's chosen docking symbol into a FlexDock value. For a dock, stack
		/// or sheet drop it then animates into the target and hands the rest to a worker thread.
		/// When the document simply floats, it cleans up at once and does not touch Event.
		/// </summary>
		protected virtual void FinishMovingDocument()
		{
			Opacity = 1.0;
			HitResult = HitTestValues.HTNOWHERE;
			DoneFirstDocumentMove = false;

			ResetStartOffset();
			ReleaseMouseCapture();

			// Guarded by the same condition used before every animation in this file: an animator
			// exists and the MDI parent's window source is initialized.
			if ((m_AnimateDoc!=null) && (TallaTorDockingManager.MDIParent.SourceInitialized))
			{
				m_AnimateDoc.SetContent();
			}

			// Captured before any docking change so it can serve as the animation's starting
			// rectangle.
			Rect rcBoundsAtMDIFrame = BoundsAtMDIFrame;

			bool bOnStack = false;

			TallaTorDockingManager.DestroyDockingSiteSymbolAnimationTimer();

			// Kept in m_DragHitDoc so FinishMoving, which runs later on the dispatcher, still
			// knows which document was under the cursor at the drop.
			m_DragHitDoc = TallaTorDockingManager.GetHitDocument();

			// For a drop into a tab sheet, the symbol switch is skipped and FlexDock keeps its
			// value.
			if (!InsertIntoSheet)
			{
				switch (TallaTorDockingManager.DockingID)
				{
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:  FlexDock = FLEX_DOCKING_ALIGN.LEFT;   break;
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT: FlexDock = FLEX_DOCKING_ALIGN.RIGHT;  break;
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:   FlexDock = FLEX_DOCKING_ALIGN.TOP;    break;
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:FlexDock = FLEX_DOCKING_ALIGN.BOTTOM; break;
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:FlexDock = FLEX_DOCKING_ALIGN.CENTER; break;
					// A stack drop leaves FlexDock unchanged. The local flag drives the animation
					// below, and m_bDragOnStack lasts until FinishMoving joins the documents as
					// tabs.
					case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
					{
						bOnStack   = true;
						m_bDragOnStack = true;
					}
						break;
					default:
					{
						// Any other symbol, including the unknown one, floats the document. Its
						// current Location is saved as the undocked position that
						// SetRestoredDocument and RestoreDocument later reuse.
						DocumentLocation_UnDockedAtMDIDocumentAreaCoord = new System.Windows.Point(Location.X, Location.Y);
						FlexDock = FLEX_DOCKING_ALIGN.NONE;
					}
						break;
				}
			}

			// When the document has just become floating, PreviousFlexDock records the alignment
			// it had when the drag began. For example, LEFT at drag start and NONE now gives
			// PreviousFlexDock LEFT, while NONE at start and RIGHT now gives NONE. An unchanged
			// alignment leaves PreviousFlexDock alone.
			if (FlexDock != TallaTorDockingManager.MovingCtrlDockingAlign)
			{
				PreviousFlexDock = ((FlexDock == FLEX_DOCKING_ALIGN.NONE) ? TallaTorDockingManager.MovingCtrlDockingAlign : FLEX_DOCKING_ALIGN.NONE);
			}

			// Docking through a main symbol inserts the document into the manager's docked order
			// now, so GetDockedDocumentBoundsAtMDIFrame below can report its target slot.
			if (IsDocked() && (!m_bDragOnStack) && (!InsertIntoSheet))
			{
				TallaTorDockingManager.InsertDocument(this, true);
			}

			if ((IsDocked()) || (bOnStack) || (InsertIntoSheet))
			{
				if ((m_AnimateDoc!=null) && (TallaTorDockingManager.MDIParent.SourceInitialized))
				{
					if (TallaTorDockingManager.VisualDocument != null)
					{
						TallaTorDockingManager.VisualDocument.HideImmediately();
					}

					// The real document is hidden while the animator draws the move from its old
					// bounds to the target.
					MakeInvisible();

					Rect rcDockedDocument;

					// For a stack or sheet drop the target is the hit document's frame bounds, or
					// a zero rectangle when no document was hit.
					if ((m_bDragOnStack) || (InsertIntoSheet))
					{
						FlexDocument hitDoc = TallaTorDockingManager.GetHitDocument();
						rcDockedDocument = (hitDoc==null) ? new Rect(0, 0, 0, 0) : hitDoc.BoundsAtMDIFrame;
					}
					else
					{
						rcDockedDocument = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
					}

					// The IDs of documents after this one in the saved order, and of floating
					// documents right of the target's left edge, go to the animator so it can move
					// them too.
					List<long> lsRightDocID = TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MDIParent.Settings.DocOrderInIDs);
					List<long> lsUnDocedDocID = TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rcDockedDocument.Left);

					m_AnimateDoc.Animated(lsRightDocID, lsUnDocedDocID, rcBoundsAtMDIFrame, rcDockedDocument, false);

					// In full view the client area shifts by the frame width minus the target's
					// right edge. For example, width 800 and right edge 950 give a shift of -150.
					// The documents after this one are then translated by minus the target's
					// width.
					if ((TallaTorDockingManager.Settings.FullView) && (!InsertIntoSheet))
					{
						double dBorder = TallaTorDockingManager.MDIParent.MDIFrame.Width;
						double dOffset = dBorder - rcDockedDocument.Right;
						TranslateMDIClientArea(dOffset);
						TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();

						TranslateBehindDocumentsToLeft(lsRightDocID, -rcDockedDocument.Width);
					}
				}

				TallaTorDockingManager.HideDockingSymbolControls();

				// Resetting Event before the worker starts makes anything waiting on it block
				// until FinishMoving sets it again.
				Event.Reset();
				// The worker stays in m_lsThreads until it removes itself.
				Thread trd = new Thread(new ThreadStart(FinishMovingThreadProc));
				m_lsThreads.Add(trd);
				trd.Start();
			}
			else
			{
				// No animation runs on a floating drop, so the manager's drag state and this
				// document's drag flags are cleared here rather than in FinishMoving.
				// ParentTabSheetID is also reset to -1 on this path only.
				TallaTorDockingManager.HideDockingSymbolControls();

				TallaTorDockingManager.DockingID = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
				TallaTorDockingManager.MovingCtrlDockingAlign = FLEX_DOCKING_ALIGN.NONE;
				TallaTorDockingManager.MovingControl = false;
				TallaTorDockingManager.ForcedActiveControl = null;
				ParentTabSheetID = -1;
				DuringMoving = false;
				m_bDragOnStack  = false;

				m_DragHitDoc = null;
			}
		}

		/// <summary>
		/// Blocks until the animator signals its Event, drops itself from m_lsThreads, then queues
		/// FinishMoving on the MDI parent's dispatcher at Input priority. The follow-up touches WPF
		/// elements owned by the UI thread, which is why it is queued there. MaxThreadProc,
		/// MinThreadProc and RestoreThreadProc follow the same pattern.
		/// </summary>
		internal void FinishMovingThreadProc()
		{
			// Marks this span as a critical region, so the host treats an abort or unhandled
			// exception here as possibly affecting the whole application domain.
			Thread.BeginCriticalRegion();

			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateDoc.Event} );

			Thread cur_trd = Thread.CurrentThread;
			// The Contains check under m_LockRemoveThread makes removal harmless if the thread is
			// no longer listed.
			lock (m_LockRemoveThread)
			{
				if (m_lsThreads.Contains(cur_trd))
				{
					m_lsThreads.Remove(cur_trd);
				}
			}

			// BeginInvoke returns at once, so the worker ends without waiting for FinishMoving to
			// run.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
				new Action(
					delegate()
					{
						FinishMoving(this);
					}
			));
	        
	        Thread.EndCriticalRegion();
		}

		/// <summary>
		/// Static target for the dispatcher delegate; it forwards to the instance method.
		/// </summary>
		internal static void FinishMoving(FlexDocument doc)
		{
			doc.FinishMoving();
		}

		/// <summary>
		/// Runs on the UI thread after the drop animation. It inserts this document into the hit
		/// tab sheet, or for a stack drop tabs it with the hit document. It then clears all drag
		/// state and sets Event.
		/// </summary>
		internal void FinishMoving()
		{
			if (InsertIntoSheet)
			{
				int pageIndex = -1;

				// A page is inserted only when the hit target is a tab sheet and this document is
				// a regular document, as when the insert was armed. Otherwise the sheet flag is
				// simply cleared.
				if ((m_DragHitDoc!=null) && ((m_DragHitDoc is FlexDocumentTabSheet)) && (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR))
				{
					TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK);
					FlexDocumentTabSheet doc = m_DragHitDoc as FlexDocumentTabSheet;
					// GetPageIndex yields -1 when the hit tab is not found. In that case no page
					// is inserted, but the flags below are still cleared.
					pageIndex = doc.GetPageIndex(TallaTorDockingManager.HitDocTab);

					if (pageIndex != -1)
					{
						doc.InsertPage(pageIndex, this, true, false, true);
					}
				}

				InsertIntoSheet = false;
				TallaTorDockingManager.HitDocTab = null;
			}
			else
			{
				if ((m_bDragOnStack) && (m_DragHitDoc != null))
				{
					// AddDocumentTab joins the hit document and this one into a tab sheet. A null
					// result means nothing was joined, and only the layout pass below runs.
					FlexDocumentTabSheet newDoc = TallaTorDockingManager.AddDocumentTab(m_DragHitDoc, this);

					// 연결에 성공한 경우
					if (newDoc != null)
					{
						// 뭔가 이상한 경우이다!!
						if (newDoc == this)
						{
							// When the returned sheet is this document itself, it is placed in the
							// docked order at the hit document's index. It is left out when that
							// index is -1.
							int nIndex = TallaTorDockingManager.GetDocumentIndex(m_DragHitDoc);

							if (nIndex != -1)
							{
								TallaTorDockingManager.InsertDocument(nIndex, this, true);
							}
						}

						// The page holding this document's ID becomes the selected tab, so the
						// dropped document is the one shown and focused.
						int nTabIndex = newDoc.GetPageIndex(ID);
						newDoc.SelectedIndex = nTabIndex;

						TallaTorUtil.SetFocus(newDoc);
					}
				}

				// Runs for both stack drops and main-symbol docks, so the final layout reflects
				// the InsertDocument call made in FinishMovingDocument.
				TallaTorDockingManager.LayoutAllDocuments();
			}

			TallaTorDockingManager.HideDockingSymbolControls();

			// Mirrors the floating branch of FinishMovingDocument, so the manager reports no drag
			// in progress whichever path ended the move.
			TallaTorDockingManager.DockingID                = FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_UNKNOWN;
			TallaTorDockingManager.MovingCtrlDockingAlign   = FLEX_DOCKING_ALIGN.NONE;
			TallaTorDockingManager.MovingControl            = false;
			TallaTorDockingManager.ForcedActiveControl      = null;
			DuringMoving                                     = false;
			m_bDragOnStack                                   = false;

			m_DragHitDoc                                     = null;

			// Set last, after every flag is cleared, so a waiter released by Event sees the
			// finished state.
			Event.Set();
	        
	    }
		#endregion
		#endregion

		#region General Handling Functions
		#region SaveStartInformation
		/// <summary>
		/// Records the document's size, its origin in MDI frame coordinates and the cursor position
		/// at mouse-down, as the starting point of a drag. Nothing is recorded if a tab page's tab
		/// has no parent, or if any other document has no parent or an automatic Width or Height.
		/// </summary>
		internal virtual void SaveStartInformation()
		{
			if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
			{
				if ((m_Tab != null) && (m_Tab.Parent != null))
				{
					// A tab page stores the undocked size it will take when pulled out of its
					// sheet.
					LeftButtonDownDocumentSize = new System.Windows.Size(UndockedWidth, UndockedHeight);
					System.Windows.Point screen = TallaTorUtil.ConvertPointToScreenCoord(m_Tab, new System.Windows.Point(0, 0));

					System.Windows.Point clientPos = System.Windows.Input.Mouse.GetPosition(m_Tab);
					// 화살표 버튼이 위치하는 곳을 기준점으로 한다.
					clientPos.Y += m_Tab.Height/2;

					// The stored position is the tab's frame origin minus the cursor's offset
					// inside the tab. For example, origin (200, 50) with the cursor at (30, 10) in
					// a tab 20 high gives (200-30, 50-20) = (170, 30).
					m_ptLeftButtonDownDocumentPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, screen);
					m_ptLeftButtonDownDocumentPosAtMDIFrame.X -= clientPos.X;
					m_ptLeftButtonDownDocumentPosAtMDIFrame.Y -= clientPos.Y;

					// The previous and initial cursor positions both start at the same frame
					// point.
					PreCursorPosAtMDIFrame = LeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
				}
			}
			else
			{
				if ((Parent != null) && (!double.IsNaN(Width)) && (!double.IsNaN(Height)))
				{
					LeftButtonDownDocumentSize = new System.Windows.Size(Width, Height);
					System.Windows.Point doc = TallaTorUtil.ConvertPointToScreenCoord(this, new System.Windows.Point(0, 0));

					LeftButtonDownDocumentPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, doc);
					PreCursorPosAtMDIFrame = LeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
				}
			}
		}
		#endregion
		#region ShiftStartInformaion
		/// <summary>
		/// Moves every stored drag coordinate left by dOffset along X, so positions stay consistent
		/// when the content is shifted during a drag. For example, dOffset 40 turns a stored X of
		/// 300 into 260. Y values are untouched.
		/// </summary>
		internal void ShiftStartInformaion(double dOffset)
		{
			// Offsets below the tolerance are ignored, as is any shift while TranslateAdjustOffset
			// holds a value other than NaN.
			if (Math.Abs(dOffset) < FlexConstants.m_dTolerance)
			{
				return;
			}

			if (!double.IsNaN(TranslateAdjustOffset))
			{
				return;
			}

			m_ptLeftButtonDownDocumentPosAtMDIFrame.X -= dOffset;
			m_ptPreCursorPosAtMDIFrame.X -= dOffset;
			m_ptLeftButtonDownCursorPosAtMDIFrame.X -= dOffset;
			m_ptPreviousMousePos.X -= dOffset;

			// The translation range is shifted only once it is set; NaN marks an unset start.
			if (!double.IsNaN(TranslateStartAtMDIFrame))
			{
				TranslateEndAtMDIFrame -= dOffset;
				TranslateStartAtMDIFrame -= dOffset;
			}

			// Requires m_AnimateDoc to exist. A running animation is shifted by the same amount.
			if (m_AnimateDoc.IsAnimating)
			{
				m_AnimateDoc.ShiftStartInformaion(dOffset);
			}
		}
		#endregion
		/// <summary>
		/// Files a splitter under the side it borders. FLEX_POSITION values other than the four
		/// sides are ignored, and adding the same splitter twice lists it twice.
		/// </summary>
		internal void AddDivider(FLEX_POSITION nPositionType, FlexSplitter divider)
		{
            switch ( nPositionType )
            {
                case (FLEX_POSITION.FLEX_POSITION_LEFT):    { m_lsLeftDividers.Add(divider); }
                    break;
                case (FLEX_POSITION.FLEX_POSITION_RIGHT):   { m_lsRightDividers.Add(divider); }
                    break;
                case (FLEX_POSITION.FLEX_POSITION_TOP):     { m_lsTopDividers.Add(divider); }
                    break;
                case (FLEX_POSITION.FLEX_POSITION_BOTTOM):  { m_lsBottomDividers.Add(divider); }
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Each splitter on all four sides is disconnected from this document, removed from the
		/// manager's divider list and taken out of its visual parent. Each side's list is cleared
		/// only after all of its splitters are handled.
		/// </summary>
		internal void RemoveAllDividers()
 		{
			// 모두 삭제
            int nCount = m_lsLeftDividers.Count;
            for (int i = 0; i < nCount; ++i)
            {
                FlexSplitter divider = m_lsLeftDividers[i];
                divider.DisconnectFrom(this);


				TallaTorDockingManager.RemovePanelDivider(divider);
				TallaTorUtil.DisConnectFromParent(divider);
                divider = null;
            }
            m_lsLeftDividers.Clear();

            nCount = m_lsRightDividers.Count;
            for (int i = 0; i < nCount; ++i)
            {
                FlexSplitter divider = m_lsRightDividers[i];
                divider.DisconnectFrom(this);

				TallaTorDockingManager.RemovePanelDivider(divider);
				TallaTorUtil.DisConnectFromParent(divider);
                divider = null;
            }
            m_lsRightDividers.Clear();

            nCount = m_lsTopDividers.Count;
            for (int i = 0; i < nCount; ++i)
            {
                FlexSplitter divider = m_lsTopDividers[i];
                divider.DisconnectFrom(this);

				TallaTorDockingManager.RemovePanelDivider(divider);
				TallaTorUtil.DisConnectFromParent(divider);
                divider = null;
            }
            m_lsTopDividers.Clear();

            nCount = m_lsBottomDividers.Count;
            for (int i = 0; i < nCount; ++i)
            {
                FlexSplitter divider = m_lsBottomDividers[i];
                divider.DisconnectFrom(this);

				TallaTorDockingManager.RemovePanelDivider(divider);
				TallaTorUtil.DisConnectFromParent(divider);
                divider = null;
            }
            m_lsBottomDividers.Clear();
        }

		/// <summary>
		/// Centres the undocked width under the cursor: XOffset is cursor X minus half of
		/// UndockedWidth, truncated to an int. For example, a cursor at 250 with width 400 gives
		/// 50. YOffset is zeroed.
		/// </summary>
		internal void AdjustStartOffset()
		{
			System.Windows.Point pos = System.Windows.Input.Mouse.GetPosition(this);
			XOffset = (int)(pos.X - UndockedWidth/2);
			YOffset = 0;
		}

		/// <summary>
		/// Called from FinishMovingDocument so the next drag starts with no carried-over offset.
		/// </summary>
		internal void ResetStartOffset()
		{
			XOffset = 0;
			YOffset = 0;
		}

		/// <summary>
		/// Forces a new measure and arrange at the current bounds. It does nothing for a closing
		/// document, a tab page or an empty Bounds, or, outside design mode, while the MDI parent
		/// is closing.
		/// </summary>
		public void Refresh()
		{
			if (this.Closing || (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE))
			{
				return;
			}

			if (!DesignMode)
			{
				if (TallaTorDockingManager.MDIParent.MDIClosing)
				{
					return;
				}
			}

			System.Windows.Rect cur_rc = Bounds;
			if (cur_rc.IsEmpty)
			{
				return;
			}

			// Remembers which dimensions were automatic. They are fixed below for the arrange and
			// must return to NaN afterwards, so later layout can size the document again.
			bool bWidthNaN  = double.IsNaN(base.Width);
			bool bHeightNaN = double.IsNaN(base.Height);

			InvalidateMeasure();

			Width   = cur_rc.Width;
			Height  = cur_rc.Height;
			Arrange(cur_rc);

			if (bWidthNaN)
			{
				base.Width = double.NaN;
			}
			if (bHeightNaN)
			{
				base.Height = double.NaN;
			}
		}
		#endregion

		#region MinMax
		#region SetMaximizedDocument
		/// <summary>
		/// Grows this document to fill the MDI documents area, animating when possible. A worker
		/// waits for the animation and then runs MaximizedDocument on the UI thread, which sets
		/// Event.
		/// </summary>
		internal void SetMaximizedDocument(bool bFirstShow)
		{
			// While the MDI parent is hidden nothing happens, and Event is left as it is.
			if (TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
			{
				return;
			}

			// The final state is applied synchronously when animation is disabled, on a tab
			// sheet's first show, or before the window source and the first layout exist.
			if ((NoAnimate) ||
				((bFirstShow) && (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)) ||
				((!TallaTorDockingManager.MDIParent.SourceInitialized) || (!FirstLayoutDone)))
			{
				MaximizedDocument();
				return;
			}

			// A collapsed document is minimized, so the animation starts from its minimized bar
			// instead of its own bounds.
			bool bCanShowVisualDocBar = (Visibility == System.Windows.Visibility.Collapsed) ? true : false;

			Rect rcStart;

			if (bCanShowVisualDocBar)
			{
				if ( (TallaTorDockingManager.VisualDocument!=null) && (TallaTorDockingManager.VisualDocument.Parent!=null) )
				{
					rcStart = TallaTorDockingManager.VisualDocument.BoundsAtMDIFrame;
				}
				else
				{
					Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;

					// Fallback bar rectangle at the frame's bottom-left, using the configured bar
					// size. For example, left 0, bottom 600 and a 160 by 24 bar give (0, 576, 160,
					// 24).
					rcStart = new Rect(rcMDIFrame.Left, rcMDIFrame.Bottom - TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
				}
			}
			else
			{
				rcStart = BoundsAtMDIFrame;
			}


			// The end rectangle is in MDI frame coordinates for the animator. MaximizedDocument
			// later sizes the document from the area's own bounds at (0, 0).
			Rect rcEnd = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;

			if ((m_AnimateDoc!=null) && ( TallaTorDockingManager.MDIParent.SourceInitialized))
			{
				if (TallaTorDockingManager.VisualDocument != null)
				{
					TallaTorDockingManager.VisualDocument.HideImmediately();
				}

				MakeInvisible();

				m_AnimateDoc.Animated(null, null, rcStart, rcEnd, true);
			}

			Event.Reset();
			Thread trd = new Thread(new ThreadStart(MaxThreadProc));
			m_lsThreads.Add(trd);
			trd.Start();
		}

		/// <summary>
		/// Same wait, cleanup and dispatcher hand-off as FinishMovingThreadProc, ending in
		/// MaximizedDocument.
		/// </summary>
		internal void MaxThreadProc()
		{
			Thread.BeginCriticalRegion();

			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateDoc.Event } );

			Thread cur_trd = Thread.CurrentThread;
			lock (m_LockRemoveThread)
			{
				if (m_lsThreads.Contains(cur_trd) )
				{
					m_lsThreads.Remove(cur_trd);
				}
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
				new Action(
					delegate()
					{
						MaximizedDocument(this);
					}
			));
	        
	        Thread.EndCriticalRegion();
		}

		internal static void MaximizedDocument(FlexDocument doc)
		{
			doc.MaximizedDocument();
		}

		/// <summary>
		/// Shows the document and sizes it to the whole documents area at (0, 0). It updates the
		/// MDI caption buttons, brings the document to front with focus and lays out all documents
		/// again. It then removes the document from the minimized list and refreshes clipping and
		/// caption buttons before setting Event.
		/// </summary>
		internal void MaximizedDocument()
		{
			if (Visibility != Visibility.Visible)
			{
				Visibility = Visibility.Visible;
			}

			Rect rcLayout = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBounds;

			SetBounds(new Rect(0, 0, rcLayout.Width, rcLayout.Height));

			TallaTorDockingManager.MDIParent.RelayoutMDICaptionButtons();

			TallaTorUtil.BringToFront(this);
			TallaTorUtil.SetFocus(this);

			TallaTorDockingManager.LayoutAllDocuments();
			TallaTorDockingManager.RemoveMinimizedDocument(this);

			UpdateClipBounds();

			RefreshCaptionButtons();

			Event.Set();
		}
		#endregion
		#region SetMinimizedDocument
		/// <summary>
		/// Collapses this document into a bar on the status panel. On the animated path its
		/// splitters are removed, the animation runs from its current bounds to the next bar slot,
		/// and the document is collapsed at once. MinimizedDocument then finishes on the UI thread
		/// and sets Event.
		/// </summary>
		internal void SetMinimizedDocument()
		{
			if (TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
			{
				return;
			}

			if ((NoAnimate) ||
				(!TallaTorDockingManager.MDIParent.SourceInitialized) ||
				(!FirstLayoutDone))
			{
				MinimizedDocument();
				return;
			}

			// Only the animated path calls RemoveAllDividers here.
			RemoveAllDividers();

			// 이전 위치
			Rect rcStart = BoundsAtMDIFrame;

			if ((m_AnimateDoc !=null) && (TallaTorDockingManager.MDIParent.SourceInitialized))
			{
				if (TallaTorDockingManager.VisualDocument != null)
				{
					TallaTorDockingManager.VisualDocument.HideImmediately();
				}

				// 이후 위치
				Rect rcEnd = TallaTorDockingManager.MDIParent.MDIFrame.StatusPanel.GetNextMinimizedBarBoundsAtMDIFrame(MinimizedBar);

				// An empty slot rectangle falls back to the default bar rectangle at the frame's
				// bottom-left.
				if (rcEnd.IsEmpty)
				{
					Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;

					rcEnd = new Rect(rcMDIFrame.Left, rcMDIFrame.Bottom - TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
				}

				// Only a docked document moves its neighbours, so for a floating one both ID lists
				// are null.
				List<long> lsRightDocID = (IsDocked()) ? TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MDIParent.Settings.DocOrderInIDs) : null;
				List<long> lsUnDocedDocID =(IsDocked()) ? TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rcEnd.Left) : null;

				m_AnimateDoc.Animated(lsRightDocID, lsUnDocedDocID, rcStart, rcEnd, true);

				if ((TallaTorDockingManager.Settings.FullView) && (IsDocked()) )
				{
					// 본래의 오프셋
					double dPrevOffset = -TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos;

					// 센터링 할때 사용했던 오프셋.
					double dPrevOffset_FV = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();

					// frame의 크기
					double dWidthOftheFrame = TallaTorDockingManager.MDIParent.MDIFrame.Width;

					// 너비
					double dDocWidth = rcStart.Width + 3;

					// When dPrevOffset exceeds dPrevOffset_FV minus the frame width, the client
					// area is translated back by the difference. For example, 900, 1500 and 800
					// give 900 > 700 and a translation of -200.
					double dTranslate = 0;

					// wheel이 나타날 수 있는지를 검사한다.
					if (dPrevOffset > (dPrevOffset_FV - dWidthOftheFrame))
					{
						// 차이만큼 이동시킨다.
						dTranslate = dPrevOffset - (dPrevOffset_FV - dWidthOftheFrame);

						TallaTorDockingManager.MDIParent.MDIClientArea.Translate(-dTranslate);
					}

					// dDocWidth is the start width plus 3. If subtracting it leaves
					// RemainingScrollExtent negative, for example 100 - 203 = -103, that value
					// goes to AdjustTranslation for the following documents before
					// TranslateBehindDocumentsToLeft receives dDocWidth.
					double dCurRight = TallaTorDockingManager.MDIParent.RemainingScrollExtent - dDocWidth;

					// 가상으로 이동했으니
					if (dCurRight < 0)
					{
						TallaTorDockingManager.AdjustTranslation(lsRightDocID, dCurRight);
					}

					this.TranslateBehindDocumentsToLeft(lsRightDocID, dDocWidth);
					TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
				}
			}

			// Collapsed immediately, before the worker starts, so the real document is gone while
			// the animation plays.
			if (Visibility != Visibility.Collapsed)
			{
				Visibility = Visibility.Collapsed;
			}

			Event.Reset();
			Thread trd = new Thread(new ThreadStart(MinThreadProc));
			m_lsThreads.Add(trd);
			trd.Start();
		}

		/// <summary>
		/// Same wait, cleanup and dispatcher hand-off as the other workers, ending in
		/// MinimizedDocument.
		/// </summary>
		internal void MinThreadProc()
		{
			Thread.BeginCriticalRegion();

			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateDoc.Event } );

			Thread cur_trd = Thread.CurrentThread;
			lock (m_LockRemoveThread)
			{
				if (m_lsThreads.Contains(cur_trd) )
				{
					m_lsThreads.Remove(cur_trd);
				}
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
				new Action(
					delegate()
					{
						MinimizedDocument(this);
					}
			));
	        
	        Thread.EndCriticalRegion();
		}

		internal static void MinimizedDocument(FlexDocument doc)
		{
			doc.MinimizedDocument();
		}

		/// <summary>
		/// Collapses the document, lays out the rest and registers it in the manager's minimized
		/// list. If it was the active document, the manager is left with no active document and the
		/// title is updated before Event is set.
		/// </summary>
		internal void MinimizedDocument()
		{
			if (Visibility != Visibility.Collapsed)
			{
				Visibility = Visibility.Collapsed;
			}

			TallaTorDockingManager.LayoutAllDocuments();

			TallaTorDockingManager.AddMinimizedDocument(this);

			RefreshCaptionButtons();

			if (TallaTorDockingManager.ActiveDocument == this)
			{
				TallaTorDockingManager.ActiveDocument = null;
				TallaTorDockingManager.MDIParent.UpdateTitle();
			}

			Event.Set();
		}
		#endregion
		#region SetRestoredDocument
		/// <summary>
		/// Brings this document back to its docked slot or saved floating rectangle. The animation
		/// starts from a minimized bar, a centred bar on first show, or the current bounds.
		/// RestoreDocument completes on the UI thread and sets Event.
		/// </summary>
		internal void SetRestoredDocument(bool bFirstShow)
		{
			if (TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
			{
				return;
			}


			if ((NoAnimate) ||
				((bFirstShow) && (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)) ||
				((!TallaTorDockingManager.MDIParent.SourceInitialized) || (!FirstLayoutDone)))
			{
				RestoreDocument();
				return;
			}

			Rect rcEnd;

			// The saved floating location is in documents-area coordinates. It is converted
			// through screen coordinates into MDI frame coordinates to match the animator's
			// rectangles.
			if (!IsDocked())
			{
				Point pos1 = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIDocumentsArea, DocumentLocation_UnDockedAtMDIDocumentAreaCoord);
				Point pos2 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pos1);
				rcEnd = new Rect(pos2, new Size(UndockedWidth, UndockedHeight));
			}
			else
			{
				rcEnd = TallaTorDockingManager.GetDockedDocumentBoundsAtMDIFrame(this);
			}

			bool bCanShowVisualDocBar = (Visibility == System.Windows.Visibility.Collapsed) ? true : false;

			Rect rcStart = Rect.Empty;

			// On first show the start is a bar-sized rectangle centred in rcEnd. For example,
			// rcEnd from (100, 50) to (500, 350) with a 160 by 24 bar gives left (100+500-160)/2 =
			// 220 and top (50+350-24)/2 = 188.
			if (bFirstShow)
			{
				double dLeft = (rcEnd.Left + rcEnd.Right - TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Width)/2;
				double dTop = (rcEnd.Top + rcEnd.Bottom - TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height)/2;

				rcStart = new Rect(dLeft, dTop, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
			}
			else if (bCanShowVisualDocBar)
			{
				if ( (TallaTorDockingManager.VisualDocument != null) && (TallaTorDockingManager.VisualDocument.Parent != null) )
				{
					rcStart = TallaTorDockingManager.VisualDocument.BoundsAtMDIFrame;
				}
				else
				{
					// Without an attached visual document, the start is this document's bar slot
					// on the status panel, or the default bottom-left rectangle when that slot is
					// empty.
					rcStart = TallaTorDockingManager.MDIParent.StatusPanel.GetMinimizedBarBoundsAtMDIFrame(MinimizedBar);

					if (rcStart.IsEmpty)
					{
						Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;

						rcStart = new Rect(rcMDIFrame.Left, rcMDIFrame.Bottom - TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Width, TallaTor.SystemManager.FlexParameters.MinimizedDocumentBarSize.Height);
					}
				}
			}
			else
			{
				rcStart = BoundsAtMDIFrame;
			}

			if ((m_AnimateDoc !=null) && (TallaTorDockingManager.MDIParent.SourceInitialized))
			{
				if (TallaTorDockingManager.VisualDocument != null)
				{
					TallaTorDockingManager.VisualDocument.HideImmediately();
				}

				MakeInvisible();

				List<long> lsRightDocID = (IsDocked()) ? TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MDIParent.Settings.DocOrderInIDs) : null;
				List<long> lsUnDocedDocID =(IsDocked()) ? TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rcEnd.Left) : null;

				m_AnimateDoc.Animated(lsRightDocID, lsUnDocedDocID, rcStart, rcEnd, true);

				// Full view brings the docked target into the frame. A negative left edge becomes
				// the offset, a right edge past the frame width gives the overflow, and the client
				// area moves by minus that. For example, frame 800 and right edge 950 move it by
				// -150, while left edge -60 moves it by +60.
				if ((TallaTorDockingManager.Settings.FullView) && (IsDocked()) )
				{
					double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;

					double dOffset = 0;

					if (rcEnd.Left < 0)
					{
						dOffset = rcEnd.Left;
					}
					else if (rcEnd.Right > dWidth)
					{
						dOffset = rcEnd.Right - dWidth;
					}

					TranslateMDIClientArea(-dOffset);

					TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();

					// The documents after this one are then translated by minus the restored
					// width.
					TranslateBehindDocumentsToLeft(lsRightDocID, -rcEnd.Width);
				}
			}

			// RestoreDocument sets Event again once the restore is complete.
			Event.Reset();
			Thread trd = new Thread(new ThreadStart(RestoreThreadProc));
			m_lsThreads.Add(trd);
			trd.Start();
		}

		internal void RestoreThreadProc()
		{
			Thread.BeginCriticalRegion();

			WaitHandle.WaitAll( new ManualResetEvent[] { m_AnimateDoc.Event } );

			Thread cur_trd = Thread.CurrentThread;
			lock (m_LockRemoveThread)
			{
				if (m_lsThreads.Contains(cur_trd) )
				{
					m_lsThreads.Remove(cur_trd);
				}
			}

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
				new Action(
					delegate()
					{
						RestoreDocument(this);
					}
			));
	        
	        Thread.EndCriticalRegion();
		}

		internal static void RestoreDocument(FlexDocument doc)
		{
			doc.RestoreDocument();
		}

		/// <summary>
		/// A floating document gets its saved location with the undocked size. A docked one gets
		/// its docked size, and is also placed at (0, 0) only when the window source is not yet
		/// initialized and its settings record it as minimized; otherwise only Width and Height are
		/// set.
		/// </summary>
		internal void RestoreDocument()
		{
			if (Visibility != Visibility.Visible)
			{
				Visibility = Visibility.Visible;
			}

			// undocked인 경우!!!
			if (!IsDocked())
			{
				SetBounds(new Rect(DocumentLocation_UnDockedAtMDIDocumentAreaCoord.X, DocumentLocation_UnDockedAtMDIDocumentAreaCoord.Y, UndockedWidth, UndockedHeight));
			}
			else
			{
				// MDI가 최소화된 상태로 있다가 복원된 경우는???
				if ((!TallaTorDockingManager.MDIParent.SourceInitialized) && (DocumentSettings != null) && (DocumentSettings.DocumentState == WindowState.Minimized))
				{
					SetBounds(new Rect(0, 0, DockedWidth, DockedHeight));
				}
				else
				{
					Width   = DockedWidth;
					Height  = DockedHeight;
				}
			}

			// The caption panel is arranged again because the document's size may have changed.
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.InvalidateArrange();
			}

			TallaTorUtil.BringToFront(this);
			TallaTorUtil.SetFocus(this);

			TallaTorDockingManager.LayoutAllDocuments();
			TallaTorDockingManager.RemoveMinimizedDocument(this);

			RefreshCaptionButtons();

			Event.Set();
		}
		#endregion


		#endregion	// Min Max

		#region CopyInformationFromDocument
		/// <param name="doc"></param>
		internal virtual void CopyInformationFromDocument(FlexDocument doc)
		{
			// Copies layout state from doc. Settings stored under doc.ID are copied into
			// m_DocumentSettings when this document has one. Dock alignment, docked and undocked
			// size ratios, full-view sizes and locations, pending location and size, and document
			// state are then taken over field by field.
			DocSettings settings = null;

			TallaTorDockingManager.MDIParent.Settings.GetDocSettingsByID(doc.ID, ref settings);

			if (m_DocumentSettings != null)
			{
				m_DocumentSettings.CopyInformationFromDocument(settings);
			}

			m_nFlexDock                                 = doc.FlexDock;

			m_dDockedWidthRatio                         = doc.m_dDockedWidthRatio;
			m_dDockedHeightRatio                        = doc.m_dDockedHeightRatio;
			m_dDockedWidth_FullView                     = doc.m_dDockedWidth_FullView;

			m_ptPendingLocation                         = doc.m_ptPendingLocation;
			m_szPendingSize                             = doc.m_szPendingSize;
			m_dUndockedWidthRatio                       = doc.m_dUndockedWidthRatio;
			m_dUndockedHeightRatio                      = doc.m_dUndockedHeightRatio;
			m_dUndockedWidth_FullView                   = doc.m_dUndockedWidth_FullView;
			m_dUndockedHeight_FullView                  = doc.m_dUndockedHeight_FullView;
			m_dInitialDockedWidthRatio                  = doc.m_dInitialDockedWidthRatio;
			m_dInitialDockedHeightRatio                 = doc.m_dInitialDockedHeightRatio;
			m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio = doc.m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio;
			m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = doc.m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView;

			m_nDocumentState							= doc.DocumentState;
		}
		#endregion
	}
}
