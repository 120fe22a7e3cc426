using Telratro.Utils.Collections;
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Telratro.Communication
{
	/// <summary>
	/// Decorator for default basic authentication module, to correct encoding on
	/// some servers.
	/// </summary>
	internal class BasicAuthenticationModule : IAuthenticationModule
	{
		#region Fields

		private readonly IAuthenticationModule _basicClient;

		/// <summary>
		/// The encoding the framework's Basic module writes: the system code page on .NET, one byte
		/// per character (Latin-1) under Mono.
		/// </summary>
		private static readonly Encoding FrameworkEncoding = Type.GetType("Mono.Runtime") != null ? Encoding.GetEncoding(28591) : Encoding.Default;

		#endregion

		#region Methods

		/// <summary>
		/// Unregisters the framework's "Basic" module and registers this wrapper around it. Returns
		/// false when no Basic module is registered or the wrapper is already installed, so
		/// repeated calls never wrap a wrapper.
		/// </summary>
		public static bool ReplaceDefault()
		{
			var originalDefaultAuthModule = AuthenticationManager.RegisteredModules.AsEnumerable().OfType<IAuthenticationModule>()
				.FirstOrDefault(m => m.AuthenticationType == "Basic");
			if (originalDefaultAuthModule != null && !(originalDefaultAuthModule is BasicAuthenticationModule))
			{
				AuthenticationManager.Unregister(originalDefaultAuthModule);
				AuthenticationManager.Register(new BasicAuthenticationModule(originalDefaultAuthModule));
				return true;
			}
			return false;
		}

		#endregion

		#region Constructors

		public BasicAuthenticationModule(IAuthenticationModule basicClient)
		{
			_basicClient = basicClient;
		}

		#endregion


		#region "Interface implementation"

		/// <summary>
		/// Both entry points delegate to the wrapped module and only re-encode its result, so
		/// challenge handling and credential lookup stay unchanged.
		/// </summary>
		public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
		{
			return FixEncoding(_basicClient.Authenticate(challenge, request, credentials));
		}

		public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
		{
			return FixEncoding(_basicClient.PreAuthenticate(request, credentials));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Decodes the base64 payload with the framework's encoding and re-encodes the same
		/// text as UTF-8. Null, incomplete or non-Basic authorizations are returned unchanged.
		/// </summary>
		private static Authorization FixEncoding(Authorization auth)
		{
			// Work around servers that expect UTF-8 encoded credentials
			if (auth != null && auth.Complete && auth.Message != null && auth.Message.StartsWith("Basic ", StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					var bytes = Convert.FromBase64String(auth.Message.Substring("Basic ".Length));
					var message = FrameworkEncoding.GetString(bytes);
					bytes = Encoding.UTF8.GetBytes(message);
					// A new Authorization is built because only the message changes; the
					// completion flag and connection group are carried over.
					auth = new Authorization("Basic " + Convert.ToBase64String(bytes), auth.Complete, auth.ConnectionGroupId);
				}
				catch (FormatException)
				{
					// ignore bogus authentication headers
				}
			}

			return auth;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Always true, so requests can send the re-encoded header before any challenge arrives.
		/// </summary>
		public bool CanPreAuthenticate
		{
			get
			{
				return true;
			}
		}

		public string AuthenticationType
		{
			get
			{
				return "Basic";
			}
		}

		#endregion

	}
}
