/*
 * Describes one subitem to create under an existing parent item, with a name and an optional
 * description, barcode and eTag.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostSubitemsRequestItem
    {
        [JsonProperty(PropertyName = "itemId"), Required]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "barcode", NullValueHandling = NullValueHandling.Ignore)]
        public string Barcode { get; set; }

        /// <summary>
        /// Has no null handling, so an unset parent id is written as JSON null instead of being
        /// left out.
        /// </summary>
        [JsonProperty(PropertyName = "parentItemId"), Required]
        public string ParentItemId { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
