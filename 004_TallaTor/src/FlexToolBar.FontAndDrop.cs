using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Windows.Design;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;

namespace TallaTor
{
    /// <summary>
    /// A <see cref="ToolBar"/>-like control for Border
    /// </summary>
    public partial class FlexToolBar : Panel
    {

        #region Common Methods

        /// <summary>
        /// Get int index (0 based) of item for drag drop operation.
        /// </summary>
        /// <param name="hitItem">The item that mouse hit</param>
        /// <param name="ptMousePosAtMDIFrame">The position of the mouse relative to MDIFrame</param>
        /// <returns></returns>
        private int GetInsertIndex(UIElement hitItem, Point ptMousePosAtMDIFrame)
        {
            // Returns -1 when nothing was hit, when the hit element is not one of this panel's
            // Items, or when its bounds at the MDI frame come back empty. Callers must treat -1 as
            // "no insert position".
            if (hitItem == null)
                return -1;

            // Convert the point of MDIFrame to absolute position and then convert to the point inside hitItem.
            Point ptMousePosAtHitWindow = TallaTorUtil.ConvertPointFromScreenCoord(
                hitItem,
                TallaTorUtil.ConvertPointToScreenCoord(TallaTorDockingManager.MDIParent.MDIFrame, ptMousePosAtMDIFrame));

            // Starts at the hit item's own index, so a drop on its first half inserts before it
            // and a drop on its second half inserts after it.
            int nInsertIndex = Items.IndexOf(hitItem);
            if (nInsertIndex == -1)
                return -1;

            // Get hitItem location info.
            Rect rcHitItemAtFrame = TallaTorUtil.GetBoundsAtMDIFrame((FrameworkElement)hitItem, DesignMode);
            // An empty rect has no usable size, so the half-size comparison below would be
            // meaningless.
            if (rcHitItemAtFrame.IsEmpty == true)
                return -1;

            // Determine the index of the item is xxx item's first or back item.
            switch (FlexDock)
            {
                case FLEX_DOCKING_ALIGN.LEFT:
                case FLEX_DOCKING_ALIGN.RIGHT:
                    // Left and right docking stacks items vertically, so only the Y offset inside
                    // the hit item decides the side. With a height of 24, Y = 13 is past 12 and
                    // gives index + 1, while Y = 12 keeps the index.
                    if (ptMousePosAtHitWindow.Y > rcHitItemAtFrame.Height / 2)
                        nInsertIndex = nInsertIndex + 1;
                    break;

                // Top, bottom and any other value lay items out horizontally and compare X. With a
                // width of 40, X = 25 is past 20, so the drop lands after the hit item.
                case FLEX_DOCKING_ALIGN.TOP:
                case FLEX_DOCKING_ALIGN.BOTTOM:
                default:
                    if (ptMousePosAtHitWindow.X > rcHitItemAtFrame.Width / 2)
                        nInsertIndex = nInsertIndex + 1;
                    break;
            }

            return nInsertIndex;
        }

        /// <summary>
        /// To determine whether the item can be dropped into this panel.
        /// </summary>
        /// <param name="item">Target item</param>
        /// <returns>Whether the item can be dropped</returns>
        private bool CanItemBeDropped(FlexBaseToolItem item)
        {
            // Only the listed tool item types are accepted. Any other FlexBaseToolItem subclass is
            // refused.
            if (item == null)
                return false;

            //Allow these items being dropped into panel.
            if (item is FlexToolBarButton ||
                item is FlexToolBarComboBox ||
                item is FlexToolBarSlider ||
                item is FlexToolBarTextBox ||
                item is FlexLabel ||
                item is FlexToolBarDropDownButton ||
                item is FlexToolBarSplitButton ||
                item is FlexMenuItem)
                return true;

            return false;
        }

