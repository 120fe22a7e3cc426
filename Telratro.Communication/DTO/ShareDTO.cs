/*
 * Holds three JSON shapes for sharing. The first is a request that shares items by email, and the
 * second is a share as described back with its items and recipients. The third is the recipient
 * entry that the other two both use. Items reuse ItemDTO, and the share type is read by its enum
 * member name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telratro.Core.Business;

namespace Telratro.Communication.DTO
{

    internal class EmailShareCreationDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("itemIds")]
        public IList<long> ItemIds { get; set; }

        [JsonProperty("isWritable")]
        public bool IsWritable { get; set; }

        [JsonProperty("isSecured")]
        public bool IsSecured { get; set; }

        /// <summary>
        /// The JSON fields "msgTitle" and "msgBody" map to Title and Body.
        /// </summary>
        [JsonProperty("msgTitle")]
        public string Title { get; set; }

        [JsonProperty("msgBody")]
        public string Body { get; set; }

        [JsonProperty("shareRecipients")]
        public IList<ShareRecipientDTO> Recipients { get; set; }

        /// <summary>
        /// Password is a plain string in the JSON body. IsSecured is a separate flag, and nothing
        /// in this class ties the two together.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("notify")]
        public bool Notify { get; set; }

        #endregion
    }

    internal class ShareInfoDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("isSecured")]
        public bool IsSecured { get; set; }

        [JsonProperty("items")]
        public IList<ItemDTO> Items { get; set; }

        [JsonProperty("recipients")]
        public IList<ShareRecipientDTO> Recipients { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ShareType Type { get; set; }

        #endregion
    }

    internal class ShareRecipientDTO
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Nullable, so a recipient described only by name and email keeps Id null instead of 0.
        /// </summary>
        [JsonProperty("id")]
        public long? Id { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        #endregion
    }
}
