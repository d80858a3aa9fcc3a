/*
 * Implements a draggable divider that resizes the docked panels, documents and document area lying
 * on either side of it. A left-button press captures the mouse, records where the drag started and
 * has every neighbour record its own start state. Each mouse move, and each tick of a 100 ms timer
 * during the drag, then works out a clamped offset from that start and moves the divider there.
 * Moving the divider goes through Arrange, which passes the actual distance moved to the
 * neighbours on both sides. Releasing the button stops the timer, clears the resizing flag and
 * asks the docking manager to lay out all documents again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using TallaTor.MathUtil;
using Microsoft.Windows.Design.Interaction;
using System.Threading;
using System.Windows.Threading;


namespace TallaTor
{
	#region FlexSplitter

	/// <summary>
	/// A zero-sized Shape until MoveTo, SetBounds or SetBoundsAtMDIFrameCoord gives it bounds.
	/// DividerDirection selects which pair of neighbour slots (Left/Right or Top/Bottom) takes part
	/// and which axis the offsets use.
	/// </summary>
	class FlexSplitter : Shape
	{
		/// <summary>
		/// Set to true by the Width and Height change callbacks and cleared at the start of
		/// Arrange. While it is true, SetBounds and SetBoundsAtMDIFrameCoord arrange again even
		/// when the bounds are unchanged.
		/// </summary>
		private bool m_bSizeChanged;
		// Drag Tracker
		private int m_nHoverTimerInterval = 100;
		/// <summary>
		/// A System.Threading.Timer that exists only between button down and button up. Its
		/// callback runs on a pool thread and hands the work to the dispatcher.
		/// </summary>
		private Timer m_MouseHoverTimer;
		private FLEX_DIVIDER_TYPE m_nType = FLEX_DIVIDER_TYPE.FLEX_DIVIDER_UNKNOWN;
		private FLEX_DIVIDER_DIRECTION m_nDirection = FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_UNKNOWN;

		/// <summary>
		/// Built lazily by DefiningGeometry.
		/// </summary>
		private Geometry m_Geometry;
		private UIElement m_LeftCtrl = null;
		private UIElement m_RightCtrl = null;
		private UIElement m_TopCtrl = null;
		private UIElement m_BottomCtrl = null;
		/// <summary>
		/// Along the splitter's long axis: the width of a horizontal divider and the height of a
		/// vertical one, as MoveTo applies it.
		/// </summary>
		private double m_dLength = 0.0;
		private Point m_ptLeftButtonDownCursorPosAtMDIFrame = new Point();
		private Point m_ptLeftButtonDownControlPosAtMDIFrame = new Point();
		/// <summary>
		/// Starts as NaN, so the "has the mouse moved" test in ResizingControls fails on the first
		/// call of a drag and the move goes ahead. FinishResizingControls resets it to NaN.
		/// </summary>
		private Point m_ptPreMousePosAtMDIFrame = new Point(double.NaN, double.NaN);

		/// <summary>
		/// Registers the new splitter with the docking manager as a document or panel divider
		/// according to nType. In design mode nothing is set, so type and direction stay UNKNOWN
		/// and nothing is registered.
		/// </summary>
		public FlexSplitter(FLEX_DIVIDER_TYPE nType, FLEX_DIVIDER_DIRECTION nDirection, double dLength)
		{
			if (DesignMode)
				return;

			DividerType = nType;
			DividerDirection = nDirection;
			Length = dLength;

			// Starts with no size; MoveTo or UpdateLocation gives the real extent later.
			this.Width = 0;
			this.Height = 0;

			switch (DividerDirection)
			{
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL:
					Cursor = SystemManager.FlexParameters.HSplitCursor;
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL:
					// When the MDI parent fits into the screen, a vertical window divider shows an
					// ordinary arrow cursor instead of the split cursor. Only the cursor changes
					// here; dragging is still handled the same way.
					if (TallaTorDockingManager.MDIParent.FitIntoScreen &&
						DividerType == FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW)
						Cursor = System.Windows.Input.Cursors.Arrow;
					else
						Cursor = SystemManager.FlexParameters.VSplitCursor;
					break;
			}

			// Any other divider type is not registered with the manager.
			switch (nType)
			{
				case FLEX_DIVIDER_TYPE.FLEX_DIVIDER_WINDOW:
					TallaTorDockingManager.AddDocumentDivider(this);
					break;
				case FLEX_DIVIDER_TYPE.FLEX_DIVIDER_PANEL:
					TallaTorDockingManager.AddPanelDivider(this);
					break;
			}
		}

		/// <summary>
		/// Parameterless constructor: sets no type, direction, length or cursor, and registers
		/// nothing with the manager.
		/// </summary>
		public FlexSplitter() : base()
		{
		}

		/// <summary>
		/// Runs once per type. It makes the splitter focusable and hooks the Width and Height
		/// properties so that any size change raises m_bSizeChanged through the static callbacks
		/// below.
		/// </summary>
		static FlexSplitter()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexSplitter), new FrameworkPropertyMetadata(typeof(FlexSplitter)));

			FocusableProperty.OverrideMetadata(typeof(FlexSplitter), new UIPropertyMetadata(true));
			WidthProperty.OverrideMetadata(typeof(FlexSplitter),
				new FrameworkPropertyMetadata(WidthChangedEvent));
			HeightProperty.OverrideMetadata(typeof(FlexSplitter),
				new FrameworkPropertyMetadata(HeightChangedEvent));
		}

		/// <summary>
		/// Turns a top-left position into bounds using the direction. Horizontal gives Length by
		/// FlexConstants.m_nSplitterWidth, vertical gives m_nSplitterWidth by Length, and border
		/// gives a zero-size rectangle. For example, a vertical divider with Length 400 moved to
		/// (250, 30) gets bounds (250, 30, m_nSplitterWidth, 400).
		/// </summary>
		internal void MoveTo(double dXPos, double dYPos)
		{
			double dWidth = 0;
			double dHeight = 0;

			switch (DividerDirection)
			{
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL:
					dWidth = m_dLength;
					dHeight = FlexConstants.m_nSplitterWidth;
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL:
					dWidth = FlexConstants.m_nSplitterWidth;
					dHeight = m_dLength;
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER:
					dWidth = 0;
					dHeight = 0;
					break;
				// For an UNKNOWN direction the splitter is left where it is.
				default:
					return;
			}
			SetBounds(
			   new Rect(dXPos, dYPos, dWidth, dHeight)
			   );
		}

		/// <summary>
		/// Hook run first on every left-button press. Here it does nothing; derived splitters can
		/// reset their own state in it.
		/// </summary>
		protected virtual void CleanUp()
		{
		}

		/// <summary>
		/// Subtracts dOffset from the X of all three saved drag points; Y is untouched. Because
		/// both the cursor start and the control start move by the same amount,
		/// LeftButtonDownControlPosAtMDIFrame.X plus the raw offset from CalculateXOffset gives the
		/// same target for the same mouse position, before clamping. A NaN previous position stays
		/// NaN.
		/// </summary>
		internal void ShiftStartInformaion(double dOffset)
		{
			m_ptLeftButtonDownCursorPosAtMDIFrame.X -= dOffset;
			m_ptLeftButtonDownControlPosAtMDIFrame.X -= dOffset;
			m_ptPreMousePosAtMDIFrame.X -= dOffset;
		}


		/// <summary>
		/// Called on press before any move. CalculateXOffset and CalculateYOffset measure the drag
		/// from the cursor position saved here, and they read the LeftButtonDown sizes and
		/// positions of the neighbours. That is why the documents area, every normally docked panel
		/// and every normally docked document records its start state in this same call.
		/// </summary>
		public virtual void SaveStartInformation(MouseButtonEventArgs e)
		{
			// The docking manager's MDI client state is recorded first, ahead of the splitter's
			// own points.
			TallaTorDockingManager.SaveMDIClientStartInformation();

			// The press point, in MDI-frame coordinates, from which every later offset is
			// measured.
			LeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

			// The splitter's top-left is sent through screen coordinates to express it relative to
			// the MDI frame. ResizingControls later adds the clamped offset to this start
			// position.
			Point ptTopLeft = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
			LeftButtonDownControlPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptTopLeft);

			// Snapshot of the central documents area, used by the MDIDocumentsArea branches and by
			// the docked-panel cases that clamp against the documents area.
			TallaTorDockingManager.MDIParent.MDIDocumentsArea.SaveStartInformation();

			List<FlexPanel> panels = TallaTorDockingManager.GetNormalDockedPanels();
			for (int nPanel = 0; nPanel < panels.Count; nPanel++)
			{
				FlexPanel panel = panels[nPanel];
				panel.SaveStartInformation();
				// A panel sheet also has its pages record their start state, except pages in
				// auto-hide.
				if (panel is VirtualPanelSheet)
				{
					VirtualPanelSheet panelSheet = panel as VirtualPanelSheet;
					FlexPanel[] pages = panelSheet.GetPages();
					foreach (FlexPanel childPanel in pages)
					{
						if (!childPanel.AutoHide)
							childPanel.SaveStartInformation();
					}
				}
			}
			// Documents are recorded after the panels; the clamping code reads their
			// LeftButtonDownDocumentSize and LeftButtonDownDocumentPosAtMDIFrame.
			List<FlexDocument> docs = TallaTorDockingManager.GetNormalDockedDocuments();
			for (int nDoc = 0; nDoc < docs.Count; nDoc++)
			{
				FlexDocument doc = docs[nDoc];
				doc.SaveStartInformation();
			}
		}

		/// <summary>
		/// Returns the horizontal drag distance since the press, clamped so that the neighbour that
		/// shrinks keeps at least its minimum width. A negative offset checks the left side and a
		/// positive one the right side. A zero offset, a null neighbour, a neighbour of another
		/// type or an unlisted FlexDock value returns the raw offset unchanged. All checks use
		/// press-time sizes, so the clamp does not depend on how far earlier moves got.
		/// </summary>
		protected double CalculateXOffset()
		{
			Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
			// Raw offset: a press at X 500 with the mouse now at 420 gives -80.
			double dXOffset = ptMouse.X - LeftButtonDownCursorPosAtMDIFrame.X;

			if (dXOffset < 0)
			{
				if (m_LeftCtrl != null)
				{
					if (m_LeftCtrl is MDIDocumentsArea)
					{
						MDIDocumentsArea area = m_LeftCtrl as MDIDocumentsArea;
						Size szLeftButtonDownSize = area.LeftButtonDownSize;
						// Example: the area was 300 wide at press, MinimumDocumentWidth is 100 and
						// the offset is -250. 300 - 250 = 50 falls below 100, so the offset
						// becomes 100 - 300 = -200 and the area ends at exactly 100.
						if (szLeftButtonDownSize.Width + dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
						{
							dXOffset = SystemManager.FlexParameters.MinimumDocumentWidth - szLeftButtonDownSize.Width;
						}
					}
					else if (m_LeftCtrl is FlexPanel)
					{
						FlexPanel panel = m_LeftCtrl as FlexPanel;
						FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
						// For a panel on the left, the docking side decides what shrinks. Panels
						// docked TOP, BOTTOM or LEFT shrink themselves, while a RIGHT-docked panel
						// is checked against the documents area's press-time width.
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.TOP:
							case FLEX_DOCKING_ALIGN.BOTTOM:
								{
									if (m_LeftCtrl is VirtualPanelSheet)
									{
										VirtualPanelSheet panelSheet = m_LeftCtrl as VirtualPanelSheet;
										int nVisiblePages = panelSheet.GetVisiblePagesCount(null);
										// A sheet must fit each visible page at the minimum width
										// plus 3 for each gap between pages. With 3 visible pages
										// and a minimum of 100 that gives 3*100 + 2*3 = 306.
										double dMinVisiblePagesWidth = nVisiblePages * SystemManager.FlexParameters.MinimumDocumentWidth + (nVisiblePages - 1) * 3;
										Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;

										if (szLeftButtonDownSize.Width + dXOffset < dMinVisiblePagesWidth)
										{
											dXOffset = dMinVisiblePagesWidth - szLeftButtonDownSize.Width;
										}
									}
									else
									{
										Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
										if (szLeftButtonDownSize.Width + dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
										{
											dXOffset = SystemManager.FlexParameters.MinimumDocumentWidth - szLeftButtonDownSize.Width;
										}
									}
								}
								break;
							case FLEX_DOCKING_ALIGN.LEFT:
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Width + dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = SystemManager.FlexParameters.MinimumDocumentWidth - szLeftButtonDownSize.Width;
									}
								}
								break;
							// Moving left here is limited by the documents area rather than by the
							// panel.
							case FLEX_DOCKING_ALIGN.RIGHT:
								{
									Size szLeftButtonDownSize = TallaTorDockingManager.MDIParent.MDIDocumentsArea.LeftButtonDownSize;
									if (szLeftButtonDownSize.Width + dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = SystemManager.FlexParameters.MinimumDocumentWidth - szLeftButtonDownSize.Width;
									}
								}
								break;
						}
					}
					else if (m_LeftCtrl is FlexDocument)
					{
						FlexDocument doc = m_LeftCtrl as FlexDocument;
						FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.LEFT:
							case FLEX_DOCKING_ALIGN.TOP:
							case FLEX_DOCKING_ALIGN.BOTTOM:
							case FLEX_DOCKING_ALIGN.CENTER:
								{
									Size szLeftButtonDownDocumentSize = doc.LeftButtonDownDocumentSize;
									if (szLeftButtonDownDocumentSize.Width + dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = SystemManager.FlexParameters.MinimumDocumentWidth - szLeftButtonDownDocumentSize.Width;
									}
								}
								break;
							// The limit is the gap between LeftDocument's right edge and
							// RightDocument's left edge at press time, falling back to the
							// documents-area edges when either document is null. This check is
							// skipped in full view.
							case FLEX_DOCKING_ALIGN.RIGHT: //right doc resizing with left border
								{
									// In full view this branch applies no clamp and the raw offset
									// passes through.
									if (!TallaTorDockingManager.Settings.FullView)
									{
										Rect rectDocsArea = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
										double dRightDocArea = (TallaTorDockingManager.RightDocument != null
											? TallaTorDockingManager.RightDocument.LeftButtonDownDocumentPosAtMDIFrame.X
											: rectDocsArea.Right);
										double dLeftDocArea = (TallaTorDockingManager.LeftDocument != null
											? TallaTorDockingManager.LeftDocument.LeftButtonDownDocumentPosAtMDIFrame.X + TallaTorDockingManager.LeftDocument.Width
											: rectDocsArea.Left);
										// Example: a gap of 250, an offset of -180 and a minimum
										// of 100 give dLength = 70.
										double dLength = dRightDocArea - dLeftDocArea + dXOffset;
										if (dLength < SystemManager.FlexParameters.MinimumDocumentWidth)
										{
											// Continuing the example: the offset becomes -180 -
											// (70 - 100) = -150, so dLength lands on exactly 100.
											dXOffset -= (dLength - SystemManager.FlexParameters.MinimumDocumentWidth);
										}
									}
								}
								break;
						}
					}

				}
			}
			else if (dXOffset > 0)
			{
				// Positive offsets mirror the negative case with the right neighbour. The size
				// that shrinks is width minus offset, and the clamp sets the offset to width minus
				// minimum.
				if (m_RightCtrl != null)
				{
					if (m_RightCtrl is MDIDocumentsArea)
					{
						MDIDocumentsArea area = m_RightCtrl as MDIDocumentsArea;
						Size szLeftButtonDownSize = area.LeftButtonDownSize;
						// Example: a press width of 300, a minimum of 100 and an offset of 260
						// give 40 < 100, so the offset becomes 200.
						if (szLeftButtonDownSize.Width - dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
						{
							dXOffset = szLeftButtonDownSize.Width - SystemManager.FlexParameters.MinimumDocumentWidth;
						}
					}
					else if (m_RightCtrl is FlexPanel)
					{
						FlexPanel panel = m_RightCtrl as FlexPanel;
						FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.TOP:
							case FLEX_DOCKING_ALIGN.BOTTOM:
								if (m_RightCtrl is VirtualPanelSheet)
								{
									VirtualPanelSheet panelSheet = m_RightCtrl as VirtualPanelSheet;
									int nVisiblePages = panelSheet.GetVisiblePagesCount(null);
									double dMinVisiblePagesWidth = nVisiblePages * SystemManager.FlexParameters.MinimumDocumentWidth + (nVisiblePages - 1) * 3;
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;

									if (szLeftButtonDownSize.Width - dXOffset < dMinVisiblePagesWidth)
									{
										dXOffset = szLeftButtonDownSize.Width - dMinVisiblePagesWidth;
									}
								}
								else
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Width - dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = szLeftButtonDownSize.Width - SystemManager.FlexParameters.MinimumDocumentWidth;
									}
								}
								break;
							case FLEX_DOCKING_ALIGN.RIGHT:
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Width - dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = szLeftButtonDownSize.Width - SystemManager.FlexParameters.MinimumDocumentWidth;
									}
								}
								break;
							// A LEFT-docked panel on the right side is limited by the documents
							// area instead of by itself.
							case FLEX_DOCKING_ALIGN.LEFT:
								{
									Size szLeftButtonDownSize = TallaTorDockingManager.MDIParent.MDIDocumentsArea.LeftButtonDownSize;
									if (szLeftButtonDownSize.Width - dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = szLeftButtonDownSize.Width - SystemManager.FlexParameters.MinimumDocumentWidth;
									}
								}
								break;
						}
					}
					else if (m_RightCtrl is FlexDocument)
					{
						FlexDocument doc = m_RightCtrl as FlexDocument;
						FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.RIGHT:
							case FLEX_DOCKING_ALIGN.TOP:
							case FLEX_DOCKING_ALIGN.BOTTOM:
							case FLEX_DOCKING_ALIGN.CENTER:
								{
									Size szLeftButtonDownDocumentSize = doc.LeftButtonDownDocumentSize;
									if (szLeftButtonDownDocumentSize.Width - dXOffset < SystemManager.FlexParameters.MinimumDocumentWidth)
									{
										dXOffset = szLeftButtonDownDocumentSize.Width - SystemManager.FlexParameters.MinimumDocumentWidth;
									}
								}
								break;
							// Mirrors the RIGHT case above. The gap shrinks by the offset, and any
							// shortfall below the minimum is taken off the offset.
							case FLEX_DOCKING_ALIGN.LEFT:
								{
									if (!TallaTorDockingManager.Settings.FullView)
									{
										Rect rectDocsArea = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
										double dRightDocArea = (TallaTorDockingManager.RightDocument != null
											? TallaTorDockingManager.RightDocument.LeftButtonDownDocumentPosAtMDIFrame.X
											: rectDocsArea.Right);
										double dLeftDocArea = (TallaTorDockingManager.LeftDocument != null
											? TallaTorDockingManager.LeftDocument.LeftButtonDownDocumentPosAtMDIFrame.X + TallaTorDockingManager.LeftDocument.Width
											: rectDocsArea.Left);
										// Example: a gap of 250 and an offset of 180 give 70. The
										// offset becomes 180 - (100 - 70) = 150, so the gap ends
										// at 100.
										double dLength = dRightDocArea - dLeftDocArea - dXOffset;
										if (dLength < SystemManager.FlexParameters.MinimumDocumentWidth)
										{
											dXOffset -= (SystemManager.FlexParameters.MinimumDocumentWidth - dLength);
										}
									}
								}
								break;
						}
					}

				}
			}

			return dXOffset;
		}

		/// <summary>
		/// The vertical twin of CalculateXOffset. It uses Height, MinimumDocumentHeight and the top
		/// and bottom neighbours: negative offsets are checked against TopCtrl and positive ones
		/// against BottomCtrl. Unlike the horizontal version, the between-documents branches here
		/// apply in full view as well.
		/// </summary>
		protected double CalculateYOffset()
		{
			Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
			// Raw offset from the press point. Moving up gives a negative value.
			double dYOffset = ptMouse.Y - LeftButtonDownCursorPosAtMDIFrame.Y;

			if (dYOffset < 0)
			{
				if (m_TopCtrl != null)
				{
					if (m_TopCtrl is MDIDocumentsArea)
					{
						MDIDocumentsArea area = m_TopCtrl as MDIDocumentsArea;
						Size szLeftButtonDownSize = area.LeftButtonDownSize;
						if (szLeftButtonDownSize.Height + dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
						{
							dYOffset = SystemManager.FlexParameters.MinimumDocumentHeight - szLeftButtonDownSize.Height;
						}
					}
					else if (m_TopCtrl is FlexPanel)
					{
						FlexPanel panel = m_TopCtrl as FlexPanel;
						FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.LEFT:
							case FLEX_DOCKING_ALIGN.RIGHT:
								{
									if (m_TopCtrl is VirtualPanelSheet)
									{
										VirtualPanelSheet panelSheet = m_TopCtrl as VirtualPanelSheet;
										int nVisiblePages = panelSheet.GetVisiblePagesCount(null);
										double dMinVisiblePagesHeight = nVisiblePages * SystemManager.FlexParameters.MinimumDocumentHeight + (nVisiblePages - 1) * 3;
										Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;

										if (szLeftButtonDownSize.Height + dYOffset < dMinVisiblePagesHeight)
										{
											dYOffset = dMinVisiblePagesHeight - szLeftButtonDownSize.Height;
										}
									}
									else
									{
										Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
										if (szLeftButtonDownSize.Height + dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
										{
											dYOffset = SystemManager.FlexParameters.MinimumDocumentHeight - szLeftButtonDownSize.Height;
										}
									}
								}
								break;
							case FLEX_DOCKING_ALIGN.TOP:
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Height + dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = SystemManager.FlexParameters.MinimumDocumentHeight - szLeftButtonDownSize.Height;
									}
								}
								break;
							// A BOTTOM-docked panel above the splitter is limited by the documents
							// area's press-time height.
							case FLEX_DOCKING_ALIGN.BOTTOM:
								{
									Size szLeftButtonDownSize = TallaTorDockingManager.MDIParent.MDIDocumentsArea.LeftButtonDownSize;
									if (szLeftButtonDownSize.Height + dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = SystemManager.FlexParameters.MinimumDocumentHeight - szLeftButtonDownSize.Height;
									}
								}
								break;
						}
					}
					else if (m_TopCtrl is FlexDocument)
					{
						FlexDocument doc = m_TopCtrl as FlexDocument;
						FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.LEFT:
							case FLEX_DOCKING_ALIGN.RIGHT:
							case FLEX_DOCKING_ALIGN.TOP:
							case FLEX_DOCKING_ALIGN.CENTER:
								{
									Size szLeftButtonDownDocumentSize = doc.LeftButtonDownDocumentSize;
									if (szLeftButtonDownDocumentSize.Height + dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = SystemManager.FlexParameters.MinimumDocumentHeight - szLeftButtonDownDocumentSize.Height;
									}
								}
								break;
							// The gap between TopDocument's bottom and BottomDocument's top at
							// press time, falling back to the documents-area edges, must stay at
							// or above MinimumDocumentHeight.
							case FLEX_DOCKING_ALIGN.BOTTOM: // bottom document resizing with top border
								{
									Rect rectDocsArea = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
									double dBottomDocArea = (TallaTorDockingManager.BottomDocument != null
										? TallaTorDockingManager.BottomDocument.LeftButtonDownDocumentPosAtMDIFrame.Y
										: rectDocsArea.Bottom);
									double dTopDocArea = (TallaTorDockingManager.TopDocument != null
										? TallaTorDockingManager.TopDocument.LeftButtonDownDocumentPosAtMDIFrame.Y + TallaTorDockingManager.TopDocument.Height
										: rectDocsArea.Top);
									// Example: a gap of 200, an offset of -150 and a minimum of 80
									// give dLength 50. The offset becomes -150 - (50 - 80) = -120.
									double dLength = dBottomDocArea - dTopDocArea + dYOffset;
									if (dLength < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset -= (dLength - SystemManager.FlexParameters.MinimumDocumentHeight);
									}
								}
								break;
						}
					}

				}
			}
			else if (dYOffset > 0)
			{
				if (m_BottomCtrl != null)
				{
					if (m_BottomCtrl is MDIDocumentsArea)
					{
						MDIDocumentsArea area = m_BottomCtrl as MDIDocumentsArea;
						Size szLeftButtonDownSize = area.LeftButtonDownSize;
						if (szLeftButtonDownSize.Height - dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
						{
							dYOffset = szLeftButtonDownSize.Height - SystemManager.FlexParameters.MinimumDocumentHeight;
						}
					}
					else if (m_BottomCtrl is FlexPanel)
					{
						FlexPanel panel = m_BottomCtrl as FlexPanel;
						FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.LEFT:
							case FLEX_DOCKING_ALIGN.RIGHT:
								if (m_BottomCtrl is VirtualPanelSheet)
								{
									VirtualPanelSheet panelSheet = m_BottomCtrl as VirtualPanelSheet;
									int nVisiblePages = panelSheet.GetVisiblePagesCount(null);
									double dMinVisiblePagesHeight = nVisiblePages * SystemManager.FlexParameters.MinimumDocumentHeight + (nVisiblePages - 1) * 3;
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;

									if (szLeftButtonDownSize.Height - dYOffset < dMinVisiblePagesHeight)
									{
										dYOffset = szLeftButtonDownSize.Height - dMinVisiblePagesHeight;
									}
								}
								else
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Height - dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = szLeftButtonDownSize.Height - SystemManager.FlexParameters.MinimumDocumentHeight;
									}
								}
								break;
							case FLEX_DOCKING_ALIGN.BOTTOM:
								{
									Size szLeftButtonDownSize = panel.LeftButtonDownPanelSize;
									if (szLeftButtonDownSize.Height - dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = szLeftButtonDownSize.Height - SystemManager.FlexParameters.MinimumDocumentHeight;
									}
								}
								break;
							case FLEX_DOCKING_ALIGN.TOP:
								{
									Size szLeftButtonDownSize = TallaTorDockingManager.MDIParent.MDIDocumentsArea.LeftButtonDownSize;
									if (szLeftButtonDownSize.Height - dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = szLeftButtonDownSize.Height - SystemManager.FlexParameters.MinimumDocumentHeight;
									}
								}
								break;
						}
					}
					else if (m_BottomCtrl is FlexDocument)
					{
						FlexDocument doc = m_BottomCtrl as FlexDocument;
						FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
						switch (nDocking)
						{
							case FLEX_DOCKING_ALIGN.LEFT:
							case FLEX_DOCKING_ALIGN.RIGHT:
							case FLEX_DOCKING_ALIGN.BOTTOM:
							case FLEX_DOCKING_ALIGN.CENTER:
								{
									Size szLeftButtonDownDocumentSize = doc.LeftButtonDownDocumentSize;
									if (szLeftButtonDownDocumentSize.Height - dYOffset < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset = szLeftButtonDownDocumentSize.Height - SystemManager.FlexParameters.MinimumDocumentHeight;
									}
								}
								break;
							// Mirror of the BOTTOM case: a downward move shrinks the gap, and any
							// shortfall is subtracted from the offset.
							case FLEX_DOCKING_ALIGN.TOP: // top document resizing with bottom border
								{
									Rect rectDocsArea = TallaTorDockingManager.MDIParent.MDIDocumentsAreaBoundsAtMDIFrame;
									double dBottomDocArea = (TallaTorDockingManager.BottomDocument != null
										? TallaTorDockingManager.BottomDocument.LeftButtonDownDocumentPosAtMDIFrame.Y
										: rectDocsArea.Bottom);
									double dTopDocArea = (TallaTorDockingManager.TopDocument != null
										? TallaTorDockingManager.TopDocument.LeftButtonDownDocumentPosAtMDIFrame.Y + TallaTorDockingManager.TopDocument.Height
										: rectDocsArea.Top);
									double dLength = dBottomDocArea - dTopDocArea - dYOffset;
									if (dLength < SystemManager.FlexParameters.MinimumDocumentHeight)
									{
										dYOffset -= (SystemManager.FlexParameters.MinimumDocumentHeight - dLength);
									}
								}
								break;
						}
					}

				}
			}

			return dYOffset;
		}

		/// <summary>
		/// Order matters. Capture comes before the snapshot, so later moves reach this element even
		/// outside its bounds. The global ResizingControl flag is set before the timer starts,
		/// because OnMouseMove and MouseHover act only while that flag is on.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Runs the derived-class hook first, before focus, capture and the snapshot.
			CleanUp();

			TallaTorUtil.SetFocus(this);
			CaptureMouse();

			// Records the start state before ResizingControls can be reached.
			SaveStartInformation(e);

			// Global flag read by OnMouseMove, MouseHover and Arrange.
			TallaTorDockingManager.ResizingControl = true;

			// Repaints now that IsMouseCaptured is true, so OnRender switches to the active border
			// brush.
			InvalidateVisual();
			base.OnMouseLeftButtonDown(e);
			// Ticks every 100 ms and repeats ResizingControls even when no mouse-move event
			// arrives.
			CreateMouseHoverTimer(m_nHoverTimerInterval);
		}


		/// <summary>
		/// Stops the timer first so that no queued hover tick resizes after the release, then ends
		/// the drag.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Disposes the timer and nulls the field, so a callback already running returns early
			// in MouseHover_Elapsed.
			DestroyMouseHoverTimer();

			ReleaseMouseCapture();

			// Marks the saved press point invalid until the next press sets it again.
			Point ptInvalid = new Point();
			MyUtil.SetPointToInvalid(ref ptInvalid);
			LeftButtonDownCursorPosAtMDIFrame = ptInvalid;
			if (TallaTorDockingManager.ResizingControl)
			{
				FinishResizingControls();
			}
			InvalidateVisual();
			base.OnMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Resizes only during a drag with the left button still pressed; other moves just reach
		/// the base handler.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			if (TallaTorDockingManager.ResizingControl && e.LeftButton == MouseButtonState.Pressed)
			{
				if (m_MouseHoverTimer != null)
				{
					// Restarting the due time on every move means the timer fires only after 100
					// ms with no mouse movement, then keeps firing every 100 ms until the next
					// move.
					m_MouseHoverTimer.Change(m_nHoverTimerInterval, m_nHoverTimerInterval);
				}

				ResizingControls();
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Moves the splitter to the press-time control position plus the clamped offset. It
		/// returns false when the mouse has not moved at least 1 unit along the relevant axis or
		/// the direction is UNKNOWN. Moving goes through LocationAtMDIFrame and Arrange, which
		/// passes the actual shift on to the neighbours. A BORDER splitter passes the checks but
		/// does not move.
		/// </summary>
		internal virtual bool ResizingControls()
		{
			// X beyond which the mouse counts as past the documents area's right edge, measured as
			// the frame width less the table-style margin.
			double dDocAreaRightLine = TallaTorDockingManager.MDIParent.MDIFrame.Width - SystemManager.FlexParameters.TableStyleRightEdgeMargin;

			Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
			bool bRightDocAreaLock = ptMouse.X > dDocAreaRightLine;
			// Past that line a vertical splitter is not skipped even without movement, so hover
			// ticks keep recomputing there. Horizontal splitters have no such exception.
			if (Math.Abs((PreMousePosAtMDIFrame.X - ptMouse.X)) < 1 && !bRightDocAreaLock
				&& DividerDirection == FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL)
				return false;
			// The first call of a drag gets past both checks because PreMousePosAtMDIFrame is NaN
			// and the differences are NaN.
			if (Math.Abs((PreMousePosAtMDIFrame.Y - ptMouse.Y)) < 1
				&& DividerDirection == FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL)
				return false;
			// Updated only when the splitter is about to move, so tiny movements add up until they
			// reach 1 unit.
			PreMousePosAtMDIFrame = ptMouse;

			TallaTorDockingManager.ResizingControl = true;

			double dXOffset, dYOffset;
			switch (DividerDirection)
			{
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL:
					dYOffset = CalculateYOffset();
					// Only Y changes for a horizontal splitter; X stays where it is.
					LocationAtMDIFrame = new Point(LocationAtMDIFrame.X, LeftButtonDownControlPosAtMDIFrame.Y + dYOffset);
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL:
					{
						dXOffset = CalculateXOffset();
						// Example: a press-time X of 400 and a clamped offset of -150 place the
						// splitter at X 250.
						double dLocationX = LeftButtonDownControlPosAtMDIFrame.X + dXOffset;
						LocationAtMDIFrame = new Point(dLocationX, LocationAtMDIFrame.Y);
					}
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_BORDER:
					break;
				default:
					return false;
			}

			// Takes the capture back if it was lost, so the rest of the drag still reaches this
			// element.
			if (!IsMouseCaptured)
			{
				CaptureMouse();
			}
			return true;
		}

		/// <summary>
		/// Ends a drag: resets the movement baseline, clears the global flag, asks the manager to
		/// lay out all documents and releases the capture. The flag is cleared before the layout,
		/// so Arrange calls made during that layout do not push changes to the neighbours.
		/// </summary>
		protected virtual void FinishResizingControls()
		{
			// Next drag starts from NaN again, so its first move is never skipped.
			PreMousePosAtMDIFrame = new Point(double.NaN, double.NaN);
			TallaTorDockingManager.ResizingControl = false;
			TallaTorDockingManager.LayoutAllDocuments();

			ReleaseMouseCapture();
		}

		/// <summary>
		/// True when the point, given in MDI-frame coordinates, lies inside the splitter's
		/// MDI-frame bounds. A detached splitter or empty bounds give false.
		/// </summary>
		public virtual bool HitTest(Point ptMousePosAtMDIFrame)
		{
			if (Parent == null)
				return false;

			Rect rect = BoundsAtMDIFrame;
			if (rect.IsEmpty)
				return false;

			return rect.Contains(ptMousePosAtMDIFrame);
		}

		/// <summary>
		/// Same test as above, using the current mouse position. It returns false when the bounds
		/// are not valid.
		/// </summary>
		internal virtual bool HitTest()
		{
			if (!TallaTorUtil.IsBoundsValid(this))
			{
				return false;
			}

			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
			return HitTest(ptMousePosAtMDIFrame);
		}

		/// <summary>
		/// Fills the whole Width by Height box. The active brush is used while the mouse is
		/// captured (during a drag) and the inactive one otherwise.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			drawingContext.DrawRectangle(
				IsMouseCaptured ? SystemColors.ActiveBorderBrush : SystemColors.InactiveBorderBrush,
				null,
				new Rect(0, 0, this.Width, this.Height)
				);
		}

		/// <summary>
		/// Bounds as TallaTorUtil.GetBounds reports them. Arrange compares these with the new
		/// rectangle to find how far the splitter moved.
		/// </summary>
		internal virtual Rect Bounds
		{
			get
			{
				return TallaTorUtil.GetBounds(this);
			}
		}

		/// <summary>
		/// Bounds relative to the MDI frame. Used by HitTest, by the neighbour updates and by the
		/// equality check in SetBoundsAtMDIFrameCoord.
		/// </summary>
		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
			}
		}

		/// <summary>
		/// Places the splitter against one side of panel and sets Length to match that side: the
		/// panel's height for left or right, its width for top or bottom. MoveTo sizes the splitter
		/// by DividerDirection, not by position, so left or right needs a vertical splitter and top
		/// or bottom a horizontal one.
		/// </summary>
		internal void UpdateLocation(FlexPanel panel, FLEX_POSITION nPositionType)
		{
			double dX = double.NaN;
			double dY = double.NaN;
			switch (nPositionType)
			{
				case FLEX_POSITION.FLEX_POSITION_LEFT:
					// Example: a panel at X 200 puts a left splitter at 200 - m_nSplitterWidth, so
					// its right edge touches the panel.
					dX = panel.Location.X - FlexConstants.m_nSplitterWidth;
					dY = panel.Location.Y;
					Length = panel.Height;
					break;
				case FLEX_POSITION.FLEX_POSITION_RIGHT:
					dX = panel.Location.X + panel.Width;
					dY = panel.Location.Y;
					Length = panel.Height;
					break;
				case FLEX_POSITION.FLEX_POSITION_TOP:
					dX = panel.Location.X;
					dY = panel.Location.Y - FlexConstants.m_nSplitterWidth;
					Length = panel.Width;
					break;
				case FLEX_POSITION.FLEX_POSITION_BOTTOM:
					dX = panel.Location.X;
					dY = panel.Location.Y + panel.Height;
					Length = panel.Width;
					break;
				default:
					return;
			}

			// A position type outside the four sides returns early and leaves the splitter where
			// it was.
			MoveTo(dX, dY);
		}

		/// <summary>
		/// Hides UIElement.Arrange rather than overriding it, so only calls made through a
		/// FlexSplitter reference come here. During a drag it also passes the actual shift on to
		/// the neighbours.
		/// </summary>
		public void Arrange(Rect finalRect)
		{
			m_bSizeChanged = false;
			// Old bounds must be read before base.Arrange changes them.
			Rect rectOldBounds = Bounds;
			base.Arrange(finalRect);
			// The first arrange (empty old bounds) and arranges outside a drag only place the
			// splitter. Example: a move from X 400 to 250 gives dXOffset -150.
			if (TallaTorDockingManager.ResizingControl && !rectOldBounds.IsEmpty)
			{
				double dXOffset = finalRect.X - rectOldBounds.X;
				double dYOffset = finalRect.Y - rectOldBounds.Y;
				UpdateAffectedControls(dXOffset, dYOffset);
			}
		}

		/// <summary>
		/// Sends only the offset that matches the direction. Border and unknown splitters leave
		/// their neighbours alone.
		/// </summary>
		protected void UpdateAffectedControls(double dXOffset, double dYOffset)
		{
			switch (DividerDirection)
			{
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_HORIZONTAL:
					UpdateHorizontalAffectedControls(dYOffset);
					break;
				case FLEX_DIVIDER_DIRECTION.FLEX_DIVIDER_VERTICAL:
					UpdateVerticalAffectedControls(dXOffset);
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Applies a vertical shift to the top and bottom neighbours. The top one grows by the
		/// offset; the bottom one moves by it and shrinks by the same amount. Example: a 20-unit
		/// move down makes a top panel 150 tall become 170, and a bottom panel at Y 400, 200 tall,
		/// moves to Y 420 and becomes 180 tall.
		/// </summary>
		protected void UpdateHorizontalAffectedControls(double dYOffset)
		{
			// Shifts under 1 unit are ignored.
			if (Math.Abs(dYOffset) < 1)
				return;

			Rect rectBounds = BoundsAtMDIFrame;

			if (m_TopCtrl != null)
			{
				if (m_TopCtrl is MDIDocumentsArea)
				{
					MDIDocumentsArea area = m_TopCtrl as MDIDocumentsArea;
					Rect rect = area.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						// A neighbour whose bottom already lies within 1 unit of the splitter's
						// new top edge is left unchanged.
						if (Math.Abs(rect.Bottom - rectBounds.Y) >= 1)
						{
							area.SetBoundsAtMDIFrameCoord(
								new Rect(rect.X, rect.Y, rect.Width, Math.Max(0, rect.Height + dYOffset))
								);
						}
					}
				}
				else if (m_TopCtrl is FlexPanel)
				{
					FlexPanel panel = m_TopCtrl as FlexPanel;
					Rect rect = panel.BoundsAtMDIFrame;
					if (!rect.IsEmpty)
					{
						if (Math.Abs(rect.Bottom - rectBounds.Y) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
							// A BOTTOM-docked item above the splitter keeps its height and moves
							// instead. Other docks grow, and DockedHeight gets the unclamped new
							// height while the bounds height is clamped at 0.
							if (nDocking == FLEX_DOCKING_ALIGN.BOTTOM)
							{
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, rect.Height)
									);
							}
							else
							{
								// DockedHeight is stored before the bounds are applied.
								panel.DockedHeight = rect.Height + dYOffset;
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y, rect.Width, Math.Max(0, rect.Height + dYOffset))
									);
							}
						}
					}
				}
				else if (m_TopCtrl is FlexDocument)
				{
					FlexDocument doc = m_TopCtrl as FlexDocument;
					Rect rect = doc.BoundsAtMDIFrame;
					if (!rect.IsEmpty)
					{
						if (Math.Abs(rect.Bottom - rectBounds.Y) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
							if (nDocking == FLEX_DOCKING_ALIGN.BOTTOM)
							{
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, rect.Height)
									);
							}
							else
							{
								doc.DockedHeight = rect.Height + dYOffset;
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y, rect.Width, Math.Max(0, rect.Height + dYOffset))
									);
							}
						}
					}
				}
			}
			if (m_BottomCtrl != null)
			{
				if (m_BottomCtrl is MDIDocumentsArea)
				{
					MDIDocumentsArea area = m_BottomCtrl as MDIDocumentsArea;
					Rect rect = area.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						// For the documents area below, the test compares its top with the
						// splitter's new bottom edge.
						if (Math.Abs(rect.Y - rectBounds.Bottom) >= 1)
						{
							area.SetBoundsAtMDIFrameCoord(
								new Rect(rect.X, rect.Y + dYOffset, rect.Width, Math.Max(0, rect.Height - dYOffset))
								);
						}
					}
				}
				else if (m_BottomCtrl is FlexPanel)
				{
					FlexPanel panel = m_BottomCtrl as FlexPanel;
					Rect rect = panel.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rectBounds.Bottom - rect.Y) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
							// A TOP-docked item below the splitter moves and keeps its height.
							// Otherwise its top follows the splitter and its height shrinks by the
							// offset.
							if (nDocking == FLEX_DOCKING_ALIGN.TOP)
							{
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, rect.Height)
									);
							}
							else
							{
								panel.DockedHeight = rect.Height - dYOffset;
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, Math.Max(0, rect.Height - dYOffset))
									);
							}
						}
					}
				}
				else if (m_BottomCtrl is FlexDocument)
				{
					FlexDocument doc = m_BottomCtrl as FlexDocument;
					Rect rect = doc.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rectBounds.Bottom - rect.Y) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
							if (nDocking == FLEX_DOCKING_ALIGN.TOP)
							{
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, rect.Height)
									);
							}
							else
							{
								doc.DockedHeight = rect.Height - dYOffset;
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y + dYOffset, rect.Width, Math.Max(0, rect.Height - dYOffset))
									);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// The horizontal counterpart of UpdateHorizontalAffectedControls. The left neighbour's
		/// width grows by the offset, while the right neighbour moves by it and loses the same
		/// width. For a left item docked RIGHT, or a right item docked LEFT, only the position
		/// changes.
		/// </summary>
		protected void UpdateVerticalAffectedControls(double dXOffset)
		{
			if (Math.Abs(dXOffset) < 1)
				return;

			Rect rectBounds = BoundsAtMDIFrame;

			if (m_LeftCtrl != null)
			{
				if (m_LeftCtrl is MDIDocumentsArea)
				{
					MDIDocumentsArea area = m_LeftCtrl as MDIDocumentsArea;
					Rect rect = area.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						// Skipped when the left neighbour's right edge already lies within 1 unit
						// of the splitter's new left edge.
						if (Math.Abs(rect.Right - rectBounds.X) >= 1)
						{
							area.SetBoundsAtMDIFrameCoord(
								new Rect(rect.X, rect.Y, Math.Max(0, rect.Width + dXOffset), rect.Height)
								);
						}
					}
				}
				else if (m_LeftCtrl is FlexPanel)
				{
					FlexPanel panel = m_LeftCtrl as FlexPanel;
					Rect rect = panel.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rect.Right - rectBounds.X) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
							// A RIGHT-docked item left of the splitter keeps its width and moves;
							// otherwise DockedWidth and the bounds width grow.
							if (nDocking == FLEX_DOCKING_ALIGN.RIGHT)
							{
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, rect.Width, rect.Height)
									);
							}
							else
							{
								panel.DockedWidth = rect.Width + dXOffset;
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y, Math.Max(0, rect.Width + dXOffset), rect.Height)
									);
							}
						}
					}
				}
				else if (m_LeftCtrl is FlexDocument)
				{
					FlexDocument doc = m_LeftCtrl as FlexDocument;
					Rect rect = doc.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rect.Right - rectBounds.X) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
							if (nDocking == FLEX_DOCKING_ALIGN.RIGHT)
							{
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, rect.Width, rect.Height)
									);
							}
							else
							{
								doc.DockedWidth = rect.Width + dXOffset;
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X, rect.Y, Math.Max(0, rect.Width + dXOffset), rect.Height)
									);
							}
						}
					}
				}
			}
			if (m_RightCtrl != null)
			{
				if (m_RightCtrl is MDIDocumentsArea)
				{
					MDIDocumentsArea area = m_RightCtrl as MDIDocumentsArea;
					Rect rect = area.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rect.X - rectBounds.Right) >= 1)
						{
							area.SetBoundsAtMDIFrameCoord(
								new Rect(rect.X + dXOffset, rect.Y, Math.Max(0, rect.Width - dXOffset), rect.Height)
								);
						}
					}
				}
				else if (m_RightCtrl is FlexPanel)
				{
					FlexPanel panel = m_RightCtrl as FlexPanel;
					Rect rect = panel.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rectBounds.Right - rect.X) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = panel.FlexDock;
							if (nDocking == FLEX_DOCKING_ALIGN.LEFT)
							{
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, rect.Width, rect.Height)
									);
							}
							else
							{
								panel.DockedWidth = rect.Width - dXOffset;
								panel.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, Math.Max(0, rect.Width - dXOffset), rect.Height)
									);
							}
						}
					}
				}
				else if (m_RightCtrl is FlexDocument)
				{
					FlexDocument doc = m_RightCtrl as FlexDocument;
					Rect rect = doc.BoundsAtMDIFrame;

					if (!rect.IsEmpty)
					{
						if (Math.Abs(rectBounds.Right - rect.X) >= 1)
						{
							FLEX_DOCKING_ALIGN nDocking = doc.FlexDock;
							if (nDocking == FLEX_DOCKING_ALIGN.LEFT)
							{
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, rect.Width, rect.Height)
									);
							}
							else
							{
								doc.DockedWidth = rect.Width - dXOffset;
								doc.SetBoundsAtMDIFrameCoord(
									new Rect(rect.X + dXOffset, rect.Y, Math.Max(0, rect.Width - dXOffset), rect.Height)
									);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears every neighbour slot that refers to element. One element that fills several slots
		/// is removed from all of them, and afterwards the offset clamps treat those sides as free.
		/// </summary>
		internal void DisconnectFrom(UIElement element)
		{
			if (LeftCtrl == element)
			{
				LeftCtrl = null;
			}
			if (RightCtrl == element)
			{
				RightCtrl = null;
			}
			if (TopCtrl == element)
			{
				TopCtrl = null;
			}
			if (BottomCtrl == element)
			{
				BottomCtrl = null;
			}

		}

		/// <summary>
		/// Static callback registered in the static constructor. It forwards the Width change to
		/// the instance so that derived classes can override the reaction.
		/// </summary>
		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is FlexSplitter))
			{
				return;
			}

			FlexSplitter splitter = sender as FlexSplitter;
			splitter.WidthChangedEvent();
		}

		/// <summary>
		/// Marks the size as changed so the next SetBounds call arranges even with equal bounds.
		/// </summary>
		protected virtual void WidthChangedEvent()
		{
			m_bSizeChanged = true;
		}

		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is FlexSplitter))
			{
				return;
			}

			FlexSplitter splitter = sender as FlexSplitter;
			splitter.HeightChangedEvent();
		}

		protected virtual void HeightChangedEvent()
		{
			m_bSizeChanged = true;
		}

		/// <summary>
		/// Reuses an existing timer by resetting its period; otherwise it creates one that first
		/// fires after nPeriod ms and then every nPeriod ms.
		/// </summary>
		private void CreateMouseHoverTimer(int nPeriod)
		{
			if (m_MouseHoverTimer != null)
			{
				m_MouseHoverTimer.Change(nPeriod, nPeriod);
			}
			else
			{
				TimerCallback tcb = new TimerCallback(MouseHoverTimer_Elapsed);
				m_MouseHoverTimer = new Timer(tcb);
				m_MouseHoverTimer.Change(nPeriod, nPeriod);
			}
		}

		/// <summary>
		/// Calling this with no timer does nothing.
		/// </summary>
		private void DestroyMouseHoverTimer()
		{
			if (m_MouseHoverTimer == null)
				return;

			// Stops further ticks before disposing the timer.
			m_MouseHoverTimer.Change(Timeout.Infinite, Timeout.Infinite);
			m_MouseHoverTimer.Dispose();
			m_MouseHoverTimer = null;
		}

		/// <summary>
		/// Runs on a thread-pool thread, so it touches no UI state here. It only queues MouseHover
		/// on the MDI parent's dispatcher.
		/// </summary>
		protected void MouseHoverTimer_Elapsed(object sender)
		{
			if (m_MouseHoverTimer == null)
				return;

			// Send is the highest dispatcher priority, so the tick runs ahead of other queued UI
			// work.
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				MouseHover(this);
			}));
		}

		/// <summary>
		/// Static entry point used by the queued timer callback.
		/// </summary>
		internal static void MouseHover(FlexSplitter splitter)
		{
			splitter.MouseHover();
		}

		/// <summary>
		/// Runs on the UI thread. It resizes only while the splitter is attached and a drag is in
		/// progress, which covers ticks that were queued before the button was released.
		/// </summary>
		protected void MouseHover()
		{
			if (Parent == null)
				return;
			if (TallaTorDockingManager.ResizingControl)
			{
				ResizingControls();
			}
		}


		/// <summary>
		/// Return true if in design mode, ie if this object
		/// is inside another control that lives in the
		/// designer
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return System.ComponentModel.DesignerProperties.GetIsInDesignMode(this);
			}
		}

		/// <summary>
		/// Built once from the Width and Height at first access and reused afterwards; later size
		/// changes do not rebuild it.
		/// </summary>
		protected override Geometry DefiningGeometry
		{
			get
			{
				// At that first access the splitter may still be 0 by 0, giving an empty
				// rectangle.
				if (m_Geometry == null)
					m_Geometry = new RectangleGeometry(new Rect(new Size(Width, Height)));
				return m_Geometry;
			}
		}

		/// <summary>
		/// Sets size and position from a rectangle in the parent's coordinates. It returns early
		/// for empty or NaN bounds, when TallaTorUtil does not report the splitter ready to
		/// arrange, or when nothing would change.
		/// </summary>
		internal void SetBounds(Rect rectBounds)
		{
			// Any NaN component, such as from a NaN Location, makes the call do nothing.
			if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
				return;
			// Skipped only if the bounds are equal, the size has not changed, the initial measure
			// has passed and the arrange is still valid. If any of these fails, it arranges again.
			if (TallaTorUtil.IsRectEqual(Bounds, rectBounds) && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
				return;
			// Setting Width and Height can raise m_bSizeChanged, which the Arrange below clears
			// again.
			Width = rectBounds.Width;
			Height = rectBounds.Height;
			Arrange(rectBounds);
		}

		#region Properties

		public FLEX_DIVIDER_TYPE DividerType
		{
			get
			{
				return m_nType;
			}
			set
			{
				m_nType = value;
			}
		}

		public FLEX_DIVIDER_DIRECTION DividerDirection
		{
			get
			{
				return m_nDirection;
			}
			set
			{
				m_nDirection = value;
			}
		}

		public double Length
		{
			get
			{
				return m_dLength;
			}
			set
			{
				m_dLength = value;
			}
		}

		/// <summary>
		/// Neighbour slots. Left and Top are checked when the offset is negative, Right and Bottom
		/// when it is positive, and all of them are resized through Arrange. A null slot leaves
		/// that side unclamped and untouched.
		/// </summary>
		public UIElement LeftCtrl
		{
			get
			{
				return m_LeftCtrl;
			}
			set
			{
				m_LeftCtrl = value;
			}
		}

		public UIElement RightCtrl
		{
			get
			{
				return m_RightCtrl;
			}
			set
			{
				m_RightCtrl = value;
			}
		}

		public UIElement TopCtrl
		{
			get
			{
				return m_TopCtrl;
			}
			set
			{
				m_TopCtrl = value;
			}
		}

		public UIElement BottomCtrl
		{
			get
			{
				return m_BottomCtrl;
			}
			set
			{
				m_BottomCtrl = value;
			}
		}

		/// <summary>
		/// Set on press; later offsets are measured from it.
		/// </summary>
		public Point LeftButtonDownCursorPosAtMDIFrame
		{
			get
			{
				return m_ptLeftButtonDownCursorPosAtMDIFrame;
			}
			set
			{
				m_ptLeftButtonDownCursorPosAtMDIFrame = value;
			}
		}

		public Point LeftButtonDownControlPosAtMDIFrame
		{
			get
			{
				return m_ptLeftButtonDownControlPosAtMDIFrame;
			}
			set
			{
				m_ptLeftButtonDownControlPosAtMDIFrame = value;
			}
		}

		/// <summary>
		/// Top-left in the parent's coordinates, found by going through screen coordinates. It is
		/// NaN when the bounds are not valid. The setter arranges at the new point with the current
		/// size, skipping points equal within precision.
		/// </summary>
		public Point Location
		{
			get
			{
				if (!TallaTorUtil.IsBoundsValid(this))
				{
					return new Point(double.NaN, double.NaN);
				}

				// Location is taken relative to Parent as a Visual, with no null check.
				Visual visual = Parent as Visual;

				Point ptLocation = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
				ptLocation = TallaTorUtil.ConvertPointFromScreenCoord(visual, ptLocation);
				return ptLocation;
			}
			set
			{
				Point ptNewPoint = value;

				// A point equal to the current Location within precision does not trigger an
				// Arrange.
				if (TallaTorUtil.IsPrecisionPointEqual(Location, ptNewPoint))
				{
					return;
				}
				Arrange(new Rect(ptNewPoint, new Size(Width, Height)));
			}
		}

		/// <summary>
		/// Top-left relative to the MDI frame, or NaN when the bounds are not valid.
		/// ResizingControls moves the splitter through this setter, which forwards to
		/// SetBoundsAtMDIFrameCoord.
		/// </summary>
		public Point LocationAtMDIFrame
		{
			get
			{
				if (!TallaTorUtil.IsBoundsValid(this))
				{
					return new Point(double.NaN, double.NaN);
				}

				Point ptLocation = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
				Point ptLocationAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptLocation);
				return ptLocationAtMDIFrame;
			}
			set
			{
				// A detached splitter, or one whose parent is not a Visual, ignores the new
				// position.
				if (Parent == null || !(Parent is Visual))
					return;
				if (TallaTorUtil.IsPrecisionPointEqual(LocationAtMDIFrame, value))
				{
					return;
				}

				Point ptNewPoint = value;
				SetBoundsAtMDIFrameCoord(new Rect(ptNewPoint, new Size(Width, Height)));
			}
		}
		
		/// <summary>
		/// Takes a rectangle in MDI-frame coordinates, sends its top-left through screen
		/// coordinates into the parent's, then sets the size and arranges. It has the same early
		/// returns as SetBounds, but compares against BoundsAtMDIFrame.
		/// </summary>
		internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
		{
			if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
			{
				return;
			}

			// Needs a Visual parent, which is the target for the coordinate conversion below.
			if (Parent == null || !(Parent is Visual))
				return;
			if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
				return;
			// Nothing changes when the bounds match, the size has not changed, the initial measure
			// has passed and the arrange is valid.
			if (TallaTorUtil.IsRectEqual(BoundsAtMDIFrame, rectNewBoundsAtMDIFrameCoord) && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
				return;

			Point ptTopLeft = rectNewBoundsAtMDIFrameCoord.TopLeft;
			// Outside design mode, a point relative to the MDI frame becomes a screen point here.
			if (!DesignMode)// for design mode, localize point directly
				ptTopLeft = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
			Visual visual = Parent as Visual;
			// The same screen point in the parent's coordinates, which is what Arrange expects.
			Point ptNewLocalizedTopLeft = TallaTorUtil.ConvertPointFromScreenCoord(visual, ptTopLeft);

			Width = rectNewBoundsAtMDIFrameCoord.Width;
			Height = rectNewBoundsAtMDIFrameCoord.Height;

			Arrange(new Rect(ptNewLocalizedTopLeft, rectNewBoundsAtMDIFrameCoord.Size));
		}

		/// <summary>
		/// Last mouse position at which ResizingControls moved the splitter; NaN between drags.
		/// </summary>
		internal Point PreMousePosAtMDIFrame
		{
			get
			{
				return m_ptPreMousePosAtMDIFrame;
			}
			set
			{
				m_ptPreMousePosAtMDIFrame = value;
			}
		}
		#endregion
	}
	#endregion
}
