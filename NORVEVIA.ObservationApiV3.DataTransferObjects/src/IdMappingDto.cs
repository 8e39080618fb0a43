/*
 * Pairs a required tempId with a required realId, plus an optional eTag omitted when null.
 * PostEntitiesResponse returns arrays of these under ids.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class IdMappingDto
    {
        [Required]
        [JsonProperty("tempId")]
        public string TempId { get; set; }

        [Required]
        [JsonProperty("realId")]
        public string RealId { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
