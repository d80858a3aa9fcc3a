using System;
using System.IO;
using System.Windows;
using Microsoft.Windows.Design.Metadata;
using TallaTor;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Features;


namespace TallaTor.Design
{
	// Token: 0x02000005 RID: 5
	internal class Metadata : IProvideAttributeTable
	{
		// Token: 0x06000014 RID: 20 RVA: 0x000027A8 File Offset: 0x000009A8
		private void InitializeAttributes(AttributeTableBuilder builder)
		{
			// Themes are loaded and a current theme is chosen before any callback is registered.
			// Reading AttributeTable runs this method again, so theme loading repeats on every
			// read.
			ResourcesManager.LoadThemes();
			ResourcesManager.CurrentTheme = ResourcesManager.DefaultTheme;
			ResourcesManager.LoadDesignTimeTheme();
			// Each callback runs only when the designer asks for metadata of that type, not here.
			// Every control type is mapped to exactly one adorner provider.
			builder.AddCallback(typeof(FlexDocument), new AttributeCallback(this.AddFlexDocumentAttributes));
			builder.AddCallback(typeof(FlexPanel), new AttributeCallback(this.AddFlexPanelAttributes));
			builder.AddCallback(typeof(FlexToolBar), new AttributeCallback(this.AddFlexToolBarAttributes));
			builder.AddCallback(typeof(ContextMenuDropDown), new AttributeCallback(this.AddContextMenuDropDownAttributes));
			builder.AddCallback(typeof(FlexMenuItem), new AttributeCallback(this.AddFlexMenuItemAttributes));
			builder.AddCallback(typeof(FlexSeparator), new AttributeCallback(this.AddFlexSeparatorAttributes));
			builder.AddCallback(typeof(FlexMenu), new AttributeCallback(this.AddFlexMenuAttributes));
			builder.AddCallback(typeof(FlexSubMenu), new AttributeCallback(this.AddFlexSubMenuAttributes));
			builder.AddCallback(typeof(FlexRibbonMenu), new AttributeCallback(this.AddFlexRibbonMenuAttributes));
			builder.AddCallback(typeof(FlexRibbonMenuTab), new AttributeCallback(this.AddFlexRibbonMenuTabAttributes));
			builder.AddCallback(typeof(FlexRibbonPanel), new AttributeCallback(this.AddFlexRibbonPanelAttributes));
			builder.AddCallback(typeof(FlexRibbonCategory), new AttributeCallback(this.AddFlexRibbonCategoryAttributes));
			builder.AddCallback(typeof(FlexRibbonStrip), new AttributeCallback(this.AddFlexRibbonStripAttributes));
			builder.AddCallback(typeof(FlexToolBarButton), new AttributeCallback(this.AddFlexToolBarButtonAttributes));
			// The slider maps to FlexSliderAdornerProvider; the name of the type and the name of
			// the provider differ here.
			builder.AddCallback(typeof(FlexToolBarSlider), new AttributeCallback(this.AddFlexSliderAttributes));
			builder.AddCallback(typeof(FlexToolBarTextBox), new AttributeCallback(this.AddFlexTextBoxAttributes));
			builder.AddCallback(typeof(FlexToolBarComboBox), new AttributeCallback(this.AddFlexComboBoxAttributes));
			// Drop-down and split buttons also use providers whose names drop the ToolBar part.
			builder.AddCallback(typeof(FlexToolBarDropDownButton), new AttributeCallback(this.AddFlexToolBarDropDownButtonAttributes));
			builder.AddCallback(typeof(FlexToolBarSplitButton), new AttributeCallback(this.AddFlexToolBarSplitButtonAttributes));
			builder.AddCallback(typeof(FlexLabel), new AttributeCallback(this.AddFlexLabelAttributes));
			builder.AddCallback(typeof(SurfaceSlider), new AttributeCallback(this.AddSurfaceSliderAttributes));
			builder.AddCallback(typeof(SurfaceSliderHeader), new AttributeCallback(this.AddSurfaceSliderHeaderAttributes));
			builder.AddCallback(typeof(SurfaceSliderFooter), new AttributeCallback(this.AddSurfaceSliderFooterAttributes));
			builder.AddCallback(typeof(SurfaceSliderTasksPanel), new AttributeCallback(this.AddSurfaceSliderTasksPanelAttributes));
			builder.AddCallback(typeof(TaskGroup), new AttributeCallback(this.AddTaskGroupAttributes));
			builder.AddCallback(typeof(TaskGroupHeader), new AttributeCallback(this.AddTaskGroupHeaderAttributes));
			builder.AddCallback(typeof(TaskButton), new AttributeCallback(this.AddTaskButtonAttributes));
			builder.AddCallback(typeof(FlexListBox), new AttributeCallback(this.AddFlexListBoxAttributes));
		}

