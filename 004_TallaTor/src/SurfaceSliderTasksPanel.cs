/*
 * Lays out an ordered row of task groups inside a WPF Grid and lets the user rearrange and slide
 * them. The read-only TaskGroups collection is the source of truth: any change to it, or to a
 * group's visibility, runs ReloadItems, which syncs Children with the collection before the panel
 * is resized, remeasured and arranged. Mouse handlers decide between dragging a group
 * (customization mode), sliding the whole panel through the MDI parent's extended scroll bar, or
 * updating hover state. Drag-over and drop place groups or forward task buttons to a group, with
 * timers that auto-scroll near the frame edges. Settings methods store and restore the group order
 * as a list of IDs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using FlexParameters = TallaTor.SystemManager.FlexParameters;

namespace TallaTor
{
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [DesignTimeVisible(true)]
    [ToolboxItem(true)]
    public class SurfaceSliderTasksPanel : Grid
    {
        /// <summary>
        /// Raised after a visual child is added or removed outside reload and layout passes;
        /// additions of the button inventory are not reported.
        /// </summary>
        public event NotifyCollectionChangedEventHandler VisualChildrenChanged;

        #region Data
        /// <summary>
        /// Write key for the read-only TaskGroups property; only this class can assign the
        /// collection through it.
        /// </summary>
        protected static readonly DependencyPropertyKey TaskGroupsPropertyKey;
        protected static readonly DependencyProperty TaskGroupsProperty;
        /// <summary>
        /// Panel settings shared with the MDI parent's settings object; null until CreateSettings
        /// or LoadSettings assigns it.
        /// </summary>
        protected TaskPanelSettings m_Settings = null;
        /// <summary>
        /// Extra child that holds task buttons; it is added to Children, sized and arranged only
        /// outside design mode.
        /// </summary>
        TaskButtonsInventory m_TaskButtonsInventory = new TaskButtonsInventory();

        /// <summary>
        /// Element under the mouse found by the last hover hit test; AllowDrag starts a drag only
        /// when it is a TaskGroup.
        /// </summary>
        UIElement m_HitItem = null;

        /// <summary>
        /// Both values are timer periods in milliseconds: the detect timer waits 500 before
        /// scrolling begins, then the scrolling timer ticks every 10.
        /// </summary>
        int m_nDetectDragScrollingTimerInterval = 500;
        int m_nDragScrollingTimerInterval = 10;
        /// <summary>
        /// Latest DragOver arguments, kept so the timer callbacks can read the current mouse
        /// position; cleared on leave and drop so scrolling stops.
        /// </summary>
        DragEventArgs m_DragEventArg = null;
        Timer m_DetectDragScrollingTimer = null;
        Timer m_DragScrollingTimer = null;

        /// <summary>
        /// Last rectangle passed to Arrange, kept in step with Width and Height by the size
        /// callbacks; Bounds returns it in design mode when the parent is not a TallaTor type.
        /// </summary>
        Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// Set when a left press lands on a visible group, so the press is treated as a click on
        /// the group rather than a panel slide.
        /// </summary>
        protected bool m_bLeftDownHitButton = false;
        protected bool m_bExpanded = false;
        protected bool m_bHit = false;

        bool m_bSizeChanged = false;
        /// <summary>
        /// Re-entrancy guards: while a flag is set, collection and visual-child events skip their
        /// reload, so one reload can run at the end instead of one per item.
        /// </summary>
        bool m_bDuringChildrenChanged = false;
        bool m_bDuringReloadItems = false;
        bool m_bDuringLayout = false;

        /// <summary>
        /// Cursor X at the left press, in MDI frame coordinates; NaN means no press is active,
        /// which keeps CanMove false and stops sliding.
        /// </summary>
        protected double m_dLeftButtonDownCursorPosAtMDIFrame = double.NaN;
        /// <summary>
        /// Panel position read at the left press; MovingPanel adds the cursor's horizontal travel
        /// to it to get the new scroll position.
        /// </summary>
        protected double m_dLeftButtonDownTaskBrowserPos = double.NaN;
        /// <summary>
        /// Full 2D press point used by AllowDrag; it is set to an invalid point once a drag starts
        /// so the same press cannot start a second drag.
        /// </summary>
        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord = new Point();
        protected double m_dPreCursorPosAtMDIFrame = double.NaN;

        /// <summary>
        /// Tallest header and tallest group among visible groups, refreshed by ReCalculateSize;
        /// GroupHeight drives vertical centering in RelayoutItems.
        /// </summary>
        protected double m_dGroupHeaderHeight = double.NaN;
        protected double m_dGroupHeight = double.NaN;

        /// <summary>
        /// IDs of the groups present at the first settings load, taken once and used to restore
        /// defaults or to save when customization is not allowed.
        /// </summary>
        long[] m_lsDefaultVisibleItemIDs = null;
#endregion
        #region Constructor
        public SurfaceSliderTasksPanel()
        {
            Initialize();
        }
        /// <summary>
        /// Registers the TaskGroups property and hooks Width and Height changes so the cached
        /// arranged rectangle follows explicit size changes.
        /// </summary>
        static SurfaceSliderTasksPanel()
        {
            // The default collection in the metadata would be one instance shared by every panel,
            // so Initialize replaces it with a new collection per instance.
            TaskGroupsPropertyKey = DependencyProperty.RegisterReadOnly("TaskGroups",
                typeof(FlexCollection<TaskGroup>), typeof(SurfaceSliderTasksPanel),
                new PropertyMetadata(new FlexCollection<TaskGroup>()));

            TaskGroupsProperty = TaskGroupsPropertyKey.DependencyProperty;


            DefaultStyleKeyProperty.OverrideMetadata(typeof(SurfaceSliderTasksPanel),
                new FrameworkPropertyMetadata(typeof(SurfaceSliderTasksPanel)));

            // The metadata constructor takes a PropertyChangedCallback, so each Width or Height
            // change is forwarded to the instance's virtual handler.
            WidthProperty.OverrideMetadata(typeof(SurfaceSliderTasksPanel),
                new FrameworkPropertyMetadata(WidthChangedEvent));

            HeightProperty.OverrideMetadata(typeof(SurfaceSliderTasksPanel),
                new FrameworkPropertyMetadata(HeightChangedEvent));
        }
        /// <summary>
        /// Must run before anything adds groups: the CollectionChanged handler is attached to the
        /// per-instance collection set here, and a group added earlier would not get its visibility
        /// hook or trigger a reload.
        /// </summary>
        protected virtual void Initialize()
        {
            Background = Brushes.Transparent;
            // Gives this panel its own collection instead of the shared metadata default.
            SetValue(TaskGroupsPropertyKey, new FlexCollection<TaskGroup>());
            SizeChanged += TasksPanel_SizeChanged;
            Initialized += TasksPanel_Initialized;
            TaskGroups.CollectionChanged += TaskGroups_CollectionChanged;
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }
        /// <summary>
        /// Ignored before initialization and during a reload, since the reload already adds or
        /// removes hidden groups.
        /// </summary>
        protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (!IsInitialized || DuringReloadItems)
                return;
            // Order matters: ReloadItems attaches or detaches the group, UpdateSize fits the panel
            // to the visible groups, ReCalculateSize gives them one common height, and
            // RelayoutItems places them using that height.
            ReloadItems();
            UpdateSize();
            ReCalculateSize();
            RelayoutItems();
        }
        #endregion Constructor
        #region Theme
        /// <summary>
        /// A theme change can change the sizes of groups and headers, so the panel is re-arranged
        /// at its current bounds and redrawn.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            Refresh();
            InvalidateVisual();
        }
        #endregion Theme
        #region Event
        /// <summary>
        /// Keeps visibility subscriptions matched to the collection contents, then syncs Children
        /// unless a bulk change is running and will reload when it ends.
        /// </summary>
        private void TaskGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items are unsubscribed so a removed item changing visibility no longer
            // reloads this panel.
            if (e.OldItems != null)
            {
                for (int i = e.OldItems.Count, nIndex = 0; nIndex < i; nIndex++)
                {
                    var item = e.OldItems[nIndex];

                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent -= Item_VisibilityChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                for (int i = e.NewItems.Count, nIndex = 0; nIndex < i; nIndex++)
                {
                    var item = e.NewItems[nIndex];

                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = item as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent += Item_VisibilityChanged;
                    }
                }
            }
            // TasksPanel_Initialized, OnVisualChildrenChanged, LoadItems and
            // RestoreDefaultSettings set these flags while they change the collection one item at
            // a time.
            if (DuringChildrenChanged || DuringReloadItems) 
                return;
            ReloadItems();
        }
        /// <summary>
        /// Adopts groups declared as Children in markup into TaskGroups, but only when the
        /// collection is still empty, then sizes the panel to fit them.
        /// </summary>
        protected void TasksPanel_Initialized(object sender, EventArgs e)
        {
            // If groups were added in code before initialization, the declared children are left
            // alone; adopting them as well would add them twice.
            if (TaskGroups.Count() > 0 || DuringReloadItems)
                return;
            DuringChildrenChanged = true;
            foreach (var item in Children)
            {
                if (item == null)
                    continue;

                // If I pre-defined groups with items in the design time DTD class
                // I need to copy them to the 'TaskGroups' here, 
                // otherwise the design time items were undeletable.
                if (item is TaskGroup)
                {
                    TaskGroups.Add(item as TaskGroup);
                }
            }
            DuringChildrenChanged = false;
            // Removes any Children that are groups not in the collection and inserts the visible
            // ones.
            ReloadItems();
            // MeasureSize returns Size.Empty when Height is NaN, so an auto-height panel keeps its
            // auto size here.
            Size size = MeasureSize(Height);
            if (size.IsEmpty) 
                return;
            Width = size.Width;
            Height = size.Height;
        }
        /// <summary>
        /// A size change can alter the parent slider's extent, so a SurfaceSlider parent is told to
        /// refresh; any other parent is not notified.
        /// </summary>
        protected void TasksPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SurfaceSlider parent = Parent as SurfaceSlider;
            if (parent != null)
            {
                parent.Refresh();
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        #endregion Event
        #region Event Implementation
        /// <summary>
        /// Re-arranges the panel at its current Bounds, keeping Width and Height in auto mode if
        /// they were NaN before the call.
        /// </summary>
        public void Refresh()
        {
            // Nothing is done while the MDI parent is closing or during a measure or arrange pass
            // of this panel, which also stops Refresh from re-entering layout.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing) 
                return;

            if (DuringLayout)
                return;

            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty) 
                return;
            // Remember whether each dimension was auto, since the arrange below needs explicit
            // values.
            bool bIsNAN_Width = Double.IsNaN(Width);
            bool bIsNAN_Height = Double.IsNaN(Height);

            InvalidateMeasure();
            InvalidateArrange();
            // Setting Width and Height also runs the size callbacks, which copy the new size into
            // the cached rectangle when it is not empty.
            Width = rectBounds.Width;
            Height = rectBounds.Height;
            Arrange(rectBounds);
            // Restore auto sizing after the arrange so later content changes can still change the
            // panel's size.
            if (bIsNAN_Width)
            {
                Width = Double.NaN;
            }
            if (bIsNAN_Height)
            {
                Height = Double.NaN;
            }
        }
        /// <summary>
        /// Hides the base Arrange so the last arranged rectangle is kept; Bounds returns it in
        /// design mode when the parent is not a TallaTor type.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }
        /// <summary>
        /// Before the Grid measures its children, every visible group gets the common height from
        /// ReCalculateSize; DuringLayout keeps Refresh and child-change handling from starting
        /// another layout meanwhile.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            DuringLayout = true;
            ReCalculateSize();

            if (!DesignMode)
            {
                // The inventory is square, with both sides set from LargeTaskButtonWidth.
                m_TaskButtonsInventory.Width = FlexParameters.LargeTaskButtonWidth;
                m_TaskButtonsInventory.Height = FlexParameters.LargeTaskButtonWidth;
            }
            DuringLayout = false;
            return base.MeasureOverride(availableSize);
        }
        /// <summary>
        /// Places the groups in a row and marks the first measure as passed, which lets SetBounds
        /// skip a later call with the same bounds.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            DuringLayout = true;
            RelayoutItems();

            if (!DesignMode)
            {
                // The inventory's top-left is placed at the panel's own Width and Height, so it
                // sits at the bottom-right corner past the panel's area.
                m_TaskButtonsInventory.Arrange(new Rect(Width, Height, 
                    m_TaskButtonsInventory.Width, m_TaskButtonsInventory.Height));
            }
            DuringLayout = false;
            return arrangeSize;
        }
        #endregion Event Implement
        #region Position and Size
        /// <summary>
        /// Current bounds of the panel; in design mode under a parent that is not a TallaTor type
        /// the cached rectangle from the last Arrange is returned instead.
        /// </summary>
        public virtual Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                {
                    return m_rectBounds;
                }
                return TallaTorUtil.GetBounds(this);
            }
        }
        /// <summary>
        /// Bounds in MDI frame coordinates; drag hit tests and scrolling compare it with mouse
        /// positions from the frame.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }
        /// <summary>
        /// Width is the sum of the visible groups' widths plus gaps and the start offset on both
        /// sides. With groups 100, 120 and 80 wide, width = 2·TasksGroupStartOffset + 300 +
        /// 2·TasksGroupGap. Height is the available height, raised to the minimum group height if
        /// smaller. A NaN available height returns Size.Empty.
        /// </summary>
        public virtual Size MeasureSize(double dAvailableHeight)
        {
            if (double.IsNaN(dAvailableHeight))
                return System.Windows.Size.Empty;

            // The start offset is counted twice to leave a margin on both sides.
            double width = FlexParameters.TasksGroupStartOffset * 2;

            short nItemCount = 0;

            Size desiredSize;
            foreach (TaskGroup item in TaskGroups)
            {
                // Groups in the collection but not yet placed in this panel, such as hidden ones,
                // are skipped.
                if (item.Parent != this)
                    continue;
                if (DesignMode || item.Visibility == Visibility.Visible)
                {
                    desiredSize = item.MeasureSize(dAvailableHeight);
                    width += desiredSize.Width;
                    nItemCount++;
                }
            }

            // Gaps only sit between groups, so n groups add n − 1 gaps and a single group adds
            // none.
            if (nItemCount > 1)
            {
                width += (nItemCount - 1) * FlexParameters.TasksGroupGap;
            }
            // In design mode both width and height make room for the add-group button and the
            // design border.
            double dMinimumHeight = TaskGroup.MeasureMinimumHeight();
            if (DesignMode)
            {
                width += FlexParameters.TasksPanelAddGroupButtonWidth +
                    2 * FlexParameters.DesignTimeSurfaceSliderBorder;
                dMinimumHeight += 2 * FlexParameters.DesignTimeSurfaceSliderBorder;
            }

            // Example: available height 40 with a minimum of 60 gives 60; available 90 gives 90.
            double height = Math.Max(dAvailableHeight, dMinimumHeight);
            return new Size(width, height);
        }
        /// <summary>
        /// Returns only the combined width of the visible groups and their gaps, measured at the
        /// panel's Height, without the side offsets or design-time extras of MeasureSize.
        /// </summary>
        public double TasksGroupWidth()
        {
            short nItemCount = 0;
            double width = 0;
            Size desiredSize;
            foreach (TaskGroup item in TaskGroups)
            {
                if (item.Parent != this)
                    continue;

                if (DesignMode || item.Visibility == Visibility.Visible)
                {
                    desiredSize = item.MeasureSize(Height);
                    width += desiredSize.Width;
                    nItemCount++;
                }
            }

            if (nItemCount > 1)
            {
                width += FlexParameters.TasksGroupGap * (nItemCount - 1);
            }

            return width;
        }
        #endregion Size
        #region Property
        /// <summary>
        /// Ordered list of groups; its order sets the display order and the saved ID list. Adding,
        /// inserting or removing a group triggers a reload of Children.
        /// </summary>
        [Bindable(true)]
        public FlexCollection<TaskGroup> TaskGroups
        {
            get { return (FlexCollection<TaskGroup>)GetValue(TaskGroupsProperty); }
        }
        #endregion Property
        #region Override
        /// <summary>
        /// A new visual parent means earlier layout results no longer hold, so the initial-measure
        /// flag is cleared and SetBounds will not skip the next arrange.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            TallaTorUtil.SetPassInitialMeasure(this, false);
        }
        /// <summary>
        /// Keeps TaskGroups in step with Children in design mode, resizes the panel and forwards
        /// the change through VisualChildrenChanged.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Changes made by ReloadItems come from TaskGroups itself and need no syncing back.
            if (DuringReloadItems)
                return;

            // Before initialization, TasksPanel_Initialized does the adoption, so the flag is just
            // cleared.
            if (!IsInitialized)
            {
                DuringChildrenChanged = false;
                return;
            }
            if (DuringReloadItems || DuringLayout) 
                return;
            DuringChildrenChanged = true;

            // In design mode, we need to refresh TaskGroups with updated VisualChildren.
            if (DesignMode)
            {
                // The designer edits Children directly, so the collection is rebuilt from the
                // current children; DuringChildrenChanged keeps each Clear and Add from reloading
                // Children while they are being read.
                TaskGroups.Clear();
                foreach (UIElement item in Children)
                {
                    if (item == null) 
                        continue;
                    // If I pre-defined groups with items in the design time DTD class
                    // I need to copy them to the 'TaskGroups' here, 
                    // otherwise the design time items were undeletable.
                    if (item is TaskGroup)
                    {
                        TaskGroups.Add(item as TaskGroup);
                    }
                }
            }
            // UpdateSize does nothing while Height is NaN.
            UpdateSize();
            DuringChildrenChanged = false;

            // The action is Add when an element was added, otherwise Remove with the removed
            // element.
            if (VisualChildrenChanged != null && visualAdded != m_TaskButtonsInventory)
            {
                NotifyCollectionChangedEventArgs e;
                e = new NotifyCollectionChangedEventArgs((visualAdded != null) ?
                    NotifyCollectionChangedAction.Add : NotifyCollectionChangedAction.Remove,
                    (visualAdded != null) ? visualAdded : visualRemoved);
                VisualChildrenChanged(this, e);
            }
        }
        #endregion Override
        #region Size Property Change
        /// <summary>
        /// Static callback for Width changes; it forwards only when the sender is a panel of this
        /// type, so overrides of the instance handler run.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SurfaceSliderTasksPanel)) 
                return;
            var panel = sender as SurfaceSliderTasksPanel;
            panel.WidthChangedEvent();
        }
        /// <summary>
        /// Outside design mode the MDI parent's extended scroll bar is updated, then the cached
        /// rectangle takes the new width unless it is empty or the width is NaN (auto).
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            if (!DesignMode)
            {
                TallaTorDockingManager.MDIParent.UpdateExtendedScrollBar();
            }

            if (m_rectBounds.IsEmpty || Double.IsNaN(this.Width))
                return;
            m_rectBounds.Width = this.Width;
        }
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is SurfaceSliderTasksPanel))
                return;
            var panel = sender as SurfaceSliderTasksPanel;
            panel.HeightChangedEvent();
        }
        /// <summary>
        /// Copies an explicit new height into the cached rectangle; an empty cache or an auto
        /// height leaves it unchanged.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            if (m_rectBounds.IsEmpty || Double.IsNaN(this.Height))
                return;
            m_rectBounds.Height = this.Height;
        }
        #endregion Size Property Change
        #region Method
        /// <summary>
        /// Fits the panel to its visible groups, but only when the height is explicit; the height
        /// stays at least the minimum group height.
        /// </summary>
        internal void UpdateSize()
        {
            if (Double.IsNaN(Height)) 
                return;
            Size size = MeasureSize(Height);
            Width = size.Width;
            Height = size.Height;
        }
        /// <summary>
        /// Resizes and arranges the panel at a rectangle in its parent's coordinates. Without a
        /// parent, with an empty or NaN rectangle, or when not ready for arrange, nothing happens.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (Parent == null) return;

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) ||
                Double.IsNaN(rectBounds.Left) || Double.IsNaN(rectBounds.Top) ||
                Double.IsNaN(rectBounds.Width) || Double.IsNaN(rectBounds.Height))
                return;

            //This can ensure an unneccesary re-layout doesn't happen.
            if (Bounds == rectBounds && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
            {
                return;
            }

            // Width and Height are set before Arrange so measuring uses the new size, and the size
            // callbacks update the cached rectangle.
            Width = rectBounds.Width;
            Height = rectBounds.Height;
            Arrange(rectBounds);
        }
        /// <summary>
        /// Moves the panel to a rectangle given in MDI frame coordinates by converting its top-left
        /// through screen coordinates into the parent's coordinates.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            // The top-left is converted to screen coordinates first; later it is converted back
            // relative to the parent, which maps frame coordinates into the space Arrange expects.
            Point ptAbsTopLeft = TallaTorUtil.ConvertPointToScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame, 
                rectNewBoundsAtMDIFrameCoord.TopLeft);

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) ||
                Double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
                return;

            //This can ensure an unneccesary re-layout doesn't happen.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && 
                TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
            {
                return;
            }
            if (!TallaTorUtil.IsReadyForArrange(this)) 
                return;

            // Arrange takes parent-relative coordinates; this conversion yields the same screen
            // point as the frame top-left.
            Visual relativeVisual = Parent as Visual;
            Point ptRelTopLeft = TallaTorUtil.ConvertPointFromScreenCoord(relativeVisual, ptAbsTopLeft);

            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            Arrange(new Rect(ptRelTopLeft, rectNewBoundsAtMDIFrameCoord.Size));
        }
        #endregion Method
        #region Mouse Event Handler
        /// <summary>
        /// Leaving the panel stops edge scrolling and removes the insertion marker so no marker is
        /// left behind.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
            m_DragEventArg = null;
            DestroyDetectDragScrollingTimer();
            DestroyDragScrollingTimer();
        }
        #endregion Mouse Event Handler
        #region DragOver
        /// <summary>
        /// Handles three payloads: a dragged TaskGroup shows an insertion marker between groups, a
        /// dragged TaskButton is passed to the group under the cursor, and anything else is
        /// refused.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            m_DragEventArg = e;
            // Entering an edge zone only starts the detect timer, and only if scrolling is not
            // already running; leaving the zone stops both timers.
            if (IsInsideScrollingArea())
            {
                if (m_DragScrollingTimer == null)
                    CreateDetectDragScrollingTimer();
            }
            else
            {
                DestroyDetectDragScrollingTimer();
                DestroyDragScrollingTimer();
            }

            // Only the first data format is read, and it must hold a DraggedData object; with no
            // formats the event is left unhandled.
            string[] sFormats = e.Data.GetFormats();

            if (sFormats != null && sFormats.Length > 0)
            {
                object objData = e.Data.GetData(sFormats[0]);
                if (objData != null && objData is DraggedData)
                {
                    DraggedData draggedData = objData as DraggedData;
                    // Finding the target group: a group under the cursor, other than the dragged
                    // one, wins; otherwise the first group whose left edge lies right of the
                    // cursor (the cursor sits in the gap before it); otherwise the last group when
                    // the cursor is past its right edge.
                    if (draggedData.DraggedItem != null && draggedData.DraggedItem is TaskGroup)
                    {
                        TaskGroup draggedGroup = draggedData.DraggedItem as TaskGroup;

                        Point ptMouse = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

                        //HitTest to inner groups
                        TaskGroup hitGroup = null;
                        // With no groups there is no target, so the marker is hidden and the drop
                        // is refused.
                        int nCount = TaskGroups.Count();
                        if (nCount > 0)
                        {
                            TaskGroup hitSubGroup;
                            foreach (UIElement item in Children)
                            {
                                if (item == draggedGroup) continue;
                                if (item is TaskGroup)
                                {
                                    hitSubGroup = item as TaskGroup;
                                    if (hitSubGroup.HitTest(ptMouse))
                                    {
                                        hitGroup = hitSubGroup;
                                        break;
                                    }
                                }
                            }
                            // Example: groups spanning 10–110 and 120–220, cursor at X=115 hits
                            // neither, so the first group with Left > 115, the one starting at
                            // 120, is chosen.
                            if (hitGroup == null)
                            {
                                foreach (TaskGroup group in TaskGroups)
                                {
                                    var rectBounds = group.BoundsAtMDIFrame;
                                    if (ptMouse.X < rectBounds.Left)
                                    {
                                        hitGroup = group;
                                        break;
                                    }
                                }
                                if (hitGroup == null)
                                {
                                    var lastGroup = TaskGroups[nCount - 1];
                                    var rectBounds = lastGroup.BoundsAtMDIFrame;
                                    if (ptMouse.X > rectBounds.Right)
                                    {
                                        hitGroup = lastGroup;
                                    }
                                }
                            }
                        }
                        // The marker is attached to this panel only while there is a target.
                        TorsaVoToolItemManager.InsertedItemSymbol.SetParent((hitGroup == null) ? null : this);
                        if (hitGroup == null)
                        {
                            e.Effects = DragDropEffects.None;
                            e.Handled = true;
                            return;
                        }
                        TorsaVoToolItemManager.InsertedItemSymbol.DragOverButton = hitGroup;
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;
                        UpdateInsertedItemSymbol(hitGroup, ptMouse);
                        ReorderZIndex();
                    }
                    else if (draggedData.DraggedItem != null && draggedData.DraggedItem is TaskButton)
                    {
                        // Groups are scanned from last to first, so the rightmost group whose left
                        // edge is at or left of the cursor takes the button, including when the
                        // cursor is in the gap after it. Groups with no parent are skipped. When
                        // no group qualifies the event is left unchanged.
                        Point ptMouse = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
                        for (int nIndex = TaskGroups.Count() - 1; nIndex >= 0; nIndex--)
                        {
                            TaskGroup hitGroup = TaskGroups[nIndex];

                            if (hitGroup.Parent == null)
                                continue;

                            Rect rectBounds = hitGroup.BoundsAtMDIFrame;
                            if (ptMouse.X >= rectBounds.Left)
                            {
                                hitGroup.ItemDragOver(e);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // A DraggedData holding neither a TaskGroup nor a TaskButton is refused.
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }
        #endregion DragOver
        #region Drop
        /// <summary>
        /// A drop ends the drag without a DragLeave, so the scroll timers stop here; the preview
        /// also runs when a task group below takes the drop.
        /// </summary>
        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);
            m_DragEventArg = null;
            DestroyDetectDragScrollingTimer();
            DestroyDragScrollingTimer();
        }
        /// <summary>
        /// Repeats the DragOver target search for a dragged group and then moves it within
        /// TaskGroups or inserts it; a dragged TaskButton is handed to the rightmost group starting
        /// left of the cursor.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data != null)
            {
                string[] sFormats = e.Data.GetFormats();

                if (sFormats != null && sFormats.Length > 0)
                {
                    object objData = e.Data.GetData(sFormats[0]);
                    if (objData != null && objData is DraggedData)
                    {
                        DraggedData draggedData = objData as DraggedData;
                        if (draggedData.DraggedItem != null && draggedData.DraggedItem is TaskGroup)
                        {
                            TaskGroup draggedGroup = draggedData.DraggedItem as TaskGroup;

                            // Effects is set to Move before the check below, so that check depends
                            // only on the insert index.
                            e.Effects = DragDropEffects.Move;
                            e.Handled = true;

                            Point ptMouse = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

                            UIElement hitGroup = null;

                            int nCount = TaskGroups.Count();
                            if (nCount > 0)
                            {
                                //HitTest to inner groups
                                hitGroup = HitTestItem(ptMouse, draggedGroup);
                                if (hitGroup == null)
                                {
                                    foreach (var group in TaskGroups)
                                    {
                                        var rectBounds = group.BoundsAtMDIFrame;
                                        if (ptMouse.X < rectBounds.Left)
                                        {
                                            hitGroup = group;
                                            break;
                                        }
                                    }
                                    if (hitGroup == null)
                                    {
                                        var lastGroup = TaskGroups[nCount - 1];
                                        var rectBounds = lastGroup.BoundsAtMDIFrame;
                                        if (ptMouse.X > rectBounds.Right)
                                        {
                                            hitGroup = lastGroup;
                                        }
                                    }
                                }
                            }
                            // GetInsertIndex returns -1 when there is no target or the target is
                            // not in TaskGroups, in which case nothing changes.
                            int nNewInsertIndex = GetInsertIndex(hitGroup, ptMouse);
                            if (nNewInsertIndex != -1 && e.Effects == DragDropEffects.Move)
                            {
                                // A group already in this panel is reordered; one from elsewhere
                                // is inserted, and InsertItem refuses it if the collection already
                                // holds it.
                                if (draggedGroup.Parent == this)
                                {
                                    MoveItem(nNewInsertIndex, draggedGroup);
                                }
                                else
                                {
                                    InsertItem(nNewInsertIndex, draggedGroup);
                                }
                            }
                        }
                        else if (draggedData.DraggedItem != null && draggedData.DraggedItem is TaskButton)
                        {
                            // Same right-to-left scan as in OnDragOver, so the group that showed
                            // drag feedback receives the drop.
                            Point ptMouse = e.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
                            for (int nIndex = TaskGroups.Count() - 1; nIndex >= 0; nIndex--)
                            {
                                TaskGroup hitGroup = TaskGroups[nIndex];

                                if (hitGroup.Parent == null)
                                    continue;

                                Rect rectBounds = hitGroup.BoundsAtMDIFrame;
                                if (ptMouse.X >= rectBounds.Left)
                                {
                                    hitGroup.ItemDrop(e);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Init
        /// <summary>
        /// The inventory is added once, after initialization and only outside design mode; the
        /// Contains check keeps it from being added twice.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (!DesignMode && !Children.Contains(m_TaskButtonsInventory))
            {
                Children.Add(m_TaskButtonsInventory);
            }
        }
        #endregion Init
        #region Mouse Event Handler
        /// <summary>
        /// Entering with the left button held is part of an ongoing press or drag, so hover state
        /// is not set then.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (e.LeftButton == MouseButtonState.Pressed) return;
            Hit = true;
            m_bLeftDownHitButton = false;
        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            UIElement elementParent = Parent as UIElement;
            if (elementParent == null) return;
        }
        /// <summary>
        /// The hover item is always cleared. Hit is kept only while a press that did not land on a
        /// group is held, so a panel slide continues after the mouse leaves.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            HitItem = null;
            if (e.LeftButton == MouseButtonState.Pressed && !m_bLeftDownHitButton)
                return;
            Hit = false;
        }
        /// <summary>
        /// Records the press point in two forms: the 2D point for the group-drag threshold and the
        /// X value for panel sliding. It also records the panel position and notes whether a
        /// visible group was under the cursor.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (this.Parent == null) return;

            Point ptLeftButtonDownCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            LeftButtonDownCursorPosAtMDIFrameCoord = ptLeftButtonDownCursorPosAtMDIFrame;

            foreach (TaskGroup group in TaskGroups)
            {
                if (DesignMode || group.Visibility == Visibility.Visible)
                {
                    if (group.HitTest())
                    {
                        m_bLeftDownHitButton = true;
                        break;
                    }
                }
            }

            Point ptAbsTopLeft = TallaTorUtil.ConvertPointToScreenCoord(this, new Point(0, 0));
            // The current panel position and the cursor X are kept as the base that MovingPanel
            // adds the horizontal travel to.
            m_dLeftButtonDownTaskBrowserPos = TallaTorDockingManager.TaskBrowserPanelPos;
            m_dLeftButtonDownCursorPosAtMDIFrame = m_dPreCursorPosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame().X;

        }
        /// <summary>
        /// Button release ends any slide and clears the press data so CanMove returns false until
        /// the next press.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            LeftButtonUp();
        }
        protected void LeftButtonUp()
        {
            ReleaseMouseCapture();
            // MovingControl is set only by MovingPanel, so this clears the moving state and
            // capture only after a real slide.
            if (TallaTorDockingManager.MovingControl)
            {
                // Moving task browser
                // We need updating settings when ending of the moving
                FinishMovingPanel();
            }
            m_bLeftDownHitButton = false;
            Reset();
        }
        /// <summary>
        /// Each move chooses one mode in order: start a group drag, continue or start a slide, or,
        /// with the left button up, update the cursor and hover state.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (TorsaVoToolItemManager.DuringDragging)
                return;

            // DoDragDrop blocks until the drag ends, so the cleanup after it runs after the drop
            // or cancel; DuringDragging makes moves during the drag return early.
            if (AllowDrag(e))
            {
                TorsaVoToolItemManager.DuringDragging = true;
                ReleaseMouseCapture();
                // Invalidating the press point makes AllowDrag return false for the rest of this
                // press.
                TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

                // Drag to change item position
                DraggedData data = new DraggedData();
                data.Source = this;
                data.DraggedItem = HitItem;
                DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();
                TorsaVoToolItemManager.DuringDragging = false;
            }
            else if (CanMove(e))
            {
                // Sliding begins once the press has moved 5 or more units horizontally, or
                // continues while this panel is the active moving control.
                MovingPanel(e);
            }
            else
            {
                // With no button pressed, the hover item is tested again; only when it changes is
                // each group told the new item so it can update its own hit state.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    SetCursor();
                    UIElement hitItem = HitTestItem();
                    if (HitItem != hitItem)
                    {
                        HitItem = hitItem;
                        foreach (UIElement item in Children)
                        {
                            if (item is TaskGroup)
                            {
                                TaskGroup group = item as TaskGroup;
                                group.ResetHit(hitItem);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true while this panel is being moved, or when the left button is held and the
        /// cursor is at least 5 units horizontally from the press point. Example: press at X=200,
        /// cursor at 204 gives 4 and false; at 205 it gives 5 and true.
        /// </summary>
        public bool CanMove(MouseEventArgs e)
        {
            // Determine whether the task browser is moving by mouse
            if (TallaTorDockingManager.MovingControl && 
                TallaTorDockingManager.ForcedActiveControl == this)
                return true;

            // Check whether should start sliding operation?
            if (Double.IsNaN(m_dLeftButtonDownCursorPosAtMDIFrame))
                return false;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

            double dMoveDistance = Math.Abs(ptMousePosAtMDIFrame.X - m_dLeftButtonDownCursorPosAtMDIFrame);
            if (e.LeftButton == MouseButtonState.Pressed && dMoveDistance >= 5)
                return true;
            return false;
        }
        /// <summary>
        /// Arrow when the extended panel cannot scroll or the mouse is not over the panel; hand
        /// while sliding or after the slide threshold is passed; arrow over a visible group; hand
        /// elsewhere on the panel.
        /// </summary>
        public virtual void SetCursor()
        {
            // Determine whether the operation of sliding task panel is operatable?
            if (!((BottomExtendedPanel)TallaTorDockingManager.MDIParent.BottomExtendedPanel).IsScrollable())
            {
                Cursor = Cursors.Arrow;
                return;
            }

            // When closing, mouse leaves, etc..Affecting these cases, they should be resetted.
            if (!Hit)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            if (TallaTorDockingManager.MovingControl && TallaTorDockingManager.ForcedActiveControl == this)
            {
                Cursor = Cursors.Hand;
                return;
            }

            if (!Double.IsNaN(m_dLeftButtonDownCursorPosAtMDIFrame))
            {
                Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

                double dMoveDistance = Math.Abs(ptMousePosAtMDIFrame.X - m_dLeftButtonDownCursorPosAtMDIFrame);
                if (Mouse.LeftButton == MouseButtonState.Pressed && dMoveDistance >= 5)
                {
                    Cursor = Cursors.Hand;
                    return;
                }
            }
            foreach (TaskGroup group in TaskGroups)
            {
                if (DesignMode || group.Visibility == Visibility.Visible)
                {
                    if (group.HitTest())
                    {
                        Cursor = Cursors.Arrow;
                        return;
                    }
                }
            }
            // Empty panel area can be grabbed to slide.
            Cursor = Cursors.Hand;
        }
        #endregion Mouse Event Handler
        #region Internal Property
        /// <summary>
        /// Set on mouse enter and cleared on leave; SetCursor shows the arrow when it is false.
        /// </summary>
        internal bool Hit
        {
            get { return m_bHit; }
            set { m_bHit = value; }
        }
        /// <summary>
        /// Asks each visible group, in Children order, for an element under the mouse and returns
        /// the first found, or null.
        /// </summary>
        internal UIElement HitTestItem()
        {
            foreach (UIElement item in Children)
            {
                if (DesignMode || item.Visibility == Visibility.Visible)
                {
                    if (item is TaskGroup)
                    {
                        TaskGroup group = item as TaskGroup;
                        UIElement elementGroup = group.HitTestItem();
                        if (elementGroup != null)
                            return elementGroup;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Point-based hit test used by Drop; it skips the dragged group so it cannot be its own
        /// target and ignores visibility.
        /// </summary>
        private UIElement HitTestItem(Point ptMousePosAtMDIFrame, UIElement excludedItem)
        {
            foreach (UIElement item in Children)
            {
                if (item == excludedItem) continue;
                if (item is TaskGroup)
                {
                    TaskGroup group = item as TaskGroup;
                    if (group.HitTest(ptMousePosAtMDIFrame))
                        return group;
                }
            }
            return null;
        }
        #endregion Internal Property
        #region Private Method
        /// <summary>
        /// NaN press values make CanMove and SetCursor treat the mouse as not pressed on this
        /// panel.
        /// </summary>
        protected void Reset()
        {
            m_dLeftButtonDownCursorPosAtMDIFrame = double.NaN;
            m_dLeftButtonDownTaskBrowserPos = double.NaN;
            m_dPreCursorPosAtMDIFrame = double.NaN;
        }
        #endregion Private Method
        #region Layout -- Protected Methods
        /// <summary>
        /// Places visible groups left to right with TasksGroupGap between them, each arranged at
        /// its own Width and Height.
        /// </summary>
        private void RelayoutItems()
        {
            Size size = MeasureSize(Height);

            // Outside design mode the row is centred: with Width 800 and a measured width of 500,
            // the first group starts at 150 + TasksGroupStartOffset. The clamp below keeps it from
            // starting left of the start offset when the panel is narrower than its content.
            double dLeftOffset = DesignMode ? FlexParameters.TasksGroupStartOffset :
                (Width - size.Width) / 2 + FlexParameters.TasksGroupStartOffset;

            dLeftOffset = Math.Max(dLeftOffset, FlexParameters.TasksGroupStartOffset);
            // Groups are centred vertically using the common group height from ReCalculateSize,
            // never above the top edge.
            double dTopOffset = Math.Max(0, (Height - GroupHeight) / 2);

            foreach (TaskGroup group in TaskGroups)
            {
                if (group.Parent != this)
                    continue;
                if (DesignMode || group.Visibility == Visibility.Visible)
                {
                    // Group Width and Height were set by ReCalculateSize in the measure pass, so
                    // that pass must run first.
                    Rect rect = new Rect(dLeftOffset, dTopOffset, group.Width, group.Height);
                    group.Arrange(rect);

                    dLeftOffset += group.Width + FlexParameters.TasksGroupGap;
                }
            }
        }

        /// <summary>
        /// Gives all visible groups one height so they line up: a first pass finds the tallest
        /// group and tallest header, a second sets each group to its own desired width and the
        /// tallest height.
        /// </summary>
        private void ReCalculateSize()
        {
            // Reset to 0 so that with no visible groups both heights are 0.
            m_dGroupHeaderHeight = 0;
            m_dGroupHeight = 0;

            Size desiredSize;
            foreach (TaskGroup group in TaskGroups)
            {
                if (group.Parent != this)
                    continue;

                if (DesignMode || group.Visibility == Visibility.Visible)
                {
                    desiredSize = group.MeasureSize(Height);
                    m_dGroupHeight = Math.Max(m_dGroupHeight, desiredSize.Height);
                    if (group.Header != null)
                    {
                        m_dGroupHeaderHeight = Math.Max(m_dGroupHeaderHeight, group.Header.MeasureSize().Height);
                    }
                }
            }
            foreach (TaskGroup group in TaskGroups)
            {
                if (group.Parent != this)
                    continue;

                if (DesignMode || group.Visibility == Visibility.Visible)
                {
                    desiredSize = group.MeasureSize(Height);
                    group.InvalidateMeasure();
                    group.Width = desiredSize.Width;
                    // Example: desired heights 80, 95 and 70 make all three groups 95 high.
                    group.Height = m_dGroupHeight;
                    group.Margin = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// Makes the group children match TaskGroups: groups no longer in the collection are
        /// removed, hidden groups are detached outside design mode, and visible groups not yet in
        /// this panel are inserted. A change resizes and refreshes the panel.
        /// </summary>
        protected void ReloadItems()
        {
            bool bChildrenChanged = false;
            int nIndex = 0;
            int nCount = Children.Count;
            // Walks backwards so removing a child does not shift the indexes still to be visited.
            for (nIndex = nCount - 1; nIndex >= 0; nIndex--)
            {
                UIElement item = Children[nIndex];
                if (item != null && item is TaskGroup)
                {
                    TaskGroup group = item as TaskGroup;
                    if (!TaskGroups.Contains(group))
                    {
                        Children.Remove(group);
                        bChildrenChanged = true;
                    }
                }
            }
            // nIndex counts only visible groups, so a newly attached group is inserted at its
            // position among them. Example: groups A (visible), B (hidden), C (visible) put C at
            // index 1.
            nIndex = 0;
            foreach (UIElement item in TaskGroups)
            {
                if (item is TaskGroup)
                {
                    TaskGroup group = item as TaskGroup;
                    // Hidden groups are detached rather than kept, so MeasureSize and
                    // RelayoutItems see only visible groups as children.
                    if (!DesignMode && group.Visibility != Visibility.Visible)
                    {
                        if (group.Parent != null)
                        {
                            TallaTorUtil.DisConnectFromParent(group);
                            bChildrenChanged = true;
                        }
                    }
                    else
                    {
                        if (group.Parent != this)
                        {
                            TallaTorUtil.DisConnectFromParent(group);
                            // A group is detached from any other parent before insertion, since an
                            // element can have only one visual parent.
                            Children.Insert(nIndex, group);
                            bChildrenChanged = true;
                        }
                        nIndex++;
                    }
                }
            }
            // The resize only happens when Height is explicit, because MeasureSize returns
            // Size.Empty for a NaN height.
            if (bChildrenChanged)
            {
                Size size = MeasureSize(Height);
                if (!size.IsEmpty)
                {
                    InvalidateMeasure();
                    Width = size.Width;
                    Height = size.Height;
                    Refresh();
                }
            }

            // The button inventory is reloaded on every call, even when no group changed.
            if (!DesignMode)
            {
                m_TaskButtonsInventory.LoadInventory();
            }
        }
        #endregion  Layout -- Protected Methods
        #region MovingPanel
        /// <summary>
        /// Slides the panel by scrolling the MDI parent's extended scroll bar: the new position is
        /// the negated sum of the panel position at press time and the cursor's horizontal travel.
        /// </summary>
        protected void MovingPanel(MouseEventArgs e)
        {
            //Remove control from 'active' target list when it is leaving from mdiframe area with moving
            if (this.Parent == null) return;

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            // Moves with the cursor outside the MDI frame are ignored, so the panel stays where it
            // was.
            if (!TallaTorDockingManager.MDIParent.MDIFrame.BoundsAtMDIFrame.Contains(ptMousePosAtMDIFrame))
            {
                return;
            }
            // Capture keeps mouse moves arriving while the cursor runs ahead of the panel.
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }
            TallaTorUtil.SetFocus(this);
            TallaTorDockingManager.ForcedActiveControl = this;

            // Example: press-time position -300 and a cursor moved 40 to the right give -(-300 +
            // 40) = 260.
            double dScrollPosition = -(m_dLeftButtonDownTaskBrowserPos +
                (ptMousePosAtMDIFrame.X - m_dLeftButtonDownCursorPosAtMDIFrame));

            TallaTorDockingManager.MDIParent.ScrollExtendedScrollBar(dScrollPosition);
            // Setting MovingControl makes CanMove keep returning true and tells LeftButtonUp to
            // call FinishMovingPanel.
            TallaTorDockingManager.MovingControl = true;
        }
        /// <summary>
        /// Clears the global moving state that MovingPanel set and gives up the mouse capture.
        /// </summary>
        protected void FinishMovingPanel()
        {
            TallaTorDockingManager.MovingControl = false;
            TallaTorDockingManager.ForcedActiveControl = null;
            ReleaseMouseCapture();
        }
        #endregion MovingPanel
        #region Flags
        /// <summary>
        /// Set while Children are copied into TaskGroups, so the resulting collection events do not
        /// reload Children mid-copy.
        /// </summary>
        internal bool DuringChildrenChanged
        {
            get { return m_bDuringChildrenChanged; }
            set { m_bDuringChildrenChanged = value; }
        }
        internal bool DuringReloadItems
        {
            get { return m_bDuringReloadItems; }
            set { m_bDuringReloadItems = value; }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DuringLayout
        {
            get { return m_bDuringLayout; }
            set { m_bDuringLayout = value; }
        }
        #endregion Flags
        #region Internal property
        /// <summary>
        /// Turns dropping on or off for the panel and every group it holds.
        /// </summary>
        internal void EnableDrop(bool bEnableDrop)
        {
            AllowDrop = bEnableDrop;
            foreach (TaskGroup group in TaskGroups)
            {
                group.EnableDrop(bEnableDrop);
            }
        }
        /// <summary>
        /// Gives children rising Z-indexes in Children order, then puts the insertion marker above
        /// all of them when it belongs to this panel, so it is drawn over the groups.
        /// </summary>
        internal void ReorderZIndex()
        {
            int nZIndex = 0;

            nZIndex = 0;
            for (int i = 0; i < Children.Count; i++)
            {
                UIElement item = Children[i];
                if (item == null || item == TorsaVoToolItemManager.InsertedItemSymbol)
                    continue;
                Panel.SetZIndex(item, nZIndex);
                nZIndex++;
            }
            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
            {
                Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nZIndex++);
            }
        }
        /// <summary>
        /// Shows the insertion marker at the left edge of the hit element when the cursor is in its
        /// left half and at the right edge otherwise, centred vertically with the element's height.
        /// Example: bounds Left 100, width 120, cursor at 50 relative to the element gives X = 100.
        /// </summary>
        private void UpdateInsertedItemSymbol(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            if (hitItem == null) return;

            Point ptMousePosAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);

            Point ptRel = TallaTorUtil.ConvertPointFromScreenCoord(hitItem, ptMousePosAtScreenCoord);

            Rect rectBounds = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
            if (rectBounds.IsEmpty) 
                return;

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rectBounds.Height;
            TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;
            double dY = rectBounds.Top + rectBounds.Height / 2;
            double dX = double.NaN;

            // Uses the same half-width rule as GetInsertIndex, so the marker shows where the drop
            // will go.
            if (ptRel.X <= rectBounds.Width / 2)
            {
                dX = rectBounds.Left;
            }
            else
            {
                dX = rectBounds.Right;
            }

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.INSERT;
            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(dX, dY);

        }
        /// <summary>
        /// Moves a group to an insert position counted before removal; index Count means after the
        /// last group. Out-of-range or unknown input is ignored.
        /// </summary>
        private void MoveItem(int nIndex, TaskGroup group)
        {
            if (!TaskGroups.Contains(group))
                return;
            if (nIndex < 0 || nIndex > TaskGroups.Count()) 
                return;
            int nOldIndex = TaskGroups.IndexOf(group);

            if (nOldIndex == nIndex)
                return;
            // Moving left: removal does not shift the target. Example: A,B,C,D with C (2) to index
            // 0 gives C,A,B,D.
            if (nOldIndex > nIndex)
            {
                TaskGroups.Remove(group);
                TaskGroups.Insert(nIndex, group);

            }
            else
            {
                // Moving right: removal shifts later groups left by one, so the index drops by
                // one. Example: A,B,C,D with A (0) to index 3 removes A giving B,C,D, then inserts
                // at 2 giving B,C,A,D. Index old + 1 leaves the order unchanged.
                TaskGroups.Remove(group);
                TaskGroups.Insert(nIndex - 1, group);
            }
        }
        /// <summary>
        /// Adds a group from outside at a position; null, a group already present, or an index
        /// outside 0..Count are ignored. The insert raises CollectionChanged, which reloads
        /// Children.
        /// </summary>
        internal void InsertItem(int nIndex, TaskGroup group)
        {
            if (group == null)
                return;
            if (TaskGroups.Contains(@group))
                return;
            if (nIndex < 0 ||
                nIndex > TaskGroups.Count()) return;
            // Index Count appends at the end.
            TaskGroups.Insert(nIndex, group);
        }
        /// <summary>
        /// Removes a group (its CollectionChanged reload detaches the child) and then resizes the
        /// panel, except during layout import cleanup.
        /// </summary>
        internal void DeleteItem(UIElement item)
        {
            TaskGroup group = item as TaskGroup;
            if (group == null || !TaskGroups.Contains(group))
                return;
            TaskGroups.Remove(group);
            if (TallaTorDockingManager.DuringCleanupWhenImportLayout)
                return;

            Size size = MeasureSize(Height);
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
                Refresh();
            }
        }
        /// <summary>
        /// Turns a target group and cursor into an insert index: the group's index, plus one when
        /// the cursor is in the group's right half. Example: target at index 2, width 120, cursor
        /// at 80 relative to it gives 3.
        /// </summary>
        private int GetInsertIndex(UIElement hitGroup, Point ptMousePosAtMDIFrame)
        {
            if (hitGroup == null || !(hitGroup is TaskGroup))
                return -1;

            Point ptMousePosAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame);

            Point ptRel = TallaTorUtil.ConvertPointFromScreenCoord(hitGroup, ptMousePosAtScreenCoord);
            int nIndex = TaskGroups.IndexOf(hitGroup as TaskGroup);
            if (nIndex == -1)
                return -1;

            Rect rectBounds = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitGroup, DesignMode);
            if (rectBounds.IsEmpty)
                return -1;

            // The cursor X is relative to the group, and the bounds give its width, so this
            // compares against the group's centre.
            if (ptRel.X > rectBounds.Width / 2) 
                nIndex++;

            return nIndex;
        }
        /// <summary>
        /// A group drag needs customization mode, a left button held, a TaskGroup under the mouse
        /// at the last hover test, a valid press point, and Ctrl not as the only modifier; Ctrl
        /// together with another key does not block it.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control || !TorsaVoToolItemManager.CustomizationMode ||
                e.LeftButton != MouseButtonState.Pressed || HitItem == null || !(HitItem is TaskGroup))
                return false;

            Point ptLeftButtonDownCursorPosAtMDIFrameCoord = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bIsInvalid = TallaTor.MathUtil.MyUtil.IsPointInvalid(ptLeftButtonDownCursorPosAtMDIFrameCoord);
            if (bIsInvalid)
                return false;

            Point ptMousePosAtMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();
            double dX = Math.Abs(ptMousePosAtMDIFrameCoord.X - ptLeftButtonDownCursorPosAtMDIFrameCoord.X);
            double dY = Math.Abs(ptMousePosAtMDIFrameCoord.Y - ptLeftButtonDownCursorPosAtMDIFrameCoord.Y);

            // Moving 5 or more units on either axis starts the drag, unlike CanMove, which checks
            // only X.
            if (dX >= 5 || dY >= 5)
                return true;

            return false;
        }
        #endregion Internal property
        #region Internal HitTestItem Property
        internal UIElement HitItem
        {
            get { return m_HitItem; }
            set { m_HitItem = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set { m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value; }
        }
#endregion HitTestItem Property

        #region Settings
        /// <summary>
        /// Only when the MDI parent has no panel settings: creates this panel's settings once,
        /// registers them with the parent, and has each group load its own.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if (TallaTorDockingManager.MDIParent.Settings.TaskPanelSettings == null)
            {
                if (m_Settings == null)
                {
                    m_Settings = new TaskPanelSettings();
                    TallaTorDockingManager.MDIParent.Settings.TaskPanelSettings = m_Settings;
                }

                for (int i = 0; i < TaskGroups.Count(); i++)
                {
                    TaskGroup group = TaskGroups[i];
                    group.LoadSettings();
                }
            }
        }
        /// <summary>
        /// Writes the group order into the settings, marks them loaded and lets each group save.
        /// Nothing is saved in design mode, before the first layout is done, or without settings.
        /// </summary>
        internal virtual void SaveSettings()
        {
            if (DesignMode) return;

            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
                return;
            if (Settings == null) return;
            UpdateItemsInfoForSettings(ref m_Settings);
            // Loaded lets LoadItems tell saved settings with no groups (VIDs null) from settings
            // never saved, so an empty panel is restored as empty.
            Settings.Loaded = true;
            foreach (TaskGroup group in TaskGroups)
            {
                group.SaveSettings();
            }
        }
        /// <summary>
        /// Takes the default ID list once: later calls return at once, and an empty panel records
        /// nothing, so a later call can still take it. Each group also saves its own defaults.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs != null)
                return;

            int nItemCount = TaskGroups.Count();
            if (nItemCount == 0)
                return;
            List<long> lsVisibleItemIDs = new List<long>();
            foreach (TaskGroup section in TaskGroups)
            {
                if (section != null)
                {
                    TaskGroup singleSection = section;
                    if (singleSection != null)
                    {
                        singleSection.SaveDefaultSettings();
                        lsVisibleItemIDs.Add(singleSection.ID);
                    }
                    else
                    {
                        lsVisibleItemIDs.Add(-1L);
                    }
                }
            }
            if (lsVisibleItemIDs.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[lsVisibleItemIDs.Count];
                lsVisibleItemIDs.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }
        /// <summary>
        /// Rebuilds TaskGroups from the saved default IDs, skipping IDs the item manager cannot
        /// resolve, then reloads children, restores each group's defaults and refits the size.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs == null)
                return;

            // The flag stops each Clear and Add from reloading Children; one ReloadItems runs
            // after it is cleared.
            DuringReloadItems = true;
            TaskGroups.Clear();
            if (m_lsDefaultVisibleItemIDs != null)
            {
                TaskGroup group;
                foreach (long nVid in m_lsDefaultVisibleItemIDs)
                {
                    if (TorsaVoToolItemManager.GetTaskGroup(nVid, out group))
                    {
                        TaskGroups.Add(group);
                        group.LoadSettings();
                    }
                }
            }
            DuringReloadItems = false;
            ReloadItems();

            foreach (TaskGroup group in TaskGroups)
            {
                group.RestoreDefaultSettings();
            }

            Size size = MeasureSize(Height);
            if (!size.IsEmpty)
            {
                Width = size.Width;
                Height = size.Height;
            }
        }
        /// <summary>
        /// Always returns true. Defaults are taken first, so they reflect the groups before stored
        /// settings replace them.
        /// </summary>
        internal virtual bool LoadSettings()
        {
            if (DesignMode) return true;

            SaveDefaultSettings();

            if (TallaTorDockingManager.MDIParent.Settings.TaskPanelSettings == null)
            {
                // Create new settings for this toolbar.
                CreateSettings();

                return true;
            }
            else
            {
                // The panel uses the MDI parent's settings object itself, so SaveSettings writes
                // into that shared object.
                Settings = TallaTorDockingManager.MDIParent.Settings.TaskPanelSettings;
                LoadItems();
                ReloadItems();
                return true;
            }
        }
        /// <summary>
        /// Replaces the groups with those listed in the settings' IDs when IDs exist or the
        /// settings were saved before; with no settings, or settings never saved and without IDs,
        /// the current groups stay.
        /// </summary>
        protected virtual void LoadItems()
        {
            if (Settings != null &&
                (Settings.VIDs != null || Settings.Loaded))
            {
                // The flag makes the Clear and each Add skip reloading; callers such as
                // LoadSettings call ReloadItems afterwards.
                DuringReloadItems = true;
                TaskGroups.Clear();
                if (Settings.VIDs != null)
                {
                    TaskGroup group;
                    foreach (long nVid in Settings.VIDs)
                    {
                        if (TorsaVoToolItemManager.GetTaskGroup(nVid, out group))
                        {
                            TaskGroups.Add(group);
                            group.LoadSettings();
                        }
                    }
                }
                DuringReloadItems = false;
             }
        }
        /// <summary>
        /// Writes the current group IDs in order, or null when there are none, into the given
        /// settings.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref TaskPanelSettings settings)
        {
            if (settings == null) return;

            // When customization is not allowed, the default list is saved instead of the current
            // groups, so the stored order stays at its defaults.
            if (!TorsaVoToolItemManager.Customizationable)
            {
                if (m_lsDefaultVisibleItemIDs != null && m_lsDefaultVisibleItemIDs.Length > 0)
                {
                    settings.VIDs = new long[m_lsDefaultVisibleItemIDs.Length];
                    m_lsDefaultVisibleItemIDs.CopyTo(settings.VIDs, 0);
                }
                else
                {
                    settings.VIDs = null;
                }
                return;
            }

            int nItemCount = TaskGroups.Count();
            if (nItemCount == 0)
            {
                settings.VIDs = null;
                return;
            }
            List<long> lsVisibleItemIDs = new List<long>();
            foreach (TaskGroup section in TaskGroups)
            {
                if (section != null)
                {
                    TaskGroup singleSection = section;
                    if (singleSection != null)
                    {
                        lsVisibleItemIDs.Add(singleSection.ID);
                    }
                    else
                    {
                        lsVisibleItemIDs.Add(-1L);
                    }
                }
            }
            if (lsVisibleItemIDs.Count > 0)
            {
                settings.VIDs = new long[lsVisibleItemIDs.Count];
                lsVisibleItemIDs.CopyTo(settings.VIDs);
            }
            else
            {
                settings.VIDs = null;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TaskPanelSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }
#endregion Settings
        #region Drag scrolling
        /// <summary>
        /// True when the last drag position is within DragScrollingDistance of the MDI frame's left
        /// or right edge; false when no drag is active.
        /// </summary>
        private bool IsInsideScrollingArea()
        {
            if (m_DragEventArg == null)
                return false;
            Point ptMousePosAtMDIFrame = m_DragEventArg.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            double dMDIFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            if (ptMousePosAtMDIFrame.X <= FlexParameters.DragScrollingDistance || ptMousePosAtMDIFrame.X >=
                dMDIFrameWidth - FlexParameters.DragScrollingDistance)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Starts the delay before auto-scroll; it does nothing if the timer already exists, so
        /// repeated DragOver events do not restart the delay.
        /// </summary>
        public void CreateDetectDragScrollingTimer()
        {
            if (m_DetectDragScrollingTimer != null)
                return;
            TimerCallback callback = new TimerCallback(DetectDragScrollingTimer_Elapsed);
            m_DetectDragScrollingTimer = new Timer(callback);
            m_DetectDragScrollingTimer.Change(m_nDetectDragScrollingTimerInterval, m_nDetectDragScrollingTimerInterval);
        }
        public void DestroyDetectDragScrollingTimer()
        {
            if (m_DetectDragScrollingTimer == null)
                return;

            // Change with -1 (Timeout.Infinite) stops further ticks before the timer is disposed.
            m_DetectDragScrollingTimer.Change(-1, -1);
            m_DetectDragScrollingTimer.Dispose();
            m_DetectDragScrollingTimer = null;
        }
        /// <summary>
        /// System.Threading.Timer calls back on a pool thread, so the work is posted to the MDI
        /// parent's dispatcher at Send priority; a callback arriving after the field was cleared
        /// does nothing.
        /// </summary>
        protected void DetectDragScrollingTimer_Elapsed(object arg)
        {
            if (m_DetectDragScrollingTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new Action(delegate()
                {
                    DetectDragScrolling(this);
                }));
        }
        internal static void DetectDragScrolling(SurfaceSliderTasksPanel taskPanel)
        {
            taskPanel.DetectDragScrolling();
        }
        /// <summary>
        /// One-shot by design: the detect timer is destroyed at its first tick, and the scrolling
        /// timer starts only if the cursor is still in an edge zone.
        /// </summary>
        internal void DetectDragScrolling()
        {
            DestroyDetectDragScrollingTimer();
            if (IsInsideScrollingArea())
            {
                CreateDragScrollingTimer();
            }
        }
        /// <summary>
        /// Starts the repeating scroll tick; it does nothing if scrolling already runs.
        /// </summary>
        public void CreateDragScrollingTimer()
        {
            if (m_DragScrollingTimer != null)
                return;
            TimerCallback callback = new TimerCallback(DragScrollingTimer_Elapsed);
            m_DragScrollingTimer = new Timer(callback);
            m_DragScrollingTimer.Change(m_nDragScrollingTimerInterval, m_nDragScrollingTimerInterval);
        }
        public void DestroyDragScrollingTimer()
        {
            if (m_DragScrollingTimer == null)
                return;

            m_DragScrollingTimer.Change(-1, -1);
            m_DragScrollingTimer.Dispose();
            m_DragScrollingTimer = null;
        }
        protected void DragScrollingTimer_Elapsed(object arg)
        {
            if (m_DragScrollingTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new Action(delegate()
                {
                    DragScrolling(this);
                }));
        }
        internal static void DragScrolling(SurfaceSliderTasksPanel taskPanel)
        {
            taskPanel.DragScrolling();
        }
        /// <summary>
        /// Each tick shifts the panel by DragScrollingDistance: near the left edge its left
        /// coordinate grows, near the right edge it shrinks. Example: Left -200 near the left edge
        /// becomes -200 + distance, and the scroll bar gets the negated value. Outside both zones
        /// nothing happens.
        /// </summary>
        protected void DragScrolling()
        {
            if (m_DragEventArg == null)
                return;
            Point ptMousePosAtMDIFrame = m_DragEventArg.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            double dMDIFrameWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
            double dCurrentPos = BoundsAtMDIFrame.Left;
            if (ptMousePosAtMDIFrame.X <= FlexParameters.DragScrollingDistance)
            {
                dCurrentPos += FlexParameters.DragScrollingDistance;
            }
            else if (ptMousePosAtMDIFrame.X >= dMDIFrameWidth - FlexParameters.DragScrollingDistance)
            {
                dCurrentPos -= FlexParameters.DragScrollingDistance;
            }
            else
            {
                return;
            }
            // The scroll bar takes the negated left coordinate.
            TallaTorDockingManager.MDIParent.ScrollExtendedScrollBar(-dCurrentPos);
        }
        #endregion Drag scrolling
        /// <summary>
        /// Valid after ReCalculateSize; 0 when no visible group exists.
        /// </summary>
        internal double GroupHeaderHeight
        {
            get { return m_dGroupHeaderHeight; }
        }
        internal double GroupHeight
        {
            get { return m_dGroupHeight; }
        }

        #region TaskButtonsInventory
        internal TaskButtonsInventory TaskButtonsInventory
        {
            get { return m_TaskButtonsInventory; }
        }
        #endregion TaskButtonsInventory
        /// <summary>
        /// Has each group refresh its header.
        /// </summary>
        internal void UpdateAllItems()
        {
            foreach (TaskGroup group in TaskGroups)
            {
                group.UpdateHeader();
            }
        }
    }
}
