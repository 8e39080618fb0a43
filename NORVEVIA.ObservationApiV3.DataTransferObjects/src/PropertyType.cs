/*
 * Names a property type by ptId, the same key Property uses to point to it; eTag is written only
 * when set.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PropertyType
    {
        [JsonProperty(PropertyName = "ptId"), Required]
        public string PropertyTypeId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
