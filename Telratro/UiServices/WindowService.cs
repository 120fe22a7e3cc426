using System;
using System.ComponentModel;
using System.Windows;
using Telratro.ViewModel;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    /// <summary>
    /// Shows and hides the main window, which closing only sends to the tray; Quit ends the program.
    /// Callable from any thread.
    /// </summary>
    internal class WindowService : IWindowService
    {
        private readonly Window _mainWindow;
        private bool _quitting;

        public WindowService(Window mainWindow)
        {
            _mainWindow = mainWindow;
            _mainWindow.Closing += MainWindowClosing;
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            if (_quitting)
                return;
            // The current screen may refuse to be left (e.g. settings being saved); otherwise the
            // window goes to the tray and the program keeps running.
            ((ViewModelBase)_mainWindow.DataContext).OnLeaving(e);
            if (!e.Cancel)
            {
                e.Cancel = true;
                MinimizeToTray();
            }
        }

        public void MinimizeToTray()
        {
            OnUiThread(() => _mainWindow.Hide());
        }

        public void Quit()
        {
            OnUiThread(() =>
            {
                _quitting = true;
                Application.Current.Shutdown();
            });
        }

        public void Restore()
        {
            OnUiThread(() =>
            {
                _mainWindow.Show();
                if (_mainWindow.WindowState == WindowState.Minimized)
                    _mainWindow.WindowState = WindowState.Normal;
                _mainWindow.Activate();
            });
        }

        private void OnUiThread(Action action)
        {
            if (_mainWindow.Dispatcher.CheckAccess())
                action();
            else
                _mainWindow.Dispatcher.Invoke(action);
        }
    }
}
