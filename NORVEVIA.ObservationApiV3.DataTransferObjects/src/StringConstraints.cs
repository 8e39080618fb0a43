/*
 * Constrains string values by an optional maximum length and regular expression; each is omitted
 * from JSON when null.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class StringConstraints : PropertyConstraints
    {
        [JsonProperty(PropertyName = "max", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "regEx", NullValueHandling = NullValueHandling.Ignore)]
        public string RegEx { get; set; }
    }
}
