using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The pass phrase or password does not meet the server's rules.
	/// </summary>
	public class PasswordRulesException : Exception
	{
		public PasswordRulesException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
