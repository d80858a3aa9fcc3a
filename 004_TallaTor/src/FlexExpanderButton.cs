/*
 * Caption button that keeps a boolean Expanded dependency property and flips it each time the base
 * class calls HookupEvent. Any change to Expanded goes through a static callback to an overridable
 * instance method, which repaints. GetAdditionalInformation turns the current state into the info
 * value the base class reads.
 */
using System.Windows;
using System.ComponentModel;
using Microsoft.Win32;


namespace TallaTor
{
    [DesignTimeVisible(false)]
    class FlexExpanderButton : MDICaptionButton
    {
        #region Initialize

        public FlexExpanderButton()
        {
            // Tags this instance as the expander kind of caption button through the base-class ID
            // field.
            m_nButtonID = CAPTION_BUTTONS_ID.CAPTION_BUTTON_EXPANDER;
        }

        static FlexExpanderButton()
        {
            FlexExpanderButton.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexExpanderButton), new FrameworkPropertyMetadata(typeof(FlexExpanderButton)));

            // Default is false, so a new button reports EXPANDER_BUTTON_SHOW_FEWER until it is
            // first toggled.
            ExpandedProperty = DependencyProperty.Register("Expanded", typeof(bool),
                typeof(FlexExpanderButton), new PropertyMetadata(false, new PropertyChangedCallback(ExpandedChangedEvent)));
        }

        #endregion Initialize

        #region Properties

        protected static readonly DependencyProperty ExpandedProperty;
        [System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Bindable(true),
        System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool Expanded
        {
            get
            {
                return (bool)GetValue(ExpandedProperty);
            }
            set
            {
                SetValue(ExpandedProperty, value);
            }
        }

        private static void ExpandedChangedEvent(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Only FlexExpanderButton senders are forwarded to the instance handler.
            if (!(sender is FlexExpanderButton)) return;

            FlexExpanderButton expanderButton = sender as FlexExpanderButton;
            expanderButton.ExpandedChangedEvent();
        }

        /// <summary>
        /// Subclasses can override this to react to a change; the base behavior only repaints.
        /// </summary>
        protected virtual void ExpandedChangedEvent()
        {
            Refresh();
        }

        #endregion Properties

        #region Behaviors

        internal override BUTTON_ADDITIONAL_INFO GetAdditionalInformation()
        {
            BUTTON_ADDITIONAL_INFO nAdditional = (BUTTON_ADDITIONAL_INFO)(-1);

            // true maps to EXPANDER_BUTTON_SHOW_MORE and false to EXPANDER_BUTTON_SHOW_FEWER.
            nAdditional = Expanded ? BUTTON_ADDITIONAL_INFO.EXPANDER_BUTTON_SHOW_MORE : BUTTON_ADDITIONAL_INFO.EXPANDER_BUTTON_SHOW_FEWER;

            return nAdditional;
        }

        protected override void HookupEvent()
        {
            bool bExpanded = Expanded;
            // The state is flipped before base.HookupEvent runs, so the base handler already sees
            // the new Expanded value and its matching additional info.
            Expanded = !bExpanded;
            Refresh();

            base.HookupEvent();
        }

        #endregion Behaviors
    }
}
