/*
 * Shows a copy of a toolbar item for the CommandModel set as DataContext and keeps that copy in
 * step with a set of bindable appearance properties. A DataContext change destroys the old copy
 * and finds an ID: the model's tool item ID, or the first child's ID for a composite model. It
 * looks that ID up in TorsaVoToolItemManager, clones the item and copies the model's text, icon,
 * font and type-specific settings onto it before adding it to the grid. After that, each
 * dependency property's change callback writes its new value straight onto the copy and calls
 * ReLayout. ReLayout gives the copy its measured size and stretches this grid to fill its parent.
 * For a composite model, any change to its child collection rebuilds the copy. ReLayout depends on
 * a non-null preview item, a FrameworkElement parent and the m_bSuspendReLayout flag, which
 * UpdatePreviewer holds while it copies values.
 */
using System;
using System.Linq;
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using Customization.Models;
using System.Windows.Controls.Primitives;
using TallaTor;
using System.Windows.Markup;

namespace Customization
{
    /// <summary>
    /// Hidden from the toolbox but still visible on a design surface.
    /// </summary>
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    [ToolboxItem(false)]
    [DesignTimeVisible(true)]
    public class ToolItemPreviewer : Grid
    {
        /// <summary>
        /// The cloned item now on show. Replace it only through PreviewItem, so that the old item
        /// is detached from its parent, unhooked from Loaded and destroyed.
        /// </summary>
        private FlexToolBarBaseButton m_PreviewItem;
        /// <summary>
        /// The model from the last CommandModel DataContext. A DataContext of any other type leaves
        /// it unchanged. Assign it through Model so the composite child-collection handler moves
        /// with it.
        /// </summary>
        private CommandModel m_Model;
        /// <summary>
        /// While true, ReLayout returns at once. UpdatePreviewer sets it around its bulk copy, so
        /// no layout pass runs on a half-copied item and a single pass runs once every value is
        /// set.
        /// </summary>
        private bool m_bSuspendReLayout;

        #region Constructors

        public ToolItemPreviewer()
        {
            // Unlike a null background, a transparent brush lets the empty area of the grid take
            // part in hit testing.
            Background = new SolidColorBrush(Colors.Transparent);
            // All building of the preview starts from this handler. Nothing is shown until a
            // CommandModel arrives as DataContext.
            DataContextChanged += ToolItemPreviewer_DataContextChanged;
        }

        #endregion

        #region Properties Overrides

        #region Text

