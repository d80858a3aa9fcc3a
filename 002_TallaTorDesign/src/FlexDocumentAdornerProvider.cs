using System;
using System.Windows;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Model;
using System.Windows.Controls;

namespace TallaTor.Design
{
    /// <summary>
    /// Primary-selection adorner for a FlexDocument in the designer. It hooks the designer view and
    /// the document once. It then keeps the view arranged at the negated
    /// InitMenuTopLeft_AtDesignTime point, so the document sits near the top-left corner of the
    /// pane.
    /// </summary>
    class FlexDocumentAdornerProvider : PrimarySelectionAdornerProvider
    {
        private ModelItem m_AdornedControlModel;

        private FlexDocument m_Document;

        /// <summary>
        /// Horizontal margin, subtracted when the start point is first computed.
        /// </summary>
        private double m_dOffsetX=60;

        /// <summary>
        /// Vertical margin, subtracted the same way.
        /// </summary>
        private double m_dOffsetY=25;

        public FlexDocumentAdornerProvider()
        {            
        }

        protected override void Activate(ModelItem item)
        {
            base.Activate(item);

            if (Context == null)
                return;

            m_Document = item.GetCurrentValue() as FlexDocument;

            // Activate runs again on every reselection. Hooking only while m_AdornedControlModel
            // is null keeps each handler subscribed once, until Document_Unloaded clears the
            // field.
            if (m_AdornedControlModel == null)
            {
                m_AdornedControlModel = item;

                DesignerView designerView = GetDesignerView();
                designerView.Unloaded += DesignView_Unloaded;
                designerView.LayoutUpdated += DesignView_LayoutUpdated;
                designerView.ZoomLevelChanged += DesignView_ZoomLevelChanged;
                designerView.SizeChanged += DesignView_SizeChanged;


                // A null Designer means this document has not been set up in this session. The
                // set-up runs once, and afterwards the content, not the document, is selected.
                if (m_Document.Designer == null)
                {
                    // This returns early while the sizes or the start point are not known yet.
                    TranslateToLeftTopCorner();

                    m_Document.Designer = new TallaTorDocumentDesigner(m_Document);

                    if (m_Document.Content != null)
                    {
                        ModelItemCollection children =
                            m_AdornedControlModel.Properties["Children"].Collection;

                        ModelItem contentModelItem = DesignerUtility.GetModelItem(m_Document.Content, children);

                        DesignerUtility.SelectItem(designerView, contentModelItem);
                    }
                }

                m_Document.Unloaded += Document_Unloaded;
                m_Document.SizeChanged += Document_SizeChanged;
            }
        }

        protected void DesignView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;
            
            designerView.Unloaded -= DesignView_Unloaded;
            designerView.LayoutUpdated -= DesignView_LayoutUpdated;
            designerView.ZoomLevelChanged -= DesignView_ZoomLevelChanged;
            designerView.SizeChanged -= DesignView_SizeChanged;
        }

        protected void Document_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The first change from 0x0 is the initial layout, not a user resize, so nothing is
            // written back to the model for it.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
                return;

            // The document takes the model's design size first and the content is fitted to the
            // client size. Only then is the new size stored in the model and the view moved, since
            // the document's extent has changed.
            UpdateWidthAndHeight();

            DesignerUtility.SetWidthAndHeight(m_AdornedControlModel, e.NewSize.Width, e.NewSize.Height);

