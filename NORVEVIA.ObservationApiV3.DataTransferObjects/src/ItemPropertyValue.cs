/*
 * Carries one observed value for one property by one user at a given time. Keys are short names;
 * pvgId and eTag are left out when null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class ItemPropertyValue
    {
        [JsonProperty(PropertyName = "ipvId"), Required]
        public string ItemPropertyValueId { get; set; }

        [JsonProperty(PropertyName = "pvgId", NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyValueGroupId { get; set; }

        [JsonProperty(PropertyName = "prpId"), Required]
        public string PropertyId { get; set; }

        [JsonProperty(PropertyName = "userId"), Required]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "obsdtm"), Required]
        public DateTime ObservationDateTime { get; set; }

        /// <summary>
        /// Value is abstract, so Auto type handling writes a type name for each concrete subclass
        /// such as StringValue, and reading needs that name to choose the class to build.
        /// </summary>
        [JsonProperty(PropertyName = "value", TypeNameHandling = TypeNameHandling.Auto), Required]
        public virtual Value Value { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
