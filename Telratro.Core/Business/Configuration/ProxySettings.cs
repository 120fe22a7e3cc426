using System.Xml.Serialization;

namespace Telratro.Core.Business.Configuration
{
	/// <summary>
	/// The proxy the client connects through when UseProxy is set. Password is plain text in
	/// memory and protected in the settings file, like the account password.
	/// </summary>
	public class ProxySettings
	{
		public bool UseProxy { get; set; }

		public string HostName { get; set; }

		public int Port { get; set; }

		public string UserName { get; set; }

		[XmlIgnore]
		public string Password { get; set; }

		/// <summary>
		/// <see cref="Password"/> as stored in the file.
		/// </summary>
		[XmlElement("Password")]
		public string ProtectedPassword
		{
			get { return Settings.Protect(Password); }
			set { Password = Settings.Unprotect(value); }
		}

		public string Domain { get; set; }
	}
}
