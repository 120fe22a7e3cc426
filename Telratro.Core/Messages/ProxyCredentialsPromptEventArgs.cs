using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The proxy asks for credentials; the handler sets them and Handled. Error tells that the
	/// credentials given before were refused.
	/// </summary>
	public class ProxyCredentialsPromptEventArgs : EventArgs
	{
		public string UserName { get; set; }

		public string Password { get; set; }

		public string Domain { get; set; }

		public bool Error { get; set; }

		public bool Handled { get; set; }
	}
}
