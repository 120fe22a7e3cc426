using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The sign-in through OAuth did not give valid credentials.
	/// </summary>
	public class OAuthAuthorizationException : Exception
	{
		public OAuthAuthorizationException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
