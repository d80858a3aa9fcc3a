/*
 * A context menu that hands its display to a separate ContextMenuDropDown. When opened inside a
 * Popup, it closes that popup, and it measures to zero size. Show detaches the menu from its
 * parent and shows the drop-down at the given point, creating one if none was assigned. Item
 * clicks in the drop-down are re-raised as this menu's DescendantItemClicked. Assigning
 * DropDownMenu rewires that click handler, makes sure stored settings exist, and empties the
 * drop-down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;


namespace TallaTor
{
    [Microsoft.Windows.Design.ToolboxBrowsableAttribute(true)]//控件可以在 Toolbox 上显示
    [ToolboxItem(true)]//可在 UI 设计器的工具板（Toolbox）中显示
    public class FlexContextMenu : ContextMenu
    {
        public delegate void DescendantItemClickedEventhandler(object sender, DescendantItemClickedEventArgs e);
        public event DescendantItemClickedEventhandler DescendantItemClicked;

        private ContextMenuDropDown m_DropDownMenu;

        public FlexContextMenu()
        {
            this.Focusable = true;
            this.IsEnabled = true;
        }
        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            // Closes the hosting Popup right after it opens, so the standard WPF menu does not
            // stay on screen.
            if (this.Parent is Popup)
            {
                Popup pp = this.Parent as Popup;
                pp.IsOpen = false;
            }
        }
        internal void Show(Point ptPosAtMDIFrame)
        {
            // In customization mode the call returns without showing anything.
            if (TorsaVoToolItemManager.CustomizationMode)
            {
                return;
            }
            // A drop-down created here subscribes once; later replacements go through the
            // DropDownMenu setter.
            if (m_DropDownMenu == null)
            {
                m_DropDownMenu = new ContextMenuDropDown();
                m_DropDownMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(DropDownMenu_DescendantClick);
            }

            TallaTorUtil.DisConnectFromParent(this);
            m_DropDownMenu.Location = ptPosAtMDIFrame;
            m_DropDownMenu.Show();
        }



        protected void DropDownMenu_DescendantClick(object sender, DescendantItemClickedEventArgs e)
        {
            // The new args copy only ClickedItem, and the sender becomes this menu rather than the
            // drop-down.
            if (DescendantItemClicked != null)
            {
                DescendantItemClickedEventArgs ee = new DescendantItemClickedEventArgs();
                ee.ClickedItem = e.ClickedItem;
                DescendantItemClicked(this, ee);
            }
        }

        /// <summary>
        /// Zero size keeps the menu itself from taking any layout space.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(0, 0);
        }

        public ContextMenuDropDown DropDownMenu
        {
            get
            {
                return m_DropDownMenu;
            }
            set
            {
                // Returning on the same instance avoids clearing Items and subscribing the handler
                // twice.
                if (m_DropDownMenu == value)
                {
                    return;
                }
                Items.Clear();
                if (m_DropDownMenu != null)
                {
                    // A new delegate still unsubscribes, because delegate equality compares target
                    // and method.
                    m_DropDownMenu.DescendantItemClicked -= new FlexDropDownMenu.DescendantItemClickedEventhandler(
                        DropDownMenu_DescendantClick);
                }
                m_DropDownMenu = value;
                if (m_DropDownMenu != null)
                {
                    m_DropDownMenu.SaveDefaultSettings();
                    m_DropDownMenu.DescendantItemClicked += new FlexDropDownMenu.DescendantItemClickedEventhandler(
                                        DropDownMenu_DescendantClick);
                    DropDownMenuSettings dmSettings = null;
                    // When no settings are stored under the drop-down's ID, they are created and
                    // saved.
                    if (TallaTorDockingManager.MDIParent.Settings.GetDropDownMenuSettingsByID(m_DropDownMenu.ID, ref dmSettings) == false)
                    {
                        m_DropDownMenu.CreateSettings();
                        m_DropDownMenu.SaveSettings();
                    }
                    m_DropDownMenu.DuringChildrenChanged = true;
                    m_DropDownMenu.Items.Clear();
                    m_DropDownMenu.Children.Clear();
                    m_DropDownMenu.DuringChildrenChanged = false;
                }
            }
        }
    }
}
