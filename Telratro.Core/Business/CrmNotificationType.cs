namespace Telratro.Core.Business
{
	/// <summary>
	/// Kind of a CRM notification; the name travels as JSON.
	/// </summary>
	public enum CrmNotificationType
	{
	}
}
