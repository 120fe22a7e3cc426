using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Telratro.Localization;

namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Defines a base implementation of IDialogViewModel.
    /// </summary>
    public abstract class DialogViewModelBase : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Exposed as an observable collection so buttons added after the view loads still show up.
        /// </summary>
        private readonly ObservableCollection<DialogButton> _buttons = new ObservableCollection<DialogButton>();
        private ResizeMode _resizeMode;
        /// <summary>
        /// NaN lets the window size itself to its content until a width or height is set.
        /// </summary>
        private double _width = double.NaN;
        private double _height = double.NaN;

        /// <summary>
        /// Gets the dialog buttons.
        /// </summary>
        /// <value>The buttons.</value>
        public ObservableCollection<DialogButton> Buttons
        {
            get { return _buttons; }
        }

        /// <summary>
        /// The interface only reads the list; the concrete class exposes the same instance for
        /// adding buttons.
        /// </summary>
        IEnumerable<DialogButton> IDialogViewModel.Buttons
        {
            get { return Buttons; }
        }

        /// <summary>
        /// Called after the UI has been loaded to display the dialog.
        /// </summary>
        public virtual void OnLoad()
        {
        }

        public virtual void OnShow()
        {
        }

        /// <summary>
        /// Called after the dialog has been closed.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        public virtual void OnClosed(bool? dialogResult)
        {
            // Hands closing over to the shared leave hook, so code run on leaving a screen also
            // runs for dialogs.
            OnLeave();
        }

        /// <summary>
        /// Called after the dialog has been closing.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        public virtual void OnClosing(bool? dialogResult, CancelEventArgs e)
        {
            // A handler that cancels through OnLeaving keeps the dialog open.
            OnLeaving(e);
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Raised when the dialog's view model requests it to close.
        /// Can be used by ViewModels to request the dialog to close.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        protected void OnCloseRequested(bool? dialogResult)
        {
            // The handler is copied to a local first so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            handler?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        /// <summary>
        /// Adds an OK button.
        /// </summary>
        protected DialogButton AddOKButton()
        {
            // Bound to Enter because it is the default button, and it closes with true.
            DialogButton button = new DialogButton
            {
                Text = LocalizedStrings.OKActionText,
                IsDefault = true,
                DialogResult = true
            };
            Buttons.Add(button);
            return button;
        }

        /// <summary>
        /// Adds a cancel button.
        /// </summary>
        protected DialogButton AddCancelButton()
        {
            // Bound to Escape because it is the cancel button, and it closes with false.
            DialogButton button = new DialogButton
            {
                Text = LocalizedStrings.CancelActionText,
                IsCancel = true,
                DialogResult = false
            };
            Buttons.Add(button);
            return button;
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Windows.ResizeMode"/>.
        /// </summary>
        /// <value>The resize mode.</value>
        public ResizeMode ResizeMode
        {
            get { return _resizeMode; }
            set { SetProperty(ref _resizeMode, value); }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }
    }
}
