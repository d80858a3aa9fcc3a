/*
 * Stacks virtual tool strips along the bottom edge of a parent FlexPanel and answers drag-and-drop
 * placement queries for toolbars docked there. Update sizes the panel to the parent's inner width
 * and to the summed strip heights, and refreshes the parent only when a size actually changed.
 * MeasureOverride then sizes each owned strip, and ArrangeOverride stacks them, walking the list
 * from last to first. ParentPanel must be set before Update, ParentID and the settings methods do
 * their work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TallaTor
{
	internal class PanelBottomPanel : SidePanel
	{
		/// <summary>
		/// Owning panel. The ParentPanel setter also mirrors it into Tag.
		/// </summary>
		private FlexPanel m_ParentPanel = null;

		public PanelBottomPanel()
			: base()
		{
			this.FlexDock = FLEX_DOCKING_ALIGN.BOTTOM;
		}

		static PanelBottomPanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PanelBottomPanel), new FrameworkPropertyMetadata(typeof(PanelBottomPanel)));
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Only draws the background while hosted directly by a FlexPanel; otherwise nothing is
			// rendered.
			if(this.Parent == null)
				return;

			if(!(this.Parent is FlexPanel))
				return;

			Rect backFillRect = new Rect(0, 0, this.Width, this.Height);

			drawingContext.DrawRectangle(this.Background, null, backFillRect);
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);

			// After reparenting, the owning panel is refreshed so it lays itself out again around
			// this panel.
			if(ParentPanel != null)
				ParentPanel.Refresh();
		}

		internal void AddAutoHidenBar(AutoHidenBar bar)
		{
			// A duplicate add is ignored, so a bar appears at most once among the children.
			if(this.Children.Contains(bar))
				return;

			this.Children.Add(bar);
		}

		internal bool RemoveAutoHidenBar(AutoHidenBar bar)
		{
			if(!this.Children.Contains(bar))
				return false;

			this.Children.Remove(bar);

			return true;
		}

		internal double MeasureSize()
		{
			return MeasureToolBarAreaHeight();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Only strips whose visual parent is this panel are sized. Each takes the panel's
			// width and its own measured height, which ArrangeOverride later uses as the stacking
			// step.
			foreach(VirtualToolStrip virtualStrip in this.m_lsVirtualToolStrips)
			{
				if(virtualStrip != null)
				{
					if(virtualStrip.Parent == this)
					{
						double height = virtualStrip.MeasureHeight();
						virtualStrip.Width = this.Width;
						virtualStrip.Height = height;
					}
				}
			}

			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			// Until Update has given the panel an explicit width and height, arrangement is
			// skipped.
			if(Double.IsNaN(Width) || Double.IsNaN(Height))
				return arrangeSize;

			TallaTorUtil.SetPassInitialMeasure(this, true);

			double fSizedArrangedHeight = 0;

			int nVirtualStripCount = m_lsVirtualToolStrips.Count;
			// Runs from the last strip to the first, so the last strip sits at y = 0. For example,
			// with index 0 of height 20 and index 1 of height 30, index 1 goes at y = 0 and index
			// 0 at y = 30. A strip that is translating is animated instead of placed, but its
			// height still advances the offset.
			for(int i = nVirtualStripCount - 1; i >= 0; --i)
			{
				VirtualToolStrip virtualStrip = m_lsVirtualToolStrips[i];
				if(virtualStrip != null)
				{
					if(virtualStrip.Parent == this)
					{
						if(virtualStrip.IsTranslating)
							virtualStrip.AnimatedVirtualToolStrip();
						else
						{
							Rect arrangeRect = new Rect(0, fSizedArrangedHeight, virtualStrip.Width, virtualStrip.Height);
							virtualStrip.Bounds = arrangeRect;
						}

						fSizedArrangedHeight += virtualStrip.Height;
					}
				}
			}

			return arrangeSize;
		}

		protected double MeasureToolBarAreaHeight()
		{
			double requiredSizeForToolBarArea = 0;
			foreach(VirtualToolStrip vToolStrip in m_lsVirtualToolStrips)
			{
				// A strip holding exactly one toolbar that is animating adds no height. Strips
				// with zero or several toolbars always count.
				if(vToolStrip.GetToolBarsCount() == 1)
				{
					if(!vToolStrip.GetToolBar(0).IsAnimating)
					{
						double height = vToolStrip.MeasureHeight();
						requiredSizeForToolBarArea += height;
					}
				}
				else
				{
					double height = vToolStrip.MeasureHeight();
					requiredSizeForToolBarArea += height;
				}
			}

			return requiredSizeForToolBarArea;
		}

		/// <summary>
		/// Returns the top Y, in MDI frame coordinates, of the first strip under the mouse. If no
		/// strip is hit, the toolbar sits flush with the parent's bottom: a bottom of 600 and a
		/// toolbar height of 25 give 575. This fallback needs Parent to be a FlexPanel.
		/// </summary>
		internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
		{
			Point pt = TallaTorUtil.GetMousePosAtMDIFrame();

			int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
			for(int i = 0; i < nVirtualToolStripCount; ++i)
			{
				VirtualToolStrip vToolStrip = m_lsVirtualToolStrips[i];
				if(vToolStrip.HitTest(pt))
				{
					Point vToolStripPos = vToolStrip.BoundsAtMDIFrame.TopLeft;
					return vToolStripPos.Y;
				}
			}

			FlexPanel panel = this.Parent as FlexPanel;
			Rect panelRect = panel.BoundsExcludeAllMarginsAtMDIFrame;
			return panelRect.Bottom - toolbar.GetHeight();
		}

		internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
		{
			int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
			if(nVirtualToolStripCount == 0)
				return false;

			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

			for(int i = 0; i < nVirtualToolStripCount; ++i)
			{
				VirtualToolStrip vStrip = m_lsVirtualToolStrips[i];
				// The first strip in list order that reports a hit decides the outputs.
				if(vStrip.GetToolBarInsertPosition(ptMousePosAtMDIFrame, ref nHitToolBarIndex))
				{
					hitVirtualToolStrip = vStrip;

					Rect hitVToolStripBounds = hitVirtualToolStrip.BoundsAtMDIFrame;
					double hitVToolStripTop = hitVToolStripBounds.Top;
					double hitVToolStripHeight = hitVToolStripBounds.Height;

					// The lower third of the hit strip means insert in front at index 0. For
					// example, with top 100 and height 30 the threshold is 120: Y 125 gives
					// INSERT_FRONT, while Y 110 gives INSERT at the index the strip reported.
					if(ptMousePosAtMDIFrame.Y > (hitVToolStripTop + 2 * hitVToolStripHeight / 3))
					{
						nHitToolBarIndex = 0;
						nInsertPos = ToolBarInsertPos.INSERT_FRONT;
					}
					else
					{
						nInsertPos = ToolBarInsertPos.INSERT;
					}

					return true;
				}
			}

			// With no hit the method returns false and hitVirtualToolStrip and nInsertPos are left
			// as passed in.
			return false;
		}

		internal FlexPanel ParentPanel
		{
			get { return m_ParentPanel; }
			set
			{
				m_ParentPanel = value;
				this.Tag = m_ParentPanel;
			}
		}

		protected override long ParentID
		{
			get
			{
				// Requires ParentPanel to be set.
				return m_ParentPanel.ID;
			}
		}

		internal void RestoreSelectedPageOwnedAccessories(FlexPanel selectedPage)
		{
			if(ParentPanel == null)
				return;

			long containerID = ParentPanel.ID;
			int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
			// Strips whose original parent ID differs from this container's ID are removed and get
			// their toolbars restored. The reverse loop keeps the removals from shifting indices
			// that are still to be visited.
			for(int i = nVirtualToolStripCount - 1; i >= 0; --i)
			{
				VirtualToolStrip vStrip = m_lsVirtualToolStrips[i];
				if(vStrip.OriginalParentID != containerID)
				{
					m_lsVirtualToolStrips.Remove(vStrip);
					vStrip.RestoreAllToolBars();
				}
			}
		}

		internal void GetVirtualToolStrips(List<VirtualToolStrip> lsVirtualToolStrips)
		{
			int nVirtualToolStripCount = m_lsVirtualToolStrips.Count;
			// Appends the strips in reverse list order, the same order ArrangeOverride uses from y
			// = 0 downward.
			for(int i = nVirtualToolStripCount - 1; i >= 0; --i)
			{
				VirtualToolStrip vToolStrip = m_lsVirtualToolStrips[i];
				lsVirtualToolStrips.Add(vToolStrip);
			}
		}

		internal void SaveToolBarsSettings()
		{
			// With no parent the ID stays -1, so only strips whose original parent ID is -1 save
			// their settings.
			long nContainerID = -1;

			if(ParentPanel != null)
			{
				FlexPanel panel = ParentPanel;
				nContainerID = panel.ID;
			}

			foreach(VirtualToolStrip vToolStrip in m_lsVirtualToolStrips)
			{
				if(vToolStrip.OriginalParentID == nContainerID)
					vToolStrip.SaveSettings();
			}
		}

		internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
		{
			Size size = toolbar.MeasureSize(true, nDock);

			// For a valid index whose strip has bounds, the toolbar is aligned to that strip's
			// bottom. If the strip has no bounds yet, the previous strip's top plus one toolbar
			// height is used, or for index 0 the next strip's bottom plus one toolbar height.
			if((nVirtualToolStripIndex >= 0) && (nVirtualToolStripIndex < m_lsVirtualToolStrips.Count))
			{
				VirtualToolStrip vToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
				Rect vStripRect = vToolStrip.BoundsAtMDIFrame;

				if(vStripRect.IsEmpty)
				{
					if(nVirtualToolStripIndex > 0)
					{
						vToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
						vStripRect = vToolStrip.BoundsAtMDIFrame;
						if(!vStripRect.IsEmpty)
							return new Rect(vStripRect.Left, (vStripRect.Top + size.Height), size.Width, size.Height);
					}
					else if((nVirtualToolStripIndex + 1) < m_lsVirtualToolStrips.Count)
					{
						vToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
						vStripRect = vToolStrip.BoundsAtMDIFrame;
						if(!vStripRect.IsEmpty)
							return new Rect(vStripRect.Left, (vStripRect.Bottom + size.Height), size.Width, size.Height);
					}
				}
				else
				{
					return new Rect(vStripRect.Left, (vStripRect.Bottom - size.Height), size.Width, size.Height);
				}
			}

			Rect knownRect = Rect.Empty;

			// An existing child toolbar with known bounds keeps them.
			if(Children.Contains(toolbar))
			{
				knownRect = toolbar.BoundsAtMDIFrame;
				if(!knownRect.IsEmpty)
					return knownRect;
			}

			knownRect = this.BoundsAtMDIFrame;
			if(knownRect.IsEmpty)
			{
				// When this panel has no bounds, the anchor becomes the parent's client-area
				// bottom with zero size. An empty parent rect yields Rect.Empty.
				Rect panelRect = ParentPanel.BoundsAtMDIFrame;
				Rect idealRect = ParentPanel.ClientRectangleAtMDIFrame;
				if(panelRect.IsEmpty || idealRect.IsEmpty)
					return Rect.Empty;

				knownRect = new Rect(panelRect.Left, idealRect.Bottom, 0, 0);
			}

			// The result sits one toolbar height above the anchor's top: a panel top of 500 and a
			// toolbar height of 25 give a top of 475.
			return new Rect(knownRect.Left, (knownRect.Top - size.Height), size.Width, size.Height);
		}

		internal bool HitTestToolBar(Point ptMousePosAtMDIFrame)
		{
			foreach(UIElement uie in Children)
			{
				if((uie != null) && (uie is FlexToolBar))
				{
					FlexToolBar toolbar = uie as FlexToolBar;
					// Each toolbar child is mapped to its strip by VirtualID through the docking
					// manager. The result is true if any of those strips contains the point.
					VirtualToolStrip vStrip = TallaTorDockingManager.GetVirtualToolStripByID(toolbar.VirtualID);
					if(vStrip != null)
						if(vStrip.HitTest(ptMousePosAtMDIFrame))
							return true;
				}
			}
			return false;
		}

		internal void StopAllButtonAnimation()
		{
			if(Children.Count == 0)
				return;

			// Iterates a snapshot, so children added or removed during the stop calls do not
			// disturb the loop.
			UIElement[] uies = new UIElement[Children.Count];
			Children.CopyTo(uies, 0);

			foreach(UIElement uie in uies)
			{
				if(uie is FlexToolBar)
				{
					FlexToolBar toolbar = uie as FlexToolBar;
					toolbar.StopAllButtonAnimation();
				}
				else if(uie is FlexMenu)
				{
					FlexMenu menu = uie as FlexMenu;
					menu.StopAllButtonAnimation();
				}
				else if(uie is FlexRibbonMenu)
				{
					FlexRibbonMenu menu = uie as FlexRibbonMenu;
					menu.StopAllButtonAnimation();
				}
			}
		}

		internal override bool Update()
		{
			if(m_ParentPanel == null)
				return false;

			// The parent's bottom-panel update runs even when this panel is detached, in which
			// case the method then returns false.
			m_ParentPanel.UpdateBottomPanel();

			if(this.Parent == null)
				return false;

			// Inner width is the parent width minus the border on both sides: 800 with a border of
			// 4 gives 792.
			double dWidth = (m_ParentPanel.Width - m_ParentPanel.BorderThickness * 2);
			double height = MeasureSize();

			if(Double.IsNaN(height) || height < 0)
				return false;

			// A tolerance of one unit avoids refreshing the parent for sub-unit changes. A NaN
			// width or height forces the first sizing.
			if(Math.Abs(dWidth - this.Width) >= 1 || Math.Abs(height - this.Height) >= 1 || Double.IsNaN(this.Width) || Double.IsNaN(this.Height))
			{
				this.Width = dWidth;
				this.Height = height;

				m_ParentPanel.Refresh();
			}

			// Child toolbars are refreshed on every successful call, and the force flag is cleared
			// afterwards.
			Refresh(); // child toolbar refresh
			ForceUpdate = false;

			return true;
		}

		internal override bool UpdateParent()
		{
			if(m_ParentPanel == null)
				return false;

			m_ParentPanel.Refresh();

			return base.UpdateParent();
		}

		internal override TOOLBAR_PARENT_TYPE ParentType
		{
			get { return TOOLBAR_PARENT_TYPE.PANEL; }
		}

		internal override void UpdateHistoricalVirtualToolStripsID()
		{
			if(m_ParentPanel == null || m_ParentPanel.PanelSettings == null)
				return;

			// Rewrites the bottom history ID list through the base helper using this parent's ID.
			// Nothing changes without a parent or panel settings.
			List<long> lsHistVTool = m_ParentPanel.PanelSettings.HistVIDs_B.ToList();
			m_ParentPanel.PanelSettings.HistVIDs_B = UpdateHistoricalVirtualToolStripsID(lsHistVTool, m_ParentPanel.ID);
		}

		public override FLEX_DOCKING_ALIGN FlexDockOfParent
		{
			get
			{
				// Falls back to the base docking value while unattached.
				if(m_ParentPanel == null)
					return base.FlexDockOfParent;

				return m_ParentPanel.FlexDock;
			}
		}
	}
}
