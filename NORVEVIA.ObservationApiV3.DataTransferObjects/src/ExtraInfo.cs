/*
 * Extra information for an entity, held as an array of ExtraInfoValue pairs with an optional eTag.
 * Both fields are omitted from JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class ExtraInfo
    {
        [JsonProperty("values", NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfoValue[] Values { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
