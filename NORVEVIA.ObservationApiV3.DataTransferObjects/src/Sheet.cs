/*
 * Describes a sheet a user holds within a trial at a location, linked to a property value group.
 * Unlike PostSheetsRequestSheet, it has an optional expiration time and no add-subitems flag.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Sheet
    {
        [JsonProperty(PropertyName = "shtId"), Required]
        public string SheetId { get; set; }

        [JsonProperty(PropertyName = "trlId"), Required]
        public string TrialId { get; set; }

        [JsonProperty(PropertyName = "userId"), Required]
        public string UserId { get; set; }

        /// <summary>
        /// Has no Required attribute and no null handling, so a missing name stays null and is
        /// written as null.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "locId"), Required]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "pvgId"), Required]
        public string PropertyValueGroupId { get; set; }

        /// <summary>
        /// Written only when an expiration time is set.
        /// </summary>
        [JsonProperty(PropertyName = "expdtm", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDateTime { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
