/*
 * Names one location of a trial by locId, with an eTag written only when set.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class TrialLocation
    {
        [JsonProperty(PropertyName = "locId"), Required]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
