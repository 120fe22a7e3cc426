using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Asks the user how to encrypt the account; the handler sets SecurityType, EncryptionKey (for
	/// a pass phrase) and Handled. ErrorText tells why an earlier choice was refused.
	/// </summary>
	public class AccountSecurityChoiceEventArgs : EventArgs
	{
		public bool Handled { get; set; }

		public SecurityType SecurityType { get; set; }

		public string EncryptionKey { get; set; }

		public string ErrorText { get; set; }
	}
}
