/*
 * Maps an address and a message body to JSON. Unlike most DTOs here, this class is public.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    public class SendToFriendDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        #endregion
    }
}
