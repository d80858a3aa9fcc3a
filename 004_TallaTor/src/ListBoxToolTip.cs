/*
 * Draws a one-line copy of a list item's or combo-box text box's text on a panel laid over that
 * element, using the element's text area in MDI-frame coordinates. Setting AssociatedElement
 * captures the text and the rectangle at that moment. Show then adds the panel to the MDI parent,
 * moves the rectangle back inside the frame, arranges the panel there and brings it to the front.
 * OnRender paints the background and the text in the owning list box's or inner text box's font.
 * Hide detaches the panel and clears the captured state.
 */
using System;


using System.ComponentModel;

using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace TallaTor
{
    [ToolboxItem(false)]
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ListBoxToolTip : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Overrides the default style key so that a style keyed on this type, rather than on
        /// Panel, is the one applied.
        /// </summary>
        static ListBoxToolTip()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ListBoxToolTip),
                new FrameworkPropertyMetadata(typeof(ListBoxToolTip)));
        }


        public ListBoxToolTip()
        {
            // The background comes from the current theme colour and is rebuilt by
            // Resource_ThemeChanged, so the tooltip follows theme switches.
            Background=new SolidColorBrush( SystemManager.FlexColors.ListItemPopupToolTipBackgroundColor);

            Focusable = false;
            IsEnabled = true;
            this.Opacity = 1.0;
            ResourcesManager.ThemeChanged += Resource_ThemeChanged;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected internal bool DesignMode
        {
            get
            {
                return DesignerProperties.GetIsInDesignMode(this);
            }
        }

        protected virtual void Resource_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            Background=new SolidColorBrush( SystemManager.FlexColors.ListItemPopupToolTipBackgroundColor);
        }

        private FrameworkElement m_AssociatedElement;
        /// <summary>
        /// The setter snapshots Text and TextAreaAtMDIFrame at assignment time, so later changes to
        /// the element are not seen until it is assigned again. For null or any other element type,
        /// the text becomes null and the rectangle Empty. CalculateSize then does nothing, and
        /// OnRender draws nothing because no font is found.
        /// </summary>
        public FrameworkElement AssociatedElement
        {
            get
            {
                return m_AssociatedElement;
            }
            set
            {
                m_AssociatedElement=value;


                if (m_AssociatedElement!=null && m_AssociatedElement is FlexListItem)
                {
                    FlexListItem listItem=m_AssociatedElement as FlexListItem;
                    m_csText=listItem.Text;
                    m_rectBoundsAtMDIFrame=listItem.TextAreaAtMDIFrame;
                }
                else if (m_AssociatedElement!=null && m_AssociatedElement is ComboBoxTextBox)
                {
                    ComboBoxTextBox textBox=m_AssociatedElement as ComboBoxTextBox;
                    m_csText=textBox.Text;
                    m_rectBoundsAtMDIFrame=textBox.TextAreaAtMDIFrame;
                }
                else
                {
                    m_csText=null;
                    m_rectBoundsAtMDIFrame=Rect.Empty;
                }
            }
        }

        /// <summary>
        /// Empty means there is no target. It is the state after construction, after Hide, and
        /// after assigning an unsupported element.
        /// </summary>
        private Rect m_rectBoundsAtMDIFrame=Rect.Empty;

        string m_csText;

        /// <summary>
        /// Keeps the text area's size and only shifts its position. With the frame at the origin,
        /// 500 wide, a text area at left 450 and 100 wide gives 550 &gt; 500, so the left edge
        /// moves to 500 - 100 = 400.
        /// </summary>
        protected void CalculateSize()
        {
            if (m_rectBoundsAtMDIFrame.IsEmpty)
                return;


            Point ptTopLeft=m_rectBoundsAtMDIFrame.TopLeft;
            double dWidth=m_rectBoundsAtMDIFrame.Width;
            double dHeight=m_rectBoundsAtMDIFrame.Height;

            double dLeft=ptTopLeft.X;
            double dTop=ptTopLeft.Y;

            Rect rectMDIFrame=TallaTorDockingManager.MDIParent.MDIFrameBounds;

            bool hitLeft=dLeft+dWidth>rectMDIFrame.Width;
            bool hitBottom=( dTop+Height ) > rectMDIFrame.Height;

            // Only one correction is applied per call: when the right edge overflows, the bottom
            // check is not acted on.
            if (hitLeft)
            {
                dLeft=rectMDIFrame.Right-dWidth;
            }
            else if (hitBottom)
            {
                dTop=rectMDIFrame.Bottom-dHeight;
            }

            // SetBounds ignores the rectangle while the panel has no parent, which is why Show
            // adds the panel to the MDI parent first.
            SetBounds(new Rect(dLeft,dTop,dWidth,dHeight));
        }

        public void Hide()
        {
            {
                TallaTorUtil.DisConnectFromParent(this);

                // Going through the property setter clears the captured text and rectangle as well
                // as the element.
                AssociatedElement=null;
                m_rectBoundsAtMDIFrame=Rect.Empty;
            }
        }

        /// <summary>
        /// Does nothing in the designer or without an associated element. The order of steps
        /// matters: parent first so that SetBounds can arrange, then Refresh to invalidate and
        /// redraw at the new bounds, then bring to the front.
        /// </summary>
        public void Show()
        {
            if (DesignMode || AssociatedElement==null)
                return;

            {
                TallaTorDockingManager.MDIParent.AddChild(this);

                CalculateSize();
                Refresh();
                TallaTorUtil.BringToFront(this);
            }
        }
        /// <summary>
        /// Skips work while the MDI parent is closing. Otherwise it re-arranges the panel at its
        /// current bounds with explicit Width and Height, so that the arrange uses that size.
        /// </summary>
        internal void Refresh()
        {
            if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
                return;

            Rect r=Bounds;
            if (r.IsEmpty)
                return;

            // Width and Height that were NaN (automatic) before the arrange are set back to NaN
            // afterwards, so auto-sizing is kept.
            bool wasWidthNaN=double.IsNaN(Width);
            bool wasHeightNaN=double.IsNaN(Height);

            InvalidateMeasure();
            InvalidateVisual();

            Width=r.Width;
            Height=r.Height;


            Arrange(r);

            if (wasWidthNaN)
                Width=double.NaN;
            if (wasHeightNaN)
                Height=double.NaN;
        }




        internal virtual Rect Bounds
        {
            get
            {
                return TallaTorUtil.GetBounds(this);
            }
        }

        /// <summary>
        /// Rejects empty rectangles, rectangles with any NaN component, and elements that
        /// TallaTorUtil reports as not ready. It also skips the arrange when the bounds are
        /// unchanged, the initial measure has passed and the arrange is still valid.
        /// </summary>
        public void SetBounds(Rect rectBounds)
        {
            if (Parent==null)
                return;

            if (rectBounds.IsEmpty || !TallaTorUtil.IsReadyForArrange(this) || double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top)||
                double.IsNaN(rectBounds.Width)||double.IsNaN(rectBounds.Height))
            {
                return;
            }

            if (Bounds==rectBounds && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
                return;

            {
                Width=rectBounds.Width;
                Height=rectBounds.Height;

                Arrange(rectBounds);
            }
        }


        //*********************************************************************
        protected override HitTestResult HitTestCore( PointHitTestParameters hitTestParameters )
        {
            // Only in design mode does a point inside the panel count as a hit. At run time null
            // is returned, so the tooltip is never reported as hit.
            if ( DesignMode )
            {
                Rect rectNow = new Rect( 0,0,Width,Height );
                if (rectNow.Contains(hitTestParameters.HitPoint))
                    return new PointHitTestResult( this, hitTestParameters.HitPoint );
            }
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing needs an explicit size, which SetBounds supplies; with NaN Width or Height
            // nothing is painted.
            if (Double.IsNaN(Width) || Double.IsNaN(Height) )
                return;

            FontFamily fontFamily = null;
            FontStyle fontStyle = FontStyles.Normal;
            double FontSize = double.NaN;

            if ( m_csText!=null && AssociatedElement!=null && AssociatedElement is FlexListItem )
            {
                FlexListItem listItem = AssociatedElement as FlexListItem;
                // The list item's parent is cast to FlexListBox and its font is used, so the text
                // matches the list's own rendering.
                FlexListBox listBox = listItem.Parent as FlexListBox;

                fontStyle = listBox.FontStyle;
                fontFamily = listBox.Font;
                FontSize = listBox.FontSize;
            } else
            if ( m_csText!=null && AssociatedElement!=null && AssociatedElement is ComboBoxTextBox )
            {
                ComboBoxTextBox comboBox = AssociatedElement as ComboBoxTextBox;
                TextBox textBox = comboBox.TextBox;

                fontStyle = textBox.FontStyle;
                fontFamily = textBox.FontFamily;
                FontSize = textBox.FontSize;
            }

            if ( fontFamily==null )
                return;

            Rect rectNow = new Rect( 0, 0, Width, Height );
            drawingContext.DrawRectangle( Background, null, rectNow );

            String csText = m_csText;
            // Ampersands and line breaks are stripped so that the copy shows plain single-line
            // text; MaxLineCount further limits it to one line.
            TallaTorUtil.RemoveAmpersand( ref csText );
            TallaTorUtil.RemoveNewLine( ref csText );

            Typeface typefaceNow = new Typeface ( fontFamily , fontStyle , FontWeights.Normal , FontStretches.Normal );

                FormattedText text = new FormattedText
                (        csText,
                        CultureInfo.GetCultureInfo( "en-us" ),
                        FlowDirection.LeftToRight,
                        typefaceNow ,FontSize,
                            IsEnabled ? SystemColors.InfoTextBrush : SystemColors.GrayTextBrush

                 );

                text.TextAlignment = TextAlignment.Left;
                 
                text.MaxLineCount = 1;

            drawingContext.DrawText(text, new Point( 0,0 ));
        }
        /// <summary>
        /// Delegates to TallaTorUtil with the design-mode flag.
        /// </summary>
        public virtual Rect BoundsAtMDIFrame
        {
            get
            {
                return TallaTorUtil.GetBoundsAtMDIFrame(this,DesignMode);
            }
        }
    }
}
