namespace Telratro.Localization {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    /// <remarks>
    ///   One property per text that the code reads by name, from LocalizedStrings.resx. The keys the
    ///   code builds at run time ("UnsyncedCause_" + cause, "SyncActionKind_" + kind [+ "_" + direction],
    ///   "EnumType_Member") are in the same .resx and are read through <see cref="LocalizationHelper.GetString"/>.
    /// </remarks>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizedStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizedStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Telratro.Localization.LocalizedStrings", typeof(LocalizedStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anyone who has this link can download {name}..
        /// </summary>
        public static string AccessLinkDescriptionFormat {
            get {
                return ResourceManager.GetString("AccessLinkDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Access link.
        /// </summary>
        public static string AccessLinkTitle {
            get {
                return ResourceManager.GetString("AccessLinkTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The account could not be created..
        /// </summary>
        public static string AccountCreationFailed {
            get {
                return ResourceManager.GetString("AccountCreationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account has been created..
        /// </summary>
        public static string AccountCreationSucceeded {
            get {
                return ResourceManager.GetString("AccountCreationSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is not activated yet. Please click the link in the activation email..
        /// </summary>
        public static string AccountNotConfirmedErrorText {
            get {
                return ResourceManager.GetString("AccountNotConfirmedErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is suspended until a payment is received..
        /// </summary>
        public static string AccountSuspendedPaymentRequiredText {
            get {
                return ResourceManager.GetString("AccountSuspendedPaymentRequiredText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send the activation email again.
        /// </summary>
        public static string ActivationEmailNotReceivedLinkText {
            get {
                return ResourceManager.GetString("ActivationEmailNotReceivedLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The activation email has been sent again..
        /// </summary>
        public static string ActivationEmailSentText {
            get {
                return ResourceManager.GetString("ActivationEmailSentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analyzing files....
        /// </summary>
        public static string AnalyzingToolTip {
            get {
                return ResourceManager.GetString("AnalyzingToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to rename your sync folder from {lastSyncFolderName} to {newSyncFolderName}?.
        /// </summary>
        public static string AppNameChangedPromptChangeSyncFolderNameTextFormat {
            get {
                return ResourceManager.GetString("AppNameChangedPromptChangeSyncFolderNameTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {PreviousName} is now called {ProductName}..
        /// </summary>
        public static string AppNameChangedTextFormat {
            get {
                return ResourceManager.GetString("AppNameChangedTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempts remaining: {0}..
        /// </summary>
        public static string AttemptsRemainingTextFormat {
            get {
                return ResourceManager.GetString("AttemptsRemainingTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} can import the photos and videos of this device each time it is connected..
        /// </summary>
        public static string AutoImportDescriptionFormat {
            get {
                return ResourceManager.GetString("AutoImportDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} creates and keeps the encryption key for you..
        /// </summary>
        public static string AutoKeyDescriptionFormat {
            get {
                return ResourceManager.GetString("AutoKeyDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to bytes.
        /// </summary>
        public static string BytesWord {
            get {
                return ResourceManager.GetString("BytesWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to B.
        /// </summary>
        public static string ByteSymbol {
            get {
                return ResourceManager.GetString("ByteSymbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to byte.
        /// </summary>
        public static string ByteWord {
            get {
                return ResourceManager.GetString("ByteWord", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string CancelActionText {
            get {
                return ResourceManager.GetString("CancelActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancelling....
        /// </summary>
        public static string CancellingText {
            get {
                return ResourceManager.GetString("CancellingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please choose a folder other than the current one..
        /// </summary>
        public static string CannotSelectSameDirectory {
            get {
                return ResourceManager.GetString("CannotSelectSameDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} could not move the sync folder..
        /// </summary>
        public static string CantMoveSyncFolderTextFormat {
            get {
                return ResourceManager.GetString("CantMoveSyncFolderTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least one item must be shared..
        /// </summary>
        public static string CantRemoveLastSharedItemText {
            get {
                return ResourceManager.GetString("CantRemoveLastSharedItemText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking the proxy settings....
        /// </summary>
        public static string CheckingProxyText {
            get {
                return ResourceManager.GetString("CheckingProxyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Checking for updates....
        /// </summary>
        public static string CheckingUpdateText {
            get {
                return ResourceManager.GetString("CheckingUpdateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Click here to show your encryption key..
        /// </summary>
        public static string ClickToShowEncryptionKeyInfoText {
            get {
                return ResourceManager.GetString("ClickToShowEncryptionKeyInfoText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        public static string CloseActionText {
            get {
                return ResourceManager.GetString("CloseActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This device must be confirmed. Please follow the instructions in the email you received..
        /// </summary>
        public static string ConfirmDeviceDialogText {
            get {
                return ResourceManager.GetString("ConfirmDeviceDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {filename} (conflict on {machineName}){iteration}.
        /// </summary>
        public static string ConflictFileNameFormat {
            get {
                return ResourceManager.GetString("ConflictFileNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The connection to the server was lost..
        /// </summary>
        public static string ConnectionLostError {
            get {
                return ResourceManager.GetString("ConnectionLostError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A required update of {ApplicationName} is available: version {NewVersion}..
        /// </summary>
        public static string CriticalUpdateAvailableNotificationTextFormat {
            get {
                return ResourceManager.GetString("CriticalUpdateAvailableNotificationTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A required update of {ApplicationName} is available. You have version {OldVersion}; version {NewVersion} must be installed to go on..
        /// </summary>
        public static string CriticalUpdateAvailableTextFormat {
            get {
                return ResourceManager.GetString("CriticalUpdateAvailableTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signed in as {UserName} ({UserEmail}).
        /// </summary>
        public static string CurrentAccountFormat {
            get {
                return ResourceManager.GetString("CurrentAccountFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have the latest version..
        /// </summary>
        public static string CurrentVersionUpToDateText {
            get {
                return ResourceManager.GetString("CurrentVersionUpToDateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting {RelativePath} on this computer.
        /// </summary>
        public static string DeleteLocalDescriptionFormat {
            get {
                return ResourceManager.GetString("DeleteLocalDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting {RelativePath} on the server.
        /// </summary>
        public static string DeleteRemoteDescriptionFormat {
            get {
                return ResourceManager.GetString("DeleteRemoteDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This device has been unlinked from your account. Sign in again to use {ProductName} on it..
        /// </summary>
        public static string DeviceDissociatedTextFormat {
            get {
                return ResourceManager.GetString("DeviceDissociatedTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A folder with this name already exists..
        /// </summary>
        public static string DirectoryAlreadyExist {
            get {
                return ResourceManager.GetString("DirectoryAlreadyExist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This folder is already used by another member..
        /// </summary>
        public static string DirectoryAlreadyTakenByAnotherMember {
            get {
                return ResourceManager.GetString("DirectoryAlreadyTakenByAnotherMember", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is not enough space on the disk..
        /// </summary>
        public static string DiskFullErrorText {
            get {
                return ResourceManager.GetString("DiskFullErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading {RelativePath}.
        /// </summary>
        public static string DownloadDescriptionFormat {
            get {
                return ResourceManager.GetString("DownloadDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Downloading the update....
        /// </summary>
        public static string DownloadingUpdateText {
            get {
                return ResourceManager.GetString("DownloadingUpdateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update could not be downloaded..
        /// </summary>
        public static string DownloadUpdateErrorText {
            get {
                return ResourceManager.GetString("DownloadUpdateErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter an email address..
        /// </summary>
        public static string EmailIsMandatory {
            get {
                return ResourceManager.GetString("EmailIsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to permanently delete the files in the {ProductName} recycle bin?.
        /// </summary>
        public static string EmptyRecycleBinConfirmationTextFormat {
            get {
                return ResourceManager.GetString("EmptyRecycleBinConfirmationTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter your password to show your encryption key..
        /// </summary>
        public static string EnterPasswordToShowEncryptionKeyPrompt {
            get {
                return ResourceManager.GetString("EnterPasswordToShowEncryptionKeyPrompt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string ErrorDialogTitle {
            get {
                return ResourceManager.GetString("ErrorDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The files could not be shared..
        /// </summary>
        public static string ErrorSharingFiles {
            get {
                return ResourceManager.GetString("ErrorSharingFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Events.
        /// </summary>
        public static string EventsCenterDialogTitle {
            get {
                return ResourceManager.GetString("EventsCenterDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The recycle bin could not be emptied..
        /// </summary>
        public static string FailedToEmptyRecycleBinErrorText {
            get {
                return ResourceManager.GetString("FailedToEmptyRecycleBinErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Feedback on {ProductName}.
        /// </summary>
        public static string FeedbackEmailSubject {
            get {
                return ResourceManager.GetString("FeedbackEmailSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  (premium account).
        /// </summary>
        public static string FeedbackEmailSubjectPremiumSuffix {
            get {
                return ResourceManager.GetString("FeedbackEmailSubjectPremiumSuffix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file has been shared..
        /// </summary>
        public static string FileSharedSuccessfully {
            get {
                return ResourceManager.GetString("FileSharedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The files have been shared..
        /// </summary>
        public static string FilesSharedSuccessfully {
            get {
                return ResourceManager.GetString("FilesSharedSuccessfully", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter your first name..
        /// </summary>
        public static string FirstNameIsMandatory {
            get {
                return ResourceManager.GetString("FirstNameIsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to from another device.
        /// </summary>
        public static string FromAnotherDevice {
            get {
                return ResourceManager.GetString("FromAnotherDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} keeps the files of your sync folder up to date on all your devices..
        /// </summary>
        public static string GuidedTourStep1DescriptionRichText {
            get {
                return ResourceManager.GetString("GuidedTourStep1DescriptionRichText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Right-click a file in your sync folder to share it with {ProductName}..
        /// </summary>
        public static string GuidedTourStep2DescriptionText {
            get {
                return ResourceManager.GetString("GuidedTourStep2DescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {ProductName} icon in the notification area shows the sync status and opens the menu..
        /// </summary>
        public static string GuidedTourStep3DescriptionRichText {
            get {
                return ResourceManager.GetString("GuidedTourStep3DescriptionRichText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import cancelled: {CopiedFiles} of {TotalFiles} files imported..
        /// </summary>
        public static string ImportCancelledTextFormat {
            get {
                return ResourceManager.GetString("ImportCancelledTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Importing photos and videos....
        /// </summary>
        public static string ImportingMediaFilesText {
            get {
                return ResourceManager.GetString("ImportingMediaFilesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {CopiedFiles} of {TotalFiles} files copied.
        /// </summary>
        public static string ImportProgressFormat {
            get {
                return ResourceManager.GetString("ImportProgressFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {CopiedFiles} files imported..
        /// </summary>
        public static string ImportSuccessfulTextFormat {
            get {
                return ResourceManager.GetString("ImportSuccessfulTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to in the shared folder {Name}.
        /// </summary>
        public static string InSharedFolderFormat {
            get {
                return ResourceManager.GetString("InSharedFolderFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The update could not be installed..
        /// </summary>
        public static string InstallUpdateErrorText {
            get {
                return ResourceManager.GetString("InstallUpdateErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid email or password..
        /// </summary>
        public static string InvalidEmailOrPassword {
            get {
                return ResourceManager.GetString("InvalidEmailOrPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Invalid user name or password..
        /// </summary>
        public static string InvalidUserNameOrPasswordErrorText {
            get {
                return ResourceManager.GetString("InvalidUserNameOrPasswordErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to KB/s.
        /// </summary>
        public static string KiloBytesPerSecondAbbrev {
            get {
                return ResourceManager.GetString("KiloBytesPerSecondAbbrev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter your last name..
        /// </summary>
        public static string LastNameIsMandatory {
            get {
                return ResourceManager.GetString("LastNameIsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start {ProductName} when Windows starts.
        /// </summary>
        public static string LaunchOnStartupCaptionFormat {
            get {
                return ResourceManager.GetString("LaunchOnStartupCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signing in....
        /// </summary>
        public static string LoginInProgress {
            get {
                return ResourceManager.GetString("LoginInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signed in..
        /// </summary>
        public static string LoginSucceeded {
            get {
                return ResourceManager.GetString("LoginSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The two keys do not match..
        /// </summary>
        public static string ManualKeyConfirmationDoesntMatch {
            get {
                return ResourceManager.GetString("ManualKeyConfirmationDoesntMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter an encryption key..
        /// </summary>
        public static string ManualKeyIsMandatory {
            get {
                return ResourceManager.GetString("ManualKeyIsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The key must contain letters and also digits or accented letters..
        /// </summary>
        public static string ManualKeyPolicyCategories {
            get {
                return ResourceManager.GetString("ManualKeyPolicyCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The key must have at least 10 characters..
        /// </summary>
        public static string ManualKeyPolicyLength {
            get {
                return ResourceManager.GetString("ManualKeyPolicyLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password can have at most 30 characters..
        /// </summary>
        public static string MaxPasswordLength {
            get {
                return ResourceManager.GetString("MaxPasswordLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moving {OldRelativePath} to {NewRelativePath}.
        /// </summary>
        public static string MoveLocalDescriptionFormat {
            get {
                return ResourceManager.GetString("MoveLocalDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} stops synchronizing while the sync folder is moved. Do you want to go on?.
        /// </summary>
        public static string MoveSyncFolderWarningTextFormat {
            get {
                return ResourceManager.GetString("MoveSyncFolderWarningTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} is moving the sync folder....
        /// </summary>
        public static string MovingSyncFolderTextFormat {
            get {
                return ResourceManager.GetString("MovingSyncFolderTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have a new message. Click here to read it..
        /// </summary>
        public static string NewCrmMessage {
            get {
                return ResourceManager.GetString("NewCrmMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Next.
        /// </summary>
        public static string NextActionText {
            get {
                return ResourceManager.GetString("NextActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No.
        /// </summary>
        public static string NoButtonText {
            get {
                return ResourceManager.GetString("NoButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No event matches the filter..
        /// </summary>
        public static string NoMatchingNotificationText {
            get {
                return ResourceManager.GetString("NoMatchingNotificationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No events..
        /// </summary>
        public static string NoNotificationText {
            get {
                return ResourceManager.GetString("NoNotificationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is not a valid email address..
        /// </summary>
        public static string NotAValidEmail {
            get {
                return ResourceManager.GetString("NotAValidEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is nothing to import..
        /// </summary>
        public static string NothingToImportText {
            get {
                return ResourceManager.GetString("NothingToImportText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not signed in.
        /// </summary>
        public static string NotLoggedInToolTip {
            get {
                return ResourceManager.GetString("NotLoggedInToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {FileName} was not transferred because access to it is denied..
        /// </summary>
        public static string NotTransfered_AccessDeniedTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_AccessDeniedTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {FileName} was not transferred because it is too large..
        /// </summary>
        public static string NotTransfered_FileTooLargeTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_FileTooLargeTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {FileName} was not transferred because its name contains characters that are not allowed..
        /// </summary>
        public static string NotTransfered_InvalidPathCharsTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_InvalidPathCharsTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Name} was not transferred because there is not enough storage space..
        /// </summary>
        public static string NotTransfered_NotEnoughSpaceTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_NotEnoughSpaceTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {FileName} was not transferred because its path is too long..
        /// </summary>
        public static string NotTransfered_PathTooLongTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_PathTooLongTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Name} was not transferred because your storage quota is exceeded..
        /// </summary>
        public static string NotTransfered_QuotaExceededTextFormat {
            get {
                return ResourceManager.GetString("NotTransfered_QuotaExceededTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign-in failed..
        /// </summary>
        public static string OAuthLoginFailed {
            get {
                return ResourceManager.GetString("OAuthLoginFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are offline..
        /// </summary>
        public static string OfflineText {
            get {
                return ResourceManager.GetString("OfflineText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string OKActionText {
            get {
                return ResourceManager.GetString("OKActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Name} was added or changed {Origin}..
        /// </summary>
        public static string OneItemAddedOrModifiedNotificationFormat {
            get {
                return ResourceManager.GetString("OneItemAddedOrModifiedNotificationFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Name} was deleted {Origin}..
        /// </summary>
        public static string OneItemDeletedNotificationFormat {
            get {
                return ResourceManager.GetString("OneItemDeletedNotificationFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Name} was moved {ChangeOrigin}..
        /// </summary>
        public static string OneItemMovedNotificationFormat {
            get {
                return ResourceManager.GetString("OneItemMovedNotificationFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {OldName} was renamed to {NewName} {ChangeOrigin}..
        /// </summary>
        public static string OneItemRenamedNotificationFormat {
            get {
                return ResourceManager.GetString("OneItemRenamedNotificationFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open the {ProductName} folder.
        /// </summary>
        public static string OpenSyncFolderActionTextFormat {
            get {
                return ResourceManager.GetString("OpenSyncFolderActionTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Open the {ProductName} website.
        /// </summary>
        public static string OpenWebSiteActionTextFormat {
            get {
                return ResourceManager.GetString("OpenWebSiteActionTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your password has changed. Please sign in again..
        /// </summary>
        public static string PasswordChangedText {
            get {
                return ResourceManager.GetString("PasswordChangedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The passwords do not match..
        /// </summary>
        public static string PasswordConfirmationDoesntMatch {
            get {
                return ResourceManager.GetString("PasswordConfirmationDoesntMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a password..
        /// </summary>
        public static string PasswordIsMandatory {
            get {
                return ResourceManager.GetString("PasswordIsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password must contain at least three kinds of characters: lower-case letters, upper-case letters, digits, other characters..
        /// </summary>
        public static string PasswordPolicyCategories {
            get {
                return ResourceManager.GetString("PasswordPolicyCategories", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password must have at least 8 characters..
        /// </summary>
        public static string PasswordPolicyLength {
            get {
                return ResourceManager.GetString("PasswordPolicyLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your {ProductName} account is suspended because a payment is missing..
        /// </summary>
        public static string PaymentDefaultMessageFormat {
            get {
                return ResourceManager.GetString("PaymentDefaultMessageFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {PendingTransfers} transfers pending.
        /// </summary>
        public static string PendingTransfersFormat {
            get {
                return ResourceManager.GetString("PendingTransfersFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The proxy server needs a user name and password..
        /// </summary>
        public static string ProxyCredentialsPromptFormat {
            get {
                return ResourceManager.GetString("ProxyCredentialsPromptFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The proxy server could not be reached..
        /// </summary>
        public static string ProxyErrorText {
            get {
                return ResourceManager.GetString("ProxyErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Up to date.
        /// </summary>
        public static string ReadyToolTip {
            get {
                return ResourceManager.GetString("ReadyToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files deleted from your {ProductName} folder are kept in the recycle bin..
        /// </summary>
        public static string RecycleBinInfoNotificationTextFormat {
            get {
                return ResourceManager.GetString("RecycleBinInfoNotificationTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose a new name for the folder {0}..
        /// </summary>
        public static string RenameDirectorySubTitle {
            get {
                return ResourceManager.GetString("RenameDirectorySubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rename {0}.
        /// </summary>
        public static string RenameDirectoryTitle {
            get {
                return ResourceManager.GetString("RenameDirectoryTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Renaming {OldRelativePath} to {NewRelativePath}.
        /// </summary>
        public static string RenameLocalDescriptionFormat {
            get {
                return ResourceManager.GetString("RenameLocalDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrying in {0} seconds....
        /// </summary>
        public static string RetryingCountdownTextFormat {
            get {
                return ResourceManager.GetString("RetryingCountdownTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Retrying....
        /// </summary>
        public static string RetryingTooltip {
            get {
                return ResourceManager.GetString("RetryingTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Looking for photos and videos....
        /// </summary>
        public static string ScanningMediaFilesText {
            get {
                return ResourceManager.GetString("ScanningMediaFilesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select a new folder..
        /// </summary>
        public static string SelectNewDirectory {
            get {
                return ResourceManager.GetString("SelectNewDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The invitation could not be sent..
        /// </summary>
        public static string SendToFriendErrorText {
            get {
                return ResourceManager.GetString("SendToFriendErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The invitation has been sent..
        /// </summary>
        public static string SendToFriendSuccessText {
            get {
                return ResourceManager.GetString("SendToFriendSuccessText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recommend {ProductName} to a friend.
        /// </summary>
        public static string SendToFriendTitleFormat {
            get {
                return ResourceManager.GetString("SendToFriendTitleFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account is locked. Please try again later..
        /// </summary>
        public static string ServerException_User_AccountLocked {
            get {
                return ResourceManager.GetString("ServerException_User_AccountLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The password does not follow the password rules..
        /// </summary>
        public static string ServerException_User_PasswordRules {
            get {
                return ResourceManager.GetString("ServerException_User_PasswordRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The server cannot be reached..
        /// </summary>
        public static string ServerUnreachableText {
            get {
                return ResourceManager.GetString("ServerUnreachableText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to save your changes?.
        /// </summary>
        public static string SettingsCloseConfirmationText {
            get {
                return ResourceManager.GetString("SettingsCloseConfirmationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings.
        /// </summary>
        public static string SettingsTitle {
            get {
                return ResourceManager.GetString("SettingsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Several items changed in the shared folder {Name}..
        /// </summary>
        public static string SeveralItemsChangedInSharedFolderNotificationFormat {
            get {
                return ResourceManager.GetString("SeveralItemsChangedInSharedFolderNotificationFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Several items changed from another device..
        /// </summary>
        public static string SeveralItemsChangedNotification {
            get {
                return ResourceManager.GetString("SeveralItemsChangedNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Share by email.
        /// </summary>
        public static string ShareByEmail {
            get {
                return ResourceManager.GetString("ShareByEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hello,....
        /// </summary>
        public static string ShareByEmailDefaultBodyFormat {
            get {
                return ResourceManager.GetString("ShareByEmailDefaultBodyFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {UserName} has shared files with you.
        /// </summary>
        public static string ShareByEmailDefaultSubjectFormat {
            get {
                return ResourceManager.GetString("ShareByEmailDefaultSubjectFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter at least one recipient..
        /// </summary>
        public static string ShareRecipientEmailsMandatory {
            get {
                return ResourceManager.GetString("ShareRecipientEmailsMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please enter a subject..
        /// </summary>
        public static string ShareSubjectMandatory {
            get {
                return ResourceManager.GetString("ShareSubjectMandatory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show {ProductName} notifications.
        /// </summary>
        public static string ShowNotificationsCaptionFormat {
            get {
                return ResourceManager.GetString("ShowNotificationsCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The sync folder has been moved, but {ProductName} could not remove some files from the old folder..
        /// </summary>
        public static string SomeFilesCouldntBeRemovedTextFormat {
            get {
                return ResourceManager.GetString("SomeFilesCouldntBeRemovedTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start using {ProductName}.
        /// </summary>
        public static string StartUsingAppActionTextFormat {
            get {
                return ResourceManager.GetString("StartUsingAppActionTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync error.
        /// </summary>
        public static string SyncErrorText {
            get {
                return ResourceManager.GetString("SyncErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} folder.
        /// </summary>
        public static string SyncFolderCaptionFormat {
            get {
                return ResourceManager.GetString("SyncFolderCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The files in this folder are synchronized by {ProductName}..
        /// </summary>
        public static string SyncFolderDescriptionFormat {
            get {
                return ResourceManager.GetString("SyncFolderDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ProductName} folder location.
        /// </summary>
        public static string SyncFolderLocationCaptionFormat {
            get {
                return ResourceManager.GetString("SyncFolderLocationCaptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Files synchronized by {ProductName}.
        /// </summary>
        public static string SyncFolderShellDescription {
            get {
                return ResourceManager.GetString("SyncFolderShellDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choose where to put the {ProductName} folder..
        /// </summary>
        public static string SyncFolderTextFormat {
            get {
                return ResourceManager.GetString("SyncFolderTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to on this computer.
        /// </summary>
        public static string SyncOperationOrigin_Local {
            get {
                return ResourceManager.GetString("SyncOperationOrigin_Local", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to on the server.
        /// </summary>
        public static string SyncOperationOrigin_Remote {
            get {
                return ResourceManager.GetString("SyncOperationOrigin_Remote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed.
        /// </summary>
        public static string SyncOperationStatus_Failed {
            get {
                return ResourceManager.GetString("SyncOperationStatus_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignored.
        /// </summary>
        public static string SyncOperationStatus_Ignored {
            get {
                return ResourceManager.GetString("SyncOperationStatus_Ignored", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Added.
        /// </summary>
        public static string SyncOperationType_Added {
            get {
                return ResourceManager.GetString("SyncOperationType_Added", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted.
        /// </summary>
        public static string SyncOperationType_Deleted {
            get {
                return ResourceManager.GetString("SyncOperationType_Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Modified.
        /// </summary>
        public static string SyncOperationType_Modified {
            get {
                return ResourceManager.GetString("SyncOperationType_Modified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Moved.
        /// </summary>
        public static string SyncOperationType_Moved {
            get {
                return ResourceManager.GetString("SyncOperationType_Moved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Renamed.
        /// </summary>
        public static string SyncOperationType_Renamed {
            get {
                return ResourceManager.GetString("SyncOperationType_Renamed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sync paused.
        /// </summary>
        public static string SyncSuspendedToolTip {
            get {
                return ResourceManager.GetString("SyncSuspendedToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technical information:.
        /// </summary>
        public static string TechnicalInfoHeaderText {
            get {
                return ResourceManager.GetString("TechnicalInfoHeaderText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to these files.
        /// </summary>
        public static string TheseFiles {
            get {
                return ResourceManager.GetString("TheseFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your account already has the most devices it can have..
        /// </summary>
        public static string TooManyDevicesErrorText {
            get {
                return ResourceManager.GetString("TooManyDevicesErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There can be at most 99 recipients..
        /// </summary>
        public static string TooManyShareRecipients {
            get {
                return ResourceManager.GetString("TooManyShareRecipients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Description}: cancelled..
        /// </summary>
        public static string TransferCancelledFormat {
            get {
                return ResourceManager.GetString("TransferCancelledFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {Description}: failed..
        /// </summary>
        public static string TransferFailedFormat {
            get {
                return ResourceManager.GetString("TransferFailedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {nameWithoutExt} (Unicode name){suffix}.
        /// </summary>
        public static string UnicodeConflictFileNameFormat {
            get {
                return ResourceManager.GetString("UnicodeConflictFileNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An unknown error occurred..
        /// </summary>
        public static string UnknownErrorText {
            get {
                return ResourceManager.GetString("UnknownErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlimited.
        /// </summary>
        public static string UnlimitedStorageText {
            get {
                return ResourceManager.GetString("UnlimitedStorageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unlink this computer from your account? {ProductName} will stop synchronizing it..
        /// </summary>
        public static string UnlinkConfirmationTextFormat {
            get {
                return ResourceManager.GetString("UnlinkConfirmationTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You are not allowed to delete {Name}..
        /// </summary>
        public static string UnsyncedCause_DeletedDenied {
            get {
                return ResourceManager.GetString("UnsyncedCause_DeletedDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The name {Name} contains characters that are not allowed..
        /// </summary>
        public static string UnsyncedCause_InvalidPathChars {
            get {
                return ResourceManager.GetString("UnsyncedCause_InvalidPathChars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is not enough storage space..
        /// </summary>
        public static string UnsyncedCause_NotEnoughSpace {
            get {
                return ResourceManager.GetString("UnsyncedCause_NotEnoughSpace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your storage quota is exceeded..
        /// </summary>
        public static string UnsyncedCause_QuotaExceeded {
            get {
                return ResourceManager.GetString("UnsyncedCause_QuotaExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {ApplicationName} {NewVersion} is available..
        /// </summary>
        public static string UpdateAvailableNotificationTextFormat {
            get {
                return ResourceManager.GetString("UpdateAvailableNotificationTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A new version of {ApplicationName} is available. You have version {OldVersion}; the new version is {NewVersion}..
        /// </summary>
        public static string UpdateAvailableTextFormat {
            get {
                return ResourceManager.GetString("UpdateAvailableTextFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not check for updates..
        /// </summary>
        public static string UpdateCheckErrorText {
            get {
                return ResourceManager.GetString("UpdateCheckErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uploading {RelativePath}.
        /// </summary>
        public static string UploadDescriptionFormat {
            get {
                return ResourceManager.GetString("UploadDescriptionFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use my own encryption key.
        /// </summary>
        public static string UseManualKeyCaption {
            get {
                return ResourceManager.GetString("UseManualKeyCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to version-notes.
        /// </summary>
        public static string VersionNotesRelativeUrl {
            get {
                return ResourceManager.GetString("VersionNotesRelativeUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wrong password..
        /// </summary>
        public static string WrongPasswordErrorText {
            get {
                return ResourceManager.GetString("WrongPasswordErrorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Yes.
        /// </summary>
        public static string YesButtonText {
            get {
                return ResourceManager.GetString("YesButtonText", resourceCulture);
            }
        }
    }
}
