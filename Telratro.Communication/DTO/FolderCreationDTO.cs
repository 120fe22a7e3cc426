/*
 * Maps a JSON object whose only field is the string "name".
 */
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class FolderCreationDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("name")]
        public string Name { get; set; }

        #endregion
    }
}
