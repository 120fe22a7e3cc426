using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// Downloading the update failed; the cause is the inner exception.
	/// </summary>
	public class UpdateDownloadException : Exception
	{
		public UpdateDownloadException(Exception innerException)
			: base(innerException?.Message, innerException)
		{
		}
	}
}
