/*
 * Pairs a security type with a pass phrase string. The type is read and written by its enum member
 * name under the JSON field "accountSecurityType".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telratro.Core.Business;

namespace Telratro.Communication.DTO
{
    internal class AccountSecurityDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("accountSecurityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SecurityType SecurityType { get; set; }

        [JsonProperty("passPhrase")]
        public string PassPhrase { get; set; }

        #endregion
    }
}
