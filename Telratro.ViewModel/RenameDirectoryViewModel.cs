/*
 * Backs a dialog that lets the user rename the sync folder in place, pick a different parent
 * folder, or change the interface language. It reads and writes the shared Settings object and
 * saves through SettingsProvider. After a successful rename or folder choice it updates the
 * connected-members info, saves settings and navigates to a fresh login view to sync again. The
 * rename editor and the action buttons are toggled through two Visibility properties; the buttons
 * start visible and the editor hidden.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telratro.Localization;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class RenameDirectoryViewModel : DialogViewModelBase
    {

        #region Field
        private Visibility _renameDirectoryVisibility;
        private Visibility _actionButtonVisibility;
        private TextBox _tbxDirectoryName;
        private string _directoryName;
        private string _directoryPath;
        private ListChoice[] _languages;
        private CultureInfo _language;
        #endregion

        #region C'tor
        public RenameDirectoryViewModel()
        {
            // Setting Language here runs its setter, so when SetProperty returns true the culture
            // is applied and settings are saved while the dialog is still being built.
            Language = CultureService.PreferredCulture;
            DirectoryName = new DirectoryInfo(Settings.SyncFolder).Name;
            // The path is cut after its last backslash: "D:\Data\Sync" gives DirectoryPath
            // "D:\Data\" and DirectoryName "Sync". With no backslash the whole string is removed
            // and DirectoryPath is empty. The subtitle must come after this line because it reads
            // DirectoryName.
            DirectoryPath = Settings.SyncFolder.Remove(Settings.SyncFolder.LastIndexOf('\\') + 1);
            RenameDirectorySubTitle = string.Format(LocalizedStrings.RenameDirectorySubTitle, DirectoryName);
            // ActionButtonVisibility keeps its default value, Visible, so the view starts with the
            // action buttons shown and the rename editor hidden.
            RenameDirectoryVisibility = Visibility.Hidden;
        }
        #endregion

        #region Overrides
        public override string Title
        {
            get { return string.Empty; }
        }
        #endregion

        #region Properties
        public Visibility RenameDirectoryVisibility
        {
            get
            {
                return _renameDirectoryVisibility;
            }
            set
            {
                SetProperty(ref _renameDirectoryVisibility, value);
            }
        }

        public Visibility ActionButtonVisibility
        {
            get
            {
                return _actionButtonVisibility;
            }
            set
            {
                SetProperty(ref _actionButtonVisibility, value);
            }
        }

        public TextBox TbxDirectoryName
        {
            get
            {
                return _tbxDirectoryName;
            }
            set
            {
                SetProperty(ref _tbxDirectoryName, value);
            }
        }

        public string DirectoryName
        {
            get
            {
                return _directoryName;
            }
            set
            {
                SetProperty(ref _directoryName, value);
            }
        }

        public string DirectoryPath
        {
            get
            {
                return _directoryPath;
            }
            set
            {
                SetProperty(ref _directoryPath, value);
            }
        }

        public ListChoice[] Languages
        {
            get
            {
                return _languages ?? (_languages = CultureService.Languages);
            }
        }

        public CultureInfo Language
        {
            get
            {
                return _language;
            }
            set
            {
                if (SetProperty(ref _language, value))
                {
                    CultureService.CurrentCulture = _language;
                    // Only the two-letter code is stored, e.g. "fr" for a French culture. The sync
                    // service is then notified and the settings are written.
                    Settings.Language = _language.TwoLetterISOLanguageName;
                    SyncService.NotifySettingsChanged();
                    SettingsProvider.SaveSettings();
                }
            }
        }
        public string RenameDirectoryTitle
        {
            get
            {
                return string.Format(LocalizedStrings.RenameDirectoryTitle, DirectoryName);
            }
        }

        public string RenameDirectorySubTitle { get; set; }
        #endregion

        #region Commands
        public ICommand BrowseDirectoryPathCommand
        {
            get { return new DelegateCommand(() => BrowseDirectoryPath()); }
        }

        public ICommand RenameDirectoryCommand
        {
            get { return new DelegateCommand(() => RenameDirectory()); }
        }

        public ICommand RenameDirectoryCancelCommand
        {
            get { return new DelegateCommand(() => RenameDirectoryCancel()); }
        }

        public ICommand RenameDirectorySaveCommand
        {
            get { return new DelegateCommand(() => RenameDirectorySave()); }
        }

        #endregion

        #region Utility

        /// <summary>
        /// RenameDirectory and RenameDirectoryCancel swap which of the two panels is shown;
        /// cancelling does not reset DirectoryName.
        /// </summary>
        private void RenameDirectory()
        {
            ActionButtonVisibility = Visibility.Hidden;
            RenameDirectoryVisibility = Visibility.Visible;
        }
        private void RenameDirectoryCancel()
        {
            ActionButtonVisibility = Visibility.Visible;
            RenameDirectoryVisibility = Visibility.Hidden;
        }
        private void RenameDirectorySave()
        {
            // DirectoryPath keeps its trailing backslash, so plain concatenation gives the full
            // target, e.g. "D:\Data\" plus "Photos".
            var destination = DirectoryPath + DirectoryName;
            if (Directory.Exists(destination))
            {
                DialogService.ShowMessage(LocalizedStrings.DirectoryAlreadyExist, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            try
            {
                // If the move throws, the error text is shown and settings stay untouched.
                Directory.Move(Settings.SyncFolder, destination);
            }
            catch (Exception ex)
            {
                DialogService.ShowMessage(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            // Settings.SyncFolder still holds the pre-move path here, so this looks for another
            // member whose stored sync path was that folder.
            var member = Settings.ConnectedMembers?.Members.Where(x => x.UserId != Settings.UserId && x.SyncPath == Settings.SyncFolder).FirstOrDefault();
            if (member != null)
            {
                // If such a member exists, the current user's settings take that member's path,
                // which equals the old folder. The member's record is pointed at the new
                // destination and its directory is disabled. Otherwise the current user's settings
                // follow the moved folder.
                var newpath = member.SyncPath;
                SetSyncFolder(newpath);
                SettingsProvider.UpdatePathOfConnectedMembersInfo(member.UserId, destination);
                SettingsProvider.DisableDirectoryOfConnectedMembersInfo(member.UserId);
            }
            else
            {
                // As after browsing: the member info and the settings follow the moved folder.
                SetSyncFolder(destination);
            }
            Synchronize();
        }
        private void BrowseDirectoryPath()
        {
            string path = string.Empty;
            var folderName = Core.SoftwareInfo.RootFolderName; 
            // PickFolder fills path through ref. Only an explicit true counts, so false or null
            // leave everything unchanged.
            var result = DialogService.PickFolder(ref path, null, LocalizedStrings.SelectNewDirectory, Environment.SpecialFolder.Desktop, true, true);
            if (result == true)
            {
                // The product's root folder name is appended to the chosen parent, and that folder
                // is created if it is missing. No files are moved from the old folder.
                var directory = Path.Combine(path, folderName);
                if (Settings.SyncFolder == directory)
                {
                    DialogService.ShowMessage(LocalizedStrings.CannotSelectSameDirectory, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // IsSyncPathTaken is called with the current user's id, and a match is reported to
                // the user as a folder that belongs to another member.
                if (SettingsProvider.IsSyncPathTaken(Settings.UserId, directory))
                {
                    DialogService.ShowMessage(LocalizedStrings.DirectoryAlreadyTakenByAnotherMember, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                SetSyncFolder(directory);
                Synchronize();
            }
        }
        private void SetSyncFolder(string path)
        {
            // The member info is updated before Settings.SyncFolder changes, and the settings are
            // saved last.
            SettingsProvider.UpdatePathOfConnectedMembersInfo(Settings.UserId, path);
            Settings.SyncFolder = path;
            SettingsProvider.SaveSettings();
        }
        private void Synchronize()
        {
            var loginViewModel = new LoginViewModel();
            // The login view is navigated to before Initialize is called on it.
            NavigationService.NavigateTo(loginViewModel,false);
            loginViewModel.Initialize(true, false);
        }
        #endregion
    }
}
