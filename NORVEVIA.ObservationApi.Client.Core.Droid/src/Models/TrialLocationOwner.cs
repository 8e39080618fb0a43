/*
 * Links a trial to a location owner by their ids, with an ETag.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class TrialLocationOwner : IDbTable, IHasETag
    {
        public string TrialId { get; set; }
        public string LocationOwnerId { get; set; }
        public string ETag { get; set; }
    }
}
