/*
 * Property constraint with an optional decimal accuracy, which is left out of JSON when null.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class GpsConstraints : PropertyConstraints
    {
        [JsonProperty("accuracy", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Accuracy { get; set; }
    }
}
