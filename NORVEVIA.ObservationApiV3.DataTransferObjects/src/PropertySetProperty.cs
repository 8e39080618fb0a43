/*
 * Places one property in a property set at a sequence position, with read-only and photo flags
 * that fall back to fixed defaults when missing from JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PropertySetProperty
    {
        public const bool IsReadOnlyDefaultValue = false;
        public const bool PhotosAvailableDefaultValue = true;

        /// <summary>
        /// Applies the same defaults as the DefaultValue attributes, so code-built entries match
        /// JSON that lacks the flags.
        /// </summary>
        public PropertySetProperty()
        {
            IsReadOnly = IsReadOnlyDefaultValue;
            PhotosAvailable = PhotosAvailableDefaultValue;
        }

        [JsonProperty(PropertyName = "prpId"), Required]
        public string PropertyId { get; set; }

        [JsonProperty(PropertyName = "seq"), Required]
        public int Sequence { get; set; }

        [JsonProperty(PropertyName = "readonly", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(IsReadOnlyDefaultValue)]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// A missing photos key gives true and an explicit null is skipped, leaving the
        /// constructor's true; photos stay on unless the JSON says false.
        /// </summary>
        [JsonProperty(PropertyName = "photos", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(PhotosAvailableDefaultValue)]
        public bool PhotosAvailable { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
