namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Controls the main window from view models without a direct reference to it.
    /// </summary>
    public interface IWindowService
    {
        /// <summary>
        /// Minimizes application's main window to tray bar.
        /// </summary>
        void MinimizeToTray();

        /// <summary>
        /// Quits application's main window's associated application.
        /// </summary>
        void Quit();

        /// <summary>
        /// Restores the "MainWindow" to its normal state.
        /// </summary>
        void Restore();
    }
}
