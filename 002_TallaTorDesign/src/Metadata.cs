/*
 * Builds the design-time attribute table for the TallaTor controls. It loads the themes, then
 * registers one deferred callback per control type, and each callback attaches a FeatureAttribute
 * naming the adorner provider for that type. The designer reads AttributeTable, whose getter makes
 * a new AttributeTableBuilder, lets InitializeAttributes fill it and returns the finished table.
 * Nothing is cached, so every read of the property loads the themes again and rebuilds the whole
 * table. All callbacks follow one pattern and differ only in the type they serve and the provider
 * they name.
 */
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
	internal class Metadata : IProvideAttributeTable
	{
		/// <summary>
		/// Fills the builder with twenty-eight type-to-callback entries. AddCallback does not run a
		/// callback here; the table invokes it when metadata for that type is first requested, so
		/// the provider types are only touched then.
		/// </summary>
		private void InitializeAttributes(AttributeTableBuilder builder)
		{
			// Theme setup runs before any registration, in this order: load all themes, make the
			// default theme current, then load the design-time theme. Because it sits here, it
			// repeats on every read of AttributeTable.
			ResourcesManager.LoadThemes();
			ResourcesManager.CurrentTheme = ResourcesManager.DefaultTheme;
			ResourcesManager.LoadDesignTimeTheme();
			// Each control type appears once in this list and its callback adds one
			// FeatureAttribute, so each type gets a single adorner provider from this table.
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
			// The toolbar slider, text box and combo box use callbacks named without the ToolBar
			// part, and those callbacks name FlexSliderAdornerProvider, FlexTextBoxAdornerProvider
			// and FlexComboBoxAdornerProvider.
			builder.AddCallback(typeof(FlexToolBarSlider), new AttributeCallback(this.AddFlexSliderAttributes));
			builder.AddCallback(typeof(FlexToolBarTextBox), new AttributeCallback(this.AddFlexTextBoxAttributes));
			builder.AddCallback(typeof(FlexToolBarComboBox), new AttributeCallback(this.AddFlexComboBoxAttributes));
			// Likewise the drop-down and split buttons map to FlexDropDownButtonAdornerProvider
			// and FlexSplitButtonAdornerProvider.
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

		/// <summary>
		/// Makes the designer use FlexListBoxAdornerProvider for FlexListBox; every callback below
		/// repeats this one-attribute pattern with its own pair.
		/// </summary>
		private void AddFlexListBoxAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexListBoxAdornerProvider))
			});
		}

		private void AddFlexPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexPanelAdornerProvider))
			});
		}

		private void AddFlexDocumentAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexDocumentAdornerProvider))
			});
		}

		/// <summary>
		/// This callback and the next two serve TaskButton, TaskGroupHeader and TaskGroup, each
		/// naming the provider with the matching name.
		/// </summary>
		private void AddTaskButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskButtonAdornerProvider))
			});
		}

		private void AddTaskGroupHeaderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskGroupHeaderAdornerProvider))
			});
		}

		private void AddTaskGroupAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(TaskGroupAdornerProvider))
			});
		}

		/// <summary>
		/// The next four callbacks cover the SurfaceSlider family: tasks panel, footer, header and
		/// the slider itself, which gets SurfaceSliderAdornerProvider.
		/// </summary>
		private void AddSurfaceSliderTasksPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderTasksPanelAdornerProvider))
			});
		}

		private void AddSurfaceSliderFooterAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderFooterAdornerProvider))
			});
		}

		private void AddSurfaceSliderHeaderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderHeaderAdornerProvider))
			});
		}

		private void AddSurfaceSliderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(SurfaceSliderAdornerProvider))
			});
		}

		private void AddFlexMenuItemAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexMenuItemAdornerProvider))
			});
		}

		private void AddFlexSeparatorAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSeparatorAdornerProvider))
			});
		}

		private void AddContextMenuDropDownAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(ContextMenuDropDownAdornerProvider))
			});
		}

		private void AddFlexMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexMenuAdornerProvider))
			});
		}

		private void AddFlexToolBarAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexToolBarAdornerProvider))
			});
		}

		private void AddFlexSubMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSubMenuAdornerProvider))
			});
		}

		/// <summary>
		/// The ribbon callbacks (menu, menu tab, panel, category, strip) each pair a ribbon type
		/// with its same-named provider.
		/// </summary>
		private void AddFlexRibbonMenuAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonMenuAdornerProvider))
			});
		}

		private void AddFlexRibbonMenuTabAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonMenuTabAdornerProvider))
			});
		}

		private void AddFlexRibbonPanelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonPanelAdornerProvider))
			});
		}

		private void AddFlexRibbonCategoryAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonCategoryAdornerProvider))
			});
		}

		private void AddFlexRibbonStripAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexRibbonStripAdornerProvider))
			});
		}

		private void AddFlexToolBarButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexToolBarButtonAdornerProvider))
			});
		}

		/// <summary>
		/// Serves FlexToolBarSlider, as bound in InitializeAttributes, not a type named FlexSlider.
		/// </summary>
		private void AddFlexSliderAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSliderAdornerProvider))
			});
		}

		private void AddFlexTextBoxAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexTextBoxAdornerProvider))
			});
		}

		private void AddFlexComboBoxAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexComboBoxAdornerProvider))
			});
		}

		/// <summary>
		/// Serves FlexToolBarDropDownButton; the provider it names drops the ToolBar part.
		/// </summary>
		private void AddFlexToolBarDropDownButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexDropDownButtonAdornerProvider))
			});
		}

		private void AddFlexToolBarSplitButtonAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexSplitButtonAdornerProvider))
			});
		}

		private void AddFlexLabelAttributes(AttributeCallbackBuilder builder)
		{
			builder.AddCustomAttributes(new Attribute[]
			{
				new FeatureAttribute(typeof(FlexLabelAdornerProvider))
			});
		}

		public AttributeTable AttributeTable
		{
			get
			{
				// A fresh builder on each read means separate tables per read; CreateTable runs
				// only after every callback has been registered.
				AttributeTableBuilder builder = new AttributeTableBuilder();
				this.InitializeAttributes(builder);
				return builder.CreateTable();
			}
		}
	}
}
