/*
 * Tracks one media import, identified by ImportId, through progress messages from the shared
 * messenger. The event-args constructor subscribes HandleProgressNotification. Scanning and
 * Copying states update the bound status and percentage; Complete unsubscribes, closes the dialog
 * and posts a summary notification. Cancel only sets a flag, and the handler then answers the
 * importer through the Abort property of each later notification. The parameterless constructor
 * subscribes to nothing.
 */
using Telratro.Core.Messages;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;
using System.Windows.Input;
using Res = Telratro.Localization.LocalizedStrings;

namespace Telratro.ViewModel
{
    public class FileImportProgressViewModel : DialogViewModelBase
    {
        #region constructor

        public FileImportProgressViewModel() { }

        public FileImportProgressViewModel(FileImportProgressEventArgs e)
        {
            this._importId = e.ImportId;
            // The subscription is removed only when the Complete state arrives.
            Messenger.Default.Subscribe<FileImportProgressEventArgs>(this.HandleProgressNotification);
        }

        #endregion

        #region private fields
        private readonly string _importId;
        private bool _isScanning;
        private double _progress;
        private string _statusText;
        private string _progressText;
        private bool _cancelling;
        #endregion

        #region import progress handler

        private void HandleProgressNotification(object sender, FileImportProgressEventArgs e)
        {
            // Messages for other imports are ignored, since the subscription receives every
            // progress message.
            if (e.ImportId != this._importId)
                return;

            // Cancelling is cooperative: each later notification is answered with Abort. Complete is
            // still handled so the dialog closes and reports.
            if (this._cancelling && e.State != FileImportProgressState.Complete)
            {
                e.Abort = true;
                return;
            }

            switch (e.State)
            {
                case FileImportProgressState.Scanning:
                    this.IsScanning = true;
                    this.StatusText = Res.ScanningMediaFilesText;
                    break;

                case FileImportProgressState.Copying:
                    this.StatusText = Res.ImportingMediaFilesText;

                    // Skipped when the total is zero, which avoids dividing by it. Example: 250
                    // copied of 1000 gives a Progress of 25.
                    if (e.TotalSize > 0)
                    {
                        this.Progress = 100.0 * e.CopiedSize / e.TotalSize;
                        this.ProgressText = Res.ImportProgressFormat.Format(e);
                    }
                    break;

                case FileImportProgressState.Complete:
                    // Unsubscribed before closing, so no later message reaches this dialog.
                    Messenger.Default.Unsubscribe<FileImportProgressEventArgs>(this.HandleProgressNotification);
                    this.OnCloseRequested(false);

                    // With no files counted, the nothing-to-import notice is shown whether or not
                    // the import was cancelled.
                    if (e.TotalFiles > 0)
                    {
                        // A cancelled import still reports the figures carried by the final
                        // message.
                        var template = this._cancelling
                            ? Res.ImportCancelledTextFormat
                            : Res.ImportSuccessfulTextFormat;

                        var message = template.Format(e);

                        NotificationService.Notify(message);
                    }
                    else
                    {
                        NotificationService.Notify(Res.NothingToImportText);
                    }
                    break;
            }
        }

        #endregion

        #region Bound Properties

        public bool IsScanning
        {
            get { return this._isScanning; }
            set { this.SetProperty(ref this._isScanning, value); }
        }

        public double Progress
        {
            get { return this._progress; }
            set { this.SetProperty(ref this._progress, value); }
        }

        public string StatusText
        {
            get { return this._statusText; }
            set { this.SetProperty(ref this._statusText, value); }
        }

        public string ProgressText
        {
            get { return this._progressText; }
            set { this.SetProperty(ref this._progressText, value); }
        }

        #endregion

        #region Commands

        public ICommand CancelCommand { get { return new DelegateCommand(this.Cancel, this.CanCancel); } }

        #endregion

        #region Command methods

        /// <summary>
        /// Disabled after the first click, because the flag is never reset.
        /// </summary>
        private bool CanCancel()
        {
            return !this._cancelling;
        }

        private void Cancel()
        {
            // The status text changes at once, but the import is told to stop only when the next
            // notification is answered with Abort.
            this.StatusText = Res.CancellingText;
            this.ProgressText = string.Empty;
            this._cancelling = true;
        }

        #endregion
    }
}
