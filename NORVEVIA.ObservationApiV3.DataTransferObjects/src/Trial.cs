/*
 * Describes a trial: property set ids for items, subitems and locations, lists of items, locations
 * and location owners, display text, expiry and permission flags. Flags missing from incoming JSON
 * take the defaults declared at the top, where every add permission is on and item details are
 * shown. The optional ids and texts are left out of JSON when null, while the three collections
 * have no null handling and are always written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class Trial
    {
        /// <summary>
        /// Each constant feeds both the DefaultValue attribute and the initializer of its property,
        /// so trials built in code and trials read from JSON start with the same flags.
        /// </summary>
        private const bool DefaultAllowAddSheets = true;
        private const bool DefaultAllowAddItems = true;
        private const bool DefaultAllowAddSubitems = true;
        private const bool DefaultAllowAddLocations = true;
        private const bool DefaultAllowAddLocationOwners = true;
        private const bool DefaultHideItemDetails = false;

        [JsonProperty(PropertyName = "trlId"), Required]
        public string TrialId { get; set; }

        [JsonProperty(PropertyName = "psId"), Required]
        public string PropertySetId { get; set; }

        /// <summary>
        /// Subitem and location property sets are optional, unlike the item property set psId.
        /// </summary>
        [JsonProperty(PropertyName = "subitemPsId", NullValueHandling = NullValueHandling.Ignore)]
        public string SubitemPropertySetId { get; set; }

        [JsonProperty(PropertyName = "locPsId", NullValueHandling = NullValueHandling.Ignore)]
        public string LocationPropertySetId { get; set; }

        [JsonProperty(PropertyName = "name"), Required]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "desc", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        /// <summary>
        /// These collections have no initializer, so a trial built in code writes null for any list
        /// it leaves unset.
        /// </summary>
        [JsonProperty(PropertyName = "items"), Required]
        public virtual ICollection<TrialItem> TrialItems { get; set; }

        [JsonProperty(PropertyName = "locations"), Required]
        public virtual ICollection<TrialLocation> TrialLocations { get; set; }

        [JsonProperty(PropertyName = "locationOwners"), Required]
        public virtual ICollection<TrialLocationOwner> TrialLocationOwners { get; set; }

        /// <summary>
        /// A trial read without hideItemDetails gets false; defaults are not ignored on output, so
        /// the flag is always written.
        /// </summary>
        [JsonProperty(PropertyName = "hideItemDetails", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(DefaultHideItemDetails)]
        public bool HideItemDetails { get; set; } = DefaultHideItemDetails;
        
        /// <summary>
        /// Written only when the trial has an expiration time.
        /// </summary>
        [JsonProperty(PropertyName = "expdtm", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ExpirationDateTime { get; set; }

        [JsonProperty(PropertyName = "transKey", NullValueHandling = NullValueHandling.Ignore)]
        public string TranslationKey { get; set; }

        [JsonProperty(PropertyName = "eTag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }

        /// <summary>
        /// Example: JSON whose only add flag is addItems set to false yields AllowAddItems false,
        /// while Populate sets the other four add flags to true.
        /// </summary>
        [DefaultValue(DefaultAllowAddSheets), JsonProperty(PropertyName = "addSheets", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddSheets { get; set; } = DefaultAllowAddSheets;

        [DefaultValue(DefaultAllowAddItems), JsonProperty(PropertyName = "addItems", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddItems { get; set; } = DefaultAllowAddItems;

        [DefaultValue(DefaultAllowAddSubitems), JsonProperty(PropertyName = "addSubitems", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddSubitems { get; set; } = DefaultAllowAddSubitems;

        [DefaultValue(DefaultAllowAddLocations), JsonProperty(PropertyName = "addLocations", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddLocations { get; set; } = DefaultAllowAddLocations;

        [DefaultValue(DefaultAllowAddLocationOwners), JsonProperty(PropertyName = "addLocationOwners", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AllowAddLocationOwners { get; set; } = DefaultAllowAddLocationOwners;
    }
}
