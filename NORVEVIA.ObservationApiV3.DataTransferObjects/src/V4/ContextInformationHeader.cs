/*
 * Links a header by heaId to a context information record by coiId; the header's name is held in
 * Header.
 */
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.V4
{
    public class ContextInformationHeader
    {
        [JsonProperty(PropertyName = "heaId"), Required]
        public string HeaderId { get; set; }

        [JsonProperty(PropertyName = "coiId")]
        public string ContextInformationId { get; set; }
    }
}
