using System.Net;

namespace Telratro.Core.Communication
{
	public interface IOAuthAuthorizationProvider
	{
		/// <summary>
		/// Runs the sign-in in a browser window and returns the login with its token as the
		/// password.
		/// </summary>
		NetworkCredential AuthorizeAndGetCredentials(OAuthUIOptions uiOptions);
	}
}
