/*
 * Shows modal and modeless dialogs, message boxes and a folder picker for view models, always on
 * the application dispatcher thread. A call from any other thread is re-run synchronously through
 * Dispatcher.Invoke and waits for the result. A stack of the open modal dialogs tracks the current
 * top window. A new modal dialog or folder picker is owned by that top window, or by the main
 * window when no dialog is open, so nested dialogs stack over each other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Telratro.UITools.Dialog;
using Telratro.UITools.Extensions;
using Telratro.Utils;
using Telratro.ViewModel;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    internal class DialogService : IDialogService
    {
        /// <summary>
        /// Holds only modal dialogs opened by ShowDialog; modeless windows from Show are never
        /// pushed.
        /// </summary>
        private readonly Stack<Window> _topWindows = new Stack<Window>();

        private Window GetTopWindow()
        {
            if (_topWindows.Count > 0)
                return _topWindows.Peek();
            // MainWindow may be null, so callers check the result for null.
            return Application.Current.MainWindow;
        }
        private void PushTopWindow(Window w)
        {
            _topWindows.Push(w);
        }
        private void PopTopWindow()
        {
            _topWindows.Pop();
        }

        

        public MessageBoxResult ShowMessage(string text, 
            string title = null, 
            MessageBoxButton buttons=MessageBoxButton.OK, 
            MessageBoxImage icon = MessageBoxImage.None,
            Func<string, MessageBoxResult> linkHandler = null,
            bool isRichText = false)
        {
            MessageBoxViewModel vm = new MessageBoxViewModel(text, title, buttons, icon, linkHandler, isRichText);
            ShowDialog(vm);
            // Result is read from the view model after the modal dialog has closed.
            return vm.Result;
        }
        public bool? ShowDialog(IDialogViewModel viewModel)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                bool? result = null;
                // ReSharper disable once AccessToModifiedClosure
                Application.Current.Dispatcher.Invoke(() => result = ShowDialog(viewModel));
                return result;
            }
            // GetWindow runs before the push, so the new dialog is owned by the previous top
            // window and not by itself.
            DialogWindow w = GetWindow(viewModel, true);
            w.IsModal = true;
            try
            {
                PushTopWindow(w);
                return w.ShowDialog();
            }
            finally
            {
                // The pop runs even if ShowDialog throws, which keeps the stack in step with the
                // dialogs that are actually open.
                PopTopWindow();
            }
        }
        public IWindow Show(IDialogViewModel viewModel)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                IWindow w = null;
                Application.Current.Dispatcher.Invoke(() => w = Show(viewModel));
                return w;
            }
            // Modeless windows get no owner and do not become the top window for later dialogs.
            DialogWindow window = GetWindow(viewModel, false);
            window.IsModal = false;
            window.Show();
            return window;
        }
       
        public bool? PickFolder(ref string path, string title, string caption, 
            Environment.SpecialFolder rootFolder, bool showNewFolderButton, bool showEditBox)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                bool? result = null;
                // A ref parameter cannot be captured by a lambda, so the path is copied in,
                // updated on the UI thread, and copied back once Invoke returns.
                string pathCopy = path;
                Application.Current.Dispatcher.Invoke(() => result = PickFolder(ref pathCopy, title, caption, 
                    rootFolder, showNewFolderButton, showEditBox));
                path = pathCopy;
                return result;
            }
            FolderBrowser folderBrowser = new FolderBrowser();
            folderBrowser.RootFolder = rootFolder;
            if (!string.IsNullOrEmpty(title))
                folderBrowser.Title = title;
            folderBrowser.Caption = caption;
            folderBrowser.InitialPath = path;
            folderBrowser.ShowNewFolderButton = showNewFolderButton;
            folderBrowser.ShowEditBox = showEditBox;

            Window topWindow = GetTopWindow();
            IntPtr ownerHandle = IntPtr.Zero;
            // With no visible top window the picker is shown with a zero owner handle.
            if (topWindow != null && topWindow.IsVisible)
                ownerHandle = topWindow.GetHwnd();

            bool? res = folderBrowser.ShowDialog(ownerHandle);
            // The path is left unchanged when the picker is cancelled or returns null.
            if (res == true)
            {
                path = folderBrowser.SelectedPath;
            }
            return res;
        }

        private DialogWindow GetWindow(IDialogViewModel viewModel, bool makeChildOfTopWindow)
        {
            DialogWindow w = new DialogWindow { DataContext = viewModel };
            
            // Resizable dialogs bind Width and Height two-way to the view model, so user resizing
            // flows back into it. Other dialogs size themselves to their content.
            if (viewModel.ResizeMode.In(ResizeMode.CanResize, ResizeMode.CanResizeWithGrip))
            {
                w.SetBinding(FrameworkElement.WidthProperty, new Binding("Width") { Mode = BindingMode.TwoWay });
                w.SetBinding(FrameworkElement.HeightProperty, new Binding("Height") { Mode = BindingMode.TwoWay });
            }
            else
            {
                w.SizeToContent = SizeToContent.WidthAndHeight;
            }
            if (makeChildOfTopWindow)
            {
                Window topWindow = GetTopWindow();
                // The owner is set only when the top window is visible. Otherwise the dialog opens
                // without an owner.
                if (topWindow != null && topWindow.IsVisible)
                    w.Owner = topWindow;
            }
            return w;
        }
    }
}
