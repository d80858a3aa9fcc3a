/*
 * Builds and lays out the top band of an MDI frame. That band holds a caption text panel and a
 * search box, large window caption buttons, and small buttons for a maximized child document. It
 * can also hold a main menu or ribbon menu with its ribbon panels, stacked virtual tool strips,
 * and rows of auto-hidden bars. The constructor creates every caption button, and OnInitialized
 * creates the text panel and search box and wires the button handlers, so both must run before any
 * measure or arrange pass. MeasureOverride sizes each child, ArrangeOverride stacks them from the
 * top and packs auto-hidden bars upward from the bottom, and ReorderZIndex fixes their stacking.
 * OnRender paints the background and a gradient outline around the system-button and search-box
 * area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Annotations;
using System.Windows.Documents;

namespace TallaTor
{
    /// <summary>
    /// The caption panel of the MDI frame
    /// </summary>
    internal class MDICaptionPanel : SidePanel
    {
        /// <summary>
        /// Backing field for the protected Geometry property.
        /// </summary>
        private Geometry m_Geometry;
        /// <summary>
        /// Created and added in OnInitialized. MeasureOverride gives it the full panel width and
        /// the height from GetTextPanelHeight. That height then serves as the top of the stacked
        /// menus and tool strips in ArrangeOverride, and as the fallback bottom of the outline in
        /// GetSystemButtonsAreaCurvePath.
        /// </summary>
        private MDICaptionTextPanel m_TextPanel;
        /// <summary>
        /// Backing field for MainMenu; the setter keeps it in Children whenever it is not hosted
        /// elsewhere.
        /// </summary>
        private FlexMenu m_MainMenu;
        /// <summary>
        /// Backing field for MainRibbonMenu; its visible sub panel also affects the outline bottom
        /// and the measured height.
        /// </summary>
        private FlexRibbonMenu m_MainRibbonMenu;
        /// <summary>
        /// Created once in OnInitialized. MeasureOverride and ArrangeOverride use it without a null
        /// check, so layout relies on initialization having already happened.
        /// </summary>
        private FlexToolBarTextBox m_SearchBox;
        /// <summary>
        /// Holds every caption button, whether or not it is currently a child. CreateCaptionButtons
        /// adds at most one per CAPTION_BUTTONS_ID, so GetCaptionButton can find a button even
        /// while it is detached. The layout code uses each button's Parent to decide whether it is
        /// shown.
        /// </summary>
        private List<MDICaptionButton> m_lsMDICaptionButtons = new List<MDICaptionButton>();
        /// <summary>
        /// Constructor
        /// </summary>
        public MDICaptionPanel()
        {
            // Lets the panel take keyboard focus; the static constructor also makes true the
            // default for the type.
            Focusable = true;
            IsEnabled = true;

            // Tells the docking code to treat this side panel as docked to the top edge.
            FlexDock = FLEX_DOCKING_ALIGN.TOP;

            // Runs before OnInitialized, which looks up the MDI buttons by ID to attach click
            // handlers; buttons created later would get no handlers.
            CreateCaptionButtons();
        }

        /// <summary>
        /// Form WPF 4.0, can set the default style applied to the element through the StaticResource syntax
        /// </summary>
        static MDICaptionPanel()
        {
            // Makes WPF look up the default style keyed by this exact type instead of the base
            // SidePanel style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDICaptionPanel), new FrameworkPropertyMetadata(typeof(MDICaptionPanel)));
            // Sets the default focusable value for every instance, matching the Focusable
            // assignment in the instance constructor.
            UIElement.FocusableProperty.OverrideMetadata(typeof(MDICaptionPanel), new UIPropertyMetadata(true));
        }

        /// <summary>
        /// Builds the children that layout depends on: the text panel, the search box and the
        /// caption button wiring. MeasureOverride dereferences m_TextPanel and m_SearchBox, so they
        /// must exist before the first measure pass.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // Added first; ReorderZIndex later gives it the lowest z-index, so every other child
            // draws above it.
            m_TextPanel = new MDICaptionTextPanel();
            Children.Add(m_TextPanel);

            // Creates the search box only when none exists, so it is never added to Children
            // twice.
            if (m_SearchBox == null)
            {
                // Loads a shared ID dictionary from the assembly's resources to find the item ID
                // for the search box.
                ResourceDictionary dic = new ResourceDictionary();
                dic.Source = new Uri("pack://application:,,,/TallaTor;component/IDsDefinition/ToolItemsIDDefinition.xaml", UriKind.RelativeOrAbsolute);
                // The cast needs the entry to be a boxed long. A missing key returns null, and
                // unboxing null throws.
                long nITDID = (long)dic["SEARCHBOX_ID"];
                m_SearchBox = new FlexToolBarTextBox();

                // Marks the box as a built-in item and shows it image-only, with any text placed
                // before the icon.
                m_SearchBox.CreatedByTallaTorSuite = true;
                m_SearchBox.ID = nITDID;
                m_SearchBox.Appearence = ToolBarItemDisplayStyle.Image;
                m_SearchBox.Relation = TextImageRelation.TextBeforeImage;
                Uri imageUri = TallaTorUtil.GetSearchIcon();
                m_SearchBox.Icon = BitmapFrame.Create(imageUri);
                // Pressing Return in the box runs SearchBox_HitReturn, which opens the frame's
                // search panel.
                m_SearchBox.HitReturn += SearchBox_HitReturn;
                // Initial text of the box; whether it stays visible in image-only mode depends on
                // FlexToolBarTextBox.
                m_SearchBox.Text = "Search";
                Children.Add(m_SearchBox);
            }

            // Places the system button in Children when settings allow it; it stays detached in
            // full view or while settings are not yet loaded.
            UpdateCaptionButtons();

            // The MDI minimize, restore and close buttons are only wired here, not added as
            // children. UpdateMDIButtons attaches them while a document is maximized.
            MDICaptionButton minMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (minMDIButton != null)
            {
                minMDIButton.ClickEvent += MIN_MDIButton_Click;
            }

            MDICaptionButton RestoreMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (RestoreMDIButton != null)
            {
                RestoreMDIButton.ClickEvent += RESTORE_MDIButton_Click;
            }

            MDICaptionButton closeMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (closeMDIButton != null)
            {
                closeMDIButton.ClickEvent += CLOSE_MDIButton_Click;
            }

            // Called last, so handlers of the Initialized event find the text panel, search box
            // and button wiring already in place.
            base.OnInitialized(e);
        }

        /// <summary>
        /// Starts a search from the search box when Return is pressed, as long as the box holds
        /// non-blank text.
        /// </summary>
        protected void SearchBox_HitReturn(object sender, System.EventArgs e)
        {
            // Null content or a missing box means there is nothing to search.
            if (m_SearchBox == null || m_SearchBox.Content == null)
            {
                return;
            }

            // Trimming only serves the blank check. For example, "   " becomes an empty string and
            // returns, while "  abc " passes.
            string srTest = m_SearchBox.Content;
            srTest = srTest.Trim();
            if (srTest.Length == 0)
            {
                return;
            }
            // The untrimmed Content is passed on, so "  abc " reaches ShowSearchPanel with its
            // surrounding spaces.
            TallaTorDockingManager.MDIParent.ShowSearchPanel(m_SearchBox.Content);
        }

        /// <summary>
        /// Paints this panel's own background below the caption text band and strokes the outline
        /// from GetSystemButtonsAreaCurvePath. Child elements draw themselves.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn in design mode or without an MDI parent, because the outline
            // colours read MDIParent.ActiveApp.
            if (DesignMode || TallaTorDockingManager.MDIParent == null)
            {
                return;
            }
            // May return Geometry.Empty when the system button, search box or a bottom edge is not
            // available yet.
            Geometry ContainerGeometry = GetSystemButtonsAreaCurvePath();
            double dHeight = GetTextPanelHeight();
            // Covers the band from the bottom of the caption text area to the panel bottom. For
            // example, Width 800, Height 150 and a text height of 60 give Rect(0, 60, 800, 90).
            RectangleGeometry rcGeometry = new RectangleGeometry(new Rect(0.0, dHeight, Width, Height - dHeight));

            // Exclude removes the outlined system-button area from that band, so the background
            // brush does not paint over it. With an empty outline the whole band is filled.
            CombinedGeometry cbMaxClientClip = new CombinedGeometry(GeometryCombineMode.Exclude, rcGeometry, ContainerGeometry);
            drawingContext.DrawGeometry(Background, null, cbMaxClientClip);

            // The gradient outline is drawn only when a real path was built.
            if (ContainerGeometry.IsEmpty() == false)
            {
                // Runs from Gold at the top through LightGoldenrodYellow in the middle to
                // Goldenrod at the bottom while the application is active. Otherwise the ends turn
                // DarkGray and the middle stays LightGoldenrodYellow.
                Color EndColor = TallaTorDockingManager.MDIParent.ActiveApp ? Colors.Goldenrod : Colors.DarkGray;
                Color StartColor = TallaTorDockingManager.MDIParent.ActiveApp ? Colors.Gold : Colors.DarkGray;
                Color MidColor = Colors.LightGoldenrodYellow;

                // StartPoint and EndPoint in relative units make the gradient vertical across the
                // outline's bounding box.
                LinearGradientBrush brushPen = new LinearGradientBrush();
                brushPen.StartPoint = new Point(0.5, 0.0);
                brushPen.EndPoint = new Point(0.5, 1.0);
                brushPen.GradientStops.Add(new GradientStop(StartColor, 0.0));
                brushPen.GradientStops.Add(new GradientStop(MidColor, 0.5));
                brushPen.GradientStops.Add(new GradientStop(EndColor, 1.0));
                // A Transparent fill leaves the interior unchanged on screen, and unlike a null
                // brush it is hit-testable in WPF.
                SolidColorBrush brushBack = new SolidColorBrush(Colors.Transparent);
                // The pen width equals SystemButtonsAreaCurvePathThickness, the same amount
                // GetTextPanelHeight adds when a menu is present.
                Pen pen = new Pen(brushPen, SystemButtonsAreaCurvePathThickness);
                drawingContext.DrawGeometry(brushBack, pen, ContainerGeometry);
            }
        }

        /// <summary>
        /// Width of the SystemButtonsAreaCurvePath
        /// </summary>
        internal double SystemButtonsAreaCurvePathThickness
        {
            get
            {
                // A constant 3.0, used both as the outline pen width and as extra height in
                // GetTextPanelHeight, so those two must stay in step.
                return 3.0;
            }
        }

        /// <returns>Geometry -- the path</returns>
        public Geometry GetSystemButtonsAreaCurvePath()
        {
            // Builds the closed rounded outline around the system button and the search box, used
            // by OnRender to clip and stroke. The system button must be a child of this panel and
            // have arranged bounds.
            MDICaptionButton systemButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
            if (systemButton == null || systemButton.Parent != this)
            {
                return Geometry.Empty;
            }
            // Bounds come from the previous arrange pass, so on the first render they can still be
            // empty and no outline is drawn.
            Rect systemButtonBound = systemButton.Bounds;
            if (systemButtonBound.IsEmpty)
            {
                return Geometry.Empty;
            }

            // The outline's top-right corner follows the search box, so without its bounds no path
            // can be built.
            if (m_SearchBox == null)
            {
                return Geometry.Empty;
            }
            Rect searchboxBound = m_SearchBox.Bounds;
            if (searchboxBound.IsEmpty)
            {
                return Geometry.Empty;
            }

            // NaN marks that no bottom edge has been found yet; it stays NaN if the chosen element
            // has empty bounds.
            double dPathBottom = double.NaN;
            // The bottom edge is chosen in priority order: a pinned ribbon menu with a visible sub
            // panel, then a main menu outside the previewer, then a ribbon menu outside the
            // previewer, and otherwise the text panel height. Each choice is reduced by the corner
            // radius r. The first branch uses the ribbon menu's own bounds, not its sub panel's.
            if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && MainRibbonMenu.Pinned && MainRibbonMenu.VisibleSubPanel != null)
            {
                Rect rcRibbonMenuBound = MainRibbonMenu.Bounds;
                if (!rcRibbonMenuBound.IsEmpty)
                {
                    dPathBottom = rcRibbonMenuBound.Bottom - SystemInformation.ButtonCornerRadius;
                }
            }
            else if (MainMenu != null && MainMenu.Parent != null && MainMenu.InsideContainerPreviewer == false)
            {
                Rect rcMenuBound = MainMenu.Bounds;
                if (!rcMenuBound.IsEmpty)
                {
                    dPathBottom = rcMenuBound.Bottom - SystemInformation.ButtonCornerRadius;
                }
            }
            else if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && MainRibbonMenu.InsideContainerPreviewer == false)
            {
                Rect rcRibbonMenuBound = MainRibbonMenu.Bounds;
                if (!rcRibbonMenuBound.IsEmpty)
                {
                    dPathBottom = rcRibbonMenuBound.Bottom - SystemInformation.ButtonCornerRadius;
                }
            }
            else
            {
                // Fallback when no menu qualifies; m_TextPanel must exist, which OnInitialized
                // ensures.
                dPathBottom = m_TextPanel.Height - SystemInformation.ButtonCornerRadius;
            }
            if (double.IsNaN(dPathBottom))
            {
                return Geometry.Empty;
            }
            // The path runs clockwise from the top edge near the search box. Example with r = 4,
            // search box Right 200 and Bottom 30, system button Right 51, and dPathBottom 80:
            // start (196,1), arc to (200,5), line to (200,26), arc to (196,30), line to (55,30),
            // inner arc to (51,34), line to (51,76), arc to (47,80), line to (4,80), arc to
            // (1,76), line to (1,5), arc to (5,1), and back to (196,1).
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = new Point(searchboxBound.Right - SystemInformation.ButtonCornerRadius, 1);
            PathSegmentCollection psCollection = new PathSegmentCollection();

            // add the first arc
            ArcSegment arcSegment = new ArcSegment();
            // Width and height of every arc are both r, so each is a quarter circle and the 90°
            // RotationAngle has no visible effect.
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(searchboxBound.Right, SystemInformation.ButtonCornerRadius + 1);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // add line
            LineSegment lnSegementRight = new LineSegment();
            lnSegementRight.Point = new Point(searchboxBound.Right, searchboxBound.Bottom - SystemInformation.ButtonCornerRadius);
            psCollection.Add(lnSegementRight);

            // add the second arc
            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(searchboxBound.Right - SystemInformation.ButtonCornerRadius, searchboxBound.Bottom);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // add line
            lnSegementRight = new LineSegment();
            lnSegementRight.Point = new Point(systemButtonBound.Right + SystemInformation.ButtonCornerRadius, searchboxBound.Bottom);
            psCollection.Add(lnSegementRight);

            // add the third arc
            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            // Counterclockwise because this is the inside corner where the search box's bottom
            // edge turns down along the system button's right edge.
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            arcSegment.Point = new Point(systemButtonBound.Right, searchboxBound.Bottom + SystemInformation.ButtonCornerRadius);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // add line
            lnSegementRight = new LineSegment();
            // The right side of the system-button column runs down to r above the chosen bottom
            // edge.
            lnSegementRight.Point = new Point(systemButtonBound.Right, dPathBottom - SystemInformation.ButtonCornerRadius);
            psCollection.Add(lnSegementRight);

            // add the fourth arc
            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(systemButtonBound.Right - SystemInformation.ButtonCornerRadius, dPathBottom);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // add line
            LineSegment lnSegementLeft = new LineSegment();
            // The bottom edge runs left to x = r, leaving room for the lower-left corner arc
            // ending at x = 1.
            lnSegementLeft.Point = new Point(SystemInformation.ButtonCornerRadius, dPathBottom);
            psCollection.Add(lnSegementLeft);

            // add the fifth arc
            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(1, dPathBottom - SystemInformation.ButtonCornerRadius);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // add line
            lnSegementLeft = new LineSegment();
            // The left edge sits at x = 1, one unit in from the panel edge, as does the top edge
            // at y = 1.
            lnSegementLeft.Point = new Point(1, SystemInformation.ButtonCornerRadius + 1);
            psCollection.Add(lnSegementLeft);

            // add the sixth arc, close the path figure
            arcSegment = new ArcSegment();
            arcSegment.IsLargeArc = false;
            arcSegment.SweepDirection = SweepDirection.Clockwise;
            arcSegment.Point = new Point(SystemInformation.ButtonCornerRadius + 1, 1);
            arcSegment.Size = new Size(SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
            arcSegment.RotationAngle = 90.00;
            psCollection.Add(arcSegment);

            // The final line returns to StartPoint. The figure is not flagged IsClosed; the path
            // only ends where it began.
            lnSegementLeft = new LineSegment();
            lnSegementLeft.Point = new Point(searchboxBound.Right - SystemInformation.ButtonCornerRadius, 1);
            psCollection.Add(lnSegementLeft);

            pathFigure.Segments = psCollection;

            PathFigureCollection newPathFigureCol = new PathFigureCollection();
            newPathFigureCol.Add(pathFigure);

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = newPathFigureCol;
            return pathGeometry;
        }

        /// <summary>
        /// Minimizes the maximized document, if any, then refreshes the panel so the caption
        /// buttons are laid out again. Nothing happens when no document is maximized.
        /// </summary>
        protected void MIN_MDIButton_Click(object sender, System.EventArgs e)
        {
            FlexDocument docMax = TallaTorDockingManager.GetMaximizedDocument();
            if (docMax == null)
            {
                return;
            }
            docMax.DocumentState = WindowState.Minimized;
            RelayoutMDICaptionButtons();
        }
        /// <summary>
        /// Restores the maximized document to normal state; no-op when nothing is maximized.
        /// </summary>
        protected void RESTORE_MDIButton_Click(object sender, System.EventArgs e)
        {
            FlexDocument docMax = TallaTorDockingManager.GetMaximizedDocument();
            if (docMax == null)
            {
                return;
            }
            docMax.DocumentState = WindowState.Normal;
            RelayoutMDICaptionButtons();
        }
        /// <summary>
        /// Closes the maximized document with Close(false), then refreshes the panel; no-op when
        /// nothing is maximized.
        /// </summary>
        protected void CLOSE_MDIButton_Click(object sender, System.EventArgs e)
        {
            FlexDocument docMax = TallaTorDockingManager.GetMaximizedDocument();
            if (docMax == null)
            {
                return;
            }
            docMax.Close(false);
            RelayoutMDICaptionButtons();
        }

        /// <summary>
        /// create caption buttons
        /// </summary>
        protected virtual void CreateCaptionButtons()
        {
            // Each Where/Count pair checks for an existing button with that ID before creating
            // one.
            IEnumerable<MDICaptionButton> query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);

            if (query.Count() == 0)
            {
                MDICaptionButton systemButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
                // The system button is the only one given a click handler here. The MDI buttons
                // get theirs in OnInitialized, and the three large window buttons get none from
                // this class.
                systemButton.ClickEvent += SystemButton_Click;
                m_lsMDICaptionButtons.Add(systemButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (query.Count() == 0)
            {
                // The local names used here for the CLOSE, MINIMIZE and MAXIMIZE buttons
                // (fullviewButton, reduceButton, menuButton) reappear in MeasureOverride and
                // ArrangeOverride for the same IDs.
                MDICaptionButton fullviewButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
                m_lsMDICaptionButtons.Add(fullviewButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (query.Count() == 0)
            {
                MDICaptionButton reduceButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
                m_lsMDICaptionButtons.Add(reduceButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (query.Count() == 0)
            {
                MDICaptionButton menuButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
                m_lsMDICaptionButtons.Add(menuButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (query.Count() == 0)
            {
                MDICaptionButton minMDIButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
                m_lsMDICaptionButtons.Add(minMDIButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (query.Count() == 0)
            {
                MDICaptionButton RestoreMDIButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
                m_lsMDICaptionButtons.Add(RestoreMDIButton);
            }

            query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (query.Count() == 0)
            {
                MDICaptionButton closeMDIButton = new MDICaptionButton(TallaTorDockingManager.MDIParent, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
                m_lsMDICaptionButtons.Add(closeMDIButton);
            }
        }
        /// <summary>
        /// Moves the system button into this panel when settings exist and full view is off. In
        /// every other case the button is left where it is.
        /// </summary>
        protected virtual void UpdateCaptionButtons()
        {
            // update system button. A menu or ribbon set in the window's XAML initializes this
            // panel before the window loads its settings; the button is then left to
            // UpdateMDIButtons, which SetMetroStyle runs for either view once they exist.
            IEnumerable<MDICaptionButton> query = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
            if (TallaTorDockingManager.Settings != null && TallaTorDockingManager.Settings.FullView == false && query.Count() >= 0)
            {
                MDICaptionButton systemButton = query.FirstOrDefault();
                // The button is detached from any previous parent first, because WPF throws when
                // an element that already has a parent is added to another Children collection.
                if (!Children.Contains(systemButton))
                {
                    TallaTorUtil.DisConnectFromParent(systemButton);
                    Children.Add(systemButton);
                }
            }
        }

        /// <summary>
        /// Returns the first button with the given ID, or null when none exists, via List.Find.
        /// Every caller except the MDI close-button paths checks for null.
        /// </summary>
        internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            MDICaptionButton foundButton = m_lsMDICaptionButtons.Find(
                delegate(MDICaptionButton button)
                {
                    return button.ButtonID == nButtonID;
                });
            return foundButton;
        }
        /// <summary>
        /// Asks one caption button to redraw; unknown IDs are ignored.
        /// </summary>
        internal void InvalidateCaptionButton(CAPTION_BUTTONS_ID nButtonID)
        {
            MDICaptionButton captionButton = GetCaptionButton(nButtonID);
            if (captionButton == null)
            {
                return;
            }
            captionButton.Refresh();
        }

        /// <summary>
        /// Reports whether the mouse is over a caption button or the search box. Buttons are tested
        /// through their own Hit flags, and only the search box uses the point. A search-box hit
        /// returns true with the ID left at CAPTION_BUTTON_NONE, so callers can tell the two cases
        /// apart.
        /// </summary>
        internal bool HitTestCaptionButtons(Point ptMousePosAtMDIFrame, ref CAPTION_BUTTONS_ID nHitButtonID)
        {
            // Reset first, so a false result always comes with CAPTION_BUTTON_NONE.
            nHitButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

            // The list order decides which button wins if several report Hit. Detached buttons are
            // tested as well, relying on their Hit flag being false.
            foreach (MDICaptionButton captionButton in m_lsMDICaptionButtons)
            {
                if (captionButton.Hit)
                {
                    nHitButtonID = captionButton.ButtonID;
                    return true;
                }
            }

            if (m_SearchBox != null)
            {
                if (m_SearchBox.HitTest(ptMousePosAtMDIFrame) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determine whether mouse is above auto hiden bar
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        /// <returns></returns>
        internal bool HitTestAutoHidenBar(MouseEventArgs e)
        {
            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar bar = element as AutoHidenBar;
                if (bar.Hit)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether mouse is above toolbars
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        /// <returns></returns>
        internal bool HitTestToolBar(MouseEventArgs e)
        {
            // The mouse position is read in MDI-frame coordinates from TallaTorUtil, not from the
            // event, and tested against each direct FlexToolBar child.
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            foreach (UIElement element in Children)
            {
                if (!(element is FlexToolBar))
                {
                    continue;
                }
                FlexToolBar toolbar = element as FlexToolBar;
                if (toolbar.HitTest(ptMouse))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether mouse is above menu
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        /// <returns></returns>
        internal bool HitTestMenu(MouseEventArgs e)
        {
            // Same scan as HitTestToolBar, but over direct FlexMenu children.
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            foreach (UIElement element in Children)
            {
                if (!(element is FlexMenu))
                {
                    continue;
                }
                FlexMenu menu = element as FlexMenu;
                if (menu.HitTest(ptMouse))
                {
                    return true;
                }
            }
            return false;
        }
        internal bool HitTestCaptionTextPanel(MouseEventArgs e)
        {
            // False before OnInitialized has created the text panel; afterwards the panel does its
            // own test with the event.
            if (m_TextPanel == null)
            {
                return false;
            }
            return m_TextPanel.HitTest(e);
        }

        /// <summary>
        /// Determine whether mouse is above FlexRibbonPanel
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        /// <returns></returns>
        internal bool HitTestRibbonMenu(MouseEventArgs e)
        {
            // A ribbon menu counts as hit if either the menu itself or its visible sub panel
            // contains the mouse.
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();
            foreach (UIElement element in Children)
            {
                if (!(element is FlexRibbonMenu))
                {
                    continue;
                }
                FlexRibbonMenu pMenu = element as FlexRibbonMenu;
                if (pMenu.HitTest(ptMouse))
                {
                    return true;
                }

                // try the visible sub panel
                FlexRibbonPanel ribbonPanel = pMenu.VisibleSubPanel;
                // A sub panel not attached to any parent has no laid-out position, so it is
                // skipped.
                if (ribbonPanel == null || ribbonPanel.Parent == null)
                {
                    continue;
                }

                if (ribbonPanel.HitTest(ptMouse))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Measuer the size that would be occupied by the control
        /// </summary>
        /// <param name="dWidth">default width</param>
        /// <returns>double -- height</returns>
        internal double MeasureSize(double dWidth)
        {
            double dHeight = GetTextPanelHeight();
            double dAutoHidenBarAreaHeight = GetAutoHidenBarAreaHeight(dWidth);
            double dToolBarAreaHeight = GetToolBarAreaHeight();
            double dMenuAreaHeight = GetMenuAreaHeight();
            double dRibbonMenuAreaHeight = GetRibbonMenuAreaHeight();
            double dRibbonPanelAreaHeight = GetRibbonPanelAreaHeight();

            dHeight += dAutoHidenBarAreaHeight + dToolBarAreaHeight + dMenuAreaHeight + dRibbonMenuAreaHeight + dRibbonPanelAreaHeight;

            return dHeight;
        }
        /// <summary>
        /// Computes the caption text band height: frame border plus caption height, plus padding so
        /// that a menu and the caption reach at least one system menu height. The outline thickness
        /// is added whenever a menu is present.
        /// </summary>
        internal double GetTextPanelHeight()
        {
            // initialize with the border and caption height
            double dMenuHeight = SystemInformation.FrameBorderSize.Height + SystemInformation.m_dCaptionHeight;
            double dRealMenuHeight = dMenuHeight;
            if (MainMenu == null && MainRibbonMenu == null)
            {
                // With neither menu, the band holds a full system menu height plus 3. For example,
                // border 4, caption 30 and MenuHeight 20 give 57.
                dMenuHeight += SystemParameters.MenuHeight + 3;
                dRealMenuHeight = dMenuHeight;
            }
            else
            {
                // A menu shorter than the system menu height is padded by the difference, and a
                // taller one adds nothing. For example, MenuHeight 20 and a menu 18 high add 2, so
                // 34 becomes 36 and then 39 after the thickness.
                if (MainMenu != null && MainMenu.InsideContainerPreviewer == false)
                {
                    double dSearchBoxHeight = MainMenu.Height;
                    dMenuHeight += Math.Max(0, SystemParameters.MenuHeight - dSearchBoxHeight);
                }
                // When both menus qualify, each adds its own shortfall.
                if (MainRibbonMenu != null && MainRibbonMenu.InsideContainerPreviewer == false)
                {
                    double dSearchBoxHeight = MainRibbonMenu.Height;
                    dMenuHeight += Math.Max(0, SystemParameters.MenuHeight - dSearchBoxHeight);
                }

                dRealMenuHeight = dMenuHeight + SystemButtonsAreaCurvePathThickness;
            }

            return dRealMenuHeight;
        }
        /// <summary>
        /// Counts how many rows of auto-hidden bars fit across dWidth and returns rows times the
        /// tab item height. No bars gives 0.
        /// </summary>
        protected virtual double GetAutoHidenBarAreaHeight(double dWidth)
        {
            double dHeight = 0.0;

            double dPosX = 0.0;
            bool bBeginNewLine = true;

            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar bar = element as AutoHidenBar;
                // Bars that are animating are left out, as are bars whose panel has not finished
                // its first layout (unless the frame is in its first-layout pass). Tab-page bars
                // whose tab sheet is animating are also left out.
                if (bar.IsAnimating == true)
                {
                    continue;
                }

                if (!bar.AssociatedPanel.FirstLayoutDone && !TallaTorDockingManager.MDIParent.DuringDoFirstLayoutInit)
                {
                    continue;
                }

                if (bar.AssociatedPanel.PanelStyle == FLEX_PANELSTYLE.FLEX_PANEL_TABPAGE)
                {
                    // The hard cast assumes the ID leads to a FlexPanelTabSheet; a null result
                    // passes the cast and is caught by the next check.
                    FlexPanelTabSheet tabSheet = (FlexPanelTabSheet)TallaTorDockingManager.GetPanelByID(bar.AssociatedPanel.ParentTabSheetID);
                    if (tabSheet != null && tabSheet.AnimatePanel.IsAnimating == true)
                    {
                        continue;
                    }
                }

                // A row's height is added when its first bar is placed, so a single bar costs one
                // full row.
                if (bBeginNewLine)
                {
                    dPosX = 0;
                    dHeight += TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bBeginNewLine = false;
                }

                // Bars overlap by 20, so each advances the cursor by its width minus 20. The wrap
                // test uses the current bar's width. Example: dWidth 300, bars 120 wide, row
                // height 24. Bar 1 gives x 100 (220 < 300). Bar 2 gives x 200 (320 ≥ 300, so
                // wrap). Bar 3 opens row 2, for a total of 48.
                dPosX += bar.Width - 20;
                if (dPosX + bar.Width >= dWidth)
                {
                    bBeginNewLine = true;
                }
            }

            return dHeight;
        }
        /// <summary>
        /// Sums the measured heights of the virtual tool strips. A strip is skipped when its only
        /// toolbar is animating, so it adds no height while that toolbar moves.
        /// </summary>
        protected virtual double GetToolBarAreaHeight()
        {
            double dToolBarArea = 0.0;
            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                // Short-circuiting makes GetToolBar(0) run only when the strip holds exactly one
                // toolbar.
                bool bAnimateCount = (vts.GetToolBarsCount() == 1) && vts.GetToolBar(0).IsAnimating;
                if (bAnimateCount)
                {
                    continue;
                }

                double dHeight = vts.MeasureHeight();

                dToolBarArea += dHeight;
            }

            return dToolBarArea;
        }
        /// <summary>
        /// Zero when there is no main menu or it is shown inside the container previewer; otherwise
        /// its measured height.
        /// </summary>
        protected virtual double GetMenuAreaHeight()
        {
            if (MainMenu == null || MainMenu.InsideContainerPreviewer == true)
            {
                return 0;
            }
            Size measureSize = MainMenu.MeasureSize();
            return measureSize.Height;
        }
        /// <summary>
        /// Same rule as GetMenuAreaHeight, applied to the ribbon menu.
        /// </summary>
        protected virtual double GetRibbonMenuAreaHeight()
        {
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer == true)
            {
                return 0;
            }
            Size measureSize = MainRibbonMenu.MeasureSize();
            return measureSize.Height;
        }
        /// <summary>
        /// The visible ribbon panel adds height only when pinned, hosted by this panel, and when
        /// neither it nor the ribbon menu is animating. Otherwise it floats over other content and
        /// takes no space.
        /// </summary>
        protected virtual double GetRibbonPanelAreaHeight()
        {
            if (MainRibbonMenu == null || MainRibbonMenu.InsideContainerPreviewer == true)
            {
                return 0;
            }
            FlexRibbonPanel visiblePanel = MainRibbonMenu.VisibleSubPanel;
            if (visiblePanel == null || MainRibbonMenu.Pinned == false || visiblePanel.Parent != this || visiblePanel.IsAnimating || MainRibbonMenu.IsAnimating)
            {
                return 0;
            }
            Size measureSize = visiblePanel.MeasureSize();
            return measureSize.Height;
        }

        /// <summary>
        /// Sets explicit Width, Height and Margin on each child before handing off to the base
        /// measure. That base measure appears to size children from those values. Sizes come from
        /// system metrics, fixed multipliers and each child's own MeasureSize.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            bool bMDIMaximized = TallaTorDockingManager.GetMaximizedDocument() != null;

            // The same value that MeasureSize and OnRender use, so the text band and the
            // background exclusion line up.
            double dTextPanelHeight = GetTextPanelHeight();

            m_TextPanel.InvalidateMeasure();
            m_TextPanel.Width = Width;
            m_TextPanel.Height = dTextPanelHeight;
            m_TextPanel.Margin = new Thickness(0, 0, 0, 0);

            // The search box always takes its natural size, measured without a docking
            // orientation.
            m_SearchBox.InvalidateMeasure();
            Size searchBoxSize = m_SearchBox.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            m_SearchBox.Width = searchBoxSize.Width;
            m_SearchBox.Height = searchBoxSize.Height;

            // Large caption buttons are 3 units shorter than the system size; ArrangeOverride
            // places them at y = -3.
            Size btnSize = SystemInformation.LargeCaptionButtonSize;
            btnSize.Height -= 3;

            // if normal view, move the system button to the first position
            MDICaptionButton systemButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
            Rect systemButtonBound = Rect.Empty;
            if (systemButton != null && systemButton.Parent == this)
            {
                systemButton.InvalidateMeasure();
                // Fixed at 48 by 48, whatever the system metrics.
                systemButton.Width = 48;
                systemButton.Height = 48;
                systemButton.Margin = new Thickness(0, 0, 0, 0);
                // Bounds here come from the last arrange; on the first pass they may be empty and
                // menus then start at x = 0.
                systemButtonBound = systemButton.Bounds;
            }

            // layour fullview button
            MDICaptionButton fullviewButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            if (fullviewButton != null && fullviewButton.Parent == this)
            {
                fullviewButton.InvalidateMeasure();
                // The close button is 1.6 times the width of a standard large caption button.
                fullviewButton.Width = btnSize.Width * 1.6;
                fullviewButton.Height = btnSize.Height;
                fullviewButton.Margin = new Thickness(0, 0, 0, 0);
            }

            // layout reduce button
            MDICaptionButton reduceButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (reduceButton != null && reduceButton.Parent == this)
            {
                reduceButton.InvalidateMeasure();
                reduceButton.Width = btnSize.Width;
                reduceButton.Height = btnSize.Height;
                reduceButton.Margin = new Thickness(0, 0, 0, 0);
            }

            // layout menu button
            MDICaptionButton menuButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (menuButton != null && menuButton.Parent == this)
            {
                menuButton.InvalidateMeasure();
                menuButton.Width = btnSize.Width;
                menuButton.Height = btnSize.Height;
                menuButton.Margin = new Thickness(0, 0, 0, 0);
            }


            // measure small mdi buttons
            Size sizeSmallBtn = SystemInformation.SmallCaptionButtonSize;

            MDICaptionButton btnMinMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (btnMinMDI != null)
            {
                // Small MDI buttons are sized only while a document is maximized; otherwise they
                // keep their previous size.
                if (bMDIMaximized)
                {
                    btnMinMDI.InvalidateMeasure();

                    btnMinMDI.Width = sizeSmallBtn.Width;
                    btnMinMDI.Height = sizeSmallBtn.Height;
                    btnMinMDI.Margin = new Thickness(0, 0, 0, 0);
                }
            }

            MDICaptionButton btnRestoreMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (btnRestoreMDI != null)
            {
                if (bMDIMaximized)
                {
                    btnRestoreMDI.InvalidateMeasure();

                    btnRestoreMDI.Width = sizeSmallBtn.Width;
                    btnRestoreMDI.Height = sizeSmallBtn.Height;
                    btnRestoreMDI.Margin = new Thickness(0, 0, 0, 0);
                }
            }

            // Unlike the two buttons above, this one is used without a null check, so the MDI
            // close button must exist.
            MDICaptionButton btnCloseMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (bMDIMaximized)
            {
                btnCloseMDI.InvalidateMeasure();

                btnCloseMDI.Width = sizeSmallBtn.Width * 1.6;
                btnCloseMDI.Height = sizeSmallBtn.Height;
                btnCloseMDI.Margin = new Thickness(0, 0, 0, 0);
            }

            // measure toolbars
            double dButtonsAreaWidth = 0;
            // Width reserved at the right for the small MDI buttons: widths w, w and 1.6w plus a
            // unit gap each, plus 3. For example, w = 16 gives 17 × 3.6 + 3 = 64.2.
            if (bMDIMaximized)
            {
                dButtonsAreaWidth = (sizeSmallBtn.Width + 1) * 3.6 + 3;
            }
            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                double dVtsMeasureSize = vts.MeasureHeight();

                // Each strip loses the reserved width so it does not run under the small MDI
                // buttons. ArrangeOverride places those buttons against the bottom edge.
                vts.Width = this.Width - dButtonsAreaWidth;
                vts.Height = dVtsMeasureSize;
            }

            // Once any strip exists, the menu and ribbon menu get no reserve.
            if (m_lsVirtualToolStrips.Count > 0)
            {
                dButtonsAreaWidth = 0;
            }

            if (MainMenu != null && MainMenu.InsideContainerPreviewer == false)
            {
                double dWidth = 0.0;
                if (systemButton != null && systemButton.Parent == this && !systemButtonBound.IsEmpty)
                {
                    dWidth = systemButtonBound.Right;
                }
                Size menuSize = MainMenu.MeasureSize();
                // The menu is as wide as it wants but no wider than what is left after the system
                // button and the reserve. For example, natural width 900, Width 800, system right
                // 51 and reserve 0 give 749.
                double dMenuWidth = Math.Min(menuSize.Width, this.Width - dWidth - dButtonsAreaWidth);

                if (!menuSize.IsEmpty)
                {
                    MainMenu.Width = dMenuWidth;
                    MainMenu.Height = menuSize.Height;
                }
                MainMenu.Margin = new Thickness(0, 0, 0, 0);
                // Cleared after the main menu, so a ribbon menu laid out after it gets the full
                // remaining width.
                dButtonsAreaWidth = 0;
            }

            if (MainRibbonMenu != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                double dWidth = 0.0;
                if (systemButton != null && systemButton.Parent == this && !systemButtonBound.IsEmpty)
                {
                    dWidth = systemButtonBound.Right;
                }

                foreach (UIElement element in Children)
                {
                    if (!(element is FlexRibbonPanel))
                    {
                        continue;
                    }
                    FlexRibbonPanel panel = element as FlexRibbonPanel;
                    if (panel == null || panel.Parent != this)
                    {
                        continue;
                    }
                    Size panelSize = panel.MeasureSize();
                    if (panelSize.IsEmpty)
                    {
                        continue;
                    }
                    panel.InvalidateMeasure();
                    // A pinned ribbon panel spans the full width and cancels the reserve; an
                    // unpinned one keeps its natural width, capped at the panel width.
                    if (MainRibbonMenu.Pinned)
                    {
                        panel.Width = this.Width;
                        dButtonsAreaWidth = 0;
                    }
                    else
                    {
                        panel.Width = Math.Min(this.Width, panelSize.Width);
                    }
                    panel.Height = panelSize.Height;
                }

                Size menuSize = MainRibbonMenu.MeasureSize();
                // Unlike the main menu, the ribbon menu always fills the width to the right of the
                // system button, minus any reserve.
                double dMenuWidth = this.Width - dWidth - dButtonsAreaWidth;
                if (!menuSize.IsEmpty)
                {
                    MainRibbonMenu.Width = dMenuWidth;
                    MainRibbonMenu.Height = menuSize.Height;
                    MainRibbonMenu.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            return base.MeasureOverride(availableSize);
        }
        /// <summary>
        /// Clears m_bSizeChanged, which SetBounds and SetBoundsAtMDIFrameCoord check before
        /// arranging. This member hides the non-virtual UIElement.Arrange, so it runs only when
        /// called through an MDICaptionPanel reference, as those two methods do.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Records that a full arrange has happened; SetBounds only skips redundant arranges
            // once this flag is set.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            bool bMDIMaximized = TallaTorDockingManager.GetMaximizedDocument() != null;
            Size btnSize = SystemInformation.LargeCaptionButtonSize;
            btnSize.Height -= 3;

            MDICaptionButton systemButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM);
            Rect systemButtonBound = Rect.Empty;
            if (systemButton != null && systemButton.Parent == this)
            {
                // The system button sits at (3,3), at the size MeasureOverride gave it.
                systemButtonBound = new Rect(3, 3, systemButton.Width, systemButton.Height);
                systemButton.Arrange(systemButtonBound);
            }

            // The search box starts right of the system button when that button is hosted here;
            // otherwise it starts at x = 0, always at the top.
            Rect searchboxBound = new Rect((systemButton != null && systemButton.Parent == this) ? systemButtonBound.Right : 0, 0, m_SearchBox.Width, m_SearchBox.Height);
            m_SearchBox.Arrange(searchboxBound);

            // Large buttons are placed right to left from the panel's right edge at y = -3. For
            // example, Width 800 and a base button width 30 put close (48 wide) at 752, minimize
            // at 722 and maximize at 692.
            double dPosX = this.Width;

            // arrange fullview button
            MDICaptionButton fullviewButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
            // These tests accept any parent, not just this panel, so a button hosted elsewhere is
            // still arranged here.
            if (fullviewButton != null && fullviewButton.Parent != null)
            {
                dPosX -= fullviewButton.Width;
                Rect btnBound = new Rect(dPosX, -3, fullviewButton.Width, fullviewButton.Height);
                fullviewButton.Arrange(btnBound);
            }

            // arrange reduce button
            MDICaptionButton reduceButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
            if (reduceButton != null && reduceButton.Parent != null)
            {
                dPosX -= reduceButton.Width;
                Rect btnBound = new Rect(dPosX, -3, reduceButton.Width, reduceButton.Height);
                reduceButton.Arrange(btnBound);
            }

            // arrange menu button
            MDICaptionButton menuButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            if (menuButton != null && menuButton.Parent != null)
            {
                dPosX -= menuButton.Width;
                Rect btnBound = new Rect(dPosX, -3, menuButton.Width, menuButton.Height);
                menuButton.Arrange(btnBound);
            }

            // The cursor starts again at the right edge for the small MDI buttons. They are placed
            // close, restore, minimize, right to left, 3 units above the bottom, and only while a
            // document is maximized.
            dPosX = this.Width;
            MDICaptionButton closeMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (closeMDIButton != null && closeMDIButton.Parent != null)
            {
                if (bMDIMaximized)
                {
                    dPosX -= closeMDIButton.Width;
                    Rect btnBound = new Rect(dPosX, Height - closeMDIButton.Height - 3, closeMDIButton.Width, closeMDIButton.Height);
                    closeMDIButton.Arrange(btnBound);
                }
            }

            MDICaptionButton RestoreMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (RestoreMDIButton != null && RestoreMDIButton.Parent != null)
            {
                if (bMDIMaximized)
                {
                    dPosX -= RestoreMDIButton.Width;
                    Rect btnBound = new Rect(dPosX, Height - RestoreMDIButton.Height - 3, RestoreMDIButton.Width, RestoreMDIButton.Height);
                    RestoreMDIButton.Arrange(btnBound);
                }
            }

            MDICaptionButton minMDIButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (minMDIButton != null && minMDIButton.Parent != null)
            {
                if (bMDIMaximized)
                {
                    dPosX -= minMDIButton.Width;
                    Rect btnBound = new Rect(dPosX, Height - minMDIButton.Height - 3, minMDIButton.Width, minMDIButton.Height);
                    minMDIButton.Arrange(btnBound);
                }
            }

            // Stacked content starts below the caption text band in a fixed order: ribbon menu,
            // ribbon panels, main menu, then tool strips.
            double dPosY = m_TextPanel.Height;

            if (MainRibbonMenu != null && MainRibbonMenu.Parent != null && !MainRibbonMenu.InsideContainerPreviewer)
            {
                double dWidth = 0;
                if (systemButton != null && systemButton.Parent == this)
                {
                    Rect sysButtonBound = systemButton.Bounds;
                    dWidth = sysButtonBound.Right;
                }
                // The ribbon menu starts right of the system button, at the width and height
                // MeasureOverride set.
                MainRibbonMenu.Arrange(new Rect(dWidth, dPosY, MainRibbonMenu.Width, MainRibbonMenu.Height));
                dPosY += MainRibbonMenu.Height;

                foreach (UIElement element in Children)
                {
                    if (!(element is FlexRibbonPanel))
                    {
                        continue;
                    }
                    FlexRibbonPanel panel = element as FlexRibbonPanel;
                    if (panel == null || panel.Parent != this)
                    {
                        continue;
                    }

                    // Ribbon panels start at x = 0, directly below the ribbon menu.
                    panel.SetBounds(new Rect(0, dPosY, panel.Width, panel.Height));

                    // Only a pinned, non-animating panel pushes later content down; otherwise it
                    // overlays the menu and tool strips below.
                    if (MainRibbonMenu.Pinned && !panel.IsAnimating)
                    {
                        dPosY += panel.Height;
                    }
                }
            }

            if (MainMenu != null && MainMenu.Parent != null && !MainMenu.InsideContainerPreviewer)
            {
                double dWidth = 0;
                if (systemButton != null && systemButton.Parent == this)
                {
                    Rect sysButtonBound = systemButton.Bounds;
                    dWidth = sysButtonBound.Right;
                }
                MainMenu.Arrange(new Rect(dWidth, dPosY, MainMenu.Width, MainMenu.Height));
                dPosY += MainMenu.Height;
            }

            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                // A strip that is sliding animates itself instead of being placed, but the cursor
                // still advances by its height so later strips keep their slots.
                if (vts.IsTranslating)
                {
                    vts.AnimatedVirtualToolStrip();
                }
                else
                {
                    Rect toolbarBound = new Rect(0, dPosY, vts.Width, vts.Height);
                    vts.Bounds = toolbarBound;
                }

                dPosY += vts.Height;
            }

            // auto hide bar
            double dPosBarX = 0;
            // Auto-hidden bars fill rows from the bottom row upward, moving one tab height up at
            // each wrap. The wrap rule matches GetAutoHidenBarAreaHeight, but this loop does not
            // check tab-sheet animation or the first-layout pass.
            dPosY = this.Height - TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;

            bool bBeginNewLine = false;
            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar autoHidenBar = element as AutoHidenBar;
                if (autoHidenBar.IsAnimating || !autoHidenBar.AssociatedPanel.FirstLayoutDone)
                {
                    continue;
                }

                if (bBeginNewLine)
                {
                    dPosBarX = 0;
                    dPosY -= TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bBeginNewLine = false;
                }

                if (autoHidenBar.IsTranslating)
                {
                    autoHidenBar.Animated();
                }
                else
                {
                    autoHidenBar.Arrange(new Rect(dPosBarX, dPosY, autoHidenBar.Width, autoHidenBar.Height));
                }

                // Same 20-unit overlap and current-bar wrap test as in the height calculation, so
                // rows stay consistent.
                dPosBarX += autoHidenBar.Width - 20;
                if (dPosBarX + autoHidenBar.Width >= this.Width)
                {
                    bBeginNewLine = true;
                }
            }

            if (m_TextPanel.Parent != null)
            {
                // Arranged at the origin, at the size from MeasureOverride, and only while it is
                // still a child.
                m_TextPanel.Arrange(new Rect(0, 0, m_TextPanel.Width, m_TextPanel.Height));
            }

            // Each arrange resets the stacking order with no element raised, undoing any earlier
            // BringToFront.
            ReorderZIndex(null);

            return finalSize;
        }

        /// <summary>
        /// Rebuilds the z-indexes of all children in one order, from bottom to top. The text panel
        /// comes first, then ordinary children in their previous z order, then other ribbon panels
        /// and decorators, then elementTop. After those come the last non-expanding ribbon panel,
        /// the last expanding one and the last decorator, with hot key labels on top.
        /// </summary>
        internal override void ReorderZIndex(UIElement elementTop)
        {
            // A non-null element that is not a child causes a return without renumbering anything.
            if (elementTop != null && !Children.Contains(elementTop))
            {
                return;
            }

            int ChildrenCount = Children.Count;
            // Sorting a copy leaves the Children collection and its order unchanged.
            UIElement[] listElements = new UIElement[ChildrenCount];
            Children.CopyTo(listElements, 0);
            ListSorter zInxSorter = new ListSorter();
            Array.Sort(listElements, zInxSorter);    // sort the arrays with ZIndex property

            List<UIElement> listUIElements = new List<UIElement>();
            int nIndex = 0;
            for (nIndex = 0; nIndex < ChildrenCount; ++nIndex)
            {
                UIElement element = listElements[nIndex];
                if (element != null)
                {
                    listUIElements.Add(element);
                }
            }

            // Z-indexes are reassigned as consecutive integers from 0 upward.
            int nNewZIndex = 0;

            FlexRibbonPanel ribbonPanel1 = null;
            FlexRibbonPanel ribbonPanel2 = null;
            BaseButtonDecorator decorator = null;

            // The first pass remembers the last expanding and last non-expanding ribbon panel and
            // the last decorator, so they can be raised later. It also gives the text panel index
            // 0.
            for (nIndex = 0; nIndex < listUIElements.Count; ++nIndex)
            {
                UIElement element = listUIElements[nIndex];
                if (element == elementTop)
                {
                    continue;
                }
                if (element is FlexRibbonPanel)
                {
                    FlexRibbonPanel ribbonPanel = element as FlexRibbonPanel;
                    if (ribbonPanel.Expanding)
                    {
                        ribbonPanel1 = ribbonPanel;
                        continue;
                    }
                    else
                    {
                        ribbonPanel2 = ribbonPanel;
                        continue;
                    }
                }
                if (element is BaseButtonDecorator)
                {
                    decorator = element as BaseButtonDecorator;
                    continue;
                }
                if (element == null)
                {
                    continue;
                }
                if (element == m_TextPanel)
                {
                    Canvas.SetZIndex(element, nNewZIndex);
                    nNewZIndex++;
                    listUIElements.Remove(element);
                    // Removing the current item shifts the list left, so the index steps back to
                    // avoid skipping the next element.
                    --nIndex;
                    continue;
                }
            }
            // The second pass numbers ordinary children and removes them, keeping their sorted
            // order and leaving out every special kind.
            for (nIndex = 0; nIndex < listUIElements.Count; ++nIndex)
            {
                UIElement element = listUIElements[nIndex];
                if (element == elementTop)
                {
                    continue;
                }
                if (element is FlexRibbonPanel)
                {
                    continue;
                }
                if (element is BaseButtonDecorator)
                {
                    continue;
                }
                if (element is HotKeyLabel)
                {
                    continue;
                }
                if (element == null)
                {
                    continue;
                }
                if (element == m_TextPanel)
                {
                    continue;
                }
                Canvas.SetZIndex(element, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(element);
                --nIndex;
                continue;
            }
            // The third pass numbers whatever remains apart from elementTop and hot key labels:
            // the ribbon panels and decorators.
            for (nIndex = 0; nIndex < listUIElements.Count; ++nIndex)
            {
                UIElement element = listUIElements[nIndex];
                if (element == elementTop)
                {
                    continue;
                }
                if (element is HotKeyLabel)
                {
                    continue;
                }
                Canvas.SetZIndex(element, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(element);
                --nIndex;
                continue;
            }
            // elementTop is raised above everything numbered so far through a helper rather than
            // Canvas.SetZIndex directly.
            if (elementTop != null)
            {
                TallaTorUtil.SetChildZIndex(elementTop, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(elementTop);
            }

            // The remembered panels and decorator get new, higher indexes even though the third
            // pass already numbered them. The Remove calls are then no-ops.
            if (ribbonPanel2 != null)
            {
                Canvas.SetZIndex(ribbonPanel2, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(ribbonPanel2);
            }

            if (ribbonPanel1 != null)
            {
                Canvas.SetZIndex(ribbonPanel1, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(ribbonPanel1);
            }

            if (decorator != null)
            {
                Canvas.SetZIndex(decorator, nNewZIndex);
                nNewZIndex++;
                listUIElements.Remove(decorator);
            }

            // Hot key labels are numbered last, so they sit above every other child.
            for (nIndex = 0; nIndex < listUIElements.Count; ++nIndex)
            {
                UIElement element = listUIElements[nIndex];
                if (element == null)
                {
                    continue;
                }
                if (element is HotKeyLabel)
                {
                    Canvas.SetZIndex(element, nNewZIndex);
                    nNewZIndex++;
                    listUIElements.Remove(element);
                    --nIndex;
                }
            }
        }
        /// <summary>
        /// Redraws the panel and its caption text band; does nothing before the text panel exists
        /// or while the panel is detached.
        /// </summary>
        internal void InvalidateCaptionArea()
        {
            if (m_TextPanel == null || this.Parent == null)
            {
                return;
            }   
            Refresh();

            m_TextPanel.Refresh();
        }

        /// <summary>
        /// Sizes and arranges the panel to the given rectangle in parent coordinates. It skips the
        /// work when nothing changed since a completed arrange.
        /// </summary>
        internal void SetBounds(Rect rectBounds)
        {
            // Rejects zero or negative sizes; Rect.Empty, whose width is negative infinity, is
            // also caught here.
            if (rectBounds.Width <= 0.0 || rectBounds.Height <= 0.0)
            {
                return;
            }
            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
            {
                return;
            }
            // All four must hold to skip: same bounds, no pending size change, a completed first
            // arrange, and a valid arrange state.
            if (Bounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
            {
                // if the size is not changed
                return;
            }
            Width = rectBounds.Width;
            Height = rectBounds.Height;
            // Resolves to this class's Arrange, which also clears m_bSizeChanged.
            Arrange(rectBounds);
        }
        /// <summary>
        /// Redraws the panel after a document state change; skipped while the panel has no parent.
        /// </summary>
        internal void RelayoutMDICaptionButtons()
        {
            if (this.Parent == null)
            {
                return;
            }
            Refresh();
        }
        /// <summary>
        /// Redraws only the large maximize and minimize buttons, for example after the window state
        /// changes.
        /// </summary>
        internal void RefreshCaptionButtons()
        {
            InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
            InvalidateCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
        }
        /// <summary>
        /// Ignores a bar that is already a child. It does not detach a bar from another parent
        /// first, unlike the menu setters, so the bar must have no parent.
        /// </summary>
        internal void AddAutoHidenBar(AutoHidenBar bar)
        {
            if (Children.Contains(bar))
            {
                return;
            }
            Children.Add(bar);
        }
        /// <summary>
        /// Returns false when the bar was not a child, so callers can tell whether anything was
        /// removed.
        /// </summary>
        internal bool RemoveAutoHidenBar(AutoHidenBar bar)
        {
            if (!Children.Contains(bar))
            {
                return false;
            }
            Children.Remove(bar);
            return true;
        }
        public void BringToFront(FrameworkElement elementTop)
        {
            ReorderZIndex(elementTop);
        }

        /// <summary>
        /// Returns the top, in MDI-frame coordinates, of the first tool strip under the mouse. When
        /// no strip is hit it returns this panel's bottom edge, where a new strip would start.
        /// </summary>
        internal double GetDockedToolBarAnchorPos(FlexToolBar toolbar)
        {
            Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVTSCount = m_lsVirtualToolStrips.Count;
            for (int nVTSIndex = 0; nVTSIndex < nVTSCount; nVTSIndex++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[nVTSIndex];
                if (vts.HitTest(ptMousePos))
                {
                    Rect vtsBoundAtMDIFrame = vts.BoundsAtMDIFrame;
                    Point ptTLAtMDIFrame = vtsBoundAtMDIFrame.TopLeft;
                    return ptTLAtMDIFrame.Y;
                }
            }
            return BoundsAtMDIFrame.Bottom;
        }
        /// <summary>
        /// Finds the first strip under the mouse that reports an insert slot; the strip fills
        /// nHitToolBarIndex. IndexOf returns the same value as nVTSIndex here.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref int nHitVirtualToolStripIndex, ref int nHitToolBarIndex)
        {
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVTSCount = m_lsVirtualToolStrips.Count;
            for (int nVTSIndex = 0; nVTSIndex < nVTSCount; nVTSIndex++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[nVTSIndex];
                if (vts.GetToolBarInsertPosition(ptMouse, ref nHitToolBarIndex))
                {
                    nHitVirtualToolStripIndex = m_lsVirtualToolStrips.IndexOf(vts);
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Like the overload above, but also returns the strip and whether to insert a new row in
        /// front or insert into the row.
        /// </summary>
        internal bool GetToolBarInsertPosition(ref ToolBarInsertPos nInsertPos, ref VirtualToolStrip hitVirtualToolStrip, ref int nHitToolBarIndex)
        {
            Point ptMouse = TallaTorUtil.GetMousePosAtMDIFrame();

            int nVTSCount = m_lsVirtualToolStrips.Count;
            for (int nVTSIndex = 0; nVTSIndex < nVTSCount; nVTSIndex++)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[nVTSIndex];
                if (vts.GetToolBarInsertPosition(ptMouse, ref nHitToolBarIndex))
                {
                    hitVirtualToolStrip = vts;
                    Rect hitVirtualToolStripBound = hitVirtualToolStrip.BoundsAtMDIFrame;
                    double dHitVirtualToolStripTop = hitVirtualToolStripBound.Top;
                    double dHitVirtualToolStripHeight = hitVirtualToolStripBound.Height;
                    // The top third of the strip means inserting in front, at toolbar index 0. For
                    // example, top 100 and height 30 send y < 110 to INSERT_FRONT and y from 110
                    // to the bottom to INSERT.
                    if (ptMouse.Y < dHitVirtualToolStripTop + dHitVirtualToolStripHeight / 3.0)
                    {
                        nInsertPos = ToolBarInsertPos.INSERT_FRONT;
                        nHitToolBarIndex = 0;
                    }
                    else
                    {
                        nInsertPos = ToolBarInsertPos.INSERT;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Persists the main menu's settings when one is set.
        /// </summary>
        internal void SaveMenuSettings()
        {
            if (MainMenu != null)
            {
                MainMenu.SaveSettings();
            }
        }
        /// <summary>
        /// Persists the ribbon menu's settings when one is set.
        /// </summary>
        internal void SaveRibbonMenuSettings()
        {
            if (MainRibbonMenu != null)
            {
                MainRibbonMenu.SaveSettings();
            }
        }
        /// <summary>
        /// Saves each strip and records its ID under the TOP dock alignment in the window settings,
        /// when those exist.
        /// </summary>
        internal void SaveToolBarsSettings()
        {
            foreach (VirtualToolStrip vts in m_lsVirtualToolStrips)
            {
                vts.SaveSettings();

                if (TallaTorDockingManager.MDIParent.MDIWindowSettings != null)
                {
                    TallaTorDockingManager.MDIParent.MDIWindowSettings.AddVirtualToolStripID(FLEX_DOCKING_ALIGN.TOP, vts.ID);
                }
            }
        }

        /// <summary>
        /// Predicts where a toolbar docked into this panel would land, in MDI-frame coordinates, at
        /// the toolbar's measured size. It tries, in order: the requested strip, a neighbouring
        /// strip, the toolbar's own bounds, a centred slot when the panel is hidden, and the panel
        /// bottom above the auto-hide rows.
        /// </summary>
        internal override Rect GetChildToolBarBoundsAtMDIFrame(FlexToolBar toolbar, FLEX_DOCKING_ALIGN nDock, int nVirtualToolStripIndex)
        {
            Size toolBarSize = toolbar.MeasureSize(true, nDock);
            if (nVirtualToolStripIndex >= 0 && nVirtualToolStripIndex < m_lsVirtualToolStrips.Count)
            {
                VirtualToolStrip vts = m_lsVirtualToolStrips[nVirtualToolStripIndex];
                Rect vtsBound = vts.BoundsAtMDIFrame;
                if (vtsBound.IsEmpty)
                {
                    // An empty strip at a later index borrows the previous strip's position, one
                    // toolbar height lower.
                    if (nVirtualToolStripIndex > 0)
                    {
                        vts = m_lsVirtualToolStrips[nVirtualToolStripIndex - 1];
                        vtsBound = vts.BoundsAtMDIFrame;
                        if (!vtsBound.IsEmpty)
                        {
                            return new Rect(vtsBound.Left, vtsBound.Top + toolBarSize.Height, toolBarSize.Width, toolBarSize.Height);
                        }
                    }
                    else
                    {
                        // At index 0 the next strip's top-left is used instead.
                        if (nVirtualToolStripIndex + 1 < m_lsVirtualToolStrips.Count)
                        {
                            vts = m_lsVirtualToolStrips[nVirtualToolStripIndex + 1];
                            vtsBound = vts.BoundsAtMDIFrame;
                            if (!vtsBound.IsEmpty)
                            {
                                return new Rect(vtsBound.Left, vtsBound.Top, toolBarSize.Width, toolBarSize.Height);
                            }
                        }
                    }
                }
                else
                {
                    return new Rect(vtsBound.Left, vtsBound.Top, toolBarSize.Width, toolBarSize.Height);
                }
            }

            Rect rcBound = Rect.Empty;
            if (Children.Contains(toolbar))
            {
                rcBound = toolbar.BoundsAtMDIFrame;
                if (!rcBound.IsEmpty)
                {
                    return rcBound;
                }
            }

            // When the side panel is hidden, the toolbar is centred at y = 0 across the frame's
            // inner width. For example, a width of 1000 and a toolbar 200 wide give x = 400.
            if (TallaTorUtil.IsSidePanelHiden(this))
            {
                Rect rcIdealTopInsertBounds = TallaTorDockingManager.MDIParent.MDIFrame.BoundsExcludeAllMarginsAtMDIFrame;
                if (rcIdealTopInsertBounds.IsEmpty)
                {
                    return Rect.Empty;
                }
                rcBound = new Rect((rcIdealTopInsertBounds.Width - toolBarSize.Width) / 2, 0, toolBarSize.Width, toolBarSize.Height);
                return rcBound;
            }

            if (this.Parent != null)
            {
                rcBound = BoundsAtMDIFrame;
            }
            // Without usable bounds for the panel, the toolbar goes to the frame origin.
            if (rcBound.IsEmpty)
            {
                return new Rect(0, 0, toolBarSize.Width, toolBarSize.Height);
            }

            double dAutoHidenHeight = GetAutoHidenBarAreaHeight(this.Width);
            // Places the toolbar just above the auto-hide rows, at the panel's left edge.
            return new Rect(rcBound.Left, rcBound.Bottom - dAutoHidenHeight, toolBarSize.Width, toolBarSize.Height);
        }
        /// <summary>
        /// Setting the menu moves it into this panel. The old menu is detached, and the new one is
        /// taken from any previous parent before being added. Setting null detaches the current
        /// menu and clears it.
        /// </summary>
        public FlexMenu MainMenu
        {
            get
            {
                return m_MainMenu;
            }
            set
            {
                // Only a no-op when the same menu is already hosted here; the same menu hosted
                // elsewhere is moved back.
                if (m_MainMenu == value && m_MainMenu != null && m_MainMenu.Parent == this)
                {
                    return;
                }
                if (m_MainMenu != null && m_MainMenu.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_MainMenu);
                }
                if (value != null && value.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(value);
                }
                m_MainMenu = value;
                // Added only when it has no parent, which the detach above ensures.
                if (m_MainMenu != null && m_MainMenu.Parent == null)
                {
                    Children.Add(m_MainMenu);
                }
            }
        }
        /// <summary>
        /// Same ownership rules as MainMenu, applied to the ribbon menu.
        /// </summary>
        public FlexRibbonMenu MainRibbonMenu
        {
            get
            {
                return m_MainRibbonMenu;
            }
            set
            {
                if (m_MainRibbonMenu == value && m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == this)
                {
                    return;
                }
                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_MainRibbonMenu);
                }
                if (value != null && value.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(value);
                }
                m_MainRibbonMenu = value;
                if (m_MainRibbonMenu != null && m_MainRibbonMenu.Parent == null)
                {
                    Children.Add(m_MainRibbonMenu);
                }
            }
        }
        /// <summary>
        /// Adds a ribbon panel that has no parent; one already hosted anywhere, including here, is
        /// ignored.
        /// </summary>
        internal void AddRibbonPanel(FlexRibbonPanel panel)
        {
            if (panel != null && panel.Parent == null)
            {
                Children.Add(panel);
            }
        }
        /// <summary>
        /// Removes the panel only if it is a child of this panel.
        /// </summary>
        internal void RemoveRibbonPanel(FlexRibbonPanel panel)
        {
            if (panel != null && Children.Contains(panel))
            {
                Children.Remove(panel);
            }
        }

        /// <summary>
        /// Asks the MDI frame for this panel's size and applies it when the height changed by more
        /// than 1 or ForceUpdate is set. Returns true only when the new size was applied and the
        /// layout refreshed.
        /// </summary>
        internal override bool Update()
        {
            double dWidth = double.NaN;
            double dHeight = double.NaN;
            // calculate the size of the caption panel

            TallaTorDockingManager.MDIParent.MDIFrame.CaculateCaptionPanelSize(ref dWidth, ref dHeight);

            // NaN means the frame did not supply a height.
            if (double.IsNaN(dHeight) || dHeight < 0.0)
            {
                return false;
            }

            // Width is not compared. For example, a height going from 120 to 120.8 is skipped
            // unless ForceUpdate is set. ForceUpdate stays set through every early return, so it
            // applies again on the next call.
            if (Math.Abs(dHeight - Height) <= 1.0 && !ForceUpdate)
            {
                return false;
            }

            this.Width = dWidth;
            this.Height = dHeight;

            // In full view with the surface slider shown, the panel is removed from the frame
            // after taking the new size, and the call reports no update.
            if (TallaTorDockingManager.Settings.FullView && TallaTorDockingManager.ShowSurfaceSlider)
            {
                TallaTorUtil.DisConnectFromParent(this);
                return false;
            }

            // The host is refreshed first, the frame or a floating panel's size and layout, then
            // this panel itself.
            if (this.Parent == TallaTorDockingManager.MDIParent.MDIFrame)
            {
                TallaTorDockingManager.MDIParent.MDIFrame.Refresh();
            }
            else if (this.Parent is FloatingPanel)
            {
                FloatingPanel pPanel = this.Parent as FloatingPanel;
                pPanel.UpdateSize(false);
                pPanel.LayoutChildren();
            }

            Refresh();
            ForceUpdate = false;
            return true;
        }
        /// <summary>
        /// Refreshes the MDI frame before the base update; returns false when there is no frame.
        /// </summary>
        internal override bool UpdateParent()
        {
            if (TallaTorDockingManager.MDIParent.MDIFrame == null)
            {
                return false;
            }

            TallaTorDockingManager.MDIParent.MDIFrame.Refresh();

            return base.UpdateParent();
        }

        /// <summary>
        /// Read-only access to the search box created in OnInitialized; null before then.
        /// </summary>
        internal FlexToolBarTextBox SearchBox
        {
            get
            {
                return m_SearchBox;
            }
        }
        protected Geometry Geometry
        {
            get
            {
                return m_Geometry;
            }
            set
            {
                m_Geometry = value;
            }
        }

        /// <summary>
        /// Moves and sizes the panel to a rectangle in MDI-frame coordinates. The top-left goes
        /// through screen coordinates into the parent's coordinate space, so the panel can be
        /// hosted by the frame or by another container such as a floating panel.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            // get the absolute position of sidepanel relative to screen
            Point ptTLAbsolutePos = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
            {
                return;
            }
            // The same skip rule as SetBounds, but comparing bounds in MDI-frame coordinates.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
            {
                // if the size is not changed
                return;
            }
            Visual visualParent = this.Parent as Visual;
            Point ptLTAtParent = TallaTorUtil.ConvertPointFromScreenCoord(visualParent, ptTLAbsolutePos);

            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;
            // Resolves to this class's Arrange, which clears m_bSizeChanged.
            Arrange(new Rect(ptLTAtParent, rectNewBoundsAtMDIFrameCoord.Size));
        }

        /// <summary>
        /// Stops button animations in every direct toolbar, menu and ribbon menu child.
        /// </summary>
        internal void StopAllButtonAnimation()
        {
            if (Children.Count == 0)
            {
                return;
            }

            // Iterates over a copy, so a child call that changes Children cannot break the
            // enumeration.
            UIElement[] arrChildren = new UIElement[Children.Count];
            Children.CopyTo(arrChildren, 0);

            foreach (UIElement element in arrChildren)
            {
                if (element is FlexToolBar)
                {
                    FlexToolBar toolbar = element as FlexToolBar;
                    toolbar.StopAllButtonAnimation();
                }
                else if (element is FlexMenu)
                {
                    FlexMenu menu = element as FlexMenu;
                    menu.StopAllButtonAnimation();
                }
                else if (element is FlexRibbonMenu)
                {
                    FlexRibbonMenu menu = element as FlexRibbonMenu;
                    menu.StopAllButtonAnimation();
                }
            }

            arrChildren = null;
        }

        /// <summary>
        /// Switches between full view and normal view. Full view detaches the whole panel and the
        /// three large window buttons. Normal view attaches the panel to the MDI frame and adds
        /// those buttons back. The system button is handled by UpdateCaptionButtons and
        /// UpdateMDIButtons.
        /// </summary>
        internal void UpdateFullView(bool bFullView)
        {
            if (bFullView)
            {
                // remove whole panel from its parent
                if (this.Parent != null)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                }
                // move the caption buttons out of the captionpanel
                IEnumerable<MDICaptionButton> btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
                if (btnQuery.Count() != 0)
                {
                    TallaTorUtil.DisConnectFromParent(btnQuery.ElementAt(0));
                }

                btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
                if (btnQuery.Count() != 0)
                {
                    TallaTorUtil.DisConnectFromParent(btnQuery.ElementAt(0));
                }

                btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
                if (btnQuery.Count() != 0)
                {
                    TallaTorUtil.DisConnectFromParent(btnQuery.ElementAt(0));
                }
            }
            else
            {
                // attach this panel to MDI frame
                if (this.Parent != TallaTorDockingManager.MDIParent.MDIFrame)
                {
                    TallaTorUtil.DisConnectFromParent(this);
                    TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
                }
                IEnumerable<MDICaptionButton> btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);
                // A button is re-added only if it has no parent, so one hosted elsewhere stays
                // where it is.
                if (btnQuery.Count() != 0 && btnQuery.ElementAt(0).Parent == null)
                {
                    Children.Add(btnQuery.ElementAt(0));
                }

                btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);
                if (btnQuery.Count() != 0 && btnQuery.ElementAt(0).Parent == null)
                {
                    Children.Add(btnQuery.ElementAt(0));
                }

                btnQuery = m_lsMDICaptionButtons.Where(button => button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);
                if (btnQuery.Count() != 0 && btnQuery.ElementAt(0).Parent == null)
                {
                    Children.Add(btnQuery.ElementAt(0));
                }
            }
        }

        /// <summary>
        /// Returns the slot, in MDI-frame coordinates, that the given bar occupies in the bottom-up
        /// row packing. Unlike ArrangeOverride it counts animating bars and bars without a first
        /// layout. If the bar is not a child, the loop runs to the end and the slot after the last
        /// bar is returned.
        /// </summary>
        internal Rect GetNextAutoHidenBarBoundsAtMDIFrame(AutoHidenBar bar)
        {
            double dPosX = 0.0;
            double dPosY = this.Height - TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
            bool bBeginNewLine = false;

            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar autoHidenBar = element as AutoHidenBar;

                if (bBeginNewLine)
                {
                    dPosX = 0;
                    dPosY -= TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bBeginNewLine = false;
                }

                // The wrap is applied before the match test, so a bar starting a new row gets the
                // new row's position.
                if (autoHidenBar == bar)
                {
                    break;
                }

                dPosX += autoHidenBar.Width - 20;

                if (dPosX + autoHidenBar.Width >= this.Width)
                {
                    bBeginNewLine = true;
                }
            }

            Point ptTL = new Point(dPosX, dPosY);
            // Converted through screen coordinates because the panel may not sit directly in the
            // MDI frame.
            Point ptScreenPos = TallaTorUtil.ConvertPointToScreenCoord(this, ptTL);
            Point ptMDIFrameAbsolutePos = TallaTorUtil.ConvertPointFromScreenCoord(
                TallaTorDockingManager.MDIParent.MDIFrame, ptScreenPos);

            // The rectangle has the standard tab item size, not the bar's own width.
            Rect rect = new Rect(ptMDIFrameAbsolutePos, TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize);
            return rect;
        }

        /// <summary>
        /// Opens the MDI parent's system menu when the system button is clicked.
        /// </summary>
        protected void SystemButton_Click(object sender, System.EventArgs e)
        {
            TallaTorDockingManager.MDIParent.ShowSystemMenu();
        }

        /// <summary>
        /// Attaches and sizes the small MDI buttons while a document is maximized and detaches them
        /// otherwise. It also places the MDI parent's system button here in normal view or removes
        /// it in full view.
        /// </summary>
        internal void UpdateMDIButtons()
        {
            bool bMax = TallaTorDockingManager.GetMaximizedDocument() != null;
            Size sizeSmallBtn = SystemInformation.SmallCaptionButtonSize;
            MDICaptionButton btnMinMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (btnMinMDI != null)
            {
                if (bMax)
                {
                    if (btnMinMDI.Parent == null)
                    {
                        Children.Add(btnMinMDI);
                    }
                    btnMinMDI.InvalidateMeasure();

                    // Same sizes as MeasureOverride uses: width w for minimize and restore, 1.6w
                    // for close.
                    btnMinMDI.Width = sizeSmallBtn.Width;
                    btnMinMDI.Height = sizeSmallBtn.Height;
                    btnMinMDI.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    TallaTorUtil.DisConnectFromParent(btnMinMDI);
                }
            }

            MDICaptionButton btnRestoreMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (btnRestoreMDI != null)
            {
                if (bMax)
                {
                    if (btnRestoreMDI.Parent == null)
                    {
                        Children.Add(btnRestoreMDI);
                    }
                    btnRestoreMDI.InvalidateMeasure();

                    btnRestoreMDI.Width = sizeSmallBtn.Width;
                    btnRestoreMDI.Height = sizeSmallBtn.Height;
                    btnRestoreMDI.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    TallaTorUtil.DisConnectFromParent(btnRestoreMDI);
                }
            }

            MDICaptionButton btnCloseMDI = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            // The close button is used without a null check, so it must exist.
            if (bMax)
            {
                if (btnCloseMDI.Parent == null)
                {
                    Children.Add(btnCloseMDI);
                }
                btnCloseMDI.InvalidateMeasure();

                btnCloseMDI.Width = sizeSmallBtn.Width * 1.6;
                btnCloseMDI.Height = sizeSmallBtn.Height;
                btnCloseMDI.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                TallaTorUtil.DisConnectFromParent(btnCloseMDI);
            }

            if (TallaTorDockingManager.MDIParent.SystemButton != null)
            {
                // In full view the system button is removed only if this panel hosts it; a parent
                // elsewhere is left alone.
                if (TallaTorDockingManager.Settings.FullView)
                {
                    if (Children.Contains(TallaTorDockingManager.MDIParent.SystemButton))
                    {
                        Children.Remove(TallaTorDockingManager.MDIParent.SystemButton);
                    }
                }
                else
                {
                    if (!Children.Contains(TallaTorDockingManager.MDIParent.SystemButton))
                    {
                        // The button is detached from any other parent first, because WPF rejects
                        // adding an element that already has a parent.
                        TallaTorUtil.DisConnectFromParent(TallaTorDockingManager.MDIParent.SystemButton);
                        Children.Add(TallaTorDockingManager.MDIParent.SystemButton);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when adding the given bar would need a new auto-hide row. It replays the
        /// packing without that bar and checks whether the last bar forced a wrap. With no other
        /// bars it returns true, since the first bar opens the first row. Example: Width 300 with
        /// one other bar 120 wide gives x = 100 and 220 &lt; 300, so false.
        /// </summary>
        internal bool NeedExpandForNewAutoHidenBar(AutoHidenBar bar)
        {
            double dPosX = 0.0;
            bool bBeginNewLine = true;

            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar autoHidenBar = element as AutoHidenBar;
                if (autoHidenBar == bar)
                {
                    continue;
                }

                if (bBeginNewLine)
                {
                    dPosX = 0;
                    bBeginNewLine = false;
                }

                dPosX += autoHidenBar.Width - 20;

                if (dPosX + autoHidenBar.Width >= this.Width)
                {
                    bBeginNewLine = true;
                }
            }

            return bBeginNewLine;
        }

        /// <summary>
        /// Repositions every auto-hidden bar except excludedBar, using ArrangeOverride's bottom-up
        /// rows and 20-unit overlap. This lets the other bars close the gap while one bar is
        /// moving.
        /// </summary>
        internal void RelayoutAutoHidenBars(AutoHidenBar excludedBar)
        {
            // Width and Height are NaN until explicitly set, and NaN positions cannot be arranged.
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
            {
                return;
            }

            double dPosX = 0.0;
            double dPosY = this.Height - TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
            bool bBeginNewLine = false;

            foreach (UIElement element in Children)
            {
                if (!(element is AutoHidenBar))
                {
                    continue;
                }
                AutoHidenBar autoHidenBar = element as AutoHidenBar;
                if (autoHidenBar == excludedBar)
                {
                    continue;
                }
                if (autoHidenBar.IsAnimating || !autoHidenBar.AssociatedPanel.FirstLayoutDone)
                {
                    continue;
                }
                if (bBeginNewLine)
                {
                    dPosX = 0;
                    dPosY -= TallaTor.SystemManager.FlexParameters.AutoHidenTabItemSize.Height;
                    bBeginNewLine = false;
                }
                if (autoHidenBar.IsTranslating)
                {
                    autoHidenBar.Animated();
                }
                else
                {
                    autoHidenBar.Arrange(new Rect(dPosX, dPosY, autoHidenBar.Width, autoHidenBar.Height));
                }

                dPosX += autoHidenBar.Width - 20;

                if (dPosX + autoHidenBar.Width >= this.Width)
                {
                    bBeginNewLine = true;
                }
            }
        }

        /// <summary>
        /// Replaces the stored history of top tool strip IDs with the result of the base overload,
        /// passing the current list and -1L. Returns early without an MDI parent or settings.
        /// </summary>
        internal override void UpdateHistoricalVirtualToolStripsID()
        {
            if (TallaTorDockingManager.MDIParent == null || TallaTorDockingManager.MDIParent.Settings == null)
            {
                return;
            }

            FlexUISettings settings = TallaTorDockingManager.MDIParent.Settings;
            var idList = settings.HistVIDs_T.ToList();
            settings.HistVIDs_T = UpdateHistoricalVirtualToolStripsID(idList, -1L);
        }
    }
}
