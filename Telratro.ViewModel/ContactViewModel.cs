/*
 * Wraps a Contact's email and names for binding, builds the name shown to the user, converts back
 * to a Contact, and tests a search text against each field.
 */
using System.Linq;

using Telratro.Core.Business;
using Telratro.Utils;

namespace Telratro.ViewModel
{
    public class ContactViewModel : ViewModelBase
    {
        #region constructor

        public ContactViewModel()
        {
        }

        /// <summary>
        /// Fields are written directly rather than through the setters, so construction raises no
        /// change notifications.
        /// </summary>
        public ContactViewModel(Contact contact)
        {
            this._email = contact.Email;
            this._firstName = contact.FirstName;
            this._lastName = contact.LastName;
        }

        #endregion

        #region Bound Properties

        private string _email;
        private string _firstName;
        private string _lastName;

        public string Email
        {
            get { return this._email; }
            set { this.SetProperty(ref this._email, value); }
        }

        public string FirstName
        {
            get { return this._firstName; }
            set { this.SetProperty(ref this._firstName, value); }
        }

        public string LastName
        {
            get { return this._lastName; }
            set { this.SetProperty(ref this._lastName, value); }
        }

        #endregion

        public string DisplayName
        {
            get { 
                // Falls back to the email when both names are null or empty; otherwise it joins
                // the non-null names with a space. Example: FirstName "Ann" with LastName null
                // gives "Ann".
                return (this._lastName + this._firstName).IsNullOrEmpty()
                    ? this._email 
                    : new[] { this._firstName, this._lastName }.Where(n => n != null).Join(" ");
            }
        }
        public Contact ToContact()
        {
            return new Contact
            {
                Email = Email,
                LastName = LastName,
                FirstName = FirstName
            };
        }

        /// <summary>
        /// Searches email, first name and last name in turn for the input as a substring, ignoring
        /// case under the current culture. Null fields are skipped, and the first hit returns true.
        /// </summary>
        public bool IsMatch(string input)
        {
            if (this._email != null && this._email.Contains(input, System.StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (this._firstName != null && this._firstName.Contains(input, System.StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (this._lastName != null && this._lastName.Contains(input, System.StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }
    }
}
