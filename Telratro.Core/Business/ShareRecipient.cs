/*
 * A share recipient's email address and first and last names, all settable strings.
 */
namespace Telratro.Core.Business
{
	public class ShareRecipient
	{
		public string Email { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }
	}
}
