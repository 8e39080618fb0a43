using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostItemsRequest
    {
        [Required]
        [JsonProperty("values")]
        public PostItemsRequestItem[] Values { get; set; }
   }

    public class PostItemsRequestItem
    {
        /// <summary>
        /// Item and trial ids are both required. Desc, barcode and eTag are omitted when null.
        /// </summary>
        [Required]
        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [Required]
        [JsonProperty("trlId")]
        public string TrialId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("barcode", NullValueHandling = NullValueHandling.Ignore)]
        public string Barcode { get; set; }

        /// <summary>
        /// Use the empty string if you wish to update and do not know the eTag.
        /// Otherwise, the ETag is the timestamp of the entity you are updating.
        /// You should only specify an eTag when you are updating (not inserting).
        /// Specifying a bogus eTag value will return an error, so if you are unsure use the empty string.
        /// </summary>
        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
