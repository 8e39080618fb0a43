/*
 * Location with a required id and display name, an optional owner id (looId), description and
 * eTag, and a collection of LocationPropertyValue entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Location
    {
        [Required]
        [JsonProperty("locId")]
        public string LocationId { get; set; }

        [JsonProperty("looId", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationOwnerId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// Values is both [Required] and NullValueHandling.Ignore, so a null collection writes no
        /// values field and also fails the [Required] check.
        /// </summary>
        [Required]
        [JsonProperty("values", NullValueHandling = NullValueHandling.Ignore)]
        public virtual ICollection<LocationPropertyValue> Values { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
