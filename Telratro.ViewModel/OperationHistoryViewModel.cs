/*
 * Presents the sync operation history as a sortable, searchable list whose entries a paging
 * collection fetches from the sync service. The view model keeps the search text and the sort
 * clause. ApplySortAndFilters pushes them into the inner collection, refreshes it, and recomputes
 * the empty-state flag and message. Grid sort clicks arrive through HandleSorting and search input
 * through SearchFilter. Every completed sync operation triggers a refresh on the dispatcher
 * thread.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Collections;

namespace Telratro.ViewModel
{
    public class OperationHistoryViewModel : ViewModelBase
    {
        #region Fields

        private readonly HistoryEntryCollection _entries;

        /// <summary>
        /// The search text actually sent to the service. It is the user's input when that has at
        /// least 3 characters, otherwise an empty string, and it stays null until the first search
        /// change or clear.
        /// </summary>
        private string _actualFilter;
        /// <summary>
        /// Null until the first grid sort. The first query therefore passes a null sort even though
        /// _sortColumn holds DateUtc descending.
        /// </summary>
        private string _sort;
        private string _searchFilter;

        private string _sortColumn;
        private ListSortDirection _sortDirection;

        private bool _noResults;
        private string _noResultsText;
        private bool _isFiltered;

        #endregion

        #region Constructor

        public OperationHistoryViewModel()
        {
            _entries = new HistoryEntryCollection(SyncService);

            // These values only seed the toggle in HandleSorting. Because the date column is
            // matched there as "Date", a first click on it differs from "DateUtc" and starts
            // ascending.
            _sortColumn = "DateUtc";
            _sortDirection = ListSortDirection.Descending;

            ApplySortAndFilters();

            Messenger.Default.Subscribe<SyncOperationCompleteEventArgs>(OnSyncOperationComplete);
        }

        private void OnSyncOperationComplete(object sender, SyncOperationCompleteEventArgs e)
        {
            // Sync completion may be reported off the UI thread. The handler then re-posts itself
            // to the dispatcher and returns, so the refresh and the NoResults update always run on
            // the UI thread.
            if (!DispatcherService.CheckAccess())
            {
                DispatcherService.BeginInvoke(() => OnSyncOperationComplete(sender, e));
                return;
            }

            _entries.Refresh();
            NoResults = _entries.Count == 0;
        }

        #endregion

        #region Properties

        public IList<HistoryEntryViewModel> Entries
        {
            get { return _entries; }
        }

        private void ApplySortAndFilters()
        {
            _entries.Sort = _sort;
            _entries.SearchText = _actualFilter;
            _entries.Refresh();
            // Uses the same 3-character threshold that SearchFilter applies when choosing
            // _actualFilter. A 2-character input therefore shows the unfiltered empty message.
            IsFiltered = _searchFilter != null && _searchFilter.Length >= 3;
            NoResults = _entries.Count == 0;
            NoResultsText = IsFiltered ? LocalizedStrings.NoMatchingNotificationText : LocalizedStrings.NoNotificationText;
        }

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                if (SetProperty(ref _searchFilter, value, "SearchFilter"))
                {
                    // Inputs shorter than 3 characters collapse to empty. Once _actualFilter is
                    // empty, typing "a" and then "ab" causes no reload, while going from "abc" to
                    // "ab" reloads the list unfiltered.
                    var filter = _searchFilter != null && _searchFilter.Length >= 3 ? _searchFilter : string.Empty;

                    if (filter != _actualFilter)
                    {
                        _actualFilter = filter;
                        ApplySortAndFilters();
                    }
                }
            }
        }

        public ICommand SortingCommand
        {
            get { return new DelegateCommand<DataGridSortingEventArgs>(HandleSorting); }
        }

        private void HandleSorting(DataGridSortingEventArgs e)
        {
            // A different column always starts ascending; the same column flips its stored
            // direction. Example: Date ascending, then another click on Date, gives descending.
            var sortOrder = _sortDirection;

            if (e.Column.SortMemberPath != _sortColumn)
                sortOrder = ListSortDirection.Ascending;
            else if (sortOrder == ListSortDirection.Ascending)
                sortOrder = ListSortDirection.Descending;
            else
                sortOrder = ListSortDirection.Ascending;

            _sortColumn = e.Column.SortMemberPath;
            _sortDirection = sortOrder;

            string sort;

            switch (_sortColumn)
            {
                case "Date":
                    sort = "DateUtc" + GetSqlSortOrder(sortOrder);
                    break;

                case "Operation":
                    // Operation sorts by ActionKind and then IsNew, both in the chosen direction,
                    // e.g. "ActionKind desc, IsNew desc".
                    sort = "ActionKind" + GetSqlSortOrder(sortOrder) + ", IsNew" + GetSqlSortOrder(sortOrder);
                    break;

                default:
                    // Any other column puts its SortMemberPath straight into the sort clause.
                    sort = e.Column.SortMemberPath + GetSqlSortOrder(sortOrder);
                    break;
            }

            _sort = sort;
            ApplySortAndFilters();

            // Marking the event handled stops the grid's own in-memory sort. The column arrow is
            // set by hand to match the order that was fetched.
            e.Column.SortDirection = _sortDirection;
            e.Handled = true;
        }

        public bool NoResults
        {
            get { return _noResults; }
            set { SetProperty(ref _noResults, value, "NoResults"); }
        }

        public string NoResultsText
        {
            get { return _noResultsText; }
            set { SetProperty(ref _noResultsText, value, "NoResultsText"); }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set { SetProperty(ref _isFiltered, value, "IsFiltered"); }
        }

        public ICommand ClearFiltersCommand
        {
            get { return new DelegateCommand(ClearFilters); }
        }

        private void ClearFilters()
        {
            // Sets the field directly to skip the setter's threshold logic. The explicit change
            // notice that follows updates the bound search box.
            _searchFilter = null;
            _actualFilter = string.Empty;
            OnPropertyChanged("SearchFilter");
            ApplySortAndFilters();
        }

        #endregion

        /// <summary>
        /// Ascending adds nothing, so a sort reads "DateUtc" or "DateUtc desc".
        /// </summary>
        private static string GetSqlSortOrder(ListSortDirection direction)
        {
            if (direction == ListSortDirection.Descending)
                return " desc";

            return string.Empty;
        }

        #region Private classes

        private class HistoryEntryCollection : VirtualizingCollection<HistoryEntryViewModel>
        {
            private readonly ISyncService _syncService;

            public HistoryEntryCollection(ISyncService syncService)
                : base(100)
            {
                _syncService = syncService;
            }

            public string SearchText { get; set; }
            public string Sort { get; set; }

            /// <summary>
            /// Uses the SearchText and Sort last assigned by ApplySortAndFilters, and wraps each
            /// returned record in a HistoryEntryViewModel.
            /// </summary>
            protected override IList<HistoryEntryViewModel> FetchItems(int start, int count)
            {
                return _syncService.SearchOperationHistory(SearchText, Sort, start, count)
                    .Select(e => new HistoryEntryViewModel(e)).ToList();
            }

            protected override int FetchItemCount()
            {
                // The count depends only on the search text, since ordering does not change the
                // total.
                return _syncService.CountOperationHistory(SearchText);
            }
        }

        #endregion
    }
}
