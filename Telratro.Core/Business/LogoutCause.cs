namespace Telratro.Core.Business
{
	/// <summary>
	/// Why the session ended. The UI's names for a cause share its value.
	/// </summary>
	public enum LogoutCause
	{
		UserInitiated = 0,

		/// <summary>
		/// The device was dissociated from the account on the server.
		/// </summary>
		DeviceDissociated = 1,
		Other = DeviceDissociated,

		/// <summary>
		/// The user unlinked this device.
		/// </summary>
		AccountUnlinked = 2,

		PasswordChanged = 3,

		PaymentDefault = 4,
		Payment = PaymentDefault
	}
}
