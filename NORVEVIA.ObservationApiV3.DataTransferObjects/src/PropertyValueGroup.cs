/*
 * Groups property values under one id that ItemPropertyValue and Sheet refer to through pvgId. The
 * group may be tied to a time window, trial, location, user and reference. Every field except the
 * id is omitted from JSON when null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PropertyValueGroup
    {
        [JsonProperty(PropertyName = "pvgId"), Required]
        public string PropertyValueGroupId { get; set; }

        /// <summary>
        /// Both bounds are nullable and set independently, so either side of the window can be
        /// absent and is then not written.
        /// </summary>
        [JsonProperty(PropertyName = "start", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartDateTime { get; set; }

        [JsonProperty(PropertyName = "end", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndDateTime { get; set; }

        [JsonProperty(PropertyName = "trlId", NullValueHandling = NullValueHandling.Ignore)]
        public string TrialId { get; set; }

        [JsonProperty(PropertyName = "locId", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "userId", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "ref", NullValueHandling = NullValueHandling.Ignore)]
        public string Reference { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
