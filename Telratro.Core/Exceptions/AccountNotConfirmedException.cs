using System;

namespace Telratro.Core.Exceptions
{
	/// <summary>
	/// The account's e-mail address is not confirmed yet. ResendValidationRelativeUri (relative to
	/// the server address) sends the confirmation e-mail again.
	/// </summary>
	public class AccountNotConfirmedException : Exception
	{
		public AccountNotConfirmedException(string message, string resendValidationRelativeUri, Exception innerException = null)
			: base(message, innerException)
		{
			ResendValidationRelativeUri = resendValidationRelativeUri;
		}

		public string ResendValidationRelativeUri { get; }
	}
}
