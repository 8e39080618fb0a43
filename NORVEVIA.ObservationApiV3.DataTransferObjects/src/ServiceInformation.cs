/*
 * Reports a service's id, version, minimum component version, supported versions and feature
 * names. Extra info and app settings are optional and omitted from JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class ServiceInformation
    {
        [JsonProperty(PropertyName = "serviceId"), Required]
        public string ServiceId { get; set; }
        
        [JsonProperty(PropertyName = "version"), Required]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "minimumComponentVersion"), Required]
        public string MinimumComponentVersion { get; set; }

        /// <summary>
        /// Starts as an empty array, so an unset value is written as an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "supportedVersions"), Required]
        public string[] SupportedVersions { get; set; } = new string[0];

        /// <summary>
        /// Has no initializer and no null handling, so an unset value is written as JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "supportedFeatures"), Required]
        public string[] SupportedFeatures { get; set; }

        [JsonProperty(PropertyName = "extraInfo", NullValueHandling = NullValueHandling.Ignore)]
        public ExtraInfo ExtraInfo { get; set; }
        
        [JsonProperty(PropertyName = "appSettings", NullValueHandling = NullValueHandling.Ignore)]
        public AppSettings AppSettings { get; set; }
        
        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
