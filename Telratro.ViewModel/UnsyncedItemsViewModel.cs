using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Collections;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Lists files that failed or were skipped during sync, sorted newest first, filtered by search
    /// text and unread state, and kept current from sync messages.
    /// </summary>
    public class UnsyncedItemsViewModel : ViewModelBase
    {
        private bool _showOnlyNewItems = true;
        private string _searchFilter;
        private bool _noResults;
        private string _noResultsText;
        private bool _isFiltered;
        private bool _markedAsRead;

        public UnsyncedItemsViewModel()
        {
            Items = SyncService.GetUnsyncedItems()
                .Select(item => new UnsyncedItemViewModel(item))
                .ToObservableCollection();
            // The sort is set on the default view, which ApplyFilters also uses, so sorting and
            // filtering act on the same view.
            CollectionViewSource.GetDefaultView(Items).SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));
            ApplyFilters();
            Messenger.Default.Subscribe<UnsyncedItemEventArgs>(OnUnsyncedItem);
        }

        private void OnUnsyncedItem(object sender, UnsyncedItemEventArgs e)
        {
            // Messages can arrive off the UI thread; the handler re-posts itself to the dispatcher
            // because Items is bound to the view.
            if (!DispatcherService.CheckAccess())
            {
                DispatcherService.BeginInvoke(() => OnUnsyncedItem(sender, e));
                return;
            }
            var item = e.Item;
            if (item != null)
            {
                // A new notification arrives unread, so the next MarkAsRead call must reach the
                // sync service again.
                _markedAsRead = false;
                // At most one entry per relative path: an older entry for the same file is
                // replaced, not duplicated.
                Items.RemoveAll(i => i.RelativePath == item.RelativePath);
                Items.Add(new UnsyncedItemViewModel(item));
                NoResults = CollectionViewSource.GetDefaultView(Items).IsEmpty;
            }
        }

        public IList<UnsyncedItemViewModel> Items { get; set; }

        private void ApplyFilters()
        {
            // Copied into locals so the filter predicate keeps the values from this call.
            var filter = _searchFilter;
            var showOnlyNew = _showOnlyNewItems;
            var view = CollectionViewSource.GetDefaultView(Items);
            // Search text shorter than 3 characters does not filter, so typing one or two letters
            // leaves the list as it is.
            bool isFiltered = showOnlyNew || (filter != null && filter.Length >= 3);
            view.Filter = isFiltered
                ? (o) =>
                {
                    var item = (UnsyncedItemViewModel)o;
                    // Matching is a case-insensitive substring test on the relative path; "doc"
                    // matches "Reports/Doc1.txt".
                    if (filter != null && filter.Length >= 3 && !item.RelativePath.ToLower().Contains(filter.ToLower()))
                        return false;
                    if (showOnlyNew && item.IsRead) return false;
                    return true;
                }
                : (Predicate<object>)null;

            IsFiltered = isFiltered;
            // OnUnsyncedItem recomputes NoResults as items arrive; NoResultsText only changes
            // here.
            NoResults = view.IsEmpty;
            NoResultsText = isFiltered ? LocalizedStrings.NoMatchingNotificationText : LocalizedStrings.NoNotificationText;
        }

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                if (SetProperty(ref _searchFilter, value))
                    ApplyFilters();
            }
        }

        public bool ShowOnlyNewItems
        {
            get { return _showOnlyNewItems; }
            set
            {
                if (SetProperty(ref _showOnlyNewItems, value))
                    ApplyFilters();
            }
        }

        public bool NoResults
        {
            get { return _noResults; }
            set { SetProperty(ref _noResults, value); }
        }

        public string NoResultsText
        {
            get { return _noResultsText; }
            set { SetProperty(ref _noResultsText, value); }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set { SetProperty(ref _isFiltered, value); }
        }

        public ICommand ClearFiltersCommand
        {
            get { return new DelegateCommand(ClearFilters); }
        }

        private void ClearFilters()
        {
            // Fields are set directly and both notifications raised before one ApplyFilters,
            // instead of going through the setters, which would filter twice.
            _searchFilter = null;
            _showOnlyNewItems = false;
            OnPropertyChanged("SearchFilter");
            OnPropertyChanged("ShowOnlyNewItems");
            ApplyFilters();
        }

        public void MarkAsRead()
        {
            // Calls the sync service once until a new unsynced item arrives and clears the flag.
            if (_markedAsRead)
                return;
            SyncService.MarkNotificationsAsRead();
            _markedAsRead = true;
        }
    }
}
