namespace Telratro.Core.Business
{
	/// <summary>
	/// Kind of a share; the name travels as JSON.
	/// </summary>
	public enum ShareType
	{
	}
}
