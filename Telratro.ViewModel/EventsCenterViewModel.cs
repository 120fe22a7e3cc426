/*
 * Backs a resizable dialog that holds two child view models, one for unsynced items and one for
 * operation history. It marks the unsynced items as read when their tab is actually seen. That
 * needs two things: the dialog has been shown, and the unsynced tab is selected. OnShow covers a
 * tab that was selected before display, and the IsUnsyncedItemsTabSelected setter covers a switch
 * made afterwards.
 */
using System.Windows;
using System.Windows.Input;
using Telratro.Localization;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class EventsCenterViewModel : DialogViewModelBase
    {
        private UnsyncedItemsViewModel _unsyncedItems;
        private OperationHistoryViewModel _operationHistory;
        /// <summary>
        /// Set by OnShow and never cleared. A tab selection applied during binding, before the
        /// dialog appears, therefore does not mark anything read.
        /// </summary>
        private bool _shown;
        private bool _isUnsyncedItemsTabSelected;

        public EventsCenterViewModel()
        {
            // The only dialog button is the cancel-style one, relabelled with the localized close
            // text.
            AddCancelButton().Text = LocalizedStrings.CloseActionText;
            ResizeMode = ResizeMode.CanResize;
            Width = 800;
            Height = 400;

            UnsyncedItems = new UnsyncedItemsViewModel();
            OperationHistory = new OperationHistoryViewModel();
        }

        public UnsyncedItemsViewModel UnsyncedItems
        {
            get { return _unsyncedItems; }
            set { SetProperty(ref _unsyncedItems, value, "UnsyncedItems"); }
        }

        public OperationHistoryViewModel OperationHistory
        {
            get { return _operationHistory; }
            set { SetProperty(ref _operationHistory, value, "OperationHistory"); }
        }

        public override void OnShow()
        {
            base.OnShow();

            _shown = true;
            
            if (IsUnsyncedItemsTabSelected)
                UnsyncedItems.MarkAsRead();
        }

        public override string Title
        {
            get { return LocalizedStrings.EventsCenterDialogTitle; }
        }

        public ICommand CloseCommand
        {
            // A new command is built on each read, and it closes the dialog with a false result.
            get { return new DelegateCommand(() => OnCloseRequested(false));}
        }

        public bool IsUnsyncedItemsTabSelected
        {
            get { return _isUnsyncedItemsTabSelected; }
            set
            {
                // MarkAsRead runs only when the value really changes to true. Reselecting the tab
                // that is already selected does nothing.
                if (SetProperty(ref _isUnsyncedItemsTabSelected, value, "IsUnsyncedItemsTabSelected"))
                {
                    if (value && _shown)
                        UnsyncedItems.MarkAsRead();
                }
            }
        }
    }
}
