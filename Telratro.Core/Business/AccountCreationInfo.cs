namespace Telratro.Core.Business
{
	/// <summary>
	/// What a new account is created with; LineOfBusiness is optional.
	/// </summary>
	public class AccountCreationInfo
	{
		public string LastName { get; set; }

		public string FirstName { get; set; }

		public string Email { get; set; }

		public string Password { get; set; }

		public string Company { get; set; }

		public AccountType AccountType { get; set; }

		public LineOfBusiness? LineOfBusiness { get; set; }
	}
}
