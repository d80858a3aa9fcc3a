/*
 * Holds the geometry, state and lookup members of a toolbar panel that can be docked on any side,
 * dragged, animated and hosted in several kinds of container. Caption and item rectangles are
 * worked out from the dock side. Drags start once the cursor moves far enough from where the left
 * button went down. Positions are converted between the parent, the screen and the MDI frame, and
 * SetBounds applies them with Arrange. While there is no parent, positions are kept in
 * PendingLocation. Changes to the virtual strip ID, hidden state and undocked location are written
 * to ToolBarSettings only after the first layout. Most lookups of other toolbars, panels,
 * documents and virtual strips go through the static TallaTorDockingManager.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Microsoft.Windows.Design.Interaction;
using System.Xml.Linq;
using TallaTor.MathUtil;

namespace TallaTor
{
    public partial class FlexToolBar : Panel
    {
        #region Virtual Internal Methods

        /// <summary>
        /// Returns the caption strip in the toolbar's own coordinates, placed on the edge opposite
        /// the dock side. For FlexDock LEFT with Width 30, Height 200 and a caption height of 12,
        /// the result is Rect(18, 0, 12, 200). For TOP with Width 200, Height 30 and h 12, it is
        /// Rect(0, 18, 200, 12).
        /// </summary>
        internal Rect GetCaptionArea()
        {
            if (!ShowTitle)
                return Rect.Empty;

            // The same caption height serves as the strip's thickness, whether the strip runs
            // vertically (LEFT/RIGHT) or horizontally (TOP/default).
            double h = CaculateCaptionHeight();

            Rect rect = Rect.Empty;
            // In design mode the caption is always a strip across the top, whatever FlexDock is.
            if (DesignMode)
            {
                rect = new Rect(0, 0, Width, h);
                return rect;
            }

            if (IsDocked() && !ShowTitle)
                return Rect.Empty;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    rect = new Rect(Width - h, 0, h, Height);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    rect = new Rect(0, 0, h, Height);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    rect = new Rect(0, Height - h, Width, h);
                    break;
                // Every dock value other than LEFT, RIGHT and TOP puts the caption across the top.
                default:
                    rect = new Rect(0, 0, Width, h);
                    break;
            }
            return rect;
        }

        /// <summary>
        /// Returns the part of the Width by Height box that GetCaptionArea leaves over for the tool
        /// items. For LEFT with Width 30 and h 12 it is Rect(0, 0, 18, Height). Width - h and
        /// Height - h must not be negative, because Rect throws ArgumentException for a negative
        /// size.
        /// </summary>
        internal Rect GetToolItemArea()
        {
            // With no title, the whole of Bounds is used for items and no caption height is
            // subtracted.
            if (!ShowTitle)
                return Bounds;

            double h = CaculateCaptionHeight();

            Rect rect = Rect.Empty;
            if (DesignMode)
            {
                rect = new Rect(0, h, Width, Height - h);
                return rect;
            }

            if (IsDocked() && !ShowTitle)
                return Bounds;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    rect = new Rect(0, 0, Width - h, Height);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    rect = new Rect(h, 0, Width - h, Height);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    rect = new Rect(0, 0, Width, Height - h);
                    break;
                default:
                    rect = new Rect(0, h, Width, Height - h);
                    break;
            }
            return rect;
        }

        /// <summary>
        /// Decides whether the current mouse event should start or continue dragging the toolbar.
        /// After the early exits, a drag starts only when the left button is down, the press hit
        /// the caption, and the cursor has moved at least 5 units on either axis. A press at (100,
        /// 50) followed by a cursor at (103, 54) gives dx 3 and dy 4, so it returns false. A cursor
        /// at (106, 50) gives dx 6, so it returns true.
        /// </summary>
        internal virtual bool CanMove(MouseEventArgs e)
        {
            if (InsideContainerPreviewer)
                return false;

            // A drag already in progress with the mouse captured continues without the distance
            // test, so moving back near the press point does not stop it.
            if (TallaTorDockingManager.MovingControl && IsMouseCaptured)
                return true;

            Point pt = LeftButtonDownCursorPosAtMDIFrameCoord;
            // Presses that MyUtil.IsPointInvalid rejects, and presses on the add/remove or close
            // button, never start a drag.
            if (MyUtil.IsPointInvalid(pt) || m_AddRemoveButton.Hit || m_CloseButton.Hit)
                return false;

            // Both points are in MDI frame coordinates, so moving the toolbar itself does not
            // change the measured distance.
            Point ptCurCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            double dx = Math.Abs(LeftButtonDownCursorPosAtMDIFrameCoord.X - ptCurCursorPosAtMDIFrame.X);
            double dy = Math.Abs(LeftButtonDownCursorPosAtMDIFrameCoord.Y - ptCurCursorPosAtMDIFrame.Y);
            Point ptLeftButtonDownCursorPosAtMDIFrameCoord = LeftButtonDownCursorPosAtMDIFrameCoord;

            if (e.LeftButton == MouseButtonState.Pressed && HitResult == HitTestValues.HTCAPTION && !MyUtil.IsPointInvalid(ptLeftButtonDownCursorPosAtMDIFrameCoord))
            {
                if (dx >= 5.0 || dy >= 5.0)
                    return true;
            }

            return false;
        }

        #endregion

        #region Internal Properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point PreCursorPosAtMDIFrameCoord
        {
            set { m_ptPreCursorPosAtMDIFrameCoord = value; }
            get { return m_ptPreCursorPosAtMDIFrameCoord; }
        }

        /// <summary>
        /// Cursor position, in MDI frame coordinates, when the left button went down; CanMove
        /// measures the drag distance from it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point LeftButtonDownToolBarPosAtMDIFrameCoord
        {
            set { m_ptLeftButtonDownToolBarPosAtMDIFrameCoord = value; }
            get { return m_ptLeftButtonDownToolBarPosAtMDIFrameCoord; }
        }

        /// <summary>
        /// Hit-test code for the last press; CanMove starts a drag only when it equals
        /// HitTestValues.HTCAPTION.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal int HitResult
        {
            set { m_nHitResult = value; }
            get { return m_nHitResult; }
        }

        /// <summary>
        /// Position relative to the parent. Without a parent, the setter only stores the point in
        /// PendingLocation. With one, it calls SetBounds and keeps the current Width and Height.
        /// </summary>
        [Browsable(false)]
        internal virtual Point Location
        {
            set
            {
                if (Parent == null)
                {
                    PendingLocation = value;
                    return;
                }
                Point pt = value;
                SetBounds(new Rect(pt, new Size(Width, Height)));
            }
            get
            {
                // Invalid bounds give a NaN point, not a position.
                if (!TallaTorUtil.IsBoundsValid(this))
                    return new Point(Double.NaN, Double.NaN);

                Visual vParent = Parent as Visual;
                // The local origin goes through screen coordinates into the parent's coordinates;
                // Parent as Visual gives null when the parent is not a Visual.
                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                pt = TallaTorUtil.ConvertPointFromScreenCoord(vParent, pt);
                return pt;
            }
        }

        /// <summary>
        /// Like Location, but relative to the MDI frame. The setter maps the given frame point to
        /// the screen and then into the parent's coordinates before calling SetBounds.
        /// </summary>
        [Browsable(false)]
        internal virtual Point LocationAtMDIFrame
        {
            set
            {
                // Without a Visual parent, the raw MDI frame point goes into PendingLocation, the
                // same field in which the Location setter stores parent-relative points.
                if (Parent == null || !(Parent is Visual))
                {
                    PendingLocation = value;
                    return;
                }
                Point pt = value;
                Point pt1 = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                Visual vParent = Parent as Visual;
                Point pt2 = TallaTorUtil.ConvertPointFromScreenCoord(vParent, pt1);
                SetBounds(new Rect(pt2, new Size(Width, Height)));
            }
            get
            {
                if (!TallaTorUtil.IsBoundsValid(this))
                    return new Point(Double.NaN, Double.NaN);

                Point pt = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
                Point pt1 = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pt);
                return pt1;
            }
        }

        /// <summary>
        /// Position kept while the toolbar has no parent; SetBounds and both location setters write
        /// it, and ToolBarLocation_UnDocked falls back to it.
        /// </summary>
        internal Point PendingLocation
        {
            set { m_ptPendingLocation = value; }
            get { return m_ptPendingLocation; }
        }

        /// <summary>
        /// ID of the virtual tool strip this toolbar belongs to, with -1 meaning none.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal long VirtualID
        {
            set
            {
                // Before the first layout, while settings exist but are not loaded yet,
                // assignments are dropped.
                if (!FirstLayoutDone && ToolBarSettings != null && !ToolBarSettings.Loaded)
                    return;

                if (m_nVirtualID == value)
                    return;
                if (m_nVirtualID != -1)
                {
                    // The VirtualID getter still returns the old ID here because m_nVirtualID is
                    // assigned only below, so the toolbar is removed from its previous strip
                    // before it switches.
                    VirtualToolStrip vTool = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                    if (vTool != null)
                        vTool.Remove(this, true);
                }

                m_nVirtualID = value;
                // Joining a strip deletes the historical record that pairs that strip ID with this
                // toolbar's ID.
                if (m_nVirtualID != -1)
                    TallaTorDockingManager.RemoveHistoricalToolBarID(m_nVirtualID, ID);
                if (ToolBarSettings != null && FirstLayoutDone)
                    ToolBarSettings.VID = value;
            }
            get { return m_nVirtualID; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool SettingsLoaded
        {
            set
            {
                m_bSettingsLoaded = value;
            }
            get
            {
                return m_bSettingsLoaded;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// In design mode, with a parent that TallaTorUtil.IsTallaTorClassType does not accept, the
        /// cached m_rectBounds is returned instead of the bounds computed from layout.
        /// </summary>
        public virtual Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                    return m_rectBounds;
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Passes DesignMode through so TallaTorUtil can use the same design-time distinction as
        /// Bounds.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        #endregion

        #region Virtual Public Methods

        /// <summary>
        /// Sizes and arranges the toolbar at rectBounds in parent coordinates. Without a parent,
        /// only the top-left corner is kept in PendingLocation and the size is dropped. Empty
        /// rectangles, NaN components and elements that TallaTorUtil.IsReadyForArrange rejects are
        /// ignored.
        /// </summary>
        internal virtual void SetBounds(Rect rectBounds)
        {
            if (Parent == null)
            {
                PendingLocation = rectBounds.TopLeft;
                return;
            }

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || Double.IsNaN(rectBounds.Left) ||
                Double.IsNaN(rectBounds.Top) || Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
                return;

            // The arrange is skipped only when the bounds match, there is no pending size change,
            // the initial measure has passed and the arrange is still valid; if any of these
            // fails, the arrange runs again.
            if (Bounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
                return;

            // DuringSetBounds stays true for the size assignments, the Arrange call and the clip
            // update, so other code can tell layout changes made here from outside ones.
            DuringSetBounds = true;

            // Explicit Width and Height are set first, so the element's own size agrees with the
            // rectangle handed to Arrange.
            Width = rectBounds.Width;
            Height = rectBounds.Height;

            Arrange(rectBounds);

            UpdateClipRegion();

            DuringSetBounds = false;
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Clearing the flag takes the toolbar off the manager's hibernant list and registers it
        /// again with AddToolBar. This happens on every false assignment, even one that repeats the
        /// current value; setting true only stores the flag.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool Hibernant
        {
            set
            {
                m_bHibernant = value;
                if (!m_bHibernant)
                {
                    TallaTorDockingManager.RemoveHibernantToolBarByID(ID);
                    TallaTorDockingManager.AddToolBar(this);
                }
            }
            get { return m_bHibernant; }
        }

        /// <summary>
        /// Stored at once, but written to ToolBarSettings only after the first layout.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool Hidden
        {
            set
            {
                m_bHidden = value;
                if (ToolBarSettings != null && FirstLayoutDone)
                    ToolBarSettings.Hidden = value;
            }
            get { return m_bHidden; }
        }
        #endregion

        #region Methods

        internal bool DropDownIsShown()
        {
            return false;
        }
        #endregion

        #region Virtual Internal Methods

        /// <summary>
        /// Hands back ToolBarSettings through the ref parameter and reports whether it was
        /// non-null.
        /// </summary>
        internal virtual bool GetSettings(ref TSSettings settings)
        {
            settings = ToolBarSettings;
            return settings != null;
        }

        /// <summary>
        /// Works out what kind of container hosts the toolbar. When it is not inside a Panel, it
        /// uses the saved virtual strip settings first, then the start info's container, and
        /// defaults to MDIFRAME.
        /// </summary>
        internal TOOLBAR_PARENT_TYPE ParentType
        {
            get
            {
                if (Parent == null || !(Parent is Panel))
                {
                    VTSSettings settings = null;
                    // Looks up the strip settings by VirtualID, then asks the manager for the
                    // previous parent type under the settings' own ID.
                    if (TallaTorDockingManager.MDIParent.Settings.GetVirtualToolStripSettingsByID(VirtualID, ref settings))
                        return TallaTorDockingManager.GetPreviousParentTypeByVirtualToolStripID(settings.ID);
                    else if (ToolbarStartInfo != null && ToolbarStartInfo.Container != null)
                    {
                        if (ToolbarStartInfo.Container is FlexPanel)
                            return TOOLBAR_PARENT_TYPE.PANEL;
                        else if (ToolbarStartInfo.Container is FlexDocument)
                            return TOOLBAR_PARENT_TYPE.DOCUMENT;
                    }
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                }

                // An MDI frame parent is checked before the grandparent is examined.
                if (Parent is SyronixMDIFrame)
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                else
                {
                    Panel pParent = Parent as Panel;
                    // A panel without a parent defers to its own ParentType when it is a
                    // SidePanel, and otherwise counts as MDIFRAME.
                    if (pParent.Parent == null)
                    {
                        if (pParent is SidePanel)
                        {
                            SidePanel sidePanel = pParent as SidePanel;
                            return sidePanel.ParentType;
                        }

                        return TOOLBAR_PARENT_TYPE.MDIFRAME;
                    }

                    // A panel inside a FlexPanel or FlexDocument takes that type; any other
                    // grandparent gives MDIFRAME.
                    if (pParent.Parent is FlexPanel)
                        return TOOLBAR_PARENT_TYPE.PANEL;
                    else if (pParent.Parent is FlexDocument)
                        return TOOLBAR_PARENT_TYPE.DOCUMENT;
                    return TOOLBAR_PARENT_TYPE.MDIFRAME;
                }
            }
        }

        /// <summary>
        /// Finds the container the toolbar's virtual strip was last hosted in, using the previous
        /// parent ID recorded for VirtualID. It tries a panel with that ID, then a document, then
        /// the strip's side panel's parent, and returns null when none of them is found.
        /// </summary>
        internal object ParentContainer
        {
            get
            {
                long id = TallaTorDockingManager.GetPreviousParentIDByVirtualToolStripID(VirtualID);

                // With no recorded ID, it uses the current side panel's parent when there is one,
                // and otherwise the MDI frame.
                if (id == -1)
                {
                    if (Parent != null && Parent is SidePanel)
                    {
                        SidePanel panel = Parent as SidePanel;
                        if (panel.Parent != null)
                            return panel.Parent;
                    }

                    return TallaTorDockingManager.MDIParent.MDIFrame;
                }

                FlexPanel panel1 = TallaTorDockingManager.GetPanelByID(id);
                if (panel1 != null)
                    return panel1;

                FlexDocument doc = TallaTorDockingManager.GetDocumentByID(id);
                if (doc != null)
                    return doc;

                VirtualToolStrip vTool = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                if (vTool != null && vTool.Parent is SidePanel)
                {
                    SidePanel panel = vTool.Parent;
                    return panel.Parent;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the object that holds the toolbar. A null or non-Panel parent is returned as it
        /// is. An MDI frame parent or a detached panel maps to the manager's MDI frame, and any
        /// other panel yields its own parent.
        /// </summary>
        internal object Container
        {
            get
            {
                if (Parent == null || !(Parent is Panel))
                    return Parent;

                if (Parent is SyronixMDIFrame)
                    return TallaTorDockingManager.MDIParent.MDIFrame;
                else
                {
                    Panel pParent = Parent as Panel;
                    if (pParent.Parent == null)
                        return TallaTorDockingManager.MDIParent.MDIFrame;
                    return pParent.Parent;
                }
            }
        }

        /// <summary>
        /// Focus flag for the toolbar. Assignments are ignored without a parent, while animating or
        /// translating, or when the value is unchanged.
        /// </summary>
        internal virtual bool IsFocused
        {
            set
            {
                if (Parent == null || IsAnimating || IsTranslating)
                    return;

                if (IsFocused == value)
                    return;

                m_bIsFocused = value;
                // Gaining focus tells the manager to take focus from every other toolbar, so at
                // most one shows as focused through this path.
                if (m_bIsFocused)
                    TallaTorDockingManager.DeFocusOtherToolBars(this);

                // Repaints this toolbar, and its shader panel only when that panel is attached to
                // a parent.
                Refresh();
                if (m_ShaderPanel != null && m_ShaderPanel.Parent != null)
                    m_ShaderPanel.Refresh();
            }
            get
            {
                // A toolbar without a parent always reports false, whatever value is stored.
                if (Parent == null)
                    return false;

                return m_bIsFocused;
            }
        }

        /// <summary>
        /// Undocked position in MDI frame coordinates. When the stored point is invalid, it falls
        /// back to PendingLocation.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Point ToolBarLocation_UnDocked
        {
            get 
            {
                if (MyUtil.IsPointInvalid(m_ptToolBarLocation_UnDockedAtMDIFrameCoord))
                    return PendingLocation;

                return m_ptToolBarLocation_UnDockedAtMDIFrameCoord;
            }
            set
            {
                m_ptToolBarLocation_UnDockedAtMDIFrameCoord = value;
                // The new location is written to settings only after the first layout.
                if (ToolBarSettings != null && FirstLayoutDone)
                    ToolBarSettings.UDLoc = value;
            }
        }

        protected bool DuringSetBounds
        {
            set { m_bDuringSetBounds = value; }
            get { return m_bDuringSetBounds; }
        }

        /// <summary>
        /// Only a real change updates the clip, recalculates the size and repaints, in that order,
        /// so the size and the repaint both see the new clip region.
        /// </summary>
        internal Rect VisibleArea
        {
            set
            {
                if (m_rectVisibleArea == value)
                    return;

                m_rectVisibleArea = value;
                UpdateClipRegion();
                ReCalculateSize();
                Refresh();
            }
            get { return m_rectVisibleArea; }
        }
        #endregion

        #region Internal Propeties

        [Browsable(false)]
        internal FlexDropDownMenu DropDownItemsListMenu
        {
            get
            {
                return m_DropDownItemsListMenu;
            }
        }

        [Browsable(false)]
        internal AnimatedToolBar AnimateToolBar
        {
            get
            {
                return m_AnimateToolBar;
            }
        }

        internal ManualResetEvent Event
        {
            get { return m_Event; }
        }
        #endregion

        #region Internal properties
        internal FrameworkElement GetContent()
        {
            return this;
        }

        [Browsable(false)]
        internal bool DuringMoving
        {
            set { m_bDuringMoving = value; }
            get { return m_bDuringMoving; }
        }

        /// <summary>
        /// Every assignment, true or false, stops all button animations.
        /// </summary>
        [Browsable(false)]
        internal bool Closing
        {
            set 
            { 
                m_bClosing = value;
                StopAllButtonAnimation();
            }
            get { return m_bClosing; }
        }

        /// <summary>
        /// Reports whether animation is off. The stored flag is overridden to true during window
        /// startup, relayout, first layout initialisation, closing and workspace import. It is also
        /// true in full view while the surface slider is shown, unless screens are being switched.
        /// </summary>
        [Browsable(false)]
        public virtual bool NoAnimate
        {
            get
            {
                if (!TallaTorDockingManager.MDIParent.SourceInitialized || TallaTorDockingManager.MDIParent.DuringRelayOutAll
                    || TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit || TallaTorDockingManager.MDIParent.MDIClosing
                    || TallaTorDockingManager.MDIParent.DuringImportWorkspace)
                    return true;

                if (TallaTorDockingManager.Settings.FullView && TallaTorDockingManager.ShowSurfaceSlider && !TallaTorDockingManager.DuringSwitchScreen)
                    return true;

                return m_bNoAnimate; 
            }
            // The setter only stores the flag; the getter may still return true because of the
            // frame state above.
            set
            {
                m_bNoAnimate = value;
            }
        }

        /// <summary>
        /// Replaces the collection reference as it is; nothing here updates Children to match.
        /// </summary>
        [Browsable(false)]
        [Bindable(true)]
        public FlexCollection<UIElement> Items
        {
            get
            {
                return m_lsItems;
            }
            set
            {
                m_lsItems = value;
            }
        }

        [Browsable(false)]
        FlexToolTip ToolTipControl
        {
            set
            {
                if (value != null && value == null)
                    return;
                m_ToolTip = value;
            }
            get { return m_ToolTip; }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("ToolTip")]
        public bool ShowToolTip
        {
            get
            {
                return m_bShowToolTip;
            }
            set 
            {
                m_bShowToolTip = value;
            }
        }

        /// <summary>
        /// Returns the first FlexBaseToolItem in Children order, other than excludedItem, whose
        /// HitTest accepts the MDI frame point, or null if there is none. Unlike the overload
        /// below, it leaves each item's Hit flag untouched.
        /// </summary>
        UIElement HitTestItem(Point ptMousePosAtMDIFrame, FlexBaseToolItem excludedItem)
        {
            foreach (UIElement elem in Children)
            {
                if (elem != excludedItem && (elem is FlexBaseToolItem))
                {
                    FlexBaseToolItem item = elem as FlexBaseToolItem;
                    if (item.HitTest(ptMousePosAtMDIFrame))
                        return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Updates every tool item's Hit flag from the current mouse position and returns the hit
        /// item.
        /// </summary>
        internal UIElement HitTestItem()
        {
            // A drop-down button that is already hit keeps the hit while HitTestDescendants
            // reports a hit, and the other items' flags are not refreshed.
            if (m_HitItem != null && (m_HitItem is BaseDropDownButton))
            {
                BaseDropDownButton wbn = m_HitItem as BaseDropDownButton;
                if (wbn.HitTestDescendants())
                    return m_HitItem;
            }

            UIElement eleItem = null;
            // The loop does not stop at the first hit, so when two items report a hit, both get
            // Hit set and the later one in Children is returned.
            foreach (UIElement elem in Children)
            {
                if (elem is FlexBaseToolItem)
                {
                    FlexBaseToolItem item = elem as FlexBaseToolItem;
                    if (item.HitTest())
                    {
                        eleItem = item;
                        item.Hit = true;
                    }
                    else
                        item.Hit = false;
                }
            }
            return eleItem;
        }
        protected Point PreviousMousePosAtMDIFrame
        {
            set { m_ptPreviousMousePosAtMDIFrame = value; }
            get { return m_ptPreviousMousePosAtMDIFrame; }
        }
        protected UIElement HitItem
        {
            set { m_HitItem = value; }
            get { return m_HitItem; }
        }

        /// <summary>
        /// Hides the base ToolTip: the setter ignores its value and clears base.ToolTip, and the
        /// getter always returns null.
        /// </summary>
        [Browsable(false)]
        [Localizability(LocalizationCategory.ToolTip)]
        public Object ToolTip
        {
            set { base.ToolTip = null; }
            get { return null; }
        }

        /// <summary>
        /// Passes straight through to the base property; it is redeclared only to apply
        /// Browsable(false).
        /// </summary>
        [Browsable(false)]
        public Geometry Clip
        {
            set { base.Clip = value; }
            get { return base.Clip; }
        }

        [Browsable(false)]
        public bool Focusable
        {
            set { base.Focusable = value; }
            get { return base.Focusable; }
        }

        internal bool DuringChildrenChanged
        {
            set { m_bDuringChildrenChanged = value; }
            get { return m_bDuringChildrenChanged; }
        }

        internal bool DuringReloadItems
        {
            set { m_bDuringReloadItems = value; }
            get { return m_bDuringReloadItems; }
        }

        /// <summary>
        /// Returns the first visible submenu of any drop-down button among Children, or null when
        /// no submenu is showing.
        /// </summary>
        internal FlexDropDownMenu VisibleSubMenu
        {
            get
            {
                int n = Children.Count;
                for (int i = 0; i < n; i++)
                {
                    UIElement elem = Children[i];
                    if (elem != null && elem is BaseDropDownButton)
                    {
                        BaseDropDownButton dropbutton = elem as BaseDropDownButton;
                        FlexDropDownMenu popupMenu = dropbutton.VisibleSubMenu;
                        if (popupMenu != null)
                            return popupMenu;
                    }
                }

                return null;
            }
        }

        [Browsable(false)]
        public bool DoneFirstInitialScrollDuringDesignMode
        {
            set
            {
                m_bDoneFirstInitialScrollDuringDesignMode = value;
            }
            get
            {
                return m_bDoneFirstInitialScrollDuringDesignMode;
            }
        }

        /// <summary>
        /// Returns the first button in Children order that is hit or is a drop-down with a visible
        /// submenu, so an open menu keeps its button active even when the cursor is elsewhere.
        /// </summary>
        protected FlexToolBarBaseButton HitButton
        {
            get
            {
                foreach (UIElement elem in Children)
                {
                    if (!(elem is FlexToolBarBaseButton))
                        continue;

                    FlexToolBarBaseButton button = elem as FlexToolBarBaseButton;
                    if (button.Hit)
                        return button;

                    if (button is BaseDropDownButton)
                    {
                        BaseDropDownButton downButton = button as BaseDropDownButton;
                        if (downButton.VisibleSubMenu != null)
                            return button;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Current frame of the button animation, kept between 0 and m_nMaxAnimationSteps.
        /// </summary>
        internal int AnimationStep
        {
            get 
            {
                return m_nAnimationStep;
            }
            set
            {
                m_nAnimationStep = value;
                // An out-of-range step ends the animation: the timer is destroyed and the value is
                // clamped without calling Update. With a maximum of 10, setting 11 stores 10 and
                // stops the timer, while setting 5 calls Update. Either path marks the cycle as
                // executed.
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;
                    m_bAnimationCycleExecuted = true;
                }
                else
                {
                    Update();
                    m_bAnimationCycleExecuted = true;
                }
            }
        }
        #endregion

        #region DragToolBarToAnimateToolBar
        /// <summary>
        /// Computes where the toolbar starts an animation: centred along the chosen side of its
        /// parent panel, or of the MDI frame when the parent is not a Panel. It uses the size
        /// measured for nToolBarDockStyle. With a panel of 800x600, a toolbar of 200x40, BOTTOM and
        /// b of 30, the result is Rect(300, 530, 200, 40).
        /// </summary>
        internal static Rect GetOriginalAnimationBounds(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nSideDockStyle, FLEX_DOCKING_ALIGN nToolBarDockStyle)
        {
            Panel panel = toolbar.Parent as Panel;
            if (panel == null)
                panel = TallaTorDockingManager.MDIParent.MDIFrame;
            double w = panel.Width;
            double h = panel.Height;
            Size szToolBar = toolbar.MeasureSize(true, nToolBarDockStyle);

            double t = 0;
            double b = 0;
            double l = 0;
            double r = 0;
            double ss = 0;
            // In full view, the visible caption and side panels push the toolbar inward from each
            // edge, and ss shifts every y by the negated screen split position.
            if (TallaTorDockingManager.Settings.FullView)
            {
                // A NaN split position counts as no shift.
                ss = Double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : -TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;

                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.CaptionPanel) && TallaTorDockingManager.MDIParent.CaptionPanel.Parent != null)
                {
                    Rect rectCaption = TallaTorDockingManager.MDIParent.CaptionPanel.BoundsAtMDIFrame;
                    t = rectCaption.Bottom;
                }
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.LeftPanel) && TallaTorDockingManager.MDIParent.LeftPanel.Parent != null)
                {
                    Rect rectLeftPanel = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame;
                    if(!rectLeftPanel.IsEmpty)
                        l = TallaTorDockingManager.MDIParent.LeftPanel.BoundsAtMDIFrame.Right;
                }
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.RightPanel) && TallaTorDockingManager.MDIParent.RightPanel.Parent != null)
                    r = TallaTorDockingManager.MDIParent.RightPanel.Width;
                if (!TallaTorUtil.IsSidePanelHiden(TallaTorDockingManager.MDIParent.BottomPanel) && TallaTorDockingManager.MDIParent.BottomPanel.Parent != null)
                    b = TallaTorDockingManager.MDIParent.BottomPanel.Height;

                // The status bar height is added to the bottom inset in full view, whether or not
                // the bottom panel is visible.
                b += TallaTorDockingManager.MDIParent.StatusBar.Height;
            }

            Rect rect = Rect.Empty;
            // Any side other than the four listed gives Rect.Empty.
            switch (nSideDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    rect = new Rect(l, (h - szToolBar.Height) / 2 + ss, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    rect = new Rect(w - szToolBar.Width - r, (h - szToolBar.Height) / 2 + ss, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    rect = new Rect((w - szToolBar.Width) / 2, t + ss, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    rect = new Rect((w - szToolBar.Width) / 2, h - szToolBar.Height - b + ss, szToolBar.Width, szToolBar.Height);
                    break;
            }
            return rect;            
        }

        /// <summary>
        /// Returns a rectangle just outside the given side of the frame, centred along that side,
        /// so a toolbar placed there is fully out of view. For a frame of width 1000 and height 700
        /// and a 40x300 toolbar on LEFT, the result is Rect(-40, 200, 40, 300).
        /// </summary>
        internal Rect GetHidenBoundsAtMDIFrame(FLEX_DOCKING_ALIGN nSideDockStyle, FLEX_DOCKING_ALIGN nToolBarDockStyle)
        {
            Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIClientAreaBounds;
            // Full view uses the frame bounds without margins instead of the MDI client area.
            if (TallaTorDockingManager.Settings.FullView)
                rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;

            Rect rect = Rect.Empty;
            Size szToolBar = MeasureSize(true, nToolBarDockStyle);
            switch (nSideDockStyle)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    // LEFT and TOP place the toolbar at minus its own size from 0, while RIGHT and
                    // BOTTOM use the frame's Right and Bottom. The centring uses only the frame's
                    // Width and Height, not its Left or Top.
                    rect = new Rect(-szToolBar.Width, (rectMDIFrame.Height - szToolBar.Height) / 2, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    rect = new Rect(rectMDIFrame.Right, (rectMDIFrame.Height - szToolBar.Height) / 2, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.TOP:
                    rect = new Rect((rectMDIFrame.Width - szToolBar.Width) / 2, -szToolBar.Height, szToolBar.Width, szToolBar.Height);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    rect = new Rect((rectMDIFrame.Width - szToolBar.Width) / 2, rectMDIFrame.Bottom, szToolBar.Width, szToolBar.Height);
                    break;
            }

            return rect; 
        }

        internal ShaderPanel ShaderPanel
        {
            get { return m_ShaderPanel; }
        }

        internal Rect StartAnimationBoundsAtMDIFrame
        {
            set { m_rectStartAnimationBoundsAtMDIFrame = value; }
            get { return m_rectStartAnimationBoundsAtMDIFrame; }
        }

        internal Rect EndAnimationBoundsAtMDIFrame
        {
            set { m_rectEndAnimationBoundsAtMDIFrame = value; }
            get { return m_rectEndAnimationBoundsAtMDIFrame; }
        }

        /// <summary>
        /// Positive values mark an active translation, but IsTranslating counts them only in full
        /// view.
        /// </summary>
        internal int Translate
        {
            set { m_nTranslate = value; }
            get { return m_nTranslate; }
        }

        internal int MaxTranslateSteps
        {
            set { m_nMaxTranslateSteps = value; }
            get { return m_nMaxTranslateSteps; }
        }

        internal int CurrentTranslateStep
        {
            set { m_nCurrentTranslateStep = value; }
            get { return m_nCurrentTranslateStep; }
        }

        /// <summary>
        /// Always false in design mode, without settings, or outside full view, whatever Translate
        /// holds.
        /// </summary>
        internal virtual bool IsTranslating
        {
            get
            {
                if (DesignMode || TallaTorDockingManager.Settings == null || !TallaTorDockingManager.Settings.FullView)
                    return false;

                return Translate > 0;
            }
        }

        /// <summary>
        /// True while this toolbar's animation timer exists or its animated toolbar is running; the
        /// IsFocused setter ignores changes during this time.
        /// </summary>
        internal bool IsAnimating
        {
            get
            {
                return m_AnimationTimer != null || 
                    (m_AnimateToolBar != null && m_AnimateToolBar.IsAnimating);
            }
        }

        internal Timer AnimationTimer
        {
            get
            {
                return m_AnimationTimer;
            }
        }
        #endregion

        #region Overridden Properties

        /// <summary>
        /// Passes straight through to the base Width; it is redeclared only to hide it from the
        /// property browser and the designer serializer.
        /// </summary>
        [Browsable(false), Category("Layout"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        new public Double Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }
        [Category("Layout"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        new public Double Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        #endregion

        #region Internal Properties
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal bool CreatedByTallaTorSuite
        {
            set { m_bCreatedByTallaTorSuite = value; }
            get { return m_bCreatedByTallaTorSuite; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal ToolbarStartInfo ToolbarStartInfo
        {
            get
            {
                return m_ToolbarStartInfo;
            }
            set
            {
                m_ToolbarStartInfo = value;
            }
        }
        #endregion
    }
}
