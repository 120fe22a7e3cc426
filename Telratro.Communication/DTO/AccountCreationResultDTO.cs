/*
 * Maps a JSON object whose only field is the integer "accountId".
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class AccountCreationResultDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("accountId")]
        public int AccountId { get; set; }

        #endregion
    }
}
