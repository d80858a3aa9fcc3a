using System.Windows;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.Windows.Design;
using TallaTor.MathUtil;

namespace TallaTor
{
	/// <summary>
	/// Defines a Flex Sub menu
	/// </summary>
	[ToolboxItem(false)]
	[ToolboxBrowsable(false)]
	public class FlexSubMenu : FlexDropDownMenu 
	{
		/// <summary>
		/// Submenus start hidden and are shown on demand; only the designer shows them at once, so
		/// they can be edited in place.
		/// </summary>
		public FlexSubMenu()
		{
			// Marks the location as not yet set until the menu is first placed.
			MyUtil.SetPointToInvalid(ref m_ptLocation);

			Focusable = true;
			this.IsEnabled = true;
			Visibility = Visibility.Hidden;
			if(DesignMode)
				Visibility = Visibility.Visible;
		}
	}//public class FlexSubMenu

}//namespace TallaTor
