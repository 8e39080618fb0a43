/*
 * One value of a property recorded for a location, with observation time, user id, optional owner
 * user id and eTag.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class LocationPropertyValue
    {
        [Required]
        [JsonProperty("lpvId")]
        public string LocationPropertyValueId { get; set; }

        [Required]
        [JsonProperty("prpId")]
        public string PropertyId { get; set; }

        [Required]
        [JsonProperty("obsdtm")]
        public DateTime ObservationDateTime { get; set; }

        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("ownerUserId", NullValueHandling = NullValueHandling.Ignore)]
        public string OwnerUserId { get; set; }

        /// <summary>
        /// TypeNameHandling.Objects makes Json.NET write and read a $type field on value, so the
        /// concrete Value subtype, such as IntegerValue or GpsValue, survives the round trip.
        /// </summary>
        [Required]
        [JsonProperty("value", TypeNameHandling = TypeNameHandling.Objects)]
        public virtual Value Value { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
