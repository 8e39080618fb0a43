/*
 * Names one location owner of a trial by looId, with an eTag written only when set.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class TrialLocationOwner
    {
        [JsonProperty(PropertyName = "looId"), Required]
        public string LocationOwnerId { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
