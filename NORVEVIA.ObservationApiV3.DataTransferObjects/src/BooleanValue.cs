/*
 * Value subtype holding a bool under boolean, where a missing field deserializes as false.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class BooleanValue : Value
    {
        [Required]
        [JsonProperty("boolean")]
        public bool Boolean { get; set; }
    }
}
