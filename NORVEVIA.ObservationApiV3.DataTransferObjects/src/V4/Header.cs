/*
 * Names a header by heaId, the id that ContextInformationHeader and ContextInformationValue use to
 * refer to it.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.V4
{
    public class Header
    {
        [JsonProperty(PropertyName = "heaId"), Required]
        public string HeaderId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }
}
