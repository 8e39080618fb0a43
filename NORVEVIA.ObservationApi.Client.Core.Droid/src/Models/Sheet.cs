/*
 * Sheet row for a trial, a user and a location, carrying the sync state, the outdated and new
 * flags, and an optional expiration time.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Sheet : IDbTable, IHasETag
    {
        /// <summary>
        /// A new instance starts in the None sync state until the caller assigns another.
        /// </summary>
        public Sheet()
        {
            SynchronisationState = SheetSynchronisationState.None;
        }

        public string SheetId { get; set; }
        public string TrialId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string UserId { get; set; }
        public string LocationId { get; set; }
        public string PropertyValueGroupId { get; set; }
        public SheetSynchronisationState SynchronisationState { get; set; }
        public bool IsNew { get; set; }
        public bool IsOutdated { get; set; }
        public DateTime? ExpirationDateTime { get; set; }
        public string ETag { get; set; }
    }
}
