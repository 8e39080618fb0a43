/*
 * Defines a property by id, name and type id, with optional constraints and a single-value flag.
 * PropertyType and PropertySetProperties are JSON-ignored, so only ptId links a property to its
 * type on the wire.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Property
    {
        public const bool IsSingleValuePropertyDefaultValue = false;

        /// <summary>
        /// Sets the flag from the same constant that the DefaultValue attribute uses, so objects
        /// built in code match those read without svp.
        /// </summary>
        public Property()
        {
            IsSingleValueProperty = IsSingleValuePropertyDefaultValue;
        }

        [JsonProperty(PropertyName = "prpId"), Required]
        public string PropertyId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "ptId"), Required]
        public string PropertyTypeId { get; set; }

        [JsonIgnore]
        public PropertyType PropertyType { get; set; }

        /// <summary>
        /// Constraints is abstract, so each concrete subclass such as StringConstraints is written
        /// with a type name; null constraints leave out constr entirely.
        /// </summary>
        [JsonProperty(PropertyName = "constr", TypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore)]
        public PropertyConstraints Constraints { get; set; }

        [JsonIgnore]
        public virtual ICollection<PropertySetProperty> PropertySetProperties { get; set; }

        /// <summary>
        /// A missing svp is populated as false, and an explicit JSON null is skipped, so the
        /// non-nullable bool keeps its constructor value.
        /// </summary>
        [JsonProperty(PropertyName = "svp", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(IsSingleValuePropertyDefaultValue)]
        public bool IsSingleValueProperty { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
