using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The server rejected the encryption pass phrase.
	/// </summary>
	public class WrongPassphraseException : Exception
	{
		public WrongPassphraseException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
