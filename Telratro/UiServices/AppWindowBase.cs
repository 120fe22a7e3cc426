using System.Windows;

namespace Telratro.UiServices
{
    /// <summary>
    /// Base of the application's windows: the main window, the dialog window and the sign-in window.
    /// </summary>
    public class AppWindowBase : Window
    {
    }
}