        /// <summary>
        /// Most properties below follow one pattern: a static change callback forwards to a virtual
        /// instance method. That method does nothing while there is no preview item; otherwise it
        /// writes the value onto the item and calls ReLayout. The default(string) in the metadata
        /// is null, which is a valid default for each of these reference or nullable types. WPF
        /// runs the callback only when the value actually changes, so setting the same value again
        /// pushes nothing.
        /// </summary>
        protected static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), TextChangedCallback));

        [Bindable(true)]
        public virtual string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Static entry point that PropertyMetadata needs. The type test guards the cast before
        /// control passes to the instance method.
        /// </summary>
        private static void TextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.TextChangedCallback();
        }

        /// <summary>
        /// With no preview item yet, the value stays only in the dependency property. It is not
        /// replayed later, because UpdatePreviewer copies from the model and not from these
        /// properties.
        /// </summary>
        protected virtual void TextChangedCallback()
        {
            if (PreviewItem == null)
                return;
            PreviewItem.Text = Text;
            ReLayout();
        }

        #endregion

        #region Icon

        /// <summary>
        /// Registered under the name "Icon" to match the CLR property, though the field is named
        /// ImageProperty. Bindings and XAML use the registered name.
        /// </summary>
        protected static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Icon",
            typeof(ImageSource),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), IconChangedCallback));

        [Bindable(true)]
        public virtual ImageSource Icon
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void IconChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.IconChangedCallback(e);
        }

        protected virtual void IconChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // The image passes through as it is, null included; unlike the value-type properties
            // there is no fallback.
            PreviewItem.Icon = Icon;
            ReLayout();
        }

        #endregion

        #region IconSize

        protected static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), IconSizeChangedCallback));

        [Bindable(true)]
        public double? IconSize
        {
            get { return (double?)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        private static void IconSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.IconSizeChangedCallback(e);
        }

        protected virtual void IconSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // A cleared (null) IconSize is sent as 0, the same fallback UpdatePreviewer uses for
            // the model's IconSize.
            PreviewItem.IconSize = IconSize ?? 0;
            ReLayout();
        }

        #endregion

        #region FontSize

        protected static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), FontSizeChangedCallback));

        [Bindable(true)]
        public double? FontSize
        {
            get { return (double?)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        private static void FontSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.FontSizeChangedCallback(e);
        }

        protected virtual void FontSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // A null FontSize is sent as 0, matching the fallback in UpdatePreviewer.
            PreviewItem.FontSize = FontSize ?? 0;
            ReLayout();
        }

        #endregion

        #region FontStyle

        protected static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle",
            typeof(FontStyle?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), FontStyleChangedCallback));

        [Bindable(true)]
        public FontStyle? FontStyle
        {
            get { return (FontStyle?)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        private static void FontStyleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.FontStyleChangedCallback(e);
        }

        protected virtual void FontStyleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // Null falls back to FontStyles.Normal, the same fallback UpdatePreviewer uses, so
            // clearing the binding and rebuilding from the model give the same style.
            PreviewItem.FontStyle = FontStyle ?? System.Windows.FontStyles.Normal;
            ReLayout();
        }

        #endregion

        #region Font

        protected static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font",
            typeof(FontFamily),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), FontChangedCallback));

        [Bindable(true)]
        public FontFamily Font
        {
            get { return (FontFamily)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        private static void FontChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.FontChangedCallback(e);
        }

        protected virtual void FontChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            PreviewItem.Font = Font;
            ReLayout();
        }

        #endregion

        #region FontWeight


        protected static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight",
            typeof(FontWeight?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), FontWeightChangedCallback));

        [Bindable(true)]
        public FontWeight? FontWeight
        {
            get { return (FontWeight?)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        private static void FontWeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.FontWeightChangedCallback(e);
        }

        protected virtual void FontWeightChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // Null falls back to FontWeights.Normal, as in UpdatePreviewer.
            PreviewItem.FontWeight = FontWeight ?? System.Windows.FontWeights.Normal;
            ReLayout();
        }

        #endregion

        #region FontColor

        /// <summary>
        /// Held as a color name string, not a brush. The string is turned into a color only when it
        /// is pushed to the preview.
        /// </summary>
        protected static readonly DependencyProperty FontColorProperty = DependencyProperty.Register("FontColor",
            typeof(string),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), FontColorChangedCallback));


        [Bindable(true)]
        public string FontColor
        {
            get { return (string)GetValue(FontColorProperty); }
            set { SetValue(FontColorProperty, value); }
        }

        private static void FontColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.FontColorChangedCallback(e);
        }

        protected virtual void FontColorChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // The name is resolved through TallaTorUtil.GetColorByName. This is the only callback
            // here that also calls Refresh on the item before ReLayout.
            PreviewItem.FontColor = TallaTorUtil.GetColorByName(FontColor);
            PreviewItem.Refresh();
            ReLayout();
        }

        #endregion

        #region Appearence

        protected static readonly DependencyProperty AppearenceProperty = DependencyProperty.Register("Appearence",
            typeof(ToolBarItemDisplayStyle?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), AppearenceChangedCallback));

        [Bindable(true)]
        public virtual ToolBarItemDisplayStyle? Appearence
        {
            get { return (ToolBarItemDisplayStyle?)GetValue(AppearenceProperty); }
            set { SetValue(AppearenceProperty, value); }
        }

        private static void AppearenceChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.AppearenceChangedCallback(e);
        }

        protected virtual void AppearenceChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // A null Appearence becomes the enum's default (zero) value, which matches
            // UpdatePreviewer.
            PreviewItem.Appearence = Appearence ?? default(ToolBarItemDisplayStyle);
            ReLayout();
        }

        #endregion

        #region Relation

        protected static readonly DependencyProperty RelationProperty = DependencyProperty.Register("Relation",
            typeof(TextImageRelation?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), RelationChangedCallback));

        [Bindable(true)]
        public TextImageRelation? Relation
        {
            get { return (TextImageRelation?)GetValue(RelationProperty); }
            set { SetValue(RelationProperty, value); }
        }

        private static void RelationChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.RelationChangedCallback(e);
        }

        protected virtual void RelationChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (PreviewItem == null)
                return;
            // A null Relation becomes the enum's default value, as in UpdatePreviewer.
            PreviewItem.Relation = Relation ?? default(TextImageRelation);
            ReLayout();
        }

        #endregion

        #region ComboBoxLength

        protected static readonly DependencyProperty ComboBoxLengthProperty = DependencyProperty.Register("ComboBoxLength",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), ComboBoxLengthChangedCallback));

        [Bindable(true)]
        public double? ComboBoxLength
        {
            get { return (double?)GetValue(ComboBoxLengthProperty); }
            set { SetValue(ComboBoxLengthProperty, value); }
        }

        private static void ComboBoxLengthChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.ComboBoxLengthChangedCallback();
        }

        protected virtual void ComboBoxLengthChangedCallback()
        {
            if (PreviewItem == null)
                return;
            // Applies only when the preview is a combo box. For any other item type the value is
            // ignored and no layout pass runs.
            if (PreviewItem is FlexToolBarComboBox)
            {
                FlexToolBarComboBox ctrl = PreviewItem as FlexToolBarComboBox;
                ctrl.ComboBoxLength = ComboBoxLength ?? 0;
                ReLayout();
            }
        }

        #endregion

        #region DropDownHeight

        protected static readonly DependencyProperty DropDownHeightProperty = DependencyProperty.Register("DropDownHeight",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), DropDownHeightChangedCallback));

        [Bindable(true)]
        public double? DropDownHeight
        {
            get { return (double?)GetValue(DropDownHeightProperty); }
            set { SetValue(DropDownHeightProperty, value); }
        }

        private static void DropDownHeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.DropDownHeightChangedCallback();
        }

        protected virtual void DropDownHeightChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarComboBox)
            {
                FlexToolBarComboBox ctrl = PreviewItem as FlexToolBarComboBox;
                // Unlike ComboBoxLength, this setting does not call ReLayout, so the grid's size
                // stays as it was after the change.
                ctrl.DropDownHeight = DropDownHeight ?? 0;
            }
        }

        #endregion

        #region TextBoxLength

        protected static readonly DependencyProperty TextBoxLengthProperty = DependencyProperty.Register("TextBoxLength",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), TextBoxLengthChangedCallback));

        [Bindable(true)]
        public double? TextBoxLength
        {
            get { return (double?)GetValue(TextBoxLengthProperty); }
            set { SetValue(TextBoxLengthProperty, value); }
        }

        private static void TextBoxLengthChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.TextBoxLengthChangedCallback();
        }

        protected virtual void TextBoxLengthChangedCallback()
        {
            if (PreviewItem == null)
                return;
            // Applies only to text box previews. Other item types ignore it, and no layout pass
            // runs.
            if (PreviewItem is FlexToolBarTextBox)
            {
                FlexToolBarTextBox ctrl = PreviewItem as FlexToolBarTextBox;
                ctrl.TextBoxLength = TextBoxLength ?? 0;
                ReLayout();
            }
        }

        #endregion

        #region IsSelectionRangeEnabled

        /// <summary>
        /// From here the slider settings use FrameworkPropertyMetadata with an explicit null
        /// default. Their callbacks act only when the preview is a FlexToolBarSlider.
        /// </summary>
        protected static readonly DependencyProperty IsSelectionRangeEnabledProperty = DependencyProperty.Register("IsSelectionRangeEnabled",
            typeof(bool?),
            typeof(ToolItemPreviewer),
            new FrameworkPropertyMetadata(null, IsSelectionRangeEnabledChangedCallback));

        [Bindable(true)]
        public bool? IsSelectionRangeEnabled
        {
            get { return (bool?)GetValue(IsSelectionRangeEnabledProperty); }
            set { SetValue(IsSelectionRangeEnabledProperty, value); }
        }

        private static void IsSelectionRangeEnabledChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.IsSelectionRangeEnabledChangedCallback();
        }

        protected virtual void IsSelectionRangeEnabledChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                // A null value turns the selection range off (false), as UpdatePreviewer also
                // does.
                ctrl.IsSelectionRangeEnabled = IsSelectionRangeEnabled ?? false;
                ReLayout();
            }
        }

        #endregion

        #region SelectionStart

        protected static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register("SelectionStart",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new FrameworkPropertyMetadata(null, SelectionStartChangedCallback));

        [Bindable(true)]
        public double? SelectionStart
        {
            get { return (double?)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        private static void SelectionStartChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.SelectionStartChangedCallback();
        }

        protected virtual void SelectionStartChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                // A null start is sent as 0. Start and end are pushed on their own, each in its
                // own callback.
                ctrl.SelectionStart = SelectionStart ?? 0;
                ReLayout();
            }
        }

        #endregion

        #region SelectionEnd

        protected static readonly DependencyProperty SelectionEndProperty = DependencyProperty.Register("SelectionEnd",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new FrameworkPropertyMetadata(null, SelectionEndChangedCallback));

        [Bindable(true)]
        public double? SelectionEnd
        {
            get { return (double?)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }

        private static void SelectionEndChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.SelectionEndChangedCallback();
        }

        protected virtual void SelectionEndChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                ctrl.SelectionEnd = SelectionEnd ?? 0;
                ReLayout();
            }
        }

        #endregion

        #region TickFrequency

        protected static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new FrameworkPropertyMetadata(null, TickFrequencyChangedCallback));

        [Bindable(true)]
        public double? TickFrequency
        {
            get { return (double?)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        private static void TickFrequencyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.TickFrequencyChangedCallback();
        }

        /// <summary>
        /// UpdatePreviewer copies only the selection range to a slider. TickFrequency,
        /// TickPlacement and SliderLength reach the preview only through their callbacks, and a
        /// null TickFrequency is sent as 0.
        /// </summary>
        protected virtual void TickFrequencyChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                ctrl.TickFrequency = TickFrequency ?? 0;
                ReLayout();
            }
        }

        #endregion

        #region TickPlacement


        protected static readonly DependencyProperty TickPlacementProperty = DependencyProperty.Register("TickPlacement",
            typeof(TickPlacement?),
            typeof(ToolItemPreviewer),
            new FrameworkPropertyMetadata(null, TickPlacementChangedCallback));

        [Bindable(true)]
        public TickPlacement? TickPlacement
        {
            get { return (TickPlacement?)GetValue(TickPlacementProperty); }
            set { SetValue(TickPlacementProperty, value); }
        }

        private static void TickPlacementChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.TickPlacementChangedCallback();
        }

        protected virtual void TickPlacementChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                // A null placement becomes TickPlacement.None.
                ctrl.TickPlacement = TickPlacement ?? System.Windows.Controls.Primitives.TickPlacement.None;
                ReLayout();
            }
        }

        #endregion

        #region Inner Property

        protected static readonly DependencyProperty ExpandedLengthProperty = DependencyProperty.Register("ExpandedLength",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string)));

        [Bindable(true)]
        public double? ExpandedLength
        {
            get { return (double?)GetValue(ExpandedLengthProperty); }
            set { SetValue(ExpandedLengthProperty, value); }
        }

        #endregion

        #region SliderLength

        protected static readonly DependencyProperty SliderLengthProperty = DependencyProperty.Register("SliderLength",
            typeof(double?),
            typeof(ToolItemPreviewer),
            new PropertyMetadata(default(string), SliderLengthChangedCallback));

        [Bindable(true)]
        public double? SliderLength
        {
            get { return (double?)GetValue(SliderLengthProperty); }
            set { SetValue(SliderLengthProperty, value); }
        }

        private static void SliderLengthChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is ToolItemPreviewer))
                return;
            ToolItemPreviewer ctrl = sender as ToolItemPreviewer;
            ctrl.SliderLengthChangedCallback();
        }

        protected virtual void SliderLengthChangedCallback()
        {
            if (PreviewItem == null)
                return;
            if (PreviewItem is FlexToolBarSlider)
            {
                FlexToolBarSlider ctrl = PreviewItem as FlexToolBarSlider;
                // A null SliderLength is sent as 0. Like the other slider settings, it is ignored
                // for non-slider previews.
                ctrl.SliderLength = SliderLength ?? 0;
                ReLayout();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Entry point for every full rebuild apart from the one driven by the composite
        /// collection.
        /// </summary>
        protected void ToolItemPreviewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old copy is removed even when the new DataContext is not a CommandModel, so such
            // a DataContext leaves the grid empty. Assigning null through the PreviewItem setter
            // also unhooks the Loaded handler.
            if (PreviewItem != null)
            {
                TallaTorUtil.DisConnectFromParent(PreviewItem);
                PreviewItem.Destroy(true);
                PreviewItem = null;
            }

            // Model is set before UpdatePreviewer because the rebuild reads m_Model. The setter
            // also moves the composite CollectionChanged subscription onto the new model.
            if (e.NewValue is CommandModel)
            {
                Model = e.NewValue as CommandModel;
                UpdatePreviewer();
            }
        }

        /// <summary>
        /// Rebuilds the preview from m_Model. It picks the item ID, clones the registered item,
        /// copies model values onto it with layout suspended, then runs one layout pass. It is also
        /// called on every change to a composite model's child collection.
        /// </summary>
        private void UpdatePreviewer()
        {
            // -1 is only an initial value. Every path that reaches the lookup overwrites it: a
            // composite with children takes the first child's ID, and a plain model must have a
            // ToolItem to get past the first check.
            Int64 nID = -1;

            // A plain model with no ToolItem has nothing to preview, so the method returns without
            // creating an item.
            if (m_Model.ToolItem == null && !(m_Model is CompositeCommandModel))
                return;

            if (m_Model is CompositeCommandModel)
            {
                CompositeCommandModel composite = m_Model as CompositeCommandModel;
                // An empty composite clears the preview through the setter. This matters when the
                // call comes from CompositeChildren_CollectionChanged after the last child is
                // removed.
                if (composite.CompositeChildren == null || composite.CompositeChildren.Count() == 0)
                {
                    PreviewItem = null;
                    return;
                }
                else
                {
                    // Only the first child decides which item is cloned. For example, with
                    // children whose IDs are 7 and 12 the preview is a copy of item 7; moving 12
                    // to the front raises CollectionChanged and rebuilds it as item 12.
                    nID = composite.CompositeChildren[0].ID;
                }
            }
            else if (m_Model.ToolItem != null)
            {
                nID = m_Model.ToolItem.ID;
            }

            FlexToolBarBaseButton toolBarItem;
            // If the manager has no item for the ID, nothing changes, and any current preview
            // stays on show.
            if (TorsaVoToolItemManager.GetToolItem(nID, out toolBarItem))
            {
                // Assigning the clone through the setter detaches and destroys any previous
                // preview and hooks Loaded, whose handler calls ReLayout.
                PreviewItem = CloneItem(toolBarItem);
                if (PreviewItem == null)
                    return;
                // The copy is marked as a preview before it joins the grid. The setter does not
                // add it to Children; this line and the next do.
                PreviewItem.IsPreview = true;
                Children.Add(PreviewItem);

                m_bSuspendReLayout = true;

                // Values come from the model, not from this control's dependency properties. A
                // null nullable value takes the same fallback the property callbacks use: 0,
                // Normal or the enum's default.
                PreviewItem.Text = m_Model.CommandName;
                PreviewItem.Icon = m_Model.Icon;
                PreviewItem.IconSize = m_Model.IconSize ?? 0;
                PreviewItem.Font = m_Model.Font;
                PreviewItem.FontColor = TallaTorUtil.GetColorByName(m_Model.FontColor);
                PreviewItem.FontSize = m_Model.FontSize ?? 0;
                PreviewItem.FontStyle = m_Model.FontStyle ?? FontStyles.Normal;
                PreviewItem.FontWeight = m_Model.FontWeight ?? FontWeights.Normal;
                PreviewItem.Appearence = m_Model.Appearence ?? default(ToolBarItemDisplayStyle);
                PreviewItem.Relation = m_Model.Relation ?? default(TextImageRelation);
                // Type-specific settings apply only when the clone is the matching subclass; any
                // other kind skips them.
                if (PreviewItem is FlexToolBarComboBox)
                {
                    FlexToolBarComboBox comboBoxItem = PreviewItem as FlexToolBarComboBox;
                    comboBoxItem.ComboBoxLength = m_Model.ComboBoxLength ?? 0;
                    comboBoxItem.DropDownHeight = m_Model.DropDownHeight ?? 0;
                }

                if (PreviewItem is FlexToolBarTextBox)
                {
                    FlexToolBarTextBox textBoxItem = PreviewItem as FlexToolBarTextBox;
                    textBoxItem.TextBoxLength = m_Model.TextBoxLength ?? 0;
                }

                if(PreviewItem is FlexToolBarSlider)
                {
                    FlexToolBarSlider sliderItem = PreviewItem as FlexToolBarSlider;
                    sliderItem.IsSelectionRangeEnabled = m_Model.IsSelectionRangeEnabled ?? false;
                    sliderItem.SelectionStart = m_Model.SelectionStart ?? 0;
                    sliderItem.SelectionEnd = m_Model.SelectionEnd ?? 0;
                }

                // Cleared before the final ReLayout, which would otherwise return at once. That
                // call can still return early if the grid is not yet loaded; the preview's Loaded
                // handler then runs it again.
                m_bSuspendReLayout = false;
                //拉伸
                ReLayout();
            }
        }

        /// <summary>
        /// Runs layout again once the preview is loaded, because a ReLayout call made before the
        /// grid was loaded returned early.
        /// </summary>
        private void PreviewItem_Loaded(object sender, RoutedEventArgs e)
        {
            ReLayout();
        }

        /// <summary>
        /// Needs a non-null PreviewItem, which every caller ensures, and a Parent that is a
        /// FrameworkElement, since parent.ActualWidth is read directly. It fixes the item's size,
        /// sizes this grid around it, re-arranges the parent and then hands sizing back to Auto.
        /// </summary>
        private void ReLayout()
        {
            if (m_bSuspendReLayout)
                return;

            // Measuring before the grid is initialized and loaded would give no usable parent
            // width, so the work waits for PreviewItem_Loaded.
            if (!IsInitialized || !IsLoaded)
                return;

            // Asks the item for its own toolbar size with no docking alignment. An empty size
            // aborts before any size or arrangement is changed.
            Size sz = PreviewItem.MeasureSize(false, FLEX_DOCKING_ALIGN.NONE);
            if (sz.IsEmpty)
                return;

            // Padding around the preview is 10 on the left and right and 5 on the top and bottom.
            // The float literals are widened to double.
            double xMargin = 10.0f;
            double yMargin = 5.0f;

            PreviewItem.InvalidateMeasure();
            PreviewItem.InvalidateArrange();

            //预览控件不能拉伸
            PreviewItem.Width = sz.Width;
            PreviewItem.Height = sz.Height;
            // Places the item at (xMargin, yMargin) inside the grid. A measured 80×24 item, for
            // example, fills the rectangle from (10,5) to (90,29).
            PreviewItem.Arrange(new Rect(xMargin, yMargin, PreviewItem.Width, PreviewItem.Height));


            FrameworkElement parent = Parent as FrameworkElement;
            this.InvalidateMeasure();
            this.InvalidateArrange();

            //尽量填满toolbar
            Width = Math.Max(parent.ActualWidth - 4.0f, sz.Width + 2 * xMargin);
            // With that 80×24 item and a parent 300 wide, Width is max(296, 100) = 296 and Height
            // is 24 + 10 = 34. In a parent 60 wide the margin term wins and Width is 100, wider
            // than the parent.
            Height = sz.Height + 2 * yMargin;
            this.Arrange(new Rect(0, 0, Width, Height));

            //触发ToolBar从而触发整个Gallery从而触发整个面板的CheckSize，更新布局
            Rect rc = LayoutInformation.GetLayoutSlot(parent);
            // Arranging the parent in its current layout slot makes it lay out again with this
            // grid's new size while the explicit Width and Height are still in force.
            parent.Arrange(rc);

            //恢复Auto
            Width = Double.NaN;
            // NaN means Auto in WPF. The fixed sizes existed only for the explicit Arrange calls
            // above, so later layout passes size the grid normally.
            Height = Double.NaN;
        }

        
        #region Props & Methods

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        internal bool DesignMode
        {
            // True when the control is hosted by a designer rather than a running application.
            get { return DesignerProperties.GetIsInDesignMode(this); }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old composite model's children to the
        /// new one, so only the current model can trigger a rebuild.
        /// </summary>
        private CommandModel Model
        {
            get { return m_Model; }
            set
            {
                // Assigning the same instance returns early, so the handler is never attached
                // twice to one collection.
                if (m_Model == value)
                    return;
                if (m_Model != null)
                {
                    if (m_Model is CompositeCommandModel)
                    {
                        CompositeCommandModel model = m_Model as CompositeCommandModel;
                        if (model.CompositeChildren != null)
                            model.CompositeChildren.CollectionChanged -= CompositeChildren_CollectionChanged;
                    }
                }
                m_Model = value;
                if (m_Model != null)
                {
                    if (m_Model is CompositeCommandModel)
                    {
                        CompositeCommandModel model = m_Model as CompositeCommandModel;
                        if (model.CompositeChildren != null)
                            model.CompositeChildren.CollectionChanged += CompositeChildren_CollectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new item of the same kind as the registered one through that kind's copy
        /// constructor. A null source gives null, which UpdatePreviewer treats as nothing to show.
        /// </summary>
        private FlexToolBarBaseButton CloneItem(FlexToolBarBaseButton button)
        {
            if (button == null)
                return null;
            FlexToolBarBaseButton retVal = null;
            // The tests run in order and the first match wins, so a type that derives from an
            // earlier-tested type is cloned as that earlier type.
            if (button is FlexToolBarDropDownButton)               
            {
                retVal = new FlexToolBarDropDownButton(button, true); 
            }
            else if (button is FlexToolBarSplitButton)
            {
                retVal = new FlexToolBarSplitButton(button, true); 
            }
            else if (button is FlexToolBarTextBox)
            {
                retVal = new FlexToolBarTextBox(button, true); 
            }
            else if (button is FlexToolBarComboBox)
            {
                retVal = new FlexToolBarComboBox(button, true); 
            }
            else if (button is FlexToolBarSlider)
            {
                retVal = new FlexToolBarSlider(button, true); 
            }
            else if (button is FlexLabel)
            {
                retVal = new FlexLabel(button, true); 
            }
            else
            {
                // Any kind not tested above, including FlexToolBarButton itself, is cloned as a
                // FlexToolBarButton.
                retVal = new FlexToolBarButton(button, true);
            }
            return retVal;
        }

        /// <summary>
        /// Owns the life cycle of the shown item. Replacing it detaches the old item from its
        /// parent, removes the Loaded handler and destroys it, then hooks Loaded on the new one.
        /// </summary>
        protected FlexToolBarBaseButton PreviewItem
        {
            get { return m_PreviewItem; }
            set
            {
                // Reassigning the current item does nothing, which avoids destroying the item that
                // is about to be kept.
                if (m_PreviewItem == value)
                    return;
                if (m_PreviewItem != null)
                {
                    TallaTorUtil.DisConnectFromParent(m_PreviewItem);
                    m_PreviewItem.Loaded -= PreviewItem_Loaded;
                    m_PreviewItem.Destroy(true);
                }
                m_PreviewItem = value;
                // A null value leaves no item and no Loaded handler. A new item is hooked here but
                // added to Children only by UpdatePreviewer.
                if (m_PreviewItem != null)                
                    m_PreviewItem.Loaded += PreviewItem_Loaded;
            }
        }

        /// <summary>
        /// Any change to a composite model's children, such as an add, remove, move or reset,
        /// rebuilds the whole preview from the current first child.
        /// </summary>
        protected void CompositeChildren_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdatePreviewer();
        }

        #endregion
    }
}
