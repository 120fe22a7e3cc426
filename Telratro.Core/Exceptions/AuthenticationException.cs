using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The server refused the credentials. After a failed login the server may tell how many
	/// attempts were made and how many are allowed; both are null otherwise.
	/// </summary>
	public class AuthenticationException : Exception
	{
		public AuthenticationException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}

		public AuthenticationException(string message, int? loginAttempts, int? maxLoginAttempts)
			: base(message)
		{
			LoginAttempts = loginAttempts;
			MaxLoginAttempts = maxLoginAttempts;
		}

		public int? LoginAttempts { get; }

		public int? MaxLoginAttempts { get; }
	}
}
