/*
 * Provides comparers for sorting lists. UI elements are ordered by their panel Z-index, and the
 * order can be reversed. Documents, panels, toolbars, tool buttons and list items are ordered by
 * their text, and page-insert records by their insert index. Only ListSorter and ListBoxListSorter
 * hold state, a reverse flag and a sort type, both set by their constructors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace TallaTor
{
	/// <summary>
	/// Orders UI elements by the attached Panel.ZIndex value. A null element sorts before any
	/// non-null one.
	/// </summary>
	public class ListSorter : IComparer<UIElement>
	{
		/// <summary>
		/// Leaves m_bReverse false, so elements with a lower Z-index come first.
		/// </summary>
		public ListSorter()
		{
		}


		public ListSorter( bool bReverse )
		{
			m_bReverse = bReverse;
		}

		/// <summary>
		/// Example: Z-indexes 3 and 1 return 1 normally and -1 when reversed. Equal Z-indexes
		/// return 0 in both modes, as does a pair of nulls.
		/// </summary>
		public int Compare( UIElement element1, UIElement element2 )
		{
			if( element1 == null && element2 == null )
			{
				return 0;
			}

			if( element1 == null )
			{
				return -1;
			}

			if( element2 == null )
			{
				return 1;
			}

			int nZIndex1 = Panel.GetZIndex( element1 );
			int nZIndex2 = Panel.GetZIndex( element2 );

			if( nZIndex1 > nZIndex2 )
			{
				if( !m_bReverse )
				{
					return 1;
				}
				
				return -1;
			}

			if( nZIndex1 < nZIndex2 )
			{
				if( !m_bReverse )
				{
					return -1;
				}
				
				return 1;
			}

			return 0;
		}


		private bool m_bReverse;
	}



	//===============================================================
	//	Document List Sorter
	//===============================================================
	internal class DocListSorter : IComparer<FlexDocument>
	{
		public int Compare( FlexDocument doc1, FlexDocument doc2 )
		{
			return doc1.Title.CompareTo( doc2.Title );
		}
	}


	
	//===============================================================
	//	Panel List Sorter
	//===============================================================
	internal class PanelListSorter : IComparer<FlexPanel>
	{
		public int Compare( FlexPanel panel1, FlexPanel panel2 )
		{
			return panel1.Title.CompareTo( panel2.Title );
		}
	}



	//===============================================================
	//	AddPageInfo List Sorter
	//===============================================================
	internal class AddPageInfoListSorter : IComparer<AddPageInfo>
	{
		public int Compare( AddPageInfo info1, AddPageInfo info2 )
		{
			// Ascending by insert index, so a record with index 2 sorts before one with index 5.
			return info1.m_nInsertIndex.CompareTo( info2.m_nInsertIndex );
		}
	}



	//===============================================================
	//	ToobarName List Sorter
	//===============================================================
	internal class ToolBarNameListSorter : IComparer<FlexToolBar>
	{
		public int Compare( FlexToolBar toolbar1, FlexToolBar toolbar2 )
		{
			return toolbar1.Text.CompareTo( toolbar2.Text );
		}
	}
	


	//===============================================================
	//	ToolItem List Sorter
	//===============================================================
	internal class ToolItemListSorter : IComparer<FlexToolBarBaseButton>
	{
		public int Compare( FlexToolBarBaseButton button1, FlexToolBarBaseButton button2 )
		{
			return button1.Text.CompareTo( button2.Text );
		}
	}



	//===============================================================
	//	ListBoxItem List Sorter
	//===============================================================
	internal class ListBoxListSorter : IComparer<FlexListItem>
	{
		public ListBoxListSorter()
		{
		}


		public ListBoxListSorter( SortType nSortType )
		{
			m_nSortType = nSortType;
		}


		/// <summary>
		/// The text comparison ignores case. ASCENDING returns it unchanged and DESCENDING negates
		/// it. NONE returns 0, so every pair counts as equal. Example: "apple" against "Banana" is
		/// negative, which becomes positive when descending.
		/// </summary>
		public int Compare( FlexListItem item1, FlexListItem item2 )
		{
			int nReturn = string.Compare( item1.Text, item2.Text, true );

			switch( m_nSortType )
			{
				case SortType.ASCENDING:
					return nReturn;
	
				case SortType.DESCENDING:
					return( -nReturn );

				case SortType.NONE:
					return 0;
			}

			return 0;
		}


		/// <summary>
		/// Defaults to NONE, so a sorter built with the parameterless constructor treats all items
		/// as equal.
		/// </summary>
		private SortType m_nSortType = SortType.NONE;
	}
}
