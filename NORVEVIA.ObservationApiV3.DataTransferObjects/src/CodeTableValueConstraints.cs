/*
 * Property constraint tying values to a code table, named by the required ctId.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class CodeTableValueConstraints : PropertyConstraints
    {
        [Required]
        [JsonProperty("ctId")]
        public string CodeTableId { get; set; }
    }
}
