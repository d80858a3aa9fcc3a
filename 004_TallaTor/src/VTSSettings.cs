using System;
using System.Collections.Generic;
using System.Windows;

namespace TallaTor
{
	/// <summary>
	/// VTS (Virtual ToolBarStrip) Settings
	/// </summary>
	[Serializable()]
	public class VTSSettings: IComparable<VTSSettings>
	{
		private List<long> m_lsHistoricalToolBarsID = new List<long>();
		protected double m_dScrollOffset;
		private bool m_bLoaded;
		/// <summary>
		/// -1 marks an ID that has not been assigned yet, so CompareTo sorts unassigned settings
		/// before any assigned non-negative ID.
		/// </summary>
		private long		m_nID = -1;
		private long		m_nParentID = -1;
		private FLEX_DOCKING_ALIGN m_nFlexDock = FLEX_DOCKING_ALIGN.UNDEFINED; 
		
		/// <summary>
		/// Constructor of VTSSettings class.
		/// </summary>
		public VTSSettings()
		{
		}

		/// <summary>
		/// Used to compare two VTSSettings objects.
		/// </summary>
		/// <param name="virtualtoolstripsettings">a VTSSettings object.</param>
		/// <returns>an int value representing the comparison result.</returns>
		public int CompareTo(VTSSettings virtualtoolstripsettings)
		{
			// Ordering uses only the ID, so two settings with equal IDs compare as equal whatever
			// their dock, offset or history. A null argument throws here.
			return m_nID.CompareTo(virtualtoolstripsettings.ID);
		}

		/// <summary>
		/// Gets or sets wether the VTSSettings has been loaded.
		/// </summary>
		public bool Loaded
		{
			get
			{
				return m_bLoaded;
			}

			set
			{
				m_bLoaded = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the dock state of the VTSSettings.
		/// </summary>
		public FLEX_DOCKING_ALIGN Dock
		{
			get
			{ 
				return m_nFlexDock; 
			}

			set
			{ 
				m_nFlexDock = value; 
			}
		}

		/// <summary>
		/// Gets or sets the ID of the VTSSettings.
		/// </summary>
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

		/// <summary>
		/// Gets or sets the parent ID of the VTSSettings.
		/// </summary>
		public long PID
		{
			get
			{ 
				return m_nParentID; 
			}

			set
			{ 
				m_nParentID = value; 
			}
		}

		/// <summary>
		/// Gets or sets the scroll offset of the VTSSettings.
		/// </summary>
		public double Offset
		{
			get
			{ 
				return m_dScrollOffset; 
			}

			set
			{ 
				m_dScrollOffset = value; 
			}
		}

		/// <summary>
		/// Gets or sets historical ToolBars ID of the VTSSettings.
		/// </summary>
		public long[] HistoricalToolBarsID
		{
			get
			{
				// The getter returns a fresh copy, so changing the returned array never alters the
				// stored history.
				long[] value = new long[m_lsHistoricalToolBarsID.Count];
				m_lsHistoricalToolBarsID.CopyTo(value);
				return value;
			}
			set
			{
				// The setter replaces the whole list and keeps duplicates and their order as
				// given. Passing null throws only after the old list has been cleared.
				m_lsHistoricalToolBarsID.Clear();
				foreach (long nID in value)
				{
					m_lsHistoricalToolBarsID.Add(nID);
				}
			}
		}

		/// <summary>
		/// Remove a ToolBar from the historical list.
		/// </summary>
		/// <param name="nToolBarID">System index of the ToolBar to be removed</param>
		internal void RemoveHistoricalToolBarID(long nToolBarID)
		{
			// List.Remove drops only the first matching entry, so a duplicated ID stays in the
			// list once more. An unknown ID is ignored.
			m_lsHistoricalToolBarsID.Remove(nToolBarID);
		}
	}
}
