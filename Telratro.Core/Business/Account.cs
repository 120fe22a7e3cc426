namespace Telratro.Core.Business
{
	/// <summary>
	/// The account's owner details, as the server gives them after login.
	/// </summary>
	public class Account
	{
	}
}
