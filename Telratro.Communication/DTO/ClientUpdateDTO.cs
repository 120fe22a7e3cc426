/*
 * Maps three fields: an "available" flag, a "forceUpdate" flag and a version string.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class ClientUpdateDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("available")]
        public bool Available { get; set; }

        [JsonProperty("forceUpdate")]
        public bool ForceUpdate { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        #endregion
    }
}
