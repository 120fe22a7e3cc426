/*
 * Maps a JSON object whose only field is the string "result".
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class TestResultDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("result")]
        public string Result { get; set; }

        #endregion
    }
}
