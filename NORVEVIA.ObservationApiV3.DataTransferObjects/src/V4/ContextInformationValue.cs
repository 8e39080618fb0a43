/*
 * One cell of context information, placed by header id and item id. It can hold text, decimal or
 * date content, and each of the three is nullable and omitted from JSON when null.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.V4
{
    public class ContextInformationValue
    {
        [JsonProperty(PropertyName = "id"), Required]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "heaId"), Required]
        public string HeaderId { get; set; }

        [JsonProperty(PropertyName = "ciiId"), Required]
        public string ContextInformationItemId { get; set; }
                
        /// <summary>
        /// Nothing here limits a value to one of the three content fields, so readers should check
        /// each field.
        /// </summary>
        [JsonProperty(PropertyName = "stringValue", NullValueHandling = NullValueHandling.Ignore)]
        public string StringValue { get; set; }

        [JsonProperty(PropertyName = "decimalValue", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? DecimalValue { get; set; }

        [JsonProperty(PropertyName = "dateValue", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateValue { get; set; }
    }
}
