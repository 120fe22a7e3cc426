/*
 * Maps a single configuration object from JSON, covering user identity, the root item id, security
 * settings, file size limits, the last change id, storage figures and account flags. The security
 * type travels as its enum member name, and the file size limits nest as a FileSizeLimitsDTO.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telratro.Core.Business;

namespace Telratro.Communication.DTO
{
    internal class ConfigDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("rootItemId")]
        public long RootItemId { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("userMail")]
        public string UserMail { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("securityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SecurityType SecurityType { get; set; }

        [JsonProperty("passphraseSet")]
        public bool IsPassPhraseSet { get; set; }

        [JsonProperty("fileSizeLimits")]
        public FileSizeLimitsDTO FileSizeLimits { get; set; }

        /// <summary>
        /// The JSON field "lastModificationId" fills LastChangeId. Several properties here are
        /// renamed from their JSON field in this way, so search by the JSON name.
        /// </summary>
        [JsonProperty("lastModificationId")]
        public long LastChangeId { get; set; }

        /// <summary>
        /// The fields "maxSpace", "usedSpace" and "binSpace" carry the same JSON names that
        /// QuotaDTO uses.
        /// </summary>
        [JsonProperty("maxSpace")]
        public long MaxSpace { get; set; }

        [JsonProperty("usedSpace")]
        public long UsedSpace { get; set; }

        [JsonProperty("binSpace")]
        public long RecycleBinSize { get; set; }

        [JsonProperty("useBin")]
        public bool IsRecycleBinEnabled { get; set; }

        [JsonProperty("binAlreadyUsed")]
        public bool RecycleBinAlreadyUsed { get; set; }

        [JsonProperty("paymentRequired")]
        public bool PaymentRequired { get; set; }

        [JsonProperty("paidAccount")]
        public bool IsPaidAccount { get; set; }

        #endregion
    }
}
