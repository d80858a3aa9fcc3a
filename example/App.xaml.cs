using System.Windows;

namespace Example
{
    /// <summary>
    /// The host application. It only opens MainWindow; the library looks up Application.Current
    /// when it loads its themes.
    /// </summary>
    public partial class App : Application
    {
    }
}
