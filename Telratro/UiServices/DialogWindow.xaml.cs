/*
 * Hosts a dialog view model in a WPF window and forwards the window's lifecycle to it: load, first
 * show, closing and closed. When the view model raises CloseRequested, or a button carrying a
 * result is clicked, a modal window ends by setting DialogResult and a non-modal one calls Close.
 * Callers use the IWindow members to show, close and query the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    /// <summary>
    /// Logique d'interaction pour DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : AppWindowBase, IWindow
    {
        private bool _isClosed;
        private bool _hasBeenShown;

        public DialogWindow()
        {
            InitializeComponent();

            DataContextChanged += DialogWindow_DataContextChanged;

            Loaded += DialogWindow_Loaded;

            IsVisibleChanged += DialogWindow_IsVisibleChanged;
        }

        private void DialogWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Unsubscribing limits this handler to the first time the window becomes visible;
                // later shows call OnShow from IWindow.Show instead.
                IsVisibleChanged -= DialogWindow_IsVisibleChanged;
                _hasBeenShown = true;
                // Setting Topmost on and then off brings the window to the front without keeping
                // it above other windows.
                Topmost = true;
                Topmost = false;
                Activate();
                if (DataContext is IDialogViewModel vm)
                {
                    vm.OnShow();
                }
            }
        }

        public bool IsModal { get; set; }

        /// <summary>
        /// Moving the subscription from the old view model to the new one stops a replaced view
        /// model from closing this window.
        /// </summary>
        private void DialogWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is IDialogViewModel oldVm)
            {
                oldVm.CloseRequested -= ViewModelCloseRequested;
            }
            if (e.NewValue is IDialogViewModel vm)
            {
                vm.CloseRequested += ViewModelCloseRequested;
            }
        }

        private void ViewModelCloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // CloseRequested may be raised off the UI thread, so the handler re-runs itself
            // synchronously on the dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ViewModelCloseRequested(sender, e));
                return;
            }
            // In WPF, setting DialogResult closes a window opened with ShowDialog but throws on a
            // non-modal one, so a non-modal window or a null result falls back to Close.
            if (IsModal
                && e.DialogResult.HasValue)
            {
                DialogResult = e.DialogResult;
            }
            else
            {
                Close();
            }
        }

        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is IDialogViewModel vm)
            {
                vm.OnLoad();
            }
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!(DataContext is IDialogViewModel vm)) return;
            vm.OnClosing(DialogResult, e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _isClosed = true;
            if (!(DataContext is IDialogViewModel vm)) return;
            vm.CloseRequested -= ViewModelCloseRequested;
            vm.OnClosed(DialogResult);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Expects each dialog button's DataContext to be a DialogButton; a button whose
            // DialogResult is null does nothing here.
            var dialogButton = (DialogButton)((FrameworkElement) sender).DataContext;
            if (dialogButton.DialogResult.HasValue)
            {
                if (IsModal)
                {
                    DialogResult = dialogButton.DialogResult;
                }
                else
                {
                    Close();
                }
            }
        }

        void IWindow.Show()
        {
            // WPF cannot show a window again after it has closed.
            if (_isClosed)
                throw new InvalidOperationException("Cannot show a closed window");

            // The first showing calls OnShow from the visibility handler.
            var firstShow = !_hasBeenShown;
            Show();

            Activate();

            if (!firstShow && DataContext is IDialogViewModel vm)
            {
                vm.OnShow();
            }
        }

        bool IWindow.IsClosed => _isClosed;

        void IWindow.Close() => Close();

        object IWindow.DataContext => DataContext;
    }
}
