/*
 * Maps storage figures: maximum space, used space and recycle bin size. The JSON names match those
 * in ConfigDTO.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class QuotaDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("maxSpace")]
        public long MaxSpace { get; set; }

        [JsonProperty("usedSpace")]
        public long UsedSpace { get; set; }

        [JsonProperty("binSpace")]
        public long RecycleBinSize { get; set; }

        #endregion
    }
}
