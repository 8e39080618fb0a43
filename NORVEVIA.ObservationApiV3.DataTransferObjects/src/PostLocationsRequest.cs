/*
 * Batch request of locations under locations, each with a required id, name and trial id, and an
 * optional description and owner id.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostLocationsRequest
    {
        [Required]
        [JsonProperty("locations")]
        public PostLocationsRequestLocation[] Locations { get; set; }
   }

    public class PostLocationsRequestLocation
    {
        [Required]
        [JsonProperty("id")]
        public string LocationId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The description field is named descr here, while Location uses desc, so the two types
        /// differ in JSON shape.
        /// </summary>
        [JsonProperty("descr", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        // could be blank
        [JsonProperty("looId", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationOwnerId { get; set; }
        
        [Required]
        [JsonProperty("trlId")]
        public string TrialId { get; set; }
   }
}
