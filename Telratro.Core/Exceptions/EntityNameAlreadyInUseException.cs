using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// An item of that name already exists in the server folder.
	/// </summary>
	public class EntityNameAlreadyInUseException : Exception
	{
		public EntityNameAlreadyInUseException(string message = null, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
