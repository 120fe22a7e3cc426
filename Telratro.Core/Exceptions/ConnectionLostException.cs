using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The server cannot be reached.
	/// </summary>
	public class ConnectionLostException : Exception
	{
		public ConnectionLostException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
