/*
 * Draws one docking indicator symbol (an arrow, a square or an ellipse) and, while it is selected,
 * shows a preview of where the dragged document or panel would be placed. Initialize builds the
 * child rectangles and gives the control a fixed size. DoAnimation works out a sliding or growing
 * sub-rectangle and hands it to SetRegion, which clips m_Shape with the outline from
 * CreateGraphicsPath and sets its brush. Setting Selected stores an insert position in
 * TallaTorDockingManager.InsertIndex, redraws the symbol and calls ShowVirtualPage, which creates,
 * moves or removes m_VirtualPageShape. HitTest compares the mouse position with BoundsAtMDIFrame,
 * both in MDI-frame coordinates.
 */
using System;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TallaTor
{
	[DesignTimeVisible(false)]
	class DockingSiteControl : BaseDockingSiteControl
	{
		/// <summary>
		/// Preview shape for the pending drop. ShowVirtualPageForWindow or ShowVirtualPageForPanel
		/// creates it on the first show and moves it on later shows. ShowVirtualPage(false)
		/// detaches it and clears this field.
		/// </summary>
		protected FlexShape m_VirtualPageShape = null;

		internal DockingSiteControl()
		{
			this.Initialize();
		}

		/// <summary>
		/// Initialize reads SymBolID, so this constructor calls it only after base(nSymbolID) has
		/// run.
		/// </summary>
		internal DockingSiteControl(FLEX_DOCKING_SYMBOL_CONTROL_ID nSymbolID)
			: base(nSymbolID)
		{
			this.Initialize();
		}

		static DockingSiteControl()
		{
			// Without this override, WPF would look up the base type's default style instead of a
			// style keyed to DockingSiteControl.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DockingSiteControl),
				new FrameworkPropertyMetadata(typeof(DockingSiteControl)));
		}

		internal void Initialize()
		{
			// A non-empty Children collection means the parts were already built, so calling
			// Initialize twice adds no duplicate rectangles.
			if (this.Children.Count > 0)
				return;

			//----------------------------------------------------
			m_Shape = new Rectangle();
			this.Children.Add(m_Shape);
			//----------------------------------------------------
			switch (SymBolID) {
			// Left and right arrows are 48 wide by 30 high. Top and bottom arrows use the same
			// size turned upright, 30 by 48. Any ID not listed here gets no size and no tab
			// rectangles.
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
				Width = 48; Height = 30;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
				Width = 30; Height = 48;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED:
				// The square and ellipse symbols also get three tab rectangles. SetRegion sizes,
				// colors and positions these tabs.
				Width = 48; Height = 30;

				m_FirstTab = new Rectangle();
				this.Children.Add(m_FirstTab);

				m_SecondTab = new Rectangle();
				this.Children.Add(m_SecondTab);

				m_ThirdTab = new Rectangle();
				this.Children.Add(m_ThirdTab);
				break;
			}
		}

		/// <summary>
		/// Builds the clip outline in the coordinates of rect. Each arrow is an 8-point closed
		/// polygon with its head in the outer third along the arrow and its shaft in the middle
		/// third across it. The center and stack symbols get a full rectangle, and any other ID
		/// falls to the ellipse.
		/// </summary>
		protected GeometryGroup CreateGraphicsPath(Rect rect)
		{
			var gg = new GeometryGroup();
			Point[] points = null;
			switch (SymBolID) {
			      case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
			      case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
				// For rect (0,0,48,30) the points are tip (0,15), then (16,0), (16,10), (48,10),
				// (48,20), (16,20), (16,30), and back to the tip. The last point repeats the first
				// to close the polygon.
				var ptMiddle = new Point(rect.Left, rect.Top + rect.Height / 2);
				var ptLeftTop = new Point(rect.Left + rect.Width / 3, rect.Top);
				var pt1stTop = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
				var ptRightTop = new Point(rect.Right, rect.Top + rect.Height / 3);

				var ptRightBottom = new Point(rect.Right, rect.Bottom - rect.Height / 3);
				var pt1stBottom = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
				var ptLeftBottom = new Point(rect.Left + rect.Width / 3, rect.Bottom);

				points = new Point[8] { ptMiddle, ptLeftTop, pt1stTop, ptRightTop, ptRightBottom, pt1stBottom, ptLeftBottom, ptMiddle };
				var polygon1 = TallaTorUtil.GetPolygonGeometry(points);
				gg.Children.Add(polygon1);
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
				// This is the left arrow mirrored: the tip is (48,15) and the head corners sit at
				// x = 32 for a 48-wide rect.
				var ptRMiddle = new Point(rect.Right, rect.Top + rect.Height / 2);
				var ptRRightBottom = new Point(rect.Right - rect.Width / 3, rect.Bottom);
				var pt1stRBottom = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
				var ptLeftRBottom = new Point(rect.Left, rect.Bottom - rect.Height / 3);

				var ptLeftRTop = new Point(rect.Left, rect.Top + rect.Height / 3);
				var pt1stRTop = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
				var ptRightRTop = new Point(rect.Right - rect.Width / 3, rect.Top);

				points = new Point[8] { ptRMiddle, ptRRightBottom, pt1stRBottom, ptLeftRBottom, ptLeftRTop, pt1stRTop, ptRightRTop, ptRMiddle };
				var polygon2 = TallaTorUtil.GetPolygonGeometry(points);
				gg.Children.Add(polygon2);
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
				// For rect (0,0,30,48) the points are tip (15,0), (30,16), (20,16), (20,48),
				// (10,48), (10,16), (0,16), and back to the tip.
				var ptTMiddle = new Point(rect.Left + rect.Width / 2, rect.Top);

				var ptRightTTop = new Point(rect.Right, rect.Top + rect.Height / 3);
				var pt1stTTop = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
				var ptBottomTTop = new Point(rect.Right - rect.Width / 3, rect.Bottom);

				var ptBottomTBottom = new Point(rect.Left + rect.Width / 3, rect.Bottom);
				var pt1stTBottom = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
				var ptLeftTBottom = new Point(rect.Left, rect.Top + rect.Height / 3);

				points = new Point[8] { ptTMiddle, ptRightTTop, pt1stTTop, ptBottomTTop, ptBottomTBottom, pt1stTBottom, ptLeftTBottom, ptTMiddle };
				var polygon3 = TallaTorUtil.GetPolygonGeometry(points);
				gg.Children.Add(polygon3);
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
				// This is the top arrow flipped: the tip is at the bottom center and the shaft
				// runs up to rect.Top.
				var ptBMiddle = new Point(rect.Left + rect.Width / 2, rect.Bottom);

				var ptLeftBBottom = new Point(rect.Left, rect.Bottom - rect.Height / 3);
				var pt1stBBottom = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
				var ptTopBBottom = new Point(rect.Left + rect.Width / 3, rect.Top);

				var ptTopBTop = new Point(rect.Right - rect.Width / 3, rect.Top);
				var pt1stBTop = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
				var ptRightBTop = new Point(rect.Right, rect.Bottom - rect.Height / 3);

				points = new Point[8] { ptBMiddle, ptLeftBBottom, pt1stBBottom, ptTopBBottom, ptTopBTop, pt1stBTop, ptRightBTop, ptBMiddle };
				var polygon4 = TallaTorUtil.GetPolygonGeometry(points);
				gg.Children.Add(polygon4);
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
				var rg = new RectangleGeometry(rect);
				gg.Children.Add(rg);
				break;
			default:
				// FLEX_DOCKING_SYMBOL_INSERTED reaches this case, so it is drawn as an ellipse.
				var eg = new EllipseGeometry(rect);
				gg.Children.Add(eg);
				break;
			}
			return gg;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (m_Shape != null)
			{
				// m_Shape's explicit size is copied from this control before the base measure, so
				// the child measures at the control's current Width and Height.
				m_Shape.InvalidateMeasure();
				m_Shape.Width = Width;
				m_Shape.Height = Height;
			}
			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// If the bounds are empty, arrangement is left to the base class. Otherwise only
			// m_Shape is arranged here, at full size, and only while it has a parent. The tab
			// rectangles are arranged in SetRegion.
			TallaTorUtil.SetPassInitialMeasure(this, true);

			//--------------------------------------
			Rect rectBound = new Rect(0, 0, Width, Height);
			if (rectBound.IsEmpty)
				return base.ArrangeOverride(finalSize);

			if (m_Shape != null && m_Shape.Parent != null)
				m_Shape.Arrange(new Rect(0, 0, Width, Height));
			
			// The size offered by the parent is returned unchanged.
			return finalSize;
		}

		/// <summary>
		/// Applies the outline, the brush and the tab colors, then arranges m_Shape at rectBounds.
		/// When either side of rectBounds is zero or negative, the method returns without drawing.
		/// </summary>
		protected void SetRegion(Rect rectBounds)
		{
			if (m_Shape == null)
				return;

			if (rectBounds.Width <= 0 || rectBounds.Height <= 0)
				return;

			// Maps the animation index, in the range 0 to 48, onto a starting color for the three
			// tabs. With 8 colors and index 24: fAlpha = 0.5, and floor(5 * 0.5) = 2, so the tabs
			// use colors 2, 3 and 4. At index 48 the start is 5, so the tabs use colors 5, 6 and
			// 7, the last three.
			var fAlpha = m_nAnimationIndex / 48.0f;
			var nColorIndex = (int)Math.Floor((m_ColorIDs.Length - 3) * fAlpha);

			// The clip is built at the origin, not at rectBounds' location. The clip is in
			// m_Shape's own coordinates, and m_Shape is then arranged at rectBounds.
			var gg = CreateGraphicsPath(new Rect(0, 0, rectBounds.Width, rectBounds.Height));
			m_Shape.Clip = gg;

			Brush normalBrush = null;
			if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK) {
				// Clone gives each control its own copy of the brush. Later changes, such as the
				// gradient swap below, then do not touch the brush held by FlexBrushes.
				normalBrush = m_bSelected ? TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone() : TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();

				if (m_FirstTab != null) {
					// The stack tabs form a row of three 10 by 6 tabs along the top, at x = 0, 10
					// and 20. They use consecutive colors from nColorIndex.
					var rectTemp = new Rect(0, 0, 10, 6);
					m_FirstTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex]);
					m_FirstTab.Width = 10;
					m_FirstTab.Height = 6;
					m_FirstTab.Arrange(rectTemp);
				}

				if (m_SecondTab != null) {
					var rectTemp = new Rect(10, 0, 10, 6);
					m_SecondTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex + 1]);
					m_SecondTab.Width = 10;
					m_SecondTab.Height = 6;
					m_SecondTab.Arrange(rectTemp);
				}

				if (m_ThirdTab != null) {
					var rectTemp = new Rect(20, 0, 10, 6);
					m_ThirdTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex + 2]);
					m_ThirdTab.Width = 10;
					m_ThirdTab.Height = 6;
					m_ThirdTab.Arrange(rectTemp);
				}
			}
			else if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED) {
				normalBrush = m_bSelected ? TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone() : TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();

				if (m_FirstTab != null) {
					// The inserted symbol uses the same tab row along the bottom edge. For a
					// height of 30 the tabs sit at y = 24.
					var rectTemp = new Rect(0, Height - 6, 10, 6);
					m_FirstTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex]);
					m_FirstTab.Width = 10;
					m_FirstTab.Height = 6;
					m_FirstTab.Arrange(rectTemp);
				}

				if (m_SecondTab != null) {
					var rectTemp = new Rect(10, Height - 6, 10, 6);
					m_SecondTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex + 1]);
					m_SecondTab.Width = 10;
					m_SecondTab.Height = 6;
					m_SecondTab.Arrange(rectTemp);
				}

				if (m_ThirdTab != null) {
					var rectTemp = new Rect(20, Height - 6, 10, 6);
					m_ThirdTab.Fill = new SolidColorBrush(m_ColorIDs[nColorIndex + 2]);
					m_ThirdTab.Width = 10;
					m_ThirdTab.Height = 6;
					m_ThirdTab.Arrange(rectTemp);
				}
			}
			else if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER) {
				normalBrush = m_bSelected ? TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone() : TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
			}
			else {
				normalBrush = m_bSelected ? TallaTor.SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone() : TallaTor.SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
				// Swapping X and Y of the gradient end points turns a top-to-bottom gradient
				// sideways for the horizontal arrows. For example, start (0,0) and end (0,1)
				// become (0,0) and (1,0).
				if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT ||
						SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT ||
						SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT ||
						SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT) {
					if (normalBrush is LinearGradientBrush) {
						(normalBrush as LinearGradientBrush).StartPoint = new Point((normalBrush as LinearGradientBrush).StartPoint.Y, (normalBrush as LinearGradientBrush).StartPoint.X);
						(normalBrush as LinearGradientBrush).EndPoint = new Point((normalBrush as LinearGradientBrush).EndPoint.Y, (normalBrush as LinearGradientBrush).EndPoint.X);
					}
				}
			}
			// The explicit size must match rectBounds so the clipped shape fills exactly the
			// sub-rectangle chosen by DoAnimation or by Selected.
			m_Shape.Fill = normalBrush;
			m_Shape.Width = rectBounds.Width;
			m_Shape.Height = rectBounds.Height;
			m_Shape.Arrange(rectBounds);
		}

		public override bool HitTest(Point ptMousePosAtMDIFrame)
		{
			// No hit is reported while the control is detached, or while the MDI parent is closing
			// outside design mode.
			if (Parent == null || (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing))
				return false;

			//-------------------------
			Rect bounds = this.BoundsAtMDIFrame;
			if (bounds.IsEmpty)
				return false;

			return bounds.Contains(ptMousePosAtMDIFrame);
		}

		/// <summary>
		/// Reads the current mouse position in MDI-frame coordinates and passes it to the overload
		/// above. It does this only after TallaTorUtil.IsBoundsValid accepts this control.
		/// </summary>
		internal override bool HitTest()
		{
			if (!TallaTorUtil.IsBoundsValid(this))
				return false;

			//-------------------------
			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
			return HitTest(ptMousePosAtMDIFrame);
		}

		public override bool Selected
		{
			get { return m_bSelected; }
			set {
				// Setting the same value again returns here, so the insert index is not recomputed
				// and the preview is not rebuilt.
				if (m_bSelected == value)
					return;
				base.Selected = value;

				// This branch tests m_bSelected after the base setter has run.
				if (m_bSelected) {
					if (TallaTorDockingManager.ForcedActiveControl is FlexDocument) {
						var doc = TallaTorDockingManager.GetNormalDockedHitDocument();
						// For a dragged document in FullView, no hit document means append at the
						// end (the docked count). Otherwise the document goes at the hit
						// document's index, or one past it for MAIN_RIGHT. For example, with the
						// hit document at index 2, MAIN_RIGHT gives 3 and every other symbol gives
						// 2.
						if (TallaTorDockingManager.Settings.FullView) {
							if (doc == null)
								TallaTorDockingManager.InsertIndex = TallaTorDockingManager.GetNormalDockedDocumentsCount();
							else {
								var nIndex = TallaTorDockingManager.GetNormalDockedDocumentIndex(doc);
								switch (SymBolID) {
								case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
									TallaTorDockingManager.InsertIndex = nIndex + 1;
									break;
								default:
									TallaTorDockingManager.InsertIndex = nIndex;
									break;
								}
							}
						}
						else
              TallaTorDockingManager.InsertIndex = (doc == null) ? TallaTorDockingManager.GetNormalDockedDocumentsCount() : TallaTorDockingManager.GetNormalDockedDocumentIndex(doc);
					}
					else if (TallaTorDockingManager.ForcedActiveControl is FlexPanel) {
						var panel = TallaTorDockingManager.MDIParent.GetNormalDockedHitPanel();
            // Panels follow the rule used outside FullView: insert at the hit panel's index, or at
            // the end when no panel is hit.
            TallaTorDockingManager.InsertIndex = (panel == null) ? TallaTorDockingManager.GetNormalDockedPanelsCount() : TallaTorDockingManager.GetNormalDockedPanelIndex(panel);
					}

					if (m_Shape != null)
					{
						// Converts m_Shape's origin through screen coordinates into this control's
						// coordinates to find its current offset. The symbol is then redrawn at
						// full shape size with the selected brush. DoAnimation skips its work
						// while selected, so this draw remains on screen.
						var ptOriginalAtVisual = TallaTorUtil.ConvertPointToScreenCoord(m_Shape, new Point(0, 0));
						var ptOriginal = TallaTorUtil.ConvertPointFromScreenCoord(this, ptOriginalAtVisual);
						this.SetRegion(new Rect(ptOriginal, new Size(m_Shape.Width, m_Shape.Height)));
					}
				}
				else {
					// When the symbol is deselected, focus goes back to the dragged control.
					// ShowVirtualPage(false) then sets InsertIndex to int.MinValue, which is the
					// value left after deselection.
					TallaTorDockingManager.InsertIndex = -1;

					if (TallaTorDockingManager.ForcedActiveControl != null)
						TallaTorUtil.SetFocus(TallaTorDockingManager.ForcedActiveControl);
				}

				ShowVirtualPage(m_bSelected);
			}
		}

		internal void ShowVirtualPage(bool bShow)
		{
			// Showing a preview depends on the dragged control's type. If the dragged control is
			// neither a FlexDocument nor a FlexPanel, no preview is shown.
			if (bShow) {
				if (TallaTorDockingManager.ForcedActiveControl is FlexDocument) {
					this.ShowVirtualPageForWindow();
					return;
				}
				if (TallaTorDockingManager.ForcedActiveControl is FlexPanel) {
					this.ShowVirtualPageForPanel();
					return;
				}
			}
			else {
        TallaTorDockingManager.InsertIndex = int.MinValue;
				if (m_VirtualPageShape != null) {
					// The shape is detached and the reference dropped, so the next show creates a
					// new shape and runs its entry animation again.
					m_VirtualPageShape.SetParent(null);
					m_VirtualPageShape = null;
				}
			}
		}

		/// <summary>
		/// ShowVirtualPage calls this only after ForcedActiveControl tests as a FlexDocument, so
		/// the as-cast yields a document there. The method starts from the manager's area for an
		/// inserted window and trims it to the document's docked size on the chosen side.
		/// </summary>
		internal void ShowVirtualPageForWindow()
		{
			if (TallaTorDockingManager.MDIParent == null)
				return;
			
			//-------------------------------------
			var document = TallaTorDockingManager.ForcedActiveControl as FlexDocument;
      var rectVitual = TallaTorDockingManager.GetVirtualRectangleForInsertedWindow();
			double DockedWidth = document.DockedWidth;
			double DockedHeight = document.DockedHeight;
			switch (SymBolID) {
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
				rectVitual.Width = DockedWidth;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
				// In FullView the right-hand preview keeps its left edge and only its width
				// narrows. Outside FullView it is moved to the right edge.
				if (TallaTorDockingManager.Settings.FullView == false)
					rectVitual.Location = new Point(rectVitual.Right - DockedWidth, rectVitual.Top);
				rectVitual.Width = DockedWidth;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
				rectVitual.Height = DockedHeight;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
				// With a virtual area of (0,0,800,600) and DockedHeight 200, the bottom preview
				// becomes (0,400,800,200).
				rectVitual.Location = new Point(rectVitual.Left, rectVitual.Bottom - DockedHeight);
				rectVitual.Height = DockedHeight;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
				var docHit = TallaTorDockingManager.GetHitDocument();
				// With no document under the mouse, the stack preview is neither created nor
				// moved.
				if (docHit == null)
					return;
				
				rectVitual = docHit.BoundsAtMDIFrame;
				break;
			}

			// On the first show, a tab-page shape is created for the stack symbol and a plain
			// rectangle for the others. Bounds are truncated to whole numbers, so 10.7 becomes 10.
			// The shape animates from the dragged document's bounds. Later calls only move the
			// existing shape.
			if (m_VirtualPageShape == null) {
				if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK)
					m_VirtualPageShape = new FlexVirtualWindowTabPage(new Rect((int)rectVitual.Left, (int)rectVitual.Top, (int)rectVitual.Width, (int)rectVitual.Height));
				else
					m_VirtualPageShape = new FlexRectangle(new Rect((int)rectVitual.Left, (int)rectVitual.Top, (int)rectVitual.Width, (int)rectVitual.Height));
				m_VirtualPageShape.Animated(document.BoundsAtMDIFrame, System.Windows.Rect.Empty);
			}
			else
				m_VirtualPageShape.SetBoundsAtMDIFrameCoord(rectVitual);

			// Brought to the front so the preview stays visible above the docked windows.
			TallaTorUtil.BringToFront(m_VirtualPageShape);
		}

		internal void ShowVirtualPageForPanel()
		{
			if (TallaTorDockingManager.MDIParent == null)
				return;

			//-------------------------------------
			var panel = TallaTorDockingManager.ForcedActiveControl as FlexPanel;
			var rectVitual = Rect.Empty;
			// In FullView each side uses its floating panel's insert area, and the stack uses the
			// hovered panel's bounds. Any other symbol leaves the area empty, and the method
			// returns at the IsEmpty check.
			if (TallaTorDockingManager.Settings.FullView) {
				switch (SymBolID) {
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
					rectVitual = TallaTorDockingManager.MDIParent.FloatingCaptionPanel.GetVirtualRectangleForInsertedPanel();
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
					rectVitual = TallaTorDockingManager.MDIParent.FloatingLeftPanel.GetVirtualRectangleForInsertedPanel();
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
					rectVitual = TallaTorDockingManager.MDIParent.FloatingRightPanel.GetVirtualRectangleForInsertedPanel();
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
					rectVitual = TallaTorDockingManager.MDIParent.FloatingBottomPanel.GetVirtualRectangleForInsertedPanel();
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
					var moHover = TallaTorDockingManager.MDIParent.GetHitPanel();
					if (moHover == null)
						return;
					
					rectVitual = moHover.BoundsAtMDIFrame;
					break;
				}
			}
			else
				rectVitual = TallaTorDockingManager.GetVirtualRectangleForInsertedPanel();
			if (rectVitual.IsEmpty)
				return;

			var DockedWidth = panel.DockedWidth;
			var DockedHeight = panel.DockedHeight;
			switch (SymBolID) {
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
				rectVitual.Width = DockedWidth;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
				// Unlike the window preview, the right-hand panel preview moves to the right edge
				// whether or not FullView is on.
				rectVitual.Location = new Point(rectVitual.Right - DockedWidth, rectVitual.Top);
				rectVitual.Width = DockedWidth;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
				rectVitual.Height = DockedHeight;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
				rectVitual.Location = new Point(rectVitual.Left, rectVitual.Bottom - DockedHeight);
				rectVitual.Height = DockedHeight;
				break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
				// The hovered panel is queried again here, so in both modes the stack preview
				// covers that panel when one is found.
				var moHover = TallaTorDockingManager.MDIParent.GetHitPanel();
				if (moHover != null)
					rectVitual = moHover.BoundsAtMDIFrame;
				break;
			}

			if (m_VirtualPageShape == null) {
				if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK)
					m_VirtualPageShape = new FlexVirtualPanelTabPage(new Rect((int)rectVitual.Left, (int)rectVitual.Top, (int)rectVitual.Width, (int)rectVitual.Height));
				else
					m_VirtualPageShape = new FlexRectangle(new Rect((int)rectVitual.Left, (int)rectVitual.Top, (int)rectVitual.Width, (int)rectVitual.Height));
				m_VirtualPageShape.Animated(panel.BoundsAtMDIFrame, Rect.Empty);
			}
			else
				m_VirtualPageShape.SetBoundsAtMDIFrameCoord(rectVitual);

			TallaTorUtil.BringToFront(m_VirtualPageShape);
		}

		internal void RotateInsertIndex()
		{
			// Moves the manager's insert index on and reshows the preview so it follows the new
			// position.
			TallaTorDockingManager.RotateInsertIndex();
			this.ShowVirtualPage(true);
		}

		internal override void DoAnimation(int nAnimationIndex)
		{
			// A selected symbol is drawn by the Selected setter. Returning here keeps the
			// animation from overwriting that drawing.
			if (m_bSelected)
				return;

			//--------------------------------------
			var rect = new Rect(0, 0, Width, Height);
			switch (SymBolID) {
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT: {
						// For a 48 by 30 arrow, index 0 gives (18,0,30,30), the right-hand square.
						// Index 18 gives (0,0,30,30). Index 28 gives a left of -10, so the width
						// shrinks to 20 and the rectangle is (0,0,20,30). At index 48 the width is
						// 0, and SetRegion skips the draw.
						var nLeftTemp = ((int)(Width - Height) - nAnimationIndex);
						var nWidthTemp = (int)Height;
						if (nLeftTemp < 0)
							nWidthTemp = (int)Height + nLeftTemp;
						rect = new Rect(Math.Max(nLeftTemp, 0), 0, nWidthTemp, Height);
					}
					break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT: {
						// For the right arrow the square moves the other way. Index 18 gives
						// (18,0,30,30). Index 28 gives a width of min(30,20) = 20, so the
						// rectangle is (28,0,20,30).
						var nLeftTemp = nAnimationIndex;
						var nWidthTemp = (int)Math.Min(Height, Width - nAnimationIndex);
						rect = new Rect(nLeftTemp, 0, nWidthTemp, Height);
					}
					break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP: {
						// This is the left-arrow rule with the axes swapped, for the 30 by 48
						// vertical arrows.
						var nTopTemp = ((int)(Height - Width) - nAnimationIndex);
						var nHeightTemp = (int)Width;
						if (nTopTemp < 0)
							nHeightTemp = (int)Width + nTopTemp;
						rect = new Rect(0, Math.Max(nTopTemp, 0), Width, nHeightTemp);
					}
					break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM: {
						var nTopTemp = nAnimationIndex;
						var nHeightTemp = (int)Math.Min(Width, Height - nAnimationIndex);
						rect = new Rect(0, nTopTemp, Width, nHeightTemp);
					}
					break;
			case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER: {
						// Grows a centered rectangle with m_fCenterRatio. For 48 by 30: ratio 0
						// gives (12,7.5,24,15), ratio 0.5 gives (6,4.5,36,22), and ratio 1 gives
						// (0,0.5,48,30). The ints nHAlpha/2 and nVAlpha/2 use integer division,
						// which is why the ratio-1 rectangle starts at 0.5.
						var nH = (int)Width / 2;
						var nV = (int)Height / 2;
						var nHAlpha = (int)(m_fCenterRatio * (float)(Width / 2));
						var nVAlpha = (int)(m_fCenterRatio * (float)(Height / 2));
						rect = new Rect(nH - nHAlpha / 2 - Width / 4, nV - nVAlpha / 2 - Height / 4, nHAlpha + Width / 2, nVAlpha + Height / 2);
					}
					break;
			}
			// The stack and inserted symbols match no case here, so they are drawn over the full
			// control rectangle.
			SetRegion(rect);
		}
	}
}
