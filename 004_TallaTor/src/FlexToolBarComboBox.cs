/*
 * A toolbar combo box made of three parts: a text area, an arrow button used when the bar is
 * docked left or right, and a pop-up FlexListBox placed in the MDI frame. Copies made from another
 * combo, and composites whose first child is a combo, read their items, selection and list box
 * from that source, so all views share one state and follow it through SelectedIndexChanged. A
 * click or typing opens the list through ShowDropDown, which filters rows by the typed prefix and
 * places the list with CalculateListBoxBounds. Choosing a row runs the SelectedItem setter, which
 * updates the text, raises events and closes the list. Docking left or right swaps the text area
 * for the arrow button and turns it into a flyout that hover timers open and close, with each tick
 * sent to the UI dispatcher. Initialize and Destroy must stay paired, since they hook and unhook
 * the same handlers on the same sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace TallaTor
{
    [Microsoft.Windows.Design.ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public class FlexToolBarComboBox : FlexToolBarBaseButton
    {
        /// <summary>
        /// The text area is shown inline when docked horizontally and as an expandable flyout when
        /// docked left or right; Initialize wires its click, focus and mouse handlers.
        /// </summary>
        private ComboBoxTextBox m_ComboBoxTextBox = new ComboBoxTextBox();
        /// <summary>
        /// The arrow button replaces the text area while the parent toolbar docks left or right;
        /// ParenToolBar_DockStyleChanged adds and removes it, and it opens the list through the
        /// same click handler as the text area.
        /// </summary>
        private DropDownButton m_DropDown = new DropDownButton();
        /// <summary>
        /// Milliseconds between hover checks; with 500 the flyout expands or collapses only after
        /// the pointer has stayed still across one full tick.
        /// </summary>
        private int m_nHoverTimerInterval = 500;
        /// <summary>
        /// Pointer position at the last hover check. It starts as NaN, which never compares equal
        /// to a real point, and CreateMouseHoverTimer overwrites it before the first tick.
        /// </summary>
        private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Raised by the SelectedItem setter of a combo that has no OriginalButton. Copies
        /// subscribe to it on their source to follow its selection, and the sender passed is the
        /// list box, not the combo.
        /// </summary>
        public event SelectedIndexChangedEventhandler SelectedIndexChanged;
        /// <summary>
        /// Raised from OnKeyUp when Return is released, whether or not the list is open.
        /// </summary>
        public event HitReturnEventhandler HitReturn;
        public event DropDownHeightChangedEventhandler DropDownHeightChanged;

        internal FlexToolBarComboBox(FlexToolBarBaseButton originalButton, bool bPreview) : base(originalButton, bPreview)
        {

        }

        internal FlexToolBarComboBox(FlexToolBarBaseButton originalButton) : base(originalButton)
        {

        }

        public FlexToolBarComboBox()
            : base()
        {
        }

        /// <summary>
        /// Prepares one combo. Three cases decide where selection changes come from: a copy of a
        /// plain combo follows the original's SelectedIndexChanged, a copy of a composite with more
        /// than one child follows that first child's, and anything else configures and listens to
        /// its own list box. The hooks after that attach to whichever list box ListBox resolves to,
        /// and Destroy removes the same set.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The default in the metadata registered by the static constructor is one collection
            // instance shared by every combo, so each combo stores its own fresh collection here
            // before any item is added.
            SetValue(ItemsPropertyKey, new FlexCollection<FlexListItem>());
            Width = SystemManager.FlexParameters.ComboBoxSize.Width;
            Height = SystemManager.FlexParameters.ComboBoxSize.Height;
            if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
            {
                if(OriginalButton.CompositeChildrenIds == null)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    flCombo.SelectedIndexChanged += ListBox_SelectedIndexChanged;
                }
                else if(OriginalButton.CompositeChildrenIds != null && OriginalButton.CompositeChildrenIds.Count > 1)
                {
                    // The composite's first child is looked up by id; if the lookup fails or the
                    // child is not a combo, no selection handler is attached.
                    FlexToolBarBaseButton toolButton = null;
                    if(TorsaVoToolItemManager.GetToolItem(OriginalButton.CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            flCombo.SelectedIndexChanged += ListBox_SelectedIndexChanged;
                        }
                    }
                }
            }
            else
            {
                // The own list box is single-select and draws unselected rows without a check
                // state. AssociatedElement records which view opened it, so HideDropDown and the
                // focus checks act only for that view.
                m_ListBox.DoNotDrawUncheckedStatus = true;
                m_ListBox.ShowImage = ShowImage;
                m_ListBox.SelectionMode = SelectionMode.Single;
                m_ListBox.AssociatedElement = this;
                m_ListBox.SelectedIndexChanged += ListBox_SelectedIndexChanged;
            }
            // ListBox resolves through OriginalButton or the first composite child, so a copy
            // listens to the shared list box's Unloaded and focus events, not to its private
            // m_ListBox.
            ListBox.Unloaded += ListBox_Unloaded;
            ListBox.LostFocus += ListBox_LostFocus;
            ListBox.GotFocus += ListBox_GotFocus;
            m_ComboBoxTextBox.Container = this;
            m_ComboBoxTextBox.PreviewMouseLeftButtonDown += ComboBoxTextBox_PreviewMouseLeftButtonDown;
            m_ComboBoxTextBox.PreviewMouseLeftButtonUp += ComboBoxTextBox_PreviewMouseLeftButtonUp;
            m_ComboBoxTextBox.GotFocus += TextBox_GotFocus;
            m_ComboBoxTextBox.LostFocus += TextBox_LostFocus;
            m_ComboBoxTextBox.Click += ComboBoxTextBox_Click;
            // The arrow button and the text area share one click handler, so the list opens the
            // same way in either docking.
            m_DropDown.Click += ComboBoxTextBox_Click;
            IsEnabledChanged += FlexToolBarComboBox_IsEnabledChanged;
            SizeChanged += FlexToolBarComboBox_SizeChanged;
            Loaded += FlexToolBarComboBox_Loaded;
        }

        /// <summary>
        /// Tears down one combo. A non-cloned item ignores the call unless bForced is true. Timers
        /// and animation stop first, then every subscription made in Initialize,
        /// CompositeChildrenChanged or the item-replaced handlers is removed from the same source
        /// it was added to.
        /// </summary>
        public override void Destroy(bool bForced)
        {
            if(!IsClonedItem && !bForced)
            {
                return;
            }
            StopAnimation();
            DestroyShowDelayTimer();
            DestroyMouseHoverTimer();
            base.Destroy(bForced);
            // ListBox still resolves through OriginalButton or the composite child here, so these
            // removals target the same list box that Initialize hooked.
            ListBox.Unloaded -= ListBox_Unloaded;
            ListBox.LostFocus -= ListBox_LostFocus;
            ListBox.GotFocus -= ListBox_GotFocus;
            if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
            {
                if (OriginalButton.CompositeChildrenIds == null)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                }
                else if (OriginalButton.CompositeChildrenIds != null && OriginalButton.CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(OriginalButton.CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                        }
                    }
                }
            }
            else
            {
                // A composite with more than one child also drops the ItemReplacedEvent hook on
                // its first child, which CompositeChildrenChanged added. Only a standalone combo
                // destroys its own list box, since copies use the source's list.
                if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                            flCombo.ItemReplacedEvent -= FirstChildOriginalButton_ItemReplacedEvent;
                        }
                    }
                }
                else
                {
                    m_ListBox.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                    m_ListBox.Destroy();
                }
            }
            m_ComboBoxTextBox.PreviewMouseLeftButtonDown -= ComboBoxTextBox_PreviewMouseLeftButtonDown;
            m_ComboBoxTextBox.PreviewMouseLeftButtonUp -= ComboBoxTextBox_PreviewMouseLeftButtonUp;
            m_ComboBoxTextBox.GotFocus -= TextBox_GotFocus;
            m_ComboBoxTextBox.LostFocus -= TextBox_LostFocus;
            m_ComboBoxTextBox.Click -= ComboBoxTextBox_Click;
            m_DropDown.Click -= ComboBoxTextBox_Click;
            IsEnabledChanged -= FlexToolBarComboBox_IsEnabledChanged;
            SizeChanged -= FlexToolBarComboBox_SizeChanged;
            Loaded -= FlexToolBarComboBox_Loaded;
        }

        protected override void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // A theme change resets ComboBoxLength to the theme's combo width before the base
            // handler runs; if the value differs, the property callback resizes the text area and
            // the parent container.
            ComboBoxLength = SystemManager.FlexParameters.ComboBoxSize.Width;
            base.Resource_ThemeChanged(sender, e);
        }

        protected void FlexToolBarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The text area is inserted on first load, and only when the bar is docked
            // horizontally; when it is docked vertically the area stays out of the tree until
            // hover or a click expands it.
            if(m_ComboBoxTextBox.Parent == null && !AlignVertical)
            {
                Children.Add(m_ComboBoxTextBox);
                // The new child takes the combo's current enabled state, because IsEnabledChanged
                // only passes on later changes.
                m_ComboBoxTextBox.IsEnabled = this.IsEnabled;
                Refresh();
            }
        }

        /// <summary>
        /// Handles a row chosen in the list box and selection changes relayed from a source combo.
        /// It copies the list's row into SelectedItem, refreshes the text, closes the list, and
        /// runs the secondary composite commands only on the view that opened the list.
        /// </summary>
        protected void ListBox_SelectedIndexChanged(object sender, SelectedIndexChangedEventArgs e)
        {
            // DoNotUpdateSelectedItem is raised while the SelectedItem setter runs, and that
            // setter itself raises SelectedIndexChanged, so this check stops the setter and this
            // handler from re-entering each other.
            if (DoNotUpdateSelectedItem)
            {
                return;
            }
            // Only a list box sender carries a row; the setter raises SelectedIndexChanged with
            // the list box as sender, so relayed calls pass this check.
            if (! (sender is FlexListBox))
            {
                return;
            }
            m_ComboBoxTextBox.HideToolTip();
            FlexListBox listBox = sender as FlexListBox;
            // For the row that was already the selection the setter tells no copy, so the copy
            // that opened this list takes the row here, as it does for another row.
            if (listBox == m_ListBox && listBox.SelectedItem == SelectedItem && !IsMyself(listBox.AssociatedElement))
            {
                ((FlexToolBarComboBox)listBox.AssociatedElement).ListBox_SelectedIndexChanged(sender, e);
                return;
            }
            // On a copy, the setter forwards the row to the source and then refreshes this copy's
            // own text.
            SelectedItem = listBox.SelectedItem;
            // The setter leaves the text alone when the row was already the selection.
            UpdateTextBox();
            // HideDropDown does nothing unless this combo is the list's AssociatedElement, so
            // copies that only follow the selection leave the list alone.
            HideDropDown();
            if (AlignVertical)
            {
                m_ComboBoxTextBox.Collapse();
            }
            if (IsMyself(ListBox.AssociatedElement))
            {
                // Only the combo that opened the list runs the secondary commands, so one choice
                // does not run them once for each synced copy.
                ExecuteSecondaryCompositeCommands();
            }
            TallaTorUtil.SetFocus(this);
        }

        /// <summary>
        /// Both preview mouse handlers redraw, so the pressed inset in OnRender, which depends on
        /// LeftDown and text focus, is repainted on press and on release.
        /// </summary>
        protected void ComboBoxTextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Refresh();
        }

        protected void ComboBoxTextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// These overrides only record IsFocused. IsAncestorOfFocus falls back to that flag when
        /// the focused element is none of the combo's parts.
        /// </summary>
        protected override void FlexToolBarBaseButton_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }

        protected override void FlexToolBarBaseButton_LostFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = false;
        }

        protected void ListBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RaiseGotFocus();
        }

        /// <summary>
        /// When focus leaves the list, the list closes only if focus has also left the combo. A
        /// move between the list and the text area keeps it open.
        /// </summary>
        protected void ListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            RaiseLostFocus();
            if (IsAncestorOfFocus)
            {
                return;
            }
            HideDropDown();
            if (AlignVertical)
            {
                m_ComboBoxTextBox.Collapse();
            }
        }

        /// <summary>
        /// Runs when the list box leaves the visual tree, which happens when HideDropDown
        /// disconnects it. It clears the docking manager's active list, resets the list animation,
        /// collapses the vertical flyout, repaints the text area and arrow, and raises
        /// DROPDOWN_CLOSED. Every view sharing this list box receives the event.
        /// </summary>
        protected void ListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            TallaTorDockingManager.ActiveListBox = null;
            ListBox.AnimationStep = 0;
            if (AlignVertical && m_ComboBoxTextBox.Parent != null)
            {
                m_ComboBoxTextBox.Collapse();
            }
            m_ComboBoxTextBox.Refresh();
            m_ComboBoxTextBox.DropDown.Refresh();
            AnimateHitItem();
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROPDOWN_CLOSED, e);
        }

        /// <summary>
        /// Toggles the list, which counts as open while it has a parent. SearchText is cleared
        /// first, so a click always shows the full item list. In vertical docking the flyout is
        /// expanded before the list opens and collapsed after it closes.
        /// </summary>
        protected void ComboBoxTextBox_Click(object sender, EventArgs e)
        {
            SearchText = null;
            if (ListBox.Parent == null )
            {
                if (AlignVertical && m_ComboBoxTextBox.Parent == null)
                {
                    m_ComboBoxTextBox.Expand();
                }
                ShowDropDown();
            }
            else
            {
                HideDropDown();
                if (AlignVertical && m_ComboBoxTextBox.Parent != null)
                {
                    m_ComboBoxTextBox.Collapse();
                }
            }
        }

        /// <summary>
        /// Closes the list by detaching it from its parent, but only when this combo opened it, so
        /// a copy cannot close a list that another view is showing.
        /// </summary>
        private void HideDropDown()
        {
            if (ListBox.Parent != null && IsMyself(ListBox.AssociatedElement))
            {
                TallaTorUtil.DisConnectFromParent(ListBox);
            }
        }

        /// <summary>
        /// Opens the list under the text area, or moves it there if it is already open. It raises
        /// DROPDOWN_OPENING, builds a new collection from the rows whose text starts with
        /// SearchText ignoring case (all rows when SearchText is null or empty), resets row flags,
        /// binds the list and places it. Example: with rows "Arial", "arch" and "Times" and
        /// SearchText "ar", the list shows "Arial" and "arch".
        /// </summary>
        private void ShowDropDown()
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROPDOWN_OPENING, new EventArgs());
            IEnumerable<FlexListItem> list = null;
            if (SearchText == null || SearchText.Length == 0)
            {
                list = Items;
            }
            else
            {
                // IndexOf(...) == 0 is a prefix test. Rows with null Text never match while a
                // filter is active.
                list = Items.Where(foundItem => foundItem.Text != null && foundItem.Text.IndexOf(SearchText, 0, StringComparison.OrdinalIgnoreCase) == 0);
            }
            // The list is bound to this new collection, not to Items, so filtering never changes
            // the stored rows.
            FlexCollection<FlexListItem> filterItems = new FlexCollection<FlexListItem>(list);

            // HideDropDown, IsAncestorOfFocus and IsChild later use IsMyself to test the owner
            // recorded here.
            ListBox.AssociatedElement = this;
            // Layout stays suspended while the offsets, flags, source and selection change, and is
            // resumed once afterwards.
            ListBox.SuspendLayout();
            ListBox.HorizontalOffset = 0;
            ListBox.VerticalOffset = 0;
            // Hit is cleared on every row shown, and Selected and Checked on every row except the
            // current selection, so stale marks from an earlier opening or from another view do
            // not remain.
            foreach (FlexListItem item in filterItems)
            {
                item.Hit = false;
                if(item != SelectedItem)
                {
                    item.Selected = false;
                    item.Checked = false;
                }
            }
            ListBox.ItemsSource = filterItems;
            ListBox.SelectedItem = SelectedItem;
            ListBox.ResumeLayout(true);
            {
                Rect rt = CalculateListBoxBounds();
                // A closed list is added to the MDI parent at its final bounds. An open list, for
                // example one refiltered while typing, is animated from its current bounds to the
                // new ones.
                if (ListBox.Parent == null)
                {
                    TallaTorDockingManager.MDIParent.AddChild(ListBox);
                    ListBox.SetBounds(rt);
                }
                else
                {
                    ListBox.SourceBoundsAtMDIFrame = ListBox.Bounds;
                    ListBox.TargetBoundsAtMDIFrame = rt;
                    ListBox.StartMovingAnimationTimer();
                }
                TallaTorDockingManager.ActiveListBox = ListBox;
                if(SelectedItem != null)
                {
                    ListBox.EnsureVisible(SelectedItem);
                }
                ListBox.Refresh();
                TallaTorUtil.BringToFront(ListBox);
            }
        }

        #region Dependency Properties

        /// <summary>
        /// Default 150. A copy that is not a preview reads the original's value instead, through
        /// the DropDownHeight getter.
        /// </summary>
        public static readonly DependencyProperty DropDownHeightProperty;

        protected static readonly DependencyProperty ShowImageProperty;
        protected static readonly DependencyProperty ComboBoxLengthProperty;

        /// <summary>
        /// Items is read-only to callers; only code holding this key, such as Initialize, can
        /// replace the collection.
        /// </summary>
        protected static readonly DependencyPropertyKey ItemsPropertyKey;
        protected static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Registers the properties once for the type. The ComboBoxLength default reads the theme
        /// width when the type is first used, so a later theme change reaches existing combos only
        /// through Resource_ThemeChanged.
        /// </summary>
        static FlexToolBarComboBox()
        {
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly("Items",
                typeof(FlexCollection<FlexListItem>), typeof(FlexToolBarComboBox),
                new PropertyMetadata(new FlexCollection<FlexListItem>()));
            ItemsProperty = ItemsPropertyKey.DependencyProperty;

            DropDownHeightProperty = DependencyProperty.Register(
                "DropDownHeight",
                typeof(double),
                typeof(FlexToolBarComboBox),
                new PropertyMetadata(150.0, new PropertyChangedCallback(DropDownHeightChangedCallback)));

            ShowImageProperty = DependencyProperty.Register(
                "ShowImage",
                typeof(bool),
                typeof(FlexToolBarComboBox),
                new PropertyMetadata(true, new PropertyChangedCallback(ShowImageChangedCallback)));

            ComboBoxLengthProperty = DependencyProperty.Register(
                "ComboBoxLength",
                typeof(double),
                typeof(FlexToolBarComboBox),
                new PropertyMetadata(SystemManager.FlexParameters.ComboBoxSize.Width, new PropertyChangedCallback(ComboBoxLengthChangedCallback)));
        }

        #region Events
        protected void FlexToolBarComboBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each size change applies the VisibleArea clip again.
            UpdateClipRegion();
        }

        protected void FlexToolBarComboBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the text area's enabled state in step with the combo's and redraws the border.
            m_ComboBoxTextBox.IsEnabled = IsEnabled;
            UpdateBorder();
        }

        /// <summary>
        /// When the text loses focus, the combo repaints, and the list closes only when focus has
        /// left the text area, the list and the combo alike.
        /// </summary>
        protected void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            RaiseLostFocus();
            UpdateBorder();
            Refresh();
            if (IsAncestorOfFocus)
            {
                return;
            }
            HideDropDown();
        }

        protected void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RaiseGotFocus();
            UpdateBorder();
            Refresh();
        }

        /// <summary>
        /// True when element lies inside the combo or its text area, or inside the list box when
        /// this combo opened it. A list opened by another view that shares it does not count.
        /// </summary>
        internal bool IsAncestorOfElement(UIElement element)
        {
            if (IsMyself(ListBox.AssociatedElement) && ListBox.IsAncestorOf(element))
            {
                return true;
            }
            if (m_ComboBoxTextBox.IsAncestorOf(element) || IsAncestorOf(element))
            {
                return true;
            }
            return false;
        }

        internal bool IsAncestorOfFocus
        {
            get
            {
                // The reported focus is checked against the same three parts as
                // IsAncestorOfElement. A null focus, or one that is not a DependencyObject, falls
                // back to the IsFocused flag.
                IInputElement focus = TallaTorUtil.GetFocusedElement(this);
                if (focus is DependencyObject)
                {
                    DependencyObject d = focus as DependencyObject;
                    if (IsMyself(ListBox.AssociatedElement) && ListBox.IsAncestorOf(d))
                    {
                        return true;
                    }
                    if (m_ComboBoxTextBox.IsAncestorOf(d) || IsAncestorOf(d))
                    {
                        return true;
                    }
                }
                return IsFocused;
            }
        }
        #endregion

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double DropDownHeight
        {
            get
            {
                if (OriginalButton != null && !IsPreview)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    return flCombo.DropDownHeight;
                }
                return (double)GetValue(DropDownHeightProperty);
            }
            set
            {
                SetValue(DropDownHeightProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the children when the parent toolbar changes its dock side. On left or right,
        /// the text area leaves, the arrow button is added and the combo takes its vertical size
        /// from MeasureSize; on any other side the reverse happens. An empty measured size, which
        /// MeasureSize returns while Width or Height is NaN, leaves everything unchanged.
        /// </summary>
        protected override void ParenToolBar_DockStyleChanged(object sender, DockStyleChangedEventArgs e)
        {
            base.ParenToolBar_DockStyleChanged(sender, e);
            bool bChanged = false;
            Size size = MeasureSize(false, e.NewDockStyle);
            if(size.IsEmpty)
            {
                return;
            }
            if (e.NewDockStyle == FLEX_DOCKING_ALIGN.LEFT || e.NewDockStyle == FLEX_DOCKING_ALIGN.RIGHT)
            {
                if (m_ComboBoxTextBox.Parent != null)
                {
                    Children.Remove(m_ComboBoxTextBox);
                    // The size changes only when the text area actually moves, so repeated events
                    // for the same side do not resize or refresh the combo.
                    Width = size.Width;
                    Height = size.Height;
                    bChanged = true;
                }
                if (m_DropDown.Parent == null)
                {
                    Children.Add(m_DropDown);
                }
                // With ClipToBounds off, the arrow can draw beyond its own layout slot.
                m_DropDown.ClipToBounds = false;
            }
            else
            {
                if(m_ComboBoxTextBox.Parent == null)
                {
                    Children.Add(m_ComboBoxTextBox);
                    Width = size.Width;
                    Height = size.Height;
                    bChanged = true;
                }
                if (m_DropDown.Parent != null)
                {
                    Children.Remove(m_DropDown);
                }
            }
            if (bChanged)
            {
                Refresh();
            }
        }

        #region Events
        /// <summary>
        /// Handles typing. It acts only while the inner text box has focus, so text written by
        /// UpdateTextBox or by the setter does not reopen the list. When the text no longer matches
        /// the selected row, or nothing is selected, it filters the list by the typed prefix and
        /// highlights a row. TEXT_CHANGED is raised in every case.
        /// </summary>
        public virtual void OnTextChanged(TextChangedEventArgs e)
        {
            if (!m_ComboBoxTextBox.TextBox.IsFocused)
            {
                return;
            }
            string csText = m_ComboBoxTextBox.Text;
            bool bChanged = false;
            if (SelectedItem == null)
            {
                bChanged = true;
            }
            else
            {
                if (SelectedItem != null)
                {
                    if (SelectedItem.Text != csText)
                    {
                        bChanged = true;
                    }
                }
            }
            if (bChanged)
            {
                SearchText = csText;
                // ShowDropDown also runs when the list is already open; it then refilters the list
                // and animates it to its new bounds.
                ShowDropDown();
                // The highlighted row is, in order of preference, the row already hit, the
                // selected row, or the first filtered row. Example: typing "ti" with nothing
                // selected hits "Times" when it is the first match.
                if(ListBox.HitItem != null)
                {
                    ListBox.EnsureVisible(ListBox.HitItem);
                }
                else if(ListBox.SelectedItem != null)
                {
                    ListBox.HitItem = ListBox.SelectedItem;
                    ListBox.EnsureVisible(ListBox.SelectedItem);
                }
                else if(ListBox.Items.Count() > 0)
                {
                    ListBox.HitItem = ListBox.Items[0];
                    ListBox.EnsureVisible(ListBox.HitItem);
                }
                // The caret is saved and restored around Keyboard.Focus, so typing continues from
                // the same position after the list opens.
                int nIndex = m_ComboBoxTextBox.TextBox.CaretIndex;
                Keyboard.Focus(m_ComboBoxTextBox.TextBox);
                m_ComboBoxTextBox.TextBox.CaretIndex = nIndex;
            }
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.TEXT_CHANGED, e);
        }

        public virtual void OnSelectionChanged(RoutedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.SELECTION_CHANGED, e);
        }

        public virtual void OnTextInput(TextCompositionEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.TEXT_INPUT, e);
        }

        public virtual void OnDragEnter(DragEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DRAG_ENTER, e);
        }

        public virtual void OnDragLeave(DragEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DRAG_LEAVE, e);
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DRAG_OVER, e);
        }

        public virtual void OnDrop(DragEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.DROP, e);
        }

        public virtual void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GIVEFEEDBACK, e);
        }

        public virtual void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

        /// <summary>
        /// While the list is open, Up, Down and Return go to the list box's own key handling.
        /// Otherwise, and for all other keys, ProcessKeyDown changes the selection directly.
        /// KEY_DOWN is raised on both paths.
        /// </summary>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
            if (ListBox != null && ListBox.Parent != null)
            {
                if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Return)
                {
                    ListBox.ProcessKeyDown(e);
                    TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
                    return;
                }
            }
            ProcessKeyDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
        }

        public virtual void OnKeyUp(KeyEventArgs e)
        {
            // HitReturn fires when Return is released, not when it is pressed, and the key also
            // reaches the KEY_UP command.
            if (e.Key == Key.Return)
            {
                if (HitReturn != null)
                {
                    EventArgs ee = new EventArgs();
                    HitReturn(this, ee);
                }
            }
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);
        }

        public virtual void OnLostFocus(RoutedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e);
        }

        public virtual void OnGotFocus(RoutedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e);
        }

        public virtual void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }
        #endregion

        #region Methods
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ClipToBounds = false;
            this.m_ComboBoxTextBox.ClipToBounds = false;
            // These values style the 2-pixel rounded border that UpdateBorder later adds or
            // removes. UpdateTextBox then starts the text area with the current selection's text
            // and image.
            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness(2);
            m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
            UpdateTextBox();
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
        }

        /// <summary>
        /// Up moves the selection back, while Down and Tab move it forward. Return and Escape are
        /// only marked handled. Any other key returns without setting Handled, so it still reaches
        /// the text box.
        /// </summary>
        internal void ProcessKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    MoveSelectedUp();
                    break;
                case Key.Tab:
                case Key.Down:
                    MoveSelectedDown();
                    break;
                case Key.Return:
                case Key.Escape:
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Steps the selection back with wraparound. It goes through the SelectedIndex setter, so
        /// the text, the events and the copies all update. Example: with 4 rows, index 2 becomes 1,
        /// and index 0 or -1 becomes 3. An empty list does nothing.
        /// </summary>
        protected void MoveSelectedUp()
        {
            int nCount = Items.Count();
            if (nCount == 0)
            {
                return;
            }
            int nIndex = SelectedIndex;
            if (nIndex == -1)
            {
                SelectedIndex = nCount - 1;
            }
            else if (nIndex > 0)
            {
                // The step repeats while the index reached gives no SelectedItem.
                do
                {
                    SelectedIndex -= 1;
                }
                while (SelectedItem == null);
            }
            else 
            {
                SelectedIndex = nCount - 1;
                while (SelectedItem == null)
                {
                    SelectedIndex -= 1;
                }
            }
            ListBox.EnsureVisible(SelectedItem);
        }

        /// <summary>
        /// The forward counterpart: no selection, or the last row, wraps to row 0, and any other
        /// index grows by one. Example: with 4 rows, index 3 or -1 becomes 0, and index 1 becomes
        /// 2. The list then scrolls to the new row.
        /// </summary>
        protected void MoveSelectedDown()
        {
            int nCount = Items.Count();
            if (nCount == 0)
            {
                return;
            }
            int nIndex = SelectedIndex;
            if (nIndex == -1)
            {
                SelectedIndex = 0;
                while (SelectedItem == null)
                {
                    SelectedIndex += 1;
                }
            }
            else if (nIndex == nCount - 1)
            {
                SelectedIndex = 0;
                while (SelectedItem == null)
                {
                    SelectedIndex += 1;
                }
            }
            else
            {
                do
                {
                    SelectedIndex += 1;
                }
                while (SelectedItem == null);
            }
            ListBox.EnsureVisible(SelectedItem);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The redraw comes after the base handler on press and before it on release.
            base.OnMouseLeftButtonDown(e);
            Refresh();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Refresh();
            base.OnMouseLeftButtonUp(e);
        }

        public virtual void OnMouseWheelOnTextEditor(MouseWheelEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }
        public virtual void OnMouseDownOnTextEditor(MouseButtonEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

        public virtual void OnMouseUpOnTextEditor(MouseButtonEventArgs e)
        {
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }

        /// <summary>
        /// An entry counts only inside VisibleArea when one is set. Inside a FlexMenu it closes the
        /// menu's open submenu. Elsewhere it may start the hover timer that expands the vertical
        /// flyout, and in a drop-down menu the delay timer that closes a sibling submenu.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            Rect rtVisible = VisibleArea;
            if (!rtVisible.IsEmpty)
            {
                if (!VisibleArea.Contains(e.GetPosition(this)))
                {
                    return;
                }
            }
            Hit = true;
            if (Parent is FlexMenu)
            {
                FlexMenu menu = Parent as FlexMenu;
                if (menu.VisibleSubMenu != null)
                {
                    menu.VisibleSubMenu.Close(false);
                }
            }
            else
            {
                // The hover timer starts only for vertical docking with the button released and
                // the text area hidden, so dragging across the bar does not expand the flyout.
                if (AlignVertical && e.LeftButton == MouseButtonState.Released && m_ComboBoxTextBox.Parent == null)
                {
                    CreateMouseHoverTimer(m_nHoverTimerInterval);
                }
                if (IsDropDownItem)
                {
                    CreateShowDelayTimer();
                }
            }
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // In vertical docking, leaving starts the hover timer again so MouseHover can collapse
            // the flyout once the pointer settles outside. The submenu delay timer is cancelled.
            Hit = false;
            if (AlignVertical)
            {
                CreateMouseHoverTimer(m_nHoverTimerInterval);
            }
            if (IsDropDownItem)
            {
                DestroyShowDelayTimer();
            }
            base.OnMouseLeave(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

        /// <summary>
        /// Paints a rounded background inset by 2 pixels, or by 4 while pressed or while the text
        /// has focus, then draws the icon in toolbar or menu style. Sizes under 4 are skipped
        /// because Width - 4 would be negative, which a Rect rejects. Example: a 100 by 30 combo
        /// gets a 96 by 26 rectangle at (2,2), or 92 by 22 at (4,4) while pressed.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Width == 0.0 || Height == 0.0)
            {
                return;
            }
            // Outside design mode nothing is drawn until the combo has a parent.
            if (!DesignMode && Parent == null)
            {
                return;
            }
            if (Width < 4.0 || Height < 4.0)
            {
                return;
            }
            Rect rectangle = new Rect(2, 2, Width - 4, Height - 4);
            if (LeftDown || m_ComboBoxTextBox.IsFocused)
            {
                rectangle.Inflate(-2, -2);
            }
            GeometryGroup group = new GeometryGroup();
            RectangleGeometry rect = new RectangleGeometry(rectangle, 5, 5);
            group.Children.Add(rect);
            drawingContext.DrawGeometry(Background, null, group);
            if (IsDropDownItem)
            {
                DrawDropDownMenuItem(drawingContext);
            }
            else
            {
                DrawIcon(drawingContext);
            }
        }

        /// <summary>
        /// True only outside design mode, when the parent toolbar is docked left or right. This
        /// switches the layout to the arrow button plus flyout.
        /// </summary>
        internal bool AlignVertical
        {
            get
            {
                if(DesignMode)
                {
                    return false;
                }
                switch (FlexDock)
                {
                    case FLEX_DOCKING_ALIGN.LEFT:
                    case FLEX_DOCKING_ALIGN.RIGHT:
                        return true;
                    default:
                        return false;
                }
            }
        }

        protected FLEX_DOCKING_ALIGN FlexDock
        {
            // Gives UNDEFINED when the parent is not a FlexToolBar, which makes AlignVertical
            // false.
            get
            {
                FLEX_DOCKING_ALIGN align = FLEX_DOCKING_ALIGN.UNDEFINED;
                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar tb = this.Parent as FlexToolBar;
                    align = tb.FlexDock;
                }
                return align;
            }
        }

        /// <summary>
        /// Menu-style drawing: a red check mark in the first column when the item is checkable and
        /// checked, then the icon, each centered in a square whose width is the menu's IconSize. A
        /// press shrinks each by 20 percent per side. Example: with IconSize 16 and a 16-pixel
        /// column, the mark runs from (4,8) to (8,12) to (12,3.2) within its square.
        /// </summary>
        protected void DrawDropDownMenuItem(DrawingContext drawingContext)
        {
            if (!(Parent is FlexDropDownMenu))
            {
                return;
            }
            FlexDropDownMenu dropdownMenu = Parent as FlexDropDownMenu;
            double dCheckAreaWidth = dropdownMenu.IconSize;
            double dXStep = 0;
            double dXStepIcon = (dCheckAreaWidth - IconSize) / 2;
            double dYStepIcon = (Height - IconSize) / 2;
            if (IsCheckable)
            {
                if (Checked)
                {
                    Rect rectangle = new Rect(dXStep + dXStepIcon, dYStepIcon, IconSize, IconSize);
                    Pen pn = new Pen(new SolidColorBrush(Color.FromRgb(255, 0, 0)), 2);
                    if (LeftDown || m_ComboBoxTextBox.IsFocused)
                    {
                        double dXInflate = rectangle.Width * 0.2;
                        double dYInflate = rectangle.Height * 0.2;
                        rectangle.Inflate(-dXInflate, -dYInflate);
                    }
                    Point pt1 = new Point(rectangle.Left + rectangle.Width / 4, rectangle.Top + rectangle.Height / 2);
                    Point pt2 = new Point(rectangle.Left + rectangle.Width / 2, rectangle.Bottom - rectangle.Height / 4);
                    Point pt3 = new Point(rectangle.Right - rectangle.Width / 4, rectangle.Top + rectangle.Height / 5);
                    drawingContext.DrawLine(pn, pt1, pt2);
                    drawingContext.DrawLine(pn, pt2, pt3);
                }
                // The icon moves right by one column whenever the item is checkable, checked or
                // not, so icons line up across rows.
                dXStep += dCheckAreaWidth;
            }
            if (HasIcon && Icon != null)
            {
                Rect rectangle = new Rect(dXStep + dXStepIcon, dYStepIcon, IconSize, IconSize);
                if (LeftDown || m_ComboBoxTextBox.IsFocused)
                {
                    double dXInflate = rectangle.Width * 0.2;
                    double dYInflate = rectangle.Height * 0.2;
                    rectangle.Inflate(-dXInflate, -dYInflate);
                }
                if (!IsEnabled)
                {
                    // A disabled icon is drawn at half opacity, and the opacity is popped right
                    // after the draw.
                    drawingContext.PushOpacity(0.5);
                }
                drawingContext.DrawImage(Icon, rectangle);
                if (!IsEnabled)
                {
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Draws the toolbar-style icon in the rectangle from IconArea, where an empty rectangle
        /// means no icon. A press or text focus shrinks it by 20 percent of its size on each side,
        /// so 16 pixels become 9.6.
        /// </summary>
        protected void DrawIcon(DrawingContext drawingContext)
        {
            Rect rcIcon = IconArea();
            if (rcIcon.IsEmpty)
            {
                return;
            }
            if (LeftDown || m_ComboBoxTextBox.IsFocused)
            {
                double dxInflate = rcIcon.Width * 0.2;
                double dyInflate = rcIcon.Height * 0.2;
                rcIcon.Inflate(-dxInflate, -dyInflate);
            }
            if (!IsEnabled)
            {
                drawingContext.PushOpacity(0.5);
            }
            drawingContext.DrawImage(Icon, rcIcon);
            if (!IsEnabled)
            {
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Places the icon for toolbar layouts. When vertical, the icon and the arrow button are
        /// centered as a pair with a 5-pixel gap, and ArrangeOverride uses the matching offset.
        /// Example: width 60 with a 16-pixel arrow and icon puts the icon at x 11.5 and the arrow
        /// at 32.5, leaving 11.5 on each side. When horizontal, only ImageAndText gets an icon;
        /// other styles give Rect.Empty.
        /// </summary>
        internal virtual Rect IconArea()
        {
            if (Icon == null)
            {
                return Rect.Empty;
            }
            Rect rcIcon = Rect.Empty;
            if (AlignVertical)
            {
                double dYStep = (Height - IconSize) / 2;
                double dXStep = (Width - m_DropDown.Width - IconSize - 5) / 2;
                rcIcon = new Rect(dXStep, dYStep, IconSize, IconSize);
                return rcIcon;
            }
            // Left text alignment pins the group 5 pixels from the left edge; otherwise the text
            // and icon are centered together.
            bool bLeftSide = HorizontalTextAlignment == HorizontalAlignment.Left;
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.ImageAboveText:
                            {
                                double dXStepIcon = (Width - IconSize) / 2;
                                // For ImageAboveText the icon sits at the top of a block made of
                                // icon, 5-pixel gap and text, centered vertically. TextAboveImage
                                // moves it below the text by the gap plus the text height.
                                double dYStepIcon = (Height - 5 - IconSize - m_ComboBoxTextBox.Height) / 2;
                                rcIcon = new Rect(dXStepIcon, dYStepIcon, IconSize, IconSize);
                            }
                            break;
                        case TextImageRelation.TextAboveImage:
                            {
                                double dXStepIcon = (Width - IconSize) / 2;
                                double dYStepIcon = (Height - 5 - IconSize - m_ComboBoxTextBox.Height) / 2;
                                rcIcon = new Rect(dXStepIcon, dYStepIcon + 5 + m_ComboBoxTextBox.Height, IconSize, IconSize);
                            }
                            break;
                        case TextImageRelation.TextBeforeImage:
                            {
                                // TextBeforeImage puts the icon after the text area and a 5-pixel
                                // gap. Example: left aligned with a 120-pixel text area, the icon
                                // sits at x 130.
                                double dXStepIcon = bLeftSide ? 5 : (Width - (ComboBoxLength + IconSize + 5)) / 2;
                                double dYStepIcon = (Height - IconSize) / 2;
                                rcIcon = new Rect(dXStepIcon + 5 + m_ComboBoxTextBox.Width, dYStepIcon, IconSize, IconSize);
                            }
                            break;
                        default:
                            {
                                // Any other relation, ImageBeforeText included, puts the icon
                                // first, and ArrangeOverride places the text area after it.
                                double dXStepIcon = bLeftSide ? 5 : (Width - (ComboBoxLength + IconSize + 5)) / 2;
                                double dYStepIcon = (Height - IconSize) / 2;
                                rcIcon = new Rect(dXStepIcon, dYStepIcon, IconSize, IconSize);
                            }
                            break;
                    }
                    break;
            }
            return rcIcon;
        }

        internal bool IsDropDownItem
        {
            get
            {
                if (Parent != null && Parent is FlexDropDownMenu)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Places the text in a drop-down menu. It starts after one menu icon column for a
        /// checkable item and one for an icon, or a single column when neither applies, plus 3
        /// pixels, and is centered vertically. Example: menu IconSize 24, checkable and with an
        /// icon, gives x = 51.
        /// </summary>
        protected Size ArrangeBaseTextBoxAsDropDownItem(Size finalSize)
        {
            FlexDropDownMenu dropdownMenu = Parent as FlexDropDownMenu;
            double dCheckAreaWidth = dropdownMenu.IconSize;
            double dXStep = 0;
            {
                if (IsCheckable)
                {
                    dXStep += dCheckAreaWidth;
                }
                if (HasIcon)
                {
                    dXStep += dCheckAreaWidth;
                }
                if (!HasIcon && !IsCheckable)
                {
                    dXStep += dCheckAreaWidth;
                }
                dXStep += 3;
            }
            m_ComboBoxTextBox.Arrange(new Rect(dXStep, (Height - m_ComboBoxTextBox.Height) / 2, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
            ReorderZIndex();
            return finalSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranges the border, the arrow button and the text area. The border gets GetBorder's
            // rectangle, the arrow sits to the right of the icon in vertical docking, and the text
            // area follows Appearence and Relation. ReorderZIndex runs on each path so the border
            // stays under the other children.
            TallaTorUtil.SetPassInitialMeasure(this, true);
            if (m_Border.Parent != null)
            {
                Rect rt = GetBorder();
                if (!rt.IsEmpty)
                {
                    m_Border.Arrange(rt);
                }
            }
            if (m_DropDown.Parent != null && AlignVertical)
            {
                double dXStep = 0;
                double dYStep = (Height - m_DropDown.Height) / 2;
                if (Icon == null)
                {
                    dXStep = (Width - m_DropDown.Width) / 2;
                }
                else
                {
                    // Shifts the arrow right by half of the icon plus the 5-pixel gap, so the icon
                    // and the arrow are centered together.
                    dXStep = (Width - m_DropDown.Width + IconSize + 5) / 2; 
                }
                
                m_DropDown.Arrange(new Rect(dXStep, dYStep, m_DropDown.Width, m_DropDown.Height));
            }
            if (m_ComboBoxTextBox.Parent == this)
            {
                if (IsDropDownItem)
                {
                    return ArrangeBaseTextBoxAsDropDownItem(finalSize);
                }
                double dIcon = 0;
                double dIconSize = 0;
                if (Icon != null)
                {
                    dIcon = IconSize;
                    dIconSize = IconSize;
                }
                bool bLeftSide = HorizontalTextAlignment == HorizontalAlignment.Left;
                double dHeight = m_ComboBoxTextBox.Height;
                switch (Appearence)
                {
                    case ToolBarItemDisplayStyle.ImageAndText:
                        switch (Relation)
                        {
                            case TextImageRelation.ImageAboveText:
                                // Stacked layouts arrange the text area only when there is an
                                // icon. For a combo without an icon, Appearence already reports
                                // Text unless the combo has an OriginalButton.
                                if (Icon != null)
                                {
                                    double dXStep = (Width - m_ComboBoxTextBox.Width) / 2;
                                    // ImageAboveText centers a block of icon, 3-pixel gap and text
                                    // vertically, and puts the text dIconSize below the block's
                                    // top.
                                    double dYStep = (Height - 3 - dIconSize - dHeight) / 2;
                                    m_ComboBoxTextBox.Arrange(new Rect(dXStep, dYStep + dIconSize, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
                                }
                                break;
                            case TextImageRelation.TextAboveImage:
                                if (Icon != null)
                                {
                                    double dXStep = (Width - m_ComboBoxTextBox.Width) / 2;
                                    double dYStep = (Height - 3 - dIconSize - dHeight) / 2;
                                    m_ComboBoxTextBox.Arrange(new Rect(dXStep, dYStep, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
                                }
                                break;
                            case TextImageRelation.TextBeforeImage:
                                {
                                    double dXStep = bLeftSide ? 5 : (Width - (m_ComboBoxTextBox.Width + dIcon + 3)) / 2;
                                    double dYStep = (Height - dHeight) / 2;
                                    m_ComboBoxTextBox.Arrange(new Rect(dXStep, dYStep, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
                                }
                                break;
                            default:
                                {
                                    double dYStep = (Height - dHeight) / 2;
                                    if (Icon != null)
                                    {
                                        double dXStep = bLeftSide ? 5 : (Width - (m_ComboBoxTextBox.Width + dIcon + 3)) / 2;
                                        // In the image-first layout the text starts after the icon
                                        // plus 3 pixels. Example: left aligned with a 16-pixel
                                        // icon, the text sits at x 24.
                                        m_ComboBoxTextBox.Arrange(new Rect(dXStep + 3 + dIcon, dYStep, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
                                    }
                                }
                                break;
                        }
                        break;
                    default:
                        {
                            // In the text-only style the text area sits 5 pixels from the left, or
                            // is centered horizontally, and is always centered vertically.
                            double dXStep = bLeftSide ? 5 : (Width - m_ComboBoxTextBox.Width) / 2;
                            double dYStep = (Height - m_ComboBoxTextBox.Height) / 2;
                            m_ComboBoxTextBox.Arrange(new Rect(dXStep, dYStep, m_ComboBoxTextBox.Width, m_ComboBoxTextBox.Height));
                        }
                        break;
                }
            }
            ReorderZIndex();
            return finalSize;
        }

        /// <summary>
        /// Size as a drop-down menu item: text length plus icon plus 15 wide, and the taller of
        /// text and icon plus 10 high, both rounded up. Example: length 120, text height 22 and
        /// icon 16 give 151 by 32.
        /// </summary>
        private Size MeasureSizeAsDropDownItem()
        {
            double dTextWidth = ComboBoxLength;
            double dTextHeight = m_ComboBoxTextBox.Height;
            double dIconWidth = 0;
            double dIconHeight = 0;
            if (Icon != null)
            {
                dIconWidth = IconSize;
                dIconHeight = IconSize; 
            }
            double dWidth = dTextWidth + dIconWidth + 15;
            double dHeight = Math.Max(dTextHeight, dIconHeight) + 10;
            return new Size(Math.Ceiling(dWidth), Math.Ceiling(dHeight));
        }

        /// <summary>
        /// Size the combo wants for one placement; a NaN Width or Height yields Size.Empty.
        /// Vertical docking ignores ComboBoxLength and uses the arrow thickness and theme height
        /// plus padding. Horizontal docking combines text and icon by relation, with 10 pixels of
        /// padding on an axis, or 15 where text and icon lie side by side along that axis.
        /// </summary>
        public override Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return Size.Empty;
            }
            if (bDropDown)
            {
                return MeasureSizeAsDropDownItem();
            }
            bool bLoaded = DesignMode;
            // Design mode never uses vertical docking, which matches AlignVertical.
            bool bVertical = !bLoaded && (nDock == FLEX_DOCKING_ALIGN.LEFT || nDock == FLEX_DOCKING_ALIGN.RIGHT);
            if (bVertical)
            {
                if (Icon == null)
                {
                    return new Size(SystemManager.FlexParameters.ComboBoxDropDownButtonThickness + 10, SystemManager.FlexParameters.ComboBoxSize.Height + 10);
                }
                // Example: icon 16, arrow thickness 16 and theme height 22 give 47 by 53.
                return new Size(IconSize + SystemManager.FlexParameters.ComboBoxDropDownButtonThickness + 15, IconSize + SystemManager.FlexParameters.ComboBoxSize.Height + 15);                
            }
            double dIconWidth = 0;
            double dIconHeight = 0;
            if (Icon != null)
            {
                dIconWidth = IconSize;
                dIconHeight = IconSize;
            }
            double dTextWidth = ComboBoxLength;
            double dTextHeight = m_ComboBoxTextBox.Height;
            double dWidth = 0;
            double dHeight = 0;
            switch (Appearence)
            {
                case ToolBarItemDisplayStyle.ImageAndText:
                    switch (Relation)
                    {
                        case TextImageRelation.Overlay:
                            // Overlay puts text and icon in the same place, so each axis takes the
                            // larger of the two.
                            dWidth = Math.Max(dTextWidth, dIconWidth) + 10;
                            dHeight = Math.Max(dTextHeight, dIconHeight) + 10;
                            break;
                        case TextImageRelation.ImageAboveText:
                        case TextImageRelation.TextAboveImage:
                            dWidth = Math.Max(dTextWidth, dIconWidth) + 10;
                            dHeight = dTextHeight + dIconHeight + 15;
                            break;
                        case TextImageRelation.ImageBeforeText:
                        case TextImageRelation.TextBeforeImage:
                            dWidth = dTextWidth + dIconWidth + 15;
                            dHeight = Math.Max(dTextHeight, dIconHeight) + 10;
                            break;
                        // Any other relation leaves the size at 0 by 0.
                        default:
                            break;
                    }
                    break;
                default:
                    dWidth = dTextWidth + 10;
                    dHeight = dTextHeight + 10;
                    break;
            }
            return new Size(Math.Ceiling(dWidth), Math.Ceiling(dHeight));
        }

        /// <summary>
        /// Sets explicit child sizes before the base measure: the border to GetBorder's rectangle,
        /// the arrow to the theme thickness and height when vertical, and the text area's width to
        /// ComboBoxLength when horizontal. The text area's height is read first and written back,
        /// so only its width changes.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Rect rt = GetBorder();
            if (!rt.IsEmpty)
            {
                m_Border.InvalidateMeasure();
                m_Border.Width = rt.Width;
                m_Border.Height = rt.Height;
                m_Border.Margin = new Thickness(0, 0, 0, 0);
            }
            if (m_DropDown.Parent == this)
            {
                if (AlignVertical)
                {
                    m_DropDown.InvalidateMeasure();
                    m_DropDown.Width = SystemManager.FlexParameters.ComboBoxDropDownButtonThickness;
                    m_DropDown.Height = SystemManager.FlexParameters.ComboBoxSize.Height;
                    m_DropDown.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            if (m_ComboBoxTextBox.Parent == this)
            {
                if (!AlignVertical)
                {
                    double dHeight = m_ComboBoxTextBox.Height;
                    m_ComboBoxTextBox.InvalidateMeasure();
                    m_ComboBoxTextBox.Width = ComboBoxLength;
                    m_ComboBoxTextBox.Height = dHeight;
                    m_ComboBoxTextBox.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Works out the border rectangle. When hovered it uses the full bounds, shrunk 3 pixels
        /// per side while pressed. When not hovered but checked it shrinks 3 pixels across the dock
        /// axis (top and bottom when horizontal, left and right when vertical), plus 3 more if
        /// pressed. Example: a checked 100 by 30 horizontal combo gets (0,3) sized 100 by 24.
        /// </summary>
        private Rect GetBorder()
        {
            bool bVertical = AlignVertical;
            Thickness adj = new Thickness(bVertical ? 3 : 0, bVertical ? 0 : 3, bVertical ? 3 : 0, bVertical ? 0 : 3);
            Rect rect = new Rect(0, 0, Width, Height);
            if (Hit)
            {
                if (LeftDown)
                {
                    rect.Inflate(-3, -3);
                }
            }
            else
            {
                if (Checked)
                {
                    rect.Inflate(-adj.Left, -adj.Top);
                    if (LeftDown)
                    {
                        rect.Inflate(-3, -3);
                    }
                }
            }
            return rect;
        }

        private void ReorderZIndex()
        {
            // Two passes give the border ZIndex 0 and then number the other children from 1 in
            // collection order, so the border draws behind the text area and the arrow.
            int nZIndex = 0;
            int nCount = Children.Count;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = Children[nIndex];
                if (element == null)
                {
                    continue;
                }
                if (element == m_Border)
                {
                    Panel.SetZIndex(element, nZIndex);
                    nZIndex += 1;
                }
            }
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                UIElement element = Children[nIndex];
                if (element == null)
                {
                    continue;
                }
                if (element != m_Border)
                {
                    Panel.SetZIndex(element, nZIndex);
                    nZIndex += 1;
                }
            }
        }
        #endregion

        #region Properties
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Layout")]
        [Bindable(true)]
        public override ToolBarItemDisplayStyle Appearence
        {
            get
            {
                // A copy reports its original's style. A combo without an icon always shows Text,
                // and Image alone is reported as ImageAndText because the text area is always
                // present.
                if (OriginalButton != null)
                {
                    return OriginalButton.Appearence;
                }
                if (Icon == null)
                {
                    return ToolBarItemDisplayStyle.Text;
                }
                ToolBarItemDisplayStyle style = (ToolBarItemDisplayStyle)GetValue(AppearenceProperty);
                switch (style)
                {
                    case ToolBarItemDisplayStyle.Text:
                        return ToolBarItemDisplayStyle.Text;
                    case ToolBarItemDisplayStyle.Image:
                        return ToolBarItemDisplayStyle.ImageAndText;
                }
                return style;
            }
            set
            {
                SetValue(AppearenceProperty, value);
            }
        }

        [Category("Layout")]
        [Browsable(true)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override TextImageRelation Relation
        {
            get
            {
                // A copy uses its original's relation, and a drop-down menu item always lays out
                // icon before text.
                if (OriginalButton != null)
                {
                    return OriginalButton.Relation;
                }
                if (IsDropDownItem)
                {
                    return TextImageRelation.ImageBeforeText;
                }
                return (TextImageRelation)GetValue(RelationProperty);
            }
            set
            {
                SetValue(RelationProperty, value);
            }
        }

        /// <summary>
        /// Starts or reschedules the repeating hover timer and records the pointer position for
        /// DetectMouseHover. Nothing happens while the docking manager is moving a control. An
        /// existing timer is only rescheduled, so repeated enters and leaves keep a single timer.
        /// </summary>
        private void CreateMouseHoverTimer(int nPeriod)
        {
            if (TallaTorDockingManager.MovingControl)
            {
                return;
            }
            m_ptPreviousMousePos = Mouse.GetPosition(this);
            if (m_MouseHoverTimer != null)
            {
                m_MouseHoverTimer.Change(nPeriod, nPeriod);
                return;
            }
            TimerCallback cb = new TimerCallback(MouseHoverTimer_Elapsed);
            m_MouseHoverTimer = new Timer(cb);
            m_MouseHoverTimer.Change(nPeriod, nPeriod);
        }

        private void DestroyMouseHoverTimer()
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }
            // The timer is stopped before Dispose and the field cleared, so a tick already queued
            // finds null in MouseHoverTimer_Elapsed and does nothing.
            m_MouseHoverTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }

        /// <summary>
        /// A System.Threading.Timer callback runs on a thread-pool thread, so the check is posted
        /// to the MDI parent's dispatcher at Send priority before any WPF state is touched.
        /// </summary>
        protected void MouseHoverTimer_Elapsed(object sender)
        {
            if (m_MouseHoverTimer == null)
            {
                return;
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => DetectMouseHover(this)));
        }

        internal static void DetectMouseHover(FlexToolBarComboBox comboBox)
        {
            comboBox.DetectMouseHover();
        }

        /// <summary>
        /// Hover counts only when the pointer did not move between two ticks. Example at 500 ms: if
        /// the pointer moved, the new spot is stored and the check repeats half a second later.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point ptNowMousePos = Mouse.GetPosition(this);
            if (m_ptPreviousMousePos == ptNowMousePos)
            {
                MouseHover();
            }
            m_ptPreviousMousePos = ptNowMousePos;
        }

        /// <summary>
        /// Drives the vertical flyout. It stops the timer, then expands the hidden text area if the
        /// pointer is on the combo. If the text area is shown, it closes the list and collapses the
        /// area once none of the combo, the list and the text area is hovered.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();
            if (!AlignVertical)
            {
                return;
            }
            if (m_ComboBoxTextBox.Parent == null)
            {
                if (Hit)
                {
                    m_ComboBoxTextBox.Expand();
                }
                return;
            }
            if (Hit || ListBox.Hit || m_ComboBoxTextBox.Hit)
            {
                return;
            }
            HideDropDown();
            m_ComboBoxTextBox.Collapse();
        }

        /// <summary>
        /// Starts one 500 ms timer, only for an enabled drop-down menu item; a timer that already
        /// exists keeps running.
        /// </summary>
        private void CreateShowDelayTimer()
        {
            if (!IsDropDownItem)
            {
                return;
            }
            if (!IsEnabled)
            {
                return;
            }
            if (m_ShowDelayTimer != null)
            {
                return;
            }
            TimerCallback cb = new TimerCallback(ShowDelayTimer_Elapsed);
            m_ShowDelayTimer = new Timer(cb);
            m_ShowDelayTimer.Change(500, 500);
        }

        private void DestroyShowDelayTimer()
        {
            if (m_ShowDelayTimer == null)
            {
                return;
            }
            m_ShowDelayTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_ShowDelayTimer.Dispose();
            m_ShowDelayTimer = null;
        }

        /// <summary>
        /// Like the hover timer, this posts its work to the dispatcher, and a late tick after
        /// destruction is ignored.
        /// </summary>
        protected void ShowDelayTimer_Elapsed(object sender)
        {
            if (m_ShowDelayTimer == null)
            {
                return;
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() => CloseSubMenu(this)));
        }

        internal static void CloseSubMenu(FlexToolBarComboBox comboBox)
        {
            comboBox.CloseSubMenu();
        }

        /// <summary>
        /// After the delay, closes the open sibling submenu of the parent drop-down menu and makes
        /// that menu the docking manager's active drop-down menu.
        /// </summary>
        internal void CloseSubMenu()
        {
            DestroyShowDelayTimer();
            if (!IsEnabled)
            {
                return;
            }
            if (Parent == null)
            {
                return;
            }
            if (!IsDropDownItem)
            {
                return;
            }
            if (Parent is FlexDropDownMenu)
            {
                FlexDropDownMenu dropDownMenu = Parent as FlexDropDownMenu;
                if (dropDownMenu.VisibleSubMenu != null)
                {
                    dropDownMenu.VisibleSubMenu.Close(true);
                }
                TallaTorDockingManager.ActiveDropDownMenu = dropDownMenu;
            }
            else if (Parent is FlexMenu)
            {
                FlexMenu menu = Parent as FlexMenu;
                if (menu.VisibleSubMenu != null)
                {
                    menu.VisibleSubMenu.Close(true);
                }
            }
        }

        [Browsable(false)]
        internal override bool Hit
        {
            // Hit stays true while the list is open, so the border and MouseHover treat the combo
            // as hovered for the whole drop-down. Otherwise it combines the stored flag with the
            // text area's hit test. The setter redraws only when the value changes.
            get
            {
                if(ListBox.Parent != null)
                {
                    return true;
                }
                return (m_bHit || m_ComboBoxTextBox.HitTest());
            }
            set
            {
                if (m_bHit == value)
                {
                    return;
                }
                m_bHit = value;
                UpdateBorder();
                AnimateHitItem();
            }
        }

        internal override bool HitTest()
        {
            // Tests the pointer against VisibleArea, or against the full bounds when none is set;
            // the result is false outside a visual tree.
            if (VisualParent == null)
            {
                return false;
            }
            Point pt = Mouse.GetPosition(this);
            Rect rect = Rect.Empty;
            if (VisibleArea.IsEmpty)
            {
                rect = new Rect(0, 0, Width, Height);
            }
            else
            {
                rect = VisibleArea;
            }
            return rect.Contains(pt);
        }

        /// <summary>
        /// WPF hit testing. Design mode uses the full bounds; otherwise a point counts only inside
        /// VisibleArea when one is set, so clipped parts take no clicks.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (DesignMode)
            {
                Rect rect = new Rect(0, 0, Width, Height);
                if (rect.Contains(hitTestParameters.HitPoint))
                {
                    return new PointHitTestResult(this, hitTestParameters.HitPoint);
                }
                return null;
            }
            PointHitTestResult result = null;
            Rect rcVisible = VisibleArea;
            if (rcVisible.IsEmpty || VisibleArea.Contains(hitTestParameters.HitPoint))
            {
                result = new PointHitTestResult(this, hitTestParameters.HitPoint);
            }
            return result;
        }

        /// <summary>
        /// Clips drawing to VisibleArea when one is set, and removes any clip otherwise, as it
        /// always does in design mode.
        /// </summary>
        internal override void UpdateClipRegion()
        {
            if (DesignMode)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
                return;
            }
            if (VisibleArea.IsEmpty)
            {
                ClipToBounds = false;
                Clip = null;
                VisualClip = null;
            }
            else
            {
                ClipToBounds = true;
                RectangleGeometry newGeometry = new RectangleGeometry(VisibleArea);
                Clip = newGeometry;
                VisualClip = newGeometry;
            }
        }
        #endregion

        #region ListBox
        #region Methods
        public int GetItemIndex(FlexListItem item)
        {
            return Items.IndexOf(item);
        }

        /// <summary>
        /// An out-of-range index gives null rather than throwing. SelectedIndex relies on this:
        /// with 3 rows, setting index 5 clears the selection.
        /// </summary>
        public FlexListItem GetItem(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Items.Count())
            {
                return null;
            }
            return Items[nIndex];
        }

        public int Count
        {
            get
            {
                return Items.Count();
            }
        }

        /// <summary>
        /// Removes the row from the shared Items and from Children, and returns false for null or a
        /// row not present. The selection is left as it is.
        /// </summary>
        public bool RemoveItem(FlexListItem item)
        {
            if (item == null || !Items.Contains(item))
            {
                return false;
            }
            Items.Remove(item);
            Children.Remove(item);
            return true;
        }

        public bool RemoveItem(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Items.Count())
            {
                return false;
            }
            FlexListItem item = Items[nIndex];
            Items.Remove(item);
            Children.Remove(item);
            return true;
        }

        public void RemoveAllItems()
        {
            SetItems(null);
        }

        /// <summary>
        /// Replaces the contents in place, keeping the same collection object that copies read
        /// through Items.
        /// </summary>
        public virtual void SetItems(FlexCollection<FlexListItem> lsItems)
        {
            Items.Clear();
            if (lsItems != null)
            {
                Items.AddRange(lsItems);
            }
        }

        /// <summary>
        /// Returns the new row's index, or -1 for null or a duplicate. Example: with 3 rows, adding
        /// a new row returns 3.
        /// </summary>
        public int AddItem(FlexListItem item)
        {
            if (item == null)
            {
                return -1;
            }
            if (Items.Contains(item))
            {
                return -1;
            }
            Items.Add(item);
            return Items.Count() - 1;
        }

        /// <summary>
        /// Rejects null and duplicates; nIndex is passed to Items.Insert as given.
        /// </summary>
        public bool InsertItem(int nIndex, FlexListItem item)
        {
            if (item == null)
            {
                return false;
            }
            if (Items.Contains(item))
            {
                return false;
            }
            Items.Insert(nIndex, item);
            return true;
        }

        /// <summary>
        /// Copies the selection's text and image to the text area, or clears both. SelectedItem
        /// resolves through the source, so a copy shows the shared choice.
        /// </summary>
        protected void UpdateTextBox()
        {
            if (SelectedItem != null)
            {
                m_ComboBoxTextBox.Image = SelectedItem.Image;
                m_ComboBoxTextBox.Text = SelectedItem.Text;
            }
            else
            {
                m_ComboBoxTextBox.Image = null;
                m_ComboBoxTextBox.Text = null;
            }
            m_ComboBoxTextBox.Refresh();
        }
        #endregion

        #region Properties
        [Bindable(true)]
        public FlexCollection<FlexListItem> Items
        {
            get
            {
                // The order used by Items, SelectedItem and ListBox: the original combo first,
                // then the first composite child when there is more than one child, then this
                // combo's own store.
                if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    return flCombo.Items;
                }
                if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            return flCombo.Items;
                        }
                    }
                }
                return (FlexCollection<FlexListItem>)GetValue(ItemsProperty);
            }
        }

        /// <summary>
        /// Read and written only by a combo that owns its state; copies read and write through
        /// their source.
        /// </summary>
        private FlexListItem m_SelectedItem;

        public FlexListItem SelectedItem
        {
            get
            {
                if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    return flCombo.SelectedItem;
                }
                if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            return flCombo.SelectedItem;
                        }
                    }
                }
                return m_SelectedItem;
            }
            set
            {
                // A copy forwards the value to its source and refreshes its own text. The owning
                // combo ignores unchanged and re-entrant sets, clears the old row's flags, marks
                // the new row, updates the list box and the text area, then raises
                // SELECTED_INDEX_CHANGED and SelectedIndexChanged with the old and new indexes.
                // Example: moving from row 1 to row 3 reports 1 and 3.
                if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    flCombo.SelectedItem = value;
                    UpdateTextBox();
                    return;
                }
                if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            flCombo.SelectedItem = value;
                            UpdateTextBox();
                            return;
                        }
                    }
                }
                if (m_SelectedItem == value || DoNotUpdateSelectedItem)
                {
                    return;
                }
                // The flag goes up before ListBox.SelectedItem is written, so if the list box
                // reports that change, ListBox_SelectedIndexChanged returns early. It comes down
                // at the end.
                DoNotUpdateSelectedItem = true;
                // The old index is taken before m_SelectedItem changes, since SelectedIndex is
                // derived from it.
                int nOldSelectedIndex = SelectedIndex;
                if (m_SelectedItem != null)
                {
                    m_SelectedItem.Selected = false;
                    m_SelectedItem.Checked = false;
                }
                m_SelectedItem = value;
                ListBox.SelectedItem = SelectedItem;
                if (m_SelectedItem != null)
                {
                    m_SelectedItem.Selected = true;
                    m_SelectedItem.Checked = true;
                    m_ComboBoxTextBox.Image = m_SelectedItem.Image;
                    m_ComboBoxTextBox.Text = m_SelectedItem.Text;
                }
                else
                {
                    m_ComboBoxTextBox.Image = null;
                    m_ComboBoxTextBox.Text = null;
                }
                m_ComboBoxTextBox.Refresh();
                SelectedIndexChangedEventArgs en = new SelectedIndexChangedEventArgs();
                en.OldSelectedIndex = nOldSelectedIndex;
                en.NewSelectedIndex = SelectedIndex;
                // Only a combo with no OriginalButton raises the events; a copy of a combo already
                // returned at the top of the setter.
                if (OriginalButton == null)
                {
                    TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.SELECTED_INDEX_CHANGED, en);
                    if (SelectedIndexChanged != null)
                    {
                        SelectedIndexChanged(ListBox, en);
                    }
                }
                else if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    flCombo.SelectedItem = SelectedItem;
                }
                else if(CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            flCombo.SelectedItem = SelectedItem;
                        }
                    }
                }
                DoNotUpdateSelectedItem = false;
            }
        }

        public int SelectedIndex
        {
            // -1 means no selection. The getter searches Items for the selected row, so a selected
            // row no longer in Items also reads -1.
            get
            {
                if (SelectedItem == null)
                {
                    return -1;
                }
                return GetItemIndex(SelectedItem);
            }
            set
            {
                SelectedItem = value == -1 ? null : GetItem(value);
            }
        }

        /// <summary>
        /// Places the list in MDI frame coordinates under the text area's left edge. Width is the
        /// larger of the combo's width and the list's measured width. Height is the smaller of
        /// DropDownHeight and the measured height, or 12 when that is 0. If the list would pass the
        /// frame's right or bottom edge, it flips to the left of or above the text area, or is
        /// pushed against the frame edge when the flip does not fit. ExpandDirection records the
        /// result.
        /// </summary>
        protected Rect CalculateListBoxBounds()
        {
            Rect rcText = m_ComboBoxTextBox.BoundsAtMDIFrame;
            // Empty bounds mean the text area has no place in the frame yet, and the caller gets
            // Rect.Empty.
            if (rcText.IsEmpty)
            {
                return Rect.Empty;
            }
            Point pt = rcText.BottomLeft;
            Size size = ListBox.MeasureSize();
            double dwidth = Math.Max(Width, size.Width);
            double dHeight = Math.Min(DropDownHeight, size.Height);
            if (dHeight == 0)
            {
                dHeight = 12;
            }
            double dx = pt.X;
            double dy = pt.Y;
            Rect rcMDIFrame = TallaTorDockingManager.MDIParent.MDIFrameBounds;
            bool bOverWidth = dx + dwidth > rcMDIFrame.Width;
            bool bOverHeight = dy + dHeight > rcMDIFrame.Height;
            ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.DOWNRIGHT;
            // Example: in an 800 by 600 frame, with the text area at (700,500) sized 100 by 22 and
            // a 150 by 120 list, both edges overflow. The flip gives (650,380), both non-negative,
            // so the list opens up and to the left.
            if (bOverWidth && bOverHeight)
            {
                double dSideX = pt.X + rcText.Width - dwidth;
                double dSideY = pt.Y - dHeight - rcText.Height;
                if (dSideX >= 0 && dSideY >= 0)
                {
                    dx = dSideX;
                    dy = dSideY;
                    ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.UPLEFT;
                }
                else if (dSideX >= 0)
                {
                    dx = dSideX;
                    dy = rcMDIFrame.Height - dHeight - rcText.Height;
                    ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.DOWNLEFT;
                }
                else if (dSideY >= 0)
                {
                    dx = rcMDIFrame.Width - dwidth;
                    dy = dSideY;
                    ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.UPRIGHT;
                }
                else
                {
                    dx = rcMDIFrame.Width - dwidth;
                    dy = rcMDIFrame.Height - dHeight - rcText.Height;
                }
            }
            else if (bOverWidth)
            {
                double dSideX = pt.X + rcText.Width - dwidth;
                if (dSideX > 0)
                {
                    dx = dSideX;
                    ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.DOWNLEFT;
                }
                else
                {
                    dx = rcMDIFrame.Width - dwidth;
                }
            }
            else if (bOverHeight)
            {
                double dSideY = pt.Y - dHeight - rcText.Height;
                if (dSideY >= 0)
                {
                    dy = dSideY;
                    ListBox.ExpandDirection = FLEX_EXPAND_DIRECTION.UPRIGHT;
                }
                else
                {
                    dy = rcMDIFrame.Height - dHeight - rcText.Height;
                }
            }
            return new Rect(dx, dy, dwidth, dHeight);
        }
        #endregion
        #endregion

        #region ShowImage property
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Image")]
        [Browsable(true)]
        public bool ShowImage
        {
            get
            {
                return (bool)GetValue(ShowImageProperty);
            }
            set
            {
                SetValue(ShowImageProperty, value);
            }
        }

        private static void ShowImageChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarComboBox))
            {
                return;
            }
            FlexToolBarComboBox comboBox = sender as FlexToolBarComboBox;
            comboBox.ShowImageChangedCallback();
        }

        /// <summary>
        /// Only ListBox.ShowImage follows later changes; Initialize copies the value once onto the
        /// own list box.
        /// </summary>
        protected virtual void ShowImageChangedCallback()
        {
            ListBox.ShowImage = ShowImage;
        }
        #endregion

        #region ComboBoxLength property
        [Browsable(true)]
        [Category("Layout")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public double ComboBoxLength
        {
            // A copy that is not a preview reports its original's length.
            get
            {
                if (OriginalButton != null && !IsPreview)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    return flCombo.ComboBoxLength;
                }
                return (double)GetValue(ComboBoxLengthProperty);
            }
            set
            {
                SetValue(ComboBoxLengthProperty, value);
            }
        }

        private static void ComboBoxLengthChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarComboBox))
            {
                return;
            }
            FlexToolBarComboBox comboBox = sender as FlexToolBarComboBox;
            comboBox.ComboBoxLengthChangedCallback(e);
        }

        /// <summary>
        /// In vertical docking the length becomes the flyout's height, otherwise the text area's
        /// width. ReCalculateSize then resizes the parent container, and the change event is
        /// raised.
        /// </summary>
        protected virtual void ComboBoxLengthChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (AlignVertical)
            {
                ComboBoxTextBox.Height = ComboBoxLength;
            }
            else
            {
                ComboBoxTextBox.Width = ComboBoxLength;
            }
            ReCalculateSize();
            Refresh();
            InvokeComboBoxLengthChangedEvent(e);
        }
        #endregion

        private static void DropDownHeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarComboBox))
            {
                return;
            }
            FlexToolBarComboBox comboBox = sender as FlexToolBarComboBox;
            comboBox.DropDownHeightChangedCallback();
        }

        /// <summary>
        /// Raised only when there are subscribers. It reads DropDownHeight, which for a copy that
        /// is not a preview returns the original's value.
        /// </summary>
        protected virtual void DropDownHeightChangedCallback()
        {
            if (DropDownHeightChanged != null)
            {
                DropDownHeightChangedEventArgs arg = new DropDownHeightChangedEventArgs();
                arg.NewValue = DropDownHeight;
                DropDownHeightChanged(this, arg);
            }
        }

        internal FlexListBox ListBox
        {
            // Copies and composites get their source's list box, so one list box serves all of
            // them.
            get
            {
                if (OriginalButton != null && OriginalButton is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox flCombo = OriginalButton as FlexToolBarComboBox;
                    return flCombo.ListBox;
                }
                if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
                {
                    FlexToolBarBaseButton toolButton = null;
                    if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                    {
                        if (toolButton != null && toolButton is FlexToolBarComboBox)
                        {
                            FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                            return flCombo.ListBox;
                        }
                    }
                }
                return m_ListBox;
            }
        }
        /// <summary>
        /// Raised while the SelectedItem setter runs, to block re-entry from the list box and from
        /// relayed selection events.
        /// </summary>
        internal bool DoNotUpdateSelectedItem
        {
            get
            {
                return m_bDoNotUpdateSelectedItem;
            }
            set
            {
                m_bDoNotUpdateSelectedItem = value;
            }
        }

        /// <summary>
        /// Counts the list box as part of the combo only when this combo opened it.
        /// </summary>
        internal override bool IsChild(DependencyObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (IsAncestorOf(obj))
            {
                return true;
            }
            if(IsMyself(ListBox.AssociatedElement) && ListBox.IsAncestorOf(obj))
            {
                return true;
            }
            if (m_ComboBoxTextBox.IsAncestorOf(obj))
            {
                return true;
            }
            return false;
        }

        #region Variables and Properties
        private FlexListBox m_ListBox = new FlexListBox();
        private Timer m_MouseHoverTimer;
        private Timer m_ShowDelayTimer;
        private string m_csSearchText;

        public delegate void SelectedIndexChangedEventhandler(object sender, SelectedIndexChangedEventArgs e);

        public delegate void HitReturnEventhandler(object sender, System.EventArgs e);

        public delegate void DropDownHeightChangedEventhandler(object sender, DropDownHeightChangedEventArgs e);

        private bool m_bDoNotUpdateSelectedItem;



        /// <summary>
        /// Search text is used to search specified item. When the text is empty or empty string, the 
        /// dropdown item will be shown from beginning of the list.
        /// </summary>
        private string SearchText
        {
            get
            {
                return m_csSearchText;
            }
            set
            {
                m_csSearchText = value;
            }
        }
        #endregion

        /// <summary>
        /// Stops the hover timer, closes the list if this combo owns it, and stops the text area's
        /// animation; Destroy calls it first.
        /// </summary>
        internal override void StopAnimation()
        {
            DestroyMouseHoverTimer();
            HideDropDown();
            m_ComboBoxTextBox.StopAnimation();
        }

        /// <summary>
        /// True when the pointer is over the combo, the text area or the shared list box, whichever
        /// view opened the list.
        /// </summary>
        internal bool HitTestChildren()
        {
            if (HitTest() || m_ComboBoxTextBox.HitTest() || ListBox.HitTest())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// After a size-affecting change, asks the parent container (toolbar, menu, drop-down menu,
        /// ribbon menu or ribbon strip panel) to measure again and takes the new size when it
        /// differs. While SuspendLayout is set it only marks m_bNeedRelayout. If this combo's own
        /// Width and Height end up unchanged, it refreshes itself.
        /// </summary>
        protected override void ReCalculateSize()
        {
            if (SuspendLayout)
            {
                m_bNeedRelayout = true;
                return;
            }
            double dWidth = Width;
            double dHeight = Height;
            if (Parent != null)
            {
                if (Parent is FlexToolBar)
                {
                    FlexToolBar toolBar = Parent as FlexToolBar;
                    Size size = toolBar.MeasureSize(false, toolBar.FlexDock);
                    if (!size.IsEmpty && (toolBar.Width != size.Width || toolBar.Height != size.Height))
                    {
                        toolBar.Width = size.Width;
                        toolBar.Height = size.Height;
                        toolBar.Refresh();
                    }
                }
                else if (Parent is FlexMenu)
                {
                    FlexMenu menu = Parent as FlexMenu;
                    Size size = menu.MeasureSize();
                    if (!size.IsEmpty && (menu.Width != size.Width || menu.Height != size.Height))
                    {
                        menu.Width = size.Width;
                        menu.Height = size.Height;
                        menu.Refresh();
                    }
                }
                else if (Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu menu = Parent as FlexDropDownMenu;
                    Size size = menu.MeasureSize();
                    if (!size.IsEmpty && (menu.Width != size.Width || menu.Height != size.Height))
                    {
                        menu.Width = size.Width;
                        menu.Height = size.Height;
                        menu.Refresh();
                    }
                }
                else if (Parent is FlexRibbonMenu)
                {
                    FlexRibbonMenu menu = Parent as FlexRibbonMenu;
                    Size size = menu.MeasureSize();
                    if (!size.IsEmpty && (menu.Width != size.Width || menu.Height != size.Height))
                    {
                        menu.Width = size.Width;
                        menu.Height = size.Height;
                        menu.Refresh();
                    }
                }
                else if (Parent is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = Parent as FlexRibbonStrip;
                    FlexRibbonPanel panel = strip.RibbonPanel;
                    if (panel != null)
                    {
                        Size size = panel.MeasureSize();
                        if(!DesignMode)
                        {
                            if (panel.Parent != null && panel.Parent is Panel)
                            {
                                Panel p = panel.Parent as Panel;
                                // Outside design mode, the ribbon panel is kept no wider than its
                                // Panel parent.
                                size.Width = Math.Min(p.Width, size.Width);
                            }
                        }
                        if (!size.IsEmpty)
                        {
                            if (panel.Width != size.Width || panel.Height != size.Height)
                            {
                                panel.Width = size.Width;
                                panel.Height = size.Height;
                                panel.Refresh();
                            }
                        }
                    }
                }
            }
            if(dWidth == Width && dHeight == Height)
            {
                Refresh();
            }
        }

        public ComboBoxTextBox ComboBoxTextBox
        {
            get
            {
                return m_ComboBoxTextBox;
            }
        }

        internal Size GetBaseComboBoxTextBoxSize()
        {
            // The text area's nominal size: ComboBoxLength wide and as tall as the combo.
            return new Size(ComboBoxLength, Height);
        }

        [Browsable(true)]
        [Category("Name")]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                // Design mode reads the local value; otherwise a copy shows its original's text.
                if (DesignMode)
                {
                    return (string)GetValue(TextProperty);
                }
                if(OriginalButton != null)
                {
                    return OriginalButton.Text;
                }
                string text = (string)GetValue(TextProperty);
                return text;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Decides the border. The item selected during customization gets a 4-pixel square border.
        /// Otherwise the 2-pixel rounded border is shown when AlwaysShowBorder is set, when the
        /// combo is hovered, checked, has text focus or has its list open outside a drop-down menu,
        /// or when it is hovered in customization mode. Hover uses the hit brush and the other
        /// cases the checked brush.
        /// </summary>
        internal override void UpdateBorder()
        {
            if (TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
            {
                if (m_Border.Parent == null)
                {
                    Children.Add(m_Border);
                }
                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness(4);
                m_Border.CornerRadius = new CornerRadius(0);
            }
            else
            {
                m_Border.BorderThickness = new Thickness(2);
                m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
                if (AlwaysShowBorder || (( m_bHit || Checked || m_ComboBoxTextBox.IsFocused || ListBox.Parent != null) && !IsDropDownItem) ||
                    (Hit && TorsaVoToolItemManager.CustomizationMode))
                {
                    if (m_Border.Parent == null)
                    {
                        Children.Add(m_Border);
                    }
                    if (Hit)
                    {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                    }
                    else
                    {
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
                    }
                }
                else
                {
                    Children.Remove(m_Border);
                }
            }
            base.UpdateBorder();
        }

        /// <summary>
        /// Before the composite children change, detaches every handler that
        /// CompositeChildrenChanged placed on the old first child.
        /// </summary>
        protected override void CompositeChildrenChanging()
        {
            if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
            {
                FlexToolBarBaseButton toolButton = null;
                if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                {
                    if (toolButton != null && toolButton is FlexToolBarComboBox)
                    {
                        FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                        flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                        flCombo.ItemReplacedEvent -= FirstChildOriginalButton_ItemReplacedEvent;
                        flCombo.ListBox.Unloaded -= ListBox_Unloaded;
                        flCombo.ListBox.LostFocus -= ListBox_LostFocus;
                        flCombo.ListBox.GotFocus -= ListBox_GotFocus;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the subscriptions when the original is replaced: they come off the old
        /// m_OriginalButton before the base handler swaps it, then go onto the new one.
        /// </summary>
        protected override void OriginalButton_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (m_OriginalButton != null)
            {
                FlexToolBarComboBox flCombo = m_OriginalButton as FlexToolBarComboBox;
                flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                flCombo.ListBox.Unloaded -= ListBox_Unloaded;
                flCombo.ListBox.LostFocus -= ListBox_LostFocus;
                flCombo.ListBox.GotFocus -= ListBox_GotFocus;
            }
            base.OriginalButton_ItemReplacedEvent(sender, e);
            if (m_OriginalButton != null)
            {
                FlexToolBarComboBox flCombo = m_OriginalButton as FlexToolBarComboBox;
                flCombo.SelectedIndexChanged += ListBox_SelectedIndexChanged;
                flCombo.ListBox.Unloaded += ListBox_Unloaded;
                flCombo.ListBox.LostFocus += ListBox_LostFocus;
                flCombo.ListBox.GotFocus += ListBox_GotFocus;
            }
        }

        /// <summary>
        /// When the first composite child is replaced, moves the selection, replacement and
        /// list-box hooks from the old item to the new one. ItemReplacedEvent moves too, so later
        /// replacements are still followed.
        /// </summary>
        protected void FirstChildOriginalButton_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (e.OldItem != null && e.OldItem is FlexToolBarComboBox)
            {
                FlexToolBarComboBox flCombo = e.OldItem as FlexToolBarComboBox;
                flCombo.SelectedIndexChanged -= ListBox_SelectedIndexChanged;
                flCombo.ItemReplacedEvent -= FirstChildOriginalButton_ItemReplacedEvent;
                flCombo.ListBox.Unloaded -= ListBox_Unloaded;
                flCombo.ListBox.LostFocus -= ListBox_LostFocus;
                flCombo.ListBox.GotFocus -= ListBox_GotFocus;
            }
            if (e.NewItem != null && e.NewItem is FlexToolBarComboBox)
            {
                FlexToolBarComboBox flCombo = e.NewItem as FlexToolBarComboBox;
                flCombo.SelectedIndexChanged += ListBox_SelectedIndexChanged;
                flCombo.ItemReplacedEvent += FirstChildOriginalButton_ItemReplacedEvent;
                flCombo.ListBox.Unloaded += ListBox_Unloaded;
                flCombo.ListBox.LostFocus += ListBox_LostFocus;
                flCombo.ListBox.GotFocus += ListBox_GotFocus;
            }
        }

        /// <summary>
        /// After the composite children change, hooks the new first child the same way; it pairs
        /// with CompositeChildrenChanging.
        /// </summary>
        protected override void CompositeChildrenChanged()
        {
            if (CompositeChildrenIds != null && CompositeChildrenIds.Count > 1)
            {
                FlexToolBarBaseButton toolButton = null;
                if (TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out toolButton))
                {
                    if (toolButton != null && toolButton is FlexToolBarComboBox)
                    {
                        FlexToolBarComboBox flCombo = toolButton as FlexToolBarComboBox;
                        flCombo.SelectedIndexChanged += ListBox_SelectedIndexChanged;
                        flCombo.ItemReplacedEvent += FirstChildOriginalButton_ItemReplacedEvent;
                        flCombo.ListBox.Unloaded += ListBox_Unloaded;
                        flCombo.ListBox.LostFocus += ListBox_LostFocus;
                        flCombo.ListBox.GotFocus += ListBox_GotFocus;
                    }
                }
            }
        }
        /// <summary>
        /// The replacing combo takes over this combo's selection by index, so the same row position
        /// stays selected.
        /// </summary>
        internal override void HookupItemReplacedEvent(UIElement newItem)
        {
            base.HookupItemReplacedEvent(newItem);
            if (newItem is FlexToolBarComboBox)
            {
                FlexToolBarComboBox comboBox = newItem as FlexToolBarComboBox;
                comboBox.SelectedIndex = SelectedIndex;
            }
        }
    }
}
