/*
 * Stores a location owner row with its display name, a new-entry flag and an ETag.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class LocationOwner : IDbTable, IHasETag
    {
        public string LocationOwnerId { get; set; }
        public string DisplayName { get; set; }
        public bool IsNew { get; set; }
        public string ETag { get; set; }
    }
}
