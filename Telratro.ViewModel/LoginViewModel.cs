/*
 * Backs the login screen: it holds the email/password form, the language choice and the status and
 * error state the view binds to, and it runs the login on a background task. Initialize loads the
 * stored credentials and can run an update check first; when that check yields false, it
 * re-enables the login command and may log in automatically. Login subscribes to the messenger
 * prompts for account security, encryption key and sync folder only while SyncService.Login runs.
 * CompleteLogin runs on the dispatcher: it unsubscribes, then either carries on after success or
 * turns the failure exception into a status text, a dialog or a timed retry. The nested strategy
 * sends update-check feedback back into this view model.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Exceptions;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;
using Telratro.ViewModel.UiServices;
using NotificationType = Telratro.ViewModel.UiServices.NotificationType;

namespace Telratro.ViewModel
{
	public class LoginViewModel : ViewModelBase
	{
		private string _email;
		private string _password;
		private bool _loginInProgress;
		private bool _checkingUpdate;
		private bool _downloadingUpdate;
		private string _statusMessage;
		private bool _isError;
		private ListChoice[] _languages;
		private CultureInfo _language;
		private bool _useOAuth;

		/// <summary>
		/// Length of the countdown before each retry, shown as one status update per second.
		/// </summary>
		private const int RetryDelayInSeconds = 10;
		/// <summary>
		/// Window, measured from _loginAttemptStart, within which a lost connection triggers
		/// another attempt instead of the offline message.
		/// </summary>
		private readonly TimeSpan MaxRetryDuration = TimeSpan.FromMinutes(10);

		/// <summary>
		/// Set only when LoginInProgress changes from false to true, and cleared when it becomes
		/// false. Retries keep LoginInProgress true, so this stays the time of the first attempt
		/// and the retry window is not extended.
		/// </summary>
		private DateTime? _loginAttemptStart;
		/// <summary>
		/// Remembered so a retry calls Login again with the same interactive mode.
		/// </summary>
		private bool _isInteractive;
		/// <summary>
		/// Inner exception of the last failed login; ResendActivationEmail reads its resend URI.
		/// Each new login attempt clears it.
		/// </summary>
		private Exception _lastError;

		public LoginViewModel()
		{
			// Assigned through the property so the setter's side effects run: it applies the
			// culture, stores it in Settings, notifies the sync service and saves the settings.
			Language = GetCurrentCulture();
			// When account creation succeeds, the handler navigates back here and reloads the
			// stored credentials.
			Messenger.Default.Subscribe<AccountCreationSuccessfulEventArgs>(AccountCreationSuccessful);
		}

		public override string Title
		{
			get { return string.Empty; }
		}

		public string Email
		{
			get { return _email; }
			set { SetProperty(ref _email, value, "Email"); }
		}

		public string Password
		{
			get { return _password; }
			set { SetProperty(ref _password, value, "Password"); }
		}

		public bool LoginInProgress
		{
			get { return _loginInProgress; }
			set
			{
				// LoginVisualState is derived from this flag and two others, so each of their
				// setters raises its change notification.
				if (SetProperty(ref _loginInProgress, value, "LoginInProgress"))
				{
					OnPropertyChanged("LoginVisualState");

					// Passing true again, as a retry does, changes nothing because SetProperty
					// reports no change, so the original start time is kept.
					if (value)
						_loginAttemptStart = DateTime.UtcNow;
					else
						_loginAttemptStart = null;
				}
			}
		}

		public bool CheckingUpdate
		{
			get { return _checkingUpdate; }
			set
			{
				if (SetProperty(ref _checkingUpdate, value, "CheckingUpdate"))
					OnPropertyChanged("LoginVisualState");
			}
		}

		public bool DownloadingUpdate
		{
			get { return _downloadingUpdate; }
			set
			{
				if (SetProperty(ref _downloadingUpdate, value, "DownloadingUpdate"))
					OnPropertyChanged("LoginVisualState");
			}
		}

		public string StatusMessage
		{
			get { return _statusMessage; }
			set { SetProperty(ref _statusMessage, value, "StatusMessage"); }
		}

		public bool IsError
		{
			get { return _isError; }
			set
			{
				if (SetProperty(ref _isError, value, "IsError"))
					OnPropertyChanged("ErrorVisualState");
			}
		}

		public string LoginVisualState
		{
			get
			{
				// "Working" while any of login, update check or update download is active;
				// otherwise the form is editable.
				return (LoginInProgress || CheckingUpdate || DownloadingUpdate)
					? "Working"
					: "FillingForm";
			}
		}

		public string ErrorVisualState
		{
			get { return IsError ? "Error" : "NoError"; }
		}

		public ListChoice[] Languages
		{
			// Built on first access and cached for the lifetime of the view model.
			get { return _languages ?? (_languages = LoadLanguages()); }
		}

		public CultureInfo Language
		{
			get { return _language; }
			set
			{
				if (SetProperty(ref _language, value, "Language"))
				{
					CultureService.CurrentCulture = _language;
					// Only the two-letter code is stored; for example, a culture fr-CA is saved as
					// "fr".
					Settings.Language = _language.TwoLetterISOLanguageName;
					SyncService.NotifySettingsChanged();
					SettingsProvider.SaveSettings();
				}
			}
		}

		public bool CanCreateAccount
		{
			// Account creation is offered only when a sign-up URL is configured.
			get { return !Settings.NewAccountUrl.IsNullOrEmpty(); }
		}

		public bool UseOAuth
		{
			get { return _useOAuth; }
			set { SetProperty(ref _useOAuth, value, "UseOAuth"); }
		}

		public void Initialize(bool autoLogin, bool checkUpdate)
		{
			Email = Settings.Email;
			Password = Settings.Password;
			// OAuth mode is on whenever OAuth settings exist.
			UseOAuth = Settings.OAuth != null;
			// With OAuth, auto-login asked by the caller only proceeds when the stored credentials
			// are complete. Otherwise the user has to start the OAuth flow.
			if (UseOAuth)
				autoLogin = autoLogin && AreCredentialsReady();

			// The window is shown at once unless an automatic login is about to run; Login and its
			// failure paths restore it when needed.
			if (!autoLogin)
				WindowService.Restore();

			// Captured before the update-check text replaces it, so the earlier status comes back
			// when the check yields false.
			string previousStatus = StatusMessage;
			// Without an update check, a task already completed with false lets the same
			// continuation run straight away.
			Task<bool> update = TaskHelper.FromResult(false);
			if (checkUpdate)
			{
				CheckingUpdate = true;
				StatusMessage = LocalizedStrings.CheckingUpdateText;
				update = UpdateHelper.CheckUpdateAsync(new LoginUpdateCheckFeedbackStrategy(this), false);
			}
			// Runs on the dispatcher scheduler so property changes happen on the UI thread. A true
			// result, returned for a forced update, leaves the screen in the checking state and
			// skips the automatic login.
			update.ContinueWith(t =>
			                    {
			                    	if (!t.Result)
			                    	{
			                    		CheckingUpdate = false;
			                    		StatusMessage = previousStatus;
			                    		// The getter builds a new command each time, so this
			                    		// notification makes the bindings fetch a command whose
			                    		// CanLogin is checked again.
			                    		OnPropertyChanged("LoginCommand");

			                    		if (autoLogin)
			                    			Login(false);
			                    	}
			                    }, DispatcherService.TaskScheduler);
		}

		public ICommand CreateAccountCommand
		{
			get { return new DelegateCommand(CreateAccount); }
		}

		public ICommand PasswordForgottenCommand
		{
			get { return new DelegateCommand(PasswordForgotten); }
		}

		public ICommand LoginCommand
		{
			get { return new DelegateCommand(() => Login(true), CanLogin); }
		}

		public ICommand ShowSettingsCommand
		{
			get { return new DelegateCommand(ShowSettings); }
		}

		public ICommand LinkCommand
		{
			get { return new DelegateCommand<string>(OnLinkClicked); }
		}

		private bool AreCredentialsReady()
		{
			// Both values must be non-empty.
			return !Email.IsNullOrEmpty() && !Password.IsNullOrEmpty();
		}

		private void CreateAccount()
		{
			string url = Settings.NewAccountUrl;

			if (!url.IsNullOrEmpty())
				ShellService.Run(url, null, true);
		}

		private void AccountCreationSuccessful(object sender, EventArgs e)
		{
			NavigationService.NavigateTo(this, false);
			// Clearing the history after navigating here leaves this screen as the only entry.
			NavigationService.ClearHistory();
			StatusMessage = LocalizedStrings.AccountCreationSucceeded;
			IsError = false;
			Email = Settings.Email;
			Password = Settings.Password;
		}

		private void PasswordForgotten()
		{
			string url = Settings.ResetPasswordUrl;

			if (!url.IsNullOrEmpty())
				ShellService.Run(url, null, true);
		}

		/// <summary>
		/// Used for the first attempt and for each retry; when CanLogin fails, it only restores the
		/// window.
		/// </summary>
		private void Login(bool interactive)
		{
			_isInteractive = interactive;
			if (CanLogin())
			{
				_lastError = null;
				LoginInProgress = true;
				IsError = false;
				StatusMessage = LocalizedStrings.LoginInProgress;

				// These prompt handlers stay subscribed only until CompleteLogin removes them.
				Messenger.Default.Subscribe<AccountSecurityChoiceEventArgs>(AccountSecurityChoice);
				Messenger.Default.Subscribe<EncryptionKeyPromptEventArgs>(EncryptionKeyPrompt);
				Messenger.Default.Subscribe<SyncFolderChoiceEventArgs>(SyncFolderChoice);

				// Login in a background thread
				TaskHelper.StartNew(() =>
				                    {
				                    	// In OAuth mode with missing credentials, authorization
				                    	// runs first on this background thread; a failure becomes
				                    	// the task's exception and is handled in CompleteLogin.
				                    	if (UseOAuth && !AreCredentialsReady())
				                    		RetrieveOAuthCredentials();

				                    	SyncService.Login(Email, Password, interactive);
				                    }, "Login")
				          .ContinueWith(CompleteLogin, DispatcherService.TaskScheduler);
			}
			else
				WindowService.Restore();
		}

		private void RetrieveOAuthCredentials()
		{
			NetworkCredential credentials = OAuthAuthorizationProvider.AuthorizeAndGetCredentials(new OAuthUIOptions());
			Email = credentials.UserName;
			Password = credentials.Password;
		}

		/// <summary>
		/// Runs on the dispatcher whatever the task's outcome. Success is decided by the sync
		/// service's state, not by whether the task faulted.
		/// </summary>
		private void CompleteLogin(Task t)
		{
			Messenger.Default.Unsubscribe<AccountSecurityChoiceEventArgs>(AccountSecurityChoice);
			Messenger.Default.Unsubscribe<EncryptionKeyPromptEventArgs>(EncryptionKeyPrompt);
			Messenger.Default.Unsubscribe<SyncFolderChoiceEventArgs>(SyncFolderChoice);
			// Cleared first, so branches that set no text, such as cancellation, leave the status
			// empty.
			StatusMessage = "";

			if (SyncService.IsLoggedIn && SyncService.AccountInfo != null)
			{
				// Clearing LoginInProgress also resets _loginAttemptStart.
				LoginInProgress = false;
				StatusMessage = LocalizedStrings.LoginSucceeded;

				// The rename-directory screen takes precedence: resuming sync, the success message
				// and the update manager are then skipped.
				if (SyncService.DisplayRenameDirectory)
				{
					NavigationService.NavigateTo(new RenameDirectoryViewModel(), true);
				}
				else
				{
					// If synchronization was stopped when application last closed, resumes it now.
					if (Settings.IsSyncEnabled && !SyncService.DisplayRenameDirectory)
						SyncService.ResumeSync();

					OnLoginSuccessful();
					
					// Started only after the success message has been posted.
					UpdateManager.Start();
				}
			}
			else
			{
				IsError = true;
				// Null when the task did not fault; a login that returned without being logged in
				// then reaches the last branch and sets no status text.
				Exception innerException = t.Exception?.InnerException;
				_lastError = innerException;

				if (innerException is AccountNotConfirmedException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					// The hyperlink is named ResendActivationEmail, the same name that
					// OnLinkClicked handles. The dialog callback resends the email and returns OK.
					string message = string.Format(
						"{0} <Hyperlink Name=\"ResendActivationEmail\">{1}</Hyperlink>",
						LocalizedStrings.AccountNotConfirmedErrorText,
						LocalizedStrings.ActivationEmailNotReceivedLinkText);
					DialogService.ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Asterisk,
					                          _ => { ResendActivationEmail();
					                          		 return MessageBoxResult.OK; }, true);
					StatusMessage = message;
				}
				else if (innerException is DeviceNotConfirmedException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					DialogService.ShowMessage(LocalizedStrings.ConfirmDeviceDialogText, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					StatusMessage = LocalizedStrings.ConfirmDeviceDialogText;
				}
				else if (innerException is TooManyDevicesException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					DialogService.ShowMessage(LocalizedStrings.TooManyDevicesErrorText, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					StatusMessage = LocalizedStrings.TooManyDevicesErrorText;
				}
				else if (innerException is AccountLockedException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					DialogService.ShowMessage(LocalizedStrings.ServerException_User_AccountLocked, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					StatusMessage = LocalizedStrings.ServerException_User_AccountLocked;
				}
				else if (innerException is PaymentDefaultException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					StatusMessage = LocalizedStrings.AccountSuspendedPaymentRequiredText;
					// The anonymous object supplies ProductName to the template.
					string message = StringTemplate.Format(LocalizedStrings.PaymentDefaultMessageFormat, new { SoftwareInfo.ProductName });
					DialogService.ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					StatusMessage = message;
				}
				else if (innerException is AuthenticationException)
				{
					LoginInProgress = false;
					WindowService.Restore();
					var ex = (AuthenticationException)innerException;
					string text = LocalizedStrings.InvalidEmailOrPassword;
					// Nullable arithmetic: if either count is null, the result is null and no
					// count is appended. For example, max 5 and attempts 3 gives "2"; attempts 6
					// gives -1, which is clamped to 0.
					var remainingAttempts = ex.MaxLoginAttempts - ex.LoginAttempts;

					if (remainingAttempts != null)
					{
						remainingAttempts = Math.Max(0, remainingAttempts.Value);
						text += " " + string.Format(LocalizedStrings.AttemptsRemainingTextFormat, remainingAttempts);
					}

					StatusMessage = text;

					// Clearing the credentials makes AreCredentialsReady false, so the next login
					// runs OAuth authorization again.
					if (UseOAuth)
					{
						Email = string.Empty;
						Password = string.Empty;
					}
				}
				else if (innerException is ConnectionLostException)
				{
					// For example, an attempt that started 3 minutes ago counts down and retries,
					// while one started 11 minutes ago shows the offline text. LoginInProgress
					// stays true during the countdown.
					bool retry = false;
					if (_loginAttemptStart != null &&
					    (DateTime.UtcNow - _loginAttemptStart.Value) < MaxRetryDuration)
					{
						retry = true;
					}

					if (retry)
					{
						RetryAfterCountdown();
					}
					else
					{
						LoginInProgress = false;
						StatusMessage = LocalizedStrings.OfflineText;
						WindowService.Restore();
					}
				}
				else if (UseOAuth && innerException is OAuthAuthorizationException)
				{
					LoginInProgress = false;
					StatusMessage = LocalizedStrings.OAuthLoginFailed;
					WindowService.Restore();
				}
				else if (innerException is OperationCanceledException)
				{
					LoginInProgress = false;
					WindowService.Restore();
				}
				else
				{
					LoginInProgress = false;
					// The generic error text is shown only when an exception exists.
					if (innerException != null)
					{
						StatusMessage = LocalizedStrings.UnknownErrorText;
					}
					WindowService.Restore();
				}
			}
		}

		private void RetryAfterCountdown()
		{
			// The countdown blocks a background thread; the retry then calls Login on the
			// dispatcher, which checks CanLogin again.
			TaskHelper.StartNew(RetryCountdown)
			          .ContinueWith(_ => Login(_isInteractive), DispatcherService.TaskScheduler);
		}

		private void RetryCountdown()
		{
			// Counts from 10 down to 1, sleeping one second per step, so the retry starts about
			// ten seconds later.
			for (int i = RetryDelayInSeconds; i > 0; i--)
			{
				StatusMessage = LocalizedStrings.ServerUnreachableText + Environment.NewLine +
				                string.Format(LocalizedStrings.RetryingCountdownTextFormat, i);
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Overridable hook; by default it posts LoginSuccessfulEventArgs through the messenger.
		/// </summary>
		protected virtual void OnLoginSuccessful()
		{
			Messenger.Default.Post(this, new LoginSuccessfulEventArgs());
		}

		public bool CanLogin()
		{
			// OAuth mode always allows login, because missing credentials are fetched during the
			// attempt.
			return UseOAuth || AreCredentialsReady();
		}

		private void ShowSettings()
		{
			NavigationService.NavigateTo(new SettingsViewModel(), true);
		}

		private ListChoice[] LoadLanguages()
		{
			// Sorted by native name, with the display text capitalized.
			return CultureService.AvailableCultures
			                     .OrderBy(c => c.NativeName)
			                     .Select(c => new ListChoice(c, c.NativeName.Capitalize()))
			                     .ToArray();
		}

		private CultureInfo GetCurrentCulture()
		{
			CultureInfo culture = Settings.Language.IsNullOrEmpty()
			                      	? CultureInfo.CurrentUICulture
			                      	: CultureInfo.GetCultureInfo(Settings.Language);

			// Walks up the parent chain until an available culture is found; for example, fr-CA
			// becomes fr. The invariant culture has an empty name, which ends the loop.
			while (!CultureService.AvailableCultures.Contains(culture) && !culture.Name.IsNullOrEmpty())
			{
				culture = culture.Parent;
			}

			// Reached when no ancestor is available; English is then used.
			if (culture.Name.IsNullOrEmpty())
				culture = CultureInfo.GetCultureInfo("en");

			return culture;
		}

		private void SyncFolderChoice(object sender, SyncFolderChoiceEventArgs e)
		{
			var vm = new SyncFolderChoiceViewModel();
			bool? result = DialogService.ShowDialog(vm);
			// Only a dialog result of true marks the event handled; cancelling leaves the sender's
			// values unchanged.
			if (result == true)
			{
				e.Handled = true;
				e.SyncFolderPath = vm.SyncFolderPath;
			}
		}

		private void EncryptionKeyPrompt(object sender, EncryptionKeyPromptEventArgs e)
		{
			var vm = new PassPhrasePromptViewModel();
			// Pre-filled with the key and invalid flag the sender supplied, so a rejected key can
			// be corrected.
			vm.PassPhrase = e.EncryptionKey;
			vm.KeyIsInvalid = e.KeyIsInvalid;
			bool? result = DialogService.ShowDialog(vm);
			if (result == true)
			{
				e.Handled = true;
				e.EncryptionKey = vm.PassPhrase;
			}
		}

		private void AccountSecurityChoice(object sender, AccountSecurityChoiceEventArgs e)
		{
			// Any error from a previous choice is shown before the choice dialog opens again.
			if (!e.ErrorText.IsNullOrEmpty())
				DialogService.ShowMessage(e.ErrorText, null, MessageBoxButton.OK, MessageBoxImage.Error);

			var vm = new PassPhraseChoiceViewModel();
			vm.SecurityType = e.SecurityType;
			vm.CustomKey = e.EncryptionKey;
			bool? result = DialogService.ShowDialog(vm);
			if (result == true)
			{
				e.Handled = true;
				e.SecurityType = vm.SecurityType;
				e.EncryptionKey = vm.CustomKey;
			}
		}

		private void OnLinkClicked(string name)
		{
			// Only this link name is handled; any other name is ignored.
			switch (name)
			{
				case "ResendActivationEmail":
					ResendActivationEmail();
					break;
			}
		}

		private void ResendActivationEmail()
		{
			var ex = _lastError as AccountNotConfirmedException;

			// Acts only after an AccountNotConfirmedException failure that carried a resend URI.
			if (ex != null && !ex.ResendValidationRelativeUri.IsNullOrEmpty())
			{
				TaskHelper.StartNew(() => SyncService.ResendActivationEmail(ex.ResendValidationRelativeUri))
				          .ContinueWith(t =>
				                        {
				                        	// The result dialog is shown on the dispatcher after
				                        	// the background request finishes.
				                        	if (t.IsFaulted)
				                        	{
				                        		DialogService.ShowMessage(LocalizedStrings.UnknownErrorText, null, MessageBoxButton.OK, MessageBoxImage.Error);
				                        	}
				                        	else
				                        	{
				                        		DialogService.ShowMessage(LocalizedStrings.ActivationEmailSentText, null, MessageBoxButton.OK, MessageBoxImage.None);
				                        	}
				                        }, DispatcherService.TaskScheduler);
			}
		}

		/// <summary>
		/// Receives the update checker's callbacks and reflects them in the owning login view
		/// model's state and notifications.
		/// </summary>
		public class LoginUpdateCheckFeedbackStrategy : IUpdateFeedbackStrategy
		{
			private readonly LoginViewModel _loginViewModel;

			public LoginUpdateCheckFeedbackStrategy(LoginViewModel loginViewModel)
			{
				_loginViewModel = loginViewModel;
			}

			public Task<bool> PromptApplyUpdateAsync(SoftwareUpdateInfo info)
			{
				// No update information means no update, and the login flow continues.
				if (info == null)
					return TaskHelper.FromResult(false);

				Action userActionToDo;
				Task<bool> result;
				
				// A forced update returns true, which keeps Initialize from logging in; clicking
				// the notification only restores the window.
				if (info.ForceUpdate)
				{
					userActionToDo = () => ServiceLocator.Instance.GetService<IWindowService>().Restore();
					result = TaskHelper.FromResult(true);
				}
				else
				{
					// An optional update returns false at once so login continues. Clicking the
					// notification asks Yes/No and, on Yes, applies the update in the background
					// with this strategy as feedback.
					result = TaskHelper.FromResult(false);
					userActionToDo = () =>
					                   {
					                   	string message = UpdateHelper.GetUpdateAvailableMessage(info, true);
					                   	if (_loginViewModel.DialogService.ShowMessage(message, null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					                   	{
					                   		TaskHelper.StartNew(() => UpdateHelper.TryApplyUpdate(info, this));
					                   	}
					                   };
				}

				string notificationText = UpdateHelper.GetUpdateAvailableMessage(info, false);
				_loginViewModel.NotificationService.Notify(notificationText, NotificationType.Info, null, true, userActionToDo, null, 10000);

				return result;
			}

			public void ShowDownloadProgress(SoftwareUpdateInfo info)
			{
				var syncService = ServiceLocator.Instance.GetService<ISyncService>();

				// When logged in, progress is shown on the settings screen's first tab, reusing
				// the settings view model if it is already current; otherwise the login screen
				// switches to its downloading state.
				if (syncService.IsLoggedIn)
				{
					var navigationService = ServiceLocator.Instance.GetService<INavigationService>();
					var windowService = ServiceLocator.Instance.GetService<IWindowService>();
					var settingsViewModel = navigationService.Current as SettingsViewModel;
					if (settingsViewModel == null)
						navigationService.NavigateTo(settingsViewModel = new SettingsViewModel(), true);

					settingsViewModel.SelectedTabIndex = 0;
					windowService.Restore();
				}
				else
				{
					_loginViewModel.StatusMessage = LocalizedStrings.DownloadingUpdateText;
					_loginViewModel.DownloadingUpdate = true;
				}
			}

			public void ShowError(SoftwareUpdateInfo info, string message)
			{
				// Clearing the flag lets the visual state return to the form unless login or the
				// update check is still active.
				_loginViewModel.DownloadingUpdate = false;
				_loginViewModel.NotificationService.Notify(message, NotificationType.Error);
			}
		}
	}
}
