using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telratro.Communication.DTO.DataRecovery
{
    /// <summary>
    /// JSON wrapper around a list of missing items.
    /// </summary>
    class MissingItemsDTO
    {
        /// <summary>
        /// Stays null when deserialized JSON lacks "items".
        /// </summary>
        [JsonProperty("items")]
        public List<MissingItemDTO> Items { get; set; }
    }
}
