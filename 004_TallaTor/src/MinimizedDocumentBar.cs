/*
 * Shows a minimized document as a small rounded bar with close, maximize and minimize caption
 * buttons, plus a drop-down button when the document is a tab sheet. Mouse enter and leave toggle
 * the Hit highlight and set or clear the docking manager's visual document. A threading timer that
 * compares mouse positions detects hovering and shows tooltips for the caption buttons. Each
 * button forwards its click to the associated document and then removes that document from the
 * minimized set. For tab sheets, hovering an item in the page list previews that page, clicking an
 * item commits it, and leaving the list restores the last committed page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace TallaTor
{
	internal class MinimizedDocumentBar : Panel
	{

		/// <summary>
		/// Turns on the drop shadow for the shader panel. That panel joins the children only later,
		/// in OnInitialized.
		/// </summary>
		public MinimizedDocumentBar(FlexDocument associatedDoc)
		{
			Focusable = true;
			IsEnabled = true;

			EnableDropShadowEffect(true);
			m_AssociatedDoc = associatedDoc;
		}

		/// <summary>
		/// Makes WPF look up this type's own default style and makes Focusable default to true for
		/// every instance.
		/// </summary>
		static MinimizedDocumentBar()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MinimizedDocumentBar), new FrameworkPropertyMetadata(typeof(MinimizedDocumentBar)));

			FocusableProperty.OverrideMetadata(typeof(MinimizedDocumentBar), new UIPropertyMetadata(true));
		}


		/// <summary>
		/// True only inside a designer. Tooltip creation, the drop shadow and the MDI-closing check
		/// in Refresh are skipped then.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected internal bool DesignMode
		{
			get
			{
				return DesignerProperties.GetIsInDesignMode(this);
			}
		}

		/// <summary>
		/// Width and Height come first because the geometry here and the child sizes in
		/// MeasureOverride are taken from them. The shader panel is added before the background so
		/// the background draws above the shadow, and the caption buttons are added after it so
		/// they draw on top. The guards keep a repeated call from adding duplicate children.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			if (!DesignMode)
			{
				if (ToolTipControl == null)
				{
					ToolTipControl = new FlexToolTip();
					ToolTipControl.Arrow = true;
				}
			}

			Width = SystemManager.FlexParameters.MinimizedDocumentBarSize.Width;
			Height = SystemManager.FlexParameters.MinimizedDocumentBarSize.Height;

			m_Geometry = new RectangleGeometry(new Rect(new Size(Width, Height)), 5, 5);

			if (m_ShaderPanel.Parent == null)
			{
				Children.Add(m_ShaderPanel);
			}

			if (m_BackgroundPanel == null)
			{
				m_BackgroundPanel = new MinimizedDocumentBarBackgroundPanel();

				Children.Add(m_BackgroundPanel);
			}

			CreateCaptionButtons();

			// Needs the buttons created first, because it looks up the maximize button in the
			// list.
			UpdateFullView();

			MouseEnter += MinimizedDocumentBar_MouseEnter;
			MouseLeave += MinimizedDocumentBar_MouseLeave;

			base.OnInitialized(e);
		}


		/// <summary>
		/// Runs on any close of the page list, so the menu items are always detached and cleared.
		/// </summary>
		protected void DropDownWindowsListMenu_Closed(object sender, EventArgs e)
		{
			CloseWindowsList();
		}

		/// <summary>
		/// A non-null Parent is the menu's "open" test everywhere in this class.
		/// </summary>
		internal void CloseDropDown()
		{
			if (DropDownWindowsListMenu != null && DropDownWindowsListMenu.Parent != null)
			{
				DropDownWindowsListMenu.Close(false);
			}
		}

		/// <summary>
		/// Works as a toggle: a second click while the list is open closes it. Otherwise it builds
		/// one checkable item per page, tags it with the page index and checks the selected page.
		/// It then places the menu so its bottom edge meets the button's top, e.g. button at (200,
		/// 580) and menu height 120 give (200, 460). Button and menu then point at each other
		/// through AssociatedElement.
		/// </summary>
		protected virtual void ShowWindowsList(MDICaptionButton dropdownButton)
		{
			if (!(m_AssociatedDoc is FlexDocumentTabSheet)) return;

			if (DropDownWindowsListMenu.Parent != null)
			{
				CloseDropDown();
				return;
			}

			FlexDocumentTabSheet tabSheet = m_AssociatedDoc as FlexDocumentTabSheet;

			if (dropdownButton != null)
			{
				int nCount = tabSheet.TabCount;

				for (int i = 0; i < nCount; i++)
				{
					FlexDocument page = tabSheet.GetPage(i);

					FlexMenuItem menu = new FlexMenuItem();

					menu.Text = page.Title;
					menu.Tag = i;
					menu.Icon = page.Icon;
					menu.IsCheckable = true;
					menu.Checked = tabSheet.SelectedIndex == i;
					menu.MouseEnter += DropDownWindowsListMenu_MouseEnter;
					menu.ClickEvent += DropDownWindowsListMenu_Click;

					DropDownWindowsListMenu.Items.Add(menu);
				}

				Size size = DropDownWindowsListMenu.MeasureSize();

				if (!size.IsEmpty)
				{
					Point point = dropdownButton.BoundsAtMDIFrame.TopLeft;

					point.Y -= size.Height;

					dropdownButton.AssociatedElement = DropDownWindowsListMenu;

					DropDownWindowsListMenu.AssociatedElement = dropdownButton;
					DropDownWindowsListMenu.Location = point;

					DropDownWindowsListMenu.Show();
				}
			}
		}

		/// <summary>
		/// Previews the hovered page without committing it, because SheetSelectedIndex is left
		/// unchanged. If the sender is not a menu item, it reselects the current page.
		/// </summary>
		protected void DropDownWindowsListMenu_MouseEnter(object sender, MouseEventArgs e)
		{
			if (!(m_AssociatedDoc is FlexDocumentTabSheet))
				return;

			FlexDocumentTabSheet tabSheet = m_AssociatedDoc as FlexDocumentTabSheet;

			int nIndex = tabSheet.SelectedIndex;

			if (sender != null && sender is FlexMenuItem)
			{
				FlexMenuItem menu = sender as FlexMenuItem;
				nIndex = (int)menu.Tag;
			}

			tabSheet.SetSelectedIndex(nIndex, true);
			Refresh();

			TallaTorDockingManager.VisualDocument.UpdateContentBrush();
			TallaTorDockingManager.VisualDocument.Refresh();
		}

		/// <summary>
		/// Undoes hover previews by going back to the index last committed by a click. That index
		/// stays -1 until the first click.
		/// </summary>
		protected void RestoreSelection()
		{
			if (!(m_AssociatedDoc is FlexDocumentTabSheet))
				return;

			FlexDocumentTabSheet tabSheet = m_AssociatedDoc as FlexDocumentTabSheet;

			if (tabSheet.SelectedIndex == m_nSheetSelectedIndex)
				return;

			tabSheet.SelectedIndex = m_nSheetSelectedIndex;

			Refresh();

			TallaTorDockingManager.VisualDocument.UpdateContentBrush();
			TallaTorDockingManager.VisualDocument.Refresh();
		}

		/// <summary>
		/// Handlers are removed before clearing so that discarded items no longer call back into
		/// this bar. The drop-down button is then unlinked from the menu and redrawn.
		/// </summary>
		internal void CloseWindowsList()
		{
			foreach (FlexMenuItem menu in DropDownWindowsListMenu.Items)
			{
				menu.ClickEvent -= DropDownWindowsListMenu_Click;
				menu.MouseEnter -= DropDownWindowsListMenu_MouseEnter;
			}

			DropDownWindowsListMenu.Items.Clear();
			{
				MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);
				if (dropDownButton != null)
				{
					dropDownButton.AssociatedElement = null;
					dropDownButton.Refresh();
				}
			}
		}

		internal void DropDownButton_Click(object sender, EventArgs e)
		{
			var hitButton = sender as MDICaptionButton;

			ShowWindowsList(hitButton);
		}


		/// <summary>
		/// Leaving a button restarts hover detection at the slow 500 ms rate.
		/// </summary>
		private void Button_MouseLeave(object sender, MouseEventArgs e)
		{
			CreateMouseHoverTimer(m_nHoverTimerInterval);
		}

		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			// While a tooltip is visible, a 50 ms period lets it switch quickly to the next
			// button.
			CreateMouseHoverTimer(ToolTipControl.Parent != null ? m_nChangeToolTipTimerInterval : m_nHoverTimerInterval);
		}

		/// <summary>
		/// Also attached to the menu's MouseLeave. While the page list is open and the pointer is
		/// still over the bar or the menu, nothing changes. Otherwise the list closes, previews are
		/// undone and the hover state is cleared.
		/// </summary>
		protected void MinimizedDocumentBar_MouseLeave(object sender, MouseEventArgs e)
		{
			if (m_DropDownWindowsListMenu != null && m_DropDownWindowsListMenu.Parent != null)
			{
				if (HitTest() || m_DropDownWindowsListMenu.HitTest())
				{
					return;
				}

				m_DropDownWindowsListMenu.Close(false);

				RestoreSelection();
			}

			Hit = false;

			DestroyMouseHoverTimer();

			if (ToolTipControl != null)
			{
				ToolTipControl.Hide();
			}

			Refresh();

			TallaTorDockingManager.SetVisualDocument(null);
		}

		/// <summary>
		/// Tells a status-panel parent that bars are showing and makes this document the docking
		/// manager's visual document.
		/// </summary>
		protected void MinimizedDocumentBar_MouseEnter(object sender, MouseEventArgs e)
		{
			Hit = true;

			Refresh();

			if (Parent is MDIStatusPanel)
			{
				MDIStatusPanel panel = Parent as MDIStatusPanel;

				panel.ShowingMinimizedBars = true;
			}

			TallaTorDockingManager.SetVisualDocument(m_AssociatedDoc);
		}

		/// <summary>
		/// The document handles the click first; only then is it dropped from the manager's
		/// minimized list.
		/// </summary>
		internal void CloseButton_Click(object sender, EventArgs e)
		{
			m_AssociatedDoc.CloseButton_Click(sender, e);

			TallaTorDockingManager.RemoveMinimizedDocument(m_AssociatedDoc);
		}

		internal void MaxButton_Click(object sender, EventArgs e)
		{
			m_AssociatedDoc.MaxButton_Click(sender, e);

			TallaTorDockingManager.RemoveMinimizedDocument(m_AssociatedDoc);
		}

		/// <summary>
		/// Also used when the bar body itself is clicked (see OnMouseLeftButtonUp).
		/// </summary>
		internal void MinButton_Click(object sender, EventArgs e)
		{
			m_AssociatedDoc.MinButton_Click(sender, e);

			TallaTorDockingManager.RemoveMinimizedDocument(m_AssociatedDoc);
		}

		/// <summary>
		/// Builds the buttons once; later calls return at once. The buttons and the page list exist
		/// only for tab sheets. The menu's MouseLeave gets two handlers, its own and the bar's, so
		/// leaving the menu can also end the bar's hover state.
		/// </summary>
		protected virtual void CreateCaptionButtons()
		{
			if (m_lsMDICaptionButtons.Count > 0)
			{
				return;
			}

			MDICaptionButton closeButton = new MDICaptionButton(m_AssociatedDoc, CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);

			closeButton.ClickEvent += CloseButton_Click;
			closeButton.MouseEnter += Button_MouseEnter;
			closeButton.MouseLeave += Button_MouseLeave;

			m_lsMDICaptionButtons.Add(closeButton);
			Children.Add(closeButton);


			MDICaptionButton maxButton = new MDICaptionButton(m_AssociatedDoc, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);

			maxButton.ClickEvent += MaxButton_Click;
			maxButton.MouseEnter += Button_MouseEnter;
			maxButton.MouseLeave += Button_MouseLeave;

			m_lsMDICaptionButtons.Add(maxButton);
			Children.Add(maxButton);


			// Despite its variable name, this is the minimize button, wired to MinButton_Click.
			MDICaptionButton restoreButton = new MDICaptionButton(m_AssociatedDoc, CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);

			restoreButton.ClickEvent += MinButton_Click;
			restoreButton.MouseEnter += Button_MouseEnter;
			restoreButton.MouseLeave += Button_MouseLeave;

			m_lsMDICaptionButtons.Add(restoreButton);
			Children.Add(restoreButton);

			if (m_AssociatedDoc is FlexDocumentTabSheet)
			{
				m_DropDownWindowsListMenu = new FlexDropDownMenu();
				m_DropDownWindowsListMenu.Opacity = 0.6;

				m_DropDownWindowsListMenu.MouseLeave += DropDownWindowsListMenu_MouseLeave;
				m_DropDownWindowsListMenu.Closed += DropDownWindowsListMenu_Closed;

				m_DropDownWindowsListMenu.MouseLeave += MinimizedDocumentBar_MouseLeave;

				MDICaptionButton dropDownButton = new MDICaptionButton(m_AssociatedDoc, CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);

				dropDownButton.ClickEvent += DropDownButton_Click;
				dropDownButton.MouseEnter += Button_MouseEnter;
				dropDownButton.MouseLeave += Button_MouseLeave;

				m_lsMDICaptionButtons.Add(dropDownButton);
				Children.Add(dropDownButton);
			}
		}

		/// <summary>
		/// Runs only when the pointer leaves the open menu to a spot outside the bar. Returning to
		/// the bar keeps the list open and the preview in place.
		/// </summary>
		protected void DropDownWindowsListMenu_MouseLeave(object sender, MouseEventArgs e)
		{
			if (!HitTest() && m_DropDownWindowsListMenu.Parent != null)
			{
				m_DropDownWindowsListMenu.Close(false);

				RestoreSelection();
			}
			else
			{
				return;
			}

			Hit = false;

			DestroyMouseHoverTimer();

			if (ToolTipControl != null)
				ToolTipControl.Hide();

			Refresh();

			TallaTorDockingManager.SetVisualDocument(null);
		}

		/// <summary>
		/// Returns null when no button has the ID, e.g. the drop-down button for a plain document,
		/// so callers check for null.
		/// </summary>
		internal MDICaptionButton GetCaptionButton(CAPTION_BUTTONS_ID nButtonID)
		{
			MDICaptionButton button = m_lsMDICaptionButtons.Find(foundButton => foundButton.ButtonID == nButtonID);

			return button;
		}

		/// <summary>
		/// The background animation runs only on a real change, not on repeated sets.
		/// </summary>
		internal bool Hit
		{
			get { return m_bHit; }
			set
			{
				if (m_bHit == value)
					return;

				m_bHit = value;

				m_BackgroundPanel.AnimateHitItem();
			}
		}

		/// <summary>
		/// Expects the point in MDI-frame coordinates. Returns false when the bar is detached or
		/// its bounds are empty.
		/// </summary>
		public virtual bool HitTest(Point ptMousePosAtMDIFrame)
		{
			if (Parent == null)
				return false;

			Rect rtBounds = BoundsAtMDIFrame;

			if (rtBounds.IsEmpty)
				return false;

			bool bHit = rtBounds.Contains(ptMousePosAtMDIFrame);

			return bHit;
		}

		internal virtual bool HitTest()
		{
			// Bars with invalid bounds never report a hit, so the mouse position is not read for
			// them.
			if (!TallaTorUtil.IsBoundsValid(this))
				return false;

			var ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();

			return HitTest(ptMousePos);
		}

		/// <summary>
		/// A null parent detaches the bar from its current Panel parent, if it is in that panel's
		/// children. A non-null parent adds the bar once; a second call changes nothing.
		/// </summary>
		internal void SetParent(Panel parent)
		{
			if (parent == null)
			{
				if (Parent != null && Parent is Panel)
				{
					Panel parentPanel = Parent as Panel;

					if (!parentPanel.Children.Contains(this))
						return;

					parentPanel.Children.Remove(this);
				}
			}
			else
			{
				if (parent.Children.Contains(this))
					return;

				parent.Children.Add(this);
			}
		}

		/// <summary>
		/// Only a press on the bar body, not on a caption button, arms the body click and shrinks
		/// the bar.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			if (!IsAnyCaptionButtonHit())
			{
				LeftDown = true;
			}
		}

		/// <summary>
		/// A press and release both on the body act like the minimize button.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);

			if (LeftDown)
			{
				MinButton_Click(this, new EventArgs());
			}

			LeftDown = false;
		}

		/// <summary>
		/// Leaving the bar cancels an armed body click.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			LeftDown = false;

			base.OnMouseLeave(e);

		}

		/// <summary>
		/// The transparent fill makes the whole rounded area hit-testable. A zero size skips
		/// drawing.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Width == 0 || Height == 0)
			{
				return;
			}

			Brush brush = new SolidColorBrush(Colors.Transparent);

			drawingContext.DrawGeometry(brush, null, m_Geometry);
		}

		/// <summary>
		/// Fills the same geometry as the hit area, so the visible background follows the pressed
		/// inset.
		/// </summary>
		internal void RenderBackground(DrawingContext drawingContext)
		{
			Brush bkBrush = SystemManager.FlexBrushes.MinimizedDocumentTabBackgroundBrush;

			drawingContext.DrawGeometry(bkBrush, null, m_Geometry);
		}

		/// <summary>
		/// Any press stops hover detection, so no tooltip pops up during a click.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseDown(e);

			DestroyMouseHoverTimer();
		}

		/// <summary>
		/// The right limit is the leftmost button (drop-down for tab sheets, minimize otherwise)
		/// minus 3; without that button it is Width minus 3. Unpressed, the icon ends at 15, so the
		/// title starts at 18; a minimize button at 100 gives a width of 97 - 18 = 79. The text is
		/// one line with word ellipsis. It is semi-bold on hover and 12 pt, or 9.6 while pressed.
		/// </summary>
		public virtual Rect GetTitleArea()
		{
			Rect rtIconArea = GetIconArea();

			bool tabbedSheet = m_AssociatedDoc is FlexDocumentTabSheet;

			MDICaptionButton button = GetCaptionButton(tabbedSheet ? CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN
													 : CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);

			double nMaxWidth = Width - SPACE_TO_CAPTION_BORDER;

			if (button != null)
			{
				Rect rtCaption = button.Bounds;

				nMaxWidth = rtCaption.Left - SPACE_TO_CAPTION_BORDER;
			}

			double nFont = FONT_SIZE;

			if (LeftDown)
			{
				nFont *= .8;
			}

			Typeface boldFont = new Typeface(SystemFonts.SmallCaptionFontFamily,
											 FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);

			Typeface fontFamily = new Typeface(SystemFonts.SmallCaptionFontFamily,
											 FontStyles.Normal, FontWeights.Regular, FontStretches.Normal);

			FormattedText text = new FormattedText(m_AssociatedDoc.Title, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
												   Hit ? boldFont : fontFamily,
												   nFont, SystemColors.InfoTextBrush);

			text.TextAlignment = TextAlignment.Left;

			text.Trimming = TextTrimming.WordEllipsis;
			text.MaxTextWidth = Width;
			text.MaxLineCount = 1;

			double left = rtIconArea.Right + SPACE_ICON_2_TITLE;
			double top = (Height - text.Height) / 2;

			Rect rtTitle = new Rect(left, top, nMaxWidth - left, text.Height);

			return rtTitle;
		}

		/// <summary>
		/// Unpressed gives a 12-px icon at x = 3. Pressed gives 9.6 px at x = 9 because of the 6-px
		/// inset. It is centred on the full Height, e.g. Height 24 gives top 6.
		/// </summary>
		public virtual Rect GetIconArea()
		{
			Rect rtBounds = new Rect(0, 0, Width, Height);

			double nIconWidth = ICON_WIDTH;

			if (LeftDown)
			{
				nIconWidth *= .8;
				rtBounds.Inflate(-6, -3);
			}

			double top = (Height - nIconWidth) / 2;

			Rect rtImage = new Rect(rtBounds.Left + SPACE_TO_CAPTION_BORDER, top, nIconWidth, nIconWidth);

			return rtImage;
		}


		/// <summary>
		/// Fixes child sizes before the base measure. Shader and background panels take the bar's
		/// size. Every caption button takes the system medium caption-button size with 3 px less
		/// height, scaled 0.8 while pressed; e.g. 22×22 becomes 22×19, or 17.6×15.2 pressed.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (m_ShaderPanel.Parent != null)
			{
				m_ShaderPanel.InvalidateMeasure();

				m_ShaderPanel.Width = Width;
				m_ShaderPanel.Height = Height;
			}

			Size szMeasure = SystemInformation.MediumCaptionButtonSize;

			szMeasure.Height -= 3;

			if (LeftDown)
			{
				szMeasure.Width *= 0.8;
				szMeasure.Height *= 0.8;
			}

			if (m_BackgroundPanel != null)
			{
				m_BackgroundPanel.InvalidateMeasure();

				m_BackgroundPanel.Width = Width;
				m_BackgroundPanel.Height = Height;
			}

			MDICaptionButton closeButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);

			if (closeButton != null)
			{
				closeButton.InvalidateMeasure();

				closeButton.Width = szMeasure.Width;
				closeButton.Height = szMeasure.Height;

				closeButton.Margin = new Thickness(0);
			}

			MDICaptionButton maxButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);

			if (maxButton != null)
			{
				maxButton.InvalidateMeasure();

				maxButton.Width = szMeasure.Width;
				maxButton.Height = szMeasure.Height;

				maxButton.Margin = new Thickness(0);
			}

			MDICaptionButton restoreButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);

			if (restoreButton != null)
			{
				restoreButton.InvalidateMeasure();

				restoreButton.Width = szMeasure.Width;
				restoreButton.Height = szMeasure.Height;

				restoreButton.Margin = new Thickness(0);
			}

			MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);

			if (dropDownButton != null)
			{
				dropDownButton.InvalidateMeasure();

				dropDownButton.Width = szMeasure.Width;
				dropDownButton.Height = szMeasure.Height;

				dropDownButton.Margin = new Thickness(0);
			}

			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// Places the buttons right to left with a 1-px gap: close, maximize, minimize, then
		/// drop-down. A button without a parent, such as a detached maximize button in full view,
		/// is skipped, so the buttons after it move right. E.g. Width 160 and button width 22 put
		/// close at 137, maximize at 114 and minimize at 91.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			TallaTorUtil.SetPassInitialMeasure(this, true);
			if (m_ShaderPanel.Parent != null)
			{
				m_ShaderPanel.Arrange(new Rect(0, 0, m_ShaderPanel.Width, m_ShaderPanel.Height));
			}

			Size szMeasure = SystemInformation.MediumCaptionButtonSize;

			szMeasure.Height -= 3;

			Rect rtClient = new Rect(0, 0, Width, Height);

			// Pressing shrinks the buttons and insets the client rect by 6×3, so they stay inside
			// the smaller rounded shape.
			if (LeftDown)
			{
				szMeasure.Width *= 0.8;
				szMeasure.Height *= 0.8;

				rtClient.Inflate(-6, -3);
			}

			double nSpace = 1;
			double left = rtClient.Right - (szMeasure.Width + nSpace);
			double top;

			MDICaptionButton closeButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_CLOSE);

			if (closeButton != null && closeButton.Parent != null)
			{
				top = (rtClient.Height - closeButton.Height) / 2;

				Rect rtCaption = new Rect(left, rtClient.Top + top, closeButton.Width, closeButton.Height);

				closeButton.Arrange(rtCaption);

				left = left - (szMeasure.Width + nSpace);
			}

			MDICaptionButton maxButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE);

			if (maxButton != null && maxButton.Parent != null)
			{
				top = (rtClient.Height - maxButton.Height) / 2;

				Rect rtMax = new Rect(left, rtClient.Top + top, maxButton.Width, maxButton.Height);

				maxButton.Arrange(rtMax);

				left = left - (szMeasure.Width + nSpace);
			}

			MDICaptionButton restoreButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MINIMIZE);

			if (restoreButton != null && restoreButton.Parent != null)
			{
				top = (rtClient.Height - restoreButton.Height) / 2;

				Rect rtRestore = new Rect(left, rtClient.Top + top, restoreButton.Width, restoreButton.Height);

				restoreButton.Arrange(rtRestore);

				left = left - (szMeasure.Width + nSpace);
			}

			MDICaptionButton dropDownButton = GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_DROPDOWN);

			if (dropDownButton != null && dropDownButton.Parent != null)
			{
				top = (rtClient.Height - dropDownButton.Height) / 2;

				Rect rtDrop = new Rect(left, rtClient.Top + top, dropDownButton.Width, dropDownButton.Height);

				dropDownButton.Arrange(rtDrop);

				left = left - (szMeasure.Width + nSpace);
			}

			if (m_BackgroundPanel != null)
			{
				m_BackgroundPanel.Arrange(new Rect(0, 0, Width, Height));
			}

			return finalSize;
		}

		internal Rect Bounds
		{
			get
			{
				return TallaTorUtil.GetBounds(this);
			}
		}

		public virtual Rect BoundsAtMDIFrame
		{
			get
			{
				return TallaTorUtil.GetBoundsAtMDIFrame(this, DesignMode);
			}
		}

		/// <summary>
		/// Does nothing while the MDI parent is closing or the bounds are empty. It pins Width and
		/// Height to the current bounds so the arrange runs at that size, then puts back NaN where
		/// it was set, which keeps auto-sizing.
		/// </summary>
		private void Refresh()
		{
			if (!DesignMode && TallaTorDockingManager.MDIParent.MDIClosing)
			{
				return;
			}

			Rect bounds = Bounds;

			if (bounds.IsEmpty)
			{
				return;
			}

			bool bWidthIsNan = double.IsNaN(Width);
			bool bHeightIsNan = double.IsNaN(Height);

			InvalidateMeasure();

			Width = bounds.Width;
			Height = bounds.Height;

			Arrange(bounds);

			if (bWidthIsNan)
				Width = double.NaN;

			if (bHeightIsNan)
				Height = double.NaN;
		}

		[Browsable(false)]
		private FlexToolTip ToolTipControl
		{
			get
			{
				return m_ToolTip;
			}
			set
			{
				if (value != null && value == null)
				{
					return;
				}

				m_ToolTip = value;
			}
		}

		/// <summary>
		/// Saves the current mouse position as the baseline. An existing timer is retimed instead
		/// of replaced; the timer then fires every nPeriod ms until destroyed.
		/// </summary>
		private void CreateMouseHoverTimer(int nPeriod)
		{
			m_ptPreviousMousePos = Mouse.GetPosition(this);

			if (m_MouseHoverTimer != null)
			{
				m_MouseHoverTimer.Change(nPeriod, nPeriod);

				return;
			}

			TimerCallback callback = MouseHoverTimer_Elapsed;

			m_MouseHoverTimer = new Timer(callback);

			m_MouseHoverTimer.Change(nPeriod, nPeriod);
		}

		/// <summary>
		/// A period of -1 (Timeout.Infinite) stops the timer before it is disposed. Nulling the
		/// field lets the next create build a fresh one.
		/// </summary>
		private void DestroyMouseHoverTimer()
		{
			if (m_MouseHoverTimer == null)
				return;

			m_MouseHoverTimer.Change(-1, -1);
			m_MouseHoverTimer.Dispose();

			m_MouseHoverTimer = null;
		}

		/// <summary>
		/// The callback runs on a thread-pool thread, so the mouse check is sent to the MDI
		/// parent's dispatcher at Send priority.
		/// </summary>
		protected void MouseHoverTimer_Elapsed(Object sender)
		{
			if (m_MouseHoverTimer == null)
				return;

			TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
			{
				DetectMouseHover(this);

			}));
		}

		internal static void DetectMouseHover(MinimizedDocumentBar minimizedBar)
		{
			minimizedBar.DetectMouseHover();
		}

		/// <summary>
		/// Hovering means the pointer did not move between two ticks. E.g. a baseline of (40,10)
		/// and a tick at (40,10) fire MouseHover, while (42,10) becomes the new baseline.
		/// </summary>
		internal void DetectMouseHover()
		{
			Point point = Mouse.GetPosition(this);

			if (m_ptPreviousMousePos == point)
			{
				MouseHover();
			}

			m_ptPreviousMousePos = point;
		}

		/// <summary>
		/// Stops the timer so the tooltip is shown only once per hover. There is no tooltip while
		/// the page list is open or the left button is held.
		/// </summary>
		protected void MouseHover()
		{
			DestroyMouseHoverTimer();

			if (Parent == null)
				return;

			if (DropDownWindowsListMenu != null && DropDownWindowsListMenu.Parent != null)
			{
				ToolTipControl.Hide();

				return;
			}

			if (Mouse.LeftButton != MouseButtonState.Pressed)
				PopupToolTip();
		}

		/// <summary>
		/// Takes the text from the first caption button under the pointer; with none, the tooltip
		/// is hidden. The tooltip is shown again at the pointer only when its text changed or it is
		/// hidden; otherwise StopHiding keeps it visible.
		/// </summary>
		protected void PopupToolTip()
		{
			string szToolTip = null;

			foreach (MDICaptionButton button in m_lsMDICaptionButtons)
			{
				if (button.Hit)
				{
					szToolTip = button.GetToolTipText();

					break;
				}
			}

			if (szToolTip == null)
			{
				ToolTipControl.Hide();

				return;
			}

			if (ToolTipControl.ToolTipText != szToolTip || ToolTipControl.Parent == null)
			{
				Point ptMousePos = TallaTorUtil.GetMousePosAtMDIFrame();
				ToolTipControl.Show(szToolTip, ptMousePos);
			}
			else
			{
				ToolTipControl.StopHiding();
			}
		}

		public FlexDropDownMenu DropDownWindowsListMenu
		{
			get
			{
				return m_DropDownWindowsListMenu;
			}
		}

		/// <summary>
		/// Saves the index first so a later RestoreSelection keeps this page. It then selects the
		/// page, restores the document to Normal and empties the list.
		/// </summary>
		protected void DropDownWindowsListMenu_Click(object sender, EventArgs e)
		{
			if (!(m_AssociatedDoc is FlexDocumentTabSheet))
				return;

			FlexDocumentTabSheet tabSheet = m_AssociatedDoc as FlexDocumentTabSheet;

			int nIndex = tabSheet.SelectedIndex;

			if (sender != null && sender is FlexMenuItem)
			{
				FlexMenuItem menu = sender as FlexMenuItem;
				nIndex = (int)menu.Tag;
			}

			SheetSelectedIndex = nIndex;

			tabSheet.SetSelectedIndex(nIndex, true);

			m_AssociatedDoc.DocumentState = WindowState.Normal;

			CloseWindowsList();
		}

		internal int SheetSelectedIndex
		{
			get
			{
				return m_nSheetSelectedIndex;
			}
			set
			{
				if (m_nSheetSelectedIndex == value)
					return;

				m_nSheetSelectedIndex = value;
			}
		}

		/// <summary>
		/// During a docking animation the shadow is only stored as OriginalEffect; otherwise it is
		/// applied at once. In design mode or when disabled it is null.
		/// </summary>
		internal void EnableDropShadowEffect(bool bEnabled)
		{
			if (TallaTorDockingManager.DoingAnimation)
			{
				m_ShaderPanel.OriginalEffect = (DesignMode || bEnabled == false) ? null : TallaTorUtil.DefaultDropShadowEffect();
			}
			else
			{
				m_ShaderPanel.Effect = (DesignMode || bEnabled == false) ? null : TallaTorUtil.DefaultDropShadowEffect();
				m_ShaderPanel.Refresh();
			}
		}

		/// <summary>
		/// A change re-makes the clip geometry and re-lays out the bar, which drives the pressed
		/// shrink seen in measure, arrange and text.
		/// </summary>
		internal bool LeftDown
		{
			get
			{
				return m_bLeftDown;
			}
			set
			{
				if (m_bLeftDown == value)
				{
					return;
				}

				m_bLeftDown = value;

				UpdateClipRegion();

				Refresh();
			}
		}

		/// <summary>
		/// Also stores the result in m_Geometry. It is rounded with radius 5 and inset 6×3 while
		/// pressed.
		/// </summary>
		internal Geometry GetGeometry()
		{
			Rect rtRect = new Rect(0, 0, Width, Height);

			if (LeftDown)
			{
				rtRect.Inflate(-6, -3);
			}

			m_Geometry = new RectangleGeometry(rtRect, 5, 5);

			return m_Geometry;
		}

		protected void UpdateClipRegion()
		{
			m_Geometry = GetGeometry();

			if (m_ShaderPanel.Parent != null)
			{
				m_ShaderPanel.Refresh();
			}

			if (m_BackgroundPanel.Parent != null)
			{
				m_BackgroundPanel.Refresh();
			}
		}

		protected bool IsAnyCaptionButtonHit()
		{
			foreach (MDICaptionButton button in m_lsMDICaptionButtons)
			{
				if (button.Hit)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// In full view the maximize button is detached, so arrange skips it. Otherwise it is
		/// re-added if it is not already a child. Nothing happens before the buttons exist.
		/// </summary>
		internal void UpdateFullView()
		{
			var maxButtons = from button in m_lsMDICaptionButtons
							 where button.ButtonID == CAPTION_BUTTONS_ID.CAPTION_BUTTON_MAXIMIZE
							 select button;

			if (maxButtons.Count() == 0)
				return;

			if (TallaTorDockingManager.Settings.FullView)
			{
				TallaTorUtil.DisConnectFromParent(maxButtons.ElementAt(0));
			}
			else
			{
				if (maxButtons.ElementAt(0).Parent != this)
				{
					TallaTorUtil.DisConnectFromParent(maxButtons.ElementAt(0));
					Children.Add(maxButtons.ElementAt(0));
				}
			}
		}

		internal FlexDocument AssociatedDoc
		{
			get { return m_AssociatedDoc; }
		}

		const double ICON_WIDTH = 12;

		const double SPACE_TO_CAPTION_BORDER = 3;
		const double SPACE_ICON_2_TITLE = 3;

		const double FONT_SIZE = 12;

		/// <summary>
		/// Single source for button lookup by ID, hit checks and tooltip text.
		/// </summary>
		List<MDICaptionButton> m_lsMDICaptionButtons = new List<MDICaptionButton>();

		protected ShaderPanel m_ShaderPanel = new ShaderPanel();

		Geometry m_Geometry;

		internal FlexDocument m_AssociatedDoc;

		FlexDropDownMenu m_DropDownWindowsListMenu = null;

		MinimizedDocumentBarBackgroundPanel m_BackgroundPanel = null;

		bool m_bHit = false;

		bool m_bLeftDown = false;

		FlexToolTip m_ToolTip;

		Timer m_MouseHoverTimer = null;

		/// <summary>
		/// Hover tick periods in milliseconds: slow for a fresh hover, fast for switching a visible
		/// tooltip.
		/// </summary>
		int m_nHoverTimerInterval = 500;

		int m_nChangeToolTipTimerInterval = 50;

		/// <summary>
		/// Page index last committed by a click; -1 until then.
		/// </summary>
		int m_nSheetSelectedIndex = -1;

		/// <summary>
		/// NaN coordinates never compare equal, so no hover fires before a real position is
		/// recorded.
		/// </summary>
		Point m_ptPreviousMousePos = new Point(double.NaN, double.NaN);
	}
}
