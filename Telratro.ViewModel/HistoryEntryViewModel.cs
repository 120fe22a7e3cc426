/*
 * Wraps one sync history record for display. It turns the UTC timestamp into local time and builds
 * a readable operation label from the action kind, the new-item flag and the direction. It also
 * loads a small shell icon lazily through IconManager and raises a change notice for Icon once the
 * image arrives on the UI scheduler.
 */
using System;
using System.Windows.Media;
using Telratro.Core.Business;
using Telratro.Localization;

namespace Telratro.ViewModel
{
    public class HistoryEntryViewModel : ViewModelBase
    {
        private readonly HistoryEntry _entry;
        private ImageSource _icon;

        public HistoryEntryViewModel(HistoryEntry entry)
        {
            _entry = entry;
        }

        public DateTime Date
        {
            get { return _entry.DateUtc.ToLocalTime(); }
        }

        public string Operation
        {
            get
            {
                // Example: a Transfer of an existing item toward the remote side yields the
                // modified text, a space and the remote origin text. An unlisted action kind
                // leaves str null, skips the direction step and returns "??".
                string str = null;

                switch (_entry.ActionKind)
                {
                    case SyncActionKind.Transfer:
                        str = _entry.IsNew
                            ? LocalizedStrings.SyncOperationType_Added
                            : LocalizedStrings.SyncOperationType_Modified;
                        break;
                    case SyncActionKind.Delete:
                        str = LocalizedStrings.SyncOperationType_Deleted;
                        break;
                    case SyncActionKind.Rename:
                        str = LocalizedStrings.SyncOperationType_Renamed;
                        break;
                    case SyncActionKind.Move:
                        str = LocalizedStrings.SyncOperationType_Moved;
                        break;
                }

                if (str != null)
                {
                    // A direction other than ToLocal or ToRemote adds no suffix to the label.
                    switch (_entry.Direction)
                    {
                        case SyncActionDirection.ToLocal:
                            str += " ";
                            str += LocalizedStrings.SyncOperationOrigin_Local;
                            break;
                        case SyncActionDirection.ToRemote:
                            str += " ";
                            str += LocalizedStrings.SyncOperationOrigin_Remote;
                            break;
                    }
                }

                return str ?? "??";
            }
        }

        public string Name
        {
            get { return _entry.Name; }
        }

        public string DirectoryName
        {
            get { return _entry.DirectoryName; }
        }

        public ImageSource Icon
        {
            get
            {
                // The first read starts the fetch and returns null. _icon stays null until the
                // continuation runs, so every read before that, or after a failed fetch, starts
                // another request.
                if (_icon == null)
                {
                    var task = _entry.IsDirectory
                        ? IconManager.GetSmallDirectoryIconAsync()
                        : IconManager.GetSmallFileIconAsync(_entry.Name);

                    // OnlyOnRanToCompletion skips faulted or cancelled tasks. Running on
                    // DispatcherService.TaskScheduler puts the field write and the change notice
                    // on that scheduler, so the binding re-reads Icon and gets the cached image.
                    task.ContinueWith(t =>
                        {
                            _icon = t.Result;
                            OnPropertyChanged("Icon");
                        },
                        System.Threading.CancellationToken.None,
                        System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion,
                        DispatcherService.TaskScheduler);
                }

                return _icon;
            }
        }
    }
}
