/*
 * Draws, sizes and dispatches input for a toolbar button that can show text, an icon or both.
 * MeasureSize computes the preferred size from font, icon and layout, and TextArea and IconArea
 * place text and icon by centring that size inside the actual Width and Height. OnRender draws the
 * background and then calls DrawText and DrawIcon, which reuse those rectangles. The Hit, Checked
 * and LeftDown states drive the separate m_Border element through UpdateBorder and GetBorder. Most
 * input overrides call the base handler first and then forward the event to the command bound to
 * CommandID.
 */
using System;
using System.ComponentModel;
using System.CodeDom;
using System.Resources;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Windows.Design;
using System.Runtime.InteropServices;


namespace TallaTor
{
	/// <summary>
	/// Flex Tool Bar Button
	/// </summary>
	[ToolboxBrowsable(true)]
	[ToolboxItem(true)]	
	public class FlexToolBarButton : FlexToolBarBaseButton
	{
		/// <summary>
		/// Copy constructor used when building a preview of another button; the original is kept so
		/// clicks can be forwarded to it by RaiseClickEvent.
		/// </summary>
		internal FlexToolBarButton(FlexToolBarBaseButton originalButton,bool bPreview):
			base(originalButton,bPreview) 
		{
			Text = "Button";

			Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
			Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
		}

		internal FlexToolBarButton(FlexToolBarBaseButton originalButton):
			base(originalButton) 
		{
			Text = "Button";

			Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
			Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
		}

		/// <summary>
		/// All three constructors give a new button the text "Button" and the default toolbar
		/// button size from SystemManager.FlexParameters.
		/// </summary>
		public FlexToolBarButton()
		{
			Text = "Button";

			Width = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
			Height = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
		}

		#region OverrideMetaData

		/// <summary>
		/// Specify this button can used as a ldefault style
		/// </summary>
		static FlexToolBarButton() 
		{
			// Points the default style key at this type, so a style declared for FlexToolBarButton
			// is picked up instead of the base class style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexToolBarButton), new FrameworkPropertyMetadata(typeof(FlexToolBarButton)));		
			// Makes every instance focusable by default, so the keyboard focus overrides below can
			// fire.
			FocusableProperty.OverrideMetadata(typeof(FlexToolBarButton), new UIPropertyMetadata(true));
		}

		#endregion OverrideMetaData

		#region Event

		/// <summary>
		/// This button should handle its event in all Mode, include design mode
		/// </summary>
		public event ClickEventhandler ClickEvent;

		#endregion Event

		/// <summary>
		/// Responsible for drawing on the display
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// A zero-sized button has nothing to draw, and the area calculations below would
			// produce degenerate rectangles.
			if(Width == 0 || Height == 0)
				return;

			// Outside the designer a button that is not yet in a tree is skipped; in design mode
			// it is drawn even without a parent.
			bool bDesignMode = DesignMode;
			if(!bDesignMode && Parent == null)
				return;

			bool bAlignVertically = false;
			// Text is laid out vertically only when the parent toolbar is docked left or right,
			// and never in design mode.
			if(Parent is FlexToolBar)
			{
				FlexToolBar tParent = Parent as FlexToolBar;
				bAlignVertically = (!bDesignMode && 
					(tParent.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
					(tParent.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)));
			}

