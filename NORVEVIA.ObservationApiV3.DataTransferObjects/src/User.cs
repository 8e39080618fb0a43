/*
 * Identifies a user by id and username. Sheets is JSON-ignored, so a user's sheets are never
 * written with or read into the user object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class User
    {
        [JsonProperty(PropertyName = "userId"), Required]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "username"), Required]
        public string Username { get; set; }

        [JsonIgnore]
        public virtual ICollection<Sheet> Sheets { get; set; }
        
        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
