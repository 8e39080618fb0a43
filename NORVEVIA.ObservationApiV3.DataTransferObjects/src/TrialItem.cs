/*
 * Lists one item of a trial at a sequence position, optionally linked through coiId to a context
 * information record; coiId and eTag are omitted when null.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class TrialItem
    {
        [JsonProperty(PropertyName = "itemId"), Required]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "seq"), Required]
        public int Sequence { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }

        [JsonProperty(PropertyName = "coiId", NullValueHandling = NullValueHandling.Ignore)]
        public string ContextInformationId { get; set; }
    }
}
