/*
 * A WPF Panel that hosts tool items as a dockable toolbar. The static constructor adjusts
 * framework metadata and registers font properties whose defaults come from
 * SystemManager.FlexParameters. The constructor calls Initialize, which outside design mode
 * assigns an ID, hides the bar and creates its animator, then builds the helper controls and wires
 * the event handlers. Changes to Items or to a button's visibility first hook or unhook per-button
 * events, then update m_ToolBarSettings and call ReloadItems, unless a reentrancy flag is set.
 * Size and parent changes mark the VirtualToolStrip found by VirtualID as resized, and theme
 * changes reapply fonts and rebuild the background brush.
 */
namespace TallaTor
{
    using TallaTor.MathUtil;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Timers;
    using System.Threading;
    using System.Windows.Markup;
    using System.ComponentModel;
    using Microsoft.Windows.Design;
    using Microsoft.Windows.Design.Interaction;

    [ToolboxItem(true)]
    [ToolboxBrowsable(true)]
    public partial class  FlexToolBar : Panel
    {
        private TallaTorDesigner m_Designer;

        /// <summary>
        /// Hidden from the property grid and left out of designer serialization, so this reference
        /// is only set in code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TallaTorDesigner Designer
        {
            get { return m_Designer; }
            set { m_Designer = value; }
        }

        private bool m_bDoneFirstInitialScrollDuringDesignMode;

        private NotifyCollectionChangedEventHandler m_ItemsCollectionChangedHandler;
        private DockStyleChangedEventHandler m_DockStyleChangedHandler;

        /// <summary>
        /// Registered in the static constructor, each with a default read from
        /// SystemManager.FlexParameters and its own change callback; protected so derived toolbars
        /// can use them.
        /// </summary>
        protected static readonly DependencyProperty FontSizeProperty;
        protected static readonly DependencyProperty FontStyleProperty;
        protected static readonly DependencyProperty FontProperty;
        protected static readonly DependencyProperty FontWeightProperty;
        protected static readonly DependencyProperty FontColorProperty;

        /// <summary>
        /// Hidden from the property grid; the backing field starts as (NaN, NaN) until a position
        /// is assigned.
        /// </summary>
        [Browsable(false)]
        public System.Windows.Point InitMenuTopLeft_AtDesignTime
        {
            get { return m_ptInitMenuTopLeft_AtDesignTime; }
            set { m_ptInitMenuTopLeft_AtDesignTime = value; }
        }

        /// <summary>
        /// Runs after the base call and does nothing in the designer. It clears the
        /// pass-initial-measure flag, marks both the virtual tool strip and this bar as resized so
        /// the next layout recomputes sizes, and stops any running button animation.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (DesignMode) return;
            TallaTorUtil.SetPassInitialMeasure(this, false);
            // A null oldParent means the bar had no parent before this change, so AllowDrop is
            // taken from the customization mode only then and is kept across later reparenting.
            if (oldParent == null) AllowDrop = TorsaVoToolItemManager.CustomizationMode;
            VirtualToolStrip toolstrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (toolstrip != null) toolstrip.SizeChanged = true;
            m_bSizeChanged = true;
            StopAllButtonAnimation();
        }

        /// <summary>
        /// Holds NaN coordinates until a design-time menu position is assigned.
        /// </summary>
        private System.Windows.Point m_ptInitMenuTopLeft_AtDesignTime = new System.Windows.Point(Double.NaN, Double.NaN);

        protected string m_csTitle = "FlexToolBar";
        private int m_nHoverTimerInterval = 500;
        /// <summary>
        /// -1 means no tool strip is under a drag; Reinitialize puts it back to -1.
        /// </summary>
        private int m_nDragHitToolStripIndex = -1;
        /// <summary>
        /// Both IDs stay -1 until assigned: Initialize takes ID from GetNextToolbarID outside
        /// design mode, and VirtualID is the key used to look up the VirtualToolStrip in
        /// TallaTorDockingManager.
        /// </summary>
        protected long m_nID = -1;
        private long m_nVirtualID = -1;
        /// <summary>
        /// Starts true and is set back to true by Reinitialize.
        /// </summary>
        protected bool m_bHidden = true;

