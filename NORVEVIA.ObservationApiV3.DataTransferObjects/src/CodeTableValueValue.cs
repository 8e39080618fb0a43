/*
 * Value subtype holding a ctvId string, which may be null.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class CodeTableValueValue : Value
    {
        [JsonProperty("ctvId")]
        public string CodeTableValueId { get; set; }
    }
}
