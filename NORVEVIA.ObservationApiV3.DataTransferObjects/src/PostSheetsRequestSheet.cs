/*
 * Request body for creating a sheet under a trial, location and property value group; description
 * and eTag are omitted from JSON when null.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostSheetsRequestSheet
    {
        /// <summary>
        /// Feeds both the DefaultValue attribute and the property initializer, so a sheet built in
        /// code and one read from JSON without addSubitems both start as true.
        /// </summary>
        private const bool DefaultAllowAddSubitems = true;

        [JsonProperty(PropertyName = "shtId"), Required]
        public string SheetId { get; set; }

        [JsonProperty(PropertyName = "trlId"), Required]
        public string TrialId { get; set; }

        [JsonProperty(PropertyName = "userId"), Required]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "locId"), Required]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "pvgId"), Required]
        public string PropertyValueGroupId { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }

        /// <summary>
        /// Populate sets true when addSubitems is absent from the input; defaults are not ignored
        /// on output, so the flag is always written. Example: input with addSubitems false yields
        /// false, and input without the key yields true.
        /// </summary>
        [DefaultValue(DefaultAllowAddSubitems), JsonProperty(PropertyName = "addSubitems", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddSubitems { get; set; } = DefaultAllowAddSubitems;
    }
}