        private bool m_bShowToolTip = true;
        private bool m_bAnimationCycleExecuted = true;
        /// <summary>
        /// Read once per instance at construction and read again in Resource_ThemeChanged.
        /// </summary>
        private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        private int m_nMaxAnimationTimeInterval = 10;

        private System.Windows.Point m_ptToolBarLocation_UnDockedAtMDIFrameCoord = new System.Windows.Point(Double.NaN, Double.NaN);
        protected System.Windows.Point m_ptPendingLocation = new System.Windows.Point(Double.NaN, Double.NaN);
        private System.Windows.Point m_ptPreviousMousePos = new System.Windows.Point(Double.NaN, Double.NaN);
        private System.Windows.Point m_ptPreviousMousePosAtMDIFrame = new System.Windows.Point(Double.NaN, Double.NaN);

        /// <summary>
        /// Defaults to TOP, and Reinitialize restores TOP; CreateBackgroundBrush reads the dock to
        /// choose the gradient direction.
        /// </summary>
        private FLEX_DOCKING_ALIGN m_nFlexDock= FLEX_DOCKING_ALIGN.TOP;

        private FLEX_DOCKING_ALIGN m_nAnimationFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
        
        private Rect m_rectVisibleArea = Rect.Empty;

        private List<UIElement> m_lsOriginalItems = new List<UIElement>();
        private FlexCollection<UIElement> m_lsItems = new FlexCollection<UIElement>();

        /// <summary>
        /// Created in the signaled state, so a wait on it returns at once until something resets
        /// it.
        /// </summary>
        protected ManualResetEvent m_Event = new ManualResetEvent(true);
        /// <summary>
        /// ReleaseAllThreads empties this list after signaling the events, without waiting for the
        /// threads.
        /// </summary>
        protected List<Thread> m_lsThreads = new List<Thread>();

        private FlexRectangle m_VirtualShape = new FlexRectangle(new Rect(Double.NaN, Double.NaN, Double.NaN, Double.NaN));
       
        private ToolBarInsertPos m_nInsertPos = ToolBarInsertPos.UNKNOWN;
        /// <summary>
        /// Created with the bar and refreshed again on every theme change.
        /// </summary>
        private ShaderPanel m_ShaderPanel = new ShaderPanel();

        private List<FlexToolBar> m_lsRelatedToolBars = new List<FlexToolBar>();

        private System.Windows.Rect m_rectStartAnimationBoundsAtMDIFrame = Rect.Empty;
        private System.Windows.Rect m_rectEndAnimationBoundsAtMDIFrame = Rect.Empty;

        private Rect m_rectBounds = Rect.Empty;

        protected object m_LockRemoveThread = new object();

        private bool m_bDiscarded;
        protected bool m_bSettingsLoaded;
        private bool m_bFirstLayoutDone;
        private bool m_bDoneFirstPanelMove;
        private bool m_bHibernant;
        protected bool m_bIsFocused;
        private bool m_bDuringSetBounds;
        private bool m_bDuringMoving;
        /// <summary>
        /// Set by OnVisualParentChanged and by Reinitialize to force a size recomputation.
        /// </summary>
        private bool m_bSizeChanged;
        private bool m_bClosing;
        private bool m_bNoAnimate;
        private bool m_bDuringChildrenChanged;
        private bool m_bDuringReloadItems;
        private bool m_bCreatedByTallaTorSuite;
        /// <summary>
        /// Checked directly by Items_CollectionChanged and Item_VisibilityChanged; while it is set,
        /// item changes do not update the settings or reload the items.
        /// </summary>
        private bool m_bDuringReplaceItem;
        private bool m_bInsideContainerPreviewer;
        private bool m_bDuringShowToolBar;

        private int m_nAnimationStep;

