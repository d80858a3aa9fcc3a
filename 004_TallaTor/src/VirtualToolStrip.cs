using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor
{
	/// <summary>
	/// A band (row or column) of toolbars on one side of a SidePanel. It is not an element: the
	/// toolbars are children of the SidePanel, and the strip only keeps their order, places them
	/// inside the bounds the SidePanel gives it, scrolls them when they do not fit and moves with
	/// the side-panel animations. VTSSettings holds what is saved of it.
	/// </summary>
	internal class VirtualToolStrip
	{
		#region declarations
		private static long m_nNextID = 1;

		private long m_nID = -1;
		private long m_nOriginalParentID = -1;
		private SidePanel m_Parent = null;
		private FLEX_DOCKING_ALIGN m_nDock = FLEX_DOCKING_ALIGN.UNDEFINED;
		private List<FlexToolBar> m_lsToolBars = new List<FlexToolBar>();

		private Rect m_rectBounds = Rect.Empty;
		private double m_dWidth = 0;
		private double m_dHeight = 0;
		private bool m_bSizeChanged = false;

		// scrolling
		private double m_dScrollOffset = 0;
		private ToolBarScrollBar m_TopLeftScrollBar = null;
		private ToolBarScrollBar m_BottomRightScrollBar = null;

		// translation (full view slide of the whole strip)
		private int m_nTranslate = 0;
		private int m_nMaxTranslateSteps = 0;
		private int m_nCurrentTranslateStep = 0;
		private double m_dTranslateStartAtMDIFrame = double.NaN;
		private double m_dTranslateEndAtMDIFrame = double.NaN;
		#endregion

		#region ctor
		public VirtualToolStrip(SidePanel parent, FLEX_DOCKING_ALIGN nDock)
			: this(parent, -1, nDock)
		{
		}

		/// <summary>
		/// An ID of -1 gives the strip a new ID; any other ID takes over the saved settings of
		/// that strip (scroll offset and original parent).
		/// </summary>
		public VirtualToolStrip(SidePanel parent, long nID, FLEX_DOCKING_ALIGN nDock)
		{
			m_Parent = parent;
			m_nDock = nDock;

			ID = (nID == -1) ? GetNextID() : nID;

			TallaTorDockingManager.AddVirtualToolStrip(this);
		}

		/// <summary>
		/// The next ID above every strip ID in use or saved. 0 is never given, since the
		/// docking manager's ID lookups read 0 as "not found".
		/// </summary>
		private static long GetNextID()
		{
			FlexUISettings settings = TallaTorDockingManager.Settings;
			if (settings != null)
			{
				foreach (VTSSettings vtss in settings.VTSSettings)
				{
					if (vtss != null && vtss.ID >= m_nNextID)
						m_nNextID = vtss.ID + 1;
				}
			}

			while (TallaTorDockingManager.GetVirtualToolStripByID(m_nNextID) != null)
				m_nNextID++;

			return m_nNextID++;
		}
		#endregion

		#region properties
		internal long ID
		{
			get { return m_nID; }
			set
			{
				if (m_nID == value)
					return;

				m_nID = value;

				if (m_nID >= m_nNextID)
					m_nNextID = m_nID + 1;

				// A strip recreated under a saved ID takes over what was saved for it.
				VTSSettings settings = GetSettings();
				if (settings != null)
				{
					m_dScrollOffset = settings.Offset;
					m_nOriginalParentID = settings.PID;
				}
			}
		}

		/// <summary>
		/// ID of the panel or document the strip was created for; -1 for the MDI frame.
		/// </summary>
		internal long OriginalParentID
		{
			get { return m_nOriginalParentID; }
			set { m_nOriginalParentID = value; }
		}

		internal FLEX_DOCKING_ALIGN Dock
		{
			get { return m_nDock; }
		}

		internal SidePanel Parent
		{
			get { return m_Parent; }
		}

		internal TOOLBAR_PARENT_TYPE ParentType
		{
			get
			{
				if (m_Parent != null)
					return m_Parent.ParentType;

				return TallaTorDockingManager.GetPreviousParentTypeByVirtualToolStripID(m_nID);
			}
		}

		/// <summary>
		/// The FlexPanel or FlexDocument whose side panel holds the strip, or the MDI frame.
		/// </summary>
		internal DependencyObject ParentContainer
		{
			get
			{
				if (m_Parent != null)
				{
					if (m_Parent.ParentType == TOOLBAR_PARENT_TYPE.MDIFRAME)
						return TallaTorDockingManager.MDIParent.MDIFrame;

					if (m_Parent.Parent != null)
						return m_Parent.Parent;
				}

				long nParentID = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(m_nID);
				if (nParentID == -1)
					nParentID = m_nOriginalParentID;
				if (nParentID == -1)
					return TallaTorDockingManager.MDIParent.MDIFrame;

				FlexPanel panel = TallaTorDockingManager.GetPanelByID(nParentID);
				if (panel != null)
					return panel;

				return TallaTorDockingManager.GetDocumentByID(nParentID);
			}
		}

		internal bool IsParentContainerHiden
		{
			get
			{
				if (m_Parent == null)
					return true;

				return TallaTorUtil.IsSidePanelHiden(m_Parent);
			}
		}

		private bool IsHorizontal
		{
			get { return !(m_nDock == FLEX_DOCKING_ALIGN.LEFT || m_nDock == FLEX_DOCKING_ALIGN.RIGHT); }
		}

		/// <summary>
		/// Bounds in the coordinates of the parent side panel. Setting them lays the toolbars out.
		/// </summary>
		internal Rect Bounds
		{
			get { return m_rectBounds; }
			set
			{
				m_rectBounds = value;
				if (!m_rectBounds.IsEmpty)
				{
					m_dWidth = m_rectBounds.Width;
					m_dHeight = m_rectBounds.Height;
				}

				ReLayoutToolBars(false);
			}
		}

		internal Rect BoundsAtMDIFrame
		{
			get
			{
				if (m_Parent == null || m_rectBounds.IsEmpty)
					return Rect.Empty;

				Rect rectParent = m_Parent.BoundsAtMDIFrame;
				if (rectParent.IsEmpty)
					return Rect.Empty;

				return new Rect(rectParent.Left + m_rectBounds.Left, rectParent.Top + m_rectBounds.Top,
					m_rectBounds.Width, m_rectBounds.Height);
			}
		}

		internal double Width
		{
			get { return m_dWidth; }
			set { m_dWidth = value; }
		}

		internal double Height
		{
			get { return m_dHeight; }
			set { m_dHeight = value; }
		}

		/// <summary>
		/// Set when a toolbar of the strip changed size or parent; the next layout asks the side
		/// panel to measure again.
		/// </summary>
		internal bool SizeChanged
		{
			get { return m_bSizeChanged; }
			set { m_bSizeChanged = value; }
		}

		/// <summary>
		/// How far the toolbars are scrolled back along the strip; it is kept within the scroll
		/// range when the strip is laid out.
		/// </summary>
		internal double ScrollOffset
		{
			get { return m_dScrollOffset; }
			set { m_dScrollOffset = value; }
		}

		internal ToolBarScrollBar TopLeftScrollBar
		{
			get
			{
				UpdateScrollBarTypes();
				return m_TopLeftScrollBar;
			}
		}

		internal ToolBarScrollBar BottomRightScrollBar
		{
			get
			{
				UpdateScrollBarTypes();
				return m_BottomRightScrollBar;
			}
		}

		internal bool IsTranslating
		{
			get
			{
				if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.IsInDesignMode() || !TallaTorDockingManager.Settings.FullView)
					return false;

				return m_nTranslate > 0;
			}
		}
		#endregion

		#region parent
		/// <summary>
		/// Moves the strip (not its toolbars' visual parent) to another side panel and dock side.
		/// </summary>
		internal void SetParent(SidePanel parent, FLEX_DOCKING_ALIGN nDock)
		{
			m_Parent = parent;

			if (m_nDock != nDock)
			{
				m_nDock = nDock;
				m_bSizeChanged = true;
			}
		}

		/// <summary>
		/// Gives the toolbars back to the container the strip was created for: they leave the
		/// side panel that borrowed them, and the strip goes back to the owner's side panel of
		/// the same dock side.
		/// </summary>
		internal void RestoreAllToolBars()
		{
			foreach (FlexToolBar toolbar in m_lsToolBars)
			{
				if (m_Parent != null && toolbar.Parent == m_Parent)
					m_Parent.Children.Remove(toolbar);
			}

			RemoveScrollBars();

			SidePanel original = GetSidePanelOf(m_nOriginalParentID);
			if (original != null)
				SetParent(original, m_nDock);
		}

		private SidePanel GetSidePanelOf(long nParentID)
		{
			if (nParentID == -1)
			{
				SyronixMDIWindow window = TallaTorDockingManager.MDIParent;
				switch (m_nDock)
				{
					case FLEX_DOCKING_ALIGN.BOTTOM: return window.BottomPanel;
					case FLEX_DOCKING_ALIGN.LEFT: return window.LeftPanel;
					case FLEX_DOCKING_ALIGN.RIGHT: return window.RightPanel;
					default: return window.CaptionPanel;
				}
			}

			FlexPanel panel = TallaTorDockingManager.GetPanelByID(nParentID);
			if (panel != null)
			{
				switch (m_nDock)
				{
					case FLEX_DOCKING_ALIGN.BOTTOM: return panel.BottomPanel;
					case FLEX_DOCKING_ALIGN.LEFT: return panel.LeftPanel;
					case FLEX_DOCKING_ALIGN.RIGHT: return panel.RightPanel;
					default: return panel.CaptionPanel;
				}
			}

			FlexDocument document = TallaTorDockingManager.GetDocumentByID(nParentID);
			if (document != null)
			{
				switch (m_nDock)
				{
					case FLEX_DOCKING_ALIGN.BOTTOM: return document.BottomPanel;
					case FLEX_DOCKING_ALIGN.LEFT: return document.LeftPanel;
					case FLEX_DOCKING_ALIGN.RIGHT: return document.RightPanel;
					default: return document.CaptionPanel;
				}
			}

			return null;
		}
		#endregion

		#region toolbars
		internal int GetToolBarsCount()
		{
			return m_lsToolBars.Count;
		}

		internal FlexToolBar GetToolBar(int nIndex)
		{
			if (nIndex < 0 || nIndex >= m_lsToolBars.Count)
				return null;

			return m_lsToolBars[nIndex];
		}

		internal List<long> GetAllToolBars()
		{
			List<long> lsIDs = new List<long>();
			foreach (FlexToolBar toolbar in m_lsToolBars)
				lsIDs.Add(toolbar.ID);

			return lsIDs;
		}

		internal bool FindToolBar(FlexToolBar toolbar)
		{
			return m_lsToolBars.Contains(toolbar);
		}

		internal bool IsChild(DependencyObject obj)
		{
			if (obj == null)
				return false;

			foreach (FlexToolBar toolbar in m_lsToolBars)
			{
				if (toolbar == obj || toolbar.IsAncestorOf(obj))
					return true;
			}

			return (m_TopLeftScrollBar != null && m_TopLeftScrollBar == obj)
				|| (m_BottomRightScrollBar != null && m_BottomRightScrollBar == obj);
		}

		internal void Add(FlexToolBar toolbar)
		{
			Insert(m_lsToolBars.Count, toolbar);
		}

		/// <summary>
		/// Puts the toolbar at nIndex (clamped to the strip; -1 means last). A toolbar already in
		/// the strip is moved. The toolbar's strip ID is set, which takes it out of any other
		/// strip, and the strip's toolbar history is updated.
		/// </summary>
		internal void Insert(int nIndex, FlexToolBar toolbar)
		{
			if (toolbar == null)
				return;

			m_lsToolBars.Remove(toolbar);

			if (nIndex < 0 || nIndex > m_lsToolBars.Count)
				nIndex = m_lsToolBars.Count;

			m_lsToolBars.Insert(nIndex, toolbar);

			toolbar.VirtualID = m_nID;

			m_bSizeChanged = true;

			UpdateHistoricalToolBarsID();
		}

		/// <summary>
		/// Takes the toolbar out of the strip. With bRemoveHistory the toolbar leaves the strip
		/// for good: its ID is dropped from the history, and a strip left with neither toolbars
		/// nor history is discarded. Without it (a toolbar being closed or hidden) the history
		/// keeps its place so it can come back there.
		/// </summary>
		internal void Remove(FlexToolBar toolbar, bool bRemoveHistory)
		{
			if (!m_lsToolBars.Remove(toolbar))
				return;

			m_bSizeChanged = true;

			if (!bRemoveHistory)
				return;

			VTSSettings settings = GetSettings();
			if (settings != null)
				settings.RemoveHistoricalToolBarID(toolbar.ID);

			if (m_lsToolBars.Count == 0 && (settings == null || settings.HistoricalToolBarsID.Length == 0))
			{
				RemoveScrollBars();

				if (m_Parent != null)
					m_Parent.RemoveVirtualToolStrip(this);

				TallaTorDockingManager.RemoveVirtualToolStrip(this);

				if (settings != null)
					TallaTorDockingManager.MDIParent.Settings.RemoveVirtualToolStripSettingByID(m_nID);
			}
		}

		/// <summary>
		/// Empties the strip: the toolbars leave it and its side panel, and the strip is no longer
		/// known to the docking manager. Saved settings are kept, so the strip can be rebuilt
		/// under the same ID.
		/// </summary>
		internal void RemoveAll()
		{
			StopAnimation();

			foreach (FlexToolBar toolbar in m_lsToolBars)
			{
				if (m_Parent != null && toolbar.Parent == m_Parent)
					m_Parent.Children.Remove(toolbar);
			}

			m_lsToolBars.Clear();

			RemoveScrollBars();

			TallaTorDockingManager.RemoveVirtualToolStrip(this);

			m_Parent = null;
		}

		/// <summary>
		/// Toolbars that take room in the strip: shown, not hidden or hibernant.
		/// </summary>
		private List<FlexToolBar> GetShownToolBars()
		{
			List<FlexToolBar> lsToolBars = new List<FlexToolBar>();
			foreach (FlexToolBar toolbar in m_lsToolBars)
			{
				if (toolbar.Hidden || toolbar.Hibernant || toolbar.Visibility != Visibility.Visible)
					continue;

				lsToolBars.Add(toolbar);
			}

			return lsToolBars;
		}
		#endregion

		#region measure & layout
		/// <summary>
		/// The thickness of the strip across its side: the tallest toolbar of a top or bottom
		/// strip, the widest toolbar of a left or right one. 0 when no toolbar is shown.
		/// </summary>
		internal double MeasureHeight()
		{
			double dThickness = 0;
			foreach (FlexToolBar toolbar in GetShownToolBars())
			{
				Size size = toolbar.MeasureSize(false, m_nDock);
				if (size.IsEmpty)
					continue;

				dThickness = Math.Max(dThickness, IsHorizontal ? size.Height : size.Width);
			}

			return dThickness;
		}

		private double GetLength(Size size)
		{
			return IsHorizontal ? size.Width : size.Height;
		}

		/// <summary>
		/// Places the toolbars one after another from the start of the strip, shifted back by
		/// ScrollOffset. When they are longer than the strip, a scroll button is shown at each end
		/// and the offset is kept within range. Toolbars being animated keep their place.
		/// </summary>
		internal void ReLayoutToolBars(bool bRefresh)
		{
			if (m_Parent == null || m_rectBounds.IsEmpty)
				return;

			if (m_bSizeChanged)
			{
				m_bSizeChanged = false;
				m_Parent.InvalidateMeasure();
			}

			List<FlexToolBar> lsToolBars = GetShownToolBars();

			double dTotal = 0;
			foreach (FlexToolBar toolbar in lsToolBars)
				dTotal += GetLength(toolbar.MeasureSize(false, m_nDock));

			double dLength = IsHorizontal ? m_rectBounds.Width : m_rectBounds.Height;
			double dThickness = SystemInformation.ToolBarScrolBarThickness;

			Rect rectVisible = m_rectBounds;
			if (dTotal > dLength && dLength > dThickness * 2)
			{
				UpdateScrollBarTypes();
				ShowScrollBar(m_TopLeftScrollBar);
				ShowScrollBar(m_BottomRightScrollBar);

				if (IsHorizontal)
				{
					m_TopLeftScrollBar.SetBounds(new Rect(m_rectBounds.Left, m_rectBounds.Top, dThickness, m_rectBounds.Height));
					m_BottomRightScrollBar.SetBounds(new Rect(m_rectBounds.Right - dThickness, m_rectBounds.Top, dThickness, m_rectBounds.Height));
					rectVisible = new Rect(m_rectBounds.Left + dThickness, m_rectBounds.Top, dLength - dThickness * 2, m_rectBounds.Height);
				}
				else
				{
					m_TopLeftScrollBar.SetBounds(new Rect(m_rectBounds.Left, m_rectBounds.Top, m_rectBounds.Width, dThickness));
					m_BottomRightScrollBar.SetBounds(new Rect(m_rectBounds.Left, m_rectBounds.Bottom - dThickness, m_rectBounds.Width, dThickness));
					rectVisible = new Rect(m_rectBounds.Left, m_rectBounds.Top + dThickness, m_rectBounds.Width, dLength - dThickness * 2);
				}

				double dVisibleLength = IsHorizontal ? rectVisible.Width : rectVisible.Height;
				m_dScrollOffset = Math.Max(0, Math.Min(m_dScrollOffset, dTotal - dVisibleLength));
			}
			else
			{
				RemoveScrollBars();
				m_dScrollOffset = 0;
			}

			double dPos = (IsHorizontal ? rectVisible.Left : rectVisible.Top) - m_dScrollOffset;
			foreach (FlexToolBar toolbar in lsToolBars)
			{
				Size size = toolbar.MeasureSize(false, m_nDock);

				if (toolbar.Parent == m_Parent && !toolbar.IsAnimating)
				{
					Rect rect = IsHorizontal
						? new Rect(dPos, m_rectBounds.Top, size.Width, size.Height)
						: new Rect(m_rectBounds.Left, dPos, size.Width, size.Height);

					toolbar.SetBounds(rect);

					// The part scrolled out of the strip (or under a scroll button) is clipped,
					// in toolbar coordinates; Empty when the whole toolbar is shown.
					double dLengthOfBar = GetLength(size);
					double dFrom = Math.Max(IsHorizontal ? rectVisible.Left : rectVisible.Top, dPos) - dPos;
					double dTo = Math.Min(IsHorizontal ? rectVisible.Right : rectVisible.Bottom, dPos + dLengthOfBar) - dPos;
					if (double.IsNaN(dFrom) || double.IsNaN(dTo) || (dFrom <= 0 && dTo >= dLengthOfBar))
						toolbar.VisibleArea = Rect.Empty;
					else if (dTo <= dFrom)
						toolbar.VisibleArea = new Rect(0, 0, 0, 0);
					else
						toolbar.VisibleArea = IsHorizontal
							? new Rect(dFrom, 0, dTo - dFrom, size.Height)
							: new Rect(0, dFrom, size.Width, dTo - dFrom);

					if (bRefresh)
						toolbar.Refresh();
				}

				dPos += GetLength(size);
			}
		}

		internal void Refresh()
		{
			ReLayoutToolBars(false);
		}

		internal void RefreshChildren()
		{
			ReLayoutToolBars(true);
		}
		#endregion

		#region child bounds
		/// <summary>
		/// Where toolbar sits, in MDI frame coordinates, when the strip holds the toolbars of
		/// lsOrder in that order.
		/// </summary>
		private Rect GetChildToolBarBoundsAtMDIFrame(List<FlexToolBar> lsOrder, FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock)
		{
			Rect rectStrip = BoundsAtMDIFrame;
			if (rectStrip.IsEmpty || toolbar == null)
				return Rect.Empty;

			bool bHorizontal = !(nDock == FLEX_DOCKING_ALIGN.LEFT || nDock == FLEX_DOCKING_ALIGN.RIGHT);

			double dStart = bHorizontal ? rectStrip.Left : rectStrip.Top;
			if (m_TopLeftScrollBar != null && m_TopLeftScrollBar.Parent != null)
				dStart += SystemInformation.ToolBarScrolBarThickness;

			double dPos = dStart - m_dScrollOffset;
			foreach (FlexToolBar item in lsOrder)
			{
				Size size = item.MeasureSize(false, nDock);
				if (item == toolbar)
				{
					return bHorizontal
						? new Rect(dPos, rectStrip.Top, size.Width, size.Height)
						: new Rect(rectStrip.Left, dPos, size.Width, size.Height);
				}

				dPos += bHorizontal ? size.Width : size.Height;
			}

			return Rect.Empty;
		}

		/// <summary>
		/// The toolbar's place in the strip as it is laid out now.
		/// </summary>
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar)
		{
			return GetChildToolBarBoundsAtMDIFrame(GetShownToolBars(), toolbar, m_nDock);
		}

		/// <summary>
		/// The toolbar's place once excludedToolBar has left the strip.
		/// </summary>
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, FlexToolBar excludedToolBar)
		{
			List<FlexToolBar> lsOrder = GetShownToolBars();
			lsOrder.Remove(excludedToolBar);

			return GetChildToolBarBoundsAtMDIFrame(lsOrder, toolbar, nDock);
		}

		/// <summary>
		/// The toolbar's place once insertedToolBar has been put in at nIndex (an index among all
		/// the strip's toolbars; -1 means last).
		/// </summary>
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, FlexToolBar insertedToolBar, int nIndex)
		{
			List<FlexToolBar> lsOrder = GetShownToolBars();
			lsOrder.Remove(insertedToolBar);

			if (insertedToolBar != null)
			{
				// nIndex counts all the strip's toolbars; only the shown ones before it matter.
				int nShownIndex = 0;
				for (int i = 0; i < m_lsToolBars.Count && (nIndex < 0 || i < nIndex); i++)
				{
					if (lsOrder.Contains(m_lsToolBars[i]))
						nShownIndex++;
				}
				lsOrder.Insert(nShownIndex, insertedToolBar);
			}

			return GetChildToolBarBoundsAtMDIFrame(lsOrder, toolbar, nDock);
		}

		/// <summary>
		/// Where the toolbar would go if it were put in at nToolBarIndex (-1 means last). With
		/// bClipInvisibleArea the result is cut to the strip's bounds, and it is empty when
		/// nothing of it would be visible.
		/// </summary>
		internal Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nToolBarIndex, bool bClipInvisibleArea)
		{
			Rect rect = GetChildToolBarBoundsAtMDIFrame(toolbar, nDock, toolbar, nToolBarIndex);

			if (bClipInvisibleArea && !rect.IsEmpty)
				rect.Intersect(BoundsAtMDIFrame);

			return rect;
		}

		/// <summary>
		/// The distance the area has to move along the strip to lie inside it (0 when it already
		/// does); for example, strip right 800 and area right 850 give -50.
		/// </summary>
		private double GetShiftToMakeSureVisible(Rect rectArea)
		{
			Rect rectStrip = BoundsAtMDIFrame;
			if (rectStrip.IsEmpty || rectArea.IsEmpty)
				return 0;

			double dShift = 0;
			if (IsHorizontal)
			{
				if (rectArea.Right > rectStrip.Right)
					dShift = rectStrip.Right - rectArea.Right;
				else if (rectArea.Left < rectStrip.Left)
					dShift = rectStrip.Left - rectArea.Left;
			}
			else
			{
				if (rectArea.Bottom > rectStrip.Bottom)
					dShift = rectStrip.Bottom - rectArea.Bottom;
				else if (rectArea.Top < rectStrip.Top)
					dShift = rectStrip.Top - rectArea.Top;
			}

			return dShift;
		}

		/// <summary>
		/// Returns the area moved inside the strip; the strip itself is not changed.
		/// </summary>
		internal Rect MakeSureAreaVisibleInsideVirtualToolStrip(Rect rectArea)
		{
			double dShift = GetShiftToMakeSureVisible(rectArea);
			if (IsHorizontal)
				rectArea.X += dShift;
			else
				rectArea.Y += dShift;

			return rectArea;
		}

		/// <summary>
		/// Moves the area inside the strip and scrolls the strip the same way, so the toolbars
		/// end up where the area now is. Returns the distance moved.
		/// </summary>
		internal double ShiftAreaToMakeSureVisibleInsideVirtualToolStrip(ref Rect rectArea)
		{
			double dShift = GetShiftToMakeSureVisible(rectArea);
			if (dShift == 0)
				return 0;

			if (IsHorizontal)
				rectArea.X += dShift;
			else
				rectArea.Y += dShift;

			m_dScrollOffset -= dShift;

			return dShift;
		}
		#endregion

		#region hit test
		internal bool HitTest(Point ptMousePosAtMDIFrame)
		{
			Rect rect = BoundsAtMDIFrame;
			if (rect.IsEmpty)
				return false;

			return rect.Contains(ptMousePosAtMDIFrame);
		}

		internal bool HitTestScrollBar(Point ptMousePosAtMDIFrame)
		{
			if (m_TopLeftScrollBar != null && m_TopLeftScrollBar.Parent != null && m_TopLeftScrollBar.HitTest(ptMousePosAtMDIFrame))
				return true;

			return m_BottomRightScrollBar != null && m_BottomRightScrollBar.Parent != null && m_BottomRightScrollBar.HitTest(ptMousePosAtMDIFrame);
		}

		/// <summary>
		/// When the point is on the strip, gives the index a dropped toolbar would take: before
		/// the first shown toolbar whose middle lies beyond the point, else last.
		/// </summary>
		internal bool GetToolBarInsertPosition(Point ptMousePosAtMDIFrame, ref int nHitToolBarIndex)
		{
			if (!HitTest(ptMousePosAtMDIFrame))
				return false;

			double dMouse = IsHorizontal ? ptMousePosAtMDIFrame.X : ptMousePosAtMDIFrame.Y;

			List<FlexToolBar> lsToolBars = GetShownToolBars();
			for (int i = 0; i < lsToolBars.Count; i++)
			{
				Rect rect = GetChildToolBarBoundsAtMDIFrame(lsToolBars, lsToolBars[i], m_nDock);
				if (rect.IsEmpty)
					continue;

				double dMiddle = IsHorizontal ? rect.Left + rect.Width / 2 : rect.Top + rect.Height / 2;
				if (dMouse < dMiddle)
				{
					nHitToolBarIndex = m_lsToolBars.IndexOf(lsToolBars[i]);
					return true;
				}
			}

			nHitToolBarIndex = m_lsToolBars.Count;
			return true;
		}
		#endregion

		#region scroll bars
		/// <summary>
		/// Creates the scroll buttons, or recreates them when the dock side changed orientation.
		/// </summary>
		private void UpdateScrollBarTypes()
		{
			TOOLBARSCROLLBAR_TYPE nTopLeft = IsHorizontal ? TOOLBARSCROLLBAR_TYPE.LEFT : TOOLBARSCROLLBAR_TYPE.UP;
			TOOLBARSCROLLBAR_TYPE nBottomRight = IsHorizontal ? TOOLBARSCROLLBAR_TYPE.RIGHT : TOOLBARSCROLLBAR_TYPE.DOWN;

			if (m_TopLeftScrollBar != null && m_TopLeftScrollBar.Type == nTopLeft)
				return;

			RemoveScrollBars();

			if (m_TopLeftScrollBar != null)
				m_TopLeftScrollBar.Click -= new ClickEventhandler(TopLeftScrollBar_Click);
			if (m_BottomRightScrollBar != null)
				m_BottomRightScrollBar.Click -= new ClickEventhandler(BottomRightScrollBar_Click);

			m_TopLeftScrollBar = new ToolBarScrollBar(nTopLeft);
			m_BottomRightScrollBar = new ToolBarScrollBar(nBottomRight);

			m_TopLeftScrollBar.Click += new ClickEventhandler(TopLeftScrollBar_Click);
			m_BottomRightScrollBar.Click += new ClickEventhandler(BottomRightScrollBar_Click);
		}

		private void ShowScrollBar(ToolBarScrollBar scrollBar)
		{
			if (scrollBar.Parent != m_Parent)
			{
				TallaTorUtil.DisConnectFromParent(scrollBar);
				m_Parent.Children.Add(scrollBar);
			}

			// The buttons stay above the toolbars they cover.
			TallaTorUtil.SetChildZIndex(scrollBar, m_Parent.Children.Count + 1);
		}

		private void RemoveScrollBars()
		{
			if (m_TopLeftScrollBar != null && m_TopLeftScrollBar.Parent != null)
				TallaTorUtil.DisConnectFromParent(m_TopLeftScrollBar);

			if (m_BottomRightScrollBar != null && m_BottomRightScrollBar.Parent != null)
				TallaTorUtil.DisConnectFromParent(m_BottomRightScrollBar);
		}

		private double ScrollStep
		{
			get { return SystemInformation.ToolBarScrolBarThickness * 3; }
		}

		private void TopLeftScrollBar_Click(object sender, EventArgs e)
		{
			m_dScrollOffset -= ScrollStep;
			ReLayoutToolBars(true);
		}

		private void BottomRightScrollBar_Click(object sender, EventArgs e)
		{
			m_dScrollOffset += ScrollStep;
			ReLayoutToolBars(true);
		}
		#endregion

		#region translation
		internal void BeginTranslation(int nMaxTranslateSteps)
		{
			// Steps accumulate, so a second translation begun during the first lengthens the run.
			m_nMaxTranslateSteps += nMaxTranslateSteps;
			m_nTranslate++;
		}

		private double CurrentPosAtMDIFrame
		{
			get
			{
				Rect rect = BoundsAtMDIFrame;
				if (rect.IsEmpty)
					return double.NaN;

				return IsHorizontal ? rect.Top : rect.Left;
			}
		}

		/// <summary>
		/// Sets or extends the slide across the strip's side: a top or left strip moves down or
		/// right when the space before it expands, a bottom or right strip the other way.
		/// </summary>
		internal void TranslateStrip(double dTranslation, bool bExpand)
		{
			if (!TallaTorDockingManager.Settings.FullView)
				return;

			double dSign = (m_nDock == FLEX_DOCKING_ALIGN.BOTTOM || m_nDock == FLEX_DOCKING_ALIGN.RIGHT) ? -1 : 1;
			if (!bExpand)
				dSign = -dSign;

			if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
			{
				m_dTranslateStartAtMDIFrame = CurrentPosAtMDIFrame;
				m_dTranslateEndAtMDIFrame = m_dTranslateStartAtMDIFrame + dSign * dTranslation;
			}
			else
			{
				m_dTranslateEndAtMDIFrame += dSign * dTranslation;
			}
		}

		/// <summary>
		/// Moves the start and end of a running slide without moving the strip now.
		/// </summary>
		internal void ShiftVirtualToolStrip(double dTranslation, bool bExpand)
		{
			if (!TallaTorDockingManager.Settings.FullView)
				return;

			if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
				return;

			double dSign = (m_nDock == FLEX_DOCKING_ALIGN.BOTTOM || m_nDock == FLEX_DOCKING_ALIGN.RIGHT) ? -1 : 1;
			if (!bExpand)
				dSign = -dSign;

			m_dTranslateStartAtMDIFrame += dSign * dTranslation;
			m_dTranslateEndAtMDIFrame += dSign * dTranslation;
		}

		/// <summary>
		/// Keeps the strip where it is for the coming slide.
		/// </summary>
		internal void SaveCurrentInfo()
		{
			if (!double.IsNaN(m_dTranslateStartAtMDIFrame) && !double.IsNaN(m_dTranslateEndAtMDIFrame))
				return;

			m_dTranslateStartAtMDIFrame = CurrentPosAtMDIFrame;
			m_dTranslateEndAtMDIFrame = m_dTranslateStartAtMDIFrame;
		}

		internal void AnimatedVirtualToolStrip(bool bReverse)
		{
			if (!TallaTorDockingManager.Settings.FullView)
				return;

			if (double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
				return;

			if (bReverse)
				--m_nCurrentTranslateStep;
			else
				++m_nCurrentTranslateStep;

			AnimatedVirtualToolStrip();
		}

		/// <summary>
		/// Places the strip at the current step of its slide (the side panel calls this instead of
		/// setting Bounds while the strip is translating).
		/// </summary>
		internal void AnimatedVirtualToolStrip()
		{
			if (m_Parent == null || double.IsNaN(m_dTranslateStartAtMDIFrame) || double.IsNaN(m_dTranslateEndAtMDIFrame))
				return;

			Rect rectParent = m_Parent.BoundsAtMDIFrame;
			if (rectParent.IsEmpty)
				return;

			double dRatio = (m_nMaxTranslateSteps <= 0) ? 1 : Math.Max(0, Math.Min(1, (double)m_nCurrentTranslateStep / m_nMaxTranslateSteps));
			double dPos = m_dTranslateStartAtMDIFrame + (m_dTranslateEndAtMDIFrame - m_dTranslateStartAtMDIFrame) * dRatio;

			Rect rect = m_rectBounds.IsEmpty ? new Rect(0, 0, m_dWidth, m_dHeight) : m_rectBounds;
			if (IsHorizontal)
				rect.Y = dPos - rectParent.Top;
			else
				rect.X = dPos - rectParent.Left;

			rect.Width = m_dWidth;
			rect.Height = m_dHeight;

			Bounds = rect;
		}

		/// <summary>
		/// Ends one translation; the slide is reset when the last one ends.
		/// </summary>
		internal void StopAnimatedVirtualToolStrip()
		{
			--m_nTranslate;
			if (m_nTranslate <= 0)
				ResetTranslation();
		}

		private void ResetTranslation()
		{
			m_nTranslate = 0;
			m_nMaxTranslateSteps = 0;
			m_nCurrentTranslateStep = 0;
			m_dTranslateStartAtMDIFrame = double.NaN;
			m_dTranslateEndAtMDIFrame = double.NaN;
		}

		/// <summary>
		/// Ends any slide at once and stops the scroll buttons' hover fades.
		/// </summary>
		internal void StopAnimation()
		{
			ResetTranslation();

			if (m_TopLeftScrollBar != null)
			{
				m_TopLeftScrollBar.AnimationStep = 0;
				m_TopLeftScrollBar.DestroyAnimationTimer();
			}

			if (m_BottomRightScrollBar != null)
			{
				m_BottomRightScrollBar.AnimationStep = 0;
				m_BottomRightScrollBar.DestroyAnimationTimer();
			}
		}
		#endregion

		#region settings
		private VTSSettings GetSettings()
		{
			FlexUISettings uiSettings = TallaTorDockingManager.Settings;
			if (uiSettings == null)
				return null;

			VTSSettings settings = null;
			if (!uiSettings.GetVirtualToolStripSettingsByID(m_nID, ref settings))
				return null;

			return settings;
		}

		/// <summary>
		/// Merges the IDs of the strip's toolbars into the history in their current order, so
		/// hidden toolbars keep their place among them. Example: history [1,2,3] with toolbars
		/// 2,5 gives [1,2,5,3].
		/// </summary>
		private void UpdateHistoricalToolBarsID()
		{
			VTSSettings settings = GetSettings();
			if (settings == null)
				return;

			List<long> lsHistory = new List<long>(settings.HistoricalToolBarsID);
			int nCurrentIndex = 0;
			foreach (FlexToolBar toolbar in m_lsToolBars)
			{
				long lID = toolbar.ID;
				int nFound = lsHistory.IndexOf(lID, Math.Min(nCurrentIndex, lsHistory.Count));
				if (nFound != -1)
				{
					nCurrentIndex = nFound;
					continue;
				}

				// Not found after the cursor: an earlier entry is moved rather than duplicated,
				// and the toolbar goes right after the cursor.
				if (lsHistory.Contains(lID))
				{
					lsHistory.Remove(lID);
					nCurrentIndex--;
				}
				nCurrentIndex++;
				if (nCurrentIndex >= lsHistory.Count)
					lsHistory.Add(lID);
				else
					lsHistory.Insert(nCurrentIndex, lID);
			}

			settings.HistoricalToolBarsID = lsHistory.ToArray();
		}

		/// <summary>
		/// Writes the strip and its toolbars into the layout settings, creating its VTSSettings
		/// when needed.
		/// </summary>
		internal void SaveSettings()
		{
			FlexUISettings uiSettings = TallaTorDockingManager.Settings;
			if (uiSettings == null)
				return;

			VTSSettings settings = GetSettings();
			if (settings == null)
			{
				settings = new VTSSettings();
				settings.ID = m_nID;
				uiSettings.AddVirtualToolStripSetting(ref settings);
			}

			settings.Dock = m_nDock;
			settings.PID = m_nOriginalParentID;
			settings.Offset = m_dScrollOffset;
			settings.Loaded = true;

			UpdateHistoricalToolBarsID();

			foreach (FlexToolBar toolbar in m_lsToolBars)
				toolbar.SaveSettings();
		}
		#endregion
	}
}
