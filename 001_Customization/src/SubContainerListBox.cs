using System.ComponentModel;
using Microsoft.Windows.Design;
using TallaTor;

namespace Customization
{
    /// <summary>
    /// The list of sub-containers on the tool container page. Its item IDs are TOOLCONTAINER_TYPEID
    /// values, and a drag, started as in CommandsListBox, hands the hit item's type ID to the drop
    /// target, which creates the container. Targets recognise this source by its type name.
    /// </summary>
    [DesignTimeVisible(true)]
    [ToolboxBrowsableAttribute(true)]
    [ToolboxItem(true)]
    public class SubContainerListBox : CommandsListBox
    {
        protected override object GetDraggedItem()
        {
            return (TOOLCONTAINER_TYPEID)HitItem.ID;
        }
    }
}
