/*
 * Provides a transparent Grid base for tool items that place themselves by setting Width and
 * Height and then calling Arrange, either in parent coordinates (SetBounds) or in MDI frame
 * coordinates (SetBoundsAtMDIFrameCoord). In design mode, when the parent is not a TallaTor class
 * type, Bounds returns the rectangle cached by Arrange, and the width and height callbacks keep it
 * current. Static property callbacks forward IsEnabled, Width, Height and ID changes to virtual
 * instance hooks for subclasses. Hit testing checks a mouse point in MDI frame coordinates against
 * BoundsAtMDIFrame, and setting Hit to a new value redraws the item through Refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Microsoft.Windows.Design;

namespace TallaTor
{
	[DesignTimeVisible(true)]
	[ToolboxItem(true)]
	[ToolboxBrowsable(true)]
	public class FlexBaseToolItem : System.Windows.Controls.Grid
	{
		static FlexBaseToolItem()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexBaseToolItem), new FrameworkPropertyMetadata(typeof(FlexBaseToolItem)));
			System.Windows.UIElement.IsEnabledProperty.OverrideMetadata(typeof(FlexBaseToolItem), new FrameworkPropertyMetadata(new PropertyChangedCallback(IsEnabledChangedEvent)));
			System.Windows.FrameworkElement.WidthProperty.OverrideMetadata(typeof(FlexBaseToolItem), new FrameworkPropertyMetadata(new PropertyChangedCallback(WidthChangedEvent)));
			System.Windows.FrameworkElement.HeightProperty.OverrideMetadata(typeof(FlexBaseToolItem), new FrameworkPropertyMetadata(new PropertyChangedCallback(HeightChangedEvent)));

			// ID defaults to -1, and each change is passed to the virtual IdentityChangedEvent
			// hook.
			IdentityProperty = DependencyProperty.Register
			(
				"ID",
				typeof(long),
				typeof(FlexBaseToolItem),
				new PropertyMetadata((long)(-1), new PropertyChangedCallback(IdentityChangedEvent))
			);
		}

		public FlexBaseToolItem()
		{
			Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool DesignMode
		{
			// True when the WPF designer reports design mode or when the flag has been set
			// explicitly.
			get { return DesignerProperties.GetIsInDesignMode(this) || m_bDesignMode; }
			set { m_bDesignMode = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Browsable(true)]
		[Category("Identity")]
		[Bindable(true)]
		public virtual long ID
		{
			get
			{
				return (long)this.GetValue(IdentityProperty);
			}
			set
			{
				SetValue(IdentityProperty, value);
			}
		}

		/// <summary>
		/// This hides UIElement.Arrange rather than overriding it, so only calls made through a
		/// FlexBaseToolItem reference update m_rectBounds.
		/// </summary>
		public void Arrange(Rect finalRect)
		{
			// The last arranged rectangle is kept because Bounds returns it in design mode when
			// the parent is not a TallaTor class type.
			m_rectBounds = finalRect;

			base.Arrange(finalRect);
		}

		public virtual Rect Bounds
		{
			get
			{
				if (DesignMode && TallaTorUtil.IsTallaTorClassType(this.Parent) == false)
					return m_rectBounds;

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

		[Browsable(false)]
		internal virtual bool Hit
		{
			get
			{
				return m_bHit;
			}
			set
			{
				// Setting the same value does nothing, which avoids a needless Refresh.
				if (m_bHit == value)
					return;

				m_bHit = value;

				Refresh();
			}
		}

		public void SetBounds(Rect rectBounds)
		{
			if (rectBounds.IsEmpty)
				return;

			if (Parent == null || Parent is Visual == false)
				return;

			if (rectBounds.IsEmpty == true)
				return;

			if (TallaTorUtil.IsReadyForArrange(this) == false)
				return;

			if (double.IsNaN(rectBounds.Left) || double.IsNaN(rectBounds.Top) || double.IsNaN(rectBounds.Width) || double.IsNaN(rectBounds.Height))
				return;

			// The rectangle is applied again when it matches the current bounds but the initial
			// measure has not passed or the arrange is no longer valid.
			if (Bounds == rectBounds && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
				return;

			// The element's size is fixed to the rectangle before it is arranged there.
			Width = rectBounds.Width;
			Height = rectBounds.Height;

			Arrange(rectBounds);
		}

		internal virtual void SetBoundsAtMDIFrameCoord(Rect rectNewBoundsAtMDIFrameCoord)
		{
			if (rectNewBoundsAtMDIFrameCoord.IsEmpty)
				return;

			if (Parent == null || Parent is Visual == false)
				return;

			if (rectNewBoundsAtMDIFrameCoord.IsEmpty == true)
				return;

			if (TallaTorUtil.IsReadyForArrange(this) == false)
				return;

			if (double.IsNaN(rectNewBoundsAtMDIFrameCoord.Left) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Top) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Width) || double.IsNaN(rectNewBoundsAtMDIFrameCoord.Height))
				return;

			if (BoundsAtMDIFrame == rectNewBoundsAtMDIFrameCoord && TallaTorUtil.GetPassInitialMeasure(this) && IsArrangeValid)
				return;

			// The frame point is turned into a screen point outside design mode, where it is used
			// as is, and is then converted into the parent's local coordinates for Arrange.
			Point pt = rectNewBoundsAtMDIFrameCoord.TopLeft;

			if (DesignMode == false)
				pt = TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, rectNewBoundsAtMDIFrameCoord.TopLeft);

			Visual visual = Parent as Visual;
			Point ptPos = TallaTorUtil.ConvertPointFromScreenCoord(visual, pt);

			Width = rectNewBoundsAtMDIFrameCoord.Width;
			Height = rectNewBoundsAtMDIFrameCoord.Height;

			Arrange(new Rect(ptPos, rectNewBoundsAtMDIFrameCoord.Size));
		}

		public virtual void Refresh()
		{
			// Nothing is redrawn while the MDI parent is closing, or while the parent element has
			// no parent of its own.
			if (DesignMode == false && TallaTorDockingManager.MDIParent.MDIClosing == true)
				return;

			if (Parent is FrameworkElement)
			{
				FrameworkElement element = Parent as FrameworkElement;

				if (element.Parent == null)
					return;
			}

			Rect rc = Bounds;

			if (rc.IsEmpty)
				return;


			// Remember whether the size was automatic (NaN) so it can be restored after the forced
			// arrange. For example, with Width NaN and Bounds 80 wide, Width becomes 80 for
			// Arrange and then goes back to NaN.
			bool bNaNWidth = double.IsNaN(Width);
			bool bNaNHeight = double.IsNaN(Height);

			InvalidateMeasure();
			InvalidateVisual();
			Width = rc.Width;
			Height = rc.Height;

			Arrange(rc);

			if (bNaNWidth == true)
				Width = double.NaN;
			if (bNaNHeight == true)
				Height = double.NaN;
		}

		private static void WidthChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if ((sender is FlexBaseToolItem) == false)
				return;

			FlexBaseToolItem item = sender as FlexBaseToolItem;

			item.WidthChangedEvent();
		}

		protected virtual void WidthChangedEvent()
		{
			// This runs only in design mode, with a cached rectangle and a real width. A cached
			// rect of 0,0,50,20 followed by Width = 80 becomes 0,0,80,20, so Bounds follows
			// resizes made in the designer.
			if (DesignMode == false || m_rectBounds.IsEmpty == true || double.IsNaN(this.Width))
				return;

			m_rectBounds.Width = this.Width;
		}


		private static void HeightChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if ((sender is FlexBaseToolItem) == false)
				return;

			FlexBaseToolItem item = sender as FlexBaseToolItem;

			item.HeightChangedEvent();
		}

		protected virtual void HeightChangedEvent()
		{
			if (DesignMode == false || m_rectBounds.IsEmpty == true || double.IsNaN(this.Height))
				return;

			m_rectBounds.Height = this.Height;
		}

		public virtual bool HitTest(Point ptMousePosAtMDIFrame)
		{
			// An item that is not attached never reports a hit.
			if (Parent == null)
				return false;

			Rect rcBounds = BoundsAtMDIFrame;

			if (rcBounds.IsEmpty)
				return false;

			return rcBounds.Contains(ptMousePosAtMDIFrame);
		}

		internal virtual bool HitTest()
		{
			// Bounds are validated first, then the current mouse position is read in MDI frame
			// coordinates.
			if (TallaTorUtil.IsBoundsValid(this) == false)
				return false;

			Point ptMousePosAtMDIFrame = TallaTorUtil.GetMousePosAtMDIFrame();

			return HitTest(ptMousePosAtMDIFrame);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool CreatedByTallaTorSuite
		{
			get { return m_bCreatedByTallaTorSuite; }
			set { m_bCreatedByTallaTorSuite = value; }
		}

		private static void IdentityChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if ((sender is FlexBaseToolItem) == false)
				return;

			FlexBaseToolItem item = sender as FlexBaseToolItem;

			item.IdentityChangedEvent(e);
		}

		protected virtual void IdentityChangedEvent(DependencyPropertyChangedEventArgs e)
		{
		}

		private static void IsEnabledChangedEvent(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			if ((sender is FlexBaseToolItem) == false)
				return;

			FlexBaseToolItem item = sender as FlexBaseToolItem;

			item.IsEnabledChangedEvent();
		}

		protected virtual void IsEnabledChangedEvent()
		{
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Saved customization settings are applied only at run time, after base
			// initialization.
			if (DesignMode == false)
				TorsaVoToolItemManager.LoadToolItemCustomizationSettings(this);
		}

		[Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		internal bool IsPreview
		{
			get { return m_bIsPreview; }
			set { m_bIsPreview = value; }
		}

		internal bool IsMyself(FrameworkElement element)
		{
			if ((element is FlexBaseToolItem) == false)
				return false;

			FlexBaseToolItem item = element as FlexBaseToolItem;
			// Items match by ID alone, so two different items that both keep the default ID of -1
			// count as the same.
			return item.ID == ID;
		}

		[Localizability(LocalizationCategory.NeverLocalize)]
		public virtual object Tag
		{
			get
			{
				return base.Tag;
			}
			set { base.Tag = value; }
		}
		protected static readonly DependencyProperty IdentityProperty;
		protected bool m_bDesignMode = false;

		/// <summary>
		/// The cached rectangle starts out Empty, and while it is Empty the width and height
		/// callbacks leave it unchanged.
		/// </summary>
		protected System.Windows.Rect m_rectBounds = System.Windows.Rect.Empty;
		protected bool m_bHit = false;
		private bool m_bIsPreview = false;
		private bool m_bCreatedByTallaTorSuite = false;
	}
}
