namespace Telratro.Core.Business
{
	/// <summary>
	/// A message from the provider to the user; Id marks it read on the server.
	/// </summary>
	public class CrmNotification
	{
		public int Id { get; set; }

		public string Message { get; set; }
	}
}
