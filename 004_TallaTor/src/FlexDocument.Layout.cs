/*
 * Lays out and paints a FlexDocument panel: a border, a caption panel, bottom, left and right
 * panels, a client-area border, a shader panel and the document Content. Changes to visual
 * children decide which element becomes Content, and in design mode they add back any frame
 * element that has lost its parent. MeasureContents sizes every part from the panel's own Width
 * and Height and stores the client size in m_dClientWidth and m_dClientHeight. ArrangeContents
 * later reads those fields, so it relies on a measure pass having run first. Arrange keeps a
 * document partly visible inside its MDI area, and UpdateBackground recolours the frame by focus
 * and redraws the attached parts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using TallaTor.SystemManager;

namespace TallaTor
{
    #region FlexDocument

    public partial class FlexDocument : Panel
    {
        #region Overridden behaviors
        /// <summary>
        /// A newly added FrameworkElement that IsExternalChild accepts becomes Content. In design
        /// mode with a Designer attached, only the first such child is taken while Content is still
        /// null. Removing the current Content sets Content back to null.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
            {
                if (visualAdded is FrameworkElement)
                {
                    FrameworkElement fe = visualAdded as FrameworkElement;
                    if (IsExternalChild(fe))
                    {
                        if (DesignMode)
                        {
                            if (Designer != null)
                            {
                                if (Content == null)
                                {
                                    Content = fe;
                                }
                            }
                            else
                            {
                                Content = fe;
                            }
                        }
                        else
                        {
                            Content = fe;
                        }
                    }
                }
            }
            if (visualRemoved != null)
            {
                // This is a reference comparison, so only the exact element held as Content clears
                // the property.
                if (visualRemoved == this.Content)
                {
                    this.Content = null;
                }
            }

            // Frame parts whose Parent is null are added back to Children. The Parent checks stop
            // an element that already has a parent from being added again, which WPF rejects.
            if( DesignMode )
            {
                if (m_Border.Parent == null)
                {
                    this.Children.Add(m_Border);
                }
                if (m_CaptionPanel != null)
                {
                    if (m_CaptionPanel.Parent == null)
                    {
                        this.Children.Add(m_CaptionPanel);
                    }
                }
                if (m_ClientAreaBorder.Parent == null)
                {
                    this.Children.Add(m_ClientAreaBorder);
                }
            }
            // This runs after every child change, in design mode and at run time alike, so the
            // z-order of the frame parts is restored each time.
            ReorderZIndex();
        }

        /// <summary>
        /// Attaching to a new parent clears the initial-measure flag, which ArrangeOverride sets
        /// again. It also marks the size as changed, and Arrange clears that mark.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            TallaTorUtil.SetPassInitialMeasure(this, false);
            m_bSizeChanged = true;

            // A null oldParent means this is the first attach. The shader panel is added only
            // once. The selected ribbon tab's panel and decorator are detached from their previous
            // parent and shown again before the tab refreshes.
            if (oldParent == null) // newly created
            {
                if (null == m_ShaderPanel.Parent)
                {
                    UpdateShaderPanel();
                    this.Children.Add(m_ShaderPanel);
                }

                FlexRibbonMenu menu = MainRibbonMenu;
                if (menu != null)
                {
                    FlexRibbonMenuTab selectedTab = menu.SelectedTab;
                    if (selectedTab != null)
                    {
                        if (selectedTab.RibbonPanel != null)
                        {
                            TallaTorUtil.DisConnectFromParent(selectedTab.RibbonPanel);
                            selectedTab.RibbonPanel.Show(false);
                        }
                        if (selectedTab.Decorator != null)
                        {
                            TallaTorUtil.DisConnectFromParent(selectedTab.Decorator);
                            selectedTab.Decorator.Show();
                        }
                        selectedTab.Refresh();
                    }
                }
            }
            UpdateBorder();

            // Outside design mode, and for any style other than a tab page, a worker thread only
            // queues UpdateParent on the MDI parent's dispatcher. The panel refresh therefore runs
            // later on that dispatcher's thread, at Input priority.
            if (DesignMode == false)
            {
                if (DocumentStyle != FLEX_DOCUMENTSTYLE.FLEX_DOCUMENT_TABPAGE)
                {
                    Thread thd = new Thread(new ThreadStart(UpdateParentThreadProc));
                    thd.Start();
                }
            }
        }

        /// <summary>
        /// BeginInvoke returns as soon as the call is queued, so this thread ends almost at once.
        /// The lambda captures this, so the queued call refreshes this document.
        /// </summary>
        internal virtual void UpdateParentThreadProc( )
        {
            Thread.BeginCriticalRegion();
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(DispatcherPriority.Input, 
                new Action(() => { FlexDocument.UpdateParent(this); }));
            Thread.EndCriticalRegion();
        }

        /// <summary>
        /// Static entry point that the queued lambda uses to reach the instance UpdateParent.
        /// </summary>
        internal static void UpdateParent(FlexDocument doc)
        {
            doc.UpdateParent();
        }

        /// <summary>
        /// Refreshes each side panel (bottom, caption, left, right) that exists and is attached to
        /// a parent. It returns true on every path.
        /// </summary>
        internal virtual bool UpdateParent()
        {
            if (m_BottomPanel != null)
            {
                if (m_BottomPanel.Parent != null)
                {
                    m_BottomPanel.Refresh();
                }
            }
            if (m_CaptionPanel != null)
            {
                if (m_CaptionPanel.Parent != null)
                {
                    m_CaptionPanel.Refresh();
                }
            }
            if (m_LeftPanel != null)
            {
                if (m_LeftPanel.Parent != null)
                {
                    m_LeftPanel.Refresh();
                }
            }
            if (m_RightPanel != null)
            {
                if (m_RightPanel.Parent != null)
                {
                    m_RightPanel.Refresh();
                }
            }

            return true;
        }

        /// <summary>
        /// Only documents hosted directly in an MDIDocumentsArea react to a mouse press. For any
        /// other parent, the method returns before base.OnPreviewMouseDown runs. Focus and
        /// bring-to-front happen before the base handler, so the document is active when the press
        /// propagates.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }
            if (!(this.Parent is MDIDocumentsArea))
            {
                return;
            }

            IsFocused = true;
            TallaTorUtil.BringToFront(this);
     
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Outside design mode, a missing Content is replaced by an empty Grid. Content, the
        /// border, the caption panel and the client-area border are each added only if not already
        /// present. The close, restore and minimize caption buttons are then wired, and any button
        /// GetCaptionButton does not return is skipped.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            if (Content == null)
            {
                if (DesignMode == false)
                {
                    Grid content = new Grid();
                    Content = content;
                }
            }
            if (Content != null)
            {
                if (false == this.Children.Contains(Content))
                {
                    this.Children.Add(Content);
                }
            }
            if (m_Border.Parent == null)
            {
                this.Children.Add(m_Border);
            }
            if (m_CaptionPanel != null)
            {
                if (m_CaptionPanel.Parent == null)
                {
                    this.Children.Add(m_CaptionPanel);
                }
            }
            if (m_ClientAreaBorder.Parent == null)
            {
                this.Children.Add(m_ClientAreaBorder);
            }

            MDICaptionButton mDICaptionCloseButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDICLOSE);
            if (mDICaptionCloseButton != null)
            {
                mDICaptionCloseButton.ClickEvent += new ClickEventhandler(CloseButton_Click);
            }
            MDICaptionButton mDICaptionMaximizedButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIRESTORE);
            if (mDICaptionMaximizedButton != null)
            {
                mDICaptionMaximizedButton.ClickEvent += new ClickEventhandler(MaxButton_Click);
            }
            MDICaptionButton mDICaptionMinimizedButton = m_CaptionPanel.GetCaptionButton(CAPTION_BUTTONS_ID.CAPTION_BUTTON_MDIMINIMIZE);
            if (mDICaptionMinimizedButton != null)
            {
                mDICaptionMinimizedButton.ClickEvent += new ClickEventhandler(MinButton_Click);
            }

            // Brushes and panel refreshes are applied before base.OnInitialized raises the
            // Initialized event.
            UpdateBackground();
            base.OnInitialized(e);
        }

        internal void CloseButton_Click(Object sender, EventArgs e)
        {
            Close(false);
        }

        /// <summary>
        /// Toggles between Maximized and Normal, so a Minimized document becomes Maximized. The MDI
        /// parent's title is updated afterwards to reflect the new state.
        /// </summary>
        internal void MaxButton_Click(Object sender, EventArgs e)
        {
            if (DocumentState == WindowState.Maximized)
            {
                DocumentState = WindowState.Normal;
            }
            else
            {
                DocumentState = WindowState.Maximized;
            }
            TallaTorDockingManager.MDIParent.UpdateTitle();
        }

        /// <summary>
        /// Toggles between Minimized and Normal, so a Maximized document becomes Minimized.
        /// </summary>
        internal void MinButton_Click(Object sender, EventArgs e)
        {
            if (DocumentState == WindowState.Minimized)
            {
                DocumentState = WindowState.Normal;
            }
            else
            {
                DocumentState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Sealed so derived documents cannot change this split. At run time only the rounded
        /// background is drawn and base.OnRender is skipped. In design mode only the base Panel
        /// rendering runs.
        /// </summary>
        protected sealed override void OnRender(DrawingContext dc)
        {
            if (DesignMode == false)
            {
                RenderBackground(dc);
                return;
            }

            base.OnRender(dc);
        }

        /// <summary>
        /// Fills a Width by Height rectangle whose corners use the radius Corner on both axes. The
        /// fill is PanelActiveColor and there is no outline pen.
        /// </summary>
        internal void RenderBackground(DrawingContext drawingContext)
        {
            Geometry geoRect = new RectangleGeometry(new Rect(new Size(Width, Height)), Corner, Corner);

            SolidColorBrush background = new SolidColorBrush(FlexColors.PanelActiveColor);
            drawingContext.DrawGeometry(background, null, geoRect);
        }
  
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            IsFocused = true;
            base.OnGotFocus(e);
        }

        /// <summary>
        /// If focus moved to an element that IsChild reports as inside this document, IsFocused
        /// stays true. A null or non-DependencyObject focused element clears it.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            IInputElement element = TallaTorUtil.GetFocusedElement(this);
            if (element is DependencyObject)
            {
                if (IsChild((DependencyObject)element))
                {
                    return;
                }
            }

            IsFocused = false;
         }
        #endregion Overridden behaviors

        #region Document Layout Process
       /// <summary>
       /// Works only with an explicit, non-zero Width and Height. Each part is given new values
       /// only when its Width or Height is NaN or differs by at least PrecisionTol, which avoids
       /// repeated InvalidateMeasure calls. Example with Width 400, Height 300, BorderThickness 4,
       /// caption 24, bottom 20, left 50, right 30 and ClientBorderThickness 1: caption and bottom
       /// are 392 wide, the side panels 248 high, the console 312 by 248, and the client 310 by
       /// 246.
       /// </summary>
       protected void MeasureContents()
        {
            if (double.IsNaN(base.Width) 
                || double.IsNaN(base.Height) 
                || base.Width == 0 
                || base.Height == 0)
            {
                return;
            }

            // The outer border always takes the full size of the panel.
            if (double.IsNaN(m_Border.Width) || double.IsNaN(m_Border.Width) 
                || Math.Abs(m_Border.Width - Width) >= FlexParameters.PrecisionTol 
                || Math.Abs(m_Border.Height - Height) >= FlexParameters.PrecisionTol )
            {
                m_Border.InvalidateMeasure();
                m_Border.Width = Width;
                m_Border.Height = Height;
            }

            // The caption is skipped when its measured height is not positive, or when the panel
            // is no taller than its two borders. When maximized, the border thickness counts as
            // zero.
            double captionHeight = m_CaptionPanel.MeasureSize();
            bool bMaximized = false;
            if (DocumentState == WindowState.Maximized)
            {
                bMaximized = true;
            }
            double dBorderThickness = bMaximized ? 0.0 : BorderThickness;
            double dCaptionsWidth = Width - dBorderThickness * 2;
            bool bDrawCaption = true;
            if( captionHeight <= 0 || Height <= dBorderThickness*2)
            {
                bDrawCaption = false;
            }
            if ( m_CaptionPanel != null )
            {
                //Caption
                if (bDrawCaption)
                {
                    dCaptionsWidth = Width - dBorderThickness * 2;
                    if (double.IsNaN(m_CaptionPanel.Width) || double.IsNaN(m_CaptionPanel.Height)
                        || Math.Abs(m_CaptionPanel.Width - dCaptionsWidth) >= FlexParameters.PrecisionTol
                        || Math.Abs(m_CaptionPanel.Height - captionHeight) >= FlexParameters.PrecisionTol)
                    {
                        m_CaptionPanel.InvalidateMeasure();
                        m_CaptionPanel.Width = dCaptionsWidth;
                        m_CaptionPanel.Height = captionHeight;
                        m_CaptionPanel.Margin = new Thickness(0);
                    }
                    // A caption taller than the inner height is clipped from the top, so its upper
                    // part stays visible.
                    if (m_CaptionPanel.Height > (Height - dBorderThickness * 2))
                    {
                        m_CaptionPanel.Clip = new RectangleGeometry(new Rect(0, 0, dCaptionsWidth, Height - dBorderThickness*2));
                    }
                    else
                    {
                        m_CaptionPanel.Clip = null;
                    }
                }
            }

            // bottom
            double dBottomWidth = Width - dBorderThickness * 2;
            double bottomHeight = m_BottomPanel.MeasureSize();
            if (bottomHeight >= 0 && dBottomWidth >= 0
                && !double.IsNaN(bottomHeight) && !double.IsNaN(dBottomWidth))
            {
                if (double.IsNaN(m_BottomPanel.Width) || double.IsNaN(m_BottomPanel.Height)
                    || Math.Abs(m_BottomPanel.Width - dBottomWidth) >= FlexParameters.PrecisionTol
                    || Math.Abs(m_BottomPanel.Height - bottomHeight) >= FlexParameters.PrecisionTol)
                {
                    m_BottomPanel.InvalidateMeasure();
                    m_BottomPanel.Width = dBottomWidth;
                    m_BottomPanel.Height = bottomHeight;
                    m_BottomPanel.Margin = new Thickness(0);
                }
                // The bottom panel sits against the lower edge, so the clip keeps its lower part.
                // With a height of 50 and an inner height of 30, the clip starts at y 20 and is 30
                // high.
                if (m_BottomPanel.Height > (Height - dBorderThickness * 2))
                {
                    m_BottomPanel.Clip = new RectangleGeometry(new Rect(0, 
                        m_BottomPanel.Height - (Height - dBorderThickness * 2), dBottomWidth, Height - dBorderThickness * 2));
                }
                else
                {
                    m_BottomPanel.Clip = null; 
                }
            }

            //space between caption and bottom
            double dvSpaceHeight = Height - m_CaptionPanel.Height - bottomHeight - dBorderThickness*2;

            // left
            double leftWidth = m_LeftPanel.MeasureSize();
            // The side-panel height subtracts the caption panel's current Height property, not
            // captionHeight. A caption that was not resized in this pass still counts with its
            // last value.
            if (leftWidth >= 0 && dvSpaceHeight >= 0
                && !double.IsNaN(leftWidth) && !double.IsNaN(dvSpaceHeight))
            {
                if (double.IsNaN(m_LeftPanel.Width) || double.IsNaN(m_LeftPanel.Height)
                    || Math.Abs(m_LeftPanel.Width - leftWidth) >= FlexParameters.PrecisionTol
                    || Math.Abs(m_LeftPanel.Height - dvSpaceHeight) >= FlexParameters.PrecisionTol)
                {
                    m_LeftPanel.InvalidateMeasure();
                    m_LeftPanel.Width = leftWidth;
                    m_LeftPanel.Height = dvSpaceHeight;
                    m_LeftPanel.Margin = new Thickness(0);
                }
                // A left panel wider than the inner width keeps its left part visible.
                if (m_LeftPanel.Width > (Width - dBorderThickness * 2))
                {
                    m_LeftPanel.Clip = new RectangleGeometry(new Rect(0, 0, Width - dBorderThickness * 2, dvSpaceHeight));
                }
                else
                {
                    m_LeftPanel.Clip = null; 
                }
            }

            //space between caption and bottom
            double dv1nSpaceHeight = Height - m_CaptionPanel.Height - bottomHeight - dBorderThickness * 2;

            // right
            double rightWidth = m_RightPanel.MeasureSize();
            if (rightWidth >= 0 && dv1nSpaceHeight >= 0
                && !double.IsNaN(rightWidth) && !double.IsNaN(dv1nSpaceHeight))
            {
                if (double.IsNaN(m_RightPanel.Width) || double.IsNaN(m_RightPanel.Height)
                    || Math.Abs(m_RightPanel.Width - rightWidth) >= FlexParameters.PrecisionTol
                    || Math.Abs(m_RightPanel.Height - dv1nSpaceHeight) >= FlexParameters.PrecisionTol)
                {
                    m_RightPanel.InvalidateMeasure();
                    m_RightPanel.Width = rightWidth;
                    m_RightPanel.Height = dv1nSpaceHeight;
                    m_RightPanel.Margin = new Thickness(0);
                }
                // A right panel wider than the inner width keeps its right part visible. With a
                // width of 100 and an inner width of 80, the clip starts at x 20.
                if (m_RightPanel.Width > (Width - dBorderThickness * 2))
                {
                    m_RightPanel.Clip = new RectangleGeometry(new Rect(m_RightPanel.Width - (Width - dBorderThickness * 2),
                        0, Width - dBorderThickness * 2, dv1nSpaceHeight));
                }
                else
                {
                    m_RightPanel.Clip = null; 
                }
            }

            // console
            if (m_ClientAreaBorder != null)
            {
                // The console size uses the measured captionHeight and the left and right widths,
                // and is raised to zero when the panel is too small.
                double consoleWidth = Math.Max(0, Width - leftWidth - rightWidth - dBorderThickness * 2);
                double consoleHeight = Math.Max(0, Height - captionHeight - bottomHeight - dBorderThickness * 2);
                if (consoleWidth >= 0 && consoleHeight >= 0)
                {
                    if (double.IsNaN(m_ClientAreaBorder.Width) || double.IsNaN(m_ClientAreaBorder.Height)
                        || Math.Abs(m_ClientAreaBorder.Width - consoleWidth) >= FlexParameters.PrecisionTol
                        || Math.Abs(m_ClientAreaBorder.Height - consoleHeight) >= FlexParameters.PrecisionTol)
                    {
                        m_ClientAreaBorder.InvalidateMeasure();
                        m_ClientAreaBorder.Width = consoleWidth;
                        m_ClientAreaBorder.Height = consoleHeight;
                        m_ClientAreaBorder.Margin = new Thickness(0);
                    }
                }
            }

            // shader panel
            if (m_ShaderPanel.Parent != null)
            {
                // The shader panel covers the whole document, borders included.
                if (double.IsNaN(m_ShaderPanel.Width) || double.IsNaN(m_ShaderPanel.Height)
                    || Math.Abs(m_ShaderPanel.Width - Width) >= FlexParameters.PrecisionTol 
                    || Math.Abs(m_ShaderPanel.Height - Height) >= FlexParameters.PrecisionTol )
                {
                    m_ShaderPanel.InvalidateMeasure();
                    m_ShaderPanel.Width = Width;
                    m_ShaderPanel.Height = Height;
                }
            }

            // document content (ClientSize)
            if (Content == null)
            {
                // Without Content, the stored client size keeps its previous values, and
                // ArrangeContents also stops at this point.
                return;
            }

            // The client size also subtracts the client border on each side. ArrangeContents reads
            // these fields to place Content.
            m_dClientWidth = Math.Max(0, Width - leftWidth - rightWidth - dBorderThickness * 2 - ClientBorderThickness*2);
            m_dClientHeight = Math.Max(0, Height - captionHeight - bottomHeight - dBorderThickness * 2 - ClientBorderThickness*2);

            if (m_dClientWidth >= 0 && m_dClientHeight >= 0)
            {
                Size sz = new Size(m_dClientWidth, m_dClientHeight);
                RectangleGeometry geo = new RectangleGeometry(new Rect(new Point(0,0), sz));

                // A FrameworkElement is measured and then given an explicit size. Any other
                // element is only measured. In both cases the clip is the client rectangle in the
                // element's own coordinates.
                if (Content is FrameworkElement)
                {
                    FrameworkElement fe = Content as FrameworkElement;
                    if (double.IsNaN(fe.Width) || double.IsNaN(fe.Height)
                        || Math.Abs(fe.Width - m_dClientWidth) >= FlexParameters.PrecisionTol
                        || Math.Abs(fe.Height - m_dClientHeight) >= FlexParameters.PrecisionTol)
                    {
                        fe.InvalidateMeasure();
                        fe.Measure(sz);
                        fe.Width = m_dClientWidth;
                        fe.Height = m_dClientHeight;
                        fe.Margin = new Thickness(0);
                    }
                    fe.ClipToBounds = true;
                    fe.Clip = geo;
                }
                else
                {
                    Content.InvalidateMeasure();
                    Content.Measure(sz);
                    Content.ClipToBounds = true;
                    Content.Clip = geo;
                }
            }
        }

        /// <summary>
        /// Places the parts using the sizes that MeasureContents set, and skips any part whose
        /// Width or Height is NaN. Nothing is arranged when the panel has no explicit, non-zero
        /// size.
        /// </summary>
        protected void ArrangeContents()
        {
            if (double.IsNaN(base.Width) 
                || double.IsNaN(base.Height)
                || base.Width == 0 
                || base.Height == 0)
            {
                return;
            }

            Rect rc;
            if (m_Border.Parent != null)
            {
                rc = new Rect(0, 0, Width, Height);
                m_Border.Arrange(rc);
            }

            double dCaptionHeight = m_CaptionPanel.MeasureSize();
            bool bMaximized = false;
            if (DocumentState == WindowState.Maximized)
            {
                bMaximized = true;
            }
            bool bArrangeCaption = true;
            // Only a measured height of exactly zero skips the caption. When the caption is
            // arranged, dCaptionHeight becomes the panel's Height.
            if (dCaptionHeight == 0)
            {
                bArrangeCaption = false;
            }
            double dBorderThickness = bMaximized ? 0.0 : BorderThickness;
            double dBottomHeight;
            // bottom panel
            if (m_BottomPanel.Parent != null)
            {
                if (!double.IsNaN(m_BottomPanel.Width) && !double.IsNaN(m_BottomPanel.Height))
                {
                    // The bottom panel is anchored to the lower inner edge. For example, Height
                    // 300, bottom 20 and border 4 place it at y 276.
                    rc = new Rect(dBorderThickness, Height - m_BottomPanel.Height - dBorderThickness, 
                        m_BottomPanel.Width, m_BottomPanel.Height);
                    m_BottomPanel.Arrange(rc);
                    dBottomHeight = m_BottomPanel.Width;
                    dBottomHeight = m_BottomPanel.Height;
                }
            }

            // caption area
            if (m_CaptionPanel != null)
            {
                if (m_CaptionPanel.Parent != null)
                {
                    if (bArrangeCaption)
                    {
                        if (!double.IsNaN(m_CaptionPanel.Width) && !double.IsNaN(m_CaptionPanel.Height))
                        {
                            rc = new Rect(dBorderThickness, dBorderThickness,
                                m_CaptionPanel.Width, m_CaptionPanel.Height);
                            m_CaptionPanel.Arrange(rc);
                            dCaptionHeight = m_CaptionPanel.Height;
                        }
                    }
                }
            }

            // left panel
            double dvLeftPanelWidth = 0;
            if (m_LeftPanel.Parent != null)
            {
                if ( !double.IsNaN( m_LeftPanel.Width ) && !double.IsNaN( m_LeftPanel.Height ))
                {
                    // The left panel's top is the caption panel's Height plus the border.
                    // dvLeftPanelWidth stays 0 when the left panel is detached or unsized, so the
                    // console and Content move to the left edge.
                    rc = new Rect(dBorderThickness, m_CaptionPanel.Height + dBorderThickness,
                        m_LeftPanel.Width, m_LeftPanel.Height);
                    m_LeftPanel.Arrange(rc);
                    dvLeftPanelWidth = m_LeftPanel.Width;
                    dBottomHeight = m_LeftPanel.Height;
                }
            }

            // right panel
            if (m_RightPanel.Parent != null)
            {
                if (!double.IsNaN(m_RightPanel.Width) && !double.IsNaN(m_RightPanel.Height))
                {
                    // The right panel is anchored to the right inner edge. For example, Width 400,
                    // right 30 and border 4 place it at x 366.
                    rc = new Rect(Width-m_RightPanel.Width-dBorderThickness,
                        m_CaptionPanel.Height + dBorderThickness,
                        m_RightPanel.Width, m_RightPanel.Height);
                    m_RightPanel.Arrange(rc);
                    dBottomHeight = m_RightPanel.Height;
                }
            }

            // console
            if (m_ClientAreaBorder.Parent != null)
            {
                // The console starts after the left border and the left panel, and below the
                // caption.
                Rect rcArea = new Rect(dBorderThickness + dvLeftPanelWidth,
                    dCaptionHeight + dBorderThickness, m_ClientAreaBorder.Width, m_ClientAreaBorder.Height);
                if (!rcArea.IsEmpty)
                {
                    m_ClientAreaBorder.Arrange(rcArea);
                }
            }

            // Shader panel
            if (m_ShaderPanel.Parent != null)
            {
                Rect rcShader = new Rect(0, 0, m_ShaderPanel.Width, m_ShaderPanel.Height);
                m_ShaderPanel.Arrange(rcShader);
            }

            // Content
            if (Content == null)
            {
                return;
            }
            // Content is further offset by the client border. Using the numbers above, it lands at
            // (55, 29) with a size of 310 by 246.
            if( m_dClientWidth >= 0 && m_dClientHeight >= 0 )
            {
                Rect rec = new Rect(ClientBorderThickness + dBorderThickness + dvLeftPanelWidth, 
                    ClientBorderThickness + dCaptionHeight + dBorderThickness, 
                    m_dClientWidth, m_dClientHeight);
                Content.Arrange(rec);
            }
        }
        #endregion Document Layout Process

        #region Layout Overridden
        /// <summary>
        /// Marks that the initial measure has passed, which OnVisualParentChanged resets. The
        /// reported size is always the full arrangeSize.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            TallaTorUtil.SetPassInitialMeasure(this, true);
            ArrangeContents();
            ReorderZIndex();
            return arrangeSize;
        }

        /// <summary>
        /// In design mode, an infinite or NaN constraint skips MeasureContents. The returned size
        /// always comes from base.MeasureOverride, not from the sizes computed here.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (DesignMode == true)
            {
                if (double.IsInfinity(constraint.Width) 
                    || double.IsInfinity(constraint.Height) 
                    || double.IsNaN(constraint.Width)
                    || double.IsNaN(constraint.Height))
                {
                    return base.MeasureOverride(constraint);
                }
            }

            MeasureContents();
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// UIElement.Arrange is not virtual, so this version runs only when called through a
        /// FlexDocument reference. The bounds are recorded before any early return. Without a
        /// parent, in design mode, or before the MDI parent's first layout, the rectangle is used
        /// unchanged. A NaN rectangle arranges nothing.
        /// </summary>
        public void Arrange(Rect finalRect)
        {
            m_rectBounds = finalRect;

            if (this.Parent == null || DesignMode == true)
            {
                base.Arrange(finalRect);
                return;
            }
            if (double.IsNaN(finalRect.Width) || double.IsNaN(finalRect.Height) || double.IsNaN(finalRect.X) || double.IsNaN(finalRect.Y))
            {
                return;
            }
            if (!TallaTorDockingManager.MDIParent.FirstLayoutDone)
            {
                base.Arrange(finalRect);
                return;
            }
            // The size-changed mark is cleared only on this clamping path.
            m_bSizeChanged = false;

            Point newLocation = finalRect.TopLeft;
            // The parent is expected to be an MDIDocumentsArea, because its Width and Height are
            // read directly.
            MDIDocumentsArea mdiArea = this.Parent as MDIDocumentsArea;
            double dParentWidth = mdiArea.Width;
            double dParentHeight = mdiArea.Height;

            // Unless FullView is on, 24 pixels stay visible horizontally. For a parent 800 wide, X
            // 790 becomes 776; a 300-wide document at X -290 becomes X -276.
            if (TallaTorDockingManager.Settings.FullView == false)
            {
                if (newLocation.X + finalRect.Width <= 24)
                {
                    newLocation.X = 24 - finalRect.Width;
                }
                if (newLocation.X + 24 >= dParentWidth)
                {
                    newLocation.X = dParentWidth - 24;
                }
            }

            // Y is kept between 0 and the parent height minus 24, so the top edge never leaves the
            // area.
            if (newLocation.Y < 0)
            {
                newLocation.Y = 0;
            }

            if (newLocation.Y + 24 >= dParentHeight)
            {
                newLocation.Y = dParentHeight - 24;
            }
            // The size is unchanged and only the location moves. Clip bounds and dividers are
            // updated after the base arrange.
            finalRect = new Rect(newLocation, new Size(finalRect.Width, finalRect.Height));
            base.Arrange(finalRect);
            UpdateClipBounds();

            UpdateDividers();
        }
        #endregion Layout Overridden

        #region Background Update
        /// <summary>
        /// Focus-dependent brushes are set first, even when the size is not yet valid. Redrawing
        /// the parts needs a numeric size and bounds that IsBoundsValid accepts.
        /// </summary>
        internal void UpdateBackground()
        {
            m_Border.BorderBrush = m_bIsFocused ? Brushes.Moccasin : Brushes.LightGray;
            m_ClientAreaBorder.BorderBrush = m_bIsFocused ? SystemColors.ActiveBorderBrush : SystemColors.InactiveBorderBrush;

            if (double.IsNaN(Width) || double.IsNaN(Height))
            {
                return;
            }

            if (TallaTorUtil.IsBoundsValid(this) == false)
            {
                return;
            }

            if (m_CaptionPanel != null)
            {
                if (m_CaptionPanel.Parent != null)
                {
                    m_CaptionPanel.InvalidateCaptionArea();
                }
            }
            if (m_LeftPanel != null)
            {
                if (m_LeftPanel.Parent != null)
                {
                    m_LeftPanel.Refresh();
                }
            }

            if (m_RightPanel != null)
            {
                if (m_RightPanel.Parent != null)
                {
                    m_RightPanel.Refresh();
                }
            }

            if (m_BottomPanel != null)
            {
                if (m_BottomPanel.Parent != null)
                {
                    m_BottomPanel.Refresh(); 
                }
            }

            if (m_Border != null)
            {
                if (m_Border.Parent != null)
                {
                    m_Border.Arrange(new Rect(0, 0, Width, Height));
                }
            }

            if (m_ClientAreaBorder != null)
            {
                if (m_ClientAreaBorder.Parent != null)
                {
                    // The client-area border is arranged at ClientRectangle only when it is not
                    // empty.
                    if (!ClientRectangle.IsEmpty)
                    {
                        m_ClientAreaBorder.Arrange(ClientRectangle);
                    }
                }
            }
        }
        #endregion Background Update
    }
    #endregion FlexDocument
}
