/*
 * Carries the fields for creating an account, which are serialized to JSON under camelCase names.
 * The two enum properties are written as their member names rather than as numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telratro.Core.Business;

namespace Telratro.Communication.DTO
{
    internal class AccountCreationInformationsDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("accountType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AccountType AccountType { get; set; }

        /// <summary>
        /// Sent under "industry" even though the property is named LineOfBusiness. It is nullable
        /// so it can be left unset, and then it serializes as null rather than as an enum member.
        /// </summary>
        [JsonProperty("industry")]
        [JsonConverter(typeof(StringEnumConverter))]
        public LineOfBusiness? LineOfBusiness { get; set; }

        #endregion
    }
}
