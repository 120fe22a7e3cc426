using System.Xml.Serialization;
using Telratro.Core.Business.Configuration;
using Telratro.Utils.Security;

namespace Telratro.Core
{
	/// <summary>
	/// Per-user settings, stored with XmlSerializer under the root element &lt;Settings&gt;, the
	/// same shape InitSettings writes. Password and EncryptionKey are plain text in memory and
	/// protected (<see cref="DataProtection"/>) in the file; elements missing from a file keep the
	/// defaults set here.
	/// </summary>
	[XmlRoot("Settings")]
	public class Settings
	{
		public Settings()
		{
			HasVersionNotes = true;
			CanSendToFriend = true;
			IgnoreDotFiles = true;
			AutoLogin = true;
			IsSyncEnabled = true;
			ShowGuidedTour = true;
			ShowNotifications = true;
			Proxy = new ProxySettings();
		}

		public string ServerUri { get; set; }

		/// <summary>
		/// <see cref="ServerUri"/> with a final '/', so relative addresses combine under it rather
		/// than replacing its last segment.
		/// </summary>
		[XmlIgnore]
		public string ActualServerUri => ServerUri == null || ServerUri.EndsWith("/") ? ServerUri : ServerUri + "/";

		public string Email { get; set; }

		[XmlIgnore]
		public string Password { get; set; }

		/// <summary>
		/// <see cref="Password"/> as stored in the file.
		/// </summary>
		[XmlElement("Password")]
		public string ProtectedPassword
		{
			get { return Protect(Password); }
			set { Password = Unprotect(value); }
		}

		[XmlIgnore]
		public string EncryptionKey { get; set; }

		/// <summary>
		/// <see cref="EncryptionKey"/> as stored in the file.
		/// </summary>
		[XmlElement("EncryptionKey")]
		public string ProtectedEncryptionKey
		{
			get { return Protect(EncryptionKey); }
			set { EncryptionKey = Unprotect(value); }
		}

		public string SyncFolder { get; set; }

		public long UserId { get; set; }

		public ConnectionSettings ConnectedMembers { get; set; }

		public string Language { get; set; }

		public bool AutoLogin { get; set; }

		public bool IsSyncEnabled { get; set; }

		public bool ShowGuidedTour { get; set; }

		public bool ShowNotifications { get; set; }

		public bool EnableDebugLogs { get; set; }

		public bool DisableOverlays { get; set; }

		public bool IgnoreDotFiles { get; set; }

		/// <summary>
		/// Null means unlimited.
		/// </summary>
		public int? UploadLimitKbs { get; set; }

		/// <summary>
		/// Null means unlimited.
		/// </summary>
		public int? DownloadLimitKbs { get; set; }

		public ProxySettings Proxy { get; set; }

		public string FeedbackEmail { get; set; }

		public string NewAccountUrl { get; set; }

		public string ResetPasswordUrl { get; set; }

		public string MoreStorageUrl { get; set; }

		public string MoreInfoUrl { get; set; }

		public bool HasVersionNotes { get; set; }

		public bool CanSendToFriend { get; set; }

		/// <summary>
		/// Null when sign-in through OAuth is not configured.
		/// </summary>
		public OAuthSettings OAuth { get; set; }

		/// <summary>
		/// Null unless update checks are configured for testing.
		/// </summary>
		public UpdateCheckSettings UpdateCheckSettings { get; set; }

		/// <summary>
		/// An empty value is stored as is, since it protects nothing.
		/// </summary>
		internal static string Protect(string text)
		{
			return string.IsNullOrEmpty(text) ? text : DataProtection.Protect(text);
		}

		internal static string Unprotect(string protectedText)
		{
			return string.IsNullOrEmpty(protectedText) ? protectedText : DataProtection.Unprotect(protectedText);
		}
	}
}
