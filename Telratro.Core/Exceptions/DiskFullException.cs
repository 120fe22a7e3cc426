using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The local disk has no room left.
	/// </summary>
	public class DiskFullException : Exception
	{
		public DiskFullException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
