using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// Starting the update's installer failed; the cause is the inner exception.
	/// </summary>
	public class UpdateInstallException : Exception
	{
		public UpdateInstallException(Exception innerException)
			: base(innerException?.Message, innerException)
		{
		}
	}
}
