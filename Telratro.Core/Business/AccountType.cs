namespace Telratro.Core.Business
{
	/// <summary>
	/// Kind of account created; the name travels as JSON.
	/// </summary>
	public enum AccountType
	{
		Pro
	}
}
