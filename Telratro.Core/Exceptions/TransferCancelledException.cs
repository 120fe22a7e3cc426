using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The current transfer was cancelled.
	/// </summary>
	public class TransferCancelledException : Exception
	{
		public TransferCancelledException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
