using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TallaTor.SystemManager;


namespace TallaTor
{
    /// <summary>
    /// The tab of an auto-hidden panel, shown in the MDI side panel of the panel's dock edge.
    /// Moving the mouse onto it slides the panel out; leaving both slides the panel back.
    /// </summary>
    internal class AutoHidenBar : Panel
    {
        bool m_bHit = false;
        FlexPanel m_AssociatedPanel = null;

        /// <summary>
        /// Full-view slide of the bar along its side panel, in MDI frame coordinates. NaN start or
        /// end means no slide is in progress.
        /// </summary>
        double m_dTranslateStartAtMDIFrame = double.NaN;
        double m_dTranslateEndAtMDIFrame = double.NaN;
        int m_nTranslate = 0;
        int m_nMaxTranslateSteps = 0;
        int m_nCurrentTranslateStep = 0;

        /// <summary>
        /// The bar lies along its dock edge: it is wide on the top and bottom edges and tall on the
        /// left and right edges. It puts itself on the MDI frame, which hands it to the side panel
        /// of the panel's edge.
        /// </summary>
        public AutoHidenBar(FlexPanel panel)
        {
            this.Focusable = true;
            this.IsEnabled = true;

            m_AssociatedPanel = panel;

            Size szItem = FlexParameters.AutoHidenTabItemSize;
            if (IsVertical)
            {
                this.Width = szItem.Height;
                this.Height = szItem.Width;
            }
            else
            {
                this.Width = szItem.Width;
                this.Height = szItem.Height;
            }

            TallaTorDockingManager.MDIParent.AddChild(this);
        }

        static AutoHidenBar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoHidenBar), new FrameworkPropertyMetadata(typeof(AutoHidenBar)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(AutoHidenBar), new UIPropertyMetadata(true));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        internal FlexPanel AssociatedPanel
        {
            get
            {
                return m_AssociatedPanel;
            }
        }

        /// <summary>
        /// The panel that slides out for the bar: the sheet of a tab page, which shows the
        /// selected page, or else the associated panel.
        /// </summary>
        protected FlexPanel SlidingPanel
        {
            get
            {
                FlexPanelTabSheet sheet = TallaTorDockingManager.GetParentPanelTabSheet(m_AssociatedPanel);
                return (sheet != null) ? sheet : m_AssociatedPanel;
            }
        }

        protected FLEX_DOCKING_ALIGN FlexDock
        {
            get
            {
                return (m_AssociatedPanel != null) ? m_AssociatedPanel.FlexDock : FLEX_DOCKING_ALIGN.NONE;
            }
        }

        protected bool IsVertical
        {
            get
            {
                return FlexDock == FLEX_DOCKING_ALIGN.LEFT || FlexDock == FLEX_DOCKING_ALIGN.RIGHT;
            }
        }

        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            // Setting the same value is a no-op, so repeated MouseEnter events do not redraw.
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// True while the panel's own move animation runs, for example while it is being pinned
        /// into this bar; the side panels leave such a bar out of their layout until it ends.
        /// </summary>
        internal bool IsAnimating
        {
            get
            {
                if (m_AssociatedPanel == null || m_AssociatedPanel.AnimatePanel == null)
                    return false;

                return m_AssociatedPanel.AnimatePanel.IsAnimating;
            }
        }

        #region Mouse

        /// <summary>
        /// Selecting the bar makes the previous bar leave, then slides the panel out; a tab page is
        /// first selected in its sheet.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (m_AssociatedPanel == null || m_AssociatedPanel.Closing)
            {
                base.OnMouseEnter(e);
                return;
            }

            Hit = true;
            TallaTorDockingManager.SelectedAutoHidenBar = this;
            TallaTorDockingManager.SelecetdAutoHidenPanel = m_AssociatedPanel;

