/*
 * Serializable settings for one ribbon category: title, ID, visible item IDs, alignment, loaded
 * flag and creation mode. Instances sort by ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TallaTor
{
	[Serializable]
	public class FlexRibbonCategorySettings : IComparable<FlexRibbonCategorySettings>
	{
		public FlexRibbonCategorySettings()
		{
		}

		/// <summary>
		/// Orders by ID alone, so IDs 3 and 7 give a negative result and 3 sorts first; a null
		/// argument throws.
		/// </summary>
		public int CompareTo(FlexRibbonCategorySettings settings)
		{
			return m_nID.CompareTo(settings.ID);
		}

		public bool Loaded
		{
			get { return m_bLoaded; }
			set { m_bLoaded = value; }
		}

		public string Title
		{
			get { return m_csTitle; }
			set { m_csTitle = value; }
		}

		public long ID
		{
			get { return m_nID; }
			set { m_nID = value; }
		}

		public long[] VIDs
		{
			get { return m_lsVisibleItemIDs; }
			set { m_lsVisibleItemIDs = value; }
		}

		public ALIGNMENT Alignment
		{
			get { return m_nAlignment; }
			set { m_nAlignment = value; }
		}

		public TSITEM_MODE CreatedMode
		{
			get { return m_nCreatedMode; }
			set
			{
				// Assigning the current mode again skips the whole block.
				if (m_nCreatedMode != value)
				{
					m_nCreatedMode = value;

					if (m_nCreatedMode == TSITEM_MODE.FLY &&
						TallaTorUtil.IsCustomCreated(m_nCreatedMode))
					{
						var sets = TallaTorDockingManager.MDIParent.Settings;
					}
				}
			}
		}

		private long[] m_lsVisibleItemIDs;
		private bool m_bLoaded;
		private string m_csTitle;
		private ALIGNMENT m_nAlignment;
		private TSITEM_MODE m_nCreatedMode;
		/// <summary>
		/// Starts at -1, so an unassigned instance sorts before any with a non-negative ID.
		/// </summary>
		private long m_nID = -1;
	}
}
