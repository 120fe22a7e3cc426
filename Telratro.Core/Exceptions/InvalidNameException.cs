using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The server refused the item's name.
	/// </summary>
	public class InvalidNameException : Exception
	{
		public InvalidNameException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
