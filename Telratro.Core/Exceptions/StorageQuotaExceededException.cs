using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account's storage quota is exceeded.
	/// </summary>
	public class StorageQuotaExceededException : Exception
	{
		public StorageQuotaExceededException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