        /// <summary>
        /// To determine whether the item can be dropped into this panel when ToolContainerCustomizationDialog is displayed.
        /// </summary>
        /// <param name="item">Target item</param>
        /// <returns>Whether the item can be dropped</returns>
        private bool CanItemBeDropped_FromSubContainerListBox(object obj)
        {
            if (obj == null)
                return false;

            // The list box hands over boxed TOOLCONTAINER_TYPEID values. Any other object,
            // including a different enum, is refused.
            if (!(obj is TOOLCONTAINER_TYPEID))
                return false;

            //Allow these items being dropped into panel.
            TOOLCONTAINER_TYPEID enType = (TOOLCONTAINER_TYPEID)obj;
            // Only the container-like types that can hold sub items are accepted here. Every other
            // type id falls through to false.
            switch (enType)
            {
                case TOOLCONTAINER_TYPEID.DROPDOWNBUTTON: // FlexToolBarDropDownButton
                case TOOLCONTAINER_TYPEID.SPLITBUTTON:    // FlexToolBarSplitButton
                case TOOLCONTAINER_TYPEID.SUBMENU:       //  FlexMenuItem
                    return true;

                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Caculate the height of caption. Its height is calculated by Text and Font.
        /// </summary>
        /// <returns>The height of caption</returns>
        private double CaculateCaptionHeight()
        {
            // Reads the resolved Font, FontStyle, FontWeight, FontSize and FontBrush properties,
            // so customization and global settings affect the measured height as well as the
            // drawing.
            Typeface typeFace = new Typeface(this.Font, this.FontStyle, this.FontWeight, FontStretches.Normal);

            // We add 2 to ensure the string fit properly into the title bar.
            double nImageHeight    = 18;
            // The caption is never shorter than the 18-unit image height. One text line 15 high
            // gives 15 + 2 = 17, so 18 is used; a line 20 high gives 22.
            double nCaptionHeight = Math.Max(
                                          new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, typeFace, this.FontSize, FontBrush)
                                          {
                                              TextAlignment = TextAlignment.Left,
                                              Trimming      = TextTrimming.WordEllipsis,
                                              MaxLineCount  = 1
                                          }.Height + 2,
                                          nImageHeight);

            return nCaptionHeight;
        }

        #endregion


        #region Font Properties

        /// <summary>
        /// Gets or sets Font Size of caption.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Font")]
        public double FontSize
        {
            get
            {
                // Resolution order is per-toolbar customization, then the global toolbar setting,
                // then the dependency property value. When the TOOLBAR container has ApplyToAll
                // set, the per-toolbar value is skipped even if it exists.
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // Get the Font Size from TorsaVoToolItemManager.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    double? nNewFontSize = tcSetting.FontSize;
                    // A per-toolbar size is used only when present and ApplyToAll is off.
                    // Otherwise it falls through to the global size.
                    if (nNewFontSize != null && bApplyToAll == false)
                        return nNewFontSize.Value;
                }

                // Get globe font size
                double? nGlobalFontSize = TorsaVoToolItemManager.GetGlobalToolBarFontSize(ContainerType.TOOLBAR);
                if (nGlobalFontSize != null)
                    return nGlobalFontSize.Value;

                // Use the default value.
                return (double)this.GetValue(FontSizeProperty);
            }
            // The setter writes only the dependency property, so a stored customization or global
            // size still wins on the next get.
            set { this.SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets Font Weight of caption.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Font")]
        public FontWeight FontWeight
        {
            get
            {
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // Get the Font Weight from TorsaVoToolItemManager.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    // The stored weight is converted by TallaTorUtil.GetFontWeight. A null result
                    // falls through to the global setting, just as a missing value does.
                    FontWeight? enNewFontWeight = TallaTorUtil.GetFontWeight(tcSetting.FontWeight);
                    if (enNewFontWeight != null && bApplyToAll == false)
                        return enNewFontWeight.Value;
                }

                // Get globe font weight
                FontWeight? enGlobalWeight = TorsaVoToolItemManager.GetGlobalToolBarFontWeight(ContainerType.TOOLBAR);
                if (enGlobalWeight != null)
                    return enGlobalWeight.Value;

                // Use the default value.
                return (FontWeight)this.GetValue(FontWeightProperty);
            }
            // As with FontSize, setting the value does not override customization or global
            // settings. It only changes the final fallback.
            set { this.SetValue(FontWeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets Font Color of caption.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Font")]
        public Color FontColor
        {
            get
            {
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // Get the Font Color from TorsaVoToolItemManager.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    // The colour is stored by name and converted here. A name that does not
                    // convert gives null and drops to the global colour.
                    Color? nNewKeyTipColor = TallaTorUtil.GetColorByName(tcSetting.FontColor);
                    if (nNewKeyTipColor != null && bApplyToAll == false)
                        return nNewKeyTipColor.Value;
                }

                // Get globe font Color.
                Color? nGlobalFontColor = TorsaVoToolItemManager.GetGlobalToolBarFontColor(ContainerType.TOOLBAR);
                if (nGlobalFontColor != null)
                    return nGlobalFontColor.Value;

                // Use the default value.
                return (Color)this.GetValue(FontColorProperty);
            }
            set { this.SetValue(FontColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Color of caption, which may be used by exterior assignment.
        /// </summary>
        [Browsable(false)]
        protected Brush FontBrush
        {
            get
            {
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // TorsaVoToolItemManager first
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    // Same precedence as the other font properties. The brush setter below changes
                    // only the last fallback, m_brsFontBrush.
                    Brush brsNewFontBrush = tcSetting.FontBrush;
                    if (brsNewFontBrush != null && bApplyToAll == false)
                        return brsNewFontBrush;
                }

                // Get the globe font brush.
                Brush brsGlobalFontBrush = TorsaVoToolItemManager.GetGlobalToolBarFontBrush(ContainerType.TOOLBAR);
                if (brsGlobalFontBrush != null)
                    return brsGlobalFontBrush;

                // Use the default value from XAML
                return m_brsFontBrush;
            }
            // The assigned brush is returned only when neither the per-toolbar nor the global
            // brush is set.
            set { m_brsFontBrush = value; }
        }

        /// <summary>
        /// Gets or sets Font Style of caption.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Font")]
        public FontStyle FontStyle
        {
            get
            {
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // Get the Font Style from TorsaVoToolItemManager.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    // A style that does not convert gives null and falls back to the global style.
                    FontStyle? enNewFontStyle = TallaTorUtil.GetFontStyle(tcSetting.FontStyle);
                    if (enNewFontStyle != null && bApplyToAll == false)
                        return enNewFontStyle.Value;
                }

                // Get globe font Style.
                FontStyle? enGlobalFontStyle = TorsaVoToolItemManager.GetGlobalToolBarFontStyle(ContainerType.TOOLBAR);
                if (enGlobalFontStyle != null)
                    return enGlobalFontStyle.Value;

                // Use the default value.
                return (FontStyle)this.GetValue(FontStyleProperty);
            }
            set { this.SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets font name of caption.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Bindable(true)]
        [Category("Font")]
        public FontFamily Font
        {
            get
            {
                ToolItemContainersSettings toolContainerSetting = null;
                bool bApplyToAll = false;

                if (TorsaVoToolItemManager.GetToolItemContainerSettingByID(ContainerType.TOOLBAR, ref toolContainerSetting))
                    bApplyToAll = toolContainerSetting.ApplyToAll;

                // Get the FontFamily from TorsaVoToolItemManager.
                ToolContainerCustomizationSettings.ToolBarCustomizationSettings tcSetting = null;
                if (TorsaVoToolItemManager.GetToolBarCustomizationSettingByID(ID, ref tcSetting))
                {
                    // A font name that TallaTorUtil.GetFont cannot resolve gives null and falls
                    // back to the global font.
                    FontFamily fontNewFont = TallaTorUtil.GetFont(tcSetting.Font);
                    if (fontNewFont != null && bApplyToAll == false)
                        return fontNewFont;
                }

                // Get globe font.
                FontFamily fontGlobalFont = TorsaVoToolItemManager.GetGlobalToolBarFont(ContainerType.TOOLBAR);
                if (fontGlobalFont != null)
                    return fontGlobalFont;

                // Use the default value.
                FontFamily fontDefault = (FontFamily)this.GetValue(FontProperty);
                return fontDefault;
            }
            set { this.SetValue(FontProperty, value); }
        }

        #endregion


        /// <summary>
        /// Gets or sets whether a FlexToolBar instance is inside center which is displaying in customize dialog.
        /// </summary>
        internal bool InsideContainerPreviewer 
        {
            get
            {
                return m_bInsideContainerPreviewer;
            }
            set
            {
                // The flag is stored even when the close button does not exist yet. In that case
                // the button's enabled state is not changed here.
                m_bInsideContainerPreviewer = value;

                // Disable close button in FlexToolBar instance in center which is displaying in customize dialog.
                if (m_CloseButton != null)
                    m_CloseButton.IsEnabled = !m_bInsideContainerPreviewer;
            }
        }

        /// <summary>
        /// Gets or sets whether the toolbar is during ShowToolBar() execution
        /// </summary>
        internal bool DuringShowToolBar 
        {
            get
            {
                return m_bDuringShowToolBar;
            }
            set
            {
                // Only records the flag. Code elsewhere reads it to tell whether ShowToolBar is in
                // progress.
                m_bDuringShowToolBar = value;
            }
        }

        #region Find Items
        /// <summary>
        /// Get the index of item based on its ID.
        /// </summary>
        /// <param name="nID">The ID of item</param>
        /// <returns></returns>
        protected int FindItemByID(long nID)
        {
            // Scans in order and returns the first match. Returns -1 when no item matches.
            int nCount = Items.Count();
            for (int i = 0; i < nCount; i++)
            {
                UIElement curItem = Items[i];

                //Find separator
                if (nID == -1 && curItem is FlexSeparator)
                    return i;

                //Find FlexToolBarButton.
                if (curItem is FlexToolBarBaseButton)
                {
                    FlexToolBarBaseButton flexToolBarButton    = curItem as FlexToolBarBaseButton;
                    // The ID is compared on the original button returned by the manager, not on
                    // the item placed in this toolbar. A copy is therefore found by its source's
                    // ID.
                    FlexToolBarBaseButton flexToolBarRealButon = TorsaVoToolItemManager.GetOriginalButton(flexToolBarButton);
                    if (flexToolBarRealButon.ID == nID)
                        return i;
                }
            }

            return -1;
        }
        #endregion
    }
}