            FlexPanel panel = SlidingPanel;
            FlexPanelTabSheet sheet = panel as FlexPanelTabSheet;
            if (sheet != null)
                sheet.SelectedIndex = sheet.GetPageIndex(m_AssociatedPanel);

            if (panel.Parent == null)
                TallaTorDockingManager.MDIParent.AddChild(panel);

            panel.Expanding = true;
            TallaTorUtil.BringToFront(panel);
            panel.StartAnimation();

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            AutoHidenBar_MouseLeave(this, e);

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Called when the mouse leaves the bar or its panel. Nothing happens while the mouse is
        /// still over either of them; otherwise the bar is deselected and the panel slides back.
        /// </summary>
        internal void AutoHidenBar_MouseLeave(object sender, MouseEventArgs e)
        {
            if (HitTest())
                return;

            FlexPanel panel = SlidingPanel;
            if (panel != null && panel.Parent != null && panel.HitTest())
                return;

            if (TallaTorDockingManager.SelectedAutoHidenBar == this)
                TallaTorDockingManager.SelectedAutoHidenBar = null;
            else
                MouseLeaveBar();
        }

        /// <summary>
        /// Deselects the bar and slides its panel back; called also when another bar is
        /// selected, and when the panel is unpinned, which starts no collapse.
        /// </summary>
        internal void MouseLeaveBar()
        {
            Hit = false;

            if (m_AssociatedPanel == null)
                return;

            if (TallaTorDockingManager.SelecetdAutoHidenPanel == m_AssociatedPanel)
                TallaTorDockingManager.SelecetdAutoHidenPanel = null;

            FlexPanel panel = SlidingPanel;
            if (!panel.Expanding || !panel.AutoHide)
                return;

            panel.Expanding = false;
            panel.StartAnimation();
        }

        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return false;

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        #endregion

        #region Bounds

