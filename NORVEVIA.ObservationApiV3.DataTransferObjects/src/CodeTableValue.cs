/*
 * One CodeTableValue entry with a required ctvId, integer seq and display name, plus an eTag that
 * is omitted when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class CodeTableValue
    {
        [Required]
        [JsonProperty("ctvId")]
        public string CodeTableValueId { get; set; }

        /// <summary>
        /// Because int is never null, a missing seq deserializes as 0.
        /// </summary>
        [Required]
        [JsonProperty("seq")]
        public int Sequence { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
