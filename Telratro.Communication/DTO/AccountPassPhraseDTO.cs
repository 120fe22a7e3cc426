/*
 * Maps a JSON object whose only field is the string "passPhrase".
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class AccountPassPhraseDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("passPhrase")]
        public string PassPhrase { get; set; }

        #endregion
    }
}