            // A disabled button gets no background at all; only its text and a half-transparent
            // icon are drawn.
            if (IsEnabled)
            {
                if (Checked)
                {
                    LinearGradientBrush tLinearGradientBrush = new LinearGradientBrush();
                    Color tStartColor = Colors.Gold;
                    Color tEndColor = Colors.Goldenrod;
                    Color tMiddleColor = Colors.LightGoldenrodYellow;
                    // The gold gradient runs across the button's short side: left to right when
                    // the toolbar is vertical, top to bottom when it is horizontal.
                    if (bAlignVertically)
                    {
                        tLinearGradientBrush.StartPoint = new Point(0, .5);
                        tLinearGradientBrush.EndPoint = new Point(1, .5);
                    }
                    else
                    {
                        tLinearGradientBrush.StartPoint = new Point(.5, 0);
                        tLinearGradientBrush.EndPoint = new Point(.5, 1);
                    }
                    tLinearGradientBrush.GradientStops.Add(new GradientStop(tStartColor, 0));
                    tLinearGradientBrush.GradientStops.Add(new GradientStop(tMiddleColor, 0.5));
                    tLinearGradientBrush.GradientStops.Add(new GradientStop(tEndColor, 1.0));

                    // The background is clipped to the same rectangle that GetBorder gives the
                    // border, so a checked or pressed button shows a shrunken fill.
                    Rect tBorder = GetBorder();
                    RectangleGeometry tRectangleGeometry = new RectangleGeometry(tBorder, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                    drawingContext.DrawGeometry(tLinearGradientBrush, null, tRectangleGeometry);
                }
                else
                {
                    Rect tBorder = GetBorder();
                    RectangleGeometry tRectangleGeometry = new RectangleGeometry(tBorder, SystemInformation.ButtonCornerRadius, SystemInformation.ButtonCornerRadius);
                    drawingContext.DrawGeometry(Background, null, tRectangleGeometry);
                }
            }

			// Vertical text is scaled by the MDI parent's XYRatio, and a pressed button shrinks
			// font and icon to 80 percent, for example a 12 point font draws at 9.6.
			double dFontSize = FontSize;
			if(bAlignVertically)
				dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;
			double dIconSize = Icon != null ? IconSize : 0;
			if (LeftDown)
			{
			    dFontSize *= 0.8;
                dIconSize *= 0.8;
			}
			double dTextAreaHeight = 0;
			double dTextAreaWidth = 0;
			// Text is measured here only to know its footprint; for vertical layout width and
			// height are swapped so they describe the rotated text.
			if (Text != null)
			{
				String sText = Text.ToString();
				TallaTorUtil.RemoveAmpersand(ref sText);

				Typeface tBoldTypeface = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
				Typeface tNormalTypeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
				// The semibold face is used only while the mouse is over an enabled button,
				// matching what DrawText renders.
				FormattedText tFormattedText = new FormattedText(sText, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
								FlowDirection.LeftToRight, 
                                (Hit && IsEnabled) ? tBoldTypeface : tNormalTypeface,
								dFontSize, FontBrush);
				tFormattedText.TextAlignment = TextAlignment.Left;
				tFormattedText.Trimming = TextTrimming.WordEllipsis;
				if(bAlignVertically)
				{
					dTextAreaWidth = tFormattedText.Height;
					dTextAreaHeight = tFormattedText.Width;
				}
				else
				{
					dTextAreaWidth = tFormattedText.Width;
					dTextAreaHeight = tFormattedText.Height;
				}
			}
			
			// Both helpers take the same measured sizes, so text and icon positions stay
			// consistent with each other.
			DrawText(drawingContext,bAlignVertically,dTextAreaWidth, dTextAreaHeight, dFontSize, dIconSize);
			DrawIcon(drawingContext,bAlignVertically,dTextAreaWidth, dTextAreaHeight, dFontSize, dIconSize);
		}//protected override void OnRender(DrawingContext drawingContext)

