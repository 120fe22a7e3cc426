using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Represents a button presented to the user.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DialogButton : ObservableBase
    {
        private string _text;
        private ICommand _command;
        /// <summary>
        /// Starts enabled so a button works without any extra setup.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isCancel;
        private bool _isDefault;
        /// <summary>
        /// Null leaves the dialog open when the button is pressed, so the command alone decides
        /// what happens. True or false close it with that result.
        /// </summary>
        private bool? _dialogResult;

        /// <summary>
        /// Gets or sets the button text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        /// <summary>
        /// Gets or sets the execution command.
        /// </summary>
        /// <value>The command.</value>
        public ICommand Command
        {
            // May be null for buttons that only set a dialog result.
            get { return _command; }
            set { SetProperty(ref _command, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the button is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if this button is the cancel button. The cancel button can be triggered with ESCAPE key.
        /// </summary>
        /// <value><c>true</c> if this instance is cancel; otherwise, <c>false</c>.</value>
        public bool IsCancel
        {
            get { return _isCancel; }
            set { SetProperty(ref _isCancel, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default.
        /// </summary>
        /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
        public bool IsDefault
        {
            get { return _isDefault; }
            // Only one button should be default, otherwise the key the user presses is ambiguous.
            set { SetProperty(ref _isDefault, value); }
        }

        /// <summary>
        /// Gets or sets the DialogResult to return if this button is pressed.
        /// </summary>
        /// <value>The result.</value>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }
    }
}
