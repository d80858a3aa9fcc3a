/*
 * Lays out the strip of panels docked on the left of the MDI frame. LayoutChildren puts the MDI
 * parent's left panel at x = 0, then places each qualifying left-docked FlexPanel beside it,
 * stepping x by DockedWidth + 3 each time. It records the last panel placed in
 * TallaTorDockingManager.LeftPanel so a right-hand divider can be attached to it. CaculateWidth,
 * GetDockedPanelBoundsAtMDIFrame and GetVirtualRectangleForInsertedPanel repeat that walk to size
 * the strip or to report positions in MDI-frame coordinates. While AnimationTimer is set, measure,
 * arrange and layout leave the children alone, and UpdateAnimation slides and fades the whole
 * strip.
 */
namespace TallaTor
{
	using System.Collections.Generic;
	using System.Windows;

	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Linq;
	using System;
    using System.Xml.Linq;

    internal class FloatingLeftPanel : FloatingPanel
	{
		public FloatingLeftPanel()
		{
			// FlexDock is also what LayoutChildren compares auto-hidden panels against, so only
			// left-side auto-hide panels are refreshed here.
			FlexDock = FLEX_DOCKING_ALIGN.LEFT;
		}

		protected override void FloatingPanel_Loaded()
		{
			// Both sizes start as NaN and are filled by reference; a NaN or non-positive result
			// fails the comparisons below, so the left panel is not adopted.
			double h = double.NaN;
			double w = double.NaN;

			TallaTorDockingManager.MDIParent.MDIFrame.CaculateLeftPanelSize(ref w, ref h);
			if (TallaTorDockingManager.MDIParent.LeftPanel.Parent != this && h > 0 && w > 0)
			{
				AddChild(TallaTorDockingManager.MDIParent.LeftPanel);
			}
			base.FloatingPanel_Loaded();
		}

		protected override void FloatingPanel_Unloaded()
		{
			// Cleared here because LayoutChildren sets it again on its next pass.
			TallaTorDockingManager.LeftPanel = null;
			// Detaches the left panel only if this strip still owns it, so a panel already moved
			// elsewhere is not disturbed.
			if (TallaTorDockingManager.MDIParent.LeftPanel.Parent == this)
			{
				TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.LeftPanel);
			}
			base.FloatingPanel_Unloaded();
		}

