using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Management;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Security.Cryptography;

namespace TallaTor
{
	/// <summary>
	/// Custom Click Event/Command Handler Definition.
	/// </summary>
	/// <param name="sender">Object that generates this event.</param>
	/// <param name="e">Event arguments.</param>
	public delegate void ClickEventhandler(object sender, EventArgs e);

	/// <summary>
	/// Handler for the auto-hide state change of a panel.
	/// </summary>
	public delegate void AutoHideChangedEventHandler(object sender, AutoHideChangedEventArgs e);

	/// <summary>
	/// Handler for the dock style change of a panel.
	/// </summary>
	public delegate void DockStyleChangedEventHandler(object sender, DockStyleChangedEventArgs e);

	/// <summary>
	/// Handler for a close request.
	/// </summary>
	internal delegate void CloseEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Enumerates the style of tab pages.
	/// </summary>
	public enum FLEX_PANELSTYLE
	{
		FLEX_PANEL_REGULAR,
		FLEX_PANEL_TABSHEET,
		FLEX_PANEL_TABPAGE,
		FLEX_PANEL_VIRTUALSHEET
	}

	/// <summary>
	/// Enumerates the style of flex documents.
	/// </summary>
	public enum FLEX_DOCUMENTSTYLE
	{
		FLEX_DOCUMENT_REGULAR,
		FLEX_DOCUMENT_TABSHEET,
		FLEX_DOCUMENT_TABPAGE,
	}

	/// <summary>
	/// Enumerates the dock positions of panel.
	/// </summary>
	public enum FLEX_DOCKING_ALIGN
	{
		/// <summary>
		/// UNDEFINED is the initial dock value in VTSSettings and is kept apart from NONE.
		/// </summary>
		UNDEFINED = -1,
		NONE = 0,
		LEFT = 1,
		RIGHT = 2,
		TOP = 3,
		BOTTOM = 4,
		CENTER = 5
	}

	/// <summary>
	/// Enumerates the identifiers of docking symbol pieces.
	/// </summary>
	public enum FLEX_DOCKING_SYMBOL_CONTROL_ID
	{
		/// <summary>
		/// The values 0 to 4 follow the same order as FLEX_POSITION LEFT to CENTER. The enum also
		/// lists TOP before BOTTOM, in the same order as FLEX_DOCKING_ALIGN.
		/// </summary>
		FLEX_DOCKING_SYMBOL_UNKNOWN = -1,
		FLEX_DOCKING_SYMBOL_MAIN_LEFT = 0,
		FLEX_DOCKING_SYMBOL_MAIN_RIGHT = 1,
		FLEX_DOCKING_SYMBOL_MAIN_TOP = 2,
		FLEX_DOCKING_SYMBOL_MAIN_BOTTOM = 3,
		FLEX_DOCKING_SYMBOL_MAIN_CENTER = 4,
		FLEX_DOCKING_SYMBOL_STACK = 5,
		FLEX_DOCKING_SYMBOL_INSERTED = 6,
		FLEX_DOCKING_SYMBOL_LEFT = 7,
		FLEX_DOCKING_SYMBOL_RIGHT = 8,
		FLEX_DOCKING_SYMBOL_TOP = 9,
		FLEX_DOCKING_SYMBOL_BOTTOM = 10
	}

	/// <summary>
	/// Enumerates the types of divider.
	/// </summary>
	public enum FLEX_DIVIDER_TYPE
	{
		FLEX_DIVIDER_UNKNOWN = -1,
		FLEX_DIVIDER_WINDOW = 0,
		FLEX_DIVIDER_PANEL = 1
	}

	/// <summary>
	/// Enumerates the directions of divider.
	/// </summary>
	public enum FLEX_DIVIDER_DIRECTION
	{
		FLEX_DIVIDER_UNKNOWN = -1,
		FLEX_DIVIDER_BORDER = 0,
		FLEX_DIVIDER_HORIZONTAL = 1,
		FLEX_DIVIDER_VERTICAL = 2
	}

	/// <summary>
	/// Enumerate the position of the panel in the docking environment.
	/// </summary>
	public enum FLEX_POSITION
	{
		/// <summary>
		/// This numbering does not match FLEX_DOCKING_ALIGN, which starts LEFT at 1. Values of one
		/// enum therefore cannot be cast directly to the other.
		/// </summary>
		FLEX_POSITION_UNKNOWN = -1,
		FLEX_POSITION_LEFT = 0,
		FLEX_POSITION_RIGHT = 1,
		FLEX_POSITION_TOP = 2,
		FLEX_POSITION_BOTTOM = 3,
		FLEX_POSITION_CENTER = 4,
	}

	/// <summary>
	/// Enumerate the animation direction of Popup windows.
	/// </summary>
	public enum FLEX_EXPAND_DIRECTION
	{
		/// <summary>
		/// The four pop-up expansion directions combine a vertical and a horizontal choice.
		/// </summary>
		DOWNLEFT,
		DOWNRIGHT,
		UPLEFT,
		UPRIGHT
	}
}
