/*
 * Links a Photo, by the required photoId, to a required prpId and optionally to a pvgId. The pvgId
 * and eTag fields are dropped from JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class ItemPropertyPhoto
        {
        [Required]
        [JsonProperty("prpId")]
        public string PropertyId { get; set; }

        [JsonProperty("pvgId", NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyValueGroupId { get; set; }

        [Required]
        [JsonProperty("photoId")]
        public string PhotoId { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
