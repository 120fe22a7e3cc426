using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account is locked after too many failed logins.
	/// </summary>
	public class AccountLockedException : Exception
	{
		public AccountLockedException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
