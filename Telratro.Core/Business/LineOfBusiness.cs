namespace Telratro.Core.Business
{
	/// <summary>
	/// Industry of a new account (optional); the name travels as JSON.
	/// </summary>
	public enum LineOfBusiness
	{
	}
}
