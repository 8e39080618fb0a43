/*
 * Location row with display text, an owner id, an IsNew flag and an ETag.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Location : IDbTable, IHasETag
    {
        public string LocationId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string LocationOwnerId { get; set; }
        public bool IsNew { get; set; }
        public string ETag { get; set; }
    }
}