            TranslateToLeftTopCorner();
        }

        protected void Document_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unloaded can arrive more than once, and the null check unhooks only once.
            // DesignView_Unloaded must run before m_AdornedControlModel is cleared, because
            // GetDesignerView returns null without it and the view handlers would stay attached.
            if (m_AdornedControlModel != null)
            {
                m_Document.Unloaded -= Document_Unloaded;
                m_Document.SizeChanged -= Document_SizeChanged;
                DesignView_Unloaded(sender, e);

                m_AdornedControlModel = null;
            }
        }

        protected void DesignView_SizeChanged(object sender,
            SizeChangedEventArgs e)
        {
            TranslateToLeftTopCorner();
        }

        protected void DesignView_ZoomLevelChanged(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();
            if (designerView == null)
                return;

            // Resetting to NaN makes the next LayoutUpdated recompute the start point at the new
            // zoom. TranslateToLeftTopCorner does nothing until that has happened.
            m_Document.InitMenuTopLeft_AtDesignTime = new Point(double.NaN, double.NaN);
        }

        internal void TranslateToLeftTopCorner()
        {
            if (m_Document == null || double.IsNaN(m_Document.Width) || double.IsNaN(m_Document.Height))
                return;

            if (m_AdornedControlModel == null)
                return;

            var designerView = GetDesignerView();
            if (designerView == null)
                return;

            double dWidth = (double)m_AdornedControlModel.Properties["Width"].ComputedValue;
            double dHeight = (double)m_AdornedControlModel.Properties["Height"].ComputedValue;

            System.Windows.Size szView = DesignerUtil.GetViewArrangeSize(designerView);
            // Zero sizes mean layout has not run yet; arranging now would place the view wrongly.
            if (szView.Width == 0 || szView.Height == 0 || dWidth == 0 || dHeight == 0)
                return;

            if(double.IsNaN(m_Document.InitMenuTopLeft_AtDesignTime.X) || double.IsNaN(m_Document.InitMenuTopLeft_AtDesignTime.Y))
                return;

            designerView.InvalidateArrange();
            designerView.InvalidateVisual();
            // The start point is negated, so a start point of (-210,-125) arranges the view at
            // (210,125).
            designerView.Arrange(new Rect(new System.Windows.Point(-m_Document.InitMenuTopLeft_AtDesignTime.X, -m_Document.InitMenuTopLeft_AtDesignTime.Y), szView));
        }

        protected override void Deactivate()
        {
            Adorners.Clear();

            base.Deactivate();

            object currentItem = DesignerUtility.GetSelectedItem(m_Document);

            // When the selection falls back to nothing or to the document itself, the content
            // element is selected instead.
            if (m_AdornedControlModel != null && (currentItem == null || currentItem is FlexDocument))
            {
                ModelItemCollection children =
                    m_AdornedControlModel.Properties["Children"].Collection;

                DesignerView designerView = GetDesignerView();

                ModelItem contentModelItem = DesignerUtility.GetModelItem(m_Document.Content, children);

                if (contentModelItem != null)
                {
                    DesignerUtility.SelectItem(designerView, contentModelItem);
                }                
            }
        }

        internal DesignerView GetDesignerView()
        {
            if (m_AdornedControlModel == null || m_AdornedControlModel.Root == null || m_AdornedControlModel.Root.GetCurrentValue() == null)
                return null;

            return DesignerView.GetDesignerView(m_AdornedControlModel.Root.GetCurrentValue() as DependencyObject);
        }

        protected void DesignView_LayoutUpdated(object sender, EventArgs e)
        {
            DesignerView designerView = GetDesignerView();

            if (m_Document != null && designerView != null &&
                (PresentationSource.FromVisual(m_Document) != null) && (PresentationSource.FromVisual(designerView) != null))
            {
                // PointFromScreen throws when the visual has no PresentationSource, which is why
                // both sources are checked above.
                var ptOfTopLeft = m_Document.PointFromScreen(new System.Windows.Point(0, 0));
                var ptOfMainPaneTopLeft = designerView.PointFromScreen(new System.Windows.Point(0, 0));

                // A zero result means the document's origin coincides with the screen origin; this
                // pass is skipped.
                if (ptOfTopLeft.X == 0 && ptOfTopLeft.Y == 0)
                    return;

                // When the document and the pane share an origin, there is no offset to apply.
                if (ptOfMainPaneTopLeft.X == ptOfTopLeft.X && ptOfMainPaneTopLeft.Y == ptOfTopLeft.Y)
                    return;

                if (double.IsNaN(m_Document.InitMenuTopLeft_AtDesignTime.X) ||
                    double.IsNaN(m_Document.InitMenuTopLeft_AtDesignTime.Y))
                {//Initial

                    // The document point is in document units, and multiplying by the zoom turns
                    // it into view units. For example, at zoom 1 with the pane at (-300,-200) and
                    // the document at (-150,-100), the start point is (-300+150-60, -200+100-25) =
                    // (-210,-125), and the view is then arranged at (210,125).
                    ptOfTopLeft.X = ptOfTopLeft.X * designerView.ZoomLevel;
                    ptOfTopLeft.Y = ptOfTopLeft.Y * designerView.ZoomLevel;

                    m_Document.InitMenuTopLeft_AtDesignTime = new Point(
                        ptOfMainPaneTopLeft.X - ptOfTopLeft.X - m_dOffsetX,
                        ptOfMainPaneTopLeft.Y - ptOfTopLeft.Y - m_dOffsetY);

                }

                TranslateToLeftTopCorner();
            }
        }

        protected void UpdateWidthAndHeight()
        {
            if (m_AdornedControlModel == null)
                return;

            System.Windows.Size size = DesignerUtility.GetDesignSize(m_AdornedControlModel);
            
            // An empty or NaN design size falls back to the default design-time document size.
            if (!size.IsEmpty && !double.IsNaN(size.Width) && !double.IsNaN(size.Height))
            {                        
                m_Document.Width = size.Width;
                m_Document.Height = size.Height;
            }
            else
            {
                m_Document.InvalidateMeasure();

                m_Document.Width = SystemManager.FlexParameters.DefaultDocumentSizeDuringDesignTime.Width; 
                m_Document.Height = SystemManager.FlexParameters.DefaultDocumentSizeDuringDesignTime.Height;
            }

            // Find checks that the model has a Children property before the indexer is used; the
            // content is then sized to the document's client area.
            if (m_Document.Content != null && m_Document.Content is FrameworkElement &&
                m_AdornedControlModel.Properties.Find("Children") != null)
            {
                ModelItemCollection children =
                    m_AdornedControlModel.Properties["Children"].Collection;

                if (children != null)
                {
                    ModelItem grid = DesignerUtil.GetModelItem(m_Document.Content, children);

                    DesignerUtility.SetWidthAndHeight(grid,
                        m_Document.ClientSize.Width, m_Document.ClientSize.Height);
                }
            }
        }

    }   
}
