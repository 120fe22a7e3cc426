/*
 * Maps a notification with an integer id and a message. Its type is read from JSON by enum member
 * name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telratro.Core.Business;

namespace Telratro.Communication.DTO
{
    internal class CrmNotificationDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CrmNotificationType Type { get; set; }

        #endregion
    }
}
