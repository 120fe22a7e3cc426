/*
 * Maps file size limits as a default maximum plus a list of per-type entries. Each entry names a
 * type, gives its maximum size and lists the file extensions it covers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class FileSizeLimitsDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("defaultMaxFileSize")]
        public long DefaultMaxFileSize { get; set; }

        [JsonProperty("byType")]
        public IList<FileTypeSizeLimitDTO> ByType { get; set; }

        #endregion
    }

    /// <summary>
    /// One element of the byType array, which pairs a type name and its size limit with a list of
    /// extension strings.
    /// </summary>
    internal class FileTypeSizeLimitDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("typeName")]
        public string TypeName { get; set; }

        [JsonProperty("maxFileSize")]
        public long MaxFileSize { get; set; }

        [JsonProperty("extensions")]
        public IList<string> Extensions { get; set; }

        #endregion
    }
}
