/*
 * Concrete Value holding text under the JSON key string.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class StringValue : Value
    {
        [JsonProperty(PropertyName = "string")]
        public string String { get; set; }
    }
}
