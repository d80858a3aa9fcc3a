/*
 * Fixed long identifiers, 0 through 8, for the built-in help, search, general, commands, composite
 * commands, tool container, task editor and task group editor panels and the customization sheet.
 */
using System.Windows;
using System.Windows.Controls;

namespace TallaTor {
	class TallaTorResource {
		public const long HELPPANEL_ID = 0;
		public const long SEARCHPANEL_ID = 1;
		public const long CUSTOMIZATIONSHEET_ID = 2;
		public const long GENERALPANEL_ID = 3;
		public const long COMMANDSPANEL_ID = 4;
		public const long COMPOSITECOMMANDSPANEL_ID = 5;
		public const long TOOLCONTAINERPANEL_ID = 6;
		public const long TASKEDITORPANEL_ID = 7;
		public const long TASKGROUPEDITORPANEL_ID = 8;
	}
}
