namespace Telratro.Core.Business
{
	/// <summary>
	/// Why the session ended.
	/// </summary>
	public enum LogoutCause
	{
		UserInitiated = 0,

		/// <summary>
		/// The device was dissociated from the account on the server.
		/// </summary>
		DeviceDissociated = 1,

		/// <summary>
		/// The user unlinked this device.
		/// </summary>
		AccountUnlinked = 2,

		PasswordChanged = 3,

		PaymentDefault = 4
	}
}
