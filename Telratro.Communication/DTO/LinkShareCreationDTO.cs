/*
 * Holds the list of item ids that are sent under the JSON field "itemIds" for a link share.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class LinkShareCreationDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("itemIds")]
        public IList<long> ItemIds { get; set; }

        #endregion
    }
}
