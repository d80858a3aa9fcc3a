/*
 * Animates a group of related toolbars between a start and an end rectangle in MDI-frame
 * coordinates, clipping each bar to the visible part of its virtual tool strip as it slides.
 * BeginRelatedToolBarsTranslation sets the step budget, AnimatedRelatedBars moves every related
 * bar one step, ShiftRelatedToolBars moves their end targets, and StopAnimatedToolBar resets the
 * shared animation state once the last pending translation ends. The rest of the partial class
 * keeps toolbar identity, docking style, title and item IDs in step with the stored TSSettings and
 * reacts to size and font changes. It also works out where the caption-bar pieces (close button,
 * add/remove button, title) sit for each docking side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Specialized;
using Microsoft.Windows.Design;
using System.ComponentModel;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using System.Windows.Automation.Peers;
using TallaTor.MathUtil;



namespace TallaTor
{
    // the base class for all the toolbars , only deal with docking status
    public partial class FlexToolBar : System.Windows.Controls.Panel
    {   
        /// <summary>
        /// Undoes one BeginTranslation. While IsAnimating is still true it returns after the
        /// decrement and leaves all state alone. Otherwise shared state is reset only once
        /// Translate drops to zero.
        /// </summary>
        internal void StopAnimatedToolBar()
        {
            Translate--;
            if (IsAnimating)
                return;

            // Overlapping translations add up and are reset together. Example: two
            // BeginTranslation(10) calls give Translate 2 and MaxTranslateSteps 20. The first stop
            // leaves Translate at 1 and resets nothing; the second brings it to 0 and clears
            // everything.
            if (Translate <= 0)
            {
                m_lsRelatedToolBars.Clear();
                // Emptying both rectangles turns AnimatedRelatedBar and ShiftRelatedToolBar into
                // no-ops until new start and end bounds are assigned.
                m_rectStartAnimationBoundsAtMDIFrame = Rect.Empty;
                m_rectEndAnimationBoundsAtMDIFrame = Rect.Empty;
                MaxTranslateSteps = 0;
                CurrentTranslateStep = 0;
            }
        }
        
        /// <summary>
        /// Moves every bar in m_lsRelatedToolBars one step forward, or backward when bReverse is
        /// true. It does nothing unless the FullView setting is on.
        /// </summary>
        internal void AnimatedRelatedBars(bool bReverse)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            foreach (FlexToolBar toolbar in m_lsRelatedToolBars)
            {
                toolbar.AnimatedRelatedBar(bReverse);
            }
        }

        /// <summary>
        /// The step counter changes only when both animation rectangles are set, so a bar without
        /// bounds keeps its step. It then redraws at the new step.
        /// </summary>
        internal void AnimatedRelatedBar(bool bReverse)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_rectStartAnimationBoundsAtMDIFrame.IsEmpty || m_rectEndAnimationBoundsAtMDIFrame.IsEmpty)
                return;

            if (bReverse)
                CurrentTranslateStep--;
            else
                CurrentTranslateStep++;

            AnimatedRelatedBar();
        }

        /// <summary>
        /// Places the bar at the current step by linear interpolation between the start and end
        /// rectangles, using CurrentTranslateStep / MaxTranslateSteps. Only the position and length
        /// along the docking axis are interpolated; the cross-axis position and thickness stay at
        /// their start values. The result is shifted by the split offset, applied through
        /// SetBoundsAtMDIFrameCoord, and then clipped against the virtual tool strip through
        /// VisibleArea.
        /// </summary>
        internal void AnimatedRelatedBar()
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_rectStartAnimationBoundsAtMDIFrame.IsEmpty || m_rectEndAnimationBoundsAtMDIFrame.IsEmpty)
                return;


            double dAnimatedWidth = 0, dAnimatedHeight = 0;
            double dAnimatedLeft = 0, dAnimatedTop = 0;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:

                    // Horizontal bars slide horizontally. Example: start X 100, end X 300, step 5
                    // of 20 gives 100 + 200 * 5 / 20 = 150. Width is interpolated the same way,
                    // while Top and Height stay at the start rectangle's values.
                    dAnimatedLeft = m_rectStartAnimationBoundsAtMDIFrame.X + (m_rectEndAnimationBoundsAtMDIFrame.X
                        - m_rectStartAnimationBoundsAtMDIFrame.X)
                        * CurrentTranslateStep / MaxTranslateSteps;
                    dAnimatedTop = m_rectStartAnimationBoundsAtMDIFrame.Y;

                    dAnimatedWidth = m_rectStartAnimationBoundsAtMDIFrame.Width + (m_rectEndAnimationBoundsAtMDIFrame.Width
                        - m_rectStartAnimationBoundsAtMDIFrame.Width) * CurrentTranslateStep / MaxTranslateSteps;
                    dAnimatedHeight = m_rectStartAnimationBoundsAtMDIFrame.Height;

                    break;

                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:

                    dAnimatedLeft = m_rectStartAnimationBoundsAtMDIFrame.Left;
                    // Vertical counterpart: Y and Height are interpolated, while Left and Width
                    // stay at the start rectangle's values.
                    dAnimatedTop = m_rectStartAnimationBoundsAtMDIFrame.Y + (m_rectEndAnimationBoundsAtMDIFrame.Y
                        - m_rectStartAnimationBoundsAtMDIFrame.Y)
                        * CurrentTranslateStep / MaxTranslateSteps;

                    dAnimatedWidth = m_rectStartAnimationBoundsAtMDIFrame.Width;
                    dAnimatedHeight = m_rectStartAnimationBoundsAtMDIFrame.Height + (m_rectEndAnimationBoundsAtMDIFrame.Height
                        - m_rectStartAnimationBoundsAtMDIFrame.Height) * CurrentTranslateStep / MaxTranslateSteps;

                    break;
            }

            // A frame whose interpolated size is zero or negative is skipped entirely, so the bar
            // keeps its previous bounds and clip.
            if (dAnimatedWidth <= 0 || dAnimatedHeight <= 0)
                return;

            // When ScreenSplitPos is NaN no offset is added. Otherwise the frame height minus the
            // split position is added to the top. Example: Height 800, ScreenSplitPos 600 gives
            // +200.
            double constOffset = double.IsNaN(TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos) ? 0 : TallaTorDockingManager.MDIParent.MDIFrame.Height
                - TallaTorDockingManager.MDIParent.MDIFrame.ScreenSplitPos;

            Rect rectCurrentBoundsAtMDIFrameCoord = new Rect(
                dAnimatedLeft, dAnimatedTop + constOffset, dAnimatedWidth, dAnimatedHeight
                );

            // If the bar has no parent yet, this call only records PendingLocation. The panel
            // insertion further down then lets the next frame arrange the bar properly.
            this.SetBoundsAtMDIFrameCoord(rectCurrentBoundsAtMDIFrameCoord);
            
            // If no virtual tool strip matches VirtualID, the bar keeps its new bounds and its
            // VisibleArea is left untouched.
            VirtualToolStrip toolstrip = TallaTorDockingManager.GetVirtualToolStripByID(VirtualID);
            if (toolstrip != null)
            {
                // dAnimateX/dAnimateY give the offset inside the bar where the visible part
                // begins. The width and height start at the full animated size and shrink by
                // whatever hangs past either end of the strip.
                bool bNeedIntersect = false;
                double dAnimateX = 0, dAnimateY = 0, dAnimateWidth = dAnimatedWidth, dAnimateHeight = dAnimatedHeight;
                Rect rectVirtualToolStrip = toolstrip.BoundsAtMDIFrame;


                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.TOP:
                    case FLEX_DOCKING_ALIGN.BOTTOM:

                        // if any of the scrollbars is showing, it's actual width of virtualtoobar is reduced.
                        if (toolstrip.TopLeftScrollBar.Parent != null)
                        {
                            // Rect is a value type, so these edits change only the local copy and
                            // not the toolstrip's own bounds. A leading scroll bar that is
                            // attached (Parent set) moves the start forward and shortens the
                            // strip; a trailing one only shortens it.
                            rectVirtualToolStrip.X += SystemInformation.ToolBarScrolBarThickness;
                            rectVirtualToolStrip.Width -= SystemInformation.ToolBarScrolBarThickness;
                        }

                        if (toolstrip.BottomRightScrollBar.Parent != null)
                        {
                            rectVirtualToolStrip.Width -= SystemInformation.ToolBarScrolBarThickness;
                        }
                        
                        // Example: strip X 50, bar left 30, width 100 gives dAnimateX 20 and a
                        // width of 80, so the first 20 units of the bar are hidden.
                        if (rectCurrentBoundsAtMDIFrameCoord.Left < rectVirtualToolStrip.X)
                        {
                            bNeedIntersect = true;
                            dAnimateX = rectVirtualToolStrip.X - rectCurrentBoundsAtMDIFrameCoord.Left;
                            dAnimateWidth -= dAnimateX;
                        }
                        

                        // Example: strip right edge 400, bar right edge 430 takes 30 off the
                        // visible width. Both ends can be trimmed in the same frame.
                        if (rectCurrentBoundsAtMDIFrameCoord.Right > rectVirtualToolStrip.Right)
                        {
                            bNeedIntersect = true;
                            dAnimateWidth -= (rectCurrentBoundsAtMDIFrameCoord.Right - rectVirtualToolStrip.Right);
                        }

                        break;

                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:

                        // Vertical counterpart: the scroll bars adjust the strip's Y and Height,
                        // and the top and bottom overhang trim the visible height.
                        if (toolstrip.TopLeftScrollBar.Parent != null)
                        {
                            rectVirtualToolStrip.Y += SystemInformation.ToolBarScrolBarThickness;
                            rectVirtualToolStrip.Height -= SystemInformation.ToolBarScrolBarThickness;
                        }
                        

                        if (toolstrip.BottomRightScrollBar.Parent != null)
                        {
                            rectVirtualToolStrip.Height -= SystemInformation.ToolBarScrolBarThickness;
                        }

                        if (rectCurrentBoundsAtMDIFrameCoord.Top < rectVirtualToolStrip.Y)
                        {
                            bNeedIntersect = true;
                            dAnimateY = rectVirtualToolStrip.Y - rectCurrentBoundsAtMDIFrameCoord.Top;
                            dAnimateHeight -= dAnimateY;
                        }

                        if (rectCurrentBoundsAtMDIFrameCoord.Bottom > rectVirtualToolStrip.Bottom)
                        {
                            bNeedIntersect = true;
                            dAnimateHeight -= (rectCurrentBoundsAtMDIFrameCoord.Bottom - rectVirtualToolStrip.Bottom);
                        }


                        break;

                    // Any other docking value returns here, after the bounds are already applied
                    // but before any clipping or panel insertion.
                    default:
                        return;
                }

                // The bar is put into the toolstrip's parent panel only when needed, which makes
                // it a sibling of the virtual strip.
                Panel panel = toolstrip.Parent as Panel;
                if (bNeedIntersect)
                {
                    // A bar lying wholly outside the strip gets a zero-size VisibleArea and is not
                    // added to the panel. This is distinct from Rect.Empty, which the else branch
                    // sets when nothing overhangs.
                    if (dAnimateWidth <= 0 || dAnimateHeight <= 0)
                    {
                        this.VisibleArea = new Rect(0, 0, 0, 0);
                        return;
                    }

                    if (this.Parent == null)
                        panel.Children.Add(this);

                    this.VisibleArea = new Rect(dAnimateX, dAnimateY,
                        dAnimateWidth, dAnimateHeight
                        );
                    
                }
                else
                {
                    if (this.Parent == null)
                        panel.Children.Add(this);
                    VisibleArea = Rect.Empty;
                }

            }

        }

        /// <summary>
        /// Passes the step budget to every related bar. Call it before AnimatedRelatedBars, because
        /// MaxTranslateSteps is the divisor of the interpolation.
        /// </summary>
        internal void BeginRelatedToolBarsTranslation(int nMaxTranslateSteps)
        {
            foreach (FlexToolBar toolbar in m_lsRelatedToolBars)
            {
                toolbar.BeginTranslation(nMaxTranslateSteps);
            }

        }

        /// <summary>
        /// Adds to the step budget instead of replacing it and counts one more pending translation.
        /// Each call should be matched by a StopAnimatedToolBar.
        /// </summary>
        internal void BeginTranslation(int nMaxTranslateSteps)
        {
            MaxTranslateSteps += nMaxTranslateSteps;
            Translate++;
        }

        /// <summary>
        /// Moves the end target of every related bar by dOffset along the axis of nDock, which is
        /// passed in rather than taken from each bar. Only in FullView.
        /// </summary>
        protected void ShiftRelatedToolBars(FLEX_DOCKING_ALIGN nDock, double dOffset)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            foreach (FlexToolBar toolbar in m_lsRelatedToolBars)
            {
                toolbar.ShiftRelatedToolBar(nDock, dOffset);
            }
        }

        /// <summary>
        /// Only the end rectangle moves, so the remaining steps interpolate toward the new target
        /// from the unchanged start. Bars without both rectangles set are ignored.
        /// </summary>
        protected void ShiftRelatedToolBar(FLEX_DOCKING_ALIGN nDock, double dOffset)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;

            if (m_rectStartAnimationBoundsAtMDIFrame.IsEmpty || m_rectEndAnimationBoundsAtMDIFrame.IsEmpty)
                return;

            switch (nDock)
            {
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:

                    m_rectEndAnimationBoundsAtMDIFrame.X += dOffset;

                    break;

                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:

                        m_rectEndAnimationBoundsAtMDIFrame.Y += dOffset;
                    
                    break;
            }
        }

        /// <summary>
        /// Static dependency-property callback: it ignores senders that are not a FlexToolBar and
        /// forwards to the virtual instance method so subclasses can override it. The font
        /// callbacks below use the same pattern.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.WidthChangedEvent();
        }

        /// <summary>
        /// Setting m_bSizeChanged stops SetBoundsAtMDIFrameCoord from skipping a re-arrange when
        /// the bounds look unchanged. Only in design mode, and only if m_rectBounds already has a
        /// value, is the new Width copied into it.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
            if (!DesignMode || m_rectBounds.IsEmpty)
                return;

            m_rectBounds.Width = Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.HeightChangedEvent();
        }

        /// <summary>
        /// Height counterpart of WidthChangedEvent: it sets the same flag and copies Height into
        /// m_rectBounds under the same design-mode condition.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
            if (!DesignMode || m_rectBounds.IsEmpty)
                return;

            m_rectBounds.Height = Height;
        }

        /// <summary>
        /// For PANEL and DOCUMENT parent types the owner is the grandparent (Parent's Parent), cast
        /// to FlexPanel or FlexDocument. The method returns silently if either level is missing.
        /// Every other parent type is removed through MDIParent.
        /// </summary>
        protected void RemoveFromParentVirtualToolStrip()
        {
            switch (ParentType)
            {
                case TOOLBAR_PARENT_TYPE.PANEL:
                    if (this.Parent == null)
                        return;
                    if ((this.Parent as FrameworkElement).Parent == null)
                        return;
                    FlexPanel panel = (this.Parent as FrameworkElement).Parent as FlexPanel;
                    panel.RemoveToolBar(this);
                    break;

                case TOOLBAR_PARENT_TYPE.DOCUMENT:
                    if (this.Parent == null)
                        return;
                    if ((this.Parent as FrameworkElement).Parent == null)
                        return;
                    FlexDocument doc = (this.Parent as FrameworkElement).Parent as FlexDocument;
                    doc.RemoveToolBar(this);

                    break;

                default:
                    TallaTorDockingManager.MDIParent.RemoveToolBar(this);
                    break;
            }
        }

        /// <summary>
        /// Does nothing until MDIParent has finished its first layout, and only when the stored
        /// undocked location is invalid. It picks a point from the primary screen size for each
        /// docking side. Only NONE also moves the bar now, preferring PendingLocation. Example: a
        /// 1920x1080 screen with no pending location gives (240, 135).
        /// </summary>
        protected virtual void SetDefaultLocation()
        {
            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
                return;

            double dSystemWidth = SystemInformation.PrimaryScreenWidth;
            double dSystemHeight = SystemInformation.PrimaryScreenHeight;
            
            bool bIsDocked = this.IsDocked();

            if (MyUtil.IsPointInvalid(ToolBarLocation_UnDocked))
            {
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                        ToolBarLocation_UnDocked = new Point(0, 0);
                        break;
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        ToolBarLocation_UnDocked = new Point(dSystemWidth / 2, 0);
                        break;
                    case FLEX_DOCKING_ALIGN.TOP:
                        ToolBarLocation_UnDocked = new Point(dSystemWidth / 2, 0);
                        break;
                    case FLEX_DOCKING_ALIGN.BOTTOM:
                        ToolBarLocation_UnDocked = new Point(dSystemWidth / 2, dSystemHeight / 2);
                        break;
                    case FLEX_DOCKING_ALIGN.CENTER:
                        ToolBarLocation_UnDocked = new Point(dSystemWidth / 2, dSystemHeight / 2);
                        break;
                    case FLEX_DOCKING_ALIGN.NONE:
                        if (MyUtil.IsPointInvalid(PendingLocation))
                        {
                            ToolBarLocation_UnDocked = new Point(dSystemWidth / 8, dSystemHeight / 8);
                            this.Location = ToolBarLocation_UnDocked;
                        }
                        else
                        {
                            ToolBarLocation_UnDocked = PendingLocation;
                            this.Location = PendingLocation;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards the ID replacement to m_AnimateToolBar when FullView is on and that object
        /// exists.
        /// </summary>
        internal void ReplaceTranslationID(long nBeReplacedID, long nID)
        {
            if (!TallaTorDockingManager.Settings.FullView)
                return;
            if (m_AnimateToolBar == null)
                return;
            m_AnimateToolBar.ReplaceTranslationID(nBeReplacedID, nID);
        }

        /// <summary>
        /// Writes this toolbar's item ID list into settings. With customization off it stores a
        /// fresh copy of the default IDs, so settings does not share the toolbar's array, or null
        /// when there are none. With customization on it builds the list from the current Items.
        /// </summary>
        internal void UpdateItemsInfoForSettings(ref TSSettings settings)
        {
            if (settings == null)
                return; 

            // attention! if some items of this toolbar changed, you should also update the whole settings of that bar!
            // do it during drag or parent toolbar switch operations 

            if (!TorsaVoToolItemManager.Customizationable)
            {
                // use default value!
                if (m_lsDefaultItemIDs != null && m_lsDefaultItemIDs.Length > 0)
                { 
                    // create new id array
                    settings.ItemIDs = new long[m_lsDefaultItemIDs.Length];
                    m_lsDefaultItemIDs.CopyTo(settings.ItemIDs, 0);
                }
                else
                    settings.ItemIDs = null;
            }
            else
            {
                int nItemCnt = Items.Count();
                // An empty toolbar stores null rather than an empty array.
                if (nItemCnt == 0)
                {
                    settings.ItemIDs = null;
                    return; 
                }

                List<long> lsIDs = new List<long>();
                // A cloned button is saved under its original's ID, other elements are saved as -1
                // so positions are kept, and null elements are dropped. Example: [button 7,
                // separator, clone of 9] gives [7, -1, 9].
                foreach (UIElement elem in Items)
                {
                    if (elem != null)
                    {
                        if (elem is FlexToolBarBaseButton)
                        {
                            FlexToolBarBaseButton button = elem as FlexToolBarBaseButton;

                            long nID = button.ID;
                            if (button.IsClonedItem)
                                nID = button.OriginalButton.ID;
                            lsIDs.Add(nID);
                        }
                        else
                            lsIDs.Add(-1);
                    }
                   
                }
                // The list can still be empty here when every element is null, and that case also
                // stores null.
                if (lsIDs.Count > 0)
                {
                    settings.ItemIDs = new long[lsIDs.Count];
                    lsIDs.CopyTo(settings.ItemIDs);

                }
                else
                    settings.ItemIDs = null;

            }
        }

        
        /// <summary>
        /// Unwraps a clone to its original first. A FlexMenuItem becomes a new drop-down button if
        /// it is a submenu, or a new plain button otherwise. Any other item is returned as the same
        /// original instance, not a new one.
        /// </summary>
        private FlexToolBarBaseButton GenerateItem(FlexToolBarBaseButton sourceButton)
        {
            // extract original button out of a cloned button first!
            FlexToolBarBaseButton item = sourceButton.OriginalButton == null ?
                sourceButton : sourceButton.OriginalButton;

            if (item is FlexMenuItem)
            {
                FlexMenuItem menuitem = item as FlexMenuItem;
                if (menuitem.IsSubMenu)
                {
                    FlexToolBarDropDownButton newbutton = new FlexToolBarDropDownButton(item);
                    return newbutton;
                }
                else
                {
                    FlexToolBarButton newbutton = new FlexToolBarButton((FlexToolBarBaseButton)menuitem);
                    return newbutton;
                }

            }
            else
                return item;
        }
        
        private static void FontSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.FontSizeChangedCallback(e);
        }

        /// <summary>
        /// Changes that arrive before IsInitialized are not handled here. Otherwise size is
        /// recalculated first and Refresh runs second; the other font callbacks below follow the
        /// same order.
        /// </summary>
        protected virtual void FontSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                this.ReCalculateSize();
                this.Refresh();
            }
        }

        private static void FontStyleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.FontStyleChangedCallback(e);
        }

        protected virtual void FontStyleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                this.ReCalculateSize();
                this.Refresh();
            }
        }

        private static void FontChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.FontChangedCallback(e);
        }

        protected virtual void FontChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                this.ReCalculateSize();
                this.Refresh();
            }
        }

        private static void FontWeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.FontWeightChangedCallback(e);
        }

        protected virtual void FontWeightChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                this.ReCalculateSize();
                this.Refresh();
            }
        }

        private static void FontColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBar))
                return;

            FlexToolBar ctrl = sender as FlexToolBar;
            ctrl.FontColorChangedCallback(e);
        }

        protected virtual void FontColorChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // The brush is rebuilt even before initialization, so FontBrush always matches
            // FontColor when the bar is first drawn.
            FontBrush = new SolidColorBrush(FontColor);
            if (IsInitialized)
            {
                this.ReCalculateSize();
                this.Refresh();
            }
        }

        /// <summary>
        /// Refreshes only the buttons that currently have a parent, then refreshes the bar itself
        /// last.
        /// </summary>
        internal void RefreshChildren()
        {
            foreach (UIElement elem in Items)
            {
                FlexToolBarBaseButton button;
                if (elem is FlexToolBarBaseButton)
                {
                    button = elem as FlexToolBarBaseButton;
                    if (button.Parent != null)
                        button.Refresh();
                }
            }

            this.Refresh();
        }

        /// <summary>
        /// Ends the timer-driven animation, which is separate from the translation counters above.
        /// It destroys the timer, marks the cycle as executed and resets the step to 0.
        /// </summary>
        internal void StopAnimation()
        {
            DestroyAnimationTimer();
            m_bAnimationCycleExecuted = true;
            m_nAnimationStep = 0;
        }

        public event NotifyCollectionChangedEventHandler VisualChildrenChanged;
        
        public event DockStyleChangedEventHandler DockStyleChanged;
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected internal bool DesignMode
        {
            get
            {
                // Reads the WPF designer flag attached to this element. Many members below take a
                // shortcut when it is true.
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        [Category("Identity")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
        public virtual long ID
        {
            get
            {
                return m_nID;
            }
            // When another bar already holds this ID, a hibernant holder is destroyed and removed
            // from the registry (with a forced collection); otherwise this bar is marked
            // Discarded. The ID is assigned in either case. At runtime the setter then derives
            // AllowDrop from layout persistence, updates the settings ID after the first layout,
            // and moves the next-ID counter forward.
            set
            {
                FlexToolBar toolbar = TallaTorDockingManager.GetToolBarFromAllPlacesByID(value);
                if (toolbar != null && toolbar != this)
                {
                    if (toolbar.Hibernant)
                    {
                        // free up hibernant bar first!
                        toolbar.Destroy();
                        TallaTorDockingManager.RemoveHibernantToolBarByID(value);
                        toolbar = null;
                        System.GC.Collect();
                    }
                    else
                    {
                        // not a hibernant, it's a duplicated ID, discard it!
                        Discarded = true;
                    }
                }
                    
                m_nID = value;

                if (DesignMode)
                    return;
            
                bool bCanBeDragged = ResourcesManager.IsObjectLayoutPersistent(ID);
                AllowDrop = bCanBeDragged;

                if (ToolBarSettings != null && FirstLayoutDone)
                    ToolBarSettings.ID = value;

                // restore next count
                if (!DesignMode)
                {
                    // Example: with NextToolbarID at 50, assigning 60 sets the counter to 61.
                    // Assigning 40 leaves the counter alone and goes to the range check below.
                    if (m_nID >= SystemManager.FlexParameters.NextToolbarID)
                        SystemManager.FlexParameters.SetNextToolbarID(m_nID + 1);
                    else
                    {
                        // Only IDs below the counter reach this check. Bars not created by
                        // TallaTorSuite with an ID under m_nUserDefinedControlStartID get a
                        // message box, and then the setter throws after m_nID is already stored.
                        if (!CreatedByTallaTorSuite && ID < FlexConstants.m_nUserDefinedControlStartID)
                        {
                            string csMsgToolTip = "The assigned toolbar ID " + ID.ToString()
                                + " is within the system reserved range ( 0 to "
                                + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\n";

                            csMsgToolTip += "Please select other number as a toolbar ID!";

                            MessageBox.Show(csMsgToolTip,"Error!",
                                MessageBoxButton.OK,MessageBoxImage.Error);
                            throw new Exception(csMsgToolTip);
                        }
                        
                    }
                        
                }
                     

            }
        }

        [Browsable(false)]
        internal bool Discarded
        {
            get
            {
                return m_bDiscarded;
            }
            set
            {
                m_bDiscarded = value;
            }
        }

        /// <summary>
        /// Gates the writes into ToolBarSettings made by the ID, FlexDock and Text setters. Changes
        /// made before the first layout are not copied into the settings.
        /// </summary>
        [Browsable(false)]
        internal bool FirstLayoutDone
        {
            get
            {
                return m_bFirstLayoutDone;
            }
            set
            {
                m_bFirstLayoutDone = value;
            }
        }

        // the major property of a toolbar, which determines how toolbar are docked
        // LEFT,RIGHT,TOP,BOTTOM,CENTER or NONE? default value is NONE
        [Browsable(true)]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
        public virtual FLEX_DOCKING_ALIGN FlexDock
        {
            // In design mode the getter always reports NONE, so IsDocked is false and ShowTitle is
            // true there whatever is stored.
            get
            {
                if (DesignMode)
                    return FLEX_DOCKING_ALIGN.NONE;

                return m_nFlexDock;
            }

            // In design mode the value is stored with no side effects. At runtime, setting the
            // same value is a no-op.
            set
            {
                if (DesignMode)
                {
                    m_nFlexDock = value;
                    return;
                }
                
                if (m_nFlexDock == value)
                    return;

                FLEX_DOCKING_ALIGN preFlexDock = m_nFlexDock;

                m_nFlexDock = value;
                
                // An undocked bar drops any clip left over from animation by setting VisibleArea
                // to Rect.Empty.
                if (!IsDocked())
                    VisibleArea = Rect.Empty;

                m_nFlexDock = value;

                if (ToolBarSettings != null && FirstLayoutDone && !InsideContainerPreviewer)
                    ToolBarSettings.Dock = value;

                // The event fires before remeasuring, so handlers see the new dock style but the
                // old Width and Height.
                if (DockStyleChanged != null)
                {
                    DockStyleChangedEventArgs args = new DockStyleChangedEventArgs(ID);
                    args.PreDockStyle = preFlexDock;
                    args.NewDockStyle = m_nFlexDock;
                    DockStyleChanged(this, args);
                }
                
                CreateBackgroundBrush();
                
                // The bar is remeasured for the new docking side and resized only when a size
                // comes back. The shader panel is updated only when it is attached.
                Size size = MeasureSize(false, m_nFlexDock);
                if (!(size.IsEmpty))
                {
                    Width = size.Width;
                    Height = size.Height;
					Refresh();
                    if (!DesignMode && m_ShaderPanel.Parent != null)
                    {
                        UpdateShaderPanel();
                        m_ShaderPanel.Refresh();
                    }
                }
                
            }
            
        }

        // since it depends on other properties, you should not let outer class to access it!
        // this method should be used ONLY inner the class!
        internal virtual bool IsDocked()
        {
            // NONE and UNDEFINED count as undocked; every other value, CENTER included, counts as
            // docked.
            if (FlexDock == FLEX_DOCKING_ALIGN.NONE ||
                FlexDock == FLEX_DOCKING_ALIGN.UNDEFINED)
                return false;
            return true;
        }

        // settings that will be stored!
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal TSSettings ToolBarSettings
        {
            get
            {
                return m_ToolBarSettings;
            }
            set
            {
                // Stamps the current ID onto any newly assigned settings so the two stay in step.
                m_ToolBarSettings = value;
                if (m_ToolBarSettings != null)
                    m_ToolBarSettings.ID = ID;
            }
        }

        // the base method to set/update toobar's position, based on TallaTorDockingManager.MDIParent.MDIFrame
        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            // Without a parent, only the top-left corner is remembered as PendingLocation, which
            // SetDefaultLocation later uses for NONE-docked bars.
            if (this.Parent == null)
            {
                PendingLocation = rectNewBoundsAtMDIFrameCoord.TopLeft;
                return;
            }

            // Empty or NaN bounds, or a bar not yet ready for arrange, are ignored without error.
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange(this)
                || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) 
                || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
                return;
            
            // The bar is re-arranged only if the bounds differ, the size changed, the initial
            // measure has not passed, or the arrange is invalid.
            if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged
                && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
                return;

            DuringSetBounds = true;
            Visual visual = this.Parent as Visual;
            // The corner is converted from MDIFrame coordinates to screen coordinates and then
            // into the parent's coordinates, so the parent can be any visual.
            Point ptBoundsTopLeftAtScreenCoord = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame,
                rectNewBoundsAtMDIFrameCoord.TopLeft);
            

            Point ptNewLocation = TallaTorUtil.ConvertPointFromScreenCoord(visual,
                ptBoundsTopLeftAtScreenCoord);
                
            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;

            // Size is assigned before Arrange, and the clip region is updated after it.
            // DuringSetBounds stays true across all three steps.
            Arrange(new Rect(ptNewLocation,rectNewBoundsAtMDIFrameCoord.Size)); // force toolbar re-arrange

                // a manually way to maintain clip region and shaders!
            UpdateClipRegion();
            DuringSetBounds = false;
            
        }

        // return grip size by current dpi factor!
        internal int GetGripSize()
        {
            // Returns 0 in design mode. A grip exists only on a docked bar that shows no title;
            // once a title shows, the grip is dropped.
            if (DesignMode)
                return 0;

            if (IsDocked() && !ShowTitle)
                return SystemManager.FlexParameters.ToolBarGripSize;
            else
                return 0;
            
        }

        // position regardless flexDocking
        internal double GetWidth()
        {
            // For LEFT and RIGHT the axes swap. Example: a vertical bar 30 wide and 200 tall gives
            // GetWidth 200 and GetHeight 30.
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    return Height;

                default:
                    return Width;
            }
        }
        // position regardless flexDocking
        internal double GetHeight()
        {
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    return Width;

                default:
                    return Height;
            }
        }
        
        /// <summary>
        /// With a title, the add/remove button sits in the caption strip next to the close button:
        /// just above it for vertical docks, just left of it for horizontal ones. Without a title
        /// it fills the end of the bar across its full thickness. Example for TOP: Width 300,
        /// Height 50, caption 20, button 16 gives close (284,30,16,20) and add/remove
        /// (268,30,16,20).
        /// </summary>
        internal Rect GetAddRemoveButtonArea()
        {
            if (DesignMode)
                return Rect.Empty;

            Rect rectCloseButtonArea = GetCloseButtonArea();
                
            double nBarCaptionHeight = CaculateCaptionHeight();
            double nAddRemoveButtonSize = SystemManager.FlexParameters.ToolBarAddRemoveButtonSize;

            // arrange add/remove button area by toolbar type!
            Rect rectAddRemoveButtonArea = Rect.Empty;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    if (ShowTitle)
                        rectAddRemoveButtonArea = new Rect(Width - nBarCaptionHeight,
                        rectCloseButtonArea.Top - nAddRemoveButtonSize, nBarCaptionHeight, nAddRemoveButtonSize);
                    else
                        rectAddRemoveButtonArea = new Rect(0,
                            Height - nAddRemoveButtonSize, Width, nAddRemoveButtonSize);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    if (ShowTitle)
                        rectAddRemoveButtonArea = new Rect(0,
                        rectCloseButtonArea.Top - nAddRemoveButtonSize, nBarCaptionHeight,
                        nAddRemoveButtonSize);
                    else
                        rectAddRemoveButtonArea = new Rect(0, Height - nAddRemoveButtonSize,
                            Width, nAddRemoveButtonSize);
                    break;

                case FLEX_DOCKING_ALIGN.TOP:
                    if (ShowTitle)
                        rectAddRemoveButtonArea = new Rect(rectCloseButtonArea.Left - nAddRemoveButtonSize,
                    Height - nBarCaptionHeight, nAddRemoveButtonSize, nBarCaptionHeight);
                    else
                        rectAddRemoveButtonArea = new Rect(Width - nAddRemoveButtonSize,
                            0, nAddRemoveButtonSize, Height);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    if (ShowTitle)
                        rectAddRemoveButtonArea = new Rect(rectCloseButtonArea.Left - nAddRemoveButtonSize,
                    0, nAddRemoveButtonSize, nBarCaptionHeight);
                    else
                        rectAddRemoveButtonArea = new Rect(Width - nAddRemoveButtonSize,
                            0, nAddRemoveButtonSize, Height);
                    break;
                default:
                    rectAddRemoveButtonArea = new Rect(rectCloseButtonArea.Left - nAddRemoveButtonSize,
                    0, nAddRemoveButtonSize, nBarCaptionHeight);
                    break;
            }
            return rectAddRemoveButtonArea;
            
        }

        /// <summary>
        /// Both buttons use ToolBarAddRemoveButtonSize. The caption strip lies on the right edge
        /// for LEFT, the left edge for RIGHT, the bottom edge for TOP, and the top edge for
        /// everything else. The close button sits at the bottom of vertical strips and the right
        /// end of horizontal ones. The result is Empty in design mode or when no caption shows.
        /// </summary>
        internal Rect GetCloseButtonArea()
        {
            bool bShowingCaptionBar = !IsDocked() || ShowTitle;
            if (DesignMode || !bShowingCaptionBar)
                return Rect.Empty;

            double nBarCaptionHeight = CaculateCaptionHeight();
            double nCloseButtonSize = SystemManager.FlexParameters.ToolBarAddRemoveButtonSize;

            // locate close button area by toolbar type!
            Rect rectCloseButtonArea = Rect.Empty;
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                    rectCloseButtonArea = new Rect(Width - nBarCaptionHeight,
                        Height - nCloseButtonSize, nBarCaptionHeight, nCloseButtonSize);
                    break;
                case FLEX_DOCKING_ALIGN.RIGHT:
                    rectCloseButtonArea = new Rect(0, Height - nCloseButtonSize,
                        nBarCaptionHeight, nCloseButtonSize);
                    break;

                case FLEX_DOCKING_ALIGN.TOP:
                    rectCloseButtonArea = new Rect(Width - nCloseButtonSize,
                        Height - nBarCaptionHeight, nCloseButtonSize, nBarCaptionHeight);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    rectCloseButtonArea = new Rect(Width - nCloseButtonSize, 0,
                        nCloseButtonSize,nBarCaptionHeight);
                    break;
                default:
                    rectCloseButtonArea = new Rect(Width - nCloseButtonSize, 0,
                        nCloseButtonSize, nBarCaptionHeight);
                    break;
            }

            return rectCloseButtonArea;
            
        }

        public bool ShowTitle
        {
            get
            {
                // True for every undocked bar, and for docked bars when AlwaysShowToolbarTitle is
                // set.
                return !this.IsDocked() || ResourcesManager.AlwaysShowToolbarTitle;
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [Category("Name")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)] 
        public string Text
        {
            get
            {
                // A non-null title from the customization settings for this ID takes priority over
                // the stored m_csTitle.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings barsett = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref barsett))
                {
                    string csTitle = barsett.Text;
                    if (csTitle != null)
                        return csTitle;
                }

                return m_csTitle;
            }

            set
            {
                // The comparison is against m_csTitle, not the getter, so a customized title does
                // not block assigning the stored one.
                if (m_csTitle == value)
                    return;
                
                m_csTitle = value;

                if (ToolBarSettings != null && FirstLayoutDone)
                    ToolBarSettings.Title = value;

                // The attached shader panel is refreshed instead of the bar when present;
                // otherwise the bar refreshes itself.
                if (!DesignMode && m_ShaderPanel.Parent != null)
                {
                    m_ShaderPanel.Refresh();
                }
                else
                    this.Refresh();
            }
        }

        /// <summary>
        /// The title fills the caption strip up to the add/remove button. It therefore depends on
        /// m_AddRemoveButton.Bounds already being laid out and is Empty while those bounds are
        /// empty. Example for TOP: Height 50, caption 20, button Left 268 gives (0, 30, 268, 20).
        /// </summary>
        internal Rect GetTitleArea()
        {
            Rect rectTitleArea = Rect.Empty;

            double nBarCaptionHeight = CaculateCaptionHeight();

            // In design mode the title is a full-width strip at the top, whatever the dock or
            // text.
            if (DesignMode)
            {
                // just for layout, to don't care about whehter text is null or not!
                rectTitleArea = new Rect(0, 0, Width, nBarCaptionHeight);
                return rectTitleArea;
            }
            
            bool bShowingCaptionBar = !IsDocked() || ShowTitle;
            if (!bShowingCaptionBar)
                return Rect.Empty;

            Rect rectAddRemoveButton = m_AddRemoveButton.Bounds;
            if (rectAddRemoveButton.IsEmpty)
                return Rect.Empty;

            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:

                    rectTitleArea = new Rect(Width - nBarCaptionHeight, 0, nBarCaptionHeight,
                    rectAddRemoveButton.Top);
                    break;

                case FLEX_DOCKING_ALIGN.RIGHT:
                    rectTitleArea = new Rect(0, 0, nBarCaptionHeight,
                    rectAddRemoveButton.Top);

                    break;
                case FLEX_DOCKING_ALIGN.TOP:

                    rectTitleArea = new Rect(0, Height - nBarCaptionHeight,
                    rectAddRemoveButton.Left, nBarCaptionHeight);
                    break;
                case FLEX_DOCKING_ALIGN.BOTTOM:
                    rectTitleArea = new Rect(0, 0,
                    rectAddRemoveButton.Left, nBarCaptionHeight);
                    break;
                default:
                    rectTitleArea = new Rect(0, 0,
                    rectAddRemoveButton.Left, nBarCaptionHeight);
                    break;
            }


            return rectTitleArea;
            
        }

    }
            
}