        protected int m_nHitResult;

        private Rect m_rectEndBoundsAtMDIFrame = Rect.Empty;

        private System.Windows.Point m_ptLeftButtonDownCursorPosAtMDIFrameCoord = new System.Windows.Point(Double.NaN, Double.NaN);

        private System.Windows.Point m_ptLeftButtonDownToolBarPosAtMDIFrameCoord = new System.Windows.Point(Double.NaN, Double.NaN);

        private System.Windows.Point m_ptPreCursorPosAtMDIFrameCoord = new System.Windows.Point(Double.NaN, Double.NaN);

        /// <summary>
        /// Passed by ref to the settings update methods, so they can replace the instance;
        /// Reinitialize sets it to null.
        /// </summary>
        protected TSSettings m_ToolBarSettings;

       /// <summary>
       /// Always a clone of the shared theme brush (see CreateBackgroundBrush), so it can be
       /// changed per toolbar.
       /// </summary>
       internal System.Windows.Media.Brush m_backgroundGradientBrush;

        private AddRemoveButton m_AddRemoveButton;
        private TabCloseButton m_CloseButton;
        /// <summary>
        /// Created in Initialize with a transparent background and a 1-unit AliceBlue border.
        /// </summary>
        internal FlexBorder m_Border;

        private FlexDropDownMenu m_DropDownItemsListMenu;
        /// <summary>
        /// Only created outside design mode, so it is null in the designer; ReleaseAllThreads
        /// checks for null before using it.
        /// </summary>
        internal AnimatedToolBar m_AnimateToolBar;

        // ~Drag & Drop toolItem support ~ // > STARTS <
        private FrameworkElement m_DragHitObject;
        private VirtualToolStrip m_DragHitVirtualToolStrip;
        // ~Drag & Drop toolItem support ~ // < ENDS >

        private FlexToolTip m_ToolTip;
        private UIElement m_HitItem;

        /// <summary>
        /// Both timers stay null until started.
        /// </summary>
        private System.Threading.Timer m_AnimationTimer = null;
        private System.Threading.Timer m_MouseHoverTimer = null;
        
        protected int m_nMaxTranslateSteps;
        protected int m_nCurrentTranslateStep;
        protected int m_nTranslate;

        private ToolbarStartInfo m_ToolbarStartInfo;

        private System.Windows.Media.Brush m_brsFontBrush;
        private long[] m_lsDefaultItemIDs;
        private long[] m_lsDefaultVisibleItemIDs;

        /// <summary>
        /// Overrides the default style key so the theme style for FlexToolBar applies, and makes
        /// the bar focusable. It routes Width and Height changes to callbacks, turns off clipping
        /// by default, and gives MaxWidth/MaxHeight a Double.MaxValue default that is not
        /// inherited. The font defaults are read once when the type is first used, so later theme
        /// changes reach instances only through Resource_ThemeChanged assigning the properties.
        /// </summary>
        static FlexToolBar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(typeof(FlexToolBar)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(FlexToolBar), new UIPropertyMetadata(true));

            FrameworkElement.WidthProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(new PropertyChangedCallback(FlexToolBar.WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(new PropertyChangedCallback(FlexToolBar.HeightChangedEvent)));

            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(false));

