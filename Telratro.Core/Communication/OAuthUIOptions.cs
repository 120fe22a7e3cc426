namespace Telratro.Core.Communication
{
	/// <summary>
	/// Options of the sign-in window.
	/// </summary>
	public class OAuthUIOptions
	{
	}
}
