namespace Telratro.Core.Business.DataRecovery
{
	/// <summary>
	/// An item missing from the account, listed in <see cref="MissingItems"/>.
	/// </summary>
	public class MissingItem
	{
	}
}
