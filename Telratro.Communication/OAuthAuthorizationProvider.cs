using log4net;
using Telratro.Core.Communication;
using Telratro.Core.Exceptions;
using static Telratro.Core.Services;
using Telratro.Utils;
using Telratro.Utils.Net;
using System;
using System.Linq;
using System.Net;

namespace Telratro.Communication
{
	/// <summary>
	/// OAuth authorization provider that redirects to a login URL in a Single Sign-on provider.
	/// 
	/// <example>
	/// Sequence:
	/// 
	/// <list type="number">
	/// <item><description>1. Browser requests original URL to access</description></item>
	/// <item><description>2. Server notices invalid/missing token and redirects to authorization URL</description></item>
	/// <item><description>3. Browser redirects to SSO login URL</description></item>
	/// <item><description>4. User authenticates in SSO provider (outside of our scope)</description></item>
	/// <item><description>5. SSO service redirects to original URL with authorization token</description></item>
	/// <item><description>6. OAuth plugin extracts login and token and redirects to finish URL with login and token</description></item>
	/// <item><description>7. OAuth plugin passes login and token into Zimbra communication layer</description></item>
	/// <item><description>8. Browser redirects to original URL, passing token as qt query parameter and d as query domain</description></item>
	/// </list>
	/// </example>
	/// </summary>
	public class OAuthAuthorizationProvider : IOAuthAuthorizationProvider
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(OAuthAuthorizationProvider));

		/// <summary>
		/// Authorizes, displays the authorization UI, extracts login and token from the redirection URL.
		/// Doesn't call any Zimbra service.
		/// </summary>
		/// <returns>Credentials</returns>
		public NetworkCredential AuthorizeAndGetCredentials(OAuthUIOptions uiOptions)
		{
			_log.Debug("Starting OAuth authorization flow");
			var settings = SettingsProvider.Settings.OAuth;
			// A fresh random state per call ties the redirect back to this request; a reply
			// carrying any other state is rejected further down.
			var state = "opc-windows-" + GuidProvider.CreateGuid();
			// The state is appended to the configured authorization URL, and the provider must
			// echo it back on the finish redirect.
			var uri = new UriBuilder(settings.AuthorizationUrl).AppendQueryParameter("state=" + state).Uri;
			_log.Debug(string.Format("Displaying authorization UI with URI {0}", uri));
			// The trailing "?" is part of the URL this handler waits for. A null result means the
			// UI never reached it, for example when the user closed the window.
			var result = OAuthUIHandler.WaitForRedirect(uri, new Uri(settings.FinishUrl + "?"), uiOptions);
			if (result != null)
			{
				_log.Debug("Successfully redirected to " + settings.FinishUrl);
				// A missing parameter yields null through FirstOrDefault rather than an exception,
				// so the checks below decide the outcome.
				var query = QueryStringParser.Parse(result.Query);
				var login = query["login"].FirstOrDefault();
				var token = query["token"].FirstOrDefault();
				var resultState = query["state"].FirstOrDefault();
				// Comparing state comes before reading the credentials, so a login and token from
				// a mismatched flow are never returned.
				if (resultState == state)
				{
					_log.Debug("State from redirection URL matches state from authorization request");
					if (!login.IsNullOrEmpty() && !token.IsNullOrEmpty())
					{
						_log.Debug("Login and token were found in redirection URI");
						_log.Debug("Successfully completed OAuth authorization flow");
						// The token travels in the password slot of the credential; no service is
						// called here.
						return new NetworkCredential(login, token);
					}
					_log.Error("Missing login or token in redirection URL");
					throw new OAuthAuthorizationException("Missing login or token in redirection URL", null);
				}
				// Only the path part of the URL is logged, which keeps the query with its token
				// out of the log.
				_log.Error(string.Format("Invalid state in redirection URL (expected {0}, got {1} in {2})", state, resultState, result.GetLeftPart(UriPartial.Path)));
				throw new OAuthAuthorizationException("Invalid state in redirection URL", null);
			}
			_log.Error("Not redirected to expected URL (" + settings.FinishUrl + ")");
			throw new OAuthAuthorizationException("Not redirected to expected URL", null);
		}
	}
}
