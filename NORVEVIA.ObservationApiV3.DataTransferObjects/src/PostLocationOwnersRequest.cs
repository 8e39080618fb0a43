/*
 * Batch request of location owners under locationowners, each with a required id, display name and
 * trial id.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostLocationOwnersRequest
    {
        [Required]
        [JsonProperty("locationowners")]
        public PostLocationOwnersRequestLocationOwner[] LocationOwners { get; set; }
   }

    public class PostLocationOwnersRequestLocationOwner
    {
        /// <summary>
        /// The JSON name here is id, whereas LocationOwner names its id field looId.
        /// </summary>
        [Required]
        [JsonProperty("id")]
        public string LocationOwnerId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        [Required]
        [JsonProperty("trlId")]
        public string TrialId { get; set; }
   }
}
