/*
 * Draws one docking indicator symbol and, when it is selected, shows a half-size preview rectangle
 * over TallaTorDockingManager.HitPanel. Initialize sizes the control from SymBolID and adds the
 * clipped shape; for center, stack and inserted symbols it also adds three tab rectangles.
 * DoAnimation turns an animation index into a frame rectangle and passes it to SetRegion, which
 * clips the shape with CreateGraphicsPath, fills it with a cloned indicator brush, and colours and
 * places the tabs. Setting Selected freezes the animation and calls ShowVirtualPage, which adds,
 * moves or removes the preview in the manager's MDIParent and resets InsertIndex when hiding.
 * HitTest checks the mouse position in MDI frame coordinates against BoundsAtMDIFrame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
namespace TallaTor
{
    /// <summary>
    /// 嵌入型停靠控件
    /// </summary>
    class InsertedDockingSiteControl : BaseDockingSiteControl
    {
        /// <summary>
        /// 当停靠面板到这个停靠指示器上时显示的形状
        /// </summary>
        protected FlexShape m_VirtualPageShape;
        internal InsertedDockingSiteControl()
            : base()
        {
            // Both constructors call Initialize after the base constructor has run, so SymBolID is
            // already set when the size and children are chosen.
            Initialize();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="nSymbolID">指示器类型</param>
        public InsertedDockingSiteControl(FLEX_DOCKING_SYMBOL_CONTROL_ID nSymbolID) : base(nSymbolID)
        {
            Initialize();
        }
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static InsertedDockingSiteControl()
        {
            // Points the default style key at this type, so WPF looks for a style keyed to
            // InsertedDockingSiteControl instead of using the base class's.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(InsertedDockingSiteControl), new FrameworkPropertyMetadata(
                typeof(InsertedDockingSiteControl)));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        internal void Initialize()
        {
            // Any existing child makes Initialize return at once, so a second call cannot add a
            // duplicate m_Shape or duplicate tab rectangles to Children.
            if (Children.Count > 0)
            {
               return;
            }
            // m_Shape is created for every symbol. The switch below only decides the size and
            // whether the three tab rectangles exist.
            m_Shape = new System.Windows.Shapes.Rectangle();
            Children.Add(m_Shape);
            switch (SymBolID)
            {
                // Horizontal arrows are 48 wide by 30 high, and vertical arrows are the transpose,
                // 30 by 48. CreateGraphicsPath and DoAnimation derive all their geometry from
                // these sizes.
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                    Width = 48f;
                    Height = 30f;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                    Width = 30f;
                    Height = 48f;
                    break;
                // Center, stack and inserted symbols share the 48 by 30 size and get three tabs.
                // SetRegion colours and positions the tabs only for stack and inserted.
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED:
                    Width = 48f;
                    Height = 30f;
                    m_FirstTab = new Rectangle();
                    Children.Add(m_FirstTab);
                    m_SecondTab = new Rectangle();
                    Children.Add(m_SecondTab);
                    m_ThirdTab = new Rectangle();
                    Children.Add(m_ThirdTab);
                    break;
                // Any other symbol keeps whatever size was set elsewhere and has only m_Shape as a
                // child.
                default:
                    break;
            }
        }
        /// <summary>
        /// 创建几何图形
        /// </summary>
        /// <param name="rect">作用区域</param>
        /// <returns>几何图形</returns>
        protected GeometryGroup CreateGraphicsPath(Rect rect)
        {
            // Builds the clip in the rect's own coordinates. Each arrow is a closed seven-vertex
            // polygon whose first point is repeated at the end.
            GeometryGroup pGropathMask = new GeometryGroup();
            System.Windows.Point[] points = null;
            switch (SymBolID)
            {
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                    // In the left arrow, the tip sits at the middle of the left edge, the head
                    // spans the left third, and the shaft is the middle third of the height
                    // running to the right edge. For 48 by 30 this gives tip (0,15), head corners
                    // (16,0) and (16,30), and a shaft from y 10 to 20 out to x 48.
                    Point ptFirst = new Point(rect.Left, rect.Top + rect.Height / 2);
                    Point ptSecond = new Point(rect.Left + rect.Width / 3, rect.Top);
                    Point ptThird = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
                    Point ptFourth = new Point(rect.Right, rect.Top + rect.Height / 3);
                    Point ptFifth = new Point(rect.Right, rect.Bottom - rect.Height / 3);
                    Point ptSixth = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
                    Point ptSeventh = new Point(rect.Left + rect.Width / 3, rect.Bottom);
                    points = new Point[8] { ptFirst, ptSecond, ptThird, ptFourth, ptFifth, ptSixth, ptSeventh, ptFirst };
                    PathGeometry pPathGeometry = TallaTorUtil.GetPolygonGeometry(points);
                    pGropathMask.Children.Add(pPathGeometry);
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                    // The right arrow mirrors the left one: the tip is at (Right, mid-height), and
                    // the path passes through the bottom head corner, the shaft, and then the top
                    // head corner.
                    ptFirst = new Point(rect.Right, rect.Top + rect.Height / 2);
                    ptSecond = new Point(rect.Right - rect.Width / 3, rect.Bottom);
                    ptThird = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
                    ptFourth = new Point(rect.Left, rect.Bottom - rect.Height / 3);
                    ptFifth = new Point(rect.Left, rect.Top + rect.Height / 3);
                    ptSixth = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
                    ptSeventh = new Point(rect.Right - rect.Width / 3, rect.Top);
                    points = new Point[8] { ptFirst, ptSecond, ptThird, ptFourth, ptFifth, ptSixth, ptSeventh, ptFirst };
                    pPathGeometry = TallaTorUtil.GetPolygonGeometry(points);
                    pGropathMask.Children.Add(pPathGeometry);
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                    // In the up arrow, the tip is at the middle of the top edge, the head spans
                    // the top third, and the shaft is the middle third of the width running down
                    // to the bottom. For 30 by 48 this gives tip (15,0), the head base at y 16,
                    // and the shaft from x 10 to 20.
                    ptFirst = new Point(rect.Left + rect.Width / 2, rect.Top);
                    ptSecond = new Point(rect.Right, rect.Top + rect.Height / 3);
                    ptThird = new Point(rect.Right - rect.Width / 3, rect.Top + rect.Height / 3);
                    ptFourth = new Point(rect.Right - rect.Width / 3, rect.Bottom);
                    ptFifth = new Point(rect.Left + rect.Width / 3, rect.Bottom);
                    ptSixth = new Point(rect.Left + rect.Width / 3, rect.Top + rect.Height / 3);
                    ptSeventh = new Point(rect.Left, rect.Top + rect.Height / 3);
                    points = new Point[8] { ptFirst, ptSecond, ptThird, ptFourth, ptFifth, ptSixth, ptSeventh, ptFirst };
                    pPathGeometry = TallaTorUtil.GetPolygonGeometry(points);
                    pGropathMask.Children.Add(pPathGeometry);
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                    // The down arrow is the up arrow flipped vertically, with its tip at the
                    // middle of the bottom edge.
                    ptFirst = new Point(rect.Left + rect.Width / 2, rect.Bottom);
                    ptSecond = new Point(rect.Left, rect.Bottom - rect.Height / 3);
                    ptThird = new Point(rect.Left + rect.Width / 3, rect.Bottom - rect.Height / 3);
                    ptFourth = new Point(rect.Left + rect.Width / 3, rect.Top);
                    ptFifth = new Point(rect.Right - rect.Width / 3, rect.Top);
                    ptSixth = new Point(rect.Right - rect.Width / 3, rect.Bottom - rect.Height / 3);
                    ptSeventh = new Point(rect.Right, rect.Bottom - rect.Height / 3);
                    points = new Point[8] { ptFirst, ptSecond, ptThird, ptFourth, ptFifth, ptSixth, ptSeventh, ptFirst };
                    pPathGeometry = TallaTorUtil.GetPolygonGeometry(points);
                    pGropathMask.Children.Add(pPathGeometry);
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
                    // The main center symbol is clipped to its full rectangle. Stack, inserted and
                    // every unlisted symbol fall through to the ellipse below.
                    RectangleGeometry pRectangleGeometry = new RectangleGeometry(rect);
                    pGropathMask.Children.Add(pRectangleGeometry);
                    break;
                default:
                    EllipseGeometry pEllipseGeometry = new EllipseGeometry(rect);
                    pGropathMask.Children.Add(pEllipseGeometry);
                    break;
            }
            return pGropathMask;
        }
        /// <summary>
        /// 确定控件的大小
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            // Copies the control's own Width and Height onto m_Shape before the base measure, so
            // the shape follows the fixed indicator size rather than availableSize.
            if (m_Shape != null)
            {
                m_Shape.InvalidateMeasure();
                m_Shape.Width = Width;
                m_Shape.Height = Height;
            }
            return base.MeasureOverride(availableSize);
        }
        /// <summary>
		/// 布局
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
            Rect rect = new Rect(0, 0, Width, Height);
            if (rect.IsEmpty)
            {
               return finalSize;
            }
            TallaTorUtil.SetPassInitialMeasure(this, true);
            // The shape is arranged only once it has a parent, that is, after Initialize has added
            // it to Children. The tab rectangles are positioned by SetRegion, not here.
            if (m_Shape != null && m_Shape.Parent != null)
            {
               m_Shape.Arrange(new Rect(0, 0, Width, Height));
            }
            return finalSize;
		}
        /// <summary>
        /// 设置常规图标样式
        /// </summary>
        /// <param name="rectBounds">布局区域</param>
        protected void SetRegion(Rect rectBounds)
        {
            // Returns without drawing before m_Shape exists or for a frame with no area.
            // DoAnimation can produce such a frame: for a 48 by 30 left arrow, index 48 gives an
            // offset of -30 and a length of 0.
            if (m_Shape == null)
            {
               return;
            }
            if (rectBounds.Width <= 0 || rectBounds.Height <= 0)
            {
                return;
            }
            // Maps the shared static m_nAnimationIndex, not the DoAnimation argument, onto the
            // colour table: ratio = index / 48, and the first tab colour is floor((count - 3) *
            // ratio), which leaves two colours after it. For example, 10 colours at index 24 gives
            // floor(3.5) = 3, so the tabs use colours 3, 4 and 5.
            float fRatio = ((float)BaseDockingSiteControl.m_nAnimationIndex / (float)48);
            int nFirstColor = (int)Math.Floor((BaseDockingSiteControl.m_ColorIDs.Length - 3) * fRatio);
			// The clip is built at origin 0,0 from the frame's size. The geometry is therefore
			// local to the shape, and the frame's position only matters in the final Arrange.
			GeometryGroup pGroupPath = CreateGraphicsPath(new Rect(0, 0,rectBounds.Width, rectBounds.Height));
			m_Shape.Clip = pGroupPath;
			Brush pNormalBackBrush = null;
			// Stack places its three 10 by 6 tabs along the top edge at x 0, 10 and 20. Selection
			// only swaps the background brush.
			if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK)
			{
                if (Selected)
                {
                    // Cloning gives this shape its own copy, so later edits such as swapping a
                    // gradient's axis change the copy and not the shared brush from SystemManager.
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone();
                }
                else
                {
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
                }
				if (m_FirstTab != null)
				{
					m_FirstTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor]);
				    Rect pRect = new Rect(0, 0, 10, 6);
					m_FirstTab.Width = 10f;
					m_FirstTab.Height = 6f;
					m_FirstTab.Arrange(pRect);
				}

				if (m_SecondTab != null)
				{
					m_SecondTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor+1]);
					Rect pRect = new Rect(10, 0, 10, 6);
					m_SecondTab.Width = 10f;
					m_SecondTab.Height = 6f;
					m_SecondTab.Arrange(pRect);
				}

				if (m_ThirdTab != null)
				{
					m_ThirdTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor+2]);
					Rect pRect = new Rect(20, 0, 10, 6);
					m_ThirdTab.Width = 10f;
					m_ThirdTab.Height = 6f;
					m_ThirdTab.Arrange(pRect);
				}
			}
			else if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED)
			{
				if (Selected)
				{
					pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone();
				}
				else
				{
					pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
				}
				if (m_FirstTab != null)
				{
					Rect pRect = new Rect(0,Height - 6, 10, 6);
					m_FirstTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor]);
					m_FirstTab.Width = 10f;
					m_FirstTab.Height = 6f;
					m_FirstTab.Arrange(pRect);
				}

				if (m_SecondTab != null)
				{
					Rect pRect = new Rect(10, Height - 6, 10, 6);
					m_SecondTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor+1]);
					m_SecondTab.Width = 10f;
					m_SecondTab.Height = 6f;
					m_SecondTab.Arrange(pRect);
				}

				if (m_ThirdTab != null)
				{
					Rect pRect = new Rect(20, Height - 6, 10, 6);
					m_ThirdTab.Fill = new SolidColorBrush(BaseDockingSiteControl.m_ColorIDs[nFirstColor + 2]);
					m_ThirdTab.Width = 10f;
					m_ThirdTab.Height = 6f;
					m_ThirdTab.Arrange(pRect);
				}
			}
			else if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER)
			{
                if (Selected)
                {
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone();
                }
                else
                {
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
                }
			}
            else
            {
                if (Selected)
                {
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorSelectedBrush.Clone();
                }
                else
                {
                    pNormalBackBrush = SystemManager.FlexBrushes.DockingIndicatorBrush.Clone();
                }
                // For horizontal arrows, a linear gradient has the X and Y of its start and end
                // points swapped. A gradient from (0,0) to (0,1) becomes one from (0,0) to (1,0).
                if (SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT
                    || SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT
                    || SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT
                    || SymBolID == FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT)
                {
                    if (pNormalBackBrush is LinearGradientBrush)
                    {
                        LinearGradientBrush pLinear = pNormalBackBrush as LinearGradientBrush;
                        pLinear.StartPoint = new Point(pLinear.StartPoint.Y, pLinear.StartPoint.X);
                        pLinear.EndPoint = new Point(pLinear.EndPoint.Y, pLinear.EndPoint.X);
                    }
                }
            }
            // The shape is sized and arranged to the frame, so successive DoAnimation calls move
            // and resize the visible symbol inside the control.
            m_Shape.Fill = pNormalBackBrush;
            m_Shape.Width = rectBounds.Width;
            m_Shape.Height = rectBounds.Height;
            m_Shape.Arrange(rectBounds);
        }
        /// <summary>
        /// 命中测试 判断鼠标是否命中此部件
        /// </summary>
        /// <param name="ptMousePosAtMDIFrame">鼠标在舞台中的位置</param>
        /// <returns>命中此对象则返回true，否则返回false</returns>
        public override bool HitTest(Point ptMousePosAtMDIFrame)
        {
            // A detached control or empty bounds never hits. Otherwise the whole bounding
            // rectangle counts, not just the clipped arrow outline.
            if (Parent == null)
            {
                return false;
            }
            Rect refRectangle = BoundsAtMDIFrame;
            if (refRectangle.IsEmpty)
            {
                return false;
            }
            return refRectangle.Contains(ptMousePosAtMDIFrame);
        }
        internal override bool HitTest()
        {
            // Skips reading the mouse position when the bounds are not valid, then tests the
            // current mouse position in MDI frame coordinates.
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }
            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePos);
        }
        /// <summary>
        /// 设置选中状态
        /// </summary>
        public override bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                // An unchanged value returns early, so ShowVirtualPage runs only on a real change.
                // It receives m_bSelected as the base setter left it.
                if (m_bSelected == value)
                {
                    return;
                }
                base.Selected = value;
                ShowVirtualPage(m_bSelected);
            }
        }

        /// <summary>
        /// 控件位置调整事件
        /// </summary>
        /// <param name="sender">发出调用此方法的事件的对象</param>
        /// <param name="e">事件</param>
        private void InsertedDockingSiteControlLocationChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 显示辅助虚面板
        /// </summary>
        /// <param name="bShow">是否显示</param>
        internal void ShowVirtualPage(bool bShow)
        {
            if (bShow)
            {
                ShowVirtualPageForPanel();
            }
            else 
            {
                // Hiding sets the manager's InsertIndex to int.MinValue and removes the preview
                // from the MDI parent. The field is cleared, so the next show creates a new shape.
                TallaTorDockingManager.InsertIndex = int.MinValue;
                if (m_VirtualPageShape != null)
                {
                    TallaTorDockingManager.MDIParent.RemoveChild(m_VirtualPageShape);
                    m_VirtualPageShape = null;
                }
            }
        }
        /// <summary>
        /// 显示辅助虚面板
        /// </summary>
        internal void ShowVirtualPageForPanel()
        {
			// Needs both the MDI parent and HitPanel. The preview covers the half of HitPanel's
			// bounds that lies on the indicator's side.
			if (TallaTorDockingManager.MDIParent == null ||
				TallaTorDockingManager.HitPanel == null)
			{
				return;
			}
			Rect pRect = TallaTorDockingManager.HitPanel.BoundsAtMDIFrame;
            switch (SymBolID)
            {
                // For HitPanel bounds (100,50,400,300): LEFT gives (100,50,200,300), RIGHT moves
                // to x 300 with width 200, TOP keeps y 50 with height 150, and BOTTOM moves to y
                // 200 with height 150.
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
					pRect.Width = pRect.Width / 2;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
					pRect.Location = new Point((pRect.Right + pRect.Left)/2, pRect.Top);
					pRect.Width = pRect.Width / 2;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
					pRect.Height = pRect.Height / 2;
					break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
					pRect.Location = new Point(pRect.Left, (pRect.Bottom + pRect.Top) / 2);
					pRect.Height = pRect.Height / 2;
					break;
                // Main-frame arrows, center, stack and inserted symbols return here, so they never
                // show a preview.
                default:
                    return;
            }
            // The as cast gives null when the forced active control is not a FlexPanel; the first
            // show then places the shape without the opening animation.
            FlexPanel pVirtualPage = TallaTorDockingManager.ForcedActiveControl as FlexPanel;
 			// The first show creates the rectangle with coordinates truncated to integers and
 			// starts its animation. Later calls only move the existing shape to the new half-rect,
 			// without truncation.
 			if (m_VirtualPageShape == null)
			{
				m_VirtualPageShape = new FlexRectangle(
					new Rect((int)pRect.Left, (int)pRect.Top, (int)pRect.Width,(int)pRect.Height));
                m_VirtualPageShape.Animated(pVirtualPage != null ? pVirtualPage.BoundsAtMDIFrame : Rect.Empty, Rect.Empty);
			}
            else
            {
                m_VirtualPageShape.SetBoundsAtMDIFrameCoord(pRect);
            }
			// Runs on every show, including repositions, so the preview stays above the other MDI
			// children added since.
			TallaTorUtil.BringToFront(m_VirtualPageShape);
        }
        /// <summary>
        /// 动画效果实现
        /// </summary>
        /// <param name="nAnimationIndex">动画值</param>
        internal override void DoAnimation(int nAnimationIndex)
        {
            // While selected, no frame is computed, so the shape keeps whatever region and fill it
            // last had.
            if (Selected)
            {
                return;
            }
			Rect rect = new Rect(0, 0, Width, Height);	
			switch (SymBolID)
			{
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:/**左侧大拖拽指示器**/
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:/**左侧面板停靠指示器**/
					{
						// Left arrows slide in from the right: the offset is (Width - Height) -
						// index, and once it goes negative the frame shrinks instead of moving.
						// For 48 by 30, index 0 gives x 18 and width 30, index 18 gives x 0 and
						// width 30, and index 30 gives x 0 and width 18.
						int nOffset = (int)(Width - Height) - nAnimationIndex;
						int nNewItemlength = (int)Height;
						if (nOffset < 0)
						{
							nNewItemlength = (int)Height + nOffset;
						}
						rect = new Rect(Math.Max(nOffset, 0), 0, 
							(double)nNewItemlength, Height);
					}
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:/**右侧大拖拽指示器**/
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:/**右侧面板停靠指示器**/
					{
						// Right arrows move right by the index, with the length capped at the
						// space left: for 48 by 30, index 10 gives x 10 and width 30, and index 30
						// gives x 30 and width 18.
						int nOffset = nAnimationIndex;
						int nNewItemlength = (int)Math.Min(Height, Width - nOffset);
						rect = new Rect((double)nOffset, 0,
							(double)nNewItemlength, Height);
					}
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:/**上侧大拖拽指示器**/
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:/**上侧面板停靠指示器**/
					{
						// Top arrows are the vertical version of the left case, using Height -
						// Width as the starting offset along y and shrinking the height once the
						// offset is negative.
						int nOffset = (int)(Height - Width) - nAnimationIndex;
						int nNewItemlength = (int)Width;
						if (nOffset < 0)
						{
							nNewItemlength = (int)Width + nOffset;
						}
						rect = new Rect(0, Math.Max(nOffset, 0),
							Width, (double)nNewItemlength);
					}
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM: /**下侧大拖拽指示器**/
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:/**下侧面板停靠指示器**/
					{
						// Bottom arrows move down by the index, with a length of min(Width, Height
						// - index).
						int nOffset = nAnimationIndex;
						int nNewItemlength = (int)Math.Min(Width, Height - nOffset);
						rect = new Rect(0, (double)nOffset, Width, (double)nNewItemlength);
					}
					break;
				case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:/**中心大拖拽指示器**/
					{
						// Scales the frame about the middle by the shared m_fCenterRatio: each
						// side is ratio * half + half, offset by half minus half the growth minus
						// a quarter. For 48 by 30, ratio 0 gives (12,7.5,24,15), and ratio 1 gives
						// (0,0.5,48,30) because integer halving turns 15 into 7.
						int nWidth = (int)Width/2;
						int nHeight = (int)Height/2;
						int nNewWidth = (int)(BaseDockingSiteControl.m_fCenterRatio * (float)(Width / 2));
						int nNewHeight = (int)(BaseDockingSiteControl.m_fCenterRatio * (float)(Height / 2));
                        rect = new Rect(nWidth - nNewWidth / 2 - Width / 4, nHeight - nNewHeight / 2 - Height / 4,
							nNewWidth + Width / 2, nNewHeight + Height / 2);
					}
					break;
				// Stack, inserted and unlisted symbols keep the full-control frame
				// (0,0,Width,Height).
				default:
					break;
			}
			// Each unselected call ends here, redrawing the clip, fill and tabs for this frame.
			SetRegion(rect);
        }
    }
}
