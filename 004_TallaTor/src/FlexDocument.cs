/*
 * A WPF panel that acts as one document window inside a multiple-document area run by
 * TallaTorDockingManager. The constructor builds the caption, side and bottom panels, the border
 * objects, the close animation helper and the tooltip, and it hooks the load, resize and theme
 * events. ShowDocument loads settings and adds the document to the MDI parent. Close either tears
 * the document down at once, or starts an animation plus a worker thread that waits for it and
 * then posts CloseDocument back to the UI thread. Mouse moves are sorted into border, corner and
 * caption zones, which then drive moving and resizing. Several ManualResetEvents coordinate
 * waiting threads, and ReleaseAllThreads signals all of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace TallaTor
{
    public partial class FlexDocument : System.Windows.Controls.Panel
    {
        TallaTorDesigner m_Designer;
        private ContentChangedEventhandler m_ContentChangedHandler = null;

        /// <summary>
        /// Registered in the static constructor as "Content" of type UIElement, default null, with
        /// a change callback and a coerce callback.
        /// </summary>
        protected static readonly DependencyProperty ContentProperty;

        internal DocumentCaptionPanel m_CaptionPanel = null;
        internal DocumentLeftPanel m_LeftPanel = null;
        internal DocumentRightPanel m_RightPanel = null;
        internal DocumentBottomPanel m_BottomPanel = null;

        protected ImageSource m_Icon = null;
        
        /// <summary>
        /// Rebuilt by UpdateClipBounds as a rectangle of the document's Width by Height, with
        /// rounded corners when floating and square corners when docked or maximized.
        /// </summary>
        private System.Windows.Media.Geometry m_Geometry = null;
        protected string m_csTitle = "FlexDocument";

        internal FlexBorder m_Border = new FlexBorder();
        internal FlexBorder m_ClientAreaBorder = new FlexBorder();
        internal ShaderPanel m_ShaderPanel = new ShaderPanel();

        protected WindowState m_nDocumentState = WindowState.Normal;
        protected WindowState m_nPreviousDocumentState = WindowState.Normal;

        /// <summary>
        /// Starts at -1 and goes back to -1 in Reinitialize; HitTest(MouseEventArgs) sets it to one
        /// of the HitTestValues codes on each mouse move.
        /// </summary>
        protected int m_nHitResult = -1;
        private bool m_bCreatedByTallaTorSuite = false;

        private long m_nID = -1;
        private bool m_bClosing = false;
        private bool m_bDiscarded = false;

        protected CAPTION_BUTTONS_ID m_nLastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

        protected bool m_bIsFocused = false;

        /// <summary>
        /// A NaN point means "not captured"; Reinitialize puts these mouse and drag anchors back to
        /// the invalid state.
        /// </summary>
        protected Point m_ptLeftButtonDownCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
        protected Point m_ptLeftButtonDownDocumentPosAtMDIFrame = new Point(double.NaN, double.NaN);
        protected Point m_ptPreCursorPosAtMDIFrame = new Point(double.NaN, double.NaN);
        private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
        protected Size m_szLeftButtonDownDocumentSize = new Size(double.NaN, double.NaN);
        protected CAPTION_BUTTONS_ID m_nHitButtonIDWhenLeftButtonPressed = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
        protected bool m_bResizeMode = false;

        protected bool m_bFirstLayoutDone = false;
        protected bool m_bDoneFirstDocumentMove = false;
        protected bool m_bSettingsLoaded = false;
        private bool m_bNoAnimate = false;

        /// <summary>
        /// Stays true until ShowDocument clears it, and Reinitialize sets it again; ShowDocument
        /// treats a document that is not hidden and already has settings loaded as shown.
        /// </summary>
        protected bool m_bHidden = true;
        protected Point m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoord_FullView = new Point(double.NaN, double.NaN);
        protected Point m_ptDocumentLocation_UnDockedAtMDIDocumentAreaCoordRatio = new Point(double.NaN, double.NaN);
        // In MDIDocumentArea space, not in MDIDocumentsArea space
        protected Point m_ptPendingLocation = new System.Windows.Point(double.NaN, double.NaN);
        /// <summary>
        /// NaN in both dimensions means no size is pending.
        /// </summary>
        protected Size m_szPendingSize = new System.Windows.Size(double.NaN, double.NaN);

        protected FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
        /// <summary>
        /// Starts as UNDEFINED rather than NONE, so "no earlier docking recorded" can be told apart
        /// from "previously undocked"; Reinitialize restores this pair of values.
        /// </summary>
        protected FLEX_DOCKING_ALIGN m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;
        protected int m_nXOffset = 0;
        protected int m_nYOffset = 0;
        protected FLEX_DOCUMENTSTYLE m_nDocumentStyle = FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_REGULAR;
        internal List<FlexSplitter> m_lsLeftDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsRightDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsTopDividers = new List<FlexSplitter>();
        internal List<FlexSplitter> m_lsBottomDividers = new List<FlexSplitter>();

        protected DocSettings m_DocumentSettings = null;

        protected double m_dDockedWidthRatio = double.NaN;
        protected double m_dDockedHeightRatio = double.NaN;
        protected double m_dUndockedWidthRatio = double.NaN;
        protected double m_dUndockedHeightRatio = double.NaN;

        protected double m_dInitialDockedWidthRatio = double.NaN;
        protected double m_dInitialDockedHeightRatio = double.NaN;
        protected double m_dDockedWidth_FullView = double.NaN;
        protected double m_dUndockedWidth_FullView = double.NaN;
        protected double m_dUndockedHeight_FullView = double.NaN;

        protected double m_dClientWidth = double.NaN;
        protected double m_dClientHeight = double.NaN;

        private Point m_ptInitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);

        private double m_dCocercedWidth = double.NaN;
        private double m_dCocercedHeight = double.NaN;

        private double m_dTranslateEndAtMDIFrame = double.NaN;
        private double m_dTranslateStartAtMDIFrame = double.NaN;
        private double m_dTranslateAdjustOffset = double.NaN;

        private long m_nParentTabSheetID = -1;

        private int m_nHoverTimerInterval = 500;
        private int m_nChangeToolTipTimerInterval = 50;
        private DocumentTab m_Tab = null;
        private MinimizedDocumentBar m_MinimizedBar = null;
        private FlexToolTip m_ToolTip = null;

        private FlexDocument m_DragHitDoc = null;
        private System.Threading.Timer m_MouseHoverTimer = null;

        /// <summary>
        /// Signalled while idle. Close resets it just before it starts the close thread, and
        /// CloseDocument sets it again as its last step, so a thread waiting on it resumes only
        /// after teardown. ReleaseAllThreads also sets it.
        /// </summary>
        protected ManualResetEvent m_Event = new ManualResetEvent(true);
        /// <summary>
        /// Starts unsignalled. ReleaseAllThreads sets it, and CleanUp resets it just before calling
        /// ReleaseAllThreads.
        /// </summary>
        private ManualResetEvent m_FirstLayoutDoneEvent = new ManualResetEvent(false);
        private ManualResetEvent m_AddInsertPageEvent = new ManualResetEvent(true);
        /// <summary>
        /// Holds the worker threads started by Close. Each one removes itself under
        /// m_LockRemoveThread, and ReleaseAllThreads clears the list without joining the threads.
        /// </summary>
        protected List<Thread> m_lsThreads = new List<Thread>();
        protected object m_LockRemoveThread = new object();
        private Rect m_rectBounds = Rect.Empty;

        internal AnimatedDocument m_AnimateDoc = null;

        private bool m_bInsertIntoSheet = false;

        private bool m_bSizeChanged = false;

        private bool m_bTemporary = false;

        private bool m_bDragOnStack = false;

        private bool m_bDisposing = false;

        private bool m_bDuringMoving = false;

        private bool m_bDuringShowDocument = false;

        /// <summary>
        /// Starts signalled; ReleaseAllThreads sets it along with the other events.
        /// </summary>
        private ManualResetEvent m_ContentLoadedEvent = new ManualResetEvent(true);        

        public FlexDocument()
        {
            // A new document starts undocked.
            Initialize(FLEX_DOCKING_ALIGN.NONE);
        }

        protected virtual void Initialize(FLEX_DOCKING_ALIGN nStyle)
        {
            // A fresh ID comes from the global parameter counter only at run time, so in design
            // mode the ID keeps its default.
            if (!DesignMode)
            {
                this.ID = TallaTor.SystemManager.FlexParameters.GetNextPresentationContainerID();
            }

            this.Focusable = true;
            this.IsEnabled = true;
            // At run time the document stays hidden until it is shown; in the designer it is
            // visible at once.
            this.Visibility = DesignMode ? Visibility.Visible : Visibility.Hidden;

            // The animation helper and the tooltip are created only at run time, so any code that
            // uses them must allow for null in design mode.
            if (!DesignMode && m_AnimateDoc == null)
            {
                m_AnimateDoc = new AnimatedDocument(this);
            }

            if (!DesignMode && this.ToolTipControl == null)
            {
                this.ToolTipControl = new FlexToolTip();
                this.ToolTipControl.Arrow = true;
            }

            m_Border.Background = Brushes.Transparent;
            m_Border.BorderThickness = new Thickness(BorderThickness);
            m_ClientAreaBorder.Background = Brushes.Transparent;
            m_ClientAreaBorder.BorderThickness = new Thickness(ClientBorderThickness);

            // Every panel gets a back-reference to this document right after it is created.
            this.m_MinimizedBar = new MinimizedDocumentBar(this);

            this.m_CaptionPanel = new DocumentCaptionPanel();
            this.m_CaptionPanel.ParentDocument = this;
            this.m_LeftPanel = new DocumentLeftPanel();
            this.m_LeftPanel.ParentDocument = this;
            this.m_RightPanel = new DocumentRightPanel();
            this.m_RightPanel.ParentDocument = this;
            this.m_BottomPanel = new DocumentBottomPanel();
            this.m_BottomPanel.ParentDocument = this;

            this.FlexDock = nStyle;

            this.Loaded += new RoutedEventHandler(FlexDocument_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(FlexDocument_SizeChanged);
            
            // Every theme change makes the document refresh and redraw.
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }

        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            this.Refresh();
            this.InvalidateVisual();
        }

        protected void FlexDocument_Loaded(object sender, RoutedEventArgs e)
        {
            // Selection is pushed to the designer only in design mode and only when
            // DesignerUtility reports the .NET 4.5 check as true.
            if (!this.DesignMode || !TallaTor.DesignerUtility.IsDotNet45Version()) { return; }

            DesignerUtility.SelectItem(this);
        }

        /// <summary>
        /// Returns the document's state to its freshly constructed values so the instance can be
        /// shown again. Waiting threads are released first, so none stay blocked on events whose
        /// owner is being reset. m_bSizeChanged is set to true so the next layout treats the size
        /// as new. Menus and toolbars are cleared only when ResourcesManager says those layouts are
        /// imported. The tracked dividers are removed as the last step.
        /// </summary>
        internal virtual void Reinitialize()
        {
            ReleaseAllThreads();

            m_bSizeChanged = true;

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

            // A single invalidated point is shared by all four mouse anchors; Point is a value
            // type, so each assignment stores its own copy.
            Point ptInvalid = new Point();
            TallaTor.MathUtil.MyUtil.SetPointToInvalid(ref ptInvalid);

            LeftButtonDownCursorPosAtMDIFrame = ptInvalid;
            LeftButtonDownDocumentPosAtMDIFrame = ptInvalid;
            PreCursorPosAtMDIFrame = ptInvalid;
            m_ptPreviousMousePos = ptInvalid;

            LeftButtonDownDocumentSize = new Size(double.NaN, double.NaN);

            m_DocumentSettings = null;

            m_nFlexDock = FLEX_DOCKING_ALIGN.NONE;
            m_nPreviousFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED;

            m_nHitResult = -1;

            m_bDoneFirstDocumentMove = false;
            m_nParentTabSheetID = -1;
            m_bHidden = true;
            m_bFirstLayoutDone = false;
            m_bDisposing = false;

            m_bDiscarded = false;

            this.m_bSettingsLoaded = false;
            this.m_nDocumentState = WindowState.Normal;
            this.m_nPreviousDocumentState = WindowState.Normal;

            this.m_bClosing = false;
            this.Opacity = 1d;

            RemoveAllDividers();
        }

        /// <summary>
        /// Sets every coordination event, including the animation helper's event when that helper
        /// exists, so any thread blocked on one of them continues. It then forgets the tracked
        /// threads without waiting for them to end.
        /// </summary>
        internal virtual void ReleaseAllThreads()
        {
            Event.Set();
            FirstLayoutDoneEvent.Set();
            ContentLoadedEvent.Set();
            AddInsertPageEvent.Set();
            if (AnimateDoc != null)
            {
                AnimateDoc.Event.Set();
            }

            m_lsThreads.Clear();
        }

        public virtual void Close()
        {
            Close(true);
        }

        private bool m_bDraggingOutSheet = false;
        /// <summary>
        /// Closing runs in three stages. Tab page children go back to their sheet; the start and
        /// target rectangles for the close animation are worked out; then either CloseDocument runs
        /// synchronously or a worker thread finishes the job after the animation.
        /// </summary>
        internal virtual void Close(bool bUpdateSettings)
        {
            // Closing is set before any other work is done, so a second Close call during the
            // animation returns here. Design-mode documents are never closed.
            if (Closing || DesignMode == true)
            {
                return;
            }

            DataContext = null;
            Closing = true;

            StopAllButtonAnimation();

            // A tab page first hands its children back to the owning sheet, which is looked up by
            // ParentTabSheetID.
            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet sheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);
                if (sheet != null)
                {
                    sheet.ReturnMyChildren(this);
                }
            }

            // When animation is turned off, or when ShowDocument has marked this temporary
            // document as discarded, the teardown runs at once. In that path Event is never reset.
            if (NoAnimate || (Temporary && Discarded))
            {
                CloseDocument(bUpdateSettings);
                return;
            }

            // The animation starts from the document's bounds. A minimized document starts from
            // its bar in the status panel instead. A tab page starts from its sheet's bounds, and
            // the tab page check comes last, so it wins over the minimized check.
            Rect rectStart = BoundsAtMDIFrame;

            if (DocumentState == WindowState.Minimized)
            {
                rectStart = TallaTorDockingManager.MDIParent.StatusPanel.GetMinimizedBarBoundsAtMDIFrame(MinimizedBar);
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet sheet = (FlexDocumentTabSheet)TallaTorDockingManager.GetDocumentByID(ParentTabSheetID);

                if (sheet != null)
                {
                    rectStart = sheet.BoundsAtMDIFrame;
                }
            }

            MDICaptionButton button = TallaTorDockingManager.MDIParent.SystemButton;
            Rect rectButtonBounds = button.BoundsAtMDIFrame;

            // The animation target is a rectangle of the minimum document size, placed at the
            // system button's top-left corner with each coordinate clamped to zero or more. An
            // empty button gives (0,0); a button at (-5, 10) gives (0, 10).
            Rect rectAvailable = new Rect(rectButtonBounds.IsEmpty ? 0d : Math.Max(0d, rectButtonBounds.Left),
                rectButtonBounds.IsEmpty ? 0d : Math.Max(0d, rectButtonBounds.Top),
                (double)SystemManager.FlexParameters.MinimumDocumentWidth,
                (double)SystemManager.FlexParameters.MinimumDocumentHeight);

            // The animation and the full-view scroll fix-ups only run once the MDI parent's window
            // source is initialised and the animation helper exists. Otherwise the document only
            // has its Event reset and a close thread started.
            if (m_AnimateDoc != null && TallaTorDockingManager.MDIParent.SourceInitialized)
            {
                if (TallaTorDockingManager.VisualDocument != null)
                {
                    TallaTorDockingManager.VisualDocument.HideImmediately();
                }

                // Only docked documents have neighbours that need to move. lsDocIDsBehind lists
                // the IDs that follow this one in the saved document order, and lsDocIDsMoveLeft
                // lists the undocked documents to the right of the target's left edge. Both lists
                // are null when the document is undocked.
                List<long> lsDocIDsBehind = IsDocked() ? TallaTorUtil.GetAllIDsRightAfter(ID, TallaTorDockingManager.MDIParent.Settings.DocOrderInIDs) : null;
                List<long> lsDocIDsMoveLeft = IsDocked() ? TallaTorDockingManager.GetAllUndockedDocIDsAtTheRightOf(rectAvailable.Left) : null;
                m_AnimateDoc.Animated(lsDocIDsBehind, lsDocIDsMoveLeft, rectStart, rectAvailable, true);

                // In full view, docked documents sit side by side in a scrollable strip. Closing a
                // document removes its width plus 3 units of border, so the scroll position and
                // the documents behind it must be shifted.
                if (TallaTorDockingManager.Settings.FullView && IsDocked() && DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    double dScrollOffset = -TallaTorDockingManager.MDIParent.MDIFrame.MDIClientAreaPos;
                    double dClientAreaWidth = TallaTorDockingManager.MDIParent.MDIClientArea.CaculatWidth_FullView();
                    double dClientWidth = TallaTorDockingManager.MDIParent.MDIFrame.Width;
                    double dScrollOffsetAdjust = 0;
                    // The scroll offset may not go past the new maximum, which is the client area
                    // width minus the frame width. Example: area 2000, frame 800, offset 1300
                    // gives a maximum of 1200, so the client area is translated back by 100.
                    if (dScrollOffset > dClientAreaWidth - dClientWidth)
                    {
                        dScrollOffsetAdjust = dScrollOffset - (dClientAreaWidth - dClientWidth);
                        TallaTorDockingManager.MDIParent.MDIClientArea.Translate(-dScrollOffsetAdjust);
                    }
                    
                    // Example: a width of 300 becomes 303 with border. With 200 of remaining
                    // scroll extent, dScrollTo is -103, so the following documents have their
                    // translation adjusted by -103 before they slide left.
                    double dDocWidthPlusBorder = rectStart.Width + 3d;
                    double dScrollTo = TallaTorDockingManager.MDIParent.RemainingScrollExtent - dDocWidthPlusBorder;
                    if (dScrollTo < 0)
                    {
                        // Leave blank sapce
                        TallaTorDockingManager.AdjustTranslation(lsDocIDsBehind, dScrollTo);
                    }

                    TranslateBehindDocumentsToLeft(lsDocIDsBehind, dDocWidthPlusBorder);
                    TallaTorDockingManager.MDIParent.MDIDocumentsArea.TranslateWidth();
                }

                MakeInvisible();
            }

            // Reset before the thread starts, so anyone waiting on Event blocks until
            // CloseDocument sets it again.
            Event.Reset();

            Thread thread = new Thread(new ThreadStart(CloseThreadProc));
            m_lsThreads.Add(thread);
            thread.Start();
        }
        /// <summary>
        /// Runs on the worker thread started by Close. It first removes itself from m_lsThreads
        /// under the lock. When the animation helper is attached to a parent, it blocks until that
        /// helper's event is set, then posts the final teardown to the UI thread.
        /// </summary>
        internal void CloseThreadProc()
        {
            System.Threading.Thread.BeginCriticalRegion();

            Thread thread = System.Threading.Thread.CurrentThread;
            bool lockTaken = false;
            try
            {
                // The lockTaken form of Monitor.Enter means Exit is called only if the lock was
                // actually acquired, even when Enter itself throws.
                Monitor.Enter(m_LockRemoveThread, ref lockTaken);
                if (m_lsThreads.Contains(thread))
                {
                    m_lsThreads.Remove(thread);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_LockRemoveThread);
                }
            }

            if (m_AnimateDoc != null && m_AnimateDoc.Parent != null)
            {
                // WaitAll over a one-element array simply waits for that one event.
                System.Threading.WaitHandle.WaitAll(new ManualResetEvent[] { m_AnimateDoc.Event });
            }

            // CloseDocument touches WPF objects, so it is marshalled to the MDI parent's
            // dispatcher at Input priority. The static overload always passes true for
            // bUpdateSettings.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => CloseDocument(this)));

            System.Threading.Thread.EndCriticalRegion();
        }
        internal static void CloseDocument(FlexDocument doc)
        {
            doc.CloseDocument(true);
        }
        /// <summary>
        /// The final teardown, run on the UI thread. It releases waiters, removes the document from
        /// the manager, the minimized list and the MDI parent, then saves or discards its settings,
        /// cleans up, re-lays out docked documents and finally signals Event.
        /// </summary>
        internal virtual void CloseDocument(bool bUpdateSettings)
        {
            StopAllButtonAnimation();
            ReleaseAllThreads();

            // Docking state is captured before the document leaves the manager. It then decides
            // whether the remaining documents need a new layout.
            bool bDocked = IsDocked();

            TallaTorDockingManager.RemoveDocument(this, false);
            TallaTorDockingManager.RemoveMinimizedDocument(this);

            TallaTorDockingManager.MDIParent.RemoveChild(this);

            // Persistent layouts keep the document's settings, which are saved unless the document
            // is temporary. Non-persistent ones drop their stored settings, and tab pages also
            // drop their page ID from the sheet history.
            if (ResourcesManager.IsObjectLayoutPersistent(ID))
            {
                if (!Temporary)
                {
                    SaveSettings(false);
                }
            }
            else
            {
                if (m_DocumentSettings != null)
                {
                    TallaTorDockingManager.RemoveDocumentSettingsByID(m_DocumentSettings.ID);
                }

                if (this.DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    TallaTorDockingManager.RemoveHistoricalDocSheetPageID(-1, ID);
                }
            }

            CleanUp();

            if (bDocked)
            {
                TallaTorDockingManager.LayoutAllDocuments();
            }

            // The MDI title is refreshed only when a non-minimized document closes.
            if (DocumentState != WindowState.Minimized)
            {
                TallaTorDockingManager.MDIParent.UpdateTitle();
            }

            // Set last, so any thread waiting on Event sees the document fully closed.
            Event.Set();
        }

        /// <summary>
        /// Undoes per-instance links: it clears the caption hit, drops the tooltip, removes a tab
        /// page from its parent sheet and removes all dividers. It does nothing in design mode.
        /// </summary>
        protected virtual void CleanUp()
        {
            if (DesignMode)
            {
                return;
            }

            FirstLayoutDoneEvent.Reset();
            ReleaseAllThreads();

            LastHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            if (this.m_ToolTip != null)
            {
                this.m_ToolTip = null;
            }

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
            {
                FlexDocumentTabSheet sheet = TallaTorDockingManager.GetParentDocumentTabSheet(this);
                if (sheet != null)
                {
                    sheet.RemovePage(this);
                }
            }

            RemoveAllDividers();
        }

        /// <summary>
        /// Records the new size as the docked or undocked size, but only for a non-tab-page
        /// document in Normal state, with no control forced active and no close in progress. This
        /// keeps maximize, minimize and close from overwriting the remembered size. Clip, dividers
        /// and the documents area are updated for every size change unless the MDI parent is
        /// fitting to the screen.
        /// </summary>
        protected virtual void FlexDocument_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (DesignMode || TallaTorDockingManager.MDIParent.FitIntoScreen)
            {
                return;
            }

            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE &&
                this.DocumentState == WindowState.Normal &&
                TallaTorDockingManager.ForcedActiveControl == null &&
                !Closing)
            {
                if (IsDocked())
                {
                    DockedWidth = Width;
                    DockedHeight = Height;
                }
                else
                {
                    UndockedWidth = Width;
                    UndockedHeight = Height;
                }
            }

            UpdateClipBounds();

            UpdateDividers();
            TallaTorDockingManager.MDIParent.MDIDocumentsArea.UpdateMDIDocumentArea();
        }

        /// <summary>
        /// Overrides the default style key, makes the control focusable by default, and attaches
        /// change and coerce callbacks to Width and Height, so every size assignment passes through
        /// this class.
        /// </summary>
        static FlexDocument()
        {   
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexDocument), new FrameworkPropertyMetadata(typeof(FlexDocument)));           
            FocusableProperty.OverrideMetadata(typeof(FlexDocument), new UIPropertyMetadata(true));
            WidthProperty.OverrideMetadata(typeof(FlexDocument), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent), CoerceWidth));
            HeightProperty.OverrideMetadata(typeof(FlexDocument), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent), CoerceHeight));
            ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(FlexDocument), new PropertyMetadata(null, ContentChangedEvent, CoerceContent));
        }

        /// <summary>
        /// Skipped while the close or move animation runs and while either dimension is NaN or
        /// infinite, because a RectangleGeometry cannot be built from such a size. Minimized
        /// documents are made invisible. Docked or maximized documents get square corners, and
        /// floating ones use Corner as the corner radius.
        /// </summary>
        private void UpdateClipBounds()
        {
            if ((m_AnimateDoc != null && m_AnimateDoc.IsAnimating) ||
                double.IsNaN(Width) || double.IsNaN(Height) || double.IsInfinity(Width) || double.IsInfinity(Height))
            {
                return;
            }

            UpdateShaderPanel();
            m_Geometry = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Size(Width, Height)), Corner, Corner);

            if (DocumentState == WindowState.Minimized)
            {
                MakeInvisible();
            }
            else if (IsDocked() || DocumentState == WindowState.Maximized)
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;

                m_Geometry = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Size(Width, Height)), 0d, 0d);
            }
            else
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;

                m_Geometry = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(new System.Windows.Size(Width, Height)), Corner, Corner);
            }

            m_Border.BorderThickness = new Thickness(BorderThickness);
            m_Border.CornerRadius = new CornerRadius(Corner);
        }

        /// <summary>
        /// Returns false when the document is already shown with settings loaded, or when Load
        /// fails. It returns true when a show is already in progress for a non-tab-sheet document,
        /// or when the show finishes. A tab sheet returns right after being added to the MDI
        /// parent, with SettingsLoaded not set and DuringShowDocument still true.
        /// </summary>
        public virtual bool ShowDocument()
        {
            FlexDocument doc = TallaTorDockingManager.GetDocumentByID(ID);
            // If the manager already holds a different document with the same ID and that one is
            // temporary, it is marked discarded, so its Close later skips the animation.
            if (doc != null && !ReferenceEquals(doc, this))
            {
                if (doc.Temporary)
                {
                    doc.Temporary = true;
                    doc.Discarded = true;
                }
            }

            if (!Hidden && SettingsLoaded)
            {
                return false;
            }

            if (DuringShowDocument && 
                DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                return true;
            }

            // Hidden and DuringShowDocument are set before Load, so a call made again during
            // loading returns true early instead of loading twice.
            Hidden = false;
            DuringShowDocument = true;

            if (!Load(true))
            {
                DuringShowDocument = false;
                return false;
            }

            SetDefaultLocationAndSize();

            TallaTorDockingManager.MDIParent.AddChild(this);

            if (DocumentStyle == FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                return true;
            }

            SettingsLoaded = true;

            if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABSHEET)
            {
                DoFirstLayoutInit();
            }

            DuringShowDocument = false;
            return true;
        }

        /// <summary>
        /// Both the point and the bounds are in MDI frame coordinates. A detached document or one
        /// with empty bounds never hits.
        /// </summary>
        public virtual bool HitTest(System.Windows.Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
            {
                return false;
            }

            Rect rectBounds = BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
            {
                return false;
            }

            return rectBounds.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }

            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        /// <summary>
        /// Sorts the cursor position into the resize zones along the edges, the corner squares and
        /// the caption, in that order, and sets HitResult and the cursor. A resize cursor is shown
        /// only when DoesAllowResize allows it. Nothing is changed while the document is minimized
        /// or detached, or while a move, a resize or a left-button press is in progress.
        /// </summary>
        protected virtual void HitTest(System.Windows.Input.MouseEventArgs e)
        {
            if (this.Parent == null || DocumentState == WindowState.Minimized)
            {
                return;
            }
            if (TallaTorDockingManager.MovingControl || TallaTorDockingManager.ResizingControl || this.LeftButtonDown )
            {
                return;
            }

            double dBorderThickness = BorderThickness;

            // Falls back to HTNOWHERE when the pointer is in none of the zones.
            HitResult = HitTestValues.HTNOWHERE;

            Point ptHit = e.GetPosition(this);

            // The edge strips are one border thick and start two border widths in from the
            // corners, leaving the corner squares to the checks below. Example: with border 4,
            // width 200 and height 100, the left strip covers x 0 to 4 and y 8 to 92, and the
            // top-left square covers 0 to 8 on both axes.
            Rect rectLeft = new Rect(0d, dBorderThickness * 2d, dBorderThickness, Height - 4 * dBorderThickness);
            if (rectLeft.Contains(ptHit))
            {
                HitResult = HitTestValues.HTLEFT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                } 
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                
                return;
            }

            Rect rectRight = new Rect(Width - dBorderThickness, dBorderThickness * 2d, dBorderThickness, Height - 4 * dBorderThickness);
            if (rectRight.Contains(ptHit))
            {
                HitResult = HitTestValues.HTRIGHT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeWE;
                }
                return;
            }

            Rect rectTop = new Rect(dBorderThickness * 2d, 0d, Width - 4 * dBorderThickness, dBorderThickness);
            if (rectTop.Contains(ptHit))
            {
                HitResult = HitTestValues.HTTOP;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
                return;
            }

            Rect rectBottom = new Rect(dBorderThickness * 2d, Height - dBorderThickness, Width - 4 * dBorderThickness, dBorderThickness);
            if (rectBottom.Contains(ptHit))
            {
                HitResult = HitTestValues.HTBOTTOM;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNS;
                }
                return;
            }

            Rect rectLeftTop = new Rect(0d, 0d, dBorderThickness * 2d, dBorderThickness * 2d);
            if (rectLeftTop.Contains(ptHit))
            {
                HitResult = HitTestValues.HTTOPLEFT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }
                return;
            }

            Rect rectRight_Top = new Rect(Width - dBorderThickness * 2d, 0d, dBorderThickness * 2d, dBorderThickness * 2d);
            if (rectRight_Top.Contains(ptHit))
            {
                HitResult = HitTestValues.HTTOPRIGHT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                }
                return;
            }

            Rect rectLeftBottom = new Rect(0d, Height - dBorderThickness * 2d, dBorderThickness * 2d, dBorderThickness * 2d);
            if (rectLeftBottom.Contains(ptHit))
            {
                HitResult = HitTestValues.HTBOTTOMLEFT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNESW;
                }
                return;
            }

            Rect rectRight_Bottom = new Rect(Width - dBorderThickness * 2d, Height - dBorderThickness * 2d, dBorderThickness * 2d, dBorderThickness * 2d);
            if (rectRight_Bottom.Contains(ptHit))
            {
                HitResult = HitTestValues.HTBOTTOMRIGHT;
                if (!DoesAllowResize())
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                }
                return;
            }

            // The caption test uses the global mouse position in MDI frame coordinates rather than
            // e.GetPosition(this). A caption hit with no button under the pointer shows the move
            // cursor, but only in Normal state.
            CAPTION_BUTTONS_ID idButton = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            if (m_CaptionPanel.HitTest(ptMousePosAtMDIFrame, ref idButton))
            {
                LastHitButtonID = idButton;
                if (LastHitButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE && DocumentState == WindowState.Normal)
                {
                    this.Cursor = System.Windows.Input.Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }

                HitResult = HitTestValues.HTCAPTION;
                return;
            }

            // Outside the caption, LastHitButtonID takes whatever value the caption panel left in
            // idButton, which starts as CAPTION_BUTTON_NONE.
            LastHitButtonID = idButton;
            
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Each move first re-classifies the pointer. A caption hit may move the document if
        /// CanMove allows it. Otherwise, while a resize is active, the document is resized only
        /// while the left button is down.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (DesignMode || e.Handled)
            {
                base.OnMouseMove(e);
                return;
            }

            HitTest(e);

            if (this.HitResult == HitTestValues.HTCAPTION)
            {
                if (CanMove(e))
                {
                    MovingDocument(e);
                }
            }
            else if (TallaTorDockingManager.ResizingControl || ResizeMode)
            {
                if (this.LeftButtonDown)
                {
                    ResizingDocument(e);
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Only documents hosted directly in an MDIDocumentsArea react; all others return without
        /// calling the base handler. The hover timer is destroyed, the pressed caption button is
        /// redrawn, and the pressed button is recorded. Unless the press lands on a tab, the
        /// starting drag data is saved, and resize mode turns on when DoesAllowResize allows it,
        /// which also captures the mouse and takes focus.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.Parent == null || !(this.Parent is MDIDocumentsArea))
            {
                return;
            }

            DestroyMouseHoverTimer();

            if (!TallaTorDockingManager.MovingControl && !TallaTorDockingManager.ResizingControl && LastHitButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE)
            {
                // The button is redrawn only when no move or resize is under way, so a press
                // during a drag does not change a button's look.
                m_CaptionPanel.InvalidateCaptionButton(LastHitButtonID);
            }

            HitButtonIDWhenLeftButtonPressed = LastHitButtonID;

            if (!m_CaptionPanel.HitOnTab(e))
            {
                SaveStartInformation();

                ResizeMode = DoesAllowResize();
                if (ResizeMode == true)
                {
                    this.CaptureMouse();
                    TallaTorUtil.SetFocus(this);
                }
            }

            base.OnMouseLeftButtonDown(e);
        }
    }
}