		protected void DrawText(DrawingContext drawingContext, bool bAlignVertically, 
			double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
		{
			bool bDesignMode = DesignMode;
			// Mirrors the check in OnRender, because DrawText can also be called directly by
			// derived classes.
			if(!bDesignMode && Parent == null)
				return;

			// TextArea returns an empty rectangle when Text is null, so the ToString call below is
			// reached only when there is text.
			Rect tTextArea = TextArea(bAlignVertically, dTextAreaWidth, dTextAreaHeight,dIconSize);
			if(tTextArea.IsEmpty)
				return;

			// Vertical toolbars rotate the text a quarter turn clockwise around the text area's
			// centre.
			double dAngle = bAlignVertically ? 90 : 0;

			String sText = Text.ToString();
			TallaTorUtil.RemoveAmpersand(ref sText);

			Typeface tBoldTypeface = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);
			Typeface tNormalTypeface = new Typeface(Font, FontStyle, FontWeight, FontStretches.Normal);
			FormattedText tFormattedText = new FormattedText(sText, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
                FlowDirection.LeftToRight,
                (Hit && IsEnabled) ? tBoldTypeface : tNormalTypeface,
			    dFontSize, FontBrush);
			// Centre alignment is used for everything except left-aligned horizontal text; with no
			// MaxTextWidth set, centred text is laid out around the origin's x coordinate.
			tFormattedText.TextAlignment = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left && !bAlignVertically ? 
				TextAlignment.Left : TextAlignment.Center;
			tFormattedText.Trimming = TextTrimming.WordEllipsis;
			
			double dMiddleDrawOriginationX = 0;
			double dMiddleDrawOriginationY = 0;
			
			// Left-aligned horizontal text is drawn at the area's top-left corner and returns
			// early. Vertical text is always centred and rotated below.
			if(HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left && !bAlignVertically)
			{
				drawingContext.DrawText(tFormattedText, tTextArea.TopLeft);
				return;
			}

			if(bAlignVertically)
			{
				// The transform rotates around the area's centre, so the text stays in place on
				// screen and only turns.
				dMiddleDrawOriginationX = (tTextArea.Right + tTextArea.Left)/2;
				dMiddleDrawOriginationY = (tTextArea.Top + tTextArea.Bottom)/2;			
				drawingContext.PushTransform(new RotateTransform(dAngle,dMiddleDrawOriginationX, dMiddleDrawOriginationY));
				// After the rotation, offsetting the origin by half the area's width in the
				// rotated frame centres the line across the button.
				drawingContext.DrawText(tFormattedText, new Point(dMiddleDrawOriginationX,dMiddleDrawOriginationY - tTextArea.Width/2));
				drawingContext.Pop();			
			}
			else
			{
				dMiddleDrawOriginationX = (tTextArea.Right + tTextArea.Left)/2;
				// The y coordinate works out to the area's top; x is the area's centre, around
				// which the centred text is laid out.
				dMiddleDrawOriginationY = (tTextArea.Top + tTextArea.Bottom)/2 - tTextArea.Height/2;
				drawingContext.DrawText(tFormattedText, new Point(dMiddleDrawOriginationX, dMiddleDrawOriginationY));
			}
		}

		protected void DrawIcon(DrawingContext drawingContext, bool bAlignVertically,
			double dTextAreaWidth, double dTextAreaHeight, double dFontSize, double dIconSize)
		{
			Rect tIconArea = IconArea(bAlignVertically, dTextAreaWidth, dTextAreaHeight, dIconSize);
			if(tIconArea.IsEmpty)
				return;

            // PushOpacity and Pop must stay paired under the same condition, otherwise later
            // drawing in this context would inherit the half opacity.
            if (!IsEnabled)
            {
                drawingContext.PushOpacity(0.5);
            }

			drawingContext.DrawImage(Icon, tIconArea);

            if (!IsEnabled)
            {
                drawingContext.Pop();
            }
		}

		internal override bool HitTest()
		{							
			if(VisualParent == null)
				return false;
			
			// The mouse position is taken relative to this button, so the test rectangle starts at
			// the origin and covers Width by Height.
			Point ptMouse = Mouse.GetPosition(this);
			
			Rect tRegion = new Rect(0, 0, Width, Height);
			return tRegion.Contains(ptMouse);
		}//internal override bool HitTest()

		[Browsable(false)]
        internal override bool Hit				// Its different from hot tracking, the latter is used by toolbar
		{
			get { return m_bHit; }
			set
			{
				// Setting the same value again does nothing, which avoids restarting the hit
				// animation on every mouse move.
				if(m_bHit == value)
					return ;

				m_bHit = value;

				// The border must be updated before the animation so the animated item already has
				// its hit border.
				UpdateBorder();
				AnimateHitItem();
			}
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

            // These are the default border settings; UpdateBorder overrides thickness and corners
            // in customization mode and restores them afterwards.
            m_Border.Background = Brushes.Transparent;
			m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
			m_Border.BorderThickness = new System.Windows.Thickness(2);
			m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);

            // Lets the command bound to CommandID run its initialization once the button is
            // initialized.
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.INITIALIZE, e);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
            Refresh();
			
			base.OnMouseLeftButtonDown(e);			
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{			
            Refresh();
			
			// The click fires only if the press started while the pointer was over the button, so
			// dragging in from outside and releasing does not click.
			if(HitWhenLeftButtonDown)
				RaiseClickEvent();			

            // Secondary composite commands run on every left button release, whether or not a
            // click was raised.
            ExecuteSecondaryCompositeCommands();

            base.OnMouseLeftButtonUp(e);
			
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// Entering sets Hit, which through its setter redraws the border and starts the hit
			// animation before the command sees the event.
			Hit = true;
			base.OnMouseEnter(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_ENTER, e);
        }

