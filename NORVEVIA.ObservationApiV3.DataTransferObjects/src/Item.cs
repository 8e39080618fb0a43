/*
 * Item with a required id and display name, an optional description and barcode, required
 * collections of property photos and property values, an optional parent item id, extra info and
 * eTag. The optional fields are omitted from JSON when null, while both collections are checked by
 * [Required] validation.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Item
    {
        [Required]
        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [Required]
        [JsonProperty("name")]
        public string DisplayName { get; set; }

        [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("barcode", NullValueHandling = NullValueHandling.Ignore)]
        public string Barcode { get; set; }

        [Required]
        [JsonProperty("photos")]
        public virtual ICollection<ItemPropertyPhoto> PropertyPhotos { get; set; }

        [Required]
        [JsonProperty("values")]
        public virtual ICollection<ItemPropertyValue> Values { get; set; }

        /// <summary>
        /// parentItemId holds another item's id as a string, and a null value leaves the field out
        /// of the JSON.
        /// </summary>
        [JsonProperty("parentItemId", NullValueHandling = NullValueHandling.Ignore)]
        public string ParentItemId { get; set; }

        [JsonProperty("info", NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfo ExtraInfo { get; set; }

        [JsonProperty("eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
   }
}
