/*
 * Proposes a sync folder path and closes with true on Next or false on Cancel. The constructor
 * loads the saved folder from Settings and falls back to the provider's default directory. Browse
 * opens a folder picker at the parent of the current path. If the user accepts, it rebuilds the
 * path as the picked folder plus RootFolderName. Nothing here validates the path, and ErrorText is
 * a bindable property that nothing in this class writes.
 */
using System;
using System.Windows.Input;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;
using Path = Pri.LongPath.Path;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Proposes the saved sync folder, or the default one when none is saved, and lets the user
    /// pick its parent.
    /// </summary>
    public class SyncFolderChoiceViewModel : DialogViewModelBase
    {
        public SyncFolderChoiceViewModel()
        {
            SyncFolderPath = Settings.SyncFolder;
            // Null and empty both count as unsaved, so either one gets the default directory.
            if (SyncFolderPath.IsNullOrEmpty())
                SyncFolderPath = SettingsProvider.GetDefaultSyncDirectory();
        }

        #region Properties

        public string SyncFolderCaption
        {
            get
            {
                return StringTemplate.Format(LocalizedStrings.SyncFolderCaptionFormat,
                    new {ProductName = SoftwareInfo.ProductName});
            }
        }

        public string SyncFolderText
        {
            get
            {
                return StringTemplate.Format(LocalizedStrings.SyncFolderTextFormat,
                    new {ProductName = SoftwareInfo.ProductName});
            }
        }

        public string SyncFolderDescription
        {
            get
            {
                return StringTemplate.Format(LocalizedStrings.SyncFolderDescriptionFormat,
                    new {ProductName = SoftwareInfo.ProductName});
            }
        }

        private string _syncFolderPath;

        public string SyncFolderPath
        {
            get { return _syncFolderPath; }
            set { SetProperty(ref _syncFolderPath, value, "SyncFolderPath"); }
        }

        private string _errorText;

        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value, "ErrorText"); }
        }

        #endregion

        #region Commands

        public ICommand BrowseCommand
        {
            get { return new DelegateCommand(Browse); }
        }

        public ICommand NextCommand
        {
            get { return new DelegateCommand(Next); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        private void Cancel()
        {
            OnCloseRequested(false);
        }

        private void Next()
        {
            // Closes without checking SyncFolderPath or ErrorText, so whatever path is currently
            // set is accepted.
            OnCloseRequested(true);
        }

        private void Browse()
        {
            // The dialog browses from the parent, because the chosen folder gets the product's
            // root folder name appended below.
            var browseDirectory = Path.GetDirectoryName(SyncFolderPath);
            // browseDirectory is passed by ref, so after an accepted pick it holds the folder the
            // user chose rather than the starting parent.
            var result = DialogService.PickFolder(ref browseDirectory, null, SyncFolderText,
                Environment.SpecialFolder.Desktop, true, true);
            // result is a nullable bool, so false and null both leave the path unchanged. For
            // example, a path of C:\Users\A\Sync opens the picker at C:\Users\A, and picking
            // D:\Data gives D:\Data joined with RootFolderName.
            if (result == true)
            {
                // Whatever the user picks, the sync folder is a subfolder named by RootFolderName
                // inside it.
                SyncFolderPath = Path.Combine(browseDirectory, SoftwareInfo.RootFolderName);
            }
        }

        #endregion
    }
}
