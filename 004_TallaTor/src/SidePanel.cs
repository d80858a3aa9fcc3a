/*
 * A WPF panel that hosts docked FlexToolBar elements grouped into ordered rows (VirtualToolStrip
 * objects kept in m_lsVirtualToolStrips), each row docked on the same side as the panel's
 * FlexDock. Toolbars come in through InsertToolBar or AddToolBar, which first check the loaded
 * layout settings, then detach the toolbar from its previous container, place it in a row, add it
 * as a visual child and call Refresh to size the panel to Bounds. Visual-tree changes start
 * short-lived threads that only post Update or UpdateParent to the MDI parent's dispatcher at
 * Input priority, so the work itself runs later on the UI thread. In the designer those calls are
 * made directly, and m_rectBounds, recorded by Arrange and kept in step with Width and Height
 * changes, stands in for the measured bounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading;
namespace TallaTor
{
	/// <summary>
	/// Virtual members such as Update, ParentType, ParentID and the three-argument
	/// GetChildToolBarBoundsAtMDIFrame return fixed defaults here (false, MDIFRAME, -1 and
	/// Rect.Empty) and are open to override.
	/// </summary>
	internal class SidePanel : Panel
	{
		public SidePanel()
		{
			this.Background = new SolidColorBrush(Colors.Transparent);
		}

		static SidePanel()
		{
			// Makes the theme style keyed on the SidePanel type apply to this panel.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SidePanel),
			new FrameworkPropertyMetadata(typeof(SidePanel)));

			// Every Width or Height change on a SidePanel now reaches WidthChangedEvent or
			// HeightChangedEvent, which set m_bSizeChanged and, in the designer, copy the new size
			// into m_rectBounds.
			WidthProperty.OverrideMetadata(typeof(SidePanel),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
			HeightProperty.OverrideMetadata(typeof(SidePanel),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
		}

		/// <summary>
		/// Reads the designer attached property on each call and is hidden from designer
		/// serialization.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get { return DesignerProperties.GetIsInDesignMode(this); }
		}

		/// <summary>
		/// Adds each visible toolbar of the row that is not yet a child; hidden or collapsed
		/// toolbars are skipped. The toolbar is detached first because a WPF element can have only
		/// one parent, and Children.Add would fail while it still has one.
		/// </summary>
		protected void UpdateToolStrip(VirtualToolStrip toolstrip)
		{
			int nCount = toolstrip.GetToolBarsCount();
			for (int i = 0; i < nCount; i++)
			{
				FlexToolBar toolbar = toolstrip.GetToolBar(i);
				if (toolbar.Visibility == Visibility.Visible && !this.Children.Contains(toolbar))
				{
					TallaTorUtil.DisConnectFromParent(toolbar);
					this.Children.Add(toolbar);
				}
			}
		}

		/// <summary>
		/// Records the rectangle in m_rectBounds and clears m_bSizeChanged before the normal
		/// arrange. This hides UIElement.Arrange rather than overriding it, so only calls made
		/// through a SidePanel reference, such as the one in Refresh, do this bookkeeping.
		/// </summary>
		public void Arrange(Rect finalRect)
		{
			m_bSizeChanged = false;
			m_rectBounds = finalRect;
			base.Arrange(finalRect);
		}
		/// <summary>
		/// Rectangle the panel should fill, taken from TallaTorUtil.GetBounds except in the
		/// designer case handled inside.
		/// </summary>
		internal Rect Bounds
		{
			get
			{
				// In the designer, without a TallaTor parent, there is no frame to measure against,
				// so the last arranged rectangle is used instead.
				if (this.DesignMode && !TallaTorUtil.IsTallaTorClassType(this.Parent))
				{
					return m_rectBounds;
				}
				Rect rect = TallaTorUtil.GetBounds(this);
				return rect;
			}
		}
		/// <summary>
		/// Bounds in MDI frame coordinates, compared with the mouse position in HitTest(Point).
		/// </summary>
		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, this.DesignMode);
			}
		}
		/// <summary>
		/// Sizes and arranges the panel to Bounds. Nothing happens while the MDI parent is closing
		/// (outside the designer) or when Bounds is empty. Width and Height that were automatic
		/// (NaN) are set only for the arrange and then put back to NaN. Example: Width NaN and
		/// bounds 300 wide gives Width 300, the arrange, then Width NaN again. Restoring NaN fires
		/// WidthChangedEvent again, so m_bSizeChanged ends true in that case; when neither size was
		/// NaN it ends false, because Arrange clears it after the sets.
		/// </summary>
		internal virtual void Refresh()
		{
			if (!this.DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
				return;
			Rect rrcContainer = Bounds;
			if (rrcContainer.IsEmpty)
				return;
			bool bWidthNaN = Double.IsNaN(this.Width);
			bool bHeightNaN = Double.IsNaN(this.Height);
			this.InvalidateMeasure();
			this.Width = rrcContainer.Width;
			this.Height = rrcContainer.Height;
			this.Arrange(rrcContainer);
			if (bWidthNaN)
				this.Width = Double.NaN;
			if (bHeightNaN)
				this.Height = Double.NaN;
		}
		/// <summary>
		/// Base version does nothing and returns false. It runs on the dispatcher after child
		/// changes, when a child's size changes, and directly in the designer.
		/// </summary>
		internal virtual bool Update()
		{
			return false;
		}
		/// <summary>
		/// Walks the rows from last to first and refreshes only those whose Parent is this panel.
		/// Rows listed here but parented elsewhere, and null entries, are skipped. The result is
		/// always true.
		/// </summary>
		internal virtual bool UpdateParent()
		{
			int nCount = m_lsVirtualToolStrips.Count;
			for (int i = nCount - 1; i >= 0; i--)
			{
				VirtualToolStrip vts = m_lsVirtualToolStrips[i];
				if (vts != null)
				{
					if (vts.Parent == this)
					{
						vts.RefreshChildren();
					}
				}
			}
			return true;
		}
		/// <summary>
		/// True when obj lies in this panel's visual subtree or any row claims it through
		/// VirtualToolStrip.IsChild; null gives false.
		/// </summary>
		internal bool IsChild(DependencyObject obj)
		{
			if (obj == null)
				return false;
			if (this.IsAncestorOf(obj))
				return true;
			foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
			{
				if (vts.IsChild(obj))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Geometry hit tests never report this panel.
		/// </summary>
		protected override System.Windows.Media.GeometryHitTestResult HitTestCore(System.Windows.Media.GeometryHitTestParameters hitTestParameters)
		{
			return null;
		}
		//----------------------------------------------
		// PointHitTestResult
		//----------------------------------------------
		protected override System.Windows.Media.HitTestResult HitTestCore(System.Windows.Media.PointHitTestParameters hitTestParameters)
		{
			// Only in the designer does the panel itself report a hit, for points inside 0,0 to
			// Width,Height. At run time it returns null, so point hit tests ignore the panel's own
			// area.
			if (this.DesignMode)
			{
				Rect rrcBounds = new Rect(0, 0, this.Width, this.Height);
				if (rrcBounds.Contains(hitTestParameters.HitPoint))
				{
					return new PointHitTestResult(this, hitTestParameters.HitPoint);
				}
			}
			return null;
		}

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		internal virtual void ReorderZIndex(UIElement elementTop)
		{
		}

		/// <summary>
		/// Ordered rows of this panel; index-based lookups and the ID range queries below depend on
		/// this order. AddVirtualToolStrip admits only rows whose Dock equals m_nFlexDock, while
		/// InsertVirtualToolStrip does not check Dock.
		/// </summary>
		internal List<VirtualToolStrip> m_lsVirtualToolStrips = new List<VirtualToolStrip>();
		/// <summary>
		/// Assigning the same value is ignored. Changing it only stores the field; rows already in
		/// the list keep their own Dock.
		/// </summary>
		public virtual FLEX_DOCKING_ALIGN FlexDock
		{
			get
			{
				return m_nFlexDock;
			}
			set
			{
				if (m_nFlexDock == value)
					return;
				m_nFlexDock = value;
			}
		}
		/// <summary>
		/// Same field as FlexDock in this base class.
		/// </summary>
		public virtual FLEX_DOCKING_ALIGN FlexDockOfParent
		{
			get
			{
				return m_nFlexDock;
			}
		}

		/// <summary>
		/// Runs on the worker thread started in OnVisualParentChanged and only queues UpdateParent
		/// on the MDI parent's dispatcher at Input priority, so the real work happens on the UI
		/// thread after the current change completes.
		/// </summary>
		internal virtual void UpdateParentThreadProc()
		{
			Thread.BeginCriticalRegion();
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate { UpdateParent(this); }));
			Thread.EndCriticalRegion();
		}
		/// <summary>
		/// Target of the queued delegate; it forwards to the instance UpdateParent.
		/// </summary>
		internal static void UpdateParent(SidePanel panel)
		{
			panel.UpdateParent();
		}
		/// <summary>
		/// Attached to each FrameworkElement child in OnVisualChildrenChanged, so any child resize
		/// triggers Update.
		/// </summary>
		private void Item_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.Update();
		}
		/// <summary>
		/// In the designer UpdateParent runs at once. Otherwise the initial-measure pass flag is
		/// cleared and UpdateParent is deferred through a new thread and the dispatcher.
		/// </summary>
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			if (this.DesignMode)
			{
				this.UpdateParent();
				return;
			}
			TallaTorUtil.SetPassInitialMeasure(this, false);
			Thread thread = new Thread(new ThreadStart(UpdateParentThreadProc));
			thread.Start();
		}

		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);
			// Set on every child change, before the designer branch; nothing in this class clears
			// it.
			this.ForceUpdate = true;
			if (this.DesignMode)
			{
				this.Update();
				return;
			}
			if (visualAdded != null && visualAdded is FrameworkElement)
			{
				FrameworkElement item = visualAdded as FrameworkElement;
				// Handlers are only attached and detached outside the designer. Removing with a
				// new delegate works because delegates with the same target and method compare
				// equal.
				item.SizeChanged += new SizeChangedEventHandler(this.Item_SizeChanged);
			}
			if (visualRemoved != null && visualRemoved is FrameworkElement)
			{
				FrameworkElement item = visualRemoved as FrameworkElement;
				item.SizeChanged -= new SizeChangedEventHandler(this.Item_SizeChanged);
			}
			// Each child change starts its own thread, and each thread queues one Update on the
			// dispatcher.
			Thread thread = new Thread(new ThreadStart(UpdateThreadProc));
			thread.Start();
		}

		internal virtual void UpdateThreadProc()
		{
			Thread.BeginCriticalRegion();
			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate { Update(this); }));
			Thread.EndCriticalRegion();
		}
		internal static void Update(SidePanel panel)
		{
			panel.Update();
		}
		/// <summary>
		/// Children are copied and ordered with ListSorter, then tested from the end of the sorted
		/// array, so the last element in that order wins. Only the first FlexToolBar whose HitTest
		/// contains the mouse receives the double click; other children are skipped.
		/// </summary>
		internal void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
			UIElement[] uiList = new UIElement[Children.Count];
			Children.CopyTo(uiList, 0);
			Array.Sort(uiList, new ListSorter());
			for (int i = Children.Count - 1; i >= 0; i--)
			{
				UIElement item = uiList[i];
				if (item is FlexToolBar)
				{
					FlexToolBar toolbar = item as FlexToolBar;
					if (toolbar.HitTest(ptMousePosAtMDIFrame))
					{
						toolbar.OnMouseDoubleClick(e);
						return;
					}
				}
			}
		}

		/// <summary>
		/// False when the panel has no logical parent or its MDI-frame bounds are empty.
		/// </summary>
		public virtual bool HitTest(Point ptMousePosAtMDIFrame)
		{
			if (Parent == null)
				return false;
			Rect rectBounds = BoundsAtMDIFrame;
			if (rectBounds.IsEmpty)
				return false;
			return rectBounds.Contains(ptMousePosAtMDIFrame);
		}
		/// <summary>
		/// Requires TallaTorUtil.IsBoundsValid before reading the current mouse position.
		/// </summary>
		internal virtual bool HitTest()
		{
			if (!TallaTorUtil.IsBoundsValid(this))
				return false;

			Point p = TallaTorUtil.GetMousePosAtMDIFrame();
			return HitTest(p);
		}
		/// <summary>
		/// IDs of the rows after the first row with the given ID; an absent ID gives an empty list.
		/// Example: rows 5, 7, 9 and ID 7 give [9].
		/// </summary>
		internal List<long> GetVirtualToolStripIDsRightAfter(long lVirtualID)
		{
			List<long> lsIDs = new List<long>();
			bool bCanAdd = false;
			foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
			{
				if (vts.ID == lVirtualID)
				{
					bCanAdd = true;
				}
				else if (bCanAdd)
				{
					lsIDs.Add(vts.ID);
				}
			}
			return lsIDs;
		}
		/// <summary>
		/// IDs of the rows before the first match; an absent ID gives every ID. Example: rows 5, 7,
		/// 9 and ID 7 give [5].
		/// </summary>
		internal List<long> GetVirtualToolStripIDsRightBefore(long lVirtualID)
		{
			List<long> lsIDs = new List<long>();
			foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
			{
				if (vts.ID == lVirtualID)
				{
					break;
				}
				lsIDs.Add(vts.ID);
			}
			return lsIDs;
		}
		/// <summary>
		/// Index -1 yields every ID, below -1 or at or past the last index yields none. Example:
		/// rows 5, 7, 9 and index 0 give [7, 9].
		/// </summary>
		internal List<long> GetVirtualToolStripIDsRightAfterIndex(int nVirtualToolStripIndex)
		{
			List<long> lsIDs = new List<long>();
			if (nVirtualToolStripIndex < -1)
				return lsIDs;
			for (int i = nVirtualToolStripIndex + 1; i < m_lsVirtualToolStrips.Count; i++)
			{
				VirtualToolStrip vts = m_lsVirtualToolStrips[i];
				lsIDs.Add(vts.ID);
			}
			return lsIDs;
		}
		internal List<long> GetAllVirtualToolStripIDs()
		{
			List<long> lsIDs = new List<long>();
			foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
			{
				lsIDs.Add(vts.ID);
			}
			return lsIDs;
		}
		internal virtual TOOLBAR_PARENT_TYPE ParentType
		{
			get
			{
				return TOOLBAR_PARENT_TYPE.MDIFRAME;
			}
		}
		internal int VirtualToolStripsCount
		{
			get
			{
				return m_lsVirtualToolStrips.Count;
			}
		}

		/// <summary>
		/// Raised on every visual child change.
		/// </summary>
		bool m_bForceUpdate = false;
		internal bool ForceUpdate
		{
			get { return m_bForceUpdate; }
			set { m_bForceUpdate = value; }
		}
		/// <summary>
		/// Each row is taken out of the list before its RemoveAll runs, so during RemoveAll that
		/// row is no longer in m_lsVirtualToolStrips. Walking backwards keeps the indexes valid
		/// while removing.
		/// </summary>
		internal void RemoveAllAccessories()
		{
			int i;
			int nCount = m_lsVirtualToolStrips.Count;
			for (i = nCount - 1; i >= 0; i--)
			{
				VirtualToolStrip toolstrip = m_lsVirtualToolStrips[i];
				m_lsVirtualToolStrips.Remove(toolstrip);
				toolstrip.RemoveAll();
			}
		}

		/// <summary>
		/// Static metadata callback that forwards to the virtual instance method, so subclasses can
		/// react.
		/// </summary>
		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SidePanel))
				return;
			SidePanel side_panel = sender as SidePanel;
			side_panel.WidthChangedEvent();
		}
		protected virtual void WidthChangedEvent()
		{
			m_bSizeChanged = true;
			// Outside the designer, before the first Arrange, or when Width is automatic, only the
			// flag is set.
			if (!this.DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(this.Width))
				return;
			// Example: in the designer after Arrange(0,0,200,50), setting Width to 250 makes
			// m_rectBounds 0,0,250,50, which Bounds returns when there is no TallaTor parent.
			m_rectBounds.Width = this.Width;
		}
		/// <summary>
		/// True after any Width or Height change; cleared only by SidePanel.Arrange.
		/// </summary>
		protected bool m_bSizeChanged;
		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(sender is SidePanel))
				return;
			SidePanel side_panel = sender as SidePanel;
			side_panel.HeightChangedEvent();
		}
		/// <summary>
		/// Height counterpart of WidthChangedEvent, with the same guards.
		/// </summary>
		protected virtual void HeightChangedEvent()
		{
			m_bSizeChanged = true;
			if (!this.DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(this.Height))
				return;
			m_rectBounds.Height = this.Height;
		}
		/// <summary>
		/// Merges the IDs of rows whose OriginalParentID equals nParentID into the history list in
		/// place, keeping their relative order, and returns a copy as an array. Null gives null.
		/// Each ID is searched from a cursor onward; if found, the cursor moves there. If not, any
		/// earlier copy is removed, and the cursor steps back to stay on the same element. The ID
		/// is then placed just after the cursor. Example: history [1,2,3] and rows 2, 4 give 2
		/// found at index 1, then 4 inserted at 2, so [1,2,4,3]. With history [1,2] and row 5, the
		/// result is [1,5,2].
		/// </summary>
		internal long[] UpdateHistoricalVirtualToolStripsID(List<long> lsHistoricalVirtualToolStripsID, long nParentID)
		{
			if (lsHistoricalVirtualToolStripsID == null)
				return null;
			int nCurrentIndex = 0;
			foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
			{
				if (vts.OriginalParentID == nParentID)
				{
					long lID = vts.ID;

					int nCount = lsHistoricalVirtualToolStripsID.Count;
					bool bFound = false;
					for (int i = nCurrentIndex; i < nCount; i++)
					{
						long lIDInHistory = lsHistoricalVirtualToolStripsID[i];
						if (lID == lIDInHistory)
						{
							nCurrentIndex = i;
							bFound = true;
							break;
						}

					}
					if (!bFound)
					{
						if (lsHistoricalVirtualToolStripsID.Contains(lID))
						{
							lsHistoricalVirtualToolStripsID.Remove(lID);
							nCurrentIndex--;
						}
						nCurrentIndex++;
						if (nCurrentIndex >= lsHistoricalVirtualToolStripsID.Count)
						{
							lsHistoricalVirtualToolStripsID.Add(lID);
						}
						else
						{
							lsHistoricalVirtualToolStripsID.Insert(nCurrentIndex, lID);
						}
					}
				}
			}

			long[] lret = new long[lsHistoricalVirtualToolStripsID.Count];
			lsHistoricalVirtualToolStripsID.CopyTo(lret);
			return lret;
		}
		/// <summary>
		/// Null rows, rows docked elsewhere and duplicates are ignored silently. After appending,
		/// the history hook runs, then visible toolbars of the row are attached.
		/// </summary>
		internal void AddVirtualToolStrip(VirtualToolStrip virtualToolStrip)
		{
			if (virtualToolStrip == null || virtualToolStrip.Dock != m_nFlexDock)
				return;
			if (this.m_lsVirtualToolStrips.Contains(virtualToolStrip))
				return;
			m_lsVirtualToolStrips.Add(virtualToolStrip);
			virtualToolStrip.SetParent(this, m_nFlexDock);

			this.UpdateHistoricalVirtualToolStripsID();
			this.UpdateToolStrip(virtualToolStrip);
		}
		/// <summary>
		/// Out-of-range indexes are clamped: negative goes to the front, and count or more appends.
		/// Example: with 3 rows, index 7 appends. Unlike AddVirtualToolStrip, this neither checks
		/// Dock nor calls SetParent; callers here construct the row with this panel.
		/// </summary>
		internal void InsertVirtualToolStrip(int nIndex, VirtualToolStrip toolstrip)
		{
			if (m_lsVirtualToolStrips.Contains(toolstrip))
				return;
			if (nIndex < 0)
				nIndex = 0;
			if (nIndex >= m_lsVirtualToolStrips.Count)
			{
				m_lsVirtualToolStrips.Add(toolstrip);
			}
			else
			{
				m_lsVirtualToolStrips.Insert(nIndex, toolstrip);
			}

			this.UpdateHistoricalVirtualToolStripsID();
			this.UpdateToolStrip(toolstrip);
		}

		/// <summary>
		/// Empty hook called after every row is added or inserted.
		/// </summary>
		internal virtual void UpdateHistoricalVirtualToolStripsID()
		{ }

		/// <summary>
		/// Asks the row at the index when it is in range. It falls back to the three-argument
		/// overload when the index is out of range or the row returns an empty rectangle.
		/// </summary>
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex, int nToolBarIndex, bool bClipInvisibleArea)
		{
			VirtualToolStrip virtualToolStrip = null;
			if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
			{
				virtualToolStrip = m_lsVirtualToolStrips[nVirtualToolStripIndex];
			}

			if (virtualToolStrip == null)
				return GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nVirtualToolStripIndex);

			Rect rect = virtualToolStrip.GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nToolBarIndex, bClipInvisibleArea);

			if (rect.IsEmpty)
			{
				rect = GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, nVirtualToolStripIndex);
			}

			return rect;
		}

		/// <summary>
		/// Base fallback: no bounds known.
		/// </summary>
		internal virtual Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
		{
			return Rect.Empty;
		}

		internal void InsertToolBar(FlexToolBar toolbar, long lVirtualID, int nVirtualToolStripIndex, int nToolBarIndex)
		{
			// A toolbar before its first layout that has loaded saved settings is ignored.
			if (!toolbar.FirstLayoutDone)
			{
				TSSettings tss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref tss) && tss.Loaded)
				{
					return;
				}
			}

			// Before the MDI parent's first layout, the call is ignored when saved row settings
			// name a different parent ID, or when the toolbar's VirtualID is not the requested
			// one.
			if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
			{
				VTSSettings vtss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtss)
					&& vtss.Loaded
					&& vtss.PID != this.ParentID)
				{
					return;
				}
				if (toolbar.VirtualID != lVirtualID)
					return;
			}

			// Hidden or hibernant toolbars with loaded row settings are ignored.
			if (toolbar.Hidden || toolbar.Hibernant)
			{
				VTSSettings vtss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtss)
					&& vtss.Loaded)
				{
					return;
				}
			}

			VirtualToolStrip foundVTS = null;
			if (m_lsVirtualToolStrips.Count > 0)
			{
				// An ID of -1 selects the row by index. Otherwise the row is looked up by ID. A
				// toolbar already in that row is only attached here, when it is shown and not yet
				// a child (a toolbar restored or re-shown into its row).
				if (lVirtualID == -1)
				{
					if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
					{
						foundVTS = m_lsVirtualToolStrips[nVirtualToolStripIndex];
					}
				}
				else
				{
					foundVTS = m_lsVirtualToolStrips.Find(foundStrip => foundStrip.ID == lVirtualID);
				}

				if (foundVTS != null && foundVTS.FindToolBar(toolbar))
				{
					if (!toolbar.Hidden && !toolbar.Hibernant && !this.Children.Contains(toolbar))
					{
						TallaTorUtil.DisConnectFromParent(toolbar);
						this.Children.Add(toolbar);
						this.Refresh();
					}
					return;
				}
			}

			// Detaches the toolbar from its current container, chosen by ParentType; the MDI
			// parent handles any type other than panel or document.
			if (toolbar.Parent != null && toolbar.Parent != this)
			{
				switch (toolbar.ParentType)
				{
					case TOOLBAR_PARENT_TYPE.PANEL:
						{
							FlexPanel parent = toolbar.ParentContainer as FlexPanel;
							parent.RemoveToolBar(toolbar);
						} break;
					case TOOLBAR_PARENT_TYPE.DOCUMENT:
						{
							FlexDocument parent = toolbar.ParentContainer as FlexDocument;
							parent.RemoveToolBar(toolbar);
						} break;
					default:
						TallaTorDockingManager.MDIParent.RemoveToolBar(toolbar);
						break;
				}
			}

			toolbar.FlexDock = this.m_nFlexDock;

			// No matching row, including an empty list or an unknown ID, creates one with the
			// requested ID. Its settings are saved before it goes in at the requested index, which
			// InsertVirtualToolStrip clamps.
			if (foundVTS == null)
			{
				foundVTS = new VirtualToolStrip(this, lVirtualID, m_nFlexDock);
				foundVTS.OriginalParentID = this.ParentID;
				foundVTS.SaveSettings();
				InsertVirtualToolStrip(nVirtualToolStripIndex, foundVTS);
			}

			// -1 appends the toolbar to the row; any other value is a position within the row.
			if (nToolBarIndex == -1)
			{
				foundVTS.Add(toolbar);
			}
			else
			{
				foundVTS.Insert(nToolBarIndex, toolbar);
			}

			// Hidden or hibernant toolbars are recorded in a row but not added as children.
			if (toolbar.Hidden || toolbar.Hibernant)
			{
				return;
			}

			if (this.Children.Contains(toolbar))
				return;
			TallaTorUtil.DisConnectFromParent(toolbar);
			this.Children.Add(toolbar);
			this.Refresh();
		}
		/// <summary>
		/// Places the toolbar relative to an existing row. Unlike the ID-based overload, hidden or
		/// hibernant toolbars are always ignored, and the toolbar's VirtualID is not compared.
		/// </summary>
		internal void InsertToolBar(FlexToolBar toolbar, ToolBarInsertPos nInsertPos, VirtualToolStrip virtualToolStrip, int nToolBarIndex)
		{
			if (!toolbar.FirstLayoutDone)
			{
				TSSettings tss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref tss) && tss.Loaded)
				{
					return;
				}
			}

			if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
			{
				VTSSettings vtss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtss)
					&& vtss.Loaded
					&& vtss.PID != this.ParentID)
				{
					return;
				}
			}

			if (toolbar.Hidden || toolbar.Hibernant)
			{
				return;
			}

			if (toolbar.Parent != null && toolbar.Parent != this)
			{
				switch (toolbar.ParentType)
				{
					case TOOLBAR_PARENT_TYPE.PANEL:
						{
							FlexPanel parent = toolbar.ParentContainer as FlexPanel;
							parent.RemoveToolBar(toolbar);
						} break;
					case TOOLBAR_PARENT_TYPE.DOCUMENT:
						{
							FlexDocument parent = toolbar.ParentContainer as FlexDocument;
							parent.RemoveToolBar(toolbar);
						} break;
					default:
						TallaTorDockingManager.MDIParent.RemoveToolBar(toolbar);
						break;
				}
			}

			toolbar.FlexDock = this.m_nFlexDock;

			// INSERT_FRONT creates a new row just before the given one. If that row is
			// absent, IndexOf returns -1, which is clamped to the first position.
			if (nInsertPos == ToolBarInsertPos.INSERT_FRONT)
			{
				VirtualToolStrip foundVTS = new VirtualToolStrip(this, m_nFlexDock);
				int nIndex = m_lsVirtualToolStrips.IndexOf(virtualToolStrip);
				InsertVirtualToolStrip(nIndex, foundVTS);
				foundVTS.Add(toolbar);
				foundVTS.OriginalParentID = this.ParentID;
				foundVTS.SaveSettings();
			}
			else
			{
				// Any position other than INSERT_FRONT puts the toolbar into the given row, which
				// must then be non-null; -1 appends.
				if (nToolBarIndex == -1)
				{
					virtualToolStrip.Add(toolbar);
				}
				else
				{
					virtualToolStrip.Insert(nToolBarIndex, toolbar);
				}
			}

			if (this.Children.Contains(toolbar))
				return;
			TallaTorUtil.DisConnectFromParent(toolbar);
			this.Children.Add(toolbar);
			this.Refresh();
		}
		internal void AddToolBar(FlexToolBar toolbar, bool bShowImmediately)
		{
			// bShowImmediately skips the saved-settings check for toolbars before their first
			// layout.
			if (!toolbar.FirstLayoutDone && !bShowImmediately)
			{
				TSSettings tss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetToolBarSettingsByID(toolbar.ID, ref tss) && tss.Loaded)
				{
					return;
				}
			}

			if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
			{
				VTSSettings vtss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtss)
					&& vtss.Loaded
					&& vtss.PID != this.ParentID)
				{
					return;
				}
			}

			if (toolbar.Hidden || toolbar.Hibernant)
			{
				VTSSettings vtss = null;
				if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByToolBarID(toolbar.ID, ref vtss)
					&& vtss.Loaded)
				{
					return;
				}
			}

			if (toolbar.Parent != null && toolbar.Parent != this)
			{
				switch (toolbar.ParentType)
				{
					case TOOLBAR_PARENT_TYPE.PANEL:
						{
							FlexPanel parent = toolbar.ParentContainer as FlexPanel;
							parent.RemoveToolBar(toolbar);
						} break;
					case TOOLBAR_PARENT_TYPE.DOCUMENT:
						{
							FlexDocument parent = toolbar.ParentContainer as FlexDocument;
							parent.RemoveToolBar(toolbar);
						} break;
					default:
						TallaTorDockingManager.MDIParent.RemoveToolBar(toolbar);
						break;
				}
			}

			toolbar.FlexDock = this.m_nFlexDock;
			// The row is looked up by the toolbar's VirtualID across the whole docking manager.
			// When a row already exists, this method does not add the toolbar to it; it only
			// attaches the toolbar as a child below.
			VirtualToolStrip virtualToolStrip = TallaTorDockingManager.GetVirtualToolStripByID(toolbar.VirtualID);
			if (virtualToolStrip == null)
			{
				// The toolbar is put in the new row before AddVirtualToolStrip runs, so that call
				// can attach it through UpdateToolStrip. Settings are saved last.
				virtualToolStrip = new VirtualToolStrip(this, m_nFlexDock);
				virtualToolStrip.Add(toolbar);
				virtualToolStrip.OriginalParentID = this.ParentID;
				this.AddVirtualToolStrip(virtualToolStrip);
				virtualToolStrip.SaveSettings();
			}

			if (toolbar.Hidden || toolbar.Hibernant)
			{
				return;
			}

			if (this.Children.Contains(toolbar))
				return;
			TallaTorUtil.DisConnectFromParent(toolbar);
			this.Children.Add(toolbar);
			this.Refresh();
		}
		/// <summary>
		/// Compared with the saved row PID and stored as OriginalParentID; -1 in this base class.
		/// </summary>
		protected virtual long ParentID { get { return -1; } }
		/// <summary>
		/// Every row is asked to remove the bar, from last to first, which keeps the loop valid if
		/// a row leaves the list during Remove. The bar is then dropped from Children if present.
		/// </summary>
		internal void RemoveToolBar(FlexToolBar bar)
		{
			int nCount = m_lsVirtualToolStrips.Count;
			int i;
			for (i = nCount - 1; i >= 0; i--)
			{
				VirtualToolStrip toolstrip = m_lsVirtualToolStrips[i];
				toolstrip.Remove(bar, true);
			}

			if (!this.Children.Contains(bar))
				return;
			this.Children.Remove(bar);
		}
		/// <summary>
		/// Only drops the row from the list; its toolbars and this panel's children are untouched.
		/// </summary>
		internal void RemoveVirtualToolStrip(VirtualToolStrip virtualToolStrip)
		{
			m_lsVirtualToolStrips.Remove(virtualToolStrip);
		}
		/// <summary>
		/// Empties each row, then clears the list in one step.
		/// </summary>
		internal void RemoveAllToolBars()
		{
			int nCount = m_lsVirtualToolStrips.Count;
			int i;
			for (i = nCount - 1; i >= 0; i--)
			{
				VirtualToolStrip toolstrip = m_lsVirtualToolStrips[i];
				toolstrip.RemoveAll();
			}
			m_lsVirtualToolStrips.Clear();
		}
		internal bool FindToolBar(FlexToolBar bar)
		{
			int nCount = m_lsVirtualToolStrips.Count;
			int i;
			for (i = 0; i < nCount; i++)
			{
				VirtualToolStrip toolstrip = m_lsVirtualToolStrips[i];
				if (toolstrip.FindToolBar(bar))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns -1 when there are no rows; null or a too-large band gives the last row's ID.
		/// Example: IDs 10, 20, 30 give 20 for band 1 and 30 for band 5 or null. A negative band
		/// reaches the List indexer, which throws ArgumentOutOfRangeException.
		/// </summary>
		internal long GetVirtualToolStripID(int? nBand)
		{
			if (this.m_lsVirtualToolStrips.Count == 0)
				return -1;
			if (nBand == null || nBand.Value >= this.m_lsVirtualToolStrips.Count)
				return this.m_lsVirtualToolStrips[this.m_lsVirtualToolStrips.Count - 1].ID;

			return this.m_lsVirtualToolStrips[nBand.Value].ID;
		}

		/// <summary>
		/// Forwards to every row in list order.
		/// </summary>
		internal void StopAnimation()
		{
			int nCount = this.m_lsVirtualToolStrips.Count;
			int i;
			for (i = 0; i < nCount; i++)
			{
				VirtualToolStrip item = this.m_lsVirtualToolStrips[i];
				item.StopAnimation();
			}
		}

		/// <summary>
		/// Until FlexDock is set, AddVirtualToolStrip accepts only rows whose Dock is UNDEFINED.
		/// </summary>
		private FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
		/// <summary>
		/// Empty until the first SidePanel.Arrange; the Width and Height handlers leave it alone
		/// while it is empty.
		/// </summary>
		private Rect m_rectBounds = Rect.Empty;
	}
}