            FrameworkElement.MaxWidthProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
            FrameworkElement.MaxHeightProperty.OverrideMetadata(typeof(FlexToolBar), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));

            FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(FlexToolBar),
                                       new PropertyMetadata(SystemManager.FlexParameters.ToolBarFontSize, new PropertyChangedCallback(FontSizeChangedCallback)));

            FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(FlexToolBar),
                           new PropertyMetadata(SystemManager.FlexParameters.ToolBarFontStyle, new PropertyChangedCallback(FontStyleChangedCallback)));

            FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(FlexToolBar),
               new PropertyMetadata(SystemManager.FlexParameters.ToolBarFontWeight, new PropertyChangedCallback(FontWeightChangedCallback)));

            FontColorProperty = DependencyProperty.Register("FontColor", typeof(Color), typeof(FlexToolBar),
                         new PropertyMetadata(SystemManager.FlexParameters.ToolBarFontColor, new PropertyChangedCallback(FontColorChangedCallback)));

            FontProperty = DependencyProperty.Register("Font", typeof(FontFamily), typeof(FlexToolBar),
                        new PropertyMetadata(SystemManager.FlexParameters.ToolBarFont, new PropertyChangedCallback(FontChangedCallback)));
        }

        /// <summary>
        /// Signals this bar's event and the animator's event so any thread blocked on them resumes,
        /// then empties the thread list; the events are set before the list is cleared.
        /// </summary>
        internal void ReleaseAllThreads()
        {
            Event.Set();
            if(m_AnimateToolBar != null) m_AnimateToolBar.Event.Set();
            m_lsThreads.Clear();
            
        }

        /// <summary>
        /// Passes the current FlexDock value into Initialize, which assigns it back outside design
        /// mode.
        /// </summary>
        public FlexToolBar()
        {
            Initialize(this.FlexDock);
        }

        /// <summary>
        /// Virtual so derived toolbars can extend setup. Outside the designer the bar gets a fresh
        /// ID and starts Hidden until it is shown; the buttons, drop-down menu, border and brush
        /// are created in both modes before the event handlers are attached.
        /// </summary>
        protected virtual void Initialize(FLEX_DOCKING_ALIGN nStyle)
        {
            if (!DesignMode)
            {
                ID = TallaTor.SystemManager.FlexParameters.GetNextToolbarID();
                this.Visibility = System.Windows.Visibility.Hidden;
                FlexDock = nStyle; 
                m_AnimateToolBar = new AnimatedToolBar(this);
            }
            Focusable = true;
            IsEnabled = true;
            // Builds the brush from FontColor as it stands now; later changes to FontColor go
            // through its change callback.
            FontBrush = new System.Windows.Media.SolidColorBrush(FontColor);
            UpdateShaderPanel();

            // Creates a tooltip only when none exists yet, so a tooltip assigned beforehand is
            // kept.
            if (!DesignMode && ToolTipControl == null)
            {
                this.ToolTipControl = new FlexToolTip();
                this.ToolTipControl.Arrow = true;
            }

            m_AddRemoveButton = new AddRemoveButton();
            m_AddRemoveButton.Click += new ClickEventhandler(AddRemoveButton_Click);

            m_CloseButton = new TabCloseButton();
            m_CloseButton.Click += new ClickEventhandler(CloseButton_Click);
            
            m_DropDownItemsListMenu = new FlexDropDownMenu();
            m_DropDownItemsListMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(DropDownItemsListMenu_DescendantItemClicked);
            m_DropDownItemsListMenu.Closed += new FlexDropDownMenu.CloseEventhandler(DropDownItemsListMenu_Closed);

            m_Border = new FlexBorder();
            m_Border.Background = System.Windows.Media.Brushes.Transparent;
            m_Border.BorderThickness = new Thickness(1d);
            m_Border.BorderBrush = System.Windows.Media.Brushes.AliceBlue;
            // Called after FlexDock has been set above, because the brush orientation depends on
            // the dock side.
            CreateBackgroundBrush();

            SizeChanged += new System.Windows.SizeChangedEventHandler(FlexToolBar_SizeChanged);
            GotFocus += new System.Windows.RoutedEventHandler(FlexToolBar_GotFocus);
            LostFocus += new System.Windows.RoutedEventHandler(FlexToolBar_LostFocus);
            Initialized += new EventHandler(FlexToolBar_Initialized);
            IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(FlexToolBar_IsEnabledChanged);
            Loaded += new System.Windows.RoutedEventHandler(FlexToolBar_Loaded);
            // Attached last, once the buttons, menu and border exist, because the handler can end
            // in ReloadItems.
            Items.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            // Each toolbar that runs this method listens to the static theme event, so a theme
            // switch reaches it without going through a container.
            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }

        protected void FlexToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // In the .NET 4.5 designer the bar selects itself once loaded.
            if (DesignMode && DesignerUtility.IsDotNet45Version()) DesignerUtility.SelectItem(this);
        }

        /// <summary>
        /// Each menu item's Tag holds a tool item ID as a long; -1 means the match is made by text.
        /// For example, Tag 7 toggles the button whose ID is 7, and Tag -1 with Text "Save" toggles
        /// the first button whose Text is "Save". Only the first match is toggled, then items
        /// reload and the strip is refreshed.
        /// </summary>
        protected void DropDownItemsListMenu_DescendantItemClicked(object sender, DescendantItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is FlexMenuItem)) return;
            FlexMenuItem menuItem = e.ClickedItem as FlexMenuItem;
            if (!(menuItem.Tag is long)) return;
            long id = (long)menuItem.Tag;
            string text = menuItem.Text;

            foreach (UIElement el in Items)
            {
                if (el is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton btn = el as FlexToolBarBaseButton;
                    if (((id != -1) && (btn.ID == id)) || ((id == -1) && (text == btn.Text)))
                    {
                        // Visible becomes Hidden, and any other state, Collapsed included, becomes
                        // Visible.
                        btn.Visibility = btn.Visibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                        ReloadItems();
                        VirtualToolStrip toolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
                        if (toolStrip != null)
                        {
                            toolStrip.Refresh();
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the per-session state so the bar can be reused: threads are released, positions
        /// become invalid, settings are dropped and the flags return to their starting values. ID
        /// and Items are left as they are.
        /// </summary>
        internal virtual void Reinitialize()
        {
            ReleaseAllThreads();

            m_bSizeChanged = true;

            System.Windows.Point pt = new System.Windows.Point();
            // Point is a struct, so each assignment below copies the same invalid value into its
            // field.
            MyUtil.SetPointToInvalid(ref pt);
            LeftButtonDownCursorPosAtMDIFrameCoord = pt;
            LeftButtonDownToolBarPosAtMDIFrameCoord = pt;
            PreCursorPosAtMDIFrameCoord = pt;
            m_ptPreviousMousePos = pt;
            m_ptPreviousMousePosAtMDIFrame = pt;

            m_ToolBarSettings = null;
            FlexDock = TallaTor.FLEX_DOCKING_ALIGN.TOP;
            HitResult = -1;
            m_bDoneFirstPanelMove = false;
            m_nDragHitToolStripIndex = -1;
            m_nVirtualID = -1;
            m_bHidden = true;
            m_bFirstLayoutDone = false;
            m_bDiscarded = false;
            m_bSettingsLoaded = false;
            m_bIsFocused = false;
        }

        /// <summary>
        /// Assigning each font property runs its change callback. The brush is rebuilt because the
        /// theme's background brush may differ, and then the bar, its visual and the shader panel
        /// are redrawn.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            m_nMaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
            FontSize = SystemManager.FlexParameters.ToolBarFontSize;
            FontColor = TallaTor.SystemManager.FlexParameters.ToolBarFontColor;
            FontWeight = SystemManager.FlexParameters.ToolBarFontWeight;
            FontStyle = SystemManager.FlexParameters.ToolBarFontStyle;
            Font = SystemManager.FlexParameters.ToolBarFont;
            CreateBackgroundBrush();
            Refresh();
            this.InvalidateVisual();
            if(m_ShaderPanel != null) m_ShaderPanel.Refresh();
        }

        /// <summary>
        /// Refreshes the bar itself, then each button among its Children, so that everything
        /// redraws in the new enabled state.
        /// </summary>
        protected void FlexToolBar_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
            foreach (UIElement el in Children)
            {
                if (el is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton btn = el as FlexToolBarBaseButton;
                    btn.Refresh();
                }
            }
        }

        /// <summary>
        /// Old items lose their handlers before new ones gain them, so an item moved within the
        /// collection ends up subscribed once. Removing with a new delegate instance works because
        /// delegates compare by target and method. Cloned items only get the visibility and delete
        /// handlers, never the replace handler or an Owner.
        /// </summary>
        protected void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                for (int i = 0, iLen = e.OldItems.Count; i < iLen; i++)
                {
                    object item = e.OldItems[i];
                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton btn = item as FlexToolBarBaseButton;
                        btn.VisibilityChangedEvent -= new VisibilityChangedEventHandler(Item_VisibilityChanged);
                        btn.ItemDeletedEvent -= new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                        if (!btn.IsClonedItem)
                        {
                            btn.ItemReplacedEvent -= new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                            // Owner is cleared only if it still points at this collection, so an
                            // item already taken by another collection keeps its new owner.
                            if (btn.Owner == Items) btn.Owner = null;
                        }
                    }
                }
            }
            if (e.NewItems != null)
            {
                for (int i = 0, iLen = e.NewItems.Count; i < iLen; i++)
                {
                    object item = e.NewItems[i];
                    if (item is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton btn = item as FlexToolBarBaseButton;
                        btn.VisibilityChangedEvent += new VisibilityChangedEventHandler(Item_VisibilityChanged);
                        btn.ItemDeletedEvent += new ItemDeletedEventHandler(Button_ItemDeletedEvent);
                        if (!btn.IsClonedItem)
                        {
                            btn.ItemReplacedEvent += new ItemReplacedEventHandler(Button_ItemReplacedEvent);
                            btn.Owner = Items;
                        }
                    }
                }
            }

            // While children are copied in, items reload or an item is replaced, only the event
            // wiring above takes place; the caller does a single reload afterwards.
            if (DuringChildrenChanged || DuringReloadItems || m_bDuringReplaceItem) return;
            // The settings are updated before ReloadItems so the reload works from the current
            // item list and visible indexes.
            UpdateItemsInfoForSettings(ref m_ToolBarSettings);
            UpdateVisibleItemsIndexForSettings(ref m_ToolBarSettings);
            ReloadItems();
        }

        protected void DropDownItemsListMenu_Closed(object sender, EventArgs e)
        {
            CloseItemsList();
        }

        /// <summary>
        /// Fills Items from the declared Children only when Items is still empty and no reload is
        /// running. DuringChildrenChanged is held during the copy so each Add only wires events,
        /// and one ReloadItems follows.
        /// </summary>
        protected void FlexToolBar_Initialized(object sender, EventArgs e)
        {
            if (Items.Count() > 0 || DuringReloadItems) return;
            DuringChildrenChanged = true;
            foreach (UIElement el in Children)
            {
                if (el == null) continue;
                // Scroll bars are part of the bar's own chrome, not tool items, so they are
                // skipped.
                if (el is ToolBarScrollBar) continue;
                if (TallaTorUtil.IsElementToolItem(el)) Items.Add(el);
            }
            DuringChildrenChanged = false;
            ReloadItems();

            // Only in the designer is the bar resized to the size measured for its dock side.
            if (!DesignMode) return;
            Size sz = MeasureSize(false, FlexDock);
            // Size.Empty has negative-infinity sides, so it is never written into Width or Height.
            if (sz.IsEmpty) return;
            Width = sz.Width;
            Height = sz.Height;
        }

        protected void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected void AddRemoveButton_Click(object sender, EventArgs e)
        {
            // With no items there is nothing to list, so the menu is not opened.
            if (Items.Count() == 0) return;
            ShowItemsList();
        }

        /// <summary>
        /// Null is never a child. Each button child is asked first through its own IsChild, and
        /// only then does the visual-tree ancestor test decide.
        /// </summary>
        internal bool IsChild(DependencyObject obj)
        {
            if (obj == null) return false;
            foreach (UIElement el in Children)
            {
                if (el is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton btn = el as FlexToolBarBaseButton;
                    if (btn.IsChild(obj)) return true;
                }
            }
            return IsAncestorOf(obj);
        }

        /// <summary>
        /// Focus moving to one of the bar's own buttons or descendants keeps IsFocused set; it is
        /// cleared only when focus leaves the bar.
        /// </summary>
        protected void FlexToolBar_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            IInputElement el = TallaTorUtil.GetFocusedElement(this);
            if ((el is DependencyObject) && IsChild(el as DependencyObject)) return;
            IsFocused = false;
        }

        protected void FlexToolBar_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            IsFocused = true;
        }

        /// <summary>
        /// Skipped in the designer. Otherwise the virtual tool strip is marked resized, the
        /// containers are refreshed and the clip region is updated for the new size.
        /// </summary>
        protected void FlexToolBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DesignMode) return;
            VirtualToolStrip toolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (toolStrip != null) toolStrip.SizeChanged = true;
            UpdateParentContainer();
            UpdateClipRegion();
        }

        /// <summary>
        /// Ignored before initialization, in the designer, before the first layout, and while items
        /// are replaced or reloaded; otherwise it runs the same settings-then-reload sequence as a
        /// collection change.
        /// </summary>
        protected void Item_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (!IsInitialized || DesignMode || !FirstLayoutDone || m_bDuringReplaceItem || DuringReloadItems) return;
            UpdateItemsInfoForSettings(ref m_ToolBarSettings);
            UpdateVisibleItemsIndexForSettings(ref m_ToolBarSettings);
            ReloadItems();
        }

        /// <summary>
        /// Refreshes the virtual tool strip first, then the parent container. Only the first type
        /// that matches, in the order below, is refreshed, and containers of any other type are not
        /// touched.
        /// </summary>
        private void UpdateParentContainer()
        {
            VirtualToolStrip toolStrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (toolStrip != null)
            {
                toolStrip.Refresh();
            }

            if (ParentContainer == null) return;

            if (ParentContainer is SyronixMDIFrame)
            {
                SyronixMDIFrame MDIFrame = ParentContainer as SyronixMDIFrame;
                MDIFrame.Refresh();
            }
            else if (ParentContainer is FloatingPanel)
            {
                FloatingPanel floatingPanel = ParentContainer as FloatingPanel;
                floatingPanel.Refresh();
            }
            else if (ParentContainer is FlexPanel)
            {
                FlexPanel panel = ParentContainer as FlexPanel;
                panel.Refresh();
            }
            else if (ParentContainer is FlexDocument)
            {
                FlexDocument doc = ParentContainer as FlexDocument;
                doc.Refresh();
            }
        }

        /// <summary>
        /// Clone gives each toolbar its own modifiable copy, so the changes below never reach the
        /// shared theme brush. For a LEFT or RIGHT dock a linear gradient's start and end points
        /// have X and Y swapped, turning it a quarter turn: start (0,0) and end (0,1) become (0,0)
        /// and (1,0), so a top-to-bottom gradient runs left to right on a vertical bar. Any other
        /// brush type is used as it is.
        /// </summary>
        protected void CreateBackgroundBrush()
        {
            m_backgroundGradientBrush = TallaTor.SystemManager.FlexBrushes.ToolItemBackgroundBrush.Clone();
            if (m_backgroundGradientBrush is LinearGradientBrush)
            {
                if (FlexDock == FLEX_DOCKING_ALIGN.LEFT || FlexDock == FLEX_DOCKING_ALIGN.RIGHT)
                {
                    (m_backgroundGradientBrush as LinearGradientBrush).StartPoint = new System.Windows.Point((m_backgroundGradientBrush as LinearGradientBrush).StartPoint.Y, (m_backgroundGradientBrush as LinearGradientBrush).StartPoint.X);
                    (m_backgroundGradientBrush as LinearGradientBrush).EndPoint = new System.Windows.Point((m_backgroundGradientBrush as LinearGradientBrush).EndPoint.Y, (m_backgroundGradientBrush as LinearGradientBrush).EndPoint.X);
                }
            }
        }

    }
}
