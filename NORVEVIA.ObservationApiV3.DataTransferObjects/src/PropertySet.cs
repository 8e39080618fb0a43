/*
 * Names a property set by psId and lists its entries, each giving a property id with its sequence
 * and flags; eTag is written only when set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PropertySet
    {
        [JsonProperty(PropertyName = "psId"), Required]
        public String PropertySetId { get; set; }

        [JsonProperty(PropertyName = "props"), Required]
        public Collection<PropertySetProperty> PropertySetProperties { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
