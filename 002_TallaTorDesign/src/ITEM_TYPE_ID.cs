/*
 * Lists the kinds of item the designer can create. DesignerUtil.GetItemID maps a combo box entry
 * to one of these values, and DesignerUtil.CreateItem builds a model item from it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Design;
using Microsoft.Windows.Design.Model;
using Microsoft.Windows.Design.Interaction;
using Microsoft.Windows.Design.Metadata;
using TallaTor;

namespace TallaTor.Design
{
    public enum ITEM_TYPE_ID
    {
        /// <summary>
        /// Because UNKNOWN is pinned to -1, BUTTON takes 0 and each later member counts up by one,
        /// ending at LARGE_TASKBUTTON = 18.
        /// </summary>
        UNKNOWN = -1,
        BUTTON,
        MENUITEM,
        TEXTBOX,
        LABEL,
        SEPARATOR,
        SLIDER,
        COMBOBOX,
        DROPDOWNBUTTON,
        SPLITBUTTON,
        SUBMENU,
        RIBBONMENUTAB,
        RIBBONMENUPANEL,
        RIBBONMENUCATEGORY,
        RIBBONMENUSTRIP,
        TASKSGROUP,
        SMALL_TASKBUTTON,
        VERTICAL_MEDIUM_TASKBUTTON,
        HORIZONAL_MEDIUM_TASKBUTTON,
        LARGE_TASKBUTTON
    }
}
