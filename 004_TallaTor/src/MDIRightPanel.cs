/*
 * Docks to the right edge of the MDI frame and lays out two regions side by side: columns of
 * auto-hide bars on the left, then vertical virtual tool strips. Width is computed by MeasureSize,
 * and Update applies it from the frame's own calculation, attaching or detaching the panel as that
 * width changes. MeasureOverride sizes the tool strips before ArrangeOverride places bars and
 * strips with ArrangeContents. The drag helpers turn the mouse position into an anchor X, an
 * insert position or target bounds in MDI frame coordinates, and the settings methods record tool
 * strip IDs under the right alignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// MDI的右边停靠条侧板(调整大小，自动隐藏条区域 + 工具条区域)
    /// </summary>
    class MDIRightPanel : SidePanel
    {
        public MDIRightPanel()
        {
            // Marks this side panel as the right-aligned one; base SidePanel logic and the saved
            // settings below key off this alignment.
            this.FlexDock = FLEX_DOCKING_ALIGN.RIGHT;
        }

        static MDIRightPanel()
        {
            // Overrides the default style key so that WPF looks up a theme style keyed on this
            // exact type, not the one inherited from SidePanel.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MDIRightPanel), new FrameworkPropertyMetadata(typeof(MDIRightPanel)));
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is painted in design mode or before an MDI parent exists, so the panel stays
            // transparent until the docking manager is set up.
            if (this.DesignMode || TallaTorDockingManager.MDIParent == null)
                return;

            // Uses the explicit Width and Height set by Update rather than the arranged size; when
            // either is NaN the fill rectangle gets a NaN size.
            Rect drawlayerBand = new Rect { X = 0.0, Y = 0.0, Width = this.Width, Height = this.Height };
            drawingContext.DrawRectangle(this.Background, null, drawlayerBand);

        }

        #region Add/Remove自动隐藏条
        //将自动隐藏条添加到自动隐藏条区域
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            // Adding is idempotent: a bar that is already a child is left where it is, so its
            // place in the column order does not change.
            if (this.Children.Contains(bar))
                return;
            this.Children.Add(bar);
        }
        //从自动隐藏条区域移除某个自动隐藏条
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            // Returns false for a bar that is not a child, letting callers tell whether anything
            // was actually removed.
            if (!this.Children.Contains(bar))
                return false;

            this.Children.Remove(bar);
            return true;
        }
        #endregion

        #region Private

        /// <summary>
        /// Total panel width is the auto-hide columns plus the tool strip area; dHeight is the
        /// height the bars must fit in and controls when they wrap into a new column.
        /// </summary>
        internal double MeasureSize(double dHeight)
        {
            double autoHidenWidth = this.MeasureAutoHidenAreaWidth(dHeight);//测量自动隐藏条区域
            double toolbarStripWidth = this.MeasureToolBarAreaWidth();
            double width = toolbarStripWidth + autoHidenWidth;
            return width;
        }

        //测量自动隐藏条区域
        private double MeasureAutoHidenAreaWidth(double dHeight)
        {
            //设置自动停靠条区域的宽与高
            double width = 0.0;

            // height is the running Y offset inside the current column and width grows by one tab
            // item height each time a new column starts.
            double height = 0.0;
            // Starts as true so the very first counted bar opens a column and adds its width; with
            // no counted bars the result is 0.
            bool bFirstRowDone = true;

            foreach (UIElement element in this.Children)
            {
                if (element != null && element is AutoHidenBar)
                {
                    AutoHidenBar MDIAutoHidenBar = element as AutoHidenBar;

                    //附属于Tab页面的自动隐藏条，只有当保存在自动隐藏条区域时才计入总宽度
                    if (MDIAutoHidenBar.IsAnimating)
                        continue;

                    // Bars whose panel has not had its first layout are ignored, except while the
                    // MDI parent is performing its initial layout, when they are counted so the
                    // first measurement already reserves their space.
                    if (!MDIAutoHidenBar.AssociatedPanel.FirstLayoutDone
                        && !TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit)
                        continue;

                    // A tab-page panel's bar is left out while its owning tab sheet is animating,
                    // so the column width does not jump during that animation.
                    if (MDIAutoHidenBar.AssociatedPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    {
                        FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(MDIAutoHidenBar.AssociatedPanel.ParentTabSheetID);
                        if (tabSheet != null && tabSheet.AnimatePanel.IsAnimating)  //在动画中时不计入
                            continue;

                    }

                    // Worked example with dHeight 300 and bars 120 high: bar one opens column one
                    // and leaves height at 100; 100 + 120 = 220 < 300, so bar two follows at 100
                    // and leaves 200; 200 + 120 = 320 >= 300 sets the flag, so bar three opens
                    // column two.
                    if (bFirstRowDone)
                    {
                        height = 0.0;
                        width += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;    //TabItem的高度作为宽度
                        bFirstRowDone = false;
                    }

                    // Each bar advances the column by its height minus 20, so consecutive bars
                    // overlap by 20 units.
                    height += MDIAutoHidenBar.Height - 20.0;

                    if (height + MDIAutoHidenBar.Height >= dHeight)
                        bFirstRowDone = true;   //换行

                }
            }

            return width;
        }

        //测量工具条区域
        protected double MeasureToolBarAreaWidth()
        {
            // Each vertical strip's width is taken from its MeasureHeight value, and the widths
            // are summed across strips.
            double width = 0.0;
            foreach (VirtualToolStrip toolStrip in this.m_lsVirtualToolStrips)
            {
                // A strip holding a single toolbar that is animating adds no width, so the panel
                // does not widen until that toolbar lands.
                if (toolStrip.GetToolBarsCount() == 1 && toolStrip.GetToolBar(0).IsAnimating)
                    continue;

                double w = toolStrip.MeasureHeight();
                width +=  w;
            }

            return width;
        }

        /// <summary>
        /// Gives each tool strip its measured extent as its width and the full panel height, which
        /// ArrangeContents then reads when placing it.
        /// </summary>
        internal virtual void MeasureContents()
        {
            foreach (VirtualToolStrip toolStrip in this.m_lsVirtualToolStrips)
            {
                double width = toolStrip.MeasureHeight();

                toolStrip.Width = width;
                toolStrip.Height = this.Height;
            }
        }

        #endregion

        #region override Measure/Arrange
        protected override Size MeasureOverride(Size availableSize)
        {
            // Strip sizes must be fixed before the base measure so that the sizes read later
            // during arrangement are current.
            this.MeasureContents();

            return base.MeasureOverride(availableSize);
        }

        //安排自动隐藏条区域和工具条区
        internal void ArrangeContents()
        {
            // Layout is skipped until Update has assigned a real width and height.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
                return;

            double width = 0;
            double height = 0.0;

            // Unlike the measure pass, the flag starts false, so the first column begins at X 0
            // and the width of the last used column is added after the loop through needToIncWith.
            bool bFirstRowDone = false;
            bool needToIncWith = false;

            foreach (UIElement element in this.Children)
            {
                if (element != null && element is AutoHidenBar)
                {
                    AutoHidenBar MDIAutoHidenBar = element as AutoHidenBar;

                    if (MDIAutoHidenBar.IsAnimating)
                        continue;
                    if (!MDIAutoHidenBar.AssociatedPanel.FirstLayoutDone)//需要判断是否Measure
                        continue;
                    // Records that at least one bar was placed, so the tool strips are shifted
                    // right by one more column width.
                    needToIncWith = true;

                    if (bFirstRowDone)
                    {
                        height = 0.0;
                        width += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                        bFirstRowDone = false;
                    }

                    // A bar that is mid-translation keeps driving its own animation instead of
                    // being snapped to its slot.
                    if (MDIAutoHidenBar.IsTranslating) //当自动隐藏栏处于动画的时候，不改变其大小
                    {
                        MDIAutoHidenBar.Animated();
                    }
                    else
                    {
                        Rect bound = new Rect { X = width, Y = height, Width = MDIAutoHidenBar.Width, Height = MDIAutoHidenBar.Height };
                        MDIAutoHidenBar.Arrange(bound);
                    }

                    height += MDIAutoHidenBar.Height - 20.0;

                    // Same wrap rule as MeasureAutoHidenAreaWidth, but tested against the panel's
                    // own Height.
                    if (height + MDIAutoHidenBar.Height >= this.Height)
                        bFirstRowDone = true;   //换行

                }
            }

            if (needToIncWith)
                width += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;

            //layout工具条区
            int count = this.m_lsVirtualToolStrips.Count;
            // Strips are placed from the last index to the first, left to right after the bar
            // columns, so index 0 ends up at the far right edge; the drag helpers below rely on
            // this order.
            for (int i = count - 1; i >= 0; i--)
            {
                VirtualToolStrip virtualToolStrip = this.m_lsVirtualToolStrips[i];
                if (virtualToolStrip.IsTranslating) //当工具栏处于动画的时候，不改变其大小
                {
                	virtualToolStrip.AnimatedVirtualToolStrip();
                }
                else
                {
                    // Strips always start at Y 0 and use the width and height set in
                    // MeasureContents.
                    Rect bound = new Rect { X = width, Y = 0.0, Width = virtualToolStrip.Width, Height = virtualToolStrip.Height };
                    virtualToolStrip.Bounds = bound;
                }

                // The X advances by the strip's width even while it is animating, so the strips
                // that follow keep their slots.
                width += virtualToolStrip.Width;
            }
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            
            // Returns the offered size unchanged while the panel has no explicit size yet, without
            // arranging any children.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
                return arrangeSize;

            // Flags the panel as having passed its initial measure before its children are
            // arranged.
            TallaTorUtil.SetPassInitialMeasure(this, true);

            this.ArrangeContents();

            return arrangeSize;
        }
        #endregion

        #region 拖拽关联

        //获取右边停靠条中能容下toolbar的拖动点横坐标(指定要求拖动的Toolbar)	
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            // The mouse position is taken in MDI frame coordinates, which is also the space used
            // by every bounds value compared or returned below.
            Point mousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            int count = this.m_lsVirtualToolStrips.Count;

            int i;
            for (i = 0; i < count; i++)
            {
                VirtualToolStrip virtualToolStrip = this.m_lsVirtualToolStrips[i];
                // The first strip under the mouse wins and the anchor is its left edge, so the
                // dragged toolbar joins that strip.
                if (!virtualToolStrip.HitTest(mousePos))
                    continue;
                Point pTopLeft = virtualToolStrip.BoundsAtMDIFrame.TopLeft;
                return pTopLeft.X;
            }
            
            Rect rect = BoundsAtMDIFrame;

            // With no strip hit, the anchor is one toolbar thickness to the left of the panel,
            // where a new column would open; toolbar.GetHeight is used as that thickness.
            if (!rect.IsEmpty && rect.Width > 0.0 && rect.Height > 0.0)
                return rect.Left - toolbar.GetHeight();
             
            else if (TallaTorDockingManager.Settings.FullView)
                return TallaTorDockingManager.MDIParent.MDIFrame.Width - toolbar.GetHeight();
            else
            {
                // Fallbacks when the panel has no usable bounds: the frame's right edge in full
                // view, otherwise the right edge of the MDI client area.
                rect = TallaTorDockingManager.MDIParent.MDIClientAreaBounds;
                return rect.Right - toolbar.GetHeight();
            }
        }

        //根据鼠标位置获取能容下当前ToolBar的停靠位置
        internal bool GetToolBarInsertPosition(ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
        {
            int count = this.m_lsVirtualToolStrips.Count;
            // With no strips there is nothing to insert into, and both ref arguments are left
            // untouched.
            if (count == 0)
                return false;


            Point mousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            int i;
            for (i = 0; i < count; i++)
            {
                VirtualToolStrip virtualToolStrip = this.m_lsVirtualToolStrips[i];
                // Each strip decides whether the mouse falls inside it and, if so, writes the
                // toolbar index; the first strip that reports a hit sets the strip index.
                if (virtualToolStrip.GetToolBarInsertPosition(mousePos, ref nHitToolBarIndex))
                {
                    nHitVirtualToolStripIndex = i;
                    return true;
                }
            }
            return false;
        }

        //根据鼠标位置获取能容下指定停靠条的插入位置	
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            // Same strip search as the overload above, but it also reports the hit strip and
            // whether to insert in front or at the hit index.
            int count = this.m_lsVirtualToolStrips.Count;
            if (count == 0)
                return false;

            Point mousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            int i;
            for (i = 0; i < count; i++)
            {
                VirtualToolStrip virtualToolStrip = this.m_lsVirtualToolStrips[i];
                if (virtualToolStrip.GetToolBarInsertPosition(mousePos, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = virtualToolStrip;

                    Rect rect = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double left = rect.Left;
                    double width = rect.Width;

                    // The rightmost third of a hit strip means insert in front: with left 100 and
                    // width 30 the threshold is 120, so X 125 gives INSERT_FRONT at index 0, while
                    // X 110 gives INSERT at the index the strip chose.
                    if (mousePos.X > left + 2.0 * width / 3.0)
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0;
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

        //保存 the toolbars (Out) settings
        internal void SaveToolBarsSettings()
        {
            // Each strip stores its own settings, and its ID is also registered under the right
            // alignment when the MDI window settings exist.
            foreach (VirtualToolStrip virtualToolstrip in m_lsVirtualToolStrips)
            {
                virtualToolstrip.SaveSettings();

                if (TallaTorDockingManager.MDIParent.MDIWindowSettings != null)
                {
                    TallaTorDockingManager.MDIParent.MDIWindowSettings.AddVirtualToolStripID(FLEX_DOCKING_ALIGN.RIGHT, virtualToolstrip.ID);
                }
            }
        }

        #endregion

        #region 工具条布局

        //获取工具条在MDI中停靠条中的位置(nVirtualToolStripIndex标记欲停靠的VirtualToolStrip的ID) 右边停靠条中的右边界起插入
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            // The toolbar is measured for the requested docking side, and that size is used by
            // every rectangle returned below.
            Size size = toolbar.MeasureSize(true, nDock);

            //1、欲停靠的ToolBar所属的当前停靠条相对MDI是否有效
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < this.m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip virtualToolstrip = this.m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect virtualToolstripBounds = virtualToolstrip.BoundsAtMDIFrame;
                // A strip without bounds yet is placed relative to a neighbour: next to strip
                // index - 1 on its left side, or for index 0 next to strip 1 on its right side,
                // following the right-to-left order set in ArrangeContents.
                if (virtualToolstripBounds.IsEmpty)
                {
                    if (nVirtualToolStripIndex > 0)
                    {
                        virtualToolstrip = this.m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        virtualToolstripBounds = virtualToolstrip.BoundsAtMDIFrame;
                        if (!virtualToolstripBounds.IsEmpty)
                            return new Rect { X = virtualToolstripBounds.Left - size.Width, Y = virtualToolstripBounds.Top, Width = size.Width, Height = size.Height };
                    }
                    else if ((nVirtualToolStripIndex + 1) < this.m_lsVirtualToolStrips.Count)
                    {
                        virtualToolstrip = this.m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                        virtualToolstripBounds = virtualToolstrip.BoundsAtMDIFrame;
                        if (!virtualToolstripBounds.IsEmpty)
                            return new Rect { X = virtualToolstripBounds.Right, Y = virtualToolstripBounds.Top, Width = size.Width, Height = size.Height };
                    }
                    //忽略了不可能
                }
                else
                {
                    // Normal case: the toolbar's right edge lines up with the target strip's right
                    // edge and its top with the strip's top.
                    return new Rect { X = virtualToolstripBounds.Right - size.Width, Y = virtualToolstripBounds.Top, Width = size.Width, Height = size.Height };
                }
            }

            //临界情况 
            //防止对象离开
            Rect rectFinal = Rect.Empty;
            // A toolbar already docked here keeps its current bounds whenever those are known.
            if (this.Children.Contains(toolbar))
            {
                rectFinal = toolbar.BoundsAtMDIFrame;
                if (!rectFinal.IsEmpty)
                    return rectFinal;
            }

            //当自动隐藏时
            if (TallaTorUtil.IsSidePanelHiden(this))
            {
                // While the side panel is hidden the toolbar is shown at the frame's right edge
                // and centred vertically; with a frame height of 600 and a toolbar height of 200,
                // Y is 200.
                Rect boundsAtMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                if (boundsAtMDIFrame.IsEmpty)
                    return Rect.Empty;
                rectFinal = new Rect
                {
                    X = boundsAtMDIFrame.Right - size.Width,
                    Y = (boundsAtMDIFrame.Height - size.Height) / 2.0,
                    Width = size.Width,
                    Height = size.Height
                };
                return rectFinal;
            }

            //未隐藏时
            if (this.Parent != null)
                rectFinal = this.BoundsAtMDIFrame;

            // Without panel bounds a zero-size rectangle at the right edge of the client area (or
            // of the whole frame in full view) stands in as the panel's location.
            if (rectFinal.IsEmpty)
            {
                Rect boundsAtMDIFrame = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
                if (TallaTorDockingManager.Settings.FullView)
                    boundsAtMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                if (boundsAtMDIFrame.IsEmpty)
                    return Rect.Empty;
                rectFinal = new Rect { X = boundsAtMDIFrame.Right, Y = boundsAtMDIFrame.Top, Width = 0.0, Height = 0.0 };
            }

            // The final X is the panel's left edge minus the toolbar width plus the auto-hide area
            // width measured at the panel's current height.
            double autoHidenWidth = this.MeasureAutoHidenAreaWidth(this.Height);
            Rect finalRect = new Rect { X = rectFinal.Left - size.Width + autoHidenWidth, Y = rectFinal.Top, Width = size.Width, Height = size.Height };
            return finalRect;
        }
        #endregion

        #region 刷新
        internal override bool Update()
        {
            double width = Double.NaN;
            double height = Double.NaN;

            // The MDI frame computes the width and height it wants for this panel; a negative or
            // NaN width leaves everything as it is.
            TallaTorDockingManager.MDIParent.MDIFrame.CaculateRightPanelSize(ref width, ref height);
            if ((width < 0.0) || Double.IsNaN(width))
                return false;

            // Width changes of 1 or less are ignored unless ForceUpdate is set, which avoids
            // relayout churn from rounding.
            if (Math.Abs(width - this.Width) <= 1.0 && !ForceUpdate)
                return false;

            this.Width = width;
            this.Height = height;

            // A zero width or an active surface slider takes the panel out of the visual tree;
            // otherwise it is attached to the floating right panel in full view or directly to the
            // MDI frame.
            if (width <= 0.0 || Double.IsNaN(width) || TallaTorDockingManager.ShowSurfaceSlider)
            {
                if (this.Parent != null)
                    TallaTorUtil.DisConnectFromParent(this);
            }
            else
            {
                if (this.Parent == null)
                {
                    if (TallaTorDockingManager.Settings.FullView)
                        TallaTorDockingManager.MDIParent.FloatingRightPanel.AddChild(this);

                    else
                        TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                }
            }

            // In full view the floating right panel is resized and its children relaid out, but
            // only when it is itself attached; otherwise the MDI frame refreshes.
            if (TallaTorDockingManager.Settings.FullView)
            {
                //SIZING
                if (TallaTorDockingManager.MDIParent.FloatingRightPanel.Parent != null)
                {
                    TallaTorDockingManager.MDIParent.FloatingRightPanel.UpdateSize(false);
                    TallaTorDockingManager.MDIParent.FloatingRightPanel.LayoutChildren();
                }
            }
            else
            {
                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }

            this.Refresh();
            // ForceUpdate is cleared only on this success path, so a forced update that returns
            // early stays pending.
            ForceUpdate = false;

            return true;
        }

        //覆盖SidePanel
        internal override bool UpdateParent()
        {
            // Needs an MDI frame to refresh first; the base update is skipped when there is none.
            if (TallaTorDockingManager.MDIParent.MDIFrame == null)
                return false;

            TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            return base.UpdateParent();
        }
        #endregion

        #region internal additive core functions for Animation

        //得到下一个自动停靠条的位置
        internal Rect GetNextAutoHidenBarBoundsAtMDIFrame(AutoHidenBar bar)
        {
            // Returns the slot the given bar would take, sized as a tab item with its width and
            // height swapped so it stands vertically.
            Rect boundAtParent = Rect.Empty;
            if (this.Parent == null)//临界状态
            {
                // With no parent the slot is pinned to the top right of the MDI frame bounds, one
                // tab item thick.
                Size size = TallaTorDockingManager.MDIParent.MDIFrameBounds.Size;
                boundAtParent = new Rect
                {
                    X = size.Width - TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                    Y = 0.0,
                    Width = TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height,
                    Height = TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Width
                };
            }
            else
            {
                //1、Caculate是否超出本身范围
                double x = 0.0, y = 0.0;
                // Walks the bars in child order using the same column wrap rule as
                // ArrangeContents, but without skipping animating bars, and stops when it reaches
                // the requested bar.
                bool bFirstRowDone = false;

                foreach (UIElement element in this.Children)
                {
                    if (element != null && element is AutoHidenBar)
                    {
                        AutoHidenBar MDIAutoHidenBar = element as AutoHidenBar;

                        if (bFirstRowDone)
                        {
                            y = 0.0;
                            x += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;    //TabItem的高度作为宽度
                            bFirstRowDone = false;
                        }

                        if (MDIAutoHidenBar == bar)
                            break;  //打开位置

                        y += MDIAutoHidenBar.Height - 20.0;

                        if (y + MDIAutoHidenBar.Height >= this.Height)
                            bFirstRowDone = true;   //换行
                    }
                }
                //2、转化为相对于MDIFrame系统
                Point pos = new Point { X = x, Y = y };
                // Converts the panel-local point to screen coordinates and then into the MDI
                // frame's coordinate space.
                Point posScreen = TallaTorUtil.ConvertPointToScreenCoord(this, pos);
                Point posAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, posScreen);

                boundAtParent = new Rect
                {
                    Location = posAtMDIFrame,
                    Size = new Size(TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height, TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Width)
                };
            }

            return boundAtParent;
        }

        //新添加一个自动停靠条是否需要扩大当前(Side)仓库
        internal bool NeedExpandForNewAutoHidenBar(AutoHidenBar bar)
        {
            //caculate
            double y = 0.0;
            // Simulates stacking every bar except the new one; true means the last column is full
            // or there are no other bars, so the new bar needs a fresh column and the panel must
            // widen.
            bool bFirstRowDone = true;

            foreach (UIElement element in this.Children)
            {
                if (element != null && element is AutoHidenBar)
                {
                    AutoHidenBar MDIAutoHidenBar = element as AutoHidenBar;
                    if (MDIAutoHidenBar != bar)
                    {
                        if (bFirstRowDone)
                        {
                            y = 0.0;
                            bFirstRowDone = false;
                        }

                        y += MDIAutoHidenBar.Height - 20.0;

                        if (y + MDIAutoHidenBar.Height >= this.Height)
                            bFirstRowDone = true;   //换行
                    }
                }
            }

            // Example with height 300 and two other bars 120 high: the column ends at 200, 320 >=
            // 300 sets the flag, and the result is true.
            return bFirstRowDone;
        }

        //重新布局所有自动隐藏条 除去排除的指定的自动隐藏条
        internal void RelayoutAutoHidenBars(AutoHidenBar excludedBar)
        {
            // Re-places only the bars, using the same rules as ArrangeContents while leaving
            // excludedBar out, so the remaining bars close the gap it leaves; tool strips are not
            // moved.
            if (Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
                return;

            double width = 0.0, height = 0.0;
            bool bFirstRowDone = false;

            foreach (UIElement element in this.Children)
            {
                if (element != null && element is AutoHidenBar)
                {
                    AutoHidenBar MDIAutoHidenBar = element as AutoHidenBar;

                    if (MDIAutoHidenBar == excludedBar)
                        continue;

                    if (MDIAutoHidenBar.IsAnimating)
                        continue;
                    if (!MDIAutoHidenBar.AssociatedPanel.FirstLayoutDone)//需要判断是否Measure
                        continue;

                    if (bFirstRowDone)
                    {
                        height = 0.0;
                        width += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                        bFirstRowDone = false;
                    }

                    if (MDIAutoHidenBar.IsTranslating) //当自动隐藏栏处于动画的时候，不改变其大小
                    {
                        MDIAutoHidenBar.Animated();
                    }
                    else
                    {
                        Rect bound = new Rect { X = width, Y = height, Width = MDIAutoHidenBar.Width, Height = MDIAutoHidenBar.Height };
                        MDIAutoHidenBar.Arrange(bound);
                    }

                    height += MDIAutoHidenBar.Height - 20.0;

                    if (height + MDIAutoHidenBar.Height >= this.Height)
                        bFirstRowDone = true;   //换行

                }
            }
        }

        #endregion

        #region Settings

        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            // Returns quietly when there is no MDI parent or it has no settings.
            if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.Settings == null)
                return;

            FlexUISettings settings = TallaTorDockingManager.MDIParent.Settings;

            // The right-side history of strip IDs is copied into a list, passed through the base
            // helper with -1, and the result is stored back into the settings.
            List<long> lstIDS = settings.HistVIDs_R.ToList<long>();
            settings.HistVIDs_R = this.UpdateHistoricalVirtualToolStripsID(lstIDS, -1);
        }
        #endregion
    }
}
