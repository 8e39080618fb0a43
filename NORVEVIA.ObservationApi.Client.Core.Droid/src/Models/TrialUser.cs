/*
 * Per-trial rights for one user: which kinds of records the user may add, whether item details are
 * hidden, and an optional expiration time.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class TrialUser : IDbTable, IHasETag
    {
        public string TrialId { get; set; }
        public string UserId { get; set; }
        public bool AllowAddSheets { get; set; }
        public bool AllowAddItems { get; set; }
        public bool AllowAddSubitems { get; set; }
        public bool AllowAddLocations { get; set; }
        public bool AllowAddLocationOwners { get; set; }
        public bool IsOutdated { get; set; }
        public bool HideItemDetails { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public string ETag { get; set; }
    }
}
