using System;
using System.Diagnostics.CodeAnalysis;

namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// <see cref="EventArgs"/> for an <see cref="IDialogViewModel.CloseRequested"/> event.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CloseRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly, so every handler of one request sees the same result.
        /// </summary>
        private readonly bool? _dialogResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseRequestedEventArgs"/> class.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        public CloseRequestedEventArgs(bool? dialogResult)
        {
            // Null asks to close without a positive or negative answer.
            _dialogResult = dialogResult;
        }

        /// <summary>
        /// Gets the dialog result.
        /// </summary>
        /// <value>The dialog result.</value>
        public bool? DialogResult
        {
            get { return _dialogResult; }
        }
    }
}
