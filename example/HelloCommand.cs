using System.Windows;
using System.Windows.Input;
using TallaTor;

namespace Example
{
    /// <summary>
    /// The command that the items of MainWindow run when they are clicked. The base constructor
    /// registers it under HelloID, so an item only needs its CommandID set to that value.
    /// </summary>
    public class HelloCommand : TorsaVoCommand
    {
        /// <summary>
        /// IDs 0 to 1000 are reserved by the library, so user commands start at 1001.
        /// </summary>
        public const long HelloID = 1001;

        public HelloCommand()
            : base(HelloID, "Hello from TallaTor!")
        {
            // The help text is shown behind the help button of the items' tooltips. The key
            // gesture runs the command from the keyboard and is shown on the items when Alt is
            // pressed.
            HelpContext = "Shows a greeting.";
            InputKeyGesture = new KeyGesture(Key.H, ModifierKeys.Control);
        }

        /// <summary>
        /// The library passes the command's Data as the parameter.
        /// </summary>
        public override void Execute(object parameter)
        {
            MessageBox.Show((string)parameter);
        }
    }
}
