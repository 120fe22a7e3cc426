/*
 * Turns a storage quota snapshot into percentages and localized byte-size texts for a usage
 * display, and lets the user empty the recycle bin. Each value is computed on read from the
 * current snapshot. Update swaps the snapshot and raises a notice with an empty property name,
 * which WPF treats as a change to every property. Emptying the bin asks for confirmation, runs the
 * service call on a background task, and reports a failure on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Telratro.Core;
using Telratro.Core.Business;
using JetBrains.Annotations;
using Telratro.Localization;
using Telratro.Utils.Text;
using System.Windows;
using Telratro.Utils.Threading;

namespace Telratro.ViewModel
{
    public class StorageInfoViewModel : ViewModelBase
    {
        #region Fields

        private StorageInfo _storage;

        /// <summary>
        /// Held for the whole confirm-and-empty sequence, so the command refuses to start a second
        /// time meanwhile.
        /// </summary>
        private bool _isEmptyingRecycleBin;

        #endregion

        #region Constructor

        public StorageInfoViewModel([NotNull] StorageInfo storage)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            _storage = storage;
        }

        #endregion

        #region Public methods

        public void Update([NotNull] StorageInfo storage)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            _storage = storage;
            OnPropertyChanged(string.Empty);
        }

        #endregion

        #region Observable properties

        public bool IsLimited
        {
            get { return _storage.IsLimited; }
        }

        public long MaxSpace
        {
            get { return _storage.MaxSpace; }
        }

        public string MaxSpaceText
        {
            get
            {
                // Each getter reads the field once, so one computation never mixes two snapshots
                // if Update runs in between.
                var storage = _storage;

                if (!storage.IsLimited)
                    return LocalizedStrings.UnlimitedStorageText;

                var formatter = GetByteSizeFormatter();
                return formatter.Format(storage.MaxSpace);
            }
        }

        public double UsedSpacePercentage
        {
            get
            {
                var storage = _storage;

                if (!storage.IsLimited)
                    return 0;

                // Used space excludes the recycle bin, which gets its own slice. Example: max
                // 1000, used 600 and bin 100 give 50% used and 10% bin.
                return 100d * (storage.UsedSpace - storage.RecycleBinSize) / storage.MaxSpace;
            }
        }

        public string UsedSpaceText
        {
            get
            {
                var storage = _storage;

                var formatter = GetByteSizeFormatter();
                // The text mirrors the percentage and excludes the bin. It is still computed when
                // storage is unlimited.
                return formatter.Format(storage.UsedSpace - storage.RecycleBinSize);
            }
        }

        public double RecycleBinPercentage
        {
            get
            {
                var storage = _storage;

                if (!storage.IsLimited)
                    return 0;

                return 100d * storage.RecycleBinSize / storage.MaxSpace;
            }
        }

        public string RecycleBinSizeText
        {
            get
            {
                var formatter = GetByteSizeFormatter();
                return formatter.Format(_storage.RecycleBinSize);
            }
        }

        public double FreeSpacePercentage
        {
            get
            {
                var storage = _storage;

                // Unlimited storage shows as fully free, while the used and bin slices are 0.
                if (!storage.IsLimited)
                    return 100;

                // Subtracts the whole used space, bin included, so the three slices sum to 100. In
                // the example above free space is 40%.
                return 100d * (storage.MaxSpace - storage.UsedSpace) / storage.MaxSpace;
            }
        }

        public string FreeSpaceText
        {
            get
            {
                var storage = _storage;

                // For unlimited storage this repeats the localized unlimited label.
                if (!storage.IsLimited)
                    return MaxSpaceText;

                var formatter = GetByteSizeFormatter();
                return formatter.Format(storage.MaxSpace - storage.UsedSpace);
            }
        }

        public IEnumerable<double> Percentages
        {
            get
            {
                // Only the used and bin values are listed; the free percentage is not part of this
                // sequence.
                return new[]
                       {
                           UsedSpacePercentage,
                           RecycleBinPercentage
                       };
            }
        }

        public bool IsRecycleBinEmpty
        {
            get
            {
                var storage = _storage;
                return storage == null || storage.RecycleBinSize == 0;
            }
        }

        public ICommand EmptyRecycleBinCommand
        {
            get
            {
                // Disabled while an emptying is in progress or while the bin holds zero bytes.
                return new DelegateCommand(
                    EmptyRecycleBin,
                    () => !_isEmptyingRecycleBin && !IsRecycleBinEmpty);
            }
        }

        private void EmptyRecycleBin()
        {
            _isEmptyingRecycleBin = true;

            var confirmationText = StringTemplate.Format(
                LocalizedStrings.EmptyRecycleBinConfirmationTextFormat,
                new { ProductName = SoftwareInfo.ProductName });

            // Any answer other than Yes cancels and clears the busy flag.
            if (DialogService.ShowMessage(confirmationText, null, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                // Nothing to do
                _isEmptyingRecycleBin = false;
                return;
            }

            // The service call runs off the UI thread. The continuation is scheduled on the
            // dispatcher, so the error box and the flag reset run on the UI thread after success
            // or failure.
            TaskHelper.StartNew(() => SyncService.EmptyRecycleBin())
                .ContinueWith(t =>
                              {
                                  if (t.IsFaulted)
                                      DialogService.ShowMessage(LocalizedStrings.FailedToEmptyRecycleBinErrorText, icon: MessageBoxImage.Error);

                                  _isEmptyingRecycleBin = false;
                              }, DispatcherService.TaskScheduler);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a new formatter on each call, with localized unit words and one decimal place.
        /// </summary>
        private static ByteSizeFormatter GetByteSizeFormatter()
        {
            return new ByteSizeFormatter
                   {
                       ByteSymbol = LocalizedStrings.ByteSymbol,
                       ByteWord = LocalizedStrings.ByteWord,
                       BytesWord = LocalizedStrings.BytesWord,
                       DecimalPlaces = 1
                   };
        }

        #endregion
    }
}
