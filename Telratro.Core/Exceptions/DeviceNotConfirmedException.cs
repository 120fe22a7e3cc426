using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// This device must be confirmed (by e-mail) before it can log in.
	/// </summary>
	public class DeviceNotConfirmedException : Exception
	{
		public DeviceNotConfirmedException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
