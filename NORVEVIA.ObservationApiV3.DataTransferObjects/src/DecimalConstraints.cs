/*
 * Property constraint for decimals with optional min, max and scale. Each is nullable and omitted
 * from JSON when null, so an unset bound is absent rather than sent as 0.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class DecimalConstraints : PropertyConstraints
    {
        [JsonProperty("min", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MinValue { get; set; }

        [JsonProperty("max", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MaxValue { get; set; }

        [JsonProperty("scale", NullValueHandling = NullValueHandling.Ignore)]
        public int? Scale { get; set; }
    }
}
