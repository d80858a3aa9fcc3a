/*
 * Shows one search hit as a panel. The header row holds an expander, the found button's caption
 * and a clone of that toolbar button. When the expander is expanded, "Location:", "ToolTip:" and
 * "Detail:" sections appear below the header. The constructor clones the button and builds the
 * path text, and OnInitialized adds the clone and the expander as children. Each Draw method both
 * measures and draws: given a null DrawingContext it draws nothing and only returns the size it
 * needs. MeasureSize, ArrangeOverride and OnRender therefore share one layout calculation.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System;

namespace TallaTor
{ 
	//*****************************************************************************
	//	Class:	SearchResultItem.
	//
	//	Desc:	Displays a search result with its location, tooltip and detail.
	//*****************************************************************************
	[DesignTimeVisibleAttribute(false)]
	internal class SearchResultItem : Panel
	{
		#region Constructors
		/// <summary>
		/// Overrides the default style key so that styles keyed on this type apply to it.
		/// </summary>
		static SearchResultItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof( SearchResultItem ), 
				new FrameworkPropertyMetadata( typeof( SearchResultItem ) ) );
		}
		#endregion 

		#region Constructors
		// Constructs a search result item.
		internal SearchResultItem( SearchItemInfo itemInfo )
		{
			// A non-null background, even a transparent one, makes the whole panel area respond to
			// hit testing.
			this.Background = new SolidColorBrush( Colors.Transparent );
			// Must be set before CloneItem and BuildPath, because both read it.
			m_ItemInfo = itemInfo;

			// Clone the button.
			CloneItem();

			// Build the path to the search item.
			BuildPath();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Children are added here rather than in the constructor. Each add first checks that the
		/// element has no parent, because WPF refuses to add an element that already has one. The
		/// click handler is attached only together with the expander's first add, so it is not
		/// subscribed twice.
		/// </summary>
		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );

			// Add the parts to the search item.
			if( m_ClonedButton != null && m_ClonedButton.Parent == null )
			{
				this.Children.Add( m_ClonedButton );
			}

			if( m_Expander.Parent == null )
			{
				m_Expander.ClickEvent += new ClickEventhandler( Expander_Click );
				this.Children.Add( m_Expander );
			}
		}
		#endregion



		#region EventHandlers
		// Invokes when expander button is clicked.
		protected void Expander_Click( object sender, EventArgs e )
		{
			// Only a SearchClientPanel parent is told to update its scroll bar, since expanding or
			// collapsing changes this item's height.
			if( Parent != null && Parent is SearchClientPanel )
			{
				SearchClientPanel parent = Parent as SearchClientPanel;
				parent.UpdateScrollBar();
			}
		}
		#endregion

		#region Helpers
		// Builds the full path to the search item.
		protected void BuildPath()
		{
			// Joins the path entries with " ---> ", strips ampersands and newlines, and ends with
			// a period. Example: the entries "Edit" and "Find" give "Edit ---> Find.".
			m_csPath = null;
			foreach( string path in m_ItemInfo.Path )
			{
				if( m_csPath == null )
				{
					m_csPath = path;
				}
				else
				{
					m_csPath += " ---> " + path;
				}
			}

			TallaTorUtil.RemoveAmpersand( ref m_csPath );
			TallaTorUtil.RemoveNewLine( ref m_csPath );
			m_csPath += ".";
		}

		// Gets the tooltip text.
		protected string ToolTipText
		{
			get
			{
				if( m_ItemInfo.ToolTip == null )
				{
					return null;
				}

				return m_ItemInfo.ToolTip;
			}
		}

		// Gets the help text.
		protected string HelpContext
		{
			get
			{
				if( m_ItemInfo.HelpContext == null )
				{
					return null;
				}

				return m_ItemInfo.HelpContext;
			}
		}

		// Clones the toolbar button.
		protected void CloneItem()
		{
			// Without a button no clone is made. MeasureSize then reports Size.Empty, and
			// OnInitialized adds only the expander.
			if( m_ItemInfo.Button == null )
			{
				return;
			}

			m_ClonedButton = TorsaVoToolItemManager.CloneItem( m_ItemInfo.Button, true );
			m_ClonedButton.AlwaysShowBorder = true;
		}
		#endregion

		#region Drawing Helpers
		// Draws the search item button.
		internal Size DrawTitle( Size szAvailable, DrawingContext dc, Point ptTopLeft )
		{
			// The header row is laid out as an expander slot the size of a medium caption button,
			// a 3-unit gap, the caption text plus one indent, and then the cloned button. Example:
			// caption slot 18, text 80, indent 12 and button 24 give a width of 80 + 12 + 24 + 18
			// + 3 = 137.
			Size szMediumButton = SystemInformation.MediumCaptionButtonSize;
			// Without a cloned button the button takes no space in the title.
			Size szButtonSize = m_ClonedButton != null ? m_ClonedButton.MeasureSize( false, FLEX_DOCKING_ALIGN.NONE ) : new Size( 0, 0 );

			double dButtonWidth = szButtonSize.Width;
			double dButtonHeight = szButtonSize.Height;
			double dMaxTextWidth = 0;
			double dTextHeight = 0;

			if( m_ItemInfo.Button != null && m_ItemInfo.Button.Text != null )
			{
				string csText = m_ItemInfo.Button.Text;
				TallaTorUtil.RemoveAmpersand( ref csText );
				TallaTorUtil.RemoveNewLine( ref csText );

				Typeface typeface = new Typeface( SystemFonts.CaptionFontFamily, 
				                                  FontStyles.Normal, 
				                                  FontWeights.SemiBold, 
				                                  FontStretches.Normal );
				
				FormattedText formattedText = new FormattedText( csText, 
				                                                 System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
				                                                 FlowDirection.LeftToRight, 
				                                                 typeface, 
				                                                 12, 
				                                                 SystemColors.InfoTextBrush );

				formattedText.TextAlignment = TextAlignment.Left;
				formattedText.Trimming      = TextTrimming.CharacterEllipsis;
				// Limits the caption to the available width, and text that does not fit is trimmed
				// with an ellipsis.
				formattedText.MaxTextWidth  = szAvailable.Width;

				dMaxTextWidth = formattedText.Width + m_dIndent;
				dTextHeight   = formattedText.Height;

				if( dc != null )
				{
					// Centres the text vertically against the button. Example: text height 16 and
					// button height 22 give a padding of 3.
					double dPadding = ( Math.Max( dTextHeight, dButtonHeight ) - dTextHeight ) / 2;
					dc.DrawText( formattedText, 
					             new Point( szMediumButton.Width + 3, dPadding ) );
				}
			}
			
			double dWidth = dMaxTextWidth + dButtonWidth + szMediumButton.Width + 3;
			// The row height is the tallest of the text, the button and the caption button, plus
			// 3.
			double dHeight = Math.Max( dTextHeight, Math.Max( dButtonHeight, szMediumButton.Height ) ) + 3;
			
			return new Size( dWidth, dHeight );
		}



		//*****************************************************************************
		//	Method:	DrawToolTip()
		//
		//	Desc:	Draws the tooltip text.
		//*****************************************************************************
		internal Size DrawToolTip( Size szAvailable, DrawingContext dc, Point ptTopLeft )
		{
			// Lays out the section as a bold "ToolTip:" heading at one indent, with the tooltip
			// text below it at two indents. When there is no tooltip it returns 0 by 0, and
			// OnRender then adds no gap.
			double dMaxTextWidth  = 0;
			double dTextHeight    = 0;

			// Draws the tooltip text.
			if( ToolTipText != null )
			{
				Typeface typeface = new Typeface( SystemFonts.MenuFontFamily, 
				                                  FontStyles.Normal, 
				                                  FontWeights.SemiBold, 
				                                  FontStretches.Normal );
				
				FormattedText formattedText = new FormattedText( "ToolTip:", 
				                                                 System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
				                                                 FlowDirection.LeftToRight, 
				                                                 typeface, 
				                                                 12, 
				                                                 SystemColors.InfoTextBrush );

				formattedText.TextAlignment = TextAlignment.Left;
				formattedText.Trimming      = TextTrimming.CharacterEllipsis;
				// Each line's width is the available width minus its own indent, so the trimmed
				// text still ends inside the available area.
				formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent;

				dMaxTextWidth = formattedText.Width;
				dTextHeight = formattedText.Height;

				if( dc != null )
				{
					Point ptText = new Point( ptTopLeft.X + m_dIndent, ptTopLeft.Y );
					dc.DrawText( formattedText, ptText );
				}

				// Draw the actual tooltip content.
				typeface = new Typeface( SystemFonts.MenuFontFamily, 
				                                  FontStyles.Normal, 
				                                  FontWeights.Regular, 
				                                  FontStretches.Normal );
				
				formattedText = new FormattedText( ToolTipText, 
				                                   System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
				                                   FlowDirection.LeftToRight, 
				                                   typeface, 
				                                   12, 
				                                   SystemColors.InfoTextBrush );

				formattedText.TextAlignment = TextAlignment.Left;
				formattedText.Trimming      = TextTrimming.CharacterEllipsis;
				formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent * 2;

				double dToolTipWidth        = formattedText.Width;
				double dToolTipHeight       = formattedText.Height;

				if( dc != null )
				{
					Point ptToolTip = new Point( ptTopLeft.X + m_dIndent * 2, ptTopLeft.Y + dTextHeight );
					dc.DrawText( formattedText, ptToolTip );
				}


				// Width is the wider of the two lines including their indents. Example: a 50-wide
				// heading and a 200-wide body give max(24 + 200, 50 + 12) = 224.
				double dWidth = Math.Max( m_dIndent * 2 + dToolTipWidth, dMaxTextWidth + m_dIndent );
				double dHeight = dToolTipHeight + dTextHeight + 3;

				return new Size( dWidth, dHeight );
			}

			return new Size( dMaxTextWidth, dTextHeight );
		}
		#endregion

		#region Drawing Helpers
		// Draws the help context.
		internal Size DrawHelpContext( Size szAvailable, DrawingContext dc, Point ptTopLeft )
		{
			// Follows the same layout as DrawToolTip, using the heading "Detail:" and the help
			// text. A missing help text returns 0 by 0.
			double dMaxTextWidth = 0;
			double dTextHeight = 0;

			if( HelpContext != null )
			{
				Typeface typeface = new Typeface( SystemFonts.MenuFontFamily, 
				                                  FontStyles.Normal, 
				                                  FontWeights.SemiBold, 
				                                  FontStretches.Normal );
				
				FormattedText formattedText = new FormattedText( "Detail:", 
				                                                 System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
				                                                 FlowDirection.LeftToRight, 
				                                                 typeface, 
				                                                 12, 
				                                                 SystemColors.InfoTextBrush );

				formattedText.TextAlignment = TextAlignment.Left;
				formattedText.Trimming      = TextTrimming.CharacterEllipsis;
				formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent;

				dMaxTextWidth = formattedText.Width;
				dTextHeight = formattedText.Height;

				if( dc != null )
				{
					Point pt = new Point( ptTopLeft.X + m_dIndent, ptTopLeft.Y );
					dc.DrawText( formattedText, pt );
				}

				// Draw the actual help content.
				typeface = new Typeface( SystemFonts.MenuFontFamily, 
				                                  FontStyles.Normal, 
				                                  FontWeights.Regular, 
				                                  FontStretches.Normal );
				
				formattedText = new FormattedText( HelpContext, 
				                                   System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
				                                   FlowDirection.LeftToRight, 
				                                   typeface, 
				                                   12, 
				                                   SystemColors.InfoTextBrush );

				formattedText.TextAlignment = TextAlignment.Left;
				formattedText.Trimming      = TextTrimming.CharacterEllipsis;
				formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent * 2;

				double dHelpContextWidth    = formattedText.Width;
				double dHelpContextHeight   = formattedText.Height;

				if( dc != null )
				{
					Point ptText = new Point( ptTopLeft.X + m_dIndent * 2, ptTopLeft.Y + dTextHeight );
					dc.DrawText( formattedText, ptText );
				}


				// Example: a 40-wide heading and a 150-wide body give max(24 + 150, 40 + 12) =
				// 174. The height is both line heights plus 3.
				double dWidth = Math.Max( m_dIndent * 2 + dHelpContextWidth, dMaxTextWidth + m_dIndent );
				double dHeight = dHelpContextHeight + dTextHeight +3;

				return new Size( dWidth, dHeight );
			}

			return new Size( dMaxTextWidth, dTextHeight );
		}



		// Draws path and description.
		internal Size DrawPath( Size szAvailable, DrawingContext dc, Point ptTopLeft )
		{
			// Unlike the other sections, the location section is always drawn, so its returned
			// height is never 0. BuildPath, run in the constructor, sets the m_csPath text that is
			// read here.
			Typeface typeface = new Typeface( SystemFonts.MenuFontFamily, 
			                                  FontStyles.Normal, 
			                                  FontWeights.SemiBold, 
			                                  FontStretches.Normal );
				
			FormattedText formattedText = new FormattedText( "Location:", 
			                                                 System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
			                                                 FlowDirection.LeftToRight, 
			                                                 typeface, 
			                                                 12, 
			                                                 SystemColors.InfoTextBrush );

			formattedText.TextAlignment = TextAlignment.Left;
			formattedText.Trimming      = TextTrimming.CharacterEllipsis;
			formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent;

			double dMaxTextWidth2 = formattedText.Width;
			double dTextHeight2    = formattedText.Height;

			if( dc != null )
			{
				Point pt = new Point( ptTopLeft.X + m_dIndent, ptTopLeft.Y );
				dc.DrawText( formattedText, pt );
			}

			// Draw the path.
			string csPath = m_csPath.ToString();
			TallaTorUtil.RemoveAmpersand( ref csPath );

			typeface = new Typeface( SystemFonts.MenuFontFamily, 
			                                  FontStyles.Normal, 
			                                  FontWeights.Regular, 
			                                  FontStretches.Normal );
				
			formattedText = new FormattedText( csPath, 
			                                   System.Globalization.CultureInfo.GetCultureInfo( "en-us" ), 
			                                   FlowDirection.LeftToRight, 
			                                   typeface, 
			                                   12, 
			                                   SystemColors.InfoTextBrush );

			formattedText.TextAlignment = TextAlignment.Left;
			formattedText.Trimming      = TextTrimming.CharacterEllipsis;
			formattedText.MaxTextWidth  = szAvailable.Width - m_dIndent * 2;

			double dPathWidth    = formattedText.Width;
			double dPathHeight   = formattedText.Height;

			if( dc != null )
			{
				Point ptPath = new Point( ptTopLeft.X + m_dIndent * 2, ptTopLeft.Y + dTextHeight2 );
				dc.DrawText( formattedText, ptPath );
			}


			// Width and height follow the same rule as the tooltip and detail sections.
			double dWidth = Math.Max( m_dIndent * 2 + dPathWidth, dMaxTextWidth2 + m_dIndent );
			double dHeight = dPathHeight + dTextHeight2 + 3;

			return new Size( dWidth, dHeight );
		}
		#endregion



		#region Measure, Arrange, and Render
		// Measures the search result item.
		internal Size MeasureSize( Size szAvailable )
		{
			// Size.Empty has negative-infinity dimensions in WPF, so callers need to check IsEmpty
			// rather than use it as a zero size.
			if( m_ClonedButton == null )
			{
				return Size.Empty;
			}

			// Keeps 3 units of margin, and the width is clamped so it never goes below 0.
			Size szMeasure = new Size( Math.Max( 0, szAvailable.Width - 3 ), szAvailable.Height );
			Size szMeasured = DrawTitle( szMeasure, null, new Point( 0, 0 ) );

			if( !m_Expander.Expanded )
			{
				// When collapsed, only the header row counts, rounded up to whole units. Example:
				// 136.4 by 21.2 becomes 137 by 22.
				return new Size( Math.Ceiling( szMeasured.Width ), Math.Ceiling( szMeasured.Height ) );
			}

			// Measures the path.
			double dMaxWidth = 0;
			double dTotalHegith = 0;
			dMaxWidth = Math.Max( dMaxWidth, szMeasured.Width );

			// This is the desire size needed for path.
			Size szPath = DrawPath( szMeasure, null, new Point( 0, 0 ) );
			dMaxWidth = Math.Max( dMaxWidth, szPath.Width );


			Size szToolTip = DrawToolTip( szMeasure, null, new Point( 0, 0 ) );
			dMaxWidth = Math.Max( dMaxWidth, szToolTip.Width );

			Size szHelpContext = DrawHelpContext( szMeasure, null, new Point( 0, 0) );
			dMaxWidth = Math.Max( dMaxWidth, szHelpContext.Width );

			// The total height is the header height plus the three section heights, and the width
			// is the widest of the four.
			dTotalHegith = szMeasured.Height + szPath.Height + szToolTip.Height + szHelpContext.Height;

			return new Size( Math.Ceiling( dMaxWidth ), Math.Ceiling( dTotalHegith ) );
		}

		// Measures the expander.
		protected override Size MeasureOverride( Size availableSize )
		{
			// Fixes the expander at caption-button size, and the attached cloned button at its own
			// measured size, before the base measure runs.
			Size szMediumButtonSize = SystemInformation.MediumCaptionButtonSize;
			m_Expander.InvalidateMeasure();
			m_Expander.Width  = szMediumButtonSize.Width;
			m_Expander.Height = szMediumButtonSize.Height;

			if( m_ClonedButton != null && m_ClonedButton.Parent != null )
			{
				Size szToolbarButtonSize = m_ClonedButton.MeasureSize( false, FLEX_DOCKING_ALIGN.NONE );

				m_ClonedButton.InvalidateMeasure();
				m_ClonedButton.Width  = szToolbarButtonSize.Width;
				m_ClonedButton.Height = szToolbarButtonSize.Height;
			}
			
			return( base.MeasureOverride( availableSize ) );
		}
		

		// Arranges the expander.
		protected override Size ArrangeOverride( Size finalSize )
		{
			TallaTorUtil.SetPassInitialMeasure( this, true );

			// The header size is recomputed from the item's own Width and Height so the child
			// positions match the row that OnRender draws.
			Size szTitle = DrawTitle( new Size( this.Width, this.Height ), null, new Point( 0, 0 ) );

			// Arrange the expander.
			if( m_Expander.Parent != null )
			{
				// The expander sits at the left edge, centred vertically in the header row.
				double dYOffset = ( ( szTitle.Height - m_Expander.Height ) / 2 );
				double dXOffset = 0;
				m_Expander.Arrange( new Rect( dXOffset, dYOffset, m_Expander.Width, m_Expander.Height ) );
			}
				
			if( m_ClonedButton != null && m_ClonedButton.Parent != null )
			{
				double dYOffset = ( ( szTitle.Height - m_ClonedButton.Height ) / 2 );
				// The button is right-aligned within the header width. Example: a header 137 wide
				// and a button 24 wide put the button at x = 113.
				double dXOffset = szTitle.Width - m_ClonedButton.Width;
				m_ClonedButton.Arrange( new Rect( dXOffset, dYOffset, m_ClonedButton.Width, m_ClonedButton.Height ) );
			}

			return( base.ArrangeOverride( finalSize ) );
		}
		

		// Renders the SearchResultItem.
		protected override void OnRender( DrawingContext dc )
		{
			// Draws the header first. When the item is expanded, the location, tooltip and detail
			// sections follow, each starting 3 units below the previous one. A section with zero
			// height adds no gap.
			Size szAvailable = new Size( this.Width, this.Height );

			// Draw the tool button and title.
			double dCurrentHeight = 0;

			Size szTitle = DrawTitle( szAvailable, dc, new Point( 0, dCurrentHeight ) );

			if( !m_Expander.Expanded )
			{
				return;
			}

			dCurrentHeight += szTitle.Height + 3;


			// Draws the path.
			Size szPath = DrawPath( szAvailable, dc, new Point( 0, dCurrentHeight ) );
			if( szPath.Height != 0 )
			{
				dCurrentHeight += szPath.Height + 3;
			}

			// Draws the tooltip text.
			Size szToolTip = DrawToolTip( szAvailable, dc, new Point( 0, dCurrentHeight ) );
			if( szToolTip.Height != 0 )
			{
				dCurrentHeight += szToolTip.Height + 3;
			}

			// Draws the help text.
			DrawHelpContext( szAvailable, dc, new Point( 0, dCurrentHeight ) );
		}



		/// <summary>
		/// Re-lays out the item at its current bounds. It does nothing while the main window is
		/// closing or when the bounds are empty. Width and Height are pinned to the bounds for the
		/// arrange pass. Any dimension that was automatic (NaN) is then set back to NaN so it keeps
		/// sizing automatically.
		/// </summary>
		internal void Refresh()
		{
			// Don't refresh if the main window is closing.
			if( TallaTorDockingManager.MDIParent.MDIClosing )
			{
				return;
			}

			Rect rect = Bounds;
			
			if( rect.IsEmpty )
			{
				return;
			}
			
			// This method will force layout the special shaper when the main 
			// window is maximized/ressized.
			bool bWidthAuto = Double.IsNaN( Width );
			bool bHeightAuto = Double.IsNaN( Height );
			
			InvalidateMeasure();
			Width = rect.Width;
			Height = rect.Height;
			
			Arrange( rect );
			
			if( bWidthAuto )
				Width = Double.NaN;
			if( bHeightAuto )
				Height = Double.NaN;
		}
		#endregion

		#region Properties
		// Gets the bounds of the SearchItem.
		public Rect Bounds
		{
			get
			{
				return TallaTorUtil.GetBounds( this );
			}
		}
		#endregion



		#region Helper
		/// <summary>
		/// Forwards to the cloned button, if there is one.
		/// </summary>
		internal void StopAnimation()
		{
			if( m_ClonedButton != null )
			{
				m_ClonedButton.StopAnimation();
			}
		}
		

		internal string SearchContent
		{
			get
			{
				return m_csSearchContent;
			}
			set
			{
				m_csSearchContent = value;
			}
		}
		#endregion



		#region Members

		private SearchItemInfo m_ItemInfo = null;
		private string m_csSearchContent = null;
		private string m_csPath = null;

		/// <summary>
		/// Created together with the item. Its Expanded state decides whether the sections below
		/// the header are measured and drawn.
		/// </summary>
		private FlexExpanderButton m_Expander = new FlexExpanderButton();
		/// <summary>
		/// Null when the search item info has no button.
		/// </summary>
		protected FlexToolBarBaseButton m_ClonedButton;

		/// <summary>
		/// One indent sets headings in, two indents set section bodies in, and one indent is added
		/// to the header text width.
		/// </summary>
		private double m_dIndent = 12;
		#endregion
	}
}
