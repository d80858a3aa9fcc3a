using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;

namespace TallaTor
{
    [ToolboxBrowsable(false)]
    [ToolboxItem(false)]
    public abstract class FlexToolBarBaseButton : FlexBaseToolItem
    {
        #region Dependence Properties

        // Using a DependencyProperty as the backing store for CommandIdentity.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty CommandIdentityProperty =
            DependencyProperty.Register("CommandID", typeof(long), typeof(FlexToolBarBaseButton), new PropertyMetadata(-1L, new PropertyChangedCallback(CommandIdentityChangedCallback), new CoerceValueCallback(CoerceCommandIdentity)));

        // Using a DependencyProperty as the backing store for ToolTipText.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(FlexToolBarBaseButton), new PropertyMetadata(null, new PropertyChangedCallback(ToolTipTextChangedCallback), new CoerceValueCallback(CoerceToolTipText)));

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FlexToolBarBaseButton), new PropertyMetadata(null, new PropertyChangedCallback(TextChangedCallback), new CoerceValueCallback(CoerceText)));

        // Using a DependencyProperty as the backing store for HelpFile.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty HelpFileProperty =
            DependencyProperty.Register("HelpFile", typeof(string), typeof(FlexToolBarBaseButton), new PropertyMetadata(null, new PropertyChangedCallback(HelpFileChangedCallback), new CoerceValueCallback(CoerceHelpFile)));

        // Using a DependencyProperty as the backing store for HelpContext.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty HelpContextProperty =
            DependencyProperty.Register("HelpContext", typeof(string), typeof(FlexToolBarBaseButton), new PropertyMetadata(null, new PropertyChangedCallback(HelpContextChangedCallback), new CoerceValueCallback(CoerceHelpContext)));

        // Using a DependencyProperty as the backing store for Checkable.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty CheckableProperty =
            DependencyProperty.Register("IsCheckable", typeof(bool), typeof(FlexToolBarBaseButton), new PropertyMetadata(false, new PropertyChangedCallback(CheckableChangedCallback), new CoerceValueCallback(CoerceCheckable)));

        // Using a DependencyProperty as the backing store for Checked.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool), typeof(FlexToolBarBaseButton), new PropertyMetadata(false, new PropertyChangedCallback(CheckedChangedCallback)));

        // Using a DependencyProperty as the backing store for Image.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(FlexToolBarBaseButton), new PropertyMetadata(null, new PropertyChangedCallback(OnIconChangedCallback), new CoerceValueCallback(CoerceIcon)));

        // Using a DependencyProperty as the backing store for IconSize.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty IconSizeProperty =
            DependencyProperty.Register("IconSize", typeof(double), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemIconSize, new PropertyChangedCallback(IconSizeChangedCallback), new CoerceValueCallback(CoerceIconSize)));

        // Using a DependencyProperty as the backing store for FontSize.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemFontSize, new PropertyChangedCallback(FontSizeChangedCallback), new CoerceValueCallback(CoerceFontSize)));

        // Using a DependencyProperty as the backing store for FontStyle.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemFontStyle, new PropertyChangedCallback(FontStyleChangedCallback), new CoerceValueCallback(CoerceFontStyle)));

        // Using a DependencyProperty as the backing store for Font.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty FontProperty =
            DependencyProperty.Register("Font", typeof(FontFamily), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemFont, new PropertyChangedCallback(FontChangedCallback), new CoerceValueCallback(CoerceFont)));

        // Using a DependencyProperty as the backing store for FontWeight.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemFontWeight, new PropertyChangedCallback(FontWeightChangedCallback), new CoerceValueCallback(CoerceFontWeight)));

        // Using a DependencyProperty as the backing store for FontColor.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty FontColorProperty =
            DependencyProperty.Register("FontColor", typeof(Color), typeof(FlexToolBarBaseButton), new PropertyMetadata(SystemManager.FlexParameters.ToolItemFontColor, new PropertyChangedCallback(FontColorChangedCallback)));

        // Using a DependencyProperty as the backing store for Appearence.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty AppearenceProperty =
            DependencyProperty.Register("Appearence", typeof(ToolBarItemDisplayStyle), typeof(FlexToolBarBaseButton), new PropertyMetadata(ToolBarItemDisplayStyle.ImageAndText, new PropertyChangedCallback(AppearenceChangedCallback), new CoerceValueCallback(CoerceAppearence)));

        // Using a DependencyProperty as the backing store for Relation.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty RelationProperty =
            DependencyProperty.Register("Relation", typeof(TextImageRelation), typeof(FlexToolBarBaseButton), new PropertyMetadata(TextImageRelation.TextBeforeImage, new PropertyChangedCallback(RelationChangedCallback), new CoerceValueCallback(CoerceRelation)));

        // Using a DependencyProperty as the backing store for HorizontalTextAlignment.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty HorizontalTextAlignmentProperty =
            DependencyProperty.Register("HorizontalTextAlignment", typeof(HorizontalAlignment), typeof(FlexToolBarBaseButton), new PropertyMetadata(HorizontalAlignment.Center, new PropertyChangedCallback(HorizontalTextAlignmentChangedCallback)));

        // Using a DependencyProperty as the backing store for VerticalTextAlignment.  This enables animation, styling, binding, etc...
        protected static readonly DependencyProperty VerticalTextAlignmentProperty =
            DependencyProperty.Register("VerticalTextAlignment", typeof(VerticalAlignment), typeof(FlexToolBarBaseButton), new PropertyMetadata(VerticalAlignment.Center, new PropertyChangedCallback(VerticalTextAlignmentChangedCallback)));
        #endregion

        #region Event Declaration
        private RoutedEventHandler GotFocusEventInternal;
        protected event RoutedEventHandler GotFocus
        {
            add
            {
                RoutedEventHandler handler = GotFocusEventInternal;
                RoutedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RoutedEventHandler combined = (RoutedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref GotFocusEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                RoutedEventHandler handler = GotFocusEventInternal;
                RoutedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RoutedEventHandler removed = (RoutedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref GotFocusEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        private RoutedEventHandler LostFocusEventInternal;
        protected event RoutedEventHandler LostFocus
        {
            add
            {
                RoutedEventHandler handler = LostFocusEventInternal;
                RoutedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RoutedEventHandler combined = (RoutedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref LostFocusEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                RoutedEventHandler handler = LostFocusEventInternal;
                RoutedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RoutedEventHandler removed = (RoutedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref LostFocusEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private ItemDeletedEventHandler ItemDeletedEventInternal;
        internal event ItemDeletedEventHandler ItemDeletedEvent
        {
            add
            {
                ItemDeletedEventHandler handler = ItemDeletedEventInternal;
                ItemDeletedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ItemDeletedEventHandler combined = (ItemDeletedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemDeletedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                ItemDeletedEventHandler handler = ItemDeletedEventInternal;
                ItemDeletedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ItemDeletedEventHandler removed = (ItemDeletedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemDeletedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private VisibilityChangedEventHandler VisibilityChangedEventInternal;
        public event VisibilityChangedEventHandler VisibilityChangedEvent
        {
            add
            {
                VisibilityChangedEventHandler handler = VisibilityChangedEventInternal;
                VisibilityChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    VisibilityChangedEventHandler combined = (VisibilityChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref VisibilityChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                VisibilityChangedEventHandler handler = VisibilityChangedEventInternal;
                VisibilityChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    VisibilityChangedEventHandler removed = (VisibilityChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref VisibilityChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private ItemReplacedEventHandler ItemReplacedEventInternal;
        internal event ItemReplacedEventHandler ItemReplacedEvent
        {
            add
            {
                ItemReplacedEventHandler handler = ItemReplacedEventInternal;
                ItemReplacedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ItemReplacedEventHandler combined = (ItemReplacedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemReplacedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                ItemReplacedEventHandler handler = ItemReplacedEventInternal;
                ItemReplacedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ItemReplacedEventHandler removed = (ItemReplacedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ItemReplacedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private IconChangedEventHandler IconChangedEventInternal;
        internal event IconChangedEventHandler IconChangedEvent
        {
            add
            {
                IconChangedEventHandler handler = IconChangedEventInternal;
                IconChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IconChangedEventHandler combined = (IconChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IconChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                IconChangedEventHandler handler = IconChangedEventInternal;
                IconChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IconChangedEventHandler removed = (IconChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IconChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private IconSizeChangedEventHandler IconSizeChangedEventInternal;
        internal event IconSizeChangedEventHandler IconSizeChangedEvent
        {
            add
            {
                IconSizeChangedEventHandler handler = IconSizeChangedEventInternal;
                IconSizeChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IconSizeChangedEventHandler combined = (IconSizeChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IconSizeChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                IconSizeChangedEventHandler handler = IconSizeChangedEventInternal;
                IconSizeChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IconSizeChangedEventHandler removed = (IconSizeChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IconSizeChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private NameChangedEventHandler NameChangedEventInternal;
        internal event NameChangedEventHandler NameChangedEvent
        {
            add
            {
                NameChangedEventHandler handler = NameChangedEventInternal;
                NameChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    NameChangedEventHandler combined = (NameChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref NameChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                NameChangedEventHandler handler = NameChangedEventInternal;
                NameChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    NameChangedEventHandler removed = (NameChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref NameChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private FontChangedEventHandler FontChangedEventInternal;
        internal event FontChangedEventHandler FontChangedEvent
        {
            add
            {
                FontChangedEventHandler handler = FontChangedEventInternal;
                FontChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontChangedEventHandler combined = (FontChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                FontChangedEventHandler handler = FontChangedEventInternal;
                FontChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontChangedEventHandler removed = (FontChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private FontSizeChangedEventHandler FontSizeChangedEventInternal;
        internal event FontSizeChangedEventHandler FontSizeChangedEvent
        {
            add
            {
                FontSizeChangedEventHandler handler = FontSizeChangedEventInternal;
                FontSizeChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontSizeChangedEventHandler combined = (FontSizeChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontSizeChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                FontSizeChangedEventHandler handler = FontSizeChangedEventInternal;
                FontSizeChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontSizeChangedEventHandler removed = (FontSizeChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontSizeChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private FontStyleChangedEventHandler FontStyleChangedEventInternal;
        internal event FontStyleChangedEventHandler FontStyleChangedEvent
        {
            add
            {
                FontStyleChangedEventHandler handler = FontStyleChangedEventInternal;
                FontStyleChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontStyleChangedEventHandler combined = (FontStyleChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontStyleChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                FontStyleChangedEventHandler handler = FontStyleChangedEventInternal;
                FontStyleChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontStyleChangedEventHandler removed = (FontStyleChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontStyleChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private FontWeightChangedEventHandler FontWeightChangedEventInternal;
        internal event FontWeightChangedEventHandler FontWeightChangedEvent
        {
            add
            {
                FontWeightChangedEventHandler handler = FontWeightChangedEventInternal;
                FontWeightChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontWeightChangedEventHandler combined = (FontWeightChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontWeightChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                FontWeightChangedEventHandler handler = FontWeightChangedEventInternal;
                FontWeightChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontWeightChangedEventHandler removed = (FontWeightChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontWeightChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private FontColorChangedEventHandler FontColorChangedEventInternal;
        internal event FontColorChangedEventHandler FontColorChangedEvent
        {
            add
            {
                FontColorChangedEventHandler handler = FontColorChangedEventInternal;
                FontColorChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontColorChangedEventHandler combined = (FontColorChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontColorChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                FontColorChangedEventHandler handler = FontColorChangedEventInternal;
                FontColorChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    FontColorChangedEventHandler removed = (FontColorChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FontColorChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private IsCheckableChangedEventHandler IsCheckableChangedEventInternal;
        internal event IsCheckableChangedEventHandler IsCheckableChangedEvent
        {
            add
            {
                IsCheckableChangedEventHandler handler = IsCheckableChangedEventInternal;
                IsCheckableChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IsCheckableChangedEventHandler combined = (IsCheckableChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IsCheckableChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                IsCheckableChangedEventHandler handler = IsCheckableChangedEventInternal;
                IsCheckableChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    IsCheckableChangedEventHandler removed = (IsCheckableChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref IsCheckableChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private CheckedChangedEventHandler CheckedChangedEventInternal;
        internal event CheckedChangedEventHandler CheckedChangedEvent
        {
            add
            {
                CheckedChangedEventHandler handler = CheckedChangedEventInternal;
                CheckedChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    CheckedChangedEventHandler combined = (CheckedChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CheckedChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                CheckedChangedEventHandler handler = CheckedChangedEventInternal;
                CheckedChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    CheckedChangedEventHandler removed = (CheckedChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CheckedChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private AppearenceChangedEventHandler AppearenceChangedEventInternal;
        internal event AppearenceChangedEventHandler AppearenceChangedEvent
        {
            add
            {
                AppearenceChangedEventHandler handler = AppearenceChangedEventInternal;
                AppearenceChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    AppearenceChangedEventHandler combined = (AppearenceChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref AppearenceChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                AppearenceChangedEventHandler handler = AppearenceChangedEventInternal;
                AppearenceChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    AppearenceChangedEventHandler removed = (AppearenceChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref AppearenceChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        // For prop binding links
        private RelationChangedEventHandler RelationChangedEventInternal;
        internal event RelationChangedEventHandler RelationChangedEvent
        {
            add
            {
                RelationChangedEventHandler handler = RelationChangedEventInternal;
                RelationChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RelationChangedEventHandler combined = (RelationChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref RelationChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                RelationChangedEventHandler handler = RelationChangedEventInternal;
                RelationChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    RelationChangedEventHandler removed = (RelationChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref RelationChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        private ComboBoxLengthChangedEventHandler ComboBoxLengthChangedEventInternal;
        internal event ComboBoxLengthChangedEventHandler ComboBoxLengthChangedEvent
        {
            add
            {
                ComboBoxLengthChangedEventHandler handler = ComboBoxLengthChangedEventInternal;
                ComboBoxLengthChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ComboBoxLengthChangedEventHandler combined = (ComboBoxLengthChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ComboBoxLengthChangedEventInternal, combined, assumed);
                }
                while (handler != assumed);
            }
            remove
            {
                ComboBoxLengthChangedEventHandler handler = ComboBoxLengthChangedEventInternal;
                ComboBoxLengthChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ComboBoxLengthChangedEventHandler removed = (ComboBoxLengthChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref ComboBoxLengthChangedEventInternal, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        internal event OwnershipButtonChangedEventHandler OwnershipChangedEvent;
        #endregion

        protected FlexToolBarBaseButton m_OriginalButton;
        internal FlexBorder m_Border = new FlexBorder();

        protected bool m_bIsFocused = false;
        protected bool m_bHitWhenLeftButtonDown = false;
        bool m_bAlwaysShowBorder = false;
        bool m_bDiscarded = false;
        bool m_bSuspendLayout = false;

        protected bool m_bNeedRelayout = false;

        private Rect m_rectVisibleArea = Rect.Empty; // Which part of this button will be diplayed

        Brush m_brsFontBrush;

        // For animation
        protected System.Threading.Timer m_AnimationTimer = null;
        protected int m_nMaxAnimationSteps = 30;
        protected int m_nAnimationStep = 0;

        // The item that owns this item
        object m_Owner;

        // Contain composite sub-item IDs
        private List<long> m_nCompositeChildrenIds;

        #region Constructor/Class Events

        internal FlexToolBarBaseButton(FlexToolBarBaseButton originalButton, bool bPreview)
        {
            m_OriginalButton = originalButton;
            IsPreview = bPreview;

            Initialize();
        }

        internal FlexToolBarBaseButton(FlexToolBarBaseButton originalButton)
        {
            m_OriginalButton = originalButton;

            Initialize();
        }

        protected void OriginalButton_ChangedEvent(object sender, ItemChangedEventArgs e)
        {
            // Refresh if originalButton's properties
            //   get changed.
            Refresh();
        }
        protected virtual void OriginalButton_ItemReplacedEvent(object sender, ItemReplacedEventArgs e)
        {
            if (m_OriginalButton != null)
            {
                m_OriginalButton.ItemReplacedEvent -= OriginalButton_ItemReplacedEvent;
                m_OriginalButton.ItemDeletedEvent -= OriginalButton_ItemDeletedEvent;
                m_OriginalButton.IconChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IconSizeChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.NameChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontSizeChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontStyleChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontWeightChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IsCheckableChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.CheckedChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.AppearenceChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.RelationChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontColorChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.ComboBoxLengthChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IsEnabledChanged -= OriginalButton_IsEnabledChanged;
                m_OriginalButton.VisibilityChangedEvent -= OriginalButton_VisibilityChangedEvent;
            }

            m_OriginalButton = e.NewItem as FlexToolBarBaseButton;

            if (m_OriginalButton != null)
            {
                m_OriginalButton.ItemReplacedEvent += OriginalButton_ItemReplacedEvent;
                m_OriginalButton.ItemDeletedEvent += OriginalButton_ItemDeletedEvent;
                m_OriginalButton.IconChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IconSizeChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.NameChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontSizeChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontStyleChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontWeightChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IsCheckableChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.CheckedChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.AppearenceChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.RelationChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontColorChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.ComboBoxLengthChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IsEnabledChanged += OriginalButton_IsEnabledChanged;
                m_OriginalButton.VisibilityChangedEvent += OriginalButton_VisibilityChangedEvent;
            }
        }

        protected virtual void OriginalButton_ItemDeletedEvent(object sender, ItemDeletedEventArgs e)
        {
            m_OriginalButton = null;

            // Remove from item array
            TorsaVoToolItemManager.DeleteToolItemByID(this.ID);
        }

        internal FlexToolBarBaseButton()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
            if (m_OriginalButton != null)
            {
                m_OriginalButton.ItemReplacedEvent += OriginalButton_ItemReplacedEvent;
                m_OriginalButton.ItemDeletedEvent += OriginalButton_ItemDeletedEvent;
                m_OriginalButton.IconChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IconSizeChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.NameChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontSizeChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontStyleChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontWeightChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IsCheckableChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.CheckedChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.AppearenceChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.RelationChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.FontColorChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.ComboBoxLengthChangedEvent += OriginalButton_ChangedEvent;
                m_OriginalButton.IsEnabledChanged += OriginalButton_IsEnabledChanged;
                m_OriginalButton.VisibilityChangedEvent += OriginalButton_VisibilityChangedEvent;
            }

            // Generate unique ID for the item
            if ((!DesignMode) && (!IsPreview))
                ID = SystemManager.FlexParameters.GetNextToolItemID();

            // Create font brush
            FontBrush = new SolidColorBrush(FontColor);

            // Add item to item array
            TorsaVoToolItemManager.AddToolItem(this);

            Visibility = Visibility.Visible;

            // Get properties from original button
            Focusable = m_OriginalButton == null ? true : m_OriginalButton.Focusable;
            IsEnabled = m_OriginalButton == null ? true : m_OriginalButton.IsEnabled;

            // m_Border
            m_Border.Focusable = false;
            m_Border.IsHitTestVisible = false;

            // Event handlers
            this.LostFocus += FlexToolBarBaseButton_LostFocus;
            this.GotFocus += FlexToolBarBaseButton_GotFocus;
            this.IsEnabledChanged += FlexToolBarBaseButton_IsEnabledChanged;

            // Theme
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }

        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            // Update icon size
            IconSize = SystemManager.FlexParameters.ToolItemIconSize;

            // Update other properties
            FontSize = SystemManager.FlexParameters.ToolItemFontSize;
            FontStyle = SystemManager.FlexParameters.ToolItemFontStyle;
            FontWeight = SystemManager.FlexParameters.ToolItemFontWeight;
            FontColor = SystemManager.FlexParameters.ToolItemFontColor;
            Font = SystemManager.FlexParameters.ToolItemFont;

            UpdateBorder();

            Refresh();
        }

        protected void OriginalButton_VisibilityChangedEvent(object sender, VisibilityChangedEventArgs e)
        {
            Visibility = e.NewVisibility;
        }

        protected void OriginalButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsEnabled = (bool)e.NewValue;
        }

        public virtual void Destroy(bool bForced)
        {
            // See if user is permitted to destroy
            if ((!IsClonedItem) && (!bForced))
                return;

            Discarded = true;

            // Stop animation
            DestroyAnimationTimer();

            // Disconnect item from parent
            TallaTorUtil.DisConnectFromParent(this);

            // Detach event handlers
            if (m_OriginalButton != null)
            {
                m_OriginalButton.ItemReplacedEvent -= OriginalButton_ItemReplacedEvent;
                m_OriginalButton.ItemDeletedEvent -= OriginalButton_ItemDeletedEvent;
                m_OriginalButton.IconChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IconSizeChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.NameChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontSizeChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontStyleChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontWeightChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IsCheckableChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.CheckedChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.AppearenceChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.RelationChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.FontColorChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.ComboBoxLengthChangedEvent -= OriginalButton_ChangedEvent;
                m_OriginalButton.IsEnabledChanged -= OriginalButton_IsEnabledChanged;
                m_OriginalButton.VisibilityChangedEvent -= OriginalButton_VisibilityChangedEvent;
            }

            // Remove item from array
            TorsaVoToolItemManager.RemoveToolItem(this);

            this.LostFocus -= FlexToolBarBaseButton_LostFocus;
            this.GotFocus -= FlexToolBarBaseButton_GotFocus;
            this.IsEnabledChanged -= FlexToolBarBaseButton_IsEnabledChanged;

            // Detach from ResourcesManager
            ResourcesManager.ThemeChanged -= Resource_ThemeChanged;

            // Clear the items
            this.Children.Clear();

            // Clear composite ids
            CompositeChildrenIds = null;
        }

        protected void FlexToolBarBaseButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        protected virtual void FlexToolBarBaseButton_GotFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = true;
        }

        protected virtual void FlexToolBarBaseButton_LostFocus(object sender, RoutedEventArgs e)
        {
            IsFocused = false;
        }
        #endregion

        static FlexToolBarBaseButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new FrameworkPropertyMetadata(typeof(FlexToolBarBaseButton)));
            FocusableProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new UIPropertyMetadata(true));
            ClipToBoundsProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new FrameworkPropertyMetadata(false));

            MaxWidthProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));
            MaxHeightProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new FrameworkPropertyMetadata(Double.MaxValue, FrameworkPropertyMetadataOptions.OverridesInheritanceBehavior));

            // Hack
            VisibilityProperty.OverrideMetadata(typeof(FlexToolBarBaseButton), new FrameworkPropertyMetadata(new PropertyChangedCallback(VisibilityChangedCallback)));
        }

        #region System Responses
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            HitWhenLeftButtonDown = true;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            HitWhenLeftButtonDown = HitWhenLeftButtonDown && (Mouse.LeftButton == MouseButtonState.Pressed);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Clear tooltip
            ToolTip = null;
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (DesignMode)
                return null;

            return base.GetLayoutClip(layoutSlotSize);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            if (oldParent != null)
            {
                if (oldParent is FlexToolBar)
                {
                    FlexToolBar toolbar = oldParent as FlexToolBar;

                    toolbar.DockStyleChanged -= ParenToolBar_DockStyleChanged;
                }
            }

            if (this.Parent != null)
            {
                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar toolbar = this.Parent as FlexToolBar;

                    // In normal situations the button is created before
                    //    being inserted into the toolbar.  ParenToolBar_DockStyleChanged()
                    //    doesn't do anything thus far.  Here we manually call
                    //    ParenToolBar_DockStyleChanged() to make sure the button
                    //    properly adjust its visual when it is created after
                    //    being inserted into the toolbar (e.g., by BP dynamically).
                    toolbar.DockStyleChanged += new DockStyleChangedEventHandler(ParenToolBar_DockStyleChanged);

                    DockStyleChangedEventArgs e = new DockStyleChangedEventArgs(toolbar.ID);
                    e.PreDockStyle = FLEX_DOCKING_ALIGN.UNDEFINED;
                    e.NewDockStyle = toolbar.FlexDock;
                    ParenToolBar_DockStyleChanged(toolbar, e);
                }
            }

            // Add to or remove from visible array
            if (oldParent == null)
                TorsaVoToolItemManager.AddVisibleToolItem(this);
            else
                TorsaVoToolItemManager.RemoveVisibleToolItem(this);
        }

        protected virtual void ParenToolBar_DockStyleChanged(object Sender, DockStyleChangedEventArgs e)
        {
            if (e.NewDockStyle == FLEX_DOCKING_ALIGN.LEFT || e.NewDockStyle == FLEX_DOCKING_ALIGN.RIGHT)
                this.LayoutTransform = new ScaleTransform(1, 1);
            else
                this.LayoutTransform = new ScaleTransform(1, 1);
        }

        protected virtual void ReCalculateSize()
        {

        }

        #endregion

        #region Miscs

        public override void Refresh()
        {
            if (SuspendLayout)
            {
                m_bNeedRelayout = true;

                return;
            }

            base.Refresh();
        }

        public virtual Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
        {
            return new Size(Width, Height);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            PointHitTestResult result = new PointHitTestResult(this, hitTestParameters.HitPoint);

            if (DesignMode)
            {
                Rect bound = new Rect(0, 0, Width, Height);

                if (bound.Contains(hitTestParameters.HitPoint))
                    return result;

                return null;
            }

            return result;
        }
        #endregion

        #region Dependency Properties Callbacks

        // DependencyProperty "ToolTipTextProperty" changed callback
        private static void ToolTipTextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.ToolTipTextChangedCallback();
        }

        protected virtual void ToolTipTextChangedCallback()
        {

        }

        // DependencyProperty "TextProperty" changed callback
        private static void TextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.TextChangedCallback(e);
        }

        protected virtual void TextChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            UpdateText();

            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            ItemChangedEventArgs ee = new ItemChangedEventArgs();
            ee.OldSelectedItem = e.OldValue;
            ee.NewSelectedItem = e.NewValue;

            // User callback
            if (NameChangedEventInternal != null)
                NameChangedEventInternal(null, ee);

            // Notify Item Manager
            TorsaVoToolItemManager.ToolItemTextChanged(this, ee);
        }

        // DependencyProperty "HelpFileProperty" changed callback
        private static void HelpFileChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.HelpFileChangedCallback();
        }

        protected virtual void HelpFileChangedCallback()
        {

        }

        // DependencyProperty "HelpContextProperty" changed callback
        private static void HelpContextChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.HelpContextChangedCallback();
        }

        protected virtual void HelpContextChangedCallback()
        {

        }

        // DependencyProperty "CheckableProperty" changed callback
        private static void CheckableChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.CheckableChangedCallback(e);
        }

        protected virtual void CheckableChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            UpdateBorder();
            Refresh();

            if (IsCheckableChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                IsCheckableChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "CheckedProperty" changed callback
        private static void CheckedChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.CheckedChangedCallback(e);
        }

        protected virtual void CheckedChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            Refresh();

            if (CheckedChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                CheckedChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "ImageProperty" changed callback
        private static void OnIconChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.OnIconChangedCallback(e);
        }

        protected virtual void OnIconChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            ItemChangedEventArgs ee = new ItemChangedEventArgs();
            ee.OldSelectedItem = e.OldValue;
            ee.NewSelectedItem = e.NewValue;

            if (IconChangedEventInternal != null)
                IconChangedEventInternal(null, ee);

            // Notify Item Manager
            TorsaVoToolItemManager.ToolItemIconChanged(this, ee);
        }

        // DependencyProperty "IconSizeProperty" changed callback
        private static void IconSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.IconSizeChangedCallback(e);
        }

        protected virtual void IconSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (IconSizeChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                IconSizeChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "FontSizeProperty" changed callback
        private static void FontSizeChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.FontSizeChangedCallback(e);
        }

        protected virtual void FontSizeChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (FontSizeChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                FontSizeChangedEventInternal(null, ee);
            }

        }

        // DependencyProperty "FontStyleProperty" changed callback
        private static void FontStyleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.FontStyleChangedCallback(e);
        }

        protected virtual void FontStyleChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (FontStyleChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                FontStyleChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "FontProperty" changed callback
        private static void FontChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.FontChangedCallback(e);
        }

        protected virtual void FontChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (FontChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                FontChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "CommandIdentityProperty" changed callback
        private static void CommandIdentityChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.CommandIdentityChangedCallback();
        }

        protected virtual void CommandIdentityChangedCallback()
        {

        }

        // DependencyProperty "FontWeightProperty" changed callback
        private static void FontWeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.FontWeightChangedCallback(e);
        }

        protected virtual void FontWeightChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (FontWeightChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                FontWeightChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "FontColorProperty" changed callback
        private static void FontColorChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.FontColorChangedCallback(e);
        }

        protected virtual void FontColorChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // Create font brush
            FontBrush = new SolidColorBrush(FontColor);

            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (FontColorChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                FontColorChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "AppearenceProperty" changed callback
        private static void AppearenceChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.AppearenceChangedCallback(e);
        }

        protected virtual void AppearenceChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (AppearenceChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                AppearenceChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "RelationProperty" changed callback
        private static void RelationChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.RelationChangedCallback(e);
        }

        protected virtual void RelationChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            // Need recalculate button size if this property is changed
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }

            // User callback
            if (RelationChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                RelationChangedEventInternal(null, ee);
            }
        }

        // DependencyProperty "HorizontalTextAlignmentProperty" changed callback
        private static void HorizontalTextAlignmentChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.HorizontalTextAlignmentChangedCallback();
        }

        protected virtual void HorizontalTextAlignmentChangedCallback()
        {
            // Need recalculate button size
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        // DependencyProperty "VerticalTextAlignmentProperty" changed callback
        private static void VerticalTextAlignmentChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.VerticalTextAlignmentChangedCallback();
        }

        protected virtual void VerticalTextAlignmentChangedCallback()
        {
            // Need recalculate button size
            if (IsInitialized)
            {
                ReCalculateSize();
                Refresh();
            }
        }

        #endregion

        internal virtual void ClickAtItem()
        {

        }

        protected void RaiseGotFocus()
        {
            if (GotFocusEventInternal != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();

                GotFocusEventInternal(this, e);
            }
        }

        protected void RaiseLostFocus()
        {
            if (LostFocusEventInternal != null)
            {
                RoutedEventArgs e = new RoutedEventArgs();

                LostFocusEventInternal(this, e);
            }
        }

        internal virtual void MoveSelectedLeft()
        {
            if (this.Parent == null)
                return;

            if (this.Parent is FlexToolBar)
            {
                FlexToolBar toolbar = this.Parent as FlexToolBar;
                toolbar.MoveSelectedLeft(this);
            }
            else if (this.Parent is FlexMenu)
            {
                FlexMenu menu = this.Parent as FlexMenu;
                menu.MoveSelectedLeft(this);
            }
            else if (this.Parent is FlexRibbonMenu)
            {
                FlexRibbonMenu ribbonmenu = this.Parent as FlexRibbonMenu;
                ribbonmenu.MoveSelectedLeft(this);
            }
            else if (this.Parent is FlexDropDownMenu)
            {
                TallaTorUtil.MoveCursorToTheCenter(this);
            }
        }

        internal virtual void MoveSelectedRight()
        {
            if (this.Parent == null)
                return;

            if (this.Parent is FlexToolBar)
            {
                FlexToolBar toolbar = this.Parent as FlexToolBar;
                toolbar.MoveSelectedRight(this);
            }
            else if (this.Parent is FlexMenu)
            {
                FlexMenu menu = this.Parent as FlexMenu;
                menu.MoveSelectedRight(this);
            }
            else if (this.Parent is FlexRibbonMenu)
            {
                FlexRibbonMenu ribbonmenu = this.Parent as FlexRibbonMenu;
                ribbonmenu.MoveSelectedRight(this);
            }
        }

        #region Properties

        [Localizability(LocalizationCategory.ToolTip)]
        [Browsable(false)]
        public new object ToolTip
        {
            get
            {
                return null;
            }

            set
            {
                base.ToolTip = null;
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("ToolTip")]
        public string ToolTipText
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.ToolTipText;

                return (string)GetValue(ToolTipTextProperty);
            }

            set
            {
                string strLocal = value;

                if (value != null)
                {
                    int nRet = strLocal.IndexOf("\\r\\n");

                    if (nRet != -1)
                        strLocal = strLocal.Replace("\\r\\n", "\r\n");
                    else
                    {
                        // Check \n
                        nRet = strLocal.IndexOf("\\n");

                        if (nRet != -1)
                            strLocal = strLocal.Replace("\\n", "\n");
                    }
                }

                if (ToolTipText == strLocal)
                    return;

                SetValue(ToolTipTextProperty, strLocal);
            }
        }

        [Bindable(true)]
        [Category("Name")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public virtual string Text
        {
            get
            {
                if (DesignMode)
                    return (string)GetValue(TextProperty);

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.Text;

                string text = (string)GetValue(TextProperty);

                // Assign a default text to the button
                //   This is necessary because invisible button won't get NameChangedEvent
                //   that is triggered by AssignDefaultNameIfNecessary() of the Palette Notes panel.
                //   NameChangedEvent is only triggered by visible buttons that have name changes.
                //   That means the button need get into visible region first then get the
                //   NameChangedEvent to work right.
                //
                //   By assigning this value the button will keep having a name regardless its visibility.
                if (text == null && Icon == null)
                    return "Button";

                return text;
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        internal virtual void UpdateText()
        {
            // Globally eliminate \n and \r
            string strLocal = Text;

            if (strLocal != null)
            {
                // Check \r\n
                int nRet = strLocal.IndexOf("\\r\\n");

                if (nRet != -1)
                    strLocal = strLocal.Replace("\\r\\n", "\r\n");
                else
                {
                    // Check \n
                    nRet = strLocal.IndexOf("\\n");

                    if (nRet != -1)
                        strLocal = strLocal.Replace("\\n", "\n");
                }
            }

            if (strLocal == (string)GetValue(TextProperty))
                return;

            SetValue(TextProperty, strLocal);
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Help")]
        public string HelpFile
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.HelpFile;

                return (string)GetValue(HelpFileProperty);
            }

            set
            {
                SetValue(HelpFileProperty, value);
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Help")]
        public string HelpContext
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.HelpContext;

                return (string)GetValue(HelpContextProperty);
            }

            set
            {
                SetValue(HelpContextProperty, value);
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        public bool IsCheckable
        {
            get
            {
                if (Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu Menu = Parent as FlexDropDownMenu;

                    if (Menu.IsCheckable)
                        return true;
                }

                if (OriginalButton != null)
                    return OriginalButton.IsCheckable;

                bool checkable = (bool)GetValue(CheckableProperty);

                if (checkable)
                    return true;

                return checkable;
            }

            set
            {
                SetValue(CheckableProperty, value);
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        public virtual bool Checked
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.Checked;

                if (!IsCheckable)
                    return false;

                return (bool)GetValue(CheckedProperty);
            }

            set
            {
                SetValue(CheckedProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Image")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public virtual ImageSource Icon
        {
            get
            {
                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.Icon;

                return (ImageSource)GetValue(ImageProperty);
            }

            set
            {
                SetValue(ImageProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Image")]
        [Bindable(true)]
        public double IconSize
        {
            get
            {
                // Check global setting
                double? globalIconSize = TorsaVoToolItemManager.GetGlobalToolItemIconSize(this);

                if (globalIconSize != null)
                    return (double)globalIconSize;

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.IconSize;

                return (double)GetValue(IconSizeProperty);
            }

            set
            {
                SetValue(IconSizeProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public double FontSize
        {
            get
            {
                // Check global setting
                double? globalFontSize = TorsaVoToolItemManager.GetGlobalToolItemFontSize(this);

                if (globalFontSize != null)
                    return (double)globalFontSize;

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.FontSize;

                return (double)GetValue(FontSizeProperty);
            }

            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public FontWeight FontWeight
        {
            get
            {
                // Check global setting
                FontWeight? globalFontWeight = TorsaVoToolItemManager.GetGlobalToolItemFontWeight(this);

                if (globalFontWeight != null)
                    return (FontWeight)globalFontWeight;

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.FontWeight;

                return (FontWeight)GetValue(FontWeightProperty);
            }

            set
            {
                SetValue(FontWeightProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public Color FontColor
        {
            get
            {
                if (!DesignMode)
                {
                    // Check global setting
                    Color? globalFontColor = TorsaVoToolItemManager.GetGlobalToolItemFontColor(this);

                    if (globalFontColor != null)
                        return (Color)globalFontColor;

                    if (OriginalButton != null && !IsPreview)
                        return OriginalButton.FontColor;
                }

                return (Color)GetValue(FontColorProperty);
            }

            set
            {
                SetValue(FontColorProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public FontStyle FontStyle
        {
            get
            {
                // Check global setting
                FontStyle? globalFontStyle = TorsaVoToolItemManager.GetGlobalToolItemFontStyle(this);

                if (globalFontStyle != null)
                    return (FontStyle)globalFontStyle;

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.FontStyle;

                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }

        [Bindable(true)]
        [Category("Font")]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public FontFamily Font
        {
            get
            {
                // Check global setting
                FontFamily globalFont = TorsaVoToolItemManager.GetGlobalToolItemFont(this);

                if (globalFont != null)
                    return globalFont;

                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.Font;

                FontFamily font = (FontFamily)GetValue(FontProperty);

                return font;
            }

            set
            {
                SetValue(FontProperty, value);
            }
        }

        [Category("Command")]
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        public long CommandID
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.CommandID;

                // Check to see whether it is a shortcut for composite filters/items
                if ((CompositeChildrenIds != null) && (CompositeChildrenIds.Count > 1))
                {
                    FlexToolBarBaseButton baseFilter;
                    bool bFound = TorsaVoToolItemManager.GetToolItem(CompositeChildrenIds[0], out baseFilter);

                    if (bFound)
                        return baseFilter.CommandID;
                }

                return (long)GetValue(CommandIdentityProperty);
            }

            set
            {
                SetValue(CommandIdentityProperty, value);
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Layout")]
        public virtual ToolBarItemDisplayStyle Appearence
        {
            get
            {
                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.Appearence;

                if (Icon == null && Text != null)
                    return ToolBarItemDisplayStyle.Text;

                if (Text == null && Icon != null)
                    return ToolBarItemDisplayStyle.Image;

                if (Text == null && Icon == null)
                    return ToolBarItemDisplayStyle.None;

                return (ToolBarItemDisplayStyle)GetValue(AppearenceProperty);
            }

            set
            {
                SetValue(AppearenceProperty, value);
            }
        }

        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Layout")]
        public virtual TextImageRelation Relation
        {
            get
            {
                if (OriginalButton != null && !IsPreview)
                    return OriginalButton.Relation;

                return (TextImageRelation)GetValue(RelationProperty);
            }
            set
            {
                SetValue(RelationProperty, value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        public HorizontalAlignment HorizontalTextAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(HorizontalTextAlignmentProperty);
            }

            set
            {
                SetValue(HorizontalTextAlignmentProperty, value);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible)]
        [Category("Appearance")]
        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(VerticalTextAlignmentProperty);
            }

            set
            {
                SetValue(VerticalTextAlignmentProperty, value);
            }
        }

        [Browsable(false)]
        new public Geometry Clip
        {
            get
            {
                return base.Clip;
            }

            set
            {
                base.Clip = value;
            }

        }

        [Browsable(false)]
        new public bool Focusable
        {
            get
            {
                return base.Focusable;
            }
            set
            {
                base.Focusable = value;
            }
        }


        // Conceals width/height property
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [Category("Layout")]
        new public double Width
        {
            get
            {
                return base.Width;
            }

            set
            {
                base.Width = value;
            }
        }

        [Category("Layout")]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        new public double Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
            }
        }

        internal bool HasIcon
        {
            get
            {
                if (Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu menu = Parent as FlexDropDownMenu;

                    return menu.HasIcon;
                }

                return (Icon != null);
            }
        }

        internal bool LeftDown
        {
            get
            {
                if (TorsaVoToolItemManager.CustomizationMode)
                    return false;

                return ((Mouse.LeftButton == MouseButtonState.Pressed) && (Hit));
            }
        }

        internal bool HitWhenLeftButtonDown
        {
            get
            {
                return m_bHitWhenLeftButtonDown;
            }

            set
            {
                m_bHitWhenLeftButtonDown = value;
            }
        }

        internal virtual bool IsFocused
        {
            get
            {
                // Can't get focus if this button is not inside a menu or toolbar
                if (this.Parent == null)
                    return false;

                return m_bIsFocused;
            }

            set
            {
                // Can't get focus if this button is not inside a menu or toolbar
                if (this.Parent == null)
                    return;

                if (IsFocused == value)
                    return;

                m_bIsFocused = value;
            }
        }

        internal Rect VisibleArea
        {
            get
            {
                return m_rectVisibleArea;
            }

            set
            {
                if (m_rectVisibleArea == value)
                    return;

                m_rectVisibleArea = value;

                UpdateClipRegion();
                Refresh();
            }
        }

        internal virtual void UpdateClipRegion()
        {

        }

        internal virtual bool IsChild(DependencyObject obj)
        {
            if (obj == null)
                return false;

            // Check myself
            if (IsAncestorOf(obj))
                return true;

            return false;
        }

        internal object Container
        {
            get
            {
                // Get the top container
                if (this.Parent == null)
                    return null;

                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar Parent = this.Parent as FlexToolBar;

                    return Parent.Container;
                }
                else if (this.Parent is FlexMenu)
                {
                    FlexMenu Parent = this.Parent as FlexMenu;

                    return Parent.Container;
                }
                else if (this.Parent is FlexRibbonMenu)
                {
                    FlexRibbonMenu Parent = this.Parent as FlexRibbonMenu;

                    return Parent.Container;
                }

                return this.Parent;
            }
        }

        internal FlexToolBarBaseButton OriginalButton
        {
            get
            {
                return m_OriginalButton;
            }
        }

        internal virtual bool AlwaysShowBorder
        {
            get
            {
                return m_bAlwaysShowBorder || IsPreview;
            }

            set
            {
                m_bAlwaysShowBorder = value;

                UpdateBorder();
            }
        }

        internal virtual void UpdateBorder()
        {
            Refresh();
        }

        internal FLEX_DOCKING_ALIGN ParentDockStyle
        {
            get
            {
                FLEX_DOCKING_ALIGN align = FLEX_DOCKING_ALIGN.NONE;

                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar toolbar = this.Parent as FlexToolBar;

                    align = toolbar.FlexDock;
                }

                return align;
            }
        }

        // An item can be belonged to only one owner.
        internal object Owner
        {
            get
            {
                return m_Owner;
            }
            set
            {
                // just in case
                if (m_Owner == value)
                    return;

                object oldOwner = m_Owner;

                m_Owner = value;

                // Invoke callback if it has binding link
                if (OwnershipChangedEvent != null)
                {
                    ValueChangedEventArgs<object> ee = new ValueChangedEventArgs<object>();

                    ee.OldValue = oldOwner;
                    ee.NewValue = value;

                    OwnershipChangedEvent(this, ee);
                }
            }
        }

        public virtual bool IsSubMenu
        {
            get
            {
                return false;
            }
            internal set
            {

            }
        }

        [Browsable(false)]
        protected bool Discarded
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

        [Browsable(false)]
        protected Brush FontBrush
        {
            get
            {
                if (!DesignMode)
                {
                    // Check global setting
                    Brush GlobalFontBrush = TorsaVoToolItemManager.GetGlobalToolItemFontBrush(this);

                    if (GlobalFontBrush != null)
                        return GlobalFontBrush;

                    if (OriginalButton != null && !IsPreview)
                        return OriginalButton.FontBrush;
                }

                return m_brsFontBrush;
            }

            set
            {
                m_brsFontBrush = value;
            }
        }

        internal List<long> CompositeChildrenIds
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.CompositeChildrenIds;

                return m_nCompositeChildrenIds;
            }

            set
            {
                if (OriginalButton != null)
                {
                    OriginalButton.CompositeChildrenIds = value;

                    return;
                }

                CompositeChildrenChanging();

                if (m_nCompositeChildrenIds != null)
                    m_nCompositeChildrenIds.Clear();

                if (value != null)
                {
                    if (m_nCompositeChildrenIds == null)
                        m_nCompositeChildrenIds = new List<long>();

                    m_nCompositeChildrenIds.AddRange(value);
                }

                CompositeChildrenChanged();
            }
        }

        internal ContainerType ToolItemContainerType
        {
            get
            {
                if (Parent == null)
                    return ContainerType.UNKNOWN;

                if (Parent is FlexToolBar)
                    return ContainerType.TOOLBAR;
                else if (Parent is FlexMenu)
                    return ContainerType.MENU;
                else if (Parent is FlexRibbonMenu || Parent is FlexRibbonStrip)  // "strip" is a fake ribbonmenu
                    return ContainerType.RIBBONMENU;
                else if (Parent is ContextMenuDropDown)
                    return ContainerType.CONTEXTMENU;
                else if (Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu DropDownMenu = Parent as FlexDropDownMenu;

                    FlexDropDownMenu RootDropDownMenu = DropDownMenu.RootDropDownMenu();

                    if (RootDropDownMenu.AssociatedElement != null && RootDropDownMenu.AssociatedElement is FlexToolBarBaseButton)
                    {
                        FlexToolBarBaseButton button = RootDropDownMenu.AssociatedElement as FlexToolBarBaseButton;

                        return button.ToolItemContainerType;
                    }
                }

                return ContainerType.UNKNOWN;
            }

        }

        internal virtual bool InsideContainerPreviewer
        {
            get
            {
                if (this.Parent == null)
                    return false;

                if (this.Parent is FlexToolBar)
                {
                    FlexToolBar toolbar = this.Parent as FlexToolBar;
                    return toolbar.InsideContainerPreviewer;
                }
                else if (this.Parent is FlexMenu)
                {
                    FlexMenu menu = this.Parent as FlexMenu;
                    return menu.InsideContainerPreviewer;
                }
                else if (this.Parent is FlexRibbonMenu)
                {
                    FlexRibbonMenu ribbonmenu = this.Parent as FlexRibbonMenu;

                    return ribbonmenu.InsideContainerPreviewer;
                }
                else if (Parent is FlexDropDownMenu)
                {
                    FlexDropDownMenu menu = Parent as FlexDropDownMenu;

                    return menu.InsideContainerPreviewer;
                }
                else if (Parent is FlexRibbonStrip)
                {
                    FlexRibbonStrip strip = Parent as FlexRibbonStrip;

                    return strip.InsideContainerPreviewer;
                }

                return false;
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public override object Tag
        {
            get
            {
                if (OriginalButton != null)
                    return OriginalButton.Tag;

                return base.Tag;
            }

            set
            {
                if (OriginalButton != null)
                {
                    OriginalButton.Tag = value;

                    return;
                }

                base.Tag = value;
            }
        }

        internal bool SuspendLayout
        {
            get
            {
                return m_bSuspendLayout;
            }

            set
            {
                if (m_bSuspendLayout == value)
                    return;

                m_bSuspendLayout = value;

                if ((!m_bSuspendLayout) && (m_bNeedRelayout))
                {
                    m_bNeedRelayout = false;

                    ReCalculateSize();
                    Refresh();
                }
            }
        }
        #endregion

        #region Animation stuffs

        internal void AnimateHitItem()
        {
            if (!IsEnabled)
                return;

            CreateAnimationTimer();
        }

        internal void CreateAnimationTimer()
        {
            if (m_AnimationTimer != null)
                return;

            TorsaVoToolItemManager.AddAnimatingItem(this);

            System.Threading.TimerCallback tcb = AnimationTimer_Elapsed;

            m_AnimationTimer = new System.Threading.Timer(tcb);

            m_AnimationTimer.Change(SystemManager.FlexParameters.RefreshingAnimationInterval, SystemManager.FlexParameters.RefreshingAnimationInterval);
        }

        internal void DestroyAnimationTimer()
        {
            if (m_AnimationTimer == null)
                return;

            TorsaVoToolItemManager.RemoveAnimatingItem(this);

            m_AnimationTimer.Change(-1, -1);
            m_AnimationTimer.Dispose();

            m_AnimationTimer = null;
        }

        internal void AnimationTimer_Elapsed(Object sender)
        {
            // Animation timer may have been destroyed, currently running callbacks will still get called.
            //   Though destroyed the timer reference is still valid .
            if (m_AnimationTimer == null)
                return;

            // We have to invoke it from the main ui thread.
            //   This is needed when timer get called from a thread other then the ui thread such as when
            //   the line animation is occurring.
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                DoAnimation(this);
            }));
        }

        internal static void DoAnimation(FlexToolBarBaseButton button)
        {
            // Update animation
            if (button.Hit)
                ++button.AnimationStep;
            else
                --button.AnimationStep;
        }

        internal int AnimationStep
        {
            get
            {
                return m_nAnimationStep;
            }

            set
            {
                m_nAnimationStep = value;

                // Out of bound, stop animation
                if (m_nAnimationStep > m_nMaxAnimationSteps || m_nAnimationStep < 0)
                {
                    DestroyAnimationTimer();

                    // Adjust the step back into [0, max] range
                    if (m_nAnimationStep > m_nMaxAnimationSteps)
                        m_nAnimationStep = m_nMaxAnimationSteps;

                    if (m_nAnimationStep < 0)
                        m_nAnimationStep = 0;
                }

                CreateBackgroundForAnimatedItem();
            }

        }

        // Will be overridden if other animation algorithm is used
        // Background color should be overridden
        internal virtual void CreateBackgroundForAnimatedItem()
        {
            int nTransparency = m_nAnimationStep * 255 / m_nMaxAnimationSteps;

            if (nTransparency <= 0)
                Background = null;
            else
            {
                bool bVertical = false;

                // With this flag, we can speed processing of vertical tool bar.
                // For vertical tool bar, icon is not really rotated
                // Instead the width and height of the button get exchanged.
                FlexToolBar bar;

                if (Parent is FlexToolBar)
                {
                    bar = Parent as FlexToolBar;

                    bVertical = (!DesignMode) && ((bar.FlexDock == FLEX_DOCKING_ALIGN.LEFT) || (bar.FlexDock == FLEX_DOCKING_ALIGN.RIGHT));
                }

                Brush brush = SystemManager.FlexBrushes.ToolItemBackgroundAnimatedBrush.Clone();

                if (brush is LinearGradientBrush)
                {
                    LinearGradientBrush lgb = brush as LinearGradientBrush;

                    int nCount = lgb.GradientStops.Count;

                    for (int i = 0; i < nCount; ++i)
                    {
                        GradientStop gs = lgb.GradientStops[i];
                        Color color = gs.Color;

                        lgb.GradientStops[i].Color = Color.FromArgb((byte)nTransparency, color.R, color.G, color.B);
                    }


                    if (bVertical)
                    {
                        lgb.StartPoint = new Point(lgb.StartPoint.Y, lgb.StartPoint.X);
                        lgb.EndPoint = new Point(lgb.EndPoint.Y, lgb.EndPoint.X);
                    }

                    brush = lgb;
                }
                else if (brush is SolidColorBrush)
                {
                    SolidColorBrush scb = brush as SolidColorBrush;

                    scb.Color = Color.FromArgb((byte)nTransparency, scb.Color.R, scb.Color.G, scb.Color.B);

                    brush = scb;
                }

                Background = brush;
            }

            // Updates those parts depending on our background
            Refresh();
        }
        #endregion

        internal bool IsClonedItem
        {
            get
            {
                return m_OriginalButton != null;
            }
        }

        internal virtual bool Search(string csSearchContent, ref List<SearchItemInfo> lsFoundResults)
        {
            SearchItemInfo info = new SearchItemInfo();

            // We search text, help context
            string csToSearch = this.Text;
            int index = -1;

            if (csToSearch != null)
            {
                csToSearch = csToSearch.ToUpper();

                // Remove & because they're noise.
                TallaTorUtil.RemoveAmpersand(ref csToSearch);

                // Remove \n because they're noise.
                TallaTorUtil.RemoveNewLine(ref csToSearch);

                index = csToSearch.IndexOf(csSearchContent);

                if (index != -1)
                {
                    info.Add(this.Text);
                    info.Button = this;
                    info.ToolTip = ToolTipText;
                    info.HelpContext = HelpContext;

                    lsFoundResults.Add(info);

                    // We're done here
                    return true;
                }
            }

            // Search tool tips
            csToSearch = ToolTipText;
            if (csToSearch != null)
            {
                csToSearch = csToSearch.ToUpper();

                index = csToSearch.IndexOf(csSearchContent);

                if (index != -1)
                {
                    info.Add(this.Text);
                    info.Button = this;
                    info.ToolTip = ToolTipText;
                    info.HelpContext = HelpContext;

                    lsFoundResults.Add(info);

                    // We're done here
                    return true;
                }
            }

            // Search help context
            csToSearch = HelpContext;
            if (csToSearch != null)
            {
                csToSearch = csToSearch.ToUpper();

                index = csToSearch.IndexOf(csSearchContent);

                if (index != -1)
                {
                    info.Add(this.Text);
                    info.Button = this;
                    info.ToolTip = ToolTipText;
                    info.HelpContext = HelpContext;

                    lsFoundResults.Add(info);

                    // We're done here
                    return true;
                }
            }

            return false;
        }

        internal virtual void StopAnimation()
        {

        }

        internal virtual void HookupItemReplacedEvent(UIElement newItem)
        {
            if (newItem is FlexToolBarBaseButton)
            {
                FlexToolBarBaseButton button = newItem as FlexToolBarBaseButton;

                button.Owner = Owner;
            }

            if (ItemReplacedEventInternal != null)
            {
                ItemReplacedEventArgs ee = new ItemReplacedEventArgs();

                ee.OldItem = this;
                ee.NewItem = newItem;

                ItemReplacedEventInternal(this, ee);
            }
        }

        internal virtual void HookupItemDeletedEvent()
        {
            if (ItemDeletedEventInternal != null)
            {
                ItemDeletedEventArgs ee = new ItemDeletedEventArgs();

                ee.ItemDeleted = this;

                ItemDeletedEventInternal(this, ee);
            }
        }
        #region DependencyProperty Coerces
        // DependencyProperty "CommandIdentityProperty" coercion
        private static object CoerceCommandIdentity(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceCommandIdentity(sender, value);
        }

        protected virtual object OnCoerceCommandIdentity(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null)
                return OriginalButton.CommandID;

            return value;
        }

        // DependencyProperty "ToolTipTextProperty" coercion
        private static object CoerceToolTipText(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceToolTipText(sender, value);
        }

        protected virtual object OnCoerceToolTipText(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null)
                return OriginalButton.ToolTipText;

            return value;
        }

        // DependencyProperty "TextProperty" coercion
        private static object CoerceText(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceText(sender, value);
        }

        protected virtual object OnCoerceText(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.Text;

            return value;
        }

        // DependencyProperty "HelpFileProperty" coercion
        private static object CoerceHelpFile(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceHelpFile(sender, value);
        }

        protected virtual object OnCoerceHelpFile(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null)
                return OriginalButton.HelpFile;

            return value;
        }

        // DependencyProperty "HelpContextProperty" coercion
        private static object CoerceHelpContext(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceHelpContext(sender, value);
        }

        protected virtual object OnCoerceHelpContext(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null)
                return OriginalButton.HelpContext;

            return value;
        }

        // DependencyProperty "CheckableProperty" coercion
        private static object CoerceCheckable(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceCheckable(sender, value);
        }

        protected virtual object OnCoerceCheckable(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null)
                return OriginalButton.IsCheckable;

            return value;
        }

        // DependencyProperty "ImageProperty" coercion
        private static object CoerceIcon(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceIcon(sender, value);
        }

        protected virtual object OnCoerceIcon(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.Icon;

            return value;
        }

        // DependencyProperty "IconSizeProperty" coercion
        private static object CoerceIconSize(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceIconSize(sender, value);
        }

        protected virtual object OnCoerceIconSize(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            double iconsize = (double)value;

            if (OriginalButton != null && !IsPreview)
                iconsize = OriginalButton.IconSize;

            return Math.Max(8, iconsize);
        }

        // DependencyProperty "FontSizeProperty" coercion
        private static object CoerceFontSize(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceFontSize(sender, value);
        }

        protected virtual object OnCoerceFontSize(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.FontSize;

            return value;
        }

        // DependencyProperty "FontStyleProperty" coercion
        private static object CoerceFontStyle(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceFontStyle(sender, value);
        }

        protected virtual object OnCoerceFontStyle(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.FontStyle;

            return value;
        }

        // DependencyProperty "FontWeightProperty" coercion
        private static object CoerceFontWeight(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceFontWeight(sender, value);
        }

        protected virtual object OnCoerceFontWeight(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.FontWeight;

            return value;
        }

        // DependencyProperty "FontProperty" coercion
        private static object CoerceFont(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceFont(sender, value);
        }

        protected virtual object OnCoerceFont(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.Font;

            return value;
        }

        // DependencyProperty "AppearenceProperty" coercion
        private static object CoerceAppearence(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceAppearence(sender, value);
        }

        protected virtual object OnCoerceAppearence(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.Appearence;

            return value;
        }

        // DependencyProperty "RelationProperty" coercion
        private static object CoerceRelation(DependencyObject sender, object value)
        {
            if (!(sender is FlexToolBarBaseButton))
                return value;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            return current.OnCoerceRelation(sender, value);
        }

        protected virtual object OnCoerceRelation(DependencyObject sender, object value)
        {
            if (DesignMode)
                return value;

            if (OriginalButton != null && !IsPreview)
                return OriginalButton.Relation;

            return value;
        }
        #endregion

        protected void InvokeComboBoxLengthChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (ComboBoxLengthChangedEventInternal != null)
            {
                ItemChangedEventArgs ee = new ItemChangedEventArgs();
                ee.OldSelectedItem = e.OldValue;
                ee.NewSelectedItem = e.NewValue;

                ComboBoxLengthChangedEventInternal(null, ee);
            }
        }

        protected virtual void CompositeChildrenChanging()
        {

        }

        protected virtual void CompositeChildrenChanged()
        {

        }

        protected void ExecuteSecondaryCompositeCommands()
        {
            if ((CompositeChildrenIds == null) || (CompositeChildrenIds.Count <= 1))
                return;

            // Execute other commands except the first one
            long[] remainIDs = new long[CompositeChildrenIds.Count - 1];
            CompositeChildrenIds.CopyTo(1, remainIDs, 0, remainIDs.Length);

            for (int i = 0; i < remainIDs.Length; ++i)
            {
                long nID = remainIDs[i];

                FlexToolBarBaseButton Filter;
                bool bFound = TorsaVoToolItemManager.GetToolItem(nID, out Filter);

                if (bFound)
                {
                    FlexToolBarBaseButton button = TorsaVoToolItemManager.GetOriginalButton(Filter);

                    if (button != null && button.IsEnabled)
                    {
                        if (button is FlexToolBarButton)
                        {
                            FlexToolBarButton Button = button as FlexToolBarButton;
                            Button.RaiseClickEvent();
                        }
                        else if (button is BaseDropDownButton)
                        {
                            BaseDropDownButton Button = button as BaseDropDownButton;
                            Button.RaiseClickEvent(null);
                        }
                    }
                }
            }
        }

        protected override void IdentityChangedEvent(DependencyPropertyChangedEventArgs e)
        {
            if (DesignMode)
                return;

            // Dummy button refresh its id automatically
            if (OriginalButton != null)
                return;

            // Remove item id from current array
            long nOldID = (long)e.OldValue;

            TorsaVoToolItemManager.RemoveToolItem(nOldID);

            // Add item id into current array
            TorsaVoToolItemManager.AddToolItem(this);

            // Remove item id from visible array
            TorsaVoToolItemManager.RemoveVisibleToolItem(nOldID);

            if (this.Parent != null)
                TorsaVoToolItemManager.AddVisibleToolItem(this);

            // Adjust global unique id to avoid collisions
            if (ID >= SystemManager.FlexParameters.NextToolItemID)
            {
                // Next id should +1 to skip this occupied id
                SystemManager.FlexParameters.SetNextToolItemID(ID + 1);
            }
            else
            {
                // Check if id has been assigned conflict ranges used by TallaTor
                if (!CreatedByTallaTorSuite && ID < FlexConstants.m_nUserDefinedControlStartID)
                {
                    string csError = "The assigned tool item ID " + ID.ToString() + " is within the system reserved range ( 0 to " + FlexConstants.m_nReservedControlEndID.ToString() + " ).\n\nPlease select other number as a tool item ID!";

                    MessageBox.Show(csError, "Error!", MessageBoxButton.OK, MessageBoxImage.Stop);

                    throw new Exception(csError);
                }
            }
        }

        // If a tool item reports overwhelming visibility to its parent,
        //   we should inform the parent to correct its visibility.
        protected virtual void VisibilityChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            if (VisibilityChangedEventInternal != null)
            {
                VisibilityChangedEventArgs ee = new VisibilityChangedEventArgs();

                ee.OldVisibility = (Visibility)e.OldValue;
                ee.NewVisibility = (Visibility)e.NewValue;

                VisibilityChangedEventInternal(this, ee);
            }
        }

        private static void VisibilityChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FlexToolBarBaseButton))
                return;

            FlexToolBarBaseButton current = sender as FlexToolBarBaseButton;
            current.VisibilityChangedCallback(e);
        }
    }
}
