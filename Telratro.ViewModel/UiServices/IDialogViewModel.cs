using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Describes the viewmodel passed to a dialog.
    /// </summary>
    public interface IDialogViewModel
    {
        /// <summary>
        /// Gets the title of the dialog.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; }

        /// <summary>
        /// Gets the dialog buttons.
        /// </summary>
        /// <value>The buttons.</value>
        IEnumerable<DialogButton> Buttons { get; }

        /// <summary>
        /// Called after the UI has been loaded to display the dialog.
        /// </summary>
        void OnLoad();

        /// <summary>
        /// Called after the dialog has been closed.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        void OnClosed(bool? dialogResult);

        /// <summary>
        /// Called after the dialog has been closing.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        void OnClosing(bool? dialogResult, CancelEventArgs e);

        /// <summary>
        /// Called when the dialog viewmodel requests the dialog to close.
        /// </summary>
        event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Gets the resize mode.
        /// </summary>
        /// <value>The resize mode.</value>
        ResizeMode ResizeMode { get; }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        double Width { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        double Height { get; set; }

        /// <summary>
        /// Called when the dialog is shown without blocking, alongside the load and close hooks.
        /// </summary>
        void OnShow();
    }
}
