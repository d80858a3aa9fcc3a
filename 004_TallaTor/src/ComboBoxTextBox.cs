/*
 * Text, images and input are split between this panel and its children: the panel draws the border
 * and the selected item's image itself, while a FlexBaseTextBox and a DropDownButton are arranged
 * inside it, the text box between the image strip and the button at the right edge. Width and
 * Height fall back to the combo box length and the theme sizes while no explicit value is set, and
 * measure, arrange, render and the image area all read these properties. Refresh, Expand and
 * SetBoundsAtMDIFrameCoord place the part by arranging it directly at computed bounds. Expand must
 * put the part into the MDI frame before positioning it, and Collapse takes it out and refreshes
 * the combo box. Input reaching the text box is passed through the handlers at the end to the
 * combo box, and a list tool tip shows the full text when it is cut off.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TallaTor
{
    /// <summary>
    /// The text part of FlexToolBarComboBox: the image of the selected item, a FlexBaseTextBox and
    /// the drop-down arrow. The text box forwards its events here and they go on to the combo box
    /// (Container). When the toolbar is docked at a side the combo box shows only its own arrow,
    /// and this part floats out beside it in the MDI frame while it is expanded.
    /// </summary>
    [ToolboxItem(false)]
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ComboBoxTextBox : Panel
    {
        /// <summary>
        /// Raised from DropDown_Click after the tool tip is hidden, with this part as sender rather
        /// than the drop-down button.
        /// </summary>
        public event ClickEventhandler Click;

        /// <summary>
        /// The text box and button live as long as the part and are its only children; the tool tip
        /// is not a child and is tied to the part only when shown.
        /// </summary>
        private FlexBaseTextBox m_TextBox = new FlexBaseTextBox();
        private DropDownButton m_DropDown = new DropDownButton();
        private ListBoxToolTip m_ToolTip = new ListBoxToolTip();
        /// <summary>
        /// Null until the combo box sets it; every forwarding handler checks it, so events on an
        /// unattached part are dropped, and Expand does nothing without it.
        /// </summary>
        private FlexToolBarComboBox m_Container = null;
        private ImageSource m_Image = null;
        private bool m_bHit = false;

        public ComboBoxTextBox()
        {
            Focusable = false;
            IsEnabled = true;
            ClipToBounds = false;
            this.Background = new SolidColorBrush(Colors.Transparent);

            // The text box reports back to this part; its zero border and transparent background
            // let the rectangle drawn in OnRender serve as the box.
            m_TextBox.Container = this;
            m_TextBox.BorderThickness = new Thickness(0);
            m_TextBox.Background = Brushes.Transparent;
            m_TextBox.VerticalContentAlignment = VerticalAlignment.Center;

            Children.Add(m_TextBox);
            Children.Add(m_DropDown);

            // Clicks on the arrow go through DropDown_Click, which hides the tool tip before
            // raising Click.
            m_DropDown.Click += new ClickEventhandler(DropDown_Click);
        }

        #region properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        protected internal bool DesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        internal FlexToolBarComboBox Container
        {
            get { return m_Container; }
            set { m_Container = value; }
        }

        internal FlexBaseTextBox TextBox
        {
            get { return m_TextBox; }
        }

        internal DropDownButton DropDown
        {
            get { return m_DropDown; }
        }

        public string Text
        {
            get { return m_TextBox.Text; }
            set { m_TextBox.Text = value; }
        }

        /// <summary>
        /// The image of the selected item, drawn left of the text.
        /// </summary>
        public ImageSource Image
        {
            get { return m_Image; }
            set
            {
                m_Image = value;
                InvalidateArrange();
                InvalidateVisual();
            }
        }

        /// <summary>
        /// True while the list of the combo box is shown.
        /// </summary>
        internal bool IsDropDownListVisible
        {
            get
            {
                return m_Container != null && m_Container.ListBox != null && m_Container.ListBox.Parent != null;
            }
        }

        /// <summary>
        /// The part counts as focused while its text box has the focus.
        /// </summary>
        public new bool IsFocused
        {
            get { return m_TextBox.IsFocused; }
        }

        public bool Hit
        {
            get { return m_bHit; }
            // Setting the same value does nothing; a change repaints the drop-down button.
            set
            {
                if (m_bHit == value)
                    return;

                m_bHit = value;

                m_DropDown.InvalidateVisual();
            }
        }

        /// <summary>
        /// The width follows the combo box length and the height the theme's combo box height,
        /// unless they are set explicitly.
        /// </summary>
        public new double Width
        {
            // The new property hides FrameworkElement.Width, so base.Width being NaN means no
            // explicit width; for example, with none set and a ComboBoxLength of 120, the part is
            // 120 wide.
            get
            {
                if (!double.IsNaN(base.Width))
                    return base.Width;

                if (m_Container != null)
                    return m_Container.ComboBoxLength;

                return SystemManager.FlexParameters.ComboBoxSize.Width;
            }
            set { base.Width = value; }
        }

        public new double Height
        {
            get
            {
                if (!double.IsNaN(base.Height))
                    return base.Height;

                return SystemManager.FlexParameters.ComboBoxSize.Height;
            }
            set { base.Height = value; }
        }

        public Rect Bounds
        {
            get { return TallaTorUtil.GetBounds(this); }
        }

        public virtual Rect BoundsAtMDIFrame
        {
            get { return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode); }
        }

        /// <summary>
        /// Where the text is shown, in MDI frame coordinates; the list tool tip is placed over it.
        /// </summary>
        internal Rect TextAreaAtMDIFrame
        {
            get
            {
                // Empty when the text box is not hosted by this part.
                if (m_TextBox.Parent != this)
                    return Rect.Empty;

                // As wide as the whole text, like FlexListItem.TextAreaAtMDIFrame, so the tool
                // tip shows the part the box cuts off.
                Rect rect = m_TextBox.BoundsAtMDIFrame;
                // For example, a box 80 wide holding text 140 wide gives a rectangle 140 wide.
                if (!rect.IsEmpty && m_TextBox.ExtentWidth > rect.Width)
                    rect.Width = m_TextBox.ExtentWidth;

                return rect;
            }
        }

        private Rect ImageArea
        {
            get
            {
                if (m_Image == null)
                    return Rect.Empty;

                // The icon is the theme's tool item size, or 16 when that is not positive, capped
                // at Height - 4; with Height 22 and a size of 16 this gives the rectangle (2, 3,
                // 16, 16).
                double dSize = Math.Min(SystemManager.FlexParameters.ToolItemIconSize > 0 ? SystemManager.FlexParameters.ToolItemIconSize : 16, Math.Max(0, Height - 4));
                return new Rect(2, (Height - dSize) / 2, dSize, dSize);
            }
        }
        #endregion

        #region layout
        protected override Size MeasureOverride(Size availableSize)
        {
            double dButton = SystemManager.FlexParameters.ComboBoxDropDownButtonThickness;
            Rect rcImage = ImageArea;
            // The text starts 2 past the image, at 20 in the example above, or at 0 without an
            // image.
            double dImage = rcImage.IsEmpty ? 0 : rcImage.Right + 2;

            // With Width 120, a button thickness of 13 and dImage 20, the text box gets 120 - 20 -
            // 13 = 87; Math.Max keeps a narrow part from giving a negative width.
            m_TextBox.Measure(new Size(Math.Max(0, Width - dImage - dButton), Height));
            m_DropDown.Measure(new Size(dButton, Height));

            // The part always asks for its own Width and Height, whatever space is offered.
            return new Size(Width, Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);

            double dButton = SystemManager.FlexParameters.ComboBoxDropDownButtonThickness;
            Rect rcImage = ImageArea;
            double dImage = rcImage.IsEmpty ? 0 : rcImage.Right + 2;

            m_TextBox.Arrange(new Rect(dImage, 0, Math.Max(0, Width - dImage - dButton), Height));
            m_DropDown.Arrange(new Rect(Math.Max(0, Width - dButton), 0, dButton, Height));

            return new Size(Width, Height);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (double.IsNaN(Width) || double.IsNaN(Height) || Width <= 0 || Height <= 0)
                return;

            // The pen is 0 thick unless the mouse is over the part or keyboard focus is inside it,
            // so the border shows only then; a disabled part is filled WhiteSmoke.
            drawingContext.DrawRectangle(IsEnabled ? Brushes.White : Brushes.WhiteSmoke,
                new Pen(SystemManager.FlexBrushes.HitBorderBrush, (m_bHit || IsKeyboardFocusWithin) ? 1 : 0),
                new Rect(0, 0, Width, Height));

            Rect rcImage = ImageArea;
            if (!rcImage.IsEmpty)
            {
                // A disabled image is drawn at half opacity; the push and pop are paired on the
                // same condition.
                if (!IsEnabled)
                    drawingContext.PushOpacity(0.5);
                drawingContext.DrawImage(m_Image, rcImage);
                if (!IsEnabled)
                    drawingContext.Pop();
            }
        }

        internal void Refresh()
        {
            // Outside design mode nothing is done while the MDI frame is closing.
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            if (this.Parent is FrameworkElement)
            {
                // A parent that is itself detached would give zero bounds.
                FrameworkElement parent = this.Parent as FrameworkElement;
                if (parent.Parent == null)
                    return;
            }

            Rect rect = this.Bounds;
            if (rect.IsEmpty)
                return;

            // The current size is written into base Width and Height so the Width and Height
            // getters return it during arrange; sizes that were unset are set back to NaN
            // afterwards so the fallbacks apply again, while an explicit size is left at the
            // current bounds.
            bool bWidthUnset = double.IsNaN(base.Width);
            bool bHeightUnset = double.IsNaN(base.Height);

            this.InvalidateMeasure();
            this.InvalidateVisual();
            base.Width = rect.Width;
            base.Height = rect.Height;

            this.Arrange(rect);

            if (bWidthUnset)
                base.Width = double.NaN;
            if (bHeightUnset)
                base.Height = double.NaN;

            // The drop-down button is refreshed only after the part itself has been arranged.
            m_DropDown.Refresh();
        }

        internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
        {
            if (rectNewBoundsAtMDIFrameCoord.IsEmpty || Parent == null || !(Parent is Visual))
                return;

            if (!TallaTorUtil.IsReadyForArrange(this) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) ||
                double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
                return;

            // The MDI frame point is taken through screen coordinates into the parent's
            // coordinates, since Arrange works in the parent's space.
            Point ptAtScreen = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);
            Point ptAtParent = TallaTorUtil.ConvertPointFromScreenCoord(Parent as Visual, ptAtScreen);

            // Unlike Refresh, the new size stays set explicitly, so the Width and Height getters
            // keep returning it afterwards.
            base.Width = rectNewBoundsAtMDIFrameCoord.Width;
            base.Height = rectNewBoundsAtMDIFrameCoord.Height;

            this.Arrange(new Rect(ptAtParent, rectNewBoundsAtMDIFrameCoord.Size));
        }
        #endregion

        #region expand & collapse
        /// <summary>
        /// Shows the folded text part beside the combo box of a toolbar docked at the left or
        /// right side, overlapping it by 5 units on the side facing the frame interior.
        /// </summary>
        internal void Expand()
        {
            // Only a part with no parent is expanded; one sitting in its combo box or already
            // floating is left alone.
            if (m_Container == null || this.Parent != null)
                return;

            Rect rect = m_Container.BoundsAtMDIFrame;
            if (rect.IsEmpty)
                return;

            FLEX_DOCKING_ALIGN nDock = FLEX_DOCKING_ALIGN.UNDEFINED;
            if (m_Container.Parent is FlexToolBar)
                nDock = (m_Container.Parent as FlexToolBar).FlexDock;

            double dWidth = m_Container.ComboBoxLength;
            double dHeight = SystemManager.FlexParameters.ComboBoxSize.Height;
            // The part is centred vertically on the combo box.
            double dTop = rect.Top + (rect.Height - dHeight) / 2;

            Rect rectNew;
            // For example, with the combo box at Left 800 and a length of 120, a right-docked
            // toolbar gives x = 685, so the part ends at 805, 5 into the combo box; for any other
            // dock it starts 5 before the combo box's right edge.
            if (nDock == FLEX_DOCKING_ALIGN.RIGHT)
                rectNew = new Rect(rect.Left + 5 - dWidth, dTop, dWidth, dHeight);
            else
                rectNew = new Rect(rect.Right - 5, dTop, dWidth, dHeight);

            // The part must be in the frame before SetBoundsAtMDIFrameCoord, which returns early
            // without a parent.
            TallaTorDockingManager.MDIParent.MDIFrame.Children.Add(this);
            // The floating part copies the combo box's enabled state.
            IsEnabled = m_Container.IsEnabled;

            SetBoundsAtMDIFrameCoord(rectNew);

            TallaTorUtil.BringToFront(this);
        }

        /// <summary>
        /// Takes the floating text part out of the MDI frame again. It does nothing while the part
        /// sits inside its combo box.
        /// </summary>
        internal void Collapse()
        {
            if (this.Parent == null || this.Parent == m_Container)
                return;

            // The tool tip is hidden first, while the part still has its place on screen.
            HideToolTip();

            TallaTorUtil.DisConnectFromParent(this);

            // The combo box is refreshed so its own layout is redone without the floating part.
            if (m_Container != null)
                m_Container.Refresh();
        }

        /// <summary>
        /// Ends an expansion at once and stops the text box's own animation.
        /// </summary>
        internal void StopAnimation()
        {
            // Both animations are stopped before the part is taken out of the frame.
            m_TextBox.StopAnimation();
            m_DropDown.DestroyAnimationTimer();

            Collapse();
        }
        #endregion

        #region hit test
        public virtual bool HitTest(Point ptMousePosAtMDIFrame)
        {
            // The mouse point must be in MDI frame coordinates; a detached part or one with empty
            // bounds never counts as hit.
            if (Parent == null)
                return false;

            Rect rectBounds = this.BoundsAtMDIFrame;
            if (rectBounds.IsEmpty)
                return false;

            return rectBounds.Contains(ptMousePosAtMDIFrame);
        }

        public virtual bool HitTest()
        {
            if (TallaTorUtil.IsBoundsValid(this) == false)
                return false;

            return this.HitTest(TallaTorUtil.GetMousePosAtMDIFrame());
        }
        #endregion

        #region tool tip
        /// <summary>
        /// Shows the whole text over the text box when it does not fit.
        /// </summary>
        private void ShowToolTip()
        {
            // No tool tip while the user types in the box or while the list is open.
            if (DesignMode || m_TextBox.IsKeyboardFocusWithin || IsDropDownListVisible)
                return;

            // Shown only when the text is cut off; for example, an extent of 140 in a viewport of
            // 87 shows it, while 80 in 87 does not.
            if (string.IsNullOrEmpty(Text) || m_TextBox.ExtentWidth <= m_TextBox.ViewportWidth)
                return;

            m_ToolTip.AssociatedElement = this;
            m_ToolTip.Show();
        }

        internal void HideToolTip()
        {
            // Hide is called only while the tip is shown or still tied to an element.
            if (m_ToolTip.Parent != null || m_ToolTip.AssociatedElement != null)
                m_ToolTip.Hide();
        }
        #endregion

        #region events
        private void DropDown_Click(object sender, EventArgs e)
        {
            HideToolTip();

            if (Click != null)
                Click(this, e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            // Hit also makes the border visible in OnRender.
            Hit = true;
            ShowToolTip();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            Hit = false;
            HideToolTip();
        }

        // The text box forwards its events through these to the combo box.
        internal new void OnDragEnter(DragEventArgs e)
        {
            // These are declared new rather than override, so WPF's own event dispatch on this
            // panel still reaches the base handlers; only explicit calls, such as those from the
            // text box, come here.
            if (m_Container != null) m_Container.OnDragEnter(e);
        }

        internal new void OnDragLeave(DragEventArgs e)
        {
            if (m_Container != null) m_Container.OnDragLeave(e);
        }

        internal new void OnDragOver(DragEventArgs e)
        {
            if (m_Container != null) m_Container.OnDragOver(e);
        }

        internal new void OnDrop(DragEventArgs e)
        {
            if (m_Container != null) m_Container.OnDrop(e);
        }

        internal new void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            if (m_Container != null) m_Container.OnGiveFeedback(e);
        }

        internal new void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The tool tip is hidden on focus, matching ShowToolTip, which refuses while focus is
            // inside the text box.
            HideToolTip();
            if (m_Container != null) m_Container.OnGotKeyboardFocus(e);
        }

        internal new void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (m_Container != null) m_Container.OnLostKeyboardFocus(e);
        }

        internal new void OnKeyDown(KeyEventArgs e)
        {
            if (m_Container != null) m_Container.OnKeyDown(e);
        }

        internal new void OnKeyUp(KeyEventArgs e)
        {
            if (m_Container != null) m_Container.OnKeyUp(e);
        }

        internal new void OnGotFocus(RoutedEventArgs e)
        {
            if (m_Container != null) m_Container.OnGotFocus(e);
        }

        internal new void OnLostFocus(RoutedEventArgs e)
        {
            if (m_Container != null) m_Container.OnLostFocus(e);
        }

        internal new void OnTextInput(TextCompositionEventArgs e)
        {
            if (m_Container != null) m_Container.OnTextInput(e);
        }

        internal void OnTextChanged(TextChangedEventArgs e)
        {
            // Text, selection and text editor mouse events have no base handlers to hide and only
            // pass the event on.
            if (m_Container != null) m_Container.OnTextChanged(e);
        }

        internal void OnSelectionChanged(RoutedEventArgs e)
        {
            if (m_Container != null) m_Container.OnSelectionChanged(e);
        }

        internal void OnMouseWheelOnTextEditor(MouseWheelEventArgs e)
        {
            if (m_Container != null) m_Container.OnMouseWheelOnTextEditor(e);
        }

        internal void OnMouseDownOnTextEditor(MouseButtonEventArgs e)
        {
            if (m_Container != null) m_Container.OnMouseDownOnTextEditor(e);
        }

        internal void OnMouseUpOnTextEditor(MouseButtonEventArgs e)
        {
            if (m_Container != null) m_Container.OnMouseUpOnTextEditor(e);
        }
        #endregion
    }
}
