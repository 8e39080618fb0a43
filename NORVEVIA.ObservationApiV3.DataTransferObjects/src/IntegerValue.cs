/*
 * Value subtype holding an int under integer, where a missing field deserializes as 0.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class IntegerValue : Value
    {
        [Required]
        [JsonProperty("integer")]
        public int Integer { get; set; }
    }
}
