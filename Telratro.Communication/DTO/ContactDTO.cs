/*
 * Maps a contact as three JSON string fields: email, firstName and lastName.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class ContactDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        #endregion
    }
}
