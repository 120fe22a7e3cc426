namespace Telratro.Core.Business
{
	/// <summary>
	/// Why an item could not be synced. None is no known cause.
	/// </summary>
	public enum UnsyncedCause
	{
		None = 0,
		PathInvalidChars,
		FileTooLarge,
		FileErrorContentsUnreadable,
		FileErrorTemporarilyUnreadable,
		Interrupted,
		UnrecoverableError,
		QuotaExceeded,
		NotEnoughSpace,
		PaymentRequired
	}
}
