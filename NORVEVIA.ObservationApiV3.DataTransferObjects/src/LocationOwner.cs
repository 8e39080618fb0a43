/*
 * Location owner whose id (looId, also referenced from Location) and display name are both
 * required.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class LocationOwner
    {
        [Required]
        [JsonProperty("looId")]
        public string LocationOwnerId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }
    }
}
