/*
 * Defines a WPF panel for a docking framework that holds one dockable pane's state: its dock side,
 * docked and undocked sizes, caption and side parts, animation, and the worker threads that wait
 * on it. Initialize builds the caption, left, right and bottom parts and hooks size, load, focus
 * and theme events. Closing is split into steps: Close picks the on-screen rectangle to animate
 * from, starts the animation and resets Event, then starts CloseThreadProc on a worker thread.
 * That thread waits for the animation, then posts ClosePanel back to the dispatcher, which either
 * hides and unregisters the panel or calls Destroy to drop its settings. ReleaseAllThreads sets
 * every wait handle so no waiting thread stays blocked when the panel closes, is cleaned up or is
 * reinitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using TallaTor.MathUtil;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using System.Windows.Controls.Primitives;
using MS.Win32;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Interop;
using System.Security.Cryptography;
using System.Windows.Annotations;
using System.Security.Policy;
using System.Windows.Annotations.Storage;
using System.ComponentModel.Design;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Ink; 
using System.Windows.Resources;
using System.Windows.Media.Effects;
using Microsoft.Windows.Design.Model;
namespace TallaTor
{
    [ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    [DesignTimeVisible(true)]

    public partial class FlexPanel : Panel
    {
        #region Variable Definition
        private TallaTorDesigner m_Designer; 
        Point m_ptInitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);
        double m_dCocercedWidth = Double.NaN;
        double m_dCocercedHeight = Double.NaN;
        protected string m_csTitle = "FlexPanel";
        /// <summary>
        /// m_Border frames the whole panel and m_ClientAreaBorder frames ClientRectangle;
        /// UpdateBackground recolours both from the focus flag and arranges them.
        /// </summary>
        internal ShaderPanel m_ShaderPanel = new ShaderPanel();
        internal FlexBorder m_Border = new FlexBorder();
        internal FlexBorder m_ClientAreaBorder = new FlexBorder();

        //main frame
        protected static readonly DependencyProperty ContentProperty;

        //captio frame
        protected int m_nHitResult = -1;
        /// <summary>
        /// -1 means no ID has been assigned yet; Initialize asks SystemManager for a new container
        /// ID only outside design mode.
        /// </summary>
        private long m_nID = -1;
        /// <summary>
        /// Caption button state for the mouse: the last button under the cursor and the button hit
        /// when the left button went down; Reinitialize resets both to CAPTION_BUTTON_NONE.
        /// </summary>
        protected CAPTION_BUTTONS_ID m_nLastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
        protected CAPTION_BUTTONS_ID m_nHitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
        /// <summary>
        /// These NaN points and the NaN size record the cursor position, panel position and panel
        /// size in MDI frame coordinates at left-button-down; Reinitialize returns them to an
        /// invalid value.
        /// </summary>
        protected Point m_ptLeftButtonDownCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
        protected Point m_ptLeftButtonDownPanelPosAtMDIFrame = new Point(double.NaN, double.NaN);
        protected Point m_ptPreCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
        protected Size m_szLeftButtonDownPanelSize = new Size(double.NaN, double.NaN);
        //captio frame
        private ContentChangedEventhandler m_ContentChangedHandler;
        private AutoHideChangedEventHandler m_AutoHideChangedHandler;
        private FirstLayoutDoneEventhandler m_FirstLayoutDoneHandler;
        protected ImageSource m_Icon;

        /// <summary>
        /// Starts true and is set back to true by Reinitialize; while it is true and the panel is
        /// not closing, FlexPanel_SizeChanged stores the current Width and Height as the docked or
        /// undocked size.
        /// </summary>
        protected bool m_bHidden = true;
        internal bool m_bAllowResize = true;
        internal bool m_bAllowAutoHide = true;
        internal bool m_bAllowDocked = true;

        private bool m_bAnimationCycleExecuted = true;
        protected bool m_bPageOfVirtualSheet = false;
        protected bool m_bAutoHide = false;

        protected Point m_ptPanelLocation_UnDockedAtMDIFrameRatio = new Point(Double.NaN, Double.NaN);
        protected Point m_ptPendingLocation = new Point(Double.NaN, Double.NaN);
        private Point m_ptPreviousMousePos = new Point(Double.NaN, Double.NaN);
        protected Size m_szPendingSize = new Size(Double.NaN, Double.NaN);

        private bool m_bCreatedByTallaTorSuite = false;
        private Geometry m_Geometry = null;
        private bool m_bClosing = false;

        private bool m_bDiscarded = false;

        protected bool m_bIsFocused = false;
        protected bool m_bResizeMode = false;
        protected bool m_bFirstLayoutDone = false;
        protected bool m_bDoneFirstPanelMove = false;
        protected bool m_bSettingsLoaded = false;
        private bool m_bDisposing = false;
        protected bool m_bNoAnimate = false;
        private bool m_bDragOnStack = false;
        private bool m_bDragOnVirtual = false;
        private bool m_bExpanding = false;
        private bool m_bInsertIntoSheet = false;
        /// <summary>
        /// UNDEFINED marks "no earlier dock side"; Reinitialize writes NONE and UNDEFINED straight
        /// into these fields and so bypasses the FlexDock property setter.
        /// </summary>
        protected FLEX_DOCKING_ALIGN m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
        protected FLEX_DOCKING_ALIGN m_nFlexDock;
        protected int m_nXOffset = 0;
        protected int m_nYOffset = 0;

        protected FLEX_PANELSTYLE m_nPanelStyle = FLEX_PANELSTYLE.FLEX_PANEL_REGULAR;

        private bool m_bTemporary = false;
        private bool m_bDuringMoving = false;
        private bool m_bSizeChanged = false;
        private bool m_bDraggingOutSheet = false;

        //Single Panel
        internal PanelCaptionPanel m_CaptionPanel = null;
        internal PanelLeftPanel m_LeftPanel = null;
        internal PanelRightPanel m_RightPanel = null;
        internal PanelBottomPanel m_BottomPanel = null;
        /// <summary>
        /// Splitters on each edge of the panel; FlexPanel_SizeChanged calls UpdateDividers and
        /// Reinitialize calls RemoveAllDividers.
        /// </summary>
        internal List<FlexSplitter> m_lsLeftDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsRightDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsTopDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsBottomDividers = new List<FlexSplitter>();

        /// <summary>
        /// NaN means the ratio or full-view size has not been computed yet.
        /// </summary>
        protected double m_dDockedWidthRatio = Double.NaN;
        protected double m_dDockedHeightRatio = Double.NaN;
        protected double m_dUndockedWidthRatio = Double.NaN;
        protected double m_dUndockedHeightRatio = Double.NaN;
        protected double m_dInitialDockedWidthRatio = Double.NaN;
        protected double m_dInitialDockedHeightRatio = Double.NaN;
        protected double m_dDockedWidth_FullView = Double.NaN;
        protected double m_dDockedHeight_FullView = Double.NaN;
        protected double m_dUndockedWidth_FullView = Double.NaN;
        protected double m_dUndockedHeight_FullView = Double.NaN;
        protected double m_dClientWidth = Double.NaN;
        protected double m_dClientHeight = Double.NaN;
        /// <summary>
        /// the translation distances
        /// </summary>
        private double m_dTranslateEndAtMDIFrame = Double.NaN;
        private double m_dTranslateStartAtMDIFrame = Double.NaN;
        private double m_dTranslationAutoHide = Double.NaN;
        private double m_dTranslationStartAutoHideAtMDIFrame = Double.NaN;

        private bool m_bDuringShowPanel = false;
        private Rect m_rectStartVirtualPageBoundsAtMDIFrame = Rect.Empty;
        private Rect m_rectEndVirtualPageBoundsAtMDIFrame = Rect.Empty;
        private Rect m_rectBounds = Rect.Empty;

        //settings
        private long m_nParentTabSheetID = -1;
        protected long m_nParentVirtualSheetID = -1;
        protected PSettings m_PanelSettings;

        //virtual page sheet
        private PanelTab m_Tab = null;
        private AutoHidenBar m_AutoHidenBar = null;
        private FlexToolTip m_ToolTip = null;

        internal AnimatedPanel m_AnimatePanel = null;
        /// <summary>
        /// Reinitialize and CleanUp both call DestroyAnimationTimer on these timers.
        /// </summary>
        private System.Threading.Timer m_AnimationTimer = null;
        private System.Threading.Timer m_MouseHoverTimer = null;

        private bool m_bVisibleOnTasksScreen = false;
        //Thread
        protected System.Threading.ManualResetEvent m_Event = new ManualResetEvent(true);
        /// <summary>
        /// Unlike the other handles, which start signalled, this one starts unsignalled, so
        /// anything waiting on it blocks until the first layout finishes or until CleanUp or
        /// ReleaseAllThreads sets it.
        /// </summary>
        private System.Threading.ManualResetEvent m_FirstLayoutDoneEvent = new System.Threading.ManualResetEvent(false);
        private System.Threading.ManualResetEvent m_ContentLoadedEvent = new ManualResetEvent(true);
        private System.Threading.ManualResetEvent m_AddInsertPageEvent = new ManualResetEvent(true);
        /// <summary>
        /// Read once when the panel is built; Resource_ThemeChanged reads it again so later
        /// animations use the new theme's step count.
        /// </summary>
        private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        private int m_nAnimationStep = 0;
        private int m_nHoverTimerInterval = 500;
        private int m_nChangeToolTipTimerInterval = 50;
        
        private FlexPanel m_DragHitPanel = null;
        protected System.Threading.Thread m_ThreadHidePanelAnimation = null;
        private System.Threading.Thread m_ThreadStartAnimation = null;
        /// <summary>
        /// Close adds each close worker thread here before starting it, and CloseThreadProc removes
        /// its own thread under m_LockRemoveThread; ReleaseAllThreads empties the list.
        /// </summary>
        protected List<System.Threading.Thread> m_lsThreads = new List<System.Threading.Thread>();
        private int m_nMaxAnimationTimeInterval = 10;

        //Animation

        protected int m_nMaxTranslateSteps = 0;
        protected int m_nCurrentTranslateStep = 0;
        protected int m_nTranslate = 0;
        /// <summary>
        /// Filled by Close in full view with the sibling pages of the parent virtual sheet that are
        /// not auto-hidden; if it holds any entry, the other docked panels are not moved.
        /// </summary>
        private List<FlexPanel> m_lsRelatedPanels = new List<FlexPanel>();
        protected object m_LockRemoveThread = new object();
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// A VirtualPanelSheet skips Initialize here; every other panel is set up with dock style
        /// NONE.
        /// </summary>
        public FlexPanel()
        {
            if (this is VirtualPanelSheet)
            {

            }
            else
            {
                Initialize(FLEX_DOCKING_ALIGN.NONE);
            }
           
        }
        

        /// <summary>
        /// Registers the metadata shared by all instances. The style key override makes WPF look up
        /// a default style keyed by FlexPanel, panels become focusable by default, and changes to
        /// Width and Height pass through the coerce and change callbacks. Content is registered as
        /// a UIElement property whose changes go to ContentChangedEvent.
        /// </summary>
        static FlexPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexPanel), new FrameworkPropertyMetadata(typeof(FlexPanel)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(FlexPanel), new UIPropertyMetadata(true));
            WidthProperty.OverrideMetadata(typeof(FlexPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent), new CoerceValueCallback(CoerceWidth)));
            HeightProperty.OverrideMetadata(typeof(FlexPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent), new CoerceValueCallback(CoerceHeight)));
             ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(FlexPanel), new PropertyMetadata(null, new PropertyChangedCallback(FlexPanel.ContentChangedEvent)));
          }
        #endregion

        /// <summary>
        /// Sets every wait handle the panel owns, including the animated panel's Event, which
        /// CloseThreadProc waits on. Threads blocked on these handles then run on. Clearing
        /// m_lsThreads only drops the references and does not stop any thread.
        /// </summary>
        internal virtual void ReleaseAllThreads()
        {
            //release thread
            Event.Set();
            FirstLayoutDoneEvent.Set();
            ContentLoadedEvent.Set();
            AddInsertPageEvent.Set();
            if (AnimatePanel != null)
            {
                AnimatePanel.Event.Set();
            }

            this.m_lsThreads.Clear();
        }

        /// <summary>
        /// Sets up a new panel. The sub-parts are created only when their field is still null, each
        /// sub-part gets this panel as ParentPanel, and the dock side is applied last. At runtime
        /// the panel starts Hidden and gets an ID and a tooltip. In design mode it stays Visible
        /// and gets neither, and its focus and theme handlers are not attached.
        /// </summary>
        protected virtual void Initialize(FLEX_DOCKING_ALIGN nStyle)
        {
            if (!DesignMode)
            {
                ID = SystemManager.FlexParameters.GetNextPresentationContainerID();
            }

            this.Focusable = true;
            this.IsEnabled = true;
            // Hidden rather than Collapsed keeps the panel in layout while it waits to be shown;
            // the designer needs it Visible to draw it.
            this.Visibility = DesignMode ? Visibility.Visible : Visibility.Hidden;

            if (m_AnimatePanel == null)
            {
                m_AnimatePanel = new AnimatedPanel(this);
            }

            if (!DesignMode)
            {
                if (ToolTipControl == null)
                {
                    ToolTipControl = new FlexToolTip();
                    ToolTipControl.Arrow = true;
                }
            }
          
           
            if (m_CaptionPanel == null)
            {
                m_CaptionPanel = new PanelCaptionPanel();
                m_CaptionPanel.ParentPanel = this;
            }

            if (m_LeftPanel == null)
            {
                m_LeftPanel = new PanelLeftPanel();
                m_LeftPanel.ParentPanel = this;
            }

            if (m_RightPanel == null)
            {
                m_RightPanel = new PanelRightPanel();
                m_RightPanel.ParentPanel = this;
            }

            if (m_BottomPanel == null)
            {
                m_BottomPanel = new PanelBottomPanel();
                m_BottomPanel.ParentPanel = this;
            }

     

            FlexDock = nStyle;

            this.SizeChanged += new SizeChangedEventHandler(FlexPanel_SizeChanged);
            this.Loaded += new RoutedEventHandler(FlexPanel_Loaded);
            if (!DesignMode)
            {
                this.GotFocus += new RoutedEventHandler(FlexPanel_GotFocus);
                this.LostFocus += new RoutedEventHandler(FlexPanel_LostFocus);

                // Attached only at runtime; the handler reloads the animation step count and
                // redraws.
                ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
            }

          
        } 
        
        

        /// <summary>
        /// Theme changes can change FlexParameters, so the step count is read again before Refresh
        /// redraws the panel.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
            Refresh();
        }

        /// <summary>
        /// Only acts in the designer: on .NET 4.5 the panel selects itself once it has loaded.
        /// </summary>
        protected void FlexPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignMode)
            {
                if (DesignerUtility.IsDotNet45Version())
                {
                    DesignerUtility.SelectItem(this);
                }
            }
        }

        /// <summary>
        /// Puts a panel back into its starting state so it can be loaded again. Threads are
        /// released first so nothing stays blocked on the old state. Menus and toolbars are dropped
        /// only when their layout is being imported. Position, hit-test, dock, settings and focus
        /// state are then reset, and dividers and the animation timer are removed. m_bSizeChanged
        /// is set to true, not false.
        /// </summary>
        internal virtual void Reinitialize()
        {
            ReleaseAllThreads();

            m_bSizeChanged = true;
            
            // Each import flag decides whether the current menu, ribbon menu or toolbars are
            // discarded, so they can be replaced by the imported layout.
            if (ResourcesManager.ImportRibbonMenusLayout)
            {
                this.MainRibbonMenu = null;
            }
            if (ResourcesManager.ImportMenusLayout)
            {
                this.MainMenu = null;
            }            

           
            if (ResourcesManager.ImportToolBarsLayout)
            {
                RemoveAllToolBar();
               
            }
        
        

            // One invalid point is built and copied into all three cursor and panel position
            // fields and into the previous mouse position.
            Point ptInitValue = new Point();
            MathUtil.MyUtil.SetPointToInvalid(ref ptInitValue);
            LeftButtonDownCursorPosAtMDIFrame = ptInitValue;
            LeftButtonDownPanelPosAtMDIFrame = ptInitValue;
            PreCursorPosAtMDIFrame = ptInitValue;

            LeftButtonDownPanelSize = new Size(Double.NaN, Double.NaN);

            m_ptPreviousMousePos = ptInitValue;

            //settings
            m_PanelSettings = null;
            m_bPageOfVirtualSheet = false;
            m_bAutoHide = false;

            m_nHitResult = -1;

            m_bDoneFirstPanelMove = false;

            m_nLastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            m_nHitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
            m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;

            m_nXOffset = 0;
            m_nYOffset = 0;
            m_bResizeMode =false;
            m_bIsFocused = false;
            m_bHidden = true;
            m_bFirstLayoutDone = false;
            m_bDiscarded = false;
            // Written through the Closing property, unlike most flags here, which are reset
            // through their fields.
            Closing = false;
            m_nParentTabSheetID = -1;
            m_nParentVirtualSheetID = -1;
            m_bSettingsLoaded = false;

            
            m_bExpanding = false;

            this.Opacity = 1;
            m_nAnimationStep = 0;


            RemoveAllDividers();

            DestroyAnimationTimer();
        }

        /// <summary>
        /// WPF raises LostFocus as a routed event, so it also arrives when focus moves from one
        /// child to another. If the element that now has focus is a descendant of this panel, the
        /// panel still counts as focused and the flag is kept.
        /// </summary>
        internal void FlexPanel_LostFocus(object sender, RoutedEventArgs e)
        {           
            IInputElement oElement = TallaTorUtil.GetFocusedElement(this);

            if (oElement is DependencyObject && IsChild((DependencyObject)oElement))
            {
                return;
            }
            IsFocused = false;
        }

       
        internal void FlexPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }

        /// <summary>
        /// Does nothing in the designer. For panels other than tab pages, and only while no control
        /// is forced active, a size change made while the panel is hidden and not closing is stored
        /// as the docked size if IsDocked() is true, otherwise as the undocked size. The clip
        /// region and dividers are then updated for every size change.
        /// </summary>
        protected virtual void FlexPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {           
            if (DesignMode)
            {
                return;
            }

            if (PanelStyle != FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE && TallaTorDockingManager.ForcedActiveControl == null)
            {
                if (Hidden && ! this.Closing)
                {
                    if (IsDocked())
                    {
                        this.DockedWidth = Width;
                        this.DockedHeight = Height;
                    }
                    else
                    {
                        this.UndockedWidth = Width;
                        this.UndockedHeight = Height;
                    }                    
                }
            }

            UpdateClipRegion();

            UpdateDividers();
        }

        /// <summary>
        /// Returns early while Width or Height is NaN (auto). The border colours follow
        /// m_bIsFocused and are set before the bounds check, so they change even when the bounds
        /// are not valid. Only sub-parts that already have a parent are refreshed or arranged. For
        /// example, at Width 300 and Height 200 the outer border is arranged at (0,0,300,200).
        /// </summary>
        internal void UpdateBackground()
        {
            if (Double.IsNaN(Width) || double.IsNaN(Height))
            {
                return;
            }

            m_Border.BorderBrush = m_bIsFocused?Brushes.Moccasin:Brushes.LightGray;
            m_ClientAreaBorder.BorderBrush = m_bIsFocused ? SystemColors.ActiveBorderBrush : SystemColors.InactiveBorderBrush;

            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return;
            }

            if (m_CaptionPanel != null && m_CaptionPanel.Parent != null)
            {
                m_CaptionPanel.InvalidateCaptionArea();
            }

            if (m_LeftPanel != null && m_LeftPanel.Parent != null)
            {
                m_LeftPanel.Refresh();
            }

            if (m_RightPanel != null && m_RightPanel.Parent != null)
            {
                m_RightPanel.Refresh();
            }

            if (m_BottomPanel != null && m_BottomPanel.Parent != null)
            {
                m_BottomPanel.Refresh();
            }

            if (m_Border != null && m_Border.Parent != null)
            {
                m_Border.Arrange(new Rect(0, 0, Width,Height));
             }

            if (m_ClientAreaBorder != null && m_ClientAreaBorder.Parent != null)
            {
                // An empty ClientRectangle leaves the client border where it is rather than
                // arranging it to an empty rect.
                if (!ClientRectangle.IsEmpty)
                {
                    m_ClientAreaBorder.Arrange(ClientRectangle);
                }
            }
        }

        /// <summary>
        /// Removes the panel for good outside design mode. It marks the panel as disposing, cleans
        /// up, decides whether its saved settings should go, detaches it from any parent tab sheet
        /// or virtual sheet, and then unregisters it, removes it from the MDI parent and saves
        /// settings.
        /// </summary>
        internal virtual void Destroy()
        {
            if (DesignMode)
            {
                return;
            }

            this.FlexDisposing = true;

            CleanUp();

            // Searches every place the docking manager holds panels for this ID; if the panel is
            // still found there, its settings must be kept.
            bool bExistAsChild = TallaTorDockingManager.GetPanelFromAllPlacesByID(this, ID) != null;

            // Settings are removed unless the panel is temporary and its layout is persistent, and
            // never while it still exists as a child. Example: Temporary=true and persistent=true
            // gives false; Temporary=false gives true unless bExistAsChild is true.
            bool bRemoveSettings = !Temporary || !ResourcesManager.IsObjectLayoutPersistent(ID);
            bRemoveSettings = bRemoveSettings && !bExistAsChild;
            if (bRemoveSettings)
            {
                // Only tab pages and regular panels lose their own settings entry here, together
                // with the settings of each virtual tool strip they contain.
                if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE ||
                    this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
                {
                    TallaTorDockingManager.RemovePanelSettingByID(ID);

                    List<VirtualToolStrip> lsToolStrips = new List<VirtualToolStrip>();
                    this.GetVirtualToolStrips(lsToolStrips);
                    foreach (VirtualToolStrip toolstrip in lsToolStrips)
                    {
                        TallaTorDockingManager.Settings.RemoveVirtualToolStripSettingByID(toolstrip.ID);
                    }
                }

            }

            if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                if (bRemoveSettings)
                {
                    PSettings settings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(this.ParentTabSheetID, ref settings))
                    {
                        // The parent tab sheet's settings are cast to PSSettings, so this relies
                        // on that sheet storing PSSettings; the page's ID is then taken out of its
                        // child list.
                        PSSettings tabsettings = (PSSettings)settings;
                        tabsettings.RemoveChildPageID(ID);
                    }

                    TallaTorDockingManager.RemoveHistoricalPanelSheetPageID(-1, this.ID);
                }


                // The page is removed from its live sheet whatever bRemoveSettings is, and the
                // flag is passed on.
                FlexPanelTabSheet panelsheet = TallaTorDockingManager.GetParentPanelTabSheet(this);
                if (panelsheet != null)
                {
                    panelsheet.RemovePage(this, bRemoveSettings);
                }
            }
            else if (this.PageOfVirtualSheet)
            {
                if (bRemoveSettings)
                {
                    PSettings settings = null;
                    if (TallaTorDockingManager.MDIParent.Settings.GetPanelSettingsByID(this.ParentVirtualSheetID, ref settings))
                    {
                        // The parent virtual sheet's settings must be VPSSettings for this cast to
                        // succeed.
                        VPSSettings tabsettings = (VPSSettings)settings;
                        tabsettings.RemoveChildPageID(ID);
                    }

                    TallaTorDockingManager.RemoveHistoricalVirtualPageID(ID);
                }

                VirtualPanelSheet sheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                if (sheet != null)
                {
                    // Here the page is always removed with true, whereas tab sheet pages pass
                    // bRemoveSettings.
                    sheet.RemovePage(this,true);
                }
            }


            if (bRemoveSettings)
            {
                TallaTorDockingManager.RemoveHistoricalDockedPanelOrderByIDs(this.ID);

            }

            // Unregistering comes before removal from the MDI parent, and the final
            // SaveSettings(false) runs after both.
            TallaTorDockingManager.RemovePanel(this, bRemoveSettings);

            TallaTorDockingManager.MDIParent.RemoveChild(this);
            SaveSettings(false);
        }

        /// <summary>
        /// Sets FirstLayoutDoneEvent, then ReleaseAllThreads sets every handle again. It also
        /// clears the hit button, drops the tooltip, destroys the animation timer and the auto-hide
        /// bar, and detaches both menus.
        /// </summary>
        protected virtual void CleanUp()
        {
            FirstLayoutDoneEvent.Set();
            ReleaseAllThreads();

            LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            if (ToolTipControl != null)
            {
                ToolTipControl = null;
            }

            DestroyAnimationTimer();
            DestroyAutoHidenBar();

            this.MainMenu = null;
            this.MainRibbonMenu = null;
        }

      
        /// <summary>
        /// Starts closing the panel. Closing guards against a second call, and in NoAnimate mode
        /// ClosePanel runs at once. Otherwise the panel's current on-screen rectangle and a small
        /// rectangle at the MDI system button are passed to the animated panel. In full view the
        /// other panels are laid out or shifted into the space being freed. A worker thread then
        /// waits for the animation and posts the final ClosePanel.
        /// </summary>
        public virtual void Close()
        {
            if (Closing || DesignMode)
            {
                return;
            }

            this.DataContext = null;
            Closing = true;
           
            StopAllButtonAnimation();

            if (!DesignMode)
            {
                // While the whole MDI frame is closing, waiting threads are released at once
                // instead of waiting for each panel's animation.
                if (TallaTorDockingManager.MDIParent.MDIClosing)
                {
                    ReleaseAllThreads();
                }
            }

            // A tab page first hands its children back to its parent tab sheet.
            if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
            {
                FlexPanelTabSheet panelsheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                if (panelsheet != null)
                {
                    panelsheet.ReturnMyChildren(this);
                }
            }

            if (NoAnimate)
            {
                ClosePanel(false);
                return;
            }


            FrameworkElement oParent = Parent as FrameworkElement;


            Rect end = Rect.Empty;

            // For an auto-hidden panel that is not selected, the rectangle is its hidden bounds if
            // it is hidden, else its auto-hide bar, else for a tab sheet the bar of its selected
            // tab; if none applies it stays Rect.Empty.
            if (this.AutoHide && !this.SelectedAutoHide)
            {

                if (TallaTorUtil.IsPanelHiden(this))
                {
                    end = GetHidenBoundsAtMDIFrame();
                }
                else if (AutoHidenBar != null)
                {
                    end = this.AutoHidenBar.BoundsAtMDIFrame;
                }
                else if ((PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET))
                {
                    FlexPanelTabSheet panelsheet = (FlexPanelTabSheet)this;
                    if (panelsheet.SelectedTab != null)
                    {
                        end = panelsheet.SelectedTab.AutoHidenBar.BoundsAtMDIFrame;
                    }
                }
            }
            else
            {
                // A visible docked or floating panel uses its own bounds, but a tab page uses the
                // bounds of its whole tab sheet.
                if (TallaTorUtil.IsPanelHiden(this))
                {
                    end = GetHidenBoundsAtMDIFrame();
                }
                else
                {
                    end = this.BoundsAtMDIFrame;
                    if (PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                    {
                        FlexPanelTabSheet panelsheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(ParentTabSheetID);
                        if (panelsheet != null)
                        {
                            end = panelsheet.BoundsAtMDIFrame;
                        }
                    }
                }
            }

            MDICaptionButton button = TallaTorDockingManager.MDIParent.SystemButton;

            Rect bounds1 = button.BoundsAtMDIFrame;
            // The left and top are clamped at 0, and an empty button rect gives (0,0). For
            // example, button bounds at Left -4, Top 10 give a rect at (0,10) sized
            // MinimumDocumentWidth by MinimumDocumentHeight.
            Rect begin = new Rect(bounds1.IsEmpty ? 0 : Math.Max(0, bounds1.Left), bounds1.IsEmpty ? 0 : Math.Max(0, bounds1.Top),
                SystemManager.FlexParameters.MinimumDocumentWidth, SystemManager.FlexParameters.MinimumDocumentHeight);

            // No animation runs unless the animated panel exists and the MDI window has its
            // source; MakeInvisible is also skipped in that case.
            if(m_AnimatePanel!=null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                
                // Outside full view, or for a tab page that is not auto-hidden, only this panel is
                // animated and the other panels stay where they are.
                if (!TallaTorDockingManager.Settings.FullView
                    || (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE && !this.AutoHide))
                {
                    m_AnimatePanel.Animated(null, null, end, begin, true);
            
                    m_AnimatePanel.FlexDock = FlexDock;
                }
                else
                {
                  
                    bool bNeedLayoutOtherPanels=false;
                    bool bNeedMoveOtherPanels = false;
                    // Auto-hide relays out the bars and shifts others only when
                    // NeedExpandForNewAutoHidenBar is true. A hidden panel relays out without
                    // shifting. A virtual sheet page relays out and shifts only if no related
                    // sibling was collected. Any other panel does both.
                    if (this.AutoHide)
                    {
                        RelayoutAutoHidenBars();
                        bNeedLayoutOtherPanels = true;
                        if (NeedExpandForNewAutoHidenBar())
                        {
                            bNeedMoveOtherPanels = true;
                        }
                    }
                    else if (TallaTorUtil.IsPanelHiden(this))
                    {
                        bNeedLayoutOtherPanels = true;
                        bNeedMoveOtherPanels = false;

                    }
                    else if (PageOfVirtualSheet)
                    {
                        VirtualPanelSheet sheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);
                        if (sheet != null)
                        {
                            int nCount = sheet.PagesCount;
                            for (int i = 0; i < nCount; i++)
                            {
                                FlexPanel panel = sheet.GetPage(i);
                                if (panel != this && !panel.AutoHide)
                                {
                                    m_lsRelatedPanels.Add(panel);

                                    // Each sibling remembers its start bounds and gets the bounds
                                    // it will have once this page is gone, so it can be animated
                                    // between them.
                                    panel.SaveStartVirtualPageInfo();
                                    panel.EndVirtualPageBoundsAtMDIFrame = sheet.GetChildPanelBoundsAtMDIFrame(panel, this,this);
                                }
                            }                            
                        }

                        bNeedLayoutOtherPanels = true;
                        // Example: a sheet with three pages, one of them auto-hidden, adds one
                        // related panel, so Count is 1 and the other panels are not moved.
                        bNeedMoveOtherPanels = m_lsRelatedPanels.Count == 0;
                    }
                    else
                    {
                        bNeedLayoutOtherPanels = true;
                        bNeedMoveOtherPanels = true;
                    }

                    List<long> lsAfter=null;
                    List<long> lsRelatedAutoHidenBars = null;
                    if (bNeedMoveOtherPanels)
                    {
                        // For auto-hide the panels and bars on the floating panel of the same dock
                        // side are moved; otherwise the panel IDs that follow this one in the
                        // saved panel order are moved.
                        if (AutoHide)
                        {
                            lsAfter = TallaTorUtil.GetAllPanelIDsOnFloatingPanel(FlexDock);
                            lsRelatedAutoHidenBars = TallaTorUtil.GetAllAutoHidenBarIDsOnFloatingPanel(FlexDock);

                        }
                        else
                        {
                            lsAfter = bNeedMoveOtherPanels ? TallaTorUtil.GetAllIDsRightAfter(ID, FlexDock, TallaTorDockingManager.MDIParent.Settings.PanelOrderInIDs) : null;
                        }
                    }
                    
                    if (bNeedLayoutOtherPanels)
                    {
                        m_AnimatePanel.Animated(bNeedMoveOtherPanels ? lsAfter : null,
                        bNeedMoveOtherPanels ? lsRelatedAutoHidenBars : null, end, begin, true);

                        m_AnimatePanel.FlexDock = FlexDock;
                    }

                    if (bNeedMoveOtherPanels)
                    {
                        Rect rect = BoundsAtMDIFrame;
                        double dTranslation=Double.NaN;
                        // Left and right docks shift by the panel width, the other docks by its
                        // height; auto-hide uses the tab item height instead. Example: a
                        // left-docked panel 250 wide shifts the following panels by 250.
                        switch (FlexDock)
                        {
                            case FLEX_DOCKING_ALIGN.LEFT:
                            case FLEX_DOCKING_ALIGN.RIGHT:
                                if (AutoHide)
                                {
                                    dTranslation = SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                                }
                                else
                                {
                                    dTranslation = rect.Width;
                                }
                                break;
                            default:
                                dTranslation = AutoHide ? SystemManager.FlexParameters.AutoHidenTabItemSize.Height : rect.Height;
                                break;
                        }

                        TallaTorDockingManager.TranslatePanels(lsAfter, dTranslation, false);
                        TallaTorDockingManager.TranslateAutoHidenBars(lsRelatedAutoHidenBars, dTranslation, false);
                    }
                    // oParent was captured before any layout change, so the floating panel that
                    // held this panel is the one updated.
                    UpdateParentFloatingPanel(oParent);
                }


                MakeInvisible();

            }            

            DestroyAutoHidenBar();
              
            // Reset before the worker starts, so code waiting on Event stays blocked until
            // ClosePanel sets it again at its end.
            Event.Reset();

            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(CloseThreadProc));

            // The thread is listed before Start so that its own removal in CloseThreadProc can
            // find it.
            this.m_lsThreads.Add(thread);

            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread started by Close. The critical region tells the host that
        /// aborting this thread could affect other work in the app domain. It waits for the
        /// animated panel's Event only if that panel is in the visual tree, removes itself from
        /// m_lsThreads under the lock, and posts ClosePanel to the MDI dispatcher without waiting
        /// for it.
        /// </summary>
        internal void CloseThreadProc()
        {
            //within work thread
            System.Threading.Thread.BeginCriticalRegion();

            if (m_AnimatePanel != null && m_AnimatePanel.Parent != null)
            {
                System.Threading.ManualResetEvent[] events = new System.Threading.ManualResetEvent[1] { m_AnimatePanel.Event };
                System.Threading.WaitHandle.WaitAll(events);
            }

            System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
             lock(m_LockRemoveThread)
            {
                if (this.m_lsThreads.Contains(thread))
                {
                    this.m_lsThreads.Remove(thread);
                }
            }

            // Input priority on the MDI parent's dispatcher moves the final close back to the UI
            // thread, which owns these elements.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            { ClosePanel(this); }));

            System.Threading.Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static entry point for the dispatched delegate; it always closes without updating
        /// settings.
        /// </summary>
        internal  static void ClosePanel(FlexPanel panel)
        {
            panel.ClosePanel(false);
        }

        /// <summary>
        /// Finishes a close on the UI thread. A panel with persistent layout is hidden,
        /// unregistered and removed from its parent sheet. Otherwise tab pages and regular panels
        /// are destroyed. Tab sheets and virtual sheets are destroyed only when their settings list
        /// fewer than two child IDs. The dock side is then laid out again and Event is set last.
        /// </summary>
        protected virtual void ClosePanel(bool bUpdateSettings)
        {   
            this.AnimationStep = 0;
            
            StopAllButtonAnimation();

            // Releasing threads here also sets Event early, so waiters may resume before the
            // layout below finishes.
            ReleaseAllThreads();

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                HidePanel();
                TallaTorDockingManager.RemovePanel(this, bUpdateSettings);

                //clear tabpage sheet
                if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    FlexPanelTabSheet panelsheet = TallaTorDockingManager.GetParentPanelTabSheet(this);

                    if (panelsheet != null)
                    {
                        panelsheet.RemovePage(this, bUpdateSettings);
                    }

                }
                else if (PageOfVirtualSheet)
                {
                    VirtualPanelSheet sheet = TallaTorDockingManager.GetParentVirtualPanelSheet(this);

                    if (sheet != null)
                    {
                        sheet.RemovePage(this,bUpdateSettings);
                    }

                }
        
            }
            else
            {
                if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE ||
                    this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_REGULAR)
                {
                    this.Destroy();                    
                }
                else if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABSHEET)
                {
                    // PanelSettings must be PSSettings for a tab sheet. Example: CIDs of length 1
                    // leaves one page, so the sheet is destroyed; with 2 or more IDs it stays.
                    PSSettings tabsettings = (PSSettings)this.PanelSettings;
                    if (tabsettings.CIDs.Length < 2)
                    {
                        this.Destroy();
                    }
                }
                else if (this.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_VIRTUALSHEET)
                {
                    VPSSettings vpssettings = (VPSSettings)this.PanelSettings;
                    if (vpssettings.CIDs.Length < 2)
                    {
                        this.Destroy();
                    }
                }

            }
            // Every panel on the closed panel's dock side is laid out again to fill the space it
            // leaves.
            TallaTorDockingManager.LayoutAllPanels(FlexDock);
           
            Event.Set(); 
        }        
    }
}
