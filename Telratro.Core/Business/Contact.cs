namespace Telratro.Core.Business
{
	/// <summary>
	/// An address book entry of the account, offered when sharing by e-mail.
	/// </summary>
	public class Contact
	{
		public string Email { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }
	}
}