		// Token: 0x0600001B RID: 27 RVA: 0x00002D91 File Offset: 0x00000F91
		private void AddFlexListBoxAttributes(AttributeCallbackBuilder builder)
		{
			// Every Add...Attributes method follows this pattern: one FeatureAttribute that
			// attaches a single adorner provider type to the control being configured.
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexListBoxAdornerProvider))
			});
		}

		// Token: 0x06000015 RID: 21 RVA: 0x00002929 File Offset: 0x00000B29
		private void AddFlexPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexPanelAdornerProvider))
			});
		}

		// Token: 0x06000016 RID: 22 RVA: 0x00002948 File Offset: 0x00000B48
		private void AddFlexDocumentAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexDocumentAdornerProvider))
			});
		}

		// Token: 0x06000023 RID: 35 RVA: 0x00002DC2 File Offset: 0x00000FC2
		private void AddTaskButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskButtonAdornerProvider))
			});
		}

		// Token: 0x06000022 RID: 34 RVA: 0x00002DA7 File Offset: 0x00000FA7
		private void AddTaskGroupHeaderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskGroupHeaderAdornerProvider))
			});
		}

		// Token: 0x06000021 RID: 33 RVA: 0x00002D8C File Offset: 0x00000F8C
		private void AddTaskGroupAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskGroupAdornerProvider))
			});
		}

		// Token: 0x06000020 RID: 32 RVA: 0x00002D77 File Offset: 0x00000F77
		private void AddSurfaceSliderTasksPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderTasksPanelAdornerProvider))
			});
		}

		// Token: 0x0600001F RID: 31 RVA: 0x00002D5C File Offset: 0x00000F5C
		private void AddSurfaceSliderFooterAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderFooterAdornerProvider))
			});
		}

		// Token: 0x0600001E RID: 30 RVA: 0x00002D41 File Offset: 0x00000F41
		private void AddSurfaceSliderHeaderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderHeaderAdornerProvider))
			});
		}

		// Token: 0x0600001D RID: 29 RVA: 0x00002D26 File Offset: 0x00000F26
		private void AddSurfaceSliderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderAdornerProvider))
			});
		}

		// Token: 0x06000019 RID: 25 RVA: 0x00002A26 File Offset: 0x00000C26
		private void AddFlexMenuItemAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexMenuItemAdornerProvider))
			});
		}

		// Token: 0x0600001A RID: 26 RVA: 0x00002A45 File Offset: 0x00000C45
		private void AddFlexSeparatorAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSeparatorAdornerProvider))
			});
		}

		// Token: 0x06000027 RID: 39 RVA: 0x00002E0D File Offset: 0x0000100D
		private void AddContextMenuDropDownAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(ContextMenuDropDownAdornerProvider))
			});
		}

		// Token: 0x06000018 RID: 24 RVA: 0x00002A07 File Offset: 0x00000C07
		private void AddFlexMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexMenuAdornerProvider))
			});
		}

		// Token: 0x06000028 RID: 40 RVA: 0x00002E28 File Offset: 0x00001028
		private void AddFlexToolBarAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexToolBarAdornerProvider))
			});
		}

		// Token: 0x06000017 RID: 23 RVA: 0x000029E8 File Offset: 0x00000BE8
		private void AddFlexSubMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSubMenuAdornerProvider))
			});
		}

		// Token: 0x06000029 RID: 41 RVA: 0x00002E43 File Offset: 0x00001043
		private void AddFlexRibbonMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonMenuAdornerProvider))
			});
		}

		// Token: 0x0600002A RID: 42 RVA: 0x00002E5E File Offset: 0x0000105E
		private void AddFlexRibbonMenuTabAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonMenuTabAdornerProvider))
			});
		}

		// Token: 0x0600002C RID: 44 RVA: 0x00002E94 File Offset: 0x00001094
		private void AddFlexRibbonPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonPanelAdornerProvider))
			});
		}

		// Token: 0x0600002B RID: 43 RVA: 0x00002E79 File Offset: 0x00001079
		private void AddFlexRibbonCategoryAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonCategoryAdornerProvider))
			});
		}

		// Token: 0x0600002D RID: 45 RVA: 0x00002EAF File Offset: 0x000010AF
		private void AddFlexRibbonStripAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonStripAdornerProvider))
			});
		}

		// Token: 0x0600002E RID: 46 RVA: 0x00002ECA File Offset: 0x000010CA
		private void AddFlexToolBarButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexToolBarButtonAdornerProvider))
			});
		}

		// Token: 0x0600002F RID: 47 RVA: 0x00002EE5 File Offset: 0x000010E5
		private void AddFlexSliderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSliderAdornerProvider))
			});
		}

		// Token: 0x06000030 RID: 48 RVA: 0x00002F00 File Offset: 0x00001100
		private void AddFlexTextBoxAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexTextBoxAdornerProvider))
			});
		}

		// Token: 0x06000031 RID: 49 RVA: 0x00002F1B File Offset: 0x0000111B
		private void AddFlexComboBoxAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexComboBoxAdornerProvider))
			});
		}

		// Token: 0x06000032 RID: 50 RVA: 0x00002F36 File Offset: 0x00001136
		private void AddFlexToolBarDropDownButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexDropDownButtonAdornerProvider))
			});
		}

		// Token: 0x06000033 RID: 51 RVA: 0x00002F51 File Offset: 0x00001151
		private void AddFlexToolBarSplitButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSplitButtonAdornerProvider))
			});
		}

		// Token: 0x06000034 RID: 52 RVA: 0x00002F6C File Offset: 0x0000116C
		private void AddFlexLabelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexLabelAdornerProvider))
			});
		}

		// Token: 0x17000012 RID: 18
		// (get) Token: 0x06000012 RID: 18 RVA: 0x00002634 File Offset: 0x00000834
		public AttributeTable AttributeTable
		{
			get
			{
				// A new builder and table are made on each get, so nothing is cached between
				// reads.
				AttributeTableBuilder builder = new AttributeTableBuilder();
				this.InitializeAttributes(builder);
				return builder.CreateTable();
			}
		}
	}
}
