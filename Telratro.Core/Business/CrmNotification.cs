namespace Telratro.Core.Business
{
	/// <summary>
	/// A message from the provider to the user; Id marks it read on the server.
	/// </summary>
	public class CrmNotification
	{
		public int Id { get; set; }

		public string Message { get; set; }

		// The table's column for the message.
		public string Content { get { return Message; } set { Message = value; } }
	}
}
