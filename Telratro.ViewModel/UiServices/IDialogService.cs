/*
 * Abstraction for user-facing windows: message boxes with optional link handling and rich text,
 * and modal or modeless dialogs driven by an IDialogViewModel. Show returns an IWindow the caller
 * can close later. PickFolder takes the path by reference so that a chosen folder can be written
 * back.
 */
using System;
using System.Windows;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Telratro.ViewModel.UiServices
{
    public interface IDialogService
    {
        MessageBoxResult ShowMessage(string text, string title = null, MessageBoxButton buttons = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, Func<string, MessageBoxResult> linkHandler = null, bool isRichText = false);

        bool? ShowDialog(IDialogViewModel viewModel);

        IWindow Show(IDialogViewModel viewModel);

        bool? PickFolder(ref string path, string title, string caption, Environment.SpecialFolder rootFolder, bool showNewFolderButton, bool showEditBox);
    }
}
