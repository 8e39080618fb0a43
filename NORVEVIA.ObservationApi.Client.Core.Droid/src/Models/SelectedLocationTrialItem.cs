/*
 * Stores one row linking an item, a trial, a location and a user by their ids.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class SelectedLocationTrialItem : IDbTable
    {
        public string ItemId { get; set; }
        public string TrialId { get; set; }
        public string LocationId { get; set; }
        public string UserId { get; set; }
    }
}
