/*
 * One pair of ExtraInfo with an integer seq, a required key and an optional value that is omitted
 * when null. A missing seq reads as 0.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class ExtraInfoValue
    {
        [Required]
        [JsonProperty("seq")]
        public int Sequence { get; set; }

        [Required]
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }
}
