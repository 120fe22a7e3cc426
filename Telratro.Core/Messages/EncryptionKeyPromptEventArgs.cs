using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Asks the user for the account's pass phrase; the handler sets EncryptionKey and Handled.
	/// KeyIsInvalid tells that the key given before was rejected.
	/// </summary>
	public class EncryptionKeyPromptEventArgs : EventArgs
	{
		public bool Handled { get; set; }

		public string EncryptionKey { get; set; }

		public bool KeyIsInvalid { get; set; }
	}
}