		/// <summary>
		/// Returns NaN when there is no left panel; otherwise starts from its measured width (NaN
		/// or infinity counts as 0) and adds DockedWidth + 3 for every counted panel, e.g. 200 +
		/// (150 + 3) + (100 + 3) = 456.
		/// </summary>
		internal double CaculateWidth()
		{
			if (TallaTorDockingManager.MDIParent.LeftPanel == null)
			{
				return double.NaN;
			}

			double w = TallaTorDockingManager.MDIParent.LeftPanel.MeasureSize(TallaTorDockingManager.MDIParent.Height);
			if (double.IsNaN(w) || double.IsInfinity(w))
			{
				w = 0;
			}

			List<FlexPanel> plist = TallaTorDockingManager.GetNormalDockedPanels();
			int n = plist.Count;
			for (int i = 0; i < n; i++)
			{
				FlexPanel flex = plist[i];
				// This filter mirrors the one in LayoutChildren, but it also rejects a NaN
				// DockedWidth and does not check DuringUnpin or DuringPin.
				if (flex.FlexDock == FLEX_DOCKING_ALIGN.LEFT
					&& flex.FirstLayoutDone && flex.IsDocked()
					&& (!flex.AutoHide) && (flex.AutoHidenBar == null)
					&& (!flex.Closing)
					&& !double.IsNaN(flex.DockedWidth)
					&& !flex.IsAnimating
					&& !flex.DuringMoving
					)
				{
					if (flex.PageOfVirtualSheet)
					{
						VirtualPanelSheet vsheet = TallaTorDockingManager.GetPanelByID(flex.ParentVirtualSheetID) as VirtualPanelSheet;
						if (vsheet != null && vsheet.GetPageIndex(flex.ID) != -1)
							continue; // MDI pages belongs to a parent virtual sheet will be layouted by it's parent.
					}

					// A sheet adds width only when at least one visible page passes the same
					// checks; if none pass, or the page list is null, the sheet is skipped.
					if (flex is VirtualPanelSheet)
					{
						VirtualPanelSheet vs = flex as VirtualPanelSheet;
						List<FlexPanel> vlist = vs.GetVisiblePages(null);
						if (vlist == null) continue;
						bool bValid = true;
						foreach (FlexPanel f in vlist)
						{
							if (f.FirstLayoutDone && f.IsDocked() && (!f.AutoHide) && (f.AutoHidenBar == null) && (!f.Closing)
								&& !double.IsNaN(f.DockedWidth)
								&& !f.IsAnimating
								&& !f.DuringMoving
								)
							{
								bValid = false;
							}
						}
						if (bValid)
							continue;
					}

					// The extra 3.0 matches the step LayoutChildren uses between neighbours, so
					// the computed width agrees with the laid-out positions.
					w += flex.DockedWidth + 3.0;
				}
			}

			return w;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Recomputes the left panel's size on every measure pass and measures it at exactly
			// that size, but only while this strip owns it and no animation is running.
			if (TallaTorDockingManager.MDIParent.LeftPanel.Parent == this && AnimationTimer == null)
			{
				TallaTorDockingManager.MDIParent.LeftPanel.InvalidateMeasure();
				double w = double.NaN, h = double.NaN;
				TallaTorDockingManager.MDIParent.MDIFrame.CaculateLeftPanelSize(ref w, ref h);
				TallaTorDockingManager.MDIParent.LeftPanel.Width = w;
				TallaTorDockingManager.MDIParent.LeftPanel.Height = h;
				Size sz = new Size(w, h);
				TallaTorDockingManager.MDIParent.LeftPanel.Measure(sz);
			}
			return base.MeasureOverride(availableSize);
		}
		protected override Size ArrangeOverride(Size finalSize)
		{
			TallaTorUtil.SetPassInitialMeasure(this, true);

			if (TallaTorDockingManager.MDIParent.LeftPanel.Parent == this && AnimationTimer == null)
			{
				// Arranges at the origin using the Width and Height written in MeasureOverride,
				// and returns finalSize unchanged.
				Rect rc = new Rect(0, 0, TallaTorDockingManager.MDIParent.LeftPanel.Width, TallaTorDockingManager.MDIParent.LeftPanel.Height);
				TallaTorDockingManager.MDIParent.LeftPanel.Arrange(rc);
			}

			return finalSize;
		}

