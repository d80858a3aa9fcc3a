/*
 * Holds the editable state of a composite toolbar command, meaning its ordered child items, the
 * children currently selected, and display settings copied from one child button.
 * UpdateAccordingToFirstChild fills each display property from the saved customization setting for
 * this model's ToolItem when that setting has a value, and otherwise from the first child button.
 * Properties that belong only to combo boxes, text boxes or sliders are set to null when the first
 * child is not of that type. Apply writes the child IDs, in list order, to the composite command
 * settings and to the ToolItem, then calls UpdateToolItemInfo.
 */
using System.Collections.Generic;
using System.Linq;
using TallaTor;

namespace Customization.Models
{
    public class CompositeCommandModel : CommandModel
    {
        /// <summary>
        /// Sets only the display name, so no ToolItem or original button is attached through this
        /// constructor.
        /// </summary>
        public CompositeCommandModel()
        {
            CommandName = "Composite Command";
        }

        /// <summary>
        /// Apply enumerates this collection without a null check once composite settings are found,
        /// so it must be assigned before Apply runs in that case.
        /// </summary>
        FlexCollection<FlexListItem> m_CompositeChildren;
        FlexCollection<FlexListItem> m_SelectedCompositeChildren;

        /// <summary>
        /// The base constructor receives the button first, and the button is then recorded through
        /// SetOriginalButton.
        /// </summary>
        public CompositeCommandModel(FlexToolBarBaseButton button)
            : base(button)
        {
            SetOriginalButton(button);
        }

        /// <summary>
        /// Holds nothing of its own to release and only defers to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Each property prefers the saved value and falls back to the first child. For example, a
        /// saved FontSize of 14 and a child FontSize of 12 give 14, and a saved setting with no
        /// FontSize gives 12. When ToolItem is null, s stays null and every value comes from the
        /// child.
        /// </summary>
        internal void UpdateAccordingToFirstChild(FlexToolBarBaseButton firstButton)
        {
            if (firstButton == null)
                return;

            ToolItemCustomizationSettings s = null;
            if (ToolItem != null)
                CustomizationManager.GetToolItemSettingByID(ToolItem.ID, ref s, false);

            ToolItemCustomizationSettings system_settings = null;
            // This lookup uses the first child's ID, and its result is read only as the second
            // choice for IconFileName.
            TorsaVoToolItemManager.GetToolItemSettingByID(firstButton.ID, ref system_settings);

            if (s != null && s.FontSize != null)
                FontSize = s.FontSize;
            else
                FontSize = firstButton.FontSize;

            if (s != null && s.Font != null)
                Font = TallaTorUtil.GetFont(s.Font);
            else
                Font = firstButton.Font;

            if (s != null && s.FontStyle != null)
                FontStyle = TallaTorUtil.GetFontStyle(s.FontStyle);
            else
                FontStyle = firstButton.FontStyle;

            if (s != null && s.FontWeight != null)
                FontWeight = TallaTorUtil.GetFontWeight(s.FontWeight);
            else
                FontWeight = firstButton.FontWeight;

            if (s != null && s.FontColor != null)
                FontColor = s.FontColor;
            else
                FontColor = TallaTorUtil.GetNameByColor(firstButton.FontColor);

            if (s != null && s.IconSize != null)
                IconSize = s.IconSize;
            else
                IconSize = firstButton.IconSize;

            // Icon has no saved override and always comes from the first child.
            Icon = firstButton.Icon;

            // With neither saved settings nor first-child settings, IconFileName is cleared.
            if (s != null && s.IconFileName != null)
                IconFileName = s.IconFileName;
            else if (system_settings != null)
                IconFileName = system_settings.IconFileName;
            else
                IconFileName = null;

            if (s != null && s.Appearence != null)
                Appearence = s.Appearence;
            else
                Appearence = firstButton.Appearence;

            if (s != null && s.Relation != null)
                Relation = s.Relation;
            else
                Relation = firstButton.Relation;

            // In each type-specific block, the else branch nulls the properties so the model holds
            // no combo box, text box or slider values for a child that lacks them.
            if (firstButton is FlexToolBarComboBox)
            {
                FlexToolBarComboBox cb = firstButton as FlexToolBarComboBox;
                if (s != null && s.ComboBoxLength != null)
                    ComboBoxLength = s.ComboBoxLength;
                else
                    ComboBoxLength = cb.ComboBoxLength;

                if (s != null && s.DropDownHeight != null)
                    DropDownHeight = s.DropDownHeight;
                else
                    DropDownHeight = cb.DropDownHeight;

            }
            else
            {
                ComboBoxLength = null;
                DropDownHeight = null;
            }

            if (firstButton is FlexToolBarTextBox)
            {
                FlexToolBarTextBox tb = firstButton as FlexToolBarTextBox;
                if (s != null && s.TextBoxLength != null)
                    TextBoxLength = s.TextBoxLength;
                else
                    TextBoxLength = tb.TextBoxLength;
            }
            else
            {
                TextBoxLength = null;
            }

            if (firstButton is FlexToolBarSlider)
            {
                FlexToolBarSlider sb = firstButton as FlexToolBarSlider;
                if (s != null && s.IsSelectionRangeEnabled != null)
                    IsSelectionRangeEnabled = s.IsSelectionRangeEnabled;
                else
                    IsSelectionRangeEnabled = sb.IsSelectionRangeEnabled;

                if (s != null && s.SelectionStart != null)
                    SelectionStart = s.SelectionStart;
                else
                    SelectionStart = sb.SelectionStart;

                if (s != null && s.SelectionEnd != null)
                    SelectionEnd = s.SelectionEnd;
                else
                    SelectionEnd = sb.SelectionEnd;

                if (s != null && s.TickFrequency != null)
                    TickFrequency = s.TickFrequency;
                else
                    TickFrequency = sb.TickFrequency;

                if (s != null && s.ExpandedLength != null)
                    ExpandedLength = s.ExpandedLength;
                else
                    ExpandedLength = sb.ExpandedLength;



                if (s != null && s.SliderLength != null)
                    SliderLength = s.SliderLength;
                else
                    SliderLength = sb.SliderLength;

                if (s != null && s.TickPlacement != null)
                    TickPlacement = s.TickPlacement;
                else
                    TickPlacement = sb.TickPlacement;
            }
            else
            {
                IsSelectionRangeEnabled = null;
                SelectionStart = null;
                SelectionEnd = null;
                TickFrequency = null;
                ExpandedLength = null;
                SliderLength = null;
                TickPlacement = null;
            }
        }

