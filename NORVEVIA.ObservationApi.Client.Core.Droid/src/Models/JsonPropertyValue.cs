/*
 * JSON shape of a property value; TypeNameHandling writes the concrete type, so the
 * interface-typed Value can be read back.
 */
using Newtonsoft.Json;
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class JsonPropertyValue
    {
        public string UserId { get; set; }
        public DateTime ObservationDateTime { get; set; }
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public IValueContainer Value { get; set; }
    }
}
