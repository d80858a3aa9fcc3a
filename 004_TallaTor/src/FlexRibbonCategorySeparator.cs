/*
 * Draws a dark gray ribbon category separator as a Panel whose width comes from
 * SystemManager.FlexParameters and which hides some inherited properties from the designer's
 * property grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Windows.Design;
using System.ComponentModel;

namespace TallaTor
{
  [ToolboxItem(true), ToolboxBrowsable(true)]
  [DesignTimeVisible(true)]
  public class FlexRibbonCategorySeparator : Panel
  {
    #region Constructors

    public FlexRibbonCategorySeparator()
    {
      this.Width = SystemManager.FlexParameters.RibbonCategorySeparatorWidth;
      Background = new SolidColorBrush(Colors.DarkGray);
    }

    static FlexRibbonCategorySeparator()
    {
      // Pointing DefaultStyleKey at this type lets a theme style keyed by
      // FlexRibbonCategorySeparator apply instead of the Panel default.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (FlexRibbonCategorySeparator), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (FlexRibbonCategorySeparator)));
    }
    #endregion

    #region DesignMode

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    protected internal bool DesignMode => DesignerProperties.GetIsInDesignMode(this);
    #endregion

    #region Hidden Properties

    /// <summary>
    /// Browsable(false) hides these members from the property grid, while reads and writes still
    /// reach the base element.
    /// </summary>
    [Browsable(false)]
    public Geometry Clip
    {
      get { return base.Clip; }
      set
      {
        base.Clip = value;
      }
    }

    [Browsable(false)]
    public bool IsEnabled
    {
      get { return base.IsEnabled; }
      set { base.IsEnabled = value; }
    }

    [Browsable(false)]
    public bool Focusable
    {
      get
      {
        return base.Focusable;
      }
      set
      {
        base.Focusable = value;
      }
    }

    [Browsable(false), Localizability(LocalizationCategory.ToolTip)]
    public object ToolTip
    {
      get
      {
        return null;
      }
      set
      {
        // Any assigned value is discarded and the base tooltip cleared, and the getter always
        // returns null, so no tooltip is ever shown.
        base.ToolTip = (object) null;
      }
    }
    #endregion

  }
}
