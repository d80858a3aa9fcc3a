using System;
using System.Windows;
namespace TallaTor
{
	#region *** Command Component Object Model Public Enums ******************************
	/// <summary>
	/// Enumeration of container types which include context menu, menu, ribbon menu and tool bar.
	/// </summary>
	public enum ContainerType
	{
		/// <summary>
		/// The Description attributes hold display text that can be read through reflection.
		/// UNKNOWN is shown as "None".
		/// </summary>
		[System.ComponentModel.Description("None")]
		UNKNOWN = -1,
		[System.ComponentModel.Description("Context Menu")]
		CONTEXTMENU = 0,
		[System.ComponentModel.Description("Menu")]
		MENU = 1,
		[System.ComponentModel.Description("Ribbon Menu")]
		RIBBONMENU = 2,
		[System.ComponentModel.Description("Tool Bar")]
		TOOLBAR = 3
	}

	/// <summary>
	/// Use vertical or horizontal alignment of child element(s) in the container.
	/// </summary>
	public enum ALIGNMENT
	{
		/// <summary>
		/// Undefined
		/// </summary>
		UNDEFINED = -1,

		/// <summary>
		/// Horizontal alignment
		/// </summary>
		HORIZONTAL = 0,

		/// <summary>
		/// Vertical alignment
		/// </summary>
		VERTICAL = 1
	}

	/// <summary>
	/// Enumeration of content horizontal alignment types which include left, right and center.
	/// </summary>
	public enum CONTENT_HORIZONTAL_ALIGNMENT
	{
		/// <summary>
		/// Default
		/// </summary>
		[System.ComponentModel.Description("Undefined")]
		UNDEFINED = -1,

		/// <summary>
		/// Left
		/// </summary>
		[System.ComponentModel.Description("Left")]
		LEFT = 0,

		/// <summary>
		/// A right side alignment with parent.
		/// </summary>
		[System.ComponentModel.Description("Right")]
		RIGHT = 1,

		/// <summary>
		/// Center
		/// </summary>
		[System.ComponentModel.Description("Center")]
		CENTER = 2,
	}

	/// <summary>
	/// Enumeration of the events a command component can raise.
	/// </summary>
	public enum COMMAND_EVENT
	{
		/// <summary>
		/// The numeric values are fixed explicitly, so any stored or compared values stay stable
		/// only if new events are added at the end.
		/// </summary>
		UNKNOWN = -1,
		EXECUTE = 0,
		CANEXECUTE = 1,
		INITIALIZE = 2,
		HELPBUTTON_CLICK = 3,
		DRAG_ENTER = 4,
		DRAG_LEAVE = 5,
		DRAG_OVER = 6,
		DROP = 7,
		GIVEFEEDBACK = 8,
		THUMBDRAG_DELTA = 9,
		THUMBDRAG_STARTED = 10,
		THUMBDRAG_COMPLETED = 11,
		VALUE_CHANGED = 12,
		GOT_FOCUS = 13,
		LOST_FOCUS = 14,
		GOT_KEYBOARDFOCUS = 15,
		LOST_KEYBOARDFOCUS = 16,
		MOUSE_DOWN = 17,
		MOUSE_UP = 18,
		MOUSE_ENTER = 19,
		MOUSE_LEAVE = 20,
		MOUSE_MOVE = 21,
		MOUSE_WHEEL = 22,
		KEY_DOWN = 23,
		KEY_PRESS = 24,
		KEY_UP = 25,
		TEXT_CHANGED = 26,
		TEXT_INPUT = 27,
		SELECTION_CHANGED = 28,
		SELECTED_INDEX_CHANGED = 29,
		DROPDOWN_OPENING = 30,
		DROPDOWN_CLOSED = 31,
		DESCENDANT_CLICK = 32,
	}
	#endregion

	#region *** Command Component Object Model Event Handlers ****************************
	/// <summary>
	/// Every change notification except delete, replace and the help button uses the same
	/// ItemChangedEventArgs. Handlers can only tell the changes apart by which event raised them.
	/// </summary>
	internal delegate void AppearenceChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void CheckedChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void ComboBoxLengthChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void DefaultButtonChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void FontChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void FontColorChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void FontSizeChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void FontStyleChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void FontWeightChangedEventHandler(object sender, ItemChangedEventArgs e);

	/// <summary>
	/// This is the only public handler among these delegates, so it is the only one that callers
	/// outside the assembly can subscribe with.
	/// </summary>
	public delegate void HelpButtonClickEventHandler(object sender, HelpButtonEventArgs e);

	internal delegate void IconChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void IconSizeChangedEventHandler(object sender, ItemChangedEventArgs e);

	internal delegate void IsCheckableChangedEventHandler(object sender, ItemChangedEventArgs e);

	/// <summary>
	/// Deletion and replacement use their own argument types instead of ItemChangedEventArgs.
	/// </summary>
	internal delegate void ItemDeletedEventHandler(object sender, ItemDeletedEventArgs e);

	internal delegate void ItemReplacedEventHandler(object sender, ItemReplacedEventArgs e);
	#endregion
}
