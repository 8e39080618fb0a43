/*
 * Groups context information under coiId with a name, its headers and its items. Each item carries
 * values that each point to one header. No key here is omitted when null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.V4
{
    public class ContextInformation
    {
        [JsonProperty(PropertyName = "coiId"), Required]
        public string ContextInformationId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        
        [JsonProperty(PropertyName = "headers")]
        public ICollection<ContextInformationHeader> Headers { get; set; }
        
        [JsonProperty(PropertyName = "items")]
        public ICollection<ContextInformationItem> Items { get; set; }
    }
}