        /// <summary>
        /// Compares by reference, so a notification is raised only when a different collection
        /// instance is assigned, not when items inside the collection change.
        /// </summary>
        public FlexCollection<FlexListItem> SelectedCompositeChildren
        {
            get { return m_SelectedCompositeChildren; }
            set
            {
                if (m_SelectedCompositeChildren == value)
                    return;
                m_SelectedCompositeChildren = value;
                OnPropertyChanged("SelectedCompositeChildren");
            }
        }

        /// <summary>
        /// Uses the same reference check as SelectedCompositeChildren, so changes to the items in
        /// the collection raise no notification.
        /// </summary>
        public FlexCollection<FlexListItem> CompositeChildren
        {
            get
            {
                return m_CompositeChildren;
            }
            set
            {
                if (m_CompositeChildren == value)
                    return;
                m_CompositeChildren = value;
                OnPropertyChanged("CompositeChildren");
            }
        }

        /// <summary>
        /// Returns without touching IsDirty when there is no ToolItem. Otherwise IsDirty is cleared
        /// even if no composite settings exist, and UpdateToolItemInfo still runs with the tool
        /// item settings.
        /// </summary>
        internal override void Apply()
        {
            if (ToolItem == null)
                return;
            IsDirty = false;
            CompositeCommandsSettings s = null;
            if (TorsaVoToolItemManager.GetCompositeCommandSettingByID(ToolItem.ID, ref s))
            {
                List<long> CompositeChildrenIDs = new List<long>();
                foreach (FlexListItem item in CompositeChildren)
                    CompositeChildrenIDs.Add(item.ID);
                // The settings receive an array copy of the IDs, while the ToolItem below receives
                // the list itself.
                s.ChildIDs = CompositeChildrenIDs.ToArray();
                ToolItem.CompositeChildrenIds = CompositeChildrenIDs;
            }

            ToolItemCustomizationSettings s2 = null;
            CustomizationManager.GetToolItemSettingByID(ToolItem.ID, ref s2, true);
            UpdateToolItemInfo(ToolItem, ToolItem, s2);
        }
    }
}
