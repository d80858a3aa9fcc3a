/*
 * Draws and drives one caption-style button as a Panel that paints itself in OnRender. There are
 * three drawing paths. The system button is a gold radial-gradient ellipse around the owner's
 * icon. A button with its own icon in m_Icon gets a custom ring drawing. Every other button blits
 * a WriteableBitmap that DrawFormUtil.DrawWindowCaptionButton fills, and that bitmap is rebuilt
 * only when window state, button state or extra info changes. Mouse enter, leave and press flip
 * Hit and LeftDown, which restart a threading timer. Each tick marshals DoAnimation onto a
 * dispatcher, where AnimationStep moves m_dAlpha between 0 and 1 and calls Refresh to re-arrange
 * and redraw the button at the rect from the layout helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xaml;
using System.Windows.Markup;
using System.ComponentModel;
using System.Threading;

namespace TallaTor
{
    [ToolboxItem(false)]
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class MDICaptionButton : Panel
    {
        /// <summary>
        /// Set once by the constructor that takes an id. It picks the icon, the colours, the
        /// tooltip, the drawing path and whether Arrange clips; the parameterless constructor
        /// leaves it at CAPTION_BUTTON_NONE.
        /// </summary>
        protected CAPTION_BUTTONS_ID m_nButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_NONE;

        private BaseButtonDecorator m_Decorator = new BaseButtonDecorator();

        /// <summary>
        /// This field and the next two hold the state that m_NewSource was last drawn for.
        /// DrawCaptionButton only ever computes NORMAL, MAXIMIZE or MINIMIZE, so the ERROR start
        /// value forces a bitmap to be built on the first draw.
        /// </summary>
        private WIN32_WINDOWSTATE m_nWindowState = WIN32_WINDOWSTATE.ERROR;

        private WIN32_BUTTONSTATE m_nButtonState = WIN32_BUTTONSTATE.ERROR;

        private BUTTON_ADDITIONAL_INFO m_nAdditionalInfo = BUTTON_ADDITIONAL_INFO.BAI_ERROR;

        /// <summary>
        /// When this is a SyronixMDIWindow or FlexDocument, Icon and WindowState are read from it.
        /// Its dispatcher also runs animation steps when no MDI parent exists.
        /// </summary>
        private FrameworkElement m_Owner = null;

        /// <summary>
        /// While this element has a parent and is Visible, IsPressedMode is true and the button
        /// draws as pressed, whatever the mouse does.
        /// </summary>
        private FrameworkElement m_AssociatedElement = null;

        // 鼠标是否在按钮上
        private bool m_bHit = false;

        /// <summary>
        /// Set on left press and cleared on release or leave. A release raises ClickEvent only
        /// while this is still set, so a press that started elsewhere or wandered off never clicks.
        /// </summary>
        private bool m_bLeftDown = false;

        /// <summary>
        /// Divisor for m_dAlpha: step 15 of 30 gives alpha 0.5, step 30 gives 1.0.
        /// </summary>
        private int m_nMaxAnimationSteps = 30;

        /// <summary>
        /// Bitmap replaced by the last UpdateBitmapSource, faded out against m_NewSource while
        /// animating. DestroyAnimationTimer drops it.
        /// </summary>
        private WriteableBitmap m_PreSource = null;

        private WriteableBitmap m_NewSource = null;

        /// <summary>
        /// Only the Icon setter writes this. When it is non-null, DrawCaptionButton hands all
        /// drawing to DrawCustomCaptionButton, even when the Icon getter returns the owner's icon
        /// instead.
        /// </summary>
        private ImageSource m_Icon = null;

        /// <summary>
        /// Non-null exactly while an animation runs; IsAnimating and the late-tick check in
        /// AnimationTimer_Elapsed both test it.
        /// </summary>
        private Timer m_AnimationTimer = null;

        private int m_nAnimationStep = 0;

        /// <summary>
        /// Gradient offsets used by the custom drawing; the inner ratio also scales the inner
        /// ring's radius.
        /// </summary>
        private double m_dInnerRatio = 0.7;
        private double m_dMiddleRatio = 0.8;
        private double m_dOuterRatio = 1.0;

        /// <summary>
        /// Multiplied by 255 and truncated into the colour's alpha byte at draw time: 0.3 gives 76,
        /// 0.5 gives 127.
        /// </summary>
        private double m_dInnerAlpha = 0.3;
        private double m_dMiddleAlpha = 0.5;
        private double m_dOuterAlpha = 1;

        /// <summary>
        /// Defaults for the gradient; the system button swaps in gold shades. Their alpha byte is
        /// overwritten on every draw.
        /// </summary>
        private Color m_InnerColor = Color.FromRgb(0, 0, 0);
        private Color m_MiddleColor = Color.FromRgb(128, 128, 128);
        private Color m_OuterColor = Color.FromRgb(220, 220, 220);

        /// <summary>
        /// 0 to 1, set only by AnimationStep. Icons draw at opacity 0.5 + 0.5 * alpha, and bitmaps
        /// crossfade by it.
        /// </summary>
        private double m_dAlpha = 0.0;

        /// <summary>
        /// Degrees of rotation about the button centre, applied only on the bitmap path.
        /// </summary>
        private double m_dRotation = 0;

        /// <summary>
        /// Hover and pressed flags as snapshotted by UpdateAllBrushes when a timer starts. Drawing
        /// reads these rather than live mouse state, so the look stays fixed for the whole fade;
        /// Reset clears them.
        /// </summary>
        private bool m_bHitState = false;
        private bool m_bPressedState = false;

        /// <summary>
        /// Last rect passed to Arrange. In design mode outside a TallaTor parent, Bounds returns
        /// it, and the Width/Height callbacks keep its size in step.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;

        /// <summary>
        /// When non-empty, GetToolTipText returns it instead of the per-id text.
        /// </summary>
        private string m_csToolTipText = string.Empty;

        /// <summary>
        /// Loads the icon URI for the five navigation ids and recolours the system button. Any
        /// other id keeps no icon and uses the bitmap path.
        /// </summary>
        public MDICaptionButton(FrameworkElement owner, CAPTION_BUTTONS_ID nButtonID)
        {
            m_nButtonID = nButtonID;
            m_Owner = owner;

            if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD)
            {
                Uri _iconUri = TallaTorUtil.GetBackwardIcon();
                this.Icon = BitmapFrame.Create(_iconUri);
            }
            else if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD)
            {
                Uri _iconUri = TallaTorUtil.GetForwardIcon();
                this.Icon = BitmapFrame.Create(_iconUri);
            }
            else if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_FITINTOSCREEN)
            {
                Uri _iconUri = TallaTorUtil.GetFitIntoScreenIcon();
                this.Icon = BitmapFrame.Create(_iconUri);
            }
            else if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE)
            {
                Uri _iconUri = TallaTorUtil.GetTaskBrowserIcon();
                this.Icon = BitmapFrame.Create(_iconUri);
            }
            else if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_PAGESCOUNTINVIEW)
            {
                Uri _iconUri = TallaTorUtil.GetPagesCountIcon();
                this.Icon = BitmapFrame.Create(_iconUri);
            }
            else if (m_nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM)
            {
                m_InnerColor = Colors.Gold;
                m_MiddleColor = Colors.LightGoldenrodYellow;
                m_OuterColor = Colors.Goldenrod;
            }

            // Initialize is virtual, so a derived override runs here, before the derived
            // constructor's own body.
            Initialize();
        }

        public MDICaptionButton()
        {
            Initialize();
        }

        /// <summary>
        /// The Width and Height metadata overrides attach callbacks that keep m_rectBounds in step
        /// at design time. Checked is registered with default false and a callback that raises
        /// CheckedEvent and refreshes.
        /// </summary>
        static MDICaptionButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MDICaptionButton), new FrameworkPropertyMetadata(typeof(MDICaptionButton)));
            FocusableProperty.OverrideMetadata(typeof(MDICaptionButton), new UIPropertyMetadata(true));

            WidthProperty.OverrideMetadata(typeof(MDICaptionButton), new FrameworkPropertyMetadata(WidthChangedEvent));
            HeightProperty.OverrideMetadata(typeof(MDICaptionButton), new FrameworkPropertyMetadata(HeightChangedEvent));

            
            // Checked Property;
            CheckedProperty = DependencyProperty.Register("Checked", typeof(bool),
                typeof(MDICaptionButton),
                    new PropertyMetadata(false, CheckedChangedEvent));
        }

        /// <summary>
        /// A Transparent background, unlike a null one, makes the whole panel hit-testable, so
        /// mouse events arrive over its empty areas. Enabling or disabling triggers Refresh so the
        /// dimmed or normal look is drawn.
        /// </summary>
        protected virtual void Initialize()
        {
            Focusable = true;
            IsEnabled = true;

            Background = Brushes.Transparent;

            IsEnabledChanged += new DependencyPropertyChangedEventHandler(Button_IsEnabledChanged);
        }

        internal CAPTION_BUTTONS_ID ButtonID
        {
            get
            {
                return m_nButtonID;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return (DesignerProperties.GetIsInDesignMode(this));
            }
        }

        /// <summary>
        /// The point must be in MDI frame coordinates. The result is false with no parent or with
        /// empty bounds, so a detached button never reports a hit.
        /// </summary>
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null)
            {
                return false;
            }

            Rect rectBounds = this.BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
            {
                return false;
            }

            return (rectBounds.Contains(ptMousePosAtMDIFrame));
        }

        /// <summary>
        /// Reads the current mouse position itself, so OnKeyDown can ask whether the pointer is
        /// over the button without a mouse event.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
            {
                return false;
            }
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return (this.HitTest(ptMousePosAtMDIFrame));
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Drawing uses the explicit Width and Height, so nothing is painted while either is
            // auto (NaN). Refresh sets them explicitly around its Arrange for this reason. The
            // transparent rectangle fills the surface so hits register everywhere.
            if (!(double.IsNaN(this.Width) || double.IsNaN(this.Height)))
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, Width, Height));
                CAPTION_BUTTONS_ID nButtonID = ButtonID;
                if (nButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM)
                {
                    DrawSystemButton(dc);
                }
                else
                {
                    this.DrawCaptionButton(dc);
                }
            }
        }

        /// <summary>
        /// Skips drawing when the Icon getter returns null, which covers every case without an
        /// owner.
        /// </summary>
        protected void DrawSystemButton(DrawingContext drawingContext)
        {
            if (Icon == null)
            {
                return;
            }

            Rect rectBounds = new Rect(0, 0, Width, Height);

            double x = Width / 2.0;
            double y = Height / 2.0;

            // Hover without press gives -1, so the ellipse radius grows by 2; pressed gives +1, so
            // it shrinks by 2; idle gives 0.
            double adjustment = m_bHitState ? m_bPressedState ? 1 : -1 : 0;

            SolidColorBrush borderBrush = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128));
            Pen border = new Pen(borderBrush, 1);
            RadialGradientBrush brush = new RadialGradientBrush();
            brush.Center = new Point(0.5, 0.5);
            brush.GradientOrigin = new Point(0.5, 0.5);
            brush.RadiusX = 0.5;
            brush.RadiusY = 0.5;
            // Setting A on the colour fields changes them for later draws too, which is harmless
            // because every draw sets A again first.
            m_InnerColor.A = (byte)(255 * m_dInnerAlpha);
            brush.GradientStops.Add(new GradientStop(m_InnerColor, 0.0));
            m_MiddleColor.A = (byte)(255 * m_dMiddleAlpha);
            brush.GradientStops.Add(new GradientStop(m_MiddleColor, 0.6));
            m_OuterColor.A = (byte)(255 * m_dOuterAlpha);
            brush.GradientStops.Add(new GradientStop(m_OuterColor, 1.0));

            drawingContext.DrawEllipse(brush, border, new Point(x, y), x - 2 * adjustment, y - 2 * adjustment);

            Rect rectIcon = rectBounds;
            // Insets the icon by half of (√2 − 1) of the size, truncated. Worked for 24×24: 9.94
            // truncates to 9, and 9 / 2 is 4. The icon is 16×16 idle, 18×18 hovered (inset 3) and
            // 12×12 pressed (inset 6).
            double dOffsetFactor = Math.Sqrt(2.0) - 1.0;
            int nAdjustment = m_bHitState ? m_bPressedState ? 2 : -1 : 0;
            int nClientOffsetX = (int)(dOffsetFactor * this.Width) / 2 + nAdjustment;
            int nClientOffsetY = (int)(dOffsetFactor * this.Height) / 2 + nAdjustment;
            rectIcon.Inflate(-nClientOffsetX, -nClientOffsetY);

            // Icon opacity runs from 0.5 with no fade progress to 1.0 at full fade; Pop must match
            // this push.
            drawingContext.PushOpacity(0.5 + 0.5 * m_dAlpha);
            drawingContext.DrawImage(Icon, rectIcon);
            drawingContext.Pop();
        }

        /// <summary>
        /// An owner that is a window or document always supplies the icon. m_Icon is returned only
        /// for other owners, and null comes back with no owner at all, even if m_Icon is set.
        /// </summary>
        internal ImageSource Icon
        {
            get
            {
                if (m_Owner == null)
                {
                    return (null);
                }
                if (m_Owner is SyronixMDIWindow)
                {
                    SyronixMDIWindow _child = m_Owner as SyronixMDIWindow;
                    return (_child.Icon);
                }
                else if (m_Owner is FlexDocument)
                {
                    FlexDocument _document = m_Owner as FlexDocument;
                    return (_document.Icon);
                }

                return (m_Icon);
            }
            set
            {
                if (m_Icon == value)
                {
                    return;
                }

                m_Icon = value;
            }
        }

        /// <summary>
        /// Any change restarts the hover animation so the fade reverses direction from the current
        /// step.
        /// </summary>
        internal bool Hit
        {
            get
            {
                return (m_bHit);
            }
            set
            {
                if (m_bHit == value)
                {
                    return;
                }

                m_bHit = value;

                AnimateHitItem();
            }
        }

        /// <summary>
        /// Changes restart the animation too, which re-snapshots the pressed flag.
        /// </summary>
        internal bool LeftDown
        {
            get
            {
                return (m_bLeftDown);
            }
            set
            {
                if (m_bLeftDown == value)
                {
                    return;
                }

                m_bLeftDown = value;

                AnimateHitItem();
            }
        }

        /// <summary>
        /// A FlexDocument answers with its DocumentState. No owner, or an owner of another type,
        /// counts as Normal.
        /// </summary>
        internal WindowState WindowState
        {
            get
            {
                if (m_Owner == null)
                {
                    return (WindowState.Normal);
                }
                if (m_Owner is SyronixMDIWindow)
                {
                    SyronixMDIWindow _child = m_Owner as SyronixMDIWindow;
                    return (_child.WindowState);
                }
                else if (m_Owner is FlexDocument)
                {
                    FlexDocument _document = m_Owner as FlexDocument;
                    return (_document.DocumentState);
                }
                return (WindowState.Normal);
            }
        }

        /// <summary>
        /// At design time outside a TallaTor parent, the size comes from the last rect passed to
        /// Arrange. Otherwise it comes from the layout helper.
        /// </summary>
        internal Rect Bounds
        {
            get
            {
                if (DesignMode && !(TallaTorUtil.IsTallaTorClassType(Parent)))
                {
                    return (m_rectBounds);
                }
                return (TallaTorUtil.GetBounds(this));
            }
        }

        /// <summary>
        /// Empty with no parent, which makes HitTest(Point) fail.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                if (Parent == null)
                {
                    return (Rect.Empty);
                }
                return (TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode));
            }
        }

        /// <summary>
        /// Only panel and ribbon-menu owners give extra info; every other owner gives BAI_ERROR. An
        /// auto-hidden panel maps to UNPINNED. A pinned menu maps to UNPINNED, so the bitmap shows
        /// the action the click would take.
        /// </summary>
        internal virtual BUTTON_ADDITIONAL_INFO GetAdditionalInformation()
        {
            if ((m_Owner == null) || (!(m_Owner is FlexPanel) && !(m_Owner is FlexRibbonMenu)))
            {
                return (BUTTON_ADDITIONAL_INFO.BAI_ERROR);
            }

            BUTTON_ADDITIONAL_INFO nAdditionalInformation = BUTTON_ADDITIONAL_INFO.BAI_ERROR;
            if (m_Owner is FlexPanel)
            {
                FlexPanel _panel = m_Owner as FlexPanel;
                nAdditionalInformation = _panel.AutoHide ? BUTTON_ADDITIONAL_INFO.UNPINNED : BUTTON_ADDITIONAL_INFO.PINNED;
            }
            else if (m_Owner is FlexRibbonMenu)
            {
                FlexRibbonMenu _menu = m_Owner as FlexRibbonMenu;
                nAdditionalInformation = (_menu.Pinned ? BUTTON_ADDITIONAL_INFO.UNPINNED : BUTTON_ADDITIONAL_INFO.PINNED);
            }

            return (nAdditionalInformation);
        }

        /// <summary>
        /// Enter raises the click only while the mouse pointer lies over the button; the Refresh
        /// redraws any change the handler made.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (!(HitTest()))
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                HookupEvent();

                Refresh();
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Hit = true;

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Clearing LeftDown here means a press dragged off the button does not click when released
        /// back over it.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Hit = false;
            LeftDown = false;

            base.OnMouseLeave(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            LeftDown = true;

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// The click fires only if the press began on this button. Refresh runs regardless so the
        /// pressed look is cleared.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (LeftDown)
            {
                this.HookupEvent();
            }

            LeftDown = false;

            Refresh();

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// With null, removes the button from its current Panel parent if it is listed there.
        /// Otherwise adds it to the given panel unless already present, so repeated calls add no
        /// duplicates. The button must not still belong to another panel when added, as WPF allows
        /// an element only one visual parent.
        /// </summary>
        internal void SetParent(Panel parent)
        {
            if (parent == null)
            {
                if ((Parent != null) && (Parent is Panel))
                {
                    Panel _panel = Parent as Panel;
                    if (!_panel.Children.Contains(this))
                    {
                        return;
                    }
                    _panel.Children.Remove(this);
                }
            }
            else
            {
                if (parent.Children.Contains(this))
                {
                    return;
                }
                parent.Children.Add(this);
            }
        }

        /// <summary>
        /// True while the associated element is attached to a parent and Visible; hidden, collapsed
        /// or detached counts as not pressed.
        /// </summary>
        internal bool IsPressedMode()
        {
            if (AssociatedElement == null)
            {
                return (false);
            }
            bool bPressedMode = ((AssociatedElement.Parent != null) && (AssociatedElement.Visibility == Visibility.Visible));
            return (bPressedMode);
        }

        internal FrameworkElement AssociatedElement
        {
            get
            {
                return (m_AssociatedElement);
            }
            set
            {
                m_AssociatedElement = value;
            }
        }

        internal FrameworkElement Owner
        {
            get
            {
                return (m_Owner);
            }
            set
            {
                m_Owner = value;
            }
        }

        public delegate void CheckedEventhandler(object sender, CheckedEventArgs e);

        public event CheckedEventhandler CheckedEvent;

        public event ClickEventhandler ClickEvent;

        /// <summary>
        /// Raises ClickEvent with empty EventArgs; virtual so a subclass can raise something else
        /// on click.
        /// </summary>
        protected virtual void HookupEvent()
        {
            if (ClickEvent != null)
            {
                EventArgs e = new EventArgs();
                ClickEvent(this, e);
            }
        }

        /// <summary>
        /// Refresh does nothing when the button has no parent, when its parent is a
        /// FrameworkElement that has no parent yet, or when Bounds is empty. Width and Height are
        /// set from Bounds so OnRender and the clip in Arrange see real sizes. They are then put
        /// back to NaN if they were auto, so layout still treats them as auto.
        /// </summary>
        internal void Refresh()
        {
            if (Parent == null)
            {
                return;
            }
            if (Parent is FrameworkElement)
            {
                FrameworkElement _frameworkElement = Parent as FrameworkElement;
                if (_frameworkElement.Parent == null)
                {
                    return;
                }
            }
            Rect rectBounds = Bounds;
            if (rectBounds.IsEmpty)
            {
                return;
            }

            bool bWidthNaN = double.IsNaN(this.Width);
            bool bHeightNaN = double.IsNaN(this.Height);

            InvalidateMeasure();
            InvalidateVisual();

            Width = rectBounds.Width;
            Height = rectBounds.Height;

            // Calls this class's Arrange, which records the rect and sets the rounded clip before
            // the base arrange.
            Arrange(rectBounds);

            if (bWidthNaN)
            {
                this.Width = double.NaN;
            }
            if (bHeightNaN)
            {
                this.Height = double.NaN;
            }
        }

        public string ToolTipText
        {
            get
            {
                return (m_csToolTipText);
            }
            set
            {
                m_csToolTipText = value;
            }
        }

        /// <summary>
        /// The explicit ToolTipText wins. Otherwise text is chosen by id and live state, for
        /// example Maximize reads Restore while the owner is maximized. Ids not listed return null.
        /// </summary>
        internal string GetToolTipText()
        {
            if (!string.IsNullOrEmpty(ToolTipText))
            {
                return (ToolTipText);
            }

            string csToolTipText = null;
            BUTTON_ADDITIONAL_INFO nAdditionalInformation = GetAdditionalInformation();
            switch (ButtonID)
            {
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE:
                    if (WindowState == WindowState.Maximized)
                    {
                        csToolTipText = ("Restore");
                    }
                    else
                    {
                        csToolTipText = ("Maximize");
                    }
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE:
                    csToolTipText = ("Restore");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE:
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE:
                    if (WindowState == WindowState.Minimized)
                    {
                        csToolTipText = ("Restore");
                    }
                    else
                    {
                        csToolTipText = ("Minimize");
                    }
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE:
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE:
                    csToolTipText = ("Close");
                    break;
                // This guarded case sits ahead of the plain PIN case, so a pin button owned by a
                // FlexPanel always says Auto hide. Any other owner falls through to the later
                // case.
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN when m_Owner is FlexPanel:
                    csToolTipText = ("Auto hide");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYNCHRONIZE:
                    csToolTipText = ("Synchronize");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_ACTIVATE:
                    csToolTipText = ("Activate");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM:
                    csToolTipText = ("System");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_BACKWARD:
                    csToolTipText = ("Go to previous window");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_FORWARD:
                    csToolTipText = ("Go to next window");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_FITINTOSCREEN:
                    csToolTipText = ("Make window fit into view");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_TASKBROWSE:
                    csToolTipText = ("Tasks browse");
                    break;
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_PAGESCOUNTINVIEW:
                    csToolTipText = ("Please choose the number of documents to fit into view");
                    break;
                // Works with GetAdditionalInformation: a pinned ribbon menu reports UNPINNED,
                // which gives Collapse ribbon menu, while an unpinned one gives Expand.
                case CAPTION_BUTTONS_ID.CAPTION_BUTTON_PIN:
                    if (nAdditionalInformation == BUTTON_ADDITIONAL_INFO.PINNED)
                    {
                        csToolTipText = ("Expand ribbon menu");
                    }
                    else
                    {
                        csToolTipText = ("Collapse ribbon menu");
                    }
                    break;
            }

            return (csToolTipText);
        }

        /// <summary>
        /// Draws only when m_Icon is set. Enabled buttons get a gradient ring when Checked and an
        /// icon inset that reacts to the hover and pressed snapshot. Disabled buttons get a grey
        /// disc when Checked and the icon at 0.3 opacity, with no hover reaction.
        /// </summary>
        protected void DrawCustomCaptionButton(DrawingContext dc)
        {
            if (m_Icon== null)
            {
                return;
            }

            if (this.IsEnabled)
            {
                if (Checked)
                {
                    double dRadiusX = (Width / 2.0) - 1;
                    double dRadiusY = (Height / 2.0) - 1;

                    // Pressed shrinks the ring by 2 and hovered grows it by 2. For 24×24 the base
                    // radius is 11, so hovered gives 13 and pressed gives 9.
                    if (m_bHitState)
                    {
                        dRadiusX -= (m_bPressedState ? 2 : -2);
                        dRadiusY -= (m_bPressedState ? 2 : -2);
                    }

                    RadialGradientBrush brush = new RadialGradientBrush();
                    {
                        brush.Center = new Point(0.5, 0.5);
                        brush.GradientOrigin = new Point(0.5, 0.5);

                        brush.GradientStops.Add(new GradientStop(Colors.Transparent, 0.0));

                        // Transparent out to 0.68 of the radius, so the centre behind the icon
                        // stays empty and the colour starts at the 0.7 ring.
                        brush.GradientStops.Add(new GradientStop(Colors.Transparent, m_dInnerRatio - 0.02));

                        brush.RadiusX = 0.5;
                        brush.RadiusY = 0.5;

                        m_InnerColor.A = (byte)(255 * m_dInnerAlpha);
                        brush.GradientStops.Add(new GradientStop(m_InnerColor, m_dInnerRatio));

                        m_MiddleColor.A = (byte)(255 * m_dMiddleAlpha);
                        brush.GradientStops.Add(new GradientStop(m_MiddleColor, m_dMiddleRatio));

                        m_OuterColor.A = (byte)(255 * m_dOuterAlpha);
                        brush.GradientStops.Add(new GradientStop(m_OuterColor, m_dOuterRatio));
                    }
                    dc.DrawEllipse(brush, null, new Point(Width / 2.0, Height / 2.0), dRadiusX, dRadiusY);

                    Pen penInner = new Pen(new SolidColorBrush(m_InnerColor), 1.0);
                    {
                        // The inner ring lies on the 0.7 gradient stop; the extra half pixel
                        // centres the 1-pixel pen. At radius 13 that is 9.6.
                        dc.DrawEllipse(null, penInner, new Point(Width / 2.0, Height / 2.0), dRadiusX * m_dInnerRatio + 0.5, dRadiusY * m_dInnerRatio + 0.5);
                    }

                    Pen penOuter = new Pen(new SolidColorBrush(m_OuterColor), 1.0);
                    {
                        dc.DrawEllipse(null, penOuter, new Point(Width / 2.0, Height / 2.0), dRadiusX - 0.5, dRadiusY - 0.5);
                    }
                }
                
                Rect rectIcon = new Rect(0, 0, Width, Height);
                
                {
                    double dOffsetFactor = Math.Sqrt(2.0) - 1.0;
                    // Checked shrinks the icon by 2 per side, hover grows it by 2 and press
                    // shrinks it by 2 more. For 24×24, checked and pressed gives an inset of 4 + 4
                    // = 8, so the icon is 8×8.
                    int nAdjustment = Checked ? 2 : 0;
                    if (m_bHitState)
                    {
                        nAdjustment += (m_bPressedState ? 2 : -2);
                    }
                    int nClientOffsetX = (int)(dOffsetFactor * Width) / 2 + nAdjustment;
                    int nClientOffsetY = (int)(dOffsetFactor * Height) / 2 + nAdjustment;
                    rectIcon.Inflate(-nClientOffsetX, -nClientOffsetY);
                }
                
                dc.PushOpacity(0.5 + 0.5 * m_dAlpha);
                dc.DrawImage(m_Icon, rectIcon);
                dc.Pop();
            }
            else
            {
                Rect rectIcon = new Rect(0, 0, Width, Height);
                {
                    double dOffsetFactor = Math.Sqrt(2.0) - 1.0;
                    int nAdjustment = Checked ? 2 : 0;
                    int nClientOffsetX = (int)(dOffsetFactor * Width) / 2 + nAdjustment;
                    int nClientOffsetY = (int)(dOffsetFactor * Height) / 2 + nAdjustment;
                    rectIcon.Inflate(-nClientOffsetX, -nClientOffsetY);
                }

                if (Checked)
                {
                    RadialGradientBrush brush = new RadialGradientBrush();
                    {
                        brush.GradientStops.Add(new GradientStop(Colors.LightGray, m_dInnerRatio));
                        brush.GradientStops.Add(new GradientStop(Colors.Gray, m_dMiddleRatio));
                        brush.GradientStops.Add(new GradientStop(Colors.DarkGray, m_dOuterRatio));
                    }

                    // The ellipse radius is half the size minus the 2-pixel border: 10 for a 24×24
                    // button.
                    double dBorderWidth = 2;
                    double dWidth = Width / 2 - 0.0;
                    double dHeight = Height / 2 - 0.0;
                    dc.DrawEllipse(brush, new Pen(SystemColors.ActiveBorderBrush, dBorderWidth), new Point(Width / 2.0, Height / 2.0), dWidth - dBorderWidth, dHeight - dBorderWidth);
                }

                dc.PushOpacity(0.3);
                
                dc.DrawImage(m_Icon, rectIcon);

                dc.Pop();
            }
        }

        /// <summary>
        /// A set m_Icon sends drawing to the custom path. Design mode always draws NORMAL window
        /// and button state. Otherwise pressed mode wins over hover, and hover counts as pressed
        /// while the left button is down anywhere.
        /// </summary>
        protected void DrawCaptionButton(DrawingContext drawingContext)
        {
            if (m_Icon != null)
            {
                DrawCustomCaptionButton(drawingContext);
                return;
            }

            WIN32_WINDOWSTATE nWindowState = WIN32_WINDOWSTATE.NORMAL;

            if (!DesignMode)
            {
                switch (WindowState)
                {
                    case WindowState.Maximized:
                        {
                            nWindowState = WIN32_WINDOWSTATE.MAXIMIZE;
                        }
                        break;
                    case WindowState.Minimized:
                        {
                            nWindowState = WIN32_WINDOWSTATE.MINIMIZE;
                        }
                        break;
                    default:
                        {
                            nWindowState = WIN32_WINDOWSTATE.NORMAL;
                        }
                        break;
                }
            }

            WIN32_BUTTONSTATE nButtonState = WIN32_BUTTONSTATE.NORMAL;

            if (!DesignMode)
            {
                if (IsPressedMode())
                {
                    nButtonState = WIN32_BUTTONSTATE.PRESSED;
                }
                else if (Hit)
                {
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        nButtonState = WIN32_BUTTONSTATE.PRESSED;
                    }
                    else
                    {
                        nButtonState = WIN32_BUTTONSTATE.HOT;
                    }
                }
            }

            BUTTON_ADDITIONAL_INFO nAdditionalInformation = GetAdditionalInformation();

            // The native draw runs only on a state change. UpdateBitmapSource moves the old bitmap
            // to m_PreSource, giving the fade its start image.
            if ((m_nWindowState != nWindowState) || (m_nButtonState != nButtonState) || (nAdditionalInformation != m_nAdditionalInfo))
            {
                m_nAdditionalInfo = nAdditionalInformation;
                m_nWindowState = nWindowState;
                m_nButtonState = nButtonState;
                UpdateBitmapSource();
            }

            bool bPushTrainsform = false;

            // The rotation is pushed about the centre and popped at the end through the flag, so
            // the push and pop stay paired.
            if (m_dRotation != 0)
            {
                drawingContext.PushTransform(new RotateTransform(m_dRotation, Width / 2.0, Height / 2.0));
                bPushTrainsform = true;
            }

            Rect rectIcon = new Rect(0, 0, Width, Height);

            double dOffsetFactor = 0;

            // Checked moves only the vertical inset, by 2, since nAdjustment is added to Y alone.
            int nAdjustment = Checked ? 2 : 0;
            if (m_bHitState)
            {
                // A negative factor inflates the rect. For 24 wide, (int)(-7.2) is -7, and -7 / 2
                // is -3, so hover widens the bitmap to 30. Pressed, 7 / 2 is 3, so it shrinks to
                // 18.
                dOffsetFactor = -0.30;
                if (m_bPressedState)
                {
                    dOffsetFactor = 0.30;
                }
            }
            int nClientOffsetX = (int)(dOffsetFactor * Width) / 2;
            int nClientOffsetY = (int)(dOffsetFactor * Height) / 2 + nAdjustment;
            rectIcon.Inflate(-nClientOffsetX, -nClientOffsetY);

            // During a fade the old bitmap goes out at 1 − alpha while the new comes in at alpha.
            // Without an old bitmap the new one draws fully opaque.
            if (IsAnimating)
            {
                if (m_PreSource != null)
                {
                    drawingContext.PushOpacity(1 - m_dAlpha);
                    drawingContext.DrawImage(m_PreSource, rectIcon);
                    drawingContext.Pop();
                }

                if (m_PreSource == null)
                {
                    drawingContext.DrawImage(m_NewSource, rectIcon);
                }
                else
                {
                    drawingContext.PushOpacity(m_dAlpha);
                    drawingContext.DrawImage(m_NewSource, rectIcon);
                    drawingContext.Pop();
                }
            }
            else
            {
                drawingContext.DrawImage(m_NewSource, rectIcon);
            }

            if (bPushTrainsform)
            {
                drawingContext.Pop();
            }
        }

        // process Checked variable.
        protected static readonly DependencyProperty CheckedProperty;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
            Category("Checked"),
            Bindable(true),
            Browsable(true) ]
        public bool Checked
        {
            get
            {
                return ((bool)GetValue(CheckedProperty));
            }
            set
            {
                SetValue(CheckedProperty, value);
            }
        }

        /// <summary>
        /// Static metadata callback that forwards to the instance method when the sender is a
        /// caption button.
        /// </summary>
        private static void CheckedChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDICaptionButton))
            {
                return;
            }

            MDICaptionButton _item = (sender as MDICaptionButton);
            _item.CheckedChangedEvent();
        }

        /// <summary>
        /// Subscribers see the new value first; then Refresh redraws the ring and the icon offset
        /// that Checked controls.
        /// </summary>
        protected virtual void CheckedChangedEvent()
        {
            if (CheckedEvent != null)
            {
                CheckedEventArgs e = new CheckedEventArgs();
                e.Checked = this.Checked;
                CheckedEvent(this, e);
            }

            Refresh();
        }

        internal virtual void UpdateUICommand()
        { }

        protected void Button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        internal BaseButtonDecorator Decorator
        {
            get
            {
                return (m_Decorator);
            }
        }

        /// <summary>
        /// A disabled button does not animate. Destroy then create gives a fresh timer and a fresh
        /// hover and pressed snapshot, but the step is not reset. Leaving at step 20 therefore
        /// fades back down over 20 ticks rather than 30.
        /// </summary>
        internal virtual void AnimateHitItem()
        {
            if (!IsEnabled)
            {
                return;
            }

            DestroyAnimationTimer();

            CreateAnimationTimer();
        }

        bool IsAnimating
        {
            get
            {
                return (m_AnimationTimer != null);
            }
        }

        /// <summary>
        /// A no-op if a timer already runs, so the hover and pressed snapshot is taken only when a
        /// new animation starts. The timer's first tick and every later one come
        /// RefreshingAnimationInterval apart.
        /// </summary>
        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
            {
                return;
            }

            UpdateAllBrushes();

            TorsaVoToolItemManager.AddAnimatingItem(this);

            TimerCallback tcb = AnimationTimer_Elapsed;
            m_AnimationTimer = new Timer(tcb);
            m_AnimationTimer.Change(TallaTor.SystemManager.FlexParameters.RefreshingAnimationInterval, TallaTor.SystemManager.FlexParameters.RefreshingAnimationInterval);
        }

        /// <summary>
        /// The timer is nulled after disposal so any tick already queued is dropped by
        /// AnimationTimer_Elapsed. m_PreSource is cleared and Refresh draws the final, non-fading
        /// frame.
        /// </summary>
        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            TorsaVoToolItemManager.RemoveAnimatingItem(this);

            m_AnimationTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;

            m_PreSource = null;

            Refresh();
        }

        /// <summary>
        /// Runs on a timer thread. The step runs at Background priority on the MDI parent's
        /// dispatcher, or on the owner's (or the button's own, without an owner) when no MDI parent
        /// exists. Ticks that arrive after the timer is destroyed are ignored.
        /// </summary>
        internal void AnimationTimer_Elapsed(object sender)
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            if (TallaTorDockingManager.MDIParent == null)
            {
                (m_Owner != null ? m_Owner.Dispatcher : Dispatcher).BeginInvoke(DispatcherPriority.Background,
                    new Action<MDICaptionButton>((captionButton) =>
                    {
                        DoAnimation(captionButton);
                    }), this);
            }
            else
            {
                TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action<MDICaptionButton>((captionButton) =>
                    {
                        DoAnimation(captionButton);
                    }), this);
            }
        }

        /// <summary>
        /// Runs on a dispatcher thread. It counts up while hovered and down otherwise, and the
        /// AnimationStep setter decides when to stop.
        /// </summary>
        internal static void DoAnimation(MDICaptionButton button)
        {
            if (button.Hit)
            {
                button.AnimationStep++;
            }
            else
            {
                button.AnimationStep--;
            }
        }

        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }
            set
            {
                // While the MDI parent is closing, the timer stops and the value is not stored.
                if ((TallaTorDockingManager.MDIParent != null) && TallaTorDockingManager.MDIParent.MDIClosing)
                {
                    DestroyAnimationTimer();
                    return;
                }

                m_nAnimationStep = value;

                // Leaving the range 0 to 30 stops the timer and clamps the step; m_dAlpha keeps
                // its last in-range value. From 0 with hover, ticks 1 to 30 raise alpha to 1.0,
                // and tick 31 clamps back to 30 and stops.
                if ((m_nAnimationStep > m_nMaxAnimationSteps) || (m_nAnimationStep < 0))
                {
                    DestroyAnimationTimer();
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                    {
                        m_nAnimationStep = m_nMaxAnimationSteps;
                    }
                    if (m_nAnimationStep < 0)
                    {
                        m_nAnimationStep = 0;
                    }
                    return;
                }

                m_dAlpha = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;

                Refresh();
            }
        }

        /// <summary>
        /// Pressed uses the global left-button state, so a press held anywhere counts. Both flags
        /// are also true in pressed mode.
        /// </summary>
        private void UpdateAllBrushes()
        {
            m_bPressedState = ((Mouse.LeftButton == MouseButtonState.Pressed) || IsPressedMode());

            m_bHitState = (Hit || IsPressedMode());
        }

        internal double Rotation
        {
            get
            {
                return (m_dRotation);
            }
            // The setter does not redraw; a new angle shows on the next render.
            set
            {
                if (m_dRotation == value)
                {
                    return;
                }
                
                m_dRotation = value;
            }
        }

        private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDICaptionButton))
            {
                return;
            }
            MDICaptionButton _item = (sender as MDICaptionButton);
            _item.WidthChangedEvent();
        }

        /// <summary>
        /// Only at design time, once Arrange has recorded a rect and the new width is explicit, is
        /// the stored width updated so Bounds follows edits.
        /// </summary>
        protected virtual void WidthChangedEvent()
        {
            if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(this.Width))
            {
                return;
            }

            m_rectBounds.Width = this.Width;
        }

        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is MDICaptionButton))
            {
                return;
            }
            MDICaptionButton _item = (sender as MDICaptionButton);
            _item.HeightChangedEvent();
        }

        /// <summary>
        /// Same rule as the width: design time only, after an Arrange and with an explicit height.
        /// </summary>
        protected virtual void HeightChangedEvent()
        {
            if (!DesignMode || m_rectBounds.IsEmpty || double.IsNaN(this.Height))
            {
                return;
            }

            m_rectBounds.Height = this.Height;
        }

        /// <summary>
        /// The rect is stored even when it has NaN parts, but then no arrange happens. Non-system
        /// buttons clip to a 5-pixel rounded rectangle sized from Width and Height rather than
        /// finalRect, which is why Refresh sets those first.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;

            if (double.IsNaN(finalRect.Width) || double.IsNaN(finalRect.Height) || double.IsNaN(finalRect.X) || double.IsNaN(finalRect.Y))
            {
                return;
            }

            if (ButtonID != CAPTION_BUTTONS_ID.CAPTION_BUTTON_SYSTEM)
            {
                this.ClipToBounds = true;
                RectangleGeometry rectbarrier = new RectangleGeometry(new Rect(new Size(this.Width, this.Height)), 5, 5);
                this.Clip = rectbarrier;
                this.VisualClip = rectbarrier;
            }

            base.Arrange(finalRect);
        }

        /// <summary>
        /// Clears the hover and pressed snapshot, so the next draw looks idle until a timer takes a
        /// new snapshot.
        /// </summary>
        internal void Reset()
        {
            m_bHitState = false;
            m_bPressedState = false;
        }

        /// <summary>
        /// DPI comes from the MDI parent's window DC, which is released again after the query. It
        /// defaults to 96 in design mode or without an MDI parent. Width and Height are truncated,
        /// so 23.6 gives a 23-pixel bitmap.
        /// </summary>
        private void UpdateBitmapSource()
        {
            int pixel_x = 96;
            int pixel_y = 96;
            if (!DesignMode && (TallaTorDockingManager.MDIParent != null))
            {
                IntPtr hdc = Win32Functions.GetWindowDC(TallaTorDockingManager.MDIParent.Handle);
                pixel_x = Win32Functions.GetDeviceCaps(hdc, Win32Functions.LOGPIXELSX);
                pixel_y = Win32Functions.GetDeviceCaps(hdc, Win32Functions.LOGPIXELSY);
                Win32Functions.ReleaseDC(TallaTorDockingManager.MDIParent.Handle, hdc);
            }

            double dWidth = Width;
            double dHeight = Height;

            // The outgoing bitmap is kept so DrawCaptionButton can crossfade from it.
            m_PreSource = m_NewSource;

            m_NewSource = new WriteableBitmap((int)dWidth, (int)dHeight, pixel_x, pixel_y, PixelFormats.Pbgra32, null);

            // The back buffer may be written only between Lock and Unlock. The dirty rect added
            // before Unlock tells WPF to repaint the whole area the native call wrote with the
            // given stride.
            m_NewSource.Lock();

            {
                TallaTor.DrawFormUtil.DrawWindowCaptionButton(this.ButtonID,
                    m_nWindowState,
                    m_nButtonState,
                    m_nAdditionalInfo,
                    (int)dWidth,
                    (int)dHeight,
                    m_NewSource.BackBufferStride,
                    m_NewSource.BackBuffer);
            }

            m_NewSource.AddDirtyRect(new Int32Rect(0, 0, (int)dWidth, (int)dHeight));

            m_NewSource.Unlock();
        }
    }
}
