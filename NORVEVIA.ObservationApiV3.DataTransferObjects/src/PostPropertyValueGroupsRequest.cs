/*
 * Batch of property value groups posted under pvgs. Each group has a required pvgId, while its
 * start and end times, trial, location, user id, reference and eTag are all optional and omitted
 * from JSON when null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostPropertyValueGroupsRequest
    {
        [Required]
        [JsonProperty("pvgs")]
        public PostPropertyValueGroupsRequestPropertyValueGroup[] PropertyValueGroups { get; set; }
   }

    public class PostPropertyValueGroupsRequestPropertyValueGroup
    {
        [Required]
        [JsonProperty("pvgId")]
        public string PropertyValueGroupId { get; set; }

        /// <summary>
        /// Start and end are nullable DateTime values, so an unset time is left out rather than
        /// sent as DateTime.MinValue.
        /// </summary>
        [JsonProperty("start", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartDateTime { get; set; }

        [JsonProperty("end", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndDateTime { get; set; }

        [JsonProperty("trlId", NullValueHandling = NullValueHandling.Ignore)]
        public string TrialId { get; set; }

        [JsonProperty("locId", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationId { get; set; }

        /// <summary>
        /// User.UserId of the User who collected the data.
        /// </summary>
        [JsonProperty("userId", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        /// <summary>
        /// An identifier used by the client to amalgamate PVGs from different devices.
        /// </summary>
        [JsonProperty("ref", NullValueHandling = NullValueHandling.Ignore)]
        public string Reference { get; set; }

        /// <summary>
        /// Only pvgId carries [Required], so a group holding nothing but its id passes validation.
        /// </summary>
        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