		protected override void OnMouseLeave(MouseEventArgs e)
		{						
			// Clearing Hit on leave removes the hover border unless the button is checked or
			// always shows its border.
			Hit = false;
			base.OnMouseLeave(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_LEAVE, e);
        }

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_MOVE, e);
        }

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_DOWN, e);
        }

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_UP, e);
        }

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.MOUSE_WHEEL, e);
        }

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_KEYBOARDFOCUS, e);
        }

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_DOWN, e);
        }

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.KEY_UP, e);
        }

		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_FOCUS, e);
        }
		
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.GOT_FOCUS, e);
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.LOST_KEYBOARDFOCUS, e);
        }

		public override System.Windows.Size MeasureSize(bool bDropDown, FLEX_DOCKING_ALIGN nDock)
		{
			bool bDesignMode = DesignMode;
			// MeasureSize takes the dock side as a parameter instead of reading the parent, so a
			// toolbar can ask its items for their size at a dock side it is about to use.
			bool bAlignVertically = (!bDesignMode && (nDock == FLEX_DOCKING_ALIGN.LEFT||nDock == FLEX_DOCKING_ALIGN.RIGHT));

			double dFontSize = FontSize;
			if(bAlignVertically)
				dFontSize *= TallaTorDockingManager.MDIParent.XYRatio;

			// Measuring with the semibold face leaves room for the wider text drawn while the
			// button is hit, so hovering does not outgrow the measured size.
			Typeface tBoldTypeface = new Typeface(Font, FontStyle, FontWeights.SemiBold, FontStretches.Normal);

			double dTextAreaHeight = 0;
			double dTextAreaWidth = 0;
			if (Text != null)
			{
				String sText = Text.ToString();
				TallaTorUtil.RemoveAmpersand(ref sText);

				FormattedText tFormattedText = new FormattedText(sText, System.Globalization.CultureInfo.GetCultureInfo("en-us"),
					FlowDirection.LeftToRight, tBoldTypeface, dFontSize, FontBrush);
				tFormattedText.TextAlignment = System.Windows.TextAlignment.Left;
				tFormattedText.Trimming = TextTrimming.WordEllipsis;
				// Here dTextAreaHeight holds the text's extent along the button's width and
				// dTextAreaWidth its extent along the height; for vertical text these are the
				// formatted height and width.
				dTextAreaHeight = bAlignVertically ? tFormattedText.Height : tFormattedText.Width;
				dTextAreaWidth = bAlignVertically ? tFormattedText.Width : tFormattedText.Height;
			}

			double dIconeWidth = 0;
			double dIconeHeight = 0;
			if(Icon != null)
			{
				dIconeWidth = IconSize;
				dIconeHeight = IconSize;
			}

			double dWidth = 0;
			double dHeight = 0;
			// Each case pads the content by 10, and by 15 when text and icon sit side by side or
			// stacked; for example, ImageBeforeText with text 40 by 15 and a 16 icon gives
			// 40+16+15 = 71 wide and max(15,16)+10 = 26 high.
			switch(Appearence)
			{
				case ToolBarItemDisplayStyle.None:
				{
					// With the None style the size depends on which of text and icon are present.
					if(Text == null && Icon != null)
					{
						dWidth = dIconeWidth + 10;
						dHeight = dIconeHeight + 10;
					}
					else if(Text != null && Icon == null)
					{
						dWidth = dTextAreaHeight + 10;
						dHeight = dTextAreaWidth + 10;
					}
					else if(Text != null && Icon != null)
					{					
						switch(Relation)
						{
							case TextImageRelation.Overlay:
							{
								dWidth = Math.Max(dTextAreaHeight,dIconeWidth) + 10;
								dHeight = Math.Max(dTextAreaWidth, dIconeHeight) + 10;
								break;
							}
							case TextImageRelation.ImageAboveText:
							case TextImageRelation.TextAboveImage:
							{
								dWidth = Math.Max(dTextAreaHeight, dIconeWidth) + 10;
								dHeight = dTextAreaWidth + dIconeHeight + 15;
								break;
							}
							case TextImageRelation.ImageBeforeText:
							case TextImageRelation.TextBeforeImage:
							{
								dWidth = dTextAreaHeight + dIconeWidth + 15;
								dHeight = Math.Max(dTextAreaWidth, dIconeHeight) + 10;
								break;
							}
						}
					}
					else
					{
						// With neither text nor icon the button falls back to the default toolbar
						// button size.
						dWidth = SystemManager.FlexParameters.DefaultToolBarButtonSize.Width;
						dHeight = SystemManager.FlexParameters.DefaultToolBarButtonSize.Height;
					}
					break;
				}
				case ToolBarItemDisplayStyle.Text:
				{
					dWidth = dTextAreaHeight + 10;
					dHeight = dTextAreaWidth + 10;
					break;
				}
				case ToolBarItemDisplayStyle.Image:
				{
					dWidth = dIconeWidth + 10;
					dHeight = dIconeHeight + 10;
					break;
				}
				case ToolBarItemDisplayStyle.ImageAndText:
				{
					switch(Relation)
					{
						case TextImageRelation.Overlay:
						{
							dWidth = Math.Max(dTextAreaHeight,dIconeWidth) + 10;
							dHeight = Math.Max(dTextAreaWidth, dIconeHeight) + 10;
							break;
						}
						case TextImageRelation.ImageAboveText:
						case TextImageRelation.TextAboveImage:
						{
							dWidth = Math.Max(dTextAreaHeight, dIconeWidth) + 10;
							dHeight = dTextAreaWidth + dIconeHeight + 15;
							break;
						}
						case TextImageRelation.ImageBeforeText:
						case TextImageRelation.TextBeforeImage:
						{
							dWidth = dTextAreaHeight + dIconeWidth + 15;
							dHeight = Math.Max(dTextAreaWidth, dIconeHeight) + 10;
							break;
						}
					}
					break;
				}
			}

			// Rounding up keeps the button from clipping fractional text widths.
			return new System.Windows.Size(Math.Ceiling(dWidth), Math.Ceiling(dHeight));
		}//public override System.Windows.Size MeasureSize()

		protected override void ReCalculateSize()
		{
			// While layout is suspended the request is only remembered in m_bNeedRelayout and the
			// method returns.
			if(SuspendLayout)
			{
				m_bNeedRelayout = true;
				return ;
			}

			double dOriginalWidth = Width;
			double dOriginalHight = Height;

			if(Parent != null)
			{
				if(Parent is FlexToolBar)
				{
					FlexToolBar tParent = Parent as FlexToolBar;
					// A button's size change can change its toolbar's size, so the parent is
					// re-measured and resized only when its measured size differs.
					System.Windows.Size tSize = tParent.MeasureSize(false,tParent.FlexDock);
					if(!tSize.IsEmpty && (tParent.Width != tSize.Width || tParent.Height != tSize.Height))
					{
						tParent.Width = tSize.Width;
						tParent.Height = tSize.Height;
						tParent.Refresh();
					}
				}
				else if(Parent is FlexRibbonStrip)
				{
					FlexRibbonStrip tParent = Parent as FlexRibbonStrip;
					FlexRibbonPanel tRibbonPanel = tParent.RibbonPanel;
					if(tRibbonPanel != null)
					{
						// For a ribbon strip the owning ribbon panel is re-measured instead of the
						// strip itself.
						System.Windows.Size tSize = tRibbonPanel.MeasureSize();
						
						// In Design Mode, the parent might not be the panel that it resides, so we need to calculate the size,
						// so that it won't excess the panel.
						if(!DesignMode && tRibbonPanel.Parent != null && tRibbonPanel.Parent is Panel)
						{
							// The panel width is capped at its host panel, for example a measured
							// 300 against a host 250 wide becomes 250.
							Panel tPanel = tRibbonPanel.Parent as Panel;
							tSize.Width = Math.Min(tPanel.Width, tSize.Width);
						}
						
						if(!tSize.IsEmpty)
						{
							if(tRibbonPanel.Width != tSize.Width || tRibbonPanel.Height != tSize.Height)
							{				
								tRibbonPanel.Width = tSize.Width;
								tRibbonPanel.Height = tSize.Height;
								tRibbonPanel.Refresh();
							}
						}
					}

				}
			}

			if(dOriginalWidth == Width && 
				dOriginalHight == Height)
			{
				Refresh();			// Only refresh when before size and now not changed. Otherwise, the changing of width will trigger refresh.
			}		
		}

		internal override void UpdateBorder()
		{		
			//  In customization mode, the selected item always draws the border
			if(TorsaVoToolItemManager.CustomizationMode &&
				TorsaVoToolItemManager.SelectedItemDuringCustomization == this)
			{			
				// The border element is added only if it has no parent yet, because a WPF element
				// cannot be added to a second parent.
				if(m_Border.Parent == null)
				{
					Children.Add(m_Border);
				}
				m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;
				m_Border.BorderThickness = new System.Windows.Thickness(4);
				m_Border.CornerRadius = new CornerRadius(0);
			}
			else
			{
				// Leaving customization mode restores the normal thickness and rounded corners
				// that the selected state replaced.
				m_Border.BorderThickness = new System.Windows.Thickness(2);
				m_Border.CornerRadius = new CornerRadius(SystemInformation.ButtonCornerRadius);
				if(Hit || Checked || AlwaysShowBorder)				// We show border only we are in hit, check or vassal appearence or special appearence
				{
					// Add border to the button
					if(m_Border.Parent == null)					// Only add when not added
					{
						Children.Add(m_Border);
					}

					// Hit takes precedence over Checked, so a checked button under the mouse shows
					// the hit brush.
					if(Hit)
						m_Border.BorderBrush = SystemManager.FlexBrushes.HitBorderBrush;	// when border is displayed in normal item, we always make its maximum color contrast
					else
						m_Border.BorderBrush = SystemManager.FlexBrushes.CheckedBorderBrush;
				}
				else
				{
					Children.Remove(m_Border);
				}

			}//if(TorsaVoToolItemManager.CustomizationMode && TorsaVoToolItemManager.SelectedItemDuringCustomization == this)

			base.UpdateBorder();
		}//internal override void UpdateBorder()

		internal void RaiseClickEvent()
		{
			// If we preview tool bar button, its click event should fire on original button, so that its actually function can be execute
			if(OriginalButton != null && OriginalButton is FlexToolBarButton)
			{
				// A preview button forwards its click to the original and returns, so only the
				// original runs its command and ClickEvent.
				FlexToolBarButton tButton = OriginalButton as FlexToolBarButton;
				tButton.RaiseClickEvent();
				return ;
			}

            // The bound command executes before ClickEvent subscribers are notified.
            TallaTorUtil.ExecuteCommand(this, CommandID, COMMAND_EVENT.EXECUTE, new EventArgs());

			if(ClickEvent != null)
			{
				EventArgs e = new EventArgs();
				ClickEvent(this,e);
			}
		}

		internal virtual Rect TextArea(bool bAlignVertically, double dTextAreaWidth, double dTextAreaHeight,double dIconSize)
		{
			bool bDesignMode = DesignMode;
			if(!bDesignMode && Parent == null)
				return Rect.Empty;

			if(Text == null)
				return Rect.Empty;

			// Both area methods start from the measured size rather than Width and Height, so
			// content keeps its natural layout inside a larger button.
			System.Windows.Size tMeasureSize = MeasureSize(false,ParentDockStyle);
			if(tMeasureSize.IsEmpty)
				return Rect.Empty;

			bool bIsTextAlignLeft = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left;

			// The measured box sits 5 from the left for left-aligned text and is centred
			// otherwise; for example Width 80, Height 30 and a 71 by 26 measurement place it at
			// (4.5, 2).
			Rect tBorder = new Rect(
				bIsTextAlignLeft ? 5 : (Width - tMeasureSize.Width)/2,
				(Height - tMeasureSize.Height)/2,
				tMeasureSize.Width, tMeasureSize.Height);

			Rect tTextArea = Rect.Empty;
			// Without an icon the text is centred in the measured box whatever the display style.
			if(Icon == null)
			{
				tTextArea = new Rect(
						tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dTextAreaWidth)/2),
						tBorder.Top + (tBorder.Height - dTextAreaHeight)/2,
						dTextAreaWidth,
						dTextAreaHeight);
			}
			else
			{
				// With an icon, the None and Image styles leave no text area, so no text is drawn
				// in those styles.
				switch(Appearence)
				{
					case ToolBarItemDisplayStyle.None:
					{
						tTextArea = Rect.Empty;
						break;
					}
					case ToolBarItemDisplayStyle.Text:
					{
						tTextArea = new Rect(
						tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dTextAreaWidth)/2),
						tBorder.Top + (tBorder.Height - dTextAreaHeight)/2,
						dTextAreaWidth,
						dTextAreaHeight);

						break;
					}
					case ToolBarItemDisplayStyle.Image:
					{
						return Rect.Empty;
					}
					case ToolBarItemDisplayStyle.ImageAndText:
					{
						switch(Relation)
						{
							case TextImageRelation.Overlay:
							{						
								tTextArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dTextAreaWidth)/2),
									tBorder.Top + (tBorder.Height - dTextAreaHeight)/2,
									dTextAreaWidth,
									dTextAreaHeight);
							
								break;
							}
							case TextImageRelation.ImageAboveText:
							{					
								// Icon, a 5 gap and text are stacked and centred as one block,
								// with the text below the icon; a box 40 high with a 16 icon and
								// 15 text gives a text top of (40-16-15-5)/2 + 16 + 5 = 23.
								tTextArea = new Rect(
									tBorder.Left + (tBorder.Width - dTextAreaWidth)/2,
									tBorder.Top + (tBorder.Height - dIconSize - dTextAreaHeight - 5)/2 + dIconSize + 5,
									dTextAreaWidth,
									dTextAreaHeight);
							
								break;
							}
							case TextImageRelation.TextAboveImage:
							{					
								tTextArea = new Rect(
									tBorder.Left + (tBorder.Width - dTextAreaWidth)/2,
									tBorder.Top + (tBorder.Height - dIconSize - dTextAreaHeight - 5)/2,
									dTextAreaWidth,
									dTextAreaHeight);
							
								break;
							}
							// The icon, a 5 gap and the text form one centred row with the text
							// after the icon; with the earlier numbers the text's left edge is 4.5
							// + (71-40-16-5)/2 + 16 + 5 = 30.5.
							case TextImageRelation.ImageBeforeText:
							{																				tTextArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dTextAreaWidth - dIconSize - 5)/2) + dIconSize + 5,
									tBorder.Top + (tBorder.Height- dTextAreaHeight)/2,
									dTextAreaWidth,
									dTextAreaHeight);
							
								break;
							}
							case TextImageRelation.TextBeforeImage:
							{
								// Text first: the row starts at the same centred offset and the
								// icon follows after the text.
								tTextArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dTextAreaWidth - dIconSize - 5)/2),
									tBorder.Top + (tBorder.Height- dTextAreaHeight)/2,
									dTextAreaWidth,
									dTextAreaHeight);
							
								break;
							}
						}
						break;
					}
				}
			}

			return tTextArea;
		}//internal Rect TextArea()


		internal virtual Rect IconArea(bool bAlignVertically,double dTextAreaWidth, double dTextAreaHeight, double dIconSize) 
		{
			if(Icon == null)
				return Rect.Empty;

			System.Windows.Size tMeasureSize = MeasureSize(false,ParentDockStyle);
			if(tMeasureSize.IsEmpty)
				return Rect.Empty;

			bool bIsTextAlignLeft = HorizontalTextAlignment == System.Windows.HorizontalAlignment.Left;

			Rect tBorder = new Rect(
				bIsTextAlignLeft ? 5 : (Width - tMeasureSize.Width)/2,
				(Height - tMeasureSize.Height)/2,
				tMeasureSize.Width, tMeasureSize.Height);

			Rect tIconArea = Rect.Empty;
			// Without text the icon is centred in the measured box whatever the display style.
			if(Text == null)
			{
				tIconArea = new Rect(
						tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dIconSize)/2),
						tBorder.Top + (tBorder.Height - dIconSize)/2,
						dIconSize,
						dIconSize);
			}
			else
			{
				switch(Appearence)
				{
					case ToolBarItemDisplayStyle.None:
					{
						tIconArea = Rect.Empty;
						break;
					}
					case ToolBarItemDisplayStyle.Text:
					{
						return Rect.Empty;
					}
					case ToolBarItemDisplayStyle.Image:
					{
						tIconArea = new Rect(
							tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dIconSize)/2),
							tBorder.Top + (tBorder.Height - dIconSize)/2,
							dIconSize,
							dIconSize);
						break;
					}
					case ToolBarItemDisplayStyle.ImageAndText:
					{
						switch(Relation)
						{
							case TextImageRelation.Overlay:
							{						
								tIconArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dIconSize)/2),
									tBorder.Top + (tBorder.Height - dIconSize)/2,
									dIconSize,
									dIconSize);
							
								break;
							}
							case TextImageRelation.ImageAboveText:
							{					
								// Matches the stacking in TextArea: the icon takes the top of the
								// centred block and the text sits 5 below it.
								tIconArea = new Rect(
									tBorder.Left + (tBorder.Width - dIconSize)/2,
									tBorder.Top + (tBorder.Height - dIconSize - dTextAreaHeight- 5)/2,
									dIconSize,
									dIconSize);
							
								break;
							}
							case TextImageRelation.TextAboveImage:
							{					
								tIconArea = new Rect(
									tBorder.Left + (tBorder.Width - dIconSize)/2,
									tBorder.Top + (tBorder.Height - dIconSize - dTextAreaHeight- 5)/2+ dTextAreaHeight + 5,
									dIconSize,
									dIconSize);
							
								break;
							}
							case TextImageRelation.ImageBeforeText:
							{														
								// With the earlier numbers the icon's left edge is 4.5 + 5 = 9.5,
								// and its top is 2 + (26-16)/2 = 7.
								tIconArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dIconSize - dTextAreaWidth - 5)/2),
									tBorder.Top + (tBorder.Height - dIconSize)/2,
									dIconSize,
									dIconSize);
							
								break;
							}
							case TextImageRelation.TextBeforeImage:
							{
								// Icon after text: it is placed after the text width plus the 5
								// gap, matching the TextBeforeImage text position.
								tIconArea = new Rect(
									tBorder.Left + (bIsTextAlignLeft ? 0 : (tBorder.Width - dIconSize - dTextAreaWidth - 5)/2) + dTextAreaWidth + 5,
									tBorder.Top + (tBorder.Height - dIconSize)/2,
									dIconSize,
									dIconSize);
							
								break;
							}
						}
						break;
					}
				}
			}
			return tIconArea;
		}//internal virtual Rect IconArea()

		protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
		{
			// We need to set border properly first, so that base.MeasureOverride will calculation this properly
			Rect tBorder = GetBorder();
			// The border is sized before the base measure so that the base measure takes the
			// border into account.
			if(!tBorder.IsEmpty)
			{
				m_Border.Width = tBorder.Width;
				m_Border.Height = tBorder.Height;
			}

			return base.MeasureOverride(availableSize);
		}

		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{		
			// Marks that this button has passed its first measure once it is arranged.
			TallaTorUtil.SetPassInitialMeasure(this,true);

			// According to our implementation, button has its own border, so we add support here
			if(m_Border.Parent != null)
			{
				// The border is arranged only while it is attached, at the same rectangle used for
				// the background clip.
				Rect tBorder = GetBorder();
				if(!tBorder.IsEmpty)
				{
					m_Border.Arrange(tBorder);
				}
			}

			return base.ArrangeOverride(finalSize);
		}

		/// <summary>
		/// This function calculate the clipping border according to the hit status of the parent
		/// </summary>
		/// <returns>a Rect to clip the border</returns>
		private Rect GetBorder()
		{
			// Uses the same vertical-layout test as OnRender, so the border shrinks along the same
			// axis the gradient runs.
			bool bAlignVertically = false;
			if(Parent is FlexToolBar)
			{
				FlexToolBar tParent = Parent as FlexToolBar;
				bAlignVertically = (!DesignMode && 
					(tParent.FlexDock == FLEX_DOCKING_ALIGN.LEFT ||
					(tParent.FlexDock == FLEX_DOCKING_ALIGN.RIGHT)));
			}

			// A checked button is inset 3 on the two sides across the toolbar's direction, for
			// example a 40 by 30 horizontal button becomes (0, 3, 40, 24).
			double dDeltaX = bAlignVertically ? 3 : 0;
			double dDeltaY = bAlignVertically ? 0 : 3;

			Rect tBorder = new System.Windows.Rect(0, 0, Width, Height);
			// A hit button keeps the full rectangle unless it is pressed; the checked inset
			// applies only when the button is not hit.
			if(Hit)
			{
				if(LeftDown)
				{
					// Pressing insets every side by 5, giving the pressed look together with the
					// smaller font in OnRender.
					tBorder.Inflate(-5, -5);
				}
			}
			else if(Checked)
			{
				tBorder.Inflate(-dDeltaX, -dDeltaY);
				if(LeftDown)
				{
					tBorder.Inflate(-5, -5);
				}
			}
			return tBorder;
		}
	}
}
