using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The item does not exist (any more) on the server, or the server gave no valid id for it.
	/// </summary>
	public class ItemNotFoundException : Exception
	{
		public ItemNotFoundException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
