/*
 * Wraps the array of subitems to create under the JSON key values.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostSubitemsRequest
    {
        [JsonProperty(PropertyName = "values"), Required]
        public PostSubitemsRequestItem[] Values { get; set; }
    }
}
