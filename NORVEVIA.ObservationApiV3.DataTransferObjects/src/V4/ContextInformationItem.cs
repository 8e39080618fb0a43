/*
 * One row of context information, tied to its record by coiId, with a name, a sequence number and
 * a set of values, each placed under a header.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.V4
{
    public class ContextInformationItem
    {
        [JsonProperty(PropertyName = "ciiId"), Required]
        public string ContextInformationItemId { get; set; }

        [JsonProperty(PropertyName = "coiId"), Required]
        public string ContextInformationId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string Name { get; set; }
        
        /// <summary>
        /// Json.NET does not enforce the Required attribute, so a missing sequence leaves the int
        /// at 0.
        /// </summary>
        [JsonProperty(PropertyName = "sequence"), Required]
        public int Sequence { get; set; }
        
        [JsonProperty(PropertyName = "values")]
        public ICollection<ContextInformationValue> Values { get; set; }
    }
}
