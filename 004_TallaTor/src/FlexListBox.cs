/*
 * Draws a scrollable vertical list of FlexListItem rows on a Panel. The rows come from Items, or
 * from a FlexCollection passed through ItemsSource, and are sorted when SortType asks for it.
 * UpdateScrollBar is the common step after a change of size, font, image size or items: it adds or
 * removes the vertical ScrollBar child, keeps VerticalOffset within the bar's range, and calls
 * RelayoutAllItems. That method attaches only the rows that reach into the inner area and arranges
 * them at a fixed ItemHeight. Mouse and keyboard input move one hit row and select it on button
 * release or Return; the SelectedItem dependency property callback then raises
 * SelectedIndexChanged. A thread-pool timer posts steps to the UI dispatcher, and each step moves
 * the list's bounds between two rectangles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Windows.Design;

namespace TallaTor
{
    /// <summary>
    /// List box of FlexListItem rows: one item per row, a vertical scroll bar when the rows do not
    /// fit, and an optional moving animation between two frame rectangles (used as the drop-down
    /// list of FlexToolBarComboBox). It is the FlexListItem twin of Customization's TaskListBox.
    /// </summary>
    [ToolboxItem(true)]
    [ToolboxBrowsable(true)]
    public class FlexListBox : Panel
    {
        #region declarations
        /// <summary>
        /// Handler type for SelectedIndexChanged; the indices it receives come from GetItemIndex,
        /// so a missing or null row shows as -1.
        /// </summary>
        public delegate void SelectedIndexChangedEventhandler(object sender, SelectedIndexChangedEventArgs e);
        /// <summary>
        /// Raised from SelectedItemChangedEvent when the selection changes, and from SelectItem
        /// when the already selected row is chosen again.
        /// </summary>
        public event SelectedIndexChangedEventhandler SelectedIndexChanged;

        /// <summary>
        /// Callers can read Items but cannot set it; only this key can replace the collection,
        /// which the constructor and ItemsSourceChangedEvent do.
        /// </summary>
        protected static readonly DependencyPropertyKey ItemsPropertyKey;
        protected static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// ItemsSource accepts any object, but ItemsSourceChangedEvent acts only on null or on a
        /// FlexCollection&lt;FlexListItem&gt;.
        /// </summary>
        protected static readonly DependencyProperty ItemsSourceProperty;
        protected static readonly DependencyProperty SelectedItemProperty;

        /// <summary>
        /// Width of the frame on every side; it is also the inset used for the rows, the scroll bar
        /// position and the clipping limits.
        /// </summary>
        private double m_dBorderThickness = 1.0;

        /// <summary>
        /// Frame child added in OnInitialized; ReorderZIndex always puts it lowest in z-order so
        /// the rows draw over it.
        /// </summary>
        internal FlexBorder m_Border = new FlexBorder();

        /// <summary>
        /// True while the mouse is over the panel; UpdateBorder uses it to pick the highlighted
        /// border brush.
        /// </summary>
        private bool m_bHit = false;
        /// <summary>
        /// While set, MeasureOverride, ArrangeOverride, RelayoutAllItems, Refresh and
        /// UpdateScrollBar return early; ResumeLayout clears it.
        /// </summary>
        private bool m_bSuspendLayout = false;

        /// <summary>
        /// Pixels of row content scrolled above the top border; ScrollTo and UpdateScrollBar keep
        /// it between 0 and the scroll bar Maximum.
        /// </summary>
        private double m_dVerticalOffset = 0;
        private double m_dHorizontalOffset = 0;

        /// <summary>
        /// Kept as a child only while the rows are taller than the inner height; the code tests its
        /// Parent to know whether it is shown.
        /// </summary>
        private ScrollBar m_VerticalScrollBar = new ScrollBar();

        protected SolidColorBrush m_brsBorderBackgroundHighLightted = null;
        protected SolidColorBrush m_brsBorderBackgroundNormal = null;
        protected SolidColorBrush m_brsBorderBackgroundDisabled = null;

        /// <summary>
        /// Row that was under the pointer when the left button went down; the release handler
        /// compares against it.
        /// </summary>
        private FlexListItem m_HitItemWhenLeftButtonDown = null;
        private FlexListItem m_HitItem = null;
        /// <summary>
        /// Single tool tip instance, moved from row to row by ShowToolTip.
        /// </summary>
        private ListBoxToolTip m_ToolTip = new ListBoxToolTip();

        private SortType m_nSortType = SortType.NONE;
        private SelectionMode m_nSelectionMode = SelectionMode.Single;
        private FrameworkElement m_AssociatedElement = null;
        private FLEX_EXPAND_DIRECTION m_nExpandDirection = FLEX_EXPAND_DIRECTION.DOWNRIGHT;

        private bool m_bShowImage = true;
        private double m_dImageSize = 16;
        private bool m_bShowCheckedStatus = true;
        private bool m_bDoNotDrawUncheckedStatus = false;

        /// <summary>
        /// Font family, style and size feed ItemHeight and the text widths in MeasureSize.
        /// </summary>
        private FontFamily m_Font = SystemFonts.MenuFontFamily;
        private FontStyle m_FontStyle = FontStyles.Normal;
        private double m_dFontSize = 12.0;

        // moving animation
        private Rect m_rectSourceBoundsAtMDIFrame = Rect.Empty;
        private Rect m_rectTargetBoundsAtMDIFrame = Rect.Empty;
        /// <summary>
        /// Runs its callback on a thread-pool thread; null whenever no moving animation is running.
        /// </summary>
        private System.Threading.Timer m_AnimationTimer = null;
        /// <summary>
        /// Current step, from 0 to m_nMaxAnimationSteps; the AnimationStep setter clamps it.
        /// </summary>
        private int m_nAnimationStep = 0;
        private int m_nMaxAnimationSteps = SystemManager.FlexParameters.MaxAnimationSteps;
        private int m_nMaxAnimationTimeInterval = 10;
        /// <summary>
        /// False while a step posted to the dispatcher has not yet run, so timer ticks do not queue
        /// further steps meanwhile.
        /// </summary>
        private bool m_bAnimationCycleExecuted = true;
        #endregion

        #region ctor
        public FlexListBox()
        {
            // A fresh collection per instance, because the default value registered in the static
            // constructor is one object shared by every instance; setting it runs
            // ItemsChangedEvent.
            this.SetValue(ItemsPropertyKey, new FlexCollection<FlexListItem>());

            this.Focusable = true;

            this.IsEnabled = true;

            this.m_VerticalScrollBar.Orientation = Orientation.Vertical;

            // UpdateBorder chooses among these: gray while hovered, light gray normally, dark gray
            // when disabled.
            m_brsBorderBackgroundHighLightted = new SolidColorBrush(Colors.Gray);
            m_brsBorderBackgroundNormal = new SolidColorBrush(Colors.LightGray);
            m_brsBorderBackgroundDisabled = new SolidColorBrush(Colors.DarkGray);

            // Scroll events from the bar are turned into VerticalOffset changes and a relayout.
            m_VerticalScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler(VerticalScrollBar_Scroll);
            this.SizeChanged += new SizeChangedEventHandler(FlexListBox_SizeChanged);

            // events (the Items collection is hooked by ItemsChangedEvent when it is set above)
            IsEnabledChanged += new DependencyPropertyChangedEventHandler(FlexListBox_IsEnabledChanged);
        }

        /// <summary>
        /// Registers the three dependency properties; each change callback is a static method that
        /// forwards to a virtual instance method.
        /// </summary>
        static FlexListBox()
        {
            // The change callback moves the CollectionChanged subscription whenever the collection
            // object is replaced.
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items", typeof(FlexCollection<FlexListItem>), typeof(FlexListBox), new PropertyMetadata(new FlexCollection<FlexListItem>(), new PropertyChangedCallback(ItemsChangedEvent)));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;

            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(FlexListBox), new PropertyMetadata(null, new PropertyChangedCallback(ItemsSourceChangedEvent)));
            // Setting the same item again does not run the callback, which is why SelectItem
            // raises the event itself in that case.
            SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(FlexListItem), typeof(FlexListBox), new PropertyMetadata(null, new PropertyChangedCallback(SelectedItemChangedEvent)));
        }

        /// <summary>
        /// Unhooks the handlers attached in the constructor, stops the animation and drops the
        /// children; call this before discarding the control.
        /// </summary>
        public virtual void Destroy()
        {
            // The timer is stopped first so no further animation steps are posted for a control
            // that is being torn down.
            DestroyAnimationTimer();
            HideToolTip();

            if (this.m_VerticalScrollBar != null)
                this.m_VerticalScrollBar.Scroll -= new System.Windows.Controls.Primitives.ScrollEventHandler(VerticalScrollBar_Scroll);

            this.SizeChanged -= new SizeChangedEventHandler(FlexListBox_SizeChanged);

            // events
            IsEnabledChanged -= new DependencyPropertyChangedEventHandler(FlexListBox_IsEnabledChanged);

            // unregister item changed event
            Items.CollectionChanged -= new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            // Removes the border, the scroll bar and every attached row from the panel.
            Children.Clear();
        }
        #endregion

        #region properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        [Category("Data")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public FlexCollection<FlexListItem> Items
        {
            get
            {
                return (FlexCollection<FlexListItem>)GetValue(ItemsProperty);
            }
        }

        [Bindable(true)]
        public object ItemsSource
        {
            get
            {
                return GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// A selected item that is not among Items, as when the combo box filters it out, reads as
        /// no selection, so it is neither made the hit row nor selected again by Return.
        /// </summary>
        public FlexListItem SelectedItem
        {
            get
            {
                FlexListItem item = (FlexListItem)GetValue(SelectedItemProperty);
                // Re-reading GetValue on every call lets the filter follow later changes to Items
                // without updating the stored value.
                return Items.Contains(item) ? item : null;
            }
            set
            {
                this.SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// The row under the mouse, or the row the arrow keys moved to. At most one row is marked
        /// as hit.
        /// </summary>
        internal FlexListItem HitItem
        {
            get
            {
                return m_HitItem;
            }
            set
            {
                // Returning early keeps the same row's Hit flag from being cleared and set again.
                if (m_HitItem == value)
                {
                    return;
                }

                if (m_HitItem != null)
                {
                    m_HitItem.Hit = false;
                }

                m_HitItem = value;

                if (m_HitItem != null)
                {
                    m_HitItem.Hit = true;
                }
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        public SortType SortType
        {
            get
            {
                return m_nSortType;
            }
            set
            {
                if (m_nSortType == value)
                {
                    return;
                }

                m_nSortType = value;

                // Setting SortType back to NONE keeps the current order, because ResortItems does
                // nothing for NONE.
                ResortItems();
            }
        }

        [Category("Behavior")]
        [Browsable(true)]
        public SelectionMode SelectionMode
        {
            get
            {
                return m_nSelectionMode;
            }
            set
            {
                // Only affects whether SelectedItemChangedEvent unmarks the previous row; the
                // input handlers select one row at a time either way.
                m_nSelectionMode = value;
            }
        }

        /// <summary>
        /// The control that opened this list, for example the combo box that shows it as its
        /// drop-down.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FrameworkElement AssociatedElement
        {
            get
            {
                return m_AssociatedElement;
            }
            set
            {
                m_AssociatedElement = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal FLEX_EXPAND_DIRECTION ExpandDirection
        {
            get
            {
                return m_nExpandDirection;
            }
            set
            {
                m_nExpandDirection = value;
            }
        }

        [Category("Image")]
        [Browsable(true)]
        public bool ShowImage
        {
            get
            {
                return m_bShowImage;
            }
            set
            {
                if (m_bShowImage == value)
                {
                    return;
                }

                m_bShowImage = value;

                // The row height does not depend on this flag, so only the attached rows need to
                // be redrawn.
                RefreshItems();
            }
        }

        [Category("Image")]
        [Browsable(true)]
        public double ImageSize
        {
            get
            {
                return m_dImageSize;
            }
            set
            {
                // ImageSize is part of ItemHeight, so the scroll range and row positions are
                // computed again.
                m_dImageSize = value;

                UpdateScrollBar();
            }
        }

        [Category("Appearance")]
        [Browsable(true)]
        public bool ShowCheckedStatus
        {
            get
            {
                return m_bShowCheckedStatus;
            }
            set
            {
                if (m_bShowCheckedStatus == value)
                {
                    return;
                }

                m_bShowCheckedStatus = value;

                // Only a redraw of attached rows; the row height is unchanged.
                RefreshItems();
            }
        }

        /// <summary>
        /// When true only checked items draw their mark, and the marks cannot be clicked.
        /// </summary>
        [Category("Appearance")]
        [Browsable(true)]
        public bool DoNotDrawUncheckedStatus
        {
            get
            {
                return m_bDoNotDrawUncheckedStatus;
            }
            set
            {
                if (m_bDoNotDrawUncheckedStatus == value)
                {
                    return;
                }

                m_bDoNotDrawUncheckedStatus = value;

                RefreshItems();
            }
        }

        [Category("Name")]
        [Browsable(true)]
        public double FontSize
        {
            get
            {
                return m_dFontSize;
            }
            set
            {
                // FontSize is part of ItemHeight, so the scroll range and row positions are
                // computed again.
                m_dFontSize = value;

                UpdateScrollBar();
            }
        }

        [Category("Name")]
        [Browsable(true)]
        public FontStyle FontStyle
        {
            get
            {
                return m_FontStyle;
            }
            set
            {
                // FontStyle does not enter ItemHeight, so a redraw of the attached rows is enough.
                m_FontStyle = value;

                RefreshItems();
            }
        }

        [Category("Name")]
        [Browsable(true)]
        public FontFamily Font
        {
            get
            {
                return m_Font;
            }
            set
            {
                m_Font = value;

                RefreshItems();
            }
        }

        internal double BorderThickness
        {
            get
            {
                return m_dBorderThickness;
            }
        }

        /// <summary>
        /// One row is high enough for the image slot and for one line of text.
        /// </summary>
        internal double ItemHeight
        {
            get
            {
                // Example: ImageSize 16 and FontSize 12 give max(16 + 4, ceil(16.8) + 4) = max(20,
                // 21) = 21 pixels per row.
                return Math.Max(ImageSize + 4, Math.Ceiling(FontSize * 1.4) + 4);
            }
        }

        internal double VerticalOffset
        {
            get
            {
                return this.m_dVerticalOffset;
            }
            // No clamping here; ScrollTo and UpdateScrollBar apply the range before a relayout.
            set
            {
                this.m_dVerticalOffset = value;
            }
        }

        /// <summary>
        /// The text of every row is shifted left by this amount (see FlexListItem.OnRender).
        /// </summary>
        internal double HorizontalOffset
        {
            get
            {
                return this.m_dHorizontalOffset;
            }
            set
            {
                this.m_dHorizontalOffset = value;
            }
        }

        /// <summary>
        /// True only inside ResortItems, so the change notifications the sort raises do not start
        /// another sort.
        /// </summary>
        protected bool DuringResorting
        {
            get;
            set;
        }

        internal bool Hit
        {
            get
            {
                return m_bHit;
            }
            set
            {
                if (m_bHit == value)
                {
                    return;
                }

                m_bHit = value;

                // Redraws the frame with the brush that matches the new hover state.
                UpdateBorder(Width, Height);
            }
        }

        public int Count
        {
            get
            {
                return Items.Count();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new double Width
        {
            get
            {
                // Without an explicit Width the laid-out width is returned, so the layout math
                // works with numbers once the panel is auto-sized.
                if (double.IsNaN(base.Width))
                {
                    return this.ActualWidth;
                }

                return base.Width;
            }
            set
            {
                base.Width = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Layout")]
        public new double Height
        {
            get
            {
                // Without an explicit Height the laid-out height is returned, as with Width.
                if (double.IsNaN(base.Height))
                {
                    return this.ActualHeight;
                }

                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        public Rect Bounds
        {
            get
            {
                return TallaTorUtil.GetBounds(this);
            }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }
        #endregion

        #region layout
        /// <summary>
        /// Public wrapper over the base Arrange, used by SetBounds and Refresh.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            base.Arrange(finalRect);
        }

        public virtual void SetBounds(Rect rectBounds)
        {
            // A list that is not in a visual tree is not sized; it is laid out later, when it gets
            // bounds while attached.
            if (Parent == null)
            {
                return;
            }

            // Empty or NaN rectangles are ignored so the explicit Width and Height never become
            // invalid.
            if (rectBounds.IsEmpty
                || Double.IsNaN(rectBounds.Left)
                || Double.IsNaN(rectBounds.Top)
                || Double.IsNaN(rectBounds.Width)
                || Double.IsNaN(rectBounds.Height))
            {
                return;
            }

            // An unchanged rectangle skips the resize and the relayout.
            if (Bounds == rectBounds)
            {
                return;
            }

            // Explicit sizes are set so the Width and Height getters, and MeasureOverride, see the
            // new size before Arrange.
            Width = rectBounds.Width;
            Height = rectBounds.Height;

            Arrange(rectBounds);

            // The new height can change whether the bar is needed and how far the list can scroll.
            UpdateScrollBar();
        }

        protected void UpdateBorder(double dWidth, double dHeight)
        {
            // Priority is disabled, then hovered, then normal; in design mode the hover brush is
            // never used.
            if (this.IsEnabled == false)
            {
                m_Border.BorderBrush = m_brsBorderBackgroundDisabled;
            }
            else if (DesignMode == false && Hit)
            {
                m_Border.BorderBrush = m_brsBorderBackgroundHighLightted;
            }
            else
            {
                m_Border.BorderBrush = m_brsBorderBackgroundNormal;
            }

            // The frame is resized only while it is attached and both sizes are numbers, because
            // NaN would make the Arrange rectangle invalid.
            if (m_Border.Parent != null
                && Double.IsNaN(dWidth) == false
                && Double.IsNaN(dHeight) == false)
            {
                m_Border.InvalidateMeasure();

                m_Border.Width = dWidth;
                m_Border.Height = dHeight;

                // Arranged at the panel origin so the frame covers the whole panel.
                m_Border.Arrange(new Rect(0, 0, m_Border.Width, m_Border.Height));

                m_Border.Margin = new Thickness(0);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The Parent check keeps the frame from being added twice.
            if (m_Border.Parent == null)
            {
                this.Children.Add(m_Border);
            }

            m_Border.Background = Brushes.Transparent;
            m_Border.BorderThickness = new Thickness(m_dBorderThickness);
            m_Border.CornerRadius = new System.Windows.CornerRadius(0);

            UpdateBorder(Width, Height);
        }

        protected void FlexListBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The designer keeps the brush set at initialization.
            if (DesignMode)
            {
                return;
            }

            UpdateBorder(Width, Height);
        }

        protected void FlexListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the size from the event, since base Width and Height may still be NaN on an
            // auto-sized panel.
            UpdateBorder(e.NewSize.Width, e.NewSize.Height);

            if (DesignMode == false)
            {
                // A new height can change the scroll range and which rows are visible.
                UpdateScrollBar();
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // constraint can be infinite
            constraint.Width = Double.IsInfinity(constraint.Width) ? 0 : constraint.Width;
            // Returning the constraint with infinities replaced by 0 means an unbounded parent
            // gets a zero desired size in that direction.
            constraint.Height = Double.IsInfinity(constraint.Height) ? 0 : constraint.Height;

            // Without a known size there is nothing to size the children against.
            if (Double.IsNaN(Width) || Double.IsNaN(Height) || m_bSuspendLayout)
            {
                return constraint;
            }

            if (m_Border.Parent != null)
            {
                m_Border.InvalidateMeasure();

                m_Border.Width = Width;
                m_Border.Height = Height;

                m_Border.Margin = new Thickness(0);
            }

            if (m_VerticalScrollBar.Parent != null)
            {
                m_VerticalScrollBar.InvalidateMeasure();

                m_VerticalScrollBar.Width = SystemManager.FlexParameters.ScrollBarThickness;
                // The bar fills the inner height; Math.Max keeps it at 0 when the panel is shorter
                // than the two borders.
                m_VerticalScrollBar.Height = Math.Max(0, Height - BorderThickness * 2);

                m_VerticalScrollBar.Margin = new Thickness(0);
            }

            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (Double.IsNaN(Width) || double.IsNaN(Height) || m_bSuspendLayout)
            {
                return arrangeBounds;
            }

            TallaTorUtil.SetPassInitialMeasure(this, true);

            if (m_Border.Parent != null
                && Double.IsNaN(m_Border.Width) == false
                && Double.IsNaN(m_Border.Height) == false)
            {
                m_Border.Arrange(new Rect(0, 0, m_Border.Width, m_Border.Height));
            }

            if (DesignMode == false && m_VerticalScrollBar.Parent != null)
            {
                // The bar sits against the right border: with Width 200, border 1 and a 17 pixel
                // bar its left edge is at 182.
                m_VerticalScrollBar.Arrange(new Rect(Width - BorderThickness - m_VerticalScrollBar.Width,
                    BorderThickness,
                    m_VerticalScrollBar.Width,
                    m_VerticalScrollBar.Height));
            }

            // Rows are placed again on every arrange pass, so a size change from the parent
            // repositions them too.
            RelayoutAllItems();

            return arrangeBounds;
        }

        /// <summary>
        /// Places the rows one under another from the top border, shifted up by VerticalOffset.
        /// Rows wholly outside the inner area are detached; rows cut by the top or bottom border
        /// are clipped to the visible part.
        /// </summary>
        protected void RelayoutAllItems()
        {
            if (DesignMode || m_bSuspendLayout)
            {
                return;
            }

            // A panel with no positive size has no inner area, so the rows keep their previous
            // placement.
            if (Double.IsNaN(Width) || Double.IsNaN(Height) || Width <= 0 || Height <= 0.0f)
            {
                return;
            }

            double dItemHeight = ItemHeight;
            // The bar takes width from the rows only while it is a child.
            double dVBarWidth = (m_VerticalScrollBar.Parent == null) ? 0 : m_VerticalScrollBar.Width;
            double dItemWidth = Math.Max(0.0f, Width - BorderThickness * 2 - dVBarWidth);
            double dBottom = Height - BorderThickness;

            // Example: border 1, ItemHeight 21, VerticalOffset 30 put row 0 at -29 and row 1 at
            // -8.
            double dY = -VerticalOffset + BorderThickness;

            List<FlexListItem> rgArrangedItems = new List<FlexListItem>();

            int nItemCount = Items.Count();
            for (int i = 0; i < nItemCount; i++, dY += dItemHeight)
            {
                FlexListItem item = Items[i];

                // Row 0 in that example ends at -8, which is not below the top border at 1, so it
                // is skipped; a row whose top is at or below dBottom is skipped too.
                if (dY + dItemHeight <= BorderThickness || dY >= dBottom)
                {
                    continue;
                }

                if (item.Parent == null)
                {
                    // Only rows that will be visible are attached, so a long list keeps few
                    // children.
                    Children.Add(item);
                }
                else if (item.Parent != this)
                {
                    // A row still attached to another parent is taken from it first, because an
                    // element can have only one visual parent.
                    TallaTorUtil.DisConnectFromParent(item);
                    Children.Add(item);
                }

                item.InvalidateMeasure();
                item.Width = dItemWidth;
                item.Height = dItemHeight;
                // Every visible row gets the same width and height, so row i always starts at i *
                // ItemHeight in content coordinates.
                item.Margin = new Thickness(0);

                // A row cut by the top or the bottom border is clipped to the part inside.
                double dClipTop = Math.Max(0, BorderThickness - dY);
                // For row 1 in the example, dClipTop = 1 - (-8) = 9; with Height 100, dClipBottom
                // = min(21, 99 + 8) = 21, so the clip is the band from 9 to 21.
                double dClipBottom = Math.Min(dItemHeight, dBottom - dY);
                if (dClipTop > 0 || dClipBottom < dItemHeight)
                {
                    item.ClipToBounds = true;
                    // The clip is in the row's own coordinates and hides the part that would draw
                    // over the border.
                    item.Clip = new RectangleGeometry(new Rect(0, dClipTop, dItemWidth, Math.Max(0, dClipBottom - dClipTop)));
                }
                else
                {
                    item.ClipToBounds = false;
                    item.Clip = null;
                }

                // Rows start inside the left border and are shifted up by VerticalOffset through
                // dY.
                item.Arrange(new Rect(BorderThickness, dY, dItemWidth, dItemHeight));

                rgArrangedItems.Add(item);
            }

            // Every row child that was not placed in this pass is detached.
            int nChildCount = Children.Count;
            // Children is copied first so that removing rows does not change the collection being
            // walked.
            UIElement[] rgChildren = new UIElement[nChildCount];
            Children.CopyTo(rgChildren, 0);

            for (int i = nChildCount - 1; i >= 0; i--)
            {
                UIElement elem = rgChildren[i];

                // Only rows are removed here; the frame and the scroll bar are not FlexListItem
                // and stay attached.
                if (elem is FlexListItem && rgArrangedItems.IndexOf(elem as FlexListItem) == -1)
                {
                    Children.Remove(elem);
                }
            }

            rgArrangedItems.Clear();

            // Rows attached in this pass are added after the scroll bar, so their z-order has to
            // be set again.
            ReorderZIndex();
        }

        /// <summary>
        /// Border first, then the rows, then the scroll bar and anything else.
        /// </summary>
        private void ReorderZIndex()
        {
            // A working copy of Children from which each element is taken once it has its z-index.
            int nZIndex = 0;

            List<UIElement> rgChildren = new List<UIElement>();
            foreach (UIElement elem in Children)
            {
                rgChildren.Add(elem);
            }

            if (m_Border.Parent != null)
            {
                TallaTorUtil.SetChildZIndex(m_Border, nZIndex);
                nZIndex++;
                rgChildren.Remove(m_Border);
            }

            // RemoveAt followed by i-- keeps the loop from skipping the element that moves into
            // slot i.
            for (int i = 0; i < rgChildren.Count; i++)
            {
                UIElement elem = rgChildren[i];
                if (elem is FlexListItem)
                {
                    TallaTorUtil.SetChildZIndex(elem, nZIndex);
                    nZIndex++;
                    rgChildren.RemoveAt(i);
                    i--;
                }
            }

            // What is left, such as the scroll bar, gets the highest z-indices and so draws over
            // the rows.
            foreach (UIElement elem in rgChildren)
            {
                TallaTorUtil.SetChildZIndex(elem, nZIndex);
                nZIndex++;
            }

            rgChildren.Clear();
        }

        private double CaculateTotalHeight()
        {
            // Height of all rows with no scrolling, for example 10 items at 21 pixels give 210.
            return Items.Count() * ItemHeight;
        }

        protected void UpdateScrollBar()
        {
            // A list that is not shown has nothing to lay out; it is laid out when it gets bounds.
            if (m_bSuspendLayout || Parent == null)
            {
                return;
            }

            double dItemHeightSum = CaculateTotalHeight();

            // Example: Height 100 with border 1 gives an inner height of 98.
            double dH = Height - 2.0f * BorderThickness;

            // Shows the vertical bar only when the rows are taller than the inner height.
            if (dH < dItemHeightSum)
            {
                if (m_VerticalScrollBar.Parent == null)
                {
                    Children.Add(m_VerticalScrollBar);
                }
            }
            else
            {
                if (m_VerticalScrollBar.Parent != null)
                {
                    Children.Remove(m_VerticalScrollBar);
                }

                // Everything fits, so the list returns to the top and no stale offset hides rows.
                VerticalOffset = 0;
            }

            if (m_VerticalScrollBar.Parent != null)
            {
                m_VerticalScrollBar.ViewportSize = Math.Max(0, dH);
                m_VerticalScrollBar.Minimum = 0;
                // Scrolling range in pixels: 210 - 98 = 112 for the example, so the last row ends
                // exactly at the bottom border.
                m_VerticalScrollBar.Maximum = dItemHeightSum - m_VerticalScrollBar.ViewportSize;
                m_VerticalScrollBar.SmallChange = ItemHeight;
                // One page per large step, one row per small step.
                m_VerticalScrollBar.LargeChange = m_VerticalScrollBar.ViewportSize;

                // Clamps an offset left over from a taller list, for example after items were
                // removed.
                VerticalOffset = Math.Max(0, Math.Min(VerticalOffset, m_VerticalScrollBar.Maximum));
                m_VerticalScrollBar.Value = VerticalOffset;
            }

            // Refresh re-arranges the panel at its current bounds before the rows are placed
            // again.
            Refresh();
            RelayoutAllItems();
        }

        protected void VerticalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // Most cases change the current offset by one row or one page instead of using
            // e.NewValue; the value is clamped in ScrollTo.
            switch (e.ScrollEventType)
            {
                case System.Windows.Controls.Primitives.ScrollEventType.SmallDecrement:
                    VerticalOffset -= ItemHeight;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.SmallIncrement:
                    VerticalOffset += ItemHeight;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.ThumbTrack:
                    VerticalOffset = e.NewValue;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.First:
                    VerticalOffset = 0;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.Last:
                    VerticalOffset = m_VerticalScrollBar.Maximum;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.LargeDecrement:
                    // One page is the inner height, the same as the bar's LargeChange.
                    VerticalOffset -= this.Height - BorderThickness * 2;
                    break;
                case System.Windows.Controls.Primitives.ScrollEventType.LargeIncrement:
                    VerticalOffset += this.Height - BorderThickness * 2;
                    break;
            }

            // Also covers event types not listed above, which simply re-apply the current offset.
            ScrollTo(VerticalOffset);
        }

        /// <summary>
        /// Clamps the offset to the scroll bar range and lays the rows out again.
        /// </summary>
        private void ScrollTo(double dOffset)
        {
            // Without the bar the range is empty, so any offset becomes 0.
            double dMax = (m_VerticalScrollBar.Parent == null) ? 0 : m_VerticalScrollBar.Maximum;

            VerticalOffset = Math.Max(0, Math.Min(dOffset, dMax));

            if (m_VerticalScrollBar.Parent != null)
            {
                // Keeps the thumb position in step with offsets set by the wheel, the keyboard or
                // EnsureVisible.
                m_VerticalScrollBar.Value = VerticalOffset;
            }

            RelayoutAllItems();
        }

        /// <summary>
        /// Scrolls the least distance that brings the whole row of item into view.
        /// </summary>
        public void EnsureVisible(FlexListItem item)
        {
            // A null row or one not in Items gives -1 and leaves the scroll position unchanged.
            int nIndex = GetItemIndex(item);
            if (nIndex < 0)
            {
                return;
            }

            // Row top in content coordinates, since every row has the same height.
            double dItemTop = nIndex * ItemHeight;
            double dViewHeight = Math.Max(0, Height - BorderThickness * 2);

            if (dItemTop < VerticalOffset)
            {
                // Example with rows of 21 and an inner height of 98: row 6 has its top at 126 and
                // its bottom at 147; at offset 0 the bottom is hidden, so the list scrolls to 147
                // - 98 = 49.
                ScrollTo(dItemTop);
            }
            else if (dItemTop + ItemHeight > VerticalOffset + dViewHeight)
            {
                ScrollTo(dItemTop + ItemHeight - dViewHeight);
            }
        }

        /// <summary>
        /// The size that shows every row without scrolling: the widest text plus the check and
        /// image slots (laid out as in FlexListItem.OnRender), and one row height per item.
        /// </summary>
        public Size MeasureSize()
        {
            double dItemHeight = ItemHeight;
            double dMaxTextWidth = 0;

            Typeface typeface = new Typeface(Font, FontStyle, FontWeights.Normal, FontStretches.Normal);
            foreach (FlexListItem item in Items)
            {
                if (item.Text == null)
                {
                    continue;
                }

                string csText = item.Text;
                // Ampersands and line breaks are removed before measuring so the width matches the
                // single line that is drawn.
                TallaTorUtil.RemoveAmpersand(ref csText);
                TallaTorUtil.RemoveNewLine(ref csText);

                // The brush only satisfies the FormattedText constructor; only the width is used.
                FormattedText formattedText = new FormattedText(csText, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                    FlowDirection.LeftToRight, typeface, FontSize, SystemColors.InfoTextBrush);
                formattedText.MaxLineCount = 1;

                dMaxTextWidth = Math.Max(dMaxTextWidth, formattedText.Width);
            }

            // Fixed paddings around the text: with a widest text of 80 pixels this gives 91.
            double dWidth = 1 + 5 + dMaxTextWidth + 5;
            if (ShowCheckedStatus)
            {
                // Check slot: with ItemHeight 21 it adds 15, giving 106 in the example.
                dWidth += dItemHeight - 6;
            }
            if (ShowImage)
            {
                // Image slot of one row height: 106 + 21 = 127.
                dWidth += dItemHeight;
            }

            double dHeight = Items.Count() * dItemHeight;

            // The scroll bar takes room beside the rows when they will not all fit the drop-down.
            dWidth += BorderThickness * 2 + SystemManager.FlexParameters.ScrollBarThickness;
            // The border is added on both sides of each dimension, so the returned size includes
            // the frame.
            dHeight += BorderThickness * 2;

            return new Size(dWidth, dHeight);
        }

        internal void Refresh()
        {
            if (m_bSuspendLayout)
            {
                return;
            }

            // No re-layout is done while the MDI parent is closing.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
            {
                return;
            }

            Rect rect = Bounds;

            if (rect.IsEmpty)
            {
                return;
            }

            // Remembers whether the size is automatic, because Refresh sets explicit sizes to
            // arrange and must not leave them fixed.
            bool bNoWidth = double.IsNaN(base.Width);
            bool bNoHeight = double.IsNaN(base.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();

            // Explicit sizes let MeasureOverride and ArrangeOverride pass their NaN checks during
            // the Arrange below.
            Width = rect.Width;
            Height = rect.Height;

            Arrange(rect);

            if (bNoWidth == true)
            {
                // Restores automatic sizing, so later layout passes can size the panel again.
                base.Width = double.NaN;
            }
            if (bNoHeight == true)
            {
                base.Height = double.NaN;
            }
        }

        private void RefreshItems()
        {
            foreach (FlexListItem item in Items)
            {
                // Rows outside the viewport are not children, so there is nothing of theirs to
                // redraw.
                if (item.Parent == this)
                {
                    item.InvalidateVisual();
                }
            }
        }

        public void SuspendLayout()
        {
            // Call SuspendLayout before a batch of changes and ResumeLayout(true) after it, so the
            // scroll range and rows are worked out once.
            m_bSuspendLayout = true;
        }

        public void ResumeLayout(bool bPerformLayout)
        {
            m_bSuspendLayout = false;

            if (bPerformLayout)
            {
                // Passing false leaves the layout as it is until the next size, item or font
                // change.
                UpdateScrollBar();
            }
        }

        internal void RenderBackground(DrawingContext drawingContext)
        {
            if (DesignMode)
            {
                return;
            }

            if (Double.IsNaN(Width) || Double.IsNaN(Height) || Width <= 0 || Height <= 0.0f)
            {
                return;
            }

            // The whole panel is filled; the frame and the rows are drawn above it.
            drawingContext.DrawRectangle(new SolidColorBrush(Colors.WhiteSmoke), null, new Rect(0, 0, Width, Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            RenderBackground(dc);
        }
        #endregion

        #region hit test
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (this.Parent == null)
            {
                return false;
            }

            // Compared in MDI frame coordinates, the same space as the mouse position passed in.
            Rect rect = BoundsAtMDIFrame;
            if (rect.IsEmpty == true)
            {
                return false;
            }

            return rect.Contains(ptMousePosAtMDIFrame);
        }

        internal virtual bool HitTest()
        {
            // Invalid bounds count as a miss before the cursor is read.
            if (TallaTorUtil.IsBoundsValid(this) == false)
            {
                return false;
            }

            Point ptCursorPos = TallaTorUtil.GetMousePosAtMDIFrame();

            return HitTest(ptCursorPos);
        }

        internal FlexListItem GetHitItem()
        {
            foreach (FlexListItem item in Items)
            {
                // Only attached rows can be under the mouse; the first match in Items order wins.
                if (item.Parent == this && item.HitTest())
                {
                    return item;
                }
            }

            return null;
        }

        public int GetItemIndex(FlexListItem item)
        {
            // Null maps to -1, the value used for "no row" in SelectedIndexChanged.
            if (item == null)
            {
                return -1;
            }

            return this.Items.IndexOf(item);
        }
        #endregion

        #region mouse & keyboard
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The tool tip would otherwise stay over the row that is being pressed.
            HideToolTip();
            HitItem = GetHitItem();

            // The release handler selects only the row that was pressed.
            m_HitItemWhenLeftButtonDown = HitItem;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            FlexListItem item = GetHitItem();

            // Pressing one row and releasing on another selects nothing.
            if (item != null && item == m_HitItemWhenLeftButtonDown)
            {
                SelectItem(item);
            }

            // Cleared so a later release without a press here selects nothing.
            m_HitItemWhenLeftButtonDown = null;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            Hit = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            Hit = false;
            // Clears the row highlight so no row stays marked after the mouse leaves.
            HitItem = null;
            HideToolTip();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The hit row follows the mouse, and the tool tip follows the hit row.
            HitItem = GetHitItem();
            ShowToolTip();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            HideToolTip();

            // One notch (120) scrolls three rows.
            ScrollTo(VerticalOffset - e.Delta / 120.0 * ItemHeight * 3);

            // Marked handled so an enclosing scroll viewer does not scroll as well.
            e.Handled = true;
        }

        /// <summary>
        /// Selects the row the user chose. Choosing the row that is already selected changes no
        /// value, so no changed callback runs; SelectedIndexChanged is raised here for it instead.
        /// </summary>
        private void SelectItem(FlexListItem item)
        {
            // A different row is set through the property and its callback raises the event;
            // choosing the same row with no subscribers does nothing.
            if (item != SelectedItem || SelectedIndexChanged == null)
            {
                SelectedItem = item;
                return;
            }

            SelectedIndexChangedEventArgs args = new SelectedIndexChangedEventArgs();
            // Both indices are the same, which tells handlers that the current row was chosen
            // again.
            args.OldSelectedIndex = args.NewSelectedIndex = GetItemIndex(item);
            SelectedIndexChanged(this, args);
        }

        /// <summary>
        /// Up and Down move the hit row, Home and End jump to the ends, Return selects the hit
        /// row. The list may be driven by its owner (the combo box) while the focus is elsewhere.
        /// </summary>
        internal void ProcessKeyDown(KeyEventArgs e)
        {
            int nCount = Items.Count();
            if (nCount == 0)
            {
                return;
            }

            // Navigation starts from the hit row, or else from the selection, or from nothing,
            // which gives index -1.
            FlexListItem current = (HitItem != null) ? HitItem : SelectedItem;
            int nIndex = GetItemIndex(current);

            switch (e.Key)
            {
                case Key.Down:
                    // With no current row, Down goes to the first row; with 5 rows, Down at index
                    // 4 stays at 4.
                    nIndex = (nIndex < 0) ? 0 : Math.Min(nIndex + 1, nCount - 1);
                    break;
                case Key.Up:
                    // With no current row, Up also goes to the first row.
                    nIndex = (nIndex < 0) ? 0 : Math.Max(nIndex - 1, 0);
                    break;
                case Key.Home:
                    nIndex = 0;
                    break;
                case Key.End:
                    nIndex = nCount - 1;
                    break;
                case Key.Return:
                    // With neither a hit row nor a selection, Return does nothing but is still
                    // marked handled.
                    if (current != null)
                    {
                        SelectItem(current);
                    }
                    e.Handled = true;
                    return;
                default:
                    // Other keys are left unhandled for the owner to process.
                    return;
            }

            HitItem = Items[nIndex];
            // The newly hit row is scrolled fully into view.
            EnsureVisible(HitItem);

            e.Handled = true;
        }

        /// <summary>
        /// Shows the whole text of the row under the mouse over that row when the row cuts it
        /// off (FlexListItem.OverFlow); any other row hides the tool tip.
        /// </summary>
        private void ShowToolTip()
        {
            FlexListItem item = HitItem;
            if (DesignMode || item == null || !item.OverFlow)
            {
                HideToolTip();
                return;
            }

            // Moving within the row that already shows the tool tip does not show it again.
            if (m_ToolTip.AssociatedElement == item && m_ToolTip.Parent != null)
            {
                return;
            }

            m_ToolTip.AssociatedElement = item;
            m_ToolTip.Show();
        }

        private void HideToolTip()
        {
            // Hide is called only when the tool tip is shown or still tied to a row.
            if (m_ToolTip.Parent != null || m_ToolTip.AssociatedElement != null)
            {
                m_ToolTip.Hide();
            }
        }
        #endregion

        #region items
        private static void ItemsChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered for this type only, so the check is a guard.
            if ((sender is FlexListBox) == false)
            {
                return;
            }

            FlexListBox ctl = sender as FlexListBox;
            ctl.ItemsChangedEvent(e);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one and
        /// scrolls back to the top.
        /// </summary>
        protected virtual void ItemsChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null && e.OldValue is FlexCollection<FlexListItem>)
            {
                FlexCollection<FlexListItem> oldItems = e.OldValue as FlexCollection<FlexListItem>;
                // Unsubscribing the old collection stops it from driving this list once it is
                // replaced.
                oldItems.CollectionChanged -= new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);
            }

            if (Items == null)
            {
                return;
            }

            Items.CollectionChanged += new TallaTor.NotifyCollectionChangedEventHandler(Items_CollectionChanged);

            // A new collection starts at the top with no hit row, because the old offset and row
            // no longer apply.
            VerticalOffset = 0;
            HitItem = null;

            // Sorted before the scroll bar update so the relayout places rows in their final
            // order.
            ResortItems();

            UpdateScrollBar();
        }

        private static void ItemsSourceChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender is FlexListBox) == false)
            {
                return;
            }

            FlexListBox ctl = sender as FlexListBox;
            ctl.ItemsSourceChangedEvent();
        }

        /// <summary>
        /// A FlexCollection of FlexListItem becomes the Items collection; null empties the list.
        /// </summary>
        protected virtual void ItemsSourceChangedEvent()
        {
            // The same collection is already in use; nothing to replace.
            if (ItemsSource == Items)
            {
                return;
            }

            if (ItemsSource == null)
            {
                SetValue(ItemsPropertyKey, new FlexCollection<FlexListItem>());
            }
            else if (ItemsSource is FlexCollection<FlexListItem>)
            {
                // The collection object itself becomes Items, so later changes made through
                // ItemsSource show up here; other types are ignored.
                SetValue(ItemsPropertyKey, ItemsSource);
            }
        }

        protected virtual void Items_CollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Ignores the change notifications that the sort itself raises.
            if (DuringResorting)
            {
                return;
            }

            // Any added, removed or replaced item can break the sort order and change the total
            // height.
            ResortItems();

            UpdateScrollBar();
        }

        protected virtual void ResortItems()
        {
            // Nothing to sort, or no sort order chosen.
            if (Items.Count() == 0 || SortType == SortType.NONE)
            {
                return;
            }

            DuringResorting = true;

            // ListBoxListSorter compares the items for the chosen SortType.
            Items.Sort(new ListBoxListSorter(SortType));

            // Rows are placed again so their positions follow the new order.
            RelayoutAllItems();

            DuringResorting = false;
        }

        private static void SelectedItemChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender is FlexListBox) == false)
            {
                return;
            }

            FlexListBox ctl = sender as FlexListBox;
            ctl.SelectedItemChangedEvent(e);
        }

        /// <summary>
        /// Marks the new row selected (in single selection the old row is unmarked) and raises
        /// SelectedIndexChanged.
        /// </summary>
        protected virtual void SelectedItemChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            FlexListItem oldItem = e.OldValue as FlexListItem;
            FlexListItem newItem = e.NewValue as FlexListItem;

            if (oldItem != null && SelectionMode == SelectionMode.Single)
            {
                // In any other selection mode the old row keeps its selected mark.
                oldItem.Selected = false;
            }

            if (newItem != null)
            {
                newItem.Selected = true;
            }

            if (SelectedIndexChanged != null)
            {
                SelectedIndexChangedEventArgs args = new SelectedIndexChangedEventArgs();
                // Indices are taken after the change, so a row no longer in Items reports -1.
                args.OldSelectedIndex = GetItemIndex(oldItem);
                args.NewSelectedIndex = GetItemIndex(newItem);

                SelectedIndexChanged(this, args);
            }
        }
        #endregion

        #region animation
        /// <summary>
        /// Starting rectangle of the move, in MDI frame coordinates; while it is empty
        /// UpdateAnimation does nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Rect SourceBoundsAtMDIFrame
        {
            get
            {
                return m_rectSourceBoundsAtMDIFrame;
            }
            set
            {
                m_rectSourceBoundsAtMDIFrame = value;
            }
        }

        /// <summary>
        /// End rectangle of the move; the step equal to the maximum lands exactly on it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal Rect TargetBoundsAtMDIFrame
        {
            get
            {
                return m_rectTargetBoundsAtMDIFrame;
            }
            set
            {
                m_rectTargetBoundsAtMDIFrame = value;
            }
        }

        /// <summary>
        /// Each step moves the list a fraction of the way from SourceBoundsAtMDIFrame to
        /// TargetBoundsAtMDIFrame. Passing either end stops the timer and pins the step there.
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
                if (m_nAnimationStep >= m_nMaxAnimationSteps)
                {
                    // Example with 10 steps: setting 11 stores 10 and stops the timer;
                    // UpdateAnimation below still places the list at the target.
                    m_nAnimationStep = m_nMaxAnimationSteps;
                    DestroyAnimationTimer();
                }
                else if (m_nAnimationStep < 0)
                {
                    m_nAnimationStep = 0;
                    DestroyAnimationTimer();
                }

                UpdateAnimation();

                // Set after the step has been applied, so the next timer tick may post another
                // step.
                m_bAnimationCycleExecuted = true;
            }
        }

        private void UpdateAnimation()
        {
            // Without a parent, both rectangles or a positive step count there is nothing to
            // interpolate.
            if (Parent == null || m_rectSourceBoundsAtMDIFrame.IsEmpty || m_rectTargetBoundsAtMDIFrame.IsEmpty || m_nMaxAnimationSteps <= 0)
            {
                return;
            }

            // Example: step 3 of 10 gives 0.3, so a left edge moving from 100 to 200 is at 130.
            double dRatio = (double)m_nAnimationStep / (double)m_nMaxAnimationSteps;

            Rect rcSource = m_rectSourceBoundsAtMDIFrame;
            Rect rcTarget = m_rectTargetBoundsAtMDIFrame;
            Rect rect = new Rect(rcSource.Left + (rcTarget.Left - rcSource.Left) * dRatio,
                rcSource.Top + (rcTarget.Top - rcSource.Top) * dRatio,
                rcSource.Width + (rcTarget.Width - rcSource.Width) * dRatio,
                rcSource.Height + (rcTarget.Height - rcSource.Height) * dRatio);

            // SetBounds ignores an unchanged or invalid rectangle and updates the scroll bar after
            // resizing.
            SetBounds(rect);
        }

        /// <summary>
        /// Moves the shown list from SourceBoundsAtMDIFrame to TargetBoundsAtMDIFrame.
        /// </summary>
        internal void StartMovingAnimationTimer()
        {
            // A move already running is stopped, so the new one starts from step 0.
            DestroyAnimationTimer();

            // At least one step, so the ratio in UpdateAnimation never divides by zero.
            m_nMaxAnimationSteps = Math.Max(1, SystemManager.FlexParameters.MaxAnimationSteps);
            m_nAnimationStep = 0;
            m_bAnimationCycleExecuted = true;

            TimerCallback cb = new TimerCallback(AnimationTimer_Elapsed);
            m_AnimationTimer = new System.Threading.Timer(cb);
            // Created without a schedule and then started: first tick after 10 milliseconds, then
            // every 10 milliseconds.
            m_AnimationTimer.Change(m_nMaxAnimationTimeInterval, m_nMaxAnimationTimeInterval);
        }

        private void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
            {
                return;
            }

            // Infinite due time and period stop further callbacks before the timer is disposed.
            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();
            m_AnimationTimer = null;
        }

        private void AnimationTimer_Elapsed(Object sender)
        {
            // A tick is skipped while the previous step is still waiting on the dispatcher, so
            // steps never pile up.
            if (m_AnimationTimer == null || !m_bAnimationCycleExecuted)
            {
                return;
            }

            m_bAnimationCycleExecuted = false;

            // The step touches UI state, so it is posted to the UI dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(() =>
                {
                    // The timer may have been destroyed between posting and running; resetting the
                    // flag then keeps a later timer from being blocked.
                    if (m_AnimationTimer != null)
                    {
                        // The step goes through the AnimationStep setter, which clamps it, stops
                        // the timer at the end and applies the new bounds.
                        AnimationStep += 1;
                    }
                    else
                    {
                        m_bAnimationCycleExecuted = true;
                    }
                }));
        }
        #endregion
    }
}
