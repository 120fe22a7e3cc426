using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account has reached its number of devices.
	/// </summary>
	public class TooManyDevicesException : Exception
	{
		public TooManyDevicesException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
