/*
 * Draws the header strip of a task group and keeps its size and bounds in step with the current
 * theme. In the running app it starts transparent and listens to ResourcesManager.ThemeChanged
 * only while loaded, replaying a theme change it missed while unloaded. A change of theme resets
 * Height, and Refresh then pins the size to the computed bounds and re-arranges. When its parent
 * is a TaskGroup that does not use default settings, the header draws that group's text in one
 * line and reports a matching size. Hit tests compare the mouse position with the header's bounds
 * in MDI-frame coordinates.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Windows.Design;

namespace TallaTor
{
    [DesignTimeVisible(true)]
    [ToolboxItem(true)]
    [ToolboxBrowsable(true)]
    public class TaskGroupHeader : Grid
    {
        #region Member Variable

        /// <summary>
        /// Tracks whether the mouse pointer is over the header; only the mouse enter and leave
        /// handlers change it, through Hit.
        /// </summary>
        protected bool m_bHit = false;
        
        /// <summary>
        /// Rectangle passed to the last Arrange call on this type; Bounds returns it in the
        /// designer, and HeightChangedEvent keeps its height current.
        /// </summary>
        private Rect m_rectBounds = Rect.Empty;
        /// <summary>
        /// Theme name at the last Unloaded; it stays null until the header has been unloaded once,
        /// so the first Loaded never replays a theme change.
        /// </summary>
        private string m_szThemeWhenUnloaded = null;
        

        #endregion

        public TaskGroupHeader()
        {
            // In the designer the theme brush is painted directly and no ThemeChanged subscription
            // is made.
            if (DesignMode)
            {
                this.Background = SystemManager.FlexBrushes.TaskgroupHeaderBackgroundBrush;
            }
            else
            {
                // 배경 트랜스퍼런트
                this.Background = Brushes.Transparent;

                // 리소스 매니저 설정 변경시 이벤트
                ResourcesManager.ThemeChanged += Resource_ThemeChanged;
                // The constructor has already subscribed, so removing first keeps a single
                // subscription across the first and any later Loaded events.
                this.Loaded += (s, args) =>
                {
                    ResourcesManager.ThemeChanged -= Resource_ThemeChanged;
                    ResourcesManager.ThemeChanged += Resource_ThemeChanged;
                    // A theme chosen while the header was out of the tree is applied now.
                    if (m_szThemeWhenUnloaded != null && m_szThemeWhenUnloaded != ResourcesManager.CurrentTheme)
                        Resource_ThemeChanged(null, new ThemeChangedEventArgs());
                };
                // Unsubscribing lets an unloaded header be released by the static event; the theme
                // saved here is compared on the next Loaded.
                this.Unloaded += (s, args) => { ResourcesManager.ThemeChanged -= Resource_ThemeChanged; m_szThemeWhenUnloaded = ResourcesManager.CurrentTheme; };
            }
        }
        /// <summary>
        /// Static Constructor
        /// </summary>
        static TaskGroupHeader()
        {
            // Points the default style key at this type, and takes the default Height from the
            // theme parameters, with HeightChangedEvent as the change callback.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TaskGroupHeader), new FrameworkPropertyMetadata(typeof(TaskGroupHeader)));
            HeightProperty.OverrideMetadata(typeof(TaskGroupHeader), new FrameworkPropertyMetadata(SystemManager.FlexParameters.TaskGroupHeaderHeight, new PropertyChangedCallback(HeightChangedEvent)));
        }
        #region Properties & Indexers

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }
        #endregion

        #region Private/Protected Methods
        // Resource_ThemeChanged Event
        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            //TaskGroupHeader Height 값을 저장
            Height = SystemManager.FlexParameters.TaskGroupHeaderHeight;
            // Setting Height above has already run HeightChangedEvent; Refresh then applies the
            // new size to the current bounds.
            this.Refresh();
            this.InvalidateVisual();
        }
        public void Refresh()
        {
            // At run time nothing is done while the MDI parent is closing, and nothing is done
            // when the bounds are empty.
            if ((!DesignMode) && (TallaTorDockingManager.MDIParent.MDIClosing))
                return;
            Rect rect = Bounds;
            if (rect.IsEmpty)
                return;

            // Whether Width and Height were auto (NaN) is recorded before they are pinned to the
            // bounds, so auto sizing can be restored after Arrange.
            bool bIsNaNWidth = Double.IsNaN(Width);
            bool bIsNaNHeight = Double.IsNaN(Height);
            this.InvalidateMeasure();
            this.InvalidateVisual();
            this.Width = rect.Width;
            this.Height = rect.Height;
            this.Arrange(rect);
            if (bIsNaNWidth)
                this.Width = Double.NaN;
            if (bIsNaNHeight)
                this.Height = Double.NaN;
        }
        /// <summary>
        /// Declared without override, so it hides UIElement.Arrange: only calls made through a
        /// TaskGroupHeader reference record the rectangle, while layout passes call the base method
        /// directly.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;
            base.Arrange(finalRect);
        }
        public virtual Rect Bounds
        {
            get
            {
                // In the designer, when the parent is not a TallaTor class, the rectangle from the
                // last Arrange call is used.
                if (DesignMode && !TallaTorUtil.IsTallaTorClassType(Parent))
                {
                    return m_rectBounds;
                }
                return TallaTorUtil.GetBounds(this);
            }
        }
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                // Without a parent the header is not placed in any frame, so it returns an empty
                // rect, which HitTest treats as a miss.
                if (Parent == null)
                    return Rect.Empty;
                return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
            }
        }
        // HeightChangedEvent
        private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Static property-changed callbacks receive any DependencyObject; only TaskGroupHeader
            // instances are forwarded to the virtual instance method.
            if (!(sender is TaskGroupHeader))
                return;
            TaskGroupHeader TaskGroupHeader = sender as TaskGroupHeader;
            TaskGroupHeader.HeightChangedEvent();
        }
        protected virtual void HeightChangedEvent()
        {
            // In the designer, once a rectangle has been recorded, a new non-NaN Height is copied
            // into it so that Bounds follows the change. Rect is a struct, so the field itself is
            // edited in place.
            if (!DesignMode || m_rectBounds.IsEmpty || Double.IsNaN(Height))
                return;
            m_rectBounds.Height = Height;
        }

        #endregion

        #region OverridesID

        // Mouse Enter Event
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            Hit = true;
            base.OnMouseEnter(e);
        }
        // Mouse Leave Event
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Hit = false;
        }
        // Render Event
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            TaskGroup ptg = ParentTaskGroup;
            if (ptg != null && !ptg.UseDefaultSetting)
            {
                Typeface fontTypeface = new Typeface(ptg.Font, ptg.FontStyle, ptg.FontWeight, FontStretches.Normal);
                FormattedText fontText = new FormattedText(ptg.Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, fontTypeface, ptg.FontSize, ptg.FontBrush);
                fontText.TextAlignment = TextAlignment.Left;
                fontText.Trimming = TextTrimming.WordEllipsis;
                fontText.MaxLineCount = 1;

                // Text is centred by default; LEFT and RIGHT keep a 3-pixel margin. With
                // ActualWidth 200 and text width 80, the x position is 60 when centred, 3 for LEFT
                // and 117 for RIGHT.
                double dPosHorizontal = this.ActualWidth / 2 - fontText.Width / 2;
                double dPosVertical = 3;
                switch (ptg.Alignment)
                {
                    case CONTENT_HORIZONTAL_ALIGNMENT.LEFT: dPosHorizontal = 3; dPosVertical = 3; break;
                    case CONTENT_HORIZONTAL_ALIGNMENT.RIGHT: dPosHorizontal = this.ActualWidth - fontText.Width - 3; dPosVertical = 3; break;
                }
                dc.DrawText(fontText, new Point(dPosHorizontal, dPosVertical));
            }
        }

        /// <summary>
        /// Adds 6 to the text size, which covers the 3-pixel margin on each side used by OnRender:
        /// text of 80×16 gives 86×22. Otherwise it returns Width and Height, which may be NaN.
        /// </summary>
        public virtual Size MeasureSize()
        {
            TaskGroup ptg = ParentTaskGroup;
            if (ptg != null && !ptg.UseDefaultSetting)
            {
                Typeface fontTypeface = new Typeface(ptg.Font, ptg.FontStyle, ptg.FontWeight, FontStretches.Normal);
                FormattedText fontText = new FormattedText(ptg.Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, fontTypeface, ptg.FontSize, ptg.FontBrush);
                fontText.TextAlignment = TextAlignment.Left;
                fontText.Trimming = TextTrimming.WordEllipsis;
                fontText.MaxLineCount = 1;
                return new Size(fontText.Width + 6, fontText.Height + 6);
            }
            return new Size(Width, Height);
        }
        #endregion

        #region Non Browsable Properties

        private TaskGroup ParentTaskGroup
        {
            get
            {
                // Returns null unless the direct parent is a TaskGroup; rendering and measuring
                // then fall back to the default behaviour.
                if (!(Parent is TaskGroup))
                    return null;
                TaskGroup pJSelectableItemContainer = Parent as TaskGroup;
                return pJSelectableItemContainer;
            }
        }
        // TaskGroupHeader가 ptMousePosAtMDIFrame 포인트에 위치해 있는지 판별
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            if (Parent == null)
                return false;
            Rect rectSelector = BoundsAtMDIFrame;
            if (rectSelector.IsEmpty)
                return false;
            return rectSelector.Contains(ptMousePosAtMDIFrame);
        }
        /// <summary>
        /// Returns false when TallaTorUtil rejects the bounds; otherwise it reads the current mouse
        /// position in MDI-frame coordinates and tests it.
        /// </summary>
        internal virtual bool HitTest()
        {
            if (!TallaTorUtil.IsBoundsValid(this))
                return false;
            Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();
            return HitTest(ptMousePosAtMDIFrame);
        }

        [Browsable(false)]
        internal virtual bool Hit
        {
            get { return m_bHit; }
            set
            {
                // Assigning the current value does nothing.
                if (m_bHit == value)
                    return;
                m_bHit = value;
            }
        }
        #endregion
    }
}
