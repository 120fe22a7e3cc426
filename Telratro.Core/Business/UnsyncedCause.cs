namespace Telratro.Core.Business
{
	/// <summary>
	/// Why an item could not be synced. None (also named Unknown) is no known cause.
	/// </summary>
	public enum UnsyncedCause
	{
		None = 0,
		Unknown = None,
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
