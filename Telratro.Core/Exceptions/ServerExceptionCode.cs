namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// Values are explicit and not contiguous: 28 sits among the 20s, then 36 and 99. Keep each
	/// number fixed when adding a member, because a code is identified by its value, not by its
	/// position in this list.
	/// </summary>
	public enum ServerExceptionCode
	{
		None = 0,

		LoginAlreadyInUse = 1,
        EntityNameAlreadyInUse = 2,

		// 'Password' specific
		PasswordRules = 3,

		// 'Login' specific
		AccountLocked = 4,

		// Get/Delete/Update specific
		NotFound = 5,
		TooManyMatches = 6,

		// Item specific
		ItemLocked = 7,
		PermissionDenied = 8,
		NotEnoughSpace = 9,
		IncorrectType = 10,

		// passphrase specific
		PassPhraseAlreadySet = 11,
		AccountSecurityNotSet = 12,
		PassPhraseNotSetInSession = 13,
		WrongPassPhrase = 14,

		// item specific
		FileTooLarge = 15,

		// account creation
		TooManyAccountCreations = 16,

		// device specific
		DeviceDissociated = 17,

		//change password specific
		IncorrectOldPassword = 18,

		// item creation specific
		UploadedItemSizeTooLarge = 19,

		// Device
		DeviceMustBeConfirmed = 20,

        EmailAddressCantBeUsed = 21,
		InvalidEntityName = 28,

		// Payment specific
		PaymentDefault = 22,

		// Account specific
		StorageQuotaExceeded = 23,
		NoCreditCardDefined = 24,

		// Share
		InvalidSearchCriteria = 25,

		// Attempt to create an account whereas account creation is not confirmed by email
		AccountNotConfirmed = 36,

		Other = 99
	}
}
