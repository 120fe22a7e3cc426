using System;
using System.Threading;
using System.Threading.Tasks;
using Telratro.Core.Business;
using Telratro.Localization;
using Telratro.Utils.IO;
using System.Windows.Media;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Read-only wrapper exposing one unsynced item for display; its icon loads lazily.
    /// </summary>
    public class UnsyncedItemViewModel : ViewModelBase
    {
        private readonly UnsyncedItem _item;
        private ImageSource _icon;

        public UnsyncedItemViewModel(UnsyncedItem item)
        {
            _item = item;
        }

        public DateTime Date
        {
            // Stored as UTC; shown in the machine's local time.
            get { return _item.DateUtc.ToLocalTime(); }
        }

        public string Operation
        {
            // A resource keyed by action and direction is preferred; if it is missing, the key
            // with only the action kind is used.
            get { return LocalizationHelper.GetString("SyncActionKind_" + _item.ActionKind + "_" + _item.Direction) ?? LocalizationHelper.GetString("SyncActionKind_" + _item.ActionKind); }
        }

        public string FileName
        {
            get { return UncheckedPath.GetFileName(_item.RelativePath); }
        }

        public string DirectoryName
        {
            get { return UncheckedPath.GetDirectoryName(_item.RelativePath); }
        }

        public string RelativePath
        {
            get { return _item.RelativePath; }
        }

        public string StatusText
        {
            get { return _item.IsError ? LocalizedStrings.SyncOperationStatus_Failed : LocalizedStrings.SyncOperationStatus_Ignored; }
        }

        public string Details
        {
            get { return _item.Cause == UnsyncedCause.None ? LocalizedStrings.UnknownErrorText : LocalizationHelper.GetString("UnsyncedCause_" + _item.Cause); }
        }

        public bool IsRead { get { return _item.IsRead; } }

        public ImageSource Icon
        {
            get
            {
                // Every read while the icon is still null starts another load; the first finished
                // load sets it and raises a change for Icon.
                if (_icon == null)
                {
                    (_item.IsDirectory
                        ? IconManager.GetSmallDirectoryIconAsync()
                        : IconManager.GetSmallFileIconAsync(_item.RelativePath))
                        .ContinueWith(t => { _icon = t.Result; OnPropertyChanged("Icon"); }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, DispatcherService.TaskScheduler);
                }
                return _icon;
            }
        }
    }
}
