/*
 * A toolbar item that holds an editable text box (m_TextBox) and a gray italic placeholder box
 * (m_SecondaryTextBox). The placeholder shows the item's Text while Content is empty, and the two
 * boxes are swapped on focus and content changes. When the parent FlexToolBar is docked left or
 * right, neither box is laid out inline: the item shows an icon, and the edit box is expanded by a
 * click or by a hover that a thread-pool timer detects and marshals to the UI dispatcher. Clone
 * items that have an OriginalButton, and composite items, listen to the TextChanged of their
 * source item's BaseTextBox. They copy text both ways through the Content property, whose
 * equal-value check ends the echo. Layout runs MeasureSize, then MeasureOverride, which sizes the
 * active box to TextBoxLength, then ArrangeOverride, which places it beside the icon according to
 * Appearence and Relation. Most input and drag events are passed to TallaTorUtil.ExecuteCommand
 * tagged with a COMMAND_EVENT value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using Microsoft.Windows.Design;

namespace TallaTor
{
    /// <summary>
    /// Icon, Appearence, Relation and, outside preview, TextBoxLength read from the OriginalButton
    /// when there is one, so a clone's own values for these are ignored.
    /// </summary>
    [ToolboxBrowsable(true)]
    [ToolboxItem(true)]
    public class FlexToolBarTextBox : FlexToolBarBaseButton
    {
        #region Public Events

        /// <summary>
        /// Signature of HitReturn; the handler receives a new empty EventArgs, not the key event.
        /// </summary>
        public delegate void HitReturnEventhandler(object sender, EventArgs e);

        /// <summary>
        /// Raised from OnKeyUp when the released key is Enter, after the KEY_UP command has run.
        /// </summary>
        public event HitReturnEventhandler HitReturn;

        /// <summary>
        /// Re-raised from TextBox_SelectionChanged with this item, not the inner edit box, as
        /// sender.
        /// </summary>
        public event RoutedEventHandler SelectionChanged;

        /// <summary>
        /// Raised at the end of TextBox_TextChanged, after Content and any source item have been
        /// updated.
        /// </summary>
        public event TextChangedEventHandler ContentChanged;	

        #endregion
        
        #region Private Fileds

        /// <summary>
        /// Due time and repeat period, in milliseconds, of the hover timer. A hover counts when the
        /// mouse has not moved between two ticks.
        /// </summary>
        private int m_nHoverTimerInterval = 500;
        /// <summary>
        /// The real editing box; its Text is the storage behind Content, and the pass-through APIs
        /// below act only on this box.
        /// </summary>
        private FlexBaseTextBox m_TextBox = new FlexBaseTextBox();
        /// <summary>
        /// Placeholder that shows Text while Content is empty. The swap code removes it from
        /// Children before adding m_TextBox, and the other way round.
        /// </summary>
        private TextBox m_SecondaryTextBox = new TextBox();
        /// <summary>
        /// Baseline for hover detection. It starts as NaN, which never equals a real position, and
        /// CreateMouseHoverTimer resets it on every start.
        /// </summary>
        private Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
        /// <summary>
        /// Runs on a thread-pool thread; its callback only queues DetectMouseHover on the UI
        /// dispatcher.
        /// </summary>
        private System.Threading.Timer m_MouseHoverTimer;
        /// <summary>
        /// One-shot delay used by drop-down items to close an open sibling submenu 500 ms after the
        /// mouse enters.
        /// </summary>
        private System.Threading.Timer m_ShowDelayTimer;
        private bool m_bMultiLine;
        /// <summary>
        /// Last value written through AcceptsTab; the setter compares against this, while the
        /// getter reads the edit box.
        /// </summary>
        private bool m_bAcceptsTab;

        #endregion
        
        #region Constructor

        /// <summary>
        /// Clone constructor. Besides the base copy, it takes MultiLine and Content from the
        /// original when that is also a text box.
        /// </summary>
        internal FlexToolBarTextBox( FlexToolBarBaseButton originalButton, bool bPreview )
			: base( originalButton, bPreview )
        {
            if( originalButton != null && originalButton is FlexToolBarTextBox )
            {
                FlexToolBarTextBox textbox = originalButton as FlexToolBarTextBox;
                CopyPropertiesFrom( textbox );
            }
        }

        /// <summary>
        /// Same as the constructor above, without the preview flag.
        /// </summary>
        internal FlexToolBarTextBox( FlexToolBarBaseButton originalButton )
			: base( originalButton )
        {
            if( originalButton != null && originalButton is FlexToolBarTextBox )
            {
                FlexToolBarTextBox textbox = originalButton as FlexToolBarTextBox;
                CopyPropertiesFrom( textbox );
            }
        }

        /// <summary>
        /// Plain constructor for designer and markup use; all wiring happens in Initialize.
        /// </summary>
        public FlexToolBarTextBox()
            : base()
        {	
        }

        #endregion
        
        #region Public Methods

        /// <summary>
        /// Sets the default size from the theme, subscribes to the text source that this item
        /// mirrors, prepares the placeholder and hooks the edit-box and self events. Destroy
        /// removes the same subscriptions.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Width = SystemManager.FlexParameters.TextBoxSize.Width;
            Height = SystemManager.FlexParameters.TextBoxSize.Height;

            // The text source is the original itself when it has no composite list, or the first
            // composite child of the original when that list has more than one id. With a list of
            // zero or one id nothing is hooked.
            if( OriginalButton != null && OriginalButton is FlexToolBarTextBox )
            {
                if( OriginalButton.CompositeChildrenIds == null )
                {
                    FlexToolBarTextBox textbox = OriginalButton as FlexToolBarTextBox;
                    textbox.BaseTextBox.TextChanged += TextBox_TextChanged;
                }
                else if( OriginalButton.CompositeChildrenIds != null && OriginalButton.CompositeChildrenIds.Count > 1 )
                {
                    FlexToolBarBaseButton baseButton = null;
                    // When GetToolItem finds no item for the id, no source is hooked.
                    if( TorsaVoToolItemManager.GetToolItem( OriginalButton.CompositeChildrenIds[ 0 ], out baseButton ) )
                    {
                        if( baseButton != null && baseButton is FlexToolBarTextBox )
                        {
                            FlexToolBarTextBox textbox = baseButton as FlexToolBarTextBox;
                            textbox.BaseTextBox.TextChanged += TextBox_TextChanged;
                        }
                    }
                }
            }

            // Later changes to Text reach the placeholder through TextChangedCallback.
            m_SecondaryTextBox.Text = Text;
            m_SecondaryTextBox.Foreground = new SolidColorBrush( Colors.Gray );
            m_SecondaryTextBox.FontStyle = FontStyles.Italic;
            m_SecondaryTextBox.GotFocus += SecondaryTextBox_GotFocus;

            m_TextBox.Container = this;
            // Mouse down and up only trigger Refresh, so the pressed inset in OnRender and
            // DrawIcon is redrawn.
            m_TextBox.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
            m_TextBox.PreviewMouseLeftButtonUp += TextBox_PreviewMouseLeftButtonUp;
            m_TextBox.MouseLeave += TextBox_MouseLeave;
            m_TextBox.SelectionChanged += TextBox_SelectionChanged;
            m_TextBox.TextChanged += TextBox_TextChanged;
            m_TextBox.GotFocus += TextBox_GotFocus;
            m_TextBox.LostFocus += TextBox_LostFocus;

            // These three self-handlers are also removed at the end of Destroy.
            this.SizeChanged += FlexToolBarTextBox_SizeChanged;
            this.IsEnabledChanged += FlexToolBarTextBox_IsEnabledChanged;
            this.Loaded += FlexToolBarTextBox_Loaded;
        }

        /// <summary>
        /// Resets the length to the current theme width before the base handler runs. Setting it
        /// fires TextBoxLengthChangedEvent, which resizes the edit box and calls ReCalculateSize.
        /// </summary>
        protected override void Resource_ThemeChanged( object sender, ThemeChangedEventArgs e )
        {
            TextBoxLength = SystemManager.FlexParameters.TextBoxSize.Width;

            base.Resource_ThemeChanged( sender, e );
        }

        /// <summary>
        /// Tears down in reverse of Initialize: timers are stopped first, then base cleanup runs,
        /// then every subscription made in Initialize is removed. The source item is looked up
        /// again the same way as in Initialize.
        /// </summary>
        public override void Destroy( bool bForced )
        {
            // Items that are not clones survive unless the destroy is forced, so a shared original
            // stays alive when its clones are destroyed.
            if( !IsClonedItem && !bForced )
                return;

            // StopAnimation also disposes the hover timer and stops the edit box's animation.
            StopAnimation();
            DestroyAnimationTimer();
            DestroyShowDelayTimer();

            base.Destroy( bForced );

            if( OriginalButton != null && OriginalButton is FlexToolBarTextBox )
            {
                if( OriginalButton.CompositeChildrenIds == null )
                {
                    FlexToolBarTextBox textbox = OriginalButton as FlexToolBarTextBox;
                    textbox.BaseTextBox.TextChanged -= TextBox_TextChanged;
                }
                else if( OriginalButton.CompositeChildrenIds != null && OriginalButton.CompositeChildrenIds.Count > 1 )
                {
                    FlexToolBarBaseButton baseButton = null;
                    if( TorsaVoToolItemManager.GetToolItem( OriginalButton.CompositeChildrenIds[ 0 ], out baseButton ) )
                    {
                        if( baseButton != null && baseButton is FlexToolBarTextBox )
                        {
                            FlexToolBarTextBox textbox = baseButton as FlexToolBarTextBox;
                            textbox.BaseTextBox.TextChanged -= TextBox_TextChanged;
                        }
                    }
                }
            }

            m_SecondaryTextBox.GotFocus -= SecondaryTextBox_GotFocus;
            // Empties the placeholder's text now that it no longer listens for focus.
            m_SecondaryTextBox.Clear();

            m_TextBox.PreviewMouseLeftButtonDown -= TextBox_PreviewMouseLeftButtonDown;
            m_TextBox.PreviewMouseLeftButtonUp -= TextBox_PreviewMouseLeftButtonUp;
            m_TextBox.MouseLeave -= TextBox_MouseLeave;
            m_TextBox.SelectionChanged -= TextBox_SelectionChanged;
            m_TextBox.TextChanged -= TextBox_TextChanged;
            m_TextBox.GotFocus -= TextBox_GotFocus;
            m_TextBox.LostFocus -= TextBox_LostFocus;
            // Done after all handlers are removed, so no handler here runs during the edit box's
            // own teardown.
            m_TextBox.Destroy();

            this.SizeChanged -= FlexToolBarTextBox_SizeChanged;
            this.IsEnabledChanged -= FlexToolBarTextBox_IsEnabledChanged;
            this.Loaded -= FlexToolBarTextBox_Loaded;
        }

        #endregion
        
        #region Protected Methods
        
        /// <summary>
        /// Puts whichever box GetTextBox chooses into Children, the placeholder when Content is
        /// empty. This happens only if that box has no parent yet and the layout is horizontal, and
        /// its enabled state is copied over.
        /// </summary>
        protected void FlexToolBarTextBox_Loaded( object sender, RoutedEventArgs e )
        {
            TextBox textbox = GetTextBox();
            if( textbox.Parent == null && !AlignVertical )
            {
                Children.Add( textbox );
                textbox.IsEnabled = IsEnabled;

                Refresh();
            }
        }

        /// <summary>
        /// Called from the Content setter. Non-empty content, or an empty box that has focus, swaps
        /// the placeholder out for the edit box. Otherwise, in horizontal layout, the edit box is
        /// detached and the placeholder shown. The first two cases do nothing when the placeholder
        /// is not in Children, so a showing edit box is left alone.
        /// </summary>
        protected void UpdateBaseTextBox()
        {
            // Read before the placeholder is removed below, so the focus can still move to the
            // edit box afterwards.
            bool bSecondaryTextBoxFocused = m_SecondaryTextBox.IsFocused;

            if( Content != null && Content.Length > 0 )
            {
                if( !Children.Contains( m_SecondaryTextBox ) )
                    return;

                Children.Remove( m_SecondaryTextBox );
                if( m_TextBox.Parent != this )
                {
                    // Detaches the edit box from whatever parent currently holds it, because a WPF
                    // element can have only one logical parent.
                    TallaTorUtil.DisConnectFromParent( m_TextBox );
                    Children.Add( m_TextBox );

                    Refresh();

                    // Focus moves only if the user was in the placeholder; a programmatic Content
                    // change elsewhere does not steal focus.
                    if( bSecondaryTextBoxFocused )
                        TallaTorUtil.SetFocus( m_TextBox );
                }
            }
            else if( m_TextBox.IsFocused || m_SecondaryTextBox.IsFocused )
            {
                if( !Children.Contains( m_SecondaryTextBox ) )
                    return;

                Children.Remove( m_SecondaryTextBox );
                if( m_TextBox.Parent != this )
                {
                    TallaTorUtil.DisConnectFromParent( m_TextBox );
                    Children.Add( m_TextBox );

                    Refresh();

                    if( bSecondaryTextBoxFocused )
                        TallaTorUtil.SetFocus( m_TextBox );
                }
            }
            else if( !AlignVertical )
            {
                if( Content == null || Content.Length == 0 )
                {
                    if( m_TextBox.Parent != null )
                        TallaTorUtil.DisConnectFromParent( m_TextBox );

                    if( m_SecondaryTextBox.Parent == null )
                        Children.Add( m_SecondaryTextBox );
                }
            }
        }

        /// <summary>
        /// Clicking or tabbing into the placeholder replaces it with the edit box and hands focus
        /// over, so typed characters land in the real box and not in the placeholder.
        /// </summary>
        protected void SecondaryTextBox_GotFocus( object sender, RoutedEventArgs e )
        {
            if( !Children.Contains( m_SecondaryTextBox ) )
                return;

            Children.Remove( m_SecondaryTextBox );
            if( m_TextBox.Parent != this )
            {
                TallaTorUtil.DisConnectFromParent( m_TextBox );
                Children.Add( m_TextBox );

                Refresh();

                TallaTorUtil.SetFocus( m_TextBox );
            }
        }

        protected void TextBox_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            Refresh();
        }

        protected void TextBox_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            Refresh();
        }

        /// <summary>
        /// Leaving the edit box while the pointer is still over the item keeps the hover state; Hit
        /// is cleared only once HitTest finds the pointer outside the item.
        /// </summary>
        protected void TextBox_MouseLeave( object sender, MouseEventArgs e )
        {
            if( HitTest() )
                return;

            Hit = false;	
        }

        /// <summary>
        /// The clip follows VisibleArea, which depends on the current size.
        /// </summary>
        protected void FlexToolBarTextBox_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            UpdateClipRegion();
        }

        /// <summary>
        /// Both boxes follow the item's enabled state, whichever of them is showing.
        /// </summary>
        protected void FlexToolBarTextBox_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            m_SecondaryTextBox.IsEnabled = IsEnabled;
            m_TextBox.IsEnabled = IsEnabled;

            UpdateBorder();
        }

        protected void TextBox_SelectionChanged( object sender, RoutedEventArgs e )
        {
            if( SelectionChanged != null )
                SelectionChanged( this, e );
        }

        /// <summary>
        /// Handles changes both from the own edit box and from a source item's BaseTextBox, whose
        /// text arrives as the sender. A clone writes the text to its original or to the original's
        /// first composite child, a composite writes it to its first child, and then the item sets
        /// its own Content. For example, when the original's text becomes "ab", this clone writes
        /// "ab" back to the original, whose Content setter sees equal text and stops, so the loop
        /// ends.
        /// </summary>
        protected void TextBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Every TextChanged subscription in this class is on a FlexBaseTextBox, either
            // m_TextBox or another item's BaseTextBox.
            FlexBaseTextBox textbox = sender as FlexBaseTextBox;

            if( OriginalButton != null && OriginalButton is FlexToolBarTextBox )
            {
                if( OriginalButton.CompositeChildrenIds == null )
                {
                    FlexToolBarTextBox textItem = OriginalButton as FlexToolBarTextBox;
                    textItem.Content = textbox.Text;
                }
                else if( OriginalButton.CompositeChildrenIds != null && OriginalButton.CompositeChildrenIds.Count > 1  )
                {
                    FlexToolBarBaseButton baseButton = null;
                    if( TorsaVoToolItemManager.GetToolItem( OriginalButton.CompositeChildrenIds[ 0 ], out baseButton ) )
                    {
                        if( baseButton != null && baseButton is FlexToolBarTextBox )
                        {
                            FlexToolBarTextBox textItem = baseButton as FlexToolBarTextBox;
                            textItem.Content = textbox.Text;
                        }
                    }
                }
            }
            else if( CompositeChildrenIds != null && CompositeChildrenIds.Count > 1 )
            {
                FlexToolBarBaseButton baseButton = null;
                if( TorsaVoToolItemManager.GetToolItem( CompositeChildrenIds[ 0 ], out baseButton ) )
                {
                    if( baseButton != null && baseButton is FlexToolBarTextBox )
                    {
                        FlexToolBarTextBox textItem = baseButton as FlexToolBarTextBox;
                        textItem.Content = textbox.Text;
                    }
                }
            }           

            // Goes through the Content setter, so UpdateBaseTextBox also swaps the placeholder in
            // or out.
            Content = textbox.Text;

            if( ContentChanged != null )
                ContentChanged( this, e );
        }

        /// <summary>
        /// In horizontal layout an empty box gets its placeholder back when focus leaves. The
        /// border and redraw follow because both read BaseTextBox.IsFocused.
        /// </summary>
        protected void TextBox_LostFocus( object sender, RoutedEventArgs e )
        {
            if( !AlignVertical )
            {
                if( Content == null || Content.Length == 0 )
                {
                    if( m_TextBox.Parent != null )
                        TallaTorUtil.DisConnectFromParent( m_TextBox );

                    if( m_SecondaryTextBox.Parent == null )
                        Children.Add( m_SecondaryTextBox );
                }
            }
            
            RaiseLostFocus();
            
            UpdateBorder();
            Refresh();
        }

        /// <summary>
        /// Focus affects the border in UpdateBorder and the inset in OnRender, so both are
        /// refreshed.
        /// </summary>
        protected void TextBox_GotFocus( object sender, RoutedEventArgs e )
        {
            RaiseGotFocus();

            UpdateBorder();
            Refresh();
        }

        #endregion
        
        #region Overridden Methods

        /// <summary>
        /// Registers TextBoxLength with the theme's text-box width as its default. That value is
        /// read once, when the type is first used; later theme changes are applied per instance by
        /// Resource_ThemeChanged.
        /// </summary>
        static FlexToolBarTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata( typeof( FlexToolBarTextBox ), new FrameworkPropertyMetadata( typeof( FlexToolBarTextBox ) ) );
            FocusableProperty.OverrideMetadata( typeof( FlexToolBarTextBox ), new UIPropertyMetadata( true ) );

            // FlexToolBarTextBox
            TextBoxLengthProperty = DependencyProperty.Register( "TextBoxLength", typeof( double ), typeof( FlexToolBarTextBox ),
                                                                 new PropertyMetadata( SystemManager.FlexParameters.TextBoxSize.Width,
                                                                 new PropertyChangedCallback( TextBoxLengthChangedEvent ) ) );
        }

        /// <summary>
        /// Sets up the hover border: transparent fill, the hit brush at 2 px and the theme corner
        /// radius. Clipping is turned off until UpdateClipRegion applies a VisibleArea, and then
        /// the INITIALIZE command runs.
        /// </summary>
        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );

            this.ClipToBounds = false;
            m_TextBox.ClipToBounds = false;

            m_Border.Background = Brushes.Transparent;
            m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
            m_Border.BorderThickness = new Thickness( 2 );
            m_Border.CornerRadius = new CornerRadius( SystemInformation.ButtonCornerRadius );

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.INITIALIZE, e );
        }

        /// <summary>
        /// Rebuilds the contents for the new dock side. Left and right remove both boxes and shrink
        /// to the icon square from MeasureSize, for example 26×26 for IconSize 16. Top and bottom
        /// add back the placeholder or the edit box, depending on Content. An empty measured size,
        /// from a NaN Width or Height, aborts, and a redraw happens only if a child was added or
        /// removed.
        /// </summary>
        protected override void ParenToolBar_DockStyleChanged( object sender, DockStyleChangedEventArgs e )
        {
            base.ParenToolBar_DockStyleChanged( sender, e );

            bool bVisualChanged = false;
            Size size = MeasureSize( false, e.NewDockStyle );

            if( size.IsEmpty )
                return;

            if( e.NewDockStyle == FLEX_DOCKING_ALIGN.LEFT ||
                e.NewDockStyle == FLEX_DOCKING_ALIGN.RIGHT )
            {
                if( m_SecondaryTextBox.Parent != null )
                {
                    Children.Remove( m_SecondaryTextBox );
                    Width = size.Width;
                    Height = size.Height;

                    bVisualChanged = true;
                }

                if( m_TextBox.Parent != null )
                {
                    Children.Remove( m_TextBox );
                    Width = size.Width;
                    Height = size.Height;

                    bVisualChanged = true;
                }
            }
            else // TOP or BOTTOM
            {
                if( Content == null || Content.Length == 0 )
                {
                    if( m_SecondaryTextBox.Parent == null )
                    {
                        Children.Add( m_SecondaryTextBox );
                        Width = size.Width;
                        Height = size.Height;

                        bVisualChanged = true;
                    }
                }
                else
                {
                    if( m_TextBox.Parent == null )
                    {
                        Children.Add( m_TextBox );
                        Width = size.Width;
                        Height = size.Height;

                        bVisualChanged = true;

                        m_TextBox.UpdateClipRegion();
                    }
                }
            }

            if( bVisualChanged )
                Refresh();
        }

        /// <summary>
        /// Paints the rounded background inset by 2 px, and by 2 px more while pressed or focused;
        /// for example a 100×30 item fills (2,2,96,26), or (4,4,92,22) when pressed. Nothing is
        /// drawn at zero size, or at run time when the item has no parent.
        /// </summary>
        protected override void OnRender( DrawingContext drawingContext )
        {
            if( Width == 0 || Height == 0 )
                return;

            if( !DesignMode && Parent == null )
                return;

            Rect rect = new Rect( 2, 2, Width - 4, Height - 4 );
            if( LeftDown || BaseTextBox.IsFocused )
                rect.Inflate( -2, -2 );

            GeometryGroup geomGroup = new GeometryGroup();
            RectangleGeometry rectGeometry = new RectangleGeometry( rect, 5, 5 );
            geomGroup.Children.Add( rectGeometry );
            drawingContext.DrawGeometry( this.Background, null, geomGroup );

            if( IsDropDownItem )
                DrawDropDownMenuItem( drawingContext );
            else
                DrawIcon( drawingContext );
        }

        /// <summary>
        /// Draws the icon columns of a drop-down menu row: a red check mark in the first column
        /// when checked, then the icon in the next column. Each image is centered in a column as
        /// wide as the menu's icon size; for example, menu icons of 24 and an item icon of 16 give
        /// a 4 px side margin.
        /// </summary>
        protected void DrawDropDownMenuItem( DrawingContext drawingContext )
        {
            if( !( this.Parent is FlexDropDownMenu ) )
                return;

            FlexDropDownMenu ddmenu = this.Parent as FlexDropDownMenu;
            double dMenuIconSize = ddmenu.IconSize;
            double dx = 0;
            double dMarginWidth = ( dMenuIconSize - IconSize ) / 2;
            double dMarginHeight = ( Height - IconSize ) / 2;

            if( IsCheckable )
            {
                if( Checked )
                {
                    Rect rect = new Rect( dx + dMarginWidth, dMarginHeight, IconSize, IconSize );
                    // Red 2 px pen used for the check mark.
                    Pen pen = new Pen( new SolidColorBrush( Color.FromRgb( (byte)( 255 ), (byte)( 0 ), (byte)( 0 ) ) ), 2 );

                    // The pressed or focused look shrinks the glyph by 20% on each side; a 16 px
                    // square becomes 9.6 px.
                    if( LeftDown || BaseTextBox.IsFocused )
                    {
                        double dIWidth = rect.Width * 0.2;
                        double dIHeight = rect.Height * 0.2;

                        rect.Inflate( -dIWidth, -dIHeight );
                    }

                    // The check runs from the left quarter at mid-height down to the center near
                    // the bottom quarter, then up to the right quarter, one fifth from the top.
                    Point ptPoint1 = new Point( rect.Left + rect.Width / 4, rect.Top + rect.Height / 2 );
                    Point ptPoint2 = new Point( rect.Left + rect.Width / 2, rect.Bottom - rect.Height / 4 );
                    Point ptPoint3 = new Point( rect.Right - rect.Width / 4, rect.Top + rect.Height / 5 );

                    drawingContext.DrawLine( pen, ptPoint1, ptPoint2 );
                    drawingContext.DrawLine( pen, ptPoint2, ptPoint3 );
                }

                // The check column is reserved whenever the item is checkable, even when
                // unchecked, so the icon always sits in the second column.
                dx += dMenuIconSize;
            }

            if( HasIcon && Icon != null )
            {
                Rect iconRect = new Rect( dx + dMarginWidth, dMarginHeight, IconSize, IconSize );

                if( LeftDown || BaseTextBox.IsFocused )
                {
                    double dIWidth = iconRect.Width * 0.2;
                    double dIHeight = iconRect.Height * 0.2;

                    iconRect.Inflate( -dIWidth, -dIHeight );
                }

                // A disabled icon is drawn at half opacity; the matching Pop restores the drawing
                // context.
                if( !IsEnabled )
                    drawingContext.PushOpacity( 0.5 );

                drawingContext.DrawImage( Icon, iconRect );

                if( !IsEnabled )
                    drawingContext.Pop();
            }
        }

        /// <summary>
        /// Editor mouse events are passed on to the item's command, tagged MOUSE_WHEEL, MOUSE_DOWN
        /// or MOUSE_UP.
        /// </summary>
        public virtual void OnMouseWheelOnTextEditor( MouseWheelEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e );
        }

        public virtual void OnMouseDownOnTextEditor( MouseButtonEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e );
        }

        public virtual void OnMouseUpOnTextEditor( MouseButtonEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_UP, e );
        }

        /// <summary>
        /// In vertical layout a click toggles the edit box. A click inside the item expands and
        /// focuses a collapsed box, and a click outside both the item and the expanded box
        /// collapses it. Horizontal layout only redraws.
        /// </summary>
        protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
        {
            base.OnMouseLeftButtonDown( e );

            Refresh();

            if( !AlignVertical )
                return;

            if( m_TextBox.Parent == null )
            {
                if( HitTest() )
                {
                    m_TextBox.Expand();
                    TallaTorUtil.SetFocus( m_TextBox );
                }
            }
            else
            {
                if( HitTest() || m_TextBox.HitTest() )
                    return;

                m_TextBox.Collapse();
            }

        }

        /// <summary>
        /// Redraws before the base handler so the pressed look is gone by the time base processing
        /// runs.
        /// </summary>
        protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
        {
            Refresh();

            base.OnMouseLeftButtonUp( e );
        }

        /// <summary>
        /// When a VisibleArea is set, an entry into the clipped-off part is ignored. Otherwise the
        /// item becomes hit, closes a sibling submenu when inside a FlexMenu, and starts the hover
        /// timer or the submenu delay, then runs MOUSE_ENTER.
        /// </summary>
        protected override void OnMouseEnter( MouseEventArgs e )
        {
            base.OnMouseEnter( e );

            Rect visibleArea = VisibleArea;
            if( !visibleArea.IsEmpty )
            {
                if( !VisibleArea.Contains( e.GetPosition( this ) ) )
                    return;
            }

            Hit = true;

            if( this.Parent is FlexMenu )
            {
                FlexMenu menu = this.Parent as FlexMenu;
                if( menu.VisibleSubMenu != null )
                {
                    menu.VisibleSubMenu.Close( false );
                }
            }
            else
            { 
                // The hover timer starts only in vertical layout with the box collapsed and no
                // button held, so a drag across the item does not expand it.
                if( AlignVertical && m_TextBox.Parent == null && e.LeftButton == MouseButtonState.Released )
                    CreateMouseHoverTimer( m_nHoverTimerInterval );

                if( IsDropDownItem )
                    CreateShowDelayTimer();
            }

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e );
        }

        /// <summary>
        /// Moving onto the expanded edit box does not count as leaving. In vertical layout the
        /// hover timer is restarted so a later still tick can collapse the box through MouseHover,
        /// and a pending submenu delay is cancelled.
        /// </summary>
        protected override void OnMouseLeave( MouseEventArgs e )
        {
            base.OnMouseLeave( e );

            if( m_TextBox.HitTest() )
                return;

            Hit = false;
            if( AlignVertical )
                CreateMouseHoverTimer( m_nHoverTimerInterval );

            if( IsDropDownItem )
                DestroyShowDelayTimer();

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e );
        }

        protected override void OnMouseMove( MouseEventArgs e )
        {
            base.OnMouseMove( e );

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e );
        }

        /// <summary>
        /// Draws the icon at IconArea, which is empty when there is no icon or when a horizontal
        /// item's style is not ImageAndText. The icon shrinks by 20% per side while pressed or
        /// focused and is drawn at half opacity when disabled.
        /// </summary>
        protected void DrawIcon( DrawingContext drawingContext )
        {
            Rect iconRect = IconArea();
            if( iconRect.IsEmpty )
                return;

            if( LeftDown || BaseTextBox.IsFocused )
            {
                double dIWidth = iconRect.Width * 0.2;
                double dIHeight = iconRect.Height * 0.2;

                iconRect.Inflate( -dIWidth, -dIHeight );
            }

            if( !IsEnabled )
                drawingContext.PushOpacity( 0.5 );

            drawingContext.DrawImage( Icon, iconRect );

            if( !IsEnabled )
                drawingContext.Pop();
        }

        /// <summary>
        /// Places the icon. In vertical layout it is centered in the item; horizontally it is
        /// placed only for ImageAndText. For example, with Width 100, Height 50, IconSize 16 and a
        /// text box 20 high, ImageAboveText gives x 42 and y (50-5-16-20)/2 = 4.5, and
        /// TextAboveImage moves y to 4.5+5+20 = 29.5.
        /// </summary>
        internal virtual Rect IconArea()
        { 
            if( Icon == null )
                return Rect.Empty;

            Rect rect = Rect.Empty;

            if( AlignVertical )
            {
                double iconTopmargin = ( Height - IconSize ) / 2.0;
                double iconLeftmargin = ( Width - IconSize ) / 2.0;
                rect = new Rect( iconLeftmargin, iconTopmargin, IconSize, IconSize );

                return rect;
            }

            // Whichever box is currently attached supplies the text size used for layout.
            TextBox textArea = ( m_SecondaryTextBox.Parent != null ) ? m_SecondaryTextBox : m_TextBox;

            bool bHAlignLeft = ( HorizontalTextAlignment == HorizontalAlignment.Left );

            switch( Appearence )
            {
                case ToolBarItemDisplayStyle.ImageAndText:
                    {
                        switch( Relation )
                        {
                            case TextImageRelation.ImageAboveText:
                                {
                                    double marginLeft = ( Width - IconSize ) / 2.0;
                                    double marginTop = ( Height - 5 - IconSize - textArea.Height ) / 2;
                                    rect = new Rect( marginLeft, marginTop, IconSize, IconSize );
                                }
                                break;
                            case TextImageRelation.TextAboveImage:
                                {
                                    double marginLeft = ( Width - IconSize ) / 2.0;
                                    double marginTop = ( Height - 5 - IconSize - textArea.Height ) / 2;
                                    rect = new Rect( marginLeft, marginTop + 5 + textArea.Height, IconSize, IconSize );
                                }
                                break;

                            case TextImageRelation.TextBeforeImage:
                                {
                                    // The text, a 5 px gap and the icon are centered as one group.
                                    // With Width 150, TextBoxLength 100 and IconSize 16,
                                    // marginLeft is (150-121)/2 = 14.5 and the icon starts at
                                    // 14.5+5+100 = 119.5, matching where ArrangeOverride ends the
                                    // text.
                                    double marginLeft = ( bHAlignLeft ) ? 5 : ( Width - ( TextBoxLength + IconSize + 5 ) ) / 2;
                                    double marginTop = ( Height - IconSize ) / 2;
                                    rect = new Rect( marginLeft + 5 + textArea.Width, marginTop, IconSize, IconSize );
                                }
                                break;
                            default:
                                {
                                    // ImageBeforeText and Overlay both land here; the icon starts
                                    // the group and ArrangeOverride puts the text 5 px after it.
                                    double marginLeft = ( bHAlignLeft ) ? 5 : ( Width - ( TextBoxLength + IconSize + 5 ) ) / 2;
                                    double marginTop = ( Height - IconSize ) / 2;
                                    rect = new Rect( marginLeft, marginTop, IconSize, IconSize );
                                }
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }

            return rect;
        }

        /// <summary>
        /// While layout is suspended, only the need for a relayout is recorded. Otherwise the
        /// containing toolbar, menu, drop-down menu, ribbon menu or ribbon panel is measured again
        /// and resized only if its size differs. If this item's own Width and Height are still the
        /// same afterwards, Refresh is called here so the item still redraws.
        /// </summary>
        protected override void ReCalculateSize()
        {        
	        if( SuspendLayout )
	        {
                m_bNeedRelayout = true;
		        return;
	        }

            double oldWidth = Width;
            double oldHeight = Height;

            if( Parent != null )
            {
                if( Parent is FlexToolBar )
                {
                    FlexToolBar parent = Parent as FlexToolBar;
                    Size size = parent.MeasureSize( false, parent.FlexDock );
                    if( !size.IsEmpty && ( parent.Width != size.Width || parent.Height != size.Height ) )
                    {
                        parent.Width = size.Width;
                        parent.Height = size.Height;

                        parent.Refresh();
                    }
                }
                else if( Parent is FlexMenu )
                {
                    FlexMenu parent = Parent as FlexMenu;
                    Size size = parent.MeasureSize();
                    if( !size.IsEmpty && ( parent.Width != size.Width || parent.Height != size.Height ) )
                    {
                        parent.Width = size.Width;
                        parent.Height = size.Height;

                        parent.Refresh();
                    }
                }
                else if( Parent is FlexDropDownMenu )
                {
                    FlexDropDownMenu parent = Parent as FlexDropDownMenu;
                    Size size = parent.MeasureSize();
                    if( !size.IsEmpty && ( parent.Width != size.Width || parent.Height != size.Height ) )
                    {
                        parent.Width = size.Width;
                        parent.Height = size.Height;

                        parent.Refresh();
                    }
                }
                else if( Parent is FlexRibbonMenu )
                {
                    FlexRibbonMenu parent = Parent as FlexRibbonMenu;
                    Size size = parent.MeasureSize();
                    if( !size.IsEmpty && ( parent.Width != size.Width || parent.Height != size.Height ) )
                    {
                        parent.Width = size.Width;
                        parent.Height = size.Height;
                        
                        parent.Refresh();
                    }
                }
                else if( Parent is FlexRibbonStrip )
                {
                    FlexRibbonStrip parentStrip = Parent as FlexRibbonStrip;

                    FlexRibbonPanel parentPanel = parentStrip.RibbonPanel;
                    if( parentPanel != null )
                    {
                        Size size = parentPanel.MeasureSize();

                        if( !DesignMode && parentPanel.Parent != null && ( parentPanel.Parent is Panel ) )
                        {
                            Panel panel = parentPanel.Parent as Panel;
                            // Outside the designer the ribbon panel is capped at the width of its
                            // hosting Panel; for example, a measured 350 inside a 300-wide panel
                            // becomes 300.
                            size.Width = Math.Min( panel.Width, size.Width );
                        }

                        if( !size.IsEmpty )
                        {
                            if( parentPanel.Width != size.Width || parentPanel.Height != size.Height )
                            {
                                parentPanel.Width = size.Width;
                                parentPanel.Height = size.Height;

                                parentPanel.Refresh();
                            }
                        }
                    }
                }
            }

            if( oldWidth == Width && oldHeight == Height )
                Refresh();
        }

        /// <summary>
        /// Row size in a drop-down menu: text length plus icon plus 15 wide, and the taller of text
        /// and icon plus 10 high, both rounded up. For example, TextBoxLength 120, IconSize 16 and
        /// a text height of 21.96 give 151×32.
        /// </summary>
        private Size MeasureSizeAsDropDownItem()
        {
            double textWidth = TextBoxLength;
            double textHeight = m_TextBox.GetNormalTextAreaHeight();

            double dIconWidth = 0;
            double dIconHeight = 0;
            if( Icon != null )
            {
                dIconWidth = IconSize;
                dIconHeight = IconSize;
            }

            double dWidth = textWidth + dIconWidth + 15;
            double dHeight = Math.Max( textHeight, dIconHeight ) + 10;

            return new Size( Math.Ceiling( dWidth ), Math.Ceiling( dHeight ) );
        }

        /// <summary>
        /// Size the item needs for a dock side; Size.Empty means Width or Height is still NaN.
        /// Vertical docking outside the designer needs only an icon square. Otherwise the size
        /// depends on the style; for example, Text with TextBoxLength 120 and a text height of 22
        /// needs 130×32, and ImageAboveText with a 16 px icon needs 130×53.
        /// </summary>
        public override Size MeasureSize( bool bDropDown, FLEX_DOCKING_ALIGN nDock )
        {
            if( double.IsNaN( Width ) || double.IsNaN( Height ) )
                return Size.Empty;

            if( bDropDown )
                return MeasureSizeAsDropDownItem();

            bool bDesignMode = DesignMode;
            bool bVertical = ( !bDesignMode && ( nDock == FLEX_DOCKING_ALIGN.LEFT || nDock == FLEX_DOCKING_ALIGN.RIGHT ) );
            if( bVertical )
                return new Size( IconSize + 10, IconSize + 10 );

            double iconWidth = 0;
            double iconHeight = 0;
            if( Icon != null )
            {
                iconWidth = IconSize;
                iconHeight = IconSize;
            }

            double textboxWidth = TextBoxLength;
            double textboxHeight = m_TextBox.GetNormalTextAreaHeight();

            double buttonWidth = 0;
            double buttonHeight = 0;

            switch( Appearence )
            {
                case ToolBarItemDisplayStyle.ImageAndText:
                {
                    switch( Relation )
                    {
                        case TextImageRelation.Overlay:
                        {
                            buttonWidth = Math.Max( textboxWidth, iconWidth ) + 10;
                            buttonHeight = Math.Max( textboxHeight, iconHeight ) + 10;
                        }
                        break;
                        case TextImageRelation.ImageAboveText:
                        case TextImageRelation.TextAboveImage:
                        {
                            buttonWidth = Math.Max( textboxWidth, iconWidth ) + 10;
                            buttonHeight = textboxHeight + iconHeight + 15;
                        }
                        break;
                        case TextImageRelation.ImageBeforeText:
                        case TextImageRelation.TextBeforeImage:
                        {
                            // Side by side: 5 px on each edge plus a 5 px gap, hence the 15.
                            buttonWidth = textboxWidth + iconWidth + 15;
                            buttonHeight = Math.Max( textboxHeight, iconHeight ) + 10;
                        }
                        break;
                    }
                }
                break;
                default:
                {
                    buttonWidth = textboxWidth + 10;
                    buttonHeight = textboxHeight + 10;
                }
                break;
            }

            return new Size( Math.Ceiling( buttonWidth ), Math.Ceiling( buttonHeight ) );
        }

        /// <summary>
        /// Places the text in a drop-down row after one menu-icon column per check mark and per
        /// icon, or one empty column when there is neither, plus 5 px. With a menu icon size of 24,
        /// a checkable item with an icon starts at 53 and a plain one at 29. Only called while the
        /// parent is a FlexDropDownMenu.
        /// </summary>
        protected Size ArrangeBaseTextBoxAsDropDownItem( Size finalSize )
        {
            FlexDropDownMenu ddmenu = this.Parent as FlexDropDownMenu;
            double dMenuIconSize = ddmenu.IconSize;
            double dOffset = 0;

            if( IsCheckable )
                dOffset += dMenuIconSize;
            if( HasIcon )
                dOffset += dMenuIconSize;           
            
            if( !HasIcon && !IsCheckable )
                dOffset += dMenuIconSize;          
            
            dOffset += 5;

            TextBox textarea = ( m_SecondaryTextBox.Parent != null ) ? m_SecondaryTextBox : m_TextBox;
            textarea.Arrange( new Rect( dOffset, ( Height - textarea.Height ) / 2, textarea.Width, textarea.Height ) );

            ReorderZIndex();
            
            return finalSize;
        }

        /// <summary>
        /// Arranges the border at GetBorder and, in horizontal layout, the active box, when it is a
        /// child of this item, at the position matching IconArea. With a 130-wide item and a
        /// 120-wide box, the text-only case gives 5 px whether left-aligned or centered, because
        /// MeasureSize added exactly 10.
        /// </summary>
        protected override Size ArrangeOverride( Size finalSize )
        {
            TallaTorUtil.SetPassInitialMeasure( this, true );

	        if( m_Border.Parent != null )
	        {
                Rect borderRect = GetBorder();
		        if( !borderRect.IsEmpty )
			        m_Border.Arrange( borderRect );
	        }

            TextBox textarea = ( m_SecondaryTextBox.Parent != null ) ? m_SecondaryTextBox : m_TextBox;
            if( textarea.Parent == this && !AlignVertical )
	        {
                if( IsDropDownItem )
                    return ArrangeBaseTextBoxAsDropDownItem( finalSize );

		        double iconWidth = 0;
                double iconHeight = 0;
                if( Icon != null )
                {
                    iconWidth = IconSize;
                    iconHeight = IconSize;
                }

                bool bHAlignLeft = ( HorizontalTextAlignment == HorizontalAlignment.Left );

                double textHeight = m_TextBox.GetNormalTextAreaHeight();
                
                switch( Appearence )
                {
                    case ToolBarItemDisplayStyle.ImageAndText:
                    {
                        switch( Relation )
                        {
                            case TextImageRelation.ImageAboveText:
                            {
                                if( Icon != null )
                                {
                                    double marginLeft = ( Width - textarea.Width ) / 2;
                                    // The text is placed after the icon and a 5 px gap; for
                                    // example, Height 53, icon 16 and text 22 give marginTop 5 and
                                    // text y 26.
                                    double marginTop = ( Height - 5 - iconHeight - textHeight ) / 2;
                                    textarea.Arrange( new Rect( marginLeft, marginTop + iconHeight + 5, textarea.Width, textarea.Height ) );
                                }
                            }
                            break;
                            case TextImageRelation.TextAboveImage:
                            {
                                if( Icon != null )
                                {
                                    double marginLeft = ( Width - textarea.Width ) / 2;
                                    double marginTop = ( Height - 5 - iconHeight - textHeight ) / 2;
                                    textarea.Arrange( new Rect( marginLeft, marginTop, textarea.Width, textarea.Height ) );
                                }
                            }
                            break;

                            case TextImageRelation.TextBeforeImage:
                            {
                                double marginLeft = ( bHAlignLeft ) ? 5 : ( Width - ( textarea.Width + iconWidth + 5 ) ) / 2;
                                double marginTop = ( Height - textHeight ) / 2;
                                textarea.Arrange( new Rect( marginLeft, marginTop, textarea.Width, textarea.Height ) );
                            }
                            break;
                            default:
                            {
                                double marginTop = ( Height - textHeight ) / 2;
                                if( Icon != null )
                                {
                                    double marginLeft = ( bHAlignLeft ) ? 5 : ( Width - ( textarea.Width + iconWidth + 5 ) ) / 2;
                                    textarea.Arrange( new Rect( marginLeft + 5 + iconWidth, marginTop, textarea.Width, textarea.Height ) );
                                }
                            }
                            break;
                        }
                    }
                    break;

                    default:
                    {
                        double marginLeft = ( bHAlignLeft ) ? 5 : ( Width - textarea.Width ) / 2;
                        double marginTop = ( Height - textarea.Height ) / 2;
                        textarea.Arrange( new Rect( marginLeft, marginTop, textarea.Width, textarea.Height ) );
                    }
                    break;
                }
	        }

            // Keeps the border below both text boxes so it never covers the text.
            ReorderZIndex();

	        return finalSize;
        }

        /// <summary>
        /// Before the base measure, sizes the border to GetBorder and, in horizontal layout, fixes
        /// the attached box at TextBoxLength wide. Its height is its own Height, or the edit box's
        /// normal text height while that is NaN, with no margin.
        /// </summary>
        protected override Size MeasureOverride( Size availableSize )
        {
	        Rect borderRect = GetBorder();
	        if( !borderRect.IsEmpty )
	        {
                m_Border.InvalidateMeasure();

		        m_Border.Width = borderRect.Width;
		        m_Border.Height = borderRect.Height;

		        m_Border.Margin = new Thickness( 0 );
	        }

            TextBox textarea = ( m_SecondaryTextBox.Parent != null ) ? m_SecondaryTextBox : m_TextBox;
            double dHeight = double.IsNaN( textarea.Height ) ? m_TextBox.GetNormalTextAreaHeight() : textarea.Height;
	        if( textarea.Parent == this && !AlignVertical )
	        {
                textarea.InvalidateMeasure();

		        textarea.Width = TextBoxLength;
		        textarea.Height = dHeight;

		        textarea.Margin = new Thickness( 0 );
	        }

	        return base.MeasureOverride( availableSize );
        }

        /// <summary>
        /// Border rectangle. It is the full bounds while hit, inset 3 px when pressed. When checked
        /// but not hit, it is inset 5 px horizontally in vertical layout or 3 px vertically in
        /// horizontal layout, then 3 px more when pressed. For example, a checked 130×32 horizontal
        /// item gives (0,3,130,26), or (3,6,124,20) pressed.
        /// </summary>
        private Rect GetBorder()
        {
            bool bTextBoxVAlign = AlignVertical;

            double x = ( bTextBoxVAlign ) ? 5 : 0;
            double y = ( bTextBoxVAlign ) ? 0 : 3;

	        Rect borderRect = new Rect( 0, 0, Width, Height );
            if( Hit )
            {
		        if( LeftDown )
			        borderRect.Inflate( -3, -3 );
            }
            else if( Checked )
            {
		        borderRect.Inflate( -x, -y );
		        if( LeftDown )
			        borderRect.Inflate( -3, -3 );
            }

            return borderRect;
        }

        #endregion

		#region Protected Properties

        [Browsable( false )]
        internal override bool Hit
        {
            // The pointer over the edit box also counts, so Hit can read true right after being
            // set to false.
            get
            {
                return ( m_bHit || m_TextBox.HitTest() );
            }
            // Only the item's own flag is stored; a change updates the border and starts the hit
            // animation.
            set
            {
                if( m_bHit == value )
                    return;

                m_bHit = value;
                UpdateBorder();
                AnimateHitItem();
            }
        }

		#endregion
        
        #region Public Properties
        
        /// <summary>
        /// Kept here and on the edit box; GetBaseTextBoxSize uses it to pick the taller highlighted
        /// height.
        /// </summary>
        [Category( "Layout" )]
        [Browsable( true )]
        public bool MultiLine
        {
	        get
	        {
		        return m_bMultiLine;
	        }
	        set
	        {
		        if( m_bMultiLine == value )
			        return;

                m_bMultiLine = value;

                m_TextBox.MultiLine = m_bMultiLine;
			}
        }

        /// <summary>
        /// The setter is skipped when the value equals the last one set through this property.
        /// </summary>
        [Category( "Layout" )]
        [Browsable( true )]
        public bool AcceptsTab
        {
	        get
	        {
                return m_TextBox.AcceptsTab;
	        }
	        set
	        {
		        if( m_bAcceptsTab == value )
			        return;

                m_bAcceptsTab = value;

                m_TextBox.AcceptsTab = value;
	        }
        }

        /// <summary>
        /// This and the following properties pass straight to the edit box; the placeholder keeps
        /// its own settings.
        /// </summary>
        [Browsable( true )]
        [Category( "Layout" )]
        public bool AutoWordSelection
        {
	        get
	        {
                return m_TextBox.AutoWordSelection;
	        }
	        set
	        {
                m_TextBox.AutoWordSelection = value;
	        }
        }

        [Category( "Layout" )]
        [Browsable( false )]
        public bool CanRedo
        {
	        get
	        {
		        return m_TextBox.CanRedo;
	        }
        }

        [Category( "Layout" )]
        [Browsable( false )]
        public bool CanUndo
        {
	        get
	        {
                return m_TextBox.CanUndo;
	        }
        }

        [Category( "Layout" )]
        [Browsable( true )]
        public bool IsUndoEnabled
        {
	        get
	        {
                return m_TextBox.IsUndoEnabled;
	        }
	        set
	        {
                m_TextBox.IsUndoEnabled = value;
	        }
        }

        [Category( "Layout" )]
        [Browsable( true )]
        public bool IsReadOnly
        {
	        get
	        {
                return m_TextBox.IsReadOnly;
	        }
	        set
	        {
                m_TextBox.IsReadOnly = value;
	        }
        }

        [Category( "Layout" )]
        [Browsable( true )]
        public int UndoLimit
        {
	        get
	        {
                return m_TextBox.UndoLimit;
	        }
	        set
	        {
		        m_TextBox.UndoLimit = value;
	        }
        }

        /// <summary>
        /// The edit box's spell-check settings; the placeholder is not spell-checked through this.
        /// </summary>
        public System.Windows.Controls.SpellCheck SpellCheck
        {
	        get
	        {
		        return m_TextBox.SpellCheck;
	        }
        }	
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Two passes over Children: the first gives the border, if present, index 0, and the
        /// second numbers the remaining children upward in collection order. Without a border the
        /// others start at 0.
        /// </summary>
        private void ReorderZIndex()
        {
	        int zIndex = 0;

	        for( int i = 0; i < Children.Count; i++ )
	        {
		        UIElement element = Children[i];
		        if( element == null || element != m_Border )
			        continue;

                System.Windows.Controls.Panel.SetZIndex( element, zIndex );
		        ++zIndex;
	        }

            for( int i = 0; i < Children.Count; i++ )
            {
		        UIElement element = Children[i];
		        if( element == null || element == m_Border )
			        continue;

                System.Windows.Controls.Panel.SetZIndex( element, zIndex );
		        ++zIndex;
	        }
        }

        #endregion
        
        #region Public Properties

        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Browsable( true )]
        [Category( "Image" )]
        public override ImageSource Icon
        {
            // A clone shows its original's icon. An item in vertical layout without an icon falls
            // back to the default icon, built into a new BitmapFrame on every read, so the
            // vertical button always has something to draw.
            get
	        {
                if( OriginalButton != null )
                    return OriginalButton.Icon;

                ImageSource image = base.Icon;
                if( image == null && AlignVertical )
                {
                    Uri defaultIconUri = TallaTorUtil.GetDefaultIcon();
                    return BitmapFrame.Create( defaultIconUri );
                }

                return image;
	        }
            // Stores into the base value even on a clone, whose getter reads the original instead.
            set
	        {
                base.Icon = value;
	        }
        }

        internal bool AlignVertical
        {
	        // True only at run time, when the direct parent is a FlexToolBar docked left or right.
	        // The designer always sees the horizontal layout.
	        get
	        {
                if( DesignMode )
                    return false;

                bool bTextBoxAlignVertical = false;
                if( Parent is FlexToolBar )
                {
                    FlexToolBar parent = Parent as FlexToolBar;
                    bTextBoxAlignVertical = ( !DesignMode && ( parent.FlexDock == FLEX_DOCKING_ALIGN.LEFT || parent.FlexDock == FLEX_DOCKING_ALIGN.RIGHT ) );
                }

                return bTextBoxAlignVertical;
	        }
        }

        #endregion

        #region MouseHoverTimer

        /// <summary>
        /// Does nothing while a docking move is in progress. It records the current mouse position
        /// as the baseline and reuses an existing timer by resetting its period, so repeated enter
        /// and leave never stacks timers.
        /// </summary>
        private void CreateMouseHoverTimer( int nPeriod )
        {
            if( TallaTorDockingManager.MovingControl )
                return;

            m_ptPreviousMousePos = Mouse.GetPosition( this );

            if( m_MouseHoverTimer != null )
            {
                // update the timer
                m_MouseHoverTimer.Change( nPeriod, nPeriod );
                return;
            }

            TimerCallback tcb = new TimerCallback( MouseHoverTimer_Elapsed );
            m_MouseHoverTimer = new System.Threading.Timer( tcb );
            m_MouseHoverTimer.Change( nPeriod, nPeriod );
        }

        /// <summary>
        /// The timer is stopped before disposal and the field nulled, so a tick already queued sees
        /// null in MouseHoverTimer_Elapsed and returns.
        /// </summary>
        private void DestroyMouseHoverTimer()
        {
            if( m_MouseHoverTimer == null )
                return;

            m_MouseHoverTimer.Change( -1, -1 );
            m_MouseHoverTimer.Dispose();
            m_MouseHoverTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Mouse and visual-tree access need the UI thread, so the
        /// check is queued on the MDI parent's dispatcher at Send priority.
        /// </summary>
        protected void MouseHoverTimer_Elapsed( object sender )
        {
            if( m_MouseHoverTimer == null )
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( DispatcherPriority.Send, new Action( delegate()
            {
                DetectMouseHover( this );
            } ) );
        }

        /// <summary>
        /// Static entry used by the queued delegate.
        /// </summary>
        internal static void DetectMouseHover( FlexToolBarTextBox textbox )
        {
            textbox.DetectMouseHover();
        }

        /// <summary>
        /// A hover is two ticks with the same pointer position. For example, entering at (10,10)
        /// and reading (10,10) on the next tick calls MouseHover; reading (12,10) instead moves the
        /// baseline and waits for the following tick.
        /// </summary>
        internal void DetectMouseHover()
        {
            Point ptCurMousePos = Mouse.GetPosition( this );

            if( m_ptPreviousMousePos == ptCurMousePos )
                MouseHover();

            m_ptPreviousMousePos = ptCurMousePos;
        }

        /// <summary>
        /// Destroys the timer first, so each detected hover acts once. In vertical layout it
        /// expands a collapsed box while the item is still hit, or collapses an expanded box once
        /// neither the item nor the box is hit.
        /// </summary>
        protected void MouseHover()
        {
            DestroyMouseHoverTimer();

            if( !AlignVertical )
                return;

            if( m_TextBox.Parent == null )
            {
                if( Hit )
                    m_TextBox.Expand();
            }
            else
            {
                if( Hit || m_TextBox.Hit )
                    return;

                m_TextBox.Collapse();
            }
        }

        /// <summary>
        /// TextBoxLength wide; tall by the highlighted height when multi-line, otherwise by the
        /// normal text height.
        /// </summary>
        internal Size GetBaseTextBoxSize()
        {
            double dWidth = TextBoxLength;
            double dHeight = ( MultiLine ) ? m_TextBox.GetHighLightedTextAreaHeight() : m_TextBox.GetNormalTextAreaHeight();

            return new Size( dWidth, dHeight );
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// The editing APIs below forward to the edit box only, never to the placeholder.
        /// </summary>
        public void AppendText( string textData )
        {
            m_TextBox.AppendText( textData );
        }

        /// <summary>
        /// Must be paired with EndChange; changes in between are grouped into one change.
        /// </summary>
        public void BeginChange()
        {
            m_TextBox.BeginChange();
        }

        public void EndChange()
        {
            m_TextBox.EndChange();
        }

        public void Copy()
        {
            m_TextBox.Copy();
        }

        public void Cut()
        {
            m_TextBox.Cut();
        }

        public void Paste()
        {
            m_TextBox.Paste();
        }

        /// <summary>
        /// Returns false when there was nothing to redo; Undo below behaves the same way.
        /// </summary>
        public bool Redo()
        {
            return m_TextBox.Redo();
        }
        
        public bool Undo()
        {
            return m_TextBox.Undo();
        }

        public void Select( int start, int length )
        {
            m_TextBox.Select( start, length );
        }

        public void SelectAll()
        {
            m_TextBox.SelectAll();
        }
        
        /// <summary>
        /// Disposing the returned object ends the change block.
        /// </summary>
        public IDisposable DeclareChangeBlock()
        { 
            return m_TextBox.DeclareChangeBlock();
        }

        public System.Windows.Controls.SpellingError GetSpellingError( int charIndex )
        { 
            return m_TextBox.GetSpellingError( charIndex );
        }

        public int GetNextSpellingErrorCharacterIndex( int charIndex, System.Windows.Documents.LogicalDirection direction )
        {
            return m_TextBox.GetNextSpellingErrorCharacterIndex( charIndex, direction );
        }

        public Rect GetRectFromCharacterIndex( int charIndex )
        {
            return m_TextBox.GetRectFromCharacterIndex( charIndex );
        }

        public Rect GetRectFromCharacterIndex( int charIndex, bool trailingEdge )
        {
            return m_TextBox.GetRectFromCharacterIndex( charIndex, trailingEdge );
        }

        public int GetSpellingErrorLength( int charIndex )
        {
	        return m_TextBox.GetSpellingErrorLength( charIndex );
        }

        public int GetSpellingErrorStart( int charIndex )
        {
            return m_TextBox.GetSpellingErrorStart( charIndex );
        }

        public void LineDown()
        { 
	        m_TextBox.LineDown();
        }

        public void LineUp()
        { 
            m_TextBox.LineUp();
        }

        public void LineLeft()
        { 
	        m_TextBox.LineLeft();
        }

        public void LineRight()
        { 
            m_TextBox.LineRight();
        }

        public void LockCurrentUndoUnit()
        { 
            m_TextBox.LockCurrentUndoUnit();
        }

        /// <summary>
        /// The drag, focus, key, selection and input hooks below only run the item's command with
        /// the matching COMMAND_EVENT value.
        /// </summary>
        public virtual void OnDragEnter( DragEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.DRAG_ENTER, e );
        }

        public virtual void OnDragLeave( DragEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.DRAG_LEAVE, e );
        }

        public virtual void OnDragOver( DragEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.DRAG_OVER, e );
        }

        public virtual void OnDrop( DragEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.DROP, e );
        }

        public virtual void OnGiveFeedback( GiveFeedbackEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.GIVEFEEDBACK, e );
        }

        public virtual void OnGotKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e );
        }

        public virtual void OnKeyDown( KeyEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.KEY_DOWN, e );
        }

        /// <summary>
        /// Control must be the only modifier held, so Ctrl+Shift+Enter does not count. The KEY_UP
        /// command runs first, then HitReturn on Enter, and with Control the secondary composite
        /// commands.
        /// </summary>
        public virtual void OnKeyUp( KeyEventArgs e )
        {
            bool bControl = ( Keyboard.Modifiers == ModifierKeys.Control );

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.KEY_UP, e );

            if( e.Key == Key.Enter )
            {
                if( HitReturn != null )
                {
                    EventArgs args = new EventArgs();
                    HitReturn( this, args );
                }

                if( bControl )
                    ExecuteSecondaryCompositeCommands();
            }
        }

        public virtual void OnLostFocus( RoutedEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.LOST_FOCUS, e );
        }

        public virtual void OnGotFocus( RoutedEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.GOT_FOCUS, e );
        }

        public virtual void OnLostKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e );
        }

        public virtual void OnSelectionChanged( RoutedEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.SELECTION_CHANGED, e );
        }

        /// <summary>
        /// Clones skip the command, so TEXT_CHANGED is run only by items with no OriginalButton.
        /// </summary>
        public virtual void OnTextChanged( TextChangedEventArgs e )
        {
            if( OriginalButton != null )
                return;

            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.TEXT_CHANGED, e );
        }

        public virtual void OnTextInput( TextCompositionEventArgs e )
        {
            TallaTorUtil.ExecuteCommand( this, CommandID, COMMAND_EVENT.TEXT_INPUT, e );
        }
 
        #endregion

        #region Animation

        /// <summary>
        /// Stops the hover timer and the edit box's animation; Destroy calls this before the base
        /// cleanup.
        /// </summary>
        internal override void StopAnimation()
        {
            DestroyMouseHoverTimer();
            m_TextBox.StopAnimation();
        }

        #endregion

        #region Using Composite FlexToolBarBaseButton

        // FlexToolBarTextBox
        [Category( "Layout" )]
        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Bindable( true )]
        public override ToolBarItemDisplayStyle Appearence
        {
            // A clone uses its original's style. An item without an icon is Text, None becomes
            // Text and Image becomes ImageAndText, so an image-only style never reaches layout and
            // the box always gets room for text.
            get
            {
                if( OriginalButton != null )
                    return OriginalButton.Appearence;

                if( Icon == null )
                    return ToolBarItemDisplayStyle.Text;

                ToolBarItemDisplayStyle style = (ToolBarItemDisplayStyle)GetValue( FlexToolBarBaseButton.AppearenceProperty );

				if( style == ToolBarItemDisplayStyle.None )
					style = ToolBarItemDisplayStyle.Text;
				else if( style == ToolBarItemDisplayStyle.Image )
					style = ToolBarItemDisplayStyle.ImageAndText;

                return style;
            }
            set
            {
                SetValue( FlexToolBarBaseButton.AppearenceProperty, value );
            }
        }

        [Category( "Layout" )]
        [Browsable( true )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Bindable( true )]
        public override TextImageRelation Relation
        {
            // A clone uses its original's relation; inside a drop-down menu the icon is always
            // before the text.
            get
            {
                if( OriginalButton != null )
                    return OriginalButton.Relation;

                if( IsDropDownItem )
                    return TextImageRelation.ImageBeforeText;

                return (TextImageRelation)GetValue( FlexToolBarBaseButton.RelationProperty );
            }
            set
            { 
                SetValue( FlexToolBarBaseButton.RelationProperty, value );
            }
        }
      
        #endregion

        #region FlexToolBarTextBoxItem DropDown SubMenu

        /// <summary>
        /// Other items hook this box's TextChanged to mirror this item's text.
        /// </summary>
        internal FlexBaseTextBox BaseTextBox
        {
            get
            {
                return m_TextBox;
            }
        }

        internal TextBox SecondaryTextBox
        {
            get
            { 
                return m_SecondaryTextBox;
            }
        }

        /// <summary>
        /// True only when the direct parent is a FlexDropDownMenu.
        /// </summary>
        internal bool IsDropDownItem
        {
	        get
	        {
                if( Parent != null && Parent is FlexDropDownMenu )
                    return true;
            
                return false;
	        }
        }

        /// <summary>
        /// Starts the 500 ms delay only for enabled drop-down items, and only if none is already
        /// running, so repeated entries keep the first deadline.
        /// </summary>
        private void CreateShowDelayTimer()
        {
            if( !IsDropDownItem )
                return;

            if( !IsEnabled )
                return;

            if( m_ShowDelayTimer != null )
                return;

            TimerCallback tcb = new TimerCallback( ShowDelayTimer_Elapsed );
            m_ShowDelayTimer = new System.Threading.Timer( tcb );
            m_ShowDelayTimer.Change( 500, 500 );
        }

        private void DestroyShowDelayTimer()
        {
            if( m_ShowDelayTimer == null )
                return;

            m_ShowDelayTimer.Change( -1, -1 );
            m_ShowDelayTimer.Dispose();
            m_ShowDelayTimer = null;
        }

        /// <summary>
        /// Same marshalling as the hover timer: the pool-thread tick only queues CloseSubMenu on
        /// the UI dispatcher.
        /// </summary>
        protected void ShowDelayTimer_Elapsed( object sender )
        {
            if( m_ShowDelayTimer == null )
                return;

            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke( DispatcherPriority.Send, new Action( delegate()
            {
                CloseSubMenu( this );
            } ) );
        }

        internal static void CloseSubMenu( FlexToolBarTextBox textbox )
        {
            textbox.CloseSubMenu();
        }

        /// <summary>
        /// One-shot: the timer is destroyed first. An enabled item in a FlexDropDownMenu closes the
        /// menu's visible submenu and records the menu as
        /// TallaTorDockingManager.ActiveDropDownMenu.
        /// </summary>
        internal void CloseSubMenu()
        {
            DestroyShowDelayTimer();

            if( !IsEnabled )
                return;

            if( Parent == null )
                return;

            if( !IsDropDownItem )
                return;

            if( Parent is FlexDropDownMenu )
            {
                FlexDropDownMenu dditem = Parent as FlexDropDownMenu;

                if( dditem.VisibleSubMenu != null )
                    dditem.VisibleSubMenu.Close( true );

                TallaTorDockingManager.ActiveDropDownMenu = dditem;
            }
            else if( Parent is FlexMenu )
            {
                FlexMenu menu = Parent as FlexMenu;

                if( menu.VisibleSubMenu != null )
                    menu.VisibleSubMenu.Close( true );
            }
        }

        #endregion
        
        #region Core Methods

        /// <summary>
        /// Uses the live mouse position against VisibleArea, or the full bounds when no visible
        /// area is set; false while the item is not in a visual tree.
        /// </summary>
        internal override bool HitTest()
        {
            if( VisualParent == null )
                return false;

            Point p = Mouse.GetPosition( this );
            Rect rect = Rect.Empty;
            if( VisibleArea.IsEmpty )
                rect = new Rect( 0, 0, Width, Height );
            else
                rect = VisibleArea;

            return rect.Contains( p );
        }

        /// <summary>
        /// The designer tests against the full bounds. At run time only the clipped VisibleArea is
        /// tested, and without one every point that reaches this method counts as a hit.
        /// </summary>
        protected override HitTestResult HitTestCore( PointHitTestParameters hitTestParameters )
        {
            if( DesignMode )
            {
                Rect rect = new Rect( 0, 0, Width, Height );
                if( rect.Contains( hitTestParameters.HitPoint ) )
                    return new PointHitTestResult( this, hitTestParameters.HitPoint );

                return null;
            }

            PointHitTestResult result = null;

            if( VisibleArea.IsEmpty || VisibleArea.Contains( hitTestParameters.HitPoint ) )
                result = new PointHitTestResult( this, hitTestParameters.HitPoint );

            return result;
        }

        /// <summary>
        /// Clips to VisibleArea when it is set, otherwise turns clipping off; the designer never
        /// clips.
        /// </summary>
        internal override void UpdateClipRegion()
        {
            if( DesignMode )
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
                return;
            }

            if( VisibleArea.IsEmpty )
            {
                this.ClipToBounds = false;
                this.Clip = null;
                this.VisualClip = null;
                return;
            }

            this.ClipToBounds = true;

            RectangleGeometry geometry = new RectangleGeometry( VisibleArea );
            this.Clip = geometry;
            this.VisualClip = geometry;
        }

        /// <summary>
        /// Includes descendants of either box, since a detached or expanded edit box may live
        /// outside this item's own tree.
        /// </summary>
        internal override bool IsChild( DependencyObject obj )
        {
            if( obj == null )
                return false;

            if( this.IsAncestorOf( obj ) ||
                m_TextBox.IsAncestorOf( obj ) ||
                m_SecondaryTextBox.IsAncestorOf( obj ) )
                return true;

            return false;
        }

        /// <summary>
        /// The item area or the edit box, which may be expanded outside it.
        /// </summary>
        internal bool HitTestChildren()
        { 
            if( HitTest() ||
                m_TextBox.HitTest() )
                return true;

            return false;
        }

        #endregion
        
        #region TextBoxLength

        // FlexToolBarTextBox
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Browsable( true )]
        [Category( "Layout" )]
        public double TextBoxLength
        {
            // Outside preview, a clone reads the length from its original, so resizing the
            // original resizes all its clones.
            get
            {
                if( OriginalButton != null && !IsPreview )
                {
                    FlexToolBarTextBox textbox = OriginalButton as FlexToolBarTextBox;
                    return textbox.TextBoxLength;
                }

                return (double)GetValue( TextBoxLengthProperty );
            }
            set
            { 
                SetValue( TextBoxLengthProperty, value );
            }
        }
        internal static readonly DependencyProperty TextBoxLengthProperty;

        /// <summary>
        /// Static property callback; it forwards to the instance method.
        /// </summary>
        private static void TextBoxLengthChangedEvent( DependencyObject sender,
                                                       DependencyPropertyChangedEventArgs e )
        {
            if( !( sender is FlexToolBarTextBox ) )
                return;

            FlexToolBarTextBox textbox = sender as FlexToolBarTextBox;
            textbox.TextBoxLengthChangedEvent();
        }

        /// <summary>
        /// In vertical layout the length is applied to the edit box's Height, otherwise to its
        /// Width, and ReCalculateSize then resizes the parent container.
        /// </summary>
        protected virtual void TextBoxLengthChangedEvent()
        {
            if( AlignVertical )
                m_TextBox.Height = TextBoxLength;
            else
                m_TextBox.Width = TextBoxLength;

            ReCalculateSize();
        }

        #endregion
        
        #region Text

        // FlexToolBarBaseButton
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
        [Bindable( true )]
        [ReadOnly( false )]
        [Browsable( true )]
        [Category( "Name" )]
        public override string Text
        {
            // Text is the caption shown in the placeholder, not the user's input, which is
            // Content.
            get
            { 
                string text = (string)GetValue( FlexToolBarBaseButton.TextProperty );
				return text;
            }
            set
            { 
                SetValue( FlexToolBarBaseButton.TextProperty, value );
            }
        }

        #endregion

        #region Content

        /// <summary>
        /// The user's text, stored in the edit box. The setter ignores equal values, which ends the
        /// copy loop between linked items, and then calls UpdateBaseTextBox to swap the boxes.
        /// </summary>
        public string Content
        {   
            get
            {
                return BaseTextBox.Text;
            }
            set
            {
                if( BaseTextBox.Text == value )
                    return;

                BaseTextBox.Text = value;
                UpdateBaseTextBox();
            }
        }

        /// <summary>
        /// The placeholder while Content is empty, otherwise the edit box.
        /// </summary>
        protected TextBox GetTextBox()
        {
            if( Content == null || Content.Length == 0 )
                return m_SecondaryTextBox;

            return m_TextBox;
        }

        /// <summary>
        /// Keeps the placeholder caption equal to Text.
        /// </summary>
        protected override void TextChangedCallback( DependencyPropertyChangedEventArgs e )
        {
            base.TextChangedCallback( e );

            m_SecondaryTextBox.Text = Text;
        }
        
        #endregion
        
        #region UpdateBorder

        /// <summary>
        /// While this item is selected in customization mode, a square 4 px hit border is forced.
        /// Otherwise a rounded 2 px border is shown when AlwaysShowBorder is set, or when a
        /// non-drop-down item is hit, checked or focused, or when the item is hit in customization
        /// mode. Its brush is the hit brush while Hit is true and the checked brush otherwise.
        /// </summary>
        internal override void UpdateBorder()
        {
            if( TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.SelectedItemDuringCustomization == this ) 
            {  
                if( m_Border.Parent == null )
                    Children.Add( m_Border );

                m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
                m_Border.BorderThickness = new Thickness( 4 );
                m_Border.CornerRadius = new CornerRadius( 0 );
            }
            else
            {
                m_Border.BorderThickness = new Thickness( 2 );
                m_Border.CornerRadius = new CornerRadius( SystemInformation.ButtonCornerRadius );

		        // This uses the own flag m_bHit, not Hit, so merely hovering the expanded edit box
		        // does not show the border.
		        if( AlwaysShowBorder ||
			        ( ( ( m_bHit || Checked || BaseTextBox.IsFocused ) && !IsDropDownItem ) ||
			          ( Hit && TorsaVoToolItemManager.CustomizationMode ) ) )
		        {
			        if( m_Border.Parent == null )
				        Children.Add( m_Border );

			        if( Hit )
                        m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
			        else
                        m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
		        }
		        else
		        {
			        Children.Remove( m_Border );
		        }
            }

            base.UpdateBorder();
        }
        
        #endregion
        
        #region Composite methods

        /// <summary>
        /// Before the composite list changes, unhooks the text and replacement handlers from the
        /// current first child, which CompositeChildrenChanged hooked.
        /// </summary>
        protected override void CompositeChildrenChanging()
        {
            if( CompositeChildrenIds != null && CompositeChildrenIds.Count > 1 )
            {
                FlexToolBarBaseButton baseButton = null;
                if( TorsaVoToolItemManager.GetToolItem( CompositeChildrenIds[ 0 ], out baseButton ) )
                {
                    if( baseButton is FlexToolBarTextBox )
                    {
                        FlexToolBarTextBox textbox = baseButton as FlexToolBarTextBox;
                        textbox.BaseTextBox.TextChanged -= TextBox_TextChanged;
                        textbox.ItemReplacedEvent -= FirstChildOriginalButton_ItemReplacedEvent;
                    }
                }
            }
        }
        
        /// <summary>
        /// m_OriginalButton is read before and after the base call, so the TextChanged handler
        /// moves from whichever item it named before to whichever it names after.
        /// </summary>
        protected override void OriginalButton_ItemReplacedEvent( object sender, ItemReplacedEventArgs e )
        {
            if( m_OriginalButton != null )
            {
                FlexToolBarTextBox oldItem = m_OriginalButton as FlexToolBarTextBox;
                oldItem.BaseTextBox.TextChanged -= TextBox_TextChanged;
            }

            base.OriginalButton_ItemReplacedEvent( sender, e );

            if( m_OriginalButton != null )
            {
                FlexToolBarTextBox newItem = m_OriginalButton as FlexToolBarTextBox;
                newItem.BaseTextBox.TextChanged += TextBox_TextChanged;
            }
        }
        
        /// <summary>
        /// When the first composite child is replaced, both the text handler and this replacement
        /// handler move from the old item to the new one, so later replacements are followed as
        /// well.
        /// </summary>
        protected void FirstChildOriginalButton_ItemReplacedEvent( object sender, ItemReplacedEventArgs e )
        {
	        if( e.OldItem != null && e.OldItem is FlexToolBarTextBox )
            {
                FlexToolBarTextBox textbox = e.OldItem as FlexToolBarTextBox;
                textbox.BaseTextBox.TextChanged -= TextBox_TextChanged;

                textbox.ItemReplacedEvent -= FirstChildOriginalButton_ItemReplacedEvent;
            }

	        if( e.NewItem != null && e.NewItem is FlexToolBarTextBox )
            {
                FlexToolBarTextBox textbox = e.NewItem as FlexToolBarTextBox;
                textbox.BaseTextBox.TextChanged += TextBox_TextChanged;

                textbox.ItemReplacedEvent += FirstChildOriginalButton_ItemReplacedEvent;
            }
        }

        /// <summary>
        /// After the composite list changes, takes MultiLine and Content from the new first child
        /// and subscribes to its text and replacement events.
        /// </summary>
        protected override void CompositeChildrenChanged()
        {
            if( CompositeChildrenIds != null && CompositeChildrenIds.Count > 1 )
            {
                FlexToolBarBaseButton baseButton = null;
                if( TorsaVoToolItemManager.GetToolItem( CompositeChildrenIds[ 0 ], out baseButton ) )
                {
                    if( baseButton is FlexToolBarTextBox )
                    {
                        FlexToolBarTextBox textbox = baseButton as FlexToolBarTextBox;
                        CopyPropertiesFrom( textbox );
                        textbox.BaseTextBox.TextChanged += TextBox_TextChanged;
                        textbox.ItemReplacedEvent += FirstChildOriginalButton_ItemReplacedEvent;
                    }
                }
            }
        }

        /// <summary>
        /// An item that replaces this one starts with this item's MultiLine and Content.
        /// </summary>
        internal override void HookupItemReplacedEvent( UIElement newItem )
        {
            base.HookupItemReplacedEvent( newItem );

            if( newItem is FlexToolBarTextBox )
            {
                FlexToolBarTextBox textbox = newItem as FlexToolBarTextBox;
                textbox.CopyPropertiesFrom( this );
            }
        }

        /// <summary>
        /// A null source is ignored. MultiLine is copied before Content, and the Content setter
        /// then shows the placeholder or the edit box.
        /// </summary>
        protected void CopyPropertiesFrom( FlexToolBarTextBox textBox )
        {
            if( textBox == null )
                return;

            MultiLine = textBox.MultiLine;
            Content = textBox.Content;
        }

        #endregion
    }
}
