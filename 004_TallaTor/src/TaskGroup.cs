/*
 * Lays out a header and a list of task buttons inside a WPF panel. The buttons are packed into
 * square sets that stack down the height of the parent SurfaceSliderTasksPanel and then wrap into
 * further columns. Items is the ordered source of truth: its change handler keeps button ownership
 * and the saved ID list current, and ReloadItems makes Children follow it. In customization mode
 * buttons can be dragged out of a group and moved or copied into one, with an insertion symbol,
 * scrolling at the frame edges and a timed slide animation. Several During flags stop these paths
 * from re-entering one another.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;

using TallaTor.SystemManager;
using TallaTor.MathUtil;

namespace TallaTor
{
    /// <summary>
    /// A Panel subclass that does its own measuring and arranging of TaskButton children; the
    /// attributes only expose it in a designer toolbox.
    /// </summary>
    [DesignTimeVisible(true)]
    [ToolboxItem(true)]
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    public class TaskGroup : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Registered in the static constructor. Except for the ID, each CLR wrapper below first
        /// looks up a per-ID customization setting through TorsaVoToolItemManager and returns that
        /// value when present, so the stored dependency value is only the fallback.
        /// </summary>
        protected static readonly DependencyProperty TextProperty;
        protected static readonly DependencyProperty FontSizeProperty;
        protected static readonly DependencyProperty FontStyleProperty;
        protected static readonly DependencyProperty FontProperty;
        protected static readonly DependencyProperty FontWeightProperty;
        protected static readonly DependencyProperty FontColorProperty;
        /// <summary>
        /// Backs the ID property. Its default of -1 marks a group with no assigned ID;
        /// CreateSettings replaces it with a generated one.
        /// </summary>
        protected static readonly DependencyProperty IdentityProperty;
        protected static readonly DependencyProperty AlignmentProperty;

        /// <summary>
        /// Items is read-only from outside: only code holding this key can assign the collection,
        /// which the constructor does once per instance.
        /// </summary>
        protected static readonly DependencyPropertyKey ItemsPropertyKey;
        protected static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Milliseconds for System.Threading timers. The detect timer waits this long at a frame
        /// edge before scrolling starts; the scrolling timer then fires at the shorter interval
        /// below.
        /// </summary>
        private int m_nDetectDragScrollingTimerInterval = 500;
        private int m_nDragScrollingTimerInterval = 10;

        /// <summary>
        /// The latest drag-over arguments, kept so timer callbacks can read the current mouse
        /// position. Drag leave and drop set it to null, which turns IsInsideScrollingArea and
        /// DragScrolling into no-ops.
        /// </summary>
        private DragEventArgs m_DragEventArg = null;
        private Timer m_DetectDragScrollingTimer = null;
        private Timer m_DragScrollingTimer = null;

        /// <summary>
        /// Persisted settings for this group, looked up or created by ID; VIDs holds the ordered
        /// button IDs.
        /// </summary>
        protected TaskGroupSettings m_Settings = null;
        
        
        /// <summary>
        /// Rectangle from the last call to the Arrange method below, read by Bounds in design mode.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// m_Header is whatever TaskGroupHeader is added as a visual child and is not the
        /// customization header. m_CustomizationHeader is created on demand by UpdateHeader. The
        /// Header property picks between them through UseDefaultSetting.
        /// </summary>
        private TaskGroupHeader m_Header = null;
        private TaskGroupHeader m_CustomizationHeader = null;
        
        /// <summary>
        /// The element under the mouse found by the last hover hit test: a TaskButton, the group
        /// itself, or null.
        /// </summary>
        private UIElement m_HitItem = null;

        /// <summary>
        /// Re-entry guards. DuringChildrenChanged and DuringReloadItems make
        /// Items_CollectionChanged skip its settings update and reload. DuringLayout makes Refresh
        /// return early. DuringAnimation freezes MeasureSize. m_bItemArrangeNotAllowed, or
        /// DuringAnimation, makes MeasureOverride and ArrangeOverride skip repositioning the
        /// buttons.
        /// </summary>
        private bool m_bDuringChildrenChanged = false;
        private bool m_bDuringReloadItems = false;
        private bool m_bDuringLayout = false;
        private bool m_bDuringAnimation = false;
        private bool m_bItemArrangeNotAllowed = false;

        /// <summary>
        /// Hover state read by OnRender to draw the customization outline.
        /// </summary>
        protected bool m_bHit = false;

        /// <summary>
        /// Mouse position in MDI frame coordinates at the last left-button press. OnMouseMove sets
        /// it to an invalid point once a drag starts, so AllowDrag refuses another drag until the
        /// next press.
        /// </summary>
        private Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord;

        // for animation
        private int m_nMaxAnimationSteps = FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Tick period of the animation timer in milliseconds. Each tick adds one step; the slide
        /// ends once the step passes m_nMaxAnimationSteps.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;
        private int m_nAnimationStep = 0;
        private Timer m_AnimationTimer = null;
        /// <summary>
        /// Short-lived thread used only to post the start of the animation back to the dispatcher;
        /// StartAnimationProc sets this back to null.
        /// </summary>
        private Thread m_ThreadStartAnimation = null;
        
        /// <summary>
        /// Brush built from FontColor, returned by FontBrush when no customized brush exists.
        /// </summary>
        private Brush m_brsFontBrush;
        /// <summary>
        /// Snapshot of the item IDs taken the first time SaveDefaultSettings sees a non-empty
        /// Items. It is used to restore defaults and, when customization is off, as the list that
        /// gets saved.
        /// </summary>
        private long[] m_lsDefaultVisibleItemIDs = null;

        /// <summary>
        /// Registers the group with TorsaVoToolItemManager, gives it its own Items collection and
        /// subscribes to its own, collection and theme events. Destroy undoes each of these steps.
        /// </summary>
        public TaskGroup()
        {
            if (this.DesignMode)
                this.Background = SystemColors.AppWorkspaceBrush;
            else
                this.Background = Brushes.Transparent;

            TorsaVoToolItemManager.AddTaskGroup(this);
            // The read-only property's metadata default is one collection instance shared by every
            // TaskGroup; setting a new one through the key gives each group its own list before
            // the CollectionChanged subscription below.
            SetValue(ItemsPropertyKey, new FlexCollection<TaskButton>());

            this.Initialized += TaskGroup_Initialized;
            this.SizeChanged += TaskGroup_SizeChanged;
            Items.CollectionChanged += Items_CollectionChanged;
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }

        /// <summary>
        /// The logical parent when it is a SurfaceSliderTasksPanel, otherwise null. Height,
        /// GroupHeight and GroupHeaderHeight read from it override this group's own values wherever
        /// it is present.
        /// </summary>
        protected SurfaceSliderTasksPanel TasksPanel
        {
            get
            {
                return this.Parent as SurfaceSliderTasksPanel;
            }
        }

        /// <summary>
        /// A change in this group's size shifts its siblings, so the parent panel is asked to
        /// refresh its whole layout.
        /// </summary>
        protected void TaskGroup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SurfaceSliderTasksPanel tasksPanel = TasksPanel;
            if (tasksPanel != null)
                tasksPanel.Refresh();
        }

        static TaskGroup()
        {
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items",
                typeof(FlexCollection<TaskButton>),
                typeof(TaskGroup),
                new PropertyMetadata(new FlexCollection<TaskButton>()));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;

            // Makes a theme style keyed by the TaskGroup type apply to this class instead of the
            // Panel default.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                   typeof(TaskGroup),
                   new FrameworkPropertyMetadata(typeof(TaskGroup)));
            
            IdentityProperty = DependencyProperty.Register("ID",
                typeof(System.Int64),
                typeof(TaskGroup), new PropertyMetadata((long)-1, IdentityChangedEvent));

            TextProperty = DependencyProperty.Register("Text",
                typeof(string),
                typeof(TaskGroup), new PropertyMetadata(null, TextChangedCallback));

            FontSizeProperty = DependencyProperty.Register("FontSize",
                typeof(double),
                typeof(TaskGroup), new PropertyMetadata(FlexParameters.TaskGroupFontSize, FontSizeChangedCallback));

            FontStyleProperty = DependencyProperty.Register("FontStyle",
                typeof(FontStyle),
                typeof(TaskGroup), new PropertyMetadata(FlexParameters.TaskGroupFontStyle, FontStyleChangedCallback));

            FontWeightProperty = DependencyProperty.Register("FontWeight",
                typeof(FontWeight),
                typeof(TaskGroup), new PropertyMetadata(FlexParameters.TaskGroupFontWeight, FontWeightChangedCallback));

            FontColorProperty = DependencyProperty.Register("FontColor",
                typeof(System.Windows.Media.Color),
                typeof(TaskGroup), new PropertyMetadata(FlexParameters.TaskGroupFontColor, FontColorChangedCallback));
            
            FontProperty = DependencyProperty.Register("Font",
                typeof(System.Windows.Media.FontFamily),
                typeof(TaskGroup), new PropertyMetadata(FlexParameters.TaskGroupFont, FontChangedCallback));

            AlignmentProperty = DependencyProperty.Register("Alignment",
                typeof(CONTENT_HORIZONTAL_ALIGNMENT),
                typeof(TaskGroup), new PropertyMetadata(CONTENT_HORIZONTAL_ALIGNMENT.LEFT, AlignmentChangedCallback));
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Clearing Items raises the collection change while the handler is still attached, so each
        /// button's visibility subscription and ownership are released before the handlers are
        /// removed. The parent panel is told last to drop this group.
        /// </summary>
        public void Destroy()
        {
            TorsaVoToolItemManager.RemoveTaskGroup(this);
            Items.Clear();

            this.Initialized -= TaskGroup_Initialized;
            this.SizeChanged -= TaskGroup_SizeChanged;
            Items.CollectionChanged -= Items_CollectionChanged;
            ResourcesManager.ThemeChanged -= Resource_ThemeChanged;

            if (TasksPanel != null)
                TasksPanel.DeleteItem(this);
        }

        /// <summary>
        /// Forces a synchronous arrange into Bounds. Width and Height are set to the bounds for the
        /// arrange, and are put back to NaN if they were NaN, so an auto-sized group stays
        /// auto-sized. It does nothing while the MDI parent is closing, when the bounds are empty,
        /// or inside layout; the last case covers the Refresh call at the end of RelayoutItems when
        /// ArrangeOverride runs it.
        /// </summary>
        public void Refresh()
        {
            if ((!DesignMode) && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            if (DuringLayout)
                return;

            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty)
                return;

            bool bWidthNaN = double.IsNaN(Width);
            bool bHeightNaN = double.IsNaN(Height);

            InvalidateMeasure();
            InvalidateVisual();
            
            Width = rectBounds.Width;
            Height = rectBounds.Height;

            Arrange(rectBounds);

            if (bWidthNaN)
                Width = double.NaN;

            if (bHeightNaN)
                Height = double.NaN;
        }

        /// <summary>
        /// A button shown or hidden changes which buttons are children and how much room they need,
        /// so the children, the group size, the header and item sizes and the positions are rebuilt
        /// in that order. It is ignored before initialization and while ReloadItems is already
        /// running.
        /// </summary>
        protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (!IsInitialized || DuringReloadItems)
                return;

            ReloadItems();
            UpdateSize();
            ReCalculateSize();
            RelayoutItems();
        }

        /// <summary>
        /// Re-reads every themed default, including the animation step count, then redraws. Setting
        /// each font property also fires its change callback.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            m_nMaxAnimationSteps = FlexParameters.MaxAnimationSteps;
            FontSize = FlexParameters.TaskGroupFontSize;
            FontColor = FlexParameters.TaskGroupFontColor;
            FontWeight = FlexParameters.TaskGroupFontWeight;
            FontStyle = FlexParameters.TaskGroupFontStyle;
            Font = FlexParameters.TaskGroupFont;

            Refresh();
            InvalidateVisual();
        }

        /// <summary>
        /// Each added FlexToolBarBaseButton gets the visibility handler and, unless it is a clone,
        /// has this collection as its Owner. A removed one loses both, but its Owner is cleared
        /// only if it still points here, so a button already taken over by another group keeps that
        /// owner.
        /// </summary>
        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                int nCount = e.OldItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    object oldItem = e.OldItems[i];
                    if (oldItem is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = oldItem as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent -= Item_VisibilityChanged;
                        
                        if ((!button.IsClonedItem) && (button.Owner == Items))
                            button.Owner = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                int nCount = e.NewItems.Count;
                for (int i = 0; i < nCount; i++)
                {
                    object newItem = e.NewItems[i];
                    if (newItem is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = newItem as FlexToolBarBaseButton;
                        button.VisibilityChangedEvent += Item_VisibilityChanged;

                        if (!button.IsClonedItem)
                            button.Owner = Items;
                    }
                }
            }

            // When a batch update is in progress the caller reloads once at the end, so per-change
            // saving and reloading are skipped here.
            if (DuringChildrenChanged || DuringReloadItems)
                return;

            UpdateItemsInfoForSettings(ref m_Settings);
            ReloadItems();
        }

        /// <summary>
        /// Adopts TaskButtons declared as XAML children into Items, but only when Items is still
        /// empty. DuringChildrenChanged is raised around the adds so that the collection handler
        /// does not save and reload once per button; a single ReloadItems follows.
        /// </summary>
        protected void TaskGroup_Initialized(object sender, EventArgs e)
        {
            if (Items.Count() > 0 || DuringReloadItems)
                return;

            FontBrush = new SolidColorBrush(FontColor);
            
            DuringChildrenChanged = true;
            foreach (UIElement uiElement in Children)
            {
                if (uiElement != null && uiElement is TaskButton)
                    Items.Add((TaskButton)uiElement);
            }
            DuringChildrenChanged = false;

            ReloadItems();

            double dAvailableHeight = Height;
            if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                dAvailableHeight = TasksPanel.Height;

            // The height comes from the parent panel's GroupHeight when set, otherwise from the
            // measured size; the width is always the measured one.
            Size measuredSize = MeasureSize(dAvailableHeight);
            if (measuredSize.IsEmpty)
                return;

            this.Width = measuredSize.Width;
            this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;
        }

        /// <summary>
        /// Height below the header band, with the band height taken from the parent panel when
        /// there is one.
        /// </summary>
        public double GetContentHeight()
        {
            return Height - GroupHeaderHeight;
        }

        /// <summary>
        /// Hides Panel.Arrange with new rather than overriding it, so the rectangle is recorded
        /// only when the call goes through a TaskGroup reference. Calls made through a UIElement
        /// reference, such as those from the layout system, go straight to the base method.
        /// </summary>
        public new void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }
        
        /// <summary>
        /// Sizes the active header and asks each visible button parented here to update its own
        /// size. The header height is its set Height, or the default when that is NaN; a customized
        /// header uses its measured height.
        /// </summary>
        private void ReCalculateSize()
        {
            if (Header != null)
            {
                double dHeaderHeight = double.IsNaN(Header.Height) ? FlexParameters.TaskGroupHeaderHeight : Header.Height;
                if (!UseDefaultSetting && Header != null)
                    dHeaderHeight = Header.MeasureSize().Height;

                Header.InvalidateMeasure();
                Header.Width = Width;
                Header.Height = dHeaderHeight;
            }

            foreach (TaskButton item in Items)
            {
                if (item.Parent != this)
                    continue;

                if (!DesignMode && item.Visibility != System.Windows.Visibility.Visible)
                    continue;

                item.UpdateSize();
            }
        }

        /// <summary>
        /// Places the header and the buttons using the same packing walk as MeasureSize. Each
        /// TaskButtonSet is one large-button square whose free slots depend on ButtonType. When the
        /// current set has no slot left, a new set is started one row lower, and wraps to the next
        /// column once its bottom would pass the parent panel's height minus the header.
        /// </summary>
        private void RelayoutItems()
        {
            double dHeaderHeight = GroupHeaderHeight;

            if (Header != null)
                Header.Arrange(new Rect(0, GroupHeaderHeight - Header.Height, Header.Width, Header.Height));

            TaskButtonSet taskButtonSet = new TaskButtonSet();
            taskButtonSet.Reset();

            double dAvailableHeight = TasksPanel.Height;
            short sCurrentSetXIndex = 0;
            short sCurrentSetYIndex = 0;

            foreach (TaskButton item in Items)
            {
                if (item.Parent != this)
                    continue;

                if (!DesignMode && item.Visibility != Visibility.Visible)
                    continue;

                double dX = double.NaN;
                double dY = double.NaN;

                Point availablePosition = taskButtonSet.GetAvailablePositon(item.ButtonType, true);

                if (TallaTorUtil.IsPointValid(availablePosition))
                {
                    // Inside a set, the slot offset is added to the set's origin. Sets are spaced
                    // by one large-button width plus the gap in both directions, since a set is
                    // square.
                    dX = availablePosition.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + availablePosition.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                }
                else
                {
                    // next set
                    sCurrentSetYIndex++;

                    // For example, with a large-button width of 48, a gap of 4, a panel height of
                    // 200 and a header of 20, there are 180 units of room. Row 1 needs 100 and row
                    // 2 needs 152, so both fit; row 3 needs 204, so the set wraps to column 1, row
                    // 0, which gives three sets per column.
                    if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                    {
                        sCurrentSetYIndex = 0;
                        sCurrentSetXIndex++;
                    }

                    // The fresh set must have its first slot claimed for this button, or the next
                    // button would be given the same slot; the button goes at the new set's
                    // origin.
                    taskButtonSet.Reset();
                    taskButtonSet.GetAvailablePositon(item.ButtonType, true);

                    dX = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                }

                item.Arrange(new Rect(dX, dY, item.Width, item.Height));
            }

            // When RelayoutItems is called from ArrangeOverride, DuringLayout is still true and
            // this Refresh returns at once.
            Refresh();
        }

        /// <summary>
        /// While a drop or animation is in progress, sizes are left alone so that buttons being
        /// slid are not resized under the animation.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (ItemArrangeNotAllowed)
                return base.MeasureOverride(availableSize);
                        
            DuringLayout = true;
            ReCalculateSize();
            DuringLayout = false;
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Header plus one row of large buttons, with no gap.
        /// </summary>
        internal static double MeasureMinimumHeight()
        {
            // At least one row
            return FlexParameters.TaskGroupHeaderHeight + FlexParameters.LargeTaskButtonWidth;
        }

        /// <summary>
        /// Repositions every button on each arrange pass unless a drop or animation has disabled
        /// it; the animation moves the buttons itself until DestroyAnimationTimer clears the flags.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (ItemArrangeNotAllowed)
                return arrangeSize;

            TallaTorUtil.SetPassInitialMeasure(this, true);

            DuringLayout = true;
            RelayoutItems();
            DuringLayout = false;
            return arrangeSize;
        }

        /// <summary>
        /// Makes Children match Items. DuringReloadItems stays true for the whole run, so the
        /// collection, child and visibility handlers do not start nested reloads.
        /// </summary>
        protected void ReloadItems()
        {
            DuringReloadItems = true;

            bool bIsSizeChanged = false;

            int nIndex = 0;
            int nChildrenCount = Children.Count;
            // The first pass removes any TaskButton child that is no longer in Items. It runs
            // backwards so that a removal does not shift the indices still to be visited;
            // non-button children such as the header are kept.
            for (nIndex = nChildrenCount - 1; nIndex >= 0; nIndex--)
            {
                UIElement child = Children[nIndex];
                if (child == null)
                    continue;
                
                if (!(child is TaskButton))
                    continue;

                TaskButton button = (TaskButton)child;
                if (Items.Contains(button))
                    continue;

                Children.Remove(button);

                bIsSizeChanged = true;
            }

            // rebuild children
            nIndex = 0;
            // The second pass walks Items in order. Outside design mode a hidden button is
            // detached from any parent. A visible button not yet parented here is detached from
            // its old parent and inserted at the running count of visible buttons, so newly added
            // buttons take their Items position. A button that is already a child is left where it
            // is.
            foreach (UIElement item in Items)
            {
                if (!(item is TaskButton))
                    continue;

                TaskButton button = (TaskButton)item;

                if ((!DesignMode) && (button.Visibility != System.Windows.Visibility.Visible))
                {
                    if (button.Parent != null)
                    {
                        TallaTorUtil.DisConnectFromParent(button);
                        bIsSizeChanged = true;
                    }

                    continue;
                }

                if (button.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(button);
                    Children.Insert(nIndex, button);
                    bIsSizeChanged = true;
                }

                nIndex++;
            }

            // The group is resized and redrawn only when a child was added or removed; a reload
            // that changes nothing costs no layout.
            if (bIsSizeChanged)
            {
                double dAvailableHeight = Height;
                if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                    dAvailableHeight = TasksPanel.Height;

                Size measuredSize = MeasureSize(dAvailableHeight);
                if (!measuredSize.IsEmpty)
                {
                    InvalidateMeasure();
                    this.Width = measuredSize.Width;
                    this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;

                    Refresh();
                }
            }

            DuringReloadItems = false;
        }

        /// <summary>
        /// In design mode, outside a TallaTor container, the rectangle from the last Arrange call is
        /// used.
        /// </summary>
        public virtual System.Windows.Rect Bounds
        {
            get
            {
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                    return m_rectBounds;
                
                return TallaTorUtil.GetBounds(this);
            }
        }
        
        /// <summary>
        /// Empty when the group has no parent, which makes HitTest return false.
        /// </summary>
        public virtual System.Windows.Rect BoundsAtMDIFrame
        {
            get
            {
                if (this.Parent == null)
                    return Rect.Empty;

                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }

        public TaskGroupHeader Header
        {
            get
            {
                if (UseDefaultSetting)
                    return m_Header;
                else
                    return m_CustomizationHeader;
            }
        }

        /// <summary>
        /// Works out the size the buttons need by running the packing walk over visible buttons
        /// parented here, without placing anything. During an animation the current size is
        /// returned, so that the group does not resize while buttons slide.
        /// </summary>
        public virtual Size MeasureSize(double dAvailableHeight)
        {
            if (DuringAnimation)
                return new Size(Width, Height);

            double dHeaderHeight = Header == null ? FlexParameters.TaskGroupHeaderHeight : Header.Height;
            if (!UseDefaultSetting && Header != null)
            {
                Size measuredSize = Header.MeasureSize();
                dHeaderHeight = measuredSize.Height;
            }
            
            TaskButtonSet taskButtonSet = new TaskButtonSet();
            taskButtonSet.Reset();

            short sMaxSetXIndex = 0;
            short sCurrentSetXIndex = 0;
            short sCurrentSetYIndex = 0;
            // True once some set in the current column has its top-right or bottom-right slot
            // taken; it is reset when the walk wraps to a new column.
            bool bHeightPackedFull = false;

            foreach (TaskButton item in Items)
            {
                if ((!DesignMode) && (item.Visibility != Visibility.Visible))
                    continue;
                if (item.Parent != this)
                    continue;

                Point availableSpot = taskButtonSet.GetAvailablePositon(item.ButtonType, true);
                if (!TallaTorUtil.IsPointValid(availableSpot))
                {
                    // move to next set
                    sCurrentSetYIndex++;

                    if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                    {
                        sCurrentSetYIndex = 0;
                        sCurrentSetXIndex++;
                        bHeightPackedFull = false;
                    }

                    taskButtonSet.Reset();
                    taskButtonSet.GetAvailablePositon(item.ButtonType, true);                    
                }
                // check last position
                bHeightPackedFull = ((bHeightPackedFull)
                                     || (taskButtonSet.IsPositionAvailable(TaskButtonSet.TaskButtonPositionInsideSet.TOPRIGHT) == false)
                                     || (taskButtonSet.IsPositionAvailable(TaskButtonSet.TaskButtonPositionInsideSet.BOTTOMRIGHT) == false)) ? true : false;
                // sMaxSetXIndex keeps the largest row index reached, and the height below is
                // computed from it.
                sMaxSetXIndex = Math.Max(sMaxSetXIndex, sCurrentSetYIndex);
            }

            // Last set still has width for more button or still has spaces for more button
            if (taskButtonSet.PositionsAvailable < 4 || sCurrentSetYIndex > 0)
                sCurrentSetXIndex++;

            // Example, with a large-button width of 48, a gap of 4 and a small-button width of 22:
            // one column gives 52. If no right-hand slot was used, 26 is taken off, leaving 26. An
            // empty group, or any group in design mode, instead adds the combo box width to the
            // column total.
            double dWidth = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
            // add width for +/_ combbo
            if ((DesignMode) || (Items.Count() == 0))
                dWidth += FlexParameters.ComboBoxSize.Width;
            // if packed to bottom, there is no need to add width button width
            else if (!bHeightPackedFull)
                dWidth -= (FlexParameters.SmallTaskButtonWidth + FlexParameters.TaskButtonGap);

            // Header plus one large-button-and-gap step for each row reached. The result is never
            // less than one such step, even with no header.
            double dHeight = dHeaderHeight + (sMaxSetXIndex + 1) * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
            return new Size(dWidth, Math.Max(dHeight, FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap));
        }

        [Bindable(true)]
        public FlexCollection<TaskButton> Items
        {
            get { return (FlexCollection<TaskButton>)GetValue(ItemsProperty); }
        }

        internal void ResetHit(UIElement excludedItem)
        {
            foreach (UIElement uiElement in Children)
            {
                if ((uiElement != excludedItem) && (uiElement is TaskButton))
                {
                    TaskButton button = uiElement as TaskButton;
                    button.Hit = false;
                }
            }
        }

        /// <summary>
        /// The first visible TaskButton in Items order whose own hit test passes is marked Hit and
        /// returned. Otherwise the group itself is returned when the cursor is inside its bounds,
        /// and null when it is not.
        /// </summary>
        internal UIElement HitTestItem()
        {
            foreach (UIElement uiElement in Items)
            {
                FrameworkElement frameworkElement = uiElement as FrameworkElement;
                // Items holds only TaskButtons, so this cast is not expected to give null.
                if (!DesignMode && frameworkElement.Visibility != Visibility.Visible)
                    continue;

                if (uiElement is TaskButton)
                {
                    TaskButton button = uiElement as TaskButton;

                    if (button.HitTest())
                    {
                        button.Hit = true;
                        return button;
                    }
                }
            }

            if (HitTest())
                return this;
            else
                return null;
        }

        /// <summary>
        /// Renumbers the children's ZIndex in child order, skipping the shared insertion symbol.
        /// Outside design mode the symbol, when it belongs to this group, is then given the highest
        /// value so that it draws above every button.
        /// </summary>
        private void ReorderZIndex()
        {
            int nZIndex = 0;
            int nNewZIndex = 0;

            for (nZIndex = 0; nZIndex < Children.Count; nZIndex++)
            {
                UIElement uiElement = Children[nZIndex];

                if ((uiElement == null) || (uiElement == TorsaVoToolItemManager.InsertedItemSymbol))
                    continue;

                Panel.SetZIndex(uiElement, nNewZIndex);
                nNewZIndex++;
            }

            if (!DesignMode && TorsaVoToolItemManager.InsertedItemSymbol.Parent == this)
                Panel.SetZIndex(TorsaVoToolItemManager.InsertedItemSymbol, nNewZIndex++);
        }
                
        /// <summary>
        /// Removes the shared insertion symbol from this group and stops both scrolling timers; the
        /// cleared drag arguments keep any timer tick already posted from scrolling.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            
            TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
            
            m_DragEventArg = null;
            DestroyDetectDragScrollingTimer();
            DestroyDragScrollingTimer();
        }

        /// <summary>
        /// Handles a drag moving over the group. Near the left or right frame edge, the delay timer
        /// is started unless scrolling is already running; away from the edges, both timers stop.
        /// Only the first data format is read, and only DraggedData is accepted. A dragged
        /// TaskGroup is passed over with the effect unchanged.
        /// </summary>
        internal void ItemDragOver(DragEventArgs e)
        {                        
            if (IsInsideScrollingArea())
            {
                if (m_DragScrollingTimer == null)
                    CreateDetectDragScrollingTimer(e);
            }
            else
            {
                DestroyDetectDragScrollingTimer();
                DestroyDragScrollingTimer();
            }

            string[] strFormats = e.Data.GetFormats();
            if (strFormats != null && strFormats.Length > 0)
            {
                object dragSourceObject = e.Data.GetData(strFormats[0]);
                if (dragSourceObject != null && dragSourceObject is DraggedData)
                {
                    DraggedData draggedData = dragSourceObject as DraggedData;

                    if (IsDraggedItemTaskGroup(draggedData.DraggedItem))
                        return;

                    TaskButton button = draggedData.DraggedItem as TaskButton;

                    // no point, no operation
                    if (button == null || (button.Parent == this && e.Effects == DragDropEffects.Copy))
                    {
                        TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }

                    Point pointMousePos = e.GetPosition(this);
                    Point pointMousePositionAtScreen = TallaTorUtil.ConvertPointToScreenCoord(this, pointMousePos);
                    // The last drag position in MDI frame coordinates is stored, so that a
                    // cancelled move in OnMouseMove can drop the button back where the cursor was.
                    TorsaVoToolItemManager.DragOverPosAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointMousePositionAtScreen);
                    Rect rectItemBounds;
                    CaculateItemBounds(button, pointMousePos, out rectItemBounds);

                    // no point, no operation
                    if (rectItemBounds.IsEmpty)
                    {
                        TorsaVoToolItemManager.InsertedItemSymbol.SetParent(null);
                        e.Effects = DragDropEffects.None;
                        e.Handled = true;
                        return;
                    }

                    // The symbol is moved into this group, fitted to the target slot and then
                    // raised above the buttons.
                    TorsaVoToolItemManager.InsertedItemSymbol.SetParent(this);
                    e.Handled = true;

                    UpdateInsertedItemSymbol(button, rectItemBounds);
                    ReorderZIndex();
                }
                else
                    e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// The arguments are stored before ItemDragOver runs, since IsInsideScrollingArea reads the
        /// mouse position from them.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            
            m_DragEventArg = e;
            ItemDragOver(e);
        }

        /// <summary>
        /// Finishes a drop. It validates the data as ItemDragOver does, then uses
        /// CaculateItemBounds to find the slot and the Items index under the cursor. A missing slot
        /// refuses the drop; an index of -1 with no items means position 0.
        /// </summary>
        internal void ItemDrop(DragEventArgs e)
        {
            if (e.Data == null)
                return;

            string[] strFormats = e.Data.GetFormats();
            if (strFormats == null || strFormats.Length <= 0)
                return;

            object dragSourceObject = e.Data.GetData(strFormats[0]);
            if (dragSourceObject == null || !(dragSourceObject is DraggedData))
                return;

            DraggedData draggedData = dragSourceObject as DraggedData;

            if (IsDraggedItemTaskGroup(draggedData.DraggedItem))
                return;

            TaskButton button = draggedData.DraggedItem as TaskButton;

            e.Handled = true;

            Point pointMousePos = e.GetPosition(this);
            Rect rectItemBounds;
            int nInsertOrReplaceIndex = CaculateItemBounds(button, pointMousePos, out rectItemBounds);

            // no point, exit
            if (rectItemBounds.IsEmpty)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if ((nInsertOrReplaceIndex == -1) && (Items.Count() == 0))
                nInsertOrReplaceIndex = 0;

            if (nInsertOrReplaceIndex != -1)
            {
                if (e.Effects == DragDropEffects.Move)
                {
                    // The button is first placed centred on the cursor. Arranging is disabled, and
                    // the animation slides every moved button to its packed slot. If nothing needs
                    // to move, the flags are cleared here; otherwise DestroyAnimationTimer clears
                    // them when the slide ends.
                    Rect rectNewBounds = new Rect(pointMousePos.X - button.Width / 2d, pointMousePos.Y - button.Height / 2d, button.Width, button.Height);
                        
                    ItemArrangeNotAllowed = true;

                    InsertItem(nInsertOrReplaceIndex, button);
                    button.Arrange(rectNewBounds);

                    DuringAnimation = true;
                    if (!StartAnimation())
                    {
                        DuringAnimation = false;
                        DuringReloadItems = false;
                        ItemArrangeNotAllowed = false;
                    }
                }
                else if (e.Effects == DragDropEffects.Copy)
                {
                    Rect rectNewBounds = new Rect(pointMousePos.X - button.Width / 2d, pointMousePos.Y - button.Height / 2d, button.Width, button.Height);

                    // Copy uses CopyItem, which may insert a clone rather than the dragged button,
                    // and places the returned button centred on the cursor before the same
                    // animation starts.
                    ItemArrangeNotAllowed = true;
                    TaskButton insertedButton = CopyItem(nInsertOrReplaceIndex, button);
                    if (insertedButton != null)
                        insertedButton.SetBounds(rectNewBounds);
                    
                    DuringAnimation = true;
                    if (!StartAnimation())
                    {
                        DuringAnimation = false;
                        DuringReloadItems = false;
                        ItemArrangeNotAllowed = false;
                    }

                }
            }
        }

        /// <summary>
        /// The scrolling state is torn down before the item is inserted, so no scroll tick can run
        /// in the middle of the drop.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            m_DragEventArg = null;
            DestroyDetectDragScrollingTimer();
            DestroyDragScrollingTimer();
            ItemDrop(e);
        }


        /// <summary>
        /// Setting a new value redraws the group, so the hover outline in OnRender appears or
        /// disappears; setting the same value does nothing.
        /// </summary>
        [Browsable(false)]
        internal virtual bool Hit
        {
            get { return m_bHit; }
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;
                Refresh();
            }
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            Hit = true;
            base.OnMouseEnter(e);
        }
                
        /// <summary>
        /// Clears the group's hover state and remembered hit item. In customization mode the Hit
        /// flag of every FlexBaseToolItem child is also cleared.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Hit = false;
            HitItem = null;

            if (!TorsaVoToolItemManager.CustomizationMode)
                return;

            if (TorsaVoToolItemManager.CustomizationMode)
            { 
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem fmItem = item as FlexBaseToolItem;
                        fmItem.Hit = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Records the press point, which AllowDrag compares against later moves.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            LeftButtonDownCursorPosAtMDIFrameCoord = ptMousePos;
        }

        /// <summary>
        /// In customization mode, releasing the button selects whatever the last hover hit test
        /// found, which may be the group itself or null.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TorsaVoToolItemManager.CustomizationMode)
                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// In customization mode, either starts dragging the hovered button or, with no button
        /// pressed, updates the hover state. TorsaVoToolItemManager.DuringDragging stops a second
        /// drag from starting while one is running.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!TorsaVoToolItemManager.CustomizationMode)
                return;

            if (TorsaVoToolItemManager.DuringDragging)
                return;

            if (AllowDrag(e))
            {
                TorsaVoToolItemManager.DuringDragging = true;

                // Mouse capture is released before the drag begins, and the press point is made
                // invalid so that the drag cannot start again until the next press.
                ReleaseMouseCapture();
                MyUtil.SetPointToInvalid(ref m_ptLeftButtonDownCursorPosAtMDIFrameCoord);

                TorsaVoToolItemManager.SelectedItemDuringCustomization = HitItem;

                TaskButton draggedItem = HitItem as TaskButton;
                // Items is copied before anything is removed, so that a cancelled move can restore
                // the exact order.
                TaskButton[] items = new TaskButton[Items.Count()];
                Items.CopyTo(items);

                // Only a plain Ctrl press gives Copy; any other modifier set gives Move. For a
                // move the button is removed at once with bMoveToOtherContainer set, which keeps
                // its Owner while it travels.
                DragDropEffects allowedEffects = (Keyboard.Modifiers == ModifierKeys.Control) ? DragDropEffects.Copy : DragDropEffects.Move;
                if (allowedEffects == DragDropEffects.Move)
                    DeleteItem(draggedItem, true);

                DraggedData draggedObject = new DraggedData();
                draggedObject.Source = this;
                draggedObject.DraggedItem = HitItem;
                // DragDrop.DoDragDrop blocks until the drop ends, so everything below runs after
                // the target groups have handled the drop.
                DragDropEffects finalEffects = DragDrop.DoDragDrop(this, draggedObject, allowedEffects);

                Rect boundsAtMDIFrame = Rect.Empty;
                // The symbol's last position is read before CleanUp resets it.
                boundsAtMDIFrame = TorsaVoToolItemManager.InsertedItemSymbol.BoundsAtMDIFrame;
                TorsaVoToolItemManager.InsertedItemSymbol.CleanUp();

                // A move that no group accepted is undone. Items is restored, and the button
                // starts from where the symbol was, or centred on the last drag position if the
                // symbol was hidden, then slides back into its slot.
                if (finalEffects == DragDropEffects.None && allowedEffects == DragDropEffects.Move)
                {                    
                    if (boundsAtMDIFrame.IsEmpty)
                    {
                        Point pointMousePosAtMDIFrame = TorsaVoToolItemManager.DragOverPosAtMDIFrame;
                        boundsAtMDIFrame = new Rect(pointMousePosAtMDIFrame.X - draggedItem.Width / 2d,
                                                    TorsaVoToolItemManager.DragOverPosAtMDIFrame.Y - draggedItem.Height / 2d,
                                                    draggedItem.Width, draggedItem.Height);
                    }

                    ItemArrangeNotAllowed = true;

                    RestoreItems(items);

                    draggedItem.SetBoundsAtMDIFrameCoord(boundsAtMDIFrame);

                    DuringAnimation = true;
                    if (!StartAnimation())
                    {
                        DuringAnimation = false;
                        DuringReloadItems = false;
                        ItemArrangeNotAllowed = false;
                    }
                }
                
                TorsaVoToolItemManager.DuringDragging = false;
                return;
            }
            // not dragging, performing hit testing here
            else if (e.LeftButton != MouseButtonState.Pressed)
            {
                // With no button pressed, the hover target is tested again. Nothing changes when
                // it is the same element as before; otherwise every other FlexBaseToolItem child
                // has its Hit flag cleared.
                UIElement uiHitItem = HitTestItem();

                if (HitItem == uiHitItem)
                    return;

                HitItem = uiHitItem;

                // reset other items
                foreach (UIElement item in Children)
                {
                    if (item is FlexBaseToolItem)
                    {
                        FlexBaseToolItem fmItem = item as FlexBaseToolItem;
                        if (fmItem != uiHitItem)
                            fmItem.Hit = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// In customization mode, draws a dark gray outline around the whole group: 5 units thick
        /// when the group is the selected item, otherwise 3 when only hovered.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (TorsaVoToolItemManager.CustomizationMode)
            {
                if (Hit || TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
                {
                    System.Windows.Media.SolidColorBrush brush = new SolidColorBrush(Colors.DarkGray);
                    double dThickness = (TorsaVoToolItemManager.SelectedItemDuringCustomization == this) ? 5 : 3;
                    System.Windows.Media.Pen pen = new System.Windows.Media.Pen(brush, dThickness);
                    dc.DrawRectangle(null, pen, new Rect(0, 0, Width, Height));
                }
            }
        }

        /// <summary>
        /// A new visual parent means the group has not yet been measured there, so the
        /// initial-measure flag is cleared until the next ArrangeOverride sets it.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            TallaTorUtil.SetPassInitialMeasure(this, false);
        }

        /// <summary>
        /// Any TaskGroupHeader added that is not the customization header becomes the default
        /// header. Outside design mode, non-cloned buttons take or release this Items as Owner as
        /// they are added or removed as children.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if ((visualAdded != null) && (visualAdded is TaskGroupHeader) && (visualAdded != m_CustomizationHeader))
                m_Header = visualAdded as TaskGroupHeader;

            if (!DesignMode)
            {
                if ((visualAdded != null) && (visualAdded is TaskButton))
                {
                    TaskButton button = visualAdded as TaskButton;
                    if (!button.IsClonedItem)
                        button.Owner = Items;
                }

                if ((visualRemoved != null) && (visualRemoved is TaskButton))
                {
                    TaskButton button = visualRemoved as TaskButton;
                    if ((!button.IsClonedItem) && (button.Owner == Items))
                        button.Owner = null;
                }
            }
            
            // Before initialization the flag is only cleared, since TaskGroup_Initialized adopts
            // the children itself.
            if (!IsInitialized)
            {
                DuringChildrenChanged = false;
                return;
            }

            if (DuringReloadItems || DuringLayout)
                return;

            DuringChildrenChanged = true;

            // In design mode the designer edits Children directly, so Items is rebuilt from them
            // in child order.
            if (DesignMode)
            {
                Items.Clear();
                foreach (UIElement uiElement in Children)
                {
                    if (uiElement != null && uiElement is TaskButton)
                        Items.Add((TaskButton)uiElement);
                }
            }

            UpdateSize();
            
            DuringChildrenChanged = false;
        }

        /// <summary>
        /// Resizes from MeasureSize, using the parent panel's height and GroupHeight when present.
        /// It does nothing while Height is NaN, which leaves auto-sized groups alone before their
        /// first size is set.
        /// </summary>
        internal void UpdateSize()
        {
            if (double.IsNaN(Height))
                return;

            double dAvailableHeight = Height;
            if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                dAvailableHeight = TasksPanel.Height;

            Size measuredSize = MeasureSize(dAvailableHeight);
            InvalidateMeasure();
            this.Width = measuredSize.Width;
            this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;
        }

        /// <summary>
        /// Expects the point in MDI frame coordinates and tests it against this group's bounds
        /// there.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect rectBounds = BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
                return false;

            return rectBounds.Contains(ptMousePosAtMDIFrame);
        }
  
        /// <summary>
        /// Gets the live mouse position in MDI frame coordinates, after checking that the group has
        /// valid bounds.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;

            Point pointMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(pointMousePos);
        }        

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

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool DuringLayout
        {
            get { return m_bDuringLayout; }
            set { m_bDuringLayout = value; }
        }

        internal void EnableDrop(bool bEnableDrop)
        {
            this.AllowDrop = bEnableDrop;
        }
        
        /// <summary>
        /// Keeps settings that the MDI parent already holds for this ID. Only when none are found
        /// and none are attached are new settings made: an ID is generated if it is still -1, and
        /// the settings are registered. Assigning ID runs the identity callback, which re-registers
        /// the group under the new ID.
        /// </summary>
        internal virtual void CreateSettings()
        {
            if ((!TallaTorDockingManager.MDIParent.Settings.GetTaskGroupSettingsByID(ID, ref m_Settings))
                && (Settings == null))
            {
                Settings = new TaskGroupSettings();

                if (ID == -1)
                    ID = FlexParameters.GetNextTaskGroupID();

                Settings.ID = ID;
                TallaTorDockingManager.MDIParent.Settings.AddTaskGroupSetting(ref m_Settings);
            }
        }

        /// <summary>
        /// Design mode keeps the declared items. The default ID list is saved before anything else
        /// so that it records the declared buttons. With no stored settings for this ID, settings
        /// are created around the current items; otherwise the stored order replaces Items and
        /// Children are rebuilt. Every path returns true.
        /// </summary>
        internal virtual bool LoadSettings()
        {
            if (DesignMode)
                return true;

            SaveDefaultSettings();

            if (!TallaTorDockingManager.MDIParent.Settings.GetTaskGroupSettingsByID(ID, ref m_Settings))
            {
                CreateSettings();
                return true;
            }

            LoadItems();
            ReloadItems();
            return true;
        }

        /// <summary>
        /// Takes the default snapshot only once and only from a non-empty Items. A cloned button is
        /// recorded by its original's ID, which is what FindItemByID matches on when loading.
        /// </summary>
        internal virtual void SaveDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs != null)
                return;

            int nItemCounts = Items.Count();
            if (nItemCounts == 0)
                return;

            List<long> arrItemsID = new List<long>();

            foreach (TaskButton item in Items)
            {
                if (item == null)
                    continue;                

                if (item != null)
                {
                    FlexToolBarBaseButton flexToolBarBaseButton = item as FlexToolBarBaseButton;
                    long nID = flexToolBarBaseButton.ID;
                    if (flexToolBarBaseButton.IsClonedItem)
                        nID = flexToolBarBaseButton.OriginalButton.ID;

                    arrItemsID.Add(nID);
                }
                else
                    arrItemsID.Add(-1);
            }


            if (arrItemsID.Count > 0)
            {
                m_lsDefaultVisibleItemIDs = new long[arrItemsID.Count];
                arrItemsID.CopyTo(m_lsDefaultVisibleItemIDs);
            }
        }

        /// <summary>
        /// Reloads the snapshot order. Unlike UpdateSize, the height comes straight from the
        /// measured size, even when the parent panel sets a GroupHeight.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            if (m_lsDefaultVisibleItemIDs == null)
                return;

            LoadItems(m_lsDefaultVisibleItemIDs);
            ReloadItems();

            double dAvailableHeight = Height;
            if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                dAvailableHeight = TasksPanel.Height;

            Size measuredSize = MeasureSize(dAvailableHeight);
            if (!measuredSize.IsEmpty)
            {
                this.Width = measuredSize.Width;
                this.Height = measuredSize.Height;
            }
        }

        /// <summary>
        /// Marks the settings as loaded and writes the current item IDs into them; design mode or
        /// missing settings skip it.
        /// </summary>
        internal virtual void SaveSettings()
        {
            if (DesignMode || Settings == null)
                return;

            Settings.ID = ID;
            Settings.Loaded = true;
            UpdateItemsInfoForSettings(ref m_Settings);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TaskGroupSettings Settings
        {
            get { return m_Settings; }
            set { m_Settings = value; }
        }

        /// <summary>
        /// Rebuilds Items in the order of the given IDs under DuringReloadItems, so the collection
        /// handler only rewires subscriptions and ownership. An ID already in Items moves that
        /// button into the new list and removes it, so a repeated ID is looked up through the
        /// manager instead.
        /// </summary>
        protected void LoadItems(long[] lsItemIDs)
        {
            DuringReloadItems = true;

            FlexCollection<TaskButton> loadedItems = new FlexCollection<TaskButton>();

            if (lsItemIDs != null)
            {
                foreach (long lID in lsItemIDs)
                {
                    int nIndex = FindItemByID(lID);

                    if (nIndex == -1)
                    {
                        // coming from other container
                        FlexToolBarBaseButton item;
                        // An ID not found here is resolved through the manager. The original
                        // button is used, unless another collection owns it and it is not a child
                        // of this group; then a clone is made so that the other group keeps its
                        // button.
                        if (TorsaVoToolItemManager.GetToolItem(lID, out item) && item is TaskButton)
                        {
                            TaskButton button = item as TaskButton;
                            TaskButton cloneButton = GenerateItem(button);
                            if (cloneButton.Owner != null && cloneButton.Parent != this)
                                cloneButton = TorsaVoToolItemManager.CloneItem(cloneButton, true) as TaskButton;

                            cloneButton.Owner = Items;
                            loadedItems.Add(cloneButton);
                        }

                        continue;
                    }

                    loadedItems.Add(Items[nIndex]);
                    Items.RemoveAt(nIndex);
                }
            }
            
            // clean up
            for (int i = Items.Count() - 1; i >= 0; i--)
            {
                TaskButton button = Items[i];
                if (button != null && button.IsClonedItem)
                {
                    button.Destroy(true);
                    button = null;
                }
            }
            Items.Clear();

            Items.AddRange(loadedItems);
            loadedItems.Clear();
            
            DuringReloadItems = false;
        }

        /// <summary>
        /// Nothing loads until settings exist. Settings marked Loaded with no VIDs load an empty
        /// list, which clears the group and destroys its clones.
        /// </summary>
        protected virtual void LoadItems()
        {
            if (Settings == null || (Settings.VIDs == null && !Settings.Loaded))
                return;

            LoadItems(Settings.VIDs);
        }

        /// <summary>
        /// When customization is not allowed, the saved list is the default snapshot whatever Items
        /// now holds. Otherwise it is the current order, with clones saved under their original's
        /// ID, and an empty group saves null.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref TaskGroupSettings settings)
        {
            if (settings == null)
                return;

            if (!TorsaVoToolItemManager.Customizationable)
            {
                if (m_lsDefaultVisibleItemIDs != null && m_lsDefaultVisibleItemIDs.Length > 0)
                {
                    settings.VIDs = new long[m_lsDefaultVisibleItemIDs.Length];
                    m_lsDefaultVisibleItemIDs.CopyTo(settings.VIDs, 0);
                }
                else
                    settings.VIDs = null;
                return;
            }

            int nItemCounts = Items.Count();
            if (nItemCounts == 0)
            {
                settings.VIDs = null;
                return;
            }

            List<long> arrItemsID = new List<long>();

            foreach (TaskButton item in Items)
            {
                if (item == null)
                    continue;                

                if (item != null)
                {
                    FlexToolBarBaseButton flexToolBarBaseButton = item as FlexToolBarBaseButton;
                    long nID = flexToolBarBaseButton.ID;
                    if (flexToolBarBaseButton.IsClonedItem)
                        nID = flexToolBarBaseButton.OriginalButton.ID;

                    arrItemsID.Add(nID);
                }
                else
                    arrItemsID.Add(-1);
            }

            if (arrItemsID.Count > 0)
            {
                settings.VIDs = new long[arrItemsID.Count];
                arrItemsID.CopyTo(settings.VIDs);
            }
            else
                settings.VIDs = null;
        }
        
        /// <summary>
        /// Re-keys the group in the manager, dropping the entry for the old ID and adding the group
        /// under its new one, then runs the instance handler.
        /// </summary>
        private static void IdentityChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup taskGroup = sender as TaskGroup;
            long lOldValue = (System.Int64)e.OldValue;

            TorsaVoToolItemManager.RemoveTaskGroup(lOldValue);
            TorsaVoToolItemManager.AddTaskGroup(taskGroup);

            taskGroup.IdentityChangedEvent();
        }

        /// <summary>
        /// Outside design mode, raises the next generated ID above this one so that later generated
        /// IDs do not repeat it. The reserved-range check runs only when the ID is below that next
        /// ID; a reserved ID there shows a message box and throws. Otherwise the header is chosen
        /// again for the new ID.
        /// </summary>
        protected virtual void IdentityChangedEvent()
        {
            if (DesignMode)
                return;

            if (!DesignMode)
            {
                if (ID >= FlexParameters.NextTaskGroupID)
                    FlexParameters.SetNextTaskGroupID(ID + 1);
                else if (ID < FlexConstants.m_nUserDefinedControlStartID)
                {
                    string strMessage = "The assigned task group ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a task group ID!";
                    MessageBox.Show(strMessage, "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                    throw (new Exception(strMessage));
                }
            
                UpdateHeader();
            }
        }
        
        [Browsable(true)]
        [Category("Name")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]        
        public virtual string Text
        {
            get 
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    string sText = setting.Text;
                    if (!string.IsNullOrEmpty(sText))
                        return sText;
                }

                return (string)GetValue(TextProperty); 
            }
            set { SetValue(TextProperty, value); }
        }

        [Browsable(true)]
        [Category("Identity")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual long ID
        {
            get
            {
                return (Int64)GetValue(IdentityProperty);
            }
            set
            {
                SetValue(IdentityProperty, value);
            }
        }

        /// <summary>
        /// Fits the shared insertion symbol to the target slot. The slot's top-left is taken
        /// through screen coordinates into MDI frame coordinates, and the symbol is given the
        /// slot's size, no rotation and the REPLACE type, centred on the slot.
        /// </summary>
        private void UpdateInsertedItemSymbol(TaskButton draggedButton, Rect rectItemBounds)
        {
            Point pointDestPositionMDILocation = TallaTorUtil.ConvertPointToScreenCoord(this, rectItemBounds.TopLeft);
            Point pointDestPositionAtMDIFrame = TallaTorUtil.ConvertPointFromScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, pointDestPositionMDILocation);

            Rect rectDestPosition = new Rect(pointDestPositionAtMDIFrame, new Size(rectItemBounds.Width, rectItemBounds.Height));

            TorsaVoToolItemManager.InsertedItemSymbol.SymbolHeight = rectDestPosition.Height;
            TorsaVoToolItemManager.InsertedItemSymbol.SymbolWidth = rectDestPosition.Width;
            TorsaVoToolItemManager.InsertedItemSymbol.RotationAngle = 0;

            double dCenterY = rectDestPosition.Top + rectDestPosition.Height / 2;
            double dCenterX = rectDestPosition.Left + rectDestPosition.Width / 2;
            TorsaVoToolItemManager.InsertedItemSymbol.SymbolType = SymbolType.REPLACE;

            TorsaVoToolItemManager.InsertedItemSymbol.CenterPositionAtMDIFrame = new Point(dCenterX, dCenterY);            
        }

        // if item is new created (Copyed from otherToolbox etc), the caller has to make sure item is created
        // item will be copied if button.Owner is not null, which means it is shared
        internal void InsertItem(int nIndex, TaskButton button)
        {
            if (button == null)
                return;

            if (Items.Contains(button))
                return;

            if ((nIndex < 0) || (nIndex > Items.Count()))
                return;
            
            TaskButton originalButton = TorsaVoToolItemManager.GetOriginalButton(button) as TaskButton;
            TaskButton cloneButton = GenerateItem(originalButton);

            TaskButton insertedButton = null;
            if (originalButton.Owner != null && button != originalButton && originalButton.Parent != this)
                insertedButton = TorsaVoToolItemManager.CloneItem(cloneButton, false) as TaskButton;
            else
            {
                insertedButton = cloneButton;
                originalButton.Owner = Items;
            }

            // The button is made visible before insertion, because the reload triggered by the
            // insert detaches hidden buttons instead of adding them as children.
            insertedButton.Visibility = System.Windows.Visibility.Visible;
            Items.Insert(nIndex, insertedButton);            
        }

        /// <summary>
        /// Works like InsertItem but does not reject a button already in Items. It clones whenever
        /// the original is owned elsewhere and not a child here, even when the original itself was
        /// dragged. Returns the inserted button, or null on a null button or bad index.
        /// </summary>
        internal TaskButton CopyItem(int nIndex, TaskButton button)
        {
            if (button == null)
                return null;

            if ((nIndex < 0) || (nIndex > Items.Count()))
                return null;

            TaskButton originalButton = TorsaVoToolItemManager.GetOriginalButton(button) as TaskButton;
            TaskButton cloneButton = GenerateItem(originalButton);

            TaskButton insertedButton = null;
            if (originalButton.Owner != null && originalButton.Parent != this)
                insertedButton = TorsaVoToolItemManager.CloneItem(cloneButton, false) as TaskButton;
            else
            {
                insertedButton = cloneButton;
                originalButton.Owner = Items;
            }

            insertedButton.Visibility = System.Windows.Visibility.Visible;
            Items.Insert(nIndex, insertedButton);

            return insertedButton;
        }
        
        /// <summary>
        /// The clear runs under the reload guard so that it saves and reloads nothing; the re-add
        /// runs outside it, so one normal settings update and reload follow.
        /// </summary>
        protected void RestoreItems(TaskButton[] lsItems)
        {
            DuringReloadItems = true;
            Items.Clear();
            DuringReloadItems = false;

            Items.AddRange(lsItems);
        }

        /// <summary>
        /// Removes a button from Items. DuringAnimation is set first, so the reload caused by the
        /// removal measures the current size and the group does not shrink before the other buttons
        /// slide. A clone is unregistered and destroyed. An original keeps its Owner if it is
        /// moving to another container and otherwise gives it up.
        /// </summary>
        internal void DeleteItem(UIElement item, bool bMoveToOtherContainer)
        {
            TaskButton draggedButton = item as TaskButton;
            if (draggedButton == null || !Items.Contains(draggedButton))
                return;

            DuringAnimation = true;

            Items.Remove(draggedButton);

            if (draggedButton.IsClonedItem)
            {
                TorsaVoToolItemManager.RemoveToolItem(draggedButton);
                draggedButton.Destroy(false);
                draggedButton = null;
            }
            else
            {
                if (!bMoveToOtherContainer && (draggedButton.Owner == Items))
                    draggedButton.Owner = null;
            }

            // With nothing to animate, the freeze is lifted and the group is resized and redrawn
            // at once.
            if (!StartAnimation())
            {
                DuringAnimation = false;
                double dAvailableHeight = Height;
                if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                    dAvailableHeight = TasksPanel.Height;

                Size measuredSize = MeasureSize(dAvailableHeight);
                if (!measuredSize.IsEmpty)
                {
                    this.Width = measuredSize.Width;
                    this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Returns false when no button has to move. Setting the step to 0 places each button at
        /// its start position. The timer is created on the dispatcher through a short thread; if
        /// that thread has not finished yet, no second one is started.
        /// </summary>
        protected bool StartAnimation()
        {
            if (!CaculateItemsAnimationInformation())
                return false;

            AnimationStep = 0;
            if (m_ThreadStartAnimation != null)
                return true;

            m_ThreadStartAnimation = new Thread(StartAnimationProc);
            m_ThreadStartAnimation.Start();

            return true;
        }

        /// <summary>
        /// Each tick adds one step. Inside 0 to the maximum the buttons move by step divided by
        /// maximum; outside it the timer is destroyed and the value clamped. With a maximum of 10,
        /// steps 1 to 10 give ratios 0.1 to 1.0, and step 11 ends the animation.
        /// </summary>
        internal int AnimationStep
        {
            get { return m_nAnimationStep; }
            set
            {
                m_nAnimationStep = value;

                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;

                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;
                    return;
                }

                UpdateAnimation();
            }
        }

        protected void UpdateAnimation()
        {
            if (DesignMode)
                return;

            double dRatio = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;
            AnimateItems(dRatio);
        }
                
        /// <summary>
        /// Runs on the worker thread. It clears the thread field and posts the timer creation to
        /// this group's dispatcher at Input priority, since the timer and the layout work belong to
        /// the UI thread.
        /// </summary>
        internal void StartAnimationProc()
        {
            m_ThreadStartAnimation = null;
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                DoStartAnimation(this);
            }));
        }

        internal static void DoStartAnimation(TaskGroup group)
        {
            group.DoStartAnimation();
        }

        internal void DoStartAnimation()
        {
            CreateAnimationTimer();
        }

        /// <summary>
        /// One timer per group; a second call while one is running does nothing. The first tick
        /// comes after one period and later ticks follow at the same period.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TimerCallback timerCallback = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(timerCallback);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        /// <summary>
        /// The single place where an animation ends. Change(-1, -1) stops the timer before Dispose.
        /// All three guards are then cleared, each button's animation data is reset, and the group
        /// is measured again now that MeasureSize is no longer frozen.
        /// </summary>
        protected void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;

            DuringAnimation = false;
            DuringReloadItems = false;
            ItemArrangeNotAllowed = false;
            foreach (TaskButton item in Items)
                item.ResetAnimationInformation();

            double dHeight = Height;
            if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                dHeight = TasksPanel.Height;

            Size measuredSize = MeasureSize(dHeight);
            if (!measuredSize.IsEmpty)
            {
                this.Width = measuredSize.Width;
                this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;

                Refresh();
            }
        }

        /// <summary>
        /// Timer callbacks run on thread-pool threads, so each tick is posted to the MDI parent's
        /// dispatcher at Send priority. A tick already posted when the timer is destroyed still
        /// adds a step, but the setter then finds no timer to destroy.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                DoAnimation(this);
            }));
        }

        internal static void DoAnimation(TaskGroup group)
        {
            group.AnimationStep += 1;
        }

        
        /// <summary>
        /// A drag starts only in customization mode, with the left button held over a TaskButton.
        /// The press point must be valid, and the cursor must have moved at least 5 units along
        /// either axis in MDI frame coordinates.
        /// </summary>
        protected virtual bool AllowDrag(MouseEventArgs e)
        {
            if (!TorsaVoToolItemManager.CustomizationMode)
                return false;

            if (e.LeftButton != MouseButtonState.Pressed)
                return false;

            if ((HitItem == null) || (!(HitItem is TaskButton)))
                return false;

            Point ptStartDraggingPos = LeftButtonDownCursorPosAtMDIFrameCoord;
            bool bInvalidStartPoint = MyUtil.IsPointInvalid(ptStartDraggingPos);
            if (bInvalidStartPoint)
                return false;
            
            Point ptCursorChangePos = TallaTorUtil.GetMousePosAtMDIFrame();
            double dXMovingDistance = Math.Abs(ptCursorChangePos.X - ptStartDraggingPos.X);
            double dYMovingDistance = Math.Abs(ptCursorChangePos.Y - ptStartDraggingPos.Y);

            if (dXMovingDistance >= 5 || dYMovingDistance >= 5)
                return true;            

            return false;
        }
                
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Point LeftButtonDownCursorPosAtMDIFrameCoord
        {
            get { return m_ptLeftButtonDownCursorPosAtMDIFrameCoord; }
            set
            {
                m_ptLeftButtonDownCursorPosAtMDIFrameCoord = value;
            }
        }

        internal UIElement HitItem
        {
            get { return m_HitItem; }
            set { m_HitItem = value; }
        }

        /// <summary>
        /// Finds where a dragged item would land under the mouse by running the packing walk over
        /// the visible items in Items. At each step it tries the dragged item in the next free slot
        /// without claiming it. If the mouse is inside that trial rectangle, or inside the
        /// rectangle of the existing button that then claims the slot, that place and index are
        /// returned. Otherwise the slot after the last item is returned with index Items.Count.
        /// </summary>
        private int CaculateItemBounds(TaskButton item, Point ptMousePos, out Rect rectItemBounds)
        {
            double dHeaderHeight = GroupHeaderHeight;

            TaskButtonSet taskButtonSet = new TaskButtonSet();
            taskButtonSet.Reset();

            double dAvailableHeight = TasksPanel.Height;
            short sCurrentSetXIndex = 0;
            short sCurrentSetYIndex = 0;
            
            rectItemBounds = Rect.Empty;
            int nIndex = 0;

            // bInsideHeader is true when the mouse lies in the large-button square at the origin
            // of the current set. It is checked again whenever the walk moves to a new set.
            Rect rectBounds = new Rect(0, dHeaderHeight, FlexParameters.LargeTaskButtonWidth, FlexParameters.LargeTaskButtonWidth);
            bool bInsideHeader = rectBounds.Contains(ptMousePos);
            for (nIndex = 0; nIndex < Items.Count(); nIndex++)
            {
                TaskButton button = Items[nIndex];
                if (!DesignMode && button.Visibility != Visibility.Visible)
                    continue;

                double dX = double.NaN;
                double dY = double.NaN;
                Point availablePosition = taskButtonSet.GetAvailablePositon(item.ButtonType, false);
                Rect rectNewBounds = Rect.Empty;
                if (TallaTorUtil.IsPointValid(availablePosition))
                {
                    dX = availablePosition.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + availablePosition.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    rectNewBounds = new Rect(dX, dY, item.Width, item.Height);
                    if (rectNewBounds.Contains(ptMousePos))
                    {
                        rectItemBounds = rectNewBounds;

                        // Claiming the existing button's slot changes the set. If the dragged
                        // item's trial slot is still free afterwards, the item lands after that
                        // button, so the index is moved up by one.
                        Point topLeftPos = taskButtonSet.GetAvailablePositon(button.ButtonType, true);
                        if (TallaTorUtil.IsPointValid(topLeftPos))
                        {
                            Point originalPos = taskButtonSet.GetAvailablePositon(item.ButtonType, false);
                            if (TallaTorUtil.IsPointEqual(availablePosition, originalPos))
                                nIndex++;
                        }

                        return nIndex;
                    }                    
                }

                availablePosition = taskButtonSet.GetAvailablePositon(button.ButtonType, true);
                if (TallaTorUtil.IsPointValid(availablePosition))
                {
                    dX = availablePosition.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + availablePosition.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    rectBounds = new Rect(dX, dY, button.Width, button.Height);
                    if (rectBounds.Contains(ptMousePos))
                    {
                        if (!rectNewBounds.IsEmpty)
                        {
                            rectItemBounds = rectNewBounds;
                            return nIndex;
                        }
                    }
                }
                else
                {
                    // The existing button does not fit in the current set, but the mouse is at
                    // that set's origin. The dragged item goes into the set's next free slot, or
                    // into a fresh set if none is left, before this button.
                    if (bInsideHeader)
                    {
                        availablePosition = taskButtonSet.GetAvailablePositon(item.ButtonType, false);

                        if (TallaTorUtil.IsPointValid(availablePosition))
                        {
                            dX = availablePosition.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                            dY = dHeaderHeight + availablePosition.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                            rectItemBounds = new Rect(dX, dY, item.Width, item.Height);
                        }
                        else
                        {
                            // next set
                            sCurrentSetYIndex++;

                            if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                            {
                                sCurrentSetYIndex = 0;
                                sCurrentSetXIndex++;
                            }

                            taskButtonSet.Reset();

                            dX = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                            dY = dHeaderHeight + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                            rectItemBounds = new Rect(dX, dY, item.Width, item.Height);
                        }

                        return nIndex;
                    }
                    else
                    {
                        // next set
                        sCurrentSetYIndex++;

                        if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                        {
                            sCurrentSetYIndex = 0;
                            sCurrentSetXIndex++;
                        }

                        taskButtonSet.Reset();
                        
                        dX = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                        dY = dHeaderHeight + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                        rectBounds = new Rect(dX, dY, FlexParameters.LargeTaskButtonWidth, FlexParameters.LargeTaskButtonWidth);
                        bInsideHeader = rectBounds.Contains(ptMousePos);
                        // Moves to a fresh set and lowers the index, so that the loop tries the
                        // same button again in the new set.
                        nIndex--;                        
                    }
                }
            }
            
            Point availableSpot = CaculateItemPosition(item, dHeaderHeight, ref taskButtonSet, ref sCurrentSetXIndex, ref sCurrentSetYIndex);
            rectItemBounds = new Rect(availableSpot, new Size(item.Width, item.Height));
            return nIndex;
        }

        /// <summary>
        /// One step of the packing walk for a single item. It claims a slot in the shared set and,
        /// through the ref arguments, moves the row and column on when the set is full, so the
        /// caller's walk carries on from this point.
        /// </summary>
        private Point CaculateItemPosition(TaskButton item, double dHeaderHeight, ref TaskButtonSet taskButtonSet, ref short sCurrentSetXIndex, ref short sCurrentSetYIndex)
        {
            double dAvailableHeight = TasksPanel.Height;

            double dX = double.NaN;
            double dY = double.NaN;
            Point availableSpot = taskButtonSet.GetAvailablePositon(item.ButtonType, true);

            if (TallaTorUtil.IsPointValid(availableSpot))
            {
                dX = availableSpot.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                dY = dHeaderHeight + availableSpot.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
            }
            else
            {                
                // next set
                sCurrentSetYIndex++;

                if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                {
                    sCurrentSetYIndex = 0;
                    sCurrentSetXIndex++;
                }

                taskButtonSet.Reset();
                taskButtonSet.GetAvailablePositon(item.ButtonType, true);

                dX = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                dY = dHeaderHeight + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
            }

            return new Point(dX, dY);
        }

        /// <summary>
        /// True while the last drag position lies within DragScrollingDistance of the left or right
        /// edge of the MDI frame; with no stored drag, false.
        /// </summary>
        private bool IsInsideScrollingArea()
        {
            if (m_DragEventArg == null)
                return false;

            Point pointMousePos = m_DragEventArg.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);

            double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;

            if ((pointMousePos.X <= FlexParameters.DragScrollingDistance) || pointMousePos.X >= dWidth - FlexParameters.DragScrollingDistance)
                return true;

            return false;
        }

        /// <summary>
        /// Starts the delay before edge scrolling. When it first fires, DetectDragScrolling stops
        /// it and starts scrolling only if the cursor is still at an edge, so scrolling begins only
        /// after a pause there.
        /// </summary>
        public void CreateDetectDragScrollingTimer(DragEventArgs e)
        {
            if (m_DetectDragScrollingTimer != null)
                return;

            TimerCallback timerCallback = new TimerCallback(DetectDragScrollingTimer_Elapsed);
            m_DetectDragScrollingTimer = new Timer(timerCallback);
            m_DetectDragScrollingTimer.Change(m_nDetectDragScrollingTimerInterval, m_nDetectDragScrollingTimerInterval);
        }

        public void DestroyDetectDragScrollingTimer()
        {
            if (m_DetectDragScrollingTimer == null)
                return;

            m_DetectDragScrollingTimer.Change(-1, -1);
            m_DetectDragScrollingTimer.Dispose();
            m_DetectDragScrollingTimer = null;
        }

        /// <summary>
        /// Posted to the MDI parent's dispatcher because System.Threading timers fire on pool
        /// threads; a tick that arrives after the timer is gone is ignored.
        /// </summary>
        protected void DetectDragScrollingTimer_Elapsed(object arg)
        {
            if (m_DetectDragScrollingTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                DetectDragScrolling(this);
            }));
        }

        internal static void DetectDragScrolling(TaskGroup taskGroup)
        {
            taskGroup.DetectDragScrolling();
        }

        /// <summary>
        /// Makes the delay timer one-shot by destroying it before checking the edge again.
        /// </summary>
        internal void DetectDragScrolling()
        {
            DestroyDetectDragScrollingTimer();
            if (IsInsideScrollingArea())
                CreateDragScrollingTimer();
        }

        public void CreateDragScrollingTimer()
        {
            if (m_DragScrollingTimer != null)
                return;

            TimerCallback timerCallback = new TimerCallback(DragScrollingTimer_Elapsed);
            m_DragScrollingTimer = new Timer(timerCallback);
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

        /// <summary>
        /// Posts each scroll tick to the UI thread, as with the other timers.
        /// </summary>
        protected void DragScrollingTimer_Elapsed(object arg)
        {
            if (m_DragScrollingTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                DragScrolling(this);
            }));
        }

        internal static void DragScrolling(TaskGroup taskGroup)
        {
            taskGroup.DragScrolling();
        }

        /// <summary>
        /// Scrolls the extended scrollbar by one DragScrollingDistance towards the edge the cursor
        /// is at, starting from the task panel's current left in frame coordinates. For example,
        /// with the panel's left at -300 and a distance of 20, a cursor at the left edge gives
        /// -280, and 280 is passed to the scrollbar.
        /// </summary>
        protected void DragScrolling()
        {
            if (m_DragEventArg == null)
                return;

            Point pointMousePos = m_DragEventArg.GetPosition(TallaTorDockingManager.MDIParent.MDIFrame);
            double dWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;

            double dHorizontalChangeValue = TasksPanel.BoundsAtMDIFrame.Left;
            if (pointMousePos.X <= FlexParameters.DragScrollingDistance)
                dHorizontalChangeValue += FlexParameters.DragScrollingDistance;
            else if (pointMousePos.X >= dWidth - FlexParameters.DragScrollingDistance)
                dHorizontalChangeValue -= FlexParameters.DragScrollingDistance;
            else
                return;

            TallaTorDockingManager.MDIParent.ScrollExtendedScrollBar(-dHorizontalChangeValue);
        }

        protected bool DuringAnimation
        {
            get { return m_bDuringAnimation; }
            set { m_bDuringAnimation = value; }
        }

        /// <summary>
        /// Repeats the packing walk from RelayoutItems. For each button whose current top-left
        /// differs from its packed slot, it records both points as the animation start and end, and
        /// it reports whether any button has to move. Buttons with empty bounds are skipped and
        /// jump straight to their slot at the next layout.
        /// </summary>
        private bool CaculateItemsAnimationInformation()
        {
            double dHeaderHeight = GroupHeaderHeight;
            
            bool bNeedAnimation = false;
            double dAvailableHeight = TasksPanel.Height;

            TaskButtonSet taskButtonSet = new TaskButtonSet();
            taskButtonSet.Reset();

            short sCurrentSetXIndex = 0;
            short sCurrentSetYIndex = 0;
            
            foreach (TaskButton item in Items)
            {
                if (item.Parent != this)
                    continue;

                if (!DesignMode && item.Visibility != Visibility.Visible)
                    continue;

                double dX = double.NaN;
                double dY = double.NaN;

                Point availablePosition = taskButtonSet.GetAvailablePositon(item.ButtonType, true);

                if (TallaTorUtil.IsPointValid(availablePosition))
                {
                    dX = availablePosition.X + sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + availablePosition.Y + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                }
                else
                {
                    // next set
                    sCurrentSetYIndex++;

                    if ((sCurrentSetYIndex + 1) * FlexParameters.LargeTaskButtonWidth + sCurrentSetYIndex * FlexParameters.TaskButtonGap > dAvailableHeight - dHeaderHeight)
                    {
                        sCurrentSetYIndex = 0;
                        sCurrentSetXIndex++;
                    }

                    taskButtonSet.Reset();
                    taskButtonSet.GetAvailablePositon(item.ButtonType, true);

                    dX = sCurrentSetXIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                    dY = dHeaderHeight + sCurrentSetYIndex * (FlexParameters.LargeTaskButtonWidth + FlexParameters.TaskButtonGap);
                }

                Rect itemBounds = item.Bounds;
                Point topLeftAtMDIFrame = itemBounds.TopLeft;
                Point topLeft = new Point(dX, dY);
                if (!item.Bounds.IsEmpty && !TallaTorUtil.IsPointEqual(topLeftAtMDIFrame, topLeft))
                {
                    item.StartAnimationPos = topLeftAtMDIFrame;
                    item.EndAnimationPos = topLeft;
                    
                    bNeedAnimation = true;
                }
            }

            return bNeedAnimation;
        }

        /// <summary>
        /// Passes the ratio to each visible button parented here; each button moves itself between
        /// its stored start and end points.
        /// </summary>
        private void AnimateItems(double dRatio)
        {
            foreach (TaskButton item in Items)
            {
                if (item.Parent != this)
                        continue;

                if (!DesignMode && item.Visibility != Visibility.Visible)
                    continue;

                item.DoAnimation(dRatio);
            }
        }

        /// <summary>
        /// Also reads true for the whole of an animation, so ending the animation has to clear both
        /// flags, as DestroyAnimationTimer does.
        /// </summary>
        private bool ItemArrangeNotAllowed
        {
            get { return m_bItemArrangeNotAllowed || DuringAnimation; }
            set { m_bItemArrangeNotAllowed = value; }
        }

        /// <summary>
        /// Creates nothing: it returns the source's original button, or the source itself when it
        /// has none, and null if that button is not a TaskButton.
        /// </summary>
        private TaskButton GenerateItem(TaskButton sourceButton)
        {
            FlexToolBarBaseButton flexToolBarBaseButton = (sourceButton.OriginalButton == null) ? sourceButton : sourceButton.OriginalButton;

            if (flexToolBarBaseButton is TaskButton)
                return (TaskButton)flexToolBarBaseButton;

            return null;
        }

        /// <summary>
        /// TaskGroup drags are handled elsewhere; both drop handlers pass over them.
        /// </summary>
        private bool IsDraggedItemTaskGroup(object obj)
        {
            if (obj == null)
                return false;

            return (obj is TaskGroup);
        }

        #region Text, Font Stuffs
        private static void TextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.TextChangedCallback(e);
        }

        /// <summary>
        /// The new value is first normalised by UpdateText, which may set the property again and
        /// call back here once more. Sizes are rebuilt only after initialization.
        /// </summary>
        protected virtual void TextChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            UpdateText();

            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        /// <summary>
        /// Turns the two-character escape text backslash-r-backslash-n, or failing that
        /// backslash-n, into real line breaks, so that text typed with escapes shows on several
        /// lines. The value is written back only when it differs, which stops the callback chain on
        /// its second pass. Because it reads through Text, a customized text is also copied into
        /// the stored property.
        /// </summary>
        internal virtual void UpdateText()
        {
            string sValue = Text;

            if (sValue != null)
            {
                int nIndex = sValue.IndexOf("\\r\\n");
                if (nIndex != -1)
                    sValue = sValue.Replace("\\r\\n", "\r\n");
                else
                {
                    nIndex = sValue.IndexOf("\\n");
                    if (nIndex != -1)
                        sValue = sValue.Replace("\\n", "\n");
                }
            }

            if (sValue == (string)GetValue(TextProperty))
                return;

            SetValue(TextProperty, sValue);
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        public double FontSize
        {
            // Like the other font wrappers, the customized value for this ID wins when it is
            // present, and the stored value is the fallback.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    double? fSize = setting.FontSize;
                    if (fSize != null)
                        return (double)fSize;
                }

                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        [Category("Font")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public FontWeight FontWeight
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    FontWeight? fWeight = TallaTorUtil.GetFontWeight(setting.FontWeight);
                    if (fWeight != null)
                        return (FontWeight)fWeight;
                }

                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }

        [Browsable(true)]
        [Category("Font")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Windows.Media.Color FontColor
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    System.Windows.Media.Color? color = TallaTorUtil.GetColorByName(setting.FontColor);
                    if (color != null)
                        return (System.Windows.Media.Color)color;
                }

                return (System.Windows.Media.Color)GetValue(FontColorProperty);
            }
            set
            {
                SetValue(FontColorProperty, value);
            }
        }

        [Browsable(false)]
        internal System.Windows.Media.Brush FontBrush
        {
            // A customized brush wins; otherwise the brush built from FontColor in the initializer
            // and the colour callback is returned.
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    Brush brush = setting.FontBrush;
                    if (brush != null)
                        return brush;
                }

                return m_brsFontBrush;
            }
            set
            {
                m_brsFontBrush = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Font")]
        [Bindable(true)]
        public FontStyle FontStyle
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    FontStyle? fStyle = TallaTorUtil.GetFontStyle(setting.FontStyle);
                    if (fStyle != null)
                        return (FontStyle)fStyle;
                }

                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Font")]
        [Browsable(true)]
        public System.Windows.Media.FontFamily Font
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    System.Windows.Media.FontFamily fFamily = TallaTorUtil.GetFont(setting.Font);
                    if (fFamily != null)
                        return fFamily;
                }

                System.Windows.Media.FontFamily family = (System.Windows.Media.FontFamily)GetValue(FontProperty);
                return family;
            }
            set
            {
                SetValue(FontProperty, value);
            }
        }

        [Category("Font")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public CONTENT_HORIZONTAL_ALIGNMENT Alignment
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                {
                    CONTENT_HORIZONTAL_ALIGNMENT? alignment = setting.Alignment;
                    if (alignment != null)
                        return (CONTENT_HORIZONTAL_ALIGNMENT)alignment;
                }

                return (CONTENT_HORIZONTAL_ALIGNMENT)GetValue(AlignmentProperty);
            }
            set
            {
                SetValue(AlignmentProperty, value);
            }
        }

        private static void FontSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.FontSizeChangedCallback(e);
        }

        /// <summary>
        /// Font, style, weight, colour and alignment changes all resize the header and buttons and
        /// refresh, but only after initialization, since before that the sizes have not been set
        /// up.
        /// </summary>
        protected virtual void FontSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        private static void FontStyleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.FontStyleChangedCallback(e);
        }

        protected virtual void FontStyleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        private static void FontChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.FontChangedCallback(e);
        }

        protected virtual void FontChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        private static void FontWeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.FontWeightChangedCallback(e);
        }

        protected virtual void FontWeightChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        private static void FontColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.FontColorChangedCallback(e);
        }

        /// <summary>
        /// The brush is rebuilt even before initialization, so that FontBrush matches the colour
        /// from the start.
        /// </summary>
        protected virtual void FontColorChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            FontBrush = new SolidColorBrush(FontColor);

            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        private static void AlignmentChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TaskGroup))
                return;

            TaskGroup controlBox = sender as TaskGroup;
            controlBox.AlignmentChangedCallback(e);
        }

        protected virtual void AlignmentChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        #endregion Text

        /// <summary>
        /// Uses the customization header when this ID has a customization entry that does not use
        /// the default setting, and the default header otherwise. The header not in use is
        /// detached, and the one in use is re-added only if it is not already a child here. The
        /// group is then resized and refreshed, and a customized header is given its measured
        /// height.
        /// </summary>
        internal void UpdateHeader()
        {
            TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
            if (TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting) 
                && (!setting.UseDefaultSetting))
            {
                if (m_Header != null)
                    TallaTorUtil.DisConnectFromParent(m_Header);

                if (m_CustomizationHeader == null)
                    m_CustomizationHeader = new TaskGroupHeader();

                if (m_CustomizationHeader.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(m_CustomizationHeader);
                    Children.Add(m_CustomizationHeader);
                }
            }
            else
            {
                if (m_CustomizationHeader != null)
                    TallaTorUtil.DisConnectFromParent(m_CustomizationHeader);

                if (m_Header != null && m_Header.Parent != this)
                {
                    TallaTorUtil.DisConnectFromParent(m_Header);
                    Children.Add(m_Header);
                }
            }

            double dAvailableHeight = Height;
            if ((TasksPanel != null) && (!double.IsNaN(TasksPanel.Height)))
                dAvailableHeight = TasksPanel.Height;

            Size measuredSize = MeasureSize(dAvailableHeight);
            if (measuredSize.IsEmpty)
                return;

            this.Width = measuredSize.Width;
            this.Height = (TasksPanel == null || double.IsNaN(TasksPanel.GroupHeight)) ? measuredSize.Height : TasksPanel.GroupHeight;
            
            Refresh();

            if (!UseDefaultSetting && Header != null)
            {
                double dHeaderHeight = Header.MeasureSize().Height;
                Header.Height = dHeaderHeight;
                Header.Refresh();
            }
        }

        /// <summary>
        /// True when there is no customization entry for this ID; otherwise the entry's own flag
        /// decides.
        /// </summary>
        internal bool UseDefaultSetting
        {
            get
            {
                TallaTor.ToolContainerCustomizationSettings.TaskGroupCustomizationSettings setting = null;
                if (!TorsaVoToolItemManager.GetTaskGroupCustomizationSettingByID(ID, ref setting))
                    return true;

                return setting.UseDefaultSetting;
            }
        }

        /// <summary>
        /// The parent panel's header band height, so that every group in one panel lines up;
        /// without a panel, the themed default.
        /// </summary>
        private double GroupHeaderHeight
        {
            get
            {
                double dHeight = FlexParameters.TaskGroupHeaderHeight;

                if (TasksPanel != null)
                    dHeight = TasksPanel.GroupHeaderHeight;

                return dHeight;
            }
        }

        /// <summary>
        /// Compares against the original button's ID, so that a clone matches the ID it was saved
        /// under in UpdateItemsInfoForSettings.
        /// </summary>
        protected int FindItemByID(long nID)
        {
            int nItemCounts = Items.Count();
            for (int i = 0; i < nItemCounts; i++)
            {
                UIElement item = Items[i];
                if (item is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton fmTool = item as FlexToolBarBaseButton;
                    FlexToolBarBaseButton orgTool = TorsaVoToolItemManager.GetOriginalButton(fmTool);

                    if (orgTool.ID == nID)
                        return i;
                }
            }

            return -1;
        }
    }
}
