using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The server refused the operation on the item, e.g. in a read-only share.
	/// </summary>
	public class PermissionDeniedException : Exception
	{
		public PermissionDeniedException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
