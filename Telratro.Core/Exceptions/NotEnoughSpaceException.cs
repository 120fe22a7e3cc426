using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account's remaining storage is too small for the item.
	/// </summary>
	public class NotEnoughSpaceException : Exception
	{
		public NotEnoughSpaceException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
