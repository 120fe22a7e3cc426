/*
 * Maps a JSON object whose only field is the string "accessUrl". This class is public.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    public class WebAccessDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("accessUrl")]
        public string AccessUrl { get; set; }

        #endregion
    }
}
