using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    /// <summary>
    /// Body of an error answer; the code also travels in the X-Error-Code header.
    /// </summary>
    internal class ErrorDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("entity")]
        public string Entity { get; set; }

        /// <summary>
        /// Readable text, shown to the user by some callers.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// With AccountNotConfirmed: where to ask for the validation e-mail again, relative to the
        /// server URI.
        /// </summary>
        [JsonProperty("resendUri")]
        public string ResendUri { get; set; }

        #endregion
    }
}
