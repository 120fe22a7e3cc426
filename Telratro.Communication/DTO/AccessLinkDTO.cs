/*
 * Maps a JSON object whose only field is the string "url".
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class AccessLinkDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("url")]
        public string Url { get; set; }

        #endregion
    }
}
