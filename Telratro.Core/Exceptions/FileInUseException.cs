using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// A local file is locked by another program; the action is retried later.
	/// </summary>
	public class FileInUseException : Exception
	{
		public FileInUseException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
