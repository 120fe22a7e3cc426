namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Describes a window container of a DialogViewModel.
    /// </summary>
    public interface IWindow
    {
        /// <summary>
        /// Shows the dialog. The dialog exists when UI is closed.
        /// </summary>
        void Show();

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a value indicating whether this instance is closed.
        /// </summary>
        /// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
        bool IsClosed { get; }

        /// <summary>
        /// The view model shown in the window, which callers can use to find an open dialog.
        /// </summary>
        object DataContext { get; }
    }
}
