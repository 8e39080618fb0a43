/*
 * Wraps an array of AppSetting pairs under values, and a null array is left out of the JSON.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class AppSettings
    {
        [JsonProperty("values", NullValueHandling = NullValueHandling.Ignore)]
        public AppSetting[] Values { get; set; }
    }
}
