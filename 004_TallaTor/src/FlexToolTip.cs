/*
 * Draws a custom tooltip panel inside the MDI frame of TallaTorDockingManager.MDIParent. The panel
 * is a gold gradient shape, with an optional arrow notch pointing at an anchor point, and it shows
 * an icon, a title, the owning command's shortcut, body text and an optional help button. Show and
 * MoveTo size the panel and pick its quadrant in CalculateSize; a show-delay timer then attaches
 * it to the MDI parent, and a step animation grows its clip region and opacity. Hide arms the same
 * delay timer to run the animation in reverse, which ends in Close. Three System.Threading timers
 * drive the delays, the reveal/hide steps and a glide between old and new bounds, and each one
 * marshals its work to the MDI parent's dispatcher so that all state changes run on the UI thread.
 * Bounds are kept in MDI-frame coordinates as a source and a target rectangle, and Rect.Empty in
 * either one means the panel has not been placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading;
using System.Globalization;
using System.Windows.Threading;
using System.IO;


namespace TallaTor
{
    /// <summary>
    /// A Panel whose only laid-out child is the help button; everything else is painted in OnRender
    /// and shaped by the Clip geometry that UpdateClipRegion rebuilds on each animation step.
    /// </summary>
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    [ToolboxItem(false)]
    public class FlexToolTip : Panel
    {

        #region Private Members

        /// <summary>
        /// Outline of the panel for the current animation step, rebuilt by UpdateClipRegion;
        /// OnRender fills and strokes this same object, so the painted shape follows the clip as it
        /// grows or shrinks.
        /// </summary>
        private Geometry m_Geometry = null;
        /// <summary>
        /// Rectangle of the help button, unioned into the clip so the button stays visible whatever
        /// the outline looks like at that spot; cleared when UpdateHelpButton removes the button.
        /// </summary>
        private Geometry m_HelpButtonGeometry = null;
        private string m_csTitle = null;
        private string m_csToolTipText = null;
        /// <summary>
        /// Help file name, trimmed by HelpFile and combined with
        /// FlexUISettings.DefaultHelpFilesPath when the help button is clicked.
        /// </summary>
        private string m_csHelpFile = null;
        private string m_csHelpContext = null;
        /// <summary>
        /// Explicit arrow request only; the Arrow property is also true whenever ShowHelpButton is.
        /// </summary>
        private bool m_bArrow = false;
        /// <summary>
        /// Step count shared by the reveal/hide animation and the moving animation; re-read from
        /// FlexParameters when the theme changes.
        /// </summary>
        private int m_nMaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
        /// <summary>
        /// Quadrant chosen by CalculateSize relative to PosAtMDIFrame: RIGHTBOTTOM puts the panel
        /// right of and below the point, with its arrow tip at the top-left corner; the LEFT and
        /// TOP variants mirror that.
        /// </summary>
        private Position m_nPosToOwner = Position.RIGHTBOTTOM;

        /// <summary>
        /// Set by UpdateCommandInfo when the owning tool item's command has a HELPBUTTON_CLICK
        /// handler; it makes the help button appear and route its click to that command.
        /// </summary>
        private bool m_bCommandEventDefined = false;
        /// <summary>
        /// True when no animation step is waiting on the dispatcher. The timer callback clears it
        /// before queuing a step and the AnimationStep setter sets it again, so a busy UI thread
        /// never has more than one step queued.
        /// </summary>
        private bool m_bAnimationCycleExecuted = true;
        private ImageSource m_Icon = null;
        private HelpButton m_HelpButton = null;
        /// <summary>
        /// Anchor point in MDI-frame coordinates, normally the cursor position; CalculateSize
        /// places the panel around it.
        /// </summary>
        private Point m_ptPosAtMDIFrame = new Point();
        /// <summary>
        /// Each timer's callback runs on a thread-pool thread; a null field means the timer is not
        /// running, and each Destroy method stops, disposes and nulls its field.
        /// </summary>
        private Timer m_ShowDelayTimer = null;
        private Timer m_AnimationTimer = null;
        private Timer m_MovingAnimationTimer = null;


        private int m_nInitialDelay = 100; // in msec
        /// <summary>
        /// Wait before the reverse animation starts after Hide, in msec like the initial delay;
        /// OnMouseEnter within this window cancels the hide.
        /// </summary>
        private int m_nHideDelay = 200;
        /// <summary>
        /// Current reveal step, from 0 (fully clipped, transparent) to m_nMaxAnimationSteps (fully
        /// shown).
        /// </summary>
        private int m_nAnimationStep = 0;
        /// <summary>
        /// Current step of the glide between source and target bounds; 0 when no glide is running.
        /// </summary>
        private int m_nMovingAnimationStep = 0;
        /// <summary>
        /// Tick period of the reveal/hide timer, so a full reveal takes at least steps × 10 msec,
        /// e.g. about 100 msec for 10 steps.
        /// </summary>
        private int m_nMaxAnimationTimeInterval = 10;		// in msec
        /// <summary>
        /// The arrow notch joins the body edge between these two x offsets from the tip's side;
        /// their midpoint, 15, is also the help button's inset in GetHelpButtonArea.
        /// </summary>
        private int m_nStartArrowPos = 10;
        private int m_nEndArrowPos = 20;

        /// <summary>
        /// Direction of the reveal/hide animation: true makes each tick add a step, false makes it
        /// remove one.
        /// </summary>
        private bool m_bShowing = false;
        /// <summary>
        /// Raised by the Width/Height change callbacks and cleared by Arrange; while it is raised,
        /// SetBounds cannot take its early return.
        /// </summary>
        private bool m_bSizeChanged = false;


        /// <summary>
        /// Identifies the owning tool item in TorsaVoToolItemManager; -1 until assigned.
        /// </summary>
        private long m_nItemID = -1;
        /// <summary>
        /// Command of the owning tool item, refreshed by UpdateCommandInfo on each Show and passed
        /// to ExecuteCommand on a help click.
        /// </summary>
        private long m_nCommandID = -1;
        /// <summary>
        /// Start and end of the bounds glide in MDI-frame coordinates; SetBounds fills both on
        /// first placement, and Close resets both to Empty so the next Show counts as a first
        /// placement.
        /// </summary>
        private Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty;
        private Rect m_rectTargetBoundsAtMDIFrame = Rect.Empty;

        #endregion

        /// <summary>
        /// Any subscriber makes ShowHelpButton true and takes priority over every other help action
        /// in HelpButton_Click.
        /// </summary>
        public event HelpButtonClickEventHandler HelpButtonClick;

        #region constructor 

        /// <summary>
        /// Creates the help button without adding it (UpdateHelpButton adds it when needed), skips
        /// the drop shadow in the designer, and subscribes to ThemeChanged so the step count
        /// follows the theme.
        /// </summary>
        public FlexToolTip()
        {
            
            this.Focusable = false;
            this.IsEnabled = true;
            this.ClipToBounds = true;

			this.Effect = DesignMode? null : TallaTorUtil.DefaultDropShadowEffect();

            if (m_HelpButton == null)
            {
                m_HelpButton = new HelpButton();
                m_HelpButton.Click += new ClickEventhandler(HelpButton_Click);
            }

            ResourcesManager.ThemeChanged += new ResourcesManager.ThemeChangedEventHandler(Resource_ThemeChanged);
        }



        /// <summary>
        /// Overrides the default style key and focusability, and adds change callbacks to Width and
        /// Height that raise m_bSizeChanged on any instance.
        /// </summary>
        static FlexToolTip()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexToolTip), new FrameworkPropertyMetadata(typeof(FlexToolTip)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(FlexToolTip), new UIPropertyMetadata(false));


            FrameworkElement.WidthProperty.OverrideMetadata(typeof(FlexToolTip), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
            FrameworkElement.HeightProperty.OverrideMetadata(typeof(FlexToolTip), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));
        }

        #endregion

        #region Private Members & Timer Stuff


        /// <summary>
        /// True when the control is hosted in a designer; Show, MoveTo and Hide use it to skip
        /// timers and the MDI parent.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        /// <summary>
        /// Anchor point read by CalculateSize; MoveTo compares against it to ignore moves to the
        /// same point.
        /// </summary>
        protected Point PosAtMDIFrame
        {
            get { return m_ptPosAtMDIFrame; }
            set { m_ptPosAtMDIFrame = value; }

        }

        /// <summary>
        /// Setting the icon does not resize or redraw the panel; the next CalculateSize and render
        /// pick it up.
        /// </summary>
        public virtual ImageSource Icon
        {
            get { return m_Icon; }
            set
            {
                if (value == null)
                {
                    m_Icon = null;
                    return;
                }

                m_Icon = value;
            }
        }

        /// <summary>
        /// Show and MoveTo(text, point) write the field directly, bypassing this setter.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return m_csToolTipText;
            }
            set
            {
                if (value == null)
                {
                    m_csToolTipText = null;
                    return;
                }

                if (m_csToolTipText == value)
                    return;

                m_csToolTipText = value;
            }
        }

        /// <summary>
        /// Every ampersand is removed before storing, e.g. "&amp;Save" is stored as "Save", and the
        /// comparison is made after stripping.
        /// </summary>
        public virtual string ToolTipTitle
        {
            get
            {
                return m_csTitle;
            }
            set
            {
                if (value == null)
                {
                    m_csTitle = null;
                    return;
                }

                string csNewToolTipTitle = value.Replace("&", "");

                if (m_csTitle == csNewToolTipTitle)
                    return;

                m_csTitle = csNewToolTipTitle;
            }
        }

        /// <summary>
        /// Setting a step inside 0..max reshapes the clip. With max 10, a reveal goes 1..10 and
        /// step 11 stops the timer (opacity back to 1) and clamps to 10; a hide goes 9..0 and step
        /// -1 stops the timer, resets to 0 and closes the panel.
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

                    // Leaving the range while hiding means the panel has fully vanished, so it is
                    // detached; leaving it while showing means it has fully opened.
                    if (!Showing)
                    {
                        m_nAnimationStep = 0;
                        Close();
                    }
                    else
                    {
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    }

                    // Restored on both exits so the next timer tick can queue another step.
                    m_bAnimationCycleExecuted = true;
                    return;
                }

                UpdateClipRegion();
                m_bAnimationCycleExecuted = true;

            }
        }

        internal bool Showing
        {
            get { return m_bShowing; }
            set { m_bShowing = value; }
        }



        /// <summary>
        /// Due time and period are equal, and an existing timer is just rescheduled, so each call
        /// restarts the countdown; repeated MoveTo calls before attachment keep postponing the
        /// first appearance. ShowHide destroys the timer on its first tick, so only one tick acts.
        /// </summary>
        private void CreateShowDelayTimer(int nPeriod)
        {
            if (m_ShowDelayTimer != null)
            {
                m_ShowDelayTimer.Change(nPeriod, nPeriod);
                return;
            }
            TimerCallback timerCB1 = new TimerCallback(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer = new Timer(timerCB1);
            m_ShowDelayTimer.Change(nPeriod, nPeriod);
        }

        private void DestroyShowDelayTimer()
        {
            if (m_ShowDelayTimer == null)
                return;

            // Change(-1, -1) stops the timer before disposal; a callback already running sees the
            // null field and returns.
            m_ShowDelayTimer.Change(-1, -1);
            m_ShowDelayTimer.Dispose();
            m_ShowDelayTimer = null;
        }


        /// <summary>
        /// Does nothing if the timer is already running, so a Hide during a reveal keeps the same
        /// timer and only reverses direction through Showing.
        /// </summary>
        private void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;
            TimerCallback timerCB1 = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new Timer(timerCB1);
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            // Restores full opacity so an animation stopped at any step never leaves the panel
            // partly transparent.
            this.Opacity = 1;
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread; the null check drops ticks arriving after the timer was
        /// destroyed, and the cycle flag drops ticks while a previous step is still queued.
        /// </summary>
        protected void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer == null)
                return;

            if (!m_bAnimationCycleExecuted)
                return;

            m_bAnimationCycleExecuted = false;

            // Send is the highest dispatcher priority, so the step runs ahead of pending layout
            // and render work on the UI thread.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                DoAnimation(this);
            }));
        }

        /// <summary>
        /// Showing decides the direction, so OnMouseEnter setting Showing back to true in the
        /// middle of a hide turns the fade-out into a fade-in with no new timer.
        /// </summary>
        internal static void DoAnimation(FlexToolTip tooltip)
        {
            if (tooltip.Showing)
            {
                tooltip.AnimationStep++;
            }
            else
            {
                tooltip.AnimationStep--;
            }
        }




        /// <summary>
        /// Same marshalling as the animation tick; ShowHide then decides between attaching the
        /// panel and starting the hide animation.
        /// </summary>
        protected void ShowDelayTimer_Elapsed(object sender)
        {
            if (m_ShowDelayTimer == null)
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new Action(() =>
                {
                    ShowHide(this);
                }));
        }

        internal static void ShowHide(FlexToolTip tooltip)
        {
            tooltip.ShowHide();
        }

        /// <summary>
        /// Destroys the delay timer first, so each Show, MoveTo or Hide yields at most one call
        /// here. If the left button is down, nothing else happens and nothing re-arms the timer, so
        /// the panel stays as it is until the next Show, MoveTo or Hide.
        /// </summary>
        internal void ShowHide()
        {
            DestroyShowDelayTimer();

            if (Mouse.LeftButton == MouseButtonState.Pressed)
                return;
            
            if (Showing)
            {
                // An already attached panel that is still showing needs no action here.
                if (this.Parent == null)
                {
                    // CalculateSize runs again after attaching because SetBounds ignores bounds
                    // while the panel has no parent; attaching also triggers
                    // OnVisualParentChanged, which starts the reveal animation.
                    TallaTorDockingManager.MDIParent.AddChild(this);
                    CalculateSize();
					TallaTorUtil.BringToFront( this );
                    return;
                }
            }
            else
            {
                // Showing is false only after Hide, so this starts the fade-out, which ends in
                // Close once the step drops below 0.
                CreateAnimationTimer();
            }
        }


        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the step count follows the theme; an animation in progress continues with the new
        /// bound.
        /// </summary>
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            m_nMaxAnimationSteps = TallaTor.SystemManager.FlexParameters.MaxAnimationSteps;
        }



        /// <summary>
        /// Actions are tried in order: HelpButtonClick subscribers, then the command's
        /// HELPBUTTON_CLICK handler, then a help file, then a help context. In every case except a
        /// detached panel, the tooltip then closes at once.
        /// </summary>
        protected void HelpButton_Click(object sender, EventArgs e)
        {
            if (this.Parent == null)
                return;

            if (HelpButtonClick != null)
            {
                HelpButtonEventArgs eArgs = new HelpButtonEventArgs(ItemID);
                HelpButtonClick(this, eArgs);
            }
            else if (CommandEventDefined)
            {
                TallaTorUtil.ExecuteCommand(null, m_nCommandID, COMMAND_EVENT.HELPBUTTON_CLICK, e);
            }
            else if (m_csHelpFile != null && !string.IsNullOrWhiteSpace(m_csHelpFile))
            {
                string csPath = Path.Combine( FlexUISettings.DefaultHelpFilesPath, m_csHelpFile);

                // A missing file shows nothing, yet the tooltip still closes below.
                if (File.Exists(csPath))
                    TallaTorDockingManager.MDIParent.ShowHelpPanel(m_csTitle, csPath, true);
            }
            else if (m_csHelpContext != null)
            {
                // The false argument tells ShowHelpPanel to treat the context string as something
                // other than a file path, unlike the file branch above.
                TallaTorDockingManager.MDIParent.ShowHelpPanel(m_csTitle, m_csHelpContext, false);
            }

            HideImmediately();
        }

        #endregion

        #region Event Overrides
        /// <summary>
        /// The owning tool item is found by ItemID, and its own HitTest checks whether the cursor
        /// now lies over that item.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // mouse left tooltip, check if it went to the tool item, if not hide the tool tip
            // otherwise, because that tool item is used for ems popup menu later, don't hide the tooltip
            FlexToolBarBaseButton tiToolItem;
            if (TorsaVoToolItemManager.GetVisibleToolItem(ItemID, out tiToolItem) && tiToolItem.HitTest())
                return;
            else
                Hide();

        }
        /// <summary>
        /// StopHiding cancels a pending hide delay and sets Showing to true, which also reverses a
        /// fade-out already under way.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            StopHiding();

            base.OnMouseEnter(e);
        }


        /// <summary>
        /// Paints, top to bottom: the gradient outline, icon, title with the shortcut text, and
        /// wrapped body text. Content starts at the vertical offset from GetOffset, which is
        /// nonzero only for the LEFT positions when Arrow is on.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            bool bArrow_RightToLeft = false;
            double nOffset = GetOffset();

            if ((m_nPosToOwner == Position.RIGHTBOTTOM) || (m_nPosToOwner == Position.RIGHTTOP))
            {
                bArrow_RightToLeft = true;
                nOffset = 0;
            }

            Color cStop1 = Colors.Gold;
            Color cStop2 = Colors.Goldenrod;
            Color cStop3 = Colors.LightGoldenrodYellow;

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0.5, 0.0);
            brush.EndPoint = new Point(0.5, 1.0);

            // The band kept for the arrow is twice CursorHotSpot, the same size CalculateSize adds
            // to the height.
            double nCursorHotSpotSize = Arrow ? TallaTor.SystemManager.FlexParameters.CursorHotSpot * 2 : 0;
            double nStop3Offset = double.NaN;

            if (bArrow_RightToLeft)
            {

                // The light middle stop sits midway through the body, counting the arrow band from
                // the top for RIGHT positions and from the bottom for LEFT ones. With Height 80
                // and a 10-unit band, that is 35/80 = 0.4375 here and 45/80 = 0.5625 below;
                // without an arrow both give 0.5.
                nStop3Offset = ((Height - nCursorHotSpotSize) / 2) / Height;
                brush.GradientStops.Add(new GradientStop(cStop1, 0.0));
                brush.GradientStops.Add(new GradientStop(cStop3, nStop3Offset));
                brush.GradientStops.Add(new GradientStop(cStop2, 1.0));


            }
            else
            {
                nStop3Offset = ((Height - nCursorHotSpotSize) / 2 + nCursorHotSpotSize) / Height;
                brush.GradientStops.Add(new GradientStop(cStop1, 0.0));
                brush.GradientStops.Add(new GradientStop(cStop3, nStop3Offset));
                brush.GradientStops.Add(new GradientStop(cStop2, 1.0));

            }

            Pen penBorder = new Pen(SystemColors.ActiveCaptionBrush, 1.0); 

            // Geometry is the shape for the current animation step, so the fill and border shrink
            // and grow with the clip.
            dc.DrawGeometry(brush, penBorder, Geometry);


            Size is_size = SystemInformation.SmallCaptionButtonSize;
            double nPosX = 5;
            double nPosY = nOffset;

            // The icon uses the small caption button size; with no title, the body text moves
            // below the icon instead of beside it.
            if (Icon != null)
            {
                Rect rectItem = new Rect(5, nPosY + 3, is_size.Width, is_size.Height);
                dc.DrawImage(Icon, rectItem);

                nPosX += is_size.Width;

                if (ToolTipTitle == null || ToolTipTitle.Length == 0)
                    nPosY += is_size.Height + 5;
            }


            if (ToolTipTitle != null && ToolTipTitle.Length > 0)
            {
                Rect rectTitle = new Rect(nPosX, nPosY + 5, m_rectTargetBoundsAtMDIFrame.Width - nPosX, is_size.Height);
                Typeface typeface = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
                FormattedText textToolTipText = new FormattedText(this.ToolTipTitle, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, SystemColors.InfoTextBrush);

                textToolTipText.TextAlignment = TextAlignment.Left;
                textToolTipText.Trimming = TextTrimming.None;
                textToolTipText.MaxLineCount = 1;

                // The icon width is added again on top of nPosX, so the title starts two icon
                // widths from the left; CalculateSize reserves the same two widths.
                double nX = nPosX;
                if (Icon != null)
                    nX += is_size.Width;

                dc.DrawText(textToolTipText, new Point(nX, nPosY + 5));

                nX += textToolTipText.Width + 10;

                FlexToolBarBaseButton tiToolItem;
                TorsaVoCommand cmdToolItem;
                // Uses the same lookup chain as CalculateSize, which reserves room for this
                // shortcut text; if one is changed without the other, the width no longer fits the
                // text drawn.
                if (TorsaVoToolItemManager.GetVisibleToolItem(ItemID, out tiToolItem)
                    && tiToolItem.CommandID != -1
                    && TorsaVoCommandManager.TryGetCommand(tiToolItem.CommandID, out cmdToolItem)
                    && cmdToolItem.InputKeyGesture != null
                    )
                {

                    string s = "("+TorsaVoCommandManager.CompositeKeyForKeyGesture(cmdToolItem.InputKeyGesture.Key, cmdToolItem.InputKeyGesture.Modifiers)+")";


                    // The shortcut is greyed when the control is disabled; the title is not.
                    textToolTipText = new FormattedText(s, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, IsEnabled ? SystemColors.InfoTextBrush : SystemColors.GrayTextBrush);

                    textToolTipText.TextAlignment = TextAlignment.Left;
                    textToolTipText.Trimming = TextTrimming.WordEllipsis;
                    textToolTipText.MaxLineCount = 1;

                    dc.DrawText(textToolTipText, new Point(nX, nPosY + 5));
                }


                // Moves the body text below the title line by one button height plus 5.
                nPosY += is_size.Height + 5;
            }


            if (ToolTipText != null && ToolTipText.Length > 0)
            {
                // The body text wraps to the target width minus the 5-unit left margin, which is
                // at least the measured text width plus 10 from CalculateSize.
                Rect rectText = new Rect(5, nPosY, m_rectTargetBoundsAtMDIFrame.Width - 5, m_rectTargetBoundsAtMDIFrame.Height - nPosY);
                Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                FormattedText textToolTipText = new FormattedText(this.ToolTipText, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, SystemColors.InfoTextBrush);
                textToolTipText.TextAlignment = TextAlignment.Left;
                textToolTipText.Trimming = TextTrimming.None;
                textToolTipText.MaxTextWidth = rectText.Width;

                dc.DrawText(textToolTipText, new Point(5, nPosY + 5));
            }


        }


        /// <summary>
        /// Clears the initial-measure flag so SetBounds cannot take its early return until
        /// ArrangeOverride runs again, and adds or removes the help button to match ShowHelpButton.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
			TallaTorUtil.SetPassInitialMeasure( this, false );
			UpdateHelpButton();


            // Compares the logical Parent with the old visual parent. When they differ, as on
            // attachment, the clip collapses to an empty rectangle and the reveal timer starts
            // from that hidden state.
            if (this.Parent != oldParent)
            {
                Geometry = new RectangleGeometry( new Rect(0,0,0,0), 0, 0);
                this.Clip = Geometry;
                this.VisualClip = Geometry;

                // we need this to do the animation, because we don't have routed command anymore
                // since a tooltip's parent is attached to another window
                CreateAnimationTimer();
            }
            else
            {
                // clean up
                Geometry = new RectangleGeometry(new Rect(0, 0, 0, 0), 0, 0);
                this.Clip = Geometry;
                this.VisualClip = Geometry;
            }
        }



        /// <summary>
        /// Without an explicit Width and Height there is nothing to lay out; otherwise the help
        /// button is sized to the medium caption button before base measuring.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return base.MeasureOverride(availableSize);	// performs no meaningful measuring just to return without performing arrangement.


            if (ShowHelpButton)
            {
                Size is_size = SystemInformation.MediumCaptionButtonSize;
                m_HelpButton.InvalidateMeasure();
                m_HelpButton.Width = is_size.Width;
                m_HelpButton.Height = is_size.Height;
                m_HelpButton.Margin = new Thickness(0);

            }


            return base.MeasureOverride(availableSize);
        }


        /// <summary>
        /// Hides the base Arrange so that every explicit arrange clears m_bSizeChanged;
        /// UpdateBounds calls base.Arrange directly and leaves the flag as the Width/Height changes
        /// set it.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_bSizeChanged = false;
            base.Arrange(finalRect);
        }


        /// <summary>
        /// Marks the initial measure as passed, which SetBounds and SetBoundsAtMDIFrameCoord need
        /// before they can skip an unchanged rectangle, and places the help button at its
        /// quadrant-dependent area.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (double.IsNaN(this.Width) || double.IsNaN(this.Height))
                return finalSize;


            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_HelpButton.Parent != null)
            {
                Rect rectHelp = GetHelpButtonArea();
                if (!rectHelp.IsEmpty)
                {
                    m_HelpButton.InvalidateArrange();
                    m_HelpButton.Arrange(rectHelp);
                }
            }



            return finalSize;
        }


        /// <summary>
        /// Only an attached panel with non-empty frame bounds can contain the point; the point must
        /// be in MDI-frame coordinates.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
                return false;

            Rect rect = BoundsAtMDIFrame;

            if (rect.IsEmpty)
                return false;

            return rect.Contains(ptMousePosAtMDIFrame);

        }
        /// <summary>
        /// Uses the current mouse position converted to MDI-frame coordinates, and returns false
        /// while the control's bounds are not valid.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;

            Point ptMousePosInMDIFrameCoord = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptMousePosInMDIFrameCoord);
        }

        /// <summary>
        /// Outside the designer, the panel itself counts as hit only over the help button area and
        /// returns null everywhere else.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (DesignMode)
            {
                Rect rect = new Rect(0,0,Width,Height);
                if (rect.Contains(hitTestParameters.HitPoint))
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                else
                    return null;
            }


            PointHitTestResult hitResult = null;

            if (ShowHelpButton)
            {
                Rect rectHelpButton = GetHelpButtonArea();

                if (!rectHelpButton.IsEmpty && rectHelpButton.Contains(hitTestParameters.HitPoint))
                    hitResult = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }


            return hitResult;
        }





        #endregion

        #region Utilities

        //// Is here for easier access to Bounds within this class
        internal Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }
        // Note this is public
        public virtual Rect BoundsAtMDIFrame
        {
            // Passes DesignMode through so the helper can use another frame of reference in the
            // designer.
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }

        // This is for updating the tooltip display during the "VisibilityChanged" and changing the parent event
        // Very useful for cleaning up this control upon removal
        internal void Refresh()
        {
            // Does nothing while the MDI parent is closing, or while the parent element is itself
            // detached.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            // clean up the clipping region
            if (this.Parent is FrameworkElement)
            {
                FrameworkElement fe = (this.Parent as FrameworkElement);
                if (fe.Parent == null)
                    return;
            }


            Rect rect = Bounds;		// Take note it uses internal, as they have rect internal.
            if (rect.IsEmpty)
                return;

            // Width and Height are set only long enough for Arrange and then restored to NaN if
            // they were unset, so an auto-sized panel keeps auto-sizing.
            bool bWidth = double.IsNaN(this.Width);
            bool bHeight = double.IsNaN(this.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();
            this.Width = rect.Width;
            this.Height = rect.Height;
            Arrange(rect);
            if (bWidth)
                this.Width = double.NaN;
            if (bHeight)
                this.Height = double.NaN;
        }

        /// <summary>
        /// Outline for the current animation step, without the help button area that the Clip adds.
        /// </summary>
        private Geometry Geometry
        {
            get { return m_Geometry; }
            set { m_Geometry = value; }
        }

        private bool CommandEventDefined
        {
            get { return m_bCommandEventDefined; }
            set { m_bCommandEventDefined = value; }
        }


        /// <summary>
        /// Detaches from the parent and clears the glide rectangles and both texts; the help file,
        /// help context and icon remain for the next Show.
        /// </summary>
        private void Close()
        {
            DestroyMovingAnimationTimer();

            TallaTorUtil.DisConnectFromParent(this);
            m_rectSourceBoundsAtMDIFrame = Rect.Empty;
            m_rectTargetBoundsAtMDIFrame = Rect.Empty;
            ToolTipText = null;
            ToolTipTitle = null;
        }

        /// <summary>
        /// Skips both delays and the animation: timers are stopped, the step is set to 0 (which
        /// reshapes the clip) and the panel closes at once.
        /// </summary>
        internal void HideImmediately()
        {
            Showing = false;
            DestroyShowDelayTimer();
            DestroyAnimationTimer();
            AnimationStep = 0;
            Close();
        }

        /// <summary>
        /// Does nothing while the cursor is over the help button. A detached or designer panel
        /// stops its timers at once; an attached one hides only after m_nHideDelay, through
        /// ShowHide and the reverse animation.
        /// </summary>
        public void Hide()
        {
            if (ShowHelpButton)
            {
                Point ptMousePosInFlexToolTip = Mouse.GetPosition(this);

                Rect rectHelpButton = GetHelpButtonArea();
                if (!rectHelpButton.IsEmpty && rectHelpButton.Contains(ptMousePosInFlexToolTip))
                {
                    // keeps showing
                    return;
                }
            }

            Showing = false;

            if (DesignMode || this.Parent == null)
            {
                DestroyShowDelayTimer();
                DestroyAnimationTimer();
                AnimationStep = 0;
            }
            else
            {
                CreateShowDelayTimer(m_nHideDelay);
            }

        }


        /// <summary>
        /// Adds the button only if it has no parent, and removes it only when this panel is its
        /// parent.
        /// </summary>
        internal void UpdateHelpButton()
        {
            if (ShowHelpButton)
            {
                if (m_HelpButton.Parent == null)
                    Children.Add(m_HelpButton);
            }
            else
            {
                if (m_HelpButton.Parent == this)
                {
                    Children.Remove(m_HelpButton);
                    m_HelpButtonGeometry = null;
                }
            }
        }


        /// <summary>
        /// Cancels only the hide delay; a fade-out already running reverses because Showing becomes
        /// true.
        /// </summary>
        internal void StopHiding()
        {
            DestroyShowDelayTimer();
            Showing = true;
        }

        /// <summary>
        /// Refreshes command and help info first so that CalculateSize knows whether the help
        /// button, and so the arrow band, is present. A detached panel waits m_nInitialDelay before
        /// attaching; an attached one is re-placed at once, and UpdateBounds applies the current
        /// glide step immediately.
        /// </summary>
        public void Show(string text, Point ptPosAtMDIFrame)
        {
            if (DesignMode)
                return;

            UpdateCommandInfo();

            Showing = true;
            PosAtMDIFrame = ptPosAtMDIFrame;
            m_csToolTipText = text;

            // size must be performed internally
            CalculateSize();

            if (this.Parent == null)
                CreateShowDelayTimer(m_nInitialDelay);
            else
            {
                DestroyShowDelayTimer();
                UpdateBounds();

            }
        }


        /// <summary>
        /// Places the button on the arrow side, inset 15 from the tip's side. For example, with
        /// Width 200 and a 25-wide button, LEFTBOTTOM gives x = 200 - 25 - 15 = 160 at the top
        /// edge.
        /// </summary>
        internal Rect GetHelpButtonArea()
        {
            if (!ShowHelpButton)
                return Rect.Empty;

            Rect rectHelpButton = Rect.Empty;
            double nCorner = (m_nStartArrowPos + m_nEndArrowPos) / 2;
            switch (m_nPosToOwner)
            {
                case Position.RIGHTBOTTOM:
                    rectHelpButton = new Rect(nCorner, 0, m_HelpButton.Width, m_HelpButton.Height);
                    break;
                case Position.LEFTBOTTOM:
                    rectHelpButton = new Rect(Width - m_HelpButton.Width - nCorner, 0, m_HelpButton.Width, m_HelpButton.Height);
                    break;
                case Position.RIGHTTOP:
                    rectHelpButton = new Rect(nCorner, Height - m_HelpButton.Height, m_HelpButton.Width, m_HelpButton.Height);
                    break;
                case Position.LEFTTOP:
                    rectHelpButton = new Rect(Width - m_HelpButton.Width - nCorner, Height - m_HelpButton.Height, m_HelpButton.Width, m_HelpButton.Height);
                    break;
            }

            return rectHelpButton;

        }


        /// <summary>
        /// Turns the current AnimationStep into opacity and a clip shape, anchored at the corner
        /// nearest the owner so the panel seems to grow out of the anchor point, then lays the
        /// panel out again through Refresh.
        /// </summary>
        private void UpdateClipRegion()
        {
            double nLeft = 0;
            double nTop = 0;
            double nHeight = Height;
            double nWidth = Width;

            // Reveals use the square root and hides use the square, so both start fast and slow
            // down near full size. With max 10 and step 4, the ratio is about 0.632 when showing
            // and 0.16 when hiding.
            double nRatio = AnimationStep / (double)m_nMaxAnimationSteps;

            // show animation
            if (Showing)
                nRatio = Math.Pow(nRatio, 0.5);
            else
                nRatio = Math.Pow(nRatio, 2.0);

            this.Opacity = nRatio;





            // draw geometry for new shape
            if (AnimationStep >= 0 && AnimationStep <= m_nMaxAnimationSteps)
            {
                // Only the animated rectangle is scaled; the outline below is always built at full
                // Width and Height and cut down by intersection.
                nWidth = nRatio * Width;
                nHeight = nRatio * Height;
            }

            // Guards against a negative size coming from negative Width or Height.
            if (nWidth < 0 || nHeight < 0)
                return;




            // The arrow outline is a rounded body offset by the hot-spot band from the tip edge,
            // plus a notch running from the tip corner to the body edge between m_nStartArrowPos
            // and m_nEndArrowPos.
            if (Arrow)
            {
                if (ShowHelpButton)
                {
                    Rect rectHelpButton = GetHelpButtonArea();
                    m_HelpButtonGeometry = new RectangleGeometry(rectHelpButton);
                }

                int nCursorHotSpotSize = TallaTor.SystemManager.FlexParameters.CursorHotSpot * 2;

                switch (m_nPosToOwner)
                {
                    // Tip at (0,0): the notch rises from x = 10 on the body's top edge to the
                    // corner and comes back down at x = 20, then the path runs clockwise around
                    // the rounded body.
                    case Position.RIGHTBOTTOM:
                        {
                            // Anchored at the top-left corner, so the panel grows right and down
                            // from the tip; e.g. a step ratio of 0.5 on a 200×80 panel shows the
                            // 100×40 top-left part.
                            Rect rect = new Rect(nLeft, nTop, nWidth, nHeight);
                            RectangleGeometry arr1 = new RectangleGeometry(rect);       // for intersection

                            PathFigure myPathFigure = new PathFigure();
                            ArcSegment myArcSegment1;
                            LineSegment myLineSegment;

                            myPathFigure.StartPoint = new Point(nLeft, nTop + nCursorHotSpotSize + Corner);



                            #region RIGHTBOTTOM

                            PathSegmentCollection mySegmentCollection = new PathSegmentCollection();

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft + Corner, nTop + nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90; ;
                            mySegmentCollection.Add(myArcSegment1);



                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(m_nStartArrowPos, nTop + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Counterclockwise;
                            myArcSegment1.Point = new Point(nLeft, nTop);
                            myArcSegment1.Size = new Size(SmallArrowCurveRadius, SmallArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);


                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(m_nEndArrowPos, nTop + nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(LargeArrowCurveRadius, LargeArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - Corner, nTop + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width, nTop + nCursorHotSpotSize + Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width, Height - Corner);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width - Corner, Height);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);


                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft + Corner, Height);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft, Height - Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft, Corner + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);


                            #endregion

                            myPathFigure.Segments = mySegmentCollection;
                            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
                            myPathFigureCollection.Add(myPathFigure);
                            PathGeometry arr2 = new PathGeometry();
                            arr2.Figures = myPathFigureCollection;
                            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, arr2, arr1);
                            Geometry = cg;


                            break;
                        }
                    // Tip at (Width, 0): the notch mirrors RIGHTBOTTOM and reaches the top edge at
                    // Width - 20 and Width - 10.
                    case Position.LEFTBOTTOM:
                        {
                            // Anchored at the top-right corner, so the panel grows left and down.
                            Rect rect = new Rect(this.Width - nWidth, nTop, nWidth, nHeight);
                            RectangleGeometry arr1 = new RectangleGeometry(rect);       // for intersection

                            PathFigure myPathFigure = new PathFigure();
                            ArcSegment myArcSegment1;
                            LineSegment myLineSegment;

                            myPathFigure.StartPoint = new Point(nLeft, nTop + nCursorHotSpotSize + Corner);


                            #region LEFTBOTTOM

                            PathSegmentCollection mySegmentCollection = new PathSegmentCollection();

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft + Corner, nTop + nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90; ;
                            mySegmentCollection.Add(myArcSegment1);



                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - m_nEndArrowPos, nTop + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width, nTop);
                            myArcSegment1.Size = new Size(LargeArrowCurveRadius, LargeArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);


                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Counterclockwise;
                            myArcSegment1.Point = new Point(Width - m_nStartArrowPos, nTop + nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(SmallArrowCurveRadius, SmallArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - Corner, nTop + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width, nTop + nCursorHotSpotSize + Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width, Height - Corner);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width - Corner, Height);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);


                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft + Corner, Height);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft, Height - Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft, Corner + nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);


                            #endregion

                            myPathFigure.Segments = mySegmentCollection;
                            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
                            myPathFigureCollection.Add(myPathFigure);
                            PathGeometry arr2 = new PathGeometry();
                            arr2.Figures = myPathFigureCollection;
                            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, arr2, arr1);
                            Geometry = cg;


                            break;
                        }
                    // Tip at (Width, Height): the arrow band is along the bottom edge, and the
                    // body spans from 0 to Height minus the band.
                    case Position.LEFTTOP:
                        {
                            // Anchored at the bottom-right corner, so the panel grows left and up.
                            Rect rect = new Rect(this.Width - nWidth, this.Height - nHeight, nWidth, nHeight);
                            RectangleGeometry arr1 = new RectangleGeometry(rect);       // for intersection

                            PathFigure myPathFigure = new PathFigure();
                            ArcSegment myArcSegment1;
                            LineSegment myLineSegment;

                            myPathFigure.StartPoint = new Point(Width, this.Height - nCursorHotSpotSize - Corner);


                            #region LEFTTOP

                            PathSegmentCollection mySegmentCollection = new PathSegmentCollection();
                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width - Corner, Height - nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90; ;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - m_nStartArrowPos, Height - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Counterclockwise;
                            myArcSegment1.Point = new Point(Width, Height);
                            myArcSegment1.Size = new Size(SmallArrowCurveRadius, SmallArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);


                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width - m_nEndArrowPos, Height - nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(LargeArrowCurveRadius, LargeArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft + Corner, Height - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft, Height - nCursorHotSpotSize - Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft, Corner);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft + Corner, nTop);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - Corner, nTop);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width, Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width, Height - Corner - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);


                            #endregion

                            myPathFigure.Segments = mySegmentCollection;
                            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
                            myPathFigureCollection.Add(myPathFigure);
                            PathGeometry arr2 = new PathGeometry();
                            arr2.Figures = myPathFigureCollection;
                            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, arr2, arr1);
                            Geometry = cg;


                            break;
                        }
                    // Tip at (0, Height): the notch meets the bottom body edge at x = 20 and x =
                    // 10.
                    case Position.RIGHTTOP:
                        {
                            // Anchored at the bottom-left corner, so the panel grows right and up.
                            Rect rect = new Rect(nLeft, Height - nHeight, nWidth, nHeight);
                            RectangleGeometry arr1 = new RectangleGeometry(rect);       // for intersection

                            PathFigure myPathFigure = new PathFigure();
                            ArcSegment myArcSegment1;
                            LineSegment myLineSegment;

                            myPathFigure.StartPoint = new Point(Width, this.Height - nCursorHotSpotSize - Corner);


                            #region RIGHTTOP

                            PathSegmentCollection mySegmentCollection = new PathSegmentCollection();
                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width - Corner, Height - nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90; ;
                            mySegmentCollection.Add(myArcSegment1);



                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(m_nEndArrowPos, Height - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft, Height);
                            myArcSegment1.Size = new Size(LargeArrowCurveRadius, LargeArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);


                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Counterclockwise;
                            myArcSegment1.Point = new Point(m_nStartArrowPos, Height - nCursorHotSpotSize);
                            myArcSegment1.Size = new Size(SmallArrowCurveRadius, SmallArrowCurveRadius);
                            myArcSegment1.RotationAngle = 30;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft + Corner, Height - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft, Height - nCursorHotSpotSize - Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(nLeft, Corner);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(nLeft + Corner, nTop);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width - Corner, nTop);
                            mySegmentCollection.Add(myLineSegment);

                            myArcSegment1 = new ArcSegment();
                            myArcSegment1.IsLargeArc = false;
                            myArcSegment1.SweepDirection = SweepDirection.Clockwise;
                            myArcSegment1.Point = new Point(Width, Corner);
                            myArcSegment1.Size = new Size(Corner, Corner);
                            myArcSegment1.RotationAngle = 90;
                            mySegmentCollection.Add(myArcSegment1);

                            myLineSegment = new LineSegment();
                            myLineSegment.Point = new Point(Width, Height - Corner - nCursorHotSpotSize);
                            mySegmentCollection.Add(myLineSegment);


                            #endregion

                            myPathFigure.Segments = mySegmentCollection;
                            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
                            myPathFigureCollection.Add(myPathFigure);
                            PathGeometry arr2 = new PathGeometry();
                            arr2.Figures = myPathFigureCollection;
                            CombinedGeometry cg = new CombinedGeometry(GeometryCombineMode.Intersect, arr2, arr1);
                            Geometry = cg;


                            break;
                        }

                }
            }
            else	// without the arrow
            {

                // Plain rounded rectangle of the scaled size, pushed to the same anchoring corner
                // as in the arrow cases.
                switch (m_nPosToOwner)
                {
                    case Position.RIGHTBOTTOM:
                        {
                            Geometry = new RectangleGeometry(new Rect(nLeft, nTop, nWidth, nHeight), Corner, Corner);
                            break;
                        }
                    case Position.LEFTBOTTOM:
                        {
                            nLeft = this.Width - nWidth;
                            Geometry = new RectangleGeometry(new Rect(nLeft, nTop, nWidth, nHeight), Corner, Corner);
                            break;
                        }

                    case Position.LEFTTOP:
                        {
                            nLeft = this.Width - nWidth;
                            nTop = this.Height - nHeight;
                            Geometry = new RectangleGeometry(new Rect(nLeft, nTop, nWidth, nHeight), Corner, Corner);
                            break;
                        }
                    case Position.RIGHTTOP:
                        {
                            nTop = Height - nHeight;
                            Geometry = new RectangleGeometry(new Rect(nLeft, nTop, nWidth, nHeight), Corner, Corner);
                            break;
                        }
                }
       
            }


            // Arrow is true whenever ShowHelpButton is, so the arrow branch above has already
            // built m_HelpButtonGeometry for this union.
            Geometry geometry = Geometry;
            if (ShowHelpButton)
            {
                geometry = new CombinedGeometry(GeometryCombineMode.Union, Geometry, m_HelpButtonGeometry);
            }


            this.Clip = geometry;
            // VisualClip is dropped only when the panel is at full size and no glide is running.
            this.VisualClip = nHeight == this.Height && nWidth == this.Width && m_nMovingAnimationStep == 0 ? null : geometry;

            Refresh();
        }

        /// <summary>
        /// Measures icon, title, shortcut and body text to get the size, then picks the quadrant
        /// that keeps the panel inside the MDI frame and hands the rectangle to SetBounds. The
        /// returned size is computed even when SetBounds ignores it because the panel is detached.
        /// </summary>
        internal Size CalculateSize()
        {
            Size is_size = SystemInformation.SmallCaptionButtonSize;
            double nWidth = 0;
            double nHeight = 0;


            if (Icon != null)
            {
                nHeight = is_size.Height;

            }

            if (ToolTipTitle != null && ToolTipTitle.Length > 0)
            {
                Typeface typeface = new Typeface(SystemFonts.SmallCaptionFontFamily, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
                FormattedText textToolTipText = new FormattedText(this.ToolTipTitle, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, SystemColors.InfoTextBrush);

                textToolTipText.TextAlignment = TextAlignment.Left;
                textToolTipText.Trimming = TextTrimming.None;
                textToolTipText.MaxLineCount = 1;

                // Title width plus 10; its height only matters when taller than the icon.
                nWidth = textToolTipText.Width + 10;
                nHeight = Math.Max(nHeight, textToolTipText.Height);

                // Two icon widths are reserved because OnRender offsets the title by the icon
                // width twice.
                if (Icon != null)
                    nWidth += is_size.Width*2;

                FlexToolBarBaseButton tiToolItem;
                TorsaVoCommand cmdToolItem;
                if (TorsaVoToolItemManager.GetVisibleToolItem(ItemID, out tiToolItem) 
                    && tiToolItem.CommandID != -1
                    && TorsaVoCommandManager.TryGetCommand(tiToolItem.CommandID, out cmdToolItem)
                    && cmdToolItem.InputKeyGesture != null
                    )
                {
                    string s = "("+TorsaVoCommandManager.CompositeKeyForKeyGesture(cmdToolItem.InputKeyGesture.Key, cmdToolItem.InputKeyGesture.Modifiers)+")";
                    textToolTipText = new FormattedText(s, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, SystemColors.InfoTextBrush);

                    textToolTipText.TextAlignment = TextAlignment.Left;
                    textToolTipText.Trimming = TextTrimming.WordEllipsis;
                    textToolTipText.MaxLineCount = 1;

                    nWidth += textToolTipText.Width + 10;
                }

            }


            double nCursorHotSpotSize = TallaTor.SystemManager.FlexParameters.CursorHotSpot * 2;
            double nTextWidth = 0;
            double nTextHeight = 0;

            if (ToolTipText != null && ToolTipText.Length > 0)
            {
                Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
                FormattedText textToolTipText = new FormattedText(this.ToolTipText, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeface, 12, SystemColors.InfoTextBrush);
                textToolTipText.TextAlignment = TextAlignment.Left;
                textToolTipText.Trimming = TextTrimming.None;
                // Body text wraps at 350, and 15 is added to the rounded width. With a 200-wide,
                // 32-high text and 16-high buttons, that gives 215 × 32, plus 5 added to the upper
                // block.
                textToolTipText.MaxTextWidth = 350;

                nTextWidth = Math.Ceiling(textToolTipText.Width) + 15;
                nTextHeight = Math.Max(is_size.Height, Math.Ceiling(textToolTipText.Height));

                nHeight += 5;
            }


            // Example: title block 122 wide and 21 high, body 215 × 32, gives 215 × (21 + 32 + 10)
            // = 215 × 63.
            double nToolTipWidth = Math.Max(nTextWidth, nWidth);
            double nToolTipHeight = nHeight + nTextHeight + 10;

            double nPosX, nPosY;
            nPosX = PosAtMDIFrame.X;
            nPosY = PosAtMDIFrame.Y;

            // Without an arrow the panel starts one band below the anchor; with an arrow it keeps
            // the anchor and grows taller by the band that holds the notch, e.g. 63 + 10 = 73 for
            // CursorHotSpot 5.
            if (!Arrow)
            {
                nPosY += nCursorHotSpotSize;
            }
            else
            {
                nToolTipHeight += nCursorHotSpotSize;
            }
            // Resets to RIGHTBOTTOM on every call, so the quadrant depends only on the current
            // position and size.
            m_nPosToOwner = Position.RIGHTBOTTOM;
            Rect rectMDIFrame = TallaTorDockingManager.MDIParent.MDIFrameBounds;
            bool bOffScreenRight = (nPosX + nToolTipWidth > rectMDIFrame.Width);
            bool bOffScreenBottom = (nPosY + nToolTipHeight > rectMDIFrame.Height);

            // Example: in an 800×600 frame with anchor (700, 570) and size 215×73, both edges
            // overflow, so x becomes 485, y becomes 497, and the position is LEFTTOP.
            if (bOffScreenRight)
            {
                nPosX -= nToolTipWidth;
                if (bOffScreenBottom)
                {
                    m_nPosToOwner = Position.LEFTTOP;
                    nPosY -= nToolTipHeight;
                }
                else
                    m_nPosToOwner = Position.LEFTBOTTOM;
            }
            else if (bOffScreenBottom)
            {
                m_nPosToOwner = Position.RIGHTTOP;
                nPosY -= nToolTipHeight;
            }


            // The rectangle is in MDI-frame coordinates; SetBounds only records it once the panel
            // has a parent.
            SetBounds(new Rect(nPosX, nPosY, nToolTipWidth, nToolTipHeight));

            return new Size(nToolTipWidth, nToolTipHeight);

        }

        /// <summary>
        /// Decides between placing the panel directly and gliding to the new rectangle: the first
        /// placement after Close arranges it at once, and later placements start the moving
        /// animation from the last reached source.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            // Detached panels keep no bounds, which is why ShowHide calls CalculateSize again
            // after attaching.
            if (this.Parent == null)
                return;

            // just simply resizing instead of total arrangement.
            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
                return;


            // valid cases :
            //  1. first time when the element is not open, no animation, update "source" and "target"
            //  2. not during the animation, just set the one "target" then start animation
            //  3. during the animation, that is "target not equal to "Bounds""
            bool bFirstTime = m_rectSourceBoundsAtMDIFrame.IsEmpty;

            if (bFirstTime)		// case 1
            {
                m_rectSourceBoundsAtMDIFrame = rectBounds;
                m_rectTargetBoundsAtMDIFrame = rectBounds;
            }
            else
                m_rectTargetBoundsAtMDIFrame = rectBounds;


            // we only need "this.IsArrangeValid" when m_rectTargetBoundsAtMDIFrame gets updated
            if (Bounds == rectBounds && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
                return;

            // First placement: explicit Width and Height come before Arrange so MeasureOverride
            // and ArrangeOverride see a real size.
            if (bFirstTime)
            {
                Width = rectBounds.Width;
                Height = rectBounds.Height;
                Arrange(rectBounds);
            }
            else
            {

                // The moving timer advances MovingAnimationStep, and UpdateBounds interpolates
                // from source to target; an already running timer keeps going toward the updated
                // target.
                CreateMovingAnimationTimer();
            }
        }

        /// <summary>
        /// Places the panel at a rectangle given in MDI-frame coordinates by converting its
        /// top-left corner to screen coordinates and then into the parent's coordinates, with no
        /// animation.
        /// </summary>
        internal virtual void SetBoundsAtMDIFrameCoord( Rect rectNewBoundsAtMDIFrameCoord )
        {
            if ( rectNewBoundsAtMDIFrameCoord.IsEmpty )
                return;

            if ( this.Parent == null || !( this.Parent is Visual ) )
                return;


            // just simply resizing instead of total arrangement.
            if ( rectNewBoundsAtMDIFrameCoord.IsEmpty || !TallaTorUtil.IsReadyForArrange( this ) ||
                double.IsNaN( rectNewBoundsAtMDIFrameCoord.Left ) || double.IsNaN( rectNewBoundsAtMDIFrameCoord.Top ) ||
                double.IsNaN( rectNewBoundsAtMDIFrameCoord.Width ) || double.IsNaN( rectNewBoundsAtMDIFrameCoord.Height ) )
                return;

           
            if ( BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && !m_bSizeChanged && TallaTorUtil.GetPassInitialMeasure( this ) && IsArrangeValid )
                return;



            // In the designer the frame point is used as a screen point without conversion.
            Point ptTopLeftScreenCoord = rectNewBoundsAtMDIFrameCoord.TopLeft;
            if ( !DesignMode )
                ptTopLeftScreenCoord = TallaTorUtil.ConvertPointToScreenCoord( TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft );

            // we already checked the operator it's not null 
            Visual v = this.Parent as Visual;
            Point ptTopLeftParentCoord = TallaTorUtil.ConvertPointFromScreenCoord( v , ptTopLeftScreenCoord );


            Width = rectNewBoundsAtMDIFrameCoord.Width;
            Height = rectNewBoundsAtMDIFrameCoord.Height;
            Arrange( new Rect( ptTopLeftParentCoord, rectNewBoundsAtMDIFrameCoord.Size ) );
        }




        #endregion

        #region Public Properties

        /// <summary>
        /// True if any help action is available: a help context, a help file (even an empty trimmed
        /// one), a HelpButtonClick subscriber, or a command event.
        /// </summary>
        internal bool ShowHelpButton
        {
            get { return HelpContext != null || m_csHelpFile != null || HelpButtonClick != null || CommandEventDefined; }
        }

        /// <summary>
        /// Leading and trailing whitespace is trimmed; null stays null.
        /// </summary>
        public string HelpFile
        {
            get { return m_csHelpFile; }
            set
            {
                m_csHelpFile = value;
                if (m_csHelpFile != null)
                    m_csHelpFile = m_csHelpFile.Trim();
            }
        }
        public string HelpContext
        {
            get { return m_csHelpContext; }
            set
            {
                m_csHelpContext = value;
                if (m_csHelpContext != null)
                    m_csHelpContext = m_csHelpContext.Trim();
            }
        }

        /// <summary>
        /// Forced on while the help button is shown, so the arrow band is always there in that
        /// case.
        /// </summary>
        public bool Arrow
        {
            get { return m_bArrow || ShowHelpButton; }
            set { m_bArrow = value; }
        }

        /// <summary>
        /// Vertical start of the content in OnRender: twice CursorHotSpot for the LEFT positions
        /// when Arrow is on, otherwise 0.
        /// </summary>
        internal int GetOffset()
        {
            int nOffset = Arrow ? TallaTor.SystemManager.FlexParameters.CursorHotSpot * 2 : 0;

            if ((m_nPosToOwner == Position.RIGHTBOTTOM) || (m_nPosToOwner == Position.RIGHTTOP))
            {
                nOffset = 0;
            }
            return nOffset;
        }




        #endregion

        #region Public Property

        /// <summary>
        /// True while the panel is attached to a parent, including during its fade-out.
        /// </summary>
        public bool Active
        {
            get { return (this.Parent != null); }
        }

        /// <summary>
        /// Repositions around a new anchor point. A detached panel restarts its show delay; an
        /// attached one recomputes its bounds through CalculateSize and reshapes its clip right
        /// away.
        /// </summary>
        public void MoveTo(Point ptPosAtMDIFrame)
        {
            if (DesignMode)
                return;

            if (PosAtMDIFrame == ptPosAtMDIFrame)
                return;

            PosAtMDIFrame = ptPosAtMDIFrame;

            CalculateSize();

            if (this.Parent == null)
                CreateShowDelayTimer(m_nInitialDelay);
            else
            {
                UpdateClipRegion();
            }
        }


        public void MoveTo(string text, Point ptPosAtMDIFrame)
        {
            if (DesignMode)
                return;

            // When the point is unchanged, the new text is not stored either.
            if (PosAtMDIFrame == ptPosAtMDIFrame)
                return;

            m_csToolTipText = text;

            MoveTo(ptPosAtMDIFrame);
        }


        #endregion

        #region constants
        /// <summary>
        /// Radius of the rounded corners, used as both arc size and inset in every outline.
        /// </summary>
        internal double Corner
        {
            get { return 5; }
        }

        /// <summary>
        /// Arc radii for the two sides of the arrow notch; the larger one gives the curve from the
        /// tip to m_nEndArrowPos.
        /// </summary>
        internal double LargeArrowCurveRadius
        {
			get { return 48; }
        }

        internal double SmallArrowCurveRadius
        {
			get { return 40; }
        }

        #endregion		// CONSTANTS


        #region animation by step

        #region Moving Animation

        /// <summary>
        /// Ticks every 10 msec, the same period as the reveal timer; does nothing if a glide is
        /// already running.
        /// </summary>
        private void CreateMovingAnimationTimer()
        {
            if (m_MovingAnimationTimer != null)
                return;
            TimerCallback timerCB1 = new TimerCallback(MovingAnimationTimer_Elapsed);
            m_MovingAnimationTimer = new Timer(timerCB1);
            m_MovingAnimationTimer.Change(10, 10);
        }

        private void DestroyMovingAnimationTimer()
        {
            if (m_MovingAnimationTimer == null)
                return;

            m_MovingAnimationTimer.Change(-1, -1);
            m_MovingAnimationTimer.Dispose();
            m_MovingAnimationTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread and marshals the step to the UI thread at Send priority.
        /// </summary>
        protected void MovingAnimationTimer_Elapsed(object sender)
        {
            if (m_MovingAnimationTimer == null)
                return;

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                DoMovingAnimation(this);
            }));
        }

        internal static void DoMovingAnimation(FlexToolTip tooltip)
        {
            tooltip.MovingAnimationStep++;
        }

        /// <summary>
        /// Reaching max or dropping to 0 ends the glide: the timer stops, source becomes target and
        /// the step returns to 0, so the final UpdateBounds with ratio 0 lands exactly on the
        /// target.
        /// </summary>
        internal int MovingAnimationStep
        {
            get { return m_nMovingAnimationStep; }
            set
            {
                m_nMovingAnimationStep = value;
                if (m_nMovingAnimationStep >= m_nMaxAnimationSteps || m_nMovingAnimationStep <= 0)
                {
                    DestroyMovingAnimationTimer();
                    
                    m_rectSourceBoundsAtMDIFrame = m_rectTargetBoundsAtMDIFrame;

                    m_nMovingAnimationStep = 0;
                }

                UpdateBounds();
            }
        }

        /// <summary>
        /// Interpolates linearly between source and target. With max 10, source left 100, target
        /// left 160 and step 5, the ratio is 0.5 and left is 130; width, height and top follow the
        /// same formula.
        /// </summary>
        private void UpdateBounds()
        {
            if (m_rectSourceBoundsAtMDIFrame.IsEmpty || m_rectTargetBoundsAtMDIFrame.IsEmpty)
                return;

            double nRatio = (double)MovingAnimationStep / (double)m_nMaxAnimationSteps;

            
            double nWidth, nHeight, nLeft, nTop;

            nWidth = m_rectSourceBoundsAtMDIFrame.Width + (m_rectTargetBoundsAtMDIFrame.Width - m_rectSourceBoundsAtMDIFrame.Width) * nRatio;
            nHeight = m_rectSourceBoundsAtMDIFrame.Height + (m_rectTargetBoundsAtMDIFrame.Height - m_rectSourceBoundsAtMDIFrame.Height) * nRatio;
            nLeft = m_rectSourceBoundsAtMDIFrame.Left + (m_rectTargetBoundsAtMDIFrame.Left - m_rectSourceBoundsAtMDIFrame.Left) * nRatio;
            nTop = m_rectSourceBoundsAtMDIFrame.Top + (m_rectTargetBoundsAtMDIFrame.Top - m_rectSourceBoundsAtMDIFrame.Top) * nRatio;




            // Sometimes Measure would return Nan..
            if (nWidth < 0 || nHeight < 0)
                return;

            Point pt = new Point(nLeft, nTop);
            Rect rect = new Rect(pt, new Size(nWidth, nHeight));
            // Width and Height are set explicitly so the clip rebuilt below scales against the new
            // size.
            this.InvalidateMeasure();
            this.Width = rect.Width;
            this.Height = rect.Height;
            // base.Arrange skips the override that clears m_bSizeChanged.
            base.Arrange(rect);
            UpdateClipRegion();

        }






        #endregion

        #endregion

        #region Toggle Button

        /// <summary>
        /// Exposes the panel's single help button instance.
        /// </summary>
        internal HelpButton HelpButton
        {
            get { return m_HelpButton; }
        }


        #endregion


        #region Tool Item Related

        /// <summary>
        /// Set before Show so that UpdateCommandInfo, the shortcut lookup and OnMouseLeave can find
        /// the owning tool item.
        /// </summary>
        public long ItemID
        {
            get { return m_nItemID; }
            set 
            {
                if (m_nItemID == value)
                    return;

                m_nItemID = value;
            }
        }

        /// <summary>
        /// Refreshes the command ID and event flag from the visible tool item; if the item is not
        /// visible, the ID becomes -1 and CommandEventDefined keeps its previous value. Help file
        /// and context are filled from the command only while empty, and the context only when
        /// there is still no help file.
        /// </summary>
        private void UpdateCommandInfo()
        {
            m_nCommandID = -1;

            FlexToolBarBaseButton tiToolItem;
            if (TorsaVoToolItemManager.GetVisibleToolItem(ItemID, out tiToolItem))
            {
                CommandEventDefined = TallaTorUtil.FindCommandEvent(tiToolItem.CommandID, COMMAND_EVENT.HELPBUTTON_CLICK);
                m_nCommandID = tiToolItem.CommandID;

                TorsaVoCommand torsaVoCommand;
                if (m_nCommandID != -1 && TorsaVoCommandManager.TryGetCommand(m_nCommandID, out torsaVoCommand))
                {

               
                    if (HelpFile == null || HelpFile.Length == 0)
                        HelpFile = torsaVoCommand.HelpFile;

                    if (HelpFile == null || HelpFile.Length == 0)
                    {
                        if (HelpContext == null || HelpContext.Length == 0)
                            HelpContext = torsaVoCommand.HelpContext;
                    }
                }
            }

        }






        #endregion

        /// <summary>
        /// Any Width change, including those made by Refresh, UpdateBounds and SetBounds, raises
        /// the flag until the next explicit Arrange.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            m_bSizeChanged = true;
        }
        
        /// <summary>
        /// Metadata callback registered in the static constructor; it forwards to the instance
        /// method.
        /// </summary>
        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolTip))
                return;

            FlexToolTip tooltip = (sender as FlexToolTip);
            tooltip.WidthChangedEvent();
        }



        /// <summary>
        /// Same as the width case: raises the flag that blocks the unchanged-rectangle shortcut in
        /// SetBounds.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            m_bSizeChanged = true;
        }
        
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolTip))
                return;

            FlexToolTip tooltip = (sender as FlexToolTip);
            tooltip.HeightChangedEvent();
        }
    }
}
