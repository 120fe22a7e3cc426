namespace Telratro.Core
{
	/// <summary>
	/// The sign-in page opened in the browser window, and the address it redirects to when done.
	/// </summary>
	public class OAuthSettings
	{
		public string AuthorizationUrl { get; set; }

		public string FinishUrl { get; set; }
	}
}
