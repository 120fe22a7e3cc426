/*
 * Maps one file or folder entry. It holds ids for the item and its parent, plus the name, size,
 * directory flag, modification date, MIME type, two hashes and three sharing flags.
 */
using System;
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class ItemDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// ParentId is a plain long, so an entry whose JSON lacks parentId gets 0.
        /// </summary>
        [JsonProperty("parentId")]
        public long ParentId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("isDir")]
        public bool IsDirectory { get; set; }

        [JsonProperty("modificationDate")]
        public DateTime ModificationDateUtc { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        /// <summary>
        /// Both hashes arrive as base64 strings, which Newtonsoft decodes into byte arrays.
        /// </summary>
        [JsonProperty("sha1")]
        public byte[] SHA1 { get; set; }

        [JsonProperty("md5")]
        public byte[] MD5 { get; set; }

        [JsonProperty("isSharedFolder")]
        public bool IsSharedFolder { get; set; }

        [JsonProperty("isSharedFolderChild")]
        public bool IsSharedFolderChild { get; set; }

        [JsonProperty("isWritableShare")]
        public bool IsWritableShare { get; set; }

        #endregion
    }
}
