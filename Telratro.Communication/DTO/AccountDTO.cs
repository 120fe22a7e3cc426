/*
 * Maps account profile fields from JSON, all of them as strings except the expiration date.
 */
using System;
using Newtonsoft.Json;

namespace Telratro.Communication.DTO
{
    internal class AccountDTO
    {
        #region PUBLIC PROPERTIES

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Nullable, so an absent or null expirationDate stays null instead of falling back to
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("expirationDate")]
        public DateTime? ExpirationDate { get; set; }

        [JsonProperty("familyMemberRole")]
        public string FamilyMemberRole { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("marketingProductCode")]
        public string MarketingProductCode { get; set; }

        [JsonProperty("offer")]
        public string Offer { get; set; }

        /// <summary>
        /// UserId is a string here, while ConfigDTO reads its userId field as a long.
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        #endregion
    }
}
