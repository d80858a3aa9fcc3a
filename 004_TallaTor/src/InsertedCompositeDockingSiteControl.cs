/*
 * A docking compass that centres itself on a target panel and arranges a set of child
 * docking-symbol controls around its own centre. SetPanel chooses the children from the panel's
 * FlexDock, always including the stack target and adding either the top and bottom or the left and
 * right targets. It then moves the compass to the middle of the panel. The Location setter
 * arranges the compass and calls InsertedDockingSiteControlLocationChanged to place each child. A
 * location set before the compass has a visual parent is kept in m_ptLocation and replayed by
 * SetPanel, and visual-parent changes show or hide the compass and its children through
 * TallaTorDockingManager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;

namespace TallaTor
{
    internal class InsertedCompositeDockingSiteControl : BaseDockingSiteControl
    {
        #region MemberVariables
        /// <summary>
        /// The panel whose bounds the compass centres on; SetPanel(null) clears it.
        /// </summary>
        private FlexPanel m_Panel;
        /// <summary>
        /// Child targets in the order they were added; entries come from TallaTorDockingManager by
        /// symbol ID, so AddChild skips any that are already listed.
        /// </summary>
        private List<BaseDockingSiteControl> m_lsDockingSiteControls = new List<BaseDockingSiteControl>();
        /// <summary>
        /// Pending location used while the compass has no valid bounds; (NaN, NaN) means none is
        /// pending.
        /// </summary>
        private Point m_ptLocation = new Point(double.NaN, double.NaN);
        #endregion
        #region Construction
        internal InsertedCompositeDockingSiteControl()
            : base()
        {
            this.Initialize();
        }

        public InsertedCompositeDockingSiteControl(FLEX_DOCKING_SYMBOL_CONTROL_ID nSymbolID)
            : base(nSymbolID)
        {
            this.Initialize();
        }
        static InsertedCompositeDockingSiteControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InsertedCompositeDockingSiteControl), new FrameworkPropertyMetadata(typeof(InsertedCompositeDockingSiteControl)));
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Sizes the compass from its symbol ID: left, right, centre, stack and inserted IDs get
        /// 48x30, while top and bottom IDs get 30x48. Any other ID leaves the size as it was.
        /// </summary>
        internal void Initialize()
        {
            switch (this.SymBolID)
            {
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_LEFT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_RIGHT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                    this.Width = 48;
                    this.Height = 30;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_TOP:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_BOTTOM:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                    this.Width = 30;
                    this.Height = 48;
                    break;
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_MAIN_CENTER:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
                case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_INSERTED:
                    this.Width = 48;
                    this.Height = 30;
                    break;
            }
        }

        protected override void CleanUp()
        {
            // Hides the children first and then the compass, before the list is emptied.
            this.ShowDockingSiteControls(false);
            this.m_lsDockingSiteControls.Clear();
            base.CleanUp();
        }

        public void SetPanel(FlexPanel panel)
        {
            // A null panel detaches the compass completely: it clears the panel, hides the
            // controls and empties the child list.
            if (panel == null)
            {
                this.m_Panel = null;
                this.CleanUp();
                return;
            }

            this.m_Panel = panel;

            if (this.Parent != null)
            {
                // Replays a location that was set while unparented, then marks it consumed.
                if (!double.IsNaN(this.m_ptLocation.X) && !double.IsNaN(this.m_ptLocation.Y))
                {
                    this.Location = this.m_ptLocation;
                    this.m_ptLocation = new Point(double.NaN, double.NaN);
                }
            }

            Rect rectBoundsAtMDIFrame = this.m_Panel.BoundsAtMDIFrame;

            // The stack target is added for every panel; the switch below only changes the side
            // targets.
            BaseDockingSiteControl single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK);
            this.AddChild(single);

            // Left- or right-docked panels get top and bottom targets, and top- or bottom-docked
            // panels get left and right targets. Any other dock value leaves only the stack
            // target, and the opposite pair is removed in each case.
            switch (this.m_Panel.FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP);
                    this.AddChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM);
                    this.AddChild(single);

                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT);
                    this.RemoveChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT);
                    this.RemoveChild(single);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT);
                    this.AddChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT);
                    this.AddChild(single);

                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP);
                    this.RemoveChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM);
                    this.RemoveChild(single);
                    break;
                default:
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT);
                    this.RemoveChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT);
                    this.RemoveChild(single);

                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP);
                    this.RemoveChild(single);
                    single = TallaTorDockingManager.GetDockingSymbolControl(FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM);
                    this.RemoveChild(single);
                    break;
            }

            // Centres the compass on the panel. Bounds of 100..400 by 50..250 and a 48x30 compass
            // give ((100+400-48)/2, (50+250-30)/2) = (226,135).
            Point ptNewLocation = new Point((rectBoundsAtMDIFrame.Left + rectBoundsAtMDIFrame.Right - this.Width) / 2,
                (rectBoundsAtMDIFrame.Top + rectBoundsAtMDIFrame.Bottom - this.Height) / 2);
            if (this.Location == ptNewLocation)
            {
                // The compass stays put, but the set of child targets may have changed.
                if (this.Parent is Visual)
                {
                    this.InsertedDockingSiteControlLocationChanged(null, null);
                }
                return;
            }
            this.Location = ptNewLocation;
        }

        /// <summary>
        /// Places each listed child relative to the compass's centre, taken from its own Bounds.
        /// The cast applies to the sum before halving, so the centre is truncated; for example,
        /// Left 226 and Right 275 give x = 250.
        /// </summary>
        private void InsertedDockingSiteControlLocationChanged(object sender, EventArgs e)
        {
            Rect rect = this.Bounds;

            int nCount = this.m_lsDockingSiteControls.Count;
            int i = 0;

            int x = (int)(rect.Left + rect.Right) / 2;
            int y = (int)(rect.Top + rect.Bottom) / 2;
            Point ptLocation = new Point(0, 0);

            for (i = 0; i < nCount; i++)
            {
                BaseDockingSiteControl dockingSiteControl = this.m_lsDockingSiteControls[i];

                switch (dockingSiteControl.SymBolID)
                {
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_LEFT:
                        // A side target sits one and a half of its widths left of centre, plus a
                        // 1-unit gap. With x 250, y 150 and a 48x30 target, it lands at (177,135)
                        // and ends at 225, just left of a centred 48-wide stack target starting at
                        // 226.
                        ptLocation = new Point(x - 3 * dockingSiteControl.Width / 2 - 1, y - dockingSiteControl.Height / 2);
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_RIGHT:
                        // Mirrors the left case: the target starts half its width plus 1 right of
                        // centre, so a 48-wide target starts at 275.
                        ptLocation = new Point(x + dockingSiteControl.Width / 2 + 1, y - dockingSiteControl.Height / 2);
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_TOP:
                        ptLocation = new Point(x - dockingSiteControl.Width / 2, y - 3 * dockingSiteControl.Height / 2 - 1);
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_BOTTOM:
                        ptLocation = new Point(x - dockingSiteControl.Width / 2, y + dockingSiteControl.Height / 2 + 1);
                        break;
                    case FLEX_DOCKING_SYMBOL_CONTROL_ID.FLEX_DOCKING_SYMBOL_STACK:
                        // The stack target is centred exactly on the compass.
                        ptLocation = new Point(x - dockingSiteControl.Width / 2, y - dockingSiteControl.Height / 2);
                        break;
                }

                // Each child keeps its own current size; only its position changes.
                dockingSiteControl.SetBounds(new Rect(ptLocation, new Size(dockingSiteControl.Width, dockingSiteControl.Height)));
            }
        }
        #endregion
        #region Protected Methods
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Attaching to a parent for the first time (no old parent) shows the controls. Any
            // other change, including moving from one parent to another, hides them.
            this.ShowDockingSiteControls((oldParent == null));

            if (oldParent != null)
            {
                // Clears a pending location whenever the compass leaves a parent, so a stale point
                // is not replayed by SetPanel.
                this.m_ptLocation = new Point(double.NaN, double.NaN);
            }
        }
        #endregion
        #region Public Properties
        public Point Location
        {
            get
            {
                // Without valid bounds there is no on-screen position, so the pending value is
                // returned, which may be (NaN, NaN).
                if (!TallaTorUtil.IsBoundsValid(this))
                {
                    return m_ptLocation;
                }

                Visual panelOwnerVisual = this.Parent as Visual;
                // Converts the compass origin to screen coordinates and then into the parent's
                // coordinates, giving its position within that parent.
                Point pointLocation = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                pointLocation = TallaTorUtil.ConvertPointFromScreenCoord(panelOwnerVisual, pointLocation);
                return pointLocation;
            }
            set
            {
                // The value is stored even when it is applied right away; without a Visual parent,
                // storing it is all that happens.
                this.m_ptLocation = value;
                if (this.Parent == null || !(this.Parent is Visual))
                {
                    return;
                }
                Point pt = value;
                // Arranging with the current Width and Height moves the compass, and the children
                // are then repositioned around its new centre.
                this.Arrange(new Rect(pt, new Size(this.Width, this.Height)));
                this.InsertedDockingSiteControlLocationChanged(null, null);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Showing handles the compass first and then each child in list order; hiding handles the
        /// children first and the compass last.
        /// </summary>
        protected void ShowDockingSiteControls(bool bShow)
        {
            if (bShow)
            {
                TallaTorDockingManager.ShowDockingSymbolControl(this);

                int count = this.m_lsDockingSiteControls.Count;
                int i = 0;
                for (i = 0; i < count; i++)
                {
                    BaseDockingSiteControl child = this.m_lsDockingSiteControls[i];
                    TallaTorDockingManager.ShowDockingSymbolControl(child);
                }
            }
            else
            {
                int count = this.m_lsDockingSiteControls.Count;
                int i = 0;
                for (i = 0; i < count; i++)
                {
                    BaseDockingSiteControl child = this.m_lsDockingSiteControls[i];
                    TallaTorDockingManager.HideDockingSymbolControl(child);
                }
                TallaTorDockingManager.HideDockingSymbolControl(this);
            }
        }

        /// <summary>
        /// Does nothing for a control that is not listed; otherwise it drops the control from the
        /// list and detaches it from its visual parent.
        /// </summary>
        private void RemoveChild(BaseDockingSiteControl child)
        {
            if (!this.m_lsDockingSiteControls.Contains(child))
            {
                return;
            }

            this.m_lsDockingSiteControls.Remove(child);

            TallaTorUtil.DisConnectFromParent(child);
        }

        /// <summary>
        /// Adds the control to the list at most once. It also puts it into the compass's parent
        /// Panel, but only when that parent is a Panel and the control has no parent yet; otherwise
        /// it is only listed.
        /// </summary>
        private void AddChild(BaseDockingSiteControl child)
        {
            if (this.m_lsDockingSiteControls.Contains(child))
            {
                return;
            }

            this.m_lsDockingSiteControls.Add(child);

            if (this.Parent != null && this.Parent is Panel && child.Parent == null)
            {
                Panel container = this.Parent as Panel;
                container.Children.Add(child);
            }
        }
        #endregion
    }
}
