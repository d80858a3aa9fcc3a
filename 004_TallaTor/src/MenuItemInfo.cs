/*
 * Holds an ID (default -1), a submenu flag and a tag for one menu item, and raises MenuItemClicked
 * when ItemClicked is called.
 */
using System.Windows.Controls;

namespace TallaTor
{
	internal class MenuItemInfo
	{
		public delegate void MenuItemClickedEventHandler(object sender, ItemClickedEventArgs e);
		public event MenuItemClickedEventHandler MenuItemClicked;

		private long  m_nID = -1;
		private bool  m_bHasSubMenu = false;
		private object m_Tag = null;

		public MenuItemInfo()
		{
		}

		public long ID
		{
			get
			{
				return m_nID;
			}
			set
			{
				m_nID = value;
			}
		}

		public bool HasSubMenu
		{
			get
			{
				return m_bHasSubMenu;
			}
			set
			{
				m_bHasSubMenu = value;
			}
		}

		public object Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				m_Tag = value;
			}
		}

		internal void ItemClicked(object item)
		{
			// With no subscribers nothing happens, not even the check toggle.
			if (this.MenuItemClicked != null)
			{
				ItemClickedEventArgs args = new ItemClickedEventArgs();

				FlexMenuItem flxItem = (item as FlexMenuItem);
				// Checked is flipped before raising the event, so handlers see the new state.
				if (flxItem.IsCheckable)
					flxItem.Checked = !flxItem.Checked;
								
				args.ClickedItem = flxItem;
				this.MenuItemClicked(this, args);
			}
		}
	}
}
