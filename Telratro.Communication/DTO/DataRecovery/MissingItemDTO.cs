/*
 * Describes an item by its id and size plus its MD5 and SHA-1 hashes. Newtonsoft reads both hash
 * byte arrays from base64 strings.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO.DataRecovery
{
    internal class MissingItemDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("md5")]
        public byte[] MD5 { get; set; }

        [JsonProperty("sha1")]
        public byte[] SHA1 { get; set; }

        #endregion
    }
}
