using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The sync of an item found a state it cannot reconcile.
	/// </summary>
	public class SynchronizationException : Exception
	{
		public SynchronizationException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
