/*
 * Keeps a FlexPanel in the designer aligned so that a recorded top-left point sits at the designer
 * view's origin, and keeps its design-time size in sync with the model. Activate subscribes once
 * to the designer view's layout, zoom, size and unload events and to the panel's own size and
 * unload events. It creates the panel's designer on first sight and selects its content. The first
 * layout pass after a zoom change records the panel's offset in InitMenuTopLeft_AtDesignTime.
 * TranslateToLeftTopCorner then re-arranges the view by the negative of that point. Unloading the
 * panel removes every handler and clears the model, so a later Activate subscribes again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Services;
using TallaTor;
namespace TallaTor.Design
{
    internal class FlexPanelAdornerProvider : PrimarySelectionAdornerProvider
    {
        /// <summary>
        /// Model of the adorned panel; it doubles as the "already subscribed" flag and is the
        /// source for GetDesignerView, so it must be set before the view is looked up.
        /// </summary>
        ModelItem m_AdornedControlModel;
        FlexPanel m_Panel;
        /// <summary>
        /// Subtracted from the measured X and Y offsets when InitMenuTopLeft_AtDesignTime is first
        /// computed in DesignView_LayoutUpdated.
        /// </summary>
        private double m_dOffsetX = 60.0;
        private double m_dOffsetY = 25;
        public FlexPanelAdornerProvider()
        {

        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);
            
            // Without a context nothing is subscribed or recorded, so a later Activate can still
            // do the full setup.
            if(this.Context == null)
                return;
            m_Panel = item.GetCurrentValue() as FlexPanel;
            // Runs the subscriptions only once per provider until Document_Unloaded resets the
            // model to null; repeated activations would otherwise stack handlers.
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;
                //监听设计区域改变事件
                DesignerView view = GetDesignerView();
                
                view.Unloaded += new RoutedEventHandler(DesignView_Unloaded);

                view.LayoutUpdated += new EventHandler(DesignView_LayoutUpdated);
                
                view.ZoomLevelChanged += new EventHandler(DesignView_ZoomLevelChanged);

                view.SizeChanged += new SizeChangedEventHandler(DesignView_SizeChanged);

                // A non-null Designer marks a panel already set up, so the designer is created
                // once per panel instance.
                if(m_Panel.Designer == null)
                {
                    //设定子面板的原点为左上角
                    TranslateToLeftTopCorner();
                    // Assigning the designer after the translation keeps this block from running
                    // again for the same panel, even if a new provider activates for it.
                    m_Panel.Designer = new TallaTorPanelDesigner(m_Panel);

                    //现将ChildPanel选中
                    if(m_Panel.Content != null)
                    {
                        ModelItemCollection col = m_AdornedControlModel.Properties["Children"].Collection;
                        // Maps the panel's live Content back to its model item among the Children,
                        // so the designer selection can be moved to it.
                        var modelItemContent = DesignerUtility.GetModelItem(m_Panel.Content, col);
                        DesignerUtility.SelectItem(view, modelItemContent);
                    }
                }

                // These panel handlers are removed in Document_Unloaded, which also tears down the
                // view handlers.
                m_Panel.Unloaded += new RoutedEventHandler(Document_Unloaded);
                // Subscribe for changes to the design time document size–such as when the user uses the Properties window, or drags the thumbs.
                m_Panel.SizeChanged += new SizeChangedEventHandler(Document_SizeChanged);
            }
        }
        protected void DesignView_Unloaded(object sender, RoutedEventArgs e)
        {
            DesignerView view = GetDesignerView();
            if (view == null)
                return;
            // Removing a new delegate for the same method and target detaches the one added in
            // Activate, because delegates compare by method and target.
            view.Unloaded -= new RoutedEventHandler(DesignView_Unloaded);
            view.LayoutUpdated -= new EventHandler(DesignView_LayoutUpdated);
            view.ZoomLevelChanged -= new EventHandler(DesignView_ZoomLevelChanged);
            view.SizeChanged -= new SizeChangedEventHandler(DesignView_SizeChanged);
        }
        // Raised in response to a user drag, or to a change made elsewhere (e.g. property window)
        protected void Document_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //第一次调用的时候，因为还不知道大小，此函数先判断大小
            if (e.PreviousSize.Width == 0 &&
                e.PreviousSize.Height == 0)
                return;
            // Runs after the zero-size guard, so the initial 0x0 to real-size change does not
            // overwrite the width and height with the design size.
            UpdateWidthAndHeight();
            // Writes the new size back to the model so the designer's properties match what the
            // user dragged.
            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);
            //现将原点设为左上角
            TranslateToLeftTopCorner();

        }

        protected void Document_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_AdornedControlModel != null)
            {
                m_Panel.Unloaded -= new RoutedEventHandler(Document_Unloaded);
                m_Panel.SizeChanged -= new SizeChangedEventHandler(Document_SizeChanged);
                DesignView_Unloaded(sender, e);
                // Clearing the model lets the next Activate run the full subscription block again.
                m_AdornedControlModel = null;
            }
        }
        protected void DesignView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The view's arrange size changed, so the view is re-arranged with the stored offset.
            TranslateToLeftTopCorner();
        }
        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            // Resetting to NaN makes TranslateToLeftTopCorner do nothing until the next layout
            // pass measures the offset again at the new zoom.
            DesignerView view = GetDesignerView();
            if (view == null)
            {
                return;
            }
            //初始化
            m_Panel.InitMenuTopLeft_AtDesignTime = new Point(Double.NaN, Double.NaN);
        }
        /// <summary>
        /// Shifts the whole designer view so that the stored point InitMenuTopLeft_AtDesignTime
        /// lands at the view origin. For example, a stored point of (40, 35) arranges the view in a
        /// rect starting at (-40, -35) with its current arrange size.
        /// </summary>
        internal void TranslateToLeftTopCorner()
        {
            // NaN Width or Height means the panel is auto-sized; only an explicitly sized panel is
            // translated.
            if(m_Panel == null || double.IsNaN(m_Panel.Width) || double.IsNaN(m_Panel.Height))
                return;
            if(m_AdornedControlModel == null)
                return;
            DesignerView view = GetDesignerView();
            if(view == null)
                return;
            var currAcutalWidth = (double)m_AdornedControlModel.Properties["ActualWidth"].ComputedValue;
            var currAcutalHeight = (double)m_AdornedControlModel.Properties["ActualHeight"].ComputedValue;
            Size szView = DesignerUtil.GetViewArrangeSize(view);
            // Zero sizes mean layout has not happened yet; arranging then would use a meaningless
            // origin.
            if(szView.Width == 0 || szView.Height == 0 || currAcutalWidth == 0 || currAcutalHeight == 0)
                return;
            // The point is NaN until DesignView_LayoutUpdated computes it, and again after each
            // zoom change.
            if (Double.IsNaN(m_Panel.InitMenuTopLeft_AtDesignTime.X) || Double.IsNaN(m_Panel.InitMenuTopLeft_AtDesignTime.Y))
                return;
            // The view is invalidated before the explicit Arrange call with the shifted origin.
            view.InvalidateArrange();
            view.InvalidateVisual();
            view.Arrange(new Rect(new Point(-m_Panel.InitMenuTopLeft_AtDesignTime.X, -m_Panel.InitMenuTopLeft_AtDesignTime.Y),
                                            szView));
        }

        protected override void Deactivate()
        {
            //基类方法中会OnSelectionChanged，必须先清空
            this.Adorners.Clear();
            base.Deactivate();
            
            //再选中内嵌的
            object selItem = DesignerUtility.GetSelectedItem(m_Panel);
            // The content is reselected only when nothing inside the panel is selected or the
            // selection is a FlexPanel; any other selection is left alone.
            if (m_AdornedControlModel != null && (selItem == null || selItem is FlexPanel))
            {
                ModelItemCollection col = m_AdornedControlModel.Properties["Children"].Collection;
                DesignerView view = GetDesignerView();
                var modelItemContent = DesignerUtility.GetModelItem(m_Panel.Content, col);
                if (modelItemContent != null)
                {
                    DesignerUtility.SelectItem(view, modelItemContent);
                }
            }
        }
        internal DesignerView GetDesignerView()
        {
            // The designer view is found through the live root object of the model tree, so null
            // at any step yields null. Callers check for that before use.
            if (m_AdornedControlModel == null || m_AdornedControlModel.Root == null || m_AdornedControlModel.Root.GetCurrentValue() == null)
            {
                return null;
            }
            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }
        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView view = GetDesignerView();
            if(m_Panel != null && view != null)
            {
                // PointFromScreen needs both elements connected to a presentation source, which
                // they are not before being shown or after being removed.
                if(PresentationSource.FromVisual(m_Panel) == null || PresentationSource.FromVisual(view) == null)
                    return;
                // Converting the screen origin into each element's space gives the negative of its
                // screen position. Subtracting the two yields the panel's offset inside the view.
                Point pPanel = m_Panel.PointFromScreen(new Point(0.0, 0));
                Point pView = view.PointFromScreen(new Point(0, 0));
                // A zero panel point or an equal pair means there is no offset to record yet, so
                // translation is skipped for this pass.
                if ((pPanel.X == 0 && pPanel.Y == 0) || (pView.X == pPanel.X && pView.Y == pPanel.Y))
                    return;

                //如果没有被初始化
                if (Double.IsNaN(m_Panel.InitMenuTopLeft_AtDesignTime.X) ||
                   Double.IsNaN(m_Panel.InitMenuTopLeft_AtDesignTime.Y))
                {
                    //乘以当前的放大倍数
                    pPanel.X = pPanel.X * view.ZoomLevel;
                    pPanel.Y = pPanel.Y * view.ZoomLevel;
                    // Worked example: pView (-200, -100), pPanel (-150, -80) at zoom 2 becomes
                    // (-300, -160). The stored point is then (-200 + 300 - 60, -100 + 160 - 25) =
                    // (40, 35).
                    m_Panel.InitMenuTopLeft_AtDesignTime = new Point(pView.X - pPanel.X - m_dOffsetX, pView.Y - pPanel.Y-m_dOffsetY);
                }

                // Called on every layout pass, so the view is re-arranged each time layout updates
                // once the point is known.
                TranslateToLeftTopCorner();
            }
        }
        protected void UpdateWidthAndHeight()
        {
            if(m_AdornedControlModel == null)
                return;
            // Falls back to the system's default document size when the model has no usable design
            // size, that is empty or NaN.
            Size sDesignSize = DesignerUtility.GetDesignSize(m_AdornedControlModel);
            if (!sDesignSize.IsEmpty && !Double.IsNaN(sDesignSize.Width) && !Double.IsNaN(sDesignSize.Height))
            {
                m_Panel.InvalidateMeasure();
                m_Panel.Width = sDesignSize.Width;
                m_Panel.Height = sDesignSize.Height;
            }
            else
            {
                m_Panel.InvalidateMeasure();
                m_Panel.Width = TallaTor.SystemManager.FlexParameters.DefaultDocumentSizeDuringDesignTime.Width;
                m_Panel.Height = TallaTor.SystemManager.FlexParameters.DefaultDocumentSizeDuringDesignTime.Height;

            }
            // After the panel is resized, the content's model item gets the panel's ClientSize so
            // the child fills the client area.
            if(m_Panel.Content != null && m_Panel.Content is FrameworkElement && m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection col = this.m_AdornedControlModel.Properties["Children"].Collection;
                var modelItemContent = DesignerUtil.GetModelItem(m_Panel.Content, col);
                DesignerUtility.SetWidthAndHeight(modelItemContent, m_Panel.ClientSize.Width, m_Panel.ClientSize.Height);

            }
        }

    }

}
