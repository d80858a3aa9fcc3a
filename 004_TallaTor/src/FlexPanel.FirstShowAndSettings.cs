/*
 * Shows a docking panel for the first time and saves or restores its settings. DoFirstLayoutInit
 * checks that the panel is ready, works out where the show animation starts, and places the panel
 * there while it is invisible. It then starts m_AnimatePanel and a worker thread. That thread
 * waits on the animate panel's event and posts DoFirstShow to the MDI parent's dispatcher, where
 * the final bounds are applied and FirstLayoutDoneEvent and Event are set. ShowPanel and HidePanel
 * flip Hidden and SettingsLoaded and add or remove the panel from the MDI parent and the
 * invisible-panel registry. SaveSettings and LoadSettings copy layout fields to and from the
 * PSettings record that shares the panel's ID.
 */
using TallaTor.MathUtil;
using TallaTor.SystemManager;
using RenderOptions = System.Windows.Media.RenderOptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor
{
    public partial class FlexPanel : Panel
	{
		/// <summary>
		/// Returns false when nothing was started: the panel is not ready, its first layout is
		/// already done, or it was discarded. Returns true once the first show has run, either at
		/// once or through the worker thread.
		/// </summary>
		internal virtual bool DoFirstLayoutInit()
		{
			// A panel whose first layout is already done still sets both events, so code waiting
			// on them is released even though no new show starts.
			if (FirstLayoutDone || !SettingsLoaded || TallaTorDockingManager.MDIParent.Visibility != Visibility.Visible)
			{
				if (FirstLayoutDone)
				{
					FirstLayoutDoneEvent.Set();
					Event.Set();
				}
				return false;
			}
			// A panel marked Discarded, for example by ShowPanel when another panel holds the same
			// ID, is destroyed instead of shown.
			if (Discarded)
			{
				Destroy();
				return false;
			}
			SetDefaultLocationAndSize();
			// The flag is copied so that a tab page whose parent tab sheet cannot be found skips
			// the animation without changing the NoAnimate property.
			bool bNoAnimate = NoAnimate;
			if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				var parentTabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
				if (parentTabSheet == null)
				{
					bNoAnimate = true;
				}
			}
			// Without animation the final layout runs at once on this thread, no worker thread is
			// made and Event is not reset.
			if (bNoAnimate)
			{
				MakeInvisible();
				DoFirstShow();
				return true;
			}
			FrameworkElement oldParent = Parent as FrameworkElement;
			Rect newBoundsAtMDIFrame = Rect.Empty;
			Rect animationBounds = Rect.Empty;
			Rect captionButtonBounds = Rect.Empty;
			// PendingLocation and PendingSize only count while the stored settings are not loaded
			// yet. An invalid point or size is ignored, and a valid PendingSize is written to
			// Width and Height.
			if (PanelSettings != null && !PanelSettings.Loaded)
			{
				bool bPendingLocationIsValid = true;
				if (MyUtil.IsPointInvalid(PendingLocation))
				{
					bPendingLocationIsValid = false;
				}
				bool bPendingSizeIsValid = true;
				if (MyUtil.IsSizeInvalid(PendingSize))
				{
					bPendingSizeIsValid = false;
				}
				if (bPendingLocationIsValid && bPendingSizeIsValid)
				{
					Width = PendingSize.Width;
					Height = PendingSize.Height;
					Point pt1 = PendingLocation;
					// Outside full view PendingLocation is in MDI client area coordinates, so it
					// is converted through screen coordinates into MDI frame coordinates.
					if (!TallaTorDockingManager.Settings.FullView)
					{
						Point pointUIScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIClientArea, PendingLocation);
						pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointUIScreenCoord);
					}
					animationBounds = new Rect(pt1, PendingSize);
				}
				else if (bPendingLocationIsValid)
				{
					Point pt1 = PendingLocation;
					if (!TallaTorDockingManager.Settings.FullView)
					{
						Point pointUIScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIClientArea, PendingLocation);
						pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointUIScreenCoord);
					}
					animationBounds = new Rect(pt1, new Size(Width, Height));
				}
				else if (bPendingSizeIsValid)
				{
					Width = PendingSize.Width;
					Height = PendingSize.Height;
				}
			}
			// parentPanel is the panel whose dock side and bounds decide the animation. A tab page
			// uses its tab sheet when found. A tab sheet whose settings are loaded uses the first
			// child ID that resolves to a panel that has a Parent.
			FlexPanel parentPanel = this;
			if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				var parentTabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
				if (parentTabSheet != null)
				{
					parentPanel = parentTabSheet;
				}
			}
			else if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				var pSetting = (PSSettings)PanelSettings;
				if (pSetting.Loaded)
				{
					foreach (long tempCID in pSetting.CIDs)
					{
						var tempPanel = TallaTorDockingManager.GetPanelByID(tempCID);
						if (tempPanel == null || tempPanel.Parent == null)
						{
							continue;
						}
						parentPanel = tempPanel;
						break;
					}
				}
			}
			// The start bounds are chosen in order: a hidden panel uses its original animation
			// bounds, an auto-hide panel uses the next slot on the auto-hidden bar of the parent's
			// dock side, and a docked panel uses its docked bounds. Anything else uses the
			// parent's undocked location and size.
			if (TallaTorUtil.IsPanelHiden(this))
			{
				animationBounds = GetOriginalAnimationBounds();
			}
			else if (AutoHide)
			{
				animationBounds = TallaTorDockingManager.MDIParent.MDIFrame.GetNextAutoHidenBarBoundsAtMDIFrame(parentPanel.Dock, m_AutoHidenBar);
			}
			else if (parentPanel.IsDocked())
			{
				newBoundsAtMDIFrame = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(parentPanel, this, false);
				// When the manager gives no docked bounds for a page of a virtual sheet, the
				// bounds are estimated from the sheet's parent area and page 0's docked size.
				if (newBoundsAtMDIFrame.IsEmpty && PageOfVirtualSheet)
				{
					var virtualPanelSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
					if (virtualPanelSheet != null)
					{
						int iPageIndex = virtualPanelSheet.GetPageIndex(this);
						FlexPanel virtualPanelPage0 = virtualPanelSheet.GetPage(0);
						FlexPanel virtualPanelPage1 = virtualPanelSheet.GetPage(1);
						var boundsAtMDIFrameVSTS = TallaTorUtil.GetBoundsAtMDIFrame(virtualPanelPage0.Parent as Panel, false);
						if (!boundsAtMDIFrameVSTS.IsEmpty)
						{
							// The sibling rectangle is page 0's bounds, or page 1's when page 0
							// has none. Only its left and width, or its top and height, are used.
							Rect boundsSibling = virtualPanelPage0.BoundsAtMDIFrame;
							if (boundsSibling.IsEmpty)
							{
								boundsSibling = virtualPanelPage1.BoundsAtMDIFrame;
							}
							else
							{
								boundsSibling = virtualPanelPage0.BoundsAtMDIFrame;
							}
							Rect dockedBounds = Rect.Empty;
							switch (Dock)
							{
								case FLEX_DOCKING_ALIGN.LEFT:
								case FLEX_DOCKING_ALIGN.RIGHT:
									{
										// Left or right dock: page 0 takes the top DockedHeight of
										// the sheet area and page 1 the rest. Example: area top
										// 100 and height 500, page 0 DockedHeight 200, so page 1
										// gets top 300 and height 300.
										if (iPageIndex == 0)
										{
											dockedBounds = new Rect(boundsSibling.Left, boundsAtMDIFrameVSTS.Top, boundsSibling.Width, DockedHeight);
										}
										else
										{
											dockedBounds = new Rect(boundsSibling.Left, boundsAtMDIFrameVSTS.Top + virtualPanelPage0.DockedHeight,
												boundsSibling.Width, boundsAtMDIFrameVSTS.Height - virtualPanelPage0.DockedHeight);
										}
									}
									break;
								case FLEX_DOCKING_ALIGN.TOP:
								case FLEX_DOCKING_ALIGN.BOTTOM:
									{
										// Top or bottom dock does the same along x. Example: area
										// left 0 and width 800, page 0 DockedWidth 300, so page 1
										// gets left 300 and width 500.
										if (iPageIndex == 0)
										{
											dockedBounds = new Rect(boundsAtMDIFrameVSTS.Left, boundsSibling.Top, DockedWidth, boundsSibling.Height);
										}
										else
										{
											dockedBounds = new Rect(boundsAtMDIFrameVSTS.Left + virtualPanelPage0.DockedWidth, boundsSibling.Top,
												boundsAtMDIFrameVSTS.Width - virtualPanelPage0.DockedWidth, boundsSibling.Height);
										}
									}
									break;
							}
							newBoundsAtMDIFrame = dockedBounds;
						}
					}
				}
				animationBounds = newBoundsAtMDIFrame;
			}
			else
			{
				animationBounds = new Rect(parentPanel.PanelLocation_UnDockedAtMDIFrame, new Size(parentPanel.UndockedWidth, parentPanel.UndockedHeight));
			}
			// The caption button rectangle starts at the system button area's position, clamped to
			// 0 and 0 when that area is empty or negative. Its size is the minimum document width
			// and height.
			if (captionButtonBounds.IsEmpty)
			{
				var sysButtonArea = TallaTorDockingManager.MDIParent.SystemButton;
				var boundsAtMDIFrame = sysButtonArea.BoundsAtMDIFrame;
				captionButtonBounds = new Rect(boundsAtMDIFrame.IsEmpty ? 0 : Math.Max(0, boundsAtMDIFrame.Left), boundsAtMDIFrame.IsEmpty ? 0 : Math.Max(0, boundsAtMDIFrame.Top),
				SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);
			}
			// An auto-hide panel is first placed at the system button rectangle. Every other panel
			// is placed at the animation start bounds.
			if (AutoHide)
			{
				SetBoundsAtMDIFrameCoord(captionButtonBounds);
			}
			else
			{
				SetBoundsAtMDIFrameCoord(animationBounds);
			}
			// Tab pages keep their Visibility value, but every panel is made invisible before the
			// animation runs.
			if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				Visibility = Visibility.Hidden;
			}
			MakeInvisible();
			// In full view, for any panel except a tab page that is not auto-hide, this block
			// decides whether other panels must shift out of the way (needRelayout) and whether
			// the animate panel runs.
			if (TallaTorDockingManager.Settings.FullView && (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE || AutoHide))
			{
				UpdateParentFloatingPanel(oldParent);
				bool needRelayout = false;
				bool needShowAnimatePanel = false;
				if (AutoHide)
				{
					needShowAnimatePanel = true;
					// An auto-hide panel always animates, but only shifts other items when the new
					// auto-hidden bar needs more room.
					if (NeedExpandForNewAutoHidenBar())
					{
						needRelayout = true;
					}
				}
				else if (TallaTorUtil.IsPanelHiden(this))
				{
					needShowAnimatePanel = true;
					needRelayout = false;
				}
				else if (PageOfVirtualSheet)
				{
					// Each other page of the virtual sheet that is not auto-hide is recorded in
					// m_lsRelatedPanels, saves its start state and gets end bounds that make room
					// for this panel. When the sheet returns empty end bounds, the same page-split
					// estimate as above is used.
					var parentVirtualSheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
					if (parentVirtualSheet != null)
					{
						int iCount = parentVirtualSheet.PagesCount;
						for (int i = 0; i < iCount; i++)
						{
							var tempPanel = parentVirtualSheet.GetPage(i);
							if (tempPanel != this && !tempPanel.AutoHide)
							{
								m_lsRelatedPanels.Add(tempPanel);
								tempPanel.SaveStartVirtualPageInfo();
								tempPanel.EndVirtualPageBoundsAtMDIFrame = parentVirtualSheet.GetChildPanelBoundsAtMDIFrame(tempPanel, this);
								if (tempPanel.EndVirtualPageBoundsAtMDIFrame.IsEmpty)
								{
									int iPageIndex = parentVirtualSheet.GetPageIndex(tempPanel);
									var boundsAtMDIFrameVSTS = TallaTorUtil.GetBoundsAtMDIFrame(tempPanel.Parent as Panel, false);
									if (!boundsAtMDIFrameVSTS.IsEmpty)
									{
										Rect boundsSibling = tempPanel.BoundsAtMDIFrame;
										Rect dockedBounds = Rect.Empty;
										switch (tempPanel.Dock)
										{
											case FLEX_DOCKING_ALIGN.LEFT:
											case FLEX_DOCKING_ALIGN.RIGHT:
												{
													// Here this panel is the one being inserted, so page
													// 1 starts after this panel's size. Example: area
													// top 50 and height 400, DockedHeight 150, so page 1
													// gets top 200 and height 250.
													if (iPageIndex == 1)
													{
														dockedBounds = new Rect(boundsSibling.Left, boundsAtMDIFrameVSTS.Top + DockedHeight,
															boundsSibling.Width, boundsAtMDIFrameVSTS.Height - DockedHeight);
													}
													else
													{
														dockedBounds = new Rect(boundsSibling.Left, boundsAtMDIFrameVSTS.Top, boundsSibling.Width, tempPanel.DockedHeight);
													}
												}
												break;
											case FLEX_DOCKING_ALIGN.TOP:
											case FLEX_DOCKING_ALIGN.BOTTOM:
												{
													if (iPageIndex == 1)
													{
														dockedBounds = new Rect(boundsAtMDIFrameVSTS.Left + DockedWidth, boundsSibling.Top,
															boundsAtMDIFrameVSTS.Width - DockedWidth, boundsSibling.Height);
													}
													else
													{
														dockedBounds = new Rect(boundsAtMDIFrameVSTS.Left, boundsSibling.Top, tempPanel.DockedWidth, boundsSibling.Height);
													}
												}
												break;
										}
										tempPanel.EndVirtualPageBoundsAtMDIFrame = dockedBounds;
									}
								}
							}
						}
						parentVirtualSheet.GetVisiblePagesCount(null);
					}
					// Other panels are shifted only when no sibling page was found. Otherwise the
					// siblings move to their own end bounds instead.
					needRelayout = m_lsRelatedPanels.Count == 0;
					needShowAnimatePanel = true;
				}
				else if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
				{
					needShowAnimatePanel = true;
					needRelayout = true;
				}
				// Both ID lists stay null when there is no relayout, and null is passed on to the
				// animate panel and the translate calls.
				List<long> lsAHIDs = null;
				List<long> lsCaptionAHIDs = null;
				if (needRelayout)
				{
					// Auto-hide collects every panel and auto-hidden bar ID on the floating panel
					// of its side. A docked panel collects the IDs that follow it in the
					// historical docked order.
					if (AutoHide)
					{
						lsAHIDs = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FlexDock);
						lsCaptionAHIDs = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FlexDock);
					}
					else
					{
						lsAHIDs = needRelayout ? TallaTorUtil.GetAllIDsRightAfter(ID, FlexDock, TallaTorDockingManager.MDIParent.Settings.HistoricalDockedPanelOrderByIDs) : null;
					}
				}
				if (needShowAnimatePanel)
				{
					m_AnimatePanel.Animated(lsAHIDs, lsCaptionAHIDs, captionButtonBounds, animationBounds, true);
					m_AnimatePanel.FlexDock = FlexDock;
				}
				// The shift distance is the animated width for left and right docks and the height
				// otherwise. Example: a left-docked panel 250 wide moves the panels behind it by
				// 250.
				if (needRelayout)
				{
					double dValue = double.NaN;
					switch (FlexDock)
					{
						case FLEX_DOCKING_ALIGN.LEFT:
						case FLEX_DOCKING_ALIGN.RIGHT:
							dValue = animationBounds.Width;
							break;
						default:
							dValue = animationBounds.Height;
							break;
					}
					TranslateBehindPanels(lsAHIDs, dValue, true);
					TallaTorDockingManager.TranslateAutoHidenBars(lsCaptionAHIDs, dValue, true);
				}
			}
			else
			{
				// Outside full view, or for a tab page that is not auto-hide, only this panel
				// animates and nothing else is shifted.
				m_AnimatePanel.Animated(null, null, captionButtonBounds, animationBounds, true);
				m_AnimatePanel.FlexDock = FlexDock;
			}
			// Event is reset before the thread starts, so waiters block until DoFirstShow sets it
			// again. The thread is listed before Start so its own removal always finds it.
			Event.Reset();
			Thread thr = new Thread(DoFirstShowThreadProc);
			m_lsThreads.Add(thr);
			thr.Start();
			return true;
		}
		/// <summary>
		/// Runs on the worker thread. It blocks until the animate panel's event is set, removes
		/// itself from m_lsThreads under m_LockRemoveThread, and queues DoFirstShow on the MDI
		/// parent's dispatcher at Send priority, because the panel's UI may only be changed on that
		/// thread. BeginInvoke does not wait for DoFirstShow to finish.
		/// </summary>
		internal virtual void DoFirstShowThreadProc()
		{
			System.Threading.Thread.BeginCriticalRegion();
			WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimatePanel.Event });
			var currentThread = System.Threading.Thread.CurrentThread;
			lock (m_LockRemoveThread)
			{
				if (m_lsThreads.Contains(currentThread))
				{
					m_lsThreads.Remove(currentThread);
				}
			}
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				DoFirstShow(this);
			}));
			System.Threading.Thread.EndCriticalRegion();
		}
		/// <summary>
		/// Static entry used by the dispatched lambda.
		/// </summary>
		internal static void DoFirstShow(FlexPanel panel)
		{
			panel.DoFirstShow();
		}
		/// <summary>
		/// Applies the final bounds and finishes the first show. It runs either directly from the
		/// no-animation path or on the dispatcher after the animation ends.
		/// </summary>
		internal void DoFirstShow()
		{
			// A valid PendingSize is applied again here, because the no-animation path reaches
			// this method without the same step in DoFirstLayoutInit.
			if (PanelSettings != null && !PanelSettings.Loaded)
			{
				bool bPendingLocationIsValid = true;
				if (MyUtil.IsPointInvalid(PendingLocation))
				{
					bPendingLocationIsValid = false;
				}
				bool bPendingSizeIsValid = true;
				if (MyUtil.IsSizeInvalid(PendingSize))
				{
					bPendingSizeIsValid = false;
				}
				if (bPendingLocationIsValid && bPendingSizeIsValid)
				{
					Width = PendingSize.Width;
					Height = PendingSize.Height;
					Point pt1 = PendingLocation;
					if (!TallaTorDockingManager.Settings.FullView)
					{
						Point pointUIScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIClientArea, PendingLocation);
						pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointUIScreenCoord);
					}
					Rect animationBounds = new Rect(pt1, PendingSize);
				}
				else if (bPendingLocationIsValid)
				{
					Point pt1 = PendingLocation;
					if (!TallaTorDockingManager.Settings.FullView)
					{
						Point pointUIScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIClientArea, PendingLocation);
						pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointUIScreenCoord);
					}
					Rect animationBounds = new Rect(pt1, new Size(Width, Height));
				}
				else if (bPendingSizeIsValid)
				{
					Width = PendingSize.Width;
					Height = PendingSize.Height;
				}
			}
			// Here a tab sheet takes the first child that exists, has a parent or non-empty
			// bounds, is not animating and has finished its own first layout.
			FlexPanel parentPanel = this;
			if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				var parentTabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
				if (parentTabSheet != null)
				{
					parentPanel = parentTabSheet;
				}
			}
			else if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				var pSetting = (PSSettings)PanelSettings;
				foreach (long tempCID in pSetting.CIDs)
				{
					var tempPanel = TallaTorDockingManager.GetPanelByID(tempCID);
					if (tempPanel != null)
					{
						if (tempPanel.Parent == null && tempPanel.Bounds.IsEmpty)
						{
							continue;
						}
						if (!tempPanel.IsAnimating && tempPanel.FirstLayoutDone)
						{
							parentPanel = tempPanel;
							break;
						}
					}
				}
			}
			Rect boundsAtMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame;
			// The target area is the MDI client area, or the frame without its margins in full
			// view. When that is empty, a rectangle at the origin is used, sized from the client
			// area's Width and Height, with the primary screen size for any NaN value.
			Rect targetBounds = TallaTorDockingManager.MDIParent.MDIClientAreaBoundsAtMDIFrame;
			if (TallaTorDockingManager.Settings.FullView)
			{
				targetBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
			}
			if (targetBounds.IsEmpty)
			{
				targetBounds = new Rect(0, 0, double.IsNaN(TallaTorDockingManager.MDIParent.MDIClientArea.Width) ? SystemInformation.PrimaryScreenWidth : TallaTorDockingManager.MDIParent.MDIClientArea.Width,
					double.IsNaN(TallaTorDockingManager.MDIParent.MDIClientArea.Height) ? SystemInformation.PrimaryScreenHeight : TallaTorDockingManager.MDIParent.MDIClientArea.Height);
			}
			Rect newBoundsAtMDIFrame = Rect.Empty;
			// An auto-hide panel slides out along its parent's dock edge and spans the whole
			// target area. Example: right dock, target from 0 to 1000, DockedWidth 300, so left
			// 700 and width 300.
			if (AutoHide)
			{
				switch (parentPanel.Dock)
				{
					case FLEX_DOCKING_ALIGN.TOP:
						{
							newBoundsAtMDIFrame = new Rect(targetBounds.Left, targetBounds.Top, targetBounds.Width, parentPanel.DockedHeight);
						}
						break;
					case FLEX_DOCKING_ALIGN.BOTTOM:
						{
							newBoundsAtMDIFrame = new Rect(targetBounds.Left, targetBounds.Bottom - parentPanel.DockedHeight, targetBounds.Width,
								parentPanel.DockedHeight);
						}
						break;
					case FLEX_DOCKING_ALIGN.LEFT:
						{
							newBoundsAtMDIFrame = new Rect(targetBounds.Left, targetBounds.Top, parentPanel.DockedWidth, targetBounds.Height);
						}
						break;
					case FLEX_DOCKING_ALIGN.RIGHT:
						{
							newBoundsAtMDIFrame = new Rect(targetBounds.Right - parentPanel.DockedWidth, targetBounds.Top, parentPanel.DockedWidth,
								targetBounds.Height);
						}
						break;
				}
			}
			else
			{
				if (parentPanel.FlexDock != FLEX_DOCKING_ALIGN.UNDEFINED && parentPanel.FlexDock != FLEX_DOCKING_ALIGN.NONE)
				{
					// A docked parent asks the manager for the docked bounds, passing null instead
					// of this panel when NoAnimate is set. An empty result leaves the bounds
					// empty, and then the panel is not moved.
					var rect = TallaTorDockingManager.GetDockedPanelBoundsAtMDIFrame(parentPanel, NoAnimate ? null : this, false);
					if (!rect.IsEmpty)
					{
						newBoundsAtMDIFrame = rect;
					}
				}
				else
				{
					newBoundsAtMDIFrame = new Rect(parentPanel.PanelLocation_UnDockedAtMDIFrame, new Size(parentPanel.UndockedWidth, parentPanel.UndockedHeight));
				}
			}
			// Set before the bounds and layout calls. SaveSettings only writes non-forced saves
			// after this flag is true.
			FirstLayoutDone = true;
			if (!newBoundsAtMDIFrame.IsEmpty)
			{
				UpdateAllSidePanels();
				SetBoundsAtMDIFrameCoord(newBoundsAtMDIFrame);
			}
			m_bSizeChanged = true;
			if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				if (Visibility != Visibility.Visible)
				{
					Visibility = Visibility.Visible;
				}
				TallaTorUtil.SetFocus(this);
			}
			// A docked panel that is not auto-hide and not a tab page triggers a relayout of its
			// dock side. In full view with the surface slider shown, the floating panel on that
			// side is also marked for relayout.
			if (!AutoHide && IsDocked() && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				if (TallaTorDockingManager.Settings.FullView && TallaTorDockingManager.ShowSurfaceSlider)
				{
					FloatingPanel surfaceSlider = null;
					switch (FlexDock)
					{
						case FLEX_DOCKING_ALIGN.LEFT:
							surfaceSlider = TallaTorDockingManager.MDIParent.FloatingLeftPanel;
							break;
						case FLEX_DOCKING_ALIGN.RIGHT:
							surfaceSlider = TallaTorDockingManager.MDIParent.FloatingRightPanel;
							break;
						case FLEX_DOCKING_ALIGN.TOP:
							surfaceSlider = TallaTorDockingManager.MDIParent.FloatingCaptionPanel;
							break;
						case FLEX_DOCKING_ALIGN.BOTTOM:
							surfaceSlider = TallaTorDockingManager.MDIParent.FloatingBottomPanel;
							break;
					}
					surfaceSlider.NeedRelayout = true;
				}
				TallaTorDockingManager.LayoutAllPanels(FlexDock);
			}
			// Both events are set only after layout, which releases the waiters blocked since
			// Event was reset in DoFirstLayoutInit.
			FirstLayoutDoneEvent.Set();
			Event.Set();
			UpdateHistoricalVirtualToolStripsID();
			// A panel whose hidden state was restored starts its hide animation and stops here.
			// Tab pages are disconnected from their temporary parent at the end.
			if (TallaTorUtil.IsPanelHiden(this))
			{
				StartHidePanelAnimation();
				return;
			}
			if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
			{
				TallaTorUtil.DisConnectFromParent(this);
			}
		}
		// Summary:
		//     Restores a floating panel (show it).
		//
		// Returns:
		//     Returns true if success, returns false otherwise.
		public virtual bool ShowPanel()
		{
			return ShowPanel(false);
		}
		// Summary:
		//     Restores a floating panel (show it).
		//
		// Parameters:
		//   bShowImmediately:
		//     Determines whether should show the panel immediately.
		//
		// Returns:
		//     Returns true if success, returns false otherwise.
		public virtual bool ShowPanel(bool bShowImmediately)
		{
			// When the manager holds another panel with this ID, a temporary one is discarded and
			// this panel goes on. A permanent one wins: this panel is discarded and false is
			// returned.
			var panelInDisposing = TallaTorDockingManager.GetPanelByID(ID);
			if (panelInDisposing != null && panelInDisposing != this)
			{
				if (panelInDisposing.Temporary)
				{
					panelInDisposing.Discarded = true;
				}
				else
				{
					Discarded = true;
					return false;
				}
			}
			if (panelInDisposing == null)
			{
				panelInDisposing = TallaTorDockingManager.GetInvisiblePanelByID(ID);
				if (panelInDisposing != null && panelInDisposing != this && panelInDisposing.Temporary)
				{
					panelInDisposing.Temporary = true;
					panelInDisposing.Discarded = true;
				}
			}
			// A panel that is already shown with its settings loaded is not shown again.
			if (!Hidden && SettingsLoaded)
			{
				return false;
			}
			// A repeated call while a show is running returns true for regular panels and tab
			// pages only. Other styles go on.
			if (DuringShowPanel)
			{
				if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR || PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
				{
					return true;
				}
			}
			Hidden = false;
			DuringShowPanel = true;
			PSettings ps = null;
			// With bShowImmediately the stored Hidden flag is cleared before Load reads the
			// settings.
			if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref ps))
			{
				if (bShowImmediately)
				{
					ps.Hidden = false;
				}
			}
			// A failed Load clears DuringShowPanel so that later calls are not treated as repeats.
			if (!Load(true))
			{
				DuringShowPanel = false;
				return false;
			}
			Closing = false;
			SetDefaultLocationAndSize();
			TallaTorDockingManager.MDIParent.AddChild(this);
			if (AutoHide)
			{
				CreateAutoHidenBar();
			}
			if (ResourcesManager.IsObjectLayoutPersistent(ID) && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				TallaTorDockingManager.RemoveInvisiblePanelByID(ID);
			}
			// Tab sheets and virtual sheets stop after being added, without the first layout.
			if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET || PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
			{
				return true;
			}
			// SettingsLoaded must be true before DoFirstLayoutInit, which returns false without
			// it. NoAnimate is cleared afterwards, so it only affects this first show.
			SettingsLoaded = true;
			if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				DoFirstLayoutInit();
			}
			NoAnimate = false;
			DuringShowPanel = false;
			return true;
		}
		// Summary:
		//     Closes a floating panel (hide it, keep panel settings to easy restore).
		internal virtual void HidePanel()
		{
			// Hiding twice does nothing.
			if (Hidden)
			{
				return;
			}
			Visibility = Visibility.Hidden;
			if (Parent != null)
			{
				TallaTorDockingManager.MDIParent.RemoveChild(this);
			}
			Hidden = true;
			if (AutoHide)
			{
				TallaTorDockingManager.SelectedAutoHidenBar = null;
				DestroyAnimationTimer();
				DestroyAutoHidenBar();
			}
			TallaTorDockingManager.RemovePanel(this, false);
			// A persistent panel saves its settings and joins the invisible-panel registry, so
			// ShowPanel can find it by ID later. This save runs before FirstLayoutDone is cleared,
			// so the non-forced save is not skipped.
			if (ResourcesManager.IsObjectLayoutPersistent(ID) && PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				SaveSettings(false);
				TallaTorDockingManager.AddInvisiblePanel(this);
			}
			// Clearing FirstLayoutDone and SettingsLoaded makes the next ShowPanel run the full
			// load and first layout again.
			if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
			{
				CloseAllToolStrips();
				FirstLayoutDone = false;
			}
			SettingsLoaded = false;
		}
		internal virtual void CreateSettings()
		{
			if (DesignMode)
			{
				return;
			}
			// The lookup fills m_PanelSettings when a record with this ID exists. Only when none
			// exists and no settings object is held is a new record made.
			if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings))
			{
				if (PanelSettings == null)
				{
					PanelSettings = new PSettings();
					TallaTorDockingManager.MDIParent.Settings.AddPanelSetting(ref m_PanelSettings);
					// SaveSettings(true) fills the new record and marks it Loaded. Loaded is then
					// cleared, so DoFirstLayoutInit and DoFirstShow still apply PendingLocation
					// and PendingSize.
					SaveSettings(true);
					PanelSettings.Loaded = false;
					UpdateHistoricalVirtualToolStripsID();
				}
			}
		}
		internal void SaveMenuSettings()
		{
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.SaveMenuSettings();
			}
		}
		internal void SaveRibbonMenuSettings()
		{
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.SaveRibbonMenuSettings();
			}
		}
		/// <summary>
		/// Each side panel that exists writes its own toolbar settings.
		/// </summary>
		internal void SaveToolBarsSettings()
		{
			if (PanelSettings == null)
			{
				return;
			}
			if (m_LeftPanel != null)
			{
				m_LeftPanel.SaveToolBarsSettings();
			}
			if (m_RightPanel != null)
			{
				m_RightPanel.SaveToolBarsSettings();
			}
			if (m_CaptionPanel != null)
			{
				m_CaptionPanel.SaveToolBarsSettings();
			}
			if (m_BottomPanel != null)
			{
				m_BottomPanel.SaveToolBarsSettings();
			}
		}
		internal virtual void SaveSettings(bool bForced)
		{
			if (DesignMode)
			{
				return;
			}
			// Before the first layout only a forced save is written. Non-persistent panels, or a
			// panel without settings, are never saved.
			if (!FirstLayoutDone && !bForced)
			{
				return;
			}
			if (!ResourcesManager.IsObjectLayoutPersistent(ID) || PanelSettings == null)
			{
				return;
			}
			SaveToolBarsSettings();
			SaveRibbonMenuSettings();
			SaveMenuSettings();
			PanelSettings.CreatedByTallaTorSuite = CreatedByTallaTorSuite;
			PanelSettings.ID = ID;
			PanelSettings.PID = ParentTabSheetID;
			PanelSettings.PVID = ParentVirtualSheetID;
			PanelSettings.AH = AutoHide;
			PanelSettings.Dock = FlexDock;
			PanelSettings.PreviousFlexDock = PreviousFlexDock;
			PanelSettings.DWidthRatio = m_dDockedWidthRatio;
			PanelSettings.DHeightRatio = m_dDockedHeightRatio;
			PanelSettings.IDWidthRatio = m_dInitialDockedWidthRatio;
			PanelSettings.IDHeightRatio = m_dInitialDockedHeightRatio;
			PanelSettings.UDWidthRatio = m_dUndockedWidthRatio;
			PanelSettings.UDHeightRatio = m_dUndockedHeightRatio;
			PanelSettings.UDLocRatio = m_ptPanelLocation_UnDockedAtMDIFrameRatio;
			PanelSettings.DWidth_FullView = m_dDockedWidth_FullView;
			PanelSettings.DHeight_FullView = m_dDockedHeight_FullView;
			PanelSettings.UDWidth_FullView = m_dUndockedWidth_FullView;
			PanelSettings.UDHeight_FullView = m_dUndockedHeight_FullView;
			PanelSettings.PVS = PageOfVirtualSheet;
			PanelSettings.Style = PanelStyle;
			PanelSettings.Title = Title;
			PanelSettings.Hidden = Hidden;
			// Loaded marks the record as filled from a shown panel, which turns off the pending
			// location and size handling.
			PanelSettings.Loaded = true;
		}
		internal virtual bool LoadSettings(bool bCreated)
		{
			if (DesignMode)
			{
				return false;
			}
			// A panel not yet known to the manager is registered first. It counts as created by
			// the UI when the settings hold no entry for its ID.
			if (TallaTorDockingManager.GetPanelIndex(this) == -1)
			{
				bool bCreatedByUI = TallaTorDockingManager.MDIParent.Settings.GetPanelIndexByID(ID) == -1;
				TallaTorDockingManager.AddPanel(this, bCreatedByUI);
			}
			// With no stored record the panel's settings are created only when bCreated is true,
			// and false is returned either way.
			if (!TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(ID, ref m_PanelSettings))
			{
				if (bCreated)
				{
					CreateSettings();
				}
				return false;
			}
			if (PanelSettings == null)
			{
				return false;
			}
			CreatedByTallaTorSuite = PanelSettings.CreatedByTallaTorSuite;
			ParentTabSheetID = PanelSettings.PID;
			ParentVirtualSheetID = PanelSettings.PVID;
			m_dDockedWidthRatio = PanelSettings.DWidthRatio;
			m_dDockedHeightRatio = PanelSettings.DHeightRatio;
			m_dInitialDockedWidthRatio = PanelSettings.IDWidthRatio;
			m_dInitialDockedHeightRatio = PanelSettings.IDHeightRatio;
			m_dUndockedWidthRatio = PanelSettings.UDWidthRatio;
			m_dUndockedHeightRatio = PanelSettings.UDHeightRatio;
			m_dDockedWidth_FullView = PanelSettings.DWidth_FullView;
			m_dDockedHeight_FullView = PanelSettings.DHeight_FullView;
			m_dUndockedWidth_FullView = PanelSettings.UDWidth_FullView;
			m_dUndockedHeight_FullView = PanelSettings.UDHeight_FullView;
			PageOfVirtualSheet = PanelSettings.PVS;
			PanelStyle = PanelSettings.Style;
			m_ptPanelLocation_UnDockedAtMDIFrameRatio = PanelSettings.UDLocRatio;
			FlexDock = PanelSettings.Dock;
			// PreviousFlexDock is restored only for an undocked panel (NONE). A docked panel
			// resets it to NONE.
			if (FlexDock != FLEX_DOCKING_ALIGN.NONE)
			{
				PreviousFlexDock = FLEX_DOCKING_ALIGN.NONE;
			}
			else
			{
				PreviousFlexDock = PanelSettings.PreviousFlexDock;
			}
			AutoHide = PanelSettings.AH;
			Hidden = PanelSettings.Hidden;
			return true;
		}
	}
}
