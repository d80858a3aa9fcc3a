// Stand-in for the Visual Studio WPF designer host API (Microsoft.Windows.Design.Interaction),
// written from this project's calls only. The designer view and the view items are supplied by the
// host; the adorner panel and its placements are plain working classes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design.Features;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>
    /// A feature provider that shows adorners over a control in the designer.
    /// </summary>
    public abstract class AdornerProvider : FeatureProvider
    {
        private readonly Collection<UIElement> m_Adorners = new Collection<UIElement>();

        private EditingContext m_Context;

        /// <summary>
        /// The adorners this provider shows while it is active.
        /// </summary>
        public Collection<UIElement> Adorners
        {
            get { return m_Adorners; }
        }

        /// <summary>
        /// The editing context that activated this provider, or null while it is inactive.
        /// </summary>
        public EditingContext Context
        {
            get { return m_Context; }
        }

        protected virtual void Activate(ModelItem item)
        {
        }

        protected virtual void Deactivate()
        {
        }

        /// <summary>
        /// The host's entry point: activates the provider for <paramref name="item"/>.
        /// </summary>
        internal void InvokeActivate(EditingContext context, ModelItem item)
        {
            m_Context = context;
            Activate(item);
        }

        /// <summary>
        /// The host's entry point: deactivates the provider.
        /// </summary>
        internal void InvokeDeactivate()
        {
            Deactivate();
            m_Context = null;
        }
    }

    /// <summary>
    /// An adorner provider that is active while its control is the primary selection.
    /// </summary>
    public abstract class PrimarySelectionAdornerProvider : AdornerProvider
    {
    }

    /// <summary>
    /// How an adorner follows the zoom of the designer view.
    /// </summary>
    public enum AdornerStretch
    {
        /// <summary>The adorner keeps its size when the view is zoomed.</summary>
        None,
        /// <summary>The adorner is scaled with the view.</summary>
        Stretch
    }

    /// <summary>
    /// The side or size of an adorner that an AdornerPlacement sets.
    /// </summary>
    public enum AdornerPlacementDimension
    {
        Left,
        Top,
        Width,
        Height
    }

    /// <summary>
    /// One term of an adorner's placement: factor times a reference length, plus offset. Left and
    /// Top refer to the content's width and height, Width and Height to the adorner's desired size.
    /// </summary>
    public sealed class AdornerPlacement
    {
        private readonly AdornerPlacementDimension m_Dimension;
        private readonly double m_dFactor;
        private readonly double m_dOffset;

        public AdornerPlacement(AdornerPlacementDimension dimension, double factor, double offset)
        {
            m_Dimension = dimension;
            m_dFactor = factor;
            m_dOffset = offset;
        }

        public AdornerPlacementDimension Dimension
        {
            get { return m_Dimension; }
        }

        public double Factor
        {
            get { return m_dFactor; }
        }

        public double Offset
        {
            get { return m_dOffset; }
        }
    }

    /// <summary>
    /// The placement terms of one adorner; terms of the same dimension add up.
    /// </summary>
    public class AdornerPlacementCollection : Collection<AdornerPlacement>
    {
        public void PositionRelativeToContentWidth(double factor, double offset)
        {
            Add(new AdornerPlacement(AdornerPlacementDimension.Left, factor, offset));
        }

        public void PositionRelativeToContentHeight(double factor, double offset)
        {
            Add(new AdornerPlacement(AdornerPlacementDimension.Top, factor, offset));
        }

        public void SizeRelativeToAdornerDesiredWidth(double factor, double offset)
        {
            Add(new AdornerPlacement(AdornerPlacementDimension.Width, factor, offset));
        }

        public void SizeRelativeToAdornerDesiredHeight(double factor, double offset)
        {
            Add(new AdornerPlacement(AdornerPlacementDimension.Height, factor, offset));
        }
    }

    /// <summary>
    /// A panel laid over the adorned content; each child is placed by its Placements.
    /// </summary>
    public class AdornerPanel : Panel
    {
        public static readonly DependencyProperty PlacementsProperty = DependencyProperty.RegisterAttached(
            "Placements", typeof(AdornerPlacementCollection), typeof(AdornerPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty HorizontalStretchProperty = DependencyProperty.RegisterAttached(
            "HorizontalStretch", typeof(AdornerStretch), typeof(AdornerPanel),
            new FrameworkPropertyMetadata(AdornerStretch.None));

        public static readonly DependencyProperty VerticalStretchProperty = DependencyProperty.RegisterAttached(
            "VerticalStretch", typeof(AdornerStretch), typeof(AdornerPanel),
            new FrameworkPropertyMetadata(AdornerStretch.None));

        public static AdornerPlacementCollection GetPlacements(UIElement adorner)
        {
            return (AdornerPlacementCollection)adorner.GetValue(PlacementsProperty);
        }

        public static void SetPlacements(UIElement adorner, AdornerPlacementCollection value)
        {
            adorner.SetValue(PlacementsProperty, value);
        }

        public static AdornerStretch GetHorizontalStretch(UIElement adorner)
        {
            return (AdornerStretch)adorner.GetValue(HorizontalStretchProperty);
        }

        public static void SetHorizontalStretch(UIElement adorner, AdornerStretch value)
        {
            adorner.SetValue(HorizontalStretchProperty, value);
        }

        public static AdornerStretch GetVerticalStretch(UIElement adorner)
        {
            return (AdornerStretch)adorner.GetValue(VerticalStretchProperty);
        }

        public static void SetVerticalStretch(UIElement adorner, AdornerStretch value)
        {
            adorner.SetValue(VerticalStretchProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        /// <summary>
        /// The panel has the size of the adorned content; a child without placements covers it all.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                AdornerPlacementCollection placements = GetPlacements(child);
                if (placements == null || placements.Count == 0)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                double dLeft = 0.0, dTop = 0.0, dWidth = 0.0, dHeight = 0.0;
                bool bWidth = false, bHeight = false;
                foreach (AdornerPlacement placement in placements)
                {
                    switch (placement.Dimension)
                    {
                        case AdornerPlacementDimension.Left:
                            dLeft += placement.Factor * finalSize.Width + placement.Offset;
                            break;
                        case AdornerPlacementDimension.Top:
                            dTop += placement.Factor * finalSize.Height + placement.Offset;
                            break;
                        case AdornerPlacementDimension.Width:
                            dWidth += placement.Factor * child.DesiredSize.Width + placement.Offset;
                            bWidth = true;
                            break;
                        case AdornerPlacementDimension.Height:
                            dHeight += placement.Factor * child.DesiredSize.Height + placement.Offset;
                            bHeight = true;
                            break;
                    }
                }
                if (!bWidth)
                    dWidth = child.DesiredSize.Width;
                if (!bHeight)
                    dHeight = child.DesiredSize.Height;
                child.Arrange(new Rect(dLeft, dTop, Math.Max(0.0, dWidth), Math.Max(0.0, dHeight)));
            }
            return finalSize;
        }
    }

    /// <summary>
    /// The host's view of the edited document. Every element inside it finds it through
    /// GetDesignerView.
    /// </summary>
    public class DesignerView : Decorator
    {
        private static readonly DependencyProperty DesignerViewProperty = DependencyProperty.RegisterAttached(
            "DesignerView", typeof(DesignerView), typeof(DesignerView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private readonly Collection<UIElement> m_Adorners = new Collection<UIElement>();

        private EditingContext m_Context;

        private double m_dZoomLevel = 1.0;

        public DesignerView()
        {
            SetValue(DesignerViewProperty, this);
        }

        /// <summary>
        /// Raised when ZoomLevel changes.
        /// </summary>
        public event EventHandler ZoomLevelChanged;

        /// <summary>
        /// Gets the designer view that <paramref name="element"/> is shown in, or null.
        /// </summary>
        public static DesignerView GetDesignerView(DependencyObject element)
        {
            if (element == null)
                return null;
            return (DesignerView)element.GetValue(DesignerViewProperty);
        }

        public EditingContext Context
        {
            get { return m_Context; }
            set { m_Context = value; }
        }

        public double ZoomLevel
        {
            get { return m_dZoomLevel; }
            set
            {
                if (m_dZoomLevel == value)
                    return;
                m_dZoomLevel = value;
                EventHandler handler = ZoomLevelChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The adorners currently shown over the view.
        /// </summary>
        public ICollection<UIElement> Adorners
        {
            get { return m_Adorners; }
        }
    }

    /// <summary>
    /// The selected model items; the first one is the primary selection.
    /// </summary>
    public class Selection : ContextItem
    {
        private readonly ModelItem[] m_SelectedObjects;

        public Selection(params ModelItem[] selectedObjects)
        {
            if (selectedObjects == null)
                throw new ArgumentNullException("selectedObjects");
            m_SelectedObjects = (ModelItem[])selectedObjects.Clone();
        }

        public ModelItem PrimarySelection
        {
            get { return m_SelectedObjects.Length > 0 ? m_SelectedObjects[0] : null; }
        }
    }

    /// <summary>
    /// The view-side counterpart of a model item, supplied by the host.
    /// </summary>
    public abstract class ViewItem
    {
    }
}
