/*
 * Photo metadata consisting of a required id, creation time and user id, plus an eTag omitted when
 * null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Photo
    {
        [Required]
        [JsonProperty("photoId")]
        public string PhotoId { get; set; }

        [Required]
        [JsonProperty("created")]
        public DateTime DateTimeCreated { get; set; }

        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// User is JsonIgnore, so it is never written or read from JSON and only userId travels.
        /// </summary>
        [JsonIgnore]
        public User User { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
