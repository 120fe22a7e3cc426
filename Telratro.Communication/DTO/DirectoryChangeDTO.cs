/*
 * Maps one change entry, holding its change id, the affected item id and path, and a recurse flag.
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class DirectoryChangeDTO
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// The JSON field "changeId" fills Id, and the JSON field "id" fills ItemId.
        /// </summary>
        [JsonProperty("changeId")]
        public long Id { get; set; }

        [JsonProperty("id")]
        public long ItemId { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("recurse")]
        public bool Recurse { get; set; }

        #endregion
    }
}
