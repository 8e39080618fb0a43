/*
 * View row combining sheet fields with property set ids, add-item and add-subitem rights, and
 * separate sheet, trial and actual expiration times.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class v_Sheet : IDbView
    {
        /// <summary>
        /// Starts in the None sync state, as Sheet does, until another value is assigned.
        /// </summary>
        public v_Sheet()
        {
            SynchronisationState = SheetSynchronisationState.None;
        }

        public string SheetId { get; set; }
        public string TrialId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string PropertySetId { get; set; }
        public string SubitemPropertySetId { get; set; }
        public string UserId { get; set; }
        public string PropertyValueGroupId { get; set; }
        public SheetSynchronisationState SynchronisationState { get; set; }
        public bool AllowAddItems { get; set; }
        public bool AllowAddSubitems { get; set; }
        /// <summary>
        /// Three separate expiration values; this class does not compute ActualExpirationDateTime
        /// from the other two.
        /// </summary>
        public DateTime? SheetExpirationDateTime { get; set; }
        public DateTime? TrialExpirationDateTime { get; set; }
        public DateTime? ActualExpirationDateTime { get; set; }
        public bool IsOutdated { get; set; }
        public string ETag { get; set; }
    }
}