        internal Rect Bounds
        {
            get
            {
                return TallaTorUtil.GetBounds(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        /// <summary>
        /// Takes the bar off the MDI frame; the panel no longer has a tab.
        /// </summary>
        internal void Destroy()
        {
            m_bHit = false;
            StopAnimated();
            TallaTorDockingManager.MDIParent.RemoveChild(this);
        }

        #endregion

        #region Render

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect rectBar = new Rect(0, 0, this.Width, this.Height);
            Brush brush = Hit ? FlexBrushes.ToolItemBackgroundAnimatedBrush : FlexBrushes.AutoHidenBarBackgroundBrush;
            drawingContext.DrawRoundedRectangle(brush, new Pen(SystemColors.InactiveBorderBrush, 1), rectBar, 4, 4);

            if (m_AssociatedPanel == null)
                return;

            // A vertical bar is drawn as a horizontal one turned a quarter to the right, so the
            // text reads from top to bottom.
            double dLength = IsVertical ? this.Height : this.Width;
            double dThickness = IsVertical ? this.Width : this.Height;
            if (IsVertical)
            {
                drawingContext.PushTransform(new TranslateTransform(this.Width, 0));
                drawingContext.PushTransform(new RotateTransform(90));
            }

            double dLeft = 4;
            ImageSource icon = m_AssociatedPanel.Icon;
            if (icon != null)
            {
                double dIconSize = Math.Max(0, dThickness - 6);
                drawingContext.DrawImage(icon, new Rect(dLeft, 3, dIconSize, dIconSize));
                dLeft += dIconSize + 3;
            }

            string szTitle = m_AssociatedPanel.Title;
            if (szTitle != null && dLength - dLeft - 4 > 0)
            {
                Typeface typeface = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal,
                    Hit ? FontWeights.SemiBold : FontWeights.Regular, FontStretches.Normal);
                FormattedText formattedTitle = new FormattedText(szTitle, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, typeface, 11, SystemColors.InfoTextBrush);
                formattedTitle.Trimming = TextTrimming.CharacterEllipsis;
                formattedTitle.MaxTextWidth = dLength - dLeft - 4;
                formattedTitle.MaxLineCount = 1;

                drawingContext.DrawText(formattedTitle, new Point(dLeft, (dThickness - formattedTitle.Height) / 2));
            }

            if (IsVertical)
            {
                drawingContext.Pop();
                drawingContext.Pop();
            }
        }

        #endregion

        #region Translation (full view)

        internal bool IsTranslating
        {
            get
            {
                // Translation only applies in full view and never in design mode.
                if (DesignMode || !TallaTorDockingManager.Settings.FullView)
                    return false;
                return (m_nTranslate > 0);
            }
        }

        /// <summary>
        /// Steps accumulate, so a second translation begun during the first lengthens the total
        /// run rather than restarting it.
        /// </summary>
        internal void BeginTranslation(int nMaxTranslateSteps)
        {
            m_nMaxTranslateSteps += nMaxTranslateSteps;
            m_nTranslate++;
        }

        /// <summary>
        /// Captures a new slide range from the current bounds, or extends the end of the running
        /// one. Expanding a neighbour pushes bars on the left and top edges towards larger
        /// coordinates and bars on the right and bottom edges towards smaller ones.
        /// </summary>
        internal void TranslateAutoHidenBar(double dTranslation, bool bExpand)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            double dSign = bExpand ? 1.0 : -1.0;
            if (FlexDock == FLEX_DOCKING_ALIGN.RIGHT || FlexDock == FLEX_DOCKING_ALIGN.BOTTOM)
                dSign = -dSign;

            if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
            {
                Rect rectBounds = BoundsAtMDIFrame;
                if (rectBounds.IsEmpty)
                    return;

                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        m_dTranslateStartAtMDIFrame = rectBounds.Left;
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        m_dTranslateStartAtMDIFrame = rectBounds.Top;
                        break;
                    default:
                        return;
                }
                m_dTranslateEndAtMDIFrame = m_dTranslateStartAtMDIFrame + dSign * dTranslation;
            }
            else
            {
                m_dTranslateEndAtMDIFrame += dSign * dTranslation;
            }
        }

        internal void Animated(bool bReverse)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
                return;

            if (bReverse)
                --m_nCurrentTranslateStep;
            else
                ++m_nCurrentTranslateStep;

            Animated();
        }

        /// <summary>
        /// Places the bar at the current step of its slide, interpolated linearly between start
        /// and end; the cross axis keeps its current position.
        /// </summary>
        internal void Animated()
        {
            if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame) || m_nMaxTranslateSteps <= 0)
                return;

            Visual visualParent = this.Parent as Visual;
            Rect rectBounds = BoundsAtMDIFrame;
            if (visualParent == null || rectBounds.IsEmpty)
                return;

            double dPos = m_dTranslateStartAtMDIFrame + (m_dTranslateEndAtMDIFrame - m_dTranslateStartAtMDIFrame) * m_nCurrentTranslateStep / m_nMaxTranslateSteps;
            Point ptAtMDIFrame = rectBounds.TopLeft;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    ptAtMDIFrame.X = dPos;
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    ptAtMDIFrame.Y = dPos;
                    break;
                default:
                    return;
            }

            Point ptScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptAtMDIFrame);
            Point ptAtParent = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, ptScreen);
            Arrange(new Rect(ptAtParent, new Size(this.Width, this.Height)));
        }

        /// <summary>
        /// Each stop releases one translation begun by BeginTranslation; the slide state is reset
        /// once none is left.
        /// </summary>
        internal void StopAnimated()
        {
            --m_nTranslate;
            if (m_nTranslate > 0)
                return;

            m_nTranslate = 0;
            m_dTranslateStartAtMDIFrame = double.NaN;
            m_dTranslateEndAtMDIFrame = double.NaN;
            m_nMaxTranslateSteps = 0;
            m_nCurrentTranslateStep = 0;
        }

        #endregion
    }
}
