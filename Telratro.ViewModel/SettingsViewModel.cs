/*
 * Edits a working copy of the application settings that a settings page binds to. Load copies
 * values from Settings into local fields, and property setters flag Modified and, for proxy
 * fields, _proxyChanged. Save writes them back and clears both flags. Saving runs TrySave through
 * TaskHelper.StartNew. It checks the folder, then the proxy, then moves the sync folder, then
 * saves, and Exit runs on the dispatcher only after success. CheckingSettings is true throughout,
 * and OnLeaving blocks navigation while it is set. The view model also handles unlinking the
 * device, update checks and revealing the encryption key.
 */
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.IO;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;
using Pri.LongPath;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
namespace Telratro.ViewModel
{
public class SettingsViewModel : ViewModelBase
{
#region Variables

private bool _autoLogin;
private bool _ignoreDotFiles;
private bool _isDownloadLimited;
private int _downloadLimitKbs;
private bool _isUploadLimited;
private int _uploadLimitKbs;
private CultureInfo _language;
private bool _modified;
private bool _useProxy;
private string _proxyHostName;
private int _proxyPort;
private string _proxyUserName;
private string _proxyPassword;
private string _proxyDomain;
private bool _proxyChanged;
private bool _showAllSettings;
private bool _isProxyTabSelected;
private int _selectedTabIndex;
private string _proxyError;
private bool _launchOnStartup;
private bool _showNotifications;
private string _syncFolderPath;
private bool _checkingUpdate;
private bool _checkingSettings;
private ListChoice[] _languages;
private string _checkingSettingsText;
private string _encryptionKey;
#endregion

#region Constructors

public SettingsViewModel()
{
	// Load must run first so the edits start from the stored settings with Modified cleared.
	Load();

	if (SyncService.IsLoggedIn)
	{
		ShowAllSettings = true;
	}
	else
	{
		IsProxyTabSelected = true;
	}

	// Keeps DownloadingUpdate current while an update downloads.
	Messenger.Default.Subscribe<UpdateDownloadProgressEventArgs>(UpdateDownloadProgress);
}
#endregion

#region Properties

public override string Title
{
	get { return LocalizedStrings.SettingsTitle; }
}

public bool Modified
{
	get { return _modified; }
	set
	{
		// Set directly rather than with |=, because Load and Save must be able to clear it.
		SetProperty(ref _modified, value);
	}
}

public bool AutoLogin
{
	get { return _autoLogin; }
	set
	{
		// Using |= keeps Modified true once any edit occurs; only Load and Save reset it.
		Modified |= SetProperty(ref _autoLogin, value);
	}
}

public bool IgnoreDotFiles
{
	get { return _ignoreDotFiles; }
	set
	{
		Modified |= SetProperty(ref _ignoreDotFiles, value);
	}
}

public bool IsDownloadLimited
{
	get { return _isDownloadLimited; }
	set
	{
		Modified |= SetProperty(ref _isDownloadLimited, value);
	}
}

public int DownloadLimitKbs
{
	get { return _downloadLimitKbs; }
	set
	{
		// The display text is derived from this value, so it is re-announced on every change.
		if (SetProperty(ref _downloadLimitKbs, value))
		{
			OnPropertyChanged("DownloadLimitText");
			Modified = true;
		}
	}
}

public bool IsUploadLimited
{
	get { return _isUploadLimited; }
	set
	{
		Modified |= SetProperty(ref _isUploadLimited, value);
	}
}

public int UploadLimitKbs
{
	get { return _uploadLimitKbs; }
	set
	{
		if (SetProperty(ref _uploadLimitKbs, value))
		{
			OnPropertyChanged("UploadLimitText");
			Modified = true;
		}
	}
}

public CultureInfo Language
{
	get { return _language; }
	set
	{
		Modified |= SetProperty(ref _language, value);
	}
}

public bool UseProxy
{
	get { return _useProxy; }
	set
	{
		// Any proxy edit sets _proxyChanged so CheckProxy tests the proxy on the next save.
		if (SetProperty(ref _useProxy, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public string ProxyHostName
{
	get { return _proxyHostName; }
	set
	{
		if (SetProperty(ref _proxyHostName, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public int ProxyPort
{
	get { return _proxyPort; }
	set
	{
		if (SetProperty(ref _proxyPort, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public string ProxyUserName
{
	get { return _proxyUserName; }
	set
	{
		if (SetProperty(ref _proxyUserName, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public string ProxyPassword
{
	get { return _proxyPassword; }
	set
	{
		if (SetProperty(ref _proxyPassword, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public string ProxyDomain
{
	get { return _proxyDomain; }
	set
	{
		if (SetProperty(ref _proxyDomain, value))
		{
			Modified = true;
			_proxyChanged = true;
		}
	}
}

public bool ShowAllSettings
{
	get { return _showAllSettings; }
	set
	{
		SetProperty(ref _showAllSettings, value);
	}
}

public bool IsProxyTabSelected
{
	get { return _isProxyTabSelected; }
	set
	{
		// Raises the notification even when the value is unchanged, so setting true again from
		// CheckProxy still reaches listeners.
		_isProxyTabSelected = value;
		OnPropertyChanged("IsProxyTabSelected");
	}
}

public int SelectedTabIndex
{
	get { return _selectedTabIndex; }
	set
	{
		// Switching tabs hides any revealed encryption key.
		if (SetProperty(ref _selectedTabIndex, value))
		{
			EncryptionKey = null;
		}
	}
}

public string ProxyError
{
	get { return _proxyError; }
	set
	{
		SetProperty(ref _proxyError, value);
	}
}

public bool LaunchOnStartup
{
	get { return _launchOnStartup; }
	set
	{
		Modified |= SetProperty(ref _launchOnStartup, value);
	}
}


public bool ShowNotifications
{
	get { return _showNotifications; }
	set
	{
		Modified |= SetProperty(ref _showNotifications, value);
	}
}

public string DownloadLimitText
{
	// For a limit of 250 this gives "250" followed by a space and the localized abbreviation.
	get { return String.Format("{0} {1}", DownloadLimitKbs, LocalizedStrings.KiloBytesPerSecondAbbrev); }
}

public string UploadLimitText
{
	get { return String.Format("{0} {1}", UploadLimitKbs, LocalizedStrings.KiloBytesPerSecondAbbrev); }
}

public string LaunchOnStartupText
{
	get
	{
		return StringTemplate.Format
		(
			LocalizedStrings.LaunchOnStartupCaptionFormat, new
				{
					ProductName = SoftwareInfo.ProductName
				}
		);
	}
}

public string ShowNotificationsText
{
	get
	{
		return StringTemplate.Format
		(
			LocalizedStrings.ShowNotificationsCaptionFormat, new
				{
					ProductName = SoftwareInfo.ProductName
				}
		);
	}
}

public string CurrentAccountText
{
	get
	{
		return StringTemplate.Format
		(
			LocalizedStrings.CurrentAccountFormat, new
				{
					UserName = SyncService.LoggedInUserName,
					UserEmail = SyncService.LoggedInUserEmail
				}
		);
	}
}

public string SyncFolderLocationCaption
{
	get
	{
		return StringTemplate.Format
		(
			LocalizedStrings.SyncFolderLocationCaptionFormat, new
				{
					ProductName = SoftwareInfo.ProductName
				}
		);
	}
}

public string SyncFolderPath
{
	get { return _syncFolderPath; }
	set
	{
		Modified |= SetProperty(ref _syncFolderPath, value);
	}
}

public bool CheckingUpdate
{
	get { return _checkingUpdate; }
	set
	{
		if (SetProperty(ref _checkingUpdate, value))
		{
			// Makes WPF re-query CanExecute, so the CheckUpdateCommand enables or disables at
			// once.
			CommandManager.InvalidateRequerySuggested();
		}
	}
}

public bool DownloadingUpdate
{
	// There is no backing field, so UpdateDownloadProgress raises the change notification for this
	// property.
	get { return UpdateManager.IsDownloading; }
}

public bool CheckingSettings
{
	get { return _checkingSettings; }
	set
	{
		SetProperty(ref _checkingSettings, value);
	}
}

public ListChoice[] Languages
{
	// Built on first read and then cached for the lifetime of the view model.
	get { return _languages ?? (_languages = LoadLanguages()); }
}

private ListChoice[] LoadLanguages()
{
	return CultureService.AvailableCultures
		.OrderBy(c => c.NativeName)
		.Select(c => new ListChoice(c, c.NativeName.Capitalize()))
		.ToArray();
}

public string AppVersion
{
	get { return SoftwareInfo.Version.ToShortString(2); }
}

public string CheckingSettingsText
{
	get { return _checkingSettingsText; }
	set
	{
		SetProperty(ref _checkingSettingsText, value);
	}
}

public bool HasVersionNotes
{
	get { return Settings.HasVersionNotes; }
}

public bool CanShowEncryptionKey
{
	get
	{
		if (!SyncService.IsLoggedIn)
		{
			return false;
		}

		// A null AccountInfo yields null, which is not Manual, so the key stays hidden.
		if (SyncService.AccountInfo?.SecurityType != SecurityType.Manual)
		{
			return false;
		}

		return true;
	}
}

public string EncryptionKey
{
	get
	{
		// While no key is revealed, bindings show the localized click-to-show hint instead of an
		// empty value.
		return _encryptionKey != null ? _encryptionKey : LocalizedStrings.ClickToShowEncryptionKeyInfoText;
	}
	set
	{
		if (SetProperty(ref _encryptionKey, value))
		{
			OnPropertyChanged("IsEncryptionKeyVisible");

			// Only a reveal raises EncryptionKeyShown; clearing the key to null raises only the
			// visibility change.
			if (value != null)
			{
				OnEncryptionKeyShown();
			}
		}
	}
}

public bool IsEncryptionKeyVisible
{
	get { return _encryptionKey != null; }
}

public event EventHandler EncryptionKeyShown;

protected virtual void OnEncryptionKeyShown()
{
	var ev = EncryptionKeyShown;
	if (ev != null)
	{
		ev(this, EventArgs.Empty);
	}
}

#endregion

#region Commands

public ICommand OKCommand
{
	// Each read of a command property creates a new DelegateCommand.
	get { return new DelegateCommand(SaveAndExit); }
}

public ICommand CancelCommand
{
	get { return new DelegateCommand(Cancel); }
}

public ICommand UnlinkDeviceCommand
{
	// The command is enabled only while logged in.
	get { return new DelegateCommand(UnlinkDevice, () => SyncService.IsLoggedIn); }
}

public ICommand CheckUpdateCommand
{
	get { return new DelegateCommand(CheckUpdate, CanCheckUpdate); }
}

public ICommand ResetNotificationsCommand
{
	get { return new DelegateCommand(ResetNotifications); }
}

public ICommand MoveSyncFolderCommand
{
	get { return new DelegateCommand(MoveSyncFolder); }
}

public ICommand ShowVersionNotesCommand
{
	get { return new DelegateCommand(ShowVersionNotes); }
}

public ICommand ShowEncryptionKeyCommand
{
	get { return new DelegateCommand(ShowEncryptionKey); }
}

#endregion

private void ShowEncryptionKey()
{
	var passwordPrompt = new PasswordPromptViewModel()
	{
		Prompt = LocalizedStrings.EnterPasswordToShowEncryptionKeyPrompt,
	};

	var result = DialogService.ShowDialog(passwordPrompt);
	// The dialog returns a nullable bool, so a closed or cancelled prompt (false or null) does
	// nothing.
	if (result == true)
	{
		if (passwordPrompt.Password == Settings.Password)
		{
			EncryptionKey = Settings.EncryptionKey;
		}
		else
		{
			DialogService.ShowMessage(LocalizedStrings.WrongPasswordErrorText, null, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}

private void ShowVersionNotes()
{
	var url = new Uri(Settings.ActualServerUri).CombineWith(LocalizedStrings.VersionNotesRelativeUrl);
	ShellService.Run(url.AbsoluteUri);
}

private void MoveSyncFolder()
{
	var warning = StringTemplate.Format
	(
		LocalizedStrings.MoveSyncFolderWarningTextFormat, new
			{
				ProductName = SoftwareInfo.ProductName,
			}
	);

	if (DialogService.ShowMessage(warning, null, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
	{
		return;
	}

	// The picker starts in the parent of the current folder. For a sync folder of D:\Old\Root it
	// starts at D:\Old.
	var path = Path.GetDirectoryName(SyncFolderPath);

	var description = StringTemplate.Format
	(
		LocalizedStrings.SyncFolderTextFormat, new
			{
				ProductName = SoftwareInfo.ProductName,
			}
	);

	var result = DialogService.PickFolder(ref path, null, description, Environment.SpecialFolder.Desktop, true, true);

	if (result == true)
	{
		// Only the editable path changes here; the files move later, when TryMoveSyncFolder runs
		// during save.
		SyncFolderPath = Path.Combine(path, SoftwareInfo.RootFolderName);
	}
}

private void ResetNotifications()
{
	NotificationService.ResetAll();
}

private void Cancel()
{
	// Reloading discards unsaved edits and clears Modified, so OnLeaving does not ask again.
	Load();

	Exit();
}

private void SaveAndExit()
{
	// Set before the background work starts, so OnLeaving cancels navigation until the
	// continuation resets it.
	CheckingSettings = true;

	TaskHelper.StartNew(TrySave)
		.ContinueWith(t =>
		{
			// The continuation runs on DispatcherService.TaskScheduler, so the flag and Exit are
			// handled there.
			CheckingSettings = false;

			if (t.Result)
			{
				Exit();
			}
		}, DispatcherService.TaskScheduler);
}

private bool TrySave()
{
	try
	{
		// Captured before TryMoveSyncFolder, because the move suspends sync and IsSyncEnabled
		// would then read false.
		var wasSyncEnabled = SyncService.IsSyncEnabled;

		if (SettingsProvider.IsSyncPathTaken(Settings.UserId, SyncFolderPath))
		{
			DialogService.ShowMessage("This directory is already taken", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

			return false;
		}

		if (!CheckProxy())
		{
			return false;
		}

		// The steps run in order: path check, proxy check, then folder move. Any failing step
		// returns false before Save, so no settings are written.
		if (!TryMoveSyncFolder())
		{
			// A failed move has suspended sync as well, and the folder stays where it was.
			if (wasSyncEnabled && !SyncService.IsSyncEnabled)
			{
				SyncService.ResumeSync();
			}
			return false;
		}

		Save();

		if (wasSyncEnabled && !SyncService.IsSyncEnabled)
		{
			// Move operations disable the synchronization, so we have to re-enable it
			SyncService.ResumeSync();
		}

		return true;
	}
	finally
	{
		// Clears the progress text on every exit path, including early returns and exceptions.
		CheckingSettingsText = null;
	}
}

private bool TryMoveSyncFolder()
{
	// Nothing moves when the edited path matches the stored folder.
	if (!PathHelper.IsSamePathAs(SyncFolderPath, Settings.SyncFolder))
	{
		CheckingSettingsText = StringTemplate.Format
		(
			LocalizedStrings.MovingSyncFolderTextFormat, new
				{
					ProductName = SoftwareInfo.ProductName
				}
		);

		try
		{
			// Resumed by TrySave after Save or a failed move, and only when sync was enabled
			// beforehand.
			SyncService.SuspendSync();

			// A true result still counts as a successful move. It only adds an informational note
			// that some files remained at the old location.
			if (SyncService.MoveSyncFolder(SyncFolderPath))
			{
				var warning = StringTemplate.Format
				(
					LocalizedStrings.SomeFilesCouldntBeRemovedTextFormat, new
						{
							ProductName = SoftwareInfo.ProductName,
						}
				);

				DialogService.ShowMessage(warning, null, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
		catch
		{
			var warning = StringTemplate.Format
			(
				LocalizedStrings.CantMoveSyncFolderTextFormat, new
					{
						ProductName = SoftwareInfo.ProductName,
					}
			);

			DialogService.ShowMessage(warning, null, MessageBoxButton.OK, MessageBoxImage.Error);

			return false;
		}
	}

	return true;
}

private bool CheckProxy()
{
	// An untouched proxy is not re-tested. A change that turns the proxy off also passes without a
	// connection test.
	if (_proxyChanged)
	{
		CheckingSettingsText = LocalizedStrings.CheckingProxyText;
		ProxyError = null;

		if (UseProxy)
		{
			if (!SyncService.CheckProxy(ProxyHostName, ProxyPort, ProxyUserName, ProxyPassword, ProxyDomain))
			{
				ProxyError = LocalizedStrings.ProxyErrorText;
				// Brings the proxy tab forward so the user sees ProxyError next to the fields.
				IsProxyTabSelected = true;

				return false;
			}
		}
	}

	return true;
}

private void Load()
{
	// Every assignment below goes through a setter and may set Modified and _proxyChanged. Both
	// flags are cleared at the end, so they must stay last.
	SyncFolderPath = Settings.SyncFolder;
	AutoLogin = Settings.AutoLogin;
	// A missing limit shows as 10 with limiting off. Saving writes null back unless limiting is
	// turned on.
	UploadLimitKbs = Settings.UploadLimitKbs ?? 10;
	IsUploadLimited = Settings.UploadLimitKbs.HasValue;
	DownloadLimitKbs = Settings.DownloadLimitKbs ?? 10;
	IsDownloadLimited = Settings.DownloadLimitKbs.HasValue;
	ShowNotifications = Settings.ShowNotifications;
	IgnoreDotFiles = Settings.IgnoreDotFiles;
	Language = GetCurrentCulture();
	UseProxy = Settings.Proxy.UseProxy;
	ProxyHostName = Settings.Proxy.HostName;
	ProxyPort = Settings.Proxy.Port;
	ProxyUserName = Settings.Proxy.UserName;
	ProxyPassword = Settings.Proxy.Password;
	ProxyDomain = Settings.Proxy.Domain;
	LaunchOnStartup = ShellService.LaunchOnStartup;
	// Hides a revealed key whenever the settings are reloaded.
	EncryptionKey = null;

	Modified = false;
	_proxyChanged = false;
}

private void Save()
{
	Settings.SyncFolder = SyncFolderPath;
	// Passes the new folder to SettingsProvider.SaveConnectedMembersInfo along with the user id.
	SettingsProvider.SaveConnectedMembersInfo(Settings.UserId, SyncFolderPath);

	Settings.AutoLogin = AutoLogin;
	// Turning limiting off stores null, and the value shown stays in the field. For example, with
	// IsUploadLimited false and 300 shown, null is saved.
	Settings.UploadLimitKbs = IsUploadLimited ? UploadLimitKbs : (int?)null;
	Settings.DownloadLimitKbs = IsDownloadLimited ? DownloadLimitKbs : (int?)null;
	Settings.ShowNotifications = ShowNotifications;
	Settings.IgnoreDotFiles = IgnoreDotFiles;
	// Only the culture name is stored; GetCurrentCulture resolves it again on the next Load.
	Settings.Language = Language.Name;
	Settings.Proxy.UseProxy = UseProxy;
	Settings.Proxy.HostName = ProxyHostName;
	Settings.Proxy.Port = ProxyPort;
	Settings.Proxy.UserName = ProxyUserName;
	Settings.Proxy.Password = ProxyPassword;
	Settings.Proxy.Domain = ProxyDomain;

	// DispatcherService.Invoke routes the culture switch through the dispatcher, unlike the other
	// assignments.
	DispatcherService.Invoke(() => CultureService.CurrentCulture = Language);
	ShellService.LaunchOnStartup = LaunchOnStartup;
	SyncService.NotifySettingsChanged();
	// SyncService is notified before SettingsProvider.SaveSettings runs.
	SettingsProvider.SaveSettings();
	EncryptionKey = null;

	Modified = false;
	_proxyChanged = false;
}

private CultureInfo GetCurrentCulture()
{
	// The following is needed because switching to Hebrew language changes culture code to "he-IL" instead of "he".

	var culture = Settings.Language.IsNullOrEmpty() ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(Settings.Language);

	// Walks up the parent chain until a supported culture is found or the invariant culture, with
	// an empty name, is reached. For example, de-AT becomes de, then the invariant culture if de
	// is not available.
	while (!CultureService.AvailableCultures.Contains(culture) && !culture.Name.IsNullOrEmpty())
	{
		culture = culture.Parent;
	}

	if (culture.Name.IsNullOrEmpty())
	{
		// When no ancestor is supported, English is used.
		culture = CultureInfo.GetCultureInfo("en");
	}
	
	return culture;
}

public override void OnLeaving(CancelEventArgs e)
{
	// Navigation is refused while a save is in progress.
	if (_checkingSettings)
	{
		e.Cancel = true;

		return;
	}

	// The key is hidden on every leave attempt that passes the save check, even one the user later
	// cancels.
	EncryptionKey = null;

	if (!_modified)
	{
		return;
	}

	var result = DialogService.ShowMessage(LocalizedStrings.SettingsCloseConfirmationText, null, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
	switch (result)
	{
		case MessageBoxResult.Yes:
			// SaveAndExit runs on its own, so this navigation is cancelled. Exit navigates later,
			// and only if the save succeeds.
			SaveAndExit();

			e.Cancel = true;

			break;
		case MessageBoxResult.No:
			// Reverting clears Modified, and the navigation goes ahead.
			Load();
			break;
		case MessageBoxResult.Cancel:
			e.Cancel = true;
			break;
	}
}

private void Exit()
{
	// When GoBack returns null, the window is minimized to the tray instead.
	if (NavigationService.GoBack() == null)
	{
		WindowService.MinimizeToTray();
	}
}

private void UnlinkDevice()
{
	var message = StringTemplate.Format
	(
		LocalizedStrings.UnlinkConfirmationTextFormat, new
			{
				ProductName = SoftwareInfo.ProductName
			}
	);

	var result = DialogService.ShowMessage(message, null, MessageBoxButton.OKCancel);

	if (result == MessageBoxResult.OK)
	{
		try
		{
			SyncService.UnlinkDevice();
		}
		catch (Exception)
		{
			DialogService.ShowMessage(LocalizedStrings.UnknownErrorText, LocalizedStrings.ErrorDialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}

private bool CanCheckUpdate()
{
	// Blocks a second check while one is running or an update is downloading.
	return !_checkingUpdate && !DownloadingUpdate;
}

private void CheckUpdate()
{
	CheckingUpdate = true;

	var feedback = new ManualUpdateCheckFeedbackStrategy(this);

	UpdateHelper.CheckUpdateAsync(feedback, true)
		.ContinueWith(t =>
		{
			if (t.Exception != null)
			{
				// Handle with a predicate that always returns true marks every inner exception
				// handled. The continuation then goes on and resets CheckingUpdate.
				t.Exception.Handle(ex => true);
			}

			CheckingUpdate = false;

		}, DispatcherService.TaskScheduler);
}

private void UpdateDownloadProgress(object sender, UpdateDownloadProgressEventArgs message)
{
	OnPropertyChanged("DownloadingUpdate");
}

/// <summary>
/// Update-check feedback for a check the user starts from the settings page. The returned task
/// tells the updater whether to apply the update.
/// </summary>
private class ManualUpdateCheckFeedbackStrategy : IUpdateFeedbackStrategy
{
	private readonly SettingsViewModel _settingsViewModel;

	public ManualUpdateCheckFeedbackStrategy(SettingsViewModel settingsViewModel)
	{
		_settingsViewModel = settingsViewModel;
	}

	public Task<bool> PromptApplyUpdateAsync(SoftwareUpdateInfo info)
	{
		// A null info means no newer version, so the user is told the app is up to date and the
		// result is false.
		if (info == null)
		{
			_settingsViewModel.DialogService.ShowMessage(LocalizedStrings.CurrentVersionUpToDateText, null, MessageBoxButton.OK, MessageBoxImage.Information);

			return TaskHelper.FromResult(false);
		}

		// A forced update is not offered as a choice. A notification is shown and true is returned
		// without a prompt.
		if (info.ForceUpdate)
		{
			var message = UpdateHelper.GetUpdateAvailableMessage(info, false);

			_settingsViewModel.NotificationService.Notify(message);

			return TaskHelper.FromResult(true); 
		}

		var text = UpdateHelper.GetUpdateAvailableMessage(info, true);
		// Only Yes applies the update; No returns false.
		var res = _settingsViewModel.DialogService.ShowMessage(text, null, MessageBoxButton.YesNo, MessageBoxImage.Question);
		if (res == MessageBoxResult.Yes)
		{
			return TaskHelper.FromResult(true);
		}

		return TaskHelper.FromResult(false);
	}

	public void ShowDownloadProgress(SoftwareUpdateInfo info)
	{
		// Nothing to do, because DownloadingUpdate is refreshed by the UpdateDownloadProgress event handler
	}

	public void ShowError(SoftwareUpdateInfo info, string message)
	{
		_settingsViewModel.DialogService.ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Error);
	}
}
}
}
