/*
 * Code table with a required ctId, display name and collection of CodeTableValue entries, all
 * checked by validation. Its optional eTag is dropped from JSON output when null.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class CodeTable
    {
        [Required]
        [JsonProperty("ctId")]
        public string CodeTableId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }

        [Required]
        [JsonProperty("values")]
        public Collection<CodeTableValue> Values { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
