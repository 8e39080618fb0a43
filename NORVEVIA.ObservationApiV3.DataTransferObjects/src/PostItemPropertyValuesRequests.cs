using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostItemPropertyValuesRequest
    {
        /// <summary>
        /// This property has no JsonProperty name, so it is written as "Values". On read, "values"
        /// also matches because names match case-insensitively.
        /// </summary>
        [Required]
        public PostItemPropertyValuesRequestItem[] Values { get; set; }
   }

    public class PostItemPropertyValuesRequestItem
    {
        /// <summary>
        /// Every identifying field is required, including pvgId. Only value, eTag and isDeleted may
        /// be left out.
        /// </summary>
        [Required]
        [JsonProperty("ipvId")]
        public string ItemPropertyValueId { get; set; }

        [Required]
        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [Required]
        [JsonProperty("pvgId")]
        public string PropertyValueGroupId { get; set; }

        [Required]
        [JsonProperty("prpId")]
        public string PropertyId { get; set; }

        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [Required]
        [JsonProperty("obsdtm")]
        public DateTime ObservationDateTime { get; set; }

        /// <summary>
        /// Not marked required. When present, it carries a "$type" key so that the concrete Value
        /// subclass is rebuilt.
        /// </summary>
        [JsonProperty("value", TypeNameHandling = TypeNameHandling.Objects)]
        public Value Value { get; set; }

        /// <summary>
        /// Use the empty string if you wish to update and do not know the eTag.
        /// Otherwise, the ETag is the timestamp of the entity you are updating.
        /// You should only specify an eTag when you are updating (not inserting).
        /// Specifying a bogus eTag value will return an error, so if you are unsure use the empty string.
        /// </summary>
        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }

        /// <summary>
        /// Defaults to false
        /// </summary>
        [JsonProperty("isDeleted", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsDeleted { get; set; }
   }
}