		internal override void LayoutChildren()
		{
			// The DuringLayout check prevents re-entry; the other guards skip layout until the
			// strip is ready, not animating, and has a real size.
			if (DuringLayout || (!TallaTorUtil.IsReadyForArrange(this)))
				return;
			if (AnimationTimer != null)
				return;
			if (double.IsNaN(Width) || double.IsNaN(Height))
				return;

			DuringLayout = true;
			// During a user resize, the existing dividers are kept and only repositioned;
			// otherwise a pending relayout removes them all so they can be rebuilt below.
			bool bResizing = TallaTorDockingManager.ResizingControl;
			if (bResizing == false)
			{
				if (NeedRelayout)
					RemoveAllDividers();
			}

			// Reset so that after the loop it holds the right-most panel placed in this pass, or
			// null if none was placed.
			TallaTorDockingManager.LeftPanel = null;
			double x = 0.0;

			if (TallaTorDockingManager.MDIParent.LeftPanel.Parent == this && !double.IsNaN(TallaTorDockingManager.MDIParent.LeftPanel.Width) && !double.IsNaN(TallaTorDockingManager.MDIParent.LeftPanel.Height))
			{
				TallaTorDockingManager.MDIParent.LeftPanel.InvalidateMeasure();
				double w = double.NaN, h = double.NaN;
				TallaTorDockingManager.MDIParent.MDIFrame.CaculateLeftPanelSize(ref w, ref h);
				TallaTorDockingManager.MDIParent.LeftPanel.Width = w;
				TallaTorDockingManager.MDIParent.LeftPanel.Height = h;
				TallaTorDockingManager.MDIParent.LeftPanel.Arrange(new Rect(0, 0, TallaTorDockingManager.MDIParent.LeftPanel.Width, TallaTorDockingManager.MDIParent.LeftPanel.Height));
				x += TallaTorDockingManager.MDIParent.LeftPanel.Width;
			}

			int n = TallaTorDockingManager.GetPanelsCount();
			for (int i = 0; i < n; i++)
			{
				FlexPanel flex = TallaTorDockingManager.GetPanel(i);
				if (flex.AutoHide && flex.FlexDock == this.FlexDock && flex.FirstLayoutDone)
				{
					// Panels that run their own animation timer update themselves, so they are
					// skipped here.
					if (flex.AnimationTimer != null)
						continue; // Avoid redundent update in animation..

					if (flex.IsAnimating)
						flex.Update();
					else
						flex.UpdateAutoHidePosition();
				}
			}

			List<FlexPanel> plist = TallaTorDockingManager.GetNormalDockedPanels();
			int count = plist.Count;
			for (int i = 0; i < count; i++)
			{
				FlexPanel flex = plist[i];
				if (flex.FlexDock == FLEX_DOCKING_ALIGN.LEFT
					&& flex.FirstLayoutDone && flex.IsDocked()
					&& (!flex.AutoHide) && (flex.AutoHidenBar == null) && (!flex.Closing)
					&& !flex.IsAnimating
					&& !flex.DuringMoving && !flex.DuringUnpin && !flex.DuringPin
					)
				{
					// Besides plain children of this strip, virtual sheets are laid out even when
					// their Parent is something else.
					if (flex.Parent == this || flex is VirtualPanelSheet)
					{
						if (flex.PageOfVirtualSheet)
						{
							VirtualPanelSheet vsheet = TallaTorDockingManager.GetPanelByID(flex.ParentVirtualSheetID) as VirtualPanelSheet;
							if (vsheet != null && vsheet.GetPageIndex(flex.ID) != -1)
								continue; // MDI pages belongs to a parent virtual sheet will be layouted by it's parent.
						}

						if (flex is VirtualPanelSheet)
						{
							VirtualPanelSheet vs = flex as VirtualPanelSheet;
							List<FlexPanel> vlist = vs.GetVisiblePages(null);
							if (vlist == null) continue;
							bool bValid = true;
							foreach (FlexPanel f in vlist)
							{
								if (f.FirstLayoutDone && f.IsDocked() && (!f.AutoHide) && (f.AutoHidenBar == null) && (!f.Closing)
									&& !f.IsAnimating
									&& !f.DuringMoving
									)
								{
									bValid = false;
								}
							}
							if (bValid)
								continue;
						}

						{
							if (flex.IsTranslating)
							{
								flex.AnimatedPanel();
							}
							else
							{
								// Each panel gets the strip's full height at the running x; with a
								// 200-wide left panel and a 150-wide first panel, the second panel
								// starts at 353.
								Rect rc = new Rect(x, 0, flex.DockedWidth, Height);
								flex.SetBounds(rc);

								// Some times, when floating panel's magneticsetting changed, dividers lost. 
								// Without deleting all dividers, added duplicated dividers.
								if (bResizing || (!NeedRelayout))
								{
									flex.UpdateAllDividersPosition();
								}
								else
								{
                                    // So, following routine ensures any free(without divider with it's content) pane has divider with it.
                                    TallaTorDockingManager.CreateDividers(flex, FLEX_DOCKING_ALIGN.LEFT);
									
									// Remove double divider at flexsheet
									if (flex.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
									{
										((VirtualPanelSheet)flex).LayoutChildren();
									}
								}
							}
							TallaTorDockingManager.LeftPanel = flex;
							x += flex.DockedWidth + 3.0;
						}
					}
				}
			}

			if (bResizing == false)
			{
				// Attaches a right-side divider to the last placed panel, unless it is a sheet
				// whose only visible page is animating; RightCtrl is null because nothing follows
				// it in this strip.
				if (this.NeedRelayout && TallaTorDockingManager.LeftPanel != null)
				{
					bool bCreateDivider = true;
					if (TallaTorDockingManager.LeftPanel is VirtualPanelSheet)
					{
						VirtualPanelSheet vsheet = TallaTorDockingManager.LeftPanel as VirtualPanelSheet;
						List<FlexPanel> vlist = vsheet.GetVisiblePages(null);
						if (vlist.Count == 1 && vlist[0].IsAnimating)
						{
							bCreateDivider = false;
						}
					}

					if (bCreateDivider)
					{
						FlexSplitter splitter = TallaTorDockingManager.CreateDivider(TallaTorDockingManager.LeftPanel, FLEX_POSITION.FLEX_POSITION_RIGHT);
						splitter.LeftCtrl = TallaTorDockingManager.LeftPanel;
						splitter.RightCtrl = null;
						TallaTorDockingManager.LeftPanel.AddDivider(FLEX_POSITION.FLEX_POSITION_RIGHT, splitter);
					}
				}
			}

			// Both flags reset only on a completed pass; the early returns above leave
			// NeedRelayout set.
			DuringLayout = false;
			NeedRelayout = false;
		}
		protected override void UpdateAnimation()
		{
			if (DesignMode)
				return;

			// ratio runs from 1 at step 0 to 0 at the last step; with 10 steps at step 5 it is
			// 0.5, which becomes 0.25 when expanding and about 0.707 when collapsing.
			double ratio = (double)(MaxAnimationSteps - AnimationStep) / (double)MaxAnimationSteps;
			if (Expanding)
			{
				ratio = Math.Pow(ratio, 2.0);
			}
			else
			{
				ratio = Math.Pow(ratio, 0.5);
			}

			Opacity = (1.0 - ratio);

			Rect rcMdiFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
			Point ptMdiFramePos = new Point(rcMdiFrame.Left, rcMdiFrame.Top);
			double left = ptMdiFramePos.X;
			double top = ptMdiFramePos.Y;
			double width = Width;
			double height = Height;
			// The strip is shifted left by width * ratio, clamped between frameLeft - Width and
			// frameLeft, and always spans the frame's full height.
			double delta = width * ratio;

			left = ptMdiFramePos.X - delta;
			if (left >= rcMdiFrame.Left)
				left = rcMdiFrame.Left;
			else if (left <= rcMdiFrame.Left - Width)
				left = rcMdiFrame.Left - Width;

			height = rcMdiFrame.Height;
			if (width < 0 || height < 0)
				return;

			SetBoundsAtMDIFrameCoord(new Rect(left, top, width, height));
		}

		/// <summary>
		/// Returns the bounds of the given panel in MDI-frame coordinates by repeating the
		/// left-to-right walk, or Rect.Empty if it is not found. The walk has side effects: earlier
		/// left virtual sheets are moved to their computed spot, and other left panels get their
		/// Height set. Unless bIndividual is set, a panel that is a page of a sheet gets the
		/// sheet's or the page's bounds.
		/// </summary>
		internal Rect GetDockedPanelBoundsAtMDIFrame(FlexPanel panel, FlexPanel animatedPanel, bool bIndividual)
		{
			Rect mdiframe = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
			if (Parent == null && !mdiframe.IsEmpty)
			{
				// A strip with no parent is not yet placed, so the panel is reported at the
				// frame's left edge.
				return new Rect(mdiframe.Left, mdiframe.Top, panel.DockedWidth, mdiframe.Height);
			}

			double x = TallaTorDockingManager.MDIParent.LeftPanel.Parent == null || TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.IsEmpty ? mdiframe.Left : TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
			double y = mdiframe.Y;
			double b = mdiframe.Bottom;

			List<FlexPanel> plist = TallaTorDockingManager.GetNormalDockedPanels();
			int n = plist.Count;
			for (int i = 0; i < n; i++)
			{
				FlexPanel flex = plist[i];
				if (flex.IsDocked() && !flex.AutoHide)
				{
					double height = b - y;

					if (flex.FlexDock == FLEX_DOCKING_ALIGN.LEFT)
					{
						if (flex == panel)
						{
							return new Rect(x, y, flex.DockedWidth, height);
						}

						// Solving layout problem, when prev FlexSheet causes relayouting.
						if (flex.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
						{
							Rect rcCheck = new Rect(x, y, flex.DockedWidth, height);
							if (!TallaTorUtil.IsRectEqual(flex.BoundsAtMDIFrame, rcCheck))
							{
								if (double.IsNaN(flex.Width) || double.IsNaN(flex.Height))
								{
									flex.SetBoundsAtMDIFrameCoord(rcCheck);
								}
								else
								{
									flex.LocationAtMDIFrame = rcCheck.TopLeft;
								}
							}
						}
						else
						{
							flex.Height = height;
						}
						x += flex.DockedWidth + 3.0;
					}
					if (!bIndividual && flex.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
					{
						VirtualPanelSheet sheet = flex as VirtualPanelSheet;
						if (sheet.GetPageIndex(panel) != -1)
						{
							if (sheet.Width == 0 || sheet.Height == 0 || double.IsNaN(sheet.Width) || double.IsNaN(sheet.Height))
							{
								// x has already moved past this sheet when it is left-docked, so
								// the sheet's own start is x - DockedWidth - 3.
								return new Rect(x - flex.DockedWidth - 3.0, y, flex.DockedWidth, height);
							}
							else
							{
								return sheet.GetChildPanelBoundsAtMDIFrame(panel, animatedPanel);
							}
						}
					}
				}
			}

			return Rect.Empty;
		}

		/// <summary>
		/// Gives the space right of the panels that come before TallaTorDockingManager.InsertIndex,
		/// reaching to the frame's right edge. InsertIndex must not exceed the list length, because
		/// the list is indexed directly.
		/// </summary>
		internal Rect GetVirtualRectangleForInsertedPanel()
		{
			Rect mdiframe = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
			if (Parent == null)
			{
				return mdiframe;
			}
			double x = TallaTorDockingManager.MDIParent.LeftPanel.Parent == null || TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.IsEmpty ? 0 : TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
			double right = mdiframe.Right;
			double y = mdiframe.Top;
			double b = mdiframe.Bottom;

			int i = 0;
			List<FlexPanel> plist = TallaTorDockingManager.GetNormalDockedPanels();
			for (i = 0; i < TallaTorDockingManager.InsertIndex; i++)
			{
				FlexPanel flex = plist[i];
				if (flex.IsDocked() && !flex.AutoHide && flex.FlexDock == FLEX_DOCKING_ALIGN.LEFT)
				{
					x += flex.DockedWidth + 3.0;
				}
			}

			// Math.Max keeps width and height at zero or above when x has passed the frame's right
			// edge.
			Rect rc = new Rect(x, y,
				Math.Max(0, right - x),
				Math.Max(0, b - y)
				);
			return rc;
		}

		internal override void UpdateSize(bool bForceCallBase)
		{
			// Width changes only when it was NaN and w is a number, or when the two differ by at
			// least 1. For example, 455.6 against 456 leaves Width alone, and a NaN w never
			// replaces a real Width.
			double w = CaculateWidth();
			if ((double.IsNaN(Width) && !double.IsNaN(w)) || Math.Abs(Width - w) >= 1.0)
			{
				Width = w;
				base.UpdateSize(bForceCallBase);
			}
			else
			{
				if (bForceCallBase)
				{
					base.UpdateSize(bForceCallBase);
				}
			}
		}
	}
}
