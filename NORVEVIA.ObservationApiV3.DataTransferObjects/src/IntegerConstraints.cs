/*
 * Property constraint with optional integer min and max bounds. A null bound is omitted from JSON,
 * whereas a bound of 0 is written.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class IntegerConstraints : PropertyConstraints
    {
        [JsonProperty("min", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinValue { get; set; }

        [JsonProperty("max", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxValue { get; set; }
   }
}
