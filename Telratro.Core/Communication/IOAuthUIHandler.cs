using System;

namespace Telratro.Core.Communication
{
	/// <summary>
	/// Shows the sign-in page, implemented by the UI.
	/// </summary>
	public interface IOAuthUIHandler
	{
		/// <summary>
		/// Opens startUri and waits until the page goes to finishUri; returns that address with
		/// its query, or null.
		/// </summary>
		Uri WaitForRedirect(Uri startUri, Uri finishUri, OAuthUIOptions options = null);
	}
}
