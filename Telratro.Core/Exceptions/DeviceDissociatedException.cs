using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// This device was dissociated from the account.
	/// </summary>
	public class DeviceDissociatedException : Exception
	{
		public DeviceDissociatedException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
